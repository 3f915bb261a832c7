/*
 * Plays a victory telop. After an optional delay it slides a label from m_fromPos to its resting
 * position and holds it there. It then slides the label on to m_toPos, hides it and, if
 * m_endDeactive is set, deactivates this object. Enabling the object starts a run when
 * m_activeStart is set, and m_isPlayingAnime stops a second start while one is running. In a grand
 * boss battle the boss telop and its background animation are used instead of the standard label.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 勝利アニメーション
/// </summary>
public class MenuBattleVictoryAnime : MonoBehaviour 
{
	[SerializeField] Vector3	m_fromPos;		// 開始時の座標
	[SerializeField] Vector3 	m_toPos;		// 終了時の座標
	[SerializeField] float 		m_delayTime = 0.2f;	// アニメーション開始遅延時間
	[SerializeField] float      m_showTime = 0.5f;      // 表示時間
	[SerializeField] float 		m_animeTime = 0.2f;	// アニメーション時間
	[SerializeField] bool 		m_activeStart = true; // 起動時にアニメーションを開始する
	[SerializeField] bool 		m_endDeactive = true; // 終了時にデアクティブにする

	Vector3 m_basePos;// 基本座標
	[SerializeField] UILabelGradation m_telopVictory;
    [SerializeField] UISprite m_telopVictoryGrandBoss;
    [SerializeField] MenuCommonAnimation m_telopVictoryGrandBossBg;

    bool m_isPlayingAnime;
	public bool isPlayingAnime{
		get{ return m_isPlayingAnime; }
	}

	void Awake()
	{
		// The standard telop's editor position is the resting point for both slides, whichever
		// telop is shown.
		m_basePos = m_telopVictory.transform.localPosition;
		m_telopVictory.gameObject.SetActive (false);
        m_telopVictoryGrandBoss.gameObject.SetActive(false);
        m_telopVictoryGrandBossBg.gameObject.SetActive(false);
		gameObject.SetActive (false);

		FontSetup.RebuildFont (gameObject);
	}

	void OnEnable()
	{
		if (m_activeStart == false)return;
		if (m_isPlayingAnime) return;
		PlayVictoryAnime ();
	}

	void OnDisable()
	{
		// Deactivating the object stops its coroutines, so the flag and the standard telop's
		// position are reset here. This lets the next OnEnable play the run again.
		m_isPlayingAnime = false;

		m_telopVictory.transform.localPosition = m_basePos;
		m_telopVictory.gameObject.SetActive (false);
	}

	void PlayVictoryAnime()
	{
		m_isPlayingAnime = true;
		StartCoroutine (CoroutineVictoryAnime());
	}

	private IEnumerator CoroutineVictoryAnime()
	{
		if (m_delayTime > 0.0f) {
			yield return new WaitForSeconds (m_delayTime);
		}

        GameObject telop = m_telopVictory.gameObject;
        if(BattleManager.IsGrandBossBattle())
        {
            telop = m_telopVictoryGrandBoss.gameObject;
            m_telopVictoryGrandBossBg.gameObject.SetActive(true);
            m_telopVictoryGrandBossBg.RunTween();
            // When the background's first tween completes, it switches to play-list entry 1 and
            // runs again after a delay of m_showTime.
            m_telopVictoryGrandBossBg.OnCompeteFunc = () => 
            {
                m_telopVictoryGrandBossBg.PlayListIndex = 1;
                m_telopVictoryGrandBossBg.Delay = m_showTime;
                m_telopVictoryGrandBossBg.RunTween();
                return;
            };
        }
        telop.SetActive(true);

		TweenPosition tp = GameManager.AddComponentNoDuplication<TweenPosition> (telop);
		tp.enabled = true;
		tp.from = m_fromPos;
		tp.to = m_basePos;
		tp.duration = m_animeTime;
		tp.method = UITweener.Method.EaseIn;
		tp.Reset ();

		// This waits for the entrance plus the hold. With the defaults, 0.2 s delay + 0.2 s in +
		// 0.5 s hold + 0.2 s out gives a 1.1 s run.
		yield return new WaitForSeconds (m_animeTime + m_showTime);

		tp.enabled = true;
		tp.from = m_basePos;
		tp.to = m_toPos;
		tp.duration = m_animeTime;
		tp.method = UITweener.Method.EaseIn;
		tp.Reset ();


		yield return new WaitForSeconds (m_animeTime);

		// Putting the telop back at rest before hiding it leaves it where the next entrance ends.
		telop.transform.localPosition = m_basePos;
		telop.SetActive (false);

		m_isPlayingAnime = false;
		if (m_endDeactive) {
			gameObject.SetActive (false);
		}
	}
}
