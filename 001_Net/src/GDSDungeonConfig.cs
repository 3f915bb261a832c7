/*
 * Loads one dungeon's configuration from a tag script: normal and boss map model names, floor
 * atlas name, currency item id and an array of ranks. Build clears all state, then
 * ScriptInterpreter.Parse calls the handlers in s_tag, passing this instance as _param.
 * DUNGEON_INFO fills the scalar fields, RANK_INFO_LIST_BEG allocates the rank array, and each
 * RANK_INFO appends one Rank through the shared m_TmpRankCnt cursor. RANK_INFO entries only land
 * if RANK_INFO_LIST_BEG came first, because AddRank refuses them while the array is null or full.
 * Lookups such as SearchRank and GetMapModelId then read the array, and the lot tags go to
 * _DUMMY_FUNC.
 */
using System;

// ダンジョン設定ファイル制御クラス
public class GDSDungeonConfig : GDSBase
{
	//------------------------------------------------
	// 構造体(public / struct)
	//------------------------------------------------

	/// <summary>
	/// 階級情報
	/// </summary>
	public class Rank
	{
		/// <summary>
		/// Values live in Crypt wrappers and are reached only through the properties below, which
		/// read and write their Value.
		/// </summary>
		private Crypt.cbyte		c_id = new Crypt.cbyte(0);
		private Crypt.cbyte		c_lv_min = new Crypt.cbyte(0);
		private Crypt.cbyte		c_lock_type = new Crypt.cbyte(0);
		public string			rank_boss_map_model;
		public byte[]			open_cond;
		/// <summary>
		/// Six stamina costs, one per card status from 1 to 6; GetUseStamina reads slot card status
		/// minus one, and a 0 in a slot means use the default cost.
		/// </summary>
		private Crypt.cArray<Crypt.cushort, System.UInt16>	c_use_stamina = new Crypt.cArray<Crypt.cushort, System.UInt16>(6);
		/// <summary>
		/// Stored as a short and cast to and from GameDataCommon.DAY_OF_WEEK by the day_of_week
		/// property.
		/// </summary>
		private Crypt.cshort	c_day_of_week = new Crypt.cshort(0);

		public byte	id {
			get {
				return c_id.Value;
			}
			set {
				c_id.Value = value;
			}
		}

		public byte	lv_min {
			get {
				return c_lv_min.Value;
			}
			set {
				c_lv_min.Value = value;
			}
		}

		public byte lock_type {
			get {
				return c_lock_type.Value;
			}
			set {
				c_lock_type.Value = value;
			}
		}

		public Crypt.cArray<Crypt.cushort, UInt16> use_stamina
		{
			get {
				return c_use_stamina;
			}
			// The setter swaps in a whole array, so the length can differ from six; GetUseStamina
			// bounds its index by Length, not by six.
			set {
				c_use_stamina = value;
			}
		}

		public GameDataCommon.DAY_OF_WEEK day_of_week {
			get {
				return (GameDataCommon.DAY_OF_WEEK)c_day_of_week.Value;
			}
			set {
				c_day_of_week.Value = (short)value;
			}
		}

		// 指定ランクから【Lv】に変換します
		public static byte GetLv(byte _rank_id)
		{
			// The last two decimal digits of the id are the level, e.g. rank 105 gives level 5.
			return (byte)(_rank_id % 100);
		}

		// 指定ランクから【イベント】true|falseに変換します
		public static bool IsEvent(byte _rank_id)
		{
			// The hundreds digit marks an event rank: 105 / 100 = 1 gives true, 99 / 100 = 0 gives
			// false.
			return (byte)(_rank_id / 100) > 0 ? true : false;
		}

		// Lv
		public byte lv { get { return GetLv(id); }}
		// イベント
		public bool is_event { get { return IsEvent(id); }}

		// ユニークなランクの識別名IDを取得します
		public static string GetRankSpecialNameId(uint _map_id, byte _rank_id)
		{
			// Pads map id to 8 digits and rank id to 3, e.g. map 12 and rank 5 give
			// "map_d00000012_005".
			return "map_d" + _map_id.ToString("d8") + "_" + _rank_id.ToString("d3");
		}

		// ロック種別
		public GDSDungeonCommon.RANK_LOCK_TYPE LockType
		{ get { return (GDSDungeonCommon.RANK_LOCK_TYPE)this.lock_type; }}

		// 解放に必要なアイテムIDを取得します
		public uint LockItemID
		{ get {
			return GDSDungeonCommon.GetLockItemID(this.LockType);
		} }

		// 開放条件を取得します
		public bool GetOpenCond()
		{
			// 曜日で判定
			if ( day_of_week != GameDataCommon.DAY_OF_WEEK.NULL )
			{
				// A rank with a day set opens only on that day, compared with the weekday that
				// Common.Utility derives from login time.
				System.DayOfWeek	day_of_week1 = GameDataCommon.GetSystemDayOfWeek(day_of_week);
				System.DayOfWeek	day_of_week2 = Common.Utility.GetDayOfWeekWithLoginTime(4);
				if ( day_of_week1 != day_of_week2 ) { return false; }
			}
			// 特別な条件で判定
			if ( GameDataCommon.Expression.Calc(this.open_cond) && !GameDataCommon.Expression.GetResult(0) ) { return false; }

			// 正常な状態
			return true;
		}

		// 使用スタミナ値を取得する
		public ushort GetUseStamina(int _card_status)
		{
			// Valid card status runs from 1 to use_stamina.Length; zero, negatives and larger
			// values all fall back to the default dungeon stamina cost.
			if ( _card_status <= 0 || _card_status > use_stamina.Length )
			{
				return (ushort)GameDataCommon.OutSideParam.delta_stamina_point_dungeon_route_in;
			}

			// Card status is 1-based, e.g. status 3 reads slot 2.
			ushort	stamina = use_stamina[_card_status - 1];
			if ( stamina == 0 ) { return (ushort)(GameDataCommon.OutSideParam.delta_stamina_point_dungeon_route_in); }

			return stamina;
		}

	}

	//------------------------------------------------
	// メンバー変数(private ... m_ を先頭に付ける)
	//------------------------------------------------
	private string					m_NormalModelName = string.Empty;
	private string					m_NormalBossModelName = string.Empty;
	private string					m_FloorAtlasName = string.Empty;
	private Rank[]					m_RankList;
	private Crypt.cuint				m_CurrencyItemId = new Crypt.cuint(0);

	/// <summary>
	/// Write cursor for the rank array, passed by ref to SetupRank and AddRank while parsing and
	/// reset by ClearBuildTemp.
	/// </summary>
	private int						m_TmpRankCnt;

	//==========================================
	// アクセスUtil
	//==========================================
	// 床絵ファイル名
	public string FloorAtlasName { get { return m_FloorAtlasName; }}
	public Rank[] RankList { get { return m_RankList; }}
	/// <summary>
	/// Returns 0 rather than throwing when no rank list has been set up.
	/// </summary>
	public int RankNum { get { return (m_RankList != null) ? m_RankList.Length : 0; }}
	public uint CurrencyItemId { get { return m_CurrencyItemId.Value; }}

	//==========================================
	// Static / class(sealed)
	//==========================================
	// リソースパスの取得
	public static string GetMapResPath(string _model_id, string _suffix = "")
	{
		// データ紐付きのパスがあるかどうか
        string dataBasePath = GameDataCommon.MapData.SearchDataPath(_model_id);

        // An empty result means no data path is registered for this model id.
        if (String.IsNullOrEmpty(dataBasePath))
        {
            return string.Empty;
        }

        // Swaps the last character of the model id for '0', e.g. "abc3" becomes "abc0"; _model_id
        // must not be empty here.
        string modelName		= _model_id.Substring(0, _model_id.Length-1) + "0";
        // Keeps only the directory part of the data path, e.g. "a/b/c" becomes "a/b"; the path
        // must contain a '/'.
        string dataPath = dataBasePath.Substring(0, dataBasePath.LastIndexOf('/'));

        return dataPath + "/" + modelName + _suffix;
	}

	// フロア絵のアセットパスの取得
	public string GetFloorAtlasPath(string _surfix = "")
	{
		// For example, atlas "floor01" with suffix "_s" gives "Menu/Dungeon/floor01_s.prefab".
		return "Menu/Dungeon/" + FloorAtlasName + _surfix + ".prefab";
	}

	//==========================================
	// Method (ステータス系)
	//==========================================
	// データ初期化指示
	public bool	SetupRank(int _num, ref int _cnt)
	{
		// Replaces any previous list and resets the caller's cursor, so the next AddRank writes
		// slot 0.
		m_RankList = new Rank[_num];
		_cnt = 0;
		return true;
	}
	// データ追加
	public bool AddRank(Rank _info, ref int _cnt)
	{
		// Once the declared count is reached, further entries are refused with false.
		if ( m_RankList == null || _cnt >= m_RankList.Length ) { return false; }
		m_RankList[_cnt++] = _info;
		return true;
	}

	// データ取得
	public Rank	GetRank(int _idx)	
	{ if ( m_RankList == null || _idx >= m_RankList.Length ) { return null; }
		// Slots that no RANK_INFO filled are still null here.
		return m_RankList[_idx];
	}

	// データ検索
	public Rank	SearchRank(byte _rank)
	{ if ( m_RankList == null ) { return null; }
		// Linear scan in file order, so when ids repeat the first rank wins.
		foreach ( Rank rank in m_RankList )
		{
			if ( rank.id == _rank )
			{
				return rank;
			}
		}
		return null;
	}

    // マップモデルIDを取得
	public string GetMapModelId(byte _rank, GDSDungeonCommon.ROUTE_TYPE _route_type,
								GDSDungeonCommon.FLOOR_TYPE _floor_type)
	{
        Rank	rank = SearchRank(_rank);
        if (rank == null)
        {
            // An unknown rank uses the normal map model for every floor type.
            return m_NormalModelName;
        }

        // ボスフロアはランクに関わるマップがあればランク物で、なければノーマルのボスフロア
        if (_floor_type == GDSDungeonCommon.FLOOR_TYPE.BOSS)
        {
            // Only a boss route on a boss floor uses the rank's own boss model, and only when one
            // is set; every other boss floor uses the shared boss model.
            if ( _route_type==GDSDungeonCommon.ROUTE_TYPE.BOSS && !String.IsNullOrEmpty(rank.rank_boss_map_model))
            {
                return rank.rank_boss_map_model;
            }

            return m_NormalBossModelName;
        }

		return m_NormalModelName;
	}

	//==========================================
	// Method (オーバーライド)
	//==========================================
	/// <summary>
	/// GDSBaseの仮想関数用
	/// _asset_bytes …… テキストバイナリ（※ GDSBase クラスの Text プロパティで取得可能）
	/// </summary>
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first stops a rebuild from keeping data from the previous script.
		Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
		// Resets the rank cursor once parsing ends.
		ClearBuildTemp();
	}

	/// <summary>
	/// Build メソッドで取得したデータのクリアを行います
	/// </summary>
	public override void Clear()
	{
		m_NormalModelName = string.Empty;
		m_NormalBossModelName = string.Empty;
		m_FloorAtlasName = string.Empty;
		m_RankList = null;
		m_CurrencyItemId.Value = 0;
		ClearBuildTemp();
	}

	//==========================================
	// Method (内部Util系)
	//==========================================
	private void ClearBuildTemp() 
	{
		m_TmpRankCnt		= 0;
	}

	//==========================================
	// Method (Scriptタグ処理系)
	//==========================================
	public bool IsBuilt()
	{
		// True once a DUNGEON_INFO tag has given a non-empty normal model name.
		return !string.IsNullOrEmpty(m_NormalModelName);
	}

	//==========================================
	// Static functions (Scriptタグ処理系)
	//==========================================
	private static ScriptInterpreter.Result	DUNGEON_INFO(object _param, ScriptArg[] _args)
	{
		// Four arguments are required, so the bounds checks below always pass: normal model, boss
		// model, floor atlas, currency item id.
		if ( _args.Length < 4 ) { return ScriptInterpreter.Result.Failure; }
		GDSDungeonConfig	dungeon = (GDSDungeonConfig)_param;

		int i = 0;
		if ( i < _args.Length ) { dungeon.m_NormalModelName = _args[i++].StringValue; }
		if ( i < _args.Length ) { dungeon.m_NormalBossModelName = _args[i++].StringValue; }
		if ( i < _args.Length ) { dungeon.m_FloorAtlasName = _args[i++].StringValue; }
		if ( i < _args.Length ) { dungeon.m_CurrencyItemId.Value = _args[i++].UIntValue; }

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result	RANK_INFO_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if ( _args.Length < 1 ) { return ScriptInterpreter.Result.Failure; }

		int entry_cnt = _args[0].IntValue;
		// A count of zero or less leaves the array null, so any later RANK_INFO entries are
		// dropped by AddRank.
		if ( entry_cnt > 0 )
		{
			GDSDungeonConfig dungeon = (GDSDungeonConfig)_param;
	
			dungeon.SetupRank(entry_cnt, ref dungeon.m_TmpRankCnt);
		}

		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------

	// ランク情報
	private static ScriptInterpreter.Result	RANK_INFO(object _param, ScriptArg[] _args)
	{
		// The first four arguments are required: id, minimum level, lock type and boss model. Open
		// condition, weekday and up to six stamina costs may follow, and any that are missing keep
		// their defaults.
		if ( _args.Length < 4 ) { return ScriptInterpreter.Result.Failure; }

		int i = 0;
		Rank rank = new Rank();
		// Unchecked byte casts keep the low 8 bits, e.g. 300 becomes 44.
		if ( i < _args.Length ) { rank.id = (byte)_args[i++].IntValue; }
		if ( i < _args.Length ) { rank.lv_min = (byte)_args[i++].IntValue; }
		if ( i < _args.Length ) { rank.lock_type = (byte)_args[i++].IntValue; }
		if ( i < _args.Length ) { rank.rank_boss_map_model = _args[i++].StringValue; }
		if ( i < _args.Length ) { rank.open_cond = GDSExpression.Decode(_args[i++].StringValue); }
		if ( i < _args.Length ) { rank.day_of_week = (GameDataCommon.DAY_OF_WEEK)_args[i++].IntValue; }
		for( int j=0; j<rank.use_stamina.Length; ++j)
		{
			if ( i < _args.Length ) { rank.use_stamina[j] = (ushort)_args[i++].UIntValue; }
		}

		GDSDungeonConfig dungeon = (GDSDungeonConfig)_param;
		// AddRank's result is not checked, so an entry past the declared count is dropped while
		// the tag still returns Success.
		dungeon.AddRank(rank, ref dungeon.m_TmpRankCnt);

		return ScriptInterpreter.Result.Success;
	}

	//==========================================
	// Static table (Scriptタグ処理系)
	//==========================================
	private static readonly ScriptInterpreter.Tag[]	s_tag = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag(DUNGEON_INFO),
		new ScriptInterpreter.Tag(RANK_INFO_LIST_BEG),
		new ScriptInterpreter.Tag(RANK_INFO),
		new ScriptInterpreter.Tag("LOT_INFO_LIST_BEG",		_DUMMY_FUNC),
		new ScriptInterpreter.Tag("LOT_INFO",				_DUMMY_FUNC),
		new ScriptInterpreter.Tag("LOT_INFO_DATA_LIST_BEG", _DUMMY_FUNC),
		new ScriptInterpreter.Tag("LOT_INFO_DATA",			_DUMMY_FUNC),
	};

}
