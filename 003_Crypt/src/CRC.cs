using System.Text;

//--------------------------------------------------------
// CRC32 (IEEE 802.3, reflected polynomial 0xEDB88320)
// Strings are hashed as UTF-8. Tag ids, flag ids and name lookups all go through here.
//--------------------------------------------------------
public static class CRC
{
	static readonly uint[] s_table = MakeTable();

	static uint[] MakeTable()
	{
		uint[] table = new uint[256];
		for (uint i = 0; i < 256; i++) {
			uint c = i;
			for (int k = 0; k < 8; k++) {
				c = ((c & 1) != 0) ? (0xEDB88320u ^ (c >> 1)) : (c >> 1);
			}
			table[i] = c;
		}
		return table;
	}

	public static uint CRC32(byte[] _bytes)
	{
		uint crc = 0xFFFFFFFFu;
		if (_bytes != null) {
			foreach (byte b in _bytes) {
				crc = s_table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
		}
		return ~crc;
	}

	public static uint CRC32(string _str)
	{
		return CRC32(Encoding.UTF8.GetBytes(_str ?? string.Empty));
	}
}
