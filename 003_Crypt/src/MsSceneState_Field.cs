/*
 * Runs the field-movement scene through the scene manager's lifecycle. BeginScene is polled until
 * the scene change, the async field data, the SceneLauncher and the FieldScript all report ready.
 * BeginSceneNow then places the player and pushes saved route, encounter and point state into
 * FieldScript, and UpdateScene waits a few started frames before enabling menus and starting the
 * script. RequestEndScene builds the next scene state from FieldScript's change parameters and
 * copies FieldScript's live state into this object, so the same instance, reused as LastScene by
 * the town, can restore it on return. OnUnloadScene resets the load flags so that instance can
 * load again.
 */
using UnityEngine;
using System;
// マスタンクエストのフィールド移動のステート
public class MsSceneState_Field : MsSceneState_GameScene
{
	// 次のシーン
	public enum NEXT_SCENE{
		TO_BATTLE,	// バトル
		TO_TOWN,		// 街
		TO_DUNGEON,	// ダンジョン
		TO_PICKING,	// ピッキング
		TO_CHARA_MAKE, // キャラ作成
		TO_TRIAL_END // 体験版終了
		,TO_EVENT		// イベント
		,TO_CAMP		// キャンプ
		,TO_SPOT		// スポット移動
	}
	
	/// <summary>
	/// Progress flags for BeginScene: is_load_scene and is_gmd_load make the scene change and the
	/// data requests happen once per load, and is_end_load is set by OnLoadScene; Reset clears all
	/// three.
	/// </summary>
	bool	is_end_load = false;
	bool	is_gmd_load = false;
	bool	is_load_scene = false;
	/// <summary>
	/// Read from player data when the data requests are issued, and handed to FieldScript on every
	/// BeginScene poll.
	/// </summary>
	bool	is_turtle_race		= false;

	uint	field_id = 1;
	/// <summary>
	/// A nonzero value overrides BasePointID in BeginSceneNow and is cleared only when a point ID
	/// is found for it.
	/// </summary>
	uint	map_id = 0;// 0なら未指定 5桁まででマップを切り替える 6桁以上はspotNo=7桁+で指定
	string	base_point_id = string.Empty;
	int		obj_id = 0;

	/// <summary>
	/// Route snapshot, written in RequestEndScene and pushed back into FieldScript in
	/// BeginSceneNow; on first entry the null route leaves IsHideRoute false.
	/// </summary>
	int prev_route_idx = -1;
	string[]	prev_route = null;
	string		dest_place_name	= null;
	float	route_anim_rat = 0;
	/// <summary>
	/// -1 makes BeginSceneNow ask FieldScript for a fresh random encounter count; otherwise the
	/// saved count is restored. Reset does not set it back to -1, and sets 2 in trial mode.
	/// </summary>
	int		encount_move	= -1;
	int		step_cnt		= 0;
	FieldScript.PointState[]	point_state_list = null;
	
	/// <summary>
	/// Frames FieldScript must have been started before menus open; Reset restores 15.
	/// </summary>
	int start_wait_frame = 15;
	bool		is_return_camp = false;

	Quaternion	chr_mem_rot = Quaternion.identity;

	public uint FieldID{
		get{return field_id;}
		set{field_id = value;}
	}

	public uint MapID{
		get{return map_id;}
		set{map_id = value;}
	}

	public string BasePointID{
		get{return base_point_id;}
		set{base_point_id = value;}
	}

	public int ObjID {
		get { return obj_id; }
		set { obj_id = value; }
	}
	/// <summary>
	/// Called from OnUnloadScene. Clearing the flags makes the next BeginScene request the scene
	/// and data again. The route, encounter and point snapshots are left alone so they survive to
	/// the next visit. TurtleRace data is cleared even when it was never requested.
	/// </summary>
	void Reset()
	{
		is_end_load = false;
		is_gmd_load = false;
		is_load_scene = false;

		GameDataManager.ClearGameData( GameDataManager.DataType.MapPoint );
		GameDataManager.ClearGameData( GameDataManager.DataType.FieldConfig );
		GameDataManager.ClearGameData( GameDataManager.DataType.AreaConfig );
		GameDataManager.ClearGameData( GameDataManager.DataType.TurtleRace );
		GameDataManager.ClearGameData( GameDataManager.DataType.BannerConfig );

		start_wait_frame = 15;

		SetMenuStateDisable( false );

		if( DebugParam.IsTrial ) {
			encount_move = 2;
		}
	}

	/// <summary>
	/// true disables the field, field-sub and sub menus; false re-enables them and also clears
	/// their hidden state.
	/// </summary>
	void SetMenuStateDisable( bool _is_disable )
	{
		if( _is_disable ) {
			MenuStateCtrl.SetMenuStateDisable( MenuStateCtrl.MenuMask.FieldMenu );
			MenuStateCtrl.SetMenuStateDisable( MenuStateCtrl.MenuMask.FieldMenuSub );
			MenuStateCtrl.SetMenuStateDisable( MenuStateCtrl.MenuMask.SubMenu );
		}else{
			MenuStateCtrl.ResetMenuStateDisable( MenuStateCtrl.MenuMask.FieldMenu );
			MenuStateCtrl.ResetMenuStateDisable( MenuStateCtrl.MenuMask.FieldMenuSub );
			MenuStateCtrl.ResetMenuStateDisable( MenuStateCtrl.MenuMask.SubMenu );
			MenuStateCtrl.ResetMenuStateHide( MenuStateCtrl.MenuMask.FieldMenu );
			MenuStateCtrl.ResetMenuStateHide( MenuStateCtrl.MenuMask.FieldMenuSub );
			MenuStateCtrl.ResetMenuStateHide( MenuStateCtrl.MenuMask.SubMenu );
		}
	}
	public override string SceneName()
	{
		return "Field";
	}
	
	public override void OnLoadScene()
	{
		
		base.OnLoadScene();
		is_end_load = true;
	
		// メッセージバナー操作
		NoticeBanner.SwitchActive( false, false );
		NoticeBanner.SwitchActive( true, false );
		NoticeBanner.SetBaseText( NoticeBanner.MsgType.Field );

		// ステータス表示操作API
		MenuMainStatus.UpdateMainStatusMenu();
		
		// トグルボタンのプリセット
		MenuBoost.SetPreset( MenuBoost.Preset.Field );
		// お知らせ受信
		NoticeCheck.Request();

		// Menus stay disabled until UpdateScene's countdown reaches zero.
		SetMenuStateDisable( true );
	}

	/// <summary>
	/// Polled each frame until true. The first call issues the scene change and the data loads.
	/// Every call rechecks the global loading state and the scene objects.
	/// </summary>
	public override bool BeginScene()
	{
		// シーン生成要求
		if( !is_load_scene ) {
			SceneLoader.ChangeSceneParam ccp = new SceneLoader.ChangeSceneParam();
			ccp.DefaultSetting();
			ccp.is_need_bgm_fade_out = true;
			ccp.is_need_fade_in = false;

			SceneManager.ChangeScene( SceneManager.SceneType.Field , ccp );
			is_load_scene = true;
			// セーブを有効にする
			SaveData.EnableSave();
		}
		// フィールドゲームデータロード
		if( !is_gmd_load ) {
			GameDataManager.MakePathExt path = new GameDataManager.MakePathExt();
			// If FieldID has no entry, the path is passed on with its defaults.
			GDSMapConfig.FieldBase field = GameDataManager.MapConfig.SearchFieldBase( FieldID );
			if( field!=null ) {
				path.field_id = field.id;
				path.field_file = field.file_name;
			}
			is_turtle_race = PlayDataManager.PlayerData.Turtle.IsExist;
			GameDataManager.LoadAsyncGameData( GameDataManager.DataType.MapPoint , path );
			GameDataManager.LoadAsyncGameData( GameDataManager.DataType.FieldConfig , path );
			GameDataManager.LoadAsyncGameData( GameDataManager.DataType.AreaConfig , path );
			if( is_turtle_race ) {
				GameDataManager.LoadAsyncGameData( GameDataManager.DataType.TurtleRace , path );
			}
			GameDataManager.LoadAsyncGameData( GameDataManager.DataType.BannerConfig , path );

			is_gmd_load = true;
		}

		// ロード終了待ち
		bool is_gmd_end = false;
		// IsLoadingGameData is global, so any pending load, not only this scene's, keeps this
		// false.
		if( !GameDataManager.IsLoadingGameData ) {
			// ロード終了
			// 出現イベント情報のオブジェクト構築を開始
			SceneManager.SetAllowCreateScene();

			is_gmd_end = true;
		}

		// ローダー＆スクリプト起動待ち
		bool is_scene_start = false;
		bool is_loaded = false;
		GameObject go = SceneManager.GetActiveSceneRootGameObject();
		if( go!=null ) {
			// シーンローダー起動待ち
			SceneLauncher scene_loader = go.GetComponentInChildren<SceneLauncher>();
			if( scene_loader!=null && scene_loader.IsLoaded ) {
				is_loaded = true;
			}
			// fieldスクリプト起動待ち
			FieldScript scr = go.GetComponentInChildren<FieldScript>();
			if( scr!=null ) {
				is_scene_start = scr.IsStarted;
				scr.IsTurtleRace = is_turtle_race;
			}
		}

		// All five conditions must hold at once; a missing SceneLauncher or FieldScript keeps the
		// scene waiting.
		return is_end_load && is_gmd_load && is_gmd_end && is_loaded && is_scene_start;
	}
		
	
	public override void BeginSceneNow()
	{	
		// フィールドの部屋にはいる時の処理.
		if (Banner.BannerType == Banner.MenuType.Field && Banner.IsActive)
		{
			GameManager.Instance.StartCoroutine(Banner.BannerOut2());
		}
		// ベースポイントを計算
		if( String.IsNullOrEmpty( BasePointID ) ) {
			// 前回位置セーブ地点
			BasePointID = PlayDataManager.PlayerData.CurMapPoint;
			// なかったらフィールド入り口
			if( String.IsNullOrEmpty( BasePointID ) ) {
				bool is_field = GDSMapConfig.GetMapType(PlayDataManager.PlayerData.CurMapID) == GDSMapConfig.MAP_TYPE.FIELD;
				BasePointID = GameDataManager.FieldConfig.GetPointID( PlayDataManager.PlayerData.CurMapID , !is_field );
			}
		}
		// マップID指定がある場合は上書き
		if( MapID != 0 ) {
			bool is_field = GDSMapConfig.GetMapType(MapID) == GDSMapConfig.MAP_TYPE.FIELD;
			string point_id = GameDataManager.FieldConfig.GetPointID( MapID , !is_field );
			if( !String.IsNullOrEmpty( point_id ) ) {
				BasePointID = point_id;
				MapID = 0;
			}
		}

		// 保存データに座標を書き出しておく
		PlayDataManager.PlayerData.CurMapID = FieldID;
		PlayDataManager.PlayerData.IsJumpSpot = false;	// マップスポットからでる場合 false
		
		GameObject go = SceneManager.GetActiveSceneRootGameObject();
		if( go!=null ) {
			// プレイヤーステータスの切り替え
			MenuPlayerStatus mps = go.GetComponentInChildren<MenuPlayerStatus>();
			if( mps!=null ) {
				mps.SetupPlayerNum( 2 );
				mps.ChangeActivePlayer( -1 , true );
			}
			
			// フィールドスクリプトに通達
			FieldScript scr = go.GetComponentInChildren<FieldScript>();
			if( scr!=null ) {
				// プレイヤー初期位置指定
				if( ObjID > 0 ) {
					scr.SetPlayerPos( ObjID );
					ObjID = 0;
				}
				else
				{
					scr.SetPlayerPos( BasePointID );
				}
				
				scr.NowMoveRoute = prev_route;
				// あと移動がある場合は隠す
				scr.IsHideRoute = ( prev_route!=null && prev_route.Length>0 );
				scr.NowMoveRouteIdx = prev_route_idx;
				scr.RouteAnimRat = route_anim_rat;
				scr.DestinationPlaceName = dest_place_name;
				scr.Player.Rotation = chr_mem_rot;
				scr.ReturnCamp = is_return_camp;
				
				// A count saved by RequestEndScene, or the trial value, carries over across the
				// scene change; -1 rolls a new one.
				if( encount_move >= 0 ) {
					scr.EncountMoveCount = encount_move;
				}else{
					// エンカウント数更新
					scr.UpdateEncountRandom();
				}
				// 表示オブジェクト状態リストを設定
				if( point_state_list != null ) {
					scr.PointStateList = point_state_list;
				}
				scr.SceneStateSetup();
			}
		}
		
	}

	/// <summary>
	/// The countdown only advances on frames where FieldScript is started. For example, with the
	/// default 15, the 15th such frame enables menus and calls SceneStateStart once. The counter
	/// then stays at 0, so later frames do nothing.
	/// </summary>
	public override void UpdateScene()
	{
		if( start_wait_frame > 0 ) {
			GameObject go = SceneManager.GetActiveSceneRootGameObject();
			FieldScript scr = go.GetComponentInChildren<FieldScript>();
			if( scr != null && scr.IsStarted ) {
				--start_wait_frame;
				if( start_wait_frame <= 0 ) {
					// メニューを有効化
					SetMenuStateDisable( false );
					scr.SceneStateStart();
				}
			}
		}
	}

	/// <summary>
	/// Picks the next state by matching ccp.next_scene against NEXT_SCENE in an if/else chain. An
	/// unmatched value leaves next_scene null. In that case nothing is reserved, but BasePointID
	/// and the FieldScript snapshot are still overwritten below.
	/// </summary>
	public override void RequestEndScene(GameObject go , object obj)
	{
		FieldScript.ChangeSceneParam ccp = obj as FieldScript.ChangeSceneParam;
		
		// 遷移先シーン作成
		ISceneState next_scene = null;
		if( ccp.next_scene == (int)NEXT_SCENE.TO_BATTLE ) {
			// バトルへ
			next_scene = new MsSceneState_Battle();
			((MsSceneState_Battle)next_scene).LastScene = this;
			// バトル情報作成
			BattleManager.SetupParam setup_param = new BattleManager.SetupParam();
			// 敵パーティ
			if( ccp.ecount_enemys != null ) {
				// Explicit enemies come with their boost, drop and roulette data; otherwise only
				// the encounter table ID is passed.
				setup_param.SetEncountInfo( ccp.encount_id, ccp.ecount_enemys, true);
				// 応援キャラ情報
				setup_param.SetBoostInfo( ccp.ecount_boosts );
				// ドロップアイテム出現敵インデックス
				setup_param.item_idx = ccp.drop_item_enemy_idx;
				// レアリティの高い順にならんでます or 対象数未満は PlayerPrefsData.ITEM_TABLE_INVALID
				setup_param.srare_item_info = ccp.ecount_items[0];
				setup_param.rare_item_info = ccp.ecount_items[1];
				setup_param.normal_item_info = ccp.ecount_items[2];
				// ツドラ情報
				setup_param.tudura_info = ccp.ecount_tudura_item;
				//- ルーレットには 0,0,-1,-1,5	のように５つ詰まった値が乗ってる
				setup_param.encount_roulette = ccp.ecount_fairy_roulette;
			}else{
				// エンカウントテーブル
				setup_param.SetEncountInfo( ccp.encount_id , true );
			}
         setup_param.is_event_battle = ccp.is_event_battle;
			BattleManager.SetupBattleParam( setup_param );
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_TOWN ) {
			// 街へ
			next_scene = new MsSceneState_Town(){MapID = ccp.map_id , PointID = ccp.point_id, SpotType = ccp.spot_type};
			((MsSceneState_Town)next_scene).LastScene = this;
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_DUNGEON ) {
			// ダンジョンへ
			next_scene = new MsSceneState_Dungeon(){ MapID=ccp.map_id , PointID=ccp.point_id };
			// Default dungeons open the boost menu only when resuming the dungeon stored in
			// ContinueDungeonId. Haunt always opens it. Both clear the stored ID, while StoryHaunt
			// keeps it.
			PlayDataManager.PlayerData.CurDugType = ccp.dug_type;
			switch( PlayDataManager.PlayerData.CurDugType ) {
				case DungeonType.Default:
					if( PlayDataManager.DungeonStatus.ContinueDungeonId == ccp.map_id )
					{
						PlayDataManager.DungeonStatus.CurrentScreen = DungeonState.Screen.MENU_NORMAL_BOOST;
					}
					else
					{
						PlayDataManager.DungeonStatus.CurrentScreen = DungeonState.Screen.MENU_MAIN;
					}
					PlayDataManager.DungeonStatus.ContinueDungeonId = 0;
					break;
				case DungeonType.Haunt:
					PlayDataManager.DungeonStatus.CurrentScreen = DungeonState.Screen.MENU_NORMAL_BOOST;
					PlayDataManager.DungeonStatus.ContinueDungeonId = 0;					
					break;
				case DungeonType.StoryHaunt:
					PlayDataManager.DungeonStatus.CurrentScreen = DungeonState.Screen.MENU_NORMAL_BOOST;
					break;
			}
			
			((MsSceneState_Dungeon)next_scene).LastScene = this;
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_PICKING ) {
			// ピッキングへ
			next_scene = new MsSceneState_Picking();
			((MsSceneState_Picking)next_scene).LastScene = this;
			PickingManager.SetPickingType( (PickingManager.PickingType)ccp.pick_type );
			PickingManager.SetItemTable( ccp.encount_id );
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_CHARA_MAKE ) {
			// キャラ作成へ
			next_scene = new MsSceneState_CharaMake();
			((MsSceneState_CharaMake)next_scene).LastScene = this;
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_TRIAL_END ) {
			// 体験版終了へ
			next_scene = new MsSceneState_TrialEnd();
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_EVENT ) {
			// イベントへ
			next_scene = new MsSceneState_Event();
			((MsSceneState_Event)next_scene).EventID = ccp.event_id;
			((MsSceneState_Event)next_scene).LastScene = this;
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_CAMP ) {
			// キャンプへ
			next_scene = new MsSceneState_Camp(){
				LastScene = this
				,ParentScene = this
				,MainMapID = ccp.main_map_id
				,ToEventSelect = false
			};
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_SPOT ) {
			// スポットジャンプ
			next_scene = new MsSceneState_Town{MapID = GDSMapConfig.GetMapBaseID(ccp.map_id),PointID = ccp.point_id , SpotNo = GDSMapConfig.GetMapSpotNo(ccp.map_id)};
			((MsSceneState_Town)next_scene).LastScene = this;
		}
		
		// Set for every transition, so on return the field places the player at the point the
		// change came from.
		BasePointID = ccp.point_id;

		// 移動経路を保存しておく
		GameObject go_1 = SceneManager.GetActiveSceneRootGameObject();
		if( go_1!=null ) {
			// 前回経路
			FieldScript scr = go_1.GetComponentInChildren<FieldScript>();
			if( scr!=null ) {
				// Snapshot of FieldScript state that BeginSceneNow restores when this instance
				// becomes active again.
				prev_route		= scr.NowMoveRoute;
				prev_route_idx	= scr.NowMoveRouteIdx;
				route_anim_rat	= scr.RouteAnimRat;
				chr_mem_rot		= scr.Player.Rotation;
				encount_move	= scr.EncountMoveCount;
				point_state_list = scr.PointStateList;
				dest_place_name	= scr.DestinationPlaceName;
				is_return_camp	= scr.ReturnCamp;
				// 乱数を適当に切り替えておく
				PlayDataManager.SetDateTime(PlayDataManager.DATE_TIME.WORLD_SHUFFLE);
			}
		}
	
		// Menus are disabled before the change and stay so until the next UpdateScene countdown
		// finishes.
		if( next_scene != null ) {
			SetMenuStateDisable( true );
			SceneManager.ReserveNextScene( next_scene );
		}
	}
	
	public override void OnUnloadScene()
	{
		// Reset runs before the base unload.
		Reset();
		base.OnUnloadScene();
	}
}
