/*
 * Shows a short floating text effect. Setup writes the text and points the cached position tween
 * from a given position to a point higher by the rise amount. Play runs the tween, counts frame
 * time up to its duration, then destroys the object immediately.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 入手系演出クラス
/// </summary>
public class MenuDFMoneyEffect : MonoBehaviour
{
	//=================================================
	// public メンバ関数
	//=================================================
	private TweenPosition	m_tween_y = null;

	private UILabelGradation m_label = null;

	public void	Setup(string _text
					 ,	Vector3 _pos, float _up_value = 50.0f)
	{
		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
		m_label.transform.localScale = new Vector3(32.0f, 32.0f);
		m_label.text = _text;
		m_tween_y.duration	= 0.5f;
		m_tween_y.from	= _pos;
		m_tween_y.to	= _pos + Vector3.up * _up_value;
		// Setup relies on Awake having cached the label and the tween. The rise defaults to 50
		// units, so a start y of 100 ends at 150.
		m_tween_y.Reset();
	}

	public void Play()
	{
		StartCoroutine(EffectAnime_Coroutine());
	}

	public IEnumerator EffectAnime_Coroutine()
	{
		var time_cnt = 0.0f;
		var duration = m_tween_y.duration  ;

		m_tween_y.Play(true);

		// Completion is judged by elapsed frame time rather than by the tween's own finish
		// callback.
		while (time_cnt < duration)
		{
			time_cnt += Time.deltaTime;

			yield return null;
		}

		DestroyImmediate(gameObject);
	}


	//=================================================
	// private メンバ関数
	//=================================================
	
	void Awake()
	{
		m_label  = GetComponentInChildren<UILabelGradation>();
		m_tween_y = GetComponent<TweenPosition>();
	}

}
