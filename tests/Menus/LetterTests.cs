using System.Collections;
using System.IO;
using Xunit;

// Letters from the server: the letter texts come as the Message master, the player's letters
// from message_list, a letter opened is read with its text, and a letter's gift is taken from the
// server (get_gift): equipment held there, paid coins refused. Letters from the game data: the
// town's "new letter" mark asks LetterUtil whether any letter that the list would show is still
// unread, and the letter screen moves a letter's read phase from 0 to 1 when it is opened (and to
// 3 when it is deleted).
[Collection("Menus")]
public class LetterTests
{
	static void Setup()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		ScriptInterpreter.ClearCallbackOnDecrypt();		// the table here is plain, not encrypted
		GameDataManager.LetterConfig.Build(ParamBin.Make(
			new object[] { "LETTER_INFO_LIST_BEG", 2 },
			new object[] { "LETTER_INFO", 1, 100100, "ltr_t1", "ltr_b1", 0, 5 },
			new object[] { "LETTER_INFO", 2, 100200, "ltr_t2", "ltr_b2", 0, 6 }));
		PlayDataManager.LetterStatus.SetReadPhase(5, 0);
		PlayDataManager.LetterStatus.SetReadPhase(6, 0);
	}

	[Fact]
	public void ServerLetterIsListedAndReadWithItsText()
	{
		using (ServerFixture server = new ServerFixture()) {
			File.WriteAllText(Path.Combine(Path.Combine(server.AssetsDir, "masters"), "Message.json"),
				"{\"version\":\"1\",\"documents\":[{\"message_id\":7,\"message_kind\":1,\"title\":\"Welcome\",\"message\":\"Hello there\"}]}");
			TitleScreenTests.OpenScene(server);
			server.Keep("players." + libgss.Network.instance.playerId + ".data.Messages", "[[7,1]]");
			GameDataManager.LetterConfig.Build(ParamBin.Make(new object[] { "LETTER_INFO_LIST_BEG", 0 }));
			IEnumerator status = MenuGameDataUtil.UpdateLetterStatus(false);
			Assert.True(NetScene.RunUntil(() => !status.MoveNext()));

			UnityEngine.GameObject go = new UnityEngine.GameObject("Letter");
			go.SetActive(false);                 // the screen's Start (its resources) is not run here
			Letter letter = Prefab.Fill(go.AddComponent<Letter>());
			foreach (string button in new[] { "m_ReceivePresentButton", "m_PresentOnReadBackButton", "m_PresentOffReadBackButton", "m_DeleteButton" }) {
				Wiring.Get<MenuCommonButton>(letter, button).gameObject.AddComponent<UnityEngine.BoxCollider>();
			}
			IEnumerator build = (IEnumerator)Wiring.Call(letter, "RebuildItemInfo");
			Assert.True(NetScene.RunUntil(() => !build.MoveNext()));
			Letter.MENU_ITEM_INFO item = Assert.Single(letter.m_ItemInfo);
			Assert.Equal("Welcome", item.title_str);
			Assert.True(PlayDataManager.LetterStatus.HasNotRead);

			letter.m_CurrentItemInfo = item;
			IEnumerator read = (IEnumerator)Wiring.Call(letter, "BeginRead");
			Assert.True(NetScene.RunUntil(() => !read.MoveNext()));
			Assert.Equal("Hello there", letter.m_CurrentMemoText);
			Assert.True(PlayDataManager.LetterStatus.SearchData(7).read);
			Assert.False(PlayDataManager.LetterStatus.HasNotRead);
		}
	}

	[Fact]
	public void OpeningEveryLetterClearsTheNewLetterMark()
	{
		Setup();
		GDSLetterConfig.Item first = GameDataManager.LetterConfig.SearchMessage(1);
		Assert.False(LetterUtil.GetGDSLetterItemRead(first));
		Assert.True(LetterUtil.HasGDSLetterNotRead());

		PlayDataManager.LetterStatus.SetReadPhase(first.read_index, 1);
		Assert.True(LetterUtil.GetGDSLetterItemRead(first));
		Assert.True(LetterUtil.HasGDSLetterNotRead());

		PlayDataManager.LetterStatus.SetReadPhase(GameDataManager.LetterConfig.SearchMessage(2).read_index, 3);
		Assert.False(LetterUtil.HasGDSLetterNotRead());
	}

	[Fact]
	public void LetterHelmIsHeldUnderItsOwnIdAndNotOfferedAgainWhileCoinsAreRefused()
	{
		const uint HELM = 50100002;      // a helm no other test keeps
		using (ServerFixture server = new ServerFixture()) {
			File.WriteAllText(Path.Combine(Path.Combine(server.AssetsDir, "masters"), "Message.json"), "{\"version\":\"2\",\"documents\":["   // a version the client doesn't hold yet
				+ "{\"message_id\":8,\"message_kind\":2,\"title\":\"Helm\",\"message\":\"For you\",\"gift_item\":[{\"id\":" + HELM + ",\"num\":1}]},"
				+ "{\"message_id\":9,\"message_kind\":2,\"title\":\"Coins\",\"message\":\"For you\",\"gift_item\":[{\"id\":10100011,\"num\":5,\"coin_type\":\"ios\"}]}]}");
			TitleScreenTests.OpenScene(server);
			server.Keep("players." + libgss.Network.instance.playerId + ".data.Messages", "[[8,1],[9,1]]");
			GameDataManager.LetterConfig.Build(ParamBin.Make(new object[] { "LETTER_INFO_LIST_BEG", 0 }));
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_EQUIP_LIST_BEG", 1 },
				new object[] { "ITEM_EQUIP", (int)HELM, "name_helm", "desc_helm", 1, 99, 1, 0, 0, 50, 20, 1,
					"helm", 0, 0, 0, 0, 0, 7, 0, 0, 10, 0, 0, 0, 0, 0, 0 }));
			PlayDataManager.UpgradeInvLimit(PlayDataManager.INV_LIMIT.EQUIP, 100);     // the player's bag has room for it
			IEnumerator status = MenuGameDataUtil.UpdateLetterStatus(false);
			Assert.True(NetScene.RunUntil(() => !status.MoveNext()));

			UnityEngine.GameObject go = new UnityEngine.GameObject("Letter");
			go.SetActive(false);
			Letter letter = Prefab.Fill(go.AddComponent<Letter>(), 1);
			letter.enabled = false;              // the screen's Start (its resources) is not run here
			go.SetActive(true);                  // its receiving coroutines run
			foreach (string button in new[] { "m_ReceivePresentButton", "m_PresentOnReadBackButton", "m_PresentOffReadBackButton", "m_DeleteButton" }) {
				Wiring.Get<MenuCommonButton>(letter, button).gameObject.AddComponent<UnityEngine.BoxCollider>();
			}
			IEnumerator build = (IEnumerator)Wiring.Call(letter, "RebuildItemInfo");
			Assert.True(NetScene.RunUntil(() => !build.MoveNext()));
			Assert.Equal(2, letter.m_ItemInfo.Count);
			bool refused = false;
			foreach (Letter.MENU_ITEM_INFO item in letter.m_ItemInfo) {
				letter.m_CurrentItemInfo = item;
				IEnumerator receive = (IEnumerator)Wiring.Call(letter, "PlayReceivePresent");
				Assert.True(NetScene.RunUntil(() => { refused |= NetScene.TapError(); return !receive.MoveNext(); }));
			}
			Assert.True(refused);                // the coins, paid for, are refused

			INVENTORY_HANDLE[] helm = PlayDataManager.InventoryStatus.SearchHandle(HELM);
			Assert.Single(helm);
			Assert.Equal((string)server.Held("players." + libgss.Network.instance.playerId + ".data.GameData.common_item.pouch.equipment")[0]["id"],
				PlayDataManager.InventoryStatus.GetEquipData(helm[0]).srv_id);
			build = (IEnumerator)Wiring.Call(letter, "RebuildItemInfo");
			Assert.True(NetScene.RunUntil(() => !build.MoveNext()));
			Assert.Equal(new[] { 9 }, letter.m_ItemInfo.FindAll(x => x.IsPresent()).ConvertAll(x => x.message_id));
		}
	}
}
