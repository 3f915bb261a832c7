// Stand-in for the Unity engine (not Unity): Behaviour, MonoBehaviour, coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		internal bool m_Awoken, m_Started, m_OnEnabled;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (value) EngineLoop.EnableComponent(this); else EngineLoop.DisableComponent(this);
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (gameObject == null || !gameObject.activeInHierarchy || m_Destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, null);
			m_Coroutines.Add(c);
			EngineLoop.AddCoroutine(c);
			c.Resume();
			return c;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator e = EngineLoop.CallForEnumerator(this, methodName, value);
			if (e == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			Coroutine c = StartCoroutine(e);
			if (c != null) c.m_MethodName = methodName;
			return c;
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop(); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;
		internal float m_Progress;
		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Done ? 1f : m_Progress; } }
		/// <summary>
		/// This stub only stores allowSceneActivation and nothing reads it; in Unity, setting it to
		/// false holds a scene load at 0.9 progress until it is set back to true.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal string m_MethodName;
		private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		private object m_Wait;
		private float m_ResumeAt;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner;
			m_MethodName = methodName;
			m_Stack.Push(routine);
		}

		internal void Stop()
		{
			m_Done = true;
			m_Owner.m_Coroutines.Remove(this);
		}

		internal enum Phase { Fixed, Update, EndOfFrame }

		internal bool Ready(Phase phase)
		{
			object w = m_Wait;
			if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
			if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
			if (phase != Phase.Update) return false;
			if (w == null) return true;
			if (w is WaitForSeconds) return Time.time >= m_ResumeAt;
			if (w is Coroutine) return ((Coroutine)w).m_Done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			return true;
		}

		internal void Resume()
		{
			try
			{
				while (!m_Done)
				{
					IEnumerator top = m_Stack.Peek();
					if (!top.MoveNext())
					{
						m_Stack.Pop();
						if (m_Stack.Count == 0) { Stop(); return; }
						continue;
					}
					object cur = top.Current;
					if (cur is IEnumerator && !(cur is CustomYieldInstruction))
					{
						m_Stack.Push((IEnumerator)cur);
						continue;
					}
					m_Wait = cur;
					if (cur is WaitForSeconds) m_ResumeAt = Time.time + ((WaitForSeconds)cur).m_Seconds;
					return;
				}
			}
			catch (Exception e)
			{
				Stop();
				Debug.LogException(e);
			}
		}
	}
}
