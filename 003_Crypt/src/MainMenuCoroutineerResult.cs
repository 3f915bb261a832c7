/*
 * Wait handle for the menu coroutine runner. It either lets the coroutine move on at once, counts
 * a timer down, or steps a nested enumerator, creating further child handles for enumerators that
 * the nested one yields.
 */
using System;
using System.Collections;

public class MainMenuCoroutineerResult
{
	public enum Type
	{
		Once,
		Time,
		Enumrator,
	};

	public float m_wait_time = 0;
	public IEnumerator m_enumerator = null;

	public MainMenuCoroutineerResult m_child = null;

	public Type m_type = Type.Once;

	public bool IsEnableMove {
		get {
			switch( m_type ) {
			case Type.Once:
				return true;
			case Type.Time:
				// A timer wait ends once the countdown reaches zero, so a zero or negative start
				// ends it at once.
				return (m_wait_time <= 0.0f);
			case Type.Enumrator:
				return m_enumerator == null;
			}

			return true;
		}
	}

	public void Update()
	{
		if (m_child != null) {
			m_child.Update();
			if (m_child.IsEnableMove) {
				m_child = null;
			}
		}
		else if (m_enumerator != null) {
			// Each Update advances the nested enumerator one step, or its child if one is pending.
			// A yielded enumerator becomes a child that must finish before this one steps again.
			if (!m_enumerator.MoveNext()) {
				m_enumerator = null;
			} else {
				IEnumerator itr = m_enumerator.Current as IEnumerator;
				if( itr != null ) {
					m_child = new MainMenuCoroutineerResult();
					m_child.m_enumerator = itr;
					m_child.m_type = Type.Enumrator;
				}
			}
		}

		if (m_wait_time > 0.0f) {
			// The timer counts down by frame time and is clamped at zero.
			m_wait_time = UnityEngine.Mathf.Max(m_wait_time - UnityEngine.Time.deltaTime, 0.0f);
		}
	}	
}
