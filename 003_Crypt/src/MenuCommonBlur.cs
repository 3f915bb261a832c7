/*
 * Create clones the widget _blur_num times under the same parent, each clone drawn one depth above
 * the one before it. Every LateUpdate, each clone moves 80% of the way toward its predecessor,
 * which leaves a lagging trail behind the original. Each clone's color follows the original's,
 * faded by its index. OnDestroy removes the clones but keeps the original.
 */
using UnityEngine;

/// <summary>
/// 内部で複製したスプライトを使ってブラーを作るコンポーネント。
/// </summary>
public class MenuCommonBlur : MonoBehaviour
{
	// メンバー変数
	private UIWidget[] m_blur_widget;
	
	[SerializeField]
	private float m_alpha_min = 0.1f;
	
	[SerializeField]
	private float m_alpha_max = 0.4f;
	
	/// <summary>
	/// OnDestroy
	/// </summary>
	void OnDestroy()
	{
		if( m_blur_widget != null )
		{
			foreach( var widget in m_blur_widget )
			{
				// Slot 0 is the original widget this component sits on, so it must survive.
				if( widget == null || widget == m_blur_widget[ 0 ] ) continue;
				
				Destroy( widget.gameObject );
			}
		}
	}
	
	/// <summary>
	/// create
	/// </summary>
	public static MenuCommonBlur Create( UIWidget _widget,uint _blur_num )
	{
		// A null widget or a zero count yields null and adds no component.
		if( _widget == null || _blur_num == 0 )
		{
			return null;
		}
		
		var blur = GameManager.AddComponentNoDuplication<MenuCommonBlur>( _widget.gameObject );
		
		blur.Create( _blur_num );
		
		return blur;
	}
	public bool Create( uint _blur_num )
	{
		var widget = GetComponent<UIWidget>();

		if( _blur_num == 0 || widget == null )
		{
			return false;
		}
		
		// Slot 0 holds the original and slots 1 to _blur_num hold the clones.
		m_blur_widget = new UIWidget[_blur_num+1];
		m_blur_widget[ 0 ] = widget;

		for( int i = 1; i <= _blur_num ; ++i )
		{
			UIWidget blur_widget = Instantiate( widget ) as UIWidget;
			
			m_blur_widget[ i ] = blur_widget;
			
			blur_widget.transform.parent = widget.transform.parent;
			
			Common.Utility.CopyTransform( widget.transform, blur_widget.transform );
			
			// Chaining depth from the previous slot stacks each clone above the one before it.
			blur_widget.depth = m_blur_widget[ i - 1 ].depth + 1;
			
			// The starting alpha falls linearly from max to min. For example, _blur_num 4 gives
			// 0.4, 0.325, 0.25 and 0.175.
			blur_widget.alpha = Mathf.Lerp( m_alpha_max, m_alpha_min, (i - 1) / (float)_blur_num );
		}
		
		return true;
	}
	
	/// <summary>
	/// LateUpdate
	/// </summary>
	void LateUpdate()
	{
		if( m_blur_widget == null || m_blur_widget.Length <= 0 )
		{
			return;
		}
		
		var length = m_blur_widget.Length;

		// Walking backward reads each predecessor before it moves this frame, so every clone
		// trails one more frame behind.
		for( int i = length - 1; i > 0; i-- )
		{
			m_blur_widget[i].transform.localPosition = Vector3.Lerp( m_blur_widget[i].transform.localPosition, m_blur_widget[ i - 1 ].transform.localPosition, 0.8f );
			m_blur_widget[i].transform.localScale = Vector3.Lerp( m_blur_widget[i].transform.localScale, m_blur_widget[ i - 1 ].transform.localScale, 0.8f );
			m_blur_widget[i].transform.localRotation = Quaternion.Lerp( m_blur_widget[i].transform.localRotation, m_blur_widget[ i - 1 ].transform.localRotation, 0.8f );
			
			var alpha = m_blur_widget[ 0 ].alpha;

			// Color includes alpha, so it is copied first and then overridden below.
			m_blur_widget[ i ].color = m_blur_widget[ 0 ].color;
			// The divisor here is the array length rather than _blur_num. For example, length 5
			// with i = 1 gives 0.34 times the original's alpha.
			m_blur_widget[ i ].alpha = Mathf.Lerp( m_alpha_max, m_alpha_min, i / (float)length ) * alpha;
		}
	}
}
