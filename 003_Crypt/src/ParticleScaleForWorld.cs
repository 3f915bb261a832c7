/*
 * Each Update, when the X lossy scale differs from the last applied value, multiplies the
 * emitter's start size, start speed and gravity, and every live particle's size and velocity, by
 * the ratio.
 */
using UnityEngine;

public class ParticleScaleForWorld : MonoBehaviour {
	private float m_nowScale = 1.0f;

	void Update () {
		UpdateScale(transform.lossyScale[0]);
	}

	void UpdateScale(float _scale)
	{
		// 以前と変わってないなら何もしない
		if (m_nowScale == _scale) return;
		// The floor keeps m_nowScale above zero for the next division. Example: a change from 1 to
		// 2 gives a factor of 2, and back to 1 gives 0.5.
		if (_scale < 0.0001f) _scale = 0.0001f;

		// 縮尺を計算
		float toScale = _scale / m_nowScale;

		m_nowScale = _scale;

		// エミッタの初期サイズ・速度・重力を縮尺に合わせる
		particleSystem.startSize *= toScale;
		particleSystem.startSpeed *= toScale;
		particleSystem.gravityModifier *= toScale;

		// 全パーティクルの大きさと速度を更新。
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.particleCount];
		int numParticles = particleSystem.GetParticles(particles);
		for (int i = 0; i < numParticles; ++i)
		{
			particles[i].size *= toScale;
			particles[i].velocity *= toScale;
		}

		// パーティクルを反映する
		particleSystem.SetParticles(particles, numParticles);
	}
}
