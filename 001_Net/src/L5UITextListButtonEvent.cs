/*
 * Forwards click, press and drag events received on this object to the GameObject in
 * m_L5UITextListGameObject via SendMessage, passing this object as the argument so the receiver
 * can tell which button fired. Before each message it stores the UI camera's current touch
 * position or the drag delta, so the receiver can read LastTouchPos or LastDragDelta from the
 * sender during the same callback. A receiver without the method is tolerated.
 */
using UnityEngine;


/************************************************************************
 *
 *   描画するためのイベント処理
 *
 *
 ************************************************************************/
public class L5UITextListButtonEvent : MonoBehaviour
{
    /// <summary>
    /// Target of every forwarded message; set it in the inspector or through ParentGameObject
    /// before events arrive, because the handlers use it without a null check.
    /// </summary>
    [SerializeField] private GameObject m_L5UITextListGameObject = null;
    private Vector2 m_last_drag_delta = Vector2.zero;
    private Vector2 m_last_touch_pos = Vector2.zero;

    //-------------------------------------------------

    public GameObject ParentGameObject
    {
        set
        {
            m_L5UITextListGameObject = value;
        }
        get
        {
            return m_L5UITextListGameObject;
        }
    }

    public Vector2 LastDragDelta
    {
        get
        {
            return m_last_drag_delta;
        }
    }

    public Vector2 LastTouchPos
    {
        get
        {
            return m_last_touch_pos;
        }
    }

    //-------------------------------------------------

    private void OnClick()
    {
        m_last_touch_pos = UICamera.currentTouch.pos;
        m_L5UITextListGameObject.SendMessage("OnClick", gameObject, SendMessageOptions.DontRequireReceiver);
    }

    private void OnPress( bool isDown )
    {
        m_last_touch_pos = UICamera.currentTouch.pos;
        // A press sends OnPressDown and a release sends OnPressUp, each after the position is
        // updated.
        if( isDown )
        {
            m_L5UITextListGameObject.SendMessage("OnPressDown", gameObject, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            m_L5UITextListGameObject.SendMessage("OnPressUp", gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void OnDrag( Vector2 delta )
    {
        // Stored before sending so a receiver reading LastDragDelta sees this drag's delta.
        m_last_drag_delta = delta;
        m_L5UITextListGameObject.SendMessage("OnDrag", gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
