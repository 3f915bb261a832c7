/*
 * Final confirmation step of character making, built on CharaMakeLoopCheck. While it is active, it
 * turns on the main character's job and sets the finish confirmation texts. Its buttons either
 * return to an earlier loop or finish creation. Going back fades out first and changes the loop in
 * the fade callback. Confirming hides the window, runs FinishCharaMake and shows the finish window
 * when that completes.
 */
using System;
using UnityEngine;


public class CharaMakeLoopMakeCheck : CharaMakeLoopCheck {
	// 実行前.
	// === MonoBehaviour ===
	public override void OnStart() {
		base.OnStart();

		// 職業IDの確保＆反映.
		m_main.MainChara.IsEnableJob = true;
		// In MemoryDome and Remake modes the job and its level come from the saved player status.
		// In every other mode, the job chosen in the Job loop is shown at level 1.
		if (( CharaMakeLogic.MenuMode==CharaMakeLogic.Mode.MemoryDome )
		||	( CharaMakeLogic.MenuMode==CharaMakeLogic.Mode.Remake )){
			GDDCharaStatus cMem = PlayDataManager.PlayerData.PlayerStatus;
			m_main.MainChara.SetJob( cMem.CurJobID, cMem.CurJobLv );
		}else{
			m_main.MainChara.SetJob( (GameDataCommon.JOB)m_main.GetLoopValU( CharaMakeLogic.Loop.Job ), 1 );
		}
		
		// テキスト.
		m_check_text	= GameDataManager.SystemText.SearchTextString( "cm_check_end" );
		m_check_yes		= GameDataManager.SystemText.SearchTextString( "sys_ok" );
		m_check_no		= GameDataManager.SystemText.SearchTextString( "sys_can", 1 );
	}
	// 実行後.
	public override void OnEnd() {
		base.OnEnd();
		
		// 職業を止める.
		m_main.MainChara.IsEnableJob = false;
	}
	
	// メイクボタンの反映.
	protected override void SetMakeCheckButtonEnable( bool _is_enable ) {
		// Finish and cancel are switched together; only the finish button is given a label key.
		if ( _is_enable ){
			m_main.SetButtonFinishEnable( true, "cm_btn_finish" );
			m_main.SetButtonCanselEnable( true, System.String.Empty );
		}else{
			m_main.SetButtonFinishEnable( false, System.String.Empty );
			m_main.SetButtonCanselEnable( false, System.String.Empty );
		}
	}
	
	// 戻るボタンが押された.
	public override void OnBackButtonClick( GameObject _obj ) {
		base.OnBackButtonClick(_obj);
		// MemoryDome and Remake return to the Body loop with the list menu in place; other modes
		// return to the Job loop. In each case m_main's coroutines are stopped first. The menu
		// positions and the loop change only after FadeOut finishes.
		if ( CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.MemoryDome ){
			// 記憶キメラ時は性別を変更させない.
			Action fade_end = () => {
				m_main.ResetMenuPos( m_main.ListMenuNull, true );
				m_main.ResetMenuPos( m_main.CheckMenuNull, false );
				m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Body);
			};
			m_main.StopAllCoroutines();
			FadeOut( fade_end );
		}else if ( CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Remake ){
			// 作り直し時は性別を変更させない.
			Action fade_end = () => {
				m_main.ResetMenuPos( m_main.ListMenuNull, true );
				m_main.ResetMenuPos( m_main.CheckMenuNull, false );
				m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Body);
			};
			m_main.StopAllCoroutines();
			FadeOut( fade_end );
		}else{
			// 普通.
			Action fade_end = () => {
				m_main.ResetMenuPos( m_main.JobMenuNull, true );
				m_main.ResetMenuPos( m_main.CheckMenuNull, false );
				m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Job);
			};
			m_main.StopAllCoroutines();
			FadeOut( fade_end );
		}
	}
	
	// 確認画面で「はい」が押された.
	public override void OnCheckYesButtonClick( GameObject _obj ) {
		// The finish sound ID is set before the base handler runs, and it is replaced by the
		// standard OK sound ID right after that handler returns.
		m_finish_btn_se = GameDataManager.SoundData.SearchSEID( "se_cm_finish" );
		// 演出.
		base.OnCheckYesButtonClick( _obj );
		
		// サウンド再生.
		m_finish_btn_se = GameDataManager.SoundData.SearchSEID( GDSSoundData.SE_OK_ID );

		SoundManager.StopBGM( 2.0f );
		
		// 確認画面を消すコールバックを作成.
		System.Action fade_callback = ()=>{
			// 作成完了.
			base.LoopCoroutine(
				FinishCharaMake(
					()=>{
						// Runs when FinishCharaMake calls back, and that coroutine itself starts
						// only once the confirmation window has finished hiding.
						ShowFinishWindow( m_panel_cur_end );
					}
				)
			);
		};
		
		// 確認画面を下にずらしてから.
		HideFinishWindow( m_panel_cur_end, fade_callback );
	}
	// 確認画面で「いいえ」が押された.
	public override void OnCheckNoButtonClick( GameObject _obj ) {
		// 演出.
		base.OnCheckNoButtonClick( _obj );
		
		// 確認画面消して、名前入力に戻る.
		HideFinishWindow( m_panel_cur_end, ()=>{ShowMakeCheckWindow();} );
	}
}
