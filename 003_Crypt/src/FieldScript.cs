/*
 * Holds the scene references, tuning values, runtime state, properties and lifecycle hooks of the
 * map-field screen, one part of the partial FieldScript class. Awake runs first: it creates the
 * GlobalCoroutine that the Coroutine property hands out, registers the screen with the event and
 * layer managers, and builds the table of place events. Each place event pairs a condition on the
 * current move step with a handler. OnDestroy undoes that registration and releases the field's
 * resources. Coroutines are meant to be started through the Coroutine property, because every
 * StartCoroutine overload declared on this class is a compile error. OnApplicationPause reloads
 * world-shuffle state when the app resumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class FieldScript : MenuManagerBase
{
    private const string ObsoleteMessage = "StartCoroutineを使用する際はGlobalCoroutineを使用してください！！";
    private const int SEARCH_CNT_MAX = 4;
    private const string SPRITE_ARROW = "fld_Arrow";
    private const string SPRITE_ARROW_SHADOW = "fld_Arrow_s";
    private const int ARROW_DEPTH = 10;
    private const float BLUR_WAIT_TIMING_RATE = 0.6f;
    private const string EFF_PEN_APPER = "eo000800";
    private const string EFF_BTN_TOUCH = "eb000200";
    private const string EFF_PICK_ITEM_ICON = "eo000300";
    private const string EFF_WARP_IN = "eo003000";
    private const string EFF_WARP_OUT = "eo003010";
    /// <summary>
    /// Holds the same flags as MENU_MASK except FieldMain, so it covers the field's sub menus
    /// without the main field view.
    /// </summary>
    private const MenuStateCtrl.MenuMask SUB_MENU_MASK =
        MenuStateCtrl.MenuMask.SubMenuMain | MenuStateCtrl.MenuMask.SubMenuMyChara | MenuStateCtrl.MenuMask.SubMenuProp |
        MenuStateCtrl.MenuMask.SubMenuMake | MenuStateCtrl.MenuMask.SubMenuMyHome | MenuStateCtrl.MenuMask.SubMenuBack |
        MenuStateCtrl.MenuMask.SubMenuReturn | MenuStateCtrl.MenuMask.SubMenuMakePuzzle | MenuStateCtrl.MenuMask.FieldCamp |
        MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal | MenuStateCtrl.MenuMask.FieldMenuSubShop |
        MenuStateCtrl.MenuMask.FieldMenuSubTicket | MenuStateCtrl.MenuMask.FieldMenuSubBanner;
    /// <summary>
    /// Public and const, so other classes can use this mask at compile time; it is SUB_MENU_MASK
    /// plus FieldMain.
    /// </summary>
    public const MenuStateCtrl.MenuMask MENU_MASK =
        MenuStateCtrl.MenuMask.SubMenuMain | MenuStateCtrl.MenuMask.SubMenuMyChara | MenuStateCtrl.MenuMask.SubMenuProp |
        MenuStateCtrl.MenuMask.SubMenuMake | MenuStateCtrl.MenuMask.SubMenuMyHome | MenuStateCtrl.MenuMask.SubMenuBack |
        MenuStateCtrl.MenuMask.SubMenuReturn | MenuStateCtrl.MenuMask.SubMenuMakePuzzle | MenuStateCtrl.MenuMask.FieldMain |
        MenuStateCtrl.MenuMask.FieldCamp | MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal |
        MenuStateCtrl.MenuMask.FieldMenuSubShop | MenuStateCtrl.MenuMask.FieldMenuSubTicket | MenuStateCtrl.MenuMask.FieldMenuSubBanner;
    #region UnityObject

    [SerializeField] private UIRoot m_UIRoot;
    [SerializeField] private GameObject m_FieldRoot;
    [SerializeField] private GameObject m_StatusRoot;
    [SerializeField] private UIAtlas m_MapIconAtlas;
    [SerializeField] private UIAtlas m_FieldAtlas;
    [SerializeField] private UIAtlas m_FieldColorAddAtlas;
    [SerializeField] private UIAtlas m_FieldIconAtlas;
    [SerializeField] private UIAtlas m_PickingIconAtlas;
    [SerializeField] private UIAtlas m_StoneAtlas;
    [SerializeField] private Camera m_FieldCamera;
    [SerializeField] private Camera m_FrontCamera;
    [SerializeField] private FieldMenuScript m_FieldMenu;
    [SerializeField] private FieldMapScaller m_MapScaller;
    [SerializeField] private GameObject m_StartNull;
    [SerializeField] private GameObject m_MapIconNull;
    [SerializeField] private UIDragPanelContents m_DragPanelContent;
    [SerializeField] private GameObject m_MapObjectNull;
    [SerializeField] private GameObject m_MapItemObjectNull;
    [SerializeField] private GameObject m_MapFrontNull;
    [SerializeField] private GameObject m_MapCenterNull;
    [SerializeField] private GameObject m_MapBackNull;
    [SerializeField] private GameObject m_MovePlayerParent;

    [SerializeField] private GameObject m_RoadObject;
    [SerializeField] private GameObject m_RouteBody;
    [SerializeField] private GameObject m_RouteHead;
    [SerializeField] private int m_RoadDivision = 3;
    [SerializeField] private float m_RoadWidth = 32;
    [SerializeField] private float m_RoadFadeTime = 0.2f;
    [SerializeField] private float m_ArrowBodyWidth = 32;
    [SerializeField] private float m_ArrowHeadWidth = 32;
    [SerializeField] private float m_ArrowHeadLength = 16;
    [SerializeField] private GameObject m_ArrowObjectNull;

    [SerializeField] private Shader m_RoadShader;
    [SerializeField] private Material m_ArrowShaderAdd;
    [SerializeField] private Shader m_ArrowShaderAlpha;
    [SerializeField] private Texture m_RoadTexture;
    [SerializeField] private Texture m_ArrowBodyTextureAdd;
    [SerializeField] private Texture m_ArrowHeadTextureAdd;
    [SerializeField] private Texture m_ArrowBodyTextureAlpha;
    [SerializeField] private Texture m_ArrowHeadTextureAlpha;

    [SerializeField] private TweenPosition m_TweenRoadAlpha;

    [SerializeField] private float m_ButtonScale = 1.2f;
    [SerializeField] private float m_ButtonSScale = 0.4f;
    [SerializeField] private Vector2 m_ButtonSOffset = new Vector2(3, 4.2f);
    [SerializeField] private float m_ButtonMOffsetY = -8;
    [SerializeField] private Vector2 m_ButtonColliderScale = Vector2.one; 
    [SerializeField] private float m_IconFadeTime = 1;

    [SerializeField] private TweenPosition m_ButtonTween;

    [SerializeField] private float m_StepLength = 15;
    [SerializeField] private float m_CameraReturnMoveCoef = 0.2f;
    [SerializeField] private float m_CameraCahraFocusMoveCoef = 0.4f;

    [SerializeField] private KirakiraForNGUI m_NamePlateAnimeTemplate;
    [SerializeField] private Camera m_NamePlateCamera;
    [SerializeField] private UIFont m_NamePlateFont;
    [SerializeField] private Vector3 m_NamePlateOffset = Vector3.zero;

    [SerializeField] private TweenPosition m_NamePlateTween;

    /// <summary>
    /// Unity uses this initializer only as a default; a value saved in the scene or prefab replaces
    /// it. The default is a quarter of the screen size on each axis.
    /// </summary>
    [SerializeField] private Vector2 m_CameraAttachPlaySize = Common.UI.ScreenSize * 0.25f;
    /// <summary>
    /// The default spans from (0,0) to the full screen width and height, read as x, y, z, w.
    /// </summary>
    [SerializeField] private Vector4 m_CameraDragPlaySize = new Vector4(0.0f, 0.0f, Common.UI.ScreenSize.x, Common.UI.ScreenSize.y);
    [SerializeField] private float m_CameraLerpCanselTime = 2.0f;

    [SerializeField] private float m_SecEnemyEncountBlur = 1.0f;
    [SerializeField] private float m_SecEnemyEncountFade = 0.5f;
    [SerializeField] private float m_SecTreasureEncountBlur = 1.5f;
    
    [SerializeField] private GameObject m_MovePointNull;
    [SerializeField] private UISprite m_MovePointSprite;
    [SerializeField] private Vector3 m_MovePointOffset = Vector3.zero;

    [SerializeField] private UILabel m_PlaceNameLabel;
    [SerializeField] private Camera m_CharaCamera;

    [SerializeField] private bool m_IsDebugShowLMAndNPCollision;
    [SerializeField] private UISprite m_TestSprite1;
    [SerializeField] private UISprite m_TestSprite2;

    [SerializeField] private GameObject m_MessageWindow;
    [SerializeField] private UIFont m_KafuTechnoStdFont;

    [SerializeField] private TweenPosition m_TweenIdle;
    [SerializeField] private float m_DungeonLockTime = 180.0f;

    [SerializeField] private GameObject m_RecommendBalloonStory;
    [SerializeField] private GameObject m_RecommendBalloonQuest;

    [SerializeField] private UISprite m_SpritePen;
    [SerializeField] private TweenPosition m_TweenPenAlpha;
    [SerializeField] private GameObject m_EffKiraKiraShader;
    [SerializeField] private Camera m_RaycastCamera;
    [SerializeField] private UIPanel m_NamePlatePanel;
    [SerializeField] private TweenScale m_TweenNamePlate;

    [SerializeField] private FieldWorldShuffle m_WorldShuffleEvent;
    [SerializeField] private GameObject m_WorldCloudParent;
    [SerializeField] private GameObject m_FieldEffectParent;

    [SerializeField] private UITexture m_MapTexture;
    [SerializeField] private GameObject m_FieldMenuSubParent;
    [SerializeField] private TweenPosition m_TweenReturnIcon;

    #endregion

    #region Private Variables

    private GameObject m_light_set1;
    private GameObject m_light_set2;

    private MenuMovePlayer m_move_player;
    private MenuBug m_bug;
    private MenuYesNoWindow m_yes_no_win;
    private MenuTouchWaitWindow m_touch_wait_window;

    private GDSMapPoint m_map_point;
    private GDSMapConfig m_map_config;
    private GDSFieldConfig m_field_config;

    private bool m_is_scroll_lock;
    private bool m_is_move_lock = false;

    private bool m_is_moving = false;
    private FieldButton m_now_button;
    private FieldButton m_target_button;

    private FieldButton[] m_field_buttons;
    private FieldNamePlate[] m_field_name_plates;
    private Dictionary<string, FieldNamePlate> m_name_plate_hash_list;
    private Dictionary<string, FieldButton> m_button_hash_list;
    /// <summary>
    /// Static, so these tables are shared by every FieldScript instance and keep their entries
    /// after this object is destroyed and the scene is loaded again.
    /// </summary>
    static private Dictionary<int, ItemIconPointInfo> m_item_icon_info = new Dictionary<int, ItemIconPointInfo>();
    /// <summary>
    /// Static like the item icon table above: player point entries outlive any single field
    /// instance.
    /// </summary>
    static private Dictionary<int, PlayerPointInfo> m_player_pos_info = new Dictionary<int, PlayerPointInfo>();
    private Dictionary<uint, FieldObjectInfo> m_field_obj_info;

    private FieldMapIcon[] m_map_icon_list;
    private FieldMapIcon[] m_map_obj_icon_list;

    private UISprite[] m_arrow_sprites;

    /// <summary>
    /// With the two fields below, the initial count of 5 lies between this minimum of 3 and the
    /// maximum of 7. The BattleEncount condition in Awake fires once the count is zero or below.
    /// </summary>
    private int m_encount_move_min = 3;
    private int m_encount_move_max = 7;
    private int m_encount_move_count = 5;

    private PlaceEvent[] m_event_list;

    private bool m_is_camera_moving = false;
    private bool m_is_map_drag = false;
    private bool m_is_move_cansel = false;
    private bool m_is_camera_lerp_pen_cansel = false;
    private bool m_is_lerp_cansel = false;
    private bool m_is_camera_cansel_enable = true;
    private bool m_is_move_end = false;
    private float m_move_point_max_alpha = 0;

    private Liner[] m_road_line_obj;
    private float m_road_line_max_alpha = 0;
    private float m_move_max_alpha = 1.0f;

    /// <summary>
    /// A null route together with index -1 means no saved route. NowMoveRoute and NowMoveRouteIdx
    /// expose both values directly.
    /// </summary>
    private string[] m_save_prev_route = null;
    private int m_save_prev_route_idx = -1;

    /// <summary>
    /// Keyed by string, like the button and name-plate tables; it is created here, so it exists
    /// before Awake runs.
    /// </summary>
    private Dictionary<string, PointState> m_point_state_table = new Dictionary<string, PointState>();

    private EditChara m_edit_chara;

    private FieldItemIcon[] m_field_item_icons;
    private FieldPlayerData[] m_field_player_icons;
    private FieldNpcIcon[] m_field_npc_icons;

    float m_route_anim_rat = 0;
    Vector3 m_cur_route_pos = Vector3.zero;

    private bool m_is_end_scene = false;

    //デバッグ用カット
    private FieldButton m_hit_btn = null;
    private LightData m_light_data = null;

    private bool m_is_started = false;
    private Coroutiner m_coroutiner = new Coroutiner();

    private bool m_is_touch_name_plate = false;
    //リジューム時にルートの名前を表示する処理をスキップするフラグ
    private bool m_is_hide_route_name_in_resume = false;

    private string m_dest_place_name = string.Empty;
    private GDSAreaConfig.Area m_cur_area = null;
    /// <summary>
    /// Starts as a fixed battle map id until something assigns the current one.
    /// </summary>
    private string m_cur_btlmap_id = "mf00010";

    private bool m_is_place_event_running = false;
    private bool m_is_enable_field_event = true;

    private bool m_is_start_scene_state = false;
    /// <summary>
    /// Const, so this id is the same for every instance and cannot change at run time.
    /// </summary>
    private const string m_cur_map_id = "m00010";
    
    private bool m_is_encount_grand_boss = false;
    private MenuStaminaWindow m_stamina_window;

    private FieldGroundBoss m_field_grand_boss = null;
    private FieldMenuSub m_field_menu_sub = null;

    //ターレ用リソース
    private GameObject m_turtle_race_anime = null;
    private FieldTurtleRace m_turtle_race = null;
    private bool m_is_turtle_race = false;

    //起動からシャッフルが起きるまでの時間
    private int m_shuffle_time_cnt = 0;
    //シャッフル後、設定するボスが決定しているかどうか
    private bool m_shuffle_flg = false;

    //ゴールドダイヤモンドのシャッフルを開始する判定
    private bool m_reset_shuffle_flg = false;

    private Dictionary<string, FieldItemIcon> m_item_hash_list = null;
    private Dictionary<string, FieldPlayerData> m_player_hash_list = null;
    /// <summary>
    /// As initial values, MinValue sorts before and MaxValue after every real time. Until they are
    /// set, a last shuffle lies in the past and the next one never arrives.
    /// </summary>
    private DateTime m_lastWorldShuffleTime = DateTime.MinValue;
    private DateTime m_nextWorldShuffleTime = DateTime.MaxValue;

    private bool m_is_create_field_player_point = true;
    private bool m_is_create_grand_boss = true;
    private bool m_is_create_world_shuffle_point = true;

    //ビルドからフィールドに戻ってシャッフル情報を受け取る為のフラグ
    private bool m_is_recieve_world_shuffle_info = true;

    private FieldGrandBossMonster m_map_monster = null;


    RouteSearch<string> m_search;

    private GlobalCoroutine CoroutineInstance;

    private bool m_is_ride_connect_network = false;
    private FieldTreasureBox m_treasurebox = null;
    private FieldTreasureBox.SetupParam m_treasurebox_param;
    private Net.BattleEncounterStoredAction.ResponseParam_battle_info m_mimic_battle_info;
    private FieldCamp m_camp_object = null;
    private bool m_return_camp = false;
    private FieldGrandBossTicketMenu m_menu_graboss_ticket = null;
    private bool m_is_start_fadein = true;
    private bool m_is_reset_map = false;
    private bool m_is_change_daimaseki = false;
    private bool m_is_auto_moving = false;

    #endregion
    #region Propertys
	/// <summary>
	/// Obsolete with error set to true turns any call made through a FieldScript reference into a
	/// compile error whose message points to GlobalCoroutine. Because the method is declared with
	/// new and only hides the base one, a call through a MonoBehaviour reference still compiles and
	/// reaches Unity's version.
	/// </summary>
	[System.ObsoleteAttribute(ObsoleteMessage, true)]
    new public Coroutine StartCoroutine(System.Collections.IEnumerator routine) { 
        return base.StartCoroutine(routine);
    }

	/// <summary>
	/// Blocks the string-name overload in the same way; only calls typed against FieldScript are
	/// rejected.
	/// </summary>
	[System.ObsoleteAttribute(ObsoleteMessage, true)]
    new public Coroutine StartCoroutine(string methodName) { 
        return base.StartCoroutine(methodName);
    }

	/// <summary>
	/// Blocks the string-name overload with an argument; the body, if ever reached, just forwards
	/// to the base.
	/// </summary>
	[System.ObsoleteAttribute(ObsoleteMessage, true)]
    new public Coroutine StartCoroutine(string methodName, object value) { 
        return base.StartCoroutine(methodName, value);
    }

	/// <summary>
	/// Blocks StartCoroutine_Auto as well, so none of the four entry points can be called through
	/// this type.
	/// </summary>
	[System.ObsoleteAttribute(ObsoleteMessage, true)]
    new public Coroutine StartCoroutine_Auto(System.Collections.IEnumerator routine) { 
        return base.StartCoroutine_Auto(routine);
    }

    /// <summary>
    /// Returns the instance created in Awake, so it is null until Awake has run. Use it in place of
    /// the blocked StartCoroutine overloads.
    /// </summary>
    public GlobalCoroutine Coroutine
    {
        get
        {
            return CoroutineInstance;
        }
    }

    /// <summary>
    /// Static auto-property: the value is shared by all instances and stays set across scene
    /// changes until something changes it.
    /// </summary>
    public static bool IsDelayBGM
    {
        get;
        set;
    }

    public int EncountMoveCount
    {
        get { return m_encount_move_count; }
        set { m_encount_move_count = value; }
    }

    public bool IsEndScene
    {
        get { return m_is_end_scene; }
    }

    public bool IsStarted
    {
        get { return m_is_started; }
    }

    public bool IsHideRoute
    {
        // The getter reports true while the player is moving, whatever the resume flag holds. The
        // setter writes only the resume flag, so setting false during a move still reads back
        // true.
        get { return m_is_moving || m_is_hide_route_name_in_resume; }
        set { m_is_hide_route_name_in_resume = value; }
    }

    public string NowPointID
    {
        // Reads the name of the current button, so it throws NullReferenceException while
        // m_now_button is null.
        get { return m_now_button.name; }
    }

    public bool ReturnCamp
    {
        get { return m_return_camp; }
        set { m_return_camp = value; }
    }

    public UIAtlas FieldAtlas
    {
        get { return m_FieldAtlas; }
    }

    public bool IsTurtleRace
    {
        get { return m_is_turtle_race; }
        set { m_is_turtle_race = value; }
    }

    public string[] NowMoveRoute
    {
        // Returns the stored array itself, not a copy, so changing its elements changes the saved
        // route.
        get { return m_save_prev_route; }
        set { m_save_prev_route = value; }
    }

    public string DestinationPlaceName
    {
        get { return m_dest_place_name; }
        set { m_dest_place_name = value; }
    }

    public int NowMoveRouteIdx
    {
        get { return m_save_prev_route_idx; }
        set { m_save_prev_route_idx = value; }
    }

    public float RouteAnimRat
    {
        get { return m_route_anim_rat; }
        set { m_route_anim_rat = value; }
    }

    public MenuMovePlayer Player
    {
        get { return m_move_player; }
    }

    public bool IsMoveLock
    {
        get { return m_is_move_lock; }
    }
    #endregion

    #region Methods
    private void Awake()
    {
        // Created before anything else, so the Coroutine property is usable from here on.
        CoroutineInstance = GlobalCoroutine.CreateCoroutine(gameObject);
        // Paired with PopInfo in OnDestroy; the layer push below is paired with PopScene there.
        MenuEventManager.PushInfo(this);
        MenuLayerManager.PushScene(MenuLayerManager.SceneType.Field);

        // This predicate is evaluated on each call, so map scaling follows the current state. It
        // allows control only while UI control is enabled and FieldMain is shown.
        m_MapScaller.ControlFunc = () =>
        {
            return GameManager.IsEnableUIControl() && MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.FieldMain) == MenuStateCtrl.MenuState.Show;
        };

        // Each entry holds an event type, a condition that receives the move parameters (step
        // index m_move_cnt, route length m_move_num, point object m_obj), and the handler for that
        // type. Entries sit in this fixed order, and several conditions can be true at the same
        // point.
        m_event_list = new PlaceEvent[] {            
            new PlaceEvent(
                PlaceEventType.EnterItemPoint,
                (_param)=> { 
                    //　次の地点がターゲットではない、かつ、キャンセル処理ではない場合は処理を抜ける
                    if (_param.m_move_cnt + 1 < _param.m_move_num && m_is_move_cansel == false)
                        return false;

                    // スタミナチェック
                    if (!PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point))
                        return false;

                    // This is reached only on the final step or after a cancel, and only when the
                    // player has enough stamina for a field battle.
                    if (IsItemPoint(_param.m_obj))
                        return true;
                    else 
                        return false;
                },
                ToEnterItemPoint
                ),
            new PlaceEvent(
                PlaceEventType.MeetFieldPlayer,
                (_param)=> 
                {
                    // Lets the event run only on the last step unless a cancel is in progress.
                    // With m_move_num 4: at m_move_cnt 2, 3 < 4 returns false; at m_move_cnt 3, 4
                    // < 4 is false, so the check passes.
                    if (_param.m_move_cnt + 1 < _param.m_move_num && m_is_move_cansel == false)
                        return false;

                    if (IsPlayerPoint(_param.m_obj))
                        return true;
                    else 
                        return false;
                },
                ToMeetPlayerPoint
                ),
            new PlaceEvent(
                PlaceEventType.EnterTown,
                (_param)=> { 
                    if (_param.m_move_cnt + 1 < _param.m_move_num && m_is_move_cansel == false)
                        return false;

                    // The map id comes from the point object's name. A null map base, or one
                    // marked as a dungeon, gives false; otherwise the town's IsOpen decides.
                    uint map_id = m_field_config.GetPlaceMapID(_param.m_obj.name);
                    GDSMapConfig.MapBase map_base = m_map_config.SearchMapBase(map_id);
                    if (map_base != null && map_base.is_dungeon == false)
                        return map_base.IsOpen();

                    return false;
                },
                ToEnterTown
                ),
            new PlaceEvent(
                PlaceEventType.EnterDungeon,
                (_param)=> { 
                    if (_param.m_move_cnt + 1 < _param.m_move_num && m_is_move_cansel == false)
                        return false;

                    // Mirrors the town check with is_dungeon true, so a single map base can match
                    // town or dungeon but never both.
                    uint map_id = m_field_config.GetPlaceMapID(_param.m_obj.name);
                    GDSMapConfig.MapBase map_base = m_map_config.SearchMapBase(map_id);
                    if (map_base != null && map_base.is_dungeon)
                        return map_base.IsOpen();

                    return false;
                },
                ToEnterDungeon
                ),
            new PlaceEvent(
                PlaceEventType.GrandBossBattleEncount,
                (_param) =>
                {
                    if (_param.m_move_cnt + 1 < _param.m_move_num && m_is_move_cansel == false)
                        return false;

                    // スタミナチェック
                    if (!PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point))
                        return false;

                    // A place point blocks the grand boss event even when a boss is on it, so
                    // places take precedence.
                    if (IsPlacePoint(_param.m_obj))
                        return false;

                    if (IsGrandBossMonsterPoint(_param.m_obj))
                        return true;

                    return false;
                },
                ToGrandBossEncout
                ),
            new PlaceEvent(
                PlaceEventType.BattleEncount,
                (_param)=>
                { 
                    // スタミナチェック
                    if (!PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point))
                        return false;

                    // 移動していない場合はスルー
                    if (_param.m_move_num == 0)
                        return false;
                    
                    // イベントポイントに止まった場合はスルー
                    if (IsPlacePoint(_param.m_obj))
                        return false;

                    // デバッグスキップ中はスルー
                    if (m_is_auto_moving)
                        return false;

                    // 移動中騎乗状態ならエンカウントしない。
                    if (PlayDataManager.PlayerData.IsRide)
                        return false;
                    
                    // Unlike most entries, this condition has no last-step check, so it can fire
                    // partway along a route. Before reaching this test it has already failed for
                    // no stamina, no movement, a place point, auto moving, or riding.
                    if (m_encount_move_count <= 0)
                        return true;
                    else
                        return false;
                },
                ToBattleEncout
                ),
            new PlaceEvent(
                PlaceEventType.EnterPickingPoint,
                (_param)=>
                { 
                    if (_param.m_move_cnt + 1 < _param.m_move_num && m_is_move_cansel == false)
                        return false;

                    // スタミナチェック
                    if (!PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point))
                        return false;
                       
                    if (_param.m_move_num == 0)
                        return false;

                    if (IsPlacePoint(_param.m_obj))
                        return false;

                    return false;
                },
                ToEnterPicking
                ),
            new PlaceEvent(
                PlaceEventType.FieldEvent,
                (_param)=>
                {
                    if (_param.m_move_cnt + 1 < _param.m_move_num && m_is_move_cansel == false)
                        return false;
                    
                    // Like the others, it passes only on the last step or during a cancel, and
                    // then only for an event point.
                    if (IsEventPoint(_param.m_obj))
                        return true;
                    else 
                        return false;
                },
                ToFieldEvent
                ),           
        };
    }

    //----------------------------------------------------------------------------
    private void OnDestroy()
    {
        // Clears the texture and material references on the map texture before the managers below
        // release the field's resources.
        if (m_MapTexture != null)
        {
            m_MapTexture.mainTexture = null;
            m_MapTexture.material = null;
        }

        // Removes field events, then the field effect group, then the menu resource group. After
        // that, UnloadUnUsedAssetsNoLoading runs, once those groups no longer hold their assets.
        FieldEvent.DeleteEventAll(true);
        EffectManager.RemoveResourceGroup(EffectManager.GROUP_ID.FIELD_EFF);
        
        //フィールド内で使用したリソースを解放
        MenuResourceManager.RemoveResourceGroup((int)MenuResourceManager.Group.FieldMenu);
        AssetLoader.UnloadUnUsedAssetsNoLoading();
        // Pops run in reverse of the pushes in Awake: the scene layer is popped first, then the
        // event info.
        MenuLayerManager.PopScene();
        MenuEventManager.PopInfo();
    }

    //----------------------------------------------------------------------------

    private void OnApplicationPause(bool _pause)
    {
        // Logs on every call, both when the app is paused and when it resumes.
        Debug.Log( "FieldScript Resume" );
        // Runs only on resume, and only when the local flag for world shuffle play is set.
        if (_pause == false)
        {
            // シャッフルバナー解放で再度取り直した場合
            bool flg = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC( DEF_FLAG_CRC.LBIT_IS_ENABLE_WORLD_SHUFFLE_PLAY, false);
            if (flg)
            {
                // Inside this branch _pause is false, so the argument is always true here. The
                // shuffle timing is refreshed straight after setup.
                SetupWorldShuffle(_pause == false);
                UpdateWorldShuffleTime();
            }
        }
    }
    #endregion
}
