/*
 * Drives a battle projectile: after Play, each Update moves it toward the hit point computed for
 * its target, or along its own facing when it has no target. On arrival it stops itself and calls
 * the hit. For ENEMY_ALL and ENEMY_RANGE commands, PlayRangeHit then hits nearby characters 0.3
 * seconds later from a coroutine. OnDestroy also calls PlayRangeHit, and m_bSecondHit keeps that
 * range pass to one run per object.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Projectile effect that flies toward the target's hit point each frame, calls the hit when it
/// arrives, and for ENEMY_ALL or ENEMY_RANGE target commands then hits every other character
/// within hitRange.
/// </summary>
public class EffectBullet : BattleEffect
{
	[SerializeField]
	float m_moveSpeed = 10.0f;
	GameObject m_objEffectMove;
	/// <summary>
	/// -1 means idle: Play sets 0, Update adds elapsed time, and the hit sets it back to -1, so the
	/// hit branch runs once per Play.
	/// </summary>
	float m_playTime = -1;
	private bool m_bSecondHit = false;

	public bool IsPlaying {
		get{
			return this.m_playTime >= 0;
		}
	}

	// 破棄された際に画面全体に当たっていた場合はそちらのヒットコールバックを呼ぶ
	void OnDestroy()
	{
		// Destroying the object stops the 0.3 second coroutine, so this call still applies the
		// range hits when the object goes away early.
		PlayRangeHit();
	}

	public void PlayRangeHit()
	{
		if (m_bHit && null != m_btlCmdData && !m_bSecondHit)
		{
			m_bSecondHit = true;
			GDSBtlCmd.TARGET target = BattleManager.GetBtlCmd().GetMainTarget(m_btlCmdData);
			if (target == GDSBtlCmd.TARGET.ENEMY_ALL ||
			    target == GDSBtlCmd.TARGET.ENEMY_RANGE)
			{
				BattleChara[] charas = BattleManager.GetActiveBattleCharaAll(m_targetChara ? BattleManager.IsEnemy(m_targetChara.charaId) : true);
				float range_hit_distance = m_btlCmdData.hitRange;
				Vector3 hit_target_pos = this.transform.position;
				if(m_targetChara != null){
					hit_target_pos = m_targetChara.transform.position;
					range_hit_distance += m_targetChara.charaWidth;
				}

				//対象キャラ以外で一定距離内にいるキャラに判定をとる
				foreach (BattleChara chara in charas)
				{
					//以下の条件の時はコールバック返さない.
					if (chara == this.m_targetChara) {
						continue;
					}
					Vector3 dist = chara.transform.position - hit_target_pos;
					// Reach is hitRange plus both characters' widths, measured on the ground plane
					// once y is zeroed. Example: hitRange 2, target width 0.5 and other width 0.5
					// give 3, so a character 2.9 units away horizontally is hit.
					float range = range_hit_distance + chara.charaWidth;
					dist[1] = 0.0f;
					if (dist.sqrMagnitude <= range * range) {
						CallHit (chara);
					}
				}
			}
		}
	}

	public override void Play()
	{
		base.Play();

		GameObject obj;

		m_bHit = false;

		// 開始エフェクト再生
		if(m_resEffectStart != null) {
			obj = Instantiate(m_resEffectStart, this.transform.position, this.transform.rotation) as GameObject;
			if (obj) {
				obj.transform.parent = this.transform.root;
				obj.SendMessage("AutoDelete");
			}
		}

		m_playTime = 0;
	}

	protected override void Update()
	{
		if (m_playTime < 0) {
			return;
		}

		base.Update();

		m_playTime += Time.deltaTime;

		Vector3 moveDelta = new Vector3(0.0f, 0.0f, -1.0f);
		float moveSpeed = m_moveSpeed * Time.deltaTime;
		bool effectHit = false;

		if (m_targetChara != null) {
			Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
			Quaternion quat = new Quaternion();
			Vector3 targetPos = new Vector3();
			BattleEffect.GetEffectSQT(ref scale, ref quat, ref targetPos, true, m_btlCmdData.effectBtlCmd.hit, m_btlChara, new BattleChara[]{m_targetChara});

			Vector3 dist = targetPos - this.transform.position;
			moveDelta = Vector3.Normalize(dist);

			transform.LookAt(targetPos);

			// 移動量が距離を超えた場合はHit処理をする
			float dot = Vector3.Dot(dist, moveDelta);
			// The dot of dist with its own direction is the remaining distance, and the step is
			// clamped to it when it fits within this frame's step. Example: speed 10 at 0.02 s
			// gives a step of 0.2, so with 0.15 remaining the bullet moves 0.15 and hits.
			if (dot <= moveSpeed) {
				moveSpeed   = dot; // 移動量が距離を超えた場合は、近すぎず離れすぎないように調整する。
				effectHit = true;
			}
		}
		//キャラに向かわないときはそのままの方向に移動
		else{
			moveDelta = transform.rotation * moveDelta;
			// Without a target the bullet flies along its rotated local -Z and hits after three
			// seconds.
			if(m_playTime >= 3.0f){
				effectHit =true;
			}
		}
		this.transform.localPosition += moveDelta * moveSpeed;

		if (effectHit) {
			print("EffectBullet:PlayHitEffect!");
			SendMessage("LoopEndAndChainEnd", SendMessageOptions.DontRequireReceiver);
			SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
			m_playTime = -1;

			CallHit(null);

			//弾道が第2弾のヒットタイプであった場合はスキル画面全体にヒットエフェクトを再生する
			GDSBtlCmd.TARGET target = BattleManager.GetBtlCmd().GetMainTarget(m_btlCmdData);
			if (target == GDSBtlCmd.TARGET.ENEMY_ALL ||
			    target == GDSBtlCmd.TARGET.ENEMY_RANGE) {
				StartCoroutine (CoroutineWaitSecondHit ());
			}
		}
	}
	IEnumerator CoroutineWaitSecondHit()
	{
		yield return new WaitForSeconds (0.3f);
		PlayRangeHit ();
	}
}
