/*
 * Base class for one main menu loop. MainMenuLoopController calls these virtual hooks as loops are
 * set up, switched and updated, and each loop owns a MainMenuCoroutiner that OnUpdate steps. A
 * subclass that overrides OnUpdate must call the base version, or coroutines started with
 * LoopCoroutine never advance.
 */
using System.Collections;

/// <summary>
/// メインメニューループ
/// </summary>
public class MainMenuLoopBase
{
	public class CoroutineParam
	{
		public IEnumerator							m_itr;		// 実行
		public MainMenuCoroutineerResult			m_result;	// 遅延して実行するオブジェクト
		public System.Action						m_finish;	// 終了時に実行されるデリゲート
	}

	/// <summary>
	/// When true, MainMenuLoopController's event calls skip this loop.
	/// </summary>
	private bool	m_is_event_lock	= false;												// イベントロック中
	private MainMenuCoroutiner m_coroutiner = new MainMenuCoroutiner();						// コルーチン

	/// <summary>ユーザイベントロックを設定</summary>
	public bool IsUserEventLock
	{
		get { return m_is_event_lock; }
		set { m_is_event_lock = value; }
	}

	/// <summary>コルーチン呼び出し</summary>
	public MainMenuCoroutineerResult LoopCoroutine( IEnumerator _itr, System.Action _finish = null )
	{
		return m_coroutiner.StartCoroutine( _itr, _finish );
	}
	
	/// <summary>コルーチン終了</summary>
	public void StopCoroutineAll()
	{
		m_coroutiner.StopCoroutineAll();
	}

	/// <summary>初期化</summary>
	public virtual void OnSetup(){}

	/// <summary>アクティブ状態</summary>
	public virtual void OnActive(){}

	/// <summary>ディアクティブ状態</summary>
	public virtual void OnDeactive(){}

	/// <summary>ループ開始時</summary>
	public virtual void OnStart(){}

	/// <summary>ループ終了時</summary>
	public virtual void OnEnd(){}

	/// <summary>フレーム更新</summary>
	public virtual void OnUpdate(){
		m_coroutiner.MoveNext();
	}
}
