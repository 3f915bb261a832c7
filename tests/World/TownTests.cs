using Xunit;

// The town: its spots read from the town data, the facility each one opens, and the institutions'
// purchase state.
[Collection("EngineLoop")]
public class TownTests
{
	const uint TOWN = 1010100;

	static GDSTownConfig LoadTown()
	{
		var town = new GDSTownConfig();
		town.Build(ParamBin.Make(
			new object[] { "TOWN_INFO_LIST_BEG", 1 },
			new object[] { "TOWN_INFO", (int)TOWN },
			new object[] { "TOWN_INFO_SPOT_LIST_BEG", 4 },
			new object[] { "TOWN_INFO_SPOT", 1010101, (int)GDSTownConfig.SPOT_TYPE.POST, 0, "bn_bar", 1, 100f, 200f, 0 },
			new object[] { "TOWN_INFO_SPOT", 1010102, (int)GDSTownConfig.SPOT_TYPE.LOT_LOADER, 0, "bn_lot", 1, 300f, 200f, 0 },
			new object[] { "TOWN_INFO_SPOT", 1010103, (int)GDSTownConfig.SPOT_TYPE.KAGEMAIMAI, 0, "bn_turtle", 2, 100f, 400f, 1 },
			new object[] { "TOWN_INFO_SPOT", 1010104, (int)GDSTownConfig.SPOT_TYPE.PLAZA, 0, "bn_plaza", 1, 500f, 300f, 0 },
			new object[] { "TOWN_INFO_LIST_END" }));
		return town;
	}

	[Fact]
	public void TownDataLaysOutTheBarLotteryInstitutionAndPlaza()
	{
		GDSTownConfig.Town town = LoadTown().SearchTown(TOWN);
		Assert.Equal(4, town.SpotCnt);
		Assert.Equal(2, town.page_num);

		// each facility is found by the spot type the town screen opens it with
		Assert.Equal(1010101u, town.SearchSpot(GDSTownConfig.SPOT_TYPE.POST).map_id);
		Assert.Equal(1010102u, town.SearchSpot(GDSTownConfig.SPOT_TYPE.LOT_LOADER).map_id);
		Assert.Equal(1010104u, town.SearchSpot(GDSTownConfig.SPOT_TYPE.PLAZA).map_id);
		GDSTownConfig.Spot turtle = town.SearchSpot(GDSTownConfig.SPOT_TYPE.TURTLE);
		Assert.True(turtle.sub_spot);
		// a second page shifts the spot by one screen width; y grows downward
		Assert.Equal(new UnityEngine.Vector2(740f, -400f), turtle.pos);
		Assert.Equal(2, town.GetSpotIdx(GDSTownConfig.SPOT_TYPE.TURTLE));
	}

	[Fact]
	public void OnlyInstitutionsKeepAPurchase()
	{
		Assert.True(GDSTownConfig.IsInstituteSpot(GDSTownConfig.SPOT_TYPE.TURTLE));
		Assert.True(GDSTownConfig.IsInstituteSpot(GDSTownConfig.SPOT_TYPE.PRESENT));
		Assert.False(GDSTownConfig.IsInstituteSpot(GDSTownConfig.SPOT_TYPE.PLAZA));

		TownInstitution.SetPurchase(GDSTownConfig.SPOT_TYPE.AUCTION, true);
		Assert.True(TownInstitution.IsPurchase(GDSTownConfig.SPOT_TYPE.AUCTION));
		Assert.False(TownInstitution.IsPurchase(GDSTownConfig.SPOT_TYPE.MUSHROOM));
		Assert.NotEqual(new System.DateTime(), TownInstitution.GetTimePurchase(GDSTownConfig.SPOT_TYPE.AUCTION));

		// the plaza is no institution: setting it changes nothing
		TownInstitution.SetPurchase(GDSTownConfig.SPOT_TYPE.PLAZA, true);
		Assert.False(TownInstitution.IsPurchase(GDSTownConfig.SPOT_TYPE.PLAZA));
		TownInstitution.SetPurchase(GDSTownConfig.SPOT_TYPE.AUCTION, false);
		Assert.False(TownInstitution.IsPurchase(GDSTownConfig.SPOT_TYPE.AUCTION));
	}
}
