/*
 * Alchemy station animation built on PuzzleMakingBase's reserved-state machine. Awake speeds up
 * the bar clips and preloads the blend effect, which OnDestroy releases. Normal and Combo play the
 * bar clip for 1 s, and Material plays its clip for 4/3 s; each then drops back to idle through
 * the base state logic. FallMaterial animates the flask for the tile's column and, after 0.3 s,
 * calls the tile's RunAction with a -70 effect offset, which starts its beam.
 */
using UnityEngine;
using System.Collections;

public class PuzzleMakingAlchemy : PuzzleMakingBase {
    private string EFF_NAME_BLEND = "eo010300";

    [SerializeField]
    private GameObject OBJ_BAR;
    [SerializeField]
    private Animation ANIMATION;
    [SerializeField]
    private TweenRotation[] TWEEN_FLASK;

    public void Awake() {
        // アニメーション速度調整
        ANIMATION["Anm_Alchemy_BarNormal"].speed = 2.0f;
        ANIMATION["Anm_Alchemy_BarMaterial"].speed = 1.5f;
        EffectManager.LoadResourceRequest( EFF_NAME_BLEND, EffectManager.GROUP_ID.NONE, null );
    }
    
    public void OnDestroy() {
        EffectManager.RemoveResource( EFF_NAME_BLEND, -1 );
    }	

	protected override void Action_Idle() {
		base.Action_Idle();
        ANIMATION.CrossFade( "Anm_Alchemy_BarIdle", 0.2f );
	}
	
	protected override void Action_Normal() {
		base.Action_Normal();
        StartCoroutine( PlayNormal() );
	}

    IEnumerator PlayNormal() {

        ANIMATION["Anm_Alchemy_BarNormal"].time = 0.0f;
        ANIMATION.CrossFade( "Anm_Alchemy_BarNormal", 0.1f );
        yield return new WaitForSeconds( 1.0f );

        // IDLE is the lowest state, so this reservation never overrides a pending one.
        // Update_State then plays whatever action was reserved meanwhile, or idle if none was, and
        // clears the reservation.
        Reserve_Action( MAKING_STATE.IDLE );
        Update_State();
    }

    // コンボエフェクトをアクションとして設定するようお願いされた暫定対応。
	protected override void Action_Combo() {
        // Combo plays the same clip and timing as Normal.
        Action_Normal();
	}
		
	protected override void Action_Material() {
		base.Action_Material();
        StartCoroutine( PlayMaterial() );
	}

    IEnumerator PlayMaterial() {
        
        ANIMATION["Anm_Alchemy_BarMaterial"].time = 0.0f;
        ANIMATION.CrossFade( "Anm_Alchemy_BarMaterial", 0.1f );
        // 4/3 s is about 1.33 s, the length used for the material clip at speed 1.5.
        yield return new WaitForSeconds( 4.0f / 3.0f );

        Reserve_Action( MAKING_STATE.IDLE );
        Update_State();
    }
	
	protected override void Action_End() {
		base.Action_End();
        ANIMATION.CrossFade( "Anm_Alchemy_BarNormal", 0.2f );
	}

    /// <summary>
    /// 錬金おなべが光る演出。
    /// </summary>
    private void CreateEffect_Blend() {

        // 光る演出
        // see 078_魔女の湧水_錬成光
        SoundManager.Play( SND_TYP.SE, 36016, 1.0f, 0.0f, 0.0f );
        CreateEffect( EFF_NAME_BLEND, m_obj_beam_dst, -30.0f, 300.0f);
    }

    #region オーバーライド関数
    public override IEnumerator SwapIcon() {
        Vector3 icon_pos = m_obj_beam_dst.transform.localPosition;
        // Finishes only when the manager's product icon has appeared at the beam destination.
        yield return StartCoroutine( m_puzzle_manager.AppearProductIcon( icon_pos ) );
    }

    public override void FallMaterial( PuzzleEffectMaterial _eff_mtr, int _x ) {
        StartCoroutine( OnFallAction( _eff_mtr, _x ) );
    }
    #endregion

    IEnumerator OnFallAction( PuzzleEffectMaterial _eff_mtr, int _x ) {
        // Indexed by board column, so the array needs one flask per column. Reset before Play
        // replays the tween from its start each time.
        TWEEN_FLASK[_x].Reset();
        TWEEN_FLASK[_x].Play( true );
        yield return new WaitForSeconds( 0.3f );
        _eff_mtr.RunAction( -70.0f );
    }
}
