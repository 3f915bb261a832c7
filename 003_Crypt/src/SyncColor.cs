using UnityEngine;
/// <summary>
/// 色を共有化する
/// </summary>
public class SyncColor : MonoBehaviour
{
	/// <summary>
	/// 基本（こちらをbasecolorで上書きする）
	/// </summary>
	private UIWidget	m_widget;
	/// <summary>
	/// 同期する色
	/// </summary>
	[SerializeField]
	private UIWidget	m_SyncWidget = null;

	/// <summary>
	/// ベースの色
	/// </summary>
	private Color	m_base_color = Color.white;

	/// <summary>
	/// ベース色
	/// </summary>
	public UIWidget BaseWidget
	{
		get{ return m_widget; }
		set{ m_widget = value; }
	}

	/// <summary>
	/// ベース色
	/// </summary>
	public Color BaseColor
	{
		get{ return m_base_color; }
		set{ m_base_color = value; }
	}

	/// <summary>
	/// 同期色
	/// </summary>
	public UIWidget SyncWidget
	{
		get{ return m_SyncWidget; }
		set{ m_SyncWidget = value; }
	}

	/// <summary>
	/// 起動時処理
	/// </summary>
	void Awake()
	{
		//----
		m_widget = GetComponent<UIWidget>();
		//----
		if( m_widget != null )
		{
			// The widget's starting colour becomes the tint that the synced colour multiplies.
			m_base_color = m_widget.color;
		}
	}

	/// <summary>
	/// 更新処理
	/// </summary>
	void LateUpdate()
	{
		//----
		UpdateSync();
	}

	/// <summary>
	/// 同期更新する
	/// </summary>
	public void UpdateSync()
	{
		// Without a UIWidget on this object the component does nothing.
		if( m_widget == null )
		{
			return ;
		}

		if( m_SyncWidget != null )
		{
			// Colours multiply per channel, e.g. base (1,0.5,1,1) times sync (0.5,1,1,0.5) gives
			// (0.5,0.5,1,0.5).
			Color dst_color = m_base_color * m_SyncWidget.color;
			if( object.Equals( m_widget.color, dst_color ) == false )
			{
				// With no sync widget the colour is left as it is, unlike SyncTransform, which
				// restores its base values.
				m_widget.color = dst_color;
			}
		}
	}
}
