/**
 * @brief		スクリプトローダー
 */

using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/*
 * Script Arg.
 */
public class ScriptArg
{
	//! 型.
	public enum ArgType
	{
		/// <summary>
		/// The declared order gives Int, Float, String and Null the values 0 to 3, and Null is the
		/// state every new arg starts in before a constructor assigns one of the setters below.
		/// </summary>
		Int = 0,
		Float,
		String,
		Null,

		INT = Int, FLOAT = Float, STRING = String,	// GDSQuestConfig spells them so
	}

	/*
	 * Null Arg.
	 */
	public static readonly ScriptArg Null = new ScriptArg();

	/// <summary>
	/// m_value holds a boxed int for Int, a boxed float for Float, a string for String and null for
	/// Null; the getters cast it back by m_type, so every setter writes both fields together.
	/// </summary>
	private object			m_value;
	private ArgType			m_type = ArgType.Null;


	//! 型.
	public ArgType Type
	{
		get{ return m_type; }
	}
	//! 数値出力?.
	public bool IsNumber
	{
		get{ return (m_type == ArgType.Int) || (m_type == ArgType.Float); }
	}
	//! float?.
	public bool IsFloat
	{
		get{ return (m_type == ArgType.Float); }
	}
	//! 文字列?.
	public bool IsString
	{
		get{ return (m_type == ArgType.String); }
	}
	//! ヌル?.
	public bool IsNull
	{
		get{ return (m_type == ArgType.Null); }
	}
	//! int 値取得/設定.
	public int IntValue {
		get
		{
			if( m_type == ArgType.Int){
				return (int)m_value;
			}
			else if (m_type == ArgType.Float){
				// A float read as int truncates toward zero, so 2.7f gives 2 and -2.7f gives -2;
				// String and Null args read as 0.
				return (int)((float)m_value);
			}
			else {
				return 0;
			}
		}
		set
		{
			m_type = ArgType.Int;
			m_value = value;
		}
	}
	//! uint 値取得/設定.
	public uint UIntValue
	{
		// In C#'s default unchecked context the cast keeps the bits, so an Int arg holding -1
		// reads back as 4294967295.
		get{ return (uint)IntValue; }
		set{ IntValue = (int)value; }
	}
	//! float 値取得/設定.
	public float FloatValue
	{
		get
		{
			if( m_type == ArgType.Int){
				// An int widened to float can lose precision above 2^24, so 16777217 reads back as
				// 16777216.
				return (int)m_value;
			}
			else if (m_type == ArgType.Float){
				return (float)m_value;
			}
			else {
				return 0.0f;
			}
		}
		set
		{
			m_type = ArgType.Float;
			m_value = value;
		}
	}
	//! 文字列取得/設定.
	public string StringValue {
		get
		{
			// Numeric args return null here rather than being formatted, so a caller that wants
			// text from any arg has to check IsString or use Value.
			if( m_type == ArgType.String )
			{
				return (string)m_value;
			}
			else {
				return null;
			}
		}
		set
		{
			// Assigning null turns the arg into the Null type, not an empty String; the
			// parameterless constructor relies on this to build Null args.
			if( value == null)
			{
				m_type = ArgType.Null;
				m_value = null;
			}
			else
			{
				m_type = ArgType.String;
				m_value = value;
			}

		}
	}
	//! CRC値取得/設定.
	public uint CRCValue{
		get
		{
			// Numbers come back as their own value, with floats truncated, while strings are
			// hashed with CRC.CRC32. A tag can therefore be given either a number or a name and
			// still read one uint. Setting a value always stores it as Int.
			if( m_type == ArgType.Int)
			{
				return (uint)IntValue;
			}
			else if (m_type == ArgType.Float)
			{
				return (uint)FloatValue;
			}
			else if (m_type == ArgType.String)
			{
				return CRC.CRC32(StringValue);
			}
			return 0;
		}
		set
		{
			m_type = ArgType.Int;
			m_value = (int)value;
		}
	}
	//! bool値取得/設定.
	public bool BoolValue{
		// Any Int other than zero is true. A Float is tested after truncation, so 0.5f is false.
		// String and Null args are always false.
		get{ return IntValue != 0; }
		set
		{
			m_type = ArgType.Int;
			m_value = value?1:0;
		}
	}
	//! value取得/設定.
	public object Value
	{
		get{ return m_value; }
	}


	//! コンストラクタ(NULL).
	public ScriptArg() {
		// Routing null through the StringValue setter is what gives a freshly built arg the Null
		// type.
		this.StringValue = null;
	}
	//! コンストラクタ(char).
	public ScriptArg(sbyte _value) {
		this.IntValue = _value;
	}
	//! コンストラクタ(short).
	public ScriptArg(short _value) {
		this.IntValue = _value;
	}
	//! コンストラクタ(int).
	public ScriptArg(int _value) {
		this.IntValue = _value;
	}
	//! コンストラクタ(long).
	public ScriptArg(long _value) {
		// The unchecked cast keeps only the low 32 bits, so 4294967297L becomes 1.
		this.IntValue = (int)_value;
	}
	//! コンストラクタ(float).
	public ScriptArg(float _value) {
		this.FloatValue = _value;
	}
	//! コンストラクタ(double).
	public ScriptArg(double _value) {
		this.FloatValue = (float)_value;
	}
	//! コンストラクタ(string).
	public ScriptArg(string _value) {
		this.StringValue = _value;
	}

}


/**
 * @brief スクリプトのインタープリタ.
 */
public class ScriptInterpreter
{
	//! リザルト.
	public enum Result {
		/// <summary>
		/// Both Parse loops compare a handler's result only with Success, so any value that maps to
		/// Failure is logged as a tag error, and parsing then goes on to the next tag.
		/// </summary>
		Success = 0,
		Failure,

		// The table parsers return these other spellings; each is one of the two above.
		OK = Success, SUCCESS = Success, CONTINUE = Success, COMPLETE = Success, AGAIN = Success,
		ERROR = Failure, FAILED = Failure, NG = Failure, INVALID = Failure, INVALID_ARGS = Failure,
		INVALID_ARGUMENT = Failure, PARAM_ERROR = Failure, ARGV_FEW = Failure, ERRORBREAK = Failure, FINISH = Failure,
	}

	//! Tag コールバック.
	public delegate Result TagFunc(object _param, ScriptArg[] _args);
	//! 復号化コールバック.
	public delegate byte[] OnDecryptCallback(byte[] _data);
	//! メモリ確保コールバック.
	public delegate int OnAllocateByteArray(int _size);

	//! タグデータ.
	public class Tag
	{
		//! タグ名.
		public uint m_crc = 0;
		/// <summary>
		/// m_crc is the bitwise complement of CRC.CRC32(m_name). It serves as the Hashtable key in
		/// Parse: text lines are looked up by the same complemented hash of their first token, and
		/// binary records must carry this complemented value as m_tag_id.
		/// </summary>
		public string m_name = string.Empty;
		//! ファンクション.
		public TagFunc m_func = null;

		//! コンストラクタ(デリゲート).
		public Tag(TagFunc _func){
			// The bound method's own name becomes the tag name, so the method name is what a
			// script line must start with.
			this.m_name = _func.Method.Name;
			this.m_crc = ~CRC.CRC32(m_name);
			this.m_func = _func;
		}

		//! コンストラクタ 文字列、デリゲート.
		public Tag(string _name, TagFunc _func){
			this.m_name = _name;
			this.m_crc = ~CRC.CRC32(m_name);
			this.m_func = _func;
		}
	}


	/// <summary>
	/// Because Instance is not in the mask, GetMethods returns only static methods, and the _obj
	/// passed to Parse is used only for its type.
	/// </summary>
	private const System.Reflection.BindingFlags	BIND_FLAG = (System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);	//!< バインドフラグ.

#region テキストスクリプト.

	private static readonly string[]	m_line_code = new string[]{
		"\r\n",	// CR+LF
		"\n",	// LF
		"\r",	// CR
	};		// 改行コードのテーブル.
	/// <summary>
	/// Space, tab, comma and semicolon all separate unquoted tokens. Splitting drops empty entries,
	/// so runs of them collapse: "a, ,b" gives the two tokens a and b.
	/// </summary>
	private static readonly char[] m_spacer = new char[] {
		' ',
		'\t',
		',',
		';',
	};	// spacerのテーブル.
	/// <summary>
	/// m_is_string marks a token that came from between double quotes, so ArgsStringToArgs keeps it
	/// as text even when it reads as a number.
	/// </summary>
	private struct StrData
	{
		public string	m_string;
		public bool		m_is_string;		//!< 文字列指定か?.

		public StrData(string _str, bool _is_str)
		{
			this.m_string = _str;
			this.m_is_string = _is_str;
		}
	}

	// 文字列最大分.
	private static List<StrData>	m_work_list = new List<StrData>();

#endregion


#region バイナリスクリプト.
	/// <summary>
	/// Holds the four little-endian int32 values at the very start of the binary data, in the order
	/// ParseText2Bin reads them.
	/// </summary>
	private class TagParamBinHeader
	{
		// レコード数.
		public int	m_record_count;
		// テキストデータファイルオフセット.
		public int	m_text_data_file_offset;
		// テキストデータ総サイズ.
		public int	m_text_data_total_size;
		// テキストデータノード数.
		public int	m_text_data_node_count;
	};

	/// <summary>
	/// One record describes one tag call: a uint tag id, a byte giving the param count, a packed
	/// type table and one 4-byte value per param.
	/// </summary>
	private class TagParamBinRecode
	{
		public Header			m_header;
		public ParamType		m_param_types;
		public ParamValue[]		m_param_values;

		public struct Header
		{
			//! typeid.
			public uint		m_tag_id;
			//! param count.
			public byte		m_param_count;
		};
		public struct ParamType
		{
			public const int TypeString	= 0;
			public const int TypeInt	= 1;
			public const int TypeFloat	= 2;
			public byte[]	m_type_id;

			public int GetTypeId(int _idx)
			{
				if(m_type_id == null)
				{
					return -1;
				}
				// Each type byte packs four 2-bit codes, lowest bits first. For _idx 5 the code
				// sits in byte 1 at position 1, so it is read as (byte >> 2) & 0x03. A missing
				// table or an index past its end gives -1.
				int type_idx	= _idx / 4;
				int type_pos	= _idx % 4;
				if(type_idx >= m_type_id.Length)
				{
					return -1;
				}
				byte n = (byte)(m_type_id[type_idx] >> (type_pos * 2));
				return n & 0x03;
			}
		}
		/// <summary>
		/// The three fields overlay the same 4 bytes. The parser stores raw bits through
		/// m_uint_val, and RecodeToScriptArgs reads them back as int or float according to the type
		/// table, without any numeric conversion.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct ParamValue
		{
			[FieldOffset(0)] public int		m_int_val;
			[FieldOffset(0)] public uint	m_uint_val;
			[FieldOffset(0)] public float	m_flt_val;
		}
	};

	private class TagParamBinText
	{
		//! 文字テーブル.
		public byte[]		m_char;
	};

	/// <summary>
	/// Layout read by ParseText2BinDebug: a header of four int32 values, then one (tag id CRC, text
	/// offset) pair per node, then a text block.
	/// </summary>
	private class TagParamBinDebug
	{
		public Header		m_header;
		public Node[]		m_node;
		public Text			m_text;

		public struct Header
		{
			//! 総サイズ.
			public int		m_total_size;
			//! ノード数.
			public int		m_node_count;
			//! テキストオフセット.
			public int		m_text_offset;
			//! 総テキストサイズ.
			public int		m_total_text_size;
		};
		public struct Node
		{
			//! タグIDのCRC値.
			public uint		m_tag_id_crc;
			//! テキストオフセット.
			public int		m_text_offset;
		};
		public struct Text
		{
			//! 文字テーブル.
			public byte[]		m_char;
		}
	};


#endregion


	//! 復号化時のコールバック.
	private static OnDecryptCallback	m_callbackOnDecrypt = null;


	/**
	 * @brief 復号化コールバック登録.
	 */
	public static void RegisterCallbackOnDecrypt(OnDecryptCallback _callback)
	{
		// The callback is static, so it applies to every later binary Parse until it is cleared.
		// It receives the raw bytes, and whatever it returns is what gets parsed.
		m_callbackOnDecrypt = _callback;
	}
	/**
	 * @brief 復号化コールバック解除.
	 */
	public static void ClearCallbackOnDecrypt()
	{
		m_callbackOnDecrypt = null;
	}


	/**
	 * @brief アライン計算
	 * @param _val 丸める値
	 * @param _alg 丸めごとのビット数
	 */
	private static int CalcAlign(int _val, int _alg)
	{
		// _alg is a bit count, so this rounds _val up to a multiple of 2^_alg. With _alg 4 and
		// _val 17: mask 15, and (17+15)&~15 = 32. With _alg 2 and _val 5 the result is 8.
		int mask = (1 << _alg) - 1;
		return (_val + mask) & ~mask;
	}

	/**
	 * @brief バイト列から文字列を取得.
	 */
	private static string BytesToString(byte[] _bytes, int _idx)
	{
		// NULL 終端までの文字を取得.
		int null_idx = _idx;
		// Scans forward to the first zero byte or to the end of the array, then decodes the bytes
		// in between as UTF-8. An _idx that already points at a zero byte gives an empty string.
		for( ; (null_idx < _bytes.Length) && (_bytes[null_idx] != 0) ; null_idx++)
		{
		}
		string str	= Encoding.UTF8.GetString(_bytes, _idx, (null_idx - _idx));
		return str;
	}
	/**
	 * @brief バイト列から文字列を取得.
	 */
	private static StringData BytesToStringData(byte[] _bytes, int _idx)
	{
		// NULL 終端までの文字を取得.
		int null_idx = _idx;
		for( ; (null_idx < _bytes.Length) && (_bytes[null_idx] != 0) ; null_idx++)
		{
		}
		// Runs the same terminator scan, but passes the array, the start and the length to
		// StringData instead of decoding here.
		return new StringData(_bytes, _idx, null_idx - _idx);
	}

#region バイナリスクリプト.

	/**
	 * @brief バイナリスクリプトパース.
	 */
	private static int ParseText2Bin(byte[] _bytes, int _idx, out TagParamBinHeader _header, out TagParamBinRecode[] _recodes, out TagParamBinText _text)
	{
		// Walks the layout in order: the 16-byte header, the records, then the text block, each
		// section aligned as below. It returns the offset just past the text, rounded up to 16.
		int data_idx = _idx;

		TagParamBinHeader output_header		= new TagParamBinHeader();
		// レコード数.
		output_header.m_record_count		= BitConverterEx.ToInt32(_bytes,data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
		// テキストデータファイルオフセット.
		output_header.m_text_data_file_offset	= BitConverterEx.ToInt32(_bytes,data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
		// テキストデータ総サイズ.
		output_header.m_text_data_total_size	= BitConverterEx.ToInt32(_bytes,data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
		// テキストデータノード数.
		output_header.m_text_data_node_count= BitConverterEx.ToInt32(_bytes,data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
		// The header is exactly 16 bytes, so when _idx is 0 this leaves the index at 16.
		data_idx = CalcAlign(data_idx, 4);
		// レコード.
		TagParamBinRecode[] output_recodes = new TagParamBinRecode[output_header.m_record_count];
		for(int ii = 0 ; ii < output_header.m_record_count ; ++ii)
		{
			TagParamBinRecode tag_data	= new TagParamBinRecode();
			// ヘッダー.
			tag_data.m_header.m_tag_id			= BitConverterEx.ToUInt32(_bytes, data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
			tag_data.m_header.m_param_count		= _bytes[data_idx];	data_idx ++;		
			// 引数型ビットテーブル.
			int type_tbl_num	= (tag_data.m_header.m_param_count != 0) ? (int)Math.Ceiling(tag_data.m_header.m_param_count / 4.0) : 0;
			tag_data.m_param_types.m_type_id		= new byte[type_tbl_num];
			Array.Copy(_bytes, data_idx, tag_data.m_param_types.m_type_id, 0, type_tbl_num);	data_idx += type_tbl_num;
			// Pads to a multiple of 4 so the 4-byte values start aligned. A record at 16 with 5
			// params runs 16+4+1+2 = 23 bytes in, and the values then start at 24.
			data_idx = CalcAlign(data_idx, 2);
			// 引数.
			tag_data.m_param_values	= new TagParamBinRecode.ParamValue[tag_data.m_header.m_param_count];
			for(int param_idx = 0 ; param_idx < tag_data.m_header.m_param_count ; ++param_idx)
			{
				tag_data.m_param_values[param_idx].m_uint_val	= BitConverterEx.ToUInt32(_bytes, data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
			}
			// Values are 4 bytes each, so an index that was already aligned stays where it is. The
			// next record therefore starts on a 4-byte boundary.
			data_idx = CalcAlign(data_idx, 2);
			// 保存.
			output_recodes[ii]	= tag_data;
		}
		// The text block begins on a 16-byte boundary after the last record.
		data_idx			= CalcAlign(data_idx, 4);

		// テキスト.
		TagParamBinText output_text	= new TagParamBinText();
		// The whole text block is copied; string params hold byte offsets into this copy.
		output_text.m_char			= new byte[output_header.m_text_data_total_size];
		Array.Copy( _bytes, data_idx, output_text.m_char, 0, output_text.m_char.Length);
		data_idx	+= output_header.m_text_data_total_size;
		data_idx			= CalcAlign(data_idx, 4);

		_header		= output_header;
		_recodes	= output_recodes;
		_text		= output_text;

		return data_idx;
	}
	/**
	 * @brief バイナリスクリプトパース.
	 */
	private static int ParseText2BinDebug(byte[] _bytes, int _idx, out TagParamBinDebug _debug)
	{
		// Unlike ParseText2Bin, this adds no padding before the header or after the text; only the
		// node table is padded to 16 bytes.
		int data_idx = _idx;

		TagParamBinDebug tag_debug	= new TagParamBinDebug();
		// ヘッダー.
		tag_debug.m_header.m_total_size			= BitConverterEx.ToInt32(_bytes, data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
		tag_debug.m_header.m_node_count			= BitConverterEx.ToInt32(_bytes, data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
		tag_debug.m_header.m_text_offset		= BitConverterEx.ToInt32(_bytes, data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
		tag_debug.m_header.m_total_text_size	= BitConverterEx.ToInt32(_bytes, data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
		// ノード.
		tag_debug.m_node		= new TagParamBinDebug.Node[tag_debug.m_header.m_node_count];
		for(int ii = 0 ; ii < tag_debug.m_header.m_node_count ; ++ii)
		{
			tag_debug.m_node[ii].m_tag_id_crc	= BitConverterEx.ToUInt32(_bytes, data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
			tag_debug.m_node[ii].m_text_offset	= BitConverterEx.ToInt32(_bytes, data_idx, BitConverterEx.Endian.LITTLE);	data_idx += 4;
		}
		data_idx						= CalcAlign(data_idx, 4);
		// テキスト.
		tag_debug.m_text		= new TagParamBinDebug.Text();
		tag_debug.m_text.m_char	= new byte[tag_debug.m_header.m_total_text_size];
		Array.Copy( _bytes, data_idx, tag_debug.m_text.m_char, 0, tag_debug.m_text.m_char.Length);
		data_idx	+= tag_debug.m_header.m_total_text_size;

		_debug		= tag_debug;

		return data_idx;
	}
	/**
	 * @brief レコードの引数を ScriptArgに変換.
	 */
	private static ScriptArg[] RecodeToScriptArgs(ref TagParamBinRecode _recode, ref TagParamBinText _text)
	{
		ScriptArg[] output_args = new ScriptArg[_recode.m_header.m_param_count];
		if(output_args == null)
		{
			return null;
		}

		for(int ii = 0 ; ii < _recode.m_header.m_param_count ; ++ii)
		{
			ScriptArg scrip_arg = null;
			int arg_type		= _recode.m_param_types.GetTypeId(ii);
			// A type code of 3, or -1 from GetTypeId, matches no case, so that slot is left null.
			switch(arg_type)
			{
			  case TagParamBinRecode.ParamType.TypeString:
				// The value 0xffffffff marks an empty string. Any other value is taken as a byte
				// offset into _text.m_char, and the string is read up to its zero terminator.
				if(_recode.m_param_values[ii].m_uint_val == 0xffffffff)
				{
					scrip_arg	= new ScriptArg(string.Empty);
				}
				else
				{
					scrip_arg	= new ScriptArg(BytesToString(_text.m_char, _recode.m_param_values[ii].m_int_val));
				}
				break;
			  case TagParamBinRecode.ParamType.TypeInt:
				scrip_arg	= new ScriptArg(_recode.m_param_values[ii].m_int_val);
				break;
			  case TagParamBinRecode.ParamType.TypeFloat:
				scrip_arg	= new ScriptArg(_recode.m_param_values[ii].m_flt_val);
				break;
			}
			output_args[ii]	= scrip_arg;

		}
		return output_args;
	}


	/**
	 * @brief パース.
	 */
	public static bool Parse(byte[] _data, object _param, object _obj)
	{
		if((_data == null) || (_obj == null))
		{
			return false;
		}

		Hashtable tag_data_list			= new Hashtable();
		System.Reflection.MethodInfo[] methods	= _obj.GetType().GetMethods(BIND_FLAG);
		foreach(System.Reflection.MethodInfo method in methods)
		{
			// Passing false as the last argument makes CreateDelegate return null for methods that
			// don't fit the TagFunc signature, so those are skipped rather than throwing.
			System.Delegate del	= System.Delegate.CreateDelegate(typeof(TagFunc), method, false);
			TagFunc tag_func		= del as TagFunc;
			if(tag_func != null)
			{
				Tag tag_data	= new Tag(tag_func);
				// Hashtable.Add throws ArgumentException when a key is already present, so two
				// handler names that hash to the same value stop the Parse call.
				tag_data_list.Add(tag_data.m_crc, tag_data);
			}
		}

		return Parse(_data, _param, tag_data_list);
	}

	/**
	 * @brief パース.
	 */
	public static bool Parse(byte[] _data, object _param, Tag[] _tag_table)
	{
		if((_data == null) || (_tag_table == null))
		{
			return false;
		}
		Hashtable tag_data_list			= new Hashtable();
		foreach(Tag tag_data in _tag_table)
		{
			// A Tag array with a repeated name gives a repeated key, and Add throws for it before
			// any data is parsed.
			tag_data_list.Add(tag_data.m_crc, tag_data);
		}

		return Parse(_data, _param, tag_data_list);
	}

	/**
	 * @brief パース.
	 */
	private static bool Parse(byte[] _data, object _param, Hashtable _tag_table)
	{
		if((_data == null) || (_tag_table == null))
		{
			return false;
		}
		// パーサー.
		int		file_offset	= 0;
		// Decryption happens here, once per call, before any offsets are read.
		byte[]	decryption	= (m_callbackOnDecrypt != null) ? m_callbackOnDecrypt(_data) : _data;

		TagParamBinHeader	header;
		TagParamBinRecode[]	recode_data;
		TagParamBinText		text_data;

		file_offset	= ParseText2Bin(decryption, file_offset, out header, out recode_data, out text_data);
		decryption	= null;
		for(int ii = 0 ; ii < recode_data.Length ; ++ii)
		{
			// The Hashtable indexer returns null for an absent key, so a record with an unknown id
			// is logged and skipped.
			Tag		tag_data	= (Tag)_tag_table[recode_data[ii].m_header.m_tag_id];
			if(tag_data == null)
			{
				// Complementing the id again yields the plain CRC.CRC32 of the tag name for the
				// log.
				string error_str	= "Tag Error >> " + ~recode_data[ii].m_header.m_tag_id;
				Log.PrintGameData(error_str, Log.Level.Error);
				continue;
			}

			// コールバック実行.
			ScriptArg[] script_arg	= RecodeToScriptArgs(ref recode_data[ii], ref text_data);
			// Records run in file order. A failure is logged together with its args, and the loop
			// continues, so this method returns true whenever the data parses to the end.
			Result	result			= tag_data.m_func(_param, script_arg);
			if(result != Result.Success){
				System.Text.StringBuilder builder	= new System.Text.StringBuilder("Tag Error >> " + tag_data.m_name);

				foreach(ScriptArg arg in script_arg)
				{
					builder.Append(", ");
					builder.Append(arg.Value.ToString());
				}
				Log.PrintGameData(builder.ToString(), Log.Level.Error);
				continue;
			}
		}
		return true;
	}
#endregion


#region テキストスクリプト.
	/**
	 * @brief パース.
	 */
	public static bool Parse(string _str, object _param, object _obj)
	{
		if((_str == null) || (_obj == null))
		{
			return false;
		}

		Hashtable tag_data_list			= new Hashtable();
		System.Reflection.MethodInfo[] methods	= _obj.GetType().GetMethods(BIND_FLAG);
		foreach(System.Reflection.MethodInfo method in methods)
		{
			System.Delegate del	= System.Delegate.CreateDelegate(typeof(TagFunc), method, false);
			TagFunc tag_func		= del as TagFunc;
			if(tag_func != null)
			{
				Tag tag_data	= new Tag(tag_func);
				tag_data_list.Add(tag_data.m_crc, tag_data);
			}
		}

		return Parse(_str, _param, tag_data_list);
	}

	/**
	 * @brief パース.
	 */
	public static bool Parse(string _str, object _param, Tag[] _tag_table)
	{
		if((_str == null) || (_tag_table == null))
		{
			return false;
		}
		Hashtable tag_data_list			= new Hashtable();
		foreach(Tag tag_data in _tag_table)
		{
			tag_data_list.Add(tag_data.m_crc, tag_data);
		}

		return Parse(_str, _param, tag_data_list);
	}


	/**
	 * @brief パース.
	 */
	private static bool Parse(string _str, object _param, Hashtable _tag_table)
	{
		if((_str == null) || (_tag_table == null))
		{
			return false;
		}

		// Each line is one tag call. ReadLine ends lines at CR, LF or CR+LF.
		System.IO.StringReader	reader	= new System.IO.StringReader(_str);
		string	one_line;

		while((one_line = reader.ReadLine()) != null)
		{
			StrData[]	str_args	= LineToArgsString(one_line);

			if(str_args == null)
			{
				continue;
			}
			if(str_args.Length == 0)
			{
				continue;
			}
			// A line holding only a tag name yields an empty array, not null, and its handler
			// still runs. The first token is matched even if it was quoted.
			ScriptArg[] script_args	= ArgsStringToArgs(str_args, 1);	// タグ名が入っているので1文字ずらす.
			if(script_args == null)
			{
				continue;
			}
			// コールバックを探す.
			uint crc			= ~CRC.CRC32(str_args[0].m_string);
			Tag	tag_data		= (Tag)_tag_table[crc];
			if(tag_data != null){
				// コールバック実行.
				Result	result	= tag_data.m_func(_param, script_args);
				if(result != Result.Success){
					System.Text.StringBuilder builder	= new System.Text.StringBuilder("Tag Error >> " + tag_data.m_name);

					foreach(ScriptArg arg in script_args)
					{
						builder.Append(", ");
						builder.Append(arg.Value.ToString());
					}
					Log.PrintGameData(builder.ToString(), Log.Level.Error);
				}
			}
			else{
				string error_str	= "Unknown Tag >> " + str_args[0].m_string;
				Log.PrintGameData(error_str, Log.Level.Error);
			}
		}
		// Empties the shared static buffer so no tokens from the last line stay behind.
		m_work_list.Clear();
		return true;
	}



	//! スクリプトのパース.
	private static StrData[] LineToArgsString(string _line)
	{
		// m_work_list is static and shared across all calls. It is cleared at the start of each
		// line, and ToArray hands back a copy of it.
		m_work_list.Clear();
		//! コメントを切る.
		string one_line			= RemoveComment(_line);

		// 文字列の開始と終わりを探して、間にスペース文字が含まれていた場合は無視する.
		int start_idx			= 0;
		// Each pass splits the plain text before the next quote, then takes the quoted text as one
		// token; if no quote is left, it splits the remainder. Tag 1 "a b" 2 yields Tag, 1, the
		// quoted a b, and 2.
		while(start_idx < one_line.Length)
		{
			int w_start_idx	= start_idx;
			int tag_start	= one_line.IndexOf('"', start_idx);
			int tag_end		= one_line.IndexOf('"', tag_start + 1);
			if((tag_start >= 0) && (tag_start >= start_idx))
			{
				// 文字があったら.
				string work				= one_line.Substring(start_idx, tag_start - start_idx);
				string[] chop_arg		= work.Split(m_spacer, StringSplitOptions.RemoveEmptyEntries);
				if((chop_arg != null) && (chop_arg.Length > 0))
				{
					foreach( string arg in chop_arg )
					{
						m_work_list.Add(new StrData(arg, false));
					}
				}
				start_idx				= tag_start;	//!< 文字列の開始位置.
			}
			if((tag_start >= 0) && (tag_end >= 0))
			{
				// 文字列で区切る.
				string chop_tag			= one_line.Substring(tag_start + 1, tag_end - tag_start - 1);
				m_work_list.Add(new StrData(chop_tag, true));
				start_idx				= tag_end + 1;
			}
			if(tag_start < 0)
			{
				// ""がないので残り要素を解析.
				string work				= one_line.Substring(start_idx);
				string[] chop_arg		= work.Split(m_spacer, StringSplitOptions.RemoveEmptyEntries);
				if((chop_arg != null) && (chop_arg.Length > 0))
				{
					foreach( string arg in chop_arg )
					{
						m_work_list.Add(new StrData(arg, false));
					}
				}
				start_idx				= one_line.Length;
			}
			// 何も吐き出していないので強制的に終わらせる.
			if(start_idx == w_start_idx){
				start_idx++;
			}
		}
		return m_work_list.ToArray();
	}


	//! スクリプトからコメント部位を削除したもの.
	private static string RemoveComment(string _str)
	{
		string output	= _str;
		List<int> str_skip_list	= new List<int>();
		// "ダブルクオーテーションで囲まれた部位を探す.
		for(int ii = 0 ; ii < output.Length ; ii++)
		{
			// Each quote position is recorded, and the loop's ii++ then moves the search past it.
			// Consecutive entries form open/close pairs.
			ii	= output.IndexOf('"', ii);
			if(ii < 0)
			{
				break;
			}
			str_skip_list.Add(ii);	//保存しておく.
		}
		// //コメント部位を探して消す. 但し文字列にあたいする部位では削除しないのでスキップする.
		for(int ii = 0 ; ii < output.Length ; ii += 2)
		{
			// For Msg "a//b" // c the quotes sit at 4 and 9. The // at 6 lies inside that pair and
			// is kept. The search resumes at 8, finds // at 11, and cuts the line there, leaving
			// Msg "a//b" with its trailing space.
			ii	= output.IndexOf("//", ii);
			if(ii < 0)
			{
				break;
			}
			bool is_rm	= true;
			for(int str_idx = 0 ; str_idx < str_skip_list.Count ; str_idx += 2)
			{
				int anv_str_start	= str_skip_list[str_idx];
				// A final quote with no partner forms no pair, so it protects nothing.
				if(str_idx + 1 >= str_skip_list.Count){
					break;
				}
				int anv_str_end		= str_skip_list[str_idx+1];
				if((ii >= anv_str_start) && (ii < anv_str_end))
				{
					is_rm	= false;
					break;
				}
			}
			// 文字列に当たいする場所ではない.
			if(is_rm == true)
			{
				output	= output.Remove(ii);
			}
		}
		return output;
	}

	private static ScriptArg[] ArgsStringToArgs(StrData[] _args, int _start_idx)
	{
		// Quoted tokens stay text. An unquoted token that parses as a float under the invariant
		// culture becomes Float if it contains a dot; otherwise it tries uint, then int, then
		// falls back to float. So -5 becomes Int -5, 1e3 becomes Float 1000, and 4294967295
		// becomes Int -1 through the unchecked cast. Any token that parses as no number stays a
		// String.
		ScriptArg[] output_args		= new ScriptArg[_args.Length - _start_idx];
		for(int ii = 0 ; ii < output_args.Length ; ii++)
		{
			StrData chop_args	= _args[ii+_start_idx];
			float	flt			= 0.0f;
			int		int_val		= 0;
			UInt32	uint_val	= 0;
			if(chop_args.m_is_string == true)
			{
				// 文字列やで.
				output_args[ii]	= new ScriptArg(chop_args.m_string);
			}
			else if(float.TryParse(chop_args.m_string, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out flt) == true)
			{
				if(chop_args.m_string.IndexOf('.') >= 0){
					// 値的に小数点有りなので.
					output_args[ii]	= new ScriptArg(flt);
				}
				else if(UInt32.TryParse(chop_args.m_string, out uint_val) == true){
					// unsigned int再生.
					output_args[ii]	= new ScriptArg((int)uint_val);
				}
				else if(int.TryParse(chop_args.m_string, out int_val) == true){
					// int型再生.
					output_args[ii]	= new ScriptArg(int_val);
				}
				else {
					output_args[ii]	= new ScriptArg(flt);
				}
			}
			else if(UInt32.TryParse(chop_args.m_string, out uint_val) == true){
				// unsigned int再生.
				output_args[ii]	= new ScriptArg((int)uint_val);
			}
			else if(int.TryParse(chop_args.m_string, out int_val) == true)
			{
				// int型再生.
				output_args[ii]	= new ScriptArg(int_val);
			}
			else {
				output_args[ii]	= new ScriptArg(chop_args.m_string);
			}
		}
		return output_args;
	}
#endregion
}
