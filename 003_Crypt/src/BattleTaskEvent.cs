/*
 * Plays a named event at battle end with the battle camera, the menu and the character components
 * switched off, then restores them. Loop waits until EventManager is no longer busy. End puts each
 * character back where Begin recorded it.
 */
using UnityEngine;

//  戦闘終了時のイベント再生タスク
public class BattleTaskEvent : BattleTask
{
	public BattleTaskEvent(BattleCamera _btlCamera, string _eventName) : base(TYPE.EVENT)
	{
		m_btlCamera = _btlCamera;
		m_eventName = _eventName;
	}

	/*! 一定タスク開始.*/
	protected override bool Begin()
	{
		// Begin can be called again on later frames, so the event is started only once.
		if (!m_playEvent)
		{
			EventManager.SetAttrBit(EventManager.Attribute.EnableSkip, true);
			EventManager.SetAttrBit(EventManager.Attribute.StartBGMFadeOut, false);
			EventManager.SetAttrBit(EventManager.Attribute.EndBGMFadeIn, false);
			EventManager.SetAttrBit(EventManager.Attribute.EndScreenFadeIn, false);
			EventManager.SetAttrBit(EventManager.Attribute.DisableSceneObj, false);
			EventManager.PlayEvent(m_eventName, false);
			m_playEvent = true;

			m_btlCamera.gameObject.SetActive(false);

			BattleManager.SetCharaActiveAll(false, true);
			BattleManager.SetEnableMenu(false);

			m_btlCharaAry = BattleManager.GetEnableBattleCharaAll(false, true);
			if (m_btlCharaAry != null && m_btlCharaAry.Length > 0)
			{
				m_pos = new Vector3[m_btlCharaAry.Length];
				for (int i = 0; i < m_btlCharaAry.Length; i++)
				{
					m_btlCharaAry[i].enabled = false;
					m_pos[i] = m_btlCharaAry[i].transform.position;
				}
			}
		}

		// Moves on once the event is playing or the manager is idle. While the manager is busy
		// loading, Begin is retried.
		if (EventManager.IsBusy == false ||
			EventManager.IsPlaying == true)
		{
			return true;
		}

		return false;
	}

	protected override bool Loop()
	{
		return !EventManager.IsBusy;
	}

	protected override bool End()
	{
		if (m_btlCharaAry != null && m_btlCharaAry.Length > 0)
		{
			for (int i = 0; i < m_btlCharaAry.Length; i++)
			{
				m_btlCharaAry[i].enabled = true;
				CharaManager.ChangeWeaponAttach(m_btlCharaAry[i].gameChara, true);
				// m_pos was filled by Begin from the same array, so positions match by index.
				m_btlCharaAry[i].transform.position = m_pos[i];
			}
		}

		m_btlCamera.gameObject.SetActive(true);

		BattleManager.SetEnableMenu(true);
		BattleManager.SetCharaActiveAll(true, true);

		return true;
	}

	private string m_eventName;
	private BattleCamera m_btlCamera;
	private bool m_playEvent;

	private BattleChara[] m_btlCharaAry;
	private Vector3[] m_pos;
}
