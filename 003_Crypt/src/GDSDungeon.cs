/*
 * Holds dungeon data that is filled in from a tag script. GDSDungeonCommon collects entrances,
 * each with its own list of player spawn positions. GDSDungeonConfig holds the map model names, a
 * floor atlas name and a table of ranks with lock types and open conditions. Build clears the
 * object and passes the bytes and a static tag table to ScriptInterpreter.Parse, which calls the
 * matching static handler with the object as _param; Build then resets the build-time counters.
 * Each list is sized by its LIST_BEG tag before its entries arrive, entries fill it through a
 * counter passed by ref, and position tags attach to whichever entrance tag came last.
 */
using UnityEngine;

/// <summary>
/// ダンジョン情報.
/// </summary>
public class GDSDungeonCommon : GDSBase
{
	/// <summary>
	/// 階層フロア種別.
	/// </summary>
	public enum FLOOR_TYPE
	{
		UNKNOWN = -1,	// わからない

		ALL = 0,		// 全て
		ZAKO,			// 攻略雑魚
		BOSS,			// 攻略ボス
	}

	/// <summary>
	/// 段位ロック種別.
	/// </summary>
	public enum RANK_LOCK_TYPE
	{
		NONE = -1,	// 通常段位

		/// <summary>
		/// BLUE is 0, RED 1 and so on up to BARRIER 4; Rank.LockType casts its stored byte straight
		/// to this enum, and LockItemID uses the same number.
		/// </summary>
		BLUE = 0,	// ロック段位（青帯）
		RED,		// ロック段位（赤帯）
		WHITE,		// ロック段位（白帯）
		BLACK,		// ロック段位（黒帯）
		BARRIER,	// ロック段位（バリア装備者）
	}

	/// <summary>
	/// 行路種別
	/// </summary>
	public enum ROUTE_TYPE
	{
		UNKNOWN = -1,	// わからない

		ALL = 0,		// 全て
		NORMAL,			// 通常行路
		GOLD,			// 金行路
		BOSS,			// ボス行路
	}
	
	/// <summary>
	/// エントランス情報.
	/// </summary>
	public class Entrance
	{
		/// <summary>
		/// The value SearchEntrance compares against, taken from the first argument of an entrance
		/// tag.
		/// </summary>
		public uint id = 0;										// エントランスID
		/// <summary>
		/// Starts empty; SetupPos replaces it with an array of the declared size.
		/// </summary>
		public Vector2[] pos_array = new Vector2[0];			// プレイヤー出現位置リスト

		/// <summary>
		/// 出現位置リストのセットアップ.
		/// </summary>
		/// <returns>The pos.</returns>
		/// <param name="_num">Number.</param>
		/// <param name="_cnt">Count.</param>
		public bool SetupPos(int _num, ref int _cnt)
		{
			// ハコ作成
			this.pos_array = new Vector2[_num];
			// 初期化
			_cnt = 0;

			// Always succeeds; the new array drops any earlier positions, and the caller's counter
			// now points at slot 0 for AddPos.
			return true;
		}

		/// <summary>
		/// 出現位置を追加.
		/// </summary>
		/// <returns><c>true</c>, if pos was added, <c>false</c> otherwise.</returns>
		/// <param name="_vec">Vec.</param>
		/// <param name="_cnt">Count.</param>
		public bool AddPos(Vector2 _vec, ref int _cnt)
		{
			// The ref counter is the next free slot, and positions past the length set by SetupPos
			// are refused. E.g. after SetupPos(2), three AddPos calls leave the third returning
			// false and the array holding two positions.
			if (this.pos_array == null || _cnt >= this.pos_array.Length)
			{
				return false;
			}

			// Post-increment writes the current slot and then advances the caller's counter.
			this.pos_array[_cnt++] = _vec;

			return true;
		}

		/// <summary>
		/// 出現位置を取得.
		/// </summary>
		/// <returns>The pos.</returns>
		/// <param name="_idx">Index.</param>
		public Vector2 GetPos(int _idx)
		{
			// A missing array or an index at or past the end gives Vector2.zero, which a caller
			// cannot tell apart from a real position at the origin.
			if (this.pos_array == null || _idx >= this.pos_array.Length)
			{
				return Vector2.zero;
			}

			return this.pos_array[_idx];
		}
	}

	//------------------------------------------------------------------

	/// <summary>
	/// ダンジョン行路リスト.
	/// </summary>
	private Entrance[] m_EntranceList = null;

	public Entrance[] EntranceList
	{
		get
		{
			return m_EntranceList;
		}
	}

	public int EntranceCnt
	{
		get
		{
			// This is the length allocated from the list tag's count, not how many entrances were
			// actually added; it is 0 before any list is set up.
			return (m_EntranceList != null) ? m_EntranceList.Length : 0;
		}
	}

	/// <summary>
	/// ダンジョン行路リストのセットアップ.
	/// </summary>
	/// <returns>The entrance.</returns>
	/// <param name="_num">Number.</param>
	/// <param name="_cnt">Count.</param>
	public bool SetupEntrance(int _num, ref int _cnt)
	{
		// ハコ作成
		m_EntranceList = new Entrance[_num];
		// 初期化
		_cnt = 0;

		// Slots stay null until AddEntrance fills them, and the counter is reset so filling starts
		// at index 0.
		return true;
	}
	
	/// <summary>
	/// ダンジョン行路リストに追加.
	/// </summary>
	/// <returns><c>true</c>, if eye list element was added, <c>false</c> otherwise.</returns>
	/// <param name="_info">Info.</param>
	/// <param name="_cnt">Count.</param>
	public bool AddEntrance(Entrance _info, ref int _cnt)
	{
		// Refuses the entry when no list was allocated (for example, the list tag gave a count of
		// 0) or when every slot is taken; the tag handler ignores this result.
		if(m_EntranceList == null || _cnt >= m_EntranceList.Length){
			return false;
		}

		m_EntranceList[_cnt++] = _info;

		return true;
	}

	/// <summary>
	/// ダンジョン行路リストから取得.
	/// </summary>
	/// <returns>The equip.</returns>
	/// <param name="_idx">Index.</param>
	public Entrance GetEntrance(int _idx)
	{
		if(m_EntranceList == null || _idx >= m_EntranceList.Length){
			return null;
		}
		
		return m_EntranceList[_idx];
	}

	/// <summary>
	/// ダンジョン行路リストからIDで検索取得.
	/// </summary>
	/// <returns>The equip.</returns>
	/// <param name="_id">ID.</param>
	public Entrance SearchEntrance(uint _id)
	{
		// Linear scan in array order; the first entrance with a matching id wins, so a duplicate
		// id hides any later one. Returns null when nothing matches or no list exists.
		if (m_EntranceList != null) {
			foreach (Entrance res_data in m_EntranceList) {
				if (res_data.id == _id) {
					return res_data;
				}
			}
		}

		return null;
	}
	
	/// <summary>
	/// 構築.
	/// </summary>
	/// <param name="_asset_bytes">Asset bytes.</param>
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first keeps data from an earlier Build from surviving when the new script has
		// no entrance list.
		this.Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
		// Runs after parsing so the object no longer holds the last entrance or stale counters.
		ClearBuildTemp();
	}
	
	/// <summary>
	/// クリア.
	/// </summary>
	public override void Clear()
	{
		m_EntranceList = null;
		
		ClearBuildTemp();
	}

	// ビルド用データ
	private Entrance m_TmpLastEntrance = null;
	/// <summary>
	/// Next free entrance slot, passed by ref to SetupEntrance and AddEntrance.
	/// </summary>
	private int m_TmpEntranceCnt = 0;
	/// <summary>
	/// Next free slot in m_TmpLastEntrance's positions; each position list tag resets it, so
	/// positions always go to the entrance read just before.
	/// </summary>
	private int m_TmpPosCnt = 0;

	/// <summary>
	/// ビルド用テンポラリデータをクリア
	/// </summary>
	private void ClearBuildTemp()
	{
		m_TmpLastEntrance = null;
		m_TmpEntranceCnt = 0;
		m_TmpPosCnt = 0;
	}

	//------------------------------------------------------------------
	//------------------------------------------------------------------

	// タグの定義
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag(DUNGEON_ROUTE_ENTRANCE_LIST_BEG), 
		new ScriptInterpreter.Tag(DUNGEON_ROUTE_ENTRANCE), 
		new ScriptInterpreter.Tag("DUNGEON_ROUTE_ENTRANCE_LIST_END", GDSBase._DUMMY_FUNC), 

		new ScriptInterpreter.Tag(DUNGEON_ROUTE_ENTRANCE_POS_LIST_BEG), 
		new ScriptInterpreter.Tag(DUNGEON_ROUTE_ENTRANCE_POS), 
		new ScriptInterpreter.Tag("DUNGEON_ROUTE_ENTRANCE_POS_LIST_END", GDSBase._DUMMY_FUNC), 
	};

	// エントランスリストセットアップ
	private static ScriptInterpreter.Result DUNGEON_ROUTE_ENTRANCE_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int num = _args[0].IntValue;
		// A count of 0 or less leaves the list null, so every later entrance tag is refused by
		// AddEntrance while still reporting Success.
		if (num > 0)
		{
			GDSDungeonCommon common = (GDSDungeonCommon)_param;
			common.SetupEntrance(num, ref common.m_TmpEntranceCnt);
		}
		return ScriptInterpreter.Result.Success;
	}

	// エントランス
	private static ScriptInterpreter.Result DUNGEON_ROUTE_ENTRANCE(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		Entrance info = new Entrance();
		info.id = (uint)_args[0].IntValue;

		GDSDungeonCommon common = (GDSDungeonCommon)_param;
		common.AddEntrance(info, ref common.m_TmpEntranceCnt);
		// Remembered even if AddEntrance refused it, so the position tags that follow still fill
		// this entrance object.
		common.m_TmpLastEntrance = info;

		return ScriptInterpreter.Result.Success;
	}

	// ポジションリストセットアップ
	private static ScriptInterpreter.Result DUNGEON_ROUTE_ENTRANCE_POS_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int num = _args[0].IntValue;
		if (num > 0)
		{
			GDSDungeonCommon common = (GDSDungeonCommon)_param;
			// A position list that arrives before any entrance tag is ignored.
			if (common.m_TmpLastEntrance != null)
			{
				common.m_TmpLastEntrance.SetupPos(num, ref common.m_TmpPosCnt);
			}
		}
		return ScriptInterpreter.Result.Success;
	}

	// ポジション
	private static ScriptInterpreter.Result DUNGEON_ROUTE_ENTRANCE_POS(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSDungeonCommon common = (GDSDungeonCommon)_param;
		if (common.m_TmpLastEntrance != null)
		{
			Vector2 pos = new Vector2();
			pos.x = _args[0].FloatValue;
			// The second argument is stored negated: arguments 4.0 and 2.5 give the position (4.0,
			// -2.5).
			pos.y = -_args[1].FloatValue;

			// Positions beyond the declared count are dropped by AddPos without failing the parse.
			common.m_TmpLastEntrance.AddPos(pos, ref common.m_TmpPosCnt);
		}
		return ScriptInterpreter.Result.Success;
	}
}

/// <summary>
/// ダンジョン行路コンフィグ.
/// </summary>
public class GDSDungeonConfig : GDSBase
{
	/// <summary>
	/// 言式.
	/// </summary>
	public class Rank
	{
		public const uint LOCK_ITEM_NAME_BASE = 61600001;

		public byte		id = 0;								// 段位ID（Mst_dungeon_rankと対応する）
		public byte		lv_min = 0;							// プレイヤー開始時レベル
		public byte		lock_type = 0;						// ロックアイテムの種類
		public byte[]	open_cond = null;					// 開放条件

		/// <summary>
		/// The level is the id's last two decimal digits: id 105 gives level 5, and id 42 gives 42.
		/// </summary>
		public static byte GetLv(byte _rank_id)
		{
			return (byte)(_rank_id % 100);
		}
		public static bool IsEvent(byte _rank_id)
		{
			// Any id of 100 or more counts as an event rank; because the id is a byte, event ids
			// run from 100 to 255.
			return (_rank_id / 100) > 0;
		}

		public byte lv
		{
			get
			{
				return GetLv(this.id);
			}
		}

		public bool is_event
		{
			get
			{
				return IsEvent(this.id);
			}
		}

		public GDSDungeonCommon.RANK_LOCK_TYPE LockType
		{
			get
			{
				return (GDSDungeonCommon.RANK_LOCK_TYPE)this.lock_type;
			}
		}

		public uint LockItemID
		{
			get
			{
				// BLUE (0) has no lock item. The other kinds step by 10 from the base: RED (1)
				// gives 61600011, and BARRIER (4) gives 61600041.
				if (this.LockType == GDSDungeonCommon.RANK_LOCK_TYPE.BLUE)
				{
					return 0;
				}

				return LOCK_ITEM_NAME_BASE + ((uint)this.lock_type * 10);
			}
		}

		/// <summary>
		/// 開放条件をチェック.
		/// </summary>
		/// <returns><c>true</c>, if open cond was gotten, <c>false</c> otherwise.</returns>
		public bool GetOpenCond()
		{
			// Returns false only when Calc succeeds and its first result is false; if Calc reports
			// failure, the rank counts as open.
			if (GameDataManager.Expression.Calc(this.open_cond))
			{
				if (!GameDataManager.Expression.GetResult(0))
				{
					return false;	// 条件を満たしてない
				}
			}

			return true;
		}
	}

	//------------------------------------------------------------------

	// タグの定義
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag(DUNGEON_INFO),
		new ScriptInterpreter.Tag(RANK_INFO_LIST_BEG), 
		new ScriptInterpreter.Tag(RANK_INFO)
	};

	/// <summary>
	/// マップモデルデータ名.
	/// </summary>
	private string m_ModelDataName = string.Empty;
	
	public string ModelDataName
	{
		get
		{
			return m_ModelDataName;
		}
	}

	/// <summary>
	/// ボスマップモデルデータ名.
	/// </summary>
	private string m_BossModelDataName = string.Empty;

	public string BossModelDataName
	{
		get
		{
			return m_BossModelDataName;
		}
	}


	/// <summary>
	/// フロアアトラス名.
	/// </summary>
	private string m_FloorAtlasName = string.Empty;

	public string FloorAtlasName
	{
		get
		{
			return m_FloorAtlasName;
		}
	}

	/// <summary>
	/// 言式テーブル
	/// </summary>
	private Rank[] m_RankList = null;

	public Rank[] RankList
	{
		get
		{
			return m_RankList;
		}
	}

	public int RankNum
	{
		get
		{
			return (m_RankList!=null) ? m_RankList.Length : 0;
		}
	}

	/// <summary>
	/// マップのリソースパスを取得.
	/// </summary>
	/// <returns>The map path.</returns>
	/// <param name="_model_id">Model identifier.</param>
	public static string GetMapResPath(string _model_id, string _suffix = "")
	{
		// モデルデータ名からモデルデータのパスを検索
		string data_path = GameDataManager.MapData.SearchDataPath(_model_id);
		// An unknown model id yields an empty string instead of a path.
		if (string.IsNullOrEmpty(data_path))
		{
			// モデルデータが見つかりませんわよｗ
			return string.Empty;
		}

		// マップモデル名 = モデルデータ名の下一桁を0に変えた奴
		string map_model_name = _model_id.Substring(0, _model_id.Length-1) + "0";
		// モデルのリソースパスはモデルデータのパスのディレクトリ部分なので、LastIndexOfでそこまで抜き取る
		string model_path = data_path.Substring(0, data_path.LastIndexOf('/'));

		// E.g. model id "ab12", data path "Map/ab/ab12.bytes" and suffix ".prefab" give
		// "Map/ab/ab10.prefab".
		return model_path + "/" + map_model_name + _suffix;
	}

	public string GetFloorAtlasPath(string _surfix = "")
	{
		// Built from the atlas name alone: atlas "Floor01" with suffix "_hd" gives
		// "Menu/Dungeon/Floor01_hd.prefab", while an unbuilt config gives "Menu/Dungeon/.prefab".
		return "Menu/Dungeon/" + this.FloorAtlasName + _surfix + ".prefab";
	}

	//------------------------------------------------------------------

	/// <summary>
	/// 言式のセットアップ.
	/// </summary>
	/// <returns>The entrance.</returns>
	/// <param name="_num">Number.</param>
	/// <param name="_cnt">Count.</param>
	public bool SetupRank(int _num, ref int _cnt)
	{
		// ハコ作成
		m_RankList = new Rank[_num];
		// 初期化
		_cnt = 0;
		
		return true;
	}
	
	/// <summary>
	/// 言式を追加.
	/// </summary>
	/// <returns><c>true</c>, if eye list element was added, <c>false</c> otherwise.</returns>
	/// <param name="_info">Info.</param>
	/// <param name="_cnt">Count.</param>
	public bool AddRank(Rank _info, ref int _cnt)
	{
		// Same slot rule as AddEntrance: it fails with no table or once the declared count is
		// reached.
		if(m_RankList == null || _cnt >= m_RankList.Length){
			return false;
		}
		
		m_RankList[_cnt++] = _info;
		
		return true;
	}
	
	/// <summary>
	/// 言式を取得.
	/// </summary>
	/// <returns>The equip.</returns>
	/// <param name="_idx">Index.</param>
	public Rank GetRank(int _idx)
	{
		if(m_RankList == null || _idx >= m_RankList.Length){
			return null;
		}
		
		return m_RankList[_idx];
	}
	
	/// <summary>
	/// 言式を段位で検索取得.
	/// </summary>
	/// <returns>The Rank.</returns>
	/// <param name="_rank">ID.</param>
	public Rank SearchRank(byte _rank)
	{
		if (m_RankList != null)
		{	
			foreach (Rank rank_data in m_RankList)
			{
				// The first rank with a matching id wins; returns null if none match.
				if(rank_data.id == _rank)
				{
					return rank_data;
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// 構築.
	/// </summary>
	/// <param name="_asset_bytes">Asset bytes.</param>
	public override void Build(byte[] _asset_bytes)
	{
		// Clear also empties the names, so IsBuilt stays false when the new script has no
		// DUNGEON_INFO tag.
		this.Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
		ClearBuildTemp();
	}
	
	/// <summary>
	/// クリア.
	/// </summary>
	public override void Clear()
	{
		m_ModelDataName = string.Empty;
		m_BossModelDataName = string.Empty;
		m_FloorAtlasName = string.Empty;
		m_RankList = null;
		
		ClearBuildTemp();
	}

	// ビルド用データ
	private int m_TmpRankCnt = 0;

	/// <summary>
	/// ビルド用テンポラリデータをクリア
	/// </summary>
	private void ClearBuildTemp()
	{
		m_TmpRankCnt = 0;
	}

	//------------------------------------------------------------------
	//------------------------------------------------------------------

	/// <summary>
	/// ビルド済み?.
	/// </summary>
	/// <returns><c>true</c>, if built was ised, <c>false</c> otherwise.</returns>
	public bool IsBuilt()
	{
		// Built state is judged only by a non-empty model data name, so a script whose
		// DUNGEON_INFO gives an empty first argument still reads as not built.
		return string.IsNullOrEmpty(m_ModelDataName) == false;
	}
	
	// ダンジョン
	private static ScriptInterpreter.Result DUNGEON_INFO(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 3)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSDungeonConfig data = (GDSDungeonConfig)_param;
		// Arguments in order: map model name, boss model name, floor atlas name.
		data.m_ModelDataName = _args[0].StringValue;
		data.m_BossModelDataName = _args[1].StringValue;
		data.m_FloorAtlasName = _args[2].StringValue;

		return ScriptInterpreter.Result.Success;
	}
	
	// 言式リストセットアップ
	private static ScriptInterpreter.Result RANK_INFO_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		int num = _args[0].IntValue;
		// A count of 0 or less leaves the table null, and every RANK_INFO after it is dropped.
		if (num > 0)
		{
			GDSDungeonConfig data = (GDSDungeonConfig)_param;
			data.SetupRank(num, ref data.m_TmpRankCnt);
		}
		return ScriptInterpreter.Result.Success;
	}
	
	// 言式
	private static ScriptInterpreter.Result RANK_INFO(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 4)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		Rank info = new Rank();
		
		info.id = (byte)_args[0].IntValue;
		info.lv_min = (byte)_args[1].IntValue;
		info.lock_type = (byte)_args[2].IntValue;
		// The fourth argument is a string decoded into the byte form that GetOpenCond later hands
		// to Expression.Calc.
		info.open_cond = GDSExpression.Decode(_args[3].StringValue);
		
		GDSDungeonConfig data = (GDSDungeonConfig)_param;
		// Ranks past the declared count are dropped without failing the parse.
		data.AddRank(info, ref data.m_TmpRankCnt);
		
		return ScriptInterpreter.Result.Success;
	}
}
