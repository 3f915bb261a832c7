// The start program: does the engine's part and no more. It builds the first scene's objects from the
// project's own classes, found by name as the engine finds a scene's scripts, points the config server
// at the stand-in game server on loopback, and runs the frame loop up to the limit of frames or seconds.
//   dotnet build start/Start.csproj -nologo -v q && mono start/bin/Debug/net48/Start.exe [--frames N] [--seconds S] [--server URL]
// Without --server it starts the stand-in game server (stubs/GameServer) in this process, on a steady port.
using System;
using System.Reflection;
using UnityEngine;

static class Program
{
	const int LocalPort = 47615;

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
			// On a steady port, so the server the game caches from one run is there again in the next.
			local = new GameServer.Server(new GameServer.Options { Port = LocalPort });
			try { local.Start(); }
			catch (System.ComponentModel.Win32Exception e)
			{
				UnityEngine.Debug.LogError("start: port " + LocalPort + " is taken (" + e.Message + "): start a server apart and give --server URL");
				return 1;
			}
			server = local.Url;
		}
		SetConfigServer(server);

		// The first scene. Its root holds the managers and the game manager's HTTP client (an
		// inspector reference); the logos hang below it, so the loader, which hides the scene while
		// the logos show, turns the root back on and the managers keep running while it loads.
		// It is laid out inactive and woken once the inspector fields are set, as a loaded scene is.
		GameObject root = new GameObject("SceneMain");
		root.SetActive(false);
		foreach (string name in new[] { "GameManager", "SoundManager", "SceneLoader", "SceneManager", "PurchaseManager", "SaveData", "Net.AssetDownloader", "Net.TaskPlayer", "SceneMain",
			"MovieManager", "EasyCapture", "ShaderBank", "IconManager", "TextureUIHelper", "NetCharaImageManager" })
			Add(root, name);
		Set(root.GetComponent("GameManager"), "m_HttpClient", Add(root, "UtHttpClient"));
		Set(root.GetComponent("MovieManager"), "m_prefab_2d_root", Child(root, "MoviePrefab2DRoot"));
		Set(root.GetComponent("IconManager"), "m_LoadingSprite", Child(root, "IconLoadingSprite"));
		Set(root.GetComponent("TextureUIHelper"), "m_LoadingSprite", Child(root, "TextureLoadingSprite"));
		// NetTask sits below the root, kept with it, and is hidden with the scene while the loader
		// remakes PlayDataManager, which its Update reads. Its error window holds what it looks up.
		GameObject netTask = Child(root, "NetTask"), errWin = Child(netTask, "NetErrorMsg");
		Component errMsg = Add(errWin, "MenuNetErrorMsg");
		Set(errMsg, "m_win_lbl", Child(errWin, "WinLabel").AddComponent<UILabel>());
		Set(errMsg, "m_btn_lbl", Child(errWin, "BtnLabel").AddComponent<UILabel>());
		Set(errMsg, "m_url_btn", Child(errWin, "UrlButton"));
		Set(errMsg, "m_back_tex", Child(errWin, "BackTexture").AddComponent<UITexture>());
		Set(errMsg, "m_window", Child(errWin, "Window"));
		Set(errMsg, "m_button", Child(errWin, "Button"));
		Set(Add(netTask, "NetTask"), "m_ErrMsgWin", errMsg);
		GameObject logo = new GameObject("Logo"), logoCri = new GameObject("LogoCRI"), info = new GameObject("SceneInfo");
		foreach (GameObject go in new[] { logo, logoCri, info }) go.transform.parent = root.transform;
		Set(root.GetComponent("SceneMain"), "m_Logo", logo);
		Set(root.GetComponent("SceneMain"), "m_LogoCRI", logoCri);
		Set(root.GetComponent("SceneMain"), "m_SceneInfo", info);
		root.SetActive(true);
		// The startup component logs in once the loader ("MAIN") is gone, then reserves the title.
		Add(new GameObject("SceneState_MainScene"), "SceneState_MainScene");
		GameObject loaderObject = new GameObject("MAIN"), loading = new GameObject("Loading");
		loaderObject.SetActive(false);
		loaderObject.transform.parent = root.transform;
		loading.transform.parent = loaderObject.transform;
		Component loader = Add(loaderObject, "MainLoader");
		Set(loader, "m_TaltetiaLogo", logo);
		Set(loader, "m_CRILogo", logoCri);
		Set(loader, "m_Loading", loading);
		loaderObject.SetActive(true);

		DateTime end = DateTime.Now.AddSeconds(seconds);
		int frame = 0;
		string state = "";
		while (frame < frames && DateTime.Now < end)
		{
			EngineLoop.Step();
			frame++;
			// The game's own Debug class prints nothing, so the scene state it reaches is told here.
			ISceneState now = global::SceneManager.Instance != null ? global::SceneManager.Instance.NowSceneState : null;
			if (now != null && now.SceneName() != state)
				UnityEngine.Debug.Log("start: frame " + frame + ": scene state " + (state = now.SceneName()));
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

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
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
