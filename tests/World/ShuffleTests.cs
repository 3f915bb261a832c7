using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Net;
using UnityEngine;
using Xunit;

// The field's world shuffle, its treasure boxes and grand-boss tickets against the stand-in server.
[Collection("EngineLoop")]
public class ShuffleTests
{
	/// <summary>
	/// Passed through the flag table's int column. GRAND_BOSS fits in an int, but SHUFFLE is above
	/// int.MaxValue (2147483647), so it needs an unchecked cast there.
	/// </summary>
	const uint SHUFFLE = 2912012696u, GRAND_BOSS = 1971009204u;    // the field's local flags
	const uint HERB = 20100020, HELM = 50100002;    // a consumable and armour no other test holds

	/// <summary>
	/// A coroutine that NetScene.RunUntil reports as unfinished fails the assertion, so a stalled
	/// request fails the test at that call.
	/// </summary>
	static void Run(IEnumerator _co)
	{
		Assert.True(NetScene.RunUntil(() => !_co.MoveNext()));
	}

	// The trap's roulette screen, as its prefab lays it out.
	static TrapRoulette MakeTrapRoulette(out CommonRoulette _roulette)
	{
		// Built inactive so the components' enable-time code runs only after every reference below
		// is filled in, when the object is activated at the end.
		GameObject go = new GameObject("TrapRoulette");
		go.SetActive(false);
		_roulette = Prefab.Fill(go.AddComponent<CommonRoulette>());
		Wiring.Get<GameObject>(_roulette, "RouletteBase").AddComponent<UIFilledSprite>();
		TrapRoulette trap = Prefab.Fill(go.AddComponent<TrapRoulette>());
		Wiring.Get<UILabel>(trap, "m_SuccesLabel").gameObject.AddComponent<UILabelReplaceTag>();
		go.SetActive(true);
		return trap;
	}

	/// <summary>
	/// FieldTests' field with the shuffle flag set and the grand-boss flag not, its points 0010 and
	/// 0020 item points and 0030 a den (an item point too without _den; with _boss the grand boss's
	/// spot, the grand-boss flag set and the boss's map monster loaded), started in the logged-in
	/// session with no seed held; each icon as "point:kind:entry id".
	/// </summary>
	static string[] StartField(bool _den = true, bool _boss = false)
	{
		// The session is saved before OpenField and written back after NetScene.Open, so the
		// field's requests go out under the login made before this call.
		libgss.Network net = libgss.Network.instance;
		string[] session = { net.authToken, net.signatureKey, net.playerId };
		FieldScript field = FieldTests.OpenField();
		NetScene.Open();
		net.authToken = session[0];
		net.signatureKey = session[1];
		net.playerId = session[2];
		NetScene.Tasks();
		GameObject trophy = new GameObject("Trophy");
		trophy.SetActive(false);
		trophy.AddComponent<UIPanel>();
		// The trophy menu is built the same way as the roulette: inactive until it is filled and
		// placed on the GameManager.
		Wiring.Set(GameObject.Find("GameManager").GetComponent<GameManager>(), "m_MenuTrophy", Prefab.Fill(trophy.AddComponent<MenuTrophy>()));
		trophy.SetActive(true);
		GameDataManager.SystemText.Build(ParamBin.Make(new object[] { "TEXT_INFO", "field_menu_world_shuffle_telop", 0, "<TIME> min" }));
		FieldMenuScript menu = Wiring.Get<FieldMenuScript>(field, "m_FieldMenu");
		// The field menu's shuffle counter gets two sprite slots.
		Wiring.Set(menu, "m_world_shuffle_count", new[] { Wiring.Child(menu.gameObject, "y0").AddComponent<UISprite>(), Wiring.Child(menu.gameObject, "y1").AddComponent<UISprite>() });
		// Every start begins from a new shuffle info, so no seed is carried in the player data
		// from an earlier start.
		PlayDataManager.PlayerData.WorldShuffleInfo = new ApiCommonData.WorldShuffleInfo();
		GameDataManager.FlagConfig.Build(ParamBin.Make(
			new object[] { "LOCAL_BIT_FLAG_LIST_BEG", 2 },
			new object[] { "LOCAL_BIT_FLAG", "shuffle", 8, unchecked((int)SHUFFLE) },
			new object[] { "LOCAL_BIT_FLAG", "grand_boss", 9, (int)GRAND_BOSS }));
		PlayDataManager.FlagStatus.SetLocalBitFlagByCRC(SHUFFLE, true);
		PlayDataManager.FlagStatus.SetLocalBitFlagByCRC(GRAND_BOSS, _boss);
		if (_boss) {
			GameObject shelf = new GameObject("Prefabs");
			shelf.SetActive(false);
			Prefab.Fill(Prefab.Loaded(shelf, "MapMonster").AddComponent<FieldGrandBossMonster>());
			PlayDataManager.PlayerData.AppearGrandBossFlg = true;
		}
		// The ninth value is 1 on an item point and 0 on a den, and the tenth marks the grand
		// boss's spot. Only point 0030 changes with the arguments.
		GameDataManager.FieldConfig.Build(ParamBin.Make(
			new object[] { "FIELD_POINT_LIST_BEG", 3 },
			new object[] { "FIELD_POINT", "pf01_0010", 102, "mf00010", 0, 0, 0, 0, 1, 0 },
			new object[] { "FIELD_POINT", "pf01_0020", 102, "mf00010", 0, 0, 0, 0, 1, 0 },
			new object[] { "FIELD_POINT", "pf01_0030", 102, "mf00010", 0, 0, 0, 0, _den ? 0 : 1, _boss ? 1 : 0 }));
		var errors = new List<string>();
		// Any error or exception logged while the field starts is collected. The listener is
		// removed before the asserts, so a failing start does not leave it attached.
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
		Application.logMessageReceived += log;
		bool started = NetScene.RunUntil(() => field.IsStarted);
		PlayDataManager.FlagStatus.SetLocalBitFlagByCRC(SHUFFLE, false);
		Application.logMessageReceived -= log;
		Assert.True(started);
		Assert.Empty(errors);
		// Icons are looked up by the hash of their object name, which is the key the field stores
		// each placing under.
		var placed = (Dictionary<int, FieldScript.ItemIconPointInfo>)typeof(FieldScript)
			.GetField("m_item_icon_info", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
		// Sorted so that two starts compare equal whatever order the icons have under their
		// parent.
		return Wiring.Get<GameObject>(field, "m_MapItemObjectNull").GetComponentsInChildren<FieldItemIcon>()
			.Select(i => i.name + ":" + i.GetItemType() + ":" + placed[i.name.GetHashCode()].m_net_obj_id).OrderBy(s => s).ToArray();
	}

	[Fact]
	public void ShufflePlacesEachEntryOnAPointOfItsKindTheSameWithinTheHour()
	{
		using (ServerFixture server = new ServerFixture()) {
			// Types 0, 1 and 5 come back as Treasure, Picking and MonsterNest, as the assertions
			// below check.
			server.Keep("world_shuffle", "[{\"id\":11,\"type\":0,\"status\":0},{\"id\":12,\"type\":1,\"status\":0},{\"id\":13,\"type\":5,\"status\":0}]");
			EngineLoop.Reset();
			NetScene.Login(server.Url);
			string[] icons = StartField();
			Assert.Equal(3, icons.Length);
			// the box and the gathering point on the two item points, the den on the den point
			Assert.Equal(new[] { "pf01_0010", "pf01_0020" }, icons.Where(i => !i.Contains("MonsterNest")).Select(i => i.Split(':')[0]).OrderBy(s => s));
			Assert.Contains(icons, i => i.EndsWith(":Treasure:11"));
			Assert.Contains(icons, i => i.EndsWith(":Picking:12"));
			Assert.Contains("pf01_0030:MonsterNest:13", icons);

			// the seed kept for the hour places them alike
			Assert.Equal(icons, StartField());

			// With no entries held the field places no icons.
			server.Keep("world_shuffle", "[]");
			Assert.Empty(StartField());
		}
	}

	[Fact]
	public void ADenWithNoDenPointOnTheFieldIsLeftOutAndTheRestPlaced()
	{
		using (ServerFixture server = new ServerFixture()) {
			// The den entry (type 5) has no den point to go to, because StartField(false) makes
			// 0030 an item point.
			server.Keep("world_shuffle", "[{\"id\":11,\"type\":0,\"status\":0},{\"id\":13,\"type\":5,\"status\":0}]");
			EngineLoop.Reset();
			NetScene.Login(server.Url);
			string[] icons = StartField(false);
			Assert.Single(icons);
			Assert.EndsWith(":Treasure:11", icons[0]);
			((Dictionary<int, FieldScript.ItemIconPointInfo>)typeof(FieldScript)
				.GetField("m_item_icon_info", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();     // no placing held over to the next field
		}
	}

	[Fact]
	public void AGrandBossTheTablesDoNotHoldIsLeftOffTheFieldAndItsMakingEnds()
	{
		using (ServerFixture server = new ServerFixture()) {
			// Nothing here builds a table entry for boss 7001, so the field cannot make its
			// monster.
			server.Keep("world_shuffle", "[{\"id\":21,\"type\":8,\"status\":0,\"boss\":{\"boss_cd\":7001,\"level\":30,\"seed\":\"9001\"}}]");
			EngineLoop.Reset();
			NetScene.Login(server.Url);
			StartField(true, true);
			FieldScript field = UnityEngine.Object.FindObjectOfType<FieldScript>();
			// what a shuffle's or a ticket's return to the field waits on
			Assert.True(NetScene.RunUntil(() => Wiring.Get<bool>(field, "m_is_create_grand_boss")));
			Assert.Null(Wiring.Get<FieldGrandBossMonster>(field, "m_map_monster"));
		}
	}

	[Fact]
	public void TreasureBoxOpensAtItsTrapsChanceWithTheDropDrawn()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			server.Keep("treasure_boxes", "{\"M01/A02/5\":{\"box_cd\":101,\"box_level\":2,\"trap_pattern\":3,\"drops\":["
				+ "{\"type\":\"Item\",\"id\":\"" + HERB + "\",\"num\":2},{\"type\":\"Equipment\",\"id\":\"" + HELM + "\",\"num\":1}]}}");
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
				new object[] { "ITEM_CONSUME", (int)HERB, "name_herb", "desc_herb", 1, 99, 99, 0, 0, 10, 5, 1, 0 },
				new object[] { "ITEM_EQUIP_LIST_BEG", 1 },
				new object[] { "ITEM_EQUIP", (int)HELM, "name_helm", "desc_helm", 1, 99, 1, 0, 0, 50, 20, 1,
					"helm", 0, 0, 0, 0, 0, 7, 0, 0, 10, 0, 0, 0, 0, 0, 0 }));
			CommonRoulette roulette;
			TrapRoulette trap = MakeTrapRoulette(out roulette);

			var outcomes = new HashSet<int>();
			// Each round draws the spin again. The loop stops as soon as both outcomes have been
			// seen, and gives up after 40 rounds. TargetType 1 is the win and 2 the loss.
			for (int i = 0; i < 40 && outcomes.Count < 2; i++) {
				var box = new FieldTreasureBox.SetupParam();
				var at = new TrapRoulette.RequestParam { location_id = 102, object_id = 5 };
				bool found = false, released = false;
				// The encounter reads the held box at location 102, object 5. It is a red box and
				// not a mimic.
				Run(FieldScript.RequestEncountTresureBox(box, at, b => found = b));
				Assert.True(found);
				Assert.Equal(Prize.TBOX_TYPE.RED, box.box_type);
				Assert.False(box.is_mimic);

				// the challenge, then the spin: a win puts the drop drawn in the bag, a loss nothing
				trap.RequestParameter = at;
				// Both steps are private coroutine methods, so they are called through Wiring and
				// the IEnumerator they return is run to its end.
				Run((IEnumerator)Wiring.Call(trap, "RequestTrapRelease", (Action<bool>)(b => released = b)));
				Assert.True(released);
				// The drop is read from the server's record after the release, because the server
				// draws it during the challenge.
				LitJson.JsonData drop = server.Held("players." + libgss.Network.instance.playerId + ".data.TreasureBox.drop");
				uint drawn = uint.Parse((string)drop["id"]);
				uint before = PlayDataManager.InventoryStatus.GetItemNum(drawn);
				Run((IEnumerator)Wiring.Call(trap, "_DelegetePreStart", (Action)(() => { })));
				outcomes.Add(roulette.TargetType);
				// A win adds the drawn drop's num to the bag and a loss leaves the count as it was
				// before the spin.
				Assert.Equal(roulette.TargetType == 1 ? before + (uint)(int)drop["num"] : before, PlayDataManager.InventoryStatus.GetItemNum(drawn));
			}
			Assert.Equal(new[] { 1, 2 }, outcomes.OrderBy(o => o));

			bool none = true;
			// No box is held for object 6, so the encounter reports nothing found.
			Run(FieldScript.RequestEncountTresureBox(new FieldTreasureBox.SetupParam(), new TrapRoulette.RequestParam { location_id = 102, object_id = 6 }, b => none = b));
			Assert.False(none);
		}
	}

	[Fact]
	public void TrapChallengeStartsTheSpinOnTheTrapsWinChance()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			// A box with trap pattern 2, whose wheel the test below expects to hold one win
			// segment of 30.
			server.Keep("treasure_boxes", "{\"M01/A02/7\":{\"box_cd\":101,\"box_level\":2,\"trap_pattern\":2,\"drops\":["
				+ "{\"type\":\"Item\",\"id\":\"" + HERB + "\",\"num\":1}]}}");
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
				new object[] { "ITEM_CONSUME", (int)HERB, "name_herb", "desc_herb", 1, 99, 99, 0, 0, 10, 5, 1, 0 }));
			CommonRoulette roulette;
			TrapRoulette trap = MakeTrapRoulette(out roulette);

			var at = new TrapRoulette.RequestParam { location_id = 102, object_id = 7 };
			bool found = false;
			Run(FieldScript.RequestEncountTresureBox(new FieldTreasureBox.SetupParam(), at, b => found = b));
			Assert.True(found);

			// the spin starts in the challenge's callback: by then the wheel holds the trap's 30% win segment
			trap.RequestParameter = at;
			int[] win_at_spin = null;
			// The wheel is read inside the callback because that is where the spin starts. Read
			// after the coroutine ends, it could show a different state.
			Run((IEnumerator)Wiring.Call(trap, "RequestTrapRelease", (Action<bool>)(b => {
				Assert.True(b);
				win_at_spin = roulette.Components.Where(c => c.type == 1).Select(c => c.hit_rate).ToArray();
			})));
			Assert.Equal(new[] { 30 }, win_at_spin);
		}
	}

	[Fact]
	public void HeldTicketIsListedAndUsedOnceAndAnUnknownOneRefused()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			// One ticket is held under the player's record, with seed "9001".
			server.Keep("players." + libgss.Network.instance.playerId + ".data.GrandBossTickets",
				"[{\"boss_cd\":7001,\"level\":30,\"seed\":\"9001\",\"player_name\":\"Ann\"}]");
			GrandBossStoredAction.ResponseParam_ticket_list list = null;
			Run(MenuGameDataUtil.RequestGrandBossTicketList((ok, res) => list = res));
			Assert.Equal(new[] { "9001" }, list.tickets.Select(t => t.info.seed));

			bool used = true;
			GrandBossStoredAction.ResponseParam_use_ticket ticket = null;
			// A seed the player does not hold is refused, and the callback reports failure.
			Run(MenuGameDataUtil.RequestUseGrandBossTicket(new GrandBossStoredAction.RequestParam_use_ticket { ticket_seed = "1234" }, (ok, res) => used = ok));
			Assert.False(used);
			Run(MenuGameDataUtil.RequestUseGrandBossTicket(new GrandBossStoredAction.RequestParam_use_ticket { ticket_seed = "9001" }, (ok, res) => { used = ok; ticket = res; }));
			Assert.True(used);
			// The used ticket's response carries the boss code and the name of the player stored
			// with it.
			Assert.Equal(7001u, ticket.info.boss_id);
			Assert.Equal("Ann", ticket.info.player_name);

			// Once its only ticket is used the list still succeeds, but it carries a null ticket
			// array, not an empty one.
			Run(MenuGameDataUtil.RequestGrandBossTicketList((ok, res) => list = res));
			Assert.True(list.is_ok);
			Assert.Null(list.tickets);
		}
	}
}
