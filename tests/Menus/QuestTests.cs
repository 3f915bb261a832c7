using System.Collections;
using Xunit;

// Quest acceptance as the quest card shows it: each accept condition names a kind (fame, a
// crafting or gathering skill, a job) and a level, checked against the player's status. A talk's
// quest requests (MenuTalk.RequestQuest) report an accepted story quest's progress and its clear
// to the stand-in server, which pays the reward.
[Collection("Menus")]
public class QuestTests
{
	[Fact]
	public void FameConditionAboveThePlayerIsRefusedWithTheShortfall()
	{
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		byte fame = PlayDataManager.PlayerData.PlayerStatus.FameLv;
		int diff;

		Assert.True(QuestUtil.CheckAcceptCond(new GDSQuestConfig.AcceptCond(GDSQuestConfig.ACCEPT_COND_TYPE.FAME, fame), out diff));
		Assert.Equal(0, diff);
		Assert.False(QuestUtil.CheckAcceptCond(new GDSQuestConfig.AcceptCond(GDSQuestConfig.ACCEPT_COND_TYPE.FAME, (byte)(fame + 2)), out diff));
		Assert.Equal(-2, diff);
	}

	// A quest asking one fame level more than the player has is still found in town (its card
	// then refuses it), while one asking three levels more stays hidden.
	[Fact]
	public void QuestSlightlyAboveThePlayersFameIsFoundButOneFarAboveIsNot()
	{
		const uint NEAR = 10100011, FAR = 10100012;
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		byte fame = PlayDataManager.PlayerData.PlayerStatus.FameLv;
		var quests = new System.Collections.Generic.List<object[]> { new object[] { "QUEST_INFO_LIST_BEG", 2 } };
		foreach (uint id in new[] { NEAR, FAR }) {
			quests.Add(new object[] { "QUEST_INFO", (int)id, "title", 1010100 });
			quests.Add(new object[] { "QUEST_INFO_ACCEPT_COND", (int)GDSQuestConfig.ACCEPT_COND_TYPE.FAME, fame + (id == NEAR ? 1 : 3), 0, 0 });
			quests.Add(new object[] { "QUEST_INFO_PHASE_LIST_BEG", 1 });
			quests.Add(new object[] { "QUEST_INFO_PHASE", 1 });
			quests.Add(new object[] { "QUEST_INFO_PHASE_LIST_END" });
		}
		GameDataManager.QuestConfig.Build(ParamBin.Make(quests.ToArray()));
		PlayDataManager.QuestStatus.CreateStatusList();

		GameDataManager.QuestConfig.UpdateOpenCondition();
		Assert.Equal(GDDQuestStatus.PHASE.OPEN, PlayDataManager.QuestStatus.GetBaseStatus(NEAR).PhaseType);
		Assert.False(QuestUtil.CheckAcceptCond(GameDataManager.QuestConfig.SearchQuestConfig(NEAR) as GDSQuestConfig.Quest));
		Assert.Equal(GDDQuestStatus.PHASE.NONE, PlayDataManager.QuestStatus.GetBaseStatus(FAR).PhaseType);
	}

	// An update reserved for a quest that is no longer under way has nothing to send: it is
	// dropped, and saving, held back while it waited, goes on again.
	[Fact]
	public void UpdateForAQuestNoLongerUnderWayIsDroppedAndSavingGoesOn()
	{
		const uint QUEST = 10100013;
		UnityEngine.EngineLoop.Reset();
		new UnityEngine.GameObject("SaveData").AddComponent<SaveData>();
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		GameDataManager.QuestConfig.Build(ParamBin.Make(
			new object[] { "QUEST_INFO_LIST_BEG", 1 },
			new object[] { "QUEST_INFO", (int)QUEST, "title", 1010100 },
			new object[] { "QUEST_INFO_PHASE_LIST_BEG", 1 },
			new object[] { "QUEST_INFO_PHASE", 1 },
			new object[] { "QUEST_INFO_PHASE_LIST_END" }));
		PlayDataManager.QuestStatus.ClearRequest();
		PlayDataManager.QuestStatus.CreateStatusList();
		PlayDataManager.IsEnableQuestUpdateRequest = true;     // as after the login
		QuestUtil.ReserveRequest(GDDQuestStatus.RequestInfo.Type.Update, QUEST);
		Assert.False(SaveData.IsEnableFlush());

		bool? ok = null;
		IEnumerator run = QuestUtil.RequestUpdate(x => ok = x);
		while (run.MoveNext()) { }
		Assert.True(ok);
		Assert.Equal(0, QuestUtil.GetReserveRequestNum());
		Assert.True(SaveData.IsEnableFlush());
	}

	[Fact]
	public void ConditionTypeSplitsIntoItsKindAndIndex()
	{
		GDSQuestConfig.ACCEPT_COND_TYPE kind;
		int idx;
		QuestUtil.ConvAcceptCondTypeToSomeTypeIdx(GDSQuestConfig.ACCEPT_COND_TYPE.PICK_DIG, out kind, out idx);
		Assert.Equal(GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_PICK, kind);
		Assert.Equal(2, idx);

		QuestUtil.ConvAcceptCondTypeToSomeTypeIdx(GDSQuestConfig.ACCEPT_COND_TYPE.JOB_MAGE, out kind, out idx);
		Assert.Equal(GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_JOB, kind);
		Assert.Equal((int)GameDataCommon.JOB.MAGE, idx);

		QuestUtil.ConvAcceptCondTypeToSomeTypeIdx(GDSQuestConfig.ACCEPT_COND_TYPE.FAME, out kind, out idx);
		Assert.Equal(GDSQuestConfig.ACCEPT_COND_TYPE.FAME, kind);
		Assert.Equal(0, idx);
	}

	[Fact]
	public void StoryQuestAcceptedUpdatedAndReportedIsPaidAndKeptCleared()
	{
		const uint QUEST = 10100001, OTHER = 10100002, SWORD = 40100001;
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			server.Keep("quest_towns", "{\"" + QUEST + "\":\"1010100\"}");
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_EQUIP_LIST_BEG", 1 },
				new object[] { "ITEM_EQUIP", (int)SWORD, "name_sword", "desc_sword", 1, 99, 1, 0, 0, 50, 20, 1,
					"sword", 0, 0, 0, 0, 0, 7, 0, 0, 10, 0, 0, 0, 0, 0, 0 }));
			var quests = new System.Collections.Generic.List<object[]> { new object[] { "QUEST_INFO_LIST_BEG", 2 } };
			foreach (uint id in new[] { QUEST, OTHER }) {
				quests.Add(new object[] { "QUEST_INFO", (int)id, "title", 1010100 });
				quests.Add(new object[] { "QUEST_INFO_MEMBER_LIST_BEG", 1 });
				quests.Add(new object[] { "QUEST_INFO_MEMBER", (int)GDSQuestConfig.NPC_TYPE.REQUEST, 1001 });
				quests.Add(new object[] { "QUEST_INFO_PHASE_LIST_BEG", 2 });
				quests.Add(new object[] { "QUEST_INFO_PHASE", 1 });
				quests.Add(new object[] { "QUEST_INFO_PHASE", 2 });
				quests.Add(new object[] { "QUEST_INFO_PHASE_LIST_END" });
				quests.Add(new object[] { "QUEST_INFO_REWARD_LIST_BEG", 2 });
				quests.Add(new object[] { "QUEST_INFO_REWARD", (int)GDSQuestConfig.REWARD_TYPE.MONEY, 0, 100 });
				quests.Add(new object[] { "QUEST_INFO_REWARD", (int)GDSQuestConfig.REWARD_TYPE.ITEM, (int)SWORD, 1 });
			}
			GameDataManager.QuestConfig.Build(ParamBin.Make(quests.ToArray()));
			PlayDataManager.QuestStatus.ClearRequest();
			PlayDataManager.QuestStatus.CreateStatusList();
			MenuTalk talk = new UnityEngine.GameObject("Talk").AddComponent<MenuTalk>();
			System.Func<bool> request = () => {
				IEnumerator run = talk.RequestQuest(null);
				return NetScene.RunUntil(() => { talk.Coroutine.MoveNext(); return !run.MoveNext(); });
			};
			string status = "players." + libgss.Network.instance.playerId + ".data.GameData.quest_status.";

			// accepted and a phase done; the other quest, never accepted, sends no update
			Assert.NotNull(GameDataManager.QuestConfig.AddActiveQuest(QUEST));
			QuestUtil.ReserveRequest(GDDQuestStatus.RequestInfo.Type.Update, QUEST);
			QuestUtil.ReserveRequest(GDDQuestStatus.RequestInfo.Type.Update, OTHER);
			Assert.True(request());
			Assert.Equal(2 << 16, (int)server.Held(status + QUEST + ".phase.phase_no"));
			Assert.Null(server.Held(status + OTHER));

			// read back as the login reads it, the quest is still held
			Net.ActionTask read = new Net.ActionTask();
			NetTaskData.SetTaskQuestStatus(read);
			int task = Net.TaskPlayer.RegistTask(read);
			Assert.True(NetScene.RunUntil(() => Net.TaskPlayer.IsEndTask(task)));
			Assert.NotNull(PlayDataManager.QuestStatus.SearchActiveStatus(QUEST));

			// reported: the gold and the sword come from the server
			Assert.True(GameDataManager.QuestConfig.RemoveActiveQuest(QUEST, true));
			Assert.True(request());
			Assert.Equal(100, PlayDataManager.PlayerData.Money);
			INVENTORY_HANDLE[] sword = PlayDataManager.InventoryStatus.SearchHandle(SWORD);
			Assert.Single(sword);
			Assert.Equal((string)server.Held("players." + libgss.Network.instance.playerId + ".data.GameData.common_item.pouch.equipment")[0]["id"],
				PlayDataManager.InventoryStatus.GetEquipData(sword[0]).srv_id);
			Assert.Equal("cleared", (string)server.Held(status + QUEST + ".status"));
			Assert.Equal(1, (int)server.Held(status + QUEST + ".clear_count"));
		}
	}
}
