/*
 * Marks the GameObject that CaptureMain captures, carrying the monster config whose id selects the
 * camera data file, with empty motion-event receivers.
 */
using UnityEngine;

using MonsterBase = GDSCharaConfig.MonsterBase;

public class CaptureObject : MonoBehaviour
{
	MonsterBase			m_mons_base = null;

	public MonsterBase monsterBase
	{
		get { return m_mons_base; }
		set { m_mons_base = value; }
	}

	/// モーションのヒット通知イベント
	public void OnMotEventHit()
	{
	}

	/// モーションのSE通知イベント
	public void OnMotEventSE( int _seId )
	{
	}

	/// モーションの接地通知イベント
	public void OnMotEventFootSE( CharaMotEvent.FOOT_TYPE _type )
	{
	}
}
