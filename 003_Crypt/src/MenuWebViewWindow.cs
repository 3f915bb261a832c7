/*
 * Shows a locally stored index.html in a WebView inside a window with a close button, for as long
 * as the caller yields ShowWindow. Awake instances and sizes the view and hides the window.
 * ShowWindow activates the window, opens the local file URL and waits for the close button, then
 * closes the view, keeps input blocked for one second, restores the earlier control state and
 * destroys the window. Any absolute non-file URL that the page reports is handed to the external
 * browser.
 */
using UnityEngine;
using System.Collections;
using System.IO;

// NOTE: エディター上ではテストできません
//	WebView利用
public class MenuWebViewWindow : MonoBehaviour
{
	[SerializeField] MenuWebView m_Prefab_MenuWebView;
	MenuWebView m_MenuWebView;

	bool m_close_clicked = false;

	[System.Serializable] class ObjectSet
	{
		public GameObject m_MenuRoot;
		public UIPanel[] m_Panels;
		public MenuCommonAnimation m_Animation;
		public GameObject m_ButtonParent;	// ステージ選択画面から遷移した時のボタンはつけない
	}
	[SerializeField] ObjectSet m_ObjectSet = new ObjectSet();

	//--------------------------------------------------------------------------
	// プロパティ
	//--------------------------------------------------------------------------
	static readonly string LOCAL_INDEX_RELATIVE_PATH = "/Data/Html/index.html";
	static string s_local_index_path = string.Empty;
	public static string LOCAL_INDEX_PATH
	{
		get 
		{ 
			// The path is rebuilt on every get from Application.persistentDataPath.
			s_local_index_path = Application.persistentDataPath + LOCAL_INDEX_RELATIVE_PATH;
			return s_local_index_path; 
		}
	}

	public static string LOCAL_INDEX_URL
	{
		get { return ("file://" + LOCAL_INDEX_PATH); }
	}

	public static bool IsExistIndexHtml
	{
		get { return File.Exists(LOCAL_INDEX_PATH); }
	}

	private void Awake()
	{
		if (m_Prefab_MenuWebView != null
		&& m_MenuWebView == null)
		{
			m_MenuWebView = Instantiate(m_Prefab_MenuWebView) as MenuWebView;
			Common.Utility.ResetTransform(m_MenuWebView.transform, m_ObjectSet.m_MenuRoot.transform);

            // WebView設定
			WebView.SetupParam prm = new WebView.SetupParam();
			// The view starts 72 units down and is 904 units tall.
			prm.size = new WebView.Size(0, 72, 640, 904);
			prm.callback = WebviewEvent;
			m_MenuWebView.Setup(prm);
		}

		// UI上で表示切替したいようなら追加
		m_ObjectSet.m_ButtonParent.SetActive(false);
		this.gameObject.SetActive(false);
	}

	private void OnApplicationPause(bool _pause)
	{
		Debug.Log("[MenuWebViewWindow] OnApplicationPause =>" + _pause);
		// 表示中にポーズされた時は、一度クローズしてオープンし直す
		if( _pause == true )
		{
			// Resuming always reopens the local index, not the page that was last shown.
			m_MenuWebView.Close();
		}
		else
		{
			m_MenuWebView.Open(LOCAL_INDEX_URL);
		}
	}

	public IEnumerator ShowWindow()
	{
        bool is_ctrl = GameManager.IsEnableUIControl();
        this.gameObject.SetActive(true);
        // Two frames pass before the panels are made opaque and the buttons appear.
        yield return null;
		yield return null;

		foreach (UIPanel pnl in m_ObjectSet.m_Panels)
		{
			pnl.alpha = 1.0f;
		}
		m_ObjectSet.m_Animation.BaseAlpha = 1.0f;
		m_ObjectSet.m_ButtonParent.SetActive(true);

		// ローカルのindexファイルを開く
		m_MenuWebView.Open(LOCAL_INDEX_URL);

        GameManager.EnableUIControl();
		// 閉じるボタンが押されたか
		while (!m_close_clicked)
		{
			yield return null;
		}

        GameManager.DisableUIControl();
		m_MenuWebView.Close();

		//ボタンの押下禁止のためボタン配置したGameObjectは消しておく
		m_ObjectSet.m_ButtonParent.SetActive(false);

		// 他のWebウィンドウ時も含めて操作禁止にしておく
		yield return new WaitForSeconds(1.0f);

        if(is_ctrl)
        {
            GameManager.EnableUIControl();
        }

        // 削除
        GameObject.Destroy(this.gameObject);

	}

	private void WebviewEvent(string _message)
	{
		Debug.Log("[MenuWebViewObject]WebviewEvent => " + _message);

		if (string.IsNullOrEmpty(_message))
		{
			return;
		}

		// Relative or malformed strings are ignored, and file URLs stay inside the view.
		if (!System.Uri.IsWellFormedUriString(_message, System.UriKind.Absolute))
		{
			return;
		}

		System.Uri uri = new System.Uri(_message);
		if (uri.Scheme != System.Uri.UriSchemeFile)
		{
			Application.OpenURL(_message);
		}
	}

	private void OnButtonClick(GameObject _obj)
	{
		switch (_obj.name)
		{
			// Only the button named "list_cansel" is handled; it ends the wait in ShowWindow.
			case "list_cansel":
				m_close_clicked = true;
				break;
		}
	}

}
