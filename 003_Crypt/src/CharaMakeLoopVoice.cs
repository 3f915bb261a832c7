/*
 * Runs the voice step. It lists the available voice IDs, enables dragging when there are more than
 * six, highlights the stored voice, and on each pick stores the ID and plays a sample voice. Next
 * fades out and goes to make-check in MemoryDome or Remake mode, to Job in Prorogue mode, and to
 * Name in any other mode, resetting the menu position first. Prev goes to the colour step.
 */
using UnityEngine;

/***********
 * 声選択のループクラス
 */
public class CharaMakeLoopVoice : CharaMakeLoopTop {
	//----------------------------------
	//	メソッド.
	//----------------------------------
	//--------
	// 開始
	//--------
	public override void OnStart() {
		base.OnStart();
		
		m_main.SetButtonPrevEnable( true, false );
		m_main.SetButtonNextEnable( true, false );
		m_main.SetButtonEasyEnable( true );

		m_main.MainChara.CameraIndex = (int)CharaMakeLogic.CameraIndex.Head;
		m_main.MainChara.SendMessage( "OnZoomInEvent" );

		uint[] create_list = m_main.GetVoiceList();
		bool is_drag = ( create_list.Length > 6 );
		m_main.SetDragEnable( is_drag );
		if( is_drag == true ) {
			m_main.SetDragSize( create_list.Length, m_main.GetItemPos( create_list.Length, 0, false ).x, CharaMakeItem.NormalWindowSize.x );
		}

		m_cursor.m_Elements = ( new MainMenuCommon.CursorElement[ create_list.Length ] );
		for( int i=0 ; i<create_list.Length ; ++i ) {
			// The item ID is the voice ID from GetVoiceList, and it is what gets stored in the
			// Voice loop value.
			GameObject set_obj = m_main.CreateItemButton( i.ToString( "d3" ), create_list[i], 0 );
			set_obj.transform.localPosition = ( m_main.GetItemPos( create_list.Length, i, false ));

			CharaMakeItem item = set_obj.GetComponent<CharaMakeItem>();
			item.CreateVoice( (int)create_list[i], false );

			MainMenuCommon.CursorElement elem = new MainMenuCommon.CursorElement();
			elem.m_Parent = ( set_obj );
			elem.m_Collider = null;
			elem.m_ActiveChangeFunc = ( OnCursorActiveChange ); 
			m_cursor.m_Elements[i] = ( elem );
		}

		SetActiveCursorFromId( m_main.GetLoopValU( CharaMakeLogic.Loop.Voice ) ); 
	}

	//--------
	// 終了
	//--------
	public override void OnEnd() {
		m_main.SetButtonPrevEnable( false, false );
		m_main.SetButtonNextEnable( false, false );
		m_main.SetDragEnable( false );
		m_main.SetButtonEasyEnable( false );
		base.OnEnd();
	}
	

	
	//------------
	// 前へボタンクリック
	//------------
	public override void OnPrevButtonClick( GameObject _obj ){
		base.OnPrevButtonClick( _obj );
		m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Color, false );
	}

	//------------
	// 次へボタンクリック
	//------------
	public override void OnNextButtonClick( GameObject _obj ){
		base.OnNextButtonClick( _obj );
		
		// All three branches share the same pattern: fade out, then in the completion reset the
		// menu position and change the loop. Only the destination differs.
		if( CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome
		 || CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Remake ) {
			System.Action finishAction = delegate() {
				m_main.ResetMenuPos( m_main.ListMenuNull, false );
				m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.MakeCheck, false );
			};
			FadeOut( finishAction );
		} else if( CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Prorogue ){
			// 新規作成で最後にFadeOut
			System.Action finishAction = delegate() {
				m_main.ResetMenuPos( m_main.ListMenuNull, false );
				m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Job, false );
			};
			FadeOut( finishAction );
		} else {
			System.Action finishAction = delegate() {
				m_main.ResetMenuPos( m_main.ListMenuNull, false );
				m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Name, false );
			};
			FadeOut( finishAction );
		}
	}


	//------------
	// アイテムボタンクリック
	//------------
	public override void OnItemButtonClick( GameObject _obj ){
		m_is_play_se = false;			// SEが二重で鳴るのでキャンセル
		base.OnItemButtonClick( _obj );
		// The flag is restored right away so that the prev, next and other handlers on this step
		// still play their sounds.
		m_is_play_se = true;
		
		if( m_cursor.ActiveElement != null ) {
			m_main.SetLoopValU( CharaMakeLogic.Loop.Voice, GetCursorElementId( m_cursor.ActiveElement ));
		}
		
		GDSCharaMake.SexType sex = (GDSCharaMake.SexType)m_main.GetLoopValU( CharaMakeLogic.Loop.Sex );
		// The full voice ID is built from the stored sex and the selected element ID. If no
		// element is active, GetCursorElementId returns 0 and that value is used.
		uint voice_id = GDSCharaMake.CreateVoiceID( sex, GetCursorElementId( m_cursor.ActiveElement ));
		GDSCharaMake.VoiceInfo voice = GameDataManager.CharaMake.SearchVoiceInfo( voice_id );
		// If the lookup finds no voice info, the selection is still stored but no voice is played.
		if( voice != null ) {
			// ここでボイスを再生する
			m_main.PlayVoice( voice.Sex, voice.m_voice_no );
		}
	}
}
