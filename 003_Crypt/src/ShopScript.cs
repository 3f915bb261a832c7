/*
 * Runs one shop menu session as a coroutine that Update steps each frame through the Coroutiner.
 * Run stores the mode and shop ID, marks the script busy and starts Play. Play hides the caller's
 * root object and loads the shop data. It then loads the menu prefabs, places instances under this
 * object and wires them into the item menu through SetupItemMenu. It waits until that menu is no
 * longer busy, then destroys the instances, frees the data, clears IsBusy and shows the root
 * again. Exchange shops, which pay with a nonzero item, also get a piece select, a piece window
 * and a title texture.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ショップメニュー制御クラス
/// </summary>
public class ShopScript : MonoBehaviour
{
	/// <summary>
	/// Resource keys passed to MenuResourceManager for loading, polling, instancing and releasing;
	/// each must match a resource name that manager knows.
	/// </summary>
	public const string SHOP_SALE_ICON_PREFAB		= "ShopSaleIcon";
	public const string ITEM_MENU_PREFAB			= "MainMenuItem";
	public const string SHOP_MENU_NUM_SELECT_PREFAB	= "ShopMenuNumSelect";
	public const string PIECE_SHOP_MENU_SELECT_PREFAB	= "PieceShopMenuSelect";
	public const string MEMORY_PIECE_WINDOW_PREFAB	= "MemoryPieceWindow";
	public const string PRIZE_IN_BAG_PREFAB			= "PrizeInBag";
	

	/// <summary>
	/// Only BUY and SELL have dedicated branches here; GAMAZON follows the non-BUY paths, so it
	/// gets ShopSell mode and no lineup build, and its currency type is not zeroed.
	/// </summary>
	public		enum SHOP_MODE
	{
		NONE = 0,
		BUY,		//	買う
		SELL,		//	売る
		GAMAZON,	//	ギャマゾン
	}

	private	MenuItemScript				m_ItemMenu		= null;
	private	UIAtlas						m_ShopSaleAtlas	= null;
	private	ShopSaleIcon				m_ShopSaleIcon		= null;
	private	ShopMenuNumSelect			m_NumSelect		= null;
	/// <summary>
	/// m_Select and m_PieceWindow are only filled for exchange shops.
	/// </summary>
	private PieceShopMenuSelect			m_Select		= null;
	private PieceWindow					m_PieceWindow	= null;
	
	[SerializeField]
	public		SHOP_MODE	m_Mode						= SHOP_MODE.NONE;	//	モード
	[SerializeField]
	public		uint		m_ShopId					= 0;				//	ショップID
	//直接ゲームを開始したときに動作させるための設定
	[SerializeField]
	public		SHOP_MODE	m_StartMode					= SHOP_MODE.NONE;	//	モード
	/// <summary>
	/// Starts true and stays true until Play ends or aborts, so callers can poll IsBusy to know
	/// when the shop has closed.
	/// </summary>
	public	bool	m_Busy							= true;

	/// <summary>
	/// Records whether memory dome text was loaded, so ClearGameData frees only what LoadGameData
	/// loaded.
	/// </summary>
	private bool	m_LoadMemoryDomeText			= false;
	/// <summary>
	/// AssetLoader handle for the exchange-shop title image; it is deleted and reset to 0 once the
	/// texture is assigned.
	/// </summary>
	private	int		m_TitleTextureHandle			= 0;
	/// <summary>
	/// Play and its child coroutines advance only when Update calls MoveNext, so they stop while
	/// this component is disabled.
	/// </summary>
	private	Coroutiner	m_coroutiner	= new Coroutiner();

	public	bool	IsBusy
	{
		get{ return m_Busy;}
		set{ m_Busy = value;}
	}
	
	public	MenuItemScript	ItemMenu
	{
		get{ return m_ItemMenu;}
	}

	//=========================================================================
	/**
	* @fn		Start
	* @brief	Start処理
	*/
	//=========================================================================
	void	Start()
	{
		IsBusy					= true;
		m_LoadMemoryDomeText	= false;
		
		// With a start mode set in the inspector, the shop opens at once with a fixed shop ID and
		// no root object to hide.
		if ( m_StartMode != SHOP_MODE.NONE )
		{
			Run( m_StartMode, 10102052, null );
		}
	}
	
	//=========================================================================
	/**
	* @fn		OnDestroy
	* @brief	OnDestroy処理
	*/
	//=========================================================================
	void	OnDestroy()
	{
	}

	//=========================================================================
	/**
	* @fn		Update
	* @brief	Update処理
	*/
	//=========================================================================
	void	Update()
	{
		m_coroutiner.MoveNext();
	}

	//=========================================================================
	/**
	* @fn		Run
	* @brief	ショップ実行
	*/
	//=========================================================================
	public	void	Run( SHOP_MODE _mode, uint _shop_id, GameObject _root )
	{
		m_Mode		= _mode;
		m_ShopId	= _shop_id;
		m_Busy		= true;
		
		// Play only advances through m_coroutiner, which Update steps each frame.
		m_coroutiner.StartImmediate( Play(_root) );
		
	}
	//=========================================================================
	/**
	* @fn		LoadGameData
	* @brief	ショップ関連のゲームデータ読み込み処理
	*/
	//=========================================================================
	IEnumerator	LoadGameData( uint _shop_id )
	{

		//	ショップ設定のセットアップ
		GameDataManager.MakePathExt	path_ext	= new GameDataManager.MakePathExt();
		path_ext.shop_id						= _shop_id;
		GameDataManager.LoadAsyncGameData( GameDataManager.DataType.ShopConfig, path_ext );
		// Polls the global loading flag, so this also waits for any other game data load in
		// progress.
		while ( GameDataManager.IsLoadingGameData == true )
		{
			yield return null;
		}
		//ショップIDを保存しておく
		GameDataManager.ShopConfig.ShopID	= _shop_id;
		//かけらのショップの場合はかけらに関わるゲームデータ読み込み
		if ( ( GameDataManager.ShopConfig.Currency != null ) && ( IsPieceShop() == true ) )
		{
			m_LoadMemoryDomeText	= true;
			GameDataManager.LoadAsyncGameData( GameDataManager.DataType.MemoryDomeText, path_ext );
		}

		// Covers the memory dome text load; if none was started, this exits as soon as nothing
		// else is loading.
		while ( GameDataManager.IsLoadingGameData == true )
		{
			yield return null;
		}
	}

	//=========================================================================
	/**
	* @fn		IsPieceShop
	* @brief	かけらのショップか？
	* @return	trueなら、かけらのショップです
	*/
	//=========================================================================
	private	bool	IsPieceShop()
	{
		// A piece shop is the narrower case of an exchange shop. Item currency with
		// MEMORY_PIECE_ITEM_ID makes both checks true, while any other nonzero item ID makes only
		// IsExchangeShop true.
		if ( ( GameDataManager.ShopConfig.Currency.type == (uint)GDSShopConfig.CURRENCY_TYPE.ITEM ) &&
			 ( GameDataManager.ShopConfig.Currency.param == MenuUtil.MEMORY_PIECE_ITEM_ID ) )
		{
			return	true;
		}
		return	false;
	}
	
	//=========================================================================
	/**
	* @fn		IsExchangeShop
	* @brief	交換のみのショップか？
	* @return	trueなら、交換のみのショップです
	*/
	//=========================================================================
	private	bool	IsExchangeShop()
	{
		// Reads Currency directly, so the shop config must be loaded before this is called.
		if ( ( GameDataManager.ShopConfig.Currency.type == (uint)GDSShopConfig.CURRENCY_TYPE.ITEM ) && 
			 ( GameDataManager.ShopConfig.Currency.param != 0 ) )
		{
			return	true;
		}
		return	false;
	}

	//=========================================================================
	/**
	* @fn		ClearGameData
	* @brief	ショップ関連のゲームデータ解放処理
	*/
	//=========================================================================
	private	void	ClearGameData()
	{
		// The shop config is always freed, but the memory dome text is freed only if this session
		// loaded it.
		GameDataManager.ClearGameData( GameDataManager.DataType.ShopConfig );
		if ( m_LoadMemoryDomeText == true )
		{
			GameDataManager.ClearGameData( GameDataManager.DataType.MemoryDomeText );
			m_LoadMemoryDomeText	= false;
		}
	}

	//=========================================================================
	/**
	* @fn		Play
	* @brief	再生
	* @return	コルーチン
	*/
	//=========================================================================
	public	IEnumerator Play( GameObject _root )
	{
		// The root stays hidden while the shop is up; both the abort path and the normal end turn
		// it back on.
		if ( _root != null )
		{
			_root.SetActive( false );
		}

		yield return null;
		
		//メニュー遷移で重いのでブーストモード開始
		MenuBoost.PushPreset( MenuBoost.Preset.Shop );

		//	ショップ設定のセットアップ
		yield return m_coroutiner.StartChild( LoadGameData( m_ShopId ) );
		
		//どう処理しようか困った値を補正しておく
		if ( m_Mode == SHOP_MODE.SELL )
		{
			// Overwrites the loaded currency type before any IsExchangeShop call. As a result, the
			// sell path's branches and ShopUtil's currency checks see type 0 instead of the shop's
			// configured currency.
			GameDataManager.ShopConfig.Currency.type	= 0;
		}
		
		//	ビルドの前にリソース/カテゴリの取得開始
		MenuResourceManager.LoadResource( ITEM_MENU_PREFAB, 0 );
		MenuResourceManager.LoadResource( SHOP_SALE_ICON_PREFAB, 0 );
		MenuResourceManager.LoadResource( SHOP_MENU_NUM_SELECT_PREFAB, 0 );
		MenuResourceManager.LoadResource( PRIZE_IN_BAG_PREFAB, 0 );
		
		if ( IsExchangeShop() == true )
		{
			MenuResourceManager.LoadResource( PIECE_SHOP_MENU_SELECT_PREFAB, 0 );
			MenuResourceManager.LoadResource( MEMORY_PIECE_WINDOW_PREFAB, 0 );
		}
		
		while ( MenuResourceManager.IsLoadedResource( ITEM_MENU_PREFAB ) == false )
		{
			yield return null;
		}
		while ( MenuResourceManager.IsLoadedResource( SHOP_SALE_ICON_PREFAB ) == false )
		{
			yield return null;
		}
		
		while ( MenuResourceManager.IsLoadedResource( SHOP_MENU_NUM_SELECT_PREFAB ) == false )
		{
			yield return null;
		}
		
		if ( IsExchangeShop() == true )
		{
			//交換所のみの場合
			while ( MenuResourceManager.IsLoadedResource( PIECE_SHOP_MENU_SELECT_PREFAB ) == false )
			{
				yield return null;
			}
			
			while ( MenuResourceManager.IsLoadedResource( MEMORY_PIECE_WINDOW_PREFAB ) == false )
			{
				yield return null;
			}

			//かけらショップの場合はここでタイトルロード
			string	title_png	= "title_f_exchange2.png";
			
			GDSShopSpotConfig.Info	shop_spot_info	= GameDataManager.ShopSpotConfig.SearchInfo( m_ShopId );
			if ( shop_spot_info != null )
			{
				title_png	= shop_spot_info.title_file_name;
			}
			
			// Loads from Menu/Image/Shop/, using the default file unless the shop spot config for
			// this shop ID names another.
			m_TitleTextureHandle = AssetLoader.LoadRequest( "Menu/Image/Shop/" + title_png, null, 10 );
			while ( AssetLoader.IsDone( m_TitleTextureHandle ) == false )
			{
				yield return null;
			}
		}
		
		//持ち物UIパーツの取得待ち
		while ( MenuResourceManager.IsLoadedResource( PRIZE_IN_BAG_PREFAB ) == false )
		{
			yield return null;
		}
		
		//	ShopLineupのビルド
		ShopLineup	shopLineup	= new ShopLineup();
		
		// Only BUY builds the lineup; other modes hand the item menu an unbuilt ShopLineup.
		if ( m_Mode == SHOP_MODE.BUY )
		{
			yield return m_coroutiner.StartChild( shopLineup.Build( m_ShopId ) );
		}
		
		//	MainMenuItemの取得
		GameObject	itemMenuPrefab	= MenuResourceManager.CreateGameObject( ITEM_MENU_PREFAB );
		itemMenuPrefab.transform.parent	= this.transform;
		m_ItemMenu						= itemMenuPrefab.GetComponentInChildren<MenuItemScript>();
		// Each resource is released right after its instance is created, and the instance stays
		// parented under this object.
		MenuResourceManager.RemoveResource( ITEM_MENU_PREFAB );

		if ( IsExchangeShop() == true )
		{
			//交換所のみの場合
			if ( m_ItemMenu != null )
			{
				// The texture is taken before the handle is deleted on the next lines.
				m_ItemMenu.TitleTexture.mainTexture	= AssetLoader.GetAsset<Texture2D>( m_TitleTextureHandle );
				m_ItemMenu.UseTitleTexture			= true;
			}
			AssetLoader.Delete( m_TitleTextureHandle );
			m_TitleTextureHandle	= 0;
		}
		
		//	ShopMenuNumSelectの取得
		GameObject	numSelectPrefab	= MenuResourceManager.CreateGameObject( SHOP_MENU_NUM_SELECT_PREFAB );
		numSelectPrefab.transform.parent	= this.transform;
		m_NumSelect							= numSelectPrefab.GetComponent<ShopMenuNumSelect>();
		
		MenuResourceManager.RemoveResource( SHOP_MENU_NUM_SELECT_PREFAB );

		if ( m_NumSelect != null )
		{
			// This atlas supplies the buy/sell title sprite for shops that are not exchange shops.
			m_ShopSaleAtlas	= m_NumSelect.ShopSaleAtlas;
		}

		GameObject	selectPrefab		= null;
		GameObject	pieceWindowPrefab	= null;
		
		if ( IsExchangeShop() == true )
		{
			//	PieceShopMenuSelectの取得
			selectPrefab			= MenuResourceManager.CreateGameObject( PIECE_SHOP_MENU_SELECT_PREFAB );
			selectPrefab.transform.parent	= this.transform;
			m_Select						= selectPrefab.GetComponent<PieceShopMenuSelect>();
			
			MenuResourceManager.RemoveResource( PIECE_SHOP_MENU_SELECT_PREFAB );
			pieceWindowPrefab				= MenuResourceManager.CreateGameObject( MEMORY_PIECE_WINDOW_PREFAB );
			pieceWindowPrefab.transform.parent	= this.transform;
			m_PieceWindow					= pieceWindowPrefab.GetComponent<PieceWindow>();
			// The piece window is set up with the current currency item ID, which is 0 unless the
			// currency type is ITEM.
			m_PieceWindow.Setup( ShopUtil.GetExhangeItem() );
			
			MenuResourceManager.RemoveResource( MEMORY_PIECE_WINDOW_PREFAB );
		}
		

		//	ShopSaleIconの取得
		GameObject	shopSaleIconPrefab	= MenuResourceManager.CreateGameObject( SHOP_SALE_ICON_PREFAB );
		shopSaleIconPrefab.transform.parent	= this.transform;
		m_ShopSaleIcon						= shopSaleIconPrefab.GetComponent<ShopSaleIcon>();
		
		MenuResourceManager.RemoveResource( SHOP_SALE_ICON_PREFAB );
		
		//	リソースが揃っていなければ処理を中止する
		if ( 
			( m_ItemMenu  == null ) ||
		     ( m_NumSelect  == null ) ||
		     ( m_ShopSaleIcon == null ) || 
			 ( ( IsExchangeShop() == true ) && 
			   ( ( m_Select  == null ) || ( m_PieceWindow == null ) ) ) 
		 )
		{
			// Abort path, taken when a required component is missing. It destroys every instance
			// that was created, frees the data and the PrizeInBag resource, pops the boost and
			// restores the root. The caller then sees the same end state as after a normal close.
			if ( itemMenuPrefab != null )
			{
				Destroy( itemMenuPrefab );
			}
			
			if ( numSelectPrefab != null )
			{
				Destroy( numSelectPrefab );
			}
			
			if ( shopSaleIconPrefab != null )
			{
				Destroy( shopSaleIconPrefab );
			}
			
			if ( selectPrefab != null )
			{
				Destroy( selectPrefab );
			}
			
			if ( pieceWindowPrefab != null )
			{
				Destroy( pieceWindowPrefab );
			}
			
			m_ItemMenu	= null;
			m_ShopSaleAtlas = null;
			m_ShopSaleIcon		= null;
			m_NumSelect			= null;
			m_ShopSaleIcon		= null;
			m_PieceWindow		= null;
			
			ClearGameData();

			IsBusy	= false;
			
			MenuResourceManager.RemoveResource( PRIZE_IN_BAG_PREFAB );
			
			MenuBoost.PopPreset();
			
			if ( _root != null )
			{
				_root.SetActive( true );
			}
			
			yield break;
		}

		
		//	オリジナルのShopLineupを渡す
		m_ItemMenu.m_ShopLineup	= shopLineup;
		
		//	ItemMenuのセットアップ
		SetupItemMenu( m_ItemMenu );

		// The player uses the shop during this wait; it ends when the item menu reports it is no
		// longer busy.
		while ( ItemMenu.CheckBusy() == true )
		{
			yield return null;
		}

		//WEBビューなど復帰処理
		bool	response	= true;
		// response starts true and is overwritten by the request's callback; false makes the code
		// below return to the title after cleanup.
		yield return m_coroutiner.StartChild( QuestUtil.RequestUpdate( (bool x)=>response = x, false ) );

		// These three instances always exist here, because the abort check above left only when
		// all three components were found.
		Object.DestroyImmediate( itemMenuPrefab );
		Object.DestroyImmediate( numSelectPrefab );
		Object.DestroyImmediate( shopSaleIconPrefab );
		
		if ( selectPrefab != null )
		{
			Object.DestroyImmediate( selectPrefab );
		}
		
		if ( pieceWindowPrefab != null )
		{
			Object.DestroyImmediate( pieceWindowPrefab );
		}
		
		m_ItemMenu		= null;
		m_ShopSaleAtlas 	= null;
		m_ShopSaleIcon			= null;
		m_NumSelect				= null;
		m_ShopSaleIcon			= null;
		m_PieceWindow			= null;
		
		// IsBusy clears before any title return and at least one frame before the root reappears,
		// so a caller polling it can resume first.
		IsBusy	= false;
		
		MenuResourceManager.RemoveResource( PRIZE_IN_BAG_PREFAB );
		ClearGameData();

		
		//サーバーと同期できないのでタイトルに戻ります
		if ( response == false )
		{
			yield return m_coroutiner.StartChild( MenuGameDataUtil.ReturnToTitle() );
		}
		
		//メニュー遷移で重いのでブーストモード終了
		MenuBoost.PopPreset();


		// Waits one frame after popping the boost before showing the root again.
		yield return null;
		
		if ( _root != null )
		{
			_root.SetActive( true );
		}
	}

	/// <summary>
	/// Reads the menu through ItemMenu, which is the same m_ItemMenu object that Play passes in.
	/// </summary>
	private	void	SetupItemMenu( MenuItemScript _itemMenu )
	{
		//タイトルは交換所かどうかでまとめて処理する
		if ( m_Mode == SHOP_MODE.BUY )
		{
			ItemMenu.SetMode( DefMenuItemScript.Mode.ShopBuy, false );
		}
		else
		{
			ItemMenu.SetMode( DefMenuItemScript.Mode.ShopSell, false );
		}
		// Turned off so the menu object survives until Play destroys it itself.
		ItemMenu.AutoDestroy	= false;
		
		
		if ( IsExchangeShop() == true )
		{
			//交換所のみ
			ItemMenu.SetModeTitle( DefMenuItemScript.Mode.ShopBuy );
			
			//交換所のみのショップの構造を表示情報へ反映
			//ショップスポットのタブ情報作成
			GDSShopSpotConfig.Info	ssInfo	= GameDataManager.ShopSpotConfig.SearchInfo( m_ShopId );
			if ( ssInfo != null )
			{
				int	num	= 0;
				
				// Counts nonzero entries among the first five tab slots. The copy below takes the
				// first num slots, so nonzero tab types must lead the array: for example,
				// {3,5,0,0,0} gives num 2 and a two-entry list.
				for ( int i = 0 ; i < 5 ; ++i )
				{
					if ( ssInfo.tab_type[ i ] != 0 )
					{
						++num;
					}
				}
				
				if ( num > 0 )
				{
					DefMenuItemScript.ITEM_INVAGG_TYPE[]	tabtypelist	= new DefMenuItemScript.ITEM_INVAGG_TYPE[ num ];
					
					for ( int i = 0 ; i < num ; ++i )
					{
						tabtypelist[ i ]	= ApiShopUtil.GetShopTabItemInvAggType( (DefMenuItemScript.SHOP_ITEM_TAB_TYPE)ssInfo.tab_type[ i ] );
					}
					
					ItemMenu.ShopAllInvaggList	= tabtypelist;
				}
				
				// Scales the title texture by the shop spot config values.
				ItemMenu.TitleTexture.transform.localScale	= new Vector3( ssInfo.title_scale_x, ssInfo.title_scale_y, 1.0f );
			}
			
			// Aggregate type i sets the icon of tab i+1, so tab 0 keeps its own icon.
			for ( int i = 0 ; i < ItemMenu.ShopAllInvaggList.Length ; ++i )
			{
				ItemMenu.TabSet.m_Tabs[ i + 1 ].m_Icon.spriteName	= ApiShopUtil.GetTabSpriteName( ItemMenu.ShopAllInvaggList[ i ] );
			}
		}
		else
		{
			//タイトル表示用のTexture
			ItemMenu.TitleNormalSprite.atlas			= m_ShopSaleAtlas;
			
			if ( m_Mode == SHOP_MODE.BUY )
			{
				ItemMenu.TitleNormalSprite.spriteName		= "title_f_buy";
			}
			else
			{
				ItemMenu.TitleNormalSprite.spriteName		= "title_f_sell";
			}
			// Fixed position and size for the buy/sell title sprite taken from the sale atlas.
			ItemMenu.TitleNormalSprite.transform.localPosition	= new Vector3( 189.0f, -42.0f, -1.0f );
			ItemMenu.TitleNormalSprite.transform.localScale	= new Vector3( 265.0f, 49.0f, 1.0f );
		}
		
		if ( m_Mode == SHOP_MODE.BUY )
		{
			// The per-tab quantity labels are shown only when buying.
			for ( int i = 0 ; i < ItemMenu.NumTablLabel.Length ; ++i )
			{
				ItemMenu.NumTablLabel[ i ].gameObject.SetActive( true );
			}
		}
		
		//購入の場合は表示を微調整
		if ( m_Mode == SHOP_MODE.BUY )
		{
			ItemMenu.DragConveyor.ObjectSize = new Vector2( 588.0f, 136.0f );
		}
		
		//	ShopSaleIconをリンク
		ItemMenu.ShopSaleIconPrefab	= m_ShopSaleIcon;
		
		//	数量選択を設定
		ItemMenu.NumSelect			= m_NumSelect;
		// The quantity selector stays hidden until the menu needs it.
		ItemMenu.NumSelect.gameObject.SetActive( false );
		
		if ( IsExchangeShop() == true )
		{
			ItemMenu.Select			= m_Select;
			ItemMenu.Select.gameObject.SetActive( false );

			ItemMenu.PieceWindow	= m_PieceWindow;
			ItemMenu.PieceWindow.gameObject.SetActive( true );
			
			// The piece window is moved under PartsPanel, then its scale and position are reset so
			// it sits at the panel origin at unit size.
			ItemMenu.PieceWindow.transform.parent		= ItemMenu.PartsPanel.transform;
			ItemMenu.PieceWindow.transform.localScale	= Vector3.one;
			ItemMenu.PieceWindow.transform.localPosition	= Vector3.zero;
		}
	}
}
