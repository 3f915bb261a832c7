/*
 * Reversibly scrambles fixed-size integers and strings. Each typed method widens its value to
 * ulong and calls Crypt with the type's byte size. Encryption rotates right within that width and
 * then XORs the key. Decryption XORs first and then rotates left, so the same key and shift
 * restore the value.
 */
using UnityEngine;


namespace Crypt {
	/// <summary>サイズ固定型の暗号化・複合化クラス</summary>
	public class TypeCryptor {
		// 符号付8bit
		public static sbyte EncryptSByte( sbyte _src, sbyte _key, int _shift ) {
			return (sbyte)Crypt( (ulong)_src, (ulong)_key, 1, _shift, true );
		}
		public static sbyte DecryptSByte( sbyte _src, sbyte _key, int _shift ) {
			return (sbyte)Crypt( (ulong)_src, (ulong)_key, 1, _shift, false );
		}
		// 符号無8bit
		public static byte EncryptByte( byte _src, byte _key, int _shift ) {
			return (byte)Crypt( (ulong)_src, (ulong)_key, 1, _shift, true );
		}
		public static byte DecryptByte( byte _src, byte _key, int _shift ) {
			return (byte)Crypt( (ulong)_src, (ulong)_key, 1, _shift, false );
		}

		// 符号付16bit
		public static short EncryptShort( short _src, short _key, int _shift ) {
			return (short)Crypt( (ulong)_src, (ulong)_key, 2, _shift, true );
		}
		public static short DecryptShort( short _src, short _key, int _shift ) {
			return (short)Crypt( (ulong)_src, (ulong)_key, 2, _shift, false );
		}
		// 符号無16bit
		public static ushort EncryptUShort( ushort _src, ushort _key, int _shift ) {
			return (ushort)Crypt( (ulong)_src, (ulong)_key, 2, _shift, true );
		}
		public static ushort DecryptUShort( ushort _src, ushort _key, int _shift ) {
			return (ushort)Crypt( (ulong)_src, (ulong)_key, 2, _shift, false );
		}

		// 符号付32bit
		public static int EncryptInt( int _src, int _key, int _shift ) {
			return (int)Crypt( (ulong)_src, (ulong)_key, 4, _shift, true );
		}
		public static int DecryptInt( int _src, int _key, int _shift ) {
			return (int)Crypt( (ulong)_src, (ulong)_key, 4, _shift, false );
		}
		// 符号無32bit
		public static uint EncryptUInt( uint _src, uint _key, int _shift ) {
			return (uint)Crypt( (ulong)_src, (ulong)_key, 4, _shift, true );
		}
		public static uint DecryptUInt( uint _src, uint _key, int _shift ) {
			return (uint)Crypt( (ulong)_src, (ulong)_key, 4, _shift, false );
		}

		// 符号付64bit
		public static long EncryptLong( long _src, long _key, int _shift ) {
			return (long)Crypt( unchecked((ulong)_src), unchecked((ulong)_key), 8, _shift, true );
		}
		public static long DecryptLong( long _src, long _key, int _shift ) {
			return (long)Crypt( unchecked((ulong)_src), unchecked((ulong)_key), 8, _shift, false );
		}
		// 符号無64bit
		public static ulong EncryptULong( ulong _src, ulong _key, int _shift ) {
			return (ulong)Crypt( (ulong)_src, (ulong)_key, 8, _shift, true );
		}
		public static ulong DecryptULong( ulong _src, ulong _key, int _shift ) {
			return (ulong)Crypt( (ulong)_src, (ulong)_key, 8, _shift, false );
		}


		// 文字列
		public static string EncryptString( string _src, string _key, string _iv ) {
			return CryptString( _src, _key, _iv, true );
		}
		public static string DecryptString( string _src, string _key, string _iv ) {
			return CryptString( _src, _key, _iv, false );
		}

		// 型サイズに応じた暗号化処理
		public static ulong Crypt( ulong _src, ulong _key, int _type_size, int _shift_num, bool _encrypt ) {
			// キャストしたサイズにマスクするため、64bitから型ビット数(bytex8)を引いたビット数だけ右シフトさせ、出来た領域に"FF"埋めで型のマスクを生成
			ulong mask = ulong.MaxValue >> (64 - _type_size * 8);

			// 作業用にsrc値をマスク
			ulong work = _src & mask;

			// 復号化は先にキーでXORする
			if( !_encrypt ) {
				// Undoes the key XOR that encryption applies last, masked so only the type's bits
				// change.
				work = work ^ (_key & mask);
			}

			// 暗号化は右ローテート、復号化は左ローテート
			if( _encrypt ) {
				// Example with 1 byte and shift 1: 0x81 gives 0x40 | 0x4080, and the mask below
				// trims that to 0xC0; decryption rotates 0xC0 back to 0x81. A shift of 0 or of the
				// full width leaves the value unchanged.
				work = (work >> _shift_num) | (work << (_type_size*8 - _shift_num));
			}
			else {
				work = (work << _shift_num) | (work >> (_type_size*8 - _shift_num));
			}

			// 型マスク～
			work &= mask;

			// 暗号化は最後にキーでXORする
			if( _encrypt ) {
				// The key is not masked here, so bits above the type width may be set; the
				// narrowing casts in the typed methods drop them.
				work = work ^ _key;
			}

			return work;
		}

		// 文字列暗号化処理
		public static string CryptString( string _src, string _key, string _iv, bool _encrypt ) {
			// Any null argument yields an empty string, not an exception.
			if( _src == null || _key == null || _iv == null ) {
				return string.Empty;
			}

			// 暗号処理 (値を[*_iv]分だけローテートさせ[*_key]の値でXORする)
			char[] work = new char[_src.Length];
			int keyIndex = 0;
			// _iv is read at the same cycling key index, so it must be at least as long as the
			// shorter of _key and _src; an empty _key throws as soon as _src has a character.
			for( int i=0; i<work.Length; i++ ) {
				// 文字値を[iv]文字分ローテートさせ、採用キー[key]文字でXORする
				if( _encrypt ) {
					// Rotates right by _iv%16 within 16 bits; the char cast drops the bits pushed
					// above bit 15.
					work[i] = (char)((_src[i] >> (_iv[keyIndex]%16)) | (_src[i] << (16-(_iv[keyIndex]%16))));
					work[i] = (char)(work[i] ^ _key[keyIndex]);
				}
				else {
					work[i] = (char)(_src[i] ^ _key[keyIndex]);
					work[i] = (char)((work[i] << (_iv[keyIndex]%16)) | (work[i] >> (16-(_iv[keyIndex]%16))));
				}

				// keyIndex更新
				keyIndex++;
				if( keyIndex >= _key.Length ) {
					keyIndex = 0;
				}
			}

			return new string(work);
		}
	}
}
