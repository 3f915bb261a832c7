using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

// Sound on the CRI stand-in: a cue sheet (ACB file) loaded as a SoundSetADX and its cues played
// as SoundDataADX on a CriAtomSource, the way SoundManager joins them (its own Play is closed
// without the engine's Pro licence, see MovieTests).
public class SoundTests
{
	// An @UTF table as the ACB format stores it: big-endian, one type per column, all per row.
	static byte[] Utf(string[] _names, byte[] _types, params object[][] _rows)
	{
		var strings = new MemoryStream();
		var data = new MemoryStream();
		var rows = new MemoryStream();
		System.Func<string, int> str = s => { int at = (int)strings.Length; byte[] b = Encoding.UTF8.GetBytes(s + "\0"); strings.Write(b, 0, b.Length); return at; };
		System.Action<MemoryStream, long, int> be = (m, v, n) => { for (int i = n - 1; i >= 0; i--) m.WriteByte((byte)(v >> (8 * i))); };
		str("<NULL>");
		var columns = new MemoryStream();
		foreach (string name in _names) { columns.WriteByte(0); be(columns, str(name), 4); }
		int width = 0;
		for (int c = 0; c < _names.Length; c++) { columns.GetBuffer()[c * 5] = (byte)(0x50 | _types[c]); width += _types[c] == 0xB ? 8 : 4; }
		foreach (object[] row in _rows)
			for (int c = 0; c < _names.Length; c++)
			{
				if (_types[c] == 0xA) be(rows, str((string)row[c]), 4);
				else if (_types[c] == 0xB) { byte[] t = (byte[])row[c]; be(rows, data.Length, 4); be(rows, t.Length, 4); data.Write(t, 0, t.Length); }
				else be(rows, (long)row[c], 4);
			}
		int rowsAt = 24 + (int)columns.Length, stringsAt = rowsAt + (int)rows.Length, dataAt = stringsAt + (int)strings.Length;
		var table = new MemoryStream();
		table.Write(Encoding.ASCII.GetBytes("@UTF"), 0, 4);
		be(table, dataAt + data.Length, 4);
		be(table, 1, 2); be(table, rowsAt, 2); be(table, stringsAt, 4); be(table, dataAt, 4); be(table, 0, 4);
		be(table, _names.Length, 2); be(table, width, 2); be(table, _rows.Length, 4);
		foreach (MemoryStream m in new[] { columns, rows, strings, data }) table.Write(m.ToArray(), 0, (int)m.Length);
		return table.ToArray();
	}

	// A cue sheet with an effect of 0.5 s (id 20010) and a looping BGM (id 100).
	static SoundSetADX LoadCueSheet(string _name)
	{
		byte[] names = Utf(new[] { "CueName", "CueIndex" }, new byte[] { 0xA, 4 }, new object[] { "se_decide", 0L }, new object[] { "bgm_town", 1L });
		byte[] cues = Utf(new[] { "CueId", "Length" }, new byte[] { 4, 4 }, new object[] { 20010L, 500L }, new object[] { 100L, 0xFFFFFFFFL });
		byte[] acb = Utf(new[] { "CueNameTable", "CueTable" }, new byte[] { 0xB, 0xB }, new object[] { names, cues });
		string dir = Path.Combine(Application.streamingAssetsPath, "SoundCri");
		Directory.CreateDirectory(dir);
		File.WriteAllBytes(Path.Combine(dir, _name + ".acb"), acb);

		SoundSetADX set = new SoundSetADX();
		Assert.True(set.LoadSoundSet(_name));
		return set;
	}

	static SoundDataADX Play(SoundSetADX _set, SND_TYP _typ, int _id, string _cue)
	{
		CriAtomSource source = new GameObject("Sound_" + _cue).AddComponent<CriAtomSource>();
		source.cueSheet = _set.GetCueSheetName();
		source.cueName = _cue;
		SoundDataADX snd = new SoundDataADX(_typ, _set, new AUDIO_CTX_INTERNAL_ADX(_id, _cue));
		snd.Setup(source, 1.0f);
		CriAtomExPlayback playback = source.Play();
		snd.SetPlayback(ref playback);
		return snd;
	}

	[Fact]
	public void CueSheetLoadsAndAnEffectAndABgmPlayAndStop()
	{
		EngineLoop.Reset();
		new GameObject("CriWareInitializer").AddComponent<CriWareInitializer>();
		SoundSetADX set = LoadCueSheet("SE_COMMON");
		Assert.Equal("SE_COMMON", set.GetSoundSetName());

		SoundDataADX se = Play(set, SND_TYP.SE, 20010, "se_decide");
		SoundDataADX bgm = Play(set, SND_TYP.BGM, 100, "bgm_town");
		Assert.True(se.IsPlaying());
		Assert.True(bgm.IsPlaying());

		// The effect ends by itself after its half second; the BGM loops until stopped.
		Assert.True(EngineLoop.RunUntil(se.IsEnd, 30));
		Assert.True(bgm.IsPlaying());
		bgm.Stop(0f);
		EngineLoop.Step();
		Assert.True(bgm.IsEnd());

		set.OnDestroy();
		Assert.Null(CriAtom.GetAcb("SE_COMMON"));
	}

	[Fact]
	public void StopWithAFadeLowersTheVolumeFirstAndCannotBeUndone()
	{
		EngineLoop.Reset();
		new GameObject("CriWareInitializer").AddComponent<CriWareInitializer>();
		SoundDataADX bgm = Play(LoadCueSheet("BGM_TOWN"), SND_TYP.BGM, 100, "bgm_town");
		EngineLoop.Step();

		bgm.Stop(1.0f);
		bgm.SetVolume(1.0f);            // ignored while the fade-out runs
		for (int i = 0; i < 15; i++) { bgm.Update(); EngineLoop.Step(); }
		Assert.True(bgm.IsPlaying());
		Assert.True(bgm.GetVolume() < 1.0f && bgm.GetVolume() > 0.0f);

		for (int i = 0; i < 20 && !bgm.IsEnd(); i++) { bgm.Update(); EngineLoop.Step(); }
		Assert.True(bgm.IsEnd());
		Assert.Equal(0f, bgm.GetVolume());
	}
}
