/*
 * Converts server JSON payloads, read through libgss JSONObject and JSONHelper, into the
 * value-type structs nested in ApiCommonData, and converts some of those structs back into JSON
 * for requests. Most Parse methods take a JSONObject and a ref struct, fill fields in place and,
 * on unavailable input, return without touching the target, so fields the payload omits keep
 * whatever the caller's struct already held. Composite parsers such as ParseNPCInfo,
 * ParseRouteInfo and ParseClientContextInfo hand each sub-object to a smaller parser. Server keys
 * numbered from 1 are stored as 0-based indices and written back with 1 added. DataUtil holds the
 * code and ID conversions that both directions share.
 */
using System;
using System.Collections.Generic;
using libgss;
using UnityEngine;

namespace Net
{
    /// <summary>
    /// 各種API共通で使われるデータ構造/関数群
    /// </summary>	
    public partial class ApiCommonData {

		/* 参照専用 */
		#region 各種static変数
		/// <summary>
		/// モンスターグループパターンテーブルの数
		/// </summary>
		public const int EnemyGroupPatternNum     = 6;
		/// <summary>
		/// エンカウント群のパターンテーブル
		/// </summary>
		public static int[][] EnemyGroupPatternTable = new int[][]{
			new int[]{0,0,0},
			new int[]{0,0,1},
			new int[]{0,1,2},
			new int[]{0,0},
			new int[]{0,1},
			new int[]{0}
		};	
		#endregion
		
		#region 汎用形式のサーバーアイテム解析
		/// <summary>
		/// Accepts either a JSON array of item objects or one bare item object, so a caller can
		/// pass the field whatever shape the server used. Each element goes through
		/// ParseCommonFormatServerItem, and elements it rejects are dropped. For example, a
		/// three-element array in which one element's type resolves to None yields a two-element
		/// array.
		/// </summary>
		public static ServerItem[] ParseCommonFormatServerItems(JSONObject _json) {
			List<ServerItem> results = new List<ServerItem>();
			// The array branch walks elements by index. Each element is parsed into a fresh
			// ServerItem, so fields from one element cannot leak into the next.
			if (_json.IsArray) {
				int jsonLen = _json.arraySize;
				for (int errorI = 0; errorI < jsonLen; errorI++) {
					var jsonrwe = JSONHelper.GetJSONObjectInArray(_json, errorI);
					var elm = new ServerItem();
					if (ParseCommonFormatServerItem(jsonrwe, ref elm)) {
						results.Add(elm);
					}
				}
			}
			else {
				// A non-array input is treated as a single item, so a one-item response does not
				// need to be wrapped in an array.
				var elm = new ServerItem();
				if (ParseCommonFormatServerItem(_json, ref elm)) {
					results.Add(elm);
				}
			}
			// An empty result becomes null, not a zero-length array, so callers must null-check
			// the return value before reading Length.
			return results.Count > 0 ? results.ToArray() : null;
		}


		
		/// <summary>
		/// 汎用フォーマットの1件のサーバーアイテムをパースする
		///   !!この関数を変更したら、パースパターンをすべて保証すること!!
		/// </summary>
		/// <param name="_json">汎用形式 1件(未パース)</param>
		/// <param name="_item">汎用形式 1件(パース後)</param>
		private static bool ParseCommonFormatServerItem(JSONObject _json, ref ServerItem _item) {
			// The type string is matched against the LabeledEnum labels of ServerItemType, and
			// each label there equals the member name, such as "Gold" or "Item". A result of None
			// makes the method return false, and the caller then drops the entry.
			ServerItemType typeId = LabeledEnum.ToEnum<ServerItemType>(JSONHelper.GetString(_json, "type"));
			if (typeId == ServerItemType.None) {
				return false;
			}
			_item.type = typeId;
			_item.item_num    = JSONHelper.GetInt(_json, "num");
			// A Gold entry carries only an amount, so item_cd is not read for it and keeps the
			// value of the fresh ServerItem, which is 0. The id field of ServerItem is not filled
			// here for any type.
			if (_item.type!=ServerItemType.Gold) {
				   // The integer from "id" is cast to uint, so item_cd holds the same bits as the
				   // parsed int.
				   _item.item_cd = (uint)JSONHelper.GetInt(_json, "id");
			}
			return true;
		}
		#endregion
		
		#region クエスト関連コンバータ
		/// <summary>
		/// Builds quest_info_list from an object whose keys are quest codes. Only keys that parse
		/// as an int count as quests. Other keys are ignored, and each quest code is stored as the
		/// original key string, not as the parsed number.
		/// </summary>
		public static void ParseQuestStatus(JSONObject _json, ref QuestStatus _status) {
			// A null, unavailable or empty object leaves _status untouched, so any earlier
			// quest_info_list survives.
			if (_json == null || !_json.available || _json.arraySize <= 0) return;

			string[] keys = _json.Keys;
			if (keys == null || keys.Length <= 0) return;

			// The first pass only counts numeric keys, so that the array can be allocated at its
			// exact final size before it is filled.
			int quest_info_num = 0;
			for (int i = 0; i < keys.Length; i++) {
				int tmp_int = 0;
				if (int.TryParse(keys[i], out tmp_int)) {
					++quest_info_num;
				}
			}
			// With no numeric key the method returns before allocating, so an existing
			// quest_info_list is kept rather than cleared.
			if (quest_info_num <= 0) return;

			_status.quest_info_list = new QuestStatus.QuestInfo[quest_info_num];

			// quest_cnt advances separately from i because non-numeric keys are skipped. For keys
			// "101", "meta", "205", slot 0 gets "101" and slot 1 gets "205", and the array length
			// is 2.
			int quest_cnt = 0;
			for (int i = 0; i < keys.Length; i++) {
				int tmp_int = 0;
				if (!int.TryParse(keys[i], out tmp_int)) continue;

				JSONObject quest_json = JSONHelper.GetJSONObjectByKeyArray(_json, new string[] { keys[i] });
				_status.quest_info_list[quest_cnt].quest_cd = keys[i];
				// The array element is passed by ref, so ParseQuestInfo writes straight into the
				// struct stored in the array rather than into a copy.
				ParseQuestInfo(quest_json, ref _status.quest_info_list[quest_cnt]);

				++quest_cnt;
			}
		}
		
		/// <summary>
		/// Fills one QuestInfo from a quest object. The quest kind is resolved before town_cd
		/// because the kind decides which key the town code comes from. Lists of purposes and any
		/// NMQ bonus data come from sub-objects through the shared list parsers.
		/// </summary>
		public static void ParseQuestInfo(JSONObject _json, ref QuestStatus.QuestInfo _info) {
			if (_json == null || !_json.available) return;

			_info.clear_count = JSONHelper.GetInt(_json, "clear_count");

			// クエストフェーズ
			_info.phase.phase_no = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(_json, new string[] { "phase", "phase_no" }));

			// クエストの状態
			_info.state = DataUtil.EnumParse<ApiCommonData.QuestState>(JSONHelper.GetString(_json, "status"));

			// クエストの目的
			_info.quest_type = (QuestPurposeType)JSONHelper.GetInt(_json, "quest_type");

			// 想定レベル
			_info.combat_level = JSONHelper.GetInt(_json, "cl");

			// クエスト目的地
			_info.quest_destination.town_cd = JSONHelper.GetString(_json, "quest_destination");

			// 更新日時
			_info.update_at = DataUtil.ToDateTime(JSONHelper.GetString(_json, "update_at"));

			// クエスト種別
			JSONObject quest_kind_json = JSONHelper.GetJSONObjectByKeyArray(_json, new string[] { "quest_kind" });
			// When quest_kind is absent, type becomes None. When it is present, IndexToQuestType
			// maps 0 to NMQ and casts any other value directly, so 0 gives NMQ, 1 gives Story, 2
			// gives Normal and 3 also gives NMQ.
			_info.type = quest_kind_json != null ? ApiCommonData.DataUtil.IndexToQuestType(JSONHelper.GetInt(quest_kind_json)) : ApiCommonData.QuestType.None;

			// 発生地(おつかいクエストの納品場所もこっちに入れる)
			if (_info.type != ApiCommonData.QuestType.NMQ) {
				// Quest types other than NMQ take the origin town from "town_cd". This branch
				// depends on _info.type having been set just above.
				_info.town_cd = JSONHelper.GetString(_json, "town_cd");
			} else {
				// An NMQ quest reads the town from "quest_place_cd" instead, which, per the
				// comment above, is also where an errand quest's delivery location is stored.
				_info.town_cd = JSONHelper.GetString(_json, "quest_place_cd");
			}

			// 討伐列
			ParseQuestPurposeList(JSONHelper.GetJSONObjectByKeyArray(_json, new string[] { "to_defeat" }), ref _info.to_defeat);

			// 入手列
			ParseQuestPurposeList(JSONHelper.GetJSONObjectByKeyArray(_json, new string[] { "achieved" }), ref _info.achieved);

			// 納品目的
			ParseQuestPurposeList(JSONHelper.GetJSONObjectByKeyArray(_json, new string[] { "quest_goal" }), ref _info.quest_goal);

			// NMQパース
			JSONObject json_obj = _json.get("phase");
			// Whenever a "phase" object exists, a new NMQBonusInfo is created, whatever the quest
			// type. When "phase" is missing, nmq_info keeps its previous reference, which is null
			// for a freshly created QuestInfo.
			if (json_obj != null) {
				// NMQBonusInfo is a class, so copies of the enclosing QuestPhase struct share this
				// one instance.
				var info = new QuestPhase.NMQBonusInfo();

				info.base_level = JSONHelper.GetInt(json_obj, "base_level");
				info.requester_cd = JSONHelper.GetInt(json_obj, "requester_cd");
				// fame_level comes from the quest object itself, not from the phase object that
				// supplies the other bonus fields.
				info.fame_level = JSONHelper.GetInt(_json, "fame_level");	// フェーズ情報にNMQの依頼者のフェイムレベルを格納

				// If "reward" or "bonus" is missing or empty, ParseQuestBonusList returns early
				// and the corresponding array on the new instance stays null.
				ParseQuestBonusList(json_obj.get("reward"), ref info.reward);
				ParseQuestBonusList(json_obj.get("bonus"), ref info.bonus);
				info.enemy_get_item_list = JSONHelper.GetIntArray(json_obj, "enemy_item");
				
				_info.phase.nmq_info = info;
			}
		}

		/// <summary>
		/// 目的リストをパース
		/// </summary>
		/// <param name="_json"></param>
		/// <param name="_list"></param>
		public static void ParseQuestPurposeList(JSONObject _json, ref QuestPurpose[] _list) {
			// Turns an object keyed by 1-based purpose numbers into a QuestPurpose array sized to
			// the key count. Each entry gets both the enemy-defeat fields and the item-goal
			// fields. The serializer later chooses between them by checking whether de_enemy_cd is
			// empty.
			if (_json == null || !_json.available || _json.arraySize <= 0) return;

			string[] keys = _json.Keys;
			if (keys == null || keys.Length <= 0) return;

			// Allocation happens before the loop, so a slot whose value is unavailable is skipped
			// and keeps struct defaults, including a purpose_index of 0 and a null de_enemy_cd.
			_list = new QuestPurpose[keys.Length];
			for (int i = 0; i < keys.Length; ++i) {
				JSONObject purpose_json = JSONHelper.GetJSONObjectByKeyArray(_json, new string[] { keys[i] });
				if (purpose_json == null || !purpose_json.available) continue;

				// 目的インデックス
				int.TryParse(keys[i], out _list[i].purpose_index);
				// The stored index is made 0-based: key "1" becomes 0 and key "3" becomes 2. A key
				// that fails to parse leaves 0, which then becomes -1.
				--_list[i].purpose_index; // 0始まりにする

				// 討伐目標の目的情報
				_list[i].de_enemy_cd = JSONHelper.GetString(purpose_json, "enemy_cd");
				// "num" is read here for the defeat count and again below for ig_num, so both
				// fields hold the same value for every purpose.
				_list[i].de_num = JSONHelper.GetInt(purpose_json, "num");

				// A "dungeon" code wins over a "field" code. The field code is consulted only when
				// the dungeon code is null or empty.
				string location_cd = JSONHelper.GetString(purpose_json, "dungeon");
				if (string.IsNullOrEmpty(location_cd)) {
					location_cd = JSONHelper.GetString(purpose_json, "field");
				}
				if (!string.IsNullOrEmpty(location_cd)) {
					// The location code becomes a numeric ID, and the rank comes from the same
					// string. For example, "M03A05D02R12" gives location 3051200 and rank 12, and
					// "M03A05DM4" gives location 305 and rank 4.
					_list[i].de_location = ApiCommonData.DataUtil.ToLocaionId(location_cd);
					_list[i].de_rank = ApiCommonData.DataUtil.ToRankIdFromLocationCodeWithRank(location_cd);
				}

				// 入手目標の目的情報
				_list[i].ig_item_type = ApiCommonData.DataUtil.EnumParse<ApiCommonData.QuestPurpose.ItemMasterType>(JSONHelper.GetString(purpose_json, "type"));
				_list[i].ig_item_id = JSONHelper.GetString(purpose_json, "id");
				_list[i].ig_num = JSONHelper.GetInt(purpose_json, "num");
			}
		}

		/// <summary>
		/// Serializes purposes into an object keyed by purpose_index + 1, mirroring
		/// ParseQuestPurposeList. A null list yields an empty object rather than null.
		/// </summary>
		public static JSONObject QuestPurposeListToJson(QuestPurpose[] _list) {
			JSONObject json_ret = new JSONObject();
			if (_list != null) {
				foreach(QuestPurpose item in _list) {
					JSONObject json = new JSONObject();
					// A non-empty de_enemy_cd selects the defeat shape. Otherwise the item shape
					// is written, and the de_* fields are ignored.
					if (!string.IsNullOrEmpty(item.de_enemy_cd)) {
						json.set("enemy_cd", item.de_enemy_cd);
						json.set("num", item.de_num);
						// The location key is written only for positive IDs. An ID below 1000 is
						// emitted under "field" and any larger one under "dungeon". This follows
						// ToLocaionId, which returns map*100+area (for example 305) for fields and
						// values of at least 1000000 (for example 3051200) for dungeons.
						if (item.de_location > 0) {
							string type = item.de_location < 1000 ? "field" : "dungeon";
							json.set(type, ApiCommonData.DataUtil.ToLocationCodeWithRank(item.de_location, item.de_rank));
						}
					} else {
						// The item type is written by enum name, the same form EnumParse reads
						// back in ParseQuestPurposeList.
						json.set("type", item.ig_item_type.ToString());
						json.set("id", item.ig_item_id);
						json.set("num", item.ig_num);
					}
					
					// The 0-based index is restored to the server's 1-based key, so purpose_index
					// 0 is written as "1".
					json_ret.set((item.purpose_index + 1).ToString(), json);
				}
			}
			return json_ret;
		}

		/// <summary>
		/// クエスト報酬をパースする
		/// </summary>
		public static void ParseQuestBonus(JSONObject _json, ref QuestBonus _bonus) {
			// Reads one reward. type is parsed by name, and a missing or unknown name gives
			// default QuestBonusType.Gold, so that entry's "num" ends up in gold while item_id and
			// item_num stay as they were.
			if (_json == null || !_json.available) return;
			
			_bonus.type = DataUtil.EnumParse<QuestBonusType>(JSONHelper.GetString(_json, "type"));
			// For Gold only the amount is read. Every other type carries an item id and a count.
			if (_bonus.type == QuestBonusType.Gold) {
				_bonus.gold = JSONHelper.GetInt(_json, "num");
			} else {
				_bonus.item_id = JSONHelper.GetInt(_json, "id");
				_bonus.item_num = JSONHelper.GetInt(_json, "num");
			}
		}

		/// <summary>
		/// クエスト報酬リストをパースする
		/// </summary>
		public static void ParseQuestBonusList(JSONObject _json, ref QuestBonus[] _bonus_list) {
			// Builds a QuestBonus array from an object keyed by 1-based bonus numbers. The array
			// is sized to the key count, and a slot is filled only if its value is available and
			// its key parses to a positive int.
			if (_json == null || !_json.available || _json.arraySize <= 0) return;

			string[] keys = _json.Keys;
			if (keys == null || keys.Length <= 0) return;

			_bonus_list = new QuestBonus[keys.Length];
			for (int i = 0; i<keys.Length; ++i) {
				JSONObject bonus_json = JSONHelper.GetJSONObjectByKeyArray(_json, new string[]{ keys[i] });
				if (bonus_json == null || !bonus_json.available) continue;

				int key_tmp = 0;
				int.TryParse(keys[i], out key_tmp);
				// Keys that are "0", negative or non-numeric leave the slot at defaults:
				// bonus_index 0 and type Gold. For key "2", bonus_index becomes 1.
				if (key_tmp > 0) {
					_bonus_list[i].bonus_index = key_tmp - 1;
					ParseQuestBonus(bonus_json, ref _bonus_list[i]);
				}
			}
		}

		/// <summary>
		/// クエスト報酬をJSON化する
		/// </summary>
		public static JSONObject QuestBonusToJson(QuestBonus _bonus) {
			// Inverse of ParseQuestBonus. Gold writes the literal "Gold" and the amount. Other
			// types write the enum name, the item id as a nine-digit string, and the count. For
			// example, item_id 20100001 is written as "020100001".
			JSONObject json_ret = new JSONObject();
			if (_bonus.type == QuestBonusType.Gold) {
				json_ret.set("type", "Gold");
				json_ret.set("num", _bonus.gold);
			} else {
				json_ret.set("type", _bonus.type.ToString());
				json_ret.set("id", ApiCommonData.DataUtil.ToItemcd((uint)_bonus.item_id));
				json_ret.set("num", _bonus.item_num);
			}

			return json_ret;
		}

		/// <summary>
		/// クエスト報酬リストをJSON化する
		/// </summary>
		public static JSONObject QuestBonusListToJson(QuestBonus[] _bonus_list) {
			// A null list returns null here, unlike QuestPurposeListToJson, which returns an empty
			// object, so callers must handle both conventions.
			if (_bonus_list == null) return null;

			JSONObject json_ret = new JSONObject();
			foreach (var item in _bonus_list) {
				// Keys are restored to 1-based numbers, the inverse of the key_tmp - 1 step in
				// ParseQuestBonusList.
				json_ret.set((item.bonus_index + 1).ToString(), QuestBonusToJson(item));
			}

			return json_ret;
		}
		#endregion

		#region 街情報
		/// <summary>
		/// Each key of the object is a town code, and its value carries the reputation values. data
		/// is sized to the key count. A key whose value is null leaves its slot at defaults with a
		/// null town_cd.
		/// </summary>
		public static void ParseTownStatus(JSONObject _json, ref TownStatus _status) {
			if (!JSONHelper.IsAvailable(_json)) return;

			string[] keys = _json.Keys;
			if (keys != null && keys.Length > 0) {
				_status.data = new TownStatus.Data[keys.Length];
				for (int i = 0; i < keys.Length; ++i) {
					JSONObject json_town = _json.get(keys[i]);
					if (json_town != null) {
						_status.data[i].town_cd				= keys[i];
						_status.data[i].reputation_exp		= JSONHelper.GetInt(json_town, "reputation_exp");
						_status.data[i].reputation_level	= JSONHelper.GetInt(json_town, "reputation_level");
					}
				}
			}
		}
		#endregion

		#region フェイム
		public static void ParseFameStatus(JSONObject _json, ref FameStatus _status) {
			if (!JSONHelper.IsAvailable(_json)) return;

			_status.exp = JSONHelper.GetInt(_json, "exp");
			_status.level = JSONHelper.GetInt(_json, "level");
		}
		#endregion

		#region 戦闘終了ステータス
		/// <summary>
		/// No availability check is done, so _json must be a usable object. All four numbers are
		/// read straight into the struct.
		/// </summary>
		public static void ParseResultExpInfo(JSONObject _json, ref ApiCommonData.ResultExpInfo _info)
		{
			_info.job		= JSONHelper.GetInt(_json, "job");
			_info.gain_exp	= JSONHelper.GetInt(_json, "gain_exp");
			_info.exp		= JSONHelper.GetInt(_json, "exp");
			_info.level		= JSONHelper.GetInt(_json, "level");

			// レベルアップフラグ、クライアントレベルアップ演出に使用
			_info.levelup = JSONHelper.GetInt(_json, "gain_exp") == 0 ? false : true;
		}
		#endregion 戦闘終了ステータス

		#region アバター情報
		/// <summary>
		/// アバター情報の解析を行う
		/// </summary>
		/// <param name="_json">アバター情報JSON</param>
		/// <param name="_avatar_info">アバター情報構造体</param>
		public static void ParseAvatarInfo(JSONObject _json, ref ApiCommonData.AvatartInfo _avatar_info) {

			// 基本部分
			_avatar_info.char_name  = JSONHelper.GetString(_json, "char_name");
			
			// This method does no null or availability check of its own, so the caller must pass a
			// real object. ParseNPCInfo calls it only after get returned non-null.
			_avatar_info.voice      = JSONHelper.GetInt(_json, "voice");
			
			// When "avatar_cds" is missing, every appearance field keeps its previous value. Only
			// the name, voice and head visibility are updated.
			JSONObject json_avatar_cds = _json.get("avatar_cds");
			if (json_avatar_cds != null) {
				// The Sv_ setters store body_type unchanged but pass every other part through
				// ServerToLocal, which drops the first decimal digit. For example, a server
				// hair_type of 1203 is stored as 203.
				_avatar_info.Sv_body_type = JSONHelper.GetInt(json_avatar_cds,   "body_type");
				_avatar_info.Sv_hair_type = JSONHelper.GetInt(json_avatar_cds,   "hair_type");
				_avatar_info.Sv_face_type = JSONHelper.GetInt(json_avatar_cds,   "face_type");
				_avatar_info.Sv_eyebrow_type = JSONHelper.GetInt(json_avatar_cds, "eyebrow_type");
				_avatar_info.Sv_eye_type = JSONHelper.GetInt(json_avatar_cds,     "eye_type");
				_avatar_info.Sv_mouth_type = JSONHelper.GetInt(json_avatar_cds,   "mouth_type");
				_avatar_info.Sv_lip_type = JSONHelper.GetInt(json_avatar_cds,     "lip_type");
				_avatar_info.Sv_special_type = JSONHelper.GetInt(json_avatar_cds, "special_type");
				_avatar_info.Sv_skin_type = JSONHelper.GetInt(json_avatar_cds,    "skin_type");
				_avatar_info.Sv_hair_color_type = JSONHelper.GetInt(json_avatar_cds, "hair_color_type");
				_avatar_info.Sv_eye_color_type = JSONHelper.GetInt(json_avatar_cds,  "eye_color_type");
				// 微調整1
				_avatar_info.brow_offset_x = JSONHelper.GetInt(json_avatar_cds, "brow_offset_x");
				_avatar_info.brow_offset_y = JSONHelper.GetInt(json_avatar_cds, "brow_offset_y");
				_avatar_info.eye_offset_x  = JSONHelper.GetInt(json_avatar_cds, "eye_offset_x");
				_avatar_info.eye_offset_y  = JSONHelper.GetInt(json_avatar_cds, "eye_offset_y");
			}

			JSONObject json_lnvisible = _json.get("invisible_equipments");
			// A missing or unavailable "invisible_equipments" gives UNKNOWN, which is kept
			// distinct from an explicit list that merely omits "head".
			if (!JSONHelper.IsAvailable(json_lnvisible)) {
				_avatar_info.head_visible_type = AvatartInfo.HeadVisibleType.UNKNOWN;
			} else {
				// An available value starts as VISIBLE. An object, or an array without "head",
				// keeps VISIBLE. Only an array element equal to "head" switches it to INVISIBLE.
				_avatar_info.head_visible_type = ApiCommonData.AvatartInfo.HeadVisibleType.VISIBLE;
				if (json_lnvisible.IsArray && 0 < json_lnvisible.arraySize) {
					for (int i = 0; i < json_lnvisible.arraySize; ++i) {
						string partsCode = JSONHelper.GetString(json_lnvisible, i);
						if (partsCode == "head") {
							// オブジェクト不可視
							_avatar_info.head_visible_type = ApiCommonData.AvatartInfo.HeadVisibleType.INVISIBLE;
							// Scanning stops at the first "head", since later entries cannot
							// change the result.
							break;
						}
					}
				}	
			}	
		}
		#endregion 
		
		#region 装備情報
		/// <summary>
		/// NPC参照時用装備解析
		/// </summary>
		/// <param name="_json">JSON</param>
		/// <param name="_equip_array">装備情報構造体</param>
		public static void ParseEquipmentInfoNPC(JSONObject _json, ref ApiCommonData.EquipmentInfo _equip_array) {
			// Allocates one slot for each EquipmentPart value, 12 in all, and looks each part up
			// by its enum name, such as "right_hand" or "crystal". Renaming or reordering
			// EquipmentPart therefore changes which keys are read and which slot they land in.
			_equip_array.equip_list = new ApiCommonData.EquipItem[(int)ApiCommonData.EquipmentPart.Num];

			for (int equip_no = 0; equip_no < (int)ApiCommonData.EquipmentPart.Num; ++equip_no) {
				ApiCommonData.EquipmentPart equip_key = (ApiCommonData.EquipmentPart)equip_no;
				JSONObject equip_single_json = _json.get(equip_key.ToString());
				// A missing part leaves a default EquipItem with null id, brand and player. That
				// differs from EquipItem.NullObject, whose strings are empty, so IsNullObject is
				// false for such a slot.
				if(equip_single_json==null) {
					continue;
				}
				
				_equip_array.equip_list[equip_no].equip_cd	= JSONHelper.GetInt(equip_single_json, "equip_cd");
				_equip_array.equip_list[equip_no].plus		= JSONHelper.GetInt(equip_single_json, "plus");
				_equip_array.equip_list[equip_no].brand		= JSONHelper.GetString(equip_single_json, "brand");
				_equip_array.equip_list[equip_no].player	= JSONHelper.GetString(equip_single_json, "player");

				JSONObject effects_json = equip_single_json.get("effects");
				// Effects are read only from a JSON array. Each element becomes an ItemEquipEffect
				// at the same index, and null elements stay at defaults.
				if (effects_json != null && effects_json.available && effects_json.IsArray) {
					_equip_array.equip_list[equip_no].effects = new ApiCommonData.ItemEquipEffect[effects_json.arraySize];
					for (int j = 0; j < effects_json.arraySize; ++j) {
						JSONObject json = effects_json.get(j);
						if (json == null) {
							continue;
						}
						int type = JSONHelper.GetInt(json, "type");
						// A zero or missing "type" means a non-base effect whose kind is in
						// "effect_type". For example, {"effect_type":7,"effect_num":3} gives
						// is_base false, type 7 and num 3, while {"type":2,"num":10} gives is_base
						// true.
						if (type == 0) {
							_equip_array.equip_list[equip_no].effects[j].is_base = false;
							type = JSONHelper.GetInt(json, "effect_type");
						} else {
							_equip_array.equip_list[equip_no].effects[j].is_base = true;
						}
						int num = JSONHelper.GetInt(json, "num");
						// The count falls back to "effect_num" whenever "num" is 0. This check is
						// independent of the base decision above.
						if (num == 0) {
							num = JSONHelper.GetInt(json, "effect_num");
						}
						_equip_array.equip_list[equip_no].effects[j].effect_type = type;
						_equip_array.equip_list[equip_no].effects[j].effect_num = num;
					}
				}
			}
		}
		
		/// <summary>
		/// 参照時以外のマイデータ自分自身
		/// </summary>
		/// <param name="_json">JSON</param>
		/// <param name="_equip_array">装備情報構造体</param>
		public static void ParseEquipmentInfoMine(JSONObject _json, ref ApiCommonData.EquipmentInfo _equip_array) {
			// Unlike the NPC variant, each part's value is read directly as the item id string
			// under the part-name key, and every other EquipItem field stays at its default.
			_equip_array.equip_list = new ApiCommonData.EquipItem[(int)ApiCommonData.EquipmentPart.Num];
			
			for(int equip_no = 0; equip_no < (int)ApiCommonData.EquipmentPart.Num; ++equip_no)
			{
				ApiCommonData.EquipmentPart equip_key = (ApiCommonData.EquipmentPart)equip_no;
				_equip_array.equip_list[equip_no].id = JSONHelper.GetString(_json, equip_key.ToString());
			}
		}

		/// <summary>
		/// 転職時化行動練習用
		/// </summary>
		/// <param name="_json">JSON</param>
		/// <param name="_equip_array">装備情報構造体</param>
		public static void ParseEquipmentInfoJob(JSONObject _json, ref ApiCommonData.EquipmentInfo _equip_array) {
			// Allocates one slot per EquipmentPart and fills equip_cd, id and plus for parts
			// present in the payload. A missing part is set to EquipItem.NullObject, so
			// IsNullObject reports it as empty.
			_equip_array.equip_list = new ApiCommonData.EquipItem[(int)ApiCommonData.EquipmentPart.Num];
			
			for(int equip_no = 0; equip_no < (int)ApiCommonData.EquipmentPart.Num; ++equip_no)
			{
				ApiCommonData.EquipmentPart equip_key = (ApiCommonData.EquipmentPart)equip_no;
				JSONObject equip_single_json = _json.get(equip_key.ToString());
				// A part key that is present but not available matches neither branch and keeps
				// the default struct. Its id is null, so IsNullObject returns false for it.
				if(equip_single_json==null) {
					_equip_array.equip_list[equip_no] = EquipItem.NullObject;
				}
				if(equip_single_json!=null && equip_single_json.available) {
					_equip_array.equip_list[equip_no].equip_cd = JSONHelper.GetInt(equip_single_json,    "equip_cd");
					_equip_array.equip_list[equip_no].id       = JSONHelper.GetString(equip_single_json, "id");
					_equip_array.equip_list[equip_no].plus     = JSONHelper.GetInt(equip_single_json,    "plus");
				}
			}
		}
		#endregion
		
		#region 冒険者情報
		/// <summary>
		/// プレイヤー情報の解析を行う
		/// </summary>
		/// <param name="_json">プレイヤー情報JSON</param>
		/// <param name="_player_info">プレイヤー情報構造体</param>
		public static void ParsePlayerContentInfo(JSONObject _json, ref ApiCommonData.PlayerContentInfo _player_info) {
			// Reads the profile fields for the player or NPC content block. player_id is not read
			// here, so it keeps whatever value the struct already had.
			if (!JSONHelper.IsAvailable(_json)) return;

			_player_info.char_name    = JSONHelper.GetString(_json, "char_name");
			_player_info.quest_level  = JSONHelper.GetInt(_json,    "quest_level");
			_player_info.max_hp       = JSONHelper.GetInt(_json,    "max_hp");
			// An absent "hp" means full health, so hp is set to the max_hp read just above. max_hp
			// must therefore be read first. The same order applies to mp below.
			if (_json.contains("hp")) {
				_player_info.hp       = JSONHelper.GetInt(_json,    "hp");
			} else {
				_player_info.hp = _player_info.max_hp;
			}
			_player_info.max_mp       = JSONHelper.GetInt(_json,    "max_mp");
			if (_json.contains("mp")) {
				_player_info.mp       = JSONHelper.GetInt(_json,    "mp");
			} else {
				_player_info.mp = _player_info.max_mp;
			}

			// The job label is matched through LabeledEnum, which uses the JobType labels such as
			// "general", "warrior" and "witch".
			_player_info.job        = LabeledEnum.ToEnum<JobType>(JSONHelper.GetString(_json, "job"));

			_player_info.level        = JSONHelper.GetInt(_json,    "level");
			_player_info.present_location = JSONHelper.GetString(_json,    "present_location");
			_player_info.recent_location  = JSONHelper.GetString(_json,    "recent_location");
			
			_player_info.princess = (uint)JSONHelper.GetInt(_json, "princess");

			// A title is built only when a "title" object is available. It becomes a three-element
			// array in the fixed order pref, conj, suff, and otherwise title is set to null.
			JSONObject title_json = JSONHelper.GetJSONObject(_json, "title");
			if (title_json != null && title_json.available) {
				_player_info.title = new uint[3];
				_player_info.title[0] = (uint)JSONHelper.GetInt(title_json, "pref");
				_player_info.title[1] = (uint)JSONHelper.GetInt(title_json, "conj");
				_player_info.title[2]= (uint)JSONHelper.GetInt(title_json, "suff");
			} else {
				_player_info.title = null;
			}

			JSONObject story_bonus_json = JSONHelper.GetJSONObject(_json, "story_bonus");
			// When "story_bonus" is missing, story_bonus keeps its previous value instead of being
			// reset.
			if(story_bonus_json != null){
				_player_info.story_bonus = JSONHelper.GetInt(story_bonus_json, "count");
			}
		}
		#endregion 
		
		#region 行動練習ステータス
		/// <summary>
		/// 行動練習ステータスの解析を行う
		/// </summary>
		/// <param name="_json">行動練習ステータスJSON</param>
		/// <param name="_job_status">行動練習ステータス構造体</param>
		public static void ParseJobStatus(JSONObject _json, ref ApiCommonData.JobStatus _job_status) {
			// Parses per-job stats and rune state. Every per-job array is sized to JobType.Num,
			// which is 5, and indexed by the numeric value of the job parsed from each label key,
			// so jobs absent from the payload keep default or null entries.
			if (!JSONHelper.IsAvailable(_json)) return;

			_job_status.skill_tip = JSONHelper.GetInt(_json, "skilltip");

			JSONObject status_json = _json.get("status");
			if (status_json != null) {
				string[] status_keys = status_json.Keys;
				if(status_keys!=null){
					// The array is allocated before the loop. Only jobs named in "status" get
					// values, and the rest keep level, hp, mp and exp at 0.
					_job_status.job_param = new JobStatus.JobParam[(int)ApiCommonData.JobType.Num];
					
					for(int i = 0; i<status_keys.Length; i++) {
						JSONObject json = status_json.get(status_keys[i]);
						
						ApiCommonData.JobType job_type = LabeledEnum.ToEnum<ApiCommonData.JobType>(status_keys[i]);
						// The enum value doubles as the array index. For example, "warrior" maps
						// to Warrior, which is 1, so it lands in job_param[1].
						int job_idx = (int)job_type;
						_job_status.job_param[job_idx].level 	= JSONHelper.GetInt(json, "level");
						_job_status.job_param[job_idx].hp 		= JSONHelper.GetInt(json, "hp");
						_job_status.job_param[job_idx].mp 		= JSONHelper.GetInt(json, "mp");
						string exp_str							= JSONHelper.GetString(json, "exp");
						// exp is received as a string and parsed as uint, so a value such as
						// "4000000000", which exceeds int.MaxValue, still fits. A malformed string
						// leaves 0.
						uint.TryParse(exp_str, out _job_status.job_param[job_idx].exp);
					}
				}
			}
			
			JSONObject rune_json = _json.get("rune");
			if(rune_json != null) {
				// ルーン習得状態の解析
				{
					JSONObject learned_json = rune_json.get("learned");
					if (learned_json != null) {
						
						// 戦術
						{
							JSONObject tactics_json = learned_json.get("active");
							if(tactics_json != null) {
								string[] tactics_key = tactics_json.Keys;
								if( tactics_key!=null && 0 < tactics_key.Length ) {
									// learned_active is allocated only when at least one job key
									// exists. A job whose value is null or has no elements keeps a
									// null inner array.
									_job_status.job_rune.learned_active = new string[(int)ApiCommonData.JobType.Num][];
									for(int i=0; i<tactics_key.Length; ++i) {
										JSONObject json = tactics_json.get(tactics_key[i]);
										if( json==null ) {
											continue;
										}
										// An inner array is allocated only for a job that has at
										// least one rune string.
										int array_count = JSONHelper.GetArrayCount(json);
										if(array_count <= 0) {
											continue;
										}
										
										ApiCommonData.JobType job_type = LabeledEnum.ToEnum<ApiCommonData.JobType>(tactics_key[i]);
										int job_index = (int)job_type;
										_job_status.job_rune.learned_active[job_index] = new string[array_count];
										for(int j=0; j<array_count; ++j) {
											if( _job_status.job_rune.learned_active==null
											|| _job_status.job_rune.learned_active[job_index]==null ) {
												continue;
											}
											_job_status.job_rune.learned_active[job_index][j] = JSONHelper.GetString(json, j);
										}
									}
								}
							}
						}
						
						// 戦技
						{
							JSONObject skill_json = learned_json.get("passive");
							if(skill_json != null) {
								// Passive runes form one flat list, not one list per job. An empty
								// array still yields a zero-length array rather than null.
								int array_count = JSONHelper.GetArrayCount(skill_json);
								_job_status.job_rune.learned_passive = new string[array_count];
								for(int i=0; i<array_count; ++i) {
									if( _job_status.job_rune.learned_passive == null ) {
										continue;
									}
									_job_status.job_rune.learned_passive[i] = JSONHelper.GetString(skill_json, i);
								}
							}
						}
					}
				}
				
				// ルーンセット状態の解析
				{
					JSONObject equip_json = rune_json.get("equip");
					if (equip_json != null) {
						
						string[] status_keys = equip_json.Keys;
						if(status_keys!=null) {
							// Both outer arrays are allocated before the loop, so jobs not listed
							// under "equip" keep null inner arrays for active and passive runes.
							_job_status.job_rune.equip_active  = new string[(int)ApiCommonData.JobType.Num][];
							_job_status.job_rune.equip_passive = new string[(int)ApiCommonData.JobType.Num][];
							
							for(int i=0; i<status_keys.Length; ++i) {
								
								ApiCommonData.JobType job_type = LabeledEnum.ToEnum<ApiCommonData.JobType>(status_keys[i]);
								int job_index = (int)job_type;
								
								JSONObject json = equip_json.get(status_keys[i]);
								
								// Each job's value must be an object. Its "active" and "passive"
								// arrays are copied element by element as strings.
								JSONObject active_json = json.get("active");
								if(active_json != null && _job_status.job_rune.equip_active!=null) {
									int array_count = JSONHelper.GetArrayCount(active_json);
									_job_status.job_rune.equip_active[job_index] = new string[array_count];
									for(int j=0; j<array_count; ++j) {
										_job_status.job_rune.equip_active[job_index][j] = JSONHelper.GetString(active_json, j);
									}
								}
								
								JSONObject passive_json = json.get("passive");
								if(passive_json != null && _job_status.job_rune.equip_passive!=null) {
									int array_count = JSONHelper.GetArrayCount(passive_json);
									_job_status.job_rune.equip_passive[job_index] = new string[array_count];
									for(int j=0; j<array_count; ++j) {
										_job_status.job_rune.equip_passive[job_index][j] = JSONHelper.GetString(passive_json, j);
									}
								}
							}
						}
					}
				}
			}
			
		}
		#endregion 行動練習ステータス
		
		#region アイテム購入状態の解析
		/// <summary>
		/// No null check is done, so _json must be a real object. The coin total and the ticket
		/// count are read first, then the optional per-origin breakdown.
		/// </summary>
		public static void ParseChargeItemInfo(JSONObject _json, ref ChargeItem _chargeitem_info)
		{
			_chargeitem_info.fairy_coin = JSONHelper.GetInt(_json, "fairy_coin");
			_chargeitem_info.character_remake_ticket = JSONHelper.GetInt(_json, "character_remake_ticket");

			JSONObject fairy_coin_json = _json.get("fairy_coin_breakdown");
			// The breakdown is read only from a non-empty array. One entry is allocated per
			// element, and null elements keep default origin free and amount 0.
			if (fairy_coin_json != null && fairy_coin_json.IsArray && 0 < fairy_coin_json.arraySize) {

				_chargeitem_info.fairy_coin_breakdown = new ChargeItem.FairyCoinInfo[fairy_coin_json.arraySize];

				for (int i = 0; i < fairy_coin_json.arraySize; ++i) {
					JSONObject min_json = fairy_coin_json.get(i);
					if (min_json == null) {
						continue;
					}
					string origin_str = JSONHelper.GetString(min_json, "origin");
					int amount_int = JSONHelper.GetInt(min_json, "amount");

					// origin is matched by enum member name, such as "ios_bonus" or "android". An
					// unknown or missing origin falls back to free.
					_chargeitem_info.fairy_coin_breakdown[i].origin = DataUtil.EnumParse<ApiCommonData.ChargeItem.FairyCoinType>(origin_str);
					_chargeitem_info.fairy_coin_breakdown[i].amount = amount_int;
				}
			}

			// common_item キー持ってるか判定
			if (_json.contains("common_item")) {
				// The flag records whether the payload carried "common_item". When it did, two
				// counts are read from numeric item-code keys at the top level of _json, not from
				// inside "common_item".
				_chargeitem_info.check_with_common_item = true;
				// common_item キーを持っていた場合プロモーションチケット, きのこ解析
				_chargeitem_info.fairy_piece	 = JSONHelper.GetInt(_json, "060300031");
				_chargeitem_info.fairy_mushroom  = JSONHelper.GetInt(_json, "020200041");
			} else {
				// When "common_item" is absent, fairy_piece and fairy_mushroom keep their previous
				// values. Only the flag is cleared.
				_chargeitem_info.check_with_common_item = false;
			}
		}
		#endregion アイテム購入状態の解析

		#region サーバーからのヴィクタンチャージ情報
		/// <summary>
		/// Reads the monthly purchase total, the last purchase time, the last task code and the
		/// list of one-time products already bought.
		/// </summary>
		public static void ParseChargeStatus(JSONObject _json, ref ChargeStatus _charge_status) {
			if (_json == null || !_json.available) {
				return;
			}
			
			_charge_status.monthly_total = JSONHelper.GetInt(_json, "monthly_total");
				
			string timeStr = JSONHelper.GetString(_json, "last_purchased_at");
			// last_purchased_at is a Unix time in seconds, sent as a string. It is added to the
			// UTC epoch and then converted to the device's local time. For example, "86400" means
			// one day after the epoch in UTC.
			if (!string.IsNullOrEmpty(timeStr)) {
				long ltime = 0; 
				// If the string is present but not numeric, TryParse leaves 0, so the stored time
				// becomes the epoch itself in local time.
				long.TryParse(timeStr, out ltime);
				_charge_status.last_purchased_at = DataUtil.FromUnixTime(ltime).ToLocalTime();
			}
				
			_charge_status.last_task_cd = JSONHelper.GetString(_json, "last_task_cd");
				
			JSONObject one_time_list = _json.get("purchased_one_time_products");
			// The list is replaced only for a non-empty array. Otherwise any previous
			// one_time_list is kept.
			if (JSONHelper.IsAvailable(one_time_list) && one_time_list.IsArray && one_time_list.arraySize > 0) {
				_charge_status.one_time_list = new string[one_time_list.arraySize];
				for (int i = 0; i < _charge_status.one_time_list.Length; ++i) {
					_charge_status.one_time_list[i] = JSONHelper.GetString(one_time_list, i);
				}
			}
		}
		#endregion サーバーからのヴィクタンチャージ情報

		#region 店舗購入
		/// <summary>
		/// Reads one shop entry. The item kind is derived from the item code's leading digits
		/// through ToItemKind rather than read from the payload.
		/// </summary>
		public static void ParseShopItemInfo(JSONObject _json, ref ShopItemInfo _shop_item_info) {
			_shop_item_info.shop_cd			= JSONHelper.GetInt(_json, "shop_cd");
			_shop_item_info.item_cd			= JSONHelper.GetInt(_json, "item_cd");
			_shop_item_info.kind			= DataUtil.ToItemKind((uint)_shop_item_info.item_cd);
			string exchangeId		        = JSONHelper.GetString(_json, "item_exchange_cd");
			// item_exchange_cd is read as a string and split on '-', so it must not be null. The
			// second part is parsed: "12-345" gives 345, and so does "12-345-6". A string with no
			// dash leaves the previous value.
			string[] splitId                = exchangeId.Split('-');
			if(splitId!=null && splitId.Length >= 2) {
				 int.TryParse(splitId[1], out _shop_item_info.item_exchange_cd);
			}
		}
		#endregion 店舗購入

		#region 挨拶NPC解析
		/// <summary>
		/// NPC問い合わせ情報の解析を行う
		/// </summary>
		/// <param name="_json">NPC情報JSON</param>
		/// <param name="_npc_info">問い合わせ情報構造体</param>
		public static void ParseNPCInfo(JSONObject _json, ref ApiCommonData.NPCInfo _npc_info) {
			// Parses a visiting NPC and its nested blocks. The NPC's identity decides its type,
			// and each nested block present in the payload is handed to its own parser, which
			// fills the matching field of _npc_info in place.
			if (!JSONHelper.IsAvailable(_json)) return;

			// NPC種別
			_npc_info.player_id = JSONHelper.GetString(_json,  "event_npc_id");
			
			// A non-empty "event_npc_id" makes the NPC an EventNPC whose player_id is that event
			// id. Otherwise it is a PlayerNPC with the id from "player_id". LegendNPC is never set
			// here.
			if(!string.IsNullOrEmpty(_npc_info.player_id)) {
				_npc_info.type = NPCType.EventNPC;
			} else {
				_npc_info.type = NPCType.PlayerNPC;
				_npc_info.player_id = JSONHelper.GetString(_json, "player_id");
			}

			_npc_info.gender    = JSONHelper.GetInt(_json,      "gender");

			// プレイヤー情報パース
			JSONObject json = _json.get("content");
			if(json!=null) {
				ApiCommonData.ParsePlayerContentInfo(json, ref _npc_info.content_info);
			}
			
			// アバター情報パース
			json = _json.get("avatar_information");
			if(json!=null) {
				ApiCommonData.ParseAvatarInfo(json, ref _npc_info.avatar_info);
			}
			
			// 装備情報パース
			json = _json.get("equipment");
			if(json!=null) {
				ApiCommonData.ParseEquipmentInfoNPC(json, ref _npc_info.equip_info);
			}
			
			json = _json.get("battle_job");
			if(json!=null) {
				ApiCommonData.ParseJobStatus(json, ref _npc_info.battle_job);
			}

			json = _json.get("production_job");
			if (json != null) {
				ApiCommonData.ParseProductionJob(json, ref _npc_info.production_job);
			}

			json = _json.get("gather_skill");
			if (json != null) {
				ApiCommonData.ParseGatherSkill(json, ref _npc_info.gather_skill);
			}
			// フェイム
			json = _json.get("fame_status");
			if (json != null) {
				ApiCommonData.ParseFameStatus(json, ref _npc_info.fame_status);
			}
			
			_npc_info.bar_message    = JSONHelper.GetString(_json,    "bar_message");
			
			_npc_info.level        = JSONHelper.GetInt(_json,    "level");

			_npc_info.vehicle      = JSONHelper.GetInt(_json,    "vehicle");
		}
		#endregion


		#region レアNPC解析
		/// <summary>
		/// レアNPC問合せ情報をパースする
		/// </summary>
		/// <param name="_json">レアNPC問い合わせレスポンス</param>
		/// <param name="_my_npc_info">レアNPC問い合わせ情報構造体</param>
		public static void ParseMyNPCInfo(JSONObject _json, ref ApiCommonData.MyNPCInfo _my_npc_info) {
			
			// The NPC sits under "npc". last_introduced_at stays a raw string and is not converted
			// to DateTime. _json itself must be non-null.
			JSONObject json = _json.get("npc");
			if(json!=null) {
				ApiCommonData.ParseNPCInfo(json, ref _my_npc_info.my_npc_info);
			}

			_my_npc_info.last_introduced_at = JSONHelper.GetString(_json, "last_introduced_at");
		}
		#endregion 解析

		#region スカウトNPC関連
		/// <summary>
		///  来訪NPC情報の解析を行う。報酬受け渡しに必要
		/// </summary>
		/// <param name="_json">来訪NPC情報JSON</param>
		/// <param name="_reward_info">来訪NPC情報構造体</param>
		public static void ParseNPCHiredInfo(JSONObject _json, ref ApiCommonData.NPCHiredInfo _reward_info) {
		
			// The reward fields are read first, and then the nested NPC is parsed. ParseNPCInfo
			// returns early when "npc" is missing, so npc keeps its previous state in that case.
			if (!JSONHelper.IsAvailable(_json)) return;

			_reward_info.player_id  = JSONHelper.GetString(_json,    "player_id");
			_reward_info.target_id  = JSONHelper.GetString(_json,    "target_id");
			// incoming_at and received_rewards_at are kept as the raw strings from the server.
			_reward_info.incoming_at = JSONHelper.GetString(_json,    "incoming_at");
			_reward_info.gold       = JSONHelper.GetInt(_json,       "gold");
			_reward_info.exp        = JSONHelper.GetInt(_json,       "exp");
			_reward_info.battle_count  = JSONHelper.GetInt(_json,    "battle_count");
			_reward_info.job        = LabeledEnum.ToEnum<JobType>(JSONHelper.GetString(_json, "job"));
			_reward_info.received_rewards_at = JSONHelper.GetString(_json,    "received_rewards_at");
		
			ParseNPCInfo(_json.get("npc"), ref _reward_info.npc);
		}
		#endregion スカウトNPC関連

		#region グレードダンジョン情報
		/// <summary>
		/// The rank code's first character selects the type and the rest is the number, so the code
		/// must be non-empty. "E03" gives Event with rank 3, and "R12" gives Normal with rank 12.
		/// </summary>
		public static void ParseDungeonRankInfo(JSONObject _json, ref DungeonRankInfo _rank_info) {
			string rank_cd_str      = JSONHelper.GetString(_json, "dungeon_rank_cd");
			_rank_info.dungeon_type = rank_cd_str[0] == 'E' ? DungeonType.Event : DungeonType.Normal;
			int rank                = 0;
			// A suffix that is not numeric leaves rank at 0.
			int.TryParse(rank_cd_str.Substring(1), out rank);
			_rank_info.dungeon_rank = rank;
			_rank_info.perfect_bonus_count = JSONHelper.GetInt(_json, "perfect_bonus_count");
			_rank_info.clear_count         = JSONHelper.GetInt(_json, "clear_count");
		}
		#endregion グレードダンジョン情報

		#region ダンジョン進行状態／進行率
		/// <summary>
		/// Copies the rank's counters and, when "route_info" is present, parses the route, floor
		/// and gather data through ParseRouteInfo.
		/// </summary>
		public static void ParseRankProgressInfo(JSONObject _json, ref DungeonStatusRankProgressInfo _rank_progress_info) {
			_rank_progress_info.kill_count			= JSONHelper.GetInt(_json, "kill_count");
			_rank_progress_info.defeat_count		= JSONHelper.GetInt(_json, "defeat_count");
			_rank_progress_info.give_up_count		= JSONHelper.GetInt(_json, "give_up_count");
			_rank_progress_info.continue_count		= JSONHelper.GetInt(_json, "continue_count");
			_rank_progress_info.escape_count		= JSONHelper.GetInt(_json, "escape_count");
			_rank_progress_info.gain_exp			= JSONHelper.GetInt(_json, "gain_exp");
			_rank_progress_info.gain_gold			= JSONHelper.GetInt(_json, "gain_gold");
			_rank_progress_info.total_item_count	= JSONHelper.GetInt(_json, "total_item_count");
			_rank_progress_info.total_rare_item_count = JSONHelper.GetInt(_json, "total_rare_item_count");

			JSONObject json = _json.get("route_info");
			if (json != null) {
				ParseRouteInfo(json, ref _rank_progress_info.route_inf);
			}
		}

		/// <summary>
		/// The route fields are read from the same object passed in, while the clear-gather and
		/// floor data come from its sub-keys. _json must be non-null.
		/// </summary>
		public static void ParseRouteInfo(JSONObject _json, ref RouteInfo _route_info) {
			ParseDungeonRouteInfo(_json, ref _route_info.dungeon_route_inf);

			JSONObject route_clear_gather_json = _json.get("route_clear_gather");
			if (route_clear_gather_json != null) {
				ParseRouteClearGatherInfo(route_clear_gather_json, ref _route_info.route_clear_gather_inf);
			}

			JSONObject floor_json = _json.get("floor_info");
			if (floor_json != null) {
				ParseDungeonFloorInfo(floor_json, ref _route_info.dungeon_floor_inf);
			}
		}

		/// <summary>
		/// route_seed arrives as a string and is parsed as Int64, which leaves 0 on failure. The
		/// three arrays are replaced only when the payload has non-empty arrays.
		/// </summary>
		public static void ParseDungeonRouteInfo(JSONObject _json, ref DungeonRouteInfo _route_info) {
			string rs = JSONHelper.GetString(_json, "route_seed");
			Int64.TryParse(rs, out _route_info.route_seed);

			JSONObject rr = _json.get("route_array");
			if (rr != null && rr.IsArray && 0 < rr.arraySize) {
				_route_info.route_array = new DungeonRouteInfo.RouteType[rr.arraySize];
				for (int i = 0; i < rr.arraySize; ++i) {
					// Integers are cast straight to RouteType, whose members start at 1. A 0 from
					// the server becomes an unnamed value rather than an error.
					_route_info.route_array[i] = (DungeonRouteInfo.RouteType)JSONHelper.GetInt(rr, i);
				}
			}

			JSONObject rs_array = _json.get("route_status_array");
			if (rs_array != null && rs_array.IsArray && 0 < rs_array.arraySize) {
				_route_info.route_status_array = new bool[rs_array.arraySize];
				for (int i = 0; i < rs_array.arraySize; ++i) {
					// Any non-zero value counts as true. For example, [1,0,2] gives true, false,
					// true.
					_route_info.route_status_array[i] = JSONHelper.GetInt(rs_array, i) == 0 ? false : true;
				}
			}

			JSONObject rp = _json.get("route_progress");
			if (rp != null && rp.IsArray && 0 < rp.arraySize) {
				_route_info.route_progress = new DungeonRouteInfo.RouteProgressType[rp.arraySize];
				for (int i = 0; i < rp.arraySize; ++i) {
					_route_info.route_progress[i] = (DungeonRouteInfo.RouteProgressType)JSONHelper.GetInt(rp, i);
				}
			}
		}

		/// <summary>
		/// Reads the gather code, its clear count and the statuses array. The array is replaced
		/// only when the payload holds a non-empty array.
		/// </summary>
		public static void ParseRouteClearGatherInfo(JSONObject _json, ref RouteClearGatherInfo _route_clear_gather_info) {
			_route_clear_gather_info.gather_cd = JSONHelper.GetString(_json, "gather_cd");
			_route_clear_gather_info.clear_count = JSONHelper.GetInt(_json, "clear_count");
			
			JSONObject status_json = _json.get("statuses");
			if(status_json != null && status_json.IsArray && 0 < status_json.arraySize) {
				_route_clear_gather_info.statuses = new int[status_json.arraySize];
				for (int i = 0; i < status_json.arraySize; ++i) {
					_route_clear_gather_info.statuses[i] = JSONHelper.GetInt(status_json, i);
				}
			}
		}
		#endregion ダンジョン進行状態／進行率

		#region ダンジョン進捗解析
		/// <summary>
		/// ダンジョン進捗情報の解析を行う
		/// </summary>
		/// <param name="_json">ダンジョン進捗情報JSON</param>
		/// <param name="_dungeon_progress">ダンジョン進捗情報構造体</param>
		public static void ParseDungeonProgress(JSONObject _json, ref DungeonProgress _dungeon_progress) {
			// An unavailable payload sets dungeon_cd to an empty string, which marks that there is
			// no progress. The other fields keep their old values.
			if (JSONHelper.IsAvailable(_json)) {
				_dungeon_progress.dungeon_cd  = JSONHelper.GetString(_json, "dungeon_full_cd");
				_dungeon_progress.rank_cd     = JSONHelper.GetString(_json, "rank_cd");
				_dungeon_progress.route_number  = JSONHelper.GetInt(_json, "route_number");
				_dungeon_progress.floor_number = JSONHelper.GetInt(_json, "floor_number");
			} else {
				_dungeon_progress.dungeon_cd = string.Empty;
			}
		}
		#endregion 
		
		#region ダンジョンフロア情報解析
		/// <summary>
		/// ダンジョンフロア情報の解析を行う
		/// </summary>
		/// <param name="_json">ダンジョンフロア情報JSON</param>
		/// <param name="_floor_info">ダンジョンフロア情報構造体</param>
		public static void ParseDungeonFloorInfo(JSONObject _json, ref DungeonFloorInfo _floor_info) {
			
			// Each "floor_array" element is a row of at least four ints in FloorElementType order:
			// enemy, treasure box, gather, gold route. For example, [1,0,0,1] gives enemy true and
			// gold route true. Rows that are shorter or not arrays stay all false.
			string floor_seed_str    = JSONHelper.GetString(_json, "floor_seed");
			long.TryParse(floor_seed_str, out _floor_info.floor_seed);
			JSONObject floor = _json.get("floor_array");
			if (floor != null && floor.IsArray && 0 < floor.arraySize) {
				
				_floor_info.floor_array = new FloorElement[floor.arraySize];
				for (int i = 0; i < floor.arraySize; ++i) {
					JSONObject line_lement = floor.get(i);
					// The row-length check uses FloorElementType.num, which is 4, so adding a
					// column to FloorElementType raises the minimum length a row must have.
					if (line_lement != null && line_lement.IsArray && (int)FloorElementType.num <= line_lement.arraySize) {
						_floor_info.floor_array[i].exist_enemy       = JSONHelper.GetInt(line_lement, (int)FloorElementType.exist_enemy) != 0 ? true : false;
						_floor_info.floor_array[i].exist_tresure_box = JSONHelper.GetInt(line_lement, (int)FloorElementType.exist_tresure_box) != 0 ? true : false;
						_floor_info.floor_array[i].exist_gather      = JSONHelper.GetInt(line_lement, (int)FloorElementType.exist_gather) != 0 ? true : false;
						_floor_info.floor_array[i].is_gold_route     = JSONHelper.GetInt(line_lement, (int)FloorElementType.is_gold_route) != 0 ? true : false;
					}
				}
			}
			
			JSONObject floor_progress = _json.get("floor_progress");
			if (floor_progress != null && floor_progress.IsArray && 0 < floor_progress.arraySize) {
				_floor_info.floor_progress = new FloorProgressElement[floor_progress.arraySize];
				for (int i = 0; i < floor_progress.arraySize; ++i) {
					JSONObject progress_lement = floor_progress.get(i);
					// Each "floor_progress" row needs at least three ints: enemy, treasure box and
					// gather state, each cast to FloorProgressState. For example, [1,2,0] gives
					// Done, Avoid, Notyet.
					if (progress_lement != null && progress_lement.IsArray && (int)FloorProgressElementType.num <= progress_lement.arraySize) {
						_floor_info.floor_progress[i].enemy_state       = (FloorProgressElement.FloorProgressState)JSONHelper.GetInt(progress_lement, (int)FloorProgressElementType.enemy_state);
						_floor_info.floor_progress[i].tresure_box_state = (FloorProgressElement.FloorProgressState)JSONHelper.GetInt(progress_lement, (int)FloorProgressElementType.tresure_box_state);
						_floor_info.floor_progress[i].gather_state      = (FloorProgressElement.FloorProgressState)JSONHelper.GetInt(progress_lement, (int)FloorProgressElementType.gather_state);
					}
				}
			}
		}

		/// <summary>
		/// モンスターの巣のフロア情報の解析を行う
		/// </summary>
		/// <param name="_json">モンスターの巣フロア情報JSON</param>
		/// <param name="_floor_info">モンスターの巣フロア情報構造体</param>
		public static void ParseMonsterDenFloorInfo(JSONObject _json, ref MonsterDenFloorInfo _floor_info) {
			// Den location fields are read first, then the floor grid and progress are decoded
			// exactly as in ParseDungeonFloorInfo. object_id is an int here, while
			// GatherEncountPlaceMonstersDen stores it as a string.
			_floor_info.map_cd        = JSONHelper.GetString(_json, "map_cd");
			_floor_info.area_cd       = JSONHelper.GetString(_json, "area_cd");
			_floor_info.object_id     = JSONHelper.GetInt(_json, "object_id");
			_floor_info.daimaseki_cd  = JSONHelper.GetString(_json, "daimaseki_cd");
			_floor_info.floor_number  = JSONHelper.GetInt(_json, "floor_number");

			string floor_seed_str    = JSONHelper.GetString(_json, "floor_seed");
			long.TryParse(floor_seed_str, out _floor_info.floor_seed);
			JSONObject floor = _json.get("floor_array");
			if (floor != null && floor.IsArray && 0 < floor.arraySize) {
				
				_floor_info.floor_array = new FloorElement[floor.arraySize];
				for (int i = 0; i < floor.arraySize; ++i) {
					JSONObject line_lement = floor.get(i);
					if (line_lement != null && line_lement.IsArray && (int)FloorElementType.num <= line_lement.arraySize) {
						_floor_info.floor_array[i].exist_enemy       = JSONHelper.GetInt(line_lement, (int)FloorElementType.exist_enemy) != 0 ? true : false;
						_floor_info.floor_array[i].exist_tresure_box = JSONHelper.GetInt(line_lement, (int)FloorElementType.exist_tresure_box) != 0 ? true : false;
						_floor_info.floor_array[i].exist_gather      = JSONHelper.GetInt(line_lement, (int)FloorElementType.exist_gather) != 0 ? true : false;
						_floor_info.floor_array[i].is_gold_route     = JSONHelper.GetInt(line_lement, (int)FloorElementType.is_gold_route) != 0 ? true : false;
					}
				}
			}

			JSONObject floor_progress = _json.get("floor_progress");
			if (floor_progress != null && floor_progress.IsArray && 0 < floor_progress.arraySize) {
				_floor_info.floor_progress = new FloorProgressElement[floor_progress.arraySize];
				for (int i = 0; i < floor_progress.arraySize; ++i) {
					JSONObject progress_lement = floor_progress.get(i);
					if (progress_lement != null && progress_lement.IsArray && (int)FloorProgressElementType.num <= progress_lement.arraySize) {
						_floor_info.floor_progress[i].enemy_state       = (FloorProgressElement.FloorProgressState)JSONHelper.GetInt(progress_lement, (int)FloorProgressElementType.enemy_state);
						_floor_info.floor_progress[i].tresure_box_state = (FloorProgressElement.FloorProgressState)JSONHelper.GetInt(progress_lement, (int)FloorProgressElementType.tresure_box_state);
						_floor_info.floor_progress[i].gather_state      = (FloorProgressElement.FloorProgressState)JSONHelper.GetInt(progress_lement, (int)FloorProgressElementType.gather_state);
					}
				}
			}
		}
		#endregion ダンジョンフロア情報解析
		
		#region 似顔絵解析
		/// <summary>
		/// Portrait values are base64 strings keyed by player id. The first pass counts the ids
		/// that have data, so that the array holds only those, in player_ids order.
		/// </summary>
		public static void ParsePortraitInfoList(JSONObject _json, string[] player_ids, ref PortraitInfo[] _portrait_info) {
			if (player_ids != null && 0 < player_ids.Length) {
				int isHaveCount = 0;
				for(int i=0; i<player_ids.Length; i++) {
					string base64str = JSONHelper.GetString(_json, player_ids[i]);
					if(!string.IsNullOrEmpty(base64str)) {
						isHaveCount++;
					}
				}
				// When no id has data, _portrait_info is left as it was, not set to null.
				if(isHaveCount > 0) {
					_portrait_info = new PortraitInfo[isHaveCount];
					int portrait_idx = 0;
					for(int i=0; i<player_ids.Length; i++) {
						string base64str = JSONHelper.GetString(_json, player_ids[i]);
						if(!string.IsNullOrEmpty(base64str)) {
							PortraitInfo info = new PortraitInfo();
							info.player_id = player_ids[i];
							// Convert.FromBase64String throws FormatException on text that is not
							// valid base64, and that exception would escape this method.
							info.portrait = System.Convert.FromBase64String(base64str);
							
							_portrait_info[portrait_idx++] = info;
						}
					}
				}
			}
		}
		#endregion 似顔絵解析
		
		#region ClientContext関連
		#region Json化
		/// <summary>
		/// ClientContextInfoからJsonを生成
		/// </summary>
		/// <param name="_cc_inf">ClientContextInfo</param>
		/// <returns></returns>
		public static JSONObject CreateJSONFromClientContextInfo(ClientContextInfo _cc_inf, ClientContextDataType _set_flag = ClientContextDataType.All ) {
			// Writes only the sections whose bits are set in _set_flag. For example,
			// EnemyDefeat|Vehicle, which is 17, emits only enemy_defeat and vehicle_info. All is
			// 65535 and so covers all six defined bits. The sns and achieve fields of
			// ClientContextInfo are never serialized here.
			JSONObject json = new JSONObject();
			
			if((_set_flag&ClientContextDataType.EnemyDefeat) != 0 ) {
				JSONObject json_defeat = ApiCommonData.CreateJSONFromEnemyDefeatInfo(_cc_inf.enemy_defeat);
				// Sub-serializers return the shared JSONObject.NullObject to mean there is nothing
				// to send, and the reference comparison here omits the key in that case.
				if(json_defeat != JSONObject.NullObject) {
					json.set("enemy_defeat", json_defeat);
				}
			}
			
			if((_set_flag&ClientContextDataType.CompositNum) != 0 ) {
				// composit_num is written whenever its bit is set, even when it is 0.
				json.set("composit_num", _cc_inf.composit_num);
			}
			
			if((_set_flag&ClientContextDataType.ProductInfo) != 0 ) {
				JSONObject json_product_inf = ApiCommonData.CreateJSONFromProductInfo(_cc_inf.product_inf);
				if(json_product_inf != JSONObject.NullObject) {
					json.set("product_inf", json_product_inf);
				}
			}
			
			if((_set_flag&ClientContextDataType.ItemSortInfo) != 0 ) {
				// CreateJSONFromItemSortInfo never returns NullObject, so item_pos_poach is sent
				// whenever its bit is set, possibly as an empty object.
				JSONObject json_sort = ApiCommonData.CreateJSONFromItemSortInfo(_cc_inf.item_pos_poach);
				if(json_sort != JSONObject.NullObject) {
					json.set("item_pos_poach", json_sort);
				}
			}
			
			if ((_set_flag & ClientContextDataType.Vehicle) != 0) {
				JSONObject json_vehicle = ApiCommonData.CreateJSONFromVehicleItemInfo(_cc_inf.vehicle_info);
				if (json_vehicle != JSONObject.NullObject) {
					json.set("vehicle_info", json_vehicle);
				}
			}

			if ((_set_flag & ClientContextDataType.GlobalBitFlag) != 0) {
				// A null or empty flag string is omitted rather than sent as an empty value.
				if (!string.IsNullOrEmpty(_cc_inf.global_bit_flag)) { 
					json.set("global_bit_flag", _cc_inf.global_bit_flag);
				}
			}

			return json;
		}

		/// <summary>
		/// ヴィークル情報
		/// </summary>
		/// <param name="_vehicle_item_inf">ヴィークル情報</param>
		/// <returns>情報のJson</returns>
		public static JSONObject CreateJSONFromVehicleItemInfo(VehicleInfo _vehicle_item_inf) {
			// Always returns a new object holding vehicle_item_cd, even when the code is null, so
			// the vehicle section is never dropped by the NullObject check.
			JSONObject json = new JSONObject();
			json.set("vehicle_item_cd", _vehicle_item_inf.vehicle_item_cd);
			return json;
		}

		/// <summary>
		/// エネミー討伐情報
		/// </summary>
		/// <param name="_defeat_inf">エネミー情報</param>
		/// <returns>情報のJson</returns>
		public static JSONObject CreateJSONFromEnemyDefeatInfo(EnemyDefeatInfo[] _defeat_inf) {
			// Emits an object mapping each enemy_id to its count. A null or empty array returns
			// NullObject so the caller omits the key.
			JSONObject json = new JSONObject();
			if (_defeat_inf != null && 0 < _defeat_inf.Length) {
				foreach (EnemyDefeatInfo item in _defeat_inf) {
					json.set(item.enemy_id.ToString(), item.enemy_count);
				}
			} else {
				json = JSONObject.NullObject;
			}
			return json;
		}
		
		/// <summary>
		/// 加工情報
		/// </summary>
		/// <param name="_product_inf">加工情報</param>
		/// <returns>情報のJson</returns>
		public static JSONObject CreateJSONFromProductInfo(ProductInfo[] _product_inf) {
			// Emits an object mapping recipe_id, as a string, to product_count. A null or empty
			// array returns NullObject.
			JSONObject json = new JSONObject();
			if (_product_inf != null && 0 < _product_inf.Length) {
				foreach (ProductInfo item in _product_inf) {
					json.set(item.recipe_id.ToString(), item.product_count);
				}
			} else {
				json = JSONObject.NullObject;
			}
			return json;
		}
		
		/// <summary>
		/// アイテム表示情報
		/// </summary>
		/// <param name="_sort_inf">アイテム情報</param>
		/// <returns>情報のJson</returns>
		public static JSONObject CreateJSONFromItemSortInfo(ItemSortInfo _sort_inf) {
			// Combines four pouch sections. Each one is added only when its sub-serializer did not
			// return NullObject, so an entirely empty sort info yields an empty object.
			JSONObject json = new JSONObject();
			
			// リカバリーポーチ
			JSONObject recover_json = CreateJSONFromSortInfoNormalItem(_sort_inf.recover);
			if(recover_json != JSONObject.NullObject) {
				json.set("recover", recover_json);
			}
			
			// 素材 
			JSONObject material_json = CreateJSONFromSortInfoNormalItem(_sort_inf.material);
			if(material_json != JSONObject.NullObject) {
				json.set("material", material_json);
			}
			
			// 武器
			JSONObject weapon_json = CreateJSONFromSortInfoEquipItem(_sort_inf.weapon);
			if(weapon_json != JSONObject.NullObject) {
				json.set("weapon", weapon_json);
			}
			
			// 防具
			JSONObject armor_json = CreateJSONFromSortInfoEquipItem(_sort_inf.armor);
			if(armor_json != JSONObject.NullObject) {
				json.set("armor", armor_json);
			}
			
			return json;
		}
		
		/// <summary>
		/// アイテム表示情報/一般ポーチ用
		/// </summary>
		/// <param name="_sort_normal_inf">アイテム情報</param>
		/// <returns>情報のJson</returns>
		public static JSONObject CreateJSONFromSortInfoNormalItem(SortInfoNormalItem[] _sort_normal_inf) {
			// Keys are the nine-digit item codes from ToItemcd, and values are counts. For
			// example, item_cd 20100001 with 3 items becomes "020100001": 3.
			JSONObject json = new JSONObject();
			if (_sort_normal_inf != null && 0 < _sort_normal_inf.Length) {
				foreach (SortInfoNormalItem inf in _sort_normal_inf) {
					json.set(DataUtil.ToItemcd((uint)inf.item_cd), inf.item_num);
				}
			} else {
				json = JSONObject.NullObject;
			}
			return json;
		}
		
		/// <summary>
		/// アイテム表示情報/武器・防具用
		/// </summary>
		/// <param name="_sort_equip_inf">アイテム情報</param>
		/// <returns>情報のJson</returns>
		public static JSONObject CreateJSONFromSortInfoEquipItem(SortInfoEquipItem[] _sort_equip_inf) {
			// Weapons and armor are sent as a plain array of sv_guid strings, in list order.
			JSONObject json = new JSONObject();
			if (_sort_equip_inf != null && 0 < _sort_equip_inf.Length) {
				foreach (SortInfoEquipItem inf in _sort_equip_inf) {
					json.add(inf.sv_guid);
				}
			} else {
				json = JSONObject.NullObject;
			}
			return json;
		}
		#endregion 
		
		#region 構造体化
		/// <summary>
		/// ClientContextInfoの解析を行う
		/// </summary>
		/// <param name="_json">JSON</param>
		/// <param name="_cc_inf">ClientContextInfo</param>
		public static void ParseClientContextInfo(JSONObject _json, ref ClientContextInfo _cc_inf) {

			// Inverse of CreateJSONFromClientContextInfo, plus the sns and achieve blocks, which
			// are only read. _json must be non-null. Each sub-section is parsed only if its key
			// exists.
			JSONObject defeat_json = _json.get("enemy_defeat");
			if (defeat_json != null) {
				ApiCommonData.ParseEnemyDefeatInfo(defeat_json, ref _cc_inf.enemy_defeat);
			}
			
			// composit_num is read whether or not the key exists, so a missing key overwrites it
			// with whatever GetInt yields.
			_cc_inf.composit_num = JSONHelper.GetInt(_json, "composit_num");
			
			JSONObject product_json = _json.get("product_inf");
			if (product_json != null) {
				ApiCommonData.ParseProductInfo(product_json, ref _cc_inf.product_inf);
			}
			
			JSONObject sort_json = _json.get("item_pos_poach");
			if (sort_json != null) {
				ApiCommonData.ParseItemSortInfo(sort_json, ref _cc_inf.item_pos_poach);
			}

			var vehicleInfoJson = _json.get("vehicle_info");
			if (vehicleInfoJson != null) {
				ApiCommonData.ParseVehicleInfo(vehicleInfoJson, ref _cc_inf.vehicle_info);
			}

			var globalBitFlagJson = _json.get("global_bit_flag");
			if (globalBitFlagJson != null) {
				// global_bit_flag stores the text produced by the value's toString() rather than
				// going through JSONHelper.GetString.
				_cc_inf.global_bit_flag = globalBitFlagJson.toString();
			}

			// SNS連携用
			var snsJson = _json.get("sns");
			// The four credential strings are copied only when an "sns" object exists. Otherwise
			// the previous values remain.
			if (null != snsJson) {
				_cc_inf.tw_token = JSONHelper.GetString(snsJson, "tw_token");
				_cc_inf.tw_secret = JSONHelper.GetString(snsJson, "tw_secret");
				_cc_inf.fb_token = JSONHelper.GetString(snsJson, "fb_token");
				_cc_inf.fb_secret = JSONHelper.GetString(snsJson, "fb_secret");
			}

			// 実績系
			var achieveJson = _json.get("achieve");
			if( null != achieveJson && achieveJson.available ) {
				var defenemyJobJson = achieveJson.get("defenemy_job");
				if( null != defenemyJobJson && defenemyJobJson.available ) {
					// Per-job defeat counts are stored in the fixed order soldier, mage, thief,
					// bard. The same order is used for defgboss_job below.
					_cc_inf.defenemy_job    = new int[4];
					_cc_inf.defenemy_job[0] = JSONHelper.GetInt( defenemyJobJson, "soldier" );
					_cc_inf.defenemy_job[1] = JSONHelper.GetInt( defenemyJobJson, "mage" );
					_cc_inf.defenemy_job[2] = JSONHelper.GetInt( defenemyJobJson, "thief" );
					_cc_inf.defenemy_job[3] = JSONHelper.GetInt( defenemyJobJson, "bard" );
				}

				var defgbossJobJson = achieveJson.get("defgboss_job");
				if( null != defgbossJobJson && defgbossJobJson.available ) {
					_cc_inf.defgboss_job    = new int[4];
					_cc_inf.defgboss_job[0] = JSONHelper.GetInt( defgbossJobJson, "soldier" );
					_cc_inf.defgboss_job[1] = JSONHelper.GetInt( defgbossJobJson, "mage" );
					_cc_inf.defgboss_job[2] = JSONHelper.GetInt( defgbossJobJson, "thief" );
					_cc_inf.defgboss_job[3] = JSONHelper.GetInt( defgbossJobJson, "bard" );
				}
				
				_cc_inf.battle_win_num = JSONHelper.GetInt( achieveJson, "battle_win_num" );


				// drop_dice is always reallocated when "achieve" is present, in the order normal,
				// rare, srare, even when those keys are missing. The job arrays above need their
				// own sub-object to exist.
				_cc_inf.drop_dice    = new int[3];
				_cc_inf.drop_dice[0] = JSONHelper.GetInt( achieveJson, "drop_normal" );
				_cc_inf.drop_dice[1] = JSONHelper.GetInt( achieveJson, "drop_rare" );
				_cc_inf.drop_dice[2] = JSONHelper.GetInt( achieveJson, "drop_srare" );

				_cc_inf.merge_num = JSONHelper.GetInt( achieveJson, "merge_num" );


				// production_lv holds prod_lv1, prod_lv2 and prod_lv3 at indices 0 to 2.
				_cc_inf.production_lv    = new int[3];
				_cc_inf.production_lv[0] = JSONHelper.GetInt( achieveJson, "prod_lv1" );
				_cc_inf.production_lv[1] = JSONHelper.GetInt( achieveJson, "prod_lv2" );
				_cc_inf.production_lv[2] = JSONHelper.GetInt( achieveJson, "prod_lv3" );

				_cc_inf.hire_num = JSONHelper.GetInt( achieveJson, "hire_num" );
				_cc_inf.send_gift_num = JSONHelper.GetInt( achieveJson, "send_gift_num" );
				_cc_inf.castle_reward_num = JSONHelper.GetInt( achieveJson, "castle_reward_num" );
				_cc_inf.turtle_race_num = JSONHelper.GetInt( achieveJson, "turtle_race_num" );
				_cc_inf.fortune_num = JSONHelper.GetInt( achieveJson, "fortune_num" );
				_cc_inf.haunt_clear_num = JSONHelper.GetInt( achieveJson, "haunt_clear_num" );


			}
		}
		
		/// <summary>
		/// ヴィークル情報の解析を行う
		/// </summary>
		/// <param name="_json">JSON</param>
		/// <param name="_vehicle_inf">ヴィークル情報</param>
		public static void ParseVehicleInfo(JSONObject _json, ref VehicleInfo _vehicle_inf) {
			// Only vehicle_item_cd is read, and a null input leaves the struct unchanged.
			if(_json == null) return;
			_vehicle_inf.vehicle_item_cd = JSONHelper.GetString(_json, "vehicle_item_cd");
		}

		/// <summary>
		/// エネミー討伐情報の解析を行う
		/// </summary>
		/// <param name="_json">JSON</param>
		/// <param name="_defeat_inf">エネミー情報</param>
		public static void ParseEnemyDefeatInfo(JSONObject _json, ref EnemyDefeatInfo[] _defeat_inf) {
			// Each key is an enemy id and its value is a count. An object with no keys sets
			// _defeat_inf to null, whereas ParseProductInfo leaves its target unchanged in the
			// same case.
			string[] keys = _json.Keys;
			if (keys != null && 0 < keys.Length) {
				_defeat_inf = new EnemyDefeatInfo[keys.Length];
				for (int i = 0; i < keys.Length; ++i) {
					int count = JSONHelper.GetInt(_json, keys[i]);
					EnemyDefeatInfo info;
					info.enemy_id = keys[i];
					info.enemy_count = count;
					_defeat_inf[i] = info;
				}
			} else {
				_defeat_inf = null;
			}
		}
		
		/// <summary>
		/// 加工情報の解析を行う
		/// </summary>
		/// <param name="_json">JSON</param>
		/// <param name="_product_inf">加工情報</param>
		public static void ParseProductInfo(JSONObject _json, ref ProductInfo[] _product_inf) {
			// Keys are parsed as recipe ids. A non-numeric key gives recipe_id 0. An empty object
			// leaves _product_inf untouched.
			string[] keys = _json.Keys;
			if (keys != null && 0 < keys.Length) {
				_product_inf = new ProductInfo[keys.Length];
				for (int i = 0; i < keys.Length; ++i) {
					int count = JSONHelper.GetInt(_json, keys[i]);
					ProductInfo info;
					int.TryParse(keys[i], out info.recipe_id);
					info.product_count = count;
					_product_inf[i] = info;
				}
			}
		}
		
		/// <summary>
		/// アイテム表示情報の解析を行う
		/// </summary>
		/// <param name="_json">JSON</param>
		/// <param name="_product_inf">アイテム情報</param>
		public static void ParseItemSortInfo(JSONObject _json, ref ItemSortInfo _product_inf) {
			// リカバリーポーチ
			JSONObject json = _json.get("recover");
			// Each pouch section is parsed only when present. Recover and material use the
			// item-count form, and weapon and armor use the guid-array form.
			if (json != null) {
				ApiCommonData.ParseSortInfoNormalItem(json, ref _product_inf.recover);
			}
			// 素材  
			json = _json.get("material");
			if (json != null) {
				ApiCommonData.ParseSortInfoNormalItem(json, ref _product_inf.material);
			}
			// 武器
			json = _json.get("weapon");
			if (json != null) {
				ApiCommonData.ParseSortInfoEquipItem(json, ref _product_inf.weapon);
			}
			// 防具
			json = _json.get("armor");
			if (json != null) {
				ApiCommonData.ParseSortInfoEquipItem(json, ref _product_inf.armor);
			}
		}
		
		/// <summary>
		/// アイテム表示情報の解析を行う/一般ポーチ用
		/// </summary>
		/// <param name="_json">JSON</param>
		/// <param name="_sort_inf_normal">アイテム情報</param>
		public static void ParseSortInfoNormalItem(JSONObject _json, ref SortInfoNormalItem[] _sort_inf_normal) {
			// Keys are item codes parsed to int and values are counts. For example, "020100001": 3
			// gives item_cd 20100001 and item_num 3.
			string[] keys = _json.Keys;
			if (keys != null && 0 < keys.Length) {
				_sort_inf_normal = new SortInfoNormalItem[keys.Length];
				for (int i = 0; i < keys.Length; ++i) {
					int count = JSONHelper.GetInt(_json, keys[i]);
					SortInfoNormalItem info;
					int.TryParse(keys[i], out info.item_cd);
					info.item_num = count;
					_sort_inf_normal[i] = info;
				}
			}
		}
		
		/// <summary>
		/// アイテム表示情報の解析を行う/武器・防具用
		/// </summary>
		/// <param name="_json">JSON</param>
		/// <param name="_sort_inf_equip">アイテム情報</param>
		public static void ParseSortInfoEquipItem(JSONObject _json, ref SortInfoEquipItem[] _sort_inf_equip) {
			// Expects an array of guid strings. Anything else, including an empty array, leaves
			// the target unchanged.
			if (_json != null && _json.IsArray && 0 < _json.arraySize) {
				_sort_inf_equip = new SortInfoEquipItem[_json.arraySize];
				for (int i = 0; i < _json.arraySize; ++i) {
					SortInfoEquipItem info;
					info.sv_guid = JSONHelper.GetString(_json, i);
					_sort_inf_equip[i] = info;
				}
			}
		}
		#endregion 
		#endregion
		
		#region グループパターン関連のサーバー
		/// <summary>
		/// サーバーから返却されるエネミーグループインデックスを
		/// コードで扱うグループインデックスに変換する
		/// </summary>
		/// <param name="_sv_index">サーバーコード</param>
		/// <returns>コードで扱うエネミーグループインデックス</returns>
		public static int GetEnemyGroupPatternIndex(int _sv_index) {
			// Converts the server's 1-based pattern number into a row index of
			// EnemyGroupPatternTable. 1 to 6 become 0 to 5, while 0, negatives and anything above
			// EnemyGroupPatternNum give -1. For example, 3 gives row 2, which is {0,1,2}.
			return (_sv_index <= 0 || _sv_index > EnemyGroupPatternNum)
			         ? -1
			         : _sv_index - 1;
		}
		#endregion

		#region 遭遇情報
		/// <summary>
		/// Parses one encounter payload into BattleEncounterInfo, section by section. A missing
		/// section leaves its part of _info unchanged. Only the force drop point is read
		/// unconditionally.
		/// </summary>
		public static void Parse_ProgressStatus_BattleEncounterInfo( JSONObject _json, ref BattleEncounterInfo _info ) {
			if( null == _json || !_json.available || !_json.IsObject ) {
				return;
			}

			// パターン
			{
				JSONObject patternJson = _json.get( "enemy_pattern" );
				if( null != patternJson ) {
					_info.enemy_pattern.group_pattern = JSONHelper.GetInt( patternJson, "group_pattern" );
					_info.enemy_pattern.item_drop     = JSONHelper.GetInt( patternJson, "item_drop" );
					_info.enemy_pattern.lot_num       = JSONHelper.GetInt( patternJson, "lot_num" );
				}
			}
			
			// グループ情報
			{
				JSONObject groupJson = _json.get( "enemy_group" );
				if( null != groupJson && groupJson.IsArray ) {
					// enemy_group is replaced even for an empty array, and a zero-length array
					// still makes IsExistEnemyEncountInfo return true.
					_info.enemy_group = new BattleEncounterInfo.EnemyGroup[groupJson.arraySize];
					
					for( int i=0; i<groupJson.arraySize; ++i ) {
						// Each element is looked up once for enemy_cd and again for lv. Both
						// values are read as ints from the same element object.
						_info.enemy_group[i].enemy_cd    = JSONHelper.GetInt( JSONHelper.GetJSONObjectInArray(groupJson, i), "enemy_cd" );
						_info.enemy_group[i].lv          = JSONHelper.GetInt( JSONHelper.GetJSONObjectInArray(groupJson, i), "lv" );
					}
				}
			}

			// 変動倍率
			{
				JSONObject mlpJson = _json.get( "boost_multiply" );
				if( null != mlpJson ) {
					_info.boost_multiply.exp  = JSONHelper.GetInt( mlpJson, "exp" );
					_info.boost_multiply.gold = JSONHelper.GetInt( mlpJson, "gold" );
					_info.boost_multiply.item = JSONHelper.GetInt( mlpJson, "item" );
				}
			}			
			
			// ドロップセット
			{
				JSONObject lotJson = _json.get( "drop_lotset" );
				if( null != lotJson ) {
					
					_info.drop_lotset.s_rare_lot.lotset = JSONHelper.GetInt( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "s_rare_lot", "lotset" } ) );
					_info.drop_lotset.s_rare_lot.kind   = JSONHelper.GetInt( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "s_rare_lot", "kind" } ) );
					// When a lot's lotset is 0, its kind is overwritten with "force_kind". For
					// example, {lotset:0, kind:2, force_kind:5} gives kind 5. Only the s_rare and
					// rare lots have this fallback, not normal_lot.
					if( 0 == _info.drop_lotset.s_rare_lot.lotset ) {
						_info.drop_lotset.s_rare_lot.kind   = JSONHelper.GetInt( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "s_rare_lot", "force_kind" } ) );
					}
					
					_info.drop_lotset.rare_lot.lotset   = JSONHelper.GetInt( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "rare_lot", "lotset" } ) );
					_info.drop_lotset.rare_lot.kind     = JSONHelper.GetInt( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "rare_lot", "kind" } ) );
					if( 0 == _info.drop_lotset.rare_lot.lotset ) {
						_info.drop_lotset.rare_lot.kind     = JSONHelper.GetInt( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "rare_lot", "force_kind" } ) );
					}
					
					_info.drop_lotset.normal_lot.lotset = JSONHelper.GetInt( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "normal_lot", "lotset" } ) );
					_info.drop_lotset.normal_lot.kind   = JSONHelper.GetInt( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "normal_lot", "kind" } ) );

					// The drop log maps "type" to master_name, "id" to drop_item_cd and "num" to
					// num.
					_info.drop_lotset.tsudura_log.master_name = JSONHelper.GetString( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "tsudura_log", "type" } ) );
					_info.drop_lotset.tsudura_log.drop_item_cd= JSONHelper.GetInt( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "tsudura_log", "id" } ) );
					_info.drop_lotset.tsudura_log.num         = JSONHelper.GetInt( JSONHelper.GetJSONObjectByKeyArray( lotJson, new string[]{ "tsudura_log", "num" } ) );

				}
			}
			
			// ファイリールーレット
			{
				// Fills the normal and fortune_cookie roulettes from their own "pattern" arrays.
				// Both take "drop_fever" from the faily_roulette object itself, so each gets the
				// same jagged contents whenever its own sub-object exists.
				JSONObject frJson = _json.get( "faily_roulette" );
				if( null != frJson ) {
					JSONObject roulJson = frJson.get( "normal" );
					if( null != roulJson ) {
						JSONObject patternJson = roulJson.get( "pattern" );
						if( null != patternJson && patternJson.IsArray ) {
							_info.faily_roulette.normal.pattern = new int[patternJson.arraySize];
							for( int i=0; i<patternJson.arraySize; ++i ) {
								_info.faily_roulette.normal.pattern[i] = JSONHelper.GetInt( patternJson, i );
							}
						}

						JSONObject fevJson = frJson.get( "drop_fever" );
						if( null != fevJson && fevJson.IsArray ) {
							// The outer array is sized to the number of fever rows. A row that is
							// not an array keeps a null inner array.
							_info.faily_roulette.normal.drop_fever = new int[fevJson.arraySize][];
							for( int i=0; i<fevJson.arraySize; ++i ) {
								JSONObject subJson = JSONHelper.GetJSONObjectInArray( fevJson, i );
								if( null != subJson && subJson.IsArray ) {
									_info.faily_roulette.normal.drop_fever[i] = new int[subJson.arraySize];
									for( int j=0; j<subJson.arraySize; ++j ) {
										_info.faily_roulette.normal.drop_fever[i][j] = JSONHelper.GetInt( subJson, j );
									}
								}
							}
						}
					}

					JSONObject roulJson2 = frJson.get( "fortune_cookie" );
					if( null != roulJson2 ) {
						JSONObject patternJson2 = roulJson2.get( "pattern" );
						if( null != patternJson2 && patternJson2.IsArray ) {
							_info.faily_roulette.fortune_cookie.pattern = new int[patternJson2.arraySize];
							for( int i=0; i<patternJson2.arraySize; ++i ) {
								_info.faily_roulette.fortune_cookie.pattern[i] = JSONHelper.GetInt( patternJson2, i );
							}
						}

						JSONObject fevJson2 = frJson.get( "drop_fever" );
						if( null != fevJson2 && fevJson2.IsArray ) {
							_info.faily_roulette.fortune_cookie.drop_fever = new int[fevJson2.arraySize][];
							for( int i=0; i<fevJson2.arraySize; ++i ) {
								JSONObject subJson = JSONHelper.GetJSONObjectInArray( fevJson2, i );
								if( null != subJson && subJson.IsArray ) {
									_info.faily_roulette.fortune_cookie.drop_fever[i] = new int[subJson.arraySize];
									for( int j=0; j<subJson.arraySize; ++j ) {
										_info.faily_roulette.fortune_cookie.drop_fever[i][j] = JSONHelper.GetInt( subJson, j );
									}
								}
							}
						}
					}
				}
			}
			
			// 報酬
			{
				JSONObject dReward = JSONHelper.GetJSONObject( _json, "dungeon_reward" );
				if( JSONHelper.IsAvailable( dReward ) ) {
					// Route-clear and rank-clear rewards are parsed only when "dungeon_reward" is
					// available. Each helper returns early when its own sub-object is missing.
					Parse_ProgressStatus_BattleEncounterInfo_RewardItem( JSONHelper.GetJSONObject( dReward, "route_clear" ), ref _info.dungeon_route_reward );
					Parse_ProgressStatus_BattleEncounterInfo_RewardItem( JSONHelper.GetJSONObject( dReward, "rank_clear" ),  ref _info.dungeon_rank_reward );
				}
			}
			
			// 強制ドロップポイント
			{
				// This value is assigned on every call, so it is reset even when the payload omits
				// it.
				_info.force_drop_point = JSONHelper.GetInt( _json, "force_drop_point" );
			}
		}

		/// <summary>
		/// Item id and count are stored as uint. An unavailable input leaves _reward_item
		/// unchanged.
		/// </summary>
		public static void Parse_ProgressStatus_BattleEncounterInfo_RewardItem( JSONObject _json, ref BattleEncounterInfo.RewardItem _reward_item ) {
			if( !JSONHelper.IsAvailable( _json ) ) {
				return;
			}

			_reward_item.item_id = (uint)JSONHelper.GetInt( _json, "id" );
			_reward_item.num     = (uint)JSONHelper.GetInt( _json, "num" );
		}
		#endregion

		#region ワールドシャッフル情報
		/// <summary>
		/// The seed and last shuffle time stay as raw strings, and WorldShuffleInfo.IsAvailable
		/// later tests the seed. Each placed object gets its NPC or boss parsed when that
		/// sub-object exists.
		/// </summary>
		public static void ParseWorldShuffleInfo( JSONObject _json, ref WorldShuffleInfo _info ) {
			// シード値
			_info.seed                = JSONHelper.GetString( _json, "seed" );
			// 最終シャッフル日時
			_info.last_shuffled_at    = JSONHelper.GetString( _json, "last_shuffled_at" );

			_info.remain_time    = JSONHelper.GetInt( _json, "remain_time" );

			// 設置情報
			JSONObject json_objects     = _json.get( "objects" );
			int json_objects_count      = JSONHelper.GetArrayCount( json_objects );
			// The objects array is replaced only when "objects" has at least one element. Null
			// elements leave default slots.
			if( 0 < json_objects_count ) {
				_info.objects = new WorldShuffleObjectInfo[ json_objects_count ];
				for( int i = 0; i < json_objects_count; ++i ) {
					JSONObject json_object = JSONHelper.GetJSONObjectInArray( json_objects, i );
					if( null == json_object ) {
						continue;
					}
					
					// A local struct is filled and then stored, because NPC and boss parsing need
					// a ref to a variable, and the finished value is written into the array at the
					// end.
					WorldShuffleObjectInfo info     = new WorldShuffleObjectInfo();
					info.id                         = JSONHelper.GetInt( json_object, "id" );
					info.type                       = (WorldShuffleObjectType)JSONHelper.GetInt( json_object, "type" );
					info.status                     = (WorldShuffleObjectStatus)JSONHelper.GetInt( json_object, "status" );
					
					JSONObject npc_json             = json_object.get( "npc" );
					if( null != npc_json ) {
						ApiCommonData.ParseNPCInfo( npc_json, ref info.npc );
					}
					
					JSONObject boss_json            = json_object.get( "boss" );
					if( null != boss_json ) {
						ApiCommonData.ParseGrandBossInfo( boss_json, ref info.boss );
					}
					
					_info.objects[ i ]              = info;
				}
			}
		}

		
		/// <summary>
		///	グランド・ボス情報の解析を行う
		/// </summary>
		/// <param name="_json">グランド・ボス情報JSON</param>
		/// <param name="_info">グランド・ボス情報構造体</param>
		public static void ParseGrandBossInfo( JSONObject _json, ref GrandBossInfo _info ) {
			// Reads one grand boss. The area ID and the level come from the "mock_cd_data" codes
			// through DataUtil helpers, and last_shuffled_at becomes a local DateTime, unlike the
			// string kept in WorldShuffleInfo.
			if( !JSONHelper.IsAvailable( _json ) ) {
				return;
			}

			_info.boss_id    = (uint)JSONHelper.GetInt( _json, "boss_cd" );
			_info.level      = JSONHelper.GetInt( _json, "level" );
			_info.seed       = JSONHelper.GetString( _json, "seed" );

			_info.player_id   = JSONHelper.GetString( _json, "player_id" );
			_info.player_name = JSONHelper.GetString( _json, "player_name" );

			JSONObject json_cdData = JSONHelper.GetJSONObject( _json, "mock_cd_data" );
			if( JSONHelper.IsAvailable( json_cdData ) ) {
				string map_cd               = JSONHelper.GetString( json_cdData, "map_cd" );
				string area_cd              = JSONHelper.GetString( json_cdData, "area_cd" );
				// ToAreaID combines the two codes as map*100+area. For example, "M03" and "A12"
				// give 312.
				_info.area_id               = ApiCommonData.DataUtil.ToAreaID( map_cd, area_cd );
				
				string daimaseki_rank_cd    = JSONHelper.GetString( json_cdData, "daimaseki_rank_cd" );
				// ToDaimasekiLevel reads the single digit after "DM", so "DM4" gives 4.
				_info.daimaseki_level       = ApiCommonData.DataUtil.ToDaimasekiLevel( daimaseki_rank_cd );
			}
			
			// 最終シャッフル日時
			string lastShuffledAtStr        = JSONHelper.GetString( _json, "last_shuffled_at" );
			if( !string.IsNullOrEmpty( lastShuffledAtStr ) ) {
				long longLastShuffledAt     = 0;
				// A non-numeric value leaves 0, so the stored time becomes the Unix epoch in local
				// time.
				long.TryParse( lastShuffledAtStr, out longLastShuffledAt );
				_info.last_shuffled_at      = DataUtil.FromUnixTime( longLastShuffledAt ).ToLocalTime();
			}
		}
		#endregion


		#region アイテム消費リスト
		/// <summary>
		/// Replaces _list with a fresh list sized to the key count. Keys are item codes and values
		/// are counts. A non-numeric key gives item_cd 0, which later makes ItemConsumeList.IsOK
		/// false.
		/// </summary>
		public static void ParseItemConsumeList( JSONObject _json, ref ItemConsumeList _list ) {
			if( JSONHelper.IsAvailable( _json ) ) {
				string[] keys = _json.Keys;
				if( null != keys && 0 < keys.Length ) {
					_list = new ItemConsumeList( keys.Length );
					for( int i = 0; i < keys.Length; ++i ) {
						int item_cd = 0;
						int.TryParse( keys[ i ], out item_cd );
						_list.list[ i ].item_cd = item_cd;
						_list.list[ i ].num     = JSONHelper.GetInt( _json, keys[ i ] );
					}
				}
			}
		}
		#endregion

		#region アイテム装備
		/// <summary>
		/// Reads one owned equipment item, including its effects and origin strings. The effect
		/// rules match ParseEquipmentInfoNPC. CreateJSONFromItemEquip writes the same key names
		/// back.
		/// </summary>
		public static void ParseItemEquip( JSONObject _json, ref ItemEquip _item ) {
			if( null == _json || !_json.available ) {
				return;
			}

			_item.equip_id = JSONHelper.GetInt( _json, "equip_cd" );
			_item.id       = JSONHelper.GetString( _json, "id" );
			_item.plus     = JSONHelper.GetInt( _json, "plus" );
			_item.bp       = JSONHelper.GetInt( _json, "bp" );

			JSONObject effectJson = _json.get( "effects" );
			if( null != effectJson && effectJson.available && effectJson.IsArray ) {
				_item.effects = new ItemEquipEffect[ effectJson.arraySize ];
				for( int i = 0; i < effectJson.arraySize; ++i ) {
					JSONObject json = effectJson.get( i );
					if( null == json ) {
						continue;
					}
					// A zero or missing "type" marks a non-base effect read from "effect_type". A
					// non-zero "type" marks a base effect.
					int eid = JSONHelper.GetInt( json, "type" );
					if( 0 == eid ) {
						_item.effects[ i ].is_base = false;
						eid = JSONHelper.GetInt( json, "effect_type" );
					} else {
						_item.effects[ i ].is_base = true;
					}
					// The count falls back to "effect_num" whenever "num" is 0, regardless of
					// which branch was taken above.
					int enu = JSONHelper.GetInt( json, "num" );
					if( 0 == enu ) {
						enu     = JSONHelper.GetInt( json, "effect_num" );
					}
					_item.effects[ i ].effect_type = eid;
					_item.effects[ i ].effect_num  = enu;
				}
			}

			_item.brand  = JSONHelper.GetString( _json, "brand" );
			_item.player = JSONHelper.GetString( _json, "player" );
		}
		#endregion
		
		#region アイテム情報
		/// <summary>
		/// Fills the consume and equip arrays from the two sections. The other array is not
		/// touched. Every consumable parsed here is tagged with platform type Free.
		/// </summary>
		public static void ParseItemInfo( JSONObject _json, ref ItemInfo _info ) {
			if( null == _json || !_json.available ) {
				return;
			}
			
			// 消費アイテム
			{
				JSONObject consumption = _json.get( "consumption" );
				// The array is sized from arraySize, while the loop walks Keys. Each key's index
				// becomes its slot, and each key string is parsed as the item code.
				if( null != consumption && consumption.IsObject && 0 < consumption.arraySize ) {
					_info.consume = new ItemConsume[ consumption.arraySize ];
					
					string[] keys = consumption.Keys;
					for( int i = 0; i < keys.Length; ++i ) {
						// A null key is skipped, and its slot keeps default values.
						if( null == keys[ i ] ) {
							continue;
						}
						
						int.TryParse( keys[ i ], out _info.consume[ i ].item_cd );
						_info.consume[ i ].num           = JSONHelper.GetInt( consumption, keys[ i ] );
						_info.consume[ i ].platform_type = ApiCommonData.ItemPlatformType.Free;
					}
				}
			}
			
			// 装備品
			{
				JSONObject equipment = _json.get( "equipment" );
				if( null != equipment && equipment.IsArray && 0 < equipment.arraySize ) {
					_info.equip = new ItemEquip[ equipment.arraySize ];
					for( int i = 0; i < _info.equip.Length; ++i ) {
						JSONObject eq_json = JSONHelper.GetJSONObjectInArray( equipment, i );
						// Unavailable entries leave a default ItemEquip. Others are parsed in
						// place through a ref to the array slot.
						if( null == eq_json || !eq_json.available ) {
							continue;
						}
						
						ParseItemEquip( eq_json, ref _info.equip[ i ] );
					}
				}
			}
		}
		#endregion
		
		#region Json化
		/// <summary>
		/// ItemEquipからJsonを生成
		/// </summary>
		/// <param name="_equip">ItemEquip</param>
		/// <returns></returns>
		public static JSONObject CreateJSONFromItemEquip( ref ApiCommonData.ItemEquip _equip ) {
			// Inverse of ParseItemEquip. A base effect is written with "type" and "num", and any
			// other with "effect_type" and "effect_num". For example, is_base false, type 7, num 3
			// is written as {"effect_type":7,"effect_num":3}, which ParseItemEquip reads back as
			// non-base.
			JSONObject json = new JSONObject();
			
			// equip_cd is sent as a nine-digit zero-padded code, while ParseItemEquip reads it
			// back as an int.
			json.set( "equip_cd", ApiCommonData.DataUtil.ToItemcd( (uint)_equip.equip_id ) );
			json.set( "id", _equip.id );
			json.set( "plus", _equip.plus );
			json.set( "bp", _equip.bp );
			
			JSONObject effects = new JSONObject();
			if( null != _equip.effects ) {
				int l = _equip.effects.Length;
				for( int i = 0; i < l; ++i ) {
					JSONObject eq_json = new JSONObject();
					if( _equip.effects[ i ].is_base ) {
						eq_json.set( "type", _equip.effects[ i ].effect_type );
						eq_json.set( "num", _equip.effects[ i ].effect_num );
					} else {
						eq_json.set( "effect_type", _equip.effects[ i ].effect_type );
						eq_json.set( "effect_num", _equip.effects[ i ].effect_num );
					}
					effects.add( eq_json );
				}
			}
			// The "effects" key is added only when at least one effect was appended, so an empty
			// or null list omits it.
			if( effects.arraySize > 0 ) {
				json.set( "effects", effects );
			}
			json.set( "brand", _equip.brand );
			json.set( "player", _equip.player );
			
			return json;
		}
		#endregion
		
		#region 使用アイテムセット
		/// <summary>
		/// ItemUseInfoのJsonオブジェクト化を行う
		/// </summary>
		public static JSONObject CreateJSONFromItemUseInfo( ref ApiCommonData.ItemUseInfo _info ) {
			// Sends item_cd as a nine-digit code along with the amount. consumption_params is
			// included only when target_player_id is non-null, which still counts an empty string
			// as set.
			JSONObject json = new JSONObject();
			
			json.set( "item_cd", ApiCommonData.DataUtil.ToItemcd( (uint)_info.item_cd ) );
			json.set( "amount", _info.num );
			
			JSONObject cp = new JSONObject();
			if( null != _info.target_player_id ) {
				cp.set( "target_player_id", _info.target_player_id );
			}
			if( cp.arraySize > 0 ) {
				json.set( "consumption_params", cp );
			}
			
			return json;
		}
		#endregion
		
		#region ItemModifyInfo
		/// <summary>
		/// Each non-empty list becomes a section. Consumables map nine-digit codes to counts, and
		/// equipment becomes an array of owned-item id strings. Empty or null lists omit their key.
		/// </summary>
		public static JSONObject CreateJSONFromItemModifyInfo( ref ApiCommonData.ItemModifyInfo _info ) {
			JSONObject json = new JSONObject();
			
			if( null != _info.consumption_list && 0 < _info.consumption_list.Length ) {
				JSONObject cList = new JSONObject();
				foreach( ApiCommonData.ItemConsume item in _info.consumption_list ) {
					cList.set( ApiCommonData.DataUtil.ToItemcd( (uint)item.item_cd ), item.num );
				}
				json.set( "consumption", cList );
			}
			
			if( null != _info.equip_own_id_list && 0 < _info.equip_own_id_list.Length ) {
				JSONObject cList = new JSONObject();
				foreach( string item in _info.equip_own_id_list ) {
					cList.add( item );
				}
				json.set( "equipment", cList );
			}
			
			return json;
		}
		#endregion


		#region 友達情報
		/// <summary>
		/// No availability check is done, so _json must be a real object. last_login holds
		/// "current_login_at" as a plain int with no time conversion.
		/// </summary>
		public static void ParseFriendInfo( JSONObject _json, ref FriendInfo _info ) {
			_info.player_id      = JSONHelper.GetString( _json, "player_id" );
			_info.name           = JSONHelper.GetString( _json, "name" );
			_info.level          = JSONHelper.GetInt( _json, "level" );
			_info.title          = JSONHelper.GetString( _json, "title" );
			_info.job            = LabeledEnum.ToEnum<ApiCommonData.JobType>( JSONHelper.GetString( _json, "job" ) );
			_info.quest_level    = JSONHelper.GetInt( _json, "quest_level" );
			_info.last_login     = JSONHelper.GetInt( _json, "current_login_at" );
			_info.bar_message    = JSONHelper.GetString( _json, "bar_message" );
		}
		#endregion

		#region 友達関係
		/// <summary>
		/// status_cd is cast from the server's integer to FriendState. A timestamp that
		/// DataUtil.ToDateTime cannot parse becomes default(DateTime).
		/// </summary>
		public static void ParseFriendshipInfo( JSONObject _json, ref ApiCommonData.FriendshipInfo _info ) {
			_info.requester_id      = JSONHelper.GetString( _json, "requester_id" );
			_info.accepter_id       = JSONHelper.GetString( _json, "accepter_id" );
			_info.status_cd         = (FriendshipInfo.FriendState)JSONHelper.GetInt( _json, "status_cd" );
			_info.created_at        = ApiCommonData.DataUtil.ToDateTime( JSONHelper.GetString( _json, "created_at" ) );
			_info.updated_at        = ApiCommonData.DataUtil.ToDateTime( JSONHelper.GetString( _json, "updated_at" ) );
		}
		#endregion

		#region 友達プレゼント情報
		/// <summary>
		/// item_type is resolved from its label, such as "consumption", and decides how "item" is
		/// read. Kinds other than Consumption and Equipment leave both targets untouched.
		/// </summary>
		public static void ParseFriendPresentInfo( JSONObject _json, ref FriendPresentInfo _info ) {
			if( null == _json || !_json.available ) {
				return;
			}

			_info.item_type = LabeledEnum.ToEnum<ItemKind>( JSONHelper.GetString( _json, "item_type" ) );
			JSONObject item_json = JSONHelper.GetJSONObjectByKeyArray( _json, new string[]{ "item" } );

			if( null != item_json && item_json.available ) {
				if( _info.item_type == ApiCommonData.ItemKind.Consumption ) {
					string[] keys = item_json.Keys;
					if( null != keys && 0 < keys.Length ) {
						// A consumable present holds one item code key. Only the first key is
						// read, and any further keys are ignored.
						int.TryParse( keys[ 0 ], out _info.consume.item_cd );
						_info.consume.num = JSONHelper.GetInt( item_json, keys[ 0 ] );
					}
				} else if( _info.item_type == ApiCommonData.ItemKind.Equipment ) {
					ParseItemEquip( item_json, ref _info.equipment );
				}
			}
		}
		#endregion

		#region 亀レース情報
		/// <summary>
		/// Each "turtle_list" element gives an id and a condition label. The label is converted to
		/// the int form of TurtleRaceCondition, so "good" becomes 1.
		/// </summary>
		public static void ParseTurtleInfo( JSONObject _json, ref ApiCommonData.TurtleInfo[] _turtle_info ) {
			JSONObject jsonTurtles = _json.get( "turtle_list" );
			if( null != jsonTurtles && jsonTurtles.IsArray && 0 < jsonTurtles.arraySize ) {
				_turtle_info = new ApiCommonData.TurtleInfo[ jsonTurtles.arraySize ];
				for( int i = 0; i < _turtle_info.Length; ++i ) {
					JSONObject item = JSONHelper.GetJSONObjectInArray( jsonTurtles, i );
					if( null == item ) {
						continue;
					}

					ApiCommonData.TurtleInfo turtle_info;
					turtle_info.turtle_id = JSONHelper.GetString( item, "id" );

					string condition_str = JSONHelper.GetString( item, "condition" );
					turtle_info.condition = ApiCommonData.ToTurtleRaceConditionToClient( condition_str );

					_turtle_info[ i ]     = turtle_info;
				}
			}
		}

		/// <summary>
		/// Needs the turtle array from ParseTurtleInfo, because odds are looked up under each
		/// turtle's id in "odds_s". The result has the same order and length as _turtle_info.
		/// </summary>
		public static void ParseTurtleWinOddsInfo( JSONObject _json, ApiCommonData.TurtleInfo[] _turtle_info, ref ApiCommonData.TurtleWinOddsInfo[] _win_odds_info ) {
			JSONObject jsonOdds      = _json.get( "odds_s" );
			if( null != _turtle_info && 0 < _turtle_info.Length ) {
				_win_odds_info = new ApiCommonData.TurtleWinOddsInfo[ _turtle_info.Length ];
				for( int i = 0; i < _win_odds_info.Length; ++i ) {
					ApiCommonData.TurtleWinOddsInfo win_odds_info;
					win_odds_info.turtle_id = _turtle_info[ i ].turtle_id;
					string str = JSONHelper.GetString( jsonOdds, _turtle_info[ i ].turtle_id );
					// Parsing uses the invariant culture, so "2.5" reads as 2.5 even on a device
					// locale that uses a decimal comma. A failed parse leaves 0.
					float.TryParse( str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out win_odds_info.win_odds );
					_win_odds_info[ i ]     = win_odds_info;
				}
			}
		}

		/// <summary>
		/// Each "odds_w" element is an array laid out by ExactaDataIndex: first id, second id,
		/// odds. For example, ["3","1","12.5"] gives 1st "3", 2nd "1" and odds 12.5.
		/// </summary>
		public static void ParseTurtleExactaOddsInfo( JSONObject _json, ref ApiCommonData.TurtleExactaOddsInfo[] _turtle_exacta_info ) {
			JSONObject jsonOdds = _json.get( "odds_w" );
			if( null != jsonOdds && jsonOdds.IsArray && 0 < jsonOdds.arraySize ) {
				_turtle_exacta_info = new ApiCommonData.TurtleExactaOddsInfo[ jsonOdds.arraySize ];
				for( int i = 0; i < _turtle_exacta_info.Length; ++i ) {
					JSONObject item = jsonOdds.get( i );
					if( null == item ) {
						continue;
					}

					ApiCommonData.TurtleExactaOddsInfo exacta_info;
					exacta_info.turtle_id_1st = JSONHelper.GetString( item, (int)ApiCommonData.ExactaDataIndex.first_turtle_id );
					exacta_info.turtle_id_2rd = JSONHelper.GetString( item, (int)ApiCommonData.ExactaDataIndex.second_turtle_id );
					string t                  = JSONHelper.GetString( item, (int)ApiCommonData.ExactaDataIndex.exacta_odds );
					// float.Parse throws on a missing or malformed string, unlike the TryParse
					// used for win odds.
					exacta_info.exacta_odds   = float.Parse( t, System.Globalization.CultureInfo.InvariantCulture );
					_turtle_exacta_info[ i ]  = exacta_info;
				}
			}
		}
		
		/// <summary>
		/// Inverse of ParseTurtleInfo. Each turtle becomes {"id", "condition"}, with the condition
		/// converted back to its label, so 1 becomes "good".
		/// </summary>
		public static JSONObject CreateTurtleInfoJSON( ApiCommonData.TurtleInfo[] _info ) {
			JSONObject turtles_info_json = new JSONObject();
			if( null != _info && 0 < _info.Length ) {
				for( int i = 0; i < _info.Length; ++i ) {
					JSONObject _info_json = new JSONObject();
					_info_json.set( "id", _info[ i ].turtle_id );
					string condition_str = ToTurtleRaceConditionFromClient( _info[ i ].condition );
					_info_json.set( "condition", condition_str );
					turtles_info_json.add( _info_json );
				}
			}
			return turtles_info_json;
		}

		/// <summary>
		/// Writes each turtle's win odds as a double under its id, the same shape that
		/// ParseTurtleWinOddsInfo reads from "odds_s".
		/// </summary>
		public static JSONObject CreateWinOddsInfoJSON( ApiCommonData.TurtleWinOddsInfo[] _info ) {
			JSONObject win_odds_info_json = new JSONObject();
			if( null != _info && 0 < _info.Length ) {
				for( int i = 0; i < _info.Length; ++i ) {
					win_odds_info_json.set( _info[ i ].turtle_id, (double)_info[ i ].win_odds );
				}
			}
			return win_odds_info_json;
		}

		/// <summary>
		/// Writes each exacta as a three-element array in ExactaDataIndex order, the same shape
		/// that ParseTurtleExactaOddsInfo reads.
		/// </summary>
		public static JSONObject CreateExactaOddsInfoJSON( ApiCommonData.TurtleExactaOddsInfo[] _info ) {
			JSONObject exacta_odds_info_json = new JSONObject();
			if( null != _info && 0 < _info.Length ) {
				for( int i = 0; i < _info.Length; ++i ) {
					JSONObject _info_json = new JSONObject();
					_info_json.add( _info[ i ].turtle_id_1st );
					_info_json.add( _info[ i ].turtle_id_2rd );
					_info_json.add( (double)_info[ i ].exacta_odds );
					exacta_odds_info_json.add( _info_json );
				}
			}
			return exacta_odds_info_json;
		}

		/// <summary>
		/// Accepts three payload shapes. With "remain_time", the race has not finished. With
		/// "winning_amount" but no "remain_time", it holds the result. With neither, it is a bet
		/// record. Only the fields of the matching shape are written.
		/// </summary>
		public static void ParseTurtleRaceResultInfo( JSONObject _json, ref ApiCommonData.TurtleRaceResultInfo _turtle_race_result_info ) {

			if( _json.contains( "remain_time" ) || _json.contains( "winning_amount" ) ) {
				// The waiting shape clears the result ids and amounts, so stale results from an
				// earlier call do not show.
				if( _json.contains( "remain_time" ) ) {
					_turtle_race_result_info.time           = JSONHelper.GetInt( _json, "remain_time" );
					_turtle_race_result_info.turtle_id_1st  = string.Empty;
					_turtle_race_result_info.turtle_id_2rd  = string.Empty;
					_turtle_race_result_info.winning_amount = 0;
					_turtle_race_result_info.gold = 0;
				} else {
					_turtle_race_result_info.turtle_id_1st = JSONHelper.GetString( _json, "turtle1" );
					_turtle_race_result_info.turtle_id_2rd = JSONHelper.GetString( _json, "turtle2" );
					_turtle_race_result_info.winning_amount = JSONHelper.GetInt( _json, "winning_amount" );
					_turtle_race_result_info.gold = JSONHelper.GetInt(_json, "gold");
					_turtle_race_result_info.time           = 0;
				}

			} else {
				// In the bet-record shape "remain_time" is absent by definition, so time gets
				// whatever GetInt yields for a missing key. The payout comes from "amount", not
				// "winning_amount".
				_turtle_race_result_info.time 				  = JSONHelper.GetInt( _json, "remain_time" );
				_turtle_race_result_info.bet_mode 			  = (BetType)JSONHelper.GetInt( _json, "bet_mode" );
				_turtle_race_result_info.bet_money 			  = JSONHelper.GetInt( _json, "bet_money" );
				_turtle_race_result_info.betted_time 		  = ApiCommonData.DataUtil.ToDateTime( JSONHelper.GetString( _json, "betted_at" ) );
				_turtle_race_result_info.winning_amount       = JSONHelper.GetInt(_json, "amount");
				_turtle_race_result_info.is_win               = JSONHelper.GetBool( _json, "win" );

				// 掛け金払い戻し確認
				string [] turtle_id_bet = JSONHelper.GetStringArray(_json, "bet_turtle");
				if(turtle_id_bet!=null) {
					_turtle_race_result_info.turtle_id_1st_bet = turtle_id_bet[0];
					// A single-turtle bet leaves the second bet id as the string "0" rather than
					// null.
					_turtle_race_result_info.turtle_id_2nd_bet = turtle_id_bet.Length>1? turtle_id_bet[1]:"0";
				}
				
				// レース結果
				string [] turtle_id_bet_result = JSONHelper.GetStringArray(_json, "winners");
				if(turtle_id_bet_result!=null) {
					_turtle_race_result_info.turtle_id_1st     = turtle_id_bet_result[0];
					// The same "0" placeholder is used when "winners" holds only one id.
					_turtle_race_result_info.turtle_id_2rd     = turtle_id_bet_result.Length>1? turtle_id_bet_result[1]:"0";
				}
			}
		}

		#endregion

		#region 生産ジョブ
		/// <summary>
		/// Keys "1" to "n" are read in order, and slot i is tagged with ProductionJob i. So "1"
		/// gives IronBlacksmith and "2" gives Alchemist. The array is sized from the payload's
		/// arraySize, and a missing key leaves its slot at defaults.
		/// </summary>
		public static void ParseProductionJob( JSONObject _json, ref ProductionJobInfo _product_job ) {
			if( !JSONHelper.IsAvailable( _json ) ) {
				return;
			}
			
			_product_job.status_list = new ProductionJobInfo.Status[ _json.arraySize ];
			for( int i = 0; i < _json.arraySize; ++i ) {
				JSONObject sjson = JSONHelper.GetJSONObjectByKeyArray( _json, new string[] { ( i + 1 ).ToString() } );
				if( null == sjson ) {
					continue;
				}
				
				_product_job.status_list[ i ].type  = (ProductionJob)i;
				_product_job.status_list[ i ].exp   = JSONHelper.GetInt( sjson, "exp" );
				_product_job.status_list[ i ].level = JSONHelper.GetInt( sjson, "level" );
			}
		}
		#endregion

		#region 採集スキル
		/// <summary>
		/// Same layout as ParseProductionJob, with slots tagged by PickingType. Key "1" gives Cut
		/// and key "4" gives MagicShine.
		/// </summary>
		public static void ParseGatherSkill( JSONObject _json, ref GatherSkill _gather_skill ) {
			if( null == _json || !_json.available ) {
				return;
			}
			
			_gather_skill.status_list = new GatherSkill.Status[ _json.arraySize ];
			for( int i = 0; i < _json.arraySize; ++i ) {
				JSONObject sjson = JSONHelper.GetJSONObjectByKeyArray( _json, new string[] { ( i + 1 ).ToString() } );
				if( null == sjson ) {
					continue;
				}
				
				_gather_skill.status_list[ i ].type  = (PickingType)i;
				_gather_skill.status_list[ i ].exp   = JSONHelper.GetInt( sjson, "exp" );
				_gather_skill.status_list[ i ].level = JSONHelper.GetInt( sjson, "level" );
			}
		}
		#endregion

		#region 採集発見場所
		/// <summary>
		/// place_type is a label such as "field" or "route_clear" that selects which sub-struct of
		/// _info to fill from "place". Both the label and "place" must be present, or nothing is
		/// changed.
		/// </summary>
		public static void ParseGatherEncountPlaceInfo( JSONObject _json, ref GatherEncountPlaceInfo _info ) {
			if( null == _json || !_json.available ) {
				return;
			}
			string typeStr = JSONHelper.GetString( _json, "place_type" );
			JSONObject json = _json.get( "place" );
			if( !string.IsNullOrEmpty( typeStr ) && null != json ) {
				_info.place_type = LabeledEnum.ToEnum<ApiCommonData.GatherEncountPlaceInfo.GatherEncountPlaceType>( typeStr );
				switch( _info.place_type ) {
				case ApiCommonData.GatherEncountPlaceInfo.GatherEncountPlaceType.Field:
					_info.field.object_id = JSONHelper.GetString( json, "object_id" );
					string seedStr        = JSONHelper.GetString( json, "seed" );
					if( !string.IsNullOrEmpty( seedStr ) ) {
						// The field seed arrives as a string and is parsed as Int64. An empty
						// string skips the parse and keeps the previous seed.
						Int64.TryParse( seedStr, out _info.field.seed );
					}
					break;
				case ApiCommonData.GatherEncountPlaceInfo.GatherEncountPlaceType.DungeonRoute:
					JSONObject dungeon_progress1 = json.get( "dungeon_progress" );
					// Route progress is parsed by ParseDungeonProgress, which sets dungeon_cd to
					// an empty string when "dungeon_progress" is missing.
					ParseDungeonProgress( dungeon_progress1, ref _info.dungeon_route.dungeon_progress );
					break;
				case ApiCommonData.GatherEncountPlaceInfo.GatherEncountPlaceType.RouteClear:
					JSONObject dungeon_progress2 = json.get( "dungeon_progress" );
					ParseDungeonProgress( dungeon_progress2, ref _info.route_clear.dungeon_progress );
					_info.route_clear.clear_count = JSONHelper.GetInt( json, "clear_count" );
					break;
				case ApiCommonData.GatherEncountPlaceInfo.GatherEncountPlaceType.MonstersDen:
					_info.monsters_den.object_id = JSONHelper.GetString( json, "object_id" );
					_info.monsters_den.daimaseki_cd = JSONHelper.GetString( json, "daimaseki_cd" );
					_info.monsters_den.floor_number = JSONHelper.GetInt( json, "floor_number" );
					break;
				}
			}
		}
		/// <summary>
		/// Derives picking_type from drop_master.key.gather_cd, then reads the items, scratch data,
		/// drop master keys and counters. Finally it parses the place from the same top-level
		/// object.
		/// </summary>
		public static void ParseGatherEncountInfo( JSONObject _json, ref GatherEncountInfo _info ) {
			if( null == _json || !_json.available ) {
				return;
			}
			JSONObject json = JSONHelper.GetJSONObjectByKeyArray( _json, new string[] { "drop_master", "key", "gather_cd" } );
			string keyStr = JSONHelper.GetString( json );
			// ToPickingType reverses ToGatherCode: "50000300" gives (300 / 100) - 1 = 2, which is
			// Dig. A non-numeric or out-of-range code gives None.
			_info.picking_type    = DataUtil.ToPickingType( keyStr );
			JSONObject item_json  = _json.get( "items" );
			if( null != item_json ) {
				if( item_json.IsArray && 0 < item_json.arraySize ) {
					// Item id and count are read through GetString and then int.TryParse. An entry
					// that cannot be parsed gets 0, which makes item_list.IsOK false.
					_info.item_list.list = new ItemConsume[ item_json.arraySize ];
					for( int i = 0; i < item_json.arraySize; ++i ) {
						JSONObject item = JSONHelper.GetJSONObjectInArray( item_json, i );
						if( null == item ) {
							continue;
						}
						string item_cdStr = JSONHelper.GetString( item, "id" );
						string itemnumStr = JSONHelper.GetString( item, "num" );
						int.TryParse( item_cdStr, out _info.item_list.list[ i ].item_cd );
						int.TryParse( itemnumStr, out _info.item_list.list[ i ].num );
					}
				}
			}

			JSONObject scratch_circles = JSONHelper.GetJSONObjectByKeyArray( _json, new string[] { "scratch_circles" } );
			if( null != scratch_circles && scratch_circles.IsArray && 0 < scratch_circles.arraySize ) {
				_info.scratch_circles = new int[ scratch_circles.arraySize ];
				for( int i = 0; i < scratch_circles.arraySize; ++i ) {
					_info.scratch_circles[ i ] = JSONHelper.GetInt( scratch_circles, i );
				}
			}
			
			_info.scratch_pointer = JSONHelper.GetInt( _json, "scratch_pointer" );
			// point_lv is read from the same "scratch_pointer" key, so it always equals
			// scratch_pointer after this call.
			_info.point_lv = JSONHelper.GetInt( _json, "scratch_pointer" );
			// ドロップマスタ情報

			JSONObject drop_master = _json.get( "drop_master" );
			if( null != drop_master ) {
				_info.drop_master.master_name = JSONHelper.GetString( drop_master, "master_name" );
				JSONObject key_json           = drop_master.get( "key" );
				if( null != key_json ) {
					_info.drop_master.key_map_cd      = JSONHelper.GetString( key_json, "map_cd" );
					_info.drop_master.key_area_cd     = JSONHelper.GetString( key_json, "area_cd" );
					_info.drop_master.key_gather_cd   = JSONHelper.GetString( key_json, "gather_cd" );
					_info.drop_master.key_dungeon_cd  = JSONHelper.GetString( key_json, "dungeon_cd" );
					_info.drop_master.key_dungeon_rank_cd = JSONHelper.GetString( key_json, "dungeon_rank_cd" );
					_info.drop_master.key_daimaseki_cd = JSONHelper.GetString( key_json, "daimaseki_cd" );
				}
			}

			// スクラッチ用
			// 過去Ver.へのやっつけ対応
			_info.gp               = _json.contains( "gp" ) ? JSONHelper.GetInt( _json, "gp" ) : 0;
			// Optional counters are set to 0 when their key is absent, instead of keeping earlier
			// values.
			_info.hit_count        = _json.contains( "hit_count" ) ? JSONHelper.GetInt( _json, "hit_count" ) : 0;
			_info.used_fairy_coin  = _json.contains( "used_fairy_coin" ) ? JSONHelper.GetInt( _json, "used_fairy_coin" ) : 0;

			// リアルタイム用
			_info.gather_count     = _json.contains( "gather_count" ) ? JSONHelper.GetInt( _json, "gather_count" ) : 0;
			_info.investigate_count = _json.contains( "investigate_count" ) ? JSONHelper.GetInt( _json, "investigate_count" ) : 0;
			// The place block is parsed last, from the same object, through
			// ParseGatherEncountPlaceInfo.
			ParseGatherEncountPlaceInfo( _json, ref _info.place );
		}
		#endregion


		#region プリンセス状態
		/// <summary>
		/// _id is applied only when it is non-zero, so a standalone call that passes 0 keeps the
		/// caller's id.
		/// </summary>
		public static void ParsePrincessInfo( JSONObject _json, ref ApiCommonData.PrincessInfo _info, uint _id = 0 ) {
			if( !JSONHelper.IsAvailable( _json ) ) {
				return;
			}

			if( 0u < _id ) {
				_info.id = _id;
			}

			// The casts narrow without checks, so values outside the target range wrap in an
			// unchecked context. For example, a flv of 300 stored as byte becomes 44.
			_info.flv = (byte)JSONHelper.GetInt( _json, "flv" );
			_info.fp  = (ushort)JSONHelper.GetInt( _json, "fp" );
			_info.com = (ushort)JSONHelper.GetInt( _json, "com" );

			JSONObject commands = _json.get( "commands" );
			if( JSONHelper.IsAvailable( commands ) ) {
				string[] keys = commands.Keys;
				if( null != keys && 0 < keys.Length ) {
					// Only the command ids are kept, parsed from the keys as uint. The values
					// under each key are ignored.
					_info.commands = new uint[ keys.Length ];
					for( int i = 0; i < keys.Length; ++i ) {
						uint.TryParse( keys[ i ], out _info.commands[ i ] );
					}
				}
			}
		}

		/// <summary>
		/// Collects one PrincessInfo per key that parses to a positive uint. Each key is passed
		/// down as that princess's id. On available input info_list is always replaced, possibly
		/// with an empty array.
		/// </summary>
		public static void ParsePrincessStatus( JSONObject _json, ref ApiCommonData.PrincessStatus _status ) {
			if( !JSONHelper.IsAvailable( _json ) ) {
				return;
			}

			List<ApiCommonData.PrincessInfo> info_list = new List<ApiCommonData.PrincessInfo>();
			string[] keys = _json.Keys;
			if( null != keys ) {
				foreach( string key in keys ) {
					if( string.IsNullOrEmpty( key ) ) {
						continue;
					}

					uint id = 0u;
					// Keys such as "0" or "abc" are skipped, so they never produce an entry.
					if( ( uint.TryParse( key, out id ) ) && ( 0u < id ) ) {
						ApiCommonData.PrincessInfo prinfo = new ApiCommonData.PrincessInfo();
						ParsePrincessInfo( _json.get( key ), ref prinfo, id );
						info_list.Add( prinfo );
					}
				}
			}
			_status.info_list = info_list.ToArray();
		}
		#endregion
		
		#region プリンセスコマンドアイテム
		/// <summary>
		/// Reads the command item's numeric id, server id string and count.
		/// </summary>
		public static void ParsePrincessCmdItem( JSONObject _json, ref ApiCommonData.PrincessCmdItem _cmd_item ) {
			if( !JSONHelper.IsAvailable( _json ) ) {
				return;
			}
			
			_cmd_item.id     = (uint)JSONHelper.GetInt( _json, "id" );
			_cmd_item.srv_id = JSONHelper.GetString( _json, "srv_id" );
			_cmd_item.num    = JSONHelper.GetInt( _json, "num" );
		}
		#endregion
		
		#region プリンセスコマンド回復
		/// <summary>
		/// Recovery targets are names parsed by EnumParse, such as "hp" or "mp", and an unknown
		/// name falls back to hp. percent says whether value is a percentage.
		/// </summary>
		public static void ParsePrincessCmdRecovery( JSONObject _json, ref ApiCommonData.PrincessCmdRecovery _cmd_recovery ) {
			if( !JSONHelper.IsAvailable( _json ) ) {
				return;
			}
			
			JSONObject t_json = JSONHelper.GetJSONObject( _json, "target" );
			if( JSONHelper.IsAvailable( t_json ) && t_json.IsArray && 0 < t_json.arraySize ) {
				_cmd_recovery.target = new ApiCommonData.PrincessCmdRecovery.Target[ t_json.arraySize ];
				for( int i = 0; i < t_json.arraySize; ++i ) {
					_cmd_recovery.target[ i ] = DataUtil.EnumParse<ApiCommonData.PrincessCmdRecovery.Target>( JSONHelper.GetString( t_json, i ) );
				}
			}
			
			_cmd_recovery.percent = JSONHelper.GetBool( _json, "percent" );
			_cmd_recovery.value   = JSONHelper.GetInt( _json, "value" );
		}
		#endregion
		
		#region プリンセスコマンド
		/// <summary>
		/// effect_type is parsed by name. "recovery" reads its arguments from the nested "args"
		/// object. Any other type, including an unknown one that parses as NONE, reads item fields
		/// from the command object itself.
		/// </summary>
		public static void ParsePrincessCmdInfo( JSONObject _json, ref ApiCommonData.PrincessCmdInfo _cmd_info ) {
			if( !JSONHelper.IsAvailable( _json ) ) {
				return;
			}
			
			_cmd_info.effect_type = DataUtil.EnumParse<ApiCommonData.PrincessCmdType>( JSONHelper.GetString( _json, "type" ) );
			if( ApiCommonData.PrincessCmdType.recovery == _cmd_info.effect_type ) {
				// 回復系
				JSONObject a_json = _json.get( "args" );
				ParsePrincessCmdRecovery( a_json,ref _cmd_info.arg_recovery );
			} else {
				// 上記以外
				ParsePrincessCmdItem( _json, ref _cmd_info.arg_item );
			}
		}
		#endregion

		#region enumキャスト


		/// <summary>
		/// ClientからServerへの亀レース走者状態enumキャスト
		/// </summary>
		public static string ToTurtleRaceConditionFromClient( int _turtle_condition ) {
			// Converts an int condition to its label: 0 gives "none", 1 "good", 2 "bad" and 3
			// "normal".
			return LabeledEnum.ToLabel( (TurtleRaceCondition)_turtle_condition );
		}

		/// <summary>
		/// ServerからClientへの亀レース走者状態enumキャスト
		/// </summary>
		public static int ToTurtleRaceConditionToClient( string _turtle_condition_str ) {
			// Reverse of the above: the label is turned back into the int value of
			// TurtleRaceCondition.
			return (int)LabeledEnum.ToEnum<TurtleRaceCondition>( _turtle_condition_str );
		}
		#endregion enumキャスト

		#region クエスト構造体
		/// <summary>
		/// クエストフェーズ
		/// </summary>
		public struct QuestPhase {
			/// <summary>
			/// phase_no is read from the nested path "phase.phase_no".
			/// </summary>
			public int phase_no;
			public NMQBonusInfo nmq_info;

			/// <summary>
			/// A class rather than a struct, so nmq_info is null until ParseQuestInfo finds a
			/// "phase" object, and copies of QuestPhase share the same instance.
			/// </summary>
			public class NMQBonusInfo {
				public int base_level;
				public int requester_cd;
				public QuestBonus[] reward;
				public QuestBonus[] bonus;
				/// <summary>
				/// Filled from "enemy_item" through JSONHelper.GetIntArray.
				/// </summary>
				public int[] enemy_get_item_list;
				public int fame_level;
			}
		}

		/// <summary>
		/// クエスト目的
		/// </summary>
		public struct QuestPurpose {
			/// <summary>
			/// 0-based purpose number, the server's key minus 1.
			/// </summary>
			public int purpose_index;
			public string de_enemy_cd;
			public int de_num;
			public int de_location;
			public int de_rank;
			public ItemMasterType ig_item_type;
			public string ig_item_id;
			public int ig_num;

			/// <summary>
			/// Copies every field one by one. The string fields end up referring to the same string
			/// objects as the source.
			/// </summary>
			public static void Copy(ref QuestPurpose _dst, ref QuestPurpose _src) {
				_dst.purpose_index = _src.purpose_index;
				_dst.de_enemy_cd   = _src.de_enemy_cd;
				_dst.de_num        = _src.de_num;
				_dst.de_location   = _src.de_location;
				_dst.de_rank       = _src.de_rank;
				_dst.ig_item_type  = _src.ig_item_type;
				_dst.ig_item_id    = _src.ig_item_id;
				_dst.ig_num        = _src.ig_num;
			}

			/// <summary>
			/// The member names are what EnumParse matches and what ToString writes in the item
			/// form of a purpose.
			/// </summary>
			public enum ItemMasterType : int {
				Item          = 0,
				Equipment     = 1,
				ImportantItem = 2,
				ProductItem   = 3,
			}
		}

		/// <summary>
		/// クエスト状態
		/// </summary>
		public struct QuestStatus {
			public QuestInfo[] quest_info_list;

			public struct QuestInfo {
				public string quest_cd;
				public int clear_count;
				public QuestPhase phase;
				public QuestState state;
				public QuestType type;
				public QuestPurposeType quest_type;
				public QuestPurpose[] to_defeat;
				public QuestPurpose[] achieved;
				public int combat_level;
				public QuestSkillInfo[] skill_level;
				public QuestDestination quest_destination;
				public QuestPurpose[] quest_goal;
				public string town_cd;
				public DateTime update_at;

				/// <summary>
				/// 納品情報を取得する
				/// </summary>
				public DeliveryInfo GetDeliveryInfo() {
					// Meaningful only for Delivery quests with at least two goals. Otherwise it
					// returns null, so callers must check for null.
					if (quest_type != QuestPurposeType.Delivery || quest_goal == null || quest_goal.Length < 2) {
						return null;
					}
					DeliveryInfo delivery = new DeliveryInfo();
					delivery.town_cd = quest_destination.town_cd;
					// goal 0 supplies the item and its count. goal 1's ig_item_id is parsed as the
					// target NPC id. A non-numeric id leaves 0.
					int.TryParse(quest_goal[0].ig_item_id, out delivery.item.item_cd);
					delivery.item.num = quest_goal[0].ig_num;
					int.TryParse(quest_goal[1].ig_item_id, out delivery.target_npc);
					return delivery;
				}

				/// <summary>
				/// A class, so GetDeliveryInfo can signal that there is no delivery by returning
				/// null.
				/// </summary>
				public class DeliveryInfo {
					public string town_cd;
					public int target_npc;
					public ItemConsume item;
				}
			}
		}
		#endregion

		#region アバター構造体
		/// <summary>
		/// アバター情報
		/// </summary>
		public struct AvatartInfo {
			/// <summary>
			/// Holds the appearance indices after conversion from server part codes. The raw server
			/// numbers go in only through the Sv_ setters.
			/// </summary>
			public string char_name;
			public int voice;
			public int body_type;
			public int hair_type;
			public int face_type;
			public int eyebrow_type;
			public int eye_type;
			public int mouth_type;
			public int lip_type;
			public int special_type;
			public int skin_type;
			public int hair_color_type;
			public int eye_color_type;
			public int brow_offset_x;
			public int brow_offset_y;
			public int eye_offset_x;
			public int eye_offset_y;
			public HeadVisibleType head_visible_type;

			/// <summary>
			/// Write-only setters: body_type keeps the server value, and every other part is passed
			/// through ServerToLocal.
			/// </summary>
			public int Sv_body_type       { set { body_type       = value; } }
			public int Sv_hair_type       { set { hair_type       = ServerToLocal(value); } }
			public int Sv_face_type       { set { face_type       = ServerToLocal(value); } }
			public int Sv_eyebrow_type    { set { eyebrow_type    = ServerToLocal(value); } }
			public int Sv_eye_type        { set { eye_type        = ServerToLocal(value); } }
			public int Sv_mouth_type      { set { mouth_type      = ServerToLocal(value); } }
			public int Sv_lip_type        { set { lip_type        = ServerToLocal(value); } }
			public int Sv_special_type    { set { special_type    = ServerToLocal(value); } }
			public int Sv_skin_type       { set { skin_type       = ServerToLocal(value); } }
			public int Sv_hair_color_type { set { hair_color_type = ServerToLocal(value); } }
			public int Sv_eye_color_type  { set { eye_color_type  = ServerToLocal(value); } }

			/// <summary>
			/// サーバーのパーツ番号から先頭桁を除いたものをクライアント番号とする
			/// </summary>
			public int ServerToLocal(int _parts) {
				// Drops the first character of the decimal text. 1203 gives 203, 5 gives an empty
				// suffix and therefore 0, and -12 gives 12.
				string parts_str = _parts.ToString();
				if (string.IsNullOrEmpty(parts_str)) {
					return 0;
				}
				int local_no;
				if (int.TryParse(parts_str.Substring(1), out local_no)) {
					return local_no;
				}
				return 0;
			}

			/// <summary>
			/// UNKNOWN means the payload carried no visibility data. It stays distinct from
			/// VISIBLE.
			/// </summary>
			public enum HeadVisibleType : int {
				UNKNOWN   = 0,
				VISIBLE   = 1,
				INVISIBLE = 2,
			}
		}
		#endregion

		#region 装備構造体
		/// <summary>
		/// 装備品
		/// </summary>
		public struct EquipItem {
			/// <summary>
			/// One equipment slot. Different parsers fill different subsets of these fields, so
			/// unfilled fields keep their defaults.
			/// </summary>
			public int equip_cd;
			public int plus;
			public string id;
			public int bp;
			public ItemEquipEffect[] effects;
			public string brand;
			public string player;

			/// <summary>
			/// Each read builds a new value with empty strings, which is what IsNullObject expects.
			/// </summary>
			public static EquipItem NullObject {
				get {
					return new EquipItem() { id = string.Empty, brand = string.Empty, player = string.Empty };
				}
			}

			/// <summary>
			/// Returns one NullObject per EquipmentPart, 12 slots, so every slot reports
			/// IsNullObject until it is filled.
			/// </summary>
			public static EquipItem[] Setup() {
				EquipItem[] list = new EquipItem[(int)EquipmentPart.Num];
				for (int i = 0; i < list.Length; ++i) {
					list[i] = NullObject;
				}
				return list;
			}

			/// <summary>
			/// Needs equip_cd 0, plus 0 and an id that is exactly the empty string. A null id gives
			/// false, and brand and player are not checked.
			/// </summary>
			public bool IsNullObject {
				get {
					return equip_cd == 0 && plus == 0 && id == string.Empty;
				}
			}
		}

		/// <summary>
		/// 装備情報
		/// </summary>
		public struct EquipmentInfo {
			/// <summary>
			/// Indexed by EquipmentPart value, so right_hand is index 0 and crystal is index 11.
			/// </summary>
			public EquipItem[] equip_list;

			public void Setup() {
				equip_list = EquipItem.Setup();
			}
		}
		#endregion

		#region 遭遇構造体
		/// <summary>
		/// 遭遇情報
		/// </summary>
		public struct BattleEncounterInfo {
			public EnemyPattern enemy_pattern;
			public EnemyGroup[] enemy_group;
			public BoostMultiply boost_multiply;
			public DropLotset drop_lotset;
			public FailyRoulette faily_roulette;
			public RewardItem dungeon_route_reward;
			public RewardItem dungeon_rank_reward;
			public int force_drop_point;

			/// <summary>
			/// Tests only whether enemy_group was ever assigned, so a zero-length group still
			/// counts as present.
			/// </summary>
			public bool IsExistEnemyEncountInfo() {
				return enemy_group != null;
			}

			/// <summary>
			/// Clearing the group makes IsExistEnemyEncountInfo return false until the next parse.
			/// </summary>
			public void ClearEnemyEncountInfo() {
				enemy_group = null;
			}

			public struct BoostMultiply {
				public int exp;
				public int gold;
				public int item;
			}

			public struct DropLotset {
				public Lot s_rare_lot;
				public Lot rare_lot;
				public Lot normal_lot;
				public TsuduraLog tsudura_log;

				/// <summary>
				/// kind may come from "force_kind" when lotset is 0, as done in the encounter
				/// parser.
				/// </summary>
				public struct Lot {
					public int lotset;
					public int kind;
				}

				public struct TsuduraLog {
					public string master_name;
					public int drop_item_cd;
					public int num;
				}
			}

			public struct EnemyGroup {
				public int enemy_cd;
				public int lv;
			}

			public struct EnemyPattern {
				public int group_pattern;
				public int item_drop;
				public int lot_num;
			}

			/// <summary>
			/// Holds two roulettes. Each one's drop_fever is a jagged array with one int row per
			/// fever entry.
			/// </summary>
			public struct FailyRoulette {
				public Roulette normal;
				public Roulette fortune_cookie;

				public struct Roulette {
					public int[] pattern;
					public int[][] drop_fever;
				}
			}

			public struct RewardItem {
				public uint item_id;
				public uint num;
			}
		}

		/// <summary>
		/// ワールドシャッフル情報
		/// </summary>
		public struct WorldShuffleInfo {
			public string seed;
			public WorldShuffleObjectInfo[] objects;
			public string last_shuffled_at;
			public int remain_time;

			/// <summary>
			/// True only when the seed is neither null nor empty, so a parse that found no seed
			/// marks the whole shuffle info as unavailable.
			/// </summary>
			public bool IsAvailable {
				get {
					return seed != null && seed != string.Empty;
				}
			}
		}
		#endregion

		#region アイテム構造体
		/// <summary>
		/// ルーン装備情報
		/// </summary>
		public struct RuneEquipInfo {
			/// <summary>
			/// Plain holder. The constructor sets all three fields.
			/// </summary>
			public RuneType type;
			public int rune_id;
			public int slot_idx;

			public RuneEquipInfo(RuneType _type, int _rune_id, int _slot_idx) {
				type     = _type;
				rune_id  = _rune_id;
				slot_idx = _slot_idx;
			}
		}

		/// <summary>
		/// 消費アイテム
		/// </summary>
		public struct ItemConsume {
			public int item_cd;
			public int num;
			public ItemPlatformType platform_type;

			/// <summary>
			/// The two-argument constructor tags the item as Free. Use the three-argument form for
			/// other platform types.
			/// </summary>
			public ItemConsume(int _item_cd, int _num) {
				item_cd       = _item_cd;
				num           = _num;
				platform_type = ItemPlatformType.Free;
			}

			public ItemConsume(int _item_cd, int _num, ItemPlatformType _pltype) {
				item_cd       = _item_cd;
				num           = _num;
				platform_type = _pltype;
			}
		}

		/// <summary>
		/// 消費アイテムリスト
		/// </summary>
		public struct ItemConsumeList {
			public ItemConsume[] list;

			/// <summary>
			/// Allocates size default entries with item_cd 0, so IsOK stays false until every slot
			/// is filled.
			/// </summary>
			public ItemConsumeList(int _size) {
				list = new ItemConsume[_size];
			}

			/// <summary>
			/// Emits nine-digit item codes mapped to counts. list must be non-null, since foreach
			/// over null throws.
			/// </summary>
			public JSONObject ToJson() {
				JSONObject json = new JSONObject();
				foreach (ItemConsume item in list) {
					json.set(DataUtil.ToItemcd((uint)item.item_cd), item.num);
				}
				return json;
			}

			private bool IsSafeList {
				get {
					return list != null && 0 < list.Length;
				}
			}

			/// <summary>
			/// True only when the list is non-empty and every entry has a non-zero code and a
			/// non-zero count. For example, [(20100001,2),(0,1)] gives false. Negative counts still
			/// pass.
			/// </summary>
			public bool IsOK {
				get {
					bool ok = false;
					if (IsSafeList) {
						ok = true;
						for (int i = 0; i < list.Length; ++i) {
							if (list[i].item_cd == 0 || list[i].num == 0) {
								ok = false;
								break;
							}
						}
					}
					return ok;
				}
			}
		}

		/// <summary>
		/// 装備アイテム
		/// </summary>
		public struct ItemEquip {
			public int equip_id;
			public string id;
			public int plus;
			public int bp;
			public ItemEquipEffect[] effects;
			public string brand;
			public string player;

			/// <summary>
			/// The constructor sets effects to null and brand and player to empty strings.
			/// </summary>
			public ItemEquip(int _equip_id, string _id, int _plus, int _bp) {
				equip_id = _equip_id;
				id       = _id;
				plus     = _plus;
				bp       = _bp;
				effects  = null;
				brand    = string.Empty;
				player   = string.Empty;
			}
		}

		/// <summary>
		/// だいじなもの
		/// </summary>
		public struct ItemImportant {
			public int item_cd;
			public int num;

			/// <summary>
			/// The count defaults to 1 when omitted.
			/// </summary>
			public ItemImportant(int _item_cd, int _num = 1) {
				item_cd = _item_cd;
				num     = _num;
			}
		}

		/// <summary>
		/// レシピ
		/// </summary>
		public struct ItemRecipe {
			public int item_cd;
			public int num;

			/// <summary>
			/// The count defaults to 1 when omitted.
			/// </summary>
			public ItemRecipe(int _item_cd, int _num = 1) {
				item_cd = _item_cd;
				num     = _num;
			}
		}

		/// <summary>
		/// アイテム条件
		/// </summary>
		public struct ItemCondition {
			public string item_cd;
			public int num;

			public ItemCondition(int _item_cd, int _num = 1) {
				// The code is stored as a nine-digit zero-padded string, the same width as
				// DataUtil.ToItemcd. For example, 1234 becomes "000001234".
				item_cd = _item_cd.ToString("D9");
				num     = _num;
			}
		}
		#endregion

		#region 亀レース構造体
		public struct TurtleInfo {
			public string turtle_id;
			/// <summary>
			/// Holds the int value of TurtleRaceCondition, which is converted to and from its label
			/// by the helpers above.
			/// </summary>
			public int condition;

			public TurtleInfo(string _turtle_id, int _condition, float _win_odds) {
				turtle_id = _turtle_id;
				condition = _condition;
			}
		}

		public struct TurtleExactaOddsInfo {
			public string turtle_id_1st;
			public string turtle_id_2rd;
			public float exacta_odds;

			/// <summary>
			/// The third parameter is stored as the exacta odds.
			/// </summary>
			public TurtleExactaOddsInfo(string _turtle_id_1st, string _turtle_id_2rd, float _win_odds) {
				turtle_id_1st = _turtle_id_1st;
				turtle_id_2rd = _turtle_id_2rd;
				exacta_odds   = _win_odds;
			}
		}
		#endregion

		#region データ変換
		/// <summary>
		/// サーバーとクライアント間のデータ変換
		/// </summary>
		public class DataUtil {
			/// <summary>
			/// UTC epoch used by FromUnixTime and ToUnixTime.
			/// </summary>
			private static readonly DateTime UnixEpoch      = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			/// <summary>
			/// Epoch of local kind, used only by FromUnixTimeJP.
			/// </summary>
			private static readonly DateTime UnixEpochLocal = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

			/// <summary>
			/// 場所コードをロケーションIDに変換
			/// </summary>
			public static int ToLocaionId(string _mapCode) {
				// Writes the input code to the Unity log on every call.
				Debug.Log(_mapCode);
				int parsed = 0;
				// Characters 1 and 2 give the map, characters 4 and 5 the area, and characters 7
				// and 8 the dungeon. A dungeon number gets 10 added. "M03A05" gives map 3 and area
				// 5, and "M03A05D02" adds dungeon 12.
				int map_no = (_mapCode.Length >= 3 && int.TryParse(_mapCode.Substring(1, 2), out parsed)) ? parsed : 0;
				// parsed is reset before each step, so that a successful area parse cannot make
				// the dungeon test below pass.
				parsed = 0;
				int area_no = (_mapCode.Length >= 6 && int.TryParse(_mapCode.Substring(4, 2), out parsed)) ? parsed : 0;
				parsed = 0;
				int dungeon_no = (_mapCode.Length >= 9 && int.TryParse(_mapCode.Substring(7, 2), out parsed)) ? parsed + 10 : 0;
				// A dungeon gives map*1000000 + area*10000 + dungeon*100. "M03A05D02" gives
				// 3051200. Without a parsed dungeon number above 0, including "D00", the field
				// form applies: "M03A05" gives 305.
				if (parsed > 0) {
					return map_no * 1000000 + area_no * 10000 + dungeon_no * 100;
				}
				return map_no * 100 + area_no;
			}

			/// <summary>
			/// ランク付き場所コードからランクを取得
			/// </summary>
			public static int ToRankIdFromLocationCodeWithRank(string _mapCode) {
				// With an "R", the two characters after it are the rank: "M03A05D02R12" gives 12.
				// Otherwise, with "DM", the one character after it is used: "M03A05DM4" gives 4.
				// The first "R" anywhere in the code is used. No marker gives 0.
				int rank = 0;
				int pos = _mapCode.IndexOf("R");
				int len = 2;
				if (pos < 0) {
					pos = _mapCode.IndexOf("DM");
					len = 1;
				}
				if (pos >= 0) {
					int.TryParse(_mapCode.Substring(pos + 3 - len, len), out rank);
				}
				return rank;
			}

			/// <summary>
			/// Inverse of ToLocaionId together with the rank. 305 with rank 4 gives "M03A05DM4".
			/// 3051200 with rank 12 gives "M03A05D02R12", and with rank 103 gives "M03A05D02E03".
			/// </summary>
			public static string ToLocationCodeWithRank(int _location_id, int _rank) {
				if (_location_id < 1000) {
					return ToMapCode(_location_id) + ToAreaCode(_location_id) + ToDaimasekiCode(_rank);
				}
				return ToFullDungeonCode(_location_id) + ToDungeonRankCode(_rank);
			}

			public static string ToFullDungeonCode(int _location_id) {
				return ToMapCode(_location_id) + ToAreaCode(_location_id) + ToDungeonCode(_location_id);
			}

			/// <summary>
			/// Field IDs in 100–999 use the hundreds, and dungeon IDs of at least 1000000 use the
			/// millions. 305 gives "M03", 3051200 gives "M03", and anything else gives an empty
			/// string.
			/// </summary>
			public static string ToMapCode(int _location_id) {
				if (_location_id < 1000 && _location_id >= 100) {
					return "M" + (_location_id / 100).ToString("00");
				}
				if (_location_id >= 1000000) {
					return "M" + (_location_id / 1000000).ToString("00");
				}
				return string.Empty;
			}

			/// <summary>
			/// Field IDs use the last two digits, and dungeon IDs use digits 5 and 6 from the
			/// right. 305 gives "A05", and 3051200 / 10000 = 305, % 100 = 5, giving "A05".
			/// </summary>
			public static string ToAreaCode(int _location_id) {
				if (_location_id < 1000 && _location_id >= 100) {
					return "A" + (_location_id % 100).ToString("00");
				}
				if (_location_id >= 1000000) {
					return "A" + (_location_id / 10000 % 100).ToString("00");
				}
				return string.Empty;
			}

			/// <summary>
			/// Each code contributes the two digits after its first character. "M03" and "A12" give
			/// 312. A code of length 2 or less contributes 0.
			/// </summary>
			public static uint ToAreaID(string _map_cd, string _area_cd) {
				uint map_no = 0u;
				if (_map_cd.Length > 2) {
					uint.TryParse(_map_cd.Substring(1, 2), out map_no);
				}
				uint area_no = 0u;
				if (_area_cd.Length > 2) {
					uint.TryParse(_area_cd.Substring(1, 2), out area_no);
				}
				return map_no * 100u + area_no;
			}

			/// <summary>
			/// Removes the +10 added by ToLocaionId. 3051200 / 100 = 30512, % 100 = 12, minus 10 =
			/// 2, giving "D02". IDs below 1000000 give an empty string.
			/// </summary>
			public static string ToDungeonCode(int _location_id) {
				if (_location_id < 1000000) {
					return string.Empty;
				}
				return "D" + (_location_id / 100 % 100 - 10).ToString("00");
			}

			/// <summary>
			/// Ranks of 100 or more use "E" and the rest use "R", always with two digits. 12 gives
			/// "R12", and 103 gives "E03".
			/// </summary>
			public static string ToDungeonRankCode(int _rank) {
				string code = _rank >= 100 ? "E" : "R";
				return code + (_rank % 100).ToString("00");
			}

			public static string ToGatherCode(PickingType _type) {
				// Cut gives 50000100 and MagicShine gives 50000400. ToPickingType below is the
				// inverse.
				return (50000000 + 100 * ((int)_type + 1)).ToString();
			}

			public static PickingType ToPickingType(string _gather_cd) {
				int gather_cd = 0;
				if (int.TryParse(_gather_cd, out gather_cd)) {
					// Integer division truncates, so "50000150" also maps to Cut. "50000000" gives
					// -1, which fails the range check.
					int type_idx = (gather_cd - 50000000) / 100 - 1;
					if (type_idx >= 0 && type_idx <= (int)PickingType.MagicShine) {
						return (PickingType)type_idx;
					}
				}
				return PickingType.None;
			}

			/// <summary>
			/// Maps client age settings 0–4 to server codes 4, 3, 2, 1, 5. Any other input gives 0.
			/// </summary>
			public static int ToAgeCodeFromClient(int _AgeConfigType) {
				switch (_AgeConfigType) {
				case 0: return 4;
				case 1: return 3;
				case 2: return 2;
				case 3: return 1;
				case 4: return 5;
				default: return 0;
				}
			}

			/// <summary>
			/// Inverse mapping. An unknown server code gives 0, the same client value as server
			/// code 4.
			/// </summary>
			public static int ToAgeCodeToClient(int _age_cd) {
				switch (_age_cd) {
				case 1: return 3;
				case 2: return 2;
				case 3: return 1;
				case 4: return 0;
				case 5: return 4;
				default: return 0;
				}
			}

			public static DateTime ToDateTime(string _time) {
				DateTime time = new DateTime();
				// DateTime.TryParse uses the current culture. On failure the result is
				// default(DateTime), which is DateTime.MinValue.
				DateTime.TryParse(_time, out time);
				return time;
			}

			public static DateTime ToDateTimeJP(string _time, bool _time_is_local_str = false) {
				DateTime time = new DateTime();
				DateTime.TryParse(_time, out time);
				// ConvertTimeToUtc treats an Unspecified parsed time as local. Nine hours are then
				// added unless _time_is_local_str is true.
				DateTime utc = TimeZoneInfo.ConvertTimeToUtc(time);
				if (!_time_is_local_str) {
					utc += new TimeSpan(9, 0, 0);
				}
				return utc;
			}

			public static ItemKind ToItemKind(uint _item_id) {
				// Classifies by item_id / 10000000: 2 gives Consumption, 4 or 5 gives Equipment, 6
				// or 22–27 gives Important, and anything else gives Other. For example, 20100001
				// gives Consumption and 45000001 gives Equipment.
				switch (_item_id / 10000000u) {
				case 2:
					return ItemKind.Consumption;
				case 4:
				case 5:
					return ItemKind.Equipment;
				case 6:
				case 22:
				case 23:
				case 24:
				case 25:
				case 26:
				case 27:
					return ItemKind.Important;
				default:
					return ItemKind.Other;
				}
			}

			public static string ToItemcd(uint _item_id) {
				// Zero-pads to nine digits: 20100001 gives "020100001". Longer values keep all
				// their digits.
				return _item_id.ToString("000000000");
			}

			public static string ToDaimasekiCode(int _daimaseki_level) {
				// 4 gives "DM4". A negative level gives an empty string.
				if (0 <= _daimaseki_level) {
					return "DM" + _daimaseki_level.ToString();
				}
				return string.Empty;
			}

			public static int ToDaimasekiLevel(string _daimaseki_cd) {
				int level = 0;
				if (_daimaseki_cd.Length > 2) {
					// Reads exactly one digit at index 2, so "DM4" gives 4 and "DM12" gives 1.
					// Strings of length 2 or less give 0.
					int.TryParse(_daimaseki_cd.Substring(2, 1), out level);
				}
				return level;
			}

			/// <summary>
			/// NMQ is index 0 on the wire. Story and Normal keep their enum values, 1 and 2.
			/// </summary>
			public static int QuestTypeToIndex(QuestType _type) {
				if (_type == QuestType.NMQ) {
					return 0;
				}
				return (int)_type;
			}

			public static QuestType IndexToQuestType(int _index) {
				if (_index == 0) {
					return QuestType.NMQ;
				}
				return (QuestType)_index;
			}

			/// <summary>
			/// Enum.Parse matches member names case-sensitively and also accepts numeric strings.
			/// Any exception, from null or from an unknown name, returns default(T), the zero
			/// member. "cleared" gives cleared, while "Cleared" gives None.
			/// </summary>
			public static T EnumParse<T>(string _str) {
				try {
					return (T)Enum.Parse(typeof(T), _str);
				} catch {
					return default(T);
				}
			}

			public static DateTime FromUnixTime(long unixTime) {
				// The result has UTC kind. Callers in this class call ToLocalTime on it for
				// display.
				return UnixEpoch.AddSeconds(unixTime);
			}

			public static DateTime FromUnixTimeJP(long unixTime) {
				// Starts from the local-kind epoch plus nine hours, then adds the seconds.
				return UnixEpochLocal.AddHours(9d).AddSeconds(unixTime);
			}

			public static long ToUnixTime(DateTime dateTime) {
				// ToUniversalTime treats an Unspecified value as local. Fractional seconds are cut
				// off by the cast to long.
				dateTime = dateTime.ToUniversalTime();
				return (long)dateTime.Subtract(UnixEpoch).TotalSeconds;
			}

			/// <summary>
			/// Only 1 and 2 are recognized. Anything else, including 3, gives None.
			/// </summary>
			public static PrincessType ToPrincessTypeFromClient(int _princess_type) {
				if (_princess_type == 1) {
					return PrincessType.Princess;
				}
				if (_princess_type == 2) {
					return PrincessType.Prince;
				}
				return PrincessType.None;
			}

			public static string BuildPrincessCommandId(uint _princess_id, uint _table_id, int _idx) {
				// Both ids must be non-zero, or null is returned. The result is the table id
				// padded to four digits followed by the index padded to two: table 12 with index 3
				// gives "001203".
				if (_princess_id <= 0u || _table_id <= 0u) {
					return null;
				}
				return _table_id.ToString("0000") + _idx.ToString("00");
			}

			public static int PrincessCommandIdToIdx(uint _command_id) {
				// Keeps the last two decimal digits, so 1203 gives 3. This matches the two-digit
				// suffix built above.
				return (int)(_command_id % 100u);
			}

			/// <summary>
			/// An instance method, unlike the rest of DataUtil, so it needs an object. The type is
			/// the id's thousands, so 2005 gives 2, which is Prince.
			/// </summary>
			public PrincessType PrincessIDToType(uint _princess_id) {
				return (PrincessType)(int)(_princess_id / 1000u);
			}
		}
		#endregion

		#region 各種構造体・列挙型
		public enum BetType : int {
			Win    = 0,
			Exacta = 1,
			Num    = 2,
		}

		/// <summary>
		/// Last is an alias with the same value as Wonder, 7. Num, 8, is one past the last member.
		/// </summary>
		public enum CardStatus : int {
			Economy = 1,
			Silver  = 2,
			Gold    = 3,
			Platina = 4,
			Black   = 5,
			Diamond = 6,
			Wonder  = 7,
			Num     = 8,
			Last    = 7,
		}

		public struct ChargeItem {
			public int fairy_coin;
			public int character_remake_ticket;
			public FairyCoinInfo[] fairy_coin_breakdown;
			public bool check_with_common_item;
			public int fairy_piece;
			public int fairy_mushroom;

			public struct FairyCoinInfo {
				public FairyCoinType origin;
				public int amount;
			}

			/// <summary>
			/// The member names must match the "origin" strings exactly, because EnumParse matches
			/// by name.
			/// </summary>
			public enum FairyCoinType : int {
				free          = 0,
				ios_bonus     = 1,
				android_bonus = 2,
				ios           = 3,
				android       = 4,
			}
		}

		public struct ChargeItemInfo {
			public string product_id;
			public uint item_cd;
			public string item_key;
			public uint item_amount;
			public uint bonus_item_amount;
		}

		public struct ChargeStatus {
			public int monthly_total;
			public DateTime last_purchased_at;
			public string last_task_cd;
			public string[] one_time_list;
		}

		/// <summary>
		/// A bit set. All is 65535, which includes every defined bit as well as unused higher bits.
		/// </summary>
		[Flags]
		public enum ClientContextDataType : int {
			None          = 0,
			EnemyDefeat   = 1,
			CompositNum   = 2,
			ProductInfo   = 4,
			ItemSortInfo  = 8,
			Vehicle       = 16,
			GlobalBitFlag = 32,
			All           = 65535,
		}

		/// <summary>
		/// The achievement and sns fields are only filled by ParseClientContextInfo.
		/// CreateJSONFromClientContextInfo does not serialize them.
		/// </summary>
		public struct ClientContextInfo {
			public EnemyDefeatInfo[] enemy_defeat;
			public int composit_num;
			public ProductInfo[] product_inf;
			public ItemSortInfo item_pos_poach;
			public VehicleInfo vehicle_info;
			public string global_bit_flag;
			public int[] defenemy_job;
			public int[] defgboss_job;
			public int battle_win_num;
			public int[] drop_dice;
			public int merge_num;
			public int[] production_lv;
			public int hire_num;
			public int send_gift_num;
			public int castle_reward_num;
			public int turtle_race_num;
			public int fortune_num;
			public int haunt_clear_num;
			public string tw_token;
			public string tw_secret;
			public string fb_token;
			public string fb_secret;
		}

		public struct Dungeon {
			public int map_id;
			public int retry_wait;
			public Rank[] ranks;
			public LotSet lot_set;

			public struct LotSet {
				public FairyCoin by_fairy_coin;

				public struct FairyCoin {
					public int dairy_count;
					public DateTime update_at;
				}
			}

			public struct Rank {
				public int id;
				public Type type;
				public string first_clear_at;
				public int perfect_bonus_count;
				public int clear_count;
				public int rank_status;
				public Progress rank_progress;

				public struct Progress {
					public int kill_count;
					public int defeat_count;
					public int give_up_count;
					public int continue_count;
					public int escape_count;
					public int gain_exp;
					public int gain_gold;
					public int total_item_count;
					public int total_rare_item_count;
					public Route route_info;

					public struct Route {
						public long route_seed;
						public int[] route_array;
						public int[] route_status_array;
						public int[] route_progress;
						public ClearGather route_clear_gather;
						public Floor floor_info;

						public struct ClearGather {
							public string gather_cd;
							public int[] status;
							public int clear_count;
							public int[] statuses;
						}

						public struct Floor {
							public long floor_seed;
							public int[,] floor_array;
							public int[,] floor_progress;
						}
					}
				}

				/// <summary>
				/// None is -1, so a default-initialized Rank has type Normal, not None.
				/// </summary>
				public enum Type : int {
					None   = -1,
					Normal = 0,
					Event  = 1,
				}
			}
		}

		public struct DungeonFloorInfo {
			public long floor_seed;
			public FloorElement[] floor_array;
			public FloorProgressElement[] floor_progress;
		}

		/// <summary>
		/// An empty dungeon_cd marks "no progress", as set by ParseDungeonProgress on unavailable
		/// input.
		/// </summary>
		public struct DungeonProgress {
			public string dungeon_cd;
			public string rank_cd;
			public int route_number;
			public int floor_number;
		}

		/// <summary>
		/// dungeon_rank holds only the number after the type letter, so "E03" gives 3 and Event.
		/// </summary>
		public struct DungeonRankInfo {
			public int dungeon_rank;
			public DungeonType dungeon_type;
			public int perfect_bonus_count;
			public int clear_count;
		}

		public struct DungeonRouteInfo {
			public long route_seed;
			public RouteType[] route_array;
			public bool[] route_status_array;
			public RouteProgressType[] route_progress;

			public enum RouteProgressType : int {
				Notyet   = 0,
				Progress = 1,
				Clear    = 2,
				Giveup   = 3,
				Defeat   = 4,
			}

			/// <summary>
			/// Values start at 1, so a default RouteType of 0 matches no named member.
			/// </summary>
			public enum RouteType : int {
				Normal = 1,
				Gold   = 2,
				Boss   = 3,
			}
		}

		public struct DungeonStatusRankProgressInfo {
			public int kill_count;
			public int defeat_count;
			public int give_up_count;
			public int continue_count;
			public int escape_count;
			public int gain_exp;
			public int gain_gold;
			public int total_item_count;
			public int total_rare_item_count;
			public RouteInfo route_inf;
		}

		public enum DungeonType : int {
			Normal = 1,
			Event  = 2,
		}

		/// <summary>
		/// SubBoss shares value 2 with GrandBoss, and RankBoss shares 3 with Den, so ToString on
		/// those values may return either name.
		/// </summary>
		public enum EncountEventType : int {
			Normal      = 1,
			GrandBoss   = 2,
			Den         = 3,
			GoldBoss    = 5,
			DenNormal   = 6,
			DenBoss     = 7,
			SubBoss     = 2,
			RankBoss    = 3,
			TreasureBox = 4,
		}

		public struct EnemyDefeatInfo {
			public string enemy_id;
			public int enemy_count;
		}

		/// <summary>
		/// The member names are the JSON keys the equipment parsers look up, and Num, 12, sizes
		/// every slot array. Renaming or reordering members changes both the keys read and the slot
		/// positions.
		/// </summary>
		public enum EquipmentPart : int {
			None       = -1,
			right_hand = 0,
			left_hand  = 1,
			both_hands = 2,
			helm       = 3,
			armor      = 4,
			glove      = 5,
			torso      = 6,
			foot       = 7,
			accessory1 = 8,
			accessory2 = 9,
			accessory3 = 10,
			crystal    = 11,
			Num        = 12,
		}

		/// <summary>
		/// Positions inside each exacta odds array, used when reading and writing it.
		/// </summary>
		public enum ExactaDataIndex : int {
			first_turtle_id  = 0,
			second_turtle_id = 1,
			exacta_odds      = 2,
			Num              = 3,
		}

		public struct FameStatus {
			public int exp;
			public int level;
		}

		public struct FloorElement {
			public bool exist_enemy;
			public bool exist_tresure_box;
			public bool exist_gather;
			public bool is_gold_route;
		}

		/// <summary>
		/// Column positions in a floor row. num, 4, is the minimum row length the floor parsers
		/// accept.
		/// </summary>
		private enum FloorElementType : int {
			exist_enemy       = 0,
			exist_tresure_box = 1,
			exist_gather      = 2,
			is_gold_route     = 3,
			num               = 4,
		}

		public struct FloorProgressElement {
			public FloorProgressState enemy_state;
			public FloorProgressState tresure_box_state;
			public FloorProgressState gather_state;

			public enum FloorProgressState : int {
				Notyet = 0,
				Done   = 1,
				Avoid  = 2,
				Error  = 3,
			}
		}

		/// <summary>
		/// Column positions in a floor progress row. num, 3, is the minimum row length the parsers
		/// accept.
		/// </summary>
		private enum FloorProgressElementType : int {
			enemy_state       = 0,
			tresure_box_state = 1,
			gather_state      = 2,
			num               = 3,
		}

		public enum FortuneErrorType : int {
			None     = 0,
			DayLimit = 1,
		}

		public struct FortuneInfo {
			public FortuneType fortune_type;
			public int param_int;
			public string param_string;
			public DateTime start_at;
			public FortuneErrorType error_type;
		}

		public enum FortuneType : int {
			BoostEnemyGroup = 0,
			BoostEnemy      = 1,
		}

		public struct FriendInfo {
			public string player_id;
			public string name;
			public int level;
			public string title;
			public JobType job;
			public int quest_level;
			public int last_login;
			public string bar_message;
		}

		public struct FriendPresentInfo {
			public ItemKind item_type;
			public ItemConsume consume;
			public ItemEquip equipment;
		}

		public struct FriendshipInfo {
			public string requester_id;
			public string accepter_id;
			public FriendState status_cd;
			public DateTime created_at;
			public DateTime updated_at;

			/// <summary>
			/// Values are cast directly from the server's status_cd integer.
			/// </summary>
			public enum FriendState : int {
				None            = 0,
				ReqestRequester = 1,
				Friend          = 2,
				Other           = 3,
				ReqestAccepter  = 4,
				BlockRequester  = 5,
				BlockAccepter   = 6,
				BlockMutual     = 7,
			}
		}

		public struct GatherEncountInfo {
			public PickingType picking_type;
			public ItemConsumeList item_list;
			public int[] scratch_circles;
			public int scratch_pointer;
			public DropMaster drop_master;
			public GatherEncountPlaceInfo place;
			public int gp;
			public int hit_count;
			public int used_fairy_coin;
			public int gather_count;
			public int investigate_count;
			public int point_lv;

			public struct DropMaster {
				public string master_name;
				public string key_gather_cd;
				public string key_map_cd;
				public string key_area_cd;
				public string key_dungeon_cd;
				public string key_dungeon_rank_cd;
				public string key_daimaseki_cd;
			}
		}

		/// <summary>
		/// Only the sub-struct matching place_type is filled by the parser. The others keep their
		/// previous values.
		/// </summary>
		public struct GatherEncountPlaceInfo {
			public GatherEncountPlaceType place_type;
			public GatherEncountPlaceField field;
			public GatherEncountPlaceDungeonRoute dungeon_route;
			public GatherEncountPlaceMonstersDen monsters_den;
			public GatherEncountPlaceRouteClear route_clear;

			public struct GatherEncountPlaceDungeonRoute {
				public DungeonProgress dungeon_progress;
			}

			public struct GatherEncountPlaceField {
				public string object_id;
				public long seed;
			}

			public struct GatherEncountPlaceMonstersDen {
				public string object_id;
				public string daimaseki_cd;
				public int floor_number;
			}

			public struct GatherEncountPlaceRouteClear {
				public DungeonProgress dungeon_progress;
				public int clear_count;
			}

			/// <summary>
			/// The labels are the "place_type" strings matched through LabeledEnum.
			/// </summary>
			public enum GatherEncountPlaceType : int {
				[LabeledEnum("field")]
				Field        = 0,
				[LabeledEnum("dungeon_route")]
				DungeonRoute = 1,
				[LabeledEnum("monsters_den")]
				MonstersDen  = 2,
				[LabeledEnum("route_clear")]
				RouteClear   = 3,
			}
		}

		public struct GatherSkill {
			public Status[] status_list;

			public struct Status {
				public PickingType type;
				public int level;
				public int exp;
			}
		}

		public struct GrandBossInfo {
			public uint boss_id;
			public uint area_id;
			public int daimaseki_level;
			public int level;
			public string seed;
			public string player_id;
			public string player_name;
			public DateTime last_shuffled_at;
		}

		public struct GrandBossMemberInfo {
			public string player_id;
			public GrandBossMemberType type;
		}

		public enum GrandBossMemberType : int {
			friend        = 0,
			world_shuffle = 1,
			fellow        = 2,
		}

		/// <summary>
		/// is_base decides which pair of key names is used when the effect is written back to JSON.
		/// </summary>
		public struct ItemEquipEffect {
			public bool is_base;
			public int effect_type;
			public int effect_num;
		}

		public enum ItemExtraFrameType : int {
			max_pouch_consumption   = 0,
			max_pouch_equipment     = 1,
			max_storage_consumption = 2,
			max_storage_equipment   = 3,
			Num                     = 4,
		}

		public struct ItemInfo {
			public ItemConsume[] consume;
			public ItemEquip[] equip;
			public ItemOther[] other;
		}

		/// <summary>
		/// The labels match the "item_type" strings in friend presents. Num is one past the last
		/// member.
		/// </summary>
		public enum ItemKind : int {
			[LabeledEnum("consumption")]
			Consumption = 0,
			[LabeledEnum("equipment")]
			Equipment   = 1,
			[LabeledEnum("other")]
			Other       = 2,
			[LabeledEnum("important")]
			Important   = 3,
			Num         = 4,
		}

		public struct ItemModifyInfo {
			public ItemConsume[] consumption_list;
			public string[] equip_own_id_list;
		}

		/// <summary>
		/// The labels are the wire strings. ParseItemInfo always assigns Free.
		/// </summary>
		public enum ItemPlatformType : int {
			[LabeledEnum("free")]
			Free         = 0,
			[LabeledEnum("android")]
			Android      = 1,
			[LabeledEnum("android_bonus")]
			AndroidBonus = 2,
			[LabeledEnum("ios")]
			iOS          = 3,
			[LabeledEnum("ios_bonus")]
			iOSBonus     = 4,
			[LabeledEnum("charge")]
			Charge       = 5,
			[LabeledEnum("bonus")]
			Bonus        = 6,
		}

		public struct ItemSortInfo {
			public SortInfoNormalItem[] recover;
			public SortInfoNormalItem[] material;
			public SortInfoEquipItem[] weapon;
			public SortInfoEquipItem[] armor;
		}

		public struct ItemUseInfo {
			public int item_cd;
			public int num;
			public string target_player_id;
		}

		public struct JobStatus {
			public JobParam[] job_param;
			public JobRune job_rune;
			public int skill_tip;

			public struct JobParam {
				public int level;
				public int hp;
				public int mp;
				public uint exp;
			}

			/// <summary>
			/// learned_passive is one flat array shared by all jobs. The other three arrays are
			/// indexed by JobType value.
			/// </summary>
			public struct JobRune {
				public string[][] learned_active;
				public string[] learned_passive;
				public string[][] equip_active;
				public string[][] equip_passive;
			}
		}

		/// <summary>
		/// The labels are the job keys in server payloads. The numeric value doubles as the index
		/// into the per-job arrays, and Num, 5, sizes them.
		/// </summary>
		public enum JobType : int {
			[LabeledEnum("general")]
			General = 0,
			[LabeledEnum("warrior")]
			Warrior = 1,
			[LabeledEnum("witch")]
			Witch   = 2,
			[LabeledEnum("thieves")]
			Thieves = 3,
			[LabeledEnum("bard")]
			Bard    = 4,
			Num     = 5,
		}

		public struct MonsterDenFloorInfo {
			public string map_cd;
			public string area_cd;
			public int object_id;
			public string daimaseki_cd;
			public int floor_number;
			public long floor_seed;
			public FloorElement[] floor_array;
			public FloorProgressElement[] floor_progress;
		}

		public struct MyNPCInfo {
			public NPCInfo my_npc_info;
			public string last_introduced_at;
		}

		public struct NPCHiredInfo {
			public string player_id;
			public string target_id;
			public string incoming_at;
			public int gold;
			public int exp;
			public int battle_count;
			public JobType job;
			public string received_rewards_at;
			public NPCInfo npc;
		}

		public struct NPCInfo {
			public NPCType type;
			public string player_id;
			public int gender;
			public PlayerContentInfo content_info;
			public EquipmentInfo equip_info;
			public AvatartInfo avatar_info;
			public JobStatus battle_job;
			public ProductionJobInfo production_job;
			public GatherSkill gather_skill;
			public string bar_message;
			public int level;
			public int vehicle;
			public FameStatus fame_status;
		}

		/// <summary>
		/// LegendNPC is never assigned by ParseNPCInfo, which only chooses between PlayerNPC and
		/// EventNPC.
		/// </summary>
		public enum NPCType : int {
			PlayerNPC = 0,
			EventNPC  = 1,
			LegendNPC = 2,
		}

		/// <summary>
		/// The member order fixes both the gather codes built by ToGatherCode and the key-to-slot
		/// mapping in ParseGatherSkill. None is -1 and marks codes that cannot be parsed.
		/// </summary>
		public enum PickingType : int {
			None       = -1,
			Cut        = 0,
			Mine       = 1,
			Dig        = 2,
			MagicShine = 3,
		}

		/// <summary>
		/// player_id is not filled by ParsePlayerContentInfo. title is either null or a
		/// three-element array.
		/// </summary>
		public struct PlayerContentInfo {
			public string player_id;
			public int quest_level;
			public int hp;
			public int max_hp;
			public int mp;
			public int max_mp;
			public string present_location;
			public string recent_location;
			public uint princess;
			public JobType job;
			public string char_name;
			public int level;
			public uint[] title;
			public int story_bonus;
		}

		public struct PortraitInfo {
			public string player_id;
			public byte[] portrait;
		}

		/// <summary>
		/// Only one argument struct is filled, chosen by effect_type: recovery fills arg_recovery,
		/// and any other type fills arg_item.
		/// </summary>
		public struct PrincessCmdInfo {
			public PrincessCmdType effect_type;
			public PrincessCmdItem arg_item;
			public PrincessCmdRecovery arg_recovery;
		}

		public struct PrincessCmdItem {
			public uint id;
			public string srv_id;
			public int num;
		}

		public struct PrincessCmdRecovery {
			public Target[] target;
			public bool percent;
			public int value;

			public enum Target : int {
				hp = 0,
				mp = 1,
			}
		}

		/// <summary>
		/// The member names are matched against the payload's "type" string, so "recovery" must
		/// stay lowercase.
		/// </summary>
		public enum PrincessCmdType : int {
			NONE     = 0,
			item     = 1,
			recovery = 2,
		}

		public struct PrincessInfo {
			public uint id;
			public byte flv;
			public ushort fp;
			public ushort com;
			public uint[] commands;
		}

		public struct PrincessStatus {
			public PrincessInfo[] info_list;
		}

		public enum PrincessType : int {
			None     = 0,
			Princess = 1,
			Prince   = 2,
			Collabo  = 3,
		}

		public struct ProductInfo {
			public int recipe_id;
			public int product_count;
		}

		/// <summary>
		/// The order maps server keys "1" to "4" onto these jobs in ParseProductionJob.
		/// </summary>
		public enum ProductionJob : int {
			None            = -1,
			IronBlacksmith  = 0,
			Alchemist       = 1,
			Workmanship     = 2,
			MagicBlacksmith = 3,
			Num             = 4,
		}

		public struct ProductionJobInfo {
			public Status[] status_list;

			public struct Status {
				public ProductionJob type;
				public int level;
				public int exp;
			}
		}

		public struct QuestBonus {
			public QuestBonusType type;
			public int bonus_index;
			public int gold;
			public int item_id;
			public int item_num;
		}

		/// <summary>
		/// The names are parsed from and written to "type". Gold is 0, so an unparseable type reads
		/// as Gold.
		/// </summary>
		public enum QuestBonusType : int {
			Gold               = 0,
			Item               = 1,
			Equipment          = 2,
			ImportantItem      = 3,
			RecipeItem         = 4,
			RuneOfPassiveSkill = 5,
			ProductItem        = 6,
		}

		public struct QuestDestination {
			public string town_cd;
		}

		/// <summary>
		/// Cast directly from the integer "quest_type". Delivery is the only value for which
		/// GetDeliveryInfo returns data.
		/// </summary>
		public enum QuestPurposeType : int {
			None             = 0,
			GetItemFromEnemy = 1,
			GetItem          = 2,
			DefeatEnemy      = 3,
			CreateItem       = 4,
			Delivery         = 5,
		}

		public struct QuestSkillInfo {
			public SkillType type;
			public int level;
		}

		/// <summary>
		/// The lowercase names match the server's "status" strings, because EnumParse is
		/// case-sensitive.
		/// </summary>
		public enum QuestState : int {
			None      = 0,
			started   = 1,
			cleared   = 2,
			cancelled = 3,
		}

		/// <summary>
		/// NMQ is 3 here but travels as 0, as handled by QuestTypeToIndex and IndexToQuestType.
		/// </summary>
		public enum QuestType : int {
			None   = 0,
			Story  = 1,
			Normal = 2,
			NMQ    = 3,
		}

		public struct ResultExpInfo {
			public int job;
			public int gain_exp;
			public int exp;
			public int level;
			public bool levelup;
		}

		public struct RouteClearGatherInfo {
			public string gather_cd;
			public int[] statuses;
			public int clear_count;
		}

		public struct RouteInfo {
			public DungeonRouteInfo dungeon_route_inf;
			public RouteClearGatherInfo route_clear_gather_inf;
			public DungeonFloorInfo dungeon_floor_inf;
		}

		public enum RuneType : int {
			Skill   = 0,
			Ability = 1,
		}

		/// <summary>
		/// id is not set by ParseCommonFormatServerItem. item_cd stays 0 for Gold entries.
		/// </summary>
		public struct ServerItem {
			public ServerItemType type;
			public uint item_cd;
			public int item_num;
			public string id;
		}

		/// <summary>
		/// Each label equals its member name, and a "type" that resolves to None is dropped by the
		/// common item parser.
		/// </summary>
		public enum ServerItemType : int {
			[LabeledEnum("None")]
			None               = 0,
			[LabeledEnum("Gold")]
			Gold               = 1,
			[LabeledEnum("Item")]
			Item               = 2,
			[LabeledEnum("Equipment")]
			Equipment          = 3,
			[LabeledEnum("ImportantItem")]
			ImportantItem      = 4,
			[LabeledEnum("RecipeItem")]
			RecipeItem         = 5,
			[LabeledEnum("RuneOfPassiveSkill")]
			RuneOfPassiveSkill = 6,
			[LabeledEnum("ProductItem")]
			ProductItem        = 7,
		}

		public struct ShopItemInfo {
			public int shop_cd;
			public ItemKind kind;
			public int item_cd;
			public int item_exchange_cd;
		}

		public enum SkillType : int {
			Lumberjack     = 1,
			Mining         = 2,
			Digging        = 3,
			MaglightGather = 4,
			Blacksmith     = 11,
			Alchemy        = 12,
			Craft          = 13,
			MagForging     = 14,
		}

		public struct SortInfoEquipItem {
			public string sv_guid;
		}

		public struct SortInfoNormalItem {
			public int item_cd;
			public int item_num;
		}

		public enum StaminaRecoverType : int {
			[LabeledEnum("single")]
			Single = 0,
			[LabeledEnum("all")]
			All    = 1,
		}

		public struct TownStatus {
			public Data[] data;

			public struct Data {
				public string town_cd;
				public int reputation_exp;
				public int reputation_level;
			}
		}

		/// <summary>
		/// The labels are the wire strings for turtle condition, converted by the two helpers
		/// above.
		/// </summary>
		public enum TurtleRaceCondition : int {
			[LabeledEnum("none")]
			None   = 0,
			[LabeledEnum("good")]
			Good   = 1,
			[LabeledEnum("bad")]
			Bad    = 2,
			[LabeledEnum("normal")]
			Normal = 3,
		}

		/// <summary>
		/// time is set only for the waiting shape and is reset to 0 in the result shape. The bet
		/// fields are set only in the bet-record shape.
		/// </summary>
		public struct TurtleRaceResultInfo {
			public BetType bet_mode;
			public string turtle_id_1st_bet;
			public string turtle_id_2nd_bet;
			public int bet_money;
			public DateTime betted_time;
			public string turtle_id_1st;
			public string turtle_id_2rd;
			public int winning_amount;
			public bool is_win;
			public int gold;
			public int time;
		}

		public struct TurtleWinOddsInfo {
			public string turtle_id;
			public float win_odds;
		}

		public struct VehicleInfo {
			public string vehicle_item_cd;
		}

		public struct WorldShuffleObjectInfo {
			public int id;
			public WorldShuffleObjectType type;
			public WorldShuffleObjectStatus status;
			public NPCInfo npc;
			public GrandBossInfo boss;
		}

		public enum WorldShuffleObjectStatus : int {
			NotEncount = 0,
			Success    = 1,
			Escape     = 2,
			Defeat     = 3,
		}

		/// <summary>
		/// Cast directly from the integer "type" of each shuffle object.
		/// </summary>
		public enum WorldShuffleObjectType : int {
			Treasure    = 0,
			Cut         = 1,
			Mine        = 2,
			Dig         = 3,
			MagicShine  = 4,
			MonsterNest = 5,
			Npc         = 6,
			Hero        = 7,
			GrandBoss   = 8,
		}
		#endregion
	}
}
