/*
 * One-shot popup effect. Setup activates the object and configures a 0.5 s tween that rises
 * _up_value units from _pos at z −19. Play runs the tween and destroys the object once the
 * duration has passed. Setup must come before Play, and Awake must already have cached the sprite
 * and tween.
 */
using UnityEngine;
using System.Collections;

public class PickNiceEffect : MonoBehaviour {

	#region 変数
	TweenPosition	m_tween_y;
	UISprite		m_game_object;
	#endregion

	#region メソッド
	// Use this for initialization
	void Awake () {
		m_game_object	= GetComponentInChildren<UISprite>();
		m_tween_y		= GetComponent<TweenPosition>();
	}

	public void Setup(Vector3 _pos, float _up_value = 50.0f )
	{
		// オブジェクトアクティブ化.
		if( !gameObject.activeSelf ) {
			gameObject.SetActive(true);
		}

		m_game_object.MakePixelPerfect();

		m_tween_y.duration = 0.5f;
		m_tween_y.from = new Vector3( _pos.x, _pos.y, -19.0f );
		m_tween_y.to = new Vector3( _pos.x, _pos.y, -19.0f ) + Vector3.up*_up_value;
		m_tween_y.Reset();
	}

	public void Play()
	{
		StartCoroutine( EffectAnime_Coroutine() );
	}

	public IEnumerator EffectAnime_Coroutine() {
		float time_cnt = 0.0f;
		float duration = m_tween_y.duration;

		m_tween_y.Play(true);
		while( time_cnt < duration){
			time_cnt += Time.deltaTime;
			
			yield return null;
		}

		// The object is destroyed here, so each instance plays only once.
		DestroyImmediate( gameObject );
	}
	#endregion
}
