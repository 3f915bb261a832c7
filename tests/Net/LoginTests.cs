using System.Collections;
using libgss;
using Xunit;

// The startup login as the title runs it: GnLogin through the config server named in
// GDDNetworkSystemData.httpServers[0].config_server, the device keys and the game server login.
[Collection("Net")]
public class LoginTests
{
	[Fact]
	public void StartupLogsInThroughTheConfigServer()
	{
		using (ServerFixture server = new ServerFixture()) {
			UnityEngine.GameObject scene = NetScene.Open();
			if (scene.GetComponent<SaveData>() == null) {
				scene.AddComponent<SaveData>();
			}
			SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
			if (PlayDataManager.Instance == null) {
				new PlayDataManager();
			}
			GDDNetworkSystemData.httpServers[0].config_server = server.Url;
			GDDNetworkSystemData nsys = PlayDataManager.NetworkSystemData;
			// Emptied and saved first, so the match with HTTP_CLIENT_VERSION at the end can only
			// come from this login writing it.
			nsys.configVersion = string.Empty;
			nsys.Save();

			GnLogin login = new GnLogin();
			login.InitStartupConnection();
			IEnumerator run = login.StartupConnection();
			Assert.True(NetScene.RunUntil(() => !run.MoveNext()));

			Assert.False(string.IsNullOrEmpty(Network.instance.authToken));
			Assert.False(string.IsNullOrEmpty(nsys.gdkey));
			Assert.Equal(Network.instance.playerId, nsys.playerId);
			// The stored host has no trailing slash, so the fixture's URL is trimmed before
			// comparing.
			Assert.Equal(server.Url.TrimEnd('/'), nsys.configHttpHost);
			Assert.Equal(GameManager.HTTP_CLIENT_VERSION, nsys.configVersion);
		}
	}
}
