/// <summary>
/// Loads one shop's currency and item list from script asset bytes. Build first calls Clear, then
/// ScriptInterpreter.Parse dispatches each tag in s_tag to a static handler, passing this instance
/// as the object argument; each handler casts it back and writes the private fields. The item-list
/// tag must come before the item tags: it allocates m_ItemList at the declared count and resets the
/// m_TmpItemCnt cursor, and each item tag writes the slot at the cursor and advances it. The
/// currency tag replaces the whole CurrencyInfo, so only the last one parsed is kept.
/// ClearBuildTemp resets the cursor once parsing is done.
/// </summary>
public class GDSShopConfig : GDSBase
{
	private Item[] m_ItemList = null;
	/// <summary>
	/// Index of the next m_ItemList slot that SHOP_INFO_ITEM will fill; only meaningful while Build
	/// is parsing.
	/// </summary>
	private int	m_TmpItemCnt = 0;

	public enum CURRENCY_TYPE
	{
		MONEY = 0,
		ITEM,
		REAL_MONEY,
	}

	public class CurrencyInfo
	{
		/// <summary>
		/// Both values live in Crypt.cuint wrappers; the properties below only read and write their
		/// Value.
		/// </summary>
		private Crypt.cuint		c_type  = new Crypt.cuint( 0 );
		private Crypt.cuint		c_param = new Crypt.cuint( 0 );
		
		public uint type
		{
			get { return this.c_type.Value; }
			set { this.c_type.Value = value; }
		}
		public uint param
		{
			get { return this.c_param.Value; }
			set { this.c_param.Value = value; }
		}
	}

	public class Item
	{
		private Crypt.cuint		c_item_id  = new Crypt.cuint( 0 );
		private Crypt.cuint		c_item_num = new Crypt.cuint( 0 );
		private Crypt.cuint		c_premium_item_id  = new Crypt.cuint( 0 );
		private Crypt.cuint		c_premium_item_num = new Crypt.cuint( 0 );
		private Crypt.cuint		c_price = new Crypt.cuint( 0 );

		public uint	item_id
		{
			get { return this.c_item_id.Value; }
			set { this.c_item_id.Value = value; }
		}
		public uint	item_num
		{
			get { return this.c_item_num.Value; }
			set { this.c_item_num.Value = value; }
		}

		public uint	premium_item_id
		{
			get { return this.c_premium_item_id.Value; }
			set { this.c_premium_item_id.Value = value; }
		}
		public uint	premium_item_num
		{
			get { return this.c_premium_item_num.Value; }
			set { this.c_premium_item_num.Value = value; }
		}

		public uint	price
		{
			get { return this.c_price.Value; }
			set { this.c_price.Value = value; }
		}

		/// <summary>
		/// Stays null unless the item tag has a sixth argument, which is passed through
		/// GDSExpression.Decode.
		/// </summary>
		public byte[]	valid_cond;
	}

	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
		{
			new ScriptInterpreter.Tag( "SHOP_INFO",			_DUMMY_FUNC			),
            new ScriptInterpreter.Tag( SHOP_INFO_CURRENCY_LIST_BEG	),
            new ScriptInterpreter.Tag( SHOP_INFO_CURRENCY			),
            new ScriptInterpreter.Tag( SHOP_INFO_ITEM_LIST_BEG		),
            new ScriptInterpreter.Tag( SHOP_INFO_ITEM				),
        };

	CurrencyInfo		m_Currency = new CurrencyInfo();

	public Item[]	ItemList		{ get { return this.m_ItemList; } }
	public CurrencyInfo Currency	{ get { return this.m_Currency; } }

	public uint ShopID
	{
		get;
		set;
	}

	/// <summary>
	/// Returns 0 when no list was allocated, which is the case after Clear and whenever the list
	/// tag gave a count of zero or less.
	/// </summary>
	public int GetItemListCount ()
	{
		if( this.ItemList == null ){
			return 0;
		}
		return this.ItemList.Length;
	}

	public override void Build ( byte[] _asset_bytes )
	{
		// Clear runs before Parse so that the currency and items from an earlier Build are not
		// kept.
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		ClearBuildTemp();
	}

	public override void Clear ()
	{
		this.m_Currency = new CurrencyInfo();
		this.m_ItemList = null;

		ClearBuildTemp();
	}

	private void ClearBuildTemp ()
	{
		this.m_TmpItemCnt = 0;
	}

	private static ScriptInterpreter.Result SHOP_INFO_CURRENCY_LIST_BEG ( object _param, ScriptArg[] _args )
	{
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result SHOP_INFO_CURRENCY ( object _param, ScriptArg[] _args )
	{
		// The two ints are cast to uint, so a negative value wraps, e.g. -1 becomes 4294967295.
		if( _args.Length < 2 ){ return ScriptInterpreter.Result.Failure; }

		CurrencyInfo info = new CurrencyInfo();
		info.type		= (uint)_args[0].IntValue;
		info.param		= (uint)_args[1].IntValue;
		
		GDSShopConfig config = (GDSShopConfig)_param;
		config.m_Currency = info;
		
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result SHOP_INFO_ITEM_LIST_BEG ( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }

		int list_num = _args[ 0 ].IntValue;
		// A count of zero or less allocates nothing and leaves m_ItemList as Clear left it.
		if( list_num > 0 ){
			GDSShopConfig config = (GDSShopConfig)_param;
			config.m_ItemList = new Item[ list_num ];
			config.m_TmpItemCnt = 0;
		}
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result SHOP_INFO_ITEM ( object _param, ScriptArg[] _args )
	{	
		if( _args.Length < 5 ){ return ScriptInterpreter.Result.Failure; }

		Item item = new Item();
        item.item_id			= (uint)_args[0].IntValue;
        item.item_num			= (uint)_args[1].IntValue;
        item.premium_item_id	= (uint)_args[2].IntValue;
        item.premium_item_num	= (uint)_args[3].IntValue;
        item.price				= (uint)_args[4].IntValue;

		// The sixth argument is optional, so five arguments are enough for an item.
		if( _args.Length >= 6 ){
			item.valid_cond			= GDSExpression.Decode( _args[5].StringValue );
		}

		GDSShopConfig config = (GDSShopConfig)_param;
		// The array has exactly as many slots as the list tag declared.
		config.m_ItemList[ config.m_TmpItemCnt ] = item;
		config.m_TmpItemCnt ++;
		
		return ScriptInterpreter.Result.Success;
	}

	public static uint GetShopId( uint _map_id, uint _shop_number=0 )
	{
		// For example, map 12 with shop 3 gives 123; distinct maps keep distinct ids only while
		// _shop_number stays below 10, since map 12 shop 10 and map 13 shop 0 both give 130.
		return ( _map_id * 10 ) + _shop_number;
	}
}
