/*
 * Drives a crafting station's animation through a current state and one reserved state.
 * Reserve_Action keeps the highest reservation by enum order. Update applies it only while the
 * current state is IDLE. Update_State runs the matching Action_* override and clears the
 * reservation. Derived classes override Action_* to play animations, call the base method to
 * record the state, and return to idle themselves. The class also spawns the shared arrival and
 * success effects at m_obj_beam_dst.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzleMakingBase : MonoBehaviour {
    // 錬成の挙動の状態
    public enum MAKING_STATE {
        IDLE,
        NORMAL,
        COMBO,
        MATERIAL,
        END
    };

    [SerializeField]    // 素材的な
    protected UIAtlas m_atlas;

    // 制御変数
    public GameObject m_obj_beam_dst;
    protected MAKING_STATE m_cur_state = MAKING_STATE.IDLE;
    protected MAKING_STATE m_rsv_state = MAKING_STATE.IDLE;            // リザーブされた挙動

    protected PuzzleManager m_puzzle_manager;
    /// <summary>
    /// This flag is static, so beams arriving in the same frame on any station play the arrival
    /// sound once.
    /// </summary>
    private static bool s_is_arrive_se_played = false; // 演出パーティクル再生重複防止

    /*************************************
     * Event Function
     *************************************/
	// Use this for initialization
	public void Start () {
        // Without a PuzzleManager object, m_puzzle_manager stays null, and derived SwapIcon code
        // that uses it would fail.
        GameObject mngr_obj = GameObject.Find("PuzzleManager");
        if (mngr_obj != null) {
            m_puzzle_manager = mngr_obj.GetComponent<PuzzleManager>();
        }

        Action_Idle();
	}

    public void SetAtlas(UIAtlas _atlas) {
        m_atlas.replacement = _atlas;
    }
	
	// Update is called once per frame
	public void Update () {
        // 挙動が変われば更新
        if( m_cur_state == MAKING_STATE.IDLE && m_rsv_state != MAKING_STATE.IDLE ) {
            Update_State();
        }
	}

    protected void Update_State() {
        switch( m_rsv_state ) {
        case MAKING_STATE.IDLE:
            Action_Idle();
            break;
        case MAKING_STATE.NORMAL:
            Action_Normal();
            break;
        case MAKING_STATE.COMBO:
            Action_Combo();
            break;
        case MAKING_STATE.MATERIAL:
            Action_Material();
            break;
        case MAKING_STATE.END:
            Action_End();
            break;
        }

        m_rsv_state = MAKING_STATE.IDLE;
    }
	
    public void Reserve_Action(MAKING_STATE _state) {
        // Reserving NORMAL and then COMBO keeps COMBO; a later NORMAL still leaves COMBO.
        if( m_rsv_state < _state ) {
            m_rsv_state = _state;
        }
    }

    #region ☆派生先挙動関数☆
    protected virtual void Action_Idle() {
        m_cur_state = MAKING_STATE.IDLE;
    }
    protected virtual void Action_Normal() {
        m_cur_state = MAKING_STATE.NORMAL;
    }
    protected virtual void Action_Combo() {
        m_cur_state = MAKING_STATE.COMBO;
    }
    protected virtual void Action_Material() {
        m_cur_state = MAKING_STATE.MATERIAL;
    }
    protected virtual void Action_End() {
        m_cur_state = MAKING_STATE.END;
    }

    #region ☆パズル用意関数☆
    /// <summary>
    /// 素材到着時
    /// </summary>
    public IEnumerator OnBeamArrived() {
        // see 075_魔女の湧水_素材到着
        if (s_is_arrive_se_played == false) {
            SoundManager.Play(SND_TYP.SE, 30230, 1.0f, 0.0f, 0.0f);
            s_is_arrive_se_played = true;
        }
        GameObject effect = EffectManager.CreateGameObject(PuzzleManager.EFF_NAME_MATERIAL_ARRIVE, new Vector3(0.0f, 0.0f, 0.0f), new Quaternion(), Vector3.zero);
        effect.transform.parent = m_obj_beam_dst.transform;
        effect.transform.localPosition = new Vector3(0, 0, -30.0f);
        effect.transform.localScale = new Vector3(200, 200, 1);
        effect.transform.localEulerAngles = new Vector3(0, 180, 0);
        EffectAnimation anime = effect.GetComponent<EffectAnimation>();

        anime.AutoDelete(delegate {
        });

        // The flag is cleared one frame later, so only arrivals within that frame are merged into
        // one sound.
        yield return null;
        s_is_arrive_se_played = false;
    }

    /// <summary>
    /// 制作成功時
    /// </summary>
    public IEnumerator OnSuccess() {
        // END is reserved first, so it applies as soon as the current action returns to idle. The
        // success effect plays for 0.5 s before the icon swap starts, and the swap is not awaited.
        Reserve_Action(MAKING_STATE.END);

        GameObject effect = EffectManager.CreateGameObject(PuzzleManager.EFF_NAME_SUCCESS, new Vector3(0.0f, 0.0f, 0.0f), new Quaternion(), Vector3.zero);
        effect.transform.parent = m_obj_beam_dst.transform;
        effect.transform.localPosition = new Vector3(0, 0, -30.0f);
        effect.transform.localScale = new Vector3(200, 200, 1);
        effect.transform.localEulerAngles = new Vector3(0, 180, 0);
        EffectAnimation anime = effect.GetComponent<EffectAnimation>();

        anime.AutoDelete(delegate {
        });
        yield return new WaitForSeconds(0.5f);

        StartCoroutine( SwapIcon() );
    }

    public virtual IEnumerator SwapIcon() {
        yield return null;
    }

    public void OnFail() {
        Reserve_Action(MAKING_STATE.END);
    }

    public void OnReset() {
        // The reservation is overwritten rather than reserved, since IDLE can never win the
        // priority comparison. Update_State then forces the idle action even from END.
        m_rsv_state = MAKING_STATE.IDLE;
        Update_State();
    }
    #endregion

    #endregion

    protected void CreateEffect( string _name, GameObject _parent, float _pos_z, float _scl ) {
        GameObject effect = EffectManager.CreateGameObject(_name, new Vector3(0.0f, 0.0f, 0.0f), new Quaternion(), Vector3.zero);
        // When the effect cannot be created, nothing is parented and no error is raised. Otherwise
        // it sits under _parent at depth _pos_z, is scaled _scl on x and y, is turned 180° around
        // y, and deletes itself when done.
        if( effect != null ) {
            effect.transform.parent = _parent.transform;
            effect.transform.localPosition = new Vector3(0, 0, _pos_z);
            effect.transform.localScale = new Vector3(_scl,_scl,1);
            effect.transform.localEulerAngles = new Vector3(0, 180, 0);
            EffectAnimation anime = effect.GetComponent<EffectAnimation>();

            anime.AutoDelete(delegate {
            });
        }
    }

    /// <summary>
    /// 素材が落ちたときの演出作動
    /// </summary>
    public virtual void FallMaterial( PuzzleEffectMaterial _eff_mtr, int _x ) {}
}
