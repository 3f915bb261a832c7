/*
 * Animates HP and MP readouts from starting values toward targets over 1.5 seconds, updating the
 * number labels and scaling the bar sprites in proportion to the maximums. Setup stores the now,
 * target and max values and draws the starting state. Play then selects which bars move, plays the
 * heal sound and lets Update drive the interpolation, invoking the end callback once the time is
 * up. Show and Hide fade the whole window in or out, with an optional callback. Each bar's x scale
 * at Awake is treated as its full value.
 */
using Common;
using UnityEngine;

using System;

public class MenuHealWindow : MonoBehaviour
{
    private const float PLAY_TIME = 1.5f;


    [SerializeField]
    public UISprite m_SpriteHpBar;

    [SerializeField]
    public UILabelGradation m_LabelHpNow;

    [SerializeField]
    public UILabelGradation m_LabelHpMax;

    [SerializeField]
    public UISprite m_SpriteMpBar;

    [SerializeField]
    public UILabelGradation m_LabelMpNow;

    [SerializeField]
    public UILabelGradation m_LabelMpMax;

    [SerializeField]
    private GameObject m_HealParent;
    public GameObject HealParent { get { return m_HealParent; } }

    [SerializeField]
    private UISprite m_SpriteWindow;
    public UISprite SpriteWindow { get { return m_SpriteWindow; } }


    /// <summary>
    /// Full-bar x scale cached in Awake; SetHp and SetMp scale from it, so the bar length set in
    /// the scene stands for the maximum value.
    /// </summary>
    private float m_max_hp_bar_len;

    private float m_max_mp_bar_len;

    private UIPanel m_panel;

    private float m_play_time;
    private bool m_is_playing;

    /// <summary>
    /// Start values stay fixed during play; each frame interpolates from them, not from the last
    /// value shown.
    /// </summary>
    private int m_hp_now_val;
    private int m_mp_now_val;

    private int m_hp_trg_val;
    private int m_mp_trg_val;

    private int m_hp_max_val;
    private int m_mp_max_val;

    private MenuHealWindow.Mode m_mode = Mode.HPMP;

    private Action m_end_dlg;

    public enum Mode
    {
        HP = 0,
        MP = 1,
        HPMP = 2
    }

    private void Awake()
    {
        m_panel = GetComponent<UIPanel>();

        m_max_hp_bar_len = m_SpriteHpBar.transform.localScale.x;
        m_max_mp_bar_len = m_SpriteMpBar.transform.localScale.x;
    }

    private void Update()
    {
        if( !m_is_playing ) return;

        // Time is clamped to PLAY_TIME so the rate stops at exactly 1 on the last frame.
        m_play_time = Mathf.Min( m_play_time + Time.deltaTime, PLAY_TIME );
        float rate = m_play_time / PLAY_TIME;

        // Only the bars chosen by the mode move; any other bar keeps what Setup drew.
        switch( m_mode )
        {
        case Mode.HP:
            SetHp( CalcLerpVal( m_hp_now_val, m_hp_trg_val, rate ) );
            break;
        case Mode.MP:
            SetMp( CalcLerpVal( m_mp_now_val, m_mp_trg_val, rate ) );
            break;
        case Mode.HPMP:
            SetHp( CalcLerpVal( m_hp_now_val, m_hp_trg_val, rate ) );
            SetMp( CalcLerpVal( m_mp_now_val, m_mp_trg_val, rate ) );
            break;
        }

        if( m_play_time >= PLAY_TIME )
        {
            // The callback is cleared before it runs, so a callback that calls Play again keeps
            // its own new callback.
            Action end_dlg = m_end_dlg;
            m_end_dlg = null;
            m_is_playing = false;
            if( end_dlg != null )
            {
                end_dlg();
            }
        }
    }

    public void Setup( GDDCharaStatus _chara_status )
    {
        // Targets are the maximums, so this animates to full HP and MP.
        Setup( _chara_status.NowHp, _chara_status.NowMp,
               _chara_status.MaxHp, _chara_status.MaxMp,
               _chara_status.MaxHp, _chara_status.MaxMp );
    }

    public void Setup( int _now_hp, int _now_mp, int _trg_hp, int _trg_mp, int _max_hp, int _max_mp )
    {
        m_hp_now_val = _now_hp;
        m_hp_trg_val = _trg_hp;
        m_hp_max_val = _max_hp;

        m_mp_now_val = _now_mp;
        m_mp_trg_val = _trg_mp;
        m_mp_max_val = _max_mp;

        // Draws the start state at once, so the window is correct before Play is called.
        SetHp( m_hp_now_val );
        SetMp( m_mp_now_val );
    }

    /////////////////////////////////////////
    // 表示
    /////////////////////////////////////////
    public void Show( Action _dlg = null )
    {
        TweenAlpha tween = TweenAlpha.Begin( this.gameObject, 0.25f, 1.0f );
        tween.onFinished = (UITweener x) =>
        {
            if( _dlg != null )
            {
                _dlg();
            }
        };
    }

    /////////////////////////////////////////
    // 非表示
    /////////////////////////////////////////
    public void Hide( Action _dlg = null )
    {
        TweenAlpha tween = TweenAlpha.Begin( this.gameObject, 0.25f, 0.0f );
        tween.onFinished = ( UITweener x ) =>
        {
            if( _dlg != null )
            {
                _dlg();
            }
        };
    }

    /// <summary>
    /// Setup should come first; Play only resets the timer and mode, and Update does the rest.
    /// </summary>
    public void Play( MenuHealWindow.Mode _mode, Action _dlg = null )
    {
        m_mode = _mode;
        m_play_time = 0.0f;

        m_end_dlg = _dlg;
        m_is_playing = true;

        Debug.Log( m_mode );

        // All three defined modes pass this check.
        if( _mode == MenuHealWindow.Mode.HP || _mode == MenuHealWindow.Mode.HPMP || _mode == MenuHealWindow.Mode.MP )
        {
            SoundUtil.PlaySE("se_heal");
        }
    }

    public bool IsPlaying { get { return m_is_playing; } }

    /// <summary>
    /// Interpolates with Common.Math.LerpDecPow using exponent 4 and rounds to the nearest whole
    /// value.
    /// </summary>
    private int CalcLerpVal( int _now, int _max, float _rate )
    {
        return Mathf.RoundToInt( Common.Math.LerpDecPow(_now, _max, _rate, 4f) );
    }

    private void SetHp( int _now_val )
    {
        m_LabelHpNow.text = _now_val.ToString();
        m_LabelHpMax.text = m_hp_max_val.ToString();

        // Example: 30 of 120 with a full bar of 200 gives 50. A length at or below float.Epsilon
        // hides the bar instead of scaling it.
        float len = _now_val / ( float )m_hp_max_val * m_max_hp_bar_len;
        if( len <= float.Epsilon )
        {
            m_SpriteHpBar.gameObject.SetActive( false );
        }
        else
        {
            m_SpriteHpBar.gameObject.SetActive( true );

            m_SpriteHpBar.transform.localScale = new Vector3( len, m_SpriteHpBar.transform.localScale.y, 1 );
        }
    }

    private void SetMp( int _now_val )
    {
        m_LabelMpNow.text = _now_val.ToString();
        m_LabelMpMax.text = m_mp_max_val.ToString();

        // Same scaling and hiding rule as the HP bar.
        float len = _now_val / ( float )m_mp_max_val * m_max_mp_bar_len;
        if( len <= float.Epsilon )
        {
            m_SpriteMpBar.gameObject.SetActive( false );
        }
        else
        {
            m_SpriteMpBar.gameObject.SetActive( true );

            m_SpriteMpBar.transform.localScale = new Vector3( len, m_SpriteMpBar.transform.localScale.y, 1 );
        }
    }
}
