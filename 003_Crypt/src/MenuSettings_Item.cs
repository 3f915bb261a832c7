/*
 * Holds the settings item data passed to Setup so other code can read it back through ItemData;
 * the value stays at its default until Setup runs.
 */
using UnityEngine;

public class MenuSettings_Item : MonoBehaviour
{
	/*==========================================================================================
	 * Member Variable
	 *==========================================================================================*/
	private MenuSettings.ItemData m_item_data;
	
	
	/*==========================================================================================
	 * Property Variable
	 *==========================================================================================*/
	public MenuSettings.ItemData ItemData
	{
		get { return m_item_data; }
	}
	
	
	public void Setup( MenuSettings.ItemData _item_data )
	{
		m_item_data = _item_data;
	}
}
