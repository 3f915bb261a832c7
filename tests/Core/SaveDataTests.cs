using UnityEngine;
using Xunit;

public class SaveDataTests
{
	// The settings keep their values in Crypt types (cint, cfloat, cbool). They are saved through
	// SaveData into the file-backed PreviewLabs store that the game sets as its save backend, and
	// a fresh settings object loads the same values back; arrays are packed several to an int.
	[Fact]
	public void SettingsSavedThroughSaveDataLoadTheSameValues()
	{
		EngineLoop.Reset();
		new GameObject("SaveData").AddComponent<SaveData>();
		SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
		SaveData.EnableSave();

		var setting = new GDDSettingData();
		setting.SoundBGM_Vol = 0.25f;
		setting.GraphicConfig = GDDSettingData.GraphicConfigType.Low;
		setting.SysPrincessWord_Flag = false;
		sbyte[] encount = { -1, 5, -128, 127, 3 };
		bool[] opened = new bool[40];
		opened[0] = opened[33] = opened[39] = true;
		SaveData.BeginSave(true);
		setting.Save();
		SaveData.SaveValueSByteArray("[EncountList]", encount);
		SaveData.SaveValueBoolArray("[Opened]", opened);
		SaveData.EndSave(true);
		Assert.True(SaveData.SaveDataFileExist(SaveData.SaveType.Common));

		var loaded = new GDDSettingData();
		loaded.Load();
		Assert.Equal(0.25f, loaded.SoundBGM_Vol);
		Assert.Equal(GDDSettingData.GraphicConfigType.Low, loaded.GraphicConfig);
		Assert.False(loaded.SysPrincessWord_Flag);
		Assert.Equal(encount, SaveData.LoadValueSByteArray("[EncountList]"));
		Assert.Equal(opened, SaveData.LoadValueBoolArray("[Opened]"));
	}

	[Fact]
	public void WritesOutsideBeginAndEndSaveAreDropped()
	{
		EngineLoop.Reset();
		new GameObject("SaveData").AddComponent<SaveData>();
		SaveData.EnableSave();
		SaveData.SaveValueInt("[Outside]", 7);
		Assert.Equal(0, SaveData.LoadValueInt("[Outside]"));
	}

	// The player data keeps the time of the last play as two 32-bit halves; a save loaded back
	// gives the same time.
	[Fact]
	public void PlayerDataLoadsThePlayTimeItSaved()
	{
		EngineLoop.Reset();
		new GameObject("SaveData").AddComponent<SaveData>();
		SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
		SaveData.EnableSave();
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		PlayDataManager.DeleteInstance();
		new PlayDataManager();
		CharaMakeTests.JobParams();
		System.Threading.Thread.Sleep(50);			// the play time a new player data starts with is older

		System.DateTime before = System.DateTime.Now;
		SaveData.BeginSave(true);
		PlayDataManager.PlayerData.Save();
		SaveData.EndSave(true);

		PlayDataManager.PlayerData.Load(string.Empty);
		Assert.InRange(PlayDataManager.PlayerData.PrevPlayDate, before, System.DateTime.Now);
	}

	// A base tag pushed inside another and popped gives the outer tag back, also before any
	// save has turned on the base-tag flag: a value saved after the pop loads under the outer tag.
	[Fact]
	public void PoppedInnerTagGivesTheOuterTagBack()
	{
		EngineLoop.Reset();
		new GameObject("SaveData").AddComponent<SaveData>();
		SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
		SaveData.EnableSave();
		PreviewLabs.PlayerPrefs.IsUsePPBaseTag = false;

		SaveData.BeginSave(false);
		SaveData.PushBaseTag("[Outer]");
		SaveData.SaveValueInt("[AfterPop]", 0);			// the store keeps its file from earlier runs
		SaveData.PushBaseTag("[Outer][Inner]");
		SaveData.PopBaseTag();
		SaveData.SaveValueInt("[AfterPop]", 7);
		SaveData.PopBaseTag();
		SaveData.EndSave(true);

		SaveData.PushBaseTag("[Outer]");
		Assert.Equal(7, SaveData.LoadValueInt("[AfterPop]"));
		SaveData.PopBaseTag();
	}
}
