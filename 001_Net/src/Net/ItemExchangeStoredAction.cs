/*
 * Calls the item exchange stored script. The caller must pass a RequestParam_exchange to the
 * constructor, because args casts m_requestParam to that type. args turns the shop and exchange
 * codes, an optional set count and optional equipment server ids into the script's argument object
 * and adds a tick-count signature. ResponseCallback reads the returned items list and the rune
 * array under method_result into a ResponseParam_exchange. It then stamps the IsOKCheck result and
 * error code onto that object.
 */
using UnityEngine;
using System.Collections.Generic;
using libgss;

namespace Net {
	public class ItemExchangeStoredAction : NetAction {

		private ItemExchangeStoredAction.ActionName m_actionName;

		public ItemExchangeStoredAction(ItemExchangeStoredAction.ActionName _action_name, NetAction.RequestParam _req = null)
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
				dictionary.Add("name", new JSONObject("ItemExchangeRubyStoredScript"));
				dictionary.Add("key", new JSONObject(m_actionName.ToString()));
				JSONObject jSONObject = new JSONObject();
				switch (m_actionName)
				{
				case ItemExchangeStoredAction.ActionName.exchange:
				{
					ItemExchangeStoredAction.RequestParam_exchange reqParam = (ItemExchangeStoredAction.RequestParam_exchange)m_requestParam;
					// Both codes are zero-padded and joined with a hyphen, so shop_cd 12 and
					// item_exchange_cd 5 give "00000012-005". A value longer than its pad width
					// keeps all its digits.
					string item_exchange_cd = reqParam.shop_cd.ToString("D8") + "-" + reqParam.item_exchange_cd.ToString("D3");
					jSONObject.set("shop_cd", reqParam.shop_cd);
					jSONObject.set("item_exchange_cd", item_exchange_cd);
					// A set_num of zero or less leaves the set field out entirely.
					if (reqParam.set_num > 0)
					{
						jSONObject.set("set", reqParam.set_num);
					}
					// in_items is a struct, so it can't itself be null. Only a null srv_id_list
					// skips the field, and an empty array still sets in_items from a JSONObject
					// with no entries.
					if (reqParam.in_items.srv_id_list != null)
					{
						JSONObject in_items = new JSONObject();
						string[] srv_id_list = reqParam.in_items.srv_id_list;
						for (int i = 0; i < srv_id_list.Length; i++)
						{
							string srv_id = srv_id_list[i];
							JSONObject in_item = new JSONObject();
							// Every listed server id is sent with type Equipment.
							in_item.set("type", "Equipment");
							in_item.set("srv_id", srv_id);
							in_items.add(in_item);
						}
						jSONObject.set("in_items", in_items);
					}
					break;
				}
				default:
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
			case ItemExchangeStoredAction.ActionName.exchange:
			{
				ItemExchangeStoredAction.ResponseParam_exchange responseParam_exchange = new ItemExchangeStoredAction.ResponseParam_exchange();
				JSONObject items = JSONHelper.GetJSONObject(_json, "items");
				// When items is a present, non-empty array, is_ok is forced to true, even if
				// IsOKCheck failed. Otherwise items stays null and the IsOKCheck verdict stands.
				if (JSONHelper.IsAvailable(items) && items.IsArray && items.arraySize > 0)
				{
					responseParam_exchange.items = new ItemExchangeStoredAction.ResponseParam_exchange.Item[items.arraySize];
					for (int i = 0; i < items.arraySize; i++)
					{
						JSONObject item = JSONHelper.GetJSONObjectInArray(items, i);
						// Item is a struct, so each array element is written in place through its
						// index.
						responseParam_exchange.items[i].item_id = JSONHelper.GetInt(item, "id");
						responseParam_exchange.items[i].num = JSONHelper.GetInt(item, "num");
						responseParam_exchange.items[i].srv_id = JSONHelper.GetString(item, "srv_id");
					}
					is_ok = true;
				}
				JSONObject method_result = JSONHelper.GetJSONObject(_json, "method_result");
				if (JSONHelper.IsAvailable(method_result))
				{
					JSONObject rune = JSONHelper.GetJSONObject(method_result, "rune");
					// rune stays null unless method_result holds a non-empty rune array. Each
					// element is read as an int by its position.
					if (JSONHelper.IsAvailable(rune) && rune.IsArray && rune.arraySize > 0)
					{
						responseParam_exchange.method_result.rune = new int[rune.arraySize];
						for (int i = 0; i < rune.arraySize; i++)
						{
							responseParam_exchange.method_result.rune[i] = JSONHelper.GetInt(rune, i);
						}
					}
				}
				actionResult.responses = responseParam_exchange;
				break;
			}
			}
			actionResult.responses.is_ok = is_ok;
			actionResult.responses.error_code = _error_code;
			return actionResult;
		}

		public class RequestParam_exchange : NetAction.RequestParam
		{
			public int shop_cd;
			public int item_exchange_cd;
			public int set_num;
			public ItemExchangeStoredAction.RequestParam_exchange.InItemInfo in_items;

			public struct InItemInfo
			{
				public string[] srv_id_list;
			}
		}

		public class ResponseParam_exchange : ActionResult.Response
		{
			public ItemExchangeStoredAction.ResponseParam_exchange.Item[] items;
			public ItemExchangeStoredAction.ResponseParam_exchange.MethodResult method_result;

			public struct Item
			{
				public int item_id;
				public int num;
				public string srv_id;
			}

			public struct MethodResult
			{
				public int[] rune;
			}
		}

		public enum ActionName
		{
			exchange
		}
	}
}
