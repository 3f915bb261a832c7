/*
 * Loads skill effect entries from a script asset and serves lookups by id; each entry pairs an
 * integer id with a script file name. Build empties the collection and parses the asset. The
 * list-begin tag passes the declared count to the collection, and each data tag then adds one
 * entry keyed by its id.
 */
using UnityEngine;


//----------------------------------------------------
// @class	GDSBtlSkillEff
// @brief	スキルエフェクトを管理するクラス
//----------------------------------------------------
public class GDSBtlSkillEff : GDSBase
{
	// ゲームデータ
	private Collection<SkillData>			m_dataList = new Collection<SkillData>();

	#region InnerClassDefine
	//----------------------------------------------------
	// @class	SkillData
	// @brief	スキルエフェクトに使うデータ構造
	//----------------------------------------------------
	public class SkillData
	{
		public int	id;									//!< ID
		public string scriptName;							//!< スクリプトファイル名
	}
	#endregion InnerClassDefine


	private static readonly ScriptInterpreter.Tag[] s_tag =
	{
		new ScriptInterpreter.Tag(BTL_SKILL_EFFECT_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(BTL_SKILL_EFFECT_DATA),
	};


	public Collection<SkillData> DataList{
		get{
			return m_dataList;
		}
	}

	//----------------------------------------------------
	// @fn		SearchStEffData
	// @brief	戦闘コマンドデータステータス異常エフェクト検索処理
	//----------------------------------------------------
	public SkillData SearchStEffData(uint _id){
		// The uint id is cast to int to match the int keys used when entries were added.
		return m_dataList.Search((int)_id);
	}

	//----------------------------------------------------
	// @fn		Build
	// @brief	スキルシーケンスにあるスクリプトをListに入れる
	//----------------------------------------------------
	public override void Build(byte[] _asset_bytes)
	{
		// Emptying the list first means a rebuild starts from an empty collection rather than
		// adding to the old entries.
		m_dataList.Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
	}

	//----------------------------------------------------
	// @fn		Clear
	// @brief	ゲームデータをクリアする
	//----------------------------------------------------
	public override void Clear()
	{
		m_dataList.Clear();
	}


	//----------------------------------------------------
	// @fn		BTL_SKILL_EFFECT_DATA_LIST_BEG
	// @brief	スクリプトのリストを作成
	//----------------------------------------------------
	private static ScriptInterpreter.Result BTL_SKILL_EFFECT_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		((GDSBtlSkillEff)_param).m_dataList.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.Success;
	}
	//----------------------------------------------------
	// @fn		BTL_SKILL_EFFECT_DATA
	// @brief	スクリプトの名前とIdを保存
	//----------------------------------------------------
	private static ScriptInterpreter.Result BTL_SKILL_EFFECT_DATA( object _param, ScriptArg[] _args )
	{
		// Both an id and a script name are required; shorter lines fail without adding anything.
		if( _args.Length < 2 ){ return ScriptInterpreter.Result.Failure; }
		SkillData data = new SkillData();
		data.id = _args[0].IntValue;
		data.scriptName = _args[1].StringValue;

		((GDSBtlSkillEff)_param).m_dataList.Add(data.id, data);
		return ScriptInterpreter.Result.Success;
	}
}
