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
}
