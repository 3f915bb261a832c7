/*
 * Drives an equipment composition flow on CompositionRubyStoredScript: validating two items before
 * composing them, reporting the outcome, spinning a roulette for one item, giving up, and rescue.
 * Requests serialize the ItemEquip targets through ApiCommonData.CreateJSONFromItemEquip and add a
 * signature. The caller must pass the RequestParam subclass matching the chosen ActionName. Only
 * turn_roulette reads data out of the reply: the roulette blocks with their rates, the id that was
 * hit, and the resulting equipment. The other actions report just is_ok and error_code from
 * ActionApi.IsOKCheck.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net {
	public class CompositionStoredAction : NetAction {
		private ActionName m_actionName = ActionName.before_composition_validation;
		
		public override string actionName { get { return "execute"; } }

		public CompositionStoredAction (ActionName _action_name, NetAction.RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		
		#region RequestParams
		public class RequestParam_before_composition_validation : NetAction.RequestParam {
			public ApiCommonData.ItemEquip target1;
			public ApiCommonData.ItemEquip target2;
		}

		public class RequestParam_complete : NetAction.RequestParam {
			public ApiCommonData.ItemEquip target1;
			public ApiCommonData.ItemEquip target2;
			/// <summary>
			/// Sent as their numbers, 1 to 3, in the result field.
			/// </summary>
			public enum Result{
				Great = 1,
				Success = 2,
				Failure = 3,
			}
			public Result result;
		}

		public class RequestParam_turn_roulette : NetAction.RequestParam {
			public ApiCommonData.ItemEquip target;
			/// <summary>
			/// Sent inside the target object rather than beside it.
			/// </summary>
			public bool perfect = true;
		}

		public class RequestParam_give_up : NetAction.RequestParam {
			public ApiCommonData.ItemEquip target1;
			public ApiCommonData.ItemEquip target2;
		}

		public class RequestParam_rescue : NetAction.RequestParam {
		}

		#endregion RequestParams

		#region ResponseParams
		public class ResponseParam_before_composition_validation : ActionResult.Response {
		}
		public class ResponseParam_complete : ActionResult.Response {
		}
		public class ResponseParam_turn_roulette : ActionResult.Response {
			/// <summary>
			/// Stays null when pattern_text is missing, is not an array, or is empty.
			/// </summary>
			public Block[] block;
			public int hit_id;
			public Equip result_equip;
			public struct Block{
				public int id;
				public int rate;
			}
			public struct Equip{
				public ApiCommonData.ItemEquip equip;
				public string engrave;
				public int[] special;
			}
		}
		public class ResponseParam_give_up : ActionResult.Response {
		}
		public class ResponseParam_rescue : ActionResult.Response {
		}
		#endregion ResponseParams

		public enum ActionName {
			before_composition_validation,
			complete,
			turn_roulette,
			give_up,
			rescue,
		}

		/// <summary>
		/// リクエストを行うとき呼び出されます。
		/// </summary>
		public override Dictionary<string, JSONObject> args {
			get {
				Dictionary<string, JSONObject> responseArgs = new Dictionary<string, JSONObject>();
				responseArgs.Add("name", new JSONObject("CompositionRubyStoredScript"));
				responseArgs.Add("key", new JSONObject(m_actionName.ToString()));
				JSONObject argsObj = new JSONObject();
				switch(m_actionName) {
				case ActionName.before_composition_validation:
				{
					var request_args_before_composition_validation = (RequestParam_before_composition_validation) m_requestParam;
					JSONObject target1JSON = ApiCommonData.CreateJSONFromItemEquip (ref request_args_before_composition_validation.target1);
					JSONObject target2JSON = ApiCommonData.CreateJSONFromItemEquip (ref request_args_before_composition_validation.target2);
					argsObj.set ("target1", target1JSON);
					argsObj.set ("target2", target2JSON);
				}
				break;
				case ActionName.complete:
				{
					var request_args_complete = (RequestParam_complete) m_requestParam;
					JSONObject target1JSON = ApiCommonData.CreateJSONFromItemEquip (ref request_args_complete.target1);
					JSONObject target2JSON = ApiCommonData.CreateJSONFromItemEquip (ref request_args_complete.target2);
					argsObj.set ("target1", target1JSON);
					argsObj.set ("target2", target2JSON);
					// The enum is cast, so the server receives Great as 1, Success as 2 and
					// Failure as 3.
					argsObj.set ("result", (int)request_args_complete.result);
				}
				break;
				case ActionName.turn_roulette:
				{
					var request_args_turn_roulette = (RequestParam_turn_roulette) m_requestParam;
					JSONObject targetJSON = ApiCommonData.CreateJSONFromItemEquip (ref request_args_turn_roulette.target);
					// perfect is added to the serialized equipment itself, so args holds target: {
					// equipment fields..., perfect }.
					targetJSON.set("perfect", request_args_turn_roulette.perfect);
					argsObj.set ("target", targetJSON);
				}
				break;
				case ActionName.give_up:
				{
					var request_args_give_up = (RequestParam_give_up) m_requestParam;
					JSONObject target1JSON = ApiCommonData.CreateJSONFromItemEquip (ref request_args_give_up.target1);
					JSONObject target2JSON = ApiCommonData.CreateJSONFromItemEquip (ref request_args_give_up.target2);
					argsObj.set ("target1", target1JSON);
					argsObj.set ("target2", target2JSON);
				}
				break;
				// rescue reaches here and sends JSONObject.NullObject, with only the signature set
				// on it.
				default:
					argsObj = JSONObject.NullObject;
					break;
				}
				argsObj.set("signature", DateTime.Now.Ticks.ToString());
				responseArgs.Add("args", argsObj);
				return responseArgs;
			}
		}
		
		/// <summary>
		/// レスポンスが帰宅たとき呼び出されます。
		/// </summary>
		/// <returns>
		/// The response callback.
		/// </returns>
		/// <param name='_json'>
		/// _json.
		/// </param>
		public override ActionResult ResponseCallback (JSONObject _json)
		{
			ActionResult result_action = new ActionResult ();
			bool is_ok = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			
			is_ok = ActionApi.IsOKCheck (_json, ref error_code);
			switch (m_actionName) {
			case ActionName.before_composition_validation:
			{
				var response_args_before_composition_validation = new ResponseParam_before_composition_validation ();
				result_action.responses = response_args_before_composition_validation;
			}
			break;
			case ActionName.complete:
			{
				var response_args_complete = new ResponseParam_complete ();
				result_action.responses = response_args_complete;
			}
			break;
			case ActionName.turn_roulette:
			{
				var response_args_turn_roulette = new ResponseParam_turn_roulette ();
				JSONObject blockArray = _json.get("pattern_text");
				if(blockArray!=null && blockArray.IsArray && 0 < blockArray.arraySize)
				{
					// The array is sized to match the reply, so its indexes follow the server's
					// order.
					response_args_turn_roulette.block = new ResponseParam_turn_roulette.Block[blockArray.arraySize];
					for(int i=0;i<blockArray.arraySize;i++)
					{
						JSONObject block = JSONHelper.GetJSONObjectInArray(blockArray,i);
						// A null entry is skipped, which leaves a default Block with id 0 and rate
						// 0 at that index.
						if(block==null)
						{
							continue;
						}
						ResponseParam_turn_roulette.Block obj;
						obj.id = JSONHelper.GetInt(block,"id");
						// Integer division by 10000 truncates: a probability of 250000 gives rate
						// 25, and anything under 10000 gives 0.
						obj.rate = (JSONHelper.GetInt(block,"probability")/10000);
						response_args_turn_roulette.block[i] = obj;
					}
				}
				// hit_id is read from the nested path lot.id.
				response_args_turn_roulette.hit_id = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(_json,new string[]{"lot","id"}));
				JSONObject result_equip_json = _json.get("equipment");
				if(result_equip_json!=null)
				{
					//ルーレット結果として、内部のエンチャントも戻ってくるので、これはとっているが未使用
					ApiCommonData.ParseItemEquip(result_equip_json,ref response_args_turn_roulette.result_equip.equip);
					// engrave is read from the same equipment object as the item fields.
					response_args_turn_roulette.result_equip.engrave = JSONHelper.GetString(result_equip_json,"engrave");
					JSONObject special_array = result_equip_json.get("special");
					if(special_array!=null && special_array.IsArray && 0<special_array.arraySize)
					{
						// special stays null unless the reply holds a non-empty special array;
						// each element is read as an int, in order.
						response_args_turn_roulette.result_equip.special = new int[special_array.arraySize];
						for(int i=0;i<special_array.arraySize;i++)
						{
							response_args_turn_roulette.result_equip.special[i] = JSONHelper.GetInt(JSONHelper.GetJSONObjectInArray(special_array,i));
						}
					}
				}

				response_args_turn_roulette.is_ok = _json.IsObject;
				result_action.responses = response_args_turn_roulette;
			}
			break;
			case ActionName.give_up:
			{
				var response_args_give_up = new ResponseParam_give_up ();
				result_action.responses = response_args_give_up;
			}
			break;
			case ActionName.rescue:
			{
				var response_args_rescue = new ResponseParam_rescue ();
				result_action.responses = response_args_rescue;
			}
			break;
			}

			result_action.responses.is_ok = is_ok;
			result_action.responses.error_code = error_code;
			return result_action;
		}
	}
}
