using UnityEngine;
using Xunit;

// The settings screen as the bag opens it (MenuBug.RunMainMenu): the scene is hidden while it is
// shown; its BGM slider writes the volume into the setting data and the master volume; its back
// button closes it, shows the scene again and saves, so the volume is read back at the next start.
[Collection("Menus")]
public class SettingsTests
{
	// A loaded prefab, held by the menu loader apart from the scene (under the hidden _holder).
	static T Loaded<T>(GameObject _holder, string _name) where T : Component
	{
		return Prefab.Fill(Prefab.Loaded(_holder, _name).AddComponent<T>());
	}

	// The settings screen with its five tabs, a back button and one row, the BGM slider.
	static void SettingsPrefab(GameObject _holder)
	{
		MenuSettings prefab = Loaded<MenuSettings>(_holder, "MainMenuSettings");
		var obj = new MenuSettings.Obj { m_AgeParnet = Wiring.Child(prefab.gameObject, "Age") };
		obj.m_TabSet.m_Tabs = new MainMenuCommon.TabObj[(int)MenuSettings.Loop.Num];
		for (int i = 0; i < obj.m_TabSet.m_Tabs.Length; i++) {
			obj.m_TabSet.m_Tabs[i] = new MainMenuCommon.TabObj { m_Parent = Wiring.Child(prefab.gameObject, "Tab" + i) };
			Wiring.Child(obj.m_TabSet.m_Tabs[i].m_Parent, "Button").AddComponent<MenuCommonButton>();
		}
		obj.ButtonBack = Wiring.Child(prefab.gameObject, "ButtonBack");
		MenuCommonButton back = obj.ButtonBack.AddComponent<MenuCommonButton>();
		back.Object = prefab.gameObject;
		back.MethodName = "OnBackButtonClick";
		Wiring.Set(prefab, "m_Obj", obj);
		Wiring.Set(prefab.m_setting_conveyer, "m_PanelSize", new Vector2(400f, 300f));
		prefab.m_setting_conveyer.m_ObjectSize = new Vector2(400f, 60f);
		GameObject row = Wiring.Child(_holder, "BgmRow");
		row.AddComponent<UISlider>();
		prefab.m_setting_item_array = new[] { new MenuSettings.SettingItemData { m_Obj = row, m_Type = MenuSettings.SettingItemType.BGMSlider } };
		Wiring.Set(Loaded<MenuAgeSetting>(_holder, "AgeSetting"), "m_now_select", new UISprite[0]);
	}

	[Fact]
	public void BgmVolumeSetOnTheScreenIsSavedWhenItsBackButtonClosesIt()
	{
		EngineLoop.Reset();
		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		new GameObject("GameManager").AddComponent<GameManager>();
		new GameObject("SaveData").AddComponent<SaveData>();
		SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
		SaveData.EnableSave();                          // as in play, after the login
		GameObject holder = new GameObject("Loaded");
		holder.SetActive(false);
		SettingsPrefab(holder);
		GameObject scene = new GameObject("Field");         // with the banner, hint and common UI the screen reaches
		Prefab.Make<NoticeBanner>("NoticeBanner").transform.parent = scene.transform;
		Prefab.Make<MenuTutorial>("MenuTutorial").transform.parent = scene.transform;
		Prefab.Make<MenuCommonUI>("MenuCommonUI").transform.parent = scene.transform;

		PlayDataManager.SoundBGM_Vol = 1.0f;            // the slider opens at full volume
		Assert.True(MenuBug.RunMainMenu(scene.transform, MenuBug.Menu.Settings));
		MenuSettings menu = null;
		Assert.True(EngineLoop.RunUntil(() => (menu = Object.FindObjectOfType<MenuSettings>()) != null && MenuFade.IsFadeIn(), 300));
		Assert.False(scene.activeSelf);

		menu.GetComponentInChildren<UISlider>().sliderValue = 0.3f;
		Assert.Equal(0.3f, SoundManager.GetMasterVolume(SND_CATEGORY.BGM));
		Wiring.Get<MenuSettings.Obj>(menu, "m_Obj").ButtonBack.SendMessage("OnClick");
		Assert.True(EngineLoop.RunUntil(() => scene.activeSelf && MenuFade.IsFadeIn(), 300));
		Assert.True(menu == null);                      // the screen's root is destroyed

		PlayDataManager.SoundBGM_Vol = 1.0f;
		PlayDataManager.SettingData.Load();
		Assert.Equal(0.3f, PlayDataManager.SoundBGM_Vol);
		SaveData.Clear(SaveData.SaveType.Common, true);  // later tests start with no game saved
	}

	[Fact]
	public void SnsConnectWhoseConfirmWindowIsNotLoadedLeavesTheScreenUsable()
	{
		EngineLoop.Reset();
		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		new GameObject("GameManager").AddComponent<GameManager>();
		new GameObject("SaveData").AddComponent<SaveData>();
		SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
		SaveData.EnableSave();
		GameObject holder = new GameObject("Loaded");
		holder.SetActive(false);
		SettingsPrefab(holder);                         // no YesNoWindow among the loaded prefabs
		GameObject scene = new GameObject("Field");
		Prefab.Make<NoticeBanner>("NoticeBanner").transform.parent = scene.transform;
		Prefab.Make<MenuTutorial>("MenuTutorial").transform.parent = scene.transform;
		Prefab.Make<MenuCommonUI>("MenuCommonUI").transform.parent = scene.transform;

		Assert.True(MenuBug.RunMainMenu(scene.transform, MenuBug.Menu.Settings));
		MenuSettings menu = null;
		Assert.True(EngineLoop.RunUntil(() => (menu = Object.FindObjectOfType<MenuSettings>()) != null && MenuFade.IsFadeIn(), 300));
		Assert.True(GameManager.IsEnableUIControl());

		menu.SendMessage("OnTwitterConnectBtnClick", menu.gameObject);   // the Twitter connect button
		EngineLoop.Run(30);
		Assert.True(GameManager.IsEnableUIControl());   // no prompt came up, and the screen takes taps again

		Wiring.Get<MenuSettings.Obj>(menu, "m_Obj").ButtonBack.SendMessage("OnClick");
		Assert.True(EngineLoop.RunUntil(() => scene.activeSelf && MenuFade.IsFadeIn(), 300));
		SaveData.Clear(SaveData.SaveType.Common, true);
	}
}
