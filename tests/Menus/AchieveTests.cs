using System.Collections;
using Xunit;

// Achievements as the battle and the friend screen feed them: the table comes from the achieve
// config script, GDDAchieveStatus counts the events under the names their callers use, and the
// achievement screen claims the reward of a reached stage from the stand-in server.
[Collection("Menus")]
public class AchieveTests
{
	const uint ACHIEVE_ID = 7;

	static GDDAchieveStatus Setup(int _purpose, uint _need, int _param = 0)
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		ScriptInterpreter.ClearCallbackOnDecrypt();		// the tables here are plain, not encrypted
		GameDataManager.AchieveConfig.Build(ParamBin.Make(
			new object[] { "ACHIVE_DATA_LIST_BEG", 1 },
			new object[] { "ACHIVE_DATA", (int)ACHIEVE_ID, 1, _purpose, 0, _param, 0, 0, 0 },
			new object[] { "ACHIVE_DATA_DETAIL_LIST_BEG", 1 },
			new object[] { "ACHIVE_DATA_DETAIL", 1, 1, (int)_need, "ico", 0, 0 }));
		return new GDDAchieveStatus();
	}

	[Fact]
	public void RareDropsWonInBattleReachTheStageAndItsRewardIsClaimed()
	{
		GDDAchieveStatus status = Setup(0x1f, 2);		// [31] レアドロップ入手

		status.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.RARE_WIN);
		Assert.False(status.IsAchievement(ACHIEVE_ID, 1));
		Assert.False(status.HasCompletePurpose);

		status.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.RARE_WIN);
		Assert.Equal(2u, status.RareDropNum);
		Assert.True(status.IsAchievement(ACHIEVE_ID, 1));
		Assert.True(status.HasCompletePurpose);

		status.SetReciveRewardItem(ACHIEVE_ID, 1);
		Assert.True(status.IsReciveRewardItem(ACHIEVE_ID, 1));
		Assert.False(status.HasCompletePurpose);
		Assert.Null(status.GetCurrentDetail(ACHIEVE_ID));
	}

	[Fact]
	public void EventsWhileTheTableIsBuiltAreDropped()
	{
		GDDAchieveStatus status = Setup(0x1e, 1);		// [30] 通常ドロップ入手
		status.IsBuilding = true;
		status.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.COMMON_WIN, 5u);
		status.IsBuilding = false;
		Assert.Equal(0u, status.NormalDropNum);

		status.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.COMMON_WIN, 5u);
		Assert.Equal(5u, status.NormalDropNum);
	}

	[Fact]
	public void FriendCountIsSetToTheTotalNotAdded()
	{
		GDDAchieveStatus status = Setup(0x3d, 3);		// [61] 仲間の所持数
		status.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.FRIEND_POINT, 2);
		status.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.FRIEND_POINT, 2);
		Assert.Equal(2u, status.FriendNum);
		Assert.False(status.IsAchievement(ACHIEVE_ID, 1));

		status.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.FRIEND_POINT, 3);
		Assert.True(status.IsAchievement(ACHIEVE_ID, 1));
	}

	// A grand boss win by a job, its count given as a plain int, counts toward that job's stage.
	[Fact]
	public void GrandBossWinsCountedAsAnIntReachTheJobsStage()
	{
		GDDAchieveStatus status = Setup(0x0c, 3, (int)GameDataCommon.JOB.MAGE);		// [12] the job's grand boss wins
		status.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.JOB_GRANDBOSS_BATTLE_WIN, GameDataCommon.JOB.MAGE, 3);
		Assert.True(status.IsAchievement(ACHIEVE_ID, 1));
	}

	// Two armor recipes held, a head piece's (type 1) and a body piece's (type 2), the body made
	// three times and the head once.
	const int HEAD_RECIPE = 250100977, BODY_RECIPE = 250200977;
	static void MakeArmors()
	{
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		GameDataManager.ItemConfig.Build(ParamBin.Make(
			new object[] { "ITEM_RECIPE_LIST_BEG", 2 },
			new object[] { "ITEM_RECIPE", HEAD_RECIPE, "name_head", "desc_head", 1, 1, 1, 0, 0, 10, 5, 1, 0, 0 },
			new object[] { "ITEM_RECIPE", BODY_RECIPE, "name_body", "desc_body", 1, 1, 1, 0, 0, 10, 5, 1, 0, 0 }));
		foreach (int recipe in new[] { HEAD_RECIPE, BODY_RECIPE }) {
			if (PlayDataManager.InventoryStatus.GetItemNum((uint)recipe) == 0) { PlayDataManager.InventoryStatus.AddItem((uint)recipe); }
		}
		PlayDataManager.PlayerData.ProductNum[HEAD_RECIPE] = new Crypt.cint(1);
		PlayDataManager.PlayerData.ProductNum[BODY_RECIPE] = new Crypt.cint(3);
	}

	// A stage with no armor category counts every armor made from the recipes held.
	[Fact]
	public void ArmorsMadeFromHeldRecipesReachTheArmorStage()
	{
		GDDAchieveStatus status = Setup(0x12, 4);		// [18] armor made, any category
		MakeArmors();
		Assert.True(status.IsAchievement(ACHIEVE_ID, 1));
	}

	// A stage for head pieces counts only the head pieces made, not the body pieces.
	[Fact]
	public void AHeadPieceStageCountsOnlyTheHeadPiecesMade()
	{
		GDDAchieveStatus status = Setup(0x12, 2, (int)GDSItemConfig.TYPE.HEAD);		// [18] armor made, head pieces
		MakeArmors();
		Assert.False(status.IsAchievement(ACHIEVE_ID, 1));

		PlayDataManager.PlayerData.ProductNum[HEAD_RECIPE] = new Crypt.cint(2);
		Assert.True(status.IsAchievement(ACHIEVE_ID, 1));
	}

	// A stage for swords (type 3) counts the swords made from a sword recipe held.
	[Fact]
	public void SwordsMadeFromAHeldRecipeReachTheSwordStage()
	{
		const int SWORD_RECIPE = 240300977;
		GDDAchieveStatus status = Setup(0x11, 2, (int)GDSItemConfig.TYPE.SWORD);		// [17] weapons made, swords
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		GameDataManager.ItemConfig.Build(ParamBin.Make(
			new object[] { "ITEM_RECIPE_LIST_BEG", 1 },
			new object[] { "ITEM_RECIPE", SWORD_RECIPE, "name_sword", "desc_sword", 1, 1, 1, 0, 0, 10, 5, 1, 0, 0 }));
		if (PlayDataManager.InventoryStatus.GetItemNum(SWORD_RECIPE) == 0) { PlayDataManager.InventoryStatus.AddItem(SWORD_RECIPE); }
		PlayDataManager.PlayerData.ProductNum[SWORD_RECIPE] = new Crypt.cint(2);
		Assert.True(status.IsAchievement(ACHIEVE_ID, 1));
	}

	// A stage naming a dungeon's rank is reached once that rank is cleared, rank 2 as rank 1.
	[Fact]
	public void ClearingTheSecondRankOfADungeonReachesItsStage()
	{
		const uint DUNGEON = 9107;
		GDDAchieveStatus status = Setup(0x16, 2, (int)DUNGEON);		// [22] the dungeon, rank 2
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		DungeonState state = new DungeonState();
		state.RankList = new[] { new DungeonState.Rank { Id = 1, IsClearedOnce = true }, new DungeonState.Rank { Id = 2, IsClearedOnce = false } };
		PlayDataManager.DungeonStatus.SetDungeonState(DUNGEON, state);
		Assert.False(status.IsAchievement(ACHIEVE_ID, 1));

		state.SearchRank(2).AddClearCount();
		status.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.FORMED_FLOOR_ARREGEN);
		Assert.True(status.IsAchievement(ACHIEVE_ID, 1));
		Assert.True(status.HasCompletePurpose);
	}

	// The purpose screen's path: an entry whose side quest is not yet taken (no story status)
	// gets its icon, shown as not reached, and ends the path.
	[Fact]
	public void PurposePathShowsASideQuestNotYetTakenAsNotReached()
	{
		const uint STORY = 10100001, SIDE = 20100001;
		UnityEngine.EngineLoop.Reset();
		new UnityEngine.GameObject("GameManager").AddComponent<GameManager>();
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		ScriptInterpreter.ClearCallbackOnDecrypt();
		GameDataManager.QuestConfig.Build(ParamBin.Make(
			new object[] { "QUEST_INFO_LIST_BEG", 2 },
			new object[] { "QUEST_INFO", (int)STORY, "title", 1010100 },
			new object[] { "QUEST_INFO", (int)SIDE, "title", 1010100 }));
		PlayDataManager.QuestStatus.CreateStatusList();
		GameDataManager.AchieveConfig.Build(ParamBin.Make(
			new object[] { "EASY_ACHIEVE_DATA_LIST_BEG", 2 },
			new object[] { "EASY_ACHIEVE_DATA", 1, (int)STORY, 0, "", 0, 0 },
			new object[] { "EASY_ACHIEVE_DATA", 2, (int)SIDE, 0, "", 100, 0 },
			new object[] { "EASY_ACHIEVE_DATA_CHILD", (int)SIDE }));
		UnityEngine.GameObject holder = new UnityEngine.GameObject("Loaded");
		holder.SetActive(false);
		Prefab.Fill(Prefab.Loaded(holder, "TouchWaitWindow").AddComponent<MenuTouchWaitWindow>());
		UnityEngine.GameObject go = new UnityEngine.GameObject("Purpose");
		go.SetActive(false);
		MenuPurpose menu = Prefab.Fill(go.AddComponent<MenuPurpose>(), 1);
		UnityEngine.GameObject button = Wiring.Child(Wiring.Get<UnityEngine.GameObject>(menu, "m_IconTemplate"), "btn");
		button.AddComponent<MenuCommonButton>();
		button.AddComponent<UnityEngine.BoxCollider>();
		Wiring.Child(button, "icon").AddComponent<UISprite>();
		go.SetActive(true);

		UnityEngine.Transform icons = Wiring.Get<UnityEngine.GameObject>(menu, "m_IconParent").transform;
		Assert.True(UnityEngine.EngineLoop.RunUntil(() => icons.Find("icon_01") != null, 60));
		Assert.Equal("btn_s_s00", icons.Find("icon_01").GetComponentInChildren<UISprite>().spriteName);
		// The loads this scene runs end here, so none is left in flight for the tests after this one.
		Assert.True(UnityEngine.EngineLoop.RunUntil(() => AssetLoader.GetLoadNum() == 0, 300));
	}

	[Fact]
	public void StageRewardComesFromTheServerAndAStageWithNoneHeldIsRefused()
	{
		const int HERB = 20100020;      // a herb no other test keeps
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			server.Keep("achievement_rewards", "{\"100000701\":[{\"id\":\"020100020\",\"num\":2}]}");
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
				new object[] { "ITEM_CONSUME", HERB, "name_herb", "desc_herb", 1, 99, 99, 0, 0, 10, 5, 1, 0 }));
			GameDataManager.AchieveConfig.Build(ParamBin.Make(
				new object[] { "ACHIVE_DATA_LIST_BEG", 1 },
				new object[] { "ACHIVE_DATA", (int)ACHIEVE_ID, 1, 0x1f, 0, 0, 0, 0, 0 },
				new object[] { "ACHIVE_DATA_DETAIL_LIST_BEG", 2 },
				new object[] { "ACHIVE_DATA_DETAIL", 1, 1, 2, "ico", 0, 0 },
				new object[] { "ACHIVE_DATA_DETAIL_REWARD_ITEM_ARRAY", HERB, 2, 0, 0, 0, 0, 0, 0, 0, 0 },
				new object[] { "ACHIVE_DATA_DETAIL", 2, 2, 4, "ico", 0, 0 },
				new object[] { "ACHIVE_DATA_DETAIL_REWARD_ITEM_ARRAY", HERB, 3, 0, 0, 0, 0, 0, 0, 0, 0 }));
			UnityEngine.GameObject go = new UnityEngine.GameObject("Achieve");
			go.SetActive(false);                 // the screen itself is not built here
			MenuAchieve menu = go.AddComponent<MenuAchieve>();
			uint herbs = PlayDataManager.InventoryStatus.GetItemNum(HERB);
			bool ok = false;

			IEnumerator claim = (IEnumerator)Wiring.Call(menu, "RequestAchieveClear", ACHIEVE_ID, 1u, (System.Action<bool>)(x => ok = x));
			Assert.True(NetScene.RunUntil(() => !claim.MoveNext()));
			Assert.True(ok);
			Assert.Equal(herbs + 2, PlayDataManager.InventoryStatus.GetItemNum(HERB));
			Assert.True(PlayDataManager.AchieveStatus.IsReciveRewardItem(ACHIEVE_ID, 1));

			claim = (IEnumerator)Wiring.Call(menu, "RequestAchieveClear", ACHIEVE_ID, 2u, (System.Action<bool>)(x => ok = x));
			bool shown = false;
			Assert.True(NetScene.RunUntil(() => { shown |= NetScene.TapError(); return !claim.MoveNext(); }));
			Assert.True(shown);
			Assert.False(ok);
			Assert.Equal(herbs + 2, PlayDataManager.InventoryStatus.GetItemNum(HERB));
			Assert.False(PlayDataManager.AchieveStatus.IsReciveRewardItem(ACHIEVE_ID, 2));
		}
	}
}
