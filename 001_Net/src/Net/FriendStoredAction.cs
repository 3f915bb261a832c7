/*
 * Builds requests to a server-side stored script for friend features and turns its JSON replies
 * into typed response objects. A caller constructs the action with one ActionName and, for most
 * names, the matching RequestParam subclass. The args getter then packs the script name, the
 * action's name as the key and the per-action arguments, while actionName always reports
 * "execute". When the reply arrives, ResponseCallback first runs the shared OK check, then uses
 * the same stored ActionName to pick which Response subclass to build and how to read the JSON.
 * The enum value and the request object are the only state the two halves share.
 */
namespace Net
{
	public class FriendStoredAction : NetAction
	{
		/// <summary>
		/// Each member's ToString() text is sent as the "key" argument, so renaming a member
		/// changes the value sent to the server; the explicit numbers never appear in the request.
		/// </summary>
		public enum ActionName : int
		{
			be_friend = 0,
			block_player = 1,
			encount_to_other = 2,
			encounter_list = 3,
			get_blocking = 4,
			get_friend_requests = 5,
			get_friends = 6,
			get_friendship = 7,
			get_my_friend_requests = 8,
			is_friend = 9,
			reject_friend = 10,
			search_by_friend_code = 11,
			unblock_player = 12,
			want_to_be_friends = 13,
		}

		/// <summary>
		/// Request and response classes come in pairs, one pair per ActionName member; args casts
		/// m_requestParam to the RequestParam_ class named after the current action, so passing
		/// another type throws InvalidCastException.
		/// </summary>
		public class RequestParam_be_friend : RequestParam
		{
			public string player_id = string.Empty;
		}

		public class ResponseParam_be_friend : ActionResult.Response
		{
		}
		
		public class RequestParam_block_player : RequestParam
		{
			public string player_id = string.Empty;
		}

		public class ResponseParam_block_player : ActionResult.Response
		{
		}
		
		public class RequestParam_encount_to_other : RequestParam
		{
			public string player_id = string.Empty;
		}

		public class ResponseParam_encount_to_other : ActionResult.Response
		{
		}
		
		/// <summary>
		/// Has no fields; args sends no per-action arguments for this action or for get_blocking,
		/// get_friend_requests and get_my_friend_requests.
		/// </summary>
		public class RequestParam_encounter_list : RequestParam
		{
		}

		public class ResponseParam_encounter_list : ActionResult.Response
		{
			/// <summary>
			/// Filled by ResponseCallback from one array element: friend data from the element
			/// itself and is_friend from its "is_friend" key. A null element leaves this struct at
			/// its defaults, with is_friend false.
			/// </summary>
			public struct EncounterInfo
			{
				public ApiCommonData.FriendInfo friend_info;
				public bool is_friend;
			}
			public EncounterInfo[] encounter_info;
		}
		
		public class RequestParam_get_blocking : RequestParam
		{
		}

		public class ResponseParam_get_blocking : ActionResult.Response
		{
			public ApiCommonData.FriendInfo[] friend_info;
		}
		
		public class RequestParam_get_friend_requests : RequestParam
		{
		}

		public class ResponseParam_get_friend_requests : ActionResult.Response
		{
			public ApiCommonData.FriendInfo[] friend_info;
		}
		
		public class RequestParam_get_friends : RequestParam
		{
			/// <summary>
			/// Sent as "with_npc"; ResponseCallback also reads it back when the reply arrives to
			/// decide whether npc_info is created.
			/// </summary>
			public bool with_npc = false;
		}

		public class ResponseParam_get_friends : ActionResult.Response
		{
			public ApiCommonData.FriendInfo[] friend_info;
			/// <summary>
			/// Same length as friend_info, and index i in both arrays comes from the same reply
			/// element.
			/// </summary>
			public ApiCommonData.FriendPresentInfo[] present_info_list;
			/// <summary>
			/// Stays null unless the request asked for NPCs.
			/// </summary>
			public ApiCommonData.NPCInfo[] npc_info;
		}
		
		public class RequestParam_get_friendship : RequestParam
		{
			public string player_id = string.Empty;
		}

		public class ResponseParam_get_friendship : ActionResult.Response
		{
			public ApiCommonData.FriendshipInfo friendship_info;
			public ApiCommonData.FriendPresentInfo present_info;
		}
		
		public class RequestParam_get_my_friend_requests : RequestParam
		{
		}

		public class ResponseParam_get_my_friend_requests : ActionResult.Response
		{
			public ApiCommonData.FriendInfo[] friend_info;
		}
		
		public class RequestParam_is_friend : RequestParam
		{
			public string player_id = string.Empty;
		}

		public class ResponseParam_is_friend : ActionResult.Response
		{
			public bool is_friend;
		}
		
		public class RequestParam_reject_friend : RequestParam
		{
			public string player_id = string.Empty;
		}

		public class ResponseParam_reject_friend : ActionResult.Response
		{
		}
		
		public class RequestParam_search_by_friend_code : RequestParam
		{
			/// <summary>
			/// Sent under the key "invitation_code", not "friend_code".
			/// </summary>
			public string friend_code = string.Empty;
		}

		public class ResponseParam_search_by_friend_code : ActionResult.Response
		{
			public ApiCommonData.FriendInfo friend_info;
		}
		
		public class RequestParam_unblock_player : RequestParam
		{
			public string player_id = string.Empty;
		}

		public class ResponseParam_unblock_player : ActionResult.Response
		{
		}
		
		public class RequestParam_want_to_be_friends : RequestParam
		{
			public string player_id = string.Empty;
		}

		public class ResponseParam_want_to_be_friends : ActionResult.Response
		{
		}
		

		/// <summary>
		/// Every action uses the same "execute" name; which stored action runs is chosen by the
		/// "name" and "key" entries of args.
		/// </summary>
		public override string actionName
		{
			get { return "execute"; }
		}

		//default args-----
		public override System.Collections.Generic.Dictionary<string, libgss.JSONObject> args
		{
			// Builds a new dictionary on each read, so each read also gets a new signature.
			// Example: is_friend with player_id "abc" yields name "FriendRubyStoredScript", key
			// "is_friend" and args {target_id: "abc", signature: current ticks}.
			get
			{
				System.Collections.Generic.Dictionary<string, libgss.JSONObject> value = new System.Collections.Generic.Dictionary
					<string, libgss.JSONObject>();
				value.Add("name", new libgss.JSONObject("FriendRubyStoredScript"));
				value.Add("key", new libgss.JSONObject(m_actionName.ToString()));
				libgss.JSONObject args = new libgss.JSONObject();
				switch (m_actionName)
				{
				case ActionName.be_friend:
					{
						// m_requestParam must be a RequestParam_be_friend here; a null request
						// passes the cast but then fails when player_id is read, and the same
						// holds for every case below that reads a field.
						RequestParam_be_friend param = (RequestParam_be_friend)m_requestParam;
						// The server receives the player id as "target_id"; every player-id action
						// below uses that same key.
						args.set("target_id", param.player_id);
						break;
					}
				case ActionName.block_player:
					{
						RequestParam_block_player param = (RequestParam_block_player)m_requestParam;
						args.set("target_id", param.player_id);
						break;
					}
				case ActionName.encount_to_other:
					{
						RequestParam_encount_to_other param = (RequestParam_encount_to_other)m_requestParam;
						args.set("target_id", param.player_id);
						break;
					}
				case ActionName.get_friends:
					{
						RequestParam_get_friends param = (RequestParam_get_friends)m_requestParam;
						// Passes the bool value itself rather than text.
						args.set("with_npc", param.with_npc);
						break;
					}
				case ActionName.get_friendship:
					{
						RequestParam_get_friendship param = (RequestParam_get_friendship)m_requestParam;
						args.set("target_id", param.player_id);
						break;
					}
				case ActionName.is_friend:
					{
						RequestParam_is_friend param = (RequestParam_is_friend)m_requestParam;
						args.set("target_id", param.player_id);
						break;
					}
				case ActionName.reject_friend:
					{
						RequestParam_reject_friend param = (RequestParam_reject_friend)m_requestParam;
						args.set("target_id", param.player_id);
						break;
					}
				case ActionName.search_by_friend_code:
					{
						RequestParam_search_by_friend_code param = (RequestParam_search_by_friend_code)m_requestParam;
						args.set("invitation_code", param.friend_code);
						break;
					}
				case ActionName.unblock_player:
					{
						RequestParam_unblock_player param = (RequestParam_unblock_player)m_requestParam;
						args.set("target_id", param.player_id);
						break;
					}
				case ActionName.want_to_be_friends:
					{
						RequestParam_want_to_be_friends param = (RequestParam_want_to_be_friends)m_requestParam;
						args.set("target_id", param.player_id);
						break;
					}
				// Reached by the four list actions that take no arguments, which send
				// libgss.JSONObject.NullObject as their args.
				default:
					{
						args = libgss.JSONObject.NullObject;
						break;
					}
				} //switch (m_actionName)
				// Set after the switch so it goes into whatever args now holds, including the
				// default branch's object. DateTime.Now.Ticks counts 100-nanosecond intervals of
				// local time, so two builds within the same tick get the same text.
				args.set("signature", System.DateTime.Now.Ticks.ToString());
				value.Add("args", args);
				return value;
			}
		}

		/// <summary>
		/// Set once by the constructor and read by both args and ResponseCallback, so one instance
		/// serves one action.
		/// </summary>
		private ActionName m_actionName;
		
		/// <summary>
		/// _req may stay null only for encounter_list, get_blocking, get_friend_requests and
		/// get_my_friend_requests, whose args cases read no request field.
		/// </summary>
		public FriendStoredAction(ActionName _action_name
								, RequestParam _req = null)
		{
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		
		public override ActionResult ResponseCallback(libgss.JSONObject _json)
		{
			ActionResult result = new ActionResult();
			bool isOk = true;
			NetErrorCode.ErrorCode errorCode = NetErrorCode.ErrorCode.is_ok;
			// IsOKCheck sets errorCode and the first isOk; the data-reading cases below overwrite
			// isOk with true but keep errorCode, while the six cases with empty responses keep the
			// checked value.
			isOk = ActionApi.IsOKCheck(_json, ref errorCode);
			switch (m_actionName)
			{
			case ActionName.be_friend:
				{
					ResponseParam_be_friend response = new ResponseParam_be_friend();
					result.responses = response;
					break;
				}
			case ActionName.block_player:
				{
					ResponseParam_block_player response = new ResponseParam_block_player();
					result.responses = response;
					break;
				}
			case ActionName.encount_to_other:
				{
					ResponseParam_encount_to_other response = new ResponseParam_encount_to_other();
					result.responses = response;
					break;
				}
			case ActionName.encounter_list:
				{
					ResponseParam_encounter_list response = new ResponseParam_encounter_list();
					// The reply itself is the array; its count sizes the result, so a count of
					// zero gives an empty, non-null encounter_info.
					int arrayCount = JSONHelper.GetArrayCount(_json);
					response.encounter_info = new ResponseParam_encounter_list.EncounterInfo[arrayCount];
					for (int i = 0; i < arrayCount; i++)
					{
						libgss.JSONObject info_array_json = JSONHelper.GetJSONObjectInArray(_json, i);
						// Null elements are skipped, not removed, so indexes still match the
						// reply: with three elements where the second is null, index 1 keeps its
						// default values.
						if (info_array_json == null)
						{
							continue;
						}
						ApiCommonData.ParseFriendInfo(info_array_json, ref response.encounter_info[i].friend_info);
						response.encounter_info[i].is_friend = JSONHelper.GetBool(info_array_json, "is_friend");
					}
					result.responses = response;
					isOk = true;
					break;
				}
			case ActionName.get_blocking:
				{
					ResponseParam_get_blocking response = new ResponseParam_get_blocking();
					// Same array walk as encounter_list, but each element only fills friend info.
					int arrayCount = JSONHelper.GetArrayCount(_json);
					response.friend_info = new ApiCommonData.FriendInfo[arrayCount];
					for (int i = 0; i < arrayCount; i++)
					{
						libgss.JSONObject info_array_json = JSONHelper.GetJSONObjectInArray(_json, i);
						if (info_array_json == null)
						{
							continue;
						}
						ApiCommonData.ParseFriendInfo(info_array_json, ref response.friend_info[i]);
					}
					result.responses = response;
					isOk = true;
					break;
				}
			case ActionName.get_friend_requests:
				{
					ResponseParam_get_friend_requests response = new ResponseParam_get_friend_requests();
					int arrayCount = JSONHelper.GetArrayCount(_json);
					response.friend_info = new ApiCommonData.FriendInfo[arrayCount];
					for (int i = 0; i < arrayCount; i++)
					{
						libgss.JSONObject info_array_json = JSONHelper.GetJSONObjectInArray(_json, i);
						if (info_array_json == null)
						{
							continue;
						}
						ApiCommonData.ParseFriendInfo(info_array_json, ref response.friend_info[i]);
					}
					result.responses = response;
					isOk = true;
					break;
				}
			case ActionName.get_friends:
				{
					// Read again here so the reply is parsed to match the request; a null request
					// is handled by the checks below and means no NPC data is read.
					RequestParam_get_friends requestParam =	(RequestParam_get_friends)m_requestParam;
					ResponseParam_get_friends response = new ResponseParam_get_friends();
					int arrayCount = JSONHelper.GetArrayCount(_json);
					response.friend_info = new ApiCommonData.FriendInfo[arrayCount];
					response.present_info_list = new ApiCommonData.FriendPresentInfo[arrayCount];
					if (null != requestParam && requestParam.with_npc)
					{
						response.npc_info = new ApiCommonData.NPCInfo[arrayCount];
					}
					for (int i = 0; i < arrayCount; i++)
					{
						libgss.JSONObject info_array_json = JSONHelper.GetJSONObjectInArray(_json, i);
						if (info_array_json == null)
						{
							continue;
						}
						ApiCommonData.ParseFriendInfo(info_array_json, ref response.friend_info[i]);
						// Present data comes from each element's "present" key and lands at the
						// same index as its friend info.
						ApiCommonData.ParseFriendPresentInfo(JSONHelper.GetJSONObjectByKeyArray(info_array_json, new string[] { "present"}), ref response.present_info_list[i]);
						if (null != requestParam && requestParam.with_npc)
						{
							// NPC data is read from "npc" only when the request asked for it,
							// matching the allocation above.
							ApiCommonData.ParseNPCInfo(JSONHelper.GetJSONObject(info_array_json, "npc"), ref response.npc_info[i]);
						}
					}
					result.responses = response;
					isOk = true;
					break;
				}
			case ActionName.get_friendship:
				{
					ResponseParam_get_friendship response = new ResponseParam_get_friendship();
					// Here the reply is a single object rather than an array: friendship fields
					// are read from its top level and present data from its "present" key.
					ApiCommonData.ParseFriendshipInfo(_json, ref response.friendship_info);
					ApiCommonData.ParseFriendPresentInfo(JSONHelper.GetJSONObjectByKeyArray(_json, new string[] { "present"}), ref response.present_info);
					result.responses = response;
					isOk = true;
					break;
				}
			case ActionName.get_my_friend_requests:
				{
					ResponseParam_get_my_friend_requests response = new ResponseParam_get_my_friend_requests();
					int arrayCount = JSONHelper.GetArrayCount(_json);
					response.friend_info = new ApiCommonData.FriendInfo[arrayCount];
					for (int i = 0; i < arrayCount; i++)
					{
						libgss.JSONObject info_array_json = JSONHelper.GetJSONObjectInArray(_json, i);
						if (info_array_json == null)
						{
							continue;
						}
						ApiCommonData.ParseFriendInfo(info_array_json, ref response.friend_info[i]);
					}
					result.responses = response;
					isOk = true;
					break;
				}
			case ActionName.is_friend:
				{
					ResponseParam_is_friend response = new ResponseParam_is_friend();
					// The whole reply is read as one bool.
					response.is_friend = _json.toBool();
					result.responses = response;
					isOk = true;
					break;
				}
			case ActionName.reject_friend:
				{
					ResponseParam_reject_friend response = new ResponseParam_reject_friend();
					result.responses = response;
					break;
				}
			case ActionName.search_by_friend_code:
				{
					ResponseParam_search_by_friend_code response = new ResponseParam_search_by_friend_code();
					// The reply is a single friend object, parsed directly rather than walked as
					// an array.
					ApiCommonData.ParseFriendInfo(_json, ref response.friend_info);
					result.responses = response;
					isOk = true;
					break;
				}
			case ActionName.unblock_player:
				{
					ResponseParam_unblock_player response = new ResponseParam_unblock_player();
					result.responses = response;
					break;
				}
			case ActionName.want_to_be_friends:
				{
					ResponseParam_want_to_be_friends response = new ResponseParam_want_to_be_friends();
					result.responses = response;
					break;
				}
			// Reached only by values outside ActionName, since every member has its own case
			// above.
			default:
				{
					//do nothing.
					break;
				}
			} //switch (m_actionName)
			// Every named case sets result.responses before this, so the shared status is written
			// onto the action-specific object.
			result.responses.is_ok = isOk;
			result.responses.error_code = errorCode;
			return result;
		}
	}
}
