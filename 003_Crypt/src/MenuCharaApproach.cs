/*
 * Shows a menu for looking at another character: its name, job, level, title, a talk balloon and a
 * 3D model. From there the player can open its status, hire it into the party, send a friend
 * request or cancel, and can step through a list of characters with side arrows. All timed work
 * runs through one Coroutiner that Update advances once per frame, so fades, resource loads and
 * network polling move forward only while this component is enabled. SetCharaInfoList starts
 * ChangeCharaCoroutine, which fills the widgets and builds the model through _SetCharaInfo. Open
 * fades the menu in, and Close fades it out and then runs OnClose, which tears down the windows,
 * promotes a hired model through SetMainChara and raises OnEnd. A character whose ranking rank is
 * zero or more switches the menu into ranking mode, which moves the buttons and loads a ranking
 * header and background.
 */
using UnityEngine;
using System;
using System.Collections;


public class MenuCharaApproach : MonoBehaviour
{
    /// <summary>
    /// LoadResource loads these five menu resources together and RemoveResource releases them
    /// together; the rank header is loaded and released on its own inside LoadRankHeaderMenu.
    /// </summary>
    private const string MENU_RES_MAIN_MENU_CHARA = "MainMenuChara";
    private const string MENU_RES_PARTY_CHECK_WIN = "MainMenuMyCharaStatusPartyCheck";
    private const string MENU_RES_COMMON_TALK_WIN = "CommonTalkWindow";
    private const string MENU_RES_TOUCH_WAIT_WIN = "TouchWaitWindow";
    private const string MENU_RES_YES_NO_WIN = "YesNoWindow";
    private const string MENU_RES_RANK_HEADER = "Menu_RankListHeader";
    /// <summary>
    /// Requested once in Start; SetupSpecialTitle polls until it is loaded before creating the
    /// effect.
    /// </summary>
    private const string RES_EFF_SPECIAL_TITLE = "eo000300";
    /// <summary>
    /// CreateApproachChara passes this name, and DeleteApproachChara finds the object to destroy by
    /// this name through GameObject.Find, so it matches any scene object with this name.
    /// </summary>
    private const string APPROACH_CHARA_NAME = "ApproachChara";
    /// <summary>
    /// Seconds used by every fade and slide tween in this class.
    /// </summary>
    private const float SHOW_HIDE_DURATION = 0.2f;

    [SerializeField]
    private Transform m_MineLvSet;
    [SerializeField]
    private UISprite m_MineLvIcon;
    [SerializeField]
    private UILabel m_MineLvLabel;
    [SerializeField]
    private UIFont m_font;
    [SerializeField]
    private MenuSideArrow m_arrow;
    [SerializeField]
    private GameObject m_menu_root;
    [SerializeField]
    private UIPanel m_menu_panel;
    [SerializeField]
    private UIPanel m_button_panel;
    [SerializeField]
    private GameObject m_friend_button;
    [SerializeField]
    private GameObject m_normal_bg_root;
    [SerializeField]
    private GameObject m_rank_bg_root;
    /// <summary>
    /// LoadRankBgTexture puts the same texture on every entry.
    /// </summary>
    [SerializeField]
    private UITexture[] m_rank_bg_array;
    [SerializeField]
    private UIPanel m_black_bg_panel;
    /// <summary>
    /// SetCameraDepth measures its depth shift from this camera, and the MainMenuChara camera is
    /// always placed one step above it.
    /// </summary>
    [SerializeField]
    private Camera m_camera_base;

    /// <summary>
    /// Character now on screen; most properties below dereference it, so they need a ChangeChara to
    /// have completed first.
    /// </summary>
    private CharaInfo m_chara_info;
    private CharaInfo[] m_chara_info_list;
    /// <summary>
    /// Index into m_chara_info_list; ChangeCharaAdd wraps it and OnEnd reports it.
    /// </summary>
    private int m_chara_cur_idx;
    /// <summary>
    /// Filled in Awake with every camera under the parent, inactive ones included, and shifted
    /// together by SetCameraDepth.
    /// </summary>
    private Camera[] m_camera_list;
    private MainMenuChara m_main_menu_chara;
    private MenuCommonTalkWindow m_talk_window;
    private MenuMyCharaStatusPartyCheckWindow m_check_window;
    private MenuYesNoWindow m_yn_win;
    private MenuTouchWaitWindow m_touch_wait_win;
    private MenuRankingHeader m_ranking_header;
    /// <summary>
    /// False while LoadResource or LoadResourceIfNot is waiting on a load; ChangeCharaCoroutine
    /// waits for it to be true.
    /// </summary>
    private bool m_resource_loaded;
    /// <summary>
    /// Raised by SetCharaInfoList before the change coroutine begins, so callers see setup in
    /// progress at once; ChangeCharaCoroutine clears it after the model finishes loading.
    /// </summary>
    private bool m_is_chara_setup_now;
    private bool m_is_rank_menu_setup_now;
    /// <summary>
    /// Set by _SetupRankingMenu; OpenStatus uses it to choose the ranking status menu. No method in
    /// this class sets it back to false.
    /// </summary>
    private bool m_is_ranking_mode;
    /// <summary>
    /// Created once by SetupSpecialTitle and then only toggled active or inactive.
    /// </summary>
    private GameObject m_special_effect;

    /// <summary>
    /// Raised from OnClose with the close result and the index of the character shown at that
    /// moment.
    /// </summary>
    public Action<MenuMyChara.Result, int> OnEnd;
    /// <summary>
    /// Raised when the motion reload started by SetMainChara finishes.
    /// </summary>
    public Action OnAddedCharaMotionLoaded;

    /// <summary>
    /// Hidden position of the button panel, 15 units below its resting position at zero;
    /// HideBottomButton slides to the same value.
    /// </summary>
    private readonly Vector3 BUTTON_PANEL_OFFSET = new Vector3(0f, -15f, 0f);
    /// <summary>
    /// Default talk balloon position; CalcTalkWindowPos may only move it lower, never higher.
    /// </summary>
    private readonly Vector3 TALK_WIN_POS = new Vector3(320f, -286f, 0f);
    private readonly Color32 NORMAL_TITLE_COLOR = new Color32(28, 28, 28, 255);
    private readonly Color32 SPECIAL_TITLE_COLOR = new Color32(0, 54, 255, 255);

    [SerializeField]
    private CharaInfoObjects m_chara_info_objects = new CharaInfoObjects();
    [SerializeField]
    private BottomButtonRoot m_button_roots = new BottomButtonRoot();

    /// <summary>
    /// Party slot of a just-hired character, or -1 for none; OnAddPartyMember sets it and
    /// SetMainChara consumes it and resets it.
    /// </summary>
    private int m_added_target = -1;
    private Coroutiner m_coroutine = new Coroutiner();
    /// <summary>
    /// Zero means the MainMenuChara prefab keeps its own position.
    /// </summary>
    private Vector3 m_main_menu_chara_pos = Vector3.zero;

    /// <summary>
    /// These read through m_chara_info and throw if no character has been set yet.
    /// </summary>
    public GDDCharaStatus CharaStatus { get { return m_chara_info.m_chara_status; } }
    public EditChara CharaModel { get { return m_chara_info.m_edit_chara; } }
    public UILabel LabelCharaName { get { return m_chara_info_objects.m_chara_name; } }
    public UILabel LabelJobName { get { return m_chara_info_objects.m_job_name; } }
    public UILabel LabelJobLv { get { return m_chara_info_objects.m_job_lv; } }
    public UILabel LabelMessage { get { return m_chara_info_objects.m_message; } }
    public UISprite SpriteJobIcon { get { return m_chara_info_objects.m_job_icon; } }
    public UISprite SpriteTitleIcon { get { return m_chara_info_objects.m_title_icon; } }
    public UISprite SpriteTitleIconSpecial { get { return m_chara_info_objects.m_title_icon_spcial; } }
    public UILabel LabelTitleText { get { return m_chara_info_objects.m_title_text; } }
    public GameObject NullTitleEffect { get { return m_chara_info_objects.m_title_effect_null; } }

    /// <summary>
    /// True from Open until OnClose finishes.
    /// </summary>
    public bool IsBusy { get; private set; }
    public bool IsCharaSetupNow { get { return m_is_chara_setup_now; } }
    public bool IsRankMenuSetupNow { get { return m_is_rank_menu_setup_now; } }
    /// <summary>
    /// Arrows are offered only when at least two characters are listed.
    /// </summary>
    public bool IsArrowEnable { get { return m_chara_info_list == null ? false : m_chara_info_list.Length >= 2; } }
    /// <summary>
    /// Assigning moves every camera in m_camera_list by the same amount; see SetCameraDepth.
    /// </summary>
    public float CameraDepth { set { SetCameraDepth(value); } }
    public Vector3 MenuCharaPos { set { m_main_menu_chara_pos = value; } }
    public Vector3 MinLvPos { set { m_MineLvSet.localPosition = value; } }

    private void Awake()
    {
        // Requires a parent transform; the true argument includes inactive cameras.
        m_camera_list = transform.parent.GetComponentsInChildren<Camera>(true);
        m_arrow.IsEnableScroll = false;
    }

    private void Start()
    {
        // Resources load in the background; ChangeCharaCoroutine and the window creators depend on
        // them being ready.
        m_coroutine.Start(LoadResource());
        EffectManager.LoadResourceRequest(RES_EFF_SPECIAL_TITLE, EffectManager.GROUP_ID.NONE, null);
    }

    private void OnDestroy()
    {
        RemoveResource();
    }

    /// <summary>
    /// Re-shows the cached model and restarts its motion, but only when the model has a clip with
    /// the stored motion name; the weapon attachment is switched first to match battle or
    /// non-battle posing.
    /// </summary>
    private void OnEnable()
    {
        if (m_chara_info != null && m_chara_info.m_edit_chara != null)
        {
            m_chara_info.m_edit_chara.gameObject.SetActive(true);
            if (m_chara_info.m_edit_chara.animation != null && m_chara_info.m_edit_chara.animation[m_chara_info.m_motion_name] != null)
            {
                CharaManager.ChangeWeaponAttach(m_chara_info.m_edit_chara, m_chara_info.m_is_battle_motion);
                m_chara_info.m_edit_chara.animation.Play(m_chara_info.m_motion_name);
            }
        }
    }

    private void OnDisable()
    {
        // Hides the model together with the menu; OnEnable shows it again.
        if (m_chara_info != null && m_chara_info.m_edit_chara != null)
        {
            m_chara_info.m_edit_chara.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        m_coroutine.MoveNext();
    }

    /// <summary>
    /// Button and arrow handlers each forward to one public action.
    /// </summary>
    private void OnClickStatusButton(GameObject _obj)
    {
        OpenStatus();
    }

    private void OnClickAddButton(GameObject _obj)
    {
        OpenCheckWindow();
    }

    private void OnClickFriendButton(GameObject _obj)
    {
        OpenFriendRequestConfirm();
    }

    private void OnClickCancelButton(GameObject _obj)
    {
        Close(MenuMyChara.Result.Default, false);
    }

    /// <summary>
    /// The arrows step one character back or forward, wrapping at the ends.
    /// </summary>
    private void OnArrowLClick()
    {
        ChangeCharaAdd(-1);
    }

    private void OnArrowRClick()
    {
        ChangeCharaAdd(1);
    }

    /// <summary>
    /// SetMainChara runs before DeleteApproachChara because it renames a hired model, so the name
    /// lookup no longer finds it and it survives as the party member, while an unhired model is
    /// destroyed.
    /// </summary>
    private void OnClose(MenuMyChara.Result _result)
    {
        Reset();
        m_menu_root.SetActive(false);
        SetMainChara();
        DeleteApproachChara();
        DeleteMainMenuChara();
        IsBusy = false;
        if (OnEnd != null)
        {
            // The index is read after teardown but still names the character shown when the menu
            // closed.
            OnEnd(_result, m_chara_cur_idx);
        }
    }

    /// <summary>
    /// Reset hides this panel again, so it stays visible only until the next Open or close.
    /// </summary>
    public void ShowBlackBG()
    {
        m_black_bg_panel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears any pending hire, refreshes the player's own job badge, and puts the panels into
    /// their hidden state so Show's tweens start from transparent and offset.
    /// </summary>
    public void Open()
    {
        m_added_target = -1;
        UpdateMineLv();
        Reset();
        IsBusy = true;
        m_coroutine.Start(Show());
    }

    public void Close(MenuMyChara.Result _result, bool _no_anime = false)
    {
        // Without the fade, OnClose runs in the same call.
        if (_no_anime)
        {
            OnClose(_result);
        }
        else
        {
            m_coroutine.Start(Hide(_result));
        }
    }

    public void Resume()
    {
        m_coroutine.Start(ResumeCoroutine());
    }

    public void Pause()
    {
        m_coroutine.Start(PauseCoroutine());
    }

    /// <summary>
    /// Puts both panels at alpha 0 and the button panel at its lowered offset, the starting point
    /// the show tweens expect.
    /// </summary>
    public void Reset()
    {
        m_button_panel.transform.localPosition = BUTTON_PANEL_OFFSET;
        m_button_panel.alpha = 0f;
        m_menu_panel.alpha = 0f;
        if (m_black_bg_panel.gameObject.activeSelf)
        {
            m_black_bg_panel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pauses this menu by fading out and hiding its root, then runs the status menu; its callbacks
    /// store the chosen result and the hire check outcome into locals that onEnd reads when the
    /// status menu ends.
    /// </summary>
    public void OpenStatus()
    {
        Pause();
        AddEnableType enable_type = GetEnableType();
        string message = GetResultMessage(CharaStatus, enable_type);
        int se = GetResultSE(enable_type);
        MenuMyChara.Result result = MenuMyChara.Result.Default;
        bool add_is_ok = false;

        MenuMyChara.MenuParam param = new MenuMyChara.MenuParam();
        param.m_chara_status = CharaStatus;
        param.m_money = m_chara_info.m_money;
        param.m_yes_se = se;
        param.m_check_message = message;
        param.m_my_chara_end = (MenuMyChara.Result _result) =>
        {
            result = _result;
        };
        param.m_checkwin_prefinish = (bool _is_ok) =>
        {
            add_is_ok = _is_ok;
        };

        Action onEnd = () =>
        {
            // A hire chosen while the type is not Enable, for example MoneyShortage, is turned
            // into Default and closes without animation.
            if (result == MenuMyChara.Result.PartyIn)
            {
                if (enable_type != AddEnableType.Enable)
                {
                    result = MenuMyChara.Result.Default;
                    Close(result, true);
                }
                else
                {
                    // Both callbacks have run by now, so add_is_ok holds the status menu's check
                    // outcome.
                    OnAddPartyMember(add_is_ok, (bool _is_ok) =>
                    {
                        if (_is_ok)
                        {
                            Close(result, true);
                        }
                        else
                        {
                            // A failed add shows the retry message and closes as Default, so OnEnd
                            // never reports PartyIn for a failed hire.
                            NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
                            result = MenuMyChara.Result.Default;
                            Close(result, true);
                        }
                    });
                }
            }
            else
            {
                // Any result other than PartyIn returns to this menu.
                Resume();
            }
        };
        MenuBug.RunMainMenu(transform.root, m_is_ranking_mode ? MenuBug.Menu.RankingCharaStatus : MenuBug.Menu.MyCharaStatus, onEnd, new object[] { param });
    }

    /// <summary>
    /// The result is set to PartyIn in advance only when hiring is allowed; the check window's
    /// finish callback then decides whether to add, close or return.
    /// </summary>
    public void OpenCheckWindow()
    {
        AddEnableType enable_type = GetEnableType();
        string message = GetResultMessage(CharaStatus, enable_type);
        int se = GetResultSE(enable_type);
        MenuMyChara.Result result = MenuMyChara.Result.Default;
        if (enable_type == AddEnableType.Enable)
        {
            result = MenuMyChara.Result.PartyIn;
        }
        // Buttons and arrows go away while the window is up and come back if it is cancelled.
        m_coroutine.Start(HideBottomButton(null));
        m_coroutine.Start(HideSideArrow());

        bool add_is_ok = false;
        Action<bool> onPreFinish = (bool x) =>
        {
            add_is_ok = x;
        };
        // True with PartyIn adds the member; true in any other case closes with a fade as Default;
        // false restores the buttons and arrows.
        Action<bool> onFinish = (bool x) =>
        {
            if (x)
            {
                if (result == MenuMyChara.Result.PartyIn)
                {
                    OnAddPartyMember(add_is_ok, (bool _is_ok) =>
                    {
                        if (_is_ok)
                        {
                            Close(result, true);
                        }
                        else
                        {
                            NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
                            result = MenuMyChara.Result.Default;
                            Close(result, true);
                        }
                    });
                }
                else
                {
                    Close(result, false);
                }
            }
            else
            {
                m_coroutine.Start(ShowSideArrow());
                m_coroutine.Start(ShowBottomButton(null));
            }
        };

        // Any earlier check window is destroyed first, so only one exists.
        CreateCheckWindow();
        m_check_window.SEYes = se;
        m_check_window.TouchWaitMessage = message;
        // The cost of hiring beside the player's current money.
        m_check_window.LabelUseNum.text = m_chara_info.m_money.ToString();
        m_check_window.LabelHaveNum.text = PlayDataManager.PlayerData.Money.ToString();
        m_check_window.OnFinish = onFinish;
        m_check_window.OnPreFinish = onPreFinish;
        m_check_window.CharaStatus = m_chara_info.m_chara_status;
        m_check_window.HireMoney = m_chara_info.m_money;
        m_check_window.AddEnable = enable_type;
        m_check_window.PlayShow();
    }

    public void OpenFriendRequestConfirm()
    {
        m_coroutine.Start(_OpenFriendRequestConfirm());
    }

    /// <summary>
    /// Asks for confirmation, then on yes queries the friendship state, sends a request only when
    /// no relation blocks it, and shows one result message; the arrows, buttons and UI control are
    /// restored on both paths.
    /// </summary>
    public IEnumerator _OpenFriendRequestConfirm()
    {
        m_coroutine.Start(HideSideArrow());
        m_coroutine.Start(HideBottomButton(null));

        bool is_send = false;
        CreateYesNoWindow();
        m_yn_win.WinText.text = string.Format(GameDataManager.SystemText.SearchTextString("bar_friend_single_confirm"), CharaStatus.Name);
        m_yn_win.IsAutoDelete = true;
        m_yn_win.ClickEvent = (bool b) =>
        {
            is_send = b;
        };
        // Waits until the dialog closes; ClickEvent has stored the answer in is_send by then.
        yield return m_coroutine.StartChild(m_yn_win.ShowWindow(), null);

        if (is_send)
        {
            // UI input stays off across both network calls and the result window.
            GameManager.DisableUIControl();

            // Registers the query, polls each frame until done, reads the response and then
            // unregisters the task.
            int task_id = NetTask.Regist(Net.ActionApi.FriendStored_get_friendship(new Net.FriendStoredAction.RequestParam_get_friendship() { player_id = CharaStatus.PlayerID }), null, false, false, 0u);
            while (!NetTask.IsDone(task_id))
            {
                yield return null;
            }
            Net.FriendStoredAction.ResponseParam_get_friendship res = Net.ActionApi.FriendStored_get_friendshipResponse(NetTask.GetResult(task_id));
            NetTask.Unregist(task_id);

            // Only the None and Other states set this to true.
            bool request_enable = false;
            // This is the default text. It remains the text when the response is missing.
            string res_text = GameDataManager.SystemText.SearchTextString("sys_network_error");
            if (res != null)
            {
                switch (res.friendship_info.status_cd)
                {
                    case Net.ApiCommonData.FriendshipInfo.FriendState.Friend:
                        res_text = GameDataManager.SystemText.SearchTextString("friend_search_already_friend");
                        break;
                    case Net.ApiCommonData.FriendshipInfo.FriendState.ReqestRequester:
                    case Net.ApiCommonData.FriendshipInfo.FriendState.ReqestAccepter:
                        string apply_id;
                        // When "ReqestRequester", the requester is checked; otherwise the accepter is.
                        // If that id is the local player, the message says the local player
                        // already applied. If not, it says the other side did.
                        if (res.friendship_info.status_cd == Net.ApiCommonData.FriendshipInfo.FriendState.ReqestRequester)
                        {
                            apply_id = res.friendship_info.requester_id;
                        }
                        else
                        {
                            apply_id = res.friendship_info.accepter_id;
                        }
                        if (apply_id == PlayDataManager.PlayerData.PlayerStatus.PlayerID)
                        {
                            res_text = GameDataManager.SystemText.SearchTextString("friend_search_already_applying");
                        }
                        else
                        {
                            res_text = GameDataManager.SystemText.SearchTextString("friend_search_already_applied");
                        }
                        break;
                    // Blocked states leave request_enable false, so the message shown is the
                    // default text set above.
                    case Net.ApiCommonData.FriendshipInfo.FriendState.BlockRequester:
                    case Net.ApiCommonData.FriendshipInfo.FriendState.BlockAccepter:
                    case Net.ApiCommonData.FriendshipInfo.FriendState.BlockMutual:
                        break;
                    case Net.ApiCommonData.FriendshipInfo.FriendState.None:
                    case Net.ApiCommonData.FriendshipInfo.FriendState.Other:
                        request_enable = true;
                        break;
                }
            }

            if (request_enable)
            {
                // Same polling pattern as the query; if the response is null, res_text keeps its
                // previous value.
                task_id = NetTask.Regist(Net.ActionApi.FriendStored_want_to_be_friends(new Net.FriendStoredAction.RequestParam_want_to_be_friends() { player_id = CharaStatus.PlayerID }), null, false, true, 0u);
                while (!NetTask.IsDone(task_id))
                {
                    yield return null;
                }
                Net.FriendStoredAction.ResponseParam_want_to_be_friends result = Net.ActionApi.FriendStored_want_to_be_friendsResponse(NetTask.GetResult(task_id));
                if (result != null && result.is_ok)
                {
                    // Success text is formatted with the character's name.
                    res_text = string.Format(GameDataManager.SystemText.SearchTextString("bar_friend_single_result"), CharaStatus.Name);
                }
                else if (result != null)
                {
                    // A response that is not ok shows the text mapped from its error code.
                    res_text = GnUtil.GetErroCodeSystemText(result.error_code);
                }
                NetTask.Unregist(task_id);
            }

            // The result message waits for a touch before the menu comes back.
            CreateTouchWaitWindow();
            m_touch_wait_win.WinText.text = res_text;
            m_touch_wait_win.IsAutoDelete = true;
            yield return m_coroutine.StartChild(m_touch_wait_win.Show(), null);
        }

        m_coroutine.Start(ShowSideArrow());
        m_coroutine.Start(ShowBottomButton(null));
        GameManager.EnableUIControl();
    }

    /// <summary>
    /// Replaces any existing instance, attaches it under the menu root and puts its camera one step
    /// above m_camera_base.
    /// </summary>
    private void CreateMainMenuChara(GDDCharaStatus _status, EditChara _edit_chara)
    {
        if (m_main_menu_chara)
        {
            DeleteMainMenuChara();
        }
        GameObject obj = MenuResourceManager.CreateGameObject(MENU_RES_MAIN_MENU_CHARA);
        m_main_menu_chara = obj.GetComponentInChildren<MainMenuChara>();
        m_main_menu_chara.MenuMode = MainMenuChara.Mode.Approach;
        m_main_menu_chara.CharaStatus = _status;
        m_main_menu_chara.CreateChara = _edit_chara;
        m_main_menu_chara.CameraDepth = m_camera_base.depth + 1f;
        obj.transform.parent = m_menu_root.transform;
        // Only a non-zero position set through MenuCharaPos overrides the prefab's own placement.
        if (m_main_menu_chara_pos != Vector3.zero)
        {
            obj.transform.localPosition = m_main_menu_chara_pos;
            m_main_menu_chara.CharaPos = m_main_menu_chara_pos;
        }
    }

    private void DeleteMainMenuChara()
    {
        if (m_main_menu_chara)
        {
            // Destroys the parent of the component, taken as the instantiated prefab root; the
            // component must sit on a direct child of that root, because otherwise its parent is
            // m_menu_root.
            Destroy(m_main_menu_chara.transform.parent.gameObject);
        }
    }

    /// <summary>
    /// Any earlier window is destroyed first; the new one is parented beside the menu panel at a
    /// fixed offset.
    /// </summary>
    private void CreateCheckWindow()
    {
        if (m_check_window)
        {
            Destroy(m_check_window.transform.gameObject);
        }
        GameObject obj = MenuResourceManager.CreateGameObject(MENU_RES_PARTY_CHECK_WIN);
        m_check_window = obj.GetComponentInChildren<MenuMyCharaStatusPartyCheckWindow>();
        Common.Utility.ResetTransform(obj.transform, m_menu_panel.transform.parent);
        obj.transform.localPosition = new Vector3(37f, -736f);
    }

    /// <summary>
    /// The yes/no and touch-wait windows hang under this object's parent rather than the menu
    /// panel, each with a fixed root and inner offset.
    /// </summary>
    private void CreateYesNoWindow()
    {
        if (m_yn_win)
        {
            Destroy(m_yn_win.transform.gameObject);
        }
        m_yn_win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>(MENU_RES_YES_NO_WIN);
        Common.Utility.ResetTransform(m_yn_win.transform, transform.parent);
        m_yn_win.transform.localPosition = new Vector3(1000f, 0f);
        m_yn_win.Window.transform.localPosition = new Vector3(320f, -820f);
    }

    private void CreateTouchWaitWindow()
    {
        if (m_touch_wait_win)
        {
            Destroy(m_touch_wait_win.transform.gameObject);
        }
        m_touch_wait_win = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>(MENU_RES_TOUCH_WAIT_WIN);
        Common.Utility.ResetTransform(m_touch_wait_win.transform, transform.parent);
        m_touch_wait_win.transform.localPosition = new Vector3(1000f, 0f);
        m_touch_wait_win.Win.transform.localPosition = new Vector3(320f, -870f);
    }

    /// <summary>
    /// The balloon is a child of the menu panel, so it fades with that panel; its height comes from
    /// CalcTalkWindowPos.
    /// </summary>
    private void CreateCommonTalkWindow(string _text)
    {
        if (m_talk_window)
        {
            Destroy(m_talk_window.transform.gameObject);
        }
        GameObject obj = MenuResourceManager.CreateGameObject(MENU_RES_COMMON_TALK_WIN);
        m_talk_window = obj.GetComponentInChildren<MenuCommonTalkWindow>();
        Common.Utility.ResetTransform(obj.transform, m_menu_panel.transform);
        obj.transform.localPosition = CalcTalkWindowPos();
        m_talk_window.Setup(MenuCommonTalkWindow.WindowType.Normal, MenuCommonTalkWindow.Direct.Bottom, _text, m_font, true, MenuCommonTalkNPC.Type.Normal);
    }

    /// <summary>
    /// Removes any earlier approach model by name, then starts a new one built from the current
    /// CharaStatus; _onLoad runs when loading ends.
    /// </summary>
    private EditChara CreateApproachChara(Action _onLoad)
    {
        DeleteApproachChara();
        return CharaMakeUtility.CreateChara(APPROACH_CHARA_NAME, CharaMakeParam.CreateByCharaStatus(CharaStatus, -1), _onLoad, CharaMakeUtility.LoadMode.CharaMake);
    }

    private void DeleteApproachChara()
    {
        GameObject obj = GameObject.Find(APPROACH_CHARA_NAME);
        if (obj)
        {
            Destroy(obj);
        }
    }

    /// <summary>
    /// A null list is ignored and leaves every field as it was.
    /// </summary>
    public void SetCharaInfoList(CharaInfo[] _chara_info_list, int _first_idx = 0)
    {
        if (_chara_info_list == null)
        {
            return;
        }
        m_is_chara_setup_now = true;
        m_chara_info_list = _chara_info_list;
        ChangeChara(_first_idx);
        m_arrow.gameObject.SetActive(IsArrowEnable);
    }

    /// <summary>
    /// Wraps one character in a one-element list, which also hides the arrows.
    /// </summary>
    public void SetCharaInfo(CharaInfo _chara_info)
    {
        CharaInfo[] list = new CharaInfo[] { _chara_info };
        SetCharaInfoList(list, 0);
    }

    /// <summary>
    /// Fills the labels, balloon and title from the info, then reuses its cached model or starts
    /// loading one; m_loading is set here and cleared in the load callback, and
    /// ChangeCharaCoroutine waits on it.
    /// </summary>
    private void _SetCharaInfo(CharaInfo _chara_info)
    {
        if (_chara_info == null)
        {
            return;
        }
        m_chara_info = _chara_info;
        LabelCharaName.text = CharaStatus.Name;
        LabelJobLv.text = CharaStatus.CurJobLv.ToString();
        LabelJobName.text = GetJobName(CharaStatus.CurJobID);
        SpriteJobIcon.spriteName = GetJobSpriteName(CharaStatus.CurJobID);
        CreateCommonTalkWindow(m_chara_info.m_message);
        SetTitleName(CharaStatus.GetTitleID());

        // A model built once stays in the CharaInfo, so returning to that character with the
        // arrows reuses it.
        if (m_chara_info.m_edit_chara == null)
        {
            m_chara_info.m_loading = true;
            m_chara_info.m_edit_chara = CreateApproachChara(() =>
            {
                m_chara_info.m_loading = false;
                // The motion plays only if the model exists, a motion name is set and the
                // animation holds a clip of that name.
                if (m_chara_info.m_edit_chara != null &&
                    !string.IsNullOrEmpty(m_chara_info.m_motion_name) &&
                    m_chara_info.m_edit_chara.animation != null &&
                    m_chara_info.m_edit_chara.animation[m_chara_info.m_motion_name] != null)
                {
                    m_chara_info.m_edit_chara.animation.Play(m_chara_info.m_motion_name);
                    CharaManager.ChangeWeaponAttach(m_chara_info.m_edit_chara, m_chara_info.m_is_battle_motion);
                }
            });
        }
        // Receives the model even while it is still loading.
        CreateMainMenuChara(CharaStatus, m_chara_info.m_edit_chara);
        // Friend requests are offered only for PLAYER_NPC characters.
        m_friend_button.SetActive(CharaStatus.PartyCharaType == GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER_NPC);

        // A rank of -1, the CharaInfo default, means no ranking layout.
        if (_chara_info.m_ranking_rank >= 0)
        {
            _SetupRankingMenu(_chara_info.m_ranking_rank, _chara_info.m_ranking_pts, CharaStatus.Name, _chara_info.m_ranking_cap_tex);
        }
    }

    private void ChangeChara(int _idx)
    {
        m_coroutine.Start(ChangeCharaCoroutine(_idx));
    }

    /// <summary>
    /// Wraps the index into the list. For example, with three characters, index 0 plus -1 gives -1
    /// and wraps to 2, and index 2 plus 1 gives 3 and wraps to 0.
    /// </summary>
    private void ChangeCharaAdd(int _add)
    {
        int idx = m_chara_cur_idx + _add;
        while (idx < 0)
        {
            idx += m_chara_info_list.Length;
        }
        while (idx >= m_chara_info_list.Length)
        {
            idx -= m_chara_info_list.Length;
        }
        ChangeChara(idx);
    }

    /// <summary>
    /// Moves each collected camera by the difference from m_camera_base. For example, with the base
    /// at 10 and a new value of 15, every camera gains 5, and the MainMenuChara camera is then put
    /// one step above the base.
    /// </summary>
    private void SetCameraDepth(float _value)
    {
        MonoBehaviour.print("SetCameraDepth :" + _value.ToString());
        float diff = _value - m_camera_base.depth;
        foreach (Camera cam in m_camera_list)
        {
            cam.depth += diff;
        }
        if (m_main_menu_chara != null)
        {
            m_main_menu_chara.CameraDepth = m_camera_base.depth + 1f;
        }
    }

    /// <summary>
    /// Shows the local player's own job icon and level, not the viewed character's.
    /// </summary>
    private void UpdateMineLv()
    {
        m_MineLvIcon.spriteName = MenuUtil.GetJobSpriteName(PlayDataManager.PlayerData.PlayerStatus.CurJobID);
        m_MineLvLabel.text = PlayDataManager.PlayerData.PlayerStatus.CurJobLv.ToString();
    }

    /// <summary>
    /// Moves the status and cancel buttons into a ranking layout, hides the hire and friend buttons
    /// and the player's own level, and starts loading the header and background; the setup flag
    /// clears when that load finishes.
    /// </summary>
    private void _SetupRankingMenu(int _rank, long _rank_pts, string _name, CharaCapture _cap_tex)
    {
        m_is_rank_menu_setup_now = true;
        m_button_roots.status_root.transform.localPosition = new Vector3(198f, -752f);
        m_button_roots.cancel_root.transform.localPosition = new Vector3(198f, -868f);
        m_button_roots.add_friend_root.SetActive(false);
        m_button_roots.add_party_root.SetActive(false);
        m_MineLvSet.gameObject.SetActive(false);
        m_coroutine.Start(LoadRankingMenu(_rank, _rank_pts, _name, _cap_tex, () =>
        {
            m_is_rank_menu_setup_now = false;
        }));
        m_is_ranking_mode = true;
    }

    /// <summary>
    /// The added member is taken to be last in the party; for example, a party that now holds 3
    /// gives slot 2. The result is then passed through unchanged.
    /// </summary>
    private void OnAddPartyMember(bool _is_ok, Action<bool> _onEnd)
    {
        if (_is_ok)
        {
            m_added_target = PlayDataManager.PlayerData.PartyNum - 1;
        }
        if (_onEnd != null)
        {
            _onEnd(_is_ok);
        }
    }

    /// <summary>
    /// Does nothing unless a hire was recorded; otherwise registers the model as the main character
    /// in that slot and reloads its weapon motion.
    /// </summary>
    private void SetMainChara()
    {
        if (m_added_target < 0)
        {
            return;
        }
        CharaManager.SetMainChara((uint)m_added_target, CharaModel);

        uint mot_id = CharaManager.GetWeaponMotId(CharaModel.wepCategory) + 1u;
        string mot_path = CharaManager.GetCharaMotPath(CharaModel.skeletonType, mot_id);
        // Strips the folder and extension from the motion path; for example, a path ending in
        // "Mot/m01.anim" gives "m01". The file name must contain a dot, because otherwise
        // LastIndexOf returns -1 and Substring throws.
        string file_name = mot_path.LastIndexOf('/') > 0 ? mot_path.Substring(mot_path.LastIndexOf('/') + 1) : mot_path;
        string mot_name = file_name.Substring(0, file_name.LastIndexOf('.'));
        CharaManager.DeleteCharaMotion(CharaModel, mot_name);
        // When the motion has loaded, the model is hidden and re-centred, listeners are told, and
        // the CharaInfo drops its reference so this menu no longer treats the model as its own.
        CharaManager.LoadCharaMotion(CharaModel, CharaModel.wepCategory, false, (GameObject x, bool y) =>
        {
            CharaModel.gameObject.SetActive(false);
            CharaModel.transform.localPosition = Vector3.zero;
            if (OnAddedCharaMotionLoaded != null)
            {
                OnAddedCharaMotionLoaded();
            }
            m_chara_info.m_edit_chara = null;
        });

        // The model is parked far off screen with a neutral rotation and scale while its capture
        // is taken.
        CharaModel.transform.localPosition = new Vector3(100000f, 100000f);
        CharaModel.transform.localRotation = Quaternion.identity;
        CharaModel.transform.localScale = Vector3.one;
        // The slot is formatted with two digits, so slot 2 gives "MainChara02".
        CharaModel.name = "MainChara" + m_added_target.ToString("00");
        CharaManager.CaptureMainChara(true, (uint)m_added_target, null);
        m_added_target = -1;
    }

    private AddEnableType GetEnableType()
    {
        return GetEnableTypeS(m_chara_info.m_money, m_chara_info.m_chara_status.CurJobLv, m_chara_info.m_chara_status.PlayerID);
    }

    /// <summary>
    /// Party membership is checked before money, so a character already in the party gives
    /// AlreadyExist even when money is short. Only three outcomes can come back: AlreadyExist,
    /// MoneyShortage and Enable.
    /// </summary>
    public static AddEnableType GetEnableTypeS(int _money, int _level, string _player_id = null)
    {
        if (PlayDataManager.PlayerData.IsExistPartyMember(_player_id))
        {
            return AddEnableType.AlreadyExist;
        }
        if (PlayDataManager.PlayerData.Money < _money)
        {
            return AddEnableType.MoneyShortage;
        }
        return AddEnableType.Enable;
    }

    private string GetResultMessage(GDDCharaStatus _status, AddEnableType _type)
    {
        return GetResultMessageS(_status, _type);
    }

    /// <summary>
    /// The enum's integer value selects the message variant, and only the Enable text is formatted
    /// with the character's name.
    /// </summary>
    public static string GetResultMessageS(GDDCharaStatus _status, AddEnableType _type)
    {
        string text = GameDataManager.SystemText.SearchTextString("approach_result", (int)_type);
        if (_type == AddEnableType.Enable)
        {
            text = string.Format(text, _status.Name);
        }
        return text;
    }

    private int GetResultSE(AddEnableType _type)
    {
        return GetResultSES(_type);
    }

    public static int GetResultSES(AddEnableType _type)
    {
        // Enable gets its own sound id and every other type gets the shared error sound.
        return _type == AddEnableType.Enable ? 16071 : MenuUtil.SOUND_ID_ERROR;
    }

    private string GetJobName(GameDataCommon.JOB _job)
    {
        // The job's enum value is padded to two digits; for example, a value of 3 looks up
        // "job_03".
        string key = "job_" + ((int)_job).ToString("00");
        string name = GameDataManager.SystemText.SearchTextString(key);
        return name;
    }

    /// <summary>
    /// Only the four listed jobs have icons; any other job returns an empty sprite name.
    /// </summary>
    private string GetJobSpriteName(GameDataCommon.JOB _job)
    {
        string sprite_name = string.Empty;
        switch (_job)
        {
            case GameDataCommon.JOB.Warrior:
                sprite_name = "job01_warrior";
                break;
            case GameDataCommon.JOB.Magician:
                sprite_name = "job02_magician";
                break;
            case GameDataCommon.JOB.Thief:
                sprite_name = "job03_thief";
                break;
            case GameDataCommon.JOB.Minstrel:
                sprite_name = "job04_minstrel";
                break;
        }
        return sprite_name;
    }

    /// <summary>
    /// Projects the top of the model's head to screen space, converts it to UI units and keeps the
    /// balloon no higher than TALK_WIN_POS. With no menu character or no model, the default is
    /// used.
    /// </summary>
    private Vector3 CalcTalkWindowPos()
    {
        Vector3 pos = TALK_WIN_POS;
        if (m_main_menu_chara == null)
        {
            return pos;
        }
        if (m_chara_info.m_edit_chara == null)
        {
            return pos;
        }
        EditChara chara = m_chara_info.m_edit_chara;
        Camera cam = m_main_menu_chara.MainCamera;
        Vector3 head_pos = chara.transform.localPosition;
        head_pos.y += chara.charaHeight;
        Vector3 screen_pos = cam.WorldToScreenPoint(head_pos);
        float screen_height = Screen.height;
        // For example, if Screen.height is 1920 and ScreenSize.y is 960, scale is 2 and a head at
        // screen y 1400 becomes 700; flipping gives -(960 - 700) = -260, plus 10 gives -250, and
        // Mathf.Min with -286 keeps -286.
        float scale = screen_height / Common.UI.ScreenSize.y;
        screen_pos /= scale;
        screen_pos.y = -(Common.UI.ScreenSize.y - screen_pos.y);
        screen_pos.y += 10f;
        pos.y = Mathf.Min(pos.y, screen_pos.y);
        return pos;
    }

    private void TweenPos(GameObject _obj, Vector3 _to, float _duration, UITweener.OnFinished _onFinish = null)
    {
        // Sample(0) applies the start value at once, so the tween does not flash its end state for
        // a frame; when it finishes, the callback runs and then the tween component is destroyed.
        TweenPosition tween = TweenPosition.Begin(_obj, _duration, _to);
        tween.Sample(0f, false);
        tween.onFinished = (UITweener tw) =>
        {
            if (_onFinish != null)
            {
                _onFinish(tw);
            }
            Destroy(tw);
        };
    }

    private void TweenAlp(GameObject _obj, float _to, float _duration, UITweener.OnFinished _onFinish = null)
    {
        TweenAlpha tween = TweenAlpha.Begin(_obj, _duration, _to);
        tween.Sample(0f, false);
        tween.onFinished = (UITweener tw) =>
        {
            if (_onFinish != null)
            {
                _onFinish(tw);
            }
            Destroy(tw);
        };
    }

    /// <summary>
    /// Needs exactly three title ids; the title counts as special when any of the three is special.
    /// Empty title text leaves the labels as they were.
    /// </summary>
    public void SetTitleName(uint[] _title_id_list)
    {
        if (_title_id_list == null || _title_id_list.Length != 3)
        {
            return;
        }
        string title_text = string.Empty;
        bool is_special = false;
        GDSAchieveTitleConfig config = GameDataManager.AchieveTitleConfig;
        if (config != null)
        {
            GDSAchieveTitleConfig.AchieveTitleInfo[] infos = config.GetData(_title_id_list);
            if (infos != null)
            {
                is_special = false;
                // Assumes GetData returns at least three entries, one per id.
                for (int i = 0; i < 3; i++)
                {
                    if (infos[i].IsSpecial)
                    {
                        is_special = true;
                    }
                }
                title_text = config.GetText(_title_id_list);
            }
        }
        if (string.IsNullOrEmpty(title_text))
        {
            return;
        }
        if (!is_special)
        {
            UILabelGradation label = LabelTitleText as UILabelGradation;
            if (label != null)
            {
                label.text = title_text;
                label.TopColor = NORMAL_TITLE_COLOR;
                label.BottomColor = NORMAL_TITLE_COLOR;
                SpriteTitleIcon.gameObject.SetActive(true);
                SpriteTitleIconSpecial.gameObject.SetActive(false);
            }
            // A normal title hides any special effect left from an earlier character.
            if (m_special_effect != null)
            {
                m_special_effect.SetActive(false);
            }
        }
        else
        {
            m_coroutine.Start(SetupSpecialTitle(title_text));
        }
    }

    /// <summary>
    /// The first call waits for the effect resource, creates it under the NullTitleEffect anchor
    /// and gives every object below that anchor the anchor's layer; later calls only reactivate it.
    /// The label and icons then switch to the special style.
    /// </summary>
    private IEnumerator SetupSpecialTitle(string _name)
    {
        if (m_special_effect == null)
        {
            while (!EffectManager.IsLoadedResource(RES_EFF_SPECIAL_TITLE))
            {
                yield return null;
            }
            GameObject effect = EffectManager.CreateGameObject(RES_EFF_SPECIAL_TITLE, default(Vector3), default(Quaternion), default(Vector3));
            if (effect != null)
            {
                int layer = NullTitleEffect.layer;
                effect.transform.parent = NullTitleEffect.transform;
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localScale = Vector3.one;
                effect.transform.localEulerAngles = Vector3.zero;
                // Declared as null first so the lambda can call itself for each level of children.
                Action<Transform> set_layer = null;
                set_layer = (Transform _parent) =>
                {
                    foreach (Transform child in _parent)
                    {
                        child.gameObject.layer = layer;
                        set_layer(child);
                    }
                };
                set_layer(NullTitleEffect.transform);
                m_special_effect = effect;
            }
        }
        else
        {
            m_special_effect.SetActive(true);
        }

        UILabelGradation title_label = LabelTitleText as UILabelGradation;
        if (title_label != null)
        {
            title_label.text = _name;
            title_label.TopColor = SPECIAL_TITLE_COLOR;
            title_label.BottomColor = SPECIAL_TITLE_COLOR;
            SpriteTitleIcon.gameObject.SetActive(false);
            SpriteTitleIconSpecial.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Requests all five resources, then polls each frame until every one reports loaded.
    /// </summary>
    private IEnumerator LoadResource()
    {
        m_resource_loaded = false;
        MenuResourceManager.LoadResource(MENU_RES_MAIN_MENU_CHARA, 0);
        MenuResourceManager.LoadResource(MENU_RES_PARTY_CHECK_WIN, 0);
        MenuResourceManager.LoadResource(MENU_RES_COMMON_TALK_WIN, 0);
        MenuResourceManager.LoadResource(MENU_RES_YES_NO_WIN, 0);
        MenuResourceManager.LoadResource(MENU_RES_TOUCH_WAIT_WIN, 0);
        while (!MenuResourceManager.IsLoadedResource(MENU_RES_MAIN_MENU_CHARA) ||
               !MenuResourceManager.IsLoadedResource(MENU_RES_PARTY_CHECK_WIN) ||
               !MenuResourceManager.IsLoadedResource(MENU_RES_COMMON_TALK_WIN) ||
               !MenuResourceManager.IsLoadedResource(MENU_RES_YES_NO_WIN) ||
               !MenuResourceManager.IsLoadedResource(MENU_RES_TOUCH_WAIT_WIN))
        {
            yield return null;
        }
        m_resource_loaded = true;
    }

    /// <summary>
    /// Returns at once when the resource is already loaded; otherwise lowers m_resource_loaded for
    /// the length of the load.
    /// </summary>
    private IEnumerator LoadResourceIfNot(string _name)
    {
        if (MenuResourceManager.IsLoadedResource(_name))
        {
            yield break;
        }
        m_resource_loaded = false;
        MenuResourceManager.LoadResource(_name, 0);
        while (!MenuResourceManager.IsLoadedResource(_name))
        {
            yield return null;
        }
        m_resource_loaded = true;
    }

    private void RemoveResource()
    {
        MenuResourceManager.RemoveResource(MENU_RES_MAIN_MENU_CHARA);
        MenuResourceManager.RemoveResource(MENU_RES_PARTY_CHECK_WIN);
        MenuResourceManager.RemoveResource(MENU_RES_COMMON_TALK_WIN);
        MenuResourceManager.RemoveResource(MENU_RES_YES_NO_WIN);
        MenuResourceManager.RemoveResource(MENU_RES_TOUCH_WAIT_WIN);
    }

    /// <summary>
    /// Loads the background for the given rank, padded to two digits, so rank 2 loads
    /// player_bg_02.png; the loader handle is deleted once the texture is assigned, and then the
    /// callback runs.
    /// </summary>
    private IEnumerator LoadRankBgTexture(int _rank, Action _call_back_end)
    {
        int hdl = AssetLoader.LoadRequest("Menu/Image/Ranking/player_bg_" + _rank.ToString("00") + ".png", null, 10);
        while (!AssetLoader.IsDone(hdl))
        {
            yield return null;
        }
        Texture tex = AssetLoader.GetAsset<Texture>(hdl);
        if (m_rank_bg_array != null)
        {
            foreach (UITexture bg in m_rank_bg_array)
            {
                bg.mainTexture = null;
                bg.mainTexture = tex;
            }
        }
        AssetLoader.Delete(hdl);
        if (_call_back_end != null)
        {
            _call_back_end();
        }
    }

    /// <summary>
    /// Only one header is instantiated, so its resource is released right after creation.
    /// </summary>
    private IEnumerator LoadRankHeaderMenu(Action<GameObject> _call_back_end)
    {
        MenuResourceManager.LoadResource(MENU_RES_RANK_HEADER, 0);
        while (!MenuResourceManager.IsLoadedResource(MENU_RES_RANK_HEADER))
        {
            yield return null;
        }
        GameObject rank_head_property = MenuResourceManager.CreateGameObject(MENU_RES_RANK_HEADER);
        MenuResourceManager.RemoveResource(MENU_RES_RANK_HEADER);
        if (_call_back_end != null)
        {
            _call_back_end(rank_head_property);
        }
    }

    /// <summary>
    /// Only the menu panel's fade is awaited; the button slide and balloon run alongside it, and UI
    /// input is re-enabled when the fade ends.
    /// </summary>
    private IEnumerator Show()
    {
        GameManager.DisableUIControl();
        m_menu_root.SetActive(true);
        Reset();
        bool wait = true;
        m_coroutine.Start(ShowUpperObject((UITweener tw) =>
        {
            wait = false;
        }));
        m_coroutine.Start(ShowBottomButton(null));
        m_coroutine.Start(ShowMessageBalloon());
        while (wait)
        {
            yield return null;
        }
        GameManager.EnableUIControl();
    }

    /// <summary>
    /// OnClose runs when the menu panel finishes fading out, not when the buttons finish.
    /// </summary>
    private IEnumerator Hide(MenuMyChara.Result _result)
    {
        GameManager.DisableUIControl();
        UITweener.OnFinished onFinish = (UITweener tw) =>
        {
            OnClose(_result);
        };
        m_coroutine.Start(HideBottomButton(null));
        m_coroutine.Start(HideUpperObject(onFinish));
        yield break;
    }

    private IEnumerator ShowUpperObject(UITweener.OnFinished _onFinish = null)
    {
        TweenAlp(m_menu_panel.gameObject, 1f, SHOW_HIDE_DURATION, _onFinish);
        yield break;
    }

    private IEnumerator HideUpperObject(UITweener.OnFinished _onFinish = null)
    {
        TweenAlp(m_menu_panel.gameObject, 0f, SHOW_HIDE_DURATION, _onFinish);
        yield break;
    }

    private IEnumerator ShowSideArrow()
    {
        m_arrow.gameObject.SetActive(IsArrowEnable);
        yield break;
    }

    private IEnumerator HideSideArrow()
    {
        m_arrow.gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Fades the buttons in while sliding them from BUTTON_PANEL_OFFSET back to zero.
    /// </summary>
    private IEnumerator ShowBottomButton(UITweener.OnFinished _onFinish = null)
    {
        TweenAlp(m_button_panel.gameObject, 1f, SHOW_HIDE_DURATION, _onFinish);
        TweenPos(m_button_panel.gameObject, Vector3.zero, SHOW_HIDE_DURATION, null);
        yield break;
    }

    private IEnumerator HideBottomButton(UITweener.OnFinished _onFinish = null)
    {
        TweenAlp(m_button_panel.gameObject, 0f, SHOW_HIDE_DURATION, _onFinish);
        TweenPos(m_button_panel.gameObject, new Vector3(0f, -15f), SHOW_HIDE_DURATION, null);
        yield break;
    }

    /// <summary>
    /// The position is recomputed because the model may have changed since the window was created.
    /// </summary>
    private IEnumerator ShowMessageBalloon()
    {
        m_talk_window.transform.localPosition = CalcTalkWindowPos();
        m_talk_window.Show(false, false, true);
        yield break;
    }

    private IEnumerator HideMessageBalloon()
    {
        m_talk_window.Hide(null);
        yield break;
    }

    /// <summary>
    /// UI input stays disabled after the fade; ResumeCoroutine turns it back on.
    /// </summary>
    private IEnumerator PauseCoroutine()
    {
        GameManager.DisableUIControl();
        MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
        while (MenuFade.IsPlaying())
        {
            yield return null;
        }
        m_menu_root.SetActive(false);
    }

    private IEnumerator ResumeCoroutine()
    {
        m_menu_root.SetActive(true);
        GameManager.EnableUIControl();
        yield break;
    }

    /// <summary>
    /// Out-of-range indices or a missing list return at once; otherwise this loads the
    /// MainMenuChara resource if needed, switches the character and waits for its model to finish
    /// loading before showing the balloon.
    /// </summary>
    private IEnumerator ChangeCharaCoroutine(int _idx)
    {
        if (m_chara_info_list == null)
        {
            yield break;
        }
        if (_idx < 0 || _idx >= m_chara_info_list.Length)
        {
            yield break;
        }
        GameManager.DisableUIControl();
        m_is_chara_setup_now = true;
        // StartChildImmediate runs the loader, and the loop below also waits until the flag
        // reports the load finished.
        yield return m_coroutine.StartChildImmediate(LoadResourceIfNot(MENU_RES_MAIN_MENU_CHARA), null);
        while (!m_resource_loaded)
        {
            yield return null;
        }
        m_chara_cur_idx = _idx;
        _SetCharaInfo(m_chara_info_list[m_chara_cur_idx]);
        while (m_chara_info.m_loading)
        {
            yield return null;
        }
        m_coroutine.Start(ShowMessageBalloon());
        m_is_chara_setup_now = false;
        GameManager.EnableUIControl();
    }

    /// <summary>
    /// load_num counts outstanding loads: a rank below 4 adds a rank background, and the header is
    /// always loaded, so rank 2 waits for two loads and rank 7 for one. The count goes up after
    /// each StartChild, so a child that finishes at once only drives it negative briefly, and the
    /// &gt; 0 test still ends the wait correctly.
    /// </summary>
    private IEnumerator LoadRankingMenu(int _rank, long _rank_pts, string _name, CharaCapture _cap_tex, Action _end_load)
    {
        int load_num = 0;
        if (_rank < 4)
        {
            m_normal_bg_root.SetActive(false);
            m_rank_bg_root.SetActive(true);
            m_coroutine.StartChild(LoadRankBgTexture(_rank, () =>
            {
                load_num--;
            }), () => { });
            load_num++;
        }
        m_coroutine.StartChild(LoadRankHeaderMenu((GameObject _obj) =>
        {
            if (_obj != null)
            {
                m_ranking_header = _obj.GetComponent<MenuRankingHeader>();
                Common.Utility.ResetTransform(m_ranking_header.transform, m_MineLvSet.parent);
                m_ranking_header.SetRank(_rank, GameDataManager.SystemText.SearchTextString("ranking_menu_rank"));
                m_ranking_header.SetRankPoint(_rank_pts);
                m_ranking_header.SetPlayerName(_name);
                if (_cap_tex != null)
                {
                    _cap_tex.CreateWidget(m_ranking_header.GetPlayerIconParent().gameObject, new Vector3(83f, 83f), null);
                }
            }
            load_num--;
        }), () => { });
        load_num++;
        while (load_num > 0)
        {
            yield return null;
        }
        if (_end_load != null)
        {
            _end_load();
        }
    }

    /// <summary>
    /// Per-character data from the caller; m_edit_chara caches the built model across arrow
    /// changes, and m_ranking_rank of -1 means no ranking layout.
    /// </summary>
    public class CharaInfo
    {
        public GDDCharaStatus m_chara_status;
        public EditChara m_edit_chara;
        public string m_message;
        public int m_money;
        public bool m_loading;
        public bool m_is_battle_motion;
        public long m_ranking_pts;
        public CharaCapture m_ranking_cap_tex;
        public string m_motion_name = string.Empty;
        public int m_ranking_rank = -1;
    }

    /// <summary>
    /// Inspector-assigned widgets, reached through the Label and Sprite properties above.
    /// </summary>
    [Serializable]
    private class CharaInfoObjects
    {
        public UILabel m_message;
        public UILabel m_chara_name;
        public UILabel m_job_name;
        public UILabel m_job_lv;
        public UISprite m_job_icon;
        public UISprite m_title_icon;
        public UISprite m_title_icon_spcial;
        public UILabel m_title_text;
        public GameObject m_title_effect_null;
    }

    /// <summary>
    /// Inspector-assigned button groups that _SetupRankingMenu moves or hides.
    /// </summary>
    [Serializable]
    private class BottomButtonRoot
    {
        public GameObject status_root;
        public GameObject add_party_root;
        public GameObject add_friend_root;
        public GameObject cancel_root;
    }

    /// <summary>
    /// The integer values pick the approach_result message variant in GetResultMessageS.
    /// </summary>
    public enum AddEnableType
    {
        Enable = 0,
        PartyFull = 1,
        MoneyShortage = 2,
        HeroLimit = 3,
        LevelLimit = 4,
        AlreadyExist = 5,
    }
}
