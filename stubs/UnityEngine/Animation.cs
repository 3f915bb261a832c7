// Stand-in for the Unity engine (not Unity): Animation, AnimationState, AnimationClip, Animator and AnimationCurve keep the state that is set; a playing clip's time runs with the frames, sends its events and starts the clip queued after it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps animation state in plain lists: Animation holds one state per clip name, and Play,
	/// PlayQueued, isPlaying, IsPlaying and enumeration each run Tick first. Tick advances the
	/// enabled states by the time since the last call. It sends the clip events that were passed,
	/// stops states that do not loop at their length, and starts a queued clip once none plays.
	/// </summary>
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public int length { get { return keys.Length; } }
		public int AddKey(Keyframe key)
		{
			List<Keyframe> l = new List<Keyframe>(keys);
			int i = 0;
			while (i < l.Count && l[i].time < key.time) i++;
			l.Insert(i, key);
			keys = l.ToArray();
			return i;
		}
		public void RemoveKey(int index) { List<Keyframe> l = new List<Keyframe>(keys); l.RemoveAt(index); keys = l.ToArray(); }
		// Cubic Hermite between keys, as the tangents describe.
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
			int i = 0;
			while (keys[i + 1].time < time) i++;
			Keyframe a = keys[i], b = keys[i + 1];
			float dt = b.time - a.time;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float s = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
		}
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
		internal readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
		public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
	}

	// A clip's event: the message sent to the animated object when the clip's time passes it.
	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
	}

	[Serializable]
	public class TrackedReference
	{
		public static implicit operator bool(TrackedReference exists) { return exists != null; }
	}

	[Serializable]
	public sealed class AnimationState : TrackedReference
	{
		internal Animation m_Owner;
		public AnimationClip clip { get; internal set; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public WrapMode wrapMode { get; set; }
		public float time { get; set; }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
		public float speed { get; set; } = 1f;
		public float length { get { return clip != null ? clip.length : 0f; } }
		public int layer { get; set; }
	}

	// Keeps which state plays; a played state runs its time with the frames and stops at the clip's end unless it loops.
	public sealed class Animation : Behaviour, IEnumerable
	{
		private readonly List<AnimationState> m_States = new List<AnimationState>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public AnimationCullingType cullingType { get; set; }

		public AnimationState this[string name] { get { return m_States.Find(s => s.name == name); } }
		public int GetClipCount() { return m_States.Count; }
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }
		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			m_States.Add(new AnimationState { m_Owner = this, clip = clip, name = newName, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default });
		}
		public void RemoveClip(string name) { m_States.RemoveAll(s => s.name == name); }

		private float Clock() { return Time.time; }
		private float m_LastTick;
		/// <summary>
		/// Time moves on only when one of those calls runs this, so clip events and queued clips
		/// wait for such a call. Unity instead advances playing animations every frame on its own.
		/// </summary>
		private void Tick()
		{
			float now = Clock(), dt = now - m_LastTick;
			m_LastTick = now;
			if (dt <= 0f) return;
			List<string> fired = new List<string>();
			foreach (AnimationState s in m_States)
			{
				if (!s.enabled) continue;
				float from = s.time;
				s.time += dt * s.speed;
				if (s.clip != null)
					foreach (AnimationEvent e in s.clip.m_Events)
						if (e.time > from && e.time <= s.time) fired.Add(e.functionName);
				WrapMode w = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
				if (w != WrapMode.Loop && w != WrapMode.PingPong && w != WrapMode.ClampForever && s.time >= s.length) { s.enabled = false; s.time = 0f; }
			}
			if (m_Queued != null && !m_States.Exists(s => s.enabled)) Play(m_Queued);
			foreach (string f in fired) gameObject.SendMessage(f, SendMessageOptions.DontRequireReceiver);
		}
		private string m_Queued;

		public bool isPlaying { get { Tick(); return m_States.Exists(s => s.enabled); } }
		public bool IsPlaying(string name) { Tick(); AnimationState s = this[name]; return s != null && s.enabled; }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			Tick();
			m_Queued = null;
			AnimationState s = this[animation];
			if (s == null) { if (clip != null && clip.name == animation) { AddClip(clip, animation); s = this[animation]; } else return false; }
			foreach (AnimationState o in m_States) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.enabled = false; o.time = 0f; }
			s.enabled = true; s.weight = 1f; s.time = s.speed < 0f ? s.length : 0f;
			return true;
		}
		public void CrossFade(string animation) { Play(animation); }
		/// <summary>
		/// The fade length is ignored and the clip plays at once, unlike Unity, which blends to it
		/// over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
		// CompleteOthers starts the clip once the playing ones have ended.
		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
		{
			Tick();
			if (queue == QueueMode.CompleteOthers && m_States.Exists(s => s.enabled)) m_Queued = animation;
			else Play(animation, mode);
			return this[animation];
		}
		public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation); }
		public void Stop() { m_Queued = null; foreach (AnimationState s in m_States) { s.enabled = false; s.time = 0f; } }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
		public void Rewind() { foreach (AnimationState s in m_States) s.time = 0f; }
		public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }
		public IEnumerator GetEnumerator() { Tick(); return m_States.ToArray().GetEnumerator(); }
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
		public static int StringToHash(string name)
		{
			// a stable hash of the name (FNV-1a)
			uint h = 2166136261;
			foreach (char c in name) { h ^= c; h *= 16777619; }
			return (int)h;
		}
		public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
		/// <summary>
		/// Empty in this stub, whereas Unity's Animator.Update evaluates the animator by the given
		/// time step.
		/// </summary>
		public void Update(float deltaTime) { }
	}
}
