/*
 * Compiles condition text into byte code and runs it on a value stack. Build fills the function
 * table from the config through the three tags, keying each entry by the CRC32 of its name. Decode
 * is static and needs no table: it writes each call as OP_CALL with the CRC32 of the called name
 * and the argument count. Calc looks that CRC up in the table and invokes the public method of
 * that name on FuncInstance by reflection, so a call runs only if the name is both listed and
 * found there. Whatever Calc leaves on the stack becomes the results GetResult reads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// 条件式データクラス
/// The table (expression_func.cfg) lists the functions a condition may call. Conditions in the
/// other tables are written as text, e.g. GetItemNum("ITEM_A") >= 3 &amp;&amp; !IsActiveQuest(120),
/// and Decode turns them into a compact postfix code that Calc runs. A top-level comma gives
/// several results, read back by index with GetResult.
/// </summary>
public class GDSExpression : GDSBase
{
	/// <summary>
	/// 式の値（整数、小数、真偽）
	/// </summary>
	public class Value
	{
		/// <summary>
		/// Both forms are kept in step: an integer set also fills m_flt, and a float set truncates
		/// into m_int, so every getter answers whichever setter was used.
		/// </summary>
		long m_int;
		float m_flt;
		bool m_is_float;

		/// <summary>
		/// true and false become integers 1 and 0, so comparisons and arithmetic treat them like
		/// numbers.
		/// </summary>
		public void SetValue(bool _val) { SetValue(_val ? 1L : 0L); }
		public void SetValue(int _val) { SetValue((long)_val); }
		public void SetValue(uint _val) { SetValue((long)_val); }
		public void SetValue(long _val) { m_int = _val; m_flt = _val; m_is_float = false; }
		public void SetValue(float _val) { m_flt = _val; m_int = (long)_val; m_is_float = true; }

		public bool IsFloat { get { return m_is_float; } }
		/// <summary>
		/// Narrowing is unchecked and drops the high bits: 0x100000001 reads as 1 through
		/// GetValueS32.
		/// </summary>
		public int GetValueS32() { return unchecked((int)m_int); }
		public uint GetValueU32() { return unchecked((uint)m_int); }
		/// <summary>
		/// For a float value this gives the truncated integer, e.g. -2.7f gives -2.
		/// </summary>
		public long GetValueS64() { return m_int; }
		public float GetValueF32() { return m_is_float ? m_flt : m_int; }
		/// <summary>
		/// A float is tested as a float, so 0.4f is true even though its integer form is 0.
		/// </summary>
		public bool GetValueBool() { return m_is_float ? m_flt != 0f : m_int != 0; }
	}

	/// <summary>
	/// 関数情報
	/// </summary>
	public class Func
	{
		/// <summary>
		/// id is the CRC32 of func_name, the same number Decode writes after OP_CALL.
		/// </summary>
		public uint id;
		public string func_name = string.Empty;
	}

	// コード
	const byte OP_END = 0x00;
	/// <summary>
	/// Operand bytes follow the op byte in BitConverter's byte order: OP_INT takes 9 bytes in all,
	/// OP_FLOAT 5 and OP_CALL 6. Every other op is a single byte that works only on the stack.
	/// </summary>
	const byte OP_INT = 0x01;		// + int64
	const byte OP_FLOAT = 0x02;		// + float32
	const byte OP_CALL = 0x03;		// + uint32 (crc of name) + byte (argc)
	const byte OP_NOT = 0x10;
	const byte OP_NEG = 0x11;
	/// <summary>
	/// Ops from here down pop two values and are handled by Binary, which also rejects any op byte
	/// it does not know.
	/// </summary>
	const byte OP_ADD = 0x20;
	const byte OP_SUB = 0x21;
	const byte OP_MUL = 0x22;
	const byte OP_DIV = 0x23;
	const byte OP_EQ = 0x30;
	const byte OP_NE = 0x31;
	const byte OP_LT = 0x32;
	const byte OP_LE = 0x33;
	const byte OP_GT = 0x34;
	const byte OP_GE = 0x35;
	const byte OP_AND = 0x40;
	const byte OP_OR = 0x41;

	Collection<Func, uint> m_FuncList = new Collection<Func, uint>();

	/// <summary>
	/// Object whose public methods the conditions call by name (a GDSExpressionFunc, set by
	/// GameDataManager).
	/// </summary>
	public object FuncInstance { get; set; }
	List<Value> m_Results = new List<Value>();

	/// <summary>
	/// The begin tag sizes the table, each EXP_FUNC tag adds one function, and the end tag does
	/// nothing.
	/// </summary>
	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag( EXP_FUNC_LIST_BEG ),
		new ScriptInterpreter.Tag( EXP_FUNC ),
		new ScriptInterpreter.Tag( "EXP_FUNC_LIST_END", GDSBase._DUMMY_FUNC ),
	};

	//--------------------------------------------------------------
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first keeps a rebuild from holding functions or results from earlier data.
		Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
	}

	public override void Clear()
	{
		m_FuncList.Clear();
		m_Results.Clear();
	}

	private static ScriptInterpreter.Result EXP_FUNC_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		GDSExpression this_ = (GDSExpression)_param;
		this_.m_FuncList.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result EXP_FUNC(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1 || string.IsNullOrEmpty(_args[0].StringValue)) return ScriptInterpreter.Result.Failure;
		Func func = new Func();
		func.func_name = _args[0].StringValue;
		// This is the same CRC32 that Decode writes for a call of this name, and it is how OP_CALL
		// finds the entry.
		func.id = CRC.CRC32(func.func_name);
		GDSExpression this_ = (GDSExpression)_param;
		this_.m_FuncList.Add(func.id, func);
		return ScriptInterpreter.Result.Success;
	}

	public Func SearchFunc(uint _id)
	{
		return m_FuncList.Search(_id);
	}

	//--------------------------------------------------------------
	/// <summary>
	/// 条件式を実行する。コードが無い、または実行できなければfalse。結果はGetResultで取る
	/// </summary>
	public bool Calc(byte[] _code)
	{
		// Results are cleared first, so after a failed run GetResult answers false for every
		// index.
		m_Results.Clear();
		if (_code == null || _code.Length == 0) return false;

		Stack<Value> stack = new Stack<Value>();
		int idx = 0;
		// A zero byte ends the run, as does the end of the array; zero bytes inside operands are
		// stepped over by the idx advances.
		while (idx < _code.Length && _code[idx] != OP_END) {
			byte op = _code[idx++];
			Value v = new Value();
			switch (op) {
			case OP_INT:
				v.SetValue(BitConverter.ToInt64(_code, idx)); idx += 8;
				break;
			case OP_FLOAT:
				v.SetValue(BitConverter.ToSingle(_code, idx)); idx += 4;
				break;
			case OP_CALL: {
				uint id = BitConverter.ToUInt32(_code, idx); idx += 4;
				// argc is one byte. Arguments are popped last-first, so argv keeps the order they
				// were written in.
				int argc = _code[idx++];
				if (stack.Count < argc) return false;
				Value[] argv = new Value[argc];
				for (int i = argc - 1; i >= 0; i--) argv[i] = stack.Pop();
				Func func = SearchFunc(id);
				// GetMethod by name alone looks only at public methods of FuncInstance's runtime
				// type.
				MethodInfo method = (func != null && FuncInstance != null) ? FuncInstance.GetType().GetMethod(func.func_name) : null;
				if (method == null) {
					Debug.LogWarning("GDSExpression[W] Not Found Func! ID = " + id);
					return false;
				}
				// The method receives (v, argc, argv) and writes its result into v, which is
				// pushed like any other value; a method that sets nothing leaves integer 0.
				method.Invoke(FuncInstance, new object[] { v, argc, argv });
				break;
			}
			case OP_NOT:
			case OP_NEG: {
				if (stack.Count < 1) return false;
				Value a = stack.Pop();
				// NOT always gives integer 1 or 0, while NEG keeps its operand float or integer.
				if (op == OP_NOT) v.SetValue(!a.GetValueBool());
				else if (a.IsFloat) v.SetValue(-a.GetValueF32());
				else v.SetValue(-a.GetValueS64());
				break;
			}
			default: {
				if (stack.Count < 2) return false;
				// b is popped first because it was pushed last, so for a - b the left operand is
				// a.
				Value b = stack.Pop();
				Value a = stack.Pop();
				if (!Binary(op, a, b, v)) return false;
				break;
			}
			}
			stack.Push(v);
		}
		// A Stack enumerates from the top, so the reverse restores written order: for "A, B",
		// index 0 is A.
		m_Results.AddRange(stack);
		m_Results.Reverse();
		return m_Results.Count > 0;
	}

	static bool Binary(byte _op, Value _a, Value _b, Value _ret)
	{
		// If either side is a float, both sides are computed and compared as floats: 3 + 0.5 gives
		// float 3.5, and 3 == 3.0 is true.
		bool flt = _a.IsFloat || _b.IsFloat;
		float fa = _a.GetValueF32(), fb = _b.GetValueF32();
		long ia = _a.GetValueS64(), ib = _b.GetValueS64();
		int cmp = flt ? fa.CompareTo(fb) : ia.CompareTo(ib);
		switch (_op) {
		case OP_ADD: if (flt) _ret.SetValue(fa + fb); else _ret.SetValue(ia + ib); break;
		case OP_SUB: if (flt) _ret.SetValue(fa - fb); else _ret.SetValue(ia - ib); break;
		case OP_MUL: if (flt) _ret.SetValue(fa * fb); else _ret.SetValue(ia * ib); break;
		// Integer division truncates toward zero (7 / 2 gives 3, -7 / 2 gives -3), and a zero
		// divisor fails the whole run; float division by zero gives an infinity or NaN instead.
		case OP_DIV:
			if (flt) { _ret.SetValue(fa / fb); }
			else { if (ib == 0) return false; _ret.SetValue(ia / ib); }
			break;
		case OP_EQ: _ret.SetValue(cmp == 0); break;
		case OP_NE: _ret.SetValue(cmp != 0); break;
		case OP_LT: _ret.SetValue(cmp < 0); break;
		case OP_LE: _ret.SetValue(cmp <= 0); break;
		case OP_GT: _ret.SetValue(cmp > 0); break;
		case OP_GE: _ret.SetValue(cmp >= 0); break;
		// Both sides were computed before this op, so there is no short-circuit: function calls on
		// both sides always run.
		case OP_AND: _ret.SetValue(_a.GetValueBool() && _b.GetValueBool()); break;
		case OP_OR: _ret.SetValue(_a.GetValueBool() || _b.GetValueBool()); break;
		default: return false;
		}
		return true;
	}

	/// <summary>
	/// 実行結果(真偽)の取得。無い番号はfalse
	/// </summary>
	public bool GetResult(int _idx = 0)
	{
		if (_idx < 0 || _idx >= m_Results.Count) return false;
		return m_Results[_idx].GetValueBool();
	}

	//--------------------------------------------------------------
	// 条件式テキスト -> コード
	//--------------------------------------------------------------
	/// <summary>
	/// Turns a condition text into code for Calc. Empty text or a text that does not parse gives
	/// null, which Calc reports as "no condition". Quoted strings and bare names stand for their
	/// CRC32 (flag, item and quest ids are written by name).
	/// </summary>
	public static byte[] Decode(string _src)
	{
		// Whitespace-only text also gives null.
		if (string.IsNullOrEmpty(_src) || _src.Trim().Length == 0) return null;
		Parser p = new Parser(_src);
		try {
			p.List();
			// List stops at the first token it cannot use, so leftover text such as a stray ')' is
			// caught here.
			if (p.pos < _src.Length) throw new FormatException("unexpected '" + _src[p.pos] + "'");
		} catch (FormatException e) {
			Debug.LogError("GDSExpression[E] " + e.Message + " : " + _src);
			return null;
		}
		p.code.Add(OP_END);
		return p.code.ToArray();
	}

	class Parser
	{
		public string src;
		public int pos;
		public List<byte> code = new List<byte>();

		public Parser(string _src) { src = _src; }

		void Skip() { while (pos < src.Length && char.IsWhiteSpace(src[pos])) pos++; }

		bool Eat(string _tok)
		{
			Skip();
			// With a length limit, CompareOrdinal reads only the text that is left, so a token
			// longer than the remaining text never matches.
			if (string.CompareOrdinal(src, pos, _tok, 0, _tok.Length) != 0) return false;
			// "<" must not take the first half of "<=", nor "!" of "!="
			if (_tok.Length == 1 && pos + 1 < src.Length && src[pos + 1] == '=' && "<>!=".IndexOf(_tok[0]) >= 0) return false;
			pos += _tok.Length;
			return true;
		}

		void Expect(string _tok) { if (!Eat(_tok)) throw new FormatException("'" + _tok + "' expected at " + pos); }

		/// <summary>
		/// Each comma-separated Or expression leaves one value, and each of these becomes a
		/// separate result in Calc.
		/// </summary>
		public void List()
		{
			Or();
			while (Eat(",")) Or();
			Skip();
		}

		/// <summary>
		/// Precedence runs from loosest to tightest: ||, then &amp;&amp;, then a single comparison,
		/// then + and -, then * and /, then unary ! and -. Each level emits its operator after both
		/// operands, so a + b * c becomes a b c * +.
		/// </summary>
		void Or() { And(); while (Eat("||")) { And(); code.Add(OP_OR); } }
		void And() { Cmp(); while (Eat("&&")) { Cmp(); code.Add(OP_AND); } }

		/// <summary>
		/// Only one comparison is read per level: in 1 &lt; 2 &lt; 3 the second '&lt;' is left
		/// unread, and Decode reports it.
		/// </summary>
		void Cmp()
		{
			Add();
			// Two-character operators are tried before one-character ones, so "<=" is never read
			// as "<".
			string[] ops = { "==", "!=", "<=", ">=", "<", ">" };
			byte[] codes = { OP_EQ, OP_NE, OP_LE, OP_GE, OP_LT, OP_GT };
			for (int i = 0; i < ops.Length; i++) {
				if (Eat(ops[i])) { Add(); code.Add(codes[i]); return; }
			}
		}

		void Add()
		{
			Mul();
			while (true) {
				// Operators of one level bind left to right: 8 - 3 - 2 emits 8 3 - 2 -, giving 3.
				if (Eat("+")) { Mul(); code.Add(OP_ADD); }
				else if (Eat("-")) { Mul(); code.Add(OP_SUB); }
				else return;
			}
		}

		void Mul()
		{
			Unary();
			while (true) {
				if (Eat("*")) { Unary(); code.Add(OP_MUL); }
				else if (Eat("/")) { Unary(); code.Add(OP_DIV); }
				else return;
			}
		}

		void Unary()
		{
			// Unary ops nest to the right: !!x emits x ! !, and -3 is NEG applied to 3, not a
			// negative literal.
			if (Eat("!")) { Unary(); code.Add(OP_NOT); }
			else if (Eat("-")) { Unary(); code.Add(OP_NEG); }
			else Primary();
		}

		void Primary()
		{
			Skip();
			if (pos >= src.Length) throw new FormatException("value expected at end");
			char c = src[pos];
			// Parentheses hold one Or expression, not a comma list.
			if (Eat("(")) { Or(); Expect(")"); return; }
			// A quoted string has no escapes: the first closing quote ends it, and the text
			// between the quotes is pushed as its CRC32.
			if (c == '"') {
				int end = src.IndexOf('"', pos + 1);
				if (end < 0) throw new FormatException("unclosed string");
				PushInt(CRC.CRC32(src.Substring(pos + 1, end - pos - 1)));
				pos = end + 1;
				return;
			}
			int start = pos;
			// A number token runs over letters, digits and dots. It is read as hex after 0x (0x1F
			// pushes 31), otherwise as a long, otherwise as an invariant-culture float; 12abc
			// fails as a bad number.
			if (char.IsDigit(c)) {
				while (pos < src.Length && (char.IsLetterOrDigit(src[pos]) || src[pos] == '.')) pos++;
				string num = src.Substring(start, pos - start);
				long l;
				float f;
				if (num.StartsWith("0x") || num.StartsWith("0X")) {
					PushInt(Convert.ToInt64(num.Substring(2), 16));
				} else if (long.TryParse(num, out l)) {
					PushInt(l);
				} else if (float.TryParse(num, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) {
					code.Add(OP_FLOAT);
					code.AddRange(BitConverter.GetBytes(f));
				} else {
					throw new FormatException("bad number " + num);
				}
				return;
			}
			if (char.IsLetter(c) || c == '_') {
				while (pos < src.Length && (char.IsLetterOrDigit(src[pos]) || src[pos] == '_')) pos++;
				string name = src.Substring(start, pos - start);
				// In a call, each argument is a full Or expression pushed before the OP_CALL,
				// which is followed by the CRC32 of the name and the argument count.
				if (Eat("(")) {
					int argc = 0;
					if (!Eat(")")) {
						do { Or(); argc++; } while (Eat(","));
						Expect(")");
					}
					code.Add(OP_CALL);
					code.AddRange(BitConverter.GetBytes(CRC.CRC32(name)));
					code.Add((byte)argc);
				} else if (name == "true" || name == "false") {
					// Any other bare name pushes its CRC32, the same value its quoted form gives,
					// so ITEM_A and "ITEM_A" are equal.
					PushInt(name == "true" ? 1 : 0);
				} else {
					PushInt(CRC.CRC32(name));
				}
				return;
			}
			// Any other character, such as '@', cannot start a value.
			throw new FormatException("unexpected '" + c + "' at " + pos);
		}

		/// <summary>
		/// A uint CRC is widened here to a long, so it stays non-negative and equals a function
		/// result set from the same uint.
		/// </summary>
		void PushInt(long _val)
		{
			code.Add(OP_INT);
			code.AddRange(BitConverter.GetBytes(_val));
		}
	}
}
