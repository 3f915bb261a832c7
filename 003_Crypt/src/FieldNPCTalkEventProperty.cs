/*
 * Holds the NPC talk scene's Inspector references (event root, camera, start and end camera
 * transforms, model anchor, fade texture) behind read-only properties. Awake puts a
 * FieldNPCTalkEvent on the same object and passes this component to it as Property, which its
 * Initialize and Play read.
 */
using UnityEngine;

public class FieldNPCTalkEventProperty : MonoBehaviour
{
	#region serialize member

	[SerializeField]
	private GameObject m_EventRoot = null;
	[SerializeField]
	private Camera m_Camera = null;
	[SerializeField]
	private Transform m_TransCameraInit = null;
	[SerializeField]
	private Transform m_TransCameraTo = null;
	[SerializeField]
	private Transform m_ModelTrans = null;
	[SerializeField]
	private UITexture m_FadeTexture = null;

	#endregion

	#region property

	public GameObject	EventRoot		{ get { return m_EventRoot; } }
	public Camera		MainCamera		{ get { return m_Camera; } }
	public Transform	FromCameraTrans	{ get { return m_TransCameraInit; } }
	public Transform	ToCameraTrans	{ get { return m_TransCameraTo; } }
	public Transform	ModelTrans		{ get { return m_ModelTrans; } }
	public UITexture	FadeTex			{ get { return m_FadeTexture; } }
	#endregion

	#region method

	/*===========================================================================*/
	private void Awake()
	{
		FieldNPCTalkEvent script = GameManager.AddComponentNoDuplication<FieldNPCTalkEvent>(this.gameObject);
		script.Property = this;
	}

	#endregion
}
