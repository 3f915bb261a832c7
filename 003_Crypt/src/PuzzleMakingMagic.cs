/*
 * Animates a hammer with iTween and chains its legs through completion messages. Each leg names
 * the next handler, iTween sends OnComplete with that name to OBJ_HAMMER, and a forwarder there
 * such as PuzzleMakingTool relays it back here with SendMessage. Normal and combo hits run two
 * legs with one spark and one Update_State. Material hits run four legs with two sparks and two
 * Update_State calls. Idle plays looping tweens that every strike and End disable first, and End
 * leaves the hammer bobbing in an endless ping-pong. A falling material shakes the flask of its
 * column before it is released.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleMakingMagic : PuzzleMakingBase
{
	//============================================================
	// インスペクタ.
	//============================================================
	[SerializeField] private GameObject OBJ_HAMMER = null;
	[SerializeField] private GameObject OBJ_INGOT = null;
	[SerializeField] private float TIME_NORMAL_1=0.1f;
	[SerializeField] private float TIME_NORMAL_2 = 0.1f;
	[SerializeField] private float TIME_END_IDLE = 1.0f;
	[SerializeField] private float ANGLE = 10f;
	[SerializeField] private Vector3[] PATHS_1;
	[SerializeField] private Vector3[] PATHS_2;
	[SerializeField] private Vector3[] PATHS_3;
	[SerializeField] private Vector3[] PATHS_4;
	[SerializeField] private TweenRotation TWEEN_ROT = null;
	[SerializeField] private TweenPosition TWEEN_POS = null;
	[SerializeField] private TweenRotation[] TWEEN_FLASK = null;

	//============================================================
	// ローカル.
	//============================================================
	private string EFF_NAME_SPARK = "eo010600";
	/// <summary>
	/// This is the hammer's local position at Awake, and every path point and the End bob are
	/// offsets from it. Moving the hammer in the scene before Awake therefore shifts all strokes
	/// with it.
	/// </summary>
	private Vector3 m_hammer_pos_base = Vector3.zero;

	//============================================================
	// 生成と破棄.
	//============================================================
	public void Awake()
	{
		m_hammer_pos_base = OBJ_HAMMER.transform.localPosition;
		EffectManager.LoadResourceRequest(EFF_NAME_SPARK, EffectManager.GROUP_ID.NONE);
	}

	//============================================================
	// OnDestroy.
	//============================================================
	public void OnDestroy()
	{
		EffectManager.RemoveResource(EFF_NAME_SPARK);
	}

	protected override void Action_Idle()
	{
		base.Action_Idle();
		TWEEN_ROT.enabled = true;
		TWEEN_ROT.Reset();
		TWEEN_ROT.Play(true);
		TWEEN_POS.enabled = true;
		TWEEN_POS.Reset();
		TWEEN_POS.Play(true);
	}

	protected override void Action_Normal()
	{
		// Stops the idle tweens that Action_Idle started, so they don't drive transforms while
		// iTween plays the strike.
		TWEEN_ROT.enabled = false;
		TWEEN_POS.enabled = false;
		base.Action_Normal();
		// Leg 1 follows PATHS_1 while z turns to ANGLE over TIME_NORMAL_1, and its completion
		// leads to OnComplete_Normal1.
		SetHannmerAction(PATHS_1, ANGLE, TIME_NORMAL_1, iTween.EaseType.linear, iTween.EaseType.easeInBack, "OnComplete_Normal1");
	}
	public void OnComplete_Normal1()
	{
		//スパーク生成
		CreateSpark();
		//次の行動
		SetHannmerAction(PATHS_2, 0, TIME_NORMAL_2, iTween.EaseType.linear, iTween.EaseType.easeInQuad, "OnComplete_Normal2");
	}
	/// <summary>
	/// Ends the normal chain; no further leg is started, so the hammer rests where PATHS_2 left it.
	/// </summary>
	public void OnComplete_Normal2()
	{
		//UserInput ハンマー叩く瞬間
		Update_State();
	}

	protected override void Action_Combo()
	{
		Action_Normal();
	}

	protected override void Action_Material()
	{
		TWEEN_ROT.enabled = false;
		TWEEN_POS.enabled = false;
		base.Action_Material();
		SetHannmerAction(PATHS_1, ANGLE, TIME_NORMAL_1, iTween.EaseType.linear, iTween.EaseType.easeInBack, "OnComplete_Material1");
	}
	/// <summary>
	/// This leg is shorter and turns the other way: with ANGLE 10 and TIME_NORMAL_2 0.1, z goes to
	/// -3 over 0.05 s.
	/// </summary>
	public void OnComplete_Material1()
	{
		//スパーク生成
		CreateSpark();
		//次の行動
		SetHannmerAction(PATHS_3, -ANGLE*0.3f, TIME_NORMAL_2 / 2f, iTween.EaseType.linear, iTween.EaseType.easeInQuad, "OnComplete_Material2");
	}
	/// <summary>
	/// Update_State runs before leg 3 starts, so the state change overlaps the remaining two legs;
	/// with ANGLE 10 and TIME_NORMAL_1 0.1, leg 3 turns z to 10 over 0.05 s.
	/// </summary>
	public void OnComplete_Material2()
	{
		//UserInput 材料降り始め
		Update_State();
		//次の行動
		SetHannmerAction(PATHS_4, ANGLE, TIME_NORMAL_1/2f, iTween.EaseType.linear, iTween.EaseType.easeOutQuad, "OnComplete_Material3");
	}
	public void OnComplete_Material3()
	{
		//スパーク生成
		CreateSpark();
		//次の行動
		SetHannmerAction(PATHS_2, 0, TIME_NORMAL_2, iTween.EaseType.linear, iTween.EaseType.easeInQuad, "OnComplete_Material4");
	}
	public void OnComplete_Material4()
	{
		Update_State();
	}

	protected override void Action_End()
	{
		TWEEN_ROT.enabled = false;
		TWEEN_POS.enabled = false;
		base.Action_End();
		// This two-point path loops between the base and 10 units below it, taking TIME_END_IDLE
		// each way. It has no oncomplete, so no handler follows, while z eases back to 0 over 0.3
		// s.
		Vector3[] _paths = new Vector3[2];
		_paths[0] = m_hammer_pos_base;
		_paths[1] = m_hammer_pos_base + Vector3.down * 10;
		iTween.MoveTo(OBJ_HAMMER, iTween.Hash("path", _paths, "islocal", true, "movetopath", false, "time", TIME_END_IDLE, "looptype", iTween.LoopType.pingPong, "easeType", iTween.EaseType.easeInOutQuad));
		iTween.RotateTo(OBJ_HAMMER, iTween.Hash("z", 0f, "islocal", true, "time", 0.3f, "easeType", iTween.EaseType.easeInOutQuad));
	}
	
	/// <summary>
	/// Turns offset paths into local positions by adding m_hammer_pos_base; for example, base
	/// (0,100,0) and point (20,-30,0) give (20,70,0). Move and rotate share _time, so they end
	/// together, and only the move carries _on_comp. That name must match a handler of this class
	/// or the chain stops.
	/// </summary>
	private void SetHannmerAction(Vector3[] _paths, float _rot, float _time, iTween.EaseType _ease_pos, iTween.EaseType _ease_rot, string _on_comp)
	{
		Vector3[] _vec3_paths = new Vector3[_paths.Length];
		for(int i=0; i<_paths.Length; ++i)
		{
			_vec3_paths[i] = m_hammer_pos_base + _paths[i];
		}
		iTween.MoveTo(OBJ_HAMMER, iTween.Hash("path", _vec3_paths, "islocal", true, "movetopath", false, "time", _time, "easeType", _ease_pos, "oncomplete", "OnComplete", "oncompleteparams", _on_comp));
		iTween.RotateTo(OBJ_HAMMER, iTween.Hash("z", _rot, "islocal", true, "time", _time, "easeType", _ease_rot));
	}

	/// <summary>
	/// 火花の生成.
	/// </summary>
	private void CreateSpark()
	{
		// The sound plays even if the effect fails to spawn.
		SoundManager.Play(SND_TYP.SE, 36018, 1, 0, 0);
		GameObject _eff_spark = EffectManager.CreateGameObject(EFF_NAME_SPARK, new Vector3(), new Quaternion(), new Vector3());
		if (_eff_spark)
		{
			_eff_spark.transform.parent = m_obj_beam_dst.transform;
			// The spark sits 30 units in front on z, is scaled 200 by 200, and is turned 180
			// degrees about y. The first child particle system is then pushed to z -330.
			_eff_spark.transform.localPosition = new Vector3(0, 0, -30f);
			_eff_spark.transform.localScale = new Vector3(200, 200, 1);
			_eff_spark.transform.localEulerAngles = new Vector3(0, 180f, 0);
			ParticleSystem _particle_sys = _eff_spark.GetComponentInChildren<ParticleSystem>();
			if (_particle_sys)
			{
				_particle_sys.transform.localPosition = new Vector3(0, 0, -330f);
			}
			EffectAnimation _eff_ani = _eff_spark.GetComponent<EffectAnimation>();
			// The callback given to AutoDelete does nothing.
			_eff_ani.AutoDelete(() => { });
		}
	}

	//============================================================
	// ソケットから物が出てくる演出.
	//============================================================
	public override IEnumerator SwapIcon()
	{
		//ソケットにあるアイコンの演出.
		OBJ_INGOT.SetActive(false);

		//出す先に移動
		Vector3 icon_pos = OBJ_INGOT.transform.localPosition;
		// Shifts the position by half the ingot's scale on x and y; for example, position (100,40)
		// with scale (64,32) gives (132,56).
		icon_pos.x += OBJ_INGOT.transform.localScale.x / 2f;
		icon_pos.y += OBJ_INGOT.transform.localScale.y / 2f;
		yield return StartCoroutine(m_puzzle_manager.AppearProductIcon(icon_pos));
	}

	//============================================================
	// 素材アイコンが落ちる時の処理.
	//============================================================
	public override void FallMaterial(PuzzleEffectMaterial _eff_mtr, int _x)
	{
		// Runs as a coroutine so the 0.3 s flask delay doesn't block the caller.
		StartCoroutine(OnFallAction(_eff_mtr, _x));
	}

	private IEnumerator OnFallAction(PuzzleEffectMaterial _eff_mtr, int _x)
	{
		//フラスコ揺れる
		TWEEN_FLASK[_x].Reset();
		TWEEN_FLASK[_x].Play(true);
		//一定時間待ってから落下開始.
		yield return new WaitForSeconds(0.3f);
		//ソケットから出す
		_eff_mtr.RunAction(-70);
	}
}
