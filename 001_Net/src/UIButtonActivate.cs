using UnityEngine;

/// <summary>
/// Simple script that allows you to link one object's active state to the button.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
	/// <summary>
	/// A null target makes clicks do nothing. Every click applies state; the object is not toggled.
	/// </summary>
	public GameObject target;
	public bool state = true;

	/// <summary>
	/// Mouse or touch event.
	/// </summary>

	void OnClick () { if (target != null) NGUITools.SetActive(target, state); }
}
