/*
 * Loads map and picking-object path tables from script asset bytes and turns names into full
 * paths. Build passes the bytes to ScriptInterpreter.Parse with a tag table, and each tag handler
 * receives this instance as _param. List-begin tags size a table, base-path tags set a shared
 * prefix, and data tags add named entries. SearchDataPath and GetPickingObjectPath return the
 * matching prefix followed by an entry's stored path. Picking entries hold four paths per map;
 * blank slots and unregistered maps fall back to the entry named "default".
 */
using System;

/// <summary>
///  / GDSマップ情報データ
/// </summary>
public class GDSMapData : GDSBase
{
	/// <summary>
	/// / マップデータ情報の構造体
	/// </summary>
	public class MapDataInfo
	{
		/// <summary>
		///  / マップ名
		/// </summary>
		public string name = string.Empty;
		/// <summary>
		///  / マップパス
		/// </summary>
		public string path = string.Empty;
	}

	/// <summary>
	/// / ピッキング情報の構造体
	/// </summary>
	public class MapPickDataInfo
	{
		/// <summary>
		///  / ピッキングパス
		/// </summary>
		public string[] pathArray = null;
		/// <summary>
		///  / ピッキング名前
		/// </summary>
		public string name = string.Empty;
	}
	/// <summary>
	/// Each picking entry holds exactly this many paths. MAP_PICK_DATA_DATA reads this many
	/// arguments after the name, so _type_index in GetPickingObjectPath is expected to be 0 to 3.
	/// </summary>
	private const int PICK_TYPE_MAX_NUM = 4;	
	
	/// <summary>
	/// / デフォルトのピッキング情報
	/// </summary>
	private MapPickDataInfo			m_defaultPickData = null;
	/// <summary>
	/// Prefix set by the MAP_DATA_BASE_PATH tag and prepended by ConvDataPath. It stays null until
	/// that tag is parsed.
	/// </summary>
	private string					m_basePath = null;
	/// <summary>
	/// Prefix set by the MAP_PICK_DATA_BASE_PATH tag and prepended to every path that
	/// GetPickingObjectPath returns.
	/// </summary>
	private string 					m_basePathPick = null;
	
	/// <summary>
	/// マップ・パスの取得
	/// </summary>
	public string basePath
	{
		get
		{
			return m_basePath;
		}
	}
	/// <summary>
	/// / 登録マップのテーブル
	/// </summary>
	private Collection<MapDataInfo>	m_mapDataTable = new Collection<MapDataInfo>();
	public Collection<MapDataInfo> MapDataList
	{
		get 
		{
			return m_mapDataTable;
		}
	}
	
	/// <summary>
	/// ピッキング・パスの取得
	/// </summary>
	public string basePathPick
	{
		get
		{
			return m_basePathPick;
		}
	}
	/// <summary>
	/// / 登録ピッキングのテーブル
	/// </summary>
	private Collection<MapPickDataInfo>	m_mapPickDataTable = new Collection<MapPickDataInfo>();
	
	public Collection<MapPickDataInfo> MapPickDataList
	{
		get 
		{
			return m_mapPickDataTable;
		}
	}
    /// <summary>
    /// Looks up the map's picking entry by name and picks one of its four paths. A map with no
    /// entry logs an error and uses the "default" entry kept in m_defaultPickData.
    /// </summary>
    public string GetPickingObjectPath(string _map_id , int _type_index)
    {
   	    MapPickDataInfo _data = m_mapPickDataTable.Search(_map_id);

   	    if(_data == null)
   	    {
        	UnityEngine.Debug.LogError(_map_id + " does not define Pick Object Data.");
   	    	_data = m_defaultPickData;
        }

    	// For example, with basePathPick "Pick/" and pathArray[2] "box", a _type_index of 2
    	// returns "Pick/box".
    	return basePathPick + _data.pathArray[_type_index];
    }	
	/// <summary>
	/// / マップ設定
	/// </summary>
	private static readonly ScriptInterpreter.Tag[]
	SM_TAG_TABLE =
	{
		new ScriptInterpreter.Tag(MAP_DATA_DATA_LIST_BEG		) ,
		new ScriptInterpreter.Tag(MAP_DATA_BASE_PATH		) ,
		new ScriptInterpreter.Tag(MAP_DATA_DATA				) ,
		new ScriptInterpreter.Tag(MAP_PICK_DATA_DATA_LIST_BEG		) ,
		new ScriptInterpreter.Tag(MAP_PICK_DATA_BASE_PATH		) ,
		new ScriptInterpreter.Tag(MAP_PICK_DATA_DATA				) ,
	};

	/// <summary>
	/// / ビルド化.
	/// </summary>
	public override void Build(byte[] _asset_bytes)
	{
		m_mapDataTable.Clear();
		// Parse calls the handlers below with this instance as _param, so they can write its
		// private tables and prefixes.
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
	}

	/// <summary>
	/// / クリア.
	/// </summary>
	public override void Clear()
	{
		// マップリストクリア
		m_mapDataTable.Clear();
	}

	/// <summary>
	/// / データ検索
	/// </summary>
	public MapDataInfo SearchData(string _name)
	{
		return m_mapDataTable.Search(_name);
	}

	/// <summary>
	/// / パス変換
	/// </summary>
	public string ConvDataPath(string _partsBasePath)
	{
		string partsPath = _partsBasePath;
		// Plain concatenation with no separator inserted, so the base path must carry any trailing
		// separator. A null base path concatenates as empty.
		return m_basePath + partsPath;
	}

    /// <summary>
    /// / パス取得 ;
    /// </summary>
    public string SearchDataPath(string _name)
    {
	    MapDataInfo	_minfo = SearchData(_name);
	    // A null result means the name was never registered, and callers get null instead of a
	    // path.
	    if(_minfo == null)
	    {
		    return null;
	    }
	    return ConvDataPath(_minfo.path);
    }
	
	/// マップ集合ビルド開始
	private static ScriptInterpreter.Result MAP_DATA_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		// A list-begin tag without its count argument is rejected and leaves the table unsized.
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		// パラメータ取得
		GDSMapData gds = (GDSMapData)_param;
		
		// リスト数変更と一時メモリ領域確保
		gds.m_mapDataTable.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	/// マップ集合情報
	private static ScriptInterpreter.Result MAP_DATA_BASE_PATH(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
	
		// パラメータ取得
		GDSMapData gds = (GDSMapData)_param;
		// The prefix is stored exactly as written in the asset; ConvDataPath adds nothing between
		// it and an entry's path.
		gds.m_basePath = _args[0].StringValue;

		return ScriptInterpreter.Result.Success;
	}

	/// マップ情報
	private static ScriptInterpreter.Result MAP_DATA_DATA(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		// パラメータ取得
		GDSMapData gds = (GDSMapData)_param;
		MapDataInfo info = new MapDataInfo();
		
		// データ追加
		info.name = _args[0].StringValue;
		info.path = _args[1].StringValue;
		// Entries are keyed by name, which is the key SearchData looks up.
		gds.m_mapDataTable.Add(info.name, info);
		
		return ScriptInterpreter.Result.Success;
	}
	
	/// マップピッキング集合ビルド開始
	private static ScriptInterpreter.Result MAP_PICK_DATA_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		// パラメータ取得
		GDSMapData gds = (GDSMapData)_param;
		
		// リスト数変更と一時メモリ領域確保
		gds.m_mapPickDataTable.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	/// マップピッキング集合情報
	private static ScriptInterpreter.Result MAP_PICK_DATA_BASE_PATH(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
	
		// パラメータ取得
		GDSMapData gds = (GDSMapData)_param;
		gds.m_basePathPick = _args[0].StringValue;

		return ScriptInterpreter.Result.Success;
	}
	
	/// マップピッキング情報
	private static ScriptInterpreter.Result MAP_PICK_DATA_DATA(object _param, ScriptArg[] _args)
	{
		// Requires the name plus one path for each of the four picking types.
		if(_args.Length < 5)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		// パラメータ取得
		GDSMapData gds = (GDSMapData)_param;
		MapPickDataInfo info = new MapPickDataInfo();
		
		// データ追加
		info.name = _args[0].StringValue;
		info.pathArray = new string[PICK_TYPE_MAX_NUM];
		// The entry named "default" is stored only in m_defaultPickData and is not added to the
		// table. It serves as the fallback for blank slots and for unregistered maps.
		if(info.name == "default")
		{
			// Default paths are copied as written, including empty ones.
			for(int i=0; i<PICK_TYPE_MAX_NUM; i++)
			{
				info.pathArray[i] = _args[ 1 + i ].StringValue;
			}
			gds.m_defaultPickData = info;
		} else {
			for(int i=0; i<PICK_TYPE_MAX_NUM; i++)
			{
				string _path_str = null;
	   	   		_path_str = _args[ 1 + i ].StringValue;
	 			
				// Blank slots are filled from the default entry, so the "default" line must be
				// parsed before any entry that leaves a slot empty. For example, arguments
				// ("m01","a","","c","d") give a, default[1], c, d.
				if (string.IsNullOrEmpty(_path_str))
				{
					_path_str = gds.m_defaultPickData.pathArray[i];
				}  
				info.pathArray[i] = _path_str;
			}
			
			// Keyed by map name, matching the lookup in GetPickingObjectPath.
			gds.m_mapPickDataTable.Add(info.name, info);
		}
		
		return ScriptInterpreter.Result.Success;
	}
}
