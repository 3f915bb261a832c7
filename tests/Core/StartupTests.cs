using System.Reflection;
using UnityEngine;
using Xunit;

// Start-up as the first scene runs it: the managers, and the loader with its logos, under the
// engine stand-in's frame loop. The logos hang below the game manager's object, which the loader
// turns back on, so the asset loader keeps running while the data loads.
public class StartupTests
{
	[Fact]
	public void MainLoaderShowsTheLogosLoadsAndEnds()
	{
		EngineLoop.Reset();
		GameObject root = new GameObject("GameManager");
		root.AddComponent<GameManager>();
		new GameObject("SceneLoader").AddComponent<SceneLoader>();
		new GameObject("SceneManager").AddComponent<SceneManager>();
		var scene = new GameObject("SceneInfo");
		var loaderObject = new GameObject("MainLoader");
		loaderObject.SetActive(false);
		MainLoader loader = loaderObject.AddComponent<MainLoader>();
		GameObject logo = new GameObject("Logo"), cri = new GameObject("LogoCRI"), loading = new GameObject("Loading");
		foreach (GameObject go in new[] { logo, cri }) go.transform.parent = root.transform;
		loading.transform.parent = loaderObject.transform;
		Wiring.Set(loader, "m_TaltetiaLogo", logo);
		Wiring.Set(loader, "m_CRILogo", cri);
		Wiring.Set(loader, "m_Loading", loading);
		loaderObject.SetActive(true);

		Assert.False(scene.activeSelf);			// hidden while the logos show
		Assert.True(logo.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => loaderObject == null, 3000));

		// The data managers were made (the data files are missing: the tables stay empty) and the
		// scene is shown again.
		Assert.NotNull(GameDataManager.Instance);
		Assert.NotNull(PlayDataManager.Instance);
		Assert.True(scene.activeSelf);
	}
}
