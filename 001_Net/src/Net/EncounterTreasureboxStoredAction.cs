/*
 * Wraps calls to the server script EncounterTreasureboxRubyStoredScript for three steps of a
 * treasure box encounter: the box appearing, releasing its trap, and the final result. The
 * constructor fixes which step an instance stands for and keeps the request object. args casts
 * that object to the step's RequestParam class and turns it into the JSON arguments that are sent.
 * ResponseCallback turns the reply into the step's ResponseParam class. The request object must be
 * of the class that matches the chosen step, or the cast in args throws.
 */
using System;
using System.Collections.Generic;

namespace Net {
	public class EncounterTreasureboxStoredAction : NetAction {
		// アクションの名前.
		public enum ActionName {
			/// <summary>
			/// The numbers only matter inside the client; the step is sent as "key" through
			/// ToString, so renaming a member changes the text the server receives.
			/// </summary>
			encounter_treasure_box = 0,
			trap_release = 1,
			encounter_treasurebox_result = 2,
		}

		/// <summary>
		/// Set once in the constructor and used to pick the branch in both args and
		/// ResponseCallback, so one instance builds the request and reads the reply for the same
		/// step.
		/// </summary>
		private ActionName m_actionName;

		public EncounterTreasureboxStoredAction(ActionName _action_name, RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}

		// リクエストパラメータ.
		public class RequestParam_encounter_treasure_box : RequestParam {
			public int dungeon_id;
			public int location_id;
			public int object_id;
			/// <summary>
			/// When dungeon_id is set, rank is turned into a code by ToDungeonRankCode; otherwise
			/// ToDaimasekiCode is used, and only when rank is nonzero.
			/// </summary>
			public int rank;
		}

		// レスポンスパラメータ.
		public class ResponseParam_encounter_treasure_box : ActionResult.Response {
			public int box_cd;
			public int box_level;
			public string map_cd;
			public string area_cd;
			public string dungeon_cd;
			public string rank_cd;
			/// <summary>
			/// ResponseCallback leaves this at -1 when the reply has no route_number, and does the
			/// same for floor_number.
			/// </summary>
			public int route_number;
			public int floor_number;
			public int object_id;
			public string daimaseki;
			/// <summary>
			/// Stays 0 when the reply has no seed or when its text does not parse as a long.
			/// </summary>
			public long seed;
		}
		// リクエストパラメータ.
		public class RequestParam_trap_release : RequestParam {
			public int dungeon_id;
			public int location_id;
			public int object_id;
			public int rank;
		}

		// レスポンスパラメータ.
		public class ResponseParam_trap_release : ActionResult.Response {
			public int trap_pattern;
			public int box_cd;
			public int box_level;
			public DropItem drop;
			public DropItem drop_sub;
		}
		// リクエストパラメータ.
		public class RequestParam_encounter_treasurebox_result : RequestParam {
			public int dungeon_id;
			public int location_id;
			public int object_id;
			public int rank;
			/// <summary>
			/// Sent as its enum number: NoUse 0, UseFive 1, UseThree 2.
			/// </summary>
			public FairyCoinPattern fairy_coin_pattern;
			public enum FairyCoinPattern {
				NoUse,
				UseFive,
				UseThree,
			}
		}
		public struct drop_item {
			public int item_id;
			public int num;
		}

		// レスポンスパラメータ.
		public class ResponseParam_encounter_treasurebox_result : ActionResult.Response {
			public bool result;
			public DropItem drop;
			public DropItem waste;
		}

		// アクションAPIの名前を返す.
		public override string actionName {
			// All three steps use the same API name; the step itself travels in the "key" entry of
			// args.
			get { return "execute"; }
		}

		// 引数の一覧を送る.
		public override Dictionary<string, libgss.JSONObject> args {
			get {
				Dictionary<string, libgss.JSONObject> ret = new Dictionary<string, libgss.JSONObject>();
				// "name" picks the server script, "key" gives the step by its enum name, and
				// "args" holds the step's parameters built below.
				ret.Add("name", new libgss.JSONObject("EncounterTreasureboxRubyStoredScript"));
				ret.Add("key", new libgss.JSONObject(m_actionName.ToString()));

				libgss.JSONObject args = new libgss.JSONObject();
				#region API引数作成.
				switch (m_actionName) {
					// ==========================================================================
					// トレジャーBOX出現
					// ==========================================================================
				case ActionName.encounter_treasure_box:
					{
						RequestParam_encounter_treasure_box param = (RequestParam_encounter_treasure_box)m_requestParam;
						// A nonzero dungeon_id means the box is in a dungeon, so the codes come
						// from dungeon_id and rank and object_id is not sent. With dungeon_id 0
						// the box is on a field map, so object_id is sent and the map and area
						// codes come from location_id. The other two steps make the same choice,
						// so every step of one box sends the same location fields.
						if (param.dungeon_id != 0) {
							args.set("dungeon_cd", ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));
							args.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
							args.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
							args.set("rank_cd", ApiCommonData.DataUtil.ToDungeonRankCode(param.rank));
						} else {
							args.set("object_id", param.object_id);
							args.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.location_id));
							args.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.location_id));
							// With rank 0, rank_cd is left out of the field-map request.
							if(param.rank != 0) {
								args.set("rank_cd", ApiCommonData.DataUtil.ToDaimasekiCode(param.rank));
							}
						}
					}
					break;

					// ==========================================================================
					// 罠解除
					// ==========================================================================
				case ActionName.trap_release:
					{
						RequestParam_trap_release param = (RequestParam_trap_release)m_requestParam;
						if (param.dungeon_id != 0) {
							args.set("dungeon_cd", ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));
							args.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
							args.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
							args.set("rank_cd", ApiCommonData.DataUtil.ToDungeonRankCode(param.rank));
						} else {
							args.set("object_id", param.object_id);
							args.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.location_id));
							args.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.location_id));
							if(param.rank != 0) {
								args.set("rank_cd", ApiCommonData.DataUtil.ToDaimasekiCode(param.rank));
							}
						}
					}
					break;

					// ==========================================================================
					// トレジャーBOX取得結果
					// ==========================================================================
				case ActionName.encounter_treasurebox_result:
					{
						RequestParam_encounter_treasurebox_result param = (RequestParam_encounter_treasurebox_result)m_requestParam;
						if (param.dungeon_id != 0) {
							args.set("dungeon_cd", ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));
							args.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
							args.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
							args.set("rank_cd", ApiCommonData.DataUtil.ToDungeonRankCode(param.rank));
						} else {
							args.set("object_id", param.object_id);
							args.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.location_id));
							args.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.location_id));
							if(param.rank != 0) {
								args.set("rank_cd", ApiCommonData.DataUtil.ToDaimasekiCode(param.rank));
							}
						}
						// Added after the location fields, whichever branch ran.
						args.set("fairy_coin_pattern", (int)param.fairy_coin_pattern);
					}
					break;
				default:
					args = libgss.JSONObject.NullObject;
					break;
				}
				#endregion API引数作成終わり.

				// シグネチャー.
				args.set("signature", DateTime.Now.Ticks.ToString());

				// ret holds exactly three entries: name, key and args.
				ret.Add("args", args);
				return ret;
			}
		}

		// JSONを受け取ったらレスポンスを作成する.
		public override ActionResult ResponseCallback(libgss.JSONObject _json) {
			ActionResult ret = new ActionResult();

			bool isOk = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			// IsOKCheck sets error_code from the reply. A step branch below may replace isOk but
			// never error_code, so a reply can be marked failed while error_code still reads
			// is_ok.
			isOk = ActionApi.IsOKCheck(_json, ref error_code);

			#region レスポンス作成.
			switch (m_actionName) {
					// ==========================================================================
					// トレジャーBOX出現
					// ==========================================================================
				case ActionName.encounter_treasure_box: {
						ResponseParam_encounter_treasure_box response = new ResponseParam_encounter_treasure_box();
						response.box_cd = JSONHelper.GetInt(_json, "box_cd");
						response.box_level = JSONHelper.GetInt(_json, "box_level");
						response.map_cd = JSONHelper.GetString(_json, "map_cd");
						response.area_cd = JSONHelper.GetString(_json, "area_cd");
						// These keys are optional in the reply, so -1 means "not sent" and a
						// missing key does not read as 0.
						response.route_number = -1;
						response.floor_number = -1;
						if (_json.contains("dungeon_cd")) {
							response.dungeon_cd = JSONHelper.GetString(_json, "dungeon_cd");
						}
						if (_json.contains("rank_cd")) {
							response.rank_cd = JSONHelper.GetString(_json, "rank_cd");
						}
						if (_json.contains("daimaseki")) {
							response.daimaseki = JSONHelper.GetString(_json, "daimaseki");
						}
						if (_json.contains("route_number")) {
							response.route_number = JSONHelper.GetInt(_json, "route_number");
						}
						if (_json.contains("floor_number")) {
							response.floor_number = JSONHelper.GetInt(_json, "floor_number");
						}
						if (_json.contains("object_id")) {
							response.object_id = JSONHelper.GetInt(_json, "object_id");
						}
						if (_json.contains("seed")) {
							// seed arrives as a string. TryParse writes 0 when the text is not a
							// valid long, so a bad seed reads the same as a missing one.
							string seed_str = JSONHelper.GetString(_json, "seed");
							long.TryParse(seed_str, out response.seed);
						}
						// The step's own check then replaces the IsOKCheck result: the reply
						// counts as OK exactly when map_cd is non-empty.
						ret.responses = response;

						// 成否を判定.
						isOk = !String.IsNullOrEmpty(response.map_cd);
					}
					break;

					// ==========================================================================
					// 罠解除
					// ==========================================================================
				case ActionName.trap_release: {
						ResponseParam_trap_release response = new ResponseParam_trap_release();
						response.box_cd = JSONHelper.GetInt(_json, "box_cd");
						response.box_level = JSONHelper.GetInt(_json, "box_level");
						response.trap_pattern = JSONHelper.GetInt(_json, "trap_pattern");
						// drop and drop_sub are optional; when absent, id and num stay 0.
						// ParseDropItem's return value is ignored here, so a malformed drop also
						// ends up with id and num at 0.
						libgss.JSONObject json_obj = _json.get("drop");
						if (json_obj != null) {
							ParseDropItem(json_obj, ref response.drop);
						}
						json_obj = _json.get("drop_sub");
						if (json_obj != null) {
							ParseDropItem(json_obj, ref response.drop_sub);
						}
						// Success is then decided by box_cd alone: a box_cd of 0 marks the reply
						// failed even when IsOKCheck passed.
						ret.responses = response;

						// 成否を判定.
						isOk = response.box_cd != 0;
					}
					break;

					// ==========================================================================
					// トレジャーBOX取得結果
					// ==========================================================================
				case ActionName.encounter_treasurebox_result: {
						ResponseParam_encounter_treasurebox_result response = new ResponseParam_encounter_treasurebox_result();
						libgss.JSONObject json_obj = _json.get("result");
						// result must be a JSON string. If it is missing or not a string, isOk is
						// forced to false; otherwise isOk keeps the IsOKCheck outcome.
						if (json_obj != null && json_obj.available && json_obj.IsString) {
							string success = libgss.JSONObject.ToJsonString(json_obj, null, false);
							// The serialized form keeps its quotes, hence the quoted literal. Only
							// the exact, case-sensitive text Success sets result to true;
							// "success" or "Failed" both give false.
							response.result = (string.Compare("\"Success\"", success) == 0);
						}
						else {
							isOk = false;
						}
						json_obj = _json.get("drop");
						if (json_obj != null) {
							ParseDropItem(json_obj, ref response.drop);
						}
						json_obj = _json.get("waste");
						if (json_obj != null) {
							ParseDropItem(json_obj, ref response.waste);
						}
						ret.responses = response;
					}
					break;
				default:
					break;
			}
			#endregion レスポンス作成終わり.
			ret.responses.is_ok = isOk;
			ret.responses.error_code = error_code;

			return ret;
		}


		/// <summary>
		/// Member names must match the reply's "type" strings exactly, because ParseDropItem maps
		/// them with Enum.Parse.
		/// </summary>
		public enum ItemMasterType {
			Item,//アイテム
			Equipment,//装備
			ImportantItem,//重要アイテム
		}
		public struct DropItem {
			public ItemMasterType master_name;
			public int id;
			public int num;
		}

		//-------------------------------------------------.
		// Privateメンバ関数.
		//-------------------------------------------------.
		private bool ParseDropItem(libgss.JSONObject _json, ref DropItem _drop_item) {
			// Returns true when parsing failed, not when it succeeded. id and num are zeroed
			// first, so a null or unavailable object (which returns false) or any failure leaves
			// an empty drop; master_name is not reset.
			_drop_item.id = 0;
			_drop_item.num = 0;
			bool error = false;
			if (_json != null && _json.available) {
				string master_name = JSONHelper.GetString(_json, "type");
				ItemMasterType type = ItemMasterType.Item;
				try {
					// Enum.Parse is case-sensitive and throws on a null, empty or unknown string.
					// The catch turns that into error, and type stays Item.
					type = (ItemMasterType)Enum.Parse(typeof(ItemMasterType), master_name);
				} catch {
					error = true;
				}

				int id = 0;
				string item_id = JSONHelper.GetString(_json, "id");
				// id arrives as text: "105" gives 105, while "" or "abc" sets error. A failed type
				// and a failed id add up through |=.
				error |= !int.TryParse(item_id, out id);
				
				// The fields are written only when both type and id parsed; num is read last and
				// is not checked.
				if(!error) {
					_drop_item.master_name = type;
					_drop_item.id = id;
					_drop_item.num = JSONHelper.GetInt(_json, "num");
				}
			}
			return error;
		}
	}
}
