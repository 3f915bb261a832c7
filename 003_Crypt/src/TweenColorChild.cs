/*
 * Each tween step lerps between from and to by the factor, and the setter writes that color to
 * every UIWidget below the object, inactive ones too; the list is gathered on the first set and
 * never rebuilt, so widgets added later stay untinted.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 子のウィジェットすべての色をトゥイーンする.
/// </summary>
public class TweenColorChild : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	private List<UIWidget>	m_widgets = null;
	private Color			m_color = Color.white;

	public Color color
	{
		get { return m_color; }
		set
		{
			m_color = value;
			if( m_widgets == null )
			{
				m_widgets = new List<UIWidget>( GetComponentsInChildren<UIWidget>( true ) );
			}
			foreach( UIWidget w in m_widgets )
			{
				if( w != null )
				{
					w.color = value;
				}
			}
		}
	}

	protected override void OnUpdate( float factor, bool isFinished )
	{
		color = Color.Lerp( from, to, factor );
	}
}
