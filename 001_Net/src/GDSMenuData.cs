/*
 * Keeps a table of menu entries, each holding a name, a relative path and a stationary flag,
 * loaded from script asset bytes and looked up by name. Build empties the table and passes the
 * bytes to ScriptInterpreter.Parse. Three tag handlers size the table, set the shared base path
 * and add entries, and Build then marks the instance as built. Clear empties the table and removes
 * that mark. A full path is the base path followed by an entry's path.
 */
using UnityEngine;

public class GDSMenuData : GDSBase
{
	public class MenuDataInfo
	{
		public string name = string.Empty;
		public string path = string.Empty;
		public bool is_stationary = false;
	}
	
	/// <summary>
	/// Becomes true once Build has finished parsing and false again after Clear.
	/// </summary>
	public bool IsBuilt { get; private set; }
	private string m_basePath = null;
	
	public string basePath
	{
		get
		{
			return m_basePath;
		}
	}
	
	private Collection<MenuDataInfo>	m_menuDataTable = new Collection<MenuDataInfo>();
	
	public Collection<MenuDataInfo> MenuDataList
	{
		get {
			return m_menuDataTable;
		}
	}
	
	private static readonly ScriptInterpreter.Tag[]
	SM_TAG_TABLE =
	{
		new ScriptInterpreter.Tag(MENU_DATA_DATA_LIST_BEG		) ,
		new ScriptInterpreter.Tag(MENU_DATA_BASE_PATH			) ,
		new ScriptInterpreter.Tag(MENU_DATA_DATA				) ,
	};
	
	public override void Build(byte[] _asset_bytes)
	{
		m_menuDataTable.Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
		IsBuilt = true;
	}
	
	public override void Clear()
	{
		m_menuDataTable.Clear();
		IsBuilt = false;
	}
	
	public MenuDataInfo SearchData(string _name)
	{
		return m_menuDataTable.Search(_name);
	}
	
	public string ConvDataPath(string _partsBasePath)
	{
		string partsPath = _partsBasePath;
		// No separator is inserted between the two parts, and a null base path concatenates as
		// empty.
		return m_basePath + partsPath;
	}
	
	public string SearchDataPath(string _name)
	{
		MenuDataInfo _minfo = SearchData(_name);
		// An unregistered name returns null instead of a path.
		if (_minfo == null) {
			return null;
		}
		return ConvDataPath(_minfo.path);
	}
	
	private static ScriptInterpreter.Result MENU_DATA_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMenuData gds = (GDSMenuData)_param;
		
		gds.m_menuDataTable.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result MENU_DATA_BASE_PATH(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMenuData gds = (GDSMenuData)_param;
		gds.m_basePath = _args[0].StringValue;
		
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result MENU_DATA_DATA(object _param, ScriptArg[] _args)
	{
		// Requires name, path and the stationary flag, in that order.
		if (_args.Length < 3) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSMenuData gds = (GDSMenuData)_param;
		MenuDataInfo info = new MenuDataInfo();
		
		info.name = _args[0].StringValue;
		info.path = _args[1].StringValue;
		info.is_stationary = _args[2].BoolValue;
		
		// Entries are keyed by name, the same key SearchData uses.
		gds.m_menuDataTable.Add(info.name, info);
		
		return ScriptInterpreter.Result.Success;
	}
}
