/*
 * Maps numeric command ids to method names read from a script asset, and runs lists of such
 * commands as coroutines by reflection. Build parses RUN_CMD lines into m_CmdList, storing each
 * name with its CRC32. The public _CALL_ helpers let other parsers collect CallInfo entries into
 * an array and a counter that the caller owns. CallCmd then resolves each entry's id to a name,
 * finds that public method on the object set through RunCmdFunc, and hands its IEnumerator to the
 * coroutiner in list order, so RunCmdFunc must be assigned before CallCmd runs.
 */
using UnityEngine;
using System.Collections;


public class GDSRunCmd : GDSBase
{
	/// <summary>
	/// The shape each command method must have: CallCmd passes the argument count, the arguments
	/// and the publisher in this order and expects an IEnumerator back.
	/// </summary>
	public delegate IEnumerator CmdFunc( int _argc, ScriptArg[] _argv, object _publisher );

	public class Cmd
	{
		public uint id;
		public uint func_name_crc;
		public string func_name = string.Empty;

		public int key {
			get {
				return ( int )id;
			}
		}
	}
	
	public class CallInfo
	{
		public uint	      cmd_id;
		public ScriptArg[] args;
		public object      publisher;
	}

	/// <summary>
	/// RUN_CMD_LIST_END is registered by name with a placeholder handler, so the parser accepts
	/// that tag.
	/// </summary>
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag( RUN_CMD_LIST_BEG ),
		new ScriptInterpreter.Tag( RUN_CMD ),
		new ScriptInterpreter.Tag( "RUN_CMD_LIST_END", _DUMMY_FUNC )
	};
	
	private static ScriptInterpreter.Result RUN_CMD_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		
		int length = _args[0].IntValue;
		if( 0 < length ) {
			GDSRunCmd sel = ( GDSRunCmd )_param;
			sel.m_CmdList.Setup( length );
		}
		return ScriptInterpreter.Result.Success;
	}
	
	/// <summary>
	/// The first argument is the id and the second the method name. The CRC lets SearchCmd(CmdFunc)
	/// match by name without comparing strings.
	/// </summary>
	private static ScriptInterpreter.Result RUN_CMD( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ) {
			return ScriptInterpreter.Result.Failure;
		}
		
		Cmd cmd = new Cmd();
		
		cmd.id = (uint)_args[0].IntValue;
		cmd.func_name = _args[1].StringValue;
		cmd.func_name_crc = CRC.CRC32( cmd.func_name );
			
		GDSRunCmd sel = (GDSRunCmd)_param;
		sel.m_CmdList.Add( cmd.key, cmd );
		
		return ScriptInterpreter.Result.Success;
	}
	
	/// <summary>
	/// Allocates a fresh array of the declared size and resets the counter; a count of zero or less
	/// keeps the previous array and count.
	/// </summary>
	public static  ScriptInterpreter.Result _CALL_RUN_CMD_LIST_BEG( ref CallInfo[] _info_list, ref int _list_cnt, object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){
			return ScriptInterpreter.Result.Failure;
		}
		
		int num = _args[ 0 ].IntValue;
		if( num > 0 ){
			_info_list  = new CallInfo[ num ];
			_list_cnt = 0;
		}
		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// The first argument is the command id and the rest are copied as its arguments, so (5, "a",
	/// 3) gives cmd_id 5 with two args. Each call fills slot _list_cnt and advances it. With no
	/// array yet, the line is skipped but still succeeds. publisher is not set here.
	/// </summary>
	public static  ScriptInterpreter.Result _CALL_RUN_CMD( ref CallInfo[] _info_list, ref int _list_cnt, object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){
			return ScriptInterpreter.Result.Failure;
		}
		
		if( _info_list != null ){
			int index = 0;
			int arg_size = _args.Length - 1;
			
			CallInfo info = new CallInfo();
			info.cmd_id = ( uint )_args[ index ].IntValue; ++index;
			info.args = new ScriptArg[ arg_size ];
			for( int i = 0; i < arg_size; ++i ){
				info.args[ i ] = _args[ index ];
				++index;
			}

			 _info_list[ _list_cnt ] = info;
			++_list_cnt;
		}
		return ScriptInterpreter.Result.Success;
	}
	

	public object RunCmdFunc
	{
		get {
			return m_FuncInstance;
		}
		
		set {
			m_FuncInstance = value;
		}
	}
	
	public Cmd SearchCmd( uint _cmd_id )
	{
		return m_CmdList.Search( ( int )_cmd_id );
	}

	/// <summary>
	/// Hashes the delegate's method name and returns the first command with the same CRC, or null.
	/// </summary>
	public Cmd SearchCmd( CmdFunc _func )
	{
		if( _func == null ) {
			return null;
		}
		uint func_name_crc = CRC.CRC32( _func.Method.Name );
		Cmd[] cmd_array = m_CmdList.Array;
		foreach( Cmd cmd in cmd_array ) {
			if( cmd.func_name_crc == func_name_crc ) {
				return cmd;
			}
		}
		return null;
	}
	
	/// <summary>
	/// A null list ends at once. An id missing from the table, or a name with no public method on
	/// RunCmdFunc, logs a warning and moves on to the next entry.
	/// </summary>
	public IEnumerator CallCmd( Coroutiner _coroutiner, CallInfo[] _info_list )
	{
		if( _info_list == null ) {
			yield break;
		}
		
		foreach( CallInfo info in _info_list ) {
			Cmd cmd = SearchCmd( info.cmd_id );
			if( cmd == null ) {
				Debug.LogWarning( "GDSRunCmd[W] Not Found CmdData! ID = " + info.cmd_id );
				continue;
			}
			
			System.Reflection.MethodInfo mi = m_FuncInstance.GetType().GetMethod( cmd.func_name );
			if( mi == null ) {
				Debug.LogWarning( "GDSRunCmd[W] Not Found Method! Name = " + cmd.func_name );
				continue;
			}

			Debug.Log( "GDSRunCmd.CallCmd Start: [" + info.cmd_id +"]"+ cmd.func_name );

			object[] param = { info.args.Length, info.args, info.publisher };
			// The End log runs only after the coroutiner resumes this iterator.
			yield return _coroutiner.StartChild( ( IEnumerator )mi.Invoke( m_FuncInstance, param ) );

			Debug.Log( "GDSRunCmd.CallCmd End: [" + info.cmd_id +"]"+ cmd.func_name );
		}
	}

	public override void Build( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		ClearBuildTemp();
	}
	
	public override void Clear()
	{
		m_CmdList.Clear();
		ClearBuildTemp();
	}

	private void ClearBuildTemp()
	{
	}

	private object m_FuncInstance = null;
	
	private Collection<Cmd> m_CmdList = new Collection<Cmd>();
}
