/*
 * Requests one effect into the COMMAND_EFF group and polls each frame until it is available. It
 * then keeps spawning a self-deleting child copy, starting the next only after the previous one is
 * gone. The first wait is a random 0 to 2.5 s and later waits 0 to 1 s.
 */
using UnityEngine;

public class EffectYodare : MonoBehaviour {

	static string s_strEffectName = "eb001000";
	GameObject m_resEffect;
	GameObject m_obj;
	float m_delay;

	void Start () {
		EffectManager.LoadResourceRequest(s_strEffectName, EffectManager.GROUP_ID.COMMAND_EFF);
		m_delay= Random.Range(0.0f, 2.5f);
	}

	// Update is called once per frame
	void Update () {
		if (m_resEffect == null) {
			m_resEffect = EffectManager.GetResource(s_strEffectName);
		} else if (m_obj == null) {
			m_delay-=Time.deltaTime;
			if(m_delay<=0.0f){
				m_obj = Instantiate(m_resEffect, transform.position, transform.rotation) as GameObject;
				m_obj.transform.parent=transform;
				m_obj.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
				m_delay= Random.Range(0.0f, 1.0f);
			}
		}
	}
}
