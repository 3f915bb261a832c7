/*
 * Runs the exit-or-continue flow for the current dungeon course and the course-clear sequence that
 * can follow it. ShowReturnCheck uses yes/no windows to pick a ReturnType. If the course is
 * cleared, it then sends one batched server task, chosen by dungeon kind, and waits for it. After
 * that it either hands off to ToLeaveDungeon or rebuilds the select screen through a coroutine
 * chain that includes CourseClearEvent. CourseClearEvent acts only on a cleared Boss course: it
 * updates rank counters, plays the clear telops and results, and sets m_is_rank_clear, which the
 * end of that chain reads. Both methods read the course and rank from m_dug_state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Net;

public partial class DungeonScript : MenuManagerBase {
	/// <summary>
	/// Outcome chosen in ShowReturnCheck. Continue, Escape and Resigned end in ToLeaveDungeon. None
	/// reaches the select-screen chain, and Cansel returns before either.
	/// </summary>
	public enum ReturnType {
		None,
		Continue,
		Escape,
		Resigned,
		Cansel,
	}
	public enum EncountEventType {
		None,
		BattleEncount,
		TreasureBoxEncount,
		MineEncount,
		PrincessEncount,
		Mine,
		Exit,
	}
	/// <summary>
	/// With _is_check_back false no window is shown, and any dungeon that is not normal is treated
	/// as Escape. A null current course ends the coroutine at once. Results are side effects only:
	/// screen changes, server state and fields such as m_reserve_show_cleared_course.
	/// </summary>
	private IEnumerator ShowReturnCheck(bool _is_check_back) {
		var cur_course = m_dug_state.CurrentCourse;
		if (cur_course == null) {
			yield break;
		}
		var return_type = ReturnType.None;
		if (_is_check_back) {
			// A cleared but not completed course asks for confirmation first. A cleared and
			// completed course skips the dialog with return_type left at None, so it goes straight
			// to the server exchange and the select screen.
			if (cur_course.IsCleared) {
				if (!cur_course.IsCompleted) {
					var confirm_window = MenuResourceManager.CreateGameObject<MenuYesNoWindow> ("YesNoWindow");
					confirm_window.transform.parent = transform.parent;
					confirm_window.ResetParam ();
					if (IsNormalDungeon) {
						confirm_window.WinText.text = GameDataManager.SystemText.SearchTextString ("dug_menu_course_confirm_mine");
					} else {
						confirm_window.WinText.text = GameDataManager.SystemText.SearchTextString ("dug_menu_haunt_confirm_mine");
					}
					// The text is moved down 5 units while this window is shown and put back to y
					// 0 on both the No and Yes exits.
					confirm_window.WinText.transform.localPosition = new Vector3 (0.5f, -5f, -5f);
					// The dungeon menu is hidden for as long as the window is open.
					m_controller.CallEvent ("SetVisibleMenu", false);
					confirm_window.ClickEvent = (the_press_button) => {
						if (the_press_button) {
							m_yes_no_win.IsUseFadeOut = false;
						}
					};
					yield return StartCoroutine (confirm_window.ShowWindow ());
					m_controller.CallEvent ("SetVisibleMenu", true);
					// Answering No ends the coroutine with no server call and no screen change.
					if (!confirm_window.Result) {
						confirm_window.WinText.transform.localPosition = new Vector3 (0.5f, 0f, -5f);
						yield break;
					}
					// On Yes a normal dungeon keeps None and goes on to the select screen. Other
					// dungeon kinds become Escape and leave.
					if (!IsNormalDungeon) {
						return_type = ReturnType.Escape;
					}
					confirm_window.WinText.transform.localPosition = new Vector3 (0.5f, 0f, -5f);
					UnityEngine.Object.Destroy (confirm_window.gameObject);
				}
			} else {
				// The layout of the shared m_yes_no_win is captured so a boss-sized window can be
				// derived from it. The width is fixed at 528, the height is 1.3 times the
				// original, and the position is raised 30 units. For example, an original height
				// of 100 gives 130.
				var ui_Font = m_yes_no_win.WinText.font;
				var window_local_pos = m_yes_no_win.Window.transform.localPosition;
				var win_scale = m_yes_no_win.WinSpr.transform.localScale;
				var win_local_pos = m_yes_no_win.WinSpr.transform.localPosition;
				var winText_local_pos = m_yes_no_win.WinText.transform.localPosition;
				var boss_scale = new Vector3 (528f, win_scale.y * 1.3f, 1f);
				var boss_win_pos = win_local_pos + new Vector3 (0, 30, 0);
				var yes_window = MenuResourceManager.CreateGameObject<MenuYesNoWindow> ("YesNoWindow");
				yes_window.transform.parent = transform.parent;
				m_controller.CallEvent ("SetVisibleMenu", false);
				if (IsNormalDungeon) {
					yes_window.ResetParam ();
					yes_window.WinText.text = GameDataManager.SystemText.SearchTextString ("dug_menu_course_resign");
					if (m_dug_state.CurrentCourse.CourseType == DungeonCourseType.Boss) {

						yes_window.WinText.text = GameDataManager.SystemText.SearchTextString ("dug_menu_course_resign_boss");
						yes_window.WinText.font = m_SkipStdFontSpacingY_5;
						yes_window.WinText.transform.localPosition = new Vector3 (0.5f, 20, -5f);
						yes_window.WinSpr.transform.localScale = boss_scale;
						yes_window.WinSpr.transform.localPosition = boss_win_pos;

					} else {
						yes_window.WinText.transform.localPosition = new Vector3 (0.5f, -5f, -5f);
					}
					// Ranks that are not events delegate to the parameterless ShowReturnCheck and
					// read its outcome from m_return_type afterwards. Event ranks show this window
					// directly. UI control is disabled around each window so no other input runs
					// while it is open.
					if (!m_dug_state.CurrentRank.IsEvent) {
						GameManager.DisableUIControl ();
						yield return StartCoroutine (ShowReturnCheck ());
						GameManager.EnableUIControl ();
						return_type = m_return_type;
					} else {
						GameManager.DisableUIControl ();
						yield return StartCoroutine (yes_window.ShowWindow ());
						GameManager.EnableUIControl ();
						// Yes maps to Resigned and No to Cansel.
						return_type = yes_window.Result ? ReturnType.Resigned : ReturnType.Cansel;
					}
				} else if (IsHauntDungeon) {
					yes_window.ResetParam();
					yes_window.Window.transform.localPosition = window_local_pos;
					yes_window.WinText.text = GameDataManager.SystemText.SearchTextString("dug_menu_haunt_resign");
					GameManager.DisableUIControl();
					yield return StartCoroutine(yes_window.ShowWindow());
					GameManager.EnableUIControl();
					return_type = yes_window.Result ? ReturnType.Resigned : ReturnType.Cansel;
				} else if (IsStoryHaunt) {
					yes_window.ResetParam();
					yes_window.Window.transform.localPosition = window_local_pos;
					yes_window.WinText.text = GameDataManager.SystemText.SearchTextString("dug_menu_story_haunt_resign");
					GameManager.DisableUIControl();
					yield return StartCoroutine(yes_window.ShowWindow());
					GameManager.EnableUIControl();
					return_type = yes_window.Result ? ReturnType.Resigned : ReturnType.Cansel;
				}
				m_controller.CallEvent("SetVisibleMenu", true);
				// A resign needs a second confirmation that shows the stamina cost. The
				// <STAMINA_NUM> placeholder is replaced with the resign stamina delta after
				// HalfToWide converts it.
				if (return_type == ReturnType.Resigned) {
					m_controller.CallEvent("SetVisibleMenu", false);
					if (IsNormalDungeon) {
						yes_window.ResetParam();
						yes_window.IsAutoResize = true;
						yes_window.WinText.text = GameDataManager.SystemText.SearchTextString("dug_menu_course_resign2");
						yes_window.WinText.text = yes_window.WinText.text.Replace("<STAMINA_NUM>", Common.Utility.HalfToWide(GameDataManager.OutSideParam.delta_stamina_point_dungeon_resign_point.ToString()));
					} else if (IsHauntDungeon) {
						yes_window.ResetParam();
						yes_window.IsAutoResize = true;
						yes_window.WinText.text = GameDataManager.SystemText.SearchTextString("dug_menu_haunt_resign2");
						yes_window.WinText.text = yes_window.WinText.text.Replace("<STAMINA_NUM>", Common.Utility.HalfToWide(GameDataManager.OutSideParam.delta_stamina_point_dungeon_resign_point.ToString()));
					} else if (IsStoryHaunt) {
						yes_window.ResetParam();
						yes_window.IsAutoResize = true;
						yes_window.WinText.text = GameDataManager.SystemText.SearchTextString("dug_menu_haunt_resign2");
						yes_window.WinText.text = yes_window.WinText.text.Replace("<STAMINA_NUM>", Common.Utility.HalfToWide(GameDataManager.OutSideParam.delta_stamina_point_dungeon_resign_point.ToString()));
					}
					// Pressing Yes turns off the window's fade-out.
					yes_window.ClickEvent = (the_press_button) => {
						if (the_press_button) {
							yes_window.IsUseFadeOut = false;
						}
					};
					GameManager.DisableUIControl();
					yield return StartCoroutine(yes_window.ShowWindow());
					GameManager.EnableUIControl();
					m_controller.CallEvent("SetVisibleMenu", true);
					// On confirmation, the rank is reset only when it was not cleared just now.
					// The switch to the Top screen is handed to Common.Enumerator.RunEnumerator
					// rather than yielded here, and flow continues with Resigned toward
					// ToLeaveDungeon.
					if (yes_window.Result) {
						var cur_rank = m_dug_state.CurrentRank;
						if (!cur_rank.IsClearedNow) {
							//探索リセットさせる
							cur_rank.ResetRank(false);
						}
						Common.Enumerator.RunEnumerator(ChangeScreenState(DungeonState.Screen.Top));
						return_type = ReturnType.Resigned;
						Destroy(yes_window.gameObject);
					} else {
						// Declining the second confirmation ends the coroutine without leaving.
						Destroy(yes_window.gameObject);
						yield break;
					}
				} else if (return_type == ReturnType.Continue) {
					Destroy(yes_window.gameObject);
				} else {
					//キャンセル処理
					Destroy(yes_window.gameObject);
					yield break;
				}
			}

		} else {
			if (!IsNormalDungeon) {
				return_type = ReturnType.Escape;
			}
		}
		// Input is disabled before the server exchange and the later transitions.
		GameManager.DisableUIControl ();
		// Server sync happens only for a cleared course. The request set depends on haunt, story
		// haunt or normal dungeon, and on course type.
		if (m_dug_state.CurrentCourse.IsCleared) {
			if (IsHauntDungeon) {
				//脱出魔物を倒してたら、報酬の抽選処理入れておく
				var request_lot = new Net.MonstersDenStoredAction.RequestParam_route_boss_reward_lot();
				var request_route = new Net.MonstersDenStoredAction.RequestParam_route_complete();

				// Both requests carry the same location and object ids, taken from the current
				// haunt status.
				request_lot.location_id = (int)PlayDataManager.DungeonStatus.DungeonHaunt.AreaId;
				request_lot.object_id = (int)PlayDataManager.DungeonStatus.DungeonHaunt.ObjKey;
				request_route.location_id = request_lot.location_id;
				request_route.object_id = request_lot.object_id;

				Net.MonstersDenStoredAction.ResponseParam_route_boss_reward_lot lot_response = null;
				Net.MonstersDenStoredAction.ResponseParam_route_complete route_response = null;

				// Both calls go into one ActionTask whose callbacks fill the local response
				// variables. The task is registered, polled every frame until IsDone, and then
				// unregistered.
				var task = new Net.ActionTask();

				task.Add(ActionApi.MonstersDenStored_route_boss_reward_lot(request_lot), (Net.ActionResult x, object y) => {
					lot_response = ActionApi.MonstersDenStored_route_boss_reward_lotResponse(x);
				}, null);
				task.Add(ActionApi.MonstersDenStored_route_complete(request_route), (Net.ActionResult x, object y) => {
					route_response = ActionApi.MonstersDenStored_route_completeResponse(x);
				}, null);

				var task_id = NetTask.Regist(task, null, false, 0);

				while (NetTask.IsDone(task_id) == false) {
					yield return null;
				}
				NetTask.Unregist(task_id);

				// If either response is not ok, ReturnToTitle is started on m_coroutiner and this
				// coroutine yields forever, so nothing after it runs.
				if (!lot_response.is_ok || !route_response.is_ok) {
					m_coroutiner.Start(MenuGameDataUtil.ReturnToTitle());
					while (true) {
						yield return null;
					}
				}

				// The achievement is updated only after both calls succeed.
				PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.MONSTERDEN_ALL_CLEAR);
			} else if (IsStoryHaunt) {
				var request_lot = new Net.DungeonBattleStoredAction.RequestParam_rank_boss_reward_lot();
				var request_route = new Net.DungeonBattleStoredAction.RequestParam_route_complete();

				// The dungeon id, rank level from the rank id, and Event or Normal type from the
				// same rank id identify the rank to the server.
				request_lot.dungeon_id = (int)m_cur_map_id;
				request_lot.rank = GDSDungeonConfig.Rank.GetLv(m_dug_state.CurrentRankId);
				request_lot.type = GDSDungeonConfig.Rank.IsEvent(m_dug_state.CurrentRankId) ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;

				Net.DungeonBattleStoredAction.ResponseParam_rank_boss_reward_lot lot_response = null;
				Net.DungeonBattleStoredAction.ResponseParam_route_complete route_response = null;

				var task = new Net.ActionTask();

				task.Add(ActionApi.DungeonBattleStored_rank_boss_reward_lot(request_lot), (Net.ActionResult x, object y) => {
					lot_response = ActionApi.DungeonBattleStored_rank_boss_reward_lotResponse(x);
				}, null);
				task.Add(ActionApi.DungeonBattleStored_route_complete(request_route), (Net.ActionResult x, object y) => {
					route_response = ActionApi.DungeonBattleStored_route_completeResponse(x);
				}, null);

				var task_id = NetTask.Regist(task, null, false, 0);

				while (NetTask.IsDone(task_id) == false) {
					yield return null;
				}
				NetTask.Unregist(task_id);

				if (!lot_response.is_ok || !route_response.is_ok) {
					m_coroutiner.Start(MenuGameDataUtil.ReturnToTitle());
					while (true) {
						yield return null;
					}
				}
				// Story haunt updates the same achievement purpose as the haunt branch.
				PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.MONSTERDEN_ALL_CLEAR);
			} else {
				// A Boss course also fetches rank data with get_rank. SetTaskRewardsList is
				// applied to the task before it is registered.
				if (m_dug_state.CurrentCourse.CourseType == DungeonCourseType.Boss) {
					//ボスのゲートの開放処理と、抽選処理しとかないといけないので
					//ここで通信入れておく
					var request_lot = new Net.DungeonBattleStoredAction.RequestParam_rank_boss_reward_lot();
					var request_route = new Net.DungeonBattleStoredAction.RequestParam_route_complete();
					Net.DungeonOpenStoredAction.RequestParam_get_rank request_rank = new Net.DungeonOpenStoredAction.RequestParam_get_rank ();

					request_lot.dungeon_id = (int)m_cur_map_id;
					request_lot.rank = GDSDungeonConfig.Rank.GetLv(m_dug_state.CurrentRankId);
					request_lot.type = GDSDungeonConfig.Rank.IsEvent(m_dug_state.CurrentRankId) ?
						 Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;
					request_rank.dungeon_id = request_lot.dungeon_id;

					Net.DungeonBattleStoredAction.ResponseParam_rank_boss_reward_lot lot_response = null;
					Net.DungeonBattleStoredAction.ResponseParam_route_complete route_response = null;
					Net.DungeonOpenStoredAction.ResponseParam_get_rank rank_response = null;

					var task = new Net.ActionTask();

					task.Add(ActionApi.DungeonBattleStored_rank_boss_reward_lot(request_lot), (Net.ActionResult x, object y) => {
						lot_response = ActionApi.DungeonBattleStored_rank_boss_reward_lotResponse(x);
					}, null);
					task.Add(ActionApi.DungeonBattleStored_route_complete(request_route), (Net.ActionResult x, object y) => {
						route_response = ActionApi.DungeonBattleStored_route_completeResponse(x);
					}, null);
					task.Add(ActionApi.DungeonOpenStored_get_rank(request_rank), (Net.ActionResult x, object y) => {
						rank_response = ActionApi.DungeonOpenStored_get_rankResponse(x);
					}, null);
					NetTaskData.SetTaskRewardsList(task);

					var task_id = NetTask.Regist(task, null, false, 0);

					while (NetTask.IsDone(task_id) == false) {
						yield return null;
					}
					NetTask.Unregist(task_id);

					// All three responses must be ok, otherwise the flow returns to the title and
					// stalls here.
					if (!lot_response.is_ok || !route_response.is_ok || !rank_response.is_ok) {
						m_coroutiner.Start(MenuGameDataUtil.ReturnToTitle());
						while (true) {
							yield return null;
						}
					}

					// The fairy-coin lottery state from get_rank is copied into the local lot info
					// for this map, when that map has one.
					var lot_info = PlayDataManager.DungeonStatus.GetLotInfo(m_cur_map_id);
					if (lot_info != null) {
						lot_info.last_lot = rank_response.last_lot_by_fairy_coin;
						lot_info.plactice_num = (uint)rank_response.lot_count_by_fairy_coin;
					}
				} else {
					//報酬の抽選だけしておこう
					var request_lot = new Net.DungeonBattleStoredAction.RequestParam_route_boss_reward_lot();
					var request_route = new Net.DungeonBattleStoredAction.RequestParam_route_complete();
					Net.DungeonOpenStoredAction.RequestParam_get_rank request_rank = new Net.DungeonOpenStoredAction.RequestParam_get_rank();
					Net.DungeonOpenStoredAction.RequestParam_get_route request_route_open = new Net.DungeonOpenStoredAction.RequestParam_get_route ();

					request_lot.dungeon_id = (int)m_cur_map_id;
					request_lot.rank = GDSDungeonConfig.Rank.GetLv(m_dug_state.CurrentRankId);
					request_lot.type = GDSDungeonConfig.Rank.IsEvent(m_dug_state.CurrentRankId) ?
						Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;
					request_rank.dungeon_id = request_lot.dungeon_id;
					request_route_open.dungeon_id = request_lot.dungeon_id;
					request_route_open.rank = request_lot.rank;
					request_route_open.type = request_lot.type;

					Net.DungeonBattleStoredAction.ResponseParam_route_boss_reward_lot lot_response = null;
					Net.DungeonBattleStoredAction.ResponseParam_route_complete route_response = null;
					Net.DungeonOpenStoredAction.ResponseParam_get_rank rank_response = null;
					Net.DungeonOpenStoredAction.ResponseParam_get_route route_response_open = null;

					var task = new Net.ActionTask();

					task.Add(ActionApi.DungeonBattleStored_route_boss_reward_lot(request_lot), (Net.ActionResult x, object y) => {
						lot_response = ActionApi.DungeonBattleStored_route_boss_reward_lotResponse(x);
					}, null);
					task.Add(ActionApi.DungeonBattleStored_route_complete(request_route), (Net.ActionResult x, object y) => {
						route_response = ActionApi.DungeonBattleStored_route_completeResponse(x);
					}, null);
					task.Add(ActionApi.DungeonOpenStored_get_rank(request_rank), (Net.ActionResult x, object y) => {
						rank_response = ActionApi.DungeonOpenStored_get_rankResponse(x);
					}, null);
					task.Add(ActionApi.DungeonOpenStored_get_route(request_route_open), (Net.ActionResult x, object y) => {
						route_response_open = ActionApi.DungeonOpenStored_get_routeResponse(x);
					}, null);

					var task_id = NetTask.Regist(task, null, false, 0);

					while (NetTask.IsDone(task_id) == false) {
						yield return null;
					}
					NetTask.Unregist(task_id);

					// A "route already cleared" error from get_route is tested first and turns the
					// result into Escape. That case leaves the dungeon instead of returning to the
					// title.
					if (route_response_open != null && route_response_open.error_code == NetErrorCode.ErrorCode.dungeon_choose_route_cleared) {
						return_type = ReturnType.Escape;
					} else if (!lot_response.is_ok || !route_response.is_ok || !rank_response.is_ok || !route_response_open.is_ok) {
						m_coroutiner.Start(MenuGameDataUtil.ReturnToTitle());
						while (true) {
							yield return null;
						}
					}

					// rank_response is checked again because the Escape branch above skips the
					// is_ok test.
					if (rank_response != null && rank_response.is_ok) {
						var lot_info = PlayDataManager.DungeonStatus.GetLotInfo(m_cur_map_id);
						if (lot_info != null) {
							lot_info.last_lot = rank_response.last_lot_by_fairy_coin;
							lot_info.plactice_num = (uint)rank_response.lot_count_by_fairy_coin;
						}
					}
				}

			}
		}
		// Continue, Escape and Resigned leave the dungeon. None rebuilds the select screen.
		if (return_type == ReturnType.Continue || return_type == ReturnType.Escape || return_type== ReturnType.Resigned)
		{
			yield return StartCoroutine(ToLeaveDungeon(return_type));

		} else {
			// An open stamina-heal window is closed before the select screen is rebuilt.
			if (m_heal_stamina_window != null && m_heal_stamina_window.IsShow) {
				m_heal_stamina_window.Hide();
			}
			// The cleared course id is stored for the select screen. m_is_rank_clear is cleared so
			// that only CourseClearEvent in this list can set it. The final CheckIf then runs
			// ViewLankButton when it is set, or ControlLock(false) otherwise. SearchEnd receives
			// true when the course is not cleared.
			m_reserve_show_cleared_course = cur_course.Id;
			m_is_rank_clear = false;
			yield return StartCoroutine( StartTask(new IEnumerator[] {
				ControlLock(true),
				ResetSelectScreen(),
				ChangeScreenActive(DungeonState.Screen.Select, true),
				ChangeScreenState(DungeonState.Screen.Select),
				SelectSetup(false),
				ControlLock(true),
				ZoomSelectScreenIn(false),
				SearchEnd(!cur_course.IsCleared),
				ZoomSelectScreenOut(false),
				ChangeScreenActive(DungeonState.Screen.Combat, false),
				ClearPop(),
				CourseClearEvent(),
				CheckIf(() => m_is_rank_clear, ViewLankButton(), ControlLock(false))
			}));
		}
	}

	/// <summary>
	/// Does nothing unless the current course exists, is a Boss course and is cleared. Otherwise it
	/// counts the clear, refreshes the rank, and plays sound, telops and results.
	/// </summary>
	private IEnumerator CourseClearEvent() {
		var cur_course = m_dug_state.CurrentCourse;
		if (cur_course == null) {
			yield break;
		}
		if (m_dug_state.CurrentCourse.CourseType != DungeonCourseType.Boss || !cur_course.IsCleared) {
			yield break;
		}
		string rank_text_key = "dug_clear_rank";
		string complete_text_key = "dug_clear_complete";
		// Read by the CheckIf at the end of ShowReturnCheck's select-screen chain.
		m_is_rank_clear = true;
		PlayDataManager.DungeonStatus.DungeonResult.ClearCnt++;
		SoundManager.Play(SND_TYP.SE, SE_LANK_CLEAR, 1f, 0f, 0f);

		var rank = m_dug_state.CurrentRank;
		// Both flags are read before AddClearCount and before IsClearedOnce is set below, so they
		// describe the rank as it was before this clear. For example, PerfClearCount 7 gives false
		// and a count-up is still recorded, while 8 or more records none.
		bool is_count_max = rank.PerfClearCount >= 8;
		bool is_first_clear = !rank.IsClearedOnce;
		rank.AddClearCount();
		// The rank gets a new set of DefaultCourseNum courses and is reset with true.
		rank.CreateCourse(DungeonState.Rank.DefaultCourseNum);
		rank.ResetRank(true);
		PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.DUNGEON_RANK_CLEAR, m_cur_map_id);
		// The rank id is kept in m_temp_clear_rank only on the first clear, and in
		// m_temp_clear_countup only while under the count limit.
		if (is_first_clear) {
			m_temp_clear_rank = m_dug_state.CurrentRankId;
		}
		if (!is_count_max) {
			m_temp_clear_countup = m_dug_state.CurrentRankId;
		}
		rank.IsClearedOnce = true;

		// Two telops, built from the rank and complete text keys, are stacked 40 units above and
		// below centre.
		var telop_ary = new DungeonTelop.TelopInfo[] {
			m_ClearTelop.CreateTelop("telop1", m_DungeonCommonAtlas, rank_text_key, null),
			m_ClearTelop.CreateTelop("clear", m_DungeonCommonAtlas, complete_text_key, null)
		};
		telop_ary[0].PositionTelop = new Vector3(0f, 40f, 0f);
		telop_ary[1].PositionTelop = new Vector3(0f, -40f, 0f);

		SoundData complete_sound = null;
		// In the trial build on this map the completion sound plays as an SE. Otherwise it
		// interrupts the BGM. Either way the returned SoundData is stopped with a 0.5 fade after
		// the telop, explosion and result sequences finish.
		if (DebugParam.IsTrial && m_cur_map_id == 1011100) {
			complete_sound = SoundManager.Play(SND_TYP.SE, SE_LANK_COMP, 1f, 0f, 0f);
		} else {
			complete_sound = SoundManager.InterruptBGM(SE_LANK_COMP, 0f);
		}

		yield return StartCoroutine(PlayClearTelop(telop_ary, false, null));
		yield return StartCoroutine(PlayExplodeEntrance());
		yield return StartCoroutine(PlayDungeonResult());

		complete_sound.Stop(0.5f);
		// In the trial build on this map, after a 1 second wait the BGM is stopped and the scene
		// end is requested with next_scene 999.
		if (DebugParam.IsTrial && m_cur_map_id == 1011100) {
			yield return new WaitForSeconds(1f);
			var param = new DungeonScript.ChangeSceneParam();
			param.next_scene = 999;
			SoundManager.StopBGM(1f);
			SceneManager.RequestEndScene(gameObject, param);
			yield return null;
		}
	}
}
