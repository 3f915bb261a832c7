// Stand-in for the Unity engine (not Unity): particle systems keep their state and emit nothing.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		private bool m_Playing, m_Paused;
		private float m_StartedAt;
		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public float playbackSpeed { get; set; } = 1f;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		public float gravityModifier { get; set; }
		public int particleCount { get { return 0; } }
		public ParticleSystemSimulationSpace simulationSpace { get; set; }
		public int GetParticles(Particle[] particles) { return 0; }
		/// <summary>
		/// This stub drops both arguments, so GetParticles still gives 0 afterwards; in Unity,
		/// SetParticles replaces the system's live particles with the first size entries.
		/// </summary>
		public void SetParticles(Particle[] particles, int size) { }

		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float size { get; set; }
			public uint randomSeed { get; set; }
		}
		public bool isPlaying { get { return m_Playing && !m_Paused && (loop || Time.time - m_StartedAt < duration + startLifetime); } }
		public bool IsAlive() { return isPlaying; }
		private void ForTree(bool withChildren, System.Action<ParticleSystem> a)
		{
			if (!withChildren) { a(this); return; }
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
		}
		public void Play() { Play(true); }
		public void Play(bool withChildren) { ForTree(withChildren, p => { if (!p.m_Paused) p.m_StartedAt = Time.time; p.m_Playing = true; p.m_Paused = false; }); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { ForTree(withChildren, p => { p.m_Playing = false; p.m_Paused = false; }); }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { ForTree(withChildren, p => { if (p.m_Playing) p.m_Paused = true; }); }
	}

	public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }
}
