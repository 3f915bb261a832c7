/*
 * Encrypts and decrypts byte arrays with RijndaelManaged, which the constructor fixes to 256-bit
 * keys and blocks, CBC mode and PKCS7 padding. Each call builds a new transform from the given key
 * and IV, so both must be 32 bytes long.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Crypt {
	/// <summary>Rijndael暗号化</summary>
	public class RijndaelCrypt : ICrypt {
		// 設定
		private RijndaelManaged m_rijndael;

		/// <summary>デフォルト値でRijndaelManagedを初期化</summary>
		public RijndaelCrypt() {
			m_rijndael = new RijndaelManaged();
			m_rijndael.Padding = PaddingMode.PKCS7;
			m_rijndael.Mode = CipherMode.CBC;
			m_rijndael.KeySize = 256;
			m_rijndael.BlockSize = 256;
		}
		
		// 暗号化
		public byte[] Encrypt( byte[] _src, byte[] _key, byte[] _iv ) {
			ICryptoTransform encryptor = m_rijndael.CreateEncryptor( _key, _iv );

			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream ( ms, encryptor, CryptoStreamMode.Write );
			cs.Write( _src, 0, _src.Length );

			// Writes the padded final block; without it the last block would never reach ms.
			cs.FlushFinalBlock();
			return ms.ToArray();
		}

		// 復号化
		public byte[] Decrypt( byte[] _src, byte[] _key, byte[] _iv ) {
			ICryptoTransform decryptor = m_rijndael.CreateDecryptor( _key, _iv );

			// PKCS7 plaintext is always shorter than its ciphertext, so a buffer of _src.Length is
			// large enough.
			byte[] src_tmp = new byte[_src.Length];
			MemoryStream iMs = new MemoryStream( _src );
			CryptoStream iCs = new CryptoStream ( iMs, decryptor, CryptoStreamMode.Read );
			// Read until the stream is exhausted, and the result is trimmed to the total byte count.
			int out_size = 0, n;
			while( ( n = iCs.Read( src_tmp, out_size, src_tmp.Length - out_size ) ) > 0 ) out_size += n;
			byte[] out_buffer = new byte[out_size];
			Array.Copy( src_tmp, out_buffer, out_size);
			return out_buffer;
		}
	}
}
