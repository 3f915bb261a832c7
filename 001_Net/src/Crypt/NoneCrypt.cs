/*
 * Pass-through ICrypt: both methods ignore the key and IV and return the same input array.
 */
namespace Crypt
{
	public class NoneCrypt : ICrypt
	{
		// コードの暗号化
		public byte[] Encrypt(byte[] _src, byte[] _key, byte[] _iv)
		{
			return _src;
		}

		// コードの復号
		public byte[] Decrypt(byte[] _src, byte[] _key, byte[] _iv)
		{
			return _src;
		}
	}
}
