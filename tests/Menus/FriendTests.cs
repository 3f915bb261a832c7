using Xunit;

// The main menu marks the friend button as new while a present waits or friend requests have
// come in, but only once the friend menu has been opened to the player.
[Collection("Menus")]
public class FriendTests
{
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
