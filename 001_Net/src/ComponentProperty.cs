/*
 * On Awake, resolves a component type from a name, finds or adds that component on the same
 * GameObject, sends it this object through SetProperty and then OnAwake, and disables itself.
 * GetMainComponent returns that component as the requested type, or null.
 */
using System;
using Common;
using UnityEngine;

public class ComponentProperty : MonoBehaviour
{
    [SerializeField] string m_ComponentName = string.Empty;

    private Component m_comp;

    void Awake()
    {
        Type c_type = Common.Utility.GetTypeNoDependOnDLL(MainComponentName);
        if (c_type == null)
        {
            Debug.LogError("Found Component !! => [" + MainComponentName + "]");
            return;
        }

        m_comp = gameObject.GetComponent(c_type);

        if (m_comp == null)
        {
            m_comp = gameObject.AddComponent(c_type);
        }

        m_comp.SendMessage("SetProperty", this, SendMessageOptions.DontRequireReceiver);
        m_comp.SendMessage("OnAwake", SendMessageOptions.DontRequireReceiver);
        enabled = false;
    }

    /// <summary>
    /// Virtual, so a subclass can supply the type name in place of the serialized field.
    /// </summary>
    public virtual string MainComponentName
    {
        get { return m_ComponentName; }
    }

    public TValue GetMainComponent<TValue>() where TValue : Component
    {
        return m_comp as TValue;
    }
}
