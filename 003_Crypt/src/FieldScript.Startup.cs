/*
 * Builds the field map screen and keeps it in step as it is enabled and disabled. Start is a long
 * coroutine that begins data, asset and network loads in parallel, waits for each of them, then
 * builds the map, buttons, route search and point states, and queues field events. UpdatePointLock
 * and UpdateFieldObject read flag and config state to lock buttons and hide closed field objects.
 * OnEnable and OnDisable resume or pause per-player objects and refresh the map after Start has
 * set m_is_started, which also controls whether OnEnable rebuilds NPC points.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Net;
using Common;

public partial class FieldScript : MenuManagerBase {

	/// <summary>
	/// Start yields often, so any field it assigns may still be null to other code until
	/// m_is_started is set at the very end.
	/// </summary>
	private IEnumerator Start()
	{
		bool expected_win = true;
		// Both flags are read once here, so a flag change during startup does not change the
		// branches taken below.
		bool world_shuffle = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(2912012696u);
		bool grand_boss_open = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(1971009204u, true);
		GameManager.DisableUIControl();
		bool is_wait_ticket = true;
		bool is_wait_get_player_name = true;
		GrandBossStoredAction.ResponseParam_ticket_list res_ticket_list = null;
		// The ticket list is requested only when both flags are set. Otherwise the wait flags are
		// cleared at once, so the wait further down ends immediately.
		if (world_shuffle && grand_boss_open) {
			// The callback clears both wait flags, so the wait further down ends when the request
			// answers, whether it succeeded or not.
			CoroutineInstance.StartCoroutine(MenuGameDataUtil.RequestGrandBossTicketList(delegate(bool is_success, GrandBossStoredAction.ResponseParam_ticket_list res) {
				is_wait_ticket = false;
				res_ticket_list = res;
				is_wait_get_player_name = false;
			}));
		}
		else {
			is_wait_ticket = false;
			is_wait_get_player_name = false;
		}
		if (world_shuffle) {
			CoroutineInstance.StartCoroutine(RequestWorldShuffleInfo());
		}
		LoadEffect();
		// Only the handle is kept here. The texture is taken after the player build finishes, so
		// the load overlaps the work in between.
		int bg_hdl = AssetLoader.LoadRequest("Menu/FieldBG/bg_world_color_comp.png", null, 10);
		SceneLauncher launcher = UnityEngine.Object.FindObjectOfType(typeof(SceneLauncher)) as SceneLauncher;
		if (launcher != null) {
			// Menu objects are not created until the scene launcher reports it has loaded. If
			// there is no launcher, there is no wait.
			while (!launcher.IsLoaded) {
				yield return null;
			}
		}
		if (!MenuMainStatus.IsExistInstance) {
			MenuResourceManager.CreateGameObject("MainStatus");
		}
		else {
			MenuMainStatus.EnableMenu();
		}
		m_map_point = GameDataManager.MapPoint;
		m_map_config = GameDataManager.MapConfig;
		m_field_config = GameDataManager.FieldConfig;
		// An empty point list means no field data is loaded yet. The field base with id 1 is then
		// loaded as the default, and the turtle race is turned on for this visit.
		if (m_map_point.PointList.Length == 0) {
			GameDataManager.MakePathExt ext = new GameDataManager.MakePathExt();
			GDSMapConfig.FieldBase field_base = GameDataManager.MapConfig.SearchFieldBase(1u);
			if (field_base != null) {
				ext.field_id = field_base.id;
				ext.field_file = field_base.file_name;
			}
			GameDataManager.LoadGameData(GameDataManager.DataType.MapPoint, ext);
			GameDataManager.LoadGameData(GameDataManager.DataType.FieldConfig, ext);
			GameDataManager.LoadGameData(GameDataManager.DataType.AreaConfig, ext);
			GameDataManager.LoadGameData(GameDataManager.DataType.TurtleRace, ext);
			while (GameDataManager.IsLoadingGameData) {
				yield return null;
			}
			m_is_turtle_race = true;
		}
		// This stays -1 unless the turtle race is on. It is read only inside the matching
		// m_is_turtle_race block below.
		int trutle_race_hdl = -1;
		if (m_is_turtle_race) {
			trutle_race_hdl = AssetLoader.LoadRequest("Model/Item/kame_r01/kame_r01.prefab", null, 10);
			MenuResourceManager.LoadResource("FieldTurtleRace");
		}
		bool is_fo_eff_end = false;
		bool is_fo_menu_end = false;
		// Both field-object loads run alongside the setup below. Their flags are awaited before
		// BuildMap, which needs their results.
		CoroutineInstance.StartCoroutine(LoadFieldObjectEffect(delegate {
			is_fo_eff_end = true;
		}));
		CoroutineInstance.StartCoroutine(LoadFieldObjectModel(delegate {
			is_fo_menu_end = true;
		}));
		// The pop-up windows are parented to this object's parent, not to this object, so they sit
		// beside the field as siblings.
		m_yes_no_win = MenuResourceManager.CreateGameObject("YesNoWindow").GetComponent<MenuYesNoWindow>();
		m_yes_no_win.transform.parent = base.transform.parent;
		m_touch_wait_window = MenuResourceManager.CreateGameObject("TouchWaitWindow").GetComponent<MenuTouchWaitWindow>();
		m_touch_wait_window.transform.parent = base.transform.parent;
		GameObject HealStaminaWindow = MenuResourceManager.CreateGameObject("HealStaminaWindow");
		if (HealStaminaWindow != null) {
			HealStaminaWindow.transform.parent = base.transform.parent;
			m_stamina_window = HealStaminaWindow.GetComponent<MenuStaminaWindow>();
			m_stamina_window.Setup(MenuStaminaWindow.MESSAGE_TYPE.NORMAL);
			m_stamina_window.SetDepth(MenuStaminaWindow.Depth.Field);
			m_stamina_window.Hide();
		}
		m_bug = MenuResourceManager.CreateGameObject("MenuBug").GetComponent<MenuBug>();
		if (m_bug != null) {
			m_bug.transform.parent = base.transform.parent;
			m_bug.EnableSetting = (MenuBug.EnableMenu)65487;
		}
		m_field_menu_sub = MenuResourceManager.CreateGameObject<FieldMenuSub>("FieldMenuSub");
		Common.Utility.ResetTransform(m_field_menu_sub.transform, m_FieldMenuSubParent.transform);
		m_field_menu_sub.Mode = FieldMenuSub.MenuMode.Field;
		m_field_menu_sub.OnBattleSearch = OnSearchEncount;
		m_field_menu_sub.OnTicketMenu = OnTicketClick;
		m_field_menu_sub.StaminaWindow = m_stamina_window;
		m_field_menu_sub.OnReturnDungeon = OnReturnDungeon;
		MenuBoost.SetPreset(MenuBoost.Preset.Field);
		m_FieldMenu.ResumeMenu = MenuResourceManager.CreateGameObject<FieldResumeMenu>("ResumeMenu");
		Common.Utility.ResetTransform(m_FieldMenu.ResumeMenu.transform, m_FieldMenu.transform);
		m_FieldMenu.ResumeMenu.transform.localPosition = new Vector3(0f, 20f);
		m_FieldMenu.ResumeMenu.gameObject.SetActive(value: false);
		m_field_menu_sub.ResumeMenu = m_FieldMenu.ResumeMenu.gameObject;
		if (MapManager.GetMainMap() == null) {
			MapManager.CreateMainMap("mf00010");
		}
		else {
			MapManager.GetMainMap().SetActive(false);
		}
		m_move_player = MenuResourceManager.CreateGameObject("MapPlayer").GetComponent<MenuMovePlayer>();
		Common.Utility.ChangeParent(m_move_player.transform, m_MovePlayerParent.transform);
		bool is_build_end = false;
		// The callback only sets a local flag. The loop below holds startup until the player model
		// has finished building.
		m_move_player.BuildEndFunc = delegate {
			is_build_end = true;
		};
		while (!is_build_end) {
			yield return null;
		}
		while (!AssetLoader.IsDone(bg_hdl)) {
			yield return null;
		}
		m_MapTexture.mainTexture = AssetLoader.GetAsset<Texture2D>(bg_hdl);
		// The texture has already been taken from the handle, so the handle is deleted right away.
		AssetLoader.Delete(bg_hdl);
		if (m_is_turtle_race) {
			while (!AssetLoader.IsDone(trutle_race_hdl)) {
				yield return null;
			}
			while (!MenuResourceManager.IsLoadedResource("FieldTurtleRace")) {
				yield return null;
			}
			m_turtle_race_anime = AssetLoader.GetAsset<GameObject>(trutle_race_hdl);
			AssetLoader.Delete(trutle_race_hdl);
			m_turtle_race = MenuResourceManager.CreateGameObject<FieldTurtleRace>("FieldTurtleRace");
			// The prefab resource is released once its one instance exists. A second
			// CreateGameObject for it would need another LoadResource.
			MenuResourceManager.RemoveResource("FieldTurtleRace");
			Common.Utility.ResetTransform(m_turtle_race.transform, m_MapItemObjectNull.transform);
			m_turtle_race.gameObject.layer = m_MapItemObjectNull.layer;
			m_turtle_race.transform.localPosition = new Vector3(1024f, -768f);
			GDDPlayerData.TurtleRace turtle = PlayDataManager.PlayerData.Turtle;
			// Saved race ids start at 1 and the setup takes 0-based indexes. For example,
			// sel_1st_id 3 becomes index 2.
			int[] sel_no = new int[2] {
				(int)turtle.sel_1st_id - 1,
				(int)turtle.sel_2nd_id - 1
			};
			int[] ret_no = new int[2] {
				(int)turtle.win_1st_id - 1,
				(int)turtle.win_2nd_id - 1
			};
			DateTime begin_time = turtle.betted_time;
			m_turtle_race.Setup(GameDataManager.TurtleRace, m_turtle_race_anime, begin_time, sel_no, ret_no);
		}
		m_light_set1 = MenuResourceManager.CreateGameObject("FieldLightSet_1");
		m_light_set1.transform.parent = base.transform.parent;
		m_light_set1.SetActive(value: false);
		m_light_set2 = MenuResourceManager.CreateGameObject("FieldLightSet_2");
		m_light_set2.transform.parent = base.transform.parent;
		GameObject cloud = MenuResourceManager.CreateGameObject("bg_world_windmill");
		Common.Utility.ChangeParent(cloud.transform, m_WorldCloudParent.transform);
		GameObject field_effect = MenuResourceManager.CreateGameObject("FieldEffect");
		Common.Utility.ChangeParent(field_effect.transform, m_FieldEffectParent.transform);
		m_FieldMenu.ResumeMenu.DestPlace.Sync3DCamera = m_CharaCamera;
		m_FieldMenu.ResumeMenu.DestPlace.SyncPosition = m_move_player.transform;
		Common.Enumerator.RunEnumerator(Common.Enumerator.WidgetFade<UIWidget>(m_MessageWindow, 0f, 0f));
		m_MessageWindow.SetActive(value: false);
		while (!EffectManager.IsLoadedResource(EFF_PICK_ITEM_ICON)) {
			yield return null;
		}
		while (!is_fo_eff_end || !is_fo_menu_end) {
			yield return null;
		}
		// BuildMap runs only after the pick-item effect and both field-object loads are done.
		BuildMap();
		m_PlaceNameLabel.text = GameDataManager.SystemText.SearchTextString(m_cur_map_id, 0);
		if (m_MapObjectNull != null) {
			m_field_buttons = m_MapObjectNull.GetComponentsInChildren<FieldButton>();
			if (m_field_buttons != null) {
				m_button_hash_list = new Dictionary<string, FieldButton>();
				foreach (FieldButton field_button in m_field_buttons) {
					// Buttons are keyed by GameObject name. A repeated name makes Dictionary.Add
					// throw and stops the coroutine.
					m_button_hash_list.Add(field_button.name, field_button);
				}
			}
		}
		UpdatePointLock();
		if (DebugParam.IsTrial) {
			foreach (string place_id in PlayDataManager.GetPlaceLockList()) {
				// Every id in the lock list must match a button name, or the dictionary indexer
				// throws KeyNotFoundException.
				FieldButton button = m_button_hash_list[place_id];
				if (button.LockSprite == null) {
					button.CreateLockIcon(m_FieldAtlas, GDSDungeonCommon.RANK_LOCK_TYPE.FRAME);
				}
			}
		}
		if (m_field_buttons != null) {
			List<string> button_key_list = new List<string>();
			foreach (FieldButton button in m_field_buttons) {
				button_key_list.Add(button.name);
			}
			// Route search nodes are the button names. The two callbacks decide which nodes can be
			// used and which are linked.
			m_search = new RouteSearch<string>(button_key_list.ToArray());
			m_search.CheckEnableFunc = RouteCheckEnable;
			m_search.CheckConnectFunc = RouteCheckConnect;
		}
		if (m_MapObjectNull != null) {
			// FieldIcon objects are found by tag across the whole scene and destroyed before new
			// icons are made.
			GameObject[] fieldIconList = GameObject.FindGameObjectsWithTag("FieldIcon");
			if (fieldIconList != null) {
				for (int i = 0; i < fieldIconList.Length; i++) {
					UnityEngine.Object.Destroy(fieldIconList[i]);
				}
			}
		}
		// The table is rebuilt from the point list each time, with every point unvisited. Only the
		// start point is marked visited below.
		m_point_state_table.Clear();
		GDSMapPoint.Point[] pointList = m_map_point.PointList;
		foreach (GDSMapPoint.Point point in pointList) {
			PointState state = new PointState {
				m_id = point.m_name,
				m_is_visit = false
			};
			m_point_state_table.Add(state.m_id, state);
		}
		if (m_StartNull != null) {
			SetNowPoint(m_StartNull.GetComponent<FieldButton>());
			m_target_button = m_now_button;
		}
		// In the delayed case the field BGM is started and paused at once, and the flag is cleared
		// so that this happens only once.
		if (IsDelayBGM) {
			SoundUtil.PlayBGM("bgm_field");
			SoundManager.PauseBGM(true, 0f);
			IsDelayBGM = false;
		}
		else {
			SoundUtil.PlayBGM("bgm_field");
		}
		if (m_MapScaller != null) {
			m_MapScaller.SetScale(m_MapScaller.NowScale);
		}
		if (m_now_button != null && m_move_player != null) {
			m_move_player.transform.localPosition = m_now_button.transform.localPosition;
		}
		UpdateAroundButton();
		UpdateArrowObject();
		CreateLineObject();
		if (m_now_button != null) {
			// The start point is marked visited before UpdatePointStateAll so that the full state
			// pass includes it.
			SetPointVisited(m_now_button.name, false, false);
		}
		UpdatePointStateAll();
		UpdateMapIcon(true);
		if (world_shuffle) {
			CoroutineInstance.StartCoroutine(CreateWorldShufflePoint());
		}
		if (PlayDataManager.PlayerData.IsRide) {
			m_move_player.DetachRideChara();
			m_move_player.AttachRideChara(PlayDataManager.PlayerData.MountItem);
		}
		// This waits for the world-shuffle point coroutine and for any ride model still loading.
		while (!m_is_create_world_shuffle_point) {
			yield return null;
		}
		while (m_move_player.IsLoadAttachRideChara) {
			yield return null;
		}
		// The ticket list is applied only after the wait, because res_ticket_list is set only by
		// the request callback.
		while (is_wait_ticket || is_wait_get_player_name) {
			yield return null;
		}
		if (res_ticket_list != null && res_ticket_list.is_ok) {
			PlayDataManager.PlayerData.SetGrandBossTicketList(res_ticket_list.tickets);
		}
		// The ticket button follows the stored list, so a failed request leaves whatever list the
		// player data already holds.
		if (PlayDataManager.PlayerData.GrandBossTicketList != null && PlayDataManager.PlayerData.GrandBossTicketList.Length != 0) {
			m_field_menu_sub.IsEnableTicket = true;
		}
		else {
			m_field_menu_sub.IsEnableTicket = false;
		}
		if (PlayDataManager.PlayerData.IsExistNewGrandBossTicket) {
			FieldEvent.AddEvent(new FieldEventGrandBossTicket(this));
		}
		// Events are queued in call order: new-ticket notice, menu event, lose talk, then the
		// map-visit phase update, and a grand boss win event last if one is queued.
		FieldEvent.AddEvent(new FieldEventMenuEvent());
		bool is_lose_talk = false;
		// A lose talk turns off the start fade-in and also suppresses the low-stamina tutorial
		// text below.
		if (PlayDataManager.PlayerData.IsEnableLoseTalk) {
			FieldEvent.AddEvent(new FieldEventBattleLose());
			m_is_start_fadein = false;
			is_lose_talk = true;
		}
		FieldEvent.AddEvent(new FieldEventUpdatePhase(GDSQuestConfig.PPS_TYPE.MAP_VISIT, PlayDataManager.PlayerData.CurFieldID));
		m_TweenRoadAlpha.Play();
		GameObject light = GameObject.Find("Directional light");
		if (light != null) {
			m_light_data = light.GetComponent<LightData>();
			EditChara chara = m_move_player.GetComponentInChildren<EditChara>();
			if (m_light_data != null && chara != null) {
				chara.UpdateLight(m_light_data);
			}
		}
		ResetViewPos();
		m_move_player.IsUseIdleMotion = true;
		TrialReset.FadeIn();
		m_FieldMenu.SetupMenu();
		m_FieldMenu.SetActiveWorldShuffleMenu(world_shuffle);
		if (PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT && !is_lose_talk) {
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
		}
		if (m_stamina_window != null) {
			GDDPlayerData data = PlayDataManager.PlayerData;
			// The stamina window is shown only when the player cannot pay the stamina cost of a
			// field battle.
			if (!data.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point)) {
				m_stamina_window.Show();
			}
			else {
				m_stamina_window.Hide();
			}
		}
		if (PlayDataManager.NetworkSystemData.chrgStatusUp) {
			// The saved flag is cleared before the upgrade card shows, so the card appears only
			// once. It goes from the previous status card value to the current one.
			PlayDataManager.NetworkSystemData.SaveChargeStatusUp(false);
			GameManager.ShowUpgradeStatusCard(PlayDataManager.PlayerData.StatusCard - 1, PlayDataManager.PlayerData.StatusCard);
		}
		// Because expected_win is true, this is true exactly when the previous and current win
		// flags differ. For example, prev false and current true fires the event, and both flags
		// are then set to true so it does not fire again.
		if (PlayDataManager.PlayerData.IsPrevGrandBossWin ^ (PlayDataManager.PlayerData.IsGrandBossWin == expected_win)) {
			PlayDataManager.PlayerData.IsPrevGrandBossWin = true;
			PlayDataManager.PlayerData.IsGrandBossWin = true;
			FieldEvent.AddEvent(new FieldEventGrandBossWin(this, m_touch_wait_window));
		}
		// OnEnable reads this flag to decide whether to re-create NPC points and reset map
		// objects.
		m_is_started = true;
	}

	/// <summary>
	/// Each config point is checked against its lock CRCs in order, skipping zero entries. The
	/// first CRC whose flag is unset locks the button with that entry's lock type and stops the
	/// loop. A set flag can still lock the button when the linked map is not open, and then the
	/// type stays FRAME. Points with no non-zero CRC end up unlocked. Each point id must be a key
	/// in m_button_hash_list.
	/// </summary>
	public void UpdatePointLock()
	{
		foreach (GDSFieldConfig.Point pt in m_field_config.PointList) {
			FieldButton button = m_button_hash_list[pt.id];
			bool is_lock = false;
			for (int i = 0; i < pt.lock_local_bit_crc.Length; i++) {
				if (pt.lock_local_bit_crc[i] <= 0) {
					continue;
				}
				GDSDungeonCommon.RANK_LOCK_TYPE lock_type = GDSDungeonCommon.RANK_LOCK_TYPE.FRAME;
				is_lock = !PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(pt.lock_local_bit_crc[i], true);
				if (!is_lock) {
					GDSFieldConfig.Place place = m_field_config.SearchPlace(pt.id);
					if (place != null) {
						GDSMapConfig.MapBase mapBase = m_map_config.SearchMapBase(place.map_id);
						if (mapBase != null) {
							is_lock = !mapBase.IsOpen();
						}
					}
				}
				else {
					lock_type = (GDSDungeonCommon.RANK_LOCK_TYPE)pt.lock_type[i];
				}
				// This is written on every checked CRC, so the last one checked decides
				// IsVisitLock when none of them locks the button.
				button.IsVisitLock = is_lock;
				if (is_lock) {
					button.CreateLockIcon(m_FieldAtlas, lock_type);
					break;
				}
			}
			// Only unlocked buttons are reset to Normal and lose their lock icon. Locked buttons
			// keep whatever Attr they had before.
			if (!is_lock) {
				button.Attr = FieldButton.Attribute.Normal;
				button.DeleteLockIcon();
			}
		}
	}

	/// <summary>
	/// Field objects whose open condition now fails have their icon, name plate, plate target and
	/// effect hidden. They are then removed from m_field_obj_info and from the name plate lookup.
	/// </summary>
	public void UpdateFieldObject()
	{
		List<uint> remove_keys = new List<uint>();
		foreach (KeyValuePair<uint, FieldObjectInfo> kvp in m_field_obj_info) {
			FieldObjectInfo fio_info = kvp.Value;
			if (fio_info != null && !fio_info.field_obj_cfg.GetOpenCond()) {
				if (fio_info.icon_obj != null) {
					fio_info.icon_obj.SetActive(value: false);
				}
				if (fio_info.name_plate_obj != null) {
					FieldNamePlate fnp = fio_info.name_plate_obj.GetComponent<FieldNamePlate>();
					if (fnp != null && fnp.SyncToTrans != null) {
						fnp.SyncToTrans.gameObject.SetActive(value: false);
					}
					m_name_plate_hash_list.Remove(fio_info.name_plate_obj.name);
					fio_info.name_plate_obj.SetActive(value: false);
				}
				if (fio_info.eff_obj != null) {
					fio_info.eff_obj.SetActive(value: false);
				}
				remove_keys.Add(kvp.Key);
			}
		}
		// Keys are removed after the loop, because removing from a Dictionary while enumerating it
		// throws InvalidOperationException.
		foreach (uint item in remove_keys) {
			m_field_obj_info.Remove(item);
		}
	}

	private void OnEnable()
	{
		m_FieldMenu.OnEnableResumeMenu();
		if (m_player_hash_list != null) {
			foreach (KeyValuePair<string, FieldPlayerData> kvp in m_player_hash_list) {
				FieldPlayerData player_data = kvp.Value;
				if (player_data == null) {
					continue;
				}
				player_data.Resume();
			}
		}
		else if (m_is_started) {
			// NPC points are re-created up to three. For example, one existing icon gives two new
			// points, and a null array gives three.
			int current_amount = (m_field_npc_icons != null) ? m_field_npc_icons.Length : 0;
			int re_create_amount = 3 - current_amount;
			CoroutineInstance.StartCoroutine(CreateFieldPlayerPoint(re_create_amount, true));
		}
		if (m_move_player != null) {
			if (m_move_player.IsPlayerBuilding) {
				m_move_player.UpdatePlayerChara();
			}
			// The ride model is rebuilt only when its type no longer matches the saved ride type.
			// It is only detached when the player is not riding.
			if (m_move_player.RideObjectType != PlayDataManager.PlayerData.RideType) {
				if (!PlayDataManager.PlayerData.IsRide) {
					m_move_player.DetachRideChara();
				}
				else {
					m_move_player.DetachRideChara();
					m_move_player.AttachRideChara(PlayDataManager.PlayerData.MountItem);
				}
			}
		}
		if (m_is_started && !m_is_place_event_running) {
			IEnumerator rmo_handle = ResetMapObject();
			// The first step of ResetMapObject runs right away here. The rest goes to the
			// coroutine runner only if it yielded.
			if (rmo_handle.MoveNext()) {
				CoroutineInstance.StartCoroutine(rmo_handle);
			}
		}
		if (m_field_item_icons != null) {
			foreach (FieldItemIcon fieldItemIcon in m_field_item_icons) {
				if (!(fieldItemIcon == null)) {
					fieldItemIcon.UpdateQuestIcon();
				}
			}
		}
	}

	/// <summary>
	/// Only players that are active in the hierarchy are paused. OnEnable resumes every non-null
	/// entry.
	/// </summary>
	private void OnDisable()
	{
		if (m_player_hash_list != null) {
			foreach (KeyValuePair<string, FieldPlayerData> kvp in m_player_hash_list) {
				FieldPlayerData player_data = kvp.Value;
				if (!(player_data == null) && player_data.gameObject.activeInHierarchy) {
					player_data.Pause();
				}
			}
		}
	}
}
