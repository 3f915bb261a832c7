/*
 * Builds battle AI table definitions from a script asset and keeps them in a collection keyed by
 * id. Build clears the collection and hands the bytes to ScriptInterpreter with s_tag, and each
 * handler gets this instance as _param. The handlers fill the data in steps: the list-begin
 * handler sizes the collection, AI_TABLE_TABLES adds an empty AITableDataList under an id,
 * AI_TABLE_TABLES_CMD_TABLE_LIST_BEG allocates a working array, and AI_TABLE_TABLES_CMD_TABLE and
 * AI_TABLE_TABLES_CMD_TABLE_CMDS fill one entry at a time. The m_Tmp fields carry state between
 * these calls, so each entry's CMD_TABLE call must come before its CMDS call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GDSBtlAITableData : GDSBase 
{
	//コマンドテーブルの最大数
	private const int CMD_TABLE_LENTH_MAX = 4;
	public enum TableType
	{
		Random,		//ランダム
		Sequence,	//シーケンシャル
	}
	/// <summary>
	/// One AI table. Each scalar is held in a Crypt wrapper and read or written only through the
	/// property of the same meaning.
	/// </summary>
	public class AITableData
	{
		public enum ChangeTableCondType
		{
			None,
			REMINE_HP,	//自分の残体力
		}
		/// <summary>
		/// Condition type plus the raw argument objects that AI_TABLE_TABLES_CMD_TABLE copies from
		/// the script after the condition type.
		/// </summary>
		public class ChageTableCond
		{
			private ChangeTableCondType m_condType;
			private object[] m_params;

			public ChangeTableCondType CondType
			{
				set{m_condType = value;}
				get{return m_condType;}
			}

			public void SetParamArray(object[] _params)
			{
				m_params = _params;
			}
			/// <summary>
			/// An index at or past the array length logs an error and returns 0. The cast is an
			/// unboxing cast, so the stored object must be a boxed int exactly, and the float and
			/// string getters below have the same requirement for their types.
			/// </summary>
			public int GetParamInt(int _idx)
			{
				if (m_params.Length <= 0 || m_params.Length <= _idx)
				{
					Debug.LogError("[ChageTableCond]Cond is Out of Range!!!!!!");
					return 0;
				}
				return (int)m_params[_idx];
			}
			public float GetParamFloat(int _idx)
			{
				if (m_params.Length <= 0 || m_params.Length <= _idx)
				{
					Debug.LogError("[ChageTableCond]Cond is Out of Range!!!!!!");
					return 0.0F;
				}
				return (float)m_params[_idx];
			}
			public string GetParamString(int _idx)
			{
				if (m_params.Length <= 0 || m_params.Length <= _idx)
				{
					Debug.LogError("[ChageTableCond]Cond is Out of Range!!!!!!");
					return string.Empty;
				}
				return (string)m_params[_idx];
			}
		}
		/// <summary>
		/// A command id with the priority value already converted by
		/// AI_TABLE_TABLES_CMD_TABLE_CMDS, not the raw script priority.
		/// </summary>
		public class CmndData
		{
			private Crypt.cuint c_cmd_id = new Crypt.cuint(0);
			private Crypt.cuint c_prio = new Crypt.cuint(0);

			public CmndData(uint _cmd_id, uint _prio)
			{
				c_cmd_id.Value = _cmd_id;
				c_prio.Value = _prio;
			}
			public uint cmdId
			{
				get{return c_cmd_id.Value;}
				set{c_cmd_id.Value = value;}
			}
			public uint prio
			{
				get{return c_prio.Value;}
				set{c_prio.Value = value;}
			}
		}

		private Crypt.cuint c_idx = new Crypt.cuint(0);
		private Crypt.cint	c_table_type = new Crypt.cint(0);
		private Crypt.cuint	c_guard_cmd_id = new Crypt.cuint(0);
		private Crypt.cint	c_guard_prio = new Crypt.cint(0);
		private Crypt.cfloat c_guard_time = new Crypt.cfloat(0);

		/// <summary>
		/// Starts at -1, which GetNextAITableData treats as having no next table. It keeps that
		/// value when the script line leaves out the optional argument.
		/// </summary>
		private Crypt.cint c_change_table_idx = new Crypt.cint(-1);

		private Crypt.cuint c_special_wait_power_cmd_id = new Crypt.cuint(0);
		private Crypt.cuint c_special_prohibit_atk_cmd_id = new Crypt.cuint(0);
		private Crypt.cint c_special_wait_power_table_id = new Crypt.cint(0);
		private Crypt.cint c_special_prohibit_atk_table_id = new Crypt.cint(0);

		public uint idx{
			get{return c_idx.Value;}
			set{c_idx.Value = value;}
		}
		public TableType tableType{
			get{return (TableType)c_table_type.Value;}
			set{c_table_type.Value = (int)value;}
		}
		public uint guardCmdId{
			get{return c_guard_cmd_id.Value;}
			set{c_guard_cmd_id.Value = value;}
		}
		public int guardPriority{
			get{return c_guard_prio.Value;}
			set{c_guard_prio.Value = value;}
		}
		public float guardTime{
			get{return c_guard_time.Value;}
			set{c_guard_time.Value = value;}
		}
		public int chageTableIdx{
			get{return c_change_table_idx.Value;}
			set{c_change_table_idx.Value = value;}
		}
		public uint specialWaitPowerCmdId{
			get{return c_special_wait_power_cmd_id.Value;}
			set{c_special_wait_power_cmd_id.Value = value;}
		}
		public uint specialProhibitCmdId{
			get{return c_special_prohibit_atk_cmd_id.Value;}
			set{c_special_prohibit_atk_cmd_id.Value = value;}
		}
		public int specialWaitPowerTableIdx	{
			get{return c_special_wait_power_table_id.Value;}
			set{c_special_wait_power_table_id.Value = value;}
		}
		public int specialProhibitTableIdx{
			get{return c_special_prohibit_atk_table_id.Value;}
			set{c_special_prohibit_atk_table_id.Value = value;}
		}
		public CmndData[] cmdTable;
		public ChageTableCond changeTableCond;
	}
	/// <summary>
	/// All tables registered under one id. The array stays null, and IsSetupList stays false, until
	/// Setup is called once the set is complete.
	/// </summary>
	public class AITableDataList
	{
		private AITableData[] m_tableDataArray;

		public AITableData[] AITableList
		{get{return m_tableDataArray;}}
		
		public bool IsSetupList
		{get{return (m_tableDataArray != null);}}

		public void Setup(AITableData[] _table_array)
		{
			m_tableDataArray = _table_array;
		}
		/// <summary>
		/// Searches by each table's idx value, not by array position, and returns the first match.
		/// Returns null when the list is not set up or no table matches.
		/// </summary>
		public AITableData GetAITableData(uint _table_idx)
		{
			if (IsSetupList == false)
			{
				return null;
			}
			foreach (AITableData table in m_tableDataArray)
			{
				if (table.idx == _table_idx)
				{
					return table;
				}
			}
			return null;
		}
		/// <summary>
		/// Follows the current table's chageTableIdx to another table in the same list. For
		/// example, a table with idx 2 and chageTableIdx 5 returns the table whose idx is 5. It
		/// logs and returns null if the current table is missing or the index is negative.
		/// </summary>
		public AITableData GetNextAITableData(uint _now_table_idx)
		{
			AITableData now_table = GetAITableData(_now_table_idx);
			if (now_table == null)
			{
				Debug.LogError("****[ERROR]AI Table is not Found:" + _now_table_idx);
				return null;
			}
			if (now_table.chageTableIdx < 0)
			{
				Debug.LogError("****[ERROR]No Change Table this idx:" + now_table.chageTableIdx);
				return null;
			}
			return GetAITableData((uint)now_table.chageTableIdx);
		}
	}

	//本体
	//*****************************************************
	private uint m_TmpLastAITableId;
	/// <summary>
	/// Parse state shared by the handlers: the id from the last AI_TABLE_TABLES call, the slot
	/// being filled and the array being filled.
	/// </summary>
	private int m_TmpLastAITableIndex;
	private AITableData[] m_TmpLastAITable;

	private Collection<AITableDataList> m_dataList = new Collection<AITableDataList>();

	public Collection<AITableDataList> DataList {get{return m_dataList;}}

	/// <summary>
	/// The key is the id cast to int, the same cast AI_TABLE_TABLES uses when it adds the list.
	/// </summary>
	public AITableDataList SearchAITableData(uint _id)
	{
		return m_dataList.Search((int)_id);
	}
	
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first keeps a rebuild from holding entries from an earlier asset.
		m_dataList.Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
	}
	
	public override void Clear()
	{
		m_dataList.Clear();
	}
	
	/// <summary>
	/// Handler table passed to ScriptInterpreter.Parse. Each tag wraps the static handler of the
	/// same name.
	/// </summary>
	static private readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[] {
	/* 0*/	new ScriptInterpreter.Tag(AI_TABLE_TABLES_LIST_BEG),
	/* 1*/	new ScriptInterpreter.Tag(AI_TABLE_TABLES),
	/* 2*/	new ScriptInterpreter.Tag(AI_TABLE_TABLES_CMD_TABLE_LIST_BEG),
	/* 3*/	new ScriptInterpreter.Tag(AI_TABLE_TABLES_CMD_TABLE),
	/* 4*/	new ScriptInterpreter.Tag(AI_TABLE_TABLES_CMD_TABLE_CMDS),
	};
	
	static private ScriptInterpreter.Result AI_TABLE_TABLES_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		GDSBtlAITableData gds = (GDSBtlAITableData)_param;
		// The first argument is a count, passed to the collection's Setup before any list is
		// added.
		gds.m_dataList.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.Success;
	}
	static private ScriptInterpreter.Result AI_TABLE_TABLES(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		GDSBtlAITableData gds = (GDSBtlAITableData)_param;
		gds.m_TmpLastAITableId = (uint)_args[0].IntValue;
		// The list stays empty until the last command set of its tables is parsed.
		gds.m_dataList.Add((int)gds.m_TmpLastAITableId, new AITableDataList());
		return ScriptInterpreter.Result.Success;
	}
	static private ScriptInterpreter.Result AI_TABLE_TABLES_CMD_TABLE_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		GDSBtlAITableData gds = (GDSBtlAITableData)_param;
		// Allocates one slot per table named by the argument and restarts filling at slot 0.
		AITableData[] tabes = new AITableData[_args[0].IntValue];
		gds.m_TmpLastAITableIndex = 0;
		gds.m_TmpLastAITable = tabes;
		return ScriptInterpreter.Result.Success;
	}
	static private ScriptInterpreter.Result AI_TABLE_TABLES_CMD_TABLE(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 5) return ScriptInterpreter.Result.Failure;
		GDSBtlAITableData gds = (GDSBtlAITableData)_param;
		// Fails rather than write past the array that AI_TABLE_TABLES_CMD_TABLE_LIST_BEG
		// allocated.
		if (gds.m_TmpLastAITableIndex >= gds.m_TmpLastAITable.Length)
		{
			return ScriptInterpreter.Result.Failure;
		}
		AITableData add = new AITableData();

		// Fixed argument order: idx, table type, guard command, guard priority, guard time,
		// wait-power command, prohibit command, wait-power table, prohibit table. An optional
		// change-table index and a condition may follow.
		int arg_index = 0;
		add.idx					= (uint)_args[arg_index++].IntValue;
		add.tableType			= (TableType)_args[arg_index++].IntValue;
		add.guardCmdId			= (uint)_args[arg_index++].IntValue;
		add.guardPriority		= _args[arg_index++].IntValue;
		add.guardTime			= _args[arg_index++].FloatValue;
		add.specialWaitPowerCmdId = (uint)_args[arg_index++].IntValue;
		add.specialProhibitCmdId = (uint)_args[arg_index++].IntValue;
		add.specialWaitPowerTableIdx = _args[arg_index++].IntValue;
		add.specialProhibitTableIdx	= _args[arg_index++].IntValue;
		
		if (arg_index < _args.Length)
		{
			add.chageTableIdx = _args[arg_index++].IntValue;
		}
		//テーブル変更条件
		if (arg_index < _args.Length)
		{
			// Every argument after the condition type becomes a parameter. With 13 arguments,
			// index 9 is the change-table index, index 10 is the type, and indexes 11 and 12 fill
			// a 2-element array.
			add.changeTableCond = new AITableData.ChageTableCond();
			add.changeTableCond.CondType = (AITableData.ChangeTableCondType)_args[arg_index++].IntValue;
			int paramLength = _args.Length - arg_index;
			object[] param = new object[paramLength];
			for (int i = 0; i < paramLength; ++i)
			{
				param[i] = _args[arg_index++].Value;
			}
			add.changeTableCond.SetParamArray(param);
		}
		// The slot index is not advanced here, so the next AI_TABLE_TABLES_CMD_TABLE_CMDS call
		// finds this table at the same slot.
		gds.m_TmpLastAITable[gds.m_TmpLastAITableIndex] = add;
		return ScriptInterpreter.Result.Success;
	}
	static private ScriptInterpreter.Result AI_TABLE_TABLES_CMD_TABLE_CMDS(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 8) return ScriptInterpreter.Result.Failure;
		GDSBtlAITableData gds = (GDSBtlAITableData)_param;

		List<AITableData.CmndData> cmdDataList = new List<AITableData.CmndData>();

		//通常のコマンドテーブル
		for (int arg_index = 0; arg_index < GDSBtlAITableData.CMD_TABLE_LENTH_MAX; ++arg_index)
		{
			// Reads up to four pairs and stops early at a command id of 0. A negative priority is
			// clamped to 0, then converted as 40 - 10 * prio: 0 gives 40, 1 gives 30, 2 gives 20,
			// and 3 would give 10 but becomes 5.
			uint cmdId = (uint)_args[arg_index * 2 + 0].IntValue;
			int prio = _args[arg_index * 2 + 1].IntValue;
			if (cmdId == 0) break;
			if (prio < 0) prio = 0;
			uint checkPrio = (uint)(40 - (10 * prio));
			if (checkPrio == 10) checkPrio = 5;
			AITableData.CmndData add = new AITableData.CmndData(cmdId, checkPrio);
			cmdDataList.Add(add);
		}
		//ガードを追加
		int index = gds.m_TmpLastAITableIndex;
		AITableData table = gds.m_TmpLastAITable[index];
		// A nonzero guard command appends two entries after the normal ones: the guard command
		// with priority 0, then SKILL_GUARD with the guard priority converted the same way, where
		// 3 also gives 5.
		if (table.guardCmdId != 0)
		{
			AITableData.CmndData add;
			uint prio = (uint)(40 - (10 * table.guardPriority));	//0なら40(少ないほど強い)
			add = new AITableData.CmndData(table.guardCmdId, 0);	//ガードコマンド
			cmdDataList.Add(add);
			uint checkPrio = (uint)(table.guardPriority == 3 ? 5 : (40 - (10 * table.guardPriority)));
			add = new AITableData.CmndData(DEF_BTL_CMD_DEF.SKILL_GUARD, checkPrio);	//ガードからの行動
			cmdDataList.Add(add);
		}

		table.cmdTable = cmdDataList.ToArray();
		gds.m_TmpLastAITable[index] = table;
		//リストをすすめる
		gds.m_TmpLastAITableIndex++;
		//１セット格納したらここまで来る
		if (gds.m_TmpLastAITableIndex >= gds.m_TmpLastAITable.Length)
		{
			// After the last slot is filled, the whole array goes to the list registered by the
			// most recent AI_TABLE_TABLES call.
			AITableDataList dataList = gds.SearchAITableData(gds.m_TmpLastAITableId);
			dataList.Setup(gds.m_TmpLastAITable);
		}
		return ScriptInterpreter.Result.Success;
	}
}
