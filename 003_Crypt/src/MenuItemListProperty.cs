/*
 * Holds the atlases, fonts, panels and widgets for an item list menu, set in the inspector. On
 * Awake it adds a MenuItemList, gives it this object as its Property, sends OnAwake to this
 * GameObject, then disables itself so it only carries data.
 */
using UnityEngine;
public class MenuItemListProperty : MonoBehaviour
{
	[SerializeField] public UIAtlas AtlasItemStatus;
	[SerializeField] public UIAtlas AtlasItemWin;

	[SerializeField] public UIFont FontSkip;
	[SerializeField] public UIFont FontRodin;

	[SerializeField] public UIPanel PanelBack;
	[SerializeField] public UIPanel PanelDrag;
	[SerializeField] public UIPanel PanelFront;
	[SerializeField] public MenuCommonConveyor Conveyor;
	[SerializeField] public UILabelGradation LabelTitle;
	[SerializeField] public UILabelGradation LabelCansel;
	[SerializeField] public GameObject Separator;
	
	[SerializeField] public UIScrollBar ScrollBar;
	[SerializeField] public GameObject ScrollButton;
	
	void Awake()
	{
		MenuItemList component = this.gameObject.AddComponent<MenuItemList>();
		component.Property = this;
		// Property is assigned before the message goes out, so any OnAwake receiver on this object
		// can already read it; DontRequireReceiver means no error when nothing handles it.
		this.gameObject.SendMessage("OnAwake", SendMessageOptions.DontRequireReceiver);
		
		this.enabled = false;
	}
}
