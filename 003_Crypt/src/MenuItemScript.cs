/*
 * Runs a Unity item-list menu in which each tab index is bound to a category loop object held by a
 * MainMenuLoopController. Button callbacks and mode changes reach that controller as named events
 * through CallEvent. Start builds the tab-to-loop mapping, locks the tabs that the current mode or
 * shop lineup cannot use, picks the first tab and starts the fade-in. Update then runs the
 * coroutiner, the controller, the party numbers and the tidy-drag follow logic once per frame.
 * Start changes the inventory for quest items and EndItemMenu undoes those changes, so the two
 * must stay paired. Start branches on MenuMode, SelectModeInfo and the shop lineup, so SetMode or
 * SetupSelect and the lineup must be in place before Start runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuItemScript : MainMenuBase
{
  /// <summary>
  /// Resource name used in three places that must agree: the YesNoWindow getter creates the window
  /// from it, Start preloads it and OnDestroy removes it. The touch-wait name below follows the
  /// same pattern.
  /// </summary>
  private const string RES_NAME_YES_NO_WIN = "YesNoWindow";
  private const string RES_NAME_TOUCH_WAIT_WIN = "TouchWaitWindow";

  /// <summary>
  /// Invoked near the end of EndItemMenu, after EndSubMenu and before the GameObject may be
  /// deactivated. When it is null, nothing is called.
  /// </summary>
  public System.Action OnEndCallback { get; set; }

  /// <summary>
  /// Stepped once at the top of every Update through MoveNext, so work queued on it runs before the
  /// base menu update and the controller's loop in the same frame.
  /// </summary>
  public Coroutiner m_coroutiner = new Coroutiner();

  /// <summary>
  /// Seconds for m_FollowRate to climb from 0 to 1 in UpdateTempTidyObject. At 60 fps each frame
  /// adds about 0.0167 / 0.3 ≈ 0.056, so the dragged icon reaches full follow after about 18
  /// frames.
  /// </summary>
  public const float FOLLOW_RATE_TIME = 0.3f;

  private UIRoot m_front_ui_root;

  public DefMenuItemScript.SORT_TYPE[] SortTypeSet = new DefMenuItemScript.SORT_TYPE[5];

  /// <summary>
  /// Change it only through SetTidyMode, which raises OnLeaveTidyMode and OnSetTidyMode around the
  /// assignment. Writing this public field directly skips both events.
  /// </summary>
  public DefMenuItemScript.TIDY_MODE m_TidyMode = DefMenuItemScript.TIDY_MODE.NONE;
  public DefMenuItemScript.TIDY_MODE TidyMode
  {
    get { return m_TidyMode; }
  }

  /// <summary>
  /// SetupSelect stores the caller's request here and derives SelectModeInfo from it (item id,
  /// category, type, level). Start later reads SelectModeInfo's category to lock and pick tabs.
  /// SetupSelect also resets SelectModeResult.
  /// </summary>
  public MenuItemScript.SELECT_MODE_PARAM SelectModeParam = default(MenuItemScript.SELECT_MODE_PARAM);
  public MenuItemScript.SELECT_MODE_RESULT SelectModeResult = default(MenuItemScript.SELECT_MODE_RESULT);
  public MenuItemScript.SELECT_MODE_INFO SelectModeInfo = default(MenuItemScript.SELECT_MODE_INFO);

  [SerializeField]
  private GameObject m_View = null;
  public GameObject View
  {
    get { return m_View; }
  }

  [SerializeField]
  public UIAtlas m_ItemPartsAtlas = null;
  
  [SerializeField]
  private UIAtlas m_ItemStatusAtlas = null;

  [SerializeField]
  private UIAtlas m_ItemStatusWinAtlas = null;
  
  [SerializeField]
  private UIFont m_RodinFont = null;
  [SerializeField]
  private UIFont m_IconNameRodinFont = null;
  [SerializeField]
  private UIFont m_SkipFont = null;

  /// <summary>
  /// Lift added to the drag target in UpdateTempTidyObject. The target is the touch position minus
  /// PickupPos plus this origin, so with the default value the icon sits 50 units above the point
  /// where it was grabbed.
  /// </summary>
  [SerializeField]
  public Vector2 TempTidyOrigin = new Vector2(0.0f, 50.0f);
  /// <summary>
  /// Subtracted from the current touch position when the dragged tidy icon's target is computed.
  /// </summary>
  public Vector2 PickupPos = Vector2.zero;
  /// <summary>
  /// Position of the dragged icon in the previous frame, used to detect that it is standing still.
  /// ResetTempTidyKeepTime sets it back to zero.
  /// </summary>
  public Vector2 m_TempTidyKeepPosition = Vector2.zero;
  [SerializeField]
  public float[] VIEW_MAKE_RESULT_POS = new float[5];
  
  [SerializeField]
  private MainMenuItemStatus m_ItemStatus = null;

  /// <summary>
  /// Created on first access through the YesNoWindow property. IsConveyorEventSleep reads the field
  /// rather than the property, so checking for a popup never creates one.
  /// </summary>
  private MenuYesNoWindow m_YesNoWindow = null;

  private MenuTouchWaitWindow m_TouchWaitWindow = null;

  /// <summary>
  /// Runtime clone of m_PlayerStatus, made by CreatePlayerStatus. Every method that uses it returns
  /// early while it is null, and EndItemMenu destroys it.
  /// </summary>
  private MenuPlayerStatus m_PlayerStatusInstance = null;

  [SerializeField]
  private MenuPlayerStatus m_PlayerStatus = null;

  [SerializeField]
  private UIPanel m_PartsPanel = null;

  [SerializeField]
  public MenuCommonConveyor m_DragConveyor = null;
  [SerializeField]
  private GameObject m_TabNode = null;
  [SerializeField]
  private MainMenuCommon.TabSet m_TabSet = new MainMenuCommon.TabSet();
  public MainMenuCommon.TabSet TabSet
  {
    get { return m_TabSet; }
  }

  [SerializeField]
  private GameObject[] m_TabNullSet = null;

  [SerializeField]
  public UISprite m_DragSizeSprite = null;

  [SerializeField]
  private UISprite[] m_CategoryIcons = null;
  [SerializeField]
  private UILabel m_CategoryLabel = null;
  [SerializeField]
  private UILabel m_CategoryNum0 = null;
  [SerializeField]
  private UILabel m_CategoryNum1 = null;
  [SerializeField]
  private UILabel m_StockNum0 = null;
  [SerializeField]
  private UILabel m_StockNum1 = null;
  [SerializeField]
  private UILabel m_StockNum2 = null;
  [SerializeField]
  private UILabel m_StockNum3 = null;
  [SerializeField]
  private UILabel[] m_NumTabLabelSet = null;

  public int m_ScrollPageChangeHandle = -1;

  [SerializeField]
  private UISprite m_TitleNormalSprite = null;
  [SerializeField]
  private UISprite m_TitleTrashSprite = null;
  [SerializeField]
  private UISprite m_TitleTidySprite = null;
  [SerializeField]
  private UISprite m_MenuTopBgR = null;
  [SerializeField]
  private UISprite m_MenuTopBgL = null;

  [SerializeField]
  private UISprite m_BannerTitleNormalSprite = null;
  [SerializeField]
  private UISprite m_BannerTitleTrashSprite = null;
  [SerializeField]
  private UISprite m_BannerTitleTidySprite = null;
  [SerializeField]
  private UISprite m_BannerMenuTopBgR = null;
  [SerializeField]
  private UISprite m_BannerMenuTopBgL = null;

  [SerializeField]
  private UILabel m_TelopNormalLabel = null;
  [SerializeField]
  public UILabel m_TelopTrashLabel = null;
  [SerializeField]
  public UILabel m_TelopTidyLabel = null;

  [SerializeField]
  private GameObject m_TopButtonNode = null;

  [SerializeField]
  private MenuCommonButton m_TidyButton = null;

  [SerializeField]
  private MenuCommonButton m_TrashButton = null;

  [SerializeField]
  private MenuCommonButton m_PrevTabButton = null;
  [SerializeField]
  private MenuCommonButton m_NextTabButton = null;

  [SerializeField]
  private MenuCommonButton m_SortButton = null;

  [SerializeField]
  private UILabel m_SortButtonLabel = null;

  [SerializeField]
  private GameObject m_SortWindowNode = null;

  [SerializeField]
  private GameObject m_SortWindow = null;

  /// <summary>
  /// ソートウィンドウ用隠しボタン宣言部分
  /// </summary>
  [SerializeField]
  private BoxCollider m_SortWindowHideCoverCollider = null;

  public GameObject SortWindowNode
  {
    get { return m_SortWindowNode; }
  }
  public GameObject SortWindow
  {
    get { return m_SortWindow; }
  }
  public BoxCollider SortWindowHideCoverCollider
  {
    get { return m_SortWindowHideCoverCollider; }
  }

  public UISprite SortWindowPlate
  {
    get { return m_SortWindowPlate; }
  }

  public MenuCommonButton[] SortTypeButtonSet
  {
    get { return m_SortTypeButtonSet; }
  }

  [SerializeField]
  private MenuCommonButton[] m_SortTypeButtonSet = null;

  [SerializeField]
  private UILabelGradation m_SortWindowTitleLabel = null;

  [SerializeField]
  private UILabelGradation[] m_SortTypeLabelSet = null;

  [SerializeField]
  private UISprite m_SortWindowPlate = null;

  [SerializeField]
  private UILabel m_TidyTextLabel = null;
  [SerializeField]
  private UILabel m_TrashTextLabel = null;

  [SerializeField]
  private UISprite m_TidyButtonSprite = null;
  [SerializeField]
  private UISprite m_TrashButtonSprite = null;

  [SerializeField]
  private GameObject m_EventRoot = null;
  [SerializeField]
  private UIPanel m_EventPanel = null;
  public GameObject EventRoot
  {
    get { return m_EventRoot; }
  }
  public UIPanel EventPanel
  {
    get { return m_EventPanel; }
  }

  [SerializeField]
  protected GameObject m_FrontRoot = null;
  [SerializeField]
  private UIPanel m_FrontPanel = null;
  [SerializeField]
  private UISprite m_WinLine = null;
  [SerializeField]
  private MenuCommonButton m_CanselButton = null;
  [SerializeField]
  private UILabel m_CanselLabel = null;

  /// <summary>
  /// Captured in Awake from the local positions the cancel button and its label have in the scene.
  /// </summary>
  protected Vector3 m_cansel_base_pos = Vector3.zero;
  protected Vector3 m_cansel_label_pos = Vector3.zero;

  [SerializeField]
  private UIPanel m_BackPanel = null;
  [SerializeField]
  private UIPanel m_FadePanel = null;
  public UIPanel FadePanel
  {
    get { return m_FadePanel; }
  }
  public UIPanel FrontPanel
  {
    get { return m_FrontPanel; }
  }
  public UIPanel PartsPanel
  {
    get { return m_PartsPanel; }
  }
  private Vector4 m_drag_clip_range = Vector4.zero;
  public Vector4 BaseClipRange
  {
    get { return m_drag_clip_range; }
  }
  [SerializeField]
  private GameObject m_PlayerStatusNode = null;
  [SerializeField]
  private MenuCommonButton[] m_CharaButton = null;
  [SerializeField]
  private MenuCommonButton m_DetailCancelButton = null;

  [SerializeField]
  private GameObject m_BannerNull = null;
  [SerializeField]
  private GameObject m_TelopNode = null;
  [SerializeField]
  private GameObject m_TelopNull = null;

  // EWラインアップ
  public ShopLineup m_ShopLineup = new ShopLineup();

  /// <summary>
  /// Tab layout for exchange shops. Entry i controls tab i + 1, while tab 0 is always the all-items
  /// loop. The array length also decides which trailing tabs Start locks and hides. Inspector edits
  /// can change the default length of five.
  /// </summary>
  [SerializeField]
  private DefMenuItemScript.ITEM_INVAGG_TYPE[] m_ShopAllInvaggList = new DefMenuItemScript.ITEM_INVAGG_TYPE[5];
  public DefMenuItemScript.ITEM_INVAGG_TYPE[] ShopAllInvaggList
  {
    get{ return m_ShopAllInvaggList; }
    set{ m_ShopAllInvaggList = value; }
  }

  /// <summary>
  /// Set only through the ShopSaleIconPrefab property and cleared in EndItemMenu.
  /// </summary>
  ShopSaleIcon m_ShopSaleIconPrefab = null;
  public bool IsShowHeal
  {
    get { return m_ItemStatus.IsVisible; }
  }
  public MainMenuItemStatus ItemStatus
  {
    get { return m_ItemStatus; }
  }
  /// <summary>
  /// Returns the cached window. Otherwise it creates one from the resource, tags its hierarchy in
  /// QuestProductSelect mode and parents it beside this menu. When creation fails it returns null
  /// and caches nothing, so the next access tries again.
  /// </summary>
  public MenuYesNoWindow YesNoWindow
  {
    get
    {
      if( m_YesNoWindow != null ) {
        return m_YesNoWindow;
      }
      GameObject obj = MenuResourceManager.CreateGameObject( RES_NAME_YES_NO_WIN );
      if( obj == null ) {
        return null;
      }
      // The tag is applied only for QuestProductSelect, and only when the window is first created.
      // A window cached during another mode keeps its untagged hierarchy.
      if( MenuMode == DefMenuItemScript.Mode.QuestProductSelect ) {
        MenuLayerManager.SetTagInHierarchy( obj );
      }
      m_YesNoWindow = obj.GetComponent< MenuYesNoWindow >();
      m_YesNoWindow.transform.parent = transform.parent;
      return m_YesNoWindow;
    }
  }
  /// <summary>
  /// Lazily created in the same way as YesNoWindow, but without the QuestProductSelect tagging. A
  /// failed creation returns null and is retried on the next access.
  /// </summary>
  public MenuTouchWaitWindow TouchWaitWindow
  {
    get
    {
      if( m_TouchWaitWindow != null ) {
        return m_TouchWaitWindow;
      }
      GameObject obj = MenuResourceManager.CreateGameObject( RES_NAME_TOUCH_WAIT_WIN );
      if( obj == null ) {
        return null;
      }
      m_TouchWaitWindow = obj.GetComponent< MenuTouchWaitWindow >();
      m_TouchWaitWindow.transform.parent = transform.parent;
      return m_TouchWaitWindow;
    }
  }
  public GameObject PlayerStatusNode
  {
    get { return m_PlayerStatusNode; }
  }
  /// <summary>
  /// There is no range check, so the index must fall inside the inspector-assigned m_CharaButton
  /// array.
  /// </summary>
  public MenuCommonButton CharaButton( int _index )
  {
    return m_CharaButton[ _index ];
  }

  /// <summary>
  /// Maps tab indexes to loop objects. Start registers loops with AddLoop, calls Setup, and then
  /// calls ChangeLoop for the first tab. Every button, mode and tidy event is sent to the active
  /// loop through CallEvent.
  /// </summary>
  private MainMenuLoopController m_controller = new MainMenuLoopController();
  private MenuItemLoopAll m_loop_all = new MenuItemLoopAll();
  private MenuItemLoopConsume m_loop_consume = new MenuItemLoopConsume();
  private MenuItemLoopMaterial m_loop_material = new MenuItemLoopMaterial();
  private MenuItemLoopWeapon m_loop_weapon = new MenuItemLoopWeapon();
  private MenuItemLoopArmor m_loop_armor = new MenuItemLoopArmor();
  private MenuItemLoopImportant m_loop_important = new MenuItemLoopImportant();
  private MenuItemLoopLegend m_loop_legend = new MenuItemLoopLegend();
  private MenuItemLoopRecipe m_loop_recipe = new MenuItemLoopRecipe();
  private MenuItemLoopSuit m_loop_suit = new MenuItemLoopSuit();
  private MenuItemLoopAccessory m_loop_accessory = new MenuItemLoopAccessory();
  /// <summary>
  /// Registered as the Important tab instead of m_loop_important when the mode is ShopBuy. In
  /// exchange shops it is used for SHOP_IMPORTANT list entries.
  /// </summary>
  private MenuItemLoopShopImportant m_loop_shop_important = new MenuItemLoopShopImportant();	// 年賀の重要アイテムショップ用

  /// <summary>
  /// Item id to count for items that AddQuestItemTemporarily added to the inventory.
  /// RemoveQuestItem deletes the same amounts and clears the dictionary.
  /// </summary>
  private Dictionary<uint,uint> m_add_quest_item_list = new Dictionary<uint, uint>();
  /// <summary>
  /// Item id to count for items that DeleteQuestItemTemporarily removed from the inventory.
  /// AddProductQuestItem adds them back and clears the dictionary.
  /// </summary>
  private Dictionary<uint,uint> m_hide_quest_item_list = new Dictionary<uint, uint>();

  /// <summary>
  /// The tidy icon being dragged. UpdateTempTidyObject moves it while it is set, and LeaveMode
  /// destroys it when Tidy mode ends.
  /// </summary>
  public MainMenuItemIcon TempTidyObject
  {
	get;
	set;
  }

  /// <summary>
  /// Cleared by OnShowItemStatus and after every RebuildCall. When it is true, RebuildCall sends a
  /// full rebuild even if the caller did not force one.
  /// </summary>
  public bool ItemOrderDirty
  {
    get;
    set;
  }

  public UISprite TitleNormalSprite
  {
    get { return m_TitleNormalSprite; }
  }

  public ShopSaleIcon ShopSaleIconPrefab
  {
    get{ return m_ShopSaleIconPrefab; }
    set{ m_ShopSaleIconPrefab = value; }
  }

  [SerializeField]
  private MenuNumSelect m_NumSelect = null;
  public MenuNumSelect NumSelect
  {
    get { return m_NumSelect; }
    set { m_NumSelect = value; }
  }

  [SerializeField]
  private UILabel m_NumSelectWarningLabel = null;
  public UILabel NumSelectWarningLabel
  {
    get { return m_NumSelectWarningLabel; }
    set { m_NumSelectWarningLabel = value; }
  }

  [SerializeField]
  private UISprite m_NumSelectWindowSprite = null;
  public UISprite NumSelectWindowSprite
  {
    get { return m_NumSelectWindowSprite; }
    set { m_NumSelectWindowSprite = value; }
  }

  // 鞄拡張
  [SerializeField]
  private MenuCommonButton m_ExtendButton = null;

  [SerializeField]
  private GameObject m_BagExtendNode = null;

  [SerializeField]
  private GameObject m_BagExtend = null;

  [SerializeField]
  private MenuCommonButton[] m_BagExtendTypeButtonSet = null;

  [SerializeField]
  public UILabelGradation ExtendTitleLabel = null;

  [SerializeField]
  public UILabelGradation ExtendCommentLabel = null;

  [SerializeField]
  public UILabelGradation ExtendConsumeButtonLabel = null;

  [SerializeField]
  public UILabelGradation ExtendEquipButtonLabel = null;

  [SerializeField]
  public UILabelGradation ExtendConsumeFairyLabel = null;

  [SerializeField]
  public UILabelGradation ExtendEquipFairyLabel = null;

  [SerializeField]
  public UILabelGradation ExtendConsumeNumLabel = null;

  [SerializeField]
  public UILabelGradation ExtendEquipNumLabel = null;

  [SerializeField]
  public UILabelGradation ExtendConsumeMaxLabel = null;

  [SerializeField]
  public UILabelGradation ExtendEquipMaxLabel = null;

  [SerializeField]
  public UISprite ExtendButtonBackground = null;

  private MenuSelect m_Select = null;
  public MenuSelect Select
  {
    get { return m_Select; }
    set { m_Select = value; }
  }
  private BankWindow m_BankWindow = null;
  public BankWindow BankWindow
  {
    get { return m_BankWindow; }
    set { m_BankWindow = value; }
  }
  private PieceWindow m_PieceWindow = null;
  public PieceWindow PieceWindow
  {
    get { return m_PieceWindow; }
    set { m_PieceWindow = value; }
  }
  public UISprite TitleTidySprite
  {
    get { return m_TitleTidySprite; }
  }
  public UISprite BannerTitleNormalSprite
  {
    get { return m_BannerTitleNormalSprite; }
  }
  public UISprite BannerTitleTidySprite
  {
    get { return m_BannerTitleTidySprite; }
  }
  public UISprite MenuTopBgR
  {
    get { return m_MenuTopBgR; }
  }
  public UISprite MenuTopBgL
  {
    get { return m_MenuTopBgL; }
  }
  [SerializeField]
  private UITexture m_TitleTexture = null;
  public UITexture TitleTexture
  {
    get{ return m_TitleTexture; }
    set{ m_TitleTexture = value; }
  }
  /// <summary>
  /// When true, SetModeTitle shows m_TitleTexture instead of the normal title sprite in ShopBuy
  /// mode, and EndItemMenu clears the texture.
  /// </summary>
  public bool m_UseTitleTexture = false;
  public bool UseTitleTexture
  {
    get{ return m_UseTitleTexture; }
    set{ m_UseTitleTexture = value; }
  }

  public DefMenuItemScript.Mode MenuMode
  {
    get { return m_mode; }
  }
  public MainMenuLoopController StateController
  {
    get{ return m_controller; }
  }
  public MenuCommonConveyor DragConveyor
  {
    get{ return m_DragConveyor; }
  }

  /// <summary>
  /// Reports busy whenever the GameObject is active. EndItemMenu deactivates it only in the shop,
  /// bank and selection modes, so in Normal, Tidy or Trash the menu stays busy after it ends.
  /// </summary>
  public bool CheckBusy()
  {
    return gameObject.activeSelf;
  }

  /// <summary>
  /// Raises the texture cache to 28 for the menu's lifetime; OnDestroy sets it back to 0. The front
  /// UI root is cached here for CalcTouchPos and CalcMousePos.
  /// </summary>
  protected override void Awake()
  {
    TextureUIHelper.SetCacheNum( 28 );

    m_front_ui_root = NGUIUtilPos.GetUIRootGameObject( FrontPanel.gameObject ).GetComponent< UIRoot >();
    // The cancel button and label positions are read before anything else moves them.
    m_cansel_base_pos = m_CanselButton.transform.localPosition;
    m_cansel_label_pos = m_CanselLabel.transform.localPosition;

    // Instantiate copies the serialized status panel and the field is overwritten with that copy.
    // From here on m_ItemStatus refers to the clone, which is parented beside the menu and which
    // EndItemMenu destroys.
    m_ItemStatus = (MainMenuItemStatus)Instantiate( m_ItemStatus );
    m_ItemStatus.transform.parent = transform.parent;
    // The clone starts at y = -461 with its own close button hidden.
    m_ItemStatus.SetPositionY( -461.0f );
    m_ItemStatus.CloseButton.gameObject.SetActive( false );

    // The sort window starts hidden, every banner widget starts transparent, and the buttons take
    // the Normal layout. Start later replaces the sort label text.
    m_SortWindowNode.SetActive( false );
    ResetBanner();
    SetDefaultModeButton();
  }

  // Use this for initialization
  public override void Start()
  {
    // Exchange-shop layout: tab 0 always gets m_loop_all, and each list entry i registers its
    // matching loop at tab i + 1. NONE and unlisted values leave that tab without a loop. One loop
    // object may be registered at several indexes; for example, ALL at entry 2 puts m_loop_all at
    // tabs 0 and 3.
    if( IsExchangeShop() ){
      m_controller.AddLoop( (int)DefMenuItemScript.LoopIndex.All, m_loop_all );
      
      for( int i = 0; i < ShopAllInvaggList.Length; ++i ) {
        int IndexNo = i + 1;

        switch( ShopAllInvaggList[ i ] ) {
          // 全て
        case DefMenuItemScript.ITEM_INVAGG_TYPE.ALL:
          m_controller.AddLoop( IndexNo, m_loop_all );
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.NONE:
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER:
          m_controller.AddLoop( IndexNo, m_loop_consume ); 
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.MATERIAL:
          m_controller.AddLoop( IndexNo, m_loop_material ); 
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON:
          m_controller.AddLoop( IndexNo, m_loop_weapon ); 
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR:
          m_controller.AddLoop( IndexNo, m_loop_armor );
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT:
          m_controller.AddLoop( IndexNo, m_loop_important ); 
          break;

        case DefMenuItemScript.ITEM_INVAGG_TYPE.SHOP_IMPORTANT:
          m_controller.AddLoop( IndexNo, m_loop_shop_important ); 
          break;

        case DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT:
          m_controller.AddLoop( IndexNo, m_loop_suit ); 
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY:
          m_controller.AddLoop( IndexNo, m_loop_accessory ); 
          break;

        case DefMenuItemScript.ITEM_INVAGG_TYPE.LEGEND:
          m_controller.AddLoop( IndexNo, m_loop_legend );
          break;

        case DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE:
          m_controller.AddLoop( IndexNo, m_loop_recipe );
          break;
          
        default:
          break;
        }
      }

      // 未使用分タブを無効化
      int ItemLimit = m_ShopAllInvaggList.Length;
      
      // The last tab used by the list is ItemLimit, so locking starts at ItemLimit + 1. With three
      // entries, tabs 4 up to LoopIndex.Num − 1 are locked and their placeholder objects hidden.
      for( int i = ItemLimit + 1; i < (int)DefMenuItemScript.LoopIndex.Num; ++i ) {
        m_TabSet.m_Tabs[ i ].Lock = true;
        m_TabNullSet[ i ].gameObject.SetActive( false );
      }

      // タブ名表示
      m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.All ].m_Text.text
        = GameDataManager.SearchSystemTextString( "memory_dome_tab_name" , 0);

      // Tab 0 gets a fixed system-text label (assigned just above). Each configured tab i + 1
      // takes its label from ShopUtil according to the type in entry i.
      for( int i = 0; i < m_ShopAllInvaggList.Length; ++i ) {
        m_TabSet.m_Tabs[ i + 1 ].m_Text.text = ShopUtil.GetTabTextName( m_ShopAllInvaggList[ i ] );
      }
    }
    else {
      // Standard layout: one fixed loop per LoopIndex value. Only the Important tab changes with
      // the mode, using the shop-important loop in ShopBuy.
      m_controller.AddLoop( (int)DefMenuItemScript.LoopIndex.All, m_loop_all );
      m_controller.AddLoop( (int)DefMenuItemScript.LoopIndex.Consume, m_loop_consume );
      m_controller.AddLoop( (int)DefMenuItemScript.LoopIndex.Material, m_loop_material );
      m_controller.AddLoop( (int)DefMenuItemScript.LoopIndex.Weapon, m_loop_weapon );
      m_controller.AddLoop( (int)DefMenuItemScript.LoopIndex.Armor, m_loop_armor );

      if( MenuMode == DefMenuItemScript.Mode.ShopBuy ){
        m_controller.AddLoop( (int)DefMenuItemScript.LoopIndex.Important, m_loop_shop_important );
      } else {
        m_controller.AddLoop( (int)DefMenuItemScript.LoopIndex.Important, m_loop_important );
      }
    
      // Every tab label is the "itm_tab_name" system text at the tab's own index.
      for( int i = 0; i < (int)DefMenuItemScript.LoopIndex.Num; ++i ) {
        string Key = "itm_tab_name";
      
        m_TabSet.m_Tabs[ i ].m_Text.text = GameDataManager.SearchSystemTextString( Key , i );
      }
    }

    // For either layout, each of the six category tabs gets its own index as m_Param.
    m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.All ].m_Param = (int)DefMenuItemScript.LoopIndex.All;
    m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Consume ].m_Param = (int)DefMenuItemScript.LoopIndex.Consume;
    m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Material ].m_Param = (int)DefMenuItemScript.LoopIndex.Material;
    m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Weapon ].m_Param = (int)DefMenuItemScript.LoopIndex.Weapon;
    m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Armor ].m_Param = (int)DefMenuItemScript.LoopIndex.Armor;
    m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Important ].m_Param = (int)DefMenuItemScript.LoopIndex.Important;

    // Changes the inventory before any loop builds its list: quest items are added and hidden
    // product items are removed. EndItemMenu reverses both, so the inventory stays altered until
    // EndItemMenu runs.
    AddQuestItemTemporarily();
    DeleteQuestItemTemporarily();

    // In ShopSell and present selection, the Important tab is locked, dimmed and made
    // non-clickable.
    if( MenuMode == DefMenuItemScript.Mode.ShopSell || IsPresentMode() ) {
      m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Important ].Lock = true;
      MenuUtil.SetLightDown( m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Important ].m_Parent, true );
      MenuUtil.ButtonAction( m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Important ].m_Button, false );
    }
    
    // Recipe-type modes, which include QuestProductSelect, lock the Consume, Material and
    // Important tabs.
    if( IsRecipeMode() ) {
      int[] Index = { (int)DefMenuItemScript.LoopIndex.Consume, (int)DefMenuItemScript.LoopIndex.Material,
        (int)DefMenuItemScript.LoopIndex.Important };
      
      for( int i = 0; i < Index.Length; ++i ) {
        m_TabSet.m_Tabs[ Index[ i ] ].Lock = true;
        MenuUtil.SetLightDown( m_TabSet.m_Tabs[ Index[ i ] ].m_Parent, true );
        MenuUtil.ButtonAction( m_TabSet.m_Tabs[ Index[ i ] ].m_Button, false );
      }
      // In the three material-type modes, the base item's category also locks the other equipment
      // tab. A weapon base locks Armor, except in RecipeComposite; an armor base locks Weapon in
      // all three modes.
      if( MenuMode == DefMenuItemScript.Mode.RecipeMaterialSelect ||
          MenuMode == DefMenuItemScript.Mode.RecipeComposite ||
          MenuMode == DefMenuItemScript.Mode.RecipeMerge ){
        GDSItemConfig.CATEGORY category = SelectModeInfo.BaseSelectItemCategory;
        
        if( category == GDSItemConfig.CATEGORY.WEAPON &&
            MenuMode != DefMenuItemScript.Mode.RecipeComposite ){
          m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Armor ].Lock = true;
          MenuUtil.SetLightDown( m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Armor ].m_Parent, true );
          MenuUtil.ButtonAction( m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Armor ].m_Button, false );
        } else if( category == GDSItemConfig.CATEGORY.ARMOR ) {
          m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Weapon ].Lock = true;
          MenuUtil.SetLightDown( m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Weapon ].m_Parent, true );
          MenuUtil.ButtonAction( m_TabSet.m_Tabs[ (int)DefMenuItemScript.LoopIndex.Weapon ].m_Button, false );
        }
      }
    }

    // In ShopBuy, lineup items are counted per tab type, and any tab whose count stays zero is
    // locked. The default list covers tabs 1 to 5.
    if( MenuMode == DefMenuItemScript.Mode.ShopBuy ) {
      DefMenuItemScript.ITEM_INVAGG_TYPE[] ItemTypeList = new DefMenuItemScript.ITEM_INVAGG_TYPE[] {
        DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER,
          DefMenuItemScript.ITEM_INVAGG_TYPE.MATERIAL,
          DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON,
          DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR,
          DefMenuItemScript.ITEM_INVAGG_TYPE.SHOP_IMPORTANT
          };
      
      // DMなら
      if( IsExchangeShop() ){ ItemTypeList = ShopAllInvaggList; }
      
      // Exchange shops count against their own configured list, so count slot i lines up with tab
      // i + 1 as it did during registration.
      int[] TypeCountList = new int[ ItemTypeList.Length ];
      
      for( int i = 0; i < TypeCountList.Length; ++i ) { TypeCountList[ i ] = 0; }
      
      // Items are skipped when their id is not in the item config, or when their valid_cond
      // expression calculates successfully and result 0 is false. When Calc itself fails, the item
      // is still counted.
      for( int i = 0; i < m_ShopLineup.GetItemListCount(); ++i ) {
        GDSShopConfig.Item Config = m_ShopLineup.ItemList[ i ];
        GDSItemConfig.BaseInfo Item = GameDataManager.ItemConfig.SearchAll( Config.item_id );
        
        if( Item == null ){ continue; }
        
        // 出現条件チェック
        if( GameDataManager.Expression.Calc( Config.valid_cond ) &&
            GameDataManager.Expression.GetResult( 0 ) == false ){ continue; }
        
        DefMenuItemScript.ITEM_INVAGG_TYPE InvaggType
          = MenuItemScript.GetItemInvAggType( (GDSItemConfig.CATEGORY)Item.item_ctgy );
        
        // An item counts toward an entry when its type shares a bit with that entry. If not, a
        // weapon or armor item can still count toward a SUIT entry when it is not an accessory, or
        // toward an ACCESSORY entry when it is. One item can therefore add to more than one tab's
        // count.
        for( int j = 0; j < ItemTypeList.Length; ++j ) {
          if( ( InvaggType & ItemTypeList[ j ] ) != 0 ) {
            ++TypeCountList[ j ];
          }
          else if( InvaggType == DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON || InvaggType == DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR ) {
            bool IsAccessory = MenuUtil.IsItemTypeAccessory( Item );
            
            if( ItemTypeList[ j ] == DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT && ! IsAccessory ) {
              ++TypeCountList[ j ];
            }
            else if( ItemTypeList[ j ] == DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY && IsAccessory ) {
              ++TypeCountList[ j ];
            }
          }
        }
      }
      
      // Count slot i maps to tab i + 1, the same offset used when the loops were registered.
      for( int i = 0; i < TypeCountList.Length; ++i ) {
        if( TypeCountList[ i ] == 0 ) {
          int IndexNo = i + 1;
          
          m_TabSet.m_Tabs[ IndexNo ].Lock = true;
          MenuUtil.SetLightDown( m_TabSet.m_Tabs[ IndexNo ].m_Parent, true );
          MenuUtil.ButtonAction( m_TabSet.m_Tabs[ IndexNo ].m_Button, false );
        }
      }
    }

    // Setup mirrors registration: each list entry sets up its loop once. m_loop_all is set up
    // again whenever ALL appears in the list.
    if( IsExchangeShop() ){
      m_loop_all.CharaMakeSetup( this, m_TabSet );
      
      for( int i = 0; i < ShopAllInvaggList.Length; ++i ) {
        switch( ShopAllInvaggList[ i ] ) {
          // 全て
        case DefMenuItemScript.ITEM_INVAGG_TYPE.ALL:
          m_loop_all.CharaMakeSetup( this, m_TabSet );
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.NONE:
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER:
          m_loop_consume.CharaMakeSetup( this, m_TabSet );
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.MATERIAL:
          m_loop_material.CharaMakeSetup( this, m_TabSet );
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON:
          m_loop_weapon.CharaMakeSetup( this, m_TabSet );
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR:
          m_loop_armor.CharaMakeSetup( this, m_TabSet );
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT:
          m_loop_important.CharaMakeSetup( this, m_TabSet );
          break;

        case DefMenuItemScript.ITEM_INVAGG_TYPE.SHOP_IMPORTANT:
          m_loop_shop_important.CharaMakeSetup( this, m_TabSet );
          break;

        case DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT:
          m_loop_suit.CharaMakeSetup( this, m_TabSet );
          break;
          
        case DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY:
          m_loop_accessory.CharaMakeSetup( this, m_TabSet );
          break;

        case DefMenuItemScript.ITEM_INVAGG_TYPE.LEGEND:
          m_loop_legend.CharaMakeSetup( this, m_TabSet );
          break;

        case DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE:
          m_loop_recipe.CharaMakeSetup( this, m_TabSet );
          break;
          
        default:
          break;
        }
       
      }
    }
    else {
      // Loops are set up only after the tab locks above, and the important-tab loop matches the
      // one registered for the mode.
      m_loop_all.CharaMakeSetup( this, m_TabSet );
      m_loop_consume.CharaMakeSetup( this, m_TabSet );
      m_loop_material.CharaMakeSetup( this, m_TabSet );
      m_loop_weapon.CharaMakeSetup( this, m_TabSet );
      m_loop_armor.CharaMakeSetup( this, m_TabSet );

      if( MenuMode == DefMenuItemScript.Mode.ShopBuy ){
        m_loop_shop_important.CharaMakeSetup( this, m_TabSet );
      } else {
        m_loop_important.CharaMakeSetup( this, m_TabSet );
      }
    }
    
    // First tab by mode: ShopBuy uses All and RecipeBaseSelect uses Weapon. The material-type
    // modes use the base category (Weapon, Armor, or All for anything else), and every other mode
    // opens on Consume.
    uint Select;
    if( MenuMode == DefMenuItemScript.Mode.ShopBuy ) {
      Select = (int)DefMenuItemScript.LoopIndex.All;
    } else if( MenuMode == DefMenuItemScript.Mode.RecipeBaseSelect ) {
      Select = (int)DefMenuItemScript.LoopIndex.Weapon;
    } else if( MenuMode == DefMenuItemScript.Mode.RecipeMaterialSelect ||
               MenuMode == DefMenuItemScript.Mode.RecipeComposite ||
               MenuMode == DefMenuItemScript.Mode.RecipeMerge ) {
      GDSItemConfig.CATEGORY category = SelectModeInfo.BaseSelectItemCategory;
      
      if( category == GDSItemConfig.CATEGORY.WEAPON ) {
        Select = (int)DefMenuItemScript.LoopIndex.Weapon;
      } else if( category == GDSItemConfig.CATEGORY.ARMOR ) {
        Select = (int)DefMenuItemScript.LoopIndex.Armor;
      } else {
        Select = (int)DefMenuItemScript.LoopIndex.All;
      }
    } else {
      Select = (int)DefMenuItemScript.LoopIndex.Consume;
    }
    
    // The tab is highlighted before the controller is set up, and ChangeLoop below switches to the
    // same index.
    m_TabSet.SetActiveTab( m_TabSet.m_Tabs[ Select ].m_Button.gameObject );

    // Preloads the two popup resources under the same names the lazy getters create from and
    // OnDestroy removes.
    MenuResourceManager.LoadResource( RES_NAME_YES_NO_WIN, 0 );
    MenuResourceManager.LoadResource( RES_NAME_TOUCH_WAIT_WIN, 0 );
    MainMenuItemIcon.Initialize();
    SetPlayerStatusVisibility( false );
    // Icons are initialized and player status is hidden first. The controller is then set up, the
    // trash state refreshed and the chosen loop started; only after that does Begin start the
    // fade.
    m_controller.Setup();
    UpdateAction();
    m_controller.ChangeLoop( (int)Select, false );

    StartCoroutine( Begin() );

    // Runs last, so this sort label replaces the "itm_btn_sort" text written in Awake. Any later
    // SetMode call writes "itm_btn_sort" again.
    m_SortButtonLabel.text = GameDataManager.SearchSystemTextString( "itm_stack_sort" );
  }

  /// <summary>
  /// Shows the back panel and starts FadeIn as a separate coroutine, then ends immediately without
  /// waiting for the fade.
  /// </summary>
  private IEnumerator Begin()
  {
    m_BackPanel.gameObject.SetActive( true );
    StartCoroutine( FadeIn( true ) );
    yield break;
  }

  /// <summary>
  /// Undoes Awake's texture cache size and the two resource loads from Start.
  /// </summary>
  private void OnDestroy()
  {
    TextureUIHelper.SetCacheNum( 0 );
    MenuResourceManager.RemoveResource( RES_NAME_YES_NO_WIN );
    MenuResourceManager.RemoveResource( RES_NAME_TOUCH_WAIT_WIN );
  }

  /// <summary>
  /// Per-frame order: coroutiner step, base menu update, the active loop, party numbers, trash
  /// state, then drag follow. The dragged icon is therefore positioned after the loop has handled
  /// this frame's events.
  /// </summary>
  public override void Update()
  {
    m_coroutiner.MoveNext();

    MainMenuUpdate();
    m_controller.Update();
    UpdateCharaStatus();
    UpdateAction();
    UpdateTempTidyObject();
  }

  public float m_FollowRate = 0.0f;
  public float m_TempTidyUpKeepTime = 0.0f;
  public float m_TempTidyDownKeepTime = 0.0f;
  public float m_TempTidyKeepPositionTime = 0.0f;
  public bool m_ReserveRelease = false;

  /// <summary>
  /// Runs only in Tidy mode with TIDY_MODE.UNIT, an icon being dragged and at least one touch. The
  /// icon moves toward its target by blending with weight m_FollowRate. The weight is used before
  /// it is increased, so at rate 0 the icon stays put and at rate 0.5 it covers half the distance.
  /// </summary>
  private void UpdateTempTidyObject()
  { 
    if( m_mode == DefMenuItemScript.Mode.Tidy && TidyMode == DefMenuItemScript.TIDY_MODE.UNIT &&
        TempTidyObject != null ) {
      if( InputTouch.GetTouchCount() == 0 ){ return; }
      
      // The target is the touch position minus PickupPos plus TempTidyOrigin, all in the UI
      // coordinates CalcTouchPos returns.
      Vector2 InputPos = CalcTouchPos();
      Vector2 BasePos = new Vector2( TempTidyObject.transform.localPosition.x, TempTidyObject.transform.localPosition.y );
      Vector2 NewPos = ( InputPos - PickupPos + TempTidyOrigin ) * m_FollowRate + BasePos * ( 1.0f - m_FollowRate );
      // The rate grows by deltaTime / 0.3 each frame and is clamped to [0, 1], so the blend always
      // stays between the current position and the target.
      m_FollowRate += Time.deltaTime / FOLLOW_RATE_TIME;
      
      if( m_FollowRate < 0.0f ){ m_FollowRate = 0.0f; }
      if( m_FollowRate > 1.0f ){ m_FollowRate = 1.0f; }
      
      // Y is clamped to [-794, -227]. Holding at the top bound for more than 0.5 s sends
      // OnScrollPageChange(true), and holding at the bottom sends it with false. Resetting the
      // timers makes the page change repeat about every half second while the icon is held at a
      // bound.
      float PosY = NewPos.y;
      
      if( PosY >= -227.0f ) {
        PosY = -227.0f;
        
        m_TempTidyUpKeepTime += Time.deltaTime;
        
        if( m_TempTidyUpKeepTime > 0.5f ) {
          ResetTempTidyKeepTime();
          
          m_controller.CallEvent( "OnScrollPageChange", new object[] { true } );
        }
      }
      else {
        m_TempTidyUpKeepTime = 0.0f;
      }
      
      if( PosY <= -794.0f ) {
        PosY = -794.0f;
        
        m_TempTidyDownKeepTime += Time.deltaTime;
        
        if( m_TempTidyDownKeepTime > 0.5f ) {
          ResetTempTidyKeepTime();
          
          m_controller.CallEvent( "OnScrollPageChange", new object[] { false } );
        }
      }
      else {
        m_TempTidyDownKeepTime = 0.0f;
      }
      
      // The icon is always drawn at z = -50, whatever its earlier depth.
      TempTidyObject.transform.localPosition = new Vector3( NewPos.x, PosY, -50.0f );
      
      // Counts time only while the icon sits exactly where it was last frame and neither bound
      // timer is running. After more than one second still, every timer and the stored position
      // are cleared.
      if( m_TempTidyKeepPosition.x == TempTidyObject.transform.localPosition.x &&
          m_TempTidyKeepPosition.y == TempTidyObject.transform.localPosition.y &&
          m_TempTidyUpKeepTime == 0.0f && m_TempTidyDownKeepTime == 0.0f ) {
        m_TempTidyKeepPositionTime += Time.deltaTime;
        if( m_TempTidyKeepPositionTime > 1.0f ) {
          ResetTempTidyKeepTime();
        }
      }
      else {
        m_TempTidyKeepPositionTime = 0.0f;
      }
      
      if( TempTidyObject != null ) {
        m_TempTidyKeepPosition = new Vector2( TempTidyObject.transform.localPosition.x,
                                             TempTidyObject.transform.localPosition.y );
      }
    }
  }

  /// <summary>
  /// Each of these UI callbacks forwards to the active loop as an event of the same name, passing
  /// the sender as the only argument. IsEnableButtonEvent can drop the event.
  /// </summary>
  private void OnTabButtonClick( GameObject _obj ) 
  { 
    CallButtonEvent( "OnTabButtonClick", new object[]{ _obj } ); 
  }

  private void OnSortButtonClick( GameObject _obj ) 
  { 
    CallButtonEvent( "OnSortButtonClick", new object[]{ _obj } ); 
  }

  private void OnSortTypeButtonClick( GameObject _obj ) 
  { 
    CallButtonEvent( "OnSortTypeButtonClick", new object[]{ _obj } ); 
  }

  private void OnBagExtendButtonClick( GameObject _obj ) 
  { 
    CallButtonEvent( "OnBagExtendButtonClick", new object[]{ _obj } ); 
  }

  private void OnBagExtendTypeButtonClick( GameObject _obj ) 
  { 
    CallButtonEvent( "OnBagExtendTypeButtonClick", new object[]{ _obj } ); 
  }

  private void OnTrashButtonClick( GameObject _obj )
  { 
    CallButtonEvent( "OnTrashButtonClick", new object[]{ _obj } ); 
  }

  private void OnTidyButtonClick( GameObject _obj ) 
  { 
    CallButtonEvent( "OnTidyButtonClick", new object[]{ _obj } ); 
  }

  private void OnItemButtonClick( GameObject _obj )
  { 
    CallButtonEvent( "OnItemButtonClick", new object[]{ _obj } ); 
  }

  private void OnBackButtonClick( GameObject _obj ) 
  { 
    CallButtonEvent( "OnBackButtonClick", new object[]{ _obj } ); 
  }

  private void OnItemIconButtonClick( GameObject _obj ) 
  { 
    CallButtonEvent( "OnItemIconButtonClick", new object[]{ _obj } ); 
  }

  private void OnPrevTabButtonClick( GameObject _obj ) 
  { 
    CallButtonEvent( "OnPrevTabButtonClick", new object[]{ _obj } ); 
  }

  private void OnNextTabButtonClick( GameObject _obj )
  { 
    CallButtonEvent( "OnNextTabButtonClick", new object[]{ _obj } ); 
  }

  /// <summary>
  /// The parameterless callbacks send an empty argument array under their own names.
  /// </summary>
  private void OnUseSelect0ButtonClick()
  { 
    CallButtonEvent( "OnUseSelect0ButtonClick", new object[]{} ); 
  }
  private void OnUseSelect1ButtonClick()
  { 
    CallButtonEvent( "OnUseSelect1ButtonClick", new object[]{} ); 
  }
  private void OnUseSelect2ButtonClick()
  { 
    CallButtonEvent( "OnUseSelect2ButtonClick", new object[]{} ); 
  }

  private void OnDetailBackButtonClick()
  { 
    CallButtonEvent( "OnDetailBackButtonClick", new object[]{} );
  }
  
  public void OnBankButtonClick()
  {
    CallButtonEvent( "OnBankButtonClick", new object[]{} );
  }

  /// <summary>
  /// Disables UI control and waits until the bottom-depth fade-out finishes before any teardown. It
  /// then restores the inventory, destroys icons and the status clones, drops window references,
  /// ends the sub-menu, runs OnEndCallback and, in reuse modes, deactivates the object.
  /// </summary>
  public IEnumerator EndItemMenu()
  {
    GameManager.DisableUIControl();
    MenuFade.PlayFadeOut( true , MenuFade.FadeDepth.Bottom );
    while (!MenuFade.IsFadeOut())
    {
      yield return null;
    }

    // Reverse of Start's order: quest items that were added are removed first, then hidden product
    // items are returned. Both dictionaries end up empty.
    RemoveQuestItem();
    AddProductQuestItem();

    // GetComponentsInChildren without includeInactive collects only icons on active objects.
    MainMenuItemIcon[] icon_list = m_DragConveyor.GetComponentsInChildren< MainMenuItemIcon >();
    if( icon_list != null ){
      foreach( MainMenuItemIcon icon in icon_list ) {
        if( icon != null ) {
          MainMenuItemIcon.DestroyIcon( icon );
        }
      }
    }

    // Runs after each icon has been destroyed individually.
    MainMenuItemIcon.FinalizeItemIcon();

    // Destroys the clone made in Awake. The prefab is not touched, because the field was
    // overwritten with the clone there.
    if( m_ItemStatus != null ) {
      Destroy( m_ItemStatus.gameObject );
      m_ItemStatus = null;
    }

    if( m_PlayerStatusInstance != null )
    {
      Destroy( m_PlayerStatusInstance.gameObject );
      m_PlayerStatusInstance = null;
    }
    if( UseTitleTexture ){
      TitleTexture.mainTexture = null;
    }

    // These references are nulled so later code sees null. For example, OnOpenSubWindow and
    // OnCloseSubWindow then skip the piece window.
    m_ShopSaleIconPrefab = null;

    m_NumSelect = null;
    m_NumSelectWarningLabel = null;
    m_NumSelectWindowSprite = null;

    m_Select = null;
    m_BankWindow = null;
    m_PieceWindow = null;

    EndSubMenu( false, MenuFade.FadeDepth.Bottom );

    if (OnEndCallback != null)
    {
      OnEndCallback();
    }
    
    // アイテムメニュー再利用の為、反応判定を殺す
    if( MenuMode == DefMenuItemScript.Mode.ShopBuy  ||        // ショップ
        MenuMode == DefMenuItemScript.Mode.ShopSell ||        // プレゼント
        MenuMode == DefMenuItemScript.Mode.BankPut   ||      // 保管
        MenuMode == DefMenuItemScript.Mode.BankTake ||      // 保管解除
        IsSelectMode() ){                                // 選択画面
      // Shop, bank and selection modes deactivate the menu, so CheckBusy turns false. Normal, Tidy
      // and Trash leave it active.
      gameObject.SetActive( false );
    }
  }

  /// <summary>
  /// Combines the menu's parts atlas and both fonts with the caller's title, count, window sprite
  /// name and index into a SeparatorInfo.
  /// </summary>
  public MenuItemSeparator CreateSeparator( GameObject _obj, string _title, int _num, string _win_sprite_name, int _object_index )
  {
    MenuItemSeparator.SeparatorInfo info = new MenuItemSeparator.SeparatorInfo();
    info.m_atlas = m_ItemPartsAtlas;
    info.m_skip_font = m_SkipFont;
    info.m_rodin_font = m_RodinFont;
    info.name = _title;
    info.num = _num;
    info.win_sprite_name = _win_sprite_name;
    info.objct_index = _object_index;

    return MenuItemSeparator.CreateSeparator( _obj, info );
  }

  /// <summary>
  /// Builds an item icon from the status atlases and the player's status, with the inventory info
  /// read from the handle.
  /// </summary>
  public MainMenuItemIcon CreateIcon( GameObject _obj, GDSItemConfig.BaseInfo _info, int _stock_num, bool _over, INVENTORY_HANDLE _handle )
  {
    MainMenuItemIcon.IconInfo info = new MainMenuItemIcon.IconInfo();
    info.Reset();
    
    info.m_win_atlas = m_ItemStatusWinAtlas;
    info.m_parts_atlas = m_ItemStatusAtlas;
    info.m_item = _info;
    
    // Clicks on the icon reach this menu's OnItemIconButtonClick, which forwards them to the
    // active loop.
    info.m_reciever = gameObject;
    info.m_click_method = "OnItemIconButtonClick";
    
    info.m_rodin_font = m_IconNameRodinFont;
    
    info.m_type = MainMenuItemIcon.IconType.Item;
    info.m_is_icon_not_merge = true;
    info.m_stack_num = _stock_num;
    info.m_over = _over;
    
    info.m_chara_status = PlayDataManager.PlayerData.PlayerStatus;

    // When MenuUtil says the item's stock is not shown, the count is replaced with -1 whatever the
    // caller passed.
    if( MenuUtil.IsItemStockNumView( _info ) == false ){
      info.m_stack_num = -1;
    }

    info.m_origin = true;
    info.SetupInventoryInfo( _handle );
    
    return MainMenuItemIcon.CreateIcon( _obj, info );
  }

  /// <summary>
  /// Shows one of three category icons and sets the "itm_stack_type" text index: 0 for All, Consume
  /// and Material; 1 for Weapon and Armor; 2 for Important. Any other index leaves the icons and
  /// label unchanged.
  /// </summary>
  public void SetCategory( DefMenuItemScript.LoopIndex _state )
  {
    switch( _state )
    { 
      case DefMenuItemScript.LoopIndex.All:
        m_CategoryIcons[ 0 ].gameObject.SetActive( true );
        m_CategoryIcons[ 1 ].gameObject.SetActive( false );
        m_CategoryIcons[ 2 ].gameObject.SetActive( false );
        m_CategoryLabel.text = GameDataManager.SearchSystemTextString( "itm_stack_type" , 0);
        break;
      case DefMenuItemScript.LoopIndex.Consume:
      case DefMenuItemScript.LoopIndex.Material:
        m_CategoryIcons[ 0 ].gameObject.SetActive( true );
        m_CategoryIcons[ 1 ].gameObject.SetActive( false );
        m_CategoryIcons[ 2 ].gameObject.SetActive( false );
        m_CategoryLabel.text = GameDataManager.SearchSystemTextString( "itm_stack_type" , 0);
        break;
      case DefMenuItemScript.LoopIndex.Weapon:
      case DefMenuItemScript.LoopIndex.Armor:
        m_CategoryIcons[ 0 ].gameObject.SetActive( false );
        m_CategoryIcons[ 1 ].gameObject.SetActive( true );
        m_CategoryIcons[ 2 ].gameObject.SetActive( false );
        m_CategoryLabel.text = GameDataManager.SearchSystemTextString( "itm_stack_type" , 1);
        break;
      case DefMenuItemScript.LoopIndex.Important:
        m_CategoryIcons[ 0 ].gameObject.SetActive( false );
        m_CategoryIcons[ 1 ].gameObject.SetActive( false );
        m_CategoryIcons[ 2 ].gameObject.SetActive( true );
        m_CategoryLabel.text = GameDataManager.SearchSystemTextString( "itm_stack_type" , 2);
        break;
    }
  }

  /// <summary>
  /// Until the first SetMode it holds the enum's default value, and LeaveMode receives that value
  /// on the first call.
  /// </summary>
  private DefMenuItemScript.Mode m_mode;

  /// <summary>
  /// Leaving Tidy destroys the dragged icon, unlocks scrolling and resets the tidy mode to NONE,
  /// which raises the tidy leave and set events. OnLeaveMode is raised for every mode.
  /// </summary>
  public void LeaveMode( DefMenuItemScript.Mode _mode )
  { 
    if( _mode == DefMenuItemScript.Mode.Tidy ) { 
      if( TempTidyObject != null ) {
        // DestroyImmediate removes the icon at once rather than at end of frame, before the events
        // below run.
        DestroyImmediate( TempTidyObject.gameObject );
        TempTidyObject = null;
      }
      m_DragConveyor.SetScrollLock( false );
      SetTidyMode( DefMenuItemScript.TIDY_MODE.NONE );
    }
    StateController.CallEvent( "OnLeaveMode", new object[]{ _mode } );
  }

  /// <summary>
  /// Normal layout: both mode buttons visible with move and trash art, tab arrows shown and the
  /// sort label reset.
  /// </summary>
  public void SetDefaultModeButton()
  {
    m_TidyButton.gameObject.SetActive( true );
    m_TrashButton.gameObject.SetActive( true );
    
    m_TidyTextLabel.gameObject.SetActive( true );
    m_TidyTextLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_mode_tidy" );
    m_TrashTextLabel.gameObject.SetActive( true );
    m_TrashTextLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_trash" );
    
    m_TidyButtonSprite.spriteName = "btn_move";
    m_TrashButtonSprite.spriteName = "btn_trash";
    
    m_PrevTabButton.gameObject.SetActive( true );
    m_NextTabButton.gameObject.SetActive( true );
    
    m_SortButtonLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_sort" );
  }

  /// <summary>
  /// Always leaves the current mode first, so re-entering Tidy unlocks and then locks scrolling
  /// again. Modes missing from the switch keep the previous button layout.
  /// </summary>
  public void SetMode( DefMenuItemScript.Mode _mode, bool _immediate = false )
  { 
    // OnLeaveMode handlers still see the old MenuMode, because m_mode is only updated further
    // down.
    LeaveMode( m_mode );
    
    switch( _mode ) {
      case DefMenuItemScript.Mode.Normal:
        SetDefaultModeButton();
        break;

      case DefMenuItemScript.Mode.ShopBuy:
      case DefMenuItemScript.Mode.ShopSell:
        m_TidyButton.gameObject.SetActive( false );
        m_TrashButton.gameObject.SetActive( false );
        
        m_TidyTextLabel.gameObject.SetActive( false );
        m_TrashTextLabel.gameObject.SetActive( false );
        
        m_PrevTabButton.gameObject.SetActive( true );
        m_NextTabButton.gameObject.SetActive( true );
        
        m_SortButtonLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_sort" );
        break;

      // In Tidy the tidy button becomes a use button with item art. Trash mode swaps the two roles
      // the same way.
      case DefMenuItemScript.Mode.Tidy:
        m_TrashButton.gameObject.SetActive( true );
        m_TidyButton.gameObject.SetActive( true );
        
        m_TidyTextLabel.gameObject.SetActive( true );
        m_TidyTextLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_use" );
        m_TrashTextLabel.gameObject.SetActive( true );
        m_TrashTextLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_trash" );
        
        m_TidyButtonSprite.spriteName = "btn_item";
        m_TrashButtonSprite.spriteName = "btn_trash";
        
        m_PrevTabButton.gameObject.SetActive( true );
        m_NextTabButton.gameObject.SetActive( true );
        
        m_SortButtonLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_sort" );
        
        SetTidyMode( DefMenuItemScript.TIDY_MODE.NONE );
        m_DragConveyor.SetScrollLock( true );
        break;

      case DefMenuItemScript.Mode.Trash:
        m_TidyButton.gameObject.SetActive( true );
        m_TrashButton.gameObject.SetActive( true );
        
        m_TidyTextLabel.gameObject.SetActive( true );
        m_TidyTextLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_mode_tidy" );
        m_TrashTextLabel.gameObject.SetActive( true );
        m_TrashTextLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_use" );
        
        m_TidyButtonSprite.spriteName = "btn_move";
        m_TrashButtonSprite.spriteName = "btn_item";
        
        m_PrevTabButton.gameObject.SetActive( true );
        m_NextTabButton.gameObject.SetActive( true );
        
        m_SortButtonLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_sort" );
        break;

      case DefMenuItemScript.Mode.BankPut:
      case DefMenuItemScript.Mode.BankTake:
        m_TidyButton.gameObject.SetActive( false );
        m_TrashButton.gameObject.SetActive( false );
        
        m_PrevTabButton.gameObject.SetActive( true );
        m_NextTabButton.gameObject.SetActive( true );
        
        m_SortButtonLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_sort" );
        break;

      case DefMenuItemScript.Mode.QuestProductSelect:
      case DefMenuItemScript.Mode.RecipeComposite:
      case DefMenuItemScript.Mode.RecipeBaseSelect:
      case DefMenuItemScript.Mode.RecipeMaterialSelect:
      case DefMenuItemScript.Mode.RecipeMerge:
      case DefMenuItemScript.Mode.PresentSelect:
        m_TidyButton.gameObject.SetActive( false );
        m_TrashButton.gameObject.SetActive( false );
        
        m_PrevTabButton.gameObject.SetActive( true );
        m_NextTabButton.gameObject.SetActive( true );
        
        m_SortButtonLabel.text = GameDataManager.SearchSystemTextString( "itm_btn_sort" );
        break;
    }
    
    // BankTake uses "btn_extend2" and every other mode "btn_extend1". This step is skipped when no
    // background is assigned.
    if( ExtendButtonBackground != null ){
      if( _mode == DefMenuItemScript.Mode.BankTake ) {
        ExtendButtonBackground.spriteName = "btn_extend2";
        
      } else {
        ExtendButtonBackground.spriteName = "btn_extend1";
      }
    }
    // Stored before the title and events, so the title helpers, OnBannerFinished and OnSetMode
    // handlers read the new mode.
    m_mode = _mode;
    // The shop modes change no title here. Otherwise _immediate sets the title directly; without
    // it, the banner animation runs and its finish callback sets the title later.
    if( _mode != DefMenuItemScript.Mode.ShopBuy && _mode != DefMenuItemScript.Mode.ShopSell ) {
      if( _immediate ) {
        SetModeTitle( _mode );
      }
      else {
        RunBanner( _mode );
        RunTelop( _mode );
      }
    }
    StateController.CallEvent( "OnSetMode", new object[]{ _mode } );
  }

  /// <summary>
  /// Chooses which title sprite is visible and which background art both top sprites use, per mode.
  /// Modes not listed fall back to the trash title with "menu_top_bg3".
  /// </summary>
  public void SetModeTitle( DefMenuItemScript.Mode _mode )
  {
    switch( _mode ) {
      case DefMenuItemScript.Mode.Normal:
        m_TitleNormalSprite.gameObject.SetActive( true );
        m_TitleTrashSprite.gameObject.SetActive( false );
        m_TitleTidySprite.gameObject.SetActive( false );
        m_MenuTopBgR.spriteName = "menu_top_bg";
        m_MenuTopBgL.spriteName = "menu_top_bg";
        break;
      // Only ShopBuy touches m_TitleTexture, showing it with "menu_top_bg4" when UseTitleTexture
      // is set. Other modes leave the texture's active state as it was.
      case DefMenuItemScript.Mode.ShopBuy:
        if( m_UseTitleTexture ){
          m_TitleNormalSprite.gameObject.SetActive( false );
          m_TitleTexture.gameObject.SetActive( true );
          m_MenuTopBgR.spriteName = "menu_top_bg4";
          m_MenuTopBgL.spriteName = "menu_top_bg4";
        }else{
          m_TitleNormalSprite.gameObject.SetActive( true );
          m_TitleTexture.gameObject.SetActive( false );
          m_MenuTopBgR.spriteName = "menu_top_bg";
          m_MenuTopBgL.spriteName = "menu_top_bg";
        }
        m_TitleTrashSprite.gameObject.SetActive( false );
        m_TitleTidySprite.gameObject.SetActive( false );
        break;
      case DefMenuItemScript.Mode.ShopSell:
        m_TitleNormalSprite.gameObject.SetActive( true );
        m_TitleTrashSprite.gameObject.SetActive( false );
        m_TitleTidySprite.gameObject.SetActive( false );
        m_MenuTopBgR.spriteName = "menu_top_bg";
        m_MenuTopBgL.spriteName = "menu_top_bg";
        break;
      case DefMenuItemScript.Mode.Tidy:
        m_TitleNormalSprite.gameObject.SetActive( false );
        m_TitleTrashSprite.gameObject.SetActive( false );
        m_TitleTidySprite.gameObject.SetActive( true );
        m_MenuTopBgR.spriteName = "menu_top_bg2";
        m_MenuTopBgL.spriteName = "menu_top_bg2";
        break;
      case DefMenuItemScript.Mode.Trash:
        m_TitleNormalSprite.gameObject.SetActive( false );
        m_TitleTrashSprite.gameObject.SetActive( true );
        m_TitleTidySprite.gameObject.SetActive( false );
        m_MenuTopBgR.spriteName = "menu_top_bg3";
        m_MenuTopBgL.spriteName = "menu_top_bg3";
        break;
      case DefMenuItemScript.Mode.BankPut:
        m_TitleNormalSprite.gameObject.SetActive( true );
        m_TitleTrashSprite.gameObject.SetActive( false );
        m_TitleTidySprite.gameObject.SetActive( false );
        m_MenuTopBgR.spriteName = "menu_top_bg";
        m_MenuTopBgL.spriteName = "menu_top_bg";
        break;
      case DefMenuItemScript.Mode.BankTake:
        m_TitleNormalSprite.gameObject.SetActive( false );
        m_TitleTrashSprite.gameObject.SetActive( false );
        m_TitleTidySprite.gameObject.SetActive( true );
        m_MenuTopBgR.spriteName = "menu_top_bg4";
        m_MenuTopBgL.spriteName = "menu_top_bg4";
        break;

      case DefMenuItemScript.Mode.QuestProductSelect:
      case DefMenuItemScript.Mode.RecipeComposite:
      case DefMenuItemScript.Mode.RecipeBaseSelect:
      case DefMenuItemScript.Mode.RecipeMaterialSelect:
      case DefMenuItemScript.Mode.RecipeMerge:
      case DefMenuItemScript.Mode.PresentSelect:
        m_TitleNormalSprite.gameObject.SetActive( true );
        m_TitleTrashSprite.gameObject.SetActive( false );
        m_TitleTidySprite.gameObject.SetActive( false );
        m_MenuTopBgR.spriteName = "menu_top_bg";
        m_MenuTopBgL.spriteName = "menu_top_bg";
        break;

      default:
        m_TitleNormalSprite.gameObject.SetActive( false );
        m_TitleTrashSprite.gameObject.SetActive( true );
        m_TitleTidySprite.gameObject.SetActive( false );
        m_MenuTopBgR.spriteName = "menu_top_bg3";
        m_MenuTopBgL.spriteName = "menu_top_bg3";
        break;
    }
  }

  /// <summary>
  /// Both events fire even when the new mode equals the old one. The leave event carries the
  /// previous value.
  /// </summary>
  public void SetTidyMode( DefMenuItemScript.TIDY_MODE _mode )
  {
    StateController.CallEvent( "OnLeaveTidyMode", new object[]{ m_TidyMode } );
    m_TidyMode = _mode;
    StateController.CallEvent( "OnSetTidyMode", new object[]{ _mode } );
  }

  /// <summary>
  /// Splits the figure over two labels. For example, 12 of 50 shows "12" in Num1 and "/50" in Num0,
  /// and only the count turns red when over.
  /// </summary>
  public void SetNum( int _num, int _max, bool _over )
  { 
    m_CategoryNum0.text = "/" + _max.ToString();
    m_CategoryNum1.text = _num.ToString();

    if( _over ) {
      m_CategoryNum1.color = Color.red;
    }
    else {
      m_CategoryNum1.color = Color.white;
    }
  }

  /// <summary>
  /// Same split as SetNum, but the over colour from MenuUtil is applied to both labels. SetEquipNum
  /// does the same with the second pair.
  /// </summary>
  public void SetItemNum( int _num, int _max, bool _over )
  {
    m_StockNum0.text = "/" + _max.ToString();
    m_StockNum1.text = _num.ToString();
    
    if( _over ) {
      m_StockNum0.color = MenuUtil.FONT_OVER_COLOR;
      m_StockNum1.color = MenuUtil.FONT_OVER_COLOR;
    }
    else {
      m_StockNum0.color = MenuUtil.FONT_NORMAL_COLOR;
      m_StockNum1.color = MenuUtil.FONT_NORMAL_COLOR;
    }
  }

  public void SetEquipNum( int _num, int _max, bool _over )
  {
    m_StockNum2.text = "/" + _max.ToString();
    m_StockNum3.text = _num.ToString();

    if( _over ) {
      m_StockNum2.color = MenuUtil.FONT_OVER_COLOR;
      m_StockNum3.color = MenuUtil.FONT_OVER_COLOR;
    }
    else {
      m_StockNum2.color = MenuUtil.FONT_NORMAL_COLOR;
      m_StockNum3.color = MenuUtil.FONT_NORMAL_COLOR;
    }
  }

  /// <summary>
  /// Clears ItemOrderDirty, so a later unforced RebuildCall sends only the info refresh unless
  /// something sets the flag again.
  /// </summary>
  public void OnShowItemStatus()
  {
    ItemOrderDirty = false;
    OnOpenSubWindow();
  }

  /// <summary>
  /// Hides the top buttons and, in exchange shops, the piece window. OnCloseSubWindow restores
  /// both.
  /// </summary>
  public void OnOpenSubWindow()
  {
    m_TopButtonNode.gameObject.SetActive( false );
    
    if( IsExchangeShop() && PieceWindow != null ){ PieceWindow.gameObject.SetActive( false ); }
  }
  
  public void OnCloseSubWindow()
  {
    m_TopButtonNode.gameObject.SetActive( true );
    
    if( IsExchangeShop() && PieceWindow != null ){ PieceWindow.gameObject.SetActive( true ); }
  }
  
  /// <summary>
  /// The default _bForce of true means a plain call always sends OnRebuildItem(true). With false,
  /// the full rebuild happens only when ItemOrderDirty is set, otherwise OnRebuildItemInfo is sent.
  /// The flag is cleared either way.
  /// </summary>
  public void RebuildCall( bool _bForce = true )
  {
    if( ItemOrderDirty || _bForce ){
      StateController.CallEvent("OnRebuildItem", new object[] { true });
    }else{
      StateController.CallEvent("OnRebuildItemInfo");
    }
    ItemOrderDirty = false;
  }

  /// <summary>
  /// Fades the detail cancel button out over 0.1 s, restores the top buttons, and by default sends
  /// a forced rebuild.
  /// </summary>
  public void OnHideItemStatus( bool _rebuild = true )
  {
    SetDetailCancelButtonEnable( false, false );
    OnCloseSubWindow();
    
    if( _rebuild ) {
      RebuildCall();
    }
  }

  /// <summary>
  /// Hides or shows the status by setting every child panel's alpha to 0 or 1, not by deactivating
  /// objects. Nothing happens before CreatePlayerStatus.
  /// </summary>
  public void SetPlayerStatusVisibility( bool _bVisibility )
  {
    if( m_PlayerStatusInstance == null ) {
      return;
    }

    UIPanel[] list = m_PlayerStatusInstance.GetComponentsInChildren< UIPanel >();
    for( int i = 0; i < list.Length; ++i ) {
      list[ i ].alpha = _bVisibility ? 1.0f : 0.0f;
    }
  }

  /// <summary>
  /// Moves only the first UIPanel found under the status instance.
  /// </summary>
  public void SetPlayerStatusPosition( Vector3 _pos )
  {
    if( m_PlayerStatusInstance == null ) {
      return;
    }
    UIPanel panel = m_PlayerStatusInstance.GetComponentInChildren< UIPanel >();
    if( panel != null ) {
      panel.transform.localPosition = _pos;
    }
  }

  public void UpdateAction()
  {
    UpdateTrash();
  }

  /// <summary>
  /// Copies level, HP and MP for each party slot into the status display every frame. Null slots
  /// are skipped and keep their previous values.
  /// </summary>
  public void UpdateCharaStatus()
  {
    if( m_PlayerStatusInstance == null ) {
      return;
    }

    GDDPlayerData data = PlayDataManager.PlayerData;
    for( int i = 0; i < data.PartyNum; ++i )
    {
      GDDCharaStatus status = data.PartyStatus[i];
      if( status == null ) {
        continue;
      }

      m_PlayerStatusInstance.SetLV( i, status.GetCurJobLvWithLvSync( true ) );
      m_PlayerStatusInstance.SetHP( i, status.NowHp );
      m_PlayerStatusInstance.SetMaxHP( i, status.MaxHp );
      m_PlayerStatusInstance.SetMP( i, status.NowMp );
      m_PlayerStatusInstance.SetMaxMP( i, status.MaxMp );
    }
  }

 
  public void ReplaceCancelButton(bool _bFront)
  {
  }

  private void UpdateTrash()
  {
  }

  /// <summary>
  /// タッチ座標を計算
  /// </summary>
  /// <returns>計算された座標</returns>
  public Vector2 CalcTouchPos()
  {
    // Maps the first touch from screen pixels to the front UI's coordinates: first removes the
    // side margin, then scales by the root's adjust ratio, then shifts y down by the design
    // height.
    float adjustRation = NGUIUtilPos.GetAdjustRation( m_front_ui_root );
    
    Vector2 touchPos = InputTouch.GetTouchPos( 0 );
    
    // The margin is half the width beyond what the height needs at the design aspect. For a
    // 1280×720 screen and a 960×640 design, 720 × 960 / 640 = 1080, so x_diff = (1280 − 1080) / 2
    // = 100, and a touch at x = 200 becomes 100 before scaling.
    float x_diff = ( Screen.width - ( Screen.height * Common.UI.ScreenSize.x / Common.UI.ScreenSize.y ) ) * 0.5f;
    
    touchPos.x -= x_diff;
    
    touchPos.x = touchPos.x * adjustRation;
    touchPos.y = touchPos.y * adjustRation;
    
    // The shift happens after scaling, so it is in UI units. The bottom of the screen maps to
    // −ScreenSize.y.
    touchPos.y -= Common.UI.ScreenSize.y;
    
    return touchPos;
  }

  /// <summary>
  /// マウス座標を計算
  /// </summary>
  /// <returns>計算された座標</returns>
  public Vector2 CalcMousePos()
  {
    // Same conversion as CalcTouchPos, but from Input.mousePosition; the two must be changed
    // together.
    float adjustRation = NGUIUtilPos.GetAdjustRation( m_front_ui_root );
    
    Vector2 touchPos = Input.mousePosition;
    
    float x_diff = ( Screen.width - ( Screen.height * Common.UI.ScreenSize.x / Common.UI.ScreenSize.y ) ) * 0.5f;
    
    touchPos.x -= x_diff;
    
    touchPos.x = touchPos.x * adjustRation;
    touchPos.y = touchPos.y * adjustRation;

    touchPos.y -= Common.UI.ScreenSize.y;
    
    return touchPos;
  }

  /// <summary>
  /// Clears both bound timers, the still timer and the stored position. UpdateTempTidyObject calls
  /// it after each page change and after a long still period.
  /// </summary>
  public void ResetTempTidyKeepTime()
  {
    m_TempTidyUpKeepTime = 0.0f;
    m_TempTidyDownKeepTime = 0.0f;
    m_TempTidyKeepPositionTime = 0.0f;
    m_TempTidyKeepPosition = Vector2.zero;
  }

  /// <summary>
  /// Makes every banner widget on an active object transparent.
  /// </summary>
  public void ResetBanner()
  {
    UIWidget[] widget_list = m_BannerNull.GetComponentsInChildren< UIWidget >();
    foreach( UIWidget widget in widget_list ) { widget.alpha = 0.0f; }
  }

  /// <summary>
  /// Same sprite choices as SetModeTitle, except that ShopBuy ignores the title texture. Modes not
  /// listed, including the selection modes, get the trash-style default.
  /// </summary>
  private void SetupBanner( DefMenuItemScript.Mode _mode )
  {
    switch( _mode ) {
      case DefMenuItemScript.Mode.Normal:
        m_BannerTitleNormalSprite.gameObject.SetActive( true );
        m_BannerTitleTrashSprite.gameObject.SetActive( false );
        m_BannerTitleTidySprite.gameObject.SetActive( false );
        m_BannerMenuTopBgR.spriteName = "menu_top_bg";
        m_BannerMenuTopBgL.spriteName = "menu_top_bg";
        break;
      case DefMenuItemScript.Mode.ShopBuy:
      case DefMenuItemScript.Mode.ShopSell:
        m_BannerTitleNormalSprite.gameObject.SetActive( true );
        m_BannerTitleTrashSprite.gameObject.SetActive( false );
        m_BannerTitleTidySprite.gameObject.SetActive( false );
        m_BannerMenuTopBgR.spriteName = "menu_top_bg";
        m_BannerMenuTopBgL.spriteName = "menu_top_bg";
        break;
      case DefMenuItemScript.Mode.Tidy:
        m_BannerTitleNormalSprite.gameObject.SetActive( false );
        m_BannerTitleTrashSprite.gameObject.SetActive( false );
        m_BannerTitleTidySprite.gameObject.SetActive( true );
        m_BannerMenuTopBgR.spriteName = "menu_top_bg2";
        m_BannerMenuTopBgL.spriteName = "menu_top_bg2";
        break;
      case DefMenuItemScript.Mode.Trash:
        m_BannerTitleNormalSprite.gameObject.SetActive( false );
        m_BannerTitleTrashSprite.gameObject.SetActive( true );
        m_BannerTitleTidySprite.gameObject.SetActive( false );
        m_BannerMenuTopBgR.spriteName = "menu_top_bg3";
        m_BannerMenuTopBgL.spriteName = "menu_top_bg3";
        break;
      case DefMenuItemScript.Mode.BankPut:
        m_BannerTitleNormalSprite.gameObject.SetActive( true );
        m_BannerTitleTrashSprite.gameObject.SetActive( false );
        m_BannerTitleTidySprite.gameObject.SetActive( false );
        m_BannerMenuTopBgR.spriteName = "menu_top_bg";
        m_BannerMenuTopBgL.spriteName = "menu_top_bg";
        break;
      case DefMenuItemScript.Mode.BankTake:
        m_BannerTitleNormalSprite.gameObject.SetActive( false );
        m_BannerTitleTrashSprite.gameObject.SetActive( false );
        m_BannerTitleTidySprite.gameObject.SetActive( true );
        m_BannerMenuTopBgR.spriteName = "menu_top_bg4";
        m_BannerMenuTopBgL.spriteName = "menu_top_bg4";
        break;
      default:
        m_BannerTitleNormalSprite.gameObject.SetActive( false );
        m_BannerTitleTrashSprite.gameObject.SetActive( true );
        m_BannerTitleTidySprite.gameObject.SetActive( false );
        m_BannerMenuTopBgR.spriteName = "menu_top_bg3";
        m_BannerMenuTopBgL.spriteName = "menu_top_bg3";
        break;
    }
  }

  /// <summary>
  /// Shows the banner, applies the mode's sprites, and restarts its position and alpha tweens from
  /// the beginning.
  /// </summary>
  public void RunBanner( DefMenuItemScript.Mode _mode )
  {
    m_BannerNull.gameObject.SetActive( true );
    SetupBanner( _mode );

    // The alpha tween's finish hides the banner and applies SetModeTitle for MenuMode at that
    // moment. If the mode changes during the animation, the newer mode's title is shown.
    TweenPosition tp = m_BannerNull.GetComponent< TweenPosition >();
    TweenAlphaChild ta = m_BannerNull.GetComponent< TweenAlphaChild >();
    ta.onFinished = OnBannerFinished;
    tp.enabled = true;
    ta.enabled = true;
    tp.Reset();
    ta.Reset();
    tp.Play( true );
    ta.Play( true );
  }

  private void OnBannerFinished( UITweener tween )
  {
    m_BannerNull.gameObject.SetActive( false );
    SetModeTitle( MenuMode );
  }

  public void ResetTelop()
  {
    UIWidget[] widget_list = m_BannerNull.GetComponentsInChildren< UIWidget >();
    foreach( UIWidget widget in widget_list ) { widget.alpha = 0.0f; }
  }

  /// <summary>
  /// Always shows the telop label. The shop modes and any unlisted mode keep whatever text it
  /// already had.
  /// </summary>
  public void SetupTelop( DefMenuItemScript.Mode _mode )
  {
    m_TelopNormalLabel.gameObject.SetActive( true );
    switch( _mode ) {
      case DefMenuItemScript.Mode.Normal:
        m_TelopNormalLabel.text = GameDataManager.SearchSystemTextString( "itm_telop_item" );
        break;
      case DefMenuItemScript.Mode.ShopBuy:
      case DefMenuItemScript.Mode.ShopSell:
        break;
      case DefMenuItemScript.Mode.Tidy:
        m_TelopNormalLabel.text = GameDataManager.SearchSystemTextString( "itm_telop_tidy" );
        break;
      case DefMenuItemScript.Mode.Trash:
        m_TelopNormalLabel.text = GameDataManager.SearchSystemTextString( "itm_telop_trash" );
        break;
      case DefMenuItemScript.Mode.BankPut:
        m_TelopNormalLabel.text = GameDataManager.SearchSystemTextString( "bank_telop_put" );
        break;
      case DefMenuItemScript.Mode.BankTake:
        m_TelopNormalLabel.text = GameDataManager.SearchSystemTextString( "bank_telop_take" );
        break;
    }
  }

  /// <summary>
  /// Plays position and alpha tweens on the telop node and a scale tween on its child, each
  /// restarted from the beginning.
  /// </summary>
  public void RunTelop( DefMenuItemScript.Mode _mode )
  {
    m_TelopNode.gameObject.SetActive( true );
    SetupTelop( _mode );
    
    TweenPosition tp = m_TelopNode.GetComponent< TweenPosition >();
    TweenAlphaChild ta = m_TelopNode.GetComponent< TweenAlphaChild >();
    TweenScale ts = m_TelopNull.GetComponent< TweenScale >();
    tp.enabled = true;
    ta.enabled = true;
    ts.enabled = true;
    // Only the position tween's finish hides the node. The alpha and scale tweens get no finish
    // callback.
    tp.onFinished = OnTelopFinished;
    ResetTelop();
    tp.Reset();
    ta.Reset();
    ts.Reset();
    tp.Play( true );
    ta.Play( true );
    ts.Play( true );
  }

  private void OnTelopFinished( UITweener tween )
  {
    m_TelopNode.gameObject.SetActive( false );
  }

  /// <summary>
  /// True only in ShopBuy when the lineup's currency is an item whose id equals
  /// MenuUtil.MEMORY_PIECE_ITEM_ID.
  /// </summary>
  public bool IsPieceShop()
  {
    if( MenuMode != DefMenuItemScript.Mode.ShopBuy ) {
      return false;
    }

    // ユリーカ
    if(  m_ShopLineup.Currency != null &&
         m_ShopLineup.Currency.type  == (uint)GDSShopConfig.CURRENCY_TYPE.ITEM &&
         m_ShopLineup.Currency.param == MenuUtil.MEMORY_PIECE_ITEM_ID ) {
      return true;
    }

    return false;
  }

  /// <summary>
  /// True only in ShopBuy when the lineup's currency is an item with a nonzero id. Start,
  /// OnOpenSubWindow and OnCloseSubWindow branch on this, so m_ShopLineup must be filled before
  /// Start.
  /// </summary>
  public bool IsExchangeShop()
  {
    if( MenuMode != DefMenuItemScript.Mode.ShopBuy ) {
      return false;
    }

    // 交換通貨なら
    if(  m_ShopLineup.Currency != null && 
         m_ShopLineup.Currency.type  == (uint)GDSShopConfig.CURRENCY_TYPE.ITEM &&
         m_ShopLineup.Currency.param != 0 ) {
      return true;
    }

    return false;
  }

  /// <summary>
  /// Covers the same modes as IsRecipeMode except RecipeBaseSelect.
  /// </summary>
  public bool IsAppointMode()
  {
    if( MenuMode == DefMenuItemScript.Mode.RecipeMerge ||
        MenuMode == DefMenuItemScript.Mode.RecipeComposite ||
        MenuMode == DefMenuItemScript.Mode.RecipeMaterialSelect ||
        MenuMode == DefMenuItemScript.Mode.QuestProductSelect ) {
      return true;
    }

    return false;
  }

  public bool IsRecipeMode()
  {
    if( MenuMode == DefMenuItemScript.Mode.RecipeMaterialSelect ||
        MenuMode == DefMenuItemScript.Mode.RecipeBaseSelect ||
        MenuMode == DefMenuItemScript.Mode.RecipeMerge ||
        MenuMode == DefMenuItemScript.Mode.RecipeComposite ||
        MenuMode == DefMenuItemScript.Mode.QuestProductSelect ) {
      return true;
    }

    return false;
  }
  
  /// <summary>
  /// Six modes in total: the five recipe-type modes plus PresentSelect. EndItemMenu deactivates the
  /// menu for all of them.
  /// </summary>
  public bool IsSelectMode()
  {
    return ( IsRecipeMode() || IsPresentMode() );
  }

  public bool IsPresentMode()
  {
    return ( MenuMode == DefMenuItemScript.Mode.PresentSelect );
  }

  /// <summary>
  /// False only for ShopBuy and BankTake.
  /// </summary>
  public bool IsTabOverAnimationMode()
  {
    if( MenuMode == DefMenuItemScript.Mode.ShopBuy ||
        MenuMode == DefMenuItemScript.Mode.BankTake ) {
      return false;
    }
    
    return true;
  }

  /// <summary>
  /// Clones the prefab once and reuses the clone on later calls. Every call reparents it, sets
  /// camera depth 7 and refreshes the party count, stats and display.
  /// </summary>
  public void CreatePlayerStatus()
  {
    if( m_PlayerStatusInstance == null ) {
      m_PlayerStatusInstance = Instantiate( m_PlayerStatus ) as MenuPlayerStatus;
    }
    
    m_PlayerStatusInstance.transform.parent = transform.parent;
    m_PlayerStatusInstance.CameraDepth = 7.0f;

    // Bar speed is set on at most three slots; slots without a status menu are skipped.
    for( int i = 0; i < 3; ++i ) {
      MenuBattlePlayerStatus menu = m_PlayerStatusInstance.GetPlayerStatusMenu( i );
      if( menu == null ) {
        continue;
      }
      menu.GetBarHP().Speed = 1.0f;
      menu.GetBarMP().Speed = 1.0f;
    }
    m_PlayerStatusInstance.SetupPlayerNum( (uint)PlayDataManager.PlayerData.PartyNum );

    // Auto-update is chosen from the mode at call time and only for Normal, Tidy and Trash, so
    // call this after SetMode.
    m_PlayerStatusInstance.EnableAutoUpdate = (
      m_mode == DefMenuItemScript.Mode.Normal ||
      m_mode == DefMenuItemScript.Mode.Tidy ||
      m_mode == DefMenuItemScript.Mode.Trash
    ) ? true : false;

    UpdateCharaStatus();

    m_PlayerStatusInstance.UpdateMenu();
  }

  /// <summary>
  /// Stores the request and enters the matching mode immediately, without banner or telop. Unknown
  /// select modes fall back to RecipeBaseSelect.
  /// </summary>
  public void SetupSelect( MenuItemScript.SELECT_MODE_PARAM _param )
  {
    SelectModeParam = _param;
    switch( SelectModeParam.SelectMode ) {
    case DefMenuItemScript.SELECT_MODE.RECIPE_MATERIAL_SELECT:
      SetMode( DefMenuItemScript.Mode.RecipeMaterialSelect, true );
      break;
    case DefMenuItemScript.SELECT_MODE.RECIPE_COMPOSITE:
      SetMode( DefMenuItemScript.Mode.RecipeComposite, true );
      break;
    case DefMenuItemScript.SELECT_MODE.RECIPE_MERGE:
      SetMode( DefMenuItemScript.Mode.RecipeMerge, true );
      break;
    case DefMenuItemScript.SELECT_MODE.RECIPE_BASE_SELECT:
      SetMode( DefMenuItemScript.Mode.RecipeBaseSelect, true );
      break;
    case DefMenuItemScript.SELECT_MODE.PRESENT:
      SetMode( DefMenuItemScript.Mode.PresentSelect, true );
      break;
    case DefMenuItemScript.SELECT_MODE.QUEST_PRODUCT:
      SetMode( DefMenuItemScript.Mode.QuestProductSelect, true );
      break;
    default:
      SetMode( DefMenuItemScript.Mode.RecipeBaseSelect, true );
      break;
    }
    // SetMode has already raised OnSetMode, so its handlers see the previous SelectModeInfo, not
    // the values filled in below.
    SelectModeInfo.Reset();
    
    // Three sources for the base item. Material select looks up BaseItemId in the item config; an
    // unknown id leaves the category and type at NONE from Reset. Quest product uses
    // GDSItemConfig's id-based helpers. Every other mode reads the inventory handle.
    if( SelectModeParam.SelectMode == DefMenuItemScript.SELECT_MODE.RECIPE_MATERIAL_SELECT ) {
      SelectModeInfo.ItemId = _param.BaseItemId;
      GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(
        SelectModeInfo.ItemId );
      if( item_info != null ) {
        SelectModeInfo.BaseSelectItemCategory = (GDSItemConfig.CATEGORY)item_info.item_ctgy;
        SelectModeInfo.BaseSelectItemType = (GDSItemConfig.TYPE)item_info.item_type;
      }
    } else if( SelectModeParam.SelectMode == DefMenuItemScript.SELECT_MODE.QUEST_PRODUCT ) {
      SelectModeInfo.ItemId = SelectModeParam.BaseItemId;
      SelectModeInfo.BaseSelectItemCategory = GDSItemConfig.GetCategory( SelectModeParam.BaseItemId );
      SelectModeInfo.BaseSelectItemType = GDSItemConfig.GetType( SelectModeParam.BaseItemId );
    } else {
      SelectModeInfo.ItemId = MenuUtil.GetItemId(
        SelectModeParam.BaseItemHandle );
      SelectModeInfo.BaseSelectItemCategory = MenuUtil.GetItemCategory(
        SelectModeParam.BaseItemHandle );
      SelectModeInfo.BaseSelectItemType = MenuUtil.GetItemType(
        SelectModeParam.BaseItemHandle );
    }
    
    // The item level is taken from the handle's equip data whatever the select mode. Without equip
    // data it stays 0 from Reset.
    GDDInventoryStatus.EquipData equip = PlayDataManager.InventoryStatus.GetEquipData(
      SelectModeParam.BaseItemHandle );
    if( equip != null ) {
      SelectModeInfo.ItemLv = equip.item_lv;
    }
    
    SelectModeResult.Reset();
    
    // Overrides the title set by SetMode with the selection title at a fixed position and size.
    // SetModeTitle only toggles visibility for these modes, so the override is kept.
    TitleNormalSprite.spriteName = "title_f_select";
    TitleNormalSprite.transform.localPosition = new Vector3( 198.0f,
      -43.0f, TitleNormalSprite.transform.localPosition.z );
    TitleNormalSprite.transform.localScale = new Vector3( 246.0f,
      49.0f, 1.0f );
    
    AutoDestroy = false;
  }
  
  /// <summary>
  /// Request passed to SetupSelect. Its Reset below sets the base-select mode, a handle built from
  /// 0, empty strings and a fresh reject list.
  /// </summary>
  public struct SELECT_MODE_PARAM
  {
    public DefMenuItemScript.SELECT_MODE SelectMode;
    public uint BaseItemId;
    public INVENTORY_HANDLE BaseItemHandle;
    public string Delivery;
    public string PlayerID;
    public List< INVENTORY_HANDLE > RejectItemHandleList;
    
    public void Reset()
    {
      SelectMode = DefMenuItemScript.SELECT_MODE.RECIPE_BASE_SELECT;
      BaseItemHandle = new INVENTORY_HANDLE( 0 );
      Delivery = string.Empty;
      PlayerID = string.Empty;
      RejectItemHandleList = new List< INVENTORY_HANDLE >();
    }
  }
  
  // 選択後の情報
  public struct SELECT_MODE_RESULT
  {
    public INVENTORY_HANDLE SelectItemHandle;
    public int SelectItemNum;
    
    public void Reset()
    {
      SelectItemHandle = new INVENTORY_HANDLE( 0 );
      SelectItemNum = 0;
    }
    
    /// <summary>
    /// A selection counts as cancelled while its handle reports IsNull.
    /// </summary>
    public bool IsCancel()
    {
      return ( SelectItemHandle.IsNull ? true : false );
    }
  } 
  
  /// <summary>
  /// Filled by SetupSelect from SELECT_MODE_PARAM. Start reads BaseSelectItemCategory to lock tabs
  /// and choose the first one.
  /// </summary>
  public struct SELECT_MODE_INFO
  {
    public uint ItemId;
    public GDSItemConfig.CATEGORY BaseSelectItemCategory;
    public GDSItemConfig.TYPE BaseSelectItemType;
    public byte ItemLv;
    
    public void Reset()
    {
      ItemId = 0;
      BaseSelectItemCategory = GDSItemConfig.CATEGORY.NONE;
      BaseSelectItemType = GDSItemConfig.TYPE.NONE;
      ItemLv = 0;
    }
  }

  // 詳細キャンセルボタン有効のON/OFF
  public void SetDetailCancelButtonEnable( bool _enable, bool _quick = false )
  {
    // The button object is always activated first, even when fading out. Quick fades take 0 s,
    // otherwise 0.1 s.
    m_DetailCancelButton.gameObject.SetActive( true );
    MenuUtil.ButtonFade( m_DetailCancelButton, _enable, _quick ? 0.0f : 0.1f );
  }
  public bool IsDetailCancelFade()
  {
    return MenuUtil.IsButtonFade( m_DetailCancelButton );
  }

  // アイテムアイコンスロットイベント送信可能かどうか
  private bool IsEnableButtonEvent()
  {
    // Events are dropped only while a unit tidy drag is active; in every other state they pass.
    if( m_mode == DefMenuItemScript.Mode.Tidy && TidyMode == DefMenuItemScript.TIDY_MODE.UNIT ) {
      return false;
    }
    
    if( m_DragConveyor.m_PressedObjectIndex == -1 ||
        m_DragConveyor.m_DragObjectIndex == -1 ) {
      return true;  // ドラッグ中ではないのでOK
    }
    
    return true;
  }
  
  // ボタンイベントをステートに送る
  //     MethodName. イベントを受け取るステート内のメソッド名
  //     _param.     第1引数に送信元のGameObject
  private void CallButtonEvent( string _method, params object[] _param )
  {
    // Callers pass an explicit object[], which C# uses as the params array itself rather than
    // wrapping it. The loop therefore receives the sender as its first argument.
    if( IsEnableButtonEvent() ) {
      m_controller.CallEvent( _method, _param );      
    }
  }

  /// <summary>
  /// Locks all tabs and the six header buttons when _enable is false and unlocks them when true.
  /// </summary>
  public void SetTopButtonCollider( bool _enable )
  {
    for( int i = 0; i < m_TabSet.m_Tabs.Length; ++i ) {
      m_TabSet.m_Tabs[ i ].m_Button.SetButtonLock( _enable == false );
    }
    m_TidyButton.SetButtonLock( _enable == false );
    m_TrashButton.SetButtonLock( _enable == false );
    m_PrevTabButton.SetButtonLock( _enable == false );
    m_NextTabButton.SetButtonLock( _enable == false );
    m_SortButton.SetButtonLock( _enable == false );
    m_CanselButton.SetButtonLock( _enable == false );
  }

  /// <summary>
  /// Maps an item config category to a tab type. The five recipe categories collapse to RECIPE, and
  /// important and quest items both map to IMPORTANT. Any other category gives NONE.
  /// </summary>
  public static DefMenuItemScript.ITEM_INVAGG_TYPE GetItemInvAggType( GDSItemConfig.CATEGORY _item_ctgy )
  {
    switch( _item_ctgy ) {
    case GDSItemConfig.CATEGORY.CONSUME:
      return DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER;
    case GDSItemConfig.CATEGORY.MATERIAL:
      return DefMenuItemScript.ITEM_INVAGG_TYPE.MATERIAL;
    case GDSItemConfig.CATEGORY.WEAPON:
      return DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON;
    case GDSItemConfig.CATEGORY.ARMOR:
      return DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR;
    case GDSItemConfig.CATEGORY.RECIPE_RECOVER:
    case GDSItemConfig.CATEGORY.RECIPE_MATERIAL:
    case GDSItemConfig.CATEGORY.RECIPE_WEAPON:
    case GDSItemConfig.CATEGORY.RECIPE_ARMOR:
    case GDSItemConfig.CATEGORY.RECIPE_IMPORTANT:
      return DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE;
    case GDSItemConfig.CATEGORY.IMPORTANT:
    case GDSItemConfig.CATEGORY.QUEST:
      return DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT;
    }
    return DefMenuItemScript.ITEM_INVAGG_TYPE.NONE;
  }

  /// <summary>
  /// Locks the detail cancel button's actions before starting the status panel's Show coroutine.
  /// SetDetailCancelButtonActionLock releases the lock.
  /// </summary>
  public void RunItemStatusShow()
  {
    m_DetailCancelButton.IsActionLock = true;
    StartCoroutine( ItemStatus.Show( null ) );
  }

  public void SetDetailCancelButtonActionLock( bool _lock )
  {
    m_DetailCancelButton.IsActionLock = _lock;
  }

  /// <summary>
  /// Converts a tab type into aggregate flags. The OVER and BANK modifier bits are stripped, the
  /// base type is mapped, and then the modifiers are added back as the aggregate's own OVER and
  /// BANK bits. For example, ARMOR with BANK set becomes aggregate ARMOR | BANK.
  /// </summary>
  public static GDDInventoryAggregate.INVAGG_TYPE SearchInvAggType( DefMenuItemScript.ITEM_INVAGG_TYPE _item_invagg_type )
  {
    GDDInventoryAggregate.INVAGG_TYPE invagg_type = GDDInventoryAggregate.INVAGG_TYPE.NONE;

    // Without stripping the modifiers first, a type carrying OVER or BANK would match no case and
    // map to NONE.
    DefMenuItemScript.ITEM_INVAGG_TYPE type = _item_invagg_type & ~(DefMenuItemScript.ITEM_INVAGG_TYPE.OVER | DefMenuItemScript.ITEM_INVAGG_TYPE.BANK);
    switch( type ){
      case DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER:    invagg_type = GDDInventoryAggregate.INVAGG_TYPE.RECOVER;    break;  // "cons"
      case DefMenuItemScript.ITEM_INVAGG_TYPE.MATERIAL:   invagg_type = GDDInventoryAggregate.INVAGG_TYPE.MATERIAL;   break;  // "mat"
      case DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON:     invagg_type = GDDInventoryAggregate.INVAGG_TYPE.WEAPON;     break;  // "weapon"
      case DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR:      invagg_type = GDDInventoryAggregate.INVAGG_TYPE.ARMOR;      break;  // "armor"
      case DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT:
      case DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST:      invagg_type = GDDInventoryAggregate.INVAGG_TYPE.IMPORTANT;  break;  // "important" or "quest"
      case DefMenuItemScript.ITEM_INVAGG_TYPE.OTHER:   invagg_type = GDDInventoryAggregate.INVAGG_TYPE.ARMOR;      break;
      case DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT:       invagg_type = GDDInventoryAggregate.INVAGG_TYPE.WEAPON | GDDInventoryAggregate.INVAGG_TYPE.ARMOR; break;
      case DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY:  invagg_type = GDDInventoryAggregate.INVAGG_TYPE.WEAPON | GDDInventoryAggregate.INVAGG_TYPE.ARMOR; break;
      case DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE:     invagg_type = GDDInventoryAggregate.INVAGG_TYPE.RECIPE;     break;  // "recipe"
      case DefMenuItemScript.ITEM_INVAGG_TYPE.LEGEND:     invagg_type = GDDInventoryAggregate.INVAGG_TYPE.RECOVER | GDDInventoryAggregate.INVAGG_TYPE.IMPORTANT; break;
      case DefMenuItemScript.ITEM_INVAGG_TYPE.SHOP_IMPORTANT: invagg_type = GDDInventoryAggregate.INVAGG_TYPE.IMPORTANT | GDDInventoryAggregate.INVAGG_TYPE.RECIPE; break;
    }

    // Modifier bits are added even when the base type matched nothing, so an unknown type with
    // BANK returns NONE | BANK.
    if( ( _item_invagg_type & DefMenuItemScript.ITEM_INVAGG_TYPE.OVER ) != 0) invagg_type |= GDDInventoryAggregate.INVAGG_TYPE.OVER;
    if( ( _item_invagg_type & DefMenuItemScript.ITEM_INVAGG_TYPE.BANK ) != 0) invagg_type |= GDDInventoryAggregate.INVAGG_TYPE.BANK;

    return invagg_type;
  }

  #region クエストアイテム一時追加、削除
  /// <summary>
  /// Replaces the tracked list with QuestUtil's current quest items and adds each count to the
  /// inventory. A second item id is added in the quantity GetNowQuestPriBall returns, when that
  /// quantity is above zero.
  /// </summary>
  private void AddQuestItemTemporarily()
  {
    m_add_quest_item_list = QuestUtil.CreateQuestItemList();
    foreach( uint id in m_add_quest_item_list.Keys ) {
      PlayDataManager.InventoryStatus.AddItem( id, m_add_quest_item_list[ id ], ADD_ITEM_ATTR_BIT.NONE );
    }
    // This amount is not stored in m_add_quest_item_list; RemoveQuestItem asks QuestUtil for it
    // again.
    uint ball = QuestUtil.GetNowQuestPriBall();
    if( ball > 0 ){
      PlayDataManager.InventoryStatus.AddItem( 70100171, ball, ADD_ITEM_ATTR_BIT.NONE );
    }
  }

  /// <summary>
  /// Deletes what AddQuestItemTemporarily added, then clears the dictionary, so a second call
  /// removes nothing more from it.
  /// </summary>
  private void RemoveQuestItem()
  {
    foreach( uint id in m_add_quest_item_list.Keys ) {
      PlayDataManager.InventoryStatus.DeleteItem( id, m_add_quest_item_list[ id ] );
    }
    uint ball = QuestUtil.GetNowQuestPriBall();
    if( ball > 0 ){
      PlayDataManager.InventoryStatus.DeleteItem( 70100171, ball );
    }
    m_add_quest_item_list.Clear();
  }
  #endregion クエストアイテム一時追加、削除

  #region 生成物クエストアイテム削除、戻し
  /// <summary>
  /// Replaces the tracked list with QuestUtil's hidden-item list and deletes each count from the
  /// inventory until AddProductQuestItem returns them.
  /// </summary>
  private void DeleteQuestItemTemporarily()
  {
    m_hide_quest_item_list = QuestUtil.CreateHideItemList();
    foreach( uint id in m_hide_quest_item_list.Keys ) {
      PlayDataManager.InventoryStatus.DeleteItem( id, m_hide_quest_item_list[ id ] );
    }
  }

  /// <summary>
  /// Adds back the counts DeleteQuestItemTemporarily removed, then clears the list so they are not
  /// added twice.
  /// </summary>
  private void AddProductQuestItem()
  {
    foreach( uint id in m_hide_quest_item_list.Keys ) {
      PlayDataManager.InventoryStatus.AddItem( id, m_hide_quest_item_list[ id ], ADD_ITEM_ATTR_BIT.NONE );
    }
    m_hide_quest_item_list.Clear();
  }
  #endregion 生成物クエストアイテム削除、戻し

  /// <summary>
  /// True while the fade panel is active or either popup is showing. The checks use the fields, so
  /// an uncreated popup counts as not shown.
  /// </summary>
  public bool IsConveyorEventSleep()
  {
    if( FadePanel.gameObject.activeSelf ) {
      return true;
    }
    if( m_TouchWaitWindow != null && m_TouchWaitWindow.IsShow ) {
      return true;
    }
    if( m_YesNoWindow != null && m_YesNoWindow.IsShow ) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// ソートウィンドウタイトル
  /// </summary>
  public UILabelGradation SortWindowTitleLabel
  {
    get { return m_SortWindowTitleLabel; }
  }

  /// <summary>
  /// ソートタイプラベル
  /// </summary>
  public UILabelGradation[] SortTypeLabelSet
  {
    get { return m_SortTypeLabelSet; }
  }

  /// <summary>
  ///　ソートボタン宣言
  /// </summary>
  public MenuCommonButton SortButton
  {
    get { return m_SortButton; }
  }

  /// <summary>
  /// 数タブ宣言
  /// </summary>
  public UILabel[] NumTablLabel
  {
    get{ return m_NumTabLabelSet; }
  }

  /// <summary>
  /// 鞄拡張
  /// </summary>
  public GameObject BagExtendNode
  {
    get { return m_BagExtendNode; }
  }
  public GameObject BagExtend
  {
    get { return m_BagExtend; }
  }
  public MenuCommonButton[] BagExtendTypeButtonSet
  {
    get { return m_BagExtendTypeButtonSet; }
  }

  /// <summary>
  /// Disables UI control, and the callback re-enables it once the status panel has finished hiding.
  /// Player status, the window line and the top buttons are handled, and a forced rebuild is sent,
  /// before the hide is awaited.
  /// </summary>
  public IEnumerator HideHeal()
  {
    GameManager.DisableUIControl();
    System.Action dlg = ()=>{
      GameManager.EnableUIControl();
    };
    SetPlayerStatusVisibility( false );
    m_WinLine.alpha = 0;
    OnHideItemStatus( true );
    yield return StartCoroutine( m_ItemStatus.Hide( dlg ) );
  }

  /// <summary>
  /// アイテム演出用のデータ
  /// </summary>
  public class EffectItemData
  {
    /// <summary>
    /// Pairs an inventory aggregate entry with an integer priority.
    /// </summary>
    public GDDInventoryAggregate.Data data;
    public int priority;
  }
}
