/*
 * A wait state that MainMenuCoroutiner checks before stepping a coroutine. It finishes at once
 * (Once), when its timer reaches zero (Time), or when its enumerator runs out (Enumrator). Update
 * steps a nested enumerator through a child result, so an enumerator that yields another
 * enumerator waits for that one to end before it continues.
 */
using System;
using System.Collections;

/// <summary>
/// コルーチンの結果
/// </summary>
public class MainMenuCoroutineerResult
{
	public enum Type
	{
		Once,		// 一回で終了
		Time,		// 時間で終了
		Enumrator,	// 処理に依存し終了
	}
	public float m_wait_time = 0.0f;					// 合計の待機時間
	public IEnumerator m_enumerator = null;				// コルーチンの実行マネージャ
	public MainMenuCoroutineerResult m_child = null;	// 子
	public Type m_type = Type.Once;						// タイプ

	/// <summary>実行できるか</summary>
	public bool IsEnableMove
	{
		get
		{
			switch( m_type )
			{
			case Type.Once:			return true;
			// Example: WaitForSeconds(0.5) with 0.2-second frames goes 0.3, 0.1, then clamps to 0,
			// and reports ready after the third Update.
			case Type.Time:			return ( m_wait_time <= 0.0f );
			case Type.Enumrator:	return ( m_enumerator == null );
			}
			return true;			
		}
	}

	/// <summary>更新</summary>
	public void Update()
	{
		// 子コルーチンを呼ぶ
		if( m_child != null )
		{
			m_child.Update();
			if( m_child.IsEnableMove ){
				m_child = null;
			}
		}
		// 待機コルーチンを呼ぶ
		else if( m_enumerator != null ){
			// 次のコルーチンがないなら終了
			if( m_enumerator.MoveNext() == false )
			{
				m_enumerator = null;
			}
			// 次のコルーチンあり
			else
			{
				// 次のコルーチンが呼び出しが必要なら、コルーチンを探す
				IEnumerator child_enumerator = m_enumerator.Current as IEnumerator;
				if( child_enumerator != null )
				{
					m_child = new MainMenuCoroutineerResult();
					m_child.m_enumerator = child_enumerator;
					m_child.m_type = Type.Enumrator;
				}
			}
		}
		// 待ち時間更新
		if( m_wait_time > 0.0f ){
			m_wait_time = UnityEngine.Mathf.Max( m_wait_time - UnityEngine.Time.deltaTime, 0.0f );
		}
	}
}
