/*
 * Builds the housing item and recipe lists from a script asset by handing a tag table to
 * ScriptInterpreter.Parse, which calls a static handler for each tag with this instance as its
 * parameter. The list-begin tags presize a collection, and the item and recipe tags read eleven
 * shared base fields through _ITEM_BASE and add the entry. _ITEM_BASE records each parsed entry in
 * m_TmpBuildParam, so an obtain tag that follows attaches its data to that entry. m_TmpBuildParam
 * exists only while Build runs, so the handlers work only when called from Parse. After building,
 * entries are found by id through the two search methods.
 */
using UnityEngine; 

/// <summary>
/// ハウジングデータ取得用クラス.
/// </summary>
public class GDSHousingConfig : GDSBase
{
	//--------------------------------------------------------------
	// データ.
	//--------------------------------------------------------------
	/// <summary>
	/// 一時ビルドパラメータ.
	/// </summary>
	private TmpBuildParam m_TmpBuildParam;

	/// <summary>
	/// アイテムリスト.
	/// </summary>
	private Collection<ItemInfo> m_ItemList = new Collection<ItemInfo>();

	/// <summary>
	/// Exposes the collection's Array for callers that walk every housing item.
	/// </summary>
	public ItemInfo[] ItemList{ get{ return m_ItemList.Array; } }

	/// <summary>
	/// レシピリスト.
	/// </summary>
	private Collection<RecipeInfo> m_RecipeList = new Collection<RecipeInfo>();

	public RecipeInfo[] RecipeList{ get{ return m_RecipeList.Array; } }


	/// <summary>
	/// ハウジングアイテムを検索.
	/// </summary>
	public ItemInfo SearchItem( uint _item_id )
	{
		// Search takes an int key, so the uint id is cast before lookup; entries are added under
		// their key in HOUSING_ITEM.
		return m_ItemList.Search( (int)_item_id );
	}

	/// <summary>
	/// レシピを検索.
	/// </summary>
	public RecipeInfo SearchRecipe( uint _item_id )
	{
		// Looks in the recipe list, not the item list, even though the parameter is named
		// _item_id.
		return m_RecipeList.Search( (int)_item_id );
	}

	
	//--------------------------------------------------------------
	// クラス定義.
	//--------------------------------------------------------------
	/// <summary>
	/// ハウジングアイテム定義.
	/// </summary>
	public class ItemInfo : GDSItemConfig.BaseInfo
	{
		/// <summary>
		/// 名前の取得.
		/// </summary>
		public override string GetName()
		{
			// The looked-up text is cached in name_text, so the lookup runs only until it
			// succeeds.
			if( name_text == null ){
				string _tmp = name_text_id;
				if( string.IsNullOrEmpty( _tmp ) ){
					_tmp = GetDefNameID();
				}
				name_text = GameDataManager.HousingText.SearchNoun( _tmp );
				// On a failed lookup name_text stays null, so the empty string is returned and the
				// lookup is tried again on the next call.
				if( name_text == null ){
					return string.Empty;
				}
			}
			return name_text.m_text;
		}
	}
	/// <summary>
	/// ハウジングレシピ定義.
	/// </summary>
	public class RecipeInfo : GDSItemConfig.BaseInfo
	{
		/// <summary>
		/// レシピID
		/// </summary>
		private Crypt.cuint c_recipe_id = new Crypt.cuint(0);
		public uint recipe_id { 
			get{ return c_recipe_id.Value; } 
			set{ c_recipe_id.Value = value; } 
		}

		/// <summary>
		/// 生成ランク.
		/// </summary>
		private Crypt.cbyte c_create_rank = new Crypt.cbyte(0);
		public byte create_rank { 
			get{ return c_create_rank.Value; } 
			set{ c_create_rank.Value = value; } 
		}


		/// <summary>
		/// 対応レシピIDの取得.
		/// </summary>
		public uint RecipeID{ get{ return (recipe_id != 0)? recipe_id : item_id; } }

		/// <summary>
		/// 対応アイテムIDの取得.
		/// </summary>
		public uint TargetID{ get{ return item_id - 200000000u; } }

		/// <summary>
		/// デフォルト名称IDの取得.
		/// </summary>
		public override string GetDefNameID()
		{
			// Pads the offset-free id to nine digits, so item_id 200000123 gives "name_000000123".
			return "name_"+(item_id - 200000000u).ToString("D9");
		}
	
		/// <summary>
		/// 名前の取得.
		/// </summary>
		public override string GetName()
		{
			if( name_text == null ){
				string _tmp = name_text_id;
				if( string.IsNullOrEmpty( _tmp ) ){
					_tmp = GetDefNameID();
				}
				// Recipe names are looked up in the same HousingText noun table as housing items.
				name_text = GameDataManager.HousingText.SearchNoun( _tmp );
				if( name_text == null ){
					return string.Empty;
				}
			}
			return name_text.m_text;
		}
	}

	/// <summary>
	/// 一時ビルドパラメータ定義.
	/// </summary>
	private class TmpBuildParam
	{
		/// <summary>
		/// Set by _ITEM_BASE for every item or recipe parsed and read by ITEM_OBTAIN.
		/// </summary>
		public GDSItemConfig.BaseInfo LastBase;
	}


	//--------------------------------------------------------------
	// ビルドルーチン
	//--------------------------------------------------------------
	/// <summary>
	/// ビルド.
	/// </summary>
	public override void Build( byte[] _asset_bytes )
	{
		//===================================
		Clear();
		//===================================
		m_TmpBuildParam = new TmpBuildParam();
		// Handlers reach this instance through _param and depend on m_TmpBuildParam, which is why
		// it is created just before this call.
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		// Dropped after parsing, so the handlers cannot reach a LastBase from an earlier build.
		m_TmpBuildParam = null;
	}

	/// <summary>
	/// クリア.
	/// </summary>
	public override void Clear()
	{
		// Build calls this first, so a rebuild replaces the old entries rather than adding to
		// them.
		m_ItemList.Clear();
		m_RecipeList.Clear();
	}



	//--------------------------------------------------------------
	// タグ定義.
	//--------------------------------------------------------------
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]{
	    new ScriptInterpreter.Tag(HOUSING_ITEM_LIST_BEG),		// 引数：アイテム数
	   	new ScriptInterpreter.Tag(HOUSING_ITEM),				// 引数：アイテム基本情報群
    	new ScriptInterpreter.Tag("HOUSING_ITEM_OBTAIN",ITEM_OBTAIN),	// 引数：習得タイプ、マップID、マップランク、倒すモンスターID

	    new ScriptInterpreter.Tag(HOUSING_RECIPE_LIST_BEG),		// 引数：アイテム数
	   	new ScriptInterpreter.Tag(HOUSING_RECIPE),				// 引数：アイテム基本情報群
    	new ScriptInterpreter.Tag("HOUSING_RECIPE_OBTAIN",ITEM_OBTAIN),	// 引数：習得タイプ、マップID、マップランク、倒すモンスターID
	};
	/// <summary>アイテム基本情報の引数数</summary>
	private static int ITEM_BASE_ARG_NUM = 11;
	/// <summary>
	/// アイテム基本情報の設定.
	/// </summary>
	private static ScriptInterpreter.Result _ITEM_BASE( GDSItemConfig.BaseInfo _item, 
		ref int _arg_idx, object _param, ScriptArg[] _args )
	{
		//===================================
		//			アイテム
		//===================================
		if( _args.Length - _arg_idx < ITEM_BASE_ARG_NUM ){
			// Counts only the arguments left from _arg_idx, so callers may place base fields after
			// other arguments.
			return ScriptInterpreter.Result.INVALID_ARGS;
		}
		// _param is the instance that Build passed to Parse.
		GDSHousingConfig _this = (GDSHousingConfig)_param;
		_item.item_id			= (uint)_args[_arg_idx++]				.IntValue;										// アイテムID
		_item.name_text_id		= _args[_arg_idx++]				.StringValue;									// 名称テキストID
		_item.desc_text_id		= _args[_arg_idx++]				.StringValue;									// 解説テキストID

		_item.icon_id			= (uint)_args[_arg_idx++]			.IntValue;										// アイコンID
		_item.stack_max			= (uint)_args[_arg_idx++]	.IntValue;										// スタック最大
		_item.stack_group		= (uint)_args[_arg_idx++]	.IntValue;										// スタックグループ

		// Clamps the stack values: a stack_max of 0 becomes 1, a stack_group of 0 becomes 1, and a
		// group of 5 with a max of 3 becomes 3.
		if( _item.stack_max   < 1					){ _item.stack_max    = 1; }							// 最小リミット
		if( _item.stack_group < 1					){ _item.stack_group  = 1; }							// 最小リミット
		else
		if( _item.stack_group > _item.stack_max	){ _item.stack_group  = _item.stack_max; }			// 最大リミットで調整

		// The byte cast keeps only the low 8 bits of the script value.
		_item.rare_rank			= (byte)_args[_arg_idx++]	.IntValue;										// 希少度のランク
		_item.attr_bit			= (byte)_args[_arg_idx++]	.IntValue;										// 属性ビット

		// アイテム売買情報
		_item.price_buy			= (uint)_args[_arg_idx++]		.IntValue;										// 購入時価格
		_item.price_sell		= (uint)_args[_arg_idx++]		.IntValue;										// 売却時価格

		// アイテムソート情報
		_item.order				= (uint)_args[_arg_idx++]			.IntValue;										// ソート順

		//===================================
		_this.m_TmpBuildParam.LastBase = _item;
		//===================================
		return ScriptInterpreter.Result.OK;
	}
	/// <summary>
	/// アイテム枠習得情報.
	/// </summary>
	private static ScriptInterpreter.Result ITEM_OBTAIN( object _param, ScriptArg[] _args )
	{
		//===================================
		if( _args.Length < 4 ){
			// Only the first four arguments are read; any extras are ignored.
			return ScriptInterpreter.Result.INVALID_ARGS;
		}
		GDSHousingConfig _this = (GDSHousingConfig)_param;
		// An obtain tag that comes before any item or recipe is skipped; one that follows replaces
		// any obtain_info already set on the last entry.
		if( _this.m_TmpBuildParam.LastBase != null ){
			GDSItemConfig.ObtainInfo _obtain = new GDSItemConfig.ObtainInfo();
			_obtain.type = (GDSItemConfig.OBTAIN_TYPE)_args[0].IntValue;	// 習得タイプ
			_obtain.map_id = (uint)_args[1].IntValue;						// マップID
			_obtain.map_rank = (byte)_args[2].IntValue;						// マップランク
			_obtain.mons_base_id = (uint)_args[3].IntValue;					// モンスターID
			//===================================
			_this.m_TmpBuildParam.LastBase.obtain_info = _obtain;
		}
		//===================================
		return ScriptInterpreter.Result.OK;
	}

	/// <summary>
	/// ハウジングアイテムリスト開始.
	/// </summary>
	private static ScriptInterpreter.Result HOUSING_ITEM_LIST_BEG( object _param, ScriptArg[] _args )
	{
		//===================================
		if( _args.Length < 1 ){
			return ScriptInterpreter.Result.INVALID_ARGS;
		}
		// The first argument is the expected number of entries in the list that follows.
		int _arg_num = _args[0].IntValue;
		//===================================
		if( _arg_num > 0 ){
			GDSHousingConfig _this = (GDSHousingConfig)_param;
			// Presizes the list only for a positive count; 0 or a negative count leaves the
			// collection as it is.
			_this.m_ItemList.Setup( _arg_num );
		}
		return ScriptInterpreter.Result.OK;
	}
	/// <summary>
	/// ハウジングアイテム.
	/// </summary>
	private static ScriptInterpreter.Result HOUSING_ITEM( object _param, ScriptArg[] _args )
	{
		//===================================
		if( _args.Length < ITEM_BASE_ARG_NUM ){
			// _ITEM_BASE starts at index 0 here, so its own argument check cannot fail once this
			// check passes, and its result is not read.
			return ScriptInterpreter.Result.INVALID_ARGS;
		}
		int _arg_idx = 0;
		//===================================
		ItemInfo _item = new ItemInfo();
		_ITEM_BASE( _item, ref _arg_idx, _param, _args );
		//===================================
		GDSHousingConfig _this = (GDSHousingConfig)_param;
		// Stored under the item's key, which is the same lookup that SearchItem uses.
		_this.m_ItemList.Add( _item.key, _item );
		//===================================
		return ScriptInterpreter.Result.OK;
	}

	/// <summary>
	/// ハウジングレシピリスト開始.
	/// </summary>
	private static ScriptInterpreter.Result HOUSING_RECIPE_LIST_BEG( object _param, ScriptArg[] _args )
	{
		//===================================
		if( _args.Length < 1 ){
			return ScriptInterpreter.Result.INVALID_ARGS;
		}
		int _arg_num = _args[0].IntValue;
		//===================================
		if( _arg_num > 0 ){
			GDSHousingConfig _this = (GDSHousingConfig)_param;
			_this.m_RecipeList.Setup( _arg_num );
		}
		return ScriptInterpreter.Result.OK;
	}
	/// <summary>
	/// ハウジングレシピ.
	/// </summary>
	private static ScriptInterpreter.Result HOUSING_RECIPE( object _param, ScriptArg[] _args )
	{
		//===================================
		if( _args.Length < (ITEM_BASE_ARG_NUM + 2) ){
			// Needs the eleven base arguments plus recipe_id and create_rank.
			return ScriptInterpreter.Result.INVALID_ARGS;
		}
		int _arg_idx = 0;
		//===================================
		RecipeInfo _item = new RecipeInfo();
		_ITEM_BASE( _item, ref _arg_idx, _param, _args );

		// _arg_idx is now 11 after _ITEM_BASE, so the two recipe fields are read immediately after
		// the base fields.
		_item.recipe_id = (uint)_args[_arg_idx++].IntValue;	// レシピID
		_item.create_rank = (byte)_args[_arg_idx++].IntValue;	// 生成ランク
		//===================================
		GDSHousingConfig _this = (GDSHousingConfig)_param;
		_this.m_RecipeList.Add( _item.key, _item );
		//===================================
		return ScriptInterpreter.Result.OK;
	}
}
