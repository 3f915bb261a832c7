/*
 * Rotates the object each frame about whichever local axes are enabled, each at its own speed in
 * degrees per second.
 */
using System;
using UnityEngine;

[Serializable]
public partial class EffectRotAnime : MonoBehaviour
{
	public bool x_rot;
	public bool y_rot;
	public bool z_rot;
	public float x_rotSpeed;
	public float y_rotSpeed;
	public float z_rotSpeed;
	private float x_rotValue;
	private float y_rotValue;
	private float z_rotValue;

	public EffectRotAnime()
	{
		x_rotSpeed = 50;
		y_rotSpeed = 50;
		z_rotSpeed = 50;
	}

	public virtual void Update()
	{
		var flag = true;
		if (x_rot == flag) x_rotValue = Time.deltaTime * x_rotSpeed;
		if (y_rot == flag) y_rotValue = Time.deltaTime * y_rotSpeed;
		if (z_rot == flag) z_rotValue = Time.deltaTime * z_rotSpeed;
		// Example: at speed 50 and a 0.02-second frame, an enabled axis turns 1 degree that frame.
		gameObject.transform.Rotate(x_rotValue, y_rotValue, z_rotValue);
	}

	public virtual void Main()
	{
	}
}
