/*
 * Routes menu events through one scene-wide instance. A static ExecEvent call first offers each
 * event to the current menu manager. Unless the manager returns END, the event then goes to a
 * handler looked up by EventType in a table. Input events pull the next event out of the first
 * system parameter. Menu events chain PRE, PST and then BUILD or RESUME steps through coroutine
 * sequences, which wait for action animations and for busy flags to clear. A stack of
 * MenuEventInfo snapshots saves and restores the current manager and status as menus are suspended
 * and closed, and two counters track bag screen depth and button interrupt depth.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuEventManager : MonoBehaviour
{
	//
	// 静的メンバ
	//
	//--------------------------------------------------------------------------
	//  プロパティ
	//--------------------------------------------------------------------------
	public MenuManagerBase CurManager { get { return m_cur_info.m_manager; } set { m_cur_info.m_manager = value; } }
	/// <summary>
	/// Both Cur properties read and write m_cur_info, which is a struct field rather than a copy,
	/// so a change lands on the live info and is what the next PushInfo saves.
	/// </summary>
	public EventStatus CurStatus { get { return m_cur_info.m_status; } set { m_cur_info.m_status = value; } }
	/// <summary>
	/// These are raw counters changed by the OPEN/CLOSE_BAG_MENU and BEGIN/END_BUTTON_INTR
	/// handlers; the setters overwrite them directly with no range check.
	/// </summary>
	public int CurBagLayer { get { return m_bag_layer; } set { m_bag_layer = value; } }
	public int CurButtonInterruptLayer { get { return m_intp_layer; } set { m_intp_layer = value; } }
	//--------------------------------------------------------------------------
	//  デリゲート
	//--------------------------------------------------------------------------
	private delegate void EventFunc
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	);
	//--------------------------------------------------------------------------
	//  列挙型
	//--------------------------------------------------------------------------
	//!< イベント戻り値
	public enum EventResult : int
	{
		/// <summary>
		/// Returned by the current manager's ExecEvent; END stops __ExecEvent before the handler
		/// table runs, so the manager can replace the built-in step for that event.
		/// </summary>
		CONTINUE=0,			//!< 後も処理継続
		END,				//!< 後の処理をキャンセル
	}
	//!< システム処理状態
	[System.FlagsAttribute]
	public enum EventStatus : int
	{
		None		= 0,
		Building	= 1 << 0,//!< メニュー構築中
		Suspending	= 1 << 1,//!< メニュー休止中
		Closing		= 1 << 2,//!< メニュー破棄中
		All			= 0xFFFF,
		/// <summary>
		/// Busy is 7, the union of the three phase flags; MenuEventInfo.IsBusy tests against it,
		/// and SeqWaitMenu stalls while any of them is set.
		/// </summary>
		Busy		=
			Building|Suspending|Closing, //!< ビジー(ポーズ要求不可)
	}
	//!< システムイベント（外部送信）
	public enum EventType : int
	{
		/// <summary>
		/// 1xx values are widget input, 2xx and 3xx menu and sub menu phases, 4xx layer counters
		/// and 900 a function call; EventType_Widget and EventType_Inspector reuse these numbers,
		/// so casts between the enums keep their meaning.
		/// </summary>
		TOUCH			= 100,		//!< タッチ
		CLICK			= 101,		//!< クリック
		DRAG			= 102,		//!< ドラッグ
		FLICK			= 103,		//!< フリック
		CURSOR			= 104,		//!< カーソル移動

		OPEN_MENU_PRE	= 200,		//!< メニューオープン開始
		/// <summary>
		/// OPEN_MENU_PST and RESUME_MENU, like OPEN_SUB_MENU_PST and RESUME_SUB_MENU, have no entry
		/// in m_fnc_table, so only the current manager sees them and the chain ends there.
		/// </summary>
		OPEN_MENU_PST	= 201,		//!< メニューオープン終了
		CLOSE_MENU_PRE	= 210,		//!< メニュークローズ前
		CHANGE_MENU_PRE	= 211,		//!< メニュー切り替え前
		CLOSE_MENU_PST	= 212,		//!< メニュークローズ後（メニュー破棄直前）
		SUSPEND_MENU_PRE= 220,		//!< メニュー休止前
		SUSPEND_MENU_PST= 221,		//!< メニュー休止後
		BUILD_MENU		= 230,		//!< メニュー構築
		RESUME_MENU		= 231,		//!< メニュー復帰

		OPEN_SUB_MENU_PRE = 300,	//!< サブメニューオープン開始
		OPEN_SUB_MENU_PST = 301,	//!< サブメニューオープン終了
		CLOSE_SUB_MENU_PRE =310,	//!< サブメニュークローズ前
		CLOSE_SUB_MENU_PST = 312,	//!< サブメニュークローズ後（メニュー破棄直前）
		SUSPEND_SUB_MENU_PRE = 320,	//!< サブメニュー休止前
		SUSPEND_SUB_MENU_PST = 321,	//!< サブメニュー休止後
		BUILD_SUB_MENU	= 330,		//!< サブメニュー構築
		RESUME_SUB_MENU	= 331,		//!< サブメニュー復帰

		OPEN_BAG_MENU	= 400,		//!< バッグ画面オープン
		CLOSE_BAG_MENU	= 401,		//!< バッグ画面クローズ

		BEGIN_BUTTON_INTR	= 410,	//!< ボタン操作制限開始
		END_BUTTON_INTR		= 411,	//!< ボタン操作制限終了

		CALL_FUNC		= 900,		//!< 関数呼び出し
	}
	//!< ウィジットイベントタイプ
	public enum EventType_Widget : int
	{
		TOUCH			= (int)EventType.TOUCH,
		CLICK			= (int)EventType.CLICK,
		DRAG			= (int)EventType.DRAG,
		FLICK			= (int)EventType.FLICK,
		CURSOR			= (int)EventType.CURSOR,
	}
	//!< インスペクタイベントタイプ
	public enum EventType_Inspector : int
	{
		/// <summary>
		/// ADD_MENU is 220, the suspend step: adding a menu starts by suspending the current one,
		/// and the chain then builds and opens the new menu.
		/// </summary>
		ADD_MENU		= (int)EventType.SUSPEND_MENU_PRE,
		CHANGE_MENU		= (int)EventType.CHANGE_MENU_PRE,
		CLOSE_MENU		= (int)EventType.CLOSE_MENU_PRE,

		ADD_SUB_MENU	= (int)EventType.SUSPEND_SUB_MENU_PRE,
		CLOSE_SUB_MENU	= (int)EventType.CLOSE_SUB_MENU_PRE,
		CALL_FUNC		= (int)EventType.CALL_FUNC,
	}
	//
	// メンバ
	//
	//--------------------------------------------------------------------------
	//  現在情報構造体
	//--------------------------------------------------------------------------
	public struct MenuEventInfo
	{
	    public MenuManagerBase m_manager;	//!< 動作中メニュー
	    public EventStatus m_status;		//!< 初期化、休止中判定

	    public bool IsBusy {
	    	get { return ((m_status & EventStatus.Busy) != 0) ? true : false; }
	    }

	    /// <summary>
	    /// Copies both fields; because MenuEventInfo is a struct, the stack holds separate
	    /// snapshots that later changes to m_cur_info do not touch.
	    /// </summary>
	    public void Copy( MenuEventInfo _info )
		{
	    	m_manager = _info.m_manager;
	    	m_status  = _info.m_status;
	    }
	}
	//--------------------------------------------------------------------------
	//  インスタンス
	//--------------------------------------------------------------------------
	private static MenuEventManager	s_Instance = null;
	//--------------------------------------------------------------------------
	//	メンバ変数
	//--------------------------------------------------------------------------
	private Stack<MenuEventInfo>	m_stack_info;		//!< メニュースタック
	/// <summary>
	/// Live state of the top menu; the entries in m_stack_info are the menus beneath it, restored
	/// one at a time by PopInfo.
	/// </summary>
	private MenuEventInfo			m_cur_info;			//!< メニュー情報
	private Dictionary<EventType, EventFunc>	m_fnc_table;//!< 関数表
	/// <summary>
	/// Set by SetNextManager; SeqWaitMenu prefers it over a manager passed in system parameters and
	/// clears it once pushed.
	/// </summary>
	private MenuManagerBase			m_next_manager;		//!< メニュー切り替え先
	private int						m_bag_layer;		//!< バッグ画面層情報
	private Coroutiner				m_coroutiner = new Coroutiner();
	private int						m_intp_layer;		//!< ボタン割り込みレイヤー
	//--------------------------------------------------------------------------
	/**
	 * 初期化
	 */
	//--------------------------------------------------------------------------
	void Awake()
	{
		// A second instance returns here without building its table, so the static calls keep
		// going to the first one.
		if( s_Instance != null ){ return; }
		s_Instance = this;

		m_stack_info = new Stack<MenuEventInfo>();
		m_cur_info = new MenuEventInfo();

		// 関数表初期化
		m_fnc_table = new Dictionary<EventType, EventFunc>();
		// Dictionary.Add throws on a repeated key, so each EventType is added once; events left
		// out of the table are seen only by the current manager.
		m_fnc_table.Add( EventType.TOUCH,					OnTouch				);
		m_fnc_table.Add( EventType.CLICK,					OnClick				);
		m_fnc_table.Add( EventType.DRAG,					OnDrag				);
		m_fnc_table.Add( EventType.FLICK,					OnFlick				);
		m_fnc_table.Add( EventType.CURSOR,					OnCursor			);

		m_fnc_table.Add( EventType.OPEN_MENU_PRE,			OpenMenu			);
		m_fnc_table.Add( EventType.CLOSE_MENU_PRE,			CloseMenuPre		);
		// A change reuses the close sequence; its target manager travels in the system parameters
		// and makes CloseMenuPst build it instead of resuming.
		m_fnc_table.Add( EventType.CHANGE_MENU_PRE,			CloseMenuPre		);
		m_fnc_table.Add( EventType.CLOSE_MENU_PST,			CloseMenuPst		);
		m_fnc_table.Add( EventType.SUSPEND_MENU_PRE,		SuspendMenuPre		);
		m_fnc_table.Add( EventType.SUSPEND_MENU_PST,		SuspendMenuPst		);
		m_fnc_table.Add( EventType.BUILD_MENU,				BuildMenu			);

		m_fnc_table.Add( EventType.OPEN_SUB_MENU_PRE,		OpenSubMenu			);
		m_fnc_table.Add( EventType.CLOSE_SUB_MENU_PRE,		CloseSubMenuPre		);
		m_fnc_table.Add( EventType.CLOSE_SUB_MENU_PST,		CloseSubMenuPst		);
		m_fnc_table.Add( EventType.SUSPEND_SUB_MENU_PRE,	SuspendSubMenuPre	);
		m_fnc_table.Add( EventType.SUSPEND_SUB_MENU_PST,	SuspendSubMenuPst	);
		m_fnc_table.Add( EventType.BUILD_SUB_MENU,			BuildSubMenu		);

		m_fnc_table.Add( EventType.OPEN_BAG_MENU,			OpenBagMenu			);
		m_fnc_table.Add( EventType.CLOSE_BAG_MENU,			CloseBagMenu		);
		m_fnc_table.Add( EventType.BEGIN_BUTTON_INTR,		BeginButtonInterrupt);
		m_fnc_table.Add( EventType.END_BUTTON_INTR,			EndButtonInterrupt	);

		m_fnc_table.Add( EventType.CALL_FUNC,				CallFunc			);
	}
	//--------------------------------------------------------------------------
	/**
	 * 更新
	 */
	//--------------------------------------------------------------------------
	void Update()
	{
		// Update is the only place this class advances m_coroutiner, so the sequences started by
		// the handlers progress once per frame while this component is enabled.
		m_coroutiner.MoveNext();
	}
	//--------------------------------------------------------------------------
	/**
	 * 外部アクセス
	 */
	//--------------------------------------------------------------------------
	private void __PushInfo( MenuManagerBase _new_mng )
	{
		// Saves a copy of the live info, then replaces only the manager. The status flags stay as
		// they were, so a Busy flag set before the push still blocks sequences afterwards. A null
		// argument pushes a copy and keeps the same manager.
		var cur_info = new MenuEventInfo();
		cur_info.Copy( m_cur_info );
		m_stack_info.Push( cur_info );
		if( _new_mng != null ){ CurManager = _new_mng; }
	}

	private void __PopInfo()
	{
		// Stack.Pop throws InvalidOperationException on an empty stack, so each pop must follow a
		// matching push.
		var cur_info = m_stack_info.Pop();
		m_cur_info.Copy( cur_info );
	}

	private void __SetFlag( EventStatus _flg, bool _val )
	{
		// Sets or clears only the given bits; e.g. status Building|Closing (5) with Closing
		// cleared gives 5 & ~4 = 1.
		if( _val ){ m_cur_info.m_status |= _flg; }
		else	  { m_cur_info.m_status = (EventStatus)((int)m_cur_info.m_status & ~(int)_flg); }
	}

	private void __ExecEvent
	(
		EventType			_event,
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		params object[]		_user_param
	)
	{
		// Wraps loose user arguments into an array and forwards it by ref, so handlers may replace
		// it.
		__ExecEvent( _event, _obj, ref _act_obj, ref _sys_param, ref _user_param );
	}

	private void __ExecEvent
	(
		EventType			_event,
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		if( !IsEnableEvent( _event ) ){ return; }
		if( !CurManager ){ return; }
		// メニューマネージャーに通知
		print( "[MenuEventManager] " + CurManager.name + " : " + _event );
		// The current manager gets the event first; returning END skips the built-in handler, and
		// any change it makes to the ref arrays is what the handler receives.
		if( m_cur_info.m_manager != null && m_cur_info.m_manager.ExecEvent( _event, _obj, ref _act_obj, ref _sys_param, ref _user_param ) == EventResult.END )
		{
			return;
		}
		// 処理関数実行チェック
		EventFunc fnc;
		// Events without a table entry end after the manager has been notified.
		if( m_fnc_table.TryGetValue( _event, out fnc ) )
		{
			fnc( _obj, ref _act_obj, ref _sys_param, ref _user_param );
		}
	}
	//--------------------------------------------------------------------------
	/**
	 * システムイベント処理
	 */
	//--------------------------------------------------------------------------
	private bool IsEnableEvent( EventType _event )
	{
		return true;
	}
	//--------------------------------------------------------------------------
	/**
	 * 各種処理
	 */
	//--------------------------------------------------------------------------
	private void OnTouch
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		// All five input handlers forward through __ExecNextEvent, so a widget event does nothing
		// here beyond what the manager does with it.
		__ExecNextEvent( _obj, ref _act_obj, ref _sys_param, ref _user_param );
	}

	private void OnClick
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		__ExecNextEvent( _obj, ref _act_obj, ref _sys_param, ref _user_param );
	}

	private void OnDrag
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		__ExecNextEvent( _obj, ref _act_obj, ref _sys_param, ref _user_param );
	}

	private void OnFlick
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		__ExecNextEvent( _obj, ref _act_obj, ref _sys_param, ref _user_param );
	}

	private void OnCursor
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		__ExecNextEvent( _obj, ref _act_obj, ref _sys_param, ref _user_param );
	}

	// 次に実行するイベント
	private void __ExecNextEvent
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		// The first system parameter must box an int-based value, such as the EventType_Inspector
		// an EventParam returns, which unboxes as int; it names the event to run, and the rest
		// shift down one slot. E.g. [ADD_MENU, menuX] runs SUSPEND_MENU_PRE with [menuX], and a
		// single-element array runs it with null system parameters.
		int size = (_sys_param != null) ? _sys_param.Length : 0;
		if( size < 1 ){ return; }
		var evttype = (EventType)(int)_sys_param[0];			// システムパラメータの先頭がイベントタイプ
		object[] sys_param = null;
		SubParam( _sys_param, out sys_param, 1 );
		__ExecEvent( evttype, _obj, ref _act_obj, ref sys_param, ref _user_param );
	}

	private void OpenMenu
	(
	GameObject			_obj,
	ref GameObject[]	_act_obj,
	ref object[]		_sys_param,
	ref object[]		_user_param
	)
	{
		// The phase handlers copy the ref arrays into a sequence, so changes made later inside the
		// sequence do not flow back to the caller.
		m_coroutiner.Start( SeqMoveMenu( _obj, _act_obj, _sys_param, _user_param, EventType.OPEN_MENU_PRE, EventType.OPEN_MENU_PST ) );
	}
		
	private void CloseMenuPre
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		m_coroutiner.Start( SeqMoveMenu( _obj, _act_obj, _sys_param, _user_param, EventType.CLOSE_MENU_PRE, EventType.CLOSE_MENU_PST ) );
	}

	private void CloseMenuPst
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		// Null action objects and system parameters are passed on, so the BUILD or RESUME step
		// plays no animation and receives only the user parameters.
		GameObject[] next_act_obj = null;
		object[] next_user_param = null;

		MenuManagerBase next_manager = null;
		if( _sys_param != null && _sys_param.Length > 0 )
		{
			// Only a MenuManagerBase in slot 0 counts as the next menu here; without it, or one set
			// through SetNextManager, the resume path is taken.
			next_manager = _sys_param[0] as MenuManagerBase;
		}

		if( next_manager || m_next_manager )
		{
			// Passing true pops the closing menu's info first, so the next menu is pushed above
			// the one that was below it; with no next manager, the restored menu gets RESUME_MENU.
			m_coroutiner.Start( SeqWaitMenu( _obj, next_act_obj, next_user_param, _user_param, next_manager, true, EventType.BUILD_MENU		) );
		}else
		{
			m_coroutiner.Start( SeqWaitMenu( _obj, next_act_obj, next_user_param, _user_param, null, true, EventType.RESUME_MENU		) );
		}
	}

	private void SuspendMenuPre
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		m_coroutiner.Start( SeqMoveMenu( _obj, _act_obj, _sys_param, _user_param, EventType.SUSPEND_MENU_PRE, EventType.SUSPEND_MENU_PST ) );
	}

	private void SuspendMenuPst
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		GameObject[] next_act_obj = null;
		object[] next_user_param = null;

		// A MenuManagerBase in slot 0 becomes the new menu, pushed above the suspended one;
		// nothing is popped, because the suspended menu stays beneath.
		MenuManagerBase next_manager = ((_sys_param != null && _sys_param.Length > 0)) ? _sys_param[0] as MenuManagerBase : null;
		m_coroutiner.Start( SeqWaitMenu( _obj, next_act_obj, next_user_param, _user_param, next_manager, false, EventType.BUILD_MENU		) );
	}

	private void BuildMenu
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		// Reached with null action objects and system parameters from the PST handlers, so
		// OPEN_MENU_PRE normally plays no actions and goes straight on to OPEN_MENU_PST.
		m_coroutiner.Start( SeqWaitMenu( _obj, _act_obj, _sys_param, _user_param, null, false, EventType.OPEN_MENU_PRE	) );
	}

	private void OpenSubMenu
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		m_coroutiner.Start( SeqMoveMenu( _obj, _act_obj, _sys_param, _user_param, EventType.OPEN_SUB_MENU_PRE, EventType.OPEN_SUB_MENU_PST ) );
	}

	private void CloseSubMenuPre
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		m_coroutiner.Start( SeqMoveMenu( _obj, _act_obj, _sys_param, _user_param, EventType.CLOSE_SUB_MENU_PRE, EventType.CLOSE_SUB_MENU_PST ) );
	}

	private void CloseSubMenuPst
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		GameObject[] next_act_obj = null;
		object[] next_user_param = null;

		// Pops the stack, while the sub menu suspend path pushes only when SetNextManager was
		// used, so a matching PushInfo must exist for this pop to succeed.
		m_coroutiner.Start( SeqWaitMenu( _obj, next_act_obj, next_user_param, _user_param, null, true, EventType.RESUME_SUB_MENU ) );
	}

	private void SuspendSubMenuPre
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		m_coroutiner.Start( SeqMoveMenu( _obj, _act_obj, _sys_param, _user_param, EventType.SUSPEND_SUB_MENU_PRE, EventType.SUSPEND_SUB_MENU_PST ) );
	}

	private void SuspendSubMenuPst
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		GameObject[] next_act_obj = null;
		object[] next_user_param = null;

		m_coroutiner.Start( SeqWaitMenu( _obj, next_act_obj, next_user_param, _user_param, null, false, EventType.BUILD_SUB_MENU	) );
	}

	private void BuildSubMenu
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		m_coroutiner.Start( SeqWaitMenu( _obj, _act_obj, _sys_param, _user_param, null, false, EventType.OPEN_SUB_MENU_PRE ) );
	}

	private IEnumerator SeqMoveMenu
	(
		GameObject			_obj,
		GameObject[]		_act_obj,
		object[]			_sys_param,
		object[]			_user_param,
		EventType			_evt_type,
		EventType			_evt_end_type
	)
	{
		// With no action objects the sequence goes straight to the end event without yielding.
		if( _act_obj != null )
		{
			// Objects without an ActionInterpreter stay null in act and are skipped both when
			// starting and when waiting.
			var act = new ActionInterpreter[ _act_obj.Length ];
			// 移動イベント
			for( int i = 0 ; i < _act_obj.Length ; i++ )
			{
				act[i] = _act_obj[i].GetComponent<ActionInterpreter>();
				if( act[i] ){ act[i].ExecEvent( _evt_type ); }
			}
			// 移動終了待ち
			bool is_playing = true;
			// The loop yields at least once, so when actions exist the end event fires no earlier
			// than the next step, and only after every interpreter reports IsPlaying false.
			while( is_playing )
			{
				is_playing = false;
				for( int i = 0 ; i < _act_obj.Length ; i++ )
				{
					if( act[i] ){ is_playing |= act[i].IsPlaying; }
				}
				yield return null;
			}
		}
		// The end event goes through __ExecEvent, so the manager can cancel its PST handler by
		// returning END.
		__ExecEvent( _evt_end_type, _obj, ref _act_obj, ref _sys_param, ref _user_param );
	}

	private IEnumerator SeqWaitMenu
	(
		GameObject				_obj,
		GameObject[]			_act_obj,
		object[]				_sys_param,
		object[]				_user_param,
		MenuManagerBase			_next_manager,
		bool					_pop,
		EventType				_evt_next_type
	)
	{
		// Waits until Building, Suspending and Closing are all clear in the live info, so a menu
		// still setting itself up delays the next phase.
		while( m_cur_info.IsBusy ){ yield return null; }	// ビジー中は動作しない
		if( _pop ){ PopInfo(); }
		// When both are set, m_next_manager wins over the passed manager and is cleared after the
		// push; when neither is set, nothing is pushed.
		if( _next_manager || m_next_manager )
		{
			if( m_next_manager ){ PushInfo( m_next_manager ); }
			else { PushInfo( _next_manager ); }
			m_next_manager = null;
		}
		__ExecEvent( _evt_next_type, _obj, ref _act_obj, ref _sys_param, ref _user_param );
	}

	private void OpenBagMenu
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		// No bound is kept; each OPEN must be paired with a CLOSE or the depth drifts.
		++m_bag_layer;
	}

	private void CloseBagMenu
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		--m_bag_layer;
	}

	private void BeginButtonInterrupt
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		// Works as a nesting counter: two BEGINs need two ENDs before it returns to zero.
		++m_intp_layer;
	}

	private void EndButtonInterrupt
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		--m_intp_layer;
	}

	private void CallFunc
	(
		GameObject			_obj,
		ref GameObject[]	_act_obj,
		ref object[]		_sys_param,
		ref object[]		_user_param
	)
	{
		if( _sys_param == null || _sys_param.Length < 1 ){ return; }
		if( CurManager != null )
		{
			// Slot 0 names a method reached by SendMessage on the current manager's GameObject.
			// The whole user array goes over as one argument, so the target takes a single
			// object[] or nothing. A non-string slot 0 does nothing.
			var func_name = _sys_param[0] as string;
			if( func_name != null ){ CurManager.SendMessage( (string)_sys_param[0], _user_param ); }
		}
	}
	//--------------------------------------------------------------------------
	/**
	 * 外部アクセス
	 */
	//--------------------------------------------------------------------------
	public static void PushInfo( MenuManagerBase _new_mng )
	{
		// The static accessors forward to the instance; with none present the calls do nothing.
		if( s_Instance != null ){ s_Instance.__PushInfo( _new_mng ); }
	}
	
	public static void PopInfo()
	{
		if( s_Instance != null ){ s_Instance.__PopInfo(); }
	}

	public static void SetCurManager( MenuManagerBase _cur_mng )
	{
		if( s_Instance != null ){ s_Instance.CurManager = _cur_mng; }
	}

	public static void ExecEvent
	(
		EventType			_event,
		GameObject			_obj,
		GameObject[]		_act_obj,
		object[]			_sys_param,
		params object[]		_user_param
	)
	{
		if( s_Instance != null ){ s_Instance.__ExecEvent( _event, _obj, ref _act_obj, ref _sys_param, _user_param ); }
	}

	public static void SetBuilding( bool _val )
	{
		if( s_Instance != null ){ s_Instance.__SetFlag( EventStatus.Building, _val ); }
	}

	public static void SetSuspending( bool _val )
	{
		if( s_Instance != null ){ s_Instance.__SetFlag( EventStatus.Suspending, _val ); }
	}

	public static void SetClosing( bool _val )
	{
		if( s_Instance != null ){ s_Instance.__SetFlag( EventStatus.Closing, _val ); }
	}

	public static void SetNextManager( MenuManagerBase _next_manager )
	{
		if( s_Instance != null ){ s_Instance.m_next_manager = _next_manager; }
	}

	public static int GetCurBagLayer()
	{
		// -1 tells callers there is no instance, as opposed to a depth of 0.
		return (s_Instance != null) ? s_Instance.CurBagLayer : -1;
	}

	public static int GetCurButtonInterruptLayer()
	{
		return (s_Instance != null) ? s_Instance.CurButtonInterruptLayer : -1;
	}

	public static MenuEventManager GetInstance()
	{
		return s_Instance;
	}
	//--------------------------------------------------------------------------
	/**
	 * ユーティリティ
	 */
	//--------------------------------------------------------------------------
	// システムパラメータの抜き出し
	private static void SubParam( object[] _src, out object[] _dst, int _start_idx )
	{
		_dst = null;
		// Builds a shifted copy starting at _start_idx; e.g. length 3 from index 1 gives [src[1],
		// src[2]]. When nothing remains, _dst is null rather than an empty array.
		int size = (_src != null ) ? ( _src.Length - _start_idx ) : 0;
		if( size <= 0 ){ return; }			// パラメータなし
		_dst = new object[size];
		for( int i = 0 ; i < size ; i++ )
		{
			_dst[i] = _src[ i + _start_idx ];
		}
	}
	// パラメータチェック
	public static bool CheckParamNum( ref object[] _param, int _min )
	{
		// Null always gives false, even when _min is 0.
		return ( _param != null && _param.Length >= _min );
	}
}
