using System.Collections;
using UnityEngine;
using Xunit;

// The friend menu: its lists come from the stand-in server, and the main menu marks the friend
// button as new while a present waits or friend requests have come in, but only once the friend
// menu has been opened to the player.
[Collection("Menus")]
public class FriendTests
{
	[Fact]
	public void FriendListAndRequestsComeFromTheServer()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			string data = "players." + libgss.Network.instance.playerId + ".data.";
			server.Keep(data + "Friends", "[{\"player_id\":\"p2\",\"name\":\"Rin\",\"level\":12,"
				+ "\"present\":{\"item_type\":\"consumption\",\"item\":{\"020100010\":1}}}]");
			server.Keep(data + "FriendRequests", "[{\"player_id\":\"p3\",\"name\":\"Kai\"}]");
			GameObject go = new GameObject("MenuFriend");
			go.SetActive(false);                 // the menu's screen is not built here
			MenuFriend menu = go.AddComponent<MenuFriend>();

			IEnumerator list = (IEnumerator)Wiring.Call(menu, "ReceiveFriendDataList", MenuFriend.Mode.Friend);
			Assert.True(NetScene.RunUntil(() => !list.MoveNext()));
			MenuFriend.FriendInfoSet[] friends = Wiring.Get<MenuFriend.FriendInfoSet[]>(menu, "m_friend_data_list");
			Assert.Equal("Rin", Assert.Single(friends).m_info.name);
			Assert.Equal(20100010, friends[0].m_present.consume.item_cd);
			Assert.True(PlayDataManager.FriendStatus.HasNotReceive);

			IEnumerator applied = (IEnumerator)Wiring.Call(menu, "ReceiveAppliedNum", (System.Action<int>)null);
			Assert.True(NetScene.RunUntil(() => !applied.MoveNext()));
			Assert.Equal(1u, PlayDataManager.FriendStatus.HasNewFriendApplyNum);
		}
	}

	// A friend's status asked for when the friend's data can't be had (the server finds no such
	// player): nothing opens and the friend screen stays up.
	[Fact]
	public void StatusOfAFriendWhoseDataCannotBeHadLeavesTheScreenUp()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			server.Keep("players." + libgss.Network.instance.playerId + ".data.Friends", "[{\"player_id\":\"p2\",\"name\":\"Rin\",\"level\":12}]");
			GameObject go = new GameObject("MenuFriend");
			go.SetActive(false);                 // the menu's screen is not built here
			MenuFriend menu = Prefab.Fill(go.AddComponent<MenuFriend>());
			IEnumerator list = (IEnumerator)Wiring.Call(menu, "ReceiveFriendDataList", MenuFriend.Mode.Friend);
			Assert.True(NetScene.RunUntil(() => !list.MoveNext()));

			IEnumerator status = (IEnumerator)Wiring.Call(menu, "ViewStatus", 0);
			Coroutiner steps = Wiring.Get<Coroutiner>(menu, "m_coroutiner");
			Assert.True(NetScene.RunUntil(() => { steps.MoveNext(); return !status.MoveNext(); }));
			Assert.True(Wiring.Get<UIRoot>(menu, "m_root").gameObject.activeSelf);
		}
	}

	[Fact]
	public void NewMarkNeedsSomethingPendingAndTheFriendButtonEnabled()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		ScriptInterpreter.ClearCallbackOnDecrypt();		// the table here is plain, not encrypted
		string key = "main_menu_enable_" + ((int)MenuBug.MenuButtonType.Frined).ToString("d3");
		GameDataManager.FlagConfig.Build(ParamBin.Make(
			new object[] { "LOCAL_BIT_FLAG_LIST_BEG", 1 },
			new object[] { "LOCAL_BIT_FLAG", key, 3 }));
		GDDFriendStatus friend = PlayDataManager.FriendStatus;
		friend.HasNotReceive = false;
		friend.HasNewFriendApplyNum = 2;

		PlayDataManager.FlagStatus.SetLocalBitFlag(key, false);
		Assert.False(friend.HasNewCheck);

		PlayDataManager.FlagStatus.SetLocalBitFlag(key, true);
		Assert.True(friend.HasNewCheck);

		friend.HasNewFriendApplyNum = 0;
		Assert.False(friend.HasNewCheck);
		friend.HasNotReceive = true;
		Assert.True(friend.HasNewCheck);
	}

	// Searching by invitation code finds the character holding it; the player's own code finds the
	// player, and the menu says so.
	[Fact]
	public void SearchFindsTheCharacterOfACodeAndTheOwnCodeIsTheSelf()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			ItemUseTests.MakeCharacter();
			server.Keep("players.p2", "{\"auth_token\":\"t2\",\"data\":{\"GameData\":{\"invitation_code\":\"100000009\","
				+ "\"avatar_information\":{\"char_name\":\"Rin\"},\"content\":{\"level\":12,\"job\":\"warrior\"},\"bar_message\":\"Hi\"}}}");
			GameDataManager.SystemText.Build(ParamBin.Make(new object[] { "TEXT_INFO", "friend_search_self", 0, "That is you" }));
			GameObject shelf = new GameObject("Loaded");
			shelf.SetActive(false);
			Prefab.Fill(Prefab.Loaded(shelf, "MessageWindow").AddComponent<MenuMessageWindow>());
			Prefab.Loaded(shelf, MenuMessageWindow.MENU_NAME_NEXT_ICON);
			GameObject go = new GameObject("MenuFriend");
			go.SetActive(false);                 // the menu's screen is not built here
			MenuFriend menu = Prefab.Fill(go.AddComponent<MenuFriend>());
			Wiring.Set(menu, "m_friend_max", 10);    // the status card's count, read as the menu opens

			IEnumerator search = (IEnumerator)Wiring.Call(menu, "SearchPlayer", "100000009");
			Assert.True(NetScene.RunUntil(() => !search.MoveNext()));
			MenuFriend.FriendInfoSet found = Assert.Single(Wiring.Get<MenuFriend.FriendInfoSet[]>(menu, "m_friend_data_list"));
			Assert.Equal("p2", found.m_info.player_id);
			Assert.Equal("Rin", found.m_info.name);
			Assert.Equal(12, found.m_info.level);
			Assert.Equal(Net.ApiCommonData.JobType.Warrior, found.m_info.job);
			Assert.Equal("Hi", found.m_info.bar_message);

			Wiring.Get<UILabel>(menu, "m_label_input_code").text = PlayDataManager.PlayerData.InvitationCode;
			Wiring.Call(menu, "OnClick_Search");
			Coroutiner steps = Wiring.Get<Coroutiner>(menu, "m_coroutiner");
			MenuMessageWindow shown = null;
			Assert.True(NetScene.RunUntil(() => { steps.MoveNext(); return (shown = Object.FindObjectOfType<MenuMessageWindow>()) != null && shown.IsShow; }));
			Assert.Equal("That is you", shown.WinText.text);
		}
	}
}
