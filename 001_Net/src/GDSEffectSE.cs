// エフェクト効果音データ管理クラス
public class GDSEffectSE : GDSBase
{
	//------------------------------------------------
	// 構造体(public / struct)
	//------------------------------------------------

	// エフェクト効果音データ構造
	public class EffectSEData
	{
		public string		effect_name;		// エフェクト名
		public int			se_id;		// サウンドＩＤ
	}

	//------------------------------------------------
	// メンバー変数(private ... m_ を先頭に付ける)
	//------------------------------------------------
	private Collection<EffectSEData, string>	m_effectSeTable = new Collection<EffectSEData, string>();

	//==========================================
	// Method (オーバーライド)
	//==========================================
	/// <summary>
	/// GDSBaseの仮想関数用
	/// _asset_bytes …… テキストバイナリ（※ GDSBase クラスの Text プロパティで取得可能）
	/// </summary>
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first means a rebuild replaces the old entries instead of adding to them.
		m_effectSeTable.Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
	}

	/// <summary>
	/// Build メソッドで取得したデータのクリアを行います
	/// </summary>
	public override void Clear()
	{
		m_effectSeTable.Clear();
	}

	/// <summary>
	/// 効果音データ取得
	/// </summary>
	public EffectSEData SearchData(string _effect_name)
	{
		return m_effectSeTable.Search(_effect_name);
	}

	/// <summary>
	/// 効果音ID取得
	/// </summary>
	public int	SearchSeID(string _effect_name)
	{
		EffectSEData	dataInfo = SearchData(_effect_name);
		// Returns 0 for an unknown name, which looks the same as an entry whose sound id is 0.
		if ( dataInfo == null ) { return 0; }
		return dataInfo.se_id;
	}

	//==========================================
	// Static functions (Scriptタグ処理系)
	//==========================================
	private static ScriptInterpreter.Result EFFECT_SE_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		// The first argument is the entry count that is passed to Setup.
		if ( _args.Length < 1 ) { return ScriptInterpreter.Result.Failure; }
		((GDSEffectSE)_param).m_effectSeTable.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result EFFECT_SE_DATA(object _param, ScriptArg[] _args)
	{
		if ( _args.Length < 2 ) { return ScriptInterpreter.Result.Failure; }
		GDSEffectSE effectSe = (GDSEffectSE)_param;
		EffectSEData dataInfo = new EffectSEData();
		dataInfo.effect_name	= _args[0].StringValue;
		dataInfo.se_id			= _args[1].IntValue;
		// Stored under effect_name, the key that SearchData and SearchSeID use.
		effectSe.m_effectSeTable.Add(dataInfo.effect_name, dataInfo);
		return ScriptInterpreter.Result.Success;
	}

	//==========================================
	// Static table (Scriptタグ処理系)
	//==========================================
	private static readonly ScriptInterpreter.Tag[]	SM_TAG_TABLE = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag(EFFECT_SE_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(EFFECT_SE_DATA),
	};

}
