/*
 * Provides the built-in commands that EasyScript binds through FUNC_TABLE. EasyScript.Parse keys
 * each delegate by the CRC32 of its method name, so a script command must be spelled exactly VAR,
 * SET, CALL, PRINT or PARSE to reach them. Each command reads its arguments through CallInfo,
 * where GetArg turns an "@name" string into the value of that variable. Each command returns false
 * when it gets too few arguments. EasyScript logs that false and stops running the rest of the
 * current function's commands.
 */
using System;
using System.Reflection;
using UnityEngine;
public class EasyScriptFunc
{
	/// <summary>
	/// Order here does not matter, since lookup is by name CRC. If two delegates share a method
	/// name, only the first is kept.
	/// </summary>
	public static EasyScript.CommandFunc[] FUNC_TABLE = new EasyScript.CommandFunc[] {
		new EasyScript.CommandFunc(VAR),
		new EasyScript.CommandFunc(SET),
		new EasyScript.CommandFunc(CALL),
		new EasyScript.CommandFunc(PRINT),
		new EasyScript.CommandFunc(PARSE),
	};

	/// <summary>
	/// Filled on the first FindType call and reused after that. Assemblies loaded later are never
	/// searched.
	/// </summary>
	private static Assembly[] sm_assembles = null;

    /// <summary>
    /// 変数生成
    /// </summary>
    /// <param name="_call">[0] = 変数名, [1] = 値</param>
    /// <returns></returns>
	private static bool VAR(EasyScript.CallInfo _call)
	{
		if(_call.ArgNum < 2) {
			return false;
		}

		// Argument 0 is the variable name as a CRC. CreateVar puts the variable only in the top
		// frame, and overwrites any value already there.
		_call.CreateVar(_call.GetArg(0).CRCValue, _call.GetArg(1));

		return true;
	}

    /// <summary>
    /// 変数設定
    /// </summary>
    /// <param name="_call">[0] = 変数名, [1] = 値</param>
    /// <returns></returns>
	private static bool SET(EasyScript.CallInfo _call)
	{
		if(_call.ArgNum < 2) {
			return false;
		}

		// SetVar walks the call stack from the top frame down and changes the first frame that
		// already holds the name. If no frame holds it, nothing is created.
		_call.SetVar(_call.GetArg(0).CRCValue, _call.GetArg(1));

		return true;
	}

    /// <summary>
    /// 関数呼出
    /// </summary>
    /// <param name="_call">[0] = 関数名, [1 - x] = 引数</param>
    /// <returns></returns>
	private static bool CALL(EasyScript.CallInfo _call)
	{
		if(_call.ArgNum < 1) {
			return false;
		}

		// By the time SetVar runs, CallFunc has popped the callee's frame, so the caller's
		// "result" is updated; every frame has one. GetArgs(1) gives null when only a name is
		// passed, and the callee's parameters then stay Null.
		_call.SetVar(EasyScript.RESULT, _call.CallFunc(_call.GetArg(0).CRCValue, _call.GetArgs(1)));

		return true;
	}

	private static bool PRINT(EasyScript.CallInfo _call)
	{
		if(_call.ArgNum < 1) {
			return false;
		}

		Debug.LogError(_call.GetArg(0).StringValue);

		return true;
	}

	private static bool PARSE(EasyScript.CallInfo _call)
	{
		if(_call.ArgNum < 1) {
			return false;
		}

		// The first argument is a dotted path. Every later argument can be referred to inside that
		// path by its index.
		_call.SetVar(EasyScript.RESULT, ParseFunc(_call.GetArg(0).StringValue, _call.GetArgs(1)));

		return true;
	}

	private static ScriptArg ParseFunc(string _text, params ScriptArg[] _args)
	{
		// The text is walked one dot-separated segment at a time. cur_obj holds either a Type (for
		// static access) or an instance. For example, with "A.B(x0)", the segment "A" resolves to
		// a type and "B(x0)" then invokes a method on it.
		string[] list = _text.Split(new char[]{'.'}, StringSplitOptions.RemoveEmptyEntries);
		object cur_obj = null;
		foreach(string arg_text in list) {
			int begin_idx = arg_text.IndexOf('(');
			int end_idx = (begin_idx >= 0) ? arg_text.IndexOf(')', begin_idx) : -1;
			if(begin_idx >= 0 && end_idx >= 0) {
				string func_name = arg_text.Substring(0, begin_idx);
				if(cur_obj == null) {
					//なんかのエラー
					continue;
				}

				//関数
				Type cur_type = cur_obj as Type;
				object obj = null;
				if(cur_type == null) {
					cur_type = cur_obj.GetType();
					obj = cur_obj;
				}
				// Each argument token drops its first character and parses the rest as an index
				// into _args. For example, "x1" gives _args[1]. A token whose rest is not a number
				// leaves its slot null.
				string func_args = arg_text.Substring(begin_idx+1, end_idx-begin_idx-1);
				string[] func_arg_list = func_args.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
				// The match is on name, and on argument count only when the name is overloaded.
				MethodInfo method = FindMethod(cur_type, func_name, func_arg_list.Length);
				if(method != null) {
					ParameterInfo[] args = method.GetParameters();
					object[] args_param = (func_arg_list.Length > 0) ? new object[func_arg_list.Length] : null;
					if(args_param != null) {
						for(int idx = 0; idx < args_param.Length; ++idx) {
							func_arg_list[idx] = func_arg_list[idx].Trim();

							string arg_index = func_arg_list[idx].Substring(1, func_arg_list[idx].Length-1);
							int arg_auto_index = -1;
							if(int.TryParse(arg_index, out arg_auto_index)) {
								switch(_args[arg_auto_index].Type) {
								case ScriptArg.ArgType.Int:
									args_param[idx] = _args[arg_auto_index].IntValue;
									break;
								case ScriptArg.ArgType.Float:
									args_param[idx] = _args[arg_auto_index].FloatValue;
									break;
								case ScriptArg.ArgType.String:
									args_param[idx] = _args[arg_auto_index].StringValue;
									break;
								}
										
								// A bool parameter takes BoolValue straight away. Every other type
								// is converted from the copied Int, Float or String value.
								if(args[idx].ParameterType == typeof(bool)) {
									args_param[idx] = _args[arg_auto_index].BoolValue;
								}
								else {
									args_param[idx] = Convert.ChangeType(args_param[idx], args[idx].ParameterType);
								}
							}
						}
					}
					cur_obj = method.Invoke(obj, args_param);
				}
			}
			else {
				//関数じゃない
				Type cur_type = cur_obj as Type;
				object obj = null;
				if(cur_type == null) {
					// A bare segment with no current type is first tried as a full type name on
					// its own.
					cur_type = FindType(arg_text);
					if(cur_type != null) {
						cur_obj = cur_type;	//静的解析結果
						continue;
					}
					cur_type = (cur_obj != null) ? cur_obj.GetType() : null;
					obj = cur_obj;
				}

				if(cur_type == null) {
					Debug.LogError("Parse Error => [" + _text + "]");
					return ScriptArg.Null;	//無理だろう
				}

				//取得
				PropertyInfo prop_info = cur_type.GetProperty(arg_text);
				if(prop_info != null) {
					cur_obj = prop_info.GetValue(obj, null);
					continue;
				}
		
				FieldInfo field_info = cur_type.GetField(arg_text);
				if(field_info != null) {
					cur_obj = field_info.GetValue(obj);
					continue;
				}

				// Nested types are named Outer+Inner by the runtime, so this reaches a nested type
				// after fields and properties are ruled out.
				cur_type = FindType(cur_type.FullName +"+"+ arg_text);
				if(cur_type != null) {
					cur_obj = cur_type;	//静的解析結果
					continue;
				}

				//ファンクションが見れればnull返しても仕方がないかな
			}
		}

		// If nothing resolved, the original text itself becomes the result.
		if(cur_obj == null) {
			cur_obj = _text;
		}

		ScriptArg result = ScriptArg.Null;
		if(cur_obj != null) {
			Type type = cur_obj.GetType();
			if(type == typeof(byte) || type == typeof(sbyte) ||
			   type == typeof(ushort) || type == typeof(short) ||
			   type == typeof(uint) || type == typeof(int) ||
			   type == typeof(ulong) || type == typeof(long)) {
				// Integers of all widths are narrowed with Convert.ToInt32, which throws for
				// values outside the int range. Anything that is not a number, including a Type,
				// becomes its ToString text.
				result = new ScriptArg(Convert.ToInt32(cur_obj));
			}
			else if(type == typeof(float) || type == typeof(double)) {
				result = new ScriptArg(Convert.ToSingle(cur_obj));
			}
			else {
				result = new ScriptArg(cur_obj.ToString());
			}
		}
		return result;
	}

	/// <summary>
	/// GetMethod finds a lone public method by name. Only an ambiguous overload set falls back to
	/// the first method with _arg_num parameters, and if none matches the result is null.
	/// </summary>
	private static MethodInfo FindMethod(Type _type, string _name, int _arg_num)
	{
		try {
			return _type.GetMethod(_name);
		}
		catch(AmbiguousMatchException) {
			foreach(MethodInfo method in _type.GetMethods()) {
				if(method.Name == _name && method.GetParameters().Length == _arg_num) {
					return method;
				}
			}
			return null;
		}
	}

	private static Type FindType(string _name)
	{
		if(string.IsNullOrEmpty(_name)) {
			return null;
		}

		if(sm_assembles == null) {
			sm_assembles = AppDomain.CurrentDomain.GetAssemblies();
		}

		foreach(Assembly assemble in sm_assembles) {
			Type type = assemble.GetType(_name);
			if(type != null) {
				return type;
			}
		}

		return null;
	}
}
