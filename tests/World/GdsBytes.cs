using System.Collections.Generic;
using System.IO;
using System.Text;

// Writes game-data records (a tag name and int, float or string arguments) in the binary layout that
// ScriptInterpreter.Parse reads, so a test can build a table as the game's data files hold it. The
// table is plain (not encrypted), so the decryption a started game registers is taken off first.
static class GdsBytes
{
	public static byte[] Make(params object[][] _records)
	{
		ScriptInterpreter.ClearCallbackOnDecrypt();
		var text = new MemoryStream();
		var body = new MemoryStream();
		var w = new BinaryWriter(body);
		w.Write(_records.Length); w.Write(0); w.Write(0); w.Write(0);    // text size is filled in below
		foreach (object[] r in _records)
		{
			int n = r.Length - 1;
			w.Write(~CRC.CRC32((string)r[0]));
			w.Write((byte)n);
			var types = new byte[(n + 3) / 4];
			for (int i = 0; i < n; i++)
			{
				types[i / 4] |= (byte)((r[i + 1] is string ? 0 : r[i + 1] is float ? 2 : 1) << (i % 4 * 2));
			}
			w.Write(types);
			Pad(w, 4);
			for (int i = 1; i <= n; i++)
			{
				if (r[i] is string) { w.Write((int)text.Length); byte[] s = Encoding.UTF8.GetBytes((string)r[i] + "\0"); text.Write(s, 0, s.Length); }
				else if (r[i] is float) w.Write((float)r[i]);
				else w.Write((int)r[i]);
			}
			Pad(w, 4);
		}
		Pad(w, 16);
		w.Write(text.ToArray());
		Pad(w, 16);
		byte[] bytes = body.ToArray();
		System.BitConverter.GetBytes((int)text.Length).CopyTo(bytes, 8);
		return bytes;
	}

	static void Pad(BinaryWriter _w, int _align)
	{
		while (_w.BaseStream.Position % _align != 0) _w.Write((byte)0);
	}
}
