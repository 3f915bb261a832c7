/*
 * Plays the escape by sending each active character running outward for half a second, then ends
 * the battle.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BattleTaskEscape : BattleTask
{
	public BattleTaskEscape() : base(TYPE.ESCAPE)
	{
	}

	//=============================================================================
	/**
	 * 開始.
	 */
	protected override bool Begin()
	{
		BattleChara[] _btlCharaArray = BattleManager.GetActiveBattleCharaAll(false);
		if(_btlCharaArray != null)
		{
			for(int i=0; i<_btlCharaArray.Length; i++)
			{
				BattleChara _btlChara = _btlCharaArray[i];
				Vector3 _pos = _btlChara.transform.position;
				// Pushes each character 50 units further along its direction from the origin; for
				// example, (3,0,4) becomes (33,0,44). A character at the origin has a zero
				// direction and stays put.
				_pos = _pos.normalized * 50f + _pos;
				_btlChara.PlayMoveAction(_pos,false,true);
			}
		}

		return true;
	}

	//=============================================================================
	/**
	 * 進行.
	 */
	protected override bool Loop()
	{
		// The escape lasts 0.5 seconds of accumulated frame time, and then End calls
		// BattleManager.End.
		m_playTime += Time.deltaTime;
		if(m_playTime >= 0.5f)
		{
			// 終了
			return true;
		}
		return false;
	}

	//=============================================================================
	/**
	 * 終了.
	 */
	protected override bool End()
	{
		BattleManager.End();
		return true;
	}
}
