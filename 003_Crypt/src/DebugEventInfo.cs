/*
 * Debug overlay that writes the current event's cut name and frame counters into a child UILabel
 * every frame. The first instance registers itself in m_this and then hides itself.
 * EnableEventInfo shows or hides that instance, and throws NullReferenceException if no instance
 * has run Awake yet.
 */
using UnityEngine;

public class DebugEventInfo : MonoBehaviour {
	public static DebugEventInfo	m_this = null;
	public static bool				EnableEventInfo
	{
		get { return m_this.gameObject.activeInHierarchy; }
		set { m_this.gameObject.SetActive( value ); }
	}
	UILabel							m_label;

//────────────────────────────────────────────────────────────────────

	void Awake()
	{
        // Extra instances only deactivate themselves, so m_this keeps pointing at the first one.
        if( null != m_this )
        {
            this.gameObject.SetActive( false );
            return;
        }
		m_this = this;
		this.gameObject.SetActive( false );
	}

//────────────────────────────────────────────────────────────────────

	void Start()
	{
		// Start runs the first time the object is enabled, which comes after Awake has hidden it.
		m_label = GetComponentInChildren<UILabel>();
	}

//────────────────────────────────────────────────────────────────────

	void Update()
	{
		if( null == m_label ) return;
		
		string	cutName = "-";
		float	nowCutFrame = 0.0f;
		float	totalCutFrame = 0.0f;
		float	nowTotalFrame = 0.0f;
		float	totalFrame = 0.0f;
		EventObjectLogic	eventObj = EventManager.GetCurrentEventObject();
		if( null != eventObj )
		{
			cutName			= eventObj.CutName;
			nowCutFrame		= eventObj.CutNowFrame;
			totalCutFrame	= eventObj.CutTotalFrame;
			nowTotalFrame	= eventObj.NowFrame;
			totalFrame		= eventObj.TotalFrame;
		}
		// Without a current event the text shows "-" and zeros. "##0.0" keeps one decimal and at
		// least one integer digit, so 12.34 gives "12.3" and 0 gives "0.0".
		m_label.text =	"Event Cut[ " + cutName + " ]\n" +
						" Cut   Frame[ " + nowCutFrame.ToString("##0.0") + " / " + totalCutFrame.ToString("##0.0") + " ]\n" +
						" Total Frame[ " + nowTotalFrame.ToString("###0.0") + " / " + totalFrame.ToString("###0.0") + " ]";
	}
}
