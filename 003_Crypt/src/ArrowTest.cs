/*
 * Spins this object through a MenuSpin by four full turns plus a random target angle, minus a few
 * fixed steps; each OnSpinEnd call, up to the step count, adds one step back, so the turns end at
 * the target.
 */
using UnityEngine;

public class ArrowTest : MonoBehaviour {
	public AnimationCurve m_spin_curve = null;
	public AnimationCurve m_slide_curve = null;
	public MenuSpin m_spin;
	public float m_slide_rot = 15.0f;
	public float m_slide_duration = 0.75f;
	public int m_slide_num = 3;
	public float m_target_rot = 70;
	private int m_slide_count = 0;

	// Use this for initialization
	void Awake(){
		m_target_rot = Random.Range(0.0f,360.0f);
		// Integer Random.Range excludes the maximum, so this gives 0 to 4 slide steps.
		m_slide_num = Random.Range(0,5);
	}

	void Start () {
		m_spin.m_delay = 1.0f;
		m_spin.m_from = 0.0f;
		m_spin.m_to = 360.0f * 4 + m_target_rot - m_slide_rot * m_slide_num;
		// The speed is a fixed 1152 degrees per second: target 70 with three 15-degree steps gives
		// 1465 degrees in about 1.27 s.
		m_spin.m_duration = (1/1152.0f) * (m_spin.m_to - m_spin.m_from);

		m_spin.Reset();
		m_spin.Play();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	
	public void OnSpinEnd(){
		Debug.Log ("OnSpinEnd");
		if ( m_slide_count < m_slide_num ){
			m_spin.m_curve = m_slide_curve;
			m_spin.m_delay = 0.0f;
			m_spin.m_duration = m_slide_duration;
			m_spin.m_from = this.transform.localRotation.eulerAngles.z;
			m_spin.m_to = m_spin.m_from + m_slide_rot;
			m_spin.Reset();
			m_spin.Play();
		}
		m_slide_count++;
	}
}
