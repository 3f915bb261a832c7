/*
 * Plays a two-phase telop when RunAnime is called. First the sprite scales down from 1.2 times its
 * base scale while fading in, then holds for one second, then grows to twice its base scale while
 * fading out. A coroutine waits on flags set by the tweens' finish callbacks before each next
 * step. At the end it sends the configured message name to the listener object and clears the
 * running flag.
 */
using System.Collections;
using UnityEngine;

public class MenuBattleStartAnime : MonoBehaviour
{
	[SerializeField] UIFilledSprite m_Telop = null;
	GameObject m_EventListener = null;
	string m_EventEndAnime;

	Vector3 m_BaseScale;
	bool m_EndAnimeScale;
	bool m_EndAnimeAlpha;
	bool m_Running;

	public GameObject EventListener
	{
		get { return m_EventListener; }
		set { m_EventListener = value; }
	}
	public string EventEndAnime
	{
		get { return m_EventEndAnime; }
		set { m_EventEndAnime = value; }
	}
	public bool IsRunning
	{
		get { return m_Running; }
	}

	// Use this for initialization
	void Awake()
	{
		m_Running = false;
		// The base scale is recorded before the telop is shrunk to near zero and hidden, so both
		// phases scale relative to the authored size.
		if (m_Telop != null) {
			m_BaseScale = m_Telop.transform.localScale;
			m_Telop.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			m_Telop.gameObject.SetActive(false);
		}
	}

	public void RunAnime()
	{
		m_Running = true;
		StartCoroutine(AnimeSequence());
	}

	IEnumerator AnimeSequence()
	{
		m_Telop.gameObject.SetActive(true);
		// The same tween components serve both phases. Each is disabled while its from, to and
		// timing are set and Reset is called, then enabled to start.
		TweenScale ts = Common.Utility.AddComponentNoDuplication<TweenScale>(m_Telop.gameObject);
		ts.enabled = false;
		TweenAlpha ta = Common.Utility.AddComponentNoDuplication<TweenAlpha>(m_Telop.gameObject);
		ta.enabled = false;

		m_EndAnimeScale = m_EndAnimeAlpha = false;
		ts.from = m_BaseScale * 1.2f;
		ts.to = m_BaseScale;
		ts.duration = 0.5f;
		ts.method = UITweener.Method.EaseIn;
		ta.from = 0.0f;
		ta.to = 1.0f;
		ta.duration = 0.5f;
		ta.method = UITweener.Method.EaseIn;
		ts.Reset();
		ta.Reset();
		ts.onFinished += this.OnFinishAnimeScale;
		ta.onFinished += this.OnFinishAnimeAlpha;
		ts.enabled = true;
		ta.enabled = true;

		// Both flags must be set, so a phase ends only after the slower of the two tweens
		// finishes.
		while (m_EndAnimeScale == false ||
			m_EndAnimeAlpha == false) {
			yield return null;
		}

		yield return new WaitForSeconds(1.0f);

		m_EndAnimeScale = m_EndAnimeAlpha = false;
		ts.from = m_BaseScale;
		ts.to = m_BaseScale * 2.0f;
		ts.duration = 0.5f;
		ts.method = UITweener.Method.EaseIn;
		ta.from = 1.0f;
		ta.to = 0.0f;
		ta.duration = 0.5f;
		ta.method = UITweener.Method.EaseOut;
		ts.Reset();
		ta.Reset();
		ts.onFinished += this.OnFinishAnimeScale;
		ta.onFinished += this.OnFinishAnimeAlpha;
		ts.enabled = true;
		ta.enabled = true;

		while (m_EndAnimeScale == false ||
			m_EndAnimeAlpha == false) {
			yield return null;
		}

		// Without a listener or a message name the sequence simply ends. DontRequireReceiver keeps
		// a missing handler from raising an error.
		if (m_EventListener != null && !string.IsNullOrEmpty(m_EventEndAnime)) {
			m_EventListener.SendMessage(m_EventEndAnime, SendMessageOptions.DontRequireReceiver);
		}
		m_Running = false;
	}

	void OnFinishAnimeScale(UITweener tween)
	{
		m_EndAnimeScale = true;
	}

	void OnFinishAnimeAlpha(UITweener tween)
	{
		m_EndAnimeAlpha = true;
	}
}
