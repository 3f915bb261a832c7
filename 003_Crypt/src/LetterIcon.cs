/*
 * Fills one letter entry from a LetterIconParam and routes its read button back to a
 * caller-supplied callback. Awake makes the button report to this object. On a click,
 * OnButtonClick climbs the hierarchy to the nearest conveyor node and passes that node's index
 * instead of any letter data.
 */
using System;
using UnityEngine;

/// <summary>
/// 手紙一覧の一通分のアイコン.
/// Shows title, sender, time, the present mark and the unread mark; a click on ReadButton gives the
/// index of the conveyor node holding this icon to OnReadButtonClickCallback.
/// </summary>
public class LetterIcon : MonoBehaviour
{
	/// <summary>
	/// Plain data handed to SetupIcon; m_read and m_present only drive the marks.
	/// </summary>
	public class LetterIconParam
	{
		public string	m_title_str;
		public string	m_name_str;
		public string	m_time_str;
		public bool		m_present;
		public bool		m_read;
		public GDSLetterConfig.SENDER_TYPE	m_sender_type;
	}

	[SerializeField] private UILabel			m_TitleLabel = null;
	[SerializeField] private UILabel			m_NameLabel = null;
	[SerializeField] private UILabel			m_TimeLabel = null;
	[SerializeField] private GameObject			m_PresentMark = null;
	[SerializeField] private GameObject			m_UnreadMark = null;
	[SerializeField] private UISprite			m_SenderSprite = null;
	[SerializeField] private string				m_SenderSpritePrefix = "letter_sender_";
	[SerializeField] private MenuCommonButton	m_ReadButton = null;

	public MenuCommonButton ReadButton { get { return m_ReadButton; } }

	/// <summary>
	/// 読むボタン. 引数はノードの番号.
	/// </summary>
	public Func<int, bool> OnReadButtonClickCallback { get; set; }

	void Awake()
	{
		if( m_ReadButton != null )
		{
			// The button sends its click message to this object, which OnButtonClick receives
			// under the button's default method name.
			m_ReadButton.Object = gameObject;
		}
	}

	public void SetupIcon( LetterIconParam _param )
	{
		if( m_TitleLabel != null ) { m_TitleLabel.text = _param.m_title_str; }
		if( m_NameLabel != null ) { m_NameLabel.text = _param.m_name_str; }
		SetTimeText( _param.m_time_str );
		SetPresent( _param.m_present );
		// The mark is always allowed here, so it shows exactly when _read is false.
		SetRead( _param.m_read, true );
		if( m_SenderSprite != null )
		{
			// Uses the enum's numeric value, so a sender type of value 2 gives "letter_sender_2".
			m_SenderSprite.spriteName = m_SenderSpritePrefix + (int)_param.m_sender_type;
		}
	}

	public void SetTimeVisibility( bool _visible )
	{
		if( m_TimeLabel != null ) { m_TimeLabel.gameObject.SetActive( _visible ); }
	}

	public void SetTimeText( string _text )
	{
		if( m_TimeLabel != null ) { m_TimeLabel.text = _text; }
	}

	/// <summary>
	/// 既読. _is_show_mark が false なら未読マークは出さない.
	/// </summary>
	public void SetRead( bool _read, bool _is_show_mark )
	{
		if( m_UnreadMark != null ) { m_UnreadMark.SetActive( !_read && _is_show_mark ); }
	}

	public void SetPresent( bool _present )
	{
		if( m_PresentMark != null ) { m_PresentMark.SetActive( _present ); }
	}

	// ReadButton から.
	void OnButtonClick( GameObject _obj )
	{
		if( OnReadButtonClickCallback == null )
		{
			return;
		}
		// Starts at this object and walks up through its parents; the first MenuCommonConveyorNode
		// found wins, and if there is none the callback is not called.
		for( Transform t = transform; t != null; t = t.parent )
		{
			MenuCommonConveyorNode node = t.GetComponent<MenuCommonConveyorNode>();
			if( node != null )
			{
				OnReadButtonClickCallback( node.ObjectIndex );
				return;
			}
		}
	}
}
