/*
 * Slides the menu and a player-centre transform in opposite directions in response to horizontal
 * swipes in the lower quarter of the screen. The position is a rate in steps of 1 between -1 and
 * 1. A swipe sets the target rate, and Update eases the current rate toward it, moving both
 * transforms.
 */
using UnityEngine;

/// <summary>
/// 画面下部の横スワイプでメニューとキャラ位置を左右に移動させるスクリプト.
/// </summary>
public class MenuStatus : MonoBehaviour
{
	public Transform ctrlPlayerCenter;

	private float	nowMoveRate;
	private float	nextMoveRate;
	private float	baseOffset;
	public float	moveTime = 0.3f;
	public float	menuMoveVal = 1.0f;
	public float	charaMoveVal = 5.0f;

	
	private void Start()
	{
		nowMoveRate = 0.0f;
		nextMoveRate = 0.0f;
		if (ctrlPlayerCenter != null) {
			Vector3 tmpLP = ctrlPlayerCenter.localPosition;
			baseOffset = tmpLP.x;
		}
	}
	
	private void Update()
	{
		// Swipes are read only while no move is in progress; a delta over 5 units to the right
		// lowers the target by 1 and one to the left raises it, never past -1 or 1.
		if (nowMoveRate == nextMoveRate && InputTouch.GetTouchCount() > 0) {
			Vector2 tmpTouchPos = InputTouch.GetTouchPos(0);
			tmpTouchPos.y /= Screen.height;
			if (tmpTouchPos.y < 0.25f) {	// 下25%の範囲で.
				tmpTouchPos = InputTouch.GetTouchDeltaPos(0);
				if (tmpTouchPos.x > 5.0f) {
					if (nowMoveRate > -1.0f) {
						nextMoveRate = nowMoveRate - 1.0f;
					}
				}
				else if(tmpTouchPos.x < -5.0f) {
					if (nowMoveRate < 1.0f) {
						nextMoveRate = nowMoveRate + 1.0f;
					}
				}
			}
		}
		if (nowMoveRate != nextMoveRate) {
			// The rate changes by 1 per moveTime seconds, so with moveTime 0.3 one step takes 0.3
			// seconds, and it is clamped at the target.
			float addVal = Time.deltaTime / moveTime;
			if (nextMoveRate < nowMoveRate) {
				nowMoveRate -= addVal;
				if (nowMoveRate < nextMoveRate) {
					nowMoveRate = nextMoveRate;
				}
			}
			else {
				nowMoveRate += addVal;
				if (nowMoveRate > nextMoveRate) {
					nowMoveRate = nextMoveRate;
				}
			}
			Vector3 tmpLP = transform.localPosition;
			tmpLP.x = -nowMoveRate * menuMoveVal;
			transform.localPosition = tmpLP;
			
			if (ctrlPlayerCenter != null) {
				Vector3 tmpLPctrl = ctrlPlayerCenter.localPosition;
				// Example: rate 1, menuMoveVal 1, charaMoveVal 5 and a base x of 2 put the menu at
				// x -1 and the character at x 7.
				tmpLPctrl.x = nowMoveRate * charaMoveVal + baseOffset;
				ctrlPlayerCenter.localPosition = tmpLPctrl;
			}
		}
	}
}
