/*
 * Maps command ids to method names from a script asset and runs lists of such commands as
 * coroutines. Build clears the table and lets ScriptInterpreter.Parse fill it through RUN_CMD.
 * Other parsers build CallInfo arrays with the static _CALL_ helpers, and CallCmd later resolves
 * each entry's id to a name, finds a public method of that name on GDSRunCmdFunc by reflection and
 * runs it as a child coroutine, one command after another.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Reflection;

/// <summary>
/// コマンドデータクラス
/// </summary>
public class GDSRunCmd : GDSBase
{
	/// <summary>
	/// 呼び出し情報
	/// </summary>
	public class CallInfo
	{
		public uint cmd_id;
		public ScriptArg[] args;
		/// <summary>
		/// Passed unchanged as the third argument to the invoked method; null unless a caller sets
		/// it.
		/// </summary>
		public System.Object publisher = null;
	}
	
	/// <summary>
	/// コマンド情報
	/// </summary>
	public class Cmd
	{
		public uint id;
		public string func_name = string.Empty;
		
		public int key { get { return (int)id; } }
	}
	
	/// <summary>
	/// コマンド一覧
	/// </summary>
	private Collection<Cmd>	m_CmdList = new Collection<Cmd>();

	/// <summary>
	/// 関数インスタンス
	/// </summary>
	GDSRunCmdFunc			m_FuncInstance = new GDSRunCmdFunc();


	//--------------------------------------------------------------
	// スクリプトパース用テーブル
	//--------------------------------------------------------------
	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag( RUN_CMD_LIST_BEG ),
		new ScriptInterpreter.Tag( RUN_CMD ),
		new ScriptInterpreter.Tag( "RUN_CMD_LIST_END", GDSBase._DUMMY_FUNC ),
	};


	/// <summary>
	/// コマンド情報検索
	/// </summary>
	public Cmd SearchCmd( uint _cmd_id )
	{
		return m_CmdList.Search( (int)_cmd_id );
	}

	/// <summary>
	/// コマンド実行
	/// </summary>
	public IEnumerator CallCmd( Coroutiner _coroutiner, CallInfo[] _info_list )
	{
		if (_info_list == null)
			yield break;
		
		foreach( CallInfo info in _info_list ){
			
			// An id with no table entry is logged and skipped, and the remaining commands still
			// run.
			Cmd cmd_info = SearchCmd(info.cmd_id);
			if (cmd_info == null){
				Debug.LogWarning( "GDSRunCmd[W] Not Found CmdData! ID = " + info.cmd_id );
				continue;
			}
			
			// Looks up a public method by name only; it must accept (int, ScriptArg[], object) and
			// return an IEnumerator, matching the param array and the cast below.
			MethodInfo method = m_FuncInstance.GetType().GetMethod( cmd_info.func_name );
			if( method == null ){
				Debug.LogWarning( "GDSRunCmd[W] Not Found Method! Name = " + cmd_info.func_name );
				continue;
			}

			Debug.Log( "GDSRunCmd.CallCmd Start: [" + info.cmd_id + "]" + cmd_info.func_name);

			// Argument count, the arguments themselves and the publisher, in the order the command
			// methods receive them.
			object[] param = new object[]{
				info.args.Length,
				info.args,
				info.publisher,
			};
			// Yielding the child coroutine keeps the commands in sequence: the next entry is not
			// looked up until this yield resumes.
			yield return _coroutiner.StartChild( (IEnumerator)method.Invoke( m_FuncInstance, param ), null );

			Debug.Log( "GDSRunCmd.CallCmd End: [" + info.cmd_id + "]" + cmd_info.func_name);
		}
	}


	//--------------------------------------------------------------
	/// <summary>
	/// 解析処理
	/// </summary>
	public override void Build( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
		ClearBuildTemp();
	}
	
	//--------------------------------------------------------------
	/// <summary>
	/// 破棄
	/// </summary>
	public override void Clear()
	{
		m_CmdList.Clear();
		ClearBuildTemp();
	}
	
	private void ClearBuildTemp()
	{
	}

	//--------------------------------------------------------------
	//解析処理
	//--------------------------------------------------------------
	private static ScriptInterpreter.Result RUN_CMD_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		
		int num = _args[0].IntValue;
		if (num > 0) {
			GDSRunCmd this_ = (GDSRunCmd)_param;
			this_.m_CmdList.Setup(num);
		}
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result RUN_CMD( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 2) return ScriptInterpreter.Result.Failure;

		Cmd info = new Cmd();
		info.id = (uint)_args[0].IntValue;
		info.func_name = _args[1].StringValue;
		GDSRunCmd this_ = (GDSRunCmd)_param;
		this_.m_CmdList.Add( info.key, info );
		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------------------
	//呼び出し情報設定
	//--------------------------------------------------------------

	public static ScriptInterpreter.Result _CALL_RUN_CMD_LIST_BEG( ref CallInfo[] _info_list, ref int _list_cnt, object _param, ScriptArg[] _args )
	{
		// The _CALL helpers write through ref parameters so the calling parser owns the array and
		// its counter; a count of zero or less leaves both unchanged.
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;

		int num = _args[0].IntValue;
		if( num > 0 ){
			_info_list = new CallInfo[ num ];
			_list_cnt = 0;
		}
		return ScriptInterpreter.Result.Success;
	}
	
	public static ScriptInterpreter.Result _CALL_RUN_CMD( ref CallInfo[] _info_list, ref int _list_cnt, object _param, ScriptArg[] _args )
	{
		// The first argument is the command id and the rest are copied as its arguments: for 7,
		// "a", 3 the entry gets cmd_id 7 and args "a", 3. Lines before a list-begin are ignored,
		// and _list_cnt must stay below the length that list-begin set.
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;

		if(_info_list != null){
			int			i;
			int			idx = 0;
			int			num = _args.Length-1;
			CallInfo	info = new CallInfo();
			info.cmd_id = (uint)_args[idx++].IntValue;
			info.args = new ScriptArg[num];
			for( i=0; i<num; i++ ){
				info.args[i] = _args[idx++];
			}
			_info_list[ _list_cnt++ ] = info;
		}
		return ScriptInterpreter.Result.Success;
	}
}
