// Stand-in for the Unity engine (not Unity): the frame loop that runs the behaviours' messages, coroutines and pending destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private static readonly List<GameObject> s_Objects = new List<GameObject>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
		private static string s_DataRoot;

		/// <summary>Seconds per frame (default 1/30).</summary>
		public static float FrameTime = 1f / 30f;

		/// <summary>The folder that holds the data paths (env GAME_DATA_ROOT, else a folder in the temp dir).</summary>
		public static string DataRoot
		{
			get
			{
				if (s_DataRoot == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_DATA_ROOT");
					s_DataRoot = !string.IsNullOrEmpty(env) ? env : Path.Combine(Path.GetTempPath(), "game-data");
				}
				Directory.CreateDirectory(s_DataRoot);
				return s_DataRoot;
			}
			set { s_DataRoot = value; PlayerPrefs.Unload(); }
		}

		internal static Action LevelLoad;


		public static void Step()
		{
			// The clock advances by the fixed FrameTime on each Step, not by measured wall-clock
			// time as in Unity.
			Time.Advance(FrameTime);
			WWW.WaitPending();
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.m_Destroyed || !b.m_OnEnabled || b.m_Started) continue;
				b.m_Started = true;
				object r = Call(b, "Start");
				if (r is IEnumerator) b.StartCoroutine((IEnumerator)r);
			}
			Time.InFixedStep = true;
			// FixedUpdate runs once per Step whatever FrameTime and fixedDeltaTime are; Unity runs
			// it zero or more times per frame to keep the fixed rate.
			CallAll("FixedUpdate");
			Time.InFixedStep = false;
			// Physics is stepped by the scaled frame delta, since InFixedStep is already false,
			// not by fixedDeltaTime as in Unity.
			Physics.Step(Time.deltaTime);
			ResumeCoroutines(Coroutine.Phase.Fixed);
			CallAll("Update");
			ResumeCoroutines(Coroutine.Phase.Update);
			CallAll("LateUpdate");
			ResumeCoroutines(Coroutine.Phase.EndOfFrame);
			for (int i = 0; i < s_PendingDestroy.Count; i++)
			{
				if (s_PendingDestroy[i].Value > Time.time) continue;
				Object o = s_PendingDestroy[i].Key;
				s_PendingDestroy.RemoveAt(i--);
				Object.DestroyImmediate(o);
			}
			if (LevelLoad != null) { Action a = LevelLoad; LevelLoad = null; a(); }
		}

		public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				Step();
			}
			return done();
		}

		public static void Reset()
		{
			// Again for objects made while others were destroyed (a manager reached from an OnDestroy).
			for (int pass = 0; pass < 8 && s_Objects.Count > 0; pass++)
				foreach (GameObject go in s_Objects.ToArray())
					if (go.transform.parent == null) Object.DestroyImmediate(go);
			s_Objects.Clear();
			s_Coroutines.Clear();
			s_PendingDestroy.Clear();
			LevelLoad = null;
			Time.ResetClock();
		}

		// ---- registry ----
		internal static void Register(GameObject go) { s_Objects.Add(go); }
		internal static void Unregister(GameObject go) { s_Objects.Remove(go); }
		internal static GameObject[] AllGameObjects() { return s_Objects.ToArray(); }

		private static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> res = new List<MonoBehaviour>();
			foreach (GameObject go in s_Objects.ToArray())
				foreach (Component c in go.ComponentList)
					if (c is MonoBehaviour) res.Add((MonoBehaviour)c);
			return res;
		}

		private static void CallAll(string message)
		{
			foreach (MonoBehaviour b in Behaviours())
				if (!b.m_Destroyed && b.m_OnEnabled && b.m_Started) Call(b, message);
		}

		internal static void QueueDestroy(Object o, float delay) { s_PendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + delay)); }

		// ---- lifecycle ----
		internal static void ComponentAdded(Component c)
		{
			if (c.gameObject.activeInHierarchy) Awaken(c);
		}

		private static void Awaken(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || c.m_Destroyed) return;
			if (!b.m_Awoken)
			{
				b.m_Awoken = true;
				if (b is MonoBehaviour) Call(b, "Awake");
			}
			EnableComponent(b);
		}

		internal static void ActivateTree(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.ComponentList.ToArray()) Awaken(c);
			foreach (Transform child in go.transform.ChildArray())
				if (child.gameObject.activeSelf) ActivateTree(child.gameObject);
		}

		internal static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.ComponentList.ToArray())
			{
				DisableComponent(c);
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) mb.StopAllCoroutines();
			}
			foreach (Transform child in go.transform.ChildArray())
				if (child.gameObject.activeSelf) DeactivateTree(child.gameObject);
		}

		internal static void EnableComponent(Behaviour b)
		{
			if (b.m_OnEnabled || !b.m_Awoken || !b.enabled || b.m_Destroyed || !b.gameObject.activeInHierarchy) return;
			b.m_OnEnabled = true;
			if (b is MonoBehaviour) Call(b, "OnEnable");
		}

		internal static void DisableComponent(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || !b.m_OnEnabled) return;
			b.m_OnEnabled = false;
			if (b is MonoBehaviour) Call(b, "OnDisable");
		}

		internal static void DestroyComponent(Component c)
		{
			if (c.m_Destroyed) return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				mb.StopAllCoroutines();
				if (mb.m_Awoken) Call(mb, "OnDestroy");
			}
			c.m_Destroyed = true;
			c.gameObject.ComponentList.Remove(c);
		}

		// ---- coroutines ----
		internal static void AddCoroutine(Coroutine c) { s_Coroutines.Add(c); }

		private static void ResumeCoroutines(Coroutine.Phase phase)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done || c.m_Owner.m_Destroyed) continue;
				if (c.Ready(phase)) c.Resume();
			}
			s_Coroutines.RemoveAll(c => c.m_Done || c.m_Owner.m_Destroyed);
		}

		// ---- messages by name ----
		private static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			string key = type.AssemblyQualifiedName + ":" + name + (withArg ? "/1" : "/0");
			MethodInfo found;
			lock (s_Methods)
			{
				if (s_Methods.TryGetValue(key, out found)) return found;
				for (Type t = type; t != null && found == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsGenericMethodDefinition) continue;
						int n = m.GetParameters().Length;
						if (n == 0 || (withArg && n == 1)) { if (found == null || n == 1) found = m; }
					}
				s_Methods[key] = found;
			}
			return found;
		}

		private static object Call(Component target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, false);
			if (m == null) return null;
			try { return m.Invoke(target, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		/// <summary>Calls a method by name on a behaviour (SendMessage). Returns whether the method exists.</summary>
		internal static bool Invoke(Component target, string name, object arg, bool withArg)
		{
			MethodInfo m = FindMethod(target.GetType(), name, withArg);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 1 ? new object[] { arg } : null;
			try
			{
				object r = m.Invoke(target, args);
				if (r is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)r);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			return true;
		}

		internal static IEnumerator CallForEnumerator(MonoBehaviour target, string name, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), name, true);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return null;
			object[] args = m.GetParameters().Length == 1 ? new object[] { arg } : null;
			return (IEnumerator)m.Invoke(target, args);
		}

		internal static void BroadcastAll(string name, object arg)
		{
			foreach (MonoBehaviour b in Behaviours())
				if (!b.m_Destroyed && b.gameObject.activeInHierarchy) Invoke(b, name, arg, true);
		}
	}
}
