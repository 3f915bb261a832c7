using UnityEngine;
using Xunit;

// The item list's tabs: each item category belongs to one tab, and each tab gathers its items
// from the inventory through the matching aggregate, keeping the over-capacity and bank flags;
// and the prize list's item status window.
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

	// An empty bag, and an item table of one herb (_herb) that stacks to 99.
	internal static void EmptyBagAndHerb(int _herb)
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		PlayDataManager.DeleteInstance();
		new PlayDataManager();
		GameDataManager.ItemConfig.Build(ParamBin.Make(
			new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
			new object[] { "ITEM_CONSUME", _herb, "name_herb", "desc_herb", 1, 99, 99, 0, 0, 10, 5, 1, 0 }));
	}

	// A stack split in a full bag: the split part goes to the over-capacity list and leaves the
	// stack, so the herbs held stay as many as before.
	[Fact]
	public void StackSplitInAFullBagMovesItsPartToTheOverList()
	{
		const int HERB = 20100021;      // a herb no other test keeps
		EmptyBagAndHerb(HERB);
		GDDInventoryStatus inv = PlayDataManager.InventoryStatus;
		INVENTORY_HANDLE stack = inv.AddItem(HERB, 10)[0];
		inv.SetInvCategoryLimitNum(GDDInventoryStatus.INV_CATEGORY.NORMAL, 1);     // the bag is full

		inv.DivideItem(stack, 3);
		Assert.Equal(7u, inv.GetNormalData(stack).stack_num);
		Assert.Equal(3u, inv.GetOverItemNum(HERB));
	}

	// A second item tapped while the first one's status window shows: the window, refilled with
	// the second item, stays visible.
	[Fact]
	public void SecondItemTappedWhileTheStatusShowsKeepsTheWindowVisible()
	{
		const int HERB = 20100022, SALVE = 20100023;
		EngineLoop.Reset();
		new GameObject("GameManager").AddComponent<GameManager>();	// runs the icons' loads, so none is left for the next test
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		GameDataManager.ItemConfig.Build(ParamBin.Make(
			new object[] { "ITEM_CONSUME_LIST_BEG", 2 },
			new object[] { "ITEM_CONSUME", HERB, "name_herb", "desc_herb", 1, 99, 99, 1, 0, 10, 5, 1, 0 },
			new object[] { "ITEM_CONSUME", SALVE, "name_salve", "desc_salve", 1, 99, 99, 1, 0, 10, 5, 1, 0 }));
		Prefab.Make<IconManager>("IconManager");
		GameObject shelf = new GameObject("Prefabs");
		shelf.SetActive(false);
		Prefab.Fill(Prefab.Loaded(shelf, "ItemList").AddComponent<MenuItemListProperty>(), 2);
		MainMenuItemStatus prefab = Prefab.Loaded(shelf, "MainMenuItemStatus").AddComponent<MainMenuItemStatus>();
		Wiring.Set(prefab, "m_EffIcon", new UISprite[1]);
		Wiring.Set(prefab, "m_EffLabel", new UILabel[1]);
		Wiring.Set(prefab, "m_SetEffLabel", new UILabel[1]);
		Prefab.Fill(prefab, 2);
		MenuCommonAnimation fade = Wiring.Get<UIPanel>(prefab, "m_EquipPanel").gameObject.AddComponent<MenuCommonAnimation>();
		Wiring.Set(fade, "m_AutoStartOnEnable", false);
		Wiring.Set(fade, "m_PlayList", new[] { MenuCommonAnimation.AnimationType.ExpandFadeIn01, MenuCommonAnimation.AnimationType.ReductionFadeOut01 });
		Wiring.Get<MenuCommonButton>(prefab, "m_CancelButton").gameObject.SetActive(false);

		MenuItemList list = MenuResourceManager.CreateGameObject<MenuItemList>("ItemList");
		list.Setup(MenuItemList.CollectRareRank(new uint[] { HERB, SALVE }));
		list.Show();
		Assert.True(EngineLoop.RunUntil(() => list.IsPlaying && !Wiring.Get<bool>(list, "m_is_animating"), 300));
		Wiring.Call(list, "OnButtonClick", Wiring.Child(new GameObject("000"), "Icon"));
		MainMenuItemStatus status = Wiring.Get<MainMenuItemStatus>(list, "m_item_status");
		Assert.True(EngineLoop.RunUntil(() => status.IsVisible && !status.IsPlaying, 300));

		Wiring.Call(list, "OnButtonClick", Wiring.Child(new GameObject("001"), "Icon"));
		EngineLoop.Run(30);
		Assert.True(status.IsVisible);
		Assert.Equal(1f, status.Alpha);
		Assert.True(EngineLoop.RunUntil(() => AssetLoader.GetLoadNum() == 0, 300));
	}
}
