/*
 * Exposes the serialized PictorialBookMenuList to other code. In Awake it adds a
 * PictorialBookScript to the same object when none is present.
 */
using UnityEngine;

//----------------------------------------
// 図鑑
//----------------------------------------
public class PictorialBook : MonoBehaviour {
    [SerializeField]
    private PictorialBookMenuList m_menuList;
    public PictorialBookMenuList MenuList
    {
        get { return m_menuList; }
    }
    private void Awake()
    {
        PictorialBookScript scp = GetComponent<PictorialBookScript>();
        if (scp == null)
        {
            gameObject.AddComponent<PictorialBookScript>();
        }
    }
}
