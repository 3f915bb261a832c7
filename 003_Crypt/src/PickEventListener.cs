/*
 * Relays NGUI press and drag events from this object to the object in m_PickManager via
 * SendMessage. It passes itself as the argument, so the receiver can read the last touch position,
 * the last drag delta and the accumulated drag distance.
 */
using UnityEngine;

public class PickEventListener : MonoBehaviour {

	[SerializeField]
	private GameObject			m_PickManager;

	//ドラッグしている情報
	private Vector2 m_last_drag_delta;

	//タッチしている情報
	private Vector2 m_last_touch_pos;

	//このイベントリスナーが持つ数値
	private float m_delta_value;

	public GameObject	ParentGameObject{
		set{
			m_PickManager = value;
		}
		get{
			return m_PickManager;
		}
	}

	public Vector2 LastDragDelta{
		get{
			return m_last_drag_delta;
		}
	}

	public Vector2 LastTouchPos{
		get{
			return m_last_touch_pos;
		}
	}

	public float DeltaValue{
		set{
			m_delta_value = value;
		}
		get{
			return m_delta_value;
		}
	}



	void OnClick()
	{
		m_last_touch_pos = UICamera.currentTouch.pos;
	}

	void OnPress( bool isDown )
	{
		if (isDown)
		{
			//押されたらここを呼ぶ。
			m_last_touch_pos = UICamera.currentTouch.pos;

			// m_PickManager must be assigned, in the inspector or through ParentGameObject, before
			// the first press; DontRequireReceiver only covers a missing OnTouch handler.
			m_PickManager.SendMessage("OnTouch", this, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnDrag( Vector2 delta  )
	{
		//触っている座標を記録
		m_last_touch_pos = UICamera.currentTouch.pos;

		//0になる時もあるので最後に引っ張られた差分を記録する
		m_last_drag_delta = delta;

		// DeltaValue sums drag lengths, for example drags of (3,4) then (0,5) give 10. It is not
		// reset here; callers reset it through the setter.
		m_delta_value += m_last_drag_delta.magnitude;

		//ドラッグされたらここを呼ぶ
		m_PickManager.SendMessage("OnScratch", this, SendMessageOptions.DontRequireReceiver);
	}

	
}
