/*
 * Tumbles the object, turning 40 degrees per second about X and 60 about Y.
 */
using System;
using UnityEngine;

[Serializable]
public class dice_AutoRotXY : MonoBehaviour
{
	public dice_AutoRotXY()
	{
	}

	public virtual void Update()
	{
		transform.Rotate(40 * Time.deltaTime, 60 * Time.deltaTime, 0);
	}

	public virtual void Main()
	{
	}
}
