// Starts the stand-in game server (stubs/GameServer) inside the test run, on a free loopback port,
// and stops it again. Tests.csproj needs <ProjectReference Include="../stubs/GameServer/GameServer.csproj" />.
// Point the client at it with GDDNetworkSystemData.httpServers[0].config_server = fixture.Url.
using System;
using System.IO;

public sealed class ServerFixture : IDisposable
{
	public readonly GameServer.Server Server;
	/// <summary>An empty folder served under /a/; masters for master_diffs go in its masters/ folder.</summary>
	public readonly string AssetsDir;

	/// <summary>The server's root, e.g. http://127.0.0.1:41189/, which is also its config server URL.</summary>
	public string Url { get { return Server.Url; } }

	public ServerFixture() : this(false)
	{
	}

	/// <summary>_store, when given, is the store file's first text (JSON), beside the assets folder.</summary>
	public ServerFixture(bool _maintenance, string _store = null)
	{
		AssetsDir = Path.Combine(Path.GetTempPath(), "gameserver-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(AssetsDir, "masters"));
		if (_store != null) {
			File.WriteAllText(AssetsDir + ".json", _store);
		}
		Server = new GameServer.Server(new GameServer.Options { AssetsDir = AssetsDir, Maintenance = _maintenance, StoreFile = AssetsDir + ".json" });
		Server.Start();
	}

	public void Dispose()
	{
		Server.Stop();
		Directory.Delete(AssetsDir, true);
		File.Delete(AssetsDir + ".json");
	}
}
