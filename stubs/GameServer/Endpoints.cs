// Stand-in for the game's server, for local runs and tests; it listens on loopback only. These are
// the endpoints, in the shapes the client's parsing code reads (001_Net/src/libgss, 001_Net/src/Net,
// 003_Crypt/src/GnLogin.cs). It keeps per player one document per resource ("GameData" is the one
// the client writes and reads) and the documents a run's store file holds (shops, gathering spots,
// recipes, prizes, rewards); it hands those out, keeps what it hands (gold, equipment, key items,
// progress: the partial files beside this one) and grants nothing that is paid for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LitJson;

namespace GameServer
{
	public partial class Endpoints
	{
		// Texts of the client's NetErrorCode table: the client matches a string result against it.
		const string InvalidArgs = "引数の形式が不正です";
		const string PlayerNotFound = "プレイヤーが見つかりませんでした";
		const string FairyCoinShortage = "妖精のコインが足りません";
		const string ChargeInvalidParam = "パラメーターが不正です";
		const string ShopNotEnoughMoney = "所持金が不足しています";

		/// <summary>
		/// Stored-script writes whose arguments land in GameData where the reads look for them:
		/// argument name to GameData path ("*" takes every argument under the path's prefix).
		/// </summary>
		static readonly Dictionary<string, Dictionary<string, string>> Writes = new Dictionary<string, Dictionary<string, string>> {
			{ "ClientContextRubyStoredScript/update_client_context", new Dictionary<string, string> { { "*", "client_context." } } },
			{ "AvatarRubyStoredScript/set_age_cd", new Dictionary<string, string> { { "age_cd", "age_cd" } } },
			{ "AvatarRubyStoredScript/update_avatar", new Dictionary<string, string> {
				{ "char_name", "avatar_information.char_name" }, { "voice", "avatar_information.voice" },
				{ "avatar_cds", "avatar_information.avatar_cds" }, { "gender", "gender" }, { "age_cd", "age_cd" }, { "gold", "gold" },
				{ "job", "content.job" } } },
			{ "BarRubyStoredScript/update_message", new Dictionary<string, string> { { "message", "bar_message" } } },
		};

		/// <summary>Stored-script reads answered with one GameData field.</summary>
		static readonly Dictionary<string, string> Reads = new Dictionary<string, string> {
			{ "StaminaRubyStoredScript/refer_to_current_stamina", "behavior_status" },
		};

		/// <summary>
		/// Stored-script reads answered with one of the player's documents, a list held in the
		/// shape the client reads (written through the store file); a list not held answers [].
		/// </summary>
		static readonly Dictionary<string, string> Lists = new Dictionary<string, string> {
			{ "FriendRubyStoredScript/get_friends", "Friends" },
			{ "FriendRubyStoredScript/get_friend_requests", "FriendRequests" },
			{ "FriendRubyStoredScript/get_my_friend_requests", "MyFriendRequests" },
			{ "FriendRubyStoredScript/get_blocking", "Blocking" },
			{ "FriendRubyStoredScript/encounter_list", "Encounters" },
			{ "GiftRubyStoredScript/message_list", "Messages" },
			{ "BarRubyStoredScript/pickup_npc", "BarNpcs" },
			{ "BarRubyStoredScript/hired_history", "HiredHistory" },
		};

		/// <summary>
		/// Stored-script calls that spend paid currency or finish a purchase: nothing is paid here,
		/// so they are refused.
		/// </summary>
		static readonly Dictionary<string, string> Paid = new Dictionary<string, string> {
			{ "ChargeItemRubyStoredScript/finish_purchase", ChargeInvalidParam },
			{ "ChargeItemRubyStoredScript/reset_active_runes_with_fairy_coin", FairyCoinShortage },
			{ "ChargeItemRubyStoredScript/add_extra_frame", FairyCoinShortage },
			{ "StaminaRubyStoredScript/recover_by_fairy_coin", FairyCoinShortage },
			{ "ChargeItemRubyStoredScript/use_character_remake_ticket", ChargeInvalidParam },
		};

		readonly Options m_options;
		readonly object m_lock = new object();
		readonly Random m_random = new Random();
		readonly JsonData m_store; // { "udkeys": { udkey: { gdkeys, is_linked } }, "codes": { code: [gdkey] }, "players": { id: {...} } }
		readonly Dictionary<string, string> m_sessions = new Dictionary<string, string>(); // auth_token -> player id

		public Endpoints(Options _options)
		{
			m_options = _options;
			m_store = (_options.StoreFile != null && File.Exists(_options.StoreFile))
				? JsonMapper.ToObject(File.ReadAllText(_options.StoreFile, Encoding.UTF8)) : Obj();
			foreach (string part in new[] { "udkeys", "codes", "players" }) {
				if (!Has(m_store, part)) {
					m_store[part] = Obj();
				}
			}
			foreach (string id in m_store["players"].Keys) {
				m_sessions[(string)m_store["players"][id]["auth_token"]] = id;
			}
		}

		public Reply Handle(Request _req)
		{
			string[] seg = _req.Path.Trim('/').Split('/');
			lock (m_lock) {
				if (_req.Path == "/maintenance") {
					return Get(_req) ?? Reply.Text(200, m_options.Maintenance ? "ただいまメンテナンス中です。" : string.Empty, "text/plain; charset=utf-8");
				}
				if (seg.Length == 3 && seg[0] == "api_server" && seg[2].EndsWith(".json") && seg[2].Length > 5) {
					return Get(_req) ?? Maintenance() ?? Reply.Text(200, ApiServer(_req.BaseUrl));
				}
				if (seg.Length == 3 && seg[0] == "platforms" && seg[2] == "sign_in.json") {
					return Post(_req) ?? Maintenance() ?? SignIn(_req);
				}
				if (seg.Length == 4 && seg[0] == "pf" && seg[1] == "api" && seg[2] == "v1") {
					return Get(_req) ?? Maintenance() ?? PfApi(seg[3], _req);
				}
				if (_req.Path == "/api/1.0.0/actions.json") {
					return Post(_req) ?? Maintenance() ?? Actions(_req);
				}
			}
			if (seg.Length >= 2 && seg[0] == "a") {
				return Get(_req) ?? Asset(_req.Path.Substring(3), _req.Headers["Range"]);
			}
			return Reply.Text(404, ErrorJson("not found: " + _req.Path));
		}

		Reply Get(Request _req) { return _req.Method == "GET" ? null : Reply.Text(405, ErrorJson("use GET")); }
		Reply Post(Request _req) { return _req.Method == "POST" ? null : Reply.Text(405, ErrorJson("use POST")); }
		Reply Maintenance() { return m_options.Maintenance ? Reply.Text(507, ErrorJson("maintenance")) : null; }

		/// <summary>Network.onLoadApiServer: every base points back at this server.</summary>
		static string ApiServer(string _base)
		{
			var json = Obj();
			json["http_url_base"] = _base;
			json["https_url_base"] = _base;
			json["public_asset_url_base"] = _base + "/a/";
			json["pf-auth_url_base"] = _base + "/pf";
			json["pf-api_url_base"] = _base + "/pf";
			json["release_flag"] = 1;
			return json.ToJson();
		}

		/// <summary>
		/// LoginRequest: a form "player[id]=..&amp;player[nickname]=..&amp;player[gdkey]=..". An empty
		/// id logs in as the gdkey's player, or as a new one; every login issues a new token and key.
		/// </summary>
		Reply SignIn(Request _req)
		{
			var form = Server.ParseQuery(_req.Body);
			string id = form["player[id]"];
			if (id == null) {
				return Reply.Text(400, ErrorJson("player[id] missing"));
			}
			string gdkey = form["player[gdkey]"] ?? string.Empty;
			if (id.Length == 0) {
				id = gdkey.Length > 0 ? gdkey : NewKey();
			}
			JsonData players = m_store["players"];
			if (!Has(players, id)) {
				var created = Obj();
				created["data"] = Obj();
				created["data"]["GameData"] = Obj();
				players[id] = created;
			} else {
				m_sessions.Remove((string)players[id]["auth_token"]);
			}
			JsonData player = players[id];
			string nickname = form["player[nickname]"] ?? string.Empty;
			if (nickname.Length > 0 || !Has(player, "nickname")) {
				player["nickname"] = nickname;
			}
			player["gdkey"] = gdkey;
			player["udkey"] = form["player[udkey]"] ?? string.Empty;
			player["auth_token"] = NewKey();
			player["signature_key"] = NewKey();
			m_sessions[(string)player["auth_token"]] = id;
			Save();
			var json = Obj();
			json["player_id"] = id;
			json["auth_token"] = player["auth_token"];
			json["signature_key"] = player["signature_key"];
			return Reply.Text(200, json.ToJson());
		}

		/// <summary>
		/// PFApiRequest (GET, query apkey, udkey, ...): device keys (udkey) each hold the game keys
		/// (gdkey) made on them; "result" tells the client whether the call did its work.
		/// </summary>
		Reply PfApi(string _api, Request _req)
		{
			string udkey = _req.Query["udkey"] ?? string.Empty;
			if (string.IsNullOrEmpty(_req.Query["apkey"])) {
				return PfFail(400, "apkey missing");
			}
			JsonData udkeys = m_store["udkeys"];
			if (_api == "uds_init_pfdata" && udkey.Length == 0) {
				udkey = NewKey();
			}
			if (_api == "uds_init_pfdata" && !Has(udkeys, udkey)) {
				udkeys[udkey] = Obj();
				udkeys[udkey]["gdkeys"] = Arr();
				udkeys[udkey]["is_linked"] = false;
			}
			if (udkey.Length == 0) {
				return PfFail(400, "udkey missing");
			}
			if (!Has(udkeys, udkey)) {
				return PfFail(200, "unknown udkey");
			}
			JsonData device = udkeys[udkey];
			JsonData json = PfJson(true, null);
			switch (_api) {
			case "uds_init_pfdata":
				json["udkey"] = udkey;
				json["gdkeys"] = Clone(device["gdkeys"]);
				json["is_linked"] = device["is_linked"];
				break;
			case "uds_new_pfdata":
				json["gdkey"] = NewKey();
				device["gdkeys"].Add((string)json["gdkey"]);
				break;
			case "uds_replace_pfdata": {
					// The code names one account; linking joins the device's keys and the account's.
					string code = _req.Query["code"];
					if (string.IsNullOrEmpty(code)) {
						return PfFail(400, "code missing");
					}
					JsonData codes = m_store["codes"];
					JsonData joined = Has(codes, code) ? codes[code] : Arr();
					foreach (JsonData gd in device["gdkeys"]) {
						if (IndexOf(joined, (string)gd) < 0) {
							joined.Add((string)gd);
						}
					}
					codes[code] = joined;
					device["is_linked"] = true;
					json["gdkeys"] = Clone(joined);
					break;
				}
			case "uds_del_pfdata": {
					int at = IndexOf(device["gdkeys"], _req.Query["gdkey"] ?? string.Empty);
					if (at < 0) {
						return PfFail(200, "unknown gdkey");
					}
					var kept = Arr();
					for (int i = 0; i < device["gdkeys"].Count; i++) {
						if (i != at) {
							kept.Add((string)device["gdkeys"][i]);
						}
					}
					device["gdkeys"] = kept;
					break;
				}
			default:
				return PfFail(404, "unknown api " + _api);
			}
			Save();
			return Reply.Text(200, json.ToJson());
		}

		/// <summary>
		/// ActionRequest: POST ?auth_token=T with {"inputs":[{"id":1,"action":"...",args...}]},
		/// signed (oauth_signature header) when the client has a consumer secret; the answer is
		/// {"outputs":[{"id":1,"result":...}]}, a string result other than "OK" being an error.
		/// </summary>
		Reply Actions(Request _req)
		{
			string token = _req.Query["auth_token"] ?? string.Empty;
			string id;
			if (!m_sessions.TryGetValue(token, out id)) {
				return Reply.Text(401, ErrorJson("unknown auth_token"));
			}
			JsonData player = m_store["players"][id];
			if (!string.IsNullOrEmpty(m_options.ConsumerSecret)) {
				string url = _req.BaseUrl + _req.Path;
				string expected = Signature(url, _req.Body, token, m_options.ConsumerSecret, (string)player["signature_key"]);
				if (_req.Headers["oauth_signature"] != expected) {
					return Reply.Text(401, ErrorJson("bad oauth_signature"));
				}
			}
			JsonData body;
			try {
				body = JsonMapper.ToObject(_req.Body);
			} catch (Exception) {
				return Reply.Text(400, ErrorJson("body is not JSON"));
			}
			if (!body.IsObject || !Has(body, "inputs") || !body["inputs"].IsArray) {
				return Reply.Text(400, ErrorJson("inputs missing"));
			}
			var outputs = Arr();
			foreach (JsonData input in body["inputs"]) {
				if (!input.IsObject || !Has(input, "id") || !input["id"].IsInt) {
					return Reply.Text(400, ErrorJson("an input without an id"));
				}
				var output = Obj();
				output["id"] = input["id"];
				output["result"] = Run(id, player, input);
				outputs.Add(output);
			}
			Save();
			var json = Obj();
			json["outputs"] = outputs;
			return Reply.Text(200, json.ToJson());
		}

		JsonData Run(string _id, JsonData _player, JsonData _in)
		{
			string action = Str(_in, "action");
			JsonData gameData = Resource(_player, "GameData");
			switch (action) {
			case "server_time":
				return new JsonData((int)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			case "get": {
					string name = Str(_in, "name");
					string target = Str(_in, "player_id") ?? _id;
					if (name == null) {
						return Error(InvalidArgs, "name");
					}
					if (!Has(m_store["players"], target)) {
						return Error(PlayerNotFound, target);
					}
					JsonData data = m_store["players"][target]["data"];
					return Has(data, name) ? Clone(data[name]) : Obj();
				}
			case "master_diffs":
				return MasterDiffs(Has(_in, "downloaded_versions") ? _in["downloaded_versions"] : null);
			case "execute":
				break;
			case "update": // libgss' update, {"name":"GameData","attrs":{"a.b":1}}: written as update_data writes its args
				return UpdateData(_player, _in);
			default:
				return Error(InvalidArgs, "unknown action " + action);
			}
			string script = Str(_in, "name");
			string key = Str(_in, "key");
			JsonData args = Has(_in, "args") ? _in["args"] : null;
			if (script == null || key == null) {
				return Error(InvalidArgs, "name and key");
			}
			string call = script + "/" + key;
			if (Paid.ContainsKey(call)) {
				return new JsonData(Paid[call]);
			}
			// Calls that spend fairy coins only when their args say so (a lot cast with coins, a
			// treasure box opened with UseFive or UseThree) are refused the same way.
			if (args != null && args.IsObject && ((Has(args, "fairy_coin") && args["fairy_coin"].IsBoolean && (bool)args["fairy_coin"])
					|| (Has(args, "fairy_coin_pattern") && args["fairy_coin_pattern"].IsInt && (int)args["fairy_coin_pattern"] != 0))) {
				return new JsonData(FairyCoinShortage);
			}
			if (call == "BattleEncounterRubyStoredScript/battle_result") {
				return BattleResult(gameData, args);
			}
			if (Reads.ContainsKey(call)) {
				JsonData field = GetPath(gameData, Reads[call]);
				return field != null ? Clone(field) : Obj();
			}
			// The first avatar made makes the character: the player gets its invitation (friend)
			// code, a number, which the client's save-data fetch takes as the sign that a character
			// exists, and the job taken stands at level 1 where that fetch reads the job levels.
			if (call == "AvatarRubyStoredScript/update_avatar" && GetPath(gameData, "invitation_code") == null && Str(args, "job") != null) {
				int made = 0;
				foreach (string other in m_store["players"].Keys) {
					made += GetPath(m_store["players"][other], "data.GameData.invitation_code") != null ? 1 : 0;
				}
				gameData["invitation_code"] = (100000001 + made).ToString();
				SetPath(gameData, "battle_job.status." + Str(args, "job") + ".level", new JsonData(1));
				SetPath(gameData, "content.level", new JsonData(1));
				NewCharacter(gameData);
			}
			if (Writes.ContainsKey(call)) {
				if (args == null || !args.IsObject) {
					return Error(InvalidArgs, "args");
				}
				var map = Writes[call];
				foreach (string arg in args.Keys) {
					if (arg == "signature") {
						continue;
					}
					if (map.ContainsKey(arg)) {
						SetPath(gameData, map[arg], Clone(args[arg]));
					} else if (map.ContainsKey("*")) {
						SetPath(gameData, map["*"] + arg, Clone(args[arg]));
					}
				}
				return new JsonData("OK");
			}
			switch (call) {
			case "GameDataRubyStoredScript/get_gamedata_by_name":
			case "GameDataRubyStoredScript/get_gamedata_by_field": {
					// args lists dotted paths ("gold", "quest_status.12"); each found value comes back
					// nested under the same path.
					if (args == null || !args.IsArray) {
						return Error(InvalidArgs, "args");
					}
					var result = Obj();
					foreach (JsonData path in args) {
						JsonData value = path.IsString ? GetPath(gameData, (string)path) : null;
						if (value != null) {
							SetPath(result, (string)path, Clone(value));
						}
					}
					return result;
				}
			case "GameDataRubyStoredScript/delete_game_data":
				Resource(_player, null)["GameData"] = Obj();
				return new JsonData("OK");
			case "CommonRubyStoredScript/update_data":
				return UpdateData(_player, args);
			}
			if (Lists.ContainsKey(call)) {
				JsonData data = Resource(_player, null);
				return Has(data, Lists[call]) ? Clone(data[Lists[call]]) : Arr();
			}
			if (call == "ShopRubyStoredScript/shop_menu" || call == "ShopRubyStoredScript/buy_item" || call == "ShopRubyStoredScript/sell_item") {
				return Shop(key, args, gameData);
			}
			JsonData answer = Gather(_player, gameData, call, args) ?? Production(gameData, call, args) ?? Items(gameData, call, args)
				?? Characters(_player, gameData, call, args) ?? Field(_player, gameData, call, args) ?? Rewards(_player, gameData, call, args)
				?? TownGames(gameData, call, args) ?? Dungeon(call, args) ?? Portraits(_player, call, args);
			if (answer != null) {
				return answer;
			}
			// A stored script whose rules this stand-in doesn't run: it succeeds and changes nothing.
			return new JsonData("OK");
		}

		/// <summary>{"name":"GameData","attrs":{"a.b":1},"signature":...}: each attr key is a path in the named document.</summary>
		static JsonData UpdateData(JsonData _player, JsonData _args)
		{
			if (_args == null || !_args.IsObject || Str(_args, "name") == null || !Has(_args, "attrs") || !_args["attrs"].IsObject) {
				return Error(InvalidArgs, "name and attrs");
			}
			JsonData target = Resource(_player, Str(_args, "name"));
			foreach (string path in _args["attrs"].Keys) {
				SetPath(target, path, Clone(_args["attrs"][path]));
			}
			return new JsonData("OK");
		}

		// ---- A made character: what the save-data fetch reads ----

		/// <summary>
		/// A character just made holds what GnGetSaveData's later stages read, with the values the
		/// client starts a new player on (GDDCharaStatus, PlayDataManager.SetupOnlineStart): each
		/// crafting job and gathering skill at level 1 with no exp, fame at level 1, and its progress
		/// in the first town, 1010100, at reputation level 1; other progress it has none of. Its stamina
		/// (behavior_status, which both stamina reads answer) starts full, GDDPlayerData.STAMINA_MAX;
		/// none is spent here.
		/// </summary>
		static void NewCharacter(JsonData _gameData)
		{
			for (int i = 1; i <= 4; i++) {
				foreach (string skill in new[] { "production_job.", "gather_skill." }) {
					SetPath(_gameData, skill + i + ".exp", new JsonData(0));
					SetPath(_gameData, skill + i + ".level", new JsonData(1));
				}
			}
			SetPath(_gameData, "progress_status.recent_location", new JsonData("1010100"));
			SetPath(_gameData, "progress_status.town_status.1010100.reputation_exp", new JsonData(0));
			SetPath(_gameData, "progress_status.town_status.1010100.reputation_level", new JsonData(1));
			SetPath(_gameData, "progress_status.fame_status.exp", new JsonData(0));
			SetPath(_gameData, "progress_status.fame_status.level", new JsonData(1));
			SetPath(_gameData, "behavior_status.stamina", new JsonData(10000));
		}

		// ---- Gathering: GatherRubyStoredScript ----

		/// <summary>
		/// The dice calls reserve the items of the spot their codes name: the store's "gather_spots"
		/// holds each spot, {"gather_cd":"50000100","items":[{"id":..,"num":..},..]}, under the
		/// codes sent joined by "/" (a field spot "M01/A02/5": map, area, object id; a route
		/// "M01/A02/D03/R05"). gather_result hands the reserved items out, the next one a call and
		/// none when the last user action is Failed (4), with the GameData gather_skill as held
		/// (a skill it holds no entry for is level 1 with no exp).
		/// </summary>
		JsonData Gather(JsonData _player, JsonData _gameData, string _call, JsonData _args)
		{
			switch (_call) {
			case "GatherRubyStoredScript/dice_field_gather":
			case "GatherRubyStoredScript/dice_monsters_den_gather":
			case "GatherRubyStoredScript/dice_dungeon_route_gather":
			case "GatherRubyStoredScript/dice_route_clear_gather": {
					var codes = new List<string>();
					var key = Obj();
					foreach (string code in new[] { "map_cd", "area_cd", "dungeon_cd", "dungeon_rank_cd", "gather_cd", "object_id" }) {
						if (Has(_args, code) && _args[code] != null) {
							codes.Add(_args[code].ToString());
							key[code] = _args[code].ToString();
						}
					}
					string name = string.Join("/", codes.ToArray());
					JsonData spot = Has(m_store, "gather_spots") && Has(m_store["gather_spots"], name) ? m_store["gather_spots"][name] : null;
					if (spot == null || !Has(spot, "items") || !spot["items"].IsArray) {
						return Error(InvalidArgs, "gather spot " + name);
					}
					key["gather_cd"] = Str(spot, "gather_cd") ?? Str(key, "gather_cd") ?? string.Empty;
					if (Has(_args, "daimaseki_cd")) {
						key["daimaseki_cd"] = Clone(_args["daimaseki_cd"]);
					}
					var encounter = Obj();
					encounter["drop_master"] = Obj();
					encounter["drop_master"]["master_name"] = "gather_spots";
					encounter["drop_master"]["key"] = key;
					encounter["items"] = Clone(spot["items"]);
					var reserved = Obj();
					reserved["encounter"] = encounter;
					reserved["handed"] = 0;
					Resource(_player, null)["GatherEncounter"] = reserved;
					return Clone(encounter);
				}
			case "GatherRubyStoredScript/gather_result": {
					JsonData reserved = Resource(_player, null);
					reserved = Has(reserved, "GatherEncounter") ? reserved["GatherEncounter"] : null;
					if (reserved == null || !Has(reserved, "encounter")) {
						return Error(InvalidArgs, "no gathering begun");
					}
					JsonData actions = Has(_args, "user_actions") && _args["user_actions"].IsArray ? _args["user_actions"] : null;
					bool failed = actions != null && actions.Count > 0 && actions[actions.Count - 1].IsInt && (int)actions[actions.Count - 1] == 4;
					JsonData items = reserved["encounter"]["items"];
					int handed = (int)reserved["handed"];
					var result = Obj();
					result["gather_encounter"] = Clone(reserved["encounter"]);
					if (!failed && handed < items.Count) {
						result["item"] = Clone(items[handed]);
						reserved["handed"] = handed + 1;
					}
					JsonData held = GetPath(_gameData, "gather_skill");
					var skill = Obj();
					for (int i = 1; i <= 4; i++) {
						string k = i.ToString();
						if (Has(held, k)) {
							skill[k] = Clone(held[k]);
						} else {
							skill[k] = Obj();
							skill[k]["exp"] = 0;
							skill[k]["level"] = 1;
						}
					}
					result["gather_skill"] = skill;
					return result;
				}
			}
			return null;
		}

		// ---- Crafting: ProductionRubyStoredScript ----

		/// <summary>
		/// The store's "recipes" holds each recipe under its code, in the shape product answers it:
		/// {"7001":{"result_item":[{"equip_cd":..,"id":..}] or {"id":..},"remain_materials":{..}}}.
		/// recipe_list gives every stored recipe's code; product gives the recipe's document (made
		/// equipment held, its "id" the new own id) and
		/// product_fail and composit_fail nothing of it, each with the GameData production_job as
		/// held. composit ({"base_equip_id":..,"add_equip_id":..}, own ids of two held pieces)
		/// drops the added piece and answers the base one as held ("base_equip": equip_cd, id,
		/// plus, bp, effects; plus and bp 0 and no effects where it holds none) with the
		/// production_job. product_roulette answers the store's "roulettes" entry of the item to
		/// be made, composit_roulette ({"equip_id":..}) that of the held piece's equip_cd:
		/// {"effect_type":[..],"effect_num":[..],"percentage":[..]}.
		/// </summary>
		JsonData Production(JsonData _gameData, string _call, JsonData _args)
		{
			JsonData recipes = Has(m_store, "recipes") ? m_store["recipes"] : Obj();
			switch (_call) {
			case "ProductionRubyStoredScript/recipe_list": {
					var list = Arr();
					foreach (string code in recipes.Keys) {
						int cd;
						if (int.TryParse(code, out cd)) {
							list.Add(cd);
						}
					}
					return list;
				}
			case "ProductionRubyStoredScript/product":
			case "ProductionRubyStoredScript/product_fail": {
					// product sends the code as it is, product_fail nine digits with leading zeros.
					string code = Str(_args, "recipe_cd");
					int cd;
					if (code == null || !int.TryParse(code, out cd) || !Has(recipes, cd.ToString())) {
						return Error(InvalidArgs, "recipe_cd " + code);
					}
					JsonData result = _call.EndsWith("/product") ? Clone(recipes[cd.ToString()]) : Obj();
					// Made equipment is held under a new own id, the id the answer hands the client.
					JsonData made = Has(result, "result_item") && result["result_item"].IsArray ? result["result_item"] : Arr();
					foreach (JsonData item in made) {
						long equip_cd;
						if (Has(item, "equip_cd") && long.TryParse(item["equip_cd"].ToString(), out equip_cd) && IsEquipment(equip_cd)) {
							item["id"] = HoldEquipment(_gameData, (int)equip_cd)["id"];
						}
					}
					JsonData job = GetPath(_gameData, "production_job");
					result["production_job"] = job != null ? Clone(job) : Obj();
					return result;
				}
			case "ProductionRubyStoredScript/composit_fail": {
					JsonData job = GetPath(_gameData, "production_job");
					var result = Obj();
					result["production_job"] = job != null ? Clone(job) : Obj();
					return result;
				}
			case "ProductionRubyStoredScript/composit": {
					JsonData held = HeldEquipment(_gameData, Str(_args, "base_equip_id"));
					string add = Str(_args, "add_equip_id");
					if (held == null || add == Str(held, "id") || HeldEquipment(_gameData, add) == null) {
						return Error(InvalidArgs, "base_equip_id and add_equip_id");
					}
					TakeEquipment(_gameData, add);
					var result = Obj();
					result["base_equip"] = Clone(held);
					foreach (string key in new[] { "plus", "bp", "effects" }) {
						if (!Has(held, key)) {
							result["base_equip"][key] = key == "effects" ? Arr() : new JsonData(0);
						}
					}
					JsonData job = GetPath(_gameData, "production_job");
					result["production_job"] = job != null ? Clone(job) : Obj();
					return result;
				}
			case "ProductionRubyStoredScript/product_roulette":
			case "ProductionRubyStoredScript/composit_roulette": {
					// The item's code comes nine digits with leading zeros; a held piece's is its equip_cd.
					JsonData piece = _call.EndsWith("/composit_roulette") ? HeldEquipment(_gameData, Str(_args, "equip_id")) : null;
					string code = piece != null ? piece["equip_cd"].ToString() : Str(_args, "equip_cd");
					int cd;
					if (code == null || !int.TryParse(code, out cd) || !Has(m_store, "roulettes") || !Has(m_store["roulettes"], cd.ToString())) {
						return Error(InvalidArgs, "equip_cd " + code);
					}
					return Clone(m_store["roulettes"][cd.ToString()]);
				}
			}
			return null;
		}

		/// <summary>
		/// ShopRubyStoredScript. Each shop's lineup is held in the store under "shops", by shop_cd:
		/// [{"item_cd":20100010,"price":30}]. shop_menu answers it as held;
		/// buy_item ({"shop_cd":"..","items":[{"type":..,"id":"020100010","num":2}]}) takes price
		/// times count of each item off the player's gold, refusing a shortage. Sell prices are held
		/// under "sell_prices", by item_cd: sell_item ({"items":{"consumption":{"020100010":1},
		/// "equipment":["<own id>"]}}) adds price times count of each item to the player's gold,
		/// refusing an item with no price or equipment the player doesn't hold. Bought equipment is
		/// held, one piece a count, and sold equipment no longer (see Equipment.cs).
		/// </summary>
		JsonData Shop(string _key, JsonData _args, JsonData _gameData)
		{
			int held = Int(_gameData, "gold", 0);
			if (_key == "sell_item") {
				JsonData sold = Has(_args, "items") ? _args["items"] : null;
				JsonData consumption = Has(sold, "consumption") ? sold["consumption"] : Obj();
				JsonData equipment = Has(sold, "equipment") ? sold["equipment"] : Arr();
				if (sold == null || !consumption.IsObject || !equipment.IsArray || consumption.Count + equipment.Count == 0) {
					return Error(InvalidArgs, "items");
				}
				long paid = 0;
				foreach (string code in consumption.Keys) {
					int id;
					JsonData price = int.TryParse(code, out id) ? GetPath(m_store, "sell_prices." + id) : null;
					if (price == null || !price.IsInt || !consumption[code].IsInt) {
						return Error(InvalidArgs, "item " + code);
					}
					paid += (long)(int)price * (int)consumption[code];
				}
				var taken = new List<string>();
				foreach (JsonData own in equipment) {
					JsonData piece = own.IsString && !taken.Contains((string)own) ? HeldEquipment(_gameData, (string)own) : null;
					JsonData price = piece != null ? GetPath(m_store, "sell_prices." + piece["equip_cd"]) : null;
					if (price == null || !price.IsInt) {
						return Error(InvalidArgs, "equipment " + own);
					}
					taken.Add((string)own);
					paid += (int)price;
				}
				foreach (string own in taken) {
					TakeEquipment(_gameData, own);
				}
				_gameData["gold"] = (int)(held + paid);
				return new JsonData("OK");
			}
			if (_args == null || !Has(_args, "shop_cd") || _args["shop_cd"] == null) {
				return Error(InvalidArgs, "shop_cd");
			}
			JsonData shops = Has(m_store, "shops") ? m_store["shops"] : null;
			JsonData lineup = Has(shops, _args["shop_cd"].ToString()) ? shops[_args["shop_cd"].ToString()] : Arr();
			if (_key == "shop_menu") {
				return Clone(lineup);
			}
			if (!Has(_args, "items") || !_args["items"].IsArray) {
				return Error(InvalidArgs, "items");
			}
			long total = 0;
			foreach (JsonData item in _args["items"]) {
				int id;
				JsonData sold = null;
				if (int.TryParse(Str(item, "id"), out id)) {
					foreach (JsonData entry in lineup) {
						if (Has(entry, "item_cd") && entry["item_cd"].IsInt && (int)entry["item_cd"] == id) {
							sold = entry;
						}
					}
				}
				if (sold == null || !Has(sold, "price") || !sold["price"].IsInt) {
					return Error(InvalidArgs, "item " + Str(item, "id"));
				}
				total += (long)(int)sold["price"] * Int(item, "num", 1);
			}
			if (held < total) {
				return new JsonData(ShopNotEnoughMoney);
			}
			_gameData["gold"] = (int)(held - total);
			foreach (JsonData item in _args["items"]) {
				HoldEquipment(_gameData, int.Parse(Str(item, "id")), Int(item, "num", 1));
			}
			return new JsonData("OK");
		}

		/// <summary>
		/// BattleEncounterStoredAction battle_result: the leader's HP and MP after the fight are kept in
		/// GameData's content, where the player's content is read back. Nothing is capped here, so no
		/// gold or item runs over ("gold_excess" 0, no "items_excess").
		/// </summary>
		static JsonData BattleResult(JsonData _gameData, JsonData _args)
		{
			if (_args == null || !_args.IsObject || !Has(_args, "hp") || !Has(_args, "mp")) {
				return Error(InvalidArgs, "hp and mp");
			}
			SetPath(_gameData, "content.hp", Clone(_args["hp"]));
			SetPath(_gameData, "content.mp", Clone(_args["mp"]));
			var result = Obj();
			result["gold_excess"] = 0;
			return result;
		}

		/// <summary>
		/// MasterDiffsAction and AssetManagementAction: {"downloaded_versions":{"News":"3"}}. The
		/// master is DIR/masters/News.json, {"version":"4","documents":[...]}; a client on another
		/// version gets every document, with clean_required, and one on the same version gets [].
		/// </summary>
		JsonData MasterDiffs(JsonData _versions)
		{
			if (_versions == null || !_versions.IsObject || _versions.Count == 0) {
				return Error(InvalidArgs, "downloaded_versions");
			}
			string name = null;
			foreach (string k in _versions.Keys) {
				name = k;
				break;
			}
			foreach (char c in name) {
				if (!char.IsLetterOrDigit(c) && c != '_') {
					return Error(InvalidArgs, "master " + name);
				}
			}
			JsonData master = Master(name);
			if (master == null) {
				return Arr();
			}
			string version = Str(master, "version") ?? string.Empty;
			if (version == Str(_versions, name)) {
				return Arr();
			}
			var diff = Obj();
			diff["added_documents"] = Has(master, "documents") ? master["documents"] : Arr();
			diff["updated_documents"] = Arr();
			diff["deleted_documents"] = Arr();
			var entry = Obj();
			entry["version"] = version;
			entry["clean_required"] = true;
			entry["diff_content"] = diff;
			var list = Arr();
			list.Add(entry);
			return list;
		}

		/// <summary>The master DIR/masters/_name.json as held, or null.</summary>
		JsonData Master(string _name)
		{
			string file = m_options.AssetsDir == null ? null : Path.Combine(Path.Combine(m_options.AssetsDir, "masters"), _name + ".json");
			return file != null && File.Exists(file) ? JsonMapper.ToObject(File.ReadAllText(file, Encoding.UTF8)) : null;
		}

		/// <summary>AssetDownloader: files under --assets, with "Range: bytes=N-" for resuming.</summary>
		Reply Asset(string _rel, string _range)
		{
			if (m_options.AssetsDir == null) {
				return Reply.Text(404, ErrorJson("no asset folder"));
			}
			string root = Path.GetFullPath(m_options.AssetsDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string file = Path.GetFullPath(Path.Combine(root, _rel));
			if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file)) {
				return Reply.Text(404, ErrorJson("no asset " + _rel));
			}
			byte[] bytes = File.ReadAllBytes(file);
			var reply = new Reply { ContentType = "application/octet-stream", Body = bytes };
			if (_range != null) {
				long from;
				string spec = _range.StartsWith("bytes=") ? _range.Substring(6) : null;
				int dash = spec == null ? -1 : spec.IndexOf('-');
				if (dash <= 0 || !long.TryParse(spec.Substring(0, dash), out from)) {
					return Reply.Text(400, ErrorJson("bad Range " + _range));
				}
				long to = bytes.Length - 1;
				if (dash < spec.Length - 1 && !long.TryParse(spec.Substring(dash + 1), out to)) {
					return Reply.Text(400, ErrorJson("bad Range " + _range));
				}
				to = Math.Min(to, bytes.Length - 1);
				if (from > to) {
					var refused = Reply.Text(416, ErrorJson("Range outside the file"));
					refused.Headers["Content-Range"] = "bytes */" + bytes.Length;
					return refused;
				}
				reply.Status = 206;
				reply.Body = new byte[to - from + 1];
				Array.Copy(bytes, from, reply.Body, 0, reply.Body.Length);
				reply.Headers["Content-Range"] = "bytes " + from + "-" + to + "/" + bytes.Length;
			}
			return reply;
		}

		/// <summary>
		/// Network.CreateSignature rebuilt: HMAC-SHA1 over "POST&amp;" + escaped URL (no query) +
		/// "&amp;" + escaped "body=..&amp;oauth_consumer_key=&amp;oauth_signature_method=HMAC-SHA1&amp;oauth_token=T",
		/// keyed by consumer secret + "&amp;" + signature key.
		/// </summary>
		public static string Signature(string _url, string _body, string _token, string _secret, string _signatureKey)
		{
			string param = "body=" + Escape(_body) + "&oauth_consumer_key=&oauth_signature_method=HMAC-SHA1&oauth_token=" + _token;
			string baseString = "POST&" + Escape(_url) + "&" + Escape(param);
			using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(_secret + "&" + _signatureKey))) {
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString)));
			}
		}

		static string Escape(string _s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < _s.Length; i += 32766) {
				sb.Append(Uri.EscapeDataString(_s.Substring(i, Math.Min(32766, _s.Length - i))));
			}
			return sb.Replace("!", "%21").Replace("'", "%27").Replace("(", "%28").Replace(")", "%29").Replace("*", "%2A").ToString();
		}

		void Save()
		{
			if (m_options.StoreFile == null) {
				return;
			}
			string tmp = m_options.StoreFile + ".tmp";
			File.WriteAllText(tmp, Clone(m_store).ToJson(), new UTF8Encoding(false));
			if (File.Exists(m_options.StoreFile)) {
				File.Delete(m_options.StoreFile);
			}
			File.Move(tmp, m_options.StoreFile);
		}

		/// <summary>The player's document named _name (made empty on first use); null gives the map of them.</summary>
		static JsonData Resource(JsonData _player, string _name)
		{
			JsonData data = _player["data"];
			if (_name == null) {
				return data;
			}
			if (!Has(data, _name)) {
				data[_name] = Obj();
			}
			return data[_name];
		}

		public static string ErrorJson(string _message)
		{
			var json = Obj();
			json["error"] = _message;
			return json.ToJson();
		}

		static JsonData PfJson(bool _result, string _error)
		{
			var json = Obj();
			json["result"] = _result;
			if (_error != null) {
				json["error"] = _error;
			}
			return json;
		}

		static Reply PfFail(int _status, string _error) { return Reply.Text(_status, PfJson(false, _error).ToJson()); }

		static JsonData Error(string _text, string _detail) { return new JsonData(_text + ": " + _detail); }

		static string NewKey()
		{
			var bytes = new byte[16];
			using (var rng = RandomNumberGenerator.Create()) {
				rng.GetBytes(bytes);
			}
			return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
		}

		static JsonData Obj() { var j = new JsonData(); j.SetJsonType(JsonType.Object); return j; }
		static JsonData Arr() { var j = new JsonData(); j.SetJsonType(JsonType.Array); return j; }
		static bool Has(JsonData _obj, string _key) { return _obj != null && _obj.IsObject && ((IDictionary)_obj).Contains(_key); }
		static string Str(JsonData _obj, string _key) { return Has(_obj, _key) && _obj[_key] != null && _obj[_key].IsString ? (string)_obj[_key] : null; }
		static int Int(JsonData _obj, string _key, int _default) { return Has(_obj, _key) && _obj[_key] != null && _obj[_key].IsInt ? (int)_obj[_key] : _default; }
		/// <summary>
		/// A fresh copy. LitJson caches an object's ToJson text and forgets it only when that
		/// object's own members change, so long-kept documents are written out through a copy.
		/// </summary>
		static JsonData Clone(JsonData _v)
		{
			if (_v == null) {
				return null;
			}
			if (_v.IsObject) {
				var o = Obj();
				foreach (string k in _v.Keys) {
					o[k] = Clone(_v[k]);
				}
				return o;
			}
			if (_v.IsArray) {
				var a = Arr();
				foreach (JsonData item in _v) {
					a.Add(Clone(item));
				}
				return a;
			}
			if (_v.IsString) return new JsonData((string)_v);
			if (_v.IsInt) return new JsonData((int)_v);
			if (_v.IsLong) return new JsonData((long)_v);
			if (_v.IsDouble) return new JsonData((double)_v);
			return new JsonData((bool)_v);
		}

		static int IndexOf(JsonData _array, string _value)
		{
			for (int i = 0; i < _array.Count; i++) {
				if (_array[i].IsString && (string)_array[i] == _value) {
					return i;
				}
			}
			return -1;
		}

		static JsonData GetPath(JsonData _obj, string _path)
		{
			foreach (string part in _path.Split('.')) {
				if (!Has(_obj, part)) {
					return null;
				}
				_obj = _obj[part];
			}
			return _obj;
		}

		static void SetPath(JsonData _obj, string _path, JsonData _value)
		{
			string[] parts = _path.Split('.');
			for (int i = 0; i < parts.Length - 1; i++) {
				if (!Has(_obj, parts[i]) || _obj[parts[i]] == null || !_obj[parts[i]].IsObject) {
					_obj[parts[i]] = Obj();
				}
				_obj = _obj[parts[i]];
			}
			_obj[parts[parts.Length - 1]] = _value;
		}
	}
}
