/*
 * Drives a lottery menu that can be hosted in a town, the main menu or a dungeon; the SetupParam
 * given to Build chooses which. Update first steps the Coroutiner and then dispatches on m_state.
 * The one-shot states Build, In and Out each start a coroutine and park in None until that
 * coroutine calls ChangeState. The screen states Top, Lot_Coupon, Lot_Ticket, Lot_Coin, View_Prize
 * and Lotting run a setup block once per entry, gated by m_is_first_update. UI parts are found by
 * object name in m_go_dictionary and shown or hidden per screen by ActivateObjects. A draw runs
 * from OnButtonClick to BeforeLot, which calls the server, updates local items and coins, saves,
 * publishes the result and enters Lotting until outside code sets IsLottingEnd.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// All UI lookups, mode checks and screen transitions below go through the instance fields, so one
/// component drives one lottery session from Build to the end of LotOut.
/// </summary>
public class TownLot : MonoBehaviour
{
	/// <summary>
	/// Used whenever SetupParam.currency_item_id is 0, both for the count shown on the ticket
	/// screen and for the item deducted after a ticket draw.
	/// </summary>
	private const uint TICKET_ID = 61000011;	// チケット（ボス用/デフォルト）で使用.
	private const uint COUPON_ID = 61000021;	// クーポンで使用.
	private const int NEEDS_TICKET_NUM = 1;		// チケットの必要数.
	private const int NEEDS_COUPON_NUM = 10;	// クーポンの必要数.
	/// <summary>
	/// Price of a single fairy coin draw outside dungeons; in dungeons the price comes from
	/// OutSideParam.dug_lot_fairy_coin_num instead.
	/// </summary>
	private const int NEEDS_FAIRY_COIN_NUM = 30;
	private const int NEEDS_10_FAIRY_COIN_NUM = 300;		//フェアリーコインの必要数(10回).
	private const uint TOWN_ID = 1010100;		// 街ID

	// ボタン名.
	private const string BUTTON_BUY_COIN = "ButtonBuyCoin";
	private const string BUTTON_CANCEL_00 = "ButtonCancel00";
	private const string BUTTON_CANCEL_01 = "ButtonReturn";
	private const string BUTTON_CANCEL_02 = "ButtonCancel02";
	private const string BUTTON_LOT_00 = "ButtonLot00";
	private const string BUTTON_LOT_10 = "ButtonLot10";
	private const string BUTTON_LOT_11 = "ButtonLot11";
	private const string BUTTON_SELECT_00 = "ButtonSelect00";
	private const string BUTTON_SELECT_01 = "ButtonSelect01";
	private const string BUTTON_SELECT_02 = "ButtonSelect02";
	private const string BUTTON_VIEW_PRIZE = "ButtonViewPrize";
	private const string EVENT_BANNER = "EventBanner";

	// 警告オブジェクト.
	private const string WINDOW_ERROR_00 = "WindowError00";	// レアケース.
	private const string WINDOW_ERROR_01 = "WindowError01";	// あんまりありえないケース.

	// ウィンドウ名.
	private const string WINDOW_LOT_00 = "WindowLot00";
	private const string WINDOW_LOT_01 = "WindowLot01";
	private const string WINDOW_LOT_02 = "WindowLot02";
	private const string FADE_PANEL = "FadePanel";

	// パーツ名.
	private const string PARTS_PANEL = "PartsPanel";
	private const string PRIZE_CAUTION = "font_caution";

	// 背景スプライト名.
	private const string BACK_GROUND = "Background";

	// EXIT ボタンパーツのオブジェクト名.
	private const string BUTTON_EXIT = "ButtonExit";

	//プロパティ
	private TownLotProperty main;
	
	// メニューバック.
	private MenuBug m_Bag = null;

	// アイテムリスト.
	private MenuItemList m_item_list = null;

	/// <summary>
	/// Every coroutine of this screen is started here and stepped by the MoveNext call in Update,
	/// so their progress is tied to this component's Update.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();
	/// <summary>
	/// Replaced by the caller's object in Build; every mode check, the dungeon id and the optional
	/// currency item are read from it afterwards.
	/// </summary>
	private TownLot.SetupParam m_setup_param = new TownLot.SetupParam();
	/// <summary>
	/// Only Update_* methods act on this value; None means no per-frame work, which is where the
	/// one-shot states wait while their coroutine runs.
	/// </summary>
	private State m_state = State.None;
	/// <summary>
	/// Lets each screen's setup block hide the objects of the screen it came from before showing
	/// its own.
	/// </summary>
	private State m_prev_state = State.None;
	/// <summary>
	/// Only compared and reset in the shown code: when it names a coroutine that no longer exists,
	/// the coin screen reruns its setup block.
	/// </summary>
	private int m_fairy_shop_handle	= 0;	//フェアリーショップループ用ハンドル
	
	// オブジェクト格納用辞書.
	private Dictionary<string, GameObject> m_go_dictionary = new Dictionary<string, GameObject>();
	
	public enum RunMode
	{
		Town = 0,
		MainMenu,
		Dungeon,
	}
	
	/// <summary>
	/// Set true by Build and cleared only at the end of LotOut's normal exit path.
	/// </summary>
	private bool m_is_running = false;
	/// <summary>
	/// Written from outside through IsLottingEnd; Update_Lotting polls it and clears it as soon as
	/// it reads true.
	/// </summary>
	private bool m_is_lotting_end = false;
	/// <summary>
	/// Set by every ChangeState; each screen's setup block clears it, so the block runs exactly
	/// once per entry into that state.
	/// </summary>
	private bool m_is_first_update = false;
	private RunMode m_run_mode = RunMode.Town;
	
	private Vector3 PRIZE_CAUTION_POS = new Vector3( 24, -60, -2 );
	/// <summary>
	/// Filled from the last item handled by BeforeLot; for a ten-pick this is the final entry of
	/// the response list.
	/// </summary>
	private uint	m_LotItemId = 0;
	private uint	m_LotItemNum = 0;
	private Prize.TBOX_TYPE	m_LotTBoxType = Prize.TBOX_TYPE.RED;
	
	/// <summary>
	/// Parallel arrays built by BeforeLot from the same loop, so index i of the id array matches
	/// index i of the count array.
	/// </summary>
	public uint[] LotItemIdArray = null;
	public uint[] LotItemNumArray = null;
	
	/// <summary>
	/// Handed to Build by the host screen, which supplies the mode, the dungeon id and optional
	/// objects to link or hide.
	/// </summary>
	public class SetupParam
	{
		public GDSTownConfig.Spot spot;
		public GameObject menuTown;
		public TownBanner banner;
		public RunMode mode = RunMode.Town;
		/// <summary>
		/// Zero selects TICKET_ID for the ticket screen's count, the ticket button check and the
		/// deduction; a non-zero id also gets its own icon, loaded in LoadGameData.
		/// </summary>
		public uint currency_item_id = 0;
		public uint dungeon_id = 0;
		/// <summary>
		/// Deactivated while the lottery scene plays and reactivated when IsLottingEnd is seen;
		/// null is allowed and skipped.
		/// </summary>
		public GameObject lotting_hide_root = null;
	}
	
	/// <summary>
	/// Texture requests created in LoadGameData and released in OnDestroy; m_currency_item_ctx
	/// stays null unless a currency item id was given.
	/// </summary>
	private	TexUICtx	m_ticket_ctx = null;
	private	TexUICtx	m_sub_ticket_ctx = null;
	private TexUICtx	m_currency_item_ctx = null;
	
	public uint LotItemId {
		get {
			return m_LotItemId;
		}
		set {
			m_LotItemId = value;
		}
	}

	public uint LotItemNum {
		get {
			return m_LotItemNum;
		}
		set {
			m_LotItemNum = value;
		}
	}
	
	public Prize.TBOX_TYPE LotTBoxType {
		get	{
			return	m_LotTBoxType;
		}
		set	{
			m_LotTBoxType = value;
		}
	}

	public RunMode MenuRunMode {
		get	{
			return	m_run_mode;
		}
		set	{
			m_run_mode = value;
		}
	}

	public bool IsRunning {
		get {
			return m_is_running;
		}
	}

	/// <summary>
	/// The only route back from Lotting: setting this true makes the next Update_Lotting fade in
	/// and return to Top.
	/// </summary>
	public bool IsLottingEnd {
		get {
			return m_is_lotting_end;
		}
		set {
			m_is_lotting_end = value;
		}
	}
	
	/// <summary>
	/// Reads through main, so it needs SetProperty to have run first.
	/// </summary>
	public GameObject LottingPrefab {
		get {
			return main.LottingPrefab;
		}
	}

	/// <summary>
	/// None does nothing each frame; Build, In and Out each start their coroutine once and then
	/// switch to None.
	/// </summary>
	private enum State
	{
		None = -1,        
		Build,            
		In,               
		Out,              
		Top,              
		Lot_Coupon,       
		Lot_Ticket,       
		Lot_Coin,         
		Lotting,          
		View_Prize,       
	}
	
	/*
	 * プロパティ登録用メソッド
	 */
	private void SetProperty( TownLotProperty _prop ) {
		// main is dereferenced in OnAwake and almost everywhere else, so this has to be called
		// before any of them run.
		main = _prop;
	}
	
	/*
	 * Awake.
	 */
	void OnAwake()
	{
		// May stay null when no MenuBug exists; every use checks it, and the bag is only driven in
		// Town mode.
		m_Bag = FindObjectOfType( typeof( MenuBug ) ) as MenuBug;
		
		// The parts start invisible; LotIn keeps them at zero and TopBegin fades them in.
		main.PartsPanel.alpha = 0.0f;
		
		// ViewPrize waits until this resource reports loaded, and OnDestroy removes it again.
		MenuResourceManager.LoadResource( "ItemList" );
	}
	
	/*
	 * 開始時コールバック.
	 */
	void Start()
	{
		// StartBgm only switches tracks when the current BGM differs, and records whether it
		// pushed one so LotOut can pop it.
		m_coroutiner.Start( StartBgm() );
	}
	
	void OnDestroy()
	{
		// Each texture context is released once and nulled, so a second destroy pass does nothing.
		if ( m_ticket_ctx != null ) {
			TextureUIHelper.UnloadRequestTexture( m_ticket_ctx );
			m_ticket_ctx = null;
		}

		if ( m_sub_ticket_ctx != null ) {
			TextureUIHelper.UnloadRequestTexture( m_sub_ticket_ctx );
			m_sub_ticket_ctx = null;
		}

		if ( m_currency_item_ctx != null ) {
			TextureUIHelper.UnloadRequestTexture( m_currency_item_ctx );
			m_currency_item_ctx = null;
		}

		MenuResourceManager.RemoveResource( "ItemList" );
	}
	
	/*
	 * 更新.
	 */
	void Update()
	{
		// Coroutines step before the state dispatch, so a ChangeState made inside a coroutine has
		// its setup block run in the same frame.
		m_coroutiner.MoveNext();
		
		UpdateState();
	}
	
	/*
	 * 後半更新.
	 */
	void LateUpdate()
	{
	}

	/// <summary>
	/// Setting m_is_first_update on every change also covers re-entering the same state, which
	/// reruns that screen's setup block.
	/// </summary>
	private void ChangeState(State _next)
	{
		Debug.Log( "ChageState : " + m_state.ToString() + " => " + _next.ToString() );
		
		m_prev_state = m_state;
		m_state = _next;
		m_is_first_update = true;
	}
	
	private void UpdateState()
	{
		switch ( m_state ) {
		case State.None:
			break;
		
		case State.Build:
			Update_Build();
			break;
		
		case State.In:
			Update_In();
			break;
		
		case State.Out:
			Update_Out();
			break;
		
		case State.Top:
			Update_Top();
			break;
		
		case State.Lot_Coupon:
			Update_Lot_Coupon();
			break;
		
		case State.Lot_Ticket:
			Update_Lot_Ticket();
			break;
		
		case State.Lot_Coin:
			Update_Lot_Coin();
			break;
		
		case State.Lotting:
			Update_Lotting();
			break;
		
		case State.View_Prize:
			Update_View_Prize();
			break;
		}
	}
	
	/*
	 * 構築開始.
	 */
	private void Update_Build()
	{
		// The spot is passed along but _Build does not read it; _Build itself moves the machine on
		// to In when loading finishes.
		m_coroutiner.Start( _Build( m_setup_param.spot ) );
		ChangeState( State.None );
	}
	
	/*
	 * IN開始.
	 */
	private void Update_In()
	{
		m_coroutiner.Start( LotIn( m_setup_param.spot ) );
		ChangeState( State.None );
	}
	
	/*
	 * OUT開始.
	 */
	private void Update_Out()
	{
		m_coroutiner.Start( LotOut() );
		ChangeState( State.None );
	}
	
	/*
	 * 一番上.
	 */
	private void Update_Top()
	{
		// Coming back from Lotting or from the initial In, the hide call does nothing, because
		// ActivateObjects has no case for those states.
		if ( m_is_first_update ) {
			m_is_first_update = false;
			ActivateObjects( m_prev_state, false );
			ActivateObjects( m_state, true );
			
			// The town bag and the exit button are the way out of Top, and the sub-screens hide
			// them again; on Top they are shown in whichever form the mode uses.
			if ( m_setup_param.mode == RunMode.Town && m_Bag != null ) {
				Common.Utility.SetActive( m_Bag, true );
			}
			else
			if ( m_setup_param.mode == RunMode.MainMenu || m_setup_param.mode == RunMode.Dungeon ) {
				GameObject exit_btn = null;
				if ( m_go_dictionary.TryGetValue( BUTTON_EXIT, out exit_btn ) ) {
					Common.Utility.SetActive( exit_btn, true );
				}
			}
		}
	}

	/*
	 * クーポンで引く画面.
	 */
	private void Update_Lot_Coupon()
	{
		// Opens the coupon screen: refreshes the coupon count label, replays the window tween and
		// tints the draw button by whether a draw is affordable.
		if ( m_is_first_update ) {
			m_is_first_update = false;
			ActivateObjects( m_prev_state, false );
			ActivateObjects( m_state, true );
			
			if ( m_setup_param.mode == RunMode.Town && m_Bag != null ) {
				Common.Utility.SetActive( m_Bag, false );
			}
			else
			if ( m_setup_param.mode == RunMode.MainMenu || m_setup_param.mode == RunMode.Dungeon ) {
				GameObject exit_btn = null;
				if ( m_go_dictionary.TryGetValue( BUTTON_EXIT, out exit_btn ) ) {
					Common.Utility.SetActive( exit_btn, false );
				}
			}
			
			GameObject go = null;
			if ( m_go_dictionary.TryGetValue( WINDOW_LOT_01, out go ) ) {
				Transform trans = go.transform.FindChild( "null" );
				// FindChild on a missing "null" child returns null, and the next line would then
				// throw, so the window prefab must contain that child.
				Transform font = trans.FindChild( "font_ticket2_num" );
				
				if ( font != null ) {
					GDDInventoryStatus gddInvStatus	= PlayDataManager.InventoryStatus;
					font.GetComponent<UILabelGradation>().text = gddInvStatus.GetItemNum( COUPON_ID ).ToString();
				}
				
				go.GetComponent<MenuCommonAnimation>().BaseAlpha = 1.0f;
				go.GetComponent<MenuCommonAnimation>().RunTween();
			}

			if ( m_go_dictionary.TryGetValue( BUTTON_LOT_00, out go ) ) {
				bool is_enabled = false;
				GDDInventoryStatus gddInvStatus	= PlayDataManager.InventoryStatus;
				// The tint is a hint only; OnButtonClick checks again. With 9 coupons, 9 < 10 and
				// the button is greyed; with 10 it is white.
				if ( gddInvStatus.GetItemNum( COUPON_ID ) >= NEEDS_COUPON_NUM ) {
					is_enabled = true;
				}
				SetButtonEnable( go, is_enabled );
			}
		}
	}
	
	/*
	 * チケットで引く画面.
	 */
	private void Update_Lot_Ticket()
	{
		if ( m_is_first_update ) {
			m_is_first_update = false;
			ActivateObjects( m_prev_state, false );
			ActivateObjects( m_state, true );
			
			if ( m_setup_param.mode == RunMode.Town && m_Bag != null ) {
				Common.Utility.SetActive( m_Bag, false );
			}
			else
			if ( m_setup_param.mode == RunMode.MainMenu || m_setup_param.mode == RunMode.Dungeon ) {
				GameObject exit_btn = null;
				if ( m_go_dictionary.TryGetValue( BUTTON_EXIT, out exit_btn ) ) {
					Common.Utility.SetActive( exit_btn, false );
				}
			}

			// The same fallback appears in Initialize, OnButtonClick and BeforeLot, so count,
			// check and deduction all refer to one item.
			uint currency_item_id = m_setup_param.currency_item_id != 0 ? m_setup_param.currency_item_id : TICKET_ID;

			GameObject go = null;
			if ( m_go_dictionary.TryGetValue( WINDOW_LOT_00, out go ) ) {
				// 引くのに使うアイテムの個数.
				Transform trans = go.transform.FindChild( "null" );
				Transform font = trans.FindChild( "font_ticket1_num" );
				
				if ( font != null ) {
					GDDInventoryStatus gddInvStatus	= PlayDataManager.InventoryStatus;
					font.GetComponent<UILabelGradation>().text = gddInvStatus.GetItemNum( currency_item_id ).ToString();
				}
				
				go.GetComponent<MenuCommonAnimation>().BaseAlpha = 1.0f;
				go.GetComponent<MenuCommonAnimation>().RunTween();
			}
			
			if ( m_go_dictionary.TryGetValue( BUTTON_LOT_00, out go ) ) {
				bool is_enabled = false;
				GDDInventoryStatus gddInvStatus	= PlayDataManager.InventoryStatus;
				if ( gddInvStatus.GetItemNum( currency_item_id ) >= NEEDS_TICKET_NUM ) {
					is_enabled = true;
				}
				SetButtonEnable( go, is_enabled );
			}
		}
	}

	/*
	 * フェアリーコインで引く画面.
	 */
	private void Update_Lot_Coin()
	{
		if ( m_is_first_update ) {
			m_is_first_update = false;
			ActivateObjects( m_prev_state, false );
			ActivateObjects( m_state, true );
			
			if ( m_setup_param.mode == RunMode.Town && m_Bag != null ) {
				Common.Utility.SetActive( m_Bag, false );
			}
			else
			if ( m_setup_param.mode == RunMode.MainMenu || m_setup_param.mode == RunMode.Dungeon ) {
				GameObject exit_btn = null;
				if ( m_go_dictionary.TryGetValue( BUTTON_EXIT, out exit_btn ) ) {
					Common.Utility.SetActive( exit_btn, false );
				}
			}
			
			GameObject go = null;
			if ( m_go_dictionary.TryGetValue( WINDOW_LOT_02, out go ) ) {
				Transform trans = go.transform.FindChild( "null" );
				Transform font = trans.FindChild( "font_fcoin_expo" );
				UILabelGradation expo = font.GetComponent<UILabelGradation>();
				// Outside dungeons the text is fixed; in dungeons it shows price and remaining
				// draws, or an error text once fairy coin draws are no longer allowed.
				if ( m_setup_param.mode != RunMode.Dungeon ) {
					expo.text = GameDataManager.SystemText.SearchTextString( "lot_menu_coin" );
				} else {
					if ( PlayDataManager.DungeonStatus.IsPracticeLotFairyCoin( m_setup_param.dungeon_id ) ) {
						string text = GameDataManager.SystemText.SearchTextString( "lot_menu_coin_dungeon" );
						int need_coin_num = GameDataManager.OutSideParam.dug_lot_fairy_coin_num;
						// Remaining draws are the configured practice limit minus the draws
						// already recorded for this dungeon; with a limit of 3 and 1 used this
						// shows 2.
						int possible_lot_num = GameDataManager.OutSideParam.dug_lot_practice_count_num - ( int )PlayDataManager.DungeonStatus.GetPracticeLotNum( m_setup_param.dungeon_id );
						expo.text = string.Format( text, need_coin_num, possible_lot_num );
					}
					else {
						expo.text = GameDataManager.SystemText.SearchTextString( "lot_menu_coin_dungeon_error" );
					}
				}
			}
			
			// The coin widget was built in LoadGameData and stored under BUTTON_BUY_COIN; both the
			// label and its shadow get the current balance.
			if ( m_go_dictionary.TryGetValue( BUTTON_BUY_COIN, out go ) ) {
				Transform font = go.transform.FindChild( "font17" );
				if ( font != null ) {
					GDDPlayerData gddPlayerData = PlayDataManager.PlayerData;
					font.GetComponent<UILabelGradation>().text = gddPlayerData.FairyCoin.ToString();
					
				}
				font = go.transform.FindChild( "font17_shadow" );
				if ( font != null ) {
					GDDPlayerData gddPlayerData = PlayDataManager.PlayerData;
					font.GetComponent<UILabelGradation>().text = gddPlayerData.FairyCoin.ToString();
				}
				
			}
			
			if ( m_go_dictionary.TryGetValue( WINDOW_LOT_02, out go ) ) {
				go.GetComponent<MenuCommonAnimation>().BaseAlpha = 1.0f;
				go.GetComponent<MenuCommonAnimation>().RunTween();
			}
			
			// 300 coins are needed for the ten-pick button and 30 for the single one; the
			// per-frame block below then keeps both tints current.
			if ( m_go_dictionary.TryGetValue( BUTTON_LOT_10, out go ) ) {
				bool is_enabled = false;
				GDDPlayerData gddPlayerData = PlayDataManager.PlayerData;
				if ( gddPlayerData.FairyCoin >= NEEDS_10_FAIRY_COIN_NUM ) {
					is_enabled = true;
				}
				SetButtonEnable( go, is_enabled );
			}
			
			if ( m_go_dictionary.TryGetValue( BUTTON_LOT_11, out go ) ) {
				bool is_enabled = false;
				GDDPlayerData gddPlayerData = PlayDataManager.PlayerData;
				if ( gddPlayerData.FairyCoin >= NEEDS_FAIRY_COIN_NUM ) {
					is_enabled = true;
				}
				SetButtonEnable( go, is_enabled );
			}
		}
		
		// 表示中にフェアリーショップに移動している場合に備える
		GameObject go1 = null;
		// Runs every frame, not only on entry, and is skipped while m_before_lotting is set so the
		// tint does not change during the draw.
		if ( !m_before_lotting && 
			m_go_dictionary.TryGetValue( BUTTON_LOT_10, out go1 ) && 
			go1.activeSelf ) 
		{
			GameObject go2 = null;
			if ( m_go_dictionary.TryGetValue( BUTTON_LOT_10, out go2 ) ) {
				bool is_enabled = false;
				GDDPlayerData gddPlayerData = PlayDataManager.PlayerData;
				if ( gddPlayerData.FairyCoin >= NEEDS_10_FAIRY_COIN_NUM ) {
					is_enabled = true;
				}
				SetButtonEnable( go2, is_enabled );
			}
		}
		if ( !m_before_lotting &&
			m_go_dictionary.TryGetValue( BUTTON_LOT_11, out go1 ) && 
			go1.activeSelf ) 
		{
			GameObject go2	= null;
			if ( m_go_dictionary.TryGetValue( BUTTON_LOT_11, out go2 ) ) {
				bool is_enabled = false;
				// In dungeons the single button also needs the per-dungeon permission, the same
				// rule OnButtonClick applies before the confirmation window.
				if ( m_setup_param.mode == RunMode.Dungeon ) {
					if ( PlayDataManager.PlayerData.FairyCoin >= GameDataManager.OutSideParam.dug_lot_fairy_coin_num &&
						PlayDataManager.DungeonStatus.IsPracticeLotFairyCoin( m_setup_param.dungeon_id ) ) {
						is_enabled = true;
					}
				}
				else {
					if ( PlayDataManager.PlayerData.FairyCoin >= NEEDS_FAIRY_COIN_NUM ) {
						is_enabled = true;
					}
				}
				SetButtonEnable( go2, is_enabled );
			}
		}

		// Resetting the handle makes this a one-time refresh; the setup block then runs again next
		// frame and rereads the counts.
		if ( m_fairy_shop_handle > 0 && !m_coroutiner.IsExist( m_fairy_shop_handle ) ) {
			m_is_first_update = true;
			m_fairy_shop_handle = 0;
		}
	}
	
	/*
	 * ガチャ演出.
	 */
	private void Update_Lotting()
	{
		if ( m_is_first_update ) {
			m_is_first_update = false;
			// No screen objects are shown for Lotting, because ActivateObjects has no case for it;
			// this only hides the screen the draw came from.
			ActivateObjects( m_prev_state, false );
			
			if ( main.Objects.m_TownBanner != null ) {
				main.Objects.m_TownBanner.GetComponent<TownBanner>().Hide();
			}
			
			MenuMainStatus.DisableMenu();
			
			// イベントバナーを非表示.
			GameObject go = null;
			if ( m_go_dictionary.TryGetValue( EVENT_BANNER, out go ) ) {
				Common.Utility.SetActive( go, false );	
			}
			
			if ( m_go_dictionary.TryGetValue( BACK_GROUND, out go ) ) {
				Common.Utility.SetActive( go, false );
			}
			
			if ( m_setup_param.mode == RunMode.Dungeon ) {
				if ( MapManager.GetMainMap() != null ) {
					Common.Utility.SetActive( MapManager.GetMainMap(), false );
				}
				Banner.SetActive( false );
			}
			
			// 非表示にするオブジェクトがあれば非表示.
			if ( m_setup_param.lotting_hide_root != null ) {
				Common.Utility.SetActive( m_setup_param.lotting_hide_root, false );
			}
			
			// Each host keeps its loader on this object's parent; whichever loader matches the
			// mode builds the lottery scene, and a missing one is skipped.
			if ( m_setup_param.mode == RunMode.Town ) {
				TownLotLoader loader = gameObject.transform.parent.GetComponent<TownLotLoader>();
				if ( loader != null ) {
					// シーン構築開始.
					loader.BuildLotting();
				}
			}
			else
			if ( m_setup_param.mode == RunMode.MainMenu ) {
				MainMenuLotLoader loader = gameObject.transform.parent.GetComponent<MainMenuLotLoader>();
				if ( loader != null ) {
					// シーン構築開始.
					loader.BuildLotting();
				}
			}
			else
			if ( m_setup_param.mode == RunMode.Dungeon ) {
				DungeonLotLoader loader = gameObject.transform.parent.GetComponent<DungeonLotLoader>();
				if ( loader != null ) {
					// シーン構築開始.
					loader.BuildLotting();
				}
			}
		}
		
		// Entered while the screen is black from BeforeLot's fade out; the fade in starts here,
		// together with the switch back to Top.
		if ( IsLottingEnd ) {
			IsLottingEnd = false;
			
			MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
			ChangeState( State.Top );
			
			if ( main.Objects.m_TownBanner != null ) {
				main.Objects.m_TownBanner.GetComponent<TownBanner>().Show();
			}
			
			MenuMainStatus.EnableMenu();
			
			// イベントバナーを表示.
			GameObject go = null;
			if ( m_go_dictionary.TryGetValue( EVENT_BANNER, out go ) ) {
				Common.Utility.SetActive( go, true );	
			}
			
			// Only MainMenu brings the background back, because Initialize hides it and only
			// Build's MainMenu branch shows it; in Town it stays hidden.
			if ( m_setup_param.mode == RunMode.MainMenu ) {
				if ( m_go_dictionary.TryGetValue( BACK_GROUND, out go ) ) {
					Common.Utility.SetActive( go, true );
				}
			}
			else
			if ( m_setup_param.mode == RunMode.Dungeon ) {
				if ( MapManager.GetMainMap() != null ) {
					Common.Utility.SetActive( MapManager.GetMainMap(), true );
				}
				Banner.SetActive( true );
			}
			
			// 非表示にしたオブジェクトがあれば再表示.
			if ( m_setup_param.lotting_hide_root != null ) {
				Common.Utility.SetActive( m_setup_param.lotting_hide_root, true );
			}
		}
	}
	
	/*
	 * 確定報酬を見る.
	 */
	private void Update_View_Prize()
	{
		// The previous state is Top, so its selection buttons are hidden; ActivateObjects does
		// nothing for View_Prize itself.
		if ( m_is_first_update ) {
			m_is_first_update = false;
			ActivateObjects( m_prev_state, false );
			ActivateObjects( m_state, true );
			
			if ( m_setup_param.mode == RunMode.Town && m_Bag != null ) {
				Common.Utility.SetActive( m_Bag, false );
			}
			else
			if ( m_setup_param.mode == RunMode.MainMenu || m_setup_param.mode == RunMode.Dungeon ) {
				GameObject exit_btn = null;
				if ( m_go_dictionary.TryGetValue( BUTTON_EXIT, out exit_btn ) ) {
					Common.Utility.SetActive( exit_btn, false );
				}
			}
			
			// The item list is shown by the coroutine, and its cancel handler fades back to Top.
			m_coroutiner.Start( ViewPrize() );
		}
	}
	
	/*
	 * ボタンクリックコールバック.
	 */
	private void OnButtonClick( GameObject _go )
	{
		// Buttons are matched by GameObject name, so the prefab names must equal the constants
		// above exactly.
		switch ( _go.name ) {
		// No action is taken for this name here.
		case BUTTON_BUY_COIN:
			break;
			
		case BUTTON_CANCEL_00:
		case BUTTON_CANCEL_01:
		case BUTTON_CANCEL_02:
			ChangeState( State.Top );
			break;

		case BUTTON_LOT_00:
		case BUTTON_LOT_10:
		case BUTTON_LOT_11:
		{
			// The shared draw buttons behave by screen. A failed affordability check plays the
			// error sound and does nothing else, because the button tint is only a hint.
			switch ( m_state ) {
			case State.Lot_Coupon:
				GDDInventoryStatus gddInvStatus1	= PlayDataManager.InventoryStatus;
				if ( gddInvStatus1.GetItemNum( COUPON_ID ) < NEEDS_COUPON_NUM ) {
					SoundUtil.PlaySE( GDSSoundData.SE_ERROR_ID, 1.0f, 0.0f, 0.0f );
					return;
				}
				break;
				
			case State.Lot_Ticket:
				GDDInventoryStatus gddInvStatus2	= PlayDataManager.InventoryStatus;
				if ( gddInvStatus2.GetItemNum( m_setup_param.currency_item_id != 0 ? m_setup_param.currency_item_id : TICKET_ID ) < NEEDS_TICKET_NUM ) {
					SoundUtil.PlaySE( GDSSoundData.SE_ERROR_ID, 1.0f, 0.0f, 0.0f );
					return;
				}
				break;
				
			case State.Lot_Coin:
				// Outside dungeons the price depends on which button was pressed: 300 for
				// BUTTON_LOT_10, otherwise 30.
				if ( m_setup_param.mode != RunMode.Dungeon ) {
					int need_num = NEEDS_FAIRY_COIN_NUM;
					if ( _go.name == BUTTON_LOT_10 ) {
						need_num = NEEDS_10_FAIRY_COIN_NUM;
					}
					if ( PlayDataManager.PlayerData.FairyCoin < need_num ) {
						SoundUtil.PlaySE( GDSSoundData.SE_ERROR_ID, 1.0f, 0.0f, 0.0f );
						return;
					}
				}
				else {
					if ( PlayDataManager.PlayerData.FairyCoin < GameDataManager.OutSideParam.dug_lot_fairy_coin_num || 
						!PlayDataManager.DungeonStatus.IsPracticeLotFairyCoin( m_setup_param.dungeon_id ) ) {
						SoundUtil.PlaySE( GDSSoundData.SE_ERROR_ID, 1.0f, 0.0f, 0.0f );
						return;
					}
				}
				
				SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1.0f, 0.0f, 0.0f );
				// Coin draws go through a yes/no confirmation first; PlayLotByFairyCoin calls
				// BeforeLot only on yes, so this path returns before the direct start below.
				m_coroutiner.Start( PlayLotByFairyCoin( _go ) );
				return;
			}
			
			SoundUtil.PlaySE( GDSSoundData.SE_OK_ID, 1.0f, 0.0f, 0.0f );
			
			// Raised before the coroutine starts, so UI input is off and the coin refresh is
			// paused from the first frame of the request.
			BeginBeforeLot();
			
			m_coroutiner.Start( BeforeLot( m_state, _go.name ) );
		}
		break;
		
		// Each selection button first runs CheckEnableLot; when any overflow inventory category is
		// non-empty it shows a message and the state stays on Top.
		case BUTTON_SELECT_00:
			if ( CheckEnableLot() ) {
				ChangeState( State.Lot_Ticket );
			}
			break;
			
		case BUTTON_SELECT_01:
			if ( CheckEnableLot() ) {
				ChangeState( State.Lot_Coupon );
			}
			break;
			
		case BUTTON_SELECT_02:
			if ( CheckEnableLot() ) {
				ChangeState( State.Lot_Coin );
			}
			break;
			
		case BUTTON_VIEW_PRIZE:
			// The switch to View_Prize happens inside PlayFade while the screen is black.
			m_coroutiner.Start( PlayFade( State.View_Prize ) );
			break;
		}
	}
	
	/// <summary>
	/// Hooked to the town bag's back button in _Build; the state change to Out starts LotOut, which
	/// tears the screen down.
	/// </summary>
	private void OnButtonBackClick( GameObject _go )
	{
		ChangeState( State.Out );
	}
	
	/*
	 * 初期化.
	 */
	private void Initialize()
	{
		// Dictionary.Add throws on a repeated name, so part names must be unique and Initialize
		// must run only once per instance; null entries are skipped.
		foreach ( GameObject part in main.PartsArray ) {
			if ( part != null ) {
				m_go_dictionary.Add( part.name, part );
			}
		}

		GameObject temp_go = null;

		// Resolved once for the ticket window's texts, matching the id that Update_Lot_Ticket and
		// BeforeLot use.
		uint currency_item_id = m_setup_param.currency_item_id != 0 ? m_setup_param.currency_item_id : TICKET_ID;

		if ( m_go_dictionary.TryGetValue( WINDOW_LOT_00, out temp_go ) ) {
			string expo_text = string.Format( GameDataManager.SearchSystemTextString( "lot_menu_ticket" ), GameDataManager.ItemConfig.SearchAll( currency_item_id ).GetName() );
			Transform trans = temp_go.transform.FindChild( "null" );
			Transform font = trans.FindChild( "font_ticket1_expo" );
			font.GetComponent<UILabelGradation>().text = expo_text;

			expo_text = GameDataManager.ItemConfig.SearchAll( currency_item_id ).GetName();
			font = trans.FindChild( "font_ticket1" );
			font.GetComponent<UILabelGradation>().text = expo_text;
		}
		
		if ( m_go_dictionary.TryGetValue( WINDOW_LOT_01, out temp_go ) ) {
			string expo_text = string.Format( GameDataManager.SearchSystemTextString( "lot_menu_coupon" ), GameDataManager.ItemConfig.SearchAll(COUPON_ID).GetName() );
			Transform trans = temp_go.transform.FindChild( "null" );
			Transform font = trans.FindChild( "font_ticket2_expo" );
			font.GetComponent<UILabelGradation>().text = expo_text;
			
			expo_text = GameDataManager.ItemConfig.SearchAll(COUPON_ID).GetName();
			font = trans.FindChild( "font_ticket2" );
			font.GetComponent<UILabelGradation>().text = expo_text;
		}
		
		// The dungeon layout raises both cameras' depth by 15 and moves the ticket select and
		// single coin buttons, because the coupon select and ten-pick buttons are not used there.
		if ( m_setup_param.mode == RunMode.Dungeon ) {
			main.CameraBack.depth += 15f;
			main.CameraFront.depth += 15f;
			
			if ( m_go_dictionary.TryGetValue( BUTTON_SELECT_00, out temp_go ) ) {
				temp_go.transform.localPosition = new Vector3( 320, -510 );
			}
			
			if ( m_go_dictionary.TryGetValue( BUTTON_LOT_11, out temp_go ) ) {
				temp_go.transform.localPosition = new Vector3( 320, -848 );
				Transform trans = temp_go.transform.FindChild( "f_btn_fcoin01_2" );
				trans.GetComponent<UILabelGradation>().text = GameDataManager.OutSideParam.dug_lot_fairy_coin_num.ToString();
			}
		}
		
		// Everything that belongs to a sub-screen starts hidden; ActivateObjects later shows each
		// group when its state is entered.
		List<string> disable_object_names = new List<string>(){
			BUTTON_BUY_COIN,
			BUTTON_CANCEL_00,
			BUTTON_CANCEL_01,
			BUTTON_CANCEL_02,
			BUTTON_LOT_00,
			BUTTON_LOT_10,
			BUTTON_LOT_11,
			WINDOW_ERROR_00,
			WINDOW_ERROR_01,
			WINDOW_LOT_00,
			WINDOW_LOT_01,
			WINDOW_LOT_02,
			FADE_PANEL,
			BACK_GROUND,
			BUTTON_EXIT,
		};
		
		// Dungeon mode also hides the coupon select button here, and ActivateObjects skips it on
		// Top, so it never appears in dungeons.
		if ( m_setup_param.mode == RunMode.Dungeon ) {
			disable_object_names.AddRange( new List<string>(){
				BUTTON_SELECT_01,
			});
		}
		
		foreach ( string name in disable_object_names ) {
			if ( m_go_dictionary.TryGetValue( name, out temp_go ) ) {
				Common.Utility.SetActive( temp_go, false );
			}
		}
	}
	
	/// <summary>
	/// Started as a child of _Build. It issues every texture and atlas request first and then waits
	/// for them together, so the loads overlap instead of running one after another.
	/// </summary>
	private IEnumerator LoadGameData()
	{
		// テクスチャを読み込む.
		m_ticket_ctx = TextureUIHelper.LoadRequestTextureFromItemInfo( GameDataManager.ItemConfig.SearchAll( TICKET_ID ) );
		m_sub_ticket_ctx = TextureUIHelper.LoadRequestTextureFromItemInfo( GameDataManager.ItemConfig.SearchAll( COUPON_ID ) );

		// Only a caller-supplied currency item needs its own icon; its texture is placed on the
		// same nodes as the default ticket icon further down.
		if ( m_setup_param.currency_item_id != 0 ) {
			m_currency_item_ctx = TextureUIHelper.LoadRequestTextureFromItemInfo( GameDataManager.ItemConfig.SearchAll( m_setup_param.currency_item_id ) );
		}

		// アトラスを読み込む.
		int bg_hdl = -1;
		GDSMapConfig.MapBase town_map = GameDataManager.MapConfig.SearchMapBase( TOWN_ID );
		// Dungeons have no town background, so bg_hdl stays -1 and every later use of it is
		// guarded by the same mode check.
		if ( m_setup_param.mode != RunMode.Dungeon ) {
			bg_hdl = AssetLoader.LoadRequest( GameDataManager.MapConfig.GetAtlasPath( town_map, ".atlas" ), null, 10 );
		}
		
		// フェアリーコインをプリロードされてるかどうか
		bool is_preload_fairy_coin = MenuResourceManager.IsLoadedResource("FairyCoin");
		// A resource loaded here is removed again after the coin widget is created; one that was
		// already loaded is left untouched.
		if (!is_preload_fairy_coin)
		{
			MenuResourceManager.LoadResource("FairyCoin", 0);
		}
		
		// 読み込み完了待ち.
		while( m_ticket_ctx != null && m_ticket_ctx.status == TextureUISystem.Status.Loading )yield return null;
		while( m_sub_ticket_ctx != null && m_sub_ticket_ctx.status == TextureUISystem.Status.Loading )yield return null;
		while( m_currency_item_ctx != null && m_currency_item_ctx.status == TextureUISystem.Status.Loading )yield return null;

		if (!is_preload_fairy_coin)
		{
			while (!MenuResourceManager.IsLoadedResource("FairyCoin")) yield return null;
		}
			
		// The atlas handle is read after this wait and deleted right after the background sprite
		// is set.
		if ( m_setup_param.mode != RunMode.Dungeon ) {
			while( AssetLoader.IsDone( bg_hdl ) == false ) yield return null;
		}
		
		// フェアリーコインを生成する.
		GameObject fairy_coin = MenuResourceManager.CreateGameObject("FairyCoin");
		
		// The coin widget is parented under the parts panel, so it fades and moves together with
		// the rest of the screen.
		MenuFairyCoin menu_fairy_coin = fairy_coin.GetComponent<MenuFairyCoin>();
		menu_fairy_coin.IsDeactiveRoot = true;

		fairy_coin.transform.parent = main.PartsPanel.transform;
		fairy_coin.transform.localPosition = new Vector3( 0f, 92f, 0f );
		fairy_coin.transform.localScale = Vector3.one;

		// box collider.
		Transform box_button_trans = fairy_coin.transform.FindChild("BuyCoin");
		BoxCollider box = box_button_trans.GetComponent<BoxCollider>();
		// The collider is moved to z -50 and enabled.
		box.center = new Vector3( 0f, 0f, -50f );
		box.enabled = true;

		// Added after Initialize has built the dictionary, so this entry exists only after
		// LoadGameData has finished.
		m_go_dictionary.Add( BUTTON_BUY_COIN, fairy_coin );
		Common.Utility.SetActive( fairy_coin, false );
		
		// Town and MainMenu load the event banner image only when none is set yet; every other
		// mode hides the banner.
		if ( m_setup_param.mode == TownLot.RunMode.Town || m_setup_param.mode == TownLot.RunMode.MainMenu ) {
			if ( main.EventBanner.mainTexture == null ) {
				main.EventBanner.mainTexture = MenuUtil.SyncLoadImageFromUpdate( "bn_event.png" );
			}
		}
		else {
			Common.Utility.SetActive( main.EventBanner, false );
		}
		
		// 不要であれば削除.
		if (!is_preload_fairy_coin)
		{
			MenuResourceManager.RemoveResource("FairyCoin");
		}
		
		GameObject temp_go = null;
		
		// Icons are created only for contexts that loaded, and only on parts that exist in the
		// dictionary.
		if ( m_ticket_ctx != null ) {
			if ( m_go_dictionary.TryGetValue( WINDOW_LOT_00, out temp_go ) ) {
				// 引くのに使うアイテムのイメージ.
				Transform trans = temp_go.transform.FindChild( "null" );
				Transform ticket = trans.FindChild( "POS_ico_ticket1" );
				TextureUIHelper.CreateRequestNGUIObject( m_ticket_ctx, ticket.gameObject );
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_SELECT_00, out temp_go ) ) {
				Transform ticket = temp_go.transform.FindChild( "ico_ticket1" );
				TextureUIHelper.CreateRequestNGUIObject( m_ticket_ctx, ticket.gameObject );
			}
		}
		
		// Dungeon mode skips the coupon icons, matching the coupon screen being unavailable there.
		if ( (m_sub_ticket_ctx != null)&&(m_setup_param.mode != RunMode.Dungeon) ) {
			if ( m_go_dictionary.TryGetValue( WINDOW_LOT_01, out temp_go ) ) {
				// メニュー窓イメージ.
				Transform trans = temp_go.transform.FindChild( "null" );
				Transform ticket = trans.FindChild( "POS_ico_ticket2" );
				TextureUIHelper.CreateRequestNGUIObject( m_sub_ticket_ctx, ticket.gameObject );
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_SELECT_01, out temp_go ) ) {
				Transform ticket = temp_go.transform.FindChild( "ico_ticket2" );
				TextureUIHelper.CreateRequestNGUIObject( m_sub_ticket_ctx, ticket.gameObject );
			}
		}

		// Requested after the default ticket icon on the same two nodes, so a custom currency gets
		// a request on top of the ticket's.
		if ( (m_currency_item_ctx != null) ) {
			if ( m_go_dictionary.TryGetValue( WINDOW_LOT_00, out temp_go ) ) {
				// 引くのに使うアイテムのイメージ.
				Transform trans = temp_go.transform.FindChild( "null" );
				Transform ticket = trans.FindChild( "POS_ico_ticket1" );
				TextureUIHelper.CreateRequestNGUIObject( m_currency_item_ctx, ticket.gameObject );
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_SELECT_00, out temp_go ) ) {
				Transform ticket = temp_go.transform.FindChild( "ico_ticket1" );
				TextureUIHelper.CreateRequestNGUIObject( m_currency_item_ctx, ticket.gameObject );
			}
		}
		
		if ( m_setup_param.mode != RunMode.Dungeon ) {
			if ( m_go_dictionary.TryGetValue( BACK_GROUND, out temp_go ) ) {
				UISprite background = temp_go.GetComponent<UISprite>();
				
				// The sprite keeps its atlas component after the loader handle is deleted just
				// below.
				background.atlas = AssetLoader.GetAsset<GameObject>( bg_hdl ).GetComponent<UIAtlas>();
				background.spriteName = GameDataManager.MapConfig.GetBgName( town_map );
			}
		}
		
		if ( m_setup_param.mode != RunMode.Dungeon ) {
			AssetLoader.Delete( bg_hdl );
			bg_hdl = -1;
		}
		
		yield break;
	}
	
	private void ClearGameData()
	{
	}
	
	/*
	 * 構築開始.
	 */
	public void Build( SetupParam _param )
	{
		// Public entry point: the host passes a SetupParam, and from here the states run Build, In
		// and then Top without further calls.
		m_is_running = true;
		
		m_setup_param = _param;

		main.Objects.m_MenuTown = _param.menuTown;
		main.Objects.m_TownBanner = _param.banner;
		
		// Initialize has to run after m_setup_param is set, because its layout and hiding choices
		// depend on the mode.
		Initialize();
		
		// Undoes Initialize's hiding of the background for MainMenu, which is the only mode that
		// uses it as a full backdrop on Top.
		if ( m_setup_param.mode == RunMode.MainMenu ) {
			GameObject background = null;
			if ( m_go_dictionary.TryGetValue( BACK_GROUND, out background ) ) {
				Common.Utility.SetActive( background, true );
			}
		}
		
		// Update_Build starts _Build on the next Update and moves the machine to None.
		ChangeState( State.Build );
	}
	
	/*
	 * ガチャ画面 IN.
	 */
	private IEnumerator _Build( GDSTownConfig.Spot _spot )
	{
		// UI input stays disabled through loading and the entry animation; LotIn re-enables it
		// just before entering Top.
		GameManager.DisableUIControl();
		
		// Each of these two pushes is matched by the single PopBaseText call in LotOut.
		if ( m_setup_param.mode == RunMode.Dungeon ) {
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.STAMINA_RECOVER_DIVISION);
		}
		else {
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.LOT);
		}

		// PushIconInfo saves the bag's state for this screen; LotOut restores it with PopIconInfo
		// on a MenuBug it looks up again.
		if ( m_setup_param.mode == RunMode.Town && m_Bag != null ) {
			m_Bag.PushIconInfo();
			// XOR of distinct flags gives the same result as OR, so these menus are all enabled
			// here.
			m_Bag.EnableSetting = MenuBug.EnableMenu.Back ^ MenuBug.EnableMenu.Bag ^ MenuBug.EnableMenu.MyChara;
			m_Bag.BackClickEvent = OnButtonBackClick;
			m_Bag.BackSpriteName = "cansel";
			m_Bag.BackSEId = MenuBug.SE_BACK_ID;

			m_Bag.ResetBackButtonEvent();
		}

		// Each loading step is a child coroutine, so the next one starts only after the previous
		// one finishes.
		yield return m_coroutiner.StartChild( GnLogin.DownloadSubAsset( null, null ), null );

		yield return m_coroutiner.StartChild( this.LoadGameData(), null );

		// The prize list fetched here is what ViewPrize later reads from PlayerData.LotPrizeInfo.
		MenuNetBehaviour op = new MenuNetBehaviour( base.gameObject );
		if ( m_setup_param.mode == RunMode.Dungeon ) {
			op.Run( MenuGameDataUtil.SetupDungeonLotPrizeInfo() );
		}
		else {
			op.Run( MenuGameDataUtil.SetupLotPrizeInfo() );
		}
		
		// 確定報酬情報の取得待ち.
		while ( op.CheckBusy() ) yield return null;
		
		// Control now passes to Update_In, which starts LotIn.
		ChangeState( State.In );
	}
	
	private IEnumerator LotIn( GDSTownConfig.Spot _spot )
	{
		// 入場時はパーツを見えないように.
		main.PartsPanel.alpha = 0.0f;
		// One frame passes at alpha zero before any fade starts.
		yield return null;
		
		// In MainMenu the town banner gets its parts atlas loaded here, and the screen fades in
		// from the host's fade.
		if ( m_setup_param.mode == RunMode.MainMenu ) {
			
			if ( main.Objects.m_TownBanner != null ) {
				uint town_id = TOWN_ID;
				GDSMapConfig map_config = GameDataManager.MapConfig;
				GDSMapConfig.MapBase map = map_config.SearchMapBase( town_id );
				string path = map_config.GetAtlasPath( map, "Parts" );
				int hdl = AssetLoader.LoadRequest( path, null, 10 );
		
				while( AssetLoader.IsDone( hdl ) == false ) yield return null;
				
				GameObject atlas = AssetLoader.GetAsset<GameObject>( hdl );
				UIAtlas parts_atlas = atlas.GetComponent<UIAtlas>();
				AssetLoader.Delete( hdl );
				
				main.Objects.m_TownBanner.GetComponent<TownBanner>().Atlas = parts_atlas;
				main.Objects.m_TownBanner.GetComponent<TownBanner>().TownID = town_id;
			}

			MenuFade.PlayFadeIn( true, MenuFade.FadeDepth.Bottom );
			while ( !MenuFade.IsFadeIn() ) yield return null;
		}
		
		// Also covers hosts that arrive with the screen still faded out.
		if ( MenuFade.IsFadeOut() ) {
			MenuFade.PlayFadeIn( true, MenuFade.FadeDepth.Bottom );
			while ( !MenuFade.IsFadeIn() ) yield return null;
		}
		
		if ( main.Objects.m_TownBanner != null && _spot != null ) {
			main.Objects.m_TownBanner.GetComponent<TownBanner>().SpotType = _spot.type;
			main.Objects.m_TownBanner.GetComponent<TownBanner>().Show();
		}
		
		if ( m_setup_param.mode == RunMode.Town && m_Bag ) {
			m_Bag.FadeIn(0.3f, null);
		}
		
		bool is_end = false;
		// The completion callback flips a local flag that the loop below polls, so the entry
		// animation finishes before UI input returns.
		m_coroutiner.Start( TopBegin( true, () => { is_end = true; } ) );
		while ( !is_end ) yield return null;
		
		// This re-enables the input that _Build disabled.
		GameManager.EnableUIControl();
		
		ChangeState( State.Top );
	}
	
	private IEnumerator TopBegin( bool _is_first, Action _finish )
	{
		bool is_end = false;
		// Each step receives a ratio r from 0 to 1 over main.FadeTime; the alpha follows r, and on
		// the first entry the panel also moves from main.InOffset toward zero.
		m_coroutiner.Start( Common.Enumerator.TimeAnimation( 
			( object p, float r ) => {
				float ratio = Mathf.Lerp( 0.0f, 1.0f, r );
				main.PartsPanel.alpha = ratio;
				
				if ( _is_first ) {
					// The name LerpDec is taken as it stands; only the endpoints, main.InOffset
					// and Vector3.zero, come from this code.
					Vector3 lpos = Common.Math.LerpDec( main.InOffset, Vector3.zero, r );
					main.PartsPanel.transform.localPosition = lpos;
				}
			},
			null
		, main.FadeTime, 0, ( object p ) => { is_end = true; } ) );
		while ( !is_end ) yield return null;
		
		// Final values are set after the animation ends, which leaves the panel at z -30.
		main.PartsPanel.alpha = 1.0f;
		main.PartsPanel.transform.localPosition = new Vector3( 0, 0, -30 );
		
		if ( _finish != null ) {
			_finish();
		}
		yield break;
	}
	
	private IEnumerator LotOut()
	{
		// UI input is left disabled on every exit path; in the normal path the whole object is
		// deactivated at the end.
		GameManager.DisableUIControl();
		
		// Fades to black only when another scene follows: returning to the main menu or jumping to
		// a spot. A plain return to town does not fade.
		if ( m_setup_param.mode == RunMode.MainMenu ) {
			MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Bottom );
		}
		else if ( PlayDataManager.PlayerData.IsJumpSpot ) {
			MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Bottom );
		}
		
		if ( main.Objects.m_TownBanner != null ) {
			main.Objects.m_TownBanner.GetComponent<TownBanner>().Hide();
		}
		
		if ( m_setup_param.mode == RunMode.Town && m_Bag ) {
			m_Bag.FadeOut( 0.3f, null );
		}
		
		bool is_end = false;
		m_coroutiner.Start( TopEnd( () => { is_end = true; } ) );
		while ( !is_end ) yield return null;
		
		// Pops only what StartBgm pushed; when the lottery BGM was already playing nothing was
		// pushed and nothing is popped.
		if ( m_is_bgm_pushed ) {
			SoundManager.PopBGM( 0.5f );

			while ( SoundManager.IsPoping() ) {
				yield return null;
			}
		}
		
		// Matches the PushBaseText call in _Build.
		NoticeBanner.PopBaseText();
		
		ClearGameData();
		
		if ( m_setup_param.mode == RunMode.Town ) {
			if ( !PlayDataManager.PlayerData.IsJumpSpot ) {
				Banner.SetActive( true );
			}
		}

		// The MenuBug is looked up again instead of using m_Bag, and the pop is skipped when none
		// is found.
		if ( m_setup_param.mode == RunMode.Town ) {
			MenuBug menu_bag = FindObjectOfType( typeof( MenuBug ) ) as MenuBug;
			if ( menu_bag ) {
				menu_bag.PopIconInfo();
			}
		}
		
		// After starting GoAdventure this coroutine loops forever, so the town menu is not
		// reactivated, the object stays active and m_is_running stays true.
		if ( m_setup_param.mode == RunMode.Town && PlayDataManager.PlayerData.IsJumpSpot ) {
			Town3Script town = FindObjectOfType<Town3Script>();
			m_coroutiner.Start( town.GoAdventure() );
			while ( true ) yield return null;
		}
		
		if ( main.Objects.m_MenuTown ) {
			Common.Utility.SetActive( main.Objects.m_MenuTown, true );
		}
		
		// Deactivation stops further Update calls, but the rest of this coroutine step still runs,
		// so m_is_running is cleared.
		Common.Utility.SetActive(gameObject, false);
		
		m_is_running = false;
	}
	
	private IEnumerator ViewPrize()
	{
		GameManager.DisableUIControl();

		// The resource was requested in OnAwake; the wait covers opening the prize view before
		// that load has finished.
		while ( MenuResourceManager.IsLoadedResource( "ItemList" ) == false ) {
			yield return null;
		}

		string title_text = string.Empty;
		if ( m_setup_param.mode == RunMode.Dungeon ) {
			title_text = GameDataManager.SystemText.SearchTextString( "lot_menu_prize_title_dungeon" );
		}
		else {
			title_text = GameDataManager.SystemText.SearchTextString( "lot_menu_prize_title" );
		}
		
		m_item_list = MenuResourceManager.CreateGameObject<MenuItemList>( "ItemList" );
		
		Common.Utility.ResetTransform( m_item_list.transform, main.FrontAnchor.transform );
		
		// Prize items are grouped by rare rank, and a fixed attention group with a title and note
		// text is added after them.
		List<MenuItemList.ItemGroup> item_group_list = new List<MenuItemList.ItemGroup>( MenuItemList.CollectRareRank( PlayDataManager.PlayerData.LotPrizeInfo.item_id_array ) );
		item_group_list.Add( new MenuItemList.ItemGroup{ m_title_text = GameDataManager.SystemText.SearchTextString( "lot_menu_prize_attention" ), m_line_text = GameDataManager.SystemText.SearchTextString( "lot_menu_prize_attention_note" ) } );
		m_item_list.TitleText = title_text;
		m_item_list.CanselText = GameDataManager.SystemText.SearchTextString( "sys_can", 1 );
		m_item_list.Setup( item_group_list.ToArray() );
		
		// Cancelling fades back to Top and destroys the list right away, without waiting for the
		// fade.
		m_item_list.OnCansel = () => {
			m_coroutiner.Start( PlayFade( State.Top ) );
			
			Destroy( m_item_list.gameObject );
			m_item_list = null;
		};
		m_item_list.IsCanselHide = true;
		m_item_list.Show();
		
		GameManager.EnableUIControl();
	}
	
	private IEnumerator TopEnd( Action _finish )
	{
		bool is_end = false;
		m_coroutiner.Start( Common.Enumerator.TimeAnimation( 
			( object p, float r ) => {
				float ratio = Mathf.Lerp( 1.0f, 0.0f, r );
				main.PartsPanel.alpha = ratio;
			},
			null
		, main.FadeTime, 0, ( object p ) => { is_end = true; } ) );
		while ( !is_end ) yield return null;
		
		if ( _finish != null ) {
			_finish();
		}
	}
	
	private IEnumerator PlayFade( State _state )
	{
		GameManager.DisableUIControl();

		// Fades out, switches state while the screen is black, waits one frame so the new state's
		// setup block runs, then fades back in.
		MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
		while ( MenuFade.IsPlaying() ) yield return null;
		
		ChangeState( _state );
		// This frame lets Update run the new state's setup block before the fade in starts.
		yield return null;
		
		MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
		while ( MenuFade.IsPlaying() ) yield return null;
		
		GameManager.EnableUIControl();
	}
	
	private IEnumerator PlayLotByFairyCoin( GameObject _go )
	{
		// The window resource is loaded here and waited on before the window is created.
		MenuResourceManager.LoadResource( "YesNoWindow" );
		while ( !MenuResourceManager.IsLoadedResource( "YesNoWindow" ) ) yield return null;
		
		
		MenuYesNoWindow yes_no = MenuResourceManager.CreateGameObject<MenuYesNoWindow>( "YesNoWindow" );
		// When no window can be created the coroutine ends here, and the coin screen stays as it
		// is.
		if ( yes_no == null ) yield break;
		
		bool is_yes = false;
		string text = string.Empty;

		if ( m_setup_param.mode != RunMode.Dungeon ) {
			// Ten-pick shows 300 coins for 10 draws, the draw count taken from NEEDS_COUPON_NUM;
			// the single button shows 30 for 1. Dungeons always show the configured price for 1
			// draw.
			int coin_num = (_go.name == BUTTON_LOT_10)?NEEDS_10_FAIRY_COIN_NUM:NEEDS_FAIRY_COIN_NUM;
			int lot_num = (_go.name == BUTTON_LOT_10)?NEEDS_COUPON_NUM:1;
			text = string.Format( GameDataManager.SystemText.SearchTextString("lot_menu_coin_confirm"), coin_num, lot_num );
		}
		else {
			int coin_num = GameDataManager.OutSideParam.dug_lot_fairy_coin_num;
			int lot_num = 1;
			text = string.Format( GameDataManager.SystemText.SearchTextString("lot_menu_coin_dungeon_confirm"), coin_num, lot_num );
		}
		
		yes_no.IsAutoDelete = true;
		yes_no.IsAutoResize = true;
		yes_no.WinText.text = text;
		
		yes_no.EndEvent = ( bool x ) => {
			is_yes = x;
		};
		
		// Hiding the coin group also hides FADE_PANEL, so it is turned back on right after to stay
		// behind the window.
		ActivateObjects( State.Lot_Coin, false );
		GameObject go = null;
		if ( m_go_dictionary.TryGetValue( FADE_PANEL, out go ) ) {
			Common.Utility.SetActive( go, true );
		}
		
		// ShowWindow runs as a child coroutine, and EndEvent has set is_yes by the time it
		// returns.
		yield return m_coroutiner.StartChild( yes_no.ShowWindow(), null );
		
		if ( is_yes ) {
			BeginBeforeLot();
			m_coroutiner.Start( BeforeLot( m_state, _go.name ) );
		}
		else {
			// On no, the whole coin screen group, FADE_PANEL included, is shown again.
			ActivateObjects( State.Lot_Coin, true );
		}
	}
	
	private void ActivateObjects( State _state, bool _is_enabled )
	{
		// Only Top and the three Lot_* screens have object groups; every other state, View_Prize
		// included, changes nothing.
		switch ( _state ) {
		case State.Top:
			GameObject temp_go = null;
			if ( m_go_dictionary.TryGetValue( BUTTON_SELECT_00, out temp_go ) ) {
				Common.Utility.SetActive( temp_go, _is_enabled );
			}
			// The coupon select button is left alone in dungeons, so the hiding done in Initialize
			// holds.
			if ( m_setup_param.mode != RunMode.Dungeon ) {
				if ( m_go_dictionary.TryGetValue( BUTTON_SELECT_01, out temp_go ) ) {
					Common.Utility.SetActive( temp_go, _is_enabled );
				}
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_SELECT_02, out temp_go ) ) {
				Common.Utility.SetActive( temp_go, _is_enabled );
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_VIEW_PRIZE, out temp_go ) ) {
				Common.Utility.SetActive( temp_go, _is_enabled );
			}
			break;
			
		// The ticket and coupon screens share BUTTON_LOT_00, BUTTON_CANCEL_00 and FADE_PANEL, so
		// hiding one screen also hides those shared parts.
		case State.Lot_Ticket:
			GameObject lot_ticket_window = null;
			if ( m_go_dictionary.TryGetValue( WINDOW_LOT_00, out lot_ticket_window ) ) {
				Common.Utility.SetActive( lot_ticket_window, _is_enabled );
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_LOT_00, out lot_ticket_window ) ) {
				Common.Utility.SetActive( lot_ticket_window, _is_enabled );
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_CANCEL_00, out lot_ticket_window ) ) {
				Common.Utility.SetActive( lot_ticket_window, _is_enabled );
			}
			if ( m_go_dictionary.TryGetValue( FADE_PANEL, out lot_ticket_window ) ) {
				Common.Utility.SetActive( lot_ticket_window, _is_enabled );
			}
			break;
			
		case State.Lot_Coupon:
			GameObject lot_coupon_window = null;
			if ( m_go_dictionary.TryGetValue( WINDOW_LOT_01, out lot_coupon_window ) ) {
				Common.Utility.SetActive( lot_coupon_window, _is_enabled );
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_LOT_00, out lot_coupon_window ) ) {
				Common.Utility.SetActive( lot_coupon_window, _is_enabled );
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_CANCEL_00, out lot_coupon_window ) ) {
				Common.Utility.SetActive( lot_coupon_window, _is_enabled );
			}
			if ( m_go_dictionary.TryGetValue( FADE_PANEL, out lot_coupon_window ) ) {
				Common.Utility.SetActive( lot_coupon_window, _is_enabled );
			}
			break;
			
		case State.Lot_Coin:
			GameObject lot_coin_window = null;
			if ( m_go_dictionary.TryGetValue( WINDOW_LOT_02, out lot_coin_window ) ) {
				Common.Utility.SetActive( lot_coin_window, _is_enabled );
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_BUY_COIN, out lot_coin_window ) ) {
				Common.Utility.SetActive( lot_coin_window, _is_enabled );
			}
			// The ten-pick button is not shown in dungeons, where only single draws are priced.
			if ( m_setup_param.mode != RunMode.Dungeon ) {
				if ( m_go_dictionary.TryGetValue( BUTTON_LOT_10, out lot_coin_window ) ) {
					Common.Utility.SetActive( lot_coin_window, _is_enabled );
				}
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_LOT_11, out lot_coin_window ) ) {
				Common.Utility.SetActive( lot_coin_window, _is_enabled );
			}
			if ( m_go_dictionary.TryGetValue( BUTTON_CANCEL_01, out lot_coin_window ) ) {
				Common.Utility.SetActive( lot_coin_window, _is_enabled );
			}
			if ( m_go_dictionary.TryGetValue( FADE_PANEL, out lot_coin_window ) ) {
				Common.Utility.SetActive( lot_coin_window, _is_enabled );
			}
			break;
			
		case State.View_Prize:
			break;
		}
	}
	
	private IEnumerator CreateTouchWaitWindow(string _text_id)
	{
		// The coroutine ends only after the player dismisses the window, so callers can wait on
		// its handle with IsExist.
		bool is_loop = true;
		
		MenuTouchWaitWindow touch_wait = MenuResourceManager.CreateGameObject("TouchWaitWindow").GetComponent<MenuTouchWaitWindow>();
		touch_wait.transform.parent = this.transform.parent;
		touch_wait.ResetParam();
		touch_wait.WinText.text = GameDataManager.SearchSystemTextString(_text_id);
		touch_wait.IsUseDark = true;
		
		// The window is destroyed by its own finish callback, which also releases the wait loop
		// below.
		touch_wait.OnFinish = ()=>{
			Destroy( touch_wait.gameObject );
			is_loop = false;
		};
		
		m_coroutiner.Start( touch_wait.Show() );
		
		while(is_loop)yield return null;
	}

	private bool CheckEnableLot() {
		GDDInventoryStatus invStatus = PlayDataManager.InventoryStatus;
		// A count above zero in any of the four overflow categories blocks entry to every draw
		// screen. The message coroutine is started but not awaited, so this returns false at once.
		if ( invStatus.GetInvCategoryCount( GDDInventoryStatus.INV_CATEGORY.OVER_RECOVER ) > 0
		     || invStatus.GetInvCategoryCount( GDDInventoryStatus.INV_CATEGORY.OVER_WEAPON ) > 0
		     || invStatus.GetInvCategoryCount( GDDInventoryStatus.INV_CATEGORY.OVER_ARMOR ) > 0
		     || invStatus.GetInvCategoryCount( GDDInventoryStatus.INV_CATEGORY.OVER_MATERIAL ) > 0 ) {
			m_coroutiner.Start( CreateTouchWaitWindow( "lot_menu_item_over" ) );
			return false;
		}
		return true;
	}


	/// <summary>
	/// True from a draw click until BeforeLot finishes; while set, the per-frame coin button
	/// refresh in Update_Lot_Coin is skipped.
	/// </summary>
	private bool m_before_lotting = false;
	private void BeginBeforeLot() {
		m_before_lotting = true;
		
		GameManager.DisableUIControl();
	}
	
	private void EndBeforeLot() {
		m_before_lotting = false;
		
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Sends the draw request and waits for the response; on failure it shows an error window,
	/// returns to Top and calls EndBeforeLot. On success it fades out, picks the chest type,
	/// applies local changes, saves and enters Lotting.
	/// </summary>
	private IEnumerator BeforeLot( State _state, string _name ) {
		// 引くのに使用するアイテムの個数.
		bool is_ten_pick = ( _name == BUTTON_LOT_10 );
		
		List<uint> item_cd_list = new List<uint>();
		List<uint> item_num_list = new List<uint>();
		
		uint item_cd = 0;
		uint item_num = 0;
		Prize.TBOX_TYPE kind = Prize.TBOX_TYPE.RED;

		// Dungeon draws use a separate endpoint whose request only says whether fairy coins pay,
		// and the response holds one item.
		if ( m_setup_param.mode == RunMode.Dungeon ) {
			Net.DungeonLotsetStoredAction.RequestParam_cast_lots request = new Net.DungeonLotsetStoredAction.RequestParam_cast_lots();
			request.use_fairy_coin = ( _state == State.Lot_Coin );
			
			int handle = NetTask.Regist( Net.ActionApi.DungeonLotsetStored_cast_lots( request ), new NetTask.GameDataType[]{
				NetTask.GameDataType.PouchEquipment,
				NetTask.GameDataType.CardStatus,
			}, false,false, MenuGameDataUtil.ToGameSyncFlag( NetTask.GameDataType.StorageAll ) );
			while ( !NetTask.IsDone( handle ) ) yield return null;
			Net.DungeonLotsetStoredAction.ResponseParam_cast_lots response = Net.ActionApi.DungeonLotsetStored_cast_lotsResponse( NetTask.GetResult( handle ) );
			NetTask.Unregist( handle );
			
			// An item id of 0 counts as failure as well.
			if ( response == null || !response.is_ok || response.item_cd == 0 ) {
				int wait_handle = m_coroutiner.Start( CreateTouchWaitWindow( "sns_menu_error" ) );
				while ( m_coroutiner.IsExist( wait_handle ) ) yield return null;

				ChangeState( State.Top );
				EndBeforeLot();
				yield break;
			}
			
			item_cd_list.Add( response.item_cd );
			item_num_list.Add( (uint)response.item_num );
		}
		else {
			// Outside dungeons the request carries the paying item; a coin draw sends the numeric
			// id written in the Lot_Coin case below, and any other state ends the coroutine.
			if ( is_ten_pick ) {
				// ガチャを10回引く.
				Net.KingdomLotsetStoredAction.RequestParam_cast_lots_10 request = new Net.KingdomLotsetStoredAction.RequestParam_cast_lots_10();
				request.item_id_list = new uint[1];
				switch ( _state ) {
				case State.Lot_Ticket:
					request.item_id_list[0] = TICKET_ID;
					break;
					
				case State.Lot_Coupon:
					request.item_id_list[0] = COUPON_ID;
					break;
					
				case State.Lot_Coin:
					request.item_id_list[0] = 10100011;
					break;
					
				default:
					yield break;
				}
				int handle = NetTask.Regist( Net.ActionApi.KingdomLotsetStored_cast_lots_10( request ), new NetTask.GameDataType[]{
					NetTask.GameDataType.PouchEquipment,
					NetTask.GameDataType.CardStatus,
				}, false,false, MenuGameDataUtil.ToGameSyncFlag( NetTask.GameDataType.StorageAll ) );
				while ( !NetTask.IsDone( handle ) ) yield return null;
				Net.KingdomLotsetStoredAction.ResponseParam_cast_lots_10 response = Net.ActionApi.KingdomLotsetStored_cast_lots_10Response( NetTask.GetResult( handle ) );
				NetTask.Unregist( handle );
				
				// An empty item list counts as failure for a ten-pick, just like a null or not-ok
				// response.
				if ( response == null || !response.is_ok || response.item_list == null || response.item_list.Length <= 0 ) {
					int wait_handle = m_coroutiner.Start( CreateTouchWaitWindow( "sns_menu_error" ) );
					while ( m_coroutiner.IsExist( wait_handle ) ) yield return null;

					ChangeState( State.Top );
					EndBeforeLot();
					yield break;
				}
				
				// Each returned item goes into the parallel lists in response order; item_cd and
				// item_num keep the last pair after the loop.
				for ( int i = 0; i < response.item_list.Length; i++ ) {
					item_cd = response.item_list[i].item_id;
					item_num = response.item_list[i].item_count;
					
					item_cd_list.Add( item_cd );
					item_num_list.Add( item_num );
				}
			}
			else {
				// ガチャを1回引く.
				Net.KingdomLotsetStoredAction.RequestParam_cast_lots request = new Net.KingdomLotsetStoredAction.RequestParam_cast_lots();
				request.item_id_list = new uint[1];
				switch ( _state ) {
				case State.Lot_Ticket:
					request.item_id_list[0] = TICKET_ID;
					break;
					
				case State.Lot_Coupon:
					request.item_id_list[0] = COUPON_ID;
					break;
					
				case State.Lot_Coin:
					request.item_id_list[0] = 10100011;
					break;
					
				default:
					yield break;
				}
				
				int handle = NetTask.Regist( Net.ActionApi.KingdomLotsetStored_cast_lots( request ), new NetTask.GameDataType[]{
					NetTask.GameDataType.PouchEquipment,
					NetTask.GameDataType.CardStatus,
				}, false,false, MenuGameDataUtil.ToGameSyncFlag( NetTask.GameDataType.StorageAll ) );
				while ( !NetTask.IsDone( handle ) ) yield return null;
				Net.KingdomLotsetStoredAction.ResponseParam_cast_lots response = Net.ActionApi.KingdomLotsetStored_cast_lotsResponse( NetTask.GetResult( handle ) );
				NetTask.Unregist( handle );
				
				// The single draw accepts any ok response and does not check the returned id.
				if ( response == null || !response.is_ok ) {
					int wait_handle = m_coroutiner.Start( CreateTouchWaitWindow( "sns_menu_error" ) );
					while ( m_coroutiner.IsExist( wait_handle ) ) yield return null;

					ChangeState( State.Top );
					EndBeforeLot();
					yield break;
				}
				
				item_cd = response.item_id;
				item_num = response.item_count;
				
				item_cd_list.Add( item_cd );
				item_num_list.Add( item_num );
			}
		}
		
		// Started before the local updates so the fade runs during them; the wait happens just
		// before entering Lotting.
		MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );

		foreach ( uint _item_id in item_cd_list ) {
			GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll( _item_id );
			if ( item_info != null ) {
				// kind only moves up: a rank sets its type only when kind is below it, so over
				// ranks 1, 3, 2 it becomes RED, then PINK, and stays PINK. Ranks outside 1 to 4
				// leave it unchanged.
				switch ( item_info.rare_rank ) {
				case 1:
					if ( kind < Prize.TBOX_TYPE.RED ) {
						kind = Prize.TBOX_TYPE.RED;
					}
					break;
				case 2:
					if ( kind < Prize.TBOX_TYPE.GOLD ) {
						kind = Prize.TBOX_TYPE.GOLD;
					}
					break;
				case 3:
					if ( kind < Prize.TBOX_TYPE.PINK ) {
						kind = Prize.TBOX_TYPE.PINK;
					}
					break;
				case 4:
					if ( kind < Prize.TBOX_TYPE.DARK ) {
						kind = Prize.TBOX_TYPE.DARK;
					}
					break;
				}
			}
			else {
				// An item with no config puts kind back to RED, even after a higher rank.
				kind = Prize.TBOX_TYPE.RED;
			}
		}
		
		// Coins are deducted locally here: 30 or 300 outside dungeons; in dungeons the configured
		// price, and the draw is recorded against the dungeon.
		switch ( _state ) {
		case State.Lot_Coin:
			if ( m_setup_param.mode != RunMode.Dungeon ) {
				int need_num = NEEDS_FAIRY_COIN_NUM;
				if ( is_ten_pick ) {
					need_num = NEEDS_10_FAIRY_COIN_NUM;
				}
				GameManager.DecFairyCoin( need_num );
			}
			else {
				GameManager.DecFairyCoin( GameDataManager.OutSideParam.dug_lot_fairy_coin_num );
				PlayDataManager.DungeonStatus.LotFairyCoin( m_setup_param.dungeon_id );
			}
			break;
		}
		
		// Only items outside the equipment categories are added to the local inventory here.
		for ( int i = 0; i < item_cd_list.Count; i++ ) {
			uint _item_cd = item_cd_list[i];
			uint _item_num = item_num_list[i];
			bool is_equip = MenuUtil.IsItemEquipCategory( _item_cd );
			if ( is_equip == false ) {
				PlayDataManager.InventoryStatus.AddItem( _item_cd, _item_num, ADD_ITEM_ATTR_BIT.NONE );
			}
		}

		// Ticket draws remove one of the resolved currency item and coupon draws remove ten
		// coupons; coin draws were handled above.
		switch ( _state ) {
		case State.Lot_Ticket:
			{
				GDDInventoryStatus gddInvStatus = PlayDataManager.InventoryStatus;
				uint currency_item_id = m_setup_param.currency_item_id != 0 ? m_setup_param.currency_item_id : TICKET_ID;
				gddInvStatus.DeleteItem( currency_item_id, 1 );
			}
			break;
		
		case State.Lot_Coupon:
			{
				GDDInventoryStatus gddInvStatus = PlayDataManager.InventoryStatus;
				gddInvStatus.DeleteItem( COUPON_ID, 10 );
			}
			break;
		}

		// Saves after all local changes are made and before the result is published or the state
		// changes.
		PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL, true );
		
		// These are set before the state changes, so whatever plays the lottery scene can read the
		// result when Lotting begins.
		LotItemId = item_cd;
		LotItemNum = item_num;
		LotTBoxType = kind;
		LotItemIdArray = item_cd_list.ToArray();
		LotItemNumArray = item_num_list.ToArray();

		while ( MenuFade.IsPlaying() ) yield return null;

		// The state changes before EndBeforeLot re-enables input, so the setup block of Lotting
		// runs on the next Update.
		ChangeState( State.Lotting );
		
		EndBeforeLot();
	}

	/// <summary>
	/// Only recolours widgets, inactive children included: grey at half intensity when false, white
	/// when true. Colliders are untouched, so clicks still reach OnButtonClick.
	/// </summary>
	private void SetButtonEnable( GameObject _go, bool _enable ) {
		foreach ( UIWidget widget in _go.GetComponentsInChildren<UIWidget>(true) ) {
			if ( _enable == false ) {
				widget.color = new Color( 0.5f, 0.5f, 0.5f, 1.0f );
			}
			else {
				widget.color = Color.white;
			}
		}
	}

	private bool m_is_bgm_pushed;
	/// <summary>
	/// Compares the current BGM id with the lottery BGM id; with no BGM playing, the current id
	/// counts as 0.
	/// </summary>
	private IEnumerator StartBgm()
	{
		SoundData now_bgm = SoundManager.GetBGM();
		int now_bgm_id = now_bgm == null ? 0 : now_bgm.GetSoundID();
		
		int lot_bgm_id = GameDataManager.SoundData.SearchBGMID( "bgm_lot" );
		
		// 違ったら再生する.
		if ( now_bgm_id != lot_bgm_id ) {
			// The previous track is saved before the lottery BGM starts, and m_is_bgm_pushed tells
			// LotOut to restore it.
			SoundManager.PushBGM();
			m_is_bgm_pushed = true;
			while ( SoundManager.IsPushing() ) {
				yield return null;
			}
			SoundManager.Play( SND_TYP.BGM, lot_bgm_id );
		}
	}
}
