/*
 * Picking scene state: requests the Picking scene without fade-out, reports ready once OnLoadScene
 * has run and a loaded SceneLauncher is found, then gives the scene's PickingManager the quest
 * items still held below their required count. The table, type and level are set on PickingManager
 * beforehand by the dungeon's TO_PICKING branch. On end it returns to LastScene or, without one,
 * to a new field state.
 */
using UnityEngine;
using System.Collections.Generic;

public class MsSceneState_Picking : MsSceneState_FieldBanner
{
	public ISceneState LastScene
	{
		get;
		set;
	}

	bool is_end_load = false;
	bool is_load_scene = false;

	public override string SceneName()
	{
		return "Picking";
	}
	public override void OnLoadScene()
	{
		base.OnLoadScene();

		is_end_load = true;
		MenuMainStatus.DisableMenu();
		NoticeBanner.SwitchActive(false, false, false);
		NoticeBanner.SwitchActive(true, false, false);
		NoticeBanner.SetBaseText(NoticeBanner.MsgType.POINT_1);
		MenuBoost.SetPreset(MenuBoost.Preset.None);
	}
	public override bool BeginScene()
	{
		if (!is_load_scene)
		{
			SceneLoader.ChangeSceneParam pr_scene = new SceneLoader.ChangeSceneParam();
			pr_scene.DefaultSetting();

			pr_scene.is_need_fade_out = false;

			SceneManager.ChangeScene(SceneManager.SceneType.Picking, pr_scene);
			is_load_scene = true;
			SaveData.EnableSave();
		}
		bool scene_ready = false;
		GameObject root_go = SceneManager.GetActiveSceneRootGameObject();
		if (root_go != null)
		{
			SceneLauncher launcher = root_go.GetComponentInChildren<SceneLauncher>();
			if( launcher != null && launcher.IsLoaded)
			{
				scene_ready = true;
			}
		}
		return (is_end_load && scene_ready);
	}
	public override void BeginSceneNow()
	{
		// Found by scene search rather than from the root object; if no PickingManager exists, no
		// targets are set.
		PickingManager manager = Object.FindObjectOfType<PickingManager>();
		if(manager != null)
		{
			//クエストアイテム必要数=クエストアイテム所持数　なら、フラグを立てて、次回取得しに来ないようにする
			Dictionary<uint, uint> request_items = QuestUtil.GetRequestItemAll();
			List<uint> request_targets = new List<uint>();
			foreach (uint item_id in request_items.Keys)
			{
				if (PlayDataManager.InventoryStatus.GetItemNum(item_id) < request_items[item_id])
				{
					request_targets.Add(item_id);
				}
			}
			manager.SetObtainTargetArray(request_targets.ToArray());
		}
	}

	/// <summary>
	/// obj is ignored; the exit depends only on LastScene.
	/// </summary>
	public override void RequestEndScene(GameObject go, object obj)
	{
		//戻る
		if(LastScene != null)
		{
			CheckShowBanner(LastScene, false);
			SceneManager.ReserveNextScene(LastScene);
		}
		else
		{
			ISceneState to_scene = new MsSceneState_Field();
			CheckShowBanner(to_scene, false);
			SceneManager.ReserveNextScene(to_scene);
		}
	}
}
