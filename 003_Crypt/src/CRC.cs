using System.Text;
using ICSharpCode.SharpZipLib.Checksum;

//--------------------------------------------------------
// CRC32 (IEEE 802.3), SharpZipLib's. Strings are hashed as UTF-8.
// Tag ids, flag ids and name lookups all go through here.
//--------------------------------------------------------
public static class CRC
{
	public static uint CRC32(byte[] _bytes)
	{
		Crc32 crc = new Crc32();
		if (_bytes != null) {
			crc.Update(_bytes);
		}
		return (uint)crc.Value;
	}

	public static uint CRC32(string _str)
	{
		return CRC32(Encoding.UTF8.GetBytes(_str ?? string.Empty));
	}
}
