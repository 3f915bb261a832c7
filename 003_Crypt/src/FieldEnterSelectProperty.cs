/*
 * Holds the scene references for the two-map selection and sets up its controller on Awake.
 */
using UnityEngine;

public class FieldEnterSelectProperty : MonoBehaviour
{
	/// @brief オブジェクト登録
	[SerializeField]
	public UIPanel 				PanelCommon			= null;
	[SerializeField]
	public UIPanel 				PanelSelect			= null;
	[SerializeField]
	public MenuCommonButton		ButtonMap01			= null;
	[SerializeField]
	public MenuCommonButton		ButtonMap02			= null;
	[SerializeField]
	public GameObject			BalloonStory01		= null;
	[SerializeField]
	public GameObject			BalloonQuest01		= null;
	[SerializeField]
	public GameObject			BalloonStory02		= null;
	[SerializeField]
	public GameObject			BalloonQuest02		= null;
	[SerializeField]
	public UILabelGradation		LabelMapName01		= null;
	[SerializeField]
	public UILabelGradation		LabelMapName02		= null;
	[SerializeField]
	public Vector2				SlideOffset			= Vector2.zero;

	/// @brief Awake
	private void Awake()
	{
		this.gameObject.AddComponent<FieldEnterSelect>().Property = this;
		// OnAwake on FieldEnterSelect runs now that main is assigned, and DontRequireReceiver
		// avoids an error if nothing handles it. This component is then disabled, leaving the
		// added controller active.
		this.SendMessage( "OnAwake", SendMessageOptions.DontRequireReceiver );
		this.enabled = false;
	}
}
