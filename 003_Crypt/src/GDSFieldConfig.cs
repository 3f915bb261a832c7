/*
 * Loads field map configuration from a tagged script asset and answers lookups on it at run time.
 * Build clears all lists, then ScriptInterpreter.Parse feeds each record to the matching static
 * handler in s_tag, with this instance as _param. Each list header sizes its list before the
 * records arrive. Point records are followed by references to a place range and a grand boss
 * condition, and object records by reach commands and model info; these attach through the scratch
 * fields that hold the last point or object read. Queries map a point id to its first open place
 * and map id, map a map id back to a point, and evaluate open and lock conditions through
 * GameDataManager and PlayDataManager.
 */
using System.Collections;
using UnityEngine;

public class GDSFieldConfig:GDSBase {
	// 一時保存作業用データ.
	private Point m_TmpLastPoint = null;

	// フィールド配置リスト.
	private Collection<Point> m_PointList = new Collection<Point>();
	
	// 場所のリスト.
	private Place[] m_PlaceList = null;
	// 場所のリスト数.
	private int m_PlaceListCnt = 0;
	/// <summary>
	/// GetPointID walks this array in the order Array returns it, so the first point with a
	/// matching place wins.
	/// </summary>
	public Point[] PointList { get { return m_PointList.Array; } }
	public Place[] PlaceList { get { return m_PlaceList; } }
	
	// フィールドフレンドアイテムリスト.
	private FieldFriendItem[] m_FieldFriendItem = null;
	// フィールドフレンドアイテムリスト数.
	private int m_FieldFriendItemCnt = 0;
	// フィールドオブジェクトリスト.
	private Collection<FieldObject> m_ObjectList = new Collection<FieldObject>();
	// フィールドオブジェクトリスト数.
	private int m_ObjectListCnt = 0;
	public FieldObject[] ObjectList { get { return m_ObjectList.Array; } }
	/// <summary>
	/// Counts the places actually filled by FIELD_PLACE, while m_PlaceList.Length is the capacity
	/// declared by FIELD_PLACE_LIST_BEG; GetPlace bounds indices by this count, so unfilled slots
	/// are never returned.
	/// </summary>
	public int PlaceListCnt { get { return m_PlaceListCnt; } }

	// 一時保存作業用データ.
	private FieldObject m_TmpLastObject = null;

	// コマンド数.
	private int m_CmdCnt = 0;
	/// <summary>
	/// Both overloads look up the same collection; the string form passes the id's GetHashCode, the
	/// same value Point.key yields, so SearchPoint(p.id) and SearchPoint(p.key) ask for the same
	/// entry.
	/// </summary>
	public Point SearchPoint(string _point_id) { return m_PointList.Search(_point_id.GetHashCode()); }
	public Point SearchPoint(int _point_hash) { return m_PointList.Search(_point_hash); }
	public bool IsPointHash(int _point_hash) { return m_PointList.IsRegist(_point_hash); }
	public Place GetPlace(int _place_index) { 
		// Indices come from a point's place_index and place_num; anything outside the filled
		// range, including the -1 of a point without places, yields null rather than an exception.
		if(_place_index < 0 || _place_index >= m_PlaceListCnt) { return null; }
		return m_PlaceList[_place_index];
	}
	public Place SearchPlace(string _point_id) {
		Point cPoint = SearchPoint(_point_id);
		if(cPoint == null) { return null; }
		// Walks the point's place range in order and returns the first place whose open condition
		// passes. Example: place_index 3 and place_num 2 test place 3 and then place 4; if neither
		// is open the result is null, as it is for an unknown point id.
		for(int i = 0; i < cPoint.place_num; ++i) {
			Place place_tbl = GetPlace(cPoint.place_index + i);
			if(place_tbl.GetOpenCond()) { return place_tbl; }
		}
		return null;
	}
	public uint GetPlaceMapID(string _point_id) {
		Place place = SearchPlace(_point_id);
		// 0 means no map, both when the point is unknown and when none of its places is open.
		if(place == null) { return 0; }
		return place.map_id;
	}
	public string GetPointID(uint _map_id, bool _check_open_cond = true) {
		// Scans every point and each place in its range; a point with place_num 0 contributes
		// nothing. With _check_open_cond false, closed places still match, so a map can be traced
		// to its point before the place is opened.
		foreach(Point p in PointList) {
			for(int i = 0; i < p.place_num; ++i) {
				Place place = GetPlace(p.place_index + i);
				if(place == null) { continue; }
				if(_check_open_cond && !place.GetOpenCond()) { continue; }
				// IsContainMapId rejects 0, so GetPointID(0) always ends with string.Empty.
				if(!place.IsContainMapId(_map_id)) { continue; }
				return p.id;
			}
		}
		return string.Empty;
	}
	/// <summary>
	/// Objects are added under (int)id in FIELD_OBJECT_DATA, so the same cast is used for the
	/// lookup here.
	/// </summary>
	public FieldObject SearchObject(uint _id) { return m_ObjectList.Search((int)_id); }
	public FieldObject SearchObjectFromPoint(string _point) {
		if(string.IsNullOrEmpty(_point)) { return null; }
		// A linear scan rather than a keyed lookup: several objects may share a point name, and
		// the first one whose open condition passes is returned.
		foreach(FieldObject obj in m_ObjectList) {
			if(obj.point_name == _point && obj.GetOpenCond()) { return obj; }
		}
		return null;
	}
    
    // 報酬となるアイテムIDを抽選する.
    public uint LotItemID()
    {
        // Returns 0 when no friend item list was declared or no record was stored into it.
        if(m_FieldFriendItem == null || m_FieldFriendItemCnt <= 0) { return 0; }
        // Unity's integer Random.Range excludes the maximum, so lotNum runs from 0 to count-1;
        // with 3 items it is 0, 1 or 2, each equally likely.
        int lotNum = Random.Range(0, m_FieldFriendItemCnt);
        return m_FieldFriendItem[lotNum].item_id;
    }

	// 太魔石チャレンジデータのリスト.
	private Collection<StoneData> m_StoneList = new Collection<StoneData>();
	public StoneData[] StoneList { get { return m_StoneList.Array; } }
	/// <summary>
	/// Stones are keyed by rank in DAIMASEKI_DATA; FieldObject.GetIconName looks up the player's
	/// StoneLv here.
	/// </summary>
	public StoneData SearchStone(byte _rank) { return m_StoneList.Search(_rank); }

	// フィールドNPCパラメータリスト.
	private Collection<FieldNPCParam> m_NPCParamList = new Collection<FieldNPCParam>();
	public FieldNPCParam[] NPCParamList { get { return m_NPCParamList.Array; } }
	/// <summary>
	/// NPC params are added under (int)id in FIELD_NPC_PARAM_DATA, matching this cast.
	/// </summary>
	public FieldNPCParam SearchNPCParam(uint _id) { return m_NPCParamList.Search((int)_id); }

	// グランドボス出現条件リスト.
	private Collection<byte[]> m_GrandBossConditonList = new Collection<byte[]>();
	// 一時保存作業用.
	private int m_gb_index = -1;

	//------------------
	// タグ処理.
	//------------------
	static readonly ScriptInterpreter.Tag[] s_tag = {
        new ScriptInterpreter.Tag(FIELD_FRIEND_ITEM_DATA_LIST_BEG),
        new ScriptInterpreter.Tag(FIELD_FRIEND_ITEM_DATA),

		new ScriptInterpreter.Tag(FIELD_GB_COND_LIST_BEG),
		new ScriptInterpreter.Tag(FIELD_GB_COND),

		new ScriptInterpreter.Tag(FIELD_PLACE_LIST_BEG),
		new ScriptInterpreter.Tag(FIELD_PLACE),
		new ScriptInterpreter.Tag("FIELD_PLACE_LIST_END", _DUMMY_FUNC),

		new ScriptInterpreter.Tag(FIELD_POINT_LIST_BEG),
		new ScriptInterpreter.Tag(FIELD_POINT),
		new ScriptInterpreter.Tag(FIELD_POINT_REF_PLACE),
		new ScriptInterpreter.Tag(FIELD_POINT_REF_GB_COND),
		new ScriptInterpreter.Tag("FIELD_POINT_LIST_END", _DUMMY_FUNC),

		new ScriptInterpreter.Tag(FIELD_OBJECT_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(FIELD_OBJECT_DATA),
		new ScriptInterpreter.Tag(FIELD_OBJECT_DATA_REACH_CMD_LIST_BEG),
		new ScriptInterpreter.Tag(FIELD_OBJECT_DATA_REACH_CMD),
		new ScriptInterpreter.Tag(FIELD_OBJECT_DATA_MODEL_INFO),
		new ScriptInterpreter.Tag("FIELD_OBJECT_DATA_LIST_END", _DUMMY_FUNC),

		new ScriptInterpreter.Tag(DAIMASEKI_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(DAIMASEKI_DATA),
		new ScriptInterpreter.Tag("DAIMASEKI_DATA_LIST_END", _DUMMY_FUNC),

		new ScriptInterpreter.Tag(FIELD_NPC_PARAM_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(FIELD_NPC_PARAM_DATA),
	};

	//------------------
	// 構築.
	//------------------
	public override void Build(byte[] _asset_bytes) {
		// Clear runs first so that rebuilding from a new asset keeps no points, places or objects
		// from the previous one.
		Clear();
		// The handlers depend on record order: each list header must come before its records, and
		// point and object sub-records attach to the most recently read point or object.
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
	}

	//------------------
	// クリア.
	//------------------
	public override void Clear() {
        // Resetting the scratch references matters as much as emptying the lists: without it, a
        // later reference or reach command tag could attach to an entry left over from the earlier
        // build.
        m_PointList.Clear();
		m_TmpLastPoint = null;
		
		// フィールド配置リスト.
		m_PlaceList = null;
		m_PlaceListCnt = 0;
        
        // フィールドフレンドアイテムリスト.
        m_FieldFriendItem = null;
        m_FieldFriendItemCnt = 0;

		m_ObjectList.Clear();
		m_ObjectListCnt = 0;
        
		m_TmpLastObject = null;

		m_CmdCnt = 0;

		m_StoneList.Clear();
		
		m_NPCParamList.Clear();

		m_GrandBossConditonList.Clear();
	}
    
    //------------------
    // フレンドアイテム.
    //------------------
    public class FieldFriendItem
    {
        /// <summary>
        /// id is stored from the record, but LotItemID returns only item_id.
        /// </summary>
        public uint id;
        public uint item_id;
    }

	//------------------
	// フィールド配置.
	//------------------
	public class Place
	{
		/// <summary>
		/// map_id is the place's own map and ref_map_id holds two further maps; 0 in any of them
		/// means none, which IsContainMapId and IsCheckNew both skip.
		/// </summary>
		public uint map_id = 0;
		public uint[] ref_map_id = new uint[2]{0, 0};
		public string map_icon_name = null;
		public Vector2 map_icon_pos = Vector2.zero;
		public Vector2 map_icon_size = Vector2.zero;
		public Vector3 name_offset = Vector3.zero;
		/// <summary>
		/// Holds the condition decoded by GDSExpression.Decode from the place record; GetOpenCond
		/// evaluates it.
		/// </summary>
		public byte[] open_cond = null;

		//------------------
		// 開放条件チェック.
		//------------------
		public bool GetOpenCond() {
			// The place is closed only when the expression evaluates and its first result is
			// false; if Calc reports failure, the place counts as open.
			if(GameDataManager.Expression.Calc(open_cond) && !GameDataManager.Expression.GetResult(0)) { return false; }
			return true;
		}
		public bool IsContainMapId(uint _map_id) {
			// Zero never matches, so empty ref_map_id slots cannot match a query for map 0.
			if(_map_id == 0) { return false; }
			if(map_id == _map_id) { return true; }
			foreach(uint m in ref_map_id) { if(m == _map_id) { return true; } }
			return false;
		}
		public bool IsCheckNew() {
			// Reports NEW when any referenced map that MapConfig knows has not been visited; map
			// ids it does not know are ignored rather than counted as new.
			if(map_id != 0) {
				GDSMapConfig.MapBase map_base = GameDataManager.MapConfig.SearchMapBase(map_id);
				if(map_base != null) {
					if(!map_base.IsVisit()) { return true; }
				}
			}
			foreach(uint m in ref_map_id) {
				if(m == 0) { continue; }
				GDSMapConfig.MapBase map_base = GameDataManager.MapConfig.SearchMapBase(m);
				if(map_base == null) { continue; }
				if(!map_base.IsVisit()) { return true; }
			}
			return false;
		}
	}

	/// <summary>
	/// Bit positions within Point.attr_bit. Bits below NUM come from booleans in the point record;
	/// GRAND_BOSS_PLACEMENT_COND shares NUM's value, bit 2, and is set only by a
	/// FIELD_POINT_REF_GB_COND record. MAX of 16 matches the width of the short that holds the
	/// bits.
	/// </summary>
	public enum POINT_ATTR_BIT
	{
		ITEM_PLACEMENT = 0,	// アイテム配置か.
		GRAND_BOSS_PLACEMENT,	// グランドボス配置か.
		NUM,

		GRAND_BOSS_PLACEMENT_COND = NUM,	// グランドボス出現条件で除外する.

		MAX = 16,
	};

	//------------------
	// フィールド配置ポイント.
	//------------------
	public class Point
	{
		public string id = string.Empty;
		public uint area_id = 0;
		public string btlmap_id = string.Empty;
		/// <summary>
		/// lock_type and lock_local_bit_crc pair up by index and are read from the point record in
		/// the order type 0, crc 0, type 1, crc 1.
		/// </summary>
		public byte[] lock_type = new byte[2]{0, 0};
		public uint[] lock_local_bit_crc = new uint[2]{0, 0};
		/// <summary>
		/// -1 marks a point with no place range until FIELD_POINT_REF_PLACE sets it; is_place tests
		/// exactly that.
		/// </summary>
		public short place_index = -1;
		public short attr_bit = 0;
		public short place_num = 0;
		public byte[] grand_boss_condition = null;

		public int key { get { return id.GetHashCode(); } }
		public bool is_place { get { return place_index >= 0; } }
		/// <summary>
		/// Example: a point record with item placement true and grand boss placement false gives
		/// attr_bit 1; a following grand boss condition reference ORs in 4, making 5, so
		/// item_placement, grand_boss_placement_condition and is_placement_point are all true.
		/// </summary>
		public bool item_placement { get { return (attr_bit & (1 << (int)POINT_ATTR_BIT.ITEM_PLACEMENT)) != 0; } }
		public bool grand_boss_placement { get { return (attr_bit & (1 << (int)POINT_ATTR_BIT.GRAND_BOSS_PLACEMENT)) != 0; } }
		public bool grand_boss_placement_condition { get { return (attr_bit & (1 << (int)POINT_ATTR_BIT.GRAND_BOSS_PLACEMENT_COND)) != 0; } }
		public bool is_placement_point { get { return attr_bit != 0; } }
		public bool IsGrandBossOK {
			get {
				// Unlike GetOpenCond, a failed Calc yields false here, so a point without a usable
				// condition never allows the grand boss.
				if(GameDataManager.Expression.Calc(grand_boss_condition)) {
					return GameDataManager.Expression.GetResult(0); 
				}
				return false;
			}
		}
		
		//------------------
		// 一番最初にFlagされていないLocalBitCRCを検索.
		// なければゼロが返る.
		//------------------
		public uint SearchLockLocalBitCRC() {
			// Returns the first crc whose local bit flag is not set, checking slot 0 before slot
			// 1. An unset zero entry returns 0 at once, and IsLock reads 0 as unlocked.
			foreach(uint crc in lock_local_bit_crc) {
				if(PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(crc, true)) { continue; }
				return crc;
			}
			return 0;
		}
		public bool IsLock() { return SearchLockLocalBitCRC() != 0; }
	}

	/// <summary>
	/// The numeric values match the integer cast in FIELD_OBJECT_DATA; in this file only
	/// ENTER_SELECT changes behavior, through FieldObject.IsCheckNew.
	/// </summary>
	public enum OBJECT_TYPE
	{
		NORMAL = 0,
		STONE,
		ENTER_SELECT,
	};
	/// <summary>
	/// TARGET uses map_icon_pos as given; the other values place the icon relative to the map point
	/// named by point_name, as GetMapIconPos computes.
	/// </summary>
	public enum POS_TYPE
	{
		TARGET = 0,
		POINT_U,
		POINT_D,
		POINT_L,
		POINT_R,
	};

	//------------------
	// フィールドオブジェクト.
	//------------------
	public class FieldObject
    {
		/// <summary>
		/// id is the object's key in m_ObjectList and, during RunCmd, the publisher stamped on each
		/// command.
		/// </summary>
		public uint id = 0;
		public string point_name = null;
		public OBJECT_TYPE type = OBJECT_TYPE.NORMAL;
		public string map_icon_name = null;
		public POS_TYPE map_icon_pos_type = POS_TYPE.TARGET;
		public Vector2 map_icon_pos = Vector2.zero;
		public Vector2 map_icon_size = Vector2.zero;
		public uint name_crc = 0;
		public Vector3 name_offset = Vector3.zero;
		public string effect_id = string.Empty;
		public Vector3 effect_offset = Vector3.zero;
		public Vector3 effect_scale = Vector3.one;
		public string map_model_name = null;
		public uint map_model_param_id = 0;
		public byte[] open_cond = null;
		public GDSRunCmd.CallInfo[] cmd_list = null;
		
		/// <summary>
		/// key hashes point_name; the object list itself is filled under id in FIELD_OBJECT_DATA.
		/// </summary>
		public int key { get { return point_name.GetHashCode(); } }
		
		//------------------
		// 開放条件チェック.
		//------------------
		public bool GetOpenCond() {
			// Same rule as Place.GetOpenCond: the object is closed only when the condition
			// evaluates and result 0 is false.
			if(GameDataManager.Expression.Calc(open_cond) && !GameDataManager.Expression.GetResult(0)) { return false; }
			return true;
		}
		
		//------------------
		// アイコン名.
		//------------------
		public string GetIconName() {
			if(string.IsNullOrEmpty(map_icon_name)) { return null; }
			// The player's StoneLv selects the stone entry with that rank; when none exists, the
			// placeholder is replaced by an empty string.
			StoneData stone_data = GameDataManager.FieldConfig.SearchStone(PlayDataManager.PlayerData.StoneLv);
			string[,] replace = {
				{"<STONE_ICON>", (stone_data != null) ? stone_data.icon_name : string.Empty},
			};
			string ret = map_icon_name;
			// Each row of the replace table pairs a placeholder with its value, and every
			// occurrence of each placeholder in map_icon_name is substituted in turn.
			for(int i = 0; i < replace.GetLength(0); ++i) { ret = ret.Replace(replace[i,0], replace[i,1]); }
			
			return ret;
		}
		
		//------------------
		// マップアイコン座標.
		//------------------
		public Vector2 GetMapIconPos() {
			if(map_icon_pos_type == POS_TYPE.TARGET) { return map_icon_pos; }
			GDSMapPoint.Point point = GameDataManager.MapPoint.SearchPoint(point_name);
			if(point != null) {
				Vector2 pos = new Vector2();
				// Example: a map point at (100, 30) with map_icon_size (40, 20) gives x = 100 - 20
				// = 80 and y = -(30 * 1.3333334) - 10 = -50; POINT_U then subtracts 10 more for
				// -60, and POINT_R would instead add 20 to x for 100.
				pos.x = point.m_pos.x - (map_icon_size.x * 0.5f);
				pos.y = -(point.m_pos.y * 1.3333334f) - (map_icon_size.y * 0.5f);
				if(map_icon_pos_type == POS_TYPE.POINT_U) 		{ pos.y -= map_icon_size.y * 0.5f; }
				else if(map_icon_pos_type == POS_TYPE.POINT_D) 	{ pos.y += map_icon_size.y * 0.5f; }
				else if(map_icon_pos_type == POS_TYPE.POINT_L) 	{ pos.x -= map_icon_size.x * 0.5f; }
				else if(map_icon_pos_type == POS_TYPE.POINT_R) 	{ pos.x += map_icon_size.x * 0.5f; }
				return pos;
			}
			// A point name that MapPoint does not know yields the origin rather than null.
			return Vector2.zero;
		}
		
		//------------------
		// オブジェクト名.
		//------------------
		public string GetName() {
			string ret = GameDataManager.SystemText.SearchTextString(name_crc);
			// A missing text returns null rather than an empty string; otherwise the <STONE_LV>
			// placeholder is replaced by the player's StoneLv.
			if(string.IsNullOrEmpty(ret)) { return null; }
			string[,] replace = {
				{"<STONE_LV>", PlayDataManager.PlayerData.StoneLv.ToString()},
			};
			for(int i = 0; i < replace.GetLength(0); ++i) { ret = ret.Replace(replace[i,0], replace[i,1]); }
			
			return ret;
		}
		
		//------------------
		// モデル名.
		//------------------
		public string GetModelName() {
			return map_model_name;
		}
		
		//------------------
		// 到達コマンド.
		//------------------
		public bool IsCmdExist() {
			return (cmd_list != null) && (cmd_list.Length > 0);
		}
		public IEnumerator RunCmd() {
			if(!IsCmdExist()) { yield break; }
			// Each command is stamped with this object's id as publisher for the duration of the
			// run and cleared again once the loop ends.
			foreach(GDSRunCmd.CallInfo call_info in cmd_list) { call_info.publisher = id; }
			// A local Coroutiner drives CallCmd. This enumerator advances it once per yield and
			// stops when the handle no longer exists, so the caller must keep iterating RunCmd for
			// the commands to finish.
			Coroutiner coroutine = new Coroutiner();
			int hdl = coroutine.Start(GameDataManager.RunCmd.CallCmd(coroutine, cmd_list));
			while(coroutine.IsExist(hdl)) {
				coroutine.MoveNext();
				yield return null;
			}
			foreach(GDSRunCmd.CallInfo call_info in cmd_list) { call_info.publisher = null; }
		}

		//------------------
		// NEW フラグをチェック.
		//------------------
		public bool IsCheckNew() {
			// Only ENTER_SELECT objects can be NEW. Among their commands, only calls to the
			// SetCategoryEnterInHere function count, and their arguments from index 1 onward are
			// read as map ids, skipping argument 0. Any known map that has not been visited makes
			// the object NEW.
			if(type == OBJECT_TYPE.ENTER_SELECT) {
				if(IsCmdExist()) {
					foreach(GDSRunCmd.CallInfo call_info in cmd_list) {
						GDSRunCmd.Cmd cmd = GameDataManager.RunCmd.SearchCmd(call_info.cmd_id);
						if(cmd == null || cmd.func_name != "SetCategoryEnterInHere") { continue; }
						for(int i = 1; i < call_info.args.Length; ++i) {
							GDSMapConfig.MapBase map_base = GameDataManager.MapConfig.SearchMapBase((uint)call_info.args[i].IntValue);
							if(map_base == null) { continue; }
							if(!map_base.IsVisit()) { return true; }
						}
					}
				}
			}
			return false;
		}
    }

	//------------------
	// 太魔石定義テーブル.
	//------------------
	public class StoneData {
		/// <summary>
		/// rank is the key in m_StoneList and is matched against the player's StoneLv by
		/// GetIconName; lv_min and lv_max are stored as read from the record.
		/// </summary>
		public byte rank = 0;
		public ushort lv_min = 0;
		public ushort lv_max = 0;
		public byte[] open_cond = null;
		public string icon_name = null;

		//------------------
		// 開放条件チェック.
		//------------------
		public bool GetOpenCond() {
			if(GameDataManager.Expression.Calc(open_cond) && !GameDataManager.Expression.GetResult(0)) { return false; }
			return true;
		}
	}

	//------------------
	// フィールドNPCパラメータクラス.
	//------------------
	public class FieldNPCParam {
		/// <summary>
		/// Filled field by field in FIELD_NPC_PARAM_DATA; model_scale stays 0 unless a record
		/// provides it.
		/// </summary>
		public uint id = 0;
		public bool is_enable_model_move = true;
		public string model_std_anime_name = string.Empty;
		public string model_move_anime_name = string.Empty;
		public Vector3 model_offset = Vector3.zero;
		public float model_scale = 0.0f;
		public Vector3 model_camera_pos = Vector3.zero;
		public Vector3 model_camera_rot = Vector3.zero;
	}
	
	//------------------
	// データ読み込みタグクラス.
	// フィールドフレンドアイテムリスト.
	//------------------
	static private ScriptInterpreter.Result FIELD_FRIEND_ITEM_DATA_LIST_BEG(object _param, ScriptArg[] _args) {	
        // A positive count allocates a fresh array and restarts the fill count; a count of zero or
        // less leaves the array null after Clear, and FIELD_FRIEND_ITEM_DATA then drops its
        // records.
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
		int num = _args[0].IntValue;
		if(num > 0) {
			GDSFieldConfig self = (GDSFieldConfig)_param;
            self.m_FieldFriendItem = new FieldFriendItem[num];
            self.m_FieldFriendItemCnt = 0;
		}
		return ScriptInterpreter.Result.OK;
	}
    
    // フィールドフレンドアイテム.
    static private ScriptInterpreter.Result FIELD_FRIEND_ITEM_DATA(object _param, ScriptArg[] _args) {
        if (_args.Length < 2) { return ScriptInterpreter.Result.ERROR; }
        int cnt = 0;
        int id = _args[cnt++].IntValue;
        int item_id = _args[cnt++].IntValue;

        GDSFieldConfig self = (GDSFieldConfig)_param;
        // Records fill the array in file order at the current count; when no list was allocated,
        // the record is skipped but still reported OK.
        int index = self.m_FieldFriendItemCnt;
        
        if (self.m_FieldFriendItem != null)
        {
            self.m_FieldFriendItem[index] = new FieldFriendItem();
            self.m_FieldFriendItem[index].id = (uint)id;
            self.m_FieldFriendItem[index].item_id = (uint)item_id;
            self.m_FieldFriendItemCnt++;
        }
        
        return ScriptInterpreter.Result.OK;
    }

	//------------------
	// データ読み込みタグクラス.
	// フィールド配置リスト.
	//------------------
	static private ScriptInterpreter.Result FIELD_PLACE_LIST_BEG(object _param, ScriptArg[] _args) {
		if(_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
		int num = _args[0].IntValue;
		if(num > 0) {
			GDSFieldConfig self = (GDSFieldConfig)_param;
			// The array is sized once from the declared count; a place's position in it is the
			// index that FIELD_POINT_REF_PLACE records refer to.
			self.m_PlaceList = new Place[num];
			self.m_PlaceListCnt = 0;
		}
		return ScriptInterpreter.Result.OK;
	}
	//------------------
	// データ読み込みタグクラス.
	// フィールド配置.
	//------------------
	static private ScriptInterpreter.Result FIELD_PLACE(object _param, ScriptArg[] _args) {
		if(_args.Length < 4) { return ScriptInterpreter.Result.ERROR; }
		GDSFieldConfig self = (GDSFieldConfig) _param;
		// Places beyond the declared count are rejected with ERROR rather than growing the array.
		if(self.m_PlaceListCnt >= self.m_PlaceList.Length) { return ScriptInterpreter.Result.ERROR; }
		int cnt = 0;
		Place add_data = new Place();
		// Fields are read in record order: map id, two referenced map ids, icon name, icon
		// position x and y, icon size x and y, name offset x, y and z, then the encoded open
		// condition string.
		add_data.map_id = (uint)_args[cnt++].IntValue;
		add_data.ref_map_id[0] = _args[cnt++].UIntValue;
		add_data.ref_map_id[1] = _args[cnt++].UIntValue;
		add_data.map_icon_name = _args[cnt++].StringValue;
		add_data.map_icon_pos.x = _args[cnt++].FloatValue;
		add_data.map_icon_pos.y = _args[cnt++].FloatValue;
		add_data.map_icon_size.x = _args[cnt++].FloatValue;
		add_data.map_icon_size.y = _args[cnt++].FloatValue;
		add_data.name_offset[0] = _args[cnt++].FloatValue;
		add_data.name_offset[1] = _args[cnt++].FloatValue;
		add_data.name_offset[2] = _args[cnt++].FloatValue;
		add_data.open_cond = GDSExpression.Decode(_args[cnt++].StringValue);
		self.m_PlaceList[self.m_PlaceListCnt++] = add_data;
		return ScriptInterpreter.Result.OK;
	}

	//------------------
	// データ読み込みタグクラス.
	// フィールド配置ポイントリスト.
	//------------------
	static private ScriptInterpreter.Result FIELD_POINT_LIST_BEG(object _param, ScriptArg[] _args) {
		if(_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
		int num = _args[0].IntValue;
		if(num > 0) {
			GDSFieldConfig self = (GDSFieldConfig)_param;
			// Setup is skipped for a count of zero or less, so the list stays as Clear left it.
			self.m_PointList.Setup(num);
		}
		return ScriptInterpreter.Result.OK;
	}
	//------------------
	// データ読み込みタグクラス.
	// フィールド配置ポイント.
	//------------------
	static private ScriptInterpreter.Result FIELD_POINT(object _param, ScriptArg[] _args) {
		if(_args.Length < 5) { return ScriptInterpreter.Result.ERROR; }
		Point add_data = new Point();
		int cnt = 0;
		add_data.id = _args[cnt++].StringValue;
		add_data.area_id = (uint)_args[cnt++].IntValue;
		add_data.btlmap_id = _args[cnt++].StringValue;
		add_data.lock_type[0] = (byte)_args[cnt++].IntValue;
		add_data.lock_local_bit_crc[0] = (uint)_args[cnt++].IntValue;
		add_data.lock_type[1] = (byte)_args[cnt++].IntValue;
		add_data.lock_local_bit_crc[1] = (uint)_args[cnt++].IntValue;
		for(int i = 0; i < (int)POINT_ATTR_BIT.NUM; ++i) {
			// Boolean i sets bit i, so the first flag is ITEM_PLACEMENT and the second
			// GRAND_BOSS_PLACEMENT; each bit is added at most once, so += has the same effect as
			// OR.
			if(_args[cnt++].BoolValue) { add_data.attr_bit += (short)(1 << i); }
		}
		
		GDSFieldConfig self = (GDSFieldConfig) _param;
		self.m_PointList.Add(add_data.id, add_data);
		// Following FIELD_POINT_REF_PLACE and FIELD_POINT_REF_GB_COND records apply to this point
		// until the next FIELD_POINT replaces it.
		self.m_TmpLastPoint = add_data;
		return ScriptInterpreter.Result.OK;
	}
	//------------------
	// データ読み込みタグクラス.
	// フィールド配置参照.
	//------------------
	static private ScriptInterpreter.Result FIELD_POINT_REF_PLACE(object _param, ScriptArg[] _args) {
		if(_args.Length < 2) { return ScriptInterpreter.Result.ERROR; }
		GDSFieldConfig self = (GDSFieldConfig) _param;
		if(self.m_TmpLastPoint != null) {
			// Argument 0 is the first place index and argument 1 the number of consecutive places,
			// both narrowed to short; SearchPlace and GetPointID later walk exactly this range.
			self.m_TmpLastPoint.place_index = (short)_args[0].IntValue;
			self.m_TmpLastPoint.place_num = (short)_args[1].IntValue;
		}
		return ScriptInterpreter.Result.OK;
	}
	//------------------
	// データ読み込みタグクラス.
	// グランドボス出現条件参照.
	//------------------
	static private ScriptInterpreter.Result FIELD_POINT_REF_GB_COND(object _param, ScriptArg[] _args) {
		if(_args.Length < 2) { return ScriptInterpreter.Result.ERROR; }
		GDSFieldConfig self = (GDSFieldConfig) _param;
		if(self.m_TmpLastPoint != null) {
			// Setting this bit makes is_placement_point true even when both flags in the point
			// record were false.
			self.m_TmpLastPoint.attr_bit |= 1 << (int)POINT_ATTR_BIT.GRAND_BOSS_PLACEMENT_COND;
			// The condition is looked up by the position FIELD_GB_COND stored it under, so the
			// grand boss condition list must be read before any point refers to it.
			self.m_TmpLastPoint.grand_boss_condition = self.m_GrandBossConditonList[(short)_args[0].IntValue];
		}
		return ScriptInterpreter.Result.OK;
	}

	//------------------
	// データ読み込みタグクラス.
	// フィールドオブジェクトリスト.
	//------------------
	static private ScriptInterpreter.Result FIELD_OBJECT_DATA_LIST_BEG(object _param, ScriptArg[] _args) {	
		if(_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
		int num = _args[0].IntValue;
		if(num > 0) {
			GDSFieldConfig self = (GDSFieldConfig)_param;
			self.m_ObjectList.Setup(num);
		}
		return ScriptInterpreter.Result.OK;
	}
    
    // フィールドオブジェクト.
    static private ScriptInterpreter.Result FIELD_OBJECT_DATA(object _param, ScriptArg[] _args) {
        // Values are read in order: id, point name, type, icon name, icon position type, icon
        // position x and y, icon size x and y, name text CRC, name offset x, y and z, effect id,
        // effect offset x, y and z, effect scale x, y and z, and the encoded open condition.
        if (_args.Length < 11) { return ScriptInterpreter.Result.ERROR; }

		GDSFieldConfig self = (GDSFieldConfig)_param;
		FieldObject add_data = new FieldObject();

		int cnt = 0;
		add_data.id = (uint)_args[cnt++].IntValue;
		add_data.point_name = _args[cnt++].StringValue;
		add_data.type = (OBJECT_TYPE)_args[cnt++].IntValue;
		add_data.map_icon_name = _args[cnt++].StringValue;
		add_data.map_icon_pos_type = (POS_TYPE)_args[cnt++].IntValue;
		add_data.map_icon_pos.x = _args[cnt++].FloatValue;
		add_data.map_icon_pos.y = _args[cnt++].FloatValue;
		add_data.map_icon_size.x = _args[cnt++].FloatValue;
		add_data.map_icon_size.y = _args[cnt++].FloatValue;
		add_data.name_crc = _args[cnt++].CRCValue;
		add_data.name_offset[0] = _args[cnt++].FloatValue;
		add_data.name_offset[1] = _args[cnt++].FloatValue;
		add_data.name_offset[2] = _args[cnt++].FloatValue;
		
		add_data.effect_id = _args[cnt++].StringValue;
		add_data.effect_offset[0] = _args[cnt++].FloatValue;
		add_data.effect_offset[1] = _args[cnt++].FloatValue;
		add_data.effect_offset[2] = _args[cnt++].FloatValue;
		add_data.effect_scale[0] = _args[cnt++].FloatValue;
		add_data.effect_scale[1] = _args[cnt++].FloatValue;
		add_data.effect_scale[2] = _args[cnt++].FloatValue;

		add_data.open_cond = GDSExpression.Decode(_args[cnt++].StringValue);

		// The object is keyed by id and becomes the target of the reach command and model info
		// records that follow it.
		self.m_ObjectListCnt++;
		self.m_ObjectList.Add((int)add_data.id, add_data);
		self.m_TmpLastObject = add_data;
        return ScriptInterpreter.Result.OK;
    }
    
    // 到達コマンドのデータを読み込み開始.
    static private ScriptInterpreter.Result FIELD_OBJECT_DATA_REACH_CMD_LIST_BEG(object _param, ScriptArg[] _args) {	
		GDSFieldConfig self = (GDSFieldConfig)_param;
		if(self.m_TmpLastObject != null) {
			// Allocating and filling the command list is handed to GDSRunCmd, which gets the last
			// object's cmd_list and the counter m_CmdCnt shared with FIELD_OBJECT_DATA_REACH_CMD.
			return GDSRunCmd._CALL_RUN_CMD_LIST_BEG(ref self.m_TmpLastObject.cmd_list, ref self.m_CmdCnt, _param, _args);
		}
        return ScriptInterpreter.Result.OK;
    }
    // 到達コマンドのデータを読み込み.
    static private ScriptInterpreter.Result FIELD_OBJECT_DATA_REACH_CMD(object _param, ScriptArg[] _args) {
		GDSFieldConfig self = (GDSFieldConfig)_param;
		if(self.m_TmpLastObject != null) {
			// Commands with no preceding object are ignored and reported OK.
			return GDSRunCmd._CALL_RUN_CMD(ref self.m_TmpLastObject.cmd_list, ref self.m_CmdCnt, _param, _args);
		}
        return ScriptInterpreter.Result.OK;
    }
    
    // モデル情報を読み込み.
    static private ScriptInterpreter.Result FIELD_OBJECT_DATA_MODEL_INFO(object _param, ScriptArg[] _args) {	
        if (_args.Length < 2) { return ScriptInterpreter.Result.ERROR; }
        
		GDSFieldConfig self = (GDSFieldConfig)_param;
		FieldObject add_data = self.m_TmpLastObject;
		// Unlike the command tags, model info without a preceding object is reported as an error.
		if(add_data == null) { return ScriptInterpreter.Result.ERROR; }
		int cnt = 0;
		add_data.map_model_name = _args[cnt++].StringValue;
		add_data.map_model_param_id = _args[cnt++].UIntValue;
		
        return ScriptInterpreter.Result.OK;
    }

	//------------------
	// データ読み込みタグクラス.
	// 太魔石データリスト.
	//------------------
	static private ScriptInterpreter.Result DAIMASEKI_DATA_LIST_BEG(object _param, ScriptArg[] _args) {	
		if(_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
		GDSFieldConfig self = ((GDSFieldConfig)_param);
		// Unlike the other list headers, Setup is called with the count as given, even zero or
		// less.
		self.m_StoneList.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.OK;
	}
	//------------------
	// データ読み込みタグクラス.
	// 太魔石データ.
	//------------------
	static private ScriptInterpreter.Result DAIMASEKI_DATA(object _param, ScriptArg[] _args) {
		if(_args.Length < 5) { return ScriptInterpreter.Result.ERROR; }
		StoneData add_data = new StoneData();
		// Values are read by fixed position: rank, level minimum, level maximum, encoded open
		// condition, then icon name; the entry is keyed by rank.
		add_data.rank = (byte)_args[0].IntValue;
		add_data.lv_min = (ushort)_args[1].IntValue;
		add_data.lv_max = (ushort)_args[2].IntValue;
		add_data.open_cond = GDSExpression.Decode(_args[3].StringValue);
		add_data.icon_name = _args[4].StringValue;
		((GDSFieldConfig)_param).m_StoneList.Add(add_data.rank, add_data);
		return ScriptInterpreter.Result.OK;
	}

	//------------------
	// データ読み込みタグクラス.
	// フィールドNPCパラメータデータリスト.
	//------------------
	static private ScriptInterpreter.Result FIELD_NPC_PARAM_DATA_LIST_BEG(object _param, ScriptArg[] _args) {	
		if(_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
		GDSFieldConfig self = ((GDSFieldConfig)_param);
		self.m_NPCParamList.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.OK;
	}
	
	//------------------
	// データ読み込みタグクラス.
	// フィールドNPCパラメータ.
	//------------------
	static private ScriptInterpreter.Result FIELD_NPC_PARAM_DATA(object _param, ScriptArg[] _args) {
		if(_args.Length < 13) { return ScriptInterpreter.Result.ERROR; }
		FieldNPCParam add_data = new FieldNPCParam();
		int cnt = 0;
		// Values are read in order: id, move enabled flag, move animation, standard animation,
		// model offset x, y and z, scale, camera position x, y and z, and camera rotation x, y and
		// z; the move animation comes before the standard one.
		add_data.id = _args[cnt++].UIntValue;
		add_data.is_enable_model_move = _args[cnt++].BoolValue;
		add_data.model_move_anime_name = _args[cnt++].StringValue;
		add_data.model_std_anime_name = _args[cnt++].StringValue;
		add_data.model_offset[0] = _args[cnt++].FloatValue;
		add_data.model_offset[1] = _args[cnt++].FloatValue;
		add_data.model_offset[2] = _args[cnt++].FloatValue;
		add_data.model_scale = _args[cnt++].FloatValue;
		add_data.model_camera_pos[0] = _args[cnt++].FloatValue;
		add_data.model_camera_pos[1] = _args[cnt++].FloatValue;
		add_data.model_camera_pos[2] = _args[cnt++].FloatValue;
		add_data.model_camera_rot[0] = _args[cnt++].FloatValue;
		add_data.model_camera_rot[1] = _args[cnt++].FloatValue;
		add_data.model_camera_rot[2] = _args[cnt++].FloatValue;
		((GDSFieldConfig)_param).m_NPCParamList.Add((int)add_data.id, add_data);
		return ScriptInterpreter.Result.OK;
	}

	//------------------
	// データ読み込みタグクラス.
	// グランドボス出現条件リスト.
	//------------------
	static private ScriptInterpreter.Result FIELD_GB_COND_LIST_BEG(object _param, ScriptArg[] _args) {	
		if(_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
		int num = _args[0].IntValue;
		if(num > 0) {
			GDSFieldConfig self = (GDSFieldConfig)_param;
			self.m_GrandBossConditonList.Setup(num);
			// m_gb_index starts at 0 only once a positive count is declared; until then it stays
			// -1 and FIELD_GB_COND drops its records.
			self.m_gb_index = 0;
		}
		return ScriptInterpreter.Result.OK;
	}
	//------------------
	// データ読み込みタグクラス.
	// グランドボス出現条件.
	//------------------
	static private ScriptInterpreter.Result FIELD_GB_COND(object _param, ScriptArg[] _args) {
		if(_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
		GDSFieldConfig self = (GDSFieldConfig) _param;
		if(self.m_gb_index != -1) {
			// Conditions are stored under consecutive indices 0, 1, 2 and so on in file order;
			// these are the positions that FIELD_POINT_REF_GB_COND arguments name.
			self.m_GrandBossConditonList.Add(self.m_gb_index, GDSExpression.Decode(_args[0].StringValue));
			self.m_gb_index++;
		}
		return ScriptInterpreter.Result.OK;
	}
}
