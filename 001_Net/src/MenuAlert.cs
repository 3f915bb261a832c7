/*
 * Shows queued tag-and-text alerts one after another. Static calls on the single registered
 * instance push entries into a queue, and Update runs an Idle, In, Loop, Out state machine that
 * slides and fades the panel in, holds it, and slides it out. In each state one ratio from 0 to 1
 * sets both the panel alpha and the position, which runs from the start position captured in Start
 * to the local origin. If another entry is waiting when the hold ends, its text replaces the
 * current one and it slides in again with no Out phase.
 */
using System.Collections;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class MenuAlert : MonoBehaviour {

	/// <summary>
	/// Only the first instance to wake registers here. While it is null, every static member does
	/// nothing or returns a default.
	/// </summary>
	static MenuAlert sm_this = null;

	[SerializeField] UIPanel m_Panel = null;
	[SerializeField] UILabelGradation m_LabelTag = null;
	[SerializeField] UILabelGradation m_LabelText = null;
	[SerializeField] GameObject m_MoveRoot = null;

	[SerializeField] float m_SlideTime = 0.25f;
	[SerializeField] float m_ShowTime = 1.00f;

	struct Data
	{
		public string tag;
		public string text;
	}

	Queue<Data> m_queue = new Queue<Data>();

	State m_state;
	Vector3 m_from_pos = Vector3.zero;
	float m_wait_time;
	float m_cur_time;

	void Awake()
	{
		if (sm_this == null) {
			sm_this = this;
		}
	}

	void OnDestroy()
	{
		if (sm_this == this) {
			sm_this = null;
		}
	}

	void OnEnable()
	{
		// Re-enabling drops every queued alert, so entries pushed while the object was inactive
		// are lost on enable.
		m_queue.Clear ();
	}

	// Use this for initialization
	void Start ()
	{
		// This is the slide's starting point: ratio 0 puts the root here and ratio 1 puts it at
		// the local origin.
		m_from_pos = m_MoveRoot.transform.localPosition;

		// ゲーム開始時の初期化はいらないのでここで削除しておく
		Object.Destroy (gameObject);
	}

	// Update is called once per frame
	void Update () {

		float ratio = 0.0f;

		switch (m_state) {
			case State.Idle:
				if (m_queue.Count > 0) {
					var data = m_queue.Dequeue();
					m_LabelTag.text = data.tag;
					m_LabelText.text = data.text;
					m_cur_time = 0.0f;
					m_wait_time = m_SlideTime;
					m_state = State.In;
				}
				break;
			
			case State.In:
				// Example: with a 0.25 s slide time and 0.125 s elapsed, the ratio is 0.5, giving
				// half alpha and a position halfway to the origin.
				ratio = Mathf.Clamp01(m_cur_time / m_wait_time);
				if (m_cur_time >= m_wait_time) {
					m_cur_time = 0.0f;
					m_wait_time = m_ShowTime;
					m_state = State.Loop;
				}
				break;
			
			case State.Loop:
				ratio = 1.0f;
				if (m_cur_time >= m_wait_time) {

					if (m_queue.Count > 0) {
						var data = m_queue.Dequeue ();
						m_LabelTag.text = data.tag;
						m_LabelText.text = data.text;
						// The ratio drops to 0, so the next alert restarts its slide from the
						// start position in this same frame.
						ratio = 0.0f;
						m_cur_time = 0.0f;
						m_wait_time = m_SlideTime;
						m_state = State.In;
					} else {
						m_cur_time = 0.0f;
						m_wait_time = m_SlideTime;
						m_state = State.Out;
					}
				}
				break;

			case State.Out:
				ratio = 1.0f - Mathf.Clamp01(m_cur_time / m_wait_time);
				if (m_cur_time >= m_wait_time) {
					ratio = 0.0f;
					m_cur_time = 0.0f;
					m_state = State.Idle;
				}
				break;
		}

		float cur_alpha = Mathf.Lerp (0.0f, 1.0f, ratio);
		Vector3 cur_pos = Vector3.Lerp (m_from_pos, Vector3.zero, ratio);

		// Values are written only when they differ, which avoids a redundant assignment on every
		// frame.
		if (m_Panel.alpha != cur_alpha) {
			m_Panel.alpha = cur_alpha;
		}

		if (m_MoveRoot.transform.localPosition != cur_pos) {
			m_MoveRoot.transform.localPosition = cur_pos;
		}

		// The timer advances after the state is evaluated, so each state sees time accumulated
		// over earlier frames. Mathf.Min caps it at float.MaxValue.
		m_cur_time = Mathf.Min (m_cur_time + Time.fixedDeltaTime, float.MaxValue);
	}

	public static bool IsActive {

		get {
			if (sm_this == null) {
				return false;
			}
			return sm_this.gameObject.activeSelf;
		}
		set {
			if (sm_this == null) {
				return;
			}
			Common.Utility.SetActive(sm_this.gameObject, value);
		}
	}

	public static int TextNum {
		get {
			if (sm_this == null) {
				return 0;
			}
			return sm_this.m_queue.Count;
		}
	}

	public static void ClearText ()
	{
		if (sm_this == null) {
			return;
		}
		sm_this.m_queue.Clear ();
	}

	public static void PushText (string _tag, string _text)
	{
		if (sm_this == null) {
			return;
		}
		// The tag is wrapped in square brackets before queuing, so "Info" is shown as "[Info]".
		sm_this.m_queue.Enqueue(new Data(){ tag = ("[" + _tag + "]") , text = _text });
	}

	enum State
	{
		Idle,
		In,
		Loop,
		Out,
	}
}
