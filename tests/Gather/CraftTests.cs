using Net;
using UnityEngine;
using Xunit;

// Crafting: a recipe from the make table sets up the puzzle, whose board matches, clears and
// refills under the engine stand-in's frames.
public class GatherCraftTests
{
	const int RECIPE = 7001;
	const uint TARGET = 20000101, ORE = 30000101, WOOD = 30000201;

	/// <summary>The make table as the game data holds it: one recipe, made by smithing at level 1.</summary>
	static GDSMakeConfig.RecipeInfo ChooseRecipe()
	{
		if (GameDataManager.Instance == null) {
			new GameDataManager();
		}
		GameDataManager.MakeConfig.Build(ParamBin.Make(
			new object[] { "MAKE_RECIPE_LIST_BEG", 1 },
			new object[] { "MAKE_RECIPE", RECIPE, (int)PuzzleManager.MakeType.Smithy, 1, -1, 0, (int)TARGET,
				(int)ORE, 2, (int)WOOD, 1, 0, 0 }));
		return GameDataManager.MakeConfig.SearchRecipe(RECIPE);
	}

	static T Widget<T>(GameObject _parent, string _name) where T : Component
	{
		return Wiring.Child(_parent, _name).AddComponent<T>();
	}

	/// <summary>
	/// The puzzle screen on _root with its gauges, combo counter and panel layers. Its loading
	/// start waits on effect resources that are not there, so the board is driven directly.
	/// </summary>
	static PuzzleManager Screen(GameObject _root)
	{
		if (GameDataManager.Instance == null) {
			new GameDataManager();
		}
		if (PlayDataManager.Instance == null) {
			new PlayDataManager();
		}
		// The player has 500 CP for the run.
		PlayDataManager.PlayerData.PlayerStatus.BaseCreateStatus[(int)GDSCharaParam.CREATE_STATUS.CP] = 500;
		_root.SetActive(false);
		new GameObject("Effects").AddComponent<EffectManager>();
		PuzzleManager pzl = _root.AddComponent<PuzzleManager>();
		GameObject panels_m = Wiring.Child(_root, "Panels_M");
		PuzzleCombo combo = Widget<PuzzleCombo>(_root, "Combo");
		Wiring.Set(combo, "m_puzzle_manager", pzl);
		foreach (string name in new[] { "QUALITY_GAUGE", "QUALITY_GAUGE2" }) {
			Wiring.Set(pzl, name, Widget<UISprite>(_root, name));
		}
		foreach (string name in new[] { "CLR_TWEEN_CP_NUM", "CLR_TWEEN_CP_BAR", "CLR_TWEEN_TIME", "CLR_TWEEN_PUZZLE_WIN", "CLR_TWEEN_QUALITY_GAUGE", "CLR_TWEEN_QUALITY_GAUGE2" }) {
			GameObject tinted = Wiring.Child(_root, name);
			tinted.AddComponent<UISprite>();
			Wiring.Set(pzl, name, tinted.AddComponent<TweenColor>());
		}
		Wiring.Set(pzl, "CP_GAUGE", Widget<UISlider>(_root, "CP_GAUGE"));
		Wiring.Set(pzl, "CP_NUM", Widget<UILabelGradation>(_root, "CP_NUM"));
		Wiring.Set(pzl, "LIMIT_COUNT", Widget<UILabelGradation>(_root, "LIMIT_COUNT"));
		UITextureMultiScroll making_gauge = Widget<UITextureMultiScroll>(_root, "MAKING_ICON_GAUGE");
		making_gauge.mainTexture = new Texture2D(64, 64);
		Wiring.Set(making_gauge, "m_TextureAdd", new Texture2D(64, 64));
		Wiring.Set(pzl, "MAKING_ICON_GAUGE", making_gauge);
		Wiring.Set(pzl, "MATERIAL_ICON_U", new UISprite[3]);
		Wiring.Set(pzl, "MATERIAL_REST_NUM", new UILabelGradation[3]);
		Wiring.Set(pzl, "OBJ_COMBO", combo);
		Wiring.Set(pzl, "OBJ_PANELS_M", panels_m);
		Wiring.Set(pzl, "OBJ_PANELS_F", Wiring.Child(_root, "Panels_F"));
		Wiring.Set(pzl, "OBJ_MAKING", Wiring.Child(_root, "Making"));
		Wiring.Set(pzl, "ATLAS_NORMAL", Widget<UIAtlas>(_root, "Atlas"));
		Wiring.Set(pzl, "ATLAS_NORMAL_COMP", Widget<UIAtlas>(_root, "AtlasComp"));
		Wiring.Set(pzl, "ICON_MANAGER", Widget<TextureMergeSystem>(_root, "Icons"));
		_root.SetActive(true);
		return pzl;
	}

	/// <summary>The screen with the run set up as the material menu hands it over: the make type, then the used items and target; and its board.</summary>
	static PuzzleManager Puzzle(MenuMake.UseItemInfo[] _use, int _use_num, uint _target)
	{
		PuzzleManager pzl = Screen(new GameObject("Puzzle"));
		pzl.PuzzleMakeType = PuzzleManager.MakeType.Smithy;
		pzl.CreateMode = MenuMake.MakeSubMenu.Make;
		pzl.RecipeID = RECIPE;
		pzl.CpConsume = 10;
		pzl.Setup(_use, _use_num, _target, 0, 0);
		Board(pzl);
		return pzl;
	}

	/// <summary>The board's 49 panels made from the panel prefab as the screen's start does.</summary>
	static void Board(PuzzleManager _pzl)
	{
		GameObject root = _pzl.gameObject, panels_m = Wiring.Get<GameObject>(_pzl, "OBJ_PANELS_M");
		GameObject prefab = new GameObject("Panel");
		prefab.SetActive(false);
		prefab.AddComponent<UISprite>();
		prefab.AddComponent<TweenColor>();
		prefab.AddComponent<TweenPosition>().enabled = false;
		prefab.AddComponent<TweenScale>().enabled = false;
		prefab.AddComponent<PuzzlePanel>();
		GameObject stars = Wiring.Child(root, "Stars");
		GameObject[] star = new GameObject[3];
		for (int i = 0; i < 3; i++) {
			star[i] = Wiring.Child(stars, "Star" + i);
			star[i].SetActive(false);
		}
		Wiring.Set(_pzl, "m_eff_material", star);
		Wiring.Set(_pzl, "m_atlas_item_mtr", new UIAtlas[3]);
		PuzzlePanel[] panel = new PuzzlePanel[PuzzleManager.PANEL_NUM];
		PuzzleEffectDisappear[] disappear = new PuzzleEffectDisappear[PuzzleManager.PANEL_NUM];
		for (int i = 0; i < PuzzleManager.PANEL_NUM; i++) {
			GameObject eff = new GameObject("Disappear");
			eff.SetActive(false);
			disappear[i] = eff.AddComponent<PuzzleEffectDisappear>();
			Wiring.Set(disappear[i], "m_sprite_panel", Widget<UISprite>(eff, "sprite"));
			Wiring.Set(disappear[i], "m_obj_panel", Wiring.Child(eff, "panel"));
			disappear[i].Setup(i, root, Wiring.Get<UIAtlas>(_pzl, "ATLAS_NORMAL"));
			GameObject obj = Object.Instantiate(prefab);
			obj.SetActive(true);
			panel[i] = obj.GetComponent<PuzzlePanel>();
			panel[i].Setup(i, _pzl, panels_m, disappear[i], Wiring.Get<UIAtlas>(_pzl, "ATLAS_NORMAL"));
		}
		Wiring.Set(_pzl, "m_panel", panel);
		Wiring.Set(_pzl, "m_disappear_effect", disappear);
	}

	static string State(PuzzleManager _pzl)
	{
		return Wiring.Get<object>(_pzl, "m_state").ToString();
	}

	[Fact]
	public void RecipeSetsUpThePuzzleAndAMatchedLineIsClearedAndRefilled()
	{
		EngineLoop.Reset();
		Random.InitState(5);
		GDSMakeConfig.RecipeInfo recipe = ChooseRecipe();
		Assert.Equal(TARGET, recipe.target_id);
		Assert.Equal(PuzzleManager.MakeType.Smithy, recipe.make_condition[0].type);

		// The recipe's two materials share the run's six material panels, three each.
		MenuMake.UseItemInfo[] use = new MenuMake.UseItemInfo[3];
		for (int i = 0; i < 2; i++) {
			use[i].m_item_id = recipe.material_info[i].item_id;
		}
		PuzzleManager pzl = Puzzle(use, 2, recipe.target_id);
		Assert.Equal(500, pzl.m_cp_cur);
		PuzzleManager.MATERIAL_INFO[] info = Wiring.Get<PuzzleManager.MATERIAL_INFO[]>(pzl, "m_material_info");
		Assert.Equal(3, info[0].m_rest);
		Assert.Equal(3, info[1].m_rest);
		Assert.Equal(ORE, info[0].m_item_id);
		Assert.Equal(WOOD, info[1].m_item_id);

		// A board with no line but one: colour (column + 2 * row) % 5, and colour 4 across the
		// first three panels of the top row. The panels have just settled, as after a fill.
		PuzzlePanel[] panel = Wiring.Get<PuzzlePanel[]>(pzl, "m_panel");
		for (int i = 0; i < PuzzleManager.PANEL_NUM; i++) {
			panel[i].m_clr_type = (sbyte)((i % 7 + 2 * (i / 7)) % 5);
		}
		panel[0].m_clr_type = panel[1].m_clr_type = panel[2].m_clr_type = 4;
		Wiring.Set(pzl, "m_state", PuzzleManager.PZL_STATE.FILL);

		EngineLoop.Step();
		Assert.Equal("DELETE", State(pzl));
		Assert.Contains(panel[1].m_state, new[] { PuzzleManager.PNL_STATE.DELETE_RSV, PuzzleManager.PNL_STATE.DELETING });
		Assert.True(Wiring.Get<int>(pzl, "m_score") >= 100);

		// The three panels disappear, new ones fall into the top row, and play returns to the
		// player once no further line has formed.
		Assert.True(EngineLoop.RunUntil(() => State(pzl) == "FREE", 600));
		for (int i = 0; i < PuzzleManager.PANEL_NUM; i++) {
			Assert.Equal(PuzzleManager.PNL_STATE.FREE, panel[i].m_state);
			Assert.True(panel[i].m_clr_type >= 0);
		}
		Assert.True(Wiring.Get<UISprite>(pzl, "QUALITY_GAUGE").fillAmount > 0f);
	}

	/// <summary>The run as the board leaves it idle, with both materials' panels all collected or not.</summary>
	static PuzzleManager IdleRun(bool _materials_collected, int _quality)
	{
		EngineLoop.Reset();
		MenuMake.UseItemInfo[] use = new MenuMake.UseItemInfo[3];
		use[0].m_item_id = ORE;
		use[1].m_item_id = WOOD;
		use[0].m_material_use_num = new[] { 2, 0, 0 };
		use[1].m_material_use_num = new[] { 1, 0, 0 };
		return Idle(Puzzle(use, 2, TARGET), _materials_collected, _quality);
	}

	/// <summary>The run left idle, with every material's panels collected or not.</summary>
	static PuzzleManager Idle(PuzzleManager _pzl, bool _materials_collected, int _quality)
	{
		PuzzlePanel[] panel = Wiring.Get<PuzzlePanel[]>(_pzl, "m_panel");
		for (int i = 0; i < PuzzleManager.PANEL_NUM; i++) {
			panel[i].m_clr_type = (sbyte)((i % 7 + 2 * (i / 7)) % 5);
		}
		PuzzleManager.MATERIAL_INFO[] info = Wiring.Get<PuzzleManager.MATERIAL_INFO[]>(_pzl, "m_material_info");
		for (int i = 0; _materials_collected && i < info.Length; i++) {
			info[i].m_rest = info[i].m_stock = 0;
		}
		_pzl.AddScore(_quality);
		Wiring.Set(_pzl, "m_state", PuzzleManager.PZL_STATE.FREE);
		return _pzl;
	}

	[Fact]
	public void TimeUpWithEveryMaterialCollectedSucceedsRankedByQuality()
	{
		// Without a rare rank the gauges are 50000 each: 60000 fills the first, a great success.
		PuzzleManager pzl = IdleRun(true, 60000);
		EngineLoop.Step();
		// Every material is collected with time left: the materials-complete notice shows, then
		// play returns to the board.
		Assert.Equal("MATERIAL_COMP", State(pzl));
		Assert.True(EngineLoop.RunUntil(() => State(pzl) == "FREE", 60));
		pzl.m_time_cur = 0f;
		EngineLoop.Step();
		Assert.Equal("END_SUCCESS", State(pzl));
		Assert.Equal(1, Wiring.Get<int>(pzl, "m_success_rank"));
	}

	/// <summary>The make menu with its submenus and status panel (four make types), started and then hidden as the puzzle's start leaves it.</summary>
	static MenuMake Menu()
	{
		Prefab.Make<NoticeBanner>("NoticeBanner");
		GameObject go = new GameObject("MainMenuMake");
		go.SetActive(false);
		MenuMake menu = go.AddComponent<MenuMake>();
		Wiring.Set(menu, "m_root", new MenuMake_SubBase[(int)MenuMake.MakeSubMenu.Num]);
		MenuMake_Common common = Wiring.Child(go, "Common").AddComponent<MenuMake_Common>();
		Wiring.Set(common, "m_title", new GameObject[(int)MenuMake.MakeSubMenu.Num]);
		Wiring.Set(common, "m_icon_bg", new GameObject[4]);
		Wiring.Set(common, "m_icon", new UISprite[4]);
		Wiring.Set(common, "m_level_label", new UILabel[4]);
		Wiring.Set(common, "m_level_num", new UILabel[4]);
		Wiring.Set(menu, "m_common", Prefab.Fill(common, 2));
		Prefab.Fill(menu, 2);
		go.SetActive(true);
		EngineLoop.Step();
		go.SetActive(false);
		return menu;
	}

	/// <summary>
	/// The puzzle's success step: SendSuccess accepted by the server, then UpdateInventoryOnSuccess
	/// with its answer.
	/// </summary>
	static void SendSuccess(PuzzleManager _pzl)
	{
		bool? sent = null;
		object answer = null;
		System.Action<bool, object> on_end = (ok, res) => { sent = ok; answer = res; };
		_pzl.StartCoroutine((System.Collections.IEnumerator)Wiring.Call(_pzl, "SendSuccess", ProductionStoredAction.Roulette.None, on_end));
		Assert.True(NetScene.RunUntil(() => sent != null));
		Assert.True(sent.Value);
		Wiring.Call(_pzl, "UpdateInventoryOnSuccess", answer);
	}

	// Crafting against the stand-in server: the make menu's recipe list names the recipe, and the
	// run that succeeds sends its product; the puzzle's end then puts the made item in the bag
	// (its own two steps, which the end's result windows wrap, are called here), and its end step
	// saves, hands back to the make menu and closes the puzzle.
	[Fact]
	public void RecipeFromTheServersListIsMadeIntoTheBag()
	{
		using (ServerFixture server = new ServerFixture()) {
			server.Keep("recipes", "{\"7001\":{\"result_item\":{\"id\":20000101,\"effect_num\":1}}}");
			PuzzleManager pzl = IdleRun(true, 60000);
			NetScene.Login(server.Url);
			NetScene.Tasks();
			new GameObject("SaveData").AddComponent<SaveData>();
			SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
				new object[] { "ITEM_CONSUME", (int)TARGET, "name_potion", "desc_potion", 1, 99, 99, 0, 0, 100, 50, 1, 0 }));
			ProductionStoredAction.ResponseParam_recipe_list list = ActionApi.ProductionStored_recipe_listResponse(
				NetScene.Run(ActionApi.ProductionStored_recipe_list(new ProductionStoredAction.RequestParam_recipe_list())));
			Assert.Equal(new[] { RECIPE }, list.recipe_cd_list);
			Assert.Equal(TARGET, ChooseRecipe().target_id);

			// The materials-complete notice the frames above brought up has closed.
			Assert.True(EngineLoop.RunUntil(() => State(pzl) == "FREE", 60));
			pzl.m_time_cur = 0f;
			EngineLoop.Step();
			Assert.Equal("END_SUCCESS", State(pzl));
			uint before = PlayDataManager.InventoryStatus.GetItemNum(TARGET);
			SendSuccess(pzl);
			Assert.Equal(before + 1, PlayDataManager.InventoryStatus.GetItemNum(TARGET));

			MenuMake menu = Menu();
			pzl.MenuMake = menu;
			GameObject root = pzl.transform.root.gameObject;
			SaveData.EnableSave();
			SaveData.Clear(SaveData.SaveType.Common);
			pzl.EndMakePuzzle(PuzzleManager.Result.Success);
			Assert.True(NetScene.RunUntil(() => root == null));
			Assert.True(menu.gameObject.activeSelf);
			Assert.Equal(PlayDataManager.SAVE_VERSION, SaveData.LoadValueString("[SaveVersion]"));
			SaveData.Clear(SaveData.SaveType.Common, true);  // later tests start with no game saved
			UILabel cp = Wiring.Get<UILabel>(Wiring.Get<MenuMake_Common>(menu, "m_common"), "m_cp_cur");
			Assert.True(NetScene.RunUntil(() => cp.text == PlayDataManager.PlayerData.PlayerStatus.MaxCp.ToString()));
		}
	}

	// Composition (and inheritance) against the stand-in server: the make menu's composition page
	// starts the puzzle on two swords the server holds and a powder, and the run that succeeds
	// (great, so the sword's bonus roulette is asked for first) sends the composition; its end
	// steps are called as for a recipe above. The added sword and the powder leave the bag and
	// the added sword the server's list; the base sword stays under its own id.
	[Theory]
	[InlineData(MenuMake.MakeSubMenu.Compo)]
	[InlineData(MenuMake.MakeSubMenu.Marge)]
	public void ComposingHeldWeaponsTakesTheAddedOneAndThePowder(MenuMake.MakeSubMenu _sub)
	{
		const uint SWORD = 40300123, POWDER = 30600011;
		using (ServerFixture server = new ServerFixture()) {
			EngineLoop.Reset();
			NetScene.Login(server.Url);
			NetScene.Tasks();
			string held = "players." + libgss.Network.instance.playerId + ".data.GameData.common_item.pouch.equipment";
			string[] ids = { System.Guid.NewGuid().ToString(), System.Guid.NewGuid().ToString() };    // the base and the added sword
			server.Keep(held, "[{\"equip_cd\":" + SWORD + ",\"id\":\"" + ids[0] + "\"},{\"equip_cd\":" + SWORD + ",\"id\":\"" + ids[1] + "\"}]");
			server.Keep("roulettes." + SWORD, "{\"effect_type\":[3],\"effect_num\":[5],\"percentage\":[100]}");
			new GameObject("SaveData").AddComponent<SaveData>();
			SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
			PlayDataManager.DeleteInstance();     // a fresh bag
			GameObject shelf = new GameObject("Shelf");
			shelf.SetActive(false);
			Screen(Prefab.Loaded(shelf, "MainMenuMakePuzzle"));    // the puzzle screen the make menu loads
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
				new object[] { "ITEM_CONSUME", (int)POWDER, "name_powder", "desc_powder", 1, 99, 99, 0, 0, 100, 50, 1, 0 },
				new object[] { "ITEM_EQUIP_LIST_BEG", 1 },
				new object[] { "ITEM_EQUIP", (int)SWORD, "name_sword", "desc_sword", 1, 99, 1, 1, 0, 100, 50, 1,
					"sword", 0, 7, 0, 0, 0, 0, 0, 0, 100, 0, 0, 0, 0, 0, 0 },
				new object[] { "ITEM_EQUIP_EFFECT", 2, (int)PuzzleManager.MakeType.Smithy, 0, 0, 0, 0 }));

			// The page holds the chosen swords by their own ids, and the powder as it sets it up.
			MenuMake.UseItemInfo[] use = new MenuMake.UseItemInfo[3];
			for (int i = 0; i < 2; i++) {
				use[i].m_equip_data = PlayDataManager.InventoryStatus.GetEquipData(PlayDataManager.InventoryStatus.AddItem(SWORD)[0]);
				use[i].m_item_id = SWORD;
				use[i].m_srv_id = use[i].m_equip_data.srv_id = ids[i];
			}
			PlayDataManager.InventoryStatus.AddItem(POWDER);
			use[2].m_item_id = POWDER;
			use[2].m_material_use_num = new[] { 1, 0, 0 };
			MenuMake menu = Menu();
			menu.gameObject.SetActive(true);
			menu.ChangeCommon((int)_sub);
			MenuMake_Compo page = Prefab.Make<MenuMake_Compo>("MakeCompo");
			Wiring.Set(page, "m_cur_menu", _sub);
			Wiring.Set(page, "m_use_item_info", use);

			// The puzzle start dialog's yes.
			Wiring.Call(page, "ResumeMenu", null, null, null, new object[] { "PuzzleStart", true });
			PuzzleManager pzl = null;
			Assert.True(NetScene.RunUntil(() => (pzl = Object.FindObjectOfType<PuzzleManager>()) != null));
			Assert.Equal(_sub, pzl.CreateMode);
			Board(pzl);
			Idle(pzl, true, 120000).m_time_cur = 0f;
			EngineLoop.Step();
			Assert.Equal("END_SUCCESS", State(pzl));

			ProductionStoredAction.RouletteInfo? roulette = null;
			System.Action<bool, ProductionStoredAction.RouletteInfo> on_roulette = (ok, info) => roulette = info;
			pzl.StartCoroutine((System.Collections.IEnumerator)Wiring.Call(pzl, "ReceiveRoulette", on_roulette));
			Assert.True(NetScene.RunUntil(() => roulette != null));
			Assert.Equal(new[] { 3 }, roulette.Value.effect_type);
			SendSuccess(pzl);
			GameObject root = pzl.transform.root.gameObject;
			pzl.EndMakePuzzle(PuzzleManager.Result.Success);
			Assert.True(NetScene.RunUntil(() => root == null));

			Assert.Equal(0u, PlayDataManager.InventoryStatus.GetItemNum(POWDER));
			INVENTORY_HANDLE[] swords = PlayDataManager.InventoryStatus.SearchHandle(SWORD);
			Assert.Single(swords);
			Assert.Equal(ids[0], PlayDataManager.InventoryStatus.GetEquipData(swords[0]).srv_id);
			LitJson.JsonData kept = server.Held(held);
			Assert.Equal(1, kept.Count);
			Assert.Equal(ids[0], (string)kept[0]["id"]);
		}
	}

	// The make menu's recipe list from the server: a key-item recipe the client's make table does
	// not hold is left out of the list, which is built (here empty) instead of breaking off.
	[Fact]
	public void RecipeListLeavesOutAKeyItemRecipeTheMakeTableLacks()
	{
		const int KEY_RECIPE = 260000001;    // a key-item recipe, in no make table
		using (ServerFixture server = new ServerFixture()) {
			EngineLoop.Reset();
			server.Keep("recipes", "{\"" + KEY_RECIPE + "\":{\"result_item\":{\"id\":20000101,\"effect_num\":1}}}");
			NetScene.Login(server.Url);
			NetScene.Tasks();
			new GameObject("SaveData").AddComponent<SaveData>();
			SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
			ChooseRecipe();
			if (PlayDataManager.Instance == null) {
				new PlayDataManager();
			}
			MenuMake menu = Menu();
			menu.gameObject.SetActive(true);
			GameObject go = new GameObject("MakeRecipe");
			go.SetActive(false);
			MenuMake_SubMake page = Prefab.Fill(go.AddComponent<MenuMake_SubMake>(), 1);
			Wiring.Set(page, "m_manager", menu);
			go.SetActive(true);
			EngineLoop.Step();                   // its start hides it until the menu opens it

			Wiring.Call(page, "BuildMenu", go, null, null, new object[] { (int)MenuMake.MakeSubMenu.Make });
			GameObject nodata = Wiring.Get<GameObject>(page, "m_label_nodata");
			nodata.SetActive(false);
			Assert.True(NetScene.RunUntil(() => nodata.activeSelf));
			Assert.Equal(new[] { KEY_RECIPE }, Wiring.Get<int[]>(page, "m_recipe_id_list"));
		}
	}

	[Fact]
	public void RunningOutOfCpWithMaterialsMissingFails()
	{
		PuzzleManager pzl = IdleRun(false, 60000);
		pzl.m_cp_cur = 0;
		EngineLoop.Step();
		Assert.Equal("END_FAIL", State(pzl));
		Assert.Equal(-1, Wiring.Get<int>(pzl, "m_success_rank"));
	}

	[Fact]
	public void ComboGrowsWithinItsWindowAndRestartsAfterIt()
	{
		EngineLoop.Reset();
		MenuMake.UseItemInfo[] use = new MenuMake.UseItemInfo[3];
		use[0].m_item_id = ORE;
		PuzzleCombo combo = Wiring.Get<PuzzleCombo>(Puzzle(use, 1, TARGET), "OBJ_COMBO");
		Assert.Equal(0, combo.Add());
		EngineLoop.Run(30);
		Assert.Equal(1, combo.Add());
		EngineLoop.Run((int)(PuzzleManager.TIME_COMBO / Time.fixedDeltaTime) + 2);
		Assert.Equal(0, combo.Add());
	}

	[Fact]
	public void RecipeRowTooShortIsRefusedAndTheRestIsRead()
	{
		GDSMakeConfig table = new GDSMakeConfig();
		table.Build(ParamBin.Make(
			new object[] { "MAKE_RECIPE_LIST_BEG", 3 },
			new object[] { "MAKE_RECIPE", 1, 0, 1, -1, 0, 100, 200, 1, 0, 0, 0, 0 },
			new object[] { "MAKE_RECIPE", 2, 0, 1, -1, 0, 101, 201, 1, 0, 0 },
			new object[] { "MAKE_RECIPE", 3, 0, 1, -1, 0, 102, 202, 1, 0, 0, 0, 0 }));
		Assert.True(table.IsBuilt);
		Assert.Equal(100u, table.SearchRecipe(1).target_id);
		Assert.Null(table.SearchRecipe(2));
		Assert.Equal(202u, table.SearchRecipe(3).material_info[0].item_id);
	}
}
