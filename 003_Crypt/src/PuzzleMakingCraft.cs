/*
 * Drives two tool animations, saw at index 0 and needle at index 1, through the puzzle making
 * states. Idle and end cross-fade both tools to their idle clips. Normal, combo and material hits
 * alternate the tools through the shared m_turn index, then reserve IDLE and call Update_State
 * after a fixed wait. Effect resources are requested in Awake and released in OnDestroy. A falling
 * material is released once the scissors animation sweeps past its x position, and a shared flag
 * lets overlapping falls reuse one scissors run until SissorsActionEnd clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleMakingCraft : PuzzleMakingBase
{
	//============================================================
	// インスペクタ.
	//============================================================
	[SerializeField] private Animation ANIM_SAW=null;
	[SerializeField] private Animation ANIM_NEEDLE = null;
	[SerializeField] private Animation ANIM_SISSORS = null;
	[SerializeField] private GameObject OBJ_PARENT_EFF_SAW = null;
	[SerializeField] private GameObject OBJ_PARENT_EFF_NEEDLE = null;

	//============================================================
	// ローカル.
	//============================================================
	private Animation[] ANIM_NORMAL;
	private string[] ANIM_NORMAL_NAME;
	private string[] ANIM_IDLE_NAME;
	private string EFF_NAME_SAW = "eo010500";
	private string EFF_NAME_NEEDLE = "eo010400";
	/// <summary>
	/// Index into ANIM_NORMAL of the tool that struck last, flipped with 1 - m_turn; starting from
	/// 0, the first strike uses index 1 (needle) and the next uses index 0 (saw).
	/// </summary>
	private int m_turn=0;
	/// <summary>
	/// True from queuing the scissors clip until SissorsActionEnd runs, so concurrent falls don't
	/// queue the clip again.
	/// </summary>
	private bool m_sissors_is_playing = false;

	//============================================================
	// 生成と破棄.
	//============================================================
	public void Awake()
	{
		// All three arrays use index 0 for the saw and 1 for the needle, and PlayNormal and
		// PlayMaterial rely on the indices matching.
		ANIM_NORMAL = new Animation[] { ANIM_SAW, ANIM_NEEDLE };
		ANIM_NORMAL_NAME = new string[] { "Anm_Craft_SawAction", "Anm_Craft_NeeldeAction" };
		ANIM_IDLE_NAME = new string[] { "Anm_Craft_SawIdle", "Anm_Craft_NeeldeIdle" };
		EffectManager.LoadResourceRequest(EFF_NAME_SAW, EffectManager.GROUP_ID.NONE);
		EffectManager.LoadResourceRequest(EFF_NAME_NEEDLE, EffectManager.GROUP_ID.NONE);
	}
	public void OnDestroy()
	{
		EffectManager.RemoveResource(EFF_NAME_NEEDLE, -1);
		EffectManager.RemoveResource(EFF_NAME_SAW, -1);
	}

	protected override void Action_Idle()
	{
		base.Action_Idle();
		ANIM_NORMAL[0].CrossFade(ANIM_IDLE_NAME[0], 0.2f);
		ANIM_NORMAL[1].CrossFade(ANIM_IDLE_NAME[1], 0.2f);
	}
	protected override void Action_Normal()
	{
		base.Action_Normal();
		StartCoroutine(PlayNormal());
	}
	private IEnumerator PlayNormal()
	{
		m_turn = 1 - m_turn;
		// Rewinding before CrossFade restarts the strike from frame zero even if the same clip is
		// still playing from an earlier turn.
		ANIM_NORMAL[m_turn][ANIM_NORMAL_NAME[m_turn]].time = 0f;
		ANIM_NORMAL[m_turn].CrossFade(ANIM_NORMAL_NAME[m_turn], 0.1f);
		// The state moves on after this fixed 1 s, whatever the clip length.
		yield return new WaitForSeconds(1.0f);
		//UserInput 集中力ゲージ終わった
		Reserve_Action(MAKING_STATE.IDLE);
		Update_State();
	}
	protected override void Action_Combo()
	{
		// A combo plays the same alternating single strike as a normal hit.
		Action_Normal();
	}

	protected override void Action_Material()
	{
		base.Action_Material();
		StartCoroutine(PlayMaterial());
	}

	/// <summary>
	/// Plays both tools at double speed, 0.3 s apart; the total wait is 0.3 + 0.2 + 0.5 = 1.0 s
	/// before IDLE. With m_turn 0 on entry, the needle (1) leads and the saw (0) follows, so m_turn
	/// ends back at 0.
	/// </summary>
	private IEnumerator PlayMaterial()
	{
		m_turn = 1 - m_turn;
		ANIM_NORMAL[m_turn][ANIM_NORMAL_NAME[m_turn]].speed = 2f;
		ANIM_NORMAL[m_turn][ANIM_NORMAL_NAME[m_turn]].time = 0f;
		ANIM_NORMAL[m_turn].CrossFade(ANIM_NORMAL_NAME[m_turn], 0.1f);
		yield return new WaitForSeconds(0.3f);
		//UserInput 材料落下許可位置

		m_turn = 1 - m_turn;
		ANIM_NORMAL[m_turn][ANIM_NORMAL_NAME[m_turn]].speed = 2f;
		ANIM_NORMAL[m_turn][ANIM_NORMAL_NAME[m_turn]].time = 0f;
		ANIM_NORMAL[m_turn].CrossFade(ANIM_NORMAL_NAME[m_turn], 0.1f);
		yield return new WaitForSeconds(0.2f);
		// Only the second tool's clip returns to speed 1 here; the first tool's clip keeps the
		// speed 2 set above.
		ANIM_NORMAL[m_turn][ANIM_NORMAL_NAME[m_turn]].speed = 1f;

		yield return new WaitForSeconds(0.5f);
		ANIM_NORMAL[m_turn][ANIM_NORMAL_NAME[m_turn]].speed = 1f;
		Reserve_Action(MAKING_STATE.IDLE);
		Update_State();
	}

	protected override void Action_End()
	{
		base.Action_End();
		ANIM_NORMAL[0].CrossFade(ANIM_IDLE_NAME[0], 0.2f);
		ANIM_NORMAL[1].CrossFade(ANIM_IDLE_NAME[1], 0.2f);
	}

	/// <summary>
	/// There is no direct caller here, but SendMessage can reach this private method by name, and
	/// PuzzleMakingTool.AnimEvent forwards names that way.
	/// </summary>
	private void CreateEffect_Saw()
	{
		SoundManager.Play(SND_TYP.SE, 36014, 1, 0, 0);
		CreateEffect(EFF_NAME_SAW, OBJ_PARENT_EFF_SAW, -30, 500);
	}
	private void CreateEffect_Needle()
	{
		SoundManager.Play(SND_TYP.SE, 36012, 1, 0, 0);
		CreateEffect(EFF_NAME_NEEDLE, OBJ_PARENT_EFF_NEEDLE, -30, 200);
	}

	
	//============================================================
	// ソケットから物が出てくる演出.
	//============================================================
	public override IEnumerator SwapIcon()
	{
		//出す先に移動
		Vector3 icon_pos = m_obj_beam_dst.transform.localPosition;
		// Waits until AppearProductIcon finishes, with the icon placed at the beam destination's
		// local position.
		yield return StartCoroutine(m_puzzle_manager.AppearProductIcon(icon_pos));
	}

	//============================================================
	// 素材アイコンが落ちる時の処理.
	//============================================================
	public override void FallMaterial(PuzzleEffectMaterial _eff_mtr, int _x)
	{
		StartCoroutine(OnFallAction(_eff_mtr, _x));
	}

	/// <summary>
	/// The material's x is captured once at entry, so later movement of the material does not
	/// change the threshold. If the scissors are already running, the one-frame wait is skipped and
	/// polling starts at once. Polling runs every frame with no timeout.
	/// </summary>
	private IEnumerator OnFallAction(PuzzleEffectMaterial _eff_mtr, int _x)
	{
		if (!m_sissors_is_playing)
		{
			m_sissors_is_playing = true;
			ANIM_SISSORS.PlayQueued("Anm_Craft_Sissors");
			yield return null;//1フレーム待たないとAnimationでLocalPositionが作られず0判定になる
		}
		//材料の位置と同じになったら実行
		float mtr_x = _eff_mtr.gameObject.transform.localPosition.x;
		while (true)
		{
			if (ANIM_SISSORS.gameObject.transform.localPosition.x > mtr_x)
			{
				_eff_mtr.RunAction(0);
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Clears the flag so the next fall queues the scissors clip again. It can be invoked by name
	/// through SendMessage, as PuzzleMakingTool forwards.
	/// </summary>
	public void SissorsActionEnd()
	{
		m_sissors_is_playing = false;
	}
}
