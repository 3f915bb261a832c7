/*
 * Plain serializable helpers, not components. A TabSet keeps a single active tab: it button-locks
 * that tab so it cannot be pressed again, and it steps through the tabs with wrap-around, skipping
 * locked ones. A Cursor picks at most one CursorElement by object or by name and tells each
 * element of its change through the element's callback. The caller must run Setup before relying
 * on tab buttons found in children.
 */
using System;
using UnityEngine;

/// <summary>
/// メニュー共通の部品: タブの組とカーソル.
/// </summary>
public class MainMenuCommon
{
	/// <summary>
	/// タブひとつ.
	/// </summary>
	[Serializable]
	public class TabObj
	{
		public GameObject		m_Parent;
		public MenuCommonButton	m_Button;
		public UISprite			m_Icon;
		public UILabel			m_Text;
		/// <summary>
		/// タブが表す値 (例えば切り替え先のループ).
		/// </summary>
		public object			m_Param;

		public string Name { get { return m_Parent != null ? m_Parent.name : string.Empty; } }

		/// <summary>
		/// 押せなくする.
		/// </summary>
		public bool Lock
		{
			// Without a button a tab never counts as locked, so ChangeTab can land on it.
			get { return m_Button != null && m_Button.IsLock; }
			set
			{
				if( m_Button != null )
				{
					m_Button.IsLock = value;
					if( m_Button.ImageSprite != null )
					{
						// The colour follows the lock so a locked tab looks disabled; without an
						// image sprite only the lock changes.
						m_Button.ImageSprite.color = value ? MenuStateCtrl.BasicColorDisable : MenuStateCtrl.BasicColorEnable;
					}
				}
			}
		}
	}

	/// <summary>
	/// タブの組. ひとつだけがアクティブ.
	/// </summary>
	[Serializable]
	public class TabSet
	{
		/// <summary>
		/// Order matters: ChangeTab walks this array and Setup makes the first entry active.
		/// </summary>
		public TabObj[]	m_Tabs = new TabObj[0];

		private TabObj	m_active = null;
		private bool	m_is_active = true;

		public TabObj ActiveTab { get { return m_active; } }

		/// <summary>
		/// タブ全体の表示.
		/// </summary>
		public bool IsActive
		{
			get { return m_is_active; }
			set
			{
				// Only shows or hides the tab parents; the active tab is kept.
				m_is_active = value;
				foreach( TabObj tab in m_Tabs )
				{
					if( tab.m_Parent != null )
					{
						tab.m_Parent.SetActive( value );
					}
				}
			}
		}

		/// <summary>
		/// 各タブのボタンを拾い、先頭をアクティブにする.
		/// </summary>
		public void Setup()
		{
			foreach( TabObj tab in m_Tabs )
			{
				if( tab.m_Button == null && tab.m_Parent != null )
				{
					// An explicitly assigned button is kept; otherwise the first MenuCommonButton
					// under the parent is used.
					tab.m_Button = tab.m_Parent.GetComponentInChildren<MenuCommonButton>();
				}
			}
			// Only the first Setup picks a tab, so calling it again keeps the current choice.
			if( m_active == null && m_Tabs.Length > 0 )
			{
				SetActive( m_Tabs[0] );
			}
		}

		public void SetActiveTab( GameObject _obj )
		{
			foreach( TabObj tab in m_Tabs )
			{
				// Either the tab's parent or its button object selects the tab; an unknown object
				// changes nothing.
				if( tab.m_Parent == _obj || ( tab.m_Button != null && tab.m_Button.gameObject == _obj ) )
				{
					SetActive( tab );
					return;
				}
			}
		}

		public void SetActiveTab( string _name )
		{
			foreach( TabObj tab in m_Tabs )
			{
				if( tab.m_Parent != null && tab.m_Parent.name == _name )
				{
					SetActive( tab );
					return;
				}
			}
		}

		/// <summary>
		/// ひとつ前 (先頭なら末尾) の押せるタブへ.
		/// </summary>
		public void ChanagePrevTab()
		{
			ChangeTab( -1 );
		}

		/// <summary>
		/// ひとつ後 (末尾なら先頭) の押せるタブへ.
		/// </summary>
		public void ChanageNextTab()
		{
			ChangeTab( 1 );
		}

		private void ChangeTab( int _step )
		{
			// Gives -1 when no tab is active, so stepping forward starts at the first tab.
			int index = Array.IndexOf( m_Tabs, m_active );
			for( int i = 1; i < m_Tabs.Length; ++i )
			{
				// Double modulo wraps negative indexes: with 4 tabs, index 0 and step -1, i = 1
				// gives (-1 % 4 + 4) % 4 = 3, the last tab. The loop stops before reaching the
				// current tab, so if every other tab is locked nothing changes.
				TabObj tab = m_Tabs[ ( ( index + _step * i ) % m_Tabs.Length + m_Tabs.Length ) % m_Tabs.Length ];
				if( !tab.Lock )
				{
					SetActive( tab );
					return;
				}
			}
		}

		private void SetActive( TabObj _active )
		{
			m_active = _active;
			foreach( TabObj tab in m_Tabs )
			{
				// アクティブなタブは押しても変わらないので押せなくする.
				if( tab.m_Button != null )
				{
					// IsButtonLock is separate from IsLock, so releasing it here leaves a tab's
					// Lock setting as it was.
					tab.m_Button.IsButtonLock = ( tab == _active );
				}
			}
		}
	}

	/// <summary>
	/// カーソル要素の選択が変わったとき.
	/// </summary>
	public delegate void ActiveChangeFunc( CursorElement _elem, bool _is_active );

	/// <summary>
	/// カーソルが乗る要素.
	/// </summary>
	public class CursorElement
	{
		public GameObject		m_Parent;
		public BoxCollider		m_Collider;
		public ActiveChangeFunc	m_ActiveChangeFunc;

		public bool IsActive { get; private set; }

		public string Name { get { return m_Parent != null ? m_Parent.name : string.Empty; } }

		public void SetActive( bool _is_active )
		{
			// Setting the same value again does not call the callback.
			if( IsActive == _is_active )
			{
				return;
			}
			IsActive = _is_active;
			if( m_ActiveChangeFunc != null )
			{
				m_ActiveChangeFunc( this, _is_active );
			}
		}
	}

	/// <summary>
	/// 要素の中からひとつを選ぶカーソル.
	/// </summary>
	public class Cursor
	{
		public CursorElement[]	m_Elements;

		private CursorElement	m_active = null;

		public CursorElement ActiveElement { get { return m_active; } }

		public void SetActiveCursor( GameObject _obj )
		{
			SetActive( ( CursorElement e ) => e.m_Parent == _obj );
		}

		/// <summary>
		/// 名前で選ぶ. 空文字なら選択なし.
		/// </summary>
		public void SetActiveCursor( string _name )
		{
			SetActive( ( CursorElement e ) => !string.IsNullOrEmpty( _name ) && e.Name == _name );
		}

		private void SetActive( Predicate<CursorElement> _match )
		{
			// The old selection is dropped first, so a call that matches nothing leaves no element
			// selected.
			m_active = null;
			if( m_Elements == null )
			{
				return;
			}
			foreach( CursorElement elem in m_Elements )
			{
				// Only the first matching element is taken when names or parents repeat.
				if( elem != null && m_active == null && _match( elem ) )
				{
					m_active = elem;
				}
			}
			// 外れる要素を先に知らせてから、新しい要素を知らせる.
			foreach( CursorElement elem in m_Elements )
			{
				if( elem != null && elem != m_active )
				{
					elem.SetActive( false );
				}
			}
			if( m_active != null )
			{
				m_active.SetActive( true );
			}
		}
	}
}
