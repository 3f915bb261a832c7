/*
 * Exposes two inspector-set names, an object name and an attach point name, read-only.
 */
using UnityEngine;

public class EventAttach : MonoBehaviour
{
	public string AttachObjName
	{
		get
		{
			return m_attachObjName;
		}
	}

	public string AttachNullName
	{
		get
		{
			return m_attachNullName;
		}
	}

	[SerializeField] string m_attachObjName;
	[SerializeField] string m_attachNullName;
}
