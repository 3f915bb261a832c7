/*
 * Rotates this object around its Z axis from m_from to m_to degrees along an animation curve,
 * after an optional delay, driven by a small state machine. UpdateRot advances the state each
 * frame when m_self_update is set; otherwise other code has to call it. Play, Pause, Stop and
 * Reset change the state, and the elapsed times are kept across Pause so Play resumes where it
 * left off.
 */
using UnityEngine;

/// <summary>
/// UI回転アニメ.
/// </summary>
public class MenuSpin : MonoBehaviour
{
	public enum State
	{
		Stop,
		Delay,
		Move,
		Pause,
	}


	//----------------------------------------------------------------
	public float			m_from;
	public float			m_to;
	public float			m_duration;
	public float			m_delay;
	public bool				m_loop;
	public bool				m_auto_play;
	public AnimationCurve	m_curve;
	public GameObject		m_callback_target;
	public string			m_callback_method;


	//----------------------------------------------------------------
	/// <summary>
	/// 毎フレのトランスフォーム更新.
	/// </summary>
	public bool		m_self_update = true;


	//----------------------------------------------------------------
	private float	m_elps_move;
	private float	m_elps_delay;
	private State	m_state = State.Stop;


	//----------------------------------------------------------------
	public State	state { get{ return m_state; } }


	//----------------------------------------------------------------
	public bool IsPlaying
	{
		get { return (m_state == State.Delay) || (m_state == State.Move); }
	}


	//----------------------------------------------------------------
	// Use this for initialization
	void Awake()
	{
		this.Reset();
	}
	void Start()
	{
		if (m_auto_play) {
			this.Play();
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		// m_self_update = falseは明示的に各自で呼ばないと動かないのでバグの元にしかならないわけだが、
		// 本番開発前だから許可.
		if (m_self_update) {
			this.UpdateRot();
		}
	}

	// ---------------------------------------------
	// ---------------------------------------------

	/// <summary>
	/// 更新.
	/// </summary>
	public void UpdateRot()
	{
		switch (m_state)
		{
		case State.Stop:
			break;

		case State.Pause:
			break;

		case State.Delay:
			m_elps_delay += Time.deltaTime;
			// The switch to Move happens on the frame the delay is exceeded, and no rotation is
			// applied on that frame.
			if (m_elps_delay > m_delay) {
				m_state = State.Move;
			}
			break;

		case State.Move:
			m_elps_move += Time.deltaTime;
			// Example: m_from 0, m_to 360, m_duration 2 and 1 second elapsed give per 0.5 and an
			// angle of m_curve(0.5) times 360; per can pass 1 on the last frame, so the curve is
			// then sampled slightly beyond its end.
			float per = m_elps_move / m_duration;
			float val = m_curve.Evaluate(per) * (m_to - m_from) + m_from;
			
			transform.localRotation = Quaternion.Euler(0, 0, val);

			if (per >= 1) {
				m_elps_move = 0;
				// A loop restarts the move without rerunning the delay, because m_elps_delay is
				// not cleared here.
				if (m_loop) {
					m_state = State.Move;
				}
				else {
					m_state = State.Stop;
					if (m_callback_target) {
						// The callback is sent by method name and does nothing if the target has
						// no such method.
						m_callback_target.SendMessage(m_callback_method, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			break;
		}
	}

	public void Reset()
	{
		m_elps_delay = 0;
		m_elps_move	= 0;
		m_state		= State.Stop;
	}

	public void Play()
	{
		// With m_delay 0, or a delay already run, Play goes straight to Move; after Reset or Stop
		// both timers are zero, so the delay runs again.
		m_state = (m_elps_delay < m_delay) ? State.Delay : State.Move;
	}

	public void Stop()
	{
		this.Reset();
	}

	public void Pause()
	{
		m_state = State.Pause;
	}
}
