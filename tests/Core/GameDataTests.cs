using System;
using System.IO;
using System.Text;
using Crypt;
using UnityEngine;
using Xunit;

public class GameDataTests
{
	const uint HERB = 20100001;		// a consumable

	// The game-data job as the first scene runs it: the item tables lie under the data root's
	// Resources encrypted as the game's tables are (Crypt.Cryptor.SelfEncrypt_High under the key
	// and IV placeholders); GameManager's wake starts GameDataManager, which decrypts and builds
	// them, and the item lookups give the tables' values.
	[Fact]
	public void EncryptedItemTablesLoadThroughTheStartAndAreLookedUp()
	{
		var cryptor = new Cryptor();
		cryptor.SelfSetup(Encoding.UTF8.GetBytes("CRYPT_KEY_PLACEHOLDER__32_BYTES_"), Encoding.UTF8.GetBytes("CRYPT_SALT_PLACEHOLDER_32_BYTES_"));
		string root = EngineLoop.DataRoot;
		EngineLoop.DataRoot = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));
		try {
			Write(cryptor, "Data/Item/item_config.cfg.bytes", ParamBin.Make(
				new object[] { "ITEM_CONSUME_LIST_BEG", 1 },
				new object[] { "ITEM_CONSUME", (int)HERB, "name_herb", "desc_herb", 0, 99, 10, 1, 0, 30, 15, 1, 0 }));
			Write(cryptor, "Text/Item/item_text_ja.cfg.bytes", ParamBin.Make(
				new object[] { "NOUN_INFO", "name_herb", 0, "", "", "", "Herb", "", "", "", "", 0, 0, 0, 0 },
				new object[] { "TEXT_INFO", "desc_herb", 0, "Heals\\na little" }));
			EngineLoop.Reset();
			GameDataManager.DeleteInstance();
			PlayDataManager.DeleteInstance();
			new GameObject("GameManager").AddComponent<GameManager>();

			GDSItemConfig.BaseInfo herb = GameDataManager.ItemConfig.SearchAll(HERB);
			Assert.Equal("Herb", herb.GetName());
			Assert.Equal("Heals\na little", herb.GetDescText());
			Assert.Equal(new uint[] { 99, 10, 30, 15 }, new[] { herb.stack_max, herb.stack_group, herb.price_buy, herb.price_sell });
		} finally {
			EngineLoop.Reset();
			Directory.Delete(EngineLoop.DataRoot, true);
			EngineLoop.DataRoot = root;
		}
	}

	// A table asked for at once (LoadGameData) while its load in the background (LoadAsyncGameData)
	// still waits on the file's request: the load at once ends by itself, as the frames that would
	// move the other one on don't come while it runs.
	[Fact]
	public void TableLoadedAtOnceWhileItsBackgroundLoadWaitsDoesNotHang()
	{
		const string FILE = "Data/Item/item_later.cfg.bytes";
		string root = EngineLoop.DataRoot;
		EngineLoop.DataRoot = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));
		try {
			EngineLoop.Reset();
			GameDataManager.DeleteInstance();
			PlayDataManager.DeleteInstance();
			new GameObject("GameManager").AddComponent<GameManager>();
			GameDataManager.LoadAsyncGameData(GameDataManager.DataType.ItemConfig, FILE);
			EngineLoop.Step();		// the loader starts the file's request
			var now = new System.Threading.Thread(() => GameDataManager.LoadGameData(GameDataManager.DataType.ItemConfig, FILE)) { IsBackground = true };
			now.Start();
			Assert.True(now.Join(10000));
			Assert.True(EngineLoop.RunUntil(() => !GameDataManager.IsLoadingGameData, 30));
		} finally {
			EngineLoop.Reset();
			Directory.Delete(EngineLoop.DataRoot, true);
			EngineLoop.DataRoot = root;
		}
	}

	static void Write(Cryptor _cryptor, string _path, byte[] _table)
	{
		string file = Path.Combine(EngineLoop.DataRoot, "Resources", _path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, _cryptor.SelfEncrypt_High(_table));
	}

	[Fact]
	public void UnknownTagIsSkippedAndTheRestIsBuilt()
	{
		var text = new GDSText();
		text.Build(ParamBin.Make(
			new object[] { "NO_SUCH_TAG", 1 },
			new object[] { "TEXT_INFO", "a", 0, "x" },
			new object[] { "TEXT_INFO", "b" }));		// too few arguments: refused
		Assert.Equal("x", text.SearchTextString("a"));
		Assert.Null(text.SearchText("b"));
	}

	[Fact]
	public void CollectionPresizedRefusesExtraAndListModeShowsAfterSetup()
	{
		var sized = new GDSBase.Collection<string>();
		sized.Setup(1);
		Assert.True(sized.Add(7, "seven"));
		Assert.False(sized.Add(8, "eight"));
		Assert.Equal("seven", sized.Search(7));

		var list = new GDSBase.Collection<string>();
		list.Add("k", "v");
		Assert.Empty(list.Array);
		list.Setup();
		Assert.Equal(new[] { "v" }, list.Array);
		Assert.Equal("v", list.Search("k"));
	}
}
