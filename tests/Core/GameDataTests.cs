using System.Text;
using Crypt;
using Xunit;

public class GameDataTests
{
	// The text table is built the way GameDataManager builds every table: the file's bytes are
	// Rijndael-encrypted, the interpreter decrypts them through the registered callback, and the
	// table's tags fill it.
	[Fact]
	public void TextTableBuiltFromEncryptedBytesIsFoundById()
	{
		var cryptor = new Cryptor();
		cryptor.SelfSetup(Encoding.UTF8.GetBytes("0123456789abcdef0123456789abcdef"), Encoding.UTF8.GetBytes("fedcba9876543210fedcba9876543210"));
		byte[] plain = ParamBin.Make(
			new object[] { "TEXT_INFO_BEGIN", 2 },
			new object[] { "TEXT_INFO", "sys_hello", 0, "Hello\\nworld" },
			new object[] { "TEXT_INFO", "sys_hello", 1, "Bye" },
			new object[] { "TEXT_INFO_END" });
		byte[] file = cryptor.SelfEncrypt_High(plain);
		Assert.NotEqual(plain, file);

		var text = new GDSText();
		ScriptInterpreter.RegisterCallbackOnDecrypt(cryptor.SelfDecrypt_High);
		try { text.Build(file); }
		finally { ScriptInterpreter.ClearCallbackOnDecrypt(); }

		Assert.Equal("Hello\nworld", text.SearchTextString("sys_hello"));
		Assert.Equal("Bye", text.SearchTextString("sys_hello", 1));
		Assert.Equal(string.Empty, text.SearchTextString("sys_missing"));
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
