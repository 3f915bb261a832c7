using Xunit;

// Quest acceptance as the quest card shows it: each accept condition names a kind (fame, a
// crafting or gathering skill, a job) and a level, checked against the player's status.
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
}
