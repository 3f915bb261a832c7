using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FairyShopMain : MonoBehaviour
{
	public const uint FAIRY_SHOP_ID  = 10;
	public const string FAIRY_SHOP_SALE_ICON_PREFAB  = "FairyShopSaleIcon";
	public const string AGE_SETTING  = "AgeSetting";
	private const int PRIZE_IN_BAG_DEPTH  = 86;
	private const int MONTHLY_USING_EXPENSE_MAX  = 9999999;
	public enum BUY_STATE
	{
		IN,
		LOOP,
		BUY,
		OUT,
		NONE,
	}
	public enum CHECK_STATE
	{
		LOOP,
		NONE,
	}
	public enum OPTION_STATE
	{
		LOOP,
		NONE,
	}
	public enum BUY_ERROR
	{
		//	年齢制限で購入できない
		KIDS,	
		//	所持数が限界値に達しているので購入できない
		LIMIT_STOCK_NUM,
		//	月間課金上限額に達しているので購入できない
		LIMIT_MONTHLY_USING_EXPENSE,
		//ワンタイム商品を購入済み
		ONE_TIME,
		NONE,
	}
	public class MENU_ITEM_INFO
	{
		private Crypt.cstring	c_pdt_id = new Crypt.cstring( "" );
		private Crypt.cuint	c_pdt_idx = new Crypt.cuint( 0 );
		private Crypt.cuint	c_item_id= new Crypt.cuint( 0 );
		private Crypt.cstring	c_item_key = new Crypt.cstring( "" );
		private Crypt.cuint	c_item_num= new Crypt.cuint( 0 );
		private Crypt.cuint	c_premium_item_id= new Crypt.cuint( 0 );
		private Crypt.cuint	c_premium_item_num= new Crypt.cuint( 0 );
		private Crypt.cuint	c_price= new Crypt.cuint( 0 );

		public string pdt_id{ get{ return c_pdt_id.Value; } set{ c_pdt_id.Value = value; } }
		public uint pdt_idx{ get{ return c_pdt_idx.Value; } set{ c_pdt_idx.Value = value; } }
		public uint item_id{ get{ return c_item_id.Value; } set{ c_item_id.Value = value; } }
		public string item_key{ get{ return c_item_key.Value; } set{ c_item_key.Value = value; } }
		public uint item_num{ get{ return c_item_num.Value; } set{ c_item_num.Value = value; } }
		public uint premium_item_id{ get{ return c_premium_item_id.Value; } set{ c_premium_item_id.Value = value; } }
		public uint premium_item_num{ get{ return c_premium_item_num.Value; } set{ c_premium_item_num.Value = value; } }
		public uint price{ get{ return c_price.Value; } set{ c_price.Value = value; } }

		public uint GetItemDiscountNum()
		{
			//アイテムのID＝プレミアムなら商品数に含める
			if( item_id == premium_item_id ) return item_num + premium_item_num;
			//フェアリーコインも商品数のみ
			return item_num;
		}
	}
	[SerializeField]
	private GameObject		m_Background = null;
	[SerializeField]
	private MenuCommonConveyor	m_Conveyor = null;
	[SerializeField]
	private UIPanel			m_FadePanel = null;
	[SerializeField]
	private UIPanel			m_FrontPanel = null;
	//	(UILabelの親に配置：OptionNode下)
	[SerializeField]
	private UILabelGradation	m_AgeTypeLabel = null;
	//	(UILabelの親に配置：OptionNode下)
	[SerializeField]
	private UILabelGradation	m_ChargeLimitLabel = null;
	//	(UILabelの親に配置：OptionNode下)
	[SerializeField]
	private UILabelGradation	m_ExpenseLabel = null;
	//	OptionNodeと垂直線を調整した時にCollider付きAgeSettingが押せなくなるため背景
	[SerializeField]
	private UISprite		m_OptionBackground = null;
	[SerializeField]
	private MenuYesNoWindow		m_YesNoWindow = null;
	public MenuYesNoWindow	YesNoWindow
	{
		get
		{
			if( m_YesNoWindow != null ) return m_YesNoWindow;
			//	遅延してNGUIの初期化がされるケースがあるため遅延生成とする
			GameObject obj = MenuResourceManager.CreateGameObject( "YesNoWindow" );
			if( obj == null ) return null;
			m_YesNoWindow = obj.GetComponent<MenuYesNoWindow>();
			m_YesNoWindow.transform.parent = transform.parent;
			return m_YesNoWindow;
		}
	}
	[SerializeField]
	private MenuTouchWaitWindow	m_TouchWaitWindow = null;
	public MenuTouchWaitWindow	TouchWaitWindow
	{
		get
		{
			if( m_TouchWaitWindow != null ) return m_TouchWaitWindow;
			//	遅延してNGUIの初期化がされるケースがあるため遅延生成とする
			GameObject obj = MenuResourceManager.CreateGameObject( "TouchWaitWindow" );
			if( obj == null ) return null;
			m_TouchWaitWindow = obj.GetComponent<MenuTouchWaitWindow>();
			m_TouchWaitWindow.transform.parent = transform.parent;
			return m_TouchWaitWindow;
		}
	}
	[SerializeField]
	public FairyShopProperty	m_FairyShop = null;
	[SerializeField]
	public FairyShopTop			m_FairyShopTop = null;
	[SerializeField]
	public FairyShopCheck		m_FairyShopCheck = null;
	[SerializeField]
	public GameObject		m_TopNode = null;
	[SerializeField]
	public GameObject		m_OptionNode = null;
	[SerializeField]
	public GameObject		m_OptionTopNode = null;
	private MenuAgeSetting		m_AgeSetting = null;
	private bool			m_AgeSettingCancel = false;

	public int				m_CurrentItemIndex = 0;
	public ShopLineup		m_ShopLineup = new ShopLineup();
	public List<MENU_ITEM_INFO>	m_ItemInfo = new List<MENU_ITEM_INFO>();
	public MENU_ITEM_INFO[]		ItemInfo{ get{ return m_ItemInfo.ToArray(); } }
	public MENU_ITEM_INFO		m_CurrentItemInfo = new MENU_ITEM_INFO();
	private Vector3			m_touchWaitSize	= Vector3.zero;
	private List<string>		m_OneTimePurchasedList	= new List<string>();

	private BUY_STATE	m_BuyState = BUY_STATE.NONE;
	private CHECK_STATE	m_CheckState = CHECK_STATE.NONE;
	private OPTION_STATE	m_OptionState = OPTION_STATE.NONE;

	private byte PurchaseTaskCDIndex{ get; set; }
	private bool PluginError{ get; set; }
	private bool OneTimePurchasedListError{ get; set; }

	// BIG WARNINGの大きさ
	private static readonly Vector3 PLATFORM_WARNING_TOUCH_WAIT_SIZE	= new Vector3( 600, 168, 0 );

	private void Start()
	{
		TextureUIHelper.SetCacheNum(28);

		MenuResourceManager.LoadResource("YesNoWindow");
		MenuResourceManager.LoadResource("TouchWaitWindow");
	}

	private void OnDestroy()
	{
		TextureUIHelper.SetCacheNum(0);

		MenuResourceManager.RemoveResource("YesNoWindow");
		MenuResourceManager.RemoveResource("TouchWaitWindow");
	}

	private void Update()
	{
	}

	public void OnShow()
	{
		m_Background.gameObject.SetActive( true );
	}

	public void OnHide()
	{
		m_Background.gameObject.SetActive( false );
	}

	public void Begin()
	{
		m_BuyState = BUY_STATE.IN;

		gameObject.SetActive( true );
		m_Conveyor.SetEventEnable( false );

		//	更新
		UpdateInfo();

		StartCoroutine( PlayBegin() );
	}

	public IEnumerator PlayBegin()
	{
		//	アトラスマテリアルシェーダー変更
		IconManager.SetUIAtlasShader( "Unlit/Transparent Colored" );

		//  アイコン読み込み開始
		MenuResourceManager.LoadResource( FAIRY_SHOP_SALE_ICON_PREFAB );
		while( MenuResourceManager.IsLoadedResource( FAIRY_SHOP_SALE_ICON_PREFAB ) == false )
		{
			yield return null;
		}

		OnShow();

		// クリーンアップ待ち
		yield return StartCoroutine( PurchaseManager.CleanupUnfinishedPurchase( false ) );

		if( PlayDataManager.NetworkSystemData.chrgReserve )
		{
			// クリーンアップの時点で処理中が居なくならないときはエラー
			Debug.Log("!!! PurchaseManager Error [CleanupUnfinishedPurchase]");
			yield return StartCoroutine( EndNetError() );
			yield break;
		}

		yield return StartCoroutine( CreateOneTimePurchasedList() );

		if( OneTimePurchasedListError )
		{
			Debug.Log("CreateOneTimePurchasedList Error");
			yield return StartCoroutine( EndNetError() );
			yield break;
		}

		// 一時的課金合計リセットを行う
		MenuNetBehaviour op_update_monthly_total = new MenuNetBehaviour( gameObject );
		op_update_monthly_total.Run( MenuGameDataUtil.UpdateMonthlyTotal() );
		while( op_update_monthly_total.CheckBusy() == true )
		{
			yield return null;
		}
		// エラー時の対応
		if( op_update_monthly_total.IsError() == true )
		{
			Debug.Log("UpdateMonthlyTotal Error");
			yield return StartCoroutine( EndNetError() );
			yield break;
		}

		//	更新
		UpdateInfo();

		yield return StartCoroutine( OnRebuildItem() );

		MenuFade.PlayFadeIn( true, MenuFade.FadeDepth.Top );
		while( MenuFade.IsFadeIn() == false ){ yield return null; }

		m_Conveyor.SetEventEnable( true );

		m_BuyState = BUY_STATE.LOOP;
	}

	public void End()
	{
		m_BuyState = BUY_STATE.OUT;

		StartCoroutine( PlayEnd() );
	}

	public IEnumerator PlayEnd()
	{
		MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Top );
		while( MenuFade.IsFadeOut() == false ){ yield return null; }

		//	アトラスマテリアルシェーダー変更
		IconManager.SetUIAtlasShader( "lv5Common/Texture Color Alpha For NGUI" );

		OnHide();
		GameDataManager.ClearGameData( GameDataManager.DataType.ShopConfig );
		MenuResourceManager.RemoveResource( FAIRY_SHOP_SALE_ICON_PREFAB );

		m_FairyShopTop.EndBuy();

		gameObject.SetActive( false );

		//	暗転解除
		MenuFade.PlayFadeIn( true, MenuFade.FadeDepth.Top );
		while( MenuFade.IsFadeIn() == false ){ yield return null; }

		m_BuyState = BUY_STATE.NONE;
	}

	private IEnumerator EndNetError()
	{
		NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
		while(NetTask.IsShowMessageEx()){ yield return null; }
		End();
	}

	private IEnumerator LoadGameData( uint _shop_id )
	{
		GameDataManager.MakePathExt ext = new GameDataManager.MakePathExt();
		ext.shop_id = _shop_id;
		GameDataManager.LoadAsyncGameData( GameDataManager.DataType.ShopConfig, ext );
		while( GameDataManager.IsLoadingGameData ){ yield return null; }
	}

	private IEnumerator OnRebuildItem()
	{
		m_Conveyor.CallbackFuncAddObject = AddIcon;
		m_Conveyor.CallbackFuncRemoveObject = RemoveIcon;
		m_Conveyor.Reset( false, false );

		// ストアに登録されてる商品情報からの生成
		yield return StartCoroutine( RebuildItemInfo_Server() );
		m_Conveyor.ObjectNum = ItemInfo.Length;

		m_Conveyor.ForceUpdate();
		yield break;
	}

	private IEnumerator RebuildItemInfo_Server()
	{
		yield return StartCoroutine( UpdateProductListFromGameServer() );
		yield return StartCoroutine( UpdateProductListFromAppStore() );
	}

	private void RebuildItemInfo_Shop()
	{
		m_ItemInfo.Clear();

		for( int i = 0; i < m_ShopLineup.GetItemListCount(); ++i )
		{
			GDSShopConfig.Item item_info = m_ShopLineup.ItemList[i];
			GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(item_info.item_id);

			if(base_info == null)
			{
				continue;
			}
			if( GameDataManager.Expression.Calc( item_info.valid_cond ) )
			{
				//成立結果を取得 (1:成立 0:不成立)
				if( !GameDataManager.Expression.GetResult( 0 ) ){ continue; }
			}

			MENU_ITEM_INFO menu_item_info = new MENU_ITEM_INFO();
			menu_item_info.item_id = item_info.item_id;
			menu_item_info.item_num = item_info.item_num == 0 ? 1 : item_info.item_num;
			menu_item_info.premium_item_id = item_info.premium_item_id;
			menu_item_info.premium_item_num = item_info.premium_item_num;

			//価格0の時は、item_config価格
			if( item_info.price == 0 ){ menu_item_info.price = base_info.price_buy; }
			else { menu_item_info.price = item_info.price; }
			m_ItemInfo.Add( menu_item_info );
		}
	}

	private void AddIcon( int idx, Transform _trns )
	{
		if( idx < 0 ){ return; }
		if( idx >= ItemInfo.Length ){ return; }

		//	フェアリーアイテムアイコンプレファブ生成
		GameObject obj = MenuResourceManager.CreateGameObject( FAIRY_SHOP_SALE_ICON_PREFAB );
		if( obj == null ){ return; }
		FairyShopSaleIcon shopSaleIcon = obj.GetComponent<FairyShopSaleIcon>();
		if( shopSaleIcon == null ){ return; }
		shopSaleIcon.gameObject.SetActive( true );

		FairyShopSaleIcon.FairyShopSaleIconParam param = new FairyShopSaleIcon.FairyShopSaleIconParam();
		// 値段部分を押した時
		shopSaleIcon.OnBuyButtonClickCallback = EventOnClick;
		// アイコン部分を押した時
		// Callback空なら確認メッセージは出ないので、動作としてはそのまま。
		shopSaleIcon.OnIconButtonClickCallback = null;

		param.m_item_info = GameDataManager.ItemConfig.SearchAll( ItemInfo[idx].item_id );
		param.m_price = ItemInfo[idx].price;
		param.item_id = ItemInfo[idx].item_id;
		param.item_num = ItemInfo[idx].item_num;
		param.premium_item_id = ItemInfo[idx].premium_item_id;
		param.premium_item_num = ItemInfo[idx].premium_item_num;

		shopSaleIcon.SetupIcon( param );
		shopSaleIcon.SetupFairyShopIcon(param);

		string base_name = GameDataManager.SearchSystemTextString( ItemInfo[idx].pdt_id, 0 );
		string extra_name = GameDataManager.SearchSystemTextString( ItemInfo[idx].pdt_id, 1 );

		if( base_name != string.Empty ){ shopSaleIcon.NameLabel.text = base_name;}
		if( extra_name != string.Empty )
		{
			shopSaleIcon.m_ExtraLabel.gameObject.SetActive( true );
			shopSaleIcon.m_ExtraLabel.text = extra_name;
		}

		if( IsOneTimePurchased( ItemInfo[idx].pdt_id ) == true )
		{
			SetupPurchasedIcon( shopSaleIcon );
		}
		else
		{
			shopSaleIcon.BuyLabel.text = GameDataManager.SearchSystemTextString( "fairy_shop_list_buy" );
		}

		shopSaleIcon.transform.parent = _trns;
		shopSaleIcon.transform.localPosition = Vector3.zero;
		shopSaleIcon.transform.localScale = Vector3.one;

		shopSaleIcon.BuyLabel.MarkAsChanged();
		shopSaleIcon.BuyButton.gameObject.AddComponent<MenuCommonConveyorContents>();
	}

	private void SetupPurchasedIcon( FairyShopSaleIcon _shopSaleIcon )
	{
		_shopSaleIcon.BuyLabel.text = GameDataManager.SearchSystemTextString( "fairy_shop_list_purchased" );

		UIWidget[] wigit_list = _shopSaleIcon.gameObject.GetComponentsInChildren<UIWidget>();
		foreach( UIWidget wigit in wigit_list )
		{
			wigit.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		}
		_shopSaleIcon.BuyLabel.color = new Color32( 0x7F, 0x05, 0x32, 0xFF );

		_shopSaleIcon.BuyButton.collider.enabled = false;
		if( _shopSaleIcon.BuyButton.ShadowBase != null )
		{
			_shopSaleIcon.BuyButton.ShadowBase.gameObject.SetActive( false );
		}
	}

	private void RemoveIcon( int idx, Transform _trns )
	{
		for( int i = 0; i < _trns.childCount; ++i )
		{
			FairyShopSaleIcon shopSaleIcon = _trns.GetChild( i ).GetComponent<FairyShopSaleIcon>();
			if( shopSaleIcon == null ){ continue; }
			DestroyImmediate( shopSaleIcon.gameObject );
		}
	}

	private bool EventOnClick( int idx )
	{
		if( IsEnableEvent() == false ){ return true; }
		if( m_FadePanel.gameObject.activeSelf == true ){ return true; }
		if(  m_TouchWaitWindow != null && m_TouchWaitWindow.IsShow == true ){ return true; }
		if( m_YesNoWindow != null && m_YesNoWindow.IsShow == true ){ return true; }
		if( idx < 0 ){ return true; }
		if( idx >= ItemInfo.Length ){ return true; }

		MenuCommonConveyorNode node = m_Conveyor.GetObjetIndexNode( idx );
		if( node == null ){ return true; }
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( ItemInfo[idx].item_id );
		if( base_info == null ){ return true; }

		m_CurrentItemInfo = ItemInfo[idx];
		m_CurrentItemIndex = idx;

		FairyShopSaleIcon fairyShopItem = node.GetComponentInChildren<FairyShopSaleIcon>();

		RunBuy( fairyShopItem );

		return true;
	}

	private void RunBuy( FairyShopSaleIcon _shopSaleIcon )
	{
		m_BuyState = BUY_STATE.BUY;

		m_FadePanel.gameObject.SetActive( true );
		OnOpenSub();

		StartCoroutine( PlayBuy( m_CurrentItemInfo, _shopSaleIcon ) );
	}

	private void EndBuy()
	{
		m_FadePanel.gameObject.SetActive( false );
		OnCloseSub();

		m_BuyState = BUY_STATE.LOOP;
	}

	//課金できないエラー
	private BUY_ERROR GetBuyError( MENU_ITEM_INFO _info )
	{
		GDDSettingData.AgeConfigType age_config = PlayDataManager.AgeConfig;

		//ワンタイム商品を購入済みの場合
		if( IsOneTimePurchased( _info.pdt_id ) )
		{
			return BUY_ERROR.ONE_TIME;
		}
		//	キッズ強制は無条件で購入NG
		if( age_config == GDDSettingData.AgeConfigType.Kids )
		{
			return BUY_ERROR.KIDS;
		}
		//	各年齢フラグの場合
		else if( age_config == GDDSettingData.AgeConfigType.School
			 || age_config == GDDSettingData.AgeConfigType.HighSchool
			 || age_config == GDDSettingData.AgeConfigType.Light )
		{
			int limit = MenuGameDataUtil.GetLimitMonthlyUsingExpense( age_config );
			if( limit < PlayDataManager.PlayerData.MonthlyUsingExpense + _info.price )
			{
				//	では、購入不可
				return BUY_ERROR.LIMIT_MONTHLY_USING_EXPENSE;
			}
		}
		if( _info.item_id != 10100011 )	//	フェアリーコインだけ上限＋ボーナスの関係で例外処理
		{
			uint player_addable_item_num = MenuUtil.GetPlayerAddableItemNum( _info.item_id );
			if( player_addable_item_num < _info.item_num )
			{
				//	一時制限として購入させない
				return BUY_ERROR.LIMIT_STOCK_NUM;
			}
		}

		return BUY_ERROR.NONE;
	}

	private string GetBuyErrorString( BUY_ERROR _error, MENU_ITEM_INFO _info )
	{
		string ret = string.Empty;
		switch( _error )
		{
		case BUY_ERROR.KIDS:
			ret = string.Format( GameDataManager.SearchSystemTextString( "fairy_shop_buy_error_kids" ), FairyShop.GetFairyShopItemName(_info.item_id) );
			break;
		case BUY_ERROR.LIMIT_STOCK_NUM:
			ret = string.Format( GameDataManager.SearchSystemTextString( "fairy_shop_buy_error_item_limit" ), FairyShop.GetFairyShopItemName(_info.item_id) );
			break;
		case BUY_ERROR.LIMIT_MONTHLY_USING_EXPENSE:
			ret = GameDataManager.SearchSystemTextString( "fairy_shop_buy_error_charge_limit" );
			break;
		case BUY_ERROR.ONE_TIME:
			ret = GameDataManager.SearchSystemTextString( "fairy_shop_buy_error_one_time" );
			break;
		default:
			break;
		}
		return ret;
	}

	//購入処理
	public IEnumerator PlayBuy( MENU_ITEM_INFO _info, FairyShopSaleIcon _shopSaleIcon )
	{
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( _info.item_id );
		if( base_info == null )
		{
			//	このケースは購入対象がNullだったケースにつき通常通らない
			EndBuy();
			yield break;
		}

		//制限付きでキャンセルの場合
		BUY_ERROR buyError = GetBuyError(_info);
		if( buyError != BUY_ERROR.NONE )
		{
			SoundUtil.PlaySE( "se_sys_error" );
			TouchWaitWindow.ResetParam();
			TouchWaitWindow.IsAutoResize = true;
			TouchWaitWindow.WinText.text = GetBuyErrorString( buyError, _info );
			yield return StartCoroutine( TouchWaitWindow.Show() );
			EndBuy();
			yield break;
		}

		SoundUtil.PlaySE( "se_sys_ok" );

		//	課金できる年齢区分なら確認ウィンドウを表示する
		GDDSettingData.AgeConfigType age_config = PlayDataManager.AgeConfig;
		if( age_config == GDDSettingData.AgeConfigType.School
		 || age_config == GDDSettingData.AgeConfigType.HighSchool
		 || age_config == GDDSettingData.AgeConfigType.Light )
		{
			ResetYesNoWindow();
			YesNoWindow.WinText.text = string.Format( GameDataManager.SearchSystemTextString( "fairy_shop_buy_warning" ), FairyShop.GetFairyShopItemName(_info.item_id) );
			YesNoWindow.YesText.text = GameDataManager.SearchSystemTextString( "fairy_shop_buy_warning_yes" );
			YesNoWindow.NoText.text = GameDataManager.SearchSystemTextString( "fairy_shop_buy_warning_no" );
			yield return StartCoroutine( YesNoWindow.ShowWindow() );
			ReverseYesNoWindow();
			if( YesNoWindow.Result == false )
			{
				EndBuy();
				yield break;
			}
		}

		ResetYesNoWindow();
		if( _info.item_id == 10100011 && _info.premium_item_num > 0 )
		{
			YesNoWindow.WinText.text = string.Format( GameDataManager.SearchSystemTextString( "fairy_shop_buy_coin_question" ),
									_info.item_num, _info.premium_item_num,
									_info.GetItemDiscountNum(), // ボーナス混じり(商品数)
									MenuUtil.GetCurrencyNumString( _info.price ) );
		}
		else
		{
			YesNoWindow.WinText.text = string.Format( GameDataManager.SearchSystemTextString( "fairy_shop_buy_question" ), FairyShop.GetFairyShopItemName(_info.item_id), _info.GetItemDiscountNum(), MenuUtil.GetCurrencyNumString(_info.price) );
		}
		YesNoWindow.YesText.text = GameDataManager.SearchSystemTextString( "fairy_shop_buy_question_yes" );
		YesNoWindow.NoText.text = GameDataManager.SearchSystemTextString( "fairy_shop_buy_question_no" );
		yield return StartCoroutine( YesNoWindow.ShowWindow() );

		//	アンドロイドの戻るボタンで抜けてくるとMenu_EventSystemの影響で購入画面に戻った感じで表示されるため、CallBackの有無で抜けた判断をする
		ReverseYesNoWindow();
		if( YesNoWindow.Result == false )
		{
			EndBuy();
			yield break;
		}

		// 確認後に消化処理実施
		// アイテム消化終了待ち
		PurchaseManager.ConsumeItems();
		while( PurchaseManager.WaitResponseConsumeItems() ){ yield return null; }

		if( PurchaseManager.IsFailedConsumeItems() )
		{
			EndBuy();
			yield return StartCoroutine( EndNetError() );
			yield break;
		}

		// 課金タスク作成
		CreatePurchaseTaskCode();

		// 支払い予約(支払い準備)
		GDDNetworkSystemData nsd = PlayDataManager.NetworkSystemData;
		MenuNetBehaviour op = new MenuNetBehaviour( gameObject );
		op.Run( MenuGameDataUtil.FairyShopReservePurchaseCoroutine( nsd.chrgTaskCD, _info.pdt_id, _info.price ) );
		while( op.CheckBusy() == true ){ yield return null; }

		if( op.IsError() ){
			SoundUtil.PlaySE( "se_sys_error" );

			EndBuy();
			yield return StartCoroutine( EndNetError() );
			yield break;
		}

		nsd.SaveChargeReserve( true, _info.pdt_id, _info.price, 0 );

		PluginError = false;

		// 支払いフェーズ
		yield return StartCoroutine( PurchaseCoroutine_Payment( _info ) );

		// 支払いで異常発生した場合
		if( PluginError == true )
		{
			SoundUtil.PlaySE( "se_sys_error" );
			EndBuy();
			yield return StartCoroutine( EndNetError() );
			yield break;
		}

		PlayDataManager.NetworkSystemData.SaveChargeReserve( false );

		// 支払い成功
		if( PurchaseManager.IsSuccessPayment() )
		{
		}
		// キャンセル
		else if( PurchaseManager.IsCancelPayment() )
		{
			TouchWaitWindow.ResetParam();
			TouchWaitWindow.IsAutoResize = true;
			TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString( "fairy_shop_buy_cancel" );
			yield return StartCoroutine( TouchWaitWindow.Show() );
			EndBuy();
			yield break;
		}
		else
		{
			Debug.Log("!!! PurchaseManager Error [RequestPayment] Response Failed");
			EndBuy();
			yield return StartCoroutine( EndNetError() );
			yield break;
		}

		TrackingUtility.TrackCharageItem(base_info.item_id, _info.item_num);

		SoundUtil.PlaySE( "se_fs_trade" );

		TouchWaitWindow.ResetParam();
		TouchWaitWindow.IsAutoResize = true;
		#if (UNITY_ANDROID && !UNITY_EDITOR && !UNITY_EDITOR_OSX && !UNITY_EDITOR_WIN)
		TouchWaitWindow.WinText.text = string.Format( GameDataManager.SearchSystemTextString( "fairy_shop_buy_result_android" ), base_info.GetName(), _info.GetItemDiscountNum() );
		#else
		TouchWaitWindow.WinText.text = string.Format( GameDataManager.SearchSystemTextString( "fairy_shop_buy_result" ), base_info.GetName(), _info.GetItemDiscountNum() );
		#endif
		yield return StartCoroutine( TouchWaitWindow.Show() );

		// 報酬演出
		MenuResourceManager.LoadResource("PrizeInBag");
		while( MenuResourceManager.IsLoadedResource( "PrizeInBag" ) == false )
		{
			yield return null;
		}
		GameObject prizeInBagPrefab = MenuResourceManager.CreateGameObject( "PrizeInBag" );
		PrizeInBag prizeInBag = prizeInBagPrefab.GetComponent<PrizeInBag>();

		// カバンイン演出専用に高めの深度を設定しておく
		Camera prizeInBagCamera = prizeInBag.GetComponentInChildren<Camera>();
		if( prizeInBagCamera != null ){ prizeInBagCamera.depth =  PRIZE_IN_BAG_DEPTH; }

		if( _shopSaleIcon != null && _shopSaleIcon.IconSprite != null && prizeInBag != null )
		{
			UISprite cloneIcon = Instantiate( _shopSaleIcon.IconSprite ) as UISprite;
			cloneIcon.transform.parent = m_FrontPanel.transform;
			cloneIcon.transform.localScale = _shopSaleIcon.IconSprite.transform.localScale;
			cloneIcon.transform.localPosition = m_Conveyor.transform.localPosition + _shopSaleIcon.transform.parent.localPosition + _shopSaleIcon.Icon.transform.parent.localPosition;
			cloneIcon.name = "cloneIcon";

			yield return StartCoroutine( prizeInBag.PlayStoringItemSprite( gameObject.transform.root, cloneIcon, false ) );
			Destroy( cloneIcon );
		}
		MenuResourceManager.RemoveResource("PrizeInBag");

		//	更新
		MenuMainStatus.UpdateMainStatusMenu( false );

		// 購入でき切った場合は、グレーアウト化
		yield return StartCoroutine( CreateOneTimePurchasedList() );
		if( OneTimePurchasedListError )
		{
			SoundUtil.PlaySE( "se_sys_error" );
			Debug.Log("Buy CreateOneTimePurchasedList Error");
			EndBuy();
			yield return StartCoroutine( EndNetError() );
			yield break;
		}

		//購入後で購入済みによるグレーアウトを反映
		if(IsOneTimePurchased(_info.pdt_id) == true)
		{
			SetupPurchasedIcon( _shopSaleIcon );
			yield return null;
		}

		// 一時的課金合計リセットを行う
		MenuNetBehaviour op_update_monthly_total = new MenuNetBehaviour( gameObject );
		op_update_monthly_total.Run( MenuGameDataUtil.UpdateMonthlyTotal() );
		while( op_update_monthly_total.CheckBusy() == true )
		{
			yield return null;
		}
		// エラー時の対応
		if( op_update_monthly_total.IsError() == true )
		{
			SoundUtil.PlaySE( "se_sys_error" );
			Debug.Log("Buy UpdateMonthlyTotal Error");
			EndBuy();
			yield return StartCoroutine( EndNetError() );
			yield break;
		}
		
		EndBuy();
	}
	
	
	//オプション
	private void OnCheckCoinButtonClick()
	{
		if( IsEnableEvent() == false ){ return; }
		
		RunCheck();
	}
	
	private void RunCheck()
	{
		m_CheckState = CHECK_STATE.LOOP;
	
		m_FadePanel.gameObject.SetActive( true );
		OnOpenSub();

		StartCoroutine( PlayCheck() );
	}
	
	private void EndCheck()
	{
		m_FadePanel.gameObject.SetActive( false );
		OnCloseSub();

		m_CheckState = CHECK_STATE.NONE;
	}

	private void OnHideCheck()
	{
		StartCoroutine(m_FairyShopCheck.PlayEnd());
	}
	
	public IEnumerator PlayCheck()
	{
		m_FairyShopCheck.Begin();
		
		ResetTouchWaitWindow();
		TouchWaitWindow.OnHide = this.OnHideCheck;
		TouchWaitWindow.IsAutoResize = true;
		TouchWaitWindow.WinText.text = GetPlatformWarningText();
		TouchWaitWindow.WinSpr.transform.localScale = PLATFORM_WARNING_TOUCH_WAIT_SIZE;

		yield return StartCoroutine( TouchWaitWindow.Show() );
		ReverseTouchWaitWindow();

		while( m_FairyShopCheck.IsPlayAnimation() == true ) { yield return null; }

		EndCheck();
	}
	
	//	オプションのボタン
	private void OnOptionButtonClick()
	{
		if( IsEnableEvent() == false ){ return; }

		RunOption();
	}

	private void RunOption()
	{
		m_OptionState = OPTION_STATE.LOOP;
		//	オプション開始時に解除
		GameManager.DisableUIControl();
		StartCoroutine( PlayOption() );
	}

	private void EndOption()
	{
		//	オプション終了に更新
		UpdateInfo();

		m_OptionState = OPTION_STATE.NONE;
	}

	private void SetAgeSettingColliderEnable( bool _enable )
	{
		BoxCollider[] colliders = m_OptionNode.GetComponentsInChildren<BoxCollider>();
		for( int i = 0; i < colliders.Length; ++i )
		{
			colliders[ i ].enabled = _enable;
		}
	}

	private void OnAgeSettingSelect()
	{
		SetAgeSettingColliderEnable( false );

		m_OptionNode.SetActive( false );
	}

	private void OnAgeSettingCancel()
	{
		m_OptionNode.SetActive( true );

		SetAgeSettingColliderEnable( true );
	}

	private void OnOptionBackButtonClick()
	{
		if( m_AgeSetting != null )
		{
			m_AgeSetting.SetControl( false );
		}

		SetAgeSettingColliderEnable( false );

		m_AgeSettingCancel = true;
	}

	public IEnumerator PlayOption()
	{
		MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Top );

		MenuResourceManager.LoadResource( AGE_SETTING );
		while( MenuResourceManager.IsLoadedResource( AGE_SETTING ) == false ){ yield return null; }

		while( MenuFade.IsFadeOut() == false ){ yield return null; }

		MenuFade.PlayFadeIn( true, MenuFade.FadeDepth.Top );

		GameObject obj_agesetteing = MenuResourceManager.CreateGameObject( AGE_SETTING );
		MenuResourceManager.RemoveResource( AGE_SETTING );

		//	オプション終了時に有効化。戻りも通るのでEnableにしてはいけない。
		GameManager.EnableUIControl();

		if( !obj_agesetteing )
		{
			EndOption();
			yield break;
		}

		m_AgeSetting = obj_agesetteing.GetComponent<MenuAgeSetting>();
		if( !m_AgeSetting )
		{
			EndOption();
			yield break;
		}

		m_OptionNode.gameObject.SetActive( true );
		m_OptionTopNode.gameObject.SetActive( true );
		SetAgeSettingColliderEnable( true );
		m_OptionBackground.gameObject.SetActive( true );

		m_AgeSettingCancel = false;

		m_AgeSetting.transform.parent = m_FrontPanel.transform.parent;
		m_AgeSetting.transform.localPosition = Vector3.zero;
		m_AgeSetting.transform.localScale = Vector3.one;

		m_AgeSetting.SetNowSelectVisibility( true );
		m_AgeSetting.OnSelect = OnAgeSettingSelect;
		m_AgeSetting.OnCancel = OnAgeSettingCancel;
		m_AgeSetting.IsDataTransmission = true;
		m_AgeSetting.IsUseCurrentLock = true;

		while( m_AgeSetting.IsBusy() ){ if( m_AgeSettingCancel ){ break; } yield return null; }

		MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Top );
		while( MenuFade.IsFadeOut() == false ){ yield return null; }

		Destroy( m_AgeSetting.gameObject );
		m_AgeSetting = null;

		//	背景も解除
		m_OptionBackground.gameObject.SetActive( false );
		m_OptionNode.gameObject.SetActive( false );
		m_OptionTopNode.gameObject.SetActive( false );

		MenuFade.PlayFadeIn( true, MenuFade.FadeDepth.Top );

		EndOption();
	}

	private bool IsEnableEvent()
	{
		if( m_BuyState != BUY_STATE.LOOP ){ return false; }
		if( m_CheckState != CHECK_STATE.NONE ){ return false; }
		if( m_OptionState != OPTION_STATE.NONE ){ return false; }
		return true;
	}

	private void OnBackButtonClick()
	{
		if( IsEnableEvent() == false ){ return; }
		End();
	}

	private void ResetTouchWaitWindow()
	{
		TouchWaitWindow.ResetParam();
		TouchWaitWindow.IsAutoResize = true;
		m_touchWaitSize	= new Vector3( TouchWaitWindow.WinSpr.transform.localScale.x, TouchWaitWindow.WinSpr.transform.localScale.y, TouchWaitWindow.WinSpr.transform.localScale.z );
	}

	private void ReverseTouchWaitWindow()
	{
		TouchWaitWindow.WinSpr.transform.localScale = new Vector3( m_touchWaitSize.x, m_touchWaitSize.y, m_touchWaitSize.z );
	}

	private void ResetYesNoWindow()
	{
		YesNoWindow.ResetParam();
		MenuTextSetup yesDefText = YesNoWindow.YesText.gameObject.GetComponent<MenuTextSetup>();
		if( yesDefText != null ){ DestroyImmediate( yesDefText ); }
		MenuTextSetup noDefText = YesNoWindow.NoText.gameObject.GetComponent<MenuTextSetup>();
		if( noDefText != null ){ DestroyImmediate( noDefText ); }

		YesNoWindow.YesText.text = GameDataManager.SearchSystemTextString( "yes" );
		YesNoWindow.NoText.text = GameDataManager.SearchSystemTextString( "no" );
	}

	private void ReverseYesNoWindow()
	{
		YesNoWindow.YesText.text = GameDataManager.SearchSystemTextString( "yes" );
		YesNoWindow.NoText.text = GameDataManager.SearchSystemTextString( "no" );
	}

	private void OnOpenSub()
	{
		m_TopNode.SetActive( false );
	}

	private void OnCloseSub()
	{
		m_TopNode.SetActive( true );

		UpdateInfo();	//	更新
	}

	private void UpdateInfo()
	{
		//	設定情報取得
		GDDSettingData.AgeConfigType age_config = PlayDataManager.AgeConfig;
		uint monthly_expense = PlayDataManager.PlayerData.MonthlyUsingExpense;

		if( age_config == GDDSettingData.AgeConfigType.None )
		{
			//	Freeなら非表示
			m_AgeTypeLabel.gameObject.SetActive( false );
			m_ChargeLimitLabel.gameObject.SetActive( false );
		}
		else
		{
			m_AgeTypeLabel.gameObject.SetActive( true );
			m_ChargeLimitLabel.gameObject.SetActive( true );
			m_AgeTypeLabel.text = GameDataManager.SearchSystemTextString( "fairy_shop_ageset", (int)age_config );
			m_ChargeLimitLabel.text = GameDataManager.SearchSystemTextString( "ageset_btn_price2", (int)age_config );
		}

		if( monthly_expense > MONTHLY_USING_EXPENSE_MAX ){ monthly_expense = MONTHLY_USING_EXPENSE_MAX; }
		m_ExpenseLabel.text = string.Format( GameDataManager.SearchSystemTextString( "fairy_shop_month" ), monthly_expense );

		bool isLimit = false;
		switch( age_config )
		{
		//	無条件NG
		case GDDSettingData.AgeConfigType.Kids:
			{
				if( PlayDataManager.PlayerData.MonthlyUsingExpense > 0 ){ isLimit = true; }
			}
			break;
		//	上限ありの場合
		case GDDSettingData.AgeConfigType.HighSchool:
		case GDDSettingData.AgeConfigType.School:
		case GDDSettingData.AgeConfigType.Light:
			{
				if( PlayDataManager.PlayerData.MonthlyUsingExpense >= MenuGameDataUtil.GetLimitMonthlyUsingExpense( age_config ) )
				{
					isLimit = true;
				}
			}
			break;
		case GDDSettingData.AgeConfigType.Free:
		default:
			break;
		}
		MenuUtil.SetNumFontColor( m_ExpenseLabel, isLimit );
	}

	private IEnumerator UpdateProductListFromGameServer()
	{
		GDDNetworkSystemData ns_dat = PlayDataManager.NetworkSystemData;

		m_ItemInfo.Clear();

		Debug.Log("@@@ Local Latest DL Version:"+ns_dat.chrgDlVer);
		for( int i = 0; i < 20; i++ )
		{
			string pid = ns_dat.chrgProductID[ i ];
			if( pid != string.Empty )
				{
				MENU_ITEM_INFO inf = new MENU_ITEM_INFO();
				inf.pdt_id = pid;
				inf.item_id = ns_dat.chrgItemCD[ i ];
				inf.item_key = ns_dat.chrgItemKey[ i ];
				inf.item_num = ns_dat.chrgItemAmount[ i ];
				inf.premium_item_num = ns_dat.chrgBonusAmount[ i ];
				inf.premium_item_id = inf.premium_item_num > 0 ? inf.item_id : 0;
				m_ItemInfo.Add( inf );
				Debug.Log("["+i+"] pdt("+inf.pdt_id+") id("+inf.item_id+") key("+inf.item_key+") num("+inf.item_num+") pnum("+inf.premium_item_num+")");
				}
		}

		int task_id = NetTask.Regist( Net.ActionApi.ChargeItemExtraStored_master_diffs( new Net.ChargeItemExtraStoredAction.RequestParam_master_diffs(){ downloaded_version = ns_dat.chrgDlVer } ) );

		while( NetTask.IsDone( task_id ) == false ){ yield return null; }

		Net.ChargeItemExtraStoredAction.ResponseParam_master_diffs res = Net.ActionApi.ChargeItemExtraStored_master_diffsResponse( NetTask.GetResult( task_id ) );

		if( res.is_ok == false ){
			Debug.Log("!!! Network Api Error [ChargeItemExtraStored:master_diffs]");
			yield return StartCoroutine( EndNetError() );
		}

		//新しい商品追加情報がある場合
		Debug.Log("@@@ GameServer Latest DL Version:"+res.download_version);
		if( res.download_version != string.Empty )
		{
			// メジャーバージョンアップの場合はローカル情報をリセットして別結果として扱う
			if( res.origin_version == string.Empty )
			{
				Debug.Log("@@@ サーバデータメジャーバージョンアップ時のローカル商品情報リセット");
				m_ItemInfo.Clear();
			}
			Debug.Log("@@@ Versionup "+" DELETED("
				+( res.deleted_list == null ? "null" : res.deleted_list.Count.ToString() )+") UPDATED("
				+( res.updated_list == null ? "null" : res.updated_list.Count.ToString() )+") ADDED("
				+( res.added_list == null ? "null" : res.added_list.Count.ToString() )+")");

			//--削除商品のプロダクトを削除
			if( res.deleted_list != null && res.deleted_list.Count > 0 )
			{
				res.deleted_list.ForEach( del => {
					m_ItemInfo.RemoveAll( itm => {
						return( itm.pdt_id == del.product_id );
					});
				});
			}

			//--更新商品はProductID基準で探して値更新
			if( res.updated_list != null && res.updated_list.Count > 0 )
			{
				res.updated_list.ForEach( upd => {
					MENU_ITEM_INFO fnd = m_ItemInfo.Find( itm => {
						return( itm.pdt_id == upd.product_id );
					});
					fnd.item_id		= upd.item_cd;
					fnd.item_key	= upd.item_key;
					fnd.item_num	= upd.item_amount;
					fnd.premium_item_num = upd.bonus_item_amount;
					fnd.premium_item_id = fnd.premium_item_num > 0 ? fnd.item_id : 0;
				});
			}

			//--新規商品はリストに追加
			if( res.added_list != null && res.added_list.Count > 0 )
			{
				res.added_list.ForEach( adl => {
					MENU_ITEM_INFO inf = new MENU_ITEM_INFO();
					inf.pdt_id = adl.product_id;
					inf.item_id = adl.item_cd;
					inf.item_key = adl.item_key;
					inf.item_num = adl.item_amount;
					inf.premium_item_num = adl.bonus_item_amount;
					inf.premium_item_id = inf.premium_item_num > 0 ? inf.item_id : 0;
					m_ItemInfo.Add( inf );
				});
			}

			//■■商品情報をローカル保存■■
			Debug.Log("@@@ 商品情報セーブ  m_ItemInfo["+m_ItemInfo.Count+"]");
			int cnt = m_ItemInfo.Count;
			ns_dat.chrgDlVer = res.download_version;
			for( int i = 0; i < 20; i++ )
			{
				if( i < cnt )
				{
					MENU_ITEM_INFO inf = m_ItemInfo[ i ];
					ns_dat.chrgProductID[ i ] = inf.pdt_id;
					ns_dat.chrgItemCD[ i ] = inf.item_id;
					ns_dat.chrgItemKey[ i ] = inf.item_key;
					ns_dat.chrgItemAmount[ i ] = inf.item_num;
					ns_dat.chrgBonusAmount[ i ] = inf.premium_item_num;
					Debug.Log("["+i+"]  ID:"+inf.pdt_id);
				}
				else
				{
					ns_dat.chrgProductID[ i ] = string.Empty;
				}
			}
			ns_dat.SaveChargeProductInfo();
		}
	}

	private IEnumerator UpdateProductListFromAppStore()
	{
		List<string> ids = new List<string>();
		m_ItemInfo.ForEach( (MENU_ITEM_INFO info) => { ids.Add( info.pdt_id ); } );

		if( PurchaseManager.RequestProduct( ids.ToArray() ) == false )
		{
			Debug.Log("!!! PurchaseManager Error [RequestProduct]");
			yield return StartCoroutine( EndNetError() );
		}

		while( PurchaseManager.WaitResponseProducts() ){ yield return null; }

		List<PurchaseManager.ProductInfo> products = null;
		products = PurchaseManager.ProductsInfo;

		Debug.Log("@@@ Response ProductInfo["+products.Count+"]");

		int i;
		//	削除があるのでマイナスフォー
		for( i = m_ItemInfo.Count - 1; i >= 0; i-- )
		{
			MENU_ITEM_INFO menu_info = m_ItemInfo[ i ];

			//	商品が売却中なら商品情報を表示
			int idx = products.FindIndex( (PurchaseManager.ProductInfo product_info) => { return product_info.id == menu_info.pdt_id; } );
			if( idx >= 0 )
			{
				menu_info.pdt_idx = (uint)idx;
				menu_info.price = products[ idx ].price;	//	課金価格
				Debug.Log("["+i+"] ProductID("+menu_info.pdt_id+") Exist > Price("+menu_info.price+")");
			}
			else
			{
				//	売却中でなければ消す
				m_ItemInfo.RemoveAt( i );
				Debug.Log("["+i+"] ProductID("+menu_info.pdt_id+") Not Exist > Delete");
			}
		}
	}

	private void CreatePurchaseTaskCode()
	{
		GDDNetworkSystemData nsd = PlayDataManager.NetworkSystemData;
		string date = System.DateTime.Now.ToString( "yyMMddHHmmss" );
		ushort serial = nsd.chrgTaskSerialNumber++;
		nsd.chrgTaskCD = date + serial.ToString( "00000" );
		nsd.SaveChargeTaskCD();
	}

	private IEnumerator PurchaseCoroutine_Payment( MENU_ITEM_INFO _info )
	{
		if( PurchaseManager.RequestPayment( _info.pdt_id ) == false )
		{
			Debug.Log( "!!! PurchaseManager Error [RequestPayment] Request Failed" );
			PluginError = true;
			yield break;
		}

		while( PurchaseManager.WaitResponsePayment() ){ yield return null; }
	}

	//ワンタイム商品の購入済みチェック	
	private bool IsOneTimePurchased( string _product_id )
	{
		for( int i = 0; i < m_OneTimePurchasedList.Count; ++i )
		{
			if( m_OneTimePurchasedList[i] == _product_id ){ return true; }
		}
		return false;
	}

	private IEnumerator CreateOneTimePurchasedList()
	{
		OneTimePurchasedListError = false;

		Debug.Log("購入済リスト作成");
		m_OneTimePurchasedList.Clear();

		//	購入済み商品リストを取得
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_field req = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();
		req.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.charge_status;
		req.charge_status.type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.ReqChargeStatusInfo.Type.purchased_one_time_products;
		int task_id = NetTask.Regist( Net.ActionApi.GameDataStored_get_gamedata_by_field( req ) );
		while( NetTask.IsDone( task_id ) == false ){ yield return null; }

		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_field res = Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse( NetTask.GetResult( task_id ) );
		NetTask.Unregist( task_id );

		string[] purchased_list = null;
		if(res != null && res.is_ok == true)
		{
			purchased_list = res.charge_status.one_time_list;
			if(purchased_list != null)
			{
				//	マージ
				for( int i = 0; i < purchased_list.Length; ++i )
				{
					m_OneTimePurchasedList.Add( purchased_list[i] );
						Debug.Log("購入済リスト追加 リスト i = " + i + " product_id = "+ purchased_list[i]);
				}
			}
		}
		else
		{
			OneTimePurchasedListError = true;
		}
	}

#region static
	public static string GetPlatformWarningText()
	{
		return GameDataManager.SearchSystemTextString( "fairy_shop_platform_warning" );
	}
#endregion
}
