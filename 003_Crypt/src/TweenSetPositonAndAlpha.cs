/*
 * Slides the object and fades its sprites in or out using NGUI tweens. Awake records the resting
 * position. Show moves from rest minus m_amount to rest while alpha goes 0 to 1. Hide moves from
 * rest to rest plus m_amount while alpha goes 1 to 0, or clears alpha instantly. Tween components
 * are reused through AddComponentNoDuplication, and IsEnd reports when the position tween has
 * finished.
 */
using UnityEngine;

public class TweenSetPositonAndAlpha : MonoBehaviour
{

	[SerializeField]
	private float m_delay;

	[SerializeField]
	private float m_dulation = 0.3f;

	[SerializeField]
	private Vector3 m_amount = new Vector3(0.0f,0.0f,0.0f);

	private Vector3 m_original_pos;

	private bool m_is_end = false;

	void Awake()
	{
		m_original_pos = this.transform.localPosition;
	}

	public void Show()
	{
		m_is_end = false;
		//ポジション
		TweenPosition tweenPos = GameManager.AddComponentNoDuplication<TweenPosition>(this.gameObject);
		// Disabled while being configured, then Reset and enabled, so it restarts from its from
		// value even if it was already running.
		tweenPos.enabled = false;
		tweenPos.duration = m_dulation;
		tweenPos.delay = m_delay;
		tweenPos.method = UITweener.Method.EaseOut;
		tweenPos.from = m_original_pos - m_amount;
		tweenPos.to = m_original_pos;
		tweenPos.Reset();
		tweenPos.enabled = true;
		// Only the position tween sets the end flag; the alpha tweens share its duration and
		// delay.
		tweenPos.onFinished = (UITweener x) => 
		{
			m_is_end = true;
		};

		//αフェード
		UISprite[] sprites = this.GetComponentsInChildren<UISprite>();
		foreach(var sprite in sprites)
		{
			TweenAlpha tweenAlpha = GameManager.AddComponentNoDuplication<TweenAlpha>(sprite.gameObject);
			tweenAlpha.enabled = false;
			tweenAlpha.duration = m_dulation;
			tweenAlpha.delay = m_delay;
			tweenAlpha.method = UITweener.Method.EaseOut;
			tweenAlpha.from = 0.0f;
			tweenAlpha.to = 1.0f;
			tweenAlpha.Reset();
			tweenAlpha.enabled = true;
		}
	}

	public void Hide(bool _no_anime = false)
	{

		UISprite[] sprites = this.GetComponentsInChildren<UISprite>();

		//アニメを使わずに消す場合
		if(_no_anime)
		{
			foreach(var sprite in sprites)
			{
				// Instant hide sets the colour to white at zero alpha, replacing any tint, and
				// reports the end at once.
				sprite.color = new Color(1f,1f,1f,0f);
			}
			m_is_end = true;

			return;
		}

		m_is_end = false;
		//ポジション
		TweenPosition tweenPos = GameManager.AddComponentNoDuplication<TweenPosition>(this.gameObject);
		tweenPos.enabled = false;
		tweenPos.duration = m_dulation;
		tweenPos.delay = m_delay;
		tweenPos.method = UITweener.Method.EaseOut;
		tweenPos.from = m_original_pos;
		tweenPos.to = m_original_pos + m_amount;
		tweenPos.Reset();
		tweenPos.enabled = true;
		tweenPos.onFinished = (UITweener x) => 
		{
			m_is_end = true;
		};

		//αフェード
		
		foreach(var sprite in sprites)
		{
			TweenAlpha tweenAlpha = GameManager.AddComponentNoDuplication<TweenAlpha>(sprite.gameObject);
			tweenAlpha.enabled = false;
			tweenAlpha.duration = m_dulation;
			tweenAlpha.delay = m_delay;
			tweenAlpha.method = UITweener.Method.EaseOut;
			tweenAlpha.from = 1.0f;
			tweenAlpha.to = 0.0f;
			tweenAlpha.Reset();
			tweenAlpha.enabled = true;
		}
	}

	/// <summary>
	/// False from a Show or animated Hide call until the position tween finishes.
	/// </summary>
	public bool IsEnd()
	{
		return m_is_end;
	}
}
