/*
 * Represents an intermediate point on a FieldToolLine and refreshes its previous and next
 * neighbours from the line every frame. Setup registers the point with the line, then places it
 * halfway between its neighbours; neighbours at (0,0) and (4,2) put it at (2,1).
 */
using UnityEngine;

public class FieldToolRoutePoint : MonoBehaviour {

    [SerializeField]
    private FieldToolLine       m_Line;
    [SerializeField]
    private GameObject          m_Prev;
    [SerializeField]
    private GameObject          m_Next;


    public FieldToolLine        Line       { get { return m_Line; } }
    public GameObject           PrevObject { get { return m_Prev; } }
    public GameObject           NextObject { get { return m_Next; } }



    void Update()
    {
        UpdateRoute();
	}

    public void UpdateRoute()
    {
        if(m_Line == null)
        {
            return;
        }
        GameObject[] tmp_connect = m_Line.SearchRouteConnectPoint(this);
        // Null means the line found this point at an end index or could not find it by name, and
        // the stored neighbours are left as they were.
        if(tmp_connect == null)
        {
            return;
        }

        if(tmp_connect[0] != null)
        {
            m_Prev = tmp_connect[0].gameObject;
        }
        else
        {
            m_Prev = null;
        }
        if (tmp_connect[1] != null)
        {
            m_Next = tmp_connect[1].gameObject;
        }
        else
        {
            m_Next = null;
        }
    }

    public void Setup(FieldToolLine _line, GameObject _select_object)
    {
        m_Line = _line;
        m_Line.AddRoute(_select_object, this);
        UpdateRoute();

        if (m_Prev != null && m_Next != null)
        {
            Vector3 alt_pos = Vector3.Lerp(m_Prev.transform.localPosition, m_Next.transform.localPosition, 0.5f);
            gameObject.transform.localPosition = alt_pos;
        }
    }
}
