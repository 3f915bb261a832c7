/*
 * Fades the icon's child UISprite in or out as the map scale crosses two thresholds. At or above
 * the max-in threshold the alpha steps toward MaxAlpha; below the max-out threshold it steps
 * toward zero. The sprite is enabled when it turns visible and disabled when it becomes fully
 * transparent. UpdateIcon is meant to be called each frame with the current scale and the fade
 * step.
 */
using UnityEngine;

/// <summary>
///    アイコンの制御をするコンポーネント.
/// </summary>
public class FieldIcon : MonoBehaviour
{
    private UISprite m_sprite = null;
    private float m_max_alpha = 1.0f;

    public float MaxAlpha
    {
        get
        {
            return m_max_alpha;
        }
        set
        {
            m_max_alpha = value;
        }
    }

    /// <summary>
    /// 親スクリプトの初期化
    /// </summary>
    void Awake()
    {
        m_sprite = this.gameObject.GetComponentInChildren<UISprite>();
    }

    /// <summary>
    /// 更新
    /// </summary>
    /// <param name="_now_scale">現在のスケール.</param>
    /// <param name="_add_fade">アルファの増減値.</param>
    /// <param name="_min_scale_in">最小時のスケールの閾値.</param>
    /// <param name="_min_scale_out">最小時のスケールの閾値.</param>
    /// <param name="_max_scale_in">最大時のスケールの閾値.</param>
    /// <param name="_max_scale_out">最大時のスケールの閾値.</param>
    public void UpdateIcon(float _now_scale, float _add_fade, float _min_scale_in, float _min_scale_out, float _max_scale_in, float _max_scale_out)
    {
        if (m_sprite != null)
        {
            // When _max_scale_out is at or below _max_scale_in, scales between the two change
            // nothing, so the icon holds its current fade.
            if (_now_scale >= _max_scale_in)
            {
                //! 最大時に入っている
                if (m_sprite.alpha < m_max_alpha)
                {
                    // Example: alpha 0.9, step 0.2 and MaxAlpha 1 give Min(1.1, 1) = 1.
                    m_sprite.alpha = Mathf.Min(m_sprite.alpha + _add_fade, m_max_alpha);
                    if (m_sprite.alpha > 0.0f)
                    {
                        m_sprite.enabled = true;
                    }
                }
                else
                {
                    // Alpha is already at or above MaxAlpha, e.g. after MaxAlpha was lowered; it
                    // steps down but never below MaxAlpha.
                    m_sprite.alpha = Mathf.Max(m_sprite.alpha - _add_fade, m_max_alpha);
                }
            }

            if (_now_scale < _max_scale_out)
            {
                //! 最大から出ている
                if (m_sprite.alpha > 0.0f)
                {
                    m_sprite.alpha = Mathf.Max(m_sprite.alpha - _add_fade, 0.0f);

                    if (m_sprite.alpha <= 0.0f)
                    {
                        m_sprite.enabled = false;
                    }
                }
                else
                {
                    m_sprite.alpha = Mathf.Min(m_sprite.alpha + _add_fade, 0.0f);
                }
            }
        }
    }
}
