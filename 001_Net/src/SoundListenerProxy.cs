/*
 * Makes sure its game object has an enabled CriAtomListener on Awake, adding one or enabling the
 * existing one.
 */
using UnityEngine;

public class SoundListenerProxy : MonoBehaviour
{
	private void Awake()
	{
		CriAtomListener criAtomListener = base.gameObject.GetComponent<CriAtomListener>(); ;
		if (criAtomListener == null)
		{
			base.gameObject.AddComponent<CriAtomListener>();
		}
		else if (!criAtomListener.enabled)
		{
			criAtomListener.enabled = true;
		}
	}
}
