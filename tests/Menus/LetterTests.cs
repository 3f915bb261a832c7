using Xunit;

// Letters from the game data: the town's "new letter" mark asks LetterUtil whether any letter
// that the list would show is still unread, and the letter screen moves a letter's read phase
// from 0 to 1 when it is opened (and to 3 when it is deleted).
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
