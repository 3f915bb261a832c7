/*
 * Slowly turns the object about its own Y axis at 1.5 degrees per second.
 */
using System;
using UnityEngine;

[Serializable]
public class AutoRotY_cloud : MonoBehaviour
{
	public AutoRotY_cloud()
	{
	}

	public virtual void Update()
	{
		transform.Rotate(0, 1.5f * Time.deltaTime, 0);
	}

	public virtual void Main()
	{
	}
}
