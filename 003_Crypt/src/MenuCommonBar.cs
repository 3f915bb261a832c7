using UnityEngine;

/// <summary>
/// 値と最大値で伸び縮みするバー (HP・MP など).
/// SetValue sets the target; the shown rate moves to it over time (at once with _not_anim), and
/// UpdateBar scales the gauge to the shown rate along x.
/// </summary>
public class MenuCommonBar : MonoBehaviour
{
	[SerializeField] private GameObject	m_Gauge = null;
	[SerializeField] private GameObject	m_GaugeMask = null;
	[SerializeField] private float		m_AnimeSpeed = 1.0f;	// 1秒に動く割合.

	private float	m_rate = 0.0f;
	private float	m_target = 0.0f;
	private bool	m_is_base = false;
	private Vector3	m_base_scale;

	public GameObject Gauge { get { return m_Gauge; } set { m_Gauge = value; m_is_base = false; } }
	public GameObject GaugeMask { get { return m_GaugeMask; } set { m_GaugeMask = value; } }
	/// <summary>
	/// バーが1秒に動く割合.
	/// </summary>
	public float Speed { get { return m_AnimeSpeed; } set { m_AnimeSpeed = value; } }

	public void SetValue( int _value, int _max, bool _not_anim )
	{
		m_target = ( _max > 0 ) ? Mathf.Clamp01( (float)_value / _max ) : 0.0f;
		if( _not_anim )
		{
			m_rate = m_target;
		}
	}

	public void UpdateBar()
	{
		if( m_Gauge == null )
		{
			return;
		}
		if( !m_is_base )
		{
			m_base_scale = m_Gauge.transform.localScale;
			m_is_base = true;
		}
		Vector3 scale = m_base_scale;
		scale.x *= m_rate;
		m_Gauge.transform.localScale = scale;
	}

	void Update()
	{
		if( m_rate != m_target )
		{
			m_rate = Mathf.MoveTowards( m_rate, m_target, m_AnimeSpeed * Time.deltaTime );
			UpdateBar();
		}
	}
}
