/*
 * Holds a conveyor slot's object index, position and offset. While Active, it copies their sum
 * into the local position each frame; Awake starts it inactive with index -1.
 */
using UnityEngine;
using System;


/// <summary>
/// コンベアノード.
/// </summary>
public class MenuCommonConveyorNode : MonoBehaviour
{
	[SerializeField]
	public int ObjectIndex = 0;
	[SerializeField]
	public bool Active {get; set;}
	
	public Vector2 Position = Vector2.zero;
	public Vector2 Offset = Vector2.zero;

	void Awake()
	{
		Active = false;
		ObjectIndex = -1;
	}
	void Update()
	{
		if(Active == false)
			return;

		var pos = new Vector3(Position.x + Offset.x, Position.y + Offset.y, 0f);
		// Writes the transform only when the summed position has changed.
		if(pos.Equals(transform.localPosition) == false)
			transform.localPosition = pos;
	}

	public void ForceUpdate()
	{
		// Applies the position at once, but still does nothing while Active is false.
		Update();
	}

	public float GetX()
	{
		return Position.x + Offset.x;
	}
	public float GetY()
	{
		return Position.y + Offset.y;
	}
}
