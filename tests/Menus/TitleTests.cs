using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The title a player wears is three parts: word, particle, word. The title change lists offer
// the words and the particles from the achieve title table, each with the "no title" entry. The
// title screen asks the server for the items quest conditions left to hand over, and has it check
// the stacks in the bag.
[Collection("Menus")]
public class TitleTests
{
	static GDSAchieveTitleConfig Build()
	{
		ScriptInterpreter.ClearCallbackOnDecrypt();		// the table here is plain, not encrypted
		var config = new GDSAchieveTitleConfig();
		config.Build(ParamBin.Make(
			new object[] { "ACHIEVE_TITLE_DATA_LIST_BEG", 3 },
			new object[] { "ACHIEVE_TITLE_DATA", 103020, "name_103020", 1, 0, 1, 20 },
			new object[] { "ACHIEVE_TITLE_DATA", 101001, "name_101001", 1, 0, 1, 10 },
			new object[] { "ACHIEVE_TITLE_DATA", 203001, "name_203001", 1, 0, 1, 5 }));
		return config;
	}

	[Fact]
	public void TitleListsOfferWordsAndParticlesEachWithNoTitle()
	{
		GDSAchieveTitleConfig config = Build();
		Assert.Equal(new[] { GDSAchieveTitleConfig.NONE_ID, 101001, 103020 }, config.GetWordList().Select(x => x.ID));
		Assert.Equal(new[] { GDSAchieveTitleConfig.NONE_ID, 203001 }, config.GetConjunctList().Select(x => x.ID));
	}

	[Fact]
	public void TitleWithAnUnsetPartFallsBackToTheFirstTitle()
	{
		GDSAchieveTitleConfig config = Build();
		Assert.Equal(new[] { 101001, 203001, 103020 }, config.GetData(new uint[] { 101001, 203001, 103020 }).Select(x => x.ID));
		Assert.Equal(new[] { 103020, GDSAchieveTitleConfig.NONE_ID, GDSAchieveTitleConfig.NONE_ID }, config.GetData(new uint[] { 0, 203001, 101001 }).Select(x => x.ID));
	}

	[Fact]
	public void ConditionHelmRequestedAtTheTitleComesFromTheServer()
	{
		const uint HELM = 50100002, COIN = 10100011;      // a helm no other test keeps; the fairy coin
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
				new object[] { "ITEM_CONSUME", (int)COIN, "name_coin", "desc_coin", 1, 99, 99, 0, 0, 10, 5, 1, 0 },
				new object[] { "ITEM_EQUIP_LIST_BEG", 1 },
				new object[] { "ITEM_EQUIP", (int)HELM, "name_helm", "desc_helm", 1, 99, 1, 0, 0, 50, 20, 1,
					"helm", 0, 0, 0, 0, 0, 7, 0, 0, 10, 0, 0, 0, 0, 0, 0 }));
			PlayDataManager.QuestStatus.ClearCondItemList();
			PlayDataManager.QuestStatus.AddCondItem(HELM);
			UnityEngine.GameObject go = new UnityEngine.GameObject("TitleMenu");
			go.SetActive(false);                 // the title itself is not built here
			IEnumerator run = go.AddComponent<TitleScript>().RequestGetItem(null);
			Assert.True(NetScene.RunUntil(() => !run.MoveNext()));

			INVENTORY_HANDLE[] helm = PlayDataManager.InventoryStatus.SearchHandle(HELM);
			Assert.Single(helm);
			Assert.Equal((string)server.Held("players." + libgss.Network.instance.playerId + ".data.GameData.common_item.pouch.equipment")[0]["id"],
				PlayDataManager.InventoryStatus.GetEquipData(helm[0]).srv_id);

			// a fairy coin asked for is refused: none in the bag
			PlayDataManager.QuestStatus.ClearCondItemList();
			PlayDataManager.QuestStatus.AddCondItem(COIN);
			run = go.GetComponent<TitleScript>().RequestGetItem(null);
			bool refused = false;
			Assert.True(NetScene.RunUntil(() => { refused |= NetScene.TapError(); return !run.MoveNext(); }));
			Assert.True(refused);
			Assert.Null(PlayDataManager.InventoryStatus.SearchHandle(COIN));
		}
	}

	// Passes each request on to the transport, keeping its body.
	class Sent : libgss.IHttpClient
	{
		public readonly libgss.IHttpClient Inner = libgss.HttpClient.instance;
		public readonly List<string> Bodies = new List<string>();
		public void send(libgss.HttpRequest _req) { Bodies.Add(_req.requestData); Inner.send(_req); }
	}

	// The stack check sends the bag's items under consumption and its equipment under equipment.
	static string CheckStacks(params uint[] _items)
	{
		PlayDataManager.InventoryStatus.DeleteAll();
		foreach (uint item in _items) {
			PlayDataManager.InventoryStatus.AddItem(item, GDSItemConfig.IsEquip(item) ? 1u : 3u);
		}
		Sent sent = new Sent();
		libgss.HttpClient.resetInstance();
		libgss.HttpClient.setInstance(sent);
		IEnumerator run = MenuGameDataUtil.CheckItemStack();
		bool done = NetScene.RunUntil(() => !run.MoveNext());
		libgss.HttpClient.resetInstance();
		libgss.HttpClient.setInstance(sent.Inner);
		Assert.True(done);
		Assert.Equal(MenuGameDataUtil.NET_ERROR.NONE, MenuGameDataUtil.NetError);
		return sent.Bodies.Single(x => x.Contains("check_item_stack"));
	}

	[Fact]
	public void StackCheckAtTheTitleSendsHerbsAsItemsAndTheHelmAsEquipment()
	{
		const uint HERB = 20100031, HELM = 50100002, KEY = 61300091;
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
				new object[] { "ITEM_CONSUME", (int)HERB, "name_herb", "desc_herb", 1, 99, 99, 0, 0, 10, 5, 1, 0 },
				new object[] { "ITEM_EQUIP_LIST_BEG", 1 },
				new object[] { "ITEM_EQUIP", (int)HELM, "name_helm", "desc_helm", 1, 99, 1, 0, 0, 50, 20, 1,
					"helm", 0, 0, 0, 0, 0, 7, 0, 0, 10, 0, 0, 0, 0, 0, 0 },
				new object[] { "ITEM_IMPORTANT_LIST_BEG", 1 },
				new object[] { "ITEM_IMPORTANT", (int)KEY, "name_key", "desc_key", 1, 99, 99, 1, 0, 0, 0, 1 }));

			Assert.Contains("\"pouch\":{\"consumption\":[{\"020100031\":3}],\"equipment\":[{\"050100002\":1}]}", CheckStacks(HERB, HELM));
			Assert.Contains("\"consumption\":[{\"061300091\":3}]", CheckStacks(KEY));     // a key item, which has no overflow list, once
		}
	}
}
