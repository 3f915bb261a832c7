using UnityEngine;

public class GalnoNix : MonoBehaviour {
	
	[SerializeField] GameObject m_Effect;
	[SerializeField] bool m_IsDelete;
	
	GameObject m_effect;
	
	// Use this for initialization
	void Start ()
	{
		m_effect = Instantiate(m_Effect) as GameObject;
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Sends the message every frame for as long as deletion is off.
		if(!m_IsDelete){
			m_effect.SendMessage ("LiveRequest");
		}
	}
}
