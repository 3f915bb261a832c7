/*
 * For a playing world-space particle system, Update records the random seeds of live particles.
 * LateUpdate shifts only the particles whose seeds were not recorded, those that appeared after
 * Update, by the nearest BattleChara ancestor's GetLateUpdatePosElapse. The list is cleared at the
 * end of every LateUpdate, so each frame compares only against that frame's Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleUpdateForLate : MonoBehaviour {

	List<uint>	m_random_seed_list = new List<uint>(32);

	void Update () {
		ParticleSystem ps = GetComponent<ParticleSystem>();
		if (ps != null && ps.isPlaying && ps.simulationSpace == ParticleSystemSimulationSpace.World)
		{
			// All live particles are read and tracked.
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
			int numParticlesAlive = ps.GetParticles(particles);
			for(int i = 0; i < numParticlesAlive; ++i)
			{
				m_random_seed_list.Add(particles[i].randomSeed);
			}
		}

	}
	
	// Update is called once per frame
	void LateUpdate () {
		ParticleSystem ps = GetComponent<ParticleSystem>();
		if (ps != null && ps.isPlaying && ps.simulationSpace == ParticleSystemSimulationSpace.World)
		{
			BattleChara bttl_ccmn = GetParentBattleChara();
			if (bttl_ccmn != null)
			{
				ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
				int numParticlesAlive = ps.GetParticles(particles);
				for(int i = 0; i < numParticlesAlive; ++i)
				{
					if (IsNew(particles[i].randomSeed))
					{
						particles[i].position += bttl_ccmn.GetLateUpdatePosElapse();
					}
				}
				// The array is sized to the live count, so SetParticles writes back every particle
				// that was read.
				ps.SetParticles(particles, numParticlesAlive);
			}
		}

		m_random_seed_list.Clear();
	}

	/// <summary>
	/// Linear search over the seeds recorded this frame.
	/// </summary>
	bool IsNew(uint _random_seed)
	{
		for (int i = 0, c = m_random_seed_list.Count; i < c; ++i)
		{
			if (m_random_seed_list[i] == _random_seed) return false;
		}
		return true;
	}

	BattleChara GetParentBattleChara()
	{
		// The search starts at this object's parent, so a BattleChara on this object itself is not
		// used.
		for (Transform p = transform; p.parent != null; p = p.parent) {
			BattleChara bttl_ccmn = p.parent.GetComponent<BattleChara>();
			if (bttl_ccmn != null) {
				return bttl_ccmn; 
			}
		}
		return null;
	}
}
