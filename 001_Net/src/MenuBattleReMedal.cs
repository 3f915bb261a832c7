/*
 * Plays a coroutine effect in which a ball jitters while a circle grows. Then _dlg fires, the
 * circle hides, and the ball fades out over half a second before _end_dlg fires. Both callbacks
 * must be non-null.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MenuBattleReMedal : MonoBehaviour
{
	[SerializeField]
	UISprite m_Circle;
	
	[SerializeField]
	UISprite m_Ball;

	private void Awake()
	{
	}

	/// <summary>
	/// 演出開始
	/// </summary>
	public void StartAnime( Action _dlg, Action _end_dlg, float _time )
	{
		StartCoroutine( Anim( _dlg, _end_dlg, _time ) );
	}

	/// <summary>
	/// アニメーションの再生
	/// </summary>
	/// <param name="_dlg">ボールが消えるタイミングで呼ばれる</param>
	/// <param name="_end_dlg">演出終了時に呼ばれる</param>
	/// <param name="_time">再生時間</param>
	private IEnumerator Anim( Action _dlg, Action _end_dlg, float _time )
	{
		float elp_time = 0;
		Vector3 circle_base_scale = m_Circle.transform.localScale;

		while( elp_time < _time ){

			//	円のスケール処理
			if( elp_time < ( _time * 0.5f ) ){
				m_Circle.transform.localScale = Vector3.one * 0.01f;
			} else {
				// In the second half the scale grows with the square of progress, e.g. at 75% of
				// _time progress is 0.5 and the scale is 0.25 of the original.
				float c_cos = ( elp_time - ( _time * 0.5f ) ) / ( _time * 0.5f );
				float c_rate = c_cos * c_cos;
				if( c_rate < 0.01f )
					c_rate = 0.01f;
				m_Circle.transform.localScale = circle_base_scale * c_rate;
			}

            //	ボールの震わせ処理
            float x = Mathf.Cos(UnityEngine.Random.Range(0.0f, 1.0f) * Mathf.PI * 2) * 4.0f;
            float y = Mathf.Sin(UnityEngine.Random.Range(0.0f, 1.0f) * Mathf.PI * 2) * 4.0f;
            m_Ball.transform.localPosition = new Vector3(x, y, m_Ball.transform.position.z);

			yield return null;
			// Time is added after the yield, so the first frame runs with zero elapsed; a _time of
			// 0 or less skips the loop and fires _dlg at once.
			elp_time += Time.deltaTime;
		}

		//	1フレーム着地で消す
		_dlg();
		m_Circle.enabled = false;
		//  徐々に消す演出に切り替え
		m_Ball.transform.localPosition = Vector3.zero;
		m_Ball.transform.localScale    = new Vector3(131, 131, 1);
		float alpha_time = 0.5f;
		while (alpha_time > 0){
			m_Ball.alpha = alpha_time / 0.5f;
			
			yield return null;
			alpha_time -= Time.deltaTime;
		}

		_end_dlg();
	}
}
