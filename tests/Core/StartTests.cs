using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The start as start/Program.cs lays out the first scene: after the loader, the startup component
// logs in against the stand-in game server and reserves the title, whose scene is then loaded; a
// later request registered with NetTask reaches the server and its result comes back.
[Collection("Net")]
public class StartTests
{
	[Fact]
	public void FirstSceneLogsInAndReachesTheTitle()
	{
		using (ServerFixture server = new ServerFixture()) {
			EngineLoop.Reset();
			GDDNetworkSystemData.httpServers[0].config_server = server.Url;
			libgss.Network.instance.authToken = "";
			GameObject root = new GameObject("SceneMain");
			foreach (Type t in new[] { typeof(GameManager), typeof(SoundManager), typeof(SceneLoader), typeof(SceneManager), typeof(SaveData), typeof(Net.AssetDownloader), typeof(Net.TaskPlayer),
				typeof(MovieManager), typeof(EasyCapture), typeof(ShaderBank), typeof(IconManager), typeof(TextureUIHelper) })
				root.AddComponent(t);
			Wiring.Set(root.GetComponent<GameManager>(), "m_HttpClient", root.AddComponent<UtHttpClient>());
			// Another test's server, cached in the saved settings, would fail and wait for a tap on Retry.
			SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
			PlayDataManager.NetworkSystemData.configVersion = string.Empty;
			PlayDataManager.NetworkSystemData.Save();
			GameObject netTask = Wiring.Child(root, "NetTask");
			Wiring.Set(netTask.AddComponent<NetTask>(), "m_ErrMsgWin", Prefab.Fill(Wiring.Child(netTask, "NetErrorMsg").AddComponent<MenuNetErrorMsg>()));
			new GameObject("SceneState_MainScene").AddComponent<SceneState_MainScene>();
			GameObject loaderObject = new GameObject("MAIN");
			loaderObject.SetActive(false);
			MainLoader loader = loaderObject.AddComponent<MainLoader>();
			GameObject logo = new GameObject("Logo"), cri = new GameObject("LogoCRI");
			logo.transform.parent = root.transform;
			cri.transform.parent = root.transform;
			Wiring.Set(loader, "m_TaltetiaLogo", logo);
			Wiring.Set(loader, "m_CRILogo", cri);
			loaderObject.SetActive(true);

			Assert.True(EngineLoop.RunUntil(() => SceneManager.Instance.NowSceneState is MsSceneState_Title, 1500));
			Assert.False(string.IsNullOrEmpty(libgss.Network.instance.authToken));

			// A screen's request after the login goes through NetTask to the server and back.
			int id = NetTask.Regist(Net.ActionApi.GetServerTime_get_time());
			Assert.NotEqual(0, id);
			Assert.True(EngineLoop.RunUntil(() => NetTask.IsDone(id), 300));
			Assert.True(Net.ActionApi.GetServerTime_get_timeResponse(NetTask.GetResult(id)).is_ok);
		}
	}
}
