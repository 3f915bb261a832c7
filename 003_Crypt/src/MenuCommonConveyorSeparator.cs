/*
 * Pairs an object index with the GameObject that shows it.
 */
using UnityEngine;


/// <summary>
/// コンベアセパレータ.
/// </summary>
public class MenuCommonConveyorSeparator
{
	[SerializeField]
	public int ObjectIndex = 0;
	[SerializeField]
	public GameObject ViewGameObject = null;
}
