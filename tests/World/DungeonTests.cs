using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The dungeon: a floor laid out by RandomDungeonGenerator and a course walked through DungeonState;
// the dungeon screen's rank and course choices read from the stand-in server.
[Collection("EngineLoop")]
public class DungeonTests
{
	// The dungeon status the play data keeps; no tutorial is running.
	class Status : IGDDDungeonStatus
	{
		public GameDataCommon.PickingType[] GetEnablePickingType() { return new GameDataCommon.PickingType[0]; }
		public bool IsEnablePicking() { return false; }
		public uint PopupGatherNum { get; set; }
		public DungeonState CurrentDungeonState { get; set; }
		public uint ContinueDungeonId { get; set; }
		public DungeonState.Screen CurrentScreen { get; set; }
		public byte CurrentRankId { get; set; }
		public byte CurrentCourseId { get; set; }
		public byte CurrentPointId { get; set; }
		public GameDataCommon.PickingType PopupGatherType { get; set; }
		public DungeonHauntClearInfo GetDungeonHauntClearInfo(uint _area_id, byte _stone_lv) { return null; }
		public bool IsProgressingTutorial() { return false; }
		public bool IsProgressingTutorial_1() { return false; }
		public bool IsProgressingTutorial_2() { return false; }
		public bool IsVronTutorial() { return false; }
	}

	// Parts named as the dungeon creator names its sprites: rooms open every way, passes straight.
	static RandomDungeonGenerator.INPUT Input(int _seed)
	{
		var parts = new List<RandomDungeonGenerator.IN_PART>();
		for (int i = 0; i < 4; i++)
		{
			parts.Add(new RandomDungeonGenerator.IN_PART { m_id = "d_r_" + i, m_width = 96, m_height = 96, m_dir_bit = 510, m_cateogry = RandomDungeonGenerator.PART_CATEGORY.ROOM });
			parts.Add(new RandomDungeonGenerator.IN_PART { m_id = "d_p_" + i, m_width = 48, m_height = 48, m_dir_bit = 180, m_cateogry = RandomDungeonGenerator.PART_CATEGORY.PASS });
		}
		parts.Add(new RandomDungeonGenerator.IN_PART { m_id = "d_b_0", m_width = 128, m_height = 128, m_dir_bit = 510, m_cateogry = RandomDungeonGenerator.PART_CATEGORY.BOSS });
		return new RandomDungeonGenerator.INPUT { m_part = parts, m_region_width = 640, m_region_height = 576, m_room_count = 4, m_random_seed = _seed };
	}

	[Fact]
	public void GeneratedFloorChainsRoomsThroughPassesToTheBoss()
	{
		var output = new RandomDungeonGenerator.OUTPUT();
		Assert.True(RandomDungeonGenerator.Generate(Input(1234), ref output));
		Assert.True(output.m_is_success);

		var parts = output.m_out_part;
		Assert.Equal(7, parts.Length);
		for (int i = 0; i < parts.Length; i++)
		{
			var want = i == parts.Length - 1 ? RandomDungeonGenerator.PART_CATEGORY.BOSS
				: i % 2 == 0 ? RandomDungeonGenerator.PART_CATEGORY.ROOM : RandomDungeonGenerator.PART_CATEGORY.PASS;
			Assert.Equal(want, parts[i].m_cateogry);
			// each part is entered from the side the previous one left by
			if (i > 0) Assert.Equal((RandomDungeonGenerator.DIR)(RandomDungeonGenerator.DIR.NUM - parts[i - 1].m_out_dir), parts[i].m_in_dir);
		}
		Assert.Equal(new[] { "0>2 via 1", "2>4 via 3", "4>6 via 5" },
			output.m_out_path.Select(p => p.m_from_id + ">" + p.m_to_id + " via " + p.m_route_id));
		// the laid-out floor sits inside the region
		Assert.True(output.m_pos_l >= 0 && output.m_pos_r <= 640 && output.m_pos_t >= 0 && output.m_pos_b <= 576);
	}

	[Fact]
	public void SameSeedGivesTheSameFloor()
	{
		var a = new RandomDungeonGenerator.OUTPUT();
		var b = new RandomDungeonGenerator.OUTPUT();
		RandomDungeonGenerator.Generate(Input(99), ref a);
		RandomDungeonGenerator.Generate(Input(99), ref b);
		Assert.Equal(a.m_out_part.Select(p => p.m_tex_name + p.m_pos_x + "," + p.m_pos_y),
			b.m_out_part.Select(p => p.m_tex_name + p.m_pos_x + "," + p.m_pos_y));
		// no room or pass is used twice in a normal area
		var used = a.m_out_part.Select(p => p.m_tex_name).ToList();
		Assert.Equal(used.Count, used.Distinct().Count());
	}

	[Fact]
	public void CourseRunsFromAnEmptyStartToTheBoss()
	{
		GameDataCommon.DungeonStatus = new Status();
		var state = new DungeonState();
		state.SetupHaunt(777);

		DungeonState.Course course = state.CurrentCourse;
		Assert.Equal(DungeonCourseType.Boss, course.CourseType);
		Assert.Same(course.PointList[0], course.CurrentPoint);
		Assert.Equal(DungeonEncountType.None, course.CurrentPoint.Encount);
		Assert.True(course.CurrentPoint.IsEncountOpened);

		int steps = 0;
		DungeonState.Point next;
		while ((next = course.SearchNextPoint(course.CurrentPointId)) != null)
		{
			course.CurrentPointId = next.Id;
			steps++;
		}
		Assert.Equal(course.PointList.Length - 1, steps);
		Assert.True(course.PointList.Length >= 4);
		Assert.Equal(DungeonEncountType.BossEncount, course.CurrentPoint.Encount);

		// stepping back clears the point's progress and returns to the one before
		course.RevertPrevPoint();
		Assert.Equal(course.PointList[course.PointList.Length - 2].Id, course.CurrentPointId);
	}

	[Fact]
	public void ARanksClearedBossCourseIsNotDealtToAnotherCourse()
	{
		var rank = new DungeonState.Rank { Id = 1 };
		rank.CourseList = new[] { new DungeonState.Course(), new DungeonState.Course(), new DungeonState.Course() };
		foreach (DungeonState.Course c in rank.CourseList) {
			c.CourseType = DungeonCourseType.Normal;
			c.IsCleared = false;
		}
		rank.CourseList[0].CourseType = DungeonCourseType.Boss;     // the boss course walked to its end
		rank.CourseList[0].IsCleared = true;
		rank.RankSeed = 5;
		rank.ShuffleCourseType();
		Assert.Equal(DungeonCourseType.Boss, rank.CourseList[0].CourseType);
		Assert.Equal(new[] { DungeonCourseType.Gold, DungeonCourseType.Normal }, rank.CourseList.Skip(1).Select(c => c.CourseType).OrderByDescending(t => t).ToArray());
	}

	static sbyte[] Encounts(DungeonState.Point _point)
	{
		var list = new sbyte[_point.EncountList.Length];
		_point.EncountList.CopyTo(list);
		return list;
	}

	[Fact]
	public void PointEncountersFollowTheirSeedAndBranch()
	{
		var point = new DungeonState.Point();
		point.Branches = DungeonBranches.Begin;
		point.ResetEncount(42, DungeonEncountType.TrapEncount, DungeonEncountType.MineEncount);
		var first = Encounts(point);
		point.ResetEncount(42, DungeonEncountType.TrapEncount, DungeonEncountType.MineEncount);
		Assert.Equal(first, Encounts(point));

		// a branch start gets two battles, the list is sorted and each extra type comes at most once
		Assert.Equal(2, first.Count(e => e == (sbyte)DungeonEncountType.BattleEncount));
		Assert.Equal(first.OrderBy(e => e).ToArray(), first);
		Assert.Equal(first.Length, first.Distinct().Count() + 1);
		Assert.Equal(2, point.FloorNum);

		// a boss point keeps one boss per battle slot
		point.SetBossEncount();
		Assert.Equal(new sbyte[] { (sbyte)DungeonEncountType.BossEncount, (sbyte)DungeonEncountType.BossEncount }, Encounts(point));
	}

	const uint DUNGEON = 1021300;       // M01/A02/D03
	static MenuNetErrorMsg s_error;     // the network's error window, which going back to the title opens

	static readonly Vector3[] DOORS = { Vector3.zero, Vector3.right, Vector3.left, Vector3.forward };     // the base map's door points

	/// <summary>
	/// The dungeon screen as the field leaves it: the player logged in to _server, which holds rank 1
	/// of the dungeon as its data does, the menu prefabs its start makes and the assets its load
	/// reads, the screen on the rank choice, and its load run by the dungeon's scene state.
	/// </summary>
	static DungeonScript OpenDungeon(ServerFixture _server)
	{
		_server.Keep("dungeon_ranks", "{\"M01/A02/D03\":{\"ranks\":[{\"dungeon_rank_cd\":\"R01\"}]}}");
		EngineLoop.Reset();
		if (GameDataManager.Instance == null) {
			new GameDataManager();
		}
		if (PlayDataManager.Instance == null) {
			new PlayDataManager();
		}
		NetScene.Login(_server.Url);
		s_error = Wiring.Get<MenuNetErrorMsg>(NetScene.Tasks(), "m_ErrMsgWin");
		GameManager gm = FieldTests.MainScene();
		Wiring.Set(gm, "m_NetLoading", Wiring.Child(gm.gameObject, "NetLoading"));
		GameDataManager.SystemText.Build(ParamBin.Make(new object[] { "TEXT_INFO", "sys_dec_stamina", 0, "-<STAMINA>" }, new object[] { "TEXT_INFO", "map_d01021300", 0, "Cave" }));
		new GameObject("SceneState_MainScene").AddComponent<SceneState_MainScene>().enabled = false;     // started from the game, not on its own
		GameDataManager.DungeonConfig.Build(ParamBin.Make(
			new object[] { "DUNGEON_INFO", "md00010", "db", "da", 0 },
			new object[] { "RANK_INFO_LIST_BEG", 1 },
			new object[] { "RANK_INFO", 1, 0, 0, "", "", 0 }));
		GameDataManager.MapConfig.Build(ParamBin.Make(          // the dungeon's pictures: its courses "course1"
			new object[] { "MAP_FILE_LIST_BEG", 1 },
			new object[] { "MAP_FILE", 1, "dug001", "", "", "", "course" },
			new object[] { "MAP_BASE_LIST_BEG", 1 },
			new object[] { "MAP_BASE", (int)DUNGEON, "", "", "" },
			new object[] { "MAP_BASE_REF_FILE", 0 }));
		GameDataManager.MapData.Build(ParamBin.Make(           // where its base map "md00010" lies
			new object[] { "MAP_DATA_DATA_LIST_BEG", 1 },
			new object[] { "MAP_DATA_BASE_PATH", "Map/" },
			new object[] { "MAP_DATA_DATA", "md00010", "Dungeon/md00010.prefab" }));
		GameDataManager.DungeonCommon.Build(ParamBin.Make(       // where a rank's two courses stand
			new object[] { "DUNGEON_ROUTE_ENTRANCE_LIST_BEG", 1 },
			new object[] { "DUNGEON_ROUTE_ENTRANCE", 2 },
			new object[] { "DUNGEON_ROUTE_ENTRANCE_POS_LIST_BEG", 2 },
			new object[] { "DUNGEON_ROUTE_ENTRANCE_POS", 200f, 500f },
			new object[] { "DUNGEON_ROUTE_ENTRANCE_POS", 440f, 500f }));
		GameDataManager.MenuData.Build(ParamBin.Make(new object[] { "MENU_DATA_DATA_LIST_BEG", 1 }, new object[] { "MENU_DATA_DATA", "DoorEvent", "", 1 }));     // kept once loaded
		GameDataManager.BattleItemPriority.Build(ParamBin.Make(new object[] { "HEAL_ITEM_PRIORITY_DATA_LIST_BEG", 0 }));
		PlayDataManager.PlayerData.StaminaPoint = GDDPlayerData.STAMINA_MAX;
		PlayDataManager.PlayerData.CurDugType = DungeonType.Default;     // an ordinary dungeon, as the field asked for it

		GameObject shelf = new GameObject("Prefabs");
		shelf.SetActive(false);
		foreach (var p in new Dictionary<string, System.Type> {
			{ "TouchWaitWindow", typeof(MenuTouchWaitWindow) }, { "YesNoWindow", typeof(MenuYesNoWindow) }, { "MenuBug", typeof(MenuBugProperty) },
			{ "ItemTableWindow", typeof(MenuCommonItemTable) }, { "ClearPopup", null }, { "AppearPopup", null }, { "TweenPopup", typeof(TweenScale) },
			{ "IdleTween", typeof(TweenPosition) }, { "HealStaminaWindow", typeof(MenuStaminaWindow) }, { "FieldMenuSub", typeof(FieldMenuSub) },
			{ "MainStatus", null }, { "MapPlayer", typeof(MenuCommonObject) }, { "DoorEvent", typeof(DoorEvent) } }) {
			GameObject go = Prefab.Loaded(shelf, p.Key);
			if (p.Value != null) {
				Prefab.Fill(go.AddComponent(p.Value));
			}
		}
		shelf.transform.Find("ItemTableWindow").gameObject.AddComponent<UIPanel>();
		foreach (string e in new[] { DungeonScript.SMOKE_EFFECT, DungeonScript.MINE_EFFECT, DungeonScript.QUES_VANISH_EFFECT, DungeonScript.ARROW_EFFECT }) {
			Prefab.Loaded(shelf, e, typeof(EffectManager));     // the effects the load asks for
		}
		Prefab.Asset(shelf, "Menu/Dungeon/Atlas_dug001.prefab", "Atlas_dug001").AddComponent<UIAtlas>().spriteList.Add(new UIAtlas.Sprite { name = "course1", outer = new Rect(0f, 0f, 100f, 100f) });
		Prefab.Asset(shelf, "Menu/Dungeon/Banner/Atlas_DugBanner001.atlas.prefab", "BannerAtlas").AddComponent<UIAtlas>();
		GameObject map = Prefab.Asset(shelf, "Map/Dungeon/md00010.prefab", "md00010");     // the base map, its range and door points, and its camera
		Wiring.Child(map, "range");
		for (int i = 0; i < DOORS.Length; i++) {
			Wiring.Child(map, "DoorPoint_" + i).transform.localPosition = DOORS[i];
		}
		Prefab.Asset(shelf, "Map/Dungeon/md00010_cam.prefab", "md00010_cam");
		new GameObject("MapManager").AddComponent<MapManager>();
		MenuBugProperty bug = shelf.transform.Find("MenuBug").GetComponent<MenuBugProperty>();
		foreach (GameObject b in new[] { bug.m_Back, bug.m_Return }) {
			Prefab.Fill(b.AddComponent<MenuCommonButton>());
			b.AddComponent<MenuCommonButtonSound>();
		}
		MenuMovePlayer player = Prefab.Fill(shelf.transform.Find("MapPlayer").gameObject.AddComponent<MenuMovePlayer>());
		Wiring.Child(Wiring.Get<Component>(player, "m_ModelObject").gameObject, "Model").AddComponent<Animation>();

		Prefab.Make<Banner>("Banner");
		new GameObject("RunCmdScript").AddComponent<RunCmdScript>();     // of the main scene
		GameObject root = new GameObject("Dungeon");
		root.SetActive(false);
		DungeonScript dungeon = root.AddComponent<DungeonScript>();
		Wiring.Set(dungeon, "m_MovePointArrowsCollider", new Collider[] { Wiring.Child(root, "ArrowL").AddComponent<BoxCollider>(), Wiring.Child(root, "ArrowR").AddComponent<BoxCollider>() });
		Wiring.Set(dungeon, "m_MovePointArrows", new UISprite[2]);     // the floor's two arrows and four icon places
		Wiring.Set(dungeon, "m_MoveTargetList", new GameObject[4]);
		Prefab.Fill(dungeon, 1);
		Object.DestroyImmediate(Wiring.Get<MenuMovePlayer>(dungeon, "m_Player").gameObject);     // the start makes the player
		Wiring.Get<GameObject>(dungeon, "m_CharaParent").transform.parent = Wiring.Get<GameObject>(dungeon, "m_CharaRoot").transform;     // its place, under the root the load turns on to build it
		foreach (string b in new[] { "m_BG", "m_CompleteButton" }) {     // the rank button's tap areas
			Wiring.Get<Component>(Wiring.Get<DungeonLankButton>(dungeon, "m_PrefabBtnLank"), b).gameObject.AddComponent<BoxCollider>();
		}
		DungeonFloorIcon icon = Wiring.Get<DungeonFloorIcon>(dungeon, "m_FloorIconTemplate");     // a template, off as its prefab holds it, following its place
		icon.gameObject.SetActive(false);
		Wiring.Set(icon, "m_SyncTrans", icon.gameObject.AddComponent<SyncTransform>());
		DungeonPlace place = Wiring.Get<DungeonPlace>(dungeon, "m_DungeonPlace");     // the floor map's route piece and boss marks
		GameObject piece = Wiring.Get<GameObject>(place, "m_RouteTemplate");
		Wiring.Child(piece, "parts").AddComponent<UISprite>();
		Wiring.Child(piece, "check").AddComponent<SyncTransform>().gameObject.AddComponent<UISprite>();
		foreach (string panel in new[] { "m_DungeonPlace", "m_DungeonMineSelect", "m_DungeonMineSearch", "m_DungeonMineMessage", "m_PositionParent", "m_SearchPartsRoot" }) {
			object part = Wiring.Get<object>(dungeon, panel);
			(part as GameObject ?? ((Component)part).gameObject).AddComponent<UIPanel>();
		}
		Wiring.Set(place, "m_SpriteBossIcon", new[] { 0, 1, 2 }.Select(i => Wiring.Child(place.gameObject, "Boss" + i).AddComponent<UISprite>()).ToArray());
		var state = new DungeonState();
		state.RankList = new[] { new DungeonState.Rank { Id = 1 } };
		state.CurrentScreen = DungeonState.Screen.Rank;
		PlayDataManager.DungeonStatus.SetDungeonState(DUNGEON, state);
		new GameObject("SceneLoader").AddComponent<SceneLoader>().CurrentSceneGameObject = root;     // the scene loaded
		root.SetActive(true);
		Assert.True(EngineLoop.RunUntil(() => dungeon.IsStarted, 100));
		var scene = new MsSceneState_Dungeon { MapID = DUNGEON };
		scene.BeginSceneNow();
		Assert.True(NetScene.RunUntil(() => Wiring.Get<bool>(scene, "is_data_load")));     // the load called back
		return dungeon;
	}

	/// <summary>The two routes of rank 1: a normal course and the boss course.</summary>
	static void Keep(ServerFixture _server)
	{
		_server.Keep("dungeon_routes", "{\"M01/A02/D03/R01\":{\"route_array\":[1,3],\"route_status_array\":[1,1],\"route_progress\":[1,1]}}");
	}

	// The perfect-clear bonus asked for when the bonus chest's first item would overflow the stack
	// held, from a chest table of five items: the request is made for the first item, as the table
	// holds no substitute.
	[Fact]
	public void BonusIsAskedForAFullStackFromAFiveItemChest()
	{
		const int HERB = 20100024;      // a herb no other test keeps
		ItemListTests.EmptyBagAndHerb(HERB);
		PlayDataManager.InventoryStatus.AddItem(HERB, 99);
		ulong comp = GDSEncountConfig.MakeEncountID(1, 1, GDSEncountConfig.TYPE.COMP_TBOX);
		var data = new List<object> { "ENCOUNT_TABLE_DATA", 0, 1, 1f, HERB, 1 };
		for (int i = 2; i < 16 * 2 + 5; i++) data.Add(0);
		GameDataManager.EncountConfig.Build(ParamBin.Make(
			new object[] { "ENCOUNT_TABLE_LIST_BEG", 1 },
			new object[] { "ENCOUNT_TABLE", (int)(comp >> 32), (int)(uint)comp },
			new object[] { "ENCOUNT_TABLE_DATA_LIST_BEG", 1 },
			data.ToArray()));

		Assert.NotNull(MenuGameDataUtil.SendDungeonGetBonusCoroutine(1, 1, (b, x) => { }));
	}

	[Fact]
	public void TheScenesLoadSyncsTheRanksAndLaysTheBaseMap()
	{
		using (ServerFixture server = new ServerFixture()) {
			DungeonScript dungeon = OpenDungeon(server);
			Assert.True(Wiring.Get<bool>(dungeon, "m_is_load_finished"));
			Assert.False(s_error.gameObject.activeSelf);     // the server answered the rank sync
			Assert.Equal("Atlas_dug001", Wiring.Get<UIAtlas>(dungeon, "m_dungeon_atlas").name);
			GameObject map = Wiring.Get<GameObject>(dungeon, "m_map");
			Assert.Same(MapManager.GetMainMap(), map);
			Assert.NotNull(map.transform.Find("DoorPoint_3"));
			Assert.Equal(DOORS, Wiring.Get<Vector3[]>(dungeon, "m_BaseMoveToPosList"));
			Assert.True(Wiring.Get<GameObject>(dungeon, "m_BackCharaRoot").activeSelf);
		}
	}

	[Fact]
	public void ARanksCoursesAndACoursesFloorAreTheServers()
	{
		using (ServerFixture server = new ServerFixture()) {
			DungeonScript dungeon = OpenDungeon(server);
			GameObject rank = Wiring.Child(new GameObject("1"), "Button");

			// no routes held: the rank is not taken
			dungeon.StartCoroutine(dungeon.OnLankButtonClick(rank));
			Assert.True(NetScene.RunUntil(() => GameManager.IsEnableUIControl()));
			Assert.Null(dungeon.State.CurrentRank.CourseList);
			Assert.Equal(DungeonState.Screen.Rank, dungeon.State.CurrentScreen);

			// its routes held: the courses to choose from
			Keep(server);
			dungeon.StartCoroutine(dungeon.OnLankButtonClick(rank));
			Assert.True(NetScene.RunUntil(() => GameManager.IsEnableUIControl()));
			Assert.Equal(DungeonState.Screen.Select, dungeon.State.CurrentScreen);
			Assert.Equal(new[] { DungeonCourseType.Normal, DungeonCourseType.Boss }, new[] { 0, 1 }.Select(i => dungeon.State.CurrentRank.SearchCourse((byte)i).CourseType).ToArray());

			// the normal course tapped: laid on its floor
			server.Keep("dungeon_floors", "{\"M01/A02/D03/R01/0\":{\"floor_array\":[[0,0,0,0],[1,1,0,0],[1,0,0,0]],\"floor_progress\":[[0,0,0],[0,0,0],[0,0,0]],\"route_status_array\":[1,1]}}");
			MenuCommonButton.s_prevent_send_message_span_click = 0f;
			dungeon.OnCourseButtonClick(Wiring.Get<UIPanel>(dungeon, "m_SelectPartsRoot").transform.Find("00/Button").gameObject);
			DungeonState.Course course = dungeon.State.CurrentRank.SearchCourse(0);
			Assert.True(NetScene.RunUntil(() => course.PointList != null));
			Assert.Equal(3, course.PointList.Length);
			Assert.Equal((sbyte)DungeonEncountType.TrapEncount, course.PointList[2].EncountList[1]);     // the chest the floor before holds
			string laid = Layout(course);

			// the floor's first point: its battle info asked and answered, on to the search screen, the locks let go
			Assert.True(NetScene.RunUntil(() => dungeon.State.CurrentScreen == DungeonState.Screen.Search && GameManager.IsEnableUIControl()));
			Assert.NotNull(dungeon.BattleInfo);
			Assert.False(Wiring.Get<bool>(Wiring.Get<DungeonLoopCourse>(dungeon, "m_loop_course"), "m_is_click_lock"));
			Assert.Equal(0f, Wiring.Get<GameObject>(Wiring.Get<DungeonPlace>(dungeon, "m_DungeonPlace"), "m_RouteCurrent").transform.localPosition.y);     // the floor map marks the first lane
			Assert.Equal(GDSEncountConfig.INVALID_RAND_SEED, course.EncountSeed);     // no stored encounter seed: each battle draws its own
			Assert.Equal(laid, Layout(course));     // the search screen walks the floor the server laid, its chest still there
		}
	}

	// The save data's dungeon status read back in the dungeon: its result counts the kills and the
	// party's wipe-outs.
	[Fact]
	public void TheReadBackResultCountsKillsAndWipeOuts()
	{
		using (ServerFixture server = new ServerFixture()) {
			OpenDungeon(server);
			server.Keep("players." + libgss.Network.instance.playerId + ".data.GameData.dungeon_status",
				"{\"M01A02D03\":{\"R01\":{\"rank_progress\":{\"kill_count\":7,\"defeat_count\":2,\"continue_count\":1,"
				+ "\"route_info\":{\"route_array\":[1,3],\"route_status_array\":[1,1],\"route_progress\":[1,1]}}}}}");
			Net.ActionTask read = new Net.ActionTask();
			NetTaskData.SetTaskDungeonStatusAll(read);
			int task = Net.TaskPlayer.RegistTask(read);
			Assert.True(NetScene.RunUntil(() => Net.TaskPlayer.IsEndTask(task)));
			Assert.Equal(7u, PlayDataManager.DungeonStatus.DungeonResult.EnemyCnt);
			Assert.Equal(2u, PlayDataManager.DungeonStatus.DungeonResult.GameOverCnt);
			// The scene's loads end here, so none is left for the tests after this one.
			Assert.True(NetScene.RunUntil(() => AssetLoader.GetLoadNum() == 0));
		}
	}

	// A dungeon the server holds that the map config does not know (M01/A02/D04), with the player
	// standing in it: it is read like the others, and so are its routes and result.
	[Fact]
	public void TheCurrentDungeonMissingFromTheMapConfigHasItsResultRead()
	{
		using (ServerFixture server = new ServerFixture()) {
			OpenDungeon(server);
			PlayDataManager.PlayerData.CurMapID = DUNGEON + 100;
			server.Keep("players." + libgss.Network.instance.playerId + ".data.GameData.dungeon_status",
				"{\"M01A02D04\":{\"R01\":{\"rank_progress\":{\"kill_count\":11,"
				+ "\"route_info\":{\"route_array\":[1,3],\"route_status_array\":[1,1],\"route_progress\":[1,1]}}}}}");
			Net.ActionTask read = new Net.ActionTask();
			NetTaskData.SetTaskDungeonStatusAll(read);
			int task = Net.TaskPlayer.RegistTask(read);
			Assert.True(NetScene.RunUntil(() => Net.TaskPlayer.IsEndTask(task)));
			Assert.Equal(11u, PlayDataManager.DungeonStatus.DungeonResult.EnemyCnt);
			Assert.True(NetScene.RunUntil(() => AssetLoader.GetLoadNum() == 0));
		}
	}

	/// <summary>Each point's encounters, as "point:[kinds]".</summary>
	static string Layout(DungeonState.Course _course)
	{
		return string.Join(" ", _course.PointList.Select((p, i) => i + ":[" + string.Join(",", Encounts(p).Select(e => (DungeonEncountType)e)) + "]"));
	}

	[Fact]
	public void AFinishedCourseGoesBackToTheCourseSelectNotTheTitle()
	{
		using (ServerFixture server = new ServerFixture()) {
			Keep(server);
			DungeonScript dungeon = OpenDungeon(server);
			// the normal course of rank 1 walked to its end
			DungeonState.Rank rank = dungeon.State.CurrentRank;
			rank.CreateCourse(2);
			dungeon.State.CurrentCourseId = 0;
			dungeon.State.CurrentCourse.IsCleared = true;

			var check = typeof(DungeonScript).GetMethod("ShowReturnCheck", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(bool) }, null);
			dungeon.StartCoroutine((System.Collections.IEnumerator)check.Invoke(dungeon, new object[] { false }));     // as the course's end asks
			Assert.True(NetScene.RunUntil(() => dungeon.State.CurrentScreen == DungeonState.Screen.Select));
			EngineLoop.Run(30);
			Assert.False(s_error.gameObject.activeSelf);
		}
	}
}
