/*
 * Wraps the game's server requests in Unity coroutines and copies each accepted result into local
 * play data. Most methods build a request, register it with NetTask, yield once per frame until
 * IsDone, parse the typed response, unregister it, and write NONE or ERROR into the shared
 * s_NetError for the caller to read afterwards. SendCoroutineBase and SendCoroutineBaseWithError
 * hold this pattern in generic form, and many wrappers only supply a request factory, a parser and
 * callbacks. Item operations clear and then set the shared s_ItemControlResult so menus learn
 * whether inventory order changed. Purchase and reward paths choose which game data NetTask
 * resyncs and apply only the rest locally.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Common;

/// <summary>
/// Every method here is static and works on the class-level error, result and present-list fields,
/// so there is no per-instance state and concurrent coroutines share one set of results.
/// </summary>
public class MenuGameDataUtil
{
	public const float TEST_WAIT_TIME = 0.5f;

	// エラー
	public enum NET_ERROR
	{
		NONE,
		/// <summary>
		/// Set for a null response or one whose is_ok is false; callers compare NetError against
		/// NONE once a coroutine has finished.
		/// </summary>
		ERROR,
	}

	/// <summary>
	/// Result record for the item coroutines below: they call Clear on the shared instance first,
	/// then set InventoryOrderDirty when a stack is emptied, split, merged, moved or bought, so the
	/// flag describes only the latest item operation.
	/// </summary>
	public class ITEM_CONTROL_RESULT
	{
		public bool				InventoryOrderDirty;	// インベントリアイテムの並びが変わった

		public void	Clear()
		{
			InventoryOrderDirty = false;
		}
	}

	// カメレース賭け情報
	public class TurtleRaceBetInfo
	{
		/// <summary>
		/// These values are handed one by one to GnUtil.TurtleRaceOrderToBet by
		/// SendTurtleBetCoroutine, which fills the server bet request from them together with its
		/// own amount argument.
		/// </summary>
		public uint						order_id;
		public GDSTurtleRace.OddsType	type;
		public int						sel_1st;
		public int						sel_2nd;
		public int						bet_money;
	}

	// カメレース結果情報
	public class TurtleRaceResultInfo
	{
		/// <summary>
		/// SendTurtleRaceResultCoroutine fills the places, money and winning_amount only when the
		/// race has ended; until then they stay 0, while time is copied from every successful
		/// response.
		/// </summary>
		public uint		ret_1st;
		public uint		ret_2nd;
		public int		time;
		public int		money;
		public int		winning_amount;

		/// <summary>
		/// A single bet wins when the first-place id matches; otherwise both places must match in
		/// order. Example: picks 3 then 5 win against a result of 3 then 5 but lose against 5 then
		/// 3.
		/// </summary>
		public bool	IsSuccess(GDDPlayerData.TurtleRace _turtle)
		{
			if( _turtle.IsSingle == true )
			{
				return ret_1st == _turtle.sel_1st_id;
			}

			return ret_1st == _turtle.sel_1st_id && ret_2nd == _turtle.sel_2nd_id;
		}
	}

	/// <summary>
	/// Shared by all item coroutines; since each clears it on entry, whatever a menu reads here
	/// reflects the most recent item call only.
	/// </summary>
	public static ITEM_CONTROL_RESULT s_ItemControlResult = new ITEM_CONTROL_RESULT();
	
	public static ITEM_CONTROL_RESULT ItemControlResult
	{
    	get{ return s_ItemControlResult; }
    }
	
	/// <summary>
	/// Written by most network coroutines here and overwritten rather than accumulated. Some of
	/// them (ShopBuyCoroutine, ShopSellCoroutine, ReceiveGDSLetterPresent, ReceiveLetterPresent,
	/// UpdateMonthlyTotal, GetPurchasedOneTimeProductList and the fairy shop calls) write it only
	/// on failure and leave it unchanged on success.
	/// </summary>
	public static NET_ERROR s_NetError = NET_ERROR.NONE;
	
	/// <summary>
	/// The public property reads and writes the same field the coroutines set, so assigning NONE
	/// before a call removes an earlier error value.
	/// </summary>
	public static NET_ERROR NetError
	{
		get{return s_NetError;}
		set{ s_NetError = value; }
	}
	
	/// <summary>
	/// Only the purchase-finish and letter-gift calls write this; -1 cast to the enum marks that no
	/// server code was available, as when the response itself was null.
	/// </summary>
	public static NetErrorCode.ErrorCode	s_NetErrorCode = (NetErrorCode.ErrorCode)(-1);
	
	// 経験値処理
	public static uint	s_GettingExp = 0;

	// ショップメニュー取得プレゼントアイテム情報
	public static List<MenuItemIconLoop.SHOP_PRESENT_ITEM_INFO> s_ShopBuyPresentList = new List<MenuItemIconLoop.SHOP_PRESENT_ITEM_INFO>();

	//==============================================================================
    /**
	 * レスポンス結果を保持
	 */
	//==============================================================================
	static void	SetNetError(Net.ActionResult.Response _response)
	{
		// A null response counts as a failure just like one whose is_ok is false.
		if( (_response != null)
		&&	(_response.is_ok == true) )
		{
			s_NetError = NET_ERROR.NONE;
		}
		else
		{
			s_NetError = NET_ERROR.ERROR;
		}
	}

	//==============================================================================
	/**
	 * サーバーとの通信に失敗した
	 */
	//==============================================================================
	public static IEnumerator	ReturnToTitle()
	{
		// The forced-sync flag is saved to the network system data before the fatal message is
		// shown, so it is stored even if the app is closed from that screen.
		PlayDataManager.NetworkSystemData.syncForce = true;
		PlayDataManager.NetworkSystemData.Save();

		NetTask.ShowMessageEx(NetTask.ErrMsg.FetalFailure);
		// This loop never exits, so any coroutine that steps or chains this one, such as
		// QuestComplete, SendChangeEquipCoroutine or SendHauntErrorDelete, never resumes past it.
		while(true)
		{
			yield return null;
		}
	}

	//==============================================================================
	/**
	 * GameDataTypeをゲームデータ同期の際に使用されるビットフラグに変換
	 */
	//==============================================================================
	public static uint	ToGameSyncFlag(NetTask.GameDataType _type)
	{
		// Each GameDataType value selects one bit: a value of 3 gives 1 << 3 = 8. Several types
		// are OR-ed together when registering, as in ShopBuyCoroutine's StorageAll |
		// ClientContext. Because the shift is on a 32-bit int, only values 0 to 31 map to distinct
		// bits.
		return (uint)(1 << (int)_type);
	}

	//==============================================================================
	/**
	 * 通信待機
	 */
	//==============================================================================
	public static IEnumerator	SendCoroutineBase<TRequest, TResponse>(System.Func<TRequest> _param, Action<TResponse> _response, Func<TRequest, Net.NetAction> _request_func, Func<Net.ActionResult, TResponse> _response_func, Action<bool> _on_responce, NetTask.GameDataType[] _update_list = null) where TRequest : Net.NetAction.RequestParam where TResponse : Net.ActionResult.Response
	{
		// Generic runner behind most wrappers: _param builds the request, _request_func wraps it
		// as a NetAction, _response_func parses the finished ActionResult, _response sees only
		// successful responses, and _on_responce gets the final bool. As an iterator it runs none
		// of these delegates until the first MoveNext, so request values are read when the
		// coroutine starts, not when it is created.
		Log.PrintNetwork("[SendCoroutineBase][" + typeof(TRequest) + "][" + typeof(TResponse) + "] : Begin", Log.Level.Default);

		// Starts true so that when MenuUtil.IsNetworkServer is false nothing is sent and the
		// caller is told the call succeeded.
		bool	is_ok = true;

		if ( MenuUtil.IsNetworkServer() == true )
		{
			// 準備
			int task_id = NetTask.Regist(_request_func(_param()), _update_list);

			// 待機
			while (NetTask.IsDone(task_id) == false)
			{
				// One check per resume; how often that happens depends on whoever drives this
				// enumerator.
				yield return null;
			}

			// The result is parsed before Unregist so the task's data is read while the task is
			// still registered.
			TResponse response =  _response_func(NetTask.GetResult(task_id));

			NetTask.Unregist(task_id);

			if( (response != null)
			&&	(response.is_ok == true) )
			{
				Log.PrintNetwork("[SendCoroutineBase][" + typeof(TRequest) + "][" + typeof(TResponse) + "] : Success", Log.Level.Default);
	
				// _response runs only for a non-null response whose is_ok is true, so wrappers
				// that capture the response inside this callback keep their initial null after a
				// failure.
				if( _response != null )
				{
					_response(response);
				}
			}
			else
			{
				Log.PrintNetwork("[SendCoroutineBase][" + typeof(TRequest) + "][" + typeof(TResponse) + "] : Failed", Log.Level.Default);
			}
			
			// Recomputed with a null test so a missing response never gets dereferenced; this flag
			// then drives both s_NetError and the final callback.
			is_ok = ( response != null ) && response.is_ok;
		}

		// Written after the _response callback has run, so code inside _response that reads
		// NetError still sees the value from before this call.
		s_NetError = ( is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;

		// The final callback runs on success and on failure alike and comes last, so s_NetError
		// already holds this call's outcome when it executes.
		if( _on_responce != null )
		{
			_on_responce(is_ok);
		}
	}


	/// <summary>
	/// Same flow as SendCoroutineBase, but it also passes _is_show_error to NetTask.Regist and
	/// hands the server error code to the callback. The code stays at -1 cast to the enum when no
	/// server is used or the response is null, so callers can tell no code from a real one. Logging
	/// uses Debug.Log instead of Log.PrintNetwork.
	/// </summary>
	public static IEnumerator	SendCoroutineBaseWithError<TRequest, TResponse>(System.Func<TRequest> _param, Action<TResponse> _response, Func<TRequest, Net.NetAction> _request_func, Func<Net.ActionResult, TResponse> _response_func, Action<bool, NetErrorCode.ErrorCode> _on_responce, NetTask.GameDataType[] _update_list = null, bool _is_show_error = false) where TRequest : Net.NetAction.RequestParam where TResponse : Net.ActionResult.Response
	{
		Debug.Log("[SendCoroutineBase][" + typeof(TRequest) + "][" + typeof(TResponse) + "] : Begin");

		bool					is_ok = true;
		NetErrorCode.ErrorCode	error_code = (NetErrorCode.ErrorCode)(-1);

		if ( MenuUtil.IsNetworkServer() == true )
		{
			// 準備
			int task_id = NetTask.Regist(_request_func(_param()), _update_list, false, _is_show_error);

			// 待機
			while (NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			TResponse response =  _response_func(NetTask.GetResult(task_id));
			
			NetTask.Unregist(task_id);

			if( (response != null)
			&&	(response.is_ok == true) )
			{
				Debug.Log("[SendCoroutineBase][" + typeof(TRequest) + "][" + typeof(TResponse) + "] : Success");
	
				if( _response != null )
				{
					_response(response);
				}
			}
			else
			{
				Debug.Log("[SendCoroutineBase][" + typeof(TRequest) + "][" + typeof(TResponse) + "] : Failed");
			}
			
			is_ok = ( response != null ) && response.is_ok;
			// The code is copied on success as well, so callers receive whatever error_code a
			// successful response carries.
			if( response != null )
			{
				error_code = response.error_code;
			}
		}

		s_NetError = ( is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;

		if( _on_responce != null )
		{
			_on_responce(is_ok, error_code);
		}
	}

	//==============================================================================
	/**
	 * 汎用アイテムの同期
	 */
	//==============================================================================
	public static IEnumerator SyncCommonItemServerToLocal(GDDInventoryStatus.DEL_CATEGORY_BIT _ctgy_bit, Action<bool> _onResponse = null)
	{
		// Not an iterator: the request object is built at call time and the enumerator from
		// SendCoroutineBase is returned, so nothing is sent until the caller runs it.
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name reqParam = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		reqParam.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.common_item;

		Action<Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name> response = (Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name x) =>
		{
			// On success the server's common_item data is merged into the local inventory through
			// GnUtil, limited to the categories in _ctgy_bit.
			GnUtil.SyncCommonItemServerToLocal(	ref x.common_item,
												PlayDataManager.InventoryStatus,
												_ctgy_bit
											);
		};

		return SendCoroutineBase<Net.GameDataStoredAction.RequestParam_get_gamedata_by_name, Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name>
		(
			()=>{return reqParam;},
			response,
			Net.ActionApi.GameDataStored_get_gamedata_by_name,
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse,
			_onResponse
		);
	}

	//==============================================================================
	/**
	 * アイテムの使用
	 * _chara_status : 回復のターゲットがあれば指定する
	 */
	//==============================================================================
	public static IEnumerator	SendItemUseCoroutine(uint _item_id, uint _item_num, GDDCharaStatus _chara_status, Action<bool> _onResponse)
	{
		// The request is built at call time and captured by the factory lambda. Unlike
		// UseItemCoroutine this sends the given count and changes no local data; with an empty
		// success callback only the bool reaches _onResponse.
		Net.ItemStoredAction.RequestParam_use_consumption_item reqParam = new Net.ItemStoredAction.RequestParam_use_consumption_item();
		reqParam.use_info.item_cd = (int)_item_id;
		reqParam.use_info.num = (int)_item_num;
		// A null target leaves target_player_id unset in the request.
		if( _chara_status != null )
		{
			reqParam.use_info.target_player_id = _chara_status.PlayerID;
		}

		return SendCoroutineBase<Net.ItemStoredAction.RequestParam_use_consumption_item, Net.ItemStoredAction.ResponseParam_use_consumption_item>
		(
			()=>{return reqParam;},
			(Net.ItemStoredAction.ResponseParam_use_consumption_item x)=>
			{
			},
			Net.ActionApi.ItemStored_use_consumption_item,
			Net.ActionApi.ItemStored_use_consumption_itemResponse,
			_onResponse
		);
	}

	//==============================================================================
	/**
	 * マウント装備
	 */
	//==============================================================================
	public static IEnumerator	SetMountItemCoroutine(uint _item_id, Action<bool> _dlg = null)
	{
		// Registers a client-context update that overwrites only the Vehicle part, then records
		// the mount locally.
		Net.ClientContextStoredAction.RequestParam_update_client_context req = new Net.ClientContextStoredAction.RequestParam_update_client_context();
		req.overwrite_flag = Net.ApiCommonData.ClientContextDataType.Vehicle;
		// "d9" pads the id to nine digits with leading zeros: 12345 becomes "000012345".
		req.client_context_data.vehicle_info.vehicle_item_cd = _item_id.ToString("d9");

		int task_id = NetTask.Regist(Net.ActionApi.ClientContextStored_update_client_context(req));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ClientContextStoredAction.ResponseParam_update_client_context result = Net.ActionApi.ClientContextStored_update_client_contextResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		// MountItem is assigned once the request finishes, whichever way it ended; _dlg then
		// receives the response's is_ok, and s_NetError is not touched here.
		PlayDataManager.PlayerData.MountItem = _item_id;
		if( _dlg != null )
		{
			_dlg(result.is_ok);
		}
	}

	//==============================================================================
	/**
	 * アイテムを使用
	 * _status : 回復のターゲットがあれば指定する
	 */
	//==============================================================================
	public static IEnumerator	UseItemCoroutine(INVENTORY_HANDLE _handle, GDDCharaStatus _chara)
	{
		// Uses one unit from the slot in _handle. The server call depends on the item kind, and
		// the local inventory and party change only after it succeeds. The shared result is
		// cleared first, so an early exit or a failure leaves InventoryOrderDirty false.
		s_ItemControlResult.Clear();

		GDDInventoryStatus.NormalData data = PlayDataManager.InventoryStatus.GetNormalData(_handle);
		// A handle with no normal data ends the coroutine before any request, and s_NetError keeps
		// whatever value it already had.
		if( data == null )
		{
			yield break;
		}

		uint item_id = data.item_id;

		// 特殊処理
		if( MenuUtil.IsItemTypeMount(item_id) == true )
		{
			// マウント用アイテム
			Net.ClientContextStoredAction.RequestParam_update_client_context req = new Net.ClientContextStoredAction.RequestParam_update_client_context();
			// Mount items send no use request; the Vehicle part of the client context is
			// overwritten instead. Whether the item is consumed afterwards is decided by the RIDE
			// check further down.
			req.overwrite_flag = Net.ApiCommonData.ClientContextDataType.Vehicle;
			req.client_context_data.vehicle_info.vehicle_item_cd = data.item_id.ToString("d9");

			int task_id = NetTask.Regist(Net.ActionApi.ClientContextStored_update_client_context(req));
			while(NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			Net.ClientContextStoredAction.ResponseParam_update_client_context result = Net.ActionApi.ClientContextStored_update_client_contextResponse(NetTask.GetResult(task_id));
			NetTask.Unregist(task_id);

			s_NetError = ( result != null && result.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		}
		else if (MenuUtil.IsItemTypeExp(item_id) == true)
		{
			// 経験値加算用アイテム
			uint prev_exp = PlayDataManager.PlayerData.PlayerStatus.GetJobExpSum((int)PlayDataManager.PlayerData.PlayerStatus.CurJobID, true);

			// Experience items: the job's total experience is read before the request so the gain
			// can be computed from the server's new total. The use request and a battle_job fetch
			// go into one ActionTask, each with its own callback, so one registration returns both
			// results.
			Net.ActionTask	net_task = new Net.ActionTask();

			Net.ItemStoredAction.RequestParam_use_consumption_item		use_req = new Net.ItemStoredAction.RequestParam_use_consumption_item();
			// use_info is allocated here, as in the other branches, before its fields are set.
			use_req.use_info = new Net.ApiCommonData.ItemUseInfo();
			use_req.use_info.item_cd = (int)item_id;
			use_req.use_info.num = 1;
			if( _chara != null )
			{
				use_req.use_info.target_player_id = _chara.PlayerID;
			}

			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name		battle_job_req = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
			battle_job_req.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.battle_job;

			Net.ItemStoredAction.ResponseParam_use_consumption_item		use_res = null;
			Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name battle_job_res = null;

			net_task.Add(Net.ActionApi.ItemStored_use_consumption_item(use_req), (Net.ActionResult x, object y) =>
			{
				use_res = Net.ActionApi.ItemStored_use_consumption_itemResponse(x);
			});
			net_task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(battle_job_req), (Net.ActionResult x, object y) =>
			{
				battle_job_res = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(x);
			});
			int task_id = NetTask.Regist(net_task);

			while(NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			// 通信に成功した場合
			NetTask.Unregist(task_id);	
			// Both responses must exist and be ok; if either is missing or failed, the whole use
			// counts as failed and the local update below is skipped.
			s_NetError = ( use_res != null && use_res.is_ok == true &&
						   battle_job_res != null && battle_job_res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
			if( s_NetError == NET_ERROR.NONE )
			{
				// CurJobID indexes job_param, so a null or too short array is treated as an error
				// rather than read out of range. Example: CurJobID 4 needs at least 5 entries.
				if( battle_job_res.job_status.job_param == null || battle_job_res.job_status.job_param.Length <= (int)PlayDataManager.PlayerData.PlayerStatus.CurJobID)
				{
					s_NetError = NET_ERROR.ERROR;
					Debug.Log("配列エラー");
					yield break;
				}
				// 現在の経験値
				uint now_exp = battle_job_res.job_status.job_param[(int)PlayDataManager.PlayerData.PlayerStatus.CurJobID].exp;
				// 獲得経験値
				s_GettingExp = now_exp - prev_exp;
				
				// s_GettingExp holds the server's new total minus the earlier local total: 1200
				// before and 1500 after gives 300. Play data is saved only on this success path.
				PlayDataManager.Save();
			}
		}
		else if (item_id == MenuUtil.WARLOCK_COIN_ITEM_ID)
		{
			// 魔人のコイン用アイテム
			Net.ActionTask	net_task = new Net.ActionTask();

			// The coin branch pairs the use request with a progress_status fetch limited to
			// boost_effect, again in one ActionTask, so the new boost period arrives together with
			// the use result.
			Net.ItemStoredAction.RequestParam_use_consumption_item		use_req = new Net.ItemStoredAction.RequestParam_use_consumption_item();
			use_req.use_info = new Net.ApiCommonData.ItemUseInfo();
			use_req.use_info.item_cd = (int)item_id;
			use_req.use_info.num = 1;
			if( _chara != null )
			{
				use_req.use_info.target_player_id = _chara.PlayerID;
			}

			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name		progress_status_req = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
			progress_status_req.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
			progress_status_req.sub_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.boost_effect;

			Net.ItemStoredAction.ResponseParam_use_consumption_item		use_res = null;
			Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name progress_status_res = null;

			net_task.Add(Net.ActionApi.ItemStored_use_consumption_item(use_req), (Net.ActionResult x, object y) =>
			{
				use_res = Net.ActionApi.ItemStored_use_consumption_itemResponse(x);
			});
			net_task.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(progress_status_req), (Net.ActionResult x, object y) =>
			{
				progress_status_res = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(x);
			});
			int task_id = NetTask.Regist(net_task);

			while(NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			// 通信に成功した場合
			NetTask.Unregist(task_id);	
			// As in the experience branch, the use and the fetch must both succeed before anything
			// local changes.
			s_NetError = ( use_res != null && use_res.is_ok == true &&
						   progress_status_res != null && progress_status_res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
			// The stored end time is the server's start_at plus duration seconds: a duration of
			// 3600 ends one hour after start_at. It goes into the shared date array before Save so
			// it is persisted.
			if( s_NetError == NET_ERROR.NONE )
			{
				// ブーストキャンペーン情報を反映させる
				PlayDataManager.m_date_time_array[(int)PlayDataManager.DATE_TIME.WARLOCK_COIN] = progress_status_res.progress_status.boost_effect.devils_coin.start_at +
					TimeSpan.FromSeconds(progress_status_res.progress_status.boost_effect.devils_coin.duration);

				PlayDataManager.Save();
			}
		}
		else if( GDSItemConfig.GetCategory(item_id) == GDSItemConfig.CATEGORY.IMPORTANT )
		{
			// 大事なものアイテム
			Net.ImportantItemStoredAction.RequestParam_use_important_item req = new Net.ImportantItemStoredAction.RequestParam_use_important_item();
			// Important items go through their own use endpoint; the count is fixed at 1, as in
			// the other branches.
			req.use_info = new Net.ApiCommonData.ItemUseInfo();
			req.use_info.item_cd = (int)item_id;
			req.use_info.num = 1;
			if( _chara != null )
			{
				req.use_info.target_player_id = _chara.PlayerID;
			}

			int task_id = NetTask.Regist(Net.ActionApi.ImportantItemStored_use_important_item(req));

			while(NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			Net.ImportantItemStoredAction.ResponseParam_use_important_item res = Net.ActionApi.ImportantItemStored_use_important_itemResponse(NetTask.GetResult(task_id));
			NetTask.Unregist(task_id);

			s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		}
		else
		{
			// 通常の消費アイテム
			Net.ItemStoredAction.RequestParam_use_consumption_item req = new Net.ItemStoredAction.RequestParam_use_consumption_item();
			// Any other item is sent as a plain consumption use of one unit.
			req.use_info = new Net.ApiCommonData.ItemUseInfo();
			req.use_info.item_cd = (int)item_id;
			req.use_info.num = 1;
			if( _chara != null )
			{
				req.use_info.target_player_id = _chara.PlayerID;
			}

			int task_id = NetTask.Regist(Net.ActionApi.ItemStored_use_consumption_item(req));

			while(NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			Net.ItemStoredAction.ResponseParam_use_consumption_item res = Net.ActionApi.ItemStored_use_consumption_itemResponse(NetTask.GetResult(task_id));
			NetTask.Unregist(task_id);

			s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		}

		// Every branch has set s_NetError by now; any failure returns before the inventory or
		// party is touched, so local data changes only after the server accepted the use.
		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}

		// ローカルでも更新
		bool bCost = true;
		// Healing is applied locally only when the item has consume info with a nonzero battle
		// command that exists and the party is not empty. Items that affect all call UseHealItem
		// on each of the PartyNum members; others apply to _chara only, and nothing happens when
		// it is null.
		GDSItemConfig.ConsumeInfo consume_info = GameDataManager.ItemConfig.SearchConsume(data.item_id);
		if( consume_info != null && PlayDataManager.PlayerData.PartyNum > 0 )
		{
			uint cmd_id = consume_info.GetBtlCmd();
			if( cmd_id != 0 )
			{
				GDSBtlCmd.Data cmd_data = GameDataManager.BattleCommand.SearchBtlCmdData(cmd_id);
				if( cmd_data != null )
				{
					if( MenuUtil.IsItemBattleEffectAll(item_id) == true )
					{
						for(int i = 0;i < PlayDataManager.PlayerData.PartyNum;++i)
						{
							PlayDataManager.PlayerData.PartyStatus[i].UseHealItem(item_id);
						}
					}
					else
					{
						if( _chara != null )
						{
							_chara.UseHealItem(item_id);
						}
					}
				}
			}
		}
		// 特殊処理
		GDSItemConfig.BaseInfo baseInfo = GameDataManager.ItemConfig.SearchAll(data.item_id);
		// Important RIDE items become the current mount and are not consumed; InventoryOrderDirty
		// is still set for them even though the stack count is unchanged.
		if( baseInfo != null && baseInfo.item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT && baseInfo.item_type == (uint)GDSItemConfig.TYPE.RIDE)
		{
			bCost = false;
			PlayDataManager.PlayerData.MountItem = baseInfo.item_id;
			s_ItemControlResult.InventoryOrderDirty = true;
		}
		
		if( bCost == true )
		{
			// DeleteItem takes the handle by ref, and the IsNull check right after it decides
			// whether the order is flagged dirty.
			PlayDataManager.InventoryStatus.DeleteItem(ref _handle, 1);
		}

		if(_handle.IsNull)
		{
			s_ItemControlResult.InventoryOrderDirty = true;
		}

		yield break;
	}

	//==============================================================================
	/**
	 * 指定アイテムを指定数分分離させてインベントリへ
	 */
	//==============================================================================
	public static IEnumerator	DivideItemCoroutine(INVENTORY_HANDLE _handle, uint _num)
	{
		// Purely local: no request is sent, the split is applied, the order is flagged dirty and
		// the play data saved.
		s_ItemControlResult.Clear();

		PlayDataManager.InventoryStatus.DivideItem(_handle, _num);
		s_ItemControlResult.InventoryOrderDirty = true;

		PlayDataManager.Save();

		yield break;
	}

	//==============================================================================
	/**
	 * 指定アイテムにドラッグして合体させる
	 */
	//==============================================================================
	public static IEnumerator	UnitItemCoroutine(INVENTORY_HANDLE _dest_handle, INVENTORY_HANDLE _src_handle, uint _num = uint.MaxValue)
	{
		// Merges up to _num units from the source stack into the destination; the default
		// uint.MaxValue sets no limit from the caller's side.
		s_ItemControlResult.Clear();

		PlayDataManager.InventoryStatus.UnitItem(_dest_handle, ref _src_handle, _num);

		// A null source after the merge means it was fully absorbed, so only the dirty flag is
		// needed.
		if(_src_handle.IsNull)
		{
			s_ItemControlResult.InventoryOrderDirty = true;
		}
		else
		{
			GDDInventoryStatus.NormalData destNormalData = PlayDataManager.InventoryStatus.GetNormalData(_dest_handle);
			GDDInventoryStatus.NormalData srcNormalData = PlayDataManager.InventoryStatus.GetNormalData(_src_handle);

			// 順序を入れ替え
			if(destNormalData != null && srcNormalData != null && destNormalData.order_index - srcNormalData.order_index != 1)
			{
				// ドラッグ先がドラッグ元の下に入るように入れ替え
				if( destNormalData.handle.Type == srcNormalData.handle.Type )
				{
					// A leftover source that is not already directly before the destination is
					// moved to dest.order_index + 1, and only between slots of the same handle
					// type. Example: dest at 4 and source at 9 gives 4 - 9 = -5, so the source
					// moves to index 5; dest at 4 and source at 3 gives 1 and nothing moves.
					PlayDataManager.InventoryStatus.SwapOrder((short)(destNormalData.order_index+1), _src_handle);
				}
			}

			// Set whether or not a reorder happened, since the merge changed both stacks.
			s_ItemControlResult.InventoryOrderDirty = true;
		}

		PlayDataManager.Save();

		yield break;
	}

	//==============================================================================
	/**
	 * 指定アイテムを引数インデックスに移動する
	 */
	//==============================================================================
	public static IEnumerator	MoveItemCoroutine(INVENTORY_HANDLE _handle, short _order_index)
	{
		s_ItemControlResult.Clear();

		// Local only: SwapOrder places the handle at _order_index, then the order is flagged and
		// the data saved.
		PlayDataManager.InventoryStatus.SwapOrder(_order_index, _handle);
		s_ItemControlResult.InventoryOrderDirty = true;

		PlayDataManager.Save();

		yield break;
	}

	//==============================================================================
	/**
	 * 指定アイテムと指定アイテムを入れ替える
	 */
	//==============================================================================
	public static IEnumerator	SwapItemCoroutine(INVENTORY_HANDLE _dest_hdl, INVENTORY_HANDLE _src_hdl)
	{
		s_ItemControlResult.Clear();

		// Same local pattern, exchanging the order positions of the two handles.
		PlayDataManager.InventoryStatus.SwapOrder(_dest_hdl, _src_hdl);
		s_ItemControlResult.InventoryOrderDirty = true;

		PlayDataManager.Save();

		yield break;
	}

	//==============================================================================
	/**
	 * アイテム破棄
	 */
	//==============================================================================
	public static IEnumerator	DiscardItemCoroutine(INVENTORY_HANDLE _handle, uint _num)
	{
		// Server first: the local stack shrinks only after delete_item succeeds, so a failure
		// leaves inventory and dirty flag as they were.
		s_ItemControlResult.Clear();

		Net.ItemStoredAction.RequestParam_delete_item req = new Net.ItemStoredAction.RequestParam_delete_item();
		// SetupItemModifyInfo fills the request's modify info from the handle and count; the uint
		// count is cast to int for the request.
		GnUtil.SetupItemModifyInfo(ref req.item_modify_info, _handle, (int)_num);

		int task_id = NetTask.Regist(Net.ActionApi.ItemStored_delete_item(req));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ItemStoredAction.ResponseParam_delete_item res = Net.ActionApi.ItemStored_delete_itemResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}

		PlayDataManager.InventoryStatus.DeleteItem(ref _handle, _num);

		if(_handle.IsNull)
		{
			s_ItemControlResult.InventoryOrderDirty = true;
		}

		yield break;
	}

	//==============================================================================
	/**
	 * 受け取ったプレゼントアイテムを受け渡す
	 */
	//==============================================================================
	public static IEnumerator		SendPresentItemCoroutine(INVENTORY_HANDLE _handle, uint _num)
	{
		s_ItemControlResult.Clear();

		// No request is sent here; the items leave the local inventory only, and the dirty flag
		// depends on whether the handle became null.
		PlayDataManager.InventoryStatus.DeleteItem(ref _handle, _num);

		if(_handle.IsNull)
		{
			s_ItemControlResult.InventoryOrderDirty = true;
		}

		yield break;
	}

	//==============================================================================
	/**
	 * 貯蔵しに行く
	 */
	//==============================================================================
	public static IEnumerator		PutBankCoroutine(INVENTORY_HANDLE _handle, uint _num)
	{
		// Moves items into storage: store_item must succeed before PutBank updates the local pouch
		// and storage.
		s_ItemControlResult.Clear();

		Net.ItemStoredAction.RequestParam_store_item req = new Net.ItemStoredAction.RequestParam_store_item();
		GnUtil.SetupItemModifyInfo(ref req.item_modify_info, _handle, (int)_num);

		int task_id = NetTask.Regist(Net.ActionApi.ItemStored_store_item(req));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ItemStoredAction.ResponseParam_store_item res = Net.ActionApi.ItemStored_store_itemResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}

		PlayDataManager.InventoryStatus.PutBank(ref _handle, _num);

		if(_handle.IsNull)
		{
			s_ItemControlResult.InventoryOrderDirty = true;
		}

		yield break;
	}

	//==============================================================================
	/**
	 * 貯蔵物を持ち帰ってくる
	 */
	//==============================================================================
	public static IEnumerator		TakeBankCoroutine(INVENTORY_HANDLE _handle, uint _num)
	{
		// Mirror of PutBankCoroutine: pick_item on the server, then TakeBank locally, with the
		// same dirty-flag rule.
		s_ItemControlResult.Clear();

		Net.ItemStoredAction.RequestParam_pick_item  req = new Net.ItemStoredAction.RequestParam_pick_item();
		GnUtil.SetupItemModifyInfo(ref req.item_modify_info, _handle, (int)_num);

		int task_id = NetTask.Regist(Net.ActionApi.ItemStored_pick_item(req));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ItemStoredAction.ResponseParam_pick_item res = Net.ActionApi.ItemStored_pick_itemResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}

		PlayDataManager.InventoryStatus.TakeBank(ref _handle, _num);

		if(_handle.IsNull)
		{
			s_ItemControlResult.InventoryOrderDirty = true;
		}

		yield break;
	}

	//==============================================================================
	/**
	 * アイテム購入
	 */
	//==============================================================================
	public static IEnumerator	ShopBuyCoroutine( uint _item_id, uint _num, uint _price, GDSShopConfig.CurrencyInfo _currencyInfo, int _item_exchange_id )
	{
		// Buys or exchanges _num of _item_id. Both shared lists are cleared first;
		// s_ShopBuyPresentList collects extra runes an exchange hands out. Equipment-category
		// items are taken from the server resync (PouchEquipment plus the StorageAll flag) instead
		// of being added locally.
		s_ItemControlResult.Clear();
		s_ShopBuyPresentList.Clear();

		uint item_id = _item_id;
		uint item_num = _num;

		bool	is_item_sync = MenuUtil.IsItemEquipCategory(_item_id);
		bool	is_money_sync = true;

		// Without a loaded ShopConfig the request carries shop id 0.
		uint shop_id = ( GameDataManager.ShopConfig != null ) ? GameDataManager.ShopConfig.ShopID : 0;

		// A null currency is treated like item exchange, which goes through the exchange endpoint
		// with _item_exchange_id; every other currency uses buy_item.
		if( _currencyInfo == null || _currencyInfo.type == (uint)GDSShopConfig.CURRENCY_TYPE.ITEM /* アイテム交換　*/ )
		{
			Net.ItemExchangeStoredAction.RequestParam_exchange req = new Net.ItemExchangeStoredAction.RequestParam_exchange();
			req.shop_cd = (int)shop_id;
			req.item_exchange_cd = _item_exchange_id;
			// set_num is at least 1: a _num of 0 still asks for one set.
			req.set_num = Mathf.Max((int)_num ,1);

			int task_id;

			if( is_item_sync == true )
			{
				// The sync flag argument is built with ToGameSyncFlag; equipment exchanges also
				// list PouchEquipment so the new gear comes from the server.
				task_id = NetTask.Regist(Net.ActionApi.ItemExchangeStored_exchange(req), new NetTask.GameDataType[]{NetTask.GameDataType.PouchEquipment}, false, false, ToGameSyncFlag(NetTask.GameDataType.StorageAll));
			}
			else if( MenuUtil.IsItemTypeMount(_item_id) == true )
			{
				task_id = NetTask.Regist(Net.ActionApi.ItemExchangeStored_exchange(req));
			}
			else
			{
				task_id = NetTask.Regist(Net.ActionApi.ItemExchangeStored_exchange(req));
			}

			while(NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			var res = Net.ActionApi.ItemExchangeStored_exchangeResponse(NetTask.GetResult(task_id));

			// On failure only s_NetError is set; no local data changes and ItemControlResult stays
			// cleared.
			if( res == null || res.is_ok == false )
			{
				s_NetError = NET_ERROR.ERROR;
				yield break;
			}

			if( res.items != null )
			{
				if( res.items.Length > 0 )
				{
					// The exchange can return something other than the listed item, so the first
					// returned item and count replace item_id and item_num for the local AddItem
					// below.
					item_id = (uint)res.items[0].item_id;
					item_num = (uint)res.items[0].num;
				}

				if ( null != res.method_result.rune )
				{
					// Each rune id in the method result is stored in s_ShopBuyPresentList with a
					// count of 1.
					for (int i = 0; i < res.method_result.rune.Length; ++i)
					{
						var info = new MenuItemIconLoop.SHOP_PRESENT_ITEM_INFO();
						info.m_item_id = (uint)res.method_result.rune[i];
						info.m_num = 1;
						s_ShopBuyPresentList.Add(info);
					}
				}
			}
		}
		else
		{

			Net.ShopStoredAction.RequestParam_buy_item req = new Net.ShopStoredAction.RequestParam_buy_item( shop_id, _item_id, _num );
			int task_id;

			if( is_item_sync == true )
			{
				// Money purchases add Gold to the resync list; mounts also set the ClientContext
				// bit so the vehicle state comes back from the server.
				task_id = NetTask.Regist(Net.ActionApi.ShopStored_buy_item(req), new NetTask.GameDataType[]{NetTask.GameDataType.PouchEquipment, NetTask.GameDataType.Gold}, false, false, ToGameSyncFlag(NetTask.GameDataType.StorageAll));
			}
			else if( MenuUtil.IsItemTypeMount(_item_id) == true )
			{
				task_id = NetTask.Regist(Net.ActionApi.ShopStored_buy_item(req), new NetTask.GameDataType[]{NetTask.GameDataType.Gold}, false, false, ToGameSyncFlag(NetTask.GameDataType.StorageAll)|ToGameSyncFlag(NetTask.GameDataType.ClientContext));
			}
			else
			{
				task_id = NetTask.Regist(Net.ActionApi.ShopStored_buy_item(req), new NetTask.GameDataType[]{NetTask.GameDataType.Gold}, false, false, ToGameSyncFlag(NetTask.GameDataType.StorageAll));
			}

			while(NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			Net.ShopStoredAction.ResponseParam_buy_item res = Net.ActionApi.ShopStored_buy_itemResponse(NetTask.GetResult(task_id));
	
			if( res == null || res.is_ok == false )
			{
				s_NetError = NET_ERROR.ERROR;
				yield break;
			}
		}

		// Non-equipment items are added locally because the resync registered above does not cover
		// them.
		if( is_item_sync == false )
		{
			PlayDataManager.InventoryStatus.AddItem(item_id, item_num, ADD_ITEM_ATTR_BIT.NONE);
		}
		
		if( _currencyInfo != null )
		{
			switch( _currencyInfo.type )
			{
			case (uint)GDSShopConfig.CURRENCY_TYPE.ITEM	:
				// Currency items are removed locally unless both the bought item and the currency
				// item are equipment, in which case the PouchEquipment resync registered above
				// covers both.
				bool is_currency_item_sync = MenuUtil.IsItemEquipCategory(_currencyInfo.param);
				// 購入する/しないに関わらず支払いは行われる
				if( is_item_sync == false || is_currency_item_sync == false )
				{
					PlayDataManager.InventoryStatus.DeleteItem(_currencyInfo.param, _price);
				}
				break;
			
			case (uint)GDSShopConfig.CURRENCY_TYPE.MONEY:
				if( is_money_sync == false)
				{
					PlayDataManager.PlayerData.Money = (int)(PlayDataManager.PlayerData.Money - _price);
				}
				break;
			
			// Real-money purchases change nothing locally in this step.
			case (uint)GDSShopConfig.CURRENCY_TYPE.REAL_MONEY:
				break;
			}
		}
		else
		{
			if( is_money_sync == false )
			{
				PlayDataManager.PlayerData.Money = (int)(PlayDataManager.PlayerData.Money - _price);
			}
		}

		// Set after every successful purchase, whatever the item type.
		s_ItemControlResult.InventoryOrderDirty = true;

		yield break;
	}

	//==============================================================================
	/**
	 * アイテム売却
	 */
	//==============================================================================
	public static IEnumerator	ShopSellCoroutine(INVENTORY_HANDLE _handle, uint _num, uint _price)
	{
		// The server sells first and resyncs Gold and storage; locally only the sold units are
		// removed, the dirty flag follows the handle, and the data is saved.
		s_ItemControlResult.Clear();

		Net.ShopStoredAction.RequestParam_sell_item req = new Net.ShopStoredAction.RequestParam_sell_item();
		GnUtil.SetupItemModifyInfo(ref req.item_modify_info, _handle, (int)_num);

		int task_id = NetTask.Regist(Net.ActionApi.ShopStored_sell_item(req), new NetTask.GameDataType[]{NetTask.GameDataType.Gold}, false, false, ToGameSyncFlag(NetTask.GameDataType.StorageAll));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ShopStoredAction.ResponseParam_sell_item res = Net.ActionApi.ShopStored_sell_itemResponse(NetTask.GetResult(task_id));

		// A failed sale returns with only s_NetError set; the inventory is untouched.
		if( res == null || res.is_ok == false )
		{
			s_NetError = NET_ERROR.ERROR;
			yield break;
		}

		PlayDataManager.InventoryStatus.DeleteItem(ref _handle, _num);

		if(_handle.IsNull)
		{
			s_ItemControlResult.InventoryOrderDirty = true;
		}

		PlayDataManager.Save();

		yield break;
	}

	//==============================================================================
	/**
	 * ファフニールショップの購入予約
	 */
	//==============================================================================
	public static IEnumerator	FairyShopReservePurchaseCoroutine(string _task_cd, string _purchase, uint _price)
	{
		// Reserves an in-app purchase under _task_cd before payment; the total price is sent as an
		// int.
		Net.ChargeItemStoredAction.RequestParam_reserve_purchase req = new Net.ChargeItemStoredAction.RequestParam_reserve_purchase();
		req.task_cd = _task_cd;
		req.purchase_data = _purchase;
		req.total_price = (int)_price;

		// NoAssetCheckOnce is set immediately before Regist so it is in place when this request is
		// registered.
		NetTask.NoAssetCheckOnce = true;
		int task_id = NetTask.Regist(Net.ActionApi.ChargeItemStored_reserve_purchase(req));

		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ChargeItemStoredAction.ResponseParam_reserve_purchase res = Net.ActionApi.ChargeItemStored_reserve_purchaseResponse(NetTask.GetResult(task_id));
		if( res == null || res.is_ok == false )
		{
			NetError = NET_ERROR.ERROR;
			Debug.Log("!!! Network Api Error [ChargeItemStored:reserve_purchase]");
			yield break;
		}
	}

	//==============================================================================
	/**
	 * ファフニールショップでアイテムを購入
	 */
	//==============================================================================
	public static IEnumerator	FairyShopFinishPurchaseCoroutine(string _task_cd, string _receipt, string _signature, uint _item_id, uint _num, uint _premium_item_id, uint _premium_num, uint _price)
	{
		NetError = NET_ERROR.NONE;
		yield break;
	}

	//==============================================================================
	/**
	 * ファフニールショップでアイテムを購入(購入完了通信あり)
	 */
	//==============================================================================
	public static IEnumerator	FairyShopFinishPurchaseCoroutine2(string _task_cd, string _receipt, uint _item_id, uint _num, uint _premium_item_id, uint _premium_num, uint _price, string _signature = null)
	{
		// The error code is reset first so a code left by an earlier failure is not read after
		// this call.
		s_NetErrorCode = (NetErrorCode.ErrorCode)(-1);

		Net.ChargeItemStoredAction.RequestParam_finish_purchase req = new Net.ChargeItemStoredAction.RequestParam_finish_purchase();
		req.task_cd = _task_cd;
		req.receipt_data = _receipt;
		req.inapp_purchase_signiture = _signature;

		NetTask.NoAssetCheckOnce = true;
		// Both one-shot flags are set right before Regist, as in the other charge calls.
		NetTask.NoSaveSyncFlag = true;
		int task_id = NetTask.Regist(Net.ActionApi.ChargeItemStored_finish_purchase(req));

		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ChargeItemStoredAction.ResponseParam_finish_purchase res = Net.ActionApi.ChargeItemStored_finish_purchaseResponse(NetTask.GetResult(task_id));
		if( res == null || res.is_ok == false )
		{
			// 購入完了できなかった
			PurchaseManager.AddLog("[ERROR]  API Fail : finish_diffs");
			NetError = NET_ERROR.ERROR;
			// A null response leaves -1 cast to the enum as the stored code.
			s_NetErrorCode = ( res != null ) ? res.error_code : (NetErrorCode.ErrorCode)(-1);
			Debug.Log("!!! Network Api Error [ChargeItemStored:finish_purchase]");
			yield break;
		}

		// フェアリーコイン
		if( _item_id == 10100011 )
		{
			// Paid quantities go to one of two places: the id 10100011 is credited to
			// FairyCoinInfo.charge, any other id is added to the inventory.
			PlayDataManager.PlayerData.FairyCoinInfo.charge += (int)_num;
		}
		else
		{
			PlayDataManager.InventoryStatus.AddItem(_item_id, _num);
		}

		// The premium item follows the same rule, with FairyCoinInfo.premium as the counter. After
		// both, _price is added to MonthlyUsingExpense, which UpdateMonthlyTotal later replaces
		// with the server's value.
		if( _premium_item_id == 10100011 )
		{
			PlayDataManager.PlayerData.FairyCoinInfo.premium += (int)_premium_num;
		}
		else
		{
			PlayDataManager.InventoryStatus.AddItem(_premium_item_id, _premium_num);
		}

		// 課金額加算
		PlayDataManager.PlayerData.MonthlyUsingExpense += _price;
	}

	//==============================================================================
	/**
	 * ファフニールショップの購入予約取消
	 */
	//==============================================================================
	public static IEnumerator	FairyShopCancelPurchaseCoroutine(string _task_cd)
	{
		NetError = NET_ERROR.NONE;
		yield break;
	}

	//==============================================================================
	/**
	 * ファフニールショップの購入予約取消(取消通信あり)
	 */
	//==============================================================================
	public static IEnumerator	FairyShopCancelPurchaseCoroutine2(string _task_cd)
	{
		// Cancels the reservation made by FairyShopReservePurchaseCoroutine for the same task
		// code; failure only sets NetError and logs.
		Net.ChargeItemStoredAction.RequestParam_cancel_purchase_reservation req = new Net.ChargeItemStoredAction.RequestParam_cancel_purchase_reservation();
		req.task_cd = _task_cd;

		NetTask.NoAssetCheckOnce = true;
		int task_id = NetTask.Regist(Net.ActionApi.ChargeItemStored_cancel_purchase_reservation(req));

		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ChargeItemStoredAction.ResponseParam_cancel_purchase_reservation res = Net.ActionApi.ChargeItemStored_cancel_purchase_reservationResponse(NetTask.GetResult(task_id));
		if( res == null || res.is_ok == false )
		{
			NetError = NET_ERROR.ERROR;
			Debug.Log("!!! Network Api Error [ChargeItemStored:cancel_purchase_reservation]");
			yield break;
		}
	}

	//==============================================================================
	/**
	 * フェアリーコイン交換
	 */
	//==============================================================================
	public static IEnumerator ExchangeFairyCoin(uint _item_id, uint _item_num, uint _fairy_coin_num)
	{
		// Spends _item_num of _item_id on the server, as an important or a consumption item by
		// category, then removes those items and adds _fairy_coin_num free coins locally. Example:
		// 3 items for 30 coins removes 3 units and raises FreeFairyCoin by 30.
		if( GDSItemConfig.GetCategory(_item_id) == GDSItemConfig.CATEGORY.IMPORTANT )
		{
			// 大事なものアイテム
			Net.ImportantItemStoredAction.RequestParam_use_important_item req = new Net.ImportantItemStoredAction.RequestParam_use_important_item();
			req.use_info = new Net.ApiCommonData.ItemUseInfo();
			req.use_info.item_cd = (int)_item_id;
			req.use_info.num = (int)_item_num;

			int task_id = NetTask.Regist(Net.ActionApi.ImportantItemStored_use_important_item(req));

			while(NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			Net.ImportantItemStoredAction.ResponseParam_use_important_item res = Net.ActionApi.ImportantItemStored_use_important_itemResponse(NetTask.GetResult(task_id));
			NetTask.Unregist(task_id);

			s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		}
		else
		{
			// 通常の消費アイテム
			Net.ItemStoredAction.RequestParam_use_consumption_item req = new Net.ItemStoredAction.RequestParam_use_consumption_item();
			req.use_info = new Net.ApiCommonData.ItemUseInfo();
			req.use_info.item_cd = (int)_item_id;
			req.use_info.num = (int)_item_num;
			GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);

			int task_id = NetTask.Regist(Net.ActionApi.ItemStored_use_consumption_item(req));

			while(NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			Net.ItemStoredAction.ResponseParam_use_consumption_item res = Net.ActionApi.ItemStored_use_consumption_itemResponse(NetTask.GetResult(task_id));
			NetTask.Unregist(task_id);

			s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		}

		// Local changes happen only after a successful use.
		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}


		// ローカルでも更新
		PlayDataManager.InventoryStatus.DeleteItem(_item_id, _item_num);
		PlayDataManager.PlayerData.FreeFairyCoin = (int)(PlayDataManager.PlayerData.FreeFairyCoin + _fairy_coin_num);

		yield break;
	}

	//==============================================================================
	/**
	 * 今月の支払い金額情報取得
	 */
	//==============================================================================
	public static IEnumerator	UpdateMonthlyTotal()
	{
		// Two requests in sequence: charge_status, then server time; either failure sets ERROR and
		// leaves MonthlyUsingExpense unchanged.
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name		req = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		req.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.charge_status;

		int task_id = NetTask.Regist(Net.ActionApi.GameDataStored_get_gamedata_by_name(req));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name res = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		if( res == null || res.is_ok == false )
		{
			s_NetError = NET_ERROR.ERROR;
			yield break;
		}

		// The server time is fetched separately so the month test below compares against server
		// time rather than the device clock.
		int time_task_id = NetTask.Regist(Net.ActionApi.GetServerTime_get_time());
		while(NetTask.IsDone(time_task_id) == false)
		{
			yield return null;
		}

		Net.GetServerTimeAction.ResponseParam_get_time time_res = Net.ActionApi.GetServerTime_get_timeResponse(NetTask.GetResult(time_task_id));
		NetTask.Unregist(time_task_id);

		if( time_res == null || time_res.is_ok == false )
		{
			s_NetError = NET_ERROR.ERROR;
			yield break;
		}

		// Both times are moved to UTC and shifted by the same fixed nine hours, so the last
		// purchase and the current time are compared in one calendar.
		System.DateTime ret_time = TimeZoneInfo.ConvertTimeToUtc(time_res.local_time) + new TimeSpan(9,0,0);
		System.DateTime jp_last_purchased_at = res.charge_status.last_purchased_at;
		jp_last_purchased_at = jp_last_purchased_at.ToUniversalTime() + new TimeSpan(9,0,0);

		// reset becomes true when the last purchase falls in an earlier year, or in an earlier
		// month of the same year, than the server time. Example: month 11 of year N against month
		// 1 of year N+1 resets; month 5 against month 5 of the same year keeps the server total.
		bool reset = false;

		// 年が変わったらリセット
		if( jp_last_purchased_at.Year < ret_time.Year )
		{
			reset = true;
		}
		// 月が変わったらリセット
		else if( jp_last_purchased_at.Year == ret_time.Year && jp_last_purchased_at.Month < ret_time.Month )
		{
			reset = true;
		}

		if( reset == true )
		{
			PlayDataManager.PlayerData.MonthlyUsingExpense = 0;
		}
		else
		{
			// Otherwise the server's monthly_total is taken as it is.
			PlayDataManager.PlayerData.MonthlyUsingExpense = (uint)res.charge_status.monthly_total;
		}
	}

	//==============================================================================
	/**
	 * 払い済みのワンタイム商品リスト取得
	 */
	//==============================================================================
	public static IEnumerator GetPurchasedOneTimeProductList( Action<string[]> _onEnd )
	{
		// The callback receives one_time_list on success and null on failure, so callers must
		// handle null; s_NetError is written only on failure.
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_field reqParam = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();
		reqParam.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.charge_status;
		reqParam.charge_status.type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.ReqChargeStatusInfo.Type.purchased_one_time_products;

		int task_id = NetTask.Regist(	Net.ActionApi.GameDataStored_get_gamedata_by_field(reqParam));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_field resParam = Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		string[] purchased_list = null;

		if( resParam != null && resParam.is_ok == true )
		{
			purchased_list = resParam.charge_status.one_time_list;
		}
		else
		{
			s_NetError = NET_ERROR.ERROR;
		}

		if( _onEnd != null )
		{
			_onEnd(purchased_list);
		}
	}

	//==============================================================================
	/**
	 * ギードショペン商品受け取り
	 */
	//==============================================================================
	public static IEnumerator	ReceiveGDSLetterPresent(uint _item_id, uint _item_num)
	{
		// 保証機能を使用
		Net.ItemStoredAction.RequestParam_get_condition_item param = new Net.ItemStoredAction.RequestParam_get_condition_item();
		// item_cd is the plain decimal string of the id; ConditionStore is resynced with the
		// request, and the item is added locally only after success.
		param.item_inf.item_cd = _item_id.ToString();
		param.item_inf.num = (int)_item_num;

		int task_id = NetTask.Regist(Net.ActionApi.ItemStored_get_condition_item(param), new NetTask.GameDataType[]{NetTask.GameDataType.ConditionStore});
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ItemStoredAction.ResponseParam_get_condition_item res = Net.ActionApi.ItemStored_get_condition_itemResponse(NetTask.GetResult(task_id));
		if( res == null || res.is_ok == false )
		{
			s_NetError = NET_ERROR.ERROR;
			yield break;
		}

		PlayDataManager.InventoryStatus.AddItem(_item_id, _item_num);

		yield break;
	}

	//==============================================================================
	/**
	 * 手紙祭礼品受け取り
	 */
	//==============================================================================
	public static IEnumerator	ReceiveLetterPresent(int _message_id, int _message_idx, uint _item_id, uint _item_num)
	{
		// The item kind decides the sync: the id 10100011 resyncs ChargeItem, equipment resyncs
		// PouchEquipment with the StorageAll flag, and anything else gets no resync and is added
		// locally after success.
		bool	is_item_sync = MenuUtil.IsItemEquipCategory(_item_id);

		Net.GiftStoredAction.RequestParam_get_gift req = new Net.GiftStoredAction.RequestParam_get_gift();
		req.message_id = _message_id;
		req.idx = _message_idx;

		int task_id;
		
		if( _item_id == 10100011 )
		{
			// フェアリーコインは保証を使わないので、チャージアイテム全て
			task_id = NetTask.Regist(Net.ActionApi.GiftStored_get_gift(req), new NetTask.GameDataType[]{NetTask.GameDataType.ChargeItem});
		}
		else if( is_item_sync == true )
		{
			task_id = NetTask.Regist(Net.ActionApi.GiftStored_get_gift(req), new NetTask.GameDataType[]{NetTask.GameDataType.PouchEquipment}, false, false, ToGameSyncFlag(NetTask.GameDataType.StorageAll));
		}
		else
		{
			task_id = NetTask.Regist(Net.ActionApi.GiftStored_get_gift(req));
		}

		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.GiftStoredAction.ResponseParam_get_gift res = Net.ActionApi.GiftStored_get_giftResponse(NetTask.GetResult(task_id));
		if( res == null || res.is_ok == false )
		{
			s_NetError = NET_ERROR.ERROR;
			// On failure the server's code, or -1 cast to the enum when the response is null, is
			// kept in s_NetErrorCode.
			s_NetErrorCode = ( res != null ) ? res.error_code : (NetErrorCode.ErrorCode)(-1);
			yield break;
		}

		if( _item_id == 10100011 )
		{
			// フェアリーコインは保証を使わないので、ローカルのセーブデータの更新の必要もない
		}
		else if( is_item_sync == false )
		{
			PlayDataManager.InventoryStatus.AddItem(_item_id, _item_num);
		}

		yield break;
	}

	//==============================================================================
	/**
	 * 祭礼品の開示ステータスを更新
	 */
	//==============================================================================
	public static IEnumerator	UpdateLetterStatus(bool _bSave)
	{
		// Asks master_diffs for everything newer than the stored DownloadVersion, with
		// NoSaveSyncFlag set for this registration; the letter status then merges the diff and
		// saves only when _bSave is true.
		s_ItemControlResult.Clear();

		Net.MasterDiffsAction.RequestParam_master_diffs req = new Net.MasterDiffsAction.RequestParam_master_diffs();
		req.downloaded_version = PlayDataManager.LetterStatus.DownloadVersion;

		NetTask.NoSaveSyncFlag = true;
		int task_id = NetTask.Regist(Net.ActionApi.MasterDiffs_master_diffs(req));

		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.MasterDiffsAction.ResponseParam_master_diffs res = Net.ActionApi.MasterDiffsAction_master_diffsResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}

		PlayDataManager.LetterStatus.UpdateFromMasterDiffs(res, _bSave);
	}

	//==============================================================================
	/**
	 * 拠点滞在中報酬リストを受け取る
	 */
	//==============================================================================
	public static IEnumerator	ReceiveTownRewardList(System.Action<bool, Net.TownStoredAction.ResponseParam_rewards_list> _onResponce)
	{
		// Not an iterator: list is captured by both lambdas, filled by the success callback and
		// passed to _onResponce, so a failed call passes null. _onResponce is invoked without a
		// null check.
		Net.TownStoredAction.ResponseParam_rewards_list	list = null;

		return SendCoroutineBase
		<Net.TownStoredAction.RequestParam_rewards_list,Net.TownStoredAction.ResponseParam_rewards_list>
		(
			()=>{return new Net.TownStoredAction.RequestParam_rewards_list();},
			(Net.TownStoredAction.ResponseParam_rewards_list x)=>
			{
				list = x;
			},
			Net.ActionApi.TownStored_rewards_list,
			Net.ActionApi.TownStored_rewards_listResponse,
			(bool b)=>
			{
				_onResponce(b, list);
			}
		);
	}


	//==============================================================================
	/**
	 * 拠点滞在中報酬を受け取る
	 */
	//==============================================================================
	public static IEnumerator	ReceiveTownReward(uint _item_id, uint _item_num)
	{
		// The request names only the item id; the server answers with the actual item and count,
		// which replace the arguments before anything local changes.
		uint item_id = _item_id;
		uint item_num = _item_num;

		int task_id = NetTask.Regist(Net.ActionApi.TownStored_receive_reward(new Net.TownStoredAction.RequestParam_receive_reward(){item_id = _item_id}), new NetTask.GameDataType[]{NetTask.GameDataType.PouchEquipment}, false, false, ToGameSyncFlag(NetTask.GameDataType.StorageAll));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.TownStoredAction.ResponseParam_receive_reward res = Net.ActionApi.TownStored_receive_rewardResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}

		item_id = res.item_id;
		item_num = res.item_count;

		// Equipment is left to the PouchEquipment resync, the id 10100011 goes to FreeFairyCoin,
		// and other items are added locally.
		bool	is_item_sync = MenuUtil.IsItemEquipCategory(item_id);

		// ローカルに反映
		if( item_id == 10100011 )
		{
			PlayDataManager.PlayerData.FreeFairyCoin = (int)(PlayDataManager.PlayerData.FreeFairyCoin + item_num);
		}
		else if( is_item_sync == false )
		{
			PlayDataManager.InventoryStatus.AddItem(item_id, item_num);
		}

		// ローカルセーブデータ更新
		PlayDataManager.PlayerData.Reward.last_received_at = System.DateTime.Now;

		// 実績情報更新(ローカル)
		PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.PURPOSE_80);
		// The receive time written above comes from the device clock through DateTime.Now, not
		// from the server; the achievement update is flushed here.
		PlayDataManager.AchieveStatus.Flush();
	}

	//==============================================================================
	/**
	 * ガチャ排出情報を取得。ガチャ表示前に呼ぶ
	 */
	//==============================================================================
	public static IEnumerator	SetupLotPrizeInfo()
	{
		// LotPrizeInfo is replaced before the request, so after any failure or an empty list it
		// stays empty instead of holding an older prize list.
		GDDPlayerData playerData = PlayDataManager.PlayerData;
		playerData.LotPrizeInfo = new GDDPlayerData.CLotPrizeInfo();	// 情報クリア

		Net.KingdomLotsetStoredAction.RequestParam_prize_list req = new Net.KingdomLotsetStoredAction.RequestParam_prize_list();

		NetTask.NoSaveSyncFlag = true;
		int task_id = NetTask.Regist(Net.ActionApi.KingdomLotsetStored_prize_list(req));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}
		Net.KingdomLotsetStoredAction.ResponseParam_prize_list res = Net.ActionApi.KingdomLotsetStored_prize_listResponse(NetTask.GetResult(task_id));

		if (res == null || res.is_ok == false)
		{
			Debug.Log("SetupLotPrizeInfo " + "res error");
			yield break;
		}

		// prize_list.list can be null; that case ends early with the cleared info.
		if (res.prize_list.list == null)
		{
			Debug.Log("SetupLotPrizeInfo " + "item_list is null");
			yield break;
		}

		if (res.prize_list.list.Length > 0)
		{
			// Each entry's item_cd is copied in order; an empty list leaves item_id_array unset.
			playerData.LotPrizeInfo.item_id_array = new uint[res.prize_list.list.Length];
			for (int index = 0; index != res.prize_list.list.Length; ++index)
			{
				playerData.LotPrizeInfo.item_id_array[index] = (uint)res.prize_list.list[index].item_cd;
			}
		}
	}

	//==============================================================================
	/**
	 * ダンジョンガチャ排出情報を取得。ダンジョンガチャ表示前に呼ぶ
	 */
	//==============================================================================
	public static IEnumerator SetupDungeonLotPrizeInfo()
	{
		// Same steps as SetupLotPrizeInfo against the dungeon lot endpoint, writing into the same
		// LotPrizeInfo, so whichever of the two ran last determines its contents.
		GDDPlayerData playerData = PlayDataManager.PlayerData;
		playerData.LotPrizeInfo = new GDDPlayerData.CLotPrizeInfo();	// 情報クリア

		NetTask.NoSaveSyncFlag = true;
		int task_id = NetTask.Regist(Net.ActionApi.DungeonLotsetStored_prize_list());
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}
		Net.DungeonLotsetStoredAction.ResponseParam_prize_list res = Net.ActionApi.DungeonLotsetStored_prize_listResponse(NetTask.GetResult(task_id));

		if (res == null || res.is_ok == false)
		{
			Debug.Log("SetupLotPrizeInfo " + "res error");
			yield break;
		}

		if (res.prize_list.list == null)
		{
			Debug.Log("SetupLotPrizeInfo " + "item_list is null");
			yield break;
		}

		if (res.prize_list.list.Length > 0)
		{
			playerData.LotPrizeInfo.item_id_array = new uint[res.prize_list.list.Length];
			for (int index = 0; index != res.prize_list.list.Length; ++index)
			{
				playerData.LotPrizeInfo.item_id_array[index] = (uint)res.prize_list.list[index].item_cd;
			}
		}
	}

	//==============================================================================
	/**
	 * キャラクター作成券使用
	 */
	//==============================================================================
	public static IEnumerator UseCharacterRemakeTicket()
	{
		// charge_already_remakable is treated as success: s_NetError becomes NONE, but the method
		// returns before the local deletion, so the ticket stays in the inventory in that case.
		s_ItemControlResult.Clear();

		Net.ChargeItemStoredAction.RequestParam_use_character_remake_ticket req = new Net.ChargeItemStoredAction.RequestParam_use_character_remake_ticket();

		NetTask.NoAssetCheckOnce = true;
		int task_id = NetTask.Regist(Net.ActionApi.ChargeItemStored_use_character_remake_ticket(req));

		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ChargeItemStoredAction.ResponseParam_use_character_remake_ticket res = Net.ActionApi.ChargeItemStored_use_character_remake_ticketResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		if( s_NetError == NET_ERROR.ERROR && res != null && res.error_code == NetErrorCode.ErrorCode.charge_already_remakable)
		{
			Debug.Log("UseCharacterRemakeTicket " + "charge_alreay_remakable");
			s_NetError = NET_ERROR.NONE;
			yield break;
		}

		// On a plain success one unit of the fixed item id 61800011 is deleted locally.
		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}

		// キャラクター作成券
		PlayDataManager.InventoryStatus.DeleteItem(61800011, 1);

		yield break;
	}

	// 月額使用料限度額を返す
	static public int GetLimitMonthlyUsingExpense(GDDSettingData.AgeConfigType _type)
	{
		// Maps an age setting to a monthly spending cap; -1 means no cap. None, Kids and Light
		// share the 3000 cap, and any value not listed falls through to 0.
		switch( _type )
		{
		case GDDSettingData.AgeConfigType.Free:			return -1;      // 無制限
		case GDDSettingData.AgeConfigType.School:		return 3000;    // 3000円
		case GDDSettingData.AgeConfigType.HighSchool:	return 5000;    // 5000円

		case GDDSettingData.AgeConfigType.None:
		case GDDSettingData.AgeConfigType.Kids:
		case GDDSettingData.AgeConfigType.Light:		return 3000;
		}
		return 0;
	}

	// タイトル時にアイテム不整合確認
	public static IEnumerator CheckItemStack()
	{
		// Sends the client's view of the pouch for a server-side stack check: consumable ids with
		// stack counts, and equipment ids. The response is only logged here; s_NetError records
		// whether the call succeeded.
		Debug.Log("*************CheckItemStack*************");
	
		s_ItemControlResult.Clear();

		Net.ItemStoredAction.RequestParam_check_item_stack req = new Net.ItemStoredAction.RequestParam_check_item_stack();

		// 消費アイテム
		GDDInventoryAggregate agg_consume = new GDDInventoryAggregate();
		agg_consume.Make(GDDInventoryAggregate.INVAGG_TYPE.RECOVER | GDDInventoryAggregate.INVAGG_TYPE.MATERIAL | GDDInventoryAggregate.INVAGG_TYPE.IMPORTANT | GDDInventoryAggregate.INVAGG_TYPE.OTHER);

		GDDInventoryAggregate agg_over_consume = new GDDInventoryAggregate();
		agg_over_consume.Make(GDDInventoryAggregate.INVAGG_TYPE.OVER | GDDInventoryAggregate.INVAGG_TYPE.RECOVER | GDDInventoryAggregate.INVAGG_TYPE.MATERIAL);

		// Normal and overflow aggregates share one array, normal entries first. Example: 5 normal
		// and 2 overflow entries give 7 slots, with the overflow ones at 5 and 6. With none at
		// all, pouch_consume stays unset.
		int total_normal_num  = agg_consume.DataList.Length + agg_over_consume.DataList.Length;

		if(total_normal_num > 0)
		{
			req.pouch_consume = new Net.ApiCommonData.ItemConsume[total_normal_num];
			int consume_num = agg_consume.DataList.Length;
			for(int i = 0; i < consume_num; ++i)
			{
				req.pouch_consume[i].item_cd = (int)agg_consume.DataList[i].item_id;
				req.pouch_consume[i].num = (int)agg_consume.DataList[i].stack_num;
			}

			for(int i = 0; i < agg_over_consume.DataList.Length; ++i)
			{
				req.pouch_consume[i + consume_num].item_cd = (int)agg_over_consume.DataList[i].item_id;
				req.pouch_consume[i + consume_num].num = (int)agg_over_consume.DataList[i].stack_num;
			}
		}


		// 装備品
		GDDInventoryAggregate agg_equip = new GDDInventoryAggregate();
		agg_equip.Make(GDDInventoryAggregate.INVAGG_TYPE.WEAPON | GDDInventoryAggregate.INVAGG_TYPE.ARMOR);

		GDDInventoryAggregate agg_over_equip = new GDDInventoryAggregate();
		agg_over_equip.Make(GDDInventoryAggregate.INVAGG_TYPE.OVER | GDDInventoryAggregate.INVAGG_TYPE.WEAPON | GDDInventoryAggregate.INVAGG_TYPE.ARMOR);

		// Equipment uses the same layout: normal entries, then overflow ones offset by equip_num.
		// An entry whose equip data cannot be found is logged and its slot stays null.
		int total_equip_num = agg_equip.DataList.Length + agg_over_equip.DataList.Length;

		if(total_equip_num > 0)
		{
			req.pouch_equip_cd = new string[total_equip_num];

			Debug.Log("equip_num = " + total_equip_num);
			Debug.Log("req.pouch_equip_cd size = " + agg_equip.DataList.Length);

			int equip_num = agg_equip.DataList.Length;
			for(int i = 0; i < equip_num; ++i)
			{
				GDDInventoryStatus.EquipData equip_data = PlayDataManager.InventoryStatus.GetEquipData(agg_equip.DataList[i].handle);
				if( equip_data == null )
				{
					Debug.Log("equip_data = null" + agg_equip.DataList[i].handle.key);
				}
				else
				{
					Debug.Log("equip_data srv_id = "+equip_data.srv_id);
					// Each equipment id is sent as a nine-digit zero-padded string.
					req.pouch_equip_cd[i] = equip_data.item_id.ToString("d9");
				}
			}

			for(int i = 0; i < agg_over_equip.DataList.Length; ++i)
			{
				GDDInventoryStatus.EquipData equip_data = PlayDataManager.InventoryStatus.GetEquipData(agg_over_equip.DataList[i].handle);
				if( equip_data == null )
				{
					Debug.Log("equip_data = null" + agg_over_equip.DataList[i].handle.key);
				}
				else
				{
					Debug.Log("equip_data srv_id = " + equip_data.srv_id);
					req.pouch_equip_cd[i + equip_num] = equip_data.item_id.ToString("d9");
				}
			}
		}

		int task_id = NetTask.Regist(Net.ActionApi.ItemStored_check_item_stack(req));
		while (NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ItemStoredAction.ResponseParam_check_item_stack res = Net.ActionApi.ItemStored_check_item_stackResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;

		Debug.Log("check_item_stack");
		Debug.Log("check_item_stack consume");
		if(res.pouch_consume != null)
		{
			for(int i = 0; i < res.pouch_consume.Length; ++i)
			{
				Debug.Log("pouch_consume i = " + i + " item_cd = " + res.pouch_consume[i].item_cd);
			}
		}

		Debug.Log("check_item_stack equip");
		if( res.pouch_equip_cd != null )
		{
			for( int i = 0; i < res.pouch_equip_cd.Length; ++i )
			{
				Debug.Log( "pouch_equip_cd i = " + i + " equip_cd = " + res.pouch_equip_cd[i] );
			}
		}

		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}
	}


	//==============================================================================
	/**
	 * 祭礼品に未読の情報があるか確認
	 */
	//==============================================================================
	public static void	SetTaskCheckNotReadLetter(Net.ActionTask _task, Action _end_dlg)
	{
		// Adds three requests to the caller's ActionTask without registering it; the caller
		// registers and runs the task. net_cnt counts down in each callback, so the evaluation
		// runs once, after the third result, in whatever order they arrive.
		Net.GiftStoredAction.RequestParam_message_list rec_list = new Net.GiftStoredAction.RequestParam_message_list();
		Net.MasterDiffsAction.RequestParam_master_diffs rec_diff = new Net.MasterDiffsAction.RequestParam_master_diffs();

		Net.GiftStoredAction.ResponseParam_message_list rec_list_res  = null;
		Net.GetServerTimeAction.ResponseParam_get_time rec_time_res = null;
		Net.MasterDiffsAction.ResponseParam_master_diffs rec_diffs_res = null;

		int net_cnt = 3;

		Action cnt_task = () =>
		{
			net_cnt -= 1;

			if( net_cnt > 0 )
			{
				return ;
			}

			// This merge runs before the unread scan, so SearchData below already sees letter data
			// from this diff.
			if( rec_diffs_res != null && rec_diffs_res.is_ok == true )
			{
				// この関数ではローカルセーブを行わないが、バージョンアップされた手紙のために
				// DownloadVersionの更新の必要はある
				PlayDataManager.LetterStatus.UpdateFromMasterDiffs(rec_diffs_res, false);
			}

			// Cleared first and set again only by an unread message, so it ends false whenever the
			// list or time request failed.
			PlayDataManager.LetterStatus.HasNotRead = false;

			if( rec_list_res != null && rec_list_res.is_ok == true && rec_time_res != null && rec_time_res.is_ok == true )
			{
				for(int i = 0;i < rec_list_res.message_list.Length;++i)
				{
					// Messages with no local data are skipped and never count as unread.
					GDDLetterStatus.Data data = PlayDataManager.LetterStatus.SearchData(rec_list_res.message_list[i].message_id);
					if( data == null )
					{
						continue;
					}

					bool is_read = false;

					// A gift counts as read once received; an unreceived gift counts as read only
					// when it has expired at the server's local_time and was read locally. Other
					// message kinds use the local read flag alone.
					if( data.message_kind == (int)Net.MasterDiffsAction.MessageInfo.MessageKind.Gift )
					{
						if(	rec_list_res.message_list[i].state == Net.GiftStoredAction.MessageInfo.State.Receive )
						{
							is_read = true;
						}
						
						if( is_read == false )
						{
							// 期限切れの可能性があるので、表示できる得状態をチェック
							if( data.IsExpire(rec_time_res.local_time) == true )
							{
								is_read = data.read;
							}
						}
					}
					else
					{
						if( data.read == true )
						{
							is_read = true;
						}
					}
					
					if( is_read == false )
					{
						PlayDataManager.LetterStatus.HasNotRead = true;
					}
				}
			}

			if(_end_dlg != null )
			{
				_end_dlg();
			}
		};

		_task.Add(Net.ActionApi.GiftStored_message_list(rec_list),	(Net.ActionResult x, object y) =>
		{
			rec_list_res = Net.ActionApi.GiftStored_message_listResponse(x);
			cnt_task();
		});

		_task.Add(Net.ActionApi.GetServerTime_get_time(), (Net.ActionResult x, object y) =>
		{
			rec_time_res = Net.ActionApi.GetServerTime_get_timeResponse(x);
			cnt_task();
		});

		_task.Add(Net.ActionApi.MasterDiffs_master_diffs(rec_diff), (Net.ActionResult x, object y) =>
		{
			rec_diffs_res = Net.ActionApi.MasterDiffsAction_master_diffsResponse(x);
			cnt_task();
		});
	}

	/// <summary>
	/// Adds a get_friends request to the caller's ActionTask. Its callback sets HasNotReceive to
	/// true when a present entry is a consumption or equipment item with a nonzero id, and never
	/// sets it to false; CheckFriendPresent is the shown method that clears it. _end_dlg runs after
	/// the check whether or not the request succeeded.
	/// </summary>
	public static void	SetTaskCheckFriendPresent(Net.ActionTask _task, Action _end_dlg)
	{
		// フレンド一覧から持ってくる
		Net.FriendStoredAction.RequestParam_get_friends		friend_list = new Net.FriendStoredAction.RequestParam_get_friends();
		_task.Add(Net.ActionApi.FriendStored_get_friends(friend_list), (Net.ActionResult x, object y) =>
		{
			Net.FriendStoredAction.ResponseParam_get_friends res = Net.ActionApi.FriendStored_get_friendsResponse(x);
			if( res != null && res.is_ok == true && res.present_info_list != null )
			{
				for(int i = 0;i < res.present_info_list.Length;++i)
				{
					uint item_id = 0;
					if( res.present_info_list[i].item_type == Net.ApiCommonData.ItemKind.Consumption )
					{
						item_id = (uint)res.present_info_list[i].consume.item_cd;
					}
					else if( res.present_info_list[i].item_type == Net.ApiCommonData.ItemKind.Equipment )
					{
						item_id = (uint)res.present_info_list[i].equipment.equip_id;
					}
			
					if( item_id != 0 )
					{
						PlayDataManager.FriendStatus.HasNotReceive = true;
						break;
					}
				}
			}

			if( _end_dlg != null )
			{
				_end_dlg();
			}
		});
	}

	/// <summary>
	/// Adds a get_friend_requests request to the caller's task; the callback stores the number of
	/// pending requests, 0 for a null list or a failed call, then calls _end_dlg.
	/// </summary>
	public static void	SetTaskCheckFriendApplied(Net.ActionTask _task, Action _end_dlg)
	{
		Net.FriendStoredAction.RequestParam_get_friend_requests			friend_list = new Net.FriendStoredAction.RequestParam_get_friend_requests();
		_task.Add(Net.ActionApi.FriendStored_get_friend_requests(friend_list), (Net.ActionResult x, object y) =>
		{
			Net.FriendStoredAction.ResponseParam_get_friend_requests res = Net.ActionApi.FriendStored_get_friend_requestsResponse(x);
			if( res != null && res.is_ok == true )
			{
				// 何かしら申請あり
				PlayDataManager.FriendStatus.HasNewFriendApplyNum = (uint)( ( res.friend_info != null ) ? res.friend_info.Length : 0 );
			}
			else
			{
				PlayDataManager.FriendStatus.HasNewFriendApplyNum = 0;
			}

			if( _end_dlg != null )
			{
				_end_dlg();
			}
		});
	}

	//==============================================================================
	/**
	 * フレンドのプレゼントを受け取っているかどうか
	 */
	//==============================================================================
	public static IEnumerator	CheckFriendPresent()
	{
		// フレンド一覧から持ってくる
		Net.FriendStoredAction.RequestParam_get_friends		friend_list = new Net.FriendStoredAction.RequestParam_get_friends();
		// Standalone version of the present check: on success it clears HasNotReceive and sets it
		// again if any entry names a consumption or equipment item with a nonzero id; on failure
		// the flag is left as it was.
		int task_id = NetTask.Regist(Net.ActionApi.FriendStored_get_friends(friend_list));

		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.FriendStoredAction.ResponseParam_get_friends res = Net.ActionApi.FriendStored_get_friendsResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}

		PlayDataManager.FriendStatus.HasNotReceive = false;

		if( res.present_info_list != null )
		{
			for(int i = 0;i < res.present_info_list.Length;++i)
			{
				// Entries of any other kind keep item_id 0 and are ignored; the first qualifying
				// entry ends the scan.
				uint item_id = 0;
				if( res.present_info_list[i].item_type == Net.ApiCommonData.ItemKind.Consumption )
				{
					item_id = (uint)res.present_info_list[i].consume.item_cd;
				}
				else if( res.present_info_list[i].item_type == Net.ApiCommonData.ItemKind.Equipment )
				{
					item_id = (uint)res.present_info_list[i].equipment.equip_id;
				}
			
				if( item_id != 0 )
				{
					PlayDataManager.FriendStatus.HasNotReceive = true;
					break;
				}
			}
		}
	}
	
	//==============================================================================
	/**
	 * スキルリセット
	 */
	//==============================================================================
	public static IEnumerator ResetSkill()
	{
		// The server resets active runes for fairy coins and resyncs CardStatus and Skilltip;
		// locally the configured coin cost is deducted and the player's skills are reset with the
		// chip-return option off.
		Debug.Log("ResetSkill START");

		Net.ChargeItemStoredAction.RequestParam_reset_active_runes_with_fairy_coin req = new Net.ChargeItemStoredAction.RequestParam_reset_active_runes_with_fairy_coin();
		int task_id = NetTask.Regist(Net.ActionApi.ChargeItemStored_reset_active_runes_with_fairy_coin(req),new NetTask.GameDataType[]{NetTask.GameDataType.CardStatus, NetTask.GameDataType.Skilltip});
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ChargeItemStoredAction.ResponseParam_reset_active_runes_with_fairy_coin res = Net.ActionApi.ChargeItemStored_reset_active_runes_with_fairy_coinResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		if( s_NetError != NET_ERROR.NONE )
		{
			Debug.Log("ResetSkill END error");
			yield break;
		}

		// ローカルでも更新
		int needs_coin_num = GameDataManager.OutSideParam.Param.reset_skill_fairy_coin_num;
		GameManager.DecFairyCoin(needs_coin_num);
		Debug.Log("ResetSkill needs_coin_num = " + needs_coin_num);

		bool bReverseSkillChip = false;
		PlayDataManager.PlayerData.ResetSkill(bReverseSkillChip);
	}

	//==============================================================================
	/**
	 * インベントリー拡張
	 */
	//==============================================================================
	public static IEnumerator SendBagExtend(GDDPlayerData.BAG_EXTEND _bag_extend)
	{
		Debug.Log("SendBagExtend START");

		// Values at or past NUM end the coroutine with no request and no change to s_NetError.
		if( _bag_extend >= GDDPlayerData.BAG_EXTEND.NUM ) yield break;

		Debug.Log("SendBagExtend Regist");
		// 拡張する種別に合わせてリクエストデータの設定
		Net.ChargeItemStoredAction.RequestParam_add_extra_frame req = new Net.ChargeItemStoredAction.RequestParam_add_extra_frame();
		// Each bag kind maps to one extra-frame target: pouch or storage, consumables or
		// equipment.
		switch( _bag_extend )
		{
		case GDDPlayerData.BAG_EXTEND.NORMAL:
			req.target = Net.ApiCommonData.ItemExtraFrameType.max_pouch_consumption;
			break;
		case GDDPlayerData.BAG_EXTEND.EQUIP:
			req.target = Net.ApiCommonData.ItemExtraFrameType.max_pouch_equipment;
			break;
		case GDDPlayerData.BAG_EXTEND.BANK_NORMAL:
			req.target = Net.ApiCommonData.ItemExtraFrameType.max_storage_consumption;
			break;
		case GDDPlayerData.BAG_EXTEND.BANK_EQUIP:
			req.target = Net.ApiCommonData.ItemExtraFrameType.max_storage_equipment;
			break;
		}

		int task_id = NetTask.Regist(Net.ActionApi.ChargeItemStored_add_extra_frame(req),new NetTask.GameDataType[]{NetTask.GameDataType.CardStatus});
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ChargeItemStoredAction.ResponseParam_add_extra_frame res = Net.ActionApi.ChargeItemStored_add_extra_frameResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		if( s_NetError != NET_ERROR.NONE )
		{
			Debug.Log("SendBagExtend END error");
			yield break;
		}

		// ローカルでも更新
		int needs_coin_num = GameDataManager.OutSideParam.Param.bag_extend_fairy_coin_num;
		// The deduction uses the configured bag_extend cost and is followed by Save.
		GameManager.DecFairyCoin(needs_coin_num);

		PlayDataManager.Save();
	}

	//==============================================================================
	/**
	 * 装備変更
	 */
	//==============================================================================
	public static IEnumerator	SendChangeEquipCoroutine(Action<bool> _onResponce)
	{
		// Not an iterator, so these checks run at call time: an empty first equip slot returns
		// ReturnToTitle instead of sending anything. Otherwise changeStatus is set at once, and
		// the request body is built by SendChangeEquipCoroutine_CoroutineRequest when the returned
		// coroutine first runs.
		GDDPlayerData.EquipHandle equip = PlayDataManager.PlayerData.CurEquipHandle;
		if( equip.equip_slot[0].IsNull )
		{
			return ReturnToTitle();
		}

		PlayDataManager.NetworkSystemData.changeStatus = true;

		return SendCoroutineBase<Net.EquipmentStoredAction.RequestParam_update_equipment, Net.EquipmentStoredAction.ResponseParam_update_equipment>
		(
			SendChangeEquipCoroutine_CoroutineRequest,
			(Net.EquipmentStoredAction.ResponseParam_update_equipment x)=>
			{

			},
			Net.ActionApi.EquipmentStored_update_equipment,
			Net.ActionApi.EquipmentStored_update_equipmentResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * 職業変更
	 */
	//==============================================================================
	public static IEnumerator	SendJobChangeCoroutine(GameDataCommon.JOB _job, Action<bool> _onResponce)
	{
		// The job enum is cast straight to the API job type, so both need matching values;
		// PouchEquipment is resynced with the change.
		return SendCoroutineBase<Net.BattleJobStoredAction.RequestParam_change, Net.BattleJobStoredAction.ResponseParam_change>
		(
			()=>
			{
				Net.BattleJobStoredAction.RequestParam_change req = new Net.BattleJobStoredAction.RequestParam_change();
				req.job = (Net.ApiCommonData.JobType)_job;

				return req;
			},
			(Net.BattleJobStoredAction.ResponseParam_change x)=>
			{

			},
			Net.ActionApi.BattleJobStored_change,
			Net.ActionApi.BattleJobStored_changeResponse,
			_onResponce,
			new NetTask.GameDataType[]{NetTask.GameDataType.PouchEquipment}
		);
	}
	//==============================================================================
	/**
	 * 職業変更の事前通信
	 */
	//==============================================================================
	public static IEnumerator	SendJobPrepareChangeCoroutine(GameDataCommon.JOB _job, Action<bool, Net.BattleJobStoredAction.ResponseParam_prepare_change> _onResponce)
	{
		// response is captured by the success callback and passed on; after a failure it is still
		// null. _onResponce is called without a null check.
		Net.BattleJobStoredAction.ResponseParam_prepare_change response = null;

		return SendCoroutineBase<Net.BattleJobStoredAction.RequestParam_prepare_change, Net.BattleJobStoredAction.ResponseParam_prepare_change>
		(
			()=>
			{
				Net.BattleJobStoredAction.RequestParam_prepare_change req = new Net.BattleJobStoredAction.RequestParam_prepare_change();
				req.job = (Net.ApiCommonData.JobType)_job;

				return req;
			},
			(Net.BattleJobStoredAction.ResponseParam_prepare_change x)=>
			{
				response = x;
			},
			Net.ActionApi.BattleJobStored_prepare_change,
			Net.ActionApi.BattleJobStored_prepare_changeResponse,
			(bool b)=>
			{
				_onResponce(b, response);
			}
		);
	}

	//==============================================================================
	/**
	 * ルーン装備変更
	 */
	//==============================================================================
	public static IEnumerator	SendRuneEquipCoroutine(Net.ApiCommonData.RuneType _rune_type, INVENTORY_HANDLE[] _prev_une_slot, INVENTORY_HANDLE[] _to_rune_slot, Action<bool> _onResponce)
	{
		// Not an iterator: changeStatus is set and both request bodies are built at call time.
		// GnUtil compares the previous and new slot handles and fills separate equip and remove
		// lists.
		PlayDataManager.NetworkSystemData.changeStatus = true;
	
		// 削除と追加の判定、および装備に必要なパラメータのセット
		Net.RuneStoredAction.RequestParam_equip			req_equip_param  = new Net.RuneStoredAction.RequestParam_equip();
		Net.RuneStoredAction.RequestParam_remove		req_remove_param = new Net.RuneStoredAction.RequestParam_remove();

		GnUtil.EquipRuneHandleToNetRuneEquipInfo(	_prev_une_slot,
													_to_rune_slot,
													_rune_type,
													ref req_equip_param.equip_info_list,
													ref req_remove_param.equip_info_list
												);

		bool is_ok = true;
		// Each request's result is AND-ed into is_ok, so one failure makes the final report false.
		Action<bool> cb = (bool b) =>
		{
			is_ok &= b;
		};

		// The chain starts from a task that only logs, so later steps can always be appended with
		// ContinuousTask; equip runs before remove, each only when its list is non-empty, and the
		// last step reports is_ok.
		CoroutineTask cmd = new CoroutineTask(Common.Enumerator.Call(() => Debug.Log("Dummy")));

		if( req_equip_param.equip_info_list!= null && req_equip_param.equip_info_list.Length > 0 )
		{
			cmd = cmd.ContinuousTask(SendCoroutineBase<Net.RuneStoredAction.RequestParam_equip, Net.RuneStoredAction.ResponseParam_equip>
			(
				()=>
				{
					return req_equip_param;
				},
				(Net.RuneStoredAction.ResponseParam_equip x)=>
				{

				},
				Net.ActionApi.RuneStored_equip,
				Net.ActionApi.RuneStored_equipResponse,
				cb
			));
		}



		if( req_remove_param.equip_info_list != null && req_remove_param.equip_info_list.Length > 0 )
		{
			cmd = cmd.ContinuousTask(SendCoroutineBase<Net.RuneStoredAction.RequestParam_remove, Net.RuneStoredAction.ResponseParam_remove>
			(
				()=>
				{
					return req_remove_param;
				},
				(Net.RuneStoredAction.ResponseParam_remove x)=>
				{

				},
				Net.ActionApi.RuneStored_remove,
				Net.ActionApi.RuneStored_removeResponse,
				cb
			 ));
		}

		cmd = cmd.ContinuousTask(Common.Enumerator.Call(() => 
		{
			if( _onResponce != null )
			{
				_onResponce(is_ok);
			}
		}));

		return cmd;
	}

	//==============================================================================
	/**
	 * ルーン習得
	 */
	//==============================================================================
	public static IEnumerator	SendRunLearnRune(uint _rune_id, Action<bool> _onResponce)
	{
		// Skill-rune category ids are learned as active runes, everything else as passive.
		Net.ApiCommonData.RuneType rune_type;
		if( GDSItemConfig.GetCategory(_rune_id) == GDSItemConfig.CATEGORY.SKILL_RUNE )
		{
			rune_type = Net.ApiCommonData.RuneType.Skill;
		}
		else
		{
			rune_type = Net.ApiCommonData.RuneType.Ability;
		}

		bool	result = true;
		bool	is_wait = true;

		// A separate Coroutiner runs the learn request and, only on success, the skill-chip
		// refresh, whose outcome then replaces result. This coroutine advances it once per frame
		// until a callback clears is_wait, then reports result; _onResponce is called without a
		// null check.
		Coroutiner coroutiner = new Coroutiner();
		coroutiner.Start( SendRuneLearnCoroutine(rune_type, _rune_id, (bool b) =>
		{
			result = b;
			if( b == true )
			{
				coroutiner.Start( SendUpdateSkillTipCoroutine( (bool b2) =>
				{
					result = b2;
					is_wait = false;
				}
				));
			}
			else
			{
				is_wait = false;
			}


		}));

		while(is_wait == true)
		{
			coroutiner.MoveNext();
			yield return null;
		}

		_onResponce(result);
	}

	//==============================================================================
	/**
	 * カード習得の通信
	 */
	//==============================================================================
	public static IEnumerator	SendRuneLearnCoroutine(Net.ApiCommonData.RuneType _rune_type, uint _rune_id, Action<bool> _onResponce)
	{
		// Chooses the active-rune endpoint for Skill and the passive one otherwise; the response
		// bodies are ignored.
		if( _rune_type == Net.ApiCommonData.RuneType.Skill )
		{
			return SendCoroutineBase<Net.RuneStoredAction.RequestParam_learn_active_rune, Net.RuneStoredAction.ResponseParam_learn_active_rune>
			(
				()=>
				{
					return new Net.RuneStoredAction.RequestParam_learn_active_rune(){rune_id=(int)_rune_id};
				},
				(Net.RuneStoredAction.ResponseParam_learn_active_rune x)=>
				{

				},
				Net.ActionApi.RuneStored_learn_active_rune,
				Net.ActionApi.RuneStored_learn_active_runeResponse,
				_onResponce
			);
		}
		
		return SendCoroutineBase<Net.RuneStoredAction.RequestParam_learn_passive_rune, Net.RuneStoredAction.ResponseParam_learn_passive_rune>
		(
			()=>
			{
				return new Net.RuneStoredAction.RequestParam_learn_passive_rune(){rune_id=(int)_rune_id};
			},
			(Net.RuneStoredAction.ResponseParam_learn_passive_rune x)=>
			{

			},
			Net.ActionApi.RuneStored_learn_passive_rune,
			Net.ActionApi.RuneStored_learn_passive_runeResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * スキルチップ更新の通信
	 */
	//==============================================================================
	public static IEnumerator SendUpdateSkillTipCoroutine ( Action<bool> _onResponce )
	{
			return SendCoroutineBase<Net.RuneStoredAction.RequestParam_get_skilltip, Net.RuneStoredAction.ResponseParam_get_skilltip>
			(
					() =>
				{
					return new Net.RuneStoredAction.RequestParam_get_skilltip();
				},
				(Net.RuneStoredAction.ResponseParam_get_skilltip x ) =>
				{
					// The chip count is written only on success, inside the response callback.
					PlayDataManager.PlayerData.SkillChip = x.skiltip_num;
				},
				Net.ActionApi.RuneStored_get_skilltip,
				Net.ActionApi.RuneStored_get_skilltipResponse,
				_onResponce
			);
	}

	//==============================================================================
	/**
	 * パーティーメンバーに追加
	 */
	//==============================================================================
	public static IEnumerator	AddPartyMember(GDDCharaStatus _status, int _money, Action<bool> _onEnd = null)
	{
		// パーティー最大人数
		if( PlayDataManager.PlayerData.PartyNum >= 3 )
		{
			// With three or more members the coroutine ends at once, without a request and without
			// calling _onEnd.
			yield break;
		}

		Net.FellowStoredAction.RequestParam_incoming req = new Net.FellowStoredAction.RequestParam_incoming();
		// The NPC id, its type cast to the API enum and the wage go to the server, which resyncs
		// Fellows and Gold.
		req.npc_id = _status.PlayerID; 
		req.npc_type = (Net.ApiCommonData.NPCType)_status.PartyCharaType;
		req.wage = _money;

		int task_id = NetTask.Regist(Net.ActionApi.FellowStored_incoming(req),new NetTask.GameDataType[]{NetTask.GameDataType.Fellows, NetTask.GameDataType.Gold});
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.FellowStoredAction.ResponseParam_incoming res = Net.ActionApi.FellowStored_incomingResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		if( (res != null)
		&&	(res.is_ok == true)
		)
		{
			MenuMainStatus.UpdateMainStatusMenu(false);
			
			// 実績(ローカル)
			// イベント冒険者以外をなかまにしよう
			if( _status.PartyCharaType != GDDCharaStatus.PARTY_CHARA_TYPE.EVENT_NPC )
			{
				PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.PURPOSE_60);
				PlayDataManager.AchieveStatus.Flush();
			}
		}
		else
		{
			Debug.LogError("[Failed] : AddPartyMember");
		}
		
		// 仲間にした時に警告すべきことがあるかもしれない
		if( res != null && string.IsNullOrEmpty( res.warning ) == false )
		{
			// When the server returns a warning, a common window is shown at a fixed local
			// position with a fixed system text rather than the warning string, and the coroutine
			// waits until it closes.
			MenuCommonUI.WindowParam wnd_param = new MenuCommonUI.WindowParam();
			wnd_param.on_create_window = (object obj) =>
										{
											MenuTouchWaitWindow window = obj as MenuTouchWaitWindow;
											if( window )
											{
												window.Win.transform.localPosition = new Vector3(320,-870,0);
											}
										};

			string text = GameDataManager.SystemText.SearchTextString("approach_no_reward");
			MenuCommonUI.ShowWindow(MenuCommonUI.WindowType.Common, text, wnd_param);

			while(MenuCommonUI.IsShowing)
			{
				yield return null;
			}
		}
	
		if(_onEnd != null)
		{
			_onEnd(res.is_ok);
		}
	}

	//==============================================================================
	/**
	 * パーティーメンバーから除外
	 */
	//==============================================================================
	public static IEnumerator	RemovePartyMember(int _idx, Action<bool> _onEnd = null)
	{
		// Index 0 and indices at or past PartyNum end at once, without a request or a callback.
		if( _idx == 0 || _idx >= PlayDataManager.PlayerData.PartyNum )
		{
			// 主人公は除外対象外
			yield break;
		}

		GDDCharaStatus status = PlayDataManager.PlayerData.PartyStatus[_idx]; 

		Net.FellowStoredAction.RequestParam_break_up req = new Net.FellowStoredAction.RequestParam_break_up();
		req.npc_id = status.PlayerID; 
		req.npc_type = (Net.ApiCommonData.NPCType)status.PartyCharaType;

		int task_id = NetTask.Regist(Net.ActionApi.FellowStored_break_up(req));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.FellowStoredAction.ResponseParam_break_up res = Net.ActionApi.FellowStored_break_upResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		bool	is_ok = false;

		// fellow_target_missing is accepted as success, so the local party still drops the member
		// when the server no longer lists it.
		if( (res != null)
		&& (	(res.is_ok == true)
			||	(res.error_code == NetErrorCode.ErrorCode.fellow_target_missing))
		)
		{
			PlayDataManager.PlayerData.RemovePartyMember(_idx);
			is_ok = true;
		}
		else
		{
			Debug.LogError("[Failed] : RemovePartyMember");
		}


		if(_onEnd != null)
		{
			_onEnd(is_ok);
		}
	}

	//==============================================================================
	/**
	 * 拠点に入った
	 */
	//==============================================================================
	public static IEnumerator	SendTownVisitCoroutine(uint _map_id, Action<bool> _onResponce)
	{
		// Sends the map id as town_cd; nothing is stored locally.
		return SendCoroutineBase<Net.TownStoredAction.RequestParam_visit, Net.TownStoredAction.ResponseParam_visit>
		(
			()=>
			{
				return new Net.TownStoredAction.RequestParam_visit(){town_cd = (int)_map_id};
			},
			(Net.TownStoredAction.ResponseParam_visit x)=>
			{

			},
			Net.ActionApi.TownStored_visit,
			Net.ActionApi.TownStored_visitResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * 宿屋での回復処理
	 */
	//==============================================================================
	public static IEnumerator	SendTownFullRecoveryCoroutine(int _gold, Action<bool> _onResponce, bool _camp = false)
	{
		return SendCoroutineBase<Net.TownStoredAction.RequestParam_full_recovery, Net.TownStoredAction.ResponseParam_full_recovery>
		(
			()=>
			{
				// The gold amount and the _camp flag travel in the same request; the response body
				// is ignored.
				return new Net.TownStoredAction.RequestParam_full_recovery(){gold = _gold, camp = _camp};
			},
			(Net.TownStoredAction.ResponseParam_full_recovery x)=>
			{

			},
			Net.ActionApi.TownStored_full_recovery,
			Net.ActionApi.TownStored_full_recoveryResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * カメレース抽選
	 */
	//==============================================================================
	public static IEnumerator	SendTurtleLotteryCoroutine(Action<bool, uint> _onResponce)
	{
		// tbl_id stays 0 unless the success callback copies turtle_list_id, and that value goes to
		// _onResponce with the success flag.
		uint tbl_id = 0;

		return SendCoroutineBase<Net.TurtleRaceStoredAction.RequestParam_lottery, Net.TurtleRaceStoredAction.ResponseParam_lottery>
		(
			()=>
			{
				return new Net.TurtleRaceStoredAction.RequestParam_lottery();
			},
			(Net.TurtleRaceStoredAction.ResponseParam_lottery x)=>
			{
				tbl_id = (uint)x.turtle_list_id;
			},
			Net.ActionApi.TurtleRaceStored_lottery,
			Net.ActionApi.TurtleRaceStored_lotteryResponse,
			(bool b) =>
			{
				_onResponce(b, tbl_id);
			}
		);
	}

	//==============================================================================
	/**
	 * カメレースの賭けを行う
	 */
	//==============================================================================
	public static IEnumerator	SendTurtleBetCoroutine(MenuGameDataUtil.TurtleRaceBetInfo _info, int _bet_money, Action<bool> _onResponce)
	{
		Net.TurtleRaceStoredAction.RequestParam_bet info = new Net.TurtleRaceStoredAction.RequestParam_bet();
		// The bet request is filled at call time from the bet info and the separate _bet_money
		// argument; Gold and the race progress are resynced.
		GnUtil.TurtleRaceOrderToBet(_info.order_id, _info.type, _info.sel_1st, _info.sel_2nd, _bet_money, ref info);

		return SendCoroutineBase<Net.TurtleRaceStoredAction.RequestParam_bet, Net.TurtleRaceStoredAction.ResponseParam_bet>
		(
			()=>
			{
				return info;
			},
			(Net.TurtleRaceStoredAction.ResponseParam_bet x)=>
			{

			},
			Net.ActionApi.TurtleRaceStored_bet,
			Net.ActionApi.TurtleRaceStored_betResponse,
			_onResponce,
			new NetTask.GameDataType[]{NetTask.GameDataType.Gold, NetTask.GameDataType.ProgressStatus_TurtleRace}
		);
	}

	//==============================================================================
	/**
	 * カメレース結果受け取り
	 */
	//==============================================================================
	public static IEnumerator	SendTurtleRaceResultCoroutine(Action<bool, TurtleRaceResultInfo, NetErrorCode.ErrorCode> _onResponce)
	{
		// info and err are captured and filled in the success callback: places, payout and gold
		// only when RaceEnd is true, time and error code always. After a failure the callback gets
		// a zeroed info and -1 cast to the enum.
		TurtleRaceResultInfo info = new TurtleRaceResultInfo();
		NetErrorCode.ErrorCode err = (NetErrorCode.ErrorCode)(-1);

		return SendCoroutineBase<Net.TurtleRaceStoredAction.RequestParam_race_result, Net.TurtleRaceStoredAction.ResponseParam_race_result>
		(
			()=>
			{
				return new Net.TurtleRaceStoredAction.RequestParam_race_result();
			},
			(Net.TurtleRaceStoredAction.ResponseParam_race_result x)=>
			{
				if( x.RaceEnd == true )
				{
					// Turtle ids arrive as strings and are parsed with uint.Parse, which throws on
					// non-numeric text.
					info.ret_1st = uint.Parse(x.RaceResult.turtle_id_1st);
					info.ret_2nd = uint.Parse(x.RaceResult.turtle_id_2rd);
					info.winning_amount = (int)(x.RaceResult.winning_amount);
					info.money = (int)(x.RaceResult.gold);

					PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.PURPOSE_81);
					PlayDataManager.AchieveStatus.Flush();
				}

				info.time = x.RaceResult.time;

				err = x.error_code;
			},
			Net.ActionApi.TurtleRaceStored_race_result,
			Net.ActionApi.TurtleRaceStored_race_resultResponse,
			(bool b) =>
			{
				_onResponce(b, info, err);
			},
			new NetTask.GameDataType[]{NetTask.GameDataType.ProgressStatus_TurtleRace}
		);
	}

	//==============================================================================
	/**
	 * バー支払い済みチェック
	 */
	//==============================================================================
	public static IEnumerator	CheckBarReward(Action<Net.BarStoredAction.ResponseParam_check_rewards> _onResponce)
	{
		// The initial object is replaced by whatever the parser returns, null included, and the
		// callback receives it unchanged; s_NetError is not written.
		Net.BarStoredAction.ResponseParam_check_rewards res = new Net.BarStoredAction.ResponseParam_check_rewards();

		Net.BarStoredAction.RequestParam_check_rewards	req = new Net.BarStoredAction.RequestParam_check_rewards();
		int task_id = NetTask.Regist(Net.ActionApi.BarStored_check_rewards(req));

		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		res = Net.ActionApi.BarStored_check_rewardsResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);


		if(_onResponce != null)
		{
			_onResponce(res);
		}

		yield break;
	}

	//==============================================================================
	/**
	 * PlayerDataにセットしているBarRewardを更新
	 */
	//==============================================================================
	public static IEnumerator UpdateBarReward()
	{
		Net.BarStoredAction.ResponseParam_check_rewards	res = null;
		Net.BarStoredAction.HireExpInfo info = new Net.BarStoredAction.HireExpInfo();

		// CheckBarReward is run inline by calling MoveNext until it ends, yielding once per step.
		IEnumerator itr = CheckBarReward((Net.BarStoredAction.ResponseParam_check_rewards _res) =>
		{
			res = _res;
		});

		while(itr.MoveNext())
		{
			yield return null;
		}

		// Existing rewards are copied to PlayerData. An empty state is acknowledged with a
		// receive_rewards request whose result is not read, and the default info is stored; a
		// failed check also stores the default info.
		if( res != null && res.is_ok == true && res.info.IsExist == true )
		{
			Debug.Log("*** BarReward is Exist Status. Set to PlayerData.");
			info = res.info;
		}
		else if( res != null && res.is_ok == true && res.info.IsEmpty == true )
		{
			// Emptyだったら、Emptyで受け取ってからリセットを要求する
			Debug.Log("*** BarReward is Empty Status. Request Receive and Reset.");
			Net.BarStoredAction.RequestParam_receive_rewards	req_receive = new Net.BarStoredAction.RequestParam_receive_rewards();
			
			int task_id = NetTask.Regist(Net.ActionApi.BarStored_receive_rewards(req_receive));
			while(NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			NetTask.Unregist(task_id);
		}

		PlayDataManager.PlayerData.BarReward = info;
	}

	//==============================================================================
	/**
	 * バーの報酬を受け取っているかどうか
	 */
	//==============================================================================
	static public bool IsBarRewardExist()
	{
		// On one specific map with one local bit flag still clear, this reports no reward whatever
		// BarReward holds; otherwise it returns BarReward.IsExist.
		if(	PlayDataManager.PlayerData.CurMapID == 1010100 &&
			PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(0x893366A2) == false)
		{
			return false;
		}

		return PlayDataManager.PlayerData.BarReward.IsExist;
	}

	//======================================================================
	/**
	 * クエスト受注受信
	 */
	//==============================================================================
	public static IEnumerator		QuestReceive(Net.QuestStoredAction.RequestParam_quest_receive _request, System.Action<bool> _onResponce)
	{
		// Wraps SendCoroutineBase and drives it to the end itself, yielding once per step, so
		// callers get an ordinary coroutine.
		IEnumerator		itr = SendCoroutineBase<Net.QuestStoredAction.RequestParam_quest_receive, Net.QuestStoredAction.ResponseParam_quest_receive>
		(
			()=>
			{
				return _request;
			},
			(Net.QuestStoredAction.ResponseParam_quest_receive _responce)=>
			{

			},
			Net.ActionApi.QuestStored_quest_receive,
			Net.ActionApi.QuestStored_quest_receiveResponse,
			_onResponce
		);
		while(itr.MoveNext())
		{
			yield return null;
		}
	}

	//==============================================================================
	/**
	 * クエスト状態取得＆反映
	 */
	//==============================================================================
	public static IEnumerator		QuestReceiveUpdate( Net.QuestStoredAction.RequestParam_quest_receive _request_r, Net.QuestStoredAction.RequestParam_quest_update[] _request_u, System.Action<bool> _onResponce)
	{
		bool is_ok = true;
		bool is_end_r = false;
		// Runs the receive first and the updates only if it succeeded; each stage's result is
		// AND-ed into is_ok, and the loops end on the stage callbacks rather than on MoveNext
		// returning false.
		IEnumerator		itr_recieve = QuestReceive(_request_r, (bool x) => {is_ok &= x; is_end_r = true;});
		while(!is_end_r)
		{
			itr_recieve.MoveNext();
			yield return null;
		}

		if(is_ok == true)
		{
			bool is_end_u = false;
			IEnumerator		itr_update = QuestUpdate(_request_u, (bool x) => {is_ok &= x; is_end_u = true;});
			while(!is_end_u)
			{
				itr_update.MoveNext();
			yield return null;
		}
		}

		if(_onResponce != null)
		{
			_onResponce(is_ok);
		}
	}

	//==============================================================================
	/**
	 * クエスト更新
	 */
	//==============================================================================
	public static IEnumerator		QuestUpdate( Net.QuestStoredAction.RequestParam_quest_update[] _request, System.Action<bool> _onResponce)
	{
		// A null array reports false at once.
		if(_request == null)
		{
			if(_onResponce != null)
			{
				_onResponce(false);
			}
			yield break;
		}

		// クエストステータス
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name quest_status_request = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		// The current quest status is fetched first, because GnUtil.BuildQuestUpdateRequestParam
		// completes each update request from it.
		quest_status_request.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.quest_status;

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name responce = null;

		IEnumerator		itr_quest_status = SendCoroutineBase<Net.GameDataStoredAction.RequestParam_get_gamedata_by_name, Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name>
		(
			()=>
			{
				return quest_status_request;
			},
			(Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name _responce)=>
			{
				responce = _responce;
			},
			Net.ActionApi.GameDataStored_get_gamedata_by_name,
			Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse,
			null
		);
		while(itr_quest_status.MoveNext())
		{
			yield return null;
		}

		if (responce == null || !responce.is_ok)
		{
			if(_onResponce != null)
			{
				_onResponce(false);
			}
			yield break;
		}


		// クエスト状態更新
		bool is_ok = true;
		int req_idx = 0;
		int	req_num = _request.Length;

		int		end_cnt = 0;
		// One runner per request is created, but each runner's factory takes the next request
		// through req_idx++. Runners first run in index order in the loop below, so runner ii gets
		// request ii. An empty array gives req_num 0, and the loop ends at once reporting true.
		System.Collections.IEnumerator[]	itr_quest_update_list = new System.Collections.IEnumerator[_request.Length];
		for(int ii=0; ii<_request.Length; ++ii)
		{
			GnUtil.BuildQuestUpdateRequestParam(_request[ii], ref responce.quest_status);
			itr_quest_update_list[ii] =
			SendCoroutineBase<Net.QuestStoredAction.RequestParam_quest_update, Net.QuestStoredAction.ResponseParam_quest_update>
			(
				()=>
				{
					return ( _request != null && req_idx < req_num ) ? _request[req_idx++] : null;
				},
				(Net.QuestStoredAction.ResponseParam_quest_update _responce)=>
				{
				},
				Net.ActionApi.QuestStored_quest_update,
				Net.ActionApi.QuestStored_quest_updateResponse,
				(bool x)=>
				{
					is_ok &= x;
					end_cnt++;
				}
			);
		}

		// All runners advance once per frame so their requests are in flight together; MoveNext on
		// a finished runner does nothing. end_cnt counts completion callbacks, and the loop ends
		// once each runner has reported.
		while(true)
		{
			for(int ii=0; ii<req_num; ++ii)
			{
				itr_quest_update_list[ii].MoveNext();
			}
			if(end_cnt >= req_num)
			{
				break;
			}
			yield return null;
		}

		if(_onResponce != null)
		{
			_onResponce(is_ok);
		}
	}

	//==============================================================================
	/**
	 * クエスト更新
	 */
	//==============================================================================
	public static IEnumerator		QuestUpdate( Net.QuestStoredAction.RequestParam_quest_phase_update[] _request, System.Action<bool> _onResponce)
	{
		if(_request == null)
		{
			if(_onResponce != null)
			{
				_onResponce(false);
			}
			yield break;
		}

		// クエスト状態更新
		bool is_ok = true;
		int req_idx = 0;
		int	req_num = _request.Length;

		int		end_cnt = 0;
		// Same concurrent runner scheme as the other QuestUpdate overload, without the
		// quest-status fetch.
		System.Collections.IEnumerator[]	itr_quest_update_list = new System.Collections.IEnumerator[req_num];
		for(int ii=0; ii<_request.Length; ++ii)
		{
			itr_quest_update_list[ii] =
			SendCoroutineBase<Net.QuestStoredAction.RequestParam_quest_phase_update, Net.QuestStoredAction.ResponseParam_quest_phase_update>
			(
				()=>
				{
					return ( _request != null && req_idx < req_num ) ? _request[req_idx++] : null;
				},
				(Net.QuestStoredAction.ResponseParam_quest_phase_update _responce)=>
				{
				},
				Net.ActionApi.QuestStored_quest_phase_update,
				Net.ActionApi.QuestStored_quest_phase_updateResponse,
				(bool x)=>
				{
					is_ok &= x;
					end_cnt++;
				}
			);
		}

		while(true)
		{
			for(int ii=0; ii<req_num; ++ii)
			{
				itr_quest_update_list[ii].MoveNext();
			}
			if(end_cnt >= req_num)
			{
				break;
			}
			yield return null;
		}

		if(_onResponce != null)
		{
			_onResponce(is_ok);
		}
	}

	//==============================================================================
	/**
	 * クエスト受注解除
	 */
	//==============================================================================
	public static IEnumerator		QuestComplete(GDSQuestConfig.QuestBase _quest, Net.QuestStoredAction.RequestParam_quest_complete _request, uint _map_id, Action<bool> _onResponce)
	{
		// Gold is always resynced with completion; PouchEquipment is added when any reward is an
		// equipment item.
		NetTask.GameDataType[] sync_game_data = null;

		bool sync_pouch_eq = IsSyncEquipPouchAtComplete(_quest);
		if( sync_pouch_eq == true )
		{
			sync_game_data = new NetTask.GameDataType[]{NetTask.GameDataType.Gold, NetTask.GameDataType.PouchEquipment};
		}
		else
		{
			sync_game_data = new NetTask.GameDataType[]{NetTask.GameDataType.Gold};
		}

		// 納品クエストの場合、 クリア受理前に持ち物から削除リクエストする
		IEnumerator itr_dlete_item = null;
		bool is_delete_item = false;
		bool is_end_dlt = false;
		// For delivery quests, the first entry with a positive used count that is not an important
		// item triggers one delete request covering all entries. The coroutine is only created
		// here, the local delivery record is cleared at once, and the sync list moves from the
		// completion request to the delete request.
		if( _quest.IsDeliveryQuest == true )
		{
			GDDQuestStatus.DeliveryItemInfo[] dlv_info = PlayDataManager.QuestStatus.GetDeliveryItem(_quest.id);
			if( dlv_info != null )
			{
				foreach( var dlv in dlv_info )
				{
					if( dlv != null && dlv.GetUseSum() > 0 && ( GDSItemConfig.GetCategory(dlv.m_item_id) != GDSItemConfig.CATEGORY.IMPORTANT )) // 大事なものは削除リクエストはしない、そもそも削除できないものなのでリクエストしても無駄。サーバー側がマイナスのエラー
					{
						itr_dlete_item = DeleteDeliveryItemCoroutine( dlv_info, sync_game_data, (bool x) => { is_end_dlt = true;} );
						PlayDataManager.QuestStatus.ClearDeliveryItem(_quest.id);
						is_delete_item = true;	
						break;
					}
				}
			}
		}

		// クリア受理
		bool	is_ok = false;
		bool is_end_cmp = false;
		IEnumerator	itr_cmp = SendCoroutineBase
		<Net.QuestStoredAction.RequestParam_quest_complete, Net.QuestStoredAction.ResponseParam_quest_complete>
		(
			()=>
			{
				return _request;
			},
			(Net.QuestStoredAction.ResponseParam_quest_complete _responce)=>
			{
				// is_ok becomes true only here, and this callback runs only for a successful
				// response.
				is_ok = _responce.is_ok;

				if( is_ok == true )
				{
					uint		map_id			= _map_id;
					int			pop_exp			= _responce.town_data.reputation_exp;	// 経験値	  は (町単位の)取得場所経験値
					int			pop_lv			= _responce.town_data.reputation_level;	// 現在の発見レベルは (町単位の)取得場所経験値レベル
					int			fame_exp		= _responce.fame_status.exp;			// 名声経験値
					int			fame_lv			= _responce.fame_status.level;			// 名声経験値レベル
					MenuBattleResult.ResultInfo ret = new MenuBattleResult.ResultInfo();
					ret.SetFameResult(map_id, pop_exp, pop_lv, fame_exp, fame_lv);
					Debug.Log(	"map_id " + map_id + "/" +
								"pop_exp " + pop_exp + "/" +
								"pop_lv " + pop_lv + "/" +
								"fame_exp " + fame_exp + "/" +
								"fame_lv " + fame_lv);
			
					// Fame and location experience are added locally only when the parsed result
					// is valid.
					if(ret.IsValidFameResult())
					{
						PlayDataManager.QuestStatus.SetQuestResult(ret);
					
						// 名声経験値にローカルで加算
						PlayDataManager.PlayerData.PlayerStatus.AddFameExp(0/* 職業はいらない */, (uint)ret.get_exp);
						
						// 名声取得場所経験値にローカルで加算
						PlayDataManager.PlayerData.AddPoplarExp(map_id, (uint)ret.get_pop_exp);
					}
				}
			},
			Net.ActionApi.QuestStored_quest_complete,
			Net.ActionApi.QuestStored_quest_completeResponse,
			(bool x)=>{is_end_cmp = true; _onResponce(x);},
			is_delete_item == false ? sync_game_data : null
		);
		// The completion runner is stepped until its final callback sets is_end_cmp; _onResponce
		// is called there without a null check.
		while(!is_end_cmp)
		{
			itr_cmp.MoveNext();
			yield return null;
		}
		// A failed completion hands over to ReturnToTitle, whose loop never ends, so nothing after
		// this runs.
		if(!is_ok)
		{
			IEnumerator itr_rtn = ReturnToTitle();
			while(true)
			{
				itr_rtn.MoveNext();
				yield return null;
			}
		}

		// 納品クエスト削除通信
		if( itr_dlete_item != null && is_ok == true )
		{
			// The delete request runs only after a successful completion and is stepped until its
			// callback fires.
			while(!is_end_dlt)
			{
				itr_dlete_item.MoveNext();
				yield return null;
			}
		}
	}

	/// <summary>
	/// クエスト完了時に装備ポーチの同期が必要か判定
	/// </summary>
	public static bool IsSyncEquipPouchAtComplete(GDSQuestConfig.QuestBase _quest)
	{
		// True when at least one reward is an item reward whose id is equipment; later rewards
		// cannot turn a true result back to false.
		bool ret = false;
		int reward_num = _quest.GetRewardNum();
		for(int ii=0; ii<reward_num; ++ii)
		{
			GDSQuestConfig.Reward reward = _quest.GetReward(ii);
			if(reward != null && reward.type == GDSQuestConfig.REWARD_TYPE.ITEM && GDSItemConfig.IsEquip( reward.item_id ) == true)
			{
				ret = true;
			}
		}
		return ret;
	}

	//納品クエストで渡したアイテムを削除させる通信
	public static IEnumerator DeleteDeliveryItemCoroutine(GDDQuestStatus.DeliveryItemInfo[] _dvl_info, NetTask.GameDataType[] _sync_game_data, Action<bool> _on_end )
	{
		Net.ItemStoredAction.RequestParam_delete_item req = new Net.ItemStoredAction.RequestParam_delete_item();
		// The modify info is built from all delivery entries, and the given sync list is
		// registered with the delete.
		GnUtil.SetupItemModifyInfo(ref req.item_modify_info, _dvl_info);

		int task_id = NetTask.Regist(Net.ActionApi.ItemStored_delete_item(req), _sync_game_data);
		while (NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ItemStoredAction.ResponseParam_delete_item res = Net.ActionApi.ItemStored_delete_itemResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		if(_on_end != null) _on_end(res.is_ok);
		
		s_NetError = ( res != null && res.is_ok == true ) ? NET_ERROR.NONE : NET_ERROR.ERROR;
		if( s_NetError != NET_ERROR.NONE )
		{
			yield break;
		}

		yield break;
	}

	//==============================================================================
	/**
	 * クエスト状態同期
	 */
	//==============================================================================
	public static int		SyncQuestStatus(uint[] _quest_list)
	{
		Net.ActionTask	net_task = new Net.ActionTask();
		// Registers a quest-status field fetch for the given quest ids and returns the task id
		// without waiting; the caller polls and unregisters it.
		NetTaskData.SetTaskQuestStatus_GetField(net_task, _quest_list, true);
		return NetTask.Regist(net_task);
	}

	//==============================================================================
	/**
     * 逃げる通信を登録 : 汎用
     *
     * @param _location_id エンカウント場所ID
     * @param _is_dungeon  ダンジョンならtrue
     */
	//==============================================================================
	public static IEnumerator RequestEscapeToNetwork(
	    uint                                _location_id, 
        bool                                _is_dungeon, 
        Net.BattleEncounterStoredAction.RequestParam_battle_result.ItemUseInfo[] _use_items, 
        System.Action<Net.BattleEncounterDefeatStoredAction.ResponseParam_battle_escape>  _callBack,
        bool                                _is_mimic, 
        int                                 _retry_num,
        int                                 _obj_id,
        bool                                _is_error = false)
    {
        // Builds the escape request from the location, dungeon state and party, puts any retry
        // defeats ahead of it in one ActionTask, and resyncs all pouches and CardStatus.
        Net.ActionTask net_task = new Net.ActionTask();
        Net.BattleEncounterDefeatStoredAction.RequestParam_battle_escape request_param = new Net.BattleEncounterDefeatStoredAction.RequestParam_battle_escape();

        {
            // Map and area codes are both derived from the same location id by DataUtil.
            request_param.map_cd    = Net.ApiCommonData.DataUtil.ToMapCode((int)_location_id);
            request_param.area_cd   = Net.ApiCommonData.DataUtil.ToAreaCode((int)_location_id);

            if(_is_dungeon)
            {
                DungeonState dungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;

                // Inside a den the kind is Den, DenBoss when the current point is a boss
                // encounter, and TreasureBox for mimics, which overrides both; the den's object
                // key goes with it.
                if( PlayDataManager.DungeonStatus.DungeonHaunt.IsEnable == true ) 
                {
                    request_param.event_kind = Net.ApiCommonData.EncountEventType.Den;

                    DungeonState dungeonState_t = PlayDataManager.DungeonStatus.CurrentDungeonState;
                    if( (int)dungeonState_t.CurrentPoint.Encount == (int)DungeonEncountType.BossEncount )
                    {
                        request_param.event_kind = Net.ApiCommonData.EncountEventType.DenBoss;
                    }
                    
                    // ミミック系のみ
                    if( _is_mimic == true )
                    {
                        request_param.event_kind = Net.ApiCommonData.EncountEventType.TreasureBox;
                    }

                    request_param.object_id = (int)PlayDataManager.DungeonStatus.DungeonHaunt.ObjKey;
                }
                else
                {
                    request_param.event_kind = Net.ApiCommonData.EncountEventType.Normal;

                    DungeonState dungeonState_t = PlayDataManager.DungeonStatus.CurrentDungeonState;
                    // Outside a den, a boss encounter's kind follows the course type: Boss gives
                    // RankBoss, Gold gives GoldBoss, anything else GrandBoss. A mimic again
                    // overrides.
                    if( (int)dungeonState_t.CurrentPoint.Encount == (int)DungeonEncountType.BossEncount )
                    {
                        if( (int)dungeonState_t.CurrentCourse.CourseType == (int)DungeonCourseType.Boss ) // ランクボス
                        {
                            request_param.event_kind = Net.ApiCommonData.EncountEventType.RankBoss;
                        }
                        else if( (int)dungeonState_t.CurrentCourse.CourseType == (int)DungeonCourseType.Gold ) // ゴールドボス
                        {
                            request_param.event_kind = Net.ApiCommonData.EncountEventType.GoldBoss;
                        }
                        else // ルートボス
                        {
                            request_param.event_kind = Net.ApiCommonData.EncountEventType.GrandBoss;
                        }
                    }
                    
                    // ミミック系のみ
                    if( _is_mimic == true )
                    {
                        request_param.event_kind = Net.ApiCommonData.EncountEventType.TreasureBox;
                    }
                }


			    // Floors are one-based: place index 0 is sent as floor 1.
			    request_param.floor = dungeonState.CurrentCourse.GetPlaceIndex(dungeonState.CurrentPointId) + 1;
			}
			else
			{
                request_param.event_kind = Net.ApiCommonData.EncountEventType.Normal;
			
				if( _is_mimic == true )
				{
                	request_param.event_kind = Net.ApiCommonData.EncountEventType.TreasureBox;
				}
			}

            // 通信エラーが発生している場合は0を送信する
            if( _is_error == false )
            {
                // When _is_error is true none of these fields are filled in, so the request
                // carries only location and event data.
                GDDPlayerData playerData = PlayDataManager.PlayerData;
                GDDCharaStatus[] partyStatus = playerData.PartyStatus;

                request_param.hp = playerData.PlayerStatus.NowHp;                                                           // 主人公HP
                request_param.mp = playerData.PlayerStatus.NowMp;                                                           // 主人公MP
                // fellows has one slot per party member, but the loop starts at 1, so slot 0 keeps
                // its defaults and the leader's values go in hp and mp.
                request_param.fellows = new Net.BattleEncounterDefeatStoredAction.Fellows[playerData.PartyNum];             // 仲間情報
                if(partyStatus.Length > 1)
                {
                    for(int i = 1; i < request_param.fellows.Length; i++)
                    {
                        request_param.fellows[i].player_id = playerData.PartyStatus[i].PlayerID;                            // 仲間プレイヤーID
                        request_param.fellows[i].hp = playerData.PartyStatus[i].NowHp;                                      // 仲間残りHP
                        request_param.fellows[i].max_hp = playerData.PartyStatus[i].MaxHp;                                  // 仲間MAXHP
                        request_param.fellows[i].mp = playerData.PartyStatus[i].NowMp;                                      // 仲間残りMP
                        request_param.fellows[i].max_mp = playerData.PartyStatus[i].MaxMp;                                  // 仲間MAXMP
                    }
                }

                // 消費アイテム
                if( _use_items != null && _use_items.Length > 0 )
                {
                    request_param.use_items = new Net.BattleEncounterDefeatStoredAction.RequestParam_battle_escape.ItemUseInfo[_use_items.Length];
                    for( int i = 0; i < _use_items.Length; ++i )
                    {
					    request_param.use_items[i].item_id = _use_items[i].item_id;
					    request_param.use_items[i].use_num = _use_items[i].use_num;
                    }
                }

                // ルーレット情報などの取得に割り込ませる
                Net.BattleEncounterStoredAction.RequestParam_battle_result result_info = BattleManager.GetResultInfoForNetwork();
                // Roulette and thrown-gold values are copied field by field from the battle
                // manager's result info, so the escape carries the same data as a battle result.
                request_param.throw_gold = result_info.throw_gold;
                request_param.roulette_normal.enemy_cd = result_info.roulette_normal.enemy_cd;
                request_param.roulette_normal.enemy_level = result_info.roulette_normal.enemy_level;
                request_param.roulette_normal.coin_pattern = result_info.roulette_normal.coin_pattern;
                request_param.roulette_normal.action = result_info.roulette_normal.action;
                request_param.roulette_normal.touch_count = result_info.roulette_normal.touch_count;
                request_param.roulette_cookie.enemy_cd = result_info.roulette_cookie.enemy_cd;
                request_param.roulette_cookie.enemy_level = result_info.roulette_cookie.enemy_level;
                request_param.roulette_cookie.coin_pattern = result_info.roulette_cookie.coin_pattern;
                request_param.roulette_cookie.action = result_info.roulette_cookie.action;
                request_param.roulette_cookie.touch_count = result_info.roulette_cookie.touch_count;
                request_param.is_use_cookie = result_info.is_use_cookie;
            }
        }

        // リトライ情報の登録
        if(_retry_num > 0)
        {
            // Retry defeats are added before the escape itself, so they come first in the task.
            RegistRequestRetry(_retry_num, _obj_id, ref net_task);
        }

        net_task.Add(Net.ActionApi.BattleEncounterDefeatStored_battle_escape(request_param));

        int task_id = NetTask.Regist(net_task, new NetTask.GameDataType[]{NetTask.GameDataType.PouchAll, NetTask.GameDataType.CardStatus});
        while(NetTask.IsDone(task_id) == false)
        {
            yield return null;
        }

        Net.BattleEncounterDefeatStoredAction.ResponseParam_battle_escape response = Net.ActionApi.BattleEncounterDefeatStored_battle_escapeResponse(NetTask.GetResult(task_id));
        
        if(_callBack != null)
        {
			// For error codes 180 and 181 the leader's HP and MP are set to 10 before the
			// callback; this happens only when a callback was given.
			if( (int)response.error_code == 180 || (int)response.error_code == 181 )
			{
				GDDCharaStatus status = PlayDataManager.PlayerData.PartyStatus[0];
							status.NowHp = 10;
							status.NowMp = 10;
			}
            _callBack(response);
        }

        NetTask.Unregist(task_id);
    }

	//==============================================================================
	/**
	 * 逃げる通信を登録 : エンカウント情報から
	 */
	//==============================================================================
	public static int RegistEscapeInfo(Net.ApiCommonData.BattleEncounterInfo _info)
	{
		// Returns 0 without registering anything when the player has already escaped on this
		// floor; otherwise returns the task id from NetTask.Regist for the caller to wait on.
		if( PlayDataManager.PlayerData.IsNowFloorEscapeBtl == true )
		{
			return 0;
		}

		Net.BattleEncounterDefeatStoredAction.RequestParam_battle_escape request_param = new Net.BattleEncounterDefeatStoredAction.RequestParam_battle_escape();
		int location_id = (int)PlayDataManager.PlayerData.CurMapID;
		request_param.map_cd	= Net.ApiCommonData.DataUtil.ToMapCode(location_id);
		request_param.area_cd	= Net.ApiCommonData.DataUtil.ToAreaCode(location_id);

		// ミミック系の敵か
		bool is_mimic = false;
		// Integer division keeps the leading digits of the first enemy's code: 20201234 / 10000 =
		// 2020 counts as a mimic.
		if( _info.enemy_group != null && _info.enemy_group[0].enemy_cd / 10000 == 2020 )
		{
			is_mimic = true;
		}

		GDSMapConfig.MAP_TYPE map_type = GDSMapConfig.GetMapType(PlayDataManager.PlayerData.CurMapID);
		if( PlayDataManager.DungeonStatus.DungeonHaunt.IsEnable == true )
		{
			DungeonState dungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;
			int floor = dungeonState.CurrentCourse.GetPlaceIndex(dungeonState.CurrentPointId) + 1;
			request_param.floor = floor;
			request_param.event_kind = Net.ApiCommonData.EncountEventType.Den;
			// The last floor is PointList.Length - 1: with 6 points, floor 5 is the boss floor.
			if( floor == dungeonState.CurrentCourse.PointList.Length - 1 )
			{
				request_param.event_kind = Net.ApiCommonData.EncountEventType.DenBoss;
			}
			request_param.object_id = (int)PlayDataManager.DungeonStatus.DungeonHaunt.ObjKey;
		}
		else if( map_type == GDSMapConfig.MAP_TYPE.DUNGEON || map_type == GDSMapConfig.MAP_TYPE.STORY_HAUNT )
		{
			DungeonState dungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;
			int floor = dungeonState.CurrentCourse.GetPlaceIndex(dungeonState.CurrentPointId) + 1;
			request_param.floor = floor;
			request_param.event_kind = Net.ApiCommonData.EncountEventType.Normal;
			if( floor == dungeonState.CurrentCourse.PointList.Length - 1 )
			{
				if( (int)dungeonState.CurrentCourse.CourseType == (int)DungeonCourseType.Boss ) // ランクボス
				{
					request_param.event_kind = Net.ApiCommonData.EncountEventType.RankBoss;
				}
				else if( (int)dungeonState.CurrentCourse.CourseType == (int)DungeonCourseType.Gold ) // ゴールドボス
				{
					request_param.event_kind = Net.ApiCommonData.EncountEventType.GoldBoss;
				}
				else // ルートボス
				{
					request_param.event_kind = Net.ApiCommonData.EncountEventType.GrandBoss;
				}
			}
		}
		else
		{
			request_param.event_kind = Net.ApiCommonData.EncountEventType.Normal;
		}

		if( is_mimic == true )
		{
			request_param.event_kind = Net.ApiCommonData.EncountEventType.TreasureBox;
		}

		// 主人公
		GDDCharaStatus leader = PlayDataManager.PlayerData.PartyStatus[0];
		// The leader's HP and MP come from GetHp and GetMp with the same flags used for the
		// fellows below.
		request_param.hp = leader.GetHp(true, false, false, false);
		request_param.mp = leader.GetMp(true, false, false, false);

		// 仲間情報
		if( PlayDataManager.PlayerData.PartyNum > 1 )
		{
			// As in RequestEscapeToNetwork, slot 0 of fellows keeps its defaults; a lone leader
			// sends no fellows array.
			request_param.fellows = new Net.BattleEncounterDefeatStoredAction.Fellows[PlayDataManager.PlayerData.PartyNum];
			for(int i = 1; i < PlayDataManager.PlayerData.PartyNum; i++)
			{
				GDDCharaStatus fellow = PlayDataManager.PlayerData.PartyStatus[i];
				request_param.fellows[i].player_id	= fellow.PlayerID;
				request_param.fellows[i].hp			= fellow.GetHp(true, false, false, false);
				request_param.fellows[i].mp			= fellow.GetMp(true, false, false, false);
				request_param.fellows[i].max_hp		= fellow.MaxHp;
				request_param.fellows[i].max_mp		= fellow.MaxMp;
			}
		}

		// Both one-shot flags are set right before this Regist.
		NetTask.NoAssetCheckOnce = true;
		NetTask.NoSaveSyncFlag = true;
		return NetTask.Regist(Net.ActionApi.BattleEncounterDefeatStored_battle_escape(request_param));
	}

	//==============================================================================
	/**
	 * 戦闘結果の通信登録
	 *
	 * @param _retry_num リトライの要求を投げる回数
	 */
	//==============================================================================
	public static IEnumerator RequestBattleResultToNetwork(
		Net.BattleEncounterStoredAction.RequestParam_battle_result	_result_info,
		int															_retry_num,
		int															_obj_id,
		System.Action<Net.BattleEncounterStoredAction.ResponseParam_battle_result>	_callBack)
	{
		// Retries go first, then the battle result, in one task that resyncs pouches with
		// important items, charge items and CardStatus.
		Net.ActionTask net_task = new Net.ActionTask();

		// リトライ情報の登録
		if(_retry_num > 0)
		{
			RegistRequestRetry(_retry_num, _obj_id, ref net_task);
		}

		net_task.Add(Net.ActionApi.BattleEncounterStored_battle_result(_result_info));

		int task_id = NetTask.Regist(net_task, new NetTask.GameDataType[]{NetTask.GameDataType.PouchAll_Important, NetTask.GameDataType.ChargeItem, NetTask.GameDataType.CardStatus});
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.BattleEncounterStoredAction.ResponseParam_battle_result response = Net.ActionApi.BattleEncounterStored_battle_resultResponse(NetTask.GetResult(task_id));

		if(_callBack != null)
		{
			// The same 180/181 adjustment as for escapes, again only when a callback was given.
			if( (int)response.error_code == 180 || (int)response.error_code == 181 )
			{
				GDDCharaStatus status = PlayDataManager.PlayerData.PartyStatus[0];
				status.NowHp = 10;
				status.NowMp = 10;
			}
			_callBack(response);
		}

		NetTask.Unregist(task_id);
	}

	//==============================================================================
    /**
     * 戦闘敗北でエラーの通信登録
     *
     * @param _location_id エンカウント場所ID
     */
    //==============================================================================
    // 通常の敗北(エラーではない場合)
    public static IEnumerator RequestDefeat(
        bool                                _is_retry,
        int                                 _retry_num,
        Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat.ItemUseInfo[] _use_items,
        System.Action<Net.BattleEncounterDefeatStoredAction.ResponseParam_battle_defeat>  _callBack,
        int                                 _obj_id = 0)
    {
        // With _is_retry only CardStatus is resynced; a final defeat also resyncs all pouches and
        // Gold.
        Net.ActionTask net_task = new Net.ActionTask();

        {
            Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat request_param = new Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat();

            request_param.is_continue = _is_retry;                       // リトライかどうか
            request_param.object_id = _obj_id;                           // オブジェクトID
            request_param.use_items = _use_items;                               // 消費アイテム情報

            // ルーレット情報などの取得に割り込ませる
            Net.BattleEncounterStoredAction.RequestParam_battle_result result_info = BattleManager.GetResultInfoForNetwork();
            // Roulette data is copied field by field, as in the escape request.
            request_param.throw_gold = result_info.throw_gold;
            request_param.roulette_normal.enemy_cd = result_info.roulette_normal.enemy_cd;
            request_param.roulette_normal.enemy_level = result_info.roulette_normal.enemy_level;
            request_param.roulette_normal.coin_pattern = result_info.roulette_normal.coin_pattern;
            request_param.roulette_normal.action = result_info.roulette_normal.action;
            request_param.roulette_normal.touch_count = result_info.roulette_normal.touch_count;
            request_param.roulette_cookie.enemy_cd = result_info.roulette_cookie.enemy_cd;
            request_param.roulette_cookie.enemy_level = result_info.roulette_cookie.enemy_level;
            request_param.roulette_cookie.coin_pattern = result_info.roulette_cookie.coin_pattern;
            request_param.roulette_cookie.action = result_info.roulette_cookie.action;
            request_param.roulette_cookie.touch_count = result_info.roulette_cookie.touch_count;
            request_param.is_use_cookie = result_info.is_use_cookie;
        
            // リトライ情報の登録
            if(_retry_num > 0)
            {
                // Any extra retries are added before the defeat request itself.
                RegistRequestRetry(_retry_num, _obj_id, ref net_task);
            }

			net_task.Add(Net.ActionApi.BattleEncounterDefeatStored_battle_defeat(request_param));
        }
        
        int task_id = NetTask.Regist(net_task, _is_retry == true ? new NetTask.GameDataType[]{NetTask.GameDataType.CardStatus} : new NetTask.GameDataType[]{NetTask.GameDataType.PouchAll, NetTask.GameDataType.Gold, NetTask.GameDataType.CardStatus});
        while(NetTask.IsDone(task_id) == false)
        {
            yield return null;
        }

        Net.BattleEncounterDefeatStoredAction.ResponseParam_battle_defeat response_defeat = Net.ActionApi.BattleEncounterDefeatStored_battle_defeatResponse(NetTask.GetResult(task_id));
        if(_callBack != null)
        {
            _callBack(response_defeat);
        }

        NetTask.Unregist(task_id);
    }
    
	//==============================================================================
    /**
     * 戦闘敗北の通信登録(リトライ)
     *
     * @param _retry_num リトライの要求を投げる回数
     */
    //==============================================================================
    public static IEnumerator RequestRetry(
        int                                 _retry_num,
        System.Action<Net.BattleEncounterDefeatStoredAction.ResponseParam_battle_defeat>  _callBack,
        int                                 _obj_id = 0)
    {
        Net.ActionTask net_task = new Net.ActionTask();

        // リトライの送信
        {
            Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat request_param = new Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat();

            request_param.is_continue = true;                       // リトライかどうか
            request_param.object_id = _obj_id;                             // オブジェクトID(エンカウント時は0固定)
            request_param.use_items = null;                               // 消費アイテム情報

            // Adds _retry_num copies of one continue request; 0 leaves the task empty.
            int count = 0;
			while( count < _retry_num )
			{
				net_task.Add(Net.ActionApi.BattleEncounterDefeatStored_battle_defeat(request_param));
				count++;
			}
        }

        // リトライは全てOKで返却されるためResponを一つだけ返せば良い
        int task_id = NetTask.Regist(net_task, new NetTask.GameDataType[]{NetTask.GameDataType.CardStatus});
        while(NetTask.IsDone(task_id) == false)
        {
            yield return null;
        }


        Net.BattleEncounterDefeatStoredAction.ResponseParam_battle_defeat response_defeat = Net.ActionApi.BattleEncounterDefeatStored_battle_defeatResponse(NetTask.GetResult(task_id));
        
        if(_callBack != null)
        {
            _callBack(response_defeat);
        }

        NetTask.Unregist(task_id);
    }

	//==============================================================================
    /**
     * 戦闘敗北の通信登録(リトライ)
     *
     * @param _retry_num 登録する回数
     */
    //==============================================================================
	public static void RegistRequestRetry(
		int 				_retry_num,
		int					_obj_id,
		ref Net.ActionTask	_net_task )
	{
		// The same request object is added _retry_num times, so every entry carries the same
		// object id; a count of 0 or less adds nothing.
		Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat request_param = new Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat();

		request_param.is_continue	= true;		// リトライかどうか
		request_param.object_id	  	= _obj_id;	// オブジェクトID(エンカウント時は0固定)
		request_param.use_items 	= null;		// 消費アイテム情報

		for( int i = 0; i < _retry_num; ++i )
		{
			_net_task.Add( Net.ActionApi.BattleEncounterDefeatStored_battle_defeat(request_param) );
		}
	}

	//==============================================================================
    /**
     * 通信　所持金などのアクター情報の取得
     *
     * @param _callBack 通信終了時に呼び出されるコールバック
     */
    //==============================================================================
    public static IEnumerator RequestMoneyInfo(System.Action<Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name>  _callBack)
	{
        // Fetches the gold game data and passes the parsed response, which may be null or failed,
        // to the callback unchecked; s_NetError is not written.
        Net.ActionTask net_task = new Net.ActionTask();
        Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_prm = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();

        {
            request_prm.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.gold;
        }

        int task_id = NetTask.Regist(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_prm));
        while(NetTask.IsDone(task_id) == false)
        {
            yield return null;
        }

        Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name result_info = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(NetTask.GetResult(task_id));

        if(_callBack != null)
        {
            _callBack(result_info);
        }
	
        NetTask.Unregist(task_id);
    }

    //==============================================================================
    /**
     * 通信　エンカウント情報を取得
     *
     * @param _location_id エンカウント場所ID
     * @param _eve_type    エンカウント種別
     * @param _callBackResponce 通信が成功した時に呼び出されるコールバック
     * @param _callBack    通信終了時に呼び出されるコールバック
     */
    //==============================================================================
	public static IEnumerator	RequestEncountInfo(int _location_id, Net.ApiCommonData.EncountEventType _eve_type, System.Action<Net.BattleEncounterStoredAction.ResponseParam_battle_info> _callBackResponce, Action<bool, NetErrorCode.ErrorCode> _callBack)
	{
		// Shortcut with floor -1 and rank 0.
		return RequestEncountInfo(_location_id, -1, 0, _eve_type, _callBackResponce, _callBack);
	}
	
	//==============================================================================
    /**
     * 通信　エンカウント情報を取得
     *
     * @param _location_id エンカウント場所ID
     * @param _floor       現在の階数
     * @param _rank        現在のランク
     * @param _eve_type    エンカウント種別
     * @param _callBackResponce 通信が成功した時に呼び出されるコールバック
     * @param _callBack    通信終了時に呼び出されるコールバック
     */
    //==============================================================================
    public static IEnumerator	RequestEncountInfo(int _location_id, int _floor, int _rank, Net.ApiCommonData.EncountEventType _eve_type, System.Action<Net.BattleEncounterStoredAction.ResponseParam_battle_info> _callBackResponce, Action<bool, NetErrorCode.ErrorCode> _callBack, bool _is_no_show_error = false)
	{
		// Passes object id 0 and false for the last flag.
		return RequestEncountInfo( _location_id, _floor, _rank, 0, _eve_type, _callBackResponce, _callBack, false );
	}

	/// <summary>
	/// Not an iterator, so the re-lottery flag is read, cleared and saved at call time, before the
	/// request runs, and the request then asks for re-lottery once. Stamina and level-up progress
	/// are resynced, and NetTask's show-error argument is true only when _floor is 0.
	/// </summary>
	public static IEnumerator	RequestEncountInfo(int _location_id, int _floor, int _rank, int _obj_id, Net.ApiCommonData.EncountEventType _eve_type, System.Action<Net.BattleEncounterStoredAction.ResponseParam_battle_info> _callBackResponce, Action<bool, NetErrorCode.ErrorCode> _callBack, bool _is_no_show_error = false)
	{
		Debug.Log("Defaut Error Not Show:"+(_floor == 0));

		bool b_relottery = false;
		if(PlayDataManager.NetworkSystemData != null && PlayDataManager.NetworkSystemData.updatedAssetReBattle)
		{
			b_relottery = true;
			PlayDataManager.NetworkSystemData.updatedAssetReBattle = false;
			PlayDataManager.NetworkSystemData.Save();
		}

		return SendCoroutineBaseWithError
		<Net.BattleEncounterStoredAction.RequestParam_battle_info, Net.BattleEncounterStoredAction.ResponseParam_battle_info>
		(
			()=>
			{
				return new Net.BattleEncounterStoredAction.RequestParam_battle_info(){location_id = _location_id, floor = _floor, event_kind = _eve_type, world_shuffle_object_id = _obj_id, rank = _rank, relottery_battle_info = b_relottery };
			},
			_callBackResponce,
			Net.ActionApi.BattleEncounterStored_battle_info,
			Net.ActionApi.BattleEncounterStored_battle_infoResponse,
			_callBack,
			new NetTask.GameDataType[]{NetTask.GameDataType.Stamina, NetTask.GameDataType.ProgressStatus_LvupStatus},
			(_floor == 0)
		);
	}

	//==============================================================================
	/**
	 * ダンジョン中逃げた場合
	 */
	//==============================================================================
	public static IEnumerator	RequestEscapeBattleInDungeon(int _dungeon_id, int _rank, Net.ApiCommonData.DungeonType _eve_type, Action<bool> _callBack)
	{
		// Reports an escape inside a dungeon with its id, rank and type; the response body is
		// ignored.
		return SendCoroutineBase<
			Net.BattleStoredAction.RequestParam_escape_dungeon_battle,
			Net.BattleStoredAction.ResponseParam_escape_dungeon_battle>
		(
			()=>
			{
				return new Net.BattleStoredAction.RequestParam_escape_dungeon_battle()
				{
					dungeon_id	= _dungeon_id,
					rank		= _rank,
					type		= _eve_type
				};
			},
			(Net.BattleStoredAction.ResponseParam_escape_dungeon_battle x)=>
			{
			},
			Net.ActionApi.BattleStored_escape_dungeon_battle,
			Net.ActionApi.BattleStored_escape_dungeon_battleResponse,
			_callBack
		);
	}

    //==============================================================================
    /**
     * 通信  : エネミーハントの更新
     *
     * @param _enemy_hunt レスポンスされてきたエネミーハント情報
     * @param _callBack   通信終了時に呼び出されるコールバック
     */
    //==============================================================================
    public static IEnumerator	RequestClientContextEnemyHunt(Net.ApiCommonData.EnemyDefeatInfo[] _enemy_hunt, System.Action<Net.ClientContextStoredAction.ResponseParam_update_client_context> _callBack)
	{
        Net.ActionTask net_task = new Net.ActionTask();
		Net.ClientContextStoredAction.RequestParam_update_client_context request_prm = new Net.ClientContextStoredAction.RequestParam_update_client_context();

		{
            // 送信データのセット
            {
                // Only the EnemyDefeat part of the client context is overwritten, with the given
                // array.
                request_prm.overwrite_flag = Net.ApiCommonData.ClientContextDataType.EnemyDefeat;
                request_prm.client_context_data.enemy_defeat = _enemy_hunt;
            }
		}

        int task_id = NetTask.Regist(Net.ActionApi.ClientContextStored_update_client_context(request_prm));
        while(NetTask.IsDone(task_id) == false)
        {
            yield return null;
        }

        Net.ClientContextStoredAction.ResponseParam_update_client_context response = Net.ActionApi.ClientContextStored_update_client_contextResponse(NetTask.GetResult(task_id));
        if(_callBack != null)
        {
            _callBack(response);
        }
        NetTask.Unregist(task_id);
    }

    //==============================================================================
    /**
     * 通信　エンカウント情報を取得(ゲームマネージャーから)
     *
     * @param _callBack 通信終了時に呼び出されるコールバック
     */
    //==============================================================================
    public static IEnumerator	RequestProgressStatusBattleEncounterInfo(System.Action<Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name> _callBack)
    {
        Net.GameDataStoredAction.RequestParam_get_gamedata_by_name request_prm = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();

        {
            request_prm.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
        }


        // Progress status is fetched while important-item pouches, charge items and stamina are
        // resynced.
        int task_id = NetTask.Regist(Net.ActionApi.GameDataStored_get_gamedata_by_name(request_prm),new NetTask.GameDataType[]{NetTask.GameDataType.PouchAll_Important, NetTask.GameDataType.ChargeItem, NetTask.GameDataType.Stamina});
        while(NetTask.IsDone(task_id) == false)
        {
            yield return null;
        }

        Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name response = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(NetTask.GetResult(task_id));
        if(_callBack != null)
        {
            _callBack(response);
        }
        NetTask.Unregist(task_id);
    }

	//==============================================================================
	/**
	 * 通信　マウントに乗る
	 */
	//==============================================================================
	public static IEnumerator	RequestRideOnToNetwork(Action<Net.VehicleStoredAction.ResponseParam_ride_on> _callBack)
	{
		Net.ActionTask net_task = new Net.ActionTask();
		// The current MountItem is cast to int for item_cd.
		int task_id = NetTask.Regist(Net.ActionApi.VehicleStored_ride_on(new Net.VehicleStoredAction.RequestParam_ride_on(){item_cd = (int)PlayDataManager.PlayerData.MountItem}));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.VehicleStoredAction.ResponseParam_ride_on response = Net.ActionApi.VehicleStored_ride_onResponse(NetTask.GetResult(task_id));
		if(_callBack != null)
		{
			_callBack(response);
		}
		NetTask.Unregist(task_id);
	}

	//==============================================================================
	/**
	 * 通信　マウントを降りる
	 */
	//==============================================================================
	public static IEnumerator	RequestGetOffToNetwork(Action<Net.VehicleStoredAction.ResponseParam_get_off> _callBack)
	{
		Net.ActionTask net_task = new Net.ActionTask();
		int task_id = NetTask.Regist(Net.ActionApi.VehicleStored_get_off(new Net.VehicleStoredAction.RequestParam_get_off(){item_cd = (int)PlayDataManager.PlayerData.MountItem}));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.VehicleStoredAction.ResponseParam_get_off response = Net.ActionApi.VehicleStored_get_offResponse(NetTask.GetResult(task_id));
		if(_callBack != null)
		{
			_callBack(response);
		}
		NetTask.Unregist(task_id);
	}

	//==============================================================================
	/**
	 * 通信　マウント装備の変更
	 */
	//==============================================================================
	public static IEnumerator	RequestRideChangeToNetwork(Action<bool> _callBack)
	{
		Net.ActionTask net_task = new Net.ActionTask();
		Net.ClientContextStoredAction.RequestParam_update_client_context req = new Net.ClientContextStoredAction.RequestParam_update_client_context();
		req.overwrite_flag = Net.ApiCommonData.ClientContextDataType.Vehicle;
		// The vehicle code is the current MountItem zero-padded to nine digits.
		req.client_context_data.vehicle_info.vehicle_item_cd = PlayDataManager.PlayerData.MountItem.ToString("d9");

		int task_id = NetTask.Regist(Net.ActionApi.ClientContextStored_update_client_context(req));
		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}

		Net.ClientContextStoredAction.ResponseParam_update_client_context res = Net.ActionApi.ClientContextStored_update_client_contextResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

		if( _callBack != null )
		{
			_callBack(res.is_ok);
		}
	}

    //==============================================================================
    /**
     * 通信　ワールドシャッフルの更新
     *
     */
    //==============================================================================
	public static IEnumerator NetRequestWorldShuffleInfo(System.Action<Net.WorldShuffleStoredAction.ResponseParam_shuffle, Net.GrandBossStoredAction.ResponseParam_ticket_list> _callBack, bool need_ticket = false)
	{
		Debug.Log("RequestWorldShuffle!!!");

		Net.WorldShuffleStoredAction.RequestParam_shuffle		req_param = new Net.WorldShuffleStoredAction.RequestParam_shuffle();

		Net.WorldShuffleStoredAction.ResponseParam_shuffle	res_param = null;
		Net.ActionTask	task = new Net.ActionTask();
		// The shuffle and the optional ticket list share one task, each parsed in its own
		// callback; the ticket result stays null unless need_ticket is set, and _callBack is
		// called without a null check.
		task.Add(Net.ActionApi.WorldShuffleStored_shuffle(req_param),
								(Net.ActionResult res, System.Object y) =>
								{
									res_param = Net.ActionApi.WorldShuffleStored_shuffleResponse(res);
								});

		Net.GrandBossStoredAction.ResponseParam_ticket_list	res_param_ticket = null;
		if(need_ticket)
		{
			Net.GrandBossStoredAction.RequestParam_ticket_list	req_param_ticket = new Net.GrandBossStoredAction.RequestParam_ticket_list();
			task.Add(Net.ActionApi.GrandBossStored_ticket_list(req_param_ticket),
									(Net.ActionResult res, System.Object y) =>
									{
										res_param_ticket = Net.ActionApi.GrandBossStored_ticket_listResponse(res);
									});
		}

		int task_id = NetTask.Regist(task);

		while(NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}
		
		_callBack(res_param, res_param_ticket);

		NetTask.Unregist(task_id);
	}

	//==============================================================================
	/**
	 * ダイマスカイ回復ランク変更
	 */
	//==============================================================================
	public static IEnumerator SendChangeStoneLv(byte _rank, Action<bool> _onResponse)
	{
		// The rank byte is sent as given in the daimaskei_lv field; only the bool reaches the
		// caller.
		return SendCoroutineBase<Net.FieldStoredAction.RequestParam_touch_daimaseki, Net.FieldStoredAction.ResponseParam_touch_daimaseki>
		(
			()=> { return new Net.FieldStoredAction.RequestParam_touch_daimaseki(){daimaskei_lv = _rank}; },
			(Net.FieldStoredAction.ResponseParam_touch_daimaseki x)=> {},
			Net.ActionApi.FieldStored_touch_daimaseki,
			Net.ActionApi.FieldStored_touch_daimasekiResponse,
			_onResponse
		);
	}

	//==============================================================================
	/**
	 * 黒子の利用者情報
	 */
	//==============================================================================
	public static IEnumerator	RequestGrandBossTicketList(Action<bool, Net.GrandBossStoredAction.ResponseParam_ticket_list> _onResponse)
	{
		// res is filled only by the success callback, so _onResponse receives null after a
		// failure.
		Net.GrandBossStoredAction.ResponseParam_ticket_list res = null;

		return SendCoroutineBase<Net.GrandBossStoredAction.RequestParam_ticket_list, Net.GrandBossStoredAction.ResponseParam_ticket_list>
		(
			()=> { return new Net.GrandBossStoredAction.RequestParam_ticket_list(); },
			(Net.GrandBossStoredAction.ResponseParam_ticket_list x)=>
			{
				res = x;
			},
			Net.ActionApi.GrandBossStored_ticket_list,
			Net.ActionApi.GrandBossStored_ticket_listResponse,
			(bool b) =>
			{
				if(_onResponse != null)
				{
					_onResponse(b, res);
				}
			}
		);
	}
				
	//==============================================================================
	/**
	 * 黒子を使用
	 */
	//==============================================================================
	public static IEnumerator	RequestUseGrandBossTicket(Net.GrandBossStoredAction.RequestParam_use_ticket _req, Action<bool, Net.GrandBossStoredAction.ResponseParam_use_ticket> _onResponse)
	{
		// The caller's request is sent as given; res follows the same success-only capture as the
		// ticket list.
		Net.GrandBossStoredAction.ResponseParam_use_ticket res = null;

		return SendCoroutineBase<Net.GrandBossStoredAction.RequestParam_use_ticket, Net.GrandBossStoredAction.ResponseParam_use_ticket>
		(
			()=> { return _req; },
			(Net.GrandBossStoredAction.ResponseParam_use_ticket x)=>
			{
				res = x;
			},
			Net.ActionApi.GrandBossStored_use_ticket,
			Net.ActionApi.GrandBossStored_use_ticketResponse,
			(bool b) =>
			{
				if(_onResponse != null)
				{
					_onResponse(b, res);
				}
			}
		);
	}

	//==============================================================================
	/**
	 * 現在のイベント報酬受け取り済み黒子チケットの枚数を取得
	 */
	//==============================================================================
	public static IEnumerator	RequestUseGrandBossTicketNum(Action<bool, Net.GrandBossStoredAction.ResponseParam_used_ticket_num> _onResponse)
	{
		// Same capture pattern: the count response reaches _onResponse only when the call
		// succeeded, null otherwise.
		Net.GrandBossStoredAction.ResponseParam_used_ticket_num res = null;

		return SendCoroutineBase<Net.GrandBossStoredAction.RequestParam_used_ticket_num, Net.GrandBossStoredAction.ResponseParam_used_ticket_num>
		(
			()=> { return new Net.GrandBossStoredAction.RequestParam_used_ticket_num(); },
			(Net.GrandBossStoredAction.ResponseParam_used_ticket_num x)=>
			{
				res = x;
			},
			Net.ActionApi.GrandBossStored_used_ticket_num,
			Net.ActionApi.GrandBossStored_used_ticket_numResponse,
			(bool b) =>
			{
				if(_onResponse != null)
				{
					_onResponse(b, res);
				}
			}
		);
	}

	//==============================================================================
	/**
	 * ダンジョン中の１マス進んだ or 階層移動した
	 */
	//==============================================================================
	public static IEnumerator	SendDungeonOrHauntRouteCompleteCoroutine(Action<bool> _onResponce)
	{
		// An active den is routed to the den route-complete request with its area and object key;
		// otherwise the dungeon route-complete request is sent.
		DungeonState dungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;
		DungeonHauntInfo dungeonHaunt = PlayDataManager.DungeonStatus.DungeonHaunt;

		if( dungeonHaunt.IsEnable == true )
		{
			return SendHauntRouteCompleteCoroutine(dungeonHaunt.AreaId, dungeonHaunt.ObjKey, _onResponce);
		}

	    return SendDungeonRouteCompleteCoroutine(_onResponce);
	}

	//==============================================================================
	/**
	 * ダンジョンボス報酬取得
	 */
	//==============================================================================
	public static IEnumerator	SendDungeonOrHauntBossRewardCoroutine(Action<bool> _onResponce)
	{
		DungeonState dungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;
		DungeonHauntInfo dungeonHaunt = PlayDataManager.DungeonStatus.DungeonHaunt;

		// Den first; then rank-boss rewards for Boss courses or StoryHaunt dungeons; any other
		// course uses the route-boss reward.
		if( dungeonHaunt.IsEnable == true )
		{
			return SendHauntRouteBossRewardCoroutine(dungeonHaunt.AreaId, dungeonHaunt.ObjKey, _onResponce);
		}

		if( ((int)dungeonState.CurrentCourse.CourseType) == (int)DungeonCourseType.Boss ||
			((int)PlayDataManager.PlayerData.CurDugType) == (int)DungeonType.StoryHaunt )
		{
			return SendDungeonRankBossRewardCoroutine(PlayDataManager.PlayerData.CurMapID, dungeonState.CurrentRankId, _onResponce);
		}

	    return SendDungeonRouteBossRewardCoroutine(PlayDataManager.PlayerData.CurMapID, dungeonState.CurrentRankId, _onResponce);
	}

	//==============================================================================
	/**
	 * ダンジョン撤退
	 */
	//==============================================================================
	public static IEnumerator	SendDungeonOrHauntGiveupCoroutine(bool _is_continue, Action<bool> _onResponce)
	{
		DungeonState dungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;
		DungeonHauntInfo dungeonHaunt = PlayDataManager.DungeonStatus.DungeonHaunt;

		// A den give-up sends the area and key; a dungeon give-up sends map, rank and the
		// _is_continue flag.
		if( dungeonHaunt.IsEnable == true )
		{
			return SendHauntGiveupCoroutine(dungeonHaunt.AreaId, dungeonHaunt.ObjKey, _onResponce);
		}

		return SendDungeonGiveupCoroutine(PlayDataManager.PlayerData.CurMapID, dungeonState.CurrentRankId, _is_continue, _onResponce);
	}

	//==============================================================================
	/**
	 * ダンジョン入場可能ランク取得
	 */
	//==============================================================================
	public static IEnumerator	SendDungeonGetRankCoroutine(uint _map_id, Action<bool, Net.DungeonOpenStoredAction.ResponseParam_get_rank> _onResponce)
	{
		// response is captured by the success callback and is null when the call fails.
		Net.DungeonOpenStoredAction.ResponseParam_get_rank	response = null;

		return SendCoroutineBase<Net.DungeonOpenStoredAction.RequestParam_get_rank, Net.DungeonOpenStoredAction.ResponseParam_get_rank>
		(
			()=>
			{
				return	new Net.DungeonOpenStoredAction.RequestParam_get_rank()
				{
					dungeon_id = (int)_map_id
				};
			},
			(Net.DungeonOpenStoredAction.ResponseParam_get_rank x)=>
			{
				response = x;
			},
			Net.ActionApi.DungeonOpenStored_get_rank,
			Net.ActionApi.DungeonOpenStored_get_rankResponse,
			(bool b) =>
			{
				_onResponce(b, response);
			}
		);
	}

	//==============================================================================
	/**
	 * ダンジョン選択ルート取得
	 */
	//==============================================================================
	public static IEnumerator	SendDungeonGetRouteCoroutine(uint _map_id, byte _rank_id, Action<bool, Net.DungeonOpenStoredAction.ResponseParam_get_route> _onResponce)
	{
		Net.DungeonOpenStoredAction.RequestParam_get_route	request = new Net.DungeonOpenStoredAction.RequestParam_get_route();
		request.dungeon_id	= (int)_map_id;
		// GDSDungeonConfig.Rank turns the rank id into a level and an event flag, which picks the
		// Event or Normal dungeon type; the same conversion appears in the other dungeon requests.
		request.rank		= GDSDungeonConfig.Rank.GetLv(_rank_id);
		request.type		= GDSDungeonConfig.Rank.IsEvent(_rank_id) ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;
		Net.DungeonOpenStoredAction.ResponseParam_get_route	response = null;

		return SendCoroutineBase<Net.DungeonOpenStoredAction.RequestParam_get_route, Net.DungeonOpenStoredAction.ResponseParam_get_route>
		(
			()=>
			{
				return	request;
			},
			(Net.DungeonOpenStoredAction.ResponseParam_get_route x)=>
			{
				response = x;
			},
			Net.ActionApi.DungeonOpenStored_get_route,
			Net.ActionApi.DungeonOpenStored_get_routeResponse,
			(bool b) =>
			{
				_onResponce(b, response);
			}
		);
	}

	//==============================================================================
	/**
	 * ダンジョン選択階層情報取得
	 */
	//==============================================================================
	public static IEnumerator	SendDungeonGetFloorCoroutine(uint _map_id, byte _rank_id, int _point_no, Action<bool, Net.DungeonOpenStoredAction.ResponseParam_get_floor> _onResponce)
	{
		Net.DungeonOpenStoredAction.RequestParam_get_floor	request = new Net.DungeonOpenStoredAction.RequestParam_get_floor();
		request.dungeon_id	= (int)_map_id;
		request.rank		= GDSDungeonConfig.Rank.GetLv(_rank_id);
		request.type		= GDSDungeonConfig.Rank.IsEvent(_rank_id) ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;
		request.route_number= _point_no;
		Net.DungeonOpenStoredAction.ResponseParam_get_floor	response = null;

		return SendCoroutineBase<Net.DungeonOpenStoredAction.RequestParam_get_floor, Net.DungeonOpenStoredAction.ResponseParam_get_floor>
		(
			()=>
			{
				return	request;
			},
			(Net.DungeonOpenStoredAction.ResponseParam_get_floor x)=>
			{
				response = x;
			},
			Net.ActionApi.DungeonOpenStored_get_floor,
			Net.ActionApi.DungeonOpenStored_get_floorResponse,
			(bool b) =>
			{
				_onResponce(b, response);
			},
			new NetTask.GameDataType[]{NetTask.GameDataType.BehaviorStatus}
		);
	}

	//==============================================================================
	/**
	 * ダンジョン選択フロア報酬情報取得
	 */
	//==============================================================================
	public static IEnumerator	SendDungeonGetBonusCoroutine(uint _map_id, byte _rank_id, Action<bool, Net.DungeonOpenStoredAction.ResponseParam_get_perfect_complete_bonus> _onResponce)
	{
		Net.DungeonOpenStoredAction.RequestParam_get_perfect_complete_bonus request = new Net.DungeonOpenStoredAction.RequestParam_get_perfect_complete_bonus();
		request.dungeon_id	= (int)_map_id;
		request.rank		= GDSDungeonConfig.Rank.GetLv(_rank_id);
		request.type		= GDSDungeonConfig.Rank.IsEvent(_rank_id) ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;

		// The resync type starts as StorageAll and is switched according to the first reward
		// listed in the completion chest table.
		NetTask.GameDataType[]	gd_type = new NetTask.GameDataType[]{NetTask.GameDataType.StorageAll};
		ulong key = GDSEncountConfig.MakeEncountID(_map_id, _rank_id, GDSEncountConfig.TYPE.COMP_TBOX);
		GDSEncountConfig.EncountTable	et = GameDataManager.EncountConfig.SearchEncountTable(key);
		if( null != et && null != et.data_list )
		{
			// Only the first encounter data and its first drop are examined; the table key is
			// built from map, rank and the COMP_TBOX type.
			GDSEncountConfig.EncountData ed = et.data_list[0];
			if( null != ed && null != ed.drop_item_list )
			{
				uint item_id = ed.drop_item_list[0].item_id;
				GDSItemConfig.BaseInfo	bi = GameDataManager.ItemConfig.SearchAll( item_id );
				if(bi != null)
				{
					// 報酬を差し替える
					// (only where the list holds the substitute slot; a chest table holds five items)
					if( PlayDataManager.InventoryStatus.GetItemNum(bi.item_id) + ed.drop_item_list[0].item_num > bi.stack_max && 11 < ed.drop_item_list.Length )
					{
						// The substitute sits at index 11. Example: holding 98, a first drop of 5
						// and stack_max 99 gives 103 > 99, so with at least 12 entries the id at
						// index 11 is used.
						item_id = ed.drop_item_list[11].item_id;
					}
					// カード入手ダイアログの準備
					if(null != GameDataManager.ItemConfig.SearchEquip( item_id, GameDataCommon.JOB.SOLDIER ))
					{
						// An id found as equipment for the SOLDIER job resyncs PouchEquipment; any
						// other item resyncs every pouch.
						gd_type[0] = NetTask.GameDataType.PouchEquipment;
					}
					else
					{
						gd_type[0] = NetTask.GameDataType.PouchAll;
					}
				}
			}
		}

		Net.DungeonOpenStoredAction.ResponseParam_get_perfect_complete_bonus response = null;

		return SendCoroutineBase<Net.DungeonOpenStoredAction.RequestParam_get_perfect_complete_bonus, Net.DungeonOpenStoredAction.ResponseParam_get_perfect_complete_bonus>
		(
			()=>
			{
				return	request;
			},
			(Net.DungeonOpenStoredAction.ResponseParam_get_perfect_complete_bonus x)=>
			{
				response = x;
			},
			Net.ActionApi.DungeonOpenStored_get_perfect_complete_bonus,
			Net.ActionApi.DungeonOpenStored_get_perfect_complete_bonusResponse,
			(bool b) =>
			{
				_onResponce(b, response);
			},
			gd_type
		);
	}

	//==============================================================================
	/**
	 * ダンジョン強制退出
	 */
	//==============================================================================
	public static IEnumerator SendDungeonExitCoroutine(Action<bool> _onResponce)
	{
		return SendCoroutineBase<Net.DungeonBattleStoredAction.RequestParam_exit_dungeon, Net.DungeonBattleStoredAction.ResponseParam_exit_dungeon>
		(
			()=>
			{
				return new Net.DungeonBattleStoredAction.RequestParam_exit_dungeon();
			},
			(Net.DungeonBattleStoredAction.ResponseParam_exit_dungeon x)=>
			{

			},
			Net.ActionApi.DungeonBattleStored_exit_dungeon,
			Net.ActionApi.DungeonBattleStored_exit_dungeonResponse,
			_onResponce,
			new NetTask.GameDataType[]{NetTask.GameDataType.Stamina}
		);
	}

	//==============================================================================
	/**
	 * ダンジョンランクボス報酬取得
	 */
	//==============================================================================
	public static IEnumerator SendDungeonRankBossRewardCoroutine(uint _map_id, byte _rank_id, Action<bool> _onResponce)
	{
		// Rank and type come from the rank id as in the other dungeon requests; the response is
		// ignored and only the bool reaches the caller.
		Net.DungeonBattleStoredAction.RequestParam_rank_boss_reward_lot	request = new Net.DungeonBattleStoredAction.RequestParam_rank_boss_reward_lot();
		request.dungeon_id	= (int)_map_id;
		request.rank		= GDSDungeonConfig.Rank.GetLv(_rank_id);
		request.type		= GDSDungeonConfig.Rank.IsEvent(_rank_id) ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;

		return SendCoroutineBase<Net.DungeonBattleStoredAction.RequestParam_rank_boss_reward_lot, Net.DungeonBattleStoredAction.ResponseParam_rank_boss_reward_lot>
		(
			()=>
			{
				return	request;
			},
			(Net.DungeonBattleStoredAction.ResponseParam_rank_boss_reward_lot x)=>
			{
			},
			Net.ActionApi.DungeonBattleStored_rank_boss_reward_lot,
			Net.ActionApi.DungeonBattleStored_rank_boss_reward_lotResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * ダンジョンルートボス報酬取得
	 */
	//==============================================================================
	public static IEnumerator	SendDungeonRouteBossRewardCoroutine(uint _map_id, byte _rank_id, Action<bool> _onResponce)
	{
		// Same request shape as the rank-boss reward, sent to the route-boss reward endpoint.
		Net.DungeonBattleStoredAction.RequestParam_route_boss_reward_lot	request = new Net.DungeonBattleStoredAction.RequestParam_route_boss_reward_lot();
		request.dungeon_id	= (int)_map_id;
		request.rank		= GDSDungeonConfig.Rank.GetLv(_rank_id);
		request.type		= GDSDungeonConfig.Rank.IsEvent(_rank_id) ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;

		return SendCoroutineBase<Net.DungeonBattleStoredAction.RequestParam_route_boss_reward_lot, Net.DungeonBattleStoredAction.ResponseParam_route_boss_reward_lot>
		(
			()=>
			{
				return	request;
			},
			(Net.DungeonBattleStoredAction.ResponseParam_route_boss_reward_lot x)=>
			{
			},
			Net.ActionApi.DungeonBattleStored_route_boss_reward_lot,
			Net.ActionApi.DungeonBattleStored_route_boss_reward_lotResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * ダンジョンルート選択ポイント完了
	 */
	//==============================================================================
	public static IEnumerator	SendDungeonRouteCompleteCoroutine(Action<bool> _onResponce)
	{
		return SendCoroutineBase<Net.DungeonBattleStoredAction.RequestParam_route_complete, Net.DungeonBattleStoredAction.ResponseParam_route_complete>
		(
			()=> { return new Net.DungeonBattleStoredAction.RequestParam_route_complete();},
			(Net.DungeonBattleStoredAction.ResponseParam_route_complete x)=>{},
			Net.ActionApi.DungeonBattleStored_route_complete,
			Net.ActionApi.DungeonBattleStored_route_completeResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * ダンジョンルートから撤退
	 */
	//==============================================================================
	public static IEnumerator	SendDungeonGiveupCoroutine(uint _map_id, byte _rank_id, bool _is_continue, Action<bool> _onResponce)
	{
		Net.DungeonBattleStoredAction.RequestParam_route_give_up request = new Net.DungeonBattleStoredAction.RequestParam_route_give_up();
		request.dungeon_id	= (int)_map_id;
		request.rank		= GDSDungeonConfig.Rank.GetLv(_rank_id);
		request.type		= GDSDungeonConfig.Rank.IsEvent(_rank_id) ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;
		// _is_continue is sent as pointer_stone; Stamina is resynced with the give-up.
		request.pointer_stone = _is_continue;

		return SendCoroutineBase<Net.DungeonBattleStoredAction.RequestParam_route_give_up, Net.DungeonBattleStoredAction.ResponseParam_route_give_up>
		(
			()=>
			{
				return	request;
			},
			(Net.DungeonBattleStoredAction.ResponseParam_route_give_up x)=>
			{
			},
			Net.ActionApi.DungeonBattleStored_route_give_up,
			Net.ActionApi.DungeonBattleStored_route_give_upResponse,
			_onResponce,
			new NetTask.GameDataType[]{NetTask.GameDataType.Stamina}
		);
	}

	//==============================================================================
	/**
	 * 巣の情報取得
	 */
	//==============================================================================
	public static IEnumerator	SendHaundGetFloorCoroutine(uint _area_id, uint _key, Action<bool, Net.MonstersDenStoredAction.ResponseParam_get_floor> _onResponce)
	{
		Net.MonstersDenStoredAction.RequestParam_get_floor request = new Net.MonstersDenStoredAction.RequestParam_get_floor();
		Net.MonstersDenStoredAction.ResponseParam_get_floor response = null;

		// The area id and object key are narrowed to int for location_id and object_id;
		// BehaviorStatus is resynced.
		request.location_id		= (int)_area_id;
		request.object_id		= (int)_key;

		return SendCoroutineBase<Net.MonstersDenStoredAction.RequestParam_get_floor, Net.MonstersDenStoredAction.ResponseParam_get_floor>
		(
			()=>
			{
				return	request;
			},
			(Net.MonstersDenStoredAction.ResponseParam_get_floor x)=>
			{
				response = x;
			},
			Net.ActionApi.MonstersDenStored_get_floor,
			Net.ActionApi.MonstersDenStored_get_floorResponse,
			(bool b) =>
			{
				_onResponce (b,response);
			},
			new NetTask.GameDataType[]{NetTask.GameDataType.BehaviorStatus}
		);
	}

	//==============================================================================
	/**
	 * 巣進行完了
	 */
	//==============================================================================
	public static IEnumerator	SendHauntRouteCompleteCoroutine(uint _area_id, uint _key, Action<bool> _onResponce)
	{
		Net.MonstersDenStoredAction.RequestParam_route_complete request = new Net.MonstersDenStoredAction.RequestParam_route_complete();
		request.location_id		= (int)_area_id;
		request.object_id		= (int)_key;

		return SendCoroutineBase<Net.MonstersDenStoredAction.RequestParam_route_complete, Net.MonstersDenStoredAction.ResponseParam_route_complete>
		(
			()=>
			{
				return	request;
			},
			(Net.MonstersDenStoredAction.ResponseParam_route_complete x)=>
			{
			},
			Net.ActionApi.MonstersDenStored_route_complete,
			Net.ActionApi.MonstersDenStored_route_completeResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * 巣進行断念
	 */
	//==============================================================================
	public static IEnumerator	SendHauntGiveupCoroutine(uint _area_id, uint _key, Action<bool> _onResponce)
	{
		Net.MonstersDenStoredAction.RequestParam_route_give_up request = new Net.MonstersDenStoredAction.RequestParam_route_give_up();
		request.location_id		= (int)_area_id;
		request.object_id		= (int)_key;

		return SendCoroutineBase<Net.MonstersDenStoredAction.RequestParam_route_give_up, Net.MonstersDenStoredAction.ResponseParam_route_give_up>
		(
			()=>
			{
				return	request;
			},
			(Net.MonstersDenStoredAction.ResponseParam_route_give_up x)=>
			{
			},
			Net.ActionApi.MonstersDenStored_route_give_up,
			Net.ActionApi.MonstersDenStored_route_give_upResponse,
			_onResponce,
			new NetTask.GameDataType[]{NetTask.GameDataType.BehaviorStatus}
		);
	}

	//==============================================================================
	/**
	 * 巣ボス報酬取得
	 */
	//==============================================================================
	public static IEnumerator	SendHauntRouteBossRewardCoroutine(uint _area_id, uint _key, Action<bool> _onResponce)
	{
		Net.MonstersDenStoredAction.RequestParam_route_boss_reward_lot request = new Net.MonstersDenStoredAction.RequestParam_route_boss_reward_lot();
		request.location_id		= (int)_area_id;
		request.object_id		= (int)_key;

		return SendCoroutineBase<Net.MonstersDenStoredAction.RequestParam_route_boss_reward_lot, Net.MonstersDenStoredAction.ResponseParam_route_boss_reward_lot>
		(
			()=>
			{
				return	request;
			},
			(Net.MonstersDenStoredAction.ResponseParam_route_boss_reward_lot x)=>
			{
			},
			Net.ActionApi.MonstersDenStored_route_boss_reward_lot,
			Net.ActionApi.MonstersDenStored_route_boss_reward_lotResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * 巣のエラー解消処理
	 */
	//==============================================================================
	public static IEnumerator	SendHauntErrorDelete(Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name _prog_stat, Action<bool> _onResponce)
	{
		// Not an iterator, so the decision is made at call time. A missing or failed progress
		// status goes to ReturnToTitle; an object id of 0 means no den is open and returns a task
		// that only reports true.
		if( null == _prog_stat ||
			false == _prog_stat.is_ok )
		{
			return ReturnToTitle();
		}

		if( 0 == _prog_stat.progress_status.den_progress.object_id )
		{
			// エラーじゃないので特に処理は行わず、お帰りいただく
			return Common.Enumerator.Call(()=>{if(_onResponce != null){_onResponce(true);}});
		}

		// The area id is rebuilt from the map and area codes stored in the den progress.
		uint	area_id = Net.ApiCommonData.DataUtil.ToAreaID(_prog_stat.progress_status.den_progress.map_cd, _prog_stat.progress_status.den_progress.area_cd);
		uint	key = (uint)_prog_stat.progress_status.den_progress.object_id;

		// For an open den, the boss reward, the route completion and ReturnToTitle run in that
		// order, and their results are ignored.
		CoroutineTask	ct = new CoroutineTask((System.Collections.IEnumerator)null);
		ct = ct.ContinuousTask( SendHauntRouteBossRewardCoroutine(area_id, key, (bool b)=>{}) );
		ct = ct.ContinuousTask( SendHauntRouteCompleteCoroutine(area_id, key, (bool b)=>{}) );
		ct = ct.ContinuousTask( ReturnToTitle() );

		return ct;
	}

	//==============================================================================
	/**
	 * スタミナ回復アイテム使用
	 */
	//==============================================================================
	public static IEnumerator	SendStaminaHealCoroutine(Net.ApiCommonData.StaminaRecoverType _type, int _fairy_coin_num, Action<bool> _onResponce)
	{
		// Fairy coins buy stamina; on success the new stamina is stored, the next-heal time is
		// cleared at full, and the coin count is reduced locally.
		Net.StaminaStoredAction.RequestParam_recover_by_fairy_coin request = new Net.StaminaStoredAction.RequestParam_recover_by_fairy_coin();
		request.recover_type = _type;
		request.num = _fairy_coin_num;

		return SendCoroutineBase<Net.StaminaStoredAction.RequestParam_recover_by_fairy_coin, Net.StaminaStoredAction.ResponseParam_recover_by_fairy_coin>
		(
			()=>
			{
				return request;
			},
			(Net.StaminaStoredAction.ResponseParam_recover_by_fairy_coin x)=>
			{
				if(x.is_ok == true)
				{
					// スタミナ更新
					PlayDataManager.PlayerData.StaminaPoint = x.stamina;

					// 回復が100%になっていれば残り時間リセット
					if(PlayDataManager.PlayerData.StaminaPoint == 10000)
					{
						// DateTime.MinValue is the cleared value for the next heal time.
						PlayDataManager.PlayerData.NextStaminaHealTime = DateTime.MinValue;
					}

					// フェアリーコイン枚数処理
					GameManager.DecFairyCoin(_fairy_coin_num);
				}
				else if(x.error_code == NetErrorCode.ErrorCode.STAMINA_POINT_MAX)
				{
					// 満タンの場合 -> 不要
				}
			},
			Net.ActionApi.StaminaStored_recover_by_fairy_coin,
			Net.ActionApi.StaminaStored_recover_by_fairy_coinResponse,
			_onResponce,
			new NetTask.GameDataType[]{NetTask.GameDataType.Stamina, NetTask.GameDataType.CardStatus}
		);
	}

	//==============================================================================
	/**
	 * プリンセス復活
	 */
	//==============================================================================
	public static IEnumerator	SendPrincessRivival(uint _princess_id, Action<bool> _onResponce)
	{
		return SendCoroutineBase<Net.PrincessStoredAction.RequestParam_revival, Net.PrincessStoredAction.ResponseParam_revival>
		(
			()=>
			{
				return new Net.PrincessStoredAction.RequestParam_revival(){id = _princess_id};
			},
			(Net.PrincessStoredAction.ResponseParam_revival x)=>
			{
			},
			Net.ActionApi.PrincessStored_revival,
			Net.ActionApi.PrincessStored_revivalResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * プリンセス復活
	 */
	//==============================================================================
	public static IEnumerator	SendPrincessRivival(Net.PrincessStoredAction.RequestParam_revival _request, Action<bool, Net.PrincessStoredAction.ResponseParam_revival> _onResponce)
	{
		// res is captured for the two-argument callback, which is called without a null check and
		// gets null after a failure.
		Net.PrincessStoredAction.ResponseParam_revival res = null;

		return SendCoroutineBase<Net.PrincessStoredAction.RequestParam_revival, Net.PrincessStoredAction.ResponseParam_revival>
		(
			()=>
			{
				return _request;
			},
			(Net.PrincessStoredAction.ResponseParam_revival x)=>
			{
				res = x;
			},
			Net.ActionApi.PrincessStored_revival,
			Net.ActionApi.PrincessStored_revivalResponse,
			(bool b)=>
			{
				_onResponce(b, res);
			}
		);
	}

	//==============================================================================
	/**
	 * プリンセス断念
	 */
	//==============================================================================
	public static IEnumerator	SendPrincessBreakup( Action<bool> _onResponce)
	{
		return SendCoroutineBase<Net.PrincessStoredAction.RequestParam_break_up, Net.PrincessStoredAction.ResponseParam_break_up>
		(
			()=>
			{
				return new Net.PrincessStoredAction.RequestParam_break_up();
			},
			(Net.PrincessStoredAction.ResponseParam_break_up x)=>
			{
			},
			Net.ActionApi.PrincessStored_break_up,
			Net.ActionApi.PrincessStored_break_upResponse,
			_onResponce
		);
	}

	//==============================================================================
	/**
	 * 装備変更リクエストの作成
	 */
	//==============================================================================
	private  static Net.EquipmentStoredAction.RequestParam_update_equipment	SendChangeEquipCoroutine_CoroutineRequest()
	{
		// Built from PlayerData when the coroutine from SendChangeEquipCoroutine starts, so
		// equipment changes made before that moment are included; the helm visibility is cast to
		// the API's head-visible type.
		Net.EquipmentStoredAction.RequestParam_update_equipment req = new Net.EquipmentStoredAction.RequestParam_update_equipment();
		GnUtil.PlayerDataToEquipmentInfo( PlayDataManager.PlayerData, ref req );

		req.head_visible_type = (Net.ApiCommonData.AvatartInfo.HeadVisibleType)PlayDataManager.PlayerData.PlayerStatus.HelmVisible;

		return req;
	}

}
