/*
 * Plays the battle-entry camera and motion sequence for up to three player characters. Begin works
 * as a step-by-step state machine over repeated calls: it requests the camera motion load once,
 * waits for the callback, stages the characters at fixed poses, and starts the PlayFlush
 * coroutine. Loop steps that coroutine once per call until it sets m_flush_end. PlayFlush waits
 * for the lead character's action and the camera animation, then restores every saved pose and
 * reactivates all characters. A missing parameter or a failed load sets m_error, and each phase
 * then finishes at once.
 */
using UnityEngine;
using System.Collections;
using System;

public class BattleTaskEncountInEvent : BattleTask
{
	/// <summary>
	/// Inputs for the sequence. m_player may be left null and is then looked up in Begin. m_player2
	/// and m_player3 are filled only for grand boss battles.
	/// </summary>
	public class SetupParam
	{
		public BattleChara m_player = null;
		public BattleChara m_player2 = null;
		public BattleChara m_player3 = null;
		public BattleCamera m_camera = null;
		public MenuBattleFade m_menu_fade = null;
		public MenuBattleMain m_menu = null;
		public bool m_visiblePlayer = true;
		public bool m_isPlayBGM = true;
		public System.Action callbackReady = null;
	};

	/// <summary>
	/// Flags shared by Begin, Loop and the coroutine. m_load_request and m_load_finish track the
	/// single load, m_ready marks staging as done, and m_flush_end marks the coroutine as finished.
	/// </summary>
	SetupParam m_param;
	bool m_error = false;
	bool m_ready = false;
	bool m_load_request = false;
	bool m_load_finish = false;
	bool m_flush_end = false;
	/// <summary>
	/// Handle of the lead character's action, which PlayFlush polls to know when the motion has
	/// ended.
	/// </summary>
	uint m_act_hdl = 0;
	Transform m_camera_parent = null;
	Vector3 m_chara_position;
	Quaternion m_chara_rotation;
	Vector3 m_chara_position2;
	Quaternion m_chara_rotation2;
	Vector3 m_chara_position3;
	Quaternion m_chara_rotation3;

	/// <summary>
	/// Coroutine runner stepped by hand from Loop through MoveNext rather than by the engine.
	/// </summary>
	Coroutiner m_coroutine = new Coroutiner();

	public BattleTaskEncountInEvent( SetupParam _param ) : base(TYPE.EVENT)
	{
		m_param = _param;

		// A null parameter set or a null camera is treated as an error, so Begin and Loop return
		// true without doing anything.
		if (m_param == null || m_param.m_camera == null)
		{
			m_error = true;
		}
	}

	//=============================================================================
	/**
	 * 開始.
	 */
	protected override bool Begin()
	{
		if (m_error)
		{
			return true;
		}

		// Reached on the call after staging is done, because staging returns false. The ready
		// callback therefore fires once Begin is re-entered.
		if (m_ready)
		{
			if(m_param.callbackReady != null)
				m_param.callbackReady();
			return true;
		}

		// ロード
		if (!m_load_request)
		{
			// The load is requested only once. The callback records completion and marks an error
			// if the load failed.
			m_load_request = true;
			CharaManager.LoadCameraBattleInMotion(m_param.m_camera, (_assetData, _flag) =>
			{
				bool _result = _flag;
				m_load_finish = true;
				if (!_result)
				{
					m_error = true;
				}
				return;
			});
		}
		// Not finished while the camera motion is still loading.
		if (!m_load_finish)
		{
			return false;

		}
		if (m_error)
		{
			return true;
		}

		// プレイヤーがいない
		if (m_param.m_player == null)
		{
			// 1:子 ( 0:管理 )
			m_param.m_player = BattleManager.GetBattleChara(1);
			// With no character at index 1, the sequence is abandoned as an error.
			if (m_param.m_player == null)
			{
				// 無効演出
				m_error = true;
				return true;
			}
			// In a grand boss battle, indices 2 and 3 become the extra characters; either may be
			// null.
			if(BattleManager.IsGrandBossBattle())
			{
				m_param.m_player2 = BattleManager.GetBattleChara(2);
				m_param.m_player3 = BattleManager.GetBattleChara(3);
			}
		}

		// Every character is hidden, and then only the lead is shown and moved to the origin. Its
		// pose is saved so that PlayFlush can restore it.
		BattleManager.SetCharaActiveAll(false,true);

		m_param.m_player.gameObject.SetActive(true);
		m_chara_position = m_param.m_player.transform.position;
		m_chara_rotation = m_param.m_player.transform.rotation;
		m_param.m_player.transform.position = Vector3.zero;
		m_param.m_player.transform.rotation = Quaternion.identity;

		// With a second character present, the lead's motion and the camera animation start 0.3
		// seconds in, while the second starts at 0 and the third at 0.1.
		float player2_motstarttime = 0f;
		if(m_param.m_player2 != null)
		{
			player2_motstarttime = 0.3f;
		}

		// 「演算中」状態にして演出担当以外の処理を停止
		if(m_param.m_player != null)
		{
			m_param.m_player.IsEnableCollision = false;
			m_param.m_player.IsEnableMotionMove = false;
			// Collision and motion-driven movement stay off until PlayFlush turns them back on.
			m_act_hdl = m_param.m_player.PlayFreeAction("bti100", true, 0f);
			BattleChara.Action _act = m_param.m_player.GetAction(m_act_hdl);
			if (_act != null)
			{
				_act.motStartTime = player2_motstarttime;
			}
			if(!m_param.m_visiblePlayer)
			{
				m_param.m_player.gameChara.ChangeEnableDraw(false);
			}
		}
		
		if(m_param.m_player2 != null)
		{
			m_param.m_player2.IsEnableCollision = false;
			m_param.m_player2.IsEnableMotionMove = false;
			m_param.m_player2.gameObject.SetActive(true);
			m_chara_position2 = m_param.m_player2.transform.position;
			m_chara_rotation2 = m_param.m_player2.transform.rotation;
			if(m_param.m_visiblePlayer)
			{
				// The x term works out to 0. The second character stands 3.5 behind the origin
				// when the lead is visible and 1.5 behind when it is hidden.
				m_param.m_player2.transform.position = new Vector3(-2.0f*0f,0,-3.5f);
			}else{
				m_param.m_player2.transform.position = new Vector3(-2.0f*0f,0,-1.5f);
			}
			m_param.m_player2.transform.rotation = Quaternion.identity;
			// 「演算中」状態にして演出担当以外の処理を停止
			uint _hdl = m_param.m_player2.PlayFreeAction("bti100", true, 0f);
			BattleChara.Action _act = m_param.m_player2.GetAction(_hdl);
			if (_act != null)
			{
				_act.motStartTime = 0f;
			}
		}
		if(m_param.m_player3 != null)
		{
			m_param.m_player3.IsEnableCollision = false;
			m_param.m_player3.IsEnableMotionMove = false;
			m_param.m_player3.gameObject.SetActive(true);
			m_chara_position3 = m_param.m_player3.transform.position;
			m_chara_rotation3 = m_param.m_player3.transform.rotation;
			if(m_param.m_visiblePlayer)
			{
				m_param.m_player3.transform.position = new Vector3(-2.0f,0,-2.3f);
			}else{
				m_param.m_player3.transform.position = new Vector3(-1.5f,0,-2);
			}
			m_param.m_player3.transform.rotation = Quaternion.identity;
			// 「演算中」状態にして演出担当以外の処理を停止
			uint _hdl = m_param.m_player3.PlayFreeAction("bti100", true, 0f);
			BattleChara.Action _act = m_param.m_player3.GetAction(_hdl);
			if (_act != null)
			{
				_act.motStartTime = 0.1f;
			}
		}
	
		// The camera animation is anchored to the lead character, who now stands at the origin.
		m_param.m_camera.SetAnimeBasePos(m_param.m_player.transform);
		m_param.m_camera.PlayAnime("bti100", false, true, true, player2_motstarttime);
		
		// Returns false after starting the coroutine, so the next Begin call takes the m_ready
		// branch.
		m_coroutine.Start(PlayFlush());
		m_ready = true;
		
		CharaManager.SetEnableFootSE(true);
		if (m_param.m_isPlayBGM) {
			BattleManager.PlayBattleBGM();
		}
		return false;
	}

	//=============================================================================
	/**
	 * 進行.
	 */
	protected override bool Loop()
	{
		if (m_error)
		{
			return true;
		}

		// Advances the coroutine by one step per call.
		m_coroutine.MoveNext();

		if (!m_flush_end)
		{
			return false;
		}

		Debug.Log("演出終了");
		return true;
	}


	//=============================================================================
	/**
	 * 終了.
	 */
	protected override bool End()
	{
		// Runs even after an error. It restores drawing of a lead that was hidden, and both error
		// and normal paths finish here.
		CharaManager.SetEnableFootSE(false);
		if (m_param.m_player != null && !m_param.m_visiblePlayer)
		{
			m_param.m_player.gameChara.ChangeEnableDraw(true);
		}
		if (m_error)
		{
			return true;
		}
		return true;
	}
	
	/// <summary>
	/// After a 0.1 second delay it fades in and shows the grand boss telops when needed. It then
	/// yields each frame until the lead's action and the camera animation have ended.
	/// </summary>
	private IEnumerator PlayFlush()
	{
		yield return m_coroutine.StartWaitForSeconds(0.1f);
		MenuFade.PlayFadeIn(false, 0f, MenuFade.FadeDepth.Bottom, true);
		if (m_param.m_menu != null && BattleManager.IsGrandBossBattle())
		{
			m_param.m_menu.ShowGrandBossTelop();
			m_param.m_menu.PlayPhaseTelop(BattleManager.GetGrandBossPhase(), null);
		}
		while(m_param.m_player.IsPlaying(m_act_hdl))
		{
			yield return null;
		}

		while (!m_param.m_camera.IsEndAnime())
		{
			yield return null;
		}

		// Each character gets back the pose and flags saved in Begin before all characters are
		// shown again.
		m_param.m_player.IsEnableCollision = true;
		m_param.m_player.IsEnableMotionMove = true;
		m_param.m_player.transform.position = m_chara_position;
		m_param.m_player.transform.rotation = m_chara_rotation;
		
		if(m_param.m_player2 != null)
		{
			m_param.m_player2.IsEnableCollision = true;
			m_param.m_player2.IsEnableMotionMove = true;
			m_param.m_player2.transform.position = m_chara_position2;
			m_param.m_player2.transform.rotation = m_chara_rotation2;
		}
		if(m_param.m_player3 != null)
		{
			m_param.m_player3.IsEnableCollision = true;
			m_param.m_player3.IsEnableMotionMove = true;
			m_param.m_player3.transform.position = m_chara_position3;
			m_param.m_player3.transform.rotation = m_chara_rotation3;
		}
		// Camera auto-stop is set and m_flush_end is raised last, so Loop finishes only after
		// every pose has been restored.
		BattleManager.SetCharaActiveAll(true, true);
		m_param.m_camera.IsAnimeEndAutoStop = true;
		m_flush_end = true;

		yield break;
	}
	
}
