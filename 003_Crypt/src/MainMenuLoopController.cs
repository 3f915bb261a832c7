/*
 * Switches between menu loops registered by integer ID. A stack records the loop order, while
 * m_cur_loop and m_next_loop track the running loop and the one taking over. ChangeLoop, PushLoop
 * and PopLoop set the next loop and start the hand-over at once. Update steps the controller's own
 * coroutines and, after Setup, updates the loops. Events are passed by method name through
 * reflection to the current and incoming loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class MainMenuLoopController
{
	public const int INVALID_LOOP_ID = -1;

	private Dictionary<int, MainMenuLoopBase> m_loop_table = new Dictionary<int, MainMenuLoopBase>();

	private MainMenuLoopBase m_cur_loop;
	private MainMenuLoopBase m_next_loop;

	private Stack<MainMenuLoopBase> m_loop_stack = new Stack<MainMenuLoopBase>();
	
	private bool m_is_start_delay;
	private bool m_is_setup;
	
	private bool m_is_user_event_lock;
	private bool m_is_update_loop_all;

	private Coroutiner m_coroutiner = new Coroutiner();

	private object[] m_params = new object[0];
	
	/// <summary>
	/// Set on each stack change to the ID that was on top before the change, even when the change
	/// is then rejected for an unknown ID.
	/// </summary>
	private int m_prev_loop_id = MainMenuLoopController.INVALID_LOOP_ID;
	public int PrevLoopId { get { return m_prev_loop_id; } }

	/// <summary>
	/// Reports the stack top, which during a delayed start is the incoming loop rather than the one
	/// still running.
	/// </summary>
	public int CurrentLoopId { get {
		if ( m_loop_stack.Count > 0 ) {
			return this.GetLoopId( m_loop_stack.Peek() );
		}
		return MainMenuLoopController.INVALID_LOOP_ID;
	} }

	public bool IsUserEventLock { get{ return m_is_user_event_lock; } set{ m_is_user_event_lock = value; } }
	public bool IsUpdateLoopAll { get{ return m_is_update_loop_all; } set{ m_is_update_loop_all = value; } }

	public object[] GetParam() { return m_params; }
	public void SetParam( params object[] _params ) { m_params = _params; }

	#region Setup
	
	public void AddLoop( int _id, MainMenuLoopBase _loop )
	{
		// A repeated ID is ignored, so the first loop registered under it stays.
		if ( !m_loop_table.ContainsKey( _id ) ) {
			m_loop_table.Add( _id, _loop );
		}
	}

	public void Setup()
	{
		foreach( var l in m_loop_table.Values ) {
			if ( l != null ) {
				l.OnSetup();
			}
		}

		// Until this is set, Update does not update loops, though a loop change still runs one
		// UpdateLoop immediately.
		m_is_setup = true;
	}
	#endregion

	#region ChangeLoop

	public void ChangeLoop( int _new_loop_id, bool _is_start_delay = false )
	{
		if ( m_loop_stack.Count > 0 ) {
			m_prev_loop_id = this.GetLoopId( m_loop_stack.Peek() );
		}

		MainMenuLoopBase loop = this.GetLoop<MainMenuLoopBase>( _new_loop_id );
		if ( loop == null ) {
			return;
		}

		// ChangeLoop replaces the top entry so the stack depth stays the same, whereas PushLoop
		// adds one level.
		if ( m_loop_stack.Count > 0 ) {
			m_loop_stack.Pop();
		}

		m_loop_stack.Push(loop);

		this.SetNextLoop( loop, _is_start_delay );
	}

	public void PushLoop( int _new_loop_id, bool _is_start_delay = false )
	{
		if ( m_loop_stack.Count > 0 ) {
			m_prev_loop_id = this.GetLoopId( m_loop_stack.Peek() );
		}
		
		MainMenuLoopBase loop = this.GetLoop<MainMenuLoopBase>( _new_loop_id );
		if ( loop == null ) {
			return;
		}
		
		m_loop_stack.Push(loop);

		this.SetNextLoop( loop, _is_start_delay );
	}

	public void PopLoop( bool _is_start_delay = false )
	{
		if ( m_loop_stack.Count > 0 ) {
			m_prev_loop_id = this.GetLoopId( m_loop_stack.Peek() );
		}

		if ( m_loop_stack.Count > 0 ) {
			m_loop_stack.Pop();
		}
		// Popping the last entry leaves nothing to return to, so the running loop is left as it
		// is.
		if ( m_loop_stack.Count <= 0 ) {
			return;
		}

		this.SetNextLoop( m_loop_stack.Peek(), _is_start_delay );
	}

	public int LoopStackNum { get { return m_loop_stack.Count; } }

	/// <summary>
	/// Hooks run in this order: OnActive on the incoming loop, OnEnd on the current one, then
	/// UpdateLoop. Without a delay, UpdateLoop calls OnDeactive on the old loop, then OnStart and
	/// OnUpdate on the new one, all in the same call.
	/// </summary>
	private void SetNextLoop( MainMenuLoopBase _next_loop, bool _is_start_delay )
	{
		m_next_loop = _next_loop;
		if ( m_next_loop == null ) {
			return;
		}

		m_is_start_delay = _is_start_delay;

		if ( m_next_loop != null ) {
			m_next_loop.OnActive();
		}
		if ( m_cur_loop != null ) {
			m_cur_loop.OnEnd();
		}

		this.UpdateLoop();
	}
	#endregion

	public void Update()
	{
		m_coroutiner.MoveNext();

		if ( m_is_setup ) {
			this.UpdateLoop();
		}
	}
	
	private void UpdateLoop()
	{
		// With a delayed start the hand-over waits for SetStartDelayEnd, and meanwhile both the
		// current and the incoming loop receive OnUpdate.
		if ( m_next_loop != null && !m_is_start_delay ) {
			if ( m_cur_loop != null ) {
				m_cur_loop.OnDeactive();
			}

			m_cur_loop = m_next_loop;
			m_next_loop = null;

			if ( m_cur_loop != null ) {
				m_cur_loop.OnStart();
			}
		}
		
		if ( m_cur_loop != null ) {
			m_cur_loop.OnUpdate();
		}

		if ( m_next_loop != null ) {
			m_next_loop.OnUpdate();
		}

		// With IsUpdateLoopAll set, the other registered loops are updated as well, skipping the
		// two above so none is updated twice.
		if ( m_is_update_loop_all ) {
			foreach( var l in m_loop_table.Values ) {
				if ( l != m_cur_loop && l != m_next_loop ) {
					l.OnUpdate();
				}
			}
		}
	}

	public void SetStartDelayEnd()
	{
		m_is_start_delay = false;
	}

	public LoopType GetLoop<LoopType>( int _id ) where LoopType : MainMenuLoopBase
	{
		if( m_loop_table.ContainsKey( _id ) ) {
			return m_loop_table[_id] as LoopType;
		}

		return null;
	}

	public MainMenuLoopBase[] LoopList { get {
		MainMenuLoopBase[] ret = new MainMenuLoopBase[m_loop_table.Count];
		m_loop_table.Values.CopyTo( ret, 0 );
		return ret;
	} }

	/// <summary>
	/// Linear search by reference that returns -1 when the loop is not registered.
	/// </summary>
	public int GetLoopId( MainMenuLoopBase _loop )
	{
		foreach( var l in m_loop_table ) {
			if ( l.Value == _loop ) {
				return l.Key;
			}
		}

		return MainMenuLoopController.INVALID_LOOP_ID;
	}

	#region Event

	public void CallEvent( string _method, params object[] _param )
	{
		this.CallLoopEvent( m_cur_loop, _method, _param );

		if ( m_next_loop != null ) {
			this.CallLoopEvent( m_next_loop, _method, _param );
		}
	}

	public void CallEventAll( string _method, params object[] _param )
	{
		foreach( var l in m_loop_table.Values ) {
			this.CallLoopEvent( l, _method, _param );
		}
	}

	private void CallLoopEvent( MainMenuLoopBase _loop, string _method, params object[] _param )
	{
		if ( this.IsUserEventLock ) {
			return;
		}
		// Events are dropped entirely during a delayed start and while the controller or the
		// target loop is locked.
		if ( m_is_start_delay ) {
			return;
		}

		if ( _loop == null ) {
			return;
		}

		if ( _loop.IsUserEventLock ) {
			return;
		}

		// GetMethod by name finds public methods only, and Invoke throws if the arguments do not
		// fit that method's parameters.
		var method_info = _loop.GetType().GetMethod(_method);
		if ( method_info != null ) {
			method_info.Invoke( _loop, _param );
		}
	}

	#endregion
}
