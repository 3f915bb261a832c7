using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 子のウィジェットすべてのαをトゥイーンする.
/// The widgets under the object are gathered on first use (again after ResetWidget); Forbid leaves
/// a widget out of the fade.
/// </summary>
public class TweenAlphaChild : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private List<UIWidget>	m_widgets = null;
	private List<UIWidget>	m_forbid = new List<UIWidget>();
	private float			m_alpha = 1f;

	public float alpha
	{
		get { return m_alpha; }
		set
		{
			m_alpha = value;
			if( m_widgets == null )
			{
				m_widgets = new List<UIWidget>( GetComponentsInChildren<UIWidget>( true ) );
			}
			foreach( UIWidget w in m_widgets )
			{
				if( w != null && !m_forbid.Contains( w ) )
				{
					w.alpha = value;
				}
			}
		}
	}

	/// <summary>
	/// 対象のウィジェットを集め直し、除外を解く.
	/// </summary>
	public void ResetWidget()
	{
		m_widgets = null;
		m_forbid.Clear();
	}

	/// <summary>
	/// このウィジェットはフェードさせない.
	/// </summary>
	public void Forbid( UIWidget _widget )
	{
		m_forbid.Add( _widget );
	}

	protected override void OnUpdate( float factor, bool isFinished )
	{
		alpha = Mathf.Lerp( from, to, factor );
	}

	/// <summary>
	/// 今のαから _alpha へ _duration 秒で.
	/// </summary>
	public static TweenAlphaChild Begin( GameObject go, float duration, float alpha )
	{
		TweenAlphaChild comp = UITweener.Begin<TweenAlphaChild>( go, duration );
		comp.from = comp.alpha;
		comp.to = alpha;
		if( duration <= 0f )
		{
			comp.Sample( 1f, true );
			comp.enabled = false;
		}
		return comp;
	}
}
