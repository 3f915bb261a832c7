/*
 * Drives a menu window that shows one item's details and the action buttons that go with it. A
 * caller fills an ItemParam, or an EquipParam, from inventory or config lookups and passes it to
 * one of the Setup* entry points. Each entry point picks a STATUS_TYPE through SetTypeActive,
 * resets the shared nodes in SetupItemCommon, and then fills either the equipment view (stat
 * comparison, extra skills, set or rank effects, paging) or the normal view (description, stock
 * count, use, split and recipe buttons). Show and Hide are coroutines that run the panel tweens
 * and call OnShow or OnHide once before the tween and once after it. Click handlers forward to the
 * public Action properties, and flags recorded during setup decide which callback the equip and
 * rune buttons invoke.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MainMenuItemStatus : MonoBehaviour
{
    private const float CONDITION_ICON_SIZE = (24.0f);
    /// <summary>
    /// Upper bound for the stock label. SetStockNum uses it as its default limit and
    /// SetupNormalCategory passes it explicitly, so the label never shows more than six digits.
    /// </summary>
    private const int STOCK_NUM_MAX = 999999;
    //=============================================================================
    // Public
    //=============================================================================
    public STATUS_TYPE m_status_type = STATUS_TYPE.EQUIP;

    [UnityEngine.SerializeField]
    private GameObject m_View;

    [UnityEngine.SerializeField]
    private GameObject m_RootOffset;

    [UnityEngine.SerializeField]
    private UnityEngine.Camera m_Camera;

    [UnityEngine.SerializeField]
    private UIPanel m_EquipPanel;

    /// <summary>
    /// OnShow enables only this collider for the EQUIP type and enables the Up and Down pair for
    /// every other type, so only one arrangement is live at a time.
    /// </summary>
    [UnityEngine.SerializeField]
    private BoxCollider m_HideCollider;

    [UnityEngine.SerializeField]
    private BoxCollider m_HideColliderUp;

    /// <summary>
    /// SetTypeActive moves this collider between two fixed local positions, one for USE_SELECT and
    /// one for every other type.
    /// </summary>
    [UnityEngine.SerializeField]
    private BoxCollider m_HideColliderDown;

    /// <summary>
    /// Enabled by OnShow and OnHide while a show or hide tween runs, and disabled again in the call
    /// made after the tween completes.
    /// </summary>
    [UnityEngine.SerializeField]
    private BoxCollider m_BackCollider;

    [UnityEngine.SerializeField]
    private GameObject m_EquipIcon;

    [UnityEngine.SerializeField]
    private UISprite m_IconPlate;

    [UnityEngine.SerializeField]
    private UILabelGradation m_StockNumLabel;

    [UnityEngine.SerializeField]
    private MenuCommonBar m_BPBar;

    [UnityEngine.SerializeField]
    private UISprite m_WindowSprite;

    [UnityEngine.SerializeField]
    private UILabel m_NameLabel;

    /// <summary>
    /// SetEff indexes this array with the same index it uses for m_EffLabel, so it must have at
    /// least as many entries as m_EffLabel.
    /// </summary>
    [UnityEngine.SerializeField]
    private UISprite[] m_EffIcon;

    /// <summary>
    /// Extra-skill lines on the effect page. When no skill is held, SetEff puts the "none" text
    /// into the first entry.
    /// </summary>
    [UnityEngine.SerializeField]
    private UILabel[] m_EffLabel;

    [UnityEngine.SerializeField]
    private UISprite m_CategoryIcon;

    [UnityEngine.SerializeField]
    private UILabel m_CategoryName;

    /// <summary>
    /// One row per base parameter. SetupEquipCategory writes rows 0 to 5, so the array needs at
    /// least six entries.
    /// </summary>
    [UnityEngine.SerializeField]
    private ParamInfo[] m_Params;

    [UnityEngine.SerializeField]
    private UILabel m_PageLabel;

    /// <summary>
    /// Enabled when the shown item differs from the current equipment, or when it matches and
    /// removal is allowed. OnHide disables it at the start of an EQUIP hide.
    /// </summary>
    [UnityEngine.SerializeField]
    private BoxCollider m_EquipButtonCollision;

    [UnityEngine.SerializeField]
    private UISprite m_EquipFitSprite;

    // ボタン類
    [UnityEngine.SerializeField]
    private MenuCommonButton m_RecipeButton;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_EquipButton;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_UseButton;

    [UnityEngine.SerializeField]
    private UILabel m_UseButtonLabel;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_DivButton;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_DiscardButton;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_PutButton;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_TakeButton;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_SelectButton;

    [UnityEngine.SerializeField]
    private UILabel m_SelectButtonLabel;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_HideButton;

    /// <summary>
    /// Its active state also decides whether Show and Hide run the cancel panel tween and wait for
    /// it to finish.
    /// </summary>
    [UnityEngine.SerializeField]
    private MenuCommonButton m_CancelButton;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_PageChangeButton;

    [UnityEngine.SerializeField]
    private UISprite m_EquipButtonBG;

    [UnityEngine.SerializeField]
    private UILabelGradation m_EquipButtonLabel;

    [UnityEngine.SerializeField]
    private UIPanel m_FadePanel;

    [UnityEngine.SerializeField]
    private GameObject m_EquipNode;

    [UnityEngine.SerializeField]
    private GameObject m_RuneNode;

    [UnityEngine.SerializeField]
    private GameObject m_StockNode;

    [UnityEngine.SerializeField]
    private GameObject m_ElementNode;

    [UnityEngine.SerializeField]
    private GameObject m_CommentNode;

    [UnityEngine.SerializeField]
    private GameObject m_EquipEffectPage;

    [UnityEngine.SerializeField]
    private GameObject m_EquipStatusPage;

    [UnityEngine.SerializeField]
    private GameObject m_TopNode;

    [UnityEngine.SerializeField]
    private GameObject m_HideCollisionNode;

    [UnityEngine.SerializeField]
    private UISprite m_ElementIcon;

    [UnityEngine.SerializeField]
    private UILabelGradation m_CommentTitleLabel;

    [UnityEngine.SerializeField]
    private UILabelGradation m_CommentLabel;


    [UnityEngine.SerializeField]
    private GameObject m_UseSelectNode;

    /// <summary>
    /// UseSelectButton indexes this array without a range check, so callers must keep the index
    /// inside its length.
    /// </summary>
    [UnityEngine.SerializeField]
    private MenuCommonButton[] m_UseSelectButton;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_CloseButton;

    [UnityEngine.SerializeField]
    private UISprite m_EquipCheckIcon;

    [UnityEngine.SerializeField]
    private UISprite m_EquipArrow;

    /// <summary>
    /// Kept active only while a show or hide tween is running. OnShow and OnHide set it from their
    /// _is_anm_prev argument.
    /// </summary>
    [UnityEngine.SerializeField]
    private UIPanel m_CollPanel;

    [UnityEngine.SerializeField]
    private UILabelGradation m_ConsumeMpLabel;

    [UnityEngine.SerializeField]
    private UILabelGradation m_PrivateWeaponLabel;

    [UnityEngine.SerializeField]
    private UILabelGradation m_NeedSkillChip;

    [UnityEngine.SerializeField]
    private UILabelGradation m_SkillChipNumLabel;

    /// <summary>
    /// SetupItemCommon sets this button's label, visibility and click sound from the rune state it
    /// works out. OnReanSkill reads the flags recorded at that time.
    /// </summary>
    [UnityEngine.SerializeField]
    private MenuCommonButton m_ReanSkillButton;

    [UnityEngine.SerializeField]
    private UILabelGradation m_ReanButtonLabel;

    [UnityEngine.SerializeField]
    private UIPanel m_CancelPanel;

    [UnityEngine.SerializeField]
    private MenuCommonButton m_UseAllButton;

    [UnityEngine.SerializeField]
    private UILabel m_CrafterLabel;

    [UnityEngine.SerializeField]
    private GameObject m_ItemLvNode;

    [UnityEngine.SerializeField]
    private UILabel m_ItemLvNumLabel;

    [UnityEngine.SerializeField]
    private GameObject m_EquipCondNode;

    [UnityEngine.SerializeField]
    private UILabel m_EquipCondLabel;

    [UnityEngine.SerializeField]
    private GameObject m_ProductLvNode;

    [UnityEngine.SerializeField]
    private UILabel m_ProductLvNumLabel;

    [UnityEngine.SerializeField]
    private GameObject m_EquipSetEffectPage;

    [UnityEngine.SerializeField]
    private UILabel m_SetEffTitleLabel;

    /// <summary>
    /// Set-bonus or rank-effect lines. When a rank effect applies, entry 0 holds the rank line and
    /// skills start at entry 1.
    /// </summary>
    [UnityEngine.SerializeField]
    private UILabel[] m_SetEffLabel;

    [UnityEngine.SerializeField]
    private UISprite m_SetEffFrame;

    /// <summary>
    /// Local position of the lower hide collider for every type except USE_SELECT.
    /// </summary>
    private static readonly Vector3 HIDE_COLLIDER_DOWN_POSITION = new Vector3(0.0f, -580.0f, 0.0f);
    /// <summary>
    /// USE_SELECT puts the lower collider 76 units lower than the default (-656 against -580).
    /// </summary>
    private static readonly Vector3 USE_SELECT_HIDE_COLLIDER_DOWN_POSITION = new Vector3(0.0f, -656.0f, 0.0f);

    /// <summary>
    /// Page shown on the equipment view. SetupEquipCategory resets it to STATUS, and the
    /// page-change button cycles it.
    /// </summary>
    public MainMenuItemStatus.EQUIP_PAGE EquipPage
    {
        get
        {
            return m_EquipPage;
        }
    }

    /// <summary>
    /// 装備の有無によって非セット or セットページの上限が変わる.
    /// </summary>
    public MainMenuItemStatus.EQUIP_PAGE EquipMaxPage
    {
        get
        {
            return m_EquipMaxPage;
        }
    }

    /// <summary>
    /// Either SET, which gives two pages (status and effect), or MAX, which gives three pages.
    /// EQUIP_PAGE values start at 0, so this value is also the page total that GetPageText prints.
    /// </summary>
    private MainMenuItemStatus.EQUIP_PAGE m_EquipMaxPage = MainMenuItemStatus.EQUIP_PAGE.SET;

    private MainMenuItemStatus.EQUIP_PAGE m_EquipPage;

    /// <summary>
    /// Stepped once per frame by Update.
    /// </summary>
    private Coroutiner m_coroutiner = new Coroutiner();

    //=============================================================================
    // Public Param
    //=============================================================================
    public static readonly Color STOCK_NUM_COLOR = (Color)new Color32(28, 28, 28, 255);
    public static readonly Color STOCK_NUM_ZERO_COLOR = Color.red;

    /// <summary>
    /// These colors also serve as markers. SetupEquipCategory compares the color returned by
    /// GetStatusValueText against the up and down colors to pick an arrow sprite, so those three
    /// values must stay distinct from each other.
    /// </summary>
    public static readonly Color sm_color_status_up = (Color)new Color32(14, 161, 28, 255);
    public static readonly Color sm_color_status_down = (Color)new Color32(208, 1, 7, 255);
    public static readonly Color sm_color_status_normal = (Color)new Color32(28, 28, 28, 255);

    /// <summary>
    /// Applied as the local scale of the icon sprite that SetupIcon creates.
    /// </summary>
    public static readonly Vector3 ICON_SIZE = new Vector3(108.0f, 108.0f, 1.0f);
    public static readonly Vector3 EQUIP_ICON_SIZE = new Vector3(96.0f, 96.0f, 1.0f);

    // 貧弱なメモリ確保用駐在員
    private INVENTORY_HANDLE m_handle = new INVENTORY_HANDLE(0);

    // 貧弱なメモリ確保用駐在員
    private INVENTORY_HANDLE m_equ_handle = new INVENTORY_HANDLE(0);

    // 選択オブジェクト
    private GameObject m_select_object;

    // 選択装備情報
    private GDSItemConfig.EquipInfo m_select_equip_info;

    // 現在装備情報
    private GDSItemConfig.EquipInfo m_now_equip_info;

    // 現在のパネル
    private UIPanel m_cur_panel;

    // 現在の表示状態
    private bool m_is_cur_show;

    /// <summary>
    /// When true, OnEquipButtonClick calls OnItemRemoveFunc instead of OnItemEquipFunc.
    /// SetupEquipCategory sets it only when the shown item matches the current equipment and
    /// removal is allowed. Both setup paths clear it.
    /// </summary>
    private bool m_is_btn_remove;

    // スキルがロックされている？
    private bool m_is_lock_skill;

    // ルーン消去
    private bool m_is_remove_rune;

    // ルーン付け替え
    private bool m_is_swap_rune;

    /// <summary>
    /// Page numbers are shown 1-based. For example, the EFFECT page (1) with a maximum of SET (2)
    /// formats as 2 of 2, and with a maximum of MAX (3) it formats as 2 of 3.
    /// </summary>
    public string GetPageText(MainMenuItemStatus.EQUIP_PAGE _page)
    {
        string base_text = GameDataManager.SearchSystemTextString("itm_sta_info_page");
        return string.Format(base_text, (uint)_page + 1, (uint)m_EquipMaxPage);
    }

    public static string GetRankText(int _rank)
    {
        string base_text = GameDataManager.SearchSystemTextString("itm_sta_info_rank");
        return string.Format(base_text, _rank);
    }

    /// <summary>
    /// A level of 0 or below is shown as 1 because of the Mathf.Max clamp.
    /// </summary>
    public static string GetLevelText(int _lv)
    {
        string base_text = GameDataManager.SearchSystemTextString("itm_sta_info_lv");
        return string.Format(base_text, Mathf.Max(_lv, 1));
    }

    /// <summary>
    /// Same clamp as GetLevelText: an item level under 1 is shown as 1.
    /// </summary>
    public static string GetItemLevelText(int _item_lv)
    {
        string base_text = GameDataManager.SearchSystemTextString("itm_sta_info_item_lv_num");
        return string.Format(base_text, Mathf.Max(_item_lv, 1));
    }

    /// <summary>
    /// Compares the earlier and new values relative to _src and returns the new difference as text,
    /// along with a color. For example, with _src 0, _prev 12 and _to 20, the result is "20" in
    /// green; with _prev 30 and _to 20, it is "20" in red; with both at 20, it is "20" in the
    /// normal color; with both at 0, it is the "none" text.
    /// </summary>
    public static string GetStatusValueText(int _src, int _prev, int _to, out Color _color)
    {
        string ret = string.Empty;
        // Both differences are clamped to 0..999. A negative difference therefore compares as 0,
        // and the number shown never exceeds 999.
        int _src_prev = Mathf.Clamp(_prev - _src, 0, 999);
        int _src_to = Mathf.Clamp(_to - _src, 0, 999);
        // The down branch is checked first, then up. Equal differences fall through to the
        // no-change branch only when the raw values match and are non-zero; everything else
        // becomes the "none" text.
        if (_src_prev > _src_to)
        {
            // 下降
            _color = sm_color_status_down;
            ret = _src_to.ToString();
        }
        else if (_src_prev < _src_to)
        {
            // 上昇
            _color = sm_color_status_up;
            ret = _src_to.ToString();
        }
        else if (_prev == _to && _to != 0)
        {
            // 変化無し
            _color = sm_color_status_normal;
            ret = _src_to.ToString();
        }
        else
        {
            //０を表示しない
            _color = sm_color_status_normal;
            ret = GameDataManager.SearchSystemTextString("itm_sta_info_none");
        }

        return ret;
    }

    /// <summary>
    /// The recipe button needs a local bit flag to be set and no talk event to be running.
    /// SetupNormalCategory combines this result with the item category.
    /// </summary>
    private bool IsValidRecipeButton()
    {
        return PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_BAG_BUTTON_MAKE, false) && !PlayDataManager.IsRunningTalkEventFlg;
    }

    /// <summary>
    /// Builds the equip-condition line as job text plus gender text through one format string. A
    /// null equip info, or one with no equip_cond, gets the "no condition" text instead.
    /// </summary>
    private void SetupEquipCondLabel(GDSItemConfig.EquipInfo _equip_info)
    {
        if (_equip_info == null)
        {
            m_EquipCondLabel.text = GameDataManager.SearchSystemTextString("itm_sta_equip_cond_none");
            return;
        }

        if (_equip_info.equip_cond == null)
        {
            m_EquipCondLabel.text = GameDataManager.SearchSystemTextString("itm_sta_equip_cond_none");
            return;
        }

        string job_text = string.Empty;
        int lv = 0;
        bool is_all_job = true;
        string job_separator = GameDataManager.SearchSystemTextString("itm_sta_info_equip_cond_separator");

        // Jobs 1 through 4 are checked; index 0 is not. Each job with a level above 0 is appended
        // after a separator. For example, if jobs 1 and 3 qualify, the text is job1, separator,
        // job3.
        for (int i = 1; i < 5; ++i)
        {
            if (_equip_info.equip_cond.GetJobLv((GameDataCommon.JOB)i) > 0)
            {
                // lv is overwritten by each qualifying job, so the one level appended later comes
                // from the last qualifying job in the loop.
                lv = _equip_info.equip_cond.GetJobLv((GameDataCommon.JOB)i);

                if (job_text != string.Empty)
                {
                    job_text += job_separator;
                }
                job_text += GameDataManager.SearchSystemTextString("itm_sta_info_equip_cond_job", i);
            }
            else
            {
                is_all_job = false;
            }
        }

        // When all four jobs qualify, the joined job names are replaced by the single "all jobs"
        // text, and the level suffix is still appended after it.
        if (is_all_job)
        {
            job_text = GameDataManager.SearchSystemTextString("itm_sta_info_equip_cond_all_job");
        }

        // With no qualifying job, lv stays 0 and no level suffix is added, so the job part may be
        // empty.
        if (lv > 0)
        {
            job_text += string.Format(GameDataManager.SearchSystemTextString("itm_sta_info_lv"), lv);
        }

        string gender_text = string.Empty;

        // Gender text is added only when a gender other than NONE is required; otherwise an empty
        // string goes into the format.
        if (_equip_info.equip_cond.gender != GameDataCommon.GENDER.NONE)
        {
            gender_text = GameDataManager.SearchSystemTextString("itm_sta_info_equip_cond_gender", (int)_equip_info.equip_cond.gender);
        }

        m_EquipCondLabel.text = string.Format(GameDataManager.SearchSystemTextString("itm_sta_info_equip_cond_format"), job_text, gender_text);
    }

    /// <summary>
    /// Data bag passed into the Setup* methods. m_item_info, m_plus and m_eskill_list describe the
    /// shown item. m_equ_info, m_equip_plus and m_equip_eskill_list describe the comparison target,
    /// whose stats become the "prev" values in SetupEquipCategory.
    /// </summary>
    public class ItemParam
    {
        // 表示するアイテム情報
        public GDSItemConfig.BaseInfo m_item_info;

        // 個数
        public int m_stock_num;

        // 選択オブジェクト
        public GameObject m_sel_obj;

        // 装備変更ボタン有効
        public bool m_equ_change;

        /// <summary>
        /// Preview mode. SetupEquipCategory moves the root to Y -112, hides the page-change button
        /// and shows the arrow. SetupEquip hides the Hide button, and the rune button and hide
        /// collision node are turned off.
        /// </summary>
        public bool m_equ_prev;

        // 装備していない場合の比較対象
        public GDSItemConfig.BaseInfo m_equ_info;

        /// <summary>
        /// Enhancement value of the comparison item, used as the plus when the "prev" stats are
        /// computed.
        /// </summary>
        public byte m_equip_plus;

        public GDSItemConfig.EquipSkill[] m_equip_eskill_list;

        /// <summary>
        /// With m_is_equip_other, this picks the E or E_OTHER mark and blocks the discard and put
        /// buttons.
        /// </summary>
        public bool m_is_equip;

        public bool m_is_equip_other;

        // 強化下駄
        public byte m_plus;

        // BP.
        public int m_bp_per;


        // エクストラスキル
        public GDSItemConfig.EquipSkill[] m_eskill_list;

        // スキルロック
        public bool m_is_lock_skill;

        /// <summary>
        /// Hides the rune button, but only when m_is_lock_skill is false, because the lock check
        /// comes first in SetupItemCommon.
        /// </summary>
        public bool m_is_disable_rean;

        /// <summary>
        /// When true, an item whose info equals m_equ_info is still treated as a set or swap
        /// instead of a removal.
        /// </summary>
        public bool m_is_differ_handle;

        /// <summary>
        /// Copied to the cancel button's active state in SetupItemCommon, which also makes Show and
        /// Hide wait for the cancel panel tween.
        /// </summary>
        public bool m_is_cancel_button;

        /// <summary>
        /// Selects the icon loader in SetupIcon: false uses IconManager's merged texture, true
        /// loads a single texture by path through TextureUIHelper.
        /// </summary>
        public bool m_not_merge;

        /// <summary>
        /// Allows the rune button for skill and ability runes, except in preview mode.
        /// </summary>
        public bool m_is_use_btn_rune;

        /// <summary>
        /// Stays at its default unless a setup method or the caller sets it. The fit-sprite block
        /// in SetupEquipCategory runs only when it isn't JOB.NONE.
        /// </summary>
        public GameDataCommon.JOB m_job;

        public GameDataCommon.GENDER m_gender;

        /// <summary>
        /// Handle of the currently equipped item. SetupEquip copies it into the window, where it
        /// takes priority over m_equ_info when the current equipment is looked up.
        /// </summary>
        public INVENTORY_HANDLE m_equ_handle = new INVENTORY_HANDLE(0);

        // 装備品の能力計算時に、装備品固有のエクストラスキルを反映させるかのフラグ.
        public bool m_reflect_eskill_param = true;

        // 製作者の名前.
        public string m_producer_name = string.Empty;

        // アイテムランク表示の有無.
        public bool m_is_rank_effect = true;

        /// <summary>
        /// Fills both the stack and comparison data and the enhancement, skill, BP and equipped
        /// state from one inventory handle.
        /// </summary>
        public void SetupInventoryInfo(INVENTORY_HANDLE _handle)
        {
            SetupNormalData(_handle);
            SetupEquipData(_handle);
        }

        /// <summary>
        /// Does nothing when the handle has no normal data. For weapons and armor, it asks MenuUtil
        /// for the item currently worn in the matching slot and copies its id, level and skills as
        /// the comparison target.
        /// </summary>
        public void SetupNormalData(INVENTORY_HANDLE _handle)
        {
            GDDInventoryStatus.NormalData _normal_data = PlayDataManager.InventoryStatus.GetNormalData(_handle);
            if (_normal_data != null)
            {
                // 入手数（引数渡し必要）
                m_stock_num = (int)_normal_data.stack_num;

                // 比較対象アイテム
                GDSItemConfig.BaseInfo _iteminfo = GameDataManager.ItemConfig.SearchAll(_normal_data.item_id);
                if (_iteminfo != null)
                {
                    // Job and gender are recorded for any weapon or armor, even when the config
                    // has no equip entry or nothing is worn.
                    if ((_iteminfo.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON) || (_iteminfo.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR))
                    {
                        GDSItemConfig.EquipInfo _equip_info = GameDataManager.ItemConfig.SearchEquip(_iteminfo.item_id);
                        if (_equip_info != null)
                        {
                            GDDCharaStatus.EquipItemStatus _prev_equip_info = MenuUtil.GetPrevItemStatus(_iteminfo);
                            if (_prev_equip_info != null)
                            {
                                UInt32 _prev_equip_item_id   = _prev_equip_info.item_id;
                                UInt32 _prev_equip_item_plus = _prev_equip_info.item_lv;
                                GDSItemConfig.EquipInfo _prev_equip_info2 = GameDataManager.ItemConfig.SearchEquip(_prev_equip_item_id);
                                m_equ_info = _prev_equip_info2;
                                // The level is narrowed to a byte to fit m_equip_plus.
                                m_equip_plus = (byte)_prev_equip_item_plus;
                                m_equip_eskill_list = _prev_equip_info.eskill_list;
                            }
                        }

                        m_job = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
                        m_gender = PlayDataManager.PlayerData.PlayerStatus.CharaMake.GetGender();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the handle has no equip data. When the next BP is 0, m_bp_per keeps
        /// its earlier value, which avoids dividing by zero.
        /// </summary>
        public void SetupEquipData(INVENTORY_HANDLE _handle)
        {
            GDDInventoryStatus.EquipData _equip_data = PlayDataManager.InventoryStatus.GetEquipData(_handle);
            if (_equip_data != null)
            {
                // bp.
                if (_equip_data.GetNextBp() != 0)
                {
                    // Integer percentage. For example, now 37 and next 200 give 3700 / 200 = 18;
                    // now 600 and next 500 give 120, which is capped to 100 below.
                    m_bp_per = (_equip_data.GetNowBp(0) * 100) / _equip_data.GetNextBp();

                    // 0ではない場合0%だと見栄えが悪いため.
                    if (_equip_data.GetNowBp(0) != 0 && m_bp_per == 0)
                    {
                        m_bp_per = 1;
                    }

                    // The lower fix above raises a non-zero BP that rounds to 0 up to 1: now 1 and
                    // next 500 gives 1 rather than 0.
                    if (m_bp_per > 100)
                    {
                        m_bp_per = 100;
                    }
                }

                // 強化値
                m_plus = _equip_data.item_lv;

                // 拡張スキル
                m_eskill_list = _equip_data.eskill_list;

                // 装備しているか？
                m_is_equip = _equip_data.is_equip;

                // ３装備しているか？
                m_is_equip_other = PlayDataManager.PlayerData.IsEquip(_handle, false);

                m_producer_name = _equip_data.producer_name;
            }
        }

        /// <summary>
        /// Overwrites the comparison enhancement and skills with those of a specific inventory
        /// instance. It leaves m_equ_info itself untouched.
        /// </summary>
        public void SetupEquipInventoryInfo(INVENTORY_HANDLE _handle)
        {
            GDDInventoryStatus.EquipData _equip_data = PlayDataManager.InventoryStatus.GetEquipData(_handle);
            if (_equip_data != null)
            {
                // 強化値
                m_equip_plus = _equip_data.item_lv;
                m_equip_eskill_list = _equip_data.eskill_list;
            }
        }

        /// <summary>
        /// Looks up the item by id; an unknown id yields null, and the overload then returns
        /// without changes.
        /// </summary>
        public void SetupGDSEquipItemInfo(uint _item_id, bool _init_skill)
        {
            GDSItemConfig.BaseInfo _info = GameDataManager.ItemConfig.SearchAll(_item_id);
            SetupGDSEquipItemInfo(_info, _init_skill);
        }

        /// <summary>
        /// _info must not be null here, because its item_id is read before the overload's null
        /// check. The stock count is the total held across the inventory.
        /// </summary>
        public void SetupDefault(GDSItemConfig.BaseInfo _info) {
            m_item_info = _info;
            m_stock_num = (int)PlayDataManager.InventoryStatus.GetItemNum(_info.item_id);
            SetupGDSEquipItemInfo(_info, true);
        }

        /// <summary>
        /// Config-only setup for items without an inventory instance. With _init_skill,
        /// m_eskill_list becomes the config's initial extra skills; without it, any list already
        /// present is kept. Non-equipment categories leave every field unchanged.
        /// </summary>
        public void SetupGDSEquipItemInfo(GDSItemConfig.BaseInfo _info, bool _init_skill=true)
        {
            if (_info == null)
            {
                return;
            }

            if ((_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON) || (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR))
            {
                GDSItemConfig.EquipInfo _equip_info = GameDataManager.ItemConfig.SearchEquip(_info.item_id);
                if (_equip_info != null)
                {
                    GDDCharaStatus.EquipItemStatus _prev_equip_info = MenuUtil.GetPrevItemStatus(_info);
                    if (_prev_equip_info != null)
                    {
                        UInt32 _prev_equip_item_id = _prev_equip_info.item_id;
                        UInt32 _prev_equip_item_lv = _prev_equip_info.item_lv;
                        GDSItemConfig.EquipInfo _prev_equip_info2 = GameDataManager.ItemConfig.SearchEquip(_prev_equip_item_id);
                        m_equ_info = _prev_equip_info2;
                        m_equip_plus = (byte)_prev_equip_item_lv;
                        m_equip_eskill_list = _prev_equip_info.eskill_list;
                    }

                    if (_init_skill)
                    {
                        m_eskill_list = _equip_info.init_eskill;
                    }


                    m_job = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
                    m_gender = PlayDataManager.PlayerData.PlayerStatus.CharaMake.GetGender();
                }
            }
        }
    }

    /// <summary>
    /// Adds the handle of the shown item. SetupEquip stores it with m_equ_handle in the window, and
    /// the pair then decides the "same item" check by key.
    /// </summary>
    public class EquipParam : MainMenuItemStatus.ItemParam
    {
        public INVENTORY_HANDLE m_handle = new INVENTORY_HANDLE(0);
    }

    /// <summary>
    /// One stat row: its parent node, title label, value label and the up or down arrow sprite.
    /// </summary>
    [System.Serializable]
    public class ParamInfo
    {
        public GameObject m_Parent;
        public UILabel m_TitleLabel;
        public UILabelGradation m_ValueLabel;
        public UISprite m_UpDownSprite;
    }

    /// <summary>
    /// Values run from Str (0) through Agi (5), and Num is the count, 6.
    /// </summary>
    [System.FlagsAttribute]
    public enum IconType
    {
        Begin = 0,
        Str = Begin, Mnd, Dex, Qui, Def, Agi,
        Num,
    };

    public enum HEAL_TYPE
    {
        HEAL_TYPE_ALL_HP = 0,
        HEAL_TYPE_NEED_MP,
        HEAL_TYPE_ALL_MP,
    };

    [UnityEngine.SerializeField]
    public enum STATUS_TYPE
    {
        NORMAL,
        SELECT,
        EQUIP,
        ITEM,
        USE_SELECT,
        DISCARD,
        TIDY,
        PUT,
        TAKE,
        SHOP,
    };

    /// <summary>
    /// Pages are 0-based. NON_SET_MAX (equal to SET, 2) and HAS_SET_MAX (equal to MAX, 3) double as
    /// page totals for items without and with a set or rank effect.
    /// </summary>
    public enum EQUIP_PAGE
    {
        STATUS = 0,
        EFFECT,
        SET,
        MAX,
        NON_SET_MAX = SET,
        HAS_SET_MAX = MAX,
    };

    /// <summary>
    /// Set by ToShow and ToHide and cleared by the tween completion callbacks. Show and Hide poll
    /// these flags once per frame.
    /// </summary>
    private bool m_is_in_anime, m_is_cancel_anime;
    /// <summary>
    /// True from ToShow or ToHide until the coroutine finishes. OnWindowOutClick ignores clicks
    /// while it is set.
    /// </summary>
    private bool m_is_playing;

    /// <summary>
    /// Chooses the quick tween entries, 2 for show and 3 for hide, instead of 0 and 1.
    /// </summary>
    public bool IsAnimeQuick {get; set;}
    public bool IsInAnime { get { return m_is_in_anime; } }

    public GameObject SelectObject
    {
        get { return m_select_object; }
    }

    public GDSItemConfig.EquipInfo SelectEquipInfo
    {
        get { return m_select_equip_info; }
    }

    public GDSItemConfig.EquipInfo NowEquipInfo
    {
        get { return m_now_equip_info; }
    }

    /// <summary>
    /// Without a current panel, the getter reports 1 and the setter does nothing. The panel is
    /// assigned by SetTypeActive and cleared at the end of Hide.
    /// </summary>
    public float Alpha
    {
        get
        {
            if (m_cur_panel == null)
                return 1.0f;

            return m_cur_panel.alpha;
        }
        set
        {
            if (m_cur_panel == null)
                return;

            m_cur_panel.alpha = value;
        }
    }

    /// <summary>
    /// Each Action below is invoked by its matching click handler only when it is non-null, so
    /// leaving one unassigned turns that click into a no-op.
    /// </summary>
    public System.Action OnItemEquipFunc { get; set; }

    public System.Action OnItemRemoveFunc { get; set; }

    public System.Action OnPageChangeFunc { get; set;}

    public System.Action OnWindowOutFunc { get; set;}

    public System.Action OnItemHealFunc { get; set;}

    public System.Action OnRecipeFunc { get; set;}

    public System.Action OnUseFunc { get; set; }

    public System.Action OnDivFunc { get; set; }

    public System.Action OnDiscardFunc { get; set; }

    public System.Action OnPutFunc { get; set; }

    public System.Action OnTakeFunc { get; set; }

    public System.Action OnSelectFunc { get; set; }

    public System.Action OnHideFunc { get; set; }

    public System.Action OnReanFunc { get; set; }

    public System.Action OnSetRuneFunc { get; set; }

    public System.Action OnRemoveRune { get; set; }

    public System.Action OnSwapRune { get; set; }

    public System.Action OnUseSelect0Func { get; set;}

    public System.Action OnUseSelect1Func { get; set;}

    public System.Action OnUseSelect2Func { get; set;}

    public System.Action OnErrorUseFunc { get;set; }

    public System.Action OnErrorDivFunc { get;set; }

    public System.Action OnErrorDiscardFunc { get;set; }

    public System.Action OnErrorRecipeFunc { get;set; }

    /// <summary>
    /// Called at the end of OnShow, with true before the show tween and false after it.
    /// </summary>
    public System.Action<bool> OnShowFunc { get;set; }

    public GameObject View { get { return m_View; } }

    public STATUS_TYPE StatusType { get { return m_status_type; } }

    public GameObject RootOffset { get { return m_RootOffset; } }

    /// <summary>
    /// Whichever context SetupIcon last filled owns the current icon texture. The non-null one
    /// tells SetupIcon and OnHide which helper to unload it through.
    /// </summary>
    public TexMergeCtx MergeCtx { get; set;}
    public TexUICtx TexUiCtx { get; set;}

    /// <summary>
    /// Item id of the loaded icon, or 0 when none is loaded. SetupIcon skips reloading when the id
    /// matches, and OnHide resets it after a hide.
    /// </summary>
    private uint m_LoadIconItemId;
    private UISprite m_IconSprite;

    public UISprite IconPlate { get { return m_IconPlate; } }
    public UISprite IconSprite { get { return m_IconSprite; } }

    public MenuCommonButton UseSelectButton( int _index ) { return m_UseSelectButton[_index]; }

    public MenuCommonButton UseAllButton { get { return m_UseAllButton; } }
    public MenuCommonButton CloseButton { get { return m_CloseButton; } }

    public MenuCommonButton ReanSkillButton { get { return m_ReanSkillButton; } }

    public GameObject TopNode { get { return m_TopNode; } }
    public GameObject HideCollisionNode { get { return m_HideCollisionNode; } }

    public INVENTORY_HANDLE Handle { get{ return m_handle; }}

    public INVENTORY_HANDLE EquipedHandle { get { return m_equ_handle; } }

    /// <summary>
    /// The panel starts hidden until a setup call activates it through SetTypeActive.
    /// </summary>
    void Awake() {
        m_EquipPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Advances the private coroutine runner once per frame.
    /// </summary>
    void Update() {
        m_coroutiner.MoveNext();
    }

    /// <summary>
    /// Deactivates the panel, fade panel and use-select node and restores TopNode first, so nothing
    /// from the previous type stays visible. Every listed type uses the equip panel. USE_SELECT
    /// also shows the use-select node and hides TopNode. Any other value leaves no current panel,
    /// which makes IsVisible false.
    /// </summary>
    private void SetTypeActive(STATUS_TYPE _type)
    {
        m_EquipPanel.gameObject.SetActive(false);

        m_FadePanel.gameObject.SetActive(false);
        m_UseSelectNode.gameObject.SetActive(false);
        m_TopNode.gameObject.SetActive(true);

        switch (_type)
        {
        case MainMenuItemStatus.STATUS_TYPE.NORMAL:
        case MainMenuItemStatus.STATUS_TYPE.SELECT:
        case MainMenuItemStatus.STATUS_TYPE.EQUIP:
        case MainMenuItemStatus.STATUS_TYPE.ITEM:
        case MainMenuItemStatus.STATUS_TYPE.DISCARD:
        case MainMenuItemStatus.STATUS_TYPE.TIDY:
        case MainMenuItemStatus.STATUS_TYPE.PUT:
        case MainMenuItemStatus.STATUS_TYPE.TAKE:
        case MainMenuItemStatus.STATUS_TYPE.SHOP:
            m_EquipPanel.gameObject.SetActive(true);
            m_cur_panel = m_EquipPanel;
            break;

        case MainMenuItemStatus.STATUS_TYPE.USE_SELECT:
            m_EquipPanel.gameObject.SetActive(true);
            m_cur_panel  = m_EquipPanel;
            m_UseSelectNode.gameObject.SetActive(true);
            m_TopNode.gameObject.SetActive(false);
            break;

        default:
            m_cur_panel = null;
            break;
        }

        // USE_SELECT needs the lower hide collider further down, presumably to sit below the extra
        // use-select buttons.
        if (_type == MainMenuItemStatus.STATUS_TYPE.USE_SELECT)
        {
            m_HideColliderDown.gameObject.transform.localPosition = USE_SELECT_HIDE_COLLIDER_DOWN_POSITION;
        }
        else
        {
            m_HideColliderDown.gameObject.transform.localPosition = HIDE_COLLIDER_DOWN_POSITION;
        }

        m_status_type = _type;
    }

    /// <summary>
    /// Show calls this twice. With _is_anm_prev true, it enables the collision panel, the hide
    /// colliders for the type and the back collider. With false, it turns off the collision panel
    /// and back collider and leaves the hide collider choices in place.
    /// </summary>
    private void OnShow(STATUS_TYPE _type, bool _is_anm_prev)
    {
        // The collision panel blocks input only during the tween phase.
        m_CollPanel.gameObject.SetActive(_is_anm_prev);

        switch (_type)
        {
        case MainMenuItemStatus.STATUS_TYPE.NORMAL:
        case MainMenuItemStatus.STATUS_TYPE.SELECT:
        case MainMenuItemStatus.STATUS_TYPE.EQUIP:
        case MainMenuItemStatus.STATUS_TYPE.ITEM:
        case MainMenuItemStatus.STATUS_TYPE.USE_SELECT:
        case MainMenuItemStatus.STATUS_TYPE.DISCARD:
        case MainMenuItemStatus.STATUS_TYPE.TIDY:
        case MainMenuItemStatus.STATUS_TYPE.PUT:
        case MainMenuItemStatus.STATUS_TYPE.TAKE:
        case MainMenuItemStatus.STATUS_TYPE.SHOP:

            if (_is_anm_prev)
            {
                if (_type == MainMenuItemStatus.STATUS_TYPE.EQUIP)
                {
                    m_HideCollider.enabled     = true;
                    m_HideColliderUp.enabled   = false;
                    m_HideColliderDown.enabled = false;
                }
                else
                {
                    m_HideCollider.enabled     = false;
                    m_HideColliderUp.enabled   = true;
                    m_HideColliderDown.enabled = true;
                }
                m_BackCollider.enabled = true;
            }
            else
            {
                m_BackCollider.enabled = false;
            }

            break;
        }

        if (OnShowFunc != null)
        {
            OnShowFunc(_is_anm_prev);
        }
    }

    /// <summary>
    /// With _is_anm_prev true for EQUIP, it disables every hide collider and the equip button
    /// collision and keeps the back collider on. The call after the tween releases the icon texture
    /// and destroys the icon sprite, so the next SetupIcon loads it again.
    /// </summary>
    private void OnHide(STATUS_TYPE _type, bool _is_anm_prev)
    {
        m_CollPanel.gameObject.SetActive(_is_anm_prev);

        switch (_type)
        {
        case MainMenuItemStatus.STATUS_TYPE.EQUIP:
            if (_is_anm_prev)
            {
                m_HideCollider.enabled = false;
                m_HideColliderUp.enabled = false;
                m_HideColliderDown.enabled = false;
                m_BackCollider.enabled = true;
                m_EquipButtonCollision.enabled = false;
            }
            else
            {
                m_BackCollider.enabled = false;
            }

            break;

        case MainMenuItemStatus.STATUS_TYPE.NORMAL:
        case MainMenuItemStatus.STATUS_TYPE.SELECT:
        case MainMenuItemStatus.STATUS_TYPE.ITEM:
        case MainMenuItemStatus.STATUS_TYPE.USE_SELECT:
        case MainMenuItemStatus.STATUS_TYPE.DISCARD:
        case MainMenuItemStatus.STATUS_TYPE.TIDY:
        case MainMenuItemStatus.STATUS_TYPE.PUT:
        case MainMenuItemStatus.STATUS_TYPE.TAKE:
        case MainMenuItemStatus.STATUS_TYPE.SHOP:
            break;
        }

        // Each context branch resets m_LoadIconItemId after unloading, so if both contexts were
        // set, the second branch skips the unload and only clears its own state.
        if (!_is_anm_prev)
        {
            if (this.MergeCtx != null)
            {
                if (m_LoadIconItemId != 0)
                {
                    IconManager.UnloadRequestTexture(m_LoadIconItemId);
                    m_LoadIconItemId = 0;
                }

                if (m_IconSprite != null)
                {
                    DestroyImmediate(m_IconSprite.gameObject);
                    m_IconSprite = null;
                }

                this.MergeCtx = null;
            }

            if (this.TexUiCtx != null)
            {
                if (m_LoadIconItemId != 0)
                {
                    TextureUIHelper.UnloadRequestTexture(this.TexUiCtx);
                    m_LoadIconItemId = 0;
                }

                if (m_IconSprite != null)
                {
                    DestroyImmediate(m_IconSprite.gameObject);
                    m_IconSprite = null;
                }

                this.TexUiCtx = null;
            }
        }
    }

    /// <summary>
    /// Activates exactly one of the three page objects. The element, item-level and condition nodes
    /// appear only on STATUS. A page outside the three cases leaves the objects as they were but
    /// still updates the label.
    /// </summary>
    public void SetupEquipPage(EQUIP_PAGE _page)
    {
        switch (_page)
        {
        case EQUIP_PAGE.STATUS:
            m_EquipStatusPage.SetActive(true);
            m_EquipEffectPage.SetActive(false);
            m_EquipSetEffectPage.SetActive(false);

            m_ElementNode.SetActive(true);
            m_ItemLvNode.gameObject.SetActive(true);
            m_EquipCondNode.gameObject.SetActive(true);
            break;
        case EQUIP_PAGE.EFFECT:
            m_EquipStatusPage.SetActive(false);
            m_EquipEffectPage.SetActive(true);
            m_EquipSetEffectPage.SetActive(false);

            m_ElementNode.SetActive(false);
            m_ItemLvNode.gameObject.SetActive(false);
            m_EquipCondNode.gameObject.SetActive(false);
            break;
        case EQUIP_PAGE.SET:
            m_EquipStatusPage.SetActive(false);
            m_EquipEffectPage.SetActive(false);
            m_EquipSetEffectPage.SetActive(true);

            m_ElementNode.SetActive(false);
            m_ItemLvNode.gameObject.SetActive(false);
            m_EquipCondNode.gameObject.SetActive(false);
            break;
        }

        // The label reads "n of max" using m_EquipMaxPage, which SetupEquipCategory must set
        // before this runs.
        m_PageLabel.text = GetPageText(_page);
    }

    /// <summary>
    /// Fills the equipment view. It returns early when there is no item info or no equip config.
    /// Otherwise it lays out the view, sets the buttons, the BP bar and the effect lines, picks the
    /// page count from the set or rank data, resets to the status page, finds the current
    /// equipment, styles the equip button, and writes the six stat rows with arrows, the fit mark
    /// and the crafter name.
    /// </summary>
    public void SetupEquipCategory(ItemParam _param)
    {
        if (_param.m_item_info == null)
        {
            return;
        }

        GDSItemConfig.EquipInfo _equip_info = GameDataManager.ItemConfig.SearchEquip(_param.m_item_info.item_id);
        if (_equip_info == null)
        {
            return;
        }

        // コメント文を消す
        m_CommentLabel.gameObject.SetActive(false);

        // Sets the root Y: the EQUIP type uses -339, and preview mode then overrides it to -112
        // because it runs second. When neither applies, the earlier Y is kept.
        if (m_status_type == MainMenuItemStatus.STATUS_TYPE.EQUIP)
        {
            SetPositionY(-339);
        }

        
        if (_param.m_equ_prev)
        {
            SetPositionY(-112);
        }


        // Shown here and set again further down from m_equ_prev; the later call decides the final
        // state.
        m_PageChangeButton.gameObject .SetActive(true);
        m_UseButton   .gameObject.SetActive(false);
        m_RecipeButton .gameObject.SetActive(false);
        m_DivButton   .gameObject.SetActive(false);
        m_DiscardButton.gameObject.SetActive(false);
        m_PutButton   .gameObject.SetActive(false);
        m_TakeButton  .gameObject.SetActive(false);
        m_SelectButton.gameObject.SetActive(false);
        m_HideButton .gameObject .SetActive(false);

        m_EquipNode   .SetActive(true);

        // BPバー
        m_BPBar.SetValue(_param.m_bp_per, 100, true);

        // The gauge sprite's fill is also set directly from the percentage, so 45 gives a
        // fillAmount of 0.45.
        UISprite _bpbar_sprite = m_BPBar.Gauge.GetComponent<UISprite>();
        if (_bpbar_sprite != null)
        {
            _bpbar_sprite.fillAmount = _param.m_bp_per / (float)100;
        }
        m_BPBar.UpdateBar();


        // 追加装備効果(純)
        SetEff(_param.m_eskill_list, m_EffLabel, m_EffIcon);

        // セットボーナス
        bool has_set_rank_effect = true; //ランク効果のみでセットボーナスが存在しない時のフラグ.
        GDSItemConfig.EVENT_TYPE rank_type  = GDSItemConfig.EVENT_TYPE.INVALID;
        int rank           = 0;
        // Fills rank_type and rank by ref. A positive rank_type means the item has a rank effect,
        // which takes the place of the set bonus on the third page.
        GDSItemConfig.EquipSkill[] _skill_list = GameDataManager.ItemConfig.SearchRankEffect(_equip_info.item_id, ref rank_type, ref rank);
        if (rank_type > 0)
        {
            //  ランク効果
            m_SetEffTitleLabel.text = GameDataManager.SystemText.SearchTextString("mysta_rank_eff");
            // The rank line is shown only when the caller allows rank display and rank is above 0;
            // otherwise the page shows the "none" text. has_set_rank_effect stays true either way,
            // so the third page still exists.
            if (_param.m_is_rank_effect && rank > 0)
            {
                SetEff(_skill_list, m_SetEffLabel, null, rank_type, rank);
            }
            else
            {
                SetEff(null, m_SetEffLabel, null);
            }
        }
        else
        {
            //  セットボーナス
            m_SetEffTitleLabel.text = GameDataManager.SystemText.SearchTextString("mysta_set_eff");
            GDSItemConfig.SetEffect _set_effect = GameDataManager.ItemConfig.SearchSetEffectByItemId(_equip_info.item_id);
            if (_set_effect != null)
            {
                SetEff(_set_effect.eskill, m_SetEffLabel, null);
            }
            else
            {
                // Without a rank effect or a set bonus, the view is limited to two pages.
                has_set_rank_effect = false;
                SetEff(null, m_SetEffLabel, null);
            }
        }

        // Every setup starts on the status page, whatever page was open before.
        m_EquipPage = EQUIP_PAGE.STATUS;
        if (has_set_rank_effect)
        {
            m_EquipMaxPage = EQUIP_PAGE.MAX;
        }
        else
        {
            m_EquipMaxPage = EQUIP_PAGE.SET;
        }

        // ここで改めてページを設定し直す
        SetupEquipPage(m_EquipPage);

        // The SelectObject and SelectEquipInfo getters read these fields. PageChange also relies
        // on m_select_equip_info being non-null.
        m_select_object     = _param.m_sel_obj;
        m_select_equip_info = _equip_info;
        m_is_btn_remove     = false;

        m_EquipButton.gameObject    .SetActive(_param.m_equ_change);
        m_PageChangeButton.gameObject.SetActive(!_param.m_equ_prev);
        m_CloseButton.gameObject    .SetActive(false);
        m_EquipArrow.gameObject     .SetActive(_param.m_equ_prev);

        // In the EQUIP type, the E mark appears only in preview. Other types show E for the
        // wearer, E_OTHER for another equip state, or hide the mark when neither flag is set.
        MenuUtil.SetEquipMarkSprite(m_EquipCheckIcon, MenuUtil.EQUIP_MARK.E);
        if (m_status_type == MainMenuItemStatus.STATUS_TYPE.EQUIP)
        {
            m_EquipCheckIcon.gameObject.SetActive(_param.m_equ_prev);
        }
        else
        {
            if (_param.m_is_equip)
            {
                MenuUtil.SetEquipMarkSprite(m_EquipCheckIcon, MenuUtil.EQUIP_MARK.E);
            }
            else if (_param.m_is_equip_other)
            {
                MenuUtil.SetEquipMarkSprite(m_EquipCheckIcon, MenuUtil.EQUIP_MARK.E_OTHER);
            }
            m_EquipCheckIcon.gameObject.SetActive(_param.m_is_equip || _param.m_is_equip_other);
        }

        bool _is_same = false;
        m_now_equip_info = null;

        // Only SetupEquip assigns the window handles, and later setups keep them. When either
        // handle is set, the current equipment comes from m_equ_handle and "same" means equal
        // keys. Otherwise it comes from m_equ_info and "same" means equal item ids.
        if ((!m_handle.IsNull) || (!m_equ_handle.IsNull))
        {
            UInt32 _equip_now_item_id = PlayDataManager.InventoryStatus.GetItemID(m_equ_handle);
            m_now_equip_info = GameDataManager.ItemConfig.SearchEquip(_equip_now_item_id);
            if (m_handle.key == m_equ_handle.key)
            {
                _is_same = true;
            }
        }
        else if (_param.m_equ_info != null)
        {
            // Looked up again by id so the equip config entry is used rather than the base info
            // passed in.
            m_now_equip_info = GameDataManager.ItemConfig.SearchEquip(_param.m_equ_info.item_id);
            if ((_equip_info != null) &&
                (m_now_equip_info != null) &&
                (_equip_info.item_id == m_now_equip_info.item_id))
            {
                _is_same = true;
            }
        }

        // For the same item, the button becomes a dimmed "equipped" state (gray 0.6 background,
        // yellow text, no collision), unless removal is allowed. In that case it shows a red
        // remove label with collision on and sets m_is_btn_remove.
        if (_is_same)
        {
            Color32 _base_color = new Color32(255, 230, 000, 255);
            Color32 _shadow_color = new Color32(027, 027, 027, 255);
            float _base_alpha = 0.6f;

            // 解除ボタン
            string _str_id = "itm_sta_win_equ2";
            // m_now_equip_info is dereferenced here, so the "same" case expects the current
            // equipment lookup to have succeeded.
            if (MenuUtil.IsEnableRemoveEquip(m_now_equip_info.item_ctgy, m_now_equip_info.item_type))
            {
                _base_color = new Color32(206, 0, 0, 255);
                _shadow_color = new Color32(255, 255, 255, 255);
                _base_alpha = 1.0f;
                _str_id = "itm_sta_info_remove";
                m_is_btn_remove = true;
            }

            m_EquipButtonCollision.enabled = m_is_btn_remove;
            m_EquipButtonBG.color = new Color(_base_alpha, _base_alpha, _base_alpha, 1.0f);
            m_EquipButtonLabel.text = GameDataManager.SearchSystemTextString(_str_id);
            m_EquipButtonLabel.TopColor = _base_color;
            m_EquipButtonLabel.BottomColor = _base_color;
            m_EquipButtonLabel.effectColor = _shadow_color;
        }
        else
        {
            Color32 _base_color = new Color32(255, 255, 255, 255);
            Color32 _shadow_color = new Color32(027, 027, 027, 255);

            m_EquipButtonCollision.enabled = true;
            m_EquipButtonBG.color = Color.white;
            m_EquipButtonLabel.text = GameDataManager.SearchSystemTextString("itm_sta_win_equ");
            m_EquipButtonLabel.TopColor = _base_color;
            m_EquipButtonLabel.BottomColor = _base_color;
            m_EquipButtonLabel.effectColor = _shadow_color;
        }

        // The item level comes from the shown item's enhancement value m_plus.
        if (m_ItemLvNumLabel != null)
        {
            m_ItemLvNumLabel.text = GetItemLevelText(_equip_info.CalcItemLv(_param.m_plus));
        }

        SetupEquipCondLabel(_equip_info);

        // Six stat rows. _prev comes from the current equipment with m_equip_plus and _to from the
        // shown item with m_plus. An index past a config's equip_prm length counts as 0, and with
        // no current equipment _prev stays 0, so any positive _to shows as an increase.
        for (int i = 0, iPARAM_NUM = 6; i < iPARAM_NUM; ++i)
        {
            int _prev = 0, _to = 0;

            // These first values are recomputed below, with or without the extra-skill lists
            // depending on m_reflect_eskill_param.
            if (m_now_equip_info != null)
            {
                if (i < m_now_equip_info.equip_prm.Length)
                {
                    _prev = MenuUtil.CalcEquipBaseParam(m_now_equip_info, (GDSItemConfig.EQUIP_PARAM)i, _param.m_equip_plus, null);
                }
                else
                {
                    _prev = 0;
                }
            }

            if (_equip_info != null)
            {
                if (i < _equip_info.equip_prm.Length)
                {
                    _to = MenuUtil.CalcEquipBaseParam(_equip_info, (GDSItemConfig.EQUIP_PARAM)i, _param.m_plus, null);
                }
                else
                {
                    _to = 0;
                }
            }

            // With skills reflected, each side uses its own extra-skill list: m_equip_eskill_list
            // for the current equipment and m_eskill_list for the shown item.
            if (_param.m_reflect_eskill_param)
            {
                // 拡張スキルを反映させる
                if (m_now_equip_info != null)
                {
                    if (i < m_now_equip_info.equip_prm.Length)
                    {
                        _prev = MenuUtil.CalcEquipBaseParam(m_now_equip_info, (GDSItemConfig.EQUIP_PARAM)i, _param.m_equip_plus, _param.m_equip_eskill_list);
                    }
                    else
                    {
                        _prev = 0;
                    }
                }

                if (_equip_info != null)
                {
                    if (i < _equip_info.equip_prm.Length)
                    {
                        _to = MenuUtil.CalcEquipBaseParam(_equip_info, (GDSItemConfig.EQUIP_PARAM)i, _param.m_plus, _param.m_eskill_list);
                    }
                    else
                    {
                        _to = 0;
                    }
                }
            }
            else
            {
                // 拡張スキルを反映させない
                if (m_now_equip_info != null)
                {
                    if (i < m_now_equip_info.equip_prm.Length)
                    {
                        _prev = MenuUtil.CalcEquipBaseParam(m_now_equip_info, (GDSItemConfig.EQUIP_PARAM)i, _param.m_equip_plus, null);
                    }
                    else
                    {
                        _prev = 0;
                    }
                }

                if (_equip_info != null)
                {
                    if (i < _equip_info.equip_prm.Length)
                    {
                        _to = MenuUtil.CalcEquipBaseParam(_equip_info, (GDSItemConfig.EQUIP_PARAM)i, _param.m_plus, null);
                    }
                    else
                    {
                        _to = 0;
                    }
                }
            }


            // _src is 0, so the number shown is the absolute new value, clamped to 999, and the
            // color reflects the comparison. For example, 15 against 22 shows "22" in green with
            // the up arrow.
            Color _color = Color.black;
            m_Params[i].m_ValueLabel.text = GetStatusValueText(0, _prev, _to, out _color);
            m_Params[i].m_ValueLabel.TopColor = _color;
            m_Params[i].m_ValueLabel.BottomColor = _color;

            // The arrow is chosen by comparing the returned color, so the "none" and no-change
            // cases hide the arrow.
            if (_color == sm_color_status_up)
            {
                m_Params[i].m_UpDownSprite.enabled = true;
                m_Params[i].m_UpDownSprite.spriteName = "ico_sta_up";
                m_Params[i].m_UpDownSprite.MakePixelPerfect();
            }
            else if (_color == sm_color_status_down)
            {
                m_Params[i].m_UpDownSprite.enabled = true;
                m_Params[i].m_UpDownSprite.spriteName = "ico_sta_down";
                m_Params[i].m_UpDownSprite.MakePixelPerfect();
            }
            else
            {
                m_Params[i].m_UpDownSprite.enabled = false;
            }
        }


        // 装備可能キャラのみ表示
        if (_param.m_job != GameDataCommon.JOB.NONE)
        {
            // The fit mark appears only when a job is known, and it may be hidden again at the end
            // of this block if the player cannot equip the item.
            m_EquipFitSprite.gameObject.SetActive(true);

            // 職業パラメータ
            GDSItemConfig.EQUIP_PARAM _job_prm = GDDCharaStatus.GetJobProperEquipParam(_param.m_job);
            // Value of the parameter tied to the player's current job, used to break ties in the
            // search below.
            int _job_prm_num = _equip_info.equip_prm[(int)_job_prm];

            // 適職判定
            GDSItemConfig.EQUIP_PARAM[] _check_params = {
                GDSItemConfig.EQUIP_PARAM.STR,
                GDSItemConfig.EQUIP_PARAM.MND,
                GDSItemConfig.EQUIP_PARAM.DEX,
                GDSItemConfig.EQUIP_PARAM.QUI
            };
            // Finds the largest of STR, MND, DEX and QUI. Because the check uses >=, a later tie
            // wins, but a value equal to the job parameter's value selects the job parameter. For
            // example, with job DEX and STR 10, MND 5, DEX 10, QUI 3, the result is DEX and the
            // mark is fit1; with DEX 4 and STR 10, it is STR and the mark is fit2.
            int _max_num       = -1;
            GDSItemConfig.EQUIP_PARAM _max_prm = GDSItemConfig.EQUIP_PARAM.NUM;
            foreach (GDSItemConfig.EQUIP_PARAM _prm in _check_params)
            {
                int _num = _equip_info.equip_prm[(int)_prm];
                if (_num >= _max_num)
                {
                    // 同値の場合、下駄値があるもの優先とする
                    if (_num == _job_prm_num)
                    {
                        _max_prm = _job_prm;
                    }
                    else
                    {
                        _max_prm = _prm;
                    }
                    _max_num = _num;
                }
            }

            if (_max_prm == _job_prm)
            {
                m_EquipFitSprite.spriteName = "ico_fit1";
            }
            else
            {
                m_EquipFitSprite.spriteName = "ico_fit2";
            }

            // 装備出来ない場合は表示を消す
            if (_equip_info.equip_cond != null)
            {
                // Hidden when the item's conditions reject the player's gender and job.
                if (!_equip_info.IsEnableEquip(_param.m_gender, _param.m_job, 99))
                {
                    m_EquipFitSprite.gameObject.SetActive(false);
                }
            }
        }


        // 製作者
        if ((_param.m_producer_name != null) && (_param.m_producer_name != string.Empty))
        {
            m_CrafterLabel.gameObject.SetActive(true);
            m_CrafterLabel.text = _param.m_producer_name;
        }
        else
        {
            m_CrafterLabel.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Error handlers like this one are passed to MenuUtil.ButtonAction with their buttons. Each
    /// forwards to its matching On*Func callback when that callback is set.
    /// </summary>
    public void OnErrorRecipeButtonClick( GameObject _obj )
    {
        if (OnErrorRecipeFunc != null)
        {
            OnErrorRecipeFunc();
        }
    }

    public void OnErrorUseButtonClick( GameObject _obj )
    {
        if (OnErrorUseFunc != null)
        {
            OnErrorUseFunc();
        }
    }

    public void OnErrorDivButtonClick( GameObject _obj )
    {
        if (OnErrorDivFunc != null)
        {
            OnErrorDivFunc();
        }
    }

    public void OnErrorDiscardButtonClick( GameObject _obj )
    {
        if (OnErrorDiscardFunc != null)
        {
            OnErrorDiscardFunc();
        }
    }



    /// <summary>
    /// Loads the item icon under m_EquipIcon. It returns at once when the same item id is already
    /// loaded, which means m_item_info must be non-null, because its id is read before the null
    /// check.
    /// </summary>
    public void SetupIcon(ItemParam _param)
    {
        // すでに読み込まれている場合は何もしない
        if (m_LoadIconItemId == _param.m_item_info.item_id)
            return;
        
        if (_param.m_item_info == null)
            return;

        GameObject parent = m_EquipIcon.gameObject;

        // Releases the previous icon through whichever helper loaded it and destroys its sprite
        // before a new one is created.
        if (this.MergeCtx != null)
        {
            if (m_LoadIconItemId != 0)
            {
                IconManager.UnloadRequestTexture(m_LoadIconItemId);
                m_LoadIconItemId = 0;
            }

            if (m_IconSprite != null)
            {
                DestroyImmediate(m_IconSprite.gameObject);
                m_IconSprite = null;
            }

            this.MergeCtx = null;
        }

        if (this.TexUiCtx != null)
        {
            if (m_LoadIconItemId != 0)
            {
                TextureUIHelper.UnloadRequestTexture(this.TexUiCtx);
                m_LoadIconItemId = 0;
            }

            if (m_IconSprite != null)
            {
                DestroyImmediate(m_IconSprite.gameObject);
                m_IconSprite = null;
            }

            this.TexUiCtx = null;
        }


        UISprite _sprite;
        // Creates a fresh child named "Background" under the icon parent to host the new sprite.
        GameObject _work_obj = MenuLayoutParts.CreateChild("Background", parent, parent.layer);
        if (!_param.m_not_merge)
        {
            this.MergeCtx = IconManager.LoadRequestTextureFromItem(_param.m_item_info.item_id);
            _sprite = IconManager.CreateRequestNGUIObject(this.MergeCtx, _work_obj, false);
        }
        else
        {
            //! テクスチャを読み込めるように修正
            string _path = "Menu/Icon/itm" + _param.m_item_info.GetIconID().ToString("d9") + ".png";
            // The path embeds the icon id zero-padded to nine digits, so icon 123 gives
            // itm000000123.png.
            this.TexUiCtx = TextureUIHelper.LoadRequestTexture(_path);
            _sprite = TextureUIHelper.CreateRequestNGUIObject(this.TexUiCtx, _work_obj, ShaderBank.Find("Unlit/Transparent Colored", false), false);
        }


        // Both loaders produce a sprite that is scaled to ICON_SIZE.
        _sprite.transform.localScale = MainMenuItemStatus.ICON_SIZE;
     
        // 読み込みIDの登録
        m_LoadIconItemId = _param.m_item_info.item_id;
        m_IconSprite = _sprite;

        // An empty plate name hides the plate sprite.
        string _plate_name = MenuUtil.GetItemPlateString(_param.m_item_info);
        if (_plate_name != string.Empty)
        {
            m_IconPlate.gameObject.SetActive(true);
            m_IconPlate.spriteName = _plate_name;
        }
        else
        {
            m_IconPlate.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clamps to the limit, so 1,234,567 with the default limit shows 999999. The text turns red at
    /// zero.
    /// </summary>
    public void SetStockNum(UInt32 _stockNum, UInt32 _limitNum = STOCK_NUM_MAX)
    {
        if (_stockNum > _limitNum)
            _stockNum = _limitNum;

        m_StockNumLabel.text = _stockNum.ToString();
        m_StockNumLabel.TopColor = _stockNum == 0 ? STOCK_NUM_ZERO_COLOR : STOCK_NUM_COLOR;
        m_StockNumLabel.BottomColor = _stockNum == 0 ? STOCK_NUM_ZERO_COLOR : STOCK_NUM_COLOR;
    }

    /// <summary>
    /// Wraps MenuUtil.ButtonAction so a disabled Use button is given the error click handler.
    /// </summary>
    public void SetUseButtonEnable(bool _bEnable)
    {
        MenuUtil.ButtonAction(m_UseButton, _bEnable, OnErrorUseButtonClick);
    }

    public void SetDivButtonEnable(bool _bEnable)
    {
        MenuUtil.ButtonAction(m_DivButton, _bEnable, OnErrorDivButtonClick);
    }

    /// <summary>
    /// Fills the non-equipment view: description, stock count, rune nodes, equip mark, action
    /// buttons by category, recipe item level, condition and production level, cleared effect lines
    /// and cleared selection. It also sets the recipe button's lock state from inventory fullness.
    /// </summary>
    public void SetupNormalCategory(ItemParam _param)
    {
        m_CommentNode.gameObject.SetActive(true);
        m_CommentLabel.text = _param.m_item_info.GetDescText();
        m_CommentLabel.gameObject.SetActive(true);

        // 生産者に関するメッセージを消す
        m_CrafterLabel.gameObject.SetActive(false);


        // 装備効果を消す
        m_EquipFitSprite.gameObject.SetActive(false);

        // Stock is shown only for stackable items, meaning stack_max above 0. Runes hide it again
        // below.
        if (_param.m_item_info.stack_max > 0)
        {
            m_StockNode.gameObject.SetActive(true);
            SetStockNum((uint)_param.m_stock_num, STOCK_NUM_MAX);
        }

        // Both rune categories swap the stock node for the rune node, and only skill runes show
        // the element node.
        if (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.SKILL_RUNE)
        {
            m_ElementNode.SetActive(true);
            m_StockNode.gameObject.SetActive(false);
            m_RuneNode.gameObject.SetActive(true);
        }

        if (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ABILITY_RUNE)
        {
            m_StockNode.gameObject.SetActive(false);
            m_RuneNode.gameObject.SetActive(true);
        }

        // 装備品確認アイコン
        if (MenuUtil.IsItemTypeMount(_param.m_item_info))
        {
            MenuUtil.SetEquipMarkSprite(m_EquipCheckIcon, MenuUtil.EQUIP_MARK.R);
        }
        else if (_param.m_is_equip)
        {
            MenuUtil.SetEquipMarkSprite(m_EquipCheckIcon, MenuUtil.EQUIP_MARK.E);
        }
        else if (_param.m_is_equip_other)
        {
            MenuUtil.SetEquipMarkSprite(m_EquipCheckIcon, MenuUtil.EQUIP_MARK.E_OTHER);
        }

        // Visibility depends only on the two equip flags, so the R mark chosen for mount items
        // appears only when one of those flags is also set.
        m_EquipCheckIcon.gameObject.SetActive(_param.m_is_equip || _param.m_is_equip_other);

        m_PageChangeButton.gameObject.SetActive(false);
        m_EquipButton   .gameObject.SetActive(false);
        m_DiscardButton .gameObject.SetActive(false);
        m_PutButton     .gameObject.SetActive(false);
        m_TakeButton    .gameObject.SetActive(false);
        m_SelectButton  .gameObject.SetActive(false);
        m_HideButton    .gameObject.SetActive(false);

        // Recipe visibility needs the flag and talk-event check above as well as an allowed
        // category.
        bool _is_trust_recipe = IsValidRecipeButton();

        // CONSUME shows Use and Split. MATERIAL shows Split and shows Recipe only for types other
        // than MATERIAL_OTHER. IMPORTANT shows a Use button relabeled for riding only on the RIDE
        // type. Every other category shows none of the three.
        switch (_param.m_item_info.item_ctgy)
        {
        case (uint)GDSItemConfig.CATEGORY.CONSUME:
            m_RecipeButton.gameObject.SetActive( _is_trust_recipe );
            m_UseButton   .gameObject.SetActive(true);
            m_UseButtonLabel.text = GameDataManager.SearchSystemTextString("itm_btn_use");
            m_DivButton   .gameObject.SetActive(true);
            break;
        case (uint)GDSItemConfig.CATEGORY.MATERIAL:
            m_RecipeButton.gameObject.SetActive( _is_trust_recipe && !(_param.m_item_info.item_type == (uint)GDSItemConfig.TYPE.MATERIAL_OTHER) );
            m_UseButton   .gameObject.SetActive(false);
            m_DivButton   .gameObject.SetActive(true);
            break;
        case (uint)GDSItemConfig.CATEGORY.IMPORTANT:
            m_RecipeButton .gameObject.SetActive(false);

            if (_param.m_item_info.item_type == (uint)GDSItemConfig.TYPE.RIDE )
            {
                m_UseButton   .gameObject.SetActive(true);
                m_UseButtonLabel.text = GameDataManager.SearchSystemTextString("itm_sta_info_ride");
            }
            else
            {
                m_UseButton   .gameObject.SetActive(false);
            }

            m_DivButton   .gameObject.SetActive(false);
            break;
        default:
            m_RecipeButton .gameObject.SetActive(false);
            m_UseButton   .gameObject.SetActive(false);
            m_DivButton   .gameObject.SetActive(false);
            break;
        }

        m_EquipNode.SetActive(false);

        // アイテムレベルネームの切替
        if( MenuUtil.IsItemCategoryRecipe( _param.m_item_info ) )
        {
            m_ItemLvNode.gameObject.SetActive(true);
            m_EquipCondNode.gameObject.SetActive(true);
            m_StockNode.gameObject.SetActive(false);

            m_ProductLvNode.gameObject.SetActive(true);

            // Recipe layout moves the comment node to Y -64 and the item-level and condition nodes
            // to Y -32. A recipe whose target isn't equipment puts the comment back at 0 and hides
            // those nodes.
            m_CommentNode.transform.localPosition = new Vector3( m_CommentNode.transform.localPosition.x, -64.0f, m_CommentNode.transform.localPosition.z);
            m_ItemLvNode.transform.localPosition = new Vector3( m_ItemLvNode.transform.localPosition.x,-32.0f,m_ItemLvNode.transform.localPosition.z);
            m_EquipCondNode.transform.localPosition = new Vector3( m_EquipCondNode.transform.localPosition.x,-32.0f,m_EquipCondNode.transform.localPosition.z);

            // The level, conditions and name come from the item the recipe produces, found through
            // its TargetID, not from the recipe item itself.
            GDSItemConfig.RecipeInfo _recipe_info = GameDataManager.ItemConfig.SearchRecipe(_param.m_item_info.item_id);
            if (_recipe_info != null)
            {
                GDSItemConfig.EquipInfo _equip_info = GameDataManager.ItemConfig.SearchEquip(_recipe_info.TargetID);
                if (_equip_info != null)
                {
                    m_ItemLvNumLabel.text = GetItemLevelText(_equip_info.CalcItemLv(0));

                    // 装備条件
                    SetupEquipCondLabel(_equip_info);

                    // アイテム名
                    MenuUtil.SetupMenuItemLabel(m_NameLabel, _equip_info, _param.m_plus, true, 1);
                }
                else
                {
                    m_CommentNode.transform.localPosition = new Vector3( m_CommentNode.transform.localPosition.x,0.0f, m_CommentNode.transform.localPosition.z);
                    m_ItemLvNode.gameObject.SetActive(false);
                    m_EquipCondNode.gameObject.SetActive(false);

                    // 装備条件
                    SetupEquipCondLabel(null);
                }

                // The recipe id is then looked up in a separate config to get the production skill
                // requirement.
                UInt32 _recipe_id = _recipe_info.RecipeID;
                GDSMakeConfig.RecipeInfo _make_recipe_info = GameDataManager.MakeConfig.SearchRecipe((int)_recipe_id);
                if (_make_recipe_info != null)
                {
                    // 生産レシピの作成条件取得
                    int make_skill_no =(int)_make_recipe_info.make_condition[0].type;
                    int make_skill_num = _make_recipe_info.make_condition[0].level;

                    // 生産に関するスキルレベルネーム
                    m_ProductLvNumLabel.text = string.Format(GameDataManager.SearchSystemTextString("itm_sta_info_product_lv_num"),
                        GameDataManager.SearchSystemTextString("make_pzl_skill_name",make_skill_no), make_skill_num);
                }
            }
            
        }

        // エフェクトを消す
        SetEff(null, m_EffLabel, m_EffIcon);
        // Clears both effect lists; each then shows only its "none" line.
        SetEff(null, m_SetEffLabel, null);


        // Clearing m_select_equip_info makes PageChange ignore requests while a non-equipment item
        // is shown.
        m_select_object     = null;
        m_select_equip_info = null;
        m_now_equip_info    = null;

        // レシピは持ち物が満杯だと表示しなくする
        MenuUtil.ButtonAction(m_RecipeButton, !MenuUtil.IsItemFull() , OnErrorRecipeButtonClick);


        // A normal item never carries the remove state into a later equip-button click.
        m_is_btn_remove = false;
    }

    /// <summary>
    /// The handles must be stored before SetupItemCommon and SetupEquipCategory run, because
    /// SetupEquipCategory compares them to decide the "same item" state.
    /// </summary>
    public void SetupEquip(EquipParam _param)
    {
        SetTypeActive(STATUS_TYPE.EQUIP);

        m_status_type = STATUS_TYPE.EQUIP;

        m_handle = _param.m_handle;
        m_equ_handle = _param.m_equ_handle;
        
        SetupItemCommon(_param);
        
        SetupEquipCategory(_param);
        
        // The Hide button appears unless the window is in preview mode.
        m_HideButton.gameObject.SetActive(_param.m_equ_prev ? false : true);
    }

    /// <summary>
    /// Shared reset and header setup for every Setup* path. It hides the variant nodes, zeros their
    /// positions, clears the rune flags, loads the icon and name, fills the category icon and text
    /// and the element icon, and for runes fills the MP, weapon, chip and element lines and the
    /// rune button state.
    /// </summary>
    public void SetupItemCommon(ItemParam _param)
    {
        m_EquipNode.gameObject.SetActive (false);
        m_RuneNode.gameObject.SetActive  (false);
        m_StockNode.gameObject.SetActive (false);
        m_ElementNode.gameObject.SetActive(false);
        m_CommentNode.gameObject.SetActive(false);

        // Positions are reset here because the recipe and skill-rune layouts move these nodes.
        m_ElementNode.transform.localPosition = new Vector3(0, 0);
        m_CommentNode.transform.localPosition = new Vector3(0, 0);
        m_ItemLvNode.transform.localPosition = new Vector3(0, 0);
        m_EquipCondNode.transform.localPosition = new Vector3(0, 0);

        m_ItemLvNode.gameObject.SetActive(false);
        m_EquipCondNode.gameObject.SetActive(false);
        m_ProductLvNode.gameObject.SetActive(false);

        m_CancelButton.gameObject.SetActive(_param.m_is_cancel_button);

        // These flags decide which callback OnReanSkill invokes. Clearing them here stops a rune
        // state from leaking into the next item.
        m_is_lock_skill    = false;
        m_is_remove_rune   = false;
        m_is_swap_rune     = false;


        // アイコン
        SetupIcon(_param);
        

        // アイテム名
        MenuUtil.SetupMenuItemLabel(m_NameLabel, _param.m_item_info, _param.m_plus, false, 1);


        // Null when the item info is not an EquipInfo, which skips the transform-base lookups
        // below.
        GDSItemConfig.EquipInfo _equip_info = _param.m_item_info as GDSItemConfig.EquipInfo;

        // Recipe items and the single item id listed here get no category icon.
        if (MenuUtil.IsItemCategoryRecipe(_param.m_item_info) || _param.m_item_info.item_id == 10100011)
        {
            m_CategoryIcon.gameObject.SetActive(false);
        }
        else
        {
            m_CategoryIcon.gameObject.SetActive(true);

            // When an equipment item has a transform base id, its category comes from the base
            // item. If that lookup fails, the icon and text keep their earlier values.
            if (( _equip_info != null ) && ( _equip_info.GetTransBaseID() != 0 ))
            {
                GDSItemConfig.BaseInfo _trans_base_info = GameDataManager.ItemConfig.SearchAll(_equip_info.GetTransBaseID());
                if (_trans_base_info != null)
                {
                    m_CategoryIcon.spriteName = MenuUtil.GetCategoryIconSpriteName(_trans_base_info.item_ctgy, _trans_base_info.item_type);
                }
            }
            else
            {
                m_CategoryIcon.spriteName = MenuUtil.GetCategoryIconSpriteName(_param.m_item_info.item_ctgy, _param.m_item_info.item_type);
            }
        }

        if (( _equip_info != null ) && ( _equip_info.GetTransBaseID() != 0 ))
        {
            GDSItemConfig.BaseInfo _trans_base_info = GameDataManager.ItemConfig.SearchAll(_equip_info.GetTransBaseID());
            if (_trans_base_info != null)
            {
                m_CategoryName.text = MenuUtil.GetCategoryText(_trans_base_info.item_ctgy, _trans_base_info.item_type);
            }
        }
        else
        {
            m_CategoryName.text = MenuUtil.GetCategoryText(_param.m_item_info.item_ctgy, _param.m_item_info.item_type);
        }

        // 属性アイコン
        GDSItemConfig.EquipInfo _equi_info = GameDataManager.ItemConfig.SearchEquip(_param.m_item_info.item_id);
        // The element icon is updated only for items with an equip config; other items leave it as
        // it was.
        if (_equi_info != null)
        {
            string _element_icon_name = ApiMenuUtil.GetAttrIconString(_equi_info.element_type);
            if (_element_icon_name != string.Empty)
            {
                m_ElementIcon.gameObject.SetActive(true);
                m_ElementIcon.spriteName = _element_icon_name;
            }
            else
            {
                m_ElementIcon.gameObject.SetActive(false);
            }
        }


        // Only rune items continue past here.
        GDSItemConfig.RuneInfo  _rune_info  = _param.m_item_info as GDSItemConfig.RuneInfo;
        if (_rune_info != null)
        {
            // アクティブ技の場合
            if (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.SKILL_RUNE)
            {
                // MP消費
                m_ConsumeMpLabel.gameObject.SetActive(false);

                // 個人ウエポン
                m_PrivateWeaponLabel.gameObject.SetActive(false);

                // スキルチップ
                m_NeedSkillChip.gameObject.SetActive(false);
                m_SkillChipNumLabel.gameObject.SetActive(false);

                // The rune button needs the caller's permission and is hidden in preview.
                m_ReanSkillButton.gameObject.SetActive(_param.m_is_use_btn_rune && !_param.m_equ_prev);


                // Skill runes raise the element node to Y 34.
                m_ElementNode.transform.localPosition = new Vector3(0, 34);

                // The battle command data supplies the MP cost and the status effects that the
                // element is read from.
                GDSBtlCmd.Data _data = GameDataManager.BattleCommand.SearchBtlCmdData(_rune_info.GetBtlCmd());

                // コスト
                if (_data != null && _data.mpCost > 0)
                {
                    string base_text = GameDataManager.SearchSystemTextString("itm_sta_win_con_mp");
                    // The "<SKILL_COST>" token in the text is replaced with the cost. The label
                    // stays hidden when the cost is 0 or no data exists.
                    m_ConsumeMpLabel.text = base_text.Replace("<SKILL_COST>", _data.mpCost.ToString());

                    m_ConsumeMpLabel.gameObject.SetActive(true);
                }

                // 個人ウエポン
                if (_rune_info.item_type != 0)
                {
                    string base_text = GameDataManager.SearchSystemTextString("itm_sta_info_private_weapon");
                    string weapon_type_text = MenuUtil.GetCategoryText((uint)GDSItemConfig.CATEGORY.WEAPON, _rune_info.item_type);
                    m_PrivateWeaponLabel.text = base_text.Replace("<WEAPON_TYPE>", weapon_type_text);

                    m_PrivateWeaponLabel.gameObject.SetActive(true);
                }
                else
                {
                    m_PrivateWeaponLabel.text = GameDataManager.SearchSystemTextString("itm_sta_info_common_weapon");
                    m_PrivateWeaponLabel.gameObject.SetActive(true);
                }


                // spスキル
                if (_rune_info.GetNeedSkillTip() > 0)
                {
                    m_SkillChipNumLabel.text = _rune_info.GetNeedSkillTip().ToString();
                    m_NeedSkillChip.gameObject.SetActive(true);
                    m_SkillChipNumLabel.gameObject.SetActive(true);
                }


                // 属性
                if (_data != null)
                {
                    // Starts from the NONE element icon. The first HP damage or magic HP damage
                    // effect then supplies the element through its first integer parameter.
                    string _element_icon_name = ApiMenuUtil.GetAttrIconString(GameDataCommon.ELEMENT.NONE);
                    for (uint i = 0 ; i < _data.stEffNum ; ++i)
                    {
                        // Status effects are stored in one shared table; this command's entries
                        // start at stEffIdx and span stEffNum entries.
                        GDSBtlCmd.StEff _steff = GameDataManager.BattleCommand.stEff[ _data.stEffIdx + i ];
                        if (
                            (_steff.stEff.id == DEF_BTL_STATUS_EFFECT_DEF.HP_DAMAGE) ||
                            (_steff.stEff.id == DEF_BTL_STATUS_EFFECT_DEF.MAG_HP_DAMAGE)
                        )
                        {
                            GameDataCommon.ELEMENT _element_type = (GameDataCommon.ELEMENT)_steff.GetParamInt(0);
                            _element_icon_name = ApiMenuUtil.GetAttrIconString(_element_type);
                            break;
                        }
                    }

                    if (_element_icon_name != string.Empty)
                    {
                        m_ElementIcon.gameObject.SetActive(true);
                        m_ElementIcon.spriteName = _element_icon_name;
                    }
                    else
                    {
                        m_ElementIcon.gameObject.SetActive(false);
                    }
                }
            }

            // パッシブ技の場合
            if (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ABILITY_RUNE)
            {
                // MP消費
                m_ConsumeMpLabel.gameObject.SetActive(false);

                // 個人ウエポン
                m_PrivateWeaponLabel.text = GameDataManager.SearchSystemTextString("itm_sta_info_passive_rune");
                m_PrivateWeaponLabel.gameObject.SetActive(true);

                // スキルチップ
                m_NeedSkillChip.gameObject.SetActive(false);
                m_SkillChipNumLabel.gameObject.SetActive(false);

                m_ReanSkillButton.gameObject.SetActive(_param.m_is_use_btn_rune && !_param.m_equ_prev);
            }

            // The click sound defaults to the set sound and is switched to the off sound only for
            // removal.
            MenuCommonButtonSound _sound = m_ReanSkillButton.GetComponent<MenuCommonButtonSound>();
            if (_sound != null)
            {
                _sound.SoundIDOnClick = (int)SoundDefine.SIGNAL_SE.MENU_ITEM_ENCHANT_SET;
            }

            // Checked in priority order: locked skill, then disabled, then the same item as
            // equipped (compared with ==) without a differing handle, which means remove. After
            // that, no equipped rune means set, and anything else means swap. At most one of the
            // lock, remove and swap flags becomes true, and OnReanSkill checks them in the same
            // order.
            if (_param.m_is_lock_skill )
            {
                // リインボタン
                m_ReanButtonLabel.text = GameDataManager.SearchSystemTextString("itm_sta_info_rean");

                m_is_lock_skill = true;
            }
            else if (_param.m_is_disable_rean)
            {
                m_ReanSkillButton.gameObject.SetActive(false);
            }
            else if ( ( _param.m_item_info == _param.m_equ_info ) && ( !_param.m_is_differ_handle ) )
            {
                // In the remove case, the off sound replaces the set sound assigned above.
                if (_sound != null)
                {
                    _sound.SoundIDOnClick = (int)SoundDefine.SIGNAL_SE.MENU_ITEM_ENCHANT_OFF;
                }

                // 解除ボタン
                m_ReanButtonLabel.text = GameDataManager.SearchSystemTextString("itm_sta_info_remove");

                m_is_remove_rune = true;
            }
            else if ( _param.m_equ_info == null )
            {
                // ルーン付けボタン
                m_ReanButtonLabel.text = GameDataManager.SearchSystemTextString("itm_sta_info_set");
            }
            else if ( _param.m_equ_info != null )
            {
                // ルーン付替えンボタン
                m_ReanButtonLabel.text = GameDataManager.SearchSystemTextString("itm_sta_info_swap");

                m_is_swap_rune = true;
            }


            // スキルチップ
            m_NeedSkillChip.gameObject.SetActive(m_is_lock_skill);
            // This overrides the skill-rune branch above: the chip labels stay visible only in the
            // locked state.
            m_SkillChipNumLabel.gameObject.SetActive(m_is_lock_skill);


            // 装備矢印
            m_EquipArrow.gameObject.SetActive(_param.m_equ_prev);

            //消す
            m_HideCollisionNode.SetActive(!_param.m_equ_prev);
        }
    }

    /// <summary>
    /// Read-only view: it runs the common setup and the category fill, then hides Use, Split and
    /// Recipe. Like the other Setup* methods, it returns without changes when there is no item
    /// info.
    /// </summary>
    public void SetupNormal(ItemParam _param)
    {
        if (_param.m_item_info == null)
            return;

        SetTypeActive(STATUS_TYPE.NORMAL);

        m_status_type = STATUS_TYPE.NORMAL;

        SetupItemCommon(_param);

        if ((_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON) || (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR))
        {
            SetupEquipCategory(_param);
        }
        else
        {
            SetupNormalCategory(_param);
        }

        m_UseButton.gameObject.SetActive(false);
        m_DivButton.gameObject.SetActive(false);
        m_RecipeButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same as SetupNormal but adds the Select button, whose label callers set through
    /// SetSelectButtonText.
    /// </summary>
    public void SetupSelect(ItemParam _param)
    {
        if (_param.m_item_info == null)
            return;

        SetTypeActive(STATUS_TYPE.SELECT);

        m_status_type = STATUS_TYPE.SELECT;

        SetupItemCommon(_param);

        if ((_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON) || (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR))
        {
            SetupEquipCategory(_param);
        }
        else
        {
            SetupNormalCategory(_param);
        }

        m_UseButton.gameObject.SetActive(false);
        m_DivButton.gameObject.SetActive(false);
        m_RecipeButton.gameObject.SetActive(false);
        m_SelectButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Keeps the Use and Recipe visibility chosen by the category fill and hides only Split.
    /// </summary>
    public void SetupItem(ItemParam _param)
    {
        if (_param.m_item_info == null)
            return;

        SetTypeActive(STATUS_TYPE.ITEM);

        m_status_type = STATUS_TYPE.ITEM;

        SetupItemCommon(_param);

        if ((_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON) || (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR))
        {
            SetupEquipCategory(_param);
        }
        else
        {
            SetupNormalCategory(_param);
        }

        m_DivButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only Split remains among the command buttons; Equip, Recipe, Use and Discard are hidden.
    /// </summary>
    public void SetupTidy(ItemParam _param)
    {
        if (_param.m_item_info == null)
            return;

        SetTypeActive(STATUS_TYPE.TIDY);

        m_status_type = STATUS_TYPE.TIDY;

        SetupItemCommon(_param);

        if ((_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON) || (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR))
        {
            SetupEquipCategory(_param);
        }
        else
        {
            SetupNormalCategory(_param);
        }

        m_DivButton.gameObject.SetActive(true);
        // Moves Split to x 229 and keeps its y and z.
        m_DivButton.gameObject.transform.localPosition = new Vector3( 229.0f, m_DivButton.gameObject.transform.localPosition.y, m_DivButton.gameObject.transform.localPosition.z );
        m_EquipButton.gameObject .SetActive(false);
        m_RecipeButton.gameObject.SetActive(false);
        m_UseButton.gameObject   .SetActive(false);
        m_DiscardButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows Discard and hides the other command buttons.
    /// </summary>
    public void SetupDiscard(ItemParam _param)
    {
        if (_param.m_item_info == null)
            return;

        SetTypeActive(STATUS_TYPE.DISCARD);

        m_status_type = STATUS_TYPE.DISCARD;

        SetupItemCommon(_param);

        if ((_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON) || (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR))
        {
            SetupEquipCategory(_param);
        }
        else
        {
            SetupNormalCategory(_param);
        }

        m_DivButton.gameObject   .SetActive(false);
        m_EquipButton.gameObject .SetActive(false);
        m_RecipeButton.gameObject.SetActive(false);
        m_UseButton.gameObject   .SetActive(false);
        m_DiscardButton.gameObject.SetActive(true);

        // Discard is active only when MenuUtil allows it, the item isn't equipped on either flag
        // and no talk event is running. Otherwise the discard error handler is attached.
        MenuUtil.ButtonAction(m_DiscardButton, MenuUtil.IsPossibleDiscardItem(_param.m_item_info) && (!_param.m_is_equip) && (!_param.m_is_equip_other) && (!PlayDataManager.IsRunningTalkEventFlg), OnErrorDiscardButtonClick);
    }

    /// <summary>
    /// Shows Put and hides the other command buttons.
    /// </summary>
    public void SetupPut(ItemParam _param)
    {
        if (_param.m_item_info == null)
            return;

        SetTypeActive(STATUS_TYPE.PUT);

        m_status_type = STATUS_TYPE.PUT;

        SetupItemCommon(_param);

        if ((_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON) || (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR))
        {
            SetupEquipCategory(_param);
        }
        else
        {
            SetupNormalCategory(_param);
        }

        m_DivButton.gameObject   .SetActive(false);
        m_EquipButton.gameObject .SetActive(false);
        m_RecipeButton.gameObject.SetActive(false);
        m_UseButton.gameObject   .SetActive(false);
        m_DiscardButton.gameObject.SetActive(false);
        m_PutButton.gameObject.SetActive(true);

        // Put is active only when allowed and the item isn't equipped. No error handler is passed
        // here.
        MenuUtil.ButtonAction(m_PutButton, MenuUtil.IsPossiblePutItem(_param.m_item_info) && (!_param.m_is_equip) && (!_param.m_is_equip_other));
    }

    /// <summary>
    /// Shows Take and hides the other command buttons; no extra condition is applied to Take.
    /// </summary>
    public void SetupTake(ItemParam _param)
    {
        if (_param.m_item_info == null)
            return;

        SetTypeActive(STATUS_TYPE.TAKE);

        m_status_type = STATUS_TYPE.TAKE;

        SetupItemCommon(_param);

        if ((_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON) || (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR))
        {
            SetupEquipCategory(_param);
        }
        else
        {
            SetupNormalCategory(_param);
        }

        m_DivButton.gameObject   .SetActive(false);
        m_EquipButton.gameObject .SetActive(false);
        m_RecipeButton.gameObject.SetActive(false);
        m_UseButton.gameObject   .SetActive(false);
        m_DiscardButton.gameObject.SetActive(false);
        m_TakeButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shop view hides every command button listed here, the Close button and the hide collision
    /// node.
    /// </summary>
    public void SetupShop(ItemParam _param)
    {
        if (_param.m_item_info == null)
            return;

        SetTypeActive(STATUS_TYPE.SHOP);

        m_status_type = STATUS_TYPE.SHOP;

        SetupItemCommon(_param);

        if ((_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON) || (_param.m_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR))
        {
            SetupEquipCategory(_param);
        }
        else
        {
            SetupNormalCategory(_param);
        }

        m_DivButton.gameObject   .SetActive(false);
        m_EquipButton.gameObject .SetActive(false);
        m_RecipeButton.gameObject.SetActive(false);
        m_UseButton.gameObject   .SetActive(false);
        m_DiscardButton.gameObject.SetActive(false);
        m_CloseButton.gameObject.SetActive(false);

        m_HideCollisionNode.gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches to the use-select layout, which shows the selection buttons and hides TopNode.
    /// </summary>
    public void PushUseSelect()
    {
        SetTypeActive(STATUS_TYPE.USE_SELECT);
    }

    /// <summary>
    /// Always returns to the ITEM type, whatever type was active before the push.
    /// </summary>
    public void PopUseSelect()
    {
        SetTypeActive(STATUS_TYPE.ITEM);
    }

    /// <summary>
    /// Saved by PushButtonState and restored by PopButtonState. Before any push, they hold false,
    /// so a pop without a push locks the buttons and hides both nodes.
    /// </summary>
    bool m_bTopNodeActive;
    bool m_bHideCollisionNodeActive;

    bool m_bUseButton;
    bool m_bRecipeButton;
    bool m_bDivButton;
    bool m_bDiscardButton;
    bool m_bPageChangeButton;

    // ボタン状態の保存
    public void PushButtonState()
    {
        // Records node activity and which buttons are unlocked (not IsActionLock), then locks all
        // five buttons. Calls must be paired with PopButtonState.
        m_bTopNodeActive            = m_TopNode.activeSelf;
        m_bHideCollisionNodeActive  = m_HideCollisionNode.activeSelf;

        m_bUseButton         = !m_UseButton.IsActionLock;
        m_bRecipeButton       = !m_RecipeButton.IsActionLock;
        m_bDivButton         = !m_DivButton.IsActionLock;
        m_bDiscardButton     = !m_DiscardButton.IsActionLock;
        m_bPageChangeButton  = !m_PageChangeButton.IsActionLock;

        MenuUtil.ButtonAction(m_UseButton       , false, OnErrorUseButtonClick);
        MenuUtil.ButtonAction(m_RecipeButton     , false, OnErrorRecipeButtonClick);
        MenuUtil.ButtonAction(m_DivButton       , false, OnErrorDivButtonClick);
        MenuUtil.ButtonAction(m_DiscardButton   , false, OnErrorDiscardButtonClick);
        MenuUtil.ButtonAction(m_PageChangeButton, false);
    }

    // ボタン状態の復元
    public void PopButtonState()
    {
        // Restores node activity and the lock state of each button. Buttons that were locked
        // before the push get their error handlers back.
        m_TopNode.SetActive(m_bTopNodeActive);
        m_HideCollisionNode.SetActive(m_bHideCollisionNodeActive);

        MenuUtil.ButtonAction(m_UseButton       , m_bUseButton       , OnErrorUseButtonClick);
        MenuUtil.ButtonAction(m_RecipeButton     , m_bRecipeButton     , OnErrorRecipeButtonClick);
        MenuUtil.ButtonAction(m_DivButton       , m_bDivButton       , OnErrorDivButtonClick);
        MenuUtil.ButtonAction(m_DiscardButton   , m_bDiscardButton   , OnErrorDiscardButtonClick);
        MenuUtil.ButtonAction(m_PageChangeButton, m_bPageChangeButton);
    }

    /// <summary>
    /// Marks the window as shown and starts the animation flags; Show calls it first.
    /// </summary>
    public void ToShow( )
    {
        m_is_cur_show = true;
        m_is_playing = true;
        m_is_in_anime = true;
        m_is_cancel_anime = true;
    }
    /// <summary>
    /// As an iterator, the body runs only when a runner such as StartCoroutine steps it.
    /// m_cur_panel must already be set by a Setup* call, because this method, unlike Hide, does not
    /// check it for null.
    /// </summary>
    public IEnumerator Show( Action _finish = null)
    {
        ToShow();

        OnShow(m_status_type, true);


        // The panel needs a MenuCommonAnimation component; its completion callback clears
        // m_is_in_anime.
        MenuCommonAnimation _anime = m_cur_panel.GetComponent<MenuCommonAnimation>();

        if ( IsAnimeQuick )
        {
            _anime.PlayListIndex = 2;
        }
        else
        {
            _anime.PlayListIndex = 0;
        }

        // The callback is reassigned on every Show, so only the latest run's flag is cleared.
        _anime.OnCompeteFunc = () => {
            m_is_in_anime = false;
        };

        _anime.RunTween();


        // Both tweens run at the same time. The loop waits for the cancel tween first, then for
        // the main one.
        if (m_CancelButton.gameObject.activeSelf)
        {
            MenuCommonAnimation _cancel_anime = m_CancelPanel.GetComponent<MenuCommonAnimation>();
            _cancel_anime.PlayListIndex = 0;
            _cancel_anime.OnCompeteFunc = () =>
            {
                m_is_cancel_anime = false;
            };
            _cancel_anime.RunTween();
            while (m_is_cancel_anime)
            {
                yield return null;
            }
        }

        while (m_is_in_anime)
        {
            yield return null;
        }

        m_is_playing = false;

        // Second OnShow call: it turns off the collision panel and back collider now that the
        // tween has finished.
        OnShow(m_status_type, false);

        if (_finish != null)
        {
            _finish();
        }

    }

    /// <summary>
    /// Marks the window as hidden and starts the animation flags; Hide calls it first.
    /// </summary>
    public void ToHide( )
    {
        m_is_cur_show = false;
        m_is_playing = true;
        m_is_in_anime = true;
        m_is_cancel_anime = true;
    }

    /// <summary>
    /// Like Show, but it tolerates a missing panel by treating the main tween as already finished.
    /// It ends by releasing the icon and clearing the current panel.
    /// </summary>
    public IEnumerator Hide(Action _finish = null)
    {
        ToHide();

        OnHide(m_status_type, true);

        // Quick hide uses tween entry 3 and normal hide uses entry 1.
        if (m_cur_panel != null)
        {
            MenuCommonAnimation _anime = m_cur_panel.GetComponent<MenuCommonAnimation>();
            if ( IsAnimeQuick )
            {
                _anime.PlayListIndex = 3;
            }
            else
            {
                _anime.PlayListIndex = 1;
            }

            _anime.OnCompeteFunc = () => {
                m_is_in_anime = false;
            };

            _anime.RunTween();
        }
        else
        {
            m_is_in_anime = false;
        }

        // The cancel panel plays entry 1 to close, and the loop waits for it before the main
        // tween.
        if (m_CancelButton.gameObject.activeSelf)
        {
            MenuCommonAnimation _cancel_anime = m_CancelPanel.GetComponent<MenuCommonAnimation>();
            _cancel_anime.PlayListIndex = 1;
            _cancel_anime.OnCompeteFunc = () =>
            {
                m_is_cancel_anime = false;
            };
            _cancel_anime.RunTween();
            while (m_is_cancel_anime)
            {
                yield return null;
            }
        }


        while (m_is_in_anime)
        {
            yield return null;
        }

        m_is_playing = false;

        // Called after the tween, this releases the icon texture and sprite.
        OnHide(m_status_type, false);

        // After this, IsVisible is false and Alpha does nothing until another setup assigns a
        // panel.
        m_cur_panel = null;

        if (_finish != null)
        {
            _finish();
        }
    }

    /// <summary>
    /// The same button either equips or removes, depending on the state SetupEquipCategory
    /// recorded.
    /// </summary>
    private void OnEquipButtonClick(GameObject _obj)
    {
        if (m_is_btn_remove)
        {
            if (OnItemRemoveFunc != null)
            {
                OnItemRemoveFunc();
            }
        }
        else
        {
            if (OnItemEquipFunc != null)
            {
                OnItemEquipFunc();
            }
        }
    }

    /// <summary>
    /// Ignored when no equipment is selected, for example after SetupNormalCategory.
    /// </summary>
    public void PageChange( EQUIP_PAGE _page)
    {
        if (m_select_equip_info != null)
        {
            SetupEquipPage(_page);
        }
    }

    /// <summary>
    /// Cycles through the pages: STATUS, then EFFECT, then SET when the maximum is MAX, or back to
    /// STATUS when the maximum is SET; SET always returns to STATUS. With a two-page item, the
    /// cycle is STATUS and EFFECT only.
    /// </summary>
    private void OnPageChangeButtonClick(GameObject _obj)
    {
        switch(m_EquipPage)
        {
        case EQUIP_PAGE.STATUS:
            m_EquipPage = EQUIP_PAGE.EFFECT;
            break;
        case EQUIP_PAGE.EFFECT:
            if (m_EquipMaxPage == MainMenuItemStatus.EQUIP_PAGE.SET)
            {
                m_EquipPage = EQUIP_PAGE.STATUS;
            }
            else
            {
                m_EquipPage = EQUIP_PAGE.SET;
            }
            break;
        case EQUIP_PAGE.SET:
            m_EquipPage = EQUIP_PAGE.STATUS;
            break;
        }
        // Applies the new page, then notifies the listener.
        PageChange(m_EquipPage);

        if (OnPageChangeFunc != null)
        {
            OnPageChangeFunc();
        }
    }

    /// <summary>
    /// A click outside the window closes it through OnWindowOutFunc, but only while the window is
    /// visible, not animating, not excluded by another button and UI control is enabled.
    /// </summary>
    private void OnWindowOutClick(GameObject _obj)
    {
        // 非表示中及びアニメ中は抜ける
        if (!IsVisible || IsPlaying)
            return;

        if (OnWindowOutFunc != null)
        {
            if (MenuCommonButton.IsExcludeButton())
            {
                return;
            }

            if (!GameManager.IsEnableUIControl())
            {
                return;
            }

            // 一定時間クリックイベントを送らいないようにする
            OnWindowOutFunc();
            // Sets a shared countdown so click events are held back for PREVENT_EVENT_TIME after
            // the window-out action.
            MenuCommonButton.s_prevent_send_message_span_click = MenuCommonButton.PREVENT_EVENT_TIME;
        }
    }

    private void OnHealButtonClick(GameObject _obj)
    {
        if (OnItemHealFunc != null)
        {
            OnItemHealFunc();
        }
    }

    private void OnRecipeButtonClick(GameObject _obj)
    {
        if( OnRecipeFunc != null )
        {
            OnRecipeFunc();
        }
    }

    private void OnUseButtonClick(GameObject _obj)
    {
        if (OnUseFunc != null)
        {
            OnUseFunc();
        }
    }

    /// <summary>
    /// The three use-select handlers map one to one to the three selection callbacks.
    /// </summary>
    private void OnUseSelect0ButtonClick(GameObject _obj)
    {
        if (OnUseSelect0Func != null)
        {
            OnUseSelect0Func();
        }
    }

    private void OnUseSelect1ButtonClick(GameObject _obj)
    {
        if (OnUseSelect1Func != null)
        {
            OnUseSelect1Func();
        }
    }

    private void OnUseSelect2ButtonClick(GameObject _obj)
    {
        if (OnUseSelect2Func != null)
        {
            OnUseSelect2Func();
        }
    }

    private void OnDivButtonClick(GameObject _obj)
    {
        if (OnDivFunc != null)
        {
            OnDivFunc();
        }
    }

    private void OnDiscardButtonClick(GameObject _obj)
    {
        if (OnDiscardFunc != null)
        {
            OnDiscardFunc();
        }
    }

    private void OnPutButtonClick(GameObject _obj)
    {
        if (OnPutFunc != null)
        {
            OnPutFunc();
        }
    }

    private void OnTakeButtonClick(GameObject _obj)
    {
        if (OnTakeFunc != null)
        {
            OnTakeFunc();
        }
    }

    private void OnSelectButtonClick(GameObject _obj)
    {
        if (OnSelectFunc != null)
        {
            OnSelectFunc();
        }
    }

    private void OnHideButtonClick(GameObject _obj)
    {
        if (OnHideFunc != null)
        {
            OnHideFunc();
        }
    }

    /// <summary>
    /// Picks one callback using the flags from SetupItemCommon, in the same priority: reinstall
    /// when locked, then remove, then swap, and set when none applies.
    /// </summary>
    private void OnReanSkill(GameObject _obj)
    {
        if (m_is_lock_skill)
        {
            if (OnReanFunc != null)
            {
                OnReanFunc();
            }
        }
        else if ( m_is_remove_rune )
        {
            if (OnRemoveRune != null)
            {
                OnRemoveRune();
            }
        }
        else if ( m_is_swap_rune )
        {
            if (OnSwapRune != null)
            {
                OnSwapRune();
            }
        }
        else
        {
            if (OnSetRuneFunc != null)
            {
                OnSetRuneFunc();
            }
        }
    }

    /// <summary>
    /// Visible requires a current panel as well as the shown flag.
    /// </summary>
    public bool IsVisible
    {
        get {
            if (m_cur_panel == null)
                return false;

            return m_is_cur_show;
        }
    }

    /// <summary>
    /// Changes visibility instantly through alpha, without a tween. The alpha change is ignored
    /// when there is no current panel.
    /// </summary>
    public void SetVisible( bool _visible )
    {
        m_is_cur_show = _visible;
        this.Alpha = _visible ? 1.0f : 0.0f;
    }

    /// <summary>
    /// True while a Show or Hide coroutine is running.
    /// </summary>
    public bool IsPlaying
    {
        get { return m_is_playing; }
    }

    /// <summary>
    /// Writes the effect lines into _eff_label and optional icons. A positive _rnk puts the rank
    /// line in entry 0 and shifts the skills down by one. For example, with rank 3 and two skills,
    /// entry 0 holds the rank line, entry 1 holds skill 0 and entry 2 holds skill 1. If nothing is
    /// shown, entry 0 gets the "none" text.
    /// </summary>
    public void SetEff(GDSItemConfig.EquipSkill[] _skill_list, UILabel[] _eff_label, UISprite[] _eff_icon , GDSItemConfig.EVENT_TYPE _evt = GDSItemConfig.EVENT_TYPE.INVALID, int _rnk = 0)
    {
        string _color = "[282828]";
        bool _is_use = false;
        if (_eff_label == null)
            return;

        // Becomes -1 once the rank line takes entry 0, so label i then shows skill i-1.
        int _first_index = 0;
        for(int i = 0, iMAX = _eff_label.Length; i < iMAX; ++i )
        {
            bool _is_hold = false;
            // The rank text key is built from the event type number, so each event type needs its
            // own system text entry.
            if (i == 0 && _rnk > 0)
            {
                _is_hold = true;
                _is_use = true;
                _first_index = -1;
                string _key_name = string.Format("mysta_rank_eff_rank{0}", (int)_evt);

                _eff_label[i].text = string.Format(GameDataManager.SearchSystemTextString(_key_name), _rnk);
            }
            else if (_skill_list != null && (i + _first_index) < _skill_list.Length)
            {
                // Null skill entries are hidden. Labels beyond the list are hidden and keep their
                // old text.
                _is_hold = ! _skill_list[i + _first_index].IsNull;
                _is_use |= _is_hold;

                _eff_label[i].text = _skill_list[i + _first_index].GetText(_color);
            }

            // _eff_icon is indexed like the labels, so when given it must be at least as long as
            // _eff_label.
            if (_eff_icon != null)
            {
                _eff_icon[i].gameObject.SetActive(_is_hold);
            }

            _eff_label[i].gameObject.SetActive(_is_hold);
        }

        // The "[282828]" prefix is an NGUI color tag matching the normal text color.
        if (! _is_use)
        {
            _eff_label[0].gameObject.SetActive(true);
            _eff_label[0].text = _color + GameDataManager.SearchSystemTextString("itm_sta_eff_none");
        }
    }

    public void SetRank()
    {
    }

    /// <summary>
    /// Moves the whole window. SetupEquipCategory uses SetPositionY for its own Y placement.
    /// </summary>
    public void SetPosition(Vector3 _position)
    {
        m_RootOffset.transform.localPosition = _position;
    }

    /// <summary>
    /// Changes only Y and keeps the current x and z.
    /// </summary>
    public void SetPositionY(float y)
    {
        m_RootOffset.transform.localPosition = new Vector3 (m_RootOffset.transform.localPosition.x, y , m_RootOffset.transform.localPosition.z);

    }

    public void SetSelectButtonText(string _str)
    {
        m_SelectButtonLabel.text = _str;
    }

    /// <summary>
    /// Reports whether the Use button is active, not whether it is locked.
    /// </summary>
    public bool IsUseButtonActive()
    {
        return m_UseButton.gameObject.activeSelf;
    }

    /// <summary>
    /// The camera's depth decides the window's draw order among cameras.
    /// </summary>
    public void SetDepth( float _depth )
    {
        m_Camera.depth = _depth;
    }

    /// <summary>
    /// True when any of the listed command buttons is active, whatever its lock state.
    /// </summary>
    public bool IsCommandButtonActive()
    {
        return (
            m_UseButton.gameObject.activeSelf ||
            m_EquipButton.gameObject.activeSelf ||
            m_UseButton.gameObject.activeSelf ||
            m_DivButton.gameObject.activeSelf ||
            m_DiscardButton.gameObject.activeSelf ||
            m_PutButton.gameObject.activeSelf ||
            m_TakeButton.gameObject.activeSelf ||
            m_PageChangeButton.gameObject.activeSelf ||
            m_SelectButton.gameObject.activeSelf ||
            m_HideButton.gameObject.activeSelf );
    }

    private void SetSetEffectLine(bool _visibility)
    {
        MenuUtil.SetSetEffectLine(m_SetEffFrame, _visibility);
    }
}
