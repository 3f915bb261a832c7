/*
 * Scrolls the main texture offset in X and Y from total elapsed time, recomputed on each fixed
 * timestep.
 */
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
		var offsetY = Time.time * scrollSpeedY;
		var offsetX = Time.time * scrollSpeedX;
		// Modulo keeps each offset within 0 to 1 for positive speeds.
		renderer.material.mainTextureOffset = new Vector2(offsetX % 1f, offsetY % 1f);
	}

	public virtual void Main()
	{
	}
}
