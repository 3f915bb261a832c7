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
		private static float s_Time, s_Unscaled, s_Delta, s_UnscaledDelta, s_LevelLoadTime;
		private static int s_Frame;
		internal static bool InFixedStep;
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float maximumDeltaTime = 0.3333333f;
		public static int captureFramerate;

		internal static void Advance(float dt)
		{
			s_Frame++;
			s_UnscaledDelta = dt;
			s_Unscaled += dt;
			s_Delta = dt * timeScale;
			s_Time += s_Delta;
		}
		internal static void ResetClock() { s_Time = s_Unscaled = s_Delta = s_UnscaledDelta = s_LevelLoadTime = 0f; s_Frame = 0; timeScale = 1f; }
		internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return InFixedStep ? fixedDeltaTime : s_Delta; } }
		public static float smoothDeltaTime { get { return s_Delta; } }
		public static float unscaledTime { get { return s_Unscaled; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
		public static float realtimeSinceStartup { get { return s_Unscaled; } }
		public static float fixedTime { get { return s_Time; } }
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
		public static int frameCount { get { return s_Frame; } }
		public static int renderedFrameCount { get { return s_Frame; } }
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }
		public static bool developerConsoleVisible { get; set; }

		private static void Write(LogType type, object message, Object context)
		{
			string text = message != null ? message.ToString() : "Null";
			string line = type == LogType.Log ? text : type + ": " + text;
			if (type == LogType.Log) Console.Out.WriteLine(line); else Console.Error.WriteLine(line);
			Application.RaiseLog(text, type == LogType.Exception ? Environment.StackTrace : "", type);
		}
		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void Log(object message, Object context) { Write(LogType.Log, message, context); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, context); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, context); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception, null); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception, context); }
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void Break() { }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7,
		IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
	}

	public enum SystemLanguage { Japanese = 22, English = 10, Chinese = 6, Korean = 23, Unknown = 42 }

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		private static LogCallback s_LogHandler;
		public static event LogCallback logMessageReceived { add { s_LogHandler += value; } remove { s_LogHandler -= value; } }
		public static void RegisterLogCallback(LogCallback handler) { s_LogHandler = handler; }
		internal static void RaiseLog(string text, string trace, LogType type) { LogCallback h = s_LogHandler; if (h != null) h(text, trace, type); }

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool HasProLicense() { return false; }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isLoadingLevel { get { return EngineLoop.LevelLoad != null; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get { return "1.0"; } }
		public static string unityVersion { get { return "stand-in"; } }
		public static string bundleIdentifier { get { return "game"; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.Japanese; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		private static string Folder(string name) { string p = Path.Combine(EngineLoop.DataRoot, name); Directory.CreateDirectory(p); return p.Replace('\\', '/'); }
		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		public static string dataPath { get { return Folder("data"); } }
		public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }

		private static int s_Level;
		private static string s_LevelName = "";
		public static int loadedLevel { get { return s_Level; } }
		public static string loadedLevelName { get { return s_LevelName; } }
		public static int levelCount { get { return int.MaxValue; } }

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
				Time.LevelLoaded();
				op.m_Done = true;
				EngineLoop.BroadcastAll("OnLevelWasLoaded", index);
			};
			return op;
		}
		public static void LoadLevel(int index) { BeginLoad(index, null, false); }
		public static void LoadLevel(string name) { BeginLoad(0, name, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return BeginLoad(index, null, false); }
		public static AsyncOperation LoadLevelAsync(string name) { return BeginLoad(0, name, false); }
		public static void LoadLevelAdditive(string name) { BeginLoad(s_Level, s_LevelName, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return BeginLoad(s_Level, s_LevelName, true); }

		public static void Quit() { EngineLoop.QuitRequested = true; }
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
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values) lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
			File.WriteAllLines(FilePath, lines.ToArray(), new UTF8Encoding(false));
		}
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		public const int FixedWidth = 1280, FixedHeight = 720;
		public static int width { get { return FixedWidth; } }
		public static int height { get { return FixedHeight; } }
		public static float dpi { get { return 160f; } }
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
		public static bool showCursor { get; set; }
		public static Resolution currentResolution { get { return new Resolution { width = FixedWidth, height = FixedHeight, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
		public static void SetResolution(int width, int height, bool fullscreen) { fullScreen = fullscreen; }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public class TextAsset : Object
	{
		private readonly byte[] m_Bytes;
		public TextAsset() { m_Bytes = new byte[0]; }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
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

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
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
			if (o == null) Debug.LogWarning("Resources.Load: nothing at Resources/" + path + " for " + systemTypeInstance.Name);
			return o;
		}
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static ResourceRequest LoadAsync(string path, Type type) { ResourceRequest r = new ResourceRequest(); r.m_Asset = Load(path, type); r.m_Done = true; return r; }
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(Path.Combine(EngineLoop.DataRoot, "Resources"), path);
			List<Object> res = new List<Object>();
			if (Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir))
				{
					Object o = LoadFile(f, type);
					if (o != null) res.Add(o);
				}
			return res.ToArray();
		}
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { Object[] a = LoadAll(path, typeof(T)); T[] r = new T[a.Length]; for (int i = 0; i < a.Length; i++) r[i] = (T)a[i]; return r; }
		public static void UnloadAsset(Object asset) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }
		public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type); }
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType<T>(); }
	}

	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
		public AddComponentMenu(string menuName, int order) { }
	}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
	public abstract class PropertyAttribute : Attribute { public int order { get; set; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}
