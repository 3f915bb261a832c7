using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The town's games against the stand-in server: the lottery as its loaders build it in the town and
// in a dungeon, the turtle race with its bet screen, and the fortune teller's talk.
[Collection("EngineLoop")]
public class TownGameTests
{
	const uint TICKET = 61000011;
	const uint HERB = 20100030;     // a consumable, rare rank 1
	const uint HELM = 50100011;     // armour, rare rank 2: the server's to hand out
	const int ORDER = 11111;        // the turtle table's order: every turtle in good condition

	static GameObject s_shelf;

	/// <summary>Runs _test against a server of its own; nothing may log an error or exception.</summary>
	static void Run(System.Action<ServerFixture> _test)
	{
		var errors = new List<string>();
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
		Application.logMessageReceived += log;
		try {
			using (ServerFixture server = new ServerFixture()) {
				_test(server);
			}
		} finally {
			Application.logMessageReceived -= log;
			// Achievement counts a game added go out with the session's next call, not another test's.
			PlayDataManager.AchieveStatus.CreateDatasForClientContext();
		}
		Assert.Empty(errors);
	}

	/// <summary>A menu prefab as the menu bundle holds it, on an inactive shelf, loaded in the menu resources.</summary>
	static T Loaded<T>(string _name, int _depth = 0) where T : Component
	{
		return Prefab.Fill(Prefab.Loaded(s_shelf, _name).AddComponent<T>(), _depth);
	}

	/// <summary>
	/// The town logged in to the server: the managers, the network error window, the items of the
	/// games, the town's map and the menu prefabs the games load.
	/// </summary>
	static void Scene(ServerFixture _server)
	{
		TitleScreenTests.OpenScene(_server);
		GameManager game = new GameObject("GameManager").AddComponent<GameManager>();
		Wiring.Set(game, "m_NetLoading", Wiring.Child(game.gameObject, "NetLoading"));
		Prefab.Make<NoticeBanner>("NoticeBanner");
		GameDataManager.ItemConfig.Build(ParamBin.Make(
			new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
			new object[] { "ITEM_CONSUME", (int)HERB, "name_herb", "desc_herb", 1, 99, 99, 1, 0, 10, 5, 1, 0 },
			new object[] { "ITEM_EQUIP_LIST_BEG", 1 },
			new object[] { "ITEM_EQUIP", (int)HELM, "name_helm", "desc_helm", 1, 1, 1, 2, 0, 50, 20, 1,
				"helm", 0, 0, 0, 0, 0, 7, 0, 0, 10, 0, 0, 0, 0, 0, 0 },
			new object[] { "ITEM_IMPORTANT_LIST_BEG", 2 },
			new object[] { "ITEM_IMPORTANT", (int)TICKET, "name_ticket", "desc_ticket", 1, 99, 99, 1, 0, 0, 0, 1 },
			new object[] { "ITEM_IMPORTANT", 61000021, "name_coupon", "desc_coupon", 1, 99, 99, 1, 0, 0, 0, 2 }));
		GameDataManager.MapConfig.Build(ParamBin.Make(
			new object[] { "MAP_BASE_LIST_BEG", 1 },
			new object[] { "MAP_BASE", 1010100, "map_town", "", "" }));
		s_shelf = new GameObject("Prefabs");
		s_shelf.SetActive(false);
		Loaded<MenuYesNoWindow>("YesNoWindow");
		MenuCommonAnimation fade = Loaded<MenuTouchWaitWindow>("TouchWaitWindow").Win.AddComponent<MenuCommonAnimation>();
		Wiring.Set(fade, "m_AutoStartOnEnable", false);
		Wiring.Set(fade, "m_PlayList", new[] { MenuCommonAnimation.AnimationType.ExpandFadeIn01, MenuCommonAnimation.AnimationType.ReductionFadeOut01 });
		Loaded<MenuNextIcon>("NextIcon");
		Wiring.Child(Loaded<MenuFairyCoin>("FairyCoin").gameObject, "BuyCoin").AddComponent<BoxCollider>();
		Loaded<MenuItemListProperty>("ItemList", 2);
		TownLotProperty lot = Loaded<TownLotProperty>("TownLot");
		Wiring.Set(lot, "m_ComponentName", "TownLot");
		lot.Objects = new TownLotProperty.LotObjects();
		lot.PartsArray = new GameObject[0];
	}

	static string State(object _screen) { return Wiring.Get<object>(_screen, "m_state").ToString(); }

	/// <summary>The lottery its loader builds, once it shows its top screen.</summary>
	static TownLot Lot(Component _loader)
	{
		TownLot lot = null;
		Assert.True(NetScene.RunUntil(() => (lot = _loader.GetComponentInChildren<TownLot>()) != null && State(lot) == "Top"));
		return lot;
	}

	/// <summary>A tap on a lottery button: the top screen's choice, then the cast on the screen it opens.</summary>
	static void Tap(TownLot _lot, string _select, string _cast)
	{
		Wiring.Call(_lot, "OnButtonClick", new GameObject(_select));
		EngineLoop.Step();
		Wiring.Call(_lot, "OnButtonClick", new GameObject(_cast));
	}

	[Fact]
	public void LotShowsTheServersPrizesRefusesFairyCoinsAndATicketBagsAPrize()
	{
		Run(server => {
			server.Keep("lot_prizes", "{\"" + HERB + "\":3,\"0" + HELM + "\":1}");
			Scene(server);
			PlayDataManager.InventoryStatus.AddItem(TICKET, 1, ADD_ITEM_ATTR_BIT.NONE);
			TownLotLoader loader = new GameObject("TownLotLoader").AddComponent<TownLotLoader>();
			loader.Build(null);
			TownLot lot = Lot(loader);

			// the prize list shows both of the server's prizes, the rarer first
			Wiring.Call(lot, "OnButtonClick", new GameObject("ButtonViewPrize"));
			MenuItemList list = null;
			Assert.True(NetScene.RunUntil(() => (list = Object.FindObjectOfType<MenuItemList>()) != null && list.IsPlaying && !Wiring.Get<bool>(list, "m_is_animating")));
			var shown = new List<uint>();
			foreach (MenuItemList.IconData icon in Wiring.Get<MenuItemList.IconData[]>(list, "m_icon_list")) {
				if (icon.m_item_info != null) {
					shown.Add(icon.m_item_info.item_id);
				}
			}
			Assert.Equal(new[] { HELM, HERB }, shown);
			Wiring.Call(list, "OnButtonClick", new GameObject("btn_cansel"));
			Assert.True(NetScene.RunUntil(() => State(lot) == "Top" && !MenuFade.IsPlaying()));

			// a cast for fairy coins is refused, shown as the server's shortage (system text 32); the coins are kept
			GameDataManager.SystemText.Build(ParamBin.Make(new object[] { "TEXT_INFO", "error_code_system_txt", 32, "Coins short" }));
			PlayDataManager.PlayerData.FairyCoinInfo.free = 30;
			Tap(lot, "ButtonSelect02", "ButtonLot11");
			MenuYesNoWindow ask = null;
			Assert.True(NetScene.RunUntil(() => (ask = Object.FindObjectOfType<MenuYesNoWindow>()) != null && ask.IsShow));
			ask.OnButtonClick(ask.Yes);
			MenuNetErrorMsg error = Wiring.Get<MenuNetErrorMsg>(Object.FindObjectOfType<NetTask>(), "m_ErrMsgWin");
			Assert.True(NetScene.RunUntil(() => error.gameObject.activeSelf));
			Assert.Equal("Coins short", Wiring.Get<UILabel>(error, "m_win_lbl").text);
			Wiring.Call(error, "OnButtonClick");
			MenuTouchWaitWindow refused = null;
			Assert.True(NetScene.RunUntil(() => (refused = Object.FindObjectOfType<MenuTouchWaitWindow>()) != null && refused.IsShow));
			refused.Hide();
			Assert.True(NetScene.RunUntil(() => State(lot) == "Top"));
			Assert.Equal(30, PlayDataManager.PlayerData.FairyCoin);

			// the ticket's cast bags one prize in the count the server holds, and spends the ticket
			var held = new Dictionary<uint, uint> { { HERB, 3 }, { HELM, 1 } };
			var before = new Dictionary<uint, uint> { { HERB, PlayDataManager.InventoryStatus.GetItemNum(HERB) }, { HELM, PlayDataManager.InventoryStatus.GetItemNum(HELM) } };
			uint tickets = PlayDataManager.InventoryStatus.GetItemNum(TICKET);
			Tap(lot, "ButtonSelect00", "ButtonLot00");
			Assert.True(NetScene.RunUntil(() => State(lot) == "Lotting"));
			Assert.Equal(held[lot.LotItemId], lot.LotItemNum);
			Assert.Equal(before[lot.LotItemId] + lot.LotItemNum, PlayDataManager.InventoryStatus.GetItemNum(lot.LotItemId));
			Assert.Equal(tickets - 1, PlayDataManager.InventoryStatus.GetItemNum(TICKET));
		});
	}

	[Fact]
	public void DungeonLotListsAndDrawsTheDungeonsPrizes()
	{
		Run(server => {
			server.Keep("lot_prizes", "{\"" + HELM + "\":1}");
			server.Keep("dungeon_lot_prizes", "{\"" + HERB + "\":2}");
			Scene(server);
			PlayDataManager.InventoryStatus.AddItem(TICKET, 1, ADD_ITEM_ATTR_BIT.NONE);
			DungeonLotLoader loader = new GameObject("DungeonLotLoader").AddComponent<DungeonLotLoader>();
			loader.Build();
			TownLot lot = Lot(loader);
			Assert.Equal(new[] { HERB }, PlayDataManager.PlayerData.LotPrizeInfo.item_id_array);

			uint herbs = PlayDataManager.InventoryStatus.GetItemNum(HERB);
			Tap(lot, "ButtonSelect00", "ButtonLot00");
			Assert.True(NetScene.RunUntil(() => State(lot) == "Lotting"));
			Assert.Equal(herbs + 2, PlayDataManager.InventoryStatus.GetItemNum(HERB));
		});
	}

	// The lottery's prize chest when the chest model the draw names is not in the client's table:
	// no chest shows, and the prize still ends, which the lottery waits on.
	[Fact]
	public void PrizeWhoseChestFailsToLoadStillEnds()
	{
		EngineLoop.Reset();
		if (GameDataManager.Instance == null) {
			new GameDataManager();
		}
		new GameObject("Effects").AddComponent<EffectManager>();
		Prize prize = Prefab.Make<Prize>("Prize");
		prize.PlayTreasure(Prize.TBOX_TYPE.RED, HERB, 1, 0f, 0.5f, 0.1f, false, true);
		Assert.True(EngineLoop.RunUntil(() => prize.IsEnd, 30));
	}

	/// <summary>The client's turtle table: five turtles, the order, its win odds (1) and exacta odds (101).</summary>
	static void Turtles()
	{
		var rows = new List<object[]> { new object[] { "TURTLE_INFO_LIST_BEG", 5 } };
		for (int i = 1; i <= 5; i++) {
			rows.Add(new object[] { "TURTLE_INFO", i, "ttr_name_" + i, "t001", 1, "ttr_pers" });
		}
		rows.Add(new object[] { "ORDER_INFO_LIST_BEG", 1 });
		rows.Add(new object[] { "ORDER_INFO", ORDER, 1, 101, 1 });
		rows.Add(new object[] { "ODDS_INFO_LIST_BEG", 2 });
		foreach (int no in new[] { 1, 101 }) {
			var odds = new List<object> { "ODDS_INFO", no };
			for (int i = 0; i < 20; i++) {
				odds.Add(2.5f);
			}
			rows.Add(odds.ToArray());
		}
		GameDataManager.TurtleRace.Build(ParamBin.Make(rows.ToArray()));
	}

	/// <summary>
	/// The bet screen as its prefab holds it, listing the win bets as its start leaves it: each of
	/// the five turtles at the rate of the order's win odds.
	/// </summary>
	static TownTurtleSelect BetScreen(System.Action<bool> _end)
	{
		GameObject go = new GameObject("TownTurtleSelect");
		go.SetActive(false);
		TownTurtleSelect select = Prefab.Fill(go.AddComponent<TownTurtleSelect>(), 2);
		foreach (string panel in new[] { "m_BetPanel", "m_SelPanel" }) {
			MenuCommonAnimation anim = Wiring.Get<UIPanel>(select, panel).gameObject.AddComponent<MenuCommonAnimation>();
			Wiring.Set(anim, "m_AutoStartOnEnable", false);
			Wiring.Set(anim, "m_PlayList", new[] { MenuCommonAnimation.AnimationType.ExpandFadeIn01, MenuCommonAnimation.AnimationType.ReductionFadeOut01 });
		}
		foreach (string button in new[] { "m_ButtonYes", "m_ButtonNo" }) {
			GameObject label = Wiring.Child(Wiring.Get<GameObject>(select, button), "Label");
			label.AddComponent<UILabel>();
			label.AddComponent<MenuCommonButtonSound>();
		}
		TownTurtleSelect.BetInfo bet = Wiring.Get<TownTurtleSelect.BetInfo>(select, "m_BetWinInfo");
		bet.m_ButtonPlus.gameObject.AddComponent<BoxCollider>();
		bet.m_ButtonMinus.gameObject.AddComponent<BoxCollider>();
		GDSTurtleRace.Odds odds = GameDataManager.TurtleRace.SearchOdds(GameDataManager.TurtleRace.CurrentOrder.odds_single_no);
		Wiring.Set(select, "m_icon_list", System.Array.ConvertAll(GDSTurtleRace.OddsRateBeginIdx, i => new TownTurtleSelect.IconInfo { m_rate = odds.rates[i] }));
		Wiring.Set(select, "m_tch_wait_win", Object.Instantiate(s_shelf.transform.Find("TouchWaitWindow").gameObject).GetComponent<MenuTouchWaitWindow>());
		Wiring.Set(select, "m_finish_dlg", _end);
		go.SetActive(true);
		return select;
	}

	[Fact]
	public void TurtleRaceDrawsTheLineupTakesABetAndPaysAsTheHeldWinnersPlace()
	{
		Run(server => {
			// one exacta pair is held, so the race places 03 first and 01 second
			server.Keep("turtle_races." + ORDER, "{\"turtle_list\":[{\"id\":\"01\",\"condition\":\"good\"},{\"id\":\"02\",\"condition\":\"good\"},"
				+ "{\"id\":\"03\",\"condition\":\"good\"},{\"id\":\"04\",\"condition\":\"good\"},{\"id\":\"05\",\"condition\":\"good\"}],"
				+ "\"odds_s\":{\"01\":\"2.0\",\"02\":\"3.0\",\"03\":\"2.5\",\"04\":\"5.0\",\"05\":\"9.0\"},\"odds_w\":[[\"03\",\"01\",\"8.0\"]]}");
			Scene(server);
			Turtles();
			PlayDataManager.PlayerData.Turtle.Init();
			Net.CommonAction.RequestParam_common_update_field gold = new Net.CommonAction.RequestParam_common_update_field();
			gold.update_field = "gold";
			gold.value = 300;
			Assert.True(NetScene.Run(Net.ActionApi.CommonAction_common_update_field(gold)).success);
			PlayDataManager.PlayerData.Money = 300;
			string held_gold = "players." + libgss.Network.instance.playerId + ".data.GameData.gold";

			// with no bet the race draws its lineup
			TownTurtle turtle = Prefab.Make<TownTurtle>("TownTurtle");
			turtle.Play(1, 1010100);
			Assert.True(NetScene.RunUntil(() => GameDataManager.TurtleRace.CurrentOrder != null));
			Assert.Equal((uint)ORDER, GameDataManager.TurtleRace.CurrentOrder.id);
			Object.Destroy(turtle.gameObject);

			// a win bet of 100 on turtle 3 takes the gold
			bool? ended = null;
			TownTurtleSelect select = BetScreen(x => ended = x);
			Wiring.Call(select, "OnBetClick", Wiring.Child(new GameObject("002"), "Icon"));
			GameObject yes = Wiring.Get<GameObject>(select, "m_ButtonYes");
			Assert.True(NetScene.RunUntil(() => Wiring.Get<object>(select, "m_screen").ToString() == "Bet" && yes.activeSelf));
			Wiring.Call(select, "OnCheckClick", yes);
			MenuTouchWaitWindow placed = Wiring.Get<MenuTouchWaitWindow>(select, "m_tch_wait_win");
			Assert.True(NetScene.RunUntil(() => placed.IsShow));
			placed.Hide();
			Assert.True(NetScene.RunUntil(() => ended != null));
			Assert.True(ended.Value);
			Assert.Equal(200, PlayDataManager.PlayerData.Money);
			Assert.Equal(200, (int)server.Held(held_gold));
			Assert.Equal(3u, PlayDataManager.PlayerData.Turtle.sel_1st_id);

			// a second bet on the race is refused
			var again = new Net.TurtleRaceStoredAction.RequestParam_bet();
			GnUtil.TurtleRaceOrderToBet(ORDER, GDSTurtleRace.OddsType.Single, 1, 0, 100, ref again);
			var refused = Net.ActionApi.TurtleRaceStored_betResponse(NetScene.Run(Net.ActionApi.TurtleRaceStored_bet(again)));
			Assert.False(refused.is_ok);
			Assert.Equal(NetErrorCode.ErrorCode.turtle_race_already_betted, refused.error_code);

			// the next visit takes the result: 03 won, so the bet is paid at 03's held odds of 2.5
			turtle = Prefab.Make<TownTurtle>("TownTurtle");
			turtle.Play(1, 1010100);
			MenuGameDataUtil.TurtleRaceResultInfo result = null;
			Assert.True(NetScene.RunUntil(() => (result = Wiring.Get<MenuGameDataUtil.TurtleRaceResultInfo>(turtle, "m_race_result")) != null));
			Object.Destroy(turtle.gameObject);
			Assert.Equal(new uint[] { 3, 1 }, new[] { result.ret_1st, result.ret_2nd });
			Assert.True(result.IsSuccess(Wiring.Get<GDDPlayerData.TurtleRace>(turtle, "m_base_data")));
			Assert.Equal(250, result.winning_amount);
			Assert.Equal(450, (int)server.Held(held_gold));
			Assert.Equal(1, PlayDataManager.PlayerData.TurtleClearNum);
		});
	}

	/// <summary>The fortune teller's part of a talk at her spot: the fortune asked before her lines.</summary>
	static void Talk(TownPlaza _plaza)
	{
		IEnumerator fortune = (IEnumerator)Wiring.Call(_plaza, "PreMessage", null, true);
		Assert.True(NetScene.RunUntil(() => !fortune.MoveNext()));
	}

	[Fact]
	public void FortuneTellerMakesAStoredMonsterTypeLuckyOnceADay()
	{
		Run(server => {
			server.Keep("fortune_enemy_groups", "[" + (int)GDSCharaConfig.MONSTER_TYPE.DRAGON + "]");
			TitleScreenTests.OpenScene(server);
			GameObject town = new GameObject("TownPlaza");
			town.SetActive(false);      // the plaza's parts, which its frames run, are not built here
			TownPlaza plaza = town.AddComponent<TownPlaza>();
			Wiring.Set(plaza, "m_spot_type", GDSTownConfig.SPOT_TYPE.FORTUNE_TELLING);

			Talk(plaza);
			Assert.True(plaza.IsLuckyMonsterBeginEnable);
			Assert.Equal(GDSCharaConfig.MONSTER_TYPE.DRAGON, PlayDataManager.__FORTUNE_LUCKY_MONSTER);
			Assert.InRange((System.DateTime.Now - PlayDataManager.__FORTUNE_TIME).TotalMinutes, 0, 1);   // lucky for the hour from now

			// within the day the same fortune holds and no new one begins
			Talk(plaza);
			Assert.False(plaza.IsLuckyMonsterBeginEnable);
			Assert.Equal(GDSCharaConfig.MONSTER_TYPE.DRAGON, PlayDataManager.__FORTUNE_LUCKY_MONSTER);
		});
	}
}
