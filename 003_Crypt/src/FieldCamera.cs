/*
 * In LateUpdate, tilts this object about X, and the player object too if set, between m_RotMin and
 * m_RotMax according to where the map scaler's current scale lies in its range.
 */
using UnityEngine;

/// <summary>
/// フィールドカメラ。
/// </summary>
public class FieldCamera : MonoBehaviour 
{
	/// <summary>
	/// フィールドマップスケーラー。
	/// </summary>
 	[SerializeField]
	private FieldMapScaller m_FieldMapScaller;
	/// <summary>
	/// プレイヤー。
	/// </summary>
 	[SerializeField]
	private GameObject		m_Player;
	/// <summary>
	/// 回転角度最小値。
	/// </summary>
 	[SerializeField]
	private float			m_RotMin;
	/// <summary>
	/// 回転角度最大値。
	/// </summary>
 	[SerializeField]
	private float			m_RotMax = -30.0f;
	
	private Vector3 m_now_rot = Vector3.zero;
	
	/// <summary>
	/// レイトアップデート。
	/// </summary>
	private void LateUpdate()
	{
		if( m_FieldMapScaller )
		{
			float min = m_FieldMapScaller.MinScale;
			float max = m_FieldMapScaller.MaxScale;
			float now = m_FieldMapScaller.NowScale;
			
			// Example: min 1, max 3, now 2 gives 0.5, which with 0 and -30 yields -15 degrees.
			// Mathf.Lerp clamps the rate to 0..1.
			float rot_rate = (now - min) / (max - min);
			
			m_now_rot.x = Mathf.Lerp( m_RotMin, m_RotMax, rot_rate );
			
			Quaternion qt = Quaternion.Euler( m_now_rot );
			
			gameObject.transform.rotation = qt;
			
			if( m_Player )
			{
				m_Player.transform.rotation = qt;
			}
		}
	}
}
