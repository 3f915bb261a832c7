// Stand-in for the game's server: ItemRubyStoredScript, the items the server keeps for a player.
// Equipment is held in the list of Equipment.cs; key items (codes 6xxxxxxx and 22-27xxxxxx, by the
// client's ApiCommonData.DataUtil.ToItemKind) under GameData common_item.important, by nine-digit
// code: {"061300011":1}, which the client's PouchAll_Important sync puts back in the bag. Other
// items the client keeps itself; an EXP book (an item under the store's item_exp.<item_cd>) used
// adds its exp to the job's battle_job.status, where the client reads the gain.
using LitJson;

namespace GameServer
{
	public partial class Endpoints
	{
		const string ItemNotEnough = "アイテム数が不足しています";
		const string ItemNotHave = "指定アイテムを所持していません";

		static bool IsImportant(long _item_cd)
		{
			long kind = _item_cd / 10000000;
			return kind == 6 || (kind >= 22 && kind <= 27);
		}

		/// <summary>
		/// get_condition_item ({"item_cd":"061300011","num":1}, num 1 if absent): equipment is held,
		/// one piece a count, a key item's count raised; any other item is the client's to add. A
		/// charge item is refused, as Hand (Rewards.cs) refuses it, handing nothing.
		/// use_important_item ({"item_cd":..,"amount":1}) takes a key item's count down;
		/// use_consumption_item of an EXP book adds amount × exp to the current job's exp, leaving
		/// the level to the client.
		/// </summary>
		JsonData Items(JsonData _gameData, string _call, JsonData _args)
		{
			switch (_call) {
			case "ItemRubyStoredScript/get_condition_item": {
					long item_cd;
					if (!long.TryParse(Str(_args, "item_cd"), out item_cd)) {
						return Error(InvalidArgs, "item_cd");
					}
					if (IsChargeItem(item_cd)) {
						return new JsonData(ChargeInvalidParam);
					}
					int num = Int(_args, "num", 1);
					HoldEquipment(_gameData, item_cd, num);
					if (IsImportant(item_cd)) {
						SetPath(_gameData, "common_item.important." + item_cd.ToString("D9"),
							new JsonData(Int(GetPath(_gameData, "common_item.important"), item_cd.ToString("D9"), 0) + num));
					}
					return new JsonData("OK");
				}
			case "ImportantItemRubyStoredScript/use_important_item":
			case "ItemRubyStoredScript/use_consumption_item": {
					long item_cd;
					int amount = Int(_args, "amount", 1);
					if (!long.TryParse(Str(_args, "item_cd"), out item_cd) || amount < 1) {
						return Error(InvalidArgs, "item_cd and amount");
					}
					if (_call.StartsWith("Important")) {
						string path = "common_item.important." + item_cd.ToString("D9");
						JsonData held = GetPath(_gameData, path);
						if (held == null || !held.IsInt) {
							return Error(ItemNotHave, Str(_args, "item_cd"));
						}
						if ((int)held < amount) {
							return new JsonData(ItemNotEnough);
						}
						SetPath(_gameData, path, new JsonData((int)held - amount));
						return new JsonData("OK");
					}
					JsonData exp = GetPath(m_store, "item_exp." + item_cd);
					string job = Str(GetPath(_gameData, "content"), "job");
					if (exp != null && exp.IsInt && job != null) {
						// exp is kept as a number; the client reads its text.
						JsonData now = GetPath(_gameData, "battle_job.status." + job + ".exp");
						int was;
						int.TryParse(now != null ? now.ToString() : "0", out was);
						SetPath(_gameData, "battle_job.status." + job + ".exp", new JsonData(was + amount * (int)exp));
					}
					return new JsonData("OK");
				}
			}
			return null;
		}
	}
}
