using System;
using UnityEngine;
using Xunit;

public class SaveDataTests
{
	// The settings keep their values in Crypt types (cint, cfloat, cbool). They are saved through
	// SaveData into the file-backed PreviewLabs store that the game sets as its save backend, and
	// a fresh settings object loads the same values back.
	[Fact]
	public void SettingsSavedThroughSaveDataLoadTheSameValues()
	{
		EngineLoop.Reset();
		Type saveData = GameTypes.Get("SaveData");
		GameTypes.Add(new GameObject("SaveData"), "SaveData");
		GameTypes.Call(saveData, null, "SetSaveImpl", GameTypes.New("SaveValuePlayerPrefsPreview"), true);
		GameTypes.Call(saveData, null, "EnableSave");

		object setting = GameTypes.New("GDDSettingData");
		GameTypes.Prop(setting, "SoundBGM_Vol", 0.25f);
		GameTypes.Prop(setting, "GraphicConfig", Enum.Parse(GameTypes.Get("GDDSettingData+GraphicConfigType"), "Low"));
		GameTypes.Prop(setting, "SysPrincessWord_Flag", false);
		sbyte[] encount = { -1, 5, -128, 127, 3 };
		bool[] opened = new bool[40];
		opened[0] = opened[33] = opened[39] = true;
		GameTypes.Call(saveData, null, "BeginSave", true);
		GameTypes.Call(setting.GetType(), setting, "Save");
		GameTypes.Call(saveData, null, "SaveValueSByteArray", "[EncountList]", encount);	// packed four to an int
		GameTypes.Call(saveData, null, "SaveValueBoolArray", "[Opened]", opened);		// packed 32 to an int
		GameTypes.Call(saveData, null, "EndSave", true);
		object common = Enum.Parse(GameTypes.Get("SaveData+SaveType"), "Common");
		Assert.True((bool)GameTypes.Call(saveData, null, "SaveDataFileExist", common));

		object loaded = GameTypes.New("GDDSettingData");
		GameTypes.Call(loaded.GetType(), loaded, "Load");
		Assert.Equal(0.25f, (float)GameTypes.Prop(loaded, "SoundBGM_Vol"));
		Assert.Equal("Low", GameTypes.Prop(loaded, "GraphicConfig").ToString());
		Assert.False((bool)GameTypes.Prop(loaded, "SysPrincessWord_Flag"));
		Assert.Equal(encount, (sbyte[])GameTypes.Call(saveData, null, "LoadValueSByteArray", "[EncountList]"));
		Assert.Equal(opened, (bool[])GameTypes.Call(saveData, null, "LoadValueBoolArray", "[Opened]"));
	}

	[Fact]
	public void WritesOutsideBeginAndEndSaveAreDropped()
	{
		EngineLoop.Reset();
		Type saveData = GameTypes.Get("SaveData");
		GameTypes.Add(new GameObject("SaveData"), "SaveData");
		GameTypes.Call(saveData, null, "EnableSave");
		GameTypes.Call(saveData, null, "SaveValueInt", "[Outside]", 7);
		Assert.Equal(0, (int)GameTypes.Call(saveData, null, "LoadValueInt", "[Outside]"));
	}
}
