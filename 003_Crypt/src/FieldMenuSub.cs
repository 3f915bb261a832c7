/*
 * Runs the field and dungeon sub-menu: a row of action buttons whose visibility and layout
 * UpdateState rebuilds from the mode, player data and quest data. OnButtonClick dispatches by
 * object name, either to coroutines on a private Coroutiner that Update advances each frame or to
 * callbacks set by the owner. CheckSearch and CheckHeal lock the surrounding menus with
 * DisableBackMenu and unlock them with EnableBackMenu, which also hides the stamina window and
 * later shows it again. Every frame, Update fades the background to match the sub-menu state,
 * locks search when stamina is short, and moves the panel to ParentPosision.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class FieldMenuSub : MonoBehaviour 
{
    /// <summary>
    /// Same flag set that DisableBackMenu and EnableBackMenu spell out in full; changes to one
    /// should be mirrored in the others.
    /// </summary>
    private const MenuStateCtrl.MenuMask MENU_MASK = MenuStateCtrl.MenuMask.SubMenuMain
        | MenuStateCtrl.MenuMask.SubMenuMyChara
        | MenuStateCtrl.MenuMask.SubMenuProp
        | MenuStateCtrl.MenuMask.SubMenuMake
        | MenuStateCtrl.MenuMask.SubMenuMyHome
        | MenuStateCtrl.MenuMask.SubMenuBack
        | MenuStateCtrl.MenuMask.SubMenuReturn
        | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
        | MenuStateCtrl.MenuMask.FieldMain
        | MenuStateCtrl.MenuMask.FieldCamp
        | MenuStateCtrl.MenuMask.FieldMenuSubSearch
        | MenuStateCtrl.MenuMask.FieldMenuSubHeal
        | MenuStateCtrl.MenuMask.FieldMenuSubShop
        | MenuStateCtrl.MenuMask.FieldMenuSubTicket
        | MenuStateCtrl.MenuMask.FieldMenuSubBanner;

    /// <summary>
    /// Selects the layout branch in UpdateState and the stamina cost in UseStaminaPoint. None
    /// matches neither branch, so UpdateState then leaves every icon hidden.
    /// </summary>
    private MenuMode m_mode;

    [SerializeField]
    private GameObject m_HealParent;
    [SerializeField]
    private GameObject m_SearchParent;
    [SerializeField]
    private GameObject m_ShopParent;
    [SerializeField]
    private GameObject m_TicketParent;
    [SerializeField]
    private GameObject m_GrabossParent;
    [SerializeField]
    private GameObject m_ReturnParent;
    [SerializeField]
    private UISprite   m_GrabossSprite;

    [SerializeField]
    private MenuCommonButton m_ButtonHeal;
    [SerializeField]
    private UISprite         m_ButtonHealCovor;
    [SerializeField]
    private MenuCommonButton m_ButtonSearch;
    [SerializeField]
    private MenuCommonButton m_ButtonShop;
    [SerializeField]
    private MenuCommonButton m_ButtonTicket;
    [SerializeField]
    private UISprite         m_SpriteMenuBg;
    [SerializeField]
    private UISprite         m_StoryBalloon;
    [SerializeField]
    private GameObject       m_CampButton;

    public MenuMode Mode
    {
        get
        {
            return this.m_mode;
        }
        // Setting the mode does not rebuild the layout; UpdateState must be called, or run from
        // OnEnable or Start, for it to take effect.
        set
        {
            this.m_mode = value;
        }
    }

	public System.Action OnBattleSearch    { get; set; }
    public System.Action OnTicketMenu      { get; set; }
    public System.Action OnReturnDungeon   { get; set; }

    public GameObject     ResumeMenu       { get; set; }
    public MenuStaminaWindow StaminaWindow { get; set; }

    /// <summary>
    /// Built in Awake. UpdateState uses it to hide every button parent before it shows the ones
    /// that apply.
    /// </summary>
    private GameObject[] m_icon_table;

    private bool m_is_enable_graboss = false;
    /// <summary>
    /// Read only in the Dungeon branch of UpdateState, where it is one of the conditions for
    /// showing the camp button.
    /// </summary>
    private bool m_is_enable_camp = true;
    private bool m_is_enable_ticket = false;

	private bool m_is_show_battle_search_menu = false;

    public bool IsEnableGraboss
    {
        get
        {
            return this.m_is_enable_graboss;
        }
        set
        {
            // Like IsEnableTicket and IsEnableCamp, this rebuilds the layout only when the value
            // actually changes, so setting the same value again costs nothing.
            bool is_enable = (value != this.m_is_enable_graboss);
            this.m_is_enable_graboss = value;
            if (is_enable)
            {
                this.UpdateState();
            }
        }
    }

    public bool IsEnableTicket
    {
        get
        {
            return this.m_is_enable_ticket;
        }
        set
        {
            bool is_enable = (value != this.m_is_enable_ticket);
            this.m_is_enable_ticket = value;
            if (is_enable)
            {
                this.UpdateState();
            }
        }
    }

    public bool IsEnableCamp
    {
        get
        {
            return this.m_is_enable_camp;
        }
        set
        {
            bool is_enable = (value != this.m_is_enable_camp);
            this.m_is_enable_camp = value;
            if (is_enable)
            {
                this.UpdateState();
            }
        }
    }
    
	public bool IsShowBattleSearchMenu { get { return this.m_is_show_battle_search_menu; } }

    void Awake()
    {
        this.m_icon_table = new GameObject[]
        {
            this.m_HealParent,
            this.m_SearchParent,
            this.m_ShopParent,
            this.m_TicketParent,
            this.m_GrabossParent,
            this.m_ReturnParent,
        };
    }

    /// <summary>
    /// UpdateState runs on every enable and again once at Start. On first activation the layout is
    /// therefore built twice.
    /// </summary>
    void OnEnable()
    {
        this.UpdateState();
    }
    
    void Start()
    {
        this.UpdateState();
    }

    void OnDestroy()
    {
        // m_ShopScript is non-null only while RunShop has a shop open, so a shop left open when
        // this menu dies is destroyed with it.
        if (null != this.m_ShopScript)
        {
            UnityEngine.GameObject.Destroy(this.m_ShopScript.gameObject);
            this.m_ShopScript = null;
        }
    }

    /// <summary>
    /// Stepped by hand in Update, so its coroutines advance only while this component is enabled
    /// and updating.
    /// </summary>
    Coroutiner m_coroutiner = new Coroutiner();

    void Update()
    {
        m_coroutiner.MoveNext();

        // At 60 fps this is 0.25 per frame, so a full fade of the background takes about four
        // frames.
        float delta = Time.deltaTime * 30f * 0.5f;
        if (MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.FieldMenuSub)
            == MenuStateCtrl.MenuState.Hide)
        {
            this.m_SpriteMenuBg.alpha = Mathf.Max(this.m_SpriteMenuBg.alpha - delta, 0);
        }
        else
        {
            this.m_SpriteMenuBg.alpha = Mathf.Min(this.m_SpriteMenuBg.alpha + delta, 1f);
        }

        // Evaluated every frame, so the search button locks or unlocks as soon as stamina crosses
        // the field or dungeon cost.
        if (PlayDataManager.PlayerData.IsEnableStaminaPoint(this.UseStaminaPoint))
        {
            MenuStateCtrl.ReSetMenuStateLock(MenuStateCtrl.MenuMask.FieldMenuSubSearch);
        }
        else
        {
            MenuStateCtrl.SetMenuStateLock(MenuStateCtrl.MenuMask.FieldMenuSubSearch);
        }

        // The Graboss pulse started in UpdateState plays only while the sub-menu as a whole is in
        // the Show state.
        if (this.m_GrabossParent.activeSelf)
        {
            TweenColor tween = this.m_GrabossSprite.GetComponent<TweenColor>();
            if (tween != null)
            {
                bool enable = (MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.FieldMenuSub) == MenuStateCtrl.MenuState.Show);
                Common.Utility.SetEnabled(tween, enable);
            }
        }

        // Applied every frame, so the panel follows the stamina window offset as soon as the
        // window shows or hides.
        this.transform.localPosition = this.ParentPosision;
    }

    void LateUpdate()
    {
        // Keeps the heal cover's colour and enabled flag matched to the heal button's shadow each
        // frame.
        if (m_ButtonHealCovor != null)
        {
            var sprite = m_ButtonHealCovor;
            sprite.color = m_ButtonHeal.ShadowBase.color;
            if (m_ButtonHealCovor.enabled != m_ButtonHeal.ShadowBase.enabled)
            {
                m_ButtonHealCovor.enabled = m_ButtonHeal.ShadowBase.enabled;
            }
        }
    }

    void OnButtonClick(GameObject _obj)
    {
        // In Field mode, clicks are ignored while FieldEvent still has stacked events.
        if (this.m_mode == MenuMode.Field && FieldEvent.IsExistStackEvent())
        {
            return;
        }

        // Dispatch depends on the clicked GameObject's name, so renaming a button in the scene
        // silently cuts it off.
        switch (_obj.name)
        {
            case "btn_auto_cure": // 自動回復
                m_coroutiner.StartImmediate(CheckHeal());
                break;

            case "btn_battle": // バトル突入
                // A battle search is not started while the resume menu is shown.
                if (this.ResumeMenu != null && this.ResumeMenu.activeSelf)
                {
                    break;
                }
                m_coroutiner.StartImmediate(CheckSearch());
                break;

            case "btn_shop": // ショップ　
                m_coroutiner.StartImmediate(
                    this.RunShop(ShopScript.SHOP_MODE.BUY,
                                 GDSShopConfig.GetShopId(100u, 0u)));
                break;

            case "Camp":
                // The callback's bool return value is not used here.
                if (this.CallBackCampButton != null)
                {
                    this.CallBackCampButton(_obj);
                }
                break;

            case "btn_graboss":
                if (this.OnTicketMenu != null)
                {
                    this.OnTicketMenu();
                }
                break;

            case "btn_return":
                if (this.OnReturnDungeon != null)
                {
                    this.OnReturnDungeon();
                }
                break;
        }

    }

    /// <summary>
    /// Hides every icon, then in Field mode lays out search, then ticket (or Graboss if ticket is
    /// off), heal and return left to right. For example, search, heal and return sit at x 8, 136
    /// and 264, and the background is scaled to 136+256=392. Dungeon mode uses fixed slots for shop
    /// and heal instead.
    /// </summary>
    public void UpdateState()
    {
        foreach (var icon in this.m_icon_table)
        {
            Common.Utility.SetActive(icon, false);
        }

        if (this.m_mode == MenuMode.Field)
        {
            List<GameObject> list = new List<GameObject>();
            list.Add(this.m_SearchParent);
            if (this.IsEnableTicket)
            {
                list.Add(this.m_TicketParent);
            }
            else if (this.IsEnableGraboss)
            {
                // Pulses the Graboss sprite between white and doubled white in a ping-pong loop;
                // Update enables or disables this tween by menu state.
                TweenColor color = TweenColor.Begin(this.m_GrabossSprite.gameObject, 1f, new Color(2f, 2f, 2f));
                color.from = Color.white;

                color.method = UITweener.Method.EaseInOut;
                color.style = UITweener.Style.PingPong;
                color.Reset();

                list.Add(this.m_GrabossParent);
            }
			if( this.IsEnableHeal )
			{
				list.Add(this.m_HealParent);
			}
            if (this.IsEnableReturn)
            {
                list.Add(this.m_ReturnParent);
            }

            for (int i = 0; i < list.Count; ++i)
            {
                Common.Utility.SetActive(list[i], true);
                // Each button is 128 units to the right of the previous one, starting from slot 0.
                list[i].transform.localPosition = this.BTN_POS[0] + new Vector3(128.0f * i, 0);
            }
            Common.Utility.SetActive(this.m_SpriteMenuBg, true);
            // Background width grows by 128 for each button after the first, starting from
            // BG_SCL[0].
            this.m_SpriteMenuBg.transform.localScale = this.BG_SCL[0] + new Vector3(128 * (list.Count - 1), 0);

            if (this.IsEnableHeal)
            {
                // The heal cover shows when the party's average HP ratio is at or below 0.8.
                Common.Utility.SetActive(this.m_ButtonHealCovor, this.IsReciveDamage());
            }

            // Set when any view destination of the active parent story quest, or of the child
            // story quest as a fallback, has an area base but no map base. That decides whether
            // the story balloon shows.
            bool back_storyballoon_on = false;

            GDDQuestStatus.ActiveStatus quest_info = null;
            quest_info = PlayDataManager.QuestStatus.ActiveStatusList[GDDQuestStatus.ACTIVE_PARENT_STORY_QUEST_IDX];
            if (quest_info != null)
            {
                var quest = GameDataManager.QuestConfig.SearchQuestConfig(quest_info.quest_id);
                var active_quest = PlayDataManager.QuestStatus.SearchActiveStatus(quest_info.quest_id);
                GDSQuestConfig.Phase phase = null;
                if( quest != null && active_quest != null )
                {
                    // If either the quest config or the active status is missing, phase stays null
                    // and is passed to GetViewDestinationsID as null.
                    phase = quest.SearchPhase((byte)active_quest.phase_no);
                }
                var destinations = QuestUtil.GetViewDestinationsID(quest_info.quest_id, true, phase);
                foreach (uint destination in destinations)
                {
                    GDSMapConfig.MapBase map         = GameDataManager.MapConfig.SearchMapBase(destination);
                    GDSMapConfig.AreaBase map_area   = GameDataManager.MapConfig.SearchAreaBase(destination);
                    if (map == null && map_area != null)
                    {
                        back_storyballoon_on = true;
                        break;
                    }
                }
            }

            if (!back_storyballoon_on)
            {
                // The child story quest is checked only when the parent quest produced no match.
                quest_info = PlayDataManager.QuestStatus.ActiveStatusList[GDDQuestStatus.ACTIVE_CHILD_STORY_QUEST_IDX];
                if (quest_info != null)
                {
                    var quest = GameDataManager.QuestConfig.SearchQuestConfig(quest_info.quest_id);
                    var active_quest = PlayDataManager.QuestStatus.SearchActiveStatus(quest_info.quest_id);
                    GDSQuestConfig.Phase phase = null;
                    if( quest != null && active_quest != null )
                    {
                        phase = quest.SearchPhase((byte)active_quest.phase_no);
                    }
                    var destinations = QuestUtil.GetViewDestinationsID(quest_info.quest_id, false, phase);
                    foreach (uint destination in destinations)
                    {
                        GDSMapConfig.MapBase map         = GameDataManager.MapConfig.SearchMapBase(destination);
                        GDSMapConfig.AreaBase map_area   = GameDataManager.MapConfig.SearchAreaBase(destination);
                        if (map == null && map_area != null)
                        {
                            back_storyballoon_on = true;
                            break;
                        }
                    }
                }
            }

            if (back_storyballoon_on)
            {
                Common.Utility.SetActive(this.m_StoryBalloon, true );
            }
            else
            {
                Common.Utility.SetActive(this.m_StoryBalloon, false );
            }

            // In Field mode the camp button is always hidden.
            Common.Utility.SetActive(this.m_CampButton, false);

        }
        else if (this.m_mode == MenuMode.Dungeon)
        {
            // In Dungeon mode, shop takes slot 0 and heal takes slot 1; the search button is not
            // shown.
            this.m_HealParent.transform.localPosition = this.BTN_POS[1];
            this.m_ShopParent.transform.localPosition = this.BTN_POS[0];
            Common.Utility.SetActive(this.m_SpriteMenuBg, true);

            Common.Utility.SetActive(this.m_SearchParent, false);
            Common.Utility.SetActive(this.m_ShopParent, true);

            if (this.IsEnableHeal)
            {
                // BG_SCL[1] covers two buttons (shop and heal) and BG_SCL[0] covers shop alone.
                this.m_SpriteMenuBg.transform.localScale = this.BG_SCL[1];
                Common.Utility.SetActive(this.m_HealParent, true);
                Common.Utility.SetActive(this.m_ButtonHealCovor, this.IsReciveDamage());
            }
            else
            {
                this.m_SpriteMenuBg.transform.localScale = this.BG_SCL[0];
                Common.Utility.SetActive(this.m_HealParent, false);
            }

			if( this.m_CampButton != null )
			{
				bool camp_enable = false;
                camp_enable = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_IS_ENABLE_CAMP);       
                // The camp button shows only when three things hold: the IsEnableCamp flag, a
                // CallBackCampButton being assigned, and the camp local bit flag.
                Common.Utility.SetActive(this.m_CampButton, this.m_is_enable_camp && (this.CallBackCampButton != null) && camp_enable);
			}
        }
    }

    /// <summary>
    /// The two slots are 128 apart on x, the same step Field mode uses between buttons.
    /// </summary>
    readonly Vector3[] BTN_POS = new Vector3[]
    {
        new Vector3(8, -784),
        new Vector3(136, -784),
    };

    /// <summary>
    /// Widths for one and two buttons; they differ by the same 128-unit step.
    /// </summary>
    readonly Vector3[] BG_SCL = new Vector3[]
    {
        new Vector3(136, 128, 1),
        new Vector3(264, 128, 1),
    };

    bool IsEnableHeal
    {
        get
        {
            // Heal is available when UseHealItemAuto, given the priority item list, returns at
            // least one use entry.
            GDDPlayerData.ItemUseInfo[] use_infos = PlayDataManager.PlayerData.UseHealItemAuto(this.HealItemList());
            return use_infos.Length > 0;
        }
    }

    bool IsEnableReturn
    {
        get
        {
            // Return is offered whenever a continue dungeon id is set, meaning it is non-zero.
            return !(PlayDataManager.DungeonStatus.ContinueDungeonId == 0);
        }
    }

    int UseStaminaPoint
    {
        get
        {
            if (this.Mode == MenuMode.Dungeon)
            {
                // The stamina cost of a battle depends on the mode. CheckSearch and the per-frame
                // search lock both use this value.
                return GameDataManager.OutSideParam.Param.delta_stamina_point_dungeon_battle_point;
            }
            else
            {
                return GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point;
            }
        }
    }

    [SerializeField]
    Vector3 m_ParentOfsStamina = new Vector3(0, 234);
    [SerializeField]
    Vector3 m_ParentOfsStamina2 = new Vector3(0, 150);
    [SerializeField]
    Vector3 m_ParentPosDungeon = new Vector3(0, 80);
    /// <summary>
    /// True from the moment DisableBackMenu hides a showing stamina window until EnableBackMenu, so
    /// ParentPosision keeps the raised offset while the window is temporarily gone.
    /// </summary>
    bool m_is_hide_stamina_window;


    Vector3 ParentPosision
    {
        get
        {
            if (this.Mode == MenuMode.Dungeon)
            {
                Vector3 ret = this.m_ParentPosDungeon;
                // With the default values, the dungeon panel sits at (0,80), or at (0,314) while
                // the stamina window is shown or temporarily hidden.
                if (this.StaminaWindow.IsShow || this.m_is_hide_stamina_window)
                {
                    ret += this.m_ParentOfsStamina;
                }
                return ret;
            }
            else
            {
                Vector3 ret = Vector3.zero;
                if (this.StaminaWindow.IsShow || this.m_is_hide_stamina_window)
                {
                    // With the default values, the field panel sits at zero, or at (0,150) under
                    // the same stamina condition.
                    ret += this.m_ParentOfsStamina2;
                }
                return ret;
            }
        }
    }
    
    System.Collections.IEnumerator CheckSearch()
    {
        // With too little stamina nothing opens; the search lock in Update normally prevents
        // reaching this point.
        if (!PlayDataManager.PlayerData.IsEnableStaminaPoint(this.UseStaminaPoint))
        {
            yield break;
        }

        this.DisableBackMenu();
		this.m_is_show_battle_search_menu = true;


        MenuYesNoWindow yes_no_window;
        yes_no_window = MenuResourceManager.CreateGameObject("YesNoWindow").GetComponent<MenuYesNoWindow>();
        yes_no_window.ResetParam();
        yes_no_window.Window.transform.localPosition = new Vector3(320, -728f, 0);
        yes_no_window.WinSpr.transform.localScale = new Vector3(506, 146, 1);
        yes_no_window.WinText.text = GameDataManager.SystemText.SearchTextString("field_sub_search_check");
        yes_no_window.IsAutoResize = true;
        // The window's own coroutine runs on the same Coroutiner, and this coroutine waits for it
        // by polling its id once per frame.
        int id = this.m_coroutiner.Start(yes_no_window.ShowWindow());
        while (this.m_coroutiner.IsExist(id))
        {
            yield return null;
        }

        bool result = yes_no_window.Result;
        // Result is read before DestroyImmediate, because the component cannot be used once it is
        // destroyed.
        GameObject.DestroyImmediate(yes_no_window.gameObject);

        if (result)
        {
            if (this.OnBattleSearch != null)
            {
                this.OnBattleSearch();
            }
        }
		this.m_is_show_battle_search_menu = false;

        this.EnableBackMenu();
    }

    /// <summary>
    /// 自動回復: UseHealItemAuto が割り出した回復アイテムを使い、サーバーへ送ってからパーティに反映する
    /// </summary>
    System.Collections.IEnumerator CheckHeal()
    {
        // Recomputes the use list at click time rather than reusing IsEnableHeal's result.
        GDDPlayerData.ItemUseInfo[] use_infos = PlayDataManager.PlayerData.UseHealItemAuto(this.HealItemList());
        if (use_infos == null || use_infos.Length == 0)
        {
            yield break;
        }

        this.DisableBackMenu();
        foreach (GDDPlayerData.ItemUseInfo info in use_infos)
        {
            bool is_ok = false;
            // Only the first target key of each entry is sent to the server, together with the
            // entry's total use count.
            foreach (int target in info.m_use_table.Keys)
            {
                yield return MenuGameDataUtil.SendItemUseCoroutine(info.m_item_id, info.m_use_num,
                    PlayDataManager.PlayerData.PartyStatus[target], (b) => { is_ok = b; });
                break;
            }
            // A failed send stops processing any further entries. The loop is left, and
            // EnableBackMenu below still runs.
            if (!is_ok)
            {
                break;
            }
            // After a successful send, the item is applied locally once per counted use. For
            // example, the table {0:2, 2:1} heals member 0 twice and member 2 once.
            foreach (KeyValuePair<int, int> use in info.m_use_table)
            {
                for (int i = 0; i < use.Value; ++i)
                {
                    PlayDataManager.PlayerData.PartyStatus[use.Key].UseHealItem(info.m_item_id);
                }
            }
        }
        this.EnableBackMenu();
    }

    uint[] HealItemList()
    {
        // Item ids keep the order of HealPriorityInfoArray, which UseHealItemAuto receives as its
        // priority list.
        List<uint> list = new List<uint>();

        foreach (var item in GameDataManager.BattleItemPriority.HealPriorityInfoArray)
        {
            list.Add(item.item_id);
        }

        return list.ToArray();
    }
    
    void DisableBackMenu()
    {
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain
            | MenuStateCtrl.MenuMask.SubMenuMyChara
            | MenuStateCtrl.MenuMask.SubMenuProp
            | MenuStateCtrl.MenuMask.SubMenuMake
            | MenuStateCtrl.MenuMask.SubMenuMyHome
            | MenuStateCtrl.MenuMask.SubMenuBack
            | MenuStateCtrl.MenuMask.SubMenuReturn
            | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
            | MenuStateCtrl.MenuMask.FieldMain
            | MenuStateCtrl.MenuMask.FieldCamp
            | MenuStateCtrl.MenuMask.FieldMenuSubSearch
            | MenuStateCtrl.MenuMask.FieldMenuSubHeal
            | MenuStateCtrl.MenuMask.FieldMenuSubShop
            | MenuStateCtrl.MenuMask.FieldMenuSubTicket
            | MenuStateCtrl.MenuMask.FieldMenuSubBanner
            );

        // A stamina window hidden here is remembered, so ParentPosision keeps its offset and
        // EnableBackMenu can decide whether to show it again.
        if (this.StaminaWindow != null && StaminaWindow.IsShow)
        {
            this.StaminaWindow.Hide();
            this.m_is_hide_stamina_window = true;
        }
    }

    void EnableBackMenu()
    {
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain
            | MenuStateCtrl.MenuMask.SubMenuMyChara
            | MenuStateCtrl.MenuMask.SubMenuProp
            | MenuStateCtrl.MenuMask.SubMenuMake
            | MenuStateCtrl.MenuMask.SubMenuMyHome
            | MenuStateCtrl.MenuMask.SubMenuBack
            | MenuStateCtrl.MenuMask.SubMenuReturn
            | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
            | MenuStateCtrl.MenuMask.FieldMain
            | MenuStateCtrl.MenuMask.FieldCamp
            | MenuStateCtrl.MenuMask.FieldMenuSubSearch
            | MenuStateCtrl.MenuMask.FieldMenuSubHeal
            | MenuStateCtrl.MenuMask.FieldMenuSubShop
            | MenuStateCtrl.MenuMask.FieldMenuSubTicket
            | MenuStateCtrl.MenuMask.FieldMenuSubBanner
            );

        // The stamina window comes back only if stamina is still short of the cost; otherwise it
        // stays hidden.
        if (this.StaminaWindow != null && !PlayDataManager.PlayerData.IsEnableStaminaPoint(this.UseStaminaPoint))
        {
            this.StaminaWindow.Show(0.3f);
        }
        this.m_is_hide_stamina_window = false;
    }

    private bool IsReciveDamage()
    {
        float hp_sum = 0;
        // Averages each member's own HP ratio rather than total HP. For example, members at
        // 100/100 and 50/100 give (1+0.5)/2 = 0.75, which counts as damaged.
        for (int i = 0; i < PlayDataManager.PlayerData.PartyNum; ++i)
        {
            GDDCharaStatus status = PlayDataManager.PlayerData.PartyStatus[i];
            hp_sum += (status.NowHp / (float)status.MaxHp);
        }

        var average = hp_sum / PlayDataManager.PlayerData.PartyNum;
        return average <= 0.8f;
    }

    /// <summary>
    /// Non-null only while RunShop has a shop running, which lets OnDestroy clean it up.
    /// </summary>
    ShopScript m_ShopScript;

    // ショップ起動する
    System.Collections.IEnumerator RunShop(ShopScript.SHOP_MODE _shop_mode, uint _shop_id)
    {
        // Input is blocked during the fade-out, then enabled again while the shop itself runs.
        GameManager.DisableUIControl();
        MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
        while (MenuFade.IsPlaying())
        {
            yield return null;
        }
        ControlMessage.Close();
        NoticeBanner.PushBaseText(NoticeBanner.MsgType.DungeonShop);

        GameObject shopGameObject = new GameObject("Shop");
        var shop = shopGameObject.AddComponent<ShopScript>();
        this.m_ShopScript = shop;
        
        GameManager.EnableUIControl();
        shop.Run(_shop_mode, _shop_id, this.transform.root.gameObject);
        while (shop.IsBusy)
        {
            yield return null;
        }
        GameManager.DisableUIControl();
        // Destroy is deferred to the end of the frame, so the yield after it lets the shop object
        // go before the banner pops and the fade-in starts.
        UnityEngine.GameObject.Destroy(shopGameObject);
        this.m_ShopScript = null;
        yield return null;

        NoticeBanner.PopBaseText();

        MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
        while (MenuFade.IsPlaying())
        {
            yield return null;
        }
        GameManager.EnableUIControl();

        // Rebuilds the buttons after the shop closes.
        this.UpdateState();
    }

    /// <summary>
    /// Used both by the "Camp" click and by the Dungeon camp visibility check; leaving it null
    /// hides the camp button in Dungeon mode.
    /// </summary>
    public System.Func<GameObject, bool> CallBackCampButton = null;

    [System.Serializable]
    public enum MenuMode
    {
        None = 0,
        Field = 1,
        Dungeon = 2,
    }
}
