/*
 * Builds a lookup from a combination of three battle command values to a uint result read from a
 * script asset. Build clears the table and parses it. The list-begin tag passes a size to the
 * table, each data tag adds one entry, and SearchCmdData later finds a result by the combined key.
 */
using UnityEngine;

public class GDSBtlComboCmd : GDSBase
{
	static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag( BTL_COMBO_CMD_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( BTL_COMBO_CMD_DATA ),
	};

	private Collection<uint, uint> m_comboCmdTable = new Collection<uint, uint>();

	public uint SearchCmdData( uint _id )
	{
		return m_comboCmdTable.Search( _id );
	}

	// 構築
	override public void Build( byte[] _asset_bytes )
	{
		m_comboCmdTable.Clear();

		ScriptInterpreter.Parse( _asset_bytes, this, SM_TAG_TABLE );
	}

	public override void Clear()
	{
		m_comboCmdTable.Clear();
	}

	static private ScriptInterpreter.Result BTL_COMBO_CMD_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;
		GDSBtlComboCmd inst = ( GDSBtlComboCmd )_param;
		inst.m_comboCmdTable.Setup( _args[ 0 ].IntValue );
		return ScriptInterpreter.Result.Success;
	}

	static private ScriptInterpreter.Result BTL_COMBO_CMD_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 4 ) return ScriptInterpreter.Result.Failure;
		GDSBtlComboCmd inst = ( GDSBtlComboCmd )_param;

		int first_cmd = _args[0].IntValue;
		int second_cmd = _args[1].IntValue;
		int third_cmd = _args[2].IntValue;

		// Each command value adds one to its own 4-bit field, so the key counts occurrences and
		// ignores order: commands 0, 1, 1 give 1 + 16 + 16 = 33, and so do 1, 0, 1.
		uint _id = ( 1U << 4*first_cmd ) + ( 1U << 4*second_cmd ) + ( 1U << 4*third_cmd );

		inst.m_comboCmdTable.Add( _id, (uint)_args[3].IntValue );
		return ScriptInterpreter.Result.Success;
	}
}
