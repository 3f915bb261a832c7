/*
 * Holds inspector-set scene references and, on Awake, attaches a MenuBug that receives this object
 * as its Property, then disables itself.
 */
using UnityEngine;

public class MenuBugProperty : MonoBehaviour {
	[SerializeField] public GameObject m_Bug;
	[SerializeField] public GameObject m_MyChara;
	[SerializeField] public GameObject m_Props;
	[SerializeField] public GameObject m_Make;
	[SerializeField] public GameObject m_MyHome;
	[SerializeField] public GameObject m_Back;
	[SerializeField] public GameObject m_Return;
	[SerializeField] public Camera m_Camera;
	[SerializeField] public Camera m_Camera_Top;
	[SerializeField] public UIPanel m_Panel;
	[SerializeField] public UIPanel m_Panel_Top;
	[SerializeField] public UISprite m_BagFilter;
	[SerializeField] public GameObject m_Achieve;
	[SerializeField] public UISprite m_AchieveIcon;

	private void Awake() {
		this.gameObject.AddComponent<MenuBug>().Property = this;
		// Any component on this GameObject with an OnAwake method gets the call, and having none
		// is not an error.
		this.SendMessage("OnAwake",SendMessageOptions.DontRequireReceiver);
		// Disabling stops this component's own per-frame callbacks; its fields stay readable.
		this.enabled = false;
	}
}
