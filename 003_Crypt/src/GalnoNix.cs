using UnityEngine;

/// <summary>
/// Spawns one copy of m_Effect at start and, unless m_IsDelete is set, sends it "LiveRequest" every
/// frame.
/// </summary>
public class GalnoNix : MonoBehaviour {
	
	[SerializeField]
	private GameObject m_Effect;
	
	[SerializeField]
	private bool m_IsDelete;
	
	private GameObject m_effect;
	
	// Use this for initialization
	void Start () {
		m_effect = Instantiate(m_Effect) as GameObject;
	}
	
	// Update is called once per frame
	void Update () {
		// SendMessage requires a receiver by default, so the spawned copy needs a LiveRequest
		// method or Unity logs an error each frame.
		if (false == m_IsDelete) {
		m_effect.SendMessage ( "LiveRequest");
		}
	}
}
