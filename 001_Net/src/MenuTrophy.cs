/*
 * Shows a short notification text that slides in from an offset while fading in, stays on screen,
 * then slides back out while fading away. ShowTrophy sets the text and restarts the state machine.
 * Update then steps through an optional Delay, then Fadein, Wait and Fadeout, back to Idle, timing
 * each state with m_work_time.
 */
using UnityEngine;

// トロフィー
public class MenuTrophy : MonoBehaviour {

	public enum State
	{
		Idle = 0,
		Delay,
		Fadein,
		Wait,
		Fadeout,
	}
	
	[SerializeField]
	private GameObject m_Null;
	[SerializeField]
	private UISprite m_SpriteWindow;
	[SerializeField]
	private UILabel m_LabelText;
	[SerializeField]
	private float m_FadeTime = 0.50f;     // フェードイン時間
	[SerializeField]
	private float m_WaitTime = 2.0f;      // 表示しておく時間
	[SerializeField]
	private Vector3 m_MoveOffset = new Vector3(320f, 0.0f);    // 移動量

	private UIPanel m_panel;
	private float m_wait_time;
	private float m_work_time;
	private State m_state;
	private float m_delay_time;	// 表示遅延

	private Vector3 m_window_init_scale = Vector3.one;

	void Awake()
	{
		m_panel = GetComponent<UIPanel>();

		// 初期化
		m_panel.alpha = 0.0f;
		// Starts hidden and shifted by m_MoveOffset, which is where Fadein begins.
		m_Null.transform.localPosition = m_MoveOffset;
		m_window_init_scale = m_SpriteWindow.transform.localScale;
	}

	void Update()
	{
		if (m_panel == null) { return; }

		switch (m_state)
		{
		case State.Delay:
			// The timer is checked before it is advanced, so a state ends on the first frame after
			// its time has built up.
			if (m_work_time >= m_delay_time)
			{
				m_state = State.Fadein;
				m_work_time = 0f;
			}
			else
			{
				m_work_time += Time.deltaTime;
			}
			break;
		case State.Fadein:
		{
			// The ratio runs from 0 to 1 as m_work_time reaches m_FadeTime, e.g. 0.5 after 0.25 s
			// with the default 0.5 s.
			float ratio = m_work_time / m_FadeTime;
			m_panel.alpha = Common.Math.LerpDec(0f, 1f, ratio);
			m_Null.transform.localPosition = Common.Math.LerpDec(m_MoveOffset, Vector3.zero, ratio);

			if (m_work_time >= m_FadeTime)
			{
				m_state = State.Wait;
				m_work_time = 0f;
			}
			else
			{
				m_work_time += Time.deltaTime;
			}
		}
			break;
		case State.Wait:
			if (m_work_time >= m_WaitTime)
			{
				m_state = State.Fadeout;
				m_work_time = 0f;
			}
			else
			{
				m_work_time += Time.deltaTime;
			}
			break;
		case State.Fadeout:
		{
			float ratio = m_work_time / m_FadeTime;
			m_panel.alpha = Common.Math.LerpInc(1f, 0.0f, ratio);
			m_Null.transform.localPosition = Common.Math.LerpInc(Vector3.zero, m_MoveOffset, ratio);

			if (m_work_time >= m_FadeTime)
			{
				m_state = State.Idle;
				m_work_time = 0f;
			}
			else
			{
				m_work_time += Time.deltaTime;
			}
		}
			break;
		case State.Idle:
			break;
		}

	}

	public void ShowTrophy(string _text, float _delay = 0, bool _resize_text=false)
	{
		if (_delay > 0)
		{
			m_state = State.Delay;
		}
		else
		{
			m_state = State.Fadein;
		}
		m_delay_time = _delay;
		m_work_time = 0f;

		// Resets alpha and position, so a call made during an earlier display restarts it from
		// hidden.
		m_panel.alpha = 0f;
		m_Null.transform.localPosition = m_MoveOffset;

		m_LabelText.text = _text;
		if (_resize_text)
		{
			// Widens the window to 1.9 times the scale captured in Awake to fit longer text.
			m_SpriteWindow.transform.localScale = new Vector3(m_window_init_scale.x * 1.9f, m_window_init_scale.y);
		}
		else
		{
			m_SpriteWindow.transform.localScale = m_window_init_scale;
		}
	}

}
