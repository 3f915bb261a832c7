using Crypt;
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
		if (PlayDataManager.Instance == null) {
			new PlayDataManager();
		}
		if (GameDataManager.Instance == null) {
			new GameDataManager();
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

		GameObject ui = GatherScene.Child(root, "UIRoot");
		ui.AddComponent<UIRoot>();
		ui.AddComponent<NGUIUtilScalableUIRoot>();
		GameObject picking = GatherScene.Child(root, "picking");
		GatherScene.Child(picking, "t_01");
		GameObject nice_parent = GatherScene.Child(ui, "nice");
		GameObject nice = GatherScene.Child(nice_parent, "PickNiceEffect");
		nice.SetActive(false);
		nice.AddComponent<TweenPosition>().enabled = false;
		GatherScene.Child(nice, "sprite").AddComponent<UISprite>();
		GameObject menu = GatherScene.Child(ui, "PickingMenu");
		menu.SetActive(false);

		_gauge = GatherScene.Gauge(100f, 300f);
		_gauge.transform.parent = ui.transform;
		PickingCircle[] circles = new PickingCircle[6];
		circles[0] = GatherScene.Circle(ui);

		GatherScene.Set(manager, "m_pickingType", PickingManager.PickingType.Cut);
		GatherScene.Set(manager, "m_objPicking", picking);
		GatherScene.Set(manager, "m_ui_root", ui);
		GatherScene.Set(manager, "m_timing_guage", _gauge);
		GatherScene.Set(manager, "m_timing_button", GatherScene.Button(ui));
		GatherScene.Set(manager, "m_nice_effect", nice.AddComponent<PickNiceEffect>());
		GatherScene.Set(manager, "m_picking_menu", menu.AddComponent<PickingMenu>());
		GatherScene.Set(manager, "m_pick_circle", circles);
		GatherScene.Set(manager, "m_choice_index", 0);
		GatherScene.Set(manager, "m_gp_max", new cint(100));
		GatherScene.Set(manager, "m_gp", new cint(50));
		root.SetActive(true);
		return manager;
	}

	static void Strike(PickingManager _manager)
	{
		_manager.gameObject.SendMessage("OnButtonPressPicking", new MenuCommonButton.PressInfo { m_is_pressed = true });
		Assert.True(EngineLoop.RunUntil(() => !GatherScene.Get<bool>(_manager, "m_is_tool_anime"), 300));
	}

	[Fact]
	public void SpotIsStruckThroughTheTimingGauge()
	{
		PickingTimingGuage gauge;
		PickingManager manager = Spot(out gauge);
		PickTimingButton button = GatherScene.Get<PickTimingButton>(manager, "m_timing_button");

		// As the manager does once a spot is chosen: the gauge over the spot, the button under it.
		gauge.Setup(Vector3.zero, 12.0f, (int)PickingManager.PickingType.Cut, 3, 0);
		button.Setup(GameDataManager.SystemText.SearchTextString("picking_timing_button_name", 0));
		Assert.Equal("Tree Lv3", GatherScene.Get<UILabelGradation>(gauge, "m_point_lv").text);

		// The arrow waits, then sweeps from the left end; struck at the centre it is a just hit:
		// the spot loses twice the damage, GP heals and the run stays perfect.
		EngineLoop.Run(5);
		Assert.Equal(-100f, GatherScene.ArrowX(gauge));
		Assert.True(EngineLoop.RunUntil(() => Mathf.Abs(GatherScene.ArrowX(gauge)) <= 12f, 100));
		Strike(manager);
		Assert.Equal(80, GatherScene.Get<int>(manager, "m_picking_hp"));
		Assert.Equal(60, GatherScene.Get<cint>(manager, "m_gp").Value);
		Assert.True(GatherScene.Get<bool>(manager, "m_is_perfect"));
		Assert.Equal(300f * 0.8f, GatherScene.Get<GameObject>(gauge, "m_hp_guage").transform.localScale.x, 3);

		// Struck away from the centre: one damage, and the run is no longer perfect.
		Assert.True(EngineLoop.RunUntil(() => Mathf.Abs(GatherScene.ArrowX(gauge)) > 60f, 100));
		Strike(manager);
		Assert.Equal(70, GatherScene.Get<int>(manager, "m_picking_hp"));
		Assert.False(GatherScene.Get<bool>(manager, "m_is_perfect"));
		Assert.Equal(300f * 0.7f, GatherScene.Get<GameObject>(gauge, "m_hp_guage").transform.localScale.x, 3);
	}

	[Fact]
	public void GaugeJudgesAStrikeByTheArrowsDistanceFromTheCentre()
	{
		EngineLoop.Reset();
		PickingTimingGuage gauge = GatherScene.Gauge(100f, 300f);
		GatherScene.PutArrow(gauge, -12f);
		Assert.Equal(PickingTimingGuage.TimingValue.NICE, gauge.CheckHit());
		GatherScene.PutArrow(gauge, 60f);
		Assert.Equal(PickingTimingGuage.TimingValue.GOOD, gauge.CheckHit());
		GatherScene.PutArrow(gauge, -61f);
		Assert.Equal(PickingTimingGuage.TimingValue.BAD, gauge.CheckHit());
	}

	[Fact]
	public void ArrowThatJumpedAcrossTheCentreInOneFrameCountsAsJust()
	{
		EngineLoop.Reset();
		PickingTimingGuage gauge = GatherScene.Gauge(100f, 300f);
		GatherScene.Set(gauge, "m_move_arrow_x", 33.0f);
		GatherScene.PutArrow(gauge, -20f);
		EngineLoop.Step();
		Assert.True(GatherScene.ArrowX(gauge) > 12f);
		Assert.Equal(PickingTimingGuage.TimingValue.NICE, gauge.CheckHit());
	}

	[Fact]
	public void ArrowTurnsBackAtTheEndOfTheBar()
	{
		EngineLoop.Reset();
		PickingTimingGuage gauge = GatherScene.Gauge(100f, 300f);
		GatherScene.PutArrow(gauge, 95f);
		EngineLoop.Step();
		Assert.Equal(100f, GatherScene.ArrowX(gauge));
		EngineLoop.Step();
		Assert.True(GatherScene.ArrowX(gauge) < 100f);
	}
}
