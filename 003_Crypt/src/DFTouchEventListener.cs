/*
 * Forwards a press on this object to the referenced object's OnTouch handler and records the touch
 * position so that handler can read it through LastTouchPos.
 */
using UnityEngine;

public class DFTouchEventListener : MonoBehaviour
{
	[SerializeField]
	GameObject m_DropFever;
	
    private Vector2 m_last_touch_pos;
    private bool m_is_enable_touch = true;
    
    public Vector2 LastTouchPos { get{ return this.m_last_touch_pos; } }

	void Update()
	{
		// Re-arming here in Update means at most one press is passed on between consecutive
		// frames.
		if( !this.m_is_enable_touch ) {
            this.m_is_enable_touch = true;
        }
	}
	
	void OnPress(bool isDown)
	{
        if( isDown && this.m_is_enable_touch ) {
            this.m_is_enable_touch = false;
            this.m_last_touch_pos = UICamera.currentTouch.pos;
            m_DropFever.SendMessage("OnTouch", this, SendMessageOptions.DontRequireReceiver);
        }
	}
}
