/*
 * Plays a full-screen change sequence. It raises the fade texture's alpha to 1, runs a
 * caller-supplied coroutine, plays a sound and waits for the telop's slide animation. It then
 * lowers the alpha to 0 and waits for a system message about the current map and stone level to
 * close. Play stores the delegate and starts __Play, and IsPlaying stays true from the first step
 * until that message closes. FadeIn and FadeOut share Fade, which reports progress through
 * IsFading.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

public class FieldDaimasekiChangeEffect : MonoBehaviour
{
	public delegate IEnumerator ChangeCoroutine(System.Action _call_back);

	[SerializeField]
	private GameObject				m_FadeTexture		= null;
	[SerializeField]
	private GameObject				m_TelopChangeRank	= null;		// テロップ演出オブジェクト

	private bool					m_is_playing		= false;
	private bool					m_is_wait_touch		= false;
	private bool 					m_is_fading			= false;
	private bool					m_is_touch			= false;
	private ChangeCoroutine			m_coroutine;

	public bool IsPlaying { get { return m_is_playing; } }
	public bool IsWaitTouch { get { return m_is_wait_touch; } }
	public bool IsFading { get { return m_is_fading; } }

	public void Play(ChangeCoroutine _change_coroutine)
	{
		m_coroutine = _change_coroutine;

		StartCoroutine(__Play());
	}
	public IEnumerator __Play()
	{
		m_is_playing = true;

		// フェード
		FadeOut(0.1f);
		while (IsFading) { yield return null; }

		if (m_coroutine != null)
		{
			bool is_end = false;
			// The delegate receives a callback that sets is_end. It must call that callback, or
			// this loop never exits and IsPlaying stays true.
			StartCoroutine(m_coroutine(() => { is_end = true; }));
			while (is_end == false) { yield return null; }
		}

		// 効果音
		SoundManager.Play(SND_TYP.SE, 30230);

		// テロップ
		m_TelopChangeRank.gameObject.SetActive(true);
		MenuSlideInOut slide_in = m_TelopChangeRank.GetComponent<MenuSlideInOut>();
		// Waits until the telop's MenuSlideInOut reports that its animation has finished.
		while(slide_in.isPlayingAnime) { yield return null; }

		// フェード
		FadeIn(0.1f);
		while (IsFading) { yield return null; }

		// lv up
		string message_text = GameDataManager.SystemText.SearchTextString("stone_map_rank");
		string str_map_name = string.Empty;
		string str_map_rank = string.Empty;
		GDSMapConfig.FieldBase fieldbase = GameDataManager.MapConfig.SearchFieldBase(PlayDataManager.PlayerData.CurMapID);
		// Fills the <MAP_NAME> and <STONE_LV> placeholders of the "stone_map_rank" text with the
		// current map's field name and the player's StoneLv.
		message_text = message_text.Replace("<MAP_NAME>", fieldbase.GetName());
		message_text = message_text.Replace("<STONE_LV>", PlayDataManager.PlayerData.StoneLv.ToString());
		ControlMessage.SetupForText(message_text, ControlMessage.DepthLevel.System, ControlMessage.ApperPos.MakePuzzle, ControlMessage.ColorPresetType.Default);
		ControlMessage.Open();
		while(ControlMessage.IsShowing) { yield return null; }

		// 終了
		m_is_playing = false;
	}

	//! フェードイン.
	public void FadeIn(float _sec)
	{
		StartCoroutine(Fade(_sec, 0.0f));
	}

	//! フェードアウト.
	public void FadeOut(float _sec)
	{
		StartCoroutine(Fade(_sec, 1.0f));
	}

	//! 共通フェード.
	private IEnumerator Fade(float _sec, float _alpha)
	{
		// Without a fade texture nothing animates and m_is_fading stays false, so callers waiting
		// on IsFading continue at once.
		if (!m_FadeTexture) yield break;

		TweenAlpha tween_alpha = TweenAlpha.Begin(m_FadeTexture.gameObject, _sec, _alpha);

		m_is_fading = true;

		while (tween_alpha.enabled) { yield return null; }

		m_is_fading = false;


		// The tween component is removed from the fade texture once it has disabled itself.
		UnityEngine.Object.Destroy(tween_alpha);
	}
}
