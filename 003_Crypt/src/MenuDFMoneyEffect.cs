/*
 * Shows a one-shot text that floats upward and then destroys itself. Setup sets the label and a
 * 0.5 s TweenPosition from _pos rising by _up_value. Play runs the coroutine that starts the
 * tween. Call Setup before Play.
 */
using UnityEngine;
using System.Collections;

public class MenuDFMoneyEffect : MonoBehaviour
{
	private TweenPosition m_tween_y = null;
	private UILabelGradation m_label = null;
	void Awake()
	{
		m_label = GetComponentInChildren<UILabelGradation>();
		m_tween_y = GetComponent<TweenPosition>();
	}

	public void Setup( string _text, Vector3 _pos, float _up_value = 50.0f )
	{
		if( !gameObject.activeSelf ) {
			gameObject.SetActive( true );
		}

		m_label.transform.localScale = new Vector3( 32.0f, 32.0f );
		m_label.text = _text;

		m_tween_y.duration = 0.5f;
		m_tween_y.from = _pos;
		m_tween_y.to = _pos + Vector3.up * _up_value;

		m_tween_y.Reset();
	}

	public void Play()
	{
		StartCoroutine( EffectAnime_Coroutine() );
	}

	public IEnumerator EffectAnime_Coroutine()
	{
		float time_cnt = 0.0f;
		float duration = m_tween_y.duration;
		m_tween_y.Play( true );
		while( time_cnt < duration ) {
			time_cnt += Time.deltaTime;
			yield return null;
		}

		// Destroys the whole object once the duration has passed, so each instance plays only
		// once.
		DestroyImmediate( gameObject );
	}
}
