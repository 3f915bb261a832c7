/*
 * Shows its child widgets once the battle has sat idle longer than a configured time, fading them
 * in over m_fadeTime. Idle means no active turn, the battle menus hidden, and no escape or select
 * window open; any activity zeroes the timer and hides the widgets.
 */
using UnityEngine;

public class MenuBattleBreakTime : MonoBehaviour {

	private float		m_nowTime;						// 戦闘中の時間
	private UIWidget[]	m_widget;						// ウィジェット表示部分
	private float		m_showStartTime = -1.0f;		// ウィジェットを表示し始める時間[sec]
	private float		m_fadeTime      = 0.3f;			// フェードアニメにかける時間[sec]

	/// <summary>
	/// 開始時処理.
	/// </summary>
	void Start()
	{
		m_widget = GetComponentsInChildren<UIWidget> (true);
		
		GDSOutSideParam outParam = GameDataManager.OutSideParam;
		if (outParam != null) {
			// Falls back to 0 if the parameter is absent; without outside params the -1 default
			// shows the widgets on the first idle frame.
			m_showStartTime = outParam.GetParam<float>("battle_tea_break_time", false, 0.0f);
		}
	}

	/// <summary>
	/// 更新.
	/// </summary>
	void Update() {
		bool isShow = false;
		float alpha = 0.0f;
		
		// バトラーの演出中は更新しない
		bool isActiveTurn = BattleManager.IsActiveTurn ();
		MenuBattleMain battleMenu = BattleManager.MenuMain;
		if (isActiveTurn == false && MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.BattleMenuAll)==MenuStateCtrl.MenuState.Hide &&
			battleMenu.IsShowEscapeWindow==false && battleMenu.IsOpenSelectWindow()==false)
		{
			// 明示的に更新しないようにした時以外は時間を進める
			m_nowTime += Time.deltaTime;
			
			if (m_nowTime > m_showStartTime) {
				// E.g. a start time of 10 and m_nowTime 10.15 give alpha 0.5; it is capped at 1.
				alpha = (m_nowTime - m_showStartTime) / m_fadeTime;
				if (alpha > 1.0f) alpha = 1.0f;
				isShow = true;
			}
		} else {
			m_nowTime = 0.0f;
		}
		
		// 表示フラグに合わせて表示とα値を切り替える
		foreach (UIWidget objWidget in m_widget) {
			if (objWidget != null) {
				// 表示の切り替え
				if (objWidget.gameObject.activeSelf != isShow) {
					objWidget.gameObject.SetActive(isShow);
				}
				
				// α値を設定
				if (objWidget.alpha != alpha) objWidget.alpha = alpha;
			}
		}
	}

	/// <summary>
	/// 外からリセットを呼ぶ用
	/// </summary>
	public void Reset () {
		m_nowTime = 0.0f;		// 表示に使っていた時間を初期化
	}
}
