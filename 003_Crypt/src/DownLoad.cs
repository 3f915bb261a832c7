/*
 * Runs a download-and-install progress menu: an announce window with an OK button, a gauge, a
 * percentage, a file counter and a status label. Progress arrives through callbacks that take
 * Net.AssetDownloader.ProgressInfo, or through the static Menu* wrappers that go through the
 * single Instance. Each change is stored in m_download_inf and redrawn by MenuDownloadUpdate.
 * Start either waits for outside code to set ReadyShowMenu, or, when the scene is started on its
 * own, also fades in and lets Update's phase machine run. EndInstall marks completion and destroys
 * the parent object.
 */
using UnityEngine;
using System.Collections;

public class DownLoad : MonoBehaviour
{
	/// <summary>
	/// Status label texts; SetupText copies them into fields, and MenuDownloadUpdate picks one by
	/// state.
	/// </summary>
	private const string MSG_DOWNLOAD = "ダウンロードしています";
	private const string MSG_INSTALL = "インストールしています";
	private const string MSG_COMPLETE = "完了しました";

	/// <summary>
	/// Default full notice, used when no system text is found under "install_menu_txt_announce".
	/// </summary>
	private const string MSG_ANNOUNCE = "インストールデータを受信します\n\n通信環境が良い所で行って下さい\nデータが破損する可能性があります\n\nインストールが進行しない場合は\n一度アプリを終了させて\n再度起動してください\n\nアプリの終了方法は機種ごとに\n異なっていますので　そちらの\nマニュアルをご確認ください";
	private const string MSG_PREANNOU = "新しいデータが見つかりました\nダウンロードを開始します";

	// アナウンスウィンドウの高さ
	private const float WIN_HEIGHT_ANNOUNCE = 480.0f;
	/// <summary>
	/// Y scales for the announce window: the tall one fits the full notice, the short one the
	/// pre-announce message.
	/// </summary>
	private const float WIN_HEIGHT_PREANNOU	= 180.0f;


	/**
	* インスタンス
	*/
	static private DownLoad s_Instance	= null;
	/// <summary>
	/// Set by the first Awake only; the static wrappers return early or return false while it is
	/// null.
	/// </summary>
	static public DownLoad Instance		{get{return s_Instance;}}


	// 進行状態
	enum DownLoadState
	{
	    /// <summary>
	    /// Phases stepped by Update, and only after m_scene_loaded is set.
	    /// </summary>
	    None,
	    StartDownLoad,
	    NowDownLoad,
	    EndDownLoad,
	    End,
	}


	// インストール状態
	public enum InstallState
	{
		Setup,
		Install,
		DownLoad,
		Compleate,
	}


	// ダウンロードのインフォ構造体
	public class DownloadInfo
	{
		/// <summary>
		/// download_max is the file count, download_index the zero-based file in progress, and
		/// download_rate the overall fraction from 0 to 1.
		/// </summary>
		public int				download_max	= 0;
		public int				compleate_num	= 0;
		public int				download_index	= 0;
		public InstallState		now_dl_state	= InstallState.Setup;
		public float			download_rate	= 0.0f;
	}


	// ダウンロードメニューオブジェクト
	[System.Serializable]
	public class DownloadMenuObj
	{
		public GameObject		m_menu_root;
		[SerializeField]
		public GameObject		m_download_gauge;
		[SerializeField]
		public GameObject		m_download_gauge_meter;
		[SerializeField]
		public UILabelGradation	m_download_text;
		[SerializeField]
		public UILabelGradation	m_download_number;
		[SerializeField]
		public UILabelGradation	m_download_par;
		[SerializeField]
		public UILabelGradation	m_download_announce;
		[SerializeField]
		public GameObject		m_announce_window;
		[SerializeField]
		public Collider			m_announce_ok_col;
		[SerializeField]
		public GameObject		m_announce_win;
		[SerializeField]
		public GameObject		m_bg;
		[SerializeField]
		public UITexture		m_bg_texture	= null;
		/// <summary>
		/// X scale of the gauge meter at 100%; the meter width grows linearly from 0 up to this
		/// value.
		/// </summary>
		[SerializeField]
		public float			m_gauge_max_scale	= 400.0f;
	}


	// 準備設定
	// プロパティ
	public bool	NeedPreAnnounce
	{
		get { return m_need_pre_announce; }
		set { m_need_pre_announce = value; }
	}
	public bool ReadyShowMenu
	{
		get { return m_ready_show_menu; }
		set { m_ready_show_menu = value; }
	}


	// パラメータ
	private DownLoadState		m_phase;
	private bool				m_scene_loaded;
	private bool				m_download_compleate;
	private DownloadInfo		m_download_inf  = new DownloadInfo();

	private string				m_download_str;
	private string				m_install_str;
	private string				m_compleate_str;

	// インスペクタ設定
	// メニューオブジェクト
	[SerializeField]
	private DownloadMenuObj		m_menu_obj;
	// 完了時間(秒）
	[SerializeField]
	private float				m_comp_sec		= 1.5f;
	// 単体でシーンを起動
	[SerializeField]
	private bool				m_is_scene_start;

	//起動準備
	private bool				m_need_pre_announce;
	private bool				m_ready_show_menu;

	// 準備完了
	private bool				m_is_ready;


	// 起動時
	private void Awake()
	{
		// A later instance returns here, leaving s_Instance on the first one and its own phase and
		// flags at their defaults.
		if(s_Instance != null) return;

		s_Instance = this;

		m_phase = DownLoadState.StartDownLoad;
		m_scene_loaded = false;
		m_download_compleate = false;
		
		// Starts in the pre-announce layout (no background, short window) until Initialize picks
		// the real one.
		m_menu_obj.m_bg.SetActive(false);
		m_menu_obj.m_announce_win.transform.localScale = new Vector3(
						m_menu_obj.m_announce_win.transform.localScale.x,
						WIN_HEIGHT_PREANNOU,
						m_menu_obj.m_announce_win.transform.localScale.z);
	}


	// 起動
	private IEnumerator Start()
	{
		// When started alone, the fade-in runs alongside, and the wait below is skipped, so
		// Initialize runs in this same frame.
		if(m_is_scene_start)
		{
			StartCoroutine(PrepareToStart());
		}

		// Otherwise this waits one frame at a time until outside code sets ReadyShowMenu.
		while(!m_ready_show_menu && !m_is_scene_start)
		{
			yield return null;
		}

		Initialize();
	}


	// 更新
	private void Update()
	{
		// m_scene_loaded is set only by PrepareToStart, which only runs when the scene is started
		// alone.
		if(m_scene_loaded)
		{
			switch(m_phase)
			{
			case DownLoadState.StartDownLoad:

				if(MenuFade.IsFadeIn()) m_phase = DownLoadState.NowDownLoad;
				break;
			
			case DownLoadState.NowDownLoad:

				// Set by _MenuDownloadInfAllCompleate; the phase moves on first, so the wait
				// coroutine starts only once.
				if(m_download_compleate)
				{
					m_phase = DownLoadState.EndDownLoad;
					StartCoroutine(DownLoadCompleateWait());
				}
				break;

			case DownLoadState.EndDownLoad:

				// This fade-out is the one started by DownLoadCompleateWait after m_comp_sec.
				if(MenuFade.IsFadeOut())
				{
	            	SceneManager.RequestEndScene(gameObject, null);
	            	m_phase = DownLoadState.End;
				}
				break;
			}
		}
	}


	// 削除
	private void OnDestroy()
	{
		if(m_menu_obj.m_bg_texture != null)
			if(m_menu_obj.m_bg_texture.mainTexture != null)
			{
				// Drops the reference, then asks Unity to unload assets nothing references any
				// more, such as the background loaded in Initialize.
				m_menu_obj.m_bg_texture = null;
				Resources.UnloadUnusedAssets();
			}
	}


	// 開始準備
	private IEnumerator PrepareToStart()
	{
		SetupText();

		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		
		while(MenuFade.IsPlaying()) yield return null;

		// シーン読み込みフラグをON
		m_scene_loaded = true;
	}


	// テキストの初期化
	private void SetupText()
	{
		m_download_str = MSG_DOWNLOAD;
    	m_install_str	= MSG_INSTALL;
    	m_compleate_str	= MSG_COMPLETE;
    	
    	m_menu_obj.m_download_announce.text = SearchSystemText("install_menu_txt_announce", MSG_ANNOUNCE);
	}


	private string SearchSystemText(string _id, string _default)
	{
		// Falls back to the default when game data or its text table is missing, or when the id
		// gives null or an empty string.
		if(GameDataManager.Instance == null) return _default;
		if(GameDataManager.SystemText == null) return _default;

		string _text = GameDataManager.SystemText.SearchTextString(_id);
		if(string.IsNullOrEmpty(_text)) return _default;

		return _text;
	}


	// ダウンロード開始
	public void StartDownload(Net.AssetDownloader.ProgressInfo _info)
	{
		_SetupDownloadInf(_info.total_num, InstallState.DownLoad);
	}


	// ダウンロード更新
	public void UpdateDownload(Net.AssetDownloader.ProgressInfo _info)
	{
		// progress_rate is a percentage, so it is divided by 100 to get the fraction done of the
		// current file.
		float _rate = CalcTotalRate(_info.progress_rate/100f, _info.completed_num, _info.total_num);
		_DownloadInfUpdate( _rate, _info.completed_num);
	}


	// ダウンロード終了
	public void EndDownload(Net.AssetDownloader.ProgressInfo _info)
	{
	}


	// 展開開始
	public void StartInstall(Net.AssetDownloader.ProgressInfo _info)
	{
		_SetupDownloadInf(_info.total_num, InstallState.Install);
	}


	// 展開更新
	public void UpdateInstall(Net.AssetDownloader.ProgressInfo _info)
	{
		// Same combination as in UpdateDownload, but using the unzip counters.
		float _rate = CalcTotalRate(_info.zip_progress_rate/100f, _info.zip_completed_num, _info.total_num);
		_DownloadInfUpdate( _rate, _info.zip_completed_num);
	}


	// 展開終了
	public void EndInstall(Net.AssetDownloader.ProgressInfo _info)
	{
		// Marks completion and redraws first, then reports, then destroys the parent object along
		// with this component.
		_MenuDownloadInfAllCompleate();
		TrackingUtility.TrackStory(130u);
		Finalize();
	}


	// エラー
	public void Error()
	{
	}


	// 初期化
	private void Initialize()
	{
		SetupText();

		if(m_menu_obj.m_bg_texture != null)
		{
			if(m_menu_obj.m_bg_texture.mainTexture == null)
			{
				// ログイン背景のテクスチャを設定する
				m_menu_obj.m_bg_texture.uvRect = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
				// A uvRect of (0.5, 0, 0.5, 1) shows the right half of the texture; it is loaded
				// only when none is assigned.
				m_menu_obj.m_bg_texture.mainTexture = (Texture)Resources.Load("Menu/Image/login_bg");
			}
		}

		// Pre-announce shows the short window with a fixed message and no background; otherwise
		// the full notice from SetupText is shown with the background and the tall window.
		if(m_need_pre_announce)
		{
			m_menu_obj.m_bg.SetActive(false);

    		m_menu_obj.m_download_announce.text = MSG_PREANNOU;
    		
			m_menu_obj.m_announce_win.transform.localScale = new Vector3(
							m_menu_obj.m_announce_win.transform.localScale.x,
							WIN_HEIGHT_PREANNOU,
							m_menu_obj.m_announce_win.transform.localScale.z);

		}
		else
		{
			m_menu_obj.m_bg.SetActive(true);

			m_menu_obj.m_announce_win.transform.localScale = new Vector3(
							m_menu_obj.m_announce_win.transform.localScale.x,
							WIN_HEIGHT_ANNOUNCE,
							m_menu_obj.m_announce_win.transform.localScale.z);
		}

		m_menu_obj.m_menu_root.SetActive(true);
	}
	

	// 終了
	private void Finalize()
	{
		// Destroying the parent removes this object and its menu too, so OnDestroy runs.
		Destroy(transform.parent.gameObject);
	}


	// トータルレートの計算
	private float CalcTotalRate(float _single_rate, int _complete_num, int _total_num)
	{
		// With no files the pass counts as fully done. Example: total 4, completed 1, current file
		// at 0.5 gives 0.25 × 1 + 0.25 × 0.5 = 0.375.
		if(_total_num <= 0)
		{
			return 1.0f;
		}
		float _one_file = (1.0f / _total_num);
		float _single_file_rate = _one_file * _single_rate;
		float _complete_file_rate = (_one_file * _complete_num) + _single_file_rate;
		return _complete_file_rate;
	}

#region ■インタフェース
	// メニューインフォの設定
	static public bool MenuSetupInf(int _download_max, InstallState _state)
	{
		if(Instance == null)
			return false;

		return Instance._SetupDownloadInf(_download_max, _state);
	}


	// メニューインフォの登録
	public bool _SetupDownloadInf(int _max, InstallState _state)
	{
		// Only DownLoad and Install can start a counting pass; a max of zero is accepted.
		if(_state == InstallState.Setup || _state == InstallState.Compleate)
			return false;

		if(_max < 0)
			return false;

		// Resets progress so that each pass, download and then install, starts again from 0%.
		m_download_inf.now_dl_state = _state;
		m_download_inf.download_max = _max;
		m_download_inf.download_index = 0;
		m_download_inf.download_rate  = 0.0f;
		m_download_inf.compleate_num = 0;

		MenuDownloadUpdate();

		return true;
	}


	// ダウンロード情報の更新
	static public void MenuDownloadInfUpdate(float _dl_rate, int _dl_idx)
	{
		if(Instance == null) return;

		Instance._DownloadInfUpdate(_dl_rate, _dl_idx);
	}


	// ダウンロード情報の更新
	public void _DownloadInfUpdate(float _dl_rate, int _dl_idx)
	{
		if(_dl_rate <= 0.0f && 1.0f <= _dl_rate) return;

		// Stores the overall rate, already combined by CalcTotalRate, and the current file index,
		// then redraws.
		m_download_inf.download_rate = _dl_rate;
		m_download_inf.download_index = _dl_idx;

		MenuDownloadUpdate();
	}


	// ダウンロードインフォ全完了
	static public void MenuDownloadInfAllCompleate()
	{
		if(Instance == null) return;

		Instance._MenuDownloadInfAllCompleate();
	}


	// ダウンロードインフォ全完了
	public void _MenuDownloadInfAllCompleate()
	{
		// Update reads this flag to leave NowDownLoad, and MenuDownloadUpdate reads it to show the
		// complete text.
		m_download_compleate = true;
		m_download_inf.download_index = m_download_inf.download_max;
		m_download_inf.download_rate  = 1.0f;

		MenuDownloadUpdate();
	}


	// メニュー更新
	private void MenuDownloadUpdate()
	{
		// Example: a rate of 0.375 stays 0.375, so the meter x scale is 0.375 × 400 = 150 and the
		// label reads 37.50%.
		float _par = Mathf.Clamp(m_download_inf.download_rate, 0.0f, 1.0f);

		// ゲージの部分
		if(_par <= 0)
		{
			// At 0% the meter is hidden instead of being scaled to zero width.
			m_menu_obj.m_download_gauge_meter.SetActive(false);
		}
		else
		{
			m_menu_obj.m_download_gauge_meter.SetActive(true);
			float _value = _par * m_menu_obj.m_gauge_max_scale;
			Vector3 _scale = m_menu_obj.m_download_gauge_meter.transform.localScale;
			m_menu_obj.m_download_gauge_meter.transform.localScale = new Vector3(_value, _scale.y, _scale.z);
		}


		// パーセント表記
		float _par100 = _par * 100f;
		m_menu_obj.m_download_par.text = _par100.ToString("0.00") + "%";


		// ダウンロード退別数
		int _idx = Mathf.Clamp(m_download_inf.download_index + 1, 1, m_download_inf.download_max);
		// The counter shows the one-based file in progress clamped to 1..max: index 1 of 4 reads
		// (2/4), and after completion the index equals max and reads (4/4). With a max of 0 the
		// clamp yields (0/0).
		string _count_str = "(" + _idx.ToString() + "/" + m_download_inf.download_max.ToString() + ")";
		m_menu_obj.m_download_number.text = _count_str;


		// ステータス
		string _dl_status_str = (m_download_inf.now_dl_state == InstallState.Install)? m_install_str : m_download_str;
		// The install text is shown during Install and the download text otherwise; completion
		// overrides both.
		if(m_download_compleate)
			_dl_status_str = m_compleate_str;

		// The label is written only when its text actually changes.
		if(!_dl_status_str.Equals(m_menu_obj.m_download_text.text))
		{
			m_menu_obj.m_download_text.text = _dl_status_str;
		}
	}


	private IEnumerator DownLoadCompleateWait()
	{
		// Holds the complete state on screen for m_comp_sec before the fade-out that Update waits
		// for.
		yield return new WaitForSeconds(m_comp_sec);

		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
	}

#endregion

#region ■テスト
	/// <summary>
	/// Simulates 10 download files and then 2 install files, raising the rate by 0.01 each frame,
	/// and then marks everything complete.
	/// </summary>
	private IEnumerator TestDownLoading()
	{
		int _max = 10;
		_SetupDownloadInf(_max, DownLoad.InstallState.DownLoad);

		for(int _idx = 0; _idx < _max; _idx++)
		{
			for(float _rate = 0.0f; _rate < 1.0f; )
			{
				_rate += 0.01f;
				_DownloadInfUpdate(_rate, _idx);
				yield return null;
			}
		}

		_max = 2;
		_SetupDownloadInf(_max, DownLoad.InstallState.Install);

		for(int _idx = 0; _idx < _max; _idx++)
		{
			for(float _rate = 0.0f; _rate < 1.0f; )
			{
				_rate += 0.01f;
				_DownloadInfUpdate(_rate, _idx);
				yield return null;
			}
		}

		_MenuDownloadInfAllCompleate();
	}
#endregion

#region ■ボタンの操作
	// 準備完了しているかどうか
	public bool IsReady()
	{
		// Becomes true only in ReadyDownload, after the notice is dismissed.
		return m_is_ready;
	}

	// OKボタンクリック(事前に押下される)
	private void OnOKButtonClick()
	{
		// ReadyPreAnnounce clears m_need_pre_announce, so the first press shows the full notice
		// and the next press starts the download.
		if(m_need_pre_announce)
		{
			StartCoroutine(ReadyPreAnnounce());
		}
		else
		{
			StartCoroutine(ReadyDownload());
		}
	}

	// 準備アナウンスの開始
	private IEnumerator ReadyPreAnnounce()
	{
		Debug.Log("Start ReadyPreAnnounce");
		// 当たり判定を無効化
		m_menu_obj.m_announce_ok_col.enabled = false;

		// Clearing the flag here sends the next OK press to ReadyDownload.
		m_need_pre_announce = false;
		m_menu_obj.m_announce_window.SetActive(false);

		yield return null;

		// Puts the full notice text back in place of the pre-announce message set by Initialize.
		SetupText();
		m_menu_obj.m_announce_win.transform.localScale = new Vector3(
						m_menu_obj.m_announce_win.transform.localScale.x,
						WIN_HEIGHT_ANNOUNCE,
						m_menu_obj.m_announce_win.transform.localScale.z);

		// The steps are staged: resize the window, show the background after 0.1 s, then show the
		// window and re-enable the OK collider 0.3 s later, so the button cannot be pressed
		// mid-change.
		yield return new WaitForSeconds(0.1f);
	
	
		m_menu_obj.m_bg.SetActive(true);

		yield return new WaitForSeconds(0.3f);

		m_menu_obj.m_announce_window.SetActive(true);

		// 当たり判定の有効化
		m_menu_obj.m_announce_ok_col.enabled = true;
	}

	// ダウンロードの開始
	private IEnumerator ReadyDownload()
	{
		Debug.Log("Start ReadyDownload");
		// 当たり判定を無効化
		m_menu_obj.m_announce_ok_col.enabled = false;

		// The notice is hidden for good and the gauge is shown; the collider stays disabled, so OK
		// cannot fire again.
		m_menu_obj.m_announce_window.SetActive(false);

		m_menu_obj.m_download_gauge.SetActive(true);

		// 準備完了
		m_is_ready = true;

		yield break;
	}
#endregion
}
