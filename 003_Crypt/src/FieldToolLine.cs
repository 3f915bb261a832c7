/*
 * Stretches this object between two FieldToolPoint objects every frame and keeps an ordered list
 * of FieldToolRoutePoint objects lying on the line. Positions along the line share one index
 * scheme: 0 is the first point, 1 up to the route count are the routes in list order, and the
 * count plus 1 is the second point, which is why RouteNum adds 2. Objects are matched to indices
 * by GameObject name, and destroyed route entries are purged before each update or insertion.
 */
using UnityEngine;
using System.Collections.Generic;


public class FieldToolLine : MonoBehaviour {

    private static readonly Vector3 m_axis_dir = new Vector3(0.0f, 0.0f, 1.0f);

    [SerializeField]
    private FieldToolPoint[] m_Points = new FieldToolPoint[2];

    [SerializeField]
    private List<FieldToolRoutePoint> m_Routes = new List<FieldToolRoutePoint>();

    public FieldToolPoint[] Points { get { return m_Points; } }

    public int RouteNum { get { return m_Routes.Count + 2; } }



    void Update()
    {
        UpdateLine();
    }

    public void Setup(FieldToolPoint _point1, FieldToolPoint _point2)
    {
        m_Points[0] = _point1;
        m_Points[1] = _point2;
        UpdateLine();
    }

    public void UpdateLine()
    {
        if (m_Points.Length < 2)
        {
            return;
        }
        if(m_Points[0] == null || m_Points[1] == null)
        {
            return;
        }

        RemoveGabage();


        Transform tr_pt1 = m_Points[0].gameObject.transform;
        Transform tr_pt2 = m_Points[1].gameObject.transform;
        // Each update re-registers the line with both points, so a point's list refills after it
        // is cleared.
        m_Points[0].AddConect(this);
        m_Points[1].AddConect(this);

        // For points at (0,0) and (3,4): dist is 5, the angle is about 53.13 degrees around z, the
        // x scale becomes 5 and the position becomes (1.5,2), the midpoint.
        Vector3 v = tr_pt2.localPosition - tr_pt1.localPosition;
        Vector3 n = v.normalized;
        float dist = Vector3.Distance(Vector3.zero, v);

        float ang = Mathf.Atan2(n.y, n.x);
        Quaternion rot = Quaternion.AngleAxis(ang * Mathf.Rad2Deg, m_axis_dir);
        gameObject.transform.localRotation = rot;

        Vector3 scl = gameObject.transform.localScale;
        scl.x = dist;
        gameObject.transform.localScale = scl;

        Vector3 pos = tr_pt1.localPosition + n * dist * 0.5f;
        gameObject.transform.localPosition = pos;
    }


    public void RemoveGabage()
    {
        m_Routes.RemoveAll(RouteRemoveFunc);
    }
    public bool RouteRemoveFunc(FieldToolRoutePoint _route)
    {
        // Unity's overloaded == also reports destroyed objects as null, so this drops deleted
        // route points.
        return _route == null;
    }



    public void AddRoute(GameObject _select_object, FieldToolRoutePoint _route)
    {
        RemoveGabage();

        if(m_Routes.IndexOf(_route) >= 0)
        {
            return;
        }

        if(_select_object.name == gameObject.name)
        {
            m_Routes.Add(_route);
        }
        else
        {
            // The new route goes right after the selected object. With routes [A,B], selecting B
            // (index 2) inserts at list slot 2, after B. Selecting the first point inserts at slot
            // 0. The second point's index, Count+1, is clamped to Count, which appends.
            int line_idx = GetRouteIndex(_select_object);
            if(line_idx >= 0)
            {
                m_Routes.Insert(Mathf.Min(line_idx, m_Routes.Count), _route);
            }
        }
    }

    public GameObject[] SearchRouteConnectPoint(FieldToolRoutePoint _route)
    {
        int self_idx = GetRouteIndex(_route.gameObject);
        // Only route indices (1 or more) return neighbours; the end points (0) and unknown objects
        // (-1) give null.
        if (self_idx > 0)
        {
            return new GameObject[] { GetRouteObject(self_idx-1), GetRouteObject(self_idx+1) };
        }
        return null;
    }

    public int GetRouteIndex(GameObject _game_object)
    {
        if(_game_object.name == m_Points[0].gameObject.name)
        {
            return 0;
        }
        else if(_game_object.name == m_Points[1].gameObject.name)
        {
            return m_Routes.Count+1;
        }

        for(int ii=0; ii<m_Routes.Count; ++ii)
        {
            FieldToolRoutePoint route = m_Routes[ii];
            if(route == null)
            {
                continue;
            }
            if(_game_object.name == route.gameObject.name)
            {
                return ii + 1;
            }
        }

        return -1;
    }

    public GameObject GetRouteObject(int _idx)
    {
        if(_idx == 0)
        {
            return m_Points[0] != null ? m_Points[0].gameObject : null;
        }
        if(_idx == m_Routes.Count+1)
        {
            return m_Points[1] != null ? m_Points[1].gameObject : null;
        }

        FieldToolRoutePoint route = m_Routes[_idx-1];
        if (route != null)
        {
            return route.gameObject;
        }
        return null;
    }
}
