/*
 * After Play, each Update converts elapsed time to frames at 30 per second and calls the hit when
 * the next m_hitFrameTime entry is reached, at most one entry per frame. OnDestroy calls the hit
 * if m_bHit is still unset.
 */
using UnityEngine;

public class EffectHit : BattleEffect
{
	[SerializeField]
	float[] m_hitFrameTime;

	int m_hitIndex = 0;

	float m_playTime = -1;

	// 破棄されたらDmageを発生させる(エフェクトが破棄されなかった不具合は修正したけどフェールセーフ)
	void OnDestroy()
	{
		if(!m_bHit) {
			OnMotEventEffectHit(); // プレハブに設定しているイベント名
		}
	}

	public override void Play()
	{
		base.Play();
		m_playTime = 0;
	}

	protected override void Update()
	{
		if (m_playTime < 0) {
			return;
		}

		base.Update();

		m_playTime += Time.deltaTime;

		// Entry 15 fires at 0.5 s; a negative entry halts all later hits because the index stops
		// advancing.
		if (m_hitFrameTime != null &&
		    m_hitIndex < m_hitFrameTime.Length &&
		    m_hitFrameTime[m_hitIndex] >= 0 &&
		    m_playTime * 30 >= m_hitFrameTime[m_hitIndex]) {
			OnMotEventEffectHit(); // プレハブに設定しているイベント名
			m_hitIndex++;
		}
	}

	void OnMotEventEffectHit()
	{
		CallHit(null);
		m_bHit = true;
	}
}
