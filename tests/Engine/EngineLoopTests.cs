using System.Collections;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one static world, so tests that run frames must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The project's behaviours run through the stand-in engine's frame loop.
public class EngineLoopTests
{
	[Fact]
	public void ArrowSpinsThenSlidesOntoItsTarget()
	{
		EngineLoop.Reset();
		var go = new GameObject("arrow");
		var spin = go.AddComponent<MenuSpin>();
		spin.m_curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		spin.m_callback_target = go;
		spin.m_callback_method = "OnSpinEnd";
		var arrow = go.AddComponent<ArrowTest>();   // Awake picks the target angle and the slide count
		arrow.m_spin = spin;
		arrow.m_slide_curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		Assert.False(spin.IsPlaying);

		EngineLoop.Step();                          // Start plays the spin, Update moves it
		Assert.True(spin.IsPlaying);
		Assert.True(EngineLoop.RunUntil(() => !spin.IsPlaying, 1000));

		// The spin stops short by the slides, and each slide adds m_slide_rot: it lands on the target.
		float z = go.transform.localEulerAngles.z;
		Assert.True(Mathf.Abs(Mathf.DeltaAngle(z, arrow.m_target_rot)) < 0.01f, z + " vs " + arrow.m_target_rot);
	}

	static IEnumerator Steps(System.Collections.Generic.List<string> log)
	{
		log.Add("begin");
		yield return null;
		yield return Inner(log);
		yield return new WaitForSeconds(1f);
		log.Add("end");
	}

	static IEnumerator Inner(System.Collections.Generic.List<string> log)
	{
		log.Add("inner");
		yield return null;
	}

	[Fact]
	public void GlobalCoroutinePausesWithItsObjectAndEndsWhenItIsDestroyed()
	{
		EngineLoop.Reset();
		var owner = new GameObject("owner");
		var log = new System.Collections.Generic.List<string>();
		GlobalCoroutine gc = GlobalCoroutine.CreateCoroutine(owner);
		gc.StartCoroutine(Steps(log));
		Assert.Equal(new[] { "begin" }, log);

		owner.SetActive(false);                     // paused while the owner is inactive
		EngineLoop.Run(10);
		Assert.Equal(new[] { "begin" }, log);

		owner.SetActive(true);
		Assert.True(EngineLoop.RunUntil(() => log.Count == 3, 100));
		Assert.Equal(new[] { "begin", "inner", "end" }, log);

		log.Clear();
		gc.StartCoroutine(Steps(log));
		Object.Destroy(owner);
		EngineLoop.Run(3);                          // the owner goes at the end of the frame, then the runner follows
		Assert.True(owner == null);
		Assert.True(gc == null);
		Assert.Null(GameObject.Find("GlobalCoroutine[owner]"));
		Assert.DoesNotContain("end", log);
	}

	static IEnumerator Late(System.Collections.Generic.List<string> log)
	{
		yield return null;
		log.Add("child");
	}

	static IEnumerator WaitsForChild(Coroutiner _c, System.Collections.Generic.List<string> log)
	{
		yield return _c.StartChild(Late(log), null);
		log.Add("after child");
	}

	[Fact]
	public void CoroutinerStartedAtOnceWaitsForTheChildItFirstYields()
	{
		var c = new Coroutiner();
		var log = new System.Collections.Generic.List<string>();
		c.StartImmediate(WaitsForChild(c, log));
		for (int i = 0; i < 10 && c.Count > 0; i++) {
			c.MoveNext();
		}
		Assert.Equal(new[] { "child", "after child" }, log);
	}

	static IEnumerator Nested(System.Collections.Generic.List<string> log)
	{
		yield return Inner(log);
		log.Add("nested");
	}

	static IEnumerator Outer(System.Collections.Generic.List<string> log)
	{
		yield return Nested(log);
		log.Add("outer");
	}

	[Fact]
	public void MainMenuCoroutinerRunsAnEnumeratorNestedInAYieldedOne()
	{
		var c = new MainMenuCoroutiner();
		var log = new System.Collections.Generic.List<string>();
		c.StartCoroutine(Outer(log));
		for (int i = 0; i < 10; i++) {
			c.MoveNext();
		}
		Assert.Equal(new[] { "inner", "nested", "outer" }, log);
	}
}
