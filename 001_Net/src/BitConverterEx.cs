/*
 * Converts primitive values to and from byte arrays in a chosen byte order by wrapping
 * System.BitConverter, which always works in the host's order. Each To* reader passes the array
 * through __Endian, which hands BitConverter either the original array and index or a reversed
 * copy of just the value's bytes, read from index 0. Each GetBytes writer takes BitConverter's
 * host-order bytes and lets __ToEndian reverse them in place when the requested order differs from
 * the host's.
 */
using System;
using System.Linq;

// Byte配列からプリミティブの変換
public class BitConverterEx
{
	// エンディアン指定
	public enum Endian
	{
		/// <summary>
		/// BIG puts the most significant byte first, LITTLE puts the least significant byte first.
		/// </summary>
		BIG,
		LITTLE
	}

	// From bytes to value type
	public static bool ToBoolean( byte[] _value, int _startIndex, Endian _endian )
	{
		int newStart = 0;
		// A bool is one byte, so reversing never changes it; the call only keeps every reader on
		// the same path.
		byte[] endian = __Endian( _value, _startIndex, sizeof( bool ), _endian, out newStart);
		return BitConverter.ToBoolean( endian, newStart );
	}

	public static char ToChar( byte[] _value, int _startIndex, Endian _endian )
	{
		int newStart = 0;
		byte[] endian = __Endian( _value, _startIndex, sizeof( char ), _endian, out newStart );
		return BitConverter.ToChar( endian, newStart );
	}

	public static Int16 ToInt16( byte[] _value, int _startIndex, Endian _endian )
	{
		int newStart = 0;
		byte[] endian = __Endian( _value, _startIndex, sizeof( Int16 ), _endian, out newStart );
		return BitConverter.ToInt16( endian, newStart );
	}

	public static UInt16 ToUInt16( byte[] _value, int _startIndex, Endian _endian )
	{
		int newStart = 0;
		byte[] endian = __Endian( _value, _startIndex, sizeof( UInt16 ), _endian, out newStart );
		return BitConverter.ToUInt16( endian, newStart );
	}

	public static Int32 ToInt32( byte[] _value, int _startIndex, Endian _endian )
	{
		int newStart = 0;
		byte[] endian = __Endian( _value, _startIndex, sizeof( Int32 ), _endian, out newStart );
		return BitConverter.ToInt32( endian, newStart );
	}

	public static UInt32 ToUInt32( byte[] _value, int _startIndex, Endian _endian )
	{
		int newStart = 0;
		byte[] endian = __Endian( _value, _startIndex, sizeof( UInt32 ), _endian, out newStart );
		return BitConverter.ToUInt32( endian, newStart );
	}

	public static Int64 ToInt64( byte[] _value, int _startIndex, Endian _endian )
	{
		int newStart = 0;
		byte[] endian = __Endian( _value, _startIndex, sizeof( Int64 ), _endian, out newStart );
		return BitConverter.ToInt64( endian, newStart );
	}

	public static UInt64 ToUInt64( byte[] _value, int _startIndex, Endian _endian )
	{
		int newStart = 0;
		byte[] endian = __Endian( _value, _startIndex, sizeof( UInt64 ), _endian, out newStart );
		return BitConverter.ToUInt64( endian, newStart );
	}

	public static System.Single ToSingle( byte[] _value, int _startIndex, Endian _endian )
	{
		int newStart = 0;
		byte[] endian = __Endian( _value, _startIndex, sizeof( Single ), _endian, out newStart );
		return BitConverter.ToSingle( endian, newStart );
	}

	public static System.Double ToDouble( byte[] _value, int _startIndex, Endian _endian )
	{
		int newStart = 0;
		byte[] endian = __Endian( _value, _startIndex, sizeof( Double ), _endian, out newStart );
		return BitConverter.ToDouble( endian, newStart );
	}

	// From value type to bytes
	public static byte[] GetBytes( System.Double _value, Endian _endian )
	{
		// BitConverter.GetBytes returns a fresh array, so the in-place reverse in __ToEndian
		// touches no array the caller already holds.
		return __ToEndian( BitConverter.GetBytes( _value ), _endian );
	}

	public static byte[] GetBytes( System.Single _value, Endian _endian )
	{
		return __ToEndian( BitConverter.GetBytes( _value ), _endian );
	}

	public static byte[] GetBytes( System.Boolean _value, Endian _endian )
	{
		return __ToEndian( BitConverter.GetBytes( _value ), _endian );
	}

	public static byte[] GetBytes( System.Char _value, Endian _endian )
	{
		return __ToEndian( BitConverter.GetBytes( _value ), _endian );
	}

	public static byte[] GetBytes( Int16 _value, Endian _endian )
	{
		return __ToEndian( BitConverter.GetBytes( _value ), _endian );
	}

	public static byte[] GetBytes( UInt16 _value, Endian _endian )
	{
		return __ToEndian( BitConverter.GetBytes( _value ), _endian );
	}

	public static byte[] GetBytes( Int32 _value, Endian _endian )
	{
		return __ToEndian( BitConverter.GetBytes( _value ), _endian );
	}

	public static byte[] GetBytes( UInt32 _value, Endian _endian )
	{
		return __ToEndian( BitConverter.GetBytes( _value ), _endian );
	}

	public static byte[] GetBytes( Int64 _value, Endian _endian )
	{
		return __ToEndian( BitConverter.GetBytes( _value ), _endian );
	}

	public static byte[] GetBytes( UInt64 _value, Endian _endian )
	{
		return __ToEndian( BitConverter.GetBytes( _value ), _endian );
	}

	// Reverses host-order bytes in place when the requested order differs from the host order.
	private static byte[] __ToEndian( byte[] _bytes, Endian _endian )
	{
		// The XOR is true only when host order and requested order differ; e.g. a little-endian
		// host asked for BIG gives true ^ false, so the bytes are reversed.
		if ( BitConverter.IsLittleEndian ^ ( _endian == Endian.LITTLE ) )
		{
			Array.Reverse( _bytes );
		}
		return _bytes;
	}


	/// <summary>
	/// Returns the array BitConverter should read plus, through _newStartindex, the index to read
	/// it at.
	/// </summary>
	private static byte[] __Endian(byte[] _bytes, int _startIndex, int _size, Endian _endian, out int _newStartindex )
	{
		if ( BitConverter.IsLittleEndian ^ ( _endian == Endian.LITTLE ) )
		{
			_newStartindex = 0;
			byte[] endian = new byte[ _size ];
			// Only the _size bytes of this value are copied, so the reverse cannot mix in
			// neighbouring data; Array.Copy throws if fewer than _size bytes remain after
			// _startIndex.
			Array.Copy( _bytes, _startIndex, endian, 0, _size );

			// E.g. big-endian bytes 00 00 01 02 for an Int32 on a little-endian host become 02 01
			// 00 00, which ToInt32 reads as 258.
			return Enumerable.Reverse(endian).ToArray();
		}
		else
		{
			// When no swap is needed nothing is copied, and BitConverter reads the caller's array
			// at the caller's index.
			_newStartindex = _startIndex;
			return _bytes;
		}
	}
}
