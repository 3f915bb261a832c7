using Crypt;
using Net;
using UnityEngine;
using Xunit;

// Gathering: a spot is struck through the timing gauge, run by the engine stand-in's frames.
public class GatherTests
{
	/// <summary>
	/// The gathering screen around one spot ("t_01"): the manager with its gauge, strike button,
	/// ring, just-hit effect, UI root and menu. The manager is left disabled, so the scene start
	/// (map, encounter from the server, menus) does not run; the strike path does.
	/// </summary>
	static PickingManager Spot(out PickingTimingGuage _gauge)
	{
		EngineLoop.Reset();
		if (GameDataManager.Instance == null) {
			new GameDataManager();
		}
		if (PlayDataManager.Instance == null) {
			new PlayDataManager();
		}
		GameDataManager.SystemText.Build(ParamBin.Make(
			new object[] { "TEXT_INFO", "picking_point_label", 0, "{0} Lv{1}" },
			new object[] { "TEXT_INFO", "picking_point_name", 0, "Tree" },
			new object[] { "TEXT_INFO", "pick_failed_percent", 0, "{0}%" },
			new object[] { "TEXT_INFO", "picking_timing_button_name", 0, "Fell" }));
		new GameObject("Effects").AddComponent<EffectManager>();

		GameObject root = new GameObject("Picking");
		root.SetActive(false);
		PickingManager manager = root.AddComponent<PickingManager>();
		manager.enabled = false;

		GameObject ui = Wiring.Child(root, "UIRoot");
		ui.AddComponent<UIRoot>();
		ui.AddComponent<NGUIUtilScalableUIRoot>();
		GameObject picking = Wiring.Child(root, "picking");
		Wiring.Child(picking, "t_01");
		GameObject nice_parent = Wiring.Child(ui, "nice");
		GameObject nice = Wiring.Child(nice_parent, "PickNiceEffect");
		nice.SetActive(false);
		nice.AddComponent<TweenPosition>().enabled = false;
		Wiring.Child(nice, "sprite").AddComponent<UISprite>();
		GameObject menu = Wiring.Child(ui, "PickingMenu");
		menu.SetActive(false);

		_gauge = GatherScene.Gauge(100f, 300f);
		_gauge.transform.parent = ui.transform;
		PickingCircle[] circles = new PickingCircle[6];
		circles[0] = GatherScene.Circle(ui);

		Wiring.Set(manager, "m_pickingType", PickingManager.PickingType.Cut);
		Wiring.Set(manager, "m_objPicking", picking);
		Wiring.Set(manager, "m_ui_root", ui);
		Wiring.Set(manager, "m_timing_guage", _gauge);
		Wiring.Set(manager, "m_timing_button", GatherScene.Button(ui));
		Wiring.Set(manager, "m_nice_effect", nice.AddComponent<PickNiceEffect>());
		Wiring.Set(manager, "m_picking_menu", menu.AddComponent<PickingMenu>());
		Wiring.Set(manager, "m_pick_circle", circles);
		Wiring.Set(manager, "m_choice_index", 0);
		Wiring.Set(manager, "m_gp_max", new cint(100));
		Wiring.Set(manager, "m_gp", new cint(50));
		root.SetActive(true);
		return manager;
	}

	static void Strike(PickingManager _manager)
	{
		_manager.gameObject.SendMessage("OnButtonPressPicking", new MenuCommonButton.PressInfo { m_is_pressed = true });
		Assert.True(EngineLoop.RunUntil(() => !Wiring.Get<bool>(_manager, "m_is_tool_anime"), 300));
	}

	[Fact]
	public void SpotIsStruckThroughTheTimingGauge()
	{
		PickingTimingGuage gauge;
		PickingManager manager = Spot(out gauge);
		PickTimingButton button = Wiring.Get<PickTimingButton>(manager, "m_timing_button");

		// As the manager does once a spot is chosen: the gauge over the spot, the button under it.
		gauge.Setup(Vector3.zero, 12.0f, (int)PickingManager.PickingType.Cut, 3, 0);
		button.Setup(GameDataManager.SystemText.SearchTextString("picking_timing_button_name", 0));
		Assert.Equal("Tree Lv3", Wiring.Get<UILabelGradation>(gauge, "m_point_lv").text);

		// The arrow waits, then sweeps from the left end; struck at the centre it is a just hit:
		// the spot loses twice the damage, GP heals and the run stays perfect.
		EngineLoop.Run(5);
		Assert.Equal(-100f, GatherScene.ArrowX(gauge));
		Assert.True(EngineLoop.RunUntil(() => Mathf.Abs(GatherScene.ArrowX(gauge)) <= 12f, 100));
		Strike(manager);
		Assert.Equal(80, Wiring.Get<int>(manager, "m_picking_hp"));
		Assert.Equal(60, Wiring.Get<cint>(manager, "m_gp").Value);
		Assert.True(Wiring.Get<bool>(manager, "m_is_perfect"));
		Assert.Equal(300f * 0.8f, Wiring.Get<GameObject>(gauge, "m_hp_guage").transform.localScale.x, 3);

		// Struck away from the centre: one damage, and the run is no longer perfect.
		Assert.True(EngineLoop.RunUntil(() => Mathf.Abs(GatherScene.ArrowX(gauge)) > 60f, 100));
		Strike(manager);
		Assert.Equal(70, Wiring.Get<int>(manager, "m_picking_hp"));
		Assert.False(Wiring.Get<bool>(manager, "m_is_perfect"));
		Assert.Equal(300f * 0.7f, Wiring.Get<GameObject>(gauge, "m_hp_guage").transform.localScale.x, 3);
	}

	// The spot's menu as the manager opens it once the scene has loaded: shown, then handed its
	// start values. Its item table window finishes loading after the menu's first frame; the
	// bottom menu (GP, search, cancel) then opens.
	[Fact]
	public void MenuOpensItsBottomOnceTheItemTableHasLoaded()
	{
		PickingTimingGuage gauge;
		Spot(out gauge);     // the managers and text table of the screen
		GameDataManager.SystemText.Build(ParamBin.Make(
			new object[] { "TEXT_INFO", "picking_skill_name", 0, "Felling" },
			new object[] { "TEXT_INFO", "pick_failed_percent", 0, "{0}%" }));
		GameObject go = new GameObject("PickingMenu");
		go.SetActive(false);
		go.AddComponent<TweenAlpha>();
		PickingMenu menu = Prefab.Fill(go.AddComponent<PickingMenu>());
		GameObject bottom = Wiring.Get<GameObject>(menu, "m_menu_bottom");
		bottom.SetActive(false);
		go.SetActive(true);
		menu.SetMenuStartParam(PickingManager.PickingType.Cut, 50, 100, 4, 10, 20, 30, 120, 3, new uint[0], 5);
		EngineLoop.Step();

		GameObject shelf = new GameObject("Prefabs");
		shelf.SetActive(false);
		GameObject table = Prefab.Loaded(shelf, "ItemTableWindow");
		Prefab.Fill(table.AddComponent<MenuCommonItemTable>());
		table.AddComponent<UIPanel>();
		Assert.True(EngineLoop.RunUntil(() => bottom.activeSelf, 30));
	}

	const uint ORE = 30000101, WOOD = 30000201;
	// The stand-in server's field spot 5 of area 102 (map M01, area A02): a tree holding 2 ore and 1 wood.
	const string SPOT = "{\"M01/A02/5\":{\"gather_cd\":\"50000100\",\"items\":[{\"id\":\"30000101\",\"num\":\"2\"},{\"id\":\"30000201\",\"num\":\"1\"}]}}";

	// Gathering as the field starts it: the dice call reserves the spot's items, and the stroke
	// that exhausts the spot sends the result, whose item the manager puts in the bag.
	[Fact]
	public void SpotWorkedToItsEndPutsTheServersItemInTheBag()
	{
		using (ServerFixture server = new ServerFixture()) {
			server.Keep("gather_spots", SPOT);
			PickingTimingGuage gauge;
			PickingManager manager = Spot(out gauge);
			NetScene.Login(server.Url);
			NetTask tasks = NetScene.Tasks();
			new GameObject("SaveData").AddComponent<SaveData>();
			SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
			new GameObject("SceneManager").AddComponent<SceneManager>().enabled = false;
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 2 },
				new object[] { "ITEM_CONSUME", (int)ORE, "name_ore", "desc_ore", 1, 99, 99, 0, 0, 100, 50, 1, 0 },
				new object[] { "ITEM_CONSUME", (int)WOOD, "name_wood", "desc_wood", 1, 99, 99, 0, 0, 100, 50, 2, 0 }));

			GatherStoredAction.ResponseParam_dice_field_gather dice = null;
			tasks.StartCoroutine(PickingManager.RequestDicePickFieldOnNetwork(102, 5, 1, r => dice = r));
			Assert.True(NetScene.RunUntil(() => dice != null));
			Assert.True(dice.is_ok);
			Assert.Equal(PickingManager.PickingType.Cut, (PickingManager.PickingType)dice.encount_info.picking_type);
			Assert.Equal((int)WOOD, dice.encount_info.item_list.list[1].item_cd);

			// The spot chosen, as the manager's drag does, with one stroke of it left.
			Wiring.Get<System.Collections.Generic.List<GatherStoredAction.UserAction>>(manager, "m_user_action_array").Add(GatherStoredAction.UserAction.Play);
			gauge.Setup(Vector3.zero, 12.0f, (int)PickingManager.PickingType.Cut, 3, 0);
			Wiring.Set(manager, "m_is_picked_circle", new PickingManager.PikingItemResult.RESULT[6]);
			Wiring.Set(manager, "m_picking_hp", 10);
			Assert.True(EngineLoop.RunUntil(() => Mathf.Abs(GatherScene.ArrowX(gauge)) > 60f, 100));
			uint before = PlayDataManager.InventoryStatus.GetItemNum(ORE);
			manager.gameObject.SendMessage("OnButtonPressPicking", new MenuCommonButton.PressInfo { m_is_pressed = true });
			Assert.True(NetScene.RunUntil(() => PlayDataManager.InventoryStatus.GetItemNum(ORE) != before));
			Assert.Equal(before + 2, PlayDataManager.InventoryStatus.GetItemNum(ORE));
		}
	}
}
