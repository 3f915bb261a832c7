/*
 * Forwards the click, press and drag events this object receives to the MenuDrag's object by
 * SendMessage. This lets another collider drive the drag. Events are dropped while this component
 * is disabled or has no MenuDrag.
 */
using UnityEngine;

public class MenuDragEvent : MonoBehaviour
{
    [SerializeField] private MenuDrag m_Drag = null;

    public MenuDrag Drag
    {
        get { return m_Drag; }
        set { m_Drag = value; }
    }

    public bool IsClickable
    {
        // Reports false when no MenuDrag is assigned.
        get{ return (m_Drag != null) ? m_Drag.IsClickable : false; }
    }

    private void OnClick()
    {
        if (!enabled) { return; }

        if (m_Drag != null) {
            m_Drag.gameObject.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
        }
    }
    
    private void OnPress(bool _press)
    {
        if (!enabled) { return; }
    
        if (m_Drag != null) {
            m_Drag.gameObject.SendMessage("OnPress", _press, SendMessageOptions.DontRequireReceiver);
        }
    }
    
    private void OnDrag(Vector2 _delta)
    {
        if (!enabled) { return; }

        if (m_Drag != null) {
            m_Drag.gameObject.SendMessage("OnDrag", _delta, SendMessageOptions.DontRequireReceiver);
        }
    }
}
