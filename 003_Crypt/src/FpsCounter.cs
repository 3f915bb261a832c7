/*
 * Keeps one registered instance that owns a child label. The label is shown while the component is
 * enabled and hidden while it is disabled, and the object starts deactivated.
 */
using UnityEngine;

public class FpsCounter : MonoBehaviour 
{
	private static FpsCounter s_Instance = null;
	private bool m_Initialized = false;
	public static FpsCounter Instance { get { return s_Instance; } }
	private bool Initialized { get { return m_Initialized; } }

	UILabel		m_LoadingLabel;

    public float updateInterval = 0.5f;
    
	float oldTime;

	int frame;
	float frameRate;

	long prevTotalSize = 0;
	long maxTotalSize = 0;
	long minTotalSize = 0;
	void OnEnable()
	{
		if(m_LoadingLabel!=null)	m_LoadingLabel.enabled = true;
	}
	void OnDisable()
	{
		if(m_LoadingLabel!=null)	m_LoadingLabel.enabled = false;
	}


    void Awake()
	{
		// A second copy turns itself off and returns, so the first registered instance stays in
		// place.
		if(Instance != null)
		{
			this.enabled = false;
			return;
		}

		s_Instance = this;
		m_Initialized = true;

		m_LoadingLabel = GetComponentInChildren<UILabel>();
		UIPanel panel = this.gameObject.GetComponent<UIPanel>();
		if (panel != null)
			panel.alpha = 1.0f;
		m_LoadingLabel.enabled = false;
		// The object starts hidden; activating it later fires OnEnable, which shows the label.
		this.gameObject.SetActive(false);
	}
	
	void Start()
	{
		this.oldTime = Time.realtimeSinceStartup;	

		if(m_LoadingLabel!=null) m_LoadingLabel.enabled = isActiveAndEnabled;
	}

	void Update() 
	{
	}
}
