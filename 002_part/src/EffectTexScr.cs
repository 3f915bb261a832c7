/*
 * Scrolls two UV sets of the object's shared material by writing tiling-and-offset vectors every
 * frame. Each U or V offset advances only while its flag is set, and wraps with modulo.
 */
using System;
using UnityEngine;

[Serializable]
public partial class EffectTexScr : MonoBehaviour
{
	public bool u_scr;
	public float u_scrollSpeed;
	public bool v_scr;
	public float v_scrollSpeed;
	public bool u_scr_2;
	public float u_scrollSpeed_2;
	public bool v_scr_2;
	public float v_scrollSpeed_2;
	private float u_offset;
	private float v_offset;
	private float u_offset_2;
	private float v_offset_2;

	public EffectTexScr()
	{
		u_scr = true;
		u_scrollSpeed = 0.25f;
		v_scr = true;
		v_scrollSpeed = 0.25f;
	}

	public virtual void Update()
	{
		var flag = true;
		if (u_scr == flag)
		{
			u_offset += Time.deltaTime * u_scrollSpeed;
			// Modulo keeps the offset under 1 in size; at speed 0.25 it wraps every four seconds.
			u_offset %= 1;
		}

		if (v_scr == flag)
		{
			v_offset += Time.deltaTime * v_scrollSpeed;
			v_offset %= 1;
		}

		if (u_scr_2 == flag)
		{
			u_offset_2 += Time.deltaTime * u_scrollSpeed_2;
			u_offset_2 %= 1;
		}

		if (v_scr_2 == flag)
		{
			v_offset_2 += Time.deltaTime * v_scrollSpeed_2;
			v_offset_2 %= 1;
		}

		// Tiling stays at 1,1. Writing to the shared material changes every renderer that uses
		// that material.
		gameObject.renderer.sharedMaterial.SetVector("_UV0_ST", new Vector4(1, 1, u_offset, v_offset));
		gameObject.renderer.sharedMaterial.SetVector("_UV1_ST", new Vector4(1, 1, u_offset_2, v_offset_2));
	}

	public virtual void Main()
	{
	}
}
