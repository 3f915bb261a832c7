using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The field: FieldScript's start lays out the map's points and lines from the map data, and a tap
// on a point walks the player there along the route; the field events run when the player arrives.
[Collection("EngineLoop")]
public class FieldTests
{
	static GameObject s_shelf;

	/// <summary>A menu prefab as the menu bundle holds it, on an inactive shelf, loaded in the menu resources.</summary>
	static GameObject MenuPrefab(string _name, System.Type _type)
	{
		GameObject go = Prefab.Loaded(s_shelf, _name);
		if (_type != null) {
			Prefab.Fill(go.AddComponent(_type));
		}
		return go;
	}

	/// <summary>
	/// Points 0010-0020-0030 joined by lines that bend through a route point each; 0030 stays locked
	/// by a local flag that is not set; 0020 holds the map _place, when one is given. The scene's
	/// managers, the menu prefabs Start makes, the main character as the earlier scenes left it, and
	/// the field screen with its map panel.
	/// </summary>
	internal static FieldScript OpenField(uint _place = 0)
	{
		EngineLoop.Reset();
		if (GameDataManager.Instance == null) {
			new GameDataManager();
		}
		if (PlayDataManager.Instance == null) {
			new PlayDataManager();
		}
		PlayDataManager.PlayerData.StaminaPoint = GDDPlayerData.STAMINA_MAX;	// rested: no stamina hint
		uint gate = CRC.CRC32("fld_gate");
		string visit = "map_unlock_visit_d" + _place.ToString("00000000");     // the place may be visited
		GameDataManager.FlagConfig.Build(ParamBin.Make(
			new object[] { "LOCAL_BIT_FLAG_LIST_BEG", 3 },
			new object[] { "LOCAL_BIT_FLAG", "fld_gate", 7, (int)gate, 0, "" },
			new object[] { "LOCAL_BIT_FLAG_SPECIAL_COND", 1, 0, 0 },
			new object[] { "LOCAL_BIT_FLAG", visit, 8 },
			new object[] { "LOCAL_BIT_FLAG", "world_shuffle", 9, unchecked((int)SHUFFLE) }));
		PlayDataManager.FlagStatus.SetLocalBitFlag(visit, true);
		PlayDataManager.FlagStatus.SetLocalBitFlagByCRC(SHUFFLE, false);
		GameDataManager.MapPoint.Build(ParamBin.Make(
			new object[] { "POINT_NUM", 3 },
			new object[] { "POINT_DATA", "pf01_0010", 0f, 0f },
			new object[] { "POINT_DATA", "pf01_0020", 100f, 0f },
			new object[] { "POINT_DATA", "pf01_0030", 200f, 0f },
			new object[] { "LINE_NUM", 2 },
			new object[] { "LINE_DATA", "l1", "pf01_0010", "pf01_0020", "r1" },
			new object[] { "LINE_DATA", "l2", "pf01_0020", "pf01_0030", "r2" },
			new object[] { "ROUTE_NUM", 2 },
			new object[] { "ROUTE_DATA", "r1", 50f, 40f },
			new object[] { "ROUTE_DATA", "r2", 150f, 40f }));
		var points = new List<object[]> {
			new object[] { "FIELD_POINT_LIST_BEG", 3 },
			new object[] { "FIELD_POINT", "pf01_0010", 1, "mf00010", 0, 0, 0, 0, 1, 0 },
			new object[] { "FIELD_POINT", "pf01_0020", 102, "mf00010", 0, 0, 0, 0, 0, 0 },
			new object[] { "FIELD_POINT", "pf01_0030", 1, "mf00010", 0, (int)gate, 0, 0, 0, 0 } };
		if (_place != 0) {
			points.Insert(0, new object[] { "FIELD_PLACE_LIST_BEG", 1 });
			points.Insert(1, new object[] { "FIELD_PLACE", (int)_place, 0, 0, "", 0f, 0f, 0f, 0f, 0f, 0f, 0f, "" });
			points.Insert(5, new object[] { "FIELD_POINT_REF_PLACE", 0, 1 });
			GameDataManager.MapConfig.Build(ParamBin.Make(new object[] { "MAP_BASE_LIST_BEG", 1 }, new object[] { "MAP_BASE", (int)_place, "", "", "" }));
		}
		GameDataManager.FieldConfig.Build(ParamBin.Make(points.ToArray()));
		GameDataManager.SystemText.Build(ParamBin.Make(
			new object[] { "TEXT_INFO", "map_d" + _place.ToString("00000000"), 0, "Cave" },
			new object[] { "TEXT_INFO", "sys_dec_stamina", 0, "-<STAMINA>" }));
		var effects = new List<object[]> { new object[] { "EFFECT_DATA_DATA_LIST_BEG", 5 } };
		foreach (string e in new[] { "eo000800", "eb000200", "eo000300", "eo003000", "eo003010" }) {
			effects.Add(new object[] { "EFFECT_DATA_DATA", e, "Effect/" + e + ".prefab" });
		}
		GameDataManager.EffectData.Build(ParamBin.Make(effects.ToArray()));
		GameDataManager.BattleItemPriority.Build(ParamBin.Make(new object[] { "HEAL_ITEM_PRIORITY_DATA_LIST_BEG", 0 }));
		GameDataManager.OutSideParam.Build(ParamBin.Make(
			new object[] { "OUT_SIDE_PARAM_DATA", "fld_pen_move_pix_per_sec", 0, 400 },
			new object[] { "OUT_SIDE_PARAM_DATA", "fld_player_base_speed", 0, 100 }));

		MainScene();
		new GameObject("MenuTutorial").AddComponent<MenuTutorial>();
		new GameObject("MapManager").AddComponent<MapManager>();

		s_shelf = new GameObject("Prefabs");
		s_shelf.SetActive(false);
		foreach (var p in new Dictionary<string, System.Type> {
			{ "YesNoWindow", typeof(MenuYesNoWindow) }, { "TouchWaitWindow", typeof(MenuTouchWaitWindow) }, { "HealStaminaWindow", typeof(MenuStaminaWindow) },
			{ "MenuBug", typeof(MenuBugProperty) }, { "FieldMenuSub", typeof(FieldMenuSub) }, { "ResumeMenu", typeof(FieldResumeMenu) }, { "MapPlayer", typeof(MenuCommonObject) },
			{ "FieldLightSet_1", null }, { "FieldLightSet_2", null }, { "bg_world_windmill", null }, { "FieldEffect", null } }) {
			MenuPrefab(p.Key, p.Value);
		}
		MenuBugProperty bug = s_shelf.transform.Find("MenuBug").GetComponent<MenuBugProperty>();
		foreach (GameObject b in new[] { bug.m_Back, bug.m_Return }) {
			Prefab.Fill(b.AddComponent<MenuCommonButton>());
			b.AddComponent<MenuCommonButtonSound>();
		}
		MenuYesNoWindow yes_no = s_shelf.transform.Find("YesNoWindow").GetComponent<MenuYesNoWindow>();
		foreach (GameObject b in new[] { yes_no.Yes, yes_no.No }) {
			b.AddComponent<MenuCommonButton>().Object = yes_no.gameObject;
		}
		Prefab.Fill(Wiring.Get<MenuCommonButton>(s_shelf.transform.Find("FieldMenuSub").GetComponent<FieldMenuSub>(), "m_ButtonHeal"));
		MenuMovePlayer player = Prefab.Fill(s_shelf.transform.Find("MapPlayer").gameObject.AddComponent<MenuMovePlayer>());
		Wiring.Child(Wiring.Get<Component>(player, "m_ModelObject").gameObject, "Model");

		GameObject root = new GameObject("Field");
		root.SetActive(false);
		FieldScript field = root.AddComponent<FieldScript>();
		GameObject map = Wiring.Child(root, "MapScaller");
		map.AddComponent<UIPanel>();
		map.AddComponent<UIDraggablePanel>();
		Wiring.Set(field, "m_MapScaller", map.AddComponent<FieldMapScaller>());
		GameObject contents = Wiring.Child(map, "Contents");
		contents.AddComponent<BoxCollider>();
		Wiring.Set(field, "m_DragPanelContent", contents.AddComponent<UIDragPanelContents>());
		Prefab.Fill(field);
		foreach (string t in new[] { "m_RoadTexture", "m_ArrowBodyTextureAdd", "m_ArrowHeadTextureAdd", "m_ArrowBodyTextureAlpha", "m_ArrowHeadTextureAlpha" }) {
			Wiring.Set(field, t, new Texture2D(32, 32));
		}
		foreach (string sprite in new[] { "namebg", "namebg_new", "namebg_direct", "dungeon" }) {     // a place's name plate
			Wiring.Get<UIAtlas>(field, "m_FieldAtlas").spriteList.Add(new UIAtlas.Sprite { name = sprite, outer = new Rect(0f, 0f, 40f, 40f) });
		}
		Wiring.Set(field, "m_RoadShader", Shader.Find("Road"));
		Wiring.Set(field, "m_ArrowShaderAlpha", Shader.Find("Arrow"));
		Wiring.Set(field, "m_ArrowShaderAdd", new Material(Shader.Find("ArrowAdd")));
		FieldMenuScript menu = Prefab.Fill(Wiring.Get<FieldMenuScript>(field, "m_FieldMenu"));
		Wiring.Set(menu, "m_ws_flush_material", new Material(Shader.Find("Flush")));
		Wiring.Set(menu, "m_world_shuffle_count", new[] { Wiring.Child(menu.gameObject, "Tens").AddComponent<UISprite>(), Wiring.Child(menu.gameObject, "Ones").AddComponent<UISprite>() });   // the minutes to the next shuffle
		root.SetActive(true);
		return field;
	}

	/// <summary>A tap on a point's guide button, as the map shows it when zoomed to the middle scale.</summary>
	static void Tap(FieldScript _field, string _point)
	{
		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		GameObject.Find(_point).transform.Find("ButtonS").SendMessage("OnClick");
	}

	/// <summary>
	/// What the main scene holds for the field and the dungeon: the game manager with its save data
	/// and the trophy that tells stamina spent, the effects and the main character.
	/// </summary>
	internal static GameManager MainScene()
	{
		GameObject gm = new GameObject("GameManager");
		gm.AddComponent<GameManager>();
		gm.AddComponent<SaveData>();
		GameObject trophy = new GameObject("MenuTrophy");       // where stamina spent is told
		trophy.SetActive(false);
		trophy.AddComponent<UIPanel>();
		Wiring.Set(gm.GetComponent<GameManager>(), "m_MenuTrophy", Prefab.Fill(trophy.AddComponent<MenuTrophy>()));
		trophy.SetActive(true);
		new GameObject("Effects").AddComponent<EffectManager>();
		new GameObject("CharaManager").AddComponent<CharaManager>();
		GameObject body = new GameObject("MainChara00");
		body.AddComponent<Animation>();
		Wiring.Child(body, "skeleton");
		CharaManager.SetMainChara(0, body.AddComponent<EditChara>());
		body.GetComponent<EditChara>().ResetDrawWaitLoading();
		return gm.GetComponent<GameManager>();
	}

	/// <summary>
	/// The player logged in to _server, the network tasks with their error window (given back), the
	/// scene manager running the field's scene, which takes the next scene asked for, and _field
	/// started and zoomed to the middle scale.
	/// </summary>
	static MenuNetErrorMsg Online(ServerFixture _server, FieldScript _field)
	{
		NetScene.Login(_server.Url);
		MenuNetErrorMsg error = Wiring.Get<MenuNetErrorMsg>(NetScene.Tasks(), "m_ErrMsgWin");
		new GameObject("SceneManager").AddComponent<SceneManager>().enabled = false;
		Wiring.Set(SceneManager.Instance, "m_now_scene_state", new MsSceneState_Field());
		Assert.True(EngineLoop.RunUntil(() => _field.IsStarted, 300));
		Wiring.Get<FieldMapScaller>(_field, "m_MapScaller").SetScale(1.3f);
		EngineLoop.Run(10);
		return error;
	}

	/// <summary>Taps _point and answers Yes to the question of going in.</summary>
	static void TapAndEnter(FieldScript _field, string _point)
	{
		Tap(_field, _point);
		MenuYesNoWindow yes_no = Wiring.Get<MenuYesNoWindow>(_field, "m_yes_no_win");
		Assert.True(NetScene.RunUntil(() => yes_no.IsShow));
		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		yes_no.Yes.SendMessage("OnClick");
	}

	/// <summary>Going in through the blur: the field's camera renders the frame it is made of.</summary>
	static void Blur(FieldScript _field)
	{
		Camera camera = Wiring.Get<Camera>(_field, "m_FieldCamera");
		Assert.True(NetScene.RunUntil(() => camera.GetComponent<CameraCapture>() != null));
		Wiring.Call(camera.GetComponent<CameraCapture>(), "OnRenderImage", null, null);
	}

	/// <summary>The scene the field asked for, once it has.</summary>
	static MsSceneState_Dungeon NextScene()
	{
		Assert.True(NetScene.RunUntil(() => Wiring.Get<ISceneState>(SceneManager.Instance, "m_next_scene_state") != null));
		return Assert.IsType<MsSceneState_Dungeon>(Wiring.Get<ISceneState>(SceneManager.Instance, "m_next_scene_state"));
	}

	/// <summary>A refusal the field took: its window closed, the player is still on the field.</summary>
	static void Refused(FieldScript _field, MenuNetErrorMsg _error)
	{
		Assert.True(NetScene.RunUntil(() => _error.gameObject.activeSelf));
		_error.SendMessage("OnClick");
		Assert.True(NetScene.RunUntil(() => !Wiring.Get<bool>(_field, "m_is_place_event_running") && !_field.IsMoveLock));
		Assert.Equal("pf01_0020", _field.NowPointID);
		Assert.Null(Wiring.Get<ISceneState>(SceneManager.Instance, "m_next_scene_state"));
	}

	const uint DUNGEON = 1021300;       // M01/A02/D03

	[Fact]
	public void ADungeonPointTakesThePlayerInWithTheServersRanks()
	{
		using (ServerFixture server = new ServerFixture()) {
			FieldScript field = OpenField(DUNGEON);
			MenuNetErrorMsg error = Online(server, field);

			// no ranks held: refused, the player stays
			TapAndEnter(field, "pf01_0020");
			Refused(field, error);

			// the banner shown going in, and the dungeon's banner atlas as the asset loader keeps a loaded file
			Prefab.Make<Banner>("Banner");
			Prefab.Asset(s_shelf, "Menu/Dungeon/Banner/.atlas.prefab", "BannerAtlas").AddComponent<UIAtlas>();
			server.Keep("dungeon_ranks", "{\"M01/A02/D03\":{\"ranks\":[{\"dungeon_rank_cd\":\"R01\"},{\"dungeon_rank_cd\":\"R02\"}]}}");
			TapAndEnter(field, "pf01_0020");
			Assert.Equal(DUNGEON, NextScene().MapID);
			Assert.Equal(new byte[] { 1, 2 }, System.Array.ConvertAll(PlayDataManager.DungeonStatus.GetDungeonState(DUNGEON).RankList, r => r.Id));
		}
	}

	const uint HAUNT = 1022300;         // M01/A02/D13, a story haunt

	[Fact]
	public void AStoryHauntsBossCourseIsLaidOnTheServersFloor()
	{
		using (ServerFixture server = new ServerFixture()) {
			FieldScript field = OpenField(HAUNT);
			server.Keep("dungeon_ranks", "{\"M01/A02/D13\":{\"ranks\":[{\"dungeon_rank_cd\":\"R01\"}]}}");
			server.Keep("dungeon_routes", "{\"M01/A02/D13/R01\":{\"route_array\":[1,3],\"route_status_array\":[1,1],\"route_progress\":[0,0]}}");
			server.Keep("dungeon_floors", "{\"M01/A02/D13/R01/1\":{\"floor_array\":[[0,0,0,0],[1,0,0,0],[1,0,0,0]],\"floor_progress\":[[0,0,0],[0,0,0],[0,0,0]],\"route_status_array\":[1,1]}}");
			Online(server, field);

			TapAndEnter(field, "pf01_0020");
			Blur(field);
			Assert.Equal(HAUNT, NextScene().MapID);
			DungeonState.Course boss = PlayDataManager.DungeonStatus.GetDungeonState(HAUNT).RankList[0].CourseList[0];
			Assert.Equal(DungeonCourseType.Boss, boss.CourseType);
			Assert.Equal(3, boss.PointList.Length);
			Assert.Equal((sbyte)DungeonEncountType.BossEncount, boss.PointList[2].EncountList[0]);     // the last point the floor has an enemy on
		}
	}

	const uint SHUFFLE = 2912012696u;   // the world shuffle's flag

	[Fact]
	public void ANestTakesThePlayerIntoTheDenOnTheServersFloor()
	{
		using (ServerFixture server = new ServerFixture()) {
			FieldScript field = OpenField();
			// one monster nest, object 5, in the world as the server shuffled it this hour
			PlayDataManager.FlagStatus.SetLocalBitFlagByCRC(SHUFFLE, true);
			PlayDataManager.PlayerData.PrevWorldShuffleTime = System.DateTime.Now;
			PlayDataManager.PlayerData.WorldShuffleInfo = new Net.ApiCommonData.WorldShuffleInfo { seed = "1", objects = new[] {
				new Net.ApiCommonData.WorldShuffleObjectInfo { id = 5, type = Net.ApiCommonData.WorldShuffleObjectType.MonsterNest } } };
			MenuNetErrorMsg error = Online(server, field);
			var nests = Wiring.Get<Dictionary<string, FieldItemIcon>>(field, "m_item_hash_list");
			Assert.True(nests.ContainsKey("pf01_0020"));

			// no floor held: refused, the nest stays
			TapAndEnter(field, "pf01_0020");
			Refused(field, error);
			Assert.True(nests["pf01_0020"] != null);

			server.Keep("den_floors", "{\"M01/A02/5\":{\"floor_array\":[[0,0,0,0],[1,0,0,0]],\"floor_progress\":[[0,0,0],[0,0,0]]}}");
			TapAndEnter(field, "pf01_0020");
			Blur(field);
			NextScene();
			Assert.Equal(DungeonType.Haunt, PlayDataManager.PlayerData.CurDugType);
			Assert.Equal(2, PlayDataManager.DungeonStatus.DungeonHaunt.State.CurrentCourse.PointList.Length);
		}
	}

	[Fact]
	public void FieldStartsAndThePlayerWalksToAConnectedPointButNotToALockedOne()
	{
		var errors = new List<string>();
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
		Application.logMessageReceived += log;
		FieldScript field = OpenField();
		Assert.True(EngineLoop.RunUntil(() => field.IsStarted, 300));
		Assert.Equal("pf01_0010", field.NowPointID);
		// the map's lines are drawn as one road, its material given the road texture
		Liner road = Wiring.Get<GameObject>(field, "m_RoadObject").GetComponent<Liner>();
		Assert.Same(Wiring.Get<Texture>(field, "m_RoadTexture"), road.GetComponent<MeshRenderer>().materials[0].mainTexture);

		Wiring.Get<FieldMapScaller>(field, "m_MapScaller").SetScale(1.3f);
		EngineLoop.Run(10);
		Tap(field, "pf01_0030");
		EngineLoop.Run(60);
		Assert.Equal("pf01_0010", field.NowPointID);
		Assert.False(field.IsMoveLock);

		Tap(field, "pf01_0020");
		Assert.True(EngineLoop.RunUntil(() => field.IsMoveLock, 30));
		Assert.True(EngineLoop.RunUntil(() => !field.IsMoveLock, 1000));
		Application.logMessageReceived -= log;
		Assert.True(errors.Count == 0, string.Join("\n----\n", new HashSet<string>(errors)));
		Assert.Equal("pf01_0020", field.NowPointID);
		Assert.Equal(new Vector3(100f, 0f, 0f), field.Player.GetComponent<MenuCommonObject>().Position);
	}

	// A straight arrow, of two points, is one quad: the road's line maker builds its mesh, with a
	// material for each of the tail, body and head textures.
	[Fact]
	public void AStraightArrowOfTwoPointsIsMade()
	{
		EngineLoop.Reset();
		Texture tail = new Texture2D(32, 32), body = new Texture2D(32, 32), head = new Texture2D(32, 32);
		GameObject arrow = Liner.CreateObject<Vector2>(new[] { Vector2.zero, new Vector2(100f, 0f) }, tail, body, head, 8f, Shader.Find("Arrow"));
		Assert.Equal(4, arrow.GetComponent<Liner>().GetMesh.vertices.Length);
		Assert.Equal(3, arrow.GetComponent<MeshRenderer>().materials.Length);
	}

	// The same in space: a straight arrow of two 3D points is made as one quad.
	[Fact]
	public void AStraightArrowOfTwoPointsInSpaceIsMade()
	{
		EngineLoop.Reset();
		Texture tail = new Texture2D(32, 32), body = new Texture2D(32, 32), head = new Texture2D(32, 32);
		GameObject arrow = Liner.CreateObject<Vector3>(new[] { Vector3.zero, new Vector3(100f, 0f, 0f) }, tail, body, head, 8f, Shader.Find("Arrow"));
		Assert.Equal(4, arrow.GetComponent<Liner>().GetMesh.vertices.Length);
		Assert.Equal(3, arrow.GetComponent<MeshRenderer>().materials.Length);
	}

	[Fact]
	public void ClosingTheDungeonChoiceWithNoStaminaLeftShowsNoStaminaWindow()
	{
		FieldScript field = OpenField();
		Assert.True(EngineLoop.RunUntil(() => field.IsStarted, 300));
		PlayDataManager.PlayerData.StaminaPoint = 0;
		FieldEventEnterSelect ev = new FieldEventEnterSelect(field, 0);
		Wiring.Set(ev, "m_place", new GDSFieldConfig.Place());
		Wiring.Set(ev, "m_state", System.Enum.Parse(typeof(FieldEventEnterSelect).GetNestedType("State", System.Reflection.BindingFlags.NonPublic), "Select"));
		Wiring.Set(ev, "m_select_menu", new GameObject("FieldEnterSelect").AddComponent<FieldEnterSelect>());    // closed with no dungeon chosen

		Assert.True((bool)Wiring.Call(ev, "Loop"));
		Assert.False(Wiring.Get<MenuStaminaWindow>(field, "m_stamina_window").IsShow);
	}

	class Arrival : FieldEvent
	{
		readonly List<string> m_log;
		readonly string m_name;
		public Arrival(TYPE _type, string _name, List<string> _log, float _play) : base(_type)
		{
			m_name = _name; m_log = _log; playTime = _play;
		}
		protected override bool Begin() { m_log.Add("begin " + m_name); return true; }
		protected override bool End() { m_log.Add("end " + m_name); return true; }
	}

	[Fact]
	public void ArrivalEventsRunOneAfterTheOtherTheHigherKindFirst()
	{
		FieldEvent.DeleteEventAll(true);
		var log = new List<string>();
		FieldEvent.AddEvent(new Arrival(FieldEvent.TYPE.AUTO_MOVE, "move", log, 0f));
		FieldEvent.AddEvent(new Arrival(FieldEvent.TYPE.STONE, "stone", log, 0f));
		Assert.Equal(2u, FieldEvent.eventNum);
		Assert.True(FieldEvent.Update());
		Assert.Equal(new[] { "begin stone", "end stone", "begin move", "end move" }, log.ToArray());
		Assert.False(FieldEvent.IsExistStackEvent());
	}

	[Fact]
	public void AnEventStillPlayingHoldsBackTheRest()
	{
		FieldEvent.DeleteEventAll(true);
		var log = new List<string>();
		FieldEvent.AddEvent(new Arrival(FieldEvent.TYPE.MENU_EVENT, "menu", log, 10f));
		FieldEvent.AddEvent(new Arrival(FieldEvent.TYPE.RANKING, "ranking", log, 0f));
		Assert.False(FieldEvent.Update());
		Assert.Equal(new[] { "begin menu" }, log.ToArray());
		Assert.True(FieldEvent.IsStackEvent(FieldEvent.TYPE.RANKING));

		// clearing keeps the running event and drops the waiting ones
		FieldEvent.DeleteEventAll(false);
		Assert.Equal(1u, FieldEvent.eventNum);
		Assert.False(FieldEvent.IsStackEvent(FieldEvent.TYPE.RANKING));
		FieldEvent.DeleteEventAll(true);
	}
}
