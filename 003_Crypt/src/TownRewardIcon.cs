/*
 * Fills a reward icon's labels with a fixed "get" caption and the item name, adding the count
 * through a format string when more than one item is given.
 */
using UnityEngine;

public class TownRewardIcon : ShopSaleIcon {
	public class TownRewardIconParam : SaleIconParam {
		public uint item_id;
	}

	public void SetupTownRewardIcon (TownRewardIconParam _param) {
		m_BuyLabel.text = GameDataManager.SearchSystemTextString ("town_reward_list_get");
		if (_param.item_num > 1) {
			m_NameLabel.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_list_title"), MenuUtil.GetWindowMenuItemName (_param.item_id), _param.item_num);
		}
		else {
			m_NameLabel.text = MenuUtil.GetWindowMenuItemName (_param.item_id);
		}
	}
}
