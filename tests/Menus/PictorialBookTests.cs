using Xunit;

// The picture book lists the monsters the chara table lets appear in it, all of them or one
// type through the filter, in the table's book order.
[Collection("Menus")]
public class PictorialBookTests
{
	[Fact]
	public void BookListsShownMonstersInBookOrderAndFiltersByType()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		ScriptInterpreter.ClearCallbackOnDecrypt();		// the table here is plain, not encrypted
		int beast = (int)GDSCharaConfig.MONSTER_TYPE.BEAST, fairy = (int)GDSCharaConfig.MONSTER_TYPE.FAIRY;
		GameDataManager.CharaConfig.Build(ParamBin.Make(
			new object[] { "MONSTER_BASE_LIST_BEG", 3 },
			new object[] { "MONSTER_BASE", 101, "name_101", "desc_101", beast, "m101", 0, 30, 0 },
			new object[] { "MONSTER_BASE", 102, "name_102", "desc_102", fairy, "m102", 0, 10, 0 },
			new object[] { "MONSTER_BASE", 103, "name_103", "desc_103", beast, "m103", 1, 5, 0 }));	// hidden from the book

		Assert.Equal(new uint[] { 102, 101 }, PictorialBookMonsterData.CreateMonsterList(GDSCharaConfig.MONSTER_TYPE.NONE));
		Assert.Equal(new uint[] { 101 }, PictorialBookMonsterData.CreateMonsterList(GDSCharaConfig.MONSTER_TYPE.BEAST));
	}
}
