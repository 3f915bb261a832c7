/*
 * Slides this object between the position recorded in Awake and a point offset by a set amount,
 * while fading every child sprite: in for Show and out for Hide. Each call reuses or adds the
 * tween components, configures them while disabled, then resets and enables them. IsEnd reports
 * completion of the position tween only.
 */
using UnityEngine;


public class TweenSetPositonAndAlpha : MonoBehaviour 
{
	[SerializeField] private float m_delay;

	[SerializeField]
	private float m_dulation = 0.3f;

	[SerializeField]
	private Vector3 m_amount = new Vector3(0.0f,0.0f,0.0f);

	/// <summary>
	/// This is the anchor for both directions: Show ends here and Hide starts here.
	/// </summary>
	private Vector3 m_original_pos;

	private bool m_is_end = false;

	void Awake () 
	{
		//現在の位置をオリジナルポジションに保存
		m_original_pos = this.transform.localPosition;
	}

	public void Show()
	{ 
		m_is_end = false;

		//表示
		TweenPosition comp = Common.Utility.AddComponentNoDuplication<TweenPosition>(this.gameObject);
		comp.enabled = false;
	
		comp.duration = m_dulation;
		comp.delay = m_delay;
		comp.method = UITweener.Method.EaseOut;
		// With an amount of (0, -20, 0), Show moves from 20 above the original position down to
		// it, and Hide moves from it to 20 below.
		comp.from = m_original_pos - m_amount;
		comp.to = m_original_pos;
		comp.Reset();
	
		comp.enabled = true;

		// Assigning rather than adding replaces any callback left over from an earlier Show or
		// Hide.
		comp.onFinished = (  (UITweener x)=>{ 
                                 m_is_end = true;
                             });

		UISprite[] sprites = this.GetComponentsInChildren<UISprite>();

		// The alpha tweens share the position tween's duration and delay, so they finish together.
		// Their completion is not tracked.
		foreach( UISprite should_show in sprites )
		{ 
			TweenAlpha alpha_comp = Common.Utility.AddComponentNoDuplication<TweenAlpha>(should_show.gameObject );
			alpha_comp.enabled = false;

			alpha_comp.duration = m_dulation; 
			alpha_comp.delay = m_delay;
			alpha_comp.method = UITweener.Method.EaseOut;
			alpha_comp.from = 0.0f;
			alpha_comp.to = 1.0f;
			alpha_comp.Reset();

			alpha_comp.enabled = true;
		}




	}

	public void Hide(bool _no_anime = false)
	{  
        UISprite[] sprites =this.GetComponentsInChildren<UISprite>();
		
		//アニメーション無しの場合はよけて表示しない
		if (_no_anime)
		{ 
			foreach( UISprite should_show in sprites )
			{ 
				should_show.color = new Color(1.0f,1.0f,1.0f,0.0f);
			}
	
			m_is_end = true;

			return;

		}

		m_is_end = false;
	
		TweenPosition comp = Common.Utility.AddComponentNoDuplication<TweenPosition>(this.gameObject);
		comp.enabled = false;
	
		comp.duration = m_dulation;
		comp.delay = m_delay;
		comp.method = UITweener.Method.EaseOut;
		comp.from = m_original_pos;
		comp.to = m_original_pos + m_amount;
		comp.Reset();
	
		comp.enabled = true;

		comp.onFinished = (( UITweener x )=>{ 
                                 m_is_end = true;
                             });

		foreach( UISprite should_show in sprites )
		{ 
			TweenAlpha alpha_comp = Common.Utility.AddComponentNoDuplication<TweenAlpha>(should_show.gameObject );
			alpha_comp.enabled = false;

			alpha_comp.duration = m_dulation; 
			alpha_comp.delay = m_delay;
			alpha_comp.method = UITweener.Method.EaseOut;
			alpha_comp.from = 1.0f;
			alpha_comp.to = 0.0f;
			alpha_comp.Reset();

			alpha_comp.enabled = true;


		}




	}

	/// <summary>
	/// 終了しているか
	/// </summary>
	/// <returns></returns>
	public bool IsEnd(){ 

		return m_is_end;
	}




}
