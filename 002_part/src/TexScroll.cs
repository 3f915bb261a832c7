using System;
using UnityEngine;

[Serializable]
public partial class TexScroll : MonoBehaviour
{
	public float scrollSpeedY;
	public float scrollSpeedX;

	public TexScroll()
	{
		scrollSpeedY = 0.01f;
		scrollSpeedX = 0.01f;
	}

	public virtual void FixedUpdate()
	{
		var num = Time.time * scrollSpeedY;
		var num2 = Time.time * scrollSpeedX;
		// Offset is recomputed from Time.time, so it never accumulates; the speeds are in texture
		// widths per second.
		renderer.material.mainTextureOffset = new Vector2(num2 % 1f, num % 1f);
	}

	public virtual void Main()
	{
	}
}
