/*
 * Tests the gauge's strike judgement at fixed arrow positions, and how the arrow moves per frame.
 * Each test resets the engine loop and builds a fresh gauge with a half length of 100.
 */
using UnityEngine;
using Xunit;

// The timing gauge's rules: how a strike is judged and how the arrow sweeps.
public class GatherGaugeTests
{
	[Fact]
	public void GaugeJudgesAStrikeByTheArrowsDistanceFromTheCentre()
	{
		EngineLoop.Reset();
		PickingTimingGuage gauge = GatherScene.Gauge(100f, 300f);
		GatherScene.PutArrow(gauge, -12f);
		// The judgement is symmetric about the centre: -12 is NICE, 60 is GOOD and -61 is BAD.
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
		// Starting at -20, a step of 33 lands at 13, just past the NICE distance. The check still
		// gives NICE because the arrow crossed the centre during that frame.
		Wiring.Set(gauge, "m_move_arrow_x", 33.0f);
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
		// From 95, one step stops exactly at the bar's end, 100, and the next step moves the arrow
		// back.
		GatherScene.PutArrow(gauge, 95f);
		EngineLoop.Step();
		Assert.Equal(100f, GatherScene.ArrowX(gauge));
		EngineLoop.Step();
		Assert.True(GatherScene.ArrowX(gauge) < 100f);
	}
}
