/*
 * Loads the status effect table (id, effect TYPE, script name) from a tagged script asset and
 * looks entries up by id. Build clears the list, parses the asset, then calls Setup on the list
 * once every row has been added. GDSBtlCmd resolves each command's status effects through
 * SearchBtlStEff while it parses, so this table's contents at that moment decide what it finds.
 */
using UnityEngine;

public class GDSBtlStEff : GDSBase
{
	////////////////////////////////
	// 値の定義
	////////////////////////////////
	public enum TYPE
	{
		/// <summary>
		/// Read from the second argument of each data row; GDSBtlCmd reports it through
		/// GetMainStatusEffectType.
		/// </summary>
		NONE = 0,
		DAMAGE,			// ダメージ
		BAD_EFFECT,		// 状態異常（バッド）
		GOOD_EFFECT,	// 状態異常（グッド）
		ABNORMAL,		// ステータス上昇／減少
		HEAL,			// 回復ダメージ
		REVIVAL,		// 蘇生

		NUM,
	};

	// 回復効果のパラメータ番号 (GDSBtlCmd.StEff.GetParamInt の添字)
	public class Recorver
	{
		public enum PARAM { ROLE = 0, }	// 回復率(%)
	}

	////////////////////////////////
	// メンバ.
	////////////////////////////////
	public class Data
	{
		public uint id;
		public TYPE type;
		public string scriptName;
	};
	private GDSBase.Collection<Data> m_dataList = new GDSBase.Collection<Data>();
	public GDSBase.Collection<Data> DataList
	{
		get { return m_dataList; }
	}

	/// <summary>
	/// ステータスエフェクトの検索
	/// </summary>
	public GDSBtlStEff.Data SearchBtlStEff( uint _id )
	{
		return m_dataList.Search((int)_id);
	}

	////////////////////////////////
	// タグ
	////////////////////////////////
	private static readonly ScriptInterpreter.Tag[] s_tag =
	{
		new ScriptInterpreter.Tag("BTL_STATUS_EFFECT_DATA_LIST_BEG", NO_DATA),

		new ScriptInterpreter.Tag("BTL_STATUS_EFFECT_DATA", BTL_STATUS_EFFECT_DATA),	// １データ
	};

	/// <summary>
	/// Accepts the list-begin marker without doing anything.
	/// </summary>
	private static ScriptInterpreter.Result NO_DATA( object _param, ScriptArg[] _args )
	{
		return ScriptInterpreter.Result.Success;
	}

	public override void Build(byte[] _asset_bytes)
	{
		Clear();

		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);

		m_dataList.Setup();
	}

	// BTL_STATUS_EFFECT_DATA
	private static ScriptInterpreter.Result BTL_STATUS_EFFECT_DATA(object _param, ScriptArg[] _args)
	{
	    // 引数の数をチェックします
	    if (_args.Length < 1)
	    {
	        return ScriptInterpreter.Result.Failure;
	    }

		// データクラスを生成.
		GDSBtlStEff.Data data = new GDSBtlStEff.Data();

		// 引数から各メンバに転送.
		data.id = (uint)_args[0].IntValue;
		// Arguments: 0 is the id, 1 the TYPE value and 2 the script name.
		data.type = (TYPE)_args[1].IntValue;
		data.scriptName = _args[2].StringValue;

		GDSBtlStEff inst = (GDSBtlStEff)_param;
		// Keyed by the id cast to int, which matches the cast in SearchBtlStEff.
		inst.m_dataList.Add( (int)data.id, data);

		return ScriptInterpreter.Result.Success;
	}
}
