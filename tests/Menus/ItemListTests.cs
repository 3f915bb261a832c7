using Xunit;

// The item list's tabs: each item category belongs to one tab, and each tab gathers its items
// from the inventory through the matching aggregate, keeping the over-capacity and bank flags.
[Collection("Menus")]
public class ItemListTests
{
	[Fact]
	public void CategoriesFallIntoTheirTabs()
	{
		Assert.Equal(DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER, MenuItemScript.GetItemInvAggType(GDSItemConfig.CATEGORY.CONSUME));
		Assert.Equal(DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE, MenuItemScript.GetItemInvAggType(GDSItemConfig.CATEGORY.RECIPE_WEAPON));
		Assert.Equal(DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT, MenuItemScript.GetItemInvAggType(GDSItemConfig.CATEGORY.QUEST));
		Assert.Equal(DefMenuItemScript.ITEM_INVAGG_TYPE.NONE, MenuItemScript.GetItemInvAggType(GDSItemConfig.CATEGORY.CHARGE));
	}

	[Fact]
	public void TabGathersItsAggregateKeepingOverAndBankFlags()
	{
		Assert.Equal(GDDInventoryAggregate.INVAGG_TYPE.RECOVER | GDDInventoryAggregate.INVAGG_TYPE.BANK,
			MenuItemScript.SearchInvAggType(DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER | DefMenuItemScript.ITEM_INVAGG_TYPE.BANK));
		Assert.Equal(GDDInventoryAggregate.INVAGG_TYPE.IMPORTANT | GDDInventoryAggregate.INVAGG_TYPE.OVER,
			MenuItemScript.SearchInvAggType(DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER));
		Assert.Equal(GDDInventoryAggregate.INVAGG_TYPE.NONE, MenuItemScript.SearchInvAggType(DefMenuItemScript.ITEM_INVAGG_TYPE.NONE));
	}

	// A stack split in a full bag: the split part goes to the over-capacity list and leaves the
	// stack, so the herbs held stay as many as before.
	[Fact]
	public void StackSplitInAFullBagMovesItsPartToTheOverList()
	{
		const int HERB = 20100021;      // a herb no other test keeps
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		PlayDataManager.DeleteInstance();
		new PlayDataManager();
		GameDataManager.ItemConfig.Build(ParamBin.Make(
			new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
			new object[] { "ITEM_CONSUME", HERB, "name_herb", "desc_herb", 1, 99, 99, 0, 0, 10, 5, 1, 0 }));
		GDDInventoryStatus inv = PlayDataManager.InventoryStatus;
		INVENTORY_HANDLE stack = inv.AddItem(HERB, 10)[0];
		inv.SetInvCategoryLimitNum(GDDInventoryStatus.INV_CATEGORY.NORMAL, 1);     // the bag is full

		inv.DivideItem(stack, 3);
		Assert.Equal(7u, inv.GetNormalData(stack).stack_num);
		Assert.Equal(3u, inv.GetOverItemNum(HERB));
	}
}
