/// <summary>
/// Runs the course-selection step of a dungeon screen loop. It builds the selection view, closes
/// the stamina window once the current rank becomes affordable, and handles taps on course buttons.
/// A tap checks item space and stamina and pulses the button. It then requests the floor from the
/// server and, if that succeeds, the battle info; only after both succeed does it run the
/// transition into the search screen. m_is_click_lock stays set through this chain and is cleared
/// on each failure path or at the end of the transition, so extra taps start no second request.
/// </summary>
public class DungeonLoopCourse : DungeonLoopBase
{
	public override void OnLoopBuild(bool _is_scene_start)
	{
		base.OnLoopBuild(_is_scene_start);

		Common.Enumerator.RunEnumerator(m_main.SelectSetup(_is_scene_start));
	}

	public override void OnStart()
	{
		base.OnStart();
		m_is_click_lock = false;
	}

	public override void OnLoopEnd()
	{
		base.OnLoopEnd();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		m_main.UpdateEnableCoin(false);

		// Checked every frame while the window is open, so it closes by itself as soon as the
		// player can pay the current rank's stamina cost.
		if (m_main.StaminaWindow != null)
		{
			if (m_main.StaminaWindow.IsShow)
			{
				GDSDungeonConfig.Rank rank = GameDataManager.DungeonConfig.SearchRank(m_main.State.CurrentRankId);

				if (rank != null)
				{
					if (PlayDataManager.PlayerData.IsEnableStaminaPoint(rank.GetUseStamina(PlayDataManager.PlayerData.StatusCard)))
					{
						m_main.StaminaWindow.Hide();
					}
				}
			}
		}
	}

	public void OnBackButtonClick(UnityEngine.GameObject _obj)
	{
		m_main.StartCoroutine(m_main.ViewLankButton());
	}

	public void OnCourseButtonClick(UnityEngine.GameObject _obj)
	{
		UnityEngine.GameObject parent = _obj.transform.parent.gameObject;

		// The course id is the parent object's name, so that name must parse as a byte (0 to 255)
		// or byte.Parse throws.
		byte course_id = byte.Parse(parent.name);

		// アイテムの空きがないのでお探しできません
		if (GameManager.CheckItemOver(GameDataManager.SystemText.SearchTextString("sys_item_over"), null))
		{
			return;
		}

		// This only shows a hint; the tap goes on.
		if (PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT)
		{
			// スタミナが少なくなった時
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
		}

		GDSDungeonConfig.Rank rank = GameDataManager.DungeonConfig.SearchRank(m_main.State.CurrentRankId);

		if (rank != null)
		{
			// Without enough stamina, the window opens unless it is already shown, and the method
			// returns before any lock, cost or request is applied.
			if (!PlayDataManager.PlayerData.IsEnableStaminaPoint(rank.GetUseStamina(PlayDataManager.PlayerData.StatusCard)))
			{
				if (m_main.StaminaWindow != null)
				{
					if (!m_main.StaminaWindow.IsShow)
					{
						m_main.StaminaWindow.Show(0.3f);
					}
				}

				return;
			}
		}

		TweenScale tween_scale = parent.GetComponentInChildren<TweenScale>();

		if (tween_scale != null)
		{
			// The scale follows half a sine wave over 0.5 seconds: at r 0.5 it is 1 + 1 × 0.4 =
			// 1.4, and at r 0 or 1 it is back to 1.
			LoopCoroutine(Common.Enumerator.TimeAnimation((p, r) =>
			{
				float angle = r * 180 * UnityEngine.Mathf.Deg2Rad;
				float scale = 1 + UnityEngine.Mathf.Sin(angle) * 0.4f;
				tween_scale.transform.localScale = new UnityEngine.Vector3(scale, scale, 1);
			}, null, 0.5f));
		}

		// The lock is checked after the pulse starts, so a tap made during a pending request still
		// animates but sends nothing.
		if (m_is_click_lock)
		{
			return;
		}

		m_is_click_lock = true;

		ControlMessage.Close();
		GameManager.DisableUIControl();
		GameManager.EnableNetLoading();

		const int StaminaUnit = 100;

		// Sends the rank's stamina cost in internal units (100 a point), the cost that
		// IsEnableStaminaPoint checks above.
		if (rank != null)
		{
			PlayDataManager.PlayerData.DeltaStaminaRequest(StaminaUnit * rank.GetUseStamina(PlayDataManager.PlayerData.StatusCard));
		}

		System.Action<bool, Net.DungeonOpenStoredAction.ResponseParam_get_floor> on_response = (_floor_ok, _floor) =>
		{
			if (tween_scale != null)
			{
				// Ends the pulse and restores the button's size whether or not the floor request
				// succeeded.
				tween_scale.enabled = false;
				tween_scale.transform.localScale = UnityEngine.Vector3.one;
			}

			if (!_floor_ok)
			{
				GameManager.DisableNetLoading();

				GameManager.EnableUIControl();
				m_is_click_lock = false;
			}
			else
			{
				m_main.State.CurrentCourseId = course_id;

				if (_floor != null)
				{
					DungeonState.Course course_info = m_main.State.CurrentRank.SearchCourse(course_id);

					GnUtil.DungeonConvertFloorInfo(_floor, ref course_info);

					// The first point of the converted course becomes the current point, so
					// PointList must not be empty here.
					m_main.State.CurrentPointId = course_info.PointList[0].Id;

					PlayDataManager.DungeonStatus.PopupGatherType = (GameDataCommon.PickingType)(-1);
					PlayDataManager.DungeonStatus.PopupGatherNum = 1;

					m_main.State.CurrentCourse.PickupPickList(-1);
				}

				System.Action<bool, NetErrorCode.ErrorCode> on_battle_info = (_battle_info_ok, _error_code) =>
				{
					GameManager.DisableNetLoading();

					// This counts as a failure only when the flag is false and the error code is
					// not is_ok; a false flag with is_ok still goes on to the transition.
					if (!_battle_info_ok && _error_code != NetErrorCode.ErrorCode.is_ok)
					{
						if (PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT)
						{
							// スタミナが少なくなった時
							MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
						}

						// The server can report a stamina shortage even though the local check
						// passed, and then the stamina window is opened.
						if (_error_code == NetErrorCode.ErrorCode.stamina_shortage)
						{
							if (m_main.StaminaWindow != null)
							{
								m_main.StaminaWindow.Show(0.3f);
							}
						}

						GameManager.EnableUIControl();
						m_is_click_lock = false;
					}
					else
					{
						SyncTransform sync_transform = parent.GetComponent<SyncTransform>();

						if (sync_transform != null)
						{
							sync_transform.SyncPosition = null;
						}

						// The click lock is cleared only inside this task, after the route has
						// started and just before ControlLock(false).
						m_main.StartCoroutine(m_main.StartTask(
							m_main.ControlLock(true),
							m_main.ChangeCourseIcon(parent),
							m_main.ZoomSelectScreenIn(true),
							m_main.SelectEnd(),
							m_main.ChangeScreenState(DungeonState.Screen.Search),
							m_main.ChangeScreenActive(DungeonState.Screen.Search, true),
							m_main.SearchSetup(),
							m_main.ZoomSelectScreenOut(false),
							m_main.ChangeScreenActive(DungeonState.Screen.Select, false),
							m_main.RouteFadeIn(),
							RunCmdScript.Run_Coroutine(RunCmdScript.Type.Quest, false),
							Common.Enumerator.Call(() =>
							{
								m_main.StartRouteCleared(false);
							}),
							Common.Enumerator.Call(() =>
							{
								m_is_click_lock = false;
							}),
							m_main.ControlLock(false)
						));
					}
				};

				// Battle info is requested only after the floor request has succeeded.
				LoopCoroutine(m_main.SendRequestBattleInfo((_battle_info_ok, _error_code) =>
				{
					on_battle_info(_battle_info_ok, _error_code);
				}));
			}
		};

		DungeonState.Rank rank_info = m_main.State.CurrentRank;

		LoopCoroutine(MenuGameDataUtil.SendDungeonGetFloorCoroutine(m_main.MapId, rank_info.Id, course_id, (_floor_ok, _floor) =>
		{
			on_response(_floor_ok, _floor);
		}));

		// The camp button appears as soon as the floor request is sent, without waiting for its
		// response.
		m_main.ShowCampButton(true);
	}

	public void OnCoinUseClick(UnityEngine.GameObject _obj)
	{
		m_main.StartCoroutine(m_main.PlayOpenEntrance(true));
	}

	public void OnCoinBuyClick(UnityEngine.GameObject _obj)
	{
	}

	public void OnCourseButtonPress(MenuCommonButton.PressInfo _info)
	{
		UnityEngine.GameObject course_object = _info.m_game_object.transform.parent.gameObject;
		SyncTransform sync_transform = course_object.GetComponent<SyncTransform>();

		if (sync_transform == null)
		{
			return;
		}

		// While the button is held, the course object stops following its sync target; on release
		// it follows the TweenPosition child's transform again, if there is one.
		if (_info.m_is_pressed)
		{
			sync_transform.SyncPosition = null;
		}
		else
		{
			TweenPosition tween = course_object.GetComponentInChildren<TweenPosition>();

			if (tween != null)
			{
				sync_transform.SyncPosition = tween.transform;
			}
		}
	}

	/// <summary>
	/// Set when a course request begins, and cleared by OnStart, by either failure callback, or at
	/// the end of the transition.
	/// </summary>
	bool m_is_click_lock;
}
