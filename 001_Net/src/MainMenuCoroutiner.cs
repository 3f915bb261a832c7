/*
 * Runs a list of IEnumerator coroutines by hand. Each MoveNext call steps every registered
 * coroutine once, unless the result it last yielded is still waiting. It then calls the finish
 * callbacks of the coroutines that ended and drops them. A yielded MainMenuCoroutineerResult is
 * used as is and a yielded IEnumerator is wrapped in one, so a coroutine can wait on time or on a
 * nested enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// コルーチン
/// </summary>
public class MainMenuCoroutiner
{
	/// <summary>パラメータ</summary>
	public class CoroutineParam
	{
		public IEnumerator					m_itr;		// 実行
		public MainMenuCoroutineerResult	m_result;	// 遅延して実行するオブジェクト
		public Action 						m_finish;	// 終了時に実行されるデリゲート
	}
	private List<CoroutineParam> m_coroutine_list = new List<CoroutineParam>();					// 実行中のコルーチンのリスト

	/// <summary>コルーチン呼び出し</summary>
	public MainMenuCoroutineerResult StartCoroutine( IEnumerator _itr, Action _finish = null )
	{
		CoroutineParam param = new CoroutineParam();
		param.m_itr = _itr;
		// This Once result is ready immediately, so the first MoveNext steps the new coroutine to
		// its first yield.
		param.m_result = new MainMenuCoroutineerResult();
		param.m_finish = _finish;
		m_coroutine_list.Add( param );
		return param.m_result;
	}
	
	/// <summary>コルーチン終了</summary>
	public void StopCoroutineAll()
	{
		// Every stored finish callback runs; the Clear afterwards also drops any coroutine that a
		// callback started.
		foreach( CoroutineParam param in m_coroutine_list.ToArray() ){
			// 処理が残っている場合は終了処理を呼び出す
			if( param.m_finish != null ){
				param.m_finish();
			}
		}
		m_coroutine_list.Clear();
	}

	/// <summary>待機処置</summary>
	public static MainMenuCoroutineerResult WaitForSeconds(float _time)
	{
		// 指定時間待機する結果を返す
		return new MainMenuCoroutineerResult(){ m_type = MainMenuCoroutineerResult.Type.Time, m_wait_time = _time	};
	}

	/// <summary>コルーチン更新</summary>
	public void MoveNext()
	{
		// Snapshot, so coroutines started or removed inside a step or finish callback don't break
		// either loop; ones added during this call first run on the next call.
		CoroutineParam[] param_array = m_coroutine_list.ToArray();

		// パラメータ
		foreach( CoroutineParam param in param_array){
			// 動いている命令がない
			if( param.m_itr == null ){
				continue;
			}
			bool is_update = true;

			// MainMenuCoroutineerResult型が返却された場合
			if( param.m_itr.Current is MainMenuCoroutineerResult ){
				param.m_result = (MainMenuCoroutineerResult)param.m_itr.Current;
			}
			// IEnumrator型が返却された場合
			else if( param.m_itr.Current is IEnumerator && ( param.m_result == null || param.m_result.m_enumerator != param.m_itr.Current ) ) {
				// Wrapped only when this enumerator isn't already the one held in m_result, so it
				// is not rewrapped on every frame it stays current.
				MainMenuCoroutineerResult res = new MainMenuCoroutineerResult();
				res.m_enumerator = (IEnumerator)param.m_itr.Current;
				res.m_type = MainMenuCoroutineerResult.Type.Enumrator;
				param.m_result = res;
			}
			
			// 待機中の結果
			if( param.m_result != null ){
				// 遅延更新
				param.m_result.Update();
				// 遅延状態
				if( param.m_result.IsEnableMove == false ){
					is_update = false;
				} else {
					param.m_result = null;
				}
			}
			
			// コルーチン更新
			if( is_update )
			{
				try{
					// 次が無い場合はコルーチンを削除
					if( param.m_itr.MoveNext() == false ){
						param.m_itr = null;
					}
				}
				// 実行時に発生した例外を除去して処理継続
				catch( System.Exception e ) {
					Debug.LogError( e );
					param.m_itr = null;
				}
			}
		}
		// コルーチンの後始末
		foreach( CoroutineParam param in param_array){
			if( param.m_itr != null ){
				continue;
			}
			// 削除終了を呼び出す
			if( param.m_finish != null ){
				param.m_finish();
			}
			// 管理から削除する
			param.m_result = null;
			m_coroutine_list.Remove( param );
		}
	}
}
