/*
 * ICrypt implementation over RijndaelManaged, set up once in the constructor with CBC mode, PKCS7
 * padding and 256-bit key and block sizes. Each call creates a fresh encryptor or decryptor from
 * the key and IV it is given, so both must be 32 bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Crypt
{
	public class RijndaelCrypt : ICrypt
	{
		RijndaelManaged m_rijndael = null;

		// Constructor
		public RijndaelCrypt()
		{
			m_rijndael = new RijndaelManaged();
			m_rijndael.Padding = PaddingMode.PKCS7;
			m_rijndael.Mode = CipherMode.CBC;
			m_rijndael.KeySize = 256;
			m_rijndael.BlockSize = 256;
		}

		// コードの暗号化
		public byte[] Encrypt(byte[] _src, byte[] _key, byte[] _iv)
		{
			ICryptoTransform enc = m_rijndael.CreateEncryptor(_key, _iv);
			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream(ms, enc, CryptoStreamMode.Write);
			
			cs.Write(_src, 0, _src.Length);
			// FlushFinalBlock writes the padded last block, without which ms lacks the final
			// bytes; output rounds up to a multiple of 32 with at least one byte added, so 10
			// bytes give 32 and 32 give 64.
			cs.FlushFinalBlock();
			
			return ms.ToArray();
		}

		// コードの復号
		public byte[] Decrypt(byte[] _src, byte[] _key, byte[] _iv)
		{
			ICryptoTransform dec = m_rijndael.CreateDecryptor(_key, _iv);
			// Plaintext is never longer than the ciphertext, so an input-sized buffer suffices;
			// the copy below trims it to the bytes left after padding is removed.
			byte[] workBuffer = new byte[_src.Length];
			MemoryStream ms = new MemoryStream(_src);
			CryptoStream cs = new CryptoStream(ms, dec, CryptoStreamMode.Read);

			// Read is repeated until the stream reports no more bytes, since a single call may
			// return only part of the decrypted bytes.
			int decryptedCount = 0;
			int readCount;
			while ((readCount = cs.Read(workBuffer, decryptedCount, workBuffer.Length - decryptedCount)) > 0)
				decryptedCount += readCount;
			byte[] ret = new byte[decryptedCount];
			Array.Copy(workBuffer, ret, decryptedCount);
			return ret;
		}
	}
}
