/// <summary>
/// ショップユーティリティー関数群
/// </summary>
public class ShopUtil
{
	// API準拠
	const	int		STOCK_NUM_MAX		= 999999;
	public const uint MECOMARS_SHOP_ID	= 10302010;		//メコマルネの交換所ショップID

	//現在の支払いアイテムID
	public	static	uint	GetExhangeItem()
	{
		// Returns the paying item's ID for item currency, and 0 for any other currency type.
		if ( GameDataManager.ShopConfig.Currency.type == (uint)GDSShopConfig.CURRENCY_TYPE.ITEM )
		{
			return	GameDataManager.ShopConfig.Currency.param;
		}
		return	0;
	}
	
	//説明：現在の所持メモリチ
	public	static	int		GetCurrencyMoney()
	{
		//通貨が「道具」の場合
		if ( GameDataManager.ShopConfig.Currency.type == (uint)GDSShopConfig.CURRENCY_TYPE.ITEM )
		{
			// Item currency counts the held stock of that item, money currency returns the
			// player's Money, and any other type gives 0.
			return	(int)PlayDataManager.InventoryStatus.GetItemNum( GameDataManager.ShopConfig.Currency.param );
		}
		//通貨が「メモリン」の場合
		else if ( GameDataManager.ShopConfig.Currency.type == (uint)GDSShopConfig.CURRENCY_TYPE.MONEY )
		{
			return	PlayDataManager.PlayerData.Money;
		}
		
		return	0;
	}
	
	//説明：現在の所持数
	public	static	int		GetCurrencyMoneyNum()
	{
		//通貨が「道具」の場合
		if ( GameDataManager.ShopConfig.Currency.type == (uint)GDSShopConfig.CURRENCY_TYPE.ITEM )
		{
			int	num	= (int)PlayDataManager.InventoryStatus.GetItemNum( GameDataManager.ShopConfig.Currency.param );
			// Caps the item count at STOCK_NUM_MAX: holding 1,200,000 returns 999999. The money
			// branch returns MoneyNum without this cap.
			if ( num > ShopUtil.STOCK_NUM_MAX )
			{
				num	= ShopUtil.STOCK_NUM_MAX;
			}
			return	num;
		}
		//通貨が「メモリン」の場合
		else if ( GameDataManager.ShopConfig.Currency.type == (uint)GDSShopConfig.CURRENCY_TYPE.MONEY )
		{
			return	PlayDataManager.PlayerData.MoneyNum;
		}
		return	0;
	}
	
	//説明：交換形式(True=交換,False=買う)
	public static bool IsExchangeItem()
	{
		return ( GameDataManager.ShopConfig.Currency.type == (uint)GDSShopConfig.CURRENCY_TYPE.ITEM ) ? true : false;
	}
	
	public static string GetTabTextName( DefMenuItemScript.ITEM_INVAGG_TYPE _item_invagg_type )
	{
		string	index_name	= string.Empty;
		int		index		= 0;
		
		// GetTabTextId fills both values by ref; an empty name means the type has no tab text, and
		// an empty string is returned.
		ApiShopUtil.GetTabTextId( _item_invagg_type, ref index_name, ref index );
		
		if ( index_name != string.Empty )
		{
			return	GameDataManager.SearchSystemTextString( index_name, index );
		}
		
		return	string.Empty;
	}
}
