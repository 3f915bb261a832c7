/*
 * Runs the dungeon scene's three-screen flow (rank list, course select, floor) as one Unity
 * component. It exposes scene objects, camera tuning values and shared state as properties for the
 * loop objects that the controller drives. Awake registers the scene with the menu and layer
 * managers and hands this instance to the rank, course and floor loops. Start waits for any scene
 * launcher, builds the windows, popups and player, opens the RANK screen and plays the BGM. Update
 * and LateUpdate then step the controller and the coroutiner. Most UI handlers only forward their
 * argument to the controller by event name, while rank selection, item lists, camp and the lottery
 * are handled here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

//==============================================
/// <summary>
/// ダンジョンシーン
/// </summary>
//==============================================
public partial class DungeonScript : MenuManagerBase
{
	/// <summary>
	/// 効果音:煙エフェクト
	/// </summary>
	public static int SE_SMOKE_EFF { get { return GameDataManager.SoundData.SearchSEID("se_dug_smoke_eff"); } }

	/// <summary>
	/// 効果音:ルート選択ポップアップ
	/// </summary>
	public static int SE_ROOM_POPUP { get { return GameDataManager.SoundData.SearchSEID("se_dug_route_pop"); } }

	/// <summary>
	/// 効果音:ルート選択ポップアップ
	/// </summary>
	public static int SE_DISCOVER_POPUP { get { return SE_ROOM_POPUP; } }

	/// <summary>
	/// 効果音:称号取得時ポップアップ
	/// </summary>
	public static int SE_MEDAL_POPUP { get { return GameDataManager.SoundData.SearchSEID("se_dug_medal_pop"); } }


	/// <summary>
	/// Returns a CRC32 hash of a BGM name rather than an ID looked up from sound data; the two DAL
	/// map IDs get their own track and every other map shares the default one.
	/// </summary>
	public uint BGM_DUNGEON {
		get {
			if( m_cur_map_id == MAP_ID_DAL_D || 
				m_cur_map_id == MAP_ID_DAL_U ){
				return CRC.CRC32( "bgm_dungeon_dal" );
			}
			return CRC.CRC32( "bgm_dungeon" );
		}
	}

	//ダンジョンタイプ
	private DungeonType m_dug_type { get { return PlayDataManager.PlayerData.CurDugType; } }

	public GDSMapConfig.MapBase MapInfo { get {return m_cur_map;} }

	public uint MapId { get { return m_cur_map_id; } }
	public MainMenuLoopController Controller { get { return m_controller; } }
	public Coroutiner Coroutine { get { return m_coroutiner; } }

	/// <summary>
	/// These three flags re-read PlayerData.CurDugType on every access, so they follow any change
	/// to the current dungeon type at once.
	/// </summary>
	public bool IsNormalDungeon		{ get { return m_dug_type == DungeonType.Default; } }
	public bool IsHauntDungeon		{ get { return m_dug_type == DungeonType.Haunt; } }
	public bool IsStoryHaunt		{ get { return m_dug_type == DungeonType.StoryHaunt; } }


	//バトル情報
	public Net.BattleEncounterStoredAction.ResponseParam_battle_info BattleInfo
	{
		// Plain storage with no validation; whatever was last assigned is returned, including
		// null.
		set { m_battle_info = value; }
		get { return m_battle_info; }
	}

	public Net.ApiCommonData.GatherEncountInfo GatherInfo
	{
		set { m_gather_info = value; }
		get { return m_gather_info; }
	}

	//エンカウント選択
	public EncountEventType SelectEncountEvent
	{
		set { m_sel_enc_event = value; }
		get { return m_sel_enc_event; }
	}
	/// <summary>
	/// The encounter end flag, OK flag and error code are independent stored values; nothing here
	/// resets them between encounters.
	/// </summary>
	public bool IsNetReciveEncountEnd
	{
		set { m_net_recive_encount_end = value; }
		get { return m_net_recive_encount_end; }
	}
	public bool IsNetReciveEncountOk
	{
		set { m_net_recive_encount_ok = value; }
		get { return m_net_recive_encount_ok; }
	}
	public NetErrorCode.ErrorCode NetReciveEncountErr
	{
		set { m_net_recive_err = value; }
		get { return m_net_recive_err; }
	}

	/// <summary>
	/// 状態
	/// </summary>
	public DungeonState State
	{
		// A null value does not clear the state: it creates a new DungeonState and sets it up from
		// DungeonConfig. A non-null value is kept as the same instance and only has CheckBuildRank
		// run against that config.
		set
		{
			if (value == null) {
				m_dug_state = new DungeonState();
				m_dug_state.SetupState(GameDataManager.DungeonConfig);
			}
			else {
				m_dug_state = value;
				m_dug_state.CheckBuildRank( GameDataManager.DungeonConfig );
			}
		}
		// May still return null if nothing has been assigned yet, for example before the
		// development path in Start sets it.
		get
		{
			return m_dug_state;
		}
	}

	/// <summary>
	/// Becomes true only after Start has finished building the scene objects, and OnEnable and
	/// OnDisable do nothing until then.
	/// </summary>
	public bool IsStarted
	{
		get { return m_is_started; }
	}

	public Vector3 CameraAngle
	{
		set { m_CameraAngle = value; }
		get { return m_CameraAngle; }
	}

	//かばんボタン
	public MenuBug Bag 
	{ 
		get { return m_bug; } 
	}

	//メニューROOT
	public GameObject MenuRoot
	{
		get { return m_MenuRoot; }
	}

	//ランク一覧
	public MenuCommonConveyor RankConveyor
	{
		get { return m_LankConveyor; }
	}

	public GameObject RankScrollNull
	{
		get { return m_LankScrollNull; }
	}

	public float CameraVierticalLimiteMax
	{
		get { return m_CameraVierticalLimiteMax; }
	}
	public float CameraVierticalLimiteMin
	{
		get { return m_CameraVierticalLimiteMin; }
	}
	public float CameraVierticalDefault
	{
		get { return m_CameraVierticalDefault; }
	}
	public MenuMovePlayer CharaPlayer 
	{
		get { return m_Player; }
	}
	public Camera BackCamera 
	{
		get { return m_BackCamera; }
	}
	public float MoveTime
	{
		get { return m_move_time; }
	}
	public GameObject CameraLook 
	{
		get { return m_CameraLook; }
	}
	public Vector3 CameraOffsetPos 
	{
		get { return m_CameraOffsetPos; }
	}
	public Vector3 CameraOffsetRot 
	{
		get { return m_CameraOffsetRot; }
	}
	public Vector3 CameraParentOffsetPos 
	{
		get { return m_CameraParentOffsetPos; }
	}
	public Vector2 CameraEndMoveRate 
	{
		get { return m_CameraEndMoveRate; }
	}
	public float MoveEndRateDiscover 
	{
		get { return m_MoveEndRateDiscover; }
	}
	public float MoveTargetPosRate 
	{
		get { return m_MoveTargetPosRate; }
	}
	public float MoveCameraLerpRate 
	{
		get { return m_MoveCameraLerpRate; }
	}
	public GameObject SearchPartsRoot 
	{
		get { return m_SearchPartsRoot; }
	}
	public GameObject CameraParent 
	{
		get { return m_CameraParent; }
	}
	public GameObject[] MoveTargetList
	{
		get { return m_MoveTargetList; }
	}

	public bool IsMoving { get { return m_is_moving; } }

	public UIPanel ArrowPanel { get { return m_ArrowPanel; } }

	public DungeonMineSelect MineSelect 
	{
		get { return m_DungeonMineSelect; }
	}
	public DungeonMineSearch MineSearch 
	{
		get { return m_DungeonMineSearch; }
	}
	public MenuCommonItemTable ItemTableWin {
		get { return m_item_table_win;}
	}
	public MenuStaminaWindow StaminaWindow {
		get { return m_heal_stamina_window; }
	}

	public DungeonMineMessage MineMessage 
	{
		get { return m_DungeonMineMessage; }
	}
	public UIPanel FadePanel
	{
		get { return m_DungeonMineFade; }
	}
	public DungeonPlace Place
	{
		get { return m_DungeonPlace; }
	}

	public MenuYesNoWindow YesNoWin
	{
		get { return m_yes_no_win; }
	}

	public MenuTouchWaitWindow TchWaitWin
	{
		get { return m_touch_wait_win; }
	}

	public Vector3 BaseMovePos
	{
		get { return m_BaseMoveFromPos; }
	}
	public float BaseMoveRadius
	{
		get { return m_BaseMoveRadius; }
	}

	public UISprite[] MovePointArrows
	{
		get { return m_MovePointArrows; }
	}
	public Collider[] MovePointArrowsCollider
	{
		get { return m_MovePointArrowsCollider; }
	}
	public Vector3[] BaseMoveToPosList
	{
		get { return m_BaseMoveToPosList; }
	}
	public GameObject BackCharaRoot
	{
		get {return m_BackCharaRoot;}
	}

	public LoopFloorParam loopFloorParam
	{
		get { return m_loopFloorParam; }
	}
	public DungeonEventIconRoot EventIconRoot
	{
		get { return m_EventIconRoot; }
	}
	public UIPanel LankBtnPanel
	{
		get{ return m_LankBtnPanel; }
	}
	public UIPanel ScrollBarPanel
	{
		get { return m_RankScrollBar; }
	}
	public UIAtlas TelopAtlas
	{
		get { return m_TelopAtlas; }
	}
	public float HauntTelopMove
	{
		get { return m_HauntTelopMove; }
	}
	public float HauntTelopOffsetY
	{
		get { return m_HauntTelopOffsetY; }
	}
	/// <summary>
	/// The only read-write value in this block besides the encounter data and camera angle.
	/// </summary>
	public ReturnType DungeonReturnType
	{
		get { return m_return_type; }
		set { m_return_type = value; }
	}
	public UIPanel LotPanel
	{
		get { return m_LotPanel; }
	}

	// ボス戦前イベント情報を設定します.
	public void SetPreBossBattleEventInfo( string _evt_id )
	{
		// Replaces any earlier pre-boss event info with a new object that carries only the event
		// ID.
		m_pre_boss_battle_evt_info = new PreBossBattleEventInfo();
		m_pre_boss_battle_evt_info.event_id = _evt_id;
	}

	//--------------------------------------------------------------
	/// <summary>
	/// Awake
	/// </summary>
	//--------------------------------------------------------------
	void Awake()
	{
		// The event info and scene layer pushed here are popped in reverse order at the end of
		// OnDestroy, so the two calls stay paired.
		MenuEventManager.PushInfo( this );
		MenuLayerManager.PushScene(MenuLayerManager.SceneType.Dungeon);

		m_event_list = GetPlaceEventList();
		Common.Utility.SetActive(m_BackCharaRoot,false);

		// Gives the perfect-clear component a back reference to this scene before any loop runs.
		m_PerfectComp.Main = this;

		// The rank, course and floor loops are registered under indices 0, 1 and 2, then each
		// receives this scene through LoopSetup so it can reach the properties above.
		m_controller.AddLoop(0,m_loop_rank);
		m_controller.AddLoop(1,m_loop_course);
		m_controller.AddLoop(2,m_loop_floor);

		m_loop_rank.LoopSetup(this);
		m_loop_course.LoopSetup(this);
		m_loop_floor.LoopSetup(this);
	}

	void OnDestroy()
	{
		// Releases the four effect resources this scene uses, passing -1 for each. It then unloads
		// unused assets before leaving the scene layer.
		EffectManager.RemoveResource( SMOKE_EFFECT, -1);
		EffectManager.RemoveResource( MINE_EFFECT, -1);
		EffectManager.RemoveResource( QUES_VANISH_EFFECT, -1);
		EffectManager.RemoveResource( ARROW_EFFECT, -1);
		AssetLoader.UnloadUnUsedAssetsNoLoading();
		MenuLayerManager.PopScene();
		MenuEventManager.PopInfo();
	}

	//--------------------------------------------------------------
	/// <summary>
	/// Start
	/// </summary>
	//--------------------------------------------------------------
	IEnumerator Start()
	{
		// When a SceneLauncher exists, Start yields one frame at a time until it reports IsLoaded.
		// When there is none, setup continues in the same frame.
		SceneLauncher launcher = ( SceneLauncher )GameObject.FindObjectOfType( typeof( SceneLauncher ) );

		if ( launcher != null )
		{

			while (!launcher.IsLoaded)
			{
				yield return null;
			}
		}

		//よこくウィンドウ
		m_touch_wait_win = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
		// The windows and popups below are parented to this object's parent, which makes them
		// siblings of the scene rather than its children.
		m_touch_wait_win.transform.parent = transform.parent;

		//決定ウィンドウ
		m_yes_no_win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>("YesNoWindow"); 
		m_yes_no_win.transform.parent = transform.parent;

		//かばんボタン
		m_bug = MenuResourceManager.CreateGameObject<MenuBug>("MenuBug"); 
		m_bug.transform.parent = transform.parent;

		//アイテムテーブル
		m_item_table_win = MenuResourceManager.CreateGameObject<MenuCommonItemTable>("ItemTableWindow");
		// The item table is placed under the mine search's parent and starts at alpha 0, so it
		// stays invisible until it is faded in.
		Common.Utility.ResetTransform(m_item_table_win.transform,m_DungeonMineSearch.transform.parent);
		m_item_table_win.GetComponent<UIPanel>().alpha = 0.0f;

		//Popupの生成
		m_clear_popup = MenuResourceManager.CreateGameObject("ClearPopup");
		m_clear_popup.transform.parent = transform.parent;
		m_appear_popup = MenuResourceManager.CreateGameObject("AppearPopup");
		m_appear_popup.transform.parent= transform.parent;

		m_tween_popup = MenuResourceManager.CreateGameObject<TweenScale>("TweenPopup");
		m_tween_popup.transform.parent = transform.parent;

		//足場かごスケール
		m_tween_idle = MenuResourceManager.CreateGameObject<TweenPosition>("IdleTween");
		m_tween_idle.transform.parent= transform.parent;

		m_heal_stamina_window = MenuResourceManager.CreateGameObject<MenuStaminaWindow>("HealStaminaWindow");
		m_heal_stamina_window.transform.parent = transform.parent;
		// The stamina window is configured with the "can't go to next floor" message type and
		// hidden right away. The field menu below shares this same instance.
		m_heal_stamina_window.Setup( MenuStaminaWindow.MESSAGE_TYPE.DISABLE_GO_TO_NEXT_FLOOR );
		m_heal_stamina_window.Hide();

		//フィールドメニュー
		m_field_menu_sub = MenuResourceManager.CreateGameObject<FieldMenuSub>("FieldMenuSub");
		Common.Utility.ResetTransform( m_field_menu_sub.transform, m_CommonPanel.transform.parent );
		m_field_menu_sub.Mode = FieldMenuSub.MenuMode.Dungeon;
		// The camp button in the field menu calls OnCampClick, which starts the camp transition.
		m_field_menu_sub.CallBackCampButton = OnCampClick;
		Common.Utility.SetActive(m_field_menu_sub,false);
		m_field_menu_sub.StaminaWindow = m_heal_stamina_window;


		//メニュー状態の変更
		MenuStateCtrl.SetMenuStateDisable( 
			  MenuStateCtrl.MenuMask.FieldCamp
			| MenuStateCtrl.MenuMask.FieldMenuSubSearch
			| MenuStateCtrl.MenuMask.FieldMenuSubHeal
			| MenuStateCtrl.MenuMask.FieldMenuSubShop
			| MenuStateCtrl.MenuMask.FieldMenuSubTicket
			| MenuStateCtrl.MenuMask.FieldMenuSubBanner
			);

		// The field boost preset is applied after the field sub-menu entries are disabled.
		MenuBoost.SetPreset(MenuBoost.Preset.Field );

		//メニュー状態クラスの生成
		if( !MenuMainStatus.IsExistInstance )
		{
			// Only one MainStatus is created. If an instance already exists, its menu is
			// re-enabled instead of building a second one.
			MenuResourceManager.CreateGameObject("MainStatus");	
		}
		else
		{
			MenuMainStatus.EnableMenu();
		}
		//必要なもの
		m_bug.EnableSetting = MenuBug.EnableMenu.All;

		// The bag's back button goes through OnBackButtonClick, which forwards it only while the
		// sub-menu back state is Show.
		m_bug.BackClickEvent = OnBackButtonClick;

		//プレイヤー生成
		m_Player = MenuResourceManager.CreateGameObject( "MapPlayer" ).GetComponent<MenuMovePlayer>();
		Common.Utility.ChangeParent(m_Player.transform,m_CharaParent.transform);
		// The player uses jump movement with 0.25 time and 0.75 speed, a "run100" move animation
		// and a "std010" stand animation.
		m_Player.MoveRotaionLerp = BLUR_WAIT_TIMING_RATE;
		m_Player.PlayerMoveAnime = "run100";
		m_Player.PlayerStandAnime = "std010";
		m_Player.PlayerAnime = m_PlayerAnime;
		m_Player.PlayerMoveTime = 0.25f;
		m_Player.PlayerMoveType = MenuMovePlayer.MoveType.Jump;
		m_Player.PlayerMoveSpeed = 0.75f;

		//キセキポイントの保存
		m_save_coin_num = PlayDataManager.PlayerData.FairyCoin;

		// The main field map is hidden while the dungeon is active; OnEnable shows it again and
		// OnDisable hides it.
		if(MapManager.GetMainMap() != null )
		{
			Common.Utility.SetActive( MapManager.GetMainMap(), false );
		}
		Common.Utility.SetActive( SceneUIScript.Instance, false );
		Common.Utility.SetActive(m_ReturnButtonNull,false);
		Common.Utility.SetActive(m_ReturnWindowNull,false);
		//上画面無効
		Common.Utility.SetActive(m_ReturnRoot,false);

		// The RANK screen is set before the controller's Setup, so setup runs with the rank list
		// as the current screen.
		SetScreenState(DungeonState.Screen.RANK);

		//コントローラのセットアップ
		m_controller.Setup();

		//BGM
		if( PlayDataManager.PlayerData.IsSkipDungeonBGM == false) {
			// The skip flag suppresses the BGM for this one entry only. It is cleared right after,
			// so the next entry plays the track again.
			SoundUtil.PlayBGM( BGM_DUNGEON, 1.0f, 0, 1.0f );
		}
		PlayDataManager.PlayerData.IsSkipDungeonBGM = false;

		//起動
		m_is_started = true;

		//開発用シーン起動
		if ( GameObject.FindObjectOfType( typeof( SceneState_MainScene ) ) == null )
		{
			// Development path, taken only when no SceneState_MainScene is present. The map ID is
			// stored and the dungeon is set. The saved state is assigned, where null makes a fresh
			// one through the State setter, and the screen is restored from it. Scene-state setup
			// then runs only after LoadData finishes.
			PlayDataManager.PlayerData.CurMapID = m_cur_map_id;
			SetDungeon(m_cur_map_id);
			State = PlayDataManager.DungeonStatus.CurrentDungeonState;
			SetScreenState(m_dug_state.CurrentScreen);
			Banner.SetActive(false);

			

			StartCoroutine(LoadData(() =>
			{
				// 開発用シーン
				SceneStateSetup();
				SceneStateStart();
			}));
		}

		//チャージ成功画面をだす
		if( PlayDataManager.NetworkSystemData.chrgStatusUp )
		{
			// The charge flag is cleared before the upgrade effect is shown, so the effect plays
			// once. It animates from StatusCard - 1 up to the current StatusCard.
			PlayDataManager.NetworkSystemData.SaveChargeStatusUp( false );
			//ステータスアップ演出
			GameManager.ShowUpgradeStatusCard( PlayDataManager.PlayerData.StatusCard - 1, PlayDataManager.PlayerData.StatusCard );
		}

		ShowCampButton( true );
	}


	/// <summary>
	/// The camp transition runs on m_coroutiner, which only advances when Update calls MoveNext. UI
	/// control is disabled immediately, and the method always returns true.
	/// </summary>
	public bool OnCampClick( GameObject _button_obj )
	{
		m_coroutiner.Start(ChangeSceneToCamp());

		GameManager.DisableUIControl();
		return true;
	}

	//--------------------------------------------------------------
	/// <summary>
	/// Update
	/// </summary>
	//--------------------------------------------------------------
	void Update()
	{
		// The controller updates first, then the coroutiner advances one step per frame.
		m_controller.Update();
		m_coroutiner.MoveNext();
		if( m_LotPanel != null )
		{
			// The lot panel's alpha is its own fade multiplied by the banner's alpha, so it fades
			// with the banner; for example 0.5 × 0.8 gives 0.4. It is written only when the value
			// changes.
			float alpha = m_lot_panel_alpha * Banner.GetPanelAlpha();
			if( m_LotPanel.alpha != alpha )
			{
				m_LotPanel.alpha = alpha;
			}
		}
	}

	void LateUpdate()
	{
		// 読み込みが終わるまでカメラをとめる
		if( !m_is_load_finished ) return;
		// Character and camera updates are scaled as deltaTime × 30, so at 60 fps about 0.0167 ×
		// 30 = 0.5 is passed. Nothing is sent until loading has finished.
		m_controller.CallEvent("CharaUpdate",UnityEngine.Time.deltaTime * 30);
	}

	//--------------------------------------------------------------
	/// <summary>
	/// 起動時
	/// </summary>
	//--------------------------------------------------------------
	void OnEnable()
	{
		// Unity calls OnEnable before Start on the first activation, so this guard limits the
		// refresh to later re-enables after the scene is fully built.
		if( !m_is_started ) return;

		//クエストの受注状態ボタン反映
		if (m_dug_state != null) {
			if (m_dug_state.CurrentScreen == DungeonState.Screen.RANK) {
				// Quest flags are refreshed only on the RANK screen and only when the
				// quest-status-changed flag is set. Each rank button gets its flag from the
				// dictionary, or None when its ID is absent, and the flag is then cleared.
				if( PlayDataManager.IsQuestStatusChangeMenu )
				{
					Dictionary<byte, DungeonLankButton.Flag> flag_list = GetQuestFlagList();
					foreach (DungeonScript.RankInfo rank in m_rank_table.Values) {
						if (rank == null || rank.m_btn == null)
							continue;

						DungeonLankButton.Flag flag = DungeonLankButton.Flag.None;
						if ( flag_list.ContainsKey( rank.m_id ) )
						{
							flag = flag_list[rank.m_id];
						}

						rank.m_btn.UpdateQuest(flag, m_cur_map_id, rank.m_id);
					}
		
					PlayDataManager.IsQuestStatusChangeMenu = false;

				}
			}
		}

		//カメラアニメ
		if(m_camera_anime != null) {
			Animation anime = m_camera_anime.GetComponentInChildren<Animation>();
			if(anime != null)
			{
				// Outside the COURSE screen, the camera animation cuts to the floor clip with a
				// zero fade time and stops all other clips.
				if(m_dug_state.CurrentScreen != DungeonState.Screen.COURSE)
				{
					anime.CrossFade( CAM_ANIME_FLOOR,0,PlayMode.StopAll);
				}
			}
		}
	
		m_map = MapManager.GetMainMap();
		if( m_map != null)
		{
			Common.Utility.SetActive( m_map, true );
		}

		// The banner is shown on every screen except COURSE, and also when no dungeon state exists
		// yet.
		if (m_dug_state!=null) {
			if(m_dug_state.CurrentScreen != DungeonState.Screen.COURSE){
				Banner.SetActive(true);
			}
		} 
		else {
			Banner.SetActive(true);
		}

		MenuBug bug = GameObject.FindObjectOfType<MenuBug>();
		if( bug != null ){
			// The bag waits for the end of fade-in until WaitCharaDrawBuilding clears this flag
			// after the player model is built.
			bug.IsWaitEndFadeIn = true;
		}
		if( bug != null ){
			bug.FadeIn( 0.3f, null );
		}

		StartCoroutine(WaitCharaDrawBuilding());
		print("OnEnable");
	}

	//--------------------------------------------------------------
	/// <summary>
	/// キャラ構築待ち
	/// </summary>
	//--------------------------------------------------------------
	private IEnumerator WaitCharaDrawBuilding()
	{
		// Waits one frame, then forces the player's Update through SendMessage and waits two more
		// frames. After that it holds a fade-out each frame while the player is still building,
		// and only then lets the bag finish its fade-in.
		yield return null;
		m_Player.SendMessage( "Update", SendMessageOptions.DontRequireReceiver );

		yield return null;
		yield return null;

		if( m_Player != null ){
			while( m_Player.IsPlayerBuilding ){
				MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
				yield return null;
			}
		}

		MenuBug bug = GameObject.FindObjectOfType<MenuBug>();
		if( bug != null ){
			bug.IsWaitEndFadeIn = false;
		}
	}

	//--------------------------------------------------------------
	/// <summary>
	/// 終了時
	/// </summary>
	//--------------------------------------------------------------
	void OnDisable()
	{
		// Like OnEnable, this does nothing before Start has completed.
		if( !m_is_started ) return;


		if(m_map != null) {
			m_map.SetActive(false);
		}

		Banner.SetActive(false);

		//クリア演出フラグが残っていたら消す
		if( m_course_list != null ){
			// Any course that still has a clear effect reserved is set straight to its finished
			// look. Its check mark becomes visible, the button is greyed to 0.4, labels are hidden
			// and the position tween is enabled when a SyncTransform is present. The reservation
			// is then cleared so the effect does not replay after the scene is re-enabled.
			foreach( DungeonScript.CourseInfo info in m_course_list){
				if(info.m_game_object == null){ continue; }
				if(info.m_reserve_show_clear){
					GameObject obj = info.m_game_object;
					if( obj == null )
					{
						continue;
					}
					info.m_check.alpha = 1.0f;
					info.m_button_sprite.color = new Color( 0.4f, 0.4f, 0.4f, 1.0f );
					UILabel[] labels = info.m_game_object.GetComponentsInChildren<UILabel>();
					foreach( UILabel l in labels){
						l.alpha = 0.0f;
					}
					var obj_transsync = info.m_game_object.GetComponent<SyncTransform>();
					if( obj_transsync )
					{
						var tween = info.m_game_object.GetComponentInChildren<TweenPosition>();
						if( tween != null )
						{
							tween.enabled = true;
						}
					}
					Common.Utility.SetActive(m_clear_popup,false);
					info.m_reserve_show_clear = false;
				}
			}
		}

		print("OnDisable");
	}


	//--------------------------------------------------------------
	/// <summary>
	/// 戻るボタン
	/// </summary>
	//--------------------------------------------------------------
	public void OnBackButtonClick( GameObject _obj )
	{
		// The back event is forwarded only while the sub-menu back state is Show. In any other
		// state the press is only printed.
		if( MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.SubMenuBack) == MenuStateCtrl.MenuState.Show ) {
			m_controller.CallEvent("OnBackButtonClick",_obj);
		}
		else{
			print( "OnBackButtonClick : " + MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.SubMenuBack) );
		}
	}

	public void OnDungeonReturnClick( GameObject _obj )
	{
		m_controller.CallEvent("OnDungeonReturnClick",_obj);
	}

	//--------------------------------------------------------------
	/// <summary>
	/// ランクボタンクリック
	/// </summary>
	//--------------------------------------------------------------
	public IEnumerator OnLankButtonClick( GameObject _obj )
	{
		// The event is forwarded to the controller first, then UI input is locked. Every exit path
		// below re-enables it before ending.
		m_controller.CallEvent("OnLankButtonClick",_obj);
		GameManager.DisableUIControl();

		// The rank ID comes from the button parent's object name, so a parent named "3" gives rank
		// 3. A name that is not a number from 0 to 255 makes byte.Parse throw.
		byte rank_id = byte.Parse(( _obj.transform.parent ).gameObject.name);

		//すでに開いているメッセージを閉じる
		ControlMessage.Close();

		// ランク開放レベルで制限かけているか
		if( !IsSatisfyRankLimitLv(rank_id) )
		{
			// 可能レベルを満たしていない場合のメッセージ
			// Button押下を待つオブジェクトのセットアップ
			m_touch_wait_win.ResetParam();
			m_touch_wait_win.WinText.text = GameDataManager.SystemText.SearchTextString( "dug_menu_rank_level_shortage" );
			m_touch_wait_win.IsUseDark = true;
			yield return StartCoroutine( m_touch_wait_win.Show() );
			GameManager.EnableUIControl();
			yield break;
		}

		//所定の日程以外なら受付ない
		GDSDungeonConfig.Rank rank_info = GameDataManager.DungeonConfig.SearchRank( rank_id );
		// The weekday rule applies only to ranks whose day_of_week is not NONE. Today's weekday
		// comes from GetDayOfWeekWithLoginTime(4) and must match the rank's configured day, or a
		// message is shown and selection stops.
		if (rank_info != null && rank_info.day_of_week != GameDataCommon.DAY_OF_WEEK.NONE) {
			System.DayOfWeek today = Common.Utility.GetDayOfWeekWithLoginTime(4);
			if (today != GameDataCommon.GetSystemDayOfWeek( rank_info.day_of_week )) {
				// Button押下を待つオブジェクトのセットアップ
				m_touch_wait_win.ResetParam();
				m_touch_wait_win.WinText.text = GameDataManager.SystemText.SearchTextString("dug_menu_rank_week_error");
				m_touch_wait_win.IsUseDark = true;
				yield return StartCoroutine(m_touch_wait_win.Show());
				GameManager.EnableUIControl();
				yield break;
			}
		}

		//ネットからデータを受信
		bool result = false;
		// The route request reports back through the callback, which stores the result and
		// response and clears is_wait. The loop below polls that flag once per frame.
		bool is_wait = true;
		Net.DungeonOpenStoredAction.ResponseParam_get_route route_response = null;
		StartCoroutine( MenuGameDataUtil.SendDungeonGetRouteCoroutine( m_cur_map_id, rank_id, 
			(b,x) => {
				result = b;
				route_response = x;
				is_wait = false;
			}) );

		while( is_wait )
			yield return null;

		// 変更を取得できたので適用
		if (route_response != null) {
			DungeonState.Rank current = m_dug_state.SearchRank(rank_id);
			GnUtil.DungeonConvertRouteInfo(route_response.route_info,ref current, false);
		}

		if( !result )
		{
			GameManager.EnableUIControl();
			yield break;
		}

		//ランクID覚えておく
		if( _obj && _obj.transform.parent)
			m_dug_state.CurrentRankId = rank_id;

		//専用ルート報酬配置
		int rank_challenge_num = m_dug_state.CurrentRank.PerfClearCount;

		//ルート名をFadeInしつつセットアップ.
		SetupRouteName( true, 0.5f, m_dug_state.CurrentRank.GetRankName(m_cur_map_id), false, m_dug_state.CurrentRank.Id);

		// The rank button panel fades from 1 to 0 over 0.3 seconds. Each frame the scroll bar and
		// lot panel copy the tween's alpha, and the tween component is destroyed once it finishes.
		TweenAlpha btn_alpha = TweenAlpha.Begin( m_LankBtnPanel.gameObject, 0.3f, 0 );
		if (btn_alpha) {
			btn_alpha.from = 1.0f;

			while (btn_alpha.enabled) {
				m_RankScrollBar.alpha = btn_alpha.alpha;
				m_LotPanel.alpha = btn_alpha.alpha;
				yield return null;
			}
			GameObject.Destroy(btn_alpha);
		}

		//演出
		{
			// Both panels are forced to 0 in case the tween was not created. RankEnd is then run
			// to completion through RunEnumerator rather than as a coroutine.
			m_RankScrollBar.alpha = 0.0f;
			m_LotPanel.alpha = 0.0f;
			Common.Enumerator.RunEnumerator(RankEnd());
		}
		yield return null;

		//切り替え
		Common.Utility.SetActive(m_LankRoot,false);
		Common.Utility.SetActive(m_ItemListRoot,false);
		Common.Utility.SetActive(m_SelectRoot,true);
		m_SelectPartsRoot.alpha = 1.0f;
		Common.Enumerator.RunEnumerator(SelectSetup(true));
		// The screen state switches to COURSE only after the select view has been set up, which
		// also stops OnEnable from resetting the camera animation on this screen.
		SetScreenState(DungeonState.Screen.COURSE);

		// Each course button starts its scale tween and plays the popup sound, waits one frame,
		// starts its icon, then waits 0.02 seconds. The final wait is the popup tween's duration
		// minus 0.02, so with a 0.3-second duration it waits 0.28 seconds.
		float icon_wait = 0.02f;
		foreach(CourseInfo info in m_course_list)
		{
			info.m_game_object.GetComponentInChildren<TweenScale>().Play(true);
			SoundManager.Play(SND_TYP.SE,SE_ROOM_POPUP,1.0f,0.0f, 0.0f);
			yield return null;
			StartCoroutine( ShowIcon(info.m_game_object) );
			yield return new WaitForSeconds(icon_wait);
		}
		yield return new WaitForSeconds(m_tween_popup.duration - icon_wait);

		// ルート説明ウインドウ.
		yield return StartCoroutine(ClearPop());

		//クエスト検査
		{
			// The quest phase for entering route selection is checked with the current map ID and
			// the chosen rank ID before input is unlocked.
			yield return StartCoroutine(QuestUtil.UpdatePhaseAndRunCmd(
				false,
				GDSQuestConfig.PPS_TYPE.DGN_ROOT_SEL_IN,
				false,
				m_cur_map_id, (uint)rank_id));
		}
		GameManager.EnableUIControl();
		// After input returns, the dungeon route control message is set up at system depth at the
		// top of the screen and then opened.
		ControlMessage.Setup( "control_message_dungeon_rote", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.Top, ControlMessage.ColorPresetType.Default );
		ControlMessage.Open();
	}

	//--------------------------------------------------------------
	/// <summary>
	/// ランクアイテムリストボタンクリック
	/// </summary>
	//--------------------------------------------------------------
	public IEnumerator OnItemListButtonClick( GameObject _obj )
	{
		// Here the rank ID is read from the grandparent's name, one level higher than for the rank
		// button itself. The same byte.Parse limits apply.
		byte rank_id = byte.Parse(( _obj.transform.parent.parent ).gameObject.name);

		DungeonItemList item_list = m_ItemListRoot.GetComponent<DungeonItemList>();

		// Without a DungeonItemList on the root nothing happens, and UI control is never disabled.
		if( item_list == null ) yield break;

		item_list.Setup(m_cur_map_id, rank_id);

		GameManager.DisableUIControl();
		yield return StartCoroutine( item_list.LoadData() );

		// Input stays locked during LoadData and for another 0.25 seconds, then the list is shown.
		yield return new WaitForSeconds(0.25f);
		GameManager.EnableUIControl();
		item_list.Show( null );
	}


	//--------------------------------------------------------------
	/// <summary>
	/// コースボタンクリック(押下でクエスト表示切替)
	/// </summary>
	//--------------------------------------------------------------
	public void OnCourseButtonPress( MenuCommonButton.PressInfo _info )
	{
		// Forwarded unchanged to the controller under the same event name; this file adds no
		// checks, which also holds for the click handlers that follow.
		m_controller.CallEvent( "OnCourseButtonPress", _info );
	}

	//--------------------------------------------------------------
	/// <summary>
	/// コースボタンクリック
	/// </summary>
	//--------------------------------------------------------------
	public void OnCourseButtonClick(GameObject _obj)
	{
		m_controller.CallEvent("OnCourseButtonClick",_obj);
	}

	//--------------------------------------------------------------
	/// <summary>
	/// きせきを使うボタン
	/// </summary>
	//--------------------------------------------------------------
	public void OnCoinUseClick(GameObject _obj)
	{
		m_controller.CallEvent("OnCoinUseClick",_obj);
	}

	//--------------------------------------------------------------
	/// <summary>
	/// きせきを購入するボタン
	/// </summary>
	//--------------------------------------------------------------
	public void OnCoinBuyClick(GameObject _obj)
	{
		m_controller.CallEvent("OnCoinBuyClick",_obj);
	}


	//--------------------------------------------------------------
	/// <summary>
	/// イベントアイコンクリック(クエスト)
	/// </summary>
	//--------------------------------------------------------------
	public void OnQuesClick( DungeonFloorIcon _icon )
	{
		m_controller.CallEvent("OnQuesClick",_icon);
	}

	//--------------------------------------------------------------
	/// <summary>
	/// イベントアイコンクリック(エリア移動へ)
	/// </summary>
	//--------------------------------------------------------------
	public void OnMineClick( DungeonFloorIcon _icon )
	{
		m_controller.CallEvent("OnMineClick",_icon);
	}

	//--------------------------------------------------------------
	/// <summary>
	/// イベントアイコンクリック(エキストラ)
	/// </summary>
	//--------------------------------------------------------------
	public void OnExitClick( DungeonFloorIcon _icon )
	{
		m_controller.CallEvent("OnExitClick",_icon);
	}

	//--------------------------------------------------------------
	/// <summary>
	/// ドラッグ
	/// </summary>
	//--------------------------------------------------------------
	public void OnCameraDrag( MenuCommonButton.DragInfo _drag )
	{
		m_controller.CallEvent("OnCameraDrag",_drag);
	}

	//--------------------------------------------------------------
	/// <summary>
	/// タッチガードボタン
	/// </summary>
	//--------------------------------------------------------------
	public void OnTouchGuardClick(GameObject _obj)
	{
		m_controller.CallEvent("OnTouchGuardClick",_obj);
	}

	/// <summary>
	/// 暫定
	/// </summary>
	public void OnArrowRightClick()
	{
		// Both side arrows share the single OnSideArrowClick event, with true for the right arrow
		// and false for the left.
		m_controller.CallEvent("OnSideArrowClick",true);
	}

	public void OnArrowLeftClick()
	{
		m_controller.CallEvent("OnSideArrowClick",false);
	}

	/// <summary>
	/// 福引きボタン.
	/// </summary>
	public void OnLotButtonClick(GameObject _obj)
	{
		// Input is locked before the lottery starts. ShowDungeonLot runs on m_coroutiner, so it
		// advances only through Update's MoveNext calls.
		GameManager.DisableUIControl();
		m_coroutiner.Start( ShowDungeonLot() );
	}
}
