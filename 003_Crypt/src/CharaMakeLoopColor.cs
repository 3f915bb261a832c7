/*
 * Runs the colour step. It shows one button per colour category (skin, hair, eye, lip), each
 * showing the currently stored colour. Clicking a category fades out and switches to that
 * category's colour-select sub-step, found by offsetting from ColorSelectSkin. OnEnd stores the
 * active category index in the Color loop value. In MemoryDome mode the step links back to hair
 * and forward to the make-check step, skipping face and voice, and it leaves the easy button off.
 */
using UnityEngine;

/***********
 * パーツの色変更のループクラス
 */
public class CharaMakeLoopColor : CharaMakeLoopTop {
	//----------------------------------
	//	メソッド.
	//----------------------------------
	//--------
	// 開始
	//--------
	public override void OnStart() {
		base.OnStart();

		if (CharaMakeLogic.MenuMode != CharaMakeLogic.Mode.MemoryDome)
		{
			m_main.SetButtonEasyEnable(true);
		}

		m_main.SetButtonPrevEnable( true, false );
		m_main.SetButtonNextEnable( true, false );

		m_main.MainChara.CameraIndex = (int)CharaMakeLogic.CameraIndex.Head;
		m_main.MainChara.SendMessage( "OnZoomInEvent" );

		// The order of this array, text_list and spr_list must match, because index i is both the
		// button ID and the offset added to ColorSelectSkin in OnItemButtonClick.
		GDSCharaMake.ColorInfo.ColorData[] create_list = {
			m_main.GetLoopColor( CharaMakeLogic.Loop.ColorSelectSkin ),
			m_main.GetLoopColor( CharaMakeLogic.Loop.ColorSelectHair ),
			m_main.GetLoopColor( CharaMakeLogic.Loop.ColorSelectEye ),
			m_main.GetLoopColor( CharaMakeLogic.Loop.ColorSelectLip ),
		};
		string[] text_list = {
			"cm_color_skin",
			"cm_color_hair",
			"cm_color_eye",
			"cm_color_lip",
		};
		string[][] spr_list = {
			SKIN_COLOR_SPR_LIST,
			HAIR_COLOR_SPR_LIST,
			EYE_COLOR_SPR_LIST,
			LIP_COLOR_SPR_LIST,
		};

		m_cursor.m_Elements = (new MainMenuCommon.CursorElement[create_list.Length]);
		for (int i=0 ; i<create_list.Length ; ++i) {
			// The item ID is the category index, not a colour ID, so OnEnd stores values from 0 to
			// 3 in the Color loop value.
			GameObject setObj = m_main.CreateItemButton( i.ToString( "d3" ), (uint)i, 0 );
			setObj.transform.localPosition = (m_main.GetItemPos(create_list.Length, i, false));

			CharaMakeItem item = setObj.GetComponent<CharaMakeItem>();
			item.CreateColor( create_list[i], spr_list[i], text_list[i] );

			MainMenuCommon.CursorElement elem = new MainMenuCommon.CursorElement();
			elem.m_Parent = (setObj);
			elem.m_Collider = (setObj.GetComponent<BoxCollider>());
			// No active-change callback is attached, so cursor moves in this step do not call
			// SetCurrentActive on these items.
			elem.m_ActiveChangeFunc = (null);
			m_cursor.m_Elements[i] = (elem);
		}
	}

	public override void OnEnd() {
		// For example, if the eye button (index 2) is active when the step ends, Color is set to
		// 2.
		if( m_cursor.ActiveElement != null ) {
			m_main.SetLoopValU( CharaMakeLogic.Loop.Color, GetCursorElementId( m_cursor.ActiveElement ));
		}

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

		if( CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome ) {
			m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Hair, false );
		} else {
			m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Face, false );
		}
	}

	//------------
	// 次へボタンクリック
	//------------
	public override void OnNextButtonClick( GameObject _obj ){
		base.OnNextButtonClick( _obj );
		
		if( CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome ) {
			// In MemoryDome mode the panel fades out first; the menu position is reset and the
			// make-check step is entered only in the fade's completion.
			System.Action finishAction = delegate() {
				m_main.ResetMenuPos( m_main.ListMenuNull, false );
				m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.MakeCheck, false );
			};
			FadeOut( finishAction );
		} else {
			m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Voice, false );
		}
	}


	//------------
	// アイテムボタンクリック
	//------------
	public override void OnItemButtonClick( GameObject _obj ){
		base.OnItemButtonClick( _obj );

		// The category index is added to ColorSelectSkin, so the sub-step loop ids must follow the
		// same order as create_list; the name "001" gives ColorSelectSkin + 1.
		int id = int.Parse( m_cursor.ActiveElement.Name ) + (int)CharaMakeLogic.Loop.ColorSelectSkin;
		System.Action finishAction = delegate() {
			m_main.LoopController.ChangeLoop( id, false );
		};
		// The loop switches only after the fade-out completes, so the sub-step starts with the
		// panel hidden.
		FadeOut( finishAction );
	}
}
