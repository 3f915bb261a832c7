using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 超簡易スクリプト
/// </summary>
public class EasyScript
{
	/// <summary>
	/// 戻り値変数名
	/// </summary>
	public static readonly uint RESULT = CRC.CRC32("result");

	/// <summary>
	/// 関数
	/// </summary>
	private Hashtable m_func_table = new Hashtable();

	/// <summary>
	/// 関数呼出情報スタック
	/// </summary>
	private Stack<FuncInfo> m_call_stack = new Stack<FuncInfo>();


	/// <summary>
	/// コマンド処理関数
	/// </summary>
	public delegate bool CommandFunc(CallInfo _call_info);


	/// <summary>
	/// コマンド
	/// </summary>
	public struct Command
	{
		/// <summary>
		/// コマンド名
		/// </summary>
		public string cmd_name;

		/// <summary>
		/// コマンド名
		/// </summary>
		public uint cmd_crc;

		/// <summary>
		/// インデックス
		/// </summary>
		public int cmd_idx;

		/// <summary>
		/// 関数の処理
		/// </summary>
		public CommandFunc func;

		/// <summary>
		/// 引数
		/// </summary>
		public ScriptArg[] args;
	}

	/// <summary>
	/// 一時データ設定用
	/// </summary>
	private FuncBase m_tmp_cur_func = new FuncBase();
	/// <summary>
	/// Collects the commands seen between FUNC_BEGIN and FUNC_END for the function being parsed.
	/// </summary>
	private List<Command> m_tmp_cur_cmd_list = new List<Command>();

	/// <summary>
	/// 関数
	/// </summary>
	public struct FuncBase
	{
		/// <summary>
		/// 関数名
		/// </summary>
		public string func_name;

		/// <summary>
		/// 関数名Crc
		/// </summary>
		public uint func_crc;

		/// <summary>
		/// 引数リスト
		/// </summary>
		public ScriptArg[] args;

		/// <summary>
		/// 処理リスト
		/// </summary>
		public Command[] cmd_list;
	}

	/// <summary>
	/// スクリプト関数呼出情報
	/// </summary>
	public class FuncInfo
	{
		/// <summary>
		/// 関数
		/// </summary>
		public FuncBase func = new FuncBase();

		/// <summary>
		/// ローカル変数達
		/// </summary>
		public Hashtable var = new Hashtable();
	}

	/// <summary>
	/// メイン関数名
	/// </summary>
	private string m_main_func = "main";

	/// <summary>
	/// コマンド対応テーブル
	/// </summary>
	private Hashtable m_cmd_func_table = new Hashtable();

	/// <summary>
	/// インタープリタ処理用タグ
	/// </summary>
	private static readonly ScriptInterpreter.Tag[] sm_tags = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag(MAIN_FUNC),
		new ScriptInterpreter.Tag(FUNC_BEGIN),
		new ScriptInterpreter.Tag(FUNC_END),
		new ScriptInterpreter.Tag(COMMAND),
	};

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public EasyScript()
	{
	
	}

	/// <summary>
	/// 解析
	/// </summary>
	/// <param name="_asset">解析対象のアセット</param>
	public void Parse(string _asset, CommandFunc[] _cmd_func_list)
	{
		// Clears any half-built function left over from an earlier parse.
		TempClear();

		m_func_table.Clear();
		m_main_func = "main";
		m_cmd_func_table.Clear();
		// Script command names are the delegate method names hashed with CRC32. On a duplicate
		// hash, the first entry wins.
		foreach(CommandFunc cmd_func in _cmd_func_list) {
			uint crc = CRC.CRC32(cmd_func.Method.Name);
			if(!m_cmd_func_table.ContainsKey(crc)) {
				m_cmd_func_table.Add(crc, cmd_func);
			}
		}

		// The tag handlers receive this instance as their param.
		ScriptInterpreter.Parse(_asset, this, sm_tags);
	}

	/// <summary>
	/// 実行
	/// </summary>
	public void Run()
	{
		DateTime begin = DateTime.Now;	//時間取得
		
		// The top-level call has no arguments. It runs "main" unless MAIN_FUNC changed the name
		// during parsing.
		CallInfo caller = new CallInfo(this, null);
		caller.CallFunc(m_main_func);

		DateTime end = DateTime.Now;	//時間取得
		Log.PrintSystem("EasyScript Running Time => "+ (end - begin).TotalMilliseconds + "ms", Log.Level.Error);
	}

	/// <summary>
	/// 一時管理データ
	/// </summary>
	private void TempClear()
	{
		m_tmp_cur_func = new FuncBase();
		m_tmp_cur_cmd_list.Clear();
	}

	/// <summary>
	/// メイン関数
	/// </summary>
	/// <param name="_param">EasyScriptインスタンス</param>
	/// <param name="_args">引数</param>
	/// <returns>実行結果</returns>
	private static ScriptInterpreter.Result MAIN_FUNC(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}

		EasyScript script = (EasyScript)_param;

		script.m_main_func = _args[0].StringValue;

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// 関数開始
	/// </summary>
	/// <param name="_param">EasyScriptインスタンス</param>
	/// <param name="_args">引数</param>
	/// <returns>実行結果</returns>
	private static ScriptInterpreter.Result FUNC_BEGIN(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}

		EasyScript parser = (EasyScript)_param;

		FuncBase func = new FuncBase();
		func.func_name = _args[0].StringValue;
		func.func_crc = CRC.CRC32(func.func_name);
		if(_args.Length > 1) {
			ScriptArg[] args = new ScriptArg[_args.Length-1];
			Array.Copy(_args, 1, args, 0, args.Length);
			func.args = args;
		}

		parser.m_tmp_cur_func = func;
		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// 関数終了
	/// </summary>
	/// <param name="_param">EasyScriptインスタンス</param>
	/// <param name="_args">引数</param>
	/// <returns>実行結果</returns>
	private static ScriptInterpreter.Result FUNC_END(object _param, ScriptArg[] _args)
	{
		EasyScript parser = (EasyScript)_param;
		// A zero CRC is the TempClear default, meaning no function is open.
		if(parser.m_tmp_cur_func.func_crc == 0) {
			return ScriptInterpreter.Result.Failure;	//Funcitonがないのに閉じられてる
		}

		// If a function name is defined twice, the first definition is kept.
		parser.m_tmp_cur_func.cmd_list = parser.m_tmp_cur_cmd_list.ToArray();
		if(!parser.m_func_table.ContainsKey(parser.m_tmp_cur_func.func_crc)) {
			parser.m_func_table.Add(parser.m_tmp_cur_func.func_crc, parser.m_tmp_cur_func);
		}

		parser.TempClear();

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// コマンド
	/// </summary>
	/// <param name="_param">EasyScriptインスタンス</param>
	/// <param name="_args">引数</param>
	/// <returns>実行結果</returns>
	private static ScriptInterpreter.Result COMMAND(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1) {
			return ScriptInterpreter.Result.Failure;
		}

		EasyScript parser = (EasyScript)_param;

		Command cmd = new Command();
		cmd.cmd_name = _args[0].StringValue;
		cmd.cmd_crc = CRC.CRC32(cmd.cmd_name);
		// Position of the command within its function, starting at 0.
		cmd.cmd_idx = parser.m_tmp_cur_cmd_list.Count;
		// An unregistered command stores a null func and is skipped at run time.
		cmd.func = parser.m_cmd_func_table[cmd.cmd_crc] as CommandFunc;
		if(_args.Length > 1) {
			ScriptArg[] args = new ScriptArg[_args.Length-1];
			Array.Copy(_args, 1, args, 0, args.Length);
			cmd.args = args;
		}

		parser.m_tmp_cur_cmd_list.Add(cmd);
		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// 命令情報
	/// </summary>
	public class CallInfo
	{
		/// <summary>
		/// 呼出元parser
		/// </summary>
		private EasyScript m_script;
		/// <summary>
		/// 引数
		/// </summary>
		private ScriptArg[] m_args;

		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="_script">EasyScriptインスタンス</param>
		/// <param name="_args">引数</param>
		public CallInfo(EasyScript _script, ScriptArg[] _args)
		{
			m_script = _script;
			m_args = _args;
		}


		/// <summary>
		/// 引数の取得
		/// </summary>
		public int ArgNum
		{
			get { return m_args != null ? m_args.Length : 0; }
		}

		/// <summary>
		/// 変数の生成
		/// </summary>
		/// <param name="_name">変数名</param>
		/// <param name="_val">値</param>
		public void CreateVar(string _name, ScriptArg _val)
		{
			CreateVar(CRC.CRC32(_name), _val);
		}

		/// <summary>
		/// 変数の生成
		/// </summary>
		/// <param name="_name">変数名</param>
		/// <param name="_val">値</param>
		public void CreateVar(uint _name, ScriptArg _val)
		{
			// Creates or overwrites the variable in the topmost frame only.
			FuncInfo info = m_script.m_call_stack.Peek();
			if(info.var.ContainsKey(_name)) {
				info.var[_name] = _val;
			}
			else {
				info.var.Add(_name, _val);
			}
		}

		/// <summary>
		/// 変数の設定
		/// </summary>
		/// <param name="_name">変数名</param>
		/// <param name="_val">値</param>
		public void SetVar(string _name, ScriptArg _val)
		{
			SetVar(CRC.CRC32(_name), _val);
		}

		/// <summary>
		/// 変数の設定
		/// </summary>
		/// <param name="_name">変数名</param>
		/// <param name="_val">値</param>
		public void SetVar(uint _name, ScriptArg _val)
		{
			// Stack enumeration runs from top to bottom, so the innermost frame holding the name
			// is updated. If no frame holds it, nothing is created.
			if(_name == 0) {
				return ;
			}

			foreach(FuncInfo info in m_script.m_call_stack) {
				if(info.var.ContainsKey(_name)) {
					info.var[_name] = _val;
					break;
				}
			}
		}

		/// <summary>
		/// 変数の取得
		/// </summary>
		/// <param name="_name">変数名</param>
		/// <returns>変数</returns>
		public ScriptArg GetVar(string _name)
		{
			return GetVar(CRC.CRC32(_name));
		}

		/// <summary>
		/// 変数の取得
		/// </summary>
		/// <param name="_name">変数名</param>
		/// <returns>変数</returns>
		public ScriptArg GetVar(uint _name)
		{
			if(_name == 0) {
				return ScriptArg.Null;
			}

			// Reads only the current frame, unlike SetVar.
			FuncInfo info = m_script.m_call_stack.Peek();
			if(info.var.ContainsKey(_name)) {
				ScriptArg result = info.var[_name] as ScriptArg;
				if(result != null) {
					return result;
				}
			}

			return ScriptArg.Null;
		}


		/// <summary>
		/// 引数の取得
		/// </summary>
		/// <param name="_idx">インデックス</param>
		/// <returns>引数</returns>
		public ScriptArg GetArg(int _idx)
		{
			if(_idx < 0 || _idx >= ArgNum) {
				return ScriptArg.Null;
			}

			ScriptArg result = m_args[_idx];
			if(result == null) {
				return null;
			}

			// A string "@hp" is replaced by variable hp. A lone "@" is returned as the literal
			// string.
			if(!result.IsString) {
				return result;
			}
			string val = result.StringValue;
			if(string.IsNullOrEmpty(val)) {
				return ScriptArg.Null;
			}
			if(val[0] != '@') {
				return result;
			}
			val = val.Substring(1, val.Length-1);
			if(string.IsNullOrEmpty(val)) {
				return result;
			}
			return GetVar(CRC.CRC32(val));
		}

		/// <summary>
		/// 引数の取得
		/// </summary>
		/// <param name="_start_idx">インデックス</param>
		/// <returns>引数</returns>
		public ScriptArg[] GetArgs(int _start_idx)
		{
			int num = ArgNum;
			// Returns null, not an empty array, when no arguments remain.
			if(_start_idx >= num) {
				return null;
			}
			ScriptArg[] result = new ScriptArg[num - _start_idx];
			for(int idx = _start_idx; idx < num; ++idx) {
				result[idx - _start_idx] = GetArg(idx);
			}
			return result;
		}
		
		/// <summary>
		/// 関数の呼出
		/// </summary>
		/// <param name="_func_name">関数名</param>
		/// <param name="_args">引数</param>
		/// <returns>戻り値データ</returns>
		public ScriptArg CallFunc(string _func_name, ScriptArg[] _args = null)
		{
			return CallFunc(CRC.CRC32(_func_name), _args);
		}

		/// <summary>
		/// 関数の呼出
		/// </summary>
		/// <param name="_func_crc">関数名CRC</param>
		/// <param name="_args">引数</param>
		/// <returns>戻り値データ</returns>
		public ScriptArg CallFunc(uint _func_crc, ScriptArg[] _args = null)
		{
			// An unknown name returns Null without running anything.
			if(!m_script.m_func_table.ContainsKey(_func_crc)) {
				return ScriptArg.Null;
			}
			FuncBase func_base = (FuncBase)m_script.m_func_table[_func_crc];
			FuncInfo func_call = new FuncInfo()
			{
				func = func_base,
				var = new Hashtable() { 
					{ RESULT, ScriptArg.Null }
				},
			};

			if(func_base.args != null) {
				for(int idx = 0; idx < func_base.args.Length; ++idx) {
					uint arg_name = func_base.args[idx].CRCValue;
					// A parameter named "result", or a repeated parameter name, keeps its first
					// value. Parameters with no matching argument get Null.
					if(func_call.var.ContainsKey(arg_name)) {
						continue;	//あんのかよ！
					}

					ScriptArg arg_value = ScriptArg.Null;
					if(_args != null) {
						if(idx < _args.Length) {
							arg_value = _args[idx];
						}
					}
					func_call.var.Add(arg_name, arg_value);
				}
			}


			m_script.m_call_stack.Push(func_call);
			if(func_base.cmd_list != null) {
				foreach(Command cmd in func_base.cmd_list) {
					if(cmd.func == null) {
						continue;	//登録されてないコマンド
					}

					// A command returning false stops the rest of the function, but its result is
					// still returned.
					if(!cmd.func(new CallInfo(m_script, cmd.args))) {
						Debug.LogError("Unknown Func Error => ["+cmd.cmd_name+"]");
						break;	//中断
					}
				}
			}

			// The result must be read before Pop, because GetVar looks only at the top frame.
			ScriptArg result = GetVar(RESULT);
			m_script.m_call_stack.Pop();

			return result;
		}

		/// <summary>
		/// 関数かどうか
		/// </summary>
		/// <param name="_name">関数名</param>
		/// <returns>有効なら true</returns>
		public bool IsFunc(string _name)
		{
			return IsFunc(CRC.CRC32(_name));
		}

		/// <summary>
		/// 関数かどうか
		/// </summary>
		/// <param name="_name">関数名</param>
		/// <returns>有効なら true</returns>
		public bool IsFunc(uint _name)
		{
			return m_script.m_func_table.ContainsKey(_name);
		}
	}
}
