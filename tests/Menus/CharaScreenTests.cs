using Xunit;

// The character screens (runes, equipment, status and the two companions) page with the arrows:
// each step hands the menu's loop controller the neighbouring page, wrapping round the five.
[Collection("Menus")]
public class CharaScreenTests
{
	[Fact]
	public void ArrowsStepThroughTheFivePagesWrappingRound()
	{
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		MenuMyChara menu = Prefab.Make<MenuMyChara>("MainMenuMyChara");
		try
		{
			string[] fields = { "m_loop_rune", "m_loop_equip", "m_loop_status", "m_loop_friend1", "m_loop_friend2" };
			MyCharaLoop[] pages = new MyCharaLoop[fields.Length];
			for (int i = 0; i < fields.Length; i++)
			{
				pages[i] = Wiring.Get<MyCharaLoop>(menu, fields[i]);
				menu.Controller.AddLoop(i, pages[i]);
			}
			foreach (MyCharaLoop page in pages) { page.LoopSetup(menu); }
			MyCharaLoop rune = pages[(int)MenuMyChara.SubMenu.Rune];
			Assert.Equal(MenuMyChara.SubMenu.Rune, rune.ShowMenuID);

			rune.OnChangeNextMenu(-1);
			rune.OnUpdate();
			Assert.Equal((int)MenuMyChara.SubMenu.Friend2, menu.Controller.CurrentLoopId);

			rune.OnChangeNextMenu(1);
			rune.OnUpdate();
			Assert.Equal((int)MenuMyChara.SubMenu.Equip, menu.Controller.CurrentLoopId);
			Assert.Equal((int)MenuMyChara.SubMenu.Friend2, menu.Controller.PrevLoopId);
		}
		finally
		{
			menu.gameObject.SetActive(false);		// its Start (the resource loading) is not run here
		}
	}
}
