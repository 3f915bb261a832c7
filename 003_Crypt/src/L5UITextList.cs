/*
 * Keeps a string array and a dirty flag. SetListText only stores the array; the next Update
 * destroys the old rows and builds new ones, so a callback assigned in the same frame still runs
 * for every row. The open state is one rate from 0 to 1. Update moves that rate toward its target
 * and uses it both as the list's y scale and to decide whether rows are active. The handlers at
 * the bottom take row touches from each row's event component and wrap them in an OperateParam for
 * OnOperationEvent.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 文字列の一覧を行ボタンで並べるリスト.
/// SetListText makes one row per string (a label, an L5UITextListContents and an
/// L5UITextListButtonEvent that sends its touches here); the rows are built on the next Update so
/// that UpdateUIListContentColume, set after SetListText, can fill each row. Touches on a row are
/// passed to OnOperationEvent. OpenPanel / ClosePanel show and hide the list over time.
/// </summary>
public class L5UITextList : MonoBehaviour
{
	/// <summary>
	/// Each value matches one of the handlers OnClick, OnPressDown, OnPressUp and OnDrag at the
	/// bottom, which pass it to Operate.
	/// </summary>
	public enum OperateEvent
	{
		Click,
		PressDown,
		PressUp,
		Drag,
	}

	/// <summary>
	/// dragDelta and touchPos are copied from the row's L5UITextListButtonEvent; when the row has
	/// none they stay at Vector2.zero.
	/// </summary>
	public class OperateParam
	{
		public OperateEvent	opEvent;
		public Vector2		dragDelta;
		public Vector2		touchPos;
	}

	/// <summary>
	/// BuildRows ignores the bool this returns.
	/// </summary>
	public delegate bool UpdateContentColumeFunc( L5UITextList _ui, GameObject _go, int _index, string _title );
	public delegate void OperationEventFunc( L5UITextList _ui, OperateParam _prm, GameObject _go );

	[SerializeField] private UIFont		m_Font = null;
	/// <summary>
	/// y is both the collider height and the step between rows, so with the default 40 row 3 sits
	/// at local y -120; x is only the collider width.
	/// </summary>
	[SerializeField] private Vector2	m_RowSize = new Vector2( 400.0f, 40.0f );

	private string[]			m_texts = null;
	/// <summary>
	/// Set by SetListText and cleared by the next Update, so several SetListText calls in one frame
	/// build rows only once, from the last array.
	/// </summary>
	private bool				m_is_dirty = false;
	private List<GameObject>	m_rows = new List<GameObject>();
	/// <summary>
	/// 0 is closed and 1 is open; it is also used as the list's y scale.
	/// </summary>
	private float				m_open_rate = 1.0f;
	private float				m_open_target = 1.0f;
	/// <summary>
	/// 0 makes Update jump straight to the target instead of animating.
	/// </summary>
	private float				m_open_speed = 0.0f;

	public UpdateContentColumeFunc UpdateUIListContentColume { get; set; }
	public OperationEventFunc OnOperationEvent { get; set; }

	public void SetListText( string[] _texts )
	{
		// The array itself is kept, so changing it before the next Update changes the labels that
		// get built.
		m_texts = _texts;
		m_is_dirty = true;
	}

	/// <summary>
	/// 開く. _speed は1秒に開く割合.
	/// </summary>
	public void OpenPanel( float _speed )
	{
		m_open_target = 1.0f;
		// Abs keeps MoveTowards stepping toward the target even when a negative speed is given.
		m_open_speed = Mathf.Abs( _speed );
		// Rows are shown at once while the scale is still growing from its current rate.
		SetRowsActive( true );
	}

	/// <summary>
	/// 閉じる. _immediate なら即座に.
	/// </summary>
	public void ClosePanel( bool _immediate, float _speed )
	{
		m_open_target = 0.0f;
		m_open_speed = Mathf.Abs( _speed );
		// Without _immediate the rows stay active until Update brings the rate down to 0.
		if( _immediate )
		{
			m_open_rate = 0.0f;
			SetRowsActive( false );
		}
	}

	void Update()
	{
		if( m_is_dirty )
		{
			m_is_dirty = false;
			BuildRows();
		}
		if( m_open_rate != m_open_target )
		{
			// For example, with speed 2 and a 0.1 s frame the rate moves 0.2 per frame, so closing
			// from 1 takes 5 frames.
			m_open_rate = ( m_open_speed > 0.0f ) ? Mathf.MoveTowards( m_open_rate, m_open_target, m_open_speed * Time.deltaTime ) : m_open_target;
			SetRowsActive( m_open_rate > 0.0f );
			// The floor of 0.0001 keeps the y scale from reaching exactly 0 when the list is fully
			// closed.
			transform.localScale = new Vector3( 1.0f, Mathf.Max( m_open_rate, 0.0001f ), 1.0f );
		}
	}

	private void BuildRows()
	{
		foreach( GameObject row in m_rows )
		{
			// Destroy takes effect at the end of the frame, but the list is cleared now, so the
			// new rows never mix with the old ones.
			Object.Destroy( row );
		}
		m_rows.Clear();
		if( m_texts == null )
		{
			return;
		}
		for( int i = 0; i < m_texts.Length; ++i )
		{
			GameObject row = new GameObject( "row" + i );
			row.layer = gameObject.layer;
			row.transform.parent = transform;
			row.transform.localPosition = new Vector3( 0.0f, -i * m_RowSize.y, 0.0f );
			row.transform.localScale = Vector3.one;
			BoxCollider col = row.AddComponent<BoxCollider>();
			col.size = new Vector3( m_RowSize.x, m_RowSize.y, 1.0f );
			UILabel label = row.AddComponent<UILabel>();
			label.font = m_Font;
			label.text = m_texts[i];
			L5UITextListContents contents = row.AddComponent<L5UITextListContents>();
			// The row's index as a string, so "0" for the first row.
			contents.ContentsID = i.ToString();
			L5UITextListButtonEvent ev = row.AddComponent<L5UITextListButtonEvent>();
			// Points the row's event component back at this list so row touches arrive at the
			// handlers below.
			ev.ParentGameObject = gameObject;
			if( UpdateUIListContentColume != null )
			{
				// Called after the label and components are added, so the callback can change or
				// extend them.
				UpdateUIListContentColume( this, row, i, m_texts[i] );
			}
			// Rows built while the list is closed start hidden.
			row.SetActive( m_open_rate > 0.0f );
			m_rows.Add( row );
		}
	}

	private void SetRowsActive( bool _active )
	{
		foreach( GameObject row in m_rows )
		{
			row.SetActive( _active );
		}
	}

	private void Operate( OperateEvent _event, GameObject _go )
	{
		// Events are dropped when no handler is set or no row object is given.
		if( OnOperationEvent == null || _go == null )
		{
			return;
		}
		OperateParam prm = new OperateParam();
		prm.opEvent = _event;
		L5UITextListButtonEvent ev = _go.GetComponent<L5UITextListButtonEvent>();
		if( ev != null )
		{
			prm.dragDelta = ev.LastDragDelta;
			prm.touchPos = ev.LastTouchPos;
		}
		OnOperationEvent( this, prm, _go );
	}

	// L5UITextListButtonEvent から.
	void OnClick( GameObject _go ) { Operate( OperateEvent.Click, _go ); }
	void OnPressDown( GameObject _go ) { Operate( OperateEvent.PressDown, _go ); }
	void OnPressUp( GameObject _go ) { Operate( OperateEvent.PressUp, _go ); }
	void OnDrag( GameObject _go ) { Operate( OperateEvent.Drag, _go ); }
}
