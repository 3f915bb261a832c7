/*
 * Camp scene state: requests the Camp scene, waits for loaded game data, a loaded SceneLauncher
 * and a started FieldCamp, then hands FieldCamp the map ID and the event-select flag. On end the
 * ChangeCampParam decides the next state: an event that comes back here, the ParentScene, or a new
 * town. Dungeon builds camps with itself as ParentScene. Event rebuilds a camp with ToEventSelect
 * set, copying ParentScene and MainMapID from the camp it came from.
 */
using UnityEngine;

public class MsSceneState_Camp : MsSceneState_GameScene
{
	//キャンプ　ただのキャンプ
	//ダンジョン前キャンプ

	bool is_end_load = false;
	bool is_load_scene = false;

	//どのマップIDのキャンプから来ているのか
	string main_map_id = string.Empty;
	bool to_event_select = false;

	ISceneState parent_scene;
	ISceneState last_scene;

	public class ChangeCampParam
	{
		public bool to_event = false;
		public string event_name = string.Empty;
	}
	public string MainMapID
	{
		get { return main_map_id; }
		set { main_map_id = value; }
	}
	public bool ToEventSelect
	{
		get { return to_event_select; }
		set { to_event_select = value; }
	}
	public ISceneState ParentScene
	{
		get
		{
			return parent_scene;
		}
		set
		{
			parent_scene = value;
		}
	}
	public ISceneState LastScene
	{
		get
		{
			return last_scene;
		}
		set
		{
			last_scene = value;
		}
	}

	public override string SceneName()
	{
		return "Camp";
	}
	public override void OnLoadScene()
	{
		base.OnLoadScene();

		is_end_load = true;
		NoticeBanner.SwitchActive(false, false, false);
		NoticeBanner.SwitchActive(true, false, false);
		NoticeBanner.SetBaseText(NoticeBanner.MsgType.Camp);
		MenuMainStatus.EnableMenu();
		MenuMainStatus.UpdateMainStatusMenu(true);
		MenuBoost.SetPreset(MenuBoost.Preset.None);

		//お知らせ確認
		NoticeCheck.Request();
	}
	/// <summary>
	/// Called until it returns true, and only the first call requests the scene change. All four
	/// checks are redone on every call, so it waits for both the scene objects and any pending game
	/// data.
	/// </summary>
	public override bool BeginScene()
	{
		if (!is_load_scene)
		{
			SceneLoader.ChangeSceneParam pr_scene = new SceneLoader.ChangeSceneParam();
			pr_scene.DefaultSetting();

				pr_scene.is_need_bgm_fade_out = false;

			pr_scene.is_need_fade_in = false;

			SceneManager.ChangeScene(SceneManager.SceneType.Camp, pr_scene);
			is_load_scene = true;
			SaveData.EnableSave();
		}

		bool is_game_data_loaded = false;
		if (!GameDataManager.IsLoadingGameData)
		{
			is_game_data_loaded = true;
		}

		bool is_fieldscript_start = false;
		bool is_scene_loaded = false;
		GameObject root_go = SceneManager.GetActiveSceneRootGameObject();
		if (root_go != null)
		{
			SceneLauncher launcher = root_go.GetComponentInChildren<SceneLauncher>();
			if (launcher != null && launcher.IsLoaded)
			{
				is_scene_loaded = true;
			}

			FieldCamp scene_script = root_go.GetComponentInChildren<FieldCamp>();
			if (scene_script != null)
			{
				is_fieldscript_start = scene_script.IsStarted;
			}
		}
		return (is_end_load && is_game_data_loaded && is_scene_loaded && is_fieldscript_start);
	}
	public override void BeginSceneNow()
	{
		GameObject root_go = SceneManager.GetActiveSceneRootGameObject();
		if (root_go != null)
		{
			MenuPlayerStatus player_menu = root_go.GetComponentInChildren<MenuPlayerStatus>();
			if (player_menu != null)
			{
				player_menu.SetupPlayerNum(2);
				player_menu.ChangeActivePlayer(0, true);
			}

			FieldCamp scene_script = root_go.GetComponentInChildren<FieldCamp>();
			if (scene_script != null)
			{
				scene_script.MainMapID = MainMapID;
				scene_script.ToEventSelect = ToEventSelect;
			}
		}
	}
	public override bool EndScene()
	{
		bool is_end = base.EndScene();
		return is_end;
	}

	public override void RequestEndScene(GameObject go, object obj)
	{
		// obj must be a non-null ChangeCampParam: another type makes the cast throw, and null
		// fails on prm.to_event.
		MsSceneState_Camp.ChangeCampParam prm = (MsSceneState_Camp.ChangeCampParam)obj;

		ISceneState to_scene = null;
		if (prm.to_event)
		{
			// The event gets this camp as LastScene, so when it ends Event builds a fresh camp
			// with ToEventSelect true rather than reusing this one.
			to_scene = new MsSceneState_Event()
			{
				EventID = prm.event_name,
				LastScene = this
			};
		}
		else if(ParentScene != null)
		{
			to_scene = ParentScene;
		}
		else
		{
			to_scene = new MsSceneState_Town();
		}

		SceneManager.ReserveNextScene(to_scene);
	}
}
