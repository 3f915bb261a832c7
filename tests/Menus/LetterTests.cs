using System.Collections;
using System.IO;
using Xunit;

// Letters from the server: the letter texts come as the Message master, the player's letters
// from message_list, and a letter opened is read with its text. Letters from the game data: the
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
}
