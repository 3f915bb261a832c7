/*
 * Runs the town scene with the same polled lifecycle as the field. BeginScene requests the scene
 * change and TownConfig data once, then polls until data, SceneLauncher and Town3Script are ready.
 * BeginSceneNow resolves a spot jump, configures Town3Script, records the position in player data
 * and saves. RequestEndScene picks the next state from Town3Script's change parameters, and a
 * return to the field reuses LastScene so its saved route state comes back.
 */
using UnityEngine;

// マスタンクエストの街のステート
public class MsSceneState_Town : MsSceneState_FieldBanner
{
	// 次のシーン
	public enum NEXT_SCENE{
		TO_FIELD,	// フィールド
		TO_BATTLE	// バトル
		,TO_CHARA_MAKE // キャラ作成
		,TO_EVENT	// イベント
		,TO_TOWN		// 街
	}
	
	bool	is_end_load = false;
	bool	is_gmd_load = false;
	bool	is_load_scene = false;

	uint	map_id = 1010100;
	/// <summary>
	/// The scene to go back to on TO_FIELD; a TO_TOWN transition passes it on to the new town
	/// state.
	/// </summary>
	ISceneState	last_scene = null;

	public ISceneState LastScene {
		get {return last_scene;}
		set {last_scene = value;}
	}

	public uint MapID{
		get{return map_id;}
		set{map_id = value;}
	}

	GDSTownConfig.SPOT_TYPE	spot_type = GDSTownConfig.SPOT_TYPE.NONE;
	public GDSTownConfig.SPOT_TYPE SpotType{
		get{return spot_type;}
		set{ spot_type = value;}
	}

	string	point_id = string.Empty;
	public string PointID{
		get{return point_id;}
		set{point_id = value;}
	}

	/// <summary>
	/// Offset added to MapID in BeginSceneNow to form the map ID of a jump spot.
	/// </summary>
	uint spot_no = 0;
	public uint SpotNo {
		get{ return spot_no;}
		set{spot_no = value;}
	}
	
	/// <summary>
	/// Called from OnUnloadScene; clears the load flags, the town data and the banner state so this
	/// instance can load again.
	/// </summary>
	void Reset()
	{
		is_end_load = false;
		is_gmd_load = false;
		is_load_scene = false;

		GameDataManager.ClearGameData( GameDataManager.DataType.TownConfig );

		InitBanner();
	}
	
	public override string SceneName()
	{
		return "Town";
	}
	
	public override void OnLoadScene()
	{
		
		base.OnLoadScene();
		is_end_load = true;
		
		// メッセージバナー操作
		NoticeBanner.SwitchActive( false, false );
		NoticeBanner.SwitchActive( true, false );
		NoticeBanner.SetBaseText( NoticeBanner.MsgType.Town );

		// ステータス表示操作API
		MenuMainStatus.UpdateMainStatusMenu();
		// トグルボタンのプリセット
		MenuBoost.SetPreset( MenuBoost.Preset.Field );
		// お知らせ受信
		NoticeCheck.Request();
	}
	
	public override bool BeginScene()
	{
		// シーン生成要求
		if( !is_load_scene ) {
			SceneLoader.ChangeSceneParam ccp = new SceneLoader.ChangeSceneParam();
			ccp.DefaultSetting();
			ccp.is_need_bgm_fade_out = true;
			ccp.is_need_fade_in = false;

			SceneManager.ChangeScene( SceneManager.SceneType.Town , ccp );
			is_load_scene = true;
			// セーブを有効にする
			SaveData.EnableSave();
		}

		// 街ゲームデータロード
		if( !is_gmd_load ) {
			GameDataManager.MakePathExt path = new GameDataManager.MakePathExt();
			
			GDSMapConfig.MapBase map = GameDataManager.MapConfig.SearchMapBase( MapID );
			if( map!=null ) {
				path.field_id = map.field_id;
				path.map_id = map.id;
			}

			GameDataManager.LoadAsyncGameData( GameDataManager.DataType.TownConfig , path );

			is_gmd_load = true;
		}

		// ロード終了待ち
		bool is_gmd_end = false;
		if( !GameDataManager.IsLoadingGameData ) {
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
			// 街スクリプト起動待ち
			Town3Script scr = go.GetComponentInChildren<Town3Script>();
			if( scr!=null ) {
				is_scene_start = scr.IsStarted;
			}
		}

		// The return value does not include is_gmd_load, but is_gmd_end covers it once the load
		// has been issued.
		return is_end_load && is_gmd_end && is_loaded && is_scene_start;
	}

	public override bool EndScene()
	{
		return base.EndScene();
	}
	
	public override void BeginSceneNow()
	{
		// スポットジャンプ
		bool is_jump_spot = false;
		// For example, MapID 1010100 with SpotNo 3 gives 1010103, which is matched against each
		// spot's map_id in the town config. A match replaces SpotType and marks a jump. With no
		// config or no match, SpotType stays as given and IsJumpSpot is written false.
		if( SpotNo!=0 ) {
			uint jump_map_id = MapID + SpotNo;
			GDSTownConfig.Town town_conf = GameDataManager.TownConfig.SearchTown( MapID );
			if( town_conf!=null ) {
				foreach( GDSTownConfig.Spot spot in town_conf.spot_array ) {
					if( spot.map_id == jump_map_id ) {
						SpotType = spot.type;
						is_jump_spot = true;
						break;
					}
				}
			}
		}

		{
			GameObject go = SceneManager.GetActiveSceneRootGameObject();
			if( go!=null ) {
				// メインマップ削除
				MapManager.ClearMainMap();
				// 未使用アセットアンロード
				AssetLoader.UnloadUnUsedAssetsNoLoading();

				// プレイヤーステータスの切り替え
				MenuPlayerStatus mps = go.GetComponentInChildren<MenuPlayerStatus>();
				if( mps!=null ) {
					mps.SetupPlayerNum( 2 );
					mps.ChangeActivePlayer( -1 , true );
				}

				// 街スクリプトに通達
				Town3Script scr = go.GetComponentInChildren<Town3Script>();
				if( scr!=null ) {
					scr.TownID = MapID;
					scr.SpotType = SpotType;
					scr.SceneSetup();
				}
			}
		}

		PlayDataManager.PlayerData.CurMapID = MapID;
		PlayDataManager.PlayerData.CurTownSpot = SpotType;
		PlayDataManager.PlayerData.IsJumpSpot = is_jump_spot;
		// Map, spot and jump flag are saved every time the town begins.
		PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL , true );
	}

	public override void RequestEndScene(GameObject go , object obj)
	{
		Town3Script.ChangeSceneParam ccp = obj as Town3Script.ChangeSceneParam;

		// 遷移先シーン作成
		ISceneState next_scene = null;
		bool is_need_bg_load = false;
		// Reusing the stored field instance keeps its route snapshot; without one, a new field
		// starts at this town's PointID.
		if( ccp.next_scene == (int)NEXT_SCENE.TO_FIELD ) {
			// フィールドへ
			if( last_scene!=null ) {
				next_scene = last_scene;
			}else{
				next_scene = new MsSceneState_Field(){ BasePointID=PointID };
			}
			// 街に戻ってくるステートラストに街情報保存
			PlayDataManager.PlayerData.LastTownID = MapID;
			PlayDataManager.PlayerData.LastTownPoint = PointID;
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_BATTLE ) {
			// バトルへ
			next_scene = new MsSceneState_Battle();
			((MsSceneState_Battle)next_scene).LastScene = this;
			is_need_bg_load = true;
			// バトル情報
			BattleManager.SetupParam setup_param = new BattleManager.SetupParam();
			// 敵パーティテーブル
			setup_param.SetEncountInfo( ccp.encount_id , true );
			// Battles started from the town are always flagged as event battles.
			setup_param.is_event_battle = true;
			BattleManager.SetupBattleParam( setup_param );
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_CHARA_MAKE ) {
			// きゃら作成へ
			next_scene = new MsSceneState_CharaMake();
			((MsSceneState_CharaMake)next_scene).LastScene = this;
			((MsSceneState_CharaMake)next_scene).Mode = ccp.chara_make_mode;
			is_need_bg_load = true;
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_EVENT ) {
			// イベントへ
			next_scene = new MsSceneState_Event();
			is_need_bg_load = true;
			((MsSceneState_Event)next_scene).LastScene = this;
		}else
		if( ccp.next_scene == (int)NEXT_SCENE.TO_TOWN ) {
			// 街へ
			next_scene = new MsSceneState_Town();
			((MsSceneState_Town)next_scene).LastScene = last_scene;
			((MsSceneState_Town)next_scene).MapID = PlayDataManager.PlayerData.CurMapID;
			((MsSceneState_Town)next_scene).SpotType = PlayDataManager.PlayerData.CurTownSpot;
			((MsSceneState_Town)next_scene).PointID = PlayDataManager.PlayerData.CurMapPoint;
		}
		
		// バック画面
		if( is_need_bg_load ) {
			GameObject go_1 = SceneManager.GetActiveSceneRootGameObject();
			if( go_1!=null ) {
				bool prev_active = go_1.activeSelf;
				go_1.SetActive( true );// この呼び出しで無効だったGameObjectも取れる
				Town3Script town_scr = go_1.GetComponentInChildren<Town3Script>();
				go_1.SetActive( prev_active );
				// 街の情報を保存
				if( town_scr!=null ) {
					MapID = town_scr.TownID;
					SpotType = town_scr.SpotType;
				}
			}
		}

		// バナー表示チェック
		CheckShowBanner( next_scene );

		SceneManager.ReserveNextScene( next_scene );
	}

	public override void OnUnloadScene()
	{
		Reset();
		base.OnUnloadScene();
	}
}
