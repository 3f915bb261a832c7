/*
 * Plays a one-shot slide-in, hold and slide-out animation of a child object, then hides it. Awake
 * records the child's resting position and deactivates both objects. Enabling this object starts
 * the animation when m_activeStart is set, and PlayAnime can start it explicitly. A coroutine
 * drives a TweenPosition on the child through both slides, and disabling this object stops the
 * coroutine and restores the child's resting position.
 */
using UnityEngine;
using System.Collections;

public class MenuSlideInOut : MonoBehaviour
{

	[SerializeField] private Vector3 m_fromPos;		//!< 開始位置
	[SerializeField] private Vector3 m_toPos;		//!< 終点
	private Vector3 m_basePos;						//!< ベース位置

	[SerializeField] private GameObject m_telopVictory;		//!< スライドオブジェクト
	[SerializeField] private float m_delayTime = 0.2f;		//!< 表示までの遅延時間
	[SerializeField] private float m_showTime = 0.5f;		//!< 表示時間
	[SerializeField] private float m_animeTime = 0.2f;		//!< アニメにかける時間
	[SerializeField] private bool m_activeStart = true;		//!< 開始アクティブかどうか

	[SerializeField] private bool m_endDeactive = true;		//!< 演出終了後にアクティブを解除するか

	public System.Action OnCompeteFunc = null;

	private bool m_isPlayingAnime;


	public Vector3 FromPos
	{
		get { return m_fromPos; }
		set{ m_fromPos = value; }
	}

	public Vector3 ToPos
	{
		get { return m_toPos; }
		set { m_toPos = value; }
	}

	public bool isPlayingAnime { get { return m_isPlayingAnime; } }

	public GameObject SlidObject { get { return m_telopVictory; } }


	void Awake()
	{
		m_basePos = m_telopVictory.transform.localPosition;
		m_telopVictory.gameObject.SetActive( false );
		gameObject.SetActive( false );
	}

	void OnEnable()
	{
		if (m_activeStart && !m_isPlayingAnime) {
			PlayAnime();
		}
	}

	void OnDisable()
	{
		m_isPlayingAnime = false;
		m_telopVictory.transform.localPosition = m_basePos;
		m_telopVictory.SetActive(false);
	}

	public void PlayAnime()
	{
		// The flag is set before activating this object so the OnEnable triggered by SetActive
		// sees it and does not start a second coroutine.
		m_isPlayingAnime = true;
		this.gameObject.SetActive(true);
		StartCoroutine(CoroutineAnime());
	}

	IEnumerator CoroutineAnime()
	{
		if (m_delayTime > 0) {
			yield return new WaitForSeconds(m_delayTime);
		}

		m_telopVictory.SetActive(true);
		TweenPosition tp = GameManager.AddComponentNoDuplication<TweenPosition>(m_telopVictory);

		tp.enabled = true;
		tp.from = m_fromPos;
		// The child slides in to its recorded resting position, not to m_toPos; m_toPos is only
		// the slide-out end point.
		tp.to = m_basePos;
		tp.duration = m_animeTime;
		tp.method = UITweener.Method.EaseIn;
		tp.Reset();

		//表示
		yield return new WaitForSeconds(m_animeTime + m_showTime);

		// The preceding wait covered the slide-in time plus m_showTime, so the slide-out starts
		// after the full hold; the same tween component is reused with new endpoints.
		tp.enabled = true;
		tp.from = m_basePos;
		tp.to = m_toPos;
		tp.duration = m_animeTime;
		tp.method = UITweener.Method.EaseIn;
		tp.Reset();

		yield return new WaitForSeconds(m_animeTime);

		m_telopVictory.transform.localPosition = m_basePos;
		m_telopVictory.SetActive(false);
		m_isPlayingAnime = false;

		// OnCompeteFunc fires only when m_endDeactive is set; otherwise this object stays active
		// and no callback is made.
		if (m_endDeactive) {
			if (OnCompeteFunc != null) {
				OnCompeteFunc();
			}
			gameObject.SetActive(false);
		}
	}

	public void SetUISprite( string _sprite_name )
	{
		// The child is left inactive afterwards, whatever its state before the call.
		m_telopVictory.SetActive(true);

		var sprite = m_telopVictory.GetComponent<UISprite> ();
		if( sprite != null ) {
			Debug.Log("[SET_UI_SPRITE]" + _sprite_name);
			sprite.spriteName = _sprite_name;
			sprite.MakePixelPerfect ();
		}

		m_telopVictory.SetActive(false);
	}
}
