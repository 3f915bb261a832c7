/*
 * Pulls stored player data from the game server and writes it into the shared static play-data
 * objects (PlayDataManager, GameDataManager and the objects they hold). Most data kinds come as a
 * pair: a SetTask* method fills a request parameter object, adds it to a Net.ActionTask with its
 * matching Update* callback, and returns the int from ActionTask.Add. CheckTaskEnumrator runs a
 * list of such SetTask* delegates against one task, registers that task with NetTask, and yields
 * each frame until NetTask reports it done. Most Update* callbacks return without writing anything
 * when the result is null or not ok. UpdateProgressStatus and UpdateBattleJob call other callbacks
 * directly with the same result, so those reads share one response.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using Net;

/**
 * ネットワーク用データを取得するタスクを作るためのクラス.
 */
public class NetTaskData
{
	/********/
	// こっちを使うように

	// チェックリストからActionTaskをタスクリストに追加する
	// デフォルトでは常に強制ネットワークチェックする（保存データ無視）
	public static System.Collections.IEnumerator CheckTaskEnumrator
	(
		System.Func<Net.ActionTask, int>[] _list,
		bool _no_save_reserve = true
	)
	{
		// One task per call collects every request the delegates add, so all of them are
		// registered and waited on together.
		Net.ActionTask task = new Net.ActionTask();

		// デリゲートから、追加
		foreach (System.Func<Net.ActionTask, int> act in _list) {
			// Each delegate is expected to call Add on the shared task, as the SetTask* methods
			// do; their int return values are discarded here. Array order becomes Add order, and
			// an empty array registers a task with no requests.
			act(task);	// デリゲート
		}

		// Both static NetTask flags are set before Regist so they are in place when this task is
		// registered. NoAssetCheckOnce is set on every call; NoSaveSyncFlag only when
		// _no_save_reserve is true, which is the default.
		NetTask.NoAssetCheckOnce = true;	// ローカルキャッシュみょ

		if (_no_save_reserve) {
			NetTask.NoSaveSyncFlag = true;	// プレイデータにネット反映予約しない
		}

		// The id from Regist is the only handle this method keeps, and IsDone is polled with it.
		int task_id = NetTask.Regist(task);

		// Yields null once per frame until NetTask reports the id done, so a caller that runs this
		// as a coroutine or yields on it resumes only after that point.
		while (!NetTask.IsDone(task_id)) {
			yield return null;
		}
	}

	/********/
	// ストレージ  
	public static int SetTaskStorageAll(Net.ActionTask _task)
	{
		// Asks by name for the common_item data, which the callback syncs with the ALL category
		// bit, unlike the pouch requests below that go through the by-field API.
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.common_item;

		// The callback is passed as a method group; ActionTask later calls it with the result and
		// an object argument.
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateStorageAll);
	}

	public static void UpdateStorageAll(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			// A missing or failed response leaves the local inventory unchanged.
			return;
		}

		// The response type must match the by_name request built in SetTaskStorageAll; the
		// by_field helpers use a different response decoder.
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// The inventory object from PlayDataManager is passed to the sync helper, which updates
		// it; common_item is passed by ref, so the helper may also change the response's array.
		GDDInventoryStatus items_data = PlayDataManager.InventoryStatus;

		// ストレージ全部
		GnUtil.SyncCommonItemServerToLocal(
			ref param.common_item,
			items_data,
			GDDInventoryStatus.DEL_CATEGORY_BIT.ALL
		);
	}

	/// <summary>
	/// Uses the by-field API, so only the item types listed in type_list are requested rather than
	/// the whole stored item set.
	/// </summary>
	public static int SetTaskPouchAll(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_field request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();
		request_param.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.common_item;
		// A single PouchAll entry; SetTaskPouchAll_Important adds Important to the same kind of
		// list.
		request_param.common_item.type_list = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.ReqCommonItemInfo.Type[] {
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.ReqCommonItemInfo.Type.PouchAll
		};

		// UpdatePouchAll pairs this narrower request with the POUCH_ALL delete bit, so only pouch
		// categories are cleared before the server items are written back.
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_field(request_param), UpdatePouchAll);
	}

	public static void UpdatePouchAll(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			// Failure leaves pouch and equipment untouched, since the clearing happens inside the
			// sync call below.
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_field param =
			Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(_result);

		// Same flow as UpdateStorageAll except for the delete bit passed to the sync helper.
		GDDInventoryStatus items_data = PlayDataManager.InventoryStatus;

		// ポーチ全部
		GnUtil.SyncCommonItemServerToLocal(
			ref param.common_item,
			items_data,
			GDDInventoryStatus.DEL_CATEGORY_BIT.POUCH_ALL	// ポーチから該当カテゴリをクリア（装備も削除される）
		);
	}

	/// <summary>
	/// Builds the same by-field common_item request as SetTaskPouchAll, but without naming
	/// PouchAll.
	/// </summary>
	public static int SetTaskPouchEquipment(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_field request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();
		request_param.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.common_item;
		// The one-element array is never assigned, so its single entry holds the default value of
		// the Type enum.
		request_param.common_item.type_list = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.ReqCommonItemInfo.Type[1];

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_field(request_param), UpdatePouchEquipment);
	}

	public static void UpdatePouchEquipment(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_field param =
			Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(_result);

		GDDInventoryStatus items_data = PlayDataManager.InventoryStatus;

		// 装備
		GnUtil.SyncCommonItemServerToLocal(
			ref param.common_item,
			items_data,
			GDDInventoryStatus.DEL_CATEGORY_BIT.EQUIP	// ポーチから該当カテゴリをクリア
		);
	}

	/// <summary>
	/// Requests PouchAll and Important together in one by-field call.
	/// </summary>
	public static int SetTaskPouchAll_Important
	(
		Net.ActionTask _task
	)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_field request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();
		request_param.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.common_item;
		// Two entries in one list; the server answers both in one common_item response that
		// UpdatePouchAll_Important syncs.
		request_param.common_item.type_list = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.ReqCommonItemInfo.Type[] {
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.ReqCommonItemInfo.Type.PouchAll,
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.ReqCommonItemInfo.Type.Important
		};

		// The callback uses POUCH_ALL_IMPORTANT so that the cleared categories match the two
		// requested types.
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_field(request_param), UpdatePouchAll_Important);
	}

	public static void UpdatePouchAll_Important(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_field param =
			Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(_result);

		GDDInventoryStatus items_data = PlayDataManager.InventoryStatus;

		// ポーチ全部
		GnUtil.SyncCommonItemServerToLocal(
			ref param.common_item,
			items_data,
			GDDInventoryStatus.DEL_CATEGORY_BIT.POUCH_ALL_IMPORTANT	// ポーチから該当カテゴリをクリア
		);
	}

	/********/
	// カードステータス  
	public static int SetTaskCardStatus(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.card_status;

		// The third argument true is passed here and for the login bonus request, but not for the
		// item, gold or progress requests.
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateCardStatus, true/*UserNotification*/);
	}

	/// <summary>
	/// Updates the card status, bag extension slots and charge flag from one card_status response.
	/// </summary>
	public static void UpdateCardStatus
	(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		// The charge check below compares against the local StatusCard before UpgradeStatusCard at
		// the end of this method is called with the new value.
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// クレカ課金チェック
		if ((int)param.card_status > 1 &&
			PlayDataManager.PlayerData.StatusCard < (int)param.card_status &&
			_obj != null)
		{
			// Runs only when the server status is above 1, higher than the local StatusCard, and a
			// non-null _obj reached the callback. Example: local 1, server 2 and an object passed
			// gives SaveChargeStatusUp(true); with a null _obj nothing is saved.
			PlayDataManager.NetworkSystemData.SaveChargeStatusUp(true);
		}

		// When present, the list is read at indexes 0 to 3, so it needs at least four entries.
		if (param.item_extra_frame_list != null)
		{
			// Each server slot index goes to the same local index; the write order 0, 2, 1, 3 has
			// no effect on the result.
			PlayDataManager.PlayerData.BagExtendInfo.extend[0] = (uint)param.item_extra_frame_list[0];	// ストレージ
			PlayDataManager.PlayerData.BagExtendInfo.extend[2] = (uint)param.item_extra_frame_list[2];	// デッキ
			PlayDataManager.PlayerData.BagExtendInfo.extend[1] = (uint)param.item_extra_frame_list[1];	// 武器庫
			PlayDataManager.PlayerData.BagExtendInfo.extend[3] = (uint)param.item_extra_frame_list[3];	// デュエル
		}

		// The server card status is passed on every successful response, including when it is not
		// above the local value.
		PlayDataManager.UpgradeStatusCard((int)param.card_status);
	}

	/********/
	// ログインボーナス
	public static int SetTaskLoginBonus(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.login_bonus;

		// Like SetTaskCardStatus, this Add passes the extra true argument.
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateLoginBonus, true/*UserNotification*/);
	}

	public static void UpdateLoginBonus
	(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// DateTime.ToLocalTime treats an Unspecified or Utc value as UTC and converts it; a value
		// already marked Local is returned unchanged.
		DateTime time_login = param.login_bonus.last_sns_bonus_received_at.ToLocalTime();
		// Stored as Ticks (100-nanosecond units), so readers must rebuild a DateTime from the
		// long.
		PlayDataManager.PlayerData.SnsShareLastReceiveTime = time_login.Ticks;
	}

	/********/
	// お金  
	public static int SetTaskGold(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.gold;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateGold);
	}

	public static void UpdateGold
	(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// The server gold value replaces the local Money outright; no difference is applied.
		PlayDataManager.PlayerData.Money = param.gold;
	}

	/********/
	// 課金アイテム  
	public static int SetTaskChargeItem(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.charge_item;

		// The callback resets one item count and the fairy coin split, and reconciles a second
		// item's count only when the server asks for that.
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateChargeItem);
	}

	public static void UpdateChargeItem
	(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// チケットは消して入れなおし
		if (PlayDataManager.InventoryStatus.GetItemNum(61800011) > 0)
		{
			// The whole local count of this item is deleted first so that the AddItem below leaves
			// exactly the server's character_remake_ticket value. Example: local 3, server 1 gives
			// delete 3 then add 1.
			PlayDataManager.InventoryStatus.DeleteItem(61800011, PlayDataManager.InventoryStatus.GetItemNum(61800011));
		}
		// AddItem runs even when the server count is 0, after the delete above has emptied the
		// item.
		PlayDataManager.InventoryStatus.AddItem(61800011, (uint)param.charge_item.character_remake_ticket, ADD_ITEM_ATTR_BIT.NONE);

		// 妖精のコイン
		if (param.charge_item.fairy_coin_breakdown != null)
		{
			// The breakdown is read at indexes 0 to 4, so it needs five entries: free takes [0],
			// premium takes [1]+[2], charge takes [3]+[4]. Example: amounts 10, 2, 3, 4, 5 give
			// free 10, premium 5, charge 9.
			PlayDataManager.PlayerData.FairyCoinInfo.free = param.charge_item.fairy_coin_breakdown[0].amount;
			PlayDataManager.PlayerData.FairyCoinInfo.charge = param.charge_item.fairy_coin_breakdown[3].amount + param.charge_item.fairy_coin_breakdown[4].amount;
			PlayDataManager.PlayerData.FairyCoinInfo.premium = param.charge_item.fairy_coin_breakdown[1].amount + param.charge_item.fairy_coin_breakdown[2].amount;
		}

		// 妖精のかけら
		if (param.charge_item.check_with_common_item)
		{
			// Unlike the item above, this one is adjusted by difference and only when
			// check_with_common_item is set. Example: local 7, server 10 gives diff 3 and AddItem
			// 3.
			int num = (int)PlayDataManager.InventoryStatus.GetItemNum(60300031);
			int diff = param.charge_item.fairy_piece - num;

			if (diff > 0)
			{
				PlayDataManager.InventoryStatus.AddItem(60300031, (uint)diff, ADD_ITEM_ATTR_BIT.NONE);
			}
			else if (diff < 0)
			{
				// Negative diff is negated before the uint cast. Example: local 7, server 4 gives
				// diff -3 and DeleteItem 3.
				PlayDataManager.InventoryStatus.DeleteItem(60300031, (uint)(-diff));
			}
		}
	}

	/********/
	// 進行データ  
	public static int SetTaskProgressStatus(
		Net.ActionTask _task
	)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;

		// The callback rebuilds position and many progress fields from this one progress_status
		// response.
		return _task.Add(
			Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param),
			UpdateProgressStatus
		);
	}

	/// <summary>
	/// Restores the player's position, dungeon, den, field battle or town state from
	/// progress_status, then visits, fame, town popularity and several sub-states. It calls the
	/// battle encounter, treasure box, level up, turtle race and picking callbacks directly with
	/// the same result, each of which repeats the ok check and reads its own part of
	/// progress_status.
	/// </summary>
	public static void UpdateProgressStatus
	(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		// These references are taken before the ok check, but nothing is written to them before
		// it.
		GDDPlayerData player_data = PlayDataManager.PlayerData;
		GDDDungeonStatus dungeon_status = PlayDataManager.DungeonStatus;

		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param
			= Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// 復帰場所  
		// タウン
		player_data.LastTownID = uint.Parse(param.progress_status.recent_location);
		// recent_location is read with uint.Parse on the line above, which throws for null, empty
		// or non-numeric text. LastTownPoint is derived from the new LastTownID, so the two
		// assignments must stay in this order.
		player_data.LastTownPoint = GameDataManager.FieldConfig.GetPointID(player_data.LastTownID, true);
		// 巣窟か
		dungeon_status.ContinueDungeonId =
				(uint)Net.ApiCommonData.DataUtil.ToLocaionId(param.progress_status.dungeon_pointer_stone.dungeon_cd);

		/***********/
		// 現在位置
		if (!string.IsNullOrEmpty(param.progress_status.dungeon_progress.dungeon_cd))
		{
			// ダンジョン  
			player_data.CurMapID = (uint)Net.ApiCommonData.DataUtil.ToLocaionId(param.progress_status.dungeon_progress.dungeon_cd);
		}
		else
		{
			// タウン移動中とき、シリアライズしていないので、初期化値となる  
			if (player_data.CurMapID == 0) //初期化値で残っている
			{
				// When no dungeon is in progress and CurMapID is still 0, the last town becomes
				// the current map.
				player_data.CurMapID = player_data.LastTownID;
			}
			else
			{
				// A non-zero CurMapID is kept unless its map type is DUNGEON or STORY_HAUNT; with
				// no dungeon in progress those are forced to 1 below.
				Debug.Log("初期化値じゃない → MapID残しているもしくはゴミ…"+player_data.CurMapID);
				GDSMapConfig.MAP_TYPE type = GDSMapConfig.GetMapType(player_data.CurMapID);
				if (type == GDSMapConfig.MAP_TYPE.DUNGEON ||
					type == GDSMapConfig.MAP_TYPE.STORY_HAUNT)//どー考えてもゴミ値だからタウンにしておく
				{
					// Example: CurMapID still names a dungeon map but dungeon_cd is empty, so
					// CurMapID becomes 1.
					player_data.CurMapID = 1;
				}
			}
		}

		// Chooses which state to rebuild, in priority order: dungeon progress (dungeon_cd set),
		// den progress (object_id non-zero), field battle (enemy_group non-null), else town. Only
		// the first matching branch runs.
		if (!string.IsNullOrEmpty(param.progress_status.dungeon_progress.dungeon_cd))
		{
			// The point is taken from the CurMapID set above. The course and point ids that follow
			// are clamped to at least 0 before the byte cast, so a route_number of -1 gives
			// CurrentCourseId 0.
			player_data.CurMapPoint = GameDataManager.FieldConfig.GetPointID(player_data.CurMapID, true);
			
			// dungeon_progress中にある他の情報
			// ルート番号
			dungeon_status.CurrentCourseId = (byte)Mathf.Max(param.progress_status.dungeon_progress.route_number, 0);

			// フロア番号  
			dungeon_status.CurrentPointId = (byte)Mathf.Max(param.progress_status.dungeon_progress.floor_number, 0);
			
			// マップ
			GDSMapConfig.MapBase cMapBase = GameDataManager.MapConfig.SearchMapBase(player_data.CurMapID);
			// CurDugType changes only for DUNGEON or STORY_HAUNT point types; any other type or a
			// missing map base keeps the previous value.
			if (cMapBase != null)
			{
				if (cMapBase.point_type == GDSMapConfig.POINT_TYPE.DUNGEON) {	// ダンジョン
					player_data.CurDugType = DungeonType.Default;
				}
				else if (cMapBase.point_type == GDSMapConfig.POINT_TYPE.STORY_HAUNT) {	// トーナメント
					player_data.CurDugType = DungeonType.StoryHaunt;
				}
			}

			// 戦闘中ならランクがある
			if (param.progress_status.dungeon_progress.rank_cd.Length > 0) {
				// ランク
				dungeon_status.CurrentRankId = GnUtil.GetRankIDFromNetRankCD(param.progress_status.dungeon_progress.rank_cd);
				// A non-empty rank_cd means a rank is chosen. route_number decides the screen: 0
				// or more gives Search, negative gives Rank. Example: rank_cd set with
				// route_number -1 gives the Rank screen and course id 0.
				if (param.progress_status.dungeon_progress.route_number >= 0) {
					dungeon_status.CurrentScreen = DungeonState.Screen.Search;
				}
				else {
					// The negative case reaches here after CurrentCourseId was clamped to 0 above.
					dungeon_status.CurrentScreen = DungeonState.Screen.Rank;
				}
			}
			else {
				// With no rank code the rank id is reset to 0 and the Rank screen is used.
				dungeon_status.CurrentRankId = 0;
				dungeon_status.CurrentScreen = DungeonState.Screen.Rank;
			}
		}

		// 巣窟復帰
		else if (param.progress_status.den_progress.object_id != 0)
		{
			// The log only records that a saved point is kept; the assignment below uses the last
			// town's point only when CurMapPoint is null or empty.
			if (!string.IsNullOrEmpty(player_data.CurMapPoint)) {
				Debug.Log("巣窟復帰 CurMapPointがNullでない"+player_data.CurMapPoint);
			}

			// The same keep-or-fall-back rule appears in the field battle branch below.
			player_data.CurMapPoint = string.IsNullOrEmpty(player_data.CurMapPoint) ?
					GameDataManager.FieldConfig.GetPointID(player_data.LastTownID, true) : player_data.CurMapPoint;

			//フィールド経由の巣窟入場はDefを使用する
			player_data.CurDugType = DungeonType.Haunt;

			// The object id, the area id built from map_cd and area_cd, and the level from
			// daimaseki_cd are all passed to DungeonHaunt.Setup together with floor_seed cast to
			// int.
			uint objcdId = (uint)param.progress_status.den_progress.object_id;
			uint areaId = Net.ApiCommonData.DataUtil.ToAreaID(param.progress_status.den_progress.map_cd, param.progress_status.den_progress.area_cd);
			// The level is truncated to a byte before Setup.
			byte danId = (byte)Net.ApiCommonData.DataUtil.ToDaimasekiLevel(param.progress_status.den_progress.daimaseki_cd);

			// Setup runs before the rank, course and point fields are written.
			dungeon_status.DungeonHaunt.Setup(areaId, danId, objcdId, (int)param.progress_status.den_progress.floor_seed);

			// Den restore uses rank 1 and course 0, and the floor number clamped to at least 0 as
			// the point.
			dungeon_status.CurrentRankId = 1;
			dungeon_status.CurrentCourseId = 0;
			dungeon_status.CurrentPointId = (byte)Mathf.Max(param.progress_status.den_progress.floor_number, 0);

			// The Search screen is set before the floor check below, which may move the point back
			// one floor but never changes the screen.
			dungeon_status.CurrentScreen = DungeonState.Screen.Search;

			// フロアクリア状態見て修正
			Net.MonstersDenStoredAction.ResponseParam_get_floor floor_param
				= new Net.MonstersDenStoredAction.ResponseParam_get_floor();
			// Wraps den_progress in a get_floor response object so that the HauntConvertFloorInfo
			// helper, which takes that response type, can convert it.
			floor_param.floor_info = param.progress_status.den_progress;

			// floor_progress is indexed by CurrentPointId, so floor_number must be below its
			// length. Notyet with a battle in progress steps back one floor (never below 0); any
			// other state except Done sets the escape flag; Done changes nothing.
			// HauntConvertFloorInfo then writes the floor data into rank 0, course 0.
			if
			(
				floor_param.floor_info.floor_progress != null
				&&
				floor_param.floor_info.floor_progress[dungeon_status.CurrentPointId].enemy_state == Net.ApiCommonData.FloorProgressElement.FloorProgressState.Notyet		// まだクリアしていない
			)
			{
				// 前のところに戻す  
				if (param.progress_status.battle_encounter_info.enemy_group != null && dungeon_status.CurrentPointId > 0)		// 戦闘中ならセーブポイント
				{
					// Example: point 3 is Notyet and enemy_group is set, so the point becomes 2;
					// at point 0 it stays 0.
					dungeon_status.CurrentPointId--;
				}
			}

			// バトルセーブ用  
			else if
			(
				floor_param.floor_info.floor_progress != null
				&&
				floor_param.floor_info.floor_progress[dungeon_status.CurrentPointId].enemy_state != Net.ApiCommonData.FloorProgressElement.FloorProgressState.Done
			)
			{
				// Reached only when floor_progress exists and the state is neither Notyet nor
				// Done.
				player_data.IsNowFloorEscapeBtl = true;	// 巣窟バトルセーブ
			}

			// フロア情報  
			GnUtil.HauntConvertFloorInfo(floor_param, ref dungeon_status.DungeonHaunt.State.RankList[0].CourseList[0]);
		}
		// フィールド戦闘  
		else if (param.progress_status.battle_encounter_info.enemy_group != null)
		{
			// Field battle restore keeps any saved map point and otherwise falls back to the last
			// town's point.
			if (!string.IsNullOrEmpty(player_data.CurMapPoint))
			{
				Debug.Log("フィールド戦闘復帰 CurMapPointがNullでない"+player_data.CurMapPoint);
			}

			player_data.CurMapPoint = string.IsNullOrEmpty(player_data.CurMapPoint) ?
					GameDataManager.FieldConfig.GetPointID(player_data.LastTownID, true) : player_data.CurMapPoint;
		}
		// タウン
		else
		{
			if (!string.IsNullOrEmpty(player_data.CurMapPoint))
			{
				Debug.Log("タウン復帰 CurMapPointがNullでない"+player_data.CurMapPoint);
			}

			// map_type uses the CurMapID settled above. In a town map the last-town point replaces
			// any saved point. Example: CurMapPoint is set and CurMapID is a town, so it is
			// replaced; outside a town it is kept.
			GDSMapConfig.MAP_TYPE map_type = GDSMapConfig.GetMapType(player_data.CurMapID);

			player_data.CurMapPoint = 
				(
					string.IsNullOrEmpty(player_data.CurMapPoint)
					||
					map_type == GDSMapConfig.MAP_TYPE.TOWN	// タウンにいる時は前見つかったところじゃなくて、復帰ポイント
				)
					? GameDataManager.FieldConfig.GetPointID(player_data.LastTownID, true)
					: player_data.CurMapPoint;
		}

		// 戦闘中  
		UpdateProgressStatus_BattleEncounterInfo(_result, _obj);

		/************************/
		// 訪問情報更新
		if (param.progress_status.visited_town != null)
		{
			// Only marks towns visited; a town absent from this list keeps its earlier visit
			// state. The battle encounter callback has already run just before this loop.
			foreach (Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name.ProgressStatus.VisitedTown town
				in param.progress_status.visited_town)
			{
				if (!string.IsNullOrEmpty(town.town_cd))
				{
					uint townMapID = 0;
					// A code that fails TryParse leaves townMapID at 0, which is then looked up
					// like any other id.
					uint.TryParse(town.town_cd, out townMapID);

					GDSMapConfig.MapBase mapBase = GameDataManager.MapConfig.SearchMapBase(townMapID);
					if (mapBase != null)
					{
						// Visits are only ever set to true here, never cleared.
						mapBase.SetVisit(true);
					}
				}
			}
		}

		// 冒険者ランク
		player_data.PlayerStatus.FameLv = (byte)param.progress_status.fame_status.level;
		// FameNowNextExp is the cumulative exp sum from CalcFameExpSum minus the server exp,
		// computed after FameLv is assigned and clamped at 0. Example: sum 500 and exp 430 give
		// 70; exp 520 gives 0.
		int expSum = (int)player_data.PlayerStatus.CalcFameExpSum(false) - param.progress_status.fame_status.exp;
		if (expSum < 0) expSum = 0;
		player_data.PlayerStatus.FameNowNextExp = (uint)expSum;

		// 人気ランク
		foreach (Net.ApiCommonData.TownStatus.Data popular in param.progress_status.town_status.data)
		{
			// town_status.data is iterated without a null check, and each town_cd goes through
			// uint.Parse.
			uint townID = uint.Parse(popular.town_cd);
			byte level = (byte)popular.reputation_level;
			player_data.SetPopularLv(townID, level);

			// The next-level point is the reputation exp minus the sum for the level just set, in
			// uint arithmetic. Example: exp 1200 with a level sum of 1000 gives 200.
			uint point = (uint)popular.reputation_exp - GDDPlayerData.CalcPoplarExpSum(level);
			player_data.SetPopularNextLv(townID, point);
		}

		// These callbacks take the same result, so each reads its own sub-object of the full
		// progress_status response and repeats the ok check. CurFieldID is set to 1 between them.
		UpdateProgressStatus_TresureBoxStatus(_result, _obj);

		// フィールドの所在地すきをみて  
		player_data.CurFieldID = 1;

		UpdateProgressStatus_LevelUpStatus(_result, _obj);

		UpdateProgressStatus_TurtleRace(_result, _obj);

		UpdateProgressStatus_Picking(_result, _obj);

		// 占い
		PlayDataManager.__FORTUNE_LUCKY_MONSTER = (GDSCharaConfig.MONSTER_TYPE)param.progress_status.boost_effect.divination.enemy_group;
		// The divination enemy group is cast straight to MONSTER_TYPE, so both enums must share
		// numeric values.
		PlayDataManager.__FORTUNE_TIME		 = param.progress_status.boost_effect.divination.start_at;

		// 値がおかしいかもしれないので、
		PlayDataManager.m_date_time_array[0] = param.progress_status.boost_effect.devils_coin.start_at + System.TimeSpan.FromSeconds(param.progress_status.boost_effect.devils_coin.duration);
		// Each end time is start_at plus duration in seconds, stored at slots 0 and 3 of
		// m_date_time_array. Example: start 12:00 with duration 1800 gives 12:30.
		PlayDataManager.m_date_time_array[3] = param.progress_status.boost_effect.princess_command.start_at + System.TimeSpan.FromSeconds(param.progress_status.boost_effect.princess_command.duration);

		// force_drop_point is copied without change.
		player_data.LuckyPower = param.progress_status.force_drop_point;
	}

	/********/
	// 宝箱  
	public static int SetTaskProgressStatus_TresureBoxStatus(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateProgressStatus_TresureBoxStatus);
	}

	public static void UpdateProgressStatus_TresureBoxStatus
	(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param
			= Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// A location_id above 0 means a box is present; otherwise all three box fields are zeroed
		// so no stale box remains.
		if (param.progress_status.treasure_box_status.location_id > 0)
		{
			PlayDataManager.PlayerData.TrBoxInfo.m_cbox_cd = param.progress_status.treasure_box_status.location_id;
			PlayDataManager.PlayerData.TrBoxInfo.m_rank_cd = param.progress_status.treasure_box_status.rank;
			PlayDataManager.PlayerData.TrBoxInfo.m_object_id = param.progress_status.treasure_box_status.object_id;
		}
		else
		{
			// This clearing also runs when UpdateProgressStatus calls this callback and the server
			// reports no box.
			PlayDataManager.PlayerData.TrBoxInfo.m_cbox_cd = 0;
			PlayDataManager.PlayerData.TrBoxInfo.m_rank_cd = 0;
			PlayDataManager.PlayerData.TrBoxInfo.m_object_id = 0;
		}
	}

	/********/
	// 戦闘  
	public static int SetTaskProgressStatus_BattleEncounterInfo
	(
		Net.ActionTask _task
	)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		// Adds sub_type, unlike the plain progress_status request, so the server can answer with
		// just the battle encounter part.
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
		request_param.sub_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.battle_encounter_info;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateProgressStatus_BattleEncounterInfo);
	}

	public static void UpdateProgressStatus_BattleEncounterInfo
	(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// The whole encounter object is stored. UpdateDungeonData later reads its enemy_group to
		// decide whether to step back one floor, so this must have run before that callback for
		// the step back to apply.
		PlayDataManager.PlayerData.ProgressBtlEncountInfo = param.progress_status.battle_encounter_info;
	}

	/********/
	// 採集  
	public static int SetTaskProgressStatus_Picking(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateProgressStatus_Picking);
	}

	public static void UpdateProgressStatus_Picking
	(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param
			= Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// 採集  
		if (!string.IsNullOrEmpty(param.progress_status.gather_encounter.gather_cd))
		{
			// Picking data is replaced only when gather_cd is non-empty; otherwise GatherInfo
			// keeps its previous values. int.Parse throws for non-numeric text.
			PlayDataManager.PlayerData.GatherInfo.m_gather_cd = int.Parse(param.progress_status.gather_encounter.gather_cd);
			PlayDataManager.PlayerData.GatherInfo.m_clear_count = param.progress_status.gather_encounter.clear_count;
		}
	}

	/********/
	// ターボイベント  
	public static int SetTaskProgressStatus_TurtleRace(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
		request_param.sub_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.turtle_race;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateProgressStatus_TurtleRace);
	}

	public static void UpdateProgressStatus_TurtleRace
	(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		// The win count below is capped with Mathf.Min before the byte cast, so 300 wins are
		// stored as 255. Turtle.Init() then runs before any bet field is written.
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param
			= Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// ターボイベント勝利数  
		PlayDataManager.PlayerData.TurtleClearNum = (byte)Mathf.Min(param.progress_status.turtle_race.win_count, byte.MaxValue);

		// ターボイベント投票  
		PlayDataManager.PlayerData.Turtle.Init();

		// 投票してなかったら判定しない
		if (string.IsNullOrEmpty(param.progress_status.turtle_race.result.turtle_id_1st_bet))
		{
			// With no first-place bet, both selection ids are 0 and nothing else about the bet is
			// read.
			PlayDataManager.PlayerData.Turtle.sel_1st_id = 0;
			PlayDataManager.PlayerData.Turtle.sel_2nd_id = 0;
		}
		else
		{
			// The second id is parsed only for Exacta bets; otherwise sel_2nd_id keeps the value
			// left by Init(), and that value decides below whether single or exacta odds are
			// searched.
			PlayDataManager.PlayerData.Turtle.sel_1st_id = uint.Parse(param.progress_status.turtle_race.result.turtle_id_1st_bet);

			if (param.progress_status.turtle_race.result.bet_mode == Net.ApiCommonData.BetType.Exacta)
			{
				// turtle_id_2nd_bet goes through uint.Parse, so an Exacta bet needs a numeric
				// second id.
				PlayDataManager.PlayerData.Turtle.sel_2nd_id = uint.Parse(param.progress_status.turtle_race.result.turtle_id_2nd_bet);
			}

			// bet_num comes from bet_money whatever the bet mode.
			PlayDataManager.PlayerData.Turtle.bet_num = (uint)param.progress_status.turtle_race.result.bet_money;

			// 投票時の何倍か  
			if (PlayDataManager.PlayerData.Turtle.sel_1st_id != 0)	// 投票した
			{
				// A second id of 0 selects the single-win odds table; any other value selects the
				// exacta table.
				if (PlayDataManager.PlayerData.Turtle.sel_2nd_id == 0)		// 単勝
				{
					for (int i = 0; i < param.progress_status.turtle_race.odds_s.Length; i++)
					{
						uint turtle_id = uint.Parse(param.progress_status.turtle_race.odds_s[i].turtle_id);

						if (turtle_id == PlayDataManager.PlayerData.Turtle.sel_1st_id)
						{
							// The first matching turtle sets bet_rate and stops the search; with
							// no match bet_rate keeps its earlier value.
							PlayDataManager.PlayerData.Turtle.bet_rate = param.progress_status.turtle_race.odds_s[i].win_odds;
							break;
						}
					}
				}
				else // 馬連
				{
					// Exacta odds match only when both ids match in order, so a reversed pair does
					// not match. Every entry's ids are parsed with uint.Parse while searching.
					for (int i = 0; i < param.progress_status.turtle_race.odds_w.Length; i++)
					{
						uint turtle_id_1st = uint.Parse(param.progress_status.turtle_race.odds_w[i].turtle_id_1st);
						uint turtle_id_2rd = uint.Parse(param.progress_status.turtle_race.odds_w[i].turtle_id_2rd);

						// Comparison is first-to-first and second-to-second.
						if (PlayDataManager.PlayerData.Turtle.sel_1st_id == turtle_id_1st &&
							PlayDataManager.PlayerData.Turtle.sel_2nd_id == turtle_id_2rd)
						{
							PlayDataManager.PlayerData.Turtle.bet_rate = param.progress_status.turtle_race.odds_w[i].exacta_odds;
							break;
						}
					}
				}
			}
			
			// 現時刻をプラスすれば現地時刻
			System.DateTime time = Net.ApiCommonData.DataUtil.FromUnixTime(param.progress_status.turtle_race.betted_at);
			// betted_at is a Unix time converted by the shared DataUtil helper, then shifted to
			// local time with ToLocalTime.
			PlayDataManager.PlayerData.Turtle.betted_time = time.ToLocalTime();

			// The winning ids are parsed only in the bet branch, and both must be numeric.
			PlayDataManager.PlayerData.Turtle.win_1st_id = uint.Parse(param.progress_status.turtle_race.result.turtle_id_1st);
			PlayDataManager.PlayerData.Turtle.win_2nd_id = uint.Parse(param.progress_status.turtle_race.result.turtle_id_2rd);
		}
	}

	/********/
	// レベルアップ  
	public static int SetTaskProgressStatus_LevelUpStatus
	(
		Net.ActionTask _task
	)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
		request_param.sub_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.level_up_status;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateProgressStatus_LevelUpStatus);
	}

	public static void UpdateProgressStatus_LevelUpStatus(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param
			= Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// レベルアップの状態  
		PlayDataManager.PlayerData.ProgLvUpStatus.Clear();

		// ProgLvUpStatus is cleared just before this, so every field below is set fresh from the
		// server rather than merged.
		PlayDataManager.PlayerData.ProgLvUpStatus.level_up = param.progress_status.level_up_status.level_up;

		// The server job value is cast to int for storage.
		PlayDataManager.PlayerData.ProgLvUpStatus.job = (int)param.progress_status.level_up_status.job;
		PlayDataManager.PlayerData.ProgLvUpStatus.current_level = param.progress_status.level_up_status.current_level;
		PlayDataManager.PlayerData.ProgLvUpStatus.current_exp = param.progress_status.level_up_status.current_exp;
		PlayDataManager.PlayerData.ProgLvUpStatus.exp = param.progress_status.level_up_status.exp;
		
		PlayDataManager.PlayerData.ProgLvUpStatus.getting_exp = param.progress_status.level_up_status.getting_exp;
		
		PlayDataManager.PlayerData.ProgLvUpStatus.getting_skilltip = param.progress_status.level_up_status.getting_skilltip;

		PlayDataManager.PlayerData.ProgLvUpStatus.hp = param.progress_status.level_up_status.hp;
		PlayDataManager.PlayerData.ProgLvUpStatus.mp = param.progress_status.level_up_status.mp;
	}

	/********/
	// クエスト  のフィールド取得
	public static int SetTaskQuestStatus_GetField
	(
		Net.ActionTask _task,
		uint[] _questId,
		bool _count_only = false
	)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_field request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();
		request_param.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.quest_status;
		// A null or empty id list sends no quest filter.
		if (_questId != null && _questId.Length > 0)
		{
			request_param.quest = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.ReqQuestStatusInfo[_questId.Length];
			for (int i = 0; i < request_param.quest.Length; i++)
			{
				// Each requested id fills the matching slot of the new quest array.
				request_param.quest[i].quest_id = _questId[i];
			}
		}

		// The lambda captures _questId and _count_only so they reach the callback, whose Add
		// signature carries only the result and an object.
		return _task.Add(
			Net.ActionApi.GameDataStored_get_gamedata_by_field(request_param),
			(Net.ActionResult a, System.Object b) => UpdateQuestStatuss_GetField(a, b, _questId, _count_only)
		);
	}

	/// <summary>
	/// Rebuilds quest status from a by-field quest_inf list. With a null _questId it clears the
	/// active statuses and complete-quest counts first and then rebuilds them; with an id list it
	/// only updates active quests already present. UpdateQuestStatus below follows the same steps
	/// for the by-name response, with a few added steps.
	/// </summary>
	public static void UpdateQuestStatuss_GetField
	(
		Net.ActionResult _result,
		System.Object _obj,
		uint[] _questId,
		bool _count_only = false
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_field param
			= Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(_result);

		// クエストを個別取得するなら奪う必要はない
		if (_questId == null)
		{
			// 発生クエストのみの情報　
			PlayDataManager.QuestStatus.ClearActiveStatus(false);

			// 完了クエスト数
			PlayDataManager.QuestStatus.ClearCompleteQuestNum();
		}

		// The clearing above has already happened for a null _questId, so for a full fetch the
		// loop below is the only source of active statuses and complete counts.
		bool anyReceive = false;
		if (param.quest_inf != null)
		{
			int questMax = param.quest_inf.Length;
			anyReceive = questMax > 0;

			for (int i = 0; i < questMax; i++)
			{
				Net.ApiCommonData.QuestStatus.QuestInfo questInfo = param.quest_inf[i];

				// Entries with an empty quest_cd are skipped here before uint.Parse;
				// UpdateQuestStatus has no such check.
				if (string.IsNullOrEmpty(param.quest_inf[i].quest_cd))
				{
					continue;
				}

				uint questCD = uint.Parse(questInfo.quest_cd);
				// phase_no packs the phase number in its upper 16 bits and purpose clear bits in
				// its lower 16. Example: 0x00030005 gives phase 3 with purposes 0 and 2 cleared.
				int phaseNo = questInfo.phase.phase_no >> 16;

				// 個別取得
				if (_questId != null)
				{
					// A linear scan of the requested ids; quests not in the list are skipped, so
					// unrequested quests in the response are ignored.
					bool isInQuest = false;
					foreach (uint questId in _questId)
					{
						if (questId == questCD)
						{
							isInQuest = true;
							break;
						}
					}

					if (isInQuest == false)
					{
						continue;
					}
				}

				// クエスト情報データ取得  静的
				GDSQuestConfig.QuestBase quest = null;
				// Non-random quests come from the static quest config; random quests are built
				// from the server data or taken from ones already stored.
				if (GDSQuestConfig.GetCatergory(questCD) != GDSQuestConfig.CATEGORY.RANDOM)
				{
					quest = GameDataManager.QuestConfig.SearchQuestConfig(questCD);
				}
				else
				{
					// A cleared random quest only adds its clear count under id 0 and is not
					// built.
					if (questInfo.clear_count > 0)
					{	// ランダムクエストはクリアしてれば情報すら要らない
						// Random completions are counted under id 0 rather than under their own
						// code.
						PlayDataManager.QuestStatus.AddCompleteQuest(0, (uint)questInfo.clear_count);
						continue;
					}
					else if (questInfo.state == Net.ApiCommonData.QuestState.cleared)
					{	// クリア済みなら情報すら要らない
						// A random quest in the cleared state is skipped without adding to any
						// count.
						continue;
					}

					// 無効なランダムクエストIDはそもそも扱わない  
					if (questInfo.phase.nmq_info.reward == null
						|| questInfo.phase.nmq_info.bonus == null
						|| questInfo.phase.nmq_info.bonus.Length >= 2)
					{	
						// 無効なランダムクエストもカウントする. #98202
						PlayDataManager.QuestStatus.AddInvalidQuest(questCD);
						// A random quest whose reward or bonus list is missing, or whose bonus
						// list has two or more entries, is recorded as invalid and skipped.
						// Because of this check, SetRandomQuestInfo can read both list lengths.
						continue;
					}

					// Here an already stored random quest is reused and built only when not found;
					// UpdateQuestStatus builds a new one every time.
					quest = PlayDataManager.QuestStatus.SearchRandomQuest(questCD);
					if (quest == null)
					{
						quest = new GDDQuestStatus.ActiveQuest();
						SetRandomQuestInfo(quest as GDDQuestStatus.ActiveQuest, ref questInfo);
					}
				}

				// Quests with no config or random data are skipped before any status is written.
				if (quest == null)
				{
					// 稀に、消えた静的クエストの動的データが残って変になるのでスルーする
					continue;
				}

				// 検索
				GDDQuestStatus.ActiveStatus cur_q = null;
				GDSQuestConfig.Phase cur_phase = null;
				// The base status is looked up by quest code; with none, the quest is skipped.
				GDDQuestStatus.BaseStatus base_status = PlayDataManager.QuestStatus.GetBaseStatus(questCD);
				if (base_status == null)
				{
					continue;	// ありえないけど、一応
				}

				// Full fetch: stores the clear count, adds completed quests, and for any state
				// other than started sets PhaseNo and skips the rest. Cleared gives 1, cancelled
				// gives 255, and other states keep the phase from the upper bits.
				if (_questId == null)	// ヌルなら全部取得
				{
					// 基本情報
					base_status.clear_cnt = (short)questInfo.clear_count;	// クリア回数	

					// クリア回数
					if (questInfo.clear_count >= 1)
					{
						// Completed counts use the quest's own code here, unlike random
						// completions above.
						PlayDataManager.QuestStatus.AddCompleteQuest(questCD, (uint)questInfo.clear_count);
					}

					// 受託中以外
					if (questInfo.state != Net.ApiCommonData.QuestState.started)
					{
						// Example: a cancelled quest ends with PhaseNo 255 and no active status.
						if (questInfo.state == Net.ApiCommonData.QuestState.cleared)
						{
							phaseNo = 1;
						}
						else if (questInfo.state == Net.ApiCommonData.QuestState.cancelled)
						{
							phaseNo = 255;
						}

						// The byte cast keeps only the low 8 bits of a phase from the upper field.
						base_status.PhaseNo = (byte)phaseNo;
						continue;
					}

					// Only started quests get an active status in a full fetch.
					cur_q = PlayDataManager.QuestStatus.AddActiveStatus(questCD);
				}
				else
				{
					// A partial fetch never creates an active status; a quest without one is
					// skipped.
					cur_q = PlayDataManager.QuestStatus.SearchActiveStatus(questCD);
					if (cur_q == null)
					{
						continue;	// ありえないけど一応
					}
				}

				// 討伐
				if (questInfo.achieved != null)
				{
					// Kill counts are copied by index into key_pps_cnt and truncated to a byte, so
					// key_pps_cnt must be at least as long as achieved.
					for (int keyPps = 0; keyPps < questInfo.achieved.Length; keyPps++)
					{
						cur_q.key_pps_cnt[keyPps] = (byte)questInfo.achieved[keyPps].de_num;
					}
				}

				// 目的と進み具合
				if (!_count_only)
				{
					// Phase 0 means the quest's first phase, whose own number is then used.
					// Otherwise the phase is looked up by number, and a null result skips the
					// purpose flags below while PhaseNo is still written.
					if (phaseNo == 0)
					{
						cur_phase = quest.GetPhase(0);		// 最初フェイズ情報
						phaseNo = cur_phase.no;			//   フェイズ数値も最初から
					}
					else
					{
						// The byte cast limits the lookup to the low 8 bits of the phase number.
						cur_phase = quest.SearchPhase((byte)phaseNo);	// 現フェイズNoからクエスト情報取る
					}

					base_status.PhaseNo = (byte)phaseNo;			// 必ず復元させる（プレイガイドボタンでも無効化させる必要がある）
					cur_q.phase_no = phaseNo;

					if (cur_phase != null)
					{

						// The purpose count and phase number are set up first; then all 16 low
						// bits are applied whatever PurposeCnt is. Example: bits 0b101 mark
						// purposes 0 and 2 cleared and the rest not cleared.
						cur_q.SetupPurposeClear((byte)cur_phase.PurposeCnt, cur_phase.no);

						// The loop always covers 16 bits, the size of the lower half of phase_no.
						for (int purposeIdx = 0; purposeIdx < 16; purposeIdx++)
						{
							int bitFlag = 1 << purposeIdx;
							cur_q.SetPurposeClear(purposeIdx, (questInfo.phase.phase_no & bitFlag) == 0 ? false : true);
						}

					}
				}

				// 主目的用
				int keyTblIdx = 0;

				// Transport quests rebuild key counts for every phase up to the current one. In
				// earlier phases each key purpose counts as done; in the current phase, key
				// purpose j counts when bit j of phase_no is set.
				if (quest.type == GDSQuestConfig.TYPE.TRANSPORT)
				{
					foreach (GDSQuestConfig.Phase phaseInfo in quest.phase_array)
					{
						// The break stops at the first phase with a higher number, so phase_array
						// must be in ascending order for all earlier phases to be counted.
						if (phaseInfo.no > cur_q.phase_no)
						{
							break;	// 入荷できないフェイズの主目的キーは足さない
						}

						// j counts every purpose in the phase, key or not, while keyTblIdx counts
						// key purposes only. Example: purposes non-key, key, key with bits 0b100
						// set only key index 1, since that purpose is at j=2.
						int j = 0;
						foreach (GDSQuestConfig.Purpose purposeInfo in phaseInfo.pps_array)
						{
							if (purposeInfo.is_key == true)
							{
								// Every key purpose of an earlier phase is set to 1 regardless of
								// the bits.
								if (phaseInfo.no < cur_q.phase_no)
								{
									cur_q.SetKeyCount(1, keyTblIdx);
								}
								else
								{
									// The bit position follows the purpose's place in pps_array,
									// not its place among key purposes.
									int bitFlag = 1 << j;
									if ((bitFlag & questInfo.phase.phase_no) != 0)
									{
										cur_q.SetKeyCount(1, keyTblIdx);
									}
								}

								keyTblIdx++;
							}

							j++;
						}
					}
				}
			}
		}
	}

	/********/
	// クエスト  
	public static int SetTaskQuestStatus
	(
		Net.ActionTask _task,
		uint[] _questId = null,
		bool _count_only = false
	)
	{
		// Quest status by name returns quest_status.quest_info_list; the filtering by id happens
		// in the callback, not in the request.
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.quest_status;

		// Same capture of _questId and _count_only as in SetTaskQuestStatus_GetField.
		return _task.Add(
			Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param),
			(Net.ActionResult a, System.Object b) => UpdateQuestStatus(a, b, _questId, _count_only)
		);
	}

	/// <summary>
	/// Same rebuild as UpdateQuestStatuss_GetField with these differences: quest_cd is parsed
	/// without an empty check, CreateRandomQuestNum is updated, random quests are always built new,
	/// null phases and purposes are skipped, is_showed_achieve is set, and a full fetch also
	/// applies the restart spot and a global flag.
	/// </summary>
	public static void UpdateQuestStatus
	(
		Net.ActionResult _result,
		System.Object _obj,
		uint[] _questId = null,
		bool _count_only = false
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param
			= Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// クエストを個別取得するなら奪う必要はない
		if (_questId == null)
		{
			// 発生クエストのみの情報　
			PlayDataManager.QuestStatus.ClearActiveStatus(false);

			// 完了クエスト数
			PlayDataManager.QuestStatus.ClearCompleteQuestNum();
		}

		bool anyReceive = false;
		if (param.quest_status.quest_info_list != null)
		{
			int questMax = param.quest_status.quest_info_list.Length;
			anyReceive = questMax > 0;

			for (int i = 0; i < questMax; i++)
			{
				Net.ApiCommonData.QuestStatus.QuestInfo questInfo = param.quest_status.quest_info_list[i];
				// uint.Parse throws for an empty or non-numeric quest_cd, ending the callback at
				// that entry.
				uint questCD = uint.Parse(questInfo.quest_cd);
				int phaseNo = questInfo.phase.phase_no >> 16;

				// 個別取得
				if (_questId != null)
				{
					bool isInQuest = false;
					foreach (uint questId in _questId)
					{
						if (questId == questCD)
						{
							isInQuest = true;
							break;
						}
					}

					if (isInQuest == false)
					{
						continue;
					}
				}

				// クエスト情報データ取得  静的
				GDSQuestConfig.QuestBase quest = null;
				if (GDSQuestConfig.GetCatergory(questCD) != GDSQuestConfig.CATEGORY.RANDOM)
				{
					quest = GameDataManager.QuestConfig.SearchQuestConfig(questCD);
				}
				else
				{
					// Set before the clear and validity checks, so after the loop it holds QuestNo
					// of the last random quest in the list, even one that was then skipped.
					PlayDataManager.QuestStatus.CreateRandomQuestNum = GDSQuestConfig.QuestNo(questCD);

					// Cleared random quests add to the id 0 count, as in the by-field callback.
					if (questInfo.clear_count > 0)
					{	// ランダムクエストはクリアしてれば情報すら要らない
						PlayDataManager.QuestStatus.AddCompleteQuest(0, (uint)questInfo.clear_count);
						continue;
					}
					else if (questInfo.state == Net.ApiCommonData.QuestState.cleared)
					{	// クリア済みなら情報すら要らない
						continue;
					}

					// 無効なランダムクエストIDはそもそも扱わない  
					if (questInfo.phase.nmq_info.reward == null
						|| questInfo.phase.nmq_info.bonus == null
						|| questInfo.phase.nmq_info.bonus.Length >= 2)
					{
						PlayDataManager.QuestStatus.AddInvalidQuest(questCD);
						continue;
					}

					// A fresh ActiveQuest per response; SetRandomQuestInfo registers it through
					// AddRandomQuest.
					quest = new GDDQuestStatus.ActiveQuest();
					SetRandomQuestInfo(quest as GDDQuestStatus.ActiveQuest, ref questInfo);
				}

				if (quest == null)
				{
					continue;
				}

				// 検索
				GDDQuestStatus.ActiveStatus cur_q = null;
				GDSQuestConfig.Phase cur_phase = null;
				GDDQuestStatus.BaseStatus base_status = PlayDataManager.QuestStatus.GetBaseStatus(questCD);
				if (base_status == null)
				{
					continue;	// ありえないけど、一応
				}

				if (_questId == null)	// ヌルなら全部取得
				{
					// 基本情報
					base_status.clear_cnt = (short)questInfo.clear_count;	// クリア回数	

					// クリア回数
					if (questInfo.clear_count >= 1)
					{
						PlayDataManager.QuestStatus.AddCompleteQuest(questCD, (uint)questInfo.clear_count);
					}

					// 受託中以外
					if (questInfo.state != Net.ApiCommonData.QuestState.started)
					{
						if (questInfo.state == Net.ApiCommonData.QuestState.cleared)
						{
							phaseNo = 1;
						}
						else if (questInfo.state == Net.ApiCommonData.QuestState.cancelled)
						{
							phaseNo = 255;
						}

						base_status.PhaseNo = (byte)phaseNo;

						continue;
					}

					cur_q = PlayDataManager.QuestStatus.AddActiveStatus(questCD);
				}
				else
				{
					cur_q = PlayDataManager.QuestStatus.SearchActiveStatus(questCD);
					if (cur_q == null)
					{
						continue;	// ありえないけど一応
					}
				}

				/*-----------------*/
				// 討伐
				if (questInfo.achieved != null)
				{
					for (int keyPps = 0; keyPps < questInfo.achieved.Length; keyPps++)
					{
						cur_q.key_pps_cnt[keyPps] = (byte)questInfo.achieved[keyPps].de_num;
					}
				}

				// 目的と進み具合
				if (!_count_only)
				{
					if (phaseNo == 0)
					{
						cur_phase = quest.GetPhase(0);		// 最初フェイズ情報
						phaseNo = cur_phase.no;			//   フェイズ数値も最初から
					}
					else
					{
						cur_phase = quest.SearchPhase((byte)phaseNo);	// 現フェイズNoからクエスト情報取る
					}

					base_status.PhaseNo = (byte)phaseNo;			// 必ず復元させる（プレイガイドボタンでも無効化させる必要がある）
					cur_q.phase_no = phaseNo;

					if (cur_phase != null)
					{
						cur_q.SetupPurposeClear((byte)cur_phase.PurposeCnt, cur_phase.no);

						for (int purposeIdx = 0; purposeIdx < 16; purposeIdx++)
						{
							int bitFlag = 1 << purposeIdx;
							cur_q.SetPurposeClear(purposeIdx, (questInfo.phase.phase_no & bitFlag) == 0 ? false : true);
						}
					}
				}

				// 主目的用
				if (quest.type == GDSQuestConfig.TYPE.TRANSPORT)
				{
					int keyTblIdx = 0;

					foreach (GDSQuestConfig.Phase phaseInfo in quest.phase_array)
					{
						// Null phases are skipped before the phase number check, so they never
						// stop the loop.
						if (phaseInfo == null)
						{
							continue;
						}

						if (phaseInfo.no > cur_q.phase_no)
						{
							break;	// 入荷できないフェイズの主目的キーは足さない
						}

						int j = 0;
						foreach (GDSQuestConfig.Purpose purposeInfo in phaseInfo.pps_array)
						{
							// A null purpose is skipped before j++, so it does not take up a bit
							// position; the next purpose reads the bit the null one would have
							// used.
							if (purposeInfo == null)
							{
								continue;
							}

							// Same key counting as in the by-field callback.
							if (purposeInfo.is_key == true)
							{
								if (phaseInfo.no < cur_q.phase_no)
								{
									cur_q.SetKeyCount(1, keyTblIdx);
								}
								else
								{
									int bitFlag = 1 << j;
									if ((bitFlag & questInfo.phase.phase_no) != 0)
									{
										cur_q.SetKeyCount(1, keyTblIdx);
									}
								}

								keyTblIdx++;
							}

							j++;
						}
					}
				}

				// Once all current key purposes are clear, is_showed_achieve is set here at load.
				if (cur_q.IsClearCurKeyPurposeAll == true)
				{
					// 達成フラグ即時反映  
					cur_q.is_showed_achieve = true;
				}
			}
		}

		// 個別取得してないならデフォルト場所情報の反映
		if (_questId == null)
		{
			// 復帰場所(託されたギルド)
			GDSTownConfig.SPOT_TYPE defaultSpot = GameDataManager.QuestConfig.GetRestartSpot();
			// The restart spot is applied only in a full fetch and only when the config returns
			// something other than NONE.
			if (defaultSpot != GDSTownConfig.SPOT_TYPE.NONE)
			{
				PlayDataManager.PlayerData.CurTownSpot = defaultSpot;
			}

			// ランダムクエストの新しいの受注の可能性があるので、ステータスフラグ管理	#22126
			if (anyReceive == true)
			{
				// anyReceive is true when the list had any entries, even if all were skipped; the
				// flag is set through its CRC key and never cleared here.
				PlayDataManager.FlagStatus.SetGlobalBitFlagByCRC(2907319296u, true);
			}
		}
	}

	/********/
	// ランダムクエストステータス設定用
	private static void SetRandomQuestInfo
	(
		GDDQuestStatus.ActiveQuest _act_q,
		ref Net.ApiCommonData.QuestStatus.QuestInfo _info
	)
	{
		// Builds a random quest from server data: id, one requester NPC, map id, an optional
		// accept condition, one phase numbered 2 with its purposes, then rewards and bonuses, and
		// finally registers it with AddRandomQuest. Callers must have checked that reward and
		// bonus are non-null.
		if (_act_q == null)
		{
			return;
		}

		// quest_cd goes through uint.Parse.
		_act_q.id = uint.Parse(_info.quest_cd);

		// NPC
		int sub = 0;
		_act_q.SetupNpc(1, ref sub);
		GDSQuestConfig.Npc npc = new GDSQuestConfig.Npc();
		npc.type = GDSQuestConfig.NPC_TYPE.REQUEST;
		npc.chara_id = (uint)_info.phase.nmq_info.requester_cd;
		_act_q.AddNpc(npc, ref sub);

		// マップID
		_act_q.map_id = string.IsNullOrEmpty(_info.town_cd) ? 0 : uint.Parse(_info.town_cd);	// 出現条件

		// 受注条件
		if (_info.combat_level > 0)
		{
			// An accept condition exists only when combat_level is above 0; the level is cast to a
			// byte for an ANY_JOB condition.
			_act_q.accept_cond = new GDSQuestConfig.AcceptCond[1];
			_act_q.accept_cond[0] = new GDSQuestConfig.AcceptCond();
			_act_q.accept_cond[0].type = GDSQuestConfig.ACCEPT_COND_TYPE.ANY_JOB;
			_act_q.accept_cond[0].lv = (byte)_info.combat_level;
		}

		// フェイズ
		sub = 0;
		_act_q.SetupPhase(1, ref sub);
		GDSQuestConfig.Phase phase = new GDSQuestConfig.Phase();
		// The single phase of a random quest is always numbered 2.
		phase.no = 2;

		// 目的
		_act_q.AddPhase(phase, ref sub);
		{
			int subp = 0;

			Net.ApiCommonData.QuestPurpose[] questPurpose = null;
			if (_info.quest_goal != null)
			{
				// quest_goal wins when both lists are present; to_defeat is used only when
				// quest_goal is null.
				questPurpose = _info.quest_goal;
			}
			else if (_info.to_defeat != null)
			{
				questPurpose = _info.to_defeat;
			}

			if (questPurpose == null)
			{
				// With neither list, the method returns here, so rewards are not set and
				// AddRandomQuest is not called; the quest is not registered.
				return;
			}

			int purCnt = questPurpose.Length;
			if (_info.quest_type == Net.ApiCommonData.QuestPurposeType.Delivery)
			{
				// Delivery quests set up room for only one purpose whatever the list length.
				purCnt = 1;
			}

			phase.SetupPurpose(purCnt, ref subp);
			GDSQuestConfig.Purpose[] cur_pps = new GDSQuestConfig.Purpose[purCnt];

			// quest_type is cast straight to PPS_TYPE, so the two enums must share numeric values.
			GDSQuestConfig.PPS_TYPE ppsType = (GDSQuestConfig.PPS_TYPE)_info.quest_type;
			int ppsIdx = 0;

			foreach (Net.ApiCommonData.QuestPurpose purpose in questPurpose)
			{
				GDSQuestConfig.Purpose pur = new GDSQuestConfig.Purpose();
				pur.key_set_idx = 0;
				pur.type = ppsType;
				pur.important = true;

				bool breakLoop = false;

				// クエストの種類別
				switch (ppsType)
				{
				case GDSQuestConfig.PPS_TYPE.OBTAIN:
				case GDSQuestConfig.PPS_TYPE.PRODUCT:

					// Obtain and product purposes hold two parameters: the item id parsed with
					// int.Parse and the count.
					int masNum = 2;	// number要素
					pur.SetupParam(masNum);

					pur.SetParamInt(0, int.Parse(purpose.ig_item_id));	// 納品するアイテム
					pur.SetParamInt(1, purpose.ig_num);					// 個数
					break;

				case GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT:
					int masNum2 = 5;	// number要素
					pur.SetupParam(masNum2);

					// Hunt-obtain purposes hold five parameters. The drop item comes from
					// enemy_get_item_list at ppsIdx, and the enemy code is divided by 100 in
					// integer division. Example: "123456" gives 1234.
					pur.SetParamInt(0, _info.phase.nmq_info.enemy_get_item_list[ppsIdx]);	// ドロップアイテムID
					pur.SetParamInt(1, purpose.de_num);					// 個数
					pur.SetParamInt(2, int.Parse(purpose.de_enemy_cd) / 100);
					
					// 目的地情報
					uint townMapCD = 0;
					int sacCD = 0;
					// The helper fills both destination values by ref from the destination town
					// code.
					GnUtil.GetHuntDestination(_info.quest_destination.town_cd, ref townMapCD, ref sacCD);
					pur.SetParamInt(3, (int)townMapCD);	// 目的地タウンID
					pur.SetParamInt(4, sacCD );			// 配置
					break;

				case GDSQuestConfig.PPS_TYPE.HUNT:
					int masNum3 = 4;	// number要素
					pur.SetupParam(masNum3);
					// Hunt purposes hold four parameters with the same enemy code division and
					// destination lookup, minus the drop item.
					pur.SetParamInt(0, int.Parse(purpose.de_enemy_cd) / 100);
					pur.SetParamInt(1, purpose.de_num);					// 個数
					
					// 目的地情報
					uint townMapCD2 = 0;
					int sacCD2 = 0;
					GnUtil.GetHuntDestination(_info.quest_destination.town_cd, ref townMapCD2, ref sacCD2);
					pur.SetParamInt(2, (int)townMapCD2);	// 目的地タウンID
					pur.SetParamInt(3, sacCD2);			// 配置
					break;

				case GDSQuestConfig.PPS_TYPE.TRANSPORT:

					// Transport purposes hold three parameters: delivery item, destination map
					// from int.Parse of town_cd, and target NPC.
					Net.ApiCommonData.QuestStatus.QuestInfo.DeliveryInfo request = _info.GetDeliveryInfo();

					int num = 3;	// number要素
					pur.SetupParam(num);
					pur.SetParamInt(0, request.item.item_cd);	// 配送アイテムID
					pur.SetParamInt(1, int.Parse(_info.quest_destination.town_cd));			// 送達先マップID
					pur.SetParamInt(2, request.target_npc);		// 配送先のNPC

					// breakLoop stops the foreach after this purpose, so a transport quest keeps
					// only its first purpose.
					breakLoop = true;
					break;
				}
				// cur_pps is indexed with subp as it stands before AddPurpose. A type that matches
				// no case still adds a purpose with no parameters.
				cur_pps[subp] = pur;
				phase.AddPurpose(pur, ref subp);

				if (breakLoop) {
					break;
				}

				// ppsIdx advances once per purpose and is read only by the hunt-obtain case.
				ppsIdx += 1;
			}

			// The purposes become the quest's key purposes as one row.
			_act_q.SetKeyPurpose(new GDSQuestConfig.Purpose[][] { cur_pps });
		}

		//報酬
		int rewardNum = 0;
		int rewardNum2 = 0;
		int subr = 0;

		// The reward table is sized for both lists together; rewards are added first, then
		// bonuses.
		int bonusCnt = _info.phase.nmq_info.reward.Length + _info.phase.nmq_info.bonus.Length;
		_act_q.SetupReward(bonusCnt, ref subr);

		foreach (Net.ApiCommonData.QuestBonus reward in _info.phase.nmq_info.reward)
		{
			GDSQuestConfig.Reward rew = new GDSQuestConfig.Reward();

			if (reward.type == Net.ApiCommonData.QuestBonusType.Gold)
			{
				rew.type = GDSQuestConfig.REWARD_TYPE.MONEY;
				rew.val = (uint)reward.gold;
			}
			else
			{
				rew.type = GDSQuestConfig.REWARD_TYPE.ITEM;
				rew.item_id = (uint)reward.item_id;
				rew.val = (uint)reward.item_num;

				// Only item rewards update rewardNum, so it ends as the bonus_index of the last
				// item reward, or 0 if there is none.
				rewardNum = reward.bonus_index;
			}

			_act_q.AddReward(rew, ref subr);
		}

		foreach (Net.ApiCommonData.QuestBonus bonus in _info.phase.nmq_info.bonus)
		{
			GDSQuestConfig.Reward rew = new GDSQuestConfig.Reward();
			if (bonus.type == Net.ApiCommonData.QuestBonusType.Gold)
			{
				rew.type = GDSQuestConfig.REWARD_TYPE.MONEY;
				rew.val = (uint)bonus.gold;
			}
			else
			{
				rew.type = GDSQuestConfig.REWARD_TYPE.ITEM;
				rew.item_id = (uint)bonus.item_id;
				rew.val = (uint)bonus.item_num;

				// rewardNum2 follows the same rule for bonus items.
				rewardNum2 = bonus.bonus_index;
			}

			_act_q.AddReward(rew, ref subr);
		}

		// The status returned by AddRandomQuest gets rank and both indexes, each truncated to a
		// byte; a null status leaves them unset.
		GDDQuestStatus.RandomStatus curStatus = PlayDataManager.QuestStatus.AddRandomQuest(_act_q);
		if (curStatus != null)
		{
			curStatus.rank = (byte)_info.phase.nmq_info.base_level;
			curStatus.reward_idx = (byte)rewardNum;		// highlight初期状態のindexを計算しておく
			curStatus.bonus_idx = (byte)rewardNum2;
		}
	}

	/********/
	// 生産職
	public static int SetTaskProductionJob(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.production_job;

		// The callback reads exactly four production entries.
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateProductionJob);
	}

	public static void UpdateProductionJob
	(
		Net.ActionResult _result, System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param
			= Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		GDDCharaStatus player_status = PlayDataManager.PlayerData.PlayerStatus;
		// status_list must have at least four entries; index i is passed on as the production
		// slot.
		for (int i = 0; i < 4; i++)
		{
			byte lv = (byte)param.production_job.status_list[i].level;
			// The level is written first so that GetCreateExpSum on the next line works from the
			// new level.
			player_status.SetCreateLv(i, lv, false);	// サーバーからの値で上書きするだけ

			// Remaining exp is the cumulative sum minus the server exp, clamped at 0. Example: sum
			// 800 and exp 650 give 150. After the loop, UpadateBaseCreateStatus(true, false)
			// recalculates the effects.
			int sum = (int)player_status.GetCreateExpSum(i, false) - param.production_job.status_list[i].exp;
			if (sum < 0) sum = 0;
			player_status.SetCreateExp(i, (uint)sum);
		}

		// 効果まで反映
		player_status.UpadateBaseCreateStatus(true, false);
	}

	/********/
	// 採集技能  
	public static int SetTaskGatherSkill(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.gather_skill;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateGatherSkill);
	}

	public static void UpdateGatherSkill(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		GDDCharaStatus player_status = PlayDataManager.PlayerData.PlayerStatus;
		// Same four-slot pattern as UpdateProductionJob for gather skills, followed by
		// UpadateBaseCreateStatus(false, true).
		for (int i = 0; i < 4; i++)
		{
			byte lv = (byte)param.gather_skill.status_list[i].level;
			player_status.SetGatherLv(i, lv, false);

			// Example: sum 300 and exp 310 give -10, which is clamped to 0.
			int sum = (int)player_status.GetGatherExpSum(i, false) - param.gather_skill.status_list[i].exp;
			if (sum < 0) sum = 0;

			player_status.SetGatherExp(i, (uint)sum);
		}

		// 効果まで反映
		player_status.UpadateBaseCreateStatus(false, true);
	}

	/********/
	// クライアントコンテン  
	public static int SetTaskClientContext(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.client_context;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateClientContext);
	}

	public static void UpdateClientContext(Net.ActionResult _result, System.Object _obj)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// 討伐回数
		PlayDataManager.PlayerData.ClearEnemyHuntNum();
		// Hunt counts are cleared before this, so the server list replaces them; ids that fail
		// TryParse stay 0 and are skipped.
		if (param.client_context.enemy_defeat != null)
		{
			foreach (Net.ApiCommonData.EnemyDefeatInfo enemy_hunt in param.client_context.enemy_defeat)
			{
				uint id = 0;
				uint.TryParse(enemy_hunt.enemy_id, out id);

				if (id != 0)
				{
					PlayDataManager.PlayerData.AddEnemyHuntNum(id, enemy_hunt.enemy_count);
				}
			}
		}

		// フラスコ作成数
		PlayDataManager.PlayerData.ClearCompoMakeNum();
		// The flask count is cleared and set to the single server value.
		PlayDataManager.PlayerData.AddCompoMakeNum((uint)param.client_context.composit_num);

		// 生産物合成作成数
		PlayDataManager.PlayerData.ClearProductMakeNum();
		if (param.client_context.product_inf != null)
		{
			foreach (Net.ApiCommonData.ProductInfo product in param.client_context.product_inf)
			{
				PlayDataManager.PlayerData.AddProductMakeNum(product.recipe_id, product.product_count);
			}
		}

		// The previous mount item is saved before being reset, so it can be restored when the
		// server sends no vehicle.
		uint mountItem = PlayDataManager.PlayerData.MountItem;
		PlayDataManager.PlayerData.MountItem = 0;

		// 騎乗アイテムID
		if (!string.IsNullOrEmpty(param.client_context.vehicle_info.vehicle_item_cd))
		{
			uint item_id = 0;
			// A vehicle code that fails TryParse leaves the mount item at 0.
			uint.TryParse(param.client_context.vehicle_info.vehicle_item_cd, out item_id);

			PlayDataManager.PlayerData.MountItem = item_id;
		}
		else
		{
			uint item_id = 0;

			if (item_id == 0)
			{
				// 前の騎乗アイテムがあったら取る
				if (mountItem != 0)
				{
					// Without a server vehicle, the earlier mount item is kept first.
					item_id = mountItem;
				}
				else
				{// 重要あったら取る
					// Only when there was no earlier mount item are important items scanned for
					// IMPORTANT category and RIDE type.
					GDSItemConfig.ImportantInfo[] item_info = GameDataManager.ItemConfig.ImportantList;
					foreach (GDSItemConfig.ImportantInfo item in item_info)
					{
						if ((item.item_ctgy != (uint)GDSItemConfig.CATEGORY.IMPORTANT
						|| item.item_type != (uint)GDSItemConfig.TYPE.RIDE))
						{
							continue;
						}

						// The loop has no break, so the last owned ride item in ImportantList
						// wins. Example: owning the second and fourth ride items selects the
						// fourth.
						if (PlayDataManager.InventoryStatus.GetItemNum(item.item_id) > 0)
						{
							item_id = item.item_id;
						}
					}
				}
			}

			PlayDataManager.PlayerData.MountItem = item_id;
		}

		// Global bit flags are decoded only while IsSyncProgress is true and the string is
		// non-empty; otherwise the local flags stay as they are.
		if (GnGetSaveData.IsSyncProgress
			&& !string.IsNullOrEmpty(param.client_context.global_bit_flag))
		{
			PlayDataManager.FlagStatus.DecodeServerDataGlobalBitFlag(
				param.client_context.global_bit_flag);
		}

		// SNS投稿トークン
		PlayDataManager.NetworkSystemData.snsTwitterAccessToken = param.client_context.tw_token;
		PlayDataManager.NetworkSystemData.snsTwitterAccessSecret = param.client_context.tw_secret;
		PlayDataManager.NetworkSystemData.snsFacebookAccessToken = param.client_context.fb_token;
		PlayDataManager.NetworkSystemData.snsFacebookAccessSecret = param.client_context.fb_secret;

		// 実績系最新数値の格納
		GDDAchieveStatus achievementData = PlayDataManager.AchieveStatus;
		// Each per-job table is replaced with a new dictionary only when the server sends the
		// array.
		if (param.client_context.defenemy_job != null)
		{
			Dictionary<GameDataCommon.JOB, Crypt.cuint> jobBattle
				= new Dictionary<GameDataCommon.JOB, Crypt.cuint>();
			// defenemy_job and defgboss_job are read in JOB order (SOLDIER, MAGE, THIEF, BARD) and need at
			// least 4 entries.
			jobBattle.Add(GameDataCommon.JOB.SOLDIER, new Crypt.cuint((uint)param.client_context.defenemy_job[0]));
			jobBattle.Add(GameDataCommon.JOB.MAGE, new Crypt.cuint((uint)param.client_context.defenemy_job[1]));
			jobBattle.Add(GameDataCommon.JOB.THIEF, new Crypt.cuint((uint)param.client_context.defenemy_job[2]));
			jobBattle.Add(GameDataCommon.JOB.BARD, new Crypt.cuint((uint)param.client_context.defenemy_job[3]));
			achievementData.JobMonsterBattleNum = jobBattle;
		}
		if (param.client_context.defgboss_job != null)
		{
			Dictionary<GameDataCommon.JOB, Crypt.cuint> jobBattle
				= new Dictionary<GameDataCommon.JOB, Crypt.cuint>();
			jobBattle.Add(GameDataCommon.JOB.SOLDIER, new Crypt.cuint((uint)param.client_context.defgboss_job[0]));
			jobBattle.Add(GameDataCommon.JOB.MAGE, new Crypt.cuint((uint)param.client_context.defgboss_job[1]));
			jobBattle.Add(GameDataCommon.JOB.THIEF, new Crypt.cuint((uint)param.client_context.defgboss_job[2]));
			jobBattle.Add(GameDataCommon.JOB.BARD, new Crypt.cuint((uint)param.client_context.defgboss_job[3]));
			achievementData.JobGrandbossBattleNum = jobBattle;
		}
		achievementData.BattleWinNum = (uint)param.client_context.battle_win_num;
		if (param.client_context.drop_dice != null)
		{
			// drop_dice is read at indexes 0 to 2 for normal, rare and super-rare counts.
			achievementData.NormalDropNum = (uint)param.client_context.drop_dice[0];
			achievementData.RareDropNum = (uint)param.client_context.drop_dice[1];
			achievementData.SrareDropNum = (uint)param.client_context.drop_dice[2];
		}
		achievementData.MergeNum = (uint)param.client_context.merge_num;
		if (param.client_context.production_lv != null)
		{
			// Only the first three production_lv entries are copied into the wrapped array.
			uint[] compositionNum = new uint[3];
			compositionNum[0] = (uint)param.client_context.production_lv[0];
			compositionNum[1] = (uint)param.client_context.production_lv[1];
			compositionNum[2] = (uint)param.client_context.production_lv[2];
			achievementData.CompositionNum
				= new Crypt.cArray<Crypt.cuint, uint>(compositionNum);
		}
		achievementData.HirePartyNum = (uint)param.client_context.hire_num;
		achievementData.SendPresentNum = (uint)param.client_context.send_gift_num;
		achievementData.RewardNum = (uint)param.client_context.castle_reward_num;
		achievementData.TurtleRaceNum = (uint)param.client_context.turtle_race_num;
		achievementData.FortuneNum = (uint)param.client_context.fortune_num;
		achievementData.HauntClearNum = (uint)param.client_context.haunt_clear_num;
	}

	/********/
	// 招待コード
	public static int SetTaskInvitationCode(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.invitation_code;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateInvitationCode);
	}

	public static void UpdateInvitationCode(Net.ActionResult _result, System.Object _obj)
	{
		GDDPlayerData player_data = PlayDataManager.PlayerData;

		/*-----------------*/
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name res = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// Here the response is decoded before any check, and res.is_ok is tested instead of
		// _result.responses.is_ok.
		if (res == null || _result.responses == null || !res.is_ok)
			return;

		player_data.InvitationCode = res.invitation_code;
	}

	/********/
	// アバター  
	public static int SetTaskAvatarInformation(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.avatar_information;
	
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateAvatarInformation);
	}

	public static void UpdateAvatarInformation(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name res =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		if (res == null || _result.responses == null || !res.is_ok)
			return;

		GDDPlayerData player_data = PlayDataManager.PlayerData;
		// The party count is set to 1 on every successful avatar response.
		player_data.PartyNum = 1;

		GDDCharaStatus chara = PlayDataManager.PlayerData.PlayerStatus;

		// CharaMake is read out, changed through the ref call and assigned back, so the property
		// setter receives the change.
		CharaMakeData chara_make = chara.CharaMake;

		GnUtil.AvatarInfoToCharaMake(res.avatar_info, ref chara_make);

		chara.CharaMake = chara_make;
		chara.Name = res.avatar_info.char_name;
		// An UNKNOWN head visibility keeps the current HelmVisible value.
		if (res.avatar_info.head_visible_type != Net.ApiCommonData.AvatartInfo.HeadVisibleType.UNKNOWN) {
			chara.HelmVisible = (GDDCharaStatus.EQUIP_VISIBLE)res.avatar_info.head_visible_type;
		}
	}

	/********/
	// 性別  
	public static int SetTaskGender(Net.ActionTask _task)
	{
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.gender;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateGender);
	}

	public static void UpdateGender(Net.ActionResult _result, System.Object _obj)
	{
		/*-----------------*/
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name res = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		if (res == null || _result.responses == null || !res.is_ok)
			return;

		GDDCharaStatus chara = PlayDataManager.PlayerData.PlayerStatus;
		CharaMakeData cm = chara.CharaMake;
		// Same read, change and assign-back pattern as the avatar callback, for one field.
		cm.m_sex_type = (byte)res.gender;
		chara.CharaMake = cm;
	}

	/********/
	// 転職系  
	public static int SetTaskBattleJob(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.battle_job;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateBattleJob);
	}

	public static void UpdateBattleJob(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		if (param == null || _result.responses == null || !param.is_ok)
			return;

		GDDCharaStatus chara = PlayDataManager.PlayerData.PlayerStatus;
		GDDPlayerData player = PlayDataManager.PlayerData;
		// Skill chips are updated before the job loop, as UpdateSkilltip does alone.
		PlayDataManager.PlayerData.SkillChip = param.job_status.skill_tip;

		int openFlag = 0;
		// Jobs 1 to 4 are read by their enum value, so job_param must have at least five entries
		// and index 0 is not read.
		for (int i = 1; i < 5; i++)
		{
			// Local arrays use GetJobIndex, while the server array uses the raw job value.
			int jobIdx = GDDCharaStatus.GetJobIndex((GameDataCommon.JOB)i);

			byte lv = (byte)param.job_status.job_param[i].level;
			chara.JobLv[jobIdx] = lv;

			// Next exp is the sum of CalcJobNextExp for levels 1 to lv minus the server exp,
			// clamped at 0. Example: lv 2 with steps 100 and 150 and exp 200 gives 50.
			int ne = 0;
			for (byte j = 1; j <= lv; j++)
			{
				ne += (int)chara.CalcJobNextExp(i, j);
			}
			ne -= (int)param.job_status.job_param[i].exp;
			if (ne < 0) ne = 0;
			chara.JobNowNextExp[jobIdx] = (uint)ne;

			bool anyOpen = false;
			if (param.job_status.job_param[i].level > 0)  // 転職できれば文字表示ＯＫ
			{
				// Bit i of openFlag marks job i as having a level above 0; masking with 0x1f keeps
				// the shift in range. Example: jobs 1 and 2 open give 0x06.
				openFlag |= 1 << (i & 0x1f);
				anyOpen = true;
			}

			// Each of the four jobs gets SetJobChanged with its own open state.
			PlayDataManager.PlayerData.SetJobChanged((GameDataCommon.JOB)i, anyOpen);
		}

		/*--------*/
		GDDInventoryStatus rune_pouch = PlayDataManager.InventoryStatus;
		// Active rune handling runs only when learned_active exists; the passive block below is
		// independent of it.
		if (param.job_status.job_rune.learned_active != null)
		{
			// 基本のスキルをポーチにいれる
			uint[] learnedNonActive = new uint[]{
				80000101, 1,
				80000201, 1,
				80000301, 1,
				80000401, 1,
				80000501, 1,
				80000601, 1,
				80000701, 1,
				80000801, 1,
			};

			// The list holds pairs of item id and count; ids not in the pouch are added, and every
			// listed rune is marked not learned.
			for (int i = 0; i < learnedNonActive.Length; i += 2)
			{
				// SearchHandle returning null is treated as the item being absent from the pouch.
				INVENTORY_HANDLE[] rune_handle = rune_pouch.SearchHandle(learnedNonActive[i]);
				if (rune_handle == null)
				{
					rune_pouch.AddItem(learnedNonActive[i], learnedNonActive[i + 1], ADD_ITEM_ATTR_BIT.NONE);
				}
				// The learned flag is held on the config rune info, not in the pouch entry.
				GDSItemConfig.RuneInfo rune_info = GameDataManager.ItemConfig.SearchRune(learnedNonActive[i]);
				if (rune_info != null)
				{
					rune_info.SetLearned(false);
				}
			}

			// アンカ
			if (param.job_status.job_rune.learned_active[0] != null)
			{
				// Index 0 is marked learned here, but the reset loop below clears listed runes
				// again, and the active loop re-marks all lists, index 0 among them.
				int cnt = param.job_status.job_rune.learned_active[0].Length;
				for (int i = 0; i < cnt; i++)
				{
					uint runeItemId = 0;
					if (uint.TryParse(param.job_status.job_rune.learned_active[0][i], out runeItemId))
					{
						GDSItemConfig.RuneInfo rune_info = GameDataManager.ItemConfig.SearchRune(runeItemId);
						if (rune_info != null)
						{
							rune_info.SetLearned(true);
						}
					}
				}
			}

			GDSItemConfig item_config = GameDataManager.ItemConfig;
			GDSItemConfig.RuneInfo[] rune_info_array = item_config.RuneList;

			// 登録するカテゴリ・タイプ
			int add_cata = 256;
			// Bit 8 (256) is always set, and open jobs 1 to 4 add bits 3, 5, 4 and 6. Example:
			// openFlag 0x06 gives 256|8|32 = 296.
			add_cata |= ((openFlag & 0x02) != 0) ? 8 : 0;
			add_cata |= ((openFlag & 0x04) != 0) ? 32 : 0;
			add_cata |= ((openFlag & 0x08) != 0) ? 16 : 0;
			add_cata |= ((openFlag & 0x10) != 0) ? 64 : 0;

			foreach (GDSItemConfig.RuneInfo rune_info in rune_info_array)
			{
				GDSItemConfig.CATEGORY item_catagory = GDSItemConfig.GetCategory(rune_info.item_id);
				GDSItemConfig.TYPE item_type = GDSItemConfig.GetType(rune_info.item_id);

				// A rune passes only when both its category bit and its type bit are in add_cata.
				// Example: with 296, category 8 and type 3 pass.
				if ((add_cata & (1 << (int)item_catagory)) == 0) {
					continue;
				}
				// Category and type are checked against the same mask.
				if ((add_cata & (1 << (int)item_type)) == 0) {
					continue;
				}

				// Each passing rune is added once with count 1 when absent.
				INVENTORY_HANDLE[] rune_handle = rune_pouch.SearchHandle(rune_info.item_id);
				if (rune_handle == null)
				{
					rune_pouch.AddItem(rune_info.item_id, 1, ADD_ITEM_ATTR_BIT.NONE);
				}

				// Every listed rune is first reset to not learned. The active lists that follow,
				// the anchor list at index 0 among them, re-mark the learned ones, so this loop
				// must run before them.
				GDSItemConfig.RuneInfo rune_info_a = GameDataManager.ItemConfig.SearchRune(rune_info.item_id);
				if (rune_info_a != null)
				{
					rune_info_a.SetLearned(false);
				}
			}

			// アクティブ  
			for (int i = 0; i < param.job_status.job_rune.learned_active.Length; i++)
			{
				// Null per-job lists are skipped; ids that fail TryParse or have no rune info are
				// ignored.
				if (param.job_status.job_rune.learned_active[i] == null) {
					continue;
				}

				int cnt = param.job_status.job_rune.learned_active[i].Length;
				for (int j = 0; j < cnt; j++)
				{
					uint runeItemId = 0;
					if (uint.TryParse(param.job_status.job_rune.learned_active[i][j], out runeItemId))
					{
						GDSItemConfig.RuneInfo rune_info = GameDataManager.ItemConfig.SearchRune(runeItemId);
						if (rune_info != null)
						{
							rune_info.SetLearned(true);
						}
					}
				}
			}
		}

		// パッシブ  
		if (param.job_status.job_rune.learned_passive != null)
		{
			// Passive runes are only added to the pouch here; they are not marked learned.
			int cnt = param.job_status.job_rune.learned_passive.Length;

			for (int i = 0; i < cnt; i++)
			{
				uint runeItemId = 0;
				if (uint.TryParse(param.job_status.job_rune.learned_passive[i], out runeItemId))
				{
					// Entries already in the pouch are left as they are.
					INVENTORY_HANDLE[] rune_handle = rune_pouch.SearchHandle(runeItemId);
					if (rune_handle == null)
					{
						rune_pouch.AddItem(runeItemId, 1, ADD_ITEM_ATTR_BIT.NONE);
					}
				}
			}
		}

		// Equipment slots are resolved next against the pouch handles this method has just added.
		UpdateBattleJobRune(_result, _obj);
	}

	public static int SetTaskSkillTip(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.battle_job;
		request_param.sub_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.skilltip;
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateSkilltip);
	}
	
	public static void UpdateSkilltip(
		Net.ActionResult _result,
		System.Object _obj
	)	{
		/*-----------------*/
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		if (param == null || _result.responses == null || !param.is_ok)
			return;
		// Only the skill chip count is updated from this narrower request.
		PlayDataManager.PlayerData.SkillChip = param.job_status.skill_tip;
	}

	// 転職系  
	public static void UpdateBattleJobRune(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		if (param == null || _result.responses == null || !param.is_ok)
			return;

		GDDInventoryStatus rune_pouch = PlayDataManager.InventoryStatus;

		GDDCharaStatus player_status = PlayDataManager.PlayerData.PlayerStatus;
		GDDPlayerData player_data = PlayDataManager.PlayerData;

		// Current job runes go to SetSkill and SetAbility on the player; all jobs 0 to 4 present
		// in the server arrays are also written into EquipHandleList. The slot index is the
		// position in the server list, and ids that fail to parse or are missing from the pouch
		// leave their slot unchanged.
		if (param.job_status.job_rune.equip_active != null)
		{
			// 現在職業のリストを先に読み込む  
			if (param.job_status.job_rune.equip_active[(int)player_status.CurJobID] != null)
			{
				int cnt = param.job_status.job_rune.equip_active[(int)player_status.CurJobID].Length;
				for (int i = 0; i < cnt; i++)
				{
					uint runeItemId = 0;
					if (uint.TryParse(param.job_status.job_rune.equip_active[(int)player_status.CurJobID][i], out runeItemId))
					{
						INVENTORY_HANDLE[] rune_handle = rune_pouch.SearchHandle(runeItemId);
						if (rune_handle != null)
						{
							// The first handle found for the rune is used.
							player_data.SetSkill(i, rune_handle[0], false);
						}
					}
				}
			}

			// その他職業  
			for (int i = 0; i < 5; i++)
			{
				// サーバーからのデータ受け取ってない
				if (param.job_status.job_rune.equip_active.Length <= i)
				{
					continue;
				}

				if (param.job_status.job_rune.equip_active[i] == null)
				{
					continue;
				}

				// Jobs whose index is past the array or whose list is null are skipped above.
				GDDPlayerData.EquipHandle handle = player_data.EquipHandleList[GDDCharaStatus.GetJobIndex((GameDataCommon.JOB)i)];
				int cnt = param.job_status.job_rune.equip_active[i].Length;
				for (int j = 0; j < cnt; j++)
				{
					uint runeItemId = 0;
					if (uint.TryParse(param.job_status.job_rune.equip_active[i][j], out runeItemId))
					{
						INVENTORY_HANDLE[] rune_handle = rune_pouch.SearchHandle(runeItemId);
						if (rune_handle != null)
						{
							// Slot j must exist in skill_slot for every position the server sends.
							handle.skill_slot[j] = rune_handle[0];
						}
					}
				}
			}
		}

		// The other-jobs passive loop is inside this block, so it runs only when the current job's
		// passive list exists.
		if (param.job_status.job_rune.equip_passive != null && 
			param.job_status.job_rune.equip_passive[(int)player_status.CurJobID] != null)
		{
			int cnt = param.job_status.job_rune.equip_passive[(int)player_status.CurJobID].Length;

			for (int i = 0; i < cnt; i++)
			{
				uint runeItemId = 0;
				if (uint.TryParse(param.job_status.job_rune.equip_passive[(int)player_status.CurJobID][i], out runeItemId))
				{
					INVENTORY_HANDLE[] rune_handle = rune_pouch.SearchHandle(runeItemId);
					if (rune_handle != null)
					{
						// Same first-handle rule for abilities.
						player_data.SetAbility(i, rune_handle[0], false);
					}
				}
			}

			// その他職業  
			for (int i = 0; i < 5; i++)
			{
				// サーバーからのデータ受け取ってない
				if (param.job_status.job_rune.equip_passive.Length <= i)
				{
					continue;
				}

				if (param.job_status.job_rune.equip_passive[i] == null)
				{
					continue;
				}

				GDDPlayerData.EquipHandle handle = player_data.EquipHandleList[GDDCharaStatus.GetJobIndex((GameDataCommon.JOB)i)];
				int cnt2 = param.job_status.job_rune.equip_passive[i].Length;
				for (int j = 0; j < cnt2; j++)
				{
					uint runeItemId = 0;
					if (uint.TryParse(param.job_status.job_rune.equip_passive[i][j], out runeItemId))
					{
						INVENTORY_HANDLE[] rune_handle = rune_pouch.SearchHandle(runeItemId);
						if (rune_handle != null)
						{
							// Passive slots fill by position, as the active ones do.
							handle.ability_slot[j] = rune_handle[0];
						}
					}
				}
			}
		}

		// 反映
		player_status.UpadateBaseBtlStatus(false);
		// Base battle, create and equip statuses are recalculated after all slots are set.
		player_status.UpadateBaseCreateStatus(true, true);
		player_status.UpadateEquipStatus(true);
	}

	/********/
	// 行動力・ダイマセキ  
	public static int SetTaskBehaviorStatus(Net.ActionTask _task)
	{
		// マイページ常時ついて回るから  
		PlayDataManager.PlayerData.IsStaminaUpdateForNetwork = true;

		// IsStaminaUpdateForNetwork is set when the request is built; UpdateBehaviorStatus clears
		// it before its ok check, so a failed response also clears it.
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.behavior_status;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateBehaviorStatus);
	}

	public static void UpdateBehaviorStatus(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		GDDPlayerData player_data = PlayDataManager.PlayerData;

		// Cleared first, so the flag ends false on every path through this callback.
		player_data.IsStaminaUpdateForNetwork = false;	// 通信終わり

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		if (param == null || _result.responses == null || !param.is_ok)
			return;

		// 行動力  
		player_data.StaminaPoint = param.stamina;
		// Stamina and heal time are copied as sent, with no comparison to local values.
		player_data.NextStaminaHealTime = param.stamina_recovery_time;

		// ダイマセキ
		if (!string.IsNullOrEmpty(param.daimaseki_cd))
		{
			byte value = 1;	
			// Reads the digits after the first two characters. TryParse writes 0 when it fails,
			// replacing the initial 1. Example: "XX12" gives 12.
			byte.TryParse(param.daimaseki_cd.Substring(2), out value);

			// StoneLv changes only when daimaseki_cd is non-empty.
			player_data.StoneLv = value;
		}
	}

	/********/
	// 名前  
	public static int SetTaskContent(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.content;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateContent);
	}

	public static void UpdateContent(Net.ActionResult _result, System.Object _obj)
	{
		/*-----------------*/
		GDDPlayerData player_data = PlayDataManager.PlayerData;

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		if (param == null || _result.responses == null || !param.is_ok)
			return;

		GDDCharaStatus chara_status = player_data.PlayerStatus;

		// The job enum comes from a cast of the server value.
		chara_status.CurJobID = (GameDataCommon.JOB)param.content.job;
		chara_status.CurJobLv = (byte)param.content.level;
		// Next exp here is CalcJobNextExp for the current level alone, not a sum minus server exp.
		chara_status.CurJobNowNextExp = chara_status.CalcJobNextExp((int)chara_status.CurJobID, chara_status.CurJobLv);
		chara_status.NowHp = (ushort)param.content.hp;
		chara_status.NowMp = (ushort)param.content.mp;
		// HP and MP are truncated to ushort before AdjustHpMp runs.
		chara_status.AdjustHpMp();

		player_data.PrincessID = param.content.princess;

		if (param.content.title != null) {
			chara_status.SetTitleID(param.content.title);
		} else {
			// A null title list becomes three zero ids.
			chara_status.SetTitleID(new uint[3]);
		}

		// Example: story_bonus 0 gives 2, and story_bonus 2 gives 8.
		player_data.PrevStoryCompNum = (uint)((param.content.story_bonus + 1) * 3 - 1);
	}
	
	public static int SetTaskContentLate(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.content;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateContentLate);
	}

	public static void UpdateContentLate(Net.ActionResult _result, System.Object _obj)
	{
		/*-----------------*/
		GDDPlayerData player_data = PlayDataManager.PlayerData;

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		if (param == null || _result.responses == null || !param.is_ok)
			return;

		GDDCharaStatus chara_status = player_data.PlayerStatus;
		// The late variant updates only HP, MP and princess, leaving job and title untouched.
		chara_status.NowHp = (ushort)param.content.hp;
		chara_status.NowMp = (ushort)param.content.mp;
		chara_status.AdjustHpMp();

		player_data.PrincessID = param.content.princess;
	}

	/********/
	// 装備  
	public static int SetTaskEquipment(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.equipment;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateEquipment);
	}

	public static void UpdateEquipment(Net.ActionResult _result, System.Object _obj)
	{
		/*-----------------*/
		GDDPlayerData player_data = PlayDataManager.PlayerData;

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		if (param == null || _result.responses == null || !param.is_ok)
			return;

		// A null equipment array returns before the ride type and status update below.
		if (param.equipment == null)
			return;

		// 装備全部  
		for (int job = 1; job < 5; job++)
		{
			// Jobs 1 to 4 read server index job-1, so four entries are needed.
			Net.ApiCommonData.EquipmentInfo equip_info = param.equipment[job - 1];  // サーバー側は0始まりのindex

			if (equip_info.equip_list == null)
				continue;

			// The current job's equipment goes straight into the player data; other jobs go to
			// EquipHandleList[job-1].
			if ((int)player_data.PlayerStatus.CurJobID == job)	// 現職
			{
				GnUtil.EquipmentInfoToPlayerData(equip_info, player_data);
			}
			else	// 保存職
			{
				// EquipHandleList is indexed by job-1 here, not by GetJobIndex as in the rune
				// code.
				GnUtil.EquipmentInfoToEquipHandle(equip_info, player_data.EquipHandleList[job - 1]);
			}
		}

		// 騎乗中のやつだけ
		if (param.vehicle != 0)
		{
			// A vehicle of 0 sets RideType to None.
			PlayDataManager.PlayerData.RideType = GDSRideConfig.GetRideType(param.vehicle);
		}
		else
		{
			PlayDataManager.PlayerData.RideType = GDSRideConfig.RideType.None;
		}

		// Equip status is recalculated after all jobs and the ride type are set.
		player_data.PlayerStatus.UpadateEquipStatus(true);
	}

	/********/
	// 仲間  
	public static int SetTaskFellows(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.fellows;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateFellows);
	}

	public static void UpdateFellows(Net.ActionResult _result, System.Object _obj)
	{
		/*-----------------*/
		GDDPlayerData player_data = PlayDataManager.PlayerData;

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		if (param == null || _result.responses == null || !param.is_ok)
			return;

		// 仲間
		for (int j = player_data.PartyNum; j > 1; j--)
		{
			// Removes at index 1 until only the leader remains. Example: PartyNum 4 means three
			// removals. This runs before the null check, so a null fellow list leaves only the
			// leader.
			player_data.RemovePartyMember(1);
		}

		// Fellows are added only after the old ones are removed.
		if (param.fellows_list == null)
			return;

		int cnt = param.fellows_list.Length;
		for (int i = 0; i < cnt; i++)
		{
			Net.ApiCommonData.NPCInfo info = param.fellows_list[i];
			// Each fellow gets a new status built from its net info and is appended in list order.
			GDDCharaStatus fellow_status = PlayDataManager.PlayerData.CreateCharaStatus();

			// false is passed as the second SetByNetInfo argument.
			fellow_status.SetByNetInfo(info, false);

			player_data.AddPartyMember(fellow_status);
		}
	}

	/********/
	// 巣窟情報  
	public static int SetTaskDungeonData(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_field request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();

		request_param.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status;
		// Requests the map held in CurMapID when the task is built; the callback compares the
		// response with CurMapID again when it runs.
		request_param.dungeon.SetupLocationID((int)PlayDataManager.PlayerData.CurMapID);

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_field(request_param), UpdateDungeonData);
	}

	public static void UpdateDungeonData(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_field param =
			Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(_result);

		Net.ApiCommonData.Dungeon dun_inf = param.dungeon_inf;

		// A response for another map, or one with no ranks, is ignored.
		if (dun_inf.map_id == (int)PlayDataManager.PlayerData.CurMapID && dun_inf.ranks.Length > 0)
		{
			// The inner rank_cnt check below is always true after this guard.
			uint location_id = (uint)dun_inf.map_id;

			// ランク情報  
			int rank_cnt = dun_inf.ranks.Length;

			DungeonState cur_state = new DungeonState();
			int rank_idx = 0;

			if (rank_cnt > 0)
			{
				// Server ranks are copied into DungeonRankInfo entries, converted, and the current
				// rank's index is found, falling back to 0.
				Net.ApiCommonData.DungeonRankInfo[] rank_list = new Net.ApiCommonData.DungeonRankInfo[rank_cnt];
				for (int i = 0; i < rank_cnt; i++)
				{
					Net.ApiCommonData.Dungeon.Rank rank_net_info = dun_inf.ranks[i];
					rank_list[i].dungeon_rank = rank_net_info.id;
					rank_list[i].perfect_bonus_count = rank_net_info.perfect_bonus_count;
					rank_list[i].clear_count = rank_net_info.clear_count;
					// Example: server type 0 becomes dungeon_type 1.
					rank_list[i].dungeon_type = (Net.ApiCommonData.DungeonType)((int)rank_net_info.type + 1);	// 1がノーマルになるように
				}

				DungeonState.Rank[] cur_rank_list = null;
				GnUtil.DungeonConvertRankInfo(rank_list, ref cur_rank_list, false);

				cur_state.RankList = cur_rank_list;

				// A rank id missing from the list falls back to the first rank.
				rank_idx = cur_state.GetRankIndex(PlayDataManager.DungeonStatus.CurrentRankId);
				if (rank_idx < 0)
				{
					rank_idx = 0;
				}
			}

			// ルート情報  
			while (true)
			{
				// The while loop is a breakable block that runs once; any null route array ends
				// it, and the state keeps only the rank list.
				Net.ApiCommonData.Dungeon.Rank net_rank = dun_inf.ranks[rank_idx];
				Net.ApiCommonData.Dungeon.Rank.Progress net_progress = net_rank.rank_progress;
				Net.ApiCommonData.Dungeon.Rank.Progress.Route net_route = net_progress.route_info;
				Net.ApiCommonData.Dungeon.Rank.Progress.Route.Floor net_floor = net_route.floor_info;

				// どちらかないなら、ほかの情報もないのが分かっている
				if (net_route.route_array == null) {
					// Any of the three null checks leaves the result data and route untouched.
					break;
				}
				if (net_route.route_status_array == null) {
					break;
				}
				if (net_route.route_progress == null) {
					break;
				}

				// ダンジョン結果データ
				GDDDungeonStatus.ResultData result = PlayDataManager.DungeonStatus.DungeonResult;
				// Result counts are overwritten from this rank's progress, with casts to uint and
				// short.
				result.ClearCnt = (uint)net_rank.clear_count;		// 実際は失敗も含めた数
				result.EnemyCnt = (uint)net_progress.kill_count;
				result.GameOverCnt = (uint)net_progress.defeat_count;
				result.NormalItemCnt = (short)net_progress.total_item_count;
				result.RareItemCnt = (short)net_progress.total_rare_item_count;
				result.TotalExp = (uint)net_progress.gain_exp;
				result.TotalMoney = (uint)net_progress.gain_gold;

				// ルートプログレス、フロアをコンバート 
				Net.ApiCommonData.DungeonRouteInfo serverRouteInfo; // サーバーから通信
				// Rebuilds the server route: types cast, non-zero statuses as true, progress cast.
				// All three loops run to route_array.Length.
				serverRouteInfo = new Net.ApiCommonData.DungeonRouteInfo();
				serverRouteInfo.route_seed = net_route.route_seed;
				serverRouteInfo.route_array = new Net.ApiCommonData.DungeonRouteInfo.RouteType[net_route.route_array.Length];

				for (int i = 0; i < net_route.route_array.Length; i++)
				{
					serverRouteInfo.route_array[i] = (Net.ApiCommonData.DungeonRouteInfo.RouteType)net_route.route_array[i];
				}

				serverRouteInfo.route_status_array = new bool[net_route.route_status_array.Length];
				for (int i = 0; i < net_route.route_array.Length; i++)
				{
					serverRouteInfo.route_status_array[i] = net_route.route_status_array[i] == 0 ? false : true;
				}

				serverRouteInfo.route_progress = new Net.ApiCommonData.DungeonRouteInfo.RouteProgressType[net_route.route_progress.Length];
				for (int i = 0; i < net_route.route_array.Length; i++)
				{
					serverRouteInfo.route_progress[i] = (Net.ApiCommonData.DungeonRouteInfo.RouteProgressType)net_route.route_progress[i];
				}

				// The converted route is written into the chosen rank by ref.
				GnUtil.DungeonConvertRouteInfo(serverRouteInfo, ref cur_state.RankList[rank_idx], false);

				//// ルートクリアギャザー
				int course_idx = cur_state.RankList[rank_idx].GetCourseIndex(PlayDataManager.DungeonStatus.CurrentCourseId);
				// A course id not found falls back to the first course.
				if (course_idx < 0)
				{
					course_idx = 0;
				}
				DungeonState.Course course = cur_state.RankList[rank_idx].CourseList[course_idx];
				// With a clear-gather code, the popup count is the number of statuses and entries
				// with a non-zero status are zeroed in PickList; without one, the type is -1, the
				// count is 1 and the course is not cleared.
				if (!string.IsNullOrEmpty(net_route.route_clear_gather.gather_cd))
				{
					PlayDataManager.DungeonStatus.PopupGatherType = (GameDataCommon.PickingType)Net.ApiCommonData.DataUtil.ToPickingType(net_route.route_clear_gather.gather_cd);
					PlayDataManager.DungeonStatus.PopupGatherNum = (uint)net_route.route_clear_gather.statuses.Length;

					// PickupPickList(-1) runs before the collected entries are zeroed.
					course.PickupPickList(-1);
					
					for (int i = 0; i < net_route.route_clear_gather.statuses.Length; i++)	// 回収済みの採集を消す
					{
						// statuses index i is matched to PickList index i.
						if (net_route.route_clear_gather.statuses[i] != 0)
						{
							course.PickList[i] = 0;
						}
					}
					course.IsCleared = true;
				}
				else
				{
					// The same reset is applied again below when the last floor is not done.
					PlayDataManager.DungeonStatus.PopupGatherType = (GameDataCommon.PickingType)(-1);
					PlayDataManager.DungeonStatus.PopupGatherNum = 1u;
					course.PickupPickList(-1);
					course.IsCleared = false;
				}

	            // フロア情報
	            Net.ApiCommonData.DungeonFloorInfo serverFloorInfo;
	            serverFloorInfo = new Net.ApiCommonData.DungeonFloorInfo();
				serverFloorInfo.floor_seed = net_floor.floor_seed;

				// floor_array is a two-dimensional array of four flags per floor. The point is
				// clamped to the last floor. Example: 5 floors and point 7 give 4.
				int floor_cnt = net_floor.floor_array != null ? net_floor.floor_array.GetLength(0) : 0;
				if (floor_cnt > 0)
				{
					// The clamp happens before floor_progress is indexed below.
					if (PlayDataManager.DungeonStatus.CurrentPointId >= floor_cnt)
					{
						PlayDataManager.DungeonStatus.CurrentPointId = (byte)(floor_cnt - 1);
					}

					serverFloorInfo.floor_array = new Net.ApiCommonData.FloorElement[floor_cnt];
					for (int i = 0; i < floor_cnt; i++)
					{
						serverFloorInfo.floor_array[i].exist_enemy			= (net_floor.floor_array[i, 0] == 0) ? false : true;
						serverFloorInfo.floor_array[i].exist_tresure_box	= (net_floor.floor_array[i, 1] == 0) ? false : true;
						serverFloorInfo.floor_array[i].exist_gather			= (net_floor.floor_array[i, 2] == 0) ? false : true;
						serverFloorInfo.floor_array[i].is_gold_route		= (net_floor.floor_array[i, 3] == 0) ? false : true;
					}
				}

				// floor_progress holds three states per floor; floor_cnt is reused for its length.
				floor_cnt = net_floor.floor_progress != null ? net_floor.floor_progress.GetLength(0) : 0;
				if (floor_cnt > 0)
				{
					serverFloorInfo.floor_progress = new Net.ApiCommonData.FloorProgressElement[floor_cnt];
					for (int i = 0; i < floor_cnt; i++)
					{
						// States are cast straight to the enum.
						serverFloorInfo.floor_progress[i].enemy_state = (Net.ApiCommonData.FloorProgressElement.FloorProgressState)net_floor.floor_progress[i, 0];
						serverFloorInfo.floor_progress[i].tresure_box_state = (Net.ApiCommonData.FloorProgressElement.FloorProgressState)net_floor.floor_progress[i, 1];
						serverFloorInfo.floor_progress[i].gather_state = (Net.ApiCommonData.FloorProgressElement.FloorProgressState)net_floor.floor_progress[i, 2];
					}
				}

				// An unfinished last floor overrides any clear gather, so the popup and cleared
				// state are reset even when route_clear_gather was present.
				if (floor_cnt > 0 &&
					serverFloorInfo.floor_progress != null &&
					serverFloorInfo.floor_progress[floor_cnt - 1].enemy_state != Net.ApiCommonData.FloorProgressElement.FloorProgressState.Done)
				{
					// 最終フロアが未クリアならクリア時の採集ポップアップは出さない
					PlayDataManager.DungeonStatus.PopupGatherType = (GameDataCommon.PickingType)(-1);
					PlayDataManager.DungeonStatus.PopupGatherNum = 1u;
					course.PickupPickList(-1);
					course.IsCleared = false;
				}

	            // Wraps the floor data in a get_floor response for DungeonConvertFloorInfo.
	            Net.DungeonOpenStoredAction.ResponseParam_get_floor serverFloorinfo = new Net.DungeonOpenStoredAction.ResponseParam_get_floor();
				serverFloorinfo.floor_info = serverFloorInfo;
				// Same step-back and escape rules as den restore, but using the stored
				// ProgressBtlEncountInfo, so the battle encounter callback must have run first.
				if (serverFloorinfo.floor_info.floor_progress != null &&
					serverFloorinfo.floor_info.floor_progress[PlayDataManager.DungeonStatus.CurrentPointId].enemy_state == Net.ApiCommonData.FloorProgressElement.FloorProgressState.Notyet)
				{
					// Step back one floor only when a battle is in progress and the point is above
					// 0.
					if (PlayDataManager.PlayerData.ProgressBtlEncountInfo.enemy_group != null && PlayDataManager.DungeonStatus.CurrentPointId > 0)		// 戦闘中ならセーブポイント
					{
						PlayDataManager.DungeonStatus.CurrentPointId--;
					}
				}
				else if (serverFloorinfo.floor_info.floor_progress != null &&
					serverFloorinfo.floor_info.floor_progress[PlayDataManager.DungeonStatus.CurrentPointId].enemy_state != Net.ApiCommonData.FloorProgressElement.FloorProgressState.Done)
				{
					// Marks an unfinished battle at this floor.
					PlayDataManager.PlayerData.IsNowFloorEscapeBtl = true;
				}

				// Route statuses travel with the floor info into the conversion.
				serverFloorinfo.route_status_array = serverRouteInfo.route_status_array;
				GnUtil.DungeonConvertFloorInfo(serverFloorinfo, ref course);

				break;
			}

			// The state is stored even when the loop ended early.
			PlayDataManager.DungeonStatus.SetDungeonState(location_id, cur_state);
		}
	}

	/********/
	// 巣窟情報基本  
	public static int SetTaskDungeonStatus(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_field request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();

		request_param.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status;
		request_param.dungeon.SetupLocationID((int)PlayDataManager.PlayerData.CurMapID);

		// Same request as SetTaskDungeonData, but the callback only refreshes the gather popup.
		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_field(request_param), UpdateDungeonStatus);
	}

	public static void UpdateDungeonStatus(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_field param =
			Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(_result);

		Net.ApiCommonData.Dungeon dun_inf = param.dungeon_inf;

		// A response for another map is ignored.
		if (dun_inf.map_id == (int)PlayDataManager.PlayerData.CurMapID)
		{
			Net.ApiCommonData.Dungeon.Rank rank_net_info = new Net.ApiCommonData.Dungeon.Rank();
			for (int i = 0; dun_inf.ranks != null && i < dun_inf.ranks.Length; i++)
			{
				// Event type is chosen when the current rank id is 100 or more. Example: 105
				// matches only Event ranks with id 105.
				Net.ApiCommonData.Dungeon.Rank.Type type =
					PlayDataManager.DungeonStatus.CurrentDungeonState.CurrentRankId >= 100 ?
					Net.ApiCommonData.Dungeon.Rank.Type.Event : Net.ApiCommonData.Dungeon.Rank.Type.Normal;
				// Both id and type must match.
				if (dun_inf.ranks[i].id == PlayDataManager.DungeonStatus.CurrentDungeonState.CurrentRankId && dun_inf.ranks[i].type == type)
				{
					rank_net_info = dun_inf.ranks[i];
					break;
				}
			}

			// An id of 0 means no rank matched, and the popup is left unchanged.
			if (rank_net_info.id != 0)
			{
				if (!string.IsNullOrEmpty(rank_net_info.rank_progress.route_info.route_clear_gather.gather_cd))
				{
					PlayDataManager.DungeonStatus.PopupGatherType = (GameDataCommon.PickingType)Net.ApiCommonData.DataUtil.ToPickingType(rank_net_info.rank_progress.route_info.route_clear_gather.gather_cd);
				}
				else
				{
					PlayDataManager.DungeonStatus.PopupGatherType = (GameDataCommon.PickingType)(-1);
				}
				// The count is the number of statuses, 0 when null.
				PlayDataManager.DungeonStatus.PopupGatherNum = (uint)(rank_net_info.rank_progress.route_info.route_clear_gather.statuses != null ? rank_net_info.rank_progress.route_info.route_clear_gather.statuses.Length : 0);
				// Example: five statuses are capped to 3.
				if (PlayDataManager.DungeonStatus.PopupGatherNum > 3u)
				{	// 上限を超えていたら丸める
					PlayDataManager.DungeonStatus.PopupGatherNum = 3u;
				}
			}
		}
	}

	/********/
	// 巣窟情報基本一括  
	public static int SetTaskDungeonStatusAll(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();

		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.dungeon_status;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateDungeonStatusAll);
	}

	public static void UpdateDungeonStatusAll(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// Null dungeons leave all states unchanged.
		if (param.dungeon_status.dungeons == null)
			return;

		foreach (Net.ApiCommonData.Dungeon dun_inf in param.dungeon_status.dungeons)
		{
			// Every dungeon in the list marks its map visited.
			GDSMapConfig.MapBase mapBase = GameDataManager.MapConfig.SearchMapBase((uint)dun_inf.map_id);
			if (mapBase != null)
				mapBase.SetVisit(true);

			uint location_id = (uint)dun_inf.map_id;

			// ランク情報  
			int rank_cnt = dun_inf.ranks.Length;

			DungeonState cur_state = new DungeonState();
			int rank_idx = 0;

			if (rank_cnt > 0)
			{
				// STORY_HAUNT maps pass true to the converter.
				GnUtil.ConvertRankFromDungeonProgress(dun_inf, ref cur_state, mapBase != null && mapBase.point_type == GDSMapConfig.POINT_TYPE.STORY_HAUNT);
				rank_idx = cur_state.GetRankIndex(PlayDataManager.DungeonStatus.CurrentRankId);
				if (rank_idx < 0)
				{
					rank_idx = 0;
				}
			}

			// 現在のダンジョンなら
			if (location_id == PlayDataManager.PlayerData.CurMapID)
			{
				// Only the dungeon matching CurMapID gets result data, route and floor conversion.
				Net.ApiCommonData.Dungeon.Rank net_rank = dun_inf.ranks[rank_idx];
				Net.ApiCommonData.Dungeon.Rank.Progress net_progress = net_rank.rank_progress;
				Net.ApiCommonData.Dungeon.Rank.Progress.Route net_route = net_progress.route_info;
				Net.ApiCommonData.Dungeon.Rank.Progress.Route.Floor net_floor = net_route.floor_info;

				// どちらかないなら、ほかの情報もないのが分かっている
				if (net_route.route_array != null && net_route.route_status_array != null && net_route.route_progress != null)
				{
					// ダンジョン結果データ
					GDDDungeonStatus.ResultData result = PlayDataManager.DungeonStatus.DungeonResult;
					result.ClearCnt = (uint)net_rank.clear_count;       // 実際は失敗も含めた数
					result.EnemyCnt = (uint)net_progress.kill_count;
					result.GameOverCnt = (uint)net_progress.defeat_count;
					result.NormalItemCnt = (short)net_progress.total_item_count;
					result.RareItemCnt = (short)net_progress.total_rare_item_count;
					result.TotalExp = (uint)net_progress.gain_exp;
					result.TotalMoney = (uint)net_progress.gain_gold;

					// ルートプログレス、フロアをコンバート 
					GnUtil.ConvertRouteFromDungeonProgress(net_route, ref cur_state.RankList[rank_idx], mapBase != null && mapBase.point_type == GDSMapConfig.POINT_TYPE.STORY_HAUNT);

					//// ルートクリアギャザー
					int course_idx = cur_state.RankList[rank_idx].GetCourseIndex(PlayDataManager.DungeonStatus.CurrentCourseId);
					// An unknown course is skipped here, unlike UpdateDungeonData, which falls
					// back to 0.
					if (course_idx >= 0)
					{
						// The floor conversion receives null as its last argument.
						GnUtil.ConverFloorFromDungeonProgress(net_route, ref cur_state.RankList[rank_idx].CourseList[course_idx], null);

						// 今周回のみの表示に制限
						if (!string.IsNullOrEmpty(net_route.route_clear_gather.gather_cd))
						{
							PlayDataManager.DungeonStatus.PopupGatherType = (GameDataCommon.PickingType)Net.ApiCommonData.DataUtil.ToPickingType(net_route.route_clear_gather.gather_cd);
							PlayDataManager.DungeonStatus.PopupGatherNum = (uint)net_route.route_clear_gather.statuses.Length;
						}
						else
						{
							PlayDataManager.DungeonStatus.PopupGatherType = (GameDataCommon.PickingType)(-1);
							PlayDataManager.DungeonStatus.PopupGatherNum = 1u;
						}

						// Example: a point id of 6 with four points becomes 3.
						if (cur_state.RankList[rank_idx].CourseList[course_idx].PointList != null &&
							PlayDataManager.DungeonStatus.CurrentPointId >= cur_state.RankList[rank_idx].CourseList[course_idx].PointList.Length)
						{
							PlayDataManager.DungeonStatus.CurrentPointId = (byte)(cur_state.RankList[rank_idx].CourseList[course_idx].PointList.Length - 1);
						}
					}
				}
			}

			// The state is stored for every dungeon, not only the current one.
			PlayDataManager.DungeonStatus.SetDungeonState(location_id, cur_state);

			// 毎回もらうと一気に上乗せされるので毎回格納はしない  
			GDDDungeonStatus.LotInfo addLot = PlayDataManager.DungeonStatus.GetLotInfo(location_id);
			// Lot info is updated only when it already exists.
			if (addLot != null)
			{
				addLot.plactice_num = (uint)dun_inf.lot_set.by_fairy_coin.dairy_count;
				addLot.last_lot = dun_inf.lot_set.by_fairy_coin.update_at;
			}
		}
	}

	/********/
	// 年齢コード
	public static int SetTaskAgeCode(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();

		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.age_cd;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateAgeCode);
	}

	public static void UpdateAgeCode(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// The server age code is converted and cast to the local enum.
		PlayDataManager.SettingData.AgeConfig = (GDDSettingData.AgeConfigType)
			Net.ApiCommonData.DataUtil.ToAgeCodeToClient(param.age_code);
	}

	/********/
	// 行動力  
	public static int SetTaskStamina(Net.ActionTask _task)
	{
		/*-----------------*/
		PlayDataManager.PlayerData.IsStaminaUpdateForNetwork = true;

		// The flag is cleared by UpdateStamina whether or not the response is ok.
		Net.StaminaStoredAction.RequestParam_refer_to_current_stamina request_param
			= new Net.StaminaStoredAction.RequestParam_refer_to_current_stamina();

		return _task.Add(Net.ActionApi.StaminaStored_refer_to_current_stamina(request_param), UpdateStamina);
	}

	public static void UpdateStamina(
		Net.ActionResult _result, System.Object _obj
	)
	{
		/*-----------------*/
		PlayDataManager.PlayerData.IsStaminaUpdateForNetwork = false;

		// The flag reset above happens before this check.
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.StaminaStoredAction.ResponseParam_refer_to_current_stamina param =
			Net.ActionApi.StaminaStored_refer_to_current_staminaResponse(_result);

		// Both branches write the server stamina and call the heal request, in opposite order.
		// Example: local 10, server 12 runs the heal request first, then sets 12.
		if (PlayDataManager.PlayerData.StaminaPoint <= param.stamina)
		{
			PlayDataManager.PlayerData.HealStaminaRequest(GameDataManager.OutSideParam.Param.heal_stamina_point_in_hour);
			PlayDataManager.PlayerData.StaminaPoint = param.stamina;
		}
		else
		{	// サーバーの値で良しとする
			// When local is higher, the server value is set first, then the heal request runs.
			PlayDataManager.PlayerData.StaminaPoint = param.stamina;
			PlayDataManager.PlayerData.HealStaminaRequest(GameDataManager.OutSideParam.Param.heal_stamina_point_in_hour);
		}
	}

	/********/
	// プリンセス  
	public static int SetTaskPrincessStatus(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();

		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.princess_status;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdatePrincessStatus);
	}
	
	public static void UpdatePrincessStatus(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param
			= Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);
		if (param == null)
			return;

		GDDPlayerData player_data = PlayDataManager.PlayerData;

		// 状態リセット
		player_data.ResetPrincessStatus();
		// 復活した人の値を更新
		if (param.princess_status.info_list != null && param.princess_status.info_list.Length > 0)
		{
			// All statuses are reset first; then each listed princess with a non-zero id is marked
			// revived and filled. Unknown ids are skipped.
			foreach (Net.ApiCommonData.PrincessInfo princess_info in param.princess_status.info_list)
			{
				// id is compared as <= 0u, so only 0 is skipped.
				if (princess_info.id <= 0u)
					continue;

				GDDPlayerData.PrincessStatus princess
					= player_data.GetPrincessStatus(princess_info.id);
				
				if (princess != null)
				{
					// The revive flag is set before the net info is copied.
					princess.is_revive = true;
					GnUtil.PrincessNetInfoToLocalStatus(princess_info, princess);
				}
			}
		}
	}

	// 同行のプリンセスフィールド取得
	public static int SetTaskPrincessStatusCurrent
	(
		Net.ActionTask _task
	)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_field request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();

		request_param.gamedata_field_type
			= Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.princess_status;
		// Uses PrincessID at build time; the callback needs the first entry to match PrincessID at
		// callback time.
		request_param.princess_status.princess_id = PlayDataManager.PlayerData.PrincessID;


		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_field(request_param), UpdatePrincessStatusCurrent);
	}

	public static void UpdatePrincessStatusCurrent(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_field param
			= Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(_result);

		GDDPlayerData player_data = PlayDataManager.PlayerData;


		// 受け取った値がない場合は変更しない
		if (param.princess_status.info_list == null
			|| param.princess_status.info_list.Length <= 0
			|| param.princess_status.info_list[0].id != player_data.PrincessID)
		{
			// A missing or mismatched entry leaves the princess unchanged.
			return;
		}

		// Only the first entry is ever applied.
		GDDPlayerData.PrincessStatus princess
			= player_data.GetPrincessStatus(player_data.PrincessID);

		if (princess != null)
		{
			GnUtil.PrincessNetInfoToLocalStatus(param.princess_status.info_list[0], princess);
		}
	}

	/********/
	// ランキング  
	public static void UpdateRanking(
		Net.ActionResult _result, System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.RankingStoredAction.ResponseParam_rank param =
			Net.ActionApi.RankingStored_rankResponse(_result);

		// With current_agg_at 0 or less, last_time is MinValue and rank and point are 0.
		PlayDataManager.PlayerData.Ranking.last_time = (param.current_agg_at > 0) ?
			Net.ApiCommonData.DataUtil.FromUnixTime(param.current_agg_at).ToLocalTime() : System.DateTime.MinValue;

		if (param.current_agg_at > 0)
		{
			PlayDataManager.PlayerData.Ranking.cur_rank = param.current_agg_rank;
			PlayDataManager.PlayerData.Ranking.rank_point = param.current_agg_point;
		}
		else
		{
			PlayDataManager.PlayerData.Ranking.cur_rank = 0;
			PlayDataManager.PlayerData.Ranking.rank_point = 0;
		}

		PlayDataManager.PlayerData.Ranking.cur_point = param.current_point;
		PlayDataManager.PlayerData.Ranking.cur_event_id = param.current_event_id;
		PlayDataManager.PlayerData.Ranking.cur_event_type = param.current_event_type;

		// 過去ランク
		int arraynum = -1;
		// The largest event_type decides the array size. Example: types 0 and 2 give length 3,
		// with index 1 left 0.
		if (param.last_ranks != null) {
			for (int i = 0; i < param.last_ranks.Length; i++) {
				if (param.last_ranks[i].event_type > arraynum) {
					arraynum = param.last_ranks[i].event_type;
				}
			}
		}
		if (arraynum >= 0) {
			// The array is sized to the largest event_type plus one.
			PlayDataManager.PlayerData.Ranking.last_rank = new int[arraynum + 1];

			for (int i = 0; i < param.last_ranks.Length; i++) {
				// For duplicate event types, the last rank wins.
				PlayDataManager.PlayerData.Ranking.last_rank[param.last_ranks[i].event_type] = param.last_ranks[i].rank;
			}
		}
		else {
			// No ranks leaves last_rank null.
			PlayDataManager.PlayerData.Ranking.last_rank = null;
		}

		PlayDataManager.PlayerData.PlayerStatus.UpadateEquipStatus(true);	// 順位で変わるバフ反映させる
	}

	public static int SetTaskRewardsList(Net.ActionTask _task)
	{
		Net.TownStoredAction.RequestParam_rewards_list request_param
			= new Net.TownStoredAction.RequestParam_rewards_list();

		return _task.Add(Net.ActionApi.TownStored_rewards_list(request_param), UpdateRewardsList);
	}

	public static void UpdateRewardsList(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.TownStoredAction.ResponseParam_rewards_list param =
			Net.ActionApi.TownStored_rewards_listResponse(_result);

		// Checks both the outer response and the decoded param.
		if (param == null || !param.is_ok)
			return;

		// Both times use the shared ToDateTime helper.
		DateTime time_received = Net.ApiCommonData.DataUtil.ToDateTime(param.last_received_at);
		DateTime time_killed = Net.ApiCommonData.DataUtil.ToDateTime(param.last_killed_rank_boss_at);

		PlayDataManager.PlayerData.Reward.last_received_at = time_received;       // 前回の報酬受領日時
		PlayDataManager.PlayerData.Reward.last_killed_rank_boss_at = time_killed;     // 前回の討伐実施日時
		PlayDataManager.PlayerData.Reward.rewards_list = param.rewards_list;       // ランキング報酬　
	}

	public static void UpdateRankingTarget(
		Net.ActionResult _result, System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.RankingStoredAction.ResponseParam_boost_target param
			= Net.ActionApi.RankingStored_boost_targetResponse(_result);

		GDDPlayerData player_data = PlayDataManager.PlayerData;

		// The target fields are copied as sent.
		player_data.RankingTargetType = param.event_type;
		player_data.RankingTargetEndTime = param.target_time;
		player_data.RankingTargetSPIDs = param.targetsp_id;
		player_data.RankingTargetIDs = param.target_id;
	}

	// 実績  
	public static void UpdateAchivement(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);
		// An empty or null list keeps the existing table.
		if (param.achievement != null && param.achievement.Length > 0)
		{
			Dictionary<uint, GDDAchieveStatus.ClearAchieveInfo> achieveTable
				= new Dictionary<uint, GDDAchieveStatus.ClearAchieveInfo>();

			for (int i = 0; i < param.achievement.Length; i++)
			{
				// Dictionary.Add throws on a duplicate id, ending the callback before the table is
				// replaced.
				achieveTable.Add((uint)param.achievement[i], new GDDAchieveStatus.ClearAchieveInfo()
				{
					id = (uint)param.achievement[i],
					is_get_reward = true,

				});
			}
			// The new table replaces the old one outright, with every entry marked as reward
			// received.
			PlayDataManager.AchieveStatus.ClearAchieveTable = achieveTable;
		}
	}

	/********/
	// ギルドバーメッセージ  
	public static int SetTaskBarMessage(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();

		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.bar_message;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateBarMessage);
	}

	public static void UpdateBarMessage(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// The message is copied as sent.
		PlayDataManager.PlayerData.PlayerStatus.BarMessage = param.bar_message;
	}

	/********/
	// フェーズキー
	public static int SetTaskConditionStore(Net.ActionTask _task)
	{
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_param
			= new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();

		request_param.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.condition_store;

		return _task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_param), UpdateConditionStore);
	}

	public static void UpdateConditionStore(
		Net.ActionResult _result,
		System.Object _obj
	)
	{
		/*-----------------*/
		if (_result == null || _result.responses == null || !_result.responses.is_ok)
		{
			return;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name param =
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(_result);

		// フェーズキーがまったくない場合はあきらめる
		if (param.condition_store == null || param.condition_store.Keys.Count <= 0) {
			// With no keys, existing phases are kept.
			return;
		}

		// Keys are copied to an array before lookup.
		int cnt = param.condition_store.Keys.Count;
		string[] key_arr = new string[cnt];

		param.condition_store.Keys.CopyTo(key_arr, 0);

		for (int i = 0; i < cnt;i++)
		{
			Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name.ConditionStore cond = param.condition_store[key_arr[i]];

			if (cond.keys != null && cond.keys.Length > 0 &&
				cond.values != null && cond.values.Length > 0)
			{
				// フェイズの取得を探す
				int phase = -1;
				// The first key equal to "phase" gives the value; without one, or with a negative
				// value, the entry is skipped.
				for (int j = 0; j < cond.keys.Length;j++)
				{
					if (string.Compare("phase", cond.keys[j]) == 0) {
						phase = cond.values[j];
						break;
					}
				}
				if (phase < 0) {
					continue;
				}
				// The byte cast keeps the low 8 bits. Example: 300 becomes 44.
				byte pase = (byte)phase;

				uint quest_cd = 0;
				// Keys that are not numeric are skipped.
				if (uint.TryParse(key_arr[i], out quest_cd))
				{
					// An existing key is updated; a new one is added.
					if (PlayDataManager.GenericPhaseStatus.IsContainKey(quest_cd) == true) {
						PlayDataManager.GenericPhaseStatus.UpdatePhase(quest_cd, pase);
					}
					else {
						PlayDataManager.GenericPhaseStatus.AddPhaseKey(quest_cd, pase);
					}
				}
			}
		}
	}
}
