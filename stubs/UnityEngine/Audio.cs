// Stand-in for the Unity engine (not Unity): audio sources, clips and the listener keep their state and play nothing.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public sealed class AudioClip : Object
	{
		public float length { get; set; }
		public int samples { get; set; }
		public int channels { get; set; } = 1;
		public int frequency { get; set; } = 44100;
		public bool isReadyToPlay { get { return true; } }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? lengthSamples / (float)frequency : 0f };
		}
		public bool SetData(float[] data, int offsetSamples) { return true; }
		public bool GetData(float[] data, int offsetSamples) { return true; }
	}

	// A played clip counts as playing for its length in frames' time (looping ones until stopped).
	public sealed class AudioSource : Behaviour
	{
		private float m_StartedAt = -1f, m_PausedAt = -1f;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float panStereo { get; set; }
		public float pan { get; set; }
		public float spatialBlend { get; set; }
		public int priority { get; set; } = 128;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public bool ignoreListenerVolume { get; set; }
		public bool ignoreListenerPause { get; set; }
		public bool bypassEffects { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public float time
		{
			get { if (m_StartedAt < 0f) return 0f; float t = (m_PausedAt >= 0f ? m_PausedAt : Time.time) - m_StartedAt; float len = clip != null ? clip.length : 0f; return loop && len > 0f ? t % len : Mathf.Min(t, len); }
			set { if (m_StartedAt >= 0f) m_StartedAt = Time.time - value; }
		}
		public bool isPlaying
		{
			get
			{
				if (m_StartedAt < 0f || m_PausedAt >= 0f) return false;
				if (loop) return true;
				return clip != null && Time.time - m_StartedAt < clip.length;
			}
		}
		public void Play() { m_StartedAt = Time.time; m_PausedAt = -1f; }
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { m_StartedAt = Time.time + delay; m_PausedAt = -1f; }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public void Stop() { m_StartedAt = -1f; m_PausedAt = -1f; }
		public void Pause() { if (m_StartedAt >= 0f && m_PausedAt < 0f) m_PausedAt = Time.time; }
		public void UnPause() { if (m_PausedAt >= 0f) { m_StartedAt += Time.time - m_PausedAt; m_PausedAt = -1f; } }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
