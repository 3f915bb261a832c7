/*
 * Runs the face step. It shows five buttons, one per face sub-step, each previewing the part
 * currently stored for that sub-step through SearchParts. Clicking a button fades out and switches
 * to the matching loop from LOOP_ID_LIST, chosen by the button's position. Prev goes to the hair
 * step and Next to the colour step.
 */
using UnityEngine;

/***********
 * 表情選択のループクラス
 */
public class CharaMakeLoopFace : CharaMakeLoopTop {
	//----------------------------------
	//	メンバー.
	//----------------------------------
	protected CharaMakeLogic.Loop[] LOOP_ID_LIST		= new CharaMakeLogic.Loop[] {												// ループタイプのインデックス
		CharaMakeLogic.Loop.FaceSelectOutline,
		CharaMakeLogic.Loop.FaceSelectEyebrow,
		CharaMakeLogic.Loop.FaceSelectEye,
		CharaMakeLogic.Loop.FaceSelectMouth,
		CharaMakeLogic.Loop.FaceSelectSpecial,
	};


	//----------------------------------
	//	メソッド.
	//----------------------------------
	//--------
	// 開始
	//--------
	public override void OnStart() {
		base.OnStart();

		m_main.SetButtonPrevEnable(true, false);
		m_main.SetButtonNextEnable( true, false );
		m_main.SetButtonEasyEnable(true);
		
		m_main.MainChara.CameraIndex = (int)CharaMakeLogic.CameraIndex.Head;
		m_main.MainChara.SendMessage( "OnZoomInEvent" );

		// The length of LOOP_ID_LIST sets the number of buttons, and FACE_TEXT_LIST is indexed in
		// parallel, so the two must stay the same length.
		m_cursor.m_Elements = ( new MainMenuCommon.CursorElement[ LOOP_ID_LIST.Length ] );
		for( int i=0 ; i<LOOP_ID_LIST.Length ; ++i ) {
			// The item ID is only the position index; the real part comes from that sub-step's
			// stored loop value.
			GameObject set_obj = m_main.CreateItemButton( i.ToString( "d3" ), (uint)i, 0 );
			set_obj.transform.localPosition = ( m_main.GetItemPos( LOOP_ID_LIST.Length, i, false ));

			CharaMakeItem item = set_obj.GetComponent<CharaMakeItem>();
			item.CreateFace( GameDataManager.CharaMake.SearchParts( m_main.GetLoopValU( LOOP_ID_LIST[i] )), FACE_TEXT_LIST[i], 0 );

			MainMenuCommon.CursorElement elem = new MainMenuCommon.CursorElement();
			elem.m_Parent = ( set_obj );
			elem.m_Collider = ( set_obj.GetComponent<BoxCollider>() );
			elem.m_ActiveChangeFunc = ( null );
			m_cursor.m_Elements[i] = ( elem );
		}
	}

	public override void OnEnd() {
		m_main.SetButtonPrevEnable( false, false );
		m_main.SetButtonNextEnable( false, false );
		m_main.SetButtonEasyEnable( false );
		base.OnEnd();
	}
	

	
	//------------
	// 前へボタンクリック
	//------------
	public override void OnPrevButtonClick( GameObject _obj ){
		base.OnPrevButtonClick( _obj );
		m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Hair, false );
	}

	//------------
	// 次へボタンクリック
	//------------
	public override void OnNextButtonClick( GameObject _obj ){
		base.OnNextButtonClick( _obj );
		m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Color, false );
	}

	
	//------------
	// アイテムボタンクリック
	//------------
	public override void OnItemButtonClick( GameObject _obj ){
		base.OnItemButtonClick( _obj );

		// The name holds the zero-padded position, so "003" gives idx 3 and leads to
		// FaceSelectMouth.
		int idx = int.Parse( m_cursor.ActiveElement.Name );
		System.Action finishAction = delegate() {
			m_main.LoopController.ChangeLoop( (int)LOOP_ID_LIST[idx], false );
		};
		FadeOut( finishAction );
	}

}
