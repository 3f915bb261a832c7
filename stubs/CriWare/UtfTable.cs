// Part of the CRI ADX2 stand-in: reads the @UTF tables of an ACB file for its cue names, ids and
// lengths (no audio is decoded).
using System;
using System.Collections.Generic;
using System.Text;

internal class UtfTable
{
	readonly List<Dictionary<string, object>> m_rows = new List<Dictionary<string, object>>();

	public int RowCount { get { return m_rows.Count; } }

	public object Get(int row, string column)
	{
		object v;
		return row < m_rows.Count && m_rows[row].TryGetValue(column, out v) ? v : null;
	}

	static uint U32(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }
	static ushort U16(byte[] b, int o) { return (ushort)(b[o] << 8 | b[o + 1]); }

	static string Str(byte[] b, int o)
	{
		int end = o;
		while (b[end] != 0) end++;
		return Encoding.UTF8.GetString(b, o, end - o);
	}

	/// <summary>Reads the table at _at; numbers are big-endian and offsets count from the 8th byte.</summary>
	public static UtfTable Read(byte[] b, int _at)
	{
		if (_at + 32 > b.Length || Encoding.ASCII.GetString(b, _at, 4) != "@UTF") throw new FormatException("not a @UTF table");
		int bas = _at + 8;
		int rows_at = bas + U16(b, bas + 2);
		int strings_at = bas + (int)U32(b, bas + 4);
		int data_at = bas + (int)U32(b, bas + 8);
		int columns = U16(b, bas + 16);
		int row_width = U16(b, bas + 18);
		int rows = (int)U32(b, bas + 20);

		int p = _at + 32;
		var schema = new List<KeyValuePair<string, int>>();
		var constants = new Dictionary<string, object>();
		for (int c = 0; c < columns; c++)
		{
			int flags = b[p];
			string name = Str(b, strings_at + (int)U32(b, p + 1));
			p += 5;
			int storage = flags & 0xF0;
			if (storage == 0x30 || storage == 0x70) constants[name] = Value(b, ref p, flags & 0x0F, strings_at, data_at);
			else if (storage == 0x50) schema.Add(new KeyValuePair<string, int>(name, flags & 0x0F));
			else constants[name] = null;
		}

		UtfTable table = new UtfTable();
		for (int r = 0; r < rows; r++)
		{
			var row = new Dictionary<string, object>(constants);
			int q = rows_at + r * row_width;
			foreach (var col in schema) row[col.Key] = Value(b, ref q, col.Value, strings_at, data_at);
			table.m_rows.Add(row);
		}
		return table;
	}

	/// <summary>Numbers come back as long or double, strings as string, data as a nested table or null.</summary>
	static object Value(byte[] b, ref int p, int type, int strings_at, int data_at)
	{
		object v;
		switch (type)
		{
		case 0: v = (long)b[p]; p += 1; break;
		case 1: v = (long)(sbyte)b[p]; p += 1; break;
		case 2: v = (long)U16(b, p); p += 2; break;
		case 3: v = (long)(short)U16(b, p); p += 2; break;
		case 4: v = (long)U32(b, p); p += 4; break;
		case 5: v = (long)(int)U32(b, p); p += 4; break;
		case 6: case 7: v = (long)((ulong)U32(b, p) << 32 | U32(b, p + 4)); p += 8; break;
		case 8: v = (double)BitConverter.ToSingle(BitConverter.GetBytes(U32(b, p)), 0); p += 4; break;
		case 0xA: v = Str(b, strings_at + (int)U32(b, p)); p += 4; break;
		case 0xB:
			int at = data_at + (int)U32(b, p), size = (int)U32(b, p + 4);
			v = size >= 32 && Encoding.ASCII.GetString(b, at, 4) == "@UTF" ? (object)Read(b, at) : null;
			p += 8;
			break;
		default: throw new FormatException("unknown @UTF column type " + type);
		}
		return v;
	}
}
