// Stand-in for the game's server: quests (QuestRubyStoredScript) and the rewards it hands out,
// an achievement stage's, the story bonus, a letter's gift and an item exchange. A quest's state
// is kept in GameData quest_status.<quest_cd>, where the login reads it back; the rewards come
// from the store's documents (achievement_rewards, story_bonuses, shops) and the Message master.
// Equipment they hand is held (Equipment.cs), other items the client adds itself; a charge item
// is never handed.
using LitJson;

namespace GameServer
{
	public partial class Endpoints
	{
		/// <summary>The client's charge items (MenuUtil.IsChargeItem): fairy coin, fairy piece, remake ticket.</summary>
		static bool IsChargeItem(long _item_cd) { return _item_cd == FairyCoinItem || _item_cd == 60300031 || _item_cd == 61800011; }

		/// <summary>
		/// Hands out an item ({"id":"050100001","num":1}) or a list of them: equipment is held, one
		/// piece a count. Null when handed; a refusal, handing nothing, when one has no code or is a
		/// charge item (paid for, so refused as the paid calls are).
		/// </summary>
		static JsonData Hand(JsonData _gameData, JsonData _items)
		{
			JsonData list = _items.IsArray ? _items : Arr();
			if (_items.IsObject) {
				list.Add(_items);
			}
			foreach (JsonData item in list) {
				long item_cd;
				if (!Has(item, "id") || !long.TryParse(item["id"].ToString(), out item_cd)) {
					return Error(InvalidArgs, "item");
				}
				if (IsChargeItem(item_cd)) {
					return new JsonData(ChargeInvalidParam);
				}
			}
			foreach (JsonData item in list) {
				long item_cd = long.Parse(item["id"].ToString());
				HoldEquipment(_gameData, item_cd, Int(item, "num", 1));
			}
			return null;
		}

		/// <summary>
		/// quest_receive marks quest_status.<quest_cd> "started", quest_update writes its content
		/// there; quest_complete marks it "cleared" with clear_count one up, pays the Gold entries
		/// of its reward and bonus into gold and holds their Equipment, answering the fame and the
		/// quest's town (the store's quest_towns.<quest_cd>) as progress_status holds them.
		/// get_achievement_reward answers achievement_rewards.<achievement_cd> ([{"id":..,"num":..}]);
		/// get_bonus a count above the one kept (content.story_bonus.count) with its
		/// story_bonuses.<count> ({"type":"Item","id":..,"num":..}), keeping the count; get_gift
		/// the Message master's gift_item[0] when Messages[index] is that message in state 1,
		/// then state 2; exchange the item_cd, set times, of the shops.<shop_cd> entry with that
		/// item_exchange_cd. Anything not held: InvalidArgs.
		/// </summary>
		JsonData Rewards(JsonData _player, JsonData _gameData, string _call, JsonData _args)
		{
			string quest = "quest_status." + Str(_args, "quest_cd");
			switch (_call) {
			case "QuestRubyStoredScript/quest_receive":
			case "QuestRubyStoredScript/quest_update": {
					if (Str(_args, "quest_cd") == null) {
						return Error(InvalidArgs, "quest_cd");
					}
					JsonData content = _call.EndsWith("receive") ? JsonMapper.ToObject("{\"status\":\"started\"}") : Has(_args, "content") ? _args["content"] : Obj();
					foreach (string key in content.Keys) {
						SetPath(_gameData, quest + "." + key, Clone(content[key]));
					}
					return new JsonData("OK");
				}
			case "QuestRubyStoredScript/quest_complete": {
					JsonData town = Str(_args, "quest_cd") != null ? GetPath(m_store, "quest_towns." + Str(_args, "quest_cd")) : null;
					if (town == null) {
						return Error(InvalidArgs, "quest_cd");
					}
					long total = Int(_gameData, "gold", 0);
					var pieces = Arr();
					foreach (string part in new[] { "reward", "bonus" }) {
						JsonData list = Has(_args, part) && _args[part].IsObject ? _args[part] : Obj();
						foreach (string key in list.Keys) {
							if (Str(list[key], "type") == "Gold") {
								total += Int(list[key], "num", 0);
							} else if (Str(list[key], "type") == "Equipment") {
								pieces.Add(list[key]);
							}
						}
					}
					JsonData refused = Hand(_gameData, pieces);
					if (refused != null) {
						return refused;
					}
					_gameData["gold"] = (int)total;
					SetPath(_gameData, quest + ".clear_count", new JsonData(Int(GetPath(_gameData, quest), "clear_count", 0) + 1));
					SetPath(_gameData, quest + ".status", new JsonData("cleared"));
					var result = Obj();
					result["status"] = "cleared";
					result["fame_status"] = Clone(GetPath(_gameData, "progress_status.fame_status")) ?? Obj();
					result["town_status"] = Clone(GetPath(_gameData, "progress_status.town_status." + town)) ?? Obj();
					return result;
				}
			case "AchievementRubyStoredScript/get_achievement_reward": {
					JsonData items = Str(_args, "achievement_cd") != null ? GetPath(m_store, "achievement_rewards." + Str(_args, "achievement_cd")) : null;
					if (items == null) {
						return Error(InvalidArgs, "achievement_cd");
					}
					return Hand(_gameData, items) ?? Clone(items);
				}
			case "StoryBonusRubyStoredScript/get_bonus": {
					int count = Int(_args, "count", 0);
					JsonData bonus = GetPath(m_store, "story_bonuses." + count);
					if (bonus == null || count <= Int(GetPath(_gameData, "content.story_bonus"), "count", 0)) {
						return Error(InvalidArgs, "count " + count);
					}
					JsonData refused = Hand(_gameData, bonus);
					if (refused != null) {
						return refused;
					}
					SetPath(_gameData, "content.story_bonus.count", new JsonData(count));
					var result = Obj();
					result["count"] = count;
					result["bonus"] = Clone(bonus);
					return result;
				}
			case "GiftRubyStoredScript/get_gift": {
					JsonData messages = Resource(_player, null);
					messages = Has(messages, "Messages") && messages["Messages"].IsArray ? messages["Messages"] : Arr();
					int index = Int(_args, "index", -1);
					string id = Int(_args, "message_id", -1).ToString();
					JsonData letter = index >= 0 && index < messages.Count ? messages[index] : null;
					bool offered = letter != null && letter.IsArray && letter.Count > 1 && letter[0].ToString() == id && letter[1].ToString() == "1";
					JsonData master = offered ? Master("Message") : null;
					JsonData gift = null;
					foreach (JsonData doc in Has(master, "documents") ? master["documents"] : Arr()) {
						if (Has(doc, "message_id") && doc["message_id"].ToString() == id && Has(doc, "gift_item") && doc["gift_item"].IsArray && doc["gift_item"].Count > 0) {
							gift = doc["gift_item"][0];
						}
					}
					if (gift == null) {
						return Error(InvalidArgs, "message " + id + " at " + index);
					}
					JsonData refused = Hand(_gameData, gift);
					if (refused != null) {
						return refused;
					}
					letter[1] = 2;
					return new JsonData("OK");
				}
			case "ItemExchangeRubyStoredScript/exchange": {
					JsonData lineup = Has(_args, "shop_cd") && _args["shop_cd"] != null ? GetPath(m_store, "shops." + _args["shop_cd"]) : null;
					JsonData item = null;
					foreach (JsonData entry in lineup != null && lineup.IsArray ? lineup : Arr()) {
						if (Str(_args, "item_exchange_cd") != null && Str(entry, "item_exchange_cd") == Str(_args, "item_exchange_cd") && Has(entry, "item_cd")) {
							item = Obj();
							item["id"] = entry["item_cd"].ToString();
							item["num"] = Int(_args, "set", 1);
						}
					}
					if (item == null) {
						return Error(InvalidArgs, "item_exchange_cd");
					}
					return Hand(_gameData, item) ?? new JsonData("OK");
				}
			}
			return null;
		}
	}
}
