/// <summary>
/// Effect data.
/// </summary>
public class GDSEffectData : GDSBase
{
	/// <summary>
	/// Effect data.
	/// </summary>
	public class EffectDataInfo
	{
		public string		name = string.Empty;
		public string		path = string.Empty;
	}

	/// <summary>
	/// Effect sub data.
	/// </summary>
	public class EffectSubInfo
	{
		public string		name = string.Empty;
		public string		sub1 = string.Empty;
	}

	//------------------------------------------------------------------

	// タグの定義
	private static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[]
	{
		// マスター
		new ScriptInterpreter.Tag(EFFECT_DATA_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(EFFECT_DATA_BASE_PATH),
		new ScriptInterpreter.Tag(EFFECT_DATA_DATA),
		new ScriptInterpreter.Tag(EFFECT_SUB_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(EFFECT_SUB_DATA),
	};

	/// <summary>
	/// マスターテーブル.
	/// </summary>
	private string m_basePath;
	/// <summary>
	/// Entries are keyed by name; what happens to a duplicate name or a missing name is left to
	/// GDSBase.Collection.
	/// </summary>
	private GDSBase.Collection<EffectDataInfo> m_effectDataTable = new GDSBase.Collection<EffectDataInfo>();
	private GDSBase.Collection<EffectSubInfo> m_effectSubTable = new GDSBase.Collection<EffectSubInfo>();

	/// <summary>
	/// BasePath.
	/// </summary>
	/// <value>The base path.</value>
	public string basePath
	{
		get
		{
			return m_basePath;
		}
	}

	/// <value>The effect data info list.</value>
	public GDSBase.Collection<EffectDataInfo> EffectDataList
	{
		get
		{
			return m_effectDataTable;
		}
	}

	/// <value>The effect data info list.</value>
	public GDSBase.Collection<EffectSubInfo> EffectSubList
	{
		get
		{
			return m_effectSubTable;
		}
	}
	
	/// <summary>
	/// 構築.
	/// </summary>
	/// <param name="_asset_bytes">Asset bytes.</param>
	public override void Build(byte[] _asset_bytes)
	{
		// Unlike the other fields, the base path is not reset here or in Clear, so an asset
		// without a base path tag keeps the previous one.
		m_effectDataTable.Clear();
		m_effectSubTable.Clear();
		
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
	}
	
	/// <summary>
	/// クリア.
	/// </summary>
	public override void Clear()
	{
		m_effectDataTable.Clear();
		m_effectSubTable.Clear();
	}
	
	/// <summary>
	/// EffectDataInfoを検索して返す.
	/// </summary>
	/// <returns>EffectDataInfo</returns>
	/// <param name="_name">Name.</param>
	public EffectDataInfo SearchData(string _name)
	{
		return m_effectDataTable.Search(_name);
	}

	/// <summary>
	/// エフェクトパスの変換.
	/// </summary>
	/// <returns>The data path.</returns>
	/// <param name="_partsBasePath">Parts base path.</param>
	public string ConvDataPath(string _partsBasePath)
	{
		string parts_id = _partsBasePath;

		// The two parts are joined with no separator, so the base path must supply its own
		// trailing '/'.
		return m_basePath + parts_id;
	}
	
	/// <summary>
	/// エフェクトパスを検索して返す.
	/// </summary>
	/// <returns>The data path.</returns>
	/// <param name="_name">Name.</param>
	public string SearchDataPath(string _name)
	{
		EffectDataInfo result = SearchData(_name);
		if (result == null)
		{
			// Returns null when the name is not found, rather than an empty string; callers must
			// check for null.
			return null;
		}

		return ConvDataPath(result.path);
	}

	/// <summary>
	/// エフェクトサブ情報見取得.
	/// </summary>
	/// <returns>サブ情報.</returns>
	/// <param name="_name">Name.</param>
	public EffectSubInfo SearchSub(string _name)
	{
		return m_effectSubTable.Search(_name);
	}

	/// <summary>
	/// エフェクトデータのリストの分だけ場所を取っておくよ.
	/// </summary>
	/// <param name="param">Parameter.</param>
	/// <param name="args">Arguments.</param>
	private static ScriptInterpreter.Result EFFECT_DATA_DATA_LIST_BEG(object param, ScriptArg[] args)
	{
		if (args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		int num = args[0].IntValue;
		((GDSEffectData)param).m_effectDataTable.Setup(num);

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// ベースパスをぶち込んで～☆.
	/// </summary>
	/// <param name="_param">Parameter.</param>
	/// <param name="_args">Arguments.</param>
	private static ScriptInterpreter.Result EFFECT_DATA_BASE_PATH(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSEffectData data = (GDSEffectData)_param;
		data.m_basePath = _args[0].StringValue;

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// EffectDataInfoっていうデータの構造体にパラメータを入れます.
	/// </summary>
	/// <param name="_param">Parameter.</param>
	/// <param name="_args">Arguments.</param>
	private static ScriptInterpreter.Result EFFECT_DATA_DATA(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSEffectData data = (GDSEffectData)_param;
		EffectDataInfo list = new EffectDataInfo();

		list.name = _args[0].StringValue;
		list.path = _args[1].StringValue;
		// リストに追加						
		data.m_effectDataTable.Add(list.name, list);

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// エフェクトサブ情報のリストの分だけ場所を取っておくよ.
	/// </summary>
	/// <param name="_param">Parameter.</param>
	/// <param name="_args">Arguments.</param>
	private static ScriptInterpreter.Result EFFECT_SUB_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		int num = _args[0].IntValue;
		((GDSEffectData)_param).m_effectSubTable.Setup(num);

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// EffectSubInfoっていうデータの構造体にパラメータを入れます.
	/// </summary>
	/// <param name="_param">Parameter.</param>
	/// <param name="_args">Arguments.</param>
	private static ScriptInterpreter.Result EFFECT_SUB_DATA(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSEffectData data = (GDSEffectData)_param;
		EffectSubInfo list = new EffectSubInfo();
		
		list.name = _args[0].StringValue;
		list.sub1 = _args[1].StringValue;
		// リストに追加						
		data.m_effectSubTable.Add(list.name, list);
		
		return ScriptInterpreter.Result.Success;
	}
}
