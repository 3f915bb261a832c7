using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

// Writes the binary tag script that ScriptInterpreter.Parse(byte[], ...) reads: a 16-byte header
// (record count, text offset, text size, node count), the records (inverted CRC32 tag id, param
// count, 2-bit type codes, 4-byte values, each part 4-aligned) and a zero-terminated text block.
// The table is plain (not encrypted), so the decryption a started game registers is taken off first.
static class ParamBin
{
	public static byte[] Make(params object[][] records)
	{
		ScriptInterpreter.ClearCallbackOnDecrypt();
		var text = new MemoryStream();
		var body = new MemoryStream();
		foreach (object[] rec in records)
		{
			var w = new BinaryWriter(body);
			w.Write(~CRC.CRC32((string)rec[0]));
			int n = rec.Length - 1;
			w.Write((byte)n);
			var types = new byte[(n + 3) / 4];
			var values = new List<byte[]>();
			for (int i = 0; i < n; i++)
			{
				object v = rec[i + 1];
				int type = v is string ? 0 : v is float ? 2 : 1;
				types[i / 4] |= (byte)(type << (i % 4 * 2));
				if (v is string s)
				{
					values.Add(BitConverter.GetBytes((int)text.Length));
					byte[] b = Encoding.UTF8.GetBytes(s + "\0");
					text.Write(b, 0, b.Length);
				}
				else values.Add(v is float f ? BitConverter.GetBytes(f) : BitConverter.GetBytes((int)v));
			}
			w.Write(types);
			Pad(body, 4);
			foreach (byte[] b in values) w.Write(b);
			Pad(body, 4);
		}
		Pad(body, 16);
		var all = new MemoryStream();
		var h = new BinaryWriter(all);
		h.Write(records.Length); h.Write(16 + (int)body.Length); h.Write((int)text.Length); h.Write(0);
		h.Write(body.ToArray());
		h.Write(text.ToArray());
		Pad(all, 16);
		return all.ToArray();
	}

	static void Pad(MemoryStream s, int align)
	{
		while (s.Length % align != 0) s.WriteByte(0);
	}
}
