using System;
using System.Threading;
using UnityEngine;
using libgss;
using Net;
using Xunit;

// The persistent object the program keeps its network parts on, made once per process since
// TaskPlayer and AssetDownloader keep their first instance: the engine client installed as libgss'
// transport (as GameManager does), the task player and the asset downloader.
public static class NetScene
{
	static GameObject s_scene;

	/// <summary>The scene, with the session cleared and the program's consumer secret set.</summary>
	public static GameObject Open()
	{
		if (s_scene == null) {
			// Requests, the stand-in server and unpacking each block a pool thread while they run.
			ThreadPool.SetMinThreads(32, 32);
			// The engine's requests send their body at once, with no "Expect: 100-continue" wait.
			System.Net.ServicePointManager.Expect100Continue = false;
			s_scene = new GameObject("Net");
			UnityEngine.Object.DontDestroyOnLoad(s_scene);
			s_scene.AddComponent<UtHttpClient>();
			s_scene.AddComponent<Net.TaskPlayer>();
			s_scene.AddComponent<Net.AssetDownloader>();
		}
		libgss.HttpClient.resetInstance();
		libgss.HttpClient.setInstance(s_scene.GetComponent<UtHttpClient>().GetImplInstance());
		libgss.Network net = libgss.Network.instance;
		net.consumerSecret = "YOUR_CONSUMER_SECRET";
		net.authToken = string.Empty;
		net.signatureKey = string.Empty;
		net.playerId = string.Empty;
		net.gdkey = string.Empty;
		net.udkey = string.Empty;
		return s_scene;
	}

	/// <summary>
	/// Runs frames until _done holds, for at most 30 seconds: downloads, file writes and unpacking run
	/// on threads of their own, in real time.
	/// </summary>
	public static bool RunUntil(Func<bool> _done)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(30);
		while (!_done()) {
			if (DateTime.UtcNow > end) {
				return false;
			}
			EngineLoop.Step();
			Thread.Sleep(1);
		}
		return true;
	}

	/// <summary>Config server, then a device key and a login, as the startup does.</summary>
	public static void Login(string _configServer)
	{
		Open();
		int code = 0;
		Network.instance.initWithConfigServer(_configServer, "1.0.0", "android", (c, m) => code = c);
		Assert.True(RunUntil(() => code != 0));
		Assert.Equal(libGSSCode.HTTP_OK, code);

		Network.instance.pfapkey = "test-apkey";
		PFApiResponse keys = null;
		PFApiRequest init = new PFApiRequest(PFApiRequest.RequestApi.uds_init_pfdata);
		init.setCallback(x => keys = x);
		Network.instance.send(init);
		Assert.True(RunUntil(() => keys != null));
		PFApiResponse created = null;
		PFApiRequest create = new PFApiRequest(PFApiRequest.RequestApi.uds_new_pfdata);
		create.setCallback(x => created = x);
		Network.instance.send(create);
		Assert.True(RunUntil(() => created != null));
		Assert.True(created.IsSuccess);
		Network.instance.gdkey = JSONHelper.GetString(created.GetJson(), "gdkey");

		LoginResponse login = null;
		LoginRequest req = new LoginRequest(string.Empty, string.Empty, "android", "android");
		req.setCallback(x => login = x);
		Network.instance.send(req);
		Assert.True(RunUntil(() => login != null));
		Assert.True(login.success);
	}

	/// <summary>
	/// The game's network task manager: NetTask keeps its first instance, so one the engine's reset
	/// destroyed is let go before a new one is made.
	/// </summary>
	public static NetTask Tasks()
	{
		System.Reflection.FieldInfo first = typeof(NetTask).GetField("Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
		if ((NetTask)first.GetValue(null) == null) {
			first.SetValue(null, null);
		}
		NetTask tasks = new GameObject("NetTask").AddComponent<NetTask>();
		s_error = Prefab.Fill(Wiring.Child(tasks.gameObject, "NetErrorMsg").AddComponent<MenuNetErrorMsg>());
		Wiring.Set(tasks, "m_ErrMsgWin", s_error);     // the window a refused request opens, as the first scene holds it
		return tasks;
	}

	static MenuNetErrorMsg s_error;

	/// <summary>Taps NetTask's error window away if it shows, as the player does; true if it showed.</summary>
	public static bool TapError()
	{
		bool shown = s_error != null && s_error.gameObject.activeSelf && !s_error.IsClicked;
		if (shown) {
			Wiring.Call(s_error, "OnButtonClick");
		}
		return shown;
	}

	public static ActionResult Run(NetAction _action)
	{
		ActionTask task = new ActionTask();
		ActionResult result = null;
		task.Add(_action, (r, a) => result = r);
		int id = TaskPlayer.RegistTask(task);
		Assert.True(RunUntil(() => TaskPlayer.IsEndTask(id)));
		return result;
	}
}
