/*
 * Draws a segment between two arbitrary GameObjects and remembers the FieldToolLine it belongs to.
 * Its Update does nothing, so the placement is only recomputed by Setup or by an explicit
 * UpdateLine call.
 */
using UnityEngine;

public class FieldToolRouteLine : MonoBehaviour {

    private static readonly Vector3 m_axis_dir = new Vector3(0.0f, 0.0f, 1.0f);

    [SerializeField]
    private FieldToolLine m_Line;
    [SerializeField]
    private GameObject[] m_Points = new GameObject[2];

    public FieldToolLine        Line   { get { return m_Line; } }
    public GameObject[]         Points { get { return m_Points; } }


    void Update()
    {
    }

    public void UpdateLine()
    {
        if (m_Points.Length < 2)
        {
            return;
        }
        if (m_Points[0] == null || m_Points[1] == null)
        {
            return;
        }


        Transform tr_pt1 = m_Points[0].gameObject.transform;
        Transform tr_pt2 = m_Points[1].gameObject.transform;

        // Uses the same rotation, x-scale and midpoint math as FieldToolLine.UpdateLine. Because
        // it reads localPosition, the result lines up only when both endpoints and this object
        // share one parent space.
        Vector3 v = tr_pt2.localPosition - tr_pt1.localPosition;
        Vector3 n = v.normalized;
        float dist = Vector3.Distance(Vector3.zero, v);

        float ang = Mathf.Atan2(n.y, n.x);
        Quaternion rot = Quaternion.AngleAxis(ang*Mathf.Rad2Deg, m_axis_dir);
        gameObject.transform.localRotation = rot;

        Vector3 scl = gameObject.transform.localScale;
        scl.x = dist;
        gameObject.transform.localScale = scl;

        Vector3 pos = tr_pt1.localPosition + n * dist * 0.5f;
        gameObject.transform.localPosition = pos;
    }

    public void Setup(FieldToolLine _line, GameObject _route_point1, GameObject _route_point2)
    {
        m_Line = _line;
        m_Points[0] = _route_point1;
        m_Points[1] = _route_point2;
        UpdateLine();
    }
}
