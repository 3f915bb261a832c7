/*
 * Declares an empty MonoBehaviour type and bit flags for adding items.
 */
using UnityEngine;

public class ScreenChanger : MonoBehaviour
{
}

public enum ADD_ITEM_ATTR_BIT : int
{
	NONE				= 0,
	NEW_NODE			= (1<<0),
	DISABLE_INIT_ESKILL	= (1<<1),
	BANK				= (1<<2),

	/// <summary>
	/// No flags are set by default.
	/// </summary>
	DEFAULT				= NONE,
}
