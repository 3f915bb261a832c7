// Stand-in for the game's server: what it keeps of characters. FellowRubyStoredScript hires one of
// the player's bar NPCs (its BarNpcs list) into GameData "fellows", where the Fellows sync reads
// them (ApiCommonData.ParseNPCInfo), paying the wage out of "gold", and dismisses one again
// (not one that still holds "rewards" it has not received);
// RuneRubyStoredScript keeps the skill chips at GameData battle_job.skilltip and takes a learned
// rune's cost, the store's rune_skilltips.<rune_id>, off them; FriendRubyStoredScript
// search_by_friend_code finds the character that holds an invitation code.
using LitJson;

namespace GameServer
{
	public partial class Endpoints
	{
		// Texts of the client's NetErrorCode table.
		const string FellowTargetMissing = "NPCが指定されていません";
		const string FellowNotFound = "指定された仲間が見つかりませんでした";
		const string FellowRewardsNotReceived = "受け取っていない報酬があります";
		const string GoldShortage = "所持金が足りません";
		const string RuneNotFound = "ルーンが見つかりませんでした";
		const string SkilltipShortage = "スキルチップが足りません";

		JsonData Characters(JsonData _player, JsonData _gameData, string _call, JsonData _args)
		{
			JsonData fellows = GetPath(_gameData, "fellows");
			fellows = fellows != null && fellows.IsArray ? fellows : Arr();
			int held = Int(GetPath(_gameData, "battle_job"), "skilltip", 0);
			string id = Str(_args, "player_id");
			switch (_call) {
			case "FellowRubyStoredScript/incoming": {
					// {"player_id":"..","wage":N}: the NPC joins as the bar showed it.
					JsonData bar = Resource(_player, null);
					JsonData npc = null;
					foreach (JsonData entry in Has(bar, "BarNpcs") && bar["BarNpcs"].IsArray ? bar["BarNpcs"] : Arr()) {
						npc = id != null && Str(entry, "player_id") == id ? entry : npc;
					}
					int money = Int(_gameData, "gold", 0);
					int wage = Int(_args, "wage", 0);
					if (npc == null) {
						return Error(FellowNotFound, id ?? "player_id");
					}
					if (wage < 0) {
						return Error(InvalidArgs, "wage");
					}
					if (wage > money) {
						return new JsonData(GoldShortage);
					}
					fellows.Add(Clone(npc));
					_gameData["fellows"] = fellows;
					_gameData["gold"] = money - wage;
					var result = Obj();
					result["npc"] = Clone(npc);
					return result;
				}
			case "FellowRubyStoredScript/break_up": {
					var kept = Arr();
					foreach (JsonData fellow in fellows) {
						if (id == null || Str(fellow, "player_id") != id) {
							kept.Add(fellow);
						} else if (Has(fellow, "rewards")) {
							return new JsonData(FellowRewardsNotReceived);
						}
					}
					if (kept.Count == fellows.Count) {
						return Error(FellowTargetMissing, id ?? "player_id");
					}
					_gameData["fellows"] = kept;
					return new JsonData("OK");
				}
			case "RuneRubyStoredScript/get_skilltip":
				return new JsonData(held);
			case "RuneRubyStoredScript/learn_active_rune":
			case "RuneRubyStoredScript/learn_passive_rune": {
					// {"rune_id":"080000901"}; the cost is held under the code as a number.
					int rune;
					JsonData cost = int.TryParse(Str(_args, "rune_id"), out rune) ? GetPath(m_store, "rune_skilltips." + rune) : null;
					if (cost == null || !cost.IsInt) {
						return Error(RuneNotFound, Str(_args, "rune_id") ?? "rune_id");
					}
					if ((int)cost > held) {
						return new JsonData(SkilltipShortage);
					}
					SetPath(_gameData, "battle_job.skilltip", new JsonData(held - (int)cost));
					return new JsonData("OK");
				}
			case "FriendRubyStoredScript/search_by_friend_code": {
					// The friend at the root, as ApiCommonData.ParseFriendInfo reads it; none found is {}.
					string code = Str(_args, "invitation_code");
					string[] fields = { "name", "avatar_information.char_name", "level", "content.level", "job", "content.job", "bar_message", "bar_message" };
					var found = Obj();
					foreach (string other in m_store["players"].Keys) {
						JsonData data = GetPath(m_store["players"][other], "data.GameData");
						if (code == null || Str(data, "invitation_code") != code) {
							continue;
						}
						found["player_id"] = other;
						for (int i = 0; i < fields.Length; i += 2) {
							JsonData value = GetPath(data, fields[i + 1]);
							if (value != null) {
								found[fields[i]] = Clone(value);
							}
						}
					}
					return found;
				}
			}
			return null;
		}
	}
}
