/*
 * Runs the hairstyle step. It fetches the hair part list, turns on drag scrolling when there are
 * more than six parts, and creates one button per part, using the part's m_id as the item ID. The
 * stored hair ID is then highlighted. Each pick writes the ID to the Hair loop value and refreshes
 * the character. In MemoryDome mode the step shows a cancel button and goes forward to colour;
 * otherwise it shows the easy button and goes forward to face. Prev always goes to body.
 */
using UnityEngine;

/***********
 * 髪型選択のループクラス
 */
public class CharaMakeLoopHair : CharaMakeLoopTop {
	//----------------------------------
	//	メソッド.
	//----------------------------------
	//--------
	// 開始
	//--------
	public override void OnStart() {
		base.OnStart();

		m_main.MainChara.CameraIndex = (int)CharaMakeLogic.CameraIndex.Head;
		m_main.MainChara.SendMessage( "OnZoomInEvent" );

		GDSCharaMake.PartsInfo[] create_list = m_main.GetPartsList( CharaMakeLogic.Loop.Hair );
		// For example, 8 parts turn dragging on, and the drag size is computed from the count, the
		// first item's x position and the normal item width.
		bool is_drag = ( create_list.Length > 6 );
		m_main.SetDragEnable( is_drag );
		if( is_drag == true ) {
			m_main.SetDragSize( create_list.Length, m_main.GetItemPos( create_list.Length, 0, false ).x, CharaMakeItem.NormalWindowSize.x );
		}
		
		if (CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome)
		{
			// In MemoryDome mode this step gets the same prev and cancel button setup as the sex
			// step.
			m_main.SetButtonPrevEnable(true, true);
			m_main.SetButtonCanselEnable(true, string.Empty);
		}
		else
		{
			m_main.SetButtonPrevEnable(true, false);
			m_main.SetButtonEasyEnable(true);
		}

		m_main.SetButtonNextEnable( true, false );

		m_cursor.m_Elements = ( new MainMenuCommon.CursorElement[ create_list.Length ] );
		for( int i=0 ; i<create_list.Length ; ++i ) {
			// Using the part m_id as the item ID lets SetActiveCursorFromId and the Hair loop
			// value work directly in part IDs.
			GameObject set_obj = m_main.CreateItemButton( i.ToString( "d3" ), create_list[i].m_id, 0 );
			set_obj.transform.localPosition = ( m_main.GetItemPos( create_list.Length, i, false ));

			CharaMakeItem item = set_obj.GetComponent<CharaMakeItem>();
			item.CreateHair( create_list[i], (int)GDSCharaMake.GetPartsNo( create_list[i].m_id ), false );

			MainMenuCommon.CursorElement elem = new MainMenuCommon.CursorElement();
			elem.m_Parent = ( set_obj );
			elem.m_Collider = ( set_obj.GetComponent<BoxCollider>() );
			elem.m_ActiveChangeFunc = ( OnCursorActiveChange );
			m_cursor.m_Elements[i] = ( elem );
		}

		SetActiveCursorFromId( m_main.GetLoopValU( CharaMakeLogic.Loop.Hair ) ); 
	}

	//--------
	// 終了
	//--------
	public override void OnEnd() {
		m_main.SetDragEnable( false );
		m_main.SetButtonPrevEnable( false, false );
		m_main.SetButtonNextEnable( false, false );
		// Cancel and easy are both turned off whichever mode turned one of them on.
		m_main.SetButtonCanselEnable( false, string.Empty );
		m_main.SetButtonEasyEnable( false );
		base.OnEnd();
	}
	


	//---------
	// 戻る
	//---------
	public override void OnBackButtonClick( GameObject _obj ){
		base.OnBackButtonClick( _obj );
		// The back button opens the return confirmation through a coroutine on CharaMakeLogic.
		m_main.StartCoroutine( m_main.ShowCheckReturn() );
	}
	
	//------------
	// 前へボタンクリック
	//------------
	public override void OnPrevButtonClick( GameObject _obj ){
		base.OnPrevButtonClick( _obj );
		m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Body, false );
	}

	//------------
	// 次へボタンクリック
	//------------
	public override void OnNextButtonClick( GameObject _obj ){
		base.OnNextButtonClick( _obj );

		if( CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome ) {
			m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Color, false );
		} else {
			m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Face, false );
		}
	}


	//------------
	// アイテムボタンクリック
	//------------
	public override void OnItemButtonClick( GameObject _obj ){
		base.OnItemButtonClick( _obj );

		if( m_cursor.ActiveElement != null ) {
			uint id = GetCursorElementId( m_cursor.ActiveElement );
			// The ID is stored even when it equals the current value, and UpdateChara runs in
			// every case.
			m_main.SetLoopValU( CharaMakeLogic.Loop.Hair, id );
		}
		
		UpdateChara();
	}
}
