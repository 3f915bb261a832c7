using UnityEngine;
using System.Collections;

/// <summary>
/// 挿入メッセージ
/// Shows one line of the insert text (GameDataManager.InsertText, by text id and sub id) in the
/// touch-wait window over the current screen, and calls the end callback once it is touched away.
/// Requests made while one is shown wait their turn.
/// </summary>
public class InsertMessage
{
	/// <summary>
	/// 表示パラメータ
	/// </summary>
	public class Param
	{
		public bool use_dark = true;	// 背景を暗くする
	}

	static int s_request_num = 0;					// 表示中＋待ちの数
	static MenuTouchWaitWindow s_window = null;		// 表示中のウィンドウ

	/// <summary>
	/// 挿入会話の表示要求。文章が無いか表示できないときは false
	/// </summary>
	public static bool RequestInsertTalk(string _text_id, int _sub_id, Param _param, System.Action _on_end)
	{
		if (string.IsNullOrEmpty(_text_id) || GameManager.Instance == null || GameDataManager.InsertText == null) {
			return false;
		}
		string text = GameDataManager.InsertText.SearchTextString(_text_id, _sub_id);
		if (string.IsNullOrEmpty(text)) {
			return false;
		}
		s_request_num++;
		GameManager.Instance.StartCoroutine(ShowTalk(text, _param != null ? _param : new Param(), _on_end));
		return true;
	}

	/// <summary>
	/// 表示中の挿入会話を閉じる (終了コールバックは呼ばれる)
	/// </summary>
	public static void HideTalk()
	{
		if (s_window != null) {
			s_window.Hide();
		}
	}

	public static bool IsShowing()
	{
		return s_request_num > 0;
	}

	static IEnumerator ShowTalk(string _text, Param _param, System.Action _on_end)
	{
		// 前の表示を待つ
		while (s_window != null) {
			yield return null;
		}

		MenuResourceManager.LoadResource("TouchWaitWindow", 0);
		while (!MenuResourceManager.IsLoadedResource("TouchWaitWindow")) {
			yield return null;
		}
		MenuTouchWaitWindow win = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
		MenuResourceManager.RemoveResource("TouchWaitWindow");
		if (win != null) {
			s_window = win;
			win.ResetParam();
			win.WinText.text = _text;
			win.IsUseDark = _param.use_dark;
			win.IsAutoResize = true;
			yield return GameManager.Instance.StartCoroutine(win.Show());
			Object.Destroy(win.gameObject);
			s_window = null;
		}

		s_request_num--;
		if (_on_end != null) {
			_on_end();
		}
	}
}
