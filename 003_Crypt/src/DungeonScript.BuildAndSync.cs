/*
 * Builds the dungeon menu's rank list, search field and course select screens, and syncs rank and
 * route state with the server. BuildRank makes one button per open rank in m_rank_table and
 * RankEnd destroys them again. BuildSelect records the chosen rank in m_temp_select_rank so the
 * next BuildRank can scroll to it. Each sync pairs a Begin method, which registers a NetTask and
 * returns its handle or -1, with a coroutine that waits on that handle; a wrapper waits on a flag
 * set by the End callback. StartRouteCleared chains the post-route steps and ends in
 * SearchClearCheck, which reads m_is_boss_cleared as set by UpdateRouteCleared.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Common;

public partial class DungeonScript : MenuManagerBase
{
	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so m_rank_table must be empty when this runs;
	/// RankEnd is what empties it between builds.
	/// </summary>
	public void BuildRank()
	{
		NoticeBanner.SetBaseText(NoticeBanner.MsgType.DungeonRank);
		PlayDataManager.IsQuestStatusChangeMenu = false;
		GDSDungeonConfig dug_cfg = GameDataManager.DungeonConfig;
		DungeonState.Rank[] rank_list = m_dug_state.RankList;
		// The lot panel is shown only while the dungeon state reports the lot as open.
		Common.Utility.SetActive(m_LotPanel, m_dug_state.IsOpenLot());

		List<DungeonLankButton> btn_list = new List<DungeonLankButton>();
		// Maps rank id to the quest markers for ranks that still have unfinished quest purposes on
		// this map.
		Dictionary<byte, DungeonLankButton.Flag> flag_list = GetQuestFlagList();
		for (int i = 0; i < rank_list.Length; i++)
		{
			GDSDungeonConfig.Rank rank_cfg = dug_cfg.SearchRank(rank_list[i].Id);
			// A rank missing from config or failing its open condition gets no button and never
			// enters m_rank_table, so it also takes no part in sorting, focus or background
			// colouring.
			if (rank_cfg == null || !rank_cfg.GetOpenCond())
			{
				continue;
			}
			DungeonLankButton btn = Instantiate(m_PrefabBtnLank) as DungeonLankButton;
			btn.gameObject.name = rank_cfg.id.ToString();
			Common.Utility.SetActive(btn, true);
			DungeonLankButton.Flag flag = DungeonLankButton.Flag.None;
			if (flag_list.ContainsKey(rank_cfg.id))
			{
				flag = flag_list[rank_cfg.id];
			}
			btn.Setup(gameObject, rank_cfg, rank_list[i], flag, m_cur_map_id);
			// The clone is parented beside the prefab template so that it shares the template's
			// container.
			Common.Utility.ResetTransform(btn.transform, m_PrefabBtnLank.transform.parent);
			RankInfo info = new RankInfo();
			info.m_id = rank_cfg.id;
			info.m_btn = btn;
			info.m_lock = btn.RankLock;
			m_rank_table.Add(rank_cfg.id, info);
			btn_list.Add(btn);
		}

		RankInfo[] rank_ary = new RankInfo[m_rank_table.Count];
		m_rank_table.Values.CopyTo(rank_ary, 0);
		List<RankInfo> sorted = new List<RankInfo>(rank_ary);
		// Ranks with the higher is_event value sort first because y is compared against x, and
		// ties sort by ascending lv. For example, event lv5, normal lv1 and normal lv3 come out as
		// event lv5, normal lv1, normal lv3.
		sorted.Sort((RankInfo x, RankInfo y) =>
		{
			GDSDungeonConfig.Rank x_cfg = dug_cfg.SearchRank(x.m_id);
			GDSDungeonConfig.Rank y_cfg = dug_cfg.SearchRank(y.m_id);
			int result = y_cfg.is_event.CompareTo(x_cfg.is_event);
			if (result != 0)
			{
				return result;
			}
			return x_cfg.lv.CompareTo(y_cfg.lv);
		});

		int focus_index = -1;
		// The focus is the highest sorted index matched by the selected, cleared or count-up rank
		// id. Each id is cast to byte before comparing, so an unset -1 casts to 255.
		if (m_temp_clear_rank >= 0 || m_temp_clear_countup >= 0 || m_temp_select_rank >= 0)
		{
			for (int i = 0; i < sorted.Count; i++)
			{
				if (sorted[i].m_id == (byte)m_temp_select_rank)
				{
					focus_index = Mathf.Max(focus_index, i);
				}
				else if (sorted[i].m_id == (byte)m_temp_clear_rank)
				{
					focus_index = Mathf.Max(focus_index, i);
				}
				else if (sorted[i].m_id == (byte)m_temp_clear_countup)
				{
					focus_index = Mathf.Max(focus_index, i);
				}
			}
		}
		// The selected rank is consumed here, so it drives the focus for one build only.
		m_temp_select_rank = -1;

		// The scroll bar is shown only for more than six ranks, which matches the six-row window
		// used by the scroll maths below.
		Common.Utility.SetActive(m_RankScrollBar, m_rank_table.Count > 6);
		m_LankConveyor.Reset(false, false);
		// This puts the focused row at the bottom of a six-row window. For focus 7 and no
		// count-up, scroll_index = 7 - 6 + 1 = 2, so the panel shifts by 2 * RANK_NODE_COLL_Y. A
		// pending count-up adds one row. A focus below 5 keeps the list at the top.
		if (focus_index >= 5)
		{
			int countup_offset = m_temp_clear_countup >= 0 ? 1 : 0;
			int scroll_index = Mathf.Min(focus_index - 6 + 1 + countup_offset, sorted.Count - 1);
			m_LankConveyor.m_PanelPosOnVirtualArea = Vector2.up * (RANK_NODE_COLL_Y * scroll_index);
		}
		else
		{
			m_LankConveyor.m_PanelPosOnVirtualArea = Vector2.zero;
		}
		m_LankConveyor.m_PanelPosOnVirtualAreaLast = m_LankConveyor.m_PanelPosOnVirtualArea;
		// The conveyor gets one placeholder child per index, named with three digits (index 7
		// becomes "007"). The remove callback destroys only that child's first child.
		m_LankConveyor.CallbackFuncAddObject = (int index, Transform parent) =>
		{
			MenuLayoutParts.CreateChild(index.ToString("d3"), parent.gameObject, parent.gameObject.layer);
		};
		m_LankConveyor.CallbackFuncRemoveObject = (int index, Transform parent) =>
		{
			if (parent.childCount > 0 && parent.GetChild(0))
			{
				DestroyImmediate(parent.GetChild(0).gameObject);
			}
		};
		m_LankConveyor.ObjectNum = m_rank_table.Count;
		m_LankConveyor.ForceUpdate();

		// Buttons are stacked 110 units apart going down, in sorted order, so event ranks sit at
		// the top.
		for (int i = 0; i < sorted.Count; i++)
		{
			sorted[i].m_btn.transform.localPosition = i * new Vector3(0f, -110f, 0f);
		}

		// Walking from the bottom, the last normal rank (the highest lv) gets gold, the next two
		// get silver and the rest get red, while event ranks get blue. With normal ranks lv1 to
		// lv5, lv5 is gold, lv4 and lv3 are silver, and lv2 and lv1 are red.
		int normal_count = 0;
		for (int i = sorted.Count - 1; i >= 0; i--)
		{
			DungeonState.Rank rank = m_dug_state.SearchRank(sorted[i].m_id);
			if (rank.IsEvent)
			{
				sorted[i].m_btn.SetBG(DungeonLankButton.BG.Blue);
			}
			else
			{
				if (normal_count == 0)
				{
					sorted[i].m_btn.SetBG(DungeonLankButton.BG.Gold);
				}
				else if (normal_count <= 2)
				{
					sorted[i].m_btn.SetBG(DungeonLankButton.BG.Silver);
				}
				else
				{
					sorted[i].m_btn.SetBG(DungeonLankButton.BG.Red);
				}
				normal_count++;
			}
		}

		// In a normal dungeon with no pending count-up, the first open rank in RankList order with
		// PerfClearCount of 8 or more becomes the count-up target and the current rank. The focus
		// above is already fixed, so this does not move the scroll.
		if (IsNormalDungeon && m_temp_clear_countup < 0)
		{
			foreach (DungeonState.Rank rank in m_dug_state.RankList)
			{
				GDSDungeonConfig.Rank rank_cfg = GameDataManager.DungeonConfig.SearchRank(rank.Id);
				if (rank.PerfClearCount >= 8 && rank_cfg != null && rank_cfg.GetOpenCond())
				{
					m_temp_clear_countup = rank.Id;
					m_dug_state.CurrentRankId = rank.Id;
					break;
				}
			}
		}

		// The count-up rank must have a button in m_rank_table, or the indexer throws. Its button
		// starts one below the stored PerfClearCount. Rank locks are refreshed only when no
		// count-up is pending.
		if (m_temp_clear_countup >= 0)
		{
			DungeonState.Rank rank = m_dug_state.SearchRank((byte)m_temp_clear_countup);
			m_rank_table[(byte)m_temp_clear_countup].m_btn.SetClearCount(rank.PerfClearCount - 1, 0, null);
		}
		else
		{
			m_dug_state.UpdateRankLock();
		}
	}

	/// <summary>
	/// Destroys every rank button and clears m_rank_table so that BuildRank can add ids again. It
	/// finishes without waiting a frame.
	/// </summary>
	public IEnumerator RankEnd()
	{
		RankInfo[] rank_ary = new RankInfo[m_rank_table.Count];
		m_rank_table.Values.CopyTo(rank_ary, 0);
		foreach (RankInfo info in rank_ary)
		{
			Destroy(info.m_btn.gameObject);
		}
		m_rank_table.Clear();
		yield break;
	}

	/// <summary>
	/// For each active quest, only the purposes of its current phase count. Purposes that are
	/// already cleared, or that are key purposes already cleared, are skipped. The rest mark the
	/// rank they target with Story for story quests and Quest otherwise, and several quests on one
	/// rank combine by OR.
	/// </summary>
	public Dictionary<byte, DungeonLankButton.Flag> GetQuestFlagList()
	{
		Dictionary<byte, DungeonLankButton.Flag> flag_list = new Dictionary<byte, DungeonLankButton.Flag>();
		foreach (GDDQuestStatus.ActiveStatus status in PlayDataManager.QuestStatus.ActiveStatusList)
		{
			if (status == null || status.Quest == null)
			{
				continue;
			}
			GDSQuestConfig.QuestBase quest = status.Quest;
			GDSQuestConfig.Phase phase = quest.SearchPhase((byte)status.phase_no);
			if (phase == null)
			{
				continue;
			}
			int purpose_num = status.GetPurposeNum();
			int key_index = 0;
			for (int i = 0; i < purpose_num; i++)
			{
				GDSQuestConfig.Purpose purpose = phase.GetPurpose(i);
				if (purpose == null)
				{
					continue;
				}
				// key_index advances only when purpose.is_key is true, because && short-circuits,
				// and null purposes are skipped before this line. So it counts key purposes in
				// phase order.
				if (purpose.is_key && status.IsClearCurKeyPurpose(key_index++))
				{
					continue;
				}
				if (status.GetPurposeClear(i))
				{
					continue;
				}
				// Only purposes aimed at the current map, and at a rank that exists in the dungeon
				// config, produce a flag.
				if (purpose.map_id == m_cur_map_id && GameDataManager.DungeonConfig.SearchRank((byte)purpose.rank) != null)
				{
					byte rank_id = (byte)purpose.rank;
					DungeonLankButton.Flag flag = quest.category == GDSQuestConfig.CATEGORY.STORY ? DungeonLankButton.Flag.Story : DungeonLankButton.Flag.Quest;
					if (!flag_list.ContainsKey(rank_id))
					{
						flag_list.Add(rank_id, flag);
					}
					else
					{
						flag_list[rank_id] |= flag;
					}
				}
			}
		}
		return flag_list;
	}

	/// <summary>
	/// Without m_map, the background is the map's own "_bg" sprite. With m_map, it is a fully
	/// transparent sliced sprite. In both cases it is centred, scaled to the screen size and drawn
	/// at depth -1, behind its siblings.
	/// </summary>
	public void BuildBG()
	{
		UISprite bg = null;
		if (m_map == null)
		{
			bg = MenuLayoutParts.CreateBG("BackGround", m_BackPartsRoot.gameObject.layer, m_BackPartsRoot.gameObject, m_dungeon_atlas, m_map_config.GetExtraName(m_cur_map, "_bg")).GetComponent<UISprite>();
		}
		else
		{
			bg = MenuLayoutParts.CreateBG("BackGround", m_BackPartsRoot.gameObject.layer, m_BackPartsRoot.gameObject, m_CommonAtlas, "bar_base").GetComponent<UISprite>();
			bg.type = UISprite.Type.Sliced;
			bg.color = new UnityEngine.Color(0f, 0f, 0f, 0f);
		}
		bg.depth = -1;
		bg.transform.localPosition = new Vector3(Common.UI.ScreenHalf.x, -Common.UI.ScreenHalf.y, 5f);
		bg.transform.localScale = new Vector3(Common.UI.ScreenSize.x, Common.UI.ScreenSize.y, 1f);
	}

	/// <summary>
	/// Sets up the search screen: banner, background, course place map, player model, camera,
	/// floor, arrows and the gold telop event. _isSceneChange only controls whether the route name
	/// is shown.
	/// </summary>
	public void BuildSearch (bool _isSceneChange)
	{
		if (IsHauntDungeon)
		{
			NoticeBanner.SetBaseText(NoticeBanner.MsgType.HauntSearch);
		}
		else
		{
			NoticeBanner.SetBaseText(NoticeBanner.MsgType.DungeonSearch);
		}
		int gui_layer = LayerMask.NameToLayer("GUI");
		if (m_map == null)
		{
			MenuLayoutParts.CreateBG("BackGround", gui_layer, m_SearchBGRoot, m_dungeon_atlas, m_map_config.GetBgName(m_cur_map));
		}
		else
		{
			GameObject bg = MenuLayoutParts.CreateBG("BackGround", m_SearchBGRoot.gameObject.layer, m_SearchBGRoot, m_CommonAtlas, "bar_base");
			bg.transform.localScale = new Vector3(Common.UI.ScreenSize.x, Common.UI.ScreenSize.y, 1f);
			bg.GetComponent<UISprite>().type = UISprite.Type.Sliced;
			bg.GetComponent<UISprite>().color = new UnityEngine.Color(0f, 0f, 0f, 0f);
		}

		DungeonState.Course course = m_dug_state.CurrentCourse;
		// The route reset check runs before the place directions are converted and before the
		// current point's place index is read. The course is then marked as opened.
		course.CheckRouteReset();
		course.IsOpened = true;
		DungeonPlace.Dir[][][] place_dirs = DungeonPlace.ConvertPlaceDirs(course);
		m_DungeonPlace.Setup(DungeonPlace.Mode.Place, place_dirs, course.GetPlaceIndex(course.CurrentPointId), course.CurrentPoint.PlaceSubIndex);
		m_DungeonPlace.UpdateClear(m_dug_state.CurrentCourse);

		Common.Utility.SetActive(m_CharaRoot, true);
		Common.Utility.SetActive(m_Player, true);
		Common.Utility.SetActive(m_PlayerSprite, true);
		Common.Utility.SetActive(m_field_menu_sub, true);
		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.FieldCamp | MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal | MenuStateCtrl.MenuMask.FieldMenuSubShop | MenuStateCtrl.MenuMask.FieldMenuSubTicket | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
		ShowCampButton(true);

		if (m_camera_anime != null)
		{
			m_BackCamera.GetComponent<CameraAnime>().enabled = false;
		}

		m_Player.IsEnableAnimeUpdate = false;
		Common.Utility.SetActive(m_Player.ShadowOffset, false);
		// The player is moved under the back character root, and every descendant takes that
		// root's layer so the whole model shares its new parent's layer. Scale and rotation are
		// reset before the stand animation starts with no blend time.
		m_Player.transform.parent = m_BackCharaRoot.transform;
		foreach (MenuCommonObject obj in m_Player.GetComponentsInChildren<MenuCommonObject>())
		{
			obj.Reset();
		}
		foreach (Transform child in m_Player.GetComponentsInChildren<Transform>())
		{
			child.gameObject.layer = m_BackCharaRoot.layer;
		}
		m_Player.transform.localScale = Vector3.one;
		m_Player.transform.localRotation = Quaternion.identity;
		m_Player.GetComponentInChildren<Animation>().CrossFade(m_Player.StandAnime, 0f);

		EditChara edit_chara = CharaPlayer.GetComponentInChildren<EditChara>();
		if (edit_chara)
		{
			edit_chara.transform.localScale = Vector3.one;
			edit_chara.LookAtMaxRate = m_loopFloorParam.m_max_rate;
			edit_chara.LookAtPos = m_loopFloorParam.m_target;
		}

		if (_isSceneChange)
		{
			SetupRouteName(true, 0.5f, GetRouteName(), false, 0);
		}

		Common.Utility.SetActive(m_ArrowPanel, true);
		m_DungeonPlace.GetComponent<UIPanel>().alpha = 1f;
		m_DungeonMineFade.alpha = 0f;
		m_DungeonMineSelect.GetComponent<UIPanel>().alpha = 0f;
		m_DungeonMineSearch.GetComponent<UIPanel>().alpha = 0f;
		m_item_table_win.GetComponent<UIPanel>().alpha = 0f;
		m_DungeonMineMessage.GetComponent<UIPanel>().alpha = 0f;
		m_DungeonMineStatus.Init();
		m_EventIconRoot.DeleteAll();

		if (course.IsCleared)
		{
			// A cleared course hides the place panel that was just set to full alpha.
			m_DungeonPlace.GetComponent<UIPanel>().alpha = 0f;
		}

		m_CameraParent.transform.localRotation = Quaternion.identity;
		m_BackCamera.transform.localRotation = Quaternion.Euler(0f, 352f, 0f);
		m_CameraAngle.x = CameraVierticalDefault;
		// The camera yaw is a random value from 0 to 360 taken from the current point. The
		// CharaUpdate event then runs, and the player is turned to the CameraAngle.y yaw.
		m_CameraAngle.y = m_dug_state.CurrentCourse.CurrentPoint.GetRandom(0, 360);
		m_controller.CallEvent("CharaUpdate", new object[] { -1f });
		m_Player.transform.localRotation = Quaternion.Euler(0f, CameraAngle.y, 0f);

		// The floor is built only while the boss of this course has not been cleared.
		if (!m_is_boss_cleared)
		{
			CreateFloor();
		}

		// Logs each point id with up to its first three encounter entries, for example "4, a, b".
		foreach (DungeonState.Point point in m_dug_state.CurrentCourse.PointList)
		{
			string text = point.Id.ToString();
			if (point.EncountList.Length >= 1)
			{
				text = text + ", " + point.EncountList[0];
			}
			if (point.EncountList.Length >= 2)
			{
				text = text + ", " + point.EncountList[1];
			}
			if (point.EncountList.Length >= 3)
			{
				text = text + ", " + point.EncountList[2];
			}
			print(text);
		}

		m_controller.CallEvent("UpdateArrow", new object[0]);
		m_controller.CallEvent("IniteEnterGoldTelop", new object[0]);
	}

	/// <summary>
	/// Requests the rank list for the current map and returns the NetTask handle, which is negative
	/// when nothing was registered.
	/// </summary>
	private int SyncStateRankBegin()
	{
		Net.DungeonOpenStoredAction.RequestParam_get_rank param = new Net.DungeonOpenStoredAction.RequestParam_get_rank();
		param.dungeon_id = (int)m_cur_map_id;
		return NetTask.Regist(Net.ActionApi.DungeonOpenStored_get_rank(param), null, false, false, 0u);
	}

	/// <summary>
	/// Waits frame by frame until the request finishes. On a null or failed response it starts the
	/// escape exit and then yields forever, so the state is never written and _dlg never runs.
	/// </summary>
	private IEnumerator SyncStateRankEnd (int _tank_id, Action _dlg = null)
	{
		while (!NetTask.IsDone(_tank_id))
		{
			yield return null;
		}
		Net.DungeonOpenStoredAction.ResponseParam_get_rank res = Net.ActionApi.DungeonOpenStored_get_rankResponse(NetTask.GetResult(_tank_id));
		if (res == null || !res.is_ok)
		{
			StartCoroutine(ToLeaveDungeon(ReturnType.Escape));
			while (true)
			{
				yield return null;
			}
		}
		DungeonState.Rank[] rank_list = null;
		// The converted array replaces RankList outright. Lot data is copied only when this map
		// has lot info. The handle is released before the callback fires.
		GnUtil.DungeonConvertRankInfo(res.rank_info, ref rank_list, false);
		m_dug_state.RankList = rank_list;
		GDDDungeonStatus.LotInfo lot_info = PlayDataManager.DungeonStatus.GetLotInfo(m_cur_map_id);
		if (lot_info != null)
		{
			lot_info.last_lot = res.last_lot_by_fairy_coin;
			lot_info.plactice_num = (uint)res.lot_count_by_fairy_coin;
		}
		NetTask.Unregist(_tank_id);
		if (_dlg != null)
		{
			_dlg();
		}
	}

	private IEnumerator SyncStateRank()
	{
		// A negative handle skips the wait. Otherwise this coroutine spins until
		// SyncStateRankEnd's callback sets the local flag.
		int hdl = SyncStateRankBegin();
		if (hdl >= 0)
		{
			bool is_sync_end = false;
			m_coroutiner.Start(SyncStateRankEnd(hdl, () => { is_sync_end = true; }));
			while (!is_sync_end)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Returns -1 unless the current screen is Search. Haunt dungeons fetch only the progress
	/// status. Others batch progress status with this map's dungeon status, and the callbacks store
	/// the responses in m_sync_res_prog and m_sync_res_dug.
	/// </summary>
	public int SyncStateRouteBegin()
	{
		if (m_dug_state.CurrentScreen != DungeonState.Screen.Search)
		{
			return -1;
		}
		int hdl = -1;
		if (m_dug_type == DungeonType.Haunt)
		{
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name param = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
			param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
			hdl = NetTask.Regist(Net.ActionApi.GameDataStored_get_gamedata_by_name(param), null, false, false, 0u);
		}
		else
		{
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name name_param = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
			name_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_field field_param = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();
			field_param.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status;
			field_param.dungeon.SetupLocationID((int)m_cur_map_id);
			Net.ActionTask task = new Net.ActionTask();
			task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(name_param), (Net.ActionResult result, object obj) =>
			{
				m_sync_res_prog = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(result);
			}, null);
			task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_field(field_param), (Net.ActionResult result, object obj) =>
			{
				m_sync_res_dug = Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(result);
			}, null);
			hdl = NetTask.Regist(task, null, false, 0u);
		}
		return hdl;
	}

	public IEnumerator SyncStateRoute (Action _dlg = null)
	{
		int hdl = SyncStateRouteBegin();
		if (hdl >= 0)
		{
			bool is_sync_end = false;
			m_coroutiner.Start(SyncStateRouteEnd(hdl, () => { is_sync_end = true; }));
			while (!is_sync_end)
			{
				yield return null;
			}
		}
		// _dlg runs even when no request was registered.
		if (_dlg != null)
		{
			_dlg();
		}
	}

	public void BuildSelect (bool _is_scene_change)
	{
		NoticeBanner.SetBaseText(NoticeBanner.MsgType.DungeonSelect);
		// Remembering the rank here lets the next BuildRank scroll to it. A rank without courses
		// gets the default number of courses and is reset first.
		DungeonState.Rank rank = m_dug_state.CurrentRank;
		m_temp_select_rank = rank.Id;
		if (rank.CourseList == null)
		{
			rank.CreateCourse(DungeonState.Rank.DefaultCourseNum);
			rank.ResetRank(true);
		}
		// The entrance layout is looked up by course count, and its positions are indexed per
		// course below.
		GDSDungeonCommon.Entrance entrance = GameDataManager.DungeonCommon.SearchEntrance((uint)rank.CourseList.Length);

		bool is_quest_target = false;
		bool is_single_course = false;
		// The quest, map and rank ids are compared as written. When IsJumpFesta is set, the second
		// check replaces the first result instead of adding to it.
		GDDQuestStatus.ActiveStatus status = PlayDataManager.QuestStatus.SearchActiveStatus(10100010u);
		is_quest_target = status != null && m_cur_map_id == 1011100u && rank.Id == 1;
		if (PlayDataManager.IsJumpFesta)
		{
			status = PlayDataManager.QuestStatus.SearchActiveStatus(20380001u);
			is_quest_target = status != null && m_cur_map_id == 1011100u && rank.Id == 101;
		}
		if (is_quest_target)
		{
			is_single_course = true;
		}

		if (is_single_course)
		{
			// In single-course mode only the first Boss course is kept, at a fixed position.
			// If the rank has none, the one slot stays null.
			m_course_list = new CourseInfo[1];
			for (int i = 0; i < rank.CourseList.Length; i++)
			{
				if (rank.CourseList[i].CourseType != DungeonCourseType.Boss)
				{
					continue;
				}
				Vector2 pos = new Vector2(320f, 568f);
				m_course_list[0] = new CourseInfo(rank.CourseList[i].Id, rank.CourseList[i].Id.ToString("d2"), pos);
				break;
			}
		}
		else
		{
			m_course_list = new CourseInfo[rank.CourseList.Length];
			for (int i = 0; i < m_course_list.Length; i++)
			{
				// The entrance y is negated when it becomes the course position.
				Vector2 pos = new Vector2(entrance.pos_array[i].x, -entrance.pos_array[i].y);
				m_course_list[i] = new CourseInfo(rank.CourseList[i].Id, rank.CourseList[i].Id.ToString("d2"), pos);
			}
		}

		// Each course object gets the running table count as its index. The table is keyed by the
		// two-digit id name (id 3 becomes "03"), so duplicate course ids would throw on Add.
		foreach (CourseInfo info in m_course_list)
		{
			info.m_game_object = CreateCourse(info, m_SelectPartsRoot.gameObject.layer, m_SelectPartsRoot.gameObject, m_course_table.Count);
			m_course_table.Add(info.m_name, info);
		}
		UpdateEnableCoin(true);
	}

	/// <summary>
	/// A completed course runs RouteComplete, and a cleared course with its boss beaten runs
	/// RouteClear. Both hide the character and the same field menus first. Any other state does
	/// nothing.
	/// </summary>
	public void SearchClearCheck()
	{
		print("[DungeonScript]SearchClearCheck");
		if (m_dug_state.CurrentCourse.IsCompleted)
		{
			HideChara();
			MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.FieldCamp | MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal | MenuStateCtrl.MenuMask.FieldMenuSubShop | MenuStateCtrl.MenuMask.FieldMenuSubTicket | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
			StartCoroutine(RouteComplete());
		}
		else if (m_dug_state.CurrentCourse.IsCleared && m_is_boss_cleared)
		{
			HideChara();
			MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.FieldCamp | MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal | MenuStateCtrl.MenuMask.FieldMenuSubShop | MenuStateCtrl.MenuMask.FieldMenuSubTicket | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
			RouteClear();
		}
	}

	public void StartRouteCleared (bool _is_scene_returned)
	{
		print("[DungeonScript]StartRouteCleared");
		GameManager.DisableUIControl();
		CoroutineTask task = new CoroutineTask(WaitSecond(0.5f));
		if (PlayDataManager.QuestStatus.IsShowTodoMessageFlag)
		{
			bool is_end = false;
			QuestUtil.ShowTodoMessage(() => { is_end = true; });
			task = task.ContinuousTask(Common.Enumerator.WaitExecute(() => is_end, () => { }));
		}
		if (RunCmdScript.GetStayingCmdNum(RunCmdScript.Type.Quest) > 0)
		{
			task = task.OnComplete((CoroutineTask x) =>
			{
				Common.Utility.SetActive(m_RouteNameRoot, false);
				RunCmdScript.SetEnableCallCmd(true);
			});
			task = task.ContinuousTask(RunCmdScript.IsRun_Coroutine(RunCmdScript.Type.Quest));
			task = task.OnComplete((CoroutineTask x) =>
			{
				Common.Utility.SetActive(m_RouteNameRoot, true);
			});
		}
		if (PlayDataManager.QuestStatus.IsReservedQuestResult)
		{
			task = task.ContinuousTask(QuestUtil.ShowQuestResult());
		}
		task = task.ContinuousTask(ShowAchieveQuestNotYetShown());
		task = task.ContinuousTask(QuestUtil.UpdatePhaseAndRunCmd(false, GDSQuestConfig.PPS_TYPE.MAP_VISIT, true, new object[] { MapId }));
		GDSQuestConfig.UpdateData[] update_list = GameDataManager.QuestConfig.SearchUpdatePhase(GDSQuestConfig.PPS_TYPE.MAP_VISIT, new object[] { MapId });
		foreach (GDSQuestConfig.UpdateData data in update_list)
		{
			if (data != null && data.is_achieve_important_pps)
			{
				task = task.ContinuousTask(QuestUtil.RequestUpdate());
				task.OnComplete((CoroutineTask x) =>
				{
					PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
				});
			}
		}
		task = task.OnComplete((CoroutineTask x) =>
		{
			print("***** Task Complete => Begin SearchClearCheck *****");
			print("[Control]" + GameManager.IsEnableUIControl().ToString());
			GameManager.EnableUIControl();
			SearchClearCheck();
		});
		m_coroutiner.Start(task);
	}

	/// <summary>
	/// Counts down by the frame delta once per frame. A positive time lasts at least one frame, and
	/// zero or less ends at once.
	/// </summary>
	private IEnumerator WaitSecond (float _sec)
	{
		while (_sec > 0f)
		{
			_sec -= Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// When there are unseen achievements, the card UI resource is loaded and waited for, shown as
	/// a child coroutine, and then removed if it is still loaded.
	/// </summary>
	private IEnumerator ShowAchieveQuestNotYetShown()
	{
		uint[] ids = GameDataManager.QuestConfig.SearchAchieveQuestNotYetShown(GDSQuestConfig.TYPE.NONE);
		if (ids == null || ids.Length == 0)
		{
			yield break;
		}
		MenuResourceManager.LoadResource("QuestCardUIRoot", 0);
		while (!MenuResourceManager.IsLoadedResource("QuestCardUIRoot"))
		{
			yield return null;
		}
		yield return m_coroutiner.StartChild(QuestCardUIRoot.ShowAchieveQuestNotYetShown(MenuResourceManager.GetResource("QuestCardUIRoot").GetComponent<QuestCardUIRoot>(), 0f, false, false), null);
		if (MenuResourceManager.IsLoadedResource("QuestCardUIRoot"))
		{
			MenuResourceManager.RemoveResource("QuestCardUIRoot");
		}
	}

	/// <summary>
	/// Caches the fairy coin count and returns early when it is unchanged, unless the update is
	/// forced.
	/// </summary>
	public void UpdateEnableCoin (bool _is_fourse_update)
	{
		int coin = PlayDataManager.PlayerData.FairyCoin;
		if (m_save_coin_num == coin && !_is_fourse_update)
		{
			return;
		}
		m_save_coin_num = coin;
	}

	/// <summary>
	/// The course counts as cleared only when it has no picking type and no point follows the
	/// current one. Clearing resets LastEncountID and sets m_is_boss_cleared, which
	/// SearchClearCheck and BuildSearch both read.
	/// </summary>
	public void UpdateRouteCleared()
	{
		DungeonState.Course course = m_dug_state.CurrentCourse;
		m_is_boss_cleared = false;
		if (course.PickType == GameDataCommon.PickingType.None && course.SearchNextPoint(m_dug_state.CurrentPointId) == null)
		{
			PlayDataManager.DungeonStatus.LastEncountID = 0ul;
			course.IsCleared = true;
			m_is_boss_cleared = true;
		}
	}

	/// <summary>
	/// Switches the controller loop to the current screen's index and builds it. SceneStateStart
	/// then fires OnLoopStart, so the two are called in that order.
	/// </summary>
	public void SceneStateSetup()
	{
		m_controller.ChangeLoop((int)m_dug_state.CurrentScreen, false);
		m_controller.CallEvent("OnLoopBuild", new object[] { true });
	}

	public void SceneStateStart()
	{
		m_controller.CallEvent("OnLoopStart", new object[] { true });
	}
}
