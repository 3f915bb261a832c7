/*
 * Holds the inspector-set menu list and, on Awake, adds a TitleChangeScript component if the
 * object lacks one.
 */
using UnityEngine;

public class TitleChange : MonoBehaviour
{
	[SerializeField] private TitleChangeMenuList m_menuList = null; 

	public TitleChangeMenuList MenuList { get { return m_menuList; } } 

	void Awake()
	{
		TitleChangeScript script = GetComponent<TitleChangeScript>();
		if (script == null)
		{
			gameObject.AddComponent<TitleChangeScript>();
		}
	}
}
