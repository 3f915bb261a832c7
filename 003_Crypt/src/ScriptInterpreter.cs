/*
 * Runs tag-driven scripts by calling a registered TagFunc for each command, reading either plain
 * text or a packed binary form. The text path splits input into lines and cuts "//" comments that
 * lie outside quotes. It then breaks each line into quoted strings and bare words, turns the words
 * after the first into ScriptArg values, and finds the tag by the first word's string hash. The
 * binary path passes the bytes through the optional global decrypt callback, reads a header,
 * aligned records and a text pool, and finds each tag by its inverted CRC. Unknown tags and
 * failing handlers are logged and skipped, so later commands still run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

//=============================================================================
//
//	スクリプト解釈
//
//=============================================================================

//=============================================================================
/*!	引数 */
//=============================================================================
public class ScriptArg
{
	//	値の種類
	public enum ArgType
	{
		/// <summary>
		/// Int and Float carry numbers, String carries text, and Null marks an argument without a
		/// value; the getters below convert between the numeric kinds but never parse text.
		/// </summary>
		Int,
		Float,
		String,
		Null,
	}

	//	保持データ
	private ArgType		m_type	= ArgType.Null;
	/// <summary>
	/// Holds a boxed int, a boxed float or a string that matches m_type; the getters unbox by the
	/// stored type, so every setter assigns m_type and m_value together.
	/// </summary>
	private System.Object	m_value	= null;

	//	コンストラクタ
	public ScriptArg()
	{
		// Assigning null through StringValue types the argument as Null, so IsNull is true for a
		// default-constructed ScriptArg.
		StringValue = null;
	}

	public ScriptArg( sbyte _value )
	{
		IntValue = _value;
	}

	public ScriptArg( short _value )
	{
		IntValue = _value;
	}

	public ScriptArg( int _value )
	{
		IntValue = _value;
	}

	public ScriptArg( long _value )
	{
		// The cast keeps only the low 32 bits, so 4294967297 becomes 1.
		IntValue = (int)_value;
	}

	public ScriptArg( float _value )
	{
		FloatValue = _value;
	}

	public ScriptArg( double _value )
	{
		FloatValue = (float)_value;
	}

	public ScriptArg( string _value )
	{
		StringValue = _value;
	}

	//	値の種類
	public ArgType Type
	{
		get { return m_type; }
	}

	//	数値型か
	public bool IsNumber
	{
		get { return m_type == ArgType.Int || m_type == ArgType.Float; }
	}

	//	NULL型か
	public bool IsNull
	{
		get { return m_type == ArgType.Null; }
	}

	//	値設定
	public int IntValue
	{
		// A float is truncated toward zero, so 2.7 gives 2 and -2.7 gives -2; strings and Null
		// read as 0.
		get { if( m_type == ArgType.Int ) return (int)m_value; 
			if( m_type == ArgType.Float ) return (int)(float)m_value; 
			return 0; }
		set { m_type = ArgType.Int; m_value = value; }
	}

	public float FloatValue
	{
		// An int converts exactly only up to 2^24 in magnitude; strings and Null read as 0.
		get { if( m_type == ArgType.Int ) return (int)m_value; 
			if( m_type == ArgType.Float ) return (float)m_value; 
			return 0.0f; }
		set { m_type = ArgType.Float; m_value = value; }
	}

	public string StringValue
	{
		// Only a String-typed argument yields text; numeric arguments return null rather than
		// being formatted.
		get { if( m_type == ArgType.String ) return (string)m_value; return null; }
		set
		{
			if( value == null )
			{ m_type = ArgType.Null; m_value = null; }
			else
			{ m_type = ArgType.String; m_value = value; }
		}
	}

	public bool BoolValue
	{
		// Reads through IntValue, so a float argument of 0.5 truncates to 0 and reads as false,
		// while -1 reads as true.
		get { return IntValue == 0 ? false : true; }
		set { m_type = ArgType.Int; m_value = value ? 1 : 0; }
	}

	public object Value
	{
		get { return m_value; }
	}
}

//=============================================================================
/*!	スクリプトインタプリタ */
//=============================================================================
public class ScriptInterpreter
{
	//==============================
	// 型宣言
	//==============================

	/*!	タグ callback */
	public enum Result
	{
		Success,
		Failure,
	}
	/// <summary>
	/// A handler receives the opaque parameter given to Parse and the converted arguments;
	/// returning Failure only produces an error log, and parsing carries on with the next command.
	/// </summary>
	public delegate Result TagFunc( System.Object _param, ScriptArg[] _args );


	//==============================
	// データ
	//==============================
	// 定数
	static readonly string[]	m_line_code	= { "\r\n", "\n", "\r" };			//!< 改行コード
	/// <summary>
	/// Bare text is split on space, tab, comma and semicolon, so 1,2;3 yields three tokens; these
	/// characters lose that meaning only inside double quotes.
	/// </summary>
	static readonly char[]		m_spacer	= { ' ', '\t', ',', ';' };			//!< データ分割用のスペーサー

	/// <summary>
	/// Shared buffer reused by LineToArgsString; it is cleared on each call and copied out with
	/// ToArray, so an array already returned stays intact after later calls.
	/// </summary>
	static List<StrData>		m_work_list			= new List<StrData>();	//!< 引数解析用ワーク
	/// <summary>
	/// Applies to every binary Parse until ClearCallbackOnDecrypt is called; when it is null, the
	/// raw bytes are parsed as they are.
	/// </summary>
	static OnDecryptCallback	m_callbackOnDecrypt	= null;					//!< 復号化コールバック

	/*!	文字列データ */
	struct StrData
	{
		/// <summary>
		/// m_is_string is true only for text taken from between double quotes, which forces the
		/// token to become a string argument even when it looks like a number.
		/// </summary>
		public string	m_string;
		public bool		m_is_string;

		public StrData( string _str, bool _is_str )
		{
			m_string	= _str;
			m_is_string	= _is_str;
		}
	};

#region ParamBin構造体
	/*!	TextParamBin構造体 ヘッダ */
	struct TagParamBinHeader
	{
		/// <summary>
		/// Four little-endian 32-bit fields, 16 bytes in all, read from the very start of the
		/// decrypted data.
		/// </summary>
		public int	m_record_count;
		public int	m_text_data_file_offset;
		public int	m_text_data_total_size;
		public int	m_text_data_node_count;
	}

	/*!	TextParamBin構造体 レコード */
	struct TagParamBinRecode
	{
		/*!	ヘッダ */
		public struct Header
		{
			/// <summary>
			/// m_tag_id is compared with Tag.m_crc, the bitwise complement of the name's CRC32;
			/// m_param_count is one byte, so a record holds at most 255 arguments.
			/// </summary>
			public uint		m_tag_id;
			public byte		m_param_count;
		}

		/*!	引数情報 */
		public struct ParamType
		{
			/// <summary>
			/// Two-bit codes; code 3 has no case in RecodeToScriptArgs.
			/// </summary>
			public const int	TypeString	= 0;
			public const int	TypeInt		= 1;
			public const int	TypeFloat	= 2;

			//	TypeID抽出
			public int GetTypeId( int _idx )
			{
				// Four two-bit codes are packed per byte, lowest bits first. For index 5, byte_idx
				// is 1 and bit_idx is 1, so the code is bits 2 and 3 of the second byte. A missing
				// array or an index past its end gives -1.
				if( m_type_id == null )
					return -1;
				
				int byte_idx	= _idx / 4;
				int bit_idx		= _idx % 4;

				if( byte_idx >= m_type_id.Length )
					return -1;

				byte packed_id	= (byte)( m_type_id[ byte_idx ] >> ( bit_idx * 2 ) );
				byte id			= (byte)( packed_id & 3 );
				return id;
			}

			public byte[]		m_type_id;
		}

		/*!	引数データ */
		[ StructLayout( LayoutKind.Explicit ) ]
		public struct ParamValue
		{
			/// <summary>
			/// All three fields share the same four bytes: the parser stores the raw uint, and the
			/// type code decides whether those bits are read back as an int or a float, with no
			/// numeric conversion.
			/// </summary>
			[ FieldOffset( 0 ) ]
			public int		m_int_val;

			[ FieldOffset( 0 ) ]
			public uint		m_uint_val;

			[ FieldOffset( 0 ) ]
			public float	m_flt_val;
		}

		public Header			m_header;
		public ParamType		m_param_types;
		public ParamValue[]		m_param_values;
	}

	/*!	TagParamBin構造体 テキストデータ */
	struct TagParamBinText
	{
		public byte[]	m_char;
	}
#endregion ParamBin構造体

#region ParamText構造体
	/*!	TagParamBin構造体 デバッグ情報 */
	struct TagParamBinDebug
	{
		//	ヘッダ
		public struct Header
		{
			public int		m_total_size;
			public int		m_node_count;
			public int		m_text_offset;
			public int		m_total_text_size;
		}

		//	ノードデータ
		public struct Node
		{
			public uint		m_tag_id_crc;
			public int		m_text_offset;
		}

		//	テキスト
		public struct Text
		{
			public byte[]	m_char;
		}

		public Header	m_header;
		public Node[]	m_node;
		public Text		m_text;
	}
#endregion ParamText構造体

	/*!	タグ定義構造体 */
	public class Tag
	{
		/// <summary>
		/// m_hash keys the text parser's lookup and m_crc keys the binary parser's; both tables are
		/// filled with Hashtable.Add, so two tags with the same name in one table throw instead of
		/// replacing each other.
		/// </summary>
		public int			m_hash;
		public uint			m_crc;
		public TagFunc		m_func;
		public string		m_name	= string.Empty;

		//	コンストラクタ
		public Tag( TagFunc _func )
		{
			m_name	= _func.Method.Name;
			m_hash	= m_name.GetHashCode();
			m_crc	= ~CRC.CRC32( m_name );
			m_func	= _func;
		}

		//	コンストラクタ
		public Tag( string _name, TagFunc _func )
		{
			m_name	= _name;
			m_hash	= m_name.GetHashCode();
			m_crc	= ~CRC.CRC32( m_name );
			m_func	= _func;
		}
	}

	//	復号化コールバック型
	public delegate byte[] OnDecryptCallback( byte[] _data );
	public delegate int OnAllocateByteArray( int _size );


	//==============================
	// 関数
	//==============================

	//=============================
	//!	アラインメントサイズ計算
	//=============================
	private static int CalcAlign( int _val, int _alg )
	{
		// _alg is a power-of-two exponent, not a byte count: CalcAlign(17, 4) rounds up to a
		// multiple of 16 and gives 32, CalcAlign(16, 4) stays 16, and CalcAlign(5, 2) gives 8.
		int pow2		= 1 << _alg;
		int layout_mask	= pow2 - 1;
		return ( _val + ( layout_mask ) ) & ( ~layout_mask );
	}

	//=============================
	//!	バイト列->文字列データ変換
	//=============================
	private static string BytesToString( byte[] _bytes, int _idx )
	{
		//	終端探索
		int end	= _idx;
		while( end < _bytes.Length && _bytes[ end ] != 0x00 ) end++;

		// Decodes UTF-8 from _idx up to the first zero byte, or to the end of the array if there
		// is none, so offsets into the text pool point at zero-terminated strings.
		return System.Text.Encoding.UTF8.GetString( _bytes, _idx, ( end - _idx ) );
	}

	private static StringData BytesToStringData( byte[] _bytes, int _idx )
	{
		//	終端探索
		int end	= _idx;
		while( end < _bytes.Length && _bytes[ end ] != 0x00 ) end++;

		// Uses the same end search as BytesToString, but hands the byte range to StringData
		// instead of decoding it here.
		return new StringData( _bytes, _idx, ( end - _idx ) );
	}

	public static void RegisterCallbackOnDecrypt( OnDecryptCallback _callback ) { m_callbackOnDecrypt = _callback; }
	public static void ClearCallbackOnDecrypt() { m_callbackOnDecrypt = null; }

	//=============================
	//!	バイト列->ParamBin構造体変換
	//=============================
	private static int ParseText2Bin( byte[] _bytes, int _idx, out TagParamBinHeader _header, out TagParamBinRecode[] _recodes, out TagParamBinText _text )
	{
		// Layout read here: a 16-byte header, then each record as a 4-byte tag id, a 1-byte count,
		// ceil(count/4) type bytes padded to 4, and count 4-byte values padded to 4. The record
		// block is padded to 16, followed by the text pool of m_text_data_total_size bytes, also
		// padded to 16. The return value is the index just past that padding.
		int idx	= _idx;

		//	ヘッダ構造
		//------------------------------
		TagParamBinHeader header;
		header					= new TagParamBinHeader();
		header.m_record_count	= BitConverterEx.ToInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
		idx						+= 4;
		header.m_text_data_file_offset	= BitConverterEx.ToInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
		idx								+= 4;
		header.m_text_data_total_size	= BitConverterEx.ToInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
		idx								+= 4;
		header.m_text_data_node_count	= BitConverterEx.ToInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
		idx								+= 4;
		idx				= CalcAlign( idx, 4 );	//	16byteアラインメント

		//	レコード構造
		//------------------------------
		TagParamBinRecode[] recodes	= new TagParamBinRecode[ header.m_record_count ];
		for( int i = 0; i < header.m_record_count; ++i )
		{
			TagParamBinRecode r;
			r	= new TagParamBinRecode();

			//	ヘッダ部
			r.m_header.m_tag_id		= BitConverterEx.ToUInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
			idx						+= 4;
			r.m_header.m_param_count	= _bytes[ idx ];
			idx							+= 1;

			//	param_type
			int param_type_nbytes	= ( r.m_header.m_param_count != 0 ) ? (int)Math.Ceiling( r.m_header.m_param_count / 4.0 ) : 0;
			// Takes one type byte per four arguments: 5 arguments need 2 bytes and 0 arguments
			// need none. For 5 arguments starting at offset 16, the tag id is at 16-19, the count
			// at 20 and the types at 21-22, then padding runs to 24, the values fill 24-43, and
			// the next record starts at 44.
			r.m_param_types.m_type_id	= new byte[ param_type_nbytes ];
			Array.Copy( _bytes, idx,
						r.m_param_types.m_type_id, 0,
						param_type_nbytes );
			idx							+= param_type_nbytes;
			// These paddings assume the record block starts on a 4-byte boundary, which the
			// 16-byte alignment after the header provides.
			idx				= CalcAlign( idx, 2 );	//	4byteアラインメント

			//	引数値
			r.m_param_values	= new TagParamBinRecode.ParamValue[ r.m_header.m_param_count ];
			for( int j = 0; j < r.m_header.m_param_count; ++j )
			{
				r.m_param_values[ j ].m_uint_val	= BitConverterEx.ToUInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
				idx									+= 4;
			}
			idx				= CalcAlign( idx, 2 );	//	4byteアラインメント

			recodes[ i ]	= r;
		}
		idx					= CalcAlign( idx, 4 );	//	16byteアラインメント

		//	テキスト
		//------------------------------
		TagParamBinText text;
		text		= new TagParamBinText();

		// String offsets stored in records are relative to the start of this pool, not to the
		// start of the data.
		text.m_char	= new byte[ header.m_text_data_total_size ];
		Array.Copy( _bytes, idx, text.m_char, 0, text.m_char.Length );
		idx			+= header.m_text_data_total_size;

		idx				= CalcAlign( idx, 4 );	//	16byteアラインメント

		_header		= header;
		_recodes	= recodes;
		_text		= text;
		return idx;
	}

	//=============================
	//!	バイト列->paramTextDebug変換
	//=============================
	private static int ParseText2BinDebug( byte[] _bytes, int _idx, out TagParamBinDebug _debug )
	{
		// Reads a separate layout: four little-endian ints, then m_node_count 8-byte entries of
		// tag CRC and text offset, padding to 16, then m_total_text_size text bytes. Unlike
		// ParseText2Bin, it returns the index right after the text with no final padding.
		int idx	= _idx;

		//	ヘッダ構造
		//------------------------------
		TagParamBinDebug debug;
		debug					= new TagParamBinDebug();
		debug.m_header.m_total_size	= BitConverterEx.ToInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
		idx	+= 4;
		debug.m_header.m_node_count	= BitConverterEx.ToInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
		idx	+= 4;
		debug.m_header.m_text_offset	= BitConverterEx.ToInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
		idx	+= 4;
		debug.m_header.m_total_text_size	= BitConverterEx.ToInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
		idx	+= 4;

		//	ノード
		//------------------------------
		debug.m_node	= new TagParamBinDebug.Node[ debug.m_header.m_node_count ];
		for( int i = 0; i < debug.m_header.m_node_count; ++i )
		{
			debug.m_node[i].m_tag_id_crc	= BitConverterEx.ToUInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
			idx	+= 4;
			debug.m_node[i].m_text_offset	= BitConverterEx.ToInt32( _bytes, idx, BitConverterEx.Endian.LITTLE );
			idx	+= 4;
		}
		idx					= CalcAlign( idx, 4 );	//	16byteアラインメント

		//	テキストデータ
		//------------------------------
		debug.m_text		= new TagParamBinDebug.Text();

		debug.m_text.m_char	= new byte[ debug.m_header.m_total_text_size ];
		Array.Copy( _bytes, idx, debug.m_text.m_char, 0, debug.m_text.m_char.Length );
		idx			+= debug.m_header.m_total_text_size;

		_debug		= debug;
		return idx;
	}

	//=============================
	//!	ParamBin構造体->引数変換
	//=============================
	private static ScriptArg[] RecodeToScriptArgs( ref TagParamBinRecode _recode, ref TagParamBinText _text )
	{
		// Builds one argument per stored value, choosing the ScriptArg kind from the record's
		// two-bit type code.
		ScriptArg[]	args	= new ScriptArg[ _recode.m_header.m_param_count ];
		if( args == null )
			return null;

		//	引数変換
		for( int i = 0; i < _recode.m_header.m_param_count; ++i )
		{
			ScriptArg arg	= null;
			switch( _recode.m_param_types.GetTypeId( i ) )
			{
			case TagParamBinRecode.ParamType.TypeString:
				// 0xFFFFFFFF marks an empty string; any other value is a byte offset into the text
				// pool.
				if( _recode.m_param_values[ i ].m_uint_val == 0xFFFFFFFF )
				{ arg	= new ScriptArg( string.Empty ); }
				else
				{ arg	= new ScriptArg( BytesToString( _text.m_char, _recode.m_param_values[ i ].m_int_val ) ); }
				break;

			case TagParamBinRecode.ParamType.TypeInt:
				arg	= new ScriptArg( _recode.m_param_values[ i ].m_int_val );
				break;

			case TagParamBinRecode.ParamType.TypeFloat:
				arg	= new ScriptArg( _recode.m_param_values[ i ].m_flt_val );
				break;
			}
			// A type code with no case, such as 3 or the -1 from GetTypeId, leaves this element
			// null, so a handler can receive null entries.
			args[ i ]	= arg;
		}

		return args;
	}

	//=============================
	//!	theParamBin構造体解析
	//=============================
	public static bool Parse( byte[] _data, object _param, Tag[] _tag_table )
	{
		//	実行可能かをチェック
		if( _data == null || _tag_table == null )
			return false;

		//	実行タグをリストアップ（キャッシュ検索用）
		Hashtable tag_list	= new Hashtable();
		// Keys are boxed uint CRCs, matched against the boxed uint tag ids read from the records.
		foreach( Tag tag in _tag_table )
			tag_list.Add( tag.m_crc, tag );

		int idx					= 0;
		//	バイト列->text構造体に変換
		byte[] dec_data	= ( m_callbackOnDecrypt != null ) ? m_callbackOnDecrypt( _data )	: _data;
		TagParamBinHeader header;
		TagParamBinRecode[] recodes;
		TagParamBinText text;
		// The header, all records and the text pool are read before any handler runs, starting
		// from the first byte of the decrypted data.
		idx				= ParseText2Bin( dec_data, idx, out header, out recodes, out text );

		for( int i = 0; i < recodes.Length; ++i )
		{
			//	タグ検索
			Tag tag	= (Tag)tag_list[ recodes[i].m_header.m_tag_id ];
			// The log prints the complement of the stored id, which is the plain CRC32 of the
			// missing tag's name.
			if( tag == null )
			{
				Debug.LogError( "Tag Error >> " + ~recodes[ i ].m_header.m_tag_id );
				continue;
			}

			//	構造体 -> 引数変換
			ScriptArg[] args	= RecodeToScriptArgs( ref recodes[ i ], ref text );

			//	コールバック
			if( tag.m_func( _param, args ) != Result.Success )
			{
				Debug.LogError( "Tag Error >> " + tag.m_name );
			}
		}

		// Returns true whenever the data and table are non-null, even if every record failed;
		// failures show only in the log.
		return true;
	}

	//=============================
	//!	テキスト解析
	//=============================
	public static bool Parse( string _str, System.Object _param, Tag[] _tag_table )
	{
		//	実行可能かをチェック
		if( _str == null || _tag_table == null)
			return false;

		//	実行タグをハッシュにリストアップ
		Hashtable tag_list	= new Hashtable();
		// Keys are string.GetHashCode of each name, computed in the same process as the lookups
		// below, so a command word is matched by its hash alone.
		foreach( Tag tag in _tag_table )
			tag_list.Add( tag.m_hash, tag );

		//	１行毎にパーズ
		string[] lines	= _str.Split( m_line_code, StringSplitOptions.RemoveEmptyEntries );
		// CRLF comes first among the separators, so it counts as one break; empty lines have
		// already been dropped by the split.
		foreach( string l in lines )
		{
			//	行->引数データ化
			StrData[] arg_str	= LineToArgsString( l );
			// A line holding only a comment or spacers yields an empty array and is skipped by the
			// length check below.
			if( arg_str == null )
				continue;

			//	引数の数が０なら何もすることが無い
			if( arg_str.Length == 0 )
				continue;
			
			//	引数データ
			StrData[] args		= new StrData[ arg_str.Length - 1 ];
			// The first token names the tag and is left out of the arguments, so "move 1 2" calls
			// the move handler with two arguments.
			Array.Copy( arg_str, 1, args, 0, arg_str.Length - 1 );

			//	引数文字列->引数変換
			ScriptArg[] at_args	= ArgsStringToArgs( args );
			if( at_args == null )
				continue;

			//	タグ検索
			Tag found_tag	= (Tag)tag_list[ arg_str[ 0 ].m_string.GetHashCode() ];
			if( found_tag != null )
			{
				//	関数コール
				if( found_tag.m_func( _param, at_args ) != Result.Success )
				{
					Debug.LogError( "Tag Error >> " + found_tag.m_name );
					continue;
				}
			}
			else
			{
				Debug.LogError( "Unknown Tag >> " + arg_str[ 0 ].m_string );
				continue;
			}
		}

		return true;
	}

	//=============================
	//!	１行分文字列->引数文字列
	//=============================
	private static StrData[] LineToArgsString( string _line )
	{
		//	リスト初期化
		m_work_list.Clear();

		// Comments are stripped before tokenizing, using quote positions found the same way, so a
		// "//" inside a quoted string survives.
		string str	= RemoveComment( _line );		//	コメント削除

		//	「"」を使って文字列を解析
		int idx_top	= 0;
		// Each pass turns the text up to the next quote into bare tokens and then a complete
		// quoted span into one string token; when no quote remains, the rest of the line is split
		// as bare tokens and the loop ends.
		while( idx_top < str.Length )
		{
			int before_idx	= idx_top;

			int punc_start_idx	= str.IndexOf( '"', idx_top );
			int punc_end_idx	= str.IndexOf( '"', punc_start_idx + 1 );

			//	分割前の文字列を取り出す
			if( punc_start_idx >= 0 && punc_start_idx >= idx_top )
			{
				string	before_str	= str.Substring( idx_top, punc_start_idx - idx_top );
				string[] str_list	= before_str.Split( m_spacer, StringSplitOptions.RemoveEmptyEntries );
				if( str_list != null && str_list.Length > 0 )
				{
					foreach( string s in str_list )
						m_work_list.Add( new StrData( s, false ) );
				}
				idx_top	= punc_start_idx;
			}

			if( punc_start_idx >= 0 && punc_end_idx >= 0 )
			{
				//	クオーテーションで囲われた内容を文字列として扱う
				string str2	= str.Substring( punc_start_idx + 1, punc_end_idx - punc_start_idx - 1 );
				// Quoted content is kept exactly, spacers included, and two adjacent quotes yield
				// an empty string token.
				m_work_list.Add( new StrData( str2, true ) );
				idx_top	= punc_end_idx + 1;
			}

			//	残りをリストに登録
			if( punc_start_idx < 0 )
			{
				//	クォーテーションが無いものは、数値と判断
				//	引数分岐
				string	after_str	= str.Substring( idx_top );
				string[] str_list	= after_str.Split( m_spacer, StringSplitOptions.RemoveEmptyEntries );
				if( str_list != null && str_list.Length > 0 )
				{
					foreach( string s in str_list )
						m_work_list.Add( new StrData( s, false ) );
				}
				idx_top	= str.Length;
			}

			// Handles an unmatched opening quote: the first pass stops at it, the next pass makes
			// no progress and this steps past it, and the rest is then split as bare words. So tag
			// 1 "abc def gives tag, 1, abc and def.
			if( idx_top == before_idx )
				++idx_top;
		}

		return m_work_list.ToArray();
	}

	//=============================
	//!	コメント削除
	//=============================
	private static string RemoveComment( string _str )
	{
		// Quote positions are paired in order, first with second and third with fourth, and a "//"
		// counts as a comment only when it lies outside every pair; everything from it to the end
		// is removed. In msg "a//b" // c, the first "//" falls inside the quotes and is kept, and
		// the result is msg "a//b" followed by a space. A final unpaired quote protects nothing
		// after it.
		string str		= _str;

		//	文字列の開始位置検出
		List<int> indexes	= new List<int>();
		for( int i = 0; i < str.Length; ++i )
		{
			i	= str.IndexOf( '"', i );
			if( i < 0 )
				break;

			indexes.Add( i );
		}

		//	コメント検索
		for( int i = 0; i < str.Length; i+=2 )
		{
			// After a protected match the search resumes two characters later; after a removal the
			// string ends at i, so the loop stops.
			i	= str.IndexOf( "//", i );
			if( i < 0 )
				break;

			//	文字列の当たり判定
			bool comment_ok	= true;
			for( int j = 0; j < indexes.Count; j+=2 )
			{
				int begin_idx	= indexes[ j ];
				if( j + 1 >= indexes.Count)
					break;

				int end_idx		= indexes[ j + 1 ];
				if( i >= begin_idx && i < end_idx )
				{
					comment_ok	= false;
					break;
				}
			}

			//	コメント削除
			if( comment_ok )
				str	= str.Remove( i );
		}

		return str;
	}

	//=============================
	//!	引数文字列->引数変換
	//=============================
	private static ScriptArg[] ArgsStringToArgs( StrData[] _args )
	{
		// Every token becomes an argument, so the result has the same length as the input and is
		// never null.
		ScriptArg[]	at_args	= new ScriptArg[ _args.Length ];
		for( int i = 0; i < at_args.Length; ++i )
		{
			StrData str		= _args[i];

			//	型判別
			float f		= 0.0f;
			int n		= 0;
			uint un		= 0;
			// Quoted tokens are always strings. A bare token that parses as an invariant-culture
			// float becomes a Float if it contains '.', and otherwise an Int when it fits uint or
			// int, else a Float. So 3 gives Int 3, 3.0 gives Float 3, -5 gives Int -5, 1e3 gives
			// Float 1000, and 3000000000 is stored as Int -1294967296 through the uint cast. NaN
			// and Infinity parse as floats as well, while other words such as true become strings.
			if( str.m_is_string )
			{
				//	文字列
				byte[] s8		= System.Text.Encoding.UTF8.GetBytes( str.m_string );
				// The string is encoded to UTF-8, wrapped in StringData and turned back into a
				// string through its conversion.
				StringData sd	= new StringData( s8, 0, s8.Length );
				at_args[ i ]	= new ScriptArg( (string)sd );
			}
			else if( Single.TryParse( str.m_string, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out f ) )
			{
				//	浮動小数点
				//	'.'が入っているかどうか	-> 入っていたら少数と判定。入ってないなら整数
				if( str.m_string.IndexOf( '.' ) >= 0 )
					at_args[ i ]	= new ScriptArg( f );
				else
				if( uint.TryParse( str.m_string, out un ) )
					at_args[ i ]	= new ScriptArg( (int)un );
				else
				if( int.TryParse( str.m_string, out n ) )
					at_args[ i ]	= new ScriptArg( n );
				else
					at_args[ i ]	= new ScriptArg( f );
			}
			else if( UInt32.TryParse( str.m_string, out un ) )
			{
				//	符号のない整数
				at_args[ i ]	= new ScriptArg( (int)un );
			}
			else if( Int32.TryParse( str.m_string, out n ) )
			{
				//	符号付き整数
				at_args[ i ]	= new ScriptArg( n );
			}
			else
			{
				//	文字列
				byte[] s8		= System.Text.Encoding.UTF8.GetBytes( str.m_string );
				StringData sd	= new StringData( s8, 0, s8.Length );
				at_args[ i ]	= new ScriptArg( (string)sd );
			}
		}
		return at_args;
	}
}
