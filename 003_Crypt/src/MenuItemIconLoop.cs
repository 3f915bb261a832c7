/*
 * Drives the item menu's scrolling icon list: it maps item category, type and parameters to
 * integer sort keys, starts and ends the tab, and runs per-frame input checks. Two pop-up flows,
 * the sort-type window and the bag-extension window, each run as coroutines started through
 * m_main. Each flow is guarded by its own state enum. A click moves the state from NONE to IN, the
 * open animation ends at TOP, and a choice moves it to TYPE. The back key moves it to OUT, and the
 * End coroutine returns it to NONE. OnBackEvent and the per-frame long-press check read these
 * states to decide whether input is allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public partial class MenuItemIconLoop : MenuItemTabLoop
{
    private const string RES_NAME_CHARA = "MainMenuChara";
    private const string EFFECT_FIGURE_BACKGROUND = "eo002200";
    public const string PRIZE_IN_BAG_PREFAB = "PrizeInBag";
    private const int PRIZE_IN_BAG_DEPTH = 43;
    public const string CHARA_MAKE_PREFAB = "SceneCharaMake";
    public const string MENU_BATTLE_RESULT_PREFAB = "MenuBattleResult";

    /// <summary>
    /// ToArray builds a new array on every read, so resizing or reassigning entries in the returned
    /// array never changes m_ItemInfo itself.
    /// </summary>
    public MenuItemIconLoop.MENU_ITEM_INFO[] ItemInfo { get { return this.m_ItemInfo.ToArray(); } }
    protected MainMenuItemIcon[] m_icon_list;
    protected DefMenuItemScript.ITEM_INVAGG_TYPE m_item_agg_type;
    public int m_CurrentItemIndex;
    public int m_BuyCount;
    /// <summary>
    /// Seconds the current press has been held, added to each frame in OnUpdate while
    /// m_PressItemIndex is not -1.
    /// </summary>
    public float m_PressItemKeepTime;
    public Boolean m_IgnoreClick;
    public Boolean m_ReserveIgnoreClick;
    public Single m_ScrollAmount;
    protected List<MenuItemSeparator> m_separator_list = new List<MenuItemSeparator>();
    protected UnityEngine.Vector3 m_scroll_pos = UnityEngine.Vector3.zero;
    protected UnityEngine.Vector4 m_scroll_range = UnityEngine.Vector4.zero;
    private UnityEngine.Vector3 m_touchWaitSize = UnityEngine.Vector3.one;
    protected DefMenuItemScript.SORT_TYPE m_sort_type = DefMenuItemScript.SORT_TYPE.NONE;
    protected List<MenuItemIconLoop.MENU_ITEM_INFO> m_ItemInfo = new List<MenuItemIconLoop.MENU_ITEM_INFO>();
    public MenuItemIconLoop.MENU_ITEM_INFO m_CurrentItemInfo = new MenuItemIconLoop.MENU_ITEM_INFO();
    /// <summary>
    /// -1 means no press is pending; any other value is the index handed to PickupTidyItem once the
    /// hold passes the threshold.
    /// </summary>
    public Int32 m_PressItemIndex = -1;
    private static GDSItemConfig.TYPE[] s_all_important_type_list = new GDSItemConfig.TYPE[] {
        GDSItemConfig.TYPE.CONSUME_OTHER,
        GDSItemConfig.TYPE.PRESENT,
        GDSItemConfig.TYPE.WHIP,
        GDSItemConfig.TYPE.CUDGEL,
        GDSItemConfig.TYPE.STICK,
        GDSItemConfig.TYPE.HARP,
        GDSItemConfig.TYPE.WEAPON_MAX,
        GDSItemConfig.TYPE.KEY,
        GDSItemConfig.TYPE.RIDE,
        GDSItemConfig.TYPE.CHARA_REMAKE,
        GDSItemConfig.TYPE.ACTION_CARD,
    };

    /// <summary>
    /// One state per sub-window or flow; NONE means that flow is idle, and handlers refuse new
    /// input while their flow is in any other state.
    /// </summary>
    private SORT_STATE SortState = SORT_STATE.NONE;
    private BAG_EXTEND_STATE BagExtendState = BAG_EXTEND_STATE.NONE;
    private USE_STATE UseState = USE_STATE.NONE;
    private DIV_STATE DivState = DIV_STATE.NONE;
    private DISCARD_STATE DiscardState = DISCARD_STATE.NONE;
    private PUT_STATE PutState = PUT_STATE.NONE;
    private TAKE_STATE TakeState = TAKE_STATE.NONE;
    private SELECT_STATE SelectState = SELECT_STATE.NONE;

    public TexMergeCtx MergeCtx { get; private set; }

    /// <summary>
    /// Maps an item to a sort category, either a named category or a value built from the raw type.
    /// Consume items use a fixed table. Weapons and armor have their own rules, and anything
    /// unmatched, including all MATERIAL items, falls back to the type's own enum value cast
    /// across.
    /// </summary>
    private DefMenuItemScript.SORT_CATEGORY GetSortCategory(GDSItemConfig.CATEGORY _item_ctgy, GDSItemConfig.TYPE _item_type, uint _no, uint _variation)
    {
        switch (_item_ctgy)
        {
            // Consume types not listed here break out of both switches and reach the fallback
            // cast.
            case GDSItemConfig.CATEGORY.CONSUME:
                switch (_item_type)
                {
                    case GDSItemConfig.TYPE.CHARGE: return DefMenuItemScript.SORT_CATEGORY.CHARGE;
                    case GDSItemConfig.TYPE.MASHROOM: return DefMenuItemScript.SORT_CATEGORY.MASHROOM;
                    case GDSItemConfig.TYPE.PRESENT: return DefMenuItemScript.SORT_CATEGORY.PRESENT;
                    case GDSItemConfig.TYPE.MAGIC_SHINE: return DefMenuItemScript.SORT_CATEGORY.MAGIC_SHINE;
                    case GDSItemConfig.TYPE.CONSUME_QUEST: return DefMenuItemScript.SORT_CATEGORY.STORY_QUEST;
                    case GDSItemConfig.TYPE.MATERIAL_OTHER: return DefMenuItemScript.SORT_CATEGORY.MATERIAL_OTHER;
                    default: break;
                }
                break;
            case GDSItemConfig.CATEGORY.MATERIAL:
                break;
            // Every weapon path returns inside this case, so weapons never reach the fallback
            // cast.
            case GDSItemConfig.CATEGORY.WEAPON:
                if (_item_type == GDSItemConfig.TYPE.CHARGE) {
                    // CHARGE weapons get a distinct key per item. With a type value t, number 2
                    // and variation 5, the key is t*1000 + 200 + 5 = t*1000 + 205.
                    return (DefMenuItemScript.SORT_CATEGORY)((Int32)_item_type * 1000 + _no * 100 + _variation);
                } else if (_item_type == GDSItemConfig.TYPE.CONSUME_QUEST) {
                    // ペンスイオーブはWEAPONですがクエスト品なので
                    return DefMenuItemScript.SORT_CATEGORY.KEY;
                }
                else if ( _item_type == GDSItemConfig.TYPE.MAGIC_SHINE ) {
                    return DefMenuItemScript.SORT_CATEGORY.MAGIC_SHINE;
                }
                // Other weapon types share one key per type, t*1000, which sorts them after any
                // CHARGE key built with a smaller type value and no number or variation.
                return (DefMenuItemScript.SORT_CATEGORY)((Int32)_item_type * 1000);
            // Armor types outside these four break out and use the raw type as their category.
            case GDSItemConfig.CATEGORY.ARMOR:
                switch (_item_type) {
                    case GDSItemConfig.TYPE.MAGIC_SHINE: return DefMenuItemScript.SORT_CATEGORY.MAGIC_SHINE;
                    case GDSItemConfig.TYPE.CONSUME_QUEST: return DefMenuItemScript.SORT_CATEGORY.KEY;
                    case GDSItemConfig.TYPE.MATERIAL_OTHER: return DefMenuItemScript.SORT_CATEGORY.BODYSET;
                    case GDSItemConfig.TYPE.AXE: return DefMenuItemScript.SORT_CATEGORY.NECK_UNDER;
                    default: break;
                }
                break;
            default:
                break;
        }
        return (DefMenuItemScript.SORT_CATEGORY)_item_type;
    }

    /// <summary>
    /// Combines category and parameter into one integer. For example, category 7 with parameter 25
    /// gives 7*10000 + 25 = 70025, so items group by category first and by parameter inside each
    /// group.
    /// </summary>
    private Int32 GetSortCategoryOrder(GDSItemConfig.CATEGORY _item_ctgy, GDSItemConfig.TYPE _item_type, uint _no, uint _variation, Int16 _param)
    {
        return (Int32)GetSortCategory(_item_ctgy, _item_type, _no, _variation) * 10000 + _param;
    }

    /// <summary>
    /// Builds a strength sort key for weapons and armor; every other category returns 0 and so
    /// ties.
    /// </summary>
    private Int32 GetSortStrengthOrder(GDSItemConfig.CATEGORY _item_ctgy, GDSItemConfig.TYPE _item_type, uint _no, uint _variation, Int16 _equip_param)
    {
        switch (_item_ctgy)
        {
            case GDSItemConfig.CATEGORY.WEAPON:
                {
                    // Stays 0 for non-CHARGE weapons, so within their group only the equip
                    // parameter orders them.
                    Int32 wonderful_order = 0;
                    if (_item_type == GDSItemConfig.TYPE.CHARGE)
                    {
                        // Reverses the variation so higher variations sort first. Variation 3
                        // gives 96, and variation 120 gives -21, which is clamped to 0.
                        wonderful_order = (99 - (int)_variation);
                        if (99 < wonderful_order) { wonderful_order = 99; }
                        if (wonderful_order < 0) { wonderful_order = 0; }
                        // Appends the item number as the last digit. With variation 3 and number 2
                        // this gives 96*10 + 2 = 962.
                        wonderful_order = wonderful_order * 10 + (int)_no;
                    }
                    Int32 weapon_type = (Int32)_item_type;
                    if (_item_type == GDSItemConfig.TYPE.CHARGE) {
                        weapon_type = (Int32)DefMenuItemScript.SORT_CATEGORY.CHARGE;
                    } else if (_item_type == GDSItemConfig.TYPE.MASHROOM) {
                        weapon_type = (Int32)DefMenuItemScript.SORT_CATEGORY.MASHROOM;
                    } else {
                        weapon_type = (Int32)DefMenuItemScript.SORT_CATEGORY.MINE;
                    }
                    // Packs the key as ((group*1000 + order) * 10000) + (9999 - param), so a
                    // higher equip param gives a smaller value and sorts first within a group.
                    // Weapon groups always fall into CHARGE, MASHROOM or MINE; for other types the
                    // type value computed above is overwritten.
                    return ((weapon_type * 1000 + wonderful_order) * 10000 + (9999 - (Int32)_equip_param));
                }
            case GDSItemConfig.CATEGORY.ARMOR:
                // Armor puts strength in the high digits and category in the low ones. Parameter
                // 120 gives 9879*100000 + category, so stronger armor sorts first and ties are
                // broken by category.
                return (((9999 - (Int32)_equip_param) * 100000) + (Int32)GetSortCategory(_item_ctgy, _item_type, _no, _variation));
        }
        return 0;
    }

    private Int32 GetSuitOrder(GDSItemConfig.CATEGORY _item_ctgy, GDSItemConfig.TYPE _item_type, uint _no, uint _variation, uint _name_sort_order)
    {
        switch (_item_ctgy)
        {
            case GDSItemConfig.CATEGORY.ARMOR:
                break;
        }
        return 0;
    }

    public override void OnSetup()
    {
        // Caches the conveyor's starting local position as the scroll position.
        m_scroll_pos = m_main.DragConveyor.transform.localPosition;
    }

    public override void OnStart()
    {
        base.OnStart();
        // The active tab's m_Param is used directly as the LoopIndex category, and it is set
        // before OnRebuildItem runs.
        m_main.SetCategory((DefMenuItemScript.LoopIndex)m_tab.ActiveTab.m_Param);
        this.OnRebuildItem();
        // Clears any press held over from an earlier session, so a pickup cannot fire as soon as
        // the tab opens.
        this.m_PressItemKeepTime = 0.0f;
        this.m_PressItemIndex = (Int32)(-1);
        m_IgnoreClick = false;
        m_ReserveIgnoreClick = false;
    }
    public override void OnEnd()
    {
        // Scroll is saved while the items still exist, before DeleteItem and before base.OnEnd
        // run.
        SaveScroll();

        this.DeleteItem();
        base.OnEnd();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Re-applies tidy animation and light-down states on every frame that they are active.
        if (IsCurrentTidyAnimationState())
        {
            SetCurrentTidyAnimationItemList(true);
        }

        if (IsIconLightDownState())
        {
            SetIconLightDownItemList(true);
        }

        // Long press: the hold time adds up each frame, and after more than 0.3 seconds it fires
        // one pickup attempt.
        if (this.m_PressItemIndex != -1)
        {
            m_PressItemKeepTime += UnityEngine.Time.deltaTime;
            if (m_PressItemKeepTime > 0.3f)
            {
                // The pickup only happens when clicks aren't excluded, the conveyor isn't asleep,
                // UI control is on, and neither the sort nor the bag-extend window is open.
                if ((MenuCommonButton.IsExcludeClickFlag() == false)
                    && (m_main.IsConveyorEventSleep() == false)
                    && (GameManager.IsEnableUIControl() == true)
                    && (SortState == SORT_STATE.NONE)
                    && (BagExtendState == BAG_EXTEND_STATE.NONE))
                {
                    this.PickupTidyItem(this.m_PressItemIndex);
                }
                // Resetting after the threshold, even when the gate blocked the pickup, means one
                // hold fires at most one attempt.
                this.m_PressItemIndex = -1;
                this.m_PressItemKeepTime = 0.0f;
            }
        }

        // While the status panel shows an active use button and no use flow is running, the party
        // use button state is refreshed every frame.
        if ( m_main.ItemStatus != null && m_main.ItemStatus.IsVisible && m_main.ItemStatus.IsUseButtonActive() && UseState == USE_STATE.NONE)
        {
            SetPartyUseButtonEnable();
        }

        // In shop-buy mode each sale icon's buy button stays unclickable until its ButtonWaitCount
        // has counted down by one per frame to 0.
        if( m_main.MenuMode == DefMenuItemScript.Mode.ShopBuy )
        {
            MenuCommonConveyorNode [] conveyor_node_set =
                    m_main.DragConveyor.GetComponentsInChildren<MenuCommonConveyorNode>();

            for( Int32 i = 0; i < conveyor_node_set.Length; i++ )
            {
                ShopSaleIcon button_icon = conveyor_node_set[i].GetComponentInChildren<ShopSaleIcon>();
                if( button_icon == null )
                {
                    continue;
                }

                if( button_icon.ButtonWaitCount > 0 )
                {
                    button_icon.ButtonWaitCount--;
                }
                else
                {
                    // Turning on the collider makes the buy button respond to touches again.
                    button_icon.BuyButton.collider.enabled = true;
                }
            }
        }
    }

    public override void OnItemButtonClick(UnityEngine.GameObject _obj)
    {
        base.OnItemButtonClick(_obj);
    }

    /// <summary>
    /// Handles back from the back button or another caller. Checks run in priority order, and the
    /// first one that matches consumes the event. With _windowOut true, the branches that would end
    /// the whole item menu do nothing.
    /// </summary>
    public void OnBackEvent(bool _windowOut)
    {
		// Back is ignored while the status panel is animating or while a touch-wait or yes/no
		// window is showing.
		if( m_main.ItemStatus != null &&  m_main.ItemStatus.IsInAnime )
			return;
		if( m_main.TouchWaitWindow != null && m_main.TouchWaitWindow.IsShow )
			return;
		if( m_main.YesNoWindow != null && m_main.YesNoWindow.IsShow )
			return;
        // While the sort window is open, back only closes it once it has reached TOP. During IN,
        // TYPE or OUT the event is swallowed, so the closing animation never overlaps an opening
        // or selecting one.
        if (SortState != SORT_STATE.NONE) {
            if (SortState == SORT_STATE.TOP) {
                SortState = SORT_STATE.OUT;
                m_main.StartCoroutine(EndSort());
            }
            return;
        }
        if (BagExtendState != BAG_EXTEND_STATE.NONE)
        {
            if (BagExtendState == BAG_EXTEND_STATE.TOP)
            {
                BagExtendState = BAG_EXTEND_STATE.OUT;
                m_main.StartCoroutine(EndBagExtend());
            }
            return;
        }
        // Divide and discard flows swallow back completely.
        if (DivState != DIV_STATE.NONE)
            return;
		if( DiscardState != DISCARD_STATE.NONE )
			return;
        if (m_main.TidyMode == DefMenuItemScript.TIDY_MODE.MOVE || m_main.TidyMode == DefMenuItemScript.TIDY_MODE.MOVE) {
            return;
        }
        // Shop modes have no status-panel step; back goes straight to ending the menu.
        if (m_main.MenuMode == DefMenuItemScript.Mode.ShopBuy || m_main.MenuMode == DefMenuItemScript.Mode.ShopSell) {
            if (!_windowOut) m_main.StartCoroutine(m_main.EndItemMenu());
        }
        else if (m_main.MenuMode == DefMenuItemScript.Mode.BankPut || m_main.MenuMode == DefMenuItemScript.Mode.BankTake) {
            // Bank modes close the status panel first, and a second back ends the menu.
            if (m_main.ItemStatus.IsVisible) {
                m_main.StartCoroutine(CloseItemStatus());
            } else {
                if (!_windowOut) m_main.StartCoroutine(m_main.EndItemMenu());
            }
        }
        else
        {
            // Select mode follows the same two-step pattern and returns so that the later
            // Normal-mode checks do not run.
            if (m_main.IsSelectMode())
            {
                if (m_main.ItemStatus.IsVisible)
                {
                    m_main.StartCoroutine(CloseItemStatus());
                }
                else
                {
                    if (!_windowOut) m_main.StartCoroutine(m_main.EndItemMenu());
                }
                return;
            }

            // Normal and recipe-material-select modes close an open status panel and stop there.
            if (m_main.MenuMode == DefMenuItemScript.Mode.Normal) {
                if (m_main.ItemStatus.IsVisible)
                {
                    m_main.StartCoroutine(CloseItemStatus());
                    return;
                }
            }
            if(m_main.MenuMode == DefMenuItemScript.Mode.RecipeMaterialSelect )
            {
                if( m_main.ItemStatus.IsVisible )
                {
                    m_main.StartCoroutine(CloseItemStatus());
                    return;
                }
            }

            // Otherwise back ends the use-select screen, or hides the heal view and its fade
            // panel, or, when neither is showing, ends the item menu.
            if (m_main.ItemStatus.IsVisible && m_main.ItemStatus.StatusType == MainMenuItemStatus.STATUS_TYPE.USE_SELECT) {
                OnEndUseSelect();
            }
            else if (m_main.IsShowHeal) {
                FadePanelOut();
                m_main.StartCoroutine(m_main.HideHeal());
            }
            else {
                m_main.StartCoroutine(m_main.EndItemMenu());
            }
        }
    }

    public override void OnBackButtonClick(UnityEngine.GameObject _obj)
    {
        base.OnBackButtonClick(_obj);
        this.OnBackEvent(false);
    }

    public override void OnPrevTabButtonClick(UnityEngine.GameObject _obj)
    {
        base.OnPrevTabButtonClick(_obj);
    }

    public override void OnNextTabButtonClick(UnityEngine.GameObject _obj)
    {
        base.OnNextTabButtonClick(_obj);
    }

    public override void OnSortButtonClick(UnityEngine.GameObject _obj)
    {
        base.OnSortButtonClick(_obj);

        // A second click while the sort flow is in any non-idle state is ignored, so only one
        // PlaySort runs at a time.
        if (SortState != SORT_STATE.NONE)
            return;

        SortState = SORT_STATE.IN;
        m_main.StartCoroutine(PlaySort());
    }

    public override void OnSortTypeButtonClick(UnityEngine.GameObject _obj)
    {
        base.OnSortTypeButtonClick(_obj);

        // Type buttons work only once the sort window has fully opened.
        if (SortState != SORT_STATE.TOP)
            return;
        var button = _obj.GetComponent<MenuCommonButton>();
        if (button != null) {
            for (Int32 i = 0; i < m_main.SortTypeButtonSet.Length; i++) {
                // The clicked button is matched by reference; its index is also its index into
                // SortTypeSet, because PlaySort fills both in the same order.
                if (button == m_main.SortTypeButtonSet[i]) {
                    SortState = SORT_STATE.TYPE;
                    m_main.StartCoroutine(PlaySortType(i));
                    break;
                }
            }
        }
    }

    public override void OnBagExtendButtonClick(UnityEngine.GameObject _obj)
    {
        base.OnBagExtendButtonClick(_obj);

        // Same single-flow guard as the sort button, using BagExtendState.
        if (BagExtendState != BAG_EXTEND_STATE.NONE)
            return;

        BagExtendState = BAG_EXTEND_STATE.IN;
        m_main.StartCoroutine(PlayBagExtend());
    }

    public override void OnBagExtendTypeButtonClick(UnityEngine.GameObject _obj)
    {
        base.OnBagExtendTypeButtonClick(_obj);

        // Type buttons only count at TOP. Index 0 is the consume extension and index 1 the equip
        // extension, matching the buttons set up in PlayBagExtend.
        if (BagExtendState != BAG_EXTEND_STATE.TOP)
            return;
        var button = _obj.GetComponent<MenuCommonButton>();
        if (button != null)
        {
            for (Int32 i = 0; i < m_main.BagExtendTypeButtonSet.Length; i++)
            {
                if (button == m_main.BagExtendTypeButtonSet[i])
                {
                    BagExtendState = BAG_EXTEND_STATE.TYPE;
                    m_main.StartCoroutine(PlayBagExtendType(i));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Shows the dimming panel and raises its alpha from 0 to 1 with Lerp on the progress r that
    /// TimeAnimation reports.
    /// </summary>
    public void FadePanelIn()
    {
        m_main.FadePanel.gameObject.SetActive(true);
        m_main.FadePanel.alpha = 0.0f;
        m_main.StartCoroutine(Common.Enumerator.TimeAnimation(
            (p, r) => {m_main.FadePanel.alpha = UnityEngine.Mathf.Lerp(0f, 1f, r);},
            null, 0.3f, 0.0f, null, null));
    }

    /// <summary>
    /// Deactivates the dimming panel and resets its alpha to 0, then starts the reverse Lerp from 1
    /// to 0.
    /// </summary>
    public void FadePanelOut()
    {
        m_main.FadePanel.gameObject.SetActive(false);
        m_main.FadePanel.alpha = 0.0f;
        m_main.StartCoroutine(Common.Enumerator.TimeAnimation(
            (p, r) => {m_main.FadePanel.alpha = UnityEngine.Mathf.Lerp(1f, 0f, r);},
            null, 0.3f, 0.0f, null, null));
    }

    /// <summary>
    /// Looks up the display label for a sort type; NONE and any unlisted type return String.Empty.
    /// </summary>
    public string GetSortTypeString(DefMenuItemScript.SORT_TYPE _sortType)
    {
        string str = String.Empty;
        switch (_sortType) {
            case DefMenuItemScript.SORT_TYPE.SORT_SET:
                str = GameDataManager.SearchSystemTextString("itm_btn_sort_list", 3);
                break;
            case DefMenuItemScript.SORT_TYPE.SORT_STRENGTH:
                str = GameDataManager.SearchSystemTextString("itm_btn_sort_list", 2);
                break;
            case DefMenuItemScript.SORT_TYPE.SORT_CATEGORY:
                str = GameDataManager.SearchSystemTextString("itm_btn_sort_list", 4);
                break;
            case  DefMenuItemScript.SORT_TYPE.PRICE_HIGH:
                str = GameDataManager.SearchSystemTextString("shop_sort_price_high");
                break;
            case DefMenuItemScript.SORT_TYPE.PRICE_LOW:
                str = GameDataManager.SearchSystemTextString("shop_sort_price_low");
                break;
        }
        return str;
    }

    /// <summary>
    /// Opens the sort window. It lists the sort types that apply to the current aggregate type and
    /// menu mode, then sizes the window to fit them. If only one type applies, it skips the window
    /// and sorts directly.
    /// </summary>
    public IEnumerator PlaySort()
    {
        m_main.OnOpenSubWindow();

        // 暗幕
        FadePanelIn();

        // Clears every slot first, so slots from an earlier, longer list read as NONE and their
        // buttons are hidden below.
        for(Int32 i=0; i < this.m_main.SortTypeSet.Length; i++ )
        {
            m_main.SortTypeSet[i] = DefMenuItemScript.SORT_TYPE.NONE;
        }

        // typeNum counts the filled slots. Equip lists get set and strength, plus category for
        // ALL, WEAPON and ARMOR. Other lists get only set, and shop-buy adds the two price orders,
        // so the count runs from 1 to 5.
        var typeNum = 0;
        if (IsEquipItemAggType()) {
            m_main.SortTypeSet[typeNum++] = DefMenuItemScript.SORT_TYPE.SORT_SET;
            m_main.SortTypeSet[typeNum++] = DefMenuItemScript.SORT_TYPE.SORT_STRENGTH;

            switch (this.m_item_agg_type)
            {
                case DefMenuItemScript.ITEM_INVAGG_TYPE.ALL:
                case DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON:
                case DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR:
                    m_main.SortTypeSet[typeNum++] = DefMenuItemScript.SORT_TYPE.SORT_CATEGORY; break;
            }
        } else {
            m_main.SortTypeSet[typeNum++] = DefMenuItemScript.SORT_TYPE.SORT_SET;
        }
        if( m_main.MenuMode == DefMenuItemScript.Mode.ShopBuy )
        {
            this.m_main.SortTypeSet[typeNum++] = DefMenuItemScript.SORT_TYPE.PRICE_HIGH;
            this.m_main.SortTypeSet[typeNum++] = DefMenuItemScript.SORT_TYPE.PRICE_LOW;
        }
        // With one option there is nothing to choose, as in a non-equip list outside the shop, so
        // that sort runs at once.
        if (typeNum == 1) {
            yield return m_main.StartCoroutine(PlaySortDirect(m_main.SortTypeSet[0]));
            yield break;
        }
        m_main.SetDetailCancelButtonEnable(true, false);
        m_main.SortWindowNode.SetActive(true);
        // Buttons are shown or hidden by whether their slot is filled. The loop stops at the
        // shorter of the two arrays.
        for (var i = 0; i < m_main.SortTypeButtonSet.Length && i < m_main.SortTypeSet.Length; i++) {
            var bActive = m_main.SortTypeSet[i] != DefMenuItemScript.SORT_TYPE.NONE;
            m_main.SortTypeButtonSet[i].gameObject.SetActive(bActive);
        }
        // Only the filled slots get labels; hidden buttons keep their old text.
        for (var i = 0; i < typeNum; i++) {
            var typeString = GetSortTypeString(m_main.SortTypeSet[i]);
            m_main.SortTypeLabelSet[i].text = typeString;
        }
        m_main.SortWindowNode.transform.localPosition = UnityEngine.Vector3.zero;
        // Five options, such as an equip ALL list in shop-buy, make a taller window, so the node
        // is raised 48 units.
        if (typeNum >= 5) {
            m_main.SortWindowNode.transform.localPosition = new UnityEngine.Vector3(0.0f, 48.0f, 0.0f);
        }
        // Plate height grows by 96 per option plus 80. For example, 3 options give 80 + 288 = 368.
        this.m_main.SortWindowPlate.transform.localScale =
            new UnityEngine.Vector3(this.m_main.SortWindowPlate.transform.localScale.x,
                                80.0f + 96.0f * typeNum,
                                this.m_main.SortWindowPlate.transform.localScale.z);

		// The cover collider is centred at minus half the plate height and given the full height.
		// For 368 that is a centre of -184 and a size of 368, which covers the plate as it extends
		// downward.
		this.m_main.SortWindowHideCoverCollider.center =
			new UnityEngine.Vector3( this.m_main.SortWindowHideCoverCollider.center.x,
			                         -this.m_main.SortWindowPlate.transform.localScale.y * 0.5f,
			                         this.m_main.SortWindowHideCoverCollider.center.z);
		
		this.m_main.SortWindowHideCoverCollider.size =
			new UnityEngine.Vector3( this.m_main.SortWindowHideCoverCollider.size.x,
			                        this.m_main.SortWindowPlate.transform.localScale.y,
			                        this.m_main.SortWindowHideCoverCollider.size.z );
		
        yield return m_main.StartCoroutine(MenuUtil.PlayCommonAnimation(m_main.SortWindow, 0));

        // TOP is set only after the open animation finishes, so type buttons and back stay
        // inactive during it.
        SortState = SORT_STATE.TOP;
    }

    /// <summary>
    /// Plays the close animation, then hides the window, removes the fade and frees the flow by
    /// setting NONE last.
    /// </summary>
    public IEnumerator EndSort()
    {
        yield return m_main.StartCoroutine(MenuUtil.PlayCommonAnimation(m_main.SortWindow, 1));

        m_main.SortWindowNode.SetActive(false);
        m_main.SetDetailCancelButtonEnable(false, false);

        FadePanelOut();
        m_main.OnCloseSubWindow();

        SortState = SORT_STATE.NONE;
    }

    /// <summary>
    /// Only BankTake counts as the bank; every other mode, BankPut included, extends the bag.
    /// </summary>
    private bool IsBankBagExtend()
    {
        if (m_main.MenuMode == DefMenuItemScript.Mode.BankTake)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Opens the bag-extension window, filling in the cost, step, purchase counts and current
    /// capacities for the bag or the bank. A running talk event blocks it with a notice instead.
    /// </summary>
    public IEnumerator PlayBagExtend()
    {
        m_main.OnOpenSubWindow();
        // 暗幕
        FadePanelIn();
        if (PlayDataManager.IsRunningTalkEventFlg) {
            // TOP is set while the lock notice shows, so a back press there starts EndBagExtend.
            // After the notice closes, the fade is removed and the state returns to NONE.
            BagExtendState = BAG_EXTEND_STATE.TOP;
            ResetTouchWaitWindow();
            m_main.TouchWaitWindow.IsAutoResize = true;
            m_main.TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString("sys_talk_lock");
            yield return m_main.StartCoroutine(m_main.TouchWaitWindow.Show());
            FadePanelOut();
            m_main.OnCloseSubWindow();
            BagExtendState = BAG_EXTEND_STATE.NONE;
            yield break;
        }

        m_main.SetDetailCancelButtonEnable(true, false);
        m_main.BagExtendNode.SetActive(true);

        var is_bank = IsBankBagExtend();
        m_main.ExtendTitleLabel.text = GameDataManager.SearchSystemTextString(is_bank ? "bag_extend_title_bank" : "bag_extend_title");
        m_main.ExtendCommentLabel.text = string.Format(
            GameDataManager.SearchSystemTextString(is_bank ? "bag_extend_comment_bank" : "bag_extend_comment"),
            GameDataManager.OutSideParam.Param.bag_extend_fairy_coin_num);
        m_main.ExtendConsumeButtonLabel.text = string.Format(
            GameDataManager.SearchSystemTextString("bag_extend_btn_normal"),
            GameDataManager.OutSideParam.Param.bag_extend_num);
        m_main.ExtendEquipButtonLabel.text = string.Format(
            GameDataManager.SearchSystemTextString("bag_extend_btn_equip"),
            GameDataManager.OutSideParam.Param.bag_extend_num);
        m_main.ExtendConsumeFairyLabel.text = GameDataManager.OutSideParam.Param.bag_extend_fairy_coin_num.ToString();
        m_main.ExtendEquipFairyLabel.text = GameDataManager.OutSideParam.Param.bag_extend_fairy_coin_num.ToString();
        UInt32 normal_extend_count = 0;
        UInt32 equip_extend_count = 0;
        // Counts are how many purchases have been made, which is the stored extension amount
        // divided by the step. For example, an extension of 30 with a step of 10 gives 3. When the
        // step is zero both counts stay 0 and the division is skipped. The extensions are kept as
        // bag consume, bag equip, bank consume, bank equip.
        if (GameDataManager.OutSideParam.Param.bag_extend_num != 0) {
            if (!is_bank) {
                normal_extend_count = PlayDataManager.PlayerData.BagExtendInfo.extend[0]/(uint)GameDataManager.OutSideParam.Param.bag_extend_num;
                equip_extend_count = PlayDataManager.PlayerData.BagExtendInfo.extend[1]/(uint)GameDataManager.OutSideParam.Param.bag_extend_num;
            }
            else {
                normal_extend_count = PlayDataManager.PlayerData.BagExtendInfo.extend[2]/(uint)GameDataManager.OutSideParam.Param.bag_extend_num;
                equip_extend_count = PlayDataManager.PlayerData.BagExtendInfo.extend[3]/(uint)GameDataManager.OutSideParam.Param.bag_extend_num;
            }
        }
        // Each purchase button is active only when the player's fairy coins cover the cost and
        // that side's purchase count is still below bag_extend_max.
        MenuUtil.ButtonAction(m_main.BagExtendTypeButtonSet[0], PlayDataManager.PlayerData.FairyCoin >= GameDataManager.OutSideParam.Param.bag_extend_fairy_coin_num && normal_extend_count < GameDataManager.OutSideParam.Param.bag_extend_max);
        MenuUtil.ButtonAction(m_main.BagExtendTypeButtonSet[1], PlayDataManager.PlayerData.FairyCoin >= GameDataManager.OutSideParam.Param.bag_extend_fairy_coin_num && equip_extend_count < GameDataManager.OutSideParam.Param.bag_extend_max);
        // Counts show as purchases so far over the maximum, for example 3/10.
        m_main.ExtendConsumeMaxLabel.text = normal_extend_count.ToString() + "/" + GameDataManager.OutSideParam.Param.bag_extend_max.ToString();
        m_main.ExtendEquipMaxLabel.text = equip_extend_count.ToString() + "/" + GameDataManager.OutSideParam.Param.bag_extend_max.ToString();
        Int32 normal_max_num = 0;
        Int32 equip_max_num = 0;
        // The current capacities are read from the bank inventory categories when extending the
        // bank and from the bag categories otherwise.
        if (!is_bank) {
            normal_max_num = MenuUtil.GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY.NORMAL);
            equip_max_num = MenuUtil.GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY.EQUIP);
        }
        else {
            normal_max_num = MenuUtil.GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY.BANK_NORMAL);
            equip_max_num = MenuUtil.GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY.BANK_EQUIP);
        }
        m_main.ExtendConsumeNumLabel.text = normal_max_num.ToString();
        m_main.ExtendEquipNumLabel.text = equip_max_num.ToString();
        yield return m_main.StartCoroutine(MenuUtil.PlayCommonAnimation(m_main.BagExtend, 0));

        // TOP is reached only after the open animation, enabling the type buttons and back
        // handling.
        BagExtendState = BAG_EXTEND_STATE.TOP;
    }

    /// <summary>
    /// Mirrors EndSort for the bag-extension window: it animates out, hides the node, removes the
    /// fade and ends by setting NONE.
    /// </summary>
    public IEnumerator EndBagExtend()
    {
        yield return m_main.StartCoroutine(MenuUtil.PlayCommonAnimation(m_main.BagExtend, 1));

        m_main.BagExtendNode.SetActive(false);
        m_main.SetDetailCancelButtonEnable(false, false);

        FadePanelOut();
        m_main.OnCloseSubWindow();

        BagExtendState = BAG_EXTEND_STATE.NONE;
    }
}
