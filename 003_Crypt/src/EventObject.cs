/*
 * Holds per-event settings edited on an event prefab and exposes them as read/write properties,
 * and its Awake makes sure an EventObjectLogic component sits on the same GameObject. EventManager
 * reads LoadMap to decide whether the previous map must be restored.
 */
using UnityEngine;
	
public class EventObject : MonoBehaviour
{
	[SerializeField] private bool m_isLandscape;
	[SerializeField] private bool m_isLastCutLoop;
	[SerializeField] private string m_loadMap;
	[SerializeField] private string m_mapMotion;
	[SerializeField] private string[] m_loadEffect;
	[SerializeField] private TextAsset[] m_cfgData;
	[SerializeField] private string m_soundSetName;
	[SerializeField] private bool m_isLoadText;
	/// <summary>
	/// Playback is on by default.
	/// </summary>
	[SerializeField] private bool m_isPlay = true;
	
	public bool IsPlay{
		get {
			return m_isPlay;
		}
		set {
			m_isPlay = value;
		}
	}
	
	public bool IsLandscape{
		get {
			return m_isLandscape;
		}
		set {
			m_isLandscape = value;
		}
	}
	
	public bool IsLastCutLoop{
		get {
			return m_isLastCutLoop;
		}
		set {
			m_isLastCutLoop = value;
		}
	}
	
	public string LoadMap{
		get {
			return m_loadMap;
		}
		set {
			m_loadMap = value;
		}
	}
	
	public string MapMotion{
		get {
			return m_mapMotion;
		}
		set {
			m_mapMotion = value;
		}
	}
	
	public string[] LoadEffect{
		get {
			return m_loadEffect;
		}
		set {
			m_loadEffect = value;
		}
	}
	
	public TextAsset[] CfgData{
		get {
			return m_cfgData;
		}
		set {
			m_cfgData = value;
		}
	}
	
	public string SoundSetName{
		get {
			return m_soundSetName;
		}
		set {
			m_soundSetName = value;
		}
	}
	
	public bool IsLoadText{
		get {
			return m_isLoadText;
		}
		set {
			m_isLoadText = value;
		}
	}
	
	void Awake()
	{
		// Adds the component only if it is absent, so a prefab that already carries one does not
		// get a second.
		if(this.GetComponent<EventObjectLogic>() == null) {
			this.gameObject.AddComponent<EventObjectLogic>();
		}
	}
}
