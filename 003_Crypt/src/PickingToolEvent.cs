/*
 * Receives animation events by name and turns them into two flags for polling. OnBegin clears both
 * flags, OnAttackEvent sets the attack flag, and OnFinish sets the finish flag and clears the
 * attack flag.
 */
using UnityEngine;

/// <summary>
/// アニメーションツールに向けてのイベントのリスナーです
/// </summary>
public class PickingToolEvent : MonoBehaviour {

	//=========================================================
	// イベント集
	//=========================================================
	//アニメーション開始
	void OnBegin()
	{
		// Reading the flags does not clear them, so polling code sees each one until the next
		// OnBegin.
		m_bAttack = false;
		m_bFinish = false;
	}

	//攻撃を受けた描画タイミングに来ました
	void OnAttackEvent() { m_bAttack = true; }

	//途中でアニメーションが終了しました
	void OnFinish() { m_bFinish = true; m_bAttack=false;}


	//=========================================================
	// メンバ
	//=========================================================
	//圧縮された蓄積情報
	private bool m_bAttack;
	private bool m_bFinish;


	//=========================================================
	// プロパティ
	//=========================================================
	//攻撃される瞬間フラグ
	public bool AttackFlg{get{return m_bAttack;}}
	
	//終了フラグ
	public bool FinishFlg{get{return m_bFinish;}}
	//<=========================================================
}
