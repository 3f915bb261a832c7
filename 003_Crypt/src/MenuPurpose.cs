/*
 * Builds and runs a purpose menu: a setup coroutine loads a touch-wait window, lays out a chain of
 * achievement icons joined by line sprites from the easy-achieve config and the player's story
 * status, plays the panel's tweens, fades in and then turns UI input back on. All coroutines run
 * on m_coroutiner, which Update steps each frame while also keeping the achieve badge, the
 * quick-menu button and its reward badge in step with play data. Clicks are routed by object name:
 * icon buttons open a text popup, while named buttons open a submenu through RunSubMenu, close the
 * menu, or open a ranking web view. The web view's page action stores a rank and points in fields
 * that OpenCharaMenu reads to fetch and show another player's character. The static
 * m_from_no_mainstatus outlives the instance and picks the fade depth on open and close.
 */
using System;
using System.Collections;
using Common;
using UnityEngine;

/// <summary>
/// 目的メニュー.
/// </summary>
public class MenuPurpose : MainMenuBase
{
    // =========================================================================
    // member
    // =========================================================================

    [SerializeField]
    private GameObject        m_Root;
    [SerializeField]
    private UIAtlas           m_AtlasIcon;
    /// <summary>
    /// アチーブボタン.
    /// </summary>
    [SerializeField]
    private GameObject        m_BtnAchieve;
    /// <summary>
    /// ランキングボタン.
    /// </summary>
    [SerializeField]
    private GameObject        m_BtnRanking;
    /// <summary>
    /// クエストボタン.
    /// </summary>
    [SerializeField]
    private GameObject        m_BtnQuest;
    /// <summary>
    /// クイックメニューボタン.
    /// </summary>
    [SerializeField]
    private GameObject        m_BtnQuickMenu;
    /// <summary>
    /// 章label.
    /// </summary>
    [SerializeField]
    private UILabelGradation  m_chapter_label;

    /// <summary>
    /// Panel whose child tweeners are reset and played once setup has waited half a second.
    /// </summary>
    [SerializeField]
    private UIPanel           m_Panel;
    [SerializeField]
    private UIPanel           m_PanelIcon;
    /// <summary>
    /// Parent transform for the connector sprites made by CreateLine.
    /// </summary>
    [SerializeField]
    private GameObject        m_LineParent;
    /// <summary>
    /// Parent transform for the icon clones and the phase sprites made by CreateIcon.
    /// </summary>
    [SerializeField]
    private GameObject        m_IconParent;
    /// <summary>
    /// Cloned once for each achievement icon that is built.
    /// </summary>
    [SerializeField]
    private GameObject        m_IconTemplate;
    /// <summary>
    /// Cloned by CreateLine, then stretched and rotated into a connector.
    /// </summary>
    [SerializeField]
    private UISprite          m_SpriteLineTemplate;
    /// <summary>
    /// Cloned for each icon whose data has a phase above zero.
    /// </summary>
    [SerializeField]
    private UISprite          m_SpritePhaseTemplate;

    /// <summary>
    /// Badge that Update shows only while the achieve button is active and the play data reports a
    /// completed purpose.
    /// </summary>
    [SerializeField]
    private GameObject        m_Achive;
    /// <summary>
    /// Update copies the achieve button sprite's colour to this icon each frame, so the two tint
    /// together.
    /// </summary>
    [SerializeField]
    private UISprite          m_SpriteAchiveIcon;

    /// <summary>
    /// Reward badge that Update shows when the quick menu is usable and the stored story count is
    /// behind m_comp_quest_num.
    /// </summary>
    [SerializeField]
    private GameObject        m_RewardQuickMenu;
    [SerializeField]
    private UISprite          m_SpriteRewardQuickMenuIcon;
    [SerializeField]
    private GameObject        m_CompleteQuickMenu;


    /// <summary>
    /// Runs every coroutine this menu starts; they only advance while Update calls MoveNext on it.
    /// </summary>
    private Coroutiner        m_coroutiner                   = new Coroutiner();
    /// <summary>
    /// ウェブビュー
    /// </summary>
    private MenuWebViewScript m_web_view                     = null;
    /// <summary>
    /// クリック入力待ち中の時刻表示ウィンドウ.
    /// </summary>
    private MenuTouchWaitWindow m_tch_win                    = null;
    /// <summary>
    /// キャプチャリスト.
    /// </summary>
    private CharaCaptureList  m_cap_list                     = new CharaCaptureList();
    /// <summary>
    /// for ランキング.
    /// </summary>
    private int               m_chara_rank                   = -1;
    /// <summary>
    /// for ランキング.
    /// </summary>
    private long              m_chara_point                  = -1;
    /// <summary>
    /// アイコン情報
    /// </summary>
    private AchieveInfo[]     m_achieve_list                 = null;
    /// <summary>
    /// ボタンロック
    /// </summary>
    private bool              m_is_lock                      = false;
    /// <summary>
    /// クイックメニュー状態
    /// </summary>
    private bool              m_prev_enable_quick            = false;
    /// <summary>
    /// Count of enabled purposes, taken once at setup; Update compares it with the player's stored
    /// story count.
    /// </summary>
    private int               m_comp_quest_num               = 0;

    // =========================================================================
    // for MonoBehaviour
    // =========================================================================
    /// <summary>
    /// 初期化
    /// </summary>
    public override void Start()
    {
        // Setup is a coroutine so it can wait on resource loads, a timer and the fade across
        // frames.
        m_coroutiner.Start(OnStart());
    }

    /// <summary>
    /// OnStart
    /// </summary>
    private IEnumerator OnStart()
    {
        // Input stays off while the menu is built and is turned back on at the end of this
        // coroutine.
        GameManager.DisableUIControl();

        // The count is read once here, so purposes enabled while the menu is open do not change
        // the reward badge.
        GDSQuestQuickInfo.Purpose[] pps_array = GameDataManager.QuestQuickInfo.GetEnablePurpose(true);
        m_comp_quest_num = pps_array.Length;

        // The quest, achieve and ranking buttons always start enabled; only the quick menu depends
        // on play state.
        bool enable_quick_menu = this.IsEnableQuickMenu();
        this.SetButtonEnable(m_BtnQuest, true);
        this.SetButtonEnable(m_BtnAchieve, true);
        this.SetButtonEnable(m_BtnRanking, true);
        this.SetQuickMenuState(m_BtnQuickMenu, enable_quick_menu);
        // Seeds the change check in Update, so SetQuickMenuState runs again only when the enabled
        // state flips.
        m_prev_enable_quick = enable_quick_menu;

        // Load, wait, instantiate, then release the resource; the instance stays alive after
        // RemoveResource.
        MenuResourceManager.LoadResource("TouchWaitWindow", 0);
        while (!MenuResourceManager.IsLoadedResource("TouchWaitWindow")) yield return null;
        m_tch_win = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
        // Parented to this menu's parent, so the window sits beside the menu rather than inside
        // it.
        m_tch_win.transform.parent = base.transform.parent;
        MenuResourceManager.RemoveResource("TouchWaitWindow");

        // Records whether the main status menu was disabled when this menu opened, before it is
        // forced on below.
        bool m_is_disable_main_status = !MenuMainStatus.IsEnableMenu();
        // OR-ed into the static flag, so once set it stays set until OnButtonClick_Cancel clears
        // it.
        m_from_no_mainstatus |= m_is_disable_main_status;
        //メニューを開いた時は強制的に有効できるようにする
        MenuMainStatus.EnableMenu();

        // A pending auto destination or auto recipe closes the menu before any icons or tweens are
        // built.
        if(PlayDataManager.PlayerData.AutoDestPoint > 0 || PlayDataManager.PlayerData.AutoMoveRecipeID > 0 )
        {
            // 自動移動ポイントが存在する場合は即バグメニューを終了する
            this.OnButtonClick_Cancel();
            yield break;
        }

        if (m_chapter_label != null)
        {
            // The chapter label shows the current story phase text from quest config.
            m_chapter_label.text = GameDataManager.QuestConfig.GetCurrentStroyPhaseText();
        }

        // ランキング非公開
        if (!libgss.Network.instance.isRelease)
        {
            // Outside a release network build the ranking button is hidden, so it cannot be
            // clicked.
            m_BtnRanking.SetActive(false);
        }

        GDSAchieveConfig.EasyAchieve[] easy_achieve_list = GameDataManager.AchieveConfig.EasyAchieveList;
        // Sized to the full config list; entries after the last built icon stay null, and
        // OnButtonClick checks for that.
        m_achieve_list = new AchieveInfo[easy_achieve_list.Length];
        // With zero or one config entry, neither icons nor lines are built.
        if (easy_achieve_list.Length > 1)
        {
            int last_idx = -1;
            for (int i = 0; i < m_achieve_list.Length; i++)
            {
                GDSAchieveConfig.EasyAchieve easy_achieve  = easy_achieve_list[i];
                GDSQuestConfig.Quest         parent_quest  = GameDataManager.QuestConfig.SearchQuestConfig(easy_achieve.quest_id) as GDSQuestConfig.Quest;
                // A config entry with no matching quest ends the chain at that point.
                if (parent_quest == null)
                    break;
                GDDQuestStatus.StoryStatus   parent_status = PlayDataManager.QuestStatus.GetStoryStatus(easy_achieve.quest_id);

                bool is_check_parent = false;
                // From the second entry on, a quest with no status or not yet accepted is shown
                // through its first parent quest instead.
                if (parent_status == null || !parent_status.is_accept)
                {
                    if (i != 0)
                    {
                        is_check_parent = true;
                    }
                }

                bool is_last = true;
                // The chain ends at the first entry after index 0 whose quest is not completed.
                // For example, with entries 0 and 1 completed and entry 2 only accepted, icons 0,
                // 1 and 2 are built and the loop stops.
                if ((parent_status != null && parent_status.is_completed) || i == 0)
                {
                    is_last = false;
                }

                if (is_check_parent)
                {
                    GDSQuestConfig.Quest parent = null;
                    if (easy_achieve.parents.Length > 0)
                    {
                        parent = GameDataManager.QuestConfig.SearchQuestConfig(easy_achieve.parents[0]) as GDSQuestConfig.Quest;
                    }
                    // An unaccepted entry without a parent quest ends the chain before its icon is
                    // built.
                    if (parent == null)
                        break;
                    // The two-digit suffix, such as icon_03, is what OnButtonClick parses back
                    // into an index for m_achieve_list.
                    this.CreateIcon("icon_" + i.ToString("d2"), easy_achieve, parent, parent_status);
                    m_achieve_list[i] = new AchieveInfo() {
                        easy_achieve = easy_achieve,
                        quest        = parent,
                    };
                }
                else
                {
                    this.CreateIcon("icon_" + i.ToString("d2"), easy_achieve, parent_quest, parent_status);
                    m_achieve_list[i] = new AchieveInfo() {
                        easy_achieve = easy_achieve,
                        quest        = parent_quest,
                    };
                }

                // Tracks the last built icon so the lines below join only built icons.
                last_idx = i;
                if (is_last)
                    break;
            }

            for (int i = 0; i <= last_idx - 1; i++)
            {
                // Icon centre is its config position plus half its size, with y negated: pos (100,
                // 50) for a small 42 icon gives (121, -71), the same point CreateIcon uses.
                Vector2 from_size = string.IsNullOrEmpty(easy_achieve_list[i].icon_name) ? SIZE_SMALL_ICON : SIZE_LERGE_ICON;
                Vector2 from      = Vector2.Scale(easy_achieve_list[i].pos + (from_size * 0.50f), new Vector2(1f, -1f));
                Vector2 to_size   = string.IsNullOrEmpty(easy_achieve_list[i + 1].icon_name) ? SIZE_SMALL_ICON : SIZE_LERGE_ICON;
                Vector2 to        = Vector2.Scale(easy_achieve_list[i + 1].pos + (to_size * 0.50f), new Vector2(1f, -1f));
                this.CreateLine(i.ToString("d2"), from, to);
            }
        }

        // Short pause before the panel tweens start.
        yield return new WaitForSeconds(0.5f);

        UITweener[] tweeners = m_Panel.GetComponentsInChildren<UITweener>();
        if (tweeners != null)
        {
            foreach (UITweener tweener in tweeners)
            {
                TweenAlphaChild child = tweener as TweenAlphaChild;
                if (child != null)
                {
                    // TweenAlphaChild widgets are reset before playing, so the fade starts from
                    // its beginning.
                    child.ResetWidget();
                }
                tweener.Play(true);
            }
        }

        if (MenuFade.IsFadeOut())
        {
            // Front depth is used only when the flag is set and the main status was disabled for
            // this very open; otherwise NormalFront.
            MenuFade.PlayFadeIn(true, m_from_no_mainstatus && m_is_disable_main_status? MenuFade.FadeDepth.Front : MenuFade.FadeDepth.NormalFront);
            while (!MenuFade.IsFadeIn()) yield return null;
        }

        // Input is held off until the quest button's alpha tween has finished and disabled itself.
        if(m_BtnQuest)
        {
            TweenAlphaChild tween = m_BtnQuest.GetComponent<TweenAlphaChild>();
            if(tween)
            {
                while(tween.enabled)
                {
                    yield return null;
                }
            }
        }
        
        GameManager.EnableUIControl();
    }

    /// <summary>
    /// 更新
    /// </summary>
    public override void Update()
    {
        base.Update();

        // Steps every coroutine on m_coroutiner, including setup, button handlers and submenus.
        m_coroutiner.MoveNext();

        // The badge follows the button's tint, for example the 0.5 grey that SetButtonEnable uses
        // for a disabled button.
        UISprite achive_spr = m_BtnAchieve.GetComponentInChildren<UISprite>();
        if (achive_spr != null)
        {
            m_SpriteAchiveIcon.color = achive_spr.color;
        }

        Common.Utility.SetActive(m_Achive, m_BtnAchieve.activeSelf && PlayDataManager.AchieveStatus.HasCompletePurpose);

        bool enable_quick_menu = this.IsEnableQuickMenu();
        // Button visuals are rebuilt only when the talk-event state changes, not every frame.
        if (m_prev_enable_quick != enable_quick_menu)
        {
            m_prev_enable_quick = enable_quick_menu;
            this.SetQuickMenuState(m_BtnQuickMenu, enable_quick_menu);
        }
        // For example, a stored count of 3 against 5 enabled purposes shows the badge while the
        // quick menu is usable.
        Common.Utility.SetActive(m_RewardQuickMenu, enable_quick_menu && PlayDataManager.PlayerData.PrevStoryCompNum < m_comp_quest_num);
    }

    //--------------------------------------------------------
    /// <summary>
    /// ゲームオブジェクト破棄.
    /// </summary>
    void OnDestroy()
    {
        // Releases the captures this menu made for the ranking character view.
        m_cap_list.Clear();
    }

    //--------------------------------------------------------
    //--------------------------------------------------------
    /// <summary>
    /// ボタンの情報を設定します.
    /// </summary>
    /// <param name="_obj">Object.</param>
    /// <param name="_enable">If set to <c>true</c> enable.</param>
    private void SetButtonEnable(GameObject _obj, bool _enable)
    {
        // Objects without a MenuCommonButton are left unchanged.
        MenuCommonButton btn = _obj.GetComponentInChildren<MenuCommonButton>();

        if (btn == null)
            return;

        // Disabled buttons are tinted half grey; enabled ones are reset to white.
        Color col = _enable ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);

        UISprite spr = btn.GetComponentInChildren<UISprite>();
        if (spr != null)
        {
            spr.color = col;
        }

        // Turning off the collider is what actually stops clicks; the colour is only the look.
        btn.collider.enabled = _enable;

        // The label is searched from the whole object, not only from the button.
        UILabelGradation lbl = _obj.GetComponentInChildren<UILabelGradation>();
        if (lbl != null)
        {
            lbl.color = col;
        }
    }

    //--------------------------------------------------------
    /// <summary>
    /// ボタンクリック.
    /// </summary>
    /// <param name="_go">Go.</param>
    private void OnButtonClick(GameObject _go)
    {
        // Icon buttons sit under an object named icon_NN, so the parent's name marks an icon
        // click.
        if (_go.transform.parent.name.IndexOf("icon_") >= 0)
        {
            int idx = -1;
            // Substring(5) drops the "icon_" prefix, so "icon_02" yields 2.
            int.TryParse(_go.transform.parent.name.Substring(5), out idx);
            // Indexes beyond the built chain hold null in m_achieve_list and are ignored.
            if (idx >= 0 && idx < m_achieve_list.Length && m_achieve_list[idx] != null)
            {
                // The popup text is entry pp_txt_id of the quest's text, using the quest stored
                // for that icon, which may be the parent quest.
                const int pp_txt_id = 4;
                string text = GameDataManager.QuestText.SearchTextString(
                    GDSQuestConfig.GetQuestTextID(m_achieve_list[idx].quest.id),
                    pp_txt_id);
                m_coroutiner.StartImmediate(this.OnButtonClick_Icon(text), null); 
            }
            return;
        }

        // Other buttons are matched by their own name; any name not listed does nothing.
        switch (_go.name)
        {
        case "btn_achieve":  m_coroutiner.Start(this.OnButtonClick_Achieve()); break;
        case "btn_ranking":  m_coroutiner.Start(this.OnButtonClick_Ranking()); break;
        case "btn_quest":    m_coroutiner.Start(this.OnButtonClick_Quest()); break;
        case "btn_quick":    m_coroutiner.Start(this.OnButtonClick_QuickMenu()); break;
        case "btn_cancel":   this.OnButtonClick_Cancel(); break;
        }
    }

    //--------------------------------------------------------
    /// <summary>
    /// ボタン押下.
    /// </summary>
    /// <param name="_press">押下情報.</param>
    private void OnButtonPress(MenuCommonButton.PressInfo _press)
    {
        // Only icon presses get press handling, which pauses their pulse tween.
        if (_press.m_game_object.transform.parent.name.IndexOf("icon_") >= 0)
        {
            OnButtonPress_Icon(_press.m_game_object, _press.m_is_pressed);
            return;
        }
    }

    //--------------------------------------------------------
    /// <summary>
    /// ランキングボタンが押された時の処理.
    /// </summary>
    private IEnumerator OnButtonClick_Ranking()
    {
        GameManager.DisableUIControl();

        // CharaApproach starts loading here but is only waited on in OpenCharaMenu, and it is
        // released after the web view closes.
        MenuResourceManager.LoadResource("CharaApproach", 0);
        MenuResourceManager.LoadResource("WebView", 0);
        while (!MenuResourceManager.IsLoadedResource("WebView")) yield return null;
        m_web_view = MenuResourceManager.CreateGameObject<MenuWebViewScript>("WebView");
        // Parented to the root so the web view is not nested under this menu.
        m_web_view.transform.parent = base.transform.root;
        MenuResourceManager.RemoveResource("WebView");

        //ページタイプを指定して起動
        MenuWebViewScript.Type web_view_type = MenuWebViewScript.Type.Ranking;
        //グローバルビルドではweb通信を別アドレスにする
        if (!GameManager.IsHTTPPFPublic())
        {
            // Builds that are not public use the debug ranking page.
            web_view_type = MenuWebViewScript.Type.RankingDebug;
        }

        //キャラ選択ボタンのフックを登録
        m_web_view.EventCharaMenu = OpenCharaMenu;
        //ページからの呼び出しを受け付けるアクションを登録
        m_web_view.SetPageAction("chrview", (string x) =>
        {
            // The page passes rank, points and player id; rank and points are kept in fields for
            // OpenCharaMenu to read.
            string[] args = MenuWebViewScript.StripArgs(x);

            if (args != null)
            {
                if (!string.IsNullOrEmpty(args[0])) { int.TryParse(args[0], out m_chara_rank); }
                if (!string.IsNullOrEmpty(args[1])) { long.TryParse(args[1], out m_chara_point); }
                m_web_view.OpenCharaMenu(args[2]);
            }
        });

        //ページに渡す引数を作る
        m_web_view.GETQuery = string.Format("pkey={0}", PlayDataManager.NetworkSystemData.gdkey);

        // A ranking update task stays registered while the web view is open and is unregistered
        // after it closes.
        int ntask_rank = -1;
        Net.ActionTask task = new Net.ActionTask();
        {
            task.Add(Net.ActionApi.RankingStored_rank(), NetTaskData.UpdateRanking);
            ntask_rank = NetTask.Regist(task);
        }

        // Reset before opening, so OpenCharaMenu shows a character only when the page has supplied
        // both values.
        m_chara_rank = -1;
        m_chara_point = -1;
        bool is_end = false;
        // The close callback sets is_end, which ends the wait below.
        m_web_view.Open(web_view_type, () => is_end = true);
        while (!is_end) yield return null;

        MenuResourceManager.RemoveResource("CharaApproach");

        Destroy(m_web_view.gameObject);
        m_web_view = null;

        // The task is unregistered only when Regist returned a positive handle.
        if (ntask_rank > 0)
        {
            NetTask.Unregist(ntask_rank);
        }

        GameManager.EnableUIControl();
        yield return null;
    }

    /// <summary>
    /// キャラ選択ボタンハンドラ
    /// </summary>
    /// <returns>The chara menu.</returns>
    /// <param name="_player_id">Player identifier.</param>
    private IEnumerator OpenCharaMenu(MenuWebViewScript _web_view, string _player_id)
    {
        GameManager.DisableUIControl();

        // The web view is hidden and deactivated while the character view is up, and restored at
        // the end.
        m_web_view.SetVisibility(false);
        m_web_view.gameObject.SetActive(false);

        // The capture is deleted at the end of this coroutine, whether or not the character was
        // shown.
        CharaCapture capture = m_cap_list.CreateCapture(_player_id, -1);

        while (!MenuResourceManager.IsLoadedResource("CharaApproach")) yield return null;

        // This call waits on a resource loaded by OnButtonClick_Ranking, so it is only valid while
        // the ranking view is open.
        GameObject obj = MenuResourceManager.CreateGameObject("CharaApproach");
        obj.transform.parent = base.transform.root;
        MenuCharaApproach chara_approach = obj.GetComponentInChildren<MenuCharaApproach>();
        chara_approach.CameraDepth = 50f;
        chara_approach.ShowBlackBG();

        GDDCharaStatus status = null;
        string bar_mess = String.Empty;
        // On an error response or the General job, status stays null and the character view is
        // skipped.
        Action<Net.ActionResult, object> status_callback = delegate (Net.ActionResult x, object y)
        {
            var resp = Net.ActionApi.GetData_get_player_dataResponse(x);

            if (resp.is_ok == false || resp.error_code != NetErrorCode.ErrorCode.is_ok)        { return; }
            if (resp.game_data.content.job == Net.ApiCommonData.JobType.General)  { return; }

            // 装備情報リスト
            var equip_info = resp.game_data.equipment[(int)resp.game_data.content.job - 1];
            if (equip_info.equip_list != null && equip_info.equip_list.Length > 0)
            {
                int num = equip_info.equip_list.Length;
                for (int i = 0; i < num; i++)
                {
                    // Equipment entries with an id are swapped for the full item found in the
                    // response's common items.
                    if (!String.IsNullOrEmpty(equip_info.equip_list[i].id))
                    {
                        equip_info.equip_list[i] = GnUtil.SearchEquipItem(equip_info.equip_list[i].id, ref resp.game_data.common_item);
                    }
                }
            }

            status = PlayDataManager.PlayerData.CreateCharaStatus();
            status.SetByNetInfo
                (_player_id,
                 resp.game_data.content,
                 equip_info,
                 resp.game_data.gender,
                 resp.game_data.avatar_info,
                 ref resp.game_data.job_status,
                 ref resp,
                 (int)resp.game_data.vehicle,
                 resp.game_data.bar_message,
                 true);

            bar_mess = resp.game_data.bar_message;
        };

        {
            Net.ActionTask task = new Net.ActionTask();
            {
                task.Add(Net.ActionApi.GetData_get_player_data(GetCharaStatusRequest(_player_id)), status_callback);
            }

            int net_hdl = NetTask.Regist(task);

            // A loading indicator shows while the player data request is in flight.
            GameManager.EnableNetLoading();
            while (!NetTask.IsDone(net_hdl)) yield return null;
            GameManager.DisableNetLoading();

            NetTask.Unregist(net_hdl);
        }

        // The view opens only with a parsed status and with both ranking values supplied by the
        // page.
        if (status != null && m_chara_rank >= 0 && m_chara_point >= 0)
        {
            MenuCharaApproach.CharaInfo info = new MenuCharaApproach.CharaInfo();
            info.m_chara_status    = status;
            info.m_message         = bar_mess;
            info.m_motion_name     = "std100";
            info.m_is_battle_motion = true;
            info.m_ranking_cap_tex = capture;
            info.m_ranking_pts     = m_chara_point;
            info.m_ranking_rank    = m_chara_rank;
            chara_approach.SetCharaInfo(info);

            GameManager.EnableNetLoading();
            while(chara_approach.IsCharaSetupNow || chara_approach.IsRankMenuSetupNow) yield return null;
            GameManager.DisableNetLoading();
            
            // Input is on only while the character view is open, then off again for cleanup.
            GameManager.EnableUIControl();
            chara_approach.Open();

            while (chara_approach.IsBusy) yield return null;
            GameManager.DisableUIControl();
        }

        // The created object is destroyed only when it held a MenuCharaApproach.
        if (chara_approach != null)
        {
            Destroy(obj);
        }

        if (capture != null)
        {
            capture.DeleteCapture(false);
        }

        m_web_view.gameObject.SetActive(true);
        m_web_view.SetVisibility(true);

        GameManager.EnableUIControl();
    }

    /// <summary>
    /// Asks for every data group that the callback reads: content, job, equipment, common items,
    /// message, gender and avatar.
    /// </summary>
    private Net.GetDataAction.RequestParam_get_player_data GetCharaStatusRequest(string _player_id)
    {
        return new Net.GetDataAction.RequestParam_get_player_data() {
            player_id = _player_id,
            game_data_type_list =
            new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType[] {
                Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.content ,
                Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.battle_job ,
                Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.equipment ,		// 乗り物も含む
                Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.common_item ,
                Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.bar_message ,
                Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.gender ,
                Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.avatar_information,
            },
        };
    }

    //--------------------------------------------------------
    /// <summary>
    /// ボタンクリック：アチーブメニュー.
    /// </summary>
    private IEnumerator OnButtonClick_Achieve()
    {
        // Input is turned off before the submenu runs; this coroutine does not turn it back on.
        GameManager.DisableUIControl();
        yield return m_coroutiner.StartChild(this.RunSubMenu(MenuBug.Menu.Achieve));
    }

    //--------------------------------------------------------
    /// <summary>
    /// ボタンクリック：クエスト.
    /// </summary>
    private IEnumerator OnButtonClick_Quest()
    {
        // Same pattern as the achieve button, opening the quest list.
        GameManager.DisableUIControl();
        yield return m_coroutiner.StartChild(this.RunSubMenu(MenuBug.Menu.QuestList));
    }

    //--------------------------------------------------------
    /// <summary>
    /// ボタンクリックイベント：クイックメニュー.
    /// </summary>
    private IEnumerator OnButtonClick_QuickMenu()
    {
        // Same pattern, opening the quick menu.
        GameManager.DisableUIControl();
        yield return m_coroutiner.StartChild(this.RunSubMenu(MenuBug.Menu.QuickMenu));
    }

    //--------------------------------------------------------
    /// <summary>
    /// ボタンクリック：閉じる.
    /// </summary>
    private void OnButtonClick_Cancel()
    {
        // The fade depth follows the static flag, which is then cleared so the next open starts
        // without it.
        base.EndSubMenu(true, m_from_no_mainstatus? MenuFade.FadeDepth.Front: MenuFade.FadeDepth.NormalFront);
        m_from_no_mainstatus = false;
    }

    /// <summary>
    /// アイコンボタンが押された時の演出設定.
    /// </summary>
    private void OnButtonPress_Icon(GameObject _obj, bool _pressed)
    {
        // Holding an icon stops its pulse and snaps its scale to 1; releasing it lets the pulse
        // run again.
        TweenScale tween = _obj.transform.parent.GetComponent<TweenScale>();
        if (tween != null)
        {
            tween.enabled = !_pressed;
            if (_pressed)
            {
                tween.transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// ボタンクリック：アイコン.
    /// </summary>
    /// <returns>コルーチン.</returns>
    /// <param name="_text">表示テキスト.</param>
    private IEnumerator OnButtonClick_Icon(string _text)
    {
        // The lock drops any icon click made while a popup is already showing.
        if (m_is_lock == true)
            yield break;
        m_is_lock = true;

        GameManager.DisableUIControl();

        // Every camera in the window, inactive ones included, is set to depth 15.
        Camera[] cameras = m_tch_win.GetComponentsInChildren<Camera>(true);
        foreach (Camera camera in cameras)
        {
            camera.depth = 15f;
        }

        // Parameters are reset and then set again on each open, since the same window is reused
        // for every icon.
        m_tch_win.ResetParam();
        m_tch_win.IsUseDark = true;
        m_tch_win.IsAutoResize = true;
        m_tch_win.WinText.text = _text;
        m_tch_win.Win.transform.localPosition = new Vector3(320f, -754f, 0f);
        // Waits until the Show coroutine's handle is gone from m_coroutiner.
        int hdl = m_coroutiner.Start(m_tch_win.Show());
        while (m_coroutiner.IsExist(hdl)) yield return null;

        // One extra frame passes before input and the lock are released.
        yield return null;

        GameManager.EnableUIControl();
        m_is_lock = false;
    }

    //--------------------------------------------------------
    /// <summary>
    /// サブメニューを実行します.
    /// </summary>
    /// <returns>コルーチン.</returns>
    /// <param name="_menu">メニュー.</param>
    private IEnumerator RunSubMenu(MenuBug.Menu _menu)
    {
        // Does nothing when BugMenu is null; otherwise the submenu runs as a child coroutine under
        // m_Root.
        if (BugMenu != null)
        {
            yield return m_coroutiner.StartChild(BugMenu.RunMenu(_menu, m_Root));
        }
    }

    //--------------------------------------------------------
    //--------------------------------------------------------
    /// <summary>
    /// アチーブライン生成.
    /// </summary>
    /// <returns>生成オブジェクト.</returns>
    /// <param name="_name">Name.</param>
    /// <param name="_from">開始座標.</param>
    /// <param name="_to">終了座標.</param>
    private GameObject CreateLine(string _name, Vector2 _from, Vector2 _to)
    {
        // The line sprite's long side is its local y axis: x scale 8 is its thickness and y scale
        // is the length.
        UISprite obj = Instantiate(m_SpriteLineTemplate) as UISprite;
        obj.name = _name;
        obj.transform.parent = m_LineParent.transform;

        Vector2 d = (_to - _from).normalized;
        // Angle of the segment in degrees; adding 90 puts the sprite's local y axis along the
        // segment. For example, from (0,0) to (100,0): angle 0, rotation 90, midpoint (50,0),
        // scale (8,100).
        float m = Mathf.Rad2Deg * Mathf.Atan2(d.y, d.x);
        float dist = Vector2.Distance(_from, _to);
        Vector2 pos = Vector2.Lerp(_from, _to, 0.5f);
        obj.transform.localPosition = pos;
        obj.transform.localScale    = new Vector3(8f, dist, 1f);
        obj.transform.localRotation = Quaternion.Euler(0, 0, 90f + m);

        return obj.gameObject;
    }

    /// <summary>
    /// アチーブアイコン生成.
    /// </summary>
    /// <param name="_name">Name.</param>
    /// <param name="_data">アチーブデータ.</param>
    private void CreateIcon(string _name, GDSAchieveConfig.EasyAchieve _data, GDSQuestConfig.Quest _quest, GDDQuestStatus.StoryStatus _status)
    {
        // Icons without an icon name use the small size, and those with one use the large size.
        Vector2 size = string.IsNullOrEmpty(_data.icon_name) ? SIZE_SMALL_ICON : SIZE_LERGE_ICON;
        Vector2 pos  = Vector2.Scale(_data.pos + (size * 0.50f), new Vector2(1f, -1f));

        string sprite_name = null;
        bool   is_bg       = false;
        // Small icons show the cleared sprite or a background sprite; large icons show their own
        // sprite or a background sprite. The first of each pair is used for a story quest or a
        // completed status.
        if (string.IsNullOrEmpty(_data.icon_name))
        {
            //クリアメインストーリーは小のアイコンはクリア表示
            if (_quest.category == GDSQuestConfig.CATEGORY.STORY || (_status != null && _status.PhaseType == GDDQuestStatus.PHASE.COMPLETE))
            {
                sprite_name = "btn_s_s01";
            }
            else
            {
                sprite_name = "btn_s_s00";
                is_bg       = true;
            }   
        }
        else
        {
            //クリアメインストーリーは小のアイコンはクリア表示
            if (_quest.category == GDSQuestConfig.CATEGORY.STORY || (_status != null && _status.PhaseType == GDDQuestStatus.PHASE.COMPLETE))
            {
                sprite_name = _data.icon_name;
            }
            else
            {
                sprite_name = "btn_s_l00";
                is_bg       = true;
            }
        }

        GameObject obj = Instantiate(m_IconTemplate) as GameObject;
        // Resets the clone's transform under the icon parent before naming and placing it.
        Utility.ResetTransform(obj.transform, m_IconParent.transform);
        obj.name = _name;
        obj.transform.localPosition = pos;

        MenuCommonButton btn = obj.GetComponentInChildren<MenuCommonButton>();
        UISprite spr = btn.GetComponentInChildren<UISprite>();
        spr.spriteName = sprite_name;
        spr.MakePixelPerfect();
        BoxCollider col = btn.GetComponent<BoxCollider>();
        // The collider takes the sprite's scale after MakePixelPerfect, so the hit area matches
        // the sprite.
        col.size = spr.transform.localScale;

        // Cleared icons cannot be clicked, lose their shadow and are drawn one depth higher.
        if (!is_bg)
        {
            btn.ShadowBase = null;
            col.enabled = false;
            spr.depth = spr.depth + 1;
        }
        else
        {
            // Background icons pulse to 1.2 scale over one second, ping-ponging;
            // OnButtonPress_Icon pauses this tween.
            TweenScale tween = TweenScale.Begin(obj, 1.0f, Vector3.one * 1.2f);
            if (tween != null)
            {
            	tween.method = UITweener.Method.EaseIn;
            	tween.style  = UITweener.Style.PingPong;
            }
        }

        if (_data.phase > 0)
        {
            UISprite phase = Instantiate(m_SpritePhaseTemplate) as UISprite;
            phase.name = _data.phase.ToString("d2");
            phase.transform.parent = m_IconParent.transform;
            phase.spriteName = "chapter" + _data.phase.ToString("d2");
            // The phase sprite sits above the icon at half the icon height plus 15; a large 90
            // icon puts it 60 above centre.
            phase.transform.localPosition = pos + new Vector2(0f, (size.y * 0.5f) + 15f);
            phase.MakePixelPerfect();
        }
    }

    //--------------------------------------------------------
    /// <summary>
    /// クイックメニューバグを使用可能かどうか.
    /// </summary>
    /// <returns></returns>
    private bool IsEnableQuickMenu()
    {
        // The quick menu is usable except while a talk event is running.
        return !PlayDataManager.IsRunningTalkEventFlg;
    }

    //--------------------------------------------------------
    /// <summary>
    /// クイックメニューボタンの見た目を継続プレイ可能かどうかに応じて.
    /// </summary>
    /// <param name="_obj"></param>
    /// <param name="_active"></param>
    private void SetQuickMenuState(GameObject _obj, bool _active)
    {
        MenuCommonButton btn = _obj.GetComponentInChildren<MenuCommonButton>();
        if (btn == null)
            return;

        //次回ストーリーが受けられない場合はロックに見える
        MenuUtil.ButtonAction(btn, _active);

        //コンプリートオブジェクト
        UILabelGradation lbl = _obj.GetComponentInChildren<UILabelGradation>();
        if (lbl != null)
        {
            // The label is shown only while the quick menu is usable.
            lbl.gameObject.SetActive(_active);
         }

        Transform t = _obj.transform.FindChild("lock");
        if (t != null)
        {
            // The lock child is shown only while it is not usable.
            t.gameObject.SetActive(!_active);
        }
    }

    //========================================================
    /// <summary>
    /// アチーブメントパース情報構造体.
    /// </summary>
    public class AchieveInfo
    {
        /// <summary>
        /// イージーアチーブメント情報.
        /// </summary>
        public GDSAchieveConfig.EasyAchieve easy_achieve;
        /// <summary>
        /// クエスト情報.
        /// </summary>
        public GDSQuestConfig.Quest         quest;
    }

    /// <summary>
    /// Static, so it survives between menu instances; it is set during setup and cleared by
    /// OnButtonClick_Cancel.
    /// </summary>
    private static bool                     m_from_no_mainstatus = false;

    /// <summary>
    /// サイズ小のアイコンサイズ.
    /// </summary>
    private static readonly Vector2 SIZE_SMALL_ICON = new Vector2(42f, 42f);
    /// <summary>
    /// サイズ大のアイコンサイズ.
    /// </summary>
    private static readonly Vector2 SIZE_LERGE_ICON = new Vector2(90f, 90f);
}
