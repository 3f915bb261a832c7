/*
 * Build hides the town root, shows the banner for the spot's type, revives at once and hands the
 * menu's back button to Leave; Leave relies on the fields Build set, pops the icon state Build
 * pushed, shows the town again, tells Town3Script and destroys this object.
 */
using UnityEngine;

/// <summary>
/// 教会 (復活). 入るとパーティの倒れた仲間を全快で復活させ, 戻るボタンで街に帰る.
/// Town3Script がプレハブ "TownRevival" から作って Build する.
/// </summary>
public class TownRevival : MonoBehaviour
{
	private GameObject m_town_root;
	private TownBanner m_banner;
	private MenuBug m_menu_bag;

	/// <summary>
	/// 施設に入る. 街のルートを隠し, バナーを教会にして復活を行う.
	/// </summary>
	public void Build(GDSTownConfig.Spot _spot, GameObject _town_root, TownBanner _banner)
	{
		m_town_root = _town_root;
		m_banner = _banner;
		Common.Utility.SetActive(m_town_root, false);
		if (m_banner != null)
		{
			m_banner.SpotType = _spot.type;
			m_banner.Show();
		}

		Revive();

		// Without a MenuBug no back handler is set, so nothing here ever calls Leave.
		m_menu_bag = UnityEngine.Object.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (m_menu_bag)
		{
			m_menu_bag.PushIconInfo();
			m_menu_bag.EnableSetting = MenuBug.EnableMenu.Return;
			m_menu_bag.TopSetting = MenuBug.EnableMenu.Return;
			m_menu_bag.BackClickEvent = delegate(GameObject x) {
				Leave();
			};
		}
	}

	/// <summary>
	/// HP が 0 の仲間を全快させる. 戻り値は復活させた人数.
	/// </summary>
	public static int Revive()
	{
		int num = 0;
		GDDPlayerData player = PlayDataManager.PlayerData;
		for (int i = 0; i < player.PartyNum; ++i)
		{
			GDDCharaStatus status = player.PartyStatus[i];
			// Only exactly 0 counts: a member at 0 of 120 HP goes to 120 and adds 1, while one at
			// 5 HP stays as is.
			if (status.NowHp == 0)
			{
				status.NowHp = status.MaxHp;
				++num;
			}
		}
		return num;
	}

	/// <summary>
	/// 街に戻る.
	/// </summary>
	private void Leave()
	{
		if (m_menu_bag)
		{
			m_menu_bag.PopIconInfo();
		}
		Common.Utility.SetActive(m_town_root, true);
		Town3Script town = UnityEngine.Object.FindObjectOfType(typeof(Town3Script)) as Town3Script;
		if (town)
		{
			town.BackFromPlace(null);
		}
		Destroy(gameObject);
	}
}
