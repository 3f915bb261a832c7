/*
 * Turns the camera each frame in one of two ways. Normal spins it steadily around Y, one full turn
 * per m_Time seconds. Front sways it on a sine wave between -half and +half of m_FrontAngle.
 */
using UnityEngine;

public class TitleCamera : MonoBehaviour {
	[System.Serializable]
	public enum Type{
		Normal,
		Front,
   	}
	[SerializeField] private Type m_Type;
	float m_now_time;
	[SerializeField] private float m_Time = 60.0f;
	[SerializeField] private float m_FrontAngle = 60.0f;
	// Use this for initialization
	void Awake () {
		// Starts Front mode at 90% of the cycle, which with 60° gives an opening angle of about
		// -17.6°.
		m_now_time = m_Time * 0.9f;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if(m_Type == Type.Normal) {
			Quaternion rot = transform.localRotation;
			// With m_Time 60 this turns 6° per second, added on top of the current rotation.
			rot = Quaternion.Euler(0.0f, (360.0f / m_Time * Time.deltaTime), 0) * rot;
			transform.localRotation = rot;
		}
		else
		if(m_Type == Type.Front) {
			UpdateRotation();
		}
	}
	
	/// <summary>
	/// Updates the rotation.
	/// </summary>
	private void UpdateRotation(){
		m_now_time += Time.deltaTime;
		if(m_now_time >= m_Time){
			// Wraps the timer so the sine phase repeats every m_Time seconds.
			m_now_time -= m_Time;
		}
		float rate_time = m_now_time / m_Time;
		float rate = (Mathf.Sin(rate_time * Mathf.PI * 2f) + 1f) * 0.5f;
		transform.localRotation = Quaternion.Euler(0, rate * m_FrontAngle - (m_FrontAngle * 0.5f), 0);
	}
}
