using System.Linq;
using Xunit;

// The title a player wears is three parts: word, particle, word. The title change lists offer
// the words and the particles from the achieve title table, each with the "no title" entry.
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
}
