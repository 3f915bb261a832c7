/*
 * Runs the body-type step. It builds three buttons for small, normal and large, whose preview IDs
 * are formed from the current sex and each body type, then highlights the stored body type.
 * Picking a different body rebuilds the loop parameters for the current sex and the new body, and
 * the character is refreshed after every pick. Prev goes to the sex step and Next to the hair
 * step.
 */
using UnityEngine;

/***********
 * 体型選択のループクラス
 */
public class CharaMakeLoopBody : CharaMakeLoopTop {
	//----------------------------------
	//	メソッド.
	//----------------------------------
	public override void OnStart() {
		base.OnStart();

		m_main.SetButtonPrevEnable( true, false );
		m_main.SetButtonNextEnable( true, false );
		m_main.SetButtonEasyEnable( true );

		m_main.MainChara.CameraIndex = (int)CharaMakeLogic.CameraIndex.Whole;
		m_main.MainChara.SendMessage( "OnZoomOutEvent" );

		// The enum values become the item IDs, so SetActiveCursorFromId and GetCursorElementId map
		// buttons back to body types.
		uint[] create_list = { (uint)GDSCharaMake.BodyType.Small, (uint)GDSCharaMake.BodyType.Normal, (uint)GDSCharaMake.BodyType.Large,  };
		m_cursor.m_Elements = ( new MainMenuCommon.CursorElement[ create_list.Length ] );
		for( int i=0 ; i<create_list.Length ; ++i ) {
			// The element name is the zero-padded position, so i=2 gives "002".
			GameObject set_obj = m_main.CreateItemButton( i.ToString( "d3" ), create_list[i], 0 );
			set_obj.transform.localPosition = ( m_main.GetItemPos( create_list.Length, i, false ));

			CharaMakeItem item = set_obj.GetComponent<CharaMakeItem>();
			uint sex = m_main.GetLoopValU( CharaMakeLogic.Loop.Sex );
			// This is string concatenation of decimal values: a sex value S and a body value B
			// give "SB000".
			string job_id = sex+ "" + create_list[i] + "000";
			if( sex == (uint)GDSCharaMake.SexType.Woman && i==2 ){ //女の太は仕様違う
				item.CreateBody( job_id, BODY_TEXT_LIST[i], 1/*細*/, false );
			} else {
				item.CreateBody( job_id, BODY_TEXT_LIST[i], 0/*太*/, false );
			}

			MainMenuCommon.CursorElement elem = new MainMenuCommon.CursorElement();
			elem.m_Parent = ( set_obj );
			elem.m_Collider = ( set_obj.GetComponent<BoxCollider>() );
			elem.m_ActiveChangeFunc = ( OnCursorActiveChange );
			m_cursor.m_Elements[i] = ( elem );
		}

		// The stored body type is highlighted; if it matches none of the three IDs, nothing is
		// highlighted.
		SetActiveCursorFromId( m_main.GetLoopValU( CharaMakeLogic.Loop.Body ) ); 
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
		m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Sex, false );
	}

	//------------
	// 次へボタンクリック
	//------------
	public override void OnNextButtonClick( GameObject _obj ){
		base.OnNextButtonClick( _obj );
		m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Hair, false );
	}


	//------------
	// アイテムボタンクリック
	//------------
	public override void OnItemButtonClick( GameObject _obj ){
		base.OnItemButtonClick( _obj );

		if( m_cursor.ActiveElement != null ) {
			uint body_id = GetCursorElementId( m_cursor.ActiveElement );
			// SetupLoopParam runs only when the body actually changes. Clicking the current body
			// skips it, but UpdateChara below still runs.
			if( body_id != m_main.GetLoopValU( CharaMakeLogic.Loop.Body )) {
				uint sex_id = m_main.GetLoopValU( CharaMakeLogic.Loop.Sex );
				m_main.SetupLoopParam( (GDSCharaMake.SexType)sex_id, (GDSCharaMake.BodyType)body_id );
			}
		}

		UpdateChara();
	}

}
