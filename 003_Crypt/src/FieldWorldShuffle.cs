/*
 * Runs the world shuffle presentation: a title telop zooms and fades in, an explanation telop
 * fades in, and a one-second hold follows, with IsPlaying true throughout. It also offers a
 * three-second wait that a button click cuts short, and fades that move a full-screen white
 * texture and both telops' children to the same alpha. Each sequence is started with
 * StartCoroutine, and callers poll IsPlaying, IsWaitTouch and IsFading to know when it has ended.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// フィールドワールドシャッフル制御クラス
/// </summary>
public class FieldWorldShuffle : MonoBehaviour
{
    [SerializeField]
    private UITexture m_FadeTexture;

    [SerializeField]
    private GameObject m_TelopWF;
    [SerializeField]
    private GameObject m_TelopWFExpo;



    private bool m_is_playing;                      /**< 演出中か */

    public bool IsPlaying { get { return m_is_playing; } }


    private bool m_is_wait_touch;                   /**< タッチ待ちか */



    public bool IsWaitTouch { get { return m_is_wait_touch; } }


    private bool m_is_fading;                       /**< フェード中か */

    public bool IsFading { get { return m_is_fading; } }

    /// <summary>
    /// Nothing in this class resets this flag, so after one click every later wait ends at its
    /// first check.
    /// </summary>
    private bool m_is_touch;                        /**< タッチされたか */



    private Coroutiner m_coroutiner = new Coroutiner();

    void Start()
    {
        if (m_FadeTexture)
        {
            // 描画先テクスチャを生成.
            Texture2D _render_texture = new Texture2D(1, 1);

            _render_texture.SetPixel(0, 0, Color.white);
            _render_texture.Apply();
            m_FadeTexture.mainTexture = _render_texture;

            m_FadeTexture.color = Color.white;
            // The cover starts fully transparent, so it hides nothing until FadeOut.
            m_FadeTexture.alpha = 0;
        }
    }

    void Update()
    {
        m_coroutiner.MoveNext();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize()
    {
        m_TelopWF.SetActive(false);
        m_TelopWFExpo.SetActive(false);
    }

    /// <summary>
    /// リソース解放
    /// </summary>
    public void ReleaseResource()
    {
    }

    /// <summary>
    /// 演出開始
    /// </summary>
    public void Play()
    {
        StartCoroutine(__Play());
    }

    /// <summary>
    /// 演出
    /// </summary>
    /// <returns>コルーチーン</returns>
    public IEnumerator __Play()
    {
        m_is_playing = true;

        m_TelopWF.gameObject.SetActive(true);

        // ワールドシャッフルテロップ表示
        const float sec_telop_in = 0.2f;
        Vector3 scl_telop = m_TelopWF.transform.localScale;
        // A zero-time ScaleFrom jumps to 4.5 times the scale, then ScaleTo shrinks it back; a
        // telop at scale 1 goes from 4.5 to 1 over 0.2 seconds.
        iTween.ScaleFrom(m_TelopWF.gameObject, iTween.Hash(
            "scale", scl_telop * 4.5f,
            "time", 0.0f));
        iTween.ScaleTo(m_TelopWF.gameObject, iTween.Hash(
            "scale", scl_telop,
            "time", sec_telop_in,
            "easetype", iTween.EaseType.easeInExpo));
        TweenAlpha twn_alp_telop = TweenAlpha.Begin(m_TelopWF.gameObject, sec_telop_in, 1.0f);
        twn_alp_telop.from = 0;

        // The wait depends on the tween disabling itself when its 0.2 seconds are done.
        while (twn_alp_telop.enabled)
        {
            yield return null;
        }

        m_TelopWFExpo.gameObject.SetActive(true);

        TweenAlpha twn_alp_telop_expo = TweenAlpha.Begin(m_TelopWFExpo, sec_telop_in, 1.0f);
        m_TelopWFExpo.GetComponent<UILabelGradation>().text = GameDataManager.SystemText.SearchTextString("field_menu_world_shuffle_expo");
        twn_alp_telop_expo.from = 0;

        while (twn_alp_telop_expo.enabled)
        {
            yield return null;
        }

        // Both fades plus this hold make the sequence last about 1.4 seconds.
        float time = 1.0f;
        while (time > 0.0f)
        {
            time -= Time.deltaTime;
            yield return null;
        }

        m_is_playing = false;
    }


    /// <summary>
    /// タッチ待ち演出開始
    /// </summary>
    public void WaitTouchPlay()
    {
        StartCoroutine(__WaitTouch());
    }

    /// <summary>
    /// タッチ待ち演出
    /// </summary>
    /// <returns>コルーチーン</returns>
    public IEnumerator __WaitTouch()
    {
        m_is_wait_touch = true;

        float time = 3.0f;
        // Ends after about 3 seconds or on the frame after a click, whichever comes first.
        while (time > 0.0f && !m_is_touch)
        {
            time -= Time.deltaTime;
            yield return null;
        }

        m_is_wait_touch = false;
    }

    /// <summary>
    /// ボタンが押下されたとき
    /// </summary>
    private void OnButtonClick()
    {
        m_is_touch = true;
    }

    /// <summary>
    /// フェードイン
    /// </summary>
    /// <param name="_sec">時間</param>
    public void FadeIn(float _sec)
    {
        // FadeIn tweens to alpha 0, which clears the cover; FadeOut tweens to 1, which covers the
        // screen.
        StartCoroutine(Fade(_sec, 0));
    }

    /// <summary>
    /// フェードアウト
    /// </summary>
    /// <param name="_sec">時間</param>
    public void FadeOut(float _sec)
    {
        StartCoroutine(Fade(_sec, 1));
    }

    /// <summary>
    /// フェード
    /// </summary>
    /// <param name="_sec">時間</param>
    /// <param name="_alpha">透明度</param>
    private IEnumerator Fade(float _sec, float _alpha)
    {
        if (!m_FadeTexture)
        {
            // Without a fade texture nothing happens and IsFading never becomes true.
            yield break;
        }

        TweenAlpha tween_alpha = TweenAlpha.Begin(m_FadeTexture.gameObject, _sec, _alpha);
        TweenAlphaChild tween_alpha_telop = TweenAlphaChild.Begin(m_TelopWF.gameObject, _sec, _alpha);
        TweenAlphaChild tween_alpha_telop_expo = TweenAlphaChild.Begin(m_TelopWFExpo.gameObject, _sec, _alpha);

        m_is_fading = true;

        // Only the cover's tween is waited on; the telop tweens use the same duration.
        while (tween_alpha.enabled)
        {
            yield return null;
        }

        m_is_fading = false;

        // The tween components are removed after use, leaving no tweens on these objects between
        // fades.
        Destroy(tween_alpha);
        Destroy(tween_alpha_telop);
        Destroy(tween_alpha_telop_expo);
    }
}
