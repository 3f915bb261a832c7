/*
 * Keeps a table of menu loops by integer id and a stack of active loops, and switches between
 * them. ChangeLoop replaces the top, PushLoop adds a loop and PopLoop returns to the one below. A
 * switch goes through SetNextLoop, which calls OnActive on the new loop and OnEnd on the old one.
 * UpdateLoop then swaps them with OnDeactive and OnStart, unless a start delay holds the swap
 * until SetStartDelayEnd. Update steps its own coroutiner and, once Setup has run, the loops;
 * CallEvent invokes a public method by name on loops through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// メインメニューループコントローラ
/// </summary>
public class MainMenuLoopController
{
	public const int INVALID_LOOP_ID = -1;					// 無効なループＩＤ

	private MainMenuLoopBase m_cur_loop = null;				// 現在のループ
	private MainMenuLoopBase m_next_loop = null;			// 次のループ
	private bool m_is_start_delay = false;					// 呼び出し開始ディレイ有り
	private bool m_is_setup	= false;						//セットアップ完了
	private bool m_is_user_event_lock	= false;			// ユーザーイベントロック
	private bool m_is_update_loop_all	= false;			// 全ループを更新する
	
	private Dictionary<int, MainMenuLoopBase> m_loop_table = new Dictionary<int, MainMenuLoopBase>();	// テーブル
	private Stack<MainMenuLoopBase> m_loop_stack	= new Stack<MainMenuLoopBase>();					// ループ状態のスタック
	private Coroutiner m_coroutiner = new Coroutiner();					// コルーチン
	private	Object[]	m_params	= new Object[0];					// ループ開始時に渡される、リセットなし
	private	int		m_prev_loop_id	= INVALID_LOOP_ID;					// 直前のループＩＤ

	/// <summary>直前のシーンＩＤ</summary>
	public int PrevLoopId { get { return m_prev_loop_id; } }

	/// <summary>現在のシーンＩＤ</summary>
	public int CurrentLoopId
	{
		// Reads the stack top, which a switch sets at once, so during a start delay this already
		// names the pending loop while m_cur_loop is still the old one.
		get
		{
			//コントローラ破棄後の対応
			return ( m_loop_stack.Count > 0 )? GetLoopId( m_loop_stack.Peek() ) : INVALID_LOOP_ID;
		}
	}

	/// <summary>ユーザーのイベントロック</summary>
	public bool IsUserEventLock
	{
		get { return m_is_user_event_lock; }
		set { m_is_user_event_lock = value; }
	}

	/// <summary>全ループを更新する</summary>
	public bool IsUpdateLoopAll
	{
		get { return m_is_update_loop_all; }
		set { m_is_update_loop_all = value; }
	}
	
	/// <summary>ループ開始時に渡されたパラメータを取得</summary>
	public Object[] GetParam()
	{
		return m_params;
	}
	
	/// <summary>ループ開始時にパラメータをセット、リセットされない</summary>
	public void SetParam( params Object[] _params )
	{
		m_params = _params;
	}

	/// <summary>ループを追加</summary>
	public void AddLoop( int _id, MainMenuLoopBase _loop )
	{
		// A duplicate id is ignored, so the first loop added under an id is kept.
		if( !m_loop_table.ContainsKey( _id ) ){
			// 追加
			m_loop_table.Add( _id, _loop );
		}
	}
	
	/// <summary>全てのループをセットアップ</summary>
	public void Setup()
	{
		foreach( MainMenuLoopBase loop in m_loop_table.Values )
		{
			if( loop != null ){
				loop.OnSetup();
			}
		}
		// Until this is set, Update steps only the coroutiner; switches still run UpdateLoop
		// through SetNextLoop.
		m_is_setup = true;
	}
	
	/// <summary>ループをチェンジ</summary>
	public void ChangeLoop( int _new_loop_id, bool _is_start_delay = false )
	{
		// 直前のループＩＤを保存
		if( m_loop_stack.Count > 0 )
			m_prev_loop_id = GetLoopId( m_loop_stack.Peek() );
		
		// 切り替え先のループを取得
		MainMenuLoopBase loop = GetLoop<MainMenuLoopBase>( _new_loop_id );
		// PrevLoopId was already overwritten above, so an unknown id still changes it even though
		// the stack and loops stay as they were.
		if( loop == null ){
			return;
		}

		// スタックを状態を入れ替える
		if( m_loop_stack.Count > 0 ){
			m_loop_stack.Pop();
		}
		m_loop_stack.Push( loop ); 	
		
		// 次のループを設定
		SetNextLoop( loop , _is_start_delay );
	}

	/// <summary>ループをプッシュ</summary>
	public void PushLoop( int _new_loop_id, bool _is_start_delay = false )
	{
		// 直前のループＩＤを保存
		if( m_loop_stack.Count > 0 )
			m_prev_loop_id = GetLoopId( m_loop_stack.Peek() );
		
		// 切り替え先のループを取得
		MainMenuLoopBase loop = GetLoop<MainMenuLoopBase>( _new_loop_id );
		if( loop == null ){
			return;
		}
		
		// ループスタックを合わせて
		m_loop_stack.Push( loop ); 	
		
		// 次のループを設定
		SetNextLoop( loop , _is_start_delay );
	}
	
	/// <summary>ループをポップ</summary>
	public void PopLoop( bool _is_start_delay = false )
	{
		// 直前のループＩＤを保存
		if( m_loop_stack.Count > 0 )
			m_prev_loop_id = GetLoopId( m_loop_stack.Peek() );
		
		// スタックを合わせて
		if( m_loop_stack.Count > 0 ){
			m_loop_stack.Pop();
		}
		
		// 次のループをセット
		if( m_loop_stack.Count > 0 ){
			// When the pop empties the stack, no next loop is set and m_cur_loop keeps being
			// updated.
			SetNextLoop( m_loop_stack.Peek(), _is_start_delay );
		}
	}

	/// <summary>ループスタックの数</summary>
	public int LoopStackNum
	{
		get { return m_loop_stack.Count; }
	}

	/// <summary>次のループを設定する</summary>
	private void SetNextLoop( MainMenuLoopBase _next_loop, bool _is_start_delay )
	{
		// 次のループがあるなら、現在のループをエンドする
		m_next_loop = _next_loop;
		if( m_next_loop == null ) return;

		// ディレイ状態を保存
		m_is_start_delay = _is_start_delay;

		// ループ状態切り替え
		if( m_next_loop != null ){
			// Hook order on an undelayed switch: new OnActive, old OnEnd, old OnDeactive, new
			// OnStart, then new OnUpdate, all in this same call.
			m_next_loop.OnActive();
		}
		if( m_cur_loop != null ){
			m_cur_loop.OnEnd();
		}
		
		//ループをアップデートしていると、起動タイミングが変わるため
		UpdateLoop();
	}

	/// <summary>フレーム更新</summary>
	public void Update()
	{
		// コルーチンを更新
		m_coroutiner.MoveNext();

		// ループを更新
		if( m_is_setup ){
			UpdateLoop();
		}
	}

	/// <summary>ループを更新</summary>
	private void UpdateLoop()
	{
		// 次のループがあり、且つ、スタート待機がないなら
		if( m_next_loop != null && !m_is_start_delay )
		{
			// ループ状態を切り替える
			if( m_cur_loop != null ){
				m_cur_loop.OnDeactive();
			}
			m_cur_loop = m_next_loop;
			m_next_loop = null;
			if( m_cur_loop != null ){
				m_cur_loop.OnStart();
			}
		}

		// シーンを動かす
		if( m_cur_loop != null ){
			m_cur_loop.OnUpdate();
		}
		// After the swap above, this is non-null only while a start delay holds, so both the old
		// and the pending loop get OnUpdate each frame until SetStartDelayEnd.
		if( m_next_loop != null ){
			m_next_loop.OnUpdate();
		}
		
		// 追加更新
		if( m_is_update_loop_all )
		{
			foreach( MainMenuLoopBase loop in m_loop_table.Values )
			{
				// Skips the loops already updated above so none of them gets OnUpdate twice in one
				// frame.
				if( loop == m_cur_loop || loop == m_next_loop ){ continue; }
				loop.OnUpdate();
			}
		}
	}
	
	/// <summary>遅延終了</summary>
	public void SetStartDelayEnd()
	{
		// スタート待機を解除
		m_is_start_delay = false;
	}

	/// <summary>指定したＩＤのループを取得</summary>
	public LoopType GetLoop< LoopType >( int _id ) where LoopType : MainMenuLoopBase
	{
		if( m_loop_table.ContainsKey( _id ) )
		{
			// The as cast gives null when the stored loop is not of LoopType.
			return m_loop_table[ _id ] as LoopType;
		}
		return null;
	}

	/// <summary>現在のループを取得</summary>
	public LoopType GetLoop< LoopType >() where LoopType : MainMenuLoopBase
	{
		return GetLoop<LoopType>( CurrentLoopId );
	}

	/// <summary>ループを取得</summary>
	public MainMenuLoopBase[] LoopList
	{
		get
		{
			// テーブルからループへ配列の変換作成
			MainMenuLoopBase[] array = new MainMenuLoopBase[ m_loop_table.Count ];
			m_loop_table.Values.CopyTo( array, 0 );
			return array;
		}
	}

	/// <summary>ループのＩＤを取得</summary>
	public int GetLoopId( MainMenuLoopBase _loop )
	{
		foreach( KeyValuePair<int, MainMenuLoopBase> itr in m_loop_table )
		{
			if( itr.Value == _loop )
			{
				return itr.Key;
			}
		}
		return INVALID_LOOP_ID;
	}

	/// <summary>イベントを呼ぶ</summary>
	public void CallEvent( string _method, params Object[] _param )
	{
		// 現在と次のループを呼ぶ
		CallLoopEvent( m_cur_loop, _method, _param );
		// m_next_loop is only set while a start delay holds, and CallLoopEvent rejects calls
		// during a delay. So this reaches the next loop only between SetStartDelayEnd and the
		// following Update.
		if( m_next_loop != null ){
			CallLoopEvent( m_next_loop, _method, _param );
		}
	}

	/// <summary>全てのループのイベントを呼ぶ</summary>
	public void CallEventAll( string _method, params Object[] _param )
	{
		// 全てのループを呼ぶ
		foreach( MainMenuLoopBase loop in m_loop_table.Values )
		{
			CallLoopEvent( loop, _method, _param );
		}
	}

	/// <summary>ループのイベントを呼ぶ</summary>
	private void CallLoopEvent( MainMenuLoopBase _loop, string _method, params Object[] _param )
	{
		// ユーザーイベントロック
		if( IsUserEventLock ){
			return;
		}
		
		// スタート待機
		if( m_is_start_delay ){
			return;
		}

		// ループがない
		if( _loop == null ){
			return;
		}

		// ユーザーロック確認
		if( _loop.IsUserEventLock ){
			return;
		}

		// ループを呼ぶ
		MethodInfo method = _loop.GetType().GetMethod( _method );
		if( method != null ){
			method.Invoke( _loop, _param );
		}
	}
}
