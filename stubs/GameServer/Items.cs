// Stand-in for the game's server: ItemRubyStoredScript, the items the server keeps for a player.
// Equipment is held in the list of Equipment.cs; key items (codes 6xxxxxxx and 22-27xxxxxx, by the
// client's ApiCommonData.DataUtil.ToItemKind) under GameData common_item.important, by nine-digit
// code: {"061300011":1}, which the client's PouchAll_Important sync puts back in the bag. Other
// items the client keeps itself.
using LitJson;

namespace GameServer
{
	public partial class Endpoints
	{
		static bool IsImportant(long _item_cd)
		{
			long kind = _item_cd / 10000000;
			return kind == 6 || (kind >= 22 && kind <= 27);
		}

		/// <summary>
		/// get_condition_item ({"item_cd":"061300011","num":1}, num 1 if absent): equipment is held,
		/// one piece a count, a key item's count raised; any other item is the client's to add.
		/// </summary>
		JsonData Items(JsonData _gameData, string _call, JsonData _args)
		{
			switch (_call) {
			case "ItemRubyStoredScript/get_condition_item": {
					long item_cd;
					if (Str(_args, "item_cd") == null || !long.TryParse(Str(_args, "item_cd"), out item_cd)) {
						return Error(InvalidArgs, "item_cd");
					}
					int num = Has(_args, "num") && _args["num"].IsInt ? (int)_args["num"] : 1;
					for (int i = IsEquipment(item_cd) ? num : 0; i > 0; i--) {
						HoldEquipment(_gameData, (int)item_cd);
					}
					if (IsImportant(item_cd)) {
						string path = "common_item.important." + item_cd.ToString("D9");
						JsonData held = GetPath(_gameData, path);
						SetPath(_gameData, path, new JsonData((held != null && held.IsInt ? (int)held : 0) + num));
					}
					return new JsonData("OK");
				}
			}
			return null;
		}
	}
}
