/*
 * Shows a step gauge whose bar width is the step count divided by a maximum of 64. UpdateStep adds
 * scaled steps, caps the count at the maximum and animates the displayed rate toward the new ratio
 * through a coroutine that redraws the bar each frame. Reaching full, or passing the flash flag,
 * starts the blink tween and a sound if the tween is not already running. Reset and Setup set the
 * count directly without animation, and Reset also rearms the blink.
 */
using UnityEngine;

/// <summary>
/// フィールドの運メーター制御
/// </summary>
public class FieldLuckyMeter : MonoBehaviour
{

    [SerializeField] UISprite m_BarSprite;
    [SerializeField] UISprite m_BlickSprite;
    [SerializeField] TweenAlpha m_TweenColor;

    private float m_now_rate = 0.0f;
    private int m_step_cnt = 0;

    /// <summary>
    /// Full-width scale of the bar, captured in Awake; the Reset call in Start draws the bar from
    /// it, so Awake must run first.
    /// </summary>
    Vector3 m_base_sprite_size = Vector3.one;
    private int m_step_max = 64;
    public int StepMaxCount { get { return m_step_max; } }

    private GDSMapPoint m_map_point = null;
    private bool m_fluash_flg = false;

    /// <summary>
    /// 親スクリプトの初期化
    /// </summary>
    void Awake()
    {
        m_base_sprite_size = m_BarSprite.transform.localScale;
    }

    void Start()
    {
        m_map_point = GameDataManager.MapPoint;
        Reset();
    }

    /// <summary>
    /// 歩数のセットアップ
    /// </summary>
    /// <param name="_cnt">歩数.</param>
    public void Setup(int _cnt)
    {
        //! 歩数をセット
        m_step_cnt = _cnt;
        m_now_rate = m_step_cnt / (float)m_step_max;
        UpdateBar();
    }

    /// <summary>
    /// リセット
    /// </summary>
    public void Reset()
    {
        //! 初期化
        m_now_rate = 0.0f;
        m_step_cnt = 0;

        // Disabling the tween rearms the full-gauge effect, since UpdateBar only plays it while
        // the tween is disabled.
        m_BlickSprite.alpha = m_TweenColor.from;
        m_TweenColor.enabled = false;

        UpdateBar();
    }

    public int StepNowCount { get { return m_step_cnt; } }

    /// <summary>
    /// メーターが最大かどうか？
    /// </summary>
    public bool IsMeterMax
    {
        get { return m_step_cnt >= m_step_max; }
    }

    /// <summary>
    /// ラッキーメーターサイズ
    /// </summary>
    public Vector2 LuckeyMerterSize
    {
        get
        {
            return m_base_sprite_size;
        }
    }

    /// <summary>
    /// ゲージの更新
    /// </summary>
    private void UpdateBar()
    {
        if (m_now_rate >= 1.0f || m_fluash_flg)
        {
            //! 満タンだった場合はアニメーション処理
            if (!m_TweenColor.enabled)
            {
                m_TweenColor.Play(true);
                SoundManager.Play(SND_TYP.SND_TYP_SE, 20230, 1.0f, 0.0f, 0.0f);
		    }
        }

        float width = m_base_sprite_size.x * m_now_rate;
        // Near-zero widths hide the bar through alpha instead of scaling it to nothing; the last
        // nonzero scale is kept.
        if (width > 0.0001f)
        {
            m_BarSprite.alpha = 1.0f;

            Vector3 scale = new Vector3(width, m_base_sprite_size.y, m_base_sprite_size.z);
            m_BarSprite.gameObject.transform.localScale = scale;
            m_TweenColor.transform.localScale = scale;
        }
        else
        {
            m_BarSprite.alpha = 0.0f;
        }
    }

    /// <summary>
    /// ステップを登録
    /// </summary>
    /// <param name="_line">歴史の道.</param>
    /// <param name="_step_cnt">歩数.</param>
    public void UpdateStep(string _line, int _step_cnt, float _update_time, bool flush_flg = false)
    {
        // Coroutines cannot run on an inactive object, so while it is hidden the steps are dropped
        // and the count stays unchanged.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        m_fluash_flg = flush_flg;
        int addcount = _step_cnt * DebugParam.MapLuckeyMeterAddRate;
        float update_time = _update_time;

        // Example with the maximum of 64: a count of 60 plus 10 added is 6 over, so the animation
        // time is cut by one fifty-eighth, 1 / (64 - 6).
        int over_step = Common.Math.Limit(m_step_cnt + addcount - m_step_max, 0, m_step_max - 2);
        if (over_step > 0)
        {
            // 上限歩数を超える場合、更新の時間は下記に補正する
            update_time -= _update_time / (m_step_max - over_step);
        }

        m_step_cnt = Mathf.Min(m_step_cnt + addcount, m_step_max);

        StartCoroutine(
            Common.Enumerator.TimeAnimation(
                (p, r) =>
                {
                    // p is m_now_rate as passed when the animation began; r blends it toward the
                    // new count ratio.
                    m_now_rate = Mathf.Lerp((float)p, m_step_cnt / (float)m_step_max, r);
                    UpdateBar();
                },
                m_now_rate,
                update_time,
                0.0f,
                (p) =>
                {
                    // After a flash update finishes, the tween is stopped and the flag cleared so
                    // a later full gauge can play the effect again.
                    if (m_fluash_flg)
                    {
                        m_TweenColor.Reset();
                        m_TweenColor.enabled = false;
                        m_fluash_flg = false;
                    }
                }
            )
        );
    }
}
