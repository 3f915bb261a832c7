// Stand-in for the game's server: the town's games. The lottery (KingdomLotsetRubyStoredScript, and
// DungeonLotsetRubyStoredScript in a dungeon) draws from the prizes the store file holds; the turtle
// race (TurtleRaceRubyStoredScript) draws a lineup the store holds, takes the player's bet and runs
// the race; the fortune teller (BattleBonusRubyStoredScript) names a lucky monster type from the
// store's list. The player's race and fortune are held in GameData where the client's syncs read them.
using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;

namespace GameServer
{
	public partial class Endpoints
	{
		// Texts of the client's NetErrorCode table.
		const string TurtleAlreadyBetted = "すでにベットされています";
		const string TurtleBetNotFound = "ベットされたレースがありません";

		/// <summary>The item code a lot cast with fairy coins sends (TownLot.BeforeLot).</summary>
		const long FairyCoinItem = 10100011;

		/// <summary>
		/// Lottery: the store's "lot_prizes" (and "dungeon_lot_prizes") hold {"<item_cd>":count}.
		/// prize_list answers them as held ({"prize_list":{..}}); cast_lots picks one entry at random,
		/// {"item_cd":N,"item_count":M} (cast_lots_10 ten of them in a list), drawn equipment held one
		/// piece a count. A cast paid with fairy coins is refused. Turtle race and fortune: see below.
		/// </summary>
		JsonData TownGames(JsonData _gameData, string _call, JsonData _args)
		{
			bool dungeon = _call.StartsWith("DungeonLotset");
			JsonData prizes = GetPath(m_store, dungeon ? "dungeon_lot_prizes" : "lot_prizes") ?? Obj();
			switch (_call) {
			case "KingdomLotsetRubyStoredScript/prize_list":
			case "DungeonLotsetRubyStoredScript/prize_list": {
					var result = Obj();
					result["prize_list"] = Clone(prizes);
					return result;
				}
			case "KingdomLotsetRubyStoredScript/cast_lots":
			case "KingdomLotsetRubyStoredScript/cast_lots_10":
			case "DungeonLotsetRubyStoredScript/cast_lots": {
					long paid = 0;
					if (!dungeon && !long.TryParse(Str(_args, "item_cd"), out paid)) {
						return Error(InvalidArgs, "item_cd");
					}
					if (paid == FairyCoinItem) {
						return new JsonData(FairyCoinShortage);
					}
					var codes = new List<string>(prizes.IsObject ? prizes.Keys : new string[0]);
					foreach (string code in codes) {
						if (!int.TryParse(code, out _) || !prizes[code].IsInt || (int)prizes[code] <= 0) {
							return Error(InvalidArgs, "prize " + code);
						}
					}
					if (codes.Count == 0) {
						return Error(InvalidArgs, "no prizes held");
					}
					var drawn = Arr();
					for (int i = _call.EndsWith("_10") ? 10 : 1; i > 0; i--) {
						string code = codes[m_random.Next(codes.Count)];
						var prize = Obj();
						prize["item_cd"] = int.Parse(code);
						prize["item_count"] = (int)prizes[code];
						HoldEquipment(_gameData, int.Parse(code), (int)prizes[code]);
						drawn.Add(prize);
					}
					return _call.EndsWith("_10") ? drawn : drawn[0];
				}
			}
			return TurtleRace(_gameData, _call, _args) ?? Fortune(_gameData, _call);
		}

		/// <summary>
		/// The store's "turtle_races" holds each lineup under its order id (the client's turtle table):
		/// {"turtle_list":[{"id":"01","condition":"good"},..],"odds_s":{"01":"2.5"},"odds_w":[["01","02","8.0"],..]}.
		/// The player's race is GameData progress_status.turtle_race: "result" the lineup drawn (with
		/// its turtle_list_id), "bet" and "betted_at" a bet, "win_count" the races won.
		/// </summary>
		JsonData TurtleRace(JsonData _gameData, string _call, JsonData _args)
		{
			JsonData race = GetPath(_gameData, "progress_status.turtle_race");
			JsonData result = GetPath(_gameData, "progress_status.turtle_race.result");
			JsonData bet = GetPath(_gameData, "progress_status.turtle_race.bet");
			int held = Int(_gameData, "gold", 0);
			switch (_call) {
			case "TurtleRaceRubyStoredScript/lottery": {
					JsonData races = GetPath(m_store, "turtle_races");
					var ids = new List<string>(races != null && races.IsObject ? races.Keys : new string[0]);
					int order;
					string id = ids.Count > 0 ? ids[m_random.Next(ids.Count)] : null;
					if (!int.TryParse(id, out order) || order == 0) {
						return Error(InvalidArgs, "turtle race " + id);
					}
					result = Clone(races[id]);
					result["turtle_list_id"] = order;
					SetPath(_gameData, "progress_status.turtle_race.result", result);
					return Clone(result);
				}
			case "TurtleRaceRubyStoredScript/bet": {
					// {"turtle_list_id":3,"bet_mode":0 (win) or 1 (exacta),"bet_turtle":["03"] or two,"bet_money":100}
					if (bet != null) {
						return new JsonData(TurtleAlreadyBetted);
					}
					if (result == null || !Has(_args, "turtle_list_id") || _args["turtle_list_id"].ToString() != result["turtle_list_id"].ToString()) {
						return Error(InvalidArgs, "turtle_list_id");
					}
					var lineup = new List<string>();
					foreach (JsonData turtle in GetPath(result, "turtle_list") ?? Arr()) {
						lineup.Add(Str(turtle, "id"));
					}
					JsonData picks = Has(_args, "bet_turtle") ? _args["bet_turtle"] : null;
					int mode = Int(_args, "bet_mode", -1);
					if ((mode != 0 && mode != 1) || picks == null || !picks.IsArray || picks.Count != mode + 1) {
						return Error(InvalidArgs, "bet_mode and bet_turtle");
					}
					foreach (JsonData pick in picks) {
						if (!pick.IsString || !lineup.Contains((string)pick)) {
							return Error(InvalidArgs, "bet_turtle " + pick.ToJson());
						}
					}
					int money = Int(_args, "bet_money", 0);
					if (money < 100 || money > 1000) {
						return Error(InvalidArgs, "bet_money");
					}
					if (held < money) {
						return new JsonData(GoldShortage);
					}
					_gameData["gold"] = held - money;
					bet = Obj();
					bet["bet_mode"] = mode;
					bet["bet_money"] = money;
					bet["bet_turtle"] = Clone(picks);
					bet["winners"] = JsonMapper.ToObject("[\"0\",\"0\"]");
					race["bet"] = bet;
					race["betted_at"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
					var answer = Obj();
					answer["betted_at"] = race["betted_at"];
					answer["gold"] = held - money;
					return answer;
				}
			case "TurtleRaceRubyStoredScript/race_result": {
					// A random odds_w pair places 1st and 2nd; a matching pick wins the bet times its odds.
					JsonData pairs = GetPath(result, "odds_w");
					if (bet == null) {
						return new JsonData(TurtleBetNotFound);
					}
					if (pairs == null || !pairs.IsArray || pairs.Count == 0) {
						return Error(InvalidArgs, "no odds_w held");
					}
					JsonData placed = pairs[m_random.Next(pairs.Count)];
					string first = placed[0].ToString(), second = placed[1].ToString();
					bool win = (int)bet["bet_mode"] == 0;
					bool hit = bet["bet_turtle"][0].ToString() == first && (win || bet["bet_turtle"][1].ToString() == second);
					decimal rate = 0;
					JsonData odds = win ? GetPath(result, "odds_s." + first) : placed[2];
					if (hit && odds != null) {
						decimal.TryParse(odds.IsString ? (string)odds : odds.ToJson(), NumberStyles.Float, CultureInfo.InvariantCulture, out rate);
					}
					int amount = (int)Math.Floor((int)bet["bet_money"] * rate);
					race["win_count"] = Int(race, "win_count", 0) + (hit ? 1 : 0);
					_gameData["gold"] = held + amount;
					var kept = Obj();
					foreach (string k in race.Keys) {
						if (k != "bet" && k != "betted_at") {
							kept[k] = race[k];
						}
					}
					SetPath(_gameData, "progress_status.turtle_race", kept);
					var answer = Obj();
					answer["turtle1"] = first;
					answer["turtle2"] = second;
					answer["winning_amount"] = amount;
					answer["gold"] = held + amount;
					return answer;
				}
			}
			return null;
		}

		/// <summary>
		/// fortune_telling: within a day of the held fortune's start, the held fortune; after that a
		/// monster type picked at random from the store's "fortune_enemy_groups" ([3,5,..]), held
		/// with start_at now as GameData progress_status.boost_effect.divination
		/// ({"enemy_group":3,"start_at":"2025-01-01T09:00:00Z"}).
		/// </summary>
		JsonData Fortune(JsonData _gameData, string _call)
		{
			if (_call != "BattleBonusRubyStoredScript/fortune_telling") {
				return null;
			}
			JsonData held = GetPath(_gameData, "progress_status.boost_effect.divination");
			DateTimeOffset start;
			if (DateTimeOffset.TryParse(Str(held, "start_at"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out start)
					&& DateTimeOffset.UtcNow - start < TimeSpan.FromDays(1)) {
				return Clone(held);
			}
			JsonData groups = GetPath(m_store, "fortune_enemy_groups");
			if (groups == null || !groups.IsArray || groups.Count == 0) {
				return Error(InvalidArgs, "no fortune_enemy_groups");
			}
			var fortune = Obj();
			fortune["enemy_group"] = Clone(groups[m_random.Next(groups.Count)]);
			fortune["start_at"] = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture) + "Z";
			SetPath(_gameData, "progress_status.boost_effect.divination", fortune);
			return Clone(fortune);
		}
	}
}
