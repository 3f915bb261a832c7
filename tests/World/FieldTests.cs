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
			Prefab.Fill((Component)go.AddComponent(_type));
		}
		return go;
	}

	/// <summary>
	/// Points 0010-0020-0030 joined by lines that bend through a route point each; 0030 stays locked
	/// by a local flag that is not set. The scene's managers, the menu prefabs Start makes, the main
	/// character as the earlier scenes left it, and the field screen with its map panel.
	/// </summary>
	internal static FieldScript OpenField()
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
		GameDataManager.FlagConfig.Build(ParamBin.Make(
			new object[] { "LOCAL_BIT_FLAG_LIST_BEG", 1 },
			new object[] { "LOCAL_BIT_FLAG", "fld_gate", 7, (int)gate, 0, "" },
			new object[] { "LOCAL_BIT_FLAG_SPECIAL_COND", 1, 0, 0 }));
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
		GameDataManager.FieldConfig.Build(ParamBin.Make(
			new object[] { "FIELD_POINT_LIST_BEG", 3 },
			new object[] { "FIELD_POINT", "pf01_0010", 1, "mf00010", 0, 0, 0, 0, 0, 0 },
			new object[] { "FIELD_POINT", "pf01_0020", 1, "mf00010", 0, 0, 0, 0, 0, 0 },
			new object[] { "FIELD_POINT", "pf01_0030", 1, "mf00010", 0, (int)gate, 0, 0, 0, 0 }));
		var effects = new List<object[]> { new object[] { "EFFECT_DATA_DATA_LIST_BEG", 5 } };
		foreach (string e in new[] { "eo000800", "eb000200", "eo000300", "eo003000", "eo003010" }) {
			effects.Add(new object[] { "EFFECT_DATA_DATA", e, "Effect/" + e + ".prefab" });
		}
		GameDataManager.EffectData.Build(ParamBin.Make(effects.ToArray()));
		GameDataManager.BattleItemPriority.Build(ParamBin.Make(new object[] { "HEAL_ITEM_PRIORITY_DATA_LIST_BEG", 0 }));
		GameDataManager.OutSideParam.Build(ParamBin.Make(
			new object[] { "OUT_SIDE_PARAM_DATA", "fld_pen_move_pix_per_sec", 0, 400 },
			new object[] { "OUT_SIDE_PARAM_DATA", "fld_player_base_speed", 0, 100 }));

		GameObject gm = new GameObject("GameManager");
		gm.AddComponent<GameManager>();
		gm.AddComponent<SaveData>();
		new GameObject("Effects").AddComponent<EffectManager>();
		new GameObject("MenuTutorial").AddComponent<MenuTutorial>();
		new GameObject("MapManager").AddComponent<MapManager>();
		new GameObject("CharaManager").AddComponent<CharaManager>();
		GameObject body = new GameObject("MainChara00");
		body.AddComponent<Animation>();
		Wiring.Child(body, "skeleton");
		CharaManager.SetMainChara(0, body.AddComponent<EditChara>());
		body.GetComponent<EditChara>().ResetDrawWaitLoading();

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
		Wiring.Set(field, "m_RoadShader", Shader.Find("Road"));
		Wiring.Set(field, "m_ArrowShaderAlpha", Shader.Find("Arrow"));
		Wiring.Set(field, "m_ArrowShaderAdd", new Material(Shader.Find("ArrowAdd")));
		Wiring.Set(Prefab.Fill(Wiring.Get<FieldMenuScript>(field, "m_FieldMenu")), "m_ws_flush_material", new Material(Shader.Find("Flush")));
		root.SetActive(true);
		return field;
	}

	/// <summary>A tap on a point's guide button, as the map shows it when zoomed to the middle scale.</summary>
	static void Tap(FieldScript _field, string _point)
	{
		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		GameObject.Find(_point).transform.Find("ButtonS").SendMessage("OnClick");
	}

	[Fact]
	public void FieldStartsAndThePlayerWalksToAConnectedPointButNotToALockedOne()
	{
		var errors = new List<string>();
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
		Application.logMessageReceived += log;
		FieldScript field = OpenField();
		bool started = EngineLoop.RunUntil(() => field.IsStarted, 300);
		Assert.True(started);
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
