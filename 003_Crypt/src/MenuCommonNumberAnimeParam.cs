/*
 * Groups the number part to animate, its sprites and the object that receives callbacks.
 */
using UnityEngine;

public struct MenuCommonNumberAnimeParam
{
	public MenuCommonNumber	owner;			// アニメさせるパーツのMenuObject
	public UISprite[]		spr_list;
	public GameObject		listener;		// コールバックを送る相手
};
