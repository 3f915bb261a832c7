/*
 * Runs a trophy popup as a timed state machine. ShowTrophy sets the text and enters Delay or
 * Fadein. Update then steps through Delay, Fadein, Wait, Fadeout and back to Idle, resetting
 * m_work_time at each change. Fading in raises the panel alpha while m_Null slides from
 * m_MoveOffset to the origin, and fading out reverses both. A UIPanel on the same object is
 * required.
 */
using UnityEngine;

public class MenuTrophy : MonoBehaviour
{

	[SerializeField]
	private float m_FadeTime = 0.5f;
	[SerializeField]
	private float m_WaitTime = 2.0f;
	[SerializeField]
	private Vector3 m_MoveOffset = new Vector3( 320.0f, 0.0f );

	[SerializeField]
	private GameObject m_Null;
	[SerializeField]
	private UISprite m_SpriteWindow;
	[SerializeField]
	private UILabel m_LabelText;

	private UIPanel m_panel;

	private float m_wait_time;
	private float m_work_time;

	public enum State
	{
		Idle,
		Delay,
		Fadein,
		Wait,
		Fadeout
	}

	private State m_state;

	private float m_delay_time;

	void Awake()
	{
		m_panel = GetComponent<UIPanel>();

		// Starts hidden and offset, so nothing shows before ShowTrophy is called.
		m_panel.alpha = 0.0f;

		m_Null.transform.localPosition = m_MoveOffset;
	}

	void Update()
	{
		// Without a panel, no state advances.
		if( m_panel == null )
		{
			return;
		}

		switch( m_state )
		{
			case State.Idle:
				break;
			case State.Delay:
			{
				// Time is checked before it is added, so each stage changes on the frame after its
				// duration is reached.
				if( m_work_time >= m_delay_time )
				{
					m_state = State.Fadein;
					m_work_time = 0.0f;
				}
				else
				{
					m_work_time += Time.deltaTime;
				}
			}
				break;
			case State.Fadein:
			{
				// Elapsed fraction of the fade. On the frame that moves to Wait it is 1 or more,
				// so the end of the fade is reached.
				float lerp = m_work_time / m_FadeTime;

				m_panel.alpha = Common.Math.LerpDec( 0.0f, 1.0f, lerp );
				m_Null.transform.localPosition = Common.Math.LerpDec( m_MoveOffset, Vector3.zero, lerp );

				if( m_work_time >= m_FadeTime )
				{
					m_state = State.Wait;
					m_work_time = 0.0f;
				}
				else
				{
					m_work_time += Time.deltaTime;
				}
			}
				break;
			case State.Wait:
			{
				if( m_work_time >= m_WaitTime )
				{
					m_state = State.Fadeout;
					m_work_time = 0.0f;
				}
				else
				{
					m_work_time += Time.deltaTime;
				}
			}
				break;
			case State.Fadeout:
			{
				float lerp = m_work_time / m_FadeTime;

				m_panel.alpha = Common.Math.LerpInc( 1.0f, 0.0f, lerp );
				m_Null.transform.localPosition = Common.Math.LerpInc( Vector3.zero, m_MoveOffset, lerp );

				if( m_work_time >= m_FadeTime )
				{
					m_state = State.Idle;
					m_work_time = 0.0f;
				}
				else
				{
					m_work_time += Time.deltaTime;
				}
			}
				break;

		}
	}

	/// <summary>
	/// Can be called mid-animation; it restarts from transparent and offset. A _delay of zero or
	/// less skips the Delay state.
	/// </summary>
	public void ShowTrophy( string _text, float _delay = 0.0f )
	{
		if( _delay > 0.0f )
		{
			m_state = State.Delay;
		}
		else
		{
			m_state = State.Fadein;
		}

		m_delay_time = _delay;
		m_work_time = 0.0f;

		m_panel.alpha = 0.0f;

		m_Null.transform.localPosition = m_MoveOffset;

		m_LabelText.text = _text;
	}
}
