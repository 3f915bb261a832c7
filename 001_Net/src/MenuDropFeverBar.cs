/*
 * Drives the fever gauge of the drop table. Init records the gauge's full x scale and hides the
 * bar, and the Apper coroutine flies the bar in from the upper left while shrinking and dimming it
 * from over-bright to normal. SetNowFeverTime, called repeatedly, shortens the gauge in proportion
 * to elapsed time while pulsing it, and switches to rapid flashing after 60 percent of the limit.
 * Disapper fades everything out and restores the width recorded by Init, and End resets all
 * colours to plain white. The timers and the flash counter persist between calls.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ドロップ表のフィーババー
/// </summary>
public class MenuDropFeverBar : MonoBehaviour
{
	//=================================================
	// private の変数宣言
	//=================================================
	[SerializeField] private UISprite[]		m_bar_bg		= null;			// バーの背景
	[SerializeField] private	UISprite	m_fever_meter	= null;			// ゲージ部分

	/// <summary>
	/// This is the full gauge width. SetNowFeverTime scales from it and Disapper restores it, so
	/// Init must run first.
	/// </summary>
	private float	m_fever_meter_width		;							// ゲージ幅

	/// <summary>
	/// Accumulates frame time toward the next 0.1 s flash toggle.
	/// </summary>
	float		m_cnt_time_flush;
	/// <summary>
	/// Holds the time elapsed within the current pulse of LightMeter.
	/// </summary>
	float		m_time_cnt_light;
	/// <summary>
	/// Even values brighten the bar and play the sound, and odd values restore normal colour.
	/// </summary>
	int			m_flush_index;

	// SE ID
	static private readonly int SE_BAR_FLUSH = 30370;

	//=================================================
	// public の関数宣言
	//=================================================
	public void Init() 
	{
		//幅を取得しておく
		m_fever_meter_width = m_fever_meter.transform.localScale.x;
		//消しとく
		foreach (var bg in m_bar_bg) {
			// Zero alpha keeps the bar invisible until Apper makes it opaque.
			bg.color = new Color(2.0f, 2.0f, 2.0f, 0.0f);
		}
		m_fever_meter.color	= new Color(2.0f, 2.0f, 2.0f, 0.0f);
	}

	/// <summary>
	/// 出現
	/// </summary>
	public	IEnumerator	Apper(float _time)
	{
		float time_cnt = 0f;

		//初期化
		gameObject.transform.localPosition = Vector3.Lerp(new Vector3(-633f, 300f), new Vector3(0f, 35f), 0f);

		//大きさを大きく
		gameObject.transform.localScale	= new Vector3(3.0f, 3.0f);

		while (time_cnt < _time)
		{
			time_cnt += Time.deltaTime;

			var rate =	time_cnt / _time;

			if(rate >= 1.0f){
				rate = 1.0f;
			}

			// Colour and scale both fall from 3 to 1. At rate 0.5 they are both 2, and the
			// position is halfway, at (-316.5, 167.5).
			var color	= 3.0f - rate * 2.0f;
			//白くしていく
			foreach (var bg in m_bar_bg) {
				bg.color = new Color(color, color, color, 1.0f);
			}
			m_fever_meter.color	= new Color(color, color, color, 1.0f);

			//座標を移動していく
			gameObject.transform.localPosition = Vector3.Lerp(new Vector3(-633f, 300f), new Vector3(0f, 35f), rate);

			//大きさも小さくしていく
			var scale = 3.0f - rate * 2.0f;
			gameObject.transform.localScale	= new Vector3(scale, scale);
			yield return null;
		}

		foreach (var bg in m_bar_bg) {
			bg.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		m_fever_meter.color	= new Color(1.0f, 1.0f, 1.0f);

		//終端の座標
		gameObject.transform.localPosition	= new Vector3(0f, 35f);

		//終端の大きさ
		gameObject.transform.localScale	= new Vector3(1.0f, 1.0f);
	}

	/// <summary>
	/// 消去
	/// </summary>
	public IEnumerator Disapper(float _time)
	{
		var time_cnt = 0f;

		while (time_cnt < _time)
		{
			time_cnt += Time.deltaTime;

			// Alpha falls linearly from 1 to 0 over the given time. The fully transparent values
			// are set after the loop.
			var rate		= time_cnt / _time;
			var alpha	= 1.0f - rate;

			foreach (var bg in m_bar_bg) {
				bg.color = new Color(1.0f, 1.0f, 1.0f, alpha);
			}
			m_fever_meter.color	= new Color(1.0f, 1.0f, 1.0f, alpha);

			//だんだん透過させる
			yield return null;
		}

		//徐々に透明度を下げていく処理
		foreach (var bg in m_bar_bg) {
			bg.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		}
		m_fever_meter.color	= new Color(1.0f, 1.0f, 1.0f, 0.0f);

		//ゲージの減らし具合の幅をもとに戻す
		Vector3	now_scale = m_fever_meter.transform.localScale;
		// Only the x scale is restored, so the next time the bar appears the gauge is full.
		m_fever_meter.transform.localScale	= new Vector3(m_fever_meter_width, now_scale.y, now_scale.z);
 	}

	/// <summary>
	/// 現在の時間状況
	/// </summary>
	/// <param name="_curr_time"></param>
	/// <param name="_limite_time"></param>
	public void	SetNowFeverTime(float _curr_time, float _limite_time)
	{
		// From 60 percent of the limit, for example 6 s of 10, the gauge flashes. Before that
		// point it pulses.
		if (_curr_time >= _limite_time * 0.6f)
		{
			// Time.deltaTime is accumulated here, so this method is meant to be called once per
			// frame.
			m_cnt_time_flush += Time.deltaTime;

			//0.1秒間隔でゲージを光らせる
			if (m_cnt_time_flush >= 0.1f)
			{
				FlushMeter();
				m_cnt_time_flush = 0.0f;
			}
		}else
		{
			LightMeter(0.7f);

		}


		//ゲージを減らす
		var val = m_fever_meter_width - m_fever_meter_width * (_curr_time / _limite_time);
		Vector3	now_scale = m_fever_meter.transform.localScale;
		m_fever_meter.transform.localScale	= new Vector3(val, now_scale.y, now_scale.z);

		//完全に減ったら非表示
		if (_curr_time >= _limite_time)
		{
			m_fever_meter.color	= new Color(1.0f, 1.0f, 1.0f, 1.0f);
			// At or past the limit, the width is pinned to 0.01 rather than to the zero or
			// negative value computed above.
			m_fever_meter.transform.localScale	= new Vector3(0.01f, now_scale.y, now_scale.z);
		}

	}

	/// <summary>
	/// フィーバー終了
	/// </summary>
	public void	End()
	{
		//中央がフラッシュしたら、戻す。
		foreach (var bg in m_bar_bg) {
			bg.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		m_fever_meter.color	= new Color(1.0f, 1.0f, 1.0f, 1.0f);
	}


	/// <summary>
	/// ゲージ全体を光らせる
	/// </summary>
	private	void	FlushMeter()
	{
		// Each call toggles the state. With a 0.1 s call interval the bar is bright for 0.1 s and
		// normal for 0.1 s, and the sound plays every 0.2 s.
		if (m_flush_index % 2 == 0) {
			m_fever_meter.color	= new Color(2.0f, 2.0f, 2.0f, 1.0f);
			foreach (var bg in m_bar_bg) {
				bg.color = new Color(2.0f, 2.0f, 2.0f, 1.0f);
			}
			SoundManager.Play(SND_TYP.SND_TYP_SE, SE_BAR_FLUSH, 1.0f, 0.0f, 0.0f);
		}
		else{ 
			m_fever_meter.color	= new Color(1.0f, 1.0f, 1.0f, 1.0f);
			foreach (var bg in m_bar_bg) {
				bg.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			}
		}
		m_flush_index++;
	}

	/// <summary>
	/// ゲージ全体を光らせる
	/// </summary>
	private void LightMeter(float _time_light)
	{
		m_time_cnt_light += Time.deltaTime;

		//_time_light秒間隔で音を鳴らす
		if (m_time_cnt_light >= _time_light) {
			SoundManager.Play(SND_TYP.SND_TYP_SE, SE_BAR_FLUSH, 1.0f, 0.0f, 0.0f);

			m_time_cnt_light = 0.0f;
		}

		// One sine cycle per interval gives a brightness from 1.0 to 2.0. A quarter of the way
		// through, 0.175 s of 0.7, it peaks at 2.0. Only the gauge pulses; the backgrounds keep
		// their colour.
		var val = 1.5f + 0.5f * Mathf.Sin(360.0f * (m_time_cnt_light / _time_light) * Mathf.Deg2Rad);

		m_fever_meter.color = new Color(val, val, val, 1.0f);
	}


}
