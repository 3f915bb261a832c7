// The start program: does the engine's part and no more. It builds the first scene's objects from the
// project's own classes, found by name as the engine finds a scene's scripts, points the config server
// at the stand-in game server on loopback, and runs the frame loop until the game quits or the limit.
//   dotnet run --project start/Start.csproj -- [--frames N] [--seconds S] [--server URL]
// Without --server it starts the stand-in game server (stubs/GameServer) in this process.
using System;
using System.Reflection;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = 900;
		double seconds = 60;
		string server = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
			else if (args[i] == "--seconds") seconds = double.Parse(args[i + 1]);
			else if (args[i] == "--server") server = args[i + 1];
		}
		GameServer.Server local = null;
		if (server == null)
		{
			local = new GameServer.Server(new GameServer.Options());
			local.Start();
			server = local.Url;
		}
		SetConfigServer(server);

		// The first scene: the managers first, then the loader with its logos and loading objects
		// (blank placeholders), which hides the rest of the scene while it shows the logos.
		foreach (string name in new[] { "GameManager", "SoundManager", "SceneLoader", "SceneManager", "PurchaseManager" })
			Add(new GameObject(name), name);
		GameObject logo = new GameObject("Logo"), logoCri = new GameObject("LogoCRI"), loading = new GameObject("Loading");
		GameObject sceneMain = new GameObject("SceneMain");
		Component main = Add(sceneMain, "SceneMain");
		Set(main, "m_Logo", logo);
		Set(main, "m_LogoCRI", logoCri);
		Set(main, "m_SceneInfo", new GameObject("SceneInfo"));
		GameObject loaderObject = new GameObject("MainLoader");
		loaderObject.SetActive(false);
		Component loader = Add(loaderObject, "MainLoader");
		logo.transform.parent = loaderObject.transform;
		logoCri.transform.parent = loaderObject.transform;
		loading.transform.parent = loaderObject.transform;
		Set(loader, "m_TaltetiaLogo", logo);
		Set(loader, "m_CRILogo", logoCri);
		Set(loader, "m_Loading", loading);
		loaderObject.SetActive(true);

		DateTime end = DateTime.Now.AddSeconds(seconds);
		int frame = 0;
		while (frame < frames && DateTime.Now < end && !EngineLoop.QuitRequested)
		{
			EngineLoop.Step();
			frame++;
		}
		UnityEngine.Debug.Log("start: stopped after " + frame + " frames (" + Time.time.ToString("0.0") + " s of game time)");
		if (local != null) local.Stop();
		return 0;
	}

	static Component Add(GameObject go, string typeName)
	{
		Type type = Type.GetType(typeName + ", Assembly-CSharp");
		if (type == null)
		{
			UnityEngine.Debug.LogWarning("start: " + typeName + " is not in the build yet (pending): the scene goes on without it");
			return null;
		}
		return go.AddComponent(type);
	}

	static void Set(Component component, string field, object value)
	{
		if (component == null) return;
		FieldInfo info = component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (info != null) info.SetValue(component, value);
	}

	static void SetConfigServer(string url)
	{
		Type data = Type.GetType("GDDNetworkSystemData, Assembly-CSharp");
		if (data == null)
		{
			UnityEngine.Debug.LogWarning("start: GDDNetworkSystemData is not in the build yet (pending): no config server is set");
			return;
		}
		Array servers = (Array)data.GetField("httpServers").GetValue(null);
		object first = servers.GetValue(0);
		first.GetType().GetField("config_server").SetValue(first, url);
		servers.SetValue(first, 0);
		UnityEngine.Debug.Log("start: config server " + url);
	}
}
