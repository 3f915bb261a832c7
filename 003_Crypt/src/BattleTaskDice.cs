/*
 * Plays the drop dice after a battle and then shows the items won. Begin starts the dice, Loop
 * waits for it and for the item list, and End closes the battle through BattleManager.End.
 */
using UnityEngine;
using System.Collections.Generic;

//  ドロップダイス再生用のタスク
public class BattleTaskDice : BattleTask
{
	public BattleTaskDice(DropDiceManager _dice, MenuBattleMain _menu, DropDiceManager.PlayType _play_dice, bool _skip) : base(TYPE.DICE)
	{
		m_diceMngr = _dice;
		m_menu = _menu;
		m_play_dice = _play_dice;
		m_isSkipResult = _skip;
	}

	protected override bool Begin()
	{
		// バトル終了したのでカメラ解放
		BattleManager.SetLockCamera(true);
		BattleManager.SetCharaActiveAll(false, false);

		uint[] dice_spots = null;

		// On resume, the stored play type replaces the constructor's value. If no spots are
		// stored, a plain Play runs with that type.
		if (m_isSkipResult)
		{
			dice_spots = BattleManager.GetResumeData().DiceSpots;
			m_play_dice = (DropDiceManager.PlayType)BattleManager.GetResumeData().DicePlayType;
		}


		m_diceMngr.SetPlayType(m_play_dice);

		// ダイスパーティクル表示のために有効化しておく
		m_diceMngr.gameObject.SetActive(true);

		if (dice_spots != null)
		{
			m_diceMngr.PlaySkipDiceResult(dice_spots, m_play_dice);
		}
		else
		{
			m_diceMngr.Play();
		}

		return true;
	}

	protected override bool Loop()
	{
		if (m_diceMngr.IsFinished == true)
		{
			// The list is built on the first finished frame, which still returns false; timing
			// starts on later frames.
			if (m_isBuiltObtainItemList == false)
			{
				if (m_menu != null)
				{
					//幸運値バー出しっ放しなので消す
					if (m_diceMngr.IsShowLuckyPowerBar())
					{
						m_diceMngr.HideLuckyPowerBar(0.1f);
					}

					m_menu.ReSetOtainItemNum();
					List<BattleManager.ItemInfo> item_list = BattleManager.GetBtlResultItemList();
					foreach (var item in item_list)
					{
						m_menu.SetOtainItem(item.item_id, item.item_num);
					}
					m_menu.BuildResultItemList();
					m_menu.ShowResultItemList(0.0f);
				}

				m_isBuiltObtainItemList = true;
			}
			else
			{
				// m_menu is checked for null here, as in the branch above.
				if (m_menu != null && m_menu.IsBuiltResultItemListObject())
				{
					m_secShowResultItem += Time.deltaTime;
					// A tap counts only after 0.75 s, and 1.5 s ends the task anyway. At 0.8 s a
					// tap ends it.
					if (m_secShowResultItem > 0.75f)
					{
						if (InputTouch.GetTapCount(0) > 0)
						{
							return true;
						}
					}

					return m_secShowResultItem >= 1.5f;
				}
				else
				{
					// With no menu or no built list there is nothing to wait for.
					return true;
				}
			}
		}

		return false;
	}

	protected override bool End()
	{
		BattleManager.End();
		return true;
	}

	private DropDiceManager m_diceMngr;
	private MenuBattleMain m_menu;
	private DropDiceManager.PlayType m_play_dice;
	private bool m_isSkipResult;
	private bool m_isBuiltObtainItemList;

	private float m_secShowResultItem;
}
