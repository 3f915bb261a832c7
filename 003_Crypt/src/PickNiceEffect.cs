/*
 * Plays a one-shot rising effect. Setup activates the object and sets its TweenPosition to move up
 * _up_value units from _pos over 0.5 s. Play runs the tween and destroys the object once that time
 * has passed. Awake caches both components, so Setup relies on Awake having run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PickNiceEffect : MonoBehaviour {

	private TweenPosition	m_tween_y;
	private UISprite		m_game_object;

	//初期化、構造体が呼ばれたタイミングで設定が必要なものはここで設定
	private void Awake()
	{
		m_game_object = GetComponentInChildren<UISprite>();
		m_tween_y = GetComponent<TweenPosition>();
	}

	//新たなパラメータで初期化。１回呼び出せば後は呼ばなくても動く
	public void Setup( Vector3 _pos, float _up_value = 50.0f )
	{
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive (true);
		}
				
		m_game_object.MakePixelPerfect ();

		m_tween_y.duration = 0.5f;
		m_tween_y.from = _pos;
		m_tween_y.to = _pos + Vector3.up * _up_value;
		m_tween_y.Reset ();
	}
	
	public void Play () {
		StartCoroutine( EffectAnime_Coroutine() );
	}

	public IEnumerator EffectAnime_Coroutine()
	{
		float time_cnt = 0.0f;
		float duration = m_tween_y.duration;
		m_tween_y.Play(true);
		while(time_cnt < duration)
		{
			time_cnt += Time.deltaTime;
			yield return null;
		}

		// The whole object is removed, so each instance plays only once.
		DestroyImmediate( gameObject );
	}

}
