/*
 * Keeps a duplicate-free list of the FieldToolLine objects attached to this point. Lines add
 * themselves on each UpdateLine, and UpdatePoint empties the list so it is rebuilt from those
 * calls.
 */
using UnityEngine;
using System.Collections.Generic;


public class FieldToolPoint : MonoBehaviour {

    private List<FieldToolLine> m_connect_list = new List<FieldToolLine>();


    public int ConnectNum { get { return m_connect_list.Count; } }



    public FieldToolLine GetConnect(int _idx)
    {
        return m_connect_list[_idx];
    }

    public void AddConect(FieldToolLine _line)
    {
        foreach(FieldToolLine line in m_connect_list)
        {
            if(line == _line)
            {
                return;
            }
        }
        m_connect_list.Add(_line);
    }

    public void UpdatePoint()
    {
        m_connect_list.Clear();
    }
}
