using System.Collections;
using Xunit;

// The shops: a shop's configuration read from its data, its lineup, its currency rules, and the paid
// purchase that the billing stand-in refuses.
[Collection("EngineLoop")]
public class ShopTests
{
	const int PIECE = 60300051;     // the memory piece the piece shop takes as currency

	static GDSShopConfig LoadShop(int _currency_type, int _currency_param)
	{
		new GameDataManager();
		GDSShopConfig shop = GameDataManager.ShopConfig;
		shop.Build(ParamBin.Make(
			new object[] { "SHOP_INFO" },
			new object[] { "SHOP_INFO_CURRENCY_LIST_BEG" },
			new object[] { "SHOP_INFO_CURRENCY", 0, 0 },
			new object[] { "SHOP_INFO_CURRENCY", _currency_type, _currency_param },
			new object[] { "SHOP_INFO_ITEM_LIST_BEG", 2 },
			new object[] { "SHOP_INFO_ITEM", 1001, 0, 0, 0, 30 },
			new object[] { "SHOP_INFO_ITEM", 1002, 5, 2001, 1, 120 }));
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
		Assert.Equal(2, lineup.GetItemListCount());
		Assert.Equal(new uint[] { 1001, 1002 }, System.Array.ConvertAll(lineup.ItemList, i => i.item_id));
		Assert.Equal(new uint[] { 30, 120 }, System.Array.ConvertAll(lineup.ItemList, i => i.price));
		Assert.Same(shop.Currency, lineup.Currency);

		// paying in an item makes it an exchange for that item
		Assert.True(ShopUtil.IsExchangeItem());
		Assert.Equal((uint)PIECE, ShopUtil.GetExhangeItem());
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
