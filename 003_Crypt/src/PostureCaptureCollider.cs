/*
 * Forwards every collision on its object to the PostureCapture given in Setup, which has to be
 * called before any collision arrives.
 */
using UnityEngine;

public class PostureCaptureCollider : MonoBehaviour
{
	//----------------
	private	PostureCapture	m_pst_cap = null;
	//----------------
	public void	Setup ( PostureCapture _pst_cap )
	{
		m_pst_cap = _pst_cap;
	}

	void OnCollisionEnter ( Collision _collision )
	{
		//---- ヒットした事を記録する
		m_pst_cap.RecordOnCollisionEnter( _collision );
	}
}
