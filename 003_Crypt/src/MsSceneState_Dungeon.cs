/*
 * Dungeon scene state, reused when later scenes return to it as LastScene. BeginScene requests the
 * Dungeon scene and, by dungeon type, its game data, then waits for that data, the SceneLauncher
 * and a started DungeonScript. BeginSceneNow records the map and point, configures DungeonScript
 * and starts its LoadData coroutine, whose callback LoadFinish lets UpdateScene count frames down
 * before menus are unlocked and the script's scene state starts. RequestEndScene saves the dungeon
 * state and builds the next state from the NEXT_SCENE code. EndScene then calls Reset, so the same
 * instance loads again when play returns to it.
 */
using UnityEngine;

public class MsSceneState_Dungeon : MsSceneState_FieldBanner
{
	//ダンジョン以外不可能
	public ISceneState LastScene
	{
		get;set;
	}
	
	public uint MapID
	{
		get { return map_id; }
		set { map_id = value; }
	}
	public string PointID
	{
		get { return point_id; }
		set { point_id = value; }
	}
	/// <summary>
	/// Read from player data on each access, not stored here, so every branch on Type uses whatever
	/// dungeon type is current at that moment.
	/// </summary>
	public DungeonType Type
	{
		get{return PlayDataManager.PlayerData.CurDugType;}
	}

	bool is_end_load = false;
	bool is_gmd_load = false;
	bool is_load_scene = false;

	bool is_data_load = false;

	uint map_id = 1011100;
	string point_id = "pf01_0300";

	/// <summary>
	/// Puts the instance back to its pre-load state after EndScene: clears the load flags, drops
	/// the game data BeginScene loaded for the current type, restores the 15-frame countdown and
	/// lifts the menu locks.
	/// </summary>
	void Reset()
	{
		is_end_load = false;
		is_gmd_load = false;
		is_load_scene = false;

		is_data_load = false;

		if (Type == DungeonType.Default)
		{
			GameDataManager.ClearGameData(GameDataManager.DataType.DungeonCommon);
			GameDataManager.ClearGameData(GameDataManager.DataType.DungeonConfig);
		}
		if (Type == DungeonType.StoryHaunt || Type == DungeonType.Haunt)
		{
			GameDataManager.ClearGameData(GameDataManager.DataType.AreaConfig);
		}

		start_wait_frame = 15;

		SetMenuStateDisable(false);

		InitBanner();
	}
	/// <summary>
	/// true disables the dungeon menu, the field-camp sub-menu masks and the sub-menu; false clears
	/// both the disable and the hide states for the same masks. OnLoadScene and RequestEndScene
	/// lock the menus, while the UpdateScene countdown and Reset unlock them.
	/// </summary>
	void SetMenuStateDisable(bool _is_disable)
	{
		if (_is_disable)
		{
			MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.DungeonMenu);
			MenuStateCtrl.SetMenuStateDisable(
				MenuStateCtrl.MenuMask.FieldCamp |
				MenuStateCtrl.MenuMask.FieldMenuSubSearch |
				MenuStateCtrl.MenuMask.FieldMenuSubHeal |
				MenuStateCtrl.MenuMask.FieldMenuSubShop |
				MenuStateCtrl.MenuMask.FieldMenuSubTicket |
				MenuStateCtrl.MenuMask.FieldMenuSubBanner
			);
			MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenu);
		}
		else
		{
			MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.DungeonMenu);
			MenuStateCtrl.ResetMenuStateDisable(
				MenuStateCtrl.MenuMask.FieldCamp |
				MenuStateCtrl.MenuMask.FieldMenuSubSearch |
				MenuStateCtrl.MenuMask.FieldMenuSubHeal |
				MenuStateCtrl.MenuMask.FieldMenuSubShop |
				MenuStateCtrl.MenuMask.FieldMenuSubTicket |
				MenuStateCtrl.MenuMask.FieldMenuSubBanner
			);
			MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenu);

			MenuStateCtrl.ResetMenuStateHide(MenuStateCtrl.MenuMask.DungeonMenu);
			MenuStateCtrl.ResetMenuStateHide(
				MenuStateCtrl.MenuMask.FieldCamp |
				MenuStateCtrl.MenuMask.FieldMenuSubSearch |
				MenuStateCtrl.MenuMask.FieldMenuSubHeal |
				MenuStateCtrl.MenuMask.FieldMenuSubShop |
				MenuStateCtrl.MenuMask.FieldMenuSubTicket |
				MenuStateCtrl.MenuMask.FieldMenuSubBanner
			);
			MenuStateCtrl.ResetMenuStateHide(MenuStateCtrl.MenuMask.SubMenu);
		}
	}

	public override string SceneName()
	{
		return "Dungeon";
	}
	/// <summary>
	/// Compared as ints with ChangeSceneParam.next_scene in RequestEndScene; TO_FIELD through
	/// TO_TOWN are 0 to 5.
	/// </summary>
	public enum NEXT_SCENE
	{
		TO_FIELD = 0,
		TO_BATTLE,
		TO_PICKING,
		TO_EVENT,
		TO_CAMP,
		TO_TOWN,
		DEBUG_RELOAD = 998,
		TO_TRIAL_END = 999,
	}

	public override void OnLoadScene()
	{
		base.OnLoadScene();

		is_end_load = true;

		NoticeBanner.SwitchActive(false,false ,false);
		NoticeBanner.SwitchActive(true,false,false);
		if(Type == DungeonType.Default)
			NoticeBanner.SetBaseText(NoticeBanner.MsgType.DungeonRank);

		MenuMainStatus.UpdateMainStatusMenu(true);
		MenuBoost.SetPreset(MenuBoost.Preset.Dungeon);

		//お知らせ確認
		NoticeCheck.Request();

		SetMenuStateDisable(true);
	}

	public override bool BeginScene()
	{
		if (!is_load_scene)
		{
			SceneLoader.ChangeSceneParam pr_scene = new SceneLoader.ChangeSceneParam();
			pr_scene.DefaultSetting();

			pr_scene.is_need_bgm_fade_out = true;
			pr_scene.is_need_fade_in = false;

			SceneManager.ChangeScene(SceneManager.SceneType.Dungeon, pr_scene);
			is_load_scene = true;
			SaveData.EnableSave();
		}
		// is_gmd_load keeps the game-data requests to the first call; the readiness check below
		// then waits for IsLoadingGameData to clear.
		if (!is_gmd_load)
		{
			if(Type == DungeonType.Default)
			{
				GameDataManager.MakePathExt pe = new GameDataManager.MakePathExt();
				// If MapID is not in MapConfig, pe keeps its defaults and the dungeon data is still
				// requested with them.
				GDSMapConfig.MapBase mb = GameDataManager.MapConfig.SearchMapBase(MapID);
				if(mb != null)
				{
					pe.field_id = mb.field_id;
					pe.map_id = mb.id;
				}

				GameDataManager.LoadAsyncGameData(GameDataManager.DataType.DungeonCommon, pe);
				GameDataManager.LoadAsyncGameData(GameDataManager.DataType.DungeonConfig, pe);
			}
			if (Type == DungeonType.Haunt)
			{
				GameDataManager.MakePathExt pe = new GameDataManager.MakePathExt();
				GDSMapConfig.MapBase mb = GameDataManager.MapConfig.SearchMapBase(MapID);
				// For Haunt nothing is loaded when the map base is not found.
				if (mb != null)
				{
					pe.field_id = mb.field_id;
					GameDataManager.LoadAsyncGameData(GameDataManager.DataType.AreaConfig, pe);
				}
			}
			if (Type == DungeonType.StoryHaunt)
			{
				GameDataManager.MakePathExt pe = new GameDataManager.MakePathExt();
				// StoryHaunt always uses field 1, whatever MapID is.
				pe.field_id = 1;

				GameDataManager.LoadAsyncGameData(GameDataManager.DataType.AreaConfig, pe);
			}
			is_gmd_load = true;
		}

		bool is_game_data_loaded = false;
		if (!GameDataManager.IsLoadingGameData)
		{
			is_game_data_loaded = true;
		}

		bool is_DungeonScript_start = false;
		bool is_scene_loaded = false;
		GameObject root_go = SceneManager.GetActiveSceneRootGameObject();
		if(root_go != null)
		{
			SceneLauncher launcher = root_go.GetComponentInChildren<SceneLauncher>();
			if(launcher != null && launcher.IsLoaded)
			{
				is_scene_loaded = true;
			}

			DungeonScript scene_script = root_go.GetComponentInChildren<DungeonScript>();
			if (scene_script != null)
			{
				is_DungeonScript_start = scene_script.IsStarted;
			}
		}

		return (is_end_load && is_gmd_load && is_game_data_loaded && is_scene_loaded && is_DungeonScript_start);
	}

	public override void BeginSceneNow()
	{
		// Written before setup and saved at the end of this method; the TO_FIELD and TO_TOWN
		// branches of RequestEndScene later read CurMapID and CurMapPoint back from player data.
		PlayDataManager.PlayerData.CurMapID = MapID;
		PlayDataManager.PlayerData.CurMapPoint = PointID;

		GameObject root_go = SceneManager.GetActiveSceneRootGameObject();
		if(root_go != null)
		{
			MenuPlayerStatus player_menu = root_go.GetComponentInChildren<MenuPlayerStatus>();
			if(player_menu != null)
			{
				player_menu.SetupPlayerNum(2);
				player_menu.ChangeActivePlayer(0, true);
			}

			DungeonScript scene_script = root_go.GetComponentInChildren<DungeonScript>();
			if(scene_script != null)
			{
				// The map, the saved dungeon state and its screen are given to the script before
				// LoadData starts. LoadData's callback LoadFinish is the only place is_data_load
				// becomes true.
				scene_script.SetDungeon(MapID);
				scene_script.State = PlayDataManager.DungeonStatus.CurrentDungeonState;
				if (scene_script.State != null)
				{
					scene_script.SetScreenState(scene_script.State.CurrentScreen);
				}
				scene_script.StartCoroutine(scene_script.LoadData(() => LoadFinish()));
			}
		}

		//プレイデータを保存する
		PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL);
	}
	void LoadFinish()
	{
		GameObject root_go = SceneManager.GetActiveSceneRootGameObject();
		DungeonScript scene_script = root_go.GetComponentInChildren<DungeonScript>();
		scene_script.SceneStateSetup();

		is_data_load = true;
	}

	//開始確定
	int start_wait_frame = 15;
	/// <summary>
	/// Example: once is_data_load is set and the script reports IsStarted, each call lowers
	/// start_wait_frame from 15. The call that reaches 0 unlocks the menus and calls
	/// SceneStateStart once, and later calls skip the block. Calls while the script is not started
	/// do not count.
	/// </summary>
	public override void UpdateScene()
	{
		if (!is_data_load)
		{
			return;
		}

		if (start_wait_frame > 0)
		{
			GameObject root_go = SceneManager.GetActiveSceneRootGameObject();
			DungeonScript scene_script = root_go.GetComponentInChildren<DungeonScript>();
			if (scene_script != null && scene_script.IsStarted)
			{
				start_wait_frame --;
				if(start_wait_frame <= 0)
				{
					SetMenuStateDisable(false);
					scene_script.SceneStateStart();
				}
			}
		}
	}

	//シーン移動は専用のイベントがあります
	public override void RequestEndScene(GameObject go, object obj)
	{
		// obj is expected to be a DungeonScript.ChangeSceneParam; with any other value prm is null
		// and reading next_scene below throws.
		DungeonScript.ChangeSceneParam prm = obj as DungeonScript.ChangeSceneParam;

		int haunt_id = (int)PlayDataManager.DungeonStatus.DungeonHaunt.ObjKey;
		//ダンジョン保存必要な情報を通知する
		GameObject root_go = SceneManager.GetActiveSceneRootGameObject();
		if (root_go != null)
		{
			DungeonScript scene_script = root_go.GetComponentInChildren<DungeonScript>();
			if (scene_script != null)
			{
				scene_script.SaveDungeonState();

				//マップが変わる場合は、仕掛けを削除する
				if (prm.is_reset_haunt)
				{
					PlayDataManager.DungeonStatus.ResetDungeonHaunt();
				}
			}
		}
		// Cleared on every exit and set again only by the TO_BATTLE branch, so it names the
		// encounter only when leaving for a battle.
		PlayDataManager.DungeonStatus.LastEncountID = 0;




		//遷移先のデータを設定する
		ISceneState to_scene = null;

		if (prm.next_scene == (int)NEXT_SCENE.TO_FIELD)
		{
			// A scene passed in as LastScene wins. Otherwise the field is built from player data,
			// with StoryHaunt going to the stored point or, when none is stored, to the last town.
			if (LastScene != null)
			{
				to_scene = LastScene;
			}
			else
			{
				if (Type == DungeonType.StoryHaunt)
				{
					if (string.IsNullOrEmpty(PlayDataManager.PlayerData.CurMapPoint))
					{
						to_scene = new MsSceneState_Field() { MapID = PlayDataManager.PlayerData.LastTownID };
					}
					else
					{
						to_scene = new MsSceneState_Field() { BasePointID = PlayDataManager.PlayerData.CurMapPoint };
					}
				}
				else
				{
					to_scene = new MsSceneState_Field() { MapID = PlayDataManager.PlayerData.CurMapID };
				}

			}
		}
		else if (prm.next_scene == (int)NEXT_SCENE.TO_BATTLE)
		{
			// Example: with a pre-boss event, the chain is Event, then a Battle whose LastScene is
			// this dungeon, since the event's end falls back to its LastScene. The flags then give
			// is_show_boss_name true, disable_boss_event true and need_encount_in_event false.
			// Without such an event, and with is_event_boss_battle and is_mimic false, the battle
			// follows directly, with disable_boss_event false and need_encount_in_event true.
			bool is_btl_pre_evt = !string.IsNullOrEmpty(prm.pre_boss_btl_evt_id);

			//ボス戦前イベントがあるなら、イベント後にバトルへ進む
			if (is_btl_pre_evt)
			{
				MsSceneState_Event st = new MsSceneState_Event();
				st.EventID = prm.pre_boss_btl_evt_id;
				st.LastScene = new MsSceneState_Battle();
				((MsSceneState_Battle)st.LastScene).LastScene = this;

				to_scene = st;
			}
			else
			{
				to_scene = new MsSceneState_Battle();
				((MsSceneState_Battle)to_scene).LastScene = this;
			}

			BattleManager.SetupParam btl_setup_param = new BattleManager.SetupParam();
			btl_setup_param.BtlType = BattleManager.BTL_TYPE.DUNGEON;
			btl_setup_param.is_event_battle = prm.is_event_boss_battle;
			btl_setup_param.is_show_boss_name = is_btl_pre_evt;
			btl_setup_param.disable_boss_event = (is_btl_pre_evt || prm.is_event_boss_battle);
			btl_setup_param.need_encount_in_event = (!prm.is_mimic && !is_btl_pre_evt);
			btl_setup_param.dlg_start += prm.action;
			if (prm.is_gold_root)
			{
				btl_setup_param.btl_attr = btl_setup_param.btl_attr | 1u;
			}

			// When enemies are given, ecount_items must hold at least three entries, read at
			// indices 0, 1 and 2.
			if (prm.ecount_enemys != null)
			{
				btl_setup_param.SetEncountInfo(prm.encount_id, prm.ecount_enemys);
				btl_setup_param.SetBoostInfo(prm.ecount_boosts);
				btl_setup_param.item_idx = prm.drop_item_enemy_idx;
				btl_setup_param.srare_item_info = prm.ecount_items[0]; //大当たりアイテム
				btl_setup_param.rare_item_info = prm.ecount_items[1]; //当たりアイテム
				btl_setup_param.normal_item_info = prm.ecount_items[2];  //そのほか
				btl_setup_param.tudura_info = prm.ecount_tudura_item;  //つづらアイテム
				btl_setup_param.encount_roulette = prm.ecount_fairy_roulette;  //妖精ルーレット
				btl_setup_param.encount_bonus_drop = prm.ecount_bonus_drop;
			}
			else
			{
				btl_setup_param.SetEncountInfo(prm.encount_id);
			}

			//最後にはいった敵
			PlayDataManager.DungeonStatus.LastEncountID = prm.encount_id;

			BattleManager.SetupBattleParam(btl_setup_param);
		}
		else if (prm.next_scene == (int)NEXT_SCENE.TO_PICKING)
		{
			to_scene = new MsSceneState_Picking();
			((MsSceneState_Picking)to_scene).LastScene = this;
			// For a negative picking_type, the table, type and level fall back to 0, Mine and 0
			// instead of the encounter values.
			if(prm.picking_type >= 0)
			{
				PickingManager.SetItemTable((ulong)prm.encount_id);
				PickingManager.SetPickingType((PickingManager.PickingType)prm.picking_type);
				PickingManager.SetPickPointLv(prm.picking_lv);
			}
			else
			{
				PickingManager.SetItemTable(0);
				PickingManager.SetPickingType(PickingManager.PickingType.Mine);
				PickingManager.SetPickPointLv(0);
			}
		}
		else if (prm.next_scene == (int)NEXT_SCENE.TO_EVENT)
		{
			to_scene = new MsSceneState_Event();
			((MsSceneState_Event)to_scene).LastScene = this;
		}
		else if (prm.next_scene == (int)NEXT_SCENE.DEBUG_RELOAD)
		{
			// Builds a fresh dungeon state with the same return scene, map and point, so the
			// dungeon runs its whole load sequence again.
			to_scene = new MsSceneState_Dungeon();
			((MsSceneState_Dungeon)to_scene).LastScene = LastScene;
			((MsSceneState_Dungeon)to_scene).MapID = MapID;
			((MsSceneState_Dungeon)to_scene).PointID = PointID;
		}
		else if (prm.next_scene == (int)NEXT_SCENE.TO_TRIAL_END)
		{
			to_scene = new MsSceneState_TrialEnd();
		}
		else if (prm.next_scene == (int)NEXT_SCENE.TO_CAMP)
		{
			// This dungeon is both LastScene and ParentScene, so the camp's RequestEndScene
			// returns to this same instance, which Reset has prepared for reloading.
			to_scene = new MsSceneState_Camp() { LastScene = this, ParentScene = this, MainMapID = prm.main_map_id, ToEventSelect = false };
		}
		else if (prm.next_scene == (int)NEXT_SCENE.TO_TOWN)
		{
			to_scene = new MsSceneState_Town()
			{
				MapID = PlayDataManager.PlayerData.CurMapID,
				SpotType = PlayDataManager.PlayerData.CurTownSpot
			};
		}

		//Memo:処理がない場合ハング





		if (to_scene != null)
		{
			// Menus stay locked from here until EndScene finishes and Reset unlocks them. For a
			// next_scene value that matches no branch, nothing is reserved and the menus keep
			// their current state.
			SetMenuStateDisable(true);
			CheckShowBanner(to_scene, false);
			SceneManager.ReserveNextScene(to_scene);
		}
	}
	/// <summary>
	/// Reset runs only once base.EndScene reports the scene ended, so the flags are not cleared
	/// while the exit is still in progress.
	/// </summary>
	public override bool EndScene()
	{
		bool is_end = base.EndScene();
		if (is_end)
		{
			Reset();
		}
		return is_end;
	}
	public override void OnUnloadScene()
	{
		base.OnUnloadScene();
	}
}
