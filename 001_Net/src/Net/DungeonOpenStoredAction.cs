/*
 * Queries the DungeonOpenRubyStoredScript server script with a dungeon's map, area and dungeon
 * codes, one action per instance. args packs the script name, the action name as key and
 * per-action parameters taken from the nested RequestParam the caller supplied. ResponseCallback
 * parses the reply into the matching nested ResponseParam. For get_rank, get_route and get_floor,
 * is_ok is recomputed from whether the parsed data is present, replacing the IsOKCheck result.
 * get_perfect_complete_bonus always reports success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using libgss;

namespace Net
{
	public class DungeonOpenStoredAction : NetAction
	{
		/// <summary>
		/// Members are sent by name through ToString as the "key" argument.
		/// </summary>
		public enum ActionName
		{
			get_first_chapter_route,
			get_floor,
			get_rank,
			get_route,
			get_perfect_complete_bonus,
		}
		
		private ActionName m_actionName = default(ActionName);
		
		/// <summary>
		/// For get_rank, get_route, get_floor and get_perfect_complete_bonus, the matching
		/// RequestParam subclass must be passed as _req, because args casts m_requestParam to it.
		/// </summary>
		public DungeonOpenStoredAction(ActionName _action_name, RequestParam _req = null)
				: base()
		{
			m_actionName = _action_name;
			m_requestParam = _req;
		}

		public override string actionName
		{
			get { return "execute"; }
		}
		
		public override Dictionary<string, JSONObject> args
		{
			get
			{
				Dictionary<string, JSONObject> arg_dic = new Dictionary<string, JSONObject>();
				arg_dic.Add("name", new JSONObject("DungeonOpenRubyStoredScript"));
				arg_dic.Add("key", new JSONObject(m_actionName.ToString()));

				JSONObject args_js = new JSONObject();
				switch( m_actionName )
				{
				// get_rank needs only the location codes derived from dungeon_id, with no rank or
				// type.
				case ActionName.get_rank:
					{
						RequestParam_get_rank param = (RequestParam_get_rank)m_requestParam;
						args_js.set("map_cd",ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
						args_js.set("area_cd",ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
						args_js.set("dungeon_cd",ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));
					}
					break;

				case ActionName.get_route:
					{
						RequestParam_get_route param = (RequestParam_get_route)m_requestParam;
						args_js.set("map_cd",ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
						args_js.set("area_cd",ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
						args_js.set("dungeon_cd",ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));

						// rank_cd is always sent for this action: "E" for Event dungeons or "R"
						// otherwise, plus the rank padded to two digits. Rank 7 of an Event
						// dungeon gives "E07", and rank 0 still gives "R00" or "E00".
						string type_code = string.Empty;
						if(param.type == ApiCommonData.DungeonType.Event)
							type_code = "E";
						else
							type_code = "R";
						
						type_code += param.rank.ToString("00");
						
						args_js.set("rank_cd",type_code);
						// The type is also sent as its integer enum value, alongside the letter in
						// rank_cd.
						args_js.set("type", (int)param.type);
					}
					break;

				case ActionName.get_floor:
					{
						RequestParam_get_floor param = (RequestParam_get_floor)m_requestParam;
						args_js.set("map_cd",ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
						args_js.set("area_cd",ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
						args_js.set("dungeon_cd",ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));

						string type_code = string.Empty;
						if(param.type == ApiCommonData.DungeonType.Event)
							type_code = "E";
						else
							type_code = "R";
						
						type_code += param.rank.ToString("00");
						
						args_js.set("rank_cd",type_code);
						// Only get_floor sends route_number.
						args_js.set("route_number", param.route_number);
						args_js.set("type", (int)param.type);
					}
					break;

				case ActionName.get_perfect_complete_bonus:
					{
						RequestParam_get_perfect_complete_bonus param = (RequestParam_get_perfect_complete_bonus)m_requestParam;
						args_js.set("map_cd",ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
						args_js.set("area_cd",ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
						args_js.set("dungeon_cd",ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));

						string type_code = string.Empty;
						if(param.type == ApiCommonData.DungeonType.Event)
							type_code = "E";
						else
							type_code = "R";
						
						type_code += param.rank.ToString("00");
						
						args_js.set("rank_cd",type_code);
						args_js.set("type", (int)param.type);
					}
					break;

				// get_first_chapter_route sends no parameters and takes JSONObject.NullObject as
				// its argument object.
				default:
					args_js = JSONObject.NullObject;
					break;
				}

				// Every request carries the current local time in ticks as its signature.
				args_js.set("signature",DateTime.Now.Ticks.ToString());

				arg_dic.Add("args", args_js);

				return arg_dic;
			}
		}
		
		public override ActionResult ResponseCallback(JSONObject _json)
		{
			ActionResult result = new ActionResult();
			
			bool is_ok = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			is_ok = ActionApi.IsOKCheck(_json, ref error_code);
			
			switch( m_actionName )
			{
			case ActionName.get_rank:
				{
					ResponseParam_get_rank res = new ResponseParam_get_rank();

					JSONObject dungeon_progress_json = _json.get ("dungeon_progress");
					ApiCommonData.ParseDungeonProgress(dungeon_progress_json, ref res.dungeon_progress);

					// Ranks and lotset data are parsed only when dungeon_progress has no
					// dungeon_cd; with a dungeon_cd, the reply is used for its progress alone.
					if (string.IsNullOrEmpty(res.dungeon_progress.dungeon_cd))
					{
						JSONObject rank_info_json = JSONHelper.GetJSONObject(_json,"ranks");
						if(rank_info_json != null)
						{
							int count = JSONHelper.GetArrayCount(rank_info_json);
							if(count > 0)
							{
								// rank_info stays null when ranks is absent or empty, and this
								// feeds into is_ok below.
								res.rank_info = new ApiCommonData.DungeonRankInfo[count];
								for(int i=0; i<count; i++)
								{
									JSONObject rank_single_json = JSONHelper.GetJSONObjectInArray(rank_info_json, i);
									ApiCommonData.ParseDungeonRankInfo(rank_single_json,ref res.rank_info[i]);
								}
							}
						}

						JSONObject lotset_json = JSONHelper.GetJSONObject(_json, "dungeon_lotset");

						if(lotset_json != null)
						{
							// The lotset's dairy_count key is stored as the fairy coin lot count.
							res.lot_count_by_fairy_coin = JSONHelper.GetInt(lotset_json, "dairy_count");
							string last_lot_time = JSONHelper.GetString(lotset_json, "updated_at");
							if(!string.IsNullOrEmpty(last_lot_time))
							{
								long unix_time = 0;
								// updated_at must be an integer string for FromUnixTimeJP. An
								// empty value sets DateTime.MinValue, and an unparsable one leaves
								// the field at its default, which is also DateTime.MinValue.
								if(long.TryParse(last_lot_time,out unix_time))
								{
									res.last_lot_by_fairy_coin = ApiCommonData.DataUtil.FromUnixTimeJP(unix_time);
								}
							}
							else
							{
								res.last_lot_by_fairy_coin = DateTime.MinValue;
							}
						}
					}

					// Success means a rank list was parsed or dungeon_progress carries a
					// dungeon_cd. This replaces the IsOKCheck result, while error_code keeps its
					// value.
					is_ok = (res.rank_info != null || !string.IsNullOrEmpty(res.dungeon_progress.dungeon_cd));

					result.responses = res;
				}
				break;
				
			case ActionName.get_route:
				{
					ResponseParam_get_route res = new ResponseParam_get_route();

					ApiCommonData.ParseDungeonRouteInfo(_json,ref res.route_info);

					// All three route arrays must be present and non-empty for success, whatever
					// IsOKCheck returned.
					is_ok = res.route_info.route_array != null && res.route_info.route_array.Length > 0 && 
							res.route_info.route_progress != null && res.route_info.route_progress.Length > 0 &&
							res.route_info.route_status_array != null && res.route_info.route_status_array.Length > 0;

					result.responses = res;
				}
				break;

			case ActionName.get_floor:
				{
					ResponseParam_get_floor res = new ResponseParam_get_floor();
					
					ApiCommonData.ParseDungeonFloorInfo(_json,ref res.floor_info);
					JSONObject route_status_array_json = _json.get("route_status_array");
					// Each entry becomes true when non-zero, so a reply array [1, 0, 2] gives
					// {true, false, true}. A missing, non-array or empty value leaves
					// route_status_array null.
					if(route_status_array_json != null && route_status_array_json.IsArray && route_status_array_json.arraySize > 0)
					{
						res.route_status_array = new bool[route_status_array_json.arraySize];
						for(int i=0; i<route_status_array_json.arraySize; i++)
						{
							res.route_status_array[i] = !(JSONHelper.GetInt(route_status_array_json,i) == 0);
						}
					}

					result.responses = res;

					// Success needs non-empty floor_array, floor_progress and route_status_array;
					// if any one is missing, is_ok is false.
					is_ok = res.floor_info.floor_array != null && res.floor_info.floor_array.Length > 0 && 
						res.floor_info.floor_progress != null && res.floor_info.floor_progress.Length > 0 &&
							res.route_status_array != null && res.route_status_array.Length > 0;
				}
				break;

			case ActionName.get_perfect_complete_bonus:
				{
					ResponseParam_get_perfect_complete_bonus res = new ResponseParam_get_perfect_complete_bonus();

					res.clear_count = JSONHelper.GetInt(_json, "clear_count");
					res.perfect_bonus_count = JSONHelper.GetInt(_json, "perfect_bonus_count");

					// Success is forced to true whatever IsOKCheck returned; error_code still
					// carries its value.
					is_ok = true;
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
		
		public class RequestParam_get_floor : NetAction.RequestParam
		{
			public int dungeon_id;
			
			public int rank;
			
			public ApiCommonData.DungeonType type;
			
			public int route_number;
		}
		
		public class ResponseParam_get_floor:ActionResult.Response
		{
			public ApiCommonData.DungeonFloorInfo floor_info;
			public bool[] route_status_array;
		}

		public class RequestParam_get_rank : NetAction.RequestParam
		{
			public int dungeon_id;
		}
		
		/// <summary>
		/// Holds either dungeon_progress alone or, when it has no dungeon_cd, the rank list and the
		/// fairy coin lot data.
		/// </summary>
		public class ResponseParam_get_rank:ActionResult.Response
		{
			public ApiCommonData.DungeonRankInfo[] rank_info;
			public ApiCommonData.DungeonProgress dungeon_progress;

			public int lot_count_by_fairy_coin;
			public DateTime last_lot_by_fairy_coin;
		}

		public class RequestParam_get_route : NetAction.RequestParam
		{
			public int dungeon_id;
			
			public int rank;
			
			public ApiCommonData.DungeonType type;
		}
		
		public class ResponseParam_get_route : ActionResult.Response
		{
			public ApiCommonData.DungeonRouteInfo route_info;
		}

		public class RequestParam_get_perfect_complete_bonus : NetAction.RequestParam
		{
			public int dungeon_id;
			public int rank;
			public ApiCommonData.DungeonType type;
		}

		public class ResponseParam_get_perfect_complete_bonus : ActionResult.Response
		{
			public int clear_count;
			public int perfect_bonus_count;
		}
		
	}
}
