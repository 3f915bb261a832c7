/*
 * Root battle menu component, a partial class whose Awake, Start, Update and OnDestroy set up and
 * drive the battle menu. Awake caches scene and child components and registers the command medal
 * entries. It also wires callbacks for the command, skill and item tables, builds the target
 * lists, hides every telop and target object, starts asset loading and hooks font rebuild events.
 * Start optionally closes panels, attaches player status and resets the fever bar, then raises
 * m_is_initialized, which gates Update. Each frame Update steps a manual coroutine runner, runs
 * the fever, medal, button, selection and target updaters, and reconciles the battle menu's enable
 * state. OnDestroy tears down runtime-held objects and clears the static Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MenuBattleMain : MonoBehaviour
{
    private const int SNDID_TARGETMEDAL_FAILED = 30290;
    private const int SNDID_TARGETMEDAL_TIMEUP = 30291;
    private const int SNDID_TARGETMEDAL_SUCCESS_ONE = 30300;
    private const int SNDID_TARGETMEDAL_SUCCESS_TWO = 30301;
    private const int SNDID_TARGETMEDAL_SUCCESS_THREE = 30302;
    private const int SNDID_TARGETMEDAL_SUCCESS_ALL = 30310;
    /// <summary>
    /// Static reference to the live menu; Awake sets it and OnDestroy sets it back to null, so a
    /// second instance's Awake overwrites the first.
    /// </summary>
    private static MenuBattleMain Instance;
    private GameObject[] m_icon_array;
    private GameObject[] m_stock_array;
    [SerializeField] private GameObject m_atlas_icon_go;
    private DrawingMedalType m_drawing_medal;
    /// <summary>
    /// Gate for Update: false until the end of Start, so no per-frame work runs before Awake and
    /// Start have both finished.
    /// </summary>
    private bool m_is_initialized;
    private bool m_is_anim_telop;
    private bool m_is_wait_event;
    private bool m_is_show_start_window;
    private bool m_is_anim_btlstart;
    private bool m_is_now_check_slot;
    private bool m_is_allow_sel_cmnd;
    private bool m_is_cancel_sel_cmnd;
    private int m_count_set_fairy_roulette;
    private bool m_is_enable_fairy_medal_pop = true;
    [SerializeField] private bool m_ClosePanelAtStart;
    [SerializeField] private GameObject EventListener;
    [SerializeField] private string EventCallbackAvoidBattle;
    [SerializeField] private GameObject ChildRouletteFairy;
    [SerializeField] private GameObject ChildPanel;
    [SerializeField] private MenuBattleStartWindow ChildPanelBattleStartWindow;
    [SerializeField] private GameObject ChildExtraPanel;
    [SerializeField] private GameObject TargetCircle;
    [SerializeField] private GameObject TargetCircleIn;
    [SerializeField] private GameObject TargetCircleFever;
    [SerializeField] private GameObject TargetSquare;
    [SerializeField] private GameObject TargetGauge;
    [SerializeField] private GameObject TargetComboGauge;
    [SerializeField] private GameObject TargetTelop;
    [SerializeField] private GameObject TargetAttackGauge;
    [SerializeField] private GameObject TargetAttackTelop;
    [SerializeField] private GameObject TelopGurad;
    [SerializeField] private GameObject TelopCounter;
    [SerializeField] private GameObject TelopShieldGuard;
    [SerializeField] private GameObject TelopMPShorage;
    [SerializeField] private GameObject TelopSoundEffect;
    [SerializeField] private GameObject TelopHuntTarget;
    [SerializeField] private GameObject TelopHuntTargetClear;
    [SerializeField] private GameObject TelopHuntTargetClearBoss;
    [SerializeField] private GameObject TelopMiss;
    [SerializeField] private MenuScaleInOut TelopGuardBreak;
    [SerializeField] private GameObject TelopComboSkill;
    [SerializeField] private UILabelGradation TelopComboSkillLabel;
    [SerializeField] private GameObject TelopComboSkillOutLine;
    [SerializeField] private UILabelGradation TelopComboSkillOutLineLabel;
    [SerializeField] private GameObject TelopPhase;
    [SerializeField] private UILabelGradation TelopPhaseLabel;
    [SerializeField] private UILabelGradation TelopPhaseTitleLabel;
    [SerializeField] private GameObject TelopGrandBossPartyName;
    [SerializeField] private GameObject TelopGrandBoss;
    [SerializeField] private GameObject TelopPhaseTotalDamage;
    [SerializeField] private UILabelGradation TelopPhaseTotalDamageLabel;
    [SerializeField] private GameObject ButtonAvoid;
    [SerializeField] private GameObject ButtonShuffle;
    [SerializeField] private GameObject TargetSelKey;
    [SerializeField] private MenuBonusTab BonusTab;
    private Camera m_PanelCamera;
    private MenuPlayerStatus m_menu_playerstatus;
    private MenuBattleTimeline m_menu_timeline;
    private MenuBattleVictoryAnime m_menuBattleVictory;
    /// <summary>
    /// Custom coroutine runner created in Awake and advanced by exactly one MoveNext per Update,
    /// not by Unity's own coroutine scheduler, so it stops advancing whenever Update returns early.
    /// </summary>
    private Coroutiner m_coroutine;
    [SerializeField] private MenuBattleMedalTable m_MedalTableCmnd;
    private UIPanel m_PanelCmnd;
    [SerializeField] private MenuBattleSkillSelect m_MedalTableSkill;
    [SerializeField] private MenuBattleSkillSelect m_MedalTableSkill2;
    [SerializeField] private MenuBattleSkillSelect m_MedalTableSkill3;
    [SerializeField] private MenuCommonButton m_TableSkillBackButton;
    private UIPanel m_PanelSkill;
    [SerializeField] private MenuBattleItemSelect m_MedalTableItem;
    private UIPanel m_PanelItem;
    [SerializeField] private GameObject MedalTableDeadEffect;
    [SerializeField] private GameObject SpriteRemainMedalNum;
    [SerializeField] private TweenAlphaChild SpriteRemainMedalEffect;
    private Vector3 RemainMedalNumPos;
    private float RecastJustSystemTime;
    private float RecastJustSystemTimeMin;
    private float DeleteJustSystemTime;
    private List<MenuBattleMedalTarget> m_MedalTargetList;
    private List<MenuBattleMedalTarget> m_MedalTargetListEnemy;
    private List<MenuBattleMedalTarget> m_MedalTargetListCombo;
    private int m_MedalThrowNum;
    private LinkedList<MenuBattleMain.MedalThrowInfo> m_MedalThrowList2;
    private uint m_hdlThrowMedal;
    /// <summary>
    /// While true, Update skips CheckMedal and its default branch refuses to re-enable the battle
    /// menu.
    /// </summary>
    private bool m_IsCheckingMedalThrow;
    private bool m_IsShowTargetPlayer;
    private int m_ShowTargetPlayerIndex = -1;
    private uint m_FlyToTargetMedalHdl;
    /// <summary>
    /// Allocated in Awake with three slots, each set explicitly to null.
    /// </summary>
    private Action[] m_MedalPurposeDelegate;
    private Action[] m_MedalProhibitAttackDelegate;
    [SerializeField] private MenuBattleRetry m_MenuRetry;
    private bool m_RunningMenuRetry;
    private MenuCommonPatapataAnime AnimeThrowMedal;
    private MoviePlayer MovieThrowMedal;
    private UITexture MovieTexThrowMedal;
    private MenuCommonPatapataAnime AnimeUseItem;
    private MoviePlayer MovieUseItem;
    private UITexture MovieTexUseItem;
    private MenuCommonPatapataAnime AnimeUseSkill;
    private MoviePlayer MovieUseSkill;
    private UITexture MovieTexUseSkill;
    private UITexture PopThrowMedal;
    private GameObject NextIcon;
    [SerializeField] private UISprite AnimeThrowMedalBG;
    [SerializeField] private UIFont FontCommon;
    [SerializeField] private UIFont FontSkill;
    [SerializeField] private MenuCommonBar BarFeverGauge;
    [SerializeField] private UISprite FeverSpriteBG;
    [SerializeField] private UISprite FeverSpriteBGCober;
    [SerializeField] private UISprite FeverSpriteBarFrame;
    [SerializeField] private UISprite[] FeverSpriteFrame;
    [SerializeField] private UISprite[] FeverSpriteFrameCorner;
    [SerializeField] private GameObject FeverTextNow;
    [SerializeField] private GameObject FeverTextNot;
    [SerializeField] private MenuDropFeverStartTelop FeverStartTelop;
    private int FeverAmount;
    private bool IsFeverModeReady;
    private bool IsFeverModeSent;
    private bool IsFeverMode;
    private bool IsDropFever;
    private int FeverColorAnimeState;
    private SoundData m_FaverJingle;
    private bool IsCombo;
    private bool IsComboComplete;
    private int m_ComboMedalThrowCnt;
    /// <summary>
    /// Re-evaluated each Update: it is cleared and set again only while a Combo or Fairy medal is
    /// still flying to its target, so once set it stays true just as long as such a medal is in
    /// flight.
    /// </summary>
    private bool IsSpecialMedalThrow;
    private MenuBattleMedalTarget throw_medal_current_check_target;
    [SerializeField] private Material m_lineShader;
    [SerializeField] private GameObject m_lineParent;
    [SerializeField] private Texture2D TexThrowLineHead;
    [SerializeField] private Texture2D TexThrowLineBody;
    [SerializeField] private Texture2D TexThrowLineTail;
    private BattleManager.SetupParam.ENC_ROULETTE_INFO RoulleteInfo;
    [SerializeField] private MenuBattleStealWindow StealWindow;
    [SerializeField] private BattleRemineTimeCount RemineTimeCount;
    [SerializeField] private MenuBattleBreakTime MenuBreakTime;
    /// <summary>
    /// Starts in the Opened state.
    /// </summary>
    private MenuBattleMain.OpenState m_open_state = MenuBattleMain.OpenState.Opened;
    /// <summary>
    /// Created at field initialisation, so this list is non-null even before Awake runs.
    /// </summary>
    private LinkedList<MenuBattleMain.DrawNextMedalInfo> m_NextDrawingMedalInfo = new LinkedList<MenuBattleMain.DrawNextMedalInfo>();
    private int m_DrawingMedalNext = -1;
    private float m_DrawingMedalNextTime = -1f;
    private List<GameObject> m_TelopHuntArray = new List<GameObject>();
    private LinkedList<MenuBattleMain.FlyToTargetMedalInfo> m_FlyToTargetMedalInfo = new LinkedList<MenuBattleMain.FlyToTargetMedalInfo>();
    public static int IconNum = 18;
    public string EffMedalTouchName = "eb000100";
    public string EffMedalAttachName = "eb000200";
    public string EffMedalPurposeAttachName = "eb000800";
    public string EffMedalBeamName = "eb000300";
    private float m_NextCoolTime = 2f;
    private ObtainItemList m_obtainItemList;
    public string MenuObtainItemListName = "ObtainItemList";
    public static int StockNum = 3;
    public static int StockDepth = 11;
    public static int IconDepth = 10;
    public static int FloatingDepth = 50;
    public static int IconRow = 2;
    public static int FairyExecLimit = 2;
    [SerializeField] private float m_ConveyorSpeed = 30f;
    public static float RateAttackToSPMove = 12.5f;
    /// <summary>
    /// FeverAdd's 334 here is replaced in Awake by FEVER_BASE_ADD_RATE (200), and FeverTime by
    /// FEVER_BASE_TIME_SPAN (also 7), so the field defaults for these two never take effect once
    /// Awake has run.
    /// </summary>
    private int FeverMax = 9999;
    private int FeverAdd = 334;
    private float FeverTime = 7f;
    private float FeverAddRate = 1f;
    private float FeverTimeRate = 1f;
    private int m_ComboTargetIdx = -1;
    [SerializeField] private UnityEngine.Vector2 m_spring = new UnityEngine.Vector2(1.5f, 1.6f);
    [SerializeField] private float m_width = 0.3f;
    [SerializeField] private int m_line_division = 5;
    public static int BATTLE_GUI_LAYER = 8;
    [SerializeField] private UILabel DebugFont;
    /// <summary>
    /// Setting this true makes the next initialised Update call SetThreeTarget once with random
    /// purposes and 10f, after which it clears itself.
    /// </summary>
    public bool SetMultiTarget;
    private bool IsPlaySteal;
    private bool m_isShowEscapeWindow;
    private int SelectedMedalIndex;
    private int SelectedEnemyTarget;
    private int SelectedPlayerTarget;
    private int SelectedMedalIndexLast = -2;
    private int m_attacker_last_index = -1;
    private bool wait_select_skill = true;
    private bool wait_select_item = true;
    private int m_SelectMenuItemAttensionPlayer = -1;
    [SerializeField] private MenuBattleMain.BATTLE_PLATFORM m_Platform;
    private bool is_fly_skill_icon;
    private bool m_IsFlyHealIcon;
    private float m_fever_current_time;
    private float m_fever_remain_time;
    private bool m_is_ferver_in;
    private System.Action<bool> m_RetryCallback;
    /// <summary>
    /// Base values copied into FeverTime and FeverAdd by Awake; being readonly, they fix the
    /// starting fever tuning for every battle.
    /// </summary>
    private readonly float FEVER_SE_TIME_DEFAULT = 0.8f;
    private readonly float FEVER_BASE_TIME_SPAN = 7f;
    private readonly int FEVER_BASE_ADD_RATE = 200;
    private int m_sound_effect_max_num = 3;
    private int m_sound_effect_num;
    private bool m_start_boss_death_se_telop;
    private List<byte> m_clearCharaID;
    private bool m_resume_first;

    /// <summary>
    /// Returns 3 unless the debug turn mode flag is on, in which case the value comes from
    /// BattleManager's turn setting instead.
    /// </summary>
    public static float RecastJustSystemTimeMax
    {
        get
        {
            return !DebugParamPlugins.IsEnableBattleTurnMode ? 3f : BattleManager.GetTurnJustSystemTime();
        }
    }

    public bool IsWaitEvent
    {
        get
        {
            return this.m_is_wait_event;
        }
    }

    public bool IsShowStartWindow
    {
        get
        {
            return this.m_is_show_start_window;
        }
    }

    public bool NowCheckSlot
    {
        get
        {
            return this.m_is_now_check_slot;
        }
    }

    public bool AllowSelCmnd
    {
        get
        {
            return this.m_is_allow_sel_cmnd;
        }
        set
        {
            this.m_is_allow_sel_cmnd = value;
        }
    }

    public bool CancelSelCmnd
    {
        get
        {
            return this.m_is_cancel_sel_cmnd;
        }
        set
        {
            this.m_is_cancel_sel_cmnd = value;
        }
    }

    public bool EnableFairyMedalPop
    {
        get
        {
            return this.m_is_enable_fairy_medal_pop;
        }
        set
        {
            this.m_is_enable_fairy_medal_pop = value;
        }
    }

    public int FairyRouletteCount
    {
        get
        {
            return this.m_count_set_fairy_roulette;
        }
        set
        {
            this.m_count_set_fairy_roulette = value;
        }
    }

    /// <summary>
    /// Awake resets this to false; while it is true, Update's default branch keeps the battle menu
    /// disabled.
    /// </summary>
    public bool IsRunningExcludeMenu { get; private set; }

    public float ConveyorSpeed
    {
        get
        {
            return this.m_ConveyorSpeed;
        }
        set
        {
            this.m_ConveyorSpeed = value;
        }
    }

    /// <summary>
    /// Accumulates with no clamp or reset here, so repeated calls keep adding to the stored total.
    /// </summary>
    public void AddDeleteJustSystemTime(float _time)
    {
        this.DeleteJustSystemTime += _time;
    }

    /// <summary>
    /// Once set, Update disables the BattleMenu mask whenever the menu is shown and never
    /// re-enables it from the default branch while the flag stays on.
    /// </summary>
    public void ForceStealFlg()
    {
        this.IsPlaySteal = true;
    }

    public bool IsShowEscapeWindow
    {
        get
        {
            return this.m_isShowEscapeWindow;
        }
    }

    /// <summary>
    /// Overrides the serialized EventListener and the line parent with objects supplied at runtime.
    /// </summary>
    public void SetupObject(GameObject _event_listener, GameObject _line_parent)
    {
        this.EventListener = _event_listener;
        this.m_lineParent = _line_parent;
    }

    /// <summary>
    /// Stores the roulette info for later use; nothing is validated or copied beyond the
    /// assignment.
    /// </summary>
    public void SetupRouleteParam(BattleManager.SetupParam.ENC_ROULETTE_INFO _roulleteInfo)
    {
        this.RoulleteInfo = _roulleteInfo;
    }

    private void Awake()
    {
        MenuBattleMain.Instance = this;
        // Clears any BattleMenu state left in the shared menu state controller before this menu
        // builds itself.
        MenuStateCtrl.ClearState(MenuStateCtrl.MenuMask.BattleMenu);
        this.m_coroutine = new Coroutiner();
        this.m_menu_timeline = this.transform.GetComponentInChildren<MenuBattleTimeline>();
        GameObject status_object = UnityEngine.GameObject.Find("Menu_PlayerStatus");
        // Falls back to the HD variant of the status object. SetDeadEffectObject below and Start use
        // m_menu_playerstatus without a null check, so one of these two objects must exist in the
        // scene.
        if (status_object == null)
            status_object = UnityEngine.GameObject.Find("Menu_PlayerStatusHD");
        if (status_object != null)
            this.m_menu_playerstatus = status_object.GetComponent<MenuPlayerStatus>();
        this.m_menuBattleVictory = this.transform.GetComponentInChildren<MenuBattleVictoryAnime>();
        // Sets the atlas shader globally on IconManager before any medal or icon objects are
        // created below.
        IconManager.SetUIAtlasShader("lv5Common/Texture Color Alpha For NGUI");
        // Overwrites the field defaults: FeverAdd goes from 334 to 200, while FeverTime is set to
        // 7 again.
        this.FeverAdd = this.FEVER_BASE_ADD_RATE;
        this.FeverTime = this.FEVER_BASE_TIME_SPAN;
        this.m_menu_playerstatus.SetDeadEffectObject(this.MedalTableDeadEffect);
        this.m_drawing_medal = new DrawingMedalType();
        this.m_drawing_medal.Initialize();
        this.IsRunningExcludeMenu = false;
        // The table is initialised with 10 slots but receives seven entries, indices 0 to 6; only
        // the cmd_fev entry passes true.
        this.m_MedalTableCmnd.InitMedalTable(10);
        this.m_MedalTableCmnd.AddMedalInfo(0, "cmd_attack", false);
        this.m_MedalTableCmnd.AddMedalInfo(1, "cmd_heal", false);
        this.m_MedalTableCmnd.AddMedalInfo(2, "cmd_skill", false);
        this.m_MedalTableCmnd.AddMedalInfo(3, "cmd_special", false);
        this.m_MedalTableCmnd.AddMedalInfo(4, "cmd_fairy", false);
        this.m_MedalTableCmnd.AddMedalInfo(5, "cmd_combo", false);
        this.m_MedalTableCmnd.AddMedalInfo(6, "cmd_fev", true);
        // Callbacks are assigned before CreateMedal so the medals it creates are already wired to
        // these handlers.
        this.m_MedalTableCmnd.EventDecideCommand = this.EventCallbackDecideCommand;
        this.m_MedalTableCmnd.EventSetCommand = this.EventCallbackSetCommand;
        this.m_MedalTableCmnd.EventSetSkillCommand = this.EventCallbackDecideSkillCommand;
        this.m_MedalTableCmnd.DisableCtrlMask = MenuStateCtrl.MenuMask.BattleManuMainPanel;
        this.m_MedalTableCmnd.CreateMedal();
        // The command panel is the medal table's parent; clipping is turned off so medals are not
        // cut at the panel edge.
        this.m_PanelCmnd = this.m_MedalTableCmnd.transform.parent.GetComponent<UIPanel>();
        this.m_PanelCmnd.clipping = UIDrawCall.Clipping.None;
        // All three skill tables share the same decide and cancel handlers, but only the first
        // table's parent panel is cached and hidden below.
        this.m_MedalTableSkill.EventFlick = this.EventCallbackDecideSkill;
        this.m_MedalTableSkill.EventCancel = this.EventCallbackCancelSkill;
        this.m_MedalTableSkill2.EventFlick = this.EventCallbackDecideSkill;
        this.m_MedalTableSkill2.EventCancel = this.EventCallbackCancelSkill;
        this.m_MedalTableSkill3.EventFlick = this.EventCallbackDecideSkill;
        this.m_MedalTableSkill3.EventCancel = this.EventCallbackCancelSkill;
        this.m_PanelSkill = this.m_MedalTableSkill.transform.parent.GetComponent<UIPanel>();
        this.m_PanelSkill.gameObject.SetActive(false);
        this.m_MedalTableItem.EventFlick = this.EventCallbackDecideItem;
        this.m_MedalTableItem.EventCancel = this.EventCallbackCancelItem;
        this.m_PanelItem = this.m_MedalTableItem.transform.parent.GetComponent<UIPanel>();
        this.m_PanelItem.gameObject.SetActive(false);
        // The three target lists must exist before the Regist calls below: three enemy targets (0
        // to 2), one player target (3) and one combo target (0) are registered in that order.
        this.m_MedalTargetList = new List<MenuBattleMedalTarget>();
        this.m_MedalTargetListEnemy = new List<MenuBattleMedalTarget>();
        this.m_MedalTargetListCombo = new List<MenuBattleMedalTarget>();
        this.RegistEnemyTarget(0);
        this.RegistEnemyTarget(1);
        this.RegistEnemyTarget(2);
        this.RegistPlayerTarget(3);
        this.RegistComboTarget(0);
        this.m_MedalThrowList2 = new LinkedList<MenuBattleMain.MedalThrowInfo>();
        this.m_IsCheckingMedalThrow = false;
        // Both delegate arrays hold three slots, every slot starting empty.
        this.m_MedalPurposeDelegate = new System.Action[3];
        this.m_MedalPurposeDelegate[0] = null;
        this.m_MedalPurposeDelegate[1] = null;
        this.m_MedalPurposeDelegate[2] = null;
        this.m_MedalProhibitAttackDelegate = new System.Action[3];
        this.m_MedalProhibitAttackDelegate[0] = null;
        this.m_MedalProhibitAttackDelegate[1] = null;
        this.m_MedalProhibitAttackDelegate[2] = null;
        // These required objects are deactivated without null checks, so a missing reference here
        // throws in Awake; from the TargetTelop check on, each object is optional and skipped when
        // unassigned.
        this.TargetCircle.SetActive(false);
        this.TargetCircleIn.SetActive(false);
        this.TargetCircleFever.SetActive(false);
        this.TargetGauge.SetActive(false);
        this.TargetAttackGauge.SetActive(false);
        this.TargetComboGauge.SetActive(false);
        this.TargetSquare.SetActive(false);
        this.TelopGurad.SetActive(false);
        this.TelopCounter.SetActive(false);
        if (this.TargetTelop != null)
            this.TargetTelop.SetActive(false);
        if (this.TargetAttackTelop != null)
            this.TargetAttackTelop.SetActive(false);
        if (this.TelopSoundEffect != null)
            this.TelopSoundEffect.SetActive(false);
        if (this.TelopShieldGuard != null)
            this.TelopShieldGuard.SetActive(false);
        if (this.TelopMPShorage != null)
            this.TelopMPShorage.SetActive(false);
        if (this.TelopHuntTarget != null)
            this.TelopHuntTarget.SetActive(false);
        if (this.TelopHuntTargetClear != null)
            this.TelopHuntTargetClear.SetActive(false);
        if (this.TelopHuntTargetClearBoss != null)
            this.TelopHuntTargetClearBoss.SetActive(false);
        if (this.TelopMiss != null)
            this.TelopMiss.gameObject.SetActive(false);
        if (this.TelopComboSkill != null)
            this.TelopComboSkill.gameObject.SetActive(false);
        if (this.TelopComboSkillOutLine != null)
            this.TelopComboSkillOutLine.gameObject.SetActive(false);
        if (this.TelopPhase != null)
            this.TelopPhase.gameObject.SetActive(false);
        if (this.TelopGrandBossPartyName != null)
            this.TelopGrandBossPartyName.gameObject.SetActive(false);
        if (this.TelopGrandBoss != null)
            this.TelopGrandBoss.gameObject.SetActive(false);
        if (this.TelopPhaseTotalDamage != null)
            this.TelopPhaseTotalDamage.gameObject.SetActive(false);
        if (this.StealWindow != null)
            this.StealWindow.gameObject.SetActive(false);
        if (this.DebugFont != null)
            this.DebugFont.gameObject.SetActive(false);
        this.AnimeThrowMedalBG.gameObject.SetActive(false);
        this.SpriteRemainMedalEffect.enabled = false;
        this.SpriteRemainMedalEffect.gameObject.SetActive(false);
        this.SpriteRemainMedalNum.SetActive(false);
        this.ChildRouletteFairy.SetActive(false);
        if (this.RemineTimeCount != null)
            this.RemineTimeCount.gameObject.SetActive(false);
        // Asset loading runs as a Unity coroutine wrapped in a CoroutineTask with an empty
        // completion handler; Awake does not wait for it to finish.
        this.StartCoroutine(new CoroutineTask(this.LoadAssets()).OnComplete(x => {}));
        // Each font's FontSetup must exist; the rebuild handlers are subscribed and then invoked
        // once immediately so both fonts are set up now and again on every later rebuild, with
        // OnDestroy removing the subscriptions.
        FontSetup font_common_setup = this.FontCommon.gameObject.GetComponent<FontSetup>();
        font_common_setup.RebuildFontEvent += this.RebuildFontCommon;
        FontSetup font_skill_setup = this.FontSkill.gameObject.GetComponent<FontSetup>();
        font_skill_setup.RebuildFontEvent += this.RebuildFontSkill;
        this.RebuildFontCommon(font_common_setup);
        this.RebuildFontSkill(font_skill_setup);
    }

    private void Start()
    {
        // When configured, both this panel and the timeline panel are closed immediately at start.
        if (this.m_ClosePanelAtStart)
        {
            this.ClosePanel(true, true);
            this.m_menu_timeline.ClosePanel(true);
        }
        // Player status is attached and player 0 made active; this relies on m_menu_playerstatus
        // having been found in Awake.
        this.SwitchAttachPlayerStatus(true);
        this.m_menu_playerstatus.ChangeActivePlayer(0, true);
        // The fever bar is set to 0 out of 1 and redrawn so it starts empty.
        this.BarFeverGauge.SetValue(0, 1, false);
        this.BarFeverGauge.UpdateBar();
        // Set last, so the first Update that does any work sees a fully started menu.
        this.m_is_initialized = true;
    }

    private void Update()
    {
        if (!this.m_is_initialized)
            return;
        // The coroutine runner is stepped before any updater so work it resumes this frame is
        // visible to them.
        this.m_coroutine.MoveNext();
        if (this.IsSpecialMedalThrow)
        {
            this.IsSpecialMedalThrow = false;
            if (this.IsFlyToMedal(MenuBattleMain.CmndMedal.Combo) || this.IsFlyToMedal(MenuBattleMain.CmndMedal.Fairy))
                this.IsSpecialMedalThrow = true;
        }
        // Per-frame updaters run in a fixed order: fever, remaining medals, buttons, selection and
        // attention before medal checking and target updates.
        this.UpdateFever();
        this.UpdateRemainMedalNum();
        this.UpdateOperationButton();
        this.UpdateSelectMedal();
        this.UpdateAttentionMenu();
        // Medal checking pauses while the retry menu is running or a medal throw is already being
        // checked, which keeps a check from starting twice.
        if (!this.m_RunningMenuRetry && !this.m_IsCheckingMedalThrow)
            this.CheckMedal();
        this.UpdateMedalTarget();
        if (this.SetMultiTarget)
        {
            // Random.Range with int bounds excludes the upper bound, so each of the three purposes
            // is a CmndMedal value from 0 to 3.
            MenuBattleMain.CmndMedal[] purpose = new MenuBattleMain.CmndMedal[3];
            for (int index = 0; index < 3; ++index)
                purpose[index] = (MenuBattleMain.CmndMedal)UnityEngine.Random.Range(0, 4);
            this.SetThreeTarget(0, purpose, 10f, false, null);
            this.SetMultiTarget = false;
        }
        // The switch reads the combined BattleMenuAll state: when it is shown, stale states are
        // corrected; otherwise the code decides whether the menu may be re-enabled.
        switch (MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.BattleMenuAll))
        {
            case MenuStateCtrl.MenuState.Show:
                // While the menu is shown, UI control is forced on; if no active character remains
                // (for the true argument), the whole menu is disabled, and that branch does not
                // break, so the steal check after it still runs.
                if (!GameManager.IsEnableUIControl())
                    GameManager.EnableUIControl();
                if ((int)BattleManager.GetActiveCharaNum(true) <= 0)
                    MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenuAll);
                // A pending steal disables the BattleMenu mask only; both exits of this case
                // simply break.
                if (this.IsPlaySteal)
                {
                    MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenu);
                    break;
                }
                break;
            default:
                // Re-enabling needs active characters on both sides and every blocking flag clear;
                // for example, if only m_IsCheckingMedalThrow is true, the menu stays disabled
                // until the check ends.
                if ((int)BattleManager.GetActiveCharaNum(true) <= 0 || (int)BattleManager.GetActiveCharaNum(false) <= 0 || (this.IsRunningExcludeMenu || this.IsShowStartWindow || (this.IsWaitEvent || this.IsPlaySteal)) || (this.IsDropFever || this.m_IsCheckingMedalThrow))
                    break;
                // Clearing the disable state and turning UI control on happen together, so the
                // menu and input come back in the same frame.
                MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenuAll);
                GameManager.EnableUIControl();
                break;
        }
    }

    private void OnDestroy()
    {
        // Each runtime-held animation, movie or icon object is destroyed through its GameObject
        // and its field nulled, every one guarded by a null check.
        if (this.AnimeThrowMedal != null)
        {
            UnityEngine.Object.Destroy(this.AnimeThrowMedal.gameObject);
            this.AnimeThrowMedal = null;
        }
        if (this.AnimeUseItem != null)
        {
            UnityEngine.Object.Destroy(this.AnimeUseItem.gameObject);
            this.AnimeUseItem = null;
        }
        if (this.AnimeUseSkill != null)
        {
            UnityEngine.Object.Destroy(this.AnimeUseSkill.gameObject);
            this.AnimeUseSkill = null;
        }
        if (this.PopThrowMedal != null)
        {
            // The texture reference is dropped before the pop object is destroyed, so the texture
            // is detached first and is not passed to Destroy.
            if (this.PopThrowMedal.mainTexture != null)
                this.PopThrowMedal.mainTexture = null;
            UnityEngine.Object.Destroy(this.PopThrowMedal.gameObject);
            this.PopThrowMedal = null;
        }
        if (this.NextIcon != null)
        {
            UnityEngine.Object.Destroy(this.NextIcon);
            this.NextIcon = null;
        }
        if (this.MovieThrowMedal != null)
        {
            UnityEngine.Object.Destroy(this.MovieThrowMedal.gameObject);
            this.MovieThrowMedal = null;
        }
        if (this.MovieTexThrowMedal != null)
        {
            UnityEngine.Object.Destroy(this.MovieTexThrowMedal.gameObject);
            this.MovieTexThrowMedal = null;
        }
        if (this.MovieUseItem != null)
        {
            UnityEngine.Object.Destroy(this.MovieUseItem.gameObject);
            this.MovieUseItem = null;
        }
        if (this.MovieTexUseItem != null)
        {
            UnityEngine.Object.Destroy(this.MovieTexUseItem.gameObject);
            this.MovieTexUseItem = null;
        }
        if (this.MovieUseSkill != null)
        {
            UnityEngine.Object.Destroy(this.MovieUseSkill.gameObject);
            this.MovieUseSkill = null;
        }
        if (this.MovieTexUseSkill != null)
        {
            UnityEngine.Object.Destroy(this.MovieTexUseSkill.gameObject);
            this.MovieTexUseSkill = null;
        }
        // Removes the font rebuild handlers added in Awake; each font is null-checked first, since
        // it may already be gone during teardown.
        if (this.FontCommon != null)
            this.FontCommon.gameObject.GetComponent<FontSetup>().RebuildFontEvent -= this.RebuildFontCommon;
        if (this.FontSkill != null)
            this.FontSkill.gameObject.GetComponent<FontSetup>().RebuildFontEvent -= this.RebuildFontSkill;
        // Cleared last so the static reference does not outlive this destroyed menu.
        MenuBattleMain.Instance = null;
    }
}
