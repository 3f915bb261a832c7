/*
 * Builds requests and parses replies for six item operations of one stored script, chosen by the
 * ActionName given to the constructor. The args getter casts m_requestParam to the RequestParam_
 * class that matches that action, so the two must be passed together. It then serializes the
 * request into the args object, and every action except check_item_stack also gets a tick-count
 * signature. ResponseCallback returns empty response objects for five actions. For
 * check_item_stack it decodes which pouch or storage stacks overflow and which items in each
 * exceed a per-stack limit.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using libgss;

namespace Net {
	public class ItemStoredAction : NetAction {

		private ItemStoredAction.ActionName m_actionName;

		public ItemStoredAction(ItemStoredAction.ActionName _action_name, NetAction.RequestParam _req = null)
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
				dictionary.Add("name", new JSONObject("ItemRubyStoredScript"));
				dictionary.Add("key", new JSONObject(m_actionName.ToString()));
				JSONObject jSONObject = new JSONObject();
				// check_item_stack clears this flag, so its args hold only the pouch and storage
				// sections.
				bool add_signature = true;
				switch (m_actionName)
				{
					case ItemStoredAction.ActionName.delete_item:
					{
						// The cast throws InvalidCastException if the constructor got a different
						// RequestParam type. A null m_requestParam makes the field access throw.
						ItemStoredAction.RequestParam_delete_item requestParam_delete_item = (ItemStoredAction.RequestParam_delete_item)m_requestParam;
						// delete, store and pick all send the same items shape built by
						// CreateJSONFromItemModifyInfo, so only the key sent in the dictionary
						// tells them apart.
						jSONObject.set("items", ApiCommonData.CreateJSONFromItemModifyInfo(ref requestParam_delete_item.item_modify_info));
						break;
					}
					case ItemStoredAction.ActionName.store_item:
					{
						ItemStoredAction.RequestParam_store_item requestParam_store_item = (ItemStoredAction.RequestParam_store_item)m_requestParam;
						jSONObject.set("items", ApiCommonData.CreateJSONFromItemModifyInfo(ref requestParam_store_item.item_modify_info));
						break;
					}
					case ItemStoredAction.ActionName.pick_item:
					{
						ItemStoredAction.RequestParam_pick_item requestParam_pick_item = (ItemStoredAction.RequestParam_pick_item)m_requestParam;
						jSONObject.set("items", ApiCommonData.CreateJSONFromItemModifyInfo(ref requestParam_pick_item.item_modify_info));
						break;
					}
					case ItemStoredAction.ActionName.use_consumption_item:
					{
						ItemStoredAction.RequestParam_use_consumption_item requestParam_use_consumption_item = (ItemStoredAction.RequestParam_use_consumption_item)m_requestParam;
						// Here the helper's object replaces the args object outright instead of
						// being nested under a field, so the signature is added to whatever the
						// helper returns.
						jSONObject = ApiCommonData.CreateJSONFromItemUseInfo(ref requestParam_use_consumption_item.use_info);
						break;
					}
					case ItemStoredAction.ActionName.get_condition_item:
					{
						ItemStoredAction.RequestParam_get_condition_item requestParam_get_condition_item = (ItemStoredAction.RequestParam_get_condition_item)m_requestParam;
						// item_cd is held as a decimal string. int.Parse throws on text that isn't
						// an integer, and a negative value wraps around when cast to uint before
						// it reaches ToItemcd.
						jSONObject.set("item_cd", ApiCommonData.DataUtil.ToItemcd((uint)int.Parse(requestParam_get_condition_item.item_inf.item_cd)));
						// num is sent only when it is above 1, so 3 is sent while 0 or 1 leaves
						// the field out.
						if (requestParam_get_condition_item.item_inf.num > 0 && 1u < requestParam_get_condition_item.item_inf.num)
						{
							jSONObject.set("num", requestParam_get_condition_item.item_inf.num);
						}
						break;
					}
					case ItemStoredAction.ActionName.check_item_stack:
					{
						ItemStoredAction.RequestParam_check_item_stack requestParam_check_item_stack = (ItemStoredAction.RequestParam_check_item_stack)m_requestParam;
						add_signature = false;
						// pouch and storage each get a consumption list and an equipment list. A
						// null or empty input array sends NullObject for that list instead of an
						// empty list.
						JSONObject pouch_json = new JSONObject();
						if (requestParam_check_item_stack.pouch_consume != null && requestParam_check_item_stack.pouch_consume.Length > 0)
						{
							JSONObject pouch_consume_list = new JSONObject();
							ApiCommonData.ItemConsume[] pouch_consume = requestParam_check_item_stack.pouch_consume;
							for (int i = 0; i < pouch_consume.Length; i++)
							{
								ApiCommonData.ItemConsume itemConsume = pouch_consume[i];
								JSONObject consume_json = new JSONObject();
								// Each consumable becomes a one-key object that maps its item
								// code, zero-padded to nine digits, to its count. For example,
								// item_cd 1234 with num 5 gives {"000001234": 5}.
								consume_json.set(itemConsume.item_cd.ToString("D9"), itemConsume.num);
								pouch_consume_list.add(consume_json);
							}
							pouch_json.set("consumption", pouch_consume_list);
						}
						else
						{
							pouch_json.set("consumption", JSONObject.NullObject);
						}
						if (requestParam_check_item_stack.pouch_equip_cd != null && requestParam_check_item_stack.pouch_equip_cd.Length > 0)
						{
							JSONObject pouch_equip_list = new JSONObject();
							string[] pouch_equip_cd = requestParam_check_item_stack.pouch_equip_cd;
							for (int i = 0; i < pouch_equip_cd.Length; i++)
							{
								string equip_cd = pouch_equip_cd[i];
								JSONObject equip_json = new JSONObject();
								// Equipment codes are used as keys exactly as given, each with a
								// count of 1.
								equip_json.set(equip_cd, 1);
								pouch_equip_list.add(equip_json);
							}
							pouch_json.set("equipment", pouch_equip_list);
						}
						else
						{
							pouch_json.set("equipment", JSONObject.NullObject);
						}
						jSONObject.set("pouch", pouch_json);
						// The storage section uses the same encoding as the pouch section, applied
						// to the storage arrays.
						JSONObject storage_json = new JSONObject();
						if (requestParam_check_item_stack.storage_consume != null && requestParam_check_item_stack.storage_consume.Length > 0)
						{
							JSONObject storage_consume_list = new JSONObject();
							ApiCommonData.ItemConsume[] storage_consume = requestParam_check_item_stack.storage_consume;
							for (int i = 0; i < storage_consume.Length; i++)
							{
								ApiCommonData.ItemConsume itemConsume = storage_consume[i];
								JSONObject consume_json = new JSONObject();
								consume_json.set(itemConsume.item_cd.ToString("D9"), itemConsume.num);
								storage_consume_list.add(consume_json);
							}
							storage_json.set("consumption", storage_consume_list);
						}
						else
						{
							storage_json.set("consumption", JSONObject.NullObject);
						}
						if (requestParam_check_item_stack.storage_equip_cd != null && requestParam_check_item_stack.storage_equip_cd.Length > 0)
						{
							JSONObject storage_equip_list = new JSONObject();
							string[] storage_equip_cd = requestParam_check_item_stack.storage_equip_cd;
							for (int i = 0; i < storage_equip_cd.Length; i++)
							{
								string equip_cd = storage_equip_cd[i];
								JSONObject equip_json = new JSONObject();
								equip_json.set(equip_cd, 1);
								storage_equip_list.add(equip_json);
							}
							storage_json.set("equipment", storage_equip_list);
						}
						else
						{
							storage_json.set("equipment", JSONObject.NullObject);
						}
						jSONObject.set("storage", storage_json);
						break;
					}
					default:
						// Reached only by a value outside ActionName, since every member has a
						// case. NullObject is then sent as args.
						jSONObject = JSONObject.NullObject;
						break;
				}
				if (add_signature)
				{
					jSONObject.set("signature", System.DateTime.Now.Ticks.ToString());
				}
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
				case ItemStoredAction.ActionName.delete_item:
				{
					ItemStoredAction.ResponseParam_delete_item response = new ItemStoredAction.ResponseParam_delete_item();
					actionResult.responses = response;
					break;
				}
				case ItemStoredAction.ActionName.store_item:
				{
					ItemStoredAction.ResponseParam_store_item response = new ItemStoredAction.ResponseParam_store_item();
					actionResult.responses = response;
					break;
				}
				case ItemStoredAction.ActionName.pick_item:
				{
					ItemStoredAction.ResponseParam_pick_item response = new ItemStoredAction.ResponseParam_pick_item();
					actionResult.responses = response;
					break;
				}
				case ItemStoredAction.ActionName.use_consumption_item:
				{
					ItemStoredAction.ResponseParam_use_consumption_item response = new ItemStoredAction.ResponseParam_use_consumption_item();
					actionResult.responses = response;
					break;
				}
				case ItemStoredAction.ActionName.get_condition_item:
				{
					ItemStoredAction.ResponseParam_get_condition_item response = new ItemStoredAction.ResponseParam_get_condition_item();
					actionResult.responses = response;
					break;
				}
				case ItemStoredAction.ActionName.check_item_stack:
				{
					ItemStoredAction.ResponseParam_check_item_stack responseParam_check_item_stack = new ItemStoredAction.ResponseParam_check_item_stack();
					// too_many_stack is a list of strings such as "pouch/consumption". Each string
					// is split on "/" and its parts are OR-ed into one ItemStackType value, so
					// that example gives pouch|consumption = 5.
					JSONObject too_many_stack_json = _json.get("too_many_stack");
					if (too_many_stack_json != null && too_many_stack_json.available && too_many_stack_json.IsArray && too_many_stack_json.arraySize > 0)
					{
						responseParam_check_item_stack.too_many_stack = new ItemStoredAction.ItemStackType[too_many_stack_json.arraySize];
						for (int i = 0; i < too_many_stack_json.arraySize; i++)
						{
							string stack_types = JSONHelper.GetString(too_many_stack_json, i);
							string[] type_names = Regex.Split(stack_types, "/");
							if (type_names != null && type_names.Length > 0)
							{
								for (int j = 0; j < type_names.Length; j++)
								{
									string type_name = type_names[j];
									// Enum.Parse is case-sensitive. It throws on any part that
									// isn't an ItemStackType member, including the empty parts
									// left by a leading, trailing or doubled slash.
									ItemStoredAction.ItemStackType itemStackType = (ItemStoredAction.ItemStackType)System.Enum.Parse(typeof(ItemStoredAction.ItemStackType), type_name);
									// New array elements start at zero, so OR-ing builds the
									// combined flags from nothing.
									responseParam_check_item_stack.too_many_stack[i] |= itemStackType;
								}
							}
						}
					}
					// too_many_item_per_stack follows the request layout: pouch and storage
					// sections, each with consumption and equipment lists of one-key objects.
					JSONObject per_stack_json = _json.get("too_many_item_per_stack");
					if (per_stack_json != null)
					{
						JSONObject pouch_json = per_stack_json.get("pouch");
						if (pouch_json != null)
						{
							JSONObject consume_list = pouch_json.get("consumption");
							if (consume_list != null && consume_list.IsArray && consume_list.arraySize > 0)
							{
								responseParam_check_item_stack.pouch_consume = new ApiCommonData.ItemConsume[consume_list.arraySize];
								for (int i = 0; i < consume_list.arraySize; i++)
								{
									// An element with no keys leaves its slot at the default,
									// which is item_cd 0 and num 0 for consumables.
									JSONObject consume_json = consume_list.get(i);
									if (consume_json != null && consume_json.Keys != null && consume_json.Keys.Length != 0)
									{
										// The count is read from the value under the first key,
										// and that key is parsed back into an item code, so
										// "000001234" becomes 1234. A non-numeric key leaves
										// item_cd at 0.
										int count = JSONHelper.GetInt(consume_json, consume_json.Keys[0]);
										int.TryParse(consume_json.Keys[0], out responseParam_check_item_stack.pouch_consume[i].item_cd);
										responseParam_check_item_stack.pouch_consume[i].num = count;
									}
								}
							}
							JSONObject equip_list = pouch_json.get("equipment");
							if (equip_list != null && equip_list.IsArray && equip_list.arraySize > 0)
							{
								responseParam_check_item_stack.pouch_equip_cd = new string[equip_list.arraySize];
								for (int i = 0; i < equip_list.arraySize; i++)
								{
									JSONObject equip_json = equip_list.get(i);
									if (equip_json != null && equip_json.Keys != null && equip_json.Keys.Length != 0)
									{
										// For equipment only the key is kept and its value is
										// ignored. An element with no keys leaves the slot null.
										responseParam_check_item_stack.pouch_equip_cd[i] = equip_json.Keys[0];
									}
								}
							}
						}
						// Storage is decoded the same way as pouch, into the storage_ fields.
						JSONObject storage_json = per_stack_json.get("storage");
						if (storage_json != null)
						{
							JSONObject consume_list = storage_json.get("consumption");
							if (consume_list != null && consume_list.IsArray && consume_list.arraySize > 0)
							{
								responseParam_check_item_stack.storage_consume = new ApiCommonData.ItemConsume[consume_list.arraySize];
								for (int i = 0; i < consume_list.arraySize; i++)
								{
									JSONObject consume_json = consume_list.get(i);
									if (consume_json != null && consume_json.Keys != null && consume_json.Keys.Length != 0)
									{
										int count = JSONHelper.GetInt(consume_json, consume_json.Keys[0]);
										int.TryParse(consume_json.Keys[0], out responseParam_check_item_stack.storage_consume[i].item_cd);
										responseParam_check_item_stack.storage_consume[i].num = count;
									}
								}
							}
							JSONObject equip_list = storage_json.get("equipment");
							if (equip_list != null && equip_list.IsArray && equip_list.arraySize > 0)
							{
								responseParam_check_item_stack.storage_equip_cd = new string[equip_list.arraySize];
								for (int i = 0; i < equip_list.arraySize; i++)
								{
									JSONObject equip_json = equip_list.get(i);
									if (equip_json != null && equip_json.Keys != null && equip_json.Keys.Length != 0)
									{
										responseParam_check_item_stack.storage_equip_cd[i] = equip_json.Keys[0];
									}
								}
							}
						}
					}
					actionResult.responses = responseParam_check_item_stack;
					break;
				}
			}
			// is_ok is not recomputed for check_item_stack, so reported overflows alone don't mark
			// the call as failed.
			actionResult.responses.is_ok = is_ok;
			actionResult.responses.error_code = _error_code;
			return actionResult;
		}

		public class RequestParam_delete_item : NetAction.RequestParam
		{
			public ApiCommonData.ItemModifyInfo item_modify_info;
		}

		public class ResponseParam_delete_item : ActionResult.Response
		{
		}

		public class RequestParam_store_item : NetAction.RequestParam
		{
			public ApiCommonData.ItemModifyInfo item_modify_info;
		}

		public class ResponseParam_store_item : ActionResult.Response
		{
		}

		public class RequestParam_pick_item : NetAction.RequestParam
		{
			public ApiCommonData.ItemModifyInfo item_modify_info;
		}

		public class ResponseParam_pick_item : ActionResult.Response
		{
		}

		public class RequestParam_use_consumption_item : NetAction.RequestParam
		{
			public ApiCommonData.ItemUseInfo use_info;
		}

		public class ResponseParam_use_consumption_item : ActionResult.Response
		{
		}

		public class RequestParam_get_condition_item : NetAction.RequestParam
		{
			public ApiCommonData.ItemCondition item_inf;
		}

		public class ResponseParam_get_condition_item : ActionResult.Response
		{
		}

		/// <summary>
		/// Null or empty arrays are allowed, and each one is sent as NullObject.
		/// </summary>
		public class RequestParam_check_item_stack : NetAction.RequestParam
		{
			public ApiCommonData.ItemConsume[] pouch_consume;
			public string[] pouch_equip_cd;
			public ApiCommonData.ItemConsume[] storage_consume;
			public string[] storage_equip_cd;
		}

		/// <summary>
		/// Each array stays null when the reply lacks the matching non-empty list.
		/// </summary>
		public class ResponseParam_check_item_stack : ActionResult.Response
		{
			public ItemStoredAction.ItemStackType[] too_many_stack;
			public ApiCommonData.ItemConsume[] pouch_consume;
			public string[] pouch_equip_cd;
			public ApiCommonData.ItemConsume[] storage_consume;
			public string[] storage_equip_cd;
		}

		public enum ActionName
		{
			delete_item,
			store_item,
			pick_item,
			use_consumption_item,
			get_condition_item,
			check_item_stack
		}

		/// <summary>
		/// The values are separate bits, so one too_many_stack element can combine a location with
		/// a kind, for example storage|equipment = 10.
		/// </summary>
		[System.Flags]
		public enum ItemStackType
		{
			pouch = 1,
			storage = 2,
			consumption = 4,
			equipment = 8
		}
	}
}
