/*
 * Checks round trips in the Crypt library: block encryption with one key and IV on both sides, the
 * width-specific TypeCryptor encoders, per-character string encryption, the c-prefixed value types
 * that keep an encoded field, and cArray's copy modes. Each test builds its own values, so no
 * state passes between tests.
 */
using System.Reflection;
using System.Text;
using Crypt;
using Xunit;

public class CryptTests
{
	/// <summary>
	/// Returns a new Cryptor set up with fixed key and IV bytes, so separate instances encrypt and
	/// decrypt alike.
	/// </summary>
	static Cryptor Keyed()
	{
		var c = new Cryptor();
		c.SelfSetup(Encoding.UTF8.GetBytes("k1k2k3k4k5k6k7k8k9k0kakbkckdkekf"), Encoding.UTF8.GetBytes("i1i2i3i4i5i6i7i8i9i0iaibicidieif"));
		return c;
	}

	[Fact]
	public void RijndaelRoundTripNeedsTheSameKey()
	{
		byte[] plain = Encoding.UTF8.GetBytes("save data body, longer than one 32-byte block of Rijndael");
		byte[] sealedBytes = Keyed().SelfEncrypt_High(plain);
		Assert.Equal(0, sealedBytes.Length % 32);
		Assert.Equal(plain, Keyed().SelfDecrypt_High(sealedBytes));
		// With Algorithm.None the very same array comes back, not a copy.
		Assert.Same(plain, Keyed().SelfEncrypt(plain, Cryptor.Algorithm.None));
	}

	[Fact]
	public void TypeCryptorRoundTripsEveryWidth()
	{
		int value = int.MinValue, key = 0x12345678, shift = 31;
		// The shift is reduced to each width: 31 % 8 = 7 for sbyte, 31 % 16 = 15 for ushort, and
		// doubled to 62 for long.
		Assert.Equal((sbyte)value, TypeCryptor.DecryptSByte(TypeCryptor.EncryptSByte((sbyte)value, (sbyte)key, shift % 8), (sbyte)key, shift % 8));
		Assert.Equal((ushort)value, TypeCryptor.DecryptUShort(TypeCryptor.EncryptUShort((ushort)value, (ushort)key, shift % 16), (ushort)key, shift % 16));
		Assert.Equal(value, TypeCryptor.DecryptInt(TypeCryptor.EncryptInt(value, key, shift), key, shift));
		long l = (long)value << 20;
		Assert.Equal(l, TypeCryptor.DecryptLong(TypeCryptor.EncryptLong(l, key, shift * 2), key, shift * 2));
	}

	[Fact]
	public void StringCryptRotatesEachCharByTheIv()
	{
		string enc = TypeCryptor.EncryptString("Hello, 世界", "key!", "ivs?");
		Assert.NotEqual("Hello, 世界", enc);
		Assert.Equal("Hello, 世界", TypeCryptor.DecryptString(enc, "key!", "ivs?"));
		// A null input gives an empty string rather than throwing.
		Assert.Equal(string.Empty, TypeCryptor.EncryptString(null, "key", "iv"));
	}

	[Fact]
	public void CTypesKeepTheValueEncodedAndReadItBack()
	{
		cint hp = 1234;
		// Reads the private field by reflection to show it holds EncryptInt_Low(1234), not 1234
		// itself.
		int stored = (int)typeof(cint).GetField("m_value", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hp);
		Assert.Equal(1234, (int)hp);
		Assert.Equal(Cryptor.EncryptInt_Low(1234), stored);
		Assert.True(hp.Equals((cint)1234));
		Assert.Equal(0, hp.CompareTo((cint)1234));

		cfloat rate = 1.2345f;
		// Float and double round trips are compared to three decimal places only.
		Assert.Equal(1.234f, (float)rate, 3);
		cdouble big = -5000000.0019;
		Assert.Equal(-5000000.001, (double)big, 3);
		cbool flag = true;
		Assert.True(flag);
		culong id = ulong.MaxValue;
		Assert.Equal(ulong.MaxValue, (ulong)id);
		cstring name = "名前";
		Assert.Equal("名前", (string)name);
	}

	[Fact]
	public void CArrayCopyModes()
	{
		var a = new cArray<cint, int>(new[] { 1, 2, 3 });
		// A plain copy of a different length returns false and changes nothing; KeepSize
		// overwrites only the overlap (7, 8, 3); Resize takes the source's length.
		Assert.False(a.CopyFrom(new[] { 9, 9 }));
		Assert.Equal(new[] { 1, 2, 3 }, (int[])a);
		a.CopyFrom(new[] { 7, 8 }, CArrayCopyMode.KeepSize);
		Assert.Equal(new[] { 7, 8, 3 }, (int[])a);
		a.CopyFrom(new[] { 4, 5, 6, 7 }, CArrayCopyMode.Resize);
		Assert.Equal(new[] { 4, 5, 6, 7 }, (int[])a);
		var outArr = new int[2];
		a.CopyTo(outArr, CArrayCopyMode.KeepSize);
		Assert.Equal(new[] { 4, 5 }, outArr);
	}
}
