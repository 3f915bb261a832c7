/*
 * Runs four place events that the player reaches while moving on the field: a treasure box, a
 * gathering (picking) point, a monster nest, and another player's meeting point. Each coroutine
 * waits on a server request or a yes/no window by polling flags that callbacks set. It then either
 * backs out through CanselMoveInEvent or ContinueMoveInEvent, or builds the event: it saves the
 * rest of the route, blurs the view, creates the battle map and hides the field objects. The
 * treasure box and meet-player events stay in this scene and hand control to a spawned component
 * whose OnPlayEnd callback finishes the event. The picking and nest events leave the scene through
 * EndScene with a ChangeSceneParam.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// フィールドのメインクラス
/// </summary>
public partial class FieldScript : MenuManagerBase
{
	/// <summary>
	/// Asks the server whether this box point gives an encounter. On failure it shows a retry
	/// message, cancels the move, re-enables input and re-shows the stamina window when stamina can
	/// no longer cover a field battle. On success it spawns FieldTreasureBox, swaps the field view
	/// for the battle map and starts the box's Play, and TrasureBoxEnd runs when that play ends.
	/// </summary>
	IEnumerator ToTreasureBoxEncout( EventParam _param, ItemIconPointInfo _point_info )
	{
		MonoBehaviour.print("TreasureBox");

		// スタミナ残量ウィンドウを消す
		if (m_stamina_window.IsShow)
			m_stamina_window.Hide();

		// Input stays disabled for the whole event: it is re-enabled on the failure path below, or
		// otherwise only at the end of TrasureBoxEnd.
		GameManager.DisableUIControl();

		// The request callback overwrites is_ok before it sets is_end, so when the wait loop
		// exits, is_ok always holds the request's real result.
		bool is_ok = true;
		bool is_end = false;

		// A new setup object for each encounter; RequestEncountTresureBox fills its location_id,
		// box_type and is_mimic, and any response passed to on_response is kept in
		// m_mimic_battle_info.
		m_treasurebox_param = new FieldTreasureBox.SetupParam();
		m_treasurebox_param.on_response = ( res ) => { m_mimic_battle_info  = res; };

		// dungeon_id and rank are not set here, but RequestEncountTresureBox copies them into the
		// request anyway; the same req_param is passed later to m_treasurebox.Play.
		TrapRoulette.RequestParam req_param = new TrapRoulette.RequestParam();
		req_param.location_id = (int)m_cur_area.area_id;
		req_param.object_id = _point_info.m_net_obj_id;

		// Started without yield return, so the loop below polls is_end to wait for the callback
		// instead.
		CoroutineInstance.StartCoroutine(RequestEncountTresureBox(m_treasurebox_param, req_param, (b) => { is_ok = b; is_end = true; }));

		while( !is_end )
		{
			yield return null;
		}

		if (!is_ok)
		{
			NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
			CanselMoveInEvent(_param);
			GameManager.EnableUIControl();

			// スタミナ残量ウィンドウを再表示させる
			bool is_enable_stamina_point = PlayDataManager.PlayerData.IsEnableStaminaPoint(
				GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point );
			
			if (!is_enable_stamina_point)
			{
				// スタミナが無くなったので表示する
				m_stamina_window.Show( 0.3f );
			}
			m_is_place_event_running = false;
			yield break;
		}

		// Loads the prefab, polls until it is ready, instantiates it as a sibling of this object,
		// then releases the loaded resource; the created instance stays.
		MenuResourceManager.LoadResource("FieldTreasureBox", 0);
		while (!MenuResourceManager.IsLoadedResource("FieldTreasureBox")) yield return null;
		m_treasurebox = MenuResourceManager.CreateGameObject("FieldTreasureBox").GetComponent<FieldTreasureBox>();
		m_treasurebox.transform.parent = transform.parent;
		MenuResourceManager.RemoveResource("FieldTreasureBox");

		// Stores the remaining route and an index one past the current move count, so a move that
		// had reached m_move_cnt 2 is saved with index 3.
		if (_param.m_is_save_route) {
			m_save_prev_route = ConvertButtonsToRouteNames(_param.m_move_buttons, _param.m_move_cnt);
			m_save_prev_route_idx = _param.m_move_cnt + 1;
		}

		// The blur must finish before the battle map is created and the field objects are hidden,
		// so the swap happens behind the blur.
		yield return CoroutineInstance.StartCoroutine(StartBlur( _param.m_obj, m_SecTreasureEncountBlur, BlurUIScript.BlurType.TresureEncount ));

		// The field root, m_bug, status root and field light are switched off here and the main
		// map is switched on; TrasureBoxEnd reverses each of these on its non-mimic path.
		MapManager.CreateMainMap(m_cur_btlmap_id, false);

		if (m_FieldRoot)
			m_FieldRoot.SetActive(false);

		if (m_bug)
			m_bug.gameObject.SetActive(false);

		if (m_StatusRoot)
			m_StatusRoot.SetActive(false);

		if (m_light_data)
			m_light_data.enabled = false;

		MapManager.GetMainMap().SetActive(true);

		ControlMessage.Close();

		NoticeBanner.SwitchActive(false, true, false);

		DeleteRoute();
		MenuMainStatus.DisableMenu();

		m_treasurebox.enabled = true;

		yield return null;

		// Initialize runs one frame after the component is enabled, using the setup param that the
		// server response filled.
		m_treasurebox.Initialize(m_treasurebox_param);

		// The closure keeps _param, so TrasureBoxEnd can find the box icon through
		// _param.m_obj.name and can forward _param to a battle.
		m_treasurebox.OnPlayEnd = () =>
		{
			TrasureBoxEnd(m_treasurebox, _param);
		};

		// Play runs on m_coroutiner and is not awaited, so this coroutine ends right after setting
		// the menu state while the box plays on.
		m_coroutiner.Start(m_treasurebox.Play(m_SecTreasureEncountBlur, req_param));

		GameManager.DisableUIControl();
		// The same mask is passed to SetMenuStateHide in ToMeetPlayerPoint; this path calls
		// ResetMenuStateDisable with it instead.
		MenuStateCtrl.ResetMenuStateDisable( 
			MenuStateCtrl.MenuMask.SubMenuMain | 
			MenuStateCtrl.MenuMask.SubMenuMyChara | 
			MenuStateCtrl.MenuMask.SubMenuProp | 
			MenuStateCtrl.MenuMask.SubMenuMake | 
			MenuStateCtrl.MenuMask.SubMenuMyHome | 
			MenuStateCtrl.MenuMask.SubMenuBack | 
			MenuStateCtrl.MenuMask.SubMenuReturn | 
			MenuStateCtrl.MenuMask.SubMenuMakePuzzle | 
			MenuStateCtrl.MenuMask.FieldCamp |
			MenuStateCtrl.MenuMask.FieldMenuSubSearch |
			MenuStateCtrl.MenuMask.FieldMenuSubHeal |
			MenuStateCtrl.MenuMask.FieldMenuSubShop |
			MenuStateCtrl.MenuMask.FieldMenuSubTicket |
			MenuStateCtrl.MenuMask.FieldMenuSubBanner );
		m_is_move_cansel = true;
	}

	/// <summary>
	/// Called through OnPlayEnd. It removes the opened box icon and refreshes the shader of the
	/// icons that remain, then either hands over to a battle for a mimic or restores everything
	/// that ToTreasureBoxEncout switched off.
	/// </summary>
	void TrasureBoxEnd(FieldTreasureBox _tresure_box, EventParam _param)
	{
		// 宝箱は必ず開けたらなくなる仕様
		if (m_item_hash_list.ContainsKey(_param.m_obj.name))
		{
			FieldItemIcon trche_box = m_item_hash_list[_param.m_obj.name];
			if (trche_box != null)
			{
				trche_box.transform.parent = null;
				GameObject.Destroy(trche_box.gameObject);
				m_item_hash_list.Remove(trche_box.name);
				// m_item_icon_info is keyed by the hash of the icon name, the same key used when
				// the point info is read in ToEnterPicking and ToEnterMonsterNest.
				m_item_icon_info[trche_box.name.GetHashCode()].m_get_flg = false;
			}
		}

		// キラキラシェーダーのアップデート
		if (m_item_hash_list.Count > 0)
		{
			Debug.Log("*** TrasureBoxEnd : Update KiraKiraShader");
			foreach( var it in m_item_hash_list )
			{
				FieldItemIcon icon = it.Value;
				if( icon != null )
				{
					icon.UpdateKiraKiraShader();
				}
			}
		}

		//ミミックエンカウント時はエンカウント処理に遷移
		if(_tresure_box.IsMimicEncount)
		{
			// On the mimic path ToBattleEncout takes over with the same _param; the field is not
			// restored here, and the box object and m_treasurebox_param are left in place.
			m_coroutiner.Start(ToBattleEncout(_param));
			return;
		}

		// From here on the non-mimic path undoes the encounter setup: it destroys the box,
		// restores the banner state, hides the battle map, reactivates the field objects and the
		// light, and enables the menu.
		m_treasurebox_param = null;
		GameObject.Destroy(_tresure_box.gameObject);
		NoticeBanner.SwitchActiveLastState();
		MapManager.GetMainMap().SetActive(false);

		if (m_FieldRoot)
			m_FieldRoot.SetActive(true);

		if (m_bug)
			m_bug.gameObject.SetActive(true);

		if (m_StatusRoot)
			m_StatusRoot.SetActive(true);

		if (m_light_data)
			m_light_data.enabled = true;
		
		MenuMainStatus.EnableMenu();

		m_move_player.UpdatePlayerAnime();

		MenuFade.PlayFadeIn(false, 1.0f, MenuFade.FadeDepth.Top, true);

		//スタミナ切れになったのでウィンドウを出す
		bool result = PlayDataManager.PlayerData.StaminaPoint
						<= MenuTutorial.STAMINA_POINT;
		// The tutorial text uses the MenuTutorial.STAMINA_POINT threshold. The stamina window uses
		// a separate check: whether the field battle stamina cost can still be paid.
		if(result) {
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
		}
		if(!PlayDataManager.PlayerData.IsEnableStaminaPoint(
							GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point))
		{
			//スタミナが無くなったので表示する
			m_stamina_window.Show(0.3f);
		}

		// 会心攻撃で覚醒値が上昇していたら
		if (PlayDataManager.NetworkSystemData.chrgStatusUp)
		{
			// The flag is cleared before the card is shown, so the upgrade card appears once,
			// going from StatusCard - 1 to StatusCard.
			PlayDataManager.NetworkSystemData.SaveChargeStatusUp(false);

			GameManager.ShowUpgradeStatusCard(PlayDataManager.PlayerData.StatusCard - 1, 
													PlayDataManager.PlayerData.StatusCard);
		}

		// フィールド用BGMを再設定する。イベントバトルなどから復帰するパターンもあるのでここで
		SoundUtil.PlayBGM( "bgm_field", 1.0f, 0.0f, 1.0f );

		// Input and the place-event flag are released only after the BGM and UI are restored, and
		// Resume runs last.
		GameManager.EnableUIControl();
		m_is_place_event_running = false;
		Resume();
	}

	/// <summary>
	/// Copies the four request fields, registers the net task and polls until it is done, then
	/// parses the response into _box_param. The fields are written before the failure check, so
	/// _box_param is filled even when false is reported. A null _onEnd is allowed.
	/// </summary>
	public static IEnumerator RequestEncountTresureBox(FieldTreasureBox.SetupParam _box_param, TrapRoulette.RequestParam _req_param, Action<bool> _onEnd )
	{
		Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasure_box req = new Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasure_box();
		req.location_id = _req_param.location_id;
		req.object_id	= _req_param.object_id;
		req.dungeon_id	= _req_param.dungeon_id;
		req.rank		= _req_param.rank;

		int task_id = NetTask.Regist( Net.ActionApi.EncounterTreasureboxStored_encounter_treasure_box( req ) );
		while( !NetTask.IsDone( task_id ) )
		{
			yield return null;
		}

		Net.EncounterTreasureboxStoredAction.ResponseParam_encounter_treasure_box res = Net.ActionApi.EncounterTreasureboxStored_encounter_treasure_boxResponse( NetTask.GetResult( task_id ) );
		_box_param.location_id = (uint)_req_param.location_id;
		// box_level is offset by one, so a box_level of 3 gives TBOX_TYPE value 2; a box_cd of 0
		// marks the box as a mimic.
		_box_param.box_type = (Prize.TBOX_TYPE)( res.box_level - 1 );
		_box_param.is_mimic = ( res.box_cd == 0 );

		// 失敗したら抜ける
		if( res.is_ok == false || ( ( res.box_level == 0 ) && ( res.box_cd == 0 ) ) )
		{
			// Failure means the server said not ok, or it returned both box_level 0 and box_cd 0;
			// a box_cd of 0 with a nonzero level still passes as a mimic.
			if( _onEnd != null )
				_onEnd( false );

			yield break;
		}

		if( _onEnd != null )
			_onEnd( true );
	}

	/// <summary>
	/// Resolves the picking type and the tool level it needs, checks that the player may pick
	/// there, consumes stamina and tells the server. It then blurs and fades out, hides the field
	/// objects, removes the icon and ends the scene toward the battle scene with the pick type and
	/// encount id.
	/// </summary>
	IEnumerator ToEnterPicking( EventParam _param )
	{
		MonoBehaviour.print("EnterPicking");

		// 戻るキー押下によるシーン破棄を防止する
		GameManager.DisableUIControl();
		// Unlike the treasure box path, is_ok starts false and only the success branch of the
		// callback sets it.
		bool is_ok = false;
		bool is_end = false;

		// The point info is read through the hash of the touched object's name.
		ItemIconPointInfo info = m_item_icon_info[_param.m_obj.name.GetHashCode()];
		if( info == null )
			yield break;
		
		// Question icons use the server pick type when it is 0 or more. A negative value means a
		// random choice from the enabled types, and Range's exclusive upper bound keeps the index
		// inside the array. Mine is used when that array is null or the icon is not in
		// m_item_hash_list. Other icons report their own type.
		PickingManager.PickingType pick_type = PickingManager.PickingType.None;
		if (m_item_hash_list.ContainsKey(_param.m_obj.name))
		{
			FieldItemIcon item = m_item_hash_list[_param.m_obj.name];
			if( item.IsItemType( FieldItemIcon.ItemType.Question ) )
			{
				int type = m_item_icon_info[_param.m_obj.name.GetHashCode()].m_net_obj_pick_type;
				if( type >= 0 )
					pick_type = (PickingManager.PickingType)type;
				else
				{
					// ランダムで出現する採取ポイントはここで種類を決める
					PickingManager.PickingType[] type_array = PickingManager.GetEnablePickingType();
					if( type_array != null )
						pick_type = type_array[ UnityEngine.Random.Range(0, type_array.Length) ];
					else
						pick_type = PickingManager.PickingType.Mine;
				}
			}
			else
				pick_type = item.GetPickingType();
		}
		else
			pick_type = PickingManager.PickingType.Mine;
				
		// エンカウントIDを構成
		ulong encount_id = GDSEncountConfig.MakeGatherEncountID(
																m_cur_area.area_id,
																PlayDataManager.PlayerData.StoneLv,
																pick_type);

		//エンカウントIDから採取できる道具レベルを取ります
		GDSEncountConfig encount_confing = GameDataManager.EncountConfig;
		// The level falls back to 5 when there is no config, no matching table or an empty
		// data_list; otherwise it is the first entry's param_lv.
		int lv = 5;
		if (encount_confing != null)
		{
			GDSEncountConfig.EncountTable table
								= encount_confing.SearchEncountTable(encount_id);
			if(table != null)
			{
				if(table.data_list != null
					&& table.data_list.Length > 0)
				{
					lv = table.data_list[0].param_lv;
					Debug.Log("PickingLv:" + lv);
				}
			}
		}
		bool is_enable_pick =  PickingManager.IsEnableEnterPicking((byte)lv, pick_type);
		if( !is_enable_pick )
		{
			// エラー表示
			MenuResourceManager.LoadResource("TouchWaitWindow", 0);
			while (!MenuResourceManager.IsLoadedResource("TouchWaitWindow")) yield return null;

			MenuTouchWaitWindow window = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
			if (window != null)
			{
				string error_message = GameDataManager.SystemText.SearchTextString("picking_lv_limit_message", (int)pick_type);

				// The message gets the level and the level minus three, so lv 5 fills {0} with 5
				// and {1} with 2.
				error_message = string.Format(error_message, lv, lv - 3);		// 仕様書ではlv-5が最小ですが拡張で-3まで出来るようにしています

				window.WinText.text = error_message;
				window.IsUseFadeIn = true;
				window.IsUseFadeOut = true;
				window.IsAutoResize = true;
				window.IsAutoDelete = true;
				// The window deletes itself when closed; the loop waits for that, and then the
				// move is cancelled with no stamina spent and no request sent.
				window.ShowByMyself();

				while (window.IsShow)
				{
					yield return null;
				}
			}
			CanselMoveInEvent( _param );
			yield break;
		}

		// スタミナ消費
		if( DeltaStaminaPointField() == false )
		{
			// When DeltaStaminaPointField returns false, the move is cancelled before any server
			// request.
			CanselMoveInEvent( _param );
			yield break;
		}

		// 採集ポイントに入ったのリクエスト
		yield return CoroutineInstance.StartCoroutine(PickingManager.RequestDicePickFieldOnNetwork(
			(int)m_cur_area.area_id, info.m_net_obj_id, PlayDataManager.PlayerData.StoneLv,
			(Net.GatherStoredAction.ResponseParam_dice_field_gather res) =>
		{
			// On failure the callback itself shows the retry message and cancels the move, so the
			// code after the wait only re-enables input; is_end is set in both cases.
			if (res.is_ok)
			{
				is_ok = true;
			}
			else
			{
				NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
				CanselMoveInEvent( _param );
			}
			is_end = true;
		}));

		while (is_end == false)
		{
			yield return null;
		}

		if (is_ok == false)
		{
			GameManager.EnableUIControl();
			yield break;
		}

		// 採集できるレベルをセットする
		PickingManager.SetPickPointLv((byte)lv);

		// Same route saving as the other events: index one past m_move_cnt.
		if (_param.m_is_save_route) {
			m_save_prev_route = ConvertButtonsToRouteNames(_param.m_move_buttons, _param.m_move_cnt);
			m_save_prev_route_idx = _param.m_move_cnt + 1;
		}

		ControlMessage.Close();

		// Timing: a short pause, then a blur lasting the blur plus fade time, a wait for a
		// fraction of the blur set by BLUR_WAIT_TIMING_RATE, a fade-out, and polling until both
		// the fade and the blur report finished.
		yield return new WaitForSeconds(0.1f);

		yield return CoroutineInstance.StartCoroutine(StartBlur(_param.m_obj, m_SecEnemyEncountBlur + m_SecEnemyEncountFade, BlurUIScript.BlurType.TresureEncount));

		yield return new WaitForSeconds(m_SecEnemyEncountBlur * BLUR_WAIT_TIMING_RATE);

		MenuFade.PlayFadeOut(false, m_SecEnemyEncountFade, MenuFade.FadeDepth.Top, true);

		while (MenuFade.IsPlaying() || MenuFade.IsBluring)
		{
			yield return null;
		}



		MapManager.CreateMainMap(m_cur_btlmap_id, false);

		// These objects are looked up by name; GameObject.Find returns only active objects, so a
		// root that is already inactive is skipped.
		GameObject field_root = GameObject.Find("FieldRoot");
		if (field_root != null)
			field_root.SetActive(false);

		GameObject player_status = GameObject.Find("Menu_PlayerStatus");
		if (player_status != null)
			player_status.SetActive(false);

		GameObject place_root = GameObject.Find("PlaceRoot");
		if (place_root != null)
			place_root.SetActive(false);

		// point_id comes from m_now_button rather than from _param.m_obj, and encount_id is the
		// same id used above to look up the level.
		ChangeSceneParam prm = new ChangeSceneParam();
		prm.next_scene = (int)MsSceneState_Field.NEXT_SCENE.TO_BATTLE;
		prm.point_id = m_now_button.name;
		prm.pick_type = pick_type;

		if( m_cur_area != null )
			prm.encount_id = encount_id;

		// The gathered point icon is removed and its m_get_flg cleared before the scene ends, as
		// TrasureBoxEnd does for boxes.
		if (m_item_hash_list.ContainsKey(_param.m_obj.name))
		{
			FieldItemIcon item_icon = m_item_hash_list[_param.m_obj.name];
			if (item_icon != null)
			{
				item_icon.transform.parent = null;
				GameObject.Destroy(item_icon.gameObject);
				m_item_hash_list.Remove(item_icon.name);
				m_item_icon_info[item_icon.name.GetHashCode()].m_get_flg = false;
			}
		}

		EndScene(prm);
	}

	/// <summary>
	/// MonsterNest icons ask yes/no with the den name first; any other icon enters without asking.
	/// After a yes it checks stamina, fetches the floor from the server, sets up DungeonHaunt with
	/// the floor seed, confirms the den encounter, removes the icon and ends the scene toward the
	/// dungeon.
	/// </summary>
	IEnumerator ToEnterMonsterNest( EventParam _param, FieldItemIcon _item )
	{
		bool result = true;

		uint field_id = 0;
		uint area_id = 0;
		string name_str = string.Empty;
		bool is_sel_no = false;

		GDSFieldConfig.Point point = m_field_config.SearchPoint(_param.m_obj.name);
		ItemIconPointInfo info = m_item_icon_info[_item.name.GetHashCode()];

		if (point == null)
			yield break;
		if( info == null )
			yield break;

		int obj_id = info.m_net_obj_id;

		// Remembers whether the stamina window was visible so it can be shown again at the end;
		// that happens on the scene-ending path as well as on a cancel.
		bool is_stamina_window = m_stamina_window != null && m_stamina_window.IsShow;
		// スタミナ残量ウィンドウを消す
		if (m_stamina_window != null && is_stamina_window)
			m_stamina_window.Hide();

		if (_item.IsItemType(FieldItemIcon.ItemType.MonsterNest)) 
		{
			field_id = PlayDataManager.PlayerData.CurFieldID;
			area_id = point.area_id;
			// The text key is the area id padded to four digits, so area 12 reads "haunt_a0012",
			// with the entry chosen by StoneLv - 1.
			name_str = GameDataManager.SystemText.SearchTextString("haunt_a" + area_id.ToString("d4"),
																	PlayDataManager.PlayerData.StoneLv - 1);
			string info_str = GameDataManager.SystemText.SearchTextString("field_menu_dug_in");

			m_yes_no_win.ResetParam();
			m_yes_no_win.Window.transform.localPosition = new Vector3(320.0f, -728.0f, 0.0f);
			m_yes_no_win.WinSpr.transform.localScale = new Vector3(468.0f, 146.0f, 1.0f);
			m_yes_no_win.WinText.text =  name_str + "\n" + info_str;

			// Yes turns off the window's fade-out; No sets is_sel_no, which later selects
			// ContinueMoveInEvent instead of CanselMoveInEvent.
			m_yes_no_win.ClickEvent = (bool b) =>
			{
				if (b) {
					m_yes_no_win.IsUseFadeOut = false;
				}
				else {
					is_sel_no = true;
				}
			};

			yield return CoroutineInstance.StartCoroutine(m_yes_no_win.ShowWindow());

			result = m_yes_no_win.Result;

			// 未拾得のアイテムがあるかチェック
			if( result == true )
			{
				bool is_show_over_message = false;
				// CheckItemOver's return value says whether a message is shown; its close callback
				// clears the flag, and after waiting the entry is cancelled instead of retried.
				is_show_over_message = GameManager.CheckItemOver( GameDataManager.SystemText.SearchTextString("sys_item_over"), () => { is_show_over_message = false; } );


				// 確認があるので入るのがキャンセルされた場合はエンカウントから抜ける
				if( is_show_over_message == true )
				{
					while(is_show_over_message == true)
					{
						yield return null;
					}

					CanselMoveInEvent( _param );
					yield break;
				}
			}
		}
		else 
		{
			// Non-nest icons skip the dialog and the item check and go straight to the stamina and
			// server steps.
			result = true;

			field_id = PlayDataManager.PlayerData.CurFieldID;
			area_id = point.area_id;
			name_str = GameDataManager.SystemText.SearchTextString("haunt_a" + area_id.ToString("d4"), 
																	PlayDataManager.PlayerData.StoneLv - 1);
		}

		Net.MonstersDenStoredAction.ResponseParam_get_floor res_floor = null;

		if (result == true)
		{
			// スタミナ消費
			if( DeltaStaminaDungeonIn(false) == false )
			{
				// A failed stamina deduction shows the tutorial text at or below the threshold and
				// always shows the stamina window before cancelling.
				if (PlayDataManager.PlayerData.StaminaPoint
						<= MenuTutorial.STAMINA_POINT)
				{
					MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
				}
				m_stamina_window.Show( 0.3f );
				CanselMoveInEvent( _param );
				yield break;
			}

			// ネット情報取得
			bool is_ok = false;
			// The callback delivers both the success flag and the floor response; the response may
			// be present even on failure and carries the error code.
			yield return CoroutineInstance.StartCoroutine( MenuGameDataUtil.SendHaundGetFloorCoroutine( area_id, (uint)obj_id,
																										(b, x ) =>
			{
				is_ok = b;
				res_floor = x;
			}));

			if( is_ok == false )
			{
				result = false;

				if( res_floor != null )
				{
					// For these two errors the game returns to the title, and the endless yield
					// keeps this coroutine from doing anything else while that scene change runs.
					if( (NetErrorCode.ErrorCode)res_floor.error_code == NetErrorCode.ErrorCode.dungeon_rank_closed_condition ||
						(NetErrorCode.ErrorCode)res_floor.error_code == NetErrorCode.ErrorCode.dungeon_exited )
					{
						CoroutineInstance.StartCoroutine( MenuGameDataUtil.ReturnToTitle() );
						while( true ) yield return null;
					}
				}

				// Any other failure shows the retry message and waits for it to close; result is
				// then false, so the else branch below cancels the move because is_sel_no is still
				// false.
				NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
				while (NetTask.IsShowMessageEx()) yield return null;
			}
		}

		if( result == true )
		{
			if (_param.m_is_save_route) {
				m_save_prev_route = ConvertButtonsToRouteNames(_param.m_move_buttons, _param.m_move_cnt);
				m_save_prev_route_idx = _param.m_move_cnt + 1;
			}

			GameManager.DisableUIControl();

			SoundUtil.PlaySE( "se_fld_enter_dungeon" );

			yield return new WaitForSeconds(0.3f);

			SoundManager.PauseBGM(true, 1.0f);

			TrialReset.FadeOut( 0.001f );

			yield return CoroutineInstance.StartCoroutine(StartBlur(_param.m_obj, m_SecEnemyEncountBlur + m_SecEnemyEncountFade, BlurUIScript.BlurType.TresureEncount));

			yield return new WaitForSeconds(m_SecEnemyEncountBlur * BLUR_WAIT_TIMING_RATE);

			MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);

			while (MenuFade.IsPlaying())
			{
				yield return null;
			}


			// A random seed over the int range is only a fallback; a floor response replaces it
			// with the server's floor_seed.
			int floor_seed = UnityEngine.Random.Range( int.MinValue, int.MaxValue );
			if( res_floor != null )
			{
				floor_seed = (int)res_floor.floor_info.floor_seed;
			}
			PlayDataManager.DungeonStatus.DungeonHaunt.Setup(
																area_id,
																PlayDataManager.PlayerData.StoneLv,
																(uint)obj_id,
																floor_seed);


			// 通信の情報から作り直し
			if( res_floor != null )
			{
				// HauntConvertFloorInfo rebuilds the current course from the server floor info;
				// the place index of its current point is then sent in the den encounter request.
				DungeonState.Course course = PlayDataManager.DungeonStatus.DungeonHaunt.State.CurrentCourse;
				GnUtil.HauntConvertFloorInfo( res_floor, ref course );


				if( result == true )
				{
					// 自分がいるかどうかの情報を取得
					bool is_ok = false;
					yield return CoroutineInstance.StartCoroutine( MenuGameDataUtil.RequestEncountInfo(
						(int)area_id, 0, course.GetPlaceIndex( course.CurrentPointId ),
						Net.ApiCommonData.EncountEventType.Den, ( res ) =>
					{
					}, ( b, err ) =>
					{
						// A den that is already encountered counts as success; any other failure
						// returns to the title and ends this coroutine.
						is_ok = ( b || err == NetErrorCode.ErrorCode.den_already_encounted );
						
					}, false ) );

					if( is_ok == false )
					{
						CoroutineInstance.StartCoroutine( MenuGameDataUtil.ReturnToTitle() );
						yield break;
					}
				}
			}


			// The name is read into a local before Destroy. Unity defers the actual destruction to
			// the end of the frame, which is why _item.name is still readable for point_id below.
			_item.transform.parent = null;
			string name = _item.name;
			GameObject.Destroy(_item.gameObject);
			m_item_hash_list.Remove(name);
			m_item_icon_info[name.GetHashCode()].m_get_flg = false;

			ChangeSceneParam prm = new ChangeSceneParam();
			prm.next_scene = (int)MsSceneState_Field.NEXT_SCENE.TO_DUNGEON;
			prm.dug_type = DungeonType.Haunt;
			prm.point_id = _item.name;
			prm.map_id = 0;
			EndScene(prm);
		}
		else
		{
			// is_sel_no separates a No answer, which continues the move, from server failures,
			// which cancel it.
			if( !is_sel_no )
				CanselMoveInEvent( _param );
			else
				ContinueMoveInEvent( _param );
		}

		if(is_stamina_window) {
			m_stamina_window.Show( 0.3f );
		}
	}

	/// <summary>
	/// Looks up the other player by the touched object's name and asks yes/no with that player's
	/// name. On yes it spawns FieldMeetPlayer in place of the field, registers the encounter,
	/// initializes the component with the player's data and plays it, and EndMeetPlayer runs when
	/// play ends. Otherwise it restores the stamina window and either continues or cancels the
	/// move.
	/// </summary>
	IEnumerator ToMeetPlayerPoint( EventParam _param )
	{
		MonoBehaviour.print("MeetPlayerPoint");

		if( m_player_hash_list == null )
			yield break;
		if( !m_player_hash_list.ContainsKey(_param.m_obj.name) )
			yield break;

		FieldPlayerData player = m_player_hash_list[_param.m_obj.name];

		bool result = true;
		bool is_sel_no = false;

		bool is_stamina_window = m_stamina_window != null && m_stamina_window.IsShow;
		// スタミナ残量ウィンドウを消す
		if (m_stamina_window != null && is_stamina_window)
			m_stamina_window.Hide();

		// 画面タッチを待つ
		{
			m_yes_no_win.ResetParam();
			m_yes_no_win.Window.transform.localPosition = new Vector3(320.0f, -728.0f, 0.0f);
			m_yes_no_win.WinSpr.transform.localScale = new Vector3(468.0f, 146.0f, 1.0f);
			m_yes_no_win.WinText.text = string.Format( GameDataManager.SystemText.SearchTextString("field_menu_player_point_in"),
																player.GetStatus().Name );

			m_yes_no_win.ClickEvent = (bool b) =>
			{
				if(b)
				{
					m_yes_no_win.IsUseFadeOut = false;
				}
				else
				{
					is_sel_no = true;
				}
			};

			yield return CoroutineInstance.StartCoroutine( m_yes_no_win.ShowWindow() );

			result = m_yes_no_win.Result;
		}

		if (result == true)
		{
			GameManager.DisableUIControl();

			// A fixed one-second pause before the prefab is loaded.
			yield return new WaitForSeconds(1.0f);
		
			MenuResourceManager.LoadResource("FieldMeetPlayer", 0);
			while (!MenuResourceManager.IsLoadedResource("FieldMeetPlayer")) yield return null;
			FieldMeetPlayer meet_player = MenuResourceManager.CreateGameObject("FieldMeetPlayer").GetComponent<FieldMeetPlayer>();
			meet_player.transform.parent = transform.parent;
			MenuResourceManager.RemoveResource("FieldMeetPlayer");

			if(_param.m_is_save_route) {
				m_save_prev_route = ConvertButtonsToRouteNames(_param.m_move_buttons, 
																_param.m_move_cnt);
				m_save_prev_route_idx = _param.m_move_cnt + 1;
			}

			yield return CoroutineInstance.StartCoroutine( StartBlur(_param.m_obj, 
															m_SecTreasureEncountBlur, 
															BlurUIScript.BlurType.TresureEncount) );

			MapManager.CreateMainMap(m_cur_btlmap_id, false);

			// Unlike the treasure box path, m_bug is not hidden here.
			if (m_FieldRoot) {
				m_FieldRoot.SetActive(false);
			}

			if (m_StatusRoot) {
				m_StatusRoot.SetActive(false);
			}

			if (m_light_data) {
				m_light_data.enabled = false;
			}

			MapManager.GetMainMap().SetActive(true);

			ControlMessage.Close();

			NoticeBanner.SwitchActive(false, true, false);

			DeleteRoute();
			MenuMainStatus.DisableMenu();

			// Hides the same sub menu and field menu set that the treasure box path passes to
			// ResetMenuStateDisable.
			MenuStateCtrl.SetMenuStateHide( 
				MenuStateCtrl.MenuMask.SubMenuMain | 
				MenuStateCtrl.MenuMask.SubMenuMyChara | 
				MenuStateCtrl.MenuMask.SubMenuProp | 
				MenuStateCtrl.MenuMask.SubMenuMake | 
				MenuStateCtrl.MenuMask.SubMenuMyHome | 
				MenuStateCtrl.MenuMask.SubMenuBack | 
				MenuStateCtrl.MenuMask.SubMenuReturn | 
				MenuStateCtrl.MenuMask.SubMenuMakePuzzle | 
				MenuStateCtrl.MenuMask.FieldCamp |
				MenuStateCtrl.MenuMask.FieldMenuSubSearch |
				MenuStateCtrl.MenuMask.FieldMenuSubHeal |
				MenuStateCtrl.MenuMask.FieldMenuSubShop |
				MenuStateCtrl.MenuMask.FieldMenuSubTicket |
				MenuStateCtrl.MenuMask.FieldMenuSubBanner );
			
			meet_player.enabled = true;

			yield return null;

			// The encounter is registered and awaited through m_coroutiner before the meeting
			// component is initialized.
			yield return m_coroutiner.StartChild( MenuFriend.RegistEncounterList( player.PlayerID, null ), null);

			meet_player.Initialize(player.GetCharacter(),
				player.GetStatus(),
				player.IsItemSend,
				player.PlayerMessage);

			// The closure passes the component's bool result, the component and the point name to
			// EndMeetPlayer.
			meet_player.OnPlayEnd = (bool x) =>
				{
					EndMeetPlayer(x, meet_player, _param.m_obj.name);
				};

			m_coroutiner.Start(meet_player.Play(m_SecTreasureEncountBlur));

			GameManager.DisableUIControl();

			m_is_move_cansel = true;
		}
		else
		{
			// The stamina window is shown again only on this path; on the yes path it stays hidden
			// while the meeting plays.
			if( m_stamina_window != null && is_stamina_window )
				m_stamina_window.Show( 0.3f );

			if( !is_sel_no )
			{
				CanselMoveInEvent( _param );
				m_is_place_event_running = false;
			}
			else
			{
				ContinueMoveInEvent( _param );
				m_is_place_event_running = false;
			}
		}
	}
}
