/*
 * Base class for one menu loop, holding the lifecycle hooks called by the loop controller, an
 * event lock flag and its own coroutine runner.
 */
using System;
using System.Collections;

public class MainMenuLoopBase
{
	public class CoroutineParam
	{
		public IEnumerator m_itr;
		public MainMenuCoroutineerResult m_result;

		public Action m_finish;
	}

	private bool m_is_event_lock;

	private MainMenuCoroutiner m_coroutiner = new MainMenuCoroutiner();

	public bool IsUserEventLock { get { return m_is_event_lock; } set { m_is_event_lock = value; } }

	#region Coroutine

	/// <summary>
	/// キャンセルはLoop終了時のみ
	/// </summary>
	/// <returns>The coroutine.</returns>
	/// <param name="_itr">Itr.</param>
	/// <param name="_finish">Finish.</param>
	public MainMenuCoroutineerResult LoopCoroutine( IEnumerator _itr, Action _finish = null )
	{
		return m_coroutiner.StartCoroutine( _itr, _finish );
	}

	public void StopCoroutineAll()
	{
		m_coroutiner.StopCoroutineAll();
	}

	#endregion
	
	public virtual void OnSetup()
	{
	}

	public virtual void OnActive()
	{
	}
	public virtual void OnDeactive()
	{
	}
	
	public virtual void OnStart()
	{
	}
	public virtual void OnEnd()
	{
	}
	
	/// <summary>
	/// Loop coroutines advance here one step per OnUpdate, so an override that skips base.OnUpdate
	/// stops them. StopCoroutineAll runs their finish callbacks and discards them.
	/// </summary>
	public virtual void OnUpdate()
	{
		m_coroutiner.MoveNext();
	}
}
