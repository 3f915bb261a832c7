/*
 * Plays one appearance of a popup label as a coroutine. The label is hidden for three frames, then
 * shown with an optional sound, optionally driven by a position tween and a scale tween, and
 * finished by a fade (CLEAR) or by a grow-and-fade of the whole object (APPEAR). Awake clones the
 * tween prefabs under this object and wires their finish messages to the two callbacks; Start
 * hands the clones to a SyncTransform in the children and records which ones were handed over.
 * RunAnime sets one bit per started tween in m_IsTweenEnd, and each callback flips its bit back,
 * so the coroutine waits until every started tween has reported. IsPlaying is true from Play until
 * RunAnime reaches its end or Stop is called.
 */
using UnityEngine;
using System.Collections;
using System;

public class ClearPopupText : MonoBehaviour
{
    /// <summary>
    /// Carries the start and end scale and alpha into the TimeAnimation callback, which receives it
    /// as an untyped argument and casts it back.
    /// </summary>
    private class TweenAfterInfo
    {
        public GameObject       m_Obj;
        public UILabelGradation m_Label;
        public float            m_FrmScl;
        public float            m_ToScl;
        public float            m_ToAlpha;
        public float            m_FrmAlpha = 1.0f;

        public TweenAfterInfo( GameObject _obj, UILabelGradation _label, float _frmScl, float _frmAlpha, float _toScl, float _toAlpha )
        {
            m_Obj       = _obj;
            m_Label     = _label;
            m_FrmScl    = _frmScl;
            m_FrmAlpha  = _frmAlpha;
            m_ToScl     = _toScl;
            m_ToAlpha   = _toAlpha;
        }
    }

    [SerializeField]
    float  m_AppearDulationAfterTween = 0.5f;

    [SerializeField]
    TweenPosition m_TweenPosition = null;               // 移動演出の設定プレハブ
    TweenPosition m_tween_position = null;              // 移動演出のインスタンス

    [SerializeField]
    TweenScale    m_TweenScale = null;                  // 拡大演出の設定プレハブ
    TweenScale    m_tween_scale = null;                 // 拡大演出のインスタンス

    [SerializeField]
    AudioClip   m_SEPopup;                              // 出現SE

    public enum TweenType
    {
        NONE = 0,
        POSITION,   // 移動
        SCALE       // 拡大・縮小
    };

    UILabelGradation m_Label;                           // ラベル表示用のオブジェクトに対してalpha等操作を行うための記録先
    ClearPopup.Type  m_Type;                            // アニメされるタイプ
    bool             m_IsPlaying;                       // アニメーション動作中であるかどうか

    /// <summary>
    /// Bit 1 records that the position clone was handed to SyncTransform and bit 0 the scale clone;
    /// the initial expression evaluates to 0, and RunAnime only checks whether any bit is set.
    /// </summary>
    int              m_IsTweenAnime = (0 << 0) | (0 << 1);
    /// <summary>
    /// Pending-tween bits: bit 0 for position and bit 1 for scale, set when a tween starts and
    /// toggled by its finish callback.
    /// </summary>
    int              m_IsTweenEnd = 0;

    //----------------------------------------------------
    // MonoBehaviourからのメソッド
    //----------------------------------------------------

    /// <summary>
    /// 初期化メソッド
    /// </summary>
	void Awake ()
    {
        if ( m_TweenPosition )
        {
            m_tween_position                        = GameObject.Instantiate(m_TweenPosition) as TweenPosition;
            m_tween_position.transform.parent       = this.transform;
            m_tween_position.transform.localPosition    = Vector3.zero;
            m_tween_position.transform.localScale       = Vector3.one;
            m_tween_position.transform.localRotation    = Quaternion.identity;
            // The clone invokes the method named on the next line on this GameObject when it
            // finishes, which is how CallbackTweenPosFinished learns the move has ended.
            m_tween_position.eventReceiver              = gameObject;
            m_tween_position.callWhenFinished           = "CallbackTweenPosFinished";
        }

        if ( m_TweenScale )
        {
            m_tween_scale                           = GameObject.Instantiate(m_TweenScale) as TweenScale;
            m_tween_scale.transform.parent          = this.transform;
            m_tween_scale.transform.localPosition       = Vector3.zero;
            m_tween_scale.transform.localScale          = Vector3.one;
            m_tween_scale.transform.localRotation       = Quaternion.identity;
            m_tween_scale.eventReceiver                 = gameObject;
            m_tween_scale.callWhenFinished              = "CallbackTweenScaleFinished";
        }    
    }
	
    /// <summary>
    /// 初回更新メソッド
    /// </summary>
	void Start ()
    {
        m_Label = this.GetComponentInChildren<UILabelGradation>();

        // Bits are recorded only when a SyncTransform exists; without one, m_IsTweenAnime stays 0
        // and RunAnime starts no tweens, even if clones exist.
        SyncTransform sync = this.transform.GetComponentInChildren<SyncTransform>();

        if ( sync )
        {
            if ( m_tween_position )
            {
                sync.SyncPosition = m_tween_position.transform;
                m_IsTweenAnime |= 1 << 1;
            }

            if ( m_tween_scale )
            {
                sync.SyncScale = m_tween_scale.transform;
                m_IsTweenAnime |= 1 << 0;
            }
        }
    }
	
    /// <summary>
    /// 更新メソッド
    /// </summary>
	void Update ()
    {
	
	}

    //----------------------------------------------------
    // 公開メソッド
    //----------------------------------------------------

    /// <summary>
    /// ポップの表示計算
    /// </summary>
    /// <param name="_type">再生オプション</param>
    /// <param name="_se">SEがあった場合は</param>
    public void Play ( ClearPopup.Type _type, AudioClip _se = null )
    {
        m_Type = _type;

        if ( _se != null )
        {
            // A passed clip replaces the stored one, so later calls that pass no clip also play
            // it.
            m_SEPopup = _se;
        }

        // Stopping by name only stops coroutines started by name, so this one is started by name
        // and a previous run is halted before the new one begins.
        StopCoroutine( "RunAnime" );
        StartCoroutine( "RunAnime" );

        // Setting the flag after starting is enough: the coroutine runs synchronously only up to
        // its first yield, and RunAnime always yields before it can clear the flag.
        m_IsPlaying = true;
    }

    /// <summary>
    /// ポップの表示中止
    /// </summary>
    public void Stop ()
    {
        // Only the coroutine is halted; the label alpha, the tweens and the m_IsTweenEnd bits stay
        // as they are.
        StopCoroutine( "RunAnime" );

        m_IsPlaying = false;
    }

    /// <summary>
    /// ポップの表示クールチン
    /// </summary>
    public IEnumerator RunAnime()
    {
        if ( m_Label )
        {
            m_Label.alpha = 0.0f;
        }
        
        // ポップの表示位置が決定 or 表示するまで3フレ待ち
        yield return null;
        yield return null;
        yield return null;
        
        if ( m_Label )
        {
            m_Label.alpha = 1.0f;
        }
        
        if ( m_SEPopup )
        {
            // The clip plays as a one-shot sound at the world origin, not attached to this object.
            AudioSource.PlayClipAtPoint( m_SEPopup, Vector3.zero );
        }

        if ( m_IsTweenAnime > 0 )
        {
            if ( m_tween_scale )
            {
                // TweenScaleでの演出開始
                m_tween_scale.Reset();
                // Reset followed by Play(true) restarts the scale tween forward from its beginning
                // on every play.
                m_tween_scale.Play(true);

                m_IsTweenEnd |= (1 << 1);
            }

            if ( m_tween_position )
            {
                // TweenPositionでの演出開始
                m_tween_position.Reset();
                m_tween_position.Play(true);

                m_IsTweenEnd |= (1 << 0);
            }
        }
        else
        {
            // With no tweens registered, the pending bits are cleared, so the wait below passes at
            // once.
            m_IsTweenEnd = 0;
        }

        // Tween終了ステータスを判定するまで、ここで待つ
        while ( m_IsTweenEnd > 0 )
        {
            // Example: with both tweens started the value is 3; the position callback leaves 2,
            // the scale callback leaves 0, and the loop exits on the next check.
            yield return null;
        }

        // A type of NONE matches neither case and goes straight to clearing the flag.
        switch ( m_Type )
        {
            case ClearPopup.Type.CLEAR:
                // フォント出現
                if ( m_Label )
                {
                    // The label stays fully visible for a quarter second after the tweens before
                    // the fade starts.
                    yield return new WaitForSeconds( 0.25f );
                    // Fades the label from 1 to 0 over m_AppearDulationAfterTween seconds, started
                    // without waiting, so IsPlaying turns false before the fade ends.
                    StartCoroutine( Common.Enumerator.TimeAnimation
                    (
                        ( p, r ) =>
                        {
                            TweenAfterInfo info = (TweenAfterInfo)p;
                            // m_Obj is null in this info, so only the label's alpha is touched,
                            // never a transform.
                            float   alpha       = Mathf.Lerp( info.m_FrmAlpha, info.m_ToAlpha, r );

                            if ( info.m_Label )
                            {
                                info.m_Label.alpha = alpha;
                            }
                        },
                        new TweenAfterInfo( null, m_Label, 0.0f, 1.0f, 0.0f, 0.0f ),
                        m_AppearDulationAfterTween,
                        0.0f
                    ));
                }
                break;

            case ClearPopup.Type.APPEAR:
                // 拡大演出終了後、一旦ゲームObjのスケーリングを戻す
                if ( m_tween_scale )
                {
                    yield return new WaitForSeconds( 0.25f );
                    SyncTransform sync = this.transform.GetComponentInChildren<SyncTransform>();

                    if ( sync && m_tween_scale )
                    {
                        sync.SyncScale = null;  // 一旦参照先を切り離す
                    }

                    // Only the x component is read, and the result is applied uniformly; for
                    // example, a clone scale of 0.8 gives a grow from 0.8 to 1.0 while the alpha
                    // falls from 1 to 0.
                    float   frm_scale = m_tween_scale.transform.localScale.x;
                    float   to_scale = frm_scale * 1.25f;
                    TweenAfterInfo info = new TweenAfterInfo( gameObject, m_Label, frm_scale, 1.0f, to_scale, 0.0f );

                    // 一旦元の大きさと比較して、1.25倍ほど大きくなったら演出終了
                    yield return StartCoroutine( Common.Enumerator.TimeAnimation
                    (
                        ( p, r ) =>
                        {
                            TweenAfterInfo  after_info  = (TweenAfterInfo)p;
                            
                            float scale         = Mathf.Lerp( after_info.m_FrmScl, after_info.m_ToScl, r );
                            float alpha         = Mathf.Lerp( after_info.m_FrmAlpha, after_info.m_ToAlpha, r );

                            // m_Obj is this GameObject, so the whole popup is scaled, not the
                            // tween clone.
                            after_info.m_Obj.transform.localScale = new Vector3( scale, scale, scale );

                            if ( after_info.m_Label )
                            {
                                after_info.m_Label.alpha = alpha;
                            }
                        },
                        info,
                        m_AppearDulationAfterTween,
                        0.0f
                    ));

                    // Unlike the CLEAR fade, this stage was awaited. The object is reset to unit
                    // scale before the link is restored, and both steps are skipped when no
                    // SyncTransform was found.
                    if ( sync && m_tween_scale )
                    {
                        gameObject.transform.localScale = Vector3.one;
                        sync.SyncScale = m_tween_scale.transform;   // 参照先を戻す
                    }
                }
                break;
        }

        m_IsPlaying = false;
        yield break;
    }

    /// <summary>
    /// TweenPositionでの演出が終了したらコールバックで呼ばれるメソッド
    /// </summary>
    public void CallbackTweenPosFinished()
    {
        // XOR clears the bit that RunAnime set; if the bit was already clear, it sets it instead,
        // and the wait loop then keeps waiting.
        m_IsTweenEnd ^= (1 << 0);
    }

    /// <summary>
    /// TweenScaleで演出が終了したらコールバックで呼ばれるメソッド
    /// </summary>
    public void CallbackTweenScaleFinished()
    {
        // Same toggle, for bit 1, the scale tween's pending bit.
        m_IsTweenEnd ^= (1 << 1);
    }
    
    public bool IsPlaying
    {
        get
        {
            return m_IsPlaying;
        }
    }
}
