/*
 * Drives the victory result. Begin steps through result_func each frame: it clears status effects,
 * starts an optional win event, waits for the result menu resource and the dice simulation, then
 * places the character, sets up the camera and starts the win motion. Loop shows the result menu
 * once an event allows it or 1.5 s pass, turns the camera when nothing else moves it, and finishes
 * when the menu ends. End restores the camera and event state and queues a BattleTaskDice.
 * EventBattleResult lets event scripts trigger the victory menu or release the result menu.
 */
using System;
using UnityEngine;

public class BattleTaskResult : BattleTaskWaitAction
{
	/// <summary>
	/// After 5 s, Loop stops waiting for the win action and playTime.
	/// </summary>
	private readonly float WIN_MOT_TIMEOUT = 5f;
	private readonly float WAIT_EXP_RESULT = 1.5f;

	private GameObject m_menuRoot;
	private GameObject m_dropDiceRoot;
	private MenuBattleMain m_menuBattleMain;
	private MenuBattleResult m_menuResult;
	private GameObject m_cameraRefObj;
	private Camera m_camera;
	private DropDiceManager m_dice_mngr;
	private int m_get_exp;
	private BattleManager.QuestDropItem[] m_drop_item_no;
	private BattleManager.GrandBossItem m_grand_boss_item;
	private BattleManager.BonusDropItem m_bonus_drop_item;
	private BattleCamera m_btlCamera;
	private bool is_play_anime;
	/// <summary>
	/// The current Begin step: InitResult, then LoadResource, then BeginResult. Begin ignores the
	/// step's return value and finishes only when m_isBeginEnd is set.
	/// </summary>
	private ResultDelegate result_func;
	private bool m_isBeginEnd;
	private uint m_bounusType;
	private bool m_isSkipResult;
	private bool m_enableMenuResult;
	private float win_mot_elp_time;
	private string m_eventName;
	private bool m_playEvent;
	private BattleChara[] m_btlCharaAry;
	private float m_resultCameraRotSpeed = 10f;
	private float m_prevCameraFov = 45f;
	/// <summary>
	/// Holds one motion index per main character slot, 0 to 2, for PlayEventMotionName.
	/// EventMotIndex returns this array, so callers fill it in place.
	/// </summary>
	private int[] m_eventMotIndex = new int[3];

	public BattleTaskResult(GameObject _menuRoot, GameObject _diceRoot, MenuBattleMain _menuBattleMain, BattleChara _btlChara, GameObject _cameraRefObj, int _get_exp, UInt32 _bounus_type, bool _skipResult=false) : base(TYPE.RESULT)
	{
		m_menuRoot = _menuRoot;
		m_dropDiceRoot = _diceRoot;
		m_menuBattleMain = _menuBattleMain;
		m_btlChara = _btlChara;
		m_cameraRefObj = _cameraRefObj;
		m_get_exp = _get_exp;
		m_bounusType = _bounus_type;
		result_func = InitResult;
		m_isBeginEnd = false;
		m_isSkipResult = _skipResult;
	}

	public string EventName
	{
		get
		{
			return m_eventName;
		}
		set
		{
			m_eventName = value;
		}
	}

	public int[] EventMotIndex
	{
		get
		{
			return m_eventMotIndex;
		}
	}

	public void SetEnableMenuResult(bool _flag)
	{
		m_enableMenuResult = _flag;
	}

	protected override bool Begin()
	{
		result_func();
		if (m_isBeginEnd == true)
		{
			return true;
		}
		return false;
	}

	//  イベント再生
	public static EventObjectLogic.EventPlayMotInfo PlayEventMotionName(int[] _motIndex, GameObject _obj, EventObjectLogic.EventPlayMotion _event)
	{
		// By default the event's own motion name is kept. A name is remapped only when it contains
		// "win" and the object has an EditChara and is one of the three main characters.
		EventObjectLogic.EventPlayMotInfo ev;
		ev.motName = _event.m_motName;
		ev.startTime = 0.0f;
		ev.enableStartTime = false;
		if (_event.m_motName.IndexOf("win") < 0)
		{
			return ev;
		}

		EditChara editChara = _obj.GetComponent<EditChara>();
		if (editChara == null)
		{
			return ev;
		}

		int mainCharaIndex = -1;
		for (int i = 0; i < 3; ++i)
		{
			EditChara chara = CharaManager.GetMainChara((uint)i);
			if (chara != null && chara.gameObject == _obj)
			{
				mainCharaIndex = i;
				break;
			}
		}
		if (mainCharaIndex < 0)
		{
			return ev;
		}

		// イベント用モーションで試してみる
		ev.motName = ("win" + _motIndex[mainCharaIndex] % 10).ToString() + "0" + _event.m_motName[_event.m_motName.Length - 1];
		if (_event.m_motName.IndexOf("win0") >= 0)
		{
			ev.motName = _event.m_motName.Replace("win0", "win" + _motIndex[mainCharaIndex] % 10);
		}
		else
		{
			if (_event.m_motName != ev.motName)
			{
				ev.motName = null;
				return ev;
			}
		}

		// 挙動の条件
		if (string.IsNullOrEmpty(_event.m_condition) == false)
		{
			// 武器種
			if (_event.m_condition.IndexOf(editChara.wepCategory.ToString()) < 0)
			{
				ev.motName = null;
				return ev;
			}

			// 性別
			bool manTypeSet = (_event.m_condition.IndexOf("Man") >= 0) ? (true) : (false);
			bool womanTypeSet = (_event.m_condition.IndexOf("Woman") >= 0) ? (true) : (false);
			if (manTypeSet || womanTypeSet)
			{
				if (editChara.IsWoman != womanTypeSet)
				{
					ev.motName = null;
					return ev;
				}
			}
		}

		return ev;
	}

	//	再生位置を決める
	private bool InitResult()
	{
		// Clears status flags and abnormal-status effects on every enabled battle character.
		BattleChara[] chara_ary = BattleManager.GetEnableBattleCharaAll(false, true);
		if (chara_ary != null && chara_ary.Length > 0)
		{
			for (int i = 0; i < chara_ary.Length; ++i)
			{
				BattleCharaData data = BattleManager.GetBattleData(chara_ary[i].charaId);
				data.SteffFlag = 0;
				chara_ary[i].DestroyStAbnormalEffectAll();
			}
		}
		result_func = LoadResource;
		return true;
	}

	private bool LoadResource()
	{
		// A resumed result skips the event and the menu and goes straight to BeginResult. If that
		// returns false, the step stays on LoadResource and retries.
		if (m_isSkipResult == true)
		{
			m_dice_mngr = m_dropDiceRoot.GetComponentInChildren<DropDiceManager>();
			return BeginResult();
		}

		// 勝利時イベントを再生
		if (m_eventName != null && !m_playEvent)
		{
			EventManager.SetAttrBit(EventManager.Attribute.EnableSkip, false);
			EventManager.SetAttrBit(EventManager.Attribute.StartBGMFadeOut, false);
			EventManager.SetAttrBit(EventManager.Attribute.EndBGMFadeIn, false);
			EventManager.SetAttrBit(EventManager.Attribute.StartScreenFadeOut, false);
			EventManager.SetAttrBit(EventManager.Attribute.EndScreenFadeIn, false);
			EventManager.SetAttrBit(EventManager.Attribute.DisableSceneObj, false);
			EventManager.SetAttrBit(EventManager.Attribute.KeepEnd, true);
			EventManager.SetAttrBit(EventManager.Attribute.EndScreenFadeOut, false);
			EventManager.PlayEvent(m_eventName, false);
			EventManager.IsAutoPlayEvent = false;
			EventManager.IsEnablePreActiveOnDestroy = false;
			EventManager.FuncGetOtherChara = delegate(string _charaName, GameObject _parent)
			{
				// Event characters whose name contains "boss" resolve to the battle object for
				// BattleManager.GetCharaId(true, 0u); all others resolve to null.
				if (_charaName.IndexOf("boss") >= 0)
				{
					GameObject retObj = BattleManager.GetBattleObject(BattleManager.GetCharaId(true, 0u));
					if (retObj != null)
					{
						return retObj;
					}
				}
				return null;
			};

			EventManager.FuncPlayMotionName = delegate(GameObject _evObj, EventObjectLogic.EventPlayMotion _event)
			{
				return PlayEventMotionName(m_eventMotIndex, _evObj, _event);
			};

			m_playEvent = true;
		}

		// Returns false until the menu resource is loaded and a dice simulation exists. The
		// resource is released once the instance has been created.
		if (MenuResourceManager.IsLoadedResource("MenuBattleResult") &&
			DropDiceSimulation.GetSimulation() != null)
		{
			m_menuResult = MenuResourceManager.CreateGameObject<MenuBattleResult>("MenuBattleResult");
			m_menuResult.gameObject.transform.parent = m_menuRoot.transform;

			m_menuResult.BonusType = m_bounusType;

			m_dice_mngr = m_dropDiceRoot.GetComponentInChildren<DropDiceManager>();
			result_func = BeginResult;

			// The next button stays blocked while the dice shows an item's status.
			m_menuResult.CanNextButton = delegate
			{
				if (this.m_dice_mngr.IsShowItemStatus)
				{
					return false;
				}
				else
				{
					return true;
				}
			};

			MenuBoost.SetVisible(false, true);

			MenuResourceManager.RemoveResource("MenuBattleResult");
			return true;
		}
		return false;
	}

	private bool BeginResult()
	{
		// イベント
		bool isEventHook = false;
		// A busy event that has not loaded yet makes this step return false and retry. A loaded
		// event takes over the scene, so the win motion and camera animation below are skipped.
		if (EventManager.IsBusy)
		{
			EventObjectLogic eventObject = EventManager.GetCurrentEventObject();
			if (eventObject != null && eventObject.IsLoaded)
			{
				BattleManager.SetCharaActiveAll(false, true);
				BattleManager.SetEnableMenu(false);

				m_btlCharaAry = BattleManager.GetEnableBattleCharaAll(false, true);
				if (m_btlCharaAry != null && m_btlCharaAry.Length > 0)
				{
					for (int i = 0; i < m_btlCharaAry.Length; i++)
					{
						m_btlCharaAry[i].enabled = false;
					}
				}
		
				eventObject.IsPlay = true;
				isEventHook = true;
			}
			else
			{
				return false;
			}
		}

		BattleManager.StartBattleResult();

		// ドロップ情報の取得
		m_drop_item_no = BattleManager.GetQuestDropList();
		if (m_drop_item_no != null)
		{
			foreach (BattleManager.QuestDropItem drop_item_rare in m_drop_item_no)
			{
				foreach (uint drop_item in drop_item_rare.drop_item_id_array)
				{
					// Each id in every drop group is added with a count of 1.
					m_menuBattleMain.SetOtainItem(drop_item, 1);	// 表示用リストに積む
				}
			}
		}

		// グランドボスドロップ
		m_grand_boss_item = BattleManager.GetGrandBossItem();

		// ボーナスドロップ
		m_bonus_drop_item = BattleManager.GetBonusDropItem();

		m_btlChara.gameObject.SetActive(true);
		BattleCharaData playBtlChara = BattleManager.GetBattleData( m_btlChara.charaId );
		// A dead player character gets 1 HP and has isDelete cleared before the win action is
		// played.
		if( playBtlChara != null &&
			playBtlChara.isDeath ){
			playBtlChara.Hp = 1;
			playBtlChara.isDelete = false;
		}

		m_btlChara.SetFlagStatus(BattleChara.FLAG.NORMAL, true);
		m_btlChara.PlayNormalAction(0f);

		GameObject mapObj = MapManager.GetMainMap();
		Transform resultPointTan = null;
		Transform[] transAry = mapObj.GetComponentsInChildren<Transform>();
		// The loop has no break, so the last transform named "ResultPoint" is used. Without one,
		// the character stands at the origin, turned 90 degrees about Y.
		for (int i = 0; i < transAry.Length; ++i)
		{
			if (transAry[i].name == "ResultPoint")
			{
				resultPointTan = transAry[i];
			}
		}

		if (resultPointTan == null)
		{
			m_btlChara.transform.position = Vector3.zero;
			m_btlChara.transform.localRotation = Quaternion.AngleAxis(90f, new Vector3(0, 1f, 0));
		}
		else
		{
			m_btlChara.transform.position = resultPointTan.position;
			m_btlChara.transform.localRotation = resultPointTan.localRotation;
		}


		m_camera = m_cameraRefObj.GetComponentInChildren<Camera>();

		if (m_camera != null)
		{
			// The old field of view is kept for End, and the viewport is set to the full screen.
			m_prevCameraFov = m_camera.fieldOfView;
			m_camera.fieldOfView = 50f;

			AspectCamera aspectCamera = m_camera.GetComponent<AspectCamera>();
			if (aspectCamera)
			{
				Rect rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
				aspectCamera.ViewPortRect = rect;
				aspectCamera.UpdateProjectionMatrix();
			}
		}

		LightData ld = LightData.GetLightData();
		if (ld != null)
		{
			ld.EnabledDOF = true;
			ld.DOFParam.focalSize = 0.9f;
			ld.DOFParam.aperture = 16f;
			ld.SetUpdateFlagPostEff();

			// m_camera may be null here, as in the camera block above.
			WFPostEffect wfDof = (m_camera != null) ? m_camera.GetComponent<WFPostEffect>() : null;
			if (wfDof != null)
			{
				wfDof.DoFParam.focalTransform = m_cameraRefObj.transform;
			}
		}

		if (isEventHook == false)
		{
			m_btlCamera = m_cameraRefObj.GetComponent<BattleCamera>();
			m_btlCamera.SetAnimeBasePos(m_btlChara.transform.position, m_btlChara.transform.localRotation);

			// WinCharaMotionNo must be 0 to 2. The same name picks both the character motion and
			// the camera animation.
			string[] motionStrAry = { "win101", "win201", "win301" };
			string motStr = motionStrAry[m_btlChara.WinCharaMotionNo];

			// m_hdlAct is the handle that BattleTaskWaitAction.Loop waits on.
			m_hdlAct = m_btlChara.PlayFreeAction(motStr, true, 0.5f);
			m_btlChara.IsMotionLock = true;
			Func<BattleChara, bool> act_sta_func = delegate(BattleChara btlChara)
			{
				btlChara.SetFlagStatus(BattleChara.FLAG.WIN, true);
				return true;
			};
			m_btlChara.SetActionStartFunc(act_sta_func);

			var result = m_btlCamera.PlayAnime(motStr, true, true);
			if (!result)
			{
				Debug.LogError("BattleCamera is not Playing!!!");
			}

			BattleManager.PlayMenuVictory();
		}
		else
		{
			m_btlCamera = m_cameraRefObj.GetComponent<BattleCamera>();
			m_btlCamera.gameObject.SetActive(false);
		}

		if (m_menuResult != null)
		{
			// Runs before the dice roll. Limited battles disable coin use and skip the super-get
			// telop. The lucky bar maximum comes from "lucky_power_menu_max_num", with a default
			// of 0.
			m_menuResult.OnPreDice = delegate
			{
				if (BattleManager.IsLimitedBattle())
				{
					m_dice_mngr.DisableUseCoin(BattleManager.LimitedBattleFairyCoinWindowTextId());
				}
				m_dice_mngr.CreateDropItemTable();
				if (PlayDataManager.PlayerData.IsLuckyPowerMax)
				{
					// リミテッドのみ表示させない
					if (!BattleManager.IsLimitedBattle())
					{
						m_dice_mngr.ViewSuperGetTelop();
					}
				}
				m_dice_mngr.SetupLuckyBar(PlayDataManager.PlayerData.LuckyPower, GameDataManager.OutSideParam.GetParam<int>("lucky_power_menu_max_num", false, 0));
				m_dice_mngr.ShowLuckyPowerBar(0.05f);
			};

			// Stays hidden until Loop enables and shows it.
			m_menuResult.gameObject.SetActive( false );
		}

		Debug.Log("BattleResultTask Begin End");

		if (m_isSkipResult == false && DropDiceSimulation.GetSimulation() != null)
		{
			if (!DropDiceSimulation.GetSimulation().IsPlayDice)
			{
				Debug.LogError("Dice is not Role!!!!!!!");
				DropDiceSimulation.GetSimulation().StartSimulation();
			}
		}

		// Lets Begin return true; the win timer then starts from zero.
		m_isBeginEnd = true;

		//  最初にかっている勝利モーションからの経過時間をリセット
		win_mot_elp_time = 0f;

		return true;
	}

	protected override bool Loop()
	{
		if (m_isSkipResult)
		{
			return true;
		}

		win_mot_elp_time += Time.deltaTime;

		// Shows and fills the menu on the first frame the result is enabled while the menu is
		// still inactive.
		if (m_enableMenuResult && m_menuResult != null && !m_menuResult.gameObject.activeInHierarchy)
		{
			BattleManager.SetEnableMenu(true);
			Debug.Log("Result Menu LoopStart");
			m_menuResult.gameObject.SetActive(true);
			m_menuResult.ViewBattleResult(m_get_exp, m_drop_item_no, m_grand_boss_item, m_bonus_drop_item, BattleManager.IsLimitedBattle());
		}

		if (EventManager.IsPlaying)
		{
			// While an event plays, Loop holds until EventBattleResult enables the result or the
			// event ends. Without an event, the result is enabled at 1.5 s, around the 90th frame
			// at 1/60 s per frame.
			if (!m_enableMenuResult && !EventManager.GetCurrentEventObject().IsEnd)
			{
				return false;
			}
			BattleManager.SetEnableMenu(true);
			m_enableMenuResult = true;
		}
		else
		{
			if (win_mot_elp_time >= WAIT_EXP_RESULT)
			{
				// event発動してなくてもWAIT秒後に経験値Resultを開始する
				m_enableMenuResult = true;
			}
		}

		if (m_menuResult == null)
		{
			return true;
		}

		if (DropDiceSimulation.GetSimulation() != null)
		{
			if (!DropDiceSimulation.GetSimulation().IsPlayDice)
			{
				Debug.LogError("Dice is not Role!!!!!!!");
				DropDiceSimulation.GetSimulation().StartSimulation();
			}
		}

		// Goes on once playTime is spent and the win action has stopped, or after 5 s. The camera
		// then turns 10 degrees per second about Y while no event or camera animation is running.
		if (base.Loop() || win_mot_elp_time >= WIN_MOT_TIMEOUT)
		{
			//  イベント再生中でもカメラが動いていたら処理は続くのでチェック
			if (!EventManager.IsPlaying && !m_btlCamera.IsPlayAnime())
			{
				//  カメラ回す
				Vector3 result_camera_rot = m_cameraRefObj.transform.localEulerAngles;
				result_camera_rot.y += m_resultCameraRotSpeed * Time.deltaTime;
				m_cameraRefObj.transform.localEulerAngles = result_camera_rot;
			}
			if (m_menuResult.IsEnd)
			{
				Debug.Log("BattleResultTask End");

				// METAへの送信を行うためにリザルト中のLVUP判定を残しておく
				BattleManager.SetResultLvUpFlg(m_menuResult.IsLvUp);
				return true;
			}
		}
		return false;
	}

	protected override bool End()
	{
		BattleManager.DestroyWinEffectAll();

		// KeepEnd was set in LoadResource and is cleared here before the event is deleted.
		if (EventManager.IsPlaying)
		{
			EventManager.SetAttrBit(EventManager.Attribute.KeepEnd, false);
			EventManager.DeleteEvent();

			BattleManager.SetCharaActiveAll(false, false);
			BattleManager.SetCharaActiveAll(false, true);
		}

		if (m_btlCamera != null)
		{
			m_btlCamera.gameObject.SetActive(true);
		}

		// A resumed result never shows the menu, so experience is added here and the return value
		// becomes the level-up flag.
		if (m_isSkipResult)
		{
			GDDCharaStatus param = PlayDataManager.PlayerData.PlayerStatus;
			BattleManager.SetResultLvUpFlg(param.AddJobExp((UInt32)m_get_exp));
		}

		if (m_camera != null)
		{
			BattleCamera btlAnime = m_cameraRefObj.GetComponent<BattleCamera>();
			if (btlAnime != null)
			{
				btlAnime.StopAmime();
			}
			m_camera.fieldOfView = m_prevCameraFov;
			AspectCamera aspectCamera = m_camera.GetComponent<AspectCamera>();
			if (aspectCamera)
			{
				aspectCamera.UpdateProjectionMatrix();
			}
		}
		m_cameraRefObj.GetComponent<BattleCamera>().DeleteAnime();

		// The dice task is appended, so it runs after this task is removed, possibly in the same
		// Update call. Without a menu, the play type is Normal.
		DropDiceManager.PlayType play_dice = (m_menuResult != null) ? (m_menuResult.DicePlayType) : DropDiceManager.PlayType.Normal;
		BattleTaskDice dropDiceTask = new BattleTaskDice(m_dice_mngr, m_menuBattleMain, play_dice, m_isSkipResult);
		BattleTask.AddTask(dropDiceTask);
		return true;
	}

	//イベント制御系へ登録
	public class EventBattleResult : EventObjectLogic.Event
	{
		private int m_type;

		//  ctor
		public EventBattleResult()
		{
		}

		//  初期化
		public override bool Init(ScriptArg[] _args)
		{
			// The event's int argument at ARG_INDEX selects the action.
			int index = EventObjectLogic.Event.ARG_INDEX;
			m_type = _args[index].IntValue;

			return true;
		}

		//  イベント処理
		public override bool OnEvent(EventObjectLogic _evObj)
		{
			Debug.Log("EventBattleResult");

			switch (m_type)
			{
				// A value of 0 plays the victory menu. Any other value enables the result menu on
				// the head task if it is a BattleTaskResult, which releases Loop's wait on the
				// event.
				case 0:
					{
						BattleManager.PlayMenuVictory();
					}
					break;
				default:
					{
						BattleTaskResult task = BattleTask.taskTop as BattleTaskResult;
						if (task != null)
						{
							task.SetEnableMenuResult(true);
						}
					}
					break;
			};

			return true;
		}
	}

	private delegate bool ResultDelegate();
}
