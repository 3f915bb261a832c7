/*
 * Shows a logo through a chain of callbacks. Start shows the UI and tweens its alpha from 0 to 1
 * over m_FadeInTime. The tween's onFinished starts DrawTalteTia, which waits m_KeepTime.
 * HideTalteTia then tweens from 1 to 0 over m_FadeOutTime, and that tween's onFinished starts the
 * screen fade-out and requests the scene end. With no logo object the chain stops at Start and the
 * scene end is never requested.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Logo script.
/// 
/// UnityLogo表示のために用いるスクリプト
/// </summary>
/// 
/// <remarks>
/// 
/// ---------------------------------------
/// UnityLogo表示のロジック
/// 
/// まず フェードインを行う
/// 完了後 一定時間表示
/// 完了後 フェードアウトを行う。
/// 完了後 初期化Sceneに移動する
/// 
/// プレイやコンフィグの読み込み完了していない状態でinitSceneに移動してもよい
/// ---------------------------------------
/// </remarks>
public class LogoScript : MonoBehaviour {

	[SerializeField] private GameObject 	m_TalteTiaUI = null;				//! ロゴ表示用のUIオブジェクト
	[SerializeField] private float			m_FadeInTime = 1.0f;			//! フェードイン時間
	[SerializeField] private float 			m_KeepTime = 1.0f;				//! 表示している時間
	[SerializeField] private float 			m_FadeOutTime = 1.0f;			//! フェードアウト時間
	/// <summary>
	/// Starts at 0 and only accumulates, so the display wait runs once.
	/// </summary>
	private float							m_taltetia_draw_time;			//! UnityLogo描画時間

	/*
	 * SceneScript
	 */
	void Start()
	{		
		// ロゴを表示する
		ShowTalteTia();
	}

	/*
	 * UnlyProロゴ表示
	 */
	private IEnumerator DrawTalteTia( )
	{
		// With m_KeepTime 1.0 at 60 fps this takes about 60 frames.
		while( m_taltetia_draw_time < m_KeepTime )
		{
			m_taltetia_draw_time += Time.deltaTime;
			yield return null;
		}

		HideTalteTia();
	}

	/*
	 * フェードアウト 
	 */
	private IEnumerator FadeOut( )
	{
		// フェードアウト
		MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
		
		// The scene end is requested only after the screen fade-out is complete.
		while( !MenuFade.IsFadeOut() )
		{
			yield return null;
		}

		// シーン移動
		SceneManager.RequestEndScene(this.gameObject);
	}

	/*
	 * UnityPro表示 
	 */
	private void ShowTalteTia( )
	{
		// オブジェなしなら処理しない
		if( m_TalteTiaUI == null )
		{
			return;
		}

		// ロゴ画像を表示する
		m_TalteTiaUI.SetActive( true );

		// フェードを準備をする
		TweenAlpha tween = m_TalteTiaUI.GetComponent<TweenAlpha>();
		// Disabling, configuring and then calling Reset before re-enabling restarts the tween from
		// the from value.
		tween.enabled = false;
		tween.method = UITweener.Method.Linear;
		tween.duration = m_FadeInTime;
		tween.from = 0f;
		tween.to = 1.0f;
		tween.Reset();
		tween.enabled = true;

		// フェード完了処理
		tween.onFinished = delegate(UITweener x) 
		{
			// フェード後に表示カウントを始める
			StartCoroutine( DrawTalteTia() );
		};
	}

	/*
	 * UnityPro非表示
	 */
	private void HideTalteTia( )
	{
		// オブジェなしなら処理しない
		if( m_TalteTiaUI == null )
		{
			return;
		}

		// ロゴ画像を表示する
		m_TalteTiaUI.SetActive( true );
		
		// フェードアウトを準備をする
		TweenAlpha tween = m_TalteTiaUI.GetComponent<TweenAlpha>();
		// Same restart pattern as the fade-in, with from and to swapped.
		tween.enabled = false;
		tween.method = UITweener.Method.Linear;
		tween.duration = m_FadeOutTime;
		tween.from = 1.0f;
		tween.to = 0f;
		tween.Reset();
		tween.enabled = true;
		
		// フェード完了処理
		tween.onFinished = delegate(UITweener x) 
		{
			// フェード後に描画を切る
			StartCoroutine( FadeOut( ) );
		};
	}
}
