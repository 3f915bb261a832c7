/*
 * Lists the local positions of the path objects set in the Inspector, in array order, as a Vector3
 * array.
 */
using UnityEngine;

public class MapPath : MonoBehaviour {

    [SerializeField]
    private GameObject[] m_Path = new GameObject[] { };
    public GameObject[] Path { get { return m_Path; } }
    private void Start () {
    }

	public Vector3[] GetMapPath () {
		var result = new Vector3[m_Path.Length];
		for ( var i = 0 ; i < m_Path.Length ; i++ ) {
			result[i] = m_Path[i].transform.localPosition;
		}
		return result;
	}
}
