using System.Collections;
using Net;
using Xunit;

// The shops: a shop's configuration read from its data, its lineup, its currency rules, a purchase
// and a sale for gold against the stand-in server, and the paid purchase that the billing stand-in
// refuses.
[Collection("EngineLoop")]
public class ShopTests
{
	const int PIECE = 60300051;     // the memory piece the piece shop takes as currency
	const int HERB = 20100010;      // a consumable
	const int HELM = 50100003;      // armour, the server's to hand out; no other test holds it

	static GDSShopConfig LoadShop(int _currency_type, int _currency_param)
	{
		new GameDataManager();
		GDSShopConfig shop = GameDataManager.ShopConfig;
		shop.Build(ParamBin.Make(
			new object[] { "SHOP_INFO" },
			new object[] { "SHOP_INFO_CURRENCY_LIST_BEG" },
			new object[] { "SHOP_INFO_CURRENCY", 0, 0 },
			new object[] { "SHOP_INFO_CURRENCY", _currency_type, _currency_param },
			new object[] { "SHOP_INFO_ITEM_LIST_BEG", 3 },
			new object[] { "SHOP_INFO_ITEM", 1001, 0, 0, 0, 30 },
			new object[] { "SHOP_INFO_ITEM", HERB, 5, 2001, 1, 120 },
			new object[] { "SHOP_INFO_ITEM", HELM, 1, 0, 0, 50 }));
		return shop;
	}

	static void Run(IEnumerator _co)
	{
		while (_co.MoveNext()) { }
	}

	[Fact]
	public void PieceShopSellsItsWholeLineupForPieces()
	{
		GDSShopConfig shop = LoadShop(1, PIECE);

		var lineup = new ShopLineup();
		Run(lineup.Build((uint)MenuDefs.eSHOP_ID.SHOP_PIECE));
		Assert.Equal(3, lineup.GetItemListCount());
		Assert.Equal(new uint[] { 1001, HERB, HELM }, System.Array.ConvertAll(lineup.ItemList, i => i.item_id));
		Assert.Equal(new uint[] { 30, 120, 50 }, System.Array.ConvertAll(lineup.ItemList, i => i.price));
		Assert.Same(shop.Currency, lineup.Currency);

		// paying in an item makes it an exchange for that item
		Assert.True(ShopUtil.IsExchangeItem());
		Assert.Equal((uint)PIECE, ShopUtil.GetExhangeItem());
	}

	[Fact]
	public void ShopShowsTheServersLineupAndSellsForGold()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			uint shop_id = GDSShopConfig.GetShopId(10302010, 2);
			server.Keep("shops." + shop_id, "[{\"item_cd\":" + HERB + ",\"price\":120},{\"item_cd\":" + HELM + ",\"price\":50}]");
			server.Keep("sell_prices", "{\"" + HERB + "\":45,\"" + HELM + "\":20}");
			GDSShopConfig shop = LoadShop(0, 0);
			shop.ShopID = shop_id;
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
				new object[] { "ITEM_CONSUME", HERB, "name_herb", "desc_herb", 1, 99, 99, 0, 0, 10, 5, 1, 0 },
				new object[] { "ITEM_EQUIP_LIST_BEG", 1 },
				new object[] { "ITEM_EQUIP", HELM, "name_helm", "desc_helm", 1, 1, 1, 0, 0, 50, 20, 1,
					"helm", 0, 0, 0, 0, 0, 7, 0, 0, 10, 0, 0, 0, 0, 0, 0 }));
			CommonAction.RequestParam_common_update_field gold = new CommonAction.RequestParam_common_update_field();
			gold.update_field = "gold";
			gold.value = 300;
			Assert.True(NetScene.Run(ActionApi.CommonAction_common_update_field(gold)).success);

			var lineup = new ShopLineup();
			IEnumerator build = lineup.Build(shop_id);
			Assert.True(NetScene.RunUntil(() => !build.MoveNext()));
			Assert.Equal(new uint[] { HERB, HELM }, System.Array.ConvertAll(lineup.ItemList, i => i.item_id));

			IEnumerator buy = MenuGameDataUtil.ShopBuyCoroutine(HERB, 2, 240, lineup.Currency, 0);
			Assert.True(NetScene.RunUntil(() => !buy.MoveNext()));
			Assert.Equal(60, PlayDataManager.PlayerData.Money);
			Assert.Equal(2u, PlayDataManager.InventoryStatus.GetItemNum(HERB));

			ShopStoredAction.RequestParam_buy_item more = new ShopStoredAction.RequestParam_buy_item(shop_id, HERB, 1);
			ShopStoredAction.ResponseParam_buy_item refused = ActionApi.ShopStored_buy_itemResponse(NetScene.Run(ActionApi.ShopStored_buy_item(more)));
			Assert.False(refused.is_ok);
			Assert.Equal(NetErrorCode.ErrorCode.shop_not_enough_money, refused.error_code);

			// selling one back pays the server's sell price into the gold read back
			IEnumerator sell = MenuGameDataUtil.ShopSellCoroutine(PlayDataManager.InventoryStatus.SearchHandle(HERB)[0], 1, 45);
			Assert.True(NetScene.RunUntil(() => !sell.MoveNext()));
			Assert.Equal(105, PlayDataManager.PlayerData.Money);
			Assert.Equal(1u, PlayDataManager.InventoryStatus.GetItemNum(HERB));

			// bought armour comes from the server, in the bag under the own id the server holds it by
			buy = MenuGameDataUtil.ShopBuyCoroutine(HELM, 1, 50, lineup.Currency, 0);
			Assert.True(NetScene.RunUntil(() => !buy.MoveNext()));
			Assert.Equal(55, PlayDataManager.PlayerData.Money);
			INVENTORY_HANDLE[] helm = PlayDataManager.InventoryStatus.SearchHandle(HELM);
			Assert.Single(helm);
			LitJson.JsonData held = server.Held("players." + libgss.Network.instance.playerId + ".data.GameData.common_item.pouch.equipment");
			Assert.Equal(1, held.Count);
			Assert.Equal((string)held[0]["id"], PlayDataManager.InventoryStatus.GetEquipData(helm[0]).srv_id);

			sell = MenuGameDataUtil.ShopSellCoroutine(helm[0], 1, 20);
			Assert.True(NetScene.RunUntil(() => !sell.MoveNext()));
			Assert.Equal(75, PlayDataManager.PlayerData.Money);
			Assert.Equal(0u, PlayDataManager.InventoryStatus.GetItemNum(HELM));
			Assert.Equal(0, server.Held("players." + libgss.Network.instance.playerId + ".data.GameData.common_item.pouch.equipment").Count);
		}
	}

	[Fact]
	public void MoneyShopIsNoExchange()
	{
		LoadShop(0, 0);
		Assert.False(ShopUtil.IsExchangeItem());
		Assert.Equal(0u, ShopUtil.GetExhangeItem());
		Assert.Equal(10302010u * 10 + 2, GDSShopConfig.GetShopId(10302010, 2));
	}

	[Fact]
	public void ShopDataSetsPricesAndAtLeastOnePerUnit()
	{
		GDSShopConfig shop = LoadShop(1, PIECE);
		// the later currency line replaces the first
		Assert.Equal(1u, shop.Currency.type);
		// a unit of zero is sold as one; the bonus item rides along
		Assert.Equal(1u, shop.ItemList[0].item_num);
		Assert.Equal(5u, shop.ItemList[1].item_num);
		Assert.Equal(2001u, shop.ItemList[1].premium_item_id);
		Assert.Null(shop.ItemList[0].valid_cond);
	}

	// The shop's menu parts come loaded without their menu components: the shop gives up, and
	// the screen that opened it shows again.
	[Fact]
	public void ShopWhosePartsLackTheirMenusGivesBackTheScreenThatOpenedIt()
	{
		UnityEngine.EngineLoop.Reset();
		new UnityEngine.GameObject("GameManager").AddComponent<GameManager>();     // runs the game-data loads
		UnityEngine.GameObject holder = new UnityEngine.GameObject("Loaded");
		holder.SetActive(false);
		foreach (string name in new[] { ShopScript.ITEM_MENU_PREFAB, ShopScript.SHOP_SALE_ICON_PREFAB,
			ShopScript.SHOP_MENU_NUM_SELECT_PREFAB, ShopScript.PRIZE_IN_BAG_PREFAB }) {
			Prefab.Loaded(holder, name);
		}
		UnityEngine.GameObject town = new UnityEngine.GameObject("Town");
		ShopScript shop = new UnityEngine.GameObject("Shop").AddComponent<ShopScript>();

		shop.Run(ShopScript.SHOP_MODE.SELL, 1, town);
		Assert.True(UnityEngine.EngineLoop.RunUntil(() => !shop.IsBusy, 300));
		Assert.True(town.activeSelf);
	}

	[Fact]
	public void PaidItemIsRefusedByTheStore()
	{
		// the purchase manager stands in the first scene, as the start program puts it there
		new UnityEngine.GameObject("PurchaseManager").AddComponent<PurchaseManager>();
		PurchasePlugin.Setup();    // the store is up, and still nothing is paid for
		Assert.False(PurchaseManager.RequestPayment("fairy_coin_pack_1"));
		Assert.False(PurchaseManager.IsSuccessPayment());
	}
}
