/*
 * Stores each character's size, shake, animation-name, sound-set and look-at bone settings in
 * inspector-editable public fields. Copy pushes a subset of these values onto another character.
 * Awake makes sure the same GameObject also carries a GameCharaLogic component.
 */
using UnityEngine;
using System;

public class GameChara : MonoBehaviour
{
	/// <summary>
	/// Pairs a bone name with a rate. It is marked Serializable so that the m_lookAtInfo array can
	/// be serialized and edited in the inspector.
	/// </summary>
	[Serializable]
	public class LookAtInfo
	{
		public string m_bone;
		public float m_rate;

		public LookAtInfo() {}
		public LookAtInfo(string _bone, float _rate) { m_bone = _bone; m_rate = _rate; }
	}

	// ---- params ----
	[SerializeField] public float m_charaHeight = 1.50f;
	[SerializeField] public float m_charaWidth = 1.00f;
	[SerializeField] public float m_charaAttackRange = 0.50f;
	[SerializeField] public float m_shakeTime = 0.30f;
	[SerializeField] public float m_shakeHeight = 0.25f;
	[SerializeField] public float m_shakeAmpScale = 5.00f;
	[SerializeField] public float m_shakeNowTime;
	[SerializeField] public string m_extAnimeName;
	[SerializeField] public string m_baseAnimeName = "std100"; // デフォルトの待機モーション
	[SerializeField] public string m_soundSetName = null;

	// 大型用パラメータ
	[SerializeField] public float m_bigMonsterScale = 2.50f;
	[SerializeField] public float m_bigMonsterFrameRate = 0.7f;

	/// <summary>
	/// By default there are three bones, each with a rate of 0.33, so the rates sum to 0.99.
	/// </summary>
	[SerializeField] public LookAtInfo[] m_lookAtInfo = new LookAtInfo[]
	{
		new LookAtInfo("c_c2", 0.33f),
		new LookAtInfo("c_c3", 0.33f),
		new LookAtInfo("c_head", 0.33f),
	};

	/// <summary>
	/// Writes from this instance into the argument, not the other way round. It leaves
	/// m_charaAttackRange, m_shakeNowTime and m_lookAtInfo unchanged on the target.
	/// </summary>
	public void Copy(GameChara _chara)
	{
		_chara.m_charaHeight = this.m_charaHeight;
		_chara.m_charaWidth = this.m_charaWidth;
		_chara.m_shakeTime = this.m_shakeTime;
		_chara.m_shakeHeight = this.m_shakeHeight;
		_chara.m_shakeAmpScale = this.m_shakeAmpScale;
		_chara.m_extAnimeName = this.m_extAnimeName;
		_chara.m_baseAnimeName = this.m_baseAnimeName;
		_chara.m_bigMonsterScale = this.m_bigMonsterScale;
		_chara.m_bigMonsterFrameRate = this.m_bigMonsterFrameRate;
		_chara.m_soundSetName = this.m_soundSetName;
	}

	/// <summary>
	/// Reuses an existing GameCharaLogic on the GameObject, or adds one if there is none. This
	/// means the object ends up with exactly one GameCharaLogic added from this method.
	/// </summary>
	void Awake()
	{
		// ---- GameCharaLogicがついてなかったらここで追加しとく ----
		GameCharaLogic gcAdd = this.gameObject.GetComponent<GameCharaLogic>();
		if(gcAdd == null)
		{
			gcAdd = this.gameObject.AddComponent<GameCharaLogic>();
		}
	}
}
