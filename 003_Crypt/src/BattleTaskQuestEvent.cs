/*
 * Runs a quest command script during battle. Begin enables script commands and, unless skipping,
 * hides the controlled character. Loop waits for the quest script to stop. End restores the
 * camera, the party and the door-camera interpolator.
 */
using UnityEngine;

public class BattleTaskQuestEvent : BattleTask
{
	BattleCamera m_btlCamera;
	Camera m_Camera;
	bool m_skip;

	public BattleTaskQuestEvent(BattleCamera _btlCamera, Camera _camera, bool _skip) : base(TYPE.EVENT)
	{
		m_btlCamera = _btlCamera;

		m_Camera = _camera;

		m_skip = _skip;
	}

	//=============================================================================
	/**
	 * 開始.
	 */
	protected override bool Begin()
	{
		RunCmdScript.SetEnableCallCmd(true);

		// The camera hand-off and the hiding of the character happen only when not skipping and a
		// DoorCameraInterp is already on the camera.
		DoorCameraInterp _interp = m_Camera.GetComponent<DoorCameraInterp>();

		BattleChara _ctrlChara=BattleManager.GetBattleChara(BattleManager.GetCurrentCharaID());
		_ctrlChara.ClearAction(true);

		if (!m_skip && _interp != null)
		{
			m_btlCamera.SetMovePos(null, true);
			_ctrlChara.gameObject.SetActive(false);
		}

		// The skip flag also tells the script runner whether to skip talk text.
		RunCmdScript.IsSkipTalkTextFlg = m_skip;
		return true;
	}

	//=============================================================================
	/**
	 * 進行.
	 */
	protected override bool Loop()
	{
		// Finished once no quest-type script is running.
		return !RunCmdScript.IsRun(RunCmdScript.Type.Quest);
	}

	//=============================================================================
	/**
	 * 終了.
	 */
	protected override bool End()
	{
		RunCmdScript.SetEnableCallCmd(false);
		m_btlCamera.SetMovePos(null, false);

		if (!m_skip)
		{
			//サブキャラ有効
			for (int i = 0; i < PlayDataManager.PlayerData.PartyNum; i++)
			{
				BattleChara _btlChara = BattleManager.GetBattleChara(BattleManager.GetCharaId(false, (uint)i));

				if (_btlChara != null && !_btlChara.gameObject.activeInHierarchy)
				{
					_btlChara.gameObject.SetActive(true);
					_btlChara.PlayNormalAction(0f);
				}
			}

			// Re-enables an interpolator that BattleTaskDoorEvent.End may have left disabled.
			DoorCameraInterp _interp = m_Camera.GetComponent<DoorCameraInterp>();
			if (_interp) {
				_interp.enabled = true;
			}
		}

		AssetLoader.UnloadUnUsedAssetsNoLoading();
		return true;
	}
}
