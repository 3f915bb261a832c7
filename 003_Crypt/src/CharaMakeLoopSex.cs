/*
 * Runs the sex step, the first in the course. It creates two buttons from the SexType values,
 * highlights the stored sex, and enables prev, next and cancel. Picking a different sex rebuilds
 * the loop parameters with the current body type, and the character is refreshed after every pick.
 * Next goes to the body step and Back opens the return confirmation. Prev has no override here, so
 * it only plays the page sound.
 */
using UnityEngine;

/***********
 * 性別選択のループクラス
 */
public class CharaMakeLoopSex : CharaMakeLoopTop {
	//----------------------------------
	//	メソッド.
	//----------------------------------
	public override void OnStart() {
		base.OnStart();

		m_main.SetButtonPrevEnable( true, true );
		m_main.SetButtonNextEnable( true, false );
		m_main.SetButtonCanselEnable( true, string.Empty );

		m_main.MainChara.CameraIndex = (int)CharaMakeLogic.CameraIndex.Whole;
		m_main.MainChara.SendMessage( "OnZoomOutEvent" );

		uint[] create_list = { (uint)GDSCharaMake.SexType.Man, (uint)GDSCharaMake.SexType.Woman, };
		m_cursor.m_Elements = ( new MainMenuCommon.CursorElement[ create_list.Length ] );
		for( int i=0 ; i<create_list.Length ; ++i ) {
			// The button IDs are the SexType values, and SEX_SPR_LIST and SEX_TEXT_LIST are read
			// by position i.
			GameObject set_obj = m_main.CreateItemButton( i.ToString( "d3" ), create_list[i], 0 );
			set_obj.transform.localPosition = ( m_main.GetItemPos( create_list.Length, i, false ));

			CharaMakeItem item = set_obj.GetComponent<CharaMakeItem>();
			item.CreateSex( SEX_SPR_LIST[i], SEX_TEXT_LIST[i], false );

			MainMenuCommon.CursorElement elem = new MainMenuCommon.CursorElement();
			elem.m_Parent = ( set_obj );
			elem.m_Collider = ( set_obj.GetComponent<BoxCollider>() );
			elem.m_ActiveChangeFunc = ( OnCursorActiveChange );
			m_cursor.m_Elements[i] = ( elem );
		}

		SetActiveCursorFromId( m_main.GetLoopValU( CharaMakeLogic.Loop.Sex ) ); 
	}

	public override void OnEnd() {
		m_main.SetButtonPrevEnable( false, false );
		m_main.SetButtonNextEnable( false, false );
		m_main.SetButtonCanselEnable( false, string.Empty );
		
		base.OnEnd();
	}



	//------------
	// 次へボタンクリック
	//------------
	public override void OnNextButtonClick( GameObject _obj ){
		base.OnNextButtonClick( _obj );
		m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Body, false );
	}

	//--------
	// 戻るクリック
	//--------
	public override void OnBackButtonClick( GameObject _obj ){
		base.OnBackButtonClick( _obj );
		m_main.StartCoroutine( m_main.ShowCheckReturn() );
	}


	//------------
	// アイテムボタンクリック
	//------------
	public override void OnItemButtonClick( GameObject _obj ){
		base.OnItemButtonClick( _obj );

		if( m_cursor.ActiveElement != null ) {
			uint sex_id = GetCursorElementId( m_cursor.ActiveElement );
			// This mirrors the body step: only a real change calls SetupLoopParam, with the new
			// sex and the stored body.
			if( sex_id != m_main.GetLoopValU( CharaMakeLogic.Loop.Sex )) {
				uint body_id = m_main.GetLoopValU( CharaMakeLogic.Loop.Body );
				m_main.SetupLoopParam( (GDSCharaMake.SexType)sex_id, (GDSCharaMake.BodyType)body_id );
			}
		}

		UpdateChara();
	}
}
