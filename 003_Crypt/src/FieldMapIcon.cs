/*
 * Holds a map icon's ID and alpha. Setting Alpha enables the icon's collider only while alpha is
 * above zero, and each frame the child sprite shows Alpha multiplied by AlphaOfs.
 */
using UnityEngine;

/// <summary>
///    アイコンの制御コンポーネント.
/// </summary>
public class FieldMapIcon : MonoBehaviour
{
    private UISprite m_sprite = null;
    private float m_alpha = 1.0f;
    private float m_alpaOfs = 1.0f;

    /// <summary>
    /// アイコンのIDを設定
    /// </summary>
    public string Id
    {
        get;
        set;
    }

    // アルファ値プロパティ
    public float Alpha
    {
        get
        {
            return m_alpha;
        }
        set
        {
            m_alpha = value;

            if (collider != null)
            {
                // Only Alpha decides clickability; an AlphaOfs of zero hides the sprite but leaves
                // the collider enabled.
                bool enable = m_alpha > 0.0f;
                // 0より大きい場合は有効
                if (collider.enabled != enable)
                {
                    collider.enabled = enable;
                }
            }
        }
    }

    // アルファ値が上下する場合
    public float AlphaOfs
    {
        get
        {
            return m_alpaOfs;
        }
        set
        {
            m_alpaOfs = value;
        }
    }

    /// <summary>
    ///    コンポーネント検索
    /// </summary>
    private void Start()
    {
        // The sprite is looked up in Start, so Update does nothing if no child UISprite exists.
        m_sprite = this.GetComponentInChildren<UISprite>();
    }

    /// <summary>
    /// スプライトにアルファ派生値を設定
    /// </summary>
    private void Update()
    {
        if (m_sprite != null)
        {
            // The sprite shows Alpha scaled by AlphaOfs.
            m_sprite.alpha = m_alpha * m_alpaOfs;
        }
    }
}
