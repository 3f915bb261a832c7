/*
 * Requests draws from the lot set stored script and reads back what was drawn, or the list of
 * prizes. cast_lots and cast_lots_10 send the first code of the request's item_id_list, converted
 * by ToItemcd, along with a tick signature. ResponseCallback shapes each reply into its own
 * ResponseParam_ type. cast_lots and prize_list take is_ok from the parsed content, while
 * cast_lots_10 forces is_ok to true when the reply is a non-empty array.
 */
using UnityEngine;
using System.Collections.Generic;
using libgss;

namespace Net {
	public class KingdomLotsetStoredAction : NetAction {

		private KingdomLotsetStoredAction.ActionName m_actionName;

		public KingdomLotsetStoredAction(KingdomLotsetStoredAction.ActionName _action_name, NetAction.RequestParam _req = null)
		{
			m_actionName = _action_name;
			m_requestParam = _req;
		}

		public override string actionName
		{
			get
			{
				return "execute";
			}
		}

		public override Dictionary<string, JSONObject> args
		{
			get
			{
				Dictionary<string, JSONObject> dictionary = new Dictionary<string, JSONObject>();
				dictionary.Add("name", new JSONObject("KingdomLotsetRubyStoredScript"));
				dictionary.Add("key", new JSONObject(m_actionName.ToString()));
				JSONObject jSONObject = new JSONObject();
				switch (m_actionName)
				{
					case KingdomLotsetStoredAction.ActionName.cast_lots:
					{
						KingdomLotsetStoredAction.RequestParam_cast_lots requestParam_cast_lots = (KingdomLotsetStoredAction.RequestParam_cast_lots)m_requestParam;
						// Only element 0 is sent and any further codes are ignored. A null or
						// empty item_id_list throws here.
						jSONObject.set("item_cd", ApiCommonData.DataUtil.ToItemcd(requestParam_cast_lots.item_id_list[0]));
						break;
					}
					case KingdomLotsetStoredAction.ActionName.cast_lots_10:
					{
						KingdomLotsetStoredAction.RequestParam_cast_lots_10 requestParam_cast_lots_10 = (KingdomLotsetStoredAction.RequestParam_cast_lots_10)m_requestParam;
						jSONObject.set("item_cd", ApiCommonData.DataUtil.ToItemcd(requestParam_cast_lots_10.item_id_list[0]));
						break;
					}
					default:
						// prize_list has no case, so its args are NullObject with the signature
						// then set on it.
						jSONObject = JSONObject.NullObject;
						break;
				}
				jSONObject.set("signature", System.DateTime.Now.Ticks.ToString());
				dictionary.Add("args", jSONObject);
				return dictionary;
			}
		}

		public override ActionResult ResponseCallback(JSONObject _json)
		{
			ActionResult actionResult = new ActionResult();
			bool is_ok = true;
			NetErrorCode.ErrorCode _error_code = NetErrorCode.ErrorCode.is_ok;
			is_ok = ActionApi.IsOKCheck(_json, ref _error_code);
			switch (m_actionName)
			{
				case KingdomLotsetStoredAction.ActionName.cast_lots:
				{
					KingdomLotsetStoredAction.ResponseParam_cast_lots responseParam_cast_lots = new KingdomLotsetStoredAction.ResponseParam_cast_lots();
					responseParam_cast_lots.item_id = (uint)JSONHelper.GetInt(_json, "item_cd");
					responseParam_cast_lots.item_count = (uint)JSONHelper.GetInt(_json, "item_count");
					responseParam_cast_lots.warning = JSONHelper.GetString(_json, "warning");
					actionResult.responses = responseParam_cast_lots;
					// Success depends on the content alone: the item code and the count must both
					// be nonzero. An item_cd of 0 fails even if IsOKCheck passed, and valid
					// content overrides a failed IsOKCheck.
					is_ok = responseParam_cast_lots.item_id > 0u && responseParam_cast_lots.item_count > 0u;
					break;
				}
				case KingdomLotsetStoredAction.ActionName.cast_lots_10:
				{
					KingdomLotsetStoredAction.ResponseParam_cast_lots_10 responseParam_cast_lots_10 = new KingdomLotsetStoredAction.ResponseParam_cast_lots_10();
					// cast_lots_10 expects the whole reply to be an array of objects with item_cd
					// and item_count. Any other reply leaves item_list null and keeps the
					// IsOKCheck verdict.
					if (JSONHelper.IsAvailable(_json) && _json.IsArray && _json.arraySize > 0)
					{
						responseParam_cast_lots_10.item_list = new KingdomLotsetStoredAction.ResponseParam_cast_lots_10.Item[_json.arraySize];
						for (int i = 0; i < _json.arraySize; i++)
						{
							JSONObject item = JSONHelper.GetJSONObjectInArray(_json, i);
							responseParam_cast_lots_10.item_list[i].item_id = (uint)JSONHelper.GetInt(item, "item_cd");
							responseParam_cast_lots_10.item_list[i].item_count = (uint)JSONHelper.GetInt(item, "item_count");
						}
						is_ok = true;
					}
					actionResult.responses = responseParam_cast_lots_10;
					break;
				}
				case KingdomLotsetStoredAction.ActionName.prize_list:
				{
					KingdomLotsetStoredAction.ResponseParam_prize_list responseParam_prize_list = new KingdomLotsetStoredAction.ResponseParam_prize_list();
					// The list is filled through ref, and its own IsOK flag becomes the call's
					// verdict.
					ApiCommonData.ParseItemConsumeList(_json.get("prize_list"), ref responseParam_prize_list.prize_list);
					is_ok = responseParam_prize_list.prize_list.IsOK;
					actionResult.responses = responseParam_prize_list;
					break;
				}
			}
			actionResult.responses.is_ok = is_ok;
			actionResult.responses.error_code = _error_code;
			return actionResult;
		}

		public class RequestParam_cast_lots : NetAction.RequestParam
		{
			public uint[] item_id_list;
		}

		public class ResponseParam_cast_lots : ActionResult.Response
		{
			public uint item_id;
			public uint item_count;
			public string warning;
		}

		public class RequestParam_cast_lots_10 : NetAction.RequestParam
		{
			public uint[] item_id_list;
		}

		public class ResponseParam_cast_lots_10 : ActionResult.Response
		{
			public KingdomLotsetStoredAction.ResponseParam_cast_lots_10.Item[] item_list;

			/// <summary>
			/// Item is a struct, so item_list entries are filled in place by index.
			/// </summary>
			public struct Item
			{
				public uint item_id;
				public uint item_count;
			}
		}

		public class RequestParam_prize_list : NetAction.RequestParam
		{
		}

		public class ResponseParam_prize_list : ActionResult.Response
		{
			/// <summary>
			/// Filled by ParseItemConsumeList, which reports validity through the list's IsOK.
			/// </summary>
			public ApiCommonData.ItemConsumeList prize_list;
		}

		public enum ActionName
		{
			cast_lots,
			cast_lots_10,
			prize_list
		}
	}
}
