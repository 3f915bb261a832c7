/*
 * Each test drives one job through the client classes and checks its visible result: a field
 * written then read back, the server clock, an asset pack fetched from the manifest and unpacked,
 * and the zip unpacker's check phase.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using libgss;
using Net;
using Xunit;

/// <summary>
/// xUnit runs this collection apart from every other collection, so these tests never overlap while
/// they use Network.instance and the static downloader state.
/// </summary>
[CollectionDefinition("Net", DisableParallelization = true)]
public class NetCollection
{
}

// The network jobs through the client's own classes, against the stand-in server on loopback.
[Collection("Net")]
public class NetJobTests
{
	[Fact]
	public void StoredFieldIsReadBack()
	{
		using (ServerFixture server = new ServerFixture()) {
			NetScene.Login(server.Url);
			CommonAction.RequestParam_common_update_field write = new CommonAction.RequestParam_common_update_field();
			write.update_field = "gold";
			write.value = 1234;
			// A write is counted done only when the transport reports success and the action's own
			// response says is_ok.
			ActionResult written = NetScene.Run(ActionApi.CommonAction_common_update_field(write));
			Assert.True(written.success);
			Assert.True(ActionApi.CommonAction_common_update_fieldResponse(written).is_ok);

			GameDataStoredAction.RequestParam_get_gamedata_by_name read = new GameDataStoredAction.RequestParam_get_gamedata_by_name();
			read.game_data_type = GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.gold;
			GameDataStoredAction.ResponseParam_get_gamedata_by_name res = ActionApi.GameDataStored_get_gamedata_by_nameResponse(NetScene.Run(ActionApi.GameDataStored_get_gamedata_by_name(read)));
			Assert.True(res.is_ok);
			Assert.Equal(1234, res.gold);
		}
	}

	[Fact]
	public void ServerTimeIsNow()
	{
		using (ServerFixture server = new ServerFixture()) {
			NetScene.Login(server.Url);
			// The server time is taken as correct if it lies within a minute of the local clock
			// either way.
			GetServerTimeAction.ResponseParam_get_time res = ActionApi.GetServerTime_get_timeResponse(NetScene.Run(ActionApi.GetServerTime_get_time()));
			Assert.True(res.is_ok);
			Assert.InRange((DateTime.Now - res.local_time).TotalSeconds, -60, 60);
		}
	}

	[Fact]
	public void AssetPackIsDownloadedAndUnpacked()
	{
		using (ServerFixture server = new ServerFixture()) {
			// A fresh name on each run keeps a file left by an earlier run from passing the unpack
			// check.
			string name = "pack-" + Guid.NewGuid().ToString("N") + ".zip";
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(server.AssetsDir, name)))) {
				zip.PutNextEntry(new ZipEntry("net-test/" + name + ".txt"));
				byte[] text = System.Text.Encoding.UTF8.GetBytes("unpacked");
				zip.Write(text, 0, text.Length);
			}
			// The manifest names the zip as asset 1; its version "7" is what CurrentAssetVersion
			// must read after the download.
			File.WriteAllText(Path.Combine(Path.Combine(server.AssetsDir, "masters"), "AssetManagementAndroid.json"),
				"{\"version\":\"7\",\"documents\":[{\"asset_id\":1,\"asset_version\":\"2\",\"asset_path\":\"" + name + "\"}]}");
			NetScene.Login(server.Url);

			AssetDownloader.ResetError();
			// Zero and empty mark nothing as installed, so the manifest's version counts as newer
			// and the pack is fetched.
			AssetDownloader.CurrentAssetID = 0;
			AssetDownloader.CurrentAssetVersion = string.Empty;
			AssetDownloader.BasePath = Network.instance.publicAssetRoot;
			AssetDownloader.TargetAssetType = AssetDownloader.AssetType.Public;
			Assert.True(AssetDownloader.StartCheckAsset(true));
			Assert.True(NetScene.RunUntil(() => AssetDownloader.IsEndCheckAsset() && AssetDownloader.IsDone()));

			Assert.False(AssetDownloader.HasError());
			Assert.Equal("7", AssetDownloader.CurrentAssetVersion);
			string unpacked = Path.Combine(Path.Combine(UnityEngine.Application.persistentDataPath, "net-test"), name + ".txt");
			Assert.Equal("unpacked", File.ReadAllText(unpacked));
			// After unpacking, the downloaded zip is gone from persistentDataPath.
			Assert.False(File.Exists(Path.Combine(UnityEngine.Application.persistentDataPath, name)));
			File.Delete(unpacked);
		}
	}

	// The check after unpacking reads each file whole; the frames go on while it runs.
	[Fact]
	public void FramesGoOnWhileAnUnpackedFileIsChecked()
	{
		string dir = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		string zipPath = Path.Combine(dir, "pack.zip");
		using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipPath))) {
			zip.PutNextEntry(new ZipEntry("big.bin"));
			// Sixty-four blocks of one MiB each give a 64 MiB entry, large enough that reading it
			// whole spans many frames.
			byte[] block = new byte[1024 * 1024];
			for (int i = 0; i < 64; i++) zip.Write(block, 0, block.Length);
		}
		ZipSystem unpack = new UnityEngine.GameObject("zip").AddComponent<ZipSystem>();
		unpack.UnpackStart(zipPath, Path.Combine(dir, "out"));
		// Waits until every file is written, so the frames counted next belong to the check alone.
		Assert.True(NetScene.RunUntil(() => unpack.GetAllFileNum() > 0 && unpack.GetCompleteFileNum() == unpack.GetAllFileNum()));
		int frames = 0;
		Assert.True(NetScene.RunUntil(() => { frames++; return unpack.IsFinish(); }));
		Assert.Equal(0, unpack.GetError());
		Assert.True(frames > 10, frames + " frames while checking");
		UnityEngine.Object.DestroyImmediate(unpack.gameObject);
		Directory.Delete(dir, true);
	}
}
