/*
 * Holds the encounter configuration parsed from a tagged script asset: encounter tables keyed by a
 * packed 64-bit encounter ID, each with weighted enemy entries and their drop item slots, plus an
 * inverse index from a param ID to the encounter keys that use it. The upper 32 bits of the ID
 * pack a category and location, and the lower 32 bits pack a location level and TYPE; the static
 * Make* and GetEncount* helpers build and split it. Build clears the tables and hands the bytes to
 * ScriptInterpreter, whose static tag handlers fill them through a "current table" cursor and a
 * row counter kept on the instance, so each table tag must precede its rows. Once built,
 * LotEncount draws the enemies for a battle, and _LotItem and LotDropItem draw item drops.
 * Encounter, table and item values are stored in Crypt wrappers behind plain properties.
 */
using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// エンカウントコンフィグクラス.
/// </summary>
public class GDSEncountConfig : GDSBase {

	//----------------------------------------------------------

	/// <summary>
	/// エンカウントカテゴリ.
	/// </summary>
	public enum CATEGORY {
		
		//--------------------------------

		NONE,           // なし.
		/// <summary>
		/// CATEGORY values are the quotient of the upper ID half by 100000000, so NONE=0,
		/// DUNGEON=1, FIELD=2 and QUEST=3 map to that leading digit; MakeEncountID itself only ever
		/// produces DUNGEON or FIELD.
		/// </summary>
		DUNGEON,        // ダンジョン.
		FIELD,          // フィールド.
		QUEST,          // クエスト.
		
		//--------------------------------

	}

	/// <summary>
	/// エンカウントタイプ.
	/// </summary>
	public enum TYPE {

		//--------------------------------

		UNKNOWN         = 0,          // なし.

		/// <summary>
		/// TYPE values are recovered as the lower ID half modulo 100, so each must stay below 100
		/// to survive the round trip through an encounter ID.
		/// </summary>
		ZAKO            = 1,          // ザコ.
		NORMAL_BOSS     = 2,          // ボス.
		BIG_BOSS        = 3,          // 強敵.
		DUMMY           = 4,          // ダミー.
		GOLD_BOSS       = 5,          // 宝箱守るボス.
		GRAND_BOSS      = 6,          // 名を冠する強敵.

		DEN_ZAKO        = 7,          // でんげきザコ.
		DEN_BOSS        = 8,          // でんげきボス.

		QUEST           = 9,          // クエスト.

		MIMIC           = 11,          // ミミック.
		RED_MIMIC       = 12,          // あかミミック.
		GOLD_MIMIC      = 13,          // おうごんミミック.
		DARK_MIMIC      = 14,          // こくやみミック.
		PINK_MIMIC      = 15,          // はいせんミミック.

		MINE            = 21,         // 採掘.
		DIG             = 22,         // 発掘.
		CUT             = 23,         // 伐採.
		MAGIC_SHINE     = 24,         // 魔法発光.

		/// <summary>
		/// The box kinds 31 to 35 pair one-to-one with Prize.TBOX_TYPE in MakeTboxEncountID, while
		/// the mimic kinds 11 to 15 pair with the same input in MakeMimicEncountID.
		/// </summary>
		TBOX            = 31,         // 宝箱.
		RED_TBOX        = 32,         // あかミミック宝箱.
		GOLD_TBOX       = 33,         // おうごんミミック宝箱.
		DARK_TBOX       = 34,         // こくやみミック宝箱.
		PINK_TBOX       = 35,         // はいせんミミック宝箱.

		COMP_TBOX       = 43,         // コンプ報酬宝箱.

		/// <summary>
		/// Tables of these two types get their own drop slot counts (9 and 11) in
		/// ENCOUNT_TABLE_DATA, chosen by the table's type rather than by the row's param_id.
		/// </summary>
		ROUTE_CLEAR     = 51,         // ルートクリア.
		RANK_CLEAR      = 52,         // ランククリア.

		//--------------------------------

	}

    /// <summary>
    /// Members are read through int casts as counts and slot indices, so several share a value;
    /// LotDropItem switches only on the four TYPE_ selectors.
    /// </summary>
    public enum DROP_ITEM
    {
        TYPE_NORMAL = 0,    // 通常.
        TYPE_RARE,          // レア.
        TYPE_SUPER_RARE,    // すごレア.
        TYPE_FEVER,         // フィーバー当たり.

        NORMAL_NUM = 1,	    // 通常アイテムの数.
        RARE_NUM = 2,	    // レアアイテムの数.
        SUPER_RARE_NUM = 8,	// すごレアアイテムの数.
        FEVER_NUM = 3,	    // フィーバー当たりによるアイテムの数.
        ROUTE_NRM_NUM = 7,  // ルートクリアの通常アイテム数.
        ROUTE_RAR_NUM = 2,  // ルートクリアのレアアイテム数.
        RANK_NRM_NUM = 7,   // ランククリアの通常アイテム数.
        RANK_RAR_NUM = 2,   // ランククリアのレアアイテム数.
        RANK_SRA_NUM = 2,   // ランククリアのすごレアアイテム数.

        /// <summary>
        /// Enemy drop lists have 16 slots: 0 normal, 1-2 rare, 3-10 super rare, 11-12 rare
        /// substitutes used when a drawn rare or super rare would exceed its stack, 13-15 fever;
        /// every BEG/END pair is inclusive.
        /// </summary>
        NORMAL_BEG = 0,	        // 通常アイテムの開始番号.
        NORMAL_END = 0,	        // 通常アイテムの終了番号.
        RARE_BEG = 1,	        // レアアイテムの開始番号.
        RARE_END = 2,	        // レアアイテムの終了番号.
        SUPER_RARE_BEG = 3,	    // すごレアアイテムの開始番号.
        SUPER_RARE_END = 10,	// すごレアアイテムの終了番号.
        RARE_SUB_BEG = 11,      // レアアイテム補完(すごレア枠).
        RARE_SUB_END = 12,      // レアアイテム補完(すごレア枠).
        FEVER_BEG = 13,         // フィーバー当たりの開始番号.
        FEVER_END = 15,         // フィーバー当たりの終了番号.
        TOTAL_NUM = 16,         // 同時にドロップするアイテムの数.

        /// <summary>
        /// Treasure box rows use slots 0 to 4 and are the only rows whose drop_rate values come
        /// from the script.
        /// </summary>
        TBOX_BEG = 0,	    // 宝箱対象アイテムの開始番号.
        TBOX_END = 4,	    // 宝箱対象アイテムの終了番号.
        TBOX_NUM = 5,	    // 宝箱対象アイテムの数.

        /// <summary>
        /// Route clear rows hold 9 slots: 0-6 normal and 7-8 rare.
        /// </summary>
        ROUTE_NRM_BEG = 0,	// ルートクリア通常アイテムの開始番号.
        ROUTE_NRM_END = 6,	// ルートクリア通常アイテムの終了番号.
        ROUTE_RAR_BEG = 7,	// ルートクリアレアアイテムの開始番号.
        ROUTE_RAR_END = 8,	// ルートクリアレアアイテムの終了番号.
        ROUTE_NUM = 9,	    // ドロップするアイテムの数.

        /// <summary>
        /// Rank clear rows hold 11 slots: 0-6 normal, 7-8 rare and 9-10 super rare.
        /// </summary>
        RANK_NRM_BEG = 0,	        // ランククリア通常アイテムの開始番号.
        RANK_NRM_END = 6,	        // ランククリア通常アイテムの終了番号.
        RANK_RAR_BEG = 7,	        // ランククリアレアアイテムの開始番号.
        RANK_RAR_END = 8,	        // ランククリアレアアイテムの終了番号.
        RANK_SRA_BEG = 9,           // ランククリアすごレアアイテムの開始番号.
        RANK_SRA_END = 10,          // ランククリアすごレアアイテムの終了番号.
        RANK_NUM = 11               // ドロップするアイテムの数.
    }

	/// <summary>
	/// エンカウント情報クラス.
	/// </summary>
	public class EncountData {

		//--------------------------------

        // スクリプトと同期しているデータ.
        private Crypt.cuint     c_param_id		= new Crypt.cuint(0u);
		/// <summary>
		/// param_lv starts at 1 and enc_rate at 1.0 until a script row overwrites them;
		/// SearchEncountDataFromEnemy matches on param_id together with this level.
		/// </summary>
		private Crypt.cbyte     c_param_lv		= new Crypt.cbyte(1);
		/// <summary>
		/// attr_bit packs ATTR_BIT flags into one byte, so only flag values up to 0x80 fit.
		/// </summary>
		private Crypt.cbyte     c_attr_bit		= new Crypt.cbyte(0x00);
		/// <summary>
		/// enc_rate is the weight this entry receives in LotEncount's draw.
		/// </summary>
		private Crypt.cfloat    c_enc_rate		= new Crypt.cfloat(1.0f);
		/// <summary>
		/// bgm_no is read from the script only for enemy rows that carry two extra trailing
		/// columns; otherwise it stays 0.
		/// </summary>
		private Crypt.cuint     c_bgm_no		= new Crypt.cuint(0u);
		
		//--------------------------------

		public uint param_id {
			get   { return c_param_id.Value; }
            set				{ c_param_id.Value = value; }
		}

		public byte param_lv {
			get   { return c_param_lv.Value; }
			set				{ c_param_lv.Value = value; }
		}
		
		//--------------------------------

		public enum ATTR_BIT {
			// マスク値はビット数に合わせて記述することとしますので、
			// 間違えの無いように2の倍数とします.
			HIGH_LV_BOSS	= 0x01,	// 高Lv用ボス.
		}
		
		public ATTR_BIT attr_bit {
			get   { return (ATTR_BIT)c_attr_bit.Value; }
            // The setter replaces the whole flag byte at once rather than OR-ing a single flag in.
            set				{ c_attr_bit.Value = (byte)value; }
		}

		public float enc_rate {
			get   { return c_enc_rate.Value; }
			set				{ c_enc_rate.Value = value; }
		}
		
		public uint bgm_no {
            get				{ return c_bgm_no.Value; }
            set				{ c_bgm_no.Value = value; }
		}

		//--------------------------------
		
		public bool IsAttrBit( ATTR_BIT _attr )
		{
			// True when any bit of _attr is set, so a multi-bit mask tests "any", not "all".
			return ((c_attr_bit.Value & (byte)_attr) != 0);
		}
		
		public bool IsHighLvBoss {
			// LotEncount uses this to pick out the high-level entry when a limited battle is
			// forced.
			get { return IsAttrBit(ATTR_BIT.HIGH_LV_BOSS); }
		}
		
		// ドロップアイテムリスト.
		public GDSEncountConfig.ItemData[] drop_item_list = null;

		//--------------------------------

	}

	/// <summary>
	/// ドロップアイテム情報.
	/// </summary>
	public struct ItemData {

		//--------------------------------

		// スクリプトと同期しているデータ.
		private Crypt.cuint c_item_id;
		private Crypt.cuint c_item_num;
		private Crypt.cfloat c_drop_rate;

		//--------------------------------

		/// <summary>
		/// 生成.
		/// </summary>
		public ItemData( uint _item_id, uint _item_num, float _drop_rate = 1.0f )
		{
			// drop_rate defaults to 1.0, and the parser passes 1.0 explicitly, so entries without
			// a rate column carry equal weights.
			c_item_id = new Crypt.cuint(_item_id);
			c_item_num = new Crypt.cuint(_item_num);
			c_drop_rate = new Crypt.cfloat(_drop_rate);
		}

		/// <summary>
		/// アイテムID.
		/// </summary>
		public uint item_id {
			get { return c_item_id.Value; }
			set { c_item_id.Value = value; }
		}

		/// <summary>
		/// アイテム個数.
		/// </summary>
		public uint item_num {
			get { return c_item_num.Value; }
			set { c_item_num.Value = value; }
		}

		/// <summary>
		/// ドロップレート.
		/// </summary>
		public float drop_rate {
			get { return c_drop_rate.Value; }
			set { c_drop_rate.Value = value; }
		}
		
		/// <summary>
		/// 空判定.
		/// </summary>
		public bool IsNull {
			get {
				// An item ID of 0 marks an empty slot; _LotItem and LotDropItem skip such slots,
				// and LotItem returns ItemData(0, 0) to signal no drop.
				return (item_id == 0);
			}
		}

		/// <summary>
		/// 比較.
		/// </summary>
		public int CompareTo( ItemData _data )
		{
			// Sorts by drop_rate descending: a lower rate than the argument returns 1 and goes
			// later, so comparing 0.2 against 0.8 returns 1 and 0.8 comes first.
			if ( drop_rate < _data.drop_rate ) { return 1; }
			if ( drop_rate > _data.drop_rate ) { return -1; }
			return 0;
		}

		//--------------------------------

	}
	
	/// <summary>
	/// エンカウントテーブルクラス.
	/// </summary>
	public class EncountTable {

		//--------------------------------

		// スクリプトと同期しているデータ.
        private Crypt.culong    c_enc_id		= new Crypt.culong(0);
		
		//--------------------------------
		
		public ulong enc_id {
            // Every derived property below decodes enc_id on each read, so changing enc_id changes
            // them all.
            get { return c_enc_id.Value; }
            set { c_enc_id.Value = value; }
		}

		public ulong key {
			// ENCOUNT_TABLE passes this to the collection, so SearchEncountTable looks tables up
			// by the same packed value.
			get { return enc_id; }
		}
		
		public uint enc_id_high {
			get { return GetEncountHighID(enc_id); }
		}

		public uint enc_id_low {
			get { return GetEncountLowID(enc_id); }
		}
		
		public CATEGORY enc_ctgy {
			get { return GetEncountCategory(enc_id); }
		}
		
		public TYPE enc_type {
			get { return GetEncountType(enc_id); }
		}
		
		public uint location_id {
			get { return GetEncountLocationID(enc_id); }
		}
		
		public byte location_lv {
			get { return GetEncountLocationLv(enc_id); }
		}
		
		// エンカウントデータ.
		public EncountData[] data_list = null;

		//--------------------------------

		public static ulong MakeKey( uint _high, uint _low ) {
			// Example: MakeKey(100001234, 303) puts 100001234 in bits 32-63 and 303 in bits 0-31;
			// GetEncountHighID and GetEncountLowID reverse it.
			return (((ulong)_high << 32) | _low); 
		}
		
		public bool SetupEncountData( int _num, ref int _cnt ) {
			// Allocates a fresh array, discarding any previous entries, and resets the caller's
			// counter so AddEncountData fills from slot 0.
			data_list = new GDSEncountConfig.EncountData[_num];
			_cnt = 0;
			return true;
		}
		
		public bool AddEncountData( EncountData _data, ref int _cnt ) {
			// Returns false once the array is full or was never allocated; the counter advances
			// only when a row is stored.
			if ( data_list == null || _cnt >= data_list.Length ) { return false; }
			data_list[_cnt++] = _data;
			return true;
		}
		
		public EncountData GetEncountData( int _idx ) {
			// Returns null past the end; slots that AddEncountData never filled are also null.
			if ( data_list == null || _idx >= data_list.Length ) { return null; }
			return data_list[_idx];
		}

		public bool IsMimic {
			// Relies on MIMIC through PINK_MIMIC being the contiguous range 11 to 15.
			get { return TYPE.MIMIC <= enc_type && enc_type <= TYPE.PINK_MIMIC; }
		}

		//--------------------------------

    }

	/// <summary>
	/// 逆引き用エンカウントテーブルクラス.
	/// </summary>
	public class InverseEncountData {
		
		//--------------------------------

        private ulong[] m_encount_key_list;

		//--------------------------------
		
		public ulong[] EncountKeyList {
			// Holds the packed encounter keys that reference one param ID; the setter ignores null
			// or empty arrays and keeps the previous list.
			get { return m_encount_key_list; }
			set {
				if ( value == null || 0 >= value.Length ) { return; }
				m_encount_key_list = value;
			}
		}
		
		public uint[] GetEncountID() {
			// The array getters walk the whole key list, so EncountKeyList must have been assigned
			// first; this returns only each key's upper half, category and location, not the full
			// key.
			uint[] enc_id = new uint[m_encount_key_list.Length];
			for ( int i=0; i<m_encount_key_list.Length; i++ ) {
				enc_id[i] = GetEncountHighID(m_encount_key_list[i]);
			}
			return enc_id;
		}
		
		public uint GetEncountID( int _index ) {
			// An index at or past the end gives 0 instead of throwing.
			if ( m_encount_key_list.Length < 0 || m_encount_key_list.Length <= _index ) {
				return 0;
			}
			return GetEncountHighID(m_encount_key_list[_index]);
		}
		
		public TYPE[] GetEncountType() {
			TYPE[] enc_type = new TYPE[m_encount_key_list.Length];
			for ( int i=0; i<m_encount_key_list.Length; i++ ) {
				enc_type[i] = GDSEncountConfig.GetEncountType(m_encount_key_list[i]);
			}
			return enc_type;
		}
		
		public TYPE GetEncountType( int _index ) {
			if ( m_encount_key_list.Length < 0 || m_encount_key_list.Length <= _index ) {
				// Out of range yields UNKNOWN; GetEncountType itself returns QUEST for keys whose
				// upper half is 0.
				return TYPE.UNKNOWN;
			}
			return GDSEncountConfig.GetEncountType(m_encount_key_list[_index]);
		}
		
		public CATEGORY[] GetEncountCategory() {
			CATEGORY[] enc_type = new CATEGORY[m_encount_key_list.Length];
			for ( int i=0; i<m_encount_key_list.Length; i++ ) {
				enc_type[i] = GDSEncountConfig.GetEncountCategory(m_encount_key_list[i]);
			}
			return enc_type;
		}
		
		public CATEGORY GetEncountCategory( int _index ) {
			if ( m_encount_key_list.Length < 0 || m_encount_key_list.Length <= _index ) {
				return CATEGORY.NONE;
			}
			return GDSEncountConfig.GetEncountCategory(m_encount_key_list[_index]);
		}
		
		public EncountTable[] GetEncountData( GDSEncountConfig _serch_config ) {
			if ( _serch_config == null ) { return null; }
			// Resolves every key against the given config in the same order; each element is
			// whatever SearchEncountTable gives for that key.
			EncountTable[] enc_table = new EncountTable[m_encount_key_list.Length];
			for ( int i=0; i<enc_table.Length; i++ ) {
				enc_table[i] = _serch_config.SearchEncountTable(m_encount_key_list[i]);
			}
			return enc_table;
		}
		
		public uint[] GetLocationID() {
			uint[] enc_id = new uint[m_encount_key_list.Length];
			for ( int i=0; i<m_encount_key_list.Length; i++ ) {
				// Location IDs come from the upper half modulo 100000000.
				enc_id[i] = GetEncountLocationID(m_encount_key_list[i]);
			}
			return enc_id;
		}
		
		public uint GetLocationID( int _index ) {
			if ( m_encount_key_list.Length < 0 || m_encount_key_list.Length <= _index ) {
				return 0;
			}
			return GetEncountLocationID(m_encount_key_list[_index]);
		}
		
		public byte[] GetLocationLv() {
			byte[] enc_id = new byte[m_encount_key_list.Length];
			for ( int i=0; i<m_encount_key_list.Length; i++ ) {
				// Levels come from the lower half divided by 100, cast to byte.
				enc_id[i] = GetEncountLocationLv(m_encount_key_list[i]);
			}
			return enc_id;
		}
		
		public byte GetLocationLv( int _index ) {
			if ( m_encount_key_list.Length < 0 || m_encount_key_list.Length <= _index ) {
				return 0;
			}
			return GetEncountLocationLv(m_encount_key_list[_index]);
		}

		//--------------------------------

	}

	/// <summary>
	/// encount_list holds the entries drawn by LotEncount, is_boss_btl marks a table whose type is
	/// not ZAKO, DEN_ZAKO or a mimic, and encount_seed records the Random seed set before drawing.
	/// </summary>
	public class RsltLotEncount {
		public EncountData[] encount_list;
		public bool is_boss_btl = false;
		public int encount_seed = INVALID_RAND_SEED;
	};

	//----------------------------------------------------------

	public static readonly int INVALID_RAND_SEED = -1;
	/// <summary>
	/// Upper bound of enemies drawn from a non-boss, non-mimic table.
	/// </summary>
	public static readonly int ENEMY_MAX_NUM = 3;

	// スクリプトタグ.
	static private readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag(ENCOUNT_TABLE_LIST_BEG),
		new ScriptInterpreter.Tag(ENCOUNT_TABLE),
		new ScriptInterpreter.Tag(ENCOUNT_TABLE_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(ENCOUNT_TABLE_DATA),
		new ScriptInterpreter.Tag(INVERSE_ENCOUNT_TABLE_LIST_BEG),
		new ScriptInterpreter.Tag(INVERSE_ENCOUNT_TABLE),
		new ScriptInterpreter.Tag(INVERSE_ENCOUNT_TABLE_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(INVERSE_ENCOUNT_TABLE_DATA),
	};

	// エンカウント辞書.
	private Collection<EncountTable,ulong> m_EncountTableList = new Collection<EncountTable,ulong>();
	
	// 最後に読み込んだエンカウント設定.
	private EncountTable	m_TmpLastTable;
	/// <summary>
	/// m_TmpLastTable is the table most recently opened by ENCOUNT_TABLE and m_TmpDataCnt the next
	/// free slot in its data_list; data rows are attached there.
	/// </summary>
	private int				m_TmpDataCnt;

	// エンカウント逆引き辞書.
	private Collection<InverseEncountData,uint> m_InverseEncountDataList = new Collection<InverseEncountData,uint>();
	
	// 最後に読み込んだエンカウント逆引き設定.
	private InverseEncountData	m_TmpLastInvTable;
	/// <summary>
	/// The same cursor pair for the inverse index, set by INVERSE_ENCOUNT_TABLE and
	/// INVERSE_ENCOUNT_TABLE_DATA_LIST_BEG.
	/// </summary>
	private int					m_TmpInvCnt;

	//----------------------------------------------------------

    /// <summary>
    /// ドロップアイテム総合数.
    /// </summary>
    static public int DROP_ITEM_TOTAL_NUM { get { return (int)DROP_ITEM.TOTAL_NUM; } }

    /// <summary>
    /// ドロップアイテム宝箱数.
    /// </summary>
    static public int DROP_ITEM_TBOX_NUM { get { return (int)DROP_ITEM.TBOX_NUM; } }

    /// <summary>
    /// ドロップアイテムルートクリア数.
    /// </summary>
    static public int DROP_ROUTE_NUM { get { return (int)DROP_ITEM.ROUTE_NUM; } }

    /// <summary>
    /// ドロップアイテムランククリア数.
    /// </summary>
    static public int DROP_RANK_NUM { get { return (int)DROP_ITEM.RANK_NUM; } }

	//----------------------------------------------------------

	/// <summary>
	/// エンカウントIDから上半分のIDを取得.
	/// </summary>
	static public uint GetEncountHighID( ulong _enc_id )
	{
		// Upper half layout: category * 100000000 + location ID.
		return (uint)(_enc_id >> 32);
	}
	
	/// <summary>
	/// エンカウントIDから下半分のIDを取得.
	/// </summary>
	static public uint GetEncountLowID( ulong _enc_id )
	{
		// Lower half layout: location level * 100 + TYPE.
		return (uint)(_enc_id);
	}
	
	/// <summary>
	/// エンカウントカテゴリを取得.
	/// </summary>
	static public CATEGORY GetEncountCategory( ulong _enc_id )
	{
		// Example: an upper half of 100001234 / 100000000 = 1, which is DUNGEON.
		return (CATEGORY)(GetEncountHighID(_enc_id) / 100000000);
	}

	/// <summary>
	/// エンカウントタイプを取得.
	/// </summary>
	static public TYPE GetEncountType( ulong _enc_id )
	{
        // An upper half of 0 counts as a quest encounter whatever the lower half holds; otherwise
        // the type is the last two decimal digits, e.g. 303 % 100 = 3, BIG_BOSS.
        if ( GetEncountHighID(_enc_id) <= 0 ) {
            return TYPE.QUEST;
        }
        return (TYPE)(GetEncountLowID(_enc_id) % 100);
	}

	/// <summary>
	/// エンカウントロケーションIDを取得.
	/// </summary>
	static public uint GetEncountLocationID( ulong _enc_id )
	{
		// Example: 100001234 % 100000000 = 1234.
		return (GetEncountHighID(_enc_id) % 100000000);
	}
	
	/// <summary>
	/// エンカウントロケーションLvを取得.
	/// </summary>
	static public byte GetEncountLocationLv( ulong _enc_id )
	{
		// Example: 303 / 100 = 3.
		return (byte)(GetEncountLowID(_enc_id) / 100);
	}
	
	//----------------------------------------------------------
		
	/// <summary>
	/// エンカウントテーブルリストを取得.
	/// </summary>
	public EncountTable[] EncountTableList { get { return m_EncountTableList.Array; } }

	/// <summary>
	/// エンカウントテーブルを検索.
	/// </summary>
	public EncountTable SearchEncountTable( ulong _enc_id )
	{
		return m_EncountTableList.Search(_enc_id);
	}
	
	/// <summary>
	/// エンカウント逆引きテーブルを検索.
	/// </summary>
	public InverseEncountData SearchInverseEncountTable( uint _param_id )
	{
		// Keyed by the param ID given as the first argument of INVERSE_ENCOUNT_TABLE.
		return m_InverseEncountDataList.Search(_param_id);
	}

	/// <summary>
	/// エンカウントIDを作成.
	/// </summary>
	static public ulong MakeEncountID( uint _location_id, byte _location_lv, TYPE _enc_type )
	{
		// Location IDs from 1000 up count as dungeons, lower ones as fields. Example: location
		// 1234, level 3, BIG_BOSS gives high 1*100000000+1234 = 100001234 and low 3*100+3 = 303;
		// location 50 would give high 200000050.
		CATEGORY enc_ctg = (_location_id >= 1000) ? CATEGORY.DUNGEON : CATEGORY.FIELD;
		uint enc_id_high = (uint)enc_ctg * 100000000 + _location_id;
		// _location_lv is at most 255, so low stays at most 25599 and the type digits are kept
		// apart as long as TYPE stays below 100.
		uint enc_id_low = _location_lv * 100u + (uint)_enc_type;
		
		return EncountTable.MakeKey(enc_id_high, enc_id_low);
	}
	
	/// <summary>
	/// 採取物からエンカウントIDを作成.
	/// </summary>
	static public ulong MakeGatherEncountID( uint _location_id, byte _location_lv, PickingManager.PickingType _gather_type )
	{
		// Picking types other than the four listed stay UNKNOWN, giving a low half of level*100.
		TYPE gto = TYPE.UNKNOWN;
		switch( _gather_type ) {
		case PickingManager.PickingType.Mine:
			gto = TYPE.MINE;
			break;
		case PickingManager.PickingType.Dig:
			gto = TYPE.DIG;
			break;
		case PickingManager.PickingType.Cut:
			gto = TYPE.CUT;
			break;
		case PickingManager.PickingType.MagicShine:
			gto = TYPE.MAGIC_SHINE;
			break;
		default:
			break;
		}
		return MakeEncountID(_location_id, _location_lv, gto);
	}
	
	/// <summary>
	/// 宝箱情報からエンカウントIDを作成.
	/// </summary>
	static public ulong MakeTboxEncountID( uint _location_id, byte _location_lv, Prize.TBOX_TYPE _tbox_type )
	{
		TYPE gto = TYPE.UNKNOWN;
		switch( _tbox_type ) {
		case Prize.TBOX_TYPE.NORMAL:
			gto = TYPE.TBOX;
			break;
		case Prize.TBOX_TYPE.RED:
			gto = TYPE.RED_TBOX;
			break;
		case Prize.TBOX_TYPE.GOLD:
			gto = TYPE.GOLD_TBOX;
			break;
		case Prize.TBOX_TYPE.DARK:
			gto = TYPE.DARK_TBOX;
			break;
		case Prize.TBOX_TYPE.PINK:
			gto = TYPE.PINK_TBOX;
			break;
		default:
			break;
		}
		return MakeEncountID(_location_id, _location_lv, gto);
	}

	/// <summary>
	/// ミミックボックス情報からエンカウントIDを作成.
	/// </summary>
	static public ulong MakeMimicEncountID( uint _location_id, byte _location_lv, Prize.TBOX_TYPE _tbox_type )
	{
		// Takes the same TBOX_TYPE input as MakeTboxEncountID but maps it to the mimic battle
		// types 11 to 15 instead of the box types 31 to 35.
		TYPE gto = TYPE.UNKNOWN;
		switch( _tbox_type ) {
		case Prize.TBOX_TYPE.NORMAL:
			gto = TYPE.MIMIC;
			break;
		case Prize.TBOX_TYPE.RED:
			gto = TYPE.RED_MIMIC;
			break;
		case Prize.TBOX_TYPE.GOLD:
			gto = TYPE.GOLD_MIMIC;
			break;
		case Prize.TBOX_TYPE.DARK:
			gto = TYPE.DARK_MIMIC;
			break;
		case Prize.TBOX_TYPE.PINK:
			gto = TYPE.PINK_MIMIC;
			break;
		default:
			break;
		}

		return MakeEncountID(_location_id, _location_lv, gto);
	}

	/// <summary>
	/// ルートクリアからエンカウントIDを作成.
	/// </summary>
	static public ulong MakeRouteClearEncountID()
	{
		// 9999999 is at least 1000, so this is a DUNGEON ID with high half 109999999 and low half
		// 0*100+51 = 51.
		return MakeEncountID(9999999, 0, TYPE.ROUTE_CLEAR);
	}
	

	/// <summary>
	/// ルート名からルートクリアからエンカウントIDを作成.
	/// </summary>
	static public ulong MakeRouteClearEncountID(uint _location_id, byte _location_lv)
	{
		return MakeEncountID(_location_id, _location_lv, TYPE.ROUTE_CLEAR);
	}
	
	/// <summary>
	/// ランククリアからエンカウントIDを作成.
	/// </summary>
	static public ulong MakeRankClearEncountID(uint _location_id, byte _location_lv)
	{
        return MakeEncountID(_location_id, _location_lv, TYPE.RANK_CLEAR);
	}

	//----------------------------------------------------------

	/// <summary>
	/// エンカウント設定を実行.
	/// </summary>
	public RsltLotEncount LotEncount( ulong _enc_id, bool _force_limited_battle = false )
	{
		// エンカウントデータ取得.
		EncountTable enc = SearchEncountTable(_enc_id);
		// Returns null when no table has this ID, before the seed is touched.
		if ( enc == null ) { return null; }

		RsltLotEncount rslt = new RsltLotEncount();

		// ランダム初期化.
		GDDPlayerData pdata = PlayDataManager.PlayerData;
		// A seed stored on the player data is used once and cleared; otherwise a fresh seed is
		// drawn from the current Random state. Either way encount_seed captures the seed applied
		// before any draw below.
		if ( pdata.BattleEncountSeed != INVALID_RAND_SEED ) {
			Random.seed = pdata.BattleEncountSeed;
			pdata.BattleEncountSeed = INVALID_RAND_SEED;
		}
		else {
			Random.seed = Random.Range(0, int.MaxValue);
		}
		rslt.encount_seed = Random.seed;
		pdata.BattleEncountSeed = INVALID_RAND_SEED;

		// Mimics count as non-boss here even though their types are not ZAKO.
		rslt.is_boss_btl = (enc.enc_type != TYPE.ZAKO && enc.enc_type != TYPE.DEN_ZAKO && !enc.IsMimic);

		// 一度に抽選するエンカウント数.
		int max_num = 1;

		// ボスじゃないなら複数抽選.
		if ( !rslt.is_boss_btl && !enc.IsMimic ) {
			int range = ENEMY_MAX_NUM;
			// Random.Range with ints excludes the upper bound, so 0..2 plus 1 gives 1 to 3
			// enemies.
			max_num = Random.Range(0, range) + 1;
		}
		
		rslt.encount_list = new EncountData[max_num];
		
		// 抽選範囲.
		int lot_idx_beg = 0;
		// By default every entry of data_list is a candidate.
		int lot_idx_end = enc.data_list.Length;
		
		// BIG_BOSS専用.
		if ( enc.enc_type == GDSEncountConfig.TYPE.BIG_BOSS && enc.location_id > 0 && enc.data_list.Length > 1 && !_force_limited_battle ) {
			// ダンジョンの場合.
			// リストに高Lvレート用のデータが入っていたら.
			// クリア済みなら高Lvデータの方を、未クリアなら通常データの方を抽選リストに使用する.
			DungeonState dungeon_state = PlayDataManager.DungeonStatus.GetDungeonState(enc.location_id); 
			// For BIG_BOSS tables with a location and more than one entry, slot 0 is the normal
			// entry and slots from 1 on are high-level ones; with no dungeon state or rank record
			// the full range stays in play, and a forced limited battle skips this narrowing
			// entirely.
			if ( dungeon_state != null ) {
				DungeonState.Rank rank_state = dungeon_state.SearchRank( enc.location_lv );
				if ( rank_state != null ) {
					// Rank1Clear -> HighLvRate
					if ( rank_state.IsClearedOnce ) {
						// Rank cleared once: draw only from slots 1 onward.
						lot_idx_beg = 1;
					}
					// Rank1UnClear -> NormalRate
					else {
						// Not yet cleared: draw only from slot 0.
						lot_idx_end = 1;
					}
				}
			}
		}

		// 抽選.
		DataLot<EncountData> lot = new DataLot<EncountData>();
		for ( int i=lot_idx_beg; i<lot_idx_end; i++ ) {
			EncountData data = enc.data_list[i];
			// Slots allocated but never filled are skipped.
			if ( data == null ) { continue; }
            // 高Lvレート専用データ指定
            if (_force_limited_battle && data.IsHighLvBoss) {
                // The first high-level entry found ends the draw at once; only slot 0 is filled,
                // so for a non-boss table with max_num above 1 the other slots stay null.
                rslt.encount_list[0] = data;
                return rslt;
            }
			// enc_rate is the weight handed to DataLot.
			lot.Add( data, data.enc_rate );
		}
		for ( int i=0; i<max_num; i++ ) {
			// Each slot is filled by a separate call to lot.Lot() on the same pool.
			rslt.encount_list[i] = lot.Lot();
		}

		return rslt;
	}
	
	/// <summary>
	/// パラメータIDからデータを検索する.
	/// </summary>
	public EncountData SearchEncountDataFromEnemy( ulong _enc_id, uint _param_id, byte _lv )
	{
		EncountTable enc = SearchEncountTable(_enc_id);
		if ( enc == null ) { return null; }
		
		foreach (EncountData data in enc.data_list) {
			// Returns the first entry whose param ID and level both match, or null after the loop.
			if ( data.param_id == _param_id && data.param_lv == _lv ) { return data; }
		}
		
		return null;
	}

	/// <summary>
	/// 宝箱アイテムドロップ抽選.
	/// </summary>
	public ItemData LotItem( ulong _enc_id )
    {
        // Draws one item; a missing table or a null draw result becomes ItemData(0, 0), whose
        // IsNull is true.
        ItemData[] ret = _LotItem(_enc_id, 1);
        if ( ret == null ) { return new ItemData(0, 0);  }
        return ret[0];
	}
    public ItemData[] LotItems( ulong _enc_id, int _lot_num )
    {
        // Draws _lot_num items, giving null rather than an empty item when nothing can be drawn.
        return _LotItem( _enc_id, _lot_num );
    }
    private ItemData[] _LotItem( ulong _enc_id, int _lot_num = 1 )
    {
		EncountTable enc = SearchEncountTable(_enc_id);
		if ( enc == null ) { return null;  }
		
		// Only the first entry's drop list is used, which for treasure box rows holds the five
		// slots with rates read in ENCOUNT_TABLE_DATA.
		ItemData[] drop_list = enc.data_list[0].drop_item_list;
		DataLot<ItemData> lot = new DataLot<ItemData>();
		foreach ( ItemData id in drop_list ) {
			if ( id.IsNull ) { continue; }
            // Each slot's drop_rate is its weight in the draw.
            lot.Add( id, id.drop_rate );
		}
        var ret = lot.Lots(_lot_num);
        if ( ret == null ) { return null; }
        // ドロップレート高い順で並べる.
        System.Array.Sort(ret, (ItemData d1, ItemData d2) => { return d1.CompareTo(d2); });
        // スタックする参照を考えてここで変数を切り直す.
        var ret2 = new ItemData[ret.Length];
        for (int i = 0; i < ret.Length; i++) {
            ret2[i] = ret[i];
        }
        return ret2;
    }

    /// <summary>
    /// 所持アイテム考慮付きのアイテムドロップ
    /// </summary>
    static public ItemData LotDropItem(uint[] _item_list, uint[] _item_num_list, DROP_ITEM _type, int _index = -1)
    {
        // アイテム取得パターンを決める.
        var item_data = new ItemData(0, 0, 1);

        // Null or empty input returns an empty item with rate 1.
        if (_item_list == null || _item_list.Length <= 0) { return item_data; }
        
        //アイテムデータ化.
        ItemData[] item_list = new ItemData[_item_list.Length];      
        for ( int i=0; i<item_list.Length; i++ ) {
            // Without a count list every item counts as 1; otherwise counts are read by the same
            // index, so _item_num_list must be at least as long as _item_list.
            var item_num = (_item_num_list != null) ? _item_num_list[i] : 1;
            item_list[i] = new ItemData(_item_list[i], item_num, 1);
        }      

        return LotDropItem(item_list, _type, _index);
    }
    /// <summary>
    /// Picks one item from the slot range named by _type in a 16-slot enemy drop list; an unhandled
    /// _type or a range with only empty slots yields ItemData(0, 0, 1).
    /// </summary>
    static public ItemData LotDropItem( ItemData[] _item_list, DROP_ITEM _type, int _index = -1 )
    {
        // アイテム取得パターンを決める.
        var item_data = new ItemData(0, 0, 1);

        if ( _item_list == null ) { return item_data; }

        int beg = (int)DROP_ITEM.NORMAL_BEG;
        // end starts below beg, so any _type the switch does not handle is rejected by the beg >
        // end test.
        int end = beg - 1;
        bool over_to_sub = false;

        switch ( _type ) {
        case DROP_ITEM.TYPE_NORMAL:
            if ( _item_list.Length < (int)DROP_ITEM.NORMAL_END ) { return item_data; }
            beg = (int)DROP_ITEM.NORMAL_BEG;
            end = (int)DROP_ITEM.NORMAL_END;
            break;
        case DROP_ITEM.TYPE_RARE:
            if ( _item_list.Length < (int)DROP_ITEM.RARE_NUM ) { return item_data; }
            beg = (int)DROP_ITEM.RARE_BEG;
            end = (int)DROP_ITEM.RARE_END;
            // Only rare and super rare draws may be swapped for a substitute, and only when the
            // list has at least 12 slots, enough to reach RARE_SUB_BEG and RARE_SUB_END (11 and
            // 12).
            over_to_sub = (_item_list.Length >= ((int)DROP_ITEM.TOTAL_NUM - 4));
            break;
        case DROP_ITEM.TYPE_SUPER_RARE:
            if ( _item_list.Length < (int)DROP_ITEM.SUPER_RARE_END ) { return item_data; }
            beg = (int)DROP_ITEM.SUPER_RARE_BEG;
            end = (int)DROP_ITEM.SUPER_RARE_END;
            over_to_sub = (_item_list.Length >= ((int)DROP_ITEM.TOTAL_NUM - 4));
            break;
        case DROP_ITEM.TYPE_FEVER:
            if ( _item_list.Length < (int)DROP_ITEM.FEVER_END ) { return item_data; }
            beg = (int)DROP_ITEM.FEVER_BEG;
            end = (int)DROP_ITEM.FEVER_END;
            break;
        default:
            break;
        }

        if ( beg > end ) { return item_data; }
        
        var list = new System.Collections.Generic.List<ItemData>();
        // Bounds are inclusive: normal reads slot 0, rare slots 1-2, super rare 3-10, fever 13-15.
        for ( int i=beg; i<=end; i++ ) {
            if ( _item_list[i].IsNull ) { continue; }
            list.Add(_item_list[i]);
        }        
        
        if ( list.Count <= 0 )
        {
            return item_data;
        }

        int lot_index = 0;
        // This random draw happens even when _index is given, so the Random sequence advances by
        // one call either way.
        lot_index = Random.Range(0, list.Count);
        if(_index >= 0)
        {
            // A caller-supplied index selects within the filtered non-empty list, not the raw slot
            // numbers; out of range falls back to a random pick.
            lot_index = _index;
            Debug.Log("Result Item Lot Index:" + lot_index);
            if(lot_index >= list.Count )
            {
                Debug.LogError("Result Item Lot Out Of Range!!!" + lot_index + ":" + list.Count);
                lot_index = Random.Range(0,list.Count);
            }
        }
        item_data = list[lot_index];
          
        //スタック数が所持スタックサイズを超える場合は予備アイテムを返す
        if(over_to_sub) 
        {
            GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(item_data.item_id);
            // An item with no config entry gets a stack max of 0, so any positive total exceeds it
            // and the substitute is taken.
            uint item_stackmax = item != null ? item.stack_max : 0;
            int item_change = (int)PlayDataManager.InventoryStatus.GetItemNum(item_data.item_id) + (int)item_data.item_num;
            if (item_change > (int)item_stackmax) {
                // Example: holding 98 of an item with stack_max 99 and drawing 2 gives 100 > 99,
                // so lot_index 0 swaps to slot 11 and lot_index 1 to slot 12.
                int id = lot_index % 2;
                item_data = _item_list[(int)DROP_ITEM.RARE_SUB_BEG + id];               
            }
        }

        return item_data;
    }

	//----------------------------------------------------------

	/// <summary>
	/// アセットバンドルを元にしての構築.
	/// </summary>
	public override void Build( byte[] _asset_bytes )
	{
		// Clearing first makes a rebuild start empty; the parse calls the static tag handlers with
		// this instance as _param, and ClearBuildTemp afterwards drops the cursor to the last
		// table.
		Clear();
		// 各種タグ登録.
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag);
		ClearBuildTemp();
	}
	
	/// <summary>
	/// クリア.
	/// </summary>
	public override void Clear()
	{
		// Empties the encounter table collection and resets the forward build cursor.
		m_EncountTableList.Clear();
		ClearBuildTemp();
	}

	//----------------------------------------------------------

	// 構築作業中に使うもの全般をクリア.
	private void ClearBuildTemp() {
		m_TmpLastTable = null;
		m_TmpDataCnt = 0;
	}
	
	static private ScriptInterpreter.Result ENCOUNT_TABLE_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.INVALID_ARGUMENT;
		}
		// Only a positive count presizes the collection; 0 or less leaves it as it is.
		int num = _args[0].IntValue;
		if ( num > 0 ) {
			GDSEncountConfig gccfg = (GDSEncountConfig)_param;
			gccfg.m_EncountTableList.Setup(num);
		}
		return ScriptInterpreter.Result.OK;
	}
	
	static private ScriptInterpreter.Result ENCOUNT_TABLE( object _param, ScriptArg[] _args )
	{
        if ( _args.Length < 2 ) {
            return ScriptInterpreter.Result.INVALID_ARGUMENT;
        }
        EncountTable et = new EncountTable();
        // The two integer arguments become the upper and lower halves, each cast from int to uint;
        // the new table then becomes the target of the following data rows.
        uint eh = (uint)_args[0].IntValue;
        uint el = (uint)_args[1].IntValue;
        et.enc_id = EncountTable.MakeKey(eh, el);
        GDSEncountConfig gccfg = (GDSEncountConfig)_param;
        gccfg.m_EncountTableList.Add(et.key, et);
        gccfg.m_TmpLastTable = et;
        return ScriptInterpreter.Result.OK;
	}
	
	static private ScriptInterpreter.Result ENCOUNT_TABLE_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
        if ( _args.Length < 1 ) {
            return ScriptInterpreter.Result.INVALID_ARGUMENT;
        }
        int num = _args[0].IntValue;
        if ( num > 0 ) {
            GDSEncountConfig gccfg = (GDSEncountConfig)_param;
            if ( gccfg.m_TmpLastTable != null ) {
                // Allocates the current table's data_list and resets m_TmpDataCnt; with no current
                // table the header has no effect.
                gccfg.m_TmpLastTable.SetupEncountData( num, ref gccfg.m_TmpDataCnt );
            }
        }
        return ScriptInterpreter.Result.OK;
	}
	
	static private ScriptInterpreter.Result ENCOUNT_TABLE_DATA( object _param, ScriptArg[] _args )
	{
        // Every row needs at least 40 arguments, 3 leading values, 16 item ID/count pairs and 5
        // rate columns, even when its type reads fewer of them.
        if ( _args.Length < 3 + DROP_ITEM_TOTAL_NUM * 2 + DROP_ITEM_TBOX_NUM ) {
            return ScriptInterpreter.Result.INVALID_ARGUMENT;
        }

        GDSEncountConfig gccfg = (GDSEncountConfig)_param;

        // エンカウントデータをセットする.
        if ( gccfg.m_TmpLastTable != null ) {
            int ai = 0;
            EncountData ed = new EncountData();
            ed.param_id = (uint)_args[ai++].IntValue;
            ed.param_lv = (byte)_args[ai++].IntValue;
            ed.enc_rate = _args[ai++].FloatValue;
            // Route clear tables read 9 pairs and rank clear tables 11; the remaining columns are
            // left unread.
            if ( gccfg.m_TmpLastTable.enc_type == TYPE.ROUTE_CLEAR ) {
                ed.drop_item_list = new ItemData[(int)DROP_ITEM.ROUTE_NUM];
                for ( int i=0; i<(int)DROP_ITEM.ROUTE_NUM; i++ ) {
                    uint ii = (uint)_args[ai++].IntValue;
                    uint inum = (uint)_args[ai++].IntValue;
                    ed.drop_item_list[i] = new ItemData(ii, inum, 1.0f);
                }
            }
            else if ( gccfg.m_TmpLastTable.enc_type == TYPE.RANK_CLEAR ) {
                ed.drop_item_list = new ItemData[(int)DROP_ITEM.RANK_NUM];
                for ( int i=0; i<(int)DROP_ITEM.RANK_NUM; i++ ) {
                    uint ii    = (uint)_args[ai++].IntValue;
                    uint inum  = (uint)_args[ai++].IntValue;
                    ed.drop_item_list[i] = new ItemData(ii, inum, 1.0f);
                }
            }
            // 敵戦.
            else if ( ed.param_id > 0 ) {
                ed.drop_item_list = new ItemData[(int)DROP_ITEM.TOTAL_NUM];
                for ( int i=0; i<(int)DROP_ITEM.TOTAL_NUM; i++ ) {
                    uint ii    = (uint)_args[ai++].IntValue;
                    uint inum  = (uint)_args[ai++].IntValue;
                    ed.drop_item_list[i] = new ItemData(ii, inum, 1.0f);
                }
                ai += ((int)DROP_ITEM.TBOX_NUM); // ドロ率は宝箱用に空読み.
                if ( _args.Length >= ai+2 ) {
                    ed.attr_bit = (EncountData.ATTR_BIT)_args[ai++].IntValue;
                    ed.bgm_no = (uint)_args[ai++].IntValue;
                }
            }
            // 宝箱の場合.
            else {
                // Treasure box rows: 5 pairs fill arguments 3 to 12, then skipping (16-5)*2 = 22
                // lands ai at 35, so the 5 rates come from 35 to 39, the same columns enemy rows
                // skip.
                ed.drop_item_list = new ItemData[(int)DROP_ITEM.TBOX_NUM];
                for ( int i=0; i<(int)DROP_ITEM.TBOX_NUM; i++ ) {
                    uint ii    = (uint)_args[ai++].IntValue;
                    uint inum  = (uint)_args[ai++].IntValue;
                    ed.drop_item_list[i] = new ItemData(ii, inum, 1.0f);
                }
                // 敵戦アイテムの部分は空読み.
                ai += (((int)DROP_ITEM.TOTAL_NUM - (int)DROP_ITEM.TBOX_NUM) * 2);
                for ( int i=0; i<(int)DROP_ITEM.TBOX_NUM; i++ ) {
                    // Assigning through the array element updates the stored struct in place; a
                    // copy held in a local would not.
                    ed.drop_item_list[i].drop_rate = _args[ai++].FloatValue;
                }
            }
            
            // Rows beyond the count given by the data list header are dropped by AddEncountData's
            // bound check.
            gccfg.m_TmpLastTable.AddEncountData( ed, ref gccfg.m_TmpDataCnt );
        }
        
        return ScriptInterpreter.Result.OK;
	}

	static private ScriptInterpreter.Result INVERSE_ENCOUNT_TABLE_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.INVALID_ARGUMENT;
		}
		int num = _args[0].IntValue;
		if ( num > 0 ) {
			GDSEncountConfig gccfg = (GDSEncountConfig)_param;
			// Only a positive count presizes the inverse collection.
			gccfg.m_InverseEncountDataList.Setup(num);
		}
		return ScriptInterpreter.Result.OK;
	}
	
	static private ScriptInterpreter.Result INVERSE_ENCOUNT_TABLE( object _param, ScriptArg[] _args )
	{
		if ( _args.Length < 1 ) {
			return ScriptInterpreter.Result.INVALID_ARGUMENT;
		}
		InverseEncountData iet = new InverseEncountData();
		uint ei = (uint)_args[0].IntValue;
		GDSEncountConfig gccfg = (GDSEncountConfig)_param;
		// The new entry is keyed by the first argument and becomes the target of the following
		// data rows.
		gccfg.m_InverseEncountDataList.Add(ei, iet);
		gccfg.m_TmpLastInvTable = iet;
		return ScriptInterpreter.Result.OK;
	}

	static private ScriptInterpreter.Result INVERSE_ENCOUNT_TABLE_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if ( _args.Length < 1 ) {
			return ScriptInterpreter.Result.INVALID_ARGUMENT;
		}
		int num = _args[0].IntValue;
		if ( num > 0 ) {
			GDSEncountConfig gccfg = (GDSEncountConfig)_param;
			if ( gccfg.m_TmpLastInvTable != null ) {
				// Allocates the key array for the current inverse entry and resets the write
				// position to 0.
				gccfg.m_TmpLastInvTable.EncountKeyList = new ulong[num];
				gccfg.m_TmpInvCnt = 0;
			}
		}
		return ScriptInterpreter.Result.OK;
	}
	
	static private ScriptInterpreter.Result INVERSE_ENCOUNT_TABLE_DATA( object _param, ScriptArg[] _args )
	{
		if ( _args.Length < 2 ) {
			return ScriptInterpreter.Result.INVALID_ARGUMENT;
		}
		uint eh = (uint)_args[0].IntValue;
		uint el = (uint)_args[1].IntValue;
		GDSEncountConfig gccfg = (GDSEncountConfig)_param;
		if ( gccfg.m_TmpLastInvTable != null ) {
			// Each row writes its packed key at the current position and advances it, so the rows
			// must not outnumber the count given to the list header.
			gccfg.m_TmpLastInvTable.EncountKeyList[gccfg.m_TmpInvCnt] = EncountTable.MakeKey(eh, el);
			gccfg.m_TmpInvCnt++;
		}
		return ScriptInterpreter.Result.OK;
	}
}
