/*
 * Handles what happens when the player reaches an object on a dungeon place, plus leaving the
 * dungeon and treasure box encounters. CheckEvent and GetEvent scan m_event_list, where each entry
 * pairs a component test with a coroutine handler. Network steps run on m_coroutiner, and the
 * caller polls either a callback flag or the handle until the step is done. A treasure box
 * encounter first waits in CheckAndWaitRun for the encounter result, then plays a FieldTreasureBox
 * built from m_treasure_param and m_request_param, which SetupTreasureParam fills in beforehand.
 * TreasureBoxEnd is the box's end callback and either starts a mimic battle or restores the
 * dungeon top screen.
 */
using Net;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class DungeonScript : MenuManagerBase
{
	/// <summary>
	/// Builds one entry per event type, and the order matters because CheckEvent stops at the first
	/// test that passes. Battle and princess encounters share ToBattleEncount. Exit matches only a
	/// DungeonFloorIcon whose Type is Door, so any other floor icon matches no entry.
	/// </summary>
	private DungeonScript.EncountEvent[] GetPlaceEventList()
	{
		// The second constructor argument is stored as m_is_scene_change, the third as m_is_move_next.
		return new DungeonScript.EncountEvent[]
		{
			new DungeonScript.EncountEvent(DungeonScript.EncountEventType.BattleEncount, true, true, (GameObject _obj) => _obj.GetComponent<DungeonEnemyEncount>() != null, new Func<GameObject, IEnumerator>(this.ToBattleEncount)),
			new DungeonScript.EncountEvent(DungeonScript.EncountEventType.TreasureBoxEncount, false, false, (GameObject _obj) => _obj.GetComponent<DungeonTreasure>() != null, new Func<GameObject, IEnumerator>(this.ToTreasureBoxEncout)),
			new DungeonScript.EncountEvent(DungeonScript.EncountEventType.MineEncount, true, false, (GameObject _obj) => _obj.GetComponent<DungeonMineEncount>() != null, new Func<GameObject, IEnumerator>(this.ToMineEncount)),
			new DungeonScript.EncountEvent(DungeonScript.EncountEventType.PrincessEncount, true, true, (GameObject _obj) => _obj.GetComponent<DungeonPrincess>() != null, new Func<GameObject, IEnumerator>(this.ToBattleEncount)),
			new DungeonScript.EncountEvent(DungeonScript.EncountEventType.Mine, true, false, (GameObject _obj) => _obj.GetComponent<DungeonMine>() != null, new Func<GameObject, IEnumerator>(this.ToMineEvent)),
			new DungeonScript.EncountEvent(DungeonScript.EncountEventType.Exit, false, false, (GameObject _obj) => _obj.GetComponent<DungeonFloorIcon>() != null && _obj.GetComponent<DungeonFloorIcon>().Type == DungeonFloorIcon.IconType.Door, new Func<GameObject, IEnumerator>(this.ToExitEvent))
		};
	}

	/// <summary>
	/// Returns the type of the first entry whose check function accepts the object. If no entry
	/// matches, or the list is empty, it returns None.
	/// </summary>
	public DungeonScript.EncountEventType CheckEvent(GameObject _obj)
	{
		foreach (DungeonScript.EncountEvent encountEvent in this.m_event_list)
		{
			if (encountEvent.m_check_func(_obj))
			{
				return encountEvent.m_event_type;
			}
		}
		return DungeonScript.EncountEventType.None;
	}

	/// <summary>
	/// Returns the first entry with the given type, or null when none has it, so callers must
	/// handle a missing entry.
	/// </summary>
	public DungeonScript.EncountEvent GetEvent(DungeonScript.EncountEventType _type)
	{
		foreach (DungeonScript.EncountEvent encountEvent in this.m_event_list)
		{
			if (encountEvent.m_event_type == _type)
			{
				return encountEvent;
			}
		}
		return null;
	}

	/// <summary>
	/// Ends the dungeon run for the given return type. Resigned and Continue first request a
	/// stamina change of 100 times the configured resign point, then send the give-up request. If
	/// that request fails, the menu is shown again, UI control comes back and nothing fades.
	/// Otherwise BGM and screen fade out. A non-haunt Escape also sends the exit request, and its
	/// failure goes to the title screen. Finally the dungeon status is saved and the scene end is
	/// requested.
	/// </summary>
	public IEnumerator ToLeaveDungeon(DungeonScript.ReturnType _return_type)
	{
		GameManager.DisableUIControl();
		if (_return_type == DungeonScript.ReturnType.Resigned || _return_type == DungeonScript.ReturnType.Continue)
		{
			PlayDataManager.PlayerData.DeltaStaminaRequest(100 * GameDataManager.OutSideParam.delta_stamina_point_dungeon_resign_point, 0f);
		}
		if (_return_type == DungeonScript.ReturnType.Resigned || _return_type == DungeonScript.ReturnType.Continue)
		{
			// The lambda writes these captured locals, and the loop below yields each frame until
			// the callback clears is_wait.
			bool ret = false;
			bool is_wait = true;
			// The flag passed in is true only for Continue, so resign and continue share one
			// request that differs by this flag.
			this.m_coroutiner.Start(MenuGameDataUtil.SendDungeonOrHauntGiveupCoroutine(_return_type == DungeonScript.ReturnType.Continue, delegate(bool b)
			{
				ret = b;
				is_wait = false;
			}), null);
			while (is_wait)
			{
				yield return null;
			}
			if (!ret)
			{
				// This runs before any fade has started, so the dungeon menu can simply be shown
				// again.
				this.m_controller.CallEvent("SetVisibleMenu", new object[]
				{
					true
				});
				GameManager.EnableUIControl();
				yield break;
			}
		}
		SoundManager.FadeVolumeBGM(0f, 1f);
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
		if (_return_type == DungeonScript.ReturnType.Escape && !this.IsHauntDungeon)
		{
			bool exit_ret = false;
			bool is_exit_wait = true;
			this.m_coroutiner.Start(MenuGameDataUtil.SendDungeonExitCoroutine(delegate(bool b)
			{
				exit_ret = b;
				is_exit_wait = false;
			}), null);
			while (is_exit_wait)
			{
				yield return null;
			}
			// On a failed exit the coroutine yields forever after starting the title return, so it
			// never reaches the scene-end request.
			if (!exit_ret)
			{
				base.StartCoroutine(MenuGameDataUtil.ReturnToTitle());
				while (true)
				{
					yield return null;
				}
			}
		}
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}
		// The single frame between Reset and SetActive(false) is kept as an ordered step.
		Banner.Reset();
		yield return null;
		Banner.SetActive(false);
		// Continue keeps the current map id and resets the screen to Top. Every other return type
		// clears the battle encounter seed and the dungeon result.
		if (_return_type == DungeonScript.ReturnType.Continue)
		{
			PlayDataManager.DungeonStatus.ContinueDungeonId = this.m_cur_map_id;
			PlayDataManager.DungeonStatus.CurrentScreen = DungeonState.Screen.Top;
		}
		else
		{
			PlayDataManager.PlayerData.BattleEncountSeed = GDSEncountConfig.INVALID_RAND_SEED;
			PlayDataManager.DungeonStatus.ResetDungeonResult();
		}
		this.SetMapLightType(LightData.LightDataType.Default, false);
		Common.Utility.SetActive(SceneUIScript.Instance, true);
		// next_scene 0 with is_reset_haunt true is handed to SceneManager as the end-of-scene
		// parameter.
		DungeonScript.ChangeSceneParam prm = new DungeonScript.ChangeSceneParam();
		prm.next_scene = 0;
		prm.is_reset_haunt = true;
		SceneManager.RequestEndScene(base.gameObject, prm);
		yield break;
	}

	/// <summary>
	/// Waits for any fade and then for the encounter network result, and finally reports
	/// IsNetReciveEncountOk through _dlg. On failure it restores dungeon BGM, shows the error,
	/// undoes the move or the opened encounter, syncs route state, fades in and re-enables UI
	/// before calling _dlg. Callers therefore only need to stop when the flag is false.
	/// </summary>
	private IEnumerator CheckAndWaitRun(Action<bool> _dlg, bool _revert_prev = false)
	{
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}
		while (!this.IsNetReciveEncountEnd)
		{
			yield return null;
		}
		if (!this.IsNetReciveEncountOk)
		{
			// BGM is restarted in three cases: when paused (after unpausing), when mid volume
			// fade, or when not playing. If music is already playing normally, it is left alone.
			if (SoundManager.GetBGM().IsPause())
			{
				SoundManager.PauseBGM(false, 0f);
				SoundUtil.PlayBGM(this.BGM_DUNGEON, 1f, 0f, 1f);
			}
			else if (SoundManager.IsFadingVolumeBGM())
			{
				SoundUtil.PlayBGM(this.BGM_DUNGEON, 1f, 0f, 1f);
			}
			else if (!SoundManager.GetBGM().IsPlaying())
			{
				SoundUtil.PlayBGM(this.BGM_DUNGEON, 1f, 0f, 1f);
			}
			yield return base.StartCoroutine(this.ShowRunError());
			// _revert_prev steps the course back to its previous point. Otherwise the current
			// point is marked unopened with encounter index 0 so the encounter can be opened
			// again.
			if (_revert_prev)
			{
				this.m_dug_state.CurrentCourse.RevertPrevPoint();
			}
			else
			{
				this.m_dug_state.CurrentPoint.IsEncountOpened = false;
				this.m_dug_state.CurrentPoint.EncountIndex = 0;
			}
			if (this.SelectEncountEvent == DungeonScript.EncountEventType.TreasureBoxEncount)
			{
				// Clearing the code before the status sync means any positive value seen after the
				// task came from the sync itself.
				PlayDataManager.PlayerData.TrBoxInfo.m_cbox_cd = 0;
				ActionTask task = new ActionTask();
				NetTaskData.SetTaskProgressStatus_TresureBoxStatus(task);
				NetTask.NoSaveSyncFlag = true;
				NetTask.NoAssetCheckOnce = true;
				int id = NetTask.Regist(task, null, true, 0u);
				while (!NetTask.IsDone(id))
				{
					yield return null;
				}
				NetTask.Unregist(id);
				if (PlayDataManager.PlayerData.TrBoxInfo.m_cbox_cd > 0)
				{
					EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result prm = new EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result();
					prm.location_id = PlayDataManager.PlayerData.TrBoxInfo.m_cbox_cd;
					// With no object id, the box code is sent as both location and dungeon id.
					// Otherwise the object id is sent and the dungeon id is 0. The location id is
					// always the box code.
					if (PlayDataManager.PlayerData.TrBoxInfo.m_object_id == 0U)
					{
						prm.dungeon_id = PlayDataManager.PlayerData.TrBoxInfo.m_cbox_cd;
						prm.object_id = 0;
					}
					else
					{
						prm.dungeon_id = 0;
						prm.object_id = PlayDataManager.PlayerData.TrBoxInfo.m_object_id;
					}
					prm.rank = PlayDataManager.PlayerData.TrBoxInfo.m_rank_cd;
					prm.fairy_coin_pattern = EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result.FairyCoinPattern.NoUse;
					NetTask.NoSaveSyncFlag = true;
					NetTask.NoAssetCheckOnce = true;
					id = NetTask.Regist(ActionApi.EncounterTreasureboxStored_encounter_treasurebox_result(prm), null, false, true, 0u);
					while (!NetTask.IsDone(id))
					{
						yield return null;
					}
					NetTask.Unregist(id);
				}
			}
			// The route state sync, scene event end and fade-in run in this order before UI
			// control is re-enabled.
			yield return base.StartCoroutine(this.SyncStateRoute(null));
			this.SceneEventEnd();
			MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
			while (MenuFade.IsPlaying())
			{
				yield return null;
			}
			GameManager.EnableUIControl();
		}
		if (_dlg != null)
		{
			_dlg(this.IsNetReciveEncountOk);
		}
		yield break;
	}

	/// <summary>
	/// Both battle and princess encounters pass false with no camera. The mimic path in
	/// TreasureBoxEnd passes true with the box's camera instead.
	/// </summary>
	private IEnumerator ToBattleEncount(GameObject _obj)
	{
		yield return base.StartCoroutine(this.StartBattleEncunt(false, _obj, null));
		yield break;
	}

	/// <summary>
	/// Blocks UI and pauses BGM, then waits on CheckAndWaitRun without reverting the previous
	/// point. If that reports failure, it returns at once, since CheckAndWaitRun has already
	/// recovered the screen. Otherwise it loads and spawns the box, switches to the Map screen and
	/// starts the box animation on m_coroutiner without waiting for it. The rest of the flow
	/// continues in TreasureBoxEnd through OnPlayEnd.
	/// </summary>
	private IEnumerator ToTreasureBoxEncout(GameObject _obj)
	{
		GameManager.DisableUIControl();
		SoundManager.PauseBGM(true, 1f);
		bool ret = false;
		bool is_wait = true;
		this.m_coroutiner.Start(this.CheckAndWaitRun(delegate(bool b)
		{
			ret = b;
			is_wait = false;
		}, false), null);
		while (is_wait)
		{
			yield return null;
		}
		if (!ret)
		{
			yield break;
		}
		MenuResourceManager.LoadResource("FieldTreasureBox", 0);
		// The save runs while the box resource is still loading.
		PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, false);
		while (!MenuResourceManager.IsLoadedResource("FieldTreasureBox"))
		{
			yield return null;
		}
		FieldTreasureBox treasure_box = MenuResourceManager.CreateGameObject("FieldTreasureBox").GetComponent<FieldTreasureBox>();
		treasure_box.transform.parent = base.transform.parent;
		// The resource entry is removed only after the instance has been created from it.
		MenuResourceManager.RemoveResource("FieldTreasureBox");
		// Screen state is changed before the Map screen is activated, and StartTask runs both
		// enumerators.
		yield return base.StartCoroutine(this.StartTask(new IEnumerator[]
		{
			this.ChangeScreenState(DungeonState.Screen.Map),
			this.ChangeScreenActive(DungeonState.Screen.Map, true)
		}));
		Common.Utility.SetActive(MapManager.GetMainMap(), true);
		Common.Utility.SetActive(this.m_MenuRoot, false);
		ControlMessage.Close();
		NoticeBanner.SwitchActive(false, true, false);
		MenuMainStatus.DisableMenu();
		treasure_box.enabled = true;
		// One frame passes between enabling the box component and calling Initialize.
		yield return null;
		treasure_box.Initialize(this.m_treasure_param);
		// The lambda captures treasure_box and _obj, so TreasureBoxEnd gets the same object that
		// triggered the encounter.
		treasure_box.OnPlayEnd = delegate
		{
			this.TreasureBoxEnd(treasure_box, _obj);
		};
		this.m_coroutiner.Start(treasure_box.Play(this.m_SecTreasureEncountBlur, this.m_request_param), null);
		GameManager.DisableUIControl();
		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenu);
		yield break;
	}

	/// <summary>
	/// Clears the box state and saves before branching. On a mimic, the screen state goes to Top
	/// and a battle starts using the box's camera, and the box object is not destroyed in this
	/// branch. Otherwise the box is destroyed and the dungeon UI is restored. The screen changes
	/// run to completion synchronously: hide Map, set the Top state, show Top. Then comes the
	/// fade-in, an optional status card upgrade, BGM and UI control.
	/// </summary>
	private void TreasureBoxEnd(FieldTreasureBox _tresure_box, GameObject _obj)
	{
		PlayDataManager.DungeonStatus.TreasureBoxState = GDDDungeonStatus.TBoxState.None;
		PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
		if (_tresure_box.IsMimicEncount)
		{
			base.StartCoroutine(this.StartTask(new IEnumerator[]
			{
				this.ChangeScreenState(DungeonState.Screen.Top)
			}));
			base.StartCoroutine(this.StartBattleEncunt(true, _obj, _tresure_box.TreasureCamera));
		}
		else
		{
			UnityEngine.Object.Destroy(_tresure_box.gameObject);
			NoticeBanner.SwitchActiveLastState();
			Common.Utility.SetActive(this.m_MenuRoot, true);
			MenuBoost.SetVisible(true, false);
			Common.Enumerator.RunEnumerator(this.ChangeScreenActive(DungeonState.Screen.Map, false));
			Common.Enumerator.RunEnumerator(this.ChangeScreenState(DungeonState.Screen.Top));
			Common.Enumerator.RunEnumerator(this.ChangeScreenActive(DungeonState.Screen.Top, true));
			this.SceneEventEnd();
			MenuFade.PlayFadeIn(false, 0.25f, MenuFade.FadeDepth.Top, true);
			// The flag is cleared before the upgrade card is shown, going from StatusCard - 1 to
			// StatusCard.
			if (PlayDataManager.NetworkSystemData.chrgStatusUp)
			{
				PlayDataManager.NetworkSystemData.SaveChargeStatusUp(false);
				GameManager.ShowUpgradeStatusCard(PlayDataManager.PlayerData.StatusCard - 1, PlayDataManager.PlayerData.StatusCard);
			}
			SoundUtil.PlayBGM(this.BGM_DUNGEON, 1f, 0f, 1f);
			GameManager.EnableUIControl();
		}
	}

	/// <summary>
	/// Replaces both parameter objects on every call. A haunt dungeon sends area id, stone level as
	/// rank, and object key. Any other dungeon sends the map id and the current rank. on_response
	/// stores the battle info in BattleInfo. is_ok starts true, so it stays true unless the request
	/// callback reports false. Completion is detected by the handle leaving m_coroutiner, not by
	/// the callback.
	/// </summary>
	public IEnumerator SetupTreasureParam(Action<bool> _on_end)
	{
		this.m_treasure_param = new FieldTreasureBox.SetupParam();
		this.m_request_param = new TrapRoulette.RequestParam();
		if (this.IsHauntDungeon)
		{
			this.m_request_param.location_id = (int)PlayDataManager.DungeonStatus.DungeonHaunt.AreaId;
			this.m_request_param.rank = PlayDataManager.PlayerData.StoneLv;
			this.m_request_param.object_id = (int)PlayDataManager.DungeonStatus.DungeonHaunt.ObjKey;
		}
		else
		{
			this.m_request_param.dungeon_id = (int)this.MapId;
			this.m_request_param.rank = PlayDataManager.DungeonStatus.CurrentDungeonState.CurrentRankId;
		}
		this.m_treasure_param.on_response = delegate(BattleEncounterStoredAction.ResponseParam_battle_info x)
		{
			this.BattleInfo = x;
		};
		bool is_ok = true;
		int hdl = this.m_coroutiner.Start(FieldScript.RequestEncountTresureBox(this.m_treasure_param, this.m_request_param, delegate(bool b)
		{
			is_ok = b;
		}), null);
		while (this.m_coroutiner.IsExist(hdl))
		{
			yield return null;
		}
		if (_on_end != null)
		{
			_on_end(is_ok);
		}
		// Logs the drawn box type, item id and mimic flag after _on_end has already run.
		UnityEngine.MonoBehaviour.print(string.Format("宝箱抽選結果：{0}, {1}, {2}", this.m_treasure_param.box_type, this.m_treasure_param.item_id, this.m_treasure_param.is_mimic));
		yield break;
	}

	/// <summary>
	/// Returns NORMAL every time.
	/// </summary>
	private Prize.TBOX_TYPE Dmy_LotTreasureType()
	{
		return Prize.TBOX_TYPE.NORMAL;
	}

	/// <summary>
	/// Range(0, 100) on ints yields 0 to 99, so with per = 33 the values 0 to 32 return true, which
	/// is a 33 in 100 chance. A per of 0 or less returns false without drawing.
	/// </summary>
	public static bool Dmy_LotTreasureIsMimic()
	{
		int per = 33;
		if (per <= 0)
		{
			return false;
		}
		int rand = UnityEngine.Random.Range(0, 100);
		return rand < per;
	}

	/// <summary>
	/// The outputs are zeroed first, so a false return leaves both at 0. Otherwise the item is
	/// drawn from the encounter config under the id from GetTboxEncountId.
	/// </summary>
	private bool Dmy_LotTreasureItem(Prize.TBOX_TYPE _treasure_type, out uint _item_id, out uint _item_num)
	{
		_item_id = 0U;
		_item_num = 0U;
		ulong id = this.GetTboxEncountId(_treasure_type);
		GDSEncountConfig.ItemData tdata = GameDataManager.EncountConfig.LotItem(id);
		if (tdata.IsNull)
		{
			return false;
		}
		_item_id = tdata.item_id;
		_item_num = tdata.item_num;
		return true;
	}

	/// <summary>
	/// Each sound effect property looks up its ID by name on every access, and nothing caches the
	/// result.
	/// </summary>
	public static int SE_SHOUT
	{
		get
		{
			return GameDataManager.SoundData.SearchSEID("se_dug_shout");
		}
	}

	public static int SE_CLEAR_POPUP
	{
		get
		{
			return GameDataManager.SoundData.SearchSEID("se_dug_clear_pop");
		}
	}

	public static int SE_CLEAR_CHECK
	{
		get
		{
			return GameDataManager.SoundData.SearchSEID("se_dug_clear_check");
		}
	}

	/// <summary>
	/// Route clear shares the shout effect, so both properties return the same ID.
	/// </summary>
	public static int SE_ROUTE_CLEAR
	{
		get
		{
			return DungeonScript.SE_SHOUT;
		}
	}

	public static int SE_ROUTE_COMP
	{
		get
		{
			return GameDataManager.SoundData.SearchSEID("se_dug_route_comp");
		}
	}

	public static int SE_ROUTE_COMP_ALL
	{
		get
		{
			return GameDataManager.SoundData.SearchSEID("se_dug_route_clear");
		}
	}

	public static int SE_LANK_COMP
	{
		get
		{
			return GameDataManager.SoundData.SearchSEID("se_dug_rank_comp");
		}
	}

	public static int SE_NEXT_RANK_OPEN
	{
		get
		{
			return GameDataManager.SoundData.SearchSEID("se_dug_open_next_rank");
		}
	}

	/// <summary>
	/// Rank clear also returns the shout effect's ID.
	/// </summary>
	public static int SE_LANK_CLEAR
	{
		get
		{
			return DungeonScript.SE_SHOUT;
		}
	}

	public static int SE_BOSS_ROUTE
	{
		get
		{
			return GameDataManager.SoundData.SearchSEID("se_dug_select_boss");
		}
	}

	public static int SE_GOLD_ROUTE
	{
		get
		{
			return GameDataManager.SoundData.SearchSEID("se_dug_select_gold");
		}
	}

	public static int SE_LEVEL_ROUTE
	{
		get
		{
			return GameDataManager.SoundData.SearchSEID("se_dug_select_normal");
		}
	}

	public const float BLUR_WAIT_TIMING_RATE = 0.6f;

	public const float MOVE_TIME = 3f;

	public const float FLOOR_MOVE_ALPHA = 0.4f;

	public const string SMOKE_EFFECT = "eo000200";

	public const string MINE_EFFECT = "eo000300";

	public const string QUES_VANISH_EFFECT = "eo000700";

	public const string ARROW_EFFECT = "eo001900";

	public const string RANK_OPEN_EFFECT = "eo002100";

	public const int USE_COIN_NUM = 5;

	public const float RANK_NODE_OFS_Y = 101f;

	public const float RANK_NODE_COLL_Y = 110f;

	public const int RANK_LIST_VIEW_NUM = 6;

	public const uint MAP_ID_DAL_D = 1061100U;

	public const uint MAP_ID_DAL_U = 1061200U;

	/// <summary>
	/// Combined flag mask of the field camp and field sub-menu entries.
	/// </summary>
	public const MenuStateCtrl.MenuMask MENU_MASK = MenuStateCtrl.MenuMask.FieldCamp | MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal | MenuStateCtrl.MenuMask.FieldMenuSubShop | MenuStateCtrl.MenuMask.FieldMenuSubTicket | MenuStateCtrl.MenuMask.FieldMenuSubBanner;

	private const string STAR_NAME = "Star";

	private const string CAM_ANIME_FLOOR = "cam_floor";

	private const string CAM_ANIME_MOVE = "cam_move";

	[SerializeField]
	private float m_FadeTime = 0.25f;

	[SerializeField]
	private float m_MaskFadeTime = 0.25f;

	[SerializeField]
	private float m_SecEnemyEncountBlur = 1f;

	[SerializeField]
	private float m_SecEnemyEncountFade = 0.5f;

	/// <summary>
	/// Passed to FieldTreasureBox.Play as its blur duration when a box encounter starts.
	/// </summary>
	[SerializeField]
	private float m_SecTreasureEncountBlur = 1f;

	[SerializeField]
	private float m_ZoomInTime = 0.5f;

	[SerializeField]
	private float m_ZoomOutTime = 0.5f;

	[SerializeField]
	private float m_MaxZoomScale = 5f;

	[SerializeField]
	private float m_ZoomAlphaStartRate = 0.25f;

	[SerializeField]
	private Vector3 m_CameraOffsetPos = Vector3.zero;

	[SerializeField]
	private Vector3 m_CameraOffsetRot = Vector3.zero;

	[SerializeField]
	private Vector3 m_CameraParentOffsetPos = Vector3.zero;

	[SerializeField]
	private Vector3 m_CameraAngle = Vector3.zero;

	[SerializeField]
	private float m_CameraVierticalLimiteMax = 40f;

	[SerializeField]
	private float m_CameraVierticalLimiteMin = -11.5f;

	[SerializeField]
	private Vector2 m_CameraEndMoveRate = new Vector2(0.5f, 0.9f);

	[SerializeField]
	private float m_MoveFadeoutBeginRate = 0.7f;

	[SerializeField]
	private float m_MoveEndRateDiscover = 0.5f;

	[SerializeField]
	private float m_MoveEndDiscoverWait = 1f;

	[SerializeField]
	private float m_MoveTargetPosRate = 1f;

	[SerializeField]
	private float m_MoveCameraLerpRate = 0.1f;

	[SerializeField]
	private Vector3 m_BaseMoveFromPos = Vector3.zero;

	[SerializeField]
	private float m_BaseMoveRadius = 20f;

	[SerializeField]
	private float m_HauntTelopMove = 64f;

	[SerializeField]
	private float m_HauntTelopOffsetY = 100f;

	private const float m_grey_color = 0.4f;

	/// <summary>
	/// Hidden while the treasure box plays and shown again when a non-mimic box ends.
	/// </summary>
	[SerializeField]
	private GameObject m_MenuRoot;

	[SerializeField]
	private GameObject m_CommonRoot;

	[SerializeField]
	private GameObject m_BackRoot;

	[SerializeField]
	private GameObject m_SearchRoot;

	[SerializeField]
	private GameObject m_ClearSearchRoot;

	[SerializeField]
	private GameObject m_LankRoot;

	[SerializeField]
	private GameObject m_ItemListRoot;

	[SerializeField]
	private GameObject m_RouteNameRoot;

	[SerializeField]
	private GameObject m_BackCharaRoot;

	[SerializeField]
	private GameObject m_ReturnRoot;

	[SerializeField]
	private UIPanel m_LankBtnPanel;

	[SerializeField]
	private MenuCommonConveyor m_LankConveyor;

	[SerializeField]
	private GameObject m_LankScrollNull;

	[SerializeField]
	private UIPanel m_RankScrollBar;

	[SerializeField]
	private GameObject m_CharaRoot;

	[SerializeField]
	private GameObject m_SelectRoot;

	[SerializeField]
	private UIPanel m_BackPartsRoot;

	[SerializeField]
	private GameObject m_SearchBGRoot;

	[SerializeField]
	private GameObject m_SearchPartsRoot;

	[SerializeField]
	private UIPanel m_SelectPartsRoot;

	[SerializeField]
	private UIPanel m_RouteNamePartsRoot;

	[SerializeField]
	private GameObject m_CharaParent;

	[SerializeField]
	private GameObject m_PositionParent;

	[SerializeField]
	private Camera m_CharaCamera;

	[SerializeField]
	private Camera m_SearchCamera;

	[SerializeField]
	private UIAtlas m_DungeonCommonAtlas;

	[SerializeField]
	private UIAtlas m_DungeonCommon2Atlas;

	[SerializeField]
	private UIFont m_SkipStdFont;

	[SerializeField]
	private UIFont m_SkipBigFont;

	[SerializeField]
	private UIFont m_KafuTechnoStdFont;

	[SerializeField]
	private UIFont m_SkipStdFontSpacingY_5;

	[SerializeField]
	private UIFont m_SkipStdFontSpacingY_8;

	[SerializeField]
	private MenuMovePlayer m_Player;

	[SerializeField]
	private UISprite m_PlayerSprite;

	[SerializeField]
	private TweenPosition m_TweenCourse;

	[SerializeField]
	private UIAtlas m_TelopAtlas;

	[SerializeField]
	private DungeonLankButton m_PrefabBtnLank;

	[SerializeField]
	private TweenScale m_TweenMinePopupScale;

	[SerializeField]
	private GameObject m_LankClearNull;

	[SerializeField]
	private UISprite m_LankClearSprite;

	[SerializeField]
	private DungeonTelop m_ClearTelop;

	[SerializeField]
	private Camera m_BackCamera;

	[SerializeField]
	private UIAtlas m_CommonAtlas;

	[SerializeField]
	private GameObject m_CameraLook;

	[SerializeField]
	private float m_CameraVierticalDefault;

	[SerializeField]
	private GameObject m_CameraParent;

	[SerializeField]
	private DungeonFloorIcon m_FloorIconTemplate;

	[SerializeField]
	private GameObject[] m_MoveTargetList;

	[SerializeField]
	private GameObject m_CharaMenuRoot;

	[SerializeField]
	private UIPanel m_ArrowPanel;

	[SerializeField]
	private DungeonMineSelect m_DungeonMineSelect;

	[SerializeField]
	private DungeonMineSearch m_DungeonMineSearch;

	[SerializeField]
	private DungeonMineStatus m_DungeonMineStatus;

	[SerializeField]
	private DungeonMineMessage m_DungeonMineMessage;

	[SerializeField]
	private UIPanel m_DungeonMineFade;

	[SerializeField]
	private DungeonPlace m_DungeonPlace;

	[SerializeField]
	private Vector3[] m_BaseMoveToPosList;

	[SerializeField]
	private UISprite[] m_MovePointArrows;

	[SerializeField]
	private Collider[] m_MovePointArrowsCollider;

	[SerializeField]
	private DungeonScript.LoopFloorParam m_loopFloorParam;

	[SerializeField]
	private GameObject m_soundSetLoader;

	[SerializeField]
	private DungeonEventIconRoot m_EventIconRoot;

	[SerializeField]
	private DungeonPerfectComp m_PerfectComp;

	[SerializeField]
	private GameObject m_PlayerAnime;

	[SerializeField]
	private UIPanel m_CommonPanel;

	[SerializeField]
	private BoxCollider m_CommonTouchGuard;

	[SerializeField]
	private GameObject m_ReturnButtonNull;

	[SerializeField]
	private GameObject m_ReturnWindowNull;

	[SerializeField]
	private UIPanel m_LotPanel;

	[SerializeField]
	private DungeonLotLoader m_LotLoader;

	private MenuBug m_bug;

	private MenuTouchWaitWindow m_touch_wait_win;

	private MenuYesNoWindow m_yes_no_win;

	/// <summary>
	/// Saved as ContinueDungeonId when leaving with Continue.
	/// </summary>
	private uint m_cur_map_id = 1011100U;

	private UIAtlas m_dungeon_atlas;

	private DungeonScript.CourseInfo[] m_course_list;

	private Dictionary<string, DungeonScript.CourseInfo> m_course_table = new Dictionary<string, DungeonScript.CourseInfo>();

	private Dictionary<byte, DungeonScript.RankInfo> m_rank_table = new Dictionary<byte, DungeonScript.RankInfo>();

	/// <summary>
	/// CheckAndWaitRun uses this to revert the course point or reset the current point after a
	/// failed encounter request.
	/// </summary>
	private DungeonState m_dug_state;

	private GameObject m_clear_popup;

	private GameObject m_appear_popup;

	private TweenScale m_tween_popup;

	private TweenPosition m_tween_idle;

	/// <summary>
	/// Runs the network and treasure box coroutines. Callers wait on callback flags or poll a
	/// handle with IsExist.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();

	private int m_save_coin_num = -1;

	private int m_reserve_show_cleared_course = -1;

	/// <summary>
	/// Receives the SetVisibleMenu event when the give-up request fails.
	/// </summary>
	private MainMenuLoopController m_controller = new MainMenuLoopController();

	private DungeonLoopRank m_loop_rank = new DungeonLoopRank();

	private DungeonLoopCourse m_loop_course = new DungeonLoopCourse();

	private DungeonLoopFloor m_loop_floor = new DungeonLoopFloor();

	private int m_temp_clear_rank = -1;

	private int m_temp_clear_countup = -1;

	private int m_temp_select_rank = -1;

	/// <summary>
	/// Read in order by CheckEvent and GetEvent, so the first match wins.
	/// </summary>
	private DungeonScript.EncountEvent[] m_event_list;

	private UIAtlas m_select_atlas;

	private UIAtlas m_search_atlas;

	private Net.ApiCommonData.GatherEncountInfo m_gather_info = default(Net.ApiCommonData.GatherEncountInfo);

	private bool m_is_started;

	private bool m_is_load_finished;

	private bool m_is_rank_clear;

	private GDSMapConfig m_map_config;

	private GDSMapConfig.MapBase m_cur_map;

	private bool m_is_scene_end;

	private GameObject m_camera_anime;

	private GameObject m_map;

	private float m_cam_move_speed;

	private float m_move_time;

	private bool m_is_moving;

	private bool m_is_boss_cleared;

	private MenuCommonItemTable m_item_table_win;

	private MenuStaminaWindow m_heal_stamina_window;

	private FieldMenuSub m_field_menu_sub;

	private bool m_is_resume_loop;

	private GameObject m_route_door_res;

	private GameObject m_haunt_add_res;

	private GameObject m_haunt_add_instance;

	private DungeonScript.PreBossBattleEventInfo m_pre_boss_battle_evt_info;

	private BattleEncounterStoredAction.ResponseParam_battle_info m_battle_info;

	private bool m_net_recive_encount_end;

	private bool m_net_recive_encount_ok;

	/// <summary>
	/// Starts at -1 cast to the error code type.
	/// </summary>
	private NetErrorCode.ErrorCode m_net_recive_err = (NetErrorCode.ErrorCode)(-1);

	private string m_main_map_id = string.Empty;

	private GameDataStoredAction.ResponseParam_get_gamedata_by_name m_sync_res_prog;

	private GameDataStoredAction.ResponseParam_get_gamedata_by_field m_sync_res_dug;

	private DungeonScript.EncountEventType m_sel_enc_event;

	private bool m_is_rank_clear_skip_flag;

	private DungeonScript.ReturnType m_return_type;

	/// <summary>
	/// Set up by SetupTreasureParam and passed to FieldTreasureBox.Initialize in
	/// ToTreasureBoxEncout.
	/// </summary>
	private FieldTreasureBox.SetupParam m_treasure_param = new FieldTreasureBox.SetupParam();

	/// <summary>
	/// Set up by SetupTreasureParam and passed to FieldTreasureBox.Play together with the treasure
	/// blur time.
	/// </summary>
	private TrapRoulette.RequestParam m_request_param = new TrapRoulette.RequestParam();

	private float m_lot_panel_alpha;
}
