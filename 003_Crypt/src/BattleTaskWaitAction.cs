/*
 * Adds a wait for the character's action with handle m_hdlAct to stop on top of the base playTime
 * countdown; with no character set, only the countdown counts.
 */
using UnityEngine;

public class BattleTaskWaitAction : BattleTask
{
	public uint hdlAct { get{ return m_hdlAct; } }

	//----------------------------------------------------------------------
	// 内部処理
	//----------------------------------------------------------------------
	protected BattleTaskWaitAction( TYPE _type ) : base( _type )
	{
	}

	protected override bool Loop()
	{
		if( base.Loop() )
		{
			if( m_btlChara == null || !m_btlChara.IsPlaying(m_hdlAct) )
			{
				return true;
			}
		}
		return false;
	}

	protected uint m_hdlAct;
}
