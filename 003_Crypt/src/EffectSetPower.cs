/*
 * Resizes the effect by power: the first SetEffPower call stores the starting localScale, and each
 * call sets that stored scale times LerpUnclamped(m_minScale, m_maxScale, power); with defaults,
 * power 0.5 gives 0.75x and power 2 gives 1.5x.
 */
using UnityEngine;

/// <summary>
/// パワー指定のあるエフェクト: 強さに合わせてエフェクトの大きさを m_minScale 倍(強さ0)から
/// m_maxScale 倍(強さ1)の間で変える.
/// </summary>
public class EffectSetPower : MonoBehaviour
{
	[SerializeField]
	private float m_minScale = 0.5f;
	[SerializeField]
	private float m_maxScale = 1.0f;

	private Vector3 m_baseScale;
	private bool m_isInit = false;
	private float m_power = 1.0f;
	public float Power { get { return m_power; } }

	public void SetEffPower( EffectParam _param )
	{
		if( !m_isInit ) {
			m_baseScale = transform.localScale;
			m_isInit = true;
		}
		m_power = _param.power;
		transform.localScale = m_baseScale * Mathf.LerpUnclamped( m_minScale, m_maxScale, m_power );
	}
}
