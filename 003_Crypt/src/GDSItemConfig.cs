/*
 * Loads the game's item tables and answers lookups on them: consumables, equipment, important
 * items, runes, recipes, equipment-skill level-up and mutation tables, growth patterns, set
 * effects, hide conditions and ranking-record effects. Build empties every collection and then
 * passes the binary script to ScriptInterpreter.Parse, which calls the tag handlers listed in
 * s_tag. Each handler reads its ScriptArg array and either adds a new entry or fills in the entry
 * registered just before it, using the shared TmpBuildParam. Because of this, child lines such as
 * obtain, effect, skill and condition lines must follow their parent record, and every list-begin
 * tag must come before its entries. After parsing, each equipment entry is linked to its growth
 * pattern, and item ids are decoded by fixed decimal digit positions into category, type, number
 * and quality.
 */
using System;
using System.Collections.Generic;

public class GDSItemConfig : GDSBase
{
	//==============================================================================
	// public
	//==============================================================================
	public const int EQUIP_SKILL_SLOT_MAX = 4;			// 装備スキル最大数

	public const int EQUIP_SKILL_LVUP_MAX = 3;			// 装備スキル強化回数

	/// <summary>
	/// Upgrade levels are clamped to this value in CalcItemLv and EquipGrowth.GetVal, so usable
	/// levels run from 0 to 3.
	/// </summary>
	public const byte EQUIP_ITEM_LV_MAX = 3;			// 装備品の強化段階値最大数

	/// <summary>
	/// Four entries, one per level 0 to 3, size equip_st_rank and item_lv_prm. Growth patterns
	/// store one fewer value because GetVal returns a fixed rate of 1.0 for level 0.
	/// </summary>
	public const byte EQUIP_ITEM_LV_NUM = 4;			// 装備品の強化段階値の配列数

	/// <summary>
	/// SET_EFFECT_INFO always reads this many item-id arguments and then drops the ones that are
	/// zero.
	/// </summary>
	public const byte SET_EFFECT_ITEM_NUM = 5;			// セット装備品の数

	/// <summary>
	/// Four type/value pairs follow the item ids in SET_EFFECT_INFO, so that tag needs 1 + 5 + 8 =
	/// 14 arguments.
	/// </summary>
	public const byte SET_EFFECT_ESKILL_NUM = 4;		// セット効果装備スキルの最大数

	/// <summary>
	/// Each ranking-effect line carries an event, a rank threshold and this many type/value pairs,
	/// so it needs 2 + 8 = 10 arguments.
	/// </summary>
	public const byte RANK_EFFECT_ESKILL_NUM = 4;		// ランキング記録装備スキルの最大数
	
	public const byte MATERIAL_QUALITY_MAX = 3;			// 素材アイテムの品質値最大数

	//==============================================================================
	// private
	//==============================================================================
	private const uint		CATEGORY_NO_VALUE = 10000000u;		// アイテムIDのカテゴリの桁
	/// <summary>
	/// Item ids are read as decimal digit fields. id / 10000000 gives the category and id / 100000
	/// % 100 gives the two type digits, so 41203015 is category 4 (WEAPON) with type 12.
	/// </summary>
	private const uint		TYPE_NO_VALUE = 100000u;			// アイテムIDの種別の桁
	/// <summary>
	/// Adding 200000000 raises the category field by 20. Weapon id 41203015 therefore maps to
	/// recipe id 241203015, whose category 24 is RECIPE_WEAPON; RecipeInfo.TargetID subtracts the
	/// offset again.
	/// </summary>
	private const uint		RECIPE_ID_OFFSET = 200000000u;		// レシピIDのオフセット
	/// <summary>
	/// For the item with this id, BaseInfo.stack_max and stack_group return the player's
	/// FairyPieceMax instead of the stored value.
	/// </summary>
	private const uint		ITEM_KEY_FAIRY_PIECE = 60300031u;	// 妖精のかけら
	/// <summary>
	/// Passed to FlagStatus.GetLocalBitFlagByCRC in ObtainInfo.GetObtainText to decide whether a
	/// field map shows its rank.
	/// </summary>
	private const uint		GLOBAL_ITEM_LIST_FLAG = 1072967082u;	// アイテム一覧の表示フラグ(CRC)

	/// <summary>
	/// EquipCond keeps one required level per job, and ITEM_EQUIP_COND reads this many levels after
	/// the gender argument.
	/// </summary>
	private const int		EQUIP_JOB_NUM = 4;					// 装備条件の職業数
	/// <summary>
	/// Bits 1 and 2 together. IsEnableEquipGender uses this value in place of GENDER.NONE, so an
	/// unset gender overlaps either bit.
	/// </summary>
	private const int		GENDER_BIT_ALL = 3;					// 全性別ビット

	/// <summary>
	/// GetDefNameID appends the item id padded to nine digits, for example name_041203015.
	/// </summary>
	private const string	ITEM_TEXT_ID_PRE = "name_";			// 名前テキストIDの接頭辞
	/// <summary>
	/// Default description ids use either the nine-digit id or, for materials and free-quest items,
	/// the two-digit category plus the two-digit type, for example desc_0301.
	/// </summary>
	private const string	ITEM_DESC_ID_PRE = "desc_";			// 説明テキストIDの接頭辞

	/// <summary>
	/// EquipSkill.base_type keeps type % 10000, so types 20005 and 5 both match
	/// ITEM_EQUIP_ESKILLVAL_ABILITY_ADD_ATK.
	/// </summary>
	private const int		ITEM_EQUIP_ESKILLVAL_BASE_TYPE = 10000;		// 装備スキル基本タイプの除数
	/// <summary>
	/// For this type, GetTextS builds the text from a battle command's status effect rather than
	/// from the item text table.
	/// </summary>
	private const int		ITEM_EQUIP_ESKILLVAL_BATTLE_START = 531;	// 戦闘開始時に状態異常にするスキル
	/// <summary>
	/// For this type, GetTextS picks text variant 0 when the value is zero or positive and variant
	/// 1 when it is negative.
	/// </summary>
	private const int		ITEM_EQUIP_ESKILLVALMAG_BASE_TYPE = 601;	// 属性スキル
	/// <summary>
	/// GetTextS compares type / 10 with 540 / 10 = 54, so every type from 540 to 549 gets the
	/// map-entry text.
	/// </summary>
	private const int		ITEM_EQUIP_ESKILLVAL_MAP_ENTER = 540;		// マップ進入スキル

	// バトルステータス増加スキル
	private const int		ITEM_EQUIP_ESKILLVAL_ABILITY_ADD_ATK = 5;
	private const int		ITEM_EQUIP_ESKILLVAL_ABILITY_ADD_DEF = 6;
	private const int		ITEM_EQUIP_ESKILLVAL_ABILITY_ADD_MAG = 7;
	private const int		ITEM_EQUIP_ESKILLVAL_ABILITY_ADD_AGI = 8;

	// 装備パラメータ増加スキル
	private const int		ITEM_EQUIP_ESKILLVAL_PARAM_ADD_STR = 11;
	private const int		ITEM_EQUIP_ESKILLVAL_PARAM_ADD_MND = 12;
	private const int		ITEM_EQUIP_ESKILLVAL_PARAM_ADD_DEX = 13;
	private const int		ITEM_EQUIP_ESKILLVAL_PARAM_ADD_QUI = 14;
	private const int		ITEM_EQUIP_ESKILLVAL_PARAM_ADD_DEF = 15;
	private const int		ITEM_EQUIP_ESKILLVAL_PARAM_ADD_AGI = 16;

	// ベース情報の引数の数
	private static int ITEM_BASE_ARG_NUM = 11;

	// ビルド時の一時パラメータ
	private TmpBuildParam	m_TmpBuildParam;

	/// <summary>
	/// Each table is keyed by its entry's key property. The list-begin tags call Setup with the
	/// count given in the script before entries are added, and the array properties below expose
	/// the stored entries through Array.
	/// </summary>
	private Collection<ConsumeInfo>			m_ConsumeList = new Collection<ConsumeInfo>();
	private Collection<EquipInfo>			m_EquipList = new Collection<EquipInfo>();
	private Collection<ImportantInfo>		m_ImportantList = new Collection<ImportantInfo>();
	private Collection<RuneInfo>			m_RuneList = new Collection<RuneInfo>();
	private Collection<RecipeInfo>			m_RecipeList = new Collection<RecipeInfo>();
	private Collection<LvupEquipSkill>		m_LvupESkillList = new Collection<LvupEquipSkill>();
	private Collection<MutateEquipSkill>	m_MutateESkillList = new Collection<MutateEquipSkill>();
	private Collection<EquipGrowth>			m_EquipGrowthList = new Collection<EquipGrowth>();
	private Collection<SetEffect>			m_SetEffectList = new Collection<SetEffect>();
	private Collection<HideInfo>			m_HideInfoList = new Collection<HideInfo>();
	private Collection<RankEffect>			m_RankEffectList = new Collection<RankEffect>();

	// スクリプトのタグ
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag( ITEM_CONSUME_LIST_BEG ),
		new ScriptInterpreter.Tag( ITEM_CONSUME ),
		new ScriptInterpreter.Tag( "ITEM_CONSUME_OBTAIN", ITEM_OBTAIN ),
		new ScriptInterpreter.Tag( "ITEM_CONSUME_EFFECT", ITEM_EFFECT ),
		new ScriptInterpreter.Tag( ITEM_EQUIP_LIST_BEG ),
		new ScriptInterpreter.Tag( ITEM_EQUIP ),
		new ScriptInterpreter.Tag( ITEM_EQUIP_INIT_SKILL ),
		new ScriptInterpreter.Tag( ITEM_EQUIP_COND ),
		new ScriptInterpreter.Tag( "ITEM_EQUIP_OBTAIN", ITEM_OBTAIN ),
		new ScriptInterpreter.Tag( "ITEM_EQUIP_EFFECT", ITEM_EFFECT ),
		new ScriptInterpreter.Tag( ITEM_IMPORTANT_LIST_BEG ),
		new ScriptInterpreter.Tag( ITEM_IMPORTANT ),
		new ScriptInterpreter.Tag( "ITEM_IMPORTANT_OBTAIN", ITEM_OBTAIN ),
		new ScriptInterpreter.Tag( "ITEM_IMPORTANT_EFFECT", ITEM_EFFECT ),
		new ScriptInterpreter.Tag( ITEM_RUNE_LIST_BEG ),
		new ScriptInterpreter.Tag( ITEM_RUNE ),
		new ScriptInterpreter.Tag( "ITEM_RUNE_OBTAIN", ITEM_OBTAIN ),
		new ScriptInterpreter.Tag( "ITEM_RUNE_EFFECT", ITEM_EFFECT ),
		new ScriptInterpreter.Tag( ITEM_RUNE_SKILL ),
		new ScriptInterpreter.Tag( ITEM_RUNE_EXCLUDE_RUNE ),
		new ScriptInterpreter.Tag( ITEM_RECIPE_LIST_BEG ),
		new ScriptInterpreter.Tag( ITEM_RECIPE ),
		new ScriptInterpreter.Tag( "ITEM_RECIPE_OBTAIN", ITEM_OBTAIN ),
		new ScriptInterpreter.Tag( LVUP_ESKILL_TABLE_LIST_BEG ),
		new ScriptInterpreter.Tag( LVUP_ESKILL_TABLE ),
		new ScriptInterpreter.Tag( LVUP_ESKILL_TABLE_LV0_LIST_BEG ),
		new ScriptInterpreter.Tag( LVUP_ESKILL_TABLE_LV0 ),
		new ScriptInterpreter.Tag( LVUP_ESKILL_TABLE_LV1_LIST_BEG ),
		new ScriptInterpreter.Tag( LVUP_ESKILL_TABLE_LV1 ),
		new ScriptInterpreter.Tag( LVUP_ESKILL_TABLE_LV2_LIST_BEG ),
		new ScriptInterpreter.Tag( LVUP_ESKILL_TABLE_LV2 ),
		new ScriptInterpreter.Tag( LVUP_ESKILL_TABLE_LV3_LIST_BEG ),
		new ScriptInterpreter.Tag( LVUP_ESKILL_TABLE_LV3 ),
		new ScriptInterpreter.Tag( MUTATE_ESKILL_TABLE_LIST_BEG ),
		new ScriptInterpreter.Tag( MUTATE_ESKILL_TABLE ),
		new ScriptInterpreter.Tag( MUTATE_ESKILL_TABLE_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( MUTATE_ESKILL_TABLE_DATA ),
		new ScriptInterpreter.Tag( EQUIP_GROWTH_PTN_LIST_BEG ),
		new ScriptInterpreter.Tag( EQUIP_GROWTH_PTN ),
		new ScriptInterpreter.Tag( SET_EFFECT_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( SET_EFFECT_INFO ),
		new ScriptInterpreter.Tag( HIDE_COND_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( HIDE_COND_INFO ),
		new ScriptInterpreter.Tag( RANK_EFFECT_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( RANK_EFFECT_INFO ),
		new ScriptInterpreter.Tag( RANK_EFFECT_INFO_EFFECT_LIST_BEG ),
		new ScriptInterpreter.Tag( RANK_EFFECT_INFO_EFFECT ),
	};

	// 装備パラメータ数
	public static int EQUIP_PARAM_NUM
	{
		// Six, taken from EQUIP_PARAM.NUM. It sizes equip_prm and bounds the per-parameter loops
		// in ITEM_EQUIP and the Calc methods.
		get{ return (int)EQUIP_PARAM.NUM; }
	}

	// 消費アイテム配列
	public ConsumeInfo[] ConsumeList
	{
		// This property and the other list properties below return the collection's Array.
		// SearchSetEffect, SearchSetEffectByItemId and the ranking searches iterate these arrays
		// directly.
		get{ return m_ConsumeList.Array; }
	}

	// 装備品配列
	public EquipInfo[] EquipList
	{
		get{ return m_EquipList.Array; }
	}

	// 重要アイテム配列
	public ImportantInfo[] ImportantList
	{
		get{ return m_ImportantList.Array; }
	}

	// ルーンアイテム配列
	public RuneInfo[] RuneList
	{
		get{ return m_RuneList.Array; }
	}

	// レシピアイテム配列
	public RecipeInfo[] RecipeList
	{
		get{ return m_RecipeList.Array; }
	}

	// 装備スキル強化テーブル配列
	public LvupEquipSkill[] LvupESkillList
	{
		get{ return m_LvupESkillList.Array; }
	}

	// 装備スキル突然変異テーブル配列
	public MutateEquipSkill[] MutateESkillList
	{
		get{ return m_MutateESkillList.Array; }
	}

	// 装備品成長パターン配列
	public EquipGrowth[] EquipGrowthList
	{
		get{ return m_EquipGrowthList.Array; }
	}

	// セット効果配列
	public SetEffect[] SetEffectList
	{
		get{ return m_SetEffectList.Array; }
	}

	// 非表示条件配列
	public HideInfo[] HideInfoList
	{
		get{ return m_HideInfoList.Array; }
	}

	// ランキング記録装備品配列
	public RankEffect[] RankEffectList
	{
		get{ return m_RankEffectList.Array; }
	}
	
	//------------------------------------------------------------------------------
	/**
	 * @brief	アイテムIDからカテゴリを取得
	 */
	//------------------------------------------------------------------------------
	public static CATEGORY GetCategory( uint _item_id )
	{
		// Integer division keeps only the digits above the seventh. 51234567 / 10000000 = 5
		// (ARMOR), and recipe ids such as 241203015 give 24. A number with no matching CATEGORY
		// member is still returned as that number.
		CATEGORY	ctgy = (CATEGORY)( _item_id / CATEGORY_NO_VALUE );

		return ctgy;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	アイテムIDから種別を取得
	 */
	//------------------------------------------------------------------------------
	public static TYPE GetType( uint _item_id )
	{
		// Takes the two digits after the category: 51234567 / 100000 = 512, and 512 % 100 = 12.
		// The same number names different TYPE members in different categories, so compare it
		// together with the category.
		TYPE	type = (TYPE)( _item_id / TYPE_NO_VALUE % 100u );

		return type;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	アイテムIDからバリエーションを取得
	 */
	//------------------------------------------------------------------------------
	public static byte GetQuality( uint _item_id )
	{
		// Returns the last decimal digit, so 30100023 gives 3.
		byte	qly = (byte)( _item_id % 10u );

		return qly;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	アイテムIDから装備品かを判定
	 */
	//------------------------------------------------------------------------------
	public static bool IsEquip( uint _item_id )
	{
		// Only the WEAPON and ARMOR categories count; equipment recipes (categories 24 and 25) do
		// not.
		CATEGORY	ctgy = GetCategory( _item_id );

		if( ctgy == CATEGORY.WEAPON || ctgy == CATEGORY.ARMOR ) {
			return true;
		}

		return false;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	アイテムIDから重要アイテムかを判定
	 */
	//------------------------------------------------------------------------------
	public static bool IsImportntItem( uint _item_id )
	{
		// QUEST-category items return false here, even though SearchAll looks up both IMPORTANT
		// and QUEST items in the important table.
		CATEGORY	ctgy = GetCategory( _item_id );

		if( ctgy == CATEGORY.IMPORTANT ) {
			return true;
		}

		return false;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	アイテムIDからレシピアイテムかを判定
	 */
	//------------------------------------------------------------------------------
	public static bool IsRecipeItem( uint _item_id )
	{
		CATEGORY	ctgy = GetCategory( _item_id );

		// Furniture recipes count here, but SearchAll sends them to HousingConfig rather than to
		// this class's recipe table.
		if( ctgy == CATEGORY.RECIPE_ARMOR
		||  ctgy == CATEGORY.RECIPE_FURNITURE
		||  ctgy == CATEGORY.RECIPE_IMPORTANT
		||  ctgy == CATEGORY.RECIPE_MATERIAL
		||  ctgy == CATEGORY.RECIPE_QUEST
		||  ctgy == CATEGORY.RECIPE_RECOVER
		||  ctgy == CATEGORY.RECIPE_WEAPON ) {
			return true;
		}

		return false;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	アイテムIDからパッシブルーンかを判定
	 */
	//------------------------------------------------------------------------------
	public static bool IsPassiveRune( uint _item_id )
	{
		// Only ABILITY_RUNE returns true; SKILL_RUNE items return false.
		CATEGORY	ctgy = GetCategory( _item_id );

		if( ctgy == CATEGORY.ABILITY_RUNE ) {
			return true;
		}

		return false;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	アイテムIDからレシピアイテムIDを取得
	 */
	//------------------------------------------------------------------------------
	public static uint GetRecipeID( uint _item_id )
	{
		// Pure arithmetic with no table lookup, so the returned id need not exist in the recipe
		// list. For example, 41203015 becomes 241203015.
		uint recipe_id = _item_id + RECIPE_ID_OFFSET;

		return recipe_id;
	}



	//------------------------------------------------------------------------------
	/**
	 * @brief	指定したアイテムを全カテゴリから検索
	 */
	//------------------------------------------------------------------------------
	public BaseInfo SearchAll( uint _item_id )
	{
		// Dispatches on the category digits to the matching table. Ids whose category matches no
		// case, such as 0, fall through to null.
		CATEGORY	ctgy = GetCategory( _item_id );

		switch( ctgy ) {
		case CATEGORY.CHARGE:
		case CATEGORY.CONSUME:
		case CATEGORY.MATERIAL:
			return SearchConsume( _item_id );
		case CATEGORY.WEAPON:
		case CATEGORY.ARMOR:
			{
				// Passing JOB.NUM fails the job test in SearchEquip, so the redirection is skipped
				// and a transform weapon's own entry is returned here.
				return SearchEquip( _item_id, GameDataCommon.JOB.NUM );
			}
		case CATEGORY.IMPORTANT:
		case CATEGORY.QUEST:
			return SearchImportant( _item_id );
		case CATEGORY.SKILL_RUNE:
		case CATEGORY.ABILITY_RUNE:
			return SearchRune( _item_id );

		case CATEGORY.RECIPE_RECOVER:
		case CATEGORY.RECIPE_MATERIAL:
		case CATEGORY.RECIPE_WEAPON:
		case CATEGORY.RECIPE_ARMOR:
		case CATEGORY.RECIPE_IMPORTANT:
		case CATEGORY.RECIPE_QUEST:
			return SearchRecipe( _item_id );

		case CATEGORY.FURNITURE:
			// Furniture items and furniture recipes are stored in HousingConfig, and its results
			// are returned as BaseInfo.
			return GameDataManager.HousingConfig.SearchItem( _item_id );

		case CATEGORY.RECIPE_FURNITURE:
			return GameDataManager.HousingConfig.SearchRecipe( _item_id );
		}

		// 未知なカテゴリ
		return null;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	指定したアイテムを消費カテゴリから検索
	 */
	//------------------------------------------------------------------------------
	public ConsumeInfo SearchConsume( uint _item_id )
	{
		// The uint id is cast to int to match the collection key, the same cast that BaseInfo.key
		// applies.
		return m_ConsumeList.Search((int)_item_id );
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	指定したアイテムを装備品から検索
	 * @note	魔法珠は装備している職業でデータが違うので、特別処理がある
	 */
	//------------------------------------------------------------------------------
	public EquipInfo SearchEquip( uint _item_id, GameDataCommon.JOB _job_id = GameDataCommon.JOB.NONE )
	{
		EquipInfo	info = m_EquipList.Search( (int)_item_id );

		// 装備品が存在しない
		if( info == null ) {
			return info;
		}

		// 魔法珠専用のパラメータ検索に飛ばす
		if( info.item_ctgy == (uint)CATEGORY.WEAPON
		&&  info.item_type == (uint)TYPE.TRANSFORM ) {
			// Redirection runs only for job ids below JOB.NUM. Inside the block, NONE is replaced
			// by the player's current job, and the first initial-equipment id of that job supplies
			// the weapon type. For example, entry 49900123 with init_equip[0] = 40300001 becomes
			// 4*10000000 + 3*100000 + 123 = 40300123, and the lookup of that id replaces the
			// transform entry.
			if( _job_id < GameDataCommon.JOB.NUM )
			{
				GameDataCommon.JOB	job_id = ( _job_id == GameDataCommon.JOB.NONE ) ? PlayDataManager.PlayerData.PlayerStatus.CurJobID : _job_id;
				GDSCharaParam.CharaParam	chara_prm = GameDataManager.CharaParam.SearchCharaParam( job_id );
				// If the job has no CharaParam, no second lookup happens and the transform entry
				// itself is returned.
				if( chara_prm != null ) {
					uint	trans_anmid = chara_prm.init_equip[ 0 ];
					uint	trans_itmid = (uint)CATEGORY.WEAPON*CATEGORY_NO_VALUE+(uint)GetType( trans_anmid )*TYPE_NO_VALUE+info.item_id%10000u;

					info = m_EquipList.Search( (int)trans_itmid );
				}
			}
		}

		return info;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	指定したアイテムを重要品から検索
	 */
	//------------------------------------------------------------------------------
	public ImportantInfo SearchImportant( uint _item_id )
	{
		return m_ImportantList.Search((int)_item_id );
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	指定したアイテムをルーンから検索
	 */
	//------------------------------------------------------------------------------
	public RuneInfo SearchRune( uint _item_id )
	{
		return m_RuneList.Search((int)_item_id );
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	指定したアイテムをレシピから検索
	 */
	//------------------------------------------------------------------------------
	public RecipeInfo SearchRecipe( uint _item_id )
	{
		return m_RecipeList.Search((int)_item_id );
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	指定した装備スキル強化情報を検索
	 */
	//------------------------------------------------------------------------------
	public LvupEquipSkill SearchLvupEquipSkill( uint _id )
	{
		return m_LvupESkillList.Search((int)_id );
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	指定した装備スキル突然変異情報を検索
	 */
	//------------------------------------------------------------------------------
	public MutateEquipSkill SearchMutateEquipSkill( uint _id )
	{
		return m_MutateESkillList.Search((int)_id );
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	指定した装備品成長情報を検索
	 */
	//------------------------------------------------------------------------------
	public EquipGrowth SearchEquipGrowth( uint _id )
	{
		// Build calls this once for each equipment entry after parsing, passing the entry's
		// equip_growth_type.
		return m_EquipGrowthList.Search((int)_id );
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	指定したセット効果情報を検索
	 */
	//------------------------------------------------------------------------------
	public SetEffect SearchSetEffect( uint _id )
	{
		return m_SetEffectList.Search((int)_id);
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	アイテムから該当するセット効果情報を検索
	 */
	//------------------------------------------------------------------------------
	public SetEffect SearchSetEffectByItemId( uint _item_id )
	{
		// Reads the set list from GameDataManager.ItemConfig rather than from this instance's own
		// field. It returns the first set, in list order, that requires the item, or null when
		// none does. An item that belongs to several sets always yields the earliest one.
		SetEffect[] set_eff_list = GameDataManager.ItemConfig.SetEffectList;

		for( int i = 0; i < set_eff_list.Length; i++ ) {
			for( int j = 0; j < set_eff_list[i].GetItemNum(); j++ ) {
				if( _item_id == set_eff_list[i].GetItemId( j ) ) {
					return set_eff_list[i];
				}
			}
		}

		return null;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	セット装備情報を検索
	 */
	//------------------------------------------------------------------------------
	public SetEffect SearchSetEffect( uint[] _item_list )
	{
		List<SetEffect> set_eff_list = new List<SetEffect>();

		// マッチする可能性がある装備セットを絞り込む
		foreach( SetEffect set_eff in SetEffectList )
		{
			// A set becomes a candidate only if every id it requires appears in _item_list; extra
			// items in the list do not matter.
			bool	native_chk = true;

			for( int c = 0; c < set_eff.GetItemNum(); c++ ) {
				// Array.Exists runs the lambda immediately, so the lambda sees the current value
				// of c.
				if( !Array.Exists( _item_list, x => (x==set_eff.GetItemId(c)) ) ) {
					native_chk = false;
					break;
				}
			}
			if( native_chk ) {
				set_eff_list.Add( set_eff );
			}
		}

		// 装備数が少ない順に並び変え
		set_eff_list.Sort( (SetEffect x, SetEffect y) => {
				// Sorts by required-item count, smallest first. If the list holds A, B and C, a
				// set needing A and B beats one needing A, B and C. A set with no required items
				// passes the filter for any list and sorts first. List.Sort is not stable, so it
				// guarantees no order among sets with equal counts.
				return x.GetItemNum()-y.GetItemNum();
		} );

		// Returns the matching set with the fewest required items, or null if no set matched.
		return set_eff_list.Count > 0 ? set_eff_list[0] : null;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	非表示条件情報を検索
	 */
	//------------------------------------------------------------------------------
	public bool IsHide( uint _item_id )
	{
		// An id with no hide entry is visible (false); otherwise the stored condition expression
		// decides.
		bool	ret = false;

		HideInfo	hide_inf = m_HideInfoList.Search( (int)_item_id );
		if( hide_inf != null ) {
			ret = hide_inf.IsHide();
		}

		return ret;
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	ランキング記録情報を検索
	 */
	//------------------------------------------------------------------------------
	public EquipSkill[] SearchRankEffect( uint _item_id, ref EVENT_TYPE _evt, ref int _rank )
	{
		// ランキング記録装備品配列
		RankEffect[]	rank_eff_lst = GameDataManager.ItemConfig.RankEffectList;

		// Every entry with this item id is checked in order, and within each entry its slots are
		// checked in index order. The first slot whose event rank qualifies wins.
		foreach( RankEffect rank_eff_val in rank_eff_lst ) {
			if( _item_id == rank_eff_val.item_id ) {
				for( int i = 0; i < rank_eff_val.rank.Length; i++ ) {
					// _evt is overwritten for every slot examined. After a null return it holds
					// the last event tried, or its incoming value if no entry matched.
					_evt = (EVENT_TYPE)rank_eff_val.evt[i];
					int		cur_rank = PlayDataManager.PlayerData.Ranking.GetLastRank( (int)_evt );

					// A rank of 0 or less counts as no record. With thresholds [10, 100] and a
					// last rank of 50 in each slot's event, slot 0 fails (50 > 10), and slot 1
					// returns its skills with _rank set to 50.
					if( cur_rank > 0 && cur_rank <= rank_eff_val.rank[i] ) {
						_rank = cur_rank;
						return rank_eff_val.eskill[i];
					}
				}
			}
		}

		return null;
	}

	/**
	 * @brief	ランキング記録情報を検索
	 */
	public RankEffectData SearchRankEffectData( uint _item_id )
	{
		// ランキング記録装備品配列
		RankEffect[]	rank_eff_lst = GameDataManager.ItemConfig.RankEffectList;

		// Uses the same selection as SearchRankEffect. Instead of ref outputs, it packs the item
		// id, skills, source entry, event and achieved rank into a new RankEffectData.
		foreach( RankEffect rank_eff_val in rank_eff_lst ) {
			if( _item_id == rank_eff_val.item_id ) {
				for( int i = 0; i < rank_eff_val.rank.Length; i++ ) {
					EVENT_TYPE	evt = (EVENT_TYPE)rank_eff_val.evt[i];
					int			cur_rank = PlayDataManager.PlayerData.Ranking.GetLastRank( (int)evt );

					if( cur_rank > 0 && cur_rank <= rank_eff_val.rank[i] ) {
						return new RankEffectData() {
							item_id = rank_eff_val.item_id,
							eskill = rank_eff_val.eskill[i],
							rank_eff = rank_eff_val,
							evt = evt,
							rank = cur_rank
						};
					}
				}
			}
		}

		return null;
	}

	/**
	 * @brief	ランキング記録情報を検索
	 */
	public RankEffectData[] SearchRankEffectDataList( uint[] _item_slot )
	{
		// A null slot array returns null, and so does a list in which no item qualifies, so
		// callers get either null or a non-empty array.
		if( _item_slot == null ) {
			return null;
		}

		List<RankEffectData>	lst_tmp = new List<RankEffectData>();

		// Results keep slot order, and each duplicate id in the slots produces its own result.
		foreach( uint item_id in _item_slot ) {
			RankEffectData	eff_val = SearchRankEffectData( item_id );
			if( eff_val != null ) {
				lst_tmp.Add( eff_val );
			}
		}

		return ( lst_tmp.Count == 0 ) ? null : lst_tmp.ToArray();
	}



	//------------------------------------------------------------------------------
	/**
	 * @brief	バイナリデータに書き出されている内容をパースしてデータ構築をする
	 */
	//------------------------------------------------------------------------------
	public override void Build( byte[] _asset_bytes )
	{
		// Clear runs first so a rebuild never mixes new entries with earlier ones.
		Clear();

		// The handlers reach this temporary state through the config object passed to Parse. It
		// exists only while Parse runs and is dropped right after, so handlers that touch it
		// depend on being called from Build.
		m_TmpBuildParam = new TmpBuildParam();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		m_TmpBuildParam = null;

		// 装備品に成長情報を結び付ける
		foreach( EquipInfo equip_inf in m_EquipList ) {
			equip_inf.equip_growth = SearchEquipGrowth( equip_inf.equip_growth_type );
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	データをクリア
	 */
	//------------------------------------------------------------------------------
	public override void Clear()
	{
		// Empties every table. The temporary build state is not touched here.
		m_ConsumeList.Clear();
		m_EquipList.Clear();
		m_ImportantList.Clear();
		m_RuneList.Clear();
		m_RecipeList.Clear();
		m_LvupESkillList.Clear();
		m_MutateESkillList.Clear();
		m_EquipGrowthList.Clear();
		m_SetEffectList.Clear();
		m_HideInfoList.Clear();
		m_RankEffectList.Clear();
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	全アイテム共通情報の読み込み
	 */
	//------------------------------------------------------------------------------
	private static ScriptInterpreter.Result _ITEM_BASE( BaseInfo _item, ref int _arg_idx, object _param, ScriptArg[] _args )
	{
		// Reads the eleven common fields starting at _arg_idx and leaves _arg_idx just past them,
		// so each caller continues with its own fields from there. If fewer than eleven arguments
		// remain, it returns ERROR without reading anything.
		if( _args.Length - _arg_idx < ITEM_BASE_ARG_NUM ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;

		_item.item_id		= (uint)_args[ _arg_idx++ ].IntValue;
		_item.name_text_id	= _args[ _arg_idx++ ].StringValue;
		_item.desc_text_id	= _args[ _arg_idx++ ].StringValue;
		_item.icon_id		= (uint)_args[ _arg_idx++ ].IntValue;
		_item.stack_max		= (uint)_args[ _arg_idx++ ].IntValue;
		_item.stack_group	= (uint)_args[ _arg_idx++ ].IntValue;

		// スタック数の補正
		if( _item.stack_max < 1u ) {
			_item.stack_max = 1u;
		}
		// Stack sizes are forced into range. A maximum of 0 becomes 1, a group of 0 becomes 1, and
		// a group above the maximum is cut down to it, so a maximum of 3 with a group of 5 stores
		// a group of 3.
		if( _item.stack_group < 1u ) {
			_item.stack_group = 1u;
		} else if( _item.stack_group > _item.stack_max ) {
			_item.stack_group = _item.stack_max;
		}

		_item.rare_rank		= (byte)_args[ _arg_idx++ ].IntValue;
		_item.attr_bit		= (byte)_args[ _arg_idx++ ].IntValue;
		_item.price_buy		= (uint)_args[ _arg_idx++ ].IntValue;
		_item.price_sell	= (uint)_args[ _arg_idx++ ].IntValue;
		_item.order			= (uint)_args[ _arg_idx++ ].IntValue;

		// Recorded so that a following obtain line attaches to this item; every item kind, recipes
		// included, sets this field.
		config.m_TmpBuildParam.LastBase = _item;

		return ScriptInterpreter.Result.OK;
	}

	// 入手情報
	private static ScriptInterpreter.Result ITEM_OBTAIN( object _param, ScriptArg[] _args )
	{
		// Every *_OBTAIN tag name routes here. The four arguments are obtain type, map id, map
		// rank and monster base id, stored on the item last read by _ITEM_BASE. If no item has
		// been read yet, the line is ignored but still returns OK.
		if( _args.Length < 4 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		if( config.m_TmpBuildParam.LastBase != null ) {
			ObtainInfo	info = new ObtainInfo();
			info.type			= (OBTAIN_TYPE)_args[ 0 ].IntValue;
			info.map_id			= (uint)_args[ 1 ].IntValue;
			info.map_rank		= (byte)_args[ 2 ].IntValue;
			info.mons_base_id	= (uint)_args[ 3 ].IntValue;
			config.m_TmpBuildParam.LastBase.obtain_info = info;
		}

		return ScriptInterpreter.Result.OK;
	}

	// エフェクト情報
	private static ScriptInterpreter.Result ITEM_EFFECT( object _param, ScriptArg[] _args )
	{
		// Three type/value pairs fill the effect array of the last consumable, equipment,
		// important item or rune. Recipes never set LastConsume.
		if( _args.Length < 6 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		TmpBuildParam	tmp = config.m_TmpBuildParam;
		if( tmp.LastConsume != null ) {
			// Begin allocates a new array and resets EffectCnt, so a second effect line for the
			// same item replaces the earlier effects instead of adding to them.
			tmp.LastConsume.SetupEffectBegin( 3, ref tmp.EffectCnt );

			int		arg_idx = 0;
			// Pairs with a type of 0 or less are skipped and the array is trimmed afterwards. For
			// example, pairs (1, 500), (0, 0), (8, 100) leave two effects: BATTLE_CMND with 500
			// and EXP with 100.
			for( int i = 0; i < 3; i++ ) {
				int		type = _args[ arg_idx++ ].IntValue;
				int		val = _args[ arg_idx++ ].IntValue;
				if( type <= 0 ) {
					continue;
				}

				EffectInfo	info = new EffectInfo();
				info.type		= (EFFECT_TYPE)type;
				info.param_val	= (uint)val;
				tmp.LastConsume.AddEffect( info, ref tmp.EffectCnt );
			}

			tmp.LastConsume.SetupEffectEnd( tmp.EffectCnt );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 消費アイテム一覧の開始
	private static ScriptInterpreter.Result ITEM_CONSUME_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		// A count of 0 or less skips the Setup call for the consumable table.
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			config.m_ConsumeList.Setup( num );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 消費アイテム
	private static ScriptInterpreter.Result ITEM_CONSUME( object _param, ScriptArg[] _args )
	{
		// Needs twelve arguments: the eleven common ones plus the friendly value.
		if( _args.Length < ITEM_BASE_ARG_NUM + 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int			arg_idx = 0;
		ConsumeInfo	info = new ConsumeInfo();
		_ITEM_BASE( info, ref arg_idx, _param, _args );
		info.friendly_val = _args[ arg_idx++ ].IntValue;

		GDSItemConfig	config = (GDSItemConfig)_param;
		// Keyed by item id. The item also becomes the target for the effect lines that follow.
		config.m_ConsumeList.Add( info.key, info );
		config.m_TmpBuildParam.LastConsume = info;

		return ScriptInterpreter.Result.OK;
	}

	// 装備品一覧の開始
	private static ScriptInterpreter.Result ITEM_EQUIP_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			config.m_EquipList.Setup( num );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 装備品
	private static ScriptInterpreter.Result ITEM_EQUIP( object _param, ScriptArg[] _args )
	{
		// After the common fields come model id, element, six parameters, growth type, base bp,
		// four st-rank bytes, the level-up skill table id and the friendly value. The four
		// item_lv_prm bytes at the end are optional.
		if( _args.Length < ITEM_BASE_ARG_NUM + 12 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int			arg_idx = 0;
		EquipInfo	info = new EquipInfo();
		_ITEM_BASE( info, ref arg_idx, _param, _args );

		info.model_id		= _args[ arg_idx++ ].StringValue;
		info.element_type	= (GameDataCommon.ELEMENT)_args[ arg_idx++ ].IntValue;
		for( int i = 0; i < EQUIP_PARAM_NUM; i++ ) {
			info.equip_prm[ i ] = (short)_args[ arg_idx++ ].IntValue;
		}
		info.equip_growth_type	= (byte)_args[ arg_idx++ ].IntValue;
		info.base_bp			= (ushort)_args[ arg_idx++ ].IntValue;
		for( int i = 0; i < EQUIP_ITEM_LV_NUM; i++ ) {
			info.equip_st_rank[ i ] = (byte)_args[ arg_idx++ ].IntValue;
		}
		info.lvup_eskill_id		= (uint)_args[ arg_idx++ ].IntValue;
		info.friendly_val		= _args[ arg_idx++ ].IntValue;

		// 強化段階値は省略可能
		for( int i = 0; i < EQUIP_ITEM_LV_NUM; i++ ) {
			// Reading stops once the arguments run out, leaving the remaining item_lv_prm slots
			// untouched, so a line may end before, between or after any of the four values.
			if( arg_idx < _args.Length ) {
				info.item_lv_prm[ i ] = (byte)_args[ arg_idx++ ].IntValue;
			}
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		// An equipment entry is both LastConsume and LastEquip, so effect, initial-skill and
		// condition lines after it all attach to it.
		config.m_EquipList.Add( info.key, info );
		config.m_TmpBuildParam.LastConsume = info;
		config.m_TmpBuildParam.LastEquip = info;

		return ScriptInterpreter.Result.OK;
	}

	// 装備品の初期スキル
	private static ScriptInterpreter.Result ITEM_EQUIP_INIT_SKILL( object _param, ScriptArg[] _args )
	{
		if( _args.Length < EQUIP_SKILL_SLOT_MAX * 2 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		TmpBuildParam	tmp = config.m_TmpBuildParam;
		if( tmp.LastEquip != null ) {
			// Reads four type/value pairs, one per slot. Type 0 marks an empty slot and is
			// dropped, and the array is trimmed to the filled count, so slots (3,10), (0,0),
			// (12,5), (0,0) leave two skills. Negative types are kept here, unlike in ITEM_EFFECT.
			tmp.LastEquip.SetupInitESkillBegin( EQUIP_SKILL_SLOT_MAX, ref tmp.ESkillCnt );

			int		arg_idx = 0;
			for( int i = 0; i < EQUIP_SKILL_SLOT_MAX; i++ ) {
				int		type = _args[ arg_idx++ ].IntValue;
				int		val = _args[ arg_idx++ ].IntValue;
				if( type == 0 ) {
					continue;
				}

				EquipSkill	eskill = new EquipSkill();
				eskill.type			= type;
				eskill.param_val	= val;
				tmp.LastEquip.AddInitESkill( eskill, ref tmp.ESkillCnt );
			}

			tmp.LastEquip.SetupInitESkillEnd( tmp.ESkillCnt );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 装備品の装備条件
	private static ScriptInterpreter.Result ITEM_EQUIP_COND( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 + EQUIP_JOB_NUM ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		if( config.m_TmpBuildParam.LastEquip != null ) {
			int			arg_idx = 0;
			EquipCond	cond = new EquipCond();
			// The first argument is the gender and the next four are the required levels for each
			// job, in index order.
			cond.gender = (GameDataCommon.GENDER)_args[ arg_idx++ ].IntValue;

			bool	is_job_set = false;
			for( int i = 0; i < EQUIP_JOB_NUM; i++ ) {
				byte	job_lv = (byte)_args[ arg_idx++ ].IntValue;
				cond.job_lv_list[ i ] = job_lv;
				if( job_lv > 0 ) {
					is_job_set = true;
				}
			}

			// 職業の指定が無ければ全職業で装備可能
			if( ! is_job_set ) {
				// When every job level is 0, all four are rewritten to 1, so only gender and a
				// minimum level of 1 remain. [0,0,0,0] becomes [1,1,1,1], while [0,5,0,0] stays as
				// given and allows only the second job, from level 5.
				for( int i = 0; i < EQUIP_JOB_NUM; i++ ) {
					cond.job_lv_list[ i ] = 1;
				}
			}

			// A second condition line for the same item replaces the first.
			config.m_TmpBuildParam.LastEquip.equip_cond = cond;
		}

		return ScriptInterpreter.Result.OK;
	}

	// 重要アイテム一覧の開始
	private static ScriptInterpreter.Result ITEM_IMPORTANT_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			config.m_ImportantList.Setup( num );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 重要アイテム
	private static ScriptInterpreter.Result ITEM_IMPORTANT( object _param, ScriptArg[] _args )
	{
		if( _args.Length < ITEM_BASE_ARG_NUM ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int				arg_idx = 0;
		ImportantInfo	info = new ImportantInfo();
		// Uses only the eleven common fields. The item becomes LastConsume so that effect lines,
		// such as DEFAULT_ACTION, can attach to it.
		_ITEM_BASE( info, ref arg_idx, _param, _args );

		GDSItemConfig	config = (GDSItemConfig)_param;
		config.m_ImportantList.Add( info.key, info );
		config.m_TmpBuildParam.LastConsume = info;

		return ScriptInterpreter.Result.OK;
	}

	// ルーン一覧の開始
	private static ScriptInterpreter.Result ITEM_RUNE_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			config.m_RuneList.Setup( num );
		}

		return ScriptInterpreter.Result.OK;
	}

	// ルーン
	private static ScriptInterpreter.Result ITEM_RUNE( object _param, ScriptArg[] _args )
	{
		if( _args.Length < ITEM_BASE_ARG_NUM ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int			arg_idx = 0;
		RuneInfo	info = new RuneInfo();
		_ITEM_BASE( info, ref arg_idx, _param, _args );

		GDSItemConfig	config = (GDSItemConfig)_param;
		config.m_RuneList.Add( info.key, info );
		config.m_TmpBuildParam.LastConsume = info;
		// Also recorded as LastRune, which the rune skill and exclusion lines need.
		config.m_TmpBuildParam.LastRune = info;

		return ScriptInterpreter.Result.OK;
	}

	// ルーンのスキル
	private static ScriptInterpreter.Result ITEM_RUNE_SKILL( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		// Two arguments, type and value, replace the last rune's single skill.
		if( config.m_TmpBuildParam.LastRune != null ) {
			EquipSkill	eskill = new EquipSkill();
			eskill.type			= _args[ 0 ].IntValue;
			eskill.param_val	= _args[ 1 ].IntValue;
			config.m_TmpBuildParam.LastRune.eskill = eskill;
		}

		return ScriptInterpreter.Result.OK;
	}

	// ルーンの除外ルーン
	private static ScriptInterpreter.Result ITEM_RUNE_EXCLUDE_RUNE( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		RuneInfo		rune = config.m_TmpBuildParam.LastRune;
		if( rune != null ) {
			// Every argument is an excluded rune id, so the list length equals the argument count.
			// A second line replaces the list.
			int		num = _args.Length;
			rune.elclude_rune_list = new uint[ num ];
			for( int i = 0; i < num; i++ ) {
				rune.elclude_rune_list[ i ] = (uint)_args[ i ].IntValue;
			}
		}

		return ScriptInterpreter.Result.OK;
	}

	// レシピ一覧の開始
	private static ScriptInterpreter.Result ITEM_RECIPE_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			config.m_RecipeList.Setup( num );
		}

		return ScriptInterpreter.Result.OK;
	}

	// レシピ
	private static ScriptInterpreter.Result ITEM_RECIPE( object _param, ScriptArg[] _args )
	{
		if( _args.Length < ITEM_BASE_ARG_NUM + 2 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int			arg_idx = 0;
		RecipeInfo	info = new RecipeInfo();
		_ITEM_BASE( info, ref arg_idx, _param, _args );
		// Thirteen arguments: the common fields, an explicit recipe id (0 makes RecipeID fall back
		// to item_id) and the create rank. Recipes set LastBase through _ITEM_BASE but not
		// LastConsume, so only obtain lines apply to them.
		info.recipe_id		= (uint)_args[ arg_idx++ ].IntValue;
		info.create_rank	= (byte)_args[ arg_idx++ ].IntValue;

		GDSItemConfig	config = (GDSItemConfig)_param;
		config.m_RecipeList.Add( info.key, info );

		return ScriptInterpreter.Result.OK;
	}

	// 装備スキル強化テーブル一覧の開始
	private static ScriptInterpreter.Result LVUP_ESKILL_TABLE_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			config.m_LvupESkillList.Setup( num );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 装備スキル強化テーブル
	private static ScriptInterpreter.Result LVUP_ESKILL_TABLE( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		LvupEquipSkill	info = new LvupEquipSkill();
		info.id					= (uint)_args[ 0 ].IntValue;
		// Two arguments, the table id and the mutation table id. The table becomes the target for
		// the LV0 to LV3 list and entry tags that follow.
		info.mutate_eskill_id	= (uint)_args[ 1 ].IntValue;

		GDSItemConfig	config = (GDSItemConfig)_param;
		config.m_LvupESkillList.Add( info.key, info );
		config.m_TmpBuildParam.LastLvupESkill = info;

		return ScriptInterpreter.Result.OK;
	}

	private static ScriptInterpreter.Result LVUP_ESKILL_TABLE_LV0_LIST_BEG( object _param, ScriptArg[] _args )
	{
		// The LV0 to LV3 wrappers only fix the table index, 0 to 3, passed to the shared handlers;
		// it matches the four tables in LvupEquipSkill.eskill_table.
		return _LVUP_ESKILL_TABLE_LV_LIST_BEG( 0, _param, _args );
	}

	private static ScriptInterpreter.Result LVUP_ESKILL_TABLE_LV0( object _param, ScriptArg[] _args )
	{
		return _LVUP_ESKILL_TABLE_LV( 0, _param, _args );
	}

	private static ScriptInterpreter.Result LVUP_ESKILL_TABLE_LV1_LIST_BEG( object _param, ScriptArg[] _args )
	{
		return _LVUP_ESKILL_TABLE_LV_LIST_BEG( 1, _param, _args );
	}

	private static ScriptInterpreter.Result LVUP_ESKILL_TABLE_LV1( object _param, ScriptArg[] _args )
	{
		return _LVUP_ESKILL_TABLE_LV( 1, _param, _args );
	}

	private static ScriptInterpreter.Result LVUP_ESKILL_TABLE_LV2_LIST_BEG( object _param, ScriptArg[] _args )
	{
		return _LVUP_ESKILL_TABLE_LV_LIST_BEG( 2, _param, _args );
	}

	private static ScriptInterpreter.Result LVUP_ESKILL_TABLE_LV2( object _param, ScriptArg[] _args )
	{
		return _LVUP_ESKILL_TABLE_LV( 2, _param, _args );
	}

	private static ScriptInterpreter.Result LVUP_ESKILL_TABLE_LV3_LIST_BEG( object _param, ScriptArg[] _args )
	{
		return _LVUP_ESKILL_TABLE_LV_LIST_BEG( 3, _param, _args );
	}

	private static ScriptInterpreter.Result LVUP_ESKILL_TABLE_LV3( object _param, ScriptArg[] _args )
	{
		return _LVUP_ESKILL_TABLE_LV( 3, _param, _args );
	}

	// 装備スキル強化テーブルの段階別一覧の開始
	private static ScriptInterpreter.Result _LVUP_ESKILL_TABLE_LV_LIST_BEG( int _idx, object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			TmpBuildParam	tmp = config.m_TmpBuildParam;
			// A positive count allocates table _idx and resets the shared ESkillCnt, so each
			// level's entries must come right after its own list-begin tag. Entries for a level
			// whose list was never begun are refused by AddESkill, because that table is still
			// null.
			if( tmp.LastLvupESkill != null ) {
				tmp.LastLvupESkill.SetupESkill( _idx, num, ref tmp.ESkillCnt );
			}
		}

		return ScriptInterpreter.Result.OK;
	}

	// 装備スキル強化テーブルの段階別データ
	private static ScriptInterpreter.Result _LVUP_ESKILL_TABLE_LV( int _idx, object _param, ScriptArg[] _args )
	{
		if( _args.Length < 3 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		TmpBuildParam	tmp = config.m_TmpBuildParam;
		if( tmp.LastLvupESkill != null ) {
			EquipSkillTableData	data = new EquipSkillTableData();
			// Three arguments: skill type, value and rate byte. AddESkill refuses entries beyond
			// the declared count, and its false result is ignored, so those entries are dropped.
			data.type		= _args[ 0 ].IntValue;
			data.param_val	= _args[ 1 ].IntValue;
			data.rate		= (byte)_args[ 2 ].IntValue;
			tmp.LastLvupESkill.AddESkill( _idx, data, ref tmp.ESkillCnt );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 装備スキル突然変異テーブル一覧の開始
	private static ScriptInterpreter.Result MUTATE_ESKILL_TABLE_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			config.m_MutateESkillList.Setup( num );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 装備スキル突然変異テーブル
	private static ScriptInterpreter.Result MUTATE_ESKILL_TABLE( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		MutateEquipSkill	info = new MutateEquipSkill();
		info.id = (uint)_args[ 0 ].IntValue;

		GDSItemConfig	config = (GDSItemConfig)_param;
		config.m_MutateESkillList.Add( info.key, info );
		// Becomes the target of the data list-begin and data tags that follow.
		config.m_TmpBuildParam.LastMutateESkill = info;

		return ScriptInterpreter.Result.OK;
	}

	// 装備スキル突然変異テーブルのデータ一覧の開始
	private static ScriptInterpreter.Result MUTATE_ESKILL_TABLE_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			TmpBuildParam	tmp = config.m_TmpBuildParam;
			if( tmp.LastMutateESkill != null ) {
				// Allocates the single list and resets ESkillCnt; data lines then fill it in order
				// until the declared count is reached.
				tmp.LastMutateESkill.SetupESkill( num, ref tmp.ESkillCnt );
			}
		}

		return ScriptInterpreter.Result.OK;
	}

	// 装備スキル突然変異テーブルのデータ
	private static ScriptInterpreter.Result MUTATE_ESKILL_TABLE_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 3 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		TmpBuildParam	tmp = config.m_TmpBuildParam;
		if( tmp.LastMutateESkill != null ) {
			EquipSkillTableData	data = new EquipSkillTableData();
			data.type		= _args[ 0 ].IntValue;
			data.param_val	= _args[ 1 ].IntValue;
			data.rate		= (byte)_args[ 2 ].IntValue;
			tmp.LastMutateESkill.AddESkill( data, ref tmp.ESkillCnt );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 装備品成長パターン一覧の開始
	private static ScriptInterpreter.Result EQUIP_GROWTH_PTN_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			config.m_EquipGrowthList.Setup( num );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 装備品成長パターン
	private static ScriptInterpreter.Result EQUIP_GROWTH_PTN( object _param, ScriptArg[] _args )
	{
		if( _args.Length < EQUIP_ITEM_LV_NUM ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int				arg_idx = 0;
		EquipGrowth		info = new EquipGrowth();
		// Four arguments: the pattern id and the multipliers for levels 1, 2 and 3. Level 0 has no
		// stored value because GetVal returns 1.0 for it.
		info.id = (byte)_args[ arg_idx++ ].IntValue;
		for( int i = 0; i < EQUIP_ITEM_LV_NUM - 1; i++ ) {
			info.val[ i ] = _args[ arg_idx++ ].FloatValue;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		config.m_EquipGrowthList.Add( info.key, info );

		return ScriptInterpreter.Result.OK;
	}

	// セット効果一覧の開始
	private static ScriptInterpreter.Result SET_EFFECT_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			config.m_SetEffectList.Setup( num );
		}

		return ScriptInterpreter.Result.OK;
	}

	// セット効果
	private static ScriptInterpreter.Result SET_EFFECT_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 + SET_EFFECT_ITEM_NUM + SET_EFFECT_ESKILL_NUM * 2 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int			arg_idx = 0;
		SetEffect	info = new SetEffect();
		info.id = _args[ arg_idx++ ].IntValue;

		// 必要装備品（空きは詰める）
		uint[]	item_ids = new uint[ SET_EFFECT_ITEM_NUM ];
		int		item_num = 0;
		for( int i = 0; i < SET_EFFECT_ITEM_NUM; i++ ) {
			item_ids[ i ] = (uint)_args[ arg_idx++ ].IntValue;
			if( item_ids[ i ] != 0u ) {
				item_num++;
			}
		}
		// Zero ids are dropped and the rest are packed in order, so ids (A, 0, B, 0, 0) give the
		// two-element array [A, B]. If all five are 0, c_item_id stays null and GetItemNum reports
		// 0.
		if( item_num > 0 ) {
			info.c_item_id = new Crypt.cArray<Crypt.cuint, uint>( item_num );
			int		cnt = 0;
			for( int i = 0; i < SET_EFFECT_ITEM_NUM; i++ ) {
				if( item_ids[ i ] != 0u ) {
					info.item_id[ cnt++ ] = item_ids[ i ];
				}
			}
		}

		// 装備スキル（空きは詰める）
		EquipSkill[]	eskill_tmp = new EquipSkill[ SET_EFFECT_ESKILL_NUM ];
		int				eskill_num = 0;
		for( int i = 0; i < SET_EFFECT_ESKILL_NUM; i++ ) {
			eskill_tmp[ i ] = new EquipSkill();
			eskill_tmp[ i ].type		= _args[ arg_idx++ ].IntValue;
			eskill_tmp[ i ].param_val	= _args[ arg_idx++ ].IntValue;
			if( eskill_tmp[ i ].type != 0 ) {
				eskill_num++;
			}
		}
		// Skills with type 0 are dropped the same way. Copies are stored, and eskill stays null
		// when no skills remain.
		if( eskill_num > 0 ) {
			info.eskill = new EquipSkill[ eskill_num ];
			int		cnt = 0;
			for( int i = 0; i < SET_EFFECT_ESKILL_NUM; i++ ) {
				if( eskill_tmp[ i ].type != 0 ) {
					info.eskill[ cnt++ ] = new EquipSkill( eskill_tmp[ i ] );
				}
			}
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		config.m_SetEffectList.Add( info.key, info );

		return ScriptInterpreter.Result.OK;
	}

	// 非表示条件一覧の開始
	private static ScriptInterpreter.Result HIDE_COND_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		if( config != null ) {
			// Unlike the other list-begin handlers, this one passes the count to Setup without
			// checking that it is positive.
			config.m_HideInfoList.Setup( _args[ 0 ].IntValue );
		}

		return ScriptInterpreter.Result.OK;
	}

	// 非表示条件
	private static ScriptInterpreter.Result HIDE_COND_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		if( config != null ) {
			HideInfo	info = new HideInfo();
			info.id			= _args[ 0 ].UIntValue;
			// The condition string is decoded into bytes once here, and HideInfo.IsHide evaluates
			// them on every call. The id serves as both the key and the item id that IsHide looks
			// up.
			info.hide_cond	= GDSExpression.Decode( _args[ 1 ].StringValue );
			config.m_HideInfoList.Add( (int)info.id, info );
		}

		return ScriptInterpreter.Result.OK;
	}

	// ランキング記録装備品一覧の開始
	private static ScriptInterpreter.Result RANK_EFFECT_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			config.m_RankEffectList.Setup( num );
		}

		return ScriptInterpreter.Result.OK;
	}

	// ランキング記録装備品
	private static ScriptInterpreter.Result RANK_EFFECT_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		RankEffect	info = new RankEffect();
		info.id			= _args[ 0 ].IntValue;
		// Two arguments, the entry id and the item id. The entry becomes the target for its effect
		// list.
		info.item_id	= (uint)_args[ 1 ].IntValue;

		GDSItemConfig	config = (GDSItemConfig)_param;
		config.m_RankEffectList.Add( info.key, info );
		config.m_TmpBuildParam.LastRankEffect = info;

		return ScriptInterpreter.Result.OK;
	}

	// ランキング記録装備品の効果一覧の開始
	private static ScriptInterpreter.Result RANK_EFFECT_INFO_EFFECT_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		int		num = _args[ 0 ].IntValue;
		if( num > 0 ) {
			GDSItemConfig	config = (GDSItemConfig)_param;
			// Allocates event, rank and skill arrays for num slots and resets ESkillCnt, which the
			// effect lines use as their slot index.
			config.m_TmpBuildParam.LastRankEffect.SetupESkillList( num );
			config.m_TmpBuildParam.ESkillCnt = 0;
		}

		return ScriptInterpreter.Result.OK;
	}

	// ランキング記録装備品の効果
	private static ScriptInterpreter.Result RANK_EFFECT_INFO_EFFECT( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 + RANK_EFFECT_ESKILL_NUM * 2 ) {
			return ScriptInterpreter.Result.ERROR;
		}

		GDSItemConfig	config = (GDSItemConfig)_param;
		TmpBuildParam	tmp = config.m_TmpBuildParam;
		// Each effect line takes the next slot index. Because of the post-increment, the first
		// line after the list-begin fills slot 0.
		int				lst_idx = tmp.ESkillCnt++;

		int		arg_idx = 0;
		int		evt = _args[ arg_idx++ ].IntValue;
		uint	rank = _args[ arg_idx++ ].UIntValue;

		// 装備スキル（空きは詰める）
		EquipSkill[]	eskill_tmp = new EquipSkill[ RANK_EFFECT_ESKILL_NUM ];
		int				eskill_num = 0;
		for( int i = 0; i < RANK_EFFECT_ESKILL_NUM; i++ ) {
			eskill_tmp[ i ] = new EquipSkill();
			eskill_tmp[ i ].type		= _args[ arg_idx++ ].IntValue;
			eskill_tmp[ i ].param_val	= _args[ arg_idx++ ].IntValue;
			if( eskill_tmp[ i ].type != 0 ) {
				eskill_num++;
			}
		}

		// When all four skills are empty, SetupESkill is skipped, but the slot index is still used
		// up, so later lines keep their positions.
		if( eskill_num > 0 ) {
			tmp.LastRankEffect.SetupESkill( lst_idx, evt, rank, eskill_num );
			int		skl_idx = 0;
			for( int i = 0; i < RANK_EFFECT_ESKILL_NUM; i++ ) {
				if( eskill_tmp[ i ].type != 0 ) {
					tmp.LastRankEffect.AddESkill( lst_idx, skl_idx, eskill_tmp[ i ] );
					skl_idx++;
				}
			}
		}

		return ScriptInterpreter.Result.OK;
	}



	//------------------------------------------------------------------------------
	/**
	 * @brief	入手情報
	 */
	//------------------------------------------------------------------------------
	public class ObtainInfo {
		/// <summary>
		/// Values are kept in Crypt wrapper objects and read and written through their Value
		/// properties.
		/// </summary>
		private Crypt.cbyte		c_type = new Crypt.cbyte( 0 );
		private Crypt.cbyte		c_map_rank = new Crypt.cbyte( 0 );
		private Crypt.cuint		c_map_id = new Crypt.cuint( 0 );
		private Crypt.cuint		c_mons_base_id = new Crypt.cuint( 0 );

		public OBTAIN_TYPE	type
		{
			get{ return (OBTAIN_TYPE)c_type.Value; }
			set{ c_type.Value = (byte)value; }
		}

		public byte	map_rank
		{
			get{ return c_map_rank.Value; }
			set{ c_map_rank.Value = value; }
		}

		public uint		map_id
		{
			get{ return c_map_id.Value; }
			set{ c_map_id.Value = value; }
		}

		public uint		mons_base_id
		{
			get{ return c_mons_base_id.Value; }
			set{ c_mons_base_id.Value = value; }
		}


		public string GetObtainText( bool _use_map_base = false, string _custom_text = null )
		{
			string	name = string.Empty;

			// 説明テキストが空なら適当なテキストを引用する
			if( _custom_text == null ) {
				// 獲得方法からテキストIDを引いてくる
				string	id_name = "obtain_" + ( (byte)type ).ToString("00");
				// The text id is obtain_ plus the type as two digits, so MONSTER (5) looks up
				// obtain_05. If that text is missing, the result is empty and no placeholders are
				// filled.
				GDSText.Text	tmp_nm = GameDataManager.ItemText.SearchText( id_name );
				if( tmp_nm == null ) {
					return name;
				}
				name = tmp_nm.m_text;
			} else {
				// A custom text skips the lookup but still gets the placeholder replacements
				// below.
				name = _custom_text;
			}


			// マップ名
			string	map_name = string.Empty;
			// マップランク
			string	rank_text = string.Empty;
			if( map_id > 0 ) {
				// Maps are described only when map_id is non-zero. _use_map_base swaps in the base
				// map id for the name only; the field-type check below still uses map_id.
				uint	tmp_mapid = _use_map_base ? GDSMapConfig.GetMapBaseID( map_id ) : map_id;
				map_name = GameDataManager.MapConfig.GetMapName( tmp_mapid );
				// Rank 0 or an event rank shows E. Otherwise a non-field map, or any map once the
				// CRC-named local flag is set, shows R plus the rank, such as R3. A field map
				// without the flag shows no rank.
				if( GDSDungeonConfig.Rank.IsEvent( map_rank ) || map_rank == 0 ) {
					rank_text = "E";
				} else if( ( GDSMapConfig.GetMapType( map_id ) != GDSMapConfig.MAP_TYPE.FIELD )
						 ||  PlayDataManager.FlagStatus.GetLocalBitFlagByCRC( GLOBAL_ITEM_LIST_FLAG, false ) ) {
					rank_text = "R" + map_rank;
				}
			}

			// 敵名
			string	mons_name = string.Empty;
			if( mons_base_id > 0 ) {
				GDSCharaConfig.MonsterBase	msns = GameDataManager.CharaConfig.SearchMonsterBase( mons_base_id );
				if( msns != null ) {
					mons_name = msns.GetName();
				}
			}

			// Placeholders with no data are replaced by empty strings rather than left in the
			// text.
			name = name.Replace( "<MAP_NAME>", map_name );
			name = name.Replace( "<MAP_RANK>", rank_text );
			name = name.Replace( "<MONS_NAME>", mons_name );

			return name;
		}
	}

	/**
	 * @brief	エフェクト情報
	 */
	//------------------------------------------------------------------------------
	public class EffectInfo {
		/// <summary>
		/// The effect type is stored as an int and exposed as EFFECT_TYPE; the parameter is an
		/// unsigned value such as a command id or an amount.
		/// </summary>
		private Crypt.cint		c_type = new Crypt.cint( 0 );
		private Crypt.cuint		c_param_val = new Crypt.cuint( 0 );

		public EFFECT_TYPE	type
		{
			get{ return (EFFECT_TYPE)c_type.Value; }
			set{ c_type.Value = (int)value; }
		}

		public uint		param_val
		{
			get{ return c_param_val.Value; }
			set{ c_param_val.Value = value; }
		}
	}

	/**
	 * @brief	装備スキル情報
	 */
	//------------------------------------------------------------------------------
	public class EquipSkill {
		private Crypt.cbool		c_is_base = new Crypt.cbool( false );
		private Crypt.cint		c_type = new Crypt.cint( 0 );
		private Crypt.cint		c_param_val = new Crypt.cint( 0 );

		public EquipSkill() {
		}

		public EquipSkill( EquipSkill _src )
		{
			// A null source leaves the new skill at its defaults: type 0, so IsNull is true.
			if ( _src == null ) {
				return;
			}

			this.is_base	= _src.is_base;
			this.type		= _src.type;
			this.param_val	= _src.param_val;
		}

		public bool		is_base
		{
			get{ return c_is_base.Value; }
			set{ c_is_base.Value = value; }
		}

		public int		type
		{
			get{ return c_type.Value; }
			set{ c_type.Value = value; }
		}

		public int		param_val
		{
			get{ return c_param_val.Value; }
			set{ c_param_val.Value = value; }
		}

		public int base_type
		{
			// For example, type 20011 gives 11, the STR parameter bonus that CalcEquipBaseParam
			// sums.
			get{ return this.type % ITEM_EQUIP_ESKILLVAL_BASE_TYPE; }
		}

		// 有効か
		public bool IsNull
		{
			// Type 0 marks an empty skill. The parsers drop such entries and the Calc methods skip
			// them.
			get{ return ( type == 0 ); }
		}

		// テキストを取得
		public string GetText( string _default_tag = "[FFFFFF]" )
		{
			string	text_eskill = string.Empty;

			// Empty skills give an empty string rather than text with the default tag.
			if ( IsNull ) {
				return text_eskill;
			}

			return GetTextS( type, param_val, _default_tag );
		}

		// テキストを取得
		public static string GetTextS( int _type, int _param_val, string _default_tag = "[FFFFFF]" )
		{
			// 戦闘開始時に状態異常にする特別なスキル
			if ( _type == ITEM_EQUIP_ESKILLVAL_BATTLE_START ) {
				var cmnd = GameDataManager.BattleCommand.SearchBtlCmdData( (uint)_param_val );
				// This runs only when the command exists and has at least one status effect;
				// otherwise this type falls through to the normal text lookup. The first status
				// effect's noun and its first integer parameter fill the system text's format
				// slots, together with the percent text.
				if ( cmnd != null && cmnd.stEffNum > 0 ) {
					var noun_id	= GameDataManager.BattleCommand.stEff[ cmnd.stEffIdx ].stEffId;
					var noun = GameDataManager.BattleText.SearchNounString( "btl_status_effect", (int)noun_id );
					int	percent = GameDataManager.BattleCommand.stEff[ cmnd.stEffIdx ].GetParamInt( 0 );
					return string.Format(
							GameDataManager.SystemText.SearchTextString( "itm_sta_info_battle_start" ),
							noun,
							percent,
							GameDataManager.SystemText.SearchTextString( "itm_sta_info_battle_start_percent" )
						);
				}
			}

			string	text_eskill = string.Empty;

			// Text ids use the type padded to four digits: type 12 gives eskill0012, and type
			// 20005 gives eskill20005.
			string				str_id = "eskill" + _type.ToString("0000");
			GDSText.Text		text = null;
			if ( _type == ITEM_EQUIP_ESKILLVALMAG_BASE_TYPE ) {
				// スキルに付帯する属性タイプは正負だけ考慮してよい
				int	at = ( _param_val >= 0 ) ? 0 : 1;
				text = GameDataManager.ItemText.SearchText( str_id, at );
			} else {
				// 該当するパラメータがなければデフォルトのパラメータのテキストを検索
				text = GameDataManager.ItemText.SearchText( str_id, _param_val );
				if ( text == null ) {
					text = GameDataManager.ItemText.SearchText( str_id, 0 );
				}
			}

			// マップ進入スキル
			if( text != null && ( _type/10==ITEM_EQUIP_ESKILLVAL_MAP_ENTER/10 ) ) {
				// Map-entry types 540 to 549 are handled only when a text was found above. The
				// text is then looked up again without a variant. The map name comes from the
				// system text map_d plus the value in eight digits (1234 gives map_d00001234), or
				// from MapConfig when that text is empty.
				text = GameDataManager.ItemText.SearchText( str_id );
				// ※マップ名表示命名規則を独自ルールしたのでデータベースからの引き方も考慮が必要
				string map_name = GameDataManager.SystemText.SearchTextString( "map_d" + _param_val.ToString( "00000000" ), 1 );
				if( string.IsNullOrEmpty( map_name ) ) {
					map_name = GameDataManager.MapConfig.GetMapName((uint)_param_val );
				}
				return _default_tag + text.m_text.Replace( "<DUNGEON>", map_name );
			}

			if( text != null ) {
				text_eskill = _default_tag + text.m_text;

				if ( ! string.IsNullOrEmpty( text_eskill ) ) {
					// <VAL> becomes the value as a decimal string, for example -5.
					text_eskill = text_eskill.Replace( "<VAL>", _param_val.ToString().ToUpper() );
				}
			}

			return text_eskill;
		}
	}

	/**
	 * @brief	装備スキルデータ情報
	 */
	//------------------------------------------------------------------------------
	public class EquipSkillTableData : EquipSkill {
		/// <summary>
		/// Adds a rate byte, read as the third argument of both the level-up and the mutation table
		/// entries.
		/// </summary>
		private Crypt.cbyte		c_rate = new Crypt.cbyte( 0 );

		public EquipSkillTableData() : base() {
		}

		public byte		rate
		{
			get{ return c_rate.Value; }
			set{ c_rate.Value = value; }
		}
	}

	/**
	 * @brief	装備品装備条件情報
	 */
	//------------------------------------------------------------------------------
	public class EquipCond {
		private Crypt.cbyte		c_gender = new Crypt.cbyte( 0 );
		/// <summary>
		/// One required level per job, indexed from 0; a level of 0 means the job cannot equip the
		/// item.
		/// </summary>
		private Crypt.cArray<Crypt.cbyte, byte>	c_job_lv_list = new Crypt.cArray<Crypt.cbyte, byte>( EQUIP_JOB_NUM );

		public EquipCond() {
		}

		public GameDataCommon.GENDER	gender
		{
			get{ return (GameDataCommon.GENDER)c_gender.Value; }
			set{ c_gender.Value = (byte)value; }
		}

		public Crypt.cArray<Crypt.cbyte, byte>	job_lv_list
		{
			get{ return c_job_lv_list; }
		}

		public byte GetJobLv( GameDataCommon.JOB _job_id )
		{
			// Job ids are 1-based here: a job value of 1 reads index 0 and 4 reads index 3. Any
			// other value, 0 included, yields level 0, which IsEnableEquipJob treats as not
			// allowed.
			int jidx = (int)_job_id - 1;

			if( jidx < 0 || jidx >= ( EQUIP_JOB_NUM ) ) {
				return 0;
			}

			return job_lv_list[ jidx ];
		}

		// 性別制限チェック
		public bool IsEnableEquipGender( GameDataCommon.GENDER _gender )
		{
			// Either side given as NONE becomes GENDER_BIT_ALL (3). The check fails only when the
			// two bit sets share no bit, so 2 against 1 fails and NONE against 2 passes.
			int		_genderBit = (_gender == GameDataCommon.GENDER.NONE) ? GENDER_BIT_ALL : (int)_gender;
			int		genderBit = (gender == GameDataCommon.GENDER.NONE) ? GENDER_BIT_ALL : (int)gender;

			if( (_genderBit & genderBit) == 0 ) {
				return false;
			}

			return true;
		}

		// 職業制限チェック
		public bool IsEnableEquipJob( GameDataCommon.JOB _job, byte _job_lv )
		{
			byte	jobLv = GetJobLv( _job );

			// A required level of 0 blocks the job; otherwise the given level must reach it, so a
			// requirement of 5 rejects 4 and accepts 5.
			if ( jobLv <= 0 || _job_lv < jobLv ) {
				return false;
			}

			return true;
		}

		// 装備可能チェック
		public bool IsEnableEquip( GameDataCommon.GENDER _gender, GameDataCommon.JOB _job, byte _job_lv )
		{
			// Gender is checked before job, and both must pass.
			if( ! IsEnableEquipGender( _gender ) ) {
				return false;
			}

			if( ! IsEnableEquipJob( _job, _job_lv ) ) {
				return false;
			}

			return true;
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	全アイテム共通情報
	 */
	//------------------------------------------------------------------------------
	public class BaseInfo {
		/// <summary>
		/// Stays null for items that have no obtain line; GetObtainText then returns an empty
		/// string.
		/// </summary>
		public	ObtainInfo	obtain_info = null;		// 入手情報

		/// <summary>
		/// These caches are filled on the first successful lookup and are not refreshed afterwards.
		/// </summary>
		protected GDSText.Noun		name_text = null;		// 名前テキストキャッシュ
		protected GDSText.Text		desc_text = null;		// 説明テキストキャッシュ

		private Crypt.cuint		c_item_id = new Crypt.cuint( 0 );
		private Crypt.cstring	c_name_text_id = new Crypt.cstring( null );
		private Crypt.cstring	c_desc_text_id = new Crypt.cstring( null );
		private Crypt.cuint		c_icon_id = new Crypt.cuint( 0 );
		/// <summary>
		/// Defaults of 1 match the lower bound that _ITEM_BASE enforces on parsed values.
		/// </summary>
		private Crypt.cuint		c_stack_max = new Crypt.cuint( 1 );
		private Crypt.cuint		c_stack_group = new Crypt.cuint( 1 );
		private Crypt.cbyte		c_rare_rank = new Crypt.cbyte( 0 );
		private Crypt.cbyte		c_attr_bit = new Crypt.cbyte( 0 );
		private Crypt.cuint		c_price_buy = new Crypt.cuint( 0 );
		private Crypt.cuint		c_price_sell = new Crypt.cuint( 0 );
		private Crypt.cuint		c_order = new Crypt.cuint( 0 );

		public uint		item_id
		{
			get{ return c_item_id.Value; }
			set{ c_item_id.Value = value; }
		}

		public string	name_text_id
		{
			get{ return c_name_text_id.Value; }
			set{ c_name_text_id.Value = value; }
		}

		public string	desc_text_id
		{
			get{ return c_desc_text_id.Value; }
			set{ c_desc_text_id.Value = value; }
		}

		public uint		icon_id
		{
			get{ return c_icon_id.Value; }
			set{ c_icon_id.Value = value; }
		}

		public uint		stack_max
		{
			get {
				// For this id the stored value is ignored and the player's current limit is
				// returned instead.
				if(this.item_id == ITEM_KEY_FAIRY_PIECE) {
					return PlayDataManager.PlayerData.FairyPieceMax;
				} else {
					return c_stack_max.Value;
				}
			}
			set{ c_stack_max.Value = value; }
		}

		public uint		stack_group
		{
			get {
				if(this.item_id == ITEM_KEY_FAIRY_PIECE) {
					return PlayDataManager.PlayerData.FairyPieceMax;
				} else {
					return c_stack_group.Value;
				}
			}
			set{ c_stack_group.Value = value; }
		}

		public byte		rare_rank
		{
			get{ return c_rare_rank.Value; }
			set{ c_rare_rank.Value = value; }
		}

		public byte		attr_bit
		{
			get{ return c_attr_bit.Value; }
			set{ c_attr_bit.Value = value; }
		}

		public uint		price_buy
		{
			get{ return c_price_buy.Value; }
			set{ c_price_buy.Value = value; }
		}

		public uint		price_sell
		{
			get{ return c_price_sell.Value; }
			set{ c_price_sell.Value = value; }
		}

		public uint		order
		{
			get{ return c_order.Value; }
			set{ c_order.Value = value; }
		}

		public int key
		{
			// The collection key is item_id cast to int, the same cast the Search methods apply to
			// their uint arguments.
			get{ return (int)item_id; }
		}

		public uint item_ctgy
		{
			// Same division as GetCategory, returned as uint so it compares against casted
			// CATEGORY values.
			get{ return item_id / CATEGORY_NO_VALUE; }
		}

		public uint item_type
		{
			get{ return item_id / TYPE_NO_VALUE % 100u; }
		}

		public virtual uint item_no
		{
			// Reads the three digits above the last one: 30100023 / 10 % 1000 = 2. EquipInfo
			// overrides this with a two-digit layout.
			get{ return item_id / 10u % 1000u; }
		}

		public virtual uint item_variation
		{
			// The last digit, for example 3 for 30100023; EquipInfo uses the last two digits
			// instead.
			get{ return item_id % 10u; }
		}



		public virtual uint GetIconID()
		{
			// An icon id of zero means the icon shares the item's own id.
			if( icon_id != 0u ) {
				return icon_id;
			}

			return item_id;
		}



		public virtual string GetName()
		{
			// When name_text_id is empty, the id falls back to name_ plus nine digits. A failed
			// lookup returns an empty string without caching, so the next call tries again.
			if( name_text == null ) {
				string	nm_id = name_text_id;
				if( string.IsNullOrEmpty( nm_id ) ) {
					nm_id = GetDefNameID();
				}

				name_text = GameDataManager.ItemText.SearchNoun( nm_id );
				if( name_text == null ) {
					return string.Empty;
				}
			}

			return name_text.m_text;
		}

		public virtual string GetDefNameID()
		{
			return ITEM_TEXT_ID_PRE + item_id.ToString("000000000");
		}

		public string GetDescText()
		{
			if( desc_text == null ) {
				string	desc_id = desc_text_id;
				// A subclass's GetDefDescID may return null or empty, as EquipInfo's does, which
				// gives an empty description.
				if( string.IsNullOrEmpty( desc_id ) ) {
					desc_id = GetDefDescID();
					if( string.IsNullOrEmpty( desc_id ) ) {
						return string.Empty;
					}
				}

				desc_text = GameDataManager.ItemText.SearchText( desc_id );
				if( desc_text == null ) {
					return string.Empty;
				}
			}

			return desc_text.m_text;
		}

		public virtual string GetDefDescID()
		{
			return ITEM_DESC_ID_PRE + item_id.ToString("000000000");
		}



		public bool IsAttr( ATTR_BIT _attr )
		{
			// Tests bit _attr of attr_bit. With attr_bit 5 (binary 101), DISABLE_DESTRUCT and
			// DISABLE_TRANSFER are set and DISABLE_SELL is not.
			if( ( attr_bit & ( 1 << (int)_attr ) ) == 0 ) {
				return false;
			}

			return true;
		}

		// アイテムの表示優先順位を取得
		public virtual uint GetOrder()
		{
			// An order of 0 means none was set, so the item id itself becomes the sort key.
			return ( order > 0u ) ? order : item_id;
		}


		public int GetSortOrder()
		{
			// Shares the name cache with GetName, but a name that cannot be found yields a sort
			// key of 0.
			if( name_text == null ) {
				string	nm_id = name_text_id;
				if( string.IsNullOrEmpty( nm_id ) ) {
					nm_id = GetDefNameID();
				}

				name_text = GameDataManager.ItemText.SearchNoun( nm_id );
			}

			return ( name_text != null ) ? name_text.m_sort : 0;
		}

		// 取得場所テキストを取得
		public string GetObtainText( bool _use_map_base = false )
		{
			if( obtain_info == null ) {
				return string.Empty;
			}

			return obtain_info.GetObtainText( _use_map_base );
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	消費アイテム情報
	 */
	//------------------------------------------------------------------------------
	public class ConsumeInfo : BaseInfo {

		private Crypt.cint		c_friendly_val = new Crypt.cint( 0 );

		// エフェクト情報配列
		public EffectInfo[]		effect_array = null;

		public int		friendly_val
		{
			get{ return c_friendly_val.Value; }
			set{ c_friendly_val.Value = value; }
		}

		public uint quality {
			get { return item_variation; }
		}

		public uint GetBaseQualityID()
		{
			// Replaces the last digit with 1: 30100023 gives 30100021. All qualities of a material
			// therefore share one id for icons and default names.
			return item_id/10u*10u+1u;
		}

		public override uint GetIconID()
		{
			if( icon_id != 0u ) {
				return icon_id;
			}

			return GetBaseQualityID();
		}

		public override string GetDefNameID()
		{
			// 品質違いだとデフォルトの命名規則が面倒なのでそれ用に特別計算する
			if( item_ctgy == (uint)CATEGORY.MATERIAL ) {
				// Materials take their default name from the quality-1 id, so qualities 1 to 9
				// show the same name.
				return ITEM_TEXT_ID_PRE + GetBaseQualityID().ToString("000000000");
			}

			return base.GetDefNameID();
		}

		public override string GetDefDescID()
		{
			// 素材アイテムのデフォルトは種別ごとに共通の説明を使い回す
			if( item_ctgy == (uint)CATEGORY.MATERIAL ) {
				// Materials share one description per category and type: category 3 with type 1
				// gives desc_0301.
				return ITEM_DESC_ID_PRE + item_ctgy.ToString("00") + item_type.ToString("00");
			}

			return base.GetDefDescID();
		}

		// エフェクト情報配列をセットアップ
		public bool SetupEffectBegin( int _num, ref int _cnt )
		{
			// Allocates room for _num effects and resets the caller's counter. Any earlier array
			// is discarded.
			effect_array = new EffectInfo[ _num ];
			_cnt = 0;

			return true;
		}

		// エフェクト情報配列の終了
		public bool SetupEffectEnd( int _cnt )
		{
			// Trims the array to the number of effects actually added, so SearchEffect never meets
			// unfilled null slots.
			Array.Resize<EffectInfo>( ref effect_array, _cnt );

			return true;
		}

		// エフェクト情報を追加
		public bool AddEffect( EffectInfo _info, ref int _cnt )
		{
			// Returns false once the array is full. The parser ignores the result, so any extra
			// effects are dropped.
			if( effect_array == null || _cnt >= effect_array.Length ) {
				return false;
			}

			effect_array[ _cnt++ ] = _info;

			return true;
		}

		// 指定したエフェクト情報を取得
		public EffectInfo GetEffect( int _idx )
		{
			if( effect_array == null || _idx >= effect_array.Length ) {
				return null;
			}

			return effect_array[ _idx ];
		}

		// 指定したタイプのエフェクト情報を検索
		public EffectInfo SearchEffect( EFFECT_TYPE _type )
		{
			if( effect_array == null ) {
				return null;
			}

			// Returns the first effect of the given type; later effects of the same type are never
			// seen.
			for( int i = 0; i < effect_array.Length; i++ ) {
				if( effect_array[ i ].type == _type ) {
					return effect_array[ i ];
				}
			}

			return null;
		}

		// 戦闘コマンドIDを取得
		public uint	GetBtlCmd()
		{
			EffectInfo	eff_inf = SearchEffect( EFFECT_TYPE.BATTLE_CMND );

			// Returns 0 when the item has no battle-command effect.
			return ( eff_inf != null ) ? eff_inf.param_val : 0u;
		}

		// 変身base_idを取得
		public uint GetTransBaseID()
		{
			EffectInfo	eff_inf = SearchEffect( EFFECT_TYPE.TRANSFORM_BASE );

			return ( eff_inf != null ) ? eff_inf.param_val : 0u;
		}

		// 経験値を取得
		public uint GetExp()
		{
			EffectInfo	eff_inf = SearchEffect( EFFECT_TYPE.EXP );

			return ( eff_inf != null ) ? eff_inf.param_val : 0;
		}

		// 経験値UPタイムを取得
		public uint GetExpBoostTime()
		{
			EffectInfo	eff_inf = SearchEffect( EFFECT_TYPE.EXP_BOOST );

			return ( eff_inf != null ) ? eff_inf.param_val : 0;
		}

		// 経験値UPアイテムかを判定
		public bool IsExpBoost()
		{
			EffectInfo	eff_inf = SearchEffect( EFFECT_TYPE.EXP_BOOST );

			return ( eff_inf != null ) ? true : false;
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	装備品情報
	 */
	//------------------------------------------------------------------------------
	public class EquipInfo : ConsumeInfo {
		private Crypt.cstring	c_model_id = new Crypt.cstring( null );
		private Crypt.cushort	c_base_bp = new Crypt.cushort( 0 );
		private Crypt.cbyte		c_element_type = new Crypt.cbyte( 0 );
		private Crypt.cbyte		c_equip_growth_type = new Crypt.cbyte( 0 );
		private Crypt.cuint		c_lvup_eskill_id = new Crypt.cuint( 0 );
		private Crypt.cArray<Crypt.cshort, short>	c_equip_prm = new Crypt.cArray<Crypt.cshort, short>( EQUIP_PARAM_NUM );
		private Crypt.cArray<Crypt.cbyte, byte>		c_equip_st_rank = new Crypt.cArray<Crypt.cbyte, byte>( EQUIP_ITEM_LV_NUM );
		private Crypt.cArray<Crypt.cbyte, byte>		c_item_lv_prm = new Crypt.cArray<Crypt.cbyte, byte>( EQUIP_ITEM_LV_NUM );

		// 初期スキル配列
		public EquipSkill[]		init_eskill = null;

		// 装備条件情報
		public EquipCond		equip_cond = null;

		// 成長情報
		public EquipGrowth		equip_growth = null;

		public string	model_id
		{
			get{ return c_model_id.Value; }
			set{ c_model_id.Value = value; }
		}
		
		public ushort	base_bp
		{
			get{ return c_base_bp.Value; }
			set{ c_base_bp.Value = value; }
		}

		public GameDataCommon.ELEMENT element_type
		{
			get{ return (GameDataCommon.ELEMENT)c_element_type.Value; }
			set{ c_element_type.Value = (byte)value; }
		}

		public byte		equip_growth_type
		{
			get{ return c_equip_growth_type.Value; }
			set{ c_equip_growth_type.Value = value; }
		}

		public uint		lvup_eskill_id
		{
			get{ return c_lvup_eskill_id.Value; }
			set{ c_lvup_eskill_id.Value = value; }
		}

		public Crypt.cArray<Crypt.cshort, short>	equip_prm
		{
			get{ return c_equip_prm; }
		}

		public Crypt.cArray<Crypt.cbyte, byte>	equip_st_rank
		{
			get{ return c_equip_st_rank; }
		}

		public Crypt.cArray<Crypt.cbyte, byte>	item_lv_prm
		{
			get{ return c_item_lv_prm; }
		}

		public override uint item_no
		{
			// Equipment uses two-digit number and variation fields: 41203015 gives number 30 and
			// variation 15.
			get{ return item_id / 100u % 100u; }
		}

		public override uint item_variation
		{
			get{ return item_id % 100u; }
		}

		public uint item_type_for_order
		{
			get{
				// BODYSET and NECK_UNDER armor sort as BODY; every other type sorts as itself.
				uint type = item_type;
				if( item_ctgy == (uint)CATEGORY.ARMOR ) {
					if( type == (uint)TYPE.BODYSET || type == (uint)TYPE.NECK_UNDER ) {
						type = (uint)TYPE.BODY;
					}
				}

				return type;
			}
		}

		// 装備品アイコンはディビジョン違いで表現することにしたので特別な命名規則をしている
		// そのため、icon_id情報が存在しない場合は特別にitem_idから算出するように
		public override uint GetIconID()
		{
			if( icon_id != 0u ) {
				return icon_id;
			}

			return item_id;
		}

		public override string GetDefDescID()
		{
			// Returning null makes GetDescText give an empty string when desc_text_id is unset.
			return null;
		}



		// 装備品製造タイプを取得
		public PuzzleManager.MakeType GetCreateType()
		{
			EffectInfo	eff_inf = SearchEffect( EFFECT_TYPE.CREATE_TYPE );

			// Without a CREATE_TYPE effect the make type is None.
			return ( eff_inf != null ) ? (PuzzleManager.MakeType)eff_inf.param_val : PuzzleManager.MakeType.None;
		}

		// 装備可能チェック
		public bool IsEnableEquip( GameDataCommon.GENDER _gender, GameDataCommon.JOB _job, byte _job_lv )
		{
			// Equipment without a condition line has no restriction.
			if( equip_cond == null ) {	// 制約無し
				return true;
			}

			return equip_cond.IsEnableEquip( _gender, _job, _job_lv );
		}

		// 初期スキル配列をセットアップ
		public bool SetupInitESkillBegin( int _num, ref int _cnt )
		{
			init_eskill = new EquipSkill[ _num ];
			_cnt = 0;

			return true;
		}

		// 初期スキル配列の終了
		public bool SetupInitESkillEnd( int _cnt )
		{
			Array.Resize<EquipSkill>( ref init_eskill, _cnt );

			return true;
		}

		// 初期スキルを追加
		public bool AddInitESkill( EquipSkill _info, ref int _cnt )
		{
			if( init_eskill == null || _cnt >= init_eskill.Length ) {
				return false;
			}

			init_eskill[ _cnt++ ] = _info;

			return true;
		}

		// 指定した初期スキルを取得
		public EquipSkill GetInitESkill( int _idx )
		{
			if( init_eskill == null || _idx >= init_eskill.Length ) {
				return null;
			}

			return init_eskill[ _idx ];
		}



		// 装備品の表示優先順位を取得
		public override uint GetOrder()
		{
			// CSVで特別な表示の優先順位が指定されていたらそれを使用する
			if( order > 0u ) {
				return order;
			}

			// それ以外
			// 防具はtypeを1番下の位に入れ込む
			if( item_ctgy == (uint)CATEGORY.ARMOR ) {
				// For armor without an explicit order, the category stays in front, the last five
				// id digits move up two places, and the sort type fills the last two digits. For
				// example, 50612345 (BODYSET) gives 50000000 + 1234500 + 2 = 51234502, so armor is
				// ordered by number before slot.
				return item_ctgy*10000000u + item_id % 100000u * 100u + item_type_for_order;
			}

			return item_id;
		}

		// 装備パラメータを算出
		public short CalcEquipBaseParam( EQUIP_PARAM _prm_type, byte _item_lv, EquipSkill[] _eskill_list = null )
		{
			float	rate = 1.0f;

			// 成長することによる倍率
			if( equip_growth != null ) {
 				// The growth multiplier for the clamped level; level 0 gives 1.0.
 				rate = equip_growth.GetVal( _item_lv );
			}

			// 単純な装備させたパラメータ
			short	ret_val = (short)( equip_prm[(int)_prm_type] * rate );

			// 装備のパラメータスキルを適応させる
			if( _eskill_list != null ) {
				// 各ステータスで装備のみの増減があった場合に加算させる
				short[]	eskill_prm = new short[EQUIP_PARAM_NUM];

				// Parameter-bonus skills (base types 11 to 16) are summed per parameter, and only
				// the requested parameter's sum is added. With a stored STR of 37, rate 1.25 and
				// skills (11, +5) and (10011, +3), STR becomes 46 (46.25 truncated by the short
				// cast) plus 8, which is 54. Other skill types are ignored here.
				foreach( EquipSkill es in _eskill_list ) {
					// 装備スキルが空
					if( es == null || es.IsNull ) {
						continue;
					}

					short	es_val = (short)es.param_val;

					switch( es.base_type ) {
					case ITEM_EQUIP_ESKILLVAL_PARAM_ADD_STR:	eskill_prm[(int)EQUIP_PARAM.STR] += es_val;	break;
					case ITEM_EQUIP_ESKILLVAL_PARAM_ADD_MND:	eskill_prm[(int)EQUIP_PARAM.MND] += es_val;	break;
					case ITEM_EQUIP_ESKILLVAL_PARAM_ADD_DEX:	eskill_prm[(int)EQUIP_PARAM.DEX] += es_val;	break;
					case ITEM_EQUIP_ESKILLVAL_PARAM_ADD_QUI:	eskill_prm[(int)EQUIP_PARAM.QUI] += es_val;	break;
					case ITEM_EQUIP_ESKILLVAL_PARAM_ADD_DEF:	eskill_prm[(int)EQUIP_PARAM.DEF] += es_val;	break;
					case ITEM_EQUIP_ESKILLVAL_PARAM_ADD_AGI:	eskill_prm[(int)EQUIP_PARAM.AGI] += es_val;	break;
					}
				}

				ret_val += eskill_prm[(int)_prm_type];
			}

			return ret_val;
		}

		// 装備パラメータを算出
		public short CalcEquipRsltParam( GameDataCommon.JOB _job_id, GDSCharaParam.BTL_STATUS _prm_type, byte _item_lv, EquipSkill[] _eskill_list = null )
		{
			// 装備基本パラメータを計算
			short[]	prm_arr = new short[EQUIP_PARAM_NUM];
			// All six base parameters are computed first, each already including the
			// parameter-bonus skills.
			for( int i = 0; i < EQUIP_PARAM_NUM; i++ ) {
				prm_arr[i] = CalcEquipBaseParam( (EQUIP_PARAM)i, _item_lv, _eskill_list );
			}

			// 装備のパラメータスキルを適応させる
			// ※バトルステータスに直接反映するスキルのみ抜き取る
			short[]	btlst_prm = new short[ GDSCharaParam.BTL_STATUS_NUM ];
			// Battle-status bonus skills (base types 5 to 8) are summed per status and passed to
			// the status formula as its extra term.
			if( _eskill_list != null ) {
				foreach( EquipSkill es in _eskill_list ) {
					// 装備スキルが空
					if( es == null || es.IsNull ) {
						continue;
					}

					short	es_val = (short)es.param_val;

					// 該当スキルがなければ計上しない
					switch( es.base_type ) {
					// バトルステータスを直接増減させるものは全て計上する
					case ITEM_EQUIP_ESKILLVAL_ABILITY_ADD_ATK:
						btlst_prm[ (int)GDSCharaParam.BTL_STATUS.ATK ] += es_val;
						break;
					case ITEM_EQUIP_ESKILLVAL_ABILITY_ADD_DEF:
						btlst_prm[ (int)GDSCharaParam.BTL_STATUS.DEF ] += es_val;
						break;
					case ITEM_EQUIP_ESKILLVAL_ABILITY_ADD_MAG:
						btlst_prm[ (int)GDSCharaParam.BTL_STATUS.MAG ] += es_val;
						break;
					case ITEM_EQUIP_ESKILLVAL_ABILITY_ADD_AGI:
						btlst_prm[ (int)GDSCharaParam.BTL_STATUS.AGI ] += es_val;
						break;
					}
				}
			}

			// 計算
			int		ret_val = 0;
			// ATK uses the job and STR, MND, DEX and QUI; DEF uses only DEF; MAG uses the same
			// four parameters as ATK without the job; AGI uses only AGI. Any other status returns
			// 0.
			switch( _prm_type ) {
			case GDSCharaParam.BTL_STATUS.ATK:
				ret_val = GDDCharaStatus.CalcBtlRsltAtk( _job_id,
					prm_arr[(int)EQUIP_PARAM.STR],
					prm_arr[(int)EQUIP_PARAM.MND],
					prm_arr[(int)EQUIP_PARAM.DEX],
					prm_arr[(int)EQUIP_PARAM.QUI],
					btlst_prm[(int)_prm_type] );
				break;
			case GDSCharaParam.BTL_STATUS.DEF:
				ret_val = GDDCharaStatus.CalcBtlRsltDef(
					prm_arr[(int)EQUIP_PARAM.DEF],
					btlst_prm[(int)_prm_type] );
				break;
			case GDSCharaParam.BTL_STATUS.MAG:
				ret_val = GDDCharaStatus.CalcBtlRsltMag(
					prm_arr[(int)EQUIP_PARAM.STR],
					prm_arr[(int)EQUIP_PARAM.MND],
					prm_arr[(int)EQUIP_PARAM.DEX],
					prm_arr[(int)EQUIP_PARAM.QUI],
					btlst_prm[(int)_prm_type] );
				break;
			case GDSCharaParam.BTL_STATUS.AGI:
				ret_val = GDDCharaStatus.CalcBtlRsltAgi(
					prm_arr[(int)EQUIP_PARAM.AGI],
					btlst_prm[(int)_prm_type] );
				break;
			}

			return (short)ret_val;
		}

		// 強化段階から強化段階値を取得
		public byte CalcItemLv( byte _item_lv )
		{
			// Levels above 3 are clamped, so level 7 reads item_lv_prm[3].
			if( _item_lv > EQUIP_ITEM_LV_MAX ) {
				_item_lv = EQUIP_ITEM_LV_MAX;
			}

			return item_lv_prm[_item_lv];
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	重要アイテム情報
	 */
	//------------------------------------------------------------------------------
	public class ImportantInfo : ConsumeInfo
	{
		public override string GetDefDescID()
		{
			// フリークエスト用アイテムの説明文は種別ごとに共通のものを使う
			if( item_ctgy == (uint)GDSItemConfig.CATEGORY.QUEST
			&&  item_type == (uint)TYPE.FREE_QUEST ) {
				// Free-quest items share desc_0702 (category 7, type 2); other important items use
				// the nine-digit default.
				return ITEM_DESC_ID_PRE + item_ctgy.ToString("00") + item_type.ToString("00");
			}

			return base.GetDefDescID();
		}

		// アクション可能かを判定
		public bool IsDefaultAction()
		{
			EffectInfo	eff_inf = SearchEffect( EFFECT_TYPE.DEFAULT_ACTION );

			// True only when a DEFAULT_ACTION effect is present; its value is not checked.
			return ( eff_inf != null ) ? true : false;
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	ルーン情報
	 */
	//------------------------------------------------------------------------------
	public class RuneInfo : ConsumeInfo {
		// ドロップスキル
		public EquipSkill	eskill = null;

		// 除外ルーンID配列
		public uint[]		elclude_rune_list = null;

		public override uint GetIconID()
		{
			if( icon_id != 0u ) {
				return icon_id;
			}

			// Restores the item-id icon fallback in place of ConsumeInfo's quality-based one.
			return item_id;
		}

		// スキルルーンが習得済みに見えるかを取得
		public bool IsLearned()
		{
			// CATEGORY.SKILL_RUNE 以外なら表示はされる
			if( item_ctgy != (uint)CATEGORY.SKILL_RUNE ) {
				// Only skill runes can appear unlearned; every other rune reports true.
				return true;
			}

			return PlayDataManager.FlagStatus.GetGlobalBitFlag( GetSkillRuneLearnFlagID(), true );
		}

		// スキルルーンを習得済みの値をセット
		public void SetLearned( bool _val = true )
		{
			PlayDataManager.FlagStatus.SetGlobalBitFlag( GetSkillRuneLearnFlagID(), _val );
		}

		// スキルルーン習得フラグ名を取得
		private string GetSkillRuneLearnFlagID()
		{
			// The flag name is skill_rune_get_ plus the nine-digit id; IsLearned and SetLearned
			// both use it.
			return "skill_rune_get_" + item_id.ToString("000000000");
		}

		// 必要なスキルタブレットIDを取得
		public uint GetNeedSkillTip()
		{
			EffectInfo	eff_inf = SearchEffect( EFFECT_TYPE.SKILL_TIP );

			return ( eff_inf != null ) ? eff_inf.param_val : 0u;
		}

		// 指定武器に装備が可能か
		public bool IsEnableEquip( uint _weapon_item_id )
		{
			if( item_ctgy != (uint)GDSItemConfig.CATEGORY.SKILL_RUNE ) {
				return true;
			}

			// type == 0ならどの武器にも装備可能
			if( item_type == 0u ) {
				return true;
			}

			// SearchEquip is called with its default job argument, so any transform redirection it
			// performs applies before the types are compared. A weapon id with no entry cannot
			// take a typed skill rune.
			GDSItemConfig.EquipInfo	eq_inf = GameDataManager.ItemConfig.SearchEquip( _weapon_item_id );
			if( eq_inf != null ) {
				return ( eq_inf.item_type == item_type );
			}

			return false;
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	レシピ情報
	 */
	//------------------------------------------------------------------------------
	public class RecipeInfo : BaseInfo
	{
		private Crypt.cuint		c_recipe_id = new Crypt.cuint( 0 );
		private Crypt.cbyte		c_create_rank = new Crypt.cbyte( 0 );

		public uint		recipe_id
		{
			get{ return c_recipe_id.Value; }
			set{ c_recipe_id.Value = value; }
		}

		public byte		create_rank
		{
			get{ return c_create_rank.Value; }
			set{ c_create_rank.Value = value; }
		}

		public uint RecipeID
		{
			// An explicit recipe id takes precedence; 0 means the item id is used.
			get{ return ( recipe_id != 0 ) ? recipe_id : item_id; }
		}

		public uint	TargetID
		{
			// Reverses GetRecipeID: 241203015 gives 41203015.
			get{ return item_id - RECIPE_ID_OFFSET; }
		}


		public override string GetDefNameID()
		{
			// Prefers the target item's own default name id, so a recipe normally shows the name
			// of what it makes.
			BaseInfo	bs_inf = GameDataManager.ItemConfig.SearchAll( TargetID );
			if( bs_inf != null ) {
				return bs_inf.GetDefNameID();
			}

			return ITEM_TEXT_ID_PRE + ( item_id - RECIPE_ID_OFFSET ).ToString( "D9" );
		}

		public override string GetName()
		{
			// Not cached: every call searches for the target again. Only when the target is
			// missing does the recipe's own name text apply.
			BaseInfo	bs_inf = GameDataManager.ItemConfig.SearchAll( TargetID );
			if( bs_inf != null ) {
				return bs_inf.GetName();
			}

			return base.GetName();
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	装備スキル強化情報
	 */
	//------------------------------------------------------------------------------
	public class LvupEquipSkill {
		/// <summary>
		/// The id is the key; mutate_eskill_id is stored as read from the table line.
		/// </summary>
		private Crypt.cuint		c_id = new Crypt.cuint( 0 );
		private Crypt.cuint		c_mutate_eskill_id = new Crypt.cuint( 0 );

		// 装備スキル強化テーブル情報
		public EquipSkillTableData[][]	eskill_table = new EquipSkillTableData[4][];

		public LvupEquipSkill() {
		}

		public uint		id
		{
			get{ return c_id.Value; }
			set{ c_id.Value = value; }
		}

		public uint		mutate_eskill_id
		{
			get{ return c_mutate_eskill_id.Value; }
			set{ c_mutate_eskill_id.Value = value; }
		}

		public int key
		{
			get{ return (int)id; }
		}

		// 装備スキル抽選テーブルをセットアップ
		public bool SetupESkill( int _tbl_idx, int _num, ref int _cnt )
		{
			// Replaces table _tbl_idx with a fresh array of _num entries and resets the shared
			// counter.
			eskill_table[ _tbl_idx ] = new EquipSkillTableData[ _num ];
			_cnt = 0;

			return true;
		}

		// 装備スキルを追加
		public bool AddESkill( int _tbl_idx, EquipSkillTableData _info, ref int _cnt )
		{
			// Refuses entries for a table that was never set up, or beyond its declared size.
			if( eskill_table[ _tbl_idx ] == null || _cnt >= eskill_table[ _tbl_idx ].Length ) {
				return false;
			}

			eskill_table[ _tbl_idx ][ _cnt++ ] = _info;

			return true;
		}

		// 指定した装備スキル配列を取得
		public EquipSkillTableData[] GetESkillList( int _tbl_idx )
		{
			// Returns null for an index outside 0 to 3, or for a level whose list never received a
			// positive count.
			if( _tbl_idx < 0 || _tbl_idx >= eskill_table.Length ) {
				return null;
			}

			return eskill_table[ _tbl_idx ];
		}

		// 指定した装備スキルを取得
		public EquipSkillTableData GetESkill( int _tbl_idx, int _idx )
		{
			EquipSkillTableData[]	list = GetESkillList( _tbl_idx );

			if( list == null || _idx < 0 || _idx >= list.Length ) {
				return null;
			}

			return list[ _idx ];
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	装備スキル突然変異情報
	 */
	//------------------------------------------------------------------------------
	public class MutateEquipSkill {
		private Crypt.cuint		c_id = new Crypt.cuint( 0 );

		// 装備スキル抽選テーブル情報
		public EquipSkillTableData[]	eskill_list = null;

		public uint		id
		{
			get{ return c_id.Value; }
			set{ c_id.Value = value; }
		}

		public int key
		{
			get{ return (int)id; }
		}

		// 装備スキル抽選テーブルをセットアップ
		public bool SetupESkill( int _num, ref int _cnt )
		{
			// Replaces the list and resets the shared counter, the same way as
			// LvupEquipSkill.SetupESkill.
			eskill_list = new EquipSkillTableData[ _num ];
			_cnt = 0;

			return true;
		}

		// 装備スキルを追加
		public bool AddESkill( EquipSkillTableData _info, ref int _cnt )
		{
			if( eskill_list == null || _cnt >= eskill_list.Length ) {
				return false;
			}

			eskill_list[ _cnt++ ] = _info;

			return true;
		}

		// 指定した装備スキルを取得
		public EquipSkillTableData GetESkill( int _idx )
		{
			// Returns null when no list exists or the index is past its end.
			if( eskill_list == null || _idx >= eskill_list.Length ) {
				return null;
			}

			return eskill_list[ _idx ];
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	装備品成長情報
	 */
	//------------------------------------------------------------------------------
	public class EquipGrowth {
		private Crypt.cbyte		c_id = new Crypt.cbyte( 0 );
		/// <summary>
		/// Three multipliers, for levels 1, 2 and 3.
		/// </summary>
		private Crypt.cArray<Crypt.cfloat, float>	c_val = new Crypt.cArray<Crypt.cfloat, float>( EQUIP_ITEM_LV_NUM-1 );

		public EquipGrowth() {
		}

		public byte		id
		{
			get{ return c_id.Value; }
			set{ c_id.Value = value; }
		}

		public Crypt.cArray<Crypt.cfloat, float>	val
		{
			get{ return c_val; }
		}

		public int key
		{
			get{ return id; }
		}

		// 値を取得
		public float GetVal( byte _item_lv )
		{
			// Level 2 reads val[1], and any level above 3 uses val[2]. Level 0 returns 1.0, which
			// leaves the parameter unchanged.
			byte	item_lv = ( _item_lv > EQUIP_ITEM_LV_MAX ) ? EQUIP_ITEM_LV_MAX : _item_lv;

			// 0はエラー防止のためにdefault値を返す
			if( item_lv <= 0 ) {
				return 1.0f;
			}

			return val[item_lv-1];
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	セット装備効果情報
	 */
	//------------------------------------------------------------------------------
	public class SetEffect {
		private Crypt.cint				c_id = new Crypt.cint( 0 );

		/// <summary>
		/// Null when the set line listed no non-zero ids; GetItemNum and GetItemId then return 0.
		/// </summary>
		public	Crypt.cArray<Crypt.cuint, uint>		c_item_id;
		// 装備スキル配列
		public EquipSkill[]				eskill;

		public int		id
		{
			get{ return c_id.Value; }
			set{ c_id.Value = value; }
		}

		public Crypt.cArray<Crypt.cuint, uint>	item_id
		{
			get{ return c_item_id; }
		}

		public int key
		{
			get{ return id; }
		}

		// 必要装備品数を取得
		public int GetItemNum()
		{
			// Counts only the non-zero ids kept by SET_EFFECT_INFO.
			if( c_item_id == null ) {
				return 0;
			}

			return c_item_id.Length;
		}

		// 必要装備品IDを取得
		public uint GetItemId( int _index )
		{
			if( c_item_id == null ) {
				return 0;
			}

			if( _index >= item_id.Length ) {
				return 0;
			}

			return item_id[_index];
		}

		// アイテムが存在するかを調べる
		public bool IsContainItem( uint _item_id )
		{
			for( int i = 0; i < item_id.Length; i++ ) {
				if( _item_id == item_id[i] ) {
					return true;
				}
			}

			return false;
		}

		// 装備スキル数を取得
		public int GetEquipSkillNum()
		{
			if( eskill == null ) {
				return 0;
			}

			return eskill.Length;
		}

		// 指定した装備スキルを取得
		public EquipSkill GetEquipSkill( int _index )
		{
			if( eskill == null ) {
				return null;
			}

			if( _index >= eskill.Length ) {
				return null;
			}

			return eskill[_index];
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	非表示条件情報
	 */
	//------------------------------------------------------------------------------
	public class HideInfo {
		private Crypt.cuint	c_id;

		public byte[]		hide_cond;

		// IDを外部から参照する
		public uint		id
		{
			get{ return c_id.Value; }
			set{ c_id.Value = value; }
		}

		// 非表示か
		public bool IsHide()
		{
			// Calc must succeed and result 0 must be true for the item to be hidden; a failed
			// evaluation counts as visible.
			if( GameDataManager.Expression.Calc( hide_cond )
			&&  GameDataManager.Expression.GetResult( 0 ) ){
				return true;
			}

			return false;
		}
	}

	//------------------------------------------------------------------------------
	/**
	 * @brief	ランキング記録情報
	 */
	//------------------------------------------------------------------------------
	public class RankEffect {
		private Crypt.cint					c_id = new Crypt.cint( 0 );
		public	Crypt.cuint					c_item_id = new Crypt.cuint( 0 );

		/// <summary>
		/// c_evt, c_rank and eskill are parallel arrays indexed by slot, and SetupESkillList sizes
		/// all three together.
		/// </summary>
		public Crypt.cArray<Crypt.cuint, uint>				c_rank;
		public Crypt.cArray<Crypt.cint, int>				c_evt;
		public EquipSkill[][]								eskill;

		public int   id
		{
			get{ return c_id.Value; }
			set{ c_id.Value = value; }
		}

		public uint		item_id
		{
			get{ return c_item_id.Value; }
			set{ c_item_id.Value = value; }
		}

		public Crypt.cArray<Crypt.cuint, uint>		rank
		{
			get{ return c_rank; }
		}

		public Crypt.cArray<Crypt.cint, int>		evt
		{
			get{ return c_evt; }
		}

		public int key
		{
			get{ return id; }
		}

		// 装備スキル配列をセットアップ
		public bool SetupESkillList ( int _num )
		{
			c_evt = new Crypt.cArray<Crypt.cint, int>( _num );
			c_rank = new Crypt.cArray<Crypt.cuint, uint>( _num );
			eskill = new EquipSkill[ _num ][];

			return true;
		}
		
		// 装備スキル配列をセットアップ
		public bool SetupESkill( int _lst_idx, int _evt, uint _rank, int _num )
		{
			// Fills one slot's event and rank threshold and allocates room for its skills.
			c_evt[ _lst_idx ] = _evt;
			c_rank[ _lst_idx ] = _rank;
			eskill[ _lst_idx ] = new EquipSkill[ _num ];

			return true;
		}

		// 装備スキルを追加
		public bool AddESkill( int _lst_idx, int _skl_idx, EquipSkill _info )
		{
			// Refuses skills for a slot that was never set up, or beyond its size.
			if( eskill[ _lst_idx ] == null || _skl_idx >= eskill[ _lst_idx ].Length ) {
				return false;
			}

			eskill[ _lst_idx ][ _skl_idx ] = _info;

			return true;
		}

		// 指定した装備スキル配列を取得
		public EquipSkill[] GetESkillList( int _tbl_idx )
		{
			if( _tbl_idx < 0 || _tbl_idx >= eskill.Length ) {
				return null;
			}

			return eskill[ _tbl_idx ];
		}

		// 指定した装備スキルを取得
		public EquipSkill GetESkill( int _tbl_idx, int _idx )
		{
			EquipSkill[]	list = GetESkillList( _tbl_idx );

			if( list == null || _idx < 0 || _idx >= list.Length ) {
				return null;
			}

			return list[ _idx ];
		}
	}

	public class RankEffectData
	{
		public	Crypt.cuint					c_item_id = new Crypt.cuint( 0 );
		public Crypt.cint					c_evt = new Crypt.cint( 0 );
		public Crypt.cint					c_rank = new Crypt.cint( 0 );

		public GDSItemConfig.RankEffect		rank_eff		= null;
		public EquipSkill[]					eskill			= null;

		public uint   item_id
		{
			get{ return c_item_id.Value; }
			set{ c_item_id.Value = value; }
		}

		public EVENT_TYPE   evt
		{
			get{ return (EVENT_TYPE)c_evt.Value; }
			set{ c_evt.Value = (int)value; }
		}

		public int   rank
		{
			get{ return c_rank.Value; }
			set{ c_rank.Value = value; }
		}

		// 同じデータかを比較
		public bool IsCompare( RankEffectData _val )
		{
			if( _val == null ) {
				return false;
			}

			// Only the item, event and achieved rank are compared; the skills and source entry are
			// not.
			return ( item_id == _val.item_id && evt == _val.evt && rank == _val.rank );
		}
	}


	/**
	 * @brief	ビルド時に使用する一時パラメータ
	 */
	//------------------------------------------------------------------------------
	private class TmpBuildParam {
		// 最後に登録された情報へのリンク
		public BaseInfo				LastBase = null;		// ベース情報
		/// <summary>
		/// Set by consumables, equipment, important items and runes, the targets of effect lines.
		/// </summary>
		public ConsumeInfo			LastConsume = null;		// 消費アイテム以上
		public EquipInfo			LastEquip = null;		// 装備品
		public RuneInfo				LastRune = null;		// ルーン
		/// <summary>
		/// Count of effects added to LastConsume's array; it is reset by SetupEffectBegin.
		/// </summary>
		public int					EffectCnt = 0;			// エフェクト数

		// 装備スキル強化テーブル登録用
		public LvupEquipSkill		LastLvupESkill = null;	// 最後に登録された装備スキル強化

		// 装備スキル突然変異テーブル登録用
		public MutateEquipSkill		LastMutateESkill = null;// 最後に登録された装備スキル突然変異

		// 装備スキル共通
		public int					ESkillCnt = 0;			// 装備スキル数

		// ランキング記録装備品登録用
		public RankEffect			LastRankEffect = null;	// 最後に登録されたランキング記録装備情報
	}

	// 属性ビット
	public enum ATTR_BIT {
		/// <summary>
		/// Values are bit positions in BaseInfo.attr_bit, tested with 1 &lt;&lt; value; MAX = 8
		/// equals the bit width of that byte.
		/// </summary>
		DISABLE_DESTRUCT = 0,	// 破棄不可
		DISABLE_SELL,			// 消却不可
		DISABLE_TRANSFER,		// 譲渡不可
		DISABLE_COMBINE,		// 合成不可

		NUM,
		MAX = 8,
	}

	// アイテムカテゴリタイプ
	public enum CATEGORY {
		NONE = 0,

		CHARGE = 1,				// 贈り物
		CONSUME = 2,			// 消費アイテム
		MATERIAL = 3,			// 素材アイテム

		WEAPON = 4,				// 装備（武器）
		ARMOR = 5,				// 装備（アーマー）

		IMPORTANT = 6,			// 重要品
		QUEST = 7,				// クエスト専用アイテム

		SKILL_RUNE = 8,			// スキルルーン
		ABILITY_RUNE = 9,		// アビリティルーン

		/// <summary>
		/// Recipe categories 22 to 27 equal item categories 2 to 7 plus 20, matching
		/// RECIPE_ID_OFFSET; furniture recipes (40) are numbered separately.
		/// </summary>
		RECIPE_RECOVER = 22,	// レシピ（回復）
		RECIPE_MATERIAL = 23,	// レシピ（素材）
		RECIPE_WEAPON = 24,		// レシピ（武器）
		RECIPE_ARMOR = 25,		// レシピ（アーマー）
		RECIPE_IMPORTANT = 26,	// レシピ（重要）
		RECIPE_QUEST = 27,		// レシピ（入手不可）

		FURNITURE	= 30,		// 家具
		RECIPE_FURNITURE = 40,	// レシピ（家具）

		// 呼び出し側の別名
		WEP = WEAPON, ARM = ARMOR,
	}

	// エフェクトタイプ
	public enum EFFECT_TYPE {
		NONE = 0,

		/// <summary>
		/// Numbered 1 to 10 in order. These are the values read as the first number of each
		/// ITEM_EFFECT pair.
		/// </summary>
		BATTLE_CMND,		// 戦闘コマンドID
		CREATE_TYPE,		// 装備品製造タイプ
		SKILL_TIP,			// スキルルーン使用に必要なタブレットID
		LIMIT_BATTLE_USE,	// 戦闘使用制限
		TRANSFORM_BASE,		// 変身チャー時のbase_id
		RIDE_MODEL,			// 騎乗用モデル
		HEAL_AFTER_BTL,		// 戦闘終了後の生き返らせるかどうか
		EXP,				// 経験値アイテムの場合は経験値量
		EXP_BOOST,			// 経験値UPアイテムの場合はUP時間
		DEFAULT_ACTION,		// アクション行動内容
	}

	// 装備パラメータタイプ
	public enum EQUIP_PARAM
	{
		/// <summary>
		/// This order fixes where each value sits among ITEM_EQUIP's six parameter arguments and in
		/// equip_prm.
		/// </summary>
		STR = 0,			// 筋力
		MND,				// 魔力
		DEX,				// 体力
		QUI,				// 器用
		DEF,				// 物防
		AGI,				// 俊敏
		NUM,				// 最終基本パラメータ
	}

	// ランキング記録装備品イベントタイプ
	public enum EVENT_TYPE {
		/// <summary>
		/// Stored as ints in RankEffect.evt and passed to Ranking.GetLastRank when ranking effects
		/// are searched.
		/// </summary>
		INVALID = 0,	// 無効
		RARE	= 1,	// レア素材
		HUNT,		// 怪物狩り
		NUM,		// イベントタイプ数
	}

	// 入手情報取得タイプ
	public enum OBTAIN_TYPE {
		NONE = 0,

		/// <summary>
		/// Formatted as two digits to build the obtain_NN text id in GetObtainText.
		/// </summary>
		CUT,			// 伐採
		MINE,			// 採掘
		DIG,			// 発掘
		MAGIC_SHINE,	// 魔導光
		MONSTER,		// モンスター
		IRON_SMITH,		// 剣工房
		ALCHEMY,		// 錬金工房
		CRAFT,			// 共通工房
		MAGIC_SMITH,	// 魔導鍛冶工房
		SHOP,			// お店
	}

	// アイテム種別コード
	public enum TYPE
	{
		// 消費アイテム
		NONE = 0,
		/// <summary>
		/// Each (n * 10) / 10 reduces to n, and numbers repeat across categories: SWORD, DIG, WAIST
		/// and STACK all equal 3. Compare a type only together with its category, and note that
		/// Enum.ToString on a shared value may return any of its names.
		/// </summary>
		CHARGE		= ( 1 * 10 )/10,	// 回復
		RECOVER		= ( 1 * 10 )/10,	// 回復
		MASHROOM	= ( 2 * 10 )/10,	// きのこ
		PRESENT		= ( 3 * 10 )/10,	// 贈り物
		CONSUME_QUEST = ( 5 * 10 )/10,	// クエストアイテム
		CONSUME_OTHER = ( 10 * 10 )/10,		// その他

		// 素材アイテム
		CUT			= ( 1 * 10 )/10,	// 伐採
		MINE		= ( 2 * 10 )/10,	// 採掘
		DIG			= ( 3 * 10 )/10,	// 発掘
		MAGIC_SHINE = ( 4 * 10 )/10,	// 魔導光
		MONSTER		= ( 5 * 10 )/10,	// モンスター
		MATERIAL_OTHER = ( 6 * 10 )/10,	// その他

		// 装備アイテム：武器
		NO_WEAPON	= ( 0 * 10 )/10,	// 装備不可
		CRYSTAL		= ( 1 * 10 )/10,	// クリスタル
		SHIELD		= ( 2 * 10 )/10,	// 盾
		SWORD		= ( 3 * 10 )/10,	// 剣
		DAGGER		= ( 4 * 10 )/10,	// 短剣
		STAFF		= ( 5 * 10 )/10,	// 杖
		BOW			= ( 6 * 10 )/10,	// 弓
		AXE			= ( 7 * 10 )/10,	// 斧
		SPEAR		= ( 8 * 10 )/10,	// 槍
		BOOK		= ( 9 * 10 )/10,	// 本
		BROOM		= ( 10 * 10 )/10,	// 箒
		WHIP		= ( 11 * 10 )/10,	// 鞭
		CUDGEL		= ( 12 * 10 )/10,	// 棍
		STICK		= ( 13 * 10 )/10,	// スティック
		HARP		= ( 14 * 10 )/10,	// ハープ
		WEAPON_MAX  = ( 15 * 10 )/10,   // 武器属性の数

		/// <summary>
		/// SearchEquip redirects weapons of this type to the entry that matches the job's weapon
		/// type.
		/// </summary>
		TRANSFORM	= ( 99 * 10 )/10,	// 装着時変身
		WEP_SHIELD	= SHIELD,			// 呼び出し側の別名

		// 装備アイテム：アーマー
		HEAD		= ( 1 * 10 )/10,	// 頭
		BODY		= ( 2 * 10 )/10,	// リボン
		WAIST		= ( 3 * 10 )/10,	// フレーム
		ARM			= ( 4 * 10 )/10,	// 腕
		LEG 		= ( 5 * 10 )/10,	// 足
		BODYSET		= ( 6 * 10 )/10,	// 体３点セット
		NECK_UNDER	= ( 7 * 10 )/10,	// 首下着
		EARRING		= ( 11 * 10 )/10,	// 耳
		NECKLACE	= ( 12 * 10 )/10,	// 首
		SEAL		= ( 13 * 10 )/10,	// 顔
		GLASSES     = ( 14 * 10 )/10,	// メガネ
		RING		= ( 15 * 10 )/10,	// 指

		// 重要品
		STACK		= ( 3 * 10 )/10,	// 積み重ね
		PRINCESS	= ( 4 * 10 )/10,	// プリンセス
		FIGURE		= ( 5 * 10 )/10,	// フィギュア
		LOT			= ( 10 * 10 )/10,	// 抽選券
		JOB_STONE	= ( 11 * 10 )/10,	// 職業石
		GATHER_TOOL	= ( 12 * 10 )/10,	// 採取道具
		CREATE_TOOL	= ( 13 * 10 )/10,	// 製造道具
		TOWN_PROOF	= ( 14 * 10 )/10,	// 町証
		TRAVEL_STONE= ( 15 * 10 )/10,	// 転移石
		KEY			= ( 16 * 10 )/10,	// カギ
		RIDE		= ( 17 * 10 )/10,	// 騎乗
		CHARA_REMAKE = ( 18 * 10 )/10,	// キャラ作成
        STORY_ITEM  = ( 19 * 10 )/10,   // ストーリー用アイテム
        FREE_ITEM = (20 * 10) / 10, //フリーアイテム
        ACTION_CARD = ( 21 * 10 ) / 10,   // カード
		EVENT = ( 22 * 10 ) / 10,   // イベントアイテム

		// クエストアイテム
		STORY_QUEST	= ( 1 * 10 )/10,	// ストーリー用
		FREE_QUEST	= ( 2 * 10 )/10,	// フリー用

		// レシピ（家具）
		FLOOR		= 1,	// 床
		BED			= 2,	// ベッド
		TABLE		= 3,	// テーブル
		CHEST		= 4,	// チェスト
		RUG			= 5,	// ラグ
		TAPESTRY	= 6,	// タペストリー
		DESKTOP		= 7,	// デスクトップ
		OBJECT		= 8,	// オブジェクト
		SPECIAL		= 9,	// スペシャル
	}
};
