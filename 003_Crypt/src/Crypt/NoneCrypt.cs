/*
 * Pass-through ICrypt implementation: both methods return the input array itself, ignoring key and
 * IV.
 */
namespace Crypt {
	/// <summary>非暗号化(デバッグ用)</summary>
	public class NoneCrypt : ICrypt {
		// 暗号化
		public byte[] Encrypt( byte[] _src, byte[] _key, byte[] _iv ) {
			return _src;
		}

		// 復号化
		public byte[] Decrypt( byte[] _src, byte[] _key, byte[] _iv ) {
			return _src;
		}
	}
}
