/*
 * Forwards taps on a close area to the linked DebugCameraCharView: a click sends it the
 * OnButtonCloseList message, and both click and press store the current touch position, which
 * LastTouchPos returns.
 */
using UnityEngine;

public class CloseAreaEvent : MonoBehaviour
{
	[SerializeField]
	private DebugCameraCharView m_DebugCharaViewGameObject;
	private Vector2 m_last_touch_pos;
	private Vector2 m_last_drag_delta = Vector2.zero;

	void Awake()
	{
	}

	public DebugCameraCharView ParentGameObject
	{
		set { this.m_DebugCharaViewGameObject = value; }
		get { return this.m_DebugCharaViewGameObject; }
	}

	public Vector2 LastDragDelta { get { return this.m_last_drag_delta; } }
	public Vector2 LastTouchPos { get { return this.m_last_touch_pos; } }


	void OnClick()
	{
		m_last_touch_pos = UICamera.currentTouch.pos;
		// DontRequireReceiver means no error is raised if the view has no OnButtonCloseList
		// method. m_DebugCharaViewGameObject must be set, in the Inspector or through
		// ParentGameObject, or this line throws NullReferenceException.
		m_DebugCharaViewGameObject.SendMessage("OnButtonCloseList", this.gameObject,SendMessageOptions.DontRequireReceiver);
		Debug.Log("Click");
	}
	void OnPress(bool isDown)
	{
		this.m_last_touch_pos = UICamera.currentTouch.pos;
		if (isDown)
		{
			Debug.Log("Press");
		}
		else
		{
			Debug.Log("Press");
		}
	}
}
