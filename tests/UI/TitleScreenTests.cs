using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The title: TitleScript from its menu through the login at the touch of the title.
[Collection("Net")]
public class TitleScreenTests
{
	[Fact]
	public void TitleLogsInAndOffersNewStart()
	{
		using (ServerFixture server = new ServerFixture()) {
			EngineLoop.Reset();
			GameObject net = NetScene.Open();
			new GameObject("SaveData").AddComponent<SaveData>();
			SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
			if (PlayDataManager.Instance == null) {
				new PlayDataManager();
			}
			if (GameDataManager.Instance == null) {
				new GameDataManager();
			}
			GDDNetworkSystemData.httpServers[0].config_server = server.Url;
			GDDNetworkSystemData nsys = PlayDataManager.NetworkSystemData;
			nsys.configVersion = string.Empty;
			nsys.Save();
			GnLogin startup = new GnLogin();
			startup.InitStartupConnection();
			System.Collections.IEnumerator run = startup.StartupConnection();
			Assert.True(NetScene.RunUntil(() => !run.MoveNext()));

			GameObject gm = new GameObject("GameManager");
			gm.SetActive(false);
			gm.AddComponent<GameManager>().enabled = false;
			gm.SetActive(true);
			new GameObject("NetTask").AddComponent<NetTask>();
			new GameObject("CharaManager").AddComponent<CharaManager>();
			var rows = new List<object[]> { new object[] { "CHARA_PARAM_LIST_BEG", 4 } };
			for (int job = 1; job <= 4; ++job) {
				var prm = new object[38];
				prm[0] = "CHARA_PARAM";
				prm[1] = job;
				for (int i = 2; i < prm.Length; ++i) {
					prm[i] = 1;
				}
				rows.Add(prm);
				rows.Add(new object[] { "CHARA_PARAM_INIT_EQUIP", 10000 + job, 0, 0, 0 });
			}
			GameDataManager.CharaParam.Build(ParamBin.Make(rows.ToArray()));
			var logs = new List<string>();
			Application.LogCallback cb = (c, st, t) => { logs.Add(t + ": " + c); };
			Application.logMessageReceived += cb;

			GameObject menu = new GameObject("TitleMenu");
			menu.SetActive(false);
			TitleScript title = Prefab.Fill(menu.AddComponent<TitleScript>());
			Wiring.Get<MenuCommonButton>(title, "m_NewStartButton").gameObject.SetActive(false);
			menu.SetActive(true);
			bool ok = NetScene.RunUntil(() => Wiring.Get<MenuCommonButton>(title, "m_NewStartButton").gameObject.activeSelf);
			Application.logMessageReceived -= cb;
			var co = Wiring.Get<Coroutiner>(title, "m_coroutiner");
			foreach (object item in (System.Collections.IEnumerable)Wiring.Get<object>(co, "m_EnumItemList")) {
				object en = item.GetType().GetProperty("Enumrator").GetValue(item);
				string d = en.GetType().Name;
				foreach (var f in en.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)) d += " " + f.Name + "=" + f.GetValue(en);
				logs.Add(d);
				if (d.Contains("TouchStartConnection")) { object gl = en.GetType().GetField("<>4__this").GetValue(en); logs.Add("state=" + Wiring.Get<object>(gl, "m_touchstart_connection_state") + " err=" + Wiring.Get<object>(gl, "m_err_msg")); }
			}
			Assert.True(ok, "token=" + libgss.Network.instance.authToken + " fadeout=" + MenuFade.IsFadeOut() + " fadein=" + MenuFade.IsFadeIn() + " notice=" + NoticeCheck.IsChecking() + "\n" + string.Join("\n", logs));
			Assert.Equal("", string.Join("\n", logs));
		}
	}
}
