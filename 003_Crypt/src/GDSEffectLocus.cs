/// <summary>
/// エフェクトの軌跡データ
/// </summary>
public class GDSEffectLocus : GDSBase
{
	/// <summary>
	/// ロケーションデータ
	/// </summary>
	public class LocusDataInfo
	{
		/// <summary>
		/// 0 acts as a wildcard in SearchData; any other value must equal the weapon CRC being
		/// looked up.
		/// </summary>
		public uint weapon_crc = 0;
		/// <summary>
		/// Also a wildcard when 0; otherwise it must equal the command id passed to SearchData.
		/// </summary>
		public uint command_id = 0;
		public float weight_scale = 0.0f;
		public float life_length = 0.0f;
		/// <summary>
		/// Three sets of four bytes named r, g, b and a, filled from arguments 4 to 15 in that
		/// order.
		/// </summary>
		public byte edit1_r = 0;
		public byte edit1_g = 0;
		public byte edit1_b = 0;
		public byte edit1_a = 0;
		public byte edit2_r = 0;
		public byte edit2_g = 0;
		public byte edit2_b = 0;
		public byte edit2_a = 0;
		public byte edit3_r = 0;
		public byte edit3_g = 0;
		public byte edit3_b = 0;
		public byte edit3_a = 0;
	}

	// マスターデータタグ
	private static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[]
	{
		// マスター
		new ScriptInterpreter.Tag(EFFECT_LOCUS_DATA_LIST_BEG), 
		new ScriptInterpreter.Tag(EFFECT_LOCUS_DATA), 
	};

	// マスターデータテーブル
	private System.Collections.Generic.List<LocusDataInfo> m_locusDataTable = new System.Collections.Generic.List<LocusDataInfo>();
	
	public System.Collections.Generic.List<LocusDataInfo> LocusDataList
	{
		get
		{
			return m_locusDataTable;
		}
	}
	
	/// <summary>
	/// 構築.
	/// </summary>
	/// <param name="_asset_bytes">Asset bytes.</param>
	public override void Build(byte[] _asset_bytes)
	{
		m_locusDataTable.Clear();
		
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
	}
	
	/// <summary>
	/// クリア.
	/// </summary>
	public override void Clear()
	{
		m_locusDataTable.Clear();
	}
		
	/// <summary>
	/// データ検索.
	/// </summary>
	public LocusDataInfo SearchData(uint _weapon_crc, uint _command_id)
	{
		// Scans in file order and returns the first row whose weapon and command each match or are
		// 0. E.g. with rows (0, 5) and then (7, 5), a query for (7, 5) returns the first row, so
		// wildcard rows placed early shadow more specific ones.
		foreach (LocusDataInfo info in m_locusDataTable) {
			if (info.weapon_crc == 0 || info.weapon_crc == _weapon_crc) {
				if (info.command_id == 0 || info.command_id == _command_id) {
					return info;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// 軌跡データのリストの分だけ場所を取っておくよ.
	/// </summary>
	/// <param name="_param">Parameter.</param>
	/// <param name="_args">Arguments.</param>
	private static ScriptInterpreter.Result EFFECT_LOCUS_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		// The count only reserves capacity; the list still grows if more rows arrive and holds
		// only the rows actually read.
		int num = _args[0].IntValue;
		((GDSEffectLocus)_param).m_locusDataTable.Capacity = num;

		return ScriptInterpreter.Result.Success;
	}
	
	/// <summary>
	/// LocusDataInfoっていうデータの構造体にパラメータを入れます.
	/// </summary>
	/// <param name="_param">Parameter.</param>
	/// <param name="_args">Arguments.</param>
	private static ScriptInterpreter.Result EFFECT_LOCUS_DATA(object _param, ScriptArg[] _args)
	{
		// A row needs all 16 arguments; a shorter one fails and adds nothing.
		if (_args.Length < 16)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSEffectLocus data = (GDSEffectLocus)_param;
		LocusDataInfo info = new LocusDataInfo();

		info.weapon_crc = (uint)_args[0].IntValue;
		info.command_id = (uint)_args[1].IntValue;
		info.weight_scale = _args[2].FloatValue;
		info.life_length = _args[3].FloatValue;
		info.edit1_r = (byte)_args[4].IntValue;
		info.edit1_g = (byte)_args[5].IntValue;
		info.edit1_b = (byte)_args[6].IntValue;
		info.edit1_a = (byte)_args[7].IntValue;
		info.edit2_r = (byte)_args[8].IntValue;
		info.edit2_g = (byte)_args[9].IntValue;
		info.edit2_b = (byte)_args[10].IntValue;
		info.edit2_a = (byte)_args[11].IntValue;
		info.edit3_r = (byte)_args[12].IntValue;
		info.edit3_g = (byte)_args[13].IntValue;
		info.edit3_b = (byte)_args[14].IntValue;
		info.edit3_a = (byte)_args[15].IntValue;

		// Rows are appended with no duplicate check, so their order decides which one SearchData
		// finds.
		data.m_locusDataTable.Add(info);

		return ScriptInterpreter.Result.Success;
	}
}
