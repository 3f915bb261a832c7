/*
 * Two layers of value scrambling. TypeCryptor's static methods rotate an integer's bits within its
 * own width and XOR them with a key, or do the same per character of a string, with decryption
 * undoing encryption in mirror order. The structs below wrap each built-in integer type, float,
 * double and bool, keeping only the field produced by a Cryptor Encrypt..._Low method and running
 * every read and write through the matching pair. Implicit conversions both ways let them stand in
 * for the plain types, and comparison, hashing and formatting all act on the decoded Value. cfloat
 * and cdouble store fixed-point integers scaled by 1000.
 */
using System;
using System.Diagnostics;

namespace Crypt
{
	/// <summary>
	/// Stateless helpers; every result depends only on the arguments.
	/// </summary>
	public class TypeCryptor
	{
		/// <summary>
		/// Each wrapper passes its type's width in bytes (1, 2, 4 or 8) and a direction flag to
		/// Crypt; signed values are sign-extended into ulong, and the narrowing cast on return
		/// keeps only the low bytes.
		/// </summary>
		public static sbyte EncryptSByte(sbyte _src, sbyte _key, int _shift) { return (sbyte)Crypt((ulong)_src, (ulong)_key, 1, _shift, true); }
		public static sbyte DecryptSByte(sbyte _src, sbyte _key, int _shift) { return (sbyte)Crypt((ulong)_src, (ulong)_key, 1, _shift, false); }
		public static byte EncryptByte(byte _src, byte _key, int _shift) { return (byte)Crypt(_src, _key, 1, _shift, true); }
		public static byte DecryptByte(byte _src, byte _key, int _shift) { return (byte)Crypt(_src, _key, 1, _shift, false); }
		public static short EncryptShort(short _src, short _key, int _shift) { return (short)Crypt((ulong)_src, (ulong)_key, 2, _shift, true); }
		public static short DecryptShort(short _src, short _key, int _shift) { return (short)Crypt((ulong)_src, (ulong)_key, 2, _shift, false); }
		public static ushort EncryptUShort(ushort _src, ushort _key, int _shift) { return (ushort)Crypt(_src, _key, 2, _shift, true); }
		public static ushort DecryptUShort(ushort _src, ushort _key, int _shift) { return (ushort)Crypt(_src, _key, 2, _shift, false); }
		public static int EncryptInt(int _src, int _key, int _shift) { return (int)Crypt((ulong)_src, (ulong)_key, 4, _shift, true); }
		public static int DecryptInt(int _src, int _key, int _shift) { return (int)Crypt((ulong)_src, (ulong)_key, 4, _shift, false); }
		public static uint EncryptUInt(uint _src, uint _key, int _shift) { return (uint)Crypt(_src, _key, 4, _shift, true); }
		public static uint DecryptUInt(uint _src, uint _key, int _shift) { return (uint)Crypt(_src, _key, 4, _shift, false); }
		public static long EncryptLong(long _src, long _key, int _shift) { return (long)Crypt((ulong)_src, (ulong)_key, 8, _shift, true); }
		public static long DecryptLong(long _src, long _key, int _shift) { return (long)Crypt((ulong)_src, (ulong)_key, 8, _shift, false); }
		public static ulong EncryptULong(ulong _src, ulong _key, int _shift) { return Crypt(_src, _key, 8, _shift, true); }
		public static ulong DecryptULong(ulong _src, ulong _key, int _shift) { return Crypt(_src, _key, 8, _shift, false); }
		/// <summary>
		/// String variants take the key and IV as strings and go through CryptString.
		/// </summary>
		public static string EncryptString(string _src, string _key, string _iv) { return CryptString(_src, _key, _iv, true); }
		public static string DecryptString(string _src, string _key, string _iv) { return CryptString(_src, _key, _iv, false); }

		// 型サイズ内でのビット回転とキーによる排他的論理和
		public static ulong Crypt(ulong _src, ulong _key, int _type_size, int _shift_num, bool _encrypt)
		{
			// bit_num is the width in bits, and mask keeps that many low bits: width 2 gives 16
			// bits and mask 0xFFFF, while width 8 shifts by 0 and keeps all 64.
			int bit_num = _type_size * 8;
			ulong mask = ulong.MaxValue >> (64 - bit_num);
			ulong work = _src & mask;
			// Encryption XORs the key in last, so decryption removes it first; the steps mirror
			// each other so each undoes the other.
			if (!_encrypt)
			{
				work ^= (_key & mask);
			}
			if (_encrypt)
			{
				// Rotate right within bit_num bits: bits leaving the bottom come back at the top,
				// and those pushed above bit_num are cut by the mask below. This is a true
				// rotation only for _shift_num from 0 to bit_num. For a byte, 0x81 rotated right
				// by 1 gives 0xC0.
				work = (work >> _shift_num) | (work << (bit_num - _shift_num));
			}
			else
			{
				// Rotate left by the same count, the inverse of the right rotation: 0xC0 rotated
				// left by 1 gives 0x81 again.
				work = (work << _shift_num) | (work >> (bit_num - _shift_num));
			}
			// Drops the bits the rotation pushed above the type width.
			work &= mask;
			if (_encrypt)
			{
				// The key is XORed unmasked here, so when Crypt is called directly, bits above the
				// width come from the key; the typed wrappers drop them in their narrowing cast.
				// Continuing the byte example with key 0x0F: 0xC0 becomes 0xCF, and decrypting
				// 0xCF XORs back to 0xC0, then rotates to 0x81.
				work ^= _key;
			}
			return work;
		}

		// 文字単位でのビット回転とキーによる排他的論理和
		public static string CryptString(string _src, string _key, string _iv, bool _encrypt)
		{
			// Any null argument yields an empty string rather than null.
			if (_src == null || _key == null || _iv == null) return string.Empty;

			char[] dst = new char[_src.Length];
			// key_idx walks the key and wraps, so a shorter key repeats over the text; _iv is read
			// at the same index, so it needs at least as many characters as the key positions
			// used, and _key must be non-empty whenever _src is.
			int key_idx = 0;
			for (int i = 0; i < dst.Length; ++i)
			{
				// Each character's rotation count is its IV character's code modulo 16, so 0 to 15
				// within a 16-bit char.
				int shift = _iv[key_idx] % 16;
				if (_encrypt)
				{
					// Chars promote to int, so the left shift leaves bits above bit 15 that the
					// char cast drops, completing a 16-bit rotate right; with shift 4 and key char
					// 0x0010, 0x0041 becomes 0x1004, then 0x1014 after the XOR.
					dst[i] = (char)((_src[i] >> shift) | (_src[i] << (16 - shift)));
					dst[i] = (char)(dst[i] ^ _key[key_idx]);
				}
				else
				{
					// Decryption XORs first and then rotates left: 0x1014 XOR 0x0010 is 0x1004,
					// and rotating left by 4 gives 0x0041.
					dst[i] = (char)(_src[i] ^ _key[key_idx]);
					dst[i] = (char)((dst[i] << shift) | (dst[i] >> (16 - shift)));
				}
				++key_idx;
				if (key_idx >= _key.Length) key_idx = 0;
			}
			return new string(dst);
		}
	}

	//--------------------------------
	[DebuggerDisplayAttribute("{Value}")]
	public struct csbyte : ICType<sbyte>
	{
		/// <summary>
		/// Holds only what Cryptor.EncryptSByte_Low returns; a default csbyte holds 0 here and
		/// therefore reads back as Cryptor.DecryptSByte_Low(0).
		/// </summary>
		private sbyte m_value;
		/// <summary>
		/// Encodes at construction, so even the implicit conversion from sbyte stores only the
		/// Cryptor result.
		/// </summary>
		public csbyte(sbyte _value) { m_value = Cryptor.EncryptSByte_Low(_value); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		/// <summary>
		/// Typed comparison and equality decode first, so they give the same results as on the
		/// plain sbyte.
		/// </summary>
		public int CompareTo(sbyte value) { return Value.CompareTo(value); }
		public bool Equals(sbyte obj) { return Value.Equals(obj); }
		/// <summary>
		/// Object equality and CompareTo(object) are delegated to Cryptor.CryptEquals and
		/// Cryptor.CryptCompareTo, which receive this struct boxed.
		/// </summary>
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		/// <summary>
		/// Hashes the decoded value, giving the same hash as the plain sbyte.
		/// </summary>
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// Reports the wrapped type's code, TypeCode.SByte, not one for the struct.
		/// </summary>
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		/// <summary>
		/// Every formatting overload goes through the decoded value, so the text matches the plain
		/// sbyte.
		/// </summary>
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
		//
		public sbyte Value { get { return Cryptor.DecryptSByte_Low(m_value); } set { m_value = Cryptor.EncryptSByte_Low(value); } }
		/// <summary>
		/// Conversions decode on read and re-encode on write, each running Cryptor once, so csbyte
		/// can be used wherever sbyte is expected.
		/// </summary>
		public static implicit operator sbyte(csbyte _val) { return _val.Value; }
		public static implicit operator csbyte(sbyte _val) { return new csbyte(_val); }
		//
	}

	[DebuggerDisplayAttribute("{Value}")]
	public struct cbyte : ICType<byte>
	{
		/// <summary>
		/// Same pattern as csbyte over byte, using Cryptor's Byte pair.
		/// </summary>
		private byte m_value;
		public cbyte(byte _value) { m_value = Cryptor.EncryptByte_Low(_value); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		public int CompareTo(byte value) { return Value.CompareTo(value); }
		public bool Equals(byte obj) { return Value.Equals(obj); }
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
		//
		public byte Value { get { return Cryptor.DecryptByte_Low(m_value); } set { m_value = Cryptor.EncryptByte_Low(value); } }
		public static implicit operator byte(cbyte _val) { return _val.Value; }
		public static implicit operator cbyte(byte _val) { return new cbyte(_val); }
		//
	}

	[DebuggerDisplayAttribute("{Value}")]
	public struct cshort : ICType<short>
	{
		/// <summary>
		/// Same pattern for short through Cryptor's Short pair.
		/// </summary>
		private short m_value;
		public cshort(short _value) { m_value = Cryptor.EncryptShort_Low(_value); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		public int CompareTo(short value) { return Value.CompareTo(value); }
		public bool Equals(short obj) { return Value.Equals(obj); }
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
		//
		public short Value { get { return Cryptor.DecryptShort_Low(m_value); } set { m_value = Cryptor.EncryptShort_Low(value); } }
		public static implicit operator short(cshort _val) { return _val.Value; }
		public static implicit operator cshort(short _val) { return new cshort(_val); }
		//
	}

	[DebuggerDisplayAttribute("{Value}")]
	public struct cushort : ICType<ushort>
	{
		/// <summary>
		/// Same pattern for ushort through Cryptor's UShort pair.
		/// </summary>
		private ushort m_value;
		public cushort(ushort _value) { m_value = Cryptor.EncryptUShort_Low(_value); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		public int CompareTo(ushort value) { return Value.CompareTo(value); }
		public bool Equals(ushort obj) { return Value.Equals(obj); }
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
		//
		public ushort Value { get { return Cryptor.DecryptUShort_Low(m_value); } set { m_value = Cryptor.EncryptUShort_Low(value); } }
		public static implicit operator ushort(cushort _val) { return _val.Value; }
		public static implicit operator cushort(ushort _val) { return new cushort(_val); }
		//
	}

	[DebuggerDisplayAttribute("{Value}")]
	public struct cint : ICType<int>
	{
		/// <summary>
		/// Same pattern for int; cfloat reuses this Int pair for its scaled value.
		/// </summary>
		private int m_value;
		public cint(int _value) { m_value = Cryptor.EncryptInt_Low(_value); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		public int CompareTo(int value) { return Value.CompareTo(value); }
		public bool Equals(int obj) { return Value.Equals(obj); }
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
		//
		public int Value { get { return Cryptor.DecryptInt_Low(m_value); } set { m_value = Cryptor.EncryptInt_Low(value); } }
		public static implicit operator int(cint _val) { return _val.Value; }
		public static implicit operator cint(int _val) { return new cint(_val); }
		//
	}

	[DebuggerDisplayAttribute("{Value}")]
	public struct cuint : ICType<uint>
	{
		/// <summary>
		/// Same pattern for uint through Cryptor's UInt pair.
		/// </summary>
		private uint m_value;
		public cuint(uint _value) { m_value = Cryptor.EncryptUInt_Low(_value); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		public int CompareTo(uint value) { return Value.CompareTo(value); }
		public bool Equals(uint obj) { return Value.Equals(obj); }
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
		//
		public uint Value { get { return Cryptor.DecryptUInt_Low(m_value); } set { m_value = Cryptor.EncryptUInt_Low(value); } }
		public static implicit operator uint(cuint _val) { return _val.Value; }
		public static implicit operator cuint(uint _val) { return new cuint(_val); }
		//
	}

	[DebuggerDisplayAttribute("{Value}")]
	public struct clong : ICType<long>
	{
		/// <summary>
		/// Same pattern for long; cdouble reuses this Long pair.
		/// </summary>
		private long m_value;
		public clong(long _value) { m_value = Cryptor.EncryptLong_Low(_value); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		public int CompareTo(long value) { return Value.CompareTo(value); }
		public bool Equals(long obj) { return Value.Equals(obj); }
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
		//
		public long Value { get { return Cryptor.DecryptLong_Low(m_value); } set { m_value = Cryptor.EncryptLong_Low(value); } }
		public static implicit operator long(clong _val) { return _val.Value; }
		public static implicit operator clong(long _val) { return new clong(_val); }
		//
	}

	[DebuggerDisplayAttribute("{Value}")]
	public struct culong : ICType<ulong>
	{
		/// <summary>
		/// Same pattern for ulong through Cryptor's ULong pair.
		/// </summary>
		private ulong m_value;
		public culong(ulong _value) { m_value = Cryptor.EncryptULong_Low(_value); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		public int CompareTo(ulong value) { return Value.CompareTo(value); }
		public bool Equals(ulong obj) { return Value.Equals(obj); }
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
		//
		public ulong Value { get { return Cryptor.DecryptULong_Low(m_value); } set { m_value = Cryptor.EncryptULong_Low(value); } }
		public static implicit operator ulong(culong _val) { return _val.Value; }
		public static implicit operator culong(ulong _val) { return new culong(_val); }
		//
	}

	[DebuggerDisplayAttribute("{Value}")]
	public struct cfloat : ICType<float>
	{
		/// <summary>
		/// Fixed-point scale: three decimal places survive, anything finer is cut off.
		/// </summary>
		private const int FLOAT_RATE = 1000;
		/// <summary>
		/// Holds the scaled value as an int, so after scaling it has to fit an int, a magnitude
		/// below about 2,147,483.647.
		/// </summary>
		private int m_value;
		/// <summary>
		/// The int cast truncates toward zero: 1.2345f becomes 1234 and reads back as 1.234, and
		/// -1.2345f reads back as -1.234.
		/// </summary>
		public cfloat(float _value) { m_value = Cryptor.EncryptInt_Low((int)(_value * FLOAT_RATE)); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		/// <summary>
		/// Comparisons with a plain float use the truncated Value, so a cfloat built from 1.2345f
		/// does not equal 1.2345f.
		/// </summary>
		public int CompareTo(float value) { return Value.CompareTo(value); }
		public bool Equals(float obj) { return Value.Equals(obj); }
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
		//
		public float Value { get { return Cryptor.DecryptInt_Low(m_value) / (float)FLOAT_RATE; } set { m_value = Cryptor.EncryptInt_Low((int)(value * FLOAT_RATE)); } }
		public static implicit operator float(cfloat _val) { return _val.Value; }
		public static implicit operator cfloat(float _val) { return new cfloat(_val); }
		//
	}

	[DebuggerDisplayAttribute("{Value}")]
	public struct cdouble : ICType<double>
	{
		/// <summary>
		/// Same three-decimal fixed point as cfloat, but held in a long, so magnitudes up to about
		/// 9.22e15 fit.
		/// </summary>
		private const int DOUBLE_RATE = 1000;
		private long m_value;
		/// <summary>
		/// The long cast truncates toward zero: 2.0009 is stored as 2000 and reads back as 2.0.
		/// </summary>
		public cdouble(double _value) { m_value = Cryptor.EncryptLong_Low((long)(_value * DOUBLE_RATE)); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		public int CompareTo(double value) { return Value.CompareTo(value); }
		public bool Equals(double obj) { return Value.Equals(obj); }
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
		//
		public double Value { get { return Cryptor.DecryptLong_Low(m_value) / (double)DOUBLE_RATE; } set { m_value = Cryptor.EncryptLong_Low((long)(value * DOUBLE_RATE)); } }
		public static implicit operator double(cdouble _val) { return _val.Value; }
		public static implicit operator cdouble(double _val) { return new cdouble(_val); }
		//
	}

	[DebuggerDisplayAttribute("{Value}")]
	public struct cbool : ICType<bool>
	{
		/// <summary>
		/// Holds Cryptor.EncryptByte_Low of 1 or 0; internal rather than private, so code elsewhere
		/// in the assembly can reach the stored byte.
		/// </summary>
		internal byte m_value;
		public cbool(bool _value) { m_value = Cryptor.EncryptByte_Low(_value ? (byte)1 : (byte)0); }

		//ICType
		public int CompareTo(object value) { return Cryptor.CryptCompareTo(this, value); }
		/// <summary>
		/// Value decodes the byte and treats any nonzero result as true; comparisons then follow
		/// bool ordering, false before true.
		/// </summary>
		public int CompareTo(bool value) { return Value.CompareTo(value); }
		public bool Equals(bool obj) { return Value.Equals(obj); }
		public override bool Equals(object obj) { return Cryptor.CryptEquals(this, obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public TypeCode GetTypeCode() { return Value.GetTypeCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		//
		public bool Value { get { return (Cryptor.DecryptByte_Low(m_value) != 0); } set { m_value = Cryptor.EncryptByte_Low(value ? (byte)1 : (byte)0); } }
		/// <summary>
		/// Both conversions pass through the encoded byte, so a cbool can be used directly in
		/// conditions.
		/// </summary>
		public static implicit operator bool(cbool _val) { return _val.Value; }
		public static implicit operator cbool(bool _val) { return new cbool(_val); }
		//
	}

}
