/*
 * Drives a tabbed settings menu. It waits for the settings text table to load, registers one loop
 * object per tab with a loop controller, ties the shared tab set to those loops, and then fades
 * in. Most button callbacks on this component forward to the controller by event name, so the tab
 * loop that is currently active decides what a click does. Help and other list contents are built
 * once from consecutive text ids, and URLs are cached per SettingsURL slot. Yes/No windows are
 * created on demand and reused through m_yn_win. Update must run every frame, because it advances
 * both the controller and the shared coroutine runner that every asynchronous step here depends
 * on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class MenuSettings : MainMenuBase
{
	/// <summary>
	/// Each member's value serves as the sub id passed to the text table under URL_ID and as the
	/// index into m_url_data. Count sizes that array, and None lies outside it.
	/// </summary>
	public enum SettingsURL
	{
		WFHomePage = 0,		// ほーむぺーじへ
		LV5HomePage,		// ほーむぺーじへ
		Support,			// サポートページへ

		Count,
		None = -1,
	}
	/// <summary>
	/// Resource name for the age-setting widget. Startup loads it, creates the widget once and
	/// removes the resource from the cache right after.
	/// </summary>
	private const string AGE_SETTING = "AgeSetting";
	/// <summary>
	/// Resource name for the shared Yes/No window, which the confirmation coroutines create only
	/// when none is cached.
	/// </summary>
	private const string YN_WIN_NAME = "YesNoWindow";
	/// <summary>
	/// Main text id for URL lookups. The three sub ids below select the row, and they equal the
	/// matching SettingsURL values.
	/// </summary>
	private const string URL_ID = "setting_url";
	private const int URL_SUB_ID_WF_HP		= (int)SettingsURL.WFHomePage;
	private const int URL_SUB_ID_IXBETRA_HP		= (int)SettingsURL.LV5HomePage;
	private const int URL_SUB_ID_SUPPORT	= (int)SettingsURL.Support;

    //メニュー内(パーツ)参照ゲームオブジェクト群-------------------------------
    [System.Serializable] public class Obj
	{
        public GameObject ButtonBack;
	    [SerializeField] public GameObject m_AgeParnet;
        /// <summary>
        /// Each array lists the objects shown for one tab. SetActiveMaskButton shows or hides them
        /// through SetActiveMenuObject.
        /// </summary>
        public GameObject[] m_SettingSystem;
        public GameObject[] m_SettingAge;
		public GameObject[] m_SettingHelp;
		public GameObject[] m_SettingOther;
		public GameObject[] m_SettingService;
		public GameObject[] m_SettingTextView;

		[SerializeField] public UISlider[]		m_SystemSlider;
		[SerializeField] public MenuCommonButton m_PrincessButton;
		[SerializeField] public MenuCommonButton m_BossButton;
		[SerializeField] public MenuCommonButton m_GraphicButton;
        
		/// <summary>
		/// Shared by all five tab loops. Startup writes a Loop value into each tab's m_Param, so a
		/// tab click can switch the controller to the matching loop.
		/// </summary>
		public MainMenuCommon.TabSet  m_TabSet = new MainMenuCommon.TabSet();
    }
	//--------------------------------------------------------------------

	[System.Serializable] public class SettingItemData
	{
		/// <summary>
		/// In the inspector array this holds a row prefab. In the system tab's own list it holds
		/// the created instance. Either way it is paired with the SettingItemType used to find it.
		/// </summary>
		[SerializeField] public GameObject			m_Obj;
		[SerializeField] public SettingItemType		m_Type;
	}

	//--------------------------------------------------------------------
	//メニュー側の要素
	public enum ItemType
	{
		/// <summary>
		/// GetItemSubId maps these to text id suffixes, and the other tab only acts on WebViewer
		/// rows.
		/// </summary>
		None = -1,
		WebViewer = 0,
		TextViwer,
		TypeCount,
	}
	/// <summary>
	/// Identifies one list row by a text id prefix and a running sub id. GetLabelText, GetURL and
	/// GetText append a suffix to m_main_id and look up m_sub_id.
	/// </summary>
	public class ItemData
	{
		public ItemType	m_data_type	= ItemType.None;
		public string	m_main_id	= string.Empty;
		public int		m_sub_id	= 0;
	}

	public enum SystemSliderType
	{
		SoundBGM	= 0,
		SoundSE,
		Graphic,
	}

	[SerializeField] Obj m_Obj = null;

	// 設定メニュー - Help Page - トグルボタン 
	[SerializeField] public MenuSettings_Item		m_prefab_Item;
	/// <summary>
	/// Scroll list shared by the help and other tabs. Whichever of them starts rebinds its add and
	/// remove callbacks, so only that tab's rows live in it.
	/// </summary>
	[SerializeField] public MenuCommonConveyor		m_item_conveyer;
	// 設定メニュー - トグルボタン共通
	[SerializeField] private MenuWebView			m_Prefab_MenuWebView;
	[SerializeField] private GameObject				m_MenuWebViewRoot;
	/// <summary>
	/// Stays null until the MenuWebView property is first read.
	/// </summary>
	private MenuWebView								m_MenuWebView = null;

	// 設定メニュー - Help Page - テキストビュー
	[SerializeField] public GameObject				m_prefab_text_view_Item;
	/// <summary>
	/// Holds the single text-view row that the help tab builds when an entry is opened.
	/// </summary>
	[SerializeField] public MenuCommonConveyor		m_text_view_conveyer;
	/// <summary>
	/// Title label of the text view, set from the selected entry's label text.
	/// </summary>
	[SerializeField] public UILabelGradation		m_ui_label_gradation;


	[SerializeField] public GameObject				m_google_play_achievements;
	/// <summary>
	/// Scroll list for the system tab's setting rows, sized from m_setting_item_array.
	/// </summary>
	[SerializeField] public MenuCommonConveyor		m_setting_conveyer;

	/// <summary>
	/// Inspector list of system-tab row prefabs. Its length sets the system list's row count, and
	/// each m_Type lets the tab find its controls.
	/// </summary>
	[SerializeField] public SettingItemData[]		m_setting_item_array;

	/// <summary>
	/// Holds the tab loops keyed by (int)Loop. CallEvent routes a named event to the current loop.
	/// </summary>
	MainMenuLoopController						m_controller = new MainMenuLoopController();
	MenuSettingSytemTabLoop						m_loop_system	= new MenuSettingSytemTabLoop();
	MenuSettingAgeTabLoop						m_loop_age		= new MenuSettingAgeTabLoop();
	MenuSettingHelpTabLoop						m_loop_help		= new MenuSettingHelpTabLoop();
	MenuSettingOtherTabLoop						m_loop_other	= new MenuSettingOtherTabLoop();
	MenuSettingServiceTabLoop					m_loop_service	= new MenuSettingServiceTabLoop();

	/// <summary>
	/// Text id prefixes and suffixes. A full id is prefix plus suffix, for example setting_help
	/// plus _label gives setting_help_label.
	/// </summary>
	private readonly string			m_help_sysytem_id					= "setting_help";
	private readonly string			m_others_sysytem_id					= "setting_others";
	private readonly string			m_back_to_title_sysytem_id			= "setting_back_to_title";
	private readonly string			m_setting_reset_button_really		= "setting_reset_button_really";
	private readonly string			m_sysytem_label_id					= "_label";
	private readonly string			m_sysytem_url_id					= "_url";
	private readonly string			m_sysytem_text_id					= "_text";

	private MenuAgeSetting			m_AgeSetting;
	/// <summary>
	/// Reused across confirmations and created only when null.
	/// </summary>
	private MenuYesNoWindow			m_yn_win	= null;
	/// <summary>
	/// Filled by the system tab's authorization routine the first time it needs a result window.
	/// </summary>
	private MenuTouchWaitWindow		m_tw_win	= null;
	/// <summary>
	/// Advanced once per frame in Update. Coroutines started on it make progress only while this
	/// component updates.
	/// </summary>
	private Coroutiner				m_coroutine;

	/// <summary>
	/// Instantiates the prefab on first access and parents it under m_MenuWebViewRoot with a reset
	/// transform. It returns null when no prefab is assigned.
	/// </summary>
	public MenuWebView MenuWebView
	{
		get
		{
			if( m_MenuWebView == null && m_Prefab_MenuWebView != null )
			{
				m_MenuWebView = Object.Instantiate( m_Prefab_MenuWebView ) as MenuWebView;
				Common.Utility.ResetTransform( m_MenuWebView.transform, m_MenuWebViewRoot.transform );
			}
			return m_MenuWebView;
		}
	}

	/// <summary>
	/// Set by UpdateSaveData when network system data changed. EndMenu saves that data once on
	/// close and clears the flag.
	/// </summary>
	private bool	m_update_savedata	= false;
	//セーブデータdirty

	public void UpdateSaveData()
	{
		m_update_savedata = true;
	}
	/// <summary>
	/// Built once in Startup by MenuItemDataBuild. SetItemList copies one of these references into
	/// m_item_data_list for the current tab.
	/// </summary>
	private ItemData[]	m_help_item_data	= null;
	private ItemData[]	m_others_item_data	= null;
	public ItemData[]	m_item_data_list		= null;

	/// <summary>
	/// Returns null for a null item. Otherwise it searches m_main_id plus the suffix at m_sub_id;
	/// for example, main id setting_help with sub id 2 reads row 2 of setting_help_label. GetURL
	/// and GetText work the same with their suffixes.
	/// </summary>
	public string GetLabelText( ItemData _item )
	{
		if( _item == null )
		{
			return null;
		}
		return GameDataManager.MenuSettingText.SearchTextString( _item.m_main_id+this.m_sysytem_label_id, _item.m_sub_id );
	}
	public string GetURL( ItemData _item )
	{
		if( _item == null )
		{
			return null;
		}
		return GameDataManager.MenuSettingText.SearchTextString( _item.m_main_id+this.m_sysytem_url_id, _item.m_sub_id );
	}
	public string GetText( ItemData _item )
	{
		if( _item == null )
		{
			return null;
		}
		return GameDataManager.MenuSettingText.SearchTextString( _item.m_main_id+this.m_sysytem_text_id, _item.m_sub_id );
	}
	/// <summary>
	/// Maps an item type to its text id suffix. Any other type, including None, yields an empty
	/// string.
	/// </summary>
	public string GetItemSubId( ItemType _item_type )
	{
		string result = string.Empty;
		switch( _item_type )
		{
		case ItemType.WebViewer:
			result = this.m_sysytem_url_id;
			break;
		case ItemType.TextViwer:
			result = this.m_sysytem_text_id;
			break;
		}
		return result;
	}
	private string[]	m_url_data	= null;

	/// <summary>
	/// Reads one URL per SettingsURL member into a fixed array of Count slots. Each slot's index
	/// equals its sub id in the URL_ID table.
	/// </summary>
	private void SetupURLData()
	{
		this.m_url_data	= new string[( int )SettingsURL.Count];
		this.m_url_data[URL_SUB_ID_WF_HP]		= GameDataManager.MenuSettingText.SearchTextString( URL_ID, URL_SUB_ID_WF_HP );
		this.m_url_data[URL_SUB_ID_IXBETRA_HP]		= GameDataManager.MenuSettingText.SearchTextString( URL_ID, URL_SUB_ID_IXBETRA_HP );
		this.m_url_data[URL_SUB_ID_SUPPORT]		= GameDataManager.MenuSettingText.SearchTextString( URL_ID, URL_SUB_ID_SUPPORT );
	}

	/// <summary>
	/// Does nothing before SetupURLData has run, for an index at or past the array length, or for
	/// an empty URL. Otherwise it hands the URL to Application.OpenURL.
	/// </summary>
	public void OpneURL( SettingsURL _open_type )
	{
		if( this.m_url_data == null			||
			this.m_url_data.Length <= ( int )_open_type	)
		{
			return;
		}
		string url = this.m_url_data[( int )_open_type];
		if( string.IsNullOrEmpty( url ) )
		{
			return;
		}

		Application.OpenURL( url );
	}

	public MainMenuLoopController LoopContloller
	{
		get
		{
			return m_controller;
		}
	}

	/// <summary>
	/// Input is disabled before the asynchronous setup begins. The runner is created here because
	/// Start uses it at once.
	/// </summary>
	protected override void Awake()
	{
		GameManager.DisableUIControl();

        m_coroutine = new Coroutiner();
    }
	public override void Start()
	{
		// Startup runs on m_coroutine, so it advances only as Update calls MoveNext.
		m_coroutine.Start(Startup());
	}

	//----------------------------------------------------------------------------
	/*!
	 * @brief	インスタンス生成と非同期ロード待ち
	 */
	//----------------------------------------------------------------------------
	public IEnumerator Startup()
	{
		//例えばプレイデータが準備できるまで待つとか
        GameDataManager.MakePathExt ext = new GameDataManager.MakePathExt();
        // The settings text table is loaded first because tab setup, list building and URL lookups
        // all read MenuSettingText.
        GameDataManager.LoadAsyncGameData(GameDataManager.DataType.MenuSettingText,ext);
        
        while (GameDataManager.IsLoadingGameData)
        {
            yield return null;
        }
		// Loops are registered under their Loop values, and the tab params below must match them
		// for ChangeLoop to find the right loop.
		m_controller.AddLoop( (int)Loop.SettingSystem	, m_loop_system	);
		m_controller.AddLoop( (int)Loop.SettingAge		, m_loop_age	);
		m_controller.AddLoop( (int)Loop.SettingHelp		, m_loop_help	);
		m_controller.AddLoop( (int)Loop.SettingOther	, m_loop_other	);
		m_controller.AddLoop( (int)Loop.SettingService	, m_loop_service	);
		{
			MainMenuCommon.TabSet tab_set = m_Obj.m_TabSet;
			// Tabs 0 to 4 follow Loop order, so the tab set needs at least five tabs.
			tab_set.m_Tabs[0].m_Param	= (int)Loop.SettingSystem;
			tab_set.m_Tabs[1].m_Param	= (int)Loop.SettingAge;
			tab_set.m_Tabs[2].m_Param	= (int)Loop.SettingHelp;
			tab_set.m_Tabs[3].m_Param	= (int)Loop.SettingOther;
			tab_set.m_Tabs[4].m_Param	= (int)Loop.SettingService;
			// Each loop gets the same tab set, and the base Setup calls TabSet.Setup, so it runs
			// once per loop.
			m_loop_system.Setup( this, tab_set );
			m_loop_age.Setup( this, tab_set );
			m_loop_help.Setup( this, tab_set );
			m_loop_other.Setup( this, tab_set );
			m_loop_service.Setup( this, tab_set );
			tab_set.SetActiveTab( tab_set.m_Tabs[0].m_Button.gameObject );

			// Locks every tab except the first: Lock is set, the button is disabled and the tab's
			// parent is dimmed. Indexing by (int)Loop works because tab i holds Loop i.
			if( DebugParam.IsJumpFesta )	//デモ版のみの処理
			{
				//追加タブをロックして押下不能にしておく
				tab_set.m_Tabs[(int)Loop.SettingAge].Lock		= true;
				MenuUtil.ButtonAction( tab_set.m_Tabs[(int)Loop.SettingAge].m_Button, false );
				MenuUtil.SetLightDown( tab_set.m_Tabs[(int)Loop.SettingAge].m_Parent, true );
				//追加タブをロックして押下不能にしておく
				tab_set.m_Tabs[(int)Loop.SettingHelp].Lock		= true;
				MenuUtil.ButtonAction( tab_set.m_Tabs[(int)Loop.SettingHelp].m_Button, false );
				MenuUtil.SetLightDown( tab_set.m_Tabs[(int)Loop.SettingHelp].m_Parent, true );
				//追加タブをロックして押下不能にしておく
				tab_set.m_Tabs[(int)Loop.SettingOther].Lock		= true;
				MenuUtil.ButtonAction( tab_set.m_Tabs[(int)Loop.SettingOther].m_Button, false );
				MenuUtil.SetLightDown( tab_set.m_Tabs[(int)Loop.SettingOther].m_Parent, true );
				//追加タブをロックして押下不能にしておく
				tab_set.m_Tabs[(int)Loop.SettingService].Lock	= true;
				MenuUtil.ButtonAction( tab_set.m_Tabs[(int)Loop.SettingService].m_Button, false );
				MenuUtil.SetLightDown( tab_set.m_Tabs[(int)Loop.SettingService].m_Parent, true );
			}
		}

		// Runs after all AddLoop calls, so every loop is registered before the controller sets up.
		m_controller.Setup();


		//----------------------------------------
        MenuItemDataBuild();

		// 各種URLデータ構築
		this.SetupURLData();


		// Loads the age widget, polls until it is ready, instantiates it and drops the cached
		// resource. The widget is then parented under m_AgeParnet with zero position and unit
		// scale.
		MenuResourceManager.LoadResource( AGE_SETTING, 0 );

		while( !MenuResourceManager.IsLoadedResource( AGE_SETTING ) )
		{
			yield return null;
		}
		var obj_agesetteing = MenuResourceManager.CreateGameObject( AGE_SETTING );
		MenuResourceManager.RemoveResource( AGE_SETTING );
		m_AgeSetting					= obj_agesetteing.GetComponent<MenuAgeSetting>();
		m_AgeSetting.transform.parent	= m_Obj.m_AgeParnet.transform;
		m_AgeSetting.transform.localPosition = Vector3.zero;
		m_AgeSetting.transform.localScale	= Vector3.one;
		m_AgeSetting.IsSummaryView		= false;
		m_AgeSetting.UseSlide			= true;
		m_AgeSetting.SetNowSelectVisibility(true);
		m_AgeSetting.IsLoop				= true;
		m_AgeSetting.IsUseBackDark		= true;
		m_AgeSetting.ButtonRootOffset	= new Vector2( 0.0f, 16.0f );
		m_AgeSetting.IsDataTransmission = true;
		m_AgeSetting.IsUseCurrentLock	= true;
		
		yield return null;


		// Enters the system tab, then shows only its objects and hides the other tabs' objects and
		// the text view.
		m_controller.ChangeLoop( (int)Loop.SettingSystem, false );

		SetActiveMaskButton( Loop.SettingSystem		, true );
		SetActiveMaskButton( Loop.SettingAge		, false );
		SetActiveMaskButton( Loop.SettingHelp		, false );
		SetActiveMaskButton( Loop.SettingOther		, false );
		SetActiveMaskButton( Loop.SettingService	, false );
		SetActiveTextView( false );

		// Waits for the fade-in to finish before deciding whether to show the graphics hint.
		yield return m_coroutine.Start(FadeIn(true));

		// The hint appears on low-memory devices or without shadow support. The system tab forces
		// graphics to Low under the same test.
		if( GameManager.IsSystemLowMemory() ||
			!SystemInfo.supportsShadows		)
		{
			MenuTutorial.ShowTutorialText( MenuTutorial.MESSAGE_TYPE.GRAPHIC, 0.0f );
		}
	}

	private void ClearGameData()
	{
		GameDataManager.ClearGameData(GameDataManager.DataType.MenuSettingText);
	}

	public override void Update()
	{
		// The controller updates first, then the shared coroutines, then the base. Without the
		// MoveNext call, every coroutine started through m_coroutine or CoroutineStart would stop
		// advancing.
		m_controller.Update();
		m_coroutine.MoveNext();
		base.Update();
	}

	/// <summary>
	/// Lets tab loops run coroutines such as EndMenu on this component's runner, returning the
	/// runner's result.
	/// </summary>
	public int CoroutineStart( IEnumerator _enumrator )
	{
		return m_coroutine.Start( _enumrator );
	}

	/// <summary>
	/// UI button handlers forward to the controller by event name. The active loop's method of the
	/// same name handles the event, and the base loop supplies empty defaults.
	/// </summary>
	private void OnTabButtonClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnTabButtonClick", _obj );
	}
	public virtual void OnPrevTabButtonClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnPrevTabButtonClick", _obj );
	}
	public virtual void OnNextTabButtonClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnNextTabButtonClick", _obj );
	}
	private void OnBackButtonClick(GameObject _obj)
	{
		m_controller.CallEvent("OnBackButtonClick", _obj);
	}

	private void OnMaskButtonClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnMaskButtonClick", _obj );
	}

	private void OnBackToButtonClick(GameObject _obj)
	{
		m_coroutine.Start(_OnBackToButtonClick());
	}
	/// <summary>
	/// Creates the Yes/No window only when none is cached, waiting at most one frame for the
	/// resource and ending quietly if creation fails. A Yes answer disables input, waits for the
	/// window to hide, then starts ToTitle; a No answer just ends.
	/// </summary>
	private IEnumerator _OnBackToButtonClick()
	{
		bool click	= false;
		bool result	= false;

		if( !m_yn_win )
		{
			if( MenuResourceManager.IsLoadedResource( YN_WIN_NAME ) == false )
			{
				yield return null;
			}
			GameObject obj = MenuResourceManager.CreateGameObject(YN_WIN_NAME);
			if( !obj )
			{
				yield break;
			}
			m_yn_win = obj.GetComponent<MenuYesNoWindow>();
			if( !m_yn_win )
			{
				yield break;
			}
			obj.transform.parent = transform;
		}
		m_yn_win.ResetParam();
		m_yn_win.IsAutoDelete							= true;
		m_yn_win.Window.transform.localPosition			= new Vector3( 320.0f, -530.0f );	//「いいえ」を初期カーソルに
		m_yn_win.WinSpr.transform.localScale			= new Vector3( 592.0f, 168.0f, 1.0f );
		m_yn_win.WinText.transform.localScale			= new Vector3( 30.0f, 30.0f, 1.0f );

		string	msg_base	= GameDataManager.MenuSettingText.SearchTextString( m_back_to_title_sysytem_id );
		m_yn_win.WinText.text				= msg_base;

		// The callback captures the local flags, which the loop below polls every frame.
		m_yn_win.ClickEvent = delegate( bool x)
		{
			click	= true;
			result	= x;
		};
		m_yn_win.IsUseBackDark	= true;
		m_coroutine.Start( m_yn_win.ShowWindow() );

		while( !click )
		{
			yield return null;
		}

		if( result )
		{
			GameManager.DisableUIControl();

			while( m_yn_win.IsShow )
			{
				yield return null;
			}

			m_coroutine.Start( ToTitle() );
		}
		yield return null;
	}
	/// <summary>
	/// Fades out and stops all sound, waits for both, releases the settings text, saves between
	/// BeginSave and EndSave, applies the graphics setting and queues the title scene.
	/// </summary>
	private IEnumerator ToTitle()
	{
		GameManager.DisableUIControl();

		MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
		SoundManager.StopAll( 1.0f );

		while( MenuFade.IsPlaying() || !SoundManager.IsStopAll() )
		{
			yield return null;
		}

		this.ClearGameData();

		// セーブ処理開始
		SaveData.BeginSave( false );

		// 不具合救済フラグが立っていたならば
		if( MenuBug.IsSaveEnable() )
		{
			// セーブデータ上書き
			PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL, false );
		}

		// セーブ処理終了
		SaveData.EndSave( true );


		// Applies the stored graphics quality before the scene change.
		GameManager.QualitySetting( PlayDataManager.GraphicConfig );

		SceneRoot.SetActive( true );
		SceneManager.ReserveNextScene( new MsSceneState_Title() );
		yield break;
	}
    private void OnPrincessToggleBtnClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnPrincessToggleBtnClick", _obj );
	}
	private void OnGBOssToggleBtnClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnGBOssToggleBtnClick", _obj );
	}
	private void OnGraphicToggleBtnClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnGraphicToggleBtnClick", _obj );
	}
	private void OnCacheClearBtnClick( GameObject _obj )
	{
		// No object is passed, which matches the parameterless OnCacheClearBtnClick on the loops.
		m_controller.CallEvent( "OnCacheClearBtnClick" );
	}
	private void OnSettingDefaultBtnClick( GameObject _obj )
	{
		m_coroutine.Start( _OnSettingDefaultBtnClick() );
	}
	/// <summary>
	/// Same window flow as the back-to-title prompt, but a Yes answer sends
	/// OnSettingDefaultBtnClick to the active loop.
	/// </summary>
	private IEnumerator _OnSettingDefaultBtnClick()
	{
		bool click	= false;
		bool result	= false;
		
		if( !m_yn_win )
		{
			if( MenuResourceManager.IsLoadedResource( YN_WIN_NAME ) == false )
			{
				yield return null;
			}
			GameObject obj = MenuResourceManager.CreateGameObject(YN_WIN_NAME);
			if( !obj )
			{
				yield break;
			}
			m_yn_win = obj.GetComponent<MenuYesNoWindow>();
			if( !m_yn_win )
			{
				yield break;
			}
			obj.transform.parent = transform;
		}

		m_yn_win.ResetParam();
		m_yn_win.IsAutoDelete							= true;
		m_yn_win.Window.transform.localPosition			= new Vector3( 320.0f, -530.0f );	//「いいえ」を初期カーソルに
		m_yn_win.WinSpr.transform.localScale			= new Vector3( 592.0f, 168.0f, 1.0f );
		m_yn_win.WinText.transform.localScale			= new Vector3( 30.0f, 30.0f, 1.0f );

		string	msg_base	= GameDataManager.MenuSettingText.SearchTextString( m_setting_reset_button_really );
		m_yn_win.WinText.text				= msg_base;

		m_yn_win.ClickEvent = delegate( bool x)
		{
			click	= true;
			result	= x;
		};
		m_yn_win.IsUseBackDark	= true;
		m_coroutine.Start( m_yn_win.ShowWindow() );

		while( !click )
		{
			yield return null;
		}

		if( result )
		{
			m_controller.CallEvent( "OnSettingDefaultBtnClick" );
		}
		yield return null;
	}
	private void OnSnsShowDispBtnClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnSnsShowDispBtnClick", _obj );
	}
	private void OnSnsDayRewardBtnClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnSnsDayRewardBtnClick", _obj );
	}
	/// <summary>
	/// Uses the display name at sub id 0 and passes the current authorization state, so the prompt
	/// asks to connect or to disconnect.
	/// </summary>
	private void OnTwitterConnectBtnClick( GameObject _obj )
	{
		GDDNetworkSystemData	nsys			= PlayDataManager.NetworkSystemData;
		string					connect_sns		= GameDataManager.MenuSettingText.SearchTextString( "setting_sns_name", 0 );
		
		m_coroutine.Start( this.__OnConnectButtonClick( connect_sns, "OnTwitterConnectBtnClick", _obj, nsys.snsIsTwitterAuthorized() ) );
	}
	/// <summary>
	/// Same as the Twitter handler, using display name sub id 1 and the Facebook authorization
	/// state.
	/// </summary>
	private void OnFaceBookConnectBtnClick( GameObject _obj )
	{
		GDDNetworkSystemData	nsys		= PlayDataManager.NetworkSystemData;
		string					connect_sns	= GameDataManager.MenuSettingText.SearchTextString( "setting_sns_name", 1 );
		
		m_coroutine.Start( this.__OnConnectButtonClick( connect_sns, "OnFaceBookConnectBtnClick", _obj, nsys.snsIsFacebookAuthorized() ) );
	}

	/// <summary>
	/// UI stays disabled through the prompt. On Yes it stays disabled and the tab handler
	/// re-enables it; on No it is re-enabled here. If window creation fails, UI is re-enabled
	/// before the routine exits.
	/// </summary>
	private IEnumerator __OnConnectButtonClick( string _connect_sns_name, string _callback_func_name, GameObject _obj, bool _is_connected = false )
	{
		GameManager.DisableUIControl();
		
		//-----------------------------------------------------
		if( !m_yn_win )
		{
			if( MenuResourceManager.IsLoadedResource( YN_WIN_NAME ) == false )
			{
				yield return null;
			}
			GameObject obj = MenuResourceManager.CreateGameObject(YN_WIN_NAME);
			if( !obj )
			{
				GameManager.EnableUIControl();
				yield break;
			}
			m_yn_win = obj.GetComponent<MenuYesNoWindow>();
			if( !m_yn_win )
			{
				GameManager.EnableUIControl();
				yield break;
			}
			obj.transform.parent = transform;
		}

		
		m_yn_win.ResetParam();
		m_yn_win.IsAutoDelete							= true;
		m_yn_win.IsAutoResize							= true;
		m_yn_win.Window.transform.localPosition			= new Vector3( 320.0f, -530.0f );	//「いいえ」を初期カーソルに
		m_yn_win.WinSpr.transform.localScale			= new Vector3( 592.0f, 168.0f, 1.0f );
		m_yn_win.WinText.transform.localScale			= new Vector3( 30.0f, 30.0f, 1.0f );
		
		GDSText	setting_text	= GameDataManager.MenuSettingText;
		// The chosen template receives the SNS name through string.Format, so a {0} in the text
		// becomes the looked-up name.
		string	msg_id			= _is_connected ? "setting_sns_disconnect_yn_window_msg" : "setting_sns_connect_yn_window_msg";
		string	msg_base		= setting_text.SearchTextString( msg_id );
		m_yn_win.WinText.text	= string.Format( msg_base, _connect_sns_name );
		
		//-----------------------------------------------------
		if( !_is_connected )
		{
			m_yn_win.YesText.text = setting_text.SearchTextString( "setting_sns_connect_yes" );
			m_yn_win.NoText.text  = setting_text.SearchTextString( "setting_sns_connect_no" );
		}
		
		#region メッセージだと「はい/いいえ」になるので暫定的にGDSText
		// MenuTextSetup is removed from both captions so the components do not replace the text
		// assigned above.
		MenuTextSetup	yes_text_setup	= m_yn_win.YesText.GetComponent<MenuTextSetup>();
		if( yes_text_setup != null )
		{
			Destroy( yes_text_setup );
		}
		MenuTextSetup	no_text_setup	= m_yn_win.NoText.GetComponent<MenuTextSetup>();
		if( no_text_setup != null )
		{
			Destroy( no_text_setup );
		}
		#endregion
		
		bool	result	= false;
		bool	is_end	= false;
		// This prompt waits on EndEvent and is_end, where the other prompts use ClickEvent.
		m_yn_win.EndEvent = delegate( bool x )	//プレイヤー選択肢リザルトボタンイベント
		{
			result	= x;
			is_end	= true;
		};
		m_yn_win.IsUseBackDark	= true;
		m_coroutine.Start( m_yn_win.ShowWindow() );
		
		while( !is_end )
		{
			yield return null;
		}
		
		if( result )
		{
			// On Yes the named event goes to the active loop, which is then responsible for
			// re-enabling input.
			m_controller.CallEvent( _callback_func_name, _obj );
		}
		else
		{
			GameManager.EnableUIControl();
		}
	}


	private void OnWFButtonClick()
	{
		// Each site button opens the cached URL for its SettingsURL slot.
		this.OpneURL( SettingsURL.WFHomePage );
	}
	private void OnLV5ButtonClick()
	{
		this.OpneURL( SettingsURL.LV5HomePage );
	}
	private void OnCreditButtonClick()
	{
	}
	private void OnSupportButtonClick()
	{
		this.OpneURL( SettingsURL.Support );
	}
	private void OnGogleAchieveButtonClick()
	{
		m_coroutine.StartImmediate( this.OpneGogleShowAchievements(), null );
	}
	private IEnumerator OpneGogleShowAchievements()
	{
		yield return null;
	}


	private void OnListButtonClick(GameObject _obj)
	{
		m_controller.CallEvent("OnListButtonClick", _obj);
	}

	//メニューを閉じる(呼び出し)
	private IEnumerator EndMenu()
	{
		// Fades out, applies graphics quality, releases the settings text and ends the sub-menu.
		// It saves network system data only if UpdateSaveData was called since the last save.
		GameManager.DisableUIControl();

		MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);

		while (!MenuFade.IsFadeOut())
		{
			yield return null;
		}

		GameManager.QualitySetting( PlayDataManager.GraphicConfig );
		this.ClearGameData();
		EndSubMenu(false, MenuFade.FadeDepth.Bottom);

		// セーブデータ情報に変更があったならば
		if ( m_update_savedata )
		{
			GDDNetworkSystemData nsys	= PlayDataManager.NetworkSystemData;
			nsys.Save();
			// フラグ変更
			m_update_savedata = false;
		}
	}

	private void MenuItemDataBuild()
	{
		// Help entries become text-viewer rows, and other entries become web-viewer rows.
		this.MenuItemDataBuild_WebView( ref this.m_help_item_data	, this.m_help_sysytem_id	, ItemType.TextViwer );
		this.MenuItemDataBuild_WebView( ref this.m_others_item_data	, this.m_others_sysytem_id	, ItemType.WebViewer );
	}
	/// <summary>
	/// Collects rows by reading _id plus _label at sub ids 0, 1, 2 and so on, stopping at the first
	/// empty or missing label. For example, labels at 0 and 1 but none at 2 give two items, and any
	/// rows after such a gap are never read.
	/// </summary>
	private void MenuItemDataBuild_WebView( ref ItemData[] _list, string _id, ItemType _type )
	{
		List< ItemData >	tmp = new List<ItemData>();
		
		int		sub_id		= 0;
		string	text		= string.Empty;
		do
		{
			text	= GameDataManager.MenuSettingText.SearchTextString( _id + this.m_sysytem_label_id, sub_id );
			if( !string.IsNullOrEmpty( text ) )
			{
				ItemData	data			= new ItemData();
				data.m_data_type			= _type;
				data.m_main_id				= _id;
				data.m_sub_id				= sub_id;
				tmp.Add( data );

				sub_id++;
			}
		} while( !string.IsNullOrEmpty( text ) );

		_list	= new ItemData[tmp.Count];
		tmp.CopyTo( _list );
	}
	public void SetItemList()
	{
		// Picks the data array by the current loop id. Tabs other than help and other get null,
		// which the list builders treat as an empty list.
		this.m_item_data_list	= null;
		switch( ( Loop ) this.m_controller.CurrentLoopId )
		{
		case Loop.SettingHelp:
			this.m_item_data_list	= this.m_help_item_data;
			break;
		case Loop.SettingOther:
			this.m_item_data_list	= this.m_others_item_data;
			break;
		}
	}



	/// <summary>
	/// A null array is ignored. Objects with a UIPanel are faded with alpha 1 or 0 and stay active;
	/// other objects are activated or deactivated.
	/// </summary>
	public void SetActiveMenuObject( GameObject[] _obj_list, bool _actv )
	{
		if( _obj_list == null )
		{
			return;
		}
		foreach( GameObject obj in _obj_list )
		{
			UIPanel pn = obj.GetComponent<UIPanel>();
			if( pn != null )
			{
				pn.alpha = (_actv)? 1.0f:0.0f;
			}
			else
			{
				obj.SetActive( _actv );
			}
		}
	}
	public void SetActiveMaskButton( Loop _loop_type, bool _actv )
	{
		// Maps each Loop to its object array. Num and unknown values do nothing.
		switch( _loop_type )
		{
		case Loop.SettingSystem:
			SetActiveMenuObject( m_Obj.m_SettingSystem, _actv );
			break;
		case Loop.SettingOther:
			SetActiveMenuObject( m_Obj.m_SettingOther, _actv );
			break;
		case Loop.SettingHelp:
			SetActiveMenuObject( m_Obj.m_SettingHelp, _actv );
			break;
		case Loop.SettingService:
			SetActiveMenuObject( m_Obj.m_SettingService, _actv );
			break;
		case Loop.SettingAge:
			SetActiveMenuObject( m_Obj.m_SettingAge, _actv );
			break;
		}
	}


	public void SetActiveTextView( bool _actv )
	{
		SetActiveMenuObject( m_Obj.m_SettingTextView, _actv );
	}

	//----------------------------------------------------------------------
}
