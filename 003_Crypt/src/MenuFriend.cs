/*
 * Runs the friend screen. It builds itself through MenuEventManager events and fetches one of
 * several player lists from the server through NetTask: friends, received requests, encounters,
 * sent requests or blocked players. The current entry is shown as a conveyor of pooled panels.
 * Every sequence runs on the single Coroutiner that Update advances, and click sequences check and
 * set m_is_click_lock, often with m_cover shown, so user actions run one after another. A Mode
 * value packs a main index in its high nibble and a sub index in its low nibble, and these index
 * the title, button and no-data tables. Data sits in m_friend_data_list in server order,
 * m_friend_data_idx_list maps each display position to a data index, and m_friend_panel_list holds
 * the live panel for each display position. A confirmed action refreshes the counters, then
 * fetches the list again and rebuilds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Net;

/// <summary>
/// Menu friend.
/// </summary>
public class MenuFriend : MainMenuBase
{
	/// <summary>
	/// 表示モード.
	/// </summary>
	[System.Flags]
	public enum Mode
	{
		/// <summary>
		/// UpdateMenuObject and its peers split each value as main = value &gt;&gt; 4 and sub =
		/// value &amp; 0xf. For example Cancel 0x022 gives main 2 and sub 2, which selects
		/// TITLE_SPRITE[2,2] "title_f_apply". The lookup tables have four rows, for main 0 to 3.
		/// </summary>
		Friend		= 0x000,	    ///< フレンドリスト
		Agree		= 0x010,	    ///< 申請を受けている
		Apply		= 0x020,	    ///< 申請受付からの呼び出し
		Search		= 0x021,	    ///< 申請受付からの呼び出し
		Cancel		= 0x022,	    ///< 申請中
		Dissolve	= 0x030,	    ///< フレンドの解消
		Block		= 0x031,	    ///< ブロックしているプレイヤー
		Unlock		= 0x032,	    ///< ブロックしているプレイヤー
		Chat		= 0x040,	    ///< 会話
		/// <summary>
		/// These masks match the two parts the code extracts, but the code itself uses the literal
		/// &gt;&gt; 4 and &amp; 0xf rather than these names.
		/// </summary>
		MaskMain	= 0x0f0,	    ///< mainのマスク
		MaskSub		= 0x00f,	    ///< subのマスク
	}

	/// <summary>
	/// 並び順.
	/// </summary>
	private enum SortOrder
	{
		/// <summary>
		/// SeqOnClick_Batch casts the sort window's selection index straight to this enum, so the
		/// declaration order (0 Regist, 1 Level, 2 Job) must match the order of the choices in that
		/// window.
		/// </summary>
		Regist,
		Level,
		Job,
	}

    /// <summary>
    /// 通信処理.
    /// </summary>
    private delegate IEnumerator NetFunc(string _player_id, System.Action<bool, int> _net_result);

    /// <summary>
    /// フレンド情報.
    /// </summary>
    public struct FriendInfoSet
    {
        /// <summary>
        /// m_present is filled only when the Friend list is fetched, and m_talk_num comes from the
        /// chat-count batch. Because this is a struct, updates must be written through the array
        /// element (m_friend_data_list[i].field). A local copy such as the one in ReloadItemIcon
        /// does not change the stored entry.
        /// </summary>
        public ApiCommonData.FriendInfo m_info;
        public ApiCommonData.FriendPresentInfo m_present;
        public int m_talk_num;
    }

    /// <summary>
    /// タイトルオブジェクト.
    /// </summary>
    [System.Serializable]
    private class TitleObjects
    {
        /// <summary>
        /// m_title[0] is the resting title that UpdateMenuObject sets. m_title[1] is the copy that
        /// SeqChangeMode fades in and tweens during a mode change, then hides.
        /// </summary>
        public GameObject m_parent;
        public UISprite m_sprite;
        public UISprite m_icon;
        public UISprite[] m_bg;

        /// <summary>
        /// m_bg needs at least two entries, and both get the same background sprite.
        /// MakePixelPerfect resizes the title sprite to the new sprite's native size, because title
        /// sprites differ in width.
        /// </summary>
        public void Setup(string _spr, string _icon, string _bg)
        {
            m_sprite.spriteName = _spr;
            m_sprite.MakePixelPerfect();
            m_icon.spriteName = _icon;
            m_bg[0].spriteName = m_bg[1].spriteName = _bg;
        }
    }

    [SerializeField]
    private MenuFriend_FriendPanel m_prefab_friend_panel;
    /// <summary>
    /// CreateFriendStockPanel picks the prefab by mode: A for Friend, B for Agree, Apply and
    /// Search, C for Cancel and Dissolve, and D for Block and Unlock.
    /// </summary>
    [SerializeField]
    private MenuFriend_FriendPanel_A m_prefab_friend_panel_a;
    [SerializeField]
    private MenuFriend_FriendPanel_B m_prefab_friend_panel_b;
    [SerializeField]
    private MenuFriend_FriendPanel_C m_prefab_friend_panel_c;
    [SerializeField]
    private MenuFriend_FriendPanel_D m_prefab_friend_panel_d;
    [SerializeField]
    private MenuFriend_PlayerStatus m_player_status_panel;

    [SerializeField]
    private MenuCommonConveyor m_friend_conveyor;
	/// <summary>
	/// m_block_max limits Block in SeqOnClick_Panel. m_applied_max truncates the received-request
	/// list and caps the badge number. m_apply_max limits sent requests in CheckApplyError,
	/// SendApplicationAll and the top-button enabling.
	/// </summary>
	[SerializeField]
    private int m_block_max = 100;
	[SerializeField]
    private int m_applied_max = 100;
	[SerializeField]
    private int m_apply_max = 100;
    [SerializeField]
    private GameObject m_friend_list_parent;
    [SerializeField]
    private GameObject m_chara_code_parent;
    /// <summary>
    /// SeqSuspendMenu pushes this separate menu onto MenuEventManager and activates it with the
    /// selected friend's data while the list camera is off. SeqResumeMenu deactivates it again.
    /// </summary>
    [SerializeField]
    private MenuManagerBase m_chat_root;
	[SerializeField]
    private GameObject m_list_camera;

	[SerializeField]
    private TitleObjects[] m_title;
    [SerializeField]
    private GameObject m_telop_parent;

    [SerializeField]
    private MenuCommonButton[] m_top_buttons;
    [SerializeField]
    private MenuCommonButton[] m_bottom_buttons;
    [SerializeField]
    private TweenAlphaChild m_bottom_buttons_parent;
    [SerializeField]
    private GameObject m_agree_button_new;
    [SerializeField]
    private UILabelGradation m_agree_num;
    [SerializeField]
    private TweenAlphaChild m_agree_num_parent;
	[SerializeField]
    private PickItem m_present_icon;
    [SerializeField]
    private UILabelGradation m_size_title;
    [SerializeField]
    private UILabelGradation m_size_cur;
    [SerializeField]
    private UILabelGradation m_size_max;
    [SerializeField]
    private UILabelGradation m_label_nodata;

    [SerializeField]
    private MenuCommonButton m_search_button;
	[SerializeField]
    private GameObject m_search_panel_parent;
	[SerializeField]
    private UILabelGradation m_label_my_code;
    [SerializeField]
    private UILabelGradation m_label_input_code;
	[SerializeField]
    private SoftwareKeyboard m_keyboard;
	[SerializeField]
    private GameObject m_input_collision;

    [SerializeField]
    private TextureMergeSystem m_face_icon_manager;
    [SerializeField]
    private UIRoot m_root;
    [SerializeField]
    private GameObject m_cover;

    /// <summary>
    /// Decides which server list ReceiveFriendDataList fetches, which prefab new panels use, which
    /// view flags they get, and which title, button and no-data entries apply. SeqChangeMode is the
    /// only place that changes it after the build.
    /// </summary>
    private Mode m_cur_mode;
    private SortOrder m_sort_order;

    /// <summary>
    /// Update ticks this every frame. Start begins an independent root sequence, while StartChild
    /// runs a nested one that the caller waits on with yield return.
    /// </summary>
    private Coroutiner m_coroutiner = new Coroutiner();

    /// <summary>
    /// Pools panel instances. UpdateFriendList sets its create and delete callbacks, and
    /// AddFriendPanel and RemoveFriendPanel borrow and return panels through Alloc and Free.
    /// </summary>
    private MenuCommonConveyorStock<MenuFriend_FriendPanel> m_friend_panel_stock =
		new MenuCommonConveyorStock<MenuFriend_FriendPanel>();

    /// <summary>
    /// Display position of the panel whose chat was opened. SeqSuspendMenu sets it and
    /// SeqResumeMenu uses it to zero that friend's unread count and badge.
    /// </summary>
    private int m_chat_pnl_idx;

    /// <summary>
    /// Indexed by display position, not by data index. A slot stays null while its panel is not
    /// allocated, so loops over it skip nulls.
    /// </summary>
    private MenuFriend_FriendPanel[] m_friend_panel_list;

    /// <summary>
    /// Equals the length of the three parallel arrays after ReceiveFriendDataList or SearchPlayer,
    /// and is 0 when no list was returned. AddFriendPanel and RemoveFriendPanel use it as their
    /// bound.
    /// </summary>
    private int m_friend_data_num;
    private FriendInfoSet[] m_friend_data_list;
    /// <summary>
    /// Maps display position to an index into m_friend_data_list. It starts as the identity,
    /// 0..n-1, and SortList permutes only this array, so panel position p always shows
    /// m_friend_data_list[m_friend_data_idx_list[p]].
    /// </summary>
    private int[] m_friend_data_idx_list;

    /// <summary>
    /// m_friend_max comes from the status card during build. The four counts are refreshed from the
    /// server after actions that change them: sent requests, received requests, friends and blocked
    /// players.
    /// </summary>
    private int m_friend_max;
	private int m_apply_num;
	private int m_applied_num;
	private int m_friend_num;
	private int m_block_num;

    /// <summary>
    /// Each click sequence returns at once when this is set and clears it at its end, so a second
    /// tap while one action is running is dropped rather than queued.
    /// </summary>
    private bool m_is_click_lock;

	/// <summary>
	/// モード毎のボタンID.
	/// </summary>
    private readonly int[,] TOP_BUTTON_IDX = new int[,]
    {
        { 0, -1, -1, },
        { 1, -1, -1, },
        { 2, -1, 3, },
        { 0, 0, 0, },
    };

	/// <summary>
	/// モード毎のNO_DATA_TEXT_ID.
	/// </summary>
    private readonly int[,] NODATA_TEXT_IDX = new int[,]
    {
        { 0, -1, -1, },
        { 1, -1, -1, },
        { 3, -1, 2, },
        { 0, 0, 4, },
    };

	/// <summary>
	/// モード毎のタイトル文字.
	/// </summary>
    private readonly string[,] TITLE_SPRITE = new string[,]
    {
        { "title_f_friend", string.Empty, string.Empty, },
        { "title_f_agree", string.Empty, string.Empty, },
        { "title_f_pass", "title_f_code", "title_f_apply", },
        {"title_f_unfriend", "title_f_block", "title_f_unblock", },
    };

	/// <summary>
	/// モード毎のタイトルアイコン.
	/// </summary>
    private readonly string[] TITLE_ICON = new string[]
    {
        "btn_list", "btn_agree", "btn_apply", "btn_block",
    };
	/// <summary>
	/// モード毎のタイトル背景.
	/// </summary>
    private readonly string[] TITLE_BG = new string[]
    {
        "menu_top_bg", "menu_top_bg4", "menu_top_bg2", "menu_top_bg3",
    };

    /// <summary>
    /// Prefab resource names for MenuResourceManager. Most are loaded, instantiated and removed
    /// right away. MessageEdit stays loaded between opens and is removed in OnDestroy.
    /// </summary>
    private readonly string MENU_NAME_MESSAGE_WINDOW = "MessageWindow";
    private readonly string MENU_NAME_YESNO_WINDOW = "YesNoWindow";
    private readonly string MENU_NAME_SELECT_WINDOW = "FriendSelectWindow";
    private readonly string MENU_NAME_ITEM = "MainMenuItem";
    private readonly string MENU_NAME_PRIZE_IN_BAG = "PrizeInBag";
    private readonly string MENU_NAME_RESULT_WINDOW = "ResultWindow";
    private readonly string MENU_NAME_NEXT_ICON = "NextIcon";
    private readonly string MENU_NAME_MESSAGE_EDIT = "MessageEdit";
    /// <summary>
    /// Sound-effect ids passed unchanged to SoundManager.Play. __RunMessageWindow plays nothing
    /// when given 0, which is how a window is shown silently.
    /// </summary>
    private readonly int SE_POSITIVE = 20210;
    private readonly int SE_NEGATIVE = 20090;
    private readonly int SE_PRESENT = 20213;
	/// <summary>
	/// Static, so other code can read it without a reference to this menu. Awake sets it and
	/// OnDestroy clears it.
	/// </summary>
	public static bool s_FriendExist = false;		/*<! フレンド画面が呼ばれているか */

    /// <summary>
    /// Convert表示モードからViewObjへ.
    /// </summary>
    /// <returns>The mode2view object.</returns>
    /// <param name="_mode">Mode.</param>
    private MenuFriend_FriendPanel.ViewObj ConvMode2ViewObj(Mode _mode)
    {
        // Apply and Search share the apply layout because both show a player who can be sent a
        // request. Chat and the mask values fall through to None.
        switch (_mode)
        {
        case Mode.Friend:
            return MenuFriend_FriendPanel.ViewObj.SetFriend;
        case Mode.Agree:
            return MenuFriend_FriendPanel.ViewObj.SetAgree;
        case Mode.Apply:
        case Mode.Search:
            return MenuFriend_FriendPanel.ViewObj.SetApply;
        case Mode.Cancel:
            return MenuFriend_FriendPanel.ViewObj.SetCancel;
        case Mode.Dissolve:
            return MenuFriend_FriendPanel.ViewObj.SetDissolve;
        case Mode.Block:
            return MenuFriend_FriendPanel.ViewObj.SetBlock;
        case Mode.Unlock:
            return MenuFriend_FriendPanel.ViewObj.SetUnlock;
        }
        return MenuFriend_FriendPanel.ViewObj.None;
    }

    #region システム系メソッド

    /// <summary>
    /// Event this instance.
    /// </summary>
    private void Awake()
    {
        // m_fnc_table belongs to MainMenuBase and maps MenuEventManager event types to handlers.
        // It is filled in Awake so the handlers exist before Start pushes this menu and fires
        // BUILD_MENU.
        s_FriendExist = true;
        m_fnc_table.Add(MenuEventManager.EventType.BUILD_MENU, BuildMenu);
        m_fnc_table.Add(MenuEventManager.EventType.SUSPEND_MENU_PST, SuspendMenu);
        m_fnc_table.Add(MenuEventManager.EventType.RESUME_MENU, ResumeMenu);
        m_fnc_table.Add(MenuEventManager.EventType.CLOSE_MENU_PST, CloseMenu);
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        // The menu is pushed first and BUILD_MENU is fired after it, and the event reaches
        // BuildMenu through m_fnc_table. OnDestroy pops the menu again to match this push.
        MenuEventManager.PushInfo(this);
        MenuEventManager.ExecEvent(MenuEventManager.EventType.BUILD_MENU, null, null, null);
    }
    
    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    private void OnDestroy()
    {
		// Also drops the message-edit resource that SeqOnClick_EditTalk leaves loaded.
		s_FriendExist = false;
        MenuResourceManager.RemoveResource(MENU_NAME_MESSAGE_EDIT);
        MenuEventManager.PopInfo();
    }
    
    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        // The only place that advances m_coroutiner, so every sequence here moves one step per
        // frame and pauses whenever Unity stops calling Update on this component.
        m_coroutiner.MoveNext();
    }

    /// <summary>
    /// メニューの構築.
    /// </summary>
    /// <param name="_obj">メニューオブジェクト</param>
    /// <param name="_act_obj">起動に使用するオブジェクト</param>
    /// <param name="_sys_param">システムが参照する引数</param>
    /// <param name="_user_param">ユーザーが参照する引数</param>
    private MenuEventManager.EventResult BuildMenu(
        GameObject _obj,
        ref GameObject[] _act_obj,
        ref object[] _sys_param,
        ref object[] _user_param)
    {
        // The building flag stays set until SeqBuildMenu finishes or closes the menu on failure.
        // CONTINUE is returned here, while SuspendMenu and CloseMenu return END.
        MenuEventManager.SetBuilding(true);
        m_coroutiner.Start(SeqBuildMenu());

        return MenuEventManager.EventResult.CONTINUE;
    }

    /// <summary>
    /// シーケンス：メニュー構築.
    /// </summary>
    private IEnumerator SeqBuildMenu()
    {
        //------------------------------
        // 初期化
        m_cur_mode = Mode.Friend;
        // The NGWord load starts here, and the IsLoadingGameData wait comes after the network
        // calls so the two overlap. CloseMenu clears this data.
        GameDataManager.LoadAsyncGameData(GameDataManager.DataType.NGWord);

        //------------------------------
        // 招待コード
        string inv_code = PlayDataManager.PlayerData.InvitationCode;
        // Formats the nine-character invitation code as three groups of three, with the literal
        // "xxx" for any group the code is too short to fill. "123456789" gives "123-456-789", and
        // a five-character code gives "123-xxx-xxx".
        m_label_my_code.text =
            (inv_code.Length >= 3 ? inv_code.Substring(0, 3) : "xxx")
            + "-"
            + (inv_code.Length >= 6 ? inv_code.Substring(3, 3) : "xxx")
            + "-"
            + (inv_code.Length >= 9 ? inv_code.Substring(6, 3) : "xxx");

        //------------------------------
        // フレンド最大数
        bool is_ok = false;
        // GetStatusCardParam reports success and the friend cap. Without a cap the screen cannot
        // check limits, so on failure the build clears the building flag and fires CLOSE_MENU_PRE
        // instead of continuing.
        yield return m_coroutiner.StartChild(
            MenuUtil.GetStatusCardParam(GDSStatusCardConfig.ParamType.Friend, (bool _ret, int _max) =>
            {
                is_ok   = _ret;
                m_friend_max = _max;
            }));

        //エラー処理
        if (!is_ok)
        {
            MenuEventManager.SetBuilding(false);
            MenuEventManager.ExecEvent(MenuEventManager.EventType.CLOSE_MENU_PRE, null, null, null);
            yield break;
        }

		//------------------------------
		// リストの取得
		yield return m_coroutiner.StartChild(ReceiveFriendDataList(Mode.Friend));

		//------------------------------
		// 数字の取得
		yield return m_coroutiner.StartChild(ReceiveAppliedNum(x => m_applied_num = x));
		// The received and sent request counts are fetched once here and refreshed after each
		// action. UpdateMenuObject uses them for the badge and for enabling the top buttons.
		yield return m_coroutiner.StartChild(ReceiveApplyNum(x => m_apply_num = x));

		//------------------------------
		// 読み込み待機
        while (GameDataManager.IsLoadingGameData)
        {
            // Waits for the NGWord load started at the top of the sequence.
            yield return null;
        }
		// Both icon atlases get this shader again in SeqResumeMenu and after receiving a present,
		// once other menus have run.
		m_face_icon_manager.SetUIAtlasShader("Unlit/Transparent Colored");
		IconManager.SetUIAtlasShader("Unlit/Transparent Colored");

		//------------------------------
		// オブジェクト更新
		UpdateFriendList();
		// The friend list is rebuilt before the menu objects. UpdateMenuObject also resets the
		// search area and disables the search button.
		UpdateMenuObject();

		//------------------------------
		// パネルの構築
        EasyCapCtx ctx = CharaManager.GetMainCharaCapCtx(true, 0);
        // A capture context for the main character is created if none exists yet. The callback
        // scales the resulting texture to 91 by 91 and does nothing when the texture is missing.
        if (ctx == null) {
			ctx = CharaManager.CreateMainCharaCtx(true, 0);
		}
		UITexture player_icon = CharaManager.CreateCapTex(
			"player_icon",
			ctx,
			null,
			true, (UITexture x) =>
			{
				if (x) { x.transform.localScale = new Vector3(91f, 91f); }
			});

		// The status panel is filled from local play data, not from the server, including the bar
		// message that OnClick_EditTalkMessage edits.
		GDDCharaStatus player_status = PlayDataManager.PlayerData.PlayerStatus;
		MenuFriend_PlayerStatus.PlayerStatusInfo info = new MenuFriend_PlayerStatus.PlayerStatusInfo();
		info.chara_name = player_status.Name;
		info.cur_job = player_status.CurJobIndex;
		info.job_lv = player_status.CurJobLv;
		info.talk_message = PlayDataManager.PlayerData.PlayerStatus.BarMessage;
		m_player_status_panel.Setup(info, player_icon);

		//------------------------------
		// フェードイン
        MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
        // UI control returns only after the fade-in completes, and the building flag is cleared
        // last, so input stays blocked until the screen is fully visible.
        while (!MenuFade.IsFadeIn())
        {
            yield return null;
        }

        // システムメニュー操作許可.
        GameManager.EnableUIControl();

		//------------------------------
		// チュートリアルメッセージを並行表示
		MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.FRIEND, 0.0f);

		//------------------------------
        // メニュー操作許可.
        MenuEventManager.SetBuilding(false);
    }

    /// <summary>
    /// メニューの一時待機.
    /// </summary>
    /// <param name="_obj">メニューオブジェクト</param>
    /// <param name="_act_obj">起動に使用するオブジェクト</param>
    /// <param name="_sys_param">システムが参照する引数</param>
    /// <param name="_user_param">ユーザーが参照する引数</param>
    private MenuEventManager.EventResult SuspendMenu(
        GameObject _obj,
        ref GameObject[] _act_obj,
        ref object[] _sys_param,
        ref object[] _user_param)
    {
        // The chat panel index travels as the first user parameter. If it is missing, display
        // position 0 is used.
        int panel_idx=0;
        if(MenuEventManager.CheckParamNum(ref _user_param, 1))
        {
            panel_idx = (int)_user_param[0];
        }

        // END is returned while the fade-out and chat build continue on the coroutiner.
        m_coroutiner.Start(SeqSuspendMenu(panel_idx));

        return MenuEventManager.EventResult.END;
    }

    /// <summary>
    /// シーケンス：メニュー一時待機.
    /// </summary>
    /// <param name="_panel_idx">パネルのindex</param>
    private IEnumerator SeqSuspendMenu(int _panel_idx)
    {
        // The fade-out completes before the chat root is activated and the list camera is turned
        // off, so the swap happens behind the fade.
        MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
        while (!MenuFade.IsFadeOut())
        {
            yield return null;
        }
        //------------------------------
        m_chat_root.gameObject.SetActive(true);
		m_list_camera.SetActive(false);

        // Stores the display position for SeqResumeMenu. The data entry is looked up through the
        // index list, so the chat gets the friend shown at that position after sorting.
        m_chat_pnl_idx = _panel_idx;
        int data_idx = m_friend_data_idx_list[_panel_idx];

        // The chat root is pushed as the new top menu, and the FriendInfoSet is passed as a user
        // parameter. Being a struct, it is boxed as a copy.
        MenuEventManager.PushInfo(m_chat_root);
        MenuEventManager.ExecEvent(
            MenuEventManager.EventType.BUILD_MENU,
            null,
            null,
            null,
            m_friend_data_list[data_idx]);
    }

    /// <summary>
    /// メニューの再開.
    /// </summary>
    /// <param name="_obj">メニューオブジェクト</param>
    /// <param name="_act_obj">起動に使用するオブジェクト</param>
    /// <param name="_sys_param">システムが参照する引数</param>
    /// <param name="_user_param">ユーザーが参照する引数</param>
    private MenuEventManager.EventResult ResumeMenu(
        GameObject _obj,
        ref GameObject[] _act_obj,
        ref object[] _sys_param,
        ref object[] _user_param)
    {
        // The restore runs on the coroutiner, and the handler returns CONTINUE like BuildMenu.
        m_coroutiner.Start(SeqResumeMenu());
        return MenuEventManager.EventResult.CONTINUE;
    }

    /// <summary>
    /// シーケンス：メニュー再開.
    /// </summary>
    private IEnumerator SeqResumeMenu()
    {
        // システムメニュー操作禁止.
        GameManager.DisableUIControl();

        //------------------------------
		m_face_icon_manager.SetUIAtlasShader("Unlit/Transparent Colored");
		IconManager.SetUIAtlasShader("Unlit/Transparent Colored");
        // The chat root is hidden and the list camera comes back before the fade-in, so the list
        // is ready when it becomes visible.
        m_chat_root.gameObject.SetActive(false);
		m_list_camera.SetActive(true);
        // Zeroes the unread count both in the stored data, through the array element, and on the
        // panel badge, using the position saved in SeqSuspendMenu.
        m_friend_data_list[m_friend_data_idx_list[m_chat_pnl_idx]].m_talk_num = 0;
        m_friend_panel_list[m_chat_pnl_idx].ChatNewMessageNum = 0;

        //------------------------------
        MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
        while (!MenuFade.IsFadeIn())
        {
            yield return null;
        }

        // システムメニュー操作許可.
        GameManager.EnableUIControl();
    }

    /// <summary>
    /// クローズ.
    /// </summary>
    /// <param name="_obj">メニューオブジェクト</param>
    /// <param name="_act_obj">起動に使用するオブジェクト</param>
    /// <param name="_sys_param">システムが参照する引数</param>
    /// <param name="_user_param">ユーザーが参照する引数</param>
    private MenuEventManager.EventResult CloseMenu(
        GameObject _obj,
        ref GameObject[] _act_obj,
        ref object[] _sys_param,
        ref object[] _user_param)
    {
        // Releases face textures and the NGWord data loaded at build time, then EndSubMenu from
        // the base class closes the menu with a bottom-depth fade.
        m_face_icon_manager.UnloadRequestTextureAll();
        GameDataManager.ClearGameData(GameDataManager.DataType.NGWord);
        EndSubMenu(true, MenuFade.FadeDepth.Bottom);
        return MenuEventManager.EventResult.END;
    }

    #endregion

    #region イベントハンドラ

    /// <summary>
    /// Reloads the item icon.
    /// </summary>
    private void ReloadItemIcon()
    {
		// Only allocated panels are visited. Each panel's data is found through its PanelIdx and
		// the index list.
		foreach (MenuFriend_FriendPanel panel in m_friend_panel_list)
        {
			if (panel == null) { continue; }

            FriendInfoSet info = m_friend_data_list[m_friend_data_idx_list[panel.PanelIdx]];
            uint item_id = 0;
            // The icon id depends on the present kind: item_cd for a consumable, equip_id for
            // equipment. Any other kind leaves 0, and a panel with id 0 is not reloaded.
            if (info.m_present.item_type == ApiCommonData.ItemKind.Consumption)
            {
                item_id = (uint)info.m_present.consume.item_cd;
            }
            else if (info.m_present.item_type == ApiCommonData.ItemKind.Equipment)
            {
                item_id = (uint)info.m_present.equipment.equip_id;
            }

            if (item_id != 0)
            {
                panel.ReloadItemIcon(item_id);
            }
        }
    }

    /// <summary>
    /// フレンドパネルがクリックされた時.
    /// </summary>
    /// <param name="_param">パラメタ</param>
    private void OnClick_Panel(object _param)
    {
        // The panel sends an object[] of {button id, display position}. Anything else, or fewer
        // than two entries, is ignored.
        object[] param = _param as object[];
        if (param == null) { return; }

        if (!MenuEventManager.CheckParamNum(ref param, 2)) { return; }
        m_coroutiner.Start(SeqOnClick_Panel((int)param[0], (int)param[1]));
    }

    /// <summary>
    /// シーケンス：パネルがクリックされた時.
    /// </summary>
    /// <param name="_button_id">対象ボタンID</param>
    /// <param name="_panel_idx">対象パネル番号</param>
    private IEnumerator SeqOnClick_Panel(int _button_id, int _panel_idx)
    {
		// The lock is checked before touching UI control or the cover, so a dropped click leaves
		// the running action's state alone.
		if (m_is_click_lock) { yield break; }
        GameManager.DisableUIControl();
        m_cover.SetActive(true);
		m_is_click_lock = true;

        bool is_update = false;
        // Button id n selects the ViewObj whose value is 1 << n. An id with no matching case falls
        // to default, and the tail below only re-enables the UI.
        switch ((MenuFriend_FriendPanel.ViewObj)(1 << _button_id))
        {
		// The cover is turned off before each child sequence that opens its own screen, so it does
		// not sit over that screen.
		case MenuFriend_FriendPanel.ViewObj.Flag_Status:
			    {
			m_cover.SetActive(false);
				yield return m_coroutiner.StartChild(ViewStatus(_panel_idx));
			    }
			break;
		case MenuFriend_FriendPanel.ViewObj.Flag_Present:
			// While a talk event runs, sending a present is refused. The sequence waits until the
			// lock message's close callback sets isBack, then continues to the common tail with no
			// update.
			if (PlayDataManager.IsRunningTalkEventFlg)
			{
				bool isBack = false;
				m_cover.SetActive(false);
				GameManager.ShowTalkLockMessage(null, () => { isBack = true; });
				while (!isBack)
				{
			        yield return null;
				}
			} else {
			m_cover.SetActive(false);
				yield return m_coroutiner.StartChild(SendPresent(_panel_idx));
			}
            break;
        case MenuFriend_FriendPanel.ViewObj.Flag_Agree:
			{
				bool is_ok = false;
				// Agreeing is refused locally at the friend cap. The server can still reject with
				// friend_max_player, which AgreeApplication reports with its own text.
				if (m_friend_num >= m_friend_max)
				{
					yield return m_coroutiner.StartChild(RunMessageWindow("friend_agree_one_error1", _panel_idx, 0f, SE_NEGATIVE));
				}
				else
				{
					// is_ok receives the Yes or No choice, not the network result, because
					// RunYesNoWindow reports yn_win.Result. After Yes the friend count and
					// received-request count are fetched again.
					yield return m_coroutiner.StartChild(RunYesNoWindow("agree_one", _panel_idx, 0.0f, AgreeApplication, x => is_ok = x));
					if (is_ok)
					{
						yield return m_coroutiner.StartChild(UpdateFriendNum());
						yield return m_coroutiner.StartChild(ReceiveAppliedNum(x => m_applied_num = x));
					}
				}
				// is_update decides whether the tail below fetches the list for the current mode
				// again.
				is_update = is_ok;
			}
            break;
        case MenuFriend_FriendPanel.ViewObj.Flag_Refuse:
			{
				bool is_ok = false;
				// After a confirmed refusal only the received-request count is refreshed, because
				// the friend count does not move.
				yield return m_coroutiner.StartChild(RunYesNoWindow("refuse_one", _panel_idx, 0.0f, RefuseApplication, x => is_ok = x));
            	if (is_ok)
            	{
            	    yield return m_coroutiner.StartChild(ReceiveAppliedNum(x => m_applied_num = x));
            	}
            	is_update = is_ok;
			}
            break;
        case MenuFriend_FriendPanel.ViewObj.Flag_Apply:
			{
				bool is_ok = false;
				// CheckApplyError returns a text id for the first cap hit, or an empty string,
				// which lets the confirmation go ahead.
				string error_text = CheckApplyError();
                if (!string.IsNullOrEmpty(error_text))
                {
                    yield return m_coroutiner.StartChild(RunMessageWindow(error_text, _panel_idx, 0.0f, SE_NEGATIVE));
                }
				else
				{
                    yield return m_coroutiner.StartChild(RunYesNoWindow("apply_one", _panel_idx, 0.0f, SendApplication, x => is_ok = x));
				}
            	if (is_ok)
            	{
            	    yield return m_coroutiner.StartChild(ReceiveApplyNum(x => m_apply_num = x));

					//------------------------------
					// 送信画面で送信した場合はここで処理をする
					if (m_cur_mode == Mode.Search)
					{
						ResetSearch();
					}
	            }
            	is_update = is_ok;
			}
            break;
        case MenuFriend_FriendPanel.ViewObj.Flag_Cancel:
			{
				bool is_ok = false;
				// A confirmed cancel changes only the sent-request count.
				yield return m_coroutiner.StartChild(RunYesNoWindow("cancel_one", _panel_idx, 0.0f, CancelApplication, x => is_ok = x));
            	if (is_ok)
            	{
            	    yield return m_coroutiner.StartChild(ReceiveApplyNum(x => m_apply_num = x));
            	}
            	is_update = is_ok;
			}
            break;
        case MenuFriend_FriendPanel.ViewObj.Flag_Dissolve:
			{
				bool is_ok = false;
				// A confirmed dissolve refreshes the friend count, and the tail below fetches the
				// list again.
				yield return m_coroutiner.StartChild(RunYesNoWindow("dissolve_one", _panel_idx, 0.0f, DissolveFriend, x => is_ok = x));
                if (is_ok)
                {
					yield return m_coroutiner.StartChild(UpdateFriendNum());
                }
                is_update = is_ok;
			}
            break;
        case MenuFriend_FriendPanel.ViewObj.Flag_Block:
			{
				bool is_ok = false;
				// The block cap is checked locally first. Under the cap, a silent notice (SE id 0)
				// is shown before the confirmation, whose window is 100 units taller with its
				// buttons moved down 50.
				if (m_block_num >= m_block_max)
				{
					yield return m_coroutiner.StartChild(RunMessageWindow("friend_block_one_error", _panel_idx, 0f, SE_NEGATIVE));
				}
				else
				{
					yield return m_coroutiner.StartChild(RunMessageWindow("friend_block_one_confirm_pre", _panel_idx, 0f, 0));
					yield return m_coroutiner.StartChild(RunYesNoWindow("block_one", _panel_idx, 100f, BlockPlayer, x => is_ok = x));
	                if (is_ok)
					{
						// After a block both the friend and the block counts are fetched again.
						yield return m_coroutiner.StartChild(UpdateFriendNum());
						yield return m_coroutiner.StartChild(UpdateBlockNum());
	                }
				}
                is_update = is_ok;
			}
            break;
        case MenuFriend_FriendPanel.ViewObj.Flag_Unlock:
			{
				bool is_ok = false;
				// A confirmed unblock changes only the block count.
				yield return m_coroutiner.StartChild(RunYesNoWindow("unlock_one", _panel_idx, 0.0f, UnlockPlayer, x => is_ok = x));
                if (is_ok)
				{
					yield return m_coroutiner.StartChild(UpdateBlockNum());
                }
                is_update = is_ok;
			}
            break;
        case MenuFriend_FriendPanel.ViewObj.Flag_Item:
            {
                // Claiming a present. The inventory category checked depends on the present kind:
                // NORMAL for consumables, EQUIP for anything else. The claim is refused when that
                // category is already at its maximum.
                int data_idx = m_friend_data_idx_list[_panel_idx];
                MenuFriend_FriendPanel panel = m_friend_panel_list[_panel_idx];
                FriendInfoSet info = m_friend_data_list[data_idx];

                // 所持しているか
                bool is_full_inv;
                if (info.m_present.item_type == ApiCommonData.ItemKind.Consumption)
                {
                    is_full_inv = PlayDataManager.InventoryStatus.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.NORMAL) >=
                       MenuUtil.GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY.NORMAL);
                }
                else
                {
                    is_full_inv = PlayDataManager.InventoryStatus.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.EQUIP) >=
                        MenuUtil.GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY.EQUIP);
                }

                if (is_full_inv)
                {
                    yield return m_coroutiner.StartChild(RunMessageWindow("friend_receive_present_error", _panel_idx, 0.0f, SE_NEGATIVE));
                    // This break leaves the switch, not a loop, so the common tail still runs with
                    // is_update false.
                    break;
                }

				// 会話中はプレゼントを受け取れない
				if (PlayDataManager.IsRunningTalkEventFlg)
				{
					bool isBack = false;
					m_cover.SetActive(false);
					GameManager.ShowTalkLockMessage(null, () => { isBack = true; });
					while (!isBack)
					{
				        yield return null;
					}
					break;
				}

				// is_update is set even when the server refuses the claim, so the list is fetched
				// again in either case.
				yield return m_coroutiner.StartChild(ReceivePresent(_panel_idx));
            	is_update = true;
            }
            break;
        default:
            break;
        }

		//------------------------------
		// フレンドリストの更新
		if (m_cur_mode != Mode.Search)
		{
	        if (is_update)
	        {
				// Search mode keeps its single search panel and skips the list rebuild. Otherwise
				// the list is fetched again and rebuilt only after a change, while
				// UpdateMenuObject runs every time to refresh counts and buttons.
				yield return m_coroutiner.StartChild(ReceiveFriendDataList(m_cur_mode));
	        }
	        if (is_update)
	        {
	            UpdateFriendList();
	        }
	        UpdateMenuObject();
		}

		//------------------------------
		// ボタン反応の解除
		m_is_click_lock = false;
        // Every path through the switch, including the early breaks, ends here, so the lock, the
        // cover and UI control are always restored.
        m_cover.SetActive(false);
        GameManager.EnableUIControl();
        yield return null;
    }

    /// <summary>
    /// ボタンメニューがクリックされた時.
    /// </summary>
    /// <param name="_param">パラメタ</param>
    private void OnClick_MenuSelect(object _param)
    {
        // The button sends an object[] whose first entry is the button id.
        object[] param = _param as object[];
        if (param == null) { return; }

        // 独自メソッド
        if (!MenuEventManager.CheckParamNum(ref param, 1)) { return; }
        m_coroutiner.Start(SeqOnClick_MenuSelect((int)param[0]));
    }

    /// <summary>
    /// シーケンス：ボタンメニューがクリックされた時.
    /// </summary>
    /// <param name="_button_id">対象ボタンID</param>
    private IEnumerator SeqOnClick_MenuSelect(int _button_id)
    {
        // Unlike the panel and batch sequences, this one does not show the cover for modes 0 and
        // 1. It disables UI control while the mode changes.
        if (m_is_click_lock) { yield break; }
        GameManager.DisableUIControl();
        m_is_click_lock = true;

        switch (_button_id)
        {
        case 0: // フレンドリスト
			// Buttons 0 and 1 go straight to a single mode. SeqChangeMode re-runs even when that
			// mode is already current.
			yield return m_coroutiner.StartChild(SeqChangeMode(Mode.Friend));
            break;
        case 1: // 申請受付
			yield return m_coroutiner.StartChild(SeqChangeMode(Mode.Agree));
            break;
        case 2: // 新規申請
        case 3: // 友達削除
			{
				m_cover.SetActive(true);

				int sel = -1;
                // Buttons 2 and 3 open a selection window of sub-modes, with text type "apply" or
                // "dissolve".
                string text_type = _button_id == 2 ? "apply" : "dissolve";
				yield return m_coroutiner.StartChild(SelectNextMode(text_type, false, (int _sel) => { sel = _sel; }));

				m_cover.SetActive(false);

                if (sel >= 0)
                {
					// Builds the mode from the button id as main index and the selection as sub
					// index. Button 2 with selection 1 gives 0x21, Search, and button 3 with
					// selection 2 gives 0x32, Unlock. A selection of -1 means no choice and
					// changes nothing.
					Mode next_mode = (Mode)((_button_id << 4) + sel);
					if (m_cur_mode != next_mode)
					{
						yield return m_coroutiner.StartChild(SeqChangeMode(next_mode));
					}
                }
			}
            break;
        }

        m_is_click_lock = false;
        GameManager.EnableUIControl();
    }

    /// <summary>
    /// 一括操作ボタンがクリックされた時.
    /// </summary>
    /// <param name="_param">パラメタ</param>
    private void OnClick_Batch(object _param)
    {
        // The batch button sends an object[] whose first entry is the button id.
        object[] param = _param as object[];
        if (param == null) { return; }

        // 独自メソッド
        if (!MenuEventManager.CheckParamNum(ref param, 1)) { return; }
        m_coroutiner.Start(SeqOnClick_Batch((int)param[0]));
    }

    /// <summary>
    /// シーケンス：一括操作ボタンがクリックされた時.
    /// </summary>
    /// <param name="_button_id">対象ボタンID</param>
    private IEnumerator SeqOnClick_Batch(int _button_id)
    {
        if (m_is_click_lock) { yield break; }
        GameManager.DisableUIControl();
        m_cover.SetActive(true);
        m_is_click_lock = true;

        bool is_update = false;
        switch (_button_id)
        {
        case 0: // 並び替え
			{
				// Sort choices are applied in the selection callback itself: a non-negative index
				// becomes the SortOrder and the list is rebuilt at once. is_update stays false, so
				// nothing is fetched again.
				yield return m_coroutiner.StartChild(SelectNextMode("sort", true, (int _sel) =>
				{
					if (_sel >= 0)
					{
						m_sort_order = (SortOrder)_sel;
						UpdateFriendList();
					}
				}));
			}
            break;
        case 1: // 申請受付
			{
				bool is_ok = false;
				// The batch sequences get an empty player id because no panel is passed. They do
				// not call _net_result, so RunYesNoWindow shows no "_end" text, and each batch
				// shows its own summary instead.
				yield return m_coroutiner.StartChild(RunYesNoWindow("agree_all", AgreeApplicationAll, x => is_ok = x));
            	if (is_ok)
            	{
            	    yield return m_coroutiner.StartChild(UpdateFriendNum());
            	    yield return m_coroutiner.StartChild(ReceiveAppliedNum(x => m_applied_num = x));
            	}
            	is_update = is_ok;
			}
            break;
        case 2: // 新規申請
			{
				bool is_ok = false;
				yield return m_coroutiner.StartChild(RunYesNoWindow("apply_all", SendApplicationAll, x => is_ok = x));
            	if (is_ok)
            	{
            	    yield return m_coroutiner.StartChild(ReceiveApplyNum(x => m_apply_num = x));
	            }
            	is_update = is_ok;
			}
            break;
        case 3: // 申請解除
			{
				bool is_ok = false;
				yield return m_coroutiner.StartChild(RunYesNoWindow("cancel_all", CancelApplicationAll, x => is_ok = x));
            	if (is_ok)
            	{
            	    yield return m_coroutiner.StartChild(ReceiveApplyNum(x => m_apply_num = x));
            	}
            	is_update = is_ok;
			}
            break;
        default:
            break;
        }

        //------------------------------
        // フレンドリストの更新
		if (m_cur_mode != Mode.Search)
		{
	        if (is_update)
	        {
				yield return m_coroutiner.StartChild(ReceiveFriendDataList(m_cur_mode));
	        }
	        if (is_update)
	        {
	            UpdateFriendList();
	        }
	        UpdateMenuObject();
		}

		m_is_click_lock = false;
        m_cover.SetActive(false);
        GameManager.EnableUIControl();
    }

    /// <summary>
    /// Raises the click input begin event.
    /// </summary>
	private void OnClick_InputBegin()
	{
        // The placeholder text is cleared before the keyboard opens, so the user starts from an
        // empty field rather than editing the placeholder.
        if (m_label_input_code.text == GameDataManager.SearchSystemTextString("friend_search_form"))
        {
    		m_label_input_code.text = string.Empty;
        }
		// The 9 here matches the exact length that OnInputTextDone requires to enable the search
		// button. The input collision object is turned off again when input ends.
		m_keyboard.Open(m_label_input_code.text, 9, false, true);
		m_input_collision.SetActive(true);
		return;
	}

    /// <summary>
    /// Raises the click input end event.
    /// </summary>
	private void OnClick_InputEnd()
	{
        // Ending input by tapping reuses the same completion path as the keyboard's done event.
        OnInputTextDone(m_label_input_code.text);
		return;
	}

    /// <summary>
    /// Raises the input text changed event.
    /// </summary>
    /// <param name="_text">_text.</param>
    public void OnInputTextChanged(string _text)
    {
        // An empty field shows the placeholder text in the label rather than leaving it blank.
        if (_text == string.Empty)
        {
            m_label_input_code.text = GameDataManager.SearchSystemTextString("friend_search_form");
        }
        else
        {
            m_label_input_code.text = _text;
        }
	}

    /// <summary>
    /// Raises the input text done event.
    /// </summary>
    /// <param name="_text">_text.</param>
    public void OnInputTextDone(string _text)
    {
        if (_text == string.Empty)
        {
            m_label_input_code.text = GameDataManager.SearchSystemTextString("friend_search_form");
        }
        else
        {
            m_label_input_code.text = _text;
        }
		
		m_input_collision.SetActive(false);
        // The search button is enabled only when the label holds exactly nine characters, for
        // example "123456789". Digit checking happens later in SearchPlayer.
        MenuUtil.ButtonAction(m_search_button, m_label_input_code.text.Length == 9);
	}

    /// <summary>
    /// Raises the click search event.
    /// </summary>
    private void OnClick_Search()
    {
        m_coroutiner.Start(SeqOnClick_Search());
    }

    /// <summary>
    /// シーケンス：検索ボタンがクリックされたとき.
    /// </summary>
    /// <returns>The on click search.</returns>
    private IEnumerator SeqOnClick_Search()
    {
        // The cover blocks taps during the search, but UI control is not disabled here.
        if (m_is_click_lock) { yield break; }
        m_cover.gameObject.SetActive(true);
        m_is_click_lock = true;

        // The same caps as a single request apply before searching, since a search result leads
        // only to sending a request.
        string error_text = CheckApplyError();
        if (!string.IsNullOrEmpty(error_text))
        {
            yield return m_coroutiner.StartChild(RunMessageWindow(error_text, -1, 0.0f, SE_NEGATIVE));
        }
		else
		{
			// SearchPlayer leaves m_friend_data_num at 0 when the code has a non-digit or nothing
			// is found, and at 1 with the result in m_friend_data_list[0] otherwise.
			yield return m_coroutiner.StartChild(SearchPlayer(m_label_input_code.text));
			if (m_friend_data_num == 0)
			{
				yield return m_coroutiner.StartChild(RunMessageWindow("friend_search_error", -1, 0f, SE_NEGATIVE));
			}
			else if (PlayDataManager.PlayerData.PlayerStatus.PlayerID == m_friend_data_list[0].m_info.player_id)
			{
				yield return m_coroutiner.StartChild(RunMessageWindow("friend_search_self", -1, 0f, SE_NEGATIVE));
			}
			else
    		{
				//------------------------------
				// パネル削除
				if ((m_friend_panel_list != null) && (m_friend_panel_list.Length > 0) && (m_friend_panel_list[0] != null))
				{
					RemoveFriendPanel(0, null);
				}
				m_friend_panel_list = new MenuFriend_FriendPanel[1];

				//------------------------------
				ApiCommonData.FriendshipInfo friendship = new ApiCommonData.FriendshipInfo();
				// The friendship state decides which message appears and whether the result panel
				// stays visible.
				yield return m_coroutiner.StartChild(
					GetFriendShip(m_friend_data_list[0].m_info.player_id, (ApiCommonData.FriendshipInfo x) => { friendship = x; }));

				// The search button is disabled until the user types a full code again, and the
				// new panel is allocated hidden so it appears only after the message window.
				MenuUtil.ButtonAction(m_search_button, false);
				AddFriendPanel(0, m_search_panel_parent.transform);
				m_friend_panel_list[0].gameObject.SetActive(false);

				bool panel_active = true;
				switch (friendship.status_cd)
				{
					case ApiCommonData.FriendshipInfo.FriendState.Friend:
						// For an existing friend the panel gets the status, apply and friend
						// flags. It is activated briefly so ButtonAction can disable its apply
						// button, then hidden again during the message.
						m_friend_panel_list[0].ObjViewStatus = MenuFriend_FriendPanel.ViewObj.Flag_Status | MenuFriend_FriendPanel.ViewObj.Flag_Apply | MenuFriend_FriendPanel.ViewObj.Flag_Friend;
		    			m_friend_panel_list[0].gameObject.SetActive(true);
                        MenuUtil.ButtonAction(m_friend_panel_list[0].ApplyButton, false);
		    			m_friend_panel_list[0].gameObject.SetActive(false);
						yield return m_coroutiner.StartChild(RunMessageWindow("friend_search_already_friend", 0, 0f, SE_NEGATIVE));
						break;
					case ApiCommonData.FriendshipInfo.FriendState.ReqestRequester:
					case ApiCommonData.FriendshipInfo.FriendState.ReqestAccepter:
						string apply_id;
						// For an open request, the side that counts as the applicant depends on
						// the state. In ReqestRequester it is the requester, and in ReqestAccepter it is the
						// accepter. If that side is the local player, the "already applying" text
						// is used; otherwise the "already applied" text is used.
						if (friendship.status_cd == ApiCommonData.FriendshipInfo.FriendState.ReqestRequester)
						{
							apply_id = friendship.requester_id;
						} else {
							apply_id = friendship.accepter_id;
						}
						// The panel's apply button is disabled whichever side sent the open
						// request. Only the message text differs.
						if (apply_id == PlayDataManager.PlayerData.PlayerStatus.PlayerID)
						{
		    				m_friend_panel_list[0].gameObject.SetActive(true);
							MenuUtil.ButtonAction(m_friend_panel_list[0].ApplyButton, false);
		    				m_friend_panel_list[0].gameObject.SetActive(false);
							yield return m_coroutiner.StartChild(RunMessageWindow("friend_search_already_applying", 0, 0f, SE_NEGATIVE));
						} else {
		    				m_friend_panel_list[0].gameObject.SetActive(true);
							MenuUtil.ButtonAction(m_friend_panel_list[0].ApplyButton, false);
		    				m_friend_panel_list[0].gameObject.SetActive(false);
							yield return m_coroutiner.StartChild(RunMessageWindow("friend_search_already_applied", 0, 0f, SE_NEGATIVE));
						}
						break;
					case ApiCommonData.FriendshipInfo.FriendState.BlockRequester:
					case ApiCommonData.FriendshipInfo.FriendState.BlockMutual:
					case ApiCommonData.FriendshipInfo.FriendState.BlockAccepter:
						// A block in any direction shows the same "not found" text as a failed
						// search, and the panel stays hidden.
						panel_active = false;
						yield return m_coroutiner.StartChild(RunMessageWindow("friend_search_error", -1, 0f, SE_NEGATIVE));
						break;
					case ApiCommonData.FriendshipInfo.FriendState.None:
					case ApiCommonData.FriendshipInfo.FriendState.Other:
						// With no relation, the panel keeps its apply button enabled and the
						// message plays the positive sound.
						yield return m_coroutiner.StartChild(RunMessageWindow("friend_search_exist", 0, 0f, SE_POSITIVE));
						break;
					default:
						break;
				}
				// The panel is revealed after the message unless a block hid it, and the input
				// label goes back to the placeholder.
				m_friend_panel_list[0].gameObject.SetActive(panel_active);
				m_label_input_code.text = GameDataManager.SearchSystemTextString("friend_search_form");
			}
		}

        m_is_click_lock = false;
        m_cover.gameObject.SetActive(false);
        yield return null;
    }

    #endregion

    #region メソッド

    /// <summary>
    /// Raises the tap edit talk message event.
    /// </summary>
    private void OnClick_EditTalkMessage()
    {
		// While a talk event runs, editing is refused with the lock message and no sequence is
		// started.
		if (PlayDataManager.IsRunningTalkEventFlg)
		{
			GameManager.ShowTalkLockMessage(null,null);
			return;
		}

		m_coroutiner.Start(SeqOnClick_EditTalk());
    }

    /// <summary>
    ///  シーケンス：Raises the tap edit talk message event.
    /// </summary>
    private IEnumerator SeqOnClick_EditTalk()
    {
        if (m_is_click_lock) { yield break; }
        m_is_click_lock = true;

        //------------------------------
        if (!MenuResourceManager.IsLoadedResource(MENU_NAME_MESSAGE_EDIT)) {
            MenuResourceManager.LoadResource(MENU_NAME_MESSAGE_EDIT, 0);
            while (!MenuResourceManager.IsLoadedResource(MENU_NAME_MESSAGE_EDIT)) {
                yield return null;
            }
        }
        MenuMessageEdit edit_menu
            = MenuResourceManager.CreateGameObject<MenuMessageEdit>(MENU_NAME_MESSAGE_EDIT);

		// The edit menu is re-parented under this menu with its transform reset before it opens.
		Common.Utility.ResetTransform(edit_menu.transform, transform);

        if (edit_menu == null) {
            m_is_click_lock = false;
            yield break;
        }

        string bar_message = PlayDataManager.PlayerData.PlayerStatus.BarMessage;
        // RegistBarMessage is handed over as an enumerator for the edit menu to run when the text
        // is sent. CheckBarMessageTextWord is the validity check the edit menu calls on the text.
        edit_menu.OnEditSeq = RegistBarMessage(edit_menu);
        edit_menu.OnCheckText = CheckBarMessageTextWord;
        edit_menu.Open(bar_message);
        while (edit_menu.IsPlaying) {
            yield return null;
        }
        // Local player data and the status panel are updated only when the edited text differs
        // from the text the menu opened with.
        if (edit_menu.EditText != bar_message) {
			PlayDataManager.PlayerData.PlayerStatus.BarMessage = edit_menu.EditText;
			m_player_status_panel.TalkMessage = edit_menu.EditText;
        }

        if (edit_menu != null) {
            Destroy(edit_menu.gameObject);
        }

        // The lock clears after the edit menu is destroyed, so other taps stay ignored for the
        // whole edit.
        m_is_click_lock = false;
    }

	/// <summary>
	/// モード変更.
	/// </summary>
	/// <returns>The change mode.</returns>
    private IEnumerator SeqChangeMode(Mode _next_mode)
    {
		//------------------------------
		// リストの取得
		if (_next_mode != Mode.Search)
		{
			// Search has no list to fetch. The arrays keep the previous mode's data until a search
			// fills them.
			yield return m_coroutiner.StartChild(ReceiveFriendDataList(_next_mode));
		}
		// The bar-message edit button is shown only in Friend mode.
		m_player_status_panel.IsEditButtonShow = (_next_mode == Mode.Friend);

		//------------------------------
		// リストを作り直す
		Mode old_mode = m_cur_mode;
		// m_cur_mode is set before the panel stock is reset, because CreateFriendStockPanel picks
		// the prefab for new panels from m_cur_mode.
		m_cur_mode = _next_mode;
		ResetFriendPanel();

		//------------------------------
		// 文字列の更新
		bool telop_is_moving = true;
		// The telop text is looked up by the raw mode value as its index. For example Search uses
		// index 0x21, which is 33.
		m_telop_parent.SetActive(true);
		UILabelGradation label = m_telop_parent.GetComponentInChildren<UILabelGradation>();
		if (label != null)
		{
			label.text = GameDataManager.SearchSystemTextString("friend_telop", (int)m_cur_mode);
		}

		TweenPosition twn_pos = m_telop_parent.GetComponent<TweenPosition>();
		TweenAlphaChild twn_alp = m_telop_parent.GetComponent<TweenAlphaChild>();
		TweenScale twn_scl = m_telop_parent.GetComponentInChildren<TweenScale>();
		if ((twn_pos != null) && (twn_alp != null) && (twn_scl != null))
		{
			twn_pos.enabled = true;
			twn_alp.enabled = true;
			twn_scl.enabled = true;
			// The onFinished handlers clear the flags that the wait loops at the end of this
			// sequence poll, and hide their objects.
			twn_pos.onFinished = (x) =>
			{
				telop_is_moving = false;
				m_telop_parent.SetActive(false);
			};
			// Play followed by Reset starts each tween from its beginning, so the animation
			// replays in full on every mode change.
			twn_pos.Play(true);
			twn_alp.Play(true);
			twn_scl.Play(true);
			twn_pos.Reset();
			twn_alp.Reset();
			twn_scl.Reset();
		}

		bool title_is_moving = true;
		m_title[1].m_parent.SetActive(true);
		// The moving title copy shows the new mode's title. The list rebuild waits for this tween
		// to finish.
		int main = (int)m_cur_mode >> 4;
		int sub = (int)m_cur_mode & 0xf;
		m_title[1].Setup(TITLE_SPRITE[main, sub], TITLE_ICON[main], TITLE_BG[main]);

		twn_pos = m_title[1].m_parent.GetComponent<TweenPosition>();
		twn_alp = m_title[1].m_parent.GetComponent<TweenAlphaChild>();
		if ((twn_pos != null) && (twn_alp != null))
		{
			twn_pos.enabled = true;
			twn_alp.enabled = true;
			// When the title tween finishes, the old search panel is freed if the previous mode
			// was Search, then the list and menu objects are rebuilt for the new mode.
			twn_pos.onFinished = (x) =>
			{
				title_is_moving = false;
				m_title[1].m_parent.SetActive(false);
				if (old_mode == Mode.Search)
				{
					RemoveFriendPanel(0, null);
				}
				UpdateFriendList();
				UpdateMenuObject();
			};
			twn_pos.Play(true);
			twn_alp.Play(true);
			twn_pos.Reset();
			twn_alp.Reset();
		}

		//------------------------------
		// 文字列演出待ち
		while (title_is_moving)
		{
		    yield return null;
		}
		while (telop_is_moving)
		{
		    yield return null;
		}
	}

	/// <summary>
	/// メニューオブジェクトの更新.
	/// </summary>
	private void UpdateMenuObject()
	{
		//------------------------------
		// タイトルの表示
		int main = (int)m_cur_mode >> 4;
		// For example Dissolve 0x030 gives main 3 and sub 0, so the title is TITLE_SPRITE[3,0]
		// with TITLE_ICON[3] and TITLE_BG[3].
		int sub = (int)m_cur_mode & 0xf;
		m_title[0].Setup(TITLE_SPRITE[main, sub], TITLE_ICON[main], TITLE_BG[main]);

		//------------------------------
		// 上ボタンメニューの表示
		int top_id = TOP_BUTTON_IDX[main, sub];
		// Exactly one top button is shown, the one whose index the table gives for this mode. A
		// table value of -1, such as Search's, hides them all.
		for (int idx = 0; idx < m_top_buttons.Length; idx++)
		{
			m_top_buttons[idx].gameObject.SetActive(idx == top_id);
			if (idx == top_id)
			{
				// The visible top button is active only when the list is not empty. Button 1 also
				// needs free friend room, and button 2 needs free friend room and free room for
				// sent requests.
				bool is_top_active = (m_friend_data_list != null) && (m_friend_data_list.Length > 0);
				if (top_id == 1)
				{
					is_top_active = is_top_active && (m_friend_num < m_friend_max);
				}
				else if (top_id == 2)
				{
					is_top_active = is_top_active && (m_friend_num < m_friend_max) && (m_apply_num < m_apply_max);
				}
				MenuUtil.ButtonAction(m_top_buttons[idx], is_top_active);
			}
		}

		//------------------------------
		// 下ボタンメニューの表示
        int bottom_id = (int)m_cur_mode >> 4;
        // The bottom button for the current main index is the one to disable. If the index has no
        // button, the rest of this method, including the size labels and the search reset, is
        // skipped.
        if (bottom_id >= m_bottom_buttons.Length) { return; }

        // The "new" mark shows when requests are waiting, except while their own list is open. The
        // number is capped, so 150 waiting requests with a cap of 100 shows "100".
        m_agree_button_new.SetActive((m_applied_num > 0) && !(m_cur_mode == Mode.Agree));
        m_agree_num.text = Math.Min(m_applied_num, m_applied_max).ToString();

        for (int idx = 0; idx < m_bottom_buttons.Length; idx++)
        {
			// The current main mode's bottom button is disabled because it would do nothing new.
			// Buttons from index 2 on stay enabled because they open a selection of several
			// sub-modes.
			MenuUtil.ButtonAction(m_bottom_buttons[idx], (idx != bottom_id) || (idx >= 2));
        }

        //------------------------------
        // サイズ表示
		if ((m_cur_mode == Mode.Block) || (m_cur_mode == Mode.Unlock))
		{
			// The block screens show the block count against m_block_max. All other modes show the
			// friend count against m_friend_max.
			m_size_cur.text = m_block_num.ToString();
			m_size_max.text = "/" + m_block_max.ToString();
			m_size_title.text = GameDataManager.SearchSystemTextString("friend_num", 1);
		}
		else
		{
			m_size_cur.text = m_friend_num.ToString();
			m_size_max.text = "/" + m_friend_max.ToString();
			m_size_title.text = GameDataManager.SearchSystemTextString("friend_num", 0);
		}

        //------------------------------
        // 検索の場合はその他オブジェクト表示
        ResetSearch();
        // Search mode swaps the list for the search panel and the local player's code. The search
        // button starts disabled until a full code is typed.
        m_friend_list_parent.SetActive(m_cur_mode != Mode.Search);
        m_search_panel_parent.SetActive(m_cur_mode == Mode.Search);
        m_chara_code_parent.SetActive(m_cur_mode == Mode.Search);
        MenuUtil.ButtonAction(m_search_button, false);
	}

    /// <summary>
    /// Update the friend list.
    /// </summary>
    private void UpdateFriendList()
    {
		// The stock callbacks are assigned on every rebuild, so panels created from now on use the
		// prefab for the current mode.
		if (m_friend_conveyor == null) { return; }

		System.Action<int, Transform> del_create = CreateFriendStockPanel;
		System.Action<MenuFriend_FriendPanel> del_delete = DeleteFriendStockPanel;
		m_friend_panel_stock.CallbackFuncCreateItem = del_create;
		m_friend_panel_stock.CallbackFuncDeleteItem = del_delete;

        // Sorting comes before the conveyor reset so the conveyor lays panels out in the new
        // order.
        SortList();

        System.Action<int, Transform> del_panel_add = AddFriendPanel;
		System.Action<int, Transform> del_panel_remove = RemoveFriendPanel;
		System.Action<int> del_panel_reset = ResetFriendPanel;
		m_friend_conveyor.CallbackFuncAddObject = del_panel_add;
		m_friend_conveyor.CallbackFuncRemoveObject = del_panel_remove;
		m_friend_conveyor.CallbackFuncResetObject = del_panel_reset;

		// Resetting the conveyor returns its current panels through the remove and reset callbacks
		// before the new count is applied.
		m_friend_conveyor.Reset(false, false);

		// ObjectNum is assigned while the list parent is active, and the parent's previous active
		// state is restored right after.
		bool is_active = m_friend_list_parent.activeSelf;
		m_friend_list_parent.SetActive(true);
        m_friend_conveyor.ObjectNum = m_friend_data_num;
		m_friend_list_parent.SetActive(is_active);

        m_friend_conveyor.ForceUpdate();

		//------------------------------
		// データためている系
		int main = (int)m_cur_mode >> 4;
		int sub = (int)m_cur_mode & 0xf;
		// The no-data label shows when the mode's table entry is negative or the list is empty.
		// For example an empty Friend list uses text 0 and an empty Unlock list uses text 4.
		int nodata_id = NODATA_TEXT_IDX[main, sub];
		m_label_nodata.gameObject.SetActive((nodata_id < 0) || (m_friend_data_num == 0));
		m_label_nodata.text = GameDataManager.SearchSystemTextString("friend_not_exist", nodata_id);
	}

    /// <summary>
    /// Creates the friend panel.
    /// </summary>
    /// <param name="_idx">_idx.</param>
    /// <param name="_parent">_parent.</param>
    private void CreateFriendStockPanel(int _idx, Transform _parent)
    {
        // Called by the stock when it needs a new instance. The prefab follows the current mode,
        // and the instance is added to the stock.
        MenuFriend_FriendPanel panel = null;
        switch (m_cur_mode)
        {
		case Mode.Friend:
			panel = Instantiate(m_prefab_friend_panel_a) as MenuFriend_FriendPanel_A;
			break;
        case Mode.Agree:
			panel = Instantiate(m_prefab_friend_panel_b) as MenuFriend_FriendPanel_B;
            break;
        case Mode.Apply:
			panel = Instantiate(m_prefab_friend_panel_b) as MenuFriend_FriendPanel_B;
            break;
		case Mode.Search:
			panel = Instantiate(m_prefab_friend_panel_b) as MenuFriend_FriendPanel_B;
			break;
        case Mode.Cancel:
			panel = Instantiate(m_prefab_friend_panel_c) as MenuFriend_FriendPanel_C;
            break;
        case Mode.Dissolve:
			panel = Instantiate(m_prefab_friend_panel_c) as MenuFriend_FriendPanel_C;
            break;
		case Mode.Block:
			panel = Instantiate(m_prefab_friend_panel_d) as MenuFriend_FriendPanel_D;
			break;
		case Mode.Unlock:
			panel = Instantiate(m_prefab_friend_panel_d) as MenuFriend_FriendPanel_D;
			break;
        }
		m_friend_panel_stock.Add(panel);
    }

    /// <summary>
    /// Deletes the stock panel.
    /// </summary>
    /// <param name="_panel">_panel.</param>
    private void DeleteFriendStockPanel(MenuFriend_FriendPanel _panel)
    {
        // DestroyImmediate removes the panel object at once, not at the end of the frame.
        if ((_panel != null) && (_panel.gameObject != null))
        {
            DestroyImmediate(_panel.gameObject);
        }
    }

    /// <summary>
    /// Adds the friend panel.
    /// </summary>
    /// <param name="_idx">_idx.</param>
    /// <param name="_trns">_trns.</param>
    private void AddFriendPanel(int _idx, Transform _trns)
    {
		// Positions at or past the current count are ignored.
		if (_idx >= m_friend_data_num) { return; }

		// The stock size is recorded before Alloc, so a change afterwards shows that a new panel
		// was just created.
		int cnt = m_friend_panel_stock.Count;
        MenuFriend_FriendPanel panel = m_friend_panel_stock.Alloc(_idx, _trns);
        if (panel != null)
        {
            m_friend_panel_list[_idx] = panel;

            int data_idx = m_friend_data_idx_list[_idx];
            // The panel gets its display position and the data entry found through the index list,
            // passed by ref.
            panel.Setup(_idx, ref m_friend_data_list[data_idx], m_chat_root, m_friend_data_list[data_idx].m_info.player_id);

            panel.transform.parent = _trns;
            panel.transform.localPosition = Vector3.zero;
            panel.transform.localScale = Vector3.one;
            panel.ObjViewStatus = ConvMode2ViewObj(m_cur_mode);

			//------------------------------
			// 作ったものを処理
			if (cnt != m_friend_panel_stock.Count)
			{
				// Only newly created panels, outside Search, get a MenuCommonConveyorContents
				// component on each button. A panel reused from the stock already has them.
				if (m_cur_mode != Mode.Search)
				{
					MenuCommonButton[] buttons = panel.GetComponentsInChildren<MenuCommonButton>();
					foreach (MenuCommonButton b in buttons)
					{
						if (b) { b.gameObject.AddComponent<MenuCommonConveyorContents>(); }
					}
				}
			}
        }
    }

    /// <summary>
    /// Removes the friend panel.
    /// </summary>
    /// <param name="_idx">_idx.</param>
    /// <param name="_trns">_trns.</param>
    private void RemoveFriendPanel(int _idx, Transform _trns)
    {
        // Returns the panel at this display position to the stock and empties its slot. Positions
        // outside the current count, or slots with no panel, are ignored.
        if ((_idx < 0) || (_idx >= m_friend_data_num)) { return; }

        int data_idx = m_friend_data_idx_list[_idx];
        if ((m_friend_panel_list != null) && (m_friend_panel_list[_idx] != null))
        {
            m_friend_panel_stock.Free(m_friend_panel_list[_idx]);
            m_friend_panel_list[_idx] = null;
        }
    }

    /// <summary>
    /// Resets the friend panel.
    /// </summary>
    /// <param name="_num">_num.</param>
    private void ResetFriendPanel(int _num=0)
    {
        // The int parameter matches the conveyor's Action<int> reset callback. The whole stock is
        // reset regardless of its value.
        m_friend_panel_stock.Reset();
    }

    /// <summary>
    /// Sorts the list.
    /// </summary>
    private void SortList()
    {
        // Only the index list is sorted, so the data array keeps its server order and panels reach
        // their data through the sorted index list.
        if (m_friend_data_idx_list == null) { return; }

        switch (m_sort_order)
        {
        case SortOrder.Regist:
            Array.Sort(m_friend_data_idx_list, CompareByRegist);
            break;
        case SortOrder.Level:
            Array.Sort(m_friend_data_idx_list, CompareByLevel);
            break;
        case SortOrder.Job:
            Array.Sort(m_friend_data_idx_list, CompareByJob);
            break;
        }
    }

    /// <summary>
    /// Compares the by regist.
    /// </summary>
    /// <returns>The by regist.</returns>
    /// <param name="_a">_a.</param>
    /// <param name="_b">_b.</param>
    private int CompareByRegist(int _a, int _b)
    {
        FriendInfoSet a = m_friend_data_list[_a];
        FriendInfoSet b = m_friend_data_list[_b];

        // Registration order here is the data index, which is the order the server returned the
        // entries in.
        int ret = __CompareByRegist(_a, _b);
        return ret;
    }

    /// <summary>
    /// Compares the by level.
    /// </summary>
    /// <returns>The by level.</returns>
    /// <param name="_a">_a.</param>
    /// <param name="_b">_b.</param>
    private int CompareByLevel(int _a, int _b)
    {
        FriendInfoSet a = m_friend_data_list[_a];
        FriendInfoSet b = m_friend_data_list[_b];

        // Sorts by level, highest first, then by job ascending, then by server order, so no two
        // entries compare equal. Array.Sort is not stable, and this keeps the order deterministic.
        int ret = __CompareByLevel(ref a, ref b);
        if (ret == 0) ret = __CompareByJob(ref a, ref b);
        if (ret == 0) ret = __CompareByRegist(_a, _b);

        return ret;
    }

    /// <summary>
    /// Compares the by job.
    /// </summary>
    /// <returns>The by job.</returns>
    /// <param name="_a">_a.</param>
    /// <param name="_b">_b.</param>
    private int CompareByJob(int _a, int _b)
    {
        FriendInfoSet a = m_friend_data_list[_a];
        FriendInfoSet b = m_friend_data_list[_b];

        // Sorts by job ascending, then by level, highest first, then by server order.
        int ret = __CompareByJob(ref a, ref b);
        if (ret == 0) ret = __CompareByLevel(ref a, ref b);
        if (ret == 0) ret = __CompareByRegist(_a, _b);

        return ret;
    }

    /// <summary>
    /// Compares the by regist.
    /// </summary>
    /// <returns>The by regist.</returns>
    /// <param name="_a">_a.</param>
    /// <param name="_b">_b.</param>
    private int __CompareByRegist(int _a, int _b)
    {
        // Data index a minus data index b. Indices 2 and 5 give -3, so index 2 comes first.
        return _a - _b;
    }

    /// <summary>
    /// Compares the by level.
    /// </summary>
    /// <returns>The by level.</returns>
    /// <param name="_a">_a.</param>
    /// <param name="_b">_b.</param>
    private int __CompareByLevel(ref FriendInfoSet _a, ref FriendInfoSet _b)
    {
		// The difference is reversed to sort descending. Level 30 as _a and 25 as _b gives -5, so
		// the level 30 entry comes first.
		return _b.m_info.level - _a.m_info.level;
    }

    /// <summary>
    /// Compares the by job.
    /// </summary>
    /// <returns>The by job.</returns>
    /// <param name="_a">_a.</param>
    /// <param name="_b">_b.</param>
    private int __CompareByJob(ref FriendInfoSet _a, ref FriendInfoSet _b)
    {
        // Job values are compared as ints, in ascending order.
        return (int)_a.m_info.job - (int)_b.m_info.job;
    }

    /// <summary>
    /// 検索画面のリセット.
    /// </summary>
    private void ResetSearch()
    {
        // Search panels under the search parent are destroyed directly rather than returned to the
        // stock. The input label returns to the placeholder and the button is disabled.
        m_label_input_code.text = GameDataManager.SearchSystemTextString("friend_search_form");
        MenuUtil.ButtonAction(m_search_button, false);
        MenuFriend_FriendPanel[] panels = m_search_panel_parent.GetComponentsInChildren<MenuFriend_FriendPanel>();
        foreach (MenuFriend_FriendPanel panel in panels)
        {
            DestroyImmediate(panel.gameObject);
        }
    }

	/// <summary>
	/// パーティラベル更新.
	/// </summary>
    private void UpdatePartyLabel()
    {
        // Each allocated panel gets the party slot of its player. GetPartyIdx returns 0 both for a
        // player who is not in the party and for slot 0.
        if ((m_friend_panel_list == null) || (m_friend_panel_list.Length <= 0)) { return; }

        foreach (MenuFriend_FriendPanel p in m_friend_panel_list)
        {
			if (p == null) { continue; }
			int idx = m_friend_data_idx_list[p.PanelIdx];
            p.PartyIdx = GetPartyIdx(m_friend_data_list[idx].m_info.player_id);
        }
    }

    /// <summary>
    /// Views the status.
    /// </summary>
    /// <returns>The status.</returns>
    /// <param name="_panel_idx">_panel_idx.</param>
    private IEnumerator ViewStatus(int _panel_idx)
    {
        // The full character status is fetched from the server. ReceiveCharaStatus calls back only
        // on success, so chara_status stays null after a failure and the view is skipped.
        int data_idx = m_friend_data_idx_list[_panel_idx];
        string player_id = m_friend_data_list[data_idx].m_info.player_id;

        GDDCharaStatus chara_status = null;
		bool is_bar_status = false;
        yield return m_coroutiner.StartChild(
            ReceiveCharaStatus(player_id, (GDDCharaStatus x, bool y) => { chara_status = x; is_bar_status = y; }));

        if (chara_status == null) { yield break; }

        // The list's UI root is hidden while the status view is open. SeqUpdateParty shows it
        // again.
        m_root.gameObject.SetActive(false);

        // The hire cost depends on whether the panel marks this player as a friend. It then
        // decides the enable type, the result message and the Yes sound shown in the status view.
        int hire_money = chara_status.CalcHireMoney(m_friend_panel_list[_panel_idx].IsFriend);

        MenuCharaApproach.AddEnableType
        enable_type = MenuCharaApproach.GetEnableTypeS(hire_money, chara_status.CurJobLv);
        string message = MenuCharaApproach.GetResultMessageS(chara_status, enable_type);
        int yes_se = MenuCharaApproach.GetResultSES(enable_type);

        MenuMyChara.Result result = MenuMyChara.Result.Default;
        bool add_is_ok = false;

        MenuMyChara.MenuParam param = new MenuMyChara.MenuParam();
        param.m_chara_status = chara_status;
        param.m_money = hire_money;
        param.m_check_message = message;
        // These callbacks record the status view's outcome and its confirmation answer so that
        // end_dlg can pass them to SeqUpdateParty.
        param.m_my_chara_end = (MenuMyChara.Result _result) =>
			{
				result = _result;
			};

        param.m_checkwin_prefinish = (bool _is_ok) =>
        {
            add_is_ok = _is_ok;
        };
        param.m_yes_se = yes_se;

        // An existing MenuBug in the scene is told to wait for the fade-in until this view ends,
        // and the flag is cleared in the completion callback.
        MenuBug bug = FindObjectOfType<MenuBug>();
        if (bug != null)
        {
            bug.IsWaitEndFadeIn = true;
        }

        bool is_end = false;
        // When the status view ends, the party update runs as its own root sequence, and its
        // completion callback releases the wait loop below.
        System.Action end_dlg = () =>
        {
            m_coroutiner.Start(SeqUpdateParty(_panel_idx, player_id, result, enable_type, chara_status, hire_money, () =>
            {
                is_end = true;
                if (bug != null) { bug.IsWaitEndFadeIn = false; }
            }, add_is_ok));
        };

        //------------------------------
        // MenuBugを再利用

        bool is_party = chara_status.GetPartyIndex() > 0;
        MenuBug.RunMainMenu(transform.root, is_party ? MenuBug.Menu.FRIEND_STATUS_PARTY : MenuBug.Menu.FRIEND_STATUS_NOT_PARTY, end_dlg, param);
        while (!is_end)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Update Party.
    /// </summary>
    /// <param name="_panel_idx"></param>
    /// <param name="_player_id"></param>
    /// <param name="_result"></param>
    /// <param name="_enable_type"></param>
    /// <param name="_chara_status"></param>
    /// <param name="_hire_money"></param>
    /// <param name="_on_end"></param>
    /// <returns></returns>
    private IEnumerator SeqUpdateParty(int _panel_idx, string _player_id, 
        MenuMyChara.Result _result, MenuCharaApproach.AddEnableType _enable_type,
        GDDCharaStatus _chara_status, int _hire_money, System.Action _on_end, bool _add_is_ok)
    {
        // A new party member is created only when the user chose to add the player, adding is
        // allowed, and the confirmation returned true.
        bool is_ok = _add_is_ok;
        GDDCharaStatus chara_status = _chara_status;

        //------------------------------
        // パーティーに加えた場合
        if (_result == MenuMyChara.Result.PartyIn
            && _enable_type == MenuCharaApproach.AddEnableType.Enable && is_ok)
        {
            // The new member takes the last party slot, and the object name carries the slot as
            // two digits. With PartyNum 3 the slot is 2 and the name is "MainChara02". The object
            // starts inactive.
            int idx = PlayDataManager.PlayerData.PartyNum - 1;
            EditChara chara = CharaMakeUtility.CreateChara(
                "MainChara" + idx.ToString("d2"), PlayDataManager.PlayerData.PartyStatus[idx], null, CharaMakeUtility.LoadMode.Fellow);
            CharaManager.SetMainChara((uint)idx, chara);
            chara.gameObject.SetActive(false);

            // After an add, the panel reads its job from the party copy of the status rather than
            // from the fetched one.
            chara_status = PlayDataManager.PlayerData.PartyStatus[idx];
        }

        //------------------------------
        // 情報の更新
        UpdatePartyLabel();
        // The panel's job and job level are updated from the status, and party labels are
        // refreshed for every panel.
        m_friend_panel_list[_panel_idx].CurJob = chara_status.CurJobIndex;
        m_friend_panel_list[_panel_idx].JobLv = chara_status.CurJobLv;

        m_root.gameObject.SetActive(true);

        // Showing the root again before calling _on_end means ViewStatus resumes with the list
        // visible.
        if (_on_end != null) { _on_end(); }
        yield break;
    }

    /// <summary>
    /// Sends the present.
    /// </summary>
    /// <returns>The present.</returns>
    /// <param name="_panel_idx">_panel_idx.</param>
    private IEnumerator SendPresent(int _panel_idx)
    {
        // Opens the item menu in present mode for the friend at this position, behind a fade-out
        // and with a notice banner that is popped once the menu is done.
        int data_idx = m_friend_data_idx_list[_panel_idx];

        MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
        while (!MenuFade.IsFadeOut())
        {
            yield return null;
        }
        NoticeBanner.PushBaseText(NoticeBanner.MsgType.ITEM_SELECT_PRESENT);
        m_root.gameObject.SetActive(false);

        //------------------------------
        // アイテム選択メニュー
        MenuResourceManager.LoadResource(MENU_NAME_ITEM, 0);
        while (!MenuResourceManager.IsLoadedResource(MENU_NAME_ITEM)) {
            yield return null;
        }

        GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_ITEM);
        // The resource is removed right after the instance is created. Only the loaded resource is
        // released, and the instance stays alive.
        MenuResourceManager.RemoveResource(MENU_NAME_ITEM);
        if (!obj) {
            yield break;
        }

        MenuItemScript item_menu = obj.GetComponentInChildren<MenuItemScript>();
        if (item_menu)
        {
            MenuItemScript.SELECT_MODE_PARAM param = new MenuItemScript.SELECT_MODE_PARAM();
            param.Reset();
            param.SelectMode = DefMenuItemScript.SELECT_MODE.PRESENT;
            param.Delivery = m_friend_data_list[data_idx].m_info.name;
            param.PlayerID = m_friend_data_list[data_idx].m_info.player_id;
            item_menu.SetupSelect(param);
            // Waits for the item menu to finish its selection. Sending the present goes through
            // the item menu, not through this sequence.
            while (item_menu.CheckBusy()) { yield return null; }
        }

        // The root comes back and the item menu is destroyed before the fade-in.
        m_root.gameObject.SetActive(true);
        Destroy(obj);
        NoticeBanner.PopBaseText();

        //------------------------------
        MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
        while (!MenuFade.IsFadeIn())
        {
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Receives the present.
    /// </summary>
    /// <returns>The present.</returns>
    private IEnumerator ReceivePresent(int _panel_idx)
    {
        // Claims the present from the server first. If the server refuses, the sequence stops
        // before anything changes in the inventory.
        int data_idx = m_friend_data_idx_list[_panel_idx];
        MenuFriend_FriendPanel friend_panel = m_friend_panel_list[_panel_idx];
        FriendInfoSet friend_data = m_friend_data_list[data_idx];
        UISprite item_icon_sprite = null;
        GetItemEffect item_effect = null;

		bool is_ok = false;
		yield return m_coroutiner.StartChild(ReceivePresent(friend_data.m_info.player_id, (bool x) => { is_ok = x; }));
		if (!is_ok)
		{
			yield break;
		}

        // A consumable adds its count. Equipment adds one item, whose stored data is then patched
        // with the present's server id, plus value, producer, skills and BP.
        if (friend_data.m_present.item_type == ApiCommonData.ItemKind.Consumption)
        {
            PlayDataManager.InventoryStatus.AddItem((uint)friend_data.m_present.consume.item_cd,
                                                (uint)friend_data.m_present.consume.num, ADD_ITEM_ATTR_BIT.NONE);
        }
        else
        {
            var handle = PlayDataManager.InventoryStatus.AddItem((uint)friend_data.m_present.equipment.equip_id,
                                                             1, ADD_ITEM_ATTR_BIT.NONE);
            if (handle != null)
            {
                if (!handle[0].IsNull)
                {
                    GDDInventoryStatus.EquipData equipData = PlayDataManager.InventoryStatus.GetEquipData(handle[0]);
                    if (equipData != null)
                    {
                        equipData.srv_id = friend_data.m_present.equipment.id;
                        equipData.item_lv = (byte)friend_data.m_present.equipment.plus;
                        equipData.producer_name = friend_data.m_present.equipment.brand;
                        equipData.producer_code = friend_data.m_present.equipment.player;
                        equipData.SetupSkill(friend_data.m_present.equipment.effects);
                        // Remaining BP is the next-level BP minus the BP already earned. A next
                        // value of 100 with 30 earned stores 70.
                        equipData.now_next_bp = (ushort)((int)equipData.GetNextBp() - friend_data.m_present.equipment.bp);
                    }
                }
            }
        }

        // Local play data is saved right after the inventory change.
        PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);

        // Values for the display. Equipment counts as one item, or zero when its id is 0, and only
        // equipment carries a plus value.
        uint item_id = 0;
        uint item_num = 0;
        int item_plus = 0;
        if (friend_data.m_present.item_type == ApiCommonData.ItemKind.Consumption)
        {
            item_id = (uint)friend_data.m_present.consume.item_cd;
            item_num = (uint)friend_data.m_present.consume.num;
        }
        else if (friend_data.m_present.item_type == ApiCommonData.ItemKind.Equipment)
        {
            item_id = (uint)friend_data.m_present.equipment.equip_id;
            item_num = item_id != 0 ? 1u : 0u;
            item_plus = friend_data.m_present.equipment.plus;
        }

        // The panel returns the point where the icon animation starts, and the icon flies from
        // there at 84 by 64.
        Vector3 item_pos = friend_panel.ReceivePresent(m_friend_list_parent);
        yield return m_coroutiner.StartChild(m_present_icon.StartAnime(
            item_pos,
            new Vector3(84f, 64f, 1f),
            (int)item_id));
        // The effect plays at the icon's default position with z set to 40, and GetItemEffect is
        // added to the icon sprite only if it is not already there.
        Vector3 effect_pos = m_present_icon.DefaultPos;
        effect_pos.z = 40f;
        item_icon_sprite = m_present_icon.GetComponentInChildren<UISprite>();
        if (item_icon_sprite)
        {
            item_effect = GameManager.AddComponentNoDuplication<GetItemEffect>(item_icon_sprite.gameObject);
            if (item_effect)
            {
                item_effect.Setup(item_id);
                yield return m_coroutiner.StartChild(item_effect.PlayIn(effect_pos, m_present_icon.transform));
            }
        }

        // The result and next-icon windows are loaded and instantiated, and each resource is
        // removed right after its instance is created.
        MenuResourceManager.LoadResource(MENU_NAME_RESULT_WINDOW, 0);
        while (!MenuResourceManager.IsLoadedResource(MENU_NAME_RESULT_WINDOW))
        {
            yield return null;
        }
        GameObject obj_win = MenuResourceManager.CreateGameObject(MENU_NAME_RESULT_WINDOW);
        MenuResourceManager.RemoveResource(MENU_NAME_RESULT_WINDOW);

        MenuResourceManager.LoadResource(MENU_NAME_NEXT_ICON, 0);
        while (!MenuResourceManager.IsLoadedResource(MENU_NAME_NEXT_ICON))
        {
            yield return null;
        }
        GameObject obj_nxt = MenuResourceManager.CreateGameObject(MENU_NAME_NEXT_ICON);
        MenuResourceManager.RemoveResource(MENU_NAME_NEXT_ICON);

        if (obj_win && obj_nxt)
        {
            SoundManager.Play(SND_TYP.SND_TYP_SE, SE_PRESENT, 1f, 0f, 0f);

            // The result window is moved 85 units up from its prefab position and re-parented
            // beside the present icon.
            Vector3 pos = obj_win.transform.localPosition;
            pos.y += 85f;
            obj_win.transform.parent = m_present_icon.transform.parent;
            obj_win.transform.localPosition = pos;
            obj_win.transform.localScale = Vector3.one;
            MenuResultWindow result_win = obj_win.GetComponent<MenuResultWindow>();
            MenuNextIcon next_icon = obj_nxt.GetComponent<MenuNextIcon>();
            GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(item_id);

            if (result_win && next_icon && item_info != null)
            {
                string text = GameDataManager.SearchSystemTextString("friend_receive_present");
                string text_item_info = string.Empty;
                // More than one item uses the "sys_item_num" format with the item name and count.
                // A single item shows its name with the plus value.
                if (item_num > 1)
                {
                    text_item_info = GameDataManager.SearchSystemTextString("sys_item_num");
                    text_item_info = string.Format(text_item_info, string.Empty, MenuUtil.GetMenuItemName(item_info, 0, false, 1), item_num);
                }
                else
                {
                    text_item_info = MenuUtil.GetMenuItemName(item_info, item_plus, false, 1);
                }
                text = string.Format(text, friend_data.m_info.name, text_item_info);
                yield return m_coroutiner.StartChild(result_win.Play(text, next_icon));
            }
        }

        // Only the next icon is destroyed here.
        Destroy(obj_nxt);

        // The bag animation object is positioned at x -6000 with its offset object at y 85, and it
        // uses the friend camera depth.
        MenuResourceManager.LoadResource(MENU_NAME_PRIZE_IN_BAG, 0);
        while (!MenuResourceManager.IsLoadedResource(MENU_NAME_PRIZE_IN_BAG))
        {
            yield return null;
        }
        GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_PRIZE_IN_BAG);
        MenuResourceManager.RemoveResource(MENU_NAME_PRIZE_IN_BAG);

        if (obj == null)
        {
            yield break;
        }

        PrizeInBag bag = obj.GetComponent<PrizeInBag>();
        if (bag && item_icon_sprite && item_effect)
        {
            bag.transform.localPosition = new Vector3(-6000f, 0, 0);
            bag.SetDepth(PrizeInBag.CameraDepth.Friend);
            bag.OfsObject.transform.localPosition = new Vector3(bag.OfsObject.transform.localPosition.x, 85f, 0);

            // The effect's end animation runs as a separate root sequence while the storing
            // animation is awaited, so the two play together.
            m_coroutiner.Start(item_effect.PlayEnd());
            yield return m_coroutiner.StartChild(bag.PlayStoringItemSprite(base.gameObject.transform.parent, item_icon_sprite, true));
        }

        // Waits until the bag object is destroyed. A destroyed Unity object compares equal to
        // null.
        while (bag != null)
        {
            yield return null;
        }

        //プレゼントを消す
        m_friend_data_list[data_idx].m_present = new ApiCommonData.FriendPresentInfo();

		// The present was cleared through the array element, so ReloadItemIcon and
		// UpdateHasNotReceive below see no present for this friend.
		m_face_icon_manager.SetUIAtlasShader("Unlit/Transparent Colored");
		IconManager.SetUIAtlasShader("Unlit/Transparent Colored");
        ReloadItemIcon();

        UpdateHasNotReceive();
		yield break;
    }

    /// <summary>
    /// Runs the message window.
    /// </summary>
    /// <returns>The message window.</returns>
    /// <param name="_text_id">_text_id.</param>
    /// <param name="_panel_id">_panel_id.</param>
    private IEnumerator RunMessageWindow(string _text_id, int _panel_idx, float _ofs_y, int _se_id)
    {
        // With a display position of 0 or more, {0} in the text becomes that friend's name.
        // Callers pass -1 for no name. AgreeApplication passes 0, so its text uses the name at
        // display position 0.
        string text = GameDataManager.SearchSystemTextString(_text_id);
        if (_panel_idx >= 0)
        {
            int data_idx = m_friend_data_idx_list[_panel_idx];
            text = string.Format(text, m_friend_data_list[data_idx].m_info.name);
        }
        // This method has no yield, so the text lookup happens at call time and the inner
        // enumerator is returned to run.
        return __RunMessageWindow(text, _panel_idx, _ofs_y, _se_id);
    }

    /// <summary>
    /// Runs the message window.
    /// </summary>
    /// <returns>The message window.</returns>
    /// <param name="_text">_text.</param>
    /// <param name="_panel_id">_panel_id.</param>
    private IEnumerator __RunMessageWindow(string _text, int _panel_idx, float _ofs_y, int _se_id)
    {
        // The window resource is loaded, instantiated and removed, and the sequence stops quietly
        // if either the object or its MenuMessageWindow is missing.
        MenuResourceManager.LoadResource(MENU_NAME_MESSAGE_WINDOW, 0);
        while (!MenuResourceManager.IsLoadedResource(MENU_NAME_MESSAGE_WINDOW))
        {
            yield return null;
        }

        GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_MESSAGE_WINDOW);
        MenuResourceManager.RemoveResource(MENU_NAME_MESSAGE_WINDOW);
        if (obj == null)
        {
            yield break;
        }

        MenuMessageWindow msg_win = obj.GetComponent<MenuMessageWindow>();
        if (msg_win == null)
        {
            yield break;
        }

        msg_win.WinText.text = _text;
        msg_win.IsUseBackDark = false;

        // _ofs_y is added to the window sprite's Y scale to make the window taller. The sound
        // plays only for an id above 0.
        msg_win.WinSpr.transform.localScale += Vector3.up * _ofs_y;
        if (_se_id > 0) { SoundManager.Play(SND_TYP.SND_TYP_SE, _se_id, 1.0f, 0.0f, 0.0f); }
        yield return m_coroutiner.StartChild(msg_win.ShowWindow(false));

        Destroy(obj);
    }

    /// <summary>
    /// Runs the message window.
    /// </summary>
    /// <returns>The message window.</returns>
    /// <param name="_text_type">_text_type.</param>
    /// <param name="_on_yes">_on_yes.</param>
    /// <param name="_result_dlg">_result_dlg.</param>
    private IEnumerator RunYesNoWindow(string _text_type, NetFunc _on_yes, System.Action<bool> _result_dlg)
    {
        // No panel and no extra height, so the confirmation text gets no name and the network call
        // gets an empty player id.
        return RunYesNoWindow(_text_type, -1, 0.0f, _on_yes, _result_dlg);
    }

    /// <summary>
    /// Runs the message window.
    /// </summary>
    /// <returns>The message window.</returns>
    /// <param name="_text_type">_text_type.</param>
    /// <param name="_panel_idx">_panel_idx.</param>
    /// <param name="_on_yes">_on_yes.</param>
    /// <param name="_result_dlg">_result_dlg.</param>
    private IEnumerator RunYesNoWindow(string _text_type, int _panel_idx, float _ofs_y, NetFunc _on_yes, System.Action<bool> _result_dlg)
    {
        // The text key is "friend_" + type + "_confirm". For example "agree_one" looks up
        // "friend_agree_one_confirm".
        GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_YESNO_WINDOW);
        if (obj == null)
        {
            yield break;
        }

        MenuYesNoWindow yn_win = obj.GetComponent<MenuYesNoWindow>();
        if (yn_win == null)
        {
            yield break;
        }

        string text = GameDataManager.SearchSystemTextString("friend_" + _text_type + "_confirm");
        if (_panel_idx >= 0)
        {
            int data_idx = m_friend_data_idx_list[_panel_idx];
            text = string.Format(text, m_friend_data_list[data_idx].m_info.name);
        }
        yn_win.ResetParam();
        yn_win.WinText.text = text;
        yn_win.IsUseBackDark = false;

        // The window grows by _ofs_y and both buttons move down by half of it. With 100 the
        // sprite's Y scale grows by 100 and the buttons move 50 down.
        Vector3 ofs_pos = Vector3.up * _ofs_y * 0.5f;
        Vector3 ofs_scl = Vector3.up * _ofs_y;

        yn_win.WinSpr.transform.localScale += ofs_scl;
        yn_win.Yes.transform.localPosition -= ofs_pos;
        yn_win.No.transform.localPosition -= ofs_pos;

        yield return m_coroutiner.StartChild(yn_win.ShowWindow());

        // On Yes, the network function runs with the friend's id, or an empty id without a panel,
        // and returns success plus the sound for the follow-up.
        if (yn_win.Result)
        {
			bool is_ok = false;
			int se_id = 0;
            if (_on_yes != null)
            {
                string player_id = String.Empty;
                if (_panel_idx >= 0)
                {
                    int data_idx = m_friend_data_idx_list[_panel_idx];
                    player_id = m_friend_data_list[data_idx].m_info.player_id;
                }
                yield return m_coroutiner.StartChild(_on_yes(player_id, (bool x, int y) => { is_ok = x; se_id = y; }));
            }
            // Only a successful network call shows the "friend_" + type + "_end" text, for example
            // "friend_block_one_end", with the returned sound.
            if (is_ok)
            {
				yield return m_coroutiner.StartChild(RunMessageWindow("friend_" + _text_type + "_end", _panel_idx, 0f, se_id));
            }
        }

        // The caller gets the Yes or No choice, not the network result.
        if (_result_dlg != null) { _result_dlg(yn_win.Result); }

        Destroy(obj);
    }

    /// <summary>
    /// Selects the next mode.
    /// </summary>
    /// <returns>The next mode.</returns>
    /// <param name="_text_type">_text_type.</param>
    /// <param name="_on_end">_on_end.</param>
    private IEnumerator SelectNextMode(string _text_type, bool _need_confirm, System.Action<int> _onend)
    {
        // The selection window is attached under this menu. Its start and end hooks play the
        // bottom-button and badge tweens forward and then in reverse around the window.
        MenuResourceManager.LoadResource(MENU_NAME_SELECT_WINDOW, 0);
        while (!MenuResourceManager.IsLoadedResource(MENU_NAME_SELECT_WINDOW))
        {
            yield return null;
        }

        GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_SELECT_WINDOW);
        MenuResourceManager.RemoveResource(MENU_NAME_SELECT_WINDOW);

        // Stays 0 when the window cannot be created, so the callback then receives 0, not -1.
        int sel = 0;
        if (obj != null)
        {
            obj.transform.parent = transform;
            MenuFriend_SelectWindow sel_win = obj.GetComponent<MenuFriend_SelectWindow>();
            if (sel_win != null)
            {
                bool is_end = false;
                sel_win.OnStartPre = () =>
                {
                    m_bottom_buttons_parent.Play(true);
                    m_bottom_buttons_parent.Reset();
                    m_agree_num_parent.Play(true);
                    m_agree_num_parent.Reset();
                };
                sel_win.OnEndPre = () =>
                {
                    m_bottom_buttons_parent.Play(false);
                    m_bottom_buttons_parent.Reset();
                    m_agree_num_parent.Play(false);
                    m_agree_num_parent.Reset();
                };
                sel_win.OnEndPst = (int _sel) =>
                {
                    is_end = true;
                    sel = _sel;
                };

				// One frame is skipped before Play, after the hooks are assigned and the window is
				// parented.
				yield return null;
                sel_win.Play(_text_type, _need_confirm);
                while (!is_end)
                {
                    yield return null;
                }
            }

            Destroy(obj);
        }

        // The callback is always invoked, with the selection or the default.
        if (_onend != null) { _onend(sel); }
    }

    /// <summary>
    /// Agrees the application.
    /// </summary>
    /// <returns>The application.</returns>
    /// <param name="_player_id">_player_id.</param>
    /// <param name="_net_result">_net_result.</param>
    private IEnumerator AgreeApplication(string _player_id, System.Action<bool, int> _net_result)
    {
        // Sends a be_friend request for one player and waits until NetTask finishes it. The task
        // is unregistered after its result is read.
        int task_id = NetTask.Regist(ActionApi.FriendStored_be_friend(
            new FriendStoredAction.RequestParam_be_friend()
            {
                player_id = _player_id,
            }), null, false, true, 0);
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }

        FriendStoredAction.ResponseParam_be_friend res = ActionApi.FriendStored_be_friendResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok)
        {
            // A full friend list on the server side gets its own text. Other errors show the
            // generic text, with the error code appended unless the code is default_erorr.
            if (res.error_code == NetErrorCode.ErrorCode.friend_max_player)
            {
                yield return m_coroutiner.StartChild(RunMessageWindow("friend_agree_one_error2", 0, 0f, SE_NEGATIVE));
            }
            else
            {
                string err_text = GnUtil.GetErroCodeSystemText(res.error_code);
                string err_code = (res.error_code != NetErrorCode.ErrorCode.default_erorr) ? NetErrorCode.GetErrorCodeText(res.error_code) : string.Empty;
                yield return m_coroutiner.StartChild(__RunMessageWindow(err_text + err_code, 0, 0f, SE_NEGATIVE));
            }
        }

        // Success pairs with the positive sound for the follow-up text, and failure with the
        // negative one.
        if (_net_result != null) { _net_result(res.is_ok, res.is_ok ? SE_POSITIVE : SE_NEGATIVE); }
    }

    /// <summary>
    /// Refuses the application.
    /// </summary>
    /// <returns>The application.</returns>
    /// <param name="_player_id">_player_id.</param>
    /// <param name="_net_result">_net_result.</param>
    private IEnumerator RefuseApplication(string _player_id, System.Action<bool, int> _net_result)
    {
        // A failed reject shows the retry message. The follow-up sound is the negative one even on
        // success.
        int task_id = NetTask.Regist(ActionApi.FriendStored_reject_friend(
            new FriendStoredAction.RequestParam_reject_friend()
            {
                player_id = _player_id,
            }));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }

        FriendStoredAction.ResponseParam_reject_friend res = ActionApi.FriendStored_reject_friendResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
        if (_net_result != null) { _net_result(res.is_ok, SE_NEGATIVE); }
    }

    /// <summary>
    /// Sends the application.
    /// </summary>
    /// <returns>The application.</returns>
    /// <param name="_player_id">_player_id.</param>
    /// <param name="_net_result">_net_result.</param>
    private IEnumerator SendApplication(string _player_id, System.Action<bool, int> _net_result)
    {
        int task_id = NetTask.Regist(ActionApi.FriendStored_want_to_be_friends(
            new FriendStoredAction.RequestParam_want_to_be_friends()
            {
                player_id = _player_id,
            }));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }

        FriendStoredAction.ResponseParam_want_to_be_friends res = ActionApi.FriendStored_want_to_be_friendsResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) {NetTask.ShowMessageEx(false, NetTask.MessType.Retry);}
        if (_net_result != null) { _net_result(res.is_ok, res.is_ok ? SE_POSITIVE : SE_NEGATIVE); }
    }

    /// <summary>
    /// Cancels the application.
    /// </summary>
    /// <returns>The application.</returns>
    /// <param name="_player_id">_player_id.</param>
    /// <param name="_net_result">_net_result.</param>
    private IEnumerator CancelApplication(string _player_id, System.Action<bool, int> _net_result)
    {
        // Cancelling a sent request sends the same reject_friend request as refusing a received
        // one.
        yield return m_coroutiner.StartChild(RefuseApplication(_player_id, _net_result));
    }

    /// <summary>
    /// Dissolves the friend.
    /// </summary>
    /// <returns>The friend.</returns>
    /// <param name="_player_id">_player_id.</param>
    /// <param name="_net_result">_net_result.</param>
    private IEnumerator DissolveFriend(string _player_id, System.Action<bool, int> _net_result)
    {
        // Dissolving a friendship also sends the reject_friend request.
        yield return m_coroutiner.StartChild(RefuseApplication(_player_id, _net_result));
    }

	/// <summary>
	/// Blocks the player.
	/// </summary>
	/// <returns>The player.</returns>
	/// <param name="_player_id">Player identifier.</param>
	/// <param name="_net_result">Net result.</param>
    private IEnumerator BlockPlayer(string _player_id, System.Action<bool, int> _net_result)
    {
        // Same pattern as RefuseApplication, with a block_player request.
        int task_id = NetTask.Regist(ActionApi.FriendStored_block_player(
            new FriendStoredAction.RequestParam_block_player()
            {
                player_id = _player_id,
            }));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }

        FriendStoredAction.ResponseParam_block_player res = ActionApi.FriendStored_block_playerResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
        if (_net_result != null) { _net_result(res.is_ok, SE_NEGATIVE); }
    }

	/// <summary>
	/// Unlocks the player.
	/// </summary>
	/// <returns>The player.</returns>
	/// <param name="_player_id">Player identifier.</param>
	/// <param name="_net_result">Net result.</param>
    private IEnumerator UnlockPlayer(string _player_id, System.Action<bool, int> _net_result)
    {
        // Same pattern, with an unblock_player request.
        int task_id = NetTask.Regist(ActionApi.FriendStored_unblock_player(
            new FriendStoredAction.RequestParam_unblock_player()
            {
                player_id = _player_id,
            }));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }

        FriendStoredAction.ResponseParam_unblock_player res = ActionApi.FriendStored_unblock_playerResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
        if (_net_result != null) { _net_result(res.is_ok, SE_NEGATIVE); }
    }

	/// <summary>
	/// Agrees the application all.
	/// </summary>
	/// <returns>The application all.</returns>
	/// <param name="_dummy">_dummy.</param>
	/// <param name="_net_result">_net_result.</param>
    private IEnumerator AgreeApplicationAll(string _dummy, System.Action<bool, int> _net_result)
    {
        // Agrees to at most as many requests as there are free friend slots. A cap of 50 with 48
        // friends and 5 requests agrees to 2. Entries are taken from the data array in server
        // order.
        int max = m_friend_max - m_friend_num;
        int num = Math.Min(m_friend_data_idx_list.Length, max);
		int success_num = 0;
		if (num > 0)
		{
	        ActionTask task = new ActionTask();
	        for (int idx = 0; idx < num; idx++)
	        {
	            FriendStoredAction.RequestParam_be_friend req =
					new FriendStoredAction.RequestParam_be_friend();
	            req.player_id = m_friend_data_list[idx].m_info.player_id;
	            // All requests go in one ActionTask, and each callback counts one success.
	            task.Add(ActionApi.FriendStored_be_friend(req), (ActionResult res, object prm) =>
	            {
	                if (res != null && res.responses.is_ok)
	                {
	                    ++success_num;
	                }
	            });
	        }
	        int task_id = NetTask.Regist(task, null, true);
	        while (!NetTask.IsDone(task_id))
	        {
	            yield return null;
	        }
	        NetTask.Unregist(task_id);
		}

		// The summary is shown here with the success count, because this sequence does not report
		// through _net_result.
		if (success_num == 0)
		{
			string text = GameDataManager.SearchSystemTextString("friend_agree_all_end_fail");
			yield return m_coroutiner.StartChild(__RunMessageWindow(text, -1, 0f, SE_NEGATIVE));
		}
		else
		{
			string text = GameDataManager.SearchSystemTextString("friend_agree_all_end");
			text = string.Format(text, success_num);
			yield return m_coroutiner.StartChild(__RunMessageWindow(text, -1, 0f, SE_POSITIVE));
        }
    }

	/// <summary>
	/// Sends the application all.
	/// </summary>
	/// <returns>The application all.</returns>
	/// <param name="_dummy">_dummy.</param>
	/// <param name="_net_result">_net_result.</param>
    private IEnumerator SendApplicationAll(string _dummy, System.Action<bool, int> _net_result)
    {
        // Sends at most as many requests as there is free request room. A cap of 100 with 97 sent
        // and 10 listed sends 3.
        int max = m_apply_max - m_apply_num;
        int num = Math.Min(m_friend_data_idx_list.Length, max);
		int success_num = 0;
		if (num > 0)
		{
	        ActionTask task = new ActionTask();

	        for (int idx = 0; idx < num; idx++)
	        {
	            FriendStoredAction.RequestParam_want_to_be_friends req =
					new FriendStoredAction.RequestParam_want_to_be_friends();
	            req.player_id = m_friend_data_list[idx].m_info.player_id;
	            task.Add(ActionApi.FriendStored_want_to_be_friends(req), (ActionResult res, object prm) =>
	            {
	                if (res != null && res.responses.is_ok)
	                {
	                    ++success_num;
	                }
	            });
	        }
	        int task_id = NetTask.Regist(task, null, true);
	        while (!NetTask.IsDone(task_id))
	        {
	            yield return null;
	        }
	        NetTask.Unregist(task_id);
		}

		if (success_num == 0)
		{
			string text = GameDataManager.SearchSystemTextString("friend_apply_all_end_fail");
			yield return m_coroutiner.StartChild(__RunMessageWindow(text, -1, 0f, SE_NEGATIVE));
		}
		else
		{
			string text = GameDataManager.SearchSystemTextString("friend_apply_all_end");
			text = string.Format(text, success_num);
			yield return m_coroutiner.StartChild(__RunMessageWindow(text, -1, 0f, SE_POSITIVE));
        }
    }

	/// <summary>
	/// Cancels the application all.
	/// </summary>
	/// <returns>The application all.</returns>
	/// <param name="_dummy">_dummy.</param>
	/// <param name="_net_result">_net_result.</param>
    private IEnumerator CancelApplicationAll(string _dummy, System.Action<bool, int> _net_result)
    {
        // Cancels every listed request in one batch, with no cap.
        int num =  m_friend_data_idx_list.Length;
		int success_num = 0;
        ActionTask task = new ActionTask();
        for (int idx = 0; idx < num; idx++)
        {
            FriendStoredAction.RequestParam_reject_friend req =
				new FriendStoredAction.RequestParam_reject_friend();
            req.player_id = m_friend_data_list[idx].m_info.player_id;
            task.Add(ActionApi.FriendStored_reject_friend(req), (ActionResult res, object prm) =>
            {
                if (res != null && res.responses.is_ok)
                {
                    ++success_num;
                }
            });
        }
        int task_id = NetTask.Regist(task, null, true);
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        NetTask.Unregist(task_id);

		if (success_num == 0)
		{
			string text = GameDataManager.SearchSystemTextString("friend_cancel_all_end_fail");
			yield return m_coroutiner.StartChild(__RunMessageWindow(text, -1, 0f, SE_NEGATIVE));
		}
		else
		{
			string text = GameDataManager.SearchSystemTextString("friend_cancel_all_end");
			text = string.Format(text, success_num);
			yield return m_coroutiner.StartChild(__RunMessageWindow(text, -1, 0f, SE_POSITIVE));
        }
    }

    /// <summary>
    /// Receives the applied number.
    /// </summary>
    /// <returns>The applied number.</returns>
    /// <param name="_on_end">_on_end.</param>
    private IEnumerator ReceiveAppliedNum(System.Action<int> _on_end)
    {
        // Counts received requests. A failed call gives 0, and the count is also stored in
        // FriendStatus.HasNewFriendApplyNum.
        int num = 0;
        FriendStoredAction.RequestParam_get_friend_requests req =
			new FriendStoredAction.RequestParam_get_friend_requests();
        int task_id = NetTask.Regist(ActionApi.FriendStored_get_friend_requests(req));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        FriendStoredAction.ResponseParam_get_friend_requests res = ActionApi.FriendStored_get_friend_requestsResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
        if (res.is_ok && res.friend_info != null) { num = res.friend_info.Length; }

        PlayDataManager.FriendStatus.HasNewFriendApplyNum = (uint)num;
        if (_on_end != null) { _on_end(num); }
    }

    /// <summary>
    /// Receives the apply number.
    /// </summary>
    /// <returns>The apply number.</returns>
    /// <param name="_on_end">_on_end.</param>
    private IEnumerator ReceiveApplyNum(System.Action<int> _on_end)
    {
        // Counts sent requests. A failed call gives 0.
        int num = 0;
        FriendStoredAction.RequestParam_get_my_friend_requests req =
			new FriendStoredAction.RequestParam_get_my_friend_requests();
        int task_id = NetTask.Regist(ActionApi.FriendStored_get_my_friend_requests(req));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        FriendStoredAction.ResponseParam_get_my_friend_requests res = ActionApi.FriendStored_get_my_friend_requestsResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
        if (res.is_ok && res.friend_info != null) { num = res.friend_info.Length; }

        if (_on_end != null) { _on_end(num); }
    }
    
    /// <summary>
    /// Updates the friend number.
    /// </summary>
    /// <returns>The friend number.</returns>
	private IEnumerator UpdateFriendNum()
	{
		// The count is zeroed first, so a failed call leaves 0. A successful call also updates the
		// friend-count achievement.
		m_friend_num = 0;
        FriendStoredAction.RequestParam_get_friends req =
			new FriendStoredAction.RequestParam_get_friends();
        int task_id = NetTask.Regist(ActionApi.FriendStored_get_friends(req));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        FriendStoredAction.ResponseParam_get_friends res = ActionApi.FriendStored_get_friendsResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) {NetTask.ShowMessageEx(false, NetTask.MessType.Retry);}
        if (res.is_ok && res.friend_info != null)
        {
			m_friend_num = res.friend_info.Length;
			PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.FRIEND_POINT, (int)m_friend_num);
        }
	}

	/// <summary>
	/// Updates the block number.
	/// </summary>
	/// <returns>The block number.</returns>
    private IEnumerator UpdateBlockNum()
	{
		// The count is zeroed first, so a failed call leaves 0.
		m_block_num = 0;
        FriendStoredAction.RequestParam_get_blocking req =
			new FriendStoredAction.RequestParam_get_blocking();
        int task_id = NetTask.Regist(ActionApi.FriendStored_get_blocking(req));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        FriendStoredAction.ResponseParam_get_blocking res = ActionApi.FriendStored_get_blockingResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
        if (res.is_ok && res.friend_info != null) { m_block_num = res.friend_info.Length; }
	}

    /// <summary>
    /// Receives the friend data list.
    /// </summary>
    /// <returns>The friend data list.</returns>
    /// <param name="_mode">_mode.</param>
    private IEnumerator ReceiveFriendDataList(Mode _mode)
    {
        ApiCommonData.FriendInfo[] player_list = null;
        ApiCommonData.FriendPresentInfo[] present_list = null;
        bool is_ok = false;

        switch (_mode)
        {
        // Dissolve and Block pick players from the current friends, so they fetch the same list as
        // Friend and refresh the friend count.
        case Mode.Dissolve: //フレンド解消
        case Mode.Block: //ブロック
        case Mode.Friend:   //現在のフレンドリスト取得
            {
                FriendStoredAction.RequestParam_get_friends req =
					new FriendStoredAction.RequestParam_get_friends();
                int task_id = NetTask.Regist(ActionApi.FriendStored_get_friends(req));
                while (!NetTask.IsDone(task_id))
                {
                    yield return null;
                }
                FriendStoredAction.ResponseParam_get_friends res = ActionApi.FriendStored_get_friendsResponse(NetTask.GetResult(task_id));
                NetTask.Unregist(task_id);

                is_ok = res.is_ok;
                if (res.is_ok)
                {
                    player_list = res.friend_info;
                    present_list = res.present_info_list;

					m_friend_num = (res.friend_info != null) ? res.friend_info.Length : 0;
					PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.FRIEND_POINT, (int)m_friend_num);
                }
            }
            break;
        case Mode.Agree:    //申請を受けたフレンドリスト取得.
            {
                FriendStoredAction.RequestParam_get_friend_requests req =
					new FriendStoredAction.RequestParam_get_friend_requests();
                int task_id = NetTask.Regist(ActionApi.FriendStored_get_friend_requests(req));
                while (!NetTask.IsDone(task_id))
                {
                    yield return null;
                }
                FriendStoredAction.ResponseParam_get_friend_requests res = ActionApi.FriendStored_get_friend_requestsResponse(NetTask.GetResult(task_id));
                NetTask.Unregist(task_id);

                is_ok = res.is_ok;
                if (res.is_ok)
                {
                    // A long list is cut to the first m_applied_max entries. With a cap of 100,
                    // 120 requests keep the first 100.
                    if ((res.friend_info != null) && (res.friend_info.Length > m_applied_max))
                    {
						player_list = new ApiCommonData.FriendInfo[m_applied_max];
                        Array.Copy(res.friend_info, player_list, m_applied_max);
                    }
                    else
                    {
                        player_list = res.friend_info;
                    }
                }
            }
            break;
        case Mode.Apply: //フレンド申請リスト取得.
            {
                FriendStoredAction.RequestParam_encounter_list req =
					new FriendStoredAction.RequestParam_encounter_list();
                // Keeps only encountered players who are not already friends. The first pass
                // counts them to size the array and the second fills it. With none, player_list
                // stays null.
                int task_id = NetTask.Regist(ActionApi.FriendStored_encounter_list());
                while (!NetTask.IsDone(task_id))
                {
                    yield return null;
                }
                FriendStoredAction.ResponseParam_encounter_list res = ActionApi.FriendStored_encounter_listResponse(NetTask.GetResult(task_id));
                NetTask.Unregist(task_id);

                is_ok = res.is_ok;
                if (res.is_ok)
                {
					int not_friend_num = 0;
                    foreach (FriendStoredAction.ResponseParam_encounter_list.EncounterInfo enc_info in res.encounter_info)
                    {
                        if (!enc_info.is_friend)
                        {
                            ++not_friend_num;
                        }
                    }
                    if (not_friend_num > 0)
                    {
						player_list = new ApiCommonData.FriendInfo[not_friend_num];
                        int cnt = 0;
                        foreach (FriendStoredAction.ResponseParam_encounter_list.EncounterInfo enc_info in res.encounter_info)
                        {
                            if (!enc_info.is_friend)
                            {
                                player_list[cnt++] = enc_info.friend_info;
                            }
                        }
                    }
                }
            }
            break;
        case Mode.Cancel://申請中リストの取得.
            {
                FriendStoredAction.RequestParam_get_my_friend_requests req =
                    new FriendStoredAction.RequestParam_get_my_friend_requests();
                int task_id = NetTask.Regist(ActionApi.FriendStored_get_my_friend_requests(req));
                while (!NetTask.IsDone(task_id))
                {
                    yield return null;
                }
                FriendStoredAction.ResponseParam_get_my_friend_requests res = ActionApi.FriendStored_get_my_friend_requestsResponse(NetTask.GetResult(task_id));
                NetTask.Unregist(task_id);

                is_ok = res.is_ok;
                if (res.is_ok)
                {
					player_list = res.friend_info;
                }
            }
            break;
        case Mode.Unlock://ブロックリスト取得.
            {
                FriendStoredAction.RequestParam_get_blocking req =
                    new FriendStoredAction.RequestParam_get_blocking();
                int task_id = NetTask.Regist(ActionApi.FriendStored_get_blocking(req));
                while (!NetTask.IsDone(task_id))
                {
                    yield return null;
                }
                FriendStoredAction.ResponseParam_get_blocking res = ActionApi.FriendStored_get_blockingResponse(NetTask.GetResult(task_id));
                NetTask.Unregist(task_id);

                is_ok = res.is_ok;
                if (res.is_ok)
                {
					player_list = res.friend_info;
					// The block count is refreshed from the same response.
					m_block_num = (res.friend_info != null) ? res.friend_info.Length : 0;
                }
            }
            break;
        }

        if (!is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
        // With no list, whether the call failed or the list was empty, all arrays and panels are
        // cleared. In Friend mode the present flag is refreshed, but only when the call itself
        // succeeded.
        if (player_list == null)
        {
            m_friend_data_num = 0;
            m_friend_data_list = null;
			m_friend_panel_list = null;
            m_friend_data_idx_list = null;
			ResetFriendPanel();
			if (_mode == Mode.Friend)
			{
				if (is_ok) //通信成功している場合だけ処理する.
				{
					UpdateHasNotReceive();
				}
			}
            yield break;
        }

        // The three arrays are rebuilt at the list's length, and the index list starts as the
        // identity, 0..n-1.
        m_friend_data_num = player_list.Length;
        m_friend_data_list = new FriendInfoSet[m_friend_data_num];
        m_friend_panel_list = new MenuFriend_FriendPanel[m_friend_data_num];
        m_friend_data_idx_list = new int[m_friend_data_num];
        for (int idx = 0; idx < m_friend_data_num; ++idx)
        {
            m_friend_data_idx_list[idx] = idx;
            m_friend_data_list[idx].m_info = player_list[idx];
        }

		// フレンド以外は会話数の取得はしない
		if (_mode != Mode.Friend) { yield break; }

        //------------------------------
        // 会話数オブジェクト.
        if (present_list != null)
        {
            // Presents are read in parallel with the friend list, so present i belongs to friend
            // i. They are read only when the server sent a present list.
            for (int idx = 0; idx < m_friend_data_num; ++idx)
            {
                m_friend_data_list[idx].m_present = present_list[idx];
            }
        }
        UpdateHasNotReceive();

        // One chat-count request per friend, dated from that friend's last read chat, all sent in
        // one batch. The callback's state argument carries the boxed data index so each count
        // reaches the right entry.
        if (m_friend_data_num > 0)
        {
            ActionTask task = new ActionTask();
            for (int idx = 0; idx < m_friend_data_num; ++idx)
            {
                string player_id = m_friend_data_list[idx].m_info.player_id;
                FriendExtraStoredAction.RequestParam_get_current_chat_count req =
					new FriendExtraStoredAction.RequestParam_get_current_chat_count();
                req.player_id = player_id;
                req.date = PlayDataManager.PlayerData.GetChatLastDate(player_id);
                task.Add(ActionApi.FriendExtraStored_get_current_chat_count(req), (ActionResult _res, object _idx) =>
                {
                    if (_res != null && _res.responses != null && _res.responses.is_ok)
                    {
                        FriendExtraStoredAction.ResponseParam_get_current_chat_count res = _res.responses as FriendExtraStoredAction.ResponseParam_get_current_chat_count;
                        m_friend_data_list[(int)_idx].m_talk_num = res.comment_count;
                    }
                },idx);
            }
            int task_id = NetTask.Regist(task);
            while (!NetTask.IsDone(task_id))
            {
                yield return null;
            }
            NetTask.Unregist(task_id);
        }
    }

    /// <summary>
    /// 検索.
    /// </summary>
    /// <returns>The player.</returns>
    /// <param name="_code">検索コード</param>
    private IEnumerator SearchPlayer(string _code)
    {
        // Any non-digit empties the result without a network call. An empty code passes this
        // check.
        char[] code_ary = _code.ToCharArray();
        bool is_valid = true;
        foreach (char chr in code_ary)
        {
            if (!char.IsNumber(chr))
            {
                is_valid = false;
                break;
            }
        }
        if (!is_valid)
        {
            m_friend_data_num = 0;
            m_friend_panel_list = null;
			ResetFriendPanel();
            yield break;
        }

        FriendStoredAction.RequestParam_search_by_friend_code req =
				new FriendStoredAction.RequestParam_search_by_friend_code();
        req.friend_code = _code;
        int task_id = NetTask.Regist(ActionApi.FriendStored_search_by_friend_code(req));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        FriendStoredAction.ResponseParam_search_by_friend_code res = ActionApi.FriendStored_search_by_friend_codeResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }

        // A found player must have a level above 0. Otherwise the result counts as not found.
        if (res.is_ok && res.friend_info.level > 0)
        {
            m_friend_data_num = 1;
            m_friend_data_list = new FriendInfoSet[1];
            m_friend_data_list[0].m_info = res.friend_info;
            // The new index list defaults to {0}, which is the identity for the single result.
            m_friend_data_idx_list = new int[1];
        }
        else
        {
            m_friend_data_num = 0;
            m_friend_panel_list = null;
			ResetFriendPanel();
        }
	}

	/// <summary>
	/// フレンドシップ取得.
	/// </summary>
	/// <returns>The friend ship.</returns>
	/// <param name="_player_id">_player_id.</param>
    private IEnumerator GetFriendShip(string _player_id, System.Action<ApiCommonData.FriendshipInfo> _on_end)
    {
        // The callback runs even when the call fails, with whatever friendship_info the response
        // holds.
        FriendStoredAction.RequestParam_get_friendship req =
		new FriendStoredAction.RequestParam_get_friendship();
        req.player_id = _player_id;
        int task_id = NetTask.Regist(ActionApi.FriendStored_get_friendship(req));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        FriendStoredAction.ResponseParam_get_friendship res = ActionApi.FriendStored_get_friendshipResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
        if (_on_end != null) { _on_end(res.friendship_info); }
	}

    /// <summary>
    /// Receives the chara status.
    /// </summary>
    /// <returns>The chara status.</returns>
    /// <param name="_player_id">_player_id.</param>
    /// <param name="_on_end">_on_end.</param>
    private IEnumerator ReceiveCharaStatus(string _player_id, System.Action<GDDCharaStatus, bool> _on_end)
    {
        // Requests the data types needed to build a full status: content, job, equipment including
        // vehicles, items, bar message, gender and avatar.
        GetDataAction.RequestParam_get_player_data req_prm = new GetDataAction.RequestParam_get_player_data();
        GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType[] type_list =
        {
            GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.content,
            GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.battle_job,
            GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.equipment,		// 乗り物も含む
            GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.common_item,
            GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.bar_message,
            GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.gender,
            GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.avatar_information,
        };
        req_prm.player_id = _player_id;
        req_prm.game_data_type_list = type_list;

        int task_id = NetTask.Regist(ActionApi.GetData_get_player_data(req_prm));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        GetDataAction.ResponseParam_get_player_data res = ActionApi.GetData_get_player_dataResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (res.is_ok)
        {
            GDDCharaStatus ret_status = new GDDCharaStatus();
			bool is_bar_status = false;

            // 装備情報から装備品の実データを取得する
            ApiCommonData.EquipmentInfo equip_info = res.game_data.equipment[(int)res.game_data.content.job - 1];
			// The equipment set is chosen by the 1-based job value, so job 3 reads equipment[2].
			// Each slot with a non-empty id is replaced by the matching item from the player's
			// pouch.
			if ((equip_info.equip_list != null) && (equip_info.equip_list.Length > 0))
			{
				int equip_type_num = equip_info.equip_list.Length;
				for (int idx = 0; idx < equip_type_num; ++idx)
				{
					if (equip_info.equip_list[idx].id != String.Empty)
					{
						equip_info.equip_list[idx] = SearchEquip(equip_info.equip_list[idx].id, ref res.game_data.common_item);
					}
				}
			}

            // The status is built from the fetched data, and the callback runs only when the
            // request succeeded, with is_bar_status passed as false.
            ret_status.SetByNetInfo(_player_id, res.game_data.content, equip_info, res.game_data.gender,
                res.game_data.avatar_info, ref res.game_data.job_status, ref res, (int)res.game_data.vehicle, res.game_data.bar_message, true);

			if (_on_end != null) { _on_end(ret_status, is_bar_status); }
        }
    }

	/// <summary>
	/// 装備入手.
	/// </summary>
	/// <returns>The equip.</returns>
	/// <param name="_srv_id">_srv_id.</param>
	/// <param name="_item_info">_item_info.</param>
	private ApiCommonData.EquipItem SearchEquip(string _srv_id, ref GameDataStoredAction.ResponseParam_get_gamedata_by_name.CommonItemInfo _item_info)
	{
		// Finds the pouch item with this server id. With no match, a default EquipItem is
		// returned.
		ApiCommonData.EquipItem ret = new ApiCommonData.EquipItem();
        if ((_item_info.pouch.equip != null) && (_item_info.pouch.equip.Length > 0))
		{
            foreach (ApiCommonData.ItemEquip eq in _item_info.pouch.equip)
			{
				if (eq.id == _srv_id)
				{
					ret.equip_cd = eq.equip_id;
					ret.plus = eq.plus;
					ret.effects = eq.effects;
					ret.player = eq.player;
					break;
				}
			}
		}
		return ret;
	}

    /// <summary>
    /// Sends the present.
    /// </summary>
    /// <returns>The present.</returns>
    /// <param name="_player_id">_player_id.</param>
    /// <param name="_item_kind">_item_kind.</param>
    /// <param name="_consume">_consume.</param>
    /// <param name="_equip">_equip.</param>
    /// <param name="_on_end">_on_end.</param>
    public static IEnumerator SendPresent(string _player_id, ApiCommonData.ItemKind _item_kind,
										  ApiCommonData.ItemConsume _consume,
										  ApiCommonData.ItemEquip _equip,
                                          System.Action<bool> _on_end)
    {
        // Sends a present and, on success, updates and flushes the present achievement. The
        // callback receives the server result.
        FriendExtraStoredAction.RequestParam_send_present req =
				new FriendExtraStoredAction.RequestParam_send_present();
        req.player_id = _player_id;
        req.item_kind = _item_kind;
        req.consume = _consume;
        req.equip = _equip;
        int task_id = NetTask.Regist(ActionApi.FriendExtraStored_send_present(req));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        FriendExtraStoredAction.ResponseParam_send_present res =
				ActionApi.FriendExtraStored_send_presentResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
        if (res.is_ok)
        {
			PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.FRIEND_EXPERIENCE);
			PlayDataManager.AchieveStatus.Flush();
        }
        if (_on_end != null) { _on_end(res.is_ok); }
    }

    /// <summary>
    /// Receives the present.
    /// </summary>
    /// <returns>The present.</returns>
    /// <param name="_player_id">_player_id.</param>
    /// <param name="_on_end">_on_end.</param>
    private IEnumerator ReceivePresent(string _player_id, System.Action<bool> _on_end)
    {
        // Claims the present from this player. A failure shows the retry message before the
        // callback gets the result.
        FriendExtraStoredAction.RequestParam_receive_present req =
			new FriendExtraStoredAction.RequestParam_receive_present();
        req.player_id = _player_id;
        int task_id = NetTask.Regist(ActionApi.FriendExtraStored_receive_present(req));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        FriendExtraStoredAction.ResponseParam_receive_present res = ActionApi.FriendExtraStored_receive_presentResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

        if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
        if (_on_end != null) { _on_end(res.is_ok); }
    }

    /// <summary>
    /// Updates the has not receive.
    /// </summary>
    private void UpdateHasNotReceive()
    {
        // The flag is cleared first and set when any entry holds a present with a non-zero item
        // id.
        PlayDataManager.FriendStatus.HasNotReceive = false;
        for (int i = 0; i < m_friend_data_num; ++i)
        {
            FriendInfoSet info = m_friend_data_list[i];
            uint item_id = 0;
            if (info.m_present.item_type == ApiCommonData.ItemKind.Consumption)
            {
                item_id = (uint)info.m_present.consume.item_cd;
            }
            else if (info.m_present.item_type == ApiCommonData.ItemKind.Equipment)
            {
                item_id = (uint)info.m_present.equipment.equip_id;
            }

            if (item_id != 0)
            {
                PlayDataManager.FriendStatus.HasNotReceive = true;
            }
        }
    }

	/// <summary>
	/// すれ違い登録.
	/// </summary>
	/// <returns>The encounter list.</returns>
	/// <param name="_player_id">_player_id.</param>
	public static IEnumerator RegistEncounterList(string _player_id, System.Action<bool> _on_end)
	{
        // Registers one encounter with the given player and reports the server result.
        FriendStoredAction.RequestParam_encount_to_other req =
			new FriendStoredAction.RequestParam_encount_to_other();
        req.player_id = _player_id;
        int task_id = NetTask.Regist(ActionApi.FriendStored_encount_to_other(req));
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        FriendStoredAction.ResponseParam_encount_to_other res = ActionApi.FriendStored_encount_to_otherResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);

		if (!res.is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
		if (_on_end != null) { _on_end(res.is_ok); }
	}

	/// <summary>
	/// すれ違い登録.
	/// </summary>
	/// <returns>The encounter list.</returns>
	/// <param name="_player_id_list">_player_id_list.</param>
	public static IEnumerator RegistEncounterList(string[] _player_id_list, System.Action<bool> _on_end)
	{
        // Sends all encounter registrations in one batch. The result is the AND of every response,
        // so one failure reports false, and an empty list reports true.
        ActionTask task = new ActionTask();
		bool is_ok = true;

		int num = _player_id_list.Length;
        for (int idx = 0; idx < num; idx++)
        {
            FriendStoredAction.RequestParam_encount_to_other req =
				new FriendStoredAction.RequestParam_encount_to_other();
            req.player_id = _player_id_list[idx];
            task.Add(ActionApi.FriendStored_encount_to_other(req), (ActionResult res, object prm) =>
            {
				is_ok &= res.responses.is_ok;
			});
		}
        int task_id = NetTask.Regist(task);
        while (!NetTask.IsDone(task_id))
        {
            yield return null;
        }
        NetTask.Unregist(task_id);

		if (!is_ok) { NetTask.ShowMessageEx(false, NetTask.MessType.Retry); }
		if (_on_end != null) { _on_end(is_ok); }
	}

    /// <summary>
    /// Regists the bar message.
    /// </summary>
    /// <returns>The bar message.</returns>
    /// <param name="_edit_menu">Edit menu.</param>
    private IEnumerator RegistBarMessage(MenuMessageEdit _edit_menu)
    {
        // Sends the edited bar message and sets IsEditError when the server rejects it, which the
        // edit menu reads after running this sequence.
        BarStoredAction.RequestParam_update_message req
            = new BarStoredAction.RequestParam_update_message();
        req.message = _edit_menu.EditText;
        int task_id = NetTask.Regist(ActionApi.BarStored_update_message(req));
        while (!NetTask.IsDone(task_id)) {
            yield return null;
        }

        BarStoredAction.ResponseParam_receive_rewards responce
            = ActionApi.BarStored_receive_rewardsResponse(NetTask.GetResult(task_id));
        _edit_menu.IsEditError = !responce.is_ok;
        NetTask.Unregist(task_id);
    }

    /// <summary>
    /// Checks the bar message text word.
    /// </summary>
    /// <param name="_edit_menu">Edit menu.</param>
    private bool CheckBarMessageTextWord(MenuMessageEdit _edit_menu)
    {
        // The result of GameManager.CheckInputText decides whether the edit menu accepts the text.
        if (!GameManager.CheckInputText(_edit_menu.EditText, -1,
            GameDataManager.SystemText.SearchTextString("bar_msg_none"), null, null, null)) {
            return false;
        }
        return true;
    }

	/// <summary>
	/// プレイヤーIDからパーティのインデックスを取得する.
	/// </summary>
	/// <returns>The party index.</returns>
	/// <param name="_player_id">_player_id.</param>
    public static int GetPartyIdx(string _player_id)
	{
		// Scans the first PartyNum party slots for the player id and returns the first match. A
		// player who is not found gets 0, the same as slot 0.
		int idx = 0;
		GDDCharaStatus[] ary = PlayDataManager.PlayerData.PartyStatus;
		for (int i = 0, num = PlayDataManager.PlayerData.PartyNum; i < num; ++i)
		{
			if (ary[i].PlayerID == _player_id)
			{
				idx = i;
				break;
			}
		}
		return idx;
	}

    /// <summary>
    /// Checks the apply error.
    /// </summary>
    /// <returns></returns>
    private string CheckApplyError()
    {
        // Checks in order: no friend room, no room for sent requests, then friends plus pending
        // requests reaching the friend cap. A cap of 50 with 45 friends and 5 pending gives
        // error3, and with 4 pending it returns an empty string.
        if (m_friend_num >= m_friend_max)
        {
            return "friend_apply_one_error1";
        }

        if (m_apply_num >= m_apply_max) 
        {
            return "friend_apply_one_error2";
        }

        if (m_friend_num + m_apply_num >= m_friend_max)
        {
            return "friend_apply_one_error3";
        }

		return string.Empty;
    }

	#endregion
}
