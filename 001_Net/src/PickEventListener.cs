/*
 * Relays NGUI touch callbacks from this object to the manager GameObject with SendMessage. It
 * passes itself, so the receiver can read the last touch position, the drag delta and the
 * accumulated drag length. A press-down sends "OnTouch" and each drag step sends "OnScratch".
 * Clicks only update the position. No receiver is required.
 */
using UnityEngine;

public class PickEventListener : MonoBehaviour {

	#region 変数
	[SerializeField]
	private GameObject		m_PickManager;					// Touchイベント.
	#endregion

	#region プロパティ
	// Touchイベント.
	public GameObject ParentGameObject {
		get { return m_PickManager; }
		set { m_PickManager = value; }
	}

	/// <summary>
	/// ドラッグの差分値量を取得する.
	/// </summary>
	public Vector2 LastDragDelta
	{
		get{ return m_last_drag_delta; }	
	}
	/// <summary>
	/// 最後に触ったタッチ座標.
	/// </summary>
	public Vector2 LastTouchPos
	{
		get{ return m_last_touch_pos; }
	}

	public float DeltaValue {
		get { return m_delta_value; }
		set { m_delta_value = value; }	
	}
	#endregion

	#region プライベート変数
	private Vector2 m_last_drag_delta;
	private Vector2 m_last_touch_pos;
	private float m_delta_value;
	#endregion

	#region プライベートメソッド
	private void OnClick() {
		m_last_touch_pos = UICamera.currentTouch.pos;
    }

	private void OnPress( bool isDown ) {
		if ( isDown ) {
			m_last_touch_pos = UICamera.currentTouch.pos;
			m_PickManager.SendMessage( "OnTouch", this, SendMessageOptions.DontRequireReceiver );
		}
	}

	// ドラッグされているとき.
	private void OnDrag( Vector2 delta ) {
		m_last_touch_pos = UICamera.currentTouch.pos;
		m_last_drag_delta = delta;
		// Total drag length builds up across all drags, and only the DeltaValue setter resets it.
		// For example, drag deltas (3,4) then (6,8) give 5 + 10 = 15.
		m_delta_value += m_last_drag_delta.magnitude;
		m_PickManager.SendMessage( "OnScratch", this, SendMessageOptions.DontRequireReceiver );
	}
	#endregion
}
