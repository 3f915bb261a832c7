/*
 * Runs enumerator-based coroutines by hand. StartCoroutine queues one, and each MoveNext call
 * advances every queued coroutine by at most one step. Before a coroutine steps, the value it
 * yielded last is examined, and a MainMenuCoroutineerResult or a nested IEnumerator becomes a wait
 * handle that must report IsEnableMove first. Finished coroutines have their finish callback run
 * and are removed in the same call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class MainMenuCoroutiner
{
	public class CoroutineParam
	{
		public IEnumerator m_itr;
		public MainMenuCoroutineerResult m_result;

		public Action m_finish;
	}
	
	private List<CoroutineParam> m_coroutine_list = new List<CoroutineParam>();

	public MainMenuCoroutineerResult StartCoroutine( IEnumerator _itr, Action _finish = null )
	{
		CoroutineParam param = new CoroutineParam ();
		param.m_itr = _itr;
		param.m_result = new MainMenuCoroutineerResult ();
		param.m_finish = _finish;
		m_coroutine_list.Add (param);

		return param.m_result;
	}
	
	public void StopCoroutineAll()
	{
		// Every finish callback runs, including those of unfinished coroutines, before the list is
		// cleared; iterating a copy lets a callback touch the list.
		foreach( var c in m_coroutine_list.ToArray () ) {
			if ( c.m_finish != null ) {
				c.m_finish();
			}
		}

		m_coroutine_list.Clear ();
	}
	
	public static MainMenuCoroutineerResult WaitForSeconds(float _time)
	{
		return new MainMenuCoroutineerResult (){
			m_type = MainMenuCoroutineerResult.Type.Time,
			m_wait_time = _time,
		};
	}

	public void MoveNext()
	{
		// Because this pass works on a copy, a coroutine started during the pass is first stepped
		// on the next call.
		CoroutineParam[] param_list = m_coroutine_list.ToArray ();
		foreach( var c in param_list ) {
			if ( c.m_itr == null ) {
				continue;
			}

			bool is_move_next = true;

			if (c.m_itr.Current is MainMenuCoroutineerResult) {
				c.m_result = c.m_itr.Current as MainMenuCoroutineerResult;
			} else if ( c.m_itr.Current is IEnumerator && ( c.m_result == null || c.m_result.m_enumerator != c.m_itr.Current ) ){
				MainMenuCoroutineerResult result = new MainMenuCoroutineerResult();
				result.m_enumerator = (IEnumerator)c.m_itr.Current;
				result.m_type = MainMenuCoroutineerResult.Type.Enumrator;
				c.m_result = result;
			}
			
			if (c.m_result != null) {
				c.m_result.Update();
				if( !c.m_result.IsEnableMove ) {
					is_move_next = false;
				} else {
					// The handle is dropped once its wait is over, so the coroutine steps in this
					// same call.
					c.m_result = null;
				}
			}
			
			if (is_move_next) {
				try {
					if (!c.m_itr.MoveNext()) {
						c.m_itr = null;
					}
				} catch (Exception e) {
					UnityEngine.Debug.LogError(e);
					c.m_itr = null;
				}
			}
		}
		
		// 終了したコルーチンを削除
		foreach( var c in param_list ) {
			if ( c.m_itr != null ) {
				continue;
			}

			if ( c.m_finish != null ) {
				c.m_finish();
			}

			c.m_result = null;
			m_coroutine_list.Remove(c);
		}
	}
}
