/*
 * Adds to the base step what every top-course step shares. The step finds its own loop ID from the
 * loop controller, uses it to pick and activate its tab at start, and records in m_is_save whether
 * the last action was OK or a tab click (true) or Finish (false). The easy button fades out and
 * then switches to the Easy loop. Subclasses call base.OnStart before building their buttons, so
 * the tab is active by then.
 */
using UnityEngine;

/***********
 * トップコースの基底
 */
public class CharaMakeLoopTop : CharaMakeLoop {
	//----------------------------------
	//	メンバ.
	//----------------------------------
	protected bool					m_is_save;				// 戻る時の復帰をするか


	//----------------------------------
	//	プロパティ.
	//----------------------------------
	//------------
	// 自分のインデックス
	protected virtual int TabIdx {
		// The step's ID in the loop controller is also used as an index into m_tab.m_Tabs, so loop
		// IDs must line up with tab positions.
		get{
			return( m_main.LoopController.GetLoopId( this ));
		}
	}

	//------------
	// 自分のループ管理のタイプ
	protected virtual CharaMakeLogic.Loop LoopType {
		get{
			return( (CharaMakeLogic.Loop)m_tab.m_Tabs[TabIdx].m_Param );
		}
	}



	//----------------------------------
	//	メソッド.
	//----------------------------------
	//--------
	// 初期設定
	//--------
	public override void OnSetup(){
		base.OnSetup();
	}

	//--------
	// 開始
	//--------
	public override void OnStart(){
		base.OnStart();

		// This dereferences m_tab without a null check, so top-course steps require CharaMakeSetup
		// to have been given a tab set.
		m_tab.SetActiveTab( m_tab.m_Tabs[TabIdx].Name );
	}
	
	//--------
	// 終了
	//--------
	public override void OnEnd(){
		base.OnEnd();
	}
	

	//--------
	// 決定ボタンクリック
	//--------
	public override void OnOkButtonClick( GameObject _obj ){
		// このセーブは必ずする
		m_is_save = true;

		// 親呼び出し
		base.OnOkButtonClick( _obj );
	}

	//--------
	// 完了ボタンクリック
	//--------
	public override void OnFinishButtonClick( GameObject _obj ){
		// Finish clears the flag, while OK and tab clicks set it.
		m_is_save = false;

		// 親呼び出し
		base.OnFinishButtonClick( _obj );
	}

	//--------
	// タブボタンクリック
	//--------
	public override void OnTabButtonClick( GameObject _obj ){
		// このセーブは必ずする
		m_is_save = true;

		// 親呼び出し
		base.OnTabButtonClick( _obj );
	}

	//------------
	// 簡単ボタンクリック
	//------------
	public override void OnEasyButtonClick( GameObject _obj ){
		base.OnEasyButtonClick( _obj );
		
		System.Action finishAction = delegate() {
			m_main.LoopController.ChangeLoop( (int)CharaMakeLogic.Loop.Easy, false );
		};
		// The Easy loop is entered only after the fade-out completes.
		FadeOut( finishAction );
	}

}
