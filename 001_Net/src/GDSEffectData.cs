// エフェクトデータ管理クラス
public class GDSEffectData : GDSBase
{
	//------------------------------------------------
	// 構造体(public / struct)
	//------------------------------------------------

	// エフェクトデータ構造
	public class EffectDataInfo
	{
		public string		name = string.Empty;
		public string		path = string.Empty;
	}

	// エフェクトサブデータ構造
	public class EffectSubInfo
	{
		public string		name = string.Empty;
		public string		sub1 = string.Empty;
	}

	//------------------------------------------------
	// メンバー変数(private ... m_ を先頭に付ける)
	//------------------------------------------------
	private string							m_basePath = null;
	/// <summary>
	/// Keyed by effect name through Add(name, info); Search(name) looks entries up, and the
	/// list-begin tag calls Setup with the entry count.
	/// </summary>
	private Collection<EffectDataInfo>		m_effectDataTable = new Collection<EffectDataInfo>();
	/// <summary>
	/// Sub data keyed by name in the same way, filled by EFFECT_SUB_DATA tags.
	/// </summary>
	private Collection<EffectSubInfo>		m_effectSubTable = new Collection<EffectSubInfo>();

	//------------------------------------------------
	// プロパティ
	//------------------------------------------------

	// エフェクト基本パス
	public string basePath{ get {return m_basePath;} }
	// エフェクト名一覧
	public Collection<EffectDataInfo> EffectDataList { get { return m_effectDataTable; }}
	// エフェクトサブデータ名一覧
	public Collection<EffectSubInfo> EffectSubList { get { return m_effectSubTable; }}

	//==========================================
	// Method (オーバーライド)
	//==========================================
	/// <summary>
	/// GDSBaseの仮想関数用
	/// _asset_bytes …… テキストバイナリ（※ GDSBase クラスの Text プロパティで取得可能）
	/// </summary>
	public override void Build(byte[] _asset_bytes)
	{
		// Only the two tables are emptied; m_basePath keeps its old value unless the new script
		// sets it again.
		m_effectDataTable.Clear();
		m_effectSubTable.Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
	}

	/// <summary>
	/// Build メソッドで取得したデータのクリアを行います
	/// </summary>
	public override void Clear()
	{
		// The base path is left as it is; only the tables are emptied.
		EffectDataList.Clear();
		EffectSubList.Clear();
	}

	/// <summary>
	/// エフェクト名取得
	/// </summary>
	public EffectDataInfo SearchData(string _name)
	{
		return EffectDataList.Search(_name);
	}

	/// <summary>
	/// パスの変換
	/// </summary>
	public string	ConvDataPath(string _partsBasePath)
	{
		string	path = _partsBasePath;
		// Plain concatenation, e.g. base "Effect/" and part "fire/hit" give "Effect/fire/hit"; a
		// null base is treated as empty by string concatenation.
		return m_basePath + path;
	}

	/// <summary>
	/// パスの取得
	/// </summary>
	public string	SearchDataPath(string _name)
	{
		EffectDataInfo dataInfo = SearchData(_name);
		// Null, not an empty string, tells the caller that no entry has this name.
		if ( dataInfo == null ) { return null; }
		return ConvDataPath(dataInfo.path);
	}

	//==========================================
	// Static functions (Scriptタグ処理系)
	//==========================================
	private static ScriptInterpreter.Result EFFECT_DATA_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		// The first argument is the entry count that is passed to Setup.
		if ( _args.Length < 1 ) { return ScriptInterpreter.Result.Failure; }
		((GDSEffectData)_param).m_effectDataTable.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result EFFECT_DATA_BASE_PATH(object _param, ScriptArg[] _args)
	{
		if ( _args.Length < 1 ) { return ScriptInterpreter.Result.Failure; }
		GDSEffectData effectData = (GDSEffectData)_param;
		// If the script gives the tag more than once, the last value wins.
		effectData.m_basePath = _args[0].StringValue;
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result EFFECT_DATA_DATA(object _param, ScriptArg[] _args)
	{
		if ( _args.Length < 2 ) { return ScriptInterpreter.Result.Failure; }
		GDSEffectData effectData = (GDSEffectData)_param;
		EffectDataInfo dataInfo = new EffectDataInfo();
		dataInfo.name = _args[0].StringValue;
		dataInfo.path = _args[1].StringValue;
		// Stored under its name so SearchData and SearchDataPath can find it.
		effectData.m_effectDataTable.Add(dataInfo.name, dataInfo);
		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// サブデータ取得
	/// </summary>
	public EffectSubInfo SearchSub(string _name)
	{
		// Returns whatever the collection's Search returns for a missing name.
		return EffectSubList.Search(_name);
	}

	private static ScriptInterpreter.Result EFFECT_SUB_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if ( _args.Length < 1 ) { return ScriptInterpreter.Result.Failure; }
		((GDSEffectData)_param).m_effectSubTable.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result EFFECT_SUB_DATA(object _param, ScriptArg[] _args)
	{
		if ( _args.Length < 2 ) { return ScriptInterpreter.Result.Failure; }
		GDSEffectData effectData = (GDSEffectData)_param;
		EffectSubInfo dataInfo = new EffectSubInfo();
		dataInfo.name = _args[0].StringValue;
		dataInfo.sub1 = _args[1].StringValue;
		// Stored under its name so SearchSub can find it.
		effectData.m_effectSubTable.Add(dataInfo.name, dataInfo);
		return ScriptInterpreter.Result.Success;
	}

	//==========================================
	// Static table (Scriptタグ処理系)
	//==========================================
	private static readonly ScriptInterpreter.Tag[]	SM_TAG_TABLE = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag(EFFECT_DATA_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(EFFECT_DATA_BASE_PATH),
		new ScriptInterpreter.Tag(EFFECT_DATA_DATA),
		new ScriptInterpreter.Tag(EFFECT_SUB_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(EFFECT_SUB_DATA),
	};

}
