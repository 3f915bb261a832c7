/*
 * Loads trail effect parameters from a tag script into a list and finds the entry for a given
 * weapon CRC and command id. Build empties the list and parses with SM_TAG_TABLE, where
 * EFFECT_LOCUS_DATA_LIST_BEG only presizes the list and each EFFECT_LOCUS_DATA appends one record.
 * SearchData scans entries in file order and treats a stored 0 in either key as matching any
 * value.
 */
using System.Collections.Generic;


// エフェクト軌跡演出パラメータからのGDS
public class GDSEffectLocus : GDSBase
{
	//------------------------------------------------
	// 構造体(public / struct)
	//------------------------------------------------

	// 軌跡エフェクトデータ構造
	public class LocusDataInfo
	{
		/// <summary>
		/// A value of 0 matches every weapon in SearchData.
		/// </summary>
		public uint		weapon_crc;		// 武器CRC
		/// <summary>
		/// A value of 0 matches every command in SearchData.
		/// </summary>
		public uint		command_id;		// コマンドID
		public float	weight_scale;	// 重さスケール
		public float	life_length;	// 描画長さ
		public byte		edit1_r;	// 拡大往復支点１
		public byte		edit1_g;	// 拡大往復支点１
		public byte		edit1_b;	// 拡大往復支点１
		public byte		edit1_a;	// 拡大往復支点１
		public byte		edit2_r;	// 拡大往復支点２
		public byte		edit2_g;	// 拡大往復支点２
		public byte		edit2_b;	// 拡大往復支点２
		public byte		edit2_a;	// 拡大往復支点２
		public byte		edit3_r;	// 経過時間着色
		public byte		edit3_g;	// 経過時間着色
		public byte		edit3_b;	// 経過時間着色
		public byte		edit3_a;	// 経過時間着色
	}

	//------------------------------------------------
	// メンバー変数(private ... m_ を先頭に付ける)
	//------------------------------------------------
	private List<LocusDataInfo>									m_locusDataTable = new List<LocusDataInfo>();

	//------------------------------------------------
	// プロパティ
	//------------------------------------------------

	// 軌跡データ一覧
	public List<LocusDataInfo> LocusDataList { get { return m_locusDataTable; }}

	//==========================================
	// Method (オーバーライド)
	//==========================================
	/// <summary>
	/// GDSBaseの仮想関数用
	/// _asset_bytes …… テキストバイナリ（※ GDSBase クラスの Text プロパティで取得可能）
	/// </summary>
	public override void Build(byte[] _asset_bytes)
	{
		m_locusDataTable.Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
	}

	/// <summary>
	/// Build メソッドで取得したデータのクリアを行います
	/// </summary>
	public override void Clear()
	{
		LocusDataList.Clear();
	}

	/// <summary>
	/// 軌跡データ取得
	/// </summary>
	public LocusDataInfo SearchData(uint _weapon_crc, uint _command_id)
	{
		// The first match in list order wins, so specific entries must come before wildcard ones,
		// e.g. with (0,7) listed before (42,7), a query for (42,7) returns the (0,7) entry.
		foreach (LocusDataInfo curr in m_locusDataTable)
		{
			// すべてに該当するものを返す
			if (curr.weapon_crc == 0 || curr.weapon_crc == _weapon_crc)
			{
				if (curr.command_id == 0 || curr.command_id == _command_id)
				{
					return curr;
				}
			}
		}

		return null;
	}


	//==========================================
	// Static functions (Scriptタグ処理系)
	//==========================================
	private static ScriptInterpreter.Result EFFECT_LOCUS_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		// The count only sets capacity; a count that differs from the real number of entries
		// changes no data.
		if ( _args.Length < 1 ) { return ScriptInterpreter.Result.Failure; }
		((GDSEffectLocus)_param).m_locusDataTable.Capacity = _args[0].IntValue;
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result EFFECT_LOCUS_DATA(object _param, ScriptArg[] _args)
	{
		// Sixteen positional values are required, in field order; any extra values are ignored.
		if ( _args.Length < 16 ) { return ScriptInterpreter.Result.Failure; }
		GDSEffectLocus locusData = (GDSEffectLocus)_param;
		LocusDataInfo dataInfo = new LocusDataInfo();
		// The int is cast to uint with its bits kept, so -1 becomes 4294967295.
		dataInfo.weapon_crc		= (uint)_args[0].IntValue;
		dataInfo.command_id	= (uint)_args[1].IntValue;
		dataInfo.weight_scale	= _args[2].FloatValue;
		dataInfo.life_length	= _args[3].FloatValue;
		// The byte casts keep the low 8 bits, e.g. 256 becomes 0.
		dataInfo.edit1_r	= (byte)_args[4].IntValue;
		dataInfo.edit1_g	= (byte)_args[5].IntValue;
		dataInfo.edit1_b	= (byte)_args[6].IntValue;
		dataInfo.edit1_a	= (byte)_args[7].IntValue;
		dataInfo.edit2_r	= (byte)_args[8].IntValue;
		dataInfo.edit2_g	= (byte)_args[9].IntValue;
		dataInfo.edit2_b	= (byte)_args[10].IntValue;
		dataInfo.edit2_a	= (byte)_args[11].IntValue;
		dataInfo.edit3_r	= (byte)_args[12].IntValue;
		dataInfo.edit3_g	= (byte)_args[13].IntValue;
		dataInfo.edit3_b	= (byte)_args[14].IntValue;
		dataInfo.edit3_a	= (byte)_args[15].IntValue;
		locusData.m_locusDataTable.Add(dataInfo);
		return ScriptInterpreter.Result.Success;
	}

	//==========================================
	// Static table (Scriptタグ処理系)
	//==========================================
	private static readonly ScriptInterpreter.Tag[]	SM_TAG_TABLE = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag(EFFECT_LOCUS_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(EFFECT_LOCUS_DATA),
	};


}
