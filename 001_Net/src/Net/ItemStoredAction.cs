using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using libgss;

namespace Net {
	/// <summary>
	/// Moves, deletes, uses and checks stacks of items through the server script; the request shape
	/// differs per action.
	/// </summary>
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
				// Cleared only for the stack check, which is the one request sent without a
				// signature.
				bool flag = true;
				switch (m_actionName)
				{
					case ItemStoredAction.ActionName.delete_item:
					{
						ItemStoredAction.RequestParam_delete_item requestParam_delete_item = (ItemStoredAction.RequestParam_delete_item)m_requestParam;
						// Delete, store and pick all send the same "items" shape built from the
						// caller's modify info.
						JSONObject jSONObject2 = ApiCommonData.CreateJSONFromItemModifyInfo(ref requestParam_delete_item.item_modify_info);
						jSONObject.set("items", jSONObject2);
						break;
					}
					case ItemStoredAction.ActionName.store_item:
					{
						ItemStoredAction.RequestParam_store_item requestParam_store_item = (ItemStoredAction.RequestParam_store_item)m_requestParam;
						JSONObject jSONObject3 = ApiCommonData.CreateJSONFromItemModifyInfo(ref requestParam_store_item.item_modify_info);
						jSONObject.set("items", jSONObject3);
						break;
					}
					case ItemStoredAction.ActionName.pick_item:
					{
						ItemStoredAction.RequestParam_pick_item requestParam_pick_item = (ItemStoredAction.RequestParam_pick_item)m_requestParam;
						JSONObject jSONObject4 = ApiCommonData.CreateJSONFromItemModifyInfo(ref requestParam_pick_item.item_modify_info);
						jSONObject.set("items", jSONObject4);
						break;
					}
					case ItemStoredAction.ActionName.use_consumption_item:
					{
						ItemStoredAction.RequestParam_use_consumption_item requestParam_use_consumption_item = (ItemStoredAction.RequestParam_use_consumption_item)m_requestParam;
						// Here the use info replaces the whole argument object instead of being
						// nested under a key.
						jSONObject = ApiCommonData.CreateJSONFromItemUseInfo(ref requestParam_use_consumption_item.use_info);
						break;
					}
					case ItemStoredAction.ActionName.get_condition_item:
					{
						ItemStoredAction.RequestParam_get_condition_item requestParam_get_condition_item = (ItemStoredAction.RequestParam_get_condition_item)m_requestParam;
						// The item code arrives as a string and must parse as an int, or int.Parse
						// throws before the request is sent.
						jSONObject.set("item_cd", ApiCommonData.DataUtil.ToItemcd((uint)int.Parse(requestParam_get_condition_item.item_inf.item_cd)));
						// The count is sent only when it is above one; a count of one or zero is
						// left to the server's default.
						if (requestParam_get_condition_item.item_inf.num > 0 && 1u < requestParam_get_condition_item.item_inf.num)
						{
							jSONObject.set("num", requestParam_get_condition_item.item_inf.num);
						}
						break;
					}
					case ItemStoredAction.ActionName.check_item_stack:
					{
						ItemStoredAction.RequestParam_check_item_stack requestParam_check_item_stack = (ItemStoredAction.RequestParam_check_item_stack)m_requestParam;
						// No signature for this action, so the pouch and storage objects are the
						// only arguments.
						flag = false;
						JSONObject jSONObject5 = new JSONObject();
						if (requestParam_check_item_stack.pouch_consume != null && requestParam_check_item_stack.pouch_consume.Length > 0)
						{
							JSONObject jSONObject6 = new JSONObject();
							ApiCommonData.ItemConsume[] pouch_consume = requestParam_check_item_stack.pouch_consume;
							for (int i = 0; i < pouch_consume.Length; i++)
							{
								ApiCommonData.ItemConsume itemConsume = pouch_consume[i];
								JSONObject jSONObject7 = new JSONObject();
								// Each consumable is one single-key object keyed by its item code
								// padded to nine digits, e.g. code 1234 becomes "000001234".
								jSONObject7.set(itemConsume.item_cd.ToString("D9"), itemConsume.num);
								jSONObject6.add(jSONObject7);
							}
							jSONObject5.set("consumption", jSONObject6);
						}
						else
						{
							// An empty or null list is sent as an explicit null so the key is
							// always present.
							jSONObject5.set("consumption", JSONObject.NullObject);
						}
						if (requestParam_check_item_stack.pouch_equip_cd != null && requestParam_check_item_stack.pouch_equip_cd.Length > 0)
						{
							JSONObject jSONObject8 = new JSONObject();
							string[] pouch_equip_cd = requestParam_check_item_stack.pouch_equip_cd;
							for (int i = 0; i < pouch_equip_cd.Length; i++)
							{
								string text = pouch_equip_cd[i];
								JSONObject jSONObject9 = new JSONObject();
								// Each equipment entry counts as one, keyed by its code string as
								// given.
								jSONObject9.set(text, 1);
								jSONObject8.add(jSONObject9);
							}
							jSONObject5.set("equipment", jSONObject8);
						}
						else
						{
							jSONObject5.set("equipment", JSONObject.NullObject);
						}
						jSONObject.set("pouch", jSONObject5);
						JSONObject jSONObject10 = new JSONObject();
						if (requestParam_check_item_stack.storage_consume != null && requestParam_check_item_stack.storage_consume.Length > 0)
						{
							JSONObject jSONObject11 = new JSONObject();
							ApiCommonData.ItemConsume[] storage_consume = requestParam_check_item_stack.storage_consume;
							for (int i = 0; i < storage_consume.Length; i++)
							{
								ApiCommonData.ItemConsume itemConsume2 = storage_consume[i];
								JSONObject jSONObject12 = new JSONObject();
								jSONObject12.set(itemConsume2.item_cd.ToString("D9"), itemConsume2.num);
								jSONObject11.add(jSONObject12);
							}
							jSONObject10.set("consumption", jSONObject11);
						}
						else
						{
							jSONObject10.set("consumption", JSONObject.NullObject);
						}
						if (requestParam_check_item_stack.storage_equip_cd != null && requestParam_check_item_stack.storage_equip_cd.Length > 0)
						{
							JSONObject jSONObject13 = new JSONObject();
							string[] storage_equip_cd = requestParam_check_item_stack.storage_equip_cd;
							for (int i = 0; i < storage_equip_cd.Length; i++)
							{
								string text2 = storage_equip_cd[i];
								JSONObject jSONObject14 = new JSONObject();
								jSONObject14.set(text2, 1);
								jSONObject13.add(jSONObject14);
							}
							jSONObject10.set("equipment", jSONObject13);
						}
						else
						{
							jSONObject10.set("equipment", JSONObject.NullObject);
						}
						jSONObject.set("storage", jSONObject10);
						break;
					}
					default:
						// Unknown actions send the shared null object, and the signature is still
						// set on it.
						jSONObject = JSONObject.NullObject;
						break;
				}
				if (flag)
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
					ItemStoredAction.ResponseParam_store_item response2 = new ItemStoredAction.ResponseParam_store_item();
					actionResult.responses = response2;
					break;
				}
				case ItemStoredAction.ActionName.pick_item:
				{
					ItemStoredAction.ResponseParam_pick_item response3 = new ItemStoredAction.ResponseParam_pick_item();
					actionResult.responses = response3;
					break;
				}
				case ItemStoredAction.ActionName.use_consumption_item:
				{
					ItemStoredAction.ResponseParam_use_consumption_item response4 = new ItemStoredAction.ResponseParam_use_consumption_item();
					actionResult.responses = response4;
					break;
				}
				case ItemStoredAction.ActionName.get_condition_item:
				{
					ItemStoredAction.ResponseParam_get_condition_item response5 = new ItemStoredAction.ResponseParam_get_condition_item();
					actionResult.responses = response5;
					break;
				}
				case ItemStoredAction.ActionName.check_item_stack:
				{
					ItemStoredAction.ResponseParam_check_item_stack responseParam_check_item_stack = new ItemStoredAction.ResponseParam_check_item_stack();
					// Each entry is a slash-separated list of stack type names combined into one
					// flag value, e.g. "pouch/consumption" gives 1 | 4 = 5.
					JSONObject jSONObject = _json.get("too_many_stack");
					if (jSONObject != null && jSONObject.available && jSONObject.IsArray && jSONObject.arraySize > 0)
					{
						responseParam_check_item_stack.too_many_stack = new ItemStoredAction.ItemStackType[jSONObject.arraySize];
						for (int i = 0; i < jSONObject.arraySize; i++)
						{
							string @string = JSONHelper.GetString(jSONObject, i);
							string[] array = Regex.Split(@string, "/");
							if (array != null && array.Length > 0)
							{
								string[] array2 = array;
								for (int j = 0; j < array2.Length; j++)
								{
									string s = array2[j];
									// A name not in ItemStackType makes Enum.Parse throw, so the
									// server's names must match the enum members exactly.
									ItemStoredAction.ItemStackType itemStackType = (ItemStoredAction.ItemStackType)System.Enum.Parse(typeof(ItemStoredAction.ItemStackType), s);
									responseParam_check_item_stack.too_many_stack[i] |= itemStackType;
								}
							}
						}
					}
					JSONObject jSONObject2 = _json.get("too_many_item_per_stack");
					if (jSONObject2 != null)
					{
						JSONObject jSONObject3 = jSONObject2.get("pouch");
						if (jSONObject3 != null)
						{
							JSONObject jSONObject4 = jSONObject3.get("consumption");
							// Each array element is a single-key object whose key is the item code
							// and whose value is the count.
							if (jSONObject4 != null && jSONObject4.IsArray && jSONObject4.arraySize > 0)
							{
								responseParam_check_item_stack.pouch_consume = new ApiCommonData.ItemConsume[jSONObject4.arraySize];
								for (int i = 0; i < jSONObject4.arraySize; i++)
								{
									JSONObject jSONObject5 = jSONObject4.get(i);
									// Elements without keys are skipped, leaving a zeroed entry at
									// that index.
									if (jSONObject5 != null && jSONObject5.Keys != null && jSONObject5.Keys.Length != 0)
									{
										int @int = JSONHelper.GetInt(jSONObject5, jSONObject5.Keys[0]);
										// A key that is not a number leaves the item code at zero.
										int.TryParse(jSONObject5.Keys[0], out responseParam_check_item_stack.pouch_consume[i].item_cd);
										responseParam_check_item_stack.pouch_consume[i].num = @int;
									}
								}
							}
							JSONObject jSONObject6 = jSONObject3.get("equipment");
							if (jSONObject6 != null && jSONObject6.IsArray && jSONObject6.arraySize > 0)
							{
								responseParam_check_item_stack.pouch_equip_cd = new string[jSONObject6.arraySize];
								for (int i = 0; i < jSONObject6.arraySize; i++)
								{
									JSONObject jSONObject7 = jSONObject6.get(i);
									if (jSONObject7 != null && jSONObject7.Keys != null && jSONObject7.Keys.Length != 0)
									{
										responseParam_check_item_stack.pouch_equip_cd[i] = jSONObject7.Keys[0];
									}
								}
							}
						}
						JSONObject jSONObject8 = jSONObject2.get("storage");
						if (jSONObject8 != null)
						{
							JSONObject jSONObject9 = jSONObject8.get("consumption");
							if (jSONObject9 != null && jSONObject9.IsArray && jSONObject9.arraySize > 0)
							{
								responseParam_check_item_stack.storage_consume = new ApiCommonData.ItemConsume[jSONObject9.arraySize];
								for (int i = 0; i < jSONObject9.arraySize; i++)
								{
									JSONObject jSONObject10 = jSONObject9.get(i);
									if (jSONObject10 != null && jSONObject10.Keys != null && jSONObject10.Keys.Length != 0)
									{
										int @int = JSONHelper.GetInt(jSONObject10, jSONObject10.Keys[0]);
										int.TryParse(jSONObject10.Keys[0], out responseParam_check_item_stack.storage_consume[i].item_cd);
										responseParam_check_item_stack.storage_consume[i].num = @int;
									}
								}
							}
							JSONObject jSONObject11 = jSONObject8.get("equipment");
							if (jSONObject11 != null && jSONObject11.IsArray && jSONObject11.arraySize > 0)
							{
								responseParam_check_item_stack.storage_equip_cd = new string[jSONObject11.arraySize];
								for (int i = 0; i < jSONObject11.arraySize; i++)
								{
									JSONObject jSONObject12 = jSONObject11.get(i);
									if (jSONObject12 != null && jSONObject12.Keys != null && jSONObject12.Keys.Length != 0)
									{
										responseParam_check_item_stack.storage_equip_cd[i] = jSONObject12.Keys[0];
									}
								}
							}
						}
					}
					actionResult.responses = responseParam_check_item_stack;
					break;
				}
			}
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

		public class RequestParam_check_item_stack : NetAction.RequestParam
		{
			public ApiCommonData.ItemConsume[] pouch_consume;
			public string[] pouch_equip_cd;
			public ApiCommonData.ItemConsume[] storage_consume;
			public string[] storage_equip_cd;
		}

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
		/// Flag values are powers of two so a location and a kind can be combined in one value.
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
