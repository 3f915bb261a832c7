/*
 * Animates a transform between its starting pose and that pose plus a serialized offset. Awake
 * captures the base pose, and Show or Hide choose a direction. Update moves ApplyRate toward 0
 * (Show) or 1 (Hide) at 1/m_AnimeTime per second. LateUpdate then writes base plus the offset,
 * scaled by ApplyRate through the selected curve, to the transform every frame. Because of this,
 * the offset is fully applied when hidden and absent when shown.
 */
using UnityEngine;

public class MenuRoyalRoomAnime : MonoBehaviour
{
    /// <summary>
    /// オフセット
    /// </summary>
    [System.Serializable]
    public class TRS
    {
        /// <summary>
        /// Position and euler offsets default to zero and scale to one, so an untouched TRS leaves
        /// the base pose unchanged.
        /// </summary>
        public Vector3 Position = Vector3.zero;		//!< 位置
        public Vector3 EulerAngle = Vector3.zero;	//!< 角度
        public Vector3 Scale = Vector3.one;			//!< スケール
    }

    /// <summary>
    /// 動作内容
    /// </summary>
    [System.Serializable]
    public enum State
    {
        None,       //!< なし
        Show,       //!< 表示
        Hide,       //!< 隠す
    }

    /// <summary>
    /// 線形補完の種類
    /// </summary>
    [System.Serializable]
    public enum Lerp
    {
        Linear,     //!< 線形補完
        Incliment,  //!< 増加補完
        Decliment,  //!< 減少補完
    }

    /// <summary>
    /// Offset reached at ApplyRate 1, in local space and relative to the base pose.
    /// </summary>
    [SerializeField]
    MenuRoyalRoomAnime.TRS m_OfsTrs = new MenuRoyalRoomAnime.TRS();

    /// <summary>
    /// Seconds for a full 0-to-1 sweep; zero or less makes Show and Hide finish on the next Update.
    /// </summary>
    [SerializeField]
    float m_AnimeTime = 0.5f;									//!< アニメの時間
    /// <summary>
    /// Range 0 to 1: 0 means the base pose only, 1 means the full offset. Because it is serialized,
    /// its saved value is the pose the object starts in.
    /// </summary>
    [SerializeField]
    float m_ApplyRate;											//!< 現在の適用レート
    [SerializeField]
    private Lerp m_LerpMode;									//!< 線形補完方法

    /// <summary>
    /// Non-None only while Update is still moving ApplyRate.
    /// </summary>
    private State m_anime_state = State.None;	//!< 現在の状態
    private MenuRoyalRoomAnime.TRS m_base_trs = new MenuRoyalRoomAnime.TRS();	//!< 基本位置

    //========================================================================
    //アクセサ
    //========================================================================
    /// <summary>
    /// オフセット
    /// </summary>
    public MenuRoyalRoomAnime.TRS OffsetTRS { get { return m_OfsTrs; } }

    /// <summary>
    /// 基本位置
    /// </summary>
    public MenuRoyalRoomAnime.TRS BaseTRS { get { return m_base_trs; } }

    /// <summary>
    /// 現在の適用レート
    /// </summary>
    public float ApplyRate { get { return m_ApplyRate; } }

    /// <summary>
    /// 線形補完方法
    /// </summary>
    public Lerp LerpMode { get { return m_LerpMode; } set { m_LerpMode = value; } }

    /// <summary>
    /// Captures the local pose once at startup. LateUpdate rebuilds the transform from this each
    /// frame, so outside changes to the transform are overwritten.
    /// </summary>
    void Awake()
    {
        //基本処理の保存
        m_base_trs.Position = transform.localPosition;
        m_base_trs.EulerAngle = transform.localEulerAngles;
        m_base_trs.Scale = transform.localScale;
    }

    void Update()
    {
        switch (m_anime_state)
        {
            //========================================================================
            case State.Show:	//表示
                if (m_AnimeTime > 0.0f)
                {
                    // Example: m_AnimeTime 0.5 and a 0.1 s frame lower the rate by 0.2, so going
                    // from 1 to 0 takes 5 such frames.
                    m_ApplyRate -= Time.deltaTime / m_AnimeTime;
                }
                else
                {
                    m_ApplyRate = 0.0f;
                }

                // Clamps any overshoot below zero and ends the animation, which makes IsPlaying
                // false.
                if (m_ApplyRate <= 0.0f)
                {
                    m_ApplyRate = 0.0f;
                    m_anime_state = State.None;
                }
                break;
            //========================================================================
            case State.Hide:	//非表示
                if (m_AnimeTime > 0.0f)
                {
                    m_ApplyRate += Time.deltaTime / m_AnimeTime;
                }
                else
                {
                    m_ApplyRate = 1.0f;
                }

                if (m_ApplyRate >= 1.0f)
                {
                    m_ApplyRate = 1.0f;
                    m_anime_state = State.None;
                }
                break;
        }
    }

    void LateUpdate()
    {
        // Position is offset plus base, and rotation applies the offset rotation after the base
        // rotation in the product. Scale multiplies each axis of the base by the interpolated
        // offset, with 1 meaning no change.
        Vector3 position = CalcLerp(Vector3.zero, m_OfsTrs.Position) + m_base_trs.Position;
        Quaternion rotation = Quaternion.Euler(CalcLerp(Vector3.zero, m_OfsTrs.EulerAngle)) * Quaternion.Euler(m_base_trs.EulerAngle);
        Vector3 scale = Vector3.Scale(CalcLerp(Vector3.one, m_OfsTrs.Scale), m_base_trs.Scale);

        // The transform is written only when a value differs, which avoids redundant assignments
        // while idle.
        if (!transform.localPosition.Equals(position))
        {
            transform.localPosition = position;
        }
        if (!transform.localRotation.Equals(rotation))
        {
            transform.localRotation = rotation;
        }
        if (!transform.localScale.Equals(scale))
        {
            transform.localScale = scale;
        }
    }

    /// <summary>
    /// Interpolates by ApplyRate with the curve chosen by m_LerpMode; any unlisted mode falls back
    /// to plain Vector3.Lerp.
    /// </summary>
    Vector3 CalcLerp(Vector3 _from, Vector3 _to)
    {
        switch (m_LerpMode)
        {
            case Lerp.Incliment:
                return Common.Math.LerpInc(_from, _to, m_ApplyRate);
            case Lerp.Decliment:
                return Common.Math.LerpDec(_from, _to, m_ApplyRate);
            case Lerp.Linear:
            default:
                return Vector3.Lerp(_from, _to, m_ApplyRate);
        }
    }

    /// <summary>
    /// 表示
    /// </summary>
    /// <param name="_is_quick">一瞬で表示する場合はtrue</param>
    public void Show(bool _is_quick = false)
    {
        // For a quick show, the rate jumps straight to 0 and the state is cleared at once, so
        // LateUpdate shows the base pose this frame with no animation.
        m_anime_state = State.Show;
        if (_is_quick)
        {
            m_ApplyRate = 0.0f;
            m_anime_state = State.None;
        }
    }

    /// <summary>
    /// 非表示
    /// </summary>
    /// <param name="_is_quick">一瞬で非表示にする場合はtrue</param>
    public void Hide(bool _is_quick = false)
    {
        // For a quick hide, the rate is set to 1 and the state is cleared, so the full offset
        // appears immediately.
        m_anime_state = State.Hide;
        if (_is_quick)
        {
            m_ApplyRate = 1.0f;
            m_anime_state = State.None;
        }
    }

    /// <summary>
    /// 表示・非表示
    /// </summary>
    /// <param name="_is_enable">表示するならtrue</param>
    /// <param name="_is_quick">一瞬で実行させる場合はtrue</param>
    public void Visible(bool _is_enable, bool _is_quick = false)
    {
        if (_is_enable)
        {
            Show(_is_quick);
        }
        else
        {
            Hide(_is_quick);
        }
    }

    /// <summary>
    /// アニメ中はtrue
    /// </summary>
    /// <returns>アニメ中ならtrue</returns>
    public bool IsPlaying
    {
        // True while a Show or Hide is still moving the rate; a quick call never sets it.
        get
        {
            return (m_anime_state != State.None ? true : false);
        }
    }
}
