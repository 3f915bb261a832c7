/*
 * Drives a glow's scale animation by copying settings from three inspector-set TweenScale
 * templates into one TweenScale on this object. Start makes sure that component exists, loads the
 * "always" template and gives it a random 0–1 s delay so several circles pulse out of step.
 * PlaySelect and PlayAttack swap in their own template, wait for its duration, then copy back the
 * "always" template and restart it. CopyTweenInfo writes into its first argument from its second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 選択中にまとう光
/// </summary>
public class PickingCircle : MonoBehaviour {

	private const float WAVE_DELTA = (Mathf.PI * 2.0f) * (1.0f / 40.0f);	//一周の40分の1

	//====== ゲームパラメータ ======
	//Scale
	[SerializeField]
	private TweenScale m_ScaleTweenAlways;
	[SerializeField]
	private TweenScale m_ScaleTweenSelect;
	[SerializeField]
	private TweenScale m_ScaleTweenAttack;

	//表示フラグ
	private bool m_bDisp = true;
	
	//開始処理
	void Start () {

		TweenScale scale = base.gameObject.GetComponent<TweenScale>();
		if( scale == null )
		{
			// The coroutines and ScaleAnimeDuration fetch this component without checking for
			// null, so it must exist.
			scale = base.gameObject.AddComponent<TweenScale>();
		}

		CopyTweenInfo( scale, m_ScaleTweenAlways );

		//最初はランダムにディレイ設定しておく
		scale.delay = UnityEngine.Random.value;
	}

	public void PlayAttack()
	{
		//攻撃再生開始
		StartCoroutine( PlayAttack_Coroutine() );
	}
	public void PlaySelect()
	{
		//択再生開始
		StartCoroutine( PlaySelect_Coroutine() );

		//====== 音 ======
		SoundManager.Play( SND_TYP.SND_TYP_SE, 20010, 1f, 0f, 0f );
	}

	//Scaleの再生時間を取得
	public float ScaleAnimeDuration()
	{
		// The result is whichever template's duration was copied last, so it differs between idle,
		// select and attack.
		return base.gameObject.GetComponent<TweenScale>().duration;
	}

	//====== コルーチン ======
	//選択演出中
	private IEnumerator PlaySelect_Coroutine()
	{
		TweenScale scale = base.gameObject.GetComponent<TweenScale>();
		
		//Scaleの初期化をして
		scale.Reset();
		
		//初期化が終わったからコピーして再生開始
		CopyTweenInfo( scale, m_ScaleTweenSelect );
		
		//アニメーションが終わるまで待機
		yield return new WaitForSeconds( scale.duration );
		
		//Scaleの初期化をして
		scale.Reset();
		
		//初期化が終わったからコピーして再生開始
		CopyTweenInfo( scale, m_ScaleTweenAlways );
		
		//攻撃の時は待機時間が0になっている状態なので、ここで時間を設定しておく
		scale.delay = 0.00f;
		//スケールはリセットしておかないと
		scale.Reset();
		
		//ここでは待機時間の設定をしておく
		scale.Play( true );
	}

	//攻撃演出中
	private IEnumerator PlayAttack_Coroutine()
	{
		TweenScale scale = base.gameObject.GetComponent<TweenScale>();
		
		//コピーして再生開始
		CopyTweenInfo( scale, m_ScaleTweenAttack );

		//Scaleの初期化をして
		scale.Reset();
		scale.Play( true );

		//アニメーションが終わるまで待機
		yield return new WaitForSeconds( scale.duration );
		

		//コピーして再生開始
		CopyTweenInfo( scale, m_ScaleTweenAlways );

		//攻撃の時は待機時間が0になっている状態なので、ここで時間を設定しておく
		scale.delay = 0.01f;
		//スケールはリセットしておかないと
		scale.Reset();

		//ここでは待機時間の設定をしておく
		scale.Play( true );
	}
	
	//====== 一般関数 ======
	public void SetDispFlg( bool _disp_flg ) 
	{ 
		//表示非表示に応じて、オブジェクトをアクティブにしておく
		gameObject.SetActive( _disp_flg);

		m_bDisp = _disp_flg;
	}
	
	//Scaleアニメーションをコピーしたい時のための関数
	private void CopyTweenInfo( TweenScale src, TweenScale dst )
	{
		src.animationCurve = dst.animationCurve;
		src.delay = dst.delay;
		src.duration = dst.duration;
		src.from = dst.from;
		src.to = dst.to;
		src.steeperCurves = dst.steeperCurves;
		// All seven fields are copied; the tween is not restarted here, so callers follow with
		// Reset or Play.
		src.style = dst.style;
	}
}
