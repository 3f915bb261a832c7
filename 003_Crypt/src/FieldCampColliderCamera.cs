/*
 * Forwards this object's trigger contacts to a settable callback: enter and stay report the
 * collider with false, exit with true, and nothing happens while no callback is set.
 */
using UnityEngine;

public class FieldCampColliderCamera : MonoBehaviour
{
	public System.Action<Collider, bool> CallbackHitTriggerCollider;

	void OnTriggerEnter(Collider _hit_collider)
	{
		if(CallbackHitTriggerCollider != null)
		{
			CallbackHitTriggerCollider(_hit_collider, false);
		}
	}

	void OnTriggerStay(Collider _hit_collider)
	{
		if(CallbackHitTriggerCollider != null)
		{
			CallbackHitTriggerCollider(_hit_collider, false);
		}
	}

	void OnTriggerExit(Collider _hit_collider)
	{
		if(CallbackHitTriggerCollider != null)
		{
			CallbackHitTriggerCollider(_hit_collider, true);
		}
	}
}
