/*
 * Event scene state: requests the Event scene, plays event_id on the first BeginScene call, and
 * requests its own end once EventManager is neither busy nor playing. RequestEndScene then starts
 * a battle for a TO_BATTLE request, rebuilds a camp if the event came from one, or else returns to
 * LastScene or a new town.
 */
using UnityEngine;

public class MsSceneState_Event : MsSceneState_GameScene
{
	public ISceneState LastScene
	{
		get;set;
	}
	public string EventID
	{
		set { event_id = value; }
	}
	public enum NEXT_SCENE
	{
		TO_BATTLE = 0,
	}
	public class ChangeSceneParam
	{
		public int next_scene;
		public ulong encount_id;
		public bool is_event_battle;
	}

	bool is_end_load = false;
	bool is_load_scene = false;

	string event_id = string.Empty;

	public override string SceneName()
	{
		return "Event";
	}
	public override bool EndScene()
	{
		bool is_end = base.EndScene();
		return is_end;
	}
	public override void OnLoadScene()
	{
		base.OnLoadScene();
		MenuMainStatus.DisableMenu();
		NoticeBanner.SwitchActive(false, false, false);
		MenuBoost.SetPreset(MenuBoost.Preset.None);
		is_end_load = true;
	}
	public override bool BeginScene()
	{
		if (!is_load_scene)
		{
			//遷移
			SceneLoader.ChangeSceneParam pr_scene = new SceneLoader.ChangeSceneParam();
			pr_scene.DefaultSetting();

			pr_scene.is_need_fade_in = false;

			SceneManager.ChangeScene(SceneManager.SceneType.Event, pr_scene);

			is_load_scene = true;
			// With an empty event_id nothing is played, and UpdateScene never requests an end by
			// itself.
			if (!string.IsNullOrEmpty(event_id))
			{
				EventManager.PlayEvent(event_id);
			}
		}

		return is_end_load;
	}
	public override void UpdateScene()
	{
		base.UpdateScene();

		//イベントが終了した
		if (!string.IsNullOrEmpty(event_id) &&
			!EventManager.IsBusy && !EventManager.IsPlaying)
		{
			ChangeSceneParam pr_chng = new MsSceneState_Event.ChangeSceneParam();
			// -1 matches no NEXT_SCENE value, so RequestEndScene falls through to the camp,
			// LastScene or town branches. Clearing event_id keeps this request from repeating on
			// later frames.
			pr_chng.next_scene = -1;

			event_id = string.Empty;

			SceneManager.RequestEndScene(null, pr_chng);
		}
	}

	public override void RequestEndScene(GameObject go, object obj)
	{
		// obj must be a non-null ChangeSceneParam of this class; the cast throws for other types.
		MsSceneState_Event.ChangeSceneParam prm = (MsSceneState_Event.ChangeSceneParam)obj;

		ISceneState to_scene = null;

		if (prm.next_scene == (int)NEXT_SCENE.TO_BATTLE)
		{
			to_scene = new MsSceneState_Battle();
			((MsSceneState_Battle)to_scene).LastScene = LastScene;
			BattleManager.SetupParam btl_setup_param = new BattleManager.SetupParam();
			btl_setup_param.SetEncountInfo(prm.encount_id);
			btl_setup_param.is_event_battle = prm.is_event_battle;
			BattleManager.SetupBattleParam(btl_setup_param);
		}
		//キャンプからきたパターン
		else if(LastScene != null && LastScene.GetType() == typeof(MsSceneState_Camp))
		{
			to_scene = new MsSceneState_Camp()
			{
				LastScene = this,
				ParentScene = ((MsSceneState_Camp)LastScene).ParentScene,
				MainMapID = ((MsSceneState_Camp)LastScene).MainMapID,
				ToEventSelect = true
			};
		}
		//戻る
		else if (LastScene != null)
		{
			to_scene = LastScene;
		}
		else
		{
			to_scene = new MsSceneState_Town();
		}

		SceneManager.ReserveNextScene(to_scene);
	}
}
