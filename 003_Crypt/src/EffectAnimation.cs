/*
 * Plays an effect as a chain of up to three legacy Animation clips (in, loop, end) on its own game
 * object, and can drive a material animation player for each stage. It also attaches the effect
 * under a named bone, detaches it after a set time, and destroys itself when playback and
 * particles are done. Awake builds the MotionChain on this object and Start plays the serialized
 * motion names and applies the loop setting. Each LateUpdate advances the chain by deltaTime
 * scaled to frames, runs the detach and auto-delete checks, and runs an optional keep-alive
 * timeout fed by LiveRequest. LoopEnd, LoopEndAndChainEnd and SetSpeed are passed down to nested
 * EffectAnimation components. MotionChain reuses one Animation wrapper and calls Setup on it again
 * for each stage.
 */
using UnityEngine;

/// <summary>
///エフェクトのアニメーションに関する情報群
/// </summary>
public class EffectAnimation : MonoBehaviour
{
    //********************************************************************************
    // 定数
    //********************************************************************************

    /// <summary>
    /// アニメーション速度の調整速度
    /// </summary>
    private const float FPS = 30.0f;

    //********************************************************************************
    // シリアライズ変数
    //********************************************************************************

    /// <summary>
    /// ループ更新の確認用
    /// </summary>
    [SerializeField]
    private bool m_MotionLoop = false;

    /// <summary>
    /// エディター上でのプレビュー再生フラグ
    /// </summary>
    [SerializeField]
    private bool m_EditerPlay = false;
    
    /// <summary>
    /// マテリアルアニメ情報
    /// </summary>
	[SerializeField]
	private MaterialAnime[] m_MaterialAnime = new MaterialAnime[0];
	
    /// <summary>
    /// アタッチ対象名
    /// </summary>
    [SerializeField]
    private string m_attachName;
	
    /// <summary>
    ///モーション名情報
    /// </summary>
    [SerializeField]
    private MotionName m_MotionName = new MotionName();

    /// <summary>
    ///モーション管理
    /// </summary>
    MotionChain m_motion_chain = new MotionChain();
    
    /// <summary>
    /// 再生フラグ
    /// </summary>
    private bool m_is_playing = false;

    /// <summary>
    /// ループ移動用
    /// </summary>
    private bool m_is_prev_loop = false;

    /// <summary>
    /// 自動でゲームオブジェクトを破棄するかどうかのフラグ
    /// </summary>
    private bool m_is_auto_delete = false;

    /// <summary>
    /// 生存しているかどうかのフラグ
    /// </summary>
    private bool m_is_live = true;

    /// <summary>
    /// 生存リクエストを受けたかどうかのフラグ
    /// </summary>
    private bool m_is_live_request = false;

    /// <summary>
    /// 生存確認モードかどうかのフラグ
    /// </summary>
    private bool m_is_born_mode = false;

    /// <summary>
    /// 生存確認の経過時間
    /// </summary>
    private float m_born_time = 0;

    /// <summary>
    /// 生存確認の待機時間
    /// </summary>
    private float m_born_check_time = 0.0001f;

    /// <summary>
    /// 継承タイプ
    /// </summary>
    public enum EFF_INHERIT_TYPE
    {
        /// <summary>
        /// AttachGameObject maps these values onto the selector: ATTACH_OBJ becomes REAL_PARENT
        /// (the bone found by attachName), ROOT_OBJ becomes VIRTUAL_PARENT (the root passed in),
        /// and NOTHING stays NOTHING.
        /// </summary>
        NOTHING   , // 継承しない
        ATTACH_OBJ, // アタッチされた対象のオブジェクトに継承
        ROOT_OBJ  , // ルートにあるオブジェクトに継承
    };
    
    /// <summary>
    /// 座標継承タイプ
    /// </summary>
    public EFF_INHERIT_TYPE inheritPosition = EFF_INHERIT_TYPE.ATTACH_OBJ;

    /// <summary>
    /// 回転継承タイプ
    /// </summary>
    public EFF_INHERIT_TYPE inheritRotation = EFF_INHERIT_TYPE.ATTACH_OBJ;

    /// <summary>
    /// 拡縮継承タイプ
    /// </summary>
    public EFF_INHERIT_TYPE inheritScale = EFF_INHERIT_TYPE.ATTACH_OBJ;

    /// <summary>
    /// 切り離す時間(秒)
    /// </summary>
    [SerializeField]
    private float m_detachTime = -1;

    /// <summary>
    /// 破棄されるときに呼び出されるデリゲート
    /// </summary>
    public delegate void OnDeleteDelegate();

    /// <summary>
    /// 破棄されるときに呼び出されるデリゲート
    /// </summary>
    private OnDeleteDelegate m_on_delete = null;

    /// <summary>
    /// Created in Awake for this game object. Its OnDestroy is called from this component's
    /// OnDestroy.
    /// </summary>
    private MaterialCopyUtility m_mtr_copy = null;

    //================================================================================
    // プロパティ
    //================================================================================

    public string attachName
    {
        // Read-only. When null or empty, AttachGameObject(GameObject) parents the effect onto the
        // root itself instead of searching for a bone, and Awake adds no ParticleUpdateForLate
        // components.
        get { return m_attachName; }
    }
    
    //********************************************************************************
    // 生成、破棄
    //********************************************************************************

    /// <summary>
    /// 起動時に呼ばれる
    /// </summary>
    void Awake()
    {
        // コピー用ユーティリティの生成
        m_mtr_copy = new MaterialCopyUtility(gameObject);

        //Tagの設定
        this.gameObject.tag = "Effect";
        
        //初回のモーションチェインの構築
        m_motion_chain.Setup(this.gameObject);

        // Only effects that name an attach target get the extra per-particle component, because
        // those are the ones that follow a moving bone.
        if (attachName != null && attachName != "")
        {
            //エフェクトリプレイ対応
            ParticleSystem[] ps = GetComponentsInChildren<ParticleSystem>();
            // GetComponentsInChildren also returns a ParticleSystem on this object itself, so the
            // effect's own system is covered as well.
            for (int i = 0; i < ps.Length; i++)
            {
                // The existing-component check keeps a second ParticleUpdateForLate from being
                // added when one is already present on that particle object.
                ParticleUpdateForLate pufl = ps[i].GetComponent<ParticleUpdateForLate>();
                if (pufl == null)
                {
                    ps[i].gameObject.AddComponent<ParticleUpdateForLate>();
                }
            }
        }
    }

	/// <summary>
	/// Awake has already run, so the chain knows its target object before Play is called.
	/// </summary>
	void Start()
	{
        // Plays the inspector's in/loop/end names. If the object has no Animation component or the
        // in name is empty, nothing starts.
        Play();
        // Must come after Play, because MotionChain.Play resets the loop flags to their defaults
        // (in once, loop repeating, end once). This call reapplies m_MotionLoop on top of them.
        SetRepeat();
	}
    //********************************************************************************
    // 更新
    //********************************************************************************

    /// <summary>
    /// 毎フレームの処理
    /// </summary>
    void Update()
    {   //有効状態確認
        // IsEnable is false when the object has no legacy Animation component, so the inspector
        // loop flag is not watched then.
        if (!IsEnable)
        {   //処理しない
            return;
        }

        //ループチェック
        MotionLoopCheck();
    }
    
    /// <summary>
    /// モーションを更新する
    /// Updateの最後に呼び出される。
    /// </summary>
    void LateUpdate()
    {
        //有効状態確認
        if (!IsEnable)
        {
            // Without an Animation component, LateUpdate skips detaching, deletion and chain
            // updating altogether.
            return;
        }

        //切り離し処理
        if(m_detachTime >= 0 &&
           m_motion_chain.GetMotionPlayTime() >= m_detachTime)
        {
            //終了モーション中か、終了モーションが無い場合のみ切り離す
            if (m_motion_chain.MotionState == MotionChain.State.End || !m_motion_chain.IsExistLoopEnd())
            {
                //今画面上に出ているオブジェクトの位置を保存する
                Vector3 position = gameObject.transform.position;
                // World pose is captured before any reparenting, because removing the selector and
                // setting a new parent changes the local values.
                Quaternion rotation = gameObject.transform.rotation;
                // lossyScale is the world scale. It is restored below relative to the new parent.
                Vector3 scale = gameObject.transform.lossyScale;
                // Read before DestroyParentInheritSelector, which may set the parent to null.
                // After that the old topmost ancestor could no longer be reached through
                // transform.root.
                Transform root = gameObject.transform.root;
                
                //切り離す前にParentInheritSelectorを破壊しておく
                DestroyParentInheritSelector();

                //切り離して座標を設定
                gameObject.transform.parent = root;

                //長いだけでやっていることは、位置設定。回転情報と拡大縮小大行列を考慮した位置を自分の配下の座標系で実現する。
                gameObject.transform.position = position;
                // position and rotation are world-space setters, so assigning the saved values
                // puts the effect back where it was on screen.
                gameObject.transform.rotation = rotation;
                // Divides the saved world scale by the new parent's world scale on each axis. For
                // example, a world scale of (2,2,2) under a root scaled (4,4,4) gives a localScale
                // of (0.5,0.5,0.5), so the visible size stays the same.
                gameObject.transform.localScale = new Vector3(scale.x / root.lossyScale.x, scale.y / root.lossyScale.y, scale.z / root.lossyScale.z);

                // Set to a negative value so the detach runs only once; any negative value
                // disables the check.
                m_detachTime = -1;
            }
        }

        //破棄チェック
		if (m_is_playing)
		{
			// Runs only after AutoDelete has been called and the chain reports IsPlayEnd. That
			// needs the chain to be stopped and the current clip to be non-looping, not playing,
			// and rewound to time 0.
			if (m_is_auto_delete && m_motion_chain.IsPlayEnd)
			{
				//再生が終われば、自動で破棄するように依頼が来ている場合の処理
                bool is_permit_delete = true;

                //子のパーティクルをすべて基本的な停止からフラグクリアまで処理する
                ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
                // Every child particle system is told to stop emitting. Deletion still waits for
                // existing particles to die, and this check repeats on the next frames until it
                // passes.
                if (particles != null)
                {
                    foreach (ParticleSystem ps in particles)
                    {
                        if (ps.isPlaying)
                        {
                            ps.Stop();
                        }

                        // IsAlive stays true while particles are still on screen, so the object is
                        // not destroyed mid-burst.
                        if (ps.IsAlive())
                        {   //まだ生存していれば、破棄できないフラグ
                            is_permit_delete = false;
                        }
                    }
                }

                //子に尻尾があれば、終了
                EffectAnimation[] effs = GetComponentsInChildren<EffectAnimation>();
                // GetComponentsInChildren includes this component itself, which is why the loop
                // skips this.
                if (effs != null)
                {
                    foreach (EffectAnimation eff in effs)
                    {
                        if (eff != this)
                        {
                            // A nested effect that has not reached its End state is pushed to its
                            // end stage and keeps this object alive for now.
                            if (!eff.IsChainEnd)
                            {
                                eff.LoopEndAndChainEnd();
                                is_permit_delete = false;
                            }
                            else if (eff.IsPlaying)
                            {
                                // A nested effect already in End but still playing its end clip
                                // also holds off deletion until it finishes.
                                is_permit_delete = false; 
                            }
                        }
                    }
                }
               
                //破棄する
				if (is_permit_delete)
                {
                    if (m_on_delete != null)
                    {
                        // The callback runs before Destroy is requested, while this object and its
                        // children still exist.
                        m_on_delete();
                    }
                    
                    //破壊
                    Destroy(gameObject);
                    // Return so the chain is not advanced on an object already queued for
                    // destruction; Destroy takes effect later in the frame.
                    return;
                }
			}
		}

		// Keep-alive mode begins with the first LiveRequest. The owner must call LiveRequest every
		// frame, before this LateUpdate, to keep the effect alive. With the default wait of 0.0001
		// s, one missed frame moves the timer past the limit (for example, adding 0.016 s), and
		// deletion is armed on the following LateUpdate.
		if (m_is_live && m_is_born_mode)
		{
            //破棄チェック
            if (m_born_time >= m_born_check_time)
            {   //ループを解除
                // Clears repeat on all three stages of the chain directly, so the current clip can
                // end and IsPlayEnd can become true. m_MotionLoop is left unchanged, so
                // MotionLoopCheck does not restore looping.
                m_motion_chain.SetRepeat(false,false,false);
                // Passes on the delegate stored by LiveRequest, so that callback still fires when
                // the auto-delete branch destroys the object.
                AutoDelete(m_on_delete);
                // m_is_live going false makes this block run only once per object.
                m_is_live = false;
            }

            //生きているフラグを調べていないなら、タイマーを進める
            if (m_is_live && !m_is_live_request)
            {
                // The timer only advances on frames without a request, so a request in a frame
                // holds the timer at zero for that frame.
                m_born_time += Time.deltaTime;
            }

            //フラグリセット
            m_is_live_request = false;
		}

		//フレームワーク
		m_motion_chain.Update(Time.deltaTime * FPS);
    }

    /// <summary>
    /// 破棄される際に呼び出される
    /// </summary>
    void OnDestroy()
    {
        //再生中なら、念のため停止処理を呼ぶ
        if (m_is_playing)
        {
            // Stop itself returns early if the Animation component is already gone.
            Stop();
        }

        if (m_mtr_copy != null)
        {
            // Releases whatever the copy utility holds, whether or not playback was running.
            m_mtr_copy.OnDestroy();
        }
        
        // Removes the wrapper object made by AttachGameObject, so it does not stay behind under
        // the bone after the effect is gone.
        DestroyParentInheritSelector();
    }

    /// <summary>
    /// ParentInheritSelectorの破棄
    /// </summary>
    private void DestroyParentInheritSelector()
    {
        // Acts only when the direct parent carries a ParentInheritSelector, which is the wrapper
        // AttachGameObject creates. Any other parent is left untouched.
        if (transform.parent != null)
        {
            ParentInheritSelector selector = transform.parent.gameObject.GetComponent<ParentInheritSelector>();
            if (selector != null)
            {
                // The effect is unparented first so it is not destroyed along with the wrapper as
                // one of its children.
                transform.parent = null;
                Destroy(selector.gameObject);
            }
        }
    }

    /// <summary>
    /// エフェクト生サイクル待機時間の設定
    /// </summary>
    public void SetBornCheckTime(float _time)
    {
        // The value is in seconds and is compared against accumulated Time.deltaTime in
        // LateUpdate.
        m_born_check_time = _time;
    }

    //********************************************************************************
    // 再生
    //********************************************************************************
    
    #region 再生制御


    /// <summary>
    ///エフェクトが有効かどうか
    /// </summary>
    public bool IsEnable
    {
        get
        {
            // gameObject.animation is the legacy Animation component. Everything in this class
            // depends on it.
            if (this.gameObject.animation == null)
            {
                return false;
            }
            
            // The chain is also disabled until its Setup has been given a target object.
            if (!m_motion_chain.IsEnable)
            {
                return false;
            }
            
            return true;
        }
    }

    /// <summary>
    /// アニメーションを再生する
    /// </summary>
    public void Play()
    {
        //有効状態確認
        if (!m_MotionName.IsEnable)
        {   //再生できない
            return;
        }

        // Uses the serialized names. m_InOrStand defaults to "stand", and an empty in name makes
        // the call above return first.
        Play(m_MotionName.m_InOrStand, m_MotionName.m_Loop, m_MotionName.m_End);        
    }

    /// <summary>
    /// アニメーションを再生する
    /// </summary>
    public void Play( string _motion_name )
    {
        // A single clip with no loop or end stage: when it finishes, the chain finds no loop name
        // and stops, ending in the End state.
        Play(_motion_name, string.Empty, string.Empty);
    }

    /// <summary>
    /// アニメーションを再生する
    /// </summary>
    public void Play(string _in_motion, string _loop_motion, string _end_motion)
    {
        if (!IsEnable)
        {
            return;
        }

        //モーションが無いなら、処理中断
        if (string.IsNullOrEmpty(_in_motion))
        {
            return;
        }

        // Each stage's material data is looked up separately and may be null. A null entry means
        // that stage runs without a material player.
        MaterialAnime in_ma = SearchMaterialAnime(_in_motion);
        MaterialAnime loop_ma = SearchMaterialAnime(_loop_motion);
        MaterialAnime end_ma = SearchMaterialAnime(_end_motion);

        m_motion_chain.Play(
            _in_motion, in_ma,
            _loop_motion, loop_ma,
            _end_motion, end_ma);
        // Marks this component as playing. IsPlaying, IsChainEnd and the auto-delete check all
        // depend on this flag.
        m_is_playing = true;
    }
    
    /// <summary>
    /// 再生処理を終了する
    /// </summary>
    public void Stop()
    {
        if (!IsEnable)
        {
            return;
        }

        //モーションが無いなら、処理中断
        if (!m_motion_chain.IsEnable)
        {
            return;
        }
        
        m_motion_chain.Stop();
        // Cleared so the auto-delete branch in LateUpdate no longer runs and IsChainEnd reports
        // false.
        m_is_playing = false;
    }
    
    /// <summary>
    /// 再生しているかどうか
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            // Both this component's flag and the chain's own flag must be set, and the legacy
            // Animation must still report a clip playing.
            if (!m_is_playing)
            {
                return false;
            }

            //モーションが無いなら、処理中断
            if (!m_motion_chain.IsEnable)
            {
                return false;
            }
            
            return m_motion_chain.IsPlaying;
        }
    }
    
    /// <summary>
    /// ループ再生を正規に抜けて、次に行くように振る
    /// </summary>
    public void LoopEnd()
    {
        // LoopEnd only sets flags on the chain. On its next Update the current clip's repeat is
        // turned off so it finishes its pass. With None as the forced state, the chain then moves
        // to its normal next stage (in to loop, loop to end).
        if (!IsEnable)
        {
            return;
        }

        //モーションが無いなら、処理中断
        if (!m_motion_chain.IsEnable)
        {
            return;
        }

        //ループ終了
        m_motion_chain.LoopEnd(MotionChain.State.None);

        //子供たちに伝達
        EffectAnimation[] effs = GetComponentsInChildren<EffectAnimation>();
        // Each child that receives the call walks its own children again, so a deeper effect may
        // be told more than once. That only sets the same flags again.
        if (effs != null)
        {
            foreach (EffectAnimation eff in effs)
            {
                // Effects already in their End state are skipped, because nothing is left to end.
                if (eff != this && !eff.IsChainEnd)
                {
                    eff.LoopEnd();
                }
            }
        }
    }

    /// <summary>
    /// ループ処理を終了させ、さらにチェインを終了させる
    /// </summary>
    public void LoopEndAndChainEnd()
    {
        if (!IsEnable)
        {
            return;
        }

        //モーションが無いなら、処理中断
        if (!m_motion_chain.IsEnable)
        {
            return;
        }
        
        // Forcing End means the chain skips its loop stage: from in it jumps straight to the end
        // clip, or stops if there is none. From the loop stage it goes to end as usual.
        m_motion_chain.LoopEnd(MotionChain.State.End);

        //子供たちに伝達
        EffectAnimation[] effs = GetComponentsInChildren<EffectAnimation>();
        if (effs != null)
        {
            foreach (EffectAnimation eff in effs)
            {
                if (eff != this && !eff.IsChainEnd)
                {
                    eff.LoopEndAndChainEnd();
                }
            }
        }
    }
    /// <summary>
    ///チェイン再生が終了しているかどうかを伝える
    /// </summary>
    public bool IsChainEnd
    {
        get
        {
            if (!m_is_playing)
            {
                return false;
            }

            if (!m_motion_chain.IsEnable)
            {
                return false;
            }
            
            // End is reached either by playing the end clip or by any Stop, since MotionChain.Stop
            // sets the state to End.
            return m_motion_chain.MotionState == MotionChain.State.End;
        }
    }
        
    /// <summary>
    /// 再生ループさせる設定を変更する
    /// 引数が１個バージョン
    /// </summary>
    public void SetRepeat(bool _is_repeat)
    {
        //再生ループ設定を切り替える
        if (!IsEnable)
        {
            return;
        }

        //モーションが無いなら、処理中断
        if (!m_motion_chain.IsEnable)
        {
            return;
        }
        
        // The one-argument form makes only the in stage repeat. The loop and end stages are set to
        // play once.
        m_motion_chain.SetRepeat(_is_repeat);
    }

    /// <summary>
    /// 再生ループさせる設定を変更する
    /// 引数が3個バージョン
    /// </summary>
    public void SetRepeat(bool _is_loop_in, bool _is_loop_loop, bool _is_loop_end)
    {
        //再生ループ設定を切り替える
        if (!IsEnable)
        {
            return;
        }

        //モーションが無いなら、処理中断
        if (!m_motion_chain.IsEnable)
        {
            return;
        }
        
        // The stored flags also decide the repeat mode of later stages when the chain moves to
        // them.
        m_motion_chain.SetRepeat(_is_loop_in, _is_loop_loop, _is_loop_end);
    }
    #endregion
    
    /// <summary>
    /// MaterialAnimeの情報から名前で検索して取得する
    /// </summary>
    private MaterialAnime SearchMaterialAnime(string _motion_name)
    {   //名前が無い場合は、ヌルを渡す
        // A null or empty name yields null. Play passes that to the chain as "no material for this
        // stage".
        if (string.IsNullOrEmpty(_motion_name))
        {
            return null;
        }

        //情報配列がなければ、ヌルを返す
        if (m_MaterialAnime == null)
        {
            return null;
        }

        // The first entry in array order wins. It matches either the entry's own MotionName or any
        // name in its MotionList.
        foreach (MaterialAnime ma in m_MaterialAnime)
        {
            if (ma.MotionName == _motion_name)
            {
                return ma;
            }

            //モーションが複数ある場合の調べる処理
            if (ma.MotionList != null)
            {
                foreach (MaterialAnime.MotionData data in ma.MotionList)
                {
                    if (data.m_motion_name == _motion_name)
                    {
                        // When in and loop are both listed in one entry's MotionList, both lookups
                        // return the same instance. MotionChain.Play uses that reference equality
                        // to detect the single-material case.
                        return ma;
                    }
                }
            }
        }
        // No match returns null, so that stage gets no material player.
        return null;
    }

    //********************************************************************************
    // 更新
    //********************************************************************************

    /// <summary>
    /// モーションのループ状態を更新する
    /// </summary>
    public void SetRepeat()
    {
        // Returns early until the chain has a target, which Awake provides.
        if (!m_motion_chain.IsEnable)
        {
            return;
        }
        
        // In a chain (loop name set), m_MotionLoop controls only the loop stage, while in and end
        // play once. Otherwise it controls the single in clip.
        if (m_MotionName.IsChain)
        {
            SetRepeat(false, m_MotionLoop, false);
        }
        else
        {
            SetRepeat(m_MotionLoop);
        }
    }

    /// <summary>
    /// モーションのループの見直し
    /// </summary>
    private void MotionLoopCheck()
    {
        // Watches m_MotionLoop for changes made at runtime, for example in the inspector. When it
        // changes, repeat is reapplied and the last applied value is remembered.
        if (m_is_prev_loop != m_MotionLoop)
        {
            SetRepeat();
            m_is_prev_loop = m_MotionLoop;
        }
    }

    //********************************************************************************
    // 生存処理
    //********************************************************************************
    
    /// <summary>
    /// 生存を通知し、破棄までの待機時間をリセットする
    /// </summary>
    public void LiveRequest()
    {
        // Calling without a delegate clears any delegate passed earlier.
        LiveRequest(null);
    }

    /// <summary>
    /// 生存を通知し、破棄までの待機時間をリセットする
    /// </summary>
    public void LiveRequest(OnDeleteDelegate _delegate)
    {
        // Setting these turns on keep-alive mode and restarts the wait from zero. The delegate
        // stored here is the one the timeout passes to AutoDelete.
        m_is_born_mode = true;
        m_is_live_request = true;
        m_born_time = 0;
        m_on_delete = _delegate;
    }

    /// <summary>
    /// 再生が終了すれば、破棄することを伝える
    /// </summary>
    public void AutoDelete()
    {
        // Clears any delegate, so no callback runs on deletion unless the other overload is used.
        m_is_auto_delete = true;
        m_on_delete = null;
    }

    /// <summary>
    /// 再生が終了すれば、破棄することを伝える
    /// </summary>
    public void AutoDelete(OnDeleteDelegate _delegate)
    {
        m_is_auto_delete = true;
        // Deletion happens only later, in LateUpdate, once playback has ended and no particle or
        // nested effect is still active.
        m_on_delete = _delegate;
    }

    /// <summary>
    /// モーションの再生速度を書き換える
    /// </summary>
    public void SetSpeed( float _speed ) {
        //子供たちに伝達
        EffectAnimation[] effs = gameObject.GetComponentsInChildren<EffectAnimation>();
        // Each nested effect walks its own children again. Deep effects and their particles get
        // the same speed more than once, which gives the same result.
        if (effs != null)
        {
            for(int i = 0; i < effs.Length; i++)
            {
                if (effs[i] != this )
                {
                    effs[i].SetSpeed(_speed);
                }
            }
        }

        //設定
        if (null != m_motion_chain)
        {
            // The chain stores the speed, so stages set up later by __ChainNextMotion start at
            // this speed too, not only the current one.
            m_motion_chain.MotionSpeed = _speed;
        }

        ParticleSystem[] particels = gameObject.GetComponentsInChildren<ParticleSystem>();
        // Covers every particle system in the subtree, including those under nested effects.
        if (particels != null)
        {
            for(int i = 0; i < particels.Length; i++)
            {
                // Particle speed is set directly from the same multiplier, so particles and clips
                // keep pace.
                particels[i].playbackSpeed = _speed;
            }
        }
    }
    
    //********************************************************************************
    // その他
    //********************************************************************************
        
    /// <summary>
    /// ゲームオブジェクトに対して、アタッチする
    /// </summary>
    public void AttachGameObject(GameObject _root)
    {
        // With a name set, the first Transform under _root (the root included) whose name matches
        // exactly is used. If nothing matches, the method returns without parenting anything.
        if (!string.IsNullOrEmpty(attachName))
        {
            Transform[] bone_array = _root.GetComponentsInChildren<Transform>();
            //子供の中からボーンのゲームオブジェクトを探す
            foreach (Transform bone in bone_array)
            {
                if (bone.name == attachName)
                {
                    AttachGameObject(_root, bone.gameObject);
                    return;
                }
            }
        }
        else
        {
            // An empty attach name attaches straight to the root object.
            AttachGameObject(_root, _root);
            return;
        }
    }

    /// <summary>
    /// ボーンをアタッチ
    /// </summary>
    /// <param name="_root"></param>
    /// <param name="_parent"></param>
    public void AttachGameObject(GameObject _root, GameObject _parent)
    {
        //アタッチ用に親対象をラップするクラスのインスタンスを生成
        GameObject tmp = new GameObject();
        GameObject new_obj = Instantiate(tmp) as GameObject;
        Destroy(tmp);
        // DestroyParentInheritSelector finds this wrapper by its component, not by this name.
        new_obj.name = "ParentInheritSelector";

        // The selector decides, per channel, whether position, rotation and scale follow the real
        // parent, the virtual root, or neither.
        ParentInheritSelector selector = new_obj.AddComponent<ParentInheritSelector>();
        
        //親子づけ
        new_obj.transform.parent = _parent.transform;
        // The wrapper sits exactly on the bone, with no offset, rotation or extra scale.
        new_obj.transform.localPosition = Vector3.zero;
        new_obj.transform.localRotation = Quaternion.identity;
        new_obj.transform.localScale = Vector3.one;

        // The Transform.parent setter keeps the world pose, so the effect stays where it is and
        // its local values become relative to the wrapper.
        this.gameObject.transform.parent = new_obj.transform;
        
        //仮想親子間の関係設定
        selector.virtualParentObject = _root;

        //位置の継承
        if (inheritPosition == EFF_INHERIT_TYPE.ATTACH_OBJ)
        {   //リアル親
            // ATTACH_OBJ follows the bone that actually holds the wrapper, while ROOT_OBJ follows
            // the virtualParentObject set above.
            selector.inheritPosition = ParentInheritSelector.INHERIT_TYPE.REAL_PARENT;
        }
        else if (inheritPosition == EFF_INHERIT_TYPE.ROOT_OBJ)
        {   //仮想親
            selector.inheritPosition = ParentInheritSelector.INHERIT_TYPE.VIRTUAL_PARENT;
        }
        else if (inheritPosition == EFF_INHERIT_TYPE.NOTHING)
        {   //継承なし
            selector.inheritPosition = ParentInheritSelector.INHERIT_TYPE.NOTHING;
        }

        //回転の継承
        if (inheritRotation == EFF_INHERIT_TYPE.ATTACH_OBJ)
        {   //リアル親
            selector.inheritRotation = ParentInheritSelector.INHERIT_TYPE.REAL_PARENT;
        }
        else if (inheritRotation == EFF_INHERIT_TYPE.ROOT_OBJ)
        {   //仮想親
            selector.inheritRotation = ParentInheritSelector.INHERIT_TYPE.VIRTUAL_PARENT;
        }
        else if (inheritRotation == EFF_INHERIT_TYPE.NOTHING)
        {   //継承なし
            selector.inheritRotation = ParentInheritSelector.INHERIT_TYPE.NOTHING;
        }

        // Scale uses the same three-way mapping as position and rotation.
        if (inheritScale == EFF_INHERIT_TYPE.ATTACH_OBJ)
        {   //リアル親
            selector.inheritScale = ParentInheritSelector.INHERIT_TYPE.REAL_PARENT;
        }
        else if (inheritScale == EFF_INHERIT_TYPE.ROOT_OBJ)
        {   //仮想親
            selector.inheritScale = ParentInheritSelector.INHERIT_TYPE.VIRTUAL_PARENT;
        }else if (inheritScale == EFF_INHERIT_TYPE.NOTHING)
        {   //継承なし
            selector.inheritScale = ParentInheritSelector.INHERIT_TYPE.NOTHING;
        }

        //処理直後のズレを防止するために、呼び出しておく
        selector.LateUpdate();
    }
    
    //********************************************************************************
    // クラス宣言
    //********************************************************************************

    /// <summary>
    /// アニメーションのチェインを行う際の情報
    /// </summary>
    [System.Serializable]
    public class MaterialAnimeChainInfo
    {
        /// <summary>
        /// Material書き換え者
        /// </summary>
        [SerializeField]
        public MaterialAnimeController m_in_player;
        /// <summary>
        /// The loop player is built per Play from the MaterialAnime found for the loop name, and
        /// stays null when there is none.
        /// </summary>
        [SerializeField]
        public MaterialAnimeController m_loop_player;
        /// <summary>
        /// Besides driving the end stage, the end player supplies the end clip's start frame when
        /// the single-material path moves into the loop stage.
        /// </summary>
        [SerializeField]
        public MaterialAnimeController m_end_player;
        
        /// <summary>
        /// マテリアルの切り替えが一回だけ行われるかどうか
        /// </summary>
        [SerializeField]
        public bool m_is_material_once = false;
    }
    
    /// <summary>
    /// アニメーションを管理するクラス
    /// </summary>
    [System.Serializable]
    public class Animation
    {
        /// <summary>
        /// 対象のゲームオブジェクト
        /// </summary>
        [SerializeField]
        GameObject m_game_object;

        /// <summary>
        /// モーション名
        /// </summary>
        [SerializeField]
        private string m_motion_name = string.Empty;

        /// <summary>
        /// Materialの書き換え者
        /// </summary>
        [SerializeField]
        MaterialAnimeController m_player = null;

        /// <summary>
        /// アニメーションのステート
        /// </summary>
        [SerializeField]
        AnimationState m_motion_state = null;

        /// <summary>
        /// アニメーションの終了時刻
        /// </summary>
        [SerializeField]
        float m_end_time;

        //********************************************************************************
        //プロパティ
        //********************************************************************************
        
        public float MotionSpeed
        {
            get
            {
                // Reads 0 until Setup has assigned an AnimationState.
                return m_motion_state == null ? 0.0f : m_motion_state.speed;
            }
            set
            {
                // Writes go to the current stage's AnimationState, so each Setup must apply the
                // speed again, which it does.
                if (m_motion_state != null)
                {
                    m_motion_state.speed = value;
                }
            }
        }

        //********************************************************************************
        // 再生モード変更関数
        //********************************************************************************
        #region 再生モード変更関数

        /// <summary>
        /// セットアップ
        /// </summary>
        public void Setup(GameObject _game_object, MaterialAnimeController _player, string _motion_name, float _motion_speed)
        {
            // The end time here is the named clip's own length in seconds.
            Setup(_game_object, _player, _motion_name, _game_object.animation[_motion_name].length, _motion_speed);
        }

        /// <summary>
        /// セットアップ
        /// </summary>
        public void Setup(GameObject _game_object, MaterialAnimeController _player, string _motion_name, float _motion_time, float _motion_speed)
        {
            // A null object leaves the previous stage's fields in place.
            if (_game_object == null)
            {
                return;
            }

            m_game_object = _game_object;
            m_player = _player;
            // Looks up the AnimationState for this clip by name on the legacy Animation component.
            m_motion_state = m_game_object.animation[_motion_name];
            m_motion_name = _motion_name;
            m_end_time = _motion_time;
            // Speed is per AnimationState, so it is set again each time a new stage's state is
            // taken.
            m_motion_state.speed = _motion_speed;
            // Stops the legacy Animation component and the material player, so the stage is idle
            // and rewound until Play is called.
            Stop();
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update(float _frame_rate)
        {   //再生ループ中のループを防ぐために単位時間をオーバーしていたら、剰余を取る
            if (!IsEnable)
            {
                return;
            }
            
            // Wraps the clip time to within one length. For example, with a length of 2 s, a time
            // of 5.3 becomes 1.3, which keeps normalizedTime between 0 and 1 for the material sync
            // below.
            m_motion_state.time = m_motion_state.time % m_motion_state.length;

            if (m_motion_state != null && m_player != null)
            {
                // The material player is driven from the clip's normalized time, so it follows any
                // speed change.
                m_player.UpdatePlaySync(m_motion_state.normalizedTime);
            }
        }
        
        /// <summary>
        /// 有効な対象かどうかを取得する
        /// </summary>
        public bool IsEnable
        {
            get
            {
                if (m_game_object == null)
                {
                    return false;
                }

                if (m_game_object.animation == null)
                {
                    return false;
                }
                
                return true;
            }
        }
        
        /// <summary>
        /// 再生
        /// </summary>
        public void Play(bool _is_loop)
        {
            if (!IsEnable)
            {
                return;
            }

            // Starts the named clip on the legacy Animation component.
            m_game_object.animation.Play(m_motion_name);
            if (m_player != null && m_motion_state != null)
            {
                // The material player runs from its start frame for this clip to m_end_time
                // converted to frames. For example, an end time of 2 s gives 60 frames.
                m_player.Play(m_player.MaterialAnime.GetStartFrame(m_motion_name), m_end_time * FPS);
            }
            // Sets the wrap mode for this stage: looping or play once.
            IsRepeat = _is_loop;
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            if (!IsEnable)
            {
                return;
            }
            
            m_game_object.animation.Stop();
            if (m_player != null)
            {
                m_player.Stop();
            }
        }
        
        /// <summary>
        /// 繰り返す設定に変更
        /// </summary>
        public bool IsRepeat
        {
            // The setting is mirrored on the material player and on the component-wide wrapMode.
            // The getter reads the component value back, so only Loop counts as repeating.
            set
            {
                if (!IsEnable)
                {
                    return;
                }

                if (m_player != null)
                {
                    m_player.IsRepeat = value;
            }

                m_game_object.animation.wrapMode = value ? WrapMode.Loop : WrapMode.Once;
            }
            get
            {
                if (!IsEnable)
                {
                    return false;
                }
                return m_game_object.animation.wrapMode == WrapMode.Loop;
            }
        }

        /// <summary>
        /// 再生しているか
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if (!IsEnable)
                {
                    return false;
                }

                // Reports whether any clip on the component is playing, not only this stage's
                // clip.
                return m_game_object.animation.isPlaying;
            }
        }

        /// <summary>
        /// 再生が終了しているか
        /// </summary>
        public bool IsPlayEnd
        {
            // Ending is detected by three conditions together: not looping, the named clip not
            // playing, and time exactly 0. That matches the rewind a non-looping clip gets when it
            // stops, and also holds for a stage that was set up but not yet played.
            get
            {
                if (!IsEnable)
                {
                    return false;
                }

                //再生状態がヌルなら、終了しない
                if (m_motion_state == null)
                {
                    return false;
                }

                //ループさせているなら、終了しない
                if (m_game_object.animation.wrapMode == WrapMode.Loop)
                {
                    return false;
                }

                //再生しているかどうか
                bool isPlay = m_game_object.animation.IsPlaying(m_motion_name);

                //再生していなくて、再生時間が0なら、終了したとみなす
                if (m_motion_state.time == 0 && !isPlay)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 再生の時間を返す
        /// </summary>
        public float PlayTime
        {
            get
            {
                if (!IsEnable)
                {
                    return 0;
                }

                //再生状態がnullなら、0を返す
                if (m_motion_state == null)
                {
                    return 0;
                }

                // Time within the current stage's clip only, in seconds. Update wraps it while the
                // clip loops.
                return m_motion_state.time;
            }
        }
        #endregion //再生モード変更関数
    }
    
    /// <summary>
    /// モーションをチェインさせる処理
    /// </summary>
    [System.Serializable]
    class MotionChain
    {   //********************************************************************************
        //masterdata
        //********************************************************************************
        #region masterdata
        /// <summary>
        ///モーション情報
        /// </summary>
        [SerializeField]
        MaterialAnimeChainInfo m_ma_chain_info = null;

        /// <summary>
        /// Inのモーションのループ状態
        /// </summary>
        [SerializeField]
        private bool m_is_in_loop = false;

        /// <summary>
        /// Endのモーションのループ状態
        /// </summary>
        [SerializeField]
        private bool m_is_end_loop = false;
        
        /// <summary>
        /// Empty loop or end names mean that stage is skipped, and the chain stops instead of
        /// moving on.
        /// </summary>
        [SerializeField]
        private string m_in_motion_name = string.Empty;
        [SerializeField]
        private string m_loop_motion_name = string.Empty;
        [SerializeField]
        private string m_end_motion_name = string.Empty;
        
        /// <summary>
        /// Loopのモーションのループ状態
        /// </summary>
        [SerializeField]
        private bool m_is_loop_loop = true;

        /// <summary>
        /// The object holding the legacy Animation component. It is null until Setup, which keeps
        /// IsEnable false.
        /// </summary>
        [SerializeField]
        private GameObject m_chara = null;

        #endregion //masterdata

        //********************************************************************************
        // 実行状態
        //********************************************************************************
        #region 実行状態
        
        /// <summary>
        /// モーションの状態
        /// </summary>
        [System.Serializable]
        public enum State
        {
            /// <summary>
            /// None is used only as "no forced next stage" for LoopEnd. End is also the state left
            /// by Stop.
            /// </summary>
            None   , //状態なし
            In     , //インモーション
            Loop   , //ループモーション
            End    , //終わりモーション
        }
        
        /// <summary>
        /// モーションの状態
        /// </summary>
        [SerializeField]
        State m_state = State.In;
        
        /// <summary>
        /// One wrapper serves every stage: __ChainNextMotion calls Setup on it again with the next
        /// clip, its material player and the current speed.
        /// </summary>
        [SerializeField]
        Animation m_animation = new Animation();
        
        /// <summary>
        ///再生中かどうか
        /// </summary>
        [SerializeField]
        private bool m_is_playing = false;
        
        /// <summary>
        ///ループの終了を通知する情報
        /// </summary>
        [SerializeField]
        private bool m_is_loop_end = false;
        
        /// <summary>
        /// ループ終了後に、に動作を変えるための変数
        /// </summary>
        State m_next_state_force = State.None;
        #endregion //実行状態

        //********************************************************************************
        // プロパティ
        //********************************************************************************
        #region プロパティ
        
        /// <summary>
        /// 有効な情報かどうか
        /// </summary>
        public bool IsEnable
        {
            get
            {
                // The chain is usable only after Setup has given it an object that has an
                // Animation component.
                if (m_chara == null)
                {
                    return false;
                }

                if (m_chara.animation == null)
                {
                    return false;
                }
                
                return true;
            }
        }

        /// <summary>
        /// モーションの状態を調べる
        /// </summary>
        public State MotionState
        {
            get
            {
                return m_state;
            }
        }

        /// <summary>
        /// 再生している状態かを調べる
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                // Requires the chain to be running and the legacy component to report a clip
                // playing.
                if (!m_is_playing)
                {
                    return false;
                }
                
                return m_animation.IsPlaying;
            }
        }

        /// <summary>
        /// 再生が終了しているかを調べる
        /// </summary>
        public bool IsPlayEnd
        {
            get
            {
                // Reports an end only once the chain has been stopped. That happens at the end of
                // the end stage, when no next clip exists, or through an explicit Stop.
                if (m_is_playing)
                {
                    return false;
                }

                return m_animation.IsPlayEnd;
            }
        }
        
        /// <summary>
        /// 再生のスピード
        /// </summary>
        private float m_motionSpeed = 1.0f;
        public float MotionSpeed
        {
            get
            {
                return m_motionSpeed;
            }
            set
            {
                // Stored even while nothing is set up, so the next Setup applies it.
                m_motionSpeed = value;
                if (m_animation != null)
                {
                    m_animation.MotionSpeed = m_motionSpeed;
                }
            }
        }
        #endregion

        //********************************************************************************
        // 処理
        //********************************************************************************
        
        /// <summary>
        /// 構築
        /// </summary>
        public void Setup(GameObject _game_object)
        {
            if (_game_object == null)
            {
                return;
            }

            // Clears the stage names and restores the default loop flags (in once, loop repeating,
            // end once), but leaves m_ma_chain_info and the speed as they were.
            m_in_motion_name = string.Empty;
            m_loop_motion_name = string.Empty;
            m_end_motion_name = string.Empty;
            m_is_in_loop = false;
            m_is_loop_loop = true;
            m_is_end_loop = false;
            m_state = State.In;
            m_chara = _game_object;
            m_is_playing = false;
            m_is_loop_end = false;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update(float _frame_rate)
        {
            if (!IsEnable)
            {
                return;
            }
            
            // Nothing moves until Play has started the chain.
            if (!m_is_playing)
            {
                //再生していない
                return;
            }

            switch (m_state)
            {
                case State.In:
                    // A pending LoopEnd turns off repeat on the current clip exactly once. The
                    // flag is cleared so a later SetRepeat is not overridden on later frames.
                    if(m_is_loop_end)
                    {
                        m_animation.IsRepeat = false;
                        m_is_loop_end = false;
                    }

                    //ループ再生が終わったら、処理を進める
                    if (m_animation.IsPlayEnd)
                    {
                        // By default in moves on to loop; a forced state replaces that. For
                        // example, after LoopEndAndChainEnd during in, the forced End skips the
                        // loop stage.
                        __ChainNextMotion(m_next_state_force == State.None ? State.Loop : m_next_state_force);
                        // The forced state is used for only one transition.
                        m_next_state_force = State.None;
                    }
                    break;
                case State.Loop:
                    if(m_is_loop_end)
                    {
                        m_animation.IsRepeat = false;
                        m_is_loop_end = false;
                    }
                    
                    //再生が終わったら、処理を進める
                    if (m_animation.IsPlayEnd)
                    {
                        // By default the loop stage hands over to end; a forced state from LoopEnd
                        // replaces that.
                        __ChainNextMotion(m_next_state_force == State.None ? State.End : m_next_state_force);
                        m_next_state_force = State.None;
                    }
                    break;
                case State.End:
                    if(m_is_loop_end)
                    {
                        m_animation.IsRepeat = false;
                        m_is_loop_end = false;
                    }
                    
                    //ループ再生が終わったら、処理を終了する
                    if (m_animation.IsPlayEnd)
                    {
                        // Finishing the end clip stops the chain, after which IsPlayEnd can report
                        // true.
                        Stop();
                    }
                    break;
            }
            // Runs after any stage change, so the new stage's clip time is wrapped and its
            // material synced in the same frame.
            m_animation.Update(_frame_rate);
        }

        /// <summary>
        /// モーションの合計時間を計算する
        /// </summary>
        private float CalcMotionTime()
        {
            // Sums the lengths of all named stage clips in seconds. For example, 0.5 + 1.0 + 0.5
            // gives 2.0. This is the default end time when one material covers the whole chain.
            float time = 0;
            if (!string.IsNullOrEmpty(m_in_motion_name))
            {
                time += m_chara.animation[m_in_motion_name].length;
            }
            if (!string.IsNullOrEmpty(m_loop_motion_name))
            {
                time += m_chara.animation[m_loop_motion_name].length;
            }
            if (!string.IsNullOrEmpty(m_end_motion_name))
            {
                time += m_chara.animation[m_end_motion_name].length;
            }
            return time;
        }

        /// <summary>
        /// Detaching in EffectAnimation uses this: without an end clip, the effect may detach
        /// during any stage.
        /// </summary>
        public bool IsExistLoopEnd()
        { return !string.IsNullOrEmpty(m_end_motion_name); }

        public float GetMotionPlayTime()
        {
            // Time within the current stage's clip, not since the chain started.
            return m_animation.PlayTime;
        }

        /// <summary>
        /// 次のモーションへチェインする
        /// </summary>
        private void __ChainNextMotion(State _next_state)
        {
            string next_motion = string.Empty;
            MaterialAnimeController next_material = null;
            bool next_motion_loop = false;

            // Picks the clip name, material player and repeat flag for the target stage, using the
            // flags last set by Play or SetRepeat.
            if (_next_state == State.Loop)
            {
                next_motion = m_loop_motion_name;
                next_material = m_ma_chain_info.m_loop_player;
                next_motion_loop = m_is_loop_loop;
            }
            else if (_next_state == State.End)
            {
                next_motion = m_end_motion_name;
                next_material = m_ma_chain_info.m_end_player;
                next_motion_loop = m_is_end_loop;
            }
            else //存在しない状態ならreturn
            {
                // None or In as a target leaves the chain as it is.
                return;
            }

            //ループモーションが存在していなければ、モーションを停止する
            if (!string.IsNullOrEmpty(next_motion))
            {
                // The previous stage's clip and material player are stopped before the wrapper
                // takes the next clip.
                m_animation.Stop();

                // In single-material mode the material player runs across stages, so its end time
                // is the whole chain's length.
                if (m_ma_chain_info.m_is_material_once)
                {
                    //引数バージョン用
                    float time = CalcMotionTime();

                    //loopモーションが始まるまで待機する必要はない
                    if ( _next_state == State.Loop && m_ma_chain_info.m_end_player != null) {
                        // Entering the loop stage with an end player present, the end time becomes
                        // the end clip's start frame in seconds. For example, frame 45 gives 1.5
                        // s, and Play converts that back to frame 45.
                        time = m_ma_chain_info.m_end_player.MaterialAnime.GetStartFrame(m_end_motion_name) / FPS;
                    }
                    m_animation.Setup(m_chara, next_material, next_motion, time, MotionSpeed);
                }
                else
                {
                    // With separate materials, each stage's material player ends with its own clip
                    // length.
                    m_animation.Setup(m_chara, next_material, next_motion, MotionSpeed);
                }
                m_animation.Play(next_motion_loop); 

                // The state changes only after the new clip starts, so a stage with no clip never
                // becomes current.
                m_state = _next_state;
            }
            else
            {
                // No clip for the next stage ends the chain; Stop also sets the state to End.
                Stop();
            }
        }

        /// <summary>
        /// 再生する
        /// </summary>
        public void Play(string _in_motion, MaterialAnime _in_material, string _loop_motion, MaterialAnime _loop_material, string _end_motion, MaterialAnime _end_material)
        {
            if (!IsEnable)
            {
                return;
            }

            //モーションが無いなら、処理中断
            if (string.IsNullOrEmpty(_in_motion))
            {
                return;
            }

            // Replaying while a chain is running stops the current clip first, so the new in clip
            // starts cleanly.
            if (m_is_playing)
            {
                //再生中の動作を停止させる
                m_animation.Stop();
            }
            
            //モーション情報確定
            m_ma_chain_info = new MaterialAnimeChainInfo();

            //アニメーションプレイヤーの生成
            if (_in_material != null)
            {
                // A material player is created only for stages that have material data; the others
                // stay null.
                m_ma_chain_info.m_in_player = new MaterialAnimeController(m_chara, _in_material);
            }
            if (_loop_material != null)
            {
                m_ma_chain_info.m_loop_player = new MaterialAnimeController(m_chara, _loop_material);
            }
            if (_end_material != null)
            {
                m_ma_chain_info.m_end_player = new MaterialAnimeController(m_chara, _end_material);
            }

            //マテリアルの切り替えが一回のみかどうか
            m_ma_chain_info.m_is_material_once = false;
            // Single-material mode needs in and loop to be the same MaterialAnime instance, and
            // end to be absent or that same instance. For example, in and loop listed in one
            // entry's MotionList with no end material qualifies.
            if (_in_material != null && _loop_material != null && _in_material == _loop_material)
            {
                if (_end_material == null || _loop_material == _end_material)
                {
                    m_ma_chain_info.m_is_material_once = true;
                }
            }
            
            m_in_motion_name = _in_motion;
            m_loop_motion_name = _loop_motion;
            m_end_motion_name = _end_motion;
            
            // Loop flags return to their defaults here, so any earlier SetRepeat has to be applied
            // again after Play.
            m_is_in_loop = false;
            m_is_loop_loop = true;
            m_is_end_loop = false;

            if (m_ma_chain_info.m_is_material_once)
            {
                //引数バージョン用
                float time = CalcMotionTime();

                //loopのタイミングを調べるので踏み台として使う
                if (m_ma_chain_info.m_loop_player != null)
                {
                    // With a loop player, the in stage's material end time becomes the loop's
                    // start frame in seconds. For example, frame 30 gives 1.0 s, so the in
                    // material stops where the loop part begins.
                    time = m_ma_chain_info.m_loop_player.MaterialAnime.GetStartFrame(m_loop_motion_name) / FPS;
                }

                m_animation.Setup(m_chara, m_ma_chain_info.m_in_player, m_in_motion_name, time, MotionSpeed);
            }
            else
            {
                m_animation.Setup(m_chara, m_ma_chain_info.m_in_player, m_in_motion_name, MotionSpeed);
            }

            // The in clip plays once by default, so it can end and hand over to the loop stage.
            m_animation.Play(m_is_in_loop);
            
            m_state = State.In;
            m_is_playing = true; //インモーションククロックイン
            // Any LoopEnd request from before this Play is dropped.
            m_is_loop_end = false;
        }

        /// <summary>
        /// 停止させる
        /// </summary>
        public void Stop()
        {
            if (!IsEnable)
            {
                return;
            }

            //再生していなければ、停止処理はしない
            if (!m_is_playing)
            {
                // A chain that is not running keeps its state as it is.
                return;
            }

            m_animation.Stop();
            // Setting End makes EffectAnimation.IsChainEnd true after any stop, whether it came
            // from finishing the chain or from Stop.
            m_state = State.End;
            m_is_playing = false;
            m_is_loop_end = false;
        }

        /// <summary>
        /// ループ終了
        /// </summary>
        public void LoopEnd(State _next_state_force)
        {
            if (!IsEnable)
            {
                return;
            }

            // Only flags are set here. The next Update applies them, whichever stage is current.
            m_is_loop_end = true;
            m_next_state_force = _next_state_force;
        }

        /// <summary>
        /// 再生ループさせる設定を変更する
        /// 引数が１個バージョン
        /// </summary>
        public void SetRepeat(bool _is_repeat)
        {
            // The in stage takes the given value, while loop and end are set to play once.
            SetRepeat(_is_repeat, false, false);
        }

        /// <summary>
        /// 再生ループさせる設定を変更する
        /// 引数が3個バージョン
        /// </summary>
        public void SetRepeat(bool _is_loop_in, bool _is_loop_loop, bool _is_loop_end)
        {
            if (!IsEnable)
            {
                return;
            }

            // The stored flags are read later by __ChainNextMotion when it enters the loop or end
            // stage.
            m_is_in_loop = _is_loop_in;
            m_is_loop_loop = _is_loop_loop;
            m_is_end_loop = _is_loop_end;

            // Only the current stage's clip gets the new repeat mode right away. In state None
            // nothing is applied.
            if (m_state == State.In)
            {
                m_animation.IsRepeat = _is_loop_in;
            }
            else if (m_state == State.Loop)
            {
                m_animation.IsRepeat = _is_loop_loop;
            }
            else if (m_state == State.End)
            {
                m_animation.IsRepeat = _is_loop_end;
            }
        }
    }

    /// <summary>
    ///モーションの名称管理クラス
    /// </summary>
    [System.Serializable]
    class MotionName
    {   //インとスタンド両採用のキャラを使うので、stand初期化
        /// <summary>
        /// The in name defaults to "stand", so an effect with untouched names tries to play a clip
        /// of that name.
        /// </summary>
        public string m_InOrStand = "stand";
        public string m_Loop = string.Empty;
        public string m_End = string.Empty;

        public bool IsEnable
        {
            get
            {
                return !string.IsNullOrEmpty(m_InOrStand);
            }
        }

        /// <summary>
        ///  チェイン再生かどうか
        /// </summary>
        public bool IsChain
        {
            get
            {
                if (!IsEnable)
                {
                    return false;
                }

                // Only a loop name makes this a chain. An end name alone still counts as a single
                // clip for SetRepeat().
                return !string.IsNullOrEmpty(m_InOrStand) && !string.IsNullOrEmpty(m_Loop);
            }
        }
    }
}
