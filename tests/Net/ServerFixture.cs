// Starts the stand-in game server (stubs/GameServer) inside the test run, on a free loopback port,
// and stops it again. Tests.csproj needs <ProjectReference Include="../stubs/GameServer/GameServer.csproj" />.
// Point the client at it with GDDNetworkSystemData.httpServers[0].config_server = fixture.Url.
using System;
using System.IO;
using LitJson;

public sealed class ServerFixture : IDisposable
{
	public GameServer.Server Server { get; private set; }
	/// <summary>An empty folder served under /a/; masters for master_diffs go in its masters/ folder.</summary>
	public readonly string AssetsDir;
	readonly string m_store;
	readonly bool m_maintenance;

	/// <summary>The server's root, e.g. http://127.0.0.1:41189/, which is also its config server URL.</summary>
	public string Url { get { return Server.Url; } }

	public ServerFixture() : this(false)
	{
	}

	public ServerFixture(bool _maintenance)
	{
		AssetsDir = Path.Combine(Path.GetTempPath(), "gameserver-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(AssetsDir, "masters"));
		m_store = AssetsDir + ".store.json";
		m_maintenance = _maintenance;
		Server = new GameServer.Server(new GameServer.Options { AssetsDir = AssetsDir, StoreFile = m_store, Maintenance = _maintenance });
		Server.Start();
	}

	/// <summary>
	/// Writes _json at the dotted _path of the server's store file ("shops.1030201", or
	/// "players." + id + ".data.Friends"), as a run's store is edited between starts, and starts
	/// the server again on its port; sessions carry over.
	/// </summary>
	public void Keep(string _path, string _json)
	{
		Server.Stop();
		JsonData at = File.Exists(m_store) ? JsonMapper.ToObject(File.ReadAllText(m_store)) : new JsonData();
		JsonData store = at;
		string[] parts = _path.Split('.');
		for (int i = 0; i < parts.Length - 1; i++) {
			if (!at.IsObject || !at.Keys.Contains(parts[i])) {
				at[parts[i]] = new JsonData();
				at[parts[i]].SetJsonType(JsonType.Object);
			}
			at = at[parts[i]];
		}
		at[parts[parts.Length - 1]] = JsonMapper.ToObject(_json);
		File.WriteAllText(m_store, store.ToJson());
		Server = new GameServer.Server(new GameServer.Options { AssetsDir = AssetsDir, StoreFile = m_store, Maintenance = m_maintenance, Port = Server.Port });
		Server.Start();
	}

	/// <summary>What the server's store holds at the dotted _path, as it saved it after the last call; null if nothing.</summary>
	public JsonData Held(string _path)
	{
		JsonData at = JsonMapper.ToObject(File.ReadAllText(m_store));
		foreach (string part in _path.Split('.')) {
			if (at == null || !at.IsObject || !at.Keys.Contains(part)) {
				return null;
			}
			at = at[part];
		}
		return at;
	}

	public void Dispose()
	{
		Server.Stop();
		Directory.Delete(AssetsDir, true);
		File.Delete(m_store);
	}
}
