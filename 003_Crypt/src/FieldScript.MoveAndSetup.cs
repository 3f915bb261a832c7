/*
 * Moves the player along a route of field buttons and runs the checks that follow each arrival.
 * Move is a coroutine that locks the menus, focuses the camera, and then handles one leg at a
 * time: it animates the player, marks points visited, and calls EventCheck. EventCheck starts at
 * most one matching place event and tracks it through m_is_place_event_running.
 * ChangeSceneParam.SetEncountInfoFromResponse copies a battle encounter response into the enemy,
 * boost, drop and roulette fields that battle setup reads. SetupEventObject and SetupPlayer are
 * setup coroutines that report completion through a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Crypt;
using Net;
using UnityEngine;

public partial class FieldScript : MenuManagerBase
{
	public partial class ChangeSceneParam
	{
		public string point_id = string.Empty;

		public string main_map_id = string.Empty;

		public PickingManager.PickingType pick_type = PickingManager.PickingType.None;

		public string event_id = string.Empty;

		public GDSTownConfig.SPOT_TYPE spot_type = GDSTownConfig.SPOT_TYPE.NONE;

		/// <summary>
		/// Fields are filled only when the response exists and is_ok is set; otherwise nothing
		/// changes. The enemy list follows the pattern table row chosen by group_pattern, and each
		/// entry in that row is an index into enemy_group.
		/// </summary>
		public void SetEncountInfoFromResponse(BattleEncounterStoredAction.ResponseParam_battle_info _info)
		{
			int i = 0;
			int enemy_num = 0;
			if (_info != null && _info.is_ok)
			{
				if (_info.battle_encounter_info.enemy_group != null)
				{
					int group_pattern = _info.battle_encounter_info.enemy_pattern.group_pattern;
					int enemyGroupPatternIndex = ApiCommonData.GetEnemyGroupPatternIndex(group_pattern);
					if (enemyGroupPatternIndex == -1)
					{
						// An unknown group pattern returns here, so the boost, drop, roulette and
						// LuckyPower values are not written either.
						return;
					}
					drop_item_enemy_idx = 0;
					enemy_num = ApiCommonData.EnemyGroupPatternTable[enemyGroupPatternIndex].Length;
					ecount_enemys = new BattleManager.SetupParam.ENC_ENEMY_INFO[enemy_num];
					for (i = 0; i < enemy_num; i++)
					{
						ecount_enemys[i] = new BattleManager.SetupParam.ENC_ENEMY_INFO();
						int enemy_idx = ApiCommonData.EnemyGroupPatternTable[enemyGroupPatternIndex][i];
						// item_drop is compared as a 1-based index, and drop_item_enemy_idx stores
						// a 1-based slot in ecount_enemys, with 0 meaning none. For example, with
						// row {2,0,1} and item_drop 1, enemy_idx 0 matches at i=1, so
						// drop_item_enemy_idx becomes 2. The <= 0 test keeps only the first match.
						if (_info.battle_encounter_info.enemy_pattern.item_drop - 1 == enemy_idx && drop_item_enemy_idx <= 0)
						{
							drop_item_enemy_idx = i + 1;
							Debug.Log("[Enemy Idx]" + enemy_idx + ":[DropItem Idx]" + drop_item_enemy_idx);
						}
						ecount_enemys[i].enemy_param_id = _info.battle_encounter_info.enemy_group[enemy_idx].enemy_cd;
						ecount_enemys[i].lv = _info.battle_encounter_info.enemy_group[enemy_idx].lv;
					}
				}
				ecount_boosts = new BattleManager.SetupParam.ENC_BOOST_MULTI_INFO();
				ecount_boosts.exp = _info.battle_encounter_info.boost_multiply.exp;
				ecount_boosts.item = _info.battle_encounter_info.boost_multiply.item;
				ecount_boosts.gold = _info.battle_encounter_info.boost_multiply.gold;
				// The three lot slots have a fixed order: index 0 is s_rare_lot, 1 is rare_lot and
				// 2 is normal_lot.
				ecount_items = new BattleManager.SetupParam.ENC_DROP_ITEM_INFO[3];
				ecount_items[0] = new BattleManager.SetupParam.ENC_DROP_ITEM_INFO();
				ecount_items[0].lot_set_no = _info.battle_encounter_info.drop_lotset.s_rare_lot.lotset;
				ecount_items[0].kind = _info.battle_encounter_info.drop_lotset.s_rare_lot.kind;
				ecount_items[1] = new BattleManager.SetupParam.ENC_DROP_ITEM_INFO();
				ecount_items[1].lot_set_no = _info.battle_encounter_info.drop_lotset.rare_lot.lotset;
				ecount_items[1].kind = _info.battle_encounter_info.drop_lotset.rare_lot.kind;
				ecount_items[2] = new BattleManager.SetupParam.ENC_DROP_ITEM_INFO();
				ecount_items[2].lot_set_no = _info.battle_encounter_info.drop_lotset.normal_lot.lotset;
				ecount_items[2].kind = _info.battle_encounter_info.drop_lotset.normal_lot.kind;
				ecount_tudura_item = new BattleManager.SetupParam.ENC_TUDURA_ITEM_INFO();
				ecount_tudura_item.item_id = _info.battle_encounter_info.drop_lotset.tsudura_log.drop_item_cd;
				ecount_tudura_item.num = _info.battle_encounter_info.drop_lotset.tsudura_log.num;
				// The normal pattern is copied every time, but normal drop_fever is replaced only
				// when the response has one, so a null leaves the earlier array in place.
				ecount_fairy_roulette.normal.pattern = new cArray<cint, int>(_info.battle_encounter_info.faily_roulette.normal.pattern);
				if (_info.battle_encounter_info.faily_roulette.normal.drop_fever != null)
				{
					cArray<cint, int>[] normal_fever = new cArray<cint, int>[_info.battle_encounter_info.faily_roulette.normal.drop_fever.Length];
					for (i = 0; i < _info.battle_encounter_info.faily_roulette.normal.drop_fever.Length; i++)
					{
						normal_fever[i] = new cArray<cint, int>(_info.battle_encounter_info.faily_roulette.normal.drop_fever[i]);
					}
					ecount_fairy_roulette.normal.drop_fever = normal_fever;
				}
				// The cookie pattern is cleared first, so a response without a fortune_cookie
				// pattern leaves it null. The cookie drop_fever is written only inside this
				// branch.
				ecount_fairy_roulette.cookie.pattern = null;
				if (_info.battle_encounter_info.faily_roulette.fortune_cookie.pattern != null)
				{
					ecount_fairy_roulette.cookie.pattern = new cArray<cint, int>(_info.battle_encounter_info.faily_roulette.fortune_cookie.pattern);
					if (_info.battle_encounter_info.faily_roulette.fortune_cookie.drop_fever != null)
					{
						cArray<cint, int>[] cookie_fever = new cArray<cint, int>[_info.battle_encounter_info.faily_roulette.fortune_cookie.drop_fever.Length];
						for (i = 0; i < _info.battle_encounter_info.faily_roulette.fortune_cookie.drop_fever.Length; i++)
						{
							cookie_fever[i] = new cArray<cint, int>(_info.battle_encounter_info.faily_roulette.fortune_cookie.drop_fever[i]);
						}
						ecount_fairy_roulette.cookie.drop_fever = cookie_fever;
					}
				}
				// Besides filling this parameter, the response updates the player's LuckyPower
				// directly.
				PlayDataManager.PlayerData.LuckyPower = _info.battle_encounter_info.force_drop_point;
			}
		}
	}

	[Serializable]
	public enum IconType
	{
		None,
		Town,
		Dungeon
	}

	private enum Arrow
	{
		Left,
		Down,
		Right,
		Up,
		Num
	}

	/// <summary>
	/// Pairs a field button with its map point, plus a search count and a cost that both start at
	/// -1.
	/// </summary>
	private class NodeButton
	{
		public FieldButton m_button;

		public GDSMapPoint.Point m_point;

		public int m_search_cnt = -1;

		public float m_cost = -1f;
	}

	public enum TouchPattern
	{
		None,
		Button,
		NamePlate
	}

	public enum PlaceEventType
	{
		None,
		EnterTown,
		EnterDungeon,
		LeaveDungeon,
		BattleEncount,
		GrandBossBattleEncount,
		TreasureBoxEncount,
		EnterPickingPoint,
		EnterItemPoint,
		MeetFieldPlayer,
		FieldEvent
	}

	/// <summary>
	/// Walks from _route_buttons[_start_idx] to the last button, one leg per adjacent pair. A start
	/// index of 0 is a fresh move and adds the touch effect, the focus on the player and
	/// CameraLerpPen. Any other index continues a route without them.
	/// </summary>
	public IEnumerator Move(FieldButton[] _route_buttons, GameObject _game_object, int _start_idx, MoveParam _move_param)
	{
		m_is_move_lock = true;
		m_is_moving = true;
		m_is_move_cansel = false;
		m_is_map_drag = false;
		m_is_lerp_cansel = false;
		m_is_move_end = false;
		m_is_camera_cansel_enable = true;
		m_save_prev_route = null;
		m_save_prev_route_idx = -1;
		// The target is the last element, so the route must hold at least one button.
		m_target_button = _route_buttons[_route_buttons.Length - 1];
		FieldButton[] field_buttons = m_field_buttons;
		foreach (FieldButton fieldButton in field_buttons)
		{
			fieldButton.DeleteBrightIcon();
			fieldButton.MaxBrightAlpha = 0f;
		}
		m_is_camera_lerp_pen_cansel = false;
		// The same mask is reset after the loop. The loop exits only through break, never return,
		// so the reset is always reached.
		MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain | MenuStateCtrl.MenuMask.SubMenuMyChara | MenuStateCtrl.MenuMask.SubMenuProp | MenuStateCtrl.MenuMask.SubMenuMake | MenuStateCtrl.MenuMask.SubMenuMyHome | MenuStateCtrl.MenuMask.SubMenuBack | MenuStateCtrl.MenuMask.SubMenuReturn | MenuStateCtrl.MenuMask.SubMenuMakePuzzle | MenuStateCtrl.MenuMask.FieldCamp | MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal | MenuStateCtrl.MenuMask.FieldMenuSubShop | MenuStateCtrl.MenuMask.FieldMenuSubTicket | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
		// Visibility is recorded before hiding so the window can be shown again when the move
		// ends.
		bool is_stamina_show = m_stamina_window != null && m_stamina_window.IsShow;
		if (m_stamina_window != null)
		{
			m_stamina_window.Hide();
		}
		if (_start_idx == 0)
		{
			if (_move_param.m_touch_pattern != TouchPattern.None)
			{
				yield return CoroutineInstance.StartCoroutine(ButtonTouchEffect(_game_object, _move_param.m_touch_pattern));
			}
			yield return CoroutineInstance.StartCoroutine(MoveCameraToPlayer(m_CameraCahraFocusMoveCoef, false));
		}
		if (m_road_line_obj == null)
		{
			CreateRouteLineObject(_route_buttons);
		}
		yield return null;
		if (_start_idx == 0)
		{
			yield return CoroutineInstance.StartCoroutine(CameraLerpPen(0.5f));
		}
		m_ArrowObjectNull.SetActive(false);
		m_MovePointNull.transform.localPosition = _game_object.transform.localPosition + m_MovePointOffset;
		SetVisibleMovePoint(true);
		m_is_moving = true;
		bool is_check_end = false;
		bool is_update_event_list = false;
		// Waits for the quest phase check. is_update_event_list becomes true if any update entry
		// has run_cmd_num above 0, and the scan stops at the first such entry.
		m_coroutiner.Start(QuestUtil.CheckUpdatablePhase(delegate(GDSQuestConfig.UpdateData[] x)
		{
			if (x != null)
			{
				foreach (GDSQuestConfig.UpdateData updateData in x)
				{
					if (is_update_event_list)
					{
						break;
					}
					is_update_event_list |= updateData.run_cmd_num > 0;
				}
			}
			is_check_end = true;
		}, false));
		while (!is_check_end)
		{
			yield return null;
		}
		// For example, 4 buttons give route_max_cnt 3 and legs j = 0, 1, 2, and the leg with j = 2
		// is the last.
		int route_max_cnt = _route_buttons.Length - 1;
		for (int j = _start_idx; j < route_max_cnt; j++)
		{
			Vector3[] map_point = GetPointList(_route_buttons[j], _route_buttons[j + 1]);
			if (map_point == null)
			{
				// A leg with no point list is skipped: no animation, no visit marking and no
				// event.
				continue;
			}
			FieldButton field_button = _route_buttons[j + 1];
			SetNowPoint(null);
			SetNowPoint(field_button);
			UpdateMove();
			bool is_event = false;
			bool is_move_last = j >= route_max_cnt - 1;
			EventParam event_param = new EventParam();
			event_param.m_obj = field_button.gameObject;
			event_param.m_move_cnt = j;
			event_param.m_move_num = route_max_cnt;
			event_param.m_move_last = is_move_last;
			event_param.m_move_buttons = _route_buttons;
			event_param.m_is_move_end = is_move_last;
			event_param.m_is_save_route = !is_move_last;
			event_param.m_is_stamina_check = _move_param.m_is_check_stamina;
			// The event type is found before the animation so MoveAnimetion knows whether this
			// stop has an event. It is checked again after arrival with m_is_move_end and
			// m_is_move_cansel, which can change while the player moves.
			PlaceEventType event_type = EventCheckType(event_param);
			if (event_type != PlaceEventType.None)
			{
				is_event = true;
			}
			if (m_player_hash_list != null)
			{
				// Other players standing on the reached button and not already moving are pushed
				// 50 units aside. The push is perpendicular to the line from the player to the
				// button, using a 90° turn about z.
				foreach (string key in m_player_hash_list.Keys)
				{
					MenuMovePlayer move_player = m_player_hash_list[key].GetComponent<MenuMovePlayer>();
					if (!(key == m_now_button.name) || move_player.IsMoving)
					{
						continue;
					}
					Vector3 vector = Quaternion.AngleAxis(90f, Vector3.forward) * (m_now_button.transform.localPosition - m_move_player.Position);
					Vector3 position = m_now_button.transform.localPosition + vector.normalized * 50f;
					m_player_hash_list[key].SetMove(position);
				}
			}
			bool is_update_event_button = IsUpdateQuestEventButton(m_now_button.name, is_update_event_list);
			yield return CoroutineInstance.StartCoroutine(MoveAnimetion(field_button.gameObject, map_point, _route_buttons, j, route_max_cnt, is_event, is_move_last, event_type, is_update_event_button));
			SetPointVisited(m_now_button.name, false, false);
			UpdateAroundButton();
			UpdateArrowObject();
			EventParam arrive_param = new EventParam();
			arrive_param.m_obj = field_button.gameObject;
			arrive_param.m_move_cnt = j;
			arrive_param.m_move_num = route_max_cnt;
			arrive_param.m_move_last = is_move_last;
			arrive_param.m_move_buttons = _route_buttons;
			arrive_param.m_is_move_end = m_is_move_end;
			arrive_param.m_is_save_route = !is_move_last && !m_is_move_cansel;
			arrive_param.m_is_stamina_check = _move_param.m_is_check_stamina;
			PlaceEventType arrive_event_type = EventCheckType(arrive_param);
			// The point is marked visited with the second flag set at the final stop, at a stop
			// with an event, or at a quest update point. Battle encounters are the exception.
			if ((arrive_param.m_is_move_end || arrive_event_type != PlaceEventType.None || is_update_event_button) && arrive_event_type != PlaceEventType.BattleEncount)
			{
				SetPointVisited(m_now_button.name, true, false);
			}
			// A quest update point ends the move here. It queues a POINT_VISIT phase update keyed
			// by the CRC32 of the button name, cuts the player's movement, and ends auto move by
			// clearing AutoDestPoint.
			if (is_update_event_button)
			{
				FieldEvent.AddEvent(new FieldEventUpdatePhase(GDSQuestConfig.PPS_TYPE.POINT_VISIT, CRC.CRC32(m_now_button.name)));
				m_move_player.IsMoveCut = true;
				is_update_event_list = false;
				if (m_is_auto_moving)
				{
					PlayDataManager.PlayerData.AutoDestPoint = 0u;
					m_is_auto_moving = false;
				}
				break;
			}
			// Runs the arrival's place event. The loop then stops if the scene is ending or the
			// move was cancelled.
			yield return CoroutineInstance.StartCoroutine(EventCheck(arrive_param));
			if (m_is_end_scene)
			{
				break;
			}
			if (m_is_move_cansel)
			{
				break;
			}
			if (PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT)
			{
				MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
			}
			// When the move ends on a dungeon map while the stamina window is showing another
			// message, the window switches to the INTO_DUNGEON message.
			if (m_stamina_window != null && m_stamina_window.IsShow && m_is_move_end)
			{
				uint placeMapID = m_field_config.GetPlaceMapID(field_button.gameObject.name);
				GDSMapConfig.MapBase mapBase = m_map_config.SearchMapBase(placeMapID);
				if (mapBase != null && mapBase.is_dungeon && m_stamina_window.MessageType != MenuStaminaWindow.MESSAGE_TYPE.INTO_DUNGEON)
				{
					m_stamina_window.Setup(MenuStaminaWindow.MESSAGE_TYPE.INTO_DUNGEON);
					m_stamina_window.Show();
				}
			}
		}
		m_ArrowObjectNull.SetActive(true);
		m_is_moving = false;
		IsHideRoute = false;
		m_is_move_lock = false;
		// The window is shown again only if it was visible when the move began and no place event
		// is still running.
		if (m_stamina_window != null && is_stamina_show && !m_is_place_event_running)
		{
			m_stamina_window.Show();
		}
		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain | MenuStateCtrl.MenuMask.SubMenuMyChara | MenuStateCtrl.MenuMask.SubMenuProp | MenuStateCtrl.MenuMask.SubMenuMake | MenuStateCtrl.MenuMask.SubMenuMyHome | MenuStateCtrl.MenuMask.SubMenuBack | MenuStateCtrl.MenuMask.SubMenuReturn | MenuStateCtrl.MenuMask.SubMenuMakePuzzle | MenuStateCtrl.MenuMask.FieldCamp | MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal | MenuStateCtrl.MenuMask.FieldMenuSubShop | MenuStateCtrl.MenuMask.FieldMenuSubTicket | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
	}

	/// <summary>
	/// Runs only when no place event is running, and either no field events are queued or the code
	/// is in auto mode. Auto mode means auto moving, or the only queued event is AUTO_MOVE.
	/// m_event_list is checked in order, and the first entry whose check function passes is the
	/// only one run.
	/// </summary>
	private IEnumerator EventCheck(EventParam _param)
	{
		bool is_auto_mode = m_is_auto_moving || (FieldEvent.eventNum == 1 && FieldEvent.IsStackEvent(FieldEvent.TYPE.AUTO_MOVE));
		if ((is_auto_mode || FieldEvent.eventNum <= 0) && !m_is_place_event_running)
		{
			PlaceEvent[] event_list = m_event_list;
			for (int i = 0; i < event_list.Length; i++)
			{
				PlaceEvent placeEvent = event_list[i];
				if (placeEvent.m_check_func(_param))
				{
					// If the stamina deduction for this event fails, nothing is run, auto move is
					// ended, and the search stops.
					if (_param.m_is_stamina_check && !DeltaStaminaEvent(placeEvent.m_event_type))
					{
						if (m_is_auto_moving)
						{
							PlayDataManager.PlayerData.AutoDestPoint = 0u;
							m_is_auto_moving = false;
						}
						break;
					}
					m_is_place_event_running = true;
					CoroutineTask task = new CoroutineTask(placeEvent.m_secence_func(_param));
					// The running flag stays set after a treasure item, a question item whose type
					// param is 0, or a MeetFieldPlayer event. Every other event clears it once its
					// scene coroutine completes.
					task = task.OnComplete(delegate
					{
						bool is_keep_running = false;
						if (placeEvent.m_event_type == PlaceEventType.EnterItemPoint && m_item_hash_list.ContainsKey(_param.m_obj.name))
						{
							FieldItemIcon fieldItemIcon = m_item_hash_list[_param.m_obj.name];
							if (fieldItemIcon != null && (fieldItemIcon.IsItemType(FieldItemIcon.ItemType.Treasure) || (fieldItemIcon.IsItemType(FieldItemIcon.ItemType.Question) && fieldItemIcon.GetTypeParam() == 0)))
							{
								is_keep_running = true;
							}
						}
						if (!is_keep_running && placeEvent.m_event_type != PlaceEventType.MeetFieldPlayer)
						{
							m_is_place_event_running = false;
						}
					});
					yield return CoroutineInstance.StartCoroutine(task);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Gathers the non-empty map model names of the field objects and waits one frame per name
	/// before calling _on_end. For example, three named objects take three frames.
	/// </summary>
	private IEnumerator SetupEventObject(Action _on_end)
	{
		List<string> model_names = new List<string>();
		GDSFieldConfig.FieldObject[] objects = m_field_config.ObjectList;
		foreach (GDSFieldConfig.FieldObject field_object in objects)
		{
			if (!string.IsNullOrEmpty(field_object.map_model_name))
			{
				model_names.Add(field_object.map_model_name);
			}
		}
		foreach (string model_name in model_names)
		{
			yield return null;
		}
		if (_on_end != null)
		{
			_on_end();
		}
	}

	/// <summary>
	/// Waits until every icon with m_get_flg set has reported its load, whether it succeeded or
	/// failed.
	/// </summary>
	public IEnumerator SetupPlayer(Action _callBackEnd)
	{
		// The counter goes up once for each icon set up and down once in that icon's load
		// callback, whatever the result. m_player_idx chooses the slot in m_field_player_icons.
		int load_cnt = 0;
		foreach (KeyValuePair<int, PlayerPointInfo> pair in m_player_pos_info)
		{
			if (pair.Value.m_get_flg)
			{
				int idx = pair.Value.m_player_idx;
				m_field_player_icons[idx].SetPlayerData(idx, pair.Value.m_player_id, pair.Value.m_status, pair.Value.m_player_message, pair.Value.m_pos, m_light_data, base.transform, pair.Value.m_ride_obj_id, delegate(bool f_is_success)
				{
					load_cnt--;
				});
				m_field_player_icons[idx].transform.localPosition = pair.Value.m_pos;
				m_field_player_icons[idx].name = pair.Value.m_name;
				m_field_player_icons[idx].IsItemSend = pair.Value.m_item_get_flg;
				load_cnt++;
			}
		}
		// If no entry has m_get_flg set, the callback runs at once, without waiting a frame.
		while (load_cnt > 0)
		{
			yield return null;
		}
		if (_callBackEnd != null)
		{
			_callBackEnd();
		}
	}
}
