// Stand-in for the game's server: the players' portraits (AvatarRubyStoredScript). update_portrait
// ({"portrait":"<base64 PNG>"}) keeps the calling player's portrait as its document "Portrait";
// list_portrait ({"player_ids":[..],"updated_after":".."}) answers the held portraits of the ids
// listed, as ApiCommonData.ParsePortraitInfoList reads them: {"<player_id>":"<base64 PNG>",..}, an
// id with none held left out.
using LitJson;

namespace GameServer
{
	public partial class Endpoints
	{
		JsonData Portraits(JsonData _player, string _call, JsonData _args)
		{
			switch (_call) {
			case "AvatarRubyStoredScript/update_portrait":
				if (Str(_args, "portrait") == null) {
					return Error(InvalidArgs, "portrait");
				}
				Resource(_player, null)["Portrait"] = Str(_args, "portrait");
				return new JsonData("OK");
			case "AvatarRubyStoredScript/list_portrait": {
					var held = Obj();
					foreach (JsonData id in Has(_args, "player_ids") && _args["player_ids"].IsArray ? _args["player_ids"] : Arr()) {
						JsonData data = id.IsString && Has(m_store["players"], (string)id) ? m_store["players"][(string)id]["data"] : null;
						if (Str(data, "Portrait") != null) {
							held[(string)id] = Str(data, "Portrait");
						}
					}
					return held;
				}
			}
			return null;
		}
	}
}
