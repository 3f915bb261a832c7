/*
 * Builds calls to a server-side stored script and turns its JSON replies into typed response
 * structures for three actions: deleting game data, fetching one named category of game data, and
 * fetching selected quest or dungeon entries. The constructor stores the action and its request
 * object. The args property reads both to build the call, and ResponseCallback reads them again to
 * choose a parser, so the request object's type must match the action. ParseGameData switches on
 * the requested category and fills only the matching response fields, leaving every other field at
 * its default. The dungeon parsers go from map to rank to route and floor progress, and they
 * derive each rank's type and id from its key name.
 */
using UnityEngine;
using libgss;
using System;
using System.Collections.Generic;

namespace Net
{
	/// <summary>
	/// One instance serves one call. The action chosen at construction decides both the arguments
	/// that are sent and the parser that reads the reply.
	/// </summary>
	public class GameDataStoredAction : NetAction
	{
		/// <summary>
		/// Carries no fields, and args adds no "args" entry for this action.
		/// </summary>
		public class RequestParam_delete_game_data : RequestParam
		{
		}
		/// <summary>
		/// Has no fields of its own. ResponseCallback fills only is_ok and error_code on it.
		/// </summary>
		public class ResponseParam_delete_game_data : ActionResult.Response
		{
		}
		/// <summary>
		/// Names the single category of game data to fetch.
		/// </summary>
		public class RequestParam_get_gamedata_by_name : RequestParam
		{
			/// <summary>
			/// Each member's ToString text is sent to the server as the argument, and ParseGameData
			/// also switches on the member. Renaming a member therefore changes the request string
			/// and the case that parses the reply.
			/// </summary>
			public enum GameDataType
			{
				invitation_code,
				gold,
				equipment,
				common_item,
				content,
				avatar_information,
				gender,
				fellows,
				charge_item,
				behavior_status,
				quest_status,
				card_status,
				world_shuffle,
				battle_job,
				bar_message,
				login_bonus,
				progress_status,
				field_status,
				dungeon_status,
				production_job,
				gather_skill,
				battle_skill,
				npc_content,
				charge_status,
				age_cd,
				client_context,
			}
			/// <summary>
			/// Read without a null check by both args and ResponseCallback, so it must be set
			/// before the call.
			/// </summary>
			public GameDataType game_data_type;
		}
		/// <summary>
		/// ParseGameData fills only the fields that belong to the requested category. All other
		/// fields keep their defaults, so callers must read the fields that match the type they
		/// asked for.
		/// </summary>
		public class ResponseParam_get_gamedata_by_name : ActionResult.Response
		{
			/// <summary>
			/// The only field that starts with a non-default value. It stays empty unless the
			/// invitation_code category is parsed.
			/// </summary>
			public string invitation_code = string.Empty;
			public int gold;
			/// <summary>
			/// Allocated with five slots. Only slots 0 to 3 are assigned, from job types 1 to 4.
			/// </summary>
			public ApiCommonData.EquipmentInfo[] equipment;
			public ApiCommonData.PlayerContentInfo content;
			public ApiCommonData.ChargeItem charge_item;
			/// <summary>
			/// Filled by the common_item category from the top-level "pouch", "storage",
			/// "important" and "recipe_list" entries.
			/// </summary>
			public struct CommonItemInfo
			{
				public ApiCommonData.ItemInfo pouch;
				/// <summary>
				/// Holds the data read from the JSON key "storage".
				/// </summary>
				public ApiCommonData.ItemInfo strage;
				/// <summary>
				/// Built from an object whose keys are item codes and whose values are counts. It
				/// stays null when that object is missing or empty.
				/// </summary>
				public ApiCommonData.ItemImportant[] important;
				/// <summary>
				/// Every recipe entry gets num 1. Only the item code comes from the JSON.
				/// </summary>
				public ApiCommonData.ItemRecipe[] recipe;
			}
			public CommonItemInfo common_item;
			public ApiCommonData.ChargeStatus charge_status;
			public ApiCommonData.AvatartInfo avatar_info;
			public int age_code;
			public int gender;
			public ApiCommonData.NPCInfo[] fellows_list;
			/// <summary>
			/// stamina, max_stamina and stamina_recovery_time are filled only by the
			/// behavior_status category.
			/// </summary>
			public int stamina;
			public int max_stamina;
			public System.DateTime stamina_recovery_time;
			public ApiCommonData.CardStatus card_status;
			/// <summary>
			/// Read from the "total" key of the card_status object, together with card_status from
			/// "status".
			/// </summary>
			public int fairy_coin_consume_total;
			public ApiCommonData.WorldShuffleInfo world_shuffle;
			/// <summary>
			/// Filled by the battle_job category.
			/// </summary>
			public ApiCommonData.JobStatus job_status;
			public string bar_message;
			/// <summary>
			/// Filled by the login_bonus category.
			/// </summary>
			public struct LoginBonus
			{
				/// <summary>
				/// Stays at its default when "last_received_at" is empty or missing.
				/// </summary>
				public System.DateTime last_received_at;
				public int last_received_days;
			}
			public LoginBonus login_bonus;
			public struct ProgressStatus
			{
				/// <summary>
				/// One entry per key of the "visited_town" object. The key is the town code and the
				/// value is a Unix time string.
				/// </summary>
				public struct VisitedTown
				{
					public string town_cd;
					public System.DateTime visited_at;
				}
				/// <summary>
				/// An entry whose value is empty stays at its default, so town_cd can be null
				/// inside a non-null array.
				/// </summary>
				public VisitedTown[] visited_town;
				public ApiCommonData.TownStatus town_status;
				public ApiCommonData.FameStatus fame_status;
				public ApiCommonData.BattleEncounterInfo battle_encounter_info;
				public string recent_location;
				public ApiCommonData.DungeonProgress dungeon_progress;
				public ApiCommonData.MonsterDenFloorInfo den_progress;
				// gather_encounter
				public struct GatherEncounter
				{
					public string gather_cd;
					public int[] status;
					public int clear_count;
				}
				public GatherEncounter gather_encounter;
				// turtle_race
				public struct TurtleRace
				{
					/// <summary>
					/// Kept as the raw string from the JSON.
					/// </summary>
					public string date;
					public string turtle_list_id;
					public ApiCommonData.TurtleInfo[] turtle_list;
					/// <summary>
					/// Parsed with turtle_list as an input, so the turtle list has to be parsed
					/// first.
					/// </summary>
					public ApiCommonData.TurtleWinOddsInfo[] odds_s;
					public ApiCommonData.TurtleExactaOddsInfo[] odds_w;
					/// <summary>
					/// Filled from the race's "bet" object, not from its "result" object.
					/// </summary>
					public ApiCommonData.TurtleRaceResultInfo result;
					public int win_count;
				}
				public TurtleRace turtle_race;
				// level_up_status
				public struct LevelupStatus
				{
					public ApiCommonData.JobType job;
					/// <summary>
					/// Read as a string and parsed with uint.TryParse, so a missing or unparsable
					/// value becomes 0. The exp field below is read the same way.
					/// </summary>
					public uint current_exp;
					public int current_level;
					public int getting_exp;
					public int getting_skilltip;
					public bool level_up;
					public uint exp;
					public int level;
					public int skilltip;
					public int hp;
					public int mp;
				}
				public LevelupStatus level_up_status;
				// treasure_box_status
				public struct TrBoxStatus
				{
					public int location_id;
                    /// <summary>
                    /// The two digits that follow the first character of rank_cd. For example,
                    /// "R05" gives 5.
                    /// </summary>
                    public int rank;
                    public int object_id;
				}
				public TrBoxStatus treasure_box_status;
				// rankboss_reward
				public struct RankBossReward
				{
					public DateTime cleared_at;
					/// <summary>
					/// Kept as a raw string, while cleared_at is converted from Unix time.
					/// </summary>
					public string receipt_at;
				}
				public RankBossReward rank_boss_reward;
				// boost_effect
				public struct BoostEffect
				{
					public Divination divination;
					public struct Divination
					{
						public int enemy_group;
						/// <summary>
						/// Kept as a raw string with no date conversion.
						/// </summary>
						public string start_at;
					}
				}
				public BoostEffect boost_effect;
			}
			public ProgressStatus progress_status;
			public ApiCommonData.QuestStatus quest_status;
			/// <summary>
			/// Holds the entire reply serialized back to JSON text. It is not broken into fields.
			/// </summary>
			public string field_status;
			/// <summary>
			/// Filled by Parse_DungeonStatus with one entry per key of the "dungeon_status" object.
			/// </summary>
			public struct DungeonStatus
			{
				public ApiCommonData.Dungeon[] dungeons;
			}
			public DungeonStatus dungeon_status;
			public ApiCommonData.ProductionJobInfo production_job;
			public ApiCommonData.GatherSkill gather_skill;
			/// <summary>
			/// Like field_status, holds the whole reply as JSON text.
			/// </summary>
			public string battle_skill;
			public ApiCommonData.NPCInfo npc_content;
			public ApiCommonData.ClientContextInfo client_context;
		}
		/// <summary>
		/// Asks for individual entries inside the quest_status or dungeon_status fields instead of
		/// a whole category.
		/// </summary>
		public class RequestParam_get_gamedata_by_field : RequestParam
		{
			/// <summary>
			/// The member name becomes the prefix of every argument string. For example,
			/// quest_status with id 7 is sent as "quest_status.7".
			/// </summary>
			public enum GameDataFieldType
			{
				quest_status,
                dungeon_status,
			}
			public GameDataFieldType gamedata_field_type;
			public struct ReqQuestStatusInfo
			{
				/// <summary>
				/// An id of 0 means no entry. It is skipped both when the request is built and when
				/// the reply is parsed.
				/// </summary>
				public uint quest_id;
			}
            public struct ReqDungeonStatusInfo
            {
                public string map_cd;
                /// <summary>
                /// Converts a numeric location id into the full dungeon code. The same code is sent
                /// in the request and is also the key looked up in the reply's dungeon_status
                /// object.
                /// </summary>
                public void SetupLocationID(int _location_id)
                {
                    map_cd = ApiCommonData.DataUtil.ToFullDungeonCode(_location_id);
                }
            }
			/// <summary>
			/// Used only when the field type is quest_status. The order of this array defines the
			/// order of quest_inf in the response.
			/// </summary>
			public ReqQuestStatusInfo[] quest;
            /// <summary>
            /// Used only when the field type is dungeon_status. Its map_cd must be set, for example
            /// through SetupLocationID.
            /// </summary>
            public ReqDungeonStatusInfo dungeon;
		}
		/// <summary>
		/// quest_inf is index-aligned with the request's quest array. dungeon_inf holds the single
		/// dungeon that was asked for.
		/// </summary>
		public class ResponseParam_get_gamedata_by_field : ActionResult.Response
		{
			public ApiCommonData.QuestStatus.QuestInfo[] quest_inf;
            public ApiCommonData.Dungeon dungeon_inf;
		}
		/// <summary>
		/// The member's ToString text is sent as the "key" argument, which tells the stored script
		/// which operation to run.
		/// </summary>
		public enum ActionName
		{
			delete_game_data,
			get_gamedata_by_name,
			get_gamedata_by_field,
		}

		/// <summary>
		/// Set once in the constructor. It selects the branch in both args and ResponseCallback.
		/// </summary>
		private ActionName m_actionName;

		/// <summary>
		/// _req may stay null only for delete_game_data. The get_gamedata_by_name path reads the
		/// request's game_data_type without a null check, and the get_gamedata_by_field path casts
		/// the request to its field type.
		/// </summary>
		public GameDataStoredAction(ActionName _action_name, RequestParam _req = null)
		{
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		
		/// <summary>
		/// Always "execute". The actual operation is selected by the "name" and "key" entries built
		/// in args.
		/// </summary>
		public override string actionName
		{
			get{return "execute";}
		}

		//---------------------------------------------------------------
		// params
		//---------------------------------------------------------------
		public override Dictionary<string,JSONObject> args {
			// For example, get_gamedata_by_name with gold produces name
			// "GameDataRubyStoredScript", key "get_gamedata_by_name", and args holding "gold".
			// delete_game_data produces only name and key.
			get{
				Dictionary<string,JSONObject> d = new Dictionary<string,JSONObject>();
				d.Add("name", new JSONObject("GameDataRubyStoredScript"));
				d.Add("key", new JSONObject(m_actionName.ToString()));
				switch(m_actionName)
				{
				case ActionName.get_gamedata_by_name:
					// The "as" cast yields null for a request of another type, and reading
					// game_data_type from it then throws.
					RequestParam_get_gamedata_by_name req = m_requestParam as RequestParam_get_gamedata_by_name;
					JSONObject args = new JSONObject();
					args.add(req.game_data_type.ToString());
					d.Add("args", args);
					break;
				case ActionName.get_gamedata_by_field:
					// A direct cast, so a request of the wrong type throws InvalidCastException. A
					// null request passes through and becomes JSONObject.NullObject.
					RequestParam_get_gamedata_by_field req_field = (RequestParam_get_gamedata_by_field)m_requestParam;
					JSONObject args_field = CreateJSONFromGameDataField(req_field);
					d.Add("args", args_field);
					break;
				default: break;
				}
				return d;
			}
		}
		/// <summary>
		/// Creates a fresh response for the action, fills it, and stamps is_ok and error_code on
		/// it. The result object is built new on every call, so nothing is kept between calls.
		/// </summary>
		public override ActionResult ResponseCallback(JSONObject _json)
		{
			ActionResult result = new ActionResult();
			bool ret = true;
			NetErrorCode.ErrorCode err = NetErrorCode.ErrorCode.is_ok;
			// IsOKCheck gives both the flag and the error code. The flag is kept only for
			// delete_game_data, because the get cases overwrite ret. err is reported for every
			// action.
			ret = ActionApi.IsOKCheck(_json, ref err);
			switch(m_actionName)
			{
			case ActionName.delete_game_data:
			{
				ResponseParam_delete_game_data res = new ResponseParam_delete_game_data();
				result.responses = res;
			}
			break;	// delete_game_data
			case ActionName.get_gamedata_by_name:
			{
				// From here on, is_ok reflects only whether ParseGameData succeeded, which fails
				// only when avatar data is missing.
				ret = true;
				ResponseParam_get_gamedata_by_name res = new ResponseParam_get_gamedata_by_name();
				RequestParam_get_gamedata_by_name req = m_requestParam as RequestParam_get_gamedata_by_name;
						// Uses the same category that args sent, so the reply is read under the
						// matching keys.
						ret = ParseGameData(_json, res, req.game_data_type);
				result.responses = res;
			}
			break;	// get_gamedata_by_name
			case ActionName.get_gamedata_by_field:
			{
				// ParseGameDataField returns nothing, so is_ok stays true for this action whatever
				// the reply holds.
				ret = true;
				ResponseParam_get_gamedata_by_field res = new ResponseParam_get_gamedata_by_field();
				RequestParam_get_gamedata_by_field req = (RequestParam_get_gamedata_by_field)m_requestParam;
				// Missing or unmatched entries simply leave the response fields at their defaults.
				ParseGameDataField(_json, req, ref res);
				result.responses = res;
			}
			break;	// get_gamedata_by_field
			}
			// result.responses is set in every case because the switch covers every ActionName
			// member.
			result.responses.is_ok = ret;
			result.responses.error_code = err;
			return result;
		}
		//---------------------------------------------------------------
		static public bool ParseGameData(JSONObject _json, ResponseParam_get_gamedata_by_name _out_res, RequestParam_get_gamedata_by_name.GameDataType _type)
		{
			bool ret = true;
			ResponseParam_get_gamedata_by_name res = _out_res;
			switch(_type)
			{
			case RequestParam_get_gamedata_by_name.GameDataType.invitation_code:
			{
				res.invitation_code = JSONHelper.GetString(_json, "invitation_code");
			}
			break;
			case RequestParam_get_gamedata_by_name.GameDataType.gold:
			{
				res.gold = JSONHelper.GetInt(_json, "gold");
			}
			break;
			case RequestParam_get_gamedata_by_name.GameDataType.equipment:
			{
                JSONObject eq_obj = _json.get("equipment");
				// The array has five slots, but the loop assigns only indices 0 to 3, each from
				// the job type one higher (job 1 goes into slot 0).
				res.equipment = new ApiCommonData.EquipmentInfo[5];
				for(int i = 1; i < 5; ++ i)
				{
					ApiCommonData.JobType job = (ApiCommonData.JobType)i;
					res.equipment[i-1] = new ApiCommonData.EquipmentInfo();
					// The job's label is used as the key under "equipment".
					JSONObject job_obj = eq_obj.get(LabeledEnum.ToLabel(job));
					// A job with no entry keeps the freshly created default info.
					if(null == job_obj){ continue; }//スルー
					ApiCommonData.ParseEquipmentInfoMine(job_obj, ref res.equipment[i-1]);
				}
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.content:
			{
				JSONObject json = _json.get("content");
				res.content = new ApiCommonData.PlayerContentInfo();
				ApiCommonData.ParsePlayerContentInfo(json, ref res.content);
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.charge_item:
			{
				res.charge_item = new ApiCommonData.ChargeItem();
				ApiCommonData.ParseChargeItemInfo(_json, ref res.charge_item);
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.common_item:
			{
				res.common_item = new ResponseParam_get_gamedata_by_name.CommonItemInfo();
				ApiCommonData.ParseItemInfo(_json.get("pouch"), ref res.common_item.pouch);
				ApiCommonData.ParseItemInfo(_json.get("storage"), ref res.common_item.strage);
				JSONObject important = _json.get("important");
				// Each key is an item code and each value is a count. For example, {"101": 3}
				// gives item_cd 101 and num 3. A key that is not an integer makes int.Parse throw.
				if(important != null && important.Keys != null && important.Keys.Length>0)
				{
					string[] keys = important.Keys;
					res.common_item.important = new ApiCommonData.ItemImportant[keys.Length];
					for(int i=0; i<keys.Length; ++i)
					{
						ApiCommonData.ItemImportant info;
						info = new ApiCommonData.ItemImportant();
						info.item_cd = int.Parse(keys[i]);
						info.num = JSONHelper.GetInt(important, keys[i]);
						res.common_item.important[i] = info;
					}
				}
				JSONObject recipe = _json.get("recipe_list");
				// Each array element is an item code string. An unparsable code leaves item_cd 0
				// because TryParse writes 0 on failure.
				if(recipe != null && recipe.IsArray && recipe.arraySize>0)
				{
					res.common_item.recipe = new ApiCommonData.ItemRecipe[recipe.arraySize];
					for(int i=0; i<recipe.arraySize; ++i)
					{
						string cd = JSONHelper.GetString(recipe, i);
						int.TryParse(cd, out res.common_item.recipe[i].item_cd);
						res.common_item.recipe[i].num = 1;
					}
				}
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.behavior_status:
			{
				res.stamina = JSONHelper.GetInt(_json, "stamina");
				res.max_stamina = JSONHelper.GetInt(_json, "max_stamina");
				string s = JSONHelper.GetString(_json, "stamina_recovery_time");
				// The recovery time arrives as a string and is converted by DataUtil.ToDateTime.
				res.stamina_recovery_time = ApiCommonData.DataUtil.ToDateTime(s);
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.fellows:
			{
				JSONObject fellows = _json.get("fellows");
				// When "fellows" is absent, fellows_list is left as it was. When the array is
				// empty, it is set to null explicitly.
				if(fellows != null)
				{
					int length = JSONHelper.GetArrayCount(fellows);
					if(length>0)
					{
						res.fellows_list = new ApiCommonData.NPCInfo[length];
						for(int i=0; i<length; ++i)
						{
							JSONObject obj = JSONHelper.GetJSONObjectInArray(fellows, i);
							// Each parsed NPC is written straight into its slot of the newly
							// allocated array.
							ApiCommonData.ParseNPCInfo(obj, ref res.fellows_list[i]);
						}
					}else
					{
						res.fellows_list = null;
					}
				}
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.avatar_information:
			{
				JSONObject avatar = _json.get("avatar_information");
				if(avatar != null)
				{
					ApiCommonData.ParseAvatarInfo(avatar, ref res.avatar_info);
				}else
				{
					// This is the only failure this method reports. The caller sees it through
					// is_ok.
					ret = false;
				}
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.age_cd:
			{
				res.age_code = JSONHelper.GetInt(_json, "age_cd");
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.gender:
			{
				res.gender = JSONHelper.GetInt(_json, "gender");
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.quest_status:
			{
				JSONObject quest_st = _json.get("quest_status");
				if(quest_st != null)
				{
					Debug.Log("#### OBJ_COUNT: " + quest_st.arraySize);
					ApiCommonData.ParseQuestStatus(quest_st, ref res.quest_status);
				}
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.card_status:
			{
				JSONObject card = _json.get("card_status");
				if(card != null)
				{
					// The integer "status" is cast directly to the CardStatus enum, so a value
					// with no matching member still casts.
					res.card_status = (ApiCommonData.CardStatus)JSONHelper.GetInt(card, "status");
					res.fairy_coin_consume_total = JSONHelper.GetInt(card, "total");
				}
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.world_shuffle:
			{
				JSONObject js = _json.get("world_shuffle");
				ApiCommonData.ParseWorldShuffleInfo(js, ref res.world_shuffle);
			}
			break;
			case RequestParam_get_gamedata_by_name.GameDataType.battle_job:
			{
				JSONObject js = _json.get("battle_job");
				ApiCommonData.ParseJobStatus(js, ref res.job_status);
			}
			break;
			case RequestParam_get_gamedata_by_name.GameDataType.bar_message:
			{
				res.bar_message = JSONHelper.GetString(_json, "bar_message");
			}
			break;
			case RequestParam_get_gamedata_by_name.GameDataType.login_bonus:
			{
				res.login_bonus.last_received_days = JSONHelper.GetInt(_json, "last_received_days");
				string tmp = JSONHelper.GetString(_json, "last_received_at");
				// The timestamp is a numeric string. An unparsable value passes 0 to FromUnixTime.
				if(!string.IsNullOrEmpty(tmp))
				{
					long utc_time = 0;
					long.TryParse(tmp, out utc_time);
					res.login_bonus.last_received_at = ApiCommonData.DataUtil.FromUnixTime(utc_time);
				}
			}
			break;
			case RequestParam_get_gamedata_by_name.GameDataType.progress_status:
			{
				// 行った事があるタウン
                JSONObject sw_obj = _json.get("visited_town");
				// Parses the visited towns only when the value exists and its underlying LitJson
				// node has a real type.
				if(sw_obj != null && sw_obj.available && sw_obj.jsonData.GetJsonType() != LitJson.JsonType.None)
				{
					string[] keys = sw_obj.Keys;
					if(keys != null && sw_obj.available && keys.Length>0)
					{
						// The array length equals the key count even if some values turn out to be
						// empty.
						res.progress_status.visited_town = new ResponseParam_get_gamedata_by_name.ProgressStatus.VisitedTown[keys.Length];
						for(int i=0; i<keys.Length; ++i)
						{
							string tmp = JSONHelper.GetString(sw_obj, keys[i]);
							if(!string.IsNullOrEmpty(tmp))
							{
								long utc_time = 0;
								// For example, the value "100" under some town key gives that key
								// as town_cd and FromUnixTime(100) as visited_at.
								long.TryParse(tmp, out utc_time);
								res.progress_status.visited_town[i].town_cd = keys[i];
								res.progress_status.visited_town[i].visited_at = ApiCommonData.DataUtil.FromUnixTime(utc_time);
							}
						}
					}
				}
				// タウン情報
                JSONObject town_status = _json.get("town_status");
				// town_status and fame_status are passed to their parsers even when the key is
				// missing.
				ApiCommonData.ParseTownStatus(town_status, ref res.progress_status.town_status);
				// 名声システム
                JSONObject fame_status = _json.get("fame_status");
				ApiCommonData.ParseFameStatus(fame_status, ref res.progress_status.fame_status);
				// ダンジョン進行情報
                JSONObject dungeon_progress = _json.get("dungeon_progress");
				if(dungeon_progress != null)
				{
					// dungeon_cd is read from the "dungeon_full_cd" key.
					res.progress_status.dungeon_progress.dungeon_cd = JSONHelper.GetString(dungeon_progress, "dungeon_full_cd");
					res.progress_status.dungeon_progress.rank_cd = JSONHelper.GetString(dungeon_progress, "rank_cd");
					res.progress_status.dungeon_progress.route_number = JSONHelper.GetInt(dungeon_progress, "route_number");
					res.progress_status.dungeon_progress.floor_number = JSONHelper.GetInt(dungeon_progress, "floor_number");
				}else
				{
					// Without a dungeon_progress object, dungeon_cd is set to empty so callers can
					// test for an absent dungeon.
					res.progress_status.dungeon_progress.dungeon_cd = string.Empty;
				}

				// モンスター巣窟状態
                JSONObject den_progress = _json.get("den_progress");
				if(den_progress != null)
				{
					ApiCommonData.ParseMonsterDenFloorInfo(den_progress, ref res.progress_status.den_progress);
				}
				
				// 戦闘情報
                JSONObject battle_encounter = _json.get("battle_encounter_info");
				if(battle_encounter != null)
				{
					ApiCommonData.Parse_ProgressStatus_BattleEncounterInfo(battle_encounter, ref res.progress_status.battle_encounter_info);
				}

				// 最後のマップ情報
				JSONObject recent_location = _json.get("recent_location");
				if(recent_location != null)
				{
					// Stores the string form of the JSON value instead of parsing it.
					res.progress_status.recent_location = recent_location.toString();
				}

				// ランクボスレアアイテム受け取り
				JSONObject rank_boss_reward = _json.get("rank_boss_reward");
				if(rank_boss_reward != null)
				{
					// cleared_at is read from the key "cleared_at" inside the object, while
					// receipt_at stays a raw string.
					string tmp = JSONHelper.GetString(rank_boss_reward, "cleared_at");
					long utc_time = 0;
					// A missing or unparsable value becomes FromUnixTime(0).
					long.TryParse(tmp, out utc_time);
					res.progress_status.rank_boss_reward.cleared_at = ApiCommonData.DataUtil.FromUnixTime(utc_time);
					res.progress_status.rank_boss_reward.receipt_at = JSONHelper.GetString(rank_boss_reward, "receipt_at");
				}

				// ブースト状態
				JSONObject boost_effect = _json.get("boost_effect");
				if(boost_effect != null)
				{
					// 占い
					JSONObject divination = boost_effect.get("divination");
					if(divination != null)
					{
						// enemy_group is an integer, but start_at stays a raw string.
						res.progress_status.boost_effect.divination.enemy_group = JSONHelper.GetInt(divination, "enemy_group");
						res.progress_status.boost_effect.divination.start_at = JSONHelper.GetString(divination, "start_at");
					}
				}

				// タートルレース
				JSONObject turtle_race = _json.get("turtle_race");
				if(turtle_race != null)
				{
					res.progress_status.turtle_race.date = JSONHelper.GetString(turtle_race, "date");
                    JSONObject result = turtle_race.get("result");
					if(result != null)
					{
						res.progress_status.turtle_race.turtle_list_id = JSONHelper.GetString(result, "turtle_list_id");
						// The turtle list, the win odds and the exacta odds are all read from the
						// same "result" object, in this order, because the win odds need the list.
						ApiCommonData.ParseTurtleInfo(result, ref res.progress_status.turtle_race.turtle_list);
						ApiCommonData.ParseTurtleWinOddsInfo(result, res.progress_status.turtle_race.turtle_list, ref res.progress_status.turtle_race.odds_s);
						ApiCommonData.ParseTurtleExactaOddsInfo(result, ref res.progress_status.turtle_race.odds_w);
					}
                    JSONObject bet = turtle_race.get("bet");
					if(bet != null)
					{
						ApiCommonData.ParseTurtleRaceResultInfo(bet, ref res.progress_status.turtle_race.result);
					}
					res.progress_status.turtle_race.win_count = JSONHelper.GetInt(turtle_race, "win_count");
				}
				
				// 採取情報
				JSONObject gather_encounter = _json.get("gather_encounter");
				if(gather_encounter != null)
				{
					res.progress_status.gather_encounter.gather_cd = JSONHelper.GetString(gather_encounter, "gather_cd");
					res.progress_status.gather_encounter.clear_count = JSONHelper.GetInt(gather_encounter, "clear_count");
					// status is taken as an integer array.
					res.progress_status.gather_encounter.status = JSONHelper.GetIntArray(gather_encounter, "status");
				}
					
				// レベルアップ情報
				JSONObject level_up_status = _json.get("level_up_status");
				if(level_up_status != null)
				{
					string s = JSONHelper.GetString(level_up_status, "job");
					// The job string acts as a gate. Without it, none of the level-up fields,
					// including hp and mp, are read.
					if(!string.IsNullOrEmpty(s))
					{
						// The job label is mapped back to JobType through LabeledEnum.
						res.progress_status.level_up_status.job = LabeledEnum.ToEnum<ApiCommonData.JobType>(s);
						string sk = JSONHelper.GetString(level_up_status, "current_exp");
						uint.TryParse(sk, out res.progress_status.level_up_status.current_exp);
						res.progress_status.level_up_status.current_level = JSONHelper.GetInt(level_up_status, "current_level");
						res.progress_status.level_up_status.getting_exp = JSONHelper.GetInt(level_up_status, "getting_exp");
						res.progress_status.level_up_status.getting_skilltip = JSONHelper.GetInt(level_up_status, "getting_skilltip");
						res.progress_status.level_up_status.level_up = JSONHelper.GetBool(level_up_status, "level_up");
						string ss = JSONHelper.GetString(level_up_status, "exp");
						uint.TryParse(ss, out res.progress_status.level_up_status.exp);
						res.progress_status.level_up_status.level = JSONHelper.GetInt(level_up_status, "level");
						res.progress_status.level_up_status.skilltip = JSONHelper.GetInt(level_up_status, "skilltip");
                        JSONObject status = level_up_status.get("status");
						if(status != null)
						{
							res.progress_status.level_up_status.hp = JSONHelper.GetInt(status, "hp");
							res.progress_status.level_up_status.mp = JSONHelper.GetInt(status, "mp");
						}
					}
				}
				/////////////////////////////////
				// 宝箱履歴から
				res.progress_status.treasure_box_status.location_id = 0;
				// Treats the reply itself as an array of entries and takes the first one that has
				// "box_cd". Which box that is depends on the order the server uses.
				int arr_length	= JSONHelper.GetArrayCount(_json);
				for(int i=0; i<arr_length; ++i)
				{
                    JSONObject jo = JSONHelper.GetJSONObjectInArray(_json, i);
					//宝箱で検索
					if(jo != null)
					{
						if(jo.contains("box_cd") == false)
						{
							continue;
						}
                        string m_cd			= JSONHelper.GetString(jo, "map_cd");
                        string a_cd			= JSONHelper.GetString(jo, "area_cd");
                        string d_cd			= JSONHelper.GetString(jo, "dungeon_cd");
						// A missing dungeon_cd or rank_cd is turned into an empty string so the
						// concatenation and the checks below do not meet null.
						if(d_cd == null){ d_cd = string.Empty; }
                        string rank_cd		= JSONHelper.GetString(jo, "rank_cd");
						if(rank_cd == null){ rank_cd = string.Empty; }

						int location_id = 0;

						// button_code concatenates the map, area and dungeon codes. It is used
						// only when a dungeon code is present.
						string button_code = m_cd + a_cd + d_cd;
						if(string.IsNullOrEmpty(d_cd))
						{
							// Without a dungeon code, the location is the area id computed from
							// the map and area codes.
							location_id = (int)ApiCommonData.DataUtil.ToAreaID(m_cd, a_cd);
						}else
						{
							location_id = ApiCommonData.DataUtil.ToLocaionId(button_code);
						}
						
						int lank = 0;
						// Takes the two characters after the first one. For example, "R05" gives 5
						// and "E12" gives 12. A code shorter than three characters, or non-numeric
						// digits, leave 0.
						if(!string.IsNullOrEmpty(rank_cd) && rank_cd.Length>=3)
						{
							int.TryParse(rank_cd.Substring(1,2), out lank);
						}
						
                        int object_id = JSONHelper.GetInt(jo, "object_id");
						
						res.progress_status.treasure_box_status.location_id	= location_id;
						res.progress_status.treasure_box_status.rank		= lank;
						res.progress_status.treasure_box_status.object_id	= object_id;
						//   いちばん最後の宝箱のみにしないとならない
						break;
					}
				}
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.field_status:
			{
				// Keeps the whole reply as JSON text for later handling.
				res.field_status = _json.toJson();
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.dungeon_status:
			{
				JSONObject dungeon_inf = _json.get("dungeon_status");
				if(dungeon_inf != null)
				{
					Parse_DungeonStatus(dungeon_inf, ref res.dungeon_status);
				}
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.production_job:
			{
                // Looks the object up through a one-key path.
                JSONObject production_job = JSONHelper.GetJSONObjectByKeyArray(_json, new string[]{"production_job"});
				ApiCommonData.ParseProductionJob(production_job, ref res.production_job);
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.gather_skill:
			{
                JSONObject gather_skill = JSONHelper.GetJSONObjectByKeyArray(_json, new string[]{"gather_skill"});
				ApiCommonData.ParseGatherSkill(gather_skill, ref res.gather_skill);
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.battle_skill:
			{
				res.battle_skill = _json.toJson();
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.npc_content:
			{
				JSONObject json = _json.get("npc_content");
				if(null != json)
				{
					ApiCommonData.ParseNPCInfo(json, ref res.npc_content);
					Debug.Log("NPCInfo => " + json.toJson());
				}
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.charge_status:
			{
				ApiCommonData.ParseChargeStatus(_json, ref res.charge_status);
			}break;
			case RequestParam_get_gamedata_by_name.GameDataType.client_context:
			{
				JSONObject json = _json.get("client_context");
				if(null != json)
				{
					ApiCommonData.ParseClientContextInfo(json, ref res.client_context);
				}
			}break;
			default: break;
			}
			return ret;
		}
		//---------------------------------------------------------------
		static public JSONObject CreateJSONFromGameDataField(RequestParam_get_gamedata_by_field _req_field_inf)
		{
			// A null request produces JSONObject.NullObject instead of an empty argument list.
			if(null == _req_field_inf){ return JSONObject.NullObject; }
			JSONObject json = new JSONObject();
			switch(_req_field_inf.gamedata_field_type)
			{
			case RequestParam_get_gamedata_by_field.GameDataFieldType.quest_status:
			{
				// info from quest_id
				if(_req_field_inf.quest != null && _req_field_inf.quest.Length>0)
				{
					RequestParam_get_gamedata_by_field.ReqQuestStatusInfo q;
					foreach(RequestParam_get_gamedata_by_field.ReqQuestStatusInfo qt in _req_field_inf.quest)
					{
						q = qt;
						if(q.quest_id == 0){continue;}
						string param_str = _req_field_inf.gamedata_field_type.ToString()+".";
						param_str += q.quest_id.ToString();
						json.add(param_str); 
					}
				}
			}break;
			case RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status:
			{
				// Sends "dungeon_status." followed by the map code. A null map_cd leaves only the
				// prefix, because string concatenation treats null as empty.
				string param_str = _req_field_inf.gamedata_field_type.ToString()+".";
				param_str += _req_field_inf.dungeon.map_cd;
				json.add(param_str); 
			}break;
			default: break;
			}
			return json;
		}
		//---------------------------------------------------------------
		static public void ParseGameDataField(JSONObject _json, RequestParam_get_gamedata_by_field _req_field_inf, ref ResponseParam_get_gamedata_by_field _res_field_inf)
		{
			// Returns with the response untouched when the reply is missing or unavailable, or
			// when the request is null.
			if(null == _json || !_json.available || null == _req_field_inf){ return; }
			switch(_req_field_inf.gamedata_field_type)
			{
			case RequestParam_get_gamedata_by_field.GameDataFieldType.quest_status:
			{
				bool invalid_data = false;
                JSONObject qstatus = _json.get("quest_status");
				invalid_data |= (null == qstatus);
				// Quest parsing also needs a non-empty request list, because the output array is
				// sized from it.
				invalid_data |= (null == _req_field_inf.quest || 0 >= _req_field_inf.quest.Length);
				if(!invalid_data)
				{
					// One slot per requested quest, so index i of the output matches index i of
					// the request. Skipped ids and ids missing from the reply leave default slots.
					_res_field_inf.quest_inf = new ApiCommonData.QuestStatus.QuestInfo[_req_field_inf.quest.Length];
					for(int i=0; i<_res_field_inf.quest_inf.Length; ++i)
					{
						uint quest_id = _req_field_inf.quest[i].quest_id;
						if(quest_id == 0)
						{
							continue;
						}
                        // Quests in the reply are keyed by the decimal string of their id.
                        JSONObject json = qstatus.get(quest_id.ToString());
						if(null != json){
							_res_field_inf.quest_inf[i].quest_cd = quest_id.ToString();
							ApiCommonData.ParseQuestInfo(json, ref _res_field_inf.quest_inf[i]);
						}
					}
				}
			}break;
			case RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status:
			{
                JSONObject dungeon_status = _json.get("dungeon_status");
				if(null != dungeon_status)
				{
                    JSONObject dungeon = dungeon_status.get(_req_field_inf.dungeon.map_cd);
					if(null != dungeon)
					{
						// map_id is derived from the same map code that served as the lookup key.
						// It is set only when that dungeon is present in the reply.
						_res_field_inf.dungeon_inf.map_id = ApiCommonData.DataUtil.ToLocaionId(_req_field_inf.dungeon.map_cd);
						Parse_DungeonStatus_Dungeon(dungeon, ref _res_field_inf.dungeon_inf);
					}
				}
			}break;
			default: break;
			}
		}
		//---------------------------------------------------------------/
		// Mock
		static public void ParseGameDataFieldMock(JSONObject _json, RequestParam_get_gamedata_by_field _req_field_inf, ref ResponseParam_get_gamedata_by_field _res_field_inf)
		{
			if(null == _json || !_json.available || null == _req_field_inf){ return; }
			switch(_req_field_inf.gamedata_field_type)
			{
			case RequestParam_get_gamedata_by_field.GameDataFieldType.quest_status:
			{
			}break;
			case RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status:
			{
			}break;
			default: break;
			}
		}
		//---------------------------------------------------------------
		static public void Parse_DungeonStatus(JSONObject _json, ref ResponseParam_get_gamedata_by_name.DungeonStatus _status)
		{
			// Expects a non-empty JSON object whose keys are dungeon map codes. arraySize is used
			// as the count of those keys.
			if(null == _json || !_json.available || !_json.IsObject || _json.arraySize <= 0){ return; }
			_status.dungeons = new ApiCommonData.Dungeon[_json.arraySize];
			// Key d and the value taken by index d are assumed to belong to the same entry, so the
			// key order and the value order must agree.
			string[] dungeon_names = _json.Keys;
			for(int d=0; d<_status.dungeons.Length; ++d)
			{
				// Each dungeon's map_id comes from its key through ToLocaionId before its ranks
				// are parsed.
				int map_id = ApiCommonData.DataUtil.ToLocaionId(dungeon_names[d]);
				_status.dungeons[d].map_id = map_id;
                Parse_DungeonStatus_Dungeon(JSONHelper.GetJSONObjectInArray(_json, d), ref _status.dungeons[d]);
			}
		}
		//---------------------------------------------------------------
		static public void Parse_DungeonStatus_Dungeon(JSONObject _json, ref ApiCommonData.Dungeon _dungeon)
		{
			// Reads retry_wait, then treats every key starting with 'R' or 'E' as a rank. For
			// example, keys {"retry_wait", "R1", "E2"} give two ranks: Normal 1 and Event 2.
			// "retry_wait" starts with a lowercase 'r', so it is not a rank.
			if(null == _json || !_json.available || !_json.IsObject || _json.arraySize <= 0){ return; }
			_dungeon.retry_wait = JSONHelper.GetInt(_json, "retry_wait");
			string[] rank_names = _json.Keys;
			// Three parallel lists keep each rank key aligned with its id and type, so that the
			// output array can be sized exactly.
			List<string> keys = new List<string>();
			List<int> ids = new List<int>();
			List<ApiCommonData.Dungeon.Rank.Type> types = new List<ApiCommonData.Dungeon.Rank.Type>();
			for(int r=0; r<_json.arraySize; ++r)
			{
				ApiCommonData.Dungeon.Rank.Type type = GetDungeonRankTypeFromKeyName(rank_names[r]);
				if(ApiCommonData.Dungeon.Rank.Type.None != type)
				{
					keys.Add(rank_names[r]);
					ids.Add(GetDungeonRankIdFromKeyName(rank_names[r]));
					types.Add(type);
				}
			}
			// With no rank keys, ranks keeps whatever value it had before.
			if(keys.Count <= 0)
			{
				return;
			}
			_dungeon.ranks = new ApiCommonData.Dungeon.Rank[keys.Count];
			for(int k=0; k<_dungeon.ranks.Length; ++k)
			{
				_dungeon.ranks[k].id = ids[k];
				_dungeon.ranks[k].type = types[k];
				Parse_DungeonStatus_Dungeon_Rank(_json.get(keys[k]), ref _dungeon.ranks[k]);
			}
		}
		//---------------------------------------------------------------
		static public void Parse_DungeonStatus_Dungeon_Rank(JSONObject _json, ref ApiCommonData.Dungeon.Rank _rank)
		{
			// Returns without changes unless _json is a non-empty object. first_clear_at is stored
			// as a raw string.
			if(null == _json || !_json.available || !_json.IsObject || _json.arraySize <= 0){ return; }
			_rank.first_clear_at = JSONHelper.GetString(_json, "first_clear_at");
			_rank.perfect_bonus_count = JSONHelper.GetInt(_json, "perfect_bonus_count");
			_rank.clear_count = JSONHelper.GetInt(_json, "clear_count");
			_rank.rank_status = JSONHelper.GetInt(_json, "rank_status");
            JSONObject rank_progress = _json.get("rank_progress");
			if(null != rank_progress)
			{
				_rank.rank_progress.kill_count = JSONHelper.GetInt(rank_progress, "kill_count");
				_rank.rank_progress.defeat_count = JSONHelper.GetInt(rank_progress, "defeat_count");
				_rank.rank_progress.give_up_count = JSONHelper.GetInt(rank_progress, "give_up_count");
				_rank.rank_progress.continue_count = JSONHelper.GetInt(rank_progress, "continue_count");
				_rank.rank_progress.escape_count = JSONHelper.GetInt(rank_progress, "escape_count");
				_rank.rank_progress.gain_exp = JSONHelper.GetInt(rank_progress, "gain_exp");
				_rank.rank_progress.gain_gold = JSONHelper.GetInt(rank_progress, "gain_gold");
				_rank.rank_progress.total_item_count = JSONHelper.GetInt(rank_progress, "total_item_count");
				_rank.rank_progress.total_rare_item_count = JSONHelper.GetInt(rank_progress, "total_rare_item_count");
                JSONObject route_info = rank_progress.get("route_info");
				if(null != route_info)
				{
					// Seeds arrive as strings and are parsed into long. A failed parse gives 0.
					long wk_seed = 0;
					long.TryParse(JSONHelper.GetString(route_info, "route_seed"), out wk_seed);
					_rank.rank_progress.route_info.route_seed = wk_seed;
					_rank.rank_progress.route_info.route_array = JSONHelper.GetIntArray(route_info, "route_array");
					_rank.rank_progress.route_info.route_status_array = JSONHelper.GetIntArray(route_info, "route_status_array");
					_rank.rank_progress.route_info.route_progress = JSONHelper.GetIntArray(route_info, "route_progress");
                    JSONObject route_clear = route_info.get("route_clear_gather");
					if(null != route_clear)
					{
						_rank.rank_progress.route_info.route_clear_gather.gather_cd = JSONHelper.GetString(route_clear, "gather_cd");
						_rank.rank_progress.route_info.route_clear_gather.status = JSONHelper.GetIntArray(route_clear, "status");
						_rank.rank_progress.route_info.route_clear_gather.clear_count = JSONHelper.GetInt(route_clear, "clear_count");
						_rank.rank_progress.route_info.route_clear_gather.statuses = JSONHelper.GetIntArray(route_clear, "statuses");
					}
                    JSONObject floor_info = route_info.get("floor_info");
					if(null != floor_info)
					{
						long fi_seed = 0;
						long.TryParse(JSONHelper.GetString(floor_info, "floor_seed"), out fi_seed);
						_rank.rank_progress.route_info.floor_info.floor_seed = fi_seed;

                        JSONObject flr_arr = floor_info.get("floor_array");
						// Builds an n by 4 matrix, one row per element of "floor_array", each row
						// taken from a four-element array.
						if(JSONHelper.IsAvailable(flr_arr) && flr_arr.IsArray && flr_arr.arraySize>0)
						{
							int[,] tmp = new int[flr_arr.arraySize, 4];
							for(int i=0; i<flr_arr.arraySize; ++i)
							{
                                JSONObject obj = flr_arr.get(i);
                                // A row that is not available stays all zeros.
                                if (!JSONHelper.IsAvailable(obj)) { continue; }
								tmp[i,0] = JSONHelper.GetInt(obj, 0);
								tmp[i,1] = JSONHelper.GetInt(obj, 1);
								tmp[i,2] = JSONHelper.GetInt(obj, 2);
								tmp[i,3] = JSONHelper.GetInt(obj, 3);
								// Assigned inside the loop, so the field already refers to the
								// shared matrix once the first available row is read. If no row is
								// available, the field keeps its previous value.
								_rank.rank_progress.route_info.floor_info.floor_array = tmp;
							}
						}
                        JSONObject flr_prog = floor_info.get("floor_progress");
						if(JSONHelper.IsAvailable(flr_prog) && flr_prog.IsArray && flr_prog.arraySize>0)
						{
							// Same scheme as floor_array, with three columns per row.
							int[,] tmp = new int[flr_prog.arraySize, 3];
							for(int i=0; i<flr_prog.arraySize; ++i)
							{
                                JSONObject obj = flr_prog.get(i);
                                if (!JSONHelper.IsAvailable(obj)) { continue; }
								tmp[i,0] = JSONHelper.GetInt(obj, 0);
								tmp[i,1] = JSONHelper.GetInt(obj, 1);
								tmp[i,2] = JSONHelper.GetInt(obj, 2);
								_rank.rank_progress.route_info.floor_info.floor_progress = tmp;
							}
						}
					}

				}
			}
		}
		//---------------------------------------------------------------
		static public ApiCommonData.Dungeon.Rank.Type GetDungeonRankTypeFromKeyName(string _key_name)
		{
			// Looks only at the first character, with case mattering. For example, "R3" gives
			// Normal, "E1" gives Event, and "retry_wait" or an empty or null name gives None.
			if(null == _key_name || 1 > _key_name.Length){ return ApiCommonData.Dungeon.Rank.Type.None; }
			if('R' == _key_name[0])
			{
				return ApiCommonData.Dungeon.Rank.Type.Normal;
			}
			if('E' == _key_name[0])
			{
				return ApiCommonData.Dungeon.Rank.Type.Event;
			}
			return ApiCommonData.Dungeon.Rank.Type.None;
		}
		//---------------------------------------------------------------
		static public int GetDungeonRankIdFromKeyName(string _key_name)
		{
			// Trim removes every leading and trailing 'R' and 'E', then the rest is parsed as an
			// integer. For example, "R3" gives 3, "E12" gives 12 and "RE5" gives 5. A null name or
			// a non-numeric remainder gives 0.
			if(null == _key_name){ return 0; }
			char[] pattern = new char[]{'R','E'};
			string buf = _key_name.Trim(pattern);
			int rank = 0;
			int.TryParse(buf, out rank);
			return rank;
		}
	}
}
