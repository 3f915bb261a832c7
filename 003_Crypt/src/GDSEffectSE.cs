/// <summary>
/// Effect SE data.
/// </summary>
public class GDSEffectSE : GDSBase
{
	/// <summary>
	/// Effect su data.
	/// </summary>
	public class EffectSEData
	{
		public string	effect_name = null;
		public int		se_id = 0;
	}
	
	//------------------------------------------------------------------
		
	// タグの定義
	private static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[]
	{
		// マスター
		new ScriptInterpreter.Tag(EFFECT_SE_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(EFFECT_SE_DATA),
	};

	/// <summary>
	/// マスターデータテーブル.
	/// </summary>
	private GDSBase.Collection<EffectSEData, string> m_effectSeTable = new GDSBase.Collection<EffectSEData, string>();

	/// <summary>
	/// 構築.
	/// </summary>
	/// <param name="_asset_bytes">Asset bytes.</param>
	public override void Build(byte[] _asset_bytes)
	{
		m_effectSeTable.Clear();
		
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
	}
	
	/// <summary>
	/// クリア.
	/// </summary>
	public override void Clear()
	{
		m_effectSeTable.Clear();
	}

	/// <summary>
	/// EffectSEDataを検索して返す.
	/// </summary>
	/// <returns>EffectSEData</returns>
	/// <param name="_effect_name">Effect name.</param>
	public EffectSEData SearchData(string _effect_name)
	{
		return m_effectSeTable.Search(_effect_name);
	}

	/// <summary>
	/// SEのIDを返す.
	/// </summary>
	/// <returns>SEのID</returns>
	/// <param name="_effect_name">Effect name.</param>
	public int SearchSeID(string _effect_name)
	{
		EffectSEData result = SearchData(_effect_name);
		if (result == null)
		{
			// Returns 0 both for an unknown effect and for an entry stored with ID 0; the two
			// cases cannot be told apart.
			return 0;
		}

		return result.se_id;
	}
	
	/// <summary>
	/// マッピングデータのリストの分だけ場所を取っておくよ.
	/// </summary>
	/// <param name="_param">Parameter.</param>
	/// <param name="_args">Arguments.</param>
	private static ScriptInterpreter.Result EFFECT_SE_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		int num = _args[0].IntValue;
		((GDSEffectSE)_param).m_effectSeTable.Setup(num);

		return ScriptInterpreter.Result.Success;
	}
	
	/// <summary>
	/// EffectSEDataっていうデータの構造体にパラメータを入れます.
	/// </summary>
	/// <param name="_param">Parameter.</param>
	/// <param name="_args">Arguments.</param>
	private static ScriptInterpreter.Result EFFECT_SE_DATA(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSEffectSE data = (GDSEffectSE)_param;
		EffectSEData list = new EffectSEData();
		
		list.effect_name = _args[0].StringValue;
		list.se_id = _args[1].IntValue;
		// リストに追加						
		data.m_effectSeTable.Add(list.effect_name, list);
		
		return ScriptInterpreter.Result.Success;
	}
}
