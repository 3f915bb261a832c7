/*
 * Drives a timing push button. Setup sets its label and undoes any earlier press effect.
 * PlayPushAnime tints the button sprite above white and restarts the effect's alpha tween and the
 * scale tween for one tween duration. ShowButton and HideButton turn input on or off and set the
 * colours.
 */
using UnityEngine;
using System.Collections;

public class PickTimingButton : MonoBehaviour {

	private TweenScale m_tween_scale;

	[SerializeField]
	private UILabelGradation m_button_label = null;
	[SerializeField]
	private UITexture m_button_effect = null;
	[SerializeField]
	private UISprite m_button_sprite = null;

	void Awake() {
		m_tween_scale = GetComponent<TweenScale>();
	}

	/// <summary>
	/// セットアップ
	/// </summary>
	/// <param name="_button_label">ボタン上に表示される文字(GetItem とか、FreeMake とか)</param>
	public void Setup(string _button_label) {
		m_button_label.text = _button_label;
		m_tween_scale.Reset();
		// スプライトの色を戻す
		var button = gameObject.GetComponentInChildren<UIImageButton>();
		button.target.color = new Color(1.0f, 1.0f, 1.0f);
	}

	/// <summary>
	/// ボタンのアニメを再生
	/// </summary>
	public void PlayPushAnime() {
		StartCoroutine(PushCorutine());
	}
	/// <summary>
	/// The brighter tint lasts exactly the scale tween's duration before being set back to white.
	/// </summary>
	private IEnumerator PushCorutine() {
		// スプライトを光らせる
		UIImageButton button = gameObject.GetComponentInChildren<UIImageButton>();
		button.target.color = new Color(2.0f, 2.0f, 2.0f);
		// エフェクトのアニメ開始
		m_button_effect.GetComponent<TweenAlpha>().Reset();
		// ボタンをサクていする
		m_tween_scale.enabled = true;
		m_tween_scale.Reset();
		m_tween_scale.Play(true);
		yield return new WaitForSeconds(m_tween_scale.duration);
		// スプライトの色を戻す
		button.target.color = new Color(1.0f, 1.0f, 1.0f);
	}

	public void ShowButton() {
		gameObject.GetComponentInChildren<BoxCollider>().enabled = true;

		m_button_sprite.color			= new Color(1.0f, 1.0f, 1.0f);
		m_button_label.color			= new Color(1.0f, 1.0f, 1.0f);
		m_button_effect.gameObject.SetActive(true);
	}

	/// <summary>
	/// Multiplies every colour channel, alpha included, by 0.75, so each call dims further: two
	/// calls leave 0.5625. ShowButton sets plain white with full alpha again.
	/// </summary>
	public void HideButton() {
		gameObject.GetComponentInChildren<BoxCollider>().enabled = false;
		m_button_sprite.color			*= 0.75f;
		m_button_label.color			*= 0.75f;
		m_button_effect.gameObject.SetActive(false);
	}
}
