/*
 * Gathers the player's inventory entries into one list of Data records, filtered by a bitmask of
 * INVAGG_TYPE flags and sorted by order_index. Each public Make method clears the shared list,
 * runs per-category aggregators, then sorts. Each aggregator reads a source list from
 * PlayDataManager.InventoryStatus, looks every entry up in GameDataManager.ItemConfig, and skips
 * empty slots, unknown items and items the mask excludes before appending a Data. Modifier flags
 * choose which source list is read (BANK, OVER) and drop items that cannot be sold (SELL). Recipe
 * entries can also be limited to those whose materials match one item ID.
 */
using UnityEngine;

public class GDDInventoryAggregate
{
	//=========================================================
	public enum INVAGG_TYPE
	{
		/// <summary>
		/// Flags are meant to be OR-ed together: bits 0 to 5 pick base categories, bits 8 to 13 are
		/// modifiers, and bits 16 to 21 pick recipe kinds.
		/// </summary>
		NONE		= 0,
		RECOVER		= 1 << 0,
		MATERIAL	= 1 << 1,
		WEAPON		= 1 << 2,
		ARMOR		= 1 << 3,
		IMPORTANT	= 1 << 4,
		OTHER		= 1 << 5,
		BATTLE		= 1 << 8,
		SKILL_RUNE	= 1 << 9,
		ABILITY_RUNE	= 1 << 10,
		/// <summary>
		/// SELL drops items carrying the DISABLE_SELL attribute. OVER and BANK switch some
		/// aggregators to other source lists; when both are set, those aggregators add nothing.
		/// </summary>
		SELL		= 1 << 11,
		OVER		= 1 << 12,
		BANK		= 1 << 13,
		RECIPE_RECOVER	= 1 << 16,
		RECIPE_MATERIAL	= 1 << 17,
		RECIPE_WEAPON	= 1 << 18,
		RECIPE_ARMOR	= 1 << 19,
		RECIPE_IMPORTANT = 1 << 20,
		RECIPE_QUEST	= 1 << 21,
		/// <summary>
		/// ALL covers only the six base categories, so Make(ALL) yields no runes and no recipes;
		/// add RUNE or RECIPE to get those.
		/// </summary>
		RUNE		= SKILL_RUNE | ABILITY_RUNE,
		RECIPE		= RECIPE_RECOVER | RECIPE_MATERIAL | RECIPE_WEAPON | RECIPE_ARMOR | RECIPE_IMPORTANT | RECIPE_QUEST,
		ALL			= RECOVER | MATERIAL | WEAPON | ARMOR | IMPORTANT | OTHER,
	}
	//=========================================================
	public class Data
	{
		public INVENTORY_HANDLE handle = new INVENTORY_HANDLE(0);
		public uint item_id = 0;
		public uint stack_num = 0;
		/// <summary>
		/// Stays -1 until SetBaseInfo copies the inventory value. It is the only key Sort uses.
		/// </summary>
		public short order_index = -1;

		/// <summary>
		/// The fields from here to producer_name are filled only by SetEquipInfo, which is called
		/// only for weapons and armor. All other entries keep these defaults.
		/// </summary>
		public bool is_make = false;
		public bool is_equip = false;
		public bool is_equip_other = false;
		public byte item_lv = 0;
		public ushort now_bp = 0;
		public ushort next_bp = 0;
		public GDSItemConfig.EquipSkill[] eskill_list = null;
		public string producer_name = null;

		public GDSItemConfig.BaseInfo item_info = null;
		//----
		public int eskill_list_num {
			get {
				// eskill_list is null when the item has no skills, so use this count instead of
				// eskill_list.Length.
				return eskill_list != null ? eskill_list.Length : 0;
			}
		}
		//----
		public void SetBaseInfo( GDDInventoryStatus.NormalData _inv_data, GDSItemConfig.BaseInfo _item_info )
		{
			// The config record is stored by reference, so every Data for the same item_id points
			// at the same BaseInfo.
			handle			= _inv_data.handle;
			item_id			= _inv_data.item_id;
			stack_num		= _inv_data.stack_num;
			order_index		= _inv_data.order_index;
			item_info		= _item_info;
		}
		public void SetEquipInfo( GDDInventoryStatus.EquipData _inv_data )
		{
			is_make = _inv_data.is_self_make;
			producer_name = _inv_data.producer_name;
			is_equip = _inv_data.is_equip;
			item_lv = _inv_data.item_lv;
			// next_bp is computed first because GetNowBp takes it as its argument.
			next_bp = _inv_data.GetNextBp();
			now_bp = _inv_data.GetNowBp( next_bp );
			int	cnt = 0;
			// Valid skills go into a four-slot buffer. Null entries and IsNull entries are
			// skipped, so kept skills pack to the front. Example: [A, null, B] gives [A', B', -,
			// -], which is then resized to length 2.
			eskill_list = new GDSItemConfig.EquipSkill[ 4 ];
			foreach( GDSItemConfig.EquipSkill es in _inv_data.eskill_list ) {
				if( ( es == null ) || es.IsNull ) {
					continue;
				}
				eskill_list[ cnt++ ] = new GDSItemConfig.EquipSkill( es );
			}
			// With no valid skills the list becomes null rather than empty, and eskill_list_num
			// then reports 0.
			if( cnt > 0 ) {
				System.Array.Resize( ref eskill_list, cnt );
			} else {
				eskill_list = null;
			}
			// Unlike is_equip, which is read from the inventory record, this flag is asked of
			// PlayerData by handle.
			is_equip_other = PlayDataManager.PlayerData.IsEquip( _inv_data.handle, false );
		}
	}
	//=========================================================
	private static System.Comparison<Data> btd;

	//-----------------------------------------------
	private System.Collections.Generic.List<Data>	m_DataList = new System.Collections.Generic.List<Data>();
	//-----------------------------------------------
	public GDDInventoryAggregate() { }
	/// <summary>
	/// Each get returns a new array built from the list. The Data objects inside it are the same
	/// instances the list holds.
	/// </summary>
	public Data[] DataList {
		get {
			return m_DataList.ToArray();
		}
	}
	//---
	public void Make( INVAGG_TYPE _type )
	{
		// Clearing first means each Make discards the previous result. Each aggregator checks its
		// own flag, so the call order only affects insertion order before sorting.
		m_DataList.Clear();
		
		AggRecover( _type );	// 回復アイテム
		AggMaterial( _type );	// マテリアル
		AggWeapon( _type );		// 武器
		AggArmor( _type );		// 防具
		AggImportant( _type );	// 重要
		AggOther( _type );		// その他
		AggRune( _type );		// スキルルーンリスト
		AggAbility( _type );	// アビリティルーンリスト

		// An item ID of 0 switches off AggRecipe's material filter, so every recipe of the
		// requested kinds is taken.
		AggRecipeRecover( _type, 0 );	// レシピ：回復
		AggRecipeMaterial( _type, 0 );	// レシピ：マテリアル
		AggRecipeArms( _type, 0 );		// レシピ：武器
		AggRecipeArmor( _type, 0 );		// レシピ：防具
		AggRecipeImportant( _type, 0 );	// レシピ：重要
		AggRecipeQuest( _type, 0 );		// レシピ：クエスト

		Sort();
	}
	//---
	public void MakeRecipeAgg( uint _item_id )
	{
		// The RECIPE mask enables all six recipe kinds. Only recipes whose materials match
		// _item_id are kept, or every recipe when _item_id is 0.
		m_DataList.Clear();
		
		AggRecipeRecover( INVAGG_TYPE.RECIPE, _item_id );	// レシピ：回復
		AggRecipeMaterial( INVAGG_TYPE.RECIPE, _item_id );	// レシピ：マテリアル
		AggRecipeArms( INVAGG_TYPE.RECIPE, _item_id );		// レシピ：武器
		AggRecipeArmor( INVAGG_TYPE.RECIPE, _item_id );		// レシピ：防具
		AggRecipeImportant( INVAGG_TYPE.RECIPE, _item_id );	// レシピ：重要
		AggRecipeQuest( INVAGG_TYPE.RECIPE, _item_id );		// レシピ：クエスト

		Sort();
	}
	//---
	public void MakeImportantAgg( GDSItemConfig.CATEGORY _item_ctgy, GDSItemConfig.TYPE _item_type )
	{
		// Only important-list entries whose config category and type both equal the arguments are
		// kept.
		m_DataList.Clear();

		AggImportantCategoryType( INVAGG_TYPE.IMPORTANT, _item_ctgy, _item_type );	// 重要

		Sort();
	}
	//-----------------------------------------------
	GDDInventoryStatus GetInventoryStatus()
	{
		// This is read afresh on every aggregator call rather than stored in the instance.
		return PlayDataManager.InventoryStatus;
	}
	//---
	bool CheckAggType( INVAGG_TYPE _type, INVAGG_TYPE _chk_type )
	{
		// Returns true when any bit overlaps. Example: RECIPE & RECIPE_ARMOR is nonzero, so a
		// composite mask enables every member flag.
		return ( ( _type & _chk_type ) != 0 );
	}
	//---
	// 回復アイテムの作成
	void AggRecover( INVAGG_TYPE _type )
	{
		// 取得要求されてなければ作らない
		if( !CheckAggType( _type, INVAGG_TYPE.RECOVER ) ) {
			return;
		}
		// 両立指定は無効
		if( ( _type & INVAGG_TYPE.BANK ) != 0 && ( _type & INVAGG_TYPE.OVER ) != 0 ) {
			return;
		}
		GDDInventoryStatus	inv = GetInventoryStatus();
		GDSItemConfig		item_config = GameDataManager.ItemConfig;

		// データ作成
		GDDInventoryStatus.NormalData[] src_list
			= ( ( _type & INVAGG_TYPE.BANK ) != 0 ) ? inv.BankNormalList
			: ( ( _type & INVAGG_TYPE.OVER ) != 0 ) ? inv.OverRecoverList
			: inv.NormalList;

		foreach( GDDInventoryStatus.NormalData inv_data in src_list ) {
			if( inv_data == null ) {
				continue;
			}
			// Entries whose ID has no config record are dropped.
			GDSItemConfig.BaseInfo item_info = item_config.SearchAll( inv_data.item_id );
			if( item_info == null ) {
				continue;
			}
			if( item_info.item_ctgy != ( uint )GDSItemConfig.CATEGORY.CONSUME ) {
				continue;
			}
			// This test is repeated in every aggregator; without SELL the attribute is ignored.
			if( CheckAggType( _type, INVAGG_TYPE.SELL ) && item_info.IsAttr( GDSItemConfig.ATTR_BIT.DISABLE_SELL ) ) {
				continue;
			}
			Data data = new Data();
			data.SetBaseInfo( inv_data, item_info );
			m_DataList.Add( data );
		}
	}
	//---
	// マテリアル
	void AggMaterial( INVAGG_TYPE _type )
	{
		// 取得要求されてなければ作らない
		if( !CheckAggType( _type, INVAGG_TYPE.MATERIAL ) ) {
			return;
		}
		// 両立指定は無効
		if( ( _type & INVAGG_TYPE.BANK ) != 0 && ( _type & INVAGG_TYPE.OVER ) != 0 ) {
			return;
		}

		GDDInventoryStatus	inv = GetInventoryStatus();
		GDSItemConfig		item_config = GameDataManager.ItemConfig;

		// データ作成
		GDDInventoryStatus.NormalData[] src_list
			= ( ( _type & INVAGG_TYPE.BANK ) != 0 ) ? inv.BankNormalList
			: ( ( _type & INVAGG_TYPE.OVER ) != 0 ) ? inv.OverMaterialList
			: inv.NormalList;

		foreach( GDDInventoryStatus.NormalData inv_data in src_list ) {
			if( inv_data == null ) {
				continue;
			}
			// item_id is unsigned, so this is a test for 0, which is treated as an empty slot.
			if( inv_data.item_id <= 0 ) {
				continue;
			}

			GDSItemConfig.BaseInfo item_info = item_config.SearchAll( inv_data.item_id );
			if( item_info == null ) {
				continue;
			}
			// This filter separates materials from consumables that share the same normal or bank
			// list.
			if( item_info.item_ctgy != ( uint )GDSItemConfig.CATEGORY.MATERIAL ) {
				continue;
			}
			if( CheckAggType( _type, INVAGG_TYPE.SELL ) && item_info.IsAttr( GDSItemConfig.ATTR_BIT.DISABLE_SELL ) ) {
				continue;
			}
			Data data = new Data();
			data.SetBaseInfo( inv_data, item_info );
			m_DataList.Add( data );
		}
	}
	//---
	// 武器
	void AggWeapon( INVAGG_TYPE _type )
	{
		// 取得要求されてなければ作らない
		if( !CheckAggType( _type, INVAGG_TYPE.WEAPON ) ) {
			return;
		}
		// 両立指定は無効
		if( ( _type & INVAGG_TYPE.BANK ) != 0 && ( _type & INVAGG_TYPE.OVER ) != 0 ) {
			return;
		}

		GDDInventoryStatus	inv = GetInventoryStatus();
		GDSItemConfig		item_config = GameDataManager.ItemConfig;

		// データ作成
		GDDInventoryStatus.EquipData[] src_list
			= ( ( _type & INVAGG_TYPE.BANK ) != 0 ) ? inv.BankEquipList
			: ( ( _type & INVAGG_TYPE.OVER ) != 0 ) ? inv.OverWeaponList
			: inv.EquipList;

		foreach( GDDInventoryStatus.EquipData inv_data in src_list ) {
			if( inv_data == null ) {
				continue;
			}
			if( inv_data.item_id <= 0 ) {
				continue;
			}

			GDSItemConfig.BaseInfo item_info = item_config.SearchAll( inv_data.item_id );
			if( item_info == null ) {
				continue;
			}
			// EquipList and BankEquipList hold both weapons and armor, so this category test
			// decides which aggregator takes an entry.
			if( item_info.item_ctgy != ( uint )GDSItemConfig.CATEGORY.WEAPON ) {
				continue;
			}
			if( CheckAggType( _type, INVAGG_TYPE.SELL ) && item_info.IsAttr( GDSItemConfig.ATTR_BIT.DISABLE_SELL ) ) {
				continue;
			}
			Data data = new Data();
			data.SetBaseInfo( inv_data, item_info );
			// SetEquipInfo comes after SetBaseInfo. It overwrites none of the base fields and adds
			// the equipment details.
			data.SetEquipInfo( inv_data );
			m_DataList.Add( data );
		}
	}
	//---
	// 防具
	void AggArmor( INVAGG_TYPE _type )
	{
		// 取得要求されてなければ作らない
		if( !CheckAggType( _type, INVAGG_TYPE.ARMOR ) ) {
			return;
		}
		// 両立指定は無効
		if( ( _type & INVAGG_TYPE.BANK ) != 0 && ( _type & INVAGG_TYPE.OVER ) != 0 ) {
			return;
		}

		GDDInventoryStatus	inv = GetInventoryStatus();
		GDSItemConfig		item_config = GameDataManager.ItemConfig;

		// データ作成
		GDDInventoryStatus.EquipData[] src_list
			= ( ( _type & INVAGG_TYPE.BANK ) != 0 ) ? inv.BankEquipList
			: ( ( _type & INVAGG_TYPE.OVER ) != 0 ) ? inv.OverArmorList
			: inv.EquipList;

		foreach( GDDInventoryStatus.EquipData inv_data in src_list ) {
			if( inv_data == null ) {
				continue;
			}
			if( inv_data.item_id <= 0 ) {
				continue;
			}

			GDSItemConfig.BaseInfo item_info = item_config.SearchAll( inv_data.item_id );
			if( item_info == null ) {
				continue;
			}
			// This mirrors AggWeapon; the ARMOR category test keeps weapons from the shared equip
			// lists out.
			if( item_info.item_ctgy != ( uint )GDSItemConfig.CATEGORY.ARMOR ) {
				continue;
			}
			if( CheckAggType( _type, INVAGG_TYPE.SELL ) && item_info.IsAttr( GDSItemConfig.ATTR_BIT.DISABLE_SELL ) ) {
				continue;
			}
			Data data = new Data();
			data.SetBaseInfo( inv_data, item_info );
			data.SetEquipInfo( inv_data );
			m_DataList.Add( data );
		}
	}
	//---
	// 重要
	void AggImportant( INVAGG_TYPE _type )
	{
		// 取得要求されてなければ作らない
		if( !CheckAggType( _type, INVAGG_TYPE.IMPORTANT ) ) {
			return;
		}
		// 両立指定は無効
		if( ( _type & INVAGG_TYPE.BANK ) != 0 && ( _type & INVAGG_TYPE.OVER ) != 0 ) {
			return;
		}

		GDDInventoryStatus	inv = GetInventoryStatus();
		GDSItemConfig		item_config = GameDataManager.ItemConfig;

		// データ作成
		GDDInventoryStatus.NormalData[] src_list
			= ( ( _type & INVAGG_TYPE.BANK ) != 0 ) ? inv.BankImportantList
			: inv.ImportantList;

		foreach( GDDInventoryStatus.NormalData inv_data in src_list ) {
			if( inv_data == null ) {
				continue;
			}
			if( inv_data.item_id <= 0 ) {
				continue;
			}

			GDSItemConfig.BaseInfo item_info = item_config.SearchAll( inv_data.item_id );
			if( item_info == null ) {
				continue;
			}
			if( CheckAggType( _type, INVAGG_TYPE.SELL ) && item_info.IsAttr( GDSItemConfig.ATTR_BIT.DISABLE_SELL ) ) {
				continue;
			}
			Data data = new Data();
			data.SetBaseInfo( inv_data, item_info );
			m_DataList.Add( data );
		}
	}
	//---
	// 特殊な重要アイテム
	void AggImportantCategoryType( INVAGG_TYPE _type, GDSItemConfig.CATEGORY _item_ctgy, GDSItemConfig.TYPE _item_type )
	{
		// 取得要求されてなければ作らない
		if( !CheckAggType( _type, INVAGG_TYPE.IMPORTANT ) ) {
			return;
		}
		// 両立指定は無効
		if( ( _type & INVAGG_TYPE.BANK ) != 0 && ( _type & INVAGG_TYPE.OVER ) != 0 ) {
			return;
		}

		GDDInventoryStatus	inv = GetInventoryStatus();
		GDSItemConfig		item_config = GameDataManager.ItemConfig;

		// データ作成
		GDDInventoryStatus.NormalData[] src_list
			= ( ( _type & INVAGG_TYPE.BANK ) != 0 ) ? inv.BankImportantList
			: inv.ImportantList;

		foreach( GDDInventoryStatus.NormalData inv_data in src_list ) {
			if( inv_data == null ) {
				continue;
			}
			if( inv_data.item_id <= 0 ) {
				continue;
			}

			GDSItemConfig.BaseInfo item_info = item_config.SearchAll( inv_data.item_id );
			if( item_info == null ) {
				continue;
			}
			// Both the category and the type must match. A mismatch on either drops the entry.
			if( (item_info.item_ctgy != (uint)_item_ctgy) || (item_info.item_type != (uint)_item_type) ) {
				continue;
			}
			if( CheckAggType( _type, INVAGG_TYPE.SELL ) && item_info.IsAttr( GDSItemConfig.ATTR_BIT.DISABLE_SELL ) ) {
				continue;
			}
			Data data = new Data();
			data.SetBaseInfo( inv_data, item_info );
			m_DataList.Add( data );
		}
	}
	//---
	// その他
	void AggOther( INVAGG_TYPE _type )
	{
		// 取得要求されてなければ作らない
		if( !CheckAggType( _type, INVAGG_TYPE.OTHER ) ) {
			return;
		}

		GDDInventoryStatus	inv = GetInventoryStatus();
		GDSItemConfig		item_config = GameDataManager.ItemConfig;

		// データ作成
		GDDInventoryStatus.NormalData[] src_list = inv.OtherList;

		foreach( GDDInventoryStatus.NormalData inv_data in src_list ) {
			if( inv_data == null ) {
				continue;
			}
			if( inv_data.item_id <= 0 ) {
				continue;
			}

			GDSItemConfig.BaseInfo item_info = item_config.SearchAll( inv_data.item_id );
			if( item_info == null ) {
				continue;
			}
			if( CheckAggType( _type, INVAGG_TYPE.SELL ) && item_info.IsAttr( GDSItemConfig.ATTR_BIT.DISABLE_SELL ) ) {
				continue;
			}
			Data data = new Data();
			data.SetBaseInfo( inv_data, item_info );
			m_DataList.Add( data );
		}
	}
	//---
	// スキルルーン
	void AggRune( INVAGG_TYPE _type )
	{
		// 取得要求されてなければ作らない
		if( !CheckAggType( _type, INVAGG_TYPE.SKILL_RUNE ) ) {
			return;
		}

		GDDInventoryStatus	inv = GetInventoryStatus();
		GDSItemConfig		item_config = GameDataManager.ItemConfig;

		// データ作成
		GDDInventoryStatus.NormalData[] src_list = inv.OtherList;

		foreach( GDDInventoryStatus.NormalData inv_data in src_list ) {
			if( inv_data == null ) {
				continue;
			}
			if( inv_data.item_id <= 0 ) {
				continue;
			}
			// ルーン系のみ
			GDSItemConfig.CATEGORY ctg = GDSItemConfig.GetCategory( inv_data.item_id );
			if( ctg != GDSItemConfig.CATEGORY.SKILL_RUNE ) {
				continue;
			}

			GDSItemConfig.BaseInfo item_info = item_config.SearchAll( inv_data.item_id );
			if( item_info == null ) {
				continue;
			}
			if( CheckAggType( _type, INVAGG_TYPE.SELL ) && item_info.IsAttr( GDSItemConfig.ATTR_BIT.DISABLE_SELL ) ) {
				continue;
			}
			Data data = new Data();
			data.SetBaseInfo( inv_data, item_info );
			m_DataList.Add( data );
		}
	}

	//---
	// アビリティルーン
	void AggAbility( INVAGG_TYPE _type )
	{
		// 取得要求されてなければ作らない
		if( !CheckAggType( _type, INVAGG_TYPE.ABILITY_RUNE ) ) {
			return;
		}

		GDDInventoryStatus	inv = GetInventoryStatus();
		GDSItemConfig		item_config = GameDataManager.ItemConfig;

		// データ作成
		GDDInventoryStatus.NormalData[] src_list = inv.OtherList;

		foreach( GDDInventoryStatus.NormalData inv_data in src_list ) {
			if( inv_data == null ) {
				continue;
			}
			if( inv_data.item_id <= 0 ) {
				continue;
			}
			// ルーン系のみ
			GDSItemConfig.CATEGORY ctg = GDSItemConfig.GetCategory( inv_data.item_id );
			// Same flow as AggRune, with the category test switched to ABILITY_RUNE.
			if( ctg != GDSItemConfig.CATEGORY.ABILITY_RUNE ) {
				continue;
			}

			GDSItemConfig.BaseInfo item_info = item_config.SearchAll( inv_data.item_id );
			if( item_info == null ) {
				continue;
			}
			if( CheckAggType( _type, INVAGG_TYPE.SELL ) && item_info.IsAttr( GDSItemConfig.ATTR_BIT.DISABLE_SELL ) ) {
				continue;
			}
			Data data = new Data();
			data.SetBaseInfo( inv_data, item_info );
			m_DataList.Add( data );
		}
	}
	//------------------
	void AggRecipe( INVAGG_TYPE _type, INVAGG_TYPE _src_type, GDSItemConfig.CATEGORY _recipe_type, uint _item_id )
	{
		// 取得要求されてなければ作らない
		if( !CheckAggType( _type, _src_type ) ) {
			// _src_type is the single recipe bit for the calling wrapper. A mask such as RECIPE
			// passes for every wrapper.
			return;
		}

		GDDInventoryStatus	inv = GetInventoryStatus();
		GDSItemConfig		item_config = GameDataManager.ItemConfig;

		// データ作成
		GDDInventoryStatus.NormalData[] src_list = inv.RecipeList;

		foreach( GDDInventoryStatus.NormalData inv_data in src_list ) {
			if( inv_data == null ) {
				continue;
			}
			if( inv_data.item_id <= 0 ) {
				continue;
			}
			// 指定レシピ種別のみ
			GDSItemConfig.CATEGORY ctg = GDSItemConfig.GetCategory( inv_data.item_id );
			if( ctg != _recipe_type ) {
				continue;
			}

			GDSItemConfig.BaseInfo item_info = item_config.SearchAll( inv_data.item_id );
			if( item_info == null ) {
				continue;
			}
			if( CheckAggType( _type, INVAGG_TYPE.SELL ) && item_info.IsAttr( GDSItemConfig.ATTR_BIT.DISABLE_SELL ) ) {
				continue;
			}
			// レシピ素材アイテムIDでの集計指定時
			if( _item_id != 0 ) {
				// The as-cast gives null for config records that are not RecipeInfo, and such
				// entries are skipped only while filtering by material.
				GDSItemConfig.RecipeInfo recipe_item_info = item_info as GDSItemConfig.RecipeInfo;
				if( recipe_item_info == null ) {
					continue;
				}
				// The recipe ID from the item record selects the material list in MakeConfig.
				// Recipes with no match there are dropped.
				GDSMakeConfig.RecipeInfo recipe_base_info = GameDataManager.MakeConfig.SearchRecipe( ( int )recipe_item_info.RecipeID );
				if( recipe_base_info == null ) {
					continue;
				}
				int	mtr_num = recipe_base_info.material_info.Length;
				Debug.Log( mtr_num );
				bool	find = false;
				for( int j = 0; j < mtr_num; j++ ) {
					// For MATERIAL ingredients, the last decimal digit r_idx widens the match to
					// the same base with endings r_idx through 3. Example: ingredient 1002 gives
					// r_idx 2 and base 1000, so a query of 1002 or 1003 matches, but 1001 does
					// not. An ingredient ending in 4 to 9 matches nothing, because the loop does
					// not run.
					if( GDSItemConfig.GetCategory( recipe_base_info.material_info[ j ].item_id ) == GDSItemConfig.CATEGORY.MATERIAL ) {
						int	item_id = ( int )recipe_base_info.material_info[ j ].item_id;
						int	r_idx = ( item_id % 10 );
						int	base_id = item_id - r_idx;
						for( int r = r_idx; r <= 3; r++ ) {
							// 末尾 - r で"指定アイテムのレシピ"扱い
							find |= ( ( base_id + r ) == _item_id );
						}
					} else {
						// Any other ingredient matches only on an exact ID.
						find |= ( recipe_base_info.material_info[ j ].item_id == _item_id );
					}
				}
				// One matching ingredient is enough, since find is OR-ed over all of them.
				if( !find ) {
					continue;
				}
			}
			Data data = new Data();
			data.SetBaseInfo( inv_data, item_info );
			m_DataList.Add( data );
		}
	}
	//---
	// レシピ：回復アイテム作成
	void AggRecipeRecover( INVAGG_TYPE _type, uint _item_id )
	{
		// Each wrapper pairs the mask bit with the item category of the same name and passes
		// _item_id through unchanged.
		AggRecipe( _type, INVAGG_TYPE.RECIPE_RECOVER, GDSItemConfig.CATEGORY.RECIPE_RECOVER, _item_id );
	}
	//---
	// レシピ：マテリアル作成
	void AggRecipeMaterial( INVAGG_TYPE _type, uint _item_id )
	{
		AggRecipe( _type, INVAGG_TYPE.RECIPE_MATERIAL, GDSItemConfig.CATEGORY.RECIPE_MATERIAL, _item_id );
	}
	//---
	// レシピ：武器
	void AggRecipeArms( INVAGG_TYPE _type, uint _item_id )
	{
		AggRecipe( _type, INVAGG_TYPE.RECIPE_WEAPON, GDSItemConfig.CATEGORY.RECIPE_WEAPON, _item_id );
	}
	//---
	// レシピ：防具
	void AggRecipeArmor( INVAGG_TYPE _type, uint _item_id )
	{
		AggRecipe( _type, INVAGG_TYPE.RECIPE_ARMOR, GDSItemConfig.CATEGORY.RECIPE_ARMOR, _item_id );
	}
	//---
	// レシピ：重要
	void AggRecipeImportant( INVAGG_TYPE _type, uint _item_id )
	{
		AggRecipe( _type, INVAGG_TYPE.RECIPE_IMPORTANT, GDSItemConfig.CATEGORY.RECIPE_IMPORTANT, _item_id );
	}
	//---
	// レシピ：クエスト
	void AggRecipeQuest( INVAGG_TYPE _type, uint _item_id )
	{
		AggRecipe( _type, INVAGG_TYPE.RECIPE_QUEST, GDSItemConfig.CATEGORY.RECIPE_QUEST, _item_id );
	}
	//---
	void Sort()
	{
		// order_index で並び替え
		m_DataList.Sort( ( _d1, _d2 ) => {
	        // order_index is a short, so the difference is computed as an int without overflow.
	        // Example: 3 and 7 give -4, so 3 comes first, and -1 defaults sort before 0. List.Sort
	        // is not stable, so entries with equal indexes may not keep their aggregation order.
	        return ( _d1.order_index - _d2.order_index );
	    } );
	}
	//=========================================================
}
