/*
 * Holds the map hierarchy of fields, areas and map spots, parsed from a tagged script asset, and
 * derives text IDs, open and visit flag IDs and asset file names from numeric IDs. Build clears
 * the tables and passes the bytes, this object and the s_tag table to ScriptInterpreter.Parse.
 * Each tag handler casts _param back to GDSMapConfig and fills the field, area and map
 * collections, the MapFile array or one of two pools of destination elements. Handlers that attach
 * data to an entry act on the most recently parsed entry, so the asset's line order matters. After
 * parsing, lookups go through the Search methods, and name getters fall back to IDs built from the
 * numeric ID when the data leaves a field empty.
 */
using System;
using UnityEngine;

public class GDSMapConfig : GDSBase
{
	//==============================================================================
	// インナークラス
	//==============================================================================

	// マップタイプ
	public enum MAP_TYPE
	{
		/// <summary>
		/// GetMapType returns this only for an ID of 0.
		/// </summary>
		ERROR = -1,

		FIELD = 0,
		AREA,
		TOWN,
		DUNGEON,
		STORY_HAUNT,
	}

	// 目的地タイプ
	public enum POINT_TYPE
	{
		/// <summary>
		/// Values match the thousands digit of a map ID, which MapBase.point_type reads. TOWN (0)
		/// is the only value that is_dungeon treats as a town.
		/// </summary>
		TOWN = 0,
		DUNGEON,
		STORY_HAUNT,
	}

	// フィールドデータ
	public class FieldBase
	{
		/// <summary>
		/// GetMapType treats IDs 1 to 99 as fields, so only those reach SearchFieldBase through
		/// GetMapName.
		/// </summary>
		public uint id;
		public string name_text_id;
		public string file_name = string.Empty;

		//----------

		private GDSText.Text name_text = null;

		//----------

		public int key
		{
			get
			{
				return (int)id;
			}
		}

		/// <summary>
		/// Looks the text up once and caches the GDSText.Text. With no name_text_id, the ID is
		/// built from the two-digit field ID, so id 3 gives "map_f03". A failed lookup returns null
		/// and leaves the cache empty, so the search runs again on the next call.
		/// </summary>
		public string GetName()
		{
			if (name_text == null)
			{
				string textID = name_text_id;
				if (string.IsNullOrEmpty(textID))
				{
					textID = "map_f" + id.ToString("00");
				}
				name_text = GameDataManager.SystemText.SearchText(textID);
				if (name_text == null)
				{
					return null;
				}
			}
			return name_text.m_text;
		}
	}

	// 目的地の座標情報
	public class DestinationElement
	{
		public short pos_x;
		public short pos_y;
		public short width;
		public short height;

		//----------

		public Vector2 GetPos()
		{
			// The y value is negated, so a stored position (10, 40) yields Vector2(10, -40).
			// GetSize returns width and height as stored.
			return new Vector2(pos_x, -pos_y);
		}

		public Vector2 GetSize()
		{
			return new Vector2(width, height);
		}
	}

	// 目的地の情報
	public class DestinationInfo
	{
		/// <summary>
		/// Set from the optional path argument of an AREA_BASE or MAP_BASE line. elements is filled
		/// later by the REF_DEST line that follows.
		/// </summary>
		public string path;
		/// <summary>
		/// Holds references taken from the shared area or map pool, not copies, so two infos can
		/// hold the same element objects.
		/// </summary>
		public DestinationElement[] elements;
	}

	// エリアデータ
	public class AreaBase
	{
		public uint id;
		public string name_text_id;
		public DestinationInfo destInfo;

		private GDSText.Text name_text = null;

		//----------

		public int key
		{
			get
			{
				return (int)id;
			}
		}

		/// <summary>
		/// フィールドのID
		/// </summary>
		public uint field_id
		{
			get
			{
				// An area ID holds its field ID above its last two digits, so area 102 belongs to
				// field 1.
				return id / 100;
			}
		}

		/// <summary>
		/// Uses the same caching and retry as FieldBase.GetName. The fallback ID uses four digits,
		/// so area 102 gives "map_a0102".
		/// </summary>
		public string GetName()
		{
			if (name_text == null)
			{
				string textID = name_text_id;
				if (string.IsNullOrEmpty(textID))
				{
					textID = "map_a" + id.ToString("0000");
				}
				name_text = GameDataManager.SystemText.SearchText(textID);
				if (name_text == null)
				{
					return null;
				}
			}
			return name_text.m_text;
		}
	}

	// マップファイル情報
	public class MapFile
	{
		public uint base_no; //< この値を使用してバナー画像ファイル名などを決定する
		public string base_name; //< マップの絵ファイル名
		public string atlas_name; //< アトラス名
		public string banner_name; //< バナー名
		public string bg_name; //< 背景名
		public string extra_name; //< エクストラ名
	}

	// マップデータ
	public class MapBase
	{
		public uint id;
		public string name_text_id;
		public string open_flag_id;
		public string visit_flag_id;
		public DestinationInfo destInfo;

		private GDSText.Text name_text = null;

		/// <summary>
		/// Index into m_MapFileList, set by MAP_BASE_REF_FILE. The default -1 makes GetMapFile
		/// return null, so the file-name getters return null for a map that has no file line.
		/// </summary>
		public int file_index = -1;

		/// <summary>
		/// Cached flag indices. A value of -1 means the index has not been looked up yet.
		/// </summary>
		private short open_flag_index = -1;
		private short visit_flag_index = -1;

		//----------

		public int key
		{
			get
			{
				return (int)id;
			}
		}

		public bool is_dungeon
		{
			get
			{
				// True for both DUNGEON and STORY_HAUNT, because only TOWN is excluded.
				return (point_type != POINT_TYPE.TOWN);
			}
		}

		/// <summary>
		/// ポイントタイプを取得する
		/// </summary>
		public POINT_TYPE point_type
		{
			get
			{
				// A map ID is read as decimal digit groups. For 1021001, (1021001 / 1000) % 10 =
				// 1, which is DUNGEON.
				return (POINT_TYPE)((id / 1000) % 10);
			}
		}

		/// <summary>
		/// フィールドのID
		/// </summary>
		public uint field_id
		{
			get
			{
				// For 1021001 the field is 1. For the same ID, area_id gives 102, map_base_id
				// gives 1021000 and spot_no gives 1.
				return id / 1000000;
			}
		}

		/// <summary>
		/// エリアのID
		/// </summary>
		public uint area_id
		{
			get
			{
				return id / 10000;
			}
		}

		/// <summary>
		/// マップ本体のID
		/// </summary>
		public uint map_base_id
		{
			get
			{
				// Clears the last two digits with integer division, so 1021003 becomes 1021000.
				return id / 100 * 100;
			}
		}

		/// <summary>
		/// マップ本体でのスポットのID
		/// </summary>
		public uint spot_no
		{
			get
			{
				return id % 100;
			}
		}

		public string GetName()
		{
			if (name_text == null)
			{
				string textID = name_text_id;
				if (string.IsNullOrEmpty(textID))
				{
					// The fallback ID uses the d or t letter and eight digits, so dungeon 1021001
					// gives "map_d01021001".
					textID = "map_" + ((is_dungeon) ? "d" : "t") + id.ToString("00000000");
				}
				name_text = GameDataManager.SystemText.SearchText(textID);
				if (name_text == null)
				{
					return null;
				}
			}
			return name_text.m_text;
		}

		/// <summary>
		/// Every map counts as open while DebugParam.MapPointLock is off. Otherwise a map is open
		/// when spot_no is above 0. Only a map whose ID ends in 00 reads its local bit flag, found
		/// through the cached index.
		/// </summary>
		public bool IsOpen()
		{
			if (!DebugParam.MapPointLock)
			{
				return true;
			}
			if (spot_no > 0) //< 連動型マップは常にtrue
			{
				return true;
			}
			return PlayDataManager.FlagStatus.GetLocalBitFlagByIndex(GetOpenFlagIndex());
		}

		/// <summary>
		/// A non-empty open_flag_id from the data wins. Otherwise the ID is built like the name ID,
		/// so dungeon 1021001 gives "map_open_d01021001".
		/// </summary>
		public string GetOpenFlagID()
		{
			string flagID = open_flag_id;
			if (string.IsNullOrEmpty(flagID))
			{
				flagID = "map_open_" + ((is_dungeon) ? "d" : "t") + id.ToString("00000000");
			}
			return flagID;
		}

		/// <summary>
		/// Resolves the flag index from its name once and stores it in a short. If the search
		/// returns a negative value, the cache stays unset and the search runs again on the next
		/// call.
		/// </summary>
		private int GetOpenFlagIndex()
		{
			if (open_flag_index < 0)
			{
				open_flag_index = (short)GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, GetOpenFlagID());
			}
			return open_flag_index;
		}

		/// <summary>
		/// Unlike the other flag getters, this never reads a data field. The ID is always built
		/// from the prefix, the d or t letter and the eight-digit map ID.
		/// </summary>
		public string GetCanVisitFlagID()
		{
			string flagID = string.Empty;
			{
				flagID = "map_unlock_visit_" + ((is_dungeon) ? "d" : "t") + id.ToString("00000000");
			}
			return flagID;
		}

		/// <summary>
		/// Follows the same pattern as IsOpen, but it is gated by DebugParam.MapNewUse and reads a
		/// global bit flag instead of a local one.
		/// </summary>
		public bool IsVisit()
		{
			if (!DebugParam.MapNewUse)
			{
				return true;
			}
			if (spot_no > 0) //< 連動型マップは常にtrue
			{
				return true;
			}
			return PlayDataManager.FlagStatus.GetGlobalBitFlagByIndex(GetVisitFlagIndex());
		}

		/// <summary>
		/// Writes the global flag that IsVisit reads. With MapNewUse off, or on a spot map, the
		/// call does nothing; these are the same cases in which IsVisit reports true without
		/// reading the flag.
		/// </summary>
		public void SetVisit(bool _val)
		{
			if (!DebugParam.MapNewUse)
			{
				return;
			}
			if (spot_no > 0) //< 連動型マップはなにもしない
			{
				return ;
			}
			PlayDataManager.FlagStatus.SetGlobalBitFlagByIndex(GetVisitFlagIndex(), _val);
		}



		/// <summary>
		/// A non-empty visit_flag_id from the data wins. Otherwise town 1020000 gives
		/// "map_visit_t01020000".
		/// </summary>
		private string GetVisitFlagID()
		{
			string flagID = visit_flag_id;
			if (string.IsNullOrEmpty(flagID))
			{
				flagID = "map_visit_" + ((is_dungeon) ? "d" : "t") + id.ToString("00000000");
			}
			return flagID;
		}


		private int GetVisitFlagIndex()
		{
			if (visit_flag_index < 0)
			{
				visit_flag_index = (short)GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.GLOBAL_BIT, GetVisitFlagID());
			}
			return visit_flag_index;
		}
	}

	//==============================================================================
	// パブリックメンバ変数
	//==============================================================================

	public FieldBase[] FieldBaseList
	{
		get
		{
			return m_FieldBaseList.Array;
		}
	}

	public AreaBase[] AreaBaseList
	{
		get
		{
			return m_AreaBaseList.Array;
		}
	}

	public MapBase[] MapBaseList
	{
		get
		{
			return m_MapBaseList.Array;
		}
	}

	/// <summary>
	/// The array is sized by the count on the list line, so it can be longer than MapFileListCnt.
	/// Iterate only up to MapFileListCnt. The array is null after Clear.
	/// </summary>
	public MapFile[] MapFileList
	{
		get
		{
			return m_MapFileList;
		}
	}

	public int MapFileListCnt
	{
		get
		{
			return m_MapFileListCnt;
		}
	}

	//==============================================================================
	// パブリックメンバ関数
	//==============================================================================

	/// <summary>
	/// フィールドデータを探す
	/// </summary>
	/// <param name="_field_id">フィールドID</param>
	/// <returns>フィールドデータ or null(not found)</returns>
	public FieldBase SearchFieldBase(uint _field_id)
	{
		// The ID is cast to int to match the key under which FIELD_BASE added the entry.
		return m_FieldBaseList.Search((int)_field_id);
	}

	/// <summary>
	/// エリアデータを探す
	/// </summary>
	/// <param name="_area_id">エリアID</param>
	/// <returns>エリアデータ or null(not found)</returns>
	public AreaBase SearchAreaBase(uint _area_id)
	{
		return m_AreaBaseList.Search((int)_area_id);
	}

	/// <summary>
	/// マップデータを探す
	/// </summary>
	/// <param name="_map_id">マップID</param>
	/// <returns>マップデータ or null(not found)</returns>
	public MapBase SearchMapBase(uint _map_id)
	{
		return m_MapBaseList.Search((int)_map_id);
	}

	/// <summary>
	/// マップタイプを取得する
	/// </summary>
	/// <param name="_id">ID</param>
	/// <returns>マップタイプ or MAP_TYPE.ERROR(_idが0)</returns>
	public static MAP_TYPE GetMapType(uint _id)
	{
		// Because the ID is unsigned, this test only catches 0.
		if (_id <= 0)
		{
			return MAP_TYPE.ERROR;
		}
		if (_id < 100)
		{
			return MAP_TYPE.FIELD;
		}
		if (_id < 10000)
		{
			return MAP_TYPE.AREA;
		}
		// IDs of 10000 and above are classified by their last four digits. 1020005 leaves 5, a
		// town; 1021001 leaves 1001, a dungeon; 1022000 leaves 2000, a story haunt.
		uint remainder = _id % 10000;
		if (remainder < 1000)
		{
			return MAP_TYPE.TOWN;
		}
		if (remainder < 2000)
		{
			return MAP_TYPE.DUNGEON;
		}
		// それ以降は連動型
		return MAP_TYPE.STORY_HAUNT;
	}

	/// <summary>
	/// マップ本体のIDを取得する
	/// </summary>
	/// <param name="_map_id">マップID</param>
	/// <returns>マップ本体のID</returns>
	public static uint GetMapBaseID(uint _map_id)
	{
		// Drops the spot number in the last two digits, giving the same value as
		// MapBase.map_base_id. For example, 1021003 becomes 1021000.
		return _map_id / 100 * 100;
	}

	/// <summary>
	/// マップの名前を取得する
	/// </summary>
	/// <param name="_map_id">マップID</param>
	/// <returns>マップの名前 or string.Empty(_map_idに該当なし)</returns>
	public string GetMapName(uint _map_id)
	{
		// Picks the table from GetMapType, and ERROR (ID 0) falls through to the map table.
		// string.Empty means no entry was found, while null means an entry exists but its text
		// lookup failed.
		MAP_TYPE type = GetMapType(_map_id);
		if (type == MAP_TYPE.FIELD)
		{
			FieldBase field = SearchFieldBase(_map_id);
			if (field != null)
			{
				return field.GetName();
			}
		}
		else if (type == MAP_TYPE.AREA)
		{
			AreaBase area = SearchAreaBase(_map_id);
			if (area != null)
			{
				return area.GetName();
			}
		}
		else
		{
			MapBase map = SearchMapBase(_map_id);
			if (map != null)
			{
				return map.GetName();
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// マップファイルを取得する
	/// </summary>
	/// <param name="_index">マップファイルの添字値</param>
	/// <returns>マップファイル or nulL(範囲外)</returns>
	public MapFile GetMapFile(int _index)
	{
		// Bounds are checked against the parsed count, not the array length, so slots that were
		// never filled count as out of range.
		if ((_index < 0) || (_index >= m_MapFileListCnt))
		{
			return null;
		}
		return m_MapFileList[_index];
	}

	/// <summary>
	/// マップの基本番号取得
	/// </summary>
	/// <param name="_map_id">マップID</param>
	/// <returns>マップで定義した画像ファイル等の基本番号</returns>
	public uint GetMapBaseNo(uint _map_id)
	{
		// A spot map shares the file of its base map, so 1021003 is looked up as 1021000. Any
		// missing link returns 0, which a caller cannot tell apart from a real base_no of 0.
		uint baseID = _map_id / 100 * 100;
		MapBase mapBase = SearchMapBase(baseID);
		if (mapBase == null)
		{
			return 0;
		}
		MapFile mapFile = GetMapFile(mapBase.file_index);
		if (mapFile == null)
		{
			return 0;
		}
		return mapFile.base_no;
	}

	/// <summary>
	/// マップのファイル名を取得
	/// </summary>
	/// <param name="_map">マップ情報</param>
	/// <returns>ファイル名, nullはMapFile取得できず注意</returns>
	public string GetBaseFileName(MapBase _map)
	{
		if (_map == null)
		{
			return null;
		}
		MapFile mapFile = GetMapFile(_map.file_index);
		if (mapFile == null)
		{
			return null;
		}
		// Without a base_name, the name comes from base_no. base_no 7 gives "dug007" for a dungeon
		// and "town0070" for a town, whose number is multiplied by 10 first.
		if (string.IsNullOrEmpty(mapFile.base_name))
		{
			if (_map.is_dungeon)
			{
				return "dug" + mapFile.base_no.ToString("000");
			}
			else
			{
				return "town" + (mapFile.base_no * 10).ToString("0000");
			}
		}
		return mapFile.base_name;
	}

	/// <summary>
	/// マップのアトラス名を取得
	/// </summary>
	/// <param name="_map">マップ情報</param>
	/// <param name="_suffix">アトラス名の後に付く文字列, default:空</param>
	/// <returns>アトラス名, nullはMapFile取得できず注意</returns>
	public string GetAtlasName(MapBase _map, string _suffix = "")
	{
		if (_map == null)
		{
			return null;
		}
		MapFile mapFile = GetMapFile(_map.file_index);
		if (mapFile == null)
		{
			return null;
		}
		// A default dungeon atlas wraps the base file name, as in "Atlas_dug007", while a town
		// uses the three-digit base_no, as in "AtlasTown_007". The suffix is appended in every
		// non-null case, including when atlas_name comes from the data.
		if (string.IsNullOrEmpty(mapFile.atlas_name))
		{
			if (_map.is_dungeon)
			{
				return "Atlas_" + GetBaseFileName(_map) + _suffix;
			}
			else
			{
				return "AtlasTown_" + mapFile.base_no.ToString("000") + _suffix;
			}
		}
		return mapFile.atlas_name + _suffix;
	}

	/// <summary>
	/// マップのアトラスパスを取得
	/// </summary>
	/// <param name="_map">マップ情報</param>
	/// <param name="_suffix">アトラス名の後に付く文字列, default:空</param>
	/// <returns>アトラスパス, nullはMapFile取得できず注意</returns>
	public string GetAtlasPath(MapBase _map, string _suffix = "")
	{
		if (_map == null)
		{
			return null;
		}
		// If GetAtlasName returns null, string concatenation treats it as empty, so the result is
		// "Menu/Dungeon/.prefab" rather than null. Only a null map returns null.
		if (_map.is_dungeon)
		{
			return "Menu/Dungeon/" + GetAtlasName(_map, _suffix) + ".prefab";
		}
		return "Menu/Town/" + GetAtlasName(_map, _suffix) + ".prefab";
	}

	/// <summary>
	/// マップのバナーアトラス名を取得
	/// </summary>
	/// <param name="_map">マップ情報</param>
	/// <param name="_suffix">アトラス名の後に付く文字列, default:空</param>
	/// <returns>バナーアトラス名, nullはMapFile取得できず注意</returns>
	public string GetBannerAtlasName(MapBase _map, string _suffix = "")
	{
		if (_map == null)
		{
			return null;
		}
		MapFile mapFile = GetMapFile(_map.file_index);
		if (mapFile == null)
		{
			return null;
		}
		// The override checked here is atlas_name, not banner_name. A file with atlas_name set
		// therefore returns the same string as GetAtlasName does with that suffix. Default names
		// follow the pattern "Atlas_DugBanner007".
		if (string.IsNullOrEmpty(mapFile.atlas_name))
		{
			if (_map.is_dungeon)
			{
				return "Atlas_DugBanner" + mapFile.base_no.ToString("000") + _suffix;
			}
			return "Atlas_TownBanner" + mapFile.base_no.ToString("000") + _suffix;
		}
		return mapFile.atlas_name + _suffix;
	}

	/// <summary>
	/// マップのバナーアトラスパスを取得
	/// </summary>
	/// <param name="_map">マップ情報</param>
	/// <param name="_suffix">アトラス名の後に付く文字列, default:空</param>
	/// <returns>バナーアトラスパス, nullはMapFile取得できず注意</returns>
	public string GetBannerAtlasPath(MapBase _map, string _suffix = "")
	{
		if (_map == null)
		{
			return null;
		}
		if (_map.is_dungeon)
		{
			return "Menu/Dungeon/Banner/" + GetBannerAtlasName(_map, _suffix) + ".atlas.prefab";
		}
		return "Menu/Town/Banner/" + GetBannerAtlasName(_map, _suffix) + ".atlas.prefab";
	}

	/// <summary>
	/// マップのロード背景アトラス名を取得
	/// </summary>
	/// <param name="_map">マップ情報</param>
	/// <param name="_suffix">アトラス名の後に付く文字列, default:空</param>
	/// <returns>ロード背景アトラス名, nullはMapFile取得できず注意</returns>
	public string GetLoadBackAtlasName(MapBase _map, string _suffix = "")
	{
		if (_map == null)
		{
			return null;
		}
		MapFile mapFile = GetMapFile(_map.file_index);
		if (mapFile == null)
		{
			return null;
		}
		// Default names put the suffix after "Load": base_no 7 gives "Atlas_dug007Load" or
		// "AtlasTown_007Load". An atlas_name from the data is returned without "Load".
		if (string.IsNullOrEmpty(mapFile.atlas_name))
		{
			if (_map.is_dungeon)
			{
				return "Atlas_dug" + mapFile.base_no.ToString("000") + "Load" + _suffix;
			}
			else
			{
				return "AtlasTown_" + mapFile.base_no.ToString("000") + "Load" + _suffix;
			}
		}
		return mapFile.atlas_name + _suffix;
	}

	/// <summary>
	/// マップのロード背景アトラスパスを取得
	/// </summary>
	/// <param name="_map">マップ情報</param>
	/// <param name="_suffix">アトラス名の後に付く文字列, default:空</param>
	/// <returns>ロード背景アトラスパス</returns>
	public string GetLoadBackAtlasPath(MapBase _map, string _suffix = "")
	{
		return "Menu/Town/AtlasTown_001Load.prefab";
	}

	/// <summary>
	/// マップにリンクしたバナーの名前を取得
	/// </summary>
	/// <param name="_map">マップ情報</param>
	/// <returns>バナーの名前, nullはMapFile取得できず注意</returns>
	public string GetBannerName(MapBase _map)
	{
		if (_map == null)
		{
			return null;
		}
		MapFile mapFile = GetMapFile(_map.file_index);
		if (mapFile == null)
		{
			return null;
		}
		if (string.IsNullOrEmpty(mapFile.banner_name))
		{
			// The fallback is never null here, because GetBaseFileName finds the same map file
			// that was just found.
			return GetBaseFileName(_map);
		}
		return mapFile.banner_name;
	}

	/// <summary>
	/// マップにリンクした背景の名前を取得
	/// </summary>
	/// <param name="_map">マップ情報</param>
	/// <returns>背景の名前, nullはMapFile取得できず注意</returns>
	public string GetBgName(MapBase _map)
	{
		if (_map == null)
		{
			return null;
		}
		MapFile mapFile = GetMapFile(_map.file_index);
		if (mapFile == null)
		{
			return null;
		}
		if (string.IsNullOrEmpty(mapFile.bg_name))
		{
			// With default names, base_no 7 on a dungeon gives "dug007_bg".
			return GetBaseFileName(_map) + "_bg";
		}
		return mapFile.bg_name;
	}

	/// <summary>
	/// マップにリンクしたエクストラ画像の名前を取得
	/// </summary>
	/// <param name="_map">マップ情報</param>
	/// <param name="_suffix">マップのエクストラ画像名の後に付く文字列, default:空</param>
	/// <returns>エクストラ画像の名前, nullはMapFile取得できず注意</returns>
	public string GetExtraName(MapBase _map, string _suffix = "")
	{
		if (_map == null)
		{
			return null;
		}
		MapFile mapFile = GetMapFile(_map.file_index);
		if (mapFile == null)
		{
			return null;
		}
		// A town with no extra_name returns null, just as a missing map file does, so null alone
		// does not tell the two cases apart. A dungeon defaults to a name such as "dug007_select"
		// plus the suffix.
		if (string.IsNullOrEmpty(mapFile.extra_name))
		{
			if (_map.is_dungeon)
			{
				return GetBaseFileName(_map) + "_select" + _suffix;
			}
			return null;
		}
		return mapFile.extra_name + _suffix;
	}

	/// <summary>
	/// 構築
	/// </summary>
	/// <param name="_asset_bytes">構築の元になるアセットのバイナリ</param>
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing comes first because the handlers append to the collections and set the
		// parse-time cursors. Parse receives this object, and every handler casts its _param back
		// to GDSMapConfig.
		Clear();

		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
	}

	/// <summary>
	/// 構築前の状態に戻す
	/// </summary>
	public override void Clear()
	{
		// The destination pools and m_TmpLastDestInfo keep their values here. A DEST_LIST_BEG line
		// with a positive count replaces a pool.
		m_FieldBaseList.Clear();
		m_AreaBaseList.Clear();
		m_MapBaseList.Clear();
		m_MapFileList = null;
		m_MapFileListCnt = 0;

		m_TmpLastMapBase = null;
	}

	//==============================================================================
	// プライベートメンバ変数
	//==============================================================================

	private Collection<FieldBase> m_FieldBaseList = new Collection<FieldBase>();
	private Collection<AreaBase> m_AreaBaseList = new Collection<AreaBase>();
	private Collection<MapBase> m_MapBaseList = new Collection<MapBase>();

	private MapFile[] m_MapFileList;
	private int m_MapFileListCnt;

	/// <summary>
	/// Flat pools of destination elements. A REF_DEST line takes a run of references out of a pool
	/// by start index and count.
	/// </summary>
	private DestinationElement[] m_AreaDestElementList;
	private int m_AreaDestElementListCnt;

	private DestinationElement[] m_MapDestElementList;
	private int m_MapDestElementListCnt;

	//----------

	private MapBase m_TmpLastMapBase = null;
	/// <summary>
	/// Area and map entries share this cursor, and it is updated only when an entry has a path
	/// argument. A REF_DEST line after an entry without a path therefore fills the info of an
	/// earlier entry.
	/// </summary>
	private DestinationInfo m_TmpLastDestInfo = null;

	///==============================================================================
	// プライベートメンバ定数(スクリプト解析用)
	//==============================================================================

	private readonly static ScriptInterpreter.Tag[] s_tag = {
		new ScriptInterpreter.Tag(FIELD_BASE_LIST_BEG),
		new ScriptInterpreter.Tag(FIELD_BASE),
		new ScriptInterpreter.Tag("FIELD_BASE_LIST_END", _DUMMY_FUNC),
		//----------
		new ScriptInterpreter.Tag(AREA_DEST_LIST_BEG),
		new ScriptInterpreter.Tag(AREA_DEST),
		new ScriptInterpreter.Tag("AREA_DEST_LIST_END", _DUMMY_FUNC),
		new ScriptInterpreter.Tag(AREA_BASE_LIST_BEG),
		new ScriptInterpreter.Tag(AREA_BASE),
		new ScriptInterpreter.Tag("AREA_BASE_LIST_END", _DUMMY_FUNC),
		new ScriptInterpreter.Tag(AREA_BASE_REF_DEST),
		//----------
		new ScriptInterpreter.Tag(MAP_FILE_LIST_BEG),
		new ScriptInterpreter.Tag(MAP_FILE),
		new ScriptInterpreter.Tag("MAP_FILE_LIST_END", _DUMMY_FUNC),
		new ScriptInterpreter.Tag(MAP_DEST_LIST_BEG),
		new ScriptInterpreter.Tag(MAP_DEST),
		new ScriptInterpreter.Tag("MAP_DEST_LIST_END", _DUMMY_FUNC),
		new ScriptInterpreter.Tag(MAP_BASE_LIST_BEG),
		new ScriptInterpreter.Tag(MAP_BASE),
		new ScriptInterpreter.Tag(MAP_BASE_REF_FILE),
		new ScriptInterpreter.Tag("MAP_BASE_LIST_END", _DUMMY_FUNC),
		new ScriptInterpreter.Tag(MAP_BASE_REF_DEST),
	};

	/// <summary>
	/// A count of 0 or less skips Setup. FIELD_BASE lines still call Add afterwards.
	/// </summary>
	private static ScriptInterpreter.Result FIELD_BASE_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int count = _args[0].IntValue;
		if (count > 0)
		{
			GDSMapConfig own = (GDSMapConfig)_param;
			own.m_FieldBaseList.Setup(count);
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Expects an id, a name text ID and a file name, and returns Failure with fewer than three
	/// arguments. The id is read as an int and cast to uint.
	/// </summary>
	private static ScriptInterpreter.Result FIELD_BASE(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 3)
		{
			return ScriptInterpreter.Result.Failure;
		}

		FieldBase data = new FieldBase();

		data.id		= (uint)_args[0].IntValue;
		data.name_text_id	= _args[1].StringValue;
		data.file_name		= _args[2].StringValue;

		GDSMapConfig own = (GDSMapConfig)_param;
		own.m_FieldBaseList.Add(data.key, data);

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result AREA_BASE_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int count = _args[0].IntValue;
		if (count > 0)
		{
			GDSMapConfig own = (GDSMapConfig)_param;
			own.m_AreaBaseList.Setup(count);
		}

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result AREA_BASE(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSMapConfig own = (GDSMapConfig)_param;

		AreaBase data = new AreaBase();

		data.id			= (uint)_args[0].IntValue;
		data.name_text_id	= _args[1].StringValue;

		// The optional third argument creates a DestinationInfo and makes it the target of the
		// next AREA_BASE_REF_DEST line.
		if (_args.Length >= 3)
		{
			data.destInfo = new DestinationInfo();
			data.destInfo.path = _args[2].StringValue;

			own.m_TmpLastDestInfo = data.destInfo;
		}

		own.m_AreaBaseList.Add(data.key, data);

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Copies count references starting at index from the area pool, so the AREA_DEST lines must
	/// come before this line. For example, index 4 with count 3 takes pool slots 4, 5 and 6.
	/// </summary>
	private static ScriptInterpreter.Result AREA_BASE_REF_DEST(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSMapConfig own = (GDSMapConfig)_param;
		if (own.m_TmpLastDestInfo != null)
		{
			int index = _args[0].IntValue;
			int count = _args[1].IntValue;
			own.m_TmpLastDestInfo.elements = new DestinationElement[count];
			for (int i = 0; i < count; i++)
			{
				own.m_TmpLastDestInfo.elements[i] = own.m_AreaDestElementList[index + i];
			}
		}

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result MAP_FILE_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int count = _args[0].IntValue;
		if (count > 0)
		{
			GDSMapConfig own = (GDSMapConfig)_param;
			own.m_MapFileList = new MapFile[count];
			own.m_MapFileListCnt = 0;
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// The array slot each MAP_FILE line fills is the file_index that MAP_BASE_REF_FILE later
	/// stores, so the order of MAP_FILE lines defines file indices.
	/// </summary>
	private static ScriptInterpreter.Result MAP_FILE(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 6)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSMapConfig own = (GDSMapConfig)_param;
		// A line beyond the announced count returns Failure instead of growing the array.
		if (own.m_MapFileListCnt >= own.m_MapFileList.Length)
		{
			return ScriptInterpreter.Result.Failure;
		}

		MapFile data = new MapFile();

		data.base_no		= (uint)_args[0].IntValue;
		data.base_name		= _args[1].StringValue;
		data.atlas_name		= _args[2].StringValue;
		data.banner_name	= _args[3].StringValue;
		data.bg_name		= _args[4].StringValue;
		data.extra_name = _args[5].StringValue;

		own.m_MapFileList[own.m_MapFileListCnt++] = data;

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result MAP_BASE_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int count = _args[0].IntValue;
		if (count > 0)
		{
			GDSMapConfig own = (GDSMapConfig)_param;
			own.m_MapBaseList.Setup(count);
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Requires an id, a name text ID, an open flag ID and a visit flag ID. An empty flag ID falls
	/// back to a derived ID in MapBase. Every map entry becomes m_TmpLastMapBase, but only one with
	/// a fifth path argument becomes m_TmpLastDestInfo.
	/// </summary>
	private static ScriptInterpreter.Result MAP_BASE(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 4)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSMapConfig own = (GDSMapConfig)_param;

		MapBase data = new MapBase();

		data.id = (uint)_args[0].IntValue;
		data.name_text_id	= _args[1].StringValue;
		data.open_flag_id = _args[2].StringValue;
		data.visit_flag_id = _args[3].StringValue;
		
		if (_args.Length >= 5)
		{
			data.destInfo = new DestinationInfo();
			data.destInfo.path = _args[4].StringValue;

			own.m_TmpLastDestInfo = data.destInfo;
		}

		own.m_MapBaseList.Add(data.key, data);

		own.m_TmpLastMapBase = data;

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Sets file_index on the most recent MAP_BASE entry. A MapBase that is never followed by this
	/// line keeps -1 and has no file.
	/// </summary>
	private static ScriptInterpreter.Result MAP_BASE_REF_FILE(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSMapConfig own = (GDSMapConfig)_param;
		if (own.m_TmpLastMapBase != null)
		{
			own.m_TmpLastMapBase.file_index = _args[0].IntValue;
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Slices the same way as AREA_BASE_REF_DEST, but from the map pool that MAP_DEST lines fill.
	/// </summary>
	private static ScriptInterpreter.Result MAP_BASE_REF_DEST(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSMapConfig own = (GDSMapConfig)_param;
		if (own.m_TmpLastDestInfo != null)
		{
			int index = _args[0].IntValue;
			int count = _args[1].IntValue;
			own.m_TmpLastDestInfo.elements = new DestinationElement[count];
			for (int i = 0; i < count; i++)
			{
				own.m_TmpLastDestInfo.elements[i] = own.m_MapDestElementList[index + i];
			}
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// A positive count allocates a new pool and restarts filling at slot 0.
	/// </summary>
	private static ScriptInterpreter.Result AREA_DEST_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int count = _args[0].IntValue;
		if (count > 0)
		{
			GDSMapConfig own = (GDSMapConfig)_param;
			own.m_AreaDestElementList = new DestinationElement[count];
			own.m_AreaDestElementListCnt = 0;
		}

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result AREA_DEST(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSMapConfig own = (GDSMapConfig)_param;
		if (own.m_AreaDestElementListCnt >= own.m_AreaDestElementList.Length)
		{
			return ScriptInterpreter.Result.Failure;
		}

		DestinationElement data = new DestinationElement();

		data.pos_x	= (short)_args[0].IntValue;
		data.pos_y	= (short)_args[1].IntValue;

		// Width and height are optional. With only two or three arguments they keep their default
		// of 0.
		if (_args.Length >= 4)
		{
			data.width	= (short)_args[2].IntValue;
			data.height = (short)_args[3].IntValue;
		}

		own.m_AreaDestElementList[own.m_AreaDestElementListCnt++] = data;

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result MAP_DEST_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int count = _args[0].IntValue;
		if (count > 0)
		{
			GDSMapConfig own = (GDSMapConfig)_param;
			own.m_MapDestElementList = new DestinationElement[count];
			own.m_MapDestElementListCnt = 0;
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Uses the same argument layout as AREA_DEST and fills the map pool that MAP_BASE_REF_DEST
	/// reads.
	/// </summary>
	private static ScriptInterpreter.Result MAP_DEST(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSMapConfig own = (GDSMapConfig)_param;
		if (own.m_MapDestElementListCnt >= own.m_MapDestElementList.Length)
		{
			return ScriptInterpreter.Result.Failure;
		}

		DestinationElement data = new DestinationElement();

		data.pos_x	= (short)_args[0].IntValue;
		data.pos_y	= (short)_args[1].IntValue;

		if (_args.Length >= 4)
		{
			data.width = (short)_args[2].IntValue;
			data.height = (short)_args[3].IntValue;
		}

		own.m_MapDestElementList[own.m_MapDestElementListCnt++] = data;

		return ScriptInterpreter.Result.Success;
	}

}
