/*
 * Holds the scene references for the stone-level menu and creates its controller.
 */
using UnityEngine;

public class FieldDaimasekiMenuProperty : MonoBehaviour
{
	/// @brief オブジェクト登録
	[SerializeField]
	public UIPanel 			CommonPanel			= null;
	[SerializeField]
	public UIPanel 			DragPanel			= null;
	[SerializeField]
	public UIPanel 			BackPanel			= null;
	[SerializeField]
	public UIPanel 			CheckPanel			= null;
	[SerializeField]
	public GameObject		InfoWin				= null;		// 現時点のみ、window.ntに入ってしまっている
	[SerializeField]
	public GameObject		ButtonCansel		= null;
	[SerializeField]
	public FieldDaimasekiMenu.Node		NodeTemplate	= null;
	[SerializeField]
	public GameObject		NodeParent			= null;
	[SerializeField]
	public MenuCommonConveyor		Conveyor			= null;
	[SerializeField]
	public GameObject		Scroll				= null;
	[SerializeField]
	public Vector3 			Collision			= Vector3.zero;
	
	/// @brief Awake
	private void Awake()
	{
		// Adds FieldDaimasekiMenu to this object and hands it these references, so its main field
		// is set from Awake onward.
		this.gameObject.AddComponent<FieldDaimasekiMenu>().Property = this;
	}
}
