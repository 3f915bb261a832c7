using UnityEngine;
using Xunit;

// Start-up as the first scene runs it: the managers, and the loader with its logos, under the
// engine stand-in's frame loop. The game's classes are taken by name, as the engine takes a
// scene's scripts, so this file builds even while they are pending.
public class StartupTests
{
	[Fact]
	public void MainLoaderShowsTheLogosLoadsAndEnds()
	{
		EngineLoop.Reset();
		foreach (string name in new[] { "GameManager", "SceneLoader", "SceneManager" })
			GameTypes.Add(new GameObject(name), name);
		var scene = new GameObject("SceneInfo");
		var loaderObject = new GameObject("MainLoader");
		loaderObject.SetActive(false);
		Component loader = GameTypes.Add(loaderObject, "MainLoader");
		GameObject logo = new GameObject("Logo"), cri = new GameObject("LogoCRI"), loading = new GameObject("Loading");
		foreach (GameObject go in new[] { logo, cri, loading }) go.transform.parent = loaderObject.transform;
		GameTypes.Field(loader, "m_TaltetiaLogo", logo);
		GameTypes.Field(loader, "m_CRILogo", cri);
		GameTypes.Field(loader, "m_Loading", loading);
		loaderObject.SetActive(true);

		Assert.False(scene.activeSelf);			// hidden while the logos show
		Assert.True(logo.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => loaderObject == null, 3000));

		// The data managers were made (the data files are missing: the tables stay empty) and the
		// scene is shown again.
		Assert.NotNull(GameTypes.Call(GameTypes.Get("GameDataManager"), null, "get_Instance"));
		Assert.NotNull(GameTypes.Call(GameTypes.Get("PlayDataManager"), null, "get_Instance"));
		Assert.True(scene.activeSelf);
	}
}
