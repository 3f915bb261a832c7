/*
 * Plays the full-clear telop as a coroutine: it loads the EFFECT_CLACKER effect, fades the
 * background in while the telop slides in, then spawns the effect over it. After a 1.2 second wait
 * it fades the background out, releases the effect resource and hides itself. IsPlaying is true
 * for the whole run, so callers can poll it or yield on Play.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 制覇完了テロップの制御（エフェクトの処理等）を行います.
/// </summary>
public class PickingPerfectTelop : MonoBehaviour
{
	/// <summary>
	/// テロップにエフェクトを付ける場合に利用するコンテナ.
	/// </summary>
	public const string EFFECT_CLACKER = "eo002400";

	/// <summary>
	/// スライド演出を行うクラス.
	/// </summary>
	[SerializeField] private MenuSlideInOut m_slide_telop;
	
	/// <summary>
	/// 背景のアルファを変更し面にする.
	/// </summary>
	[SerializeField] private TweenAlpha m_tweenBG;
	
	/// <summary>
	/// 再生中かどうか.
	/// </summary>
	private bool m_is_playing;

	/// <summary>
	/// IsPlaying.
	/// </summary>
	public bool IsPlaying
	{
		get{ return m_is_playing; }
	}

	/// <summary>
	/// 制覇完了テロップを再生する.
	/// </summary>
	/// <returns>コルーチン.</returns>
	public IEnumerator Play()
	{
		// 再生中.
		m_is_playing = true;
		
		// オブジェクトを有効化する.
		gameObject.SetActive(true);
		
		// Requests the effect load and waits frame by frame until it is ready, before any visible
		// animation starts.
		EffectManager.LoadResourceRequest(EFFECT_CLACKER, EffectManager.GROUP_ID.NONE);
		while (!EffectManager.IsLoadedResource(EFFECT_CLACKER)) {
			yield return null;
		}

		// ここから制覇のための演出作成.
		
		// 背景を変化させるのに必要なフレーム時間.
		float nDurder = m_tweenBG.duration;
		
		m_tweenBG.enabled = true; // 有効化.
		// Reset before Play rewinds the background fade, so it starts from its beginning on every
		// run.
		m_tweenBG.Reset();
		m_tweenBG.Play(true);
		
		m_slide_telop.PlayAnime();
		
		// 背景を変化させるのに必要な時間を待つ.
		yield return new WaitForSeconds(nDurder);
		
		// eo002400
		GameObject eff = EffectManager.CreateGameObject(EFFECT_CLACKER, true);
		if (eff) {
			// The effect is parented under the telop, and it and all its children are moved onto
			// the telop's layer.
			eff.transform.parent = transform;// 階層評価.
			eff.layer = gameObject.layer;// 親と同じにする.
			
			// 子要素も.
			foreach (Transform t in eff.GetComponentsInChildren<Transform>()) {
				t.gameObject.layer = eff.layer;
			}
			
			eff.transform.localPosition = new Vector3(320f, 568f, 0f);// 位置調整.
			eff.transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
			eff.transform.localScale = Vector3.one * 200f;
		}
		
		// スプライト終了を待つ秒数.
		yield return new WaitForSeconds(1.2f);

		// スプライトアニメーションが終わったら、テロップを閉じる演出.
		m_tweenBG.duration = 0f;
		// A zero-duration play and Reset snap the tween to its start before the real reverse play
		// with the saved duration.
		m_tweenBG.Play(false);
		m_tweenBG.Reset();
		m_tweenBG.duration = nDurder;
		m_tweenBG.Play(false);
		
		yield return new WaitForSeconds(nDurder);
		
		// エフェクト削除のカウント.
		EffectManager.RemoveResource(EFFECT_CLACKER, -1);
		// The effect resource is released before hiding, and the flag is cleared last, so
		// IsPlaying stays true until the sequence ends.
		gameObject.SetActive(false);
		m_is_playing = false;
	}
}
