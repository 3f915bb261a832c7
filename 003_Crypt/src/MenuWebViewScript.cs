/*
 * Shows a web page inside a menu frame and routes messages that come back from the page. Awake
 * instances the MenuWebView prefab under the menu root. Open records the type, an optional URL and
 * a close callback, sets the heading sprite and the view size, and then Show takes the URL for
 * that type from system text (or the given URL), appends the GET query and opens it. WebviewEvent
 * receives messages from the page: "unity:" commands either close the view or call actions
 * registered with SetPageAction, and messages whose host is in the permitted list go to
 * EventCallback. Any other non-empty message is opened in the external browser, and the view is
 * then closed. While the ranking panel is active, Update refreshes its labels every frame from the
 * player's ranking data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuWebViewScript : MonoBehaviour
{
#region Field
	public enum Type
	{
		None = -1,      // Controller

		NewsPaper,   //0 ニュースペーパ
		Taltetia,   //1 ユニプレイ
		GodsBoard,   //2 神々の掲示板（長女）
		TaltetiaPublic,   //3 ユニプレイ広報
		GodsHelp,   //4 神からのお知らせ（次女）
		Collabo,   //5 コラボお知らせ
		Graboss,   //6 グラボス新聞（パトラ・再診）
		FriendCode,   //7 フレンドコード
		FriendCodeDebug,   //8 フレンドコード（デバッグ）
		Ranking,    //9 ランキング
		RankingDebug,    // 10 ランキング(デバッグ)
		Twitter,    //11 ツイッターログイン
		Facebook,   // 12 フェイスブックログイン
	};

	/// <summary>
	/// Receives the raw text between the parentheses of a "unity:name(args)" message; StripArgs can
	/// split it.
	/// </summary>
	public delegate void PageAction(string _arg);// ページ呼び出し

	[SerializeField] MenuWebView m_Prefab_MenuWebView;
	MenuWebView m_MenuWebView;

	[SerializeField] ObjectSet m_ObjectSet = new ObjectSet();
	[System.Serializable] class ObjectSet
	{
		public GameObject m_MenuRoot;
		public UISprite m_TypeSprite;
		public GameObject m_Ranking;
		public UILabelGradation m_LabelLastTime;
		public UILabelGradation m_LabelRank;
		public UILabelGradation m_LabelRankPoint;
		public UILabelGradation m_LabelRankPointNow;
	}

	/// <summary>
	/// Stepped by Update; Show and Hide run on it.
	/// </summary>
	Coroutiner m_coroutine = new Coroutiner();

	Type m_type;
	/// <summary>
	/// Appended after a "?" as given, without any encoding.
	/// </summary>
	string m_get_query = string.Empty;
	System.Action m_OnClose;

	/// <summary>
	/// When non-empty, this replaces the system-text URL for the type.
	/// </summary>
	string m_specify_url = string.Empty;	// 指定URL

	/// <summary>
	/// These are looked up lazily in UpdateRanking and cached; a failed lookup is simply retried on
	/// the next frame.
	/// </summary>
	GDSText.TextInfo m_text_rank = null;	// ランクテキスト情報
	GDSText.TextInfo m_text_point = null;	// ポイントテキスト情報
	GDSText.TextInfo m_text_time = null;	// 更新時間テキスト情報

	System.Action<string> m_event_callback;
	/// <summary>
	/// Reloaded from system text on every Show, and read by CheckPermitURL.
	/// </summary>
	string[] m_permit_host_names;
	System.Func<MenuWebViewScript, string, System.Collections.IEnumerator> m_event_chara_menu;	// GET送信で「chara:ユーザIDを関数に渡す」

	/// <summary>
	/// Text entries are keyed by the CRC32 hash of their id string.
	/// </summary>
	readonly uint TEXT_RANK					= CRC.CRC32("sys_webview_ranking_rank");	// ランク更新
	readonly uint TEXT_TIME					= CRC.CRC32("sys_webview_ranking_time");	// 最終更新時間
	readonly uint TEXT_POINT				= CRC.CRC32("sys_webview_ranking_point");	// アクセスポイント

	/// <summary>
	/// Flipped by the hide button and passed to the view.
	/// </summary>
	bool m_visible = true;// Visibility用なので、geneInputは使用しない

	//--------------------------------------------------------------------------
	// C#で定義したイベントを付け足して使用する
	//--------------------------------------------------------------------------
	List<KeyValuePair<string, PageAction>> m_page_action;
	/**
	 * プロパティ
	 */
	public System.Action OnClose { set { m_OnClose = value; } }
	public string GETQuery { get { return m_get_query; } set{ m_get_query = value; } }
	public System.Action<string> EventCallback { get { return m_event_callback; } set { m_event_callback = value; } }
	public System.Func<MenuWebViewScript, string, System.Collections.IEnumerator> EventCharaMenu { get { return m_event_chara_menu; } set { m_event_chara_menu = value; } }

#endregion Field

#region public メソッド
	/**
	 *	Awake
	 */
	private void Awake()
	{
		// WebView表示画面を生成
		if( m_Prefab_MenuWebView != null
		&&	m_MenuWebView == null )
		{
			// Instanced only when a prefab is assigned and no view exists yet, and reparented
			// under the menu root with its transform reset.
			m_MenuWebView = Instantiate(m_Prefab_MenuWebView) as MenuWebView;
			Common.Utility.ResetTransform(m_MenuWebView.transform, m_ObjectSet.m_MenuRoot.transform);
		}
	}

	/**
	 *	Update
	 */
	private void Update()
	{
		m_coroutine.MoveNext();

		// ランキング表示更新
		if (m_ObjectSet.m_Ranking.activeSelf)
		{
			UpdateRanking();
		}
	}

	/**
	 *	表示
	 */
	public void Open(Type _type, System.Action _OnClose = null)
	{
        GameManager.SleepObject(false);
		Setup(_type, string.Empty, _OnClose);
		// Show finishes in its first step; its yield break only ends the coroutine.
		m_coroutine.Start(Show());
	}
	public void Open(Type _type, string _url, System.Action _OnClose = null)
	{
        GameManager.SleepObject(false);
        Setup(_type, _url, _OnClose);
		m_coroutine.Start(Show());
	}

	/**
	 *	Pageから実行するイベントを追加
	 */
	public void SetPageAction(string _actName, PageAction _act)
	{
		if (m_page_action == null)
		{
			// The list is created on first use. Duplicate names are kept, and RunPageAction calls
			// every entry whose name matches.
			m_page_action = new List<KeyValuePair<string, PageAction>>();
		}
		m_page_action.Add(new KeyValuePair< string, PageAction>(_actName, _act));
	}

	/**
	 *	引数をのぞいて返す
	 */
	public static string[] StripArgs(string _msg)
	{
		// Empty entries are dropped and each part is trimmed, then the first and the last
		// remaining double quote are removed. For example, "\"a\", b,,c" gives a, b and c.
		string[] delim = new string[] { "," };
		string[] args = _msg.Split(delim, System.StringSplitOptions.RemoveEmptyEntries);
		for(int i=0;i<args.Length;++i)
		{
			// スペース削除
			args[i] = args[i].Trim();

			// ダブルクォーテーション削除
			if (args[i].IndexOf("\"") >= 0)
			{
				args[i] = args[i].Remove(args[i].IndexOf("\""), 1);
			}
			if (args[i].LastIndexOf("\"") >= 0)
			{
				args[i] = args[i].Remove(args[i].LastIndexOf("\""), 1);
			}
		}
		return args;
	}

#endregion public メソッド

#region private メソッド
	/**
	 *	WebView上で閉じる演出をしてから非表示にする
	 */
	public void Close()
	{
        // Control is disabled here and re-enabled at the end of Hide.
        GameManager.DisableUIControl();
        m_coroutine.Start(Hide());
        GameManager.ResumeObject();
	}

	public void OpenCharaMenu(string _player_id)
	{
		// 機能が無い
		if (m_event_chara_menu == null)
		{
			return;
		}
		// Started on GameManager.Instance rather than on this component's Coroutiner.
		GameManager.Instance.StartCoroutine(m_event_chara_menu(this, _player_id));
	}

	/**
	 * Visibility
	 */
	public void SetVisibility(bool _show)
	{
		m_MenuWebView.SetVisibility(_show);
	}

	/**
	 * 対象のText取得
	 */
	int GetWebTxtIndex(Type _type)
	{
		// The first three types map to their enum value plus 1, and the rest map to fixed numbers,
		// several of which are shared; None falls through to 0. For example, GodsBoard (2) gives
		// 3, which becomes "web_txt03".
		switch (_type)
		{
			case Type.NewsPaper:
				return (int)_type + 1;
			case Type.Taltetia:
				return (int)_type + 1;
			case Type.GodsBoard:
				return (int)_type + 1;
			case Type.TaltetiaPublic:
				return 2;	// ゲーム版
			case Type.GodsHelp:
				return 4;	// ゲーム版
			case Type.Collabo:
				return 5;	// ゲーム版
			case Type.Graboss:
				return 4;	// ゲーム版
			case Type.FriendCode:
			case Type.FriendCodeDebug:
				return 6;	// ゲーム版
			case Type.Ranking:
			case Type.RankingDebug:
				return 7;	// ゲーム版
			case Type.Twitter:
			case Type.Facebook:
				return 8;	// ゲーム版
		}
		return (int)_type + 1;
	}

	/**
	 *	設定
	 */
	void Setup(Type _type, string _url, System.Action _OnClose)
	{
		m_type = _type;
		m_specify_url = _url;
		m_OnClose = _OnClose;
		int index = GetWebTxtIndex(_type);
		if (index >= 0)
		{
			m_ObjectSet.m_TypeSprite.spriteName = "web_txt" + index.ToString("00");
		}
		else
		{
			Common.Utility.SetActive(m_ObjectSet.m_TypeSprite, false);
		}

		// ランキング表示
		if (_type == Type.Ranking || _type == Type.RankingDebug)
		{
			// Activating the ranking panel makes Update start refreshing its labels every frame.
			Common.Utility.SetActive(m_ObjectSet.m_Ranking, true);
		}

		// WebView関連
		{
			// NOTE: NGUI上記設定は基本、画面が標準の場合：320 * 480が目安になっている
			WebView.SetupParam prm = new WebView.SetupParam();
			// Fixed at 640 by 1000 from the origin, whatever the type.
			prm.size = new WebView.Size(0, 0, 640, 1000);
			prm.callback = WebviewEvent;
			m_MenuWebView.Setup(prm);
		}
	}

	/**
	 *	PageApiの受け取り
	 *	API受信情報
	 *	unity:action_name(args,...)
	 */
	void RunPageAction(string _act)
	{
		// 動作が無い
		if (m_page_action == null)
		{
			return;
		}

		// For example, "unity:open(1,2)" gives appoint 5, args_s 10 and idx_e 14, so args_count is
		// 3, args is "1,2" and act_name is "open". Names are compared without regard to case.
		int appoint = _act.IndexOf(":");
		int args_s = _act.IndexOf("(");
		int idx_e = _act.LastIndexOf(")");
		int args_count = idx_e - args_s - 1;
		string args = args_count <= 0 ? string.Empty : _act.Substring(args_s + 1, args_count);
		string act_name = _act.Substring(appoint + 1, args_s - appoint - 1);
		for (int i = 0; i < m_page_action.Count; ++i)
		{
			var kvp = m_page_action[i];
			if (string.Compare(act_name.ToUpper(), kvp.Key.ToUpper()) == 0
			&& kvp.Value != null)
			{
				kvp.Value(args);
			}
		}
	}

	/**
	 * WebViewからのイベント
	 */
	void WebviewEvent(string _message)
	{
		Debug.Log("[MenuWebViewScript] WebviewEvent => " + _message);
		// 受信処理
		string receive = _message.ToUpper();
		if (receive.Contains("UNITY:"))
		{
			//「unity:xxx」のUnityイベント処理(WebViewからの受信）
			int appoint = receive.IndexOf(":");
			int args_s = receive.IndexOf("(");
			string act_name = receive.Substring(appoint + 1, args_s - appoint - 1);
			// CLOSE is handled here, before any registered page actions are consulted.
			if (string.Compare(act_name,"CLOSE") == 0)
			{
				// [unity:close()]でWebView終了
				Close();
			}
			else
			{
				// ページ(JS)上始動
				RunPageAction(_message);
			}
		}
		else if( CheckPermitURL(_message) )
		{
			// Permitted hosts, and any file URL, are handed to EventCallback and stay inside the
			// view.
			Debug.LogError("[MenuWebViewScript] Event " + _message);
			// 指定のイベント通常処理(WebViewからの受信)
			if (m_event_callback != null) m_event_callback(_message);
		}
		else if (!string.IsNullOrEmpty(_message))
		{
			Debug.LogError("[MenuWebViewScript] Not Permited URL " + _message);
			// 他のページへ移動したい
			Application.OpenURL(_message);
			// A host that is not permitted is opened in the external browser, and this view
			// closes.
			Close();
		}
	}

	//--------------------------------------------------------------------------
	// コルーチン
	//--------------------------------------------------------------------------
	/**
	 *	表示
	 */
	private IEnumerator Show()
	{
		Debug.Log("[MenuWebViewScript] Show");
		m_ObjectSet.m_MenuRoot.SetActive(true);
		LoadPermitHostList();

		// ページを開く（ここでWebView表示はされる）
		string url = GameDataManager.SystemText.SearchTextString("sys_webview_common_url",(int)m_type);
		// 指定URLが立てられている場合は
		if (!string.IsNullOrEmpty(m_specify_url))
		{
			// A URL given to Open takes the place of the system-text URL for the type.
			url = m_specify_url;
		}
		Debug.Log("[MenuWebViewScript] URL => " + url);
		// A non-empty GETQuery such as "id=5" is appended as "?id=5".
		m_MenuWebView.Open( url + (string.IsNullOrEmpty(GETQuery) ? string.Empty : "?" + GETQuery ));

		GameManager.EnableUIControl();
		yield break;
	}

	/**
	 *	非表示
	 */
	private IEnumerator Hide()
	{
		Debug.Log("[MenuWebViewScript] Hide");

		//	閉じ
		m_MenuWebView.Close();

		// The menu root is hidden before OnClose runs.
		m_ObjectSet.m_MenuRoot.SetActive(false);
		if( m_OnClose != null )
		{
			m_OnClose();
		}
        GameManager.EnableUIControl();
		yield break;
	}
#endregion private メソッド

#region Event
	private void OnCloseButtonClick()
	{
		Close();
	}

	private void OnHideButtonClick()
	{
		// Toggles only the view and its background; the menu frame stays shown.
		m_visible = !m_visible;
		m_MenuWebView.SetVisibility(m_visible);
	}

#endregion Event

	/**
	 *	許可するURLの読み込み
	 */
	private void LoadPermitHostList()
	{
		string hostNames = GameDataManager.SystemText.SearchTextString("sys_webview_permit_host_name");	// 「;」が来たら分割
		// Hosts are separated by ';'. Empty entries are dropped, and each entry is trimmed when it
		// is compared.
		m_permit_host_names = hostNames.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
	}

	/**
	 *	許可されているURLならtrue
	 */
	private bool CheckPermitURL(string _url)
	{
		if (string.IsNullOrEmpty(_url) || m_permit_host_names == null)
		{
			return false;
		}

		// A file-scheme URL is accepted whatever its host; any other URL needs an exact,
		// case-sensitive host match.
		System.Uri target = new System.Uri(_url);
		if( target.Scheme == System.Uri.UriSchemeFile )
		{
			return true;
		}
		// ホスト名がファイルシステム上では無い場合
		{
			string host = target.Host;
			for( int i=0;i<m_permit_host_names.Length;i++)
			{
				if( string.Compare( m_permit_host_names[i].Trim(), host ) == 0 )
				{
					return( true );
				}
			}
		}
		return false;
	}

	/**
	 *	Ranking更新
	 */
	private void UpdateRanking()
	{
		// Text entry 0 is used when ranking data is present and entry 1 when it is not.
		if (m_text_rank == null)
		{
			m_text_rank = GameDataManager.SystemText.SearchTextInfo(TEXT_RANK);
		}
		if(m_text_point == null)
		{
			m_text_point = GameDataManager.SystemText.SearchTextInfo(TEXT_POINT);
		}
		if (m_text_time== null)
		{
			m_text_time = GameDataManager.SystemText.SearchTextInfo(TEXT_TIME);
		}

		if( m_text_rank == null
		||	m_text_point == null
		||	m_text_time == null )
		{
			return;
		}

		GDDPlayerData.RankingParam ranking = PlayDataManager.PlayerData.Ranking;
		if (ranking != null && ranking.IsEnable())
		{
			// 新規取得
			Common.Utility.SetActive(m_ObjectSet.m_Ranking, true);
			string text = m_text_rank.SearchString(0);
			text = text.Replace("<RANK_NUM>", ranking.cur_rank.ToString() );
			m_ObjectSet.m_LabelRank.text = text;
			string textPoint = m_text_point.SearchString(0);
			m_ObjectSet.m_LabelRankPoint.text = textPoint.Replace("<POINT_NUM>", ranking.rank_point.ToString() );
			// The same point template fills two labels, once with rank_point and once with
			// cur_point.
			m_ObjectSet.m_LabelRankPointNow.text = textPoint.Replace("<POINT_NUM>", ranking.cur_point.ToString());
			string textTime = m_text_time.SearchString(0);
			textTime = textTime.Replace("<Y>", ranking.last_time.Year.ToString("d4"));
			textTime = textTime.Replace("<M>", ranking.last_time.Month.ToString("d2"));
			textTime = textTime.Replace("<D>", ranking.last_time.Day.ToString("d2"));
			// Each time part is padded to two digits: for 9:05:03, <H>, <MM> and <SS> become 09,
			// 05 and 03.
			textTime = textTime.Replace("<H>", ranking.last_time.Hour.ToString("d2"));
			textTime = textTime.Replace("<MM>", ranking.last_time.Minute.ToString("d2"));
			textTime = textTime.Replace("<SS>", ranking.last_time.Second.ToString("d2"));
			m_ObjectSet.m_LabelLastTime.text = textTime;
		}
		else
		{
			// 未取得
			Common.Utility.SetActive(m_ObjectSet.m_Ranking, true);
			string text = m_text_rank.SearchString(1);
			m_ObjectSet.m_LabelRank.text = text;
			string textPoint = m_text_point.SearchString(1);
			m_ObjectSet.m_LabelRankPoint.text = textPoint;
			m_ObjectSet.m_LabelRankPointNow.text = textPoint;
			string textTime = m_text_time.SearchString(1);
			m_ObjectSet.m_LabelLastTime.text = textTime;

		}
	}
}
