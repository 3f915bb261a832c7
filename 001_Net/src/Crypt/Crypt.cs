/*
 * Keeps numbers, enum values and strings in process memory only in encrypted form. Each read
 * decrypts and each write encrypts again. The cenum, cstring and cArray wrappers hold encrypted
 * state and send every access through the static Cryptor helpers. Those helpers call TypeCryptor
 * with key and shift parameters taken from the lazily created Cryptor.Instance. Cryptor also
 * encrypts whole byte buffers through registered ICrypt algorithms, using the full key and IV
 * arrays. Every wrapper reads the singleton's current parameters, so call Setup before storing
 * values; a later Setup changes the parameters used to decode values stored earlier.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using UnityEngine;

namespace Crypt
{

	// 暗号型を定義する
	[DebuggerDisplay ("{Value}")]
	public struct cenum <EType, VType>{
		/// <summary>
		/// Holds the enum's numeric value after Encrypt_Low, never the plain value.
		/// </summary>
		private VType m_value;

		public cenum(EType _value){
			// Parses the enum's text form back into a boxed enum, converts it to VType through
			// IConvertible, then encrypts. For example, with VType int, a member whose value is 2
			// is stored as Encrypt_Low<int>(2). Convert.ChangeType throws OverflowException when
			// the enum's number does not fit in VType.
			m_value = Cryptor.Encrypt_Low<VType> ((VType)Convert.ChangeType (Enum.Parse (typeof(EType), _value.ToString ()), typeof(VType)));
		}

		public override bool Equals (object obj)
		{
			// Compares decrypted values through reflection on the Value property. So a cenum
			// equals another cenum of the same type holding the same enum value, and it also
			// equals a boxed plain EType of that value.
			return Cryptor.CryptEquals (this.GetType (), this, obj);
		}

		public override int GetHashCode ()
		{
			// Hashes the decrypted enum rather than m_value, so hash codes stay in step with
			// Equals, which also matches plain EType values.
			return this.Value.GetHashCode ();
		}

		public override string ToString ()
		{
			return this.Value.ToString ();
		}

		/// <summary>
		/// Exposes the raw numeric form: a read decrypts with the current Cryptor.Instance
		/// parameters, and a write encrypts before storing.
		/// </summary>
		public VType Binary {
			get {
				return Cryptor.Decrypt_Low<VType> (m_value);
			}
			set {
				m_value = Cryptor.Encrypt_Low<VType> (value);
			}
		}

		public EType Value {
			get {
				// Enum.ToObject takes the decrypted integral value directly, so reads do no name
				// lookup. A number with no named member still yields an EType holding that number.
				return (EType)Enum.ToObject (typeof(EType), this.Binary);
			}
			set {
				// Uses the same parse-and-convert path as the constructor, then goes through
				// Binary so the value is encrypted before it is stored.
				this.Binary = (VType)Convert.ChangeType (Enum.Parse (typeof(EType), value.ToString ()), typeof(VType));
			}
		}

		/// <summary>
		/// The two implicit conversions let a cenum stand in for EType in assignments and
		/// comparisons; each direction costs one decrypt or one encrypt.
		/// </summary>
		public static implicit operator EType(cenum<EType, VType> _val){
			return _val.Value;
		}

		public static implicit operator cenum<EType, VType>(EType _val){
			return new cenum<EType, VType> (_val);
		}
	} /* ecode end */

	// 暗号型を定義する
	[DebuggerDisplay ("{Value}")]
	public struct cenum <EType>
	{
		/// <summary>
		/// Same scheme as the two-parameter cenum, but storage is fixed to int. An enum whose value
		/// is outside the int range makes the conversion throw OverflowException.
		/// </summary>
		private int m_value;

		public cenum (EType _value)
		{
			m_value = Cryptor.Encrypt_Low<int> ((int)Convert.ChangeType (Enum.Parse (typeof(EType), _value.ToString()), typeof(int)));
		}

		public override bool Equals (object obj)
		{
			return Cryptor.CryptEquals (this.GetType(), this, obj);
		}
		
		public override int GetHashCode()
		{
			return this.Value.GetHashCode();
		}

		public override string ToString ()
		{
			return this.Value.ToString ();
		}

		/// <summary>
		/// Decrypt_Low&lt;int&gt; and Encrypt_Low&lt;int&gt; take the Int32 case, which uses KeyInt
		/// and the 32-bit shift count.
		/// </summary>
		public int Binary
		{
			get {
				return  Cryptor.Decrypt_Low<int> (m_value);
			}
			set {
				m_value = Cryptor.Encrypt_Low<int> (value);
			}
		}

		public EType Value
		{
			get {
				return (EType)Enum.ToObject (typeof(EType), this.Binary);
			}
			set {
				Binary = (int)Convert.ChangeType (Enum.Parse (typeof(EType), value.ToString ()), typeof(int));
			}
		}
		
		public static implicit operator EType (cenum<EType> _val)
		{
			return _val.Value;
		}
		
		public static implicit operator cenum<EType> (EType _val)
		{
			return new cenum<EType> (_val);
		}
		
	} /* class end */
	
	
	// stringを暗号化する
	[DebuggerDisplay ("\"{Value}\"")]
	public struct cstring : ICType<string>
	{
		/// <summary>
		/// Holds the output of EncryptString_Low; default(cstring) leaves it null because no
		/// constructor runs.
		/// </summary>
		string m_value;

		public cstring (string _value)
		{
			m_value = Cryptor.EncryptString_Low(_value);
		}

		public string Value
		{
			get {
				return Cryptor.DecryptString_Low(m_value);
			}
			set {
				m_value = Cryptor.EncryptString_Low(value);
			}
		}
		
		public static implicit operator string(cstring _val){
			return _val.Value;
		}

		/// <summary>
		/// Converting from string encrypts at once, so assigning a literal to a cstring field
		/// stores only the encrypted text.
		/// </summary>
		public static implicit operator cstring(string _val){
			return new cstring(_val);
		}
		
	} /* class end */
	
	// T　を暗号化する配列
	[DebuggerDisplay ("Length = {Length}")]
	
	public class cArray <CType, VType> where CType : ICType<VType>, new() where VType : IComparable
	{
		/// <summary>
		/// Each slot is an ICType wrapper that stores its element encrypted. The array itself stays
		/// null when the VType[] constructor received null.
		/// </summary>
		private CType[] m_cary;

		// 配列の確保のみ
		public cArray (int _num)
		{
			// A negative _num makes the allocation throw OverflowException; zero gives an empty
			// array.
			m_cary = new CType[_num];
			for (int i = 0; i < _num; i++) {
				m_cary[i] = new CType();
				// Writes default(VType) through the Value setter, so even untouched slots hold
				// encrypted data rather than the wrapper's raw default state.
				m_cary[i].Value = default(VType);
			}
			
		}

		// 配列を受け取る
		public cArray (VType[] _ary)
		{
			if (_ary == null) {
				// Fully qualified so the error reaches Unity's logger and not the global Debug
				// class, whose methods do nothing. m_cary stays null, and afterwards CopyFrom and
				// CopyTo return false.
				UnityEngine.Debug.LogError ("[cArray] _ary is Null!!");
				return;
			}
			m_cary = new CType[_ary.Length];
			for (int i=0; i < _ary.Length; i++) {
				m_cary[i] = new CType ();
				m_cary[i].Value = _ary [i];
			}
		}

		/* index */
		public VType this [int i] {
			get {
				// Each read decrypts the slot's value; an index out of range throws
				// IndexOutOfRangeException from the backing array.
				return m_cary [i].Value;
			}
			set {
				// Assigns through the array element itself, so with a struct CType the change
				// lands in the stored slot rather than in a copy.
				m_cary [i].Value = value;
			}
		}
		
		/* index */
		public VType this [uint i] {
			get {
				// Indexes the same array as the int overload, so callers can pass unsigned
				// counters without a cast.
				return m_cary [i].Value;
			}
			set {
				m_cary [i].Value = value;
			}
			
		}

/// <summary>
/// Lets foreach walk the decrypted values in index order without building a plain VType[]. The
/// class does not implement IEnumerable, so foreach finds this method by pattern.
/// </summary>
public System.Collections.Generic.IEnumerator<VType> GetEnumerator () {
    int index = 0;
    while (index < this.Length) {
        yield return this.m_cary[index].Value;
        ++index;
    }
}

		public int Length {
			get {
				return m_cary.Length;
			}
		}

		// 値をコピーする
		// _aryのサイズとm_caryのサイズが異なる場合は、どうするかを指定する必要がある
		// 戻り値は _mode 　がResizeの場合、変更があればtrueあとは常にfalse
		public bool CopyFrom (VType[] _ary, CArrayCopyMode _mode = CArrayCopyMode.CheckSize)
		{
			// A null source or an unallocated wrapper copies nothing and returns false.
			if (m_cary == null || _ary == null) {
				return false;
			}

			int copy_size = _ary.Length;

			if (m_cary.Length != _ary.Length) {
				switch (_mode) {
				case CArrayCopyMode.CheckSize:
					return false;

				case CArrayCopyMode.KeepSize:
					{
						// KeepSize copies only the common prefix. With 5 slots and a 3-element
						// source, slots 0 to 2 are overwritten, slots 3 and 4 keep their values,
						// and the result is true because the lengths still differ.
						copy_size = (m_cary.Length <= _ary.Length) ? m_cary.Length : _ary.Length;
						break;
					}
				
				case CArrayCopyMode.Resize:
					{
						// サイズ変更
						m_cary = new CType[copy_size];
						// Resize replaces the slot array with new wrappers sized to the source.
						// The copy loop below then fills each of them, so the earlier contents are
						// dropped.
						for (int i = 0; i < copy_size; i++) {
							m_cary[i] = new CType ();
						}
						break;
					}
				}
			}

			// copy 
			for (int i = 0; i < copy_size; i++) {
				m_cary [i].Value = _ary [i];
			}

			return (m_cary.Length != _ary.Length) ? true : false;

		}

		// 値をコピーする
		// _aryのサイズとm_caryのサイズが異なる場合は、どうするかを指定する必要がある
		// 戻り値は _mode 　がResizeの場合、変更があればtrueあとは常にfalse
		public bool CopyTo (VType[] _ary, CArrayCopyMode _mode = CArrayCopyMode.CheckSize)
		{
			if (m_cary == null || _ary == null) {
				return false;
			}
			
			// The wrapper's own length is the copy count whenever both lengths already match.
			int copy_size = m_cary.Length;
			
			if (m_cary.Length != _ary.Length) {
				switch (_mode) {
				case CArrayCopyMode.CheckSize:
					return false;
				
				case CArrayCopyMode.KeepSize:
					{
						copy_size = (_ary.Length <= m_cary.Length) ? _ary.Length : m_cary.Length;
						break;
					}
				
				case CArrayCopyMode.Resize:
					{
						// 引数の配列はリサイズできないため、どちらか小さい方までコピーする
						copy_size = (_ary.Length <= m_cary.Length) ? _ary.Length : m_cary.Length;
						break;
					}
				}
			}
			
			// copy 
			for (int i=0; i < copy_size; i++) {
				// Writes decrypted plaintext into the caller's array; elements at or beyond
				// copy_size keep whatever they held.
				_ary [i] = m_cary [i].Value;
			}
			
			return (m_cary.Length != _ary.Length) ? true : false;
			
		}
		
		public static implicit operator VType[] (cArray<CType, VType> _ary)
		{
			// Builds a new plain array of decrypted values, so edits to the result do not reach
			// the encrypted slots.
			VType[] _cpy = new VType[_ary.Length];
			for (int i=0; i<_ary.Length; i++) {
				_cpy[i] = _ary[i];
			}
			return _cpy;
		}
		
		public static implicit operator cArray<CType, VType>(VType[] _ary)
		{
			// Goes through the VType[] constructor, so a null array produces a wrapper with no
			// slot array.
			return new cArray<CType, VType>(_ary);
		}
		
	} /* class end */
	
	/// <summary>
	/// 暗号化。
	/// </summary>
	public class Cryptor
	{
		public const string KEY = "<KEY_PLACEHOLDER>";
		public const string IV = "<IV_PLACEHOLDER>";
		/// <summary>
		/// KEY_SIZE_BYTE sets the length of the random key and IV. It is also the modulus for the
		/// 32-bit shift count, since both equal 32.
		/// </summary>
		public const int KEY_SIZE_BYTE = 32;
		public const int KEY_SIZE_BIT = 256;
		public const int BLOCK_SIZE = 256;

		/// <summary>
		/// Keys of m_crypt_table, each selecting an ICrypt registered in the constructor. A value
		/// with no entry makes SelfEncrypt and SelfDecrypt throw KeyNotFoundException.
		/// </summary>
		public enum Algorithm{
			None = -1,
			Rijndael = 0,
		};
		
		/// <summary>
		/// Full key and IV arrays, passed unchanged to the high-level ICrypt algorithms. They refer
		/// to the caller's arrays, so later edits to those arrays reach high-level calls but not
		/// the low-level parameters derived from them.
		/// </summary>
		private byte[] m_key = null;
		private byte[] m_iv = null;
		private Dictionary<Algorithm, ICrypt> m_crypt_table;
		
		// low用パラメータ
		private byte m_key8 = 0;
		private ushort m_key16 = 0;
		private uint m_key32 = 0;
		private ulong m_key64 = 0;
		private string m_key_str = null;
		private string m_iv_str = null;

		/// <summary>
		/// Shift counts for each width, passed to TypeCryptor; they are derived from the first four
		/// IV bytes and always lie in 0 to width-1.
		/// </summary>
		private int m_shift_num8 = 0;
		private int m_shift_num16 = 0;
		private int m_shift_num32 = 0;
		private int m_shift_num64 = 0;

		/// <summary>
		/// A single shared cryptographic RNG supplies all random key and IV bytes.
		/// </summary>
		private static readonly RNGCryptoServiceProvider s_rng = new RNGCryptoServiceProvider ();


		// constractor
		public Cryptor ()
		{
			// 暗号化テーブルの登録
			Dictionary<Algorithm, ICrypt> _table = new Dictionary<Algorithm, ICrypt> ();
			_table.Add (Algorithm.None, new NoneCrypt ());
			_table.Add (Algorithm.Rijndael, new RijndaelCrypt ());
			m_crypt_table = _table;

			// Each instance starts with a random key and IV, so the low-level wrappers work even
			// if Setup is never called. Values stored before a later Setup were encoded with these
			// random parameters.
			SelfSetupRandom ();
		}

		private static Cryptor s_instance = null;

		public static Cryptor Instance {
			get {
				// Created on first access, so the first wrapper construction or static helper call
				// triggers the random key setup.
				if (s_instance == null) {
					s_instance = new Cryptor ();
				}
				return s_instance;
			}
		}

		public byte KeyByte {
			get {
				return m_key8;
			}
		}

		public sbyte KeySByte {
			get {
				// The signed views reinterpret the same bits; a key byte of 200 gives KeySByte
				// -56.
				return (sbyte)m_key8;
			}
		}

		public short KeyShort {
			get {
				return (short)m_key16;
			}
		}

		public ushort KeyUShort {
			get {
				return m_key16;
			}
		}

		public int KeyInt {
			get {
				return (int)m_key32;
			}
		}

		public uint KeyUInt {
			get {
				return m_key32;
			}
		}

		public long KeyLong {
			get {
				return (long)m_key64;
			}
		}

		public ulong KeyULong {
			get {
				return m_key64;
			}
		}


		//----------------------------------------------------------------------
		// 設定系
		

		//----------------------------------------------------------------------
		// 設定された key  iv からランダム値を生成
		
		public static void SetupRandom ()
		{
			// Re-keying here or through Setup changes the parameters for every later read,
			// including reads of values stored under the previous key.
			Instance.SelfSetupRandom ();
		}
		
		public void SelfSetupRandom ()
		{
			// Key and IV are each 32 bytes in 0 to 127, more than the 8 key bytes and 4 IV bytes
			// that _SetKeyAndIv reads.
			byte[] key = GenerateRandomByteAray (KEY_SIZE_BYTE);
			byte[] iv = GenerateRandomByteAray (KEY_SIZE_BYTE);
			
			SelfSetup (key, iv);
		}

		public static void Setup (byte[] _key, byte[] _iv)
		{
			Instance.SelfSetup (_key, _iv);
		}
		public void SelfSetup (string _key, string _iv)
		{
			// String keys become their UTF-8 bytes. A key shorter than 8 bytes or an IV shorter
			// than 4 bytes makes _SetKeyAndIv throw IndexOutOfRangeException.
			SelfSetup (System.Text.Encoding.UTF8.GetBytes (_key), System.Text.Encoding.UTF8.GetBytes (_iv));
		}
		public void SelfSetup (byte[] _key, byte[] _iv)
		{
			_SetKeyAndIv (_key, _iv);
		}

		// key iv セット
		private void _SetKeyAndIv (byte[] _key, byte[] _iv)
		{
			m_key = _key;
			m_iv = _iv;
			
			// lowのときに使うパラメータセット
			m_key_str = BitConverter.ToString (_key);
			// BitConverter.ToString gives uppercase hex pairs joined by dashes, so bytes 0x1A,0x2B
			// become "1A-2B". These strings are the key and IV for the string cipher.
			m_iv_str = BitConverter.ToString (_iv);
			
			// ビットシフトの回数は型のビット幅で割った余りから求める
			m_key8 = _key [0];
			// The integer keys are the first 2, 4 or 8 key bytes read big-endian, so all widths
			// share a prefix. Bytes 12 34 56 78 give m_key16 0x1234 and m_key32 0x12345678.
			m_key16 = ByteToShort (_key [0], _key [1]);
			m_key32 = ByteToInt (_key [0], _key [1], _key [2], _key [3]);
			m_key64 = ByteToLong (_key [0], _key [1], _key [2], _key [3],
				                 _key [4], _key [5], _key [6], _key [7]);
			// All four shift counts come from IV bytes 0 to 3 read as a signed int. Bytes 00 00 00
			// 25 give 37, so the shifts are 5, 5, 5 and 37. Bytes FF FF FF FF give -1, and since %
			// keeps the sign, Math.Abs turns the result into 1.
			m_shift_num8 = Math.Abs ((int)ByteToInt (_iv [0], _iv [1], _iv [2], _iv [3]) % 8);
			m_shift_num16 = Math.Abs ((int)ByteToInt (_iv [0], _iv [1], _iv [2], _iv [3]) % 16);
			m_shift_num32 = Math.Abs ((int)ByteToInt (_iv [0], _iv [1], _iv [2], _iv [3]) % KEY_SIZE_BYTE);
			m_shift_num64 = Math.Abs ((int)ByteToInt (_iv [0], _iv [1], _iv [2], _iv [3]) % 64);
		}
		
		//----------------------------------------------------------------------
		// 暗号化関数群

		// 高レベルの暗号化関数
		
		public static byte[] Encrypt_High (byte[] _src)
		{
			// The high-level path always uses Rijndael with the full key and IV arrays.
			return Encrypt (_src, Algorithm.Rijndael);
		}
		public byte[] SelfEncrypt_High (byte[] _src)
		{
			return SelfEncrypt (_src, Algorithm.Rijndael);
		}

		public static byte[] Decrypt_High (byte[] _src)
		{
			return Decrypt (_src, Algorithm.Rijndael);
		}
		public byte[] SelfDecrypt_High (byte[] _src)
		{
			return SelfDecrypt (_src, Algorithm.Rijndael);
		}

		// Encrypt / Decrypt 関数
		public static byte[] Encrypt (byte[] _src, Algorithm _type)
		{
			return Instance.SelfEncrypt (_src, _type);
		}
		
		public byte[] SelfEncrypt (byte[] _src, Algorithm _type)
		{
			// The ICrypt receives the current m_key and m_iv, so results depend on the most recent
			// Setup.
			ICrypt _c = m_crypt_table [_type];
			return _c.Encrypt (_src, m_key, m_iv);
		}


		public static byte[] Decrypt (byte[] _src, Algorithm _type)
		{
			return Instance.SelfDecrypt (_src, _type);
		}
		
		public byte[] SelfDecrypt (byte[] _src, Algorithm _type)
		{
			ICrypt _c = m_crypt_table [_type];
			return _c.Decrypt (_src, m_key, m_iv);
		}

		// Low の暗号化/ビルドインタイプ

		/* ビルドインタイプの暗号化要求ハンドラ */
		public static TValue Encrypt_Low<TValue> (TValue _value)
		{
			// Type.GetTypeCode picks the helper of matching width. The cast through object is
			// needed because C# cannot convert a type parameter straight to a concrete numeric
			// type.
			switch (Type.GetTypeCode (typeof(TValue))) {
				case TypeCode.SByte :
					return (TValue)(object)EncryptSByte_Low ((sbyte)(object)_value);
				case TypeCode.Byte :
					return (TValue)(object)EncryptByte_Low ((byte)(object)_value);
				case TypeCode.Int16 :
					return (TValue)(object)EncryptShort_Low ((short)(object)_value);
				case TypeCode.UInt16 :
					return (TValue)(object)EncryptUShort_Low ((ushort)(object)_value);
				case TypeCode.Int32 :
					return (TValue)(object)EncryptInt_Low ((int)(object)_value);
				case TypeCode.UInt32 :
					return (TValue)(object)EncryptUInt_Low ((uint)(object)_value);
				case TypeCode.Int64 :
					return (TValue)(object)EncryptLong_Low ((long)(object)_value);
				case TypeCode.UInt64 :
					return (TValue)(object)EncryptULong_Low ((ulong)(object)_value);
				case TypeCode.String :
					return (TValue)(object)EncryptString_Low ((string)(object)_value);
				// Types with no case, such as float, double, bool or char, return default(TValue)
				// instead of throwing; for example, Encrypt_Low<float>(1.5f) yields 0.
				default :
					return default(TValue);
			}
		}
		
		/* ビルドインタイプの暗号化解除要求ハンドラ */
		public static TValue Decrypt_Low<TValue> (TValue _value)
		{
			// Mirrors Encrypt_Low case for case. A value must be decrypted with the same TValue it
			// was encrypted with, since each width uses its own key view and shift count.
			switch (Type.GetTypeCode (typeof(TValue))) {
				case TypeCode.SByte :
					return (TValue)(object)DecryptSByte_Low ((sbyte)(object)_value);
				case TypeCode.Byte :
					return (TValue)(object)DecryptByte_Low ((byte)(object)_value);
				case TypeCode.Int16 :
					return (TValue)(object)DecryptShort_Low ((short)(object)_value);
				case TypeCode.UInt16 :
					return (TValue)(object)DecryptUShort_Low ((ushort)(object)_value);
				case TypeCode.Int32 :
					return (TValue)(object)DecryptInt_Low ((int)(object)_value);
				case TypeCode.UInt32 :
					return (TValue)(object)DecryptUInt_Low ((uint)(object)_value);
				case TypeCode.Int64 :
					return (TValue)(object)DecryptLong_Low ((long)(object)_value);
				case TypeCode.UInt64 :
					return (TValue)(object)DecryptULong_Low ((ulong)(object)_value);
				case TypeCode.String :
					return (TValue)(object)DecryptString_Low ((string)(object)_value);
				default :
					return default(TValue);
			}
		}
		
		/* ビルドインタイプの暗号化/復号化 */
		public static sbyte EncryptSByte_Low (sbyte _value)
		{
			// Each width pairs its key view with the shift count of the same bit size, both read
			// from the singleton at call time.
			return TypeCryptor.EncryptSByte (_value, Instance.KeySByte, Instance.m_shift_num8);
		}
		public static sbyte DecryptSByte_Low (sbyte _value)
		{
			return TypeCryptor.DecryptSByte (_value, Instance.KeySByte, Instance.m_shift_num8);
		}
		public static byte EncryptByte_Low (byte _value)
		{
			return TypeCryptor.EncryptByte (_value, Instance.KeyByte, Instance.m_shift_num8);
		}
		public static byte DecryptByte_Low (byte _value)
		{
			return TypeCryptor.DecryptByte (_value, Instance.KeyByte, Instance.m_shift_num8);
		}
		
		public static short EncryptShort_Low (short _value)
		{
			return TypeCryptor.EncryptShort (_value, Instance.KeyShort, Instance.m_shift_num16);
		}
		public static short DecryptShort_Low (short _value)
		{
			return TypeCryptor.DecryptShort (_value, Instance.KeyShort, Instance.m_shift_num16);
		}
		public static ushort EncryptUShort_Low (ushort _value)
		{
			return TypeCryptor.EncryptUShort (_value, Instance.KeyUShort, Instance.m_shift_num16);
		}
		public static ushort DecryptUShort_Low (ushort _value)
		{
			return TypeCryptor.DecryptUShort (_value, Instance.KeyUShort, Instance.m_shift_num16);
		}
		
		public static int EncryptInt_Low (int _value)
		{
			return TypeCryptor.EncryptInt (_value, Instance.KeyInt, Instance.m_shift_num32);
		}
		public static int DecryptInt_Low (int _value)
		{
			return TypeCryptor.DecryptInt (_value, Instance.KeyInt, Instance.m_shift_num32);
		}
		public static uint EncryptUInt_Low (uint _value)
		{
			return TypeCryptor.EncryptUInt (_value, Instance.KeyUInt, Instance.m_shift_num32);
		}
		public static uint DecryptUInt_Low (uint _value)
		{
			return TypeCryptor.DecryptUInt (_value, Instance.KeyUInt, Instance.m_shift_num32);
		}
		
		public static long EncryptLong_Low (long _value)
		{
			return TypeCryptor.EncryptLong (_value, Instance.KeyLong, Instance.m_shift_num64);
		}
		public static long DecryptLong_Low (long _value)
		{
			return TypeCryptor.DecryptLong (_value, Instance.KeyLong, Instance.m_shift_num64);
		}
		public static ulong EncryptULong_Low (ulong _value)
		{
			return TypeCryptor.EncryptULong (_value, Instance.KeyULong, Instance.m_shift_num64);
		}
		public static ulong DecryptULong_Low (ulong _value)
		{
			return TypeCryptor.DecryptULong (_value, Instance.KeyULong, Instance.m_shift_num64);
		}

		public static string EncryptString_Low (string _value)
		{
			// Strings use the hex key and IV text built in _SetKeyAndIv rather than the integer
			// views.
			return TypeCryptor.EncryptString (_value, Instance.m_key_str, Instance.m_iv_str);
		}
		
		public static string DecryptString_Low (string _value)
		{
			return TypeCryptor.DecryptString (_value, Instance.m_key_str, Instance.m_iv_str);
		}

		//----------------------------------------------------------------------
		// 
		// バイト型配列から int ushort に変換
		// 例 _a = 0xff  _b = 0x12 の場合 
		//  onShort で返される値は 0xff12
		//
		private static ushort ByteToShort (byte _a, byte _b)
		{
			// high _a = nn
			// low  _b = nn
				return (ushort)((_a << 8) | _b);
		}
		
		//
		// バイト型配列から int uint に変換
		private static uint ByteToInt (byte _a, byte _b, byte _c, byte _d)
		{
			//high _a = nn
			// _b = nn
			// _c = nn
			// low _d = nn
			return (uint)((_a << 24) | (_b << 16) | (_c << 8) | _d);
		}
		
		//
		// バイト型配列から int ulong に変換
		private static ulong ByteToLong (byte _a, byte _b, byte _c, byte _d,
			                                     byte _e, byte _f, byte _g, byte _h)
		{
			// high // _a = nn
			// _b = nn
			// _c = nn
			// _d = nn
			// _e = nn
			// _f = nn
			// _g = nn
			// low _h = nn
			return ((ulong)_a << 56) | ((ulong)_b << 48) | ((ulong)_c << 40) | ((ulong)_d << 32) |
				           ((ulong)_e << 24) | ((ulong)_f << 16) | ((ulong)_g << 8) | _h;
		}
		
		//----------------------------------------------------------------------
		// とりあえずランダムな　暗号化キー、ＩＶを作る

		//指定したサイズだけランダムなバイト列を作成する
		private static byte[] GenerateRandomByteAray (int _length)
		{
			// A length of zero or less yields null rather than an empty array.
			if (_length <= 0) {
				return null;
			}
			
			byte[] ary = new byte[_length];
			for (int i=0; i < _length; i++) {
				ary [i] = RandomByte ();
			}
			return ary;
		}
		
		//ランダムなバイトを返す
		private static byte RandomByte ()
		{
			byte[] buf = new byte[1];
			s_rng.GetBytes (buf);
			// Masking with 0x7F clears the top bit, so each generated byte is in 0 to 127 (0xC5
			// becomes 0x45). As a result, a random IV never yields a negative int in _SetKeyAndIv.
			return (byte)(buf [0] & 0x7F);
		}
		
		//----------------------------------------------------------------------
		// 暗号化している変数同士の比較に用いる
		// CompareTo
		public static int CryptCompareTo<EType> (EType _crypt, object _obj)
		{
			// Uses the static type EType, not the runtime type, to look up the Value property.
			return CryptCompareTo (typeof(EType), _crypt, _obj);
		}
		public static int CryptCompareTo (Type _etype, object _crypt, object _obj)
		{
			// 両方 null だった場合
			if (_crypt == null && _obj == null) {
				return 0;
			}
			
			// 片方 null の場合
			if (_crypt != null && _obj == null) {
				// Null sorts before any non-null value: (x, null) gives 1 and (null, x) gives -1.
				return 1;
			}
			if (_crypt == null && _obj != null) {
				return -1;
			}
			
			PropertyInfo _pinfo = _etype.GetProperty ("Value");
			if (_pinfo == null) {
				// With no public Value property the two objects count as equal in order.
				return 0;
			}
			
			// 値を取り出して
			object _a = _pinfo.GetValue (_crypt, null);
			// The same property is read from _obj, so _obj must be an instance of _etype or
			// GetValue throws TargetException. CryptEquals, by contrast, also accepts plain
			// values.
			object _b = _pinfo.GetValue (_obj, null);
			
			// 比較する
			MethodInfo _minfo = _a.GetType ().GetMethod ("CompareTo", new Type[]{ typeof(object) });
			// CompareTo(object) is looked up on the decrypted value's runtime type; a type without
			// it compares as 0.
			if (_minfo == null) {
				return 0;
			}
			return (int)_minfo.Invoke (_a, new object[]{_b});
		}
		
		// Equals  
		public static bool CryptEquals<EType> (EType _crypt, object _obj)
		{
			return CryptEquals (typeof(EType), _crypt, _obj);
		}
		public static bool CryptEquals (Type _etype, object _crypt, object _obj)
		{
			
			// 両方 null だった場合
			if (_crypt == null && _obj == null) {
				return true;
			}
			// 片方 null の場合
			if (_crypt != null && _obj == null) {
				return false;
			}
			if (_crypt == null && _obj != null) {
				return false;
			}
			
			PropertyInfo _pinfo = _etype.GetProperty ("Value");
			if (_pinfo != null) {
				object _a = _pinfo.GetValue (_crypt, null);
				if (_a  != null) {
					// _obj may be another wrapper of the same type, whose Value is decrypted too,
					// or a plain value compared directly. For a cenum<Color> c holding Red, both
					// c.Equals(new cenum<Color>(Color.Red)) and c.Equals(Color.Red) are true.
					if (_obj.GetType() == _etype) {
						return _a.Equals (_pinfo.GetValue (_obj, null));
					} else {
						return _a.Equals (_obj);
					}
				}
			}
			// Value が取れないときは通常の比較
			return _crypt.Equals (_obj);
		}
		
	} /* Class end */

} /* ns end */
