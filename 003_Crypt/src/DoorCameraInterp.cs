/*
 * Moves its own transform in local space from a captured start pose to a captured target pose over
 * a set time, then removes itself. Callers set the two poses with SetFromParam and SetToParam
 * before StartInterp, since the fields otherwise hold a zero position, an identity rotation and a
 * zero scale. LateUpdate advances the blend each frame. Once IsEnd becomes true, by auto-end or
 * from outside, the next Update destroys the component.
 */
using UnityEngine;

public class DoorCameraInterp : MonoBehaviour
{
    void Update()
    {
        if (m_IsEnd)
        {
            // GetComponent returns the first DoorCameraInterp on this GameObject, which is this
            // one when only one is attached.
            DoorCameraInterp camInterp = this.gameObject.GetComponent <DoorCameraInterp>();
            if (camInterp)
            {
                Destroy(camInterp);
            }
        }
    }

    private bool            m_IsStart = false;
    private bool            m_IsAutoEnd = false;

    private bool            m_IsEnd = false;

    private float           m_CountSec = 0;
    private float           m_DulationSec = 0;

    private Vector3         m_ToPos         = Vector3.zero;
    private Quaternion      m_ToRot         = Quaternion.identity;
    private Vector3         m_ToScl         = Vector3.zero;

    private Vector3         m_FrmPos        = Vector3.zero;
    private Quaternion      m_FrmRot        = Quaternion.identity;
    private Vector3         m_FrmScl        = Vector3.zero;

    public bool IsEnd { 
        get { 
            return m_IsEnd; 
        }

        set{
            m_IsEnd = value;
        }
    }

    public Vector3 FromPos
    { get { return m_FrmPos; } }

    public Quaternion FromRot
    { get { return m_FrmRot; } }

    public Vector3 FromScl
    { get { return m_FrmScl; } }

    public Vector3 ToPos
    { get { return m_ToPos; } }

    public Quaternion ToRot
    { get { return m_ToRot; } }

    public Vector3 ToScl
    { get { return m_ToScl; } }

    public void SetToParam(Transform _transTo)
    {
        m_ToPos = _transTo.localPosition;
        m_ToRot = _transTo.localRotation;
        m_ToScl = _transTo.localScale;
    }

    public void SetFromParam(Transform _transFrom)
    {
        m_FrmPos = _transFrom.localPosition;
        m_FrmRot = _transFrom.localRotation;
        m_FrmScl = _transFrom.localScale;
    }

    public bool StartInterp(float _dulationSec, bool _isAutoEnd = true)
    {
        m_IsStart = true;
        m_IsEnd = false;

        m_IsAutoEnd = _isAutoEnd;
        // The counter starts at one frame's delta, so the first LateUpdate is already one frame
        // into the blend.
        m_CountSec = Time.deltaTime;
        m_DulationSec = _dulationSec;

        return true;
    }

    void Start()
    {
    }

    void LateUpdate()
    {
        if (m_IsStart && !m_IsEnd)
        {
            if (m_CountSec < m_DulationSec)
            {
                // Example: a duration of 1 s at 0.25 s per frame gives ratios 0.25, 0.5 and 0.75,
                // then the counter reaches 1 and the else branch snaps to the target; a duration
                // of 0 skips blending and snaps at once.
                float       ratio = m_CountSec / m_DulationSec;

                transform.localPosition = Vector3.Lerp (m_FrmPos, m_ToPos, ratio);
                transform.localRotation = Quaternion.Slerp (m_FrmRot, m_ToRot, ratio);
                transform.localScale    = Vector3.Lerp (m_FrmScl, m_ToScl, ratio);
            }
            else
            {
                transform.localPosition = m_ToPos;
                transform.localRotation = m_ToRot;
                transform.localScale    = m_ToScl;
                // Without auto-end, the target pose is rewritten every frame until IsEnd is set
                // from outside.
                if ( m_IsAutoEnd )
                    m_IsEnd             = true;
            }

            m_CountSec += Time.deltaTime;
        }
    }
}
