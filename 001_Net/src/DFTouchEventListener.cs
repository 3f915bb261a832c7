/*
 * Forwards a press to the serialized object as an OnTouch message carrying this listener,
 * recording the touch position first and accepting at most one press until the next Update
 * re-enables touch.
 */
using UnityEngine;

/// <summary>
/// タッチイベント（コールバック用）
/// </summary>
public class DFTouchEventListener : MonoBehaviour
{
	/// <summary>
	/// 最後にタッチした場所
	/// </summary>
	public Vector2 LastTouchPos
	{ 
		get { return m_last_touch_pos; } 
	}

    [SerializeField]
	GameObject m_DropFever;

	Vector2 m_last_touch_pos;		//前回押下時のタッチ座標
	bool m_is_enable_touch = true;

    void Update()
    {
		if( ! m_is_enable_touch ){ 
			m_is_enable_touch = true;
		}
    }

	void OnPress( bool isDown )
	{
	        
		if( isDown && m_is_enable_touch ) 
		{
			m_is_enable_touch = false;
			m_last_touch_pos = UICamera.currentTouch.pos;
			m_DropFever.SendMessage( "OnTouch", this , SendMessageOptions.DontRequireReceiver );
		}
	}
}
