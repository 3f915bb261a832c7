using UnityEngine;

/// <summary>
/// ウィジェットをきらっと光らせる.
/// After m_kira_start_interval seconds a shine runs over the widget's colour (towards m_kira_color,
/// shaped by m_anim_curve, m_kira_speed passes a second, m_fade_power strong), then it rests
/// m_interval seconds and shines again. onFinished is called at the end of each shine.
/// </summary>
public class KirakiraForNGUI : MonoBehaviour
{
	public bool				m_enable = true;
	public AnimationCurve	m_anim_curve = null;
	public Texture			m_kira_tex = null;
	public Color			m_kira_color = Color.white;
	public float			m_kira_speed = 1.0f;
	public float			m_kira_start_interval = 0.0f;
	public float			m_interval = 2.0f;
	public float			m_fade_power = 1.0f;
	public float			m_fade_speed = 1.0f;
	public float			m_fade_out_interval = 0.0f;
	public float			m_rotation_deg = 45.0f;

	public System.Action	onFinished;

	private UIWidget	m_widget = null;
	private Color		m_base_color;
	private float		m_time = 0.0f;

	/// <summary>
	/// 設定を当て直し、最初から始める.
	/// </summary>
	public void UpdateParameter()
	{
		Restore();
		m_widget = GetComponent<UIWidget>();
		if( m_widget != null )
		{
			m_base_color = m_widget.color;
		}
		m_time = -m_kira_start_interval;
	}

	void OnEnable()
	{
		UpdateParameter();
	}

	void OnDisable()
	{
		Restore();
	}

	private void Restore()
	{
		if( m_widget != null )
		{
			m_widget.color = m_base_color;
		}
	}

	void Update()
	{
		if( !m_enable || m_widget == null )
		{
			return;
		}
		m_time += Time.deltaTime * ( m_time < 0.0f ? 1.0f : m_kira_speed );
		if( m_time < 0.0f )
		{
			return;
		}
		if( m_time <= 1.0f )
		{
			float v = ( m_anim_curve != null && m_anim_curve.length > 0 ) ? m_anim_curve.Evaluate( m_time ) : Mathf.Sin( Mathf.PI * m_time );
			m_widget.color = Color.Lerp( m_base_color, m_kira_color, Mathf.Clamp01( v * m_fade_power ) );
			return;
		}
		// 一回光り終わった.
		m_widget.color = m_base_color;
		m_time = -( m_interval + m_fade_out_interval );
		if( onFinished != null )
		{
			onFinished();
		}
	}
}
