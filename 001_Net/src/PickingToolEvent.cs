/*
 * Holds flags set by animation events. OnBegin clears both, OnAttackEvent sets the attack flag,
 * and OnFinish sets the finish flag and clears the attack flag. Callers poll AttackFlg and
 * FinishFlg.
 */
using UnityEngine;

public class PickingToolEvent : MonoBehaviour {

	#region 変数
	private bool m_bAttack;
	private bool m_bFinish;
	#endregion
	#region プロパティ
	public bool AttackFlg
	{
		get{ return m_bAttack;}
	}
	public bool FinishFlg
	{
		get{ return m_bFinish; }
	}
	#endregion

	/// <summary>
	/// モデルアニメの開始.
	/// </summary>
	void OnBegin()
	{
		m_bAttack = false;
		m_bFinish = false;
	}

	/// <summary>
	/// 攻撃を受けたかどうか.
	/// </summary>
	void OnAttackEvent()
	{
		m_bAttack = true;
	}

	/// <summary>
	/// モデルアニメの終了.
	/// </summary>
	void OnFinish()
	{
		m_bFinish = true;
		m_bAttack = false;
	}
}
