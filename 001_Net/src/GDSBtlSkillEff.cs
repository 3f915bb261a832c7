/*
 * Loads a table mapping skill effect ids to script names from a tagged script asset. Build clears
 * the list and parses the asset. The list-begin tag must come first, because it calls Setup with
 * the expected row count before the data tags add rows keyed by id. SearchStEffData then looks
 * rows up by that id.
 */
using UnityEngine;

public class GDSBtlSkillEff : GDSBase
{
	////////////////////////////////
	// メンバ.
	////////////////////////////////
	private GDSBase.Collection<SkillData> m_dataList = new GDSBase.Collection<SkillData>();
	public GDSBase.Collection<SkillData> DataList
	{
		get { return m_dataList; }
	}

	public class SkillData
	{
		public int id;
		public string scriptName;
	}

	/// <summary>
	/// ステータスエフェクトの検索
	/// </summary>
	public GDSBtlSkillEff.SkillData SearchStEffData( uint _id )
	{
		// Casts the unsigned id to int to match the int keys that BTL_SKILL_EFFECT_DATA stores.
		return m_dataList.Search((int)_id);
	}

	////////////////////////////////
	// ビルド.
	////////////////////////////////
	public override void Build( byte[] _asset_bytes )
	{
		m_dataList.Clear();

		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
	}

	public override void Clear()
	{
		m_dataList.Clear();
	}

	////////////////////////////////
	// タグ
	////////////////////////////////
	private static readonly ScriptInterpreter.Tag[] s_tag =	{
	new ScriptInterpreter.Tag(BTL_SKILL_EFFECT_DATA_LIST_BEG),	// 一括管理出ない場合はデータがない.
	new ScriptInterpreter.Tag(BTL_SKILL_EFFECT_DATA),			// １データ
	};

	// BTL_SKILL_EFFECT_DATA_LIST_BEG
	private static ScriptInterpreter.Result BTL_SKILL_EFFECT_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
	    // 引数の数をチェック.
	    if (_args.Length < 1)
	    {
	        return ScriptInterpreter.Result.Failure;
	    }

	    GDSBtlSkillEff inst = (GDSBtlSkillEff)_param;
	    // Setup gets the row count here, before any row is added, whereas the other tables call
	    // Setup after parsing.
	    inst.m_dataList.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	// BTL_SKILL_EFFECT_DATA
	private static ScriptInterpreter.Result BTL_SKILL_EFFECT_DATA(object _param, ScriptArg[] _args)
	{
	    // 引数の数をチェック.
	    if (_args.Length < 2)
	    {
	        return ScriptInterpreter.Result.Failure;
	    }

		// データクラスを生成.
		GDSBtlSkillEff.SkillData data = new GDSBtlSkillEff.SkillData();

		// 引数から各メンバに転送.
		data.id = _args[0].IntValue;
		data.scriptName = _args[1].StringValue;

		// 設定.
		GDSBtlSkillEff inst = (GDSBtlSkillEff)_param;
		// Argument 0 is the key and argument 1 the script name.
		inst.m_dataList.Add( data.id, data);

		return ScriptInterpreter.Result.Success;
	}
}
