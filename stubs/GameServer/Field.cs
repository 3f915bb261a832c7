// Stand-in for the game's server: the field's world shuffle (WorldShuffleRubyStoredScript), its
// treasure boxes (EncounterTreasureboxRubyStoredScript) and grand-boss tickets
// (GrandBossRubyStoredScript), in the shapes the client's 001_Net/src/Net actions read.
using System;
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
	public partial class Endpoints
	{
		/// <summary>
		/// shuffle answers the store's "world_shuffle" list ([{"id":5,"type":0,"status":0}]) as held
		/// with a seed drawn for the player, kept with its hour in the player's "WorldShuffle" and
		/// drawn anew once the hour turns; no list held answers {}.
		/// Treasure boxes: the store's "treasure_boxes" holds each box under the codes sent joined
		/// by "/" ("M01/A02/5"), {"box_cd":101,"box_level":2,"trap_pattern":3,"drops":[{"type":
		/// "Item","id":"20100010","num":2}]}. encounter_treasure_box keeps the box for the player
		/// with one of its drops drawn ("TreasureBox"), trap_release answers them, and the result
		/// succeeds at the trap pattern's chance (15, 30, 45 %), only after trap_release, handing
		/// the drop out (equipment held) and forgetting the box.
		/// Tickets: ticket_list answers the player's "GrandBossTickets" as held; use_ticket takes
		/// out the held ticket of the seed sent and answers it.
		/// </summary>
		JsonData Field(JsonData _player, JsonData _gameData, string _call, JsonData _args)
		{
			JsonData data = Resource(_player, null);
			switch (_call) {
			case "WorldShuffleRubyStoredScript/shuffle": {
					JsonData objects = Has(m_store, "world_shuffle") ? m_store["world_shuffle"] : null;
					if (objects == null || !objects.IsArray || objects.Count == 0) {
						return Obj();
					}
					JsonData kept = Resource(_player, "WorldShuffle");
					int hour = (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 3600);
					if (!Has(kept, "hour") || !kept["hour"].IsInt || (int)kept["hour"] != hour) {
						kept["hour"] = hour;
						kept["seed"] = m_random.Next().ToString();
					}
					var result = Obj();
					result["seed"] = Str(kept, "seed");
					result["objects"] = Clone(objects);
					return result;
				}
			case "EncounterTreasureboxRubyStoredScript/encounter_treasure_box":
			case "EncounterTreasureboxRubyStoredScript/trap_release":
			case "EncounterTreasureboxRubyStoredScript/encounter_treasurebox_result":
				return TreasureBox(data, _gameData, _call.Substring(_call.IndexOf('/') + 1), _args);
			case "GrandBossRubyStoredScript/ticket_list":
				return Has(data, "GrandBossTickets") ? Clone(data["GrandBossTickets"]) : Arr();
			case "GrandBossRubyStoredScript/use_ticket": {
					JsonData used = null;
					var left = Arr();
					foreach (JsonData ticket in Has(data, "GrandBossTickets") ? data["GrandBossTickets"] : Arr()) {
						if (used == null && Str(ticket, "seed") != null && Str(ticket, "seed") == Str(_args, "ticket_seed")) {
							used = ticket;
						} else {
							left.Add(ticket);
						}
					}
					if (used == null) {
						return Error(InvalidArgs, "ticket_seed " + Str(_args, "ticket_seed"));
					}
					data["GrandBossTickets"] = left;
					return Clone(used);
				}
			}
			return null;
		}

		JsonData TreasureBox(JsonData _data, JsonData _gameData, string _key, JsonData _args)
		{
			var codes = new List<string>();
			var found = Obj();
			foreach (string code in new[] { "map_cd", "area_cd", "dungeon_cd", "rank_cd", "object_id" }) {
				if (Has(_args, code) && _args[code] != null) {
					codes.Add(_args[code].ToString());
					found[code] = Clone(_args[code]);
				}
			}
			string name = string.Join("/", codes.ToArray());
			JsonData kept = Has(_data, "TreasureBox") ? _data["TreasureBox"] : Obj();
			if (_key == "encounter_treasure_box") {
				JsonData box = Has(m_store, "treasure_boxes") && Has(m_store["treasure_boxes"], name) ? m_store["treasure_boxes"][name] : null;
				if (box == null) {
					return Error(InvalidArgs, "treasure box " + name);
				}
				JsonData drops = Has(box, "drops") && box["drops"].IsArray ? box["drops"] : Arr();
				kept = Obj();
				kept["name"] = name;
				kept["box"] = Clone(box);
				if (drops.Count > 0) {
					kept["drop"] = Clone(drops[m_random.Next(drops.Count)]);
				}
				_data["TreasureBox"] = kept;
				foreach (string k in new[] { "box_cd", "box_level" }) {
					if (Has(box, k)) {
						found[k] = Clone(box[k]);
					}
				}
				return found;
			}
			if (Str(kept, "name") != name) {
				return Error(InvalidArgs, "no treasure box at " + name);
			}
			JsonData drop = Has(kept, "drop") ? kept["drop"] : null;
			var result = Obj();
			if (_key == "trap_release") {
				kept["released"] = true;
				foreach (string k in new[] { "box_cd", "box_level", "trap_pattern" }) {
					if (Has(kept["box"], k)) {
						result[k] = Clone(kept["box"][k]);
					}
				}
				if (drop != null) {
					result["drop"] = Clone(drop);
				}
				return result;
			}
			JsonData pattern = GetPath(kept, "box.trap_pattern");
			int chance = pattern != null && pattern.IsInt && (int)pattern >= 1 && (int)pattern <= 3 ? (int)pattern * 15 : 0;
			bool success = Has(kept, "released") && m_random.Next(100) < chance;
			result["result"] = success ? "Success" : "Failure";
			if (success && drop != null) {
				result["drop"] = Clone(drop);
				int equip_cd;
				if (Str(drop, "type") == "Equipment" && int.TryParse(Str(drop, "id"), out equip_cd)) {
					HoldEquipment(_gameData, equip_cd, Int(drop, "num", 1));
				}
			}
			_data["TreasureBox"] = Obj();
			return result;
		}
	}
}
