/*
 * Set and Get always go to the table of the type chosen by SetSaveType, while Flush, Clear and
 * DeleteAll pick tables by type regardless of that choice. Changes stay in memory and mark their
 * type dirty. Only Flush, subject to the type masks, or Clear with _save puts them on disk. Each
 * type's mask is edited through EditSaveMask and matched against the global mask set by
 * SetSaveMask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PreviewLabs
{
	/// <summary>
	/// File-backed key/value store behind SaveValuePlayerPrefsPreview. Each SaveData.SaveType has
	/// its own table and its own file under the persistent data folder; the table of the current
	/// save type takes the Set*/Get* calls. A table is read from its file on first use and written
	/// back by Flush when it has changed and its type is enabled for the current save mask.
	/// File: int count, then per entry the key, a type byte (0 int, 1 float, 2 string) and the value.
	/// </summary>
	public static class PlayerPrefs
	{
		const byte TYPE_INT = 0;
		const byte TYPE_FLOAT = 1;
		const byte TYPE_STRING = 2;

		/// <summary>
		/// Indexed by the SaveType value; an entry stays null until Table first loads it.
		/// </summary>
		static readonly Dictionary<string, object>[] s_tables = new Dictionary<string, object>[(int)SaveData.SaveType.Num];
		static readonly bool[] s_dirty = new bool[(int)SaveData.SaveType.Num];
		/// <summary>
		/// Every type starts with the Always mask.
		/// </summary>
		static readonly SaveData.SaveMask[] s_type_mask = NewTypeMasks();
		static SaveData.SaveType s_type = SaveData.SaveType.Common;
		static SaveData.SaveMask s_mask = SaveData.SaveMask.Normal;

		/// <summary>ベースタグを使うセーブが始まったか</summary>
		public static bool IsUsePPBaseTag { get; set; }
		/// <summary>ファイルが読めなかった (壊れていた) か</summary>
		public static bool IsBuildFail { get; set; }

		static SaveData.SaveMask[] NewTypeMasks()
		{
			var masks = new SaveData.SaveMask[(int)SaveData.SaveType.Num];
			for (int i = 0; i < masks.Length; i++) masks[i] = SaveData.SaveMask.Always;
			return masks;
		}

		static string FilePath(SaveData.SaveType _type)
		{
			return Path.Combine(Application.persistentDataPath, "save_" + _type + ".bin");
		}

		static Dictionary<string, object> Table(SaveData.SaveType _type)
		{
			Dictionary<string, object> table = s_tables[(int)_type];
			// The new table is stored before the file is read. A failed read therefore leaves it
			// registered and empty, and the file is not read again while the program runs.
			if (table == null) {
				table = new Dictionary<string, object>();
				s_tables[(int)_type] = table;
				string path = FilePath(_type);
				if (File.Exists(path)) {
					try {
						using (var r = new BinaryReader(File.OpenRead(path))) {
							int count = r.ReadInt32();
							for (int i = 0; i < count; i++) {
								string key = r.ReadString();
								byte type = r.ReadByte();
								// Any type byte other than 0 or 1 is read as a string.
								table[key] = type == TYPE_INT ? (object)r.ReadInt32() : type == TYPE_FLOAT ? (object)r.ReadSingle() : r.ReadString();
							}
						}
					} catch (Exception e) {
						Debug.LogError("[PlayerPrefs] broken save file " + path + " : " + e.Message);
						table.Clear();
						IsBuildFail = true;
					}
				}
			}
			return table;
		}

		static void Set(string _key, object _value)
		{
			Table(s_type)[_key] = _value;
			s_dirty[(int)s_type] = true;
		}

		static T Get<T>(string _key, T _default)
		{
			object value;
			// The stored value must already be of type T. A key saved as a float and read through
			// GetInt returns the default, not a converted value.
			return (Table(s_type).TryGetValue(_key, out value) && value is T) ? (T)value : _default;
		}

		public static void SetInt(string _key, int _value) { Set(_key, _value); }
		public static void SetFloat(string _key, float _value) { Set(_key, _value); }
		/// <summary>
		/// Null is stored as an empty string, so Write always has a string to write for this entry.
		/// </summary>
		public static void SetString(string _key, string _value) { Set(_key, _value ?? string.Empty); }
		public static int GetInt(string _key, int _default = 0) { return Get(_key, _default); }
		public static float GetFloat(string _key, float _default = 0.0f) { return Get(_key, _default); }
		public static string GetString(string _key, string _default = "") { return Get(_key, _default); }

		public static void SetSaveType(SaveData.SaveType _type) { s_type = _type; }
		public static SaveData.SaveType GetSaveType() { return s_type; }
		public static void SetSaveMask(SaveData.SaveMask _mask) { s_mask = _mask; }
		public static SaveData.SaveMask GetSaveMask() { return s_mask; }

		public static void EditSaveMask(SaveData.SaveType _type, SaveData.SaveMask _mask, bool _enable)
		{
			if (_enable) s_type_mask[(int)_type] |= _mask;
			else s_type_mask[(int)_type] &= ~_mask;
		}

		public static bool IsEnableSaveMask(SaveData.SaveType _type, SaveData.SaveMask _mask)
		{
			return (s_type_mask[(int)_type] & _mask) != 0;
		}

		/// <summary>変更のあったテーブルのうち、現在のマスクで有効な種類をファイルに書く</summary>
		public static void Flush()
		{
			for (int i = 0; i < s_tables.Length; i++) {
				// Skips tables never loaded, unchanged tables, and types whose mask shares no bit
				// with the current global mask. Skipped changes stay dirty for a later Flush.
				if (s_tables[i] == null || !s_dirty[i] || !IsEnableSaveMask((SaveData.SaveType)i, s_mask)) {
					continue;
				}
				Write((SaveData.SaveType)i);
			}
		}

		static void Write(SaveData.SaveType _type)
		{
			Dictionary<string, object> table = Table(_type);
			string path = FilePath(_type);
			// Writing to a temporary file and moving it over the old one keeps the previous file
			// in place until the new one is complete.
			using (var w = new BinaryWriter(File.Create(path + ".tmp"))) {
				w.Write(table.Count);
				foreach (KeyValuePair<string, object> kv in table) {
					w.Write(kv.Key);
					if (kv.Value is int) { w.Write(TYPE_INT); w.Write((int)kv.Value); }
					else if (kv.Value is float) { w.Write(TYPE_FLOAT); w.Write((float)kv.Value); }
					else { w.Write(TYPE_STRING); w.Write((string)kv.Value); }
				}
			}
			if (File.Exists(path)) File.Delete(path);
			File.Move(path + ".tmp", path);
			s_dirty[(int)_type] = false;
		}

		/// <summary>種類のテーブルを空にする。_save ならファイルにも反映</summary>
		public static void Clear(SaveData.SaveType _type, bool _save)
		{
			// Loads the table first if needed, then empties it. With _save, the empty table is
			// written at once, whatever the masks are.
			Table(_type).Clear();
			s_dirty[(int)_type] = true;
			if (_save) {
				Write(_type);
			}
		}

		public static void DeleteAll()
		{
			for (int i = 0; i < s_tables.Length; i++) {
				// Tables become empty rather than null, so later reads while the program runs do
				// not look for the deleted files.
				s_tables[i] = new Dictionary<string, object>();
				s_dirty[i] = false;
				if (File.Exists(FilePath((SaveData.SaveType)i))) File.Delete(FilePath((SaveData.SaveType)i));
			}
		}

		public static bool SaveDataFileExist(SaveData.SaveType _type)
		{
			return File.Exists(FilePath(_type));
		}
	}
}
