/*
 * Battle scene state: asks for the Battle scene without fade-out, fade-in or delayed delete,
 * reports ready once OnLoadScene has run, hands the battle manager the quest items still short of
 * their required count, and on end picks the next state. A loss sends play to a field at the last
 * town, first resetting the dungeon course or its haunt if the battle came from a dungeon. Any
 * other result returns to LastScene, or to a new town when there is none.
 */
using System.Collections.Generic;
using UnityEngine;

public class MsSceneState_Battle : MsSceneState_FieldBanner
{
	public ISceneState LastScene
	{
		get;set;
	}
	
	bool is_end_load = false;
	bool is_load_scene = false;

	public override string SceneName()
	{
		return "Battle";
	}
	public override void OnLoadScene()
	{
		base.OnLoadScene();

		is_end_load = true;

		MenuMainStatus.DisableMenu();
		NoticeBanner.SwitchActive(false, false, false);

		MenuBoost.SetPreset(MenuBoost.Preset.None);
	}
	/// <summary>
	/// May be called more than once; is_load_scene keeps the scene change and the save enabling to
	/// the first call, and the result stays false until OnLoadScene sets is_end_load.
	/// </summary>
	public override bool BeginScene()
	{
		if (!is_load_scene)
		{
			SceneLoader.ChangeSceneParam pr_scene = new SceneLoader.ChangeSceneParam();
			pr_scene.DefaultSetting();

			pr_scene.is_need_fade_out = false;
			pr_scene.is_delay_delete = false;
			pr_scene.is_need_fade_in = false;

			SceneManager.ChangeScene(SceneManager.SceneType.Battle, pr_scene);
			is_load_scene = true;
			SaveData.EnableSave();
		}

		return is_end_load;
	}
	public override void BeginSceneNow()
	{
		//クエストアイテム必要数=クエストアイテム所持数　なら、フラグを立てて、次回取得しに来ないようにする
		Dictionary<uint,uint> request_items = QuestUtil.GetRequestItemAll();
		List<uint> request_targets = new List<uint>();
		// Example: an item needed 3 times and held 2 is added; one held 3 or more times is left
		// out.
		foreach (uint item_id in request_items.Keys)
		{
			if (PlayDataManager.InventoryStatus.GetItemNum(item_id) < request_items[item_id])
			{
				request_targets.Add(item_id);
			}
		}
		BattleManager.SetQuestItemList(request_targets.ToArray());
	}

	public override bool EndScene()
	{
		return base.EndScene();
	}

	public override void RequestEndScene(GameObject go, object obj)
	{
		if (PlayDataManager.PlayerData.BattleResult == BattleManager.BattleResult.LOSE)
		{
			//負けているならフィールドに戻る
			ISceneState to_scene = new MsSceneState_Field() { MapID = PlayDataManager.PlayerData.LastTownID };

			//出戻りなので　時と場合で分岐する
			if (LastScene != null)
			{
				//ダンジョンを攻略中だった場合
				//負けたときには、チャートを初めから作り直し
				if (LastScene.SceneName() == "Dungeon")
				{
					// The cast below treats any scene named "Dungeon" as an MsSceneState_Dungeon,
					// which is the state that returns that name.
					if (!PlayDataManager.DungeonStatus.DungeonHaunt.IsEnable)
					{
						//仕掛けが有効でない場合は、チャート初期化
						DungeonScript.ResetDungeonCourcePoint(((MsSceneState_Dungeon)LastScene).MapID);
					}
					else
					{
						//仕掛けが有効な場合は仕掛けを初期化するのみ
						PlayDataManager.DungeonStatus.ResetDungeonHaunt();
					}	
				}
			}

			CheckShowBanner(to_scene, true);
			SceneManager.ReserveNextScene(to_scene);
			return;
		}

		//戻る
		if (LastScene != null)
		{
			CheckShowBanner(LastScene, true);
			SceneManager.ReserveNextScene(LastScene);
		}
		else
		{
			SceneManager.ReserveNextScene(new MsSceneState_Town());
		}
	}
}
