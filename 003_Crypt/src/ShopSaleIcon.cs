/*
 * Drives one entry of a shop list. SetupIcon fills the entry from a SaleIconParam with item icon,
 * name plate, stock, price, buy label and sold-out cover, and SetupExchnageIcon adds a small icon
 * for the item paid in exchange. Each icon texture is loaded through a context that is released
 * before a reload and again in OnDestroy. Buy and icon clicks are mapped to the list position of
 * the surrounding conveyor node and passed to the caller's callbacks, and a buy click is dropped
 * when the press turned into a drag.
 */
using UnityEngine;
using System;


public class ShopSaleIcon : MonoBehaviour
{
	/// <summary>
	/// Input to SetupIcon. m_soldout makes the price show as "-" and turns on the cover,
	/// m_exchange_shop switches labels and price layout to the exchange variant, and m_stock_num is
	/// capped at 999999 before display.
	/// </summary>
	public class SaleIconParam{
		public GDSItemConfig.BaseInfo  		m_item_info;
		public int							m_stock_num;
		public uint							m_price;
		public bool 						m_exchange_shop       = false;
		public bool							m_soldout			= false;
		public uint 						item_num = 1;
    }

	[SerializeField]
	protected UILabel m_NameLabel;

	[SerializeField]
	private GameObject m_Icon;
	static readonly Vector3 ICON_SIZE = new Vector3( 80f, 80f, 1f );

	[SerializeField]
	private UISprite m_IconPlate;

	[SerializeField]
	private UILabel m_StockNumLabel;

	[SerializeField]
	private UILabel m_PriceLabel;
	[SerializeField]
	private UILabel m_PriceShadowLabel;

	[SerializeField]
	protected MenuCommonButton m_BuyButton;
	[SerializeField]
	protected UILabel m_BuyLabel;//いったんSaleIconに置いておく

	[SerializeField]
	private GameObject m_SoldOutButton;
	[SerializeField]
	private UILabel m_SoldOutLabel;

	[SerializeField]
	private UISprite m_SoldOutIconCover;

	//通貨（ショップの通貨によって表示が変わる
	[SerializeField]
	protected UILabel m_CurrencyLabel;
	/// <summary>
	/// Local x positions used to lay out the price and currency labels; the shadow label sits 2
	/// units right of the price and 2 units below it.
	/// </summary>
	const float CURRENCY_MONEY_X = 292f;
	const float CURRENCY_PIECE_X = 244f;
	const float PRICE_OFFSET_X = -3f;
	const float PRICE_SHADOW_OFFSET_X = 2f;
	const float PRICE_SHADOW_OFFSET_Y = -2f;

	TexMergeCtx m_MergeCtx = null;
	public TexMergeCtx MergeCtx
	{
		get{ return m_MergeCtx; }
		set{ m_MergeCtx = value; }
	}

	[SerializeField]
	private UISprite m_IconSprite;
	/// <summary>
	/// Zero means no icon has been loaded; SetupIcon checks this before unloading.
	/// </summary>
	private uint m_LoadIconItemId = 0;//ロードしてある場合ロード元のアイテムID
	public UISprite IconSprite { get{ return m_IconSprite;} }
	
	TexUICtx m_TexUiCtx = null;
	public TexUICtx TexUiCtx
	{
		get{ return m_TexUiCtx; }
		set{ m_TexUiCtx = value; }
	}

	[SerializeField]
	private UISprite m_IconBag;
	/// <summary>
	/// Stock label x and bag width captured in Awake; SetStockNumLabelText uses them to place the
	/// bag left of the number.
	/// </summary>
	float m_IconBagX;
	float m_IconBagWidth;

	public GDSItemConfig.BaseInfo ItemInfo { get; set; }

	public GameObject Icon { get{ return m_Icon;} }
	public MenuCommonButton BuyButton { get{ return m_BuyButton;} }
	public GameObject SoldOutButton { get{ return m_SoldOutButton;} }
	public UILabel BuyLabel { get{ return m_BuyLabel;} }
	public UILabel SoldOutLabel { get{ return m_SoldOutLabel;} }
	public UILabel NameLabel { get{ return m_NameLabel;} }


	[SerializeField]
	private GameObject m_ExchangeIcon;
	[SerializeField]
	private UISprite	m_ExchangeIconSprite;
	private uint m_LoadExchangeIconItemId = 0;//ロードしてある場合ロード元のアイテムID
	static readonly Vector3 EXCHANGE_ICON_SIZE = new Vector3( 40f, 40f, 1f );

	TexUICtx m_ExchangeTexUiCtx = null;
	public TexUICtx ExchangeTexUiCtx
	{
		get{ return m_ExchangeTexUiCtx; }
		set{ m_ExchangeTexUiCtx = value; }
	}

	//ショップアイコンボタンのクリックコールバック
	public System.Func<int,bool> OnIconButtonClickCallback
	{
		get;
		set;
	}

	//アイテム購入ボタンのクリックコールバック
	public System.Func<int,bool> OnBuyButtonClickCallback
	{
		get;
		set;
	}

	// 個数
	[SerializeField]
	private UISprite	m_PriceBg;

	private int m_ButtonWaitCount = 0;
	public int ButtonWaitCount
	{
		get{ return m_ButtonWaitCount; }
		set{ m_ButtonWaitCount = value; }
	}

	private bool m_IsDragging = false;
	public bool IsDragging
	{
		get{ return m_IsDragging; }
		set{ m_IsDragging = value; }
	}

	/// <summary>
	/// A fresh press clears the drag flag, so a later click is ignored only if a drag happened
	/// after this press.
	/// </summary>
	public void OnBuyButtonPress( MenuCommonButton.PressInfo _info )
	{
		if( _info == null )
		{
			return;
		}

		if( _info.m_is_pressed ) {
			m_IsDragging = false;
		}
	}

	private void OnBuyButtonDrag( MenuCommonButton.DragInfo _drag )
	{
		m_IsDragging = true;
	}

	/// <summary>
	/// Ignores clicks that ended a drag, then climbs two parents from the button to find the
	/// conveyor node and passes its ObjectIndex to the callback. Nothing happens if that node is
	/// missing or no callback is set.
	/// </summary>
	private void OnBuyButtonClick( GameObject _obj )
	{
		if( m_IsDragging ){
			return;
		}

		if ( _obj.transform.parent.parent == null ) {
			return;
		}
		
		MenuCommonConveyorNode node = _obj.transform.parent.parent.GetComponent<MenuCommonConveyorNode>();
		if ( node == null ) {
			return;
		}

		if( OnBuyButtonClickCallback != null )
		{
			OnBuyButtonClickCallback( node.ObjectIndex );
		}
	}

	/// <summary>
	/// Same node lookup as the buy click, but without the drag check.
	/// </summary>
	private	void OnIconButtonClick( GameObject _obj )
	{
		if ( _obj.transform.parent.parent == null ) {
			return;
		}
		
		MenuCommonConveyorNode node = _obj.transform.parent.parent.GetComponent<MenuCommonConveyorNode>();
		if ( node == null ) {
			return;
		}

		if( OnIconButtonClickCallback != null )
		{
			OnIconButtonClickCallback( node.ObjectIndex );
		}
	}

	public UILabel StockNumLabel { get{ return m_StockNumLabel;} }
	public UISprite IconBag { get{ return m_IconBag;} }

	/// <summary>
	/// Both components must be assigned for the positions to be recorded; otherwise the fields stay
	/// 0 and later bag placement starts from 0.
	/// </summary>
	void Awake()
	{
		if ( IconBag != null && StockNumLabel != null) 
		{
			// 右寄せ補正値用保存
			m_IconBagX = StockNumLabel.transform.localPosition.x;
			m_IconBagWidth = IconBag.transform.localScale.x;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// A null item info still replaces ItemInfo, then returns and leaves the previous icon and
	/// labels untouched.
	/// </summary>
	public void SetupIcon( SaleIconParam _param )
	{
		ItemInfo = _param.m_item_info;
		if ( _param.m_item_info == null ) {
			return;
		}

		if ( m_MergeCtx != null ) {
			if( m_IconSprite != null ) {
				UnityEngine.Object.DestroyImmediate( m_IconSprite.gameObject );
			}

			if ( m_LoadIconItemId != 0 ) {
				IconManager.UnloadRequestTexture( m_LoadIconItemId );
				m_LoadIconItemId = 0;
			}
		}

		// When a previous texture context exists, the old sprite is destroyed and, if an item was
		// recorded as loaded, its texture is released before the new request.
		if ( m_TexUiCtx != null ) {
			if( m_IconSprite != null ) {
				UnityEngine.Object.DestroyImmediate( m_IconSprite.gameObject );
			}
			
			if ( m_LoadIconItemId != 0 ) {
				TextureUIHelper.UnloadRequestTexture( m_TexUiCtx );
				m_LoadIconItemId = 0;
			}
		}

		// 新規オブジェクト生成
		GameObject parentobj = m_Icon;

		string create_icon_file_name =( "Menu/Icon/" ) + "itm" + _param.m_item_info.GetIconID().ToString("d9") + ".png";
		
		m_TexUiCtx = TextureUIHelper.LoadRequestTexture( create_icon_file_name );
		// The sprite is created under a new Background child of m_Icon, and the loaded item id is
		// recorded for the next reset.
		GameObject icon_bg = MenuLayoutParts.CreateChild(  "Background"  , parentobj , parentobj.layer );
		m_IconSprite = TextureUIHelper.CreateRequestNGUIObject( m_TexUiCtx, icon_bg, ShaderBank.Find("Unlit/Transparent Colored") );

		// Create内ですると座標がおかしくなる
		m_IconSprite.transform.localScale = ICON_SIZE;
		m_IconSprite.transform.localPosition = Vector3.zero;

		m_LoadIconItemId = _param.m_item_info.item_id;

		if ( m_IconPlate != null  ) {
			string icon_plate_sprite_name = MenuUtil.GetItemPlateString(_param.m_item_info);
			// An empty plate name hides the plate object.
			if (icon_plate_sprite_name != string.Empty) 
			{
				m_IconPlate.gameObject.SetActive( true );
				m_IconPlate.spriteName = icon_plate_sprite_name;
			} 
			else 
			{
				m_IconPlate.gameObject.SetActive( false );
			}
		}
		// アイコン名
		MenuUtil.SetupMenuItemLabel( m_NameLabel, _param.m_item_info , 0  , false ,_param.item_num );

		// stock数
		if ( m_StockNumLabel != null ) {
			int stock_num = _param.m_stock_num;
			
			if ( stock_num > 999999 ) {
				stock_num = 999999;
			}

			SetStockNumLabelText(stock_num);
		}

		// コスト
		string price_str;
		// Sold-out entries show "-" in both the price and shadow labels instead of the price.
		if ( _param.m_soldout ) {
			price_str = "-";
		} else {
			price_str = _param.m_price.ToString();
		}
		if ( m_PriceLabel != null ) {
			m_PriceLabel.text = price_str;
		}
		if ( m_PriceShadowLabel != null ) {
			m_PriceShadowLabel.text = price_str;
		}
		// ルック/カイ文字列
		m_BuyLabel.text = GameDataManager.SearchSystemTextString(_param.m_exchange_shop ? "memory_dome_exchange" : "shop_look_buy");

		// 通貨表示と位置の変更
		if ( m_CurrencyLabel != null ) {
			m_CurrencyLabel.text = GameDataManager.SearchSystemTextString(_param.m_exchange_shop ? "memory_dome_currency_piece" : "shop_currency_money");
		}
		// メンテナンスショップは位置を変更する
		if ( _param.m_exchange_shop ) {
			// Exchange layout: the price goes to x 244 - 3 = 241, the shadow to 243 and 2 units
			// below the price, and the currency to 244 on the price's line.
			if ( m_PriceLabel != null ) {
				m_PriceLabel.transform.localPosition = new Vector3( CURRENCY_PIECE_X + PRICE_OFFSET_X, m_PriceLabel.transform.localPosition.y, m_PriceLabel.transform.localPosition.z );
			}
			if ( m_PriceShadowLabel != null ) {
				m_PriceShadowLabel.transform.localPosition = new Vector3( m_PriceLabel.transform.localPosition.x + PRICE_SHADOW_OFFSET_X, m_PriceLabel.transform.localPosition.y + PRICE_SHADOW_OFFSET_Y, m_PriceLabel.transform.localPosition.z );
			}
			if ( m_CurrencyLabel != null ) {
				m_CurrencyLabel.transform.localPosition = new Vector3( CURRENCY_PIECE_X, m_PriceLabel.transform.localPosition.y, m_PriceLabel.transform.localPosition.z );
			}
		}

		// 売り切れ確認
		if ( m_SoldOutIconCover != null ){
			m_SoldOutIconCover.gameObject.SetActive( _param.m_soldout );
		}
	}

	/// <summary>
	/// Destroy removes the object at the end of the frame and DestroyImmediate removes it at once;
	/// both return on null.
	/// </summary>
	public static void DestroyIcon( ShopSaleIcon _icon )
	{
		if( _icon == null )
		{
			return;
		}

		GameObject.Destroy( _icon.gameObject );
	}

	public static void DestroyImmediateIcon( ShopSaleIcon _icon )
	{
		if( _icon == null )
		{
			return;
		}

		GameObject.DestroyImmediate( _icon.gameObject);
	}

	// メモリアルピースアイコンの再設定
	public void SetupExchnageIcon(uint _item_id )
	{
		// Returns without any change if the item has no config entry.
		var item_info = GameDataManager.ItemConfig.SearchAll( _item_id );
		if( item_info == null )
		{
			return;
		}

		// Same release-before-reload pattern as SetupIcon, tracked by m_LoadExchangeIconItemId.
		if ( m_ExchangeTexUiCtx != null ) {
			if( m_ExchangeIconSprite != null ) {
				UnityEngine.Object.DestroyImmediate( m_ExchangeIconSprite.gameObject );
			}
			
			if ( m_LoadExchangeIconItemId != 0 ) {
				TextureUIHelper.UnloadRequestTexture( m_ExchangeTexUiCtx );
				m_LoadExchangeIconItemId = 0;
			}
		}
		
		GameObject parentobj = m_ExchangeIcon;

		string create_icon_file_name =( "Menu/Icon/" ) + "itm" + item_info.GetIconID().ToString("d9") + ".png";
		
		m_ExchangeTexUiCtx = TextureUIHelper.LoadRequestTexture( create_icon_file_name );
		GameObject icon_bg = MenuLayoutParts.CreateChild(  "Background"  , parentobj , parentobj.layer );
		m_ExchangeIconSprite = TextureUIHelper.CreateRequestNGUIObject( m_ExchangeTexUiCtx, icon_bg, ShaderBank.Find("Unlit/Transparent Colored") );
		
		// Create内ですると座標がおかしくなる
		m_ExchangeIconSprite.transform.localScale = EXCHANGE_ICON_SIZE;
		m_ExchangeIconSprite.transform.localPosition = Vector3.zero;
		m_LoadExchangeIconItemId = _item_id;

		// メモリアルピース交換所仕様
		// 通貨を非表示にそして、位置を少し左に動かす
		m_CurrencyLabel.gameObject.SetActive( false );
		// メモリアルの価格が 6桁以上になることはないので、PriceLabel用の値
		m_PriceLabel.transform.localPosition = new Vector3( PRICE_SHADOW_OFFSET_X + 294f, m_PriceLabel.transform.localPosition.y, m_PriceLabel.transform.localPosition.z );
		// The price sits at x 2 + 294 = 296 and this shadow at 297, both on the price label's line
		// with no vertical offset.
		m_PriceShadowLabel.transform.localPosition = new Vector3( PRICE_SHADOW_OFFSET_X + 295f, m_PriceLabel.transform.localPosition.y, m_PriceLabel.transform.localPosition.z );
	}
	
	/// <summary>
	/// Releases each texture context still held; the IconManager path releases by ItemInfo.
	/// </summary>
	void OnDestroy()
	{
		if( MergeCtx != null )
		{
			IconManager.UnloadRequestTexture( ItemInfo );
		}

		if( m_TexUiCtx != null )
		{
			TextureUIHelper.UnloadRequestTexture( m_TexUiCtx );
		}

		if( m_ExchangeTexUiCtx != null )
		{
			TextureUIHelper.UnloadRequestTexture( m_ExchangeTexUiCtx );
		}
	}

	/// <summary>
	/// Moves the bag left of the x saved in Awake by 22 units per digit plus its own width. With x
	/// 100, width 30 and stock 12345 it lands at 100 - 110 - 30 = -40.
	/// </summary>
	public void SetStockNumLabelText( int stock_num )
	{
		// ストックアイテム数に合わせて左にずらす
		string stock_str = stock_num.ToString();
		if (stock_str != null) {
			int stock_length = stock_str.Length;
			float new_icon_bag_x = m_IconBagX - (stock_length * 22f) - m_IconBagWidth;
			// 値設定
			if (IconBag != null) {
				IconBag.transform.localPosition = new Vector3(new_icon_bag_x, IconBag.transform.localPosition.y, IconBag.transform.localPosition.z);
			}
		}
		if ( m_StockNumLabel != null ) {
			m_StockNumLabel.text = stock_str;
		}
	}
}
