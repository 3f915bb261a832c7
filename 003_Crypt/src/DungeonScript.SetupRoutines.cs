/*
 * Sets up the dungeon menu's course select, search map and rank list screens, switches and shows
 * screens, and runs the flows for entering pick and gather points. Each routine is an IEnumerator
 * whose step field says which block MoveNext runs next. MoveNext copies step, sets it to -1 and
 * runs that block, so a routine that has finished, thrown or been disposed returns false on any
 * later call. A routine that must wait stores what it yields in current, sets step to the block to
 * resume at and returns true. All state lives on the routine object, and owner gives access to
 * DungeonScript's fields and methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class DungeonScript : MenuManagerBase
{
	/// <summary>
	/// Returns a new routine with step 0, so its first MoveNext does the whole setup and returns
	/// false. _is_scene_change goes to BuildSelect and also decides whether the course widgets are
	/// faded.
	/// </summary>
	public IEnumerator SelectSetup(bool _is_scene_change)
	{
		return new SelectInitRoutine { owner = this, _is_scene_change = _is_scene_change };
	}

	/// <summary>
	/// Same single-step pattern as SelectSetup; the flag defaults to false and is passed to
	/// BuildSearch.
	/// </summary>
	public IEnumerator SearchSetup(bool _is_scene_change = false)
	{
		return new SearchInitRoutine { owner = this, _is_scene_change = _is_scene_change };
	}

	/// <summary>
	/// Single-step routine that builds the rank screen and sets each rank button's lock and clear
	/// marks.
	/// </summary>
	public IEnumerator RankSetup()
	{
		return new RankInitRoutine { owner = this };
	}

	private sealed partial class SelectInitRoutine : System.Collections.IEnumerator, System.IDisposable, System.Collections.Generic.IEnumerator<object>
	{
		internal bool _is_scene_change;
		internal DungeonState.Course currentCourse;
		internal DungeonScript.CourseInfo[] courseList;
		internal int courseIndex;
		internal DungeonScript.CourseInfo courseInfo;
		internal TweenPosition tweenPosition;
		internal SyncTransform syncTransform;
		internal DungeonState.Course course;
		internal DungeonScript.CourseInfo[] fadeCourseList;
		internal int fadeIndex;
		internal DungeonScript.CourseInfo fadeCourseInfo;
		/// <summary>
		/// Starts at 0 and holds -1 once MoveNext has run.
		/// </summary>
		internal int step;
		internal object current;
		internal DungeonScript owner;
		object System.Collections.Generic.IEnumerator<object>.Current
		{
			get
			{
				return current;
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return current;
			}
		}
		public bool MoveNext()
		{
			// Resetting step before any work means a second MoveNext, or one after Dispose,
			// returns false without running the setup again.
			int runStep = step;
			step = -1;
			if (runStep != 0)
			{
				return false;
			}
			currentCourse = owner.m_dug_state.CurrentCourse;
			// Saving is skipped only when there is a current course that is both a boss course and
			// cleared; a null course still saves.
			if (currentCourse == null || currentCourse.CourseType != DungeonCourseType.Boss || !currentCourse.IsCleared)
			{
				PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
			}
			// BuildSelect runs before m_course_list is read below.
			owner.BuildSelect(_is_scene_change);
			courseList = owner.m_course_list;
			courseIndex = 0;
			for (; courseIndex < courseList.Length; courseIndex++)
			{
				courseInfo = courseList[courseIndex];
				tweenPosition = courseInfo.m_game_object.GetComponentInChildren<TweenPosition>();
				syncTransform = courseInfo.m_game_object.GetComponent<SyncTransform>();
				// The SyncTransform follows the tween's transform only when both components exist;
				// if either is missing, it is left as it was.
				if (syncTransform != null && tweenPosition != null)
				{
					syncTransform.SyncPosition = tweenPosition.transform;
				}
				// Courses that the current rank's SearchCourse does not return keep their synced
				// transform but get no colour, label or icon changes.
				course = owner.m_dug_state.CurrentRank.SearchCourse(courseInfo.m_id);
				if (course == null)
				{
					continue;
				}
				// An uncleared course has a white button, and its label shows only once the course
				// is opened.
				if (!course.IsCleared)
				{
					courseInfo.m_button_sprite.color = Color.white;
					if (course.IsOpened)
					{
						courseInfo.m_text_label.alpha = 1f;
					}
					else
					{
						courseInfo.m_text_label.alpha = 0f;
					}
				}
				else
				{
					// A cleared course is normally greyed to 0.4 on each colour channel, with its
					// check mark shown and its label hidden. The course whose id equals
					// m_reserve_show_cleared_course instead stays white, has its check mark hidden
					// and its tween disabled, and is flagged m_reserve_show_clear. The reserve id
					// is then reset to -1, so this happens for one course only once.
					if (owner.m_reserve_show_cleared_course != course.Id)
					{
						courseInfo.m_check.alpha = 1f;
						courseInfo.m_button_sprite.color = new Color(0.4f, 0.4f, 0.4f, 1f);
						courseInfo.m_text_label.alpha = 0f;
					}
					else
					{
						courseInfo.m_check.alpha = 0f;
						courseInfo.m_reserve_show_clear = true;
						owner.m_reserve_show_cleared_course = -1;
						tweenPosition.enabled = false;
						courseInfo.m_button_sprite.color = Color.white;
					}
					// Every cleared course loses its collider, whichever branch ran above.
					courseInfo.m_collider.enabled = false;
				}
				// Opened courses get ReleaseCourseIcon, whether cleared or not.
				if (course.IsOpened)
				{
					owner.ReleaseCourseIcon(courseInfo);
				}
			}
			// Only on a scene change, WidgetFade is run for the UISprite and UILabel widgets under
			// every course object, with all three float arguments 0 and no callback. These are run
			// through Common.Enumerator.RunEnumerator, not started as coroutines on owner.
			if (_is_scene_change)
			{
				fadeCourseList = owner.m_course_list;
				fadeIndex = 0;
				while (fadeIndex < fadeCourseList.Length)
				{
					fadeCourseInfo = fadeCourseList[fadeIndex];
					Common.Enumerator.RunEnumerator(Common.Enumerator.WidgetFade<UISprite>(fadeCourseInfo.m_game_object, 0f, 0f, 0f, null));
					Common.Enumerator.RunEnumerator(Common.Enumerator.WidgetFade<UILabel>(fadeCourseInfo.m_game_object, 0f, 0f, 0f, null));
					fadeIndex++;
				}
			}
			return false;
		}
		public void Dispose()
		{
			step = -1;
		}
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed class SearchInitRoutine : System.Collections.IEnumerator, System.IDisposable, System.Collections.Generic.IEnumerator<object>
	{
		internal bool _is_scene_change;
		internal LightData lightData;
		internal EditChara editChara;
		internal int step;
		internal object current;
		internal bool disposing;
		internal DungeonScript owner;
		object System.Collections.Generic.IEnumerator<object>.Current
		{
			get
			{
				return current;
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return current;
			}
		}
		public bool MoveNext()
		{
			int runStep = step;
			step = -1;
			if (runStep != 0)
			{
				return false;
			}
			// Command calls are turned off first, and nothing in this routine turns them back on.
			RunCmdScript.SetEnableCallCmd(false);
			// Passes the map id and the current rank id, cast to uint, in that order as the
			// parameters of the DGN_ROOT_IN phase.
			GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.DGN_ROOT_IN, new object[]
			{
				owner.MapId,
				(uint)owner.State.CurrentRankId
			});
			// Unlike the select setup, this routine saves in every case.
			PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
			// Route cleared state is updated before BuildSearch builds the search screen.
			owner.UpdateRouteCleared();
			owner.BuildSearch(_is_scene_change);
			// The dungeon light is applied only when the player object is active, the map has
			// dungeon light data and an EditChara sits under the player. If any of these is
			// missing, the light step is skipped.
			if (owner.m_Player.gameObject.activeSelf)
			{
				lightData = MapManager.GetLightData(owner.m_map, LightData.LightDataType.Dungeon);
				if (lightData != null)
				{
					editChara = owner.m_Player.GetComponentInChildren<EditChara>();
					if (editChara != null)
					{
						editChara.UpdateLight(lightData);
					}
				}
			}
			// CurrentCourse is dereferenced with no null check, so this setup requires a current
			// course. The character is hidden when the course is cleared, or when it is not
			// cleared and the current point's encounter is MineEncount.
			if (owner.m_dug_state.CurrentCourse.IsCleared)
			{
				owner.HideChara();
			}
			else if (owner.m_dug_state.CurrentPoint.Encount == DungeonEncountType.MineEncount)
			{
				owner.HideChara();
			}
			// The route is drawn fully opaque for a cleared course and fully transparent
			// otherwise.
			if (owner.m_dug_state.CurrentCourse.IsCleared)
			{
				owner.SetRouteAlpha(1f);
			}
			else
			{
				owner.SetRouteAlpha(0f);
			}
			return false;
		}
		public void Dispose()
		{
			step = -1;
		}
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed class RankInitRoutine : System.Collections.IEnumerator, System.IDisposable, System.Collections.Generic.IEnumerator<object>
	{
		/// <summary>
		/// Held as a field so that the finally block below can dispose it even if a button call
		/// throws.
		/// </summary>
		internal Dictionary<byte, DungeonScript.RankInfo>.ValueCollection.Enumerator rankEnumerator;
		internal DungeonScript.RankInfo rankInfo;
		internal DungeonState.Rank rank;
		internal int step;
		internal object current;
		internal DungeonScript owner;
		object System.Collections.Generic.IEnumerator<object>.Current
		{
			get
			{
				return current;
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return current;
			}
		}
		public bool MoveNext()
		{
			int runStep = step;
			step = -1;
			if (runStep != 0)
			{
				return false;
			}
			owner.BuildRank();
			rankEnumerator = owner.m_rank_table.Values.GetEnumerator();
			try
			{
				while (rankEnumerator.MoveNext())
				{
					rankInfo = rankEnumerator.Current;
					// rank is used without a null check, so every m_id in m_rank_table must
					// resolve through SearchRank.
					rank = owner.m_dug_state.SearchRank(rankInfo.m_id);
					rankInfo.m_btn.SetLankLock(rank.IsLock);
					// The clear mark shows only for a rank cleared at least once that is not
					// m_temp_clear_rank. For example, if rank 3 has been cleared and
					// m_temp_clear_rank is 3, SetClear(false) runs; if m_temp_clear_rank is any
					// other id, SetClear(true) runs.
					if (!rank.IsClearedOnce || owner.m_temp_clear_rank == rank.Id)
					{
						rankInfo.m_btn.SetClear(false);
					}
					else
					{
						rankInfo.m_btn.SetClear(true);
					}
				}
			}
			finally
			{
				rankEnumerator.Dispose();
			}
			return false;
		}
		public void Dispose()
		{
			step = -1;
		}
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed partial class RouteClearMineSearchRoutine : System.Collections.IEnumerator, System.IDisposable, System.Collections.Generic.IEnumerator<object>
	{
		internal Func<bool> waitFunc;
		/// <summary>
		/// Set to false by OnWaitEnd, which ignores its bool argument.
		/// </summary>
		internal bool isWaiting;
		internal string text;
		/// <summary>
		/// The callbacks below use choice like this: -1 accepts input, 1 follows a mine selection,
		/// 2 follows OnBack, and 99 follows OnButtonClick.
		/// </summary>
		internal int choice;
		internal MenuBug bag;
		internal bool flag;
		internal bool isGpEnough;
		internal uint targetLevel;
		internal PickingManager.PickingType selectedType;
		internal ulong[] encountIds;
		internal int typeIndex;
		internal uint[] pickLevels;
		internal int index;
		internal QuestIcon.IconType[] questTypes;
		internal uint[] ids;
		internal uint[] levels;
		internal uint[] values;
		internal PickingManager.PickingType gatherType;
		internal ulong encountId;
		internal uint[] itemIds;
		internal int itemCount;
		internal GDSEncountConfig.EncountTable encountTable;
		internal GDSEncountConfig.ItemData[] encountItems;
		internal int itemIndex;
		internal GDSEncountConfig.ItemData encountItem;
		internal int count;
		internal MenuCommonItemTable itemTable;
		internal ulong subEncountId;
		internal uint[] subItemIds;
		internal int subItemCount;
		internal GDSEncountConfig.EncountTable subEncountTable;
		internal GDSEncountConfig.ItemData[] subEncountItems;
		internal int subItemIndex;
		internal GDSEncountConfig.ItemData subEncountItem;
		internal bool soundFlag;
		internal SoundData soundData;
		/// <summary>
		/// Cleared by OnPrepareResponse once the prepare response arrives, and isGatherOk then
		/// holds the server's is_ok.
		/// </summary>
		internal bool isRequesting;
		internal bool isGatherOk;
		internal Net.GatherStoredAction.DungeonGatherInfo gatherInfo;
		internal string message;
		internal DungeonFloorIcon[] floorIcons;
		internal DungeonFloorIcon[] floorIconArray;
		internal int floorIconIndex;
		internal DungeonFloorIcon floorIcon;
		internal int step;
		internal object current;
		internal DungeonScript owner;
		/// <summary>
		/// These two are static, so every instance of this routine shares them.
		/// </summary>
		private static Func<bool> skippingCheck;
		private static MenuYesNoWindow.OnClickEvent yesNoClickCallback;
		object System.Collections.Generic.IEnumerator<object>.Current
		{
			get
			{
				return current;
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return current;
			}
		}
		public void Dispose()
		{
			step = -1;
		}
		public void Reset()
		{
			throw new NotSupportedException();
		}
		private static bool IsSkippingControl()
		{
			return GameManager.IsSkippingControl();
		}
		/// <summary>
		/// Ignores the button and sets choice to 99 whatever it held before, unlike the other
		/// handlers, which act only while choice is -1.
		/// </summary>
		internal void OnButtonClick(GameObject button)
		{
			choice = 99;
		}
		internal void OnMineSelected(PickingManager.PickingType type, bool is_gp_enough, uint target_lv)
		{
			// Input is accepted only while choice is -1. The first selection records type, flag and
			// level and moves choice to 1; later ones are dropped.
			if (choice == -1)
			{
				owner.m_DungeonMineSelect.Hide(0.25f);
				selectedType = type;
				isGpEnough = is_gp_enough;
				targetLevel = target_lv;
				choice = 1;
			}
		}
		/// <summary>
		/// Swaps the mine search panel for the mine select panel, both over 0.25. choice stays -1,
		/// so the following selection can still reach OnMineSelected.
		/// </summary>
		internal void OnSearchPoint()
		{
			if (choice == -1)
			{
				owner.m_DungeonMineSearch.Hide(0.25f);
				owner.m_DungeonMineSelect.Show(0.25f);
			}
		}
		/// <summary>
		/// Takes effect only while no other choice has been made.
		/// </summary>
		internal void OnBack()
		{
			if (choice == -1)
			{
				choice = 2;
			}
		}
		internal void OnPrepareResponse(Net.GatherStoredAction.ResponseParam_prepare_route_clear_gather response)
		{
			// Stores the server's is_ok and clears isRequesting, which acts as the wait flag for this
			// request.
			isGatherOk = response.is_ok;
			isRequesting = false;
		}
		/// <summary>
		/// Passing false does nothing; this method never turns UI control back on.
		/// </summary>
		private static void DisableUIControlIfTrue(bool disable)
		{
			if (disable)
			{
				GameManager.DisableUIControl();
			}
		}
		internal void OnWaitEnd(bool b)
		{
			isWaiting = false;
		}
	}

	private sealed class ChangeScreenRoutine : System.Collections.IEnumerator, System.IDisposable, System.Collections.Generic.IEnumerator<object>
	{
		internal DungeonState.Screen _state;
		internal int step;
		internal object current;
		internal DungeonState.Screen initialState;
		internal DungeonScript owner;
		object System.Collections.Generic.IEnumerator<object>.Current
		{
			get
			{
				return current;
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return current;
			}
		}
		/// <summary>
		/// Single-step routine that records the target screen and switches the controller loop to
		/// it.
		/// </summary>
		public bool MoveNext()
		{
			int runStep = step;
			step = -1;
			if (runStep != 0)
			{
				return false;
			}
			// With no dungeon state, only the controller loop is changed.
			if (owner.m_dug_state != null)
			{
				owner.m_dug_state.CurrentScreen = _state;
			}
			// The controller loop index is the enum's integer value of _state.
			owner.m_controller.ChangeLoop((int)_state, false);
			return false;
		}
		public void Dispose()
		{
			step = -1;
		}
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed class ScreenActiveRoutine : System.Collections.IEnumerator, System.IDisposable, System.Collections.Generic.IEnumerator<object>
	{
		internal DungeonState.Screen _state;
		internal bool _is_active;
		internal int step;
		internal object current;
		internal DungeonState.Screen initialState;
		internal bool initialIsActive;
		internal DungeonScript owner;
		object System.Collections.Generic.IEnumerator<object>.Current
		{
			get
			{
				return current;
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return current;
			}
		}
		public bool MoveNext()
		{
			int runStep = step;
			step = -1;
			if (runStep != 0)
			{
				return false;
			}
			// RankLoop toggles the rank and item list roots, SelectLoop toggles the select root,
			// and MapLoop toggles the character, search and clear-search roots together. Any other
			// screen value changes nothing.
			if (_state == DungeonState.Screen.RankLoop)
			{
				Common.Utility.SetActive(owner.m_LankRoot, _is_active);
				Common.Utility.SetActive(owner.m_ItemListRoot, _is_active);
			}
			else if (_state == DungeonState.Screen.SelectLoop)
			{
				Common.Utility.SetActive(owner.m_SelectRoot, _is_active);
			}
			else if (_state == DungeonState.Screen.MapLoop)
			{
				Common.Utility.SetActive(owner.m_CharaRoot, _is_active);
				Common.Utility.SetActive(owner.m_SearchRoot, _is_active);
				Common.Utility.SetActive(owner.m_ClearSearchRoot, _is_active);
			}
			else if (_state == DungeonState.Screen.GatherLoop)
			{
				// GatherLoop works inversely: activating it hides the m_bug, common, search,
				// clear-search, route-name and character-menu roots. Deactivating it shows them
				// again.
				Common.Utility.SetActive(owner.m_bug, !_is_active);
				if (_is_active)
				{
					// Banner and MenuBoost are hidden when the gather screen is activated, but
					// nothing in this routine shows them again when it is deactivated.
					Banner.SetActive(false);
					MenuBoost.SetVisible(false, false);
				}
				Common.Utility.SetActive(owner.m_CommonRoot, !_is_active);
				Common.Utility.SetActive(owner.m_SearchRoot, !_is_active);
				Common.Utility.SetActive(owner.m_ClearSearchRoot, !_is_active);
				Common.Utility.SetActive(owner.m_RouteNameRoot, !_is_active);
				Common.Utility.SetActive(owner.m_CharaMenuRoot, !_is_active);
				if (!_is_active)
				{
					// The 0.001 duration makes the TrialReset fade effectively immediate in both
					// directions.
					MenuMainStatus.EnableMenu();
					TrialReset.FadeIn(0.001f);
				}
				else
				{
					MenuMainStatus.DisableMenu();
					TrialReset.FadeOut(0.001f);
				}
			}
			return false;
		}
		public void Dispose()
		{
			step = -1;
		}
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed class PickPointRoutine : System.Collections.IEnumerator, System.IDisposable, System.Collections.Generic.IEnumerator<object>
	{
		internal GameObject _obj;
		internal int pickIndex;
		internal int step;
		internal object current;
		internal GameObject initialObj;
		internal DungeonScript owner;
		object System.Collections.Generic.IEnumerator<object>.Current
		{
			get
			{
				return current;
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return current;
			}
		}
		/// <summary>
		/// The flow is: step 0 disables UI input; step 1 waits for the menu fade; step 2 waits for
		/// the encounter network reply. If the reply is ok, the routine enters the mine. If it is
		/// not, steps 3 and 4 resync the route, fade back in and enable UI input.
		/// </summary>
		public bool MoveNext()
		{
			int runStep = step;
			step = -1;
			if (runStep == 0)
			{
				// UI input is enabled again only on the error path, in step 4. On the success
				// path, the routine ends after ChangeSceneToMine without enabling it here.
				GameManager.DisableUIControl();
				runStep = 1;
			}
			if (runStep == 1)
			{
				// Yielding null resumes this check on the next frame until the fade stops.
				if (MenuFade.IsPlaying())
				{
					current = null;
					step = 1;
					return true;
				}
				runStep = 2;
			}
			if (runStep == 2)
			{
				if (!owner.IsNetReciveEncountEnd)
				{
					current = null;
					step = 2;
					return true;
				}
				// On a network error, SyncStateRoute runs as a coroutine, and this routine resumes
				// at step 3 once it ends.
				if (owner.NetReciveEncountErr != NetErrorCode.ErrorCode.is_ok)
				{
					current = owner.StartCoroutine(owner.SyncStateRoute(null));
					step = 3;
					return true;
				}
				// The object's name must parse as an integer, because int.Parse throws otherwise.
				// The parsed index is stored with 0 as SetPickIdx's second argument.
				pickIndex = int.Parse(_obj.name);
				owner.m_dug_state.CurrentCourse.SetPickIdx(pickIndex, 0);
				current = owner.StartCoroutine(owner.ChangeSceneToMine((PickingManager.PickingType)owner.m_dug_state.CurrentCourse.PickType));
				// No block handles step 5, so the MoveNext after ChangeSceneToMine ends simply
				// returns false.
				step = 5;
				return true;
			}
			if (runStep == 3)
			{
				// Ends the scene event before fading back in from the bottom depth.
				owner.SceneEventEnd();
				MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
				runStep = 4;
			}
			if (runStep == 4)
			{
				if (MenuFade.IsPlaying())
				{
					current = null;
					step = 4;
					return true;
				}
				GameManager.EnableUIControl();
			}
			return false;
		}
		public void Dispose()
		{
			step = -1;
		}
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed class GatherPointRoutine : System.Collections.IEnumerator, System.IDisposable, System.Collections.Generic.IEnumerator<object>
	{
		internal bool isRunnable;
		internal bool isWaiting;
		internal PickingManager.PickingType pickingType;
		internal GameObject _obj;
		internal DungeonFloorIcon floorIcon;
		internal bool isEnterable;
		internal bool isExitDone;
		internal int step;
		internal object current;
		internal GameObject initialObj;
		internal DungeonScript owner;
		private static Action<Net.GatherStoredAction.ResponseParam_exit_gather> exitGatherCallback;
		object System.Collections.Generic.IEnumerator<object>.Current
		{
			get
			{
				return current;
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return current;
			}
		}
		/// <summary>
		/// The flow is: step 0 asks CheckAndWaitRun whether the point can run; step 1 either enters
		/// the mine or starts an exit request; step 2 waits for the exit and plays a failure event;
		/// step 3 waits for that event. Step 4 follows a mine entry. UI input is disabled at the
		/// start and enabled again on every path that ends.
		/// </summary>
		public bool MoveNext()
		{
			int runStep = step;
			step = -1;
			if (runStep == 0)
			{
				GameManager.DisableUIControl();
				isRunnable = false;
				// isWaiting is set before the check starts, so step 1 keeps yielding until
				// OnCheckRun clears it.
				isWaiting = true;
				owner.StartCoroutine(owner.CheckAndWaitRun(OnCheckRun, false));
				runStep = 1;
			}
			if (runStep == 1)
			{
				if (isWaiting)
				{
					current = null;
					step = 1;
					return true;
				}
				if (!isRunnable)
				{
					GameManager.EnableUIControl();
					return false;
				}
				pickingType = (PickingManager.PickingType)owner.GatherInfo.picking_type;
				floorIcon = _obj.GetComponent<DungeonFloorIcon>();
				// Entry needs both an enabled picking type and IsEnableEnterPicking at the pick
				// point level. If the type is enabled but the level check fails, the code falls to
				// the exit path below.
				isEnterable = PickingManager.IsEnableEnterPicking((byte)owner.GetPickPointLv(pickingType), pickingType);
				if (PickingManager.IsEnablePickingType(pickingType) && isEnterable)
				{
					current = owner.StartCoroutine(owner.ChangeSceneToMine(pickingType));
					step = 4;
					return true;
				}
				isExitDone = false;
				DungeonLoopFloor loop_floor = owner.m_loop_floor;
				// The delegate is created once and kept in a static field, so every instance
				// passes the same OnExitGather, which ignores the response.
				if (exitGatherCallback == null)
				{
					exitGatherCallback = OnExitGather;
				}
				// OnExitLoopEnd sets isExitDone when the looped exit request ends, which releases
				// step 2.
				loop_floor.LoopCoroutine(PickingManager.RequestPickingExitOnNetwork(exitGatherCallback), OnExitLoopEnd);
				runStep = 2;
			}
			if (runStep == 2)
			{
				if (!isExitDone)
				{
					current = null;
					step = 2;
					return true;
				}
				isWaiting = true;
				// A disabled type plays the failure event with PickingType.None and level 0. An
				// enabled type plays it with its own type and pick point level. Both end callbacks
				// clear isWaiting for step 3.
				if (!PickingManager.IsEnablePickingType(pickingType))
				{
					owner.m_loop_floor.LoopCoroutine(owner.m_loop_floor.FailureMineEvent(floorIcon, PickingManager.PickingType.None, 0), OnFailureNoTypeEnd);
				}
				else
				{
					owner.m_loop_floor.LoopCoroutine(owner.m_loop_floor.FailureMineEvent(floorIcon, pickingType, (int)owner.GetPickPointLv(pickingType)), OnFailureEnd);
				}
				runStep = 3;
			}
			if (runStep == 3)
			{
				if (isWaiting)
				{
					current = null;
					step = 3;
					return true;
				}
				GameManager.EnableUIControl();
				return false;
			}
			// Reached when the routine resumes after the ChangeSceneToMine coroutine has ended.
			if (runStep == 4)
			{
				GameManager.EnableUIControl();
			}
			return false;
		}
		public void Dispose()
		{
			step = -1;
		}
		public void Reset()
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Stores the result before clearing isWaiting, so step 1 reads isRunnable only after the
		/// check has reported.
		/// </summary>
		internal void OnCheckRun(bool is_runnable)
		{
			isRunnable = is_runnable;
			isWaiting = false;
		}
		private static void OnExitGather(Net.GatherStoredAction.ResponseParam_exit_gather response)
		{
		}
		internal void OnExitLoopEnd()
		{
			isExitDone = true;
		}
		internal void OnFailureNoTypeEnd()
		{
			isWaiting = false;
		}
		internal void OnFailureEnd()
		{
			isWaiting = false;
		}
	}
}
