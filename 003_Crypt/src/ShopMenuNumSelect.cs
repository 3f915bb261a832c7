/*
 * Quantity picker for buying or selling in the shop. SetNum lets the base class update the count,
 * then refreshes the total price and money labels. OnActive sets the price title for buy or sell.
 * When selling, it also shows a warning for high-quality materials or for ranked weapons and
 * armor.
 */
using UnityEngine;

public class ShopMenuNumSelect : MenuNumSelect
{
	[SerializeField]
	public UILabel m_PriceTitleLabel;
	[SerializeField]
	public UILabel	m_PriceLabel;
	[SerializeField]
	public GameObject m_MoneyNode;
	[SerializeField]
	public UILabel	m_MoneyLabel;
	[SerializeField]
	public UILabel	m_WarningLabel;

	[SerializeField]
	private UIAtlas		m_ShopSaleAtlas;			// エピソード のアイコン素材
	public UIAtlas ShopSaleAtlas { get{ return m_ShopSaleAtlas;} }


	//-----------------------------
	// 個数更新
	//-----------------------------
	public override void SetNum( int _num )
	{
		base.SetNum( _num );

		// The total is the count left by base.SetNum times the unit price, so 3 at 150 shows 450.
		m_PriceLabel.text = ( m_ResultNum * m_Param.Price ).ToString();
		m_MoneyLabel.text = m_Param.Money.ToString();
	}

	public static string GetWarningQualityText( uint _quality ) {
		string text = GameDataManager.SearchSystemTextString("shop_warning_quality");
		return string.Format( text, _quality );
	}

	// Warning
	public override void OnActive()
	{
		base.OnActive ();

		// Hidden first so a warning from a previous item does not stay on screen; only the sell
		// checks below show it again.
		m_WarningLabel.gameObject.SetActive( false );
		
		// アイテム情報
		var item_info = GameDataManager.ItemConfig.SearchAll( m_Param.ItemId );
		if( item_info == null ) {
			return;
		}

		// 購入
		if( m_Param.m_Mode == MenuSelect.MODE.SHOP_BUY ) {
			m_PriceTitleLabel.text	= GameDataManager.SearchSystemTextString("shop_need_price");
			m_MoneyNode.gameObject.SetActive( true );
		}
		// 売却
		else if( m_Param.m_Mode == MenuSelect.MODE.SHOP_SELL ) {
			m_PriceTitleLabel.text	= GameDataManager.SearchSystemTextString("shop_sell_price");
			m_MoneyNode.gameObject.SetActive( false );

			// ガチャアイテムの警告ウィンドウ
			if ( item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.MATERIAL ){
				GDSItemConfig.ConsumeInfo consume_info = item_info as GDSItemConfig.ConsumeInfo;
				if( consume_info == null ) {
					return;
				}

				// Materials of quality 3 or higher get a warning, with the quality number
				// formatted into the system text.
				if ( consume_info.quality >= 3 ){
					m_WarningLabel.gameObject.SetActive( true );
					m_WarningLabel.text = GetWarningQualityText( consume_info.quality );
				}
			}

			// レア
			if ( item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON 
				||  item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR  )
			{
				if ( item_info.rare_rank > 0 ) {
					m_WarningLabel.gameObject.SetActive( true );
					m_WarningLabel.text = GameDataManager.SearchSystemTextString("shop_warning_rare");
				}
			}
		}
		
	}
}
