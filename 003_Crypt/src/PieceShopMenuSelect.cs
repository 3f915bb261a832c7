/*
 * Shows the icon of the shop's exchange item and the price and balance figures for a piece-shop
 * selection menu. Start asks ShopUtil for the item id, builds the icon path from that item's
 * config entry and loads the texture onto m_ExhangeItemSprite. OnDestroy releases that texture,
 * and OnActive fills the two labels from m_Param.
 */
using UnityEngine;

public class PieceShopMenuSelect : MenuSelect
{
	[SerializeField]
	public UILabel	m_NeedLabel;
	[SerializeField]
	public UILabel	m_StockLabel;
	[SerializeField]
	private UIAtlas m_TownLegendExchangeAtlas ;			// TownShop木エピソードアイコン素材
	public UIAtlas	TownLegendExchangeAtlas{ get{ return m_TownLegendExchangeAtlas; } }

	[SerializeField]
	private UISprite	m_ExhangeItemSprite;

	private uint m_LoadItemId;
	
	private TexUICtx m_MergeCtx = null;
	public TexUICtx MergeCtx
	{
		get{ return m_MergeCtx; }
		set{ m_MergeCtx = value; }
	}

	// Use this for initialization
	void Start()
	{
		m_LoadItemId = ShopUtil.GetExhangeItem();
		var item_info = GameDataManager.ItemConfig.SearchAll( m_LoadItemId );
		if( item_info != null )
		{
			// "d9" pads the icon ID with zeros to nine digits, so ID 123 gives
			// Menu/Icon/itm000000123.png; if the item has no config entry, no texture is requested
			// and OnDestroy has nothing to release.
			string add_pay_item_icon_file_name =( "Menu/Icon/" ) + "itm" + item_info.GetIconID().ToString( "d9" ) + ".png";
			m_MergeCtx = TextureUIHelper.LoadRequestTexture( add_pay_item_icon_file_name );
			TextureUIHelper.CreateRequestNGUIObject( m_MergeCtx, m_ExhangeItemSprite.gameObject, ShaderBank.Find("Unlit/Transparent Colored"));
		}
	}

	void OnDestroy()
	{
		if( m_MergeCtx != null )
		{
			TextureUIHelper.UnloadRequestTexture( m_MergeCtx );
			m_MergeCtx = null;
		}
	}

	public override  void OnActive()
	{
		base.OnActive ();

		m_NeedLabel.text = m_Param.Price.ToString();
		m_StockLabel.text = m_Param.Money.ToString();
	}
}
