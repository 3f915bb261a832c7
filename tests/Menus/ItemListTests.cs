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
}
