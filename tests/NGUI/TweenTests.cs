using UnityEngine;
using Xunit;

public class TweenTests
{
	// The battle-start window fades out over its 0.3 s with a TweenAlpha on its panel; the tween's
	// callWhenFinished ("OnFinishedFadeout", sent to the window) deactivates it.
	[Fact]
	public void HideWindowFadesOutAndFinishedCallbackDeactivatesTheWindow()
	{
		EngineLoop.Reset();
		var go = new GameObject("BattleStartWindow");
		var panel = go.AddComponent<UIPanel>();
		var window = go.AddComponent<MenuBattleStartWindow>();

		window.HideWindow();
		EngineLoop.Run(4);
		Assert.True(go.activeSelf);
		Assert.InRange(panel.alpha, 0.01f, 0.99f);

		Assert.True(EngineLoop.RunUntil(() => !go.activeSelf, 60));
		Assert.Equal(0f, panel.alpha);
		Assert.False(go.GetComponent<TweenAlpha>().enabled);
	}
}
