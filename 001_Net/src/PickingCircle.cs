/*
 * Drives the TweenScale on this object by copying settings from three template tweens: idle,
 * select and attack. Start makes sure a TweenScale exists and applies the idle template with a
 * random 0–1 s delay, so circles start out of phase. PlaySelect and PlayAttack run their template
 * for its duration and then go back to the idle loop. PlaySelect also plays the OK sound effect.
 */
using UnityEngine;
using System.Collections;

public class PickingCircle : MonoBehaviour {
	private const float WAVE_DELTA = 0.15707964f;

	// タップ演出中フラグ?
	private bool m_bDisp = true;
	[SerializeField]
	private TweenScale m_ScaleTweenAlways;
	[SerializeField]
	private TweenScale m_ScaleTweenSelect;
	[SerializeField]
	private TweenScale m_ScaleTweenAttack;
	// Use this for initialization
	void Start () {
		TweenScale tween = this.gameObject.GetComponent<TweenScale> ();
		if (tween == null) {
			tween = this.gameObject.AddComponent<TweenScale>();
		}
		CopyTweenInfo (tween, m_ScaleTweenAlways);
		tween.delay = Random.value;
	}

	/// <summary>
	/// 選ばれたときのスケールの大きくなりがアニメを再生1.05
	/// </summary>
	public void PlayAttack()
	{
		StartCoroutine( PlayAttack_Coroutine() );
	}

	/// <summary>
	/// 選択されたときのタップ演出再生.
	/// </summary>
	public void PlaySelect()
	{
		StartCoroutine( PlaySelect_Coroutine() );
		SoundManager.Play( SND_TYP.SND_TYP_SE, MenuUtil.SOUND_ID_OK, 1.0f, 0.0f, 0.0f);
	}
	/// <summary>
	/// 演出にかかる時間取得.
	/// </summary>
	public float ScaleAnimeDuration()
	{
		// Returns the duration of whichever template was copied onto the tween last.
		return this.gameObject.GetComponent<TweenScale>().duration;
	}
	/// <summary>
	/// 演出再生のコルーチン.
	/// </summary>
	private IEnumerator PlaySelect_Coroutine()
	{
		// 選択アニメ再生.
		TweenScale scale = this.gameObject.GetComponent<TweenScale> ();
		scale.Reset ();
		CopyTweenInfo (scale, m_ScaleTweenSelect);
		// The wait uses the select template's duration, just copied above.
		yield return new WaitForSeconds (scale.duration);

		// 常時アニメ再生.
		scale.Reset();
		CopyTweenInfo (scale, m_ScaleTweenAlways);
		scale.delay = 0.0f;
		scale.Reset();
		scale.Play (true);
	}
	/// <summary>
	/// 演出再生のコルーチン.
	/// </summary>
	private IEnumerator PlayAttack_Coroutine()
	{
		// 選択アニメ再生.
		TweenScale scale = this.gameObject.GetComponent<TweenScale> ();
		CopyTweenInfo (scale, m_ScaleTweenAttack);
		scale.Reset ();
		scale.Play (true);
		yield return new WaitForSeconds (scale.duration);

		// 常時アニメ再生.
		CopyTweenInfo (scale, m_ScaleTweenAlways);
		// Unlike Start's random delay, the idle loop resumes almost at once after an attack.
		scale.delay = 0.01f;
		scale.Reset();
		scale.Play (true);
	}
	/// <summary>
	/// 演出表示フラグセット.
	/// </summary>
	/// <param name="_disp_flg">If set to <c>true</c> display.</param>
	public void SetDispFlg( bool _disp_flg )
	{
		gameObject.SetActive( _disp_flg );
		m_bDisp = _disp_flg;

	}

	/// <summary>
	/// Copies curve, delay, duration, from/to, steeperCurves and style from the second argument
	/// onto the first, which is the tween on this object.
	/// </summary>
	private void CopyTweenInfo(TweenScale src,TweenScale dst) {
		src.animationCurve = dst.animationCurve;
		src.delay = dst.delay;
		src.duration = dst.duration;
		src.from = dst.from;
		src.to = dst.to;
		src.steeperCurves = dst.steeperCurves;
		src.style = dst.style;
	}
}
