/*
 * Adds a volume rate and frame-counted auto-close to a sound that the sound manager ticks once per
 * frame through Update. Update first checks whether the counter has reached the limit, and if so
 * stops the sound with the stored fade and switches auto-close off. It then counts the frame if
 * the sound is playing, and last runs the subclass's __Update.
 */
using UnityEngine;

// SoundManagerが管理するSoundのデータ
abstract public class SoundDataForManager : SoundData
{
    protected float m_volume_rate;
    protected int m_auto_close_frame;
    protected float m_fade_out_time;
    protected int m_auto_close_cnt;

    public SoundDataForManager(SND_TYP _typ, SoundSet _sndset) : base(_typ, _sndset)
    {
        m_volume_rate = 1.0f;

        DisableAutoClose();
    }

    abstract protected void __OnDestroy();
    public void OnDestroy() { __OnDestroy(); }

    abstract protected void __Update();
    public void Update()
    {
        // 自動クローズ処理
        if (IsAutoCloseNow())
        {
            Stop(m_fade_out_time);
            DisableAutoClose();
        }

        // 自動クローズカウントアップ
        if (IsEnableAutoClose() && IsPlaying())
        {
            m_auto_close_cnt += 1;
        }

        __Update();
    }

    public void SetVolumeRate(float _rate) { m_volume_rate = _rate;  }
    public override void EnableAutoClose(int _auto_close_frame, float _fade_out_time)
    {
        m_auto_close_frame = _auto_close_frame;
        m_fade_out_time = _fade_out_time;
        m_auto_close_cnt = 0;
    }
    public override void DisableAutoClose()
    {
        // Auto-close is off at -1 and at any value up to 0, because IsEnableAutoClose requires a
        // positive frame count.
        m_auto_close_frame = -1;
        m_fade_out_time = 0.0f;
        m_auto_close_cnt = 0;
    }
    public override void Hold() { m_auto_close_cnt = 0; }
    public bool IsEnableAutoClose() { return 0 < m_auto_close_frame; }
    /// <summary>
    /// With EnableAutoClose(3, f), the counter reaches 3 after three playing frames; on the fourth
    /// Update, 3 &lt;= 3 holds, so the sound stops with fade f. Hold resets the count and postpones
    /// this.
    /// </summary>
    public bool IsAutoCloseNow() { return IsEnableAutoClose() && (m_auto_close_frame <= m_auto_close_cnt); }
};
