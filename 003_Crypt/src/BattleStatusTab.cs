/*
 * Component that stores a tab number for inspector setup and records its parent's local position
 * when it wakes.
 */
using UnityEngine;

public class BattleStatusTab : MonoBehaviour
{
	[SerializeField]	GameObject	m_sts_win;
	private Vector3				m_init_pos;

	[SerializeField] private int	TabNo;
	public int TabNumber { get { return TabNo; } }

    void Awake ()
	{
		m_init_pos = this.transform.parent.localPosition;
        if (m_init_pos == Vector3.zero) {
        }
     }
}
