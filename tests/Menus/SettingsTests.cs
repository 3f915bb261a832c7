using Xunit;

// The settings screen's BGM slider writes the volume into the setting data and the master
// volume; the setting data is saved with the rest of the play data and read back at start.
[Collection("Menus")]
public class SettingsTests
{
	[Fact]
	public void BgmVolumeSetOnTheSliderIsKeptInTheSaveData()
	{
		new UnityEngine.GameObject("SaveData").AddComponent<SaveData>();
		SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }

		new MenuSettings.MenuSettingSytemTabLoop().OnValueChangeSound(0.25f);
		Assert.Equal(0.25f, SoundManager.GetMasterVolume(SND_CATEGORY.BGM));
		PlayDataManager.Save_SettingData();

		PlayDataManager.SoundBGM_Vol = 1.0f;
		PlayDataManager.SettingData.Load();
		Assert.Equal(0.25f, PlayDataManager.SoundBGM_Vol);
	}
}
