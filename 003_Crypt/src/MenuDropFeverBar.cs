/*
 * Drives the fever gauge. Init records the meter's full width (its x scale) and makes every sprite
 * transparent, so it must run first. The Apper coroutine flies the bar in from the upper left
 * while it shrinks from triple size and dims to normal colour. SetNowFeverTime, called per frame,
 * narrows the meter as time passes and either pulses it or flashes it. Disapper fades everything
 * out and restores the full width, and End resets the colours to opaque white.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// メニュードロップゲーム専用ですので。
/// フィーバーゲージの表示を管理するクラス
/// </summary>
public class MenuDropFeverBar : MonoBehaviour
{
	[SerializeField]
	private UISprite[] m_bar_bg;

	[SerializeField]
	private UISprite m_fever_meter;
	private float m_fever_meter_width;

	private float m_cnt_time_flush;

	/// <summary>
	/// Sound ID passed to SoundManager.Play for both the pulse and the flash.
	/// </summary>
	private static readonly int SE_BAR_FLUSH = 30370;
	private float m_time_cnt_light;
	private int m_flush_index;

	public void Init()
	{
		m_fever_meter_width = m_fever_meter.transform.localScale.x;

		foreach( var bar in m_bar_bg ) {
			bar.color = new Color( 2.0f, 2.0f, 2.0f, 0.0f );
		}
		m_fever_meter.color = new Color( 2.0f, 2.0f, 2.0f, 0.0f );
	}

	/// <summary>
	/// ゲージを表示させる
	/// </summary>
	/// <returns>The apper.</returns>
	/// <param name="_time">Time.</param>
	public IEnumerator Apper( float _time )
	{
		float time_cnt = 0.0f;

		// A lerp factor of 0 yields the start point (-633, 300).
		gameObject.transform.localPosition = Vector3.Lerp( new Vector3( -633.0f, 300.0f ), new Vector3( 0.0f, 35.0f ), 0.0f );

		gameObject.transform.localScale = new Vector3( 3.0f, 3.0f );

		while( time_cnt < _time ) {
			time_cnt += Time.deltaTime;

			// Rate is clamped to 1. At half time, rate 0.5 gives colour 2.0, scale 2.0 and
			// position (-316.5, 167.5).
			float rate = time_cnt / _time;

			if( rate >= 1.0f ) { rate = 1.0f; }

			float color = 3.0f - rate * 2.0f;
			foreach( var bar in m_bar_bg ) {
				bar.color = new Color( color , color , color , 1.0f );
			}
			m_fever_meter.color = new Color( color , color , color , 1.0f );

			gameObject.transform.localPosition = Vector3.Lerp( new Vector3( -633.0f, 300.0f ), new Vector3( 0.0f, 35.0f ), rate );

			float scale = 3.0f - rate * 2.0f;

			gameObject.transform.localScale = new Vector3( scale, scale );
			yield return null;
		}

		// Final values are set explicitly, so a zero or negative _time, which skips the loop,
		// still ends in the resting state.
		foreach( var bar in m_bar_bg ) {
			bar.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
		}
		m_fever_meter.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );

		gameObject.transform.localPosition =  new Vector3( 0.0f, 35.0f );
		gameObject.transform.localScale = new Vector3( 1.0f, 1.0f );
	}

	/// <summary>
	/// ゲージを隠す
	/// </summary>
	/// <returns>The disapper.</returns>
	/// <param name="_time">Time.</param>
	public IEnumerator Disapper( float _time )
	{
		float time_cnt = 0.0f;

		while( time_cnt < _time ) {
			time_cnt += Time.deltaTime;

			// Alpha can dip below 0 on the last frame; the values after the loop settle it at 0.
			float alpha = 1.0f - ( time_cnt / _time );
			foreach( var bar in m_bar_bg ) {
				bar.color = new Color( 1.0f, 1.0f, 1.0f, alpha );
			}
			m_fever_meter.color = new Color( 1.0f, 1.0f, 1.0f, alpha );

			yield return null;
		}

		foreach( var bar in m_bar_bg ) {
			bar.color = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
		}
		m_fever_meter.color = new Color( 1.0f, 1.0f, 1.0f, 0.0f );

		// Restores the full width, so the next fever starts with a full meter.
		var now_scale = m_fever_meter.transform.localScale;
		m_fever_meter.transform.localScale = new Vector3( m_fever_meter_width, now_scale.y, now_scale.z );
	}


	/// <summary>
	/// メニューゲージに表示する経過時間の設定
	/// </summary>
	/// <param name="_curr_time">Curr time.</param>
	/// <param name="_limite_time">Limite time.</param>
	public void SetNowFeverTime( float _curr_time, float _limite_time )
	{
		// From 60% of the limit onward, the meter flashes every 0.1 s; before that it pulses. With
		// a 10 s limit, flashing starts at 6 s.
		if( _curr_time >= ( _limite_time * 0.6f ) ) {
			m_cnt_time_flush += Time.deltaTime;

			if( m_cnt_time_flush >= 0.1f ) {
				FlushMeter();
				m_cnt_time_flush = 0.0f;
			}
		}
		else {
			LightMeter( 0.7f );
		}

		// Width shrinks linearly with time: a full width of 200 at 2.5 s of a 10 s limit gives
		// 150.
		float width = m_fever_meter_width - ( m_fever_meter_width * ( _curr_time / _limite_time ) );
		var scale = m_fever_meter.transform.localScale;
		m_fever_meter.transform.localScale = new Vector3( width, scale.y, scale.z );

		// At or past the limit, the width is pinned to 0.01 instead of reaching zero or going
		// negative.
		if( _curr_time >= _limite_time ) {
			m_fever_meter.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
			m_fever_meter.transform.localScale = new Vector3( 0.01f, scale.y, scale.z );
		}
	}

	public void End()
	{
		foreach( var bar in m_bar_bg ) {
			bar.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
		}

		m_fever_meter.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
	}

	private void FlushMeter()
	{
		// Even calls brighten the meter and play the sound, odd calls restore it, so one blink
		// cycle lasts 0.2 s.
		if( ( m_flush_index % 2 ) == 0 ) {
			m_fever_meter.color = new Color( 2.0f, 2.0f, 2.0f, 1.0f );
			foreach( var bar in m_bar_bg ) {
				bar.color = new Color( 2.0f, 2.0f, 2.0f, 1.0f );
			}
			SoundManager.Play( SND_TYP.SND_TYP_SE, SE_BAR_FLUSH, 1.0f, 0, 0 );
		}
		else {
			m_fever_meter.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
			foreach( var bar in m_bar_bg ) {
				bar.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
			}
		}

		m_flush_index++;
	}

	private void LightMeter( float _time_light )
	{
		m_time_cnt_light += Time.deltaTime;

		if( m_time_cnt_light >= _time_light ) {
			SoundManager.Play( SND_TYP.SND_TYP_SE, SE_BAR_FLUSH, 1.0f, 0, 0 );
			m_time_cnt_light = 0.0f;
		}
		// Brightness runs from 1.0 to 2.0 over one period. With a 0.7 s period it peaks at 0.175
		// s, and the sound plays each time the counter wraps.
		float color = 1.5f + 0.5f * Mathf.Sin( 360.0f * ( m_time_cnt_light / _time_light ) * Mathf.Deg2Rad );

		m_fever_meter.color = new Color( color, color, color, 1.0f );
	}
}
