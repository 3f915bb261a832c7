using System.Collections;
using Net;
using UnityEngine;
using Xunit;

// Items the server keeps: a talk event's key item outlasts the battle result that puts the server's
// key items back in the bag, and an EXP book used from the bag adds its exp on the server, where
// the gain is read back. An item used with no target goes to the server without one.
[Collection("Menus")]
public class ItemUseTests
{
	/// <summary>A character made on the server (Aoi, a witch at level 1) and fetched back as the save-data fetch does.</summary>
	internal static void MakeCharacter()
	{
		AvatarStoredAction.RequestParam_update_avatar avatar = new AvatarStoredAction.RequestParam_update_avatar();
		avatar.char_name = "Aoi";
		avatar.job = ApiCommonData.JobType.Witch;
		Assert.True(ActionApi.AvatarStored_update_avatarResponse(NetScene.Run(ActionApi.AvatarStored_update_avatar(avatar))).is_ok);
		GnGetSaveData fetch = new GnGetSaveData();
		fetch.InitGetAllSaveData();
		PlayDataManager.NetworkSystemData.svGamedataSync = 0;
		IEnumerator run = fetch.GetAllSaveData();
		Assert.True(NetScene.RunUntil(() => !run.MoveNext()));
		Assert.False(fetch.HasError);
	}

	[Fact]
	public void TalkEventsCraftingToolOutlastsTheNextBattle()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			uint tool = MenuMake.MAKE_ITEM_ID[0];
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_IMPORTANT_LIST_BEG", 1 },
				new object[] { "ITEM_IMPORTANT", (int)tool, "name_tool", "desc_tool", 1, 1, 1, 0, 0, 0, 0, 1 }));
			GameObject go = new GameObject("MenuTalk");
			go.SetActive(false);                 // the talk window is not built here
			MenuTalk talk = go.AddComponent<MenuTalk>();

			talk.AddItemResult(tool, 1);
			IEnumerator sent = talk.RequestGetItem(null);
			Assert.True(NetScene.RunUntil(() => !sent.MoveNext()));
			Assert.True(MenuMake.IsMakeEnable(0));

			var won = new BattleEncounterStoredAction.RequestParam_battle_result { hp = new[] { 30 }, mp = new[] { 10 }, dices = new[] { 1, 2, 3 } };
			IEnumerator result = MenuGameDataUtil.RequestBattleResultToNetwork(won, 0, 0, null);
			Assert.True(NetScene.RunUntil(() => !result.MoveNext()));
			Assert.Equal(1u, PlayDataManager.InventoryStatus.GetItemNum(tool));
			Assert.True(MenuMake.IsMakeEnable(0));
		}
	}

	// A talk event's item given with a negative count adds as many as the count's size, the
	// number that is reported to the server, not a count that fills the bag.
	[Fact]
	public void TalkItemWithANegativeCountAddsItsSize()
	{
		const int HERB = 20100025;      // a herb no other test keeps
		EngineLoop.Reset();
		ItemListTests.EmptyBagAndHerb(HERB);
		GameObject go = new GameObject("MenuTalk");
		go.SetActive(false);                 // the talk window is not built here
		MenuTalk talk = go.AddComponent<MenuTalk>();

		talk.AddItemResult(HERB, -2);
		MenuTalk.ClearRequest();             // nothing is sent here
		Assert.Equal(2u, PlayDataManager.InventoryStatus.GetItemNum(HERB));
	}

	[Fact]
	public void ExpBookAddsItsExpToTheJobOnTheServer()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			MakeCharacter();
			const int BOOK = 20900010;
			server.Keep("item_exp", "{\"" + BOOK + "\":30}");
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
				new object[] { "ITEM_CONSUME", BOOK, "name_book", "desc_book", 1, 99, 99, 0, 0, 10, 5, 1, 0 },
				new object[] { "ITEM_CONSUME_EFFECT", (int)GDSItemConfig.EFFECT_TYPE.EXP, 30, 0, 0, 0, 0 }));
			INVENTORY_HANDLE book = PlayDataManager.InventoryStatus.AddItem(BOOK)[0];

			IEnumerator use = MenuGameDataUtil.UseItemCoroutine(book, PlayDataManager.PlayerData.PlayerStatus);
			Assert.True(NetScene.RunUntil(() => !use.MoveNext()));
			Assert.Equal(30u, MenuGameDataUtil.s_GettingExp);
			Assert.Equal("30", server.Held("players." + libgss.Network.instance.playerId + ".data.GameData.battle_job.status.witch.exp").ToString());
			Assert.Equal(0u, PlayDataManager.InventoryStatus.GetItemNum(BOOK));
		}
	}

	[Fact]
	public void ItemUsedWithNoTargetIsSentToTheServer()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			bool is_ok = false;
			IEnumerator use = MenuGameDataUtil.SendItemUseCoroutine(20100031, 1, null, (b) => { is_ok = b; });
			Assert.True(NetScene.RunUntil(() => !use.MoveNext()));
			Assert.True(is_ok);
		}
	}
}
