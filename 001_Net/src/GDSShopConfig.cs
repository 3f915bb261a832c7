/*
 * Holds one shop's configuration, built from a parsed asset: a single currency record and a
 * fixed-size array of item entries. Build clears everything, has ScriptInterpreter.Parse call the
 * handlers in the tag table with this instance as _param, and then resets the build counter. The
 * item-list-begin handler must run before any item handler, because it allocates the array that
 * the item handlers fill in order through m_TmpItemCnt. The static GetShopId derives a shop id as
 * map id × 10 + shop number; for example, map 12 and shop 3 give 123, so ids stay distinct per map
 * only while the shop number is below 10.
 */
using UnityEngine;

/// <summary>
/// ショップ設定データ(以前のItemShopConfigの後継)
/// </summary>
public class GDSShopConfig : GDSBase {
	/// <summary>
	/// Codes for CurrencyInfo.type; a fresh CurrencyInfo has type 0, which matches MONEY.
	/// </summary>
	public enum CURRENCY_TYPE{
		MONEY = 0,
		ITEM,
		REAL_MONEY,
	};

	// 通貨タイプ
	public class CurrencyInfo{
		/// <summary>
		/// Type and param are taken from the first two arguments of the currency handler, and both
		/// start at 0.
		/// </summary>
		private Crypt.cuint	c_type = new Crypt.cuint(0);
		public uint type{
			get{ return this.c_type.Value; }
			set{ this.c_type.Value = value; }
		}
		private Crypt.cuint	c_param = new Crypt.cuint(0);
		public uint param{
			get{ return this.c_param.Value; }
			set{ this.c_param.Value = value; }
		}
	};

	// アイテムデータ
	public class Item{
		/// <summary>
		/// Every field here sits in a Crypt wrapper and is reached only through its property; all
		/// of them start at 0.
		/// </summary>
		private Crypt.cuint c_item_id = new Crypt.cuint(0);
		public uint item_id{
			get{ return this.c_item_id.Value; }
			set{ this.c_item_id.Value = value; }
		}
		
		/// <summary>
		/// Never below 1 when filled by the item handler, which raises a count of 0 or less to 1.
		/// </summary>
		private Crypt.cuint c_item_num	= new Crypt.cuint(0);
		public uint item_num{
			get{ return this.c_item_num.Value; }
			set{ this.c_item_num.Value = value; }
		}
		
		private Crypt.cuint c_premium_item_id = new Crypt.cuint(0);
		public uint premium_item_id{
			get{ return this.c_premium_item_id.Value; }
			set{ this.c_premium_item_id.Value = value; }
		}
		
		private Crypt.cuint c_premium_item_num	= new Crypt.cuint(0);
		public uint premium_item_num{
			get{ return this.c_premium_item_num.Value; }
			set{ this.c_premium_item_num.Value = value; }
		}
		
		private Crypt.cuint	c_price	= new Crypt.cuint(0);
		public uint price{
			get{ return this.c_price.Value; }
			set{ this.c_price.Value = value; }
		}
		
		/// <summary>
		/// Condition bytes from GDSExpression.Decode; stays null when the item record has fewer
		/// than six arguments.
		/// </summary>
		public byte[] valid_cond = null;
		
		// 交換所用データ
		private Crypt.cint c_item_exchange_id = new Crypt.cint(0);
		/// <summary>
		/// No handler in this class sets this value, so it stays 0 after Build.
		/// </summary>
		public int item_exchange_id{
			get{ return this.c_item_exchange_id.Value; }
			set{ this.c_item_exchange_id.Value = value; }
		}
	};
	
	// アイテムデータリスト(AssetBundleから動的に読み込めるように)
	private Item[] m_ItemList = null;
	/// <summary>
	/// Next free slot in m_ItemList while items are parsed; it is reset to 0 by the item-list-begin
	/// handler, by Clear, and after Build.
	/// </summary>
	private int m_TmpItemCnt = 0;
	/// <summary>
	/// Null when no item list with a positive size was parsed; GetItemListCount gives a count that
	/// is 0 in that case.
	/// </summary>
	public Item[] ItemList{
		get{ return this.m_ItemList; }
	}
	
	// 通貨データ
	private CurrencyInfo m_Currency = new CurrencyInfo();
	public CurrencyInfo Currency{
		get{ return this.m_Currency; }
	}
	
	// ショップID
	public uint ShopID { get; set; }

	// アイテム数を返す(不正なデータなら 0 を返す)
	public int GetItemListCount(){
		if(ItemList == null){ return 0; }
		return ItemList.Length;
	}

	// データをパースして構築
	public override void Build(byte[] _asset_bytes){
		// Clearing first means a rebuild never keeps the previous currency or items.
		Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
		// The counter only matters while handlers run, so it is zeroed once parsing is done.
		ClearBuildTemp();
	}

	// 全てのデータをクリア
	public override void Clear(){
		// Replaced with a fresh record rather than set to null, so Currency is never null.
		this.m_Currency = new CurrencyInfo();
		this.m_ItemList = null;
		ClearBuildTemp();
	}

	// 構築用一時データをクリア
	private void ClearBuildTemp(){
		this.m_TmpItemCnt = 0;
	}
	
	//-----------------------------------------------.
	// コマンド.
	//-----------------------------------------------.
	private static ScriptInterpreter.Result SHOP_INFO_CURRENCY_LIST_BEG(object _param, ScriptArg[] _args){
		return ScriptInterpreter.Result.Success;
	}
	
	/// <summary>
	/// Needs at least two arguments, type then param; a later currency record replaces an earlier
	/// one, so only the last one parsed is kept.
	/// </summary>
	private static ScriptInterpreter.Result SHOP_INFO_CURRENCY(object _param, ScriptArg[] _args){
		if(_args.Length < 2){ return ScriptInterpreter.Result.Failure; }
		CurrencyInfo ci = new CurrencyInfo();
		ci.type = (uint)_args[0].IntValue;
		ci.param = (uint)_args[1].IntValue;

		GDSShopConfig self = (GDSShopConfig)_param;
		self.m_Currency = ci;

		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result SHOP_INFO_ITEM_LIST_BEG(object _param, ScriptArg[] _args){
		if(_args.Length < 1){ return ScriptInterpreter.Result.Failure; }
		int size = _args[0].IntValue;
		// A size of 0 or less allocates nothing, which leaves ItemList null after the Clear in
		// Build.
		if(size > 0) {
			GDSShopConfig self = (GDSShopConfig)_param;
			self.m_ItemList = new GDSShopConfig.Item[size];
			self.m_TmpItemCnt = 0;
		}
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result SHOP_INFO_ITEM(object _param, ScriptArg[] _args){
		if(_args.Length < 5){ return ScriptInterpreter.Result.Failure; }
		Item item = new Item();
		item.item_id = (uint)_args[0].IntValue;
		// The item count is clamped to at least 1; for example, 0 or -3 in the data both become 1.
		item.item_num = (uint)Mathf.Max(_args[1].IntValue, 1);
		item.premium_item_id = (uint)_args[2].IntValue;
		item.premium_item_num = (uint)_args[3].IntValue;
		item.price = (uint)_args[4].IntValue;

		// The sixth argument is optional.
		if(_args.Length >= 6){
			item.valid_cond = GDSExpression.Decode(_args[5].StringValue);
		}

		GDSShopConfig self = (GDSShopConfig)_param;
		// Stores the item in the next slot and advances the counter, so items land in the order
		// they appear in the data.
		self.m_ItemList[self.m_TmpItemCnt++] = item;
		
		return ScriptInterpreter.Result.Success;
	}
	
	//============================================================================.
	// ユーティリティ.
	//============================================================================.
	/** ショップのショップ ID を算出(MapID から算出できる) */
	public static uint GetShopId(uint _map_id, uint _shop_number = 0){ return _map_id * 10 + _shop_number; }

	//-----------------------------------------------.
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag("SHOP_INFO", GDSBase._DUMMY_FUNC),
		new ScriptInterpreter.Tag(SHOP_INFO_CURRENCY_LIST_BEG),
		new ScriptInterpreter.Tag(SHOP_INFO_CURRENCY),
		new ScriptInterpreter.Tag(SHOP_INFO_ITEM_LIST_BEG),
		new ScriptInterpreter.Tag(SHOP_INFO_ITEM),
	};
}
