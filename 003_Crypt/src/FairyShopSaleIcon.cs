/*
 * Fills a fairy shop list icon from a FairyShopSaleIconParam. The name label shows the plain item
 * name for a count of one or less, and a formatted name-and-count title otherwise. The extra label
 * is shown only when a premium item is set.
 */
using UnityEngine;

public class FairyShopSaleIcon : ShopSaleIcon
{
    //------------------------------------------------------------------------------------------------------------
    [SerializeField] public UILabel     m_ExtraLabel        = null;     //Inner

    /// <summary>
    /// Adds the item and an optional bonus item to the base sale parameters. A premium_item_id of 0
    /// means there is no bonus and hides the extra label.
    /// </summary>
    public class FairyShopSaleIconParam : SaleIconParam
    {
        public uint         item_id;
        public uint         premium_item_id;
        public uint         premium_item_num;
    }

    public void SetupFairyShopIcon(FairyShopSaleIconParam _param)
    {
        m_BuyLabel.text = GameDataManager.SearchSystemTextString("shop_buy");
        if (_param.item_num <= 1)
        {
            m_NameLabel.text = MenuUtil.GetItemName(_param.item_id);
        }
        else
        {
            m_NameLabel.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_list_title"), FairyShop.GetFairyShopItemName(_param.item_id), _param.item_num);
        }

        if (_param.premium_item_id != 0)
        {
            m_ExtraLabel.gameObject.SetActive(true);
            m_ExtraLabel.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_list_extra"), FairyShop.GetFairyShopItemName(_param.premium_item_id), _param.premium_item_num); 
        }
        else
        {
            m_ExtraLabel.gameObject.SetActive(false);
        }
        m_CurrencyLabel.text = MenuUtil.GetCurrencyString();
    }
}
