using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The tab set and the cursor that the character making loops switch their pages and items with,
// the blur trail a sprite is given and the wave text the menus play their labels with.
public class MenuCommonPartsTests
{
	enum Page { Sex, Body }

	static MainMenuCommon.CursorElement Element(string name, List<string> log)
	{
		var elem = new MainMenuCommon.CursorElement();
		elem.m_Parent = new GameObject(name);
		elem.m_ActiveChangeFunc = (e, on) => log.Add(e.Name + (on ? "+" : "-"));
		return elem;
	}

	[Fact]
	public void CursorKeepsOneElementActiveAndReportsEachChange()
	{
		EngineLoop.Reset();
		var log = new List<string>();
		var cursor = new MainMenuCommon.Cursor();
		cursor.m_Elements = new[] { Element("001", log), Element("002", log) };

		cursor.SetActiveCursor(cursor.m_Elements[1].m_Parent);
		Assert.Same(cursor.m_Elements[1], cursor.ActiveElement);
		cursor.SetActiveCursor("001");
		Assert.Same(cursor.m_Elements[0], cursor.ActiveElement);
		cursor.SetActiveCursor(string.Empty);
		Assert.Null(cursor.ActiveElement);
		Assert.Equal(new[] { "002+", "002-", "001+", "001-" }, log);
	}

	[Fact]
	public void ActiveTabCarriesItsLoopAndCannotBePressedAgain()
	{
		EngineLoop.Reset();
		var tabs = new MainMenuCommon.TabSet();
		tabs.m_Tabs = new MainMenuCommon.TabObj[2];
		for (int i = 0; i < 2; ++i)
		{
			var go = new GameObject("tab" + i);
			tabs.m_Tabs[i] = new MainMenuCommon.TabObj { m_Parent = go, m_Button = go.AddComponent<MenuCommonButton>() };
		}
		tabs.m_Tabs[0].m_Param = Page.Sex;
		tabs.m_Tabs[1].m_Param = Page.Body;
		tabs.Setup();
		Assert.Same(tabs.m_Tabs[0], tabs.ActiveTab);

		tabs.SetActiveTab(tabs.m_Tabs[1].m_Button.gameObject);
		Assert.Equal((int)Page.Body, (int)tabs.ActiveTab.m_Param);
		Assert.True(tabs.m_Tabs[1].m_Button.IsButtonLock);
		Assert.False(tabs.m_Tabs[0].m_Button.IsButtonLock);

		tabs.IsActive = false;
		Assert.False(tabs.m_Tabs[0].m_Parent.activeSelf);
	}

	// A blur trail behind a tinted sprite, as the quest card's telop gets one: frame after frame
	// the copies keep the sprite's tint.
	[Fact]
	public void BlurCopiesKeepTheTintOfTheirSprite()
	{
		EngineLoop.Reset();
		var sprite = new GameObject("telop").AddComponent<UISprite>();
		sprite.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		MenuCommonBlur.Create(sprite, 3);
		EngineLoop.Run(10);

		UISprite[] all = Object.FindObjectsOfType<UISprite>();
		Assert.Equal(4, all.Length);
		foreach (UISprite copy in all) {
			Assert.Equal(0.5f, copy.color.r, 3);
		}
	}

	// A wave text whose label is empty, with the prefab's loop and no wait between waves: playing it
	// goes on frame by frame instead of freezing the game.
	[Fact]
	public void EmptyWaveTextPlaysWithoutFreezingTheGame()
	{
		EngineLoop.Reset();
		var go = new GameObject("IdleText");
		go.SetActive(false);
		MenuIdleText idle = go.AddComponent<MenuIdleText>();
		idle.IsAutoPlay = false;
		idle.Label = Wiring.Child(go, "Label").AddComponent<UILabelGradation>();
		idle.Label.font = Wiring.Child(go, "Font").AddComponent<UIFont>();
		idle.Label.text = string.Empty;
		go.SetActive(true);
		idle.CreateText();

		// Should a wave never yield, the loop is switched off from aside after a while, so the
		// run ends and the case fails instead of hanging.
		bool stopped = false;
		using (new System.Threading.Timer(_ => { stopped = true; idle.IsLoop = false; }, null, 3000, System.Threading.Timeout.Infinite)) {
			idle.Play();
			EngineLoop.Run(3);
		}
		Assert.False(stopped, "playing the empty wave text froze the game");
		Assert.True(idle.IsPlaying);
	}
}
