/*
 * Plays a world-shuffle presentation: a title telop scales and fades in, an explanation telop
 * follows, and separate calls run a full-screen fade and a short touch wait. Each public action
 * starts a coroutine and reports its progress through IsPlaying, IsWaitTouch or IsFading, which
 * callers can poll to run the steps in order. Initialize hides both telops so that Play can reveal
 * them. Start gives the fade texture a white pixel at zero alpha, so FadeOut can bring it up to
 * full opacity. The Coroutiner field is stepped once per frame in Update.
 */
using UnityEngine;
using System.Collections;

public class FieldWorldShuffle : MonoBehaviour {

	[SerializeField]
	private UITexture		m_FadeTexture;
	[SerializeField]
	private GameObject		m_TelopWF = null;
	[SerializeField]
	private GameObject		m_TelopWFExpo = null;

	private Coroutiner		m_coroutiner = new Coroutiner ();
	private	bool			m_is_playing;
	private	bool			m_is_wait_touch;
	private bool			m_is_fading;
	private	bool			m_is_touch;

	//---------------------------------------------------------------------------
	//	Func	:	プロパティ
	//---------------------------------------------------------------------------
	public bool IsPlaying{
		get{ return m_is_playing; }
	}
	public bool IsWaitTouch{
		get{ return m_is_wait_touch; }
	}
	public bool IsFading{
		get{ return m_is_fading; }
	}

	//---------------------------------------------------------------------------
	//	Func	:	初期化処理
	//---------------------------------------------------------------------------
	void Start () {
	
		if (m_FadeTexture) {
			var _texture = new Texture2D (1, 1);
			_texture.SetPixel (0, 0, Color.white);
			_texture.Apply ();
			
			m_FadeTexture.mainTexture = _texture;
			m_FadeTexture.color = Color.white;
			m_FadeTexture.alpha = 0.0f;
		}
	}
	
	void Update () {
		m_coroutiner.MoveNext();
	}

	//---------------------------------------------------------------------------
	//	Func	:	外部初期化関数
	//---------------------------------------------------------------------------
	public void Initialize()
	{
		m_TelopWF.SetActive( false );
		m_TelopWFExpo.SetActive( false );
	}

	//---------------------------------------------------------------------------
	//	Func	:	リソースの解放
	//	Arg		:	Non
	//	Ret		:	Non
	//---------------------------------------------------------------------------
	public void ReleaseResource()
	{
	}

	//---------------------------------------------------------------------------
	//	Func	:	演出開始
	//---------------------------------------------------------------------------
	public void Play()
	{
		StartCoroutine (__Play ());
	}
	public IEnumerator __Play(){
		
		m_is_playing = true;
		
		m_TelopWF.gameObject.SetActive (true);
		
		float sec_telop_in = 0.2f;
		
		var scl_telop = m_TelopWF.transform.localScale;
		// ScaleFrom with time 0 snaps the telop to 4.5 times its size, and ScaleTo then shrinks it
		// back over the same 0.2 s that the alpha tween uses.
		iTween.ScaleFrom (m_TelopWF.gameObject,
		                  iTween.Hash (
						"scale", scl_telop * 4.5f,
						"time", 0.0f
		));
		iTween.ScaleTo (m_TelopWF.gameObject,
		                iTween.Hash (
						"scale", scl_telop,
						"time", sec_telop_in,
						"easetype", iTween.EaseType.easeInExpo
		));
		TweenAlpha twn_alp_telop = TweenAlpha.Begin(m_TelopWF.gameObject, sec_telop_in, 1.0f);
		twn_alp_telop.from = 0.0f;
		
		// WAIT TELOP
		while(twn_alp_telop.enabled){
			yield return null;
		}
		
		m_TelopWFExpo.gameObject.SetActive (true);
		TweenAlpha twn_alp_telop_expo = TweenAlpha.Begin (m_TelopWFExpo, sec_telop_in, 1.0f);
		m_TelopWFExpo.GetComponent<UILabelGradation>().text = GameDataCommon.SystemText.SearchTextString("field_menu_world_shuffle_expo");
		twn_alp_telop_expo.from = 0.0f;

		// WAIT TELOP EXPO IN
		while(twn_alp_telop_expo.enabled){
			yield return null;
		}
		
		// Keeps the finished telops on screen for about one second before IsPlaying turns false.
		float time = 1.0f;
		while(time > 0.0f){
			time -= Time.deltaTime;
			yield return null;
		}
		
		m_is_playing = false;
	}

	public void WaitTouchPlay(){
		StartCoroutine (__WaitTouch());
	}
	public IEnumerator __WaitTouch(){
		
		m_is_wait_touch = true;

		float time = 3.0f;
		
		// The wait ends after about 3 seconds, or as soon as OnButtonClick has set m_is_touch,
		// whichever comes first.
		while(time > 0.0f && !m_is_touch){
			time -= Time.deltaTime;
			yield return null;
		}
		
		m_is_wait_touch = false;
	}

	void OnButtonClick(){
		// Sets the flag that __WaitTouch polls to end its wait early.
		m_is_touch = true;
	}

	/// <summary>
	/// FadeIn targets alpha 0 and FadeOut targets alpha 1, and both also tween the children of the
	/// two telops to the same alpha.
	/// </summary>
	public void FadeIn(float _sec){
		StartCoroutine (Fade (_sec, 0.0f));
	}
	public void FadeOut(float _sec){
		StartCoroutine (Fade (_sec, 1.0f));
	}

	/// <summary>
	/// IsFading follows only the fade texture's tween; the telop tweens share its duration and are
	/// destroyed with it. Without a fade texture the coroutine ends at once and IsFading never
	/// turns true.
	/// </summary>
	private IEnumerator Fade(float _sec, float _alpha){
		
		if(!m_FadeTexture){
			yield break;
		}
		var tween_alpha = TweenAlpha.Begin(m_FadeTexture.gameObject, _sec, _alpha);
		var tween_alpha_telop = TweenAlphaChild.Begin(m_TelopWF.gameObject, _sec, _alpha);
		var tween_alpha_telop_expo = TweenAlphaChild.Begin(m_TelopWFExpo.gameObject, _sec, _alpha);
		
		m_is_fading = true;
		while(tween_alpha.enabled){
			yield return null;
		}
		m_is_fading = false;

		Destroy(tween_alpha);
		Destroy(tween_alpha_telop);
		Destroy(tween_alpha_telop_expo);
	}
}
