/*
 * Builds requests for the DungeonBattleRubyStoredScript server script and reads its replies, one
 * instance per call with the call chosen by ActionName. The caller passes an action and, for
 * route_give_up, lose_result and both boss reward lots, the matching nested RequestParam subclass.
 * args packs the script name, the action name as key and the per-action parameters.
 * ResponseCallback turns the reply JSON into the matching nested ResponseParam. lose_result is the
 * one action whose reply handling also reads the stored request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using libgss;

namespace Net
{
	public class DungeonBattleStoredAction : NetAction
	{
		/// <summary>
		/// Each member's name is sent as the "key" argument through ToString, so renaming a member
		/// changes the server entry it selects.
		/// </summary>
		public enum ActionName
		{
			exit_dungeon,
			lose_result,
			rank_boss_reward_lot,
			route_boss_reward_lot,
			route_complete,
			route_give_up,
		}
		
		/// <summary>
		/// Set once in the constructor; args and ResponseCallback both switch on it, so one
		/// instance serves a single action.
		/// </summary>
		private ActionName m_actionName = default(ActionName);
		
		/// <summary>
		/// _req may stay null only for exit_dungeon and route_complete, which read no parameters.
		/// The other four cast m_requestParam to their own RequestParam subclass, so a null or
		/// mismatched object fails when args is read.
		/// </summary>
		public DungeonBattleStoredAction(ActionName _action_name, RequestParam _req = null)
				: base()
		{
			m_actionName = _action_name;
			m_requestParam = _req;
		}

		/// <summary>
		/// Every action goes through the same "execute" call; the script name and key inside args
		/// decide what runs.
		/// </summary>
		public override string actionName
		{
			get { return "execute"; }
		}
		
		public override Dictionary<string, JSONObject> args
		{
			get
			{
				Dictionary<string, JSONObject> arg_dic = new Dictionary<string, JSONObject>();
				arg_dic.Add("name", new JSONObject("DungeonBattleRubyStoredScript"));
				arg_dic.Add("key", new JSONObject(m_actionName.ToString()));

				JSONObject args_js = new JSONObject();
				switch( m_actionName )
				{
				case ActionName.route_give_up:
					{
						RequestParam_route_give_up param = (RequestParam_route_give_up)m_requestParam;
						// DataUtil splits dungeon_id into map, area and dungeon codes; these three
						// fields lead every parameterised action here.
						args_js.set("map_cd",ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
						args_js.set("area_cd",ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
						args_js.set("dungeon_cd",ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));

						// rank_cd is sent only for a positive rank. It is "E" for Event dungeons
						// and "R" for all other types, followed by the rank padded to at least two
						// digits, so Event rank 3 gives "E03" and rank 12 of another type gives
						// "R12". A rank of 0 or below leaves rank_cd out.
						if(param.rank > 0)
						{
							string type_code = string.Empty;
							if (param.type == ApiCommonData.DungeonType.Event)
								type_code = "E";
							else
								type_code = "R";

							type_code += param.rank.ToString("00");

							args_js.set("rank_cd",type_code);
						}
						args_js.set("pointer_stone", param.pointer_stone);
					}
					break;

				case ActionName.lose_result:
					{
						RequestParam_lose_result param = (RequestParam_lose_result)m_requestParam;
						args_js.set("map_cd",ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
						args_js.set("area_cd",ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
						args_js.set("dungeon_cd",ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));

						if(param.rank > 0)
						{
							string type_code = string.Empty;
							if (param.type == ApiCommonData.DungeonType.Event)
								type_code = "E";
							else
								type_code = "R";

							type_code += param.rank.ToString("00");

							args_js.set("rank_cd",type_code);
						}
						// is_continue also decides, in ResponseCallback, whether a town code is
						// expected in the reply.
						args_js.set("continue",param.is_continue);
					}
					break;

				case ActionName.rank_boss_reward_lot:
					{
						RequestParam_rank_boss_reward_lot param = (RequestParam_rank_boss_reward_lot)m_requestParam;
						args_js.set("map_cd",ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
						args_js.set("area_cd",ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
						args_js.set("dungeon_cd",ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));
						if(param.rank > 0)
						{
							string type_code = string.Empty;
							if (param.type == ApiCommonData.DungeonType.Event)
								type_code = "E";
							else
								type_code = "R";

							type_code += param.rank.ToString("00");

							args_js.set("rank_cd",type_code);
						}
					}
					break;

				case ActionName.route_boss_reward_lot:
					{
						RequestParam_route_boss_reward_lot param = (RequestParam_route_boss_reward_lot)m_requestParam;
						args_js.set("map_cd",ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
						args_js.set("area_cd",ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
						args_js.set("dungeon_cd",ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));
						if(param.rank > 0)
						{
							string type_code = string.Empty;
							if (param.type == ApiCommonData.DungeonType.Event)
								type_code = "E";
							else
								type_code = "R";

							type_code += param.rank.ToString("00");

							args_js.set("rank_cd",type_code);
						}
					}
					break;

				// exit_dungeon and route_complete send no parameters of their own and take
				// JSONObject.NullObject as the argument object.
				default:
					args_js = JSONObject.NullObject;
					break;
				}

				// Stamped on every request after the switch, as the current local time in ticks.
				args_js.set("signature",DateTime.Now.Ticks.ToString());

				arg_dic.Add("args", args_js);

				return arg_dic;
			}
		}
		
		/// <summary>
		/// Starts from ActionApi.IsOKCheck's verdict and error code, then lets some actions
		/// overwrite is_ok from what they parse; error_code is not changed after the check.
		/// </summary>
		public override ActionResult ResponseCallback(JSONObject _json)
		{
			ActionResult result = new ActionResult();
			
			bool is_ok = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			is_ok = ActionApi.IsOKCheck(_json, ref error_code);
			
			switch( m_actionName )
			{
			case ActionName.exit_dungeon:
				{
					ResponseParam_exit_dungeon res = new ResponseParam_exit_dungeon();

					result.responses = res;
				}
				break;
				
			case ActionName.route_complete:
				{
					ResponseParam_route_complete res = new ResponseParam_route_complete();

					// A rank_progress object marks a rank clear and carries the progress info and
					// clear_count. Without it the reply is read as a route result, and route_info
					// is parsed when present.
					JSONObject rank_progress_json = _json.get ("rank_progress");
					if (rank_progress_json != null)
					{
						res.isRankClear = true;

						ApiCommonData.ParseRankProgressInfo(rank_progress_json,ref res.dungeon_rank_progress_inf);

						res.clear_count = JSONHelper.GetInt(_json,"clear_count");
					}
					else
					{
						res.isRankClear = false;

						JSONObject route_info_json = _json.get ("route_info");
						if(route_info_json != null)
						{
							ApiCommonData.ParseRouteInfo(route_info_json,ref res.route_inf);
						}
					}

					// route_complete reports success whatever IsOKCheck returned, though
					// error_code still carries the checked value.
					is_ok = true;
					result.responses = res;
				}
				break;

			case ActionName.route_give_up:
				{
					ResponseParam_route_give_up res = new ResponseParam_route_give_up();
					result.responses = res;
				}
				break;
				
			case ActionName.lose_result:
				{
					ResponseParam_lose_result res = new ResponseParam_lose_result();

					RequestParam_lose_result param = (RequestParam_lose_result)m_requestParam;
					// When not continuing, the whole reply is read as a string town code. Only a
					// non-empty code forces is_ok to true; otherwise the IsOKCheck result stands.
					// A continue request is always treated as success.
					if( !param.is_continue )
					{
						string town_cd = JSONHelper.GetString(_json);
						if(!string.IsNullOrEmpty(town_cd))
						{
							res.town_cd = town_cd;
							is_ok = true;
						}
					}
					else
					{
						is_ok = true;
					}

					result.responses = res;
				}
				break;

			case ActionName.rank_boss_reward_lot:
				{
					ResponseParam_rank_boss_reward_lot res = new ResponseParam_rank_boss_reward_lot();

					result.responses = res;
				}
				break;

			case ActionName.route_boss_reward_lot:
				{
					ResponseParam_route_boss_reward_lot res = new ResponseParam_route_boss_reward_lot();
					
					result.responses = res;
				}
				break;
				
			default:
				break;
			}

			result.responses.is_ok = is_ok;
			result.responses.error_code = error_code;

			return result;
		}
		
		public class RequestParam_exit_dungeon : NetAction.RequestParam
		{
		}
		
		public class ResponseParam_exit_dungeon : ActionResult.Response
		{
		}

		public class RequestParam_route_complete : NetAction.RequestParam
		{
		}
		
		/// <summary>
		/// isRankClear selects which fields are filled: dungeon_rank_progress_inf and clear_count
		/// when true, route_inf when false.
		/// </summary>
		public class ResponseParam_route_complete:ActionResult.Response
		{
			public bool isRankClear;

			public ApiCommonData.RouteInfo route_inf;
			public int clear_count;
			public ApiCommonData.DungeonStatusRankProgressInfo dungeon_rank_progress_inf;
		}

		public class RequestParam_route_give_up : NetAction.RequestParam
		{
			public int dungeon_id;
			
			public int rank;
			
			public ApiCommonData.DungeonType type;
			
			public bool pointer_stone;
		}

		public class ResponseParam_route_give_up : ActionResult.Response
		{
		}

		public class RequestParam_lose_result : NetAction.RequestParam
		{
			public int dungeon_id;
			
			public int rank;
			
			public ApiCommonData.DungeonType type;

			public bool is_continue;
		}
		
		public class ResponseParam_lose_result : ActionResult.Response
		{
			/// <summary>
			/// Set only for a non-continue lose_result whose reply string is non-empty; otherwise
			/// it stays null.
			/// </summary>
			public string town_cd;
		}

		public class RequestParam_rank_boss_reward_lot : NetAction.RequestParam
		{
			public int dungeon_id;
			public int rank;
			public ApiCommonData.DungeonType type;
		}

		public class ResponseParam_rank_boss_reward_lot : ActionResult.Response
		{
		}

		public class RequestParam_route_boss_reward_lot : NetAction.RequestParam
		{
			public int dungeon_id;
			public int rank;
			public ApiCommonData.DungeonType type;
		}

		public class ResponseParam_route_boss_reward_lot : ActionResult.Response
		{
		}
		
	}
}
