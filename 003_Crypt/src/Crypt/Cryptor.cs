/*
 * Keeps one process-wide key and initialization vector and uses them in two ways. Byte arrays are
 * encrypted through an ICrypt handler looked up by Algorithm. Single numbers and strings are
 * encrypted through TypeCryptor. Setting a key in _SetKeyAndIv also derives the state the value
 * methods need: the leading key bytes packed into 8-, 16-, 32- and 64-bit numbers, hex-text forms
 * of key and IV, and per-width shift counts taken from the first four IV bytes. Every static
 * method goes through Instance, which builds the object on first use with a random key. A value
 * must therefore be decrypted under the same Setup that encrypted it; calling Setup or SetupRandom
 * in between leaves earlier output undecryptable through these methods.
 */
using System;
using System.Collections.Generic;

namespace Crypt
{
	/// <summary>自己暗号化クラス.</summary>
	public class Cryptor
	{
		/// <summary>マネージャーで保有する暗号キーのサイズ.32byte=256bit=BLOCK_SIZExBLOCK_SIZE.
		/// 現在のCryptorが実際にやる暗号キーはKEY_SIZE_BYTE byteです
		/// </summary>
		public const string KEY = "REPLACE_WITH_32_BYTE_SECRET_KEY!";
		/// <summary>マネージャーで保有する初期化ベクトルのサイズ.32byte=256bit=BLOCK_SIZExBLOCK_SIZE.
		/// 現在のCryptorが実際にやる初期化ベクトルはKEY_SIZE_BYTE byteです
		/// </summary>
		public const string IV = "REPLACE_WITH_32_BYTE_SECRET_IV!!";
		/// <summary>現在のCryptorが実際に使う暗号キーのサイズ.byte.</summary>
		public const int KEY_SIZE_BYTE = 32;
		/// <summary>現在のCryptorが実際に使う暗号キーのサイズ.bit.</summary>
		public const int KEY_SIZE_BIT = 256;
		/// <summary>ブロックサイズ.bit.</summary>
		public const int BLOCK_SIZE = 256;

		//---------------------------------

		/// <summary>一時的な暗号テーブル</summary>
		private Dictionary<Algorithm, ICrypt> m_crypt_table;
		/// <summary>Setupされた暗号キーと初期化ベクトル</summary>
		private byte[] m_key, m_iv;
		/// <summary>Setupにて算出され、SetupRandomにて何を設定したか参照できるようにする暗号キー</summary>
		private byte m_key8;
		/// <summary>Setupにて算出され、SetupRandomにて何を設定したか参照できるようにする暗号キー</summary>
		private ushort m_key16;
		/// <summary>Setupにて算出され、SetupRandomにて何を設定したか参照できるようにする暗号キー</summary>
		private uint m_key32;
		/// <summary>Setupにて算出され、SetupRandomにて何を設定したか参照できるようにする暗号キー</summary>
		private ulong m_key64;
		/// <summary>Setupにて算出され、文字列のEncrypt/Decryptに使われる暗号キー</summary>
		private string m_key_str;
		/// <summary>Setupにて算出され、文字列のEncrypt/Decryptに使われる初期化ベクトル</summary>
		private string m_iv_str;
		/// <summary>Setupにて算出され、Encrypt/Decryptにて使われる、ビットシフト数</summary>
		private int m_shift_num8;
		/// <summary>Setupにて算出され、Encrypt/Decryptにて使われる、ビットシフト数</summary>
		private int m_shift_num16;
		/// <summary>Setupにて算出され、Encrypt/Decryptにて使われる、ビットシフト数</summary>
		private int m_shift_num32;
		/// <summary>Setupにて算出され、Encrypt/Decryptにて使われる、ビットシフト数</summary>
		private int m_shift_num64;

		/// <summary>ランダム値生成器</summary>
		private static readonly System.Security.Cryptography.RandomNumberGenerator s_rng = System.Security.Cryptography.RandomNumberGenerator.Create();

		//-------------------------------------------
		/// <summary>暗号タイプ.</summary>
		public enum Algorithm
		{
			//暗号化なし
			None = -1,
			//RijndaelCrypt
			Rijndael = 0,
		}

		//---------------------------------

		/// <summary>コンストラクタ</summary>
		public Cryptor()
		{
			//内部の暗号タイプと対応したクラスのテーブルを生成
			Dictionary<Algorithm, ICrypt> dict = new Dictionary<Algorithm, ICrypt>();
			// There is one handler per Algorithm value. SelfEncrypt and SelfDecrypt index this
			// table directly, so an Algorithm value missing from it raises KeyNotFoundException.
			dict.Add(Algorithm.None, new NoneCrypt());
			dict.Add(Algorithm.Rijndael, new RijndaelCrypt());
			this.m_crypt_table = dict;

			//ランダムキーでの初期化
			this.SelfSetupRandom();
		}

		/// <summary>唯一のインスタンス</summary>
		private static Cryptor s_instance = null;

		/// <summary>唯一のインスタンス</summary>
		public static Cryptor Instance
		{
			get
			{
				// The instance is created lazily on first access, and the constructor runs
				// SelfSetupRandom. The static methods therefore work without an explicit Setup,
				// but then the key differs on every run.
				if (s_instance == null)
				{
					s_instance = new Cryptor();
				}
				return s_instance;
			}
		}

		//--------------------

		/// <summary>暗号キーの先頭8bit部分の外部参照用プロパティ byte型.
		/// 暗号キーはECBの都合上かなりでかいため、その代表値といったところ</summary>
		public byte KeyByte { get { return this.m_key8; } }
		/// <summary>暗号キーの先頭8bit部分の外部参照用プロパティ sbyte.
		/// 暗号キーはECBの都合上かなりでかいため、その代表値といったところ</summary>
		public sbyte KeySByte { get { return (sbyte)this.m_key8; } }
		/// <summary>暗号キーの先頭16bit部分の外部参照用プロパティ  unsigned short型.
		/// 暗号キーはECBの都合上かなりでかいため、その代表値といったところ</summary>
		public ushort KeyUShort { get { return this.m_key16; } }
		/// <summary>暗号キーの先頭16bit部分の外部参照用プロパティ  signed short 型.
		/// 暗号キーはECBの都合上かなりでかいため、その代表値といったところ</summary>
		public short KeyShort { get { return (short)this.m_key16; } }
		/// <summary>暗号キーの先頭32bit部分の外部参照用プロパティ unsigned int 型.
		/// 暗号キーはECBの都合上かなりでかいため、その代表値といったところ</summary>
		public uint KeyUInt { get { return this.m_key32; } }
		/// <summary>暗号キーの先頭32bit部分の外部参照用プロパティ int 型.
		/// 暗号キーはECBの都合上かなりでかいため、その代表値といったところ</summary>
		public int KeyInt { get { return (int)this.m_key32; } }
		/// <summary>暗号キーの先頭64bit部分の外部参照用プロパティ  unsigned long 型.
		/// 暗号キーはECBの都合上かなりでかいため、その代表値といったところ</summary>
		public ulong KeyULong { get { return this.m_key64; } }
		/// <summary>暗号キーの先頭64bit部分の外部参照用プロパティ long 型.
		/// 暗号キーはECBの都合上かなりでかいため、その代表値といったところ</summary>
		public long KeyLong { get { return (long)this.m_key64; } }

		//------------------------- Setter -------------------------

		/// <summary>唯一のインスタンスへの暗号キーと初期化ベクトルをランダムに設定する</summary>
		public static void SetupRandom()
		{
			// Replaces the key and IV of the shared instance. Anything encrypted before this call
			// can no longer be decrypted through the static methods.
			Instance.SelfSetupRandom();
		}

		/// <summary>暗号キーと初期化ベクトルをランダムに設定する</summary>
		public void SelfSetupRandom()
		{
			//RijndaelCryptにて使用する、Blockxサイズ分の暗号キーを生成
			byte[] key = GenerateRandomByteAray(KEY_SIZE_BYTE);

			//RijndaelCryptにて使用する、Blockx1ブロック分の初期化ベクトルを生成
			byte[] iv = GenerateRandomByteAray(KEY_SIZE_BYTE);

			//Setup
			this.SelfSetup(key, iv);
		}

		/// <summary>唯一のインスタンスへの暗号キーと初期化ベクトルを設定メソッド</summary>
		/// <param name="_key">暗号キー</param>
		/// <param name="_iv">初期化ベクトル</param>
		public static void Setup(byte[] _key, byte[] _iv)
		{
			// Same effect as SetupRandom, but with caller-supplied arrays; they must hold at least
			// eight key bytes and four IV bytes.
			Instance.SelfSetup(_key, _iv);
		}

		/// <summary>暗号キーと初期化ベクトルを設定メソッド</summary>
		/// <param name="_key">暗号キー</param>
		/// <param name="_iv">初期化ベクトル</param>
		public void SelfSetup(string _key, string _iv)
		{
			// The UTF-8 bytes of the strings become key and IV as they are, without padding or
			// trimming. The key must give at least eight bytes and the IV at least four, or
			// _SetKeyAndIv throws IndexOutOfRangeException.
			this.SelfSetup(System.Text.Encoding.UTF8.GetBytes(_key), System.Text.Encoding.UTF8.GetBytes(_iv));
		}

		/// <summary>暗号キーと初期化ベクトルを設定メソッド</summary>
		/// <param name="_key">暗号キー</param>
		/// <param name="_iv">初期化ベクトル</param>
		public void SelfSetup(byte[] _key, byte[] _iv)
		{
			this._SetKeyAndIv(_key, _iv);
		}

		/// <summary>暗号キーと初期化ベクトルを設定する</summary>
		/// <param name="_key">暗号キー</param>
		/// <param name="_iv">初期化ベクトル</param>
		private void _SetKeyAndIv(byte[] _key, byte[] _iv)
		{
			// The arrays are stored by reference, not copied. If a caller later changes them,
			// SelfEncrypt and SelfDecrypt see the change, but the values derived below do not.
			this.m_key = _key;
			this.m_iv = _iv;

			//あとで暗号に使用するビット数算出と代表暗号キー作成して置いておく
			this.m_key_str = BitConverter.ToString(_key);
			// BitConverter.ToString gives uppercase hex pairs joined by hyphens; for example,
			// bytes 0x0A,0xFF become "0A-FF". The string methods pass these texts, not the raw
			// bytes, to TypeCryptor.
			this.m_iv_str = BitConverter.ToString(_iv);
			// The representative keys read the first 1, 2, 4 and 8 key bytes with the first byte
			// most significant. A key starting 0x12,0x34 gives m_key8 0x12 and m_key16 0x1234. A
			// key shorter than eight bytes throws here.
			this.m_key8 = _key[0];
			this.m_key16 = ByteToShort(_key[0], _key[1]);
			this.m_key32 = ByteToInt(_key[0], _key[1], _key[2], _key[3]);
			this.m_key64 = ByteToLong(_key[0], _key[1], _key[2], _key[3], _key[4], _key[5], _key[6], _key[7]);
			// The first four IV bytes form a uint, which the cast turns negative from 0x80000000
			// upward. The value is reduced modulo the bit width and made non-negative by Math.Abs,
			// giving shifts of 0..7, 0..15, 0..31 and 0..63. Example: IV bytes 0x00,0x00,0x01,0x0B
			// give 267, so the shifts are 3, 11, 11 and 11.
			this.m_shift_num8 = Math.Abs((int)ByteToInt(_iv[0], _iv[1], _iv[2], _iv[3]) % 8);
			this.m_shift_num16 = Math.Abs((int)ByteToInt(_iv[0], _iv[1], _iv[2], _iv[3]) % 16);
			this.m_shift_num32 = Math.Abs((int)ByteToInt(_iv[0], _iv[1], _iv[2], _iv[3]) % 32);
			this.m_shift_num64 = Math.Abs((int)ByteToInt(_iv[0], _iv[1], _iv[2], _iv[3]) % 64);
		}

		//------------------------- High -------------------------

		/// <summary>高度な暗号化(内部はRijndael暗号)</summary>
		/// <param name="_src">暗号化したい相手のバイト配列</param>
		/// <returns>暗号化したバイト配列</returns>
		public static byte[] Encrypt_High(byte[] _src)
		{
			// The static High methods use the shared Instance's key and IV with the Rijndael
			// handler. Decrypting needs the same key and IV that were set when encrypting.
			return Encrypt(_src, Algorithm.Rijndael);
		}

		/// <summary>高度な暗号化(内部はRijndael暗号)</summary>
		/// <param name="_src">暗号化したい相手のバイト配列</param>
		/// <returns>暗号化したバイト配列</returns>
		public byte[] SelfEncrypt_High(byte[] _src)
		{
			return SelfEncrypt(_src, Algorithm.Rijndael);
		}

		/// <summary>高度な復号化(内部はRijndael暗号)</summary>
		/// <param name="_src">復号化したい相手のバイト配列</param>
		/// <returns>復号化したバイト配列</returns>
		public static byte[] Decrypt_High(byte[] _src)
		{
			return Decrypt(_src, Algorithm.Rijndael);
		}

		/// <summary>高度な復号化(内部はRijndael暗号)</summary>
		/// <param name="_src">復号化したい相手のバイト配列</param>
		/// <returns>復号化したバイト配列</returns>
		public byte[] SelfDecrypt_High(byte[] _src)
		{
			return SelfDecrypt(_src, Algorithm.Rijndael);
		}

		//------------------------- Low -------------------------

		/// <summary>暗号化</summary>
		/// <param name="_src">暗号化したい相手のバイト配列</param>
		/// <param name="_type">暗号化クラスへのキー</param>
		/// <returns>暗号化したバイト配列</returns>
		public static byte[] Encrypt(byte[] _src, Algorithm _type)
		{
			// The static wrappers forward to Instance, so they all share whatever key the last
			// Setup or SetupRandom installed.
			return Instance.SelfEncrypt(_src, _type);
		}

		/// <summary>暗号化</summary>
		/// <param name="_src">暗号化したい相手のバイト配列</param>
		/// <param name="_type">暗号化クラスへのキー</param>
		/// <returns>暗号化したバイト配列</returns>
		public byte[] SelfEncrypt(byte[] _src, Algorithm _type)
		{
			//キーに対応したクラスで暗号化
			ICrypt c = this.m_crypt_table[_type];
			// The full key and IV arrays go to the handler. How many of their bytes it uses is
			// decided inside the ICrypt implementation.
			return c.Encrypt(_src, this.m_key, this.m_iv);
		}

		/// <summary>復号化</summary>
		/// <param name="_src">復号化したい相手のバイト配列</param>
		/// <param name="_type">暗号化クラスへのキー</param>
		/// <returns>復号化したバイト配列</returns>
		public static byte[] Decrypt(byte[] _src, Algorithm _type)
		{
			return Instance.SelfDecrypt(_src, _type);
		}

		/// <summary>復号化</summary>
		/// <param name="_src">復号化したい相手のバイト配列</param>
		/// <param name="_type">暗号化クラスへのキー</param>
		/// <returns>復号化したバイト配列</returns>
		public byte[] SelfDecrypt(byte[] _src, Algorithm _type)
		{
			//キーに対応したクラスで復号化
			ICrypt c = this.m_crypt_table[_type];
			// Must run with the same m_key, m_iv and Algorithm as the matching SelfEncrypt;
			// Algorithm.None goes to NoneCrypt.
			return c.Decrypt(_src, this.m_key, this.m_iv);
		}

		/// <summary>暗号化(sbyte)</summary>
		/// <param name="_value">暗号化したい相手の値</param>
		/// <returns>暗号化した値</returns>
		public static sbyte EncryptSByte_Low(sbyte _value)
		{
			// Each typed pair passes TypeCryptor the representative key and the shift count of
			// matching width. Signed variants reinterpret the same bits through casts such as
			// (sbyte)m_key8, so the sbyte and byte methods use identical key bits.
			return TypeCryptor.EncryptSByte(_value, Instance.KeySByte, Instance.m_shift_num8);
		}

		/// <summary>復号化(sbyte)</summary>
		/// <param name="_value">復号化したい相手の値</param>
		/// <returns>復号化した値</returns>
		public static sbyte DecryptSByte_Low(sbyte _value)
		{
			return TypeCryptor.DecryptSByte(_value, Instance.KeySByte, Instance.m_shift_num8);
		}

		/// <summary>暗号化(byte)</summary>
		/// <param name="_value">暗号化したい相手の値</param>
		/// <returns>暗号化した値</returns>
		public static byte EncryptByte_Low(byte _value)
		{
			return TypeCryptor.EncryptByte(_value, Instance.KeyByte, Instance.m_shift_num8);
		}

		/// <summary>復号化(byte)</summary>
		/// <param name="_value">復号化したい相手の値</param>
		/// <returns>復号化した値</returns>
		public static byte DecryptByte_Low(byte _value)
		{
			return TypeCryptor.DecryptByte(_value, Instance.KeyByte, Instance.m_shift_num8);
		}

		/// <summary>暗号化(short)</summary>
		/// <param name="_value">暗号化したい相手の値</param>
		/// <returns>暗号化した値</returns>
		public static short EncryptShort_Low(short _value)
		{
			// The 16-bit methods use m_shift_num16 (0..15). After SelfSetupRandom every key byte
			// is at most 0x7F, so KeySByte, KeyShort, KeyInt and KeyLong are never negative; keys
			// passed to Setup can make them negative.
			return TypeCryptor.EncryptShort(_value, Instance.KeyShort, Instance.m_shift_num16);
		}

		/// <summary>復号化(short)</summary>
		/// <param name="_value">復号化したい相手の値</param>
		/// <returns>復号化した値</returns>
		public static short DecryptShort_Low(short _value)
		{
			return TypeCryptor.DecryptShort(_value, Instance.KeyShort, Instance.m_shift_num16);
		}

		/// <summary>暗号化(ushort)</summary>
		/// <param name="_value">暗号化したい相手の値</param>
		/// <returns>暗号化した値</returns>
		public static ushort EncryptUShort_Low(ushort _value)
		{
			return TypeCryptor.EncryptUShort(_value, Instance.KeyUShort, Instance.m_shift_num16);
		}

		/// <summary>復号化(ushort)</summary>
		/// <param name="_value">復号化したい相手の値</param>
		/// <returns>復号化した値</returns>
		public static ushort DecryptUShort_Low(ushort _value)
		{
			return TypeCryptor.DecryptUShort(_value, Instance.KeyUShort, Instance.m_shift_num16);
		}

		/// <summary>暗号化(int)</summary>
		/// <param name="_value">暗号化したい相手の値</param>
		/// <returns>暗号化した値</returns>
		public static int EncryptInt_Low(int _value)
		{
			// The 32-bit methods use m_shift_num32 (0..31). KeyInt is the bit-for-bit cast of
			// m_key32, so a key whose first byte is 0x80 or more gives a negative KeyInt.
			return TypeCryptor.EncryptInt(_value, Instance.KeyInt, Instance.m_shift_num32);
		}

		/// <summary>復号化(int)</summary>
		/// <param name="_value">復号化したい相手の値</param>
		/// <returns>復号化した値</returns>
		public static int DecryptInt_Low(int _value)
		{
			return TypeCryptor.DecryptInt(_value, Instance.KeyInt, Instance.m_shift_num32);
		}

		/// <summary>暗号化(uint)</summary>
		/// <param name="_value">暗号化したい相手の値</param>
		/// <returns>暗号化した値</returns>
		public static uint EncryptUInt_Low(uint _value)
		{
			return TypeCryptor.EncryptUInt(_value, Instance.KeyUInt, Instance.m_shift_num32);
		}

		/// <summary>復号化(uint)</summary>
		/// <param name="_value">復号化したい相手の値</param>
		/// <returns>復号化した値</returns>
		public static uint DecryptUInt_Low(uint _value)
		{
			return TypeCryptor.DecryptUInt(_value, Instance.KeyUInt, Instance.m_shift_num32);
		}

		/// <summary>暗号化(long)</summary>
		/// <param name="_value">暗号化したい相手の値</param>
		/// <returns>暗号化した値</returns>
		public static long EncryptLong_Low(long _value)
		{
			// The 64-bit methods use m_shift_num64 (0..63) and the first eight key bytes. Any two
			// keys that agree in those bytes give the same results in every Low method.
			return TypeCryptor.EncryptLong(_value, Instance.KeyLong, Instance.m_shift_num64);
		}

		/// <summary>復号化(long)</summary>
		/// <param name="_value">復号化したい相手の値</param>
		/// <returns>復号化した値</returns>
		public static long DecryptLong_Low(long _value)
		{
			return TypeCryptor.DecryptLong(_value, Instance.KeyLong, Instance.m_shift_num64);
		}

		/// <summary>暗号化(ulong)</summary>
		/// <param name="_value">暗号化したい相手の値</param>
		/// <returns>暗号化した値</returns>
		public static ulong EncryptULong_Low(ulong _value)
		{
			return TypeCryptor.EncryptULong(_value, Instance.KeyULong, Instance.m_shift_num64);
		}

		/// <summary>復号化(ulong)</summary>
		/// <param name="_value">復号化したい相手の値</param>
		/// <returns>復号化した値</returns>
		public static ulong DecryptULong_Low(ulong _value)
		{
			return TypeCryptor.DecryptULong(_value, Instance.KeyULong, Instance.m_shift_num64);
		}

		/// <summary>暗号化(string)</summary>
		/// <param name="_value">暗号化したい相手の値</param>
		/// <returns>暗号化した値</returns>
		public static string EncryptString_Low(string _value)
		{
			// Strings are handled with the hex-text forms of key and IV built in _SetKeyAndIv, not
			// with the byte arrays.
			return TypeCryptor.EncryptString(_value, Instance.m_key_str, Instance.m_iv_str);
		}

		/// <summary>復号化(string)</summary>
		/// <param name="_value">復号化したい相手の値</param>
		/// <returns>復号化した相手の値</returns>
		public static string DecryptString_Low(string _value)
		{
			return TypeCryptor.DecryptString(_value, Instance.m_key_str, Instance.m_iv_str);
		}

		//----------------------- ユーティリティ -----------------------

		/// <summary>byte型 x 2 --> 現在のenddian依存なのでそこらへん注意な、ushort型変換</summary>
		/// <param name="_a">ushort型の上位8bit</param>
		/// <param name="_b">ushort型の下位8bit</param>
		/// <returns>ushort型</returns>
		private static ushort ByteToShort(byte _a, byte _b)
		{
			// Shifting places the first argument in the high byte whatever the machine byte order;
			// for example, 0xAB,0xCD gives 0xABCD.
			return (ushort)((_a << 8) | _b);
		}

		/// <summary>byte型 x 4 --> 現在のenddian依存なのでそこらへん注意な、uint型変換</summary>
		/// <param name="_a">uint型の最上位8bit</param>
		/// <param name="_b">uint型の2番目上位8bit</param>
		/// <param name="_c">uint型の3番目上位8bit</param>
		/// <param name="_d">uint型の最下位8bit</param>
		/// <returns>uint型</returns>
		private static uint ByteToInt(byte _a, byte _b, byte _c, byte _d)
		{
			// Each byte is promoted to int before shifting, so an _a of 0x80 or more sets the sign
			// bit of the intermediate int. The cast to uint keeps the bits: 0x80,0,0,0x01 gives
			// 0x80000001.
			return (uint)((_a << 24) | (_b << 16) | (_c << 8) | (_d));
		}

		/// <summary>byte型 x 8 --> 現在のenddian依存なのでそこらへん注意な、ulong型変換</summary>
		/// <param name="_a">ulong型の最上位8bit</param>
		/// <param name="_b">ulong型の2番目上位8bit</param>
		/// <param name="_c">ulong型の3番目上位8bit</param>
		/// <param name="_d">ulong型の4番目上位8bit</param>
		/// <param name="_e">ulong型の5番目上位8bit</param>
		/// <param name="_f">ulong型の6番目上位8bit</param>
		/// <param name="_g">ulong型の7番目上位8bit</param>
		/// <param name="_h">ulong型の最下位8bit</param>
		/// <returns>ulong型</returns>
		private static ulong ByteToLong(byte _a, byte _b, byte _c, byte _d, byte _e, byte _f, byte _g, byte _h)
		{
			// Each byte is widened to ulong before shifting. An int shift by 32 or more would use
			// only the low five bits of the count, so 56 would act as 24.
			return (ulong)((ulong)_a << 56
				| (ulong)_b << 48
				| (ulong)_c << 40
				| (ulong)_d << 32
				| (ulong)_e << 24
				| (ulong)_f << 16
				| (ulong)_g << 8
				| (ulong)_h);
		}

		/// <summary>遅い、ランダムなバイト配列を生成するメソッド</summary>
		/// <param name="_length">ランダムなバイト配列の長さ</param>
		/// <returns>_lengthで与えた長さの、ランダムなバイト配列</returns>
		private static byte[] GenerateRandomByteAray(int _length)
		{
			// Non-positive lengths give null rather than an empty array. The only call site passes
			// KEY_SIZE_BYTE, which is 32.
			if (_length <= 0)
				return null;

			//配列作成
			byte[] ary = new byte[_length];

			//ランダム値の代入
			for (int i = 0; i < _length; i++)
				ary[i] = RandomByte();

			return ary;
		}

		/// <summary>ランダムに0~127から1ブロック分のランダム値の代入値を返す</summary>
		private static byte RandomByte()
		{
			// Makes one RNG call per byte.
			byte[] buf = new byte[1];
			s_rng.GetBytes(buf);
			// The 0x7F mask clears the top bit, so each byte lies in 0..127; a drawn 0xC5 becomes
			// 0x45.
			return (byte)(buf[0] & 0x7F);
		}
	}
}
