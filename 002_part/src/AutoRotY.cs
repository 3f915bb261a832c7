/*
 * Spins the object about its own Y axis, 30 degrees per second.
 */
using System;
using UnityEngine;

[Serializable]
public class AutoRotY : MonoBehaviour
{
	public AutoRotY()
	{
	}

	public virtual void Update()
	{
		transform.Rotate(0, 30 * Time.deltaTime, 0);
	}

	public virtual void Main()
	{
	}
}
