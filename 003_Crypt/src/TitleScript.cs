/*
 * Runs the title screen from scene entry to the request that ends the scene. Start resets shared
 * managers and starts TouchStart, which logs in, shows notices and news, refreshes the main
 * character and then decides which menu buttons appear. Every sequence is a coroutine on
 * m_coroutiner, which advances only when Update calls MoveNext, and most sequences wrap their work
 * in GameManager.DisableUIControl and EnableUIControl. m_State tells LateUpdate whether to loop
 * the BGM or replay the opening event, and m_back_btn_dlg holds the routine the back button runs,
 * which the age-setting flows swap in and out. The start buttons end in GameStart, which resets
 * play data, syncs with the server on continue, captures party images and asks SceneManager to end
 * the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Unity calls Start, Update, LateUpdate and OnDestroy. Nothing in this class calls the On...Click
/// handlers; each one only starts a coroutine or changes a shared counter or flag.
/// </summary>
public class TitleScript : MonoBehaviour
{
	#region SerializeField

	// 長文メッセージメニュー
	[SerializeField]
	private UIPanel m_LongMessageMenu = null;

	// 共通メニュー
	[SerializeField]
	private UIPanel m_CommonMenu = null;

	// メインメニュー
	[SerializeField]
	private UIPanel m_MainMenu = null;

	// トライアルメニュー
	[SerializeField]
	private UIPanel m_TrialMenu = null;

	// タイトル画面を押す
	[SerializeField]
	private GameObject m_StartButton = null;

	// タイトル画面
	[SerializeField]
	private UIPanel m_TitlePanel = null;

	// タイトルロゴ
	[SerializeField]
	private UIPanel m_LogoPanel = null;

	// タイトル　Touch Start
	[SerializeField]
	private UIPanel m_TouchStartPanel = null;

	// 共通　専用フェードパネル
	[SerializeField]
	private UIPanel m_CommonFadePanel = null;

	// タイトルムービー
	[SerializeField]
	private GameObject m_TitleMovieParent = null;

	// TALTETIAボタン文字
	[SerializeField]
	private UILabelGradation m_TaltetiaButtonText = null;

	// プロローグ画像
	[SerializeField]
	private TweenAlphaChild m_PrologeTelop = null;

	// プロローグ後画像
	[SerializeField]
	private GameObject m_PrologeClear = null;

	// サブタイトル
	[SerializeField]
	private TweenAlphaChild m_SubTitle = null;

	// バージョン情報
	[SerializeField]
	private UILabel m_ProductVersion = null;

	// フィールド
	[SerializeField]
	private GameObject m_Map = null;

	// NewStartボタン 認証用
	[SerializeField]
	private MenuCommonButton m_NewStartButton = null;

	// NewStartボタン 文字
	[SerializeField]
	private UISprite m_NewStartButtonSprite = null;

	// NewStartボタン文字
	[SerializeField]
	private UILabel m_NewStartButtonLabelMain = null;
	/// <summary>
	/// Sub label under the NEW START text. SettingNewStartButton hides it when a save exists and
	/// moves the main label to make up for the gap.
	/// </summary>
	[SerializeField]
	private UILabel m_NewStartButtonLabelSub = null;

	// NewStartMiniButton ボタン
	[SerializeField]
	private MenuCommonButton m_NewStartMiniButton = null;
	// Continueボタン
	[SerializeField]
	private MenuCommonButton m_ContinueButton = null;
	// Taltetiaボタン
	[SerializeField]
	private MenuCommonButton m_TaltetiaButton = null;
	// テロップ確認ボタン
	[SerializeField]
	private MenuCommonButton m_WhatWFButton = null;
	// オープニングデモボタン
	[SerializeField]
	private MenuCommonButton m_OpeningDemoButton = null;

	// 戻るボタン
	[SerializeField]
	private GameObject m_BackButton = null;

	// メインメニューボタン用
	[SerializeField]
	private GameObject m_MainButtonRoot = null;

	// Android専用オブジェクト
	[SerializeField]
	private GameObject m_AndroidObject = null;

	// GoogleLogInボタン
	[SerializeField]
	private MenuCommonButton m_GPLogInButton = null;

	// GoogleLogOutボタン
	[SerializeField]
	private MenuCommonButton m_GPLogOutButton = null;

	// TALTETIAボタン上の文字
	[SerializeField]
	private GameObject m_TaltetiaObject = null;

	// TALTETIAボタン上の文字
	[SerializeField]
	private GameObject m_TaltetiaDescription = null;
	/// <summary>
	/// Shown whenever the TALTETIA button is hidden, and hidden whenever the button is shown.
	/// TouchStart and _TaltetiaAuth always set the two to opposite states.
	/// </summary>
	[SerializeField]
	private GameObject m_TaltetiaMark = null;

	// プロローグ画像
	[SerializeField]
	private UITexture m_PrologeExpoMessage = null;

	// 半透明背景
	[SerializeField]
	private UITexture m_PrologeHalfAlpha = null;

	// 次ページボタン
	[SerializeField]
	private GameObject m_PrologeNextButton = null;

	// 前ページボタン
	[SerializeField]
	private GameObject m_PrologePrevButton = null;

	// OKボタン
	[SerializeField]
	private GameObject m_LongMessageOKButton = null;


	/// <summary>
	/// Atlas given to every MenuAgeSetting instance that _OnNewButtonClick and PlayAgeInfo create.
	/// </summary>
	[SerializeField]
	private UIAtlas m_atlas = null;

	// イベントと同時に非表示にする対象のオブジェクトリスト
	[SerializeField]
	GameObject[] m_EventRelateObjects = null;

	// 年齢設定
	[SerializeField]
	private UIPanel m_AgePanel = null;
	[SerializeField]
	private UILabelGradation m_AgeTitle = null;
	[SerializeField]
	private GameObject m_AgeCaution = null;
	/// <summary>
	/// Not serialized. Holds the instance created from the AGE_SETTING resource.
	/// TouchBack_AgeSetting and PlayAgeInfo destroy it, and only PlayAgeInfo also sets this field
	/// back to null.
	/// </summary>
	private MenuAgeSetting m_AgeSetting = null;

	#endregion

	#region Member Value

	/// <summary>
	/// 1x1 white texture that Start creates once and places behind the prologue pages.
	/// ShowPrologeMessage fades it to half the page alpha to dim the menu underneath.
	/// </summary>
	private Texture2D m_HlfAlphaTexture = null;

	/// <summary>
	/// Start sets Menu. __EventStart sets Title once the event is showing. LateUpdate moves Title
	/// to Logo when the BGM ends. TouchBack and _OnNewButtonClick set None so that LateUpdate stops
	/// touching the BGM.
	/// </summary>
	private State m_State = State.None;
	/// <summary>
	/// Keys for MenuResourceManager. This class never calls LoadResource for YES_NO_WIN_NAME or
	/// AGE_SETTING; it only polls IsLoadedResource for them. It loads, instantiates and removes the
	/// three dialog resources below itself.
	/// </summary>
	private const string YES_NO_WIN_NAME = "YesNoWindow";					// リソースに登録しているYnWinの名前
	private const string AGE_SETTING = "AgeSetting";						// リソースに登録している年齢設定入力の名前
	private const string MENU_RES_WEBVIEW = "WebView";						// リソースに登録しているWebViewの名前
	private const string MENU_RES_WEBVIEW_WIN = "WebViewWindow";			// リソースに登録しているWebView表示専用ダイアログの名前
	private const string MENU_RES_NOTIFICATION = "TitleNotificationWindow";	// リソースに登録している釣書き表示専用ダイアログの名前

	// イベント名
	private const string EVENT_NAME_01 = "ev00_0020";
	private const string EVENT_NAME_02 = "ev00_0010";

	/// <summary>
	/// The main button root moves by this offset: minus to hide the menu, plus to show it again.
	/// Each minus slide must be matched by one plus slide on every return path, or the buttons end
	/// up 64 units further along the x axis per unmatched call.
	/// </summary>
	private readonly Vector3 SLIDE_VALUE = new Vector3(64.0f, 0.0f);

	/// <summary>
	/// Enabled only while the title waits for a touch. __EventStart and TouchBack enable it; Start
	/// and OnTouchStartButtonClick disable it, so a second tap cannot start TouchStart twice.
	/// </summary>
	BoxCollider		m_TouchStartButtonCol = null;											//!< TouchStartボタン用コライダー
	private const int TITLE_BGM_ID = 10000;
	/// <summary>
	/// Null until the first play. LateUpdate restarts it in Menu state, and it tells Title state
	/// when the tune has finished.
	/// </summary>
	private SoundData m_SoundBGM = null;

	// 追加処理
	Coroutiner m_coroutiner = new Coroutiner();
	MenuYesNoWindow m_YNWin = null;
	MenuWebViewScript m_WebView = null;
	/// <summary>
	/// Assigned from outside through TitleLogo. OnDestroy destroys its GameObject, so once this
	/// field is set this class owns the player.
	/// </summary>
	MoviePlayer m_MoviePlayerTitleLogo = null;		//!< タイトル画面ムービー再生
	UITexture m_MovieTexTitleLogo = null;			//!< ムービー映像用テクスチャ

	bool m_is_charaparts_chaged;													//!< ひっそり操作シーンからの戻りの判定用
	/// <summary>
	/// Shared between WatchTouch, WatchEventEnd and ShowPrologeMessage. A tap in WatchTouch sets
	/// it, which ends WatchEventEnd's wait for the event to finish.
	/// </summary>
	bool m_SkipFlag = false;														//!< スキップ用のフラグ

	float m_fade_duration = 0.25f;													//!< フェードにかかる時間

	/// <summary>
	/// Current page index. OnPrevButtonClick and OnNextButtonClick change it; ShowPrologeMessage
	/// waits for it to change and stops once it reaches m_PrologeExpoNum.
	/// </summary>
	int m_PrologeExpoCount = 0;														//!< プロローグ文表示カウント
	/// <summary>
	/// Page count. ShowPrologeMessage sets it to 2 when called for the "what is" pages; nothing in
	/// this class sets it back to 5.
	/// </summary>
	private int m_PrologeExpoNum = 5;								//!< プロローグ文表示上限

	/// <summary>
	/// Starts from local save data in Start. After login, TouchStart overwrites it with whether
	/// InvitationCode is non-empty. It decides between Continue and New Start and whether
	/// _OnNewButtonClick asks to delete data.
	/// </summary>
	[SerializeField]
	private bool m_IsExistMainSaveData = false;						//!< メインデータの存在フラグ
	[SerializeField]
	private bool m_IsExistProrogSaveData = false;					//!< プロローグデータの存在フラグ


	/// <summary>
	/// Write-only. The class only reads the player through m_MoviePlayerTitleLogo.
	/// </summary>
	public MoviePlayer	TitleLogo
	{
		set { m_MoviePlayerTitleLogo = value; }
	}

	// Online接続
	GameObject m_Prefab_Download = null;

	/// <summary>
	/// Copied from GnLogin after TouchStartConnection. When it is true, RunProcContinue skips its
	/// own quest-status sync. It stays false when TouchStart ran with login skipped.
	/// </summary>
	bool m_is_done_sync_quest_status = false;						//!< done of	synchronize quest status

	/// <summary>
	/// Start sets TouchBack. _OnNewButtonClick switches it to TouchBack_AgeSetting and PlayAgeInfo
	/// to TouchBack_NewAgeCheck. _OnNewButtonClick also compares it to detect that the back button
	/// was used.
	/// </summary>
	Func<IEnumerator> m_back_btn_dlg;					//!< back button delegate
	/// <summary>
	/// TouchBack_NewAgeCheck sets it. PlayAgeInfo then leaves its wait and repeats the whole notice
	/// and age-input sequence while it is true.
	/// </summary>
	bool m_newage_check_loop = false;					//!< loop check on dialog "are you over 13?"

	[SerializeField]
	ProgressBar	m_progress_bar = new ProgressBar();					//!< preogress bar on deleting save data

	/// <summary>
	/// Kept in a field because the WebView callback creates it and _TaltetiaAuth uses it later;
	/// _TaltetiaAuth sets it back to null at the end.
	/// </summary>
	GnLogin m_gn_login = null;											//!< for taltetia authorization

	// ダウンロード画面の登録
	DownLoad Download { get; set; }

	/// <summary>
	/// Name of the event this screen last started. __EventStart compares it with the wanted name to
	/// choose between reset, first play and a full stop-and-replay.
	/// </summary>
	private string m_playing_event = null;
	/// <summary>
	/// Chooses the opening event. It is set from InvitationCode after login and after TALTETIA
	/// auth, and cleared when save data is deleted.
	/// </summary>
	public bool ExistsChara { get; set; }

	#endregion


	/// <summary>
	/// Ten-second countdown shown before save data is deleted. The cancel button can stop it, and
	/// _OnNewButtonClick steps Update itself each frame and reads m_state for the result.
	/// </summary>
	[Serializable]
	public class ProgressBar
	{
		public enum State
		{
			Progress,
			Complete,
			Cancel,
		}
		public UIPanel				m_Panel = null;
		public GameObject			m_RootObj = null;
		public UISprite				m_BarSprite = null;
		public UILabel				m_PercentLabel = null;
		public GameObject			m_CancelButton = null;
		public MenuCommonAnimation	m_Animation = null;

		public State				m_state = State.Progress;
		public float				m_elapse = 0.0f;
		/// <summary>
		/// Bar x-scale at 100 percent. SetPrgressRate scales it by the rate, so a rate of 0.5 gives
		/// a scale of 200.
		/// </summary>
		public float				m_gauge_width = 400.0f;

		/// <summary>
		/// Seconds for the bar to go from empty to full.
		/// </summary>
		public readonly float		m_second = 10.0f;

		/// <summary>
		/// Must run before Show. Otherwise a Complete or Cancel state left from an earlier use
		/// would end the caller's Progress loop at once.
		/// </summary>
		public void Reset()
		{
			m_elapse = 0.0f;
			m_state = State.Progress;
			SetPrgressRate(0.0f);
		}

		/// <summary>
		/// Does nothing after Complete or Cancel. Example: 2.5 seconds elapsed gives a rate of
		/// 0.25, a bar scale of 100 and a label of 25%. Once the clamped rate is approximately 1 it
		/// snaps to exactly 1 and the state becomes Complete.
		/// </summary>
		public void Update()
		{
			if(m_state != State.Progress) return;

			m_elapse += Time.deltaTime;
			float rate = m_elapse / m_second;
			rate = Mathf.Clamp(rate, 0.0f, 1.0f);
			if(Mathf.Approximately(rate, 1.0f))
			{
				rate = 1.0f;
				m_state = State.Complete;
			}
			SetPrgressRate(rate);
		}

		public void SetPrgressRate(float _rate)
		{
			// gauge
			m_BarSprite.transform.localScale = 
				new Vector3(_rate * m_gauge_width, m_BarSprite.transform.localScale.y, m_BarSprite.transform.localScale.z);

			// percent
			int percent = (int)Mathf.Ceil(_rate * 100.0f);
			m_PercentLabel.text = percent.ToString() + "%";
		}

		public void Cancel()
		{
			m_state = State.Cancel;
		}

		/// <summary>
		/// The cancel button stays hidden until animation list index 0 (showing) finishes, so
		/// cancelling is possible only once the panel is fully in. OnCompeteFunc is replaced on
		/// each call, so Show and Hide must not overlap.
		/// </summary>
		public IEnumerator Show()
		{
			m_Panel.gameObject.SetActive(true);
			m_CancelButton.SetActive(false);

			bool is_end = false;
			m_Animation.PlayListIndex = 0;
			m_Animation.OnCompeteFunc = () => { is_end = true; };
			m_Animation.RunTween();
			while(!is_end)
			{
				yield return null;
			}
			m_CancelButton.SetActive(true);
		}

		/// <summary>
		/// Hides the cancel button before animation list index 1 runs and turns the panel off only
		/// after it completes.
		/// </summary>
		public IEnumerator Hide()
		{
			m_CancelButton.SetActive(false);

			bool is_end = false;
			m_Animation.PlayListIndex = 1;
			m_Animation.OnCompeteFunc = () => { is_end = true; };
			m_Animation.RunTween();
			while(!is_end)
			{
				yield return null;
			}
			m_Panel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	void Start()
	{
		// Created once. Its alpha starts at 0 so the dimming layer is invisible until the first
		// prologue page fades in.
		if(m_HlfAlphaTexture == null)
		{
			m_HlfAlphaTexture = new Texture2D(1, 1);
			m_HlfAlphaTexture.SetPixel(0, 0, Color.white);
			m_HlfAlphaTexture.Apply();
			m_PrologeHalfAlpha.mainTexture = m_HlfAlphaTexture;
			m_PrologeHalfAlpha.alpha = 0f;
		}

		// シーン入り直し時の初期において
		// 必ず設定ファイルの設定を反映させるため、ロードを要求する
		#region キャラ作成のリセット処理
		// easycapture処理が正常に行われない為、ここでデータを作っておく
		CharaMakeUtility.ResetLoadInfo();
		// These resets give a clean state every time the title scene is entered, including on
		// return from later scenes.
		Banner.Reset();
		Banner.SetActive( false );
		if( MenuCommonUI.IsShowTutorialArrow )
		{
			MenuCommonUI.HideTutorialArrow( -1.0f );
		}
		MenuTutorial.Intialize();
		MenuTalk.ClearRequest();

		// データフラッシュの許可
		SaveData.EnableFlush();

		// ステート管理
		MenuStateCtrl.ClearStateAll();

		// 現在のシーンを設定
		MenuLayerManager.ResetAll();
		// OnDestroy pops this scene, so the push here and that pop must stay paired.
		MenuLayerManager.PushScene(MenuLayerManager.SceneType.Title);

		MenuBoost.Reset();

		// キャラ関連リセット

		MenuCommonBG.Reset();

		PlayDataManager.Reset(true);

		// Command scripts stay disabled on the title screen.
		RunCmdScript.SetEnableCallCmd(false);
		#endregion

		// Trial builds set World_shuffle_remine_time to 40 minutes from the current local time.
		if ( DebugParam.IsTrial )
		{
			// トライアルの場合、現在時刻を加算
			PlayDataManager.PlayerData.World_shuffle_remine_time = DateTime.Now.AddMinutes( 40 );
			Debug.Log(PlayDataManager.PlayerData.World_shuffle_remine_time);
		}

		#region 説明文表示処理

		// false asks for the main save and true for the prologue save. TouchStart later replaces
		// the main flag with the login result.
		m_IsExistMainSaveData = PlayDataManager.HasSaveData(false);
		m_IsExistProrogSaveData = PlayDataManager.HasSaveData(true);

		// The collider may be absent; every use checks it for null first.
		m_TouchStartButtonCol = m_TouchStartPanel.GetComponent<BoxCollider>();

		// Default back behaviour; the age-setting flows replace it for as long as they run.
		m_back_btn_dlg = TouchBack;

		#endregion


		//TrialTitlePageでの使用用に念のため回収しておいているリソースを読み込み
		TrialReset.FadeOut(0.00001f);

		#region Emvary Delete Private Chara
		// キャラ削除
		for(uint iPc = 1; iPc < 3; iPc++)
		{
            // Main chara slots 1 and 2 are destroyed on each scene entry. Slot 0 is kept;
            // SetEventRelateObjectActive toggles it and OnDestroy hides it.
            if( CharaManager.GetMainChara(iPc) != null )
			{
				print( "Delete EditMainChara[" + iPc + "]" );
				CharaManager.DestroyMainChara(iPc, true);
			}
		}
		#endregion

		// バージョン表記
		m_ProductVersion.text = Version.ProductVersionPrefix + Version.ProductVersion;

		// ユニプレイ文言
		m_TaltetiaButtonText.text = GameDataManager.SystemText.SearchTextString("title_menu_taltetia");

		// Prologue images start hidden and the subtitle starts visible.
		m_PrologeTelop.gameObject.SetActive(false);
		m_PrologeClear.gameObject.SetActive(false);
		m_SubTitle.gameObject.SetActive(true);

		m_PrologeExpoCount = 0;

		// The title and touch-start panels stay off until __EventStart turns them on at zero
		// alpha.
		m_TitlePanel.gameObject.SetActive(false);
		m_TouchStartPanel.gameObject.SetActive(false);
		if(m_TouchStartButtonCol != null)
		{
			m_TouchStartButtonCol.enabled = false;
		}

		// Menu state makes LateUpdate loop the title BGM while TouchStart runs.
		m_State = State.Menu;

		// _is_fast skips the half-second delay. Login is not skipped here, so this first pass runs
		// the network connection, notices and news.
		m_coroutiner.Start(TouchStart(true));

		// フェードアウト
		MenuFade.PlayFadeOut();
		// Runs right after the fade-out request without waiting for it to finish.
		FrameBoard.Show();
	}


	/// <summary>
	/// Releases what this screen created: the download prefab, a one-second BGM fade-out and the
	/// movie player. It then hides main chara slots 0 to 2 without destroying them, pops the Title
	/// scene and stops any event.
	/// </summary>
	void OnDestroy()
	{
		// ダウンロード画面
		UnloadSceneDownLoad();

		// BGM破棄
		if(m_SoundBGM != null)
		{
			m_SoundBGM.Stop(1.0f);
		}

		if(m_MoviePlayerTitleLogo != null)
		{
			GameObject.Destroy(m_MoviePlayerTitleLogo.gameObject);
			m_MoviePlayerTitleLogo = null;
		}

		// Loops over slots 0, 1 and 2, while Start destroys only slots 1 and 2.
		for(int i = 0; i < 3; ++i)
		{
            EditChara chara = CharaManager.GetMainChara((uint)i);
			if(chara != null)
			{
				chara.gameObject.SetActive(false);
			}
		}
		
		// 現在のシーンを設定
		MenuLayerManager.PopScene();

		// イベント終了
		EventManager.StopEvent();
	}

	void Update()
	{
		// The only place the coroutiner advances. If this component is disabled, every flow
		// started through m_coroutiner freezes where it is.
		m_coroutiner.MoveNext();
	}

	void LateUpdate()
	{
		// Title: if the BGM finished while the screen sat untouched, the opening event replays
		// through PlayLogo and the state becomes Logo so this fires once. Menu: the BGM is
		// restarted whenever it ends, which makes it loop. Logo and None do nothing.
		switch(m_State)
		{
			case State.Title:
				if(m_SoundBGM != null && m_SoundBGM.IsEnd())
				{
					print("BGMが終わっても放置されていたらロゴ再生");
					m_State = State.Logo;
					m_coroutiner.Start(PlayLogo());
				}
				break;
			case State.Menu:
				if(m_SoundBGM != null && m_SoundBGM.IsEnd())
				{
					m_SoundBGM = SoundManager.Play(SND_TYP.BGM, TITLE_BGM_ID, 1.0f, 0.0f, 0);
				}
				break;
			case State.Logo:
			case State.None:
			default:
				break;
		}
	}

	void EventStart()
	{
		m_coroutiner.Start(__EventStart());
	}
	/// <summary>
	/// Order matters: fade out, arm the touch collider, wait until the movie is ready, start or
	/// restart the event and wait until it plays, restart the BGM, hide the menus, park the movie,
	/// fade in, then start the watchers that end the event.
	/// </summary>
	IEnumerator __EventStart()
	{
		print("EventStart");

		// 画面をフェードアウト
		MenuFade.PlayFadeOut();
		while(!MenuFade.IsFadeOut())
		{
			yield return null;
		}
		m_TouchStartButtonCol.enabled = true;

		// ロゴのムービーの準備が終わるまで待つ
		while(!m_MoviePlayerTitleLogo.IsReady())
		{
			yield return null;
		}

		// Example: after save data is deleted, ExistsChara is false, so EVENT_NAME_01 is wanted.
		// If EVENT_NAME_02 was playing, the names differ and the full stop, delete and replay
		// branch runs.
		string event_name = ExistsChara ? EVENT_NAME_02 : EVENT_NAME_01;

		// No event started by this screen yet: an event that is already playing is only reset;
		// otherwise the wanted event is played with KeepEnd and its name is recorded.
		if(string.IsNullOrEmpty(m_playing_event))
		{
			if(EventManager.IsPlaying == true)
				EventManager.Reset();
			else
			{
				// 終了しないので指定
				EventManager.SetAttr(EventManager.Attribute.KeepEnd);

				EventManager.PlayEvent(event_name);
				m_playing_event = event_name;
			}
		}
		else if(event_name != m_playing_event)
		{
			// 再生中のイベントを破棄してから再生し直す
			EventManager.StopEvent();
			while(EventManager.IsBusy)
			{
				yield return null;
			}
			EventManager.DeleteEvent();
			while(EventManager.IsBusy)
			{
				yield return null;
			}

			// 終了しないので指定
			EventManager.SetAttr(EventManager.Attribute.KeepEnd);

			EventManager.PlayEvent(event_name);
			m_playing_event = event_name;
		}
		else if(EventManager.IsPlaying)
		{
			EventManager.Reset();
		}

		// イベント開始まで待つ
		while(!EventManager.IsPlaying)
		{
			yield return null;
		}

		FrameBoard.Show();

		// イベント開始前にBGMを止める
		m_SoundBGM.Stop(0);
		// All sounds stop and the title BGM starts from the beginning, together with the event.
		SoundManager.StopAll(0);
		m_SoundBGM = SoundManager.Play(SND_TYP.BGM, TITLE_BGM_ID, 1.0f, 0.0f, 0);

		// コモンメニューを消す
		m_CommonMenu.gameObject.SetActive(false);
		m_CommonFadePanel.gameObject.SetActive(false);

		// メインメニューを消す
		m_MainMenu.gameObject.SetActive(false);

		// トライアルメニューを消す
		m_TrialMenu.gameObject.SetActive(false);

		// タイトル文字は後ほど表示を開始してもらうため非表示にしておく
		m_TitlePanel.gameObject.SetActive(true);
		// Turned on at zero alpha so WatchEventEnd can fade them in once the event is over.
		m_TouchStartPanel.gameObject.SetActive(true);
		m_TitlePanel.alpha = 0.0f;
		m_TouchStartPanel.alpha = 0.0f;

		// タイトルのムービーはイベントが終了するまで再生を止めておく
		if(m_MoviePlayerTitleLogo != null)
		{
			// ムービー画像のテクスチャを取得
			if(m_MovieTexTitleLogo == null)
			{
				// The movie texture is created only once, on the first call, and reused on
				// replays.
				m_MovieTexTitleLogo = MovieManager.CreateRequestUITexture
											(m_MoviePlayerTitleLogo,
											 m_TitleMovieParent,
											 MovieManager.SCALE.SCREEN_SIZE,
											 MovieManager.DIR.DOWN
											 );
				m_TitleMovieParent.transform.localScale *= 1.0f;
			}

			// 生成できたなら、ムービーを一度真っ黒にしておく
			m_MoviePlayerTitleLogo.SeekAndPause(0);
			// Paused on frame 0 and moved off screen to (3000, -3000). WatchEventEnd unpauses it
			// and moves it to (318, -372.8).
			m_MovieTexTitleLogo.transform.localPosition = new Vector3(3000.0f, -3000.0f, -320.0f);
		}

		// フェードイン
		MenuFade.PlayBlurFadeIn();
		while(!MenuFade.IsFadeIn())
		{
			yield return null;
		}

		// Cleared before the watchers start so that an earlier tap cannot end this event at once.
		m_SkipFlag = false;

		// イベントが終わるまで戻らなくする
		m_coroutiner.Start(WatchEventEnd());
		// Both run in parallel. WatchTouch sets m_SkipFlag on a tap; WatchEventEnd finishes when
		// the event ends or that flag is set.
		m_coroutiner.Start(WatchTouch());

		// フェードアウト 押すように促す画像がまだ表示されているので待つだけ待つ
		yield return m_coroutiner.StartWaitForSeconds(1.0f);
		// タッチ状態になる
		m_State = State.Title;
	}


	// スクリプト言語で表示したイベント用オブジェクトを非表示にする処理。キャラは真っ白だし、マップは黒背景。
	private void SetEventRelateObjectActive(bool _active)
	{
        // Turns on or off main chara slot 0, the main map, the current event object and every
        // non-null entry in m_EventRelateObjects. Destroyed objects count as false, so they are
        // skipped.
        EditChara deb = CharaManager.GetMainChara(0);
		if(deb)
		{
			deb.gameObject.SetActive(_active);
		}

		GameObject mapobj = MapManager.GetMainMap();
		if(mapobj)
		{
			mapobj.SetActive(_active);
		}

        // イベントオブジェクトも非表示に
        EventObjectLogic event_object = EventManager.GetCurrentEventObject();
        if (event_object != null)
        {
            event_object.gameObject.SetActive(_active);
        }

		// イベントで使用したWFクリスタルも非表示に
		foreach(GameObject obj in m_EventRelateObjects)
		{
			if(obj)
			{
				obj.SetActive(_active);
			}
		}
	}

	/// <summary>
	/// ゲーム開始ボタンを押したときの処理
	/// </summary>
	void OnTouchStartButtonClick()
	{
		// The collider goes off before anything else so a second tap cannot start another
		// TouchStart.
		if(m_TouchStartButtonCol != null)
		{
			m_TouchStartButtonCol.enabled = false;
		}
		m_State = State.Menu;
		// Login is skipped here. TouchStart only rebuilds the menu from the flags already set and
		// fades in at its end.
		m_coroutiner.Start(TouchStart(false, true));
	}

	IEnumerator WatchTouch()
	{
		// Taps during the first second are not read, because the loop below starts only after this
		// wait.
		yield return m_coroutiner.StartWaitForSeconds(1.0f);

		// イベント閲覧用の画面をタッチするとイベント非表示に
		while(InputTouch.GetTapCount(0) <= 0 && !m_SkipFlag)
		{
			yield return null;
		}

		// Also set when the loop ended because the flag was already true, so setting it again
		// changes nothing.
		m_SkipFlag = true;
	}

	IEnumerator WatchEventEnd()
	{
		// UI stays locked until both title panels have faded in at the end of this routine.
		GameManager.DisableUIControl();

		// イベントが開いているときのみ
		if(EventManager.GetCurrentEventObject() != null)
		{
			while(true)
			{
				// Polled each frame; the loop ends on either the event's own end or a tap.
				if(EventManager.GetCurrentEventObject().IsEnd == true)
				{
					break;
				}
				else if(m_SkipFlag == true)
				{
					break;
				}
				yield return null;
			}
		}
		else
		{
			// With no event object there is nothing to wait for, so the screen fades straight in
			// at the bottom fade depth.
			MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		}

		// ムービーを止めていたことを解除して、配置を調整
		if(m_MoviePlayerTitleLogo)
		{
			// Unpauses the movie that __EventStart paused and moves it from the off-screen spot
			// into view.
			m_MoviePlayerTitleLogo.Pause(false);
			m_MovieTexTitleLogo.transform.localPosition = new Vector3(318.0f, -372.8f, -320.0f);
		}

		yield return m_coroutiner.StartWaitForSeconds(0.5f);

		// TimeAnimation passes r from 0 to 1 over 0.5 seconds. The title panel fades in first and
		// the touch-start panel after it, so the panels are complete about 1.5 seconds after the
		// event ends, counting the 0.5-second wait.
		yield return m_coroutiner.StartChild(Common.Enumerator.TimeAnimation((p, r) =>
		{
			float a = Mathf.Lerp(0, 1, r);
			m_TitlePanel.alpha = a;
		}, null, 0.5f));

		yield return m_coroutiner.StartChild(Common.Enumerator.TimeAnimation((p, r) =>
		{
			float a = Mathf.Lerp(0, 1, r);
			m_TouchStartPanel.alpha = a;
		}, null, 0.5f));

		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Replays the opening when the title sits idle. The event is reset after a full fade-out and a
	/// one-second pause, and EventStart then takes its reset or replay branch based on
	/// m_playing_event.
	/// </summary>
	IEnumerator PlayLogo()
	{
		print("PlayLogo");

		GameManager.DisableUIControl();

		// フェードアウト
		MenuFade.PlayFadeOut();
		while(!MenuFade.IsFadeOut())
		{
			yield return null;
		}

		yield return m_coroutiner.StartWaitForSeconds(1.0f);

		// イベントリセット
		EventManager.Reset();
		// イベント開始
		EventStart();

		// Re-enabled right after EventStart is queued; __EventStart does not lock the UI itself.
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// 「はじめる」を押したときの処理
	/// </summary>
	IEnumerator TouchStart(bool _is_fast = false, bool _skip_login = false)
	{
		// Besides the menu itself, this also takes the first-start path of notices and news when
		// _skip_login is false.
		GameManager.DisableUIControl();

		// The common menu is turned on briefly because GetComponentInChildren without arguments
		// ignores inactive objects. This re-enables the back button collider that
		// OnBackButtonClick turns off.
		m_CommonMenu.gameObject.SetActive(true);
		MenuCommonButton back = m_CommonMenu.GetComponentInChildren<MenuCommonButton>();
		if(back)
		{
			back.collider.enabled = true;
		}
		m_CommonMenu.gameObject.SetActive(false);
		if(!_is_fast)
		{
			yield return m_coroutiner.StartWaitForSeconds(0.5f);
		}
		// The fade-out is requested only if the screen is not already faded out, and the loop
		// below waits for it either way.
		if(!MenuFade.IsFadeOut())
		{
			MenuFade.PlayFadeOut();
		}
		while(!MenuFade.IsFadeOut())
		{
			yield return null;
		}

		m_TitlePanel.gameObject.SetActive(false);
		m_TouchStartPanel.gameObject.SetActive(false);

		// ネットワーク通信
		if(!_skip_login)
		{
			// ゲーム起動時の通信
			GnLogin gn_login = new GnLogin();

			// 通信初期化
			gn_login.InitTouchStartConnection();
			// Until a download prefab is registered, GnLogin loads the download scene through
			// LoadSceneDownLoad. The handler below removes that loader once a prefab is found, so
			// the scene is not loaded twice.
			gn_login.OnLoadDownloadMenu += GnLogin.LoadSceneDownLoad;
			gn_login.OnSetupDownloadMenu += (Net.AssetDownloader.ProgressInfo x, object obj) =>
			{
				// Only the first setup that yields a DownLoad component hooks its callbacks; later
				// calls find Download already set and do nothing.
				if(Download == null)
				{
					m_Prefab_Download = (obj as GameObject);
					Download = (m_Prefab_Download != null) ? m_Prefab_Download.GetComponentInChildren<DownLoad>() : null;
					// ダウンロード画面Prefabの登録可能
					if(Download != null)
					{
						// ダウンロード画面の登録
						gn_login.IsReadyDownloadMenu += Download.IsReady;
						gn_login.OnStartAssetDownload += Download.StartDownload;
						gn_login.OnUpdateAssetDownload += Download.UpdateDownload;
						gn_login.OnEndAssetDownload += Download.EndDownload;
						gn_login.OnStartAssetUnpack += Download.StartInstall;
						gn_login.OnUpdateAssetUnpack += Download.UpdateInstall;
						gn_login.OnEndAssetUnpack += Download.EndInstall;
						gn_login.OnError += Download.Error;

						// Prefab設定済み
						gn_login.OnLoadDownloadMenu -= GnLogin.LoadSceneDownLoad;
						// Download画面表示可能へ
						Download.ReadyShowMenu = true;
					}
				}
			};

			// タイトルタッチ時の接続
			yield return m_coroutiner.StartChild(gn_login.TouchStartConnection());

			// quest状態同期済み
			m_is_done_sync_quest_status = gn_login.IsDoneSyncQuestStatus;

			// フラグの設定
			m_IsExistMainSaveData = string.IsNullOrEmpty(PlayDataManager.PlayerData.InvitationCode) == false;
			// A non-empty InvitationCode counts as main save data, and ExistsChara follows it,
			// which changes the opening event for later replays.
			ExistsChara = m_IsExistMainSaveData;
		}

		// With true, the trial menu fades out and the main menu fades in.
		yield return m_coroutiner.StartChild(__SettingShowMenu(true));

		m_CommonMenu.gameObject.SetActive(true);
		m_CommonFadePanel.gameObject.SetActive(true);

		GDDNetworkSystemData network_data = PlayDataManager.NetworkSystemData;
		// All buttons are hidden first; the code below turns on only the ones that apply.
		m_NewStartButton.gameObject.SetActive(false);
		m_ContinueButton.gameObject.SetActive(false);
		m_TaltetiaButton.gameObject.SetActive(false);
		m_WhatWFButton.gameObject.SetActive(false);
		m_NewStartMiniButton.gameObject.SetActive(false);
		m_OpeningDemoButton.gameObject.SetActive(false);
		m_TaltetiaObject.SetActive(false);
		m_BackButton.SetActive(false);

		if( !_skip_login )
		{
			// ネットワーク接続終了取得前にお知らせをだしてはいけない

			// フェードイン
			MenuFade.PlayFadeIn();
			while(!MenuFade.IsFadeIn())
			{
				yield return null;
			}

			// なんらかの情報であるには違いない。見た目が明るくなるのでBGMを再生して見る
			if(m_SoundBGM == null)
			{
				// All sounds stop before the title BGM starts.
				SoundManager.StopAll(0.0f);
				m_SoundBGM = SoundManager.Play(SND_TYP.BGM, TITLE_BGM_ID, 1.0f, 0.0f, 0);
			}

			// Asks for a letter and friend check. The single yield gives the request a frame
			// before IsChecking is polled.
			NoticeCheck.RequestImmidiate((NoticeCheck.CHECK_MASK)(NoticeCheck.CHECK_MASK.LETTER | NoticeCheck.CHECK_MASK.FRIEND_PRESENT | NoticeCheck.CHECK_MASK.FRIEND_APPLY));
			yield return null;

			while(NoticeCheck.IsChecking())
			{
				yield return null;
			}

			// ニュースの通知をここに突っ込んでみる
			NoticeCheck.RequestImmidiate(NoticeCheck.CHECK_MASK.NEWS);
			yield return null;

			string[] news_details = PlayDataManager.NewsStatus.GetNews(true);

			// News items are joined with a blank line after each and a separator before every item
			// after the first. Example: two items give "A\n\n", the separator, then "B\n\n".
			if(news_details != null && news_details.Length > 0)
			{
				StringBuilder sb = new StringBuilder();
				for(int i = 0, max = news_details.Length;i < max;++i)
				{
					if(i > 0)
					{
						sb.Append("　　　　　　………………\n\n");
					}
					sb.Append(news_details[i]).Append("\n\n");
				}

				// The template is loaded, one window is created from it and the template is
				// removed at once; the window shows the joined text and this coroutine waits until
				// it closes.
				MenuResourceManager.LoadResource(MENU_RES_NOTIFICATION, 0);
				while(!MenuResourceManager.IsLoadedResource(MENU_RES_NOTIFICATION))
				{
					yield return null;
				}
				MenuNotificationWindow notification = MenuResourceManager.CreateGameObject<MenuNotificationWindow>(MENU_RES_NOTIFICATION);
				MenuResourceManager.RemoveResource(MENU_RES_NOTIFICATION);

				if(notification != null)
				{
					notification.gameObject.SetActive(true);
					yield return m_coroutiner.StartChild(notification.ShowWindow(sb.ToString()));
				}
			}

			// The extra-news web window opens only when the news status asks for it and
			// MenuWebViewWindow.IsExistIndexHtml is true.
			if(PlayDataManager.NewsStatus.IsShowExtraNews && MenuWebViewWindow.IsExistIndexHtml)
			{
				MenuResourceManager.LoadResource(MENU_RES_WEBVIEW_WIN, 0);
				while(!MenuResourceManager.IsLoadedResource(MENU_RES_WEBVIEW_WIN))
				{
					yield return null;
				}
				MenuWebViewWindow webview_win = MenuResourceManager.CreateGameObject<MenuWebViewWindow>(MENU_RES_WEBVIEW_WIN);
				MenuResourceManager.RemoveResource(MENU_RES_WEBVIEW_WIN);

				if(webview_win != null)
				{
					webview_win.gameObject.SetActive(true);
					yield return m_coroutiner.StartChild(webview_win.ShowWindow());
				}
			}

			// UpdateMainChara is stepped each frame until the load callback has fired.
			IEnumerator chara_update = UpdateMainChara();
			// The enumerator is advanced by hand, not by m_coroutiner, so TouchStart cannot go on
			// until the main character is rebuilt.
			while(chara_update.MoveNext())
			{
				yield return null;
			}

			// 各情報の取得完了まで待つ
			while(NoticeCheck.IsChecking())
			{
				yield return null;
			}
		}

		// トライアルでなく、かつメインデータであるなら
		bool enable_continue = m_IsExistMainSaveData;
		// Continue needs main save data and a non-trial build. Without it, the large New Start
		// button appears only outside trial builds, so a trial build shows neither start button.
		enable_continue = enable_continue && !DebugParam.IsTrial;

        // The opening demo button is always shown.
        m_OpeningDemoButton.gameObject.SetActive(true);
		if(enable_continue == false)
		{
			m_NewStartButton.gameObject.SetActive(DebugParam.IsTrial == false);

			// In this branch the main flag is true only in trial builds, which then hides the sub
			// label.
			SettingNewStartButton(m_IsExistMainSaveData);
		}
		else
		{
			m_NewStartMiniButton.gameObject.SetActive(enable_continue);
			m_ContinueButton.gameObject.SetActive(enable_continue);
		}
		// TALTETIA registration is offered only when network_data.isRelease is true and the
		// account is not linked; otherwise the mark shows in its place.
		bool is_taltetia_btn_view = (network_data.isRelease == true && PlayDataManager.NetworkSystemData.linked == false);

        m_TaltetiaObject.SetActive( true );
        m_TaltetiaButton.gameObject.SetActive( is_taltetia_btn_view );
        m_TaltetiaDescription.SetActive( is_taltetia_btn_view );
        m_TaltetiaMark.SetActive( !is_taltetia_btn_view );

		m_WhatWFButton.gameObject.SetActive(true);

		GameManager.EnableUIControl();

		// With login skipped, the screen stays faded out until the menu is fully built, and the
		// fade-in happens only now.
		if(_skip_login)
		{
			// フェードイン
			MenuFade.PlayFadeIn();
			while(!MenuFade.IsFadeIn())
			{
				yield return null;
			}
		}
	}

	// プロローグ文章の表示
	IEnumerator ShowPrologeMessage(bool _what_is = false)
	{

		// Every part starts hidden and at zero alpha; the loop reveals them page by page.
		m_LongMessageMenu.gameObject.SetActive(true);
		m_PrologePrevButton.gameObject.SetActive(false);
		m_PrologeNextButton.gameObject.SetActive(false);
		m_LongMessageOKButton.SetActive(false);
		m_LongMessageMenu.alpha = 0.0f;
		m_PrologeHalfAlpha.alpha = 0.0f;

		GameObject nextButton = m_PrologeNextButton;
		nextButton.SetActive(true);
		var next_sprite = nextButton.GetComponentInChildren<UISprite>();
		next_sprite.enabled = true;

		GameManager.DisableUIControl();

		// The "what is" variant reads whats_wf images over 2 pages instead of prologe_expo over 5.
		if(_what_is)
		{
			m_PrologeExpoNum = 2;
		}

		// The dimming layer fades in only with the first page and fades out only after the last
		// page.
		bool first_in = true;
		m_PrologeExpoCount = 0;
		while(m_PrologeExpoCount < m_PrologeExpoNum)
		{
			// Image names count from 1: index 0 loads "prologe_expo1", or "whats_wf1" for the
			// "what is" pages.
			string texture_name = "prologe_expo" + (m_PrologeExpoCount + 1).ToString();
			if(_what_is)
			{
				texture_name = "whats_wf" + (m_PrologeExpoCount + 1).ToString();
			}
			yield return m_coroutiner.StartChild(LoadTextureProloge(texture_name));

			yield return m_coroutiner.StartChild(Common.Enumerator.TimeAnimation((p, r) =>
			{
				float A_init = 0.0f;
				float A_end = 1.0f;
				float A_step = A_end - A_init;
				float out_fade_val = (A_step * r) + A_init;
				m_LongMessageMenu.alpha = out_fade_val;
				if(first_in)
				{
					m_PrologeHalfAlpha.alpha = out_fade_val * 0.5f;
				}
			}, null, 0.5f));

			first_in = false;

			m_SkipFlag = false;
			// Input is unlocked only while waiting for a page change. Prev on page 0 leaves the
			// count at 0, so the wait goes on; Next on the last page raises the count to
			// m_PrologeExpoNum and ends the loop after the fade-out.
			int prev = m_PrologeExpoCount;
			GameManager.EnableUIControl();
			while(prev == m_PrologeExpoCount)
			{
				yield return null;
			}
			GameManager.DisableUIControl();

			yield return m_coroutiner.StartChild(Common.Enumerator.TimeAnimation((p, r) =>
			{
				float A_init = 1.0f;
				float A_fin = 0.0f;
				float A_step = A_fin - A_init;
				float out_fade_val = (A_step * r) + A_init;
				m_LongMessageMenu.alpha = out_fade_val;

				// Compares after the button has changed the count, so the dimming layer fades only
				// when leaving the last page.
				if(m_PrologeExpoCount >= m_PrologeExpoNum)
				{
					m_PrologeHalfAlpha.alpha = out_fade_val * 0.5f;
				}

				// At the end of the fade (r = 1) the arrows are set for the page about to load.
				// Example with 5 pages: going to index 4 shows Prev and hides the Next sprite.
				if(out_fade_val == 0.0f)
				{
					if(m_PrologeExpoCount >= 1)
					{
						m_PrologePrevButton.gameObject.SetActive(true);
					}
					else
					{
						m_PrologePrevButton.gameObject.SetActive(false);
					}

					if(m_PrologeExpoCount >= m_PrologeExpoNum - 1)
					{
						next_sprite.enabled = false;
					}
					else
					{
						next_sprite.enabled = true;
					}
				}
			}, null, 0.5f));
		}

		m_PrologePrevButton.gameObject.SetActive(false);
		m_PrologeNextButton.gameObject.SetActive(false);
		m_LongMessageOKButton.SetActive(false);
		m_LongMessageMenu.gameObject.SetActive(false);
		// The texture is dropped so the last page is not kept on the closed menu.
		if(m_PrologeExpoMessage.mainTexture != null)
		{
			m_PrologeExpoMessage.mainTexture = null;
		}

	}

	/// <summary>
	/// NEW START 進行ボタン
	/// </summary>
	void OnNewButtonClick()
	{
		// The work runs in _OnNewButtonClick: the delete confirm when a save exists, the prologue
		// data prompt, age setting, then GameStart with NEW.
		m_coroutiner.Start(_OnNewButtonClick());
	}

	/// <summary>
	/// CONTINUE　進行ボタン
	/// </summary>
	void OnContinueButtonClick()
	{
	   m_coroutiner.Start(GameStart(GAME_START_MODE.CONTINUE));
	
	}

	// オープニングデモ再生
	void OnOpeningDemoClick()
	{
		// Replays the opening event on request through the same path the title uses.
		EventStart();
	}

	/// <summary>
	/// TALTETIAボタンを押したとき
	/// </summary>
	void OnTaltetiaButtonClick()
	{
		print("TALTETIA登録");
		OpenWebView();
	}
	/// <summary>
	/// チェックボタン　進行ボタン
	/// </summary>
	void OnCheckButtonClick()
	{
		// false fades the main menu out and the trial menu in; TouchBack reverses it.
		m_coroutiner.Start(__SettingShowMenu(false));
	}

	// 設定ボタン
	void OnSettingButtonClick()
	{
	}

	// 「はじめ」を押したときの確認
	void OnCharaMakeButtonClick()
	{
		// Unlike OnNewButtonClick, this starts a NEW game directly without age setting or the
		// delete confirm.
		m_coroutiner.Start(GameStart(GAME_START_MODE.NEW));
	}

	/// <summary>
	/// ホーム画面への戻る
	/// </summary>
	void OnAfterCharaMakeButtonClick()
	{
		// QUICK calls PlayDataManager.SetupNewGame and goes to the normal game start scene.
		m_coroutiner.Start(GameStart(GAME_START_MODE.QUICK));
	}

	void OnPrevButtonClick()
	{
		// Clamped at 0, so Prev on the first page leaves the count unchanged and
		// ShowPrologeMessage keeps waiting.
		m_PrologeExpoCount--;
		if(m_PrologeExpoCount <= 0)
		{
			m_PrologeExpoCount = 0;
		}
	}

	void OnNextButtonClick()
	{
		// Clamped at m_PrologeExpoNum, one past the last page index, which tells
		// ShowPrologeMessage to finish.
		m_PrologeExpoCount++;
		if(m_PrologeExpoCount > m_PrologeExpoNum)
		{
			m_PrologeExpoCount = m_PrologeExpoNum;
		}
	}

	void OnDeleteCancelButtonClick()
	{
		// Only marks the state; _OnNewButtonClick sees Cancel in its loop and restores the menu.
		m_progress_bar.Cancel();
	}

	/// <summary>
	/// WF2とは表示の説明に入る
	/// </summary>
	void OnWhatIsButtonClick()
	{
		m_coroutiner.Start(PlayWhatIs());
	}

	void OnBackButtonClick()
	{
		// 押しすぎを防ぐため
		MenuCommonButton back = m_CommonMenu.GetComponentInChildren<MenuCommonButton>();
		if(back)
		{
			back.collider.enabled = false;
		}
		// Runs whichever back routine is stored at the moment: TouchBack, TouchBack_AgeSetting or
		// TouchBack_NewAgeCheck.
		m_coroutiner.Start(m_back_btn_dlg());
	}

	IEnumerator TouchBack()
	{
		GameManager.DisableUIControl();

		// Main menu showing: go back to the title by fading out, arming the start button and
		// replaying the opening event. Otherwise the trial menu is showing and the main menu
		// returns.
		if(m_MainMenu.gameObject.activeSelf)
		{
			// None stops LateUpdate from restarting the BGM that is about to fade out.
			m_State = State.None;

			yield return m_coroutiner.StartWaitForSeconds(0.3f);


			// フェードアウト
			MenuFade.PlayFadeOut();
			while(!MenuFade.IsFadeOut())
			{
				yield return null;
			}

			m_StartButton.SetActive(true);
			if(m_TouchStartButtonCol)
			{
				m_TouchStartButtonCol.enabled = true;
			}

			SoundManager.StopBGM(0.5f);
			yield return m_coroutiner.StartWaitForSeconds(1.0f);

			EventManager.Reset();
			EventStart();
		}
		else
		{
			// 押しすぎを防ぐため
			MenuCommonButton back = m_CommonMenu.GetComponentInChildren<MenuCommonButton>();
			if(back)
			{
				back.collider.enabled = true;
			}
			// Runs through Unity's StartCoroutine rather than m_coroutiner, and back control stays
			// locked until the menu swap ends.
			yield return StartCoroutine(__SettingShowMenu(true));
		}

		GameManager.EnableUIControl();
	}

	// 年齢設定への戻るボタン
	IEnumerator TouchBack_AgeSetting()
	{
		GameManager.DisableUIControl();

		// Runs alongside the slide-out; only the age setting's own fade is waited on.
		m_coroutiner.Start(HideBackButton());

		bool end = false;
		m_AgeSetting.FadeOutToRight(() => { end = true; });
		while(!end)
		{
			yield return null;
		}

		m_BackButton.SetActive(false);
		Destroy(m_AgeSetting.gameObject);

		m_MainMenu.gameObject.SetActive(true);
		m_coroutiner.Start(ShowCommonFadePanel());
		// Plus SLIDE_VALUE here balances the minus slide _OnNewButtonClick made when it opened age
		// setting.
		m_coroutiner.Start(Slide(m_MainButtonRoot.gameObject, m_MainButtonRoot.transform.localPosition, m_MainButtonRoot.transform.localPosition + SLIDE_VALUE, m_fade_duration));
		yield return StartCoroutine(Fade(m_MainMenu.gameObject, 0.0f, 1.0f, m_fade_duration));
		MenuCommonButton back = m_CommonMenu.GetComponentInChildren<MenuCommonButton>();
		if(back)
		{
			back.collider.enabled = true;
		}

		// Restoring TouchBack also ends _OnNewButtonClick's wait, because it checks this delegate
		// each frame.
		m_back_btn_dlg = TouchBack;

		GameManager.EnableUIControl();
	}

	// 年齢確認への戻るボタン
	IEnumerator TouchBack_NewAgeCheck()
	{
		// Only fades the age screen out and raises m_newage_check_loop; PlayAgeInfo then destroys
		// the screen and starts its sequence over.
		GameManager.DisableUIControl();

		bool end = false;
		m_coroutiner.Start(Fade(m_AgeCaution, 1.0f, 0.0f, m_fade_duration));
		m_AgeSetting.FadeOutToRight(() => { end = true; });
		while(!end)
		{
			yield return null;
		}

		Common.Utility.SetActive(m_BackButton, false);
		Common.Utility.SetActive(m_AgeCaution, false);

		m_newage_check_loop = true;
	}

	/// <summary>
	/// ゲーム開始処理実行（キャラクリ＋プロログ or ホーム）
	/// </summary>
	IEnumerator GameStart(GAME_START_MODE _mode)
	{
		GameManager.DisableUIControl();

		// Continue時に年齢設定を変更した場合、変更確認ダイアログを表示
		if(_mode == GAME_START_MODE.CONTINUE)
		{
			// Only for Continue, and only when the age setting is known and is not Light, the age
			// notices and input run first, and the settings are saved after.
			if( PlayDataManager.AgeConfig != GDDSettingData.AgeConfigType.None				// 年齢設定情報の取得が成功しているか
			&&  PlayDataManager.AgeConfig != GDDSettingData.AgeConfigType.Light )				// 軽度報知に設定されているか
			{
				Common.Utility.SetActive(m_CommonFadePanel, false);
				Common.Utility.SetActive(m_MainMenu, false);
				// The handle stays valid while the coroutine exists, so this loop waits for
				// PlayAgeInfo to finish.
				for(int hdl = m_coroutiner.Start(PlayAgeInfo());m_coroutiner.IsExist(hdl);)
				{
					yield return null;
				}

				PlayDataManager.Save_SettingData();
			}
		}

		// The two unread flags are read before PlayDataManager.Reset(false) and written back after
		// it.
		bool bHasNotRead = PlayDataManager.LetterStatus.HasNotRead;
		bool bHasNotReceive = PlayDataManager.FriendStatus.HasNotReceive;

		PlayDataManager.Reset(false);
		
		PlayDataManager.LetterStatus.HasNotRead = bHasNotRead;
		PlayDataManager.FriendStatus.HasNotReceive = bHasNotReceive;
		
		PurchaseManager.Setup();

		// A one-second pause, then a one-second BGM fade to zero and a screen fade-out.
		yield return m_coroutiner.StartWaitForSeconds(1.0f);

		// タイトルVOICE再生
		SoundManager.FadeVolumeBGM(0.0f, 1.0f);

		// フェードアウト
		MenuFade.PlayFadeOut();
		while(!MenuFade.IsFadeOut())
		{
			yield return null;
		}

		if(m_Map != null)
		{
			m_Map.SetActive(false);
		}
		yield return null;

		// Stays TO_GAME_START for every mode except NEW, which switches to character making.
		MsSceneState_Title.NEXT_SCENE next_scene = MsSceneState_Title.NEXT_SCENE.TO_GAME_START;
		// New and quick starts clear the unread flags and check news, letters and friend data
		// before the scene changes.
		switch(_mode)
		{
			case GAME_START_MODE.NEW: 
			case GAME_START_MODE.QUICK: 
				PlayDataManager.LetterStatus.HasNotRead  = false;
				PlayDataManager.FriendStatus.HasNotReceive = false;
				NoticeCheck.RequestImmidiate((NoticeCheck.CHECK_MASK)(NoticeCheck.CHECK_MASK.NEWS | NoticeCheck.CHECK_MASK.LETTER | NoticeCheck.CHECK_MASK.FRIEND_PRESENT | NoticeCheck.CHECK_MASK.FRIEND_APPLY));
				yield return null;
				while(NoticeCheck.IsChecking())
				{
					yield return null;
				}
				break;
		}
		// CONTINUE loads the normal save, rebuilds the main character and runs RunProcContinue's
		// server sync. DEBUG does no setup here.
		switch(_mode)
		{
			case GAME_START_MODE.NEW:
				next_scene = MsSceneState_Title.NEXT_SCENE.TO_CHARA_MAKE;
				PlayDataManager.NetworkSystemData.saveComplete = true;
				break;
			case GAME_START_MODE.QUICK: 
				PlayDataManager.SetupNewGame();
				break;
			case GAME_START_MODE.CONTINUE:
				PlayDataManager.Load(PlayDataManager.SAVE_MODE.NORMAL);
				//キャラクターデータの更新
				IEnumerator chara_update = UpdateMainChara();
				while(chara_update.MoveNext())
				{
					yield return null;
				}
				yield return m_coroutiner.StartChild(RunProcContinue());
				break;
			case GAME_START_MODE.DEBUG:
				break;
		}

		//キャラクターデータのロード待ち
		while(CharaMakeUtility.IsCharaLoadingAll)
		{
			yield return null;
		}

		// Every mode except NEW captures a 2D image of each party member in turn. Example:
		// PartyNum 3 loads and captures index 0, then 1, then 2, each waiting for its load
		// callback and for capture to leave Prepare.
		if(_mode != GAME_START_MODE.NEW)
		{
			//2D画像の生成
			int idx = 0;
			bool is_load;
			while(idx < PlayDataManager.PlayerData.PartyNum)
			{
				is_load = false;
				EditChara edit_chara = CharaMakeUtility.GetMainChara((uint)idx, () => {
					is_load = true;
				});
				while(!is_load)
				{
					yield return null;
				}
				EasyCapCtx ctx = CharaManager.CaptureChara(edit_chara.gameObject, true, true);
				while(ctx.status == EasyCapture.Status.Prepare)
				{
					yield return null;
				}
				idx++;
			}
		}

		//シーン移動
		GameManager.EnableUIControl();
		// The scene enum is stored as an int and passed with this GameObject to RequestEndScene.
		ChangeSceneParam prm = new ChangeSceneParam();
		prm.next_scene = (int)next_scene;
		SceneManager.RequestEndScene(gameObject, prm);

	}

	/// <summary>
	/// Syncs the continued game with the server in a fixed order: purchases, unfinished purchases,
	/// quest status, invalid quests, recovery commands, queued quest requests, condition items,
	/// restart town, equipment, battle encounter, equipment assets, quest assets, network data. It
	/// saves at the end only if one of these steps asked for it.
	/// </summary>
	IEnumerator RunProcContinue()
	{
		//スケジュール情報の同期
		yield return m_coroutiner.StartChild(SyncPurchaseItem());
		//キャンセルコードノード対応
		yield return m_coroutiner.StartChild(PurchaseManager.CleanupUnfinishedPurchase(false));

		// ユニット取得状態を同期
		// 押しても反応がなかったからおかしいと思って聞いたよ
		// 途中参加者(ユニットあり)に対しての初回参加時ボーナスをサーバー側で入れる。1000WFCを貰っていた。
		bool is_need_sync_quest = m_is_done_sync_quest_status == false;
		// Skipped when login already synced quest status. Null entries are ignored, and no request
		// is sent when no quest is active.
		if(is_need_sync_quest)
		{
			List<uint> active_quest = new List<uint>();
			foreach(GDDQuestStatus.ActiveStatus act_st in PlayDataManager.QuestStatus.ActiveStatusList)
			{
				if(act_st == null)
				{
					continue;
				}
				active_quest.Add(act_st.quest_id);
			}
			if(active_quest.Count > 0)
			{
				int task_id = MenuGameDataUtil.SyncQuestStatus(active_quest.ToArray());
				while(!NetTask.IsDone(task_id))
				{
					yield return null;
				}
				NetTask.Unregist(task_id);
			}
		}

		// 不正判定されたクエストを回収
		bool is_need_save_playdata = false;
		uint[] invalid_quest_list = PlayDataManager.QuestStatus.GetInvalidQuest();
		// Each invalid quest gets a cancel update in one batched task and is removed from the
		// local active list. After the batch the play data is saved, and a final save is flagged.
		if(invalid_quest_list != null && invalid_quest_list.Length > 0)
		{
			Net.ActionTask task = new Net.ActionTask();
			foreach(uint id in invalid_quest_list)
			{
				Net.QuestStoredAction.RequestParam_quest_update req_cansel = new Net.QuestStoredAction.RequestParam_quest_update();
				req_cansel.info.quest_cd = id.ToString();
				req_cansel.info.state = Net.ApiCommonData.QuestState.cancelled;
				task.Add(Net.ActionApi.QuestStored_quest_update(req_cansel));
				GameDataManager.QuestConfig.RemoveActiveQuest(id, false);
			}
			if(task.TaskListNum > 0)
			{
				int cansel_task_id = NetTask.Regist(task);
				while(!NetTask.IsDone(cansel_task_id))
				{
					yield return null;
				}
				PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, false);
				is_need_save_playdata = true;
			}
			PlayDataManager.QuestStatus.ClearInvalidQuestList();
		}

		// 中断データ再送
		// 依頼を受けた状態で戻ってくると、成功報告を依頼所で出来ない。
		// 予定を実行した状態で戻ってくると、成功報告を依頼所で出来ない。
		GameDataManager.QuestConfig.RunRecoverCmd();
		// Waits until the recovery commands queued by RunRecoverCmd are no longer set.
		while(RunCmdScript.IsRunCmdSet(RunCmdScript.Type.Recovery))
		{
			// ※クエストが進行不可能になった場合は、依頼編成画面に移動する
			yield return null;
		}

		//クエスト要求
		bool is_end_quest = false;
		// RequestQuest reports its end through the callback, which sets this local flag.
		m_coroutiner.Start(RequestQuest(() => { is_end_quest = true; }));
		while(!is_end_quest)
		{
			yield return null;
		}

		//緊急時アイテムを入手する
		bool is_end_item = false;
		m_coroutiner.Start(RequestGetItem(() => { is_end_item = true; }));
		while(!is_end_item)
		{
			yield return null;
		}
		// The condition item list is cleared after every item has been requested.
		PlayDataManager.QuestStatus.ClearCondItemList();


		// 再送終わり次第町選択に(NonTownの場合は更新しない)
		GDSTownConfig.SPOT_TYPE spot_type = GameDataManager.QuestConfig.GetRestartSpot();
		// NONE means there is no restart spot, so the current town stays as it is.
		if(spot_type != GDSTownConfig.SPOT_TYPE.NONE)
		{
			PlayDataManager.PlayerData.CurTownSpot = spot_type;
		}

		//装備の同期
		if(PlayDataManager.IsContinueUpdateEquip)
		{
			// The flag is cleared before the send, and the callback ignores the result.
			PlayDataManager.IsContinueUpdateEquip = false;

			yield return m_coroutiner.StartChild(MenuGameDataUtil.SendChangeEquipCoroutine((b) =>
			{

			}));
		}

		GDDNetworkSystemData nsys = PlayDataManager.NetworkSystemData;
		bool is_need_save_nsys = false;

		// 遭遇情報更新
		if(nsys.updatedAssetReBattle)
		{
			// A one-entry task list; only the battle encounter info is refreshed.
			Func<Net.ActionTask, int>[] update_list = new Func<Net.ActionTask, int>[]
			{
				NetTaskData.SetTaskProgressStatus_BattleEncounterInfo,
			};
			yield return m_coroutiner.StartChild(NetTaskData.CheckTaskEnumrator(update_list));

			// Stored encounter info means the game stopped during a battle. Battle resume data is
			// cleared, and the server's progress decides whether to register an escape.
			if(PlayDataManager.PlayerData.ProgressBtlEncountInfo.IsExistEnemyEncountInfo())
			{
				//戦闘中復帰スキップ用のデータを削除
				SaveData.Clear(SaveData.SaveType.Battle);
				BattleManager.ClearResumeData();

				// クエストで遭遇中だった
				// 今回進行しているフロアの情報を取得して妥当かどうか確認する

				// 中断するタイミングを間違えた場合の重複回避
				bool enable_escape = false;

				// Starts as an empty response; the callback replaces it only when responses came
				// back.
				Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name progress_result = new Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name();

				Net.ActionTask task = new Net.ActionTask();
				{
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name req = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					req.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
					task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(req), (_result, y) =>
					{
						if(_result == null || _result.responses == null)
						{
							return;
						}
						progress_result = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);
					}
					);
				}
				// The two NetTask flags are set again before each Regist in this method.
				NetTask.NoSaveSyncFlag = true;
				NetTask.NoAssetCheckOnce = true;
				{
					int task_id = NetTask.Regist(task);
					while(!NetTask.IsDone(task_id))
					{
						yield return null;
					}
					// No escape is decided on an error. The checked floor is the next one:
					// floor_number 2 gives check_floor 3.
					if(!NetTask.GetIsError(task_id))
					{
						// 次回進行フロア
						int check_floor = progress_result.progress_status.dungeon_progress.floor_number + 1;

						// ダンジョンクエストなら
						if(string.IsNullOrEmpty(progress_result.progress_status.dungeon_progress.dungeon_cd) == false)
						{
							Net.GameDataStoredAction.RequestParam_get_gamedata_by_field req = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();
							req.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status;
							req.dungeon.map_cd = progress_result.progress_status.dungeon_progress.dungeon_cd;
							req.dungeon.rank = progress_result.progress_status.dungeon_progress.rank_cd;
							NetTask.NoSaveSyncFlag = true;
							NetTask.NoAssetCheckOnce = true;
							// Registered with true, false, the same as the quest-asset fetch
							// below; the equipment and battle_job requests pass false, true.
							int dungeon_task_id = NetTask.Regist(Net.ActionApi.GameDataStored_get_gamedata_by_field(req), null, true, false);
							while(!NetTask.IsDone(dungeon_task_id))
							{
								yield return null;
							}
							Net.GameDataStoredAction.ResponseParam_get_gamedata_by_field fres = Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(NetTask.GetResult(dungeon_task_id));
							// Escape is needed when the next floor is past the array or has
							// progress 0. The bound check on the first dimension comes first so
							// the index stays in range.
							if(fres != null && (check_floor >= fres.dungeon_inf.ranks[0].rank_progress.route_info.floor_info.floor_progress.GetLength(0) || fres.dungeon_inf.ranks[0].rank_progress.route_info.floor_info.floor_progress[check_floor, 0] == 0))
							{
								// 今回進行中のフロアが初踏破であれば中断失敗を通知
								enable_escape = true;
							}
						}
						// 御稽古場
						else if(string.IsNullOrEmpty(progress_result.progress_status.den_progress.map_cd) == false)
						{
							// 次回進行フロア
							if(check_floor >= progress_result.progress_status.den_progress.floor_progress.Length || progress_result.progress_status.den_progress.floor_progress[check_floor].enemy_state == Net.ApiCommonData.FloorProgressElement.FloorProgressState.Notyet)
							{
								enable_escape = true;
							}
						}
						// おかしい
						else
						{
							// Progress with neither a dungeon nor a training ground always gets an
							// escape.
							enable_escape = true;
						}
					}
					NetTask.Unregist(task_id);
				}
				if(enable_escape)
				{
					// The encounter info is cleared only when a valid task id came back, and then
					// whatever the task's result.
					int task_id = MenuGameDataUtil.RegistEscapeInfo(PlayDataManager.PlayerData.ProgressBtlEncountInfo);
					if(NetTask.IsValidTaskId(task_id))
					{
						while(!NetTask.IsDone(task_id))
						{
							yield return null;
						}
						// ダメだったかも知れないけど、安全策をとる
						PlayDataManager.PlayerData.ProgressBtlEncountInfo.ClearEnemyEncountInfo();
					}
				}
			}
		}

		// 武器を持っていたらパラメータを修正する
		if(nsys.updatedAssetEquipment)
		{
			// The equipment is sent first, then battle_job data is fetched and its runes applied.
			// The asset flag is cleared and the network data is saved at the end.
			Net.EquipmentStoredAction.RequestParam_update_equipment param = new Net.EquipmentStoredAction.RequestParam_update_equipment();
			GnUtil.PlayerDataToEquipmentInfo(PlayDataManager.PlayerData, ref param);

			NetTask.NoSaveSyncFlag = true;
			NetTask.NoAssetCheckOnce = true;
			{
				int task_id = NetTask.Regist(Net.ActionApi.EquipmentStored_update_equipment(param), null, false, true);
				while(!NetTask.IsDone(task_id))
				{
					yield return null;
				}
				NetTask.Unregist(task_id);
			}

			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name req = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
			req.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.battle_job;
			NetTask.NoSaveSyncFlag = true;
			NetTask.NoAssetCheckOnce = true;
			{
				int task_id = NetTask.Regist(Net.ActionApi.GameDataStored_get_gamedata_by_name(req), null, false, true);
				while(!NetTask.IsDone(task_id))
				{
					yield return null;
				}
				NetTaskData.UpdateBattleJobRune(NetTask.GetResult(task_id), null);
				NetTask.Unregist(task_id);
			}

			nsys.updatedAssetEquipment = false;
			is_need_save_nsys = true;
		}

		if(nsys.updatedAssetQuest)
		{
			// Fetches quest status again when quest assets were updated, cancels some cleared
			// quests and clears the NPC list.
			int task_id = NetTask.Regist(Net.ActionApi.GameDataStored_get_gamedata_by_name(new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name()
			{
				game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.quest_status,
			}), null, true, false);
			while(!NetTask.IsDone(task_id))
			{
				yield return null;
			}

			Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name result = new Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name();
			result = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(NetTask.GetResult(task_id));

			int prog_quest_cnt = 0;

			// ユニットの状態をチェック
			if(result.quest_status.quest_info_list != null)
			{
				int quest_num = result.quest_status.quest_info_list.Length;
				Net.ActionTask task = new Net.ActionTask();
				foreach(Net.ApiCommonData.QuestStatus.QuestInfo quest_info in result.quest_status.quest_info_list)
				{
					// 進行中のクエストの場合
					if(quest_info.state != Net.ApiCommonData.QuestState.cleared)
					{
						continue;
					}

					// 進行カウント
					++prog_quest_cnt;

					// 対象のクエストが、ユニット消費タイプが取得状態になっているか
					// 成功済であれば、オフなはずだけど、、どっちの対応が良いのか聞きにいくタイプ。

					// クエストIDの取得
					bool is_need_cansel = false;
					uint quest_id = uint.Parse(quest_info.quest_cd);

					// クエストのカテゴリを取得
					GDSQuestConfig.CATEGORY ctgr = GDSQuestConfig.GetCatergory(quest_id);
					// ランダムクエストなら
					if(ctgr == GDSQuestConfig.CATEGORY.RANDOM)
					{
						// 報酬が回収されているか、予定の数固定であれば、回収済みではないと問題がある
						if(quest_info.phase.nmq_info.reward == null || quest_info.phase.nmq_info.bonus == null || 2<=quest_info.phase.nmq_info.bonus.Length)
						{
							is_need_cansel = true;
						}
					}

					// 緊急クエストが表示されないケースへの対応
					if(prog_quest_cnt > 11)
					{
						// From the 12th cleared quest on, every random quest is cancelled.
						// Example: the 12th cleared quest, if random, is cancelled whatever its
						// rewards.
						if(GDSQuestConfig.GetCatergory(quest_id) == GDSQuestConfig.CATEGORY.RANDOM)
						{
							is_need_cansel = true;
						}
					}

					// クエストをキャンセル
					if(is_need_cansel)
					{
						Net.QuestStoredAction.RequestParam_quest_update req_cansel = new Net.QuestStoredAction.RequestParam_quest_update();
						req_cansel.info.quest_cd = quest_info.quest_cd;
						req_cansel.info.state = Net.ApiCommonData.QuestState.cancelled;
						task.Add(Net.ActionApi.QuestStored_quest_update(req_cansel));
						GameDataManager.QuestConfig.RemoveActiveQuest(quest_id, false);
					}
				}

				// The cancels go out as one batch, followed by a save and a final save flag.
				if(task.TaskListNum > 0)
				{
					int cansel_task_id = NetTask.Regist(task);
					while(!NetTask.IsDone(cansel_task_id))
					{
						yield return null;
					}
					PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, false);
					is_need_save_playdata = true;
				}
			}
			
			// NPC情報の削除
			PlayDataManager.PlayerData.ClearNPCList();

			nsys.updatedAssetQuest = false;
			is_need_save_nsys = true;
		}

		yield return m_coroutiner.StartChild(GDDNetworkSystemData.SyncOnContinueTitle());

		int brank_days = (DateTime.Now - PlayDataManager.PlayerData.PrevPlayDate).Days;
		PlayDataManager.QuestStatus.IsShowTodoMessageFlag = brank_days >= 3;

		// The intermediate saves pass false and this final save passes true.
		if(is_need_save_playdata)
		{
			PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
		}
		if(is_need_save_nsys)
		{
			nsys.Save();
		}
	}

	/// <summary>
	/// 要求領域にある通り要求を行う
	/// </summary>
	public IEnumerator RequestQuest(Action _on_end)
	{
		// Requests run one at a time, and the type decides the call: Receive accepts; Update
		// updates with false; Retire updates with true; Complete completes. Each waits for its
		// callback before the next starts.
		foreach(GDDQuestStatus.RequestInfo req in PlayDataManager.QuestStatus.RequestList)
		{
			// 依頼情報の状態によって、行う要求を変更する
			bool res = true;

			bool is_end = false;
			uint quest_id = req.quest.id;
			if(req.type == GDDQuestStatus.RequestInfo.Type.Receive)
			{
				m_coroutiner.Start(QuestUtil.RequestAccept(req.quest.id, (x) =>
				{
					res = x;
					is_end = true;
				})
				);
			}
			else if(req.type == GDDQuestStatus.RequestInfo.Type.Update)
			{
				m_coroutiner.Start(QuestUtil.RequestUpdate(req.quest.id, (x) =>
				{
					res = x;
					is_end = true;
				},false)
				);
			}
			// 外で消す事を判断
			else if(req.type == GDDQuestStatus.RequestInfo.Type.Retire)
			{
				m_coroutiner.Start(QuestUtil.RequestUpdate(req.quest.id, (x) =>
				{
					res = x;
					is_end = true;
				}, true)
				);
			}
			else if(req.type == GDDQuestStatus.RequestInfo.Type.Complete)
			{
				m_coroutiner.Start(QuestUtil.RequestComplete(req.quest.id, (x) =>
				{
					res = x;
					is_end = true;
				})
				);
			}
			while(!is_end)
			{
				yield return null;
			}
			// On failure ReturnToTitle runs as a child, after which the loop goes on to the next
			// request.
			if(res == false)
			{
				// 通信失敗
				yield return m_coroutiner.StartChild(MenuGameDataUtil.ReturnToTitle());
			}
		}
		// The request list is cleared and the callback runs only after the whole list has been
		// handled.
		PlayDataManager.QuestStatus.ClearRequest();
		if(_on_end != null)
		{
			_on_end();
		}
	}

	/// <summary>
	/// 要求の条件達成情報からアイテムを要求
	/// </summary>
	public IEnumerator RequestGetItem(Action _on_end)
	{
		// 獲得すべき情報を列挙
		foreach(uint itm in PlayDataManager.QuestStatus.GetCondItemList())
		{
			// One request per item with a count of 1. Equipment asks NetTask to sync
			// PouchEquipment and is not added here; any other item is added to the inventory
			// locally when the response is ok.
			Net.ActionTask net_task = new Net.ActionTask();
			Net.ItemStoredAction.RequestParam_get_condition_item param = new Net.ItemStoredAction.RequestParam_get_condition_item();
			param.item_inf.item_cd = itm.ToString();
			param.item_inf.num = 1;

			NetTask.GameDataType[] sync_game_data = null;
			bool is_sync_pouch_eq = false;
			if(GDSItemConfig.IsEquip(itm))
			{
				sync_game_data = new NetTask.GameDataType[] { NetTask.GameDataType.PouchEquipment };
				is_sync_pouch_eq = true;
			}

			int task_id = NetTask.Regist(Net.ActionApi.ItemStored_get_condition_item(param), sync_game_data, false, false);
			while(!NetTask.IsDone(task_id))
			{
				yield return null;
			}

			// アイテム追加
			Net.ItemStoredAction.ResponseParam_get_condition_item response = Net.ActionApi.ItemStored_get_condition_itemResponse(NetTask.GetResult(task_id));
			if(((Net.ActionResult.Response)response).is_ok)
			{
				if(is_sync_pouch_eq == false)
				{
					PlayDataManager.InventoryStatus.AddItem(itm, 1);
				}
			}

			NetTask.Unregist(task_id);
		}


		if(_on_end != null)
		{
			_on_end();
		}
	}


	IEnumerator _OnNewButtonClick()
	{
		// UI stays locked through the confirm dialogs and unlocks only where the player must
		// answer or cancel.
		GameManager.DisableUIControl();

		while(!MenuResourceManager.IsLoadedResource(AGE_SETTING))
		{
			yield return null;
		}

		// With save data, two yes/no questions and then the 10-second cancellable countdown come
		// before the data is deleted and the game starts.
		if(m_IsExistMainSaveData)
		{
			bool click = false;
			bool result = false;
			bool end = false;

			// The back button fades in here, but m_back_btn_dlg still holds TouchBack until age
			// setting opens.
			m_coroutiner.Start(ShowBackButton());

			// YesNoウィンドウのロード
			if(m_YNWin == null)
			{
				while(!MenuResourceManager.IsLoadedResource(YES_NO_WIN_NAME))
				{
					yield return null;
				}
				UnityEngine.GameObject obj = MenuResourceManager.CreateGameObject(YES_NO_WIN_NAME);
				if(obj == null)
				{
					yield break;
				}
				m_YNWin = obj.GetComponent<MenuYesNoWindow>();
				if(m_YNWin == null)
				{
					yield break;
				}
			}

			// YesNoウィンドウの設定
			m_YNWin.ResetParam();
			m_YNWin.IsAutoDelete = true;
			m_YNWin.IsAutoResize = true;
			// The first question keeps IsClickEndYes false so the same window can go on to the
			// second question; IsClickEndYes is set true before that one.
			m_YNWin.IsClickEndYes = false;
			m_YNWin.WinText.text = GameDataManager.SystemText.SearchTextString("title_menu_confirm", 0);
			m_YNWin.Window.transform.localPosition = new Vector3(320.0f, -530.0f);
			m_YNWin.WinText.transform.localScale = new Vector3(30.0f, 30.0f, 1.0f);
			m_YNWin.ClickEvent = (bool x) =>
			{
				click = true;
				result = x;
			};
			m_YNWin.EndEvent = (bool x) =>
			{
				end = true;
			};

			// The menu fades out, the common panel hides and the buttons slide by minus
			// SLIDE_VALUE; every return path below slides them back.
			m_coroutiner.Start(Fade(m_MainMenu.gameObject, 1.0f, 0.0f, m_fade_duration));
			m_coroutiner.Start(HideCommonFadePanel());
			m_coroutiner.Start(Slide(m_MainButtonRoot.gameObject, m_MainButtonRoot.transform.localPosition, m_MainButtonRoot.transform.localPosition - SLIDE_VALUE, m_fade_duration));
			m_coroutiner.Start(m_YNWin.ShowWindow());

			while(!click)
			{
				yield return null;
			}

			// やめるならメニューを再表示
			if(!result)
			{
				// Answering no restores the menu with the matching plus slide and ends this flow.
				m_coroutiner.Start(Slide(m_MainButtonRoot.gameObject, m_MainButtonRoot.transform.localPosition, m_MainButtonRoot.transform.localPosition + SLIDE_VALUE, m_fade_duration));
				m_coroutiner.Start(ShowCommonFadePanel());
				yield return m_coroutiner.StartChild(Fade(m_MainMenu.gameObject, 0.0f, 1.0f, m_fade_duration));
				GameManager.EnableUIControl();
				yield break;
			}

			click = false;
			m_YNWin.IsClickEndYes = true;
			// The second question's text is formatted with the player's FairyCoin.
			m_YNWin.WinText.text = string.Format(GameDataManager.SystemText.SearchTextString("title_menu_confirm", 1),PlayDataManager.PlayerData.FairyCoin);
			m_YNWin.WinSpr.transform.localScale = new Vector3(592.0f, 400.0f, 1.0f);
			// The window grows by moving the root up 100 and the window down 100.
			m_YNWin.WinRoot.transform.localPosition += new Vector3(0.0f, 100.0f, 0.0f);
			m_YNWin.Window.transform.localPosition += new Vector3(0.0f, -100.0f, 0.0f);

			// ユーザー引継ぎ削除ウィンドウの表示
			while(!click)
			{
				yield return null;
			}

			// やめるならメニューを再表示
			if(!result)
			{
				m_coroutiner.Start(Slide(m_MainButtonRoot.gameObject, m_MainButtonRoot.transform.localPosition, m_MainButtonRoot.transform.localPosition + SLIDE_VALUE, m_fade_duration));
				m_coroutiner.Start(ShowCommonFadePanel());
				yield return m_coroutiner.StartChild(Fade(m_MainMenu.gameObject, 0.0f, 1.0f, m_fade_duration));
				GameManager.EnableUIControl();
				yield break;
			}

			while(!end)
			{
				yield return null;
			}

			m_progress_bar.Reset();
			yield return m_coroutiner.StartChild(m_progress_bar.Show());
	
			// Input is allowed only during the countdown, so the player can press cancel.
			GameManager.EnableUIControl();
			while(m_progress_bar.m_state == ProgressBar.State.Progress)
			{
				m_progress_bar.Update();
				yield return null;
			}
			GameManager.DisableUIControl();
			yield return m_coroutiner.StartChild(m_progress_bar.Hide());

			// On Complete, save data is deleted and only the large New Start button remains.
			// ExistsChara goes false, so the next opening replay uses EVENT_NAME_01.
			if(m_progress_bar.m_state == ProgressBar.State.Complete)
			{
				yield return m_coroutiner.StartChild(DeleteSaveData());
				// ボタンの表示を差し替え
				m_ContinueButton.gameObject.SetActive(false);
				m_NewStartMiniButton.gameObject.SetActive(false);
				m_NewStartButton.gameObject.SetActive(DebugParam.IsTrial == false);
				SettingNewStartButton(false);

				ExistsChara = false;
			}
			else if(m_progress_bar.m_state == ProgressBar.State.Cancel)
			{
				m_coroutiner.Start(Slide(m_MainButtonRoot.gameObject, m_MainButtonRoot.transform.localPosition, m_MainButtonRoot.transform.localPosition + SLIDE_VALUE, m_fade_duration));
				m_coroutiner.Start(ShowCommonFadePanel());
				yield return m_coroutiner.StartChild(Fade(m_MainMenu.gameObject, 0.0f, 1.0f, m_fade_duration));
				GameManager.EnableUIControl();
				yield break;
			}
		}
		else
		{
			// Without save data the menu hides the same way, and the slide is waited on.
			m_coroutiner.Start(Fade(m_MainMenu.gameObject, 1.0f, 0.0f, m_fade_duration));
			m_coroutiner.Start(HideCommonFadePanel());
			yield return m_coroutiner.StartChild(Slide(m_MainButtonRoot.gameObject, m_MainButtonRoot.transform.localPosition, m_MainButtonRoot.transform.localPosition - SLIDE_VALUE, m_fade_duration));
		}

		// プロローグで制作したキャラクリが残っていたら、上書きするかの確認
		if(!PlayDataManager.ProrogueMakeData.IsEmpty)
		{
			// YesNoウィンドウのロード
			if(m_YNWin == null)
			{
				while(!MenuResourceManager.IsLoadedResource(YES_NO_WIN_NAME))
				{
					yield return null;
				}
				UnityEngine.GameObject obj = MenuResourceManager.CreateGameObject(YES_NO_WIN_NAME);
				if(obj == null)
				{
					yield break;
				}
				m_YNWin = obj.GetComponent<MenuYesNoWindow>();
				if(m_YNWin == null)
				{
					yield break;
				}
			}

			// YesNoウィンドウの設定
			m_YNWin.ResetParam();
			m_YNWin.IsAutoDelete = true;
			m_YNWin.WinText.text = GameDataManager.SystemText.SearchTextString("cm_check_use_edit", 0);
			m_YNWin.Window.transform.localPosition = new Vector3(320.0f, -530.0f);
			m_YNWin.WinSpr.transform.localScale = new Vector3(592.0f, 168.0f, 1.0f);
			m_YNWin.WinText.transform.localScale = new Vector3(30.0f, 30.0f, 1.0f);
			// The answer goes straight into CharaMakeLogic.IsUseEdit.
			m_YNWin.EndEvent = (bool x) =>
			{
				CharaMakeLogic.IsUseEdit = x;
			};
			yield return m_coroutiner.StartChild(m_YNWin.ShowWindow());
		}

		m_MainMenu.gameObject.SetActive(false);

		// 年齢設定ロード
		UnityEngine.GameObject obj_agesetteing = MenuResourceManager.CreateGameObject(AGE_SETTING);
		if(obj_agesetteing == null)
		{
			yield break;
		}
		m_AgeSetting = obj_agesetteing.GetComponent<MenuAgeSetting>();
		if(m_AgeSetting == null)
		{
			yield break;
		}

		// 年齢設定の設定
		m_AgeSetting.transform.parent = m_MainMenu.transform.parent;
		m_AgeSetting.transform.localPosition = m_MainMenu.transform.localPosition;
		m_AgeSetting.transform.localScale = m_MainMenu.transform.localScale;
		m_AgeSetting.transform.localRotation = m_MainMenu.transform.localRotation;
		m_AgeSetting.Panel.alpha = 0.0f;
		m_AgeSetting.FadeDuration = m_fade_duration;
		m_AgeSetting.Atlas = m_atlas;
		// Choosing an age hides the back button; cancelling inside age setting brings it back.
		m_AgeSetting.OnSelect = () =>
		{
			m_coroutiner.Start(HideBackButton());
		};
		m_AgeSetting.OnCancel = () =>
		{
			m_coroutiner.Start(ShowBackButton());
		};

		// 戻るボタンの設定
		m_BackButton.SetActive(true);
		// Every back button widget starts at alpha 0 so ShowBackButton fades it in from nothing.
		UIWidget[] widgets = m_BackButton.GetComponentsInChildren<UIWidget>();
		if(widgets != null)
		{
			foreach(UIWidget widget in widgets)
			{
				widget.alpha = 0.0f;
			}
		}

		// 戻るボタンのフェード
		bool _fade_end = false;
		m_AgeSetting.FadeInFromRight(() =>
		{
			_fade_end = true;
		});
		m_coroutiner.Start(ShowBackButton());

		while(!_fade_end)
		{
			yield return null;
		}

		// From here the back button runs TouchBack_AgeSetting.
		m_back_btn_dlg = TouchBack_AgeSetting;

		GameManager.EnableUIControl();

		while(m_AgeSetting.IsBusy())
		{
			// If the back button restored TouchBack, that routine has already rebuilt the menu, so
			// this flow just stops.
			if(m_back_btn_dlg != TouchBack_AgeSetting)
			{
				yield break;
			}
			yield return null;
		}

		GameManager.DisableUIControl();

		// Asks again about prologue data when it exists, and stores the answer through
		// SetUsingProrogEditData.
		if(IsNeedUseProrogConfirm())
		{
			bool use_prorog_data = false;

			GameManager.EnableUIControl();

			// YesNoウィンドウのロード
			if(m_YNWin == null)
			{
				while(!MenuResourceManager.IsLoadedResource(YES_NO_WIN_NAME))
				{
					yield return null;
				}
				UnityEngine.GameObject obj = MenuResourceManager.CreateGameObject(YES_NO_WIN_NAME);
				if(obj == null)
				{
					yield break;
				}
				m_YNWin = obj.GetComponent<MenuYesNoWindow>();
				if(m_YNWin == null)
				{
					yield break;
				}
			}

			// YesNoウィンドウの設定
			m_YNWin.ResetParam();
			m_YNWin.IsAutoDelete = true;
			m_YNWin.WinText.text = GameDataManager.SystemText.SearchTextString("title_prorogue_confirm", 0);
			m_YNWin.Window.transform.localPosition = new Vector3(320.0f, -530.0f);
			m_YNWin.WinSpr.transform.localScale = new Vector3(592.0f, 168.0f, 1.0f);
			m_YNWin.WinText.transform.localScale = new Vector3(30.0f, 30.0f, 1.0f);
			m_YNWin.EndEvent = (bool x) =>
			{
				use_prorog_data = x;
			};
			yield return m_coroutiner.StartChild(m_YNWin.ShowWindow());

			SetUsingProrogEditData(use_prorog_data);

			GameManager.DisableUIControl();
		}

		// None comes first so LateUpdate will not restart the BGM that is fading out.
		if(m_SoundBGM != null)
		{
			m_State = State.None;
			m_SoundBGM.Stop(1.0f);
		}

		// GameStart runs as a separate coroutine; this one ends here.
		m_coroutiner.Start(GameStart(GAME_START_MODE.NEW));
	}

	/// <summary>
	/// Shows the age notices and takes age input again, repeating the whole sequence each time the
	/// back button is used during input.
	/// </summary>
	IEnumerator PlayAgeInfo()
	{
		// デカ表示
		Common.Utility.SetActive(m_AgePanel, true);

		bool _fade_end;
		do
		{
			m_AgeTitle.text = GameDataManager.SystemText.SearchTextString("ageset_top_pps_msg");
			// ダイアログのロード
			{
				MenuResourceManager.LoadResource(MENU_RES_NOTIFICATION, 0);
				while(!MenuResourceManager.IsLoadedResource(MENU_RES_NOTIFICATION))
				{
					yield return null;
				}

				// Title -> おさないでね 情報の流布
				for(int key = 0;key < 2;++key)
				{
					// Key 0 is shown only for the Kids age setting; key 1 is always shown. So Kids
					// sees two windows in turn and any other setting sees one.
					if(key == 0 && PlayDataManager.AgeConfig != GDDSettingData.AgeConfigType.Kids)
						continue;
					string title = GameDataManager.SystemText.SearchTextString("ageset_bottom_title_pps_msg", key);
					string msg = GameDataManager.SystemText.SearchTextString("ageset_bottom_pps_msg", key);

					MenuNotificationWindow notification = MenuResourceManager.CreateGameObject<MenuNotificationWindow>(MENU_RES_NOTIFICATION);
					if(notification != null)
					{
						notification.gameObject.SetActive(true);
						notification.SetupNextButton();
						notification.IsEnableScroll = false;
						notification.TitleText = title;
						notification.WindowSize = new Vector3(592.0f, 364.0f, 1.0f);
						if(key == 0)
						{
							notification.IsMessageCenter = true;
							notification.MessageLabel.transform.localPosition = new Vector3(320, -568.0f);
						}
						// The handle stays valid while the window coroutine runs, so each window
						// is shown in full before the next.
						for(int hdl = m_coroutiner.Start(notification.ShowWindow(msg));
							m_coroutiner.IsExist(hdl); )
						{
							yield return null;
						}
					}
				}
				MenuResourceManager.RemoveResource(MENU_RES_NOTIFICATION);
			}

			while(!MenuResourceManager.IsLoadedResource(AGE_SETTING))
			{
				yield return null;
			}
			UnityEngine.GameObject obj_agesetteing = MenuResourceManager.CreateGameObject(AGE_SETTING);
			m_AgeSetting = obj_agesetteing.GetComponent<MenuAgeSetting>();
			m_AgeSetting.transform.parent = m_MainMenu.transform.parent;
			m_AgeSetting.transform.localPosition = m_MainMenu.transform.localPosition;
			m_AgeSetting.transform.localScale = m_MainMenu.transform.localScale;
			m_AgeSetting.transform.localRotation = m_MainMenu.transform.localRotation;
			m_AgeSetting.Panel.alpha = 0.0f;
			m_AgeSetting.FadeDuration = m_fade_duration;
			m_AgeSetting.Atlas = m_atlas;
			// Unlike the New Start flow, this instance has IsDataTransmission set.
			m_AgeSetting.IsDataTransmission = true;

			// 戻るボタンの設定
			Common.Utility.SetActive(m_BackButton, true);
			foreach(UIWidget widget in m_BackButton.GetComponentsInChildren<UIWidget>())
			{
				widget.alpha = 0.0f;
			}

			// Cautionの設定
			Common.Utility.SetActive(m_AgeCaution, true);
			foreach(UIWidget widget in m_AgeCaution.GetComponentsInChildren<UIWidget>())
			{
				widget.alpha = 0.0f;
			}

			// 必ずFadeOutから始める
			m_back_btn_dlg = TouchBack_NewAgeCheck;

			m_AgeTitle.text = GameDataManager.SystemText.SearchTextString("ageset_top_msg");

			// FadeIn
			_fade_end = false;
			m_AgeSetting.FadeInFromRight(() =>
			{
				_fade_end = true;
			});
			m_coroutiner.Start(ShowBackButton());
			m_coroutiner.Start(Fade(m_AgeCaution, 0.0f, 1.0f, m_fade_duration));
			while(!_fade_end)
			{
				yield return null;
			}

			GameManager.EnableUIControl();

			// 戻るボタンで戻ってくるときのループ防止用フラグ
			m_newage_check_loop = false;

			// 年齢設定呼び出しから戻ってくるまで待つ
			while(m_AgeSetting.IsBusy() && !m_newage_check_loop)
			{
				yield return null;
			}

			GameManager.DisableUIControl();

			Common.Utility.SetActive(m_BackButton, false);
			Common.Utility.SetActive(m_AgeCaution, false);
			// The age-setting instance is destroyed on each pass; a repeat builds a new one.
			Destroy(m_AgeSetting.gameObject);
			m_AgeSetting = null;
		}
		while(m_newage_check_loop);

		Common.Utility.SetActive(m_AgePanel, false);
	}

	IEnumerator PlayWhatIs()
	{
		GameManager.DisableUIControl();

		// The menu, back button and common panel fade out and the buttons slide out, all in
		// parallel with the message loading.
		m_coroutiner.Start(Fade(m_MainMenu.gameObject, 1.0f, 0.0f, m_fade_duration));
		m_coroutiner.Start(HideBackButton());
		m_coroutiner.Start(HideCommonFadePanel());
		m_coroutiner.Start(Slide(m_MainButtonRoot.gameObject, m_MainButtonRoot.transform.localPosition, m_MainButtonRoot.transform.localPosition - SLIDE_VALUE, m_fade_duration));
		// 出し終わったらボタン非表示
		Collider back_collider = m_BackButton.GetComponentInChildren<Collider>();
		if(back_collider != null)
		{
			back_collider.enabled = false;
		}

		// プロローグ画像表示
		yield return m_coroutiner.StartChild(ShowPrologeMessage(true));

		m_coroutiner.Start(ShowBackButton());
		m_coroutiner.Start(ShowCommonFadePanel());
		m_coroutiner.Start(Slide(m_MainButtonRoot.gameObject, m_MainButtonRoot.transform.localPosition, m_MainButtonRoot.transform.localPosition + SLIDE_VALUE, m_fade_duration));
		yield return m_coroutiner.StartChild(Fade(m_MainMenu.gameObject, 0.0f, 1.0f, m_fade_duration));



		if(back_collider != null)
		{
			back_collider.enabled = true;
		}

		GameManager.EnableUIControl();
	}

	IEnumerator __SettingShowMenu(bool _isMainMenu)
	{
		// Each switch fades one menu to alpha 0 over 0.25 seconds, waits 0.05 seconds, then fades
		// the other menu up to 1.
		float fade_time = 0.25f;

		GameManager.DisableUIControl();

		if(_isMainMenu)
		{
			m_TrialMenu.gameObject.SetActive(true);
			yield return m_coroutiner.StartChild(Common.Enumerator.WidgetFade<UIWidget>(m_TrialMenu.gameObject, 0.0f, fade_time));
			m_TrialMenu.gameObject.SetActive(false);
			yield return m_coroutiner.StartWaitForSeconds(0.05f);
			m_MainMenu.gameObject.SetActive(true);
			yield return m_coroutiner.StartChild(Common.Enumerator.WidgetFade<UIWidget>(m_MainMenu.gameObject, 1.0f, fade_time));
		}
		else
		{
			m_MainMenu.gameObject.SetActive(true);
			yield return m_coroutiner.StartChild(Common.Enumerator.WidgetFade<UIWidget>(m_MainMenu.gameObject, 0.0f, fade_time));
			m_MainMenu.gameObject.SetActive(false);
			yield return m_coroutiner.StartWaitForSeconds(0.05f);
			m_TrialMenu.gameObject.SetActive(true);
			yield return m_coroutiner.StartChild(Common.Enumerator.WidgetFade<UIWidget>(m_TrialMenu.gameObject, 1.0f, fade_time));
		}

		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Does nothing unless the button has both sprites and a UILabelGradation. Disabled means 0.5
	/// grey on every sprite and the label effect, with the button sound off; enabled restores white
	/// and the sound.
	/// </summary>
	void _SettingShowButton(MenuCommonButton _button, bool _isEnable)
	{
		if(!_button)
		{
			return;
		}

		GameObject obj = _button.gameObject;
		UISprite[] sprites = obj.GetComponentsInChildren<UISprite>();
		UILabelGradation labelGrad = obj.GetComponentInChildren<UILabelGradation>();

		if(sprites != null && labelGrad != null)
		{
			if(_isEnable)
			{
				foreach(UISprite spr in sprites)
				{
					spr.color = Color.white;
				}

				labelGrad.effectColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
				_button.SetEnableSE(true);
			}
			else
			{
				foreach(UISprite spr in sprites)
				{
					spr.color = new Color(0.5f, 0.5f, 0.5f);
				}

				labelGrad.effectColor = new Color(0.5f, 0.5f, 0.5f);
				_button.SetEnableSE(false);
			}
		}
	}

	IEnumerator ShowBackButton()
	{
		// The collider stays off during the fade-in and turns on only at its end, so the button
		// cannot be pressed half visible.
		Collider col = m_BackButton.GetComponentInChildren<Collider>();
		if(col)
		{
			col.enabled = false;
		}

		bool wait = true;
		m_coroutiner.Start(Fade(m_BackButton.gameObject, 0.0f, 1.0f, m_fade_duration, () => wait = false));
		while(wait)
		{
			yield return null;
		}

		if(col)
		{
			col.enabled = true;
		}
	}

	IEnumerator HideBackButton()
	{
		// The collider is turned off and left off after the fade; ShowBackButton turns it on
		// again.
		Collider col = m_BackButton.GetComponentInChildren<Collider>();
		if(col)
		{
			col.enabled = false;
		}

		bool wait = true;
		m_coroutiner.Start(Fade(m_BackButton.gameObject, 1.0f, 0.0f, m_fade_duration, () => wait = false));
		while(wait)
		{
			yield return null;
		}
	}

	void SettingNewStartButton(bool _exist_save)
	{
		// With save data the sub label hides and the main label moves to y -22; without it the sub
		// label shows and the main label sits at y 3.
		m_NewStartButtonLabelSub.gameObject.SetActive(!_exist_save);
		Vector3 pos = new Vector3();
		if(_exist_save)
		{
			pos = new Vector3(0.0f, -22.0f, -5.0f);
		}
		else
		{
			pos = new Vector3(0.0f, 3.0f, -5.0f);
		}
		m_NewStartButtonLabelMain.transform.localPosition = pos;
	}

	IEnumerator ShowCommonFadePanel()
	{
		// Waits on the Fade callback instead of the Fade coroutine, so this ends when the tween
		// reports it has finished.
		bool wait = true;
		m_coroutiner.Start(Fade(m_CommonFadePanel.gameObject, 0.0f, 1.0f, m_fade_duration, () => wait = false));
		while(wait)
		{
			yield return null;
		}
	}

	IEnumerator HideCommonFadePanel()
	{
		bool wait = true;
		m_coroutiner.Start(Fade(m_CommonFadePanel.gameObject, 1.0f, 0.0f, m_fade_duration, () => wait = false));
		while(wait)
		{
			yield return null;
		}
	}

	////////////////////TALTETIA登録↓///////////////////

	void OpenWebView()
	{
		m_coroutiner.Start(_OpenWebView());
	}
	IEnumerator _OpenWebView()
	{
		// UI is locked only while the WebView resource loads.
		GameManager.DisableUIControl();

		// WebViewをリソースから取得
		MenuResourceManager.LoadResource(MENU_RES_WEBVIEW, 0);
		while(!MenuResourceManager.IsLoadedResource(MENU_RES_WEBVIEW))
		{
			yield return null;
		}

		GameManager.EnableUIControl();

		// リソース取得完了
		m_WebView = MenuResourceManager.CreateGameObject<MenuWebViewScript>(MENU_RES_WEBVIEW);
		// The template is removed right after one instance is created from it.
		MenuResourceManager.RemoveResource(MENU_RES_WEBVIEW);

		if(m_WebView == null)
		{
			yield break;
		}

		// レイヤ設定
		MenuLayerManager.IncLayer(true, m_WebView.gameObject);

		// タイプの決定
		// 現在のモード設定とは関係なく、ユニプレイはPublicに向けて飛ばさないといけない
		MenuWebViewScript.Type type = (GameManager.IsHTTPPFPublic()) ? MenuWebViewScript.Type.TaltetiaPublic : MenuWebViewScript.Type.Taltetia;
		m_WebView.GETQuery = "apkey=" + GameManager.HTTP_APKEY_DEV + "&udkey=" + PlayDataManager.NetworkSystemDataSecondary.udkey;
		// The full URL is cut to its path and compared with the link_account endpoint on
		// confPfApiHost. The query is split on '=' and '?' with empty parts dropped, and the token
		// is the part after "code". Example: "?code=abc" splits into "code" and "abc", so the
		// token is "abc".
		m_WebView.EventCallback = (string x) =>
		{
			System.Uri uri = new System.Uri(x);
			if(string.Compare(uri.GetLeftPart(UriPartial.Path), PlayDataManager.NetworkSystemData.confPfApiHost + "/api/v1/link_account") == 0)
			{
				// ユニプレイアカウントの認証を行う。トークンの取得
				string query = uri.Query;
				string[] stArray = query.Split(new string[] { "=", "?" }, System.StringSplitOptions.RemoveEmptyEntries);
				string token = null;
				if(stArray != null)
				{
					for(int i = 0;i < stArray.Length;++i)
					{
						if(string.Compare(stArray[i], "code") == 0)
						{
							token = stArray[i + 1];
							break;
						}
					}
				}

				if(string.IsNullOrEmpty(token) == false)
				{
					Debug.Log("## AC received");
					// With a token, the WebView closes, every menu button hides and TALTETIA auth
					// starts through Unity's StartCoroutine.
					m_WebView.Close();

					// ここでユニプレイ認証を実施
					m_TaltetiaButton.gameObject.SetActive(false);
					m_ContinueButton.gameObject.SetActive(false);
					m_NewStartButton.gameObject.SetActive(false);
					m_NewStartMiniButton.gameObject.SetActive(false);
					m_BackButton.gameObject.SetActive(false);
					m_TaltetiaObject.SetActive(false);
					m_TaltetiaDescription.SetActive(false);
					m_TaltetiaMark.SetActive(false);
					m_WhatWFButton.gameObject.SetActive(false);
					m_OpeningDemoButton.gameObject.SetActive(false);

					// ネットワーク通信
					m_gn_login = new GnLogin();

					// Taltetiaのログイン
					m_gn_login.InitUnilayAuth(token);

					StartCoroutine(_TaltetiaAuth());
				}
			}
			else if(string.Compare(uri.GetLeftPart(UriPartial.Path), PlayDataManager.NetworkSystemData.confPfAuthHost + "/user_registration") == 0)
			{
				// A registration URL closes the WebView and hands the full URL to
				// _TaltetiaUserRegistration.
				m_WebView.Close();
				m_coroutiner.Start(_TaltetiaUserRegistration(x));
			}
		};
		m_WebView.Open(type, () =>
		{
			MenuLayerManager.DecLayer();
			GameObject.Destroy(m_WebView.gameObject);
			m_WebView = null;
		});
		

	}

	// ユニプレイの会員登録
	IEnumerator _TaltetiaUserRegistration(string _url)
	{
		GameManager.DisableUIControl();

		// Records which buttons are visible, hides them all for the explanation screen and
		// restores exactly that set at the end.
		bool is_new_start_button = m_NewStartButton.gameObject.activeSelf;
		bool is_new_start_mini_button = m_NewStartMiniButton.gameObject.activeSelf;
		bool is_continue_button = m_ContinueButton.gameObject.activeSelf;
		bool is_taltetia_button = m_TaltetiaButton.gameObject.activeSelf;
		bool is_what_wf_button = m_WhatWFButton.gameObject.activeSelf;
		bool is_back_button = m_BackButton.activeSelf;
		bool is_demo_button = m_OpeningDemoButton.gameObject.activeSelf;

		m_NewStartButton.gameObject.SetActive(false);
		m_NewStartMiniButton.gameObject.SetActive(false);
		m_ContinueButton.gameObject.SetActive(false);
		m_TaltetiaButton.gameObject.SetActive(false);
		m_WhatWFButton.gameObject.SetActive(false);
		m_BackButton.SetActive(false);
		m_OpeningDemoButton.gameObject.SetActive(false);


		m_LongMessageMenu.gameObject.SetActive(true);
		m_LongMessageMenu.alpha = 0.0f;

		yield return m_coroutiner.StartChild(LoadTextureProloge("taltetia_expo"));

		yield return m_coroutiner.StartChild(Common.Enumerator.TimeAnimation((p, r) =>
		{
			float A_init = 0.0f;
			float A_end = 1.0f;
			float A_step = A_end - A_init;
			float out_fade_val = (A_step * r) + A_init;
			m_LongMessageMenu.alpha = out_fade_val;
		}, null, 0.5f));

		// 催促マークが表示されるようになれば消す予定→　ウェイト入れれば良いようだ
		int wait_cnt = 0;
		// The post-increment check lets the loop run 60 times, so the wait lasts 60 frames.
		while(wait_cnt++ < 60)
		{
			yield return null;
		}

		MenuNextIcon next_icon = MenuResourceManager.CreateGameObject<MenuNextIcon>("NextIcon");
		if(next_icon == null)
		{
			yield break;
		}
		next_icon.PositionWithoutOffset = new Vector3(600.0f, -1100.0f);
		next_icon.Show();

		GameManager.EnableUIControl();

		// 認証用ブラウザが戻ってくる時は何度もタッチしてしまうため。
		// タッチを押せる状態の時間帯であれば、０まで押すことも可能かも。
		// 押すタイミングが合えば、タッチ有効になる前に戻ってくるため。
		while(InputTouch.GetTouchCount() <= 0)
		{
			yield return null;
		}

		GameObject.Destroy(next_icon.gameObject);

		// 申し込みを行うようにそっとPush
		// 登録済みの場合は、登録解除を促す。
		Application.OpenURL(_url);

		// タッチで逃げることを教えてあげる
		while(InputTouch.GetTouchCount() <= 0)
		{
			yield return null;
		}
		GameManager.DisableUIControl();

		// 破棄時にフェード
		yield return m_coroutiner.StartChild(Common.Enumerator.TimeAnimation((p, r) =>
		{
			float A_init = 1.0f;
			float A_end = 0.0f;
			float A_step = A_end - A_init;
			float out_fade_val = (A_step * r) + A_init;
			m_LongMessageMenu.alpha = out_fade_val;
		}, null, 0.5f));

		m_LongMessageMenu.gameObject.SetActive(false);

		GameManager.EnableUIControl();


		m_NewStartButton.gameObject.SetActive(is_new_start_button);
		m_NewStartMiniButton.gameObject.SetActive(is_new_start_mini_button);
		m_ContinueButton.gameObject.SetActive(is_continue_button);
		m_TaltetiaButton.gameObject.SetActive(is_taltetia_button);
		m_WhatWFButton.gameObject.SetActive(is_what_wf_button);
		m_BackButton.SetActive(is_back_button);
		m_OpeningDemoButton.gameObject.SetActive(is_demo_button);

	}

	// ユニプレイの認証
	IEnumerator _TaltetiaAuth()
	{
		// Runs through Unity's StartCoroutine, then the main character is rebuilt from the player
		// data the auth produced.
		yield return StartCoroutine(m_gn_login.TaltetiaAuth());

		// 認証確認
		IEnumerator chara_update = UpdateMainChara();
		while(chara_update.MoveNext())
		{
			yield return null;
		}

		// Cleared before the check below. A non-empty InvitationCode sets it and ExistsChara back
		// to true and switches the buttons to the Continue layout.
		m_IsExistMainSaveData = false;

		bool is_regist_taltetia = false;
		// A finished auth hides the TALTETIA button and description and shows the mark; otherwise
		// the button stays on offer.
		if(m_gn_login.IsTaltetiaCompete)
		{
			is_regist_taltetia = true;
		}
		else
		{
			is_regist_taltetia = false;
		}

		m_TaltetiaObject.SetActive(true);
		m_TaltetiaButton.gameObject.SetActive(!is_regist_taltetia);
		m_TaltetiaMark.SetActive(is_regist_taltetia);
		m_TaltetiaDescription.SetActive(!is_regist_taltetia);

		if(string.IsNullOrEmpty(PlayDataManager.PlayerData.InvitationCode) == false)
		{
			// 引き継がれていたので初回は継続とおなじ進行表示を行う
			m_ContinueButton.gameObject.SetActive(true);
			m_NewStartButton.gameObject.SetActive(false);
			m_NewStartMiniButton.gameObject.SetActive(true);

			//　収穫をさせるため、フラグをONにする
			m_IsExistMainSaveData = true;
			ExistsChara = true;
		}
		else
		{
			m_ContinueButton.gameObject.SetActive(false);
			m_NewStartButton.gameObject.SetActive(true);
			m_NewStartMiniButton.gameObject.SetActive(false);
		}

		m_WhatWFButton.gameObject.SetActive(true);
		m_OpeningDemoButton.gameObject.SetActive(true);

		m_gn_login = null;
	}

	IEnumerator UpdateMainChara()
	{
		// The character is built from the current player status: make data, equipment slots, job
		// and helm visibility.
		CharaMakeParam param = new CharaMakeParam
		{
			make_data = PlayDataManager.PlayerData.PlayerStatus.CharaMake,
			equip_slot = PlayDataManager.PlayerData.PlayerStatus.EquipIdList,
			job = PlayDataManager.PlayerData.PlayerStatus.CurJobID,
			is_helm_hide = PlayDataManager.PlayerData.PlayerStatus.IsHelmHide,
		};
		bool end_of_chara = false;
		// The callback only sets the flag. Callers step this enumerator by hand until the load
		// ends.
		CharaMakeUtility.UpdateMainChara(param, () => end_of_chara = true, CharaMakeUtility.LoadMode.Default);
		while(!end_of_chara)
		{
			yield return null;
		}
	}
	////////////////////TALTETIA登録↑///////////////////





	/////////////////////////// Common ////////////////////////////


	/// <summary>
	/// Slide処理
	/// </summary>
	IEnumerator Slide(GameObject _go, Vector3 _from, Vector3 _to, float _duration)
	{
		// Each call adds a new TweenPosition, which destroys itself when finished. If AddComponent
		// returns nothing, wait stays false and this ends at once.
		bool wait = false;
		TweenPosition tp = _go.AddComponent<TweenPosition>();
		if(tp)
		{
			wait = true;
			tp.from = _from;
			tp.to = _to;
			tp.duration = _duration;
			tp.onFinished = (UITweener tw) => 
			{
				wait = false;
				GameObject.Destroy(tw);
			};
			tp.Play(true);
		}

		while(wait)
		{
			yield return null;
		}
	}

	/// <summary>
	/// フェード処理
	/// </summary>
	IEnumerator Fade(GameObject _go, float _from, float _to, float _duration, Action _onFinished = null)
	{
		// Like Slide, with TweenAlphaChild. _onFinished runs before wait is cleared, so a caller
		// waiting on the callback resumes no later than one waiting on this coroutine.
		bool wait = false;
		TweenAlphaChild ta = _go.AddComponent<TweenAlphaChild>();
		if(ta)
		{
			wait = true;
			ta.from = _from;
			ta.to = _to;
			ta.duration = _duration;
			ta.onFinished = (UITweener tw) => 
			{
				if(_onFinished != null)
				{
					_onFinished();
				}

				wait = false;
				GameObject.Destroy(tw);
			};
			ta.Play(true);
		}

		while(wait)
		{
			yield return null;
		}
	}



	/// <summary>
	/// テクスチャをスクリプトから読み込もうぜ
	/// </summary>
	private IEnumerator LoadTextureProloge(string texture_name)
	{
		// The image is read from "Menu/Image/Logo/<name>.png". The handle is deleted right after
		// its texture is assigned to the message texture.
		int h = AssetLoader.LoadRequest("Menu/Image/Logo/" + texture_name + ".png", null, 10);
		while(!AssetLoader.IsDone(h))
		{
			yield return null;
		}

		Texture tex = AssetLoader.GetAsset<Texture>(h);
		m_PrologeExpoMessage.mainTexture = tex;

		AssetLoader.Delete(h);
	}

	private void UnloadSceneDownLoad()
	{
		// Clears the Download reference even when no prefab was registered.
		Download = null;
		if(m_Prefab_Download != null)
		{
			Destroy(m_Prefab_Download);
			m_Prefab_Download = null;
		}
	}

	IEnumerator SyncPurchaseItem()
	{
		// Fetches the common charge items. On an ok response the local charge items update;
		// otherwise a retry message is shown. The task is unregistered in both cases.
		int task_id = NetTask.Regist(Net.ActionApi.GameDataStored_get_gamedata_by_name(new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name()
		{
			game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.charge_item,
			sub_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.charge_common_item
		}), null, false, false);
		while(!NetTask.IsDone(task_id))
		{
			yield return null;
		}

		Net.ActionResult act_result = NetTask.GetResult(task_id);

		// レスポンスから、結果部にonpuを配置
		if(act_result != null && act_result.responses != null && act_result.responses.is_ok)
		{
			NetTaskData.UpdateChargeItem(act_result, null);
		}
		else
		{
			NetTask.ShowMessageEx(true, NetTask.MessType.Retry);
		}
		NetTask.Unregist(task_id);
	}

	IEnumerator DeleteSaveData()
	{
		print("Execute Delete SaveData");

		// The main flag and InvitationCode are cleared before a fresh startup connection. Play
		// data is then reset and saved with the same mode and argument as RunProcContinue's final
		// save.
		m_IsExistMainSaveData = false;
		PlayDataManager.PlayerData.InvitationCode = string.Empty;

		// ネットワーク通信
		GnLogin gn_login = new GnLogin();
		gn_login.InitStartupConnection(true);
		var enm = gn_login.StartupConnection();
		while(enm.MoveNext())
		{
			yield return null;
		}

		PlayDataManager.Reset(false);
		PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
	}

	bool IsNeedUseProrogConfirm()
	{
		// True when prologue character-make data exists; it is the same test as the first prologue
		// prompt in _OnNewButtonClick.
		bool pre_edit_exists = !PlayDataManager.ProrogueMakeData.IsEmpty;
		return pre_edit_exists;
	}

	void SetUsingProrogEditData(bool _is_use)
	{
		CharaMakeLogic.IsUseEdit = _is_use;
	}

	/// <summary>
	/// Carries the chosen MsSceneState_Title.NEXT_SCENE value, cast to int, to
	/// SceneManager.RequestEndScene.
	/// </summary>
	public class ChangeSceneParam
	{
		public int next_scene;
	}

	enum State
	{
		None,
		Logo,
		Title,
		Menu
	}

	/// <summary>
	/// GameStart uses NEW for character making, QUICK for SetupNewGame and CONTINUE for loading the
	/// save and syncing. DEBUG does no setup but still captures party images.
	/// </summary>
	enum GAME_START_MODE
	{
		NEW     = 0,
		QUICK   = 1,
		CONTINUE= 2,
		DEBUG   = 3
	}
}
