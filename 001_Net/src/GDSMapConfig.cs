/*
 * Holds the map configuration tables (fields, areas, maps, map files and their destination lists)
 * and derives map names, flag IDs and resource names and paths from them. Build clears the tables
 * and passes the asset bytes to ScriptInterpreter, which calls the static tag handlers with this
 * instance as their parameter. Each *_LIST_BEG handler sizes a list, and the item handlers then
 * add entries. Each REF handler attaches data to the area or map read most recently, through the
 * m_TmpLast* work fields. Because of this, destination lists must be parsed before any REF_DEST
 * tag that indexes into them.
 */
using System;
using UnityEngine;

/// <summary>
/// Entries are added only by the tag handlers during Build; the public getters return null, 0 or
/// string.Empty when an ID or file index does not resolve.
/// </summary>
public class GDSMapConfig : GDSBase
{
	//============================================================
	// 定数.
	//============================================================
	public enum MAP_TYPE
	{
		/// <summary>
		/// GetMapType returns ERROR for id 0, and for map ids whose last four digits are 3000 or
		/// more.
		/// </summary>
		ERROR		= -1,
		FIELD		=  0,
		AREA		=  1,
		TOWN		=  2,
		DUNGEON		=  3,
		STORY_HAUNT	=  4,
	}
	/// <summary>
	/// The value comes from the thousands digit of a map id, cast directly in MapBase.point_type,
	/// so the member order here fixes the digit meaning: 0 is TOWN, 1 is DUNGEON, 2 is STORY_HAUNT.
	/// </summary>
	public enum POINT_TYPE
	{
		TOWN,
		DUNGEON,
		STORY_HAUNT,
	}

	//============================================================
	// テーブル要素クラス宣言.
	//============================================================
	/// <summary>
	/// フィールドベース構造体.
	/// </summary>
	public class FieldBase
	{
		//============================
		// データ部.
		//============================
		public uint id;						// フィールドＩＤ.
		public string name_text_id;			// フィールド名文字列ＩＤ.
		public string file_name = string.Empty;	// アドレス変換テーブルのファイル名.
		//============================
		// 動的データ部.
		//============================
		private GDSText.Text name_text;		// フィールド名.

		/// <summary>
		/// The uint id is cast to int to form the key for the Collection; SearchFieldBase casts its
		/// argument the same way.
		/// </summary>
		public int key { get { return (int)id; } }

		public string GetName() { 
			// The text is looked up once and cached. If no text ID is given, the key is derived
			// from the id with two digits, so field 3 gives "map_f03". A failed lookup returns
			// null and leaves the cache empty, so the next call searches again.
			if (name_text == null) {
				string id = name_text_id;
				if(string.IsNullOrEmpty(id)) {
					id = "map_f" + this.id.ToString("00");
				}
				name_text = GameDataCommon.SystemText.SearchText(id);
				if (name_text == null) {
					return null;
				}
			}
			return name_text.m_text; 
		}
	};


	/// <summary>
	/// 接続先要素構造体.
	/// </summary>
	public class DestinationElement
	{
		//============================
		// データ部.
		//============================
		public string path = string.Empty;	// 次のマップで選択時に出現させるもののパス.
		public short pos_x;					// 座標X.
		public short pos_y;			 		// 同Y.
		public short width;					// 矩形横幅.
		public short height;				// 同縦幅.
		/// <summary>
		/// Holds bytes decoded by GDSExpression.Decode from the script; a null cond makes the
		/// element unconditional in DestinationInfo.GetElement.
		/// </summary>
		public byte[] cond;					// 条件.
		//============================
		// 動的データ部.
		//============================

		/// <summary>
		/// 座標ベクトル取得.
		/// </summary>
		/// <returns>座標ベクトル.</returns>
		public Vector2 GetPos(){
			// The stored Y is negated, so a stored (10, 40) becomes (10, -40).
			return new Vector2(pos_x, -pos_y);
		}

		/// <summary>
		/// サイズベクトル取得.
		/// </summary>
		/// <returns>サイズベクトル.</returns>
		public Vector2 GetSize(){
			return new Vector2(width, height);
		}
	};

	/// <summary>
	/// 接続情報構造体.
	/// </summary>
	public class DestinationInfo
	{
		//============================
		// データ部.
		//============================
		public DestinationElement[] elements;	// 接続先要素の配列.
		//============================
		// 動的データ部.
		//============================

		/// <summary>
		/// 接続先取得.
		/// </summary>
		/// <returns>接続先.</returns>
		public DestinationElement GetElement() { 
			// Returns the first element in array order whose condition passes, so earlier entries
			// take priority. It returns null when there are no elements or none pass.
			if (elements == null) {
				return null;
			}
			foreach (DestinationElement el in elements) {
				// A missing condition matches at once, without evaluating anything.
				if (el.cond == null) {
					return el;
				}
				// If evaluation fails, the element is skipped. If it succeeds, result slot 0
				// decides whether the element matches.
				if(!GameDataCommon.Expression.Calc(el.cond)){
					continue;
				}
				if(!GameDataCommon.Expression.GetResult(0)){
					continue;
				}
				return el;
			}
			return null;
		}
	};

	/// <summary>
	/// エリアベース構造体.
	/// </summary>
	public class AreaBase
	{
		//============================
		// データ部.
		//============================
		public uint id;						// エリアＩＤ.
		public string name_text_id;			// エリア名文字列ＩＤ.
		public DestinationInfo destInfo;	// 接続先.
		/// <summary>
		/// Stored as the string's GetHashCode value cast to uint, so it can only be compared with
		/// hashes made the same way.
		/// </summary>
		public uint dest_point_hash; // 接点フォーカス部Hash値.
		//============================
		// 動的データ部.
		//============================
		private GDSText.Text name_text;		// エリア名.

		public int key { get { return (int)id; } }
		/// <summary>
		/// An area id keeps its field id in the digits above the last two, so area 102 belongs to
		/// field 1.
		/// </summary>
		public uint field_id { get { return (id / 100); } }

		public string GetName() { 
			if (name_text == null) {
				string id = name_text_id;
				if(string.IsNullOrEmpty(id)) {
					// Derived keys use four digits, so area 102 gives "map_a0102".
					id = "map_a" + this.id.ToString("0000");
				}
				name_text = GameDataCommon.SystemText.SearchText(id);
				if (name_text == null) {
					return null;
				}
			}
			return name_text.m_text; 
		}
	};

	/// <summary>
	/// マップファイル構造体.
	/// </summary>
	public class MapFile
	{
		//============================
		// データ部.
		//============================
		public uint base_no;			// マップベースＮｏ.
		public string base_name;		// マップベース名.
		public string atlas_name;		// アトラス名.
		public string banner_name;		// バナー名.
		public string bg_name;			// 背景名.
		public string extra_name;		// エキストラ部名.
	}

	/// <summary>
	/// マップベース構造体.
	/// </summary>
	public class MapBase
	{
		//============================
		// データ部.
		//============================
		public uint id;						// マップＩＤ.
		public string name_text_id;			// マップ名文字列ＩＤ.
		public string open_flag_id;			// 開放フラグＩＤ.
		public string visit_flag_id;		// 訪問済みフラグＩＤ.
		public DestinationInfo destInfo;	// 接続先.
		public int file_index = -1;			// マップファイル配列のインデックス.
		//============================
		// 動的データ部.
		//============================
		private GDSText.Text name_text;		// マップ名.
		public string haunt_normal_map_id;
		public string haunt_boss_map_id;


		public int key { get { return (int)id; } }
		public bool is_dungeon { get { return(point_type != POINT_TYPE.TOWN); } }
		/// <summary>
		/// Example for map id 1021105: 1021105 / 1000 = 1021, and 1021 % 10 = 1, so the map is a
		/// DUNGEON. Any digit other than 0 makes is_dungeon true.
		/// </summary>
		public POINT_TYPE point_type{ get { return (POINT_TYPE)((int)(id / 1000) % 10); } }
		/// <summary>
		/// For the same id 1021105: field_id is 1, area_id is 102, map_base_id is 1021100 and
		/// spot_no is 5.
		/// </summary>
		public uint field_id { get { return (id / 1000000); } }
		public uint area_id { get { return (id / 10000); } }
		public uint map_base_id { get { return (id / 100)*100; } }
		public uint spot_no { get { return (id % 100); } }

		public string GetName() { 
			if (name_text == null) {
				string id = name_text_id;
				if(string.IsNullOrEmpty(id)) {
					// Derived keys pick "d" or "t" from is_dungeon and pad the id to eight digits,
					// so 1021105 gives "map_d01021105".
					id = "map_" + (is_dungeon ? "d" : "t") + this.id.ToString("00000000");
				}
				name_text = GameDataCommon.SystemText.SearchText(id);
				if (name_text == null) {
					return null;
				}
			}
			return name_text.m_text; 
		}

		public bool IsOpen(){
			// A map with a non-zero spot number is treated as open without any flag check; only
			// base maps (spot 0) read the local open flag.
			if(spot_no > 0){
				return true;
			}
			return GameDataCommon.FlagStatus.GetLocalBitFlag(GetOpenFlagID(), true);
		}
		public string GetOpenFlagID(){
			string id = open_flag_id;
			if(string.IsNullOrEmpty(id)) {
				// The open flag ID uses the same fallback pattern as the name key, with the prefix
				// "map_open_".
				id = "map_open_" + (is_dungeon ? "d" : "t") + this.id.ToString("00000000");
			}
			return id;
		}
		/// <summary>
		/// Unlike the open and visit IDs, this flag ID is always derived from the id and has no
		/// table override.
		/// </summary>
		public string GetCanVisitFlagID(){
			string id = string.Empty;
			id = "map_unlock_visit_" + (is_dungeon ? "d" : "t") + this.id.ToString("00000000");
			return id;
		}

		public bool IsVisit(){
			// Spot maps always report visited; only base maps read the global visit flag, with
			// false passed where IsOpen passes true.
			if(spot_no > 0){
				return true;
			}
			return GameDataCommon.FlagStatus.GetGlobalBitFlag(GetVisitFlagID(), false); 
		}
		public void SetVisit(bool _val){
			// Writes are ignored for spot maps, which keeps SetVisit consistent with IsVisit.
			if(spot_no > 0){
				return;
			}
			GameDataCommon.FlagStatus.SetGlobalBitFlag(GetVisitFlagID(), _val); 
		}
		private string GetVisitFlagID(){
			string id = visit_flag_id;
			if(string.IsNullOrEmpty(id)) {
				id = "map_visit_" + (is_dungeon ? "d" : "t") + this.id.ToString("00000000");
			}
			return id;
		}
	};


	//============================================================
	// メソッド.
	//============================================================
	public static MAP_TYPE GetMapType(uint _id)
	{
		MAP_TYPE type = MAP_TYPE.ERROR;
		// Since _id is unsigned, this branch is taken only for 0.
		if (_id <= 0) {
			type = MAP_TYPE.ERROR;
		} else if (_id < 100) {
			type = MAP_TYPE.FIELD;
		} else if (_id < 10000) {
			type = MAP_TYPE.AREA;
		} else {
			// Map ids are told apart by their last four digits. For 1021105, roi is 1105, which
			// gives DUNGEON. A roi of 3000 or more leaves ERROR.
			uint roi = (_id % 10000);
			if (roi < 1000) {
				type = MAP_TYPE.TOWN;
			} else if (roi < 2000) {
				type = MAP_TYPE.DUNGEON;
			} else if (roi < 3000) {
				type = MAP_TYPE.STORY_HAUNT;
			}
		}
		return type;
	}

	public static uint GetMapBaseID(uint _map_id)
	{
		// Field and area ids (below 10000) are returned unchanged; map ids have their last two
		// spot digits cleared, so 1021105 gives 1021100.
		if(_map_id < 10000){
			return _map_id;
		}
		return (_map_id / 100) * 100;
	}

	public static uint GetMapSpotNo(uint _map_id)
	{
		// Takes the last two digits, the same value as MapBase.spot_no.
		return (_map_id % 100);
	}

	//============================================================
	// 変数.
	//============================================================
	private Collection<FieldBase> m_FieldBaseList = new Collection<FieldBase>();
	/// <summary>
	/// Each table is exposed through the Collection's Array property.
	/// </summary>
	public FieldBase[] FieldBaseList { get { return m_FieldBaseList.Array; } }
	private Collection<AreaBase> m_AreaBaseList = new Collection<AreaBase>();
	public AreaBase[] AreaBaseList { get { return m_AreaBaseList.Array; } }
	private Collection<MapBase> m_MapBaseList = new Collection<MapBase>();
	public MapBase[] MapBaseList { get { return m_MapBaseList.Array; } }

	private MapFile[] m_MapFileList; 
	public MapFile[] MapFileList { get { return m_MapFileList; } }
	/// <summary>
	/// Counts the filled slots of m_MapFileList; GetMapFile checks bounds against this count, not
	/// the array length.
	/// </summary>
	private int m_MapFileListCnt;
	public int MapFileListCnt { get { return m_MapFileListCnt; } }
	

	//==============
	// ワーク.
	//==============
	private DestinationElement[] m_AreaDestElementList;
	private int m_AreaDestElementListCnt;
	private DestinationElement[] m_MapDestElementList;
	private int m_MapDestElementListCnt;
	private AreaBase m_TmpLastAreaBase;
	private MapBase m_TmpLastMapBase;
	private DestinationInfo m_TmpLastDestInfo;


	public FieldBase SearchFieldBase(uint _field_id)
	{
		// The id is cast to int to match the key form used by FieldBase.key.
		return m_FieldBaseList.Search((int)_field_id);
	}

	public AreaBase SearchAreaBase(uint _area_id)
	{
		return m_AreaBaseList.Search((int)_area_id);
	}

	public MapBase SearchMapBase(uint _map_id)
	{
		return m_MapBaseList.Search((int)_map_id);
	}

	public string GetMapName(uint _map_id)
	{
		// Picks the table by id range. FIELD and AREA ids use their own tables, and every other
		// type, ERROR included, is looked up in the map table.
		MAP_TYPE type = GetMapType(_map_id);
		if (type == MAP_TYPE.FIELD) {
			FieldBase f = this.SearchFieldBase(_map_id);
			if (f != null) {
				return f.GetName();
			}
		} else if (type == MAP_TYPE.AREA) {
			AreaBase a = this.SearchAreaBase(_map_id);
			if (a != null) {
				return a.GetName();
			}
		} else {
			MapBase m = this.SearchMapBase(_map_id);
			if (m != null) {
				return m.GetName();
			}
		}
		// An id that is not found gives string.Empty, but a found entry whose text is missing
		// gives null from GetName, so callers can see either value.
		return string.Empty;
	}

	public MapFile GetMapFile(int _index)
	{
		// The default file_index of -1, an index past the loaded count, or an empty table all give
		// null.
		if (_index < 0 || _index >= m_MapFileListCnt) {
			return null;
		}

		return m_MapFileList[_index];
	}

	public uint GetMapBaseNo(uint _map_id)
	{
		// Always clears the last two digits, even for ids below 10000, unlike GetMapBaseID. It
		// returns 0 when either the map or its file is missing.
		uint base_id = (_map_id / 100) * 100;
	
		MapBase map = this.SearchMapBase(base_id);
		if (map == null) {
			return 0;
		}
		
		MapFile file = GetMapFile(map.file_index);
		if (file == null) {
			return 0;
		}
		
		return file.base_no;
	}

	public string GetBaseFileName(MapBase _map)
	{
		if (_map == null) {
			return null;
		}
		
		MapFile file = GetMapFile(_map.file_index);
		if (file == null) {
			return null;
		}
		
		// If the file gives no base name, one is built from base_no: a dungeon with base_no 7
		// gives "dug007", and a town gives "town" plus base_no times ten, so 7 gives "town0070".
		if (string.IsNullOrEmpty(file.base_name)) {
			if (_map.is_dungeon) {
				return "dug" + file.base_no.ToString("000");
			} else {
				return "town" + (file.base_no * 10).ToString("0000");
			}
		}

		return file.base_name;
	}

	public string GetAtlasName(MapBase _map, string _suffix = "")
	{
		if (_map == null) {
			return null;
		}
		
		MapFile file = GetMapFile(_map.file_index);
		if (file == null) {
			return null;
		}
		
		// The dungeon fallback builds on GetBaseFileName, so it follows any base_name override.
		// The town fallback uses base_no directly, so base_no 7 gives "AtlasTown_007" plus the
		// suffix.
		if (string.IsNullOrEmpty(file.atlas_name)) {
			if (_map.is_dungeon) {
				return "Atlas_" + GetBaseFileName(_map) + _suffix;
			} else {
				return "AtlasTown_" + file.base_no.ToString("000") + _suffix;
			}
		}

		return file.atlas_name + _suffix;
	}

	public string GetAtlasPath(MapBase _map, string _suffix = "")
	{
		if (_map == null) {
			return null;
		}
		
		// The folder is chosen by is_dungeon; the file name comes from GetAtlasName with the same
		// suffix.
		if (_map.is_dungeon) {
			return "Menu/Dungeon/" + GetAtlasName(_map, _suffix) + ".prefab";
		} else {
			return "Menu/Town/" + GetAtlasName(_map, _suffix) + ".prefab";
		}
	}

	public string GetBannerAtlasName(MapBase _map, string _suffix = "")
	{
		if (_map == null) {
			return null;
		}
		
		MapFile file = GetMapFile(_map.file_index);
		if (file == null) {
			return null;
		}
		
		// The fallback applies when atlas_name is empty. Otherwise the same atlas_name that
		// GetAtlasName uses is returned. base_no 7 gives "Atlas_DugBanner007" or
		// "Atlas_TownBanner007".
		if (string.IsNullOrEmpty(file.atlas_name)) {
			if (_map.is_dungeon) {
				return "Atlas_DugBanner" + file.base_no.ToString("000") + _suffix;
			} else {
				return "Atlas_TownBanner" + file.base_no.ToString("000") + _suffix;
			}
		}

		return file.atlas_name + _suffix;
	}

	public string GetBannerAtlasPath(MapBase _map, string _suffix = "")
	{
		if (_map == null) {
			return null;
		}
		
		if (_map.is_dungeon) {
			return "Menu/Dungeon/Banner/" + GetBannerAtlasName(_map, _suffix) + ".atlas.prefab";
		} else {
			return "Menu/Town/Banner/" + GetBannerAtlasName(_map, _suffix) + ".atlas.prefab";
		}
	}

	public string GetBannerAtlasPath(int _field_id, string _suffix = "")
	{
		// Field id 0 gives null. Otherwise the field id times ten is padded to four digits, so
		// field 3 gives ".../Atlas_FieldBanner0030" plus the suffix and ".prefab".
		if (_field_id == 0) {
			return null;
		}
		
		return "Menu/Field/Banner/Atlas_FieldBanner" + (_field_id * 10).ToString("d4") + _suffix + ".prefab";
	}

	public string GetLoadBackAtlasName(MapBase _map, string _suffix = "")
	{
		if (_map == null) {
			return null;
		}
		
		MapFile file = GetMapFile(_map.file_index);
		if (file == null) {
			return null;
		}
		
		// The "Load" part comes before the suffix in the fallback names, so base_no 7 with suffix
		// "_a" gives "Atlas_dug007Load_a".
		if (string.IsNullOrEmpty(file.atlas_name)) {
			if (_map.is_dungeon) {
				return "Atlas_dug" + file.base_no.ToString("000") + "Load" + _suffix;
			} else {
				return "AtlasTown_" + file.base_no.ToString("000") + "Load" + _suffix;
			}
		}
		
		return file.atlas_name + _suffix;
	}

	public string GetLoadBackAtlasPath(MapBase _map, string _suffix = "")
	{
		return "Menu/Town/AtlasTown_001Load.prefab";
	}

	public string GetBannerName(MapBase _map)
	{
		if (_map == null) {
			return null;
		}
		
		MapFile file = GetMapFile(_map.file_index);
		if (file == null) {
			return null;
		}
		
		// With no explicit banner name, the base file name is used, so the banner shares the name
		// from GetBaseFileName.
		if (string.IsNullOrEmpty(file.banner_name)) {
			return GetBaseFileName(_map);
		}
		
		return file.banner_name;
	}

	public string GetBannerName(int _field_id)
	{
		// Uses the same ten-times, four-digit form as the field banner atlas path, so field 3
		// gives "field0030". There is no zero check here.
		return "field" + (_field_id * 10).ToString("d4");
	}

	public string GetBgName(MapBase _map)
	{
		if (_map == null) {
			return null;
		}
		
		MapFile file = GetMapFile(_map.file_index);
		if (file == null) {
			return null;
		}
		
		// The fallback appends "_bg" to the base file name, so "dug007" gives "dug007_bg".
		if (string.IsNullOrEmpty(file.bg_name)) {
			return GetBaseFileName(_map) + "_bg";
		}
		
		return file.bg_name;
	}

	public string GetExtraName(MapBase _map, string _suffix = "")
	{
		if (_map == null) {
			return null;
		}
		
		MapFile file = GetMapFile(_map.file_index);
		if (file == null) {
			return null;
		}
		
		// Only dungeons have a fallback extra name; a town with no extra_name gets null. The
		// suffix is appended in both non-null cases.
		if (string.IsNullOrEmpty(file.extra_name)) {
			if (_map.is_dungeon) {
				return GetBaseFileName(_map) + "_select" + _suffix;
			} else {
				return null;
			}
		}
		
		return file.extra_name + _suffix;
	}

	//============================================================
	// GDSBase.
	//============================================================
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first makes a rebuild replace the tables rather than add to them.
		Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
	}

	public override void Clear()
	{
		// The destination work arrays are not reset here; the next *_DEST_LIST_BEG with a positive
		// count replaces them.
		m_FieldBaseList.Clear();
		m_AreaBaseList.Clear();
		m_MapBaseList.Clear();
		m_MapFileList = null;
		m_MapFileListCnt = 0;
		m_TmpLastMapBase = null;
	}

	//============================================================
	// スクリプトインタプリタタグ群.
	//============================================================
	private static readonly ScriptInterpreter.Tag[] s_tag = {
		new ScriptInterpreter.Tag(FIELD_BASE_LIST_BEG),
		new ScriptInterpreter.Tag(FIELD_BASE),
		new ScriptInterpreter.Tag("FIELD_BASE_LIST_END", GDSBase._DUMMY_FUNC),
		
		new ScriptInterpreter.Tag(AREA_DEST_LIST_BEG),
		new ScriptInterpreter.Tag(AREA_DEST),
		new ScriptInterpreter.Tag("AREA_DEST_LIST_END", GDSBase._DUMMY_FUNC),
		
		new ScriptInterpreter.Tag(AREA_BASE_LIST_BEG),
		new ScriptInterpreter.Tag(AREA_BASE),
		new ScriptInterpreter.Tag("AREA_BASE_LIST_END", GDSBase._DUMMY_FUNC),
		new ScriptInterpreter.Tag(AREA_BASE_REF_DEST),
		
		new ScriptInterpreter.Tag(MAP_FILE_LIST_BEG),
		new ScriptInterpreter.Tag(MAP_FILE),
		new ScriptInterpreter.Tag("MAP_FILE_LIST_END", GDSBase._DUMMY_FUNC),
		
		new ScriptInterpreter.Tag(MAP_DEST_LIST_BEG),
		new ScriptInterpreter.Tag(MAP_DEST),
		new ScriptInterpreter.Tag("MAP_DEST_LIST_END", GDSBase._DUMMY_FUNC),
		
		new ScriptInterpreter.Tag(MAP_BASE_LIST_BEG),
		new ScriptInterpreter.Tag(MAP_BASE),
		new ScriptInterpreter.Tag(MAP_BASE_REF_FILE),
		new ScriptInterpreter.Tag("MAP_BASE_LIST_END", GDSBase._DUMMY_FUNC),
		new ScriptInterpreter.Tag(MAP_BASE_REF_DEST),
	};

	//==================================================
	// フィールドベースメモリ確保.
	//==================================================
	private static ScriptInterpreter.Result FIELD_BASE_LIST_BEG(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}
		
		// A count of zero or less skips Setup, so the list keeps whatever state Clear left.
		int count = _args[0].IntValue;
		
		if (count > 0) {
			GDSMapConfig th = (GDSMapConfig)_param;
			th.m_FieldBaseList.Setup(count);
		}
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// フィールドベースセット.
	//==================================================
	private static ScriptInterpreter.Result FIELD_BASE(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 3) {
			return ScriptInterpreter.Result.Failure;
		}
		
		FieldBase data = new FieldBase();
		// The id is read as an int and cast to uint, and the record is keyed by casting it back to
		// int.
		data.id				= (uint)_args[0].IntValue;
		data.name_text_id	= _args[1].StringValue;
		// The third argument fills file_name, which this class stores but does not read.
		data.file_name		= _args[2].StringValue;
		
		GDSMapConfig th = (GDSMapConfig)_param;
		th.m_FieldBaseList.Add(data.key, data);
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// エリアベースメモリ確保.
	//==================================================
	private static ScriptInterpreter.Result AREA_BASE_LIST_BEG(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}
		
		int count = _args[0].IntValue;
		
		if (count > 0) {
			GDSMapConfig th = (GDSMapConfig)_param;
			th.m_AreaBaseList.Setup(count);
		}
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// エリアベースセット.
	//==================================================
	private static ScriptInterpreter.Result AREA_BASE(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMapConfig th = (GDSMapConfig)_param;
		AreaBase data = new AreaBase();
		int i = 0;
		// Unlike FIELD_BASE, the id is read with UIntValue directly.
		data.id				= _args[i++].UIntValue;
		data.name_text_id	= _args[i++].StringValue;
		// The third argument is optional; without it, dest_point_hash stays 0.
		if(i<_args.Length){
			data.dest_point_hash= (uint)_args[i++].StringValue.GetHashCode();
		}
		
		// Recorded so that a following AREA_BASE_REF_DEST tag attaches its destinations to this
		// area.
		th.m_TmpLastAreaBase = data;
		th.m_AreaBaseList.Add(data.key, data);
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// エリアベースに前回読み込んだ接続情報を代入.
	//==================================================
	private static ScriptInterpreter.Result AREA_BASE_REF_DEST(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMapConfig th = (GDSMapConfig)_param;
		DestinationInfo data = new DestinationInfo();
		
		// The arguments are a start index and a count into the area destination work array. For
		// example, top 4 and cnt 2 take elements 4 and 5. The elements are shared by reference,
		// not copied.
		int top = _args[0].IntValue;
		int cnt = _args[1].IntValue;
		
		data.elements = new DestinationElement[cnt];
		for (int i=0;i<cnt;++i) {
			data.elements[i] = th.m_AreaDestElementList[top+i];
		}
		
		// If no AREA_BASE has been read yet, the built info is discarded.
		if(th.m_TmpLastAreaBase != null) {
			th.m_TmpLastAreaBase.destInfo = data;
		}
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// マップファイルメモリ確保.
	//==================================================
	private static ScriptInterpreter.Result MAP_FILE_LIST_BEG(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}
		
		int count = _args[0].IntValue;
		
		// Allocates a fresh array and resets the fill count; the position of each later MAP_FILE
		// entry becomes the file_index that maps refer to.
		if (count > 0) {
			GDSMapConfig th = (GDSMapConfig)_param;
			th.m_MapFileList = new MapFile[count];
			th.m_MapFileListCnt = 0;
		}
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// マップファイルセット.
	//==================================================
	private static ScriptInterpreter.Result MAP_FILE(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 6) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMapConfig th = (GDSMapConfig)_param;
		
		// Rejects more entries than the count declared in MAP_FILE_LIST_BEG, which stops the parse
		// with Failure.
		if(th.m_MapFileListCnt >= th.m_MapFileList.Length){
			return ScriptInterpreter.Result.Failure;
		}
		
		System.Diagnostics.Debug.Assert(th.m_MapFileList != null);
		
		MapFile data = new MapFile();
		data.base_no 		= (uint)_args[0].IntValue;
		data.base_name 		= _args[1].StringValue;
		data.atlas_name		= _args[2].StringValue;
		data.banner_name	= _args[3].StringValue;
		data.bg_name		= _args[4].StringValue;
		data.extra_name		= _args[5].StringValue;
		
		// Stores the entry at the current count, then increments it, so entries keep their script
		// order.
		th.m_MapFileList[th.m_MapFileListCnt++] = data;
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// マップベースメモリ確保.
	//==================================================
	private static ScriptInterpreter.Result MAP_BASE_LIST_BEG(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}
		
		int count = _args[0].IntValue;
		
		if (count > 0) {
			GDSMapConfig th = (GDSMapConfig)_param;
			// As with the other base lists, a count of zero or less skips Setup.
			th.m_MapBaseList.Setup(count);
		}
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// マップベースセット.
	//==================================================
	private static ScriptInterpreter.Result MAP_BASE(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 4) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMapConfig th = (GDSMapConfig)_param;
		MapBase data = new MapBase();
		data.id							= (uint)_args[0].IntValue;
		data.name_text_id				= _args[1].StringValue;
		data.open_flag_id				= _args[2].StringValue;
		data.visit_flag_id				= _args[3].StringValue;
		// The fifth and sixth arguments are optional; without them, the haunt map id fields stay
		// null.
		if(_args.Length > 4){
			data.haunt_normal_map_id	= _args[4].StringValue;
		}
		if(_args.Length > 5){
			data.haunt_boss_map_id		= _args[5].StringValue;
		}
		
		th.m_MapBaseList.Add(data.key, data);
		// Recorded so that the following MAP_BASE_REF_FILE and MAP_BASE_REF_DEST tags apply to
		// this map.
		th.m_TmpLastMapBase = data;
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// マップベースに前回読み込んだファイルインデックスを設定.
	//==================================================
	private static ScriptInterpreter.Result MAP_BASE_REF_FILE(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMapConfig th = (GDSMapConfig)_param;
		
		if(th.m_TmpLastMapBase != null) {
			// The index refers to m_MapFileList, so it must be below the number of MAP_FILE
			// entries parsed; otherwise GetMapFile returns null for this map.
			th.m_TmpLastMapBase.file_index		= _args[0].IntValue;
		}
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// マップベースに前回読み込んだ接続情報を代入.
	//==================================================
	private static ScriptInterpreter.Result MAP_BASE_REF_DEST(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMapConfig th = (GDSMapConfig)_param;
		DestinationInfo data = new DestinationInfo();
		
		// Works like AREA_BASE_REF_DEST but reads from the map destination work array and writes
		// to the last MapBase. It requires a MAP_BASE to have been read before it.
		int top = _args[0].IntValue;
		int cnt = _args[1].IntValue;
		
		data.elements = new DestinationElement[cnt];
		for (int i=0;i<cnt;++i) {
			data.elements[i] = th.m_MapDestElementList[top+i];
		}
		
		th.m_TmpLastMapBase.destInfo = data;
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// エリア接続先メモリ確保.
	//==================================================
	private static ScriptInterpreter.Result AREA_DEST_LIST_BEG(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}
		
		int count = _args[0].IntValue;
		
		if (count > 0) {
			GDSMapConfig th = (GDSMapConfig)_param;
			// A positive count replaces the work array and restarts indexing at 0, so REF_DEST
			// indexes count from the start of the most recent list.
			th.m_AreaDestElementList = new DestinationElement[count];
			th.m_AreaDestElementListCnt = 0;
		}
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// エリア接続先セット.
	//==================================================
	private static ScriptInterpreter.Result AREA_DEST(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 6) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMapConfig th = (GDSMapConfig)_param;
		
		// Entries beyond the declared count stop the parse with Failure.
		if(th.m_AreaDestElementListCnt >= th.m_AreaDestElementList.Length){
			return ScriptInterpreter.Result.Failure;
		}
		
		System.Diagnostics.Debug.Assert(th.m_AreaDestElementList != null);
		
		DestinationElement data = new DestinationElement();
		data.path			= _args[0].StringValue;
		// Coordinates and sizes are cast to short, so the script values must fit in 16 bits.
		data.pos_x			= (short)_args[1].IntValue;
		data.pos_y			= (short)_args[2].IntValue;
		data.width			= (short)_args[3].IntValue;
		data.height			= (short)_args[4].IntValue;
		// The condition string is decoded now and evaluated later, each time
		// DestinationInfo.GetElement runs.
		data.cond			= GDSExpression.Decode(_args[5].StringValue);
		
		th.m_AreaDestElementList[th.m_AreaDestElementListCnt++] = data;
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// マップ接続先メモリ確保.
	//==================================================
	private static ScriptInterpreter.Result MAP_DEST_LIST_BEG(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}
		
		int count = _args[0].IntValue;
		
		if (count > 0) {
			GDSMapConfig th = (GDSMapConfig)_param;
			// Same as the area list: the array is replaced and the count restarts at 0.
			th.m_MapDestElementList = new DestinationElement[count];
			th.m_MapDestElementListCnt = 0;
		}
		
		return ScriptInterpreter.Result.Success;
	}

	//==================================================
	// マップ接続先セット.
	//==================================================
	private static ScriptInterpreter.Result MAP_DEST(System.Object _param, ScriptArg[] _args)
	{
		if (_args.Length < 6) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMapConfig th = (GDSMapConfig)_param;
		
		// Entries beyond the declared count stop the parse with Failure.
		if(th.m_MapDestElementListCnt >= th.m_MapDestElementList.Length){
			return ScriptInterpreter.Result.Failure;
		}
		
		System.Diagnostics.Debug.Assert(th.m_MapDestElementList != null);
		
		DestinationElement data = new DestinationElement();
		data.path			= _args[0].StringValue;
		data.pos_x			= (short)_args[1].IntValue;
		data.pos_y			= (short)_args[2].IntValue;
		data.width			= (short)_args[3].IntValue;
		data.height			= (short)_args[4].IntValue;
		// Decoded in the same way as AREA_DEST, so map and area destinations share one condition
		// format.
		data.cond			= GDSExpression.Decode(_args[5].StringValue);
		
		th.m_MapDestElementList[th.m_MapDestElementListCnt++] = data;
		
		return ScriptInterpreter.Result.Success;
	}

}
