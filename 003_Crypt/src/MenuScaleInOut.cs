/*
 * Animates a telop. After a delay it scales the telop object up from m_fromScale to its original
 * scale, holds it, then scales it to m_toScale while fading the label's alpha to zero, and finally
 * restores the scale and hides it. Awake records the original scale and deactivates both objects,
 * so the animation starts on each later enable when m_activeStart is set. OnDisable repeats the
 * end-of-animation reset for runs that are cut short. Callers can poll isPlayingAnime to wait for
 * the end.
 */
using UnityEngine;
using System.Collections;

public class MenuScaleInOut : MonoBehaviour {
    [SerializeField] private Vector3 m_fromScale;
    [SerializeField] private Vector3 m_toScale;

    Vector3 m_baseScale;

    [SerializeField] private GameObject m_telopObject;
    [SerializeField] private float m_delayTime = 0.2f;
    [SerializeField] private float m_showTime = 0.5f;
    [SerializeField] private float m_animeTime = 0.2f;

    private bool m_isPlayingAnime;

    [SerializeField] private bool m_activeStart = true;
    [SerializeField] private bool m_endDeactive = true;

    public bool isPlayingAnime {
        get
        {
            return m_isPlayingAnime;
        }
    }

	private void Awake() {
        m_baseScale = m_telopObject.transform.localScale;
        // boolean 初期化
        m_telopObject.gameObject.SetActive(false);
        // Obj非表示
        gameObject.SetActive(false);
    }

    private void OnEnable() {
        if(m_activeStart && !m_isPlayingAnime){
            PlayAnime();
        }
    }

    /// <summary>
    /// Deactivating the GameObject stops its coroutines, so the cleanup at the end of
    /// CoroutineAnime would not run; this restores scale and state instead.
    /// </summary>
    private void OnDisable() {
        // エフェクトOFFされてしまったので、初期化
        m_isPlayingAnime = false;
        // 位置初期化
        m_telopObject.transform.localScale = m_baseScale;
        // boolean Off
        m_telopObject.SetActive(false);
    }

    /// <summary>
    /// テロップを表示する
    /// </summary>
    public void PlayAnime() {
        m_isPlayingAnime = true;
        StartCoroutine (CoroutineAnime());
    }

    /// <summary>
    /// 開始〜終了までのアニメーション
    /// </summary>
    private IEnumerator CoroutineAnime() {
        if(m_delayTime > 0.0f) {
            yield return new WaitForSeconds(m_delayTime);
        }
        m_telopObject.SetActive(true);
        // The same TweenScale is configured twice, first for the scale-in and then for the
        // scale-out.
        TweenScale tp = GameManager.AddComponentNoDuplication<TweenScale>(m_telopObject);
        tp.enabled = true;

        // 変化量を調整
        tp.from = m_fromScale;
        tp.to = m_baseScale;

        // 時間を調整
        tp.duration = m_animeTime;

        tp.method = UITweener.Method.EaseIn;

        // 再生
        tp.Reset();

        // テロップアニメーション
        UILabelGradation label = m_telopObject.GetComponent<UILabelGradation>();
        float time_cnt = 0f;
        label.alpha = 1.0f;
        // Covers the scale-in plus the display hold: with the defaults, 0.2 + 0.5 = 0.7 s.
        yield return new WaitForSeconds(m_animeTime + m_showTime);



        // 変化量を調整
        tp.enabled = true;
        tp.from = m_baseScale;            // 初期値
        tp.to = m_toScale;        // 目標値

        // 所要時間
        tp.duration = m_animeTime;

        tp.method = UITweener.Method.EaseIn;

        // 再生
        tp.Reset();

        // テロップアニメーション
        time_cnt = 0.0f;
        while(time_cnt < m_animeTime) {
            

            // 線形補完
            time_cnt += Time.deltaTime;
            // Linear fade: with m_animeTime 0.2 and 0.05 s frames, alpha goes 0.75, 0.5, 0.25, 0.
            // A longer last frame can overshoot below zero, which the line after the loop sets
            // back to exactly 0.
            label.alpha = 1.0f - (time_cnt / m_animeTime);
            yield return null;
        }
        label.alpha = 0.0f;

        // 位置初期化
        m_telopObject.transform.localScale = m_baseScale;

        m_telopObject.SetActive(false);
        m_isPlayingAnime = false;

        // With m_endDeactive false the object stays active, so OnEnable will not replay the
        // animation until it is disabled and enabled again.
        if (m_endDeactive)
        {
            gameObject.SetActive(false);
        }
    }
}
