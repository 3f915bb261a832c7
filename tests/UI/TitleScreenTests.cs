using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The title: TitleScript as the title menu builds it, with the touch-start login run through the
// stand-in game server, after the startup connection the game makes before the title.
[Collection("Net")]
public class TitleScreenTests
{
	/// <summary>The scene the title runs in: the network and task objects, the save, the master data it reads.</summary>
	internal static void OpenScene(ServerFixture _server)
	{
		EngineLoop.Reset();
		NetScene.Open();
		new GameObject("SaveData").AddComponent<SaveData>();
		SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
		if (PlayDataManager.Instance == null) {
			new PlayDataManager();
		}
		if (GameDataManager.Instance == null) {
			new GameDataManager();
		}
		NetScene.Tasks();
		new UICtrlManager().Initialize();                  // as GameManager does
		CharaMakeTests.JobParams();

		GDDNetworkSystemData.httpServers[0].config_server = _server.Url;
		GDDNetworkSystemData nsys = PlayDataManager.NetworkSystemData;
		nsys.configVersion = string.Empty;
		nsys.Save();
		GnLogin startup = new GnLogin();
		startup.InitStartupConnection();
		IEnumerator run = startup.StartupConnection();
		Assert.True(NetScene.RunUntil(() => !run.MoveNext()));
	}

	static TitleScript OpenTitle()
	{
		GameObject menu = new GameObject("TitleMenu");
		menu.SetActive(false);
		TitleScript title = Prefab.Fill(menu.AddComponent<TitleScript>());
		menu.SetActive(true);
		return title;
	}

	[Fact]
	public void TitleLogsInAtTouchStartAndShowsItsMenu()
	{
		using (ServerFixture server = new ServerFixture()) {
			OpenScene(server);
			libgss.Network.instance.authToken = string.Empty;
			var errors = new List<string>();
			Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
			Application.logMessageReceived += log;
			TitleScript title = OpenTitle();
			UIPanel common = Wiring.Get<UIPanel>(title, "m_CommonMenu");

			EngineLoop.Step();
			Assert.False(UICtrlManager.IsEnableControl(ControlType.Menu));
			Assert.False(Wiring.Get<UIPanel>(title, "m_TitlePanel").gameObject.activeSelf);
			bool shown = NetScene.RunUntil(() => common.gameObject.activeSelf && MenuFade.IsFadeIn());
			Application.logMessageReceived -= log;
			UICtrlManager.EnableControl();                 // the title gives control back only after the menu character
			Assert.Empty(errors);
			Assert.True(shown);

			GDDNetworkSystemData nsys = PlayDataManager.NetworkSystemData;
			Assert.False(string.IsNullOrEmpty(libgss.Network.instance.authToken));
			Assert.Equal(libgss.Network.instance.gdkey, nsys.gdkey);
			Assert.Equal(libgss.Network.instance.playerId, nsys.playerId);
			Assert.False(Wiring.Get<UIPanel>(title, "m_TouchStartPanel").gameObject.activeSelf);
			Assert.False(title.ExistsChara);
		}
	}

	[Fact]
	public void NoticeCheckAskedWithEveryCheckMaskedOffEnds()
	{
		using (ServerFixture server = new ServerFixture()) {
			OpenScene(server);
			GameObject notices = new GameObject("NoticeCheck");
			notices.AddComponent<NoticeCheck>();
			try {
				MenuFade.PlayFadeIn(false, 0f, MenuFade.FadeDepth.Bottom, true);
				// a new or quick game start asks with every check masked off, then waits on IsChecking
				NoticeCheck.RequestImmidiate(NoticeCheck.CHECK_MASK.NEWS | NoticeCheck.CHECK_MASK.LETTER | NoticeCheck.CHECK_MASK.FRIEND_PRESENT | NoticeCheck.CHECK_MASK.FRIEND_APPLY);
				EngineLoop.Run(3);
				Assert.False(NoticeCheck.IsChecking());
			} finally {
				Object.Destroy(notices);
			}
		}
	}

	static ISceneState LeaveTitle(MsSceneState_Title.NEXT_SCENE _next)
	{
		Wiring.Set(SceneManager.Instance, "m_next_scene_state", null);
		new MsSceneState_Title().RequestEndScene(null, new TitleScript.ChangeSceneParam { next_scene = (int)_next });
		return Wiring.Get<ISceneState>(SceneManager.Instance, "m_next_scene_state");
	}

	[Fact]
	public void NewStartGoesToCharacterMakingAndAFirstGameStartToTheOpening()
	{
		EngineLoop.Reset();
		if (PlayDataManager.Instance == null) {
			new PlayDataManager();
		}
		if (SceneManager.Instance == null) {
			GameObject go = new GameObject("SceneManager");
			go.AddComponent<SceneManager>().enabled = false;   // holds the reservation, changes no scene
		}
		Assert.IsType<MsSceneState_CharaMake>(LeaveTitle(MsSceneState_Title.NEXT_SCENE.TO_CHARA_MAKE));
		Assert.IsType<MsSceneState_GodDice>(LeaveTitle(MsSceneState_Title.NEXT_SCENE.TO_GAME_START));
	}
}
