// Stand-in for the Unity engine (not Unity): Time, Debug, Application, PlayerPrefs, Screen, Resources, TextAsset and the script attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		private static float s_Time, s_Unscaled, s_Delta;
		internal static bool InFixedStep;
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		internal static void Advance(float dt)
		{
			s_Unscaled += dt;
			s_Delta = dt * timeScale;
			s_Time += s_Delta;
		}
		internal static void ResetClock() { s_Time = s_Unscaled = s_Delta = 0f; timeScale = 1f; }

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return InFixedStep ? fixedDeltaTime : s_Delta; } }
		public static float realtimeSinceStartup { get { return s_Unscaled; } }
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		private static void Write(LogType type, object message, Object context)
		{
			string text = message != null ? message.ToString() : "Null";
			string line = type == LogType.Log ? text : type + ": " + text;
			if (type == LogType.Log) Console.Out.WriteLine(line); else Console.Error.WriteLine(line);
			Application.RaiseLog(text, type == LogType.Exception ? Environment.StackTrace : "", type);
		}
		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception, null); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
		/// <summary>
		/// Draws nothing here; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public enum SystemLanguage { Japanese = 22, English = 10, Chinese = 6, Korean = 23, Unknown = 42 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		private static LogCallback s_LogHandler;
		public static event LogCallback logMessageReceived { add { s_LogHandler += value; } remove { s_LogHandler -= value; } }
		internal static void RaiseLog(string text, string trace, LogType type) { LogCallback h = s_LogHandler; if (h != null) h(text, trace, type); }

		/// <summary>
		/// Always false here; Unity reports the real license.
		/// </summary>
		public static bool HasProLicense() { return false; }
		/// <summary>
		/// Fixed to Japanese here; Unity reports the operating system's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.Japanese; } }

		/// <summary>
		/// Each path is a folder under EngineLoop.DataRoot, created on every read, unlike Unity's
		/// fixed platform locations.
		/// </summary>
		private static string Folder(string name) { string p = Path.Combine(EngineLoop.DataRoot, name); Directory.CreateDirectory(p); return p.Replace('\\', '/'); }
		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string dataPath { get { return Folder("data"); } }
		public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }

		private static int s_Level;
		private static string s_LevelName = "";
		public static string loadedLevelName { get { return s_LevelName; } }

		internal static AsyncOperation BeginLoad(int index, string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			EngineLoop.LevelLoad = () =>
			{
				if (!additive)
					foreach (GameObject go in EngineLoop.AllGameObjects())
						if (go && go.transform.parent == null && !go.m_KeepOnLoad) Object.DestroyImmediate(go);
				s_Level = index;
				s_LevelName = name ?? index.ToString(CultureInfo.InvariantCulture);
				op.m_Done = true;
				EngineLoop.BroadcastAll("OnLevelWasLoaded", index);
			};
			return op;
		}
		/// <summary>
		/// Any name records index 0, and the queued load only destroys non-kept root objects; Unity
		/// loads the named scene and its build index.
		/// </summary>
		public static void LoadLevel(string name) { BeginLoad(0, name, false); }
		/// <summary>
		/// The name is ignored and the current index and name are kept, so nothing is added; Unity
		/// loads the named scene additively.
		/// </summary>
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return BeginLoad(s_Level, s_LevelName, true); }

		/// <summary>
		/// Logs the URL instead of opening it as Unity does.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, string> s_Values;
		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		internal static void Unload() { s_Values = null; }

		private static Dictionary<string, string> Values
		{
			get
			{
				if (s_Values != null) return s_Values;
				s_Values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0) s_Values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				return s_Values;
			}
		}
		private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Every Set rewrites the whole file at once; Unity keeps changes in memory until Save or
		/// quit.
		/// </summary>
		private static void Put(string key, string value) { Values[key] = value; Save(); }

		public static void SetInt(string key, int value) { Put(key, "i" + value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Put(key, "f" + value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Put(key, "s" + value); }
		private static string Get(string key, char kind)
		{
			string v;
			return Values.TryGetValue(key, out v) && v.Length > 0 && v[0] == kind ? v.Substring(1) : null;
		}
		public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static string GetString(string key, string defaultValue) { string v = Get(key, 's'); return v ?? defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values) lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
			File.WriteAllLines(FilePath, lines.ToArray(), new UTF8Encoding(false));
		}
	}

	public static class Screen
	{
		public const int FixedWidth = 1280, FixedHeight = 720;
		/// <summary>
		/// Fixed at 1280 by 720 here; Unity reports the real screen or window size.
		/// </summary>
		public static int width { get { return FixedWidth; } }
		public static int height { get { return FixedHeight; } }
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public class TextAsset : Object
	{
		private readonly byte[] m_Bytes;
		public TextAsset() { m_Bytes = new byte[0]; }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		private static readonly string[] s_TextExt = { ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

		private static string FindFile(string path)
		{
			string dir = Path.Combine(EngineLoop.DataRoot, "Resources");
			string basePath = Path.Combine(dir, path.Replace('\\', '/'));
			string folder = Path.GetDirectoryName(basePath);
			if (!Directory.Exists(folder)) return null;
			string file = Path.GetFileName(basePath);
			foreach (string f in Directory.GetFiles(folder, file + ".*"))
				if (Path.GetFileNameWithoutExtension(f) == file) return f;
			return File.Exists(basePath) ? basePath : null;
		}

		private static Object LoadFile(string f, Type type)
		{
			string ext = Path.GetExtension(f).ToLowerInvariant();
			Object asset = null;
			if (type.IsAssignableFrom(typeof(TextAsset)) && (Array.IndexOf(s_TextExt, ext) >= 0 || type == typeof(TextAsset)))
				asset = new TextAsset(File.ReadAllBytes(f));
			else if (type.IsAssignableFrom(typeof(Texture2D)) && (ext == ".png" || ext == ".jpg"))
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(File.ReadAllBytes(f));
				asset = t;
			}
			if (asset != null) asset.name = Path.GetFileNameWithoutExtension(f);
			return asset;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string f = FindFile(path);
			Object o = f != null ? LoadFile(f, systemTypeInstance) : null;
			// Unity returns null without logging; this stub also warns.
			if (o == null) Debug.LogWarning("Resources.Load: nothing at Resources/" + path + " for " + systemTypeInstance.Name);
			return o;
		}
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		/// <summary>
		/// Done at once and frees nothing; Unity unloads unreferenced assets.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }
	}

	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	public abstract class PropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
}
