/*
 * Confirmation step that writes the current making data as the prologue data. Yes stores the data,
 * saves in PROROGUE_EDIT mode, shows a touch-wait message and then returns to the Name loop. No
 * returns to the Name loop without saving, and back returns to the Body loop.
 */
using System;
using UnityEngine;


public class CharaMakeLoopProrogue : CharaMakeLoopCheck {
	// 実行前.
	// === MonoBehaviour ===
	public override void OnStart() {
		base.OnStart();
		
		// テキスト.
		m_check_text	= GameDataManager.SystemText.SearchTextString( "cm_check_write" );
		m_check_yes		= GameDataManager.SystemText.SearchTextString( "sys_yes" );
		m_check_no		= GameDataManager.SystemText.SearchTextString( "sys_no" );
	}
	// 実行後.
	public override void OnEnd() {
		base.OnEnd();
	}
	
	// 確認画面で「はい」が押された.
	public override void OnCheckYesButtonClick( GameObject _obj ) {
		// 演出.
		base.OnCheckYesButtonClick( _obj );
		
		// 二回押されたら処理をしない.
		string ret_title	= GameDataManager.SystemText.SearchTextString( "cm_check_write",0 );
		string sec_title	= GameDataManager.SystemText.SearchTextString( "cm_check_write",1 );
		bool   ret_flg		= false;
		// When prologue data already exists and the label still shows the first "cm_check_write"
		// text, the first press only swaps in the second text and returns. The next press, or any
		// press when no prologue data exists, hides the window and goes on to save.
		if ( (PlayDataManager.ProrogueMakeData.IsEmpty)
		||	 (m_main.FinalCheckLabel.text != ret_title) ){
			// 確認画面を消す.
			HideFinishWindow( m_panel_cur_end, null );
		}else{
			m_main.FinalCheckLabel.text = sec_title;
			ret_flg = true;
		}
		if ( ret_flg ){
			return;
		}
		
		// 保存.
		PlayDataManager.ProrogueMakeData = m_main.GetLoopMakeData();
		PlayDataManager.Save( PlayDataManager.SAVE_MODE.PROROGUE_EDIT );

		// コールバック作成.
		System.Action ok_callback = () => {
			m_main.TouchWin.ResetParam();
			m_main.TouchWin.IsUseDark	= true;
			m_main.TouchWin.WinText.text= GameDataManager.SystemText.SearchTextString( "cm_ret_edit_save" );
			m_main.TouchWin.OnFinish	= ()=>{
				Action fade_end = () => {
					m_main.ResetMenuPos( m_main.NameMenuNull, true );
					m_main.ResetMenuPos( m_main.CheckMenuNull, false );
					m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Name);
				};
				FadeOut( fade_end );
			};
			ShowTouchWaitWin();
		};

		// まず、ボタンを消して.
		base.LoopCoroutine( Common.Enumerator.DelayCall( ok_callback,0.25f ) );
	}
	// 確認画面で「いいえ」が押された.
	public override void OnCheckNoButtonClick( GameObject _obj ) {
		// 演出.
		base.OnCheckNoButtonClick( _obj );
		
		// 確認画面消して.
		HideFinishWindow( m_panel_cur_end, ()=>{
			// 名前入力に戻る.
			Action fade_end = () => {
				m_main.ResetMenuPos( m_main.NameMenuNull, true );
				m_main.ResetMenuPos( m_main.CheckMenuNull, false );
				m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Name);
			};
			m_main.StopAllCoroutines();
			FadeOut( fade_end );
		} );
	}
	
	// 戻るボタンが押された.
	public override void OnBackButtonClick( GameObject _obj ) {
		base.OnBackButtonClick(_obj);
		Action fade_end = () => {
			m_main.ResetMenuPos( m_main.ListMenuNull, true );
			m_main.ResetMenuPos( m_main.CheckMenuNull, false );
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Body);
		};
		m_main.StopAllCoroutines();
		FadeOut( fade_end );
	}
}
