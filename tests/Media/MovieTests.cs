using System.IO;
using UnityEngine;
using Xunit;

// Movies: MovieManager serves requests only under the engine's Pro licence (CRI's native plug-ins
// need it), which the stand-in engine does not have; the player it builds runs the same way.
public class MovieTests
{
	[Fact]
	public void MoviePlaysToItsEndAndKeepsTheScreenAwakeMeanwhile()
	{
		EngineLoop.Reset();
		string dir = Path.Combine(Application.streamingAssetsPath, "Movie");
		Directory.CreateDirectory(dir);
		string path = Path.Combine(dir, "opening.usm");
		File.WriteAllBytes(path, new byte[16]);

		// As MovieManager's LoadRequest builds it: the CRI player prepared, then the game's player
		// set to play when ready, fading its sound in over a second.
		GameObject go = new GameObject("opening");
		CriManaPlayer mana = go.AddComponent<CriManaPlayer>();
		mana.SetFile(null, path, CriManaPlayer.SetMode.New);
		mana.Prepare();
		MoviePlayerSofdec player = go.AddComponent<MoviePlayerSofdec>();
		player.Setup(mana, true, 1.0f);
		Assert.False(player.IsReady());

		Assert.True(EngineLoop.RunUntil(player.IsPlaying, 10));
		Assert.True(MoviePlayer.IsMoviePlaySomeOne());
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		Assert.Equal(0f, player.GetVolume());

		Assert.True(EngineLoop.RunUntil(player.IsEnd, 10));
		Object.Destroy(go);
		EngineLoop.Step();
		Assert.False(MoviePlayer.IsMoviePlaySomeOne());
		Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
	}

	[Fact]
	public void ManagersServeNothingWithoutTheEngineProLicence()
	{
		EngineLoop.Reset();
		GameObject managers = new GameObject("Managers");
		managers.AddComponent<MovieManager>();
		managers.AddComponent<SoundManager>();
		Assert.True(MovieManager.IsAwaked());
		Assert.True(SoundManager.IsAwaked());

		Assert.Null(MovieManager.LoadRequest("opening"));
		Assert.Null(SoundManager.LoadSoundSet("SE_COMMON"));
		Assert.Null(SoundManager.Play(SND_TYP.SE, 20010));
		Assert.True(SoundManager.IsStopAll());
	}
}
