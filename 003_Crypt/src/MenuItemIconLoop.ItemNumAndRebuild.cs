/*
 * Refreshes the item menu's counters and tab warnings, rebuilds the scrolling icon list, and plays
 * the reward sequence after a shop purchase. UpdateItemNum reads inventory category counts, pushes
 * item and equipment totals to m_main, makes tabs blink red when over-limit items exist, and sets
 * whether the sort button works. OnRebuildItem wires the DragConveyor callbacks, resets the
 * conveyor, rebuilds ItemInfo, and then calls UpdateItemNum and BuildItem. The conveyor's AddIcon
 * and RemoveIcon callbacks create and destroy either shop sale icons or inventory icons for a
 * slot. PlayItemPresent is a coroutine that adds the purchased presents to the inventory and shows
 * each one in turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MenuItemIconLoop : MenuItemTabLoop
{
	public void UpdateItemNum()
	{
		// The order of this table matters: entry i drives tab i+1, numList[0] and numList[1] count
		// item overflow, and numList[2] and numList[3] count equipment overflow.
		GDDInventoryStatus.INV_CATEGORY[] INV_CATEGORY_table = 
		{ GDDInventoryStatus.INV_CATEGORY.OVER_RECOVER,
		  GDDInventoryStatus.INV_CATEGORY.OVER_MATERIAL,
		  GDDInventoryStatus.INV_CATEGORY.OVER_WEAPON,
		  GDDInventoryStatus.INV_CATEGORY.OVER_ARMOR,
		};

		int[] numList = new int[ INV_CATEGORY_table.Length ];
		int i;
		// All tab animations are stopped first, so a blink left from an earlier call ends even
		// when the branch below starts none.
		for ( i = 0 ; i < INV_CATEGORY_table.Length ; i++ )
		{
			MenuUtil.StopColorAnimation( m_main.TabSet.m_Tabs[i + 1].m_Icon.gameObject );
		}
		MenuUtil.StopColorAnimation( m_main.TabSet.m_Tabs[0].m_Icon.gameObject );

		// In BankPut mode the bank categories are counted directly, and a side is flagged once its
		// count reaches its capacity, for example 50 of 50 gives true.
		if ( m_main.MenuMode == DefMenuItemScript.Mode.BankPut )
		{
			int bank_item_max_num = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.BANK_NORMAL );
			int bank_equip_max_num = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.BANK_EQUIP );
			int bank_item_num = PlayDataManager.InventoryStatus.GetInvCategoryCount( GDDInventoryStatus.INV_CATEGORY.BANK_NORMAL );
			int bank_equip_num = PlayDataManager.InventoryStatus.GetInvCategoryCount( GDDInventoryStatus.INV_CATEGORY.BANK_EQUIP );
			
			m_main.SetItemNum( bank_item_num, bank_item_max_num, bank_item_num >= bank_item_max_num );
			m_main.SetEquipNum( bank_equip_num, bank_equip_max_num, bank_equip_num >= bank_equip_max_num );
			
		}
		else
		{
			int max_item = 0;
			int max_equip = 0;
			DefMenuItemScript.ITEM_INVAGG_TYPE[] agg_type_item_table = 
			{ DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER,
			  DefMenuItemScript.ITEM_INVAGG_TYPE.OVER,
			};
			DefMenuItemScript.ITEM_INVAGG_TYPE[] agg_type_equip_table =
			{ DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON,
			  DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR,
			};
			
			// The bag item count is the number of entries in the RECOVER and OVER aggregates. The
			// equipment count below comes from WEAPON plus ARMOR.
			for ( i = 0 ; i < agg_type_item_table.Length ; i++ )
			{
				GDDInventoryAggregate invAgg = new GDDInventoryAggregate();
				invAgg.Make( MenuItemScript.SearchInvAggType( agg_type_item_table[i] ) );
				max_item += invAgg.DataList.Length;
			}
			
			
			for ( i = 0 ; i < agg_type_equip_table.Length ; i++ )
			{
				GDDInventoryAggregate invAgg = new GDDInventoryAggregate();
				invAgg.Make( MenuItemScript.SearchInvAggType( agg_type_equip_table[i] ) );
				max_equip += invAgg.DataList.Length;
			}
			
			int item_max_num = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.NORMAL );
			int equip_max_num = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.EQUIP );

			int total = 0;
			for ( i = 0 ; i < INV_CATEGORY_table.Length ; i++ )
			{
				int num = PlayDataManager.InventoryStatus.GetInvCategoryCount( INV_CATEGORY_table[i] );
				// Tab i+1 blinks only while its overflow category holds something, and only when
				// the tab-over animation mode is on.
				if ( m_main.IsTabOverAnimationMode() )
				{
					if ( num > 0 )
					{
						MenuUtil.PlayRedBlickAnimation( m_main.TabSet.m_Tabs[i + 1].m_Icon.gameObject, UITweener.Style.PingPong );
					}
					else
					{
						MenuUtil.StopColorAnimation( m_main.TabSet.m_Tabs[i + 1].m_Icon.gameObject );
					}
				}
				
				numList[i] = num;
				total += num;
			}
			
			// Tab 0 reflects the total of all four overflow categories.
			if ( m_main.IsTabOverAnimationMode() )
			{
				if ( total > 0 )
				{
					MenuUtil.PlayRedBlickAnimation( m_main.TabSet.m_Tabs[0].m_Icon.gameObject, UITweener.Style.PingPong );
				}
				else
				{
					MenuUtil.StopColorAnimation( m_main.TabSet.m_Tabs[0].m_Icon.gameObject );
				}
			}
			
			
			
			
			// For example, numList {0,2,1,0} gives item_over_num 2 and equip_over_num 1, and both
			// display flags are true.
			bool is_over_item_display = ( numList[ 0 ] > 0 ) || ( numList[ 1 ] > 0 );
			bool is_over_equip_display = ( numList[ 2 ] > 0 ) || ( numList[ 3 ] > 0 );
			
			int item_over_num = ( numList[ 0 ] + numList[ 1 ] );
			int equip_over_num = ( numList[ 2 ] + numList[ 3 ] );
			
			if ( IsEquipItemAggType() )
			{
				// The main counter shows whichever group the current aggregate type belongs to,
				// flagged only by overflow.
				m_main.SetNum( max_equip + equip_over_num, equip_max_num, is_over_equip_display );
			}
			else
			{
				m_main.SetNum( max_item + item_over_num, item_max_num, is_over_item_display );
			}
			
			// The side counters add the overflow counts and are also flagged when the base count
			// reaches capacity. For example, max_item 30, two overflow items and a capacity of 30
			// display 32 of 30, flagged.
			m_main.SetItemNum( max_item + item_over_num, item_max_num, ( is_over_item_display ) || ( max_item >= item_max_num ) );
			m_main.SetEquipNum( max_equip + equip_over_num, equip_max_num, ( is_over_equip_display ) || ( max_equip >= equip_max_num ) );
		}
		
		if ( m_main.MenuMode == DefMenuItemScript.Mode.BankTake )
		{
			if ( m_main.BankWindow != null ) m_main.BankWindow.UpdateBankMode();
		}
		else
		if ( m_main.MenuMode == DefMenuItemScript.Mode.BankPut )
		{
			if ( m_main.BankWindow != null ) m_main.BankWindow.UpdateBagMode();
		}


		// In an exchange shop the piece window is activated before its contents are refreshed.
		if ( m_main.IsExchangeShop() )
		{
			if ( m_main.PieceWindow != null )
			{
				m_main.PieceWindow.gameObject.SetActive( true );
				
				m_main.PieceWindow.UpdatePiece();
			}
		}
		
		
		// Bank aggregate types always disable sorting.
		if ( m_item_agg_type == DefMenuItemScript.ITEM_INVAGG_TYPE.BANK ||
			 m_item_agg_type == DefMenuItemScript.ITEM_INVAGG_TYPE.BANK               ||
			 m_item_agg_type == DefMenuItemScript.ITEM_INVAGG_TYPE.BANK              ||
			 m_item_agg_type == DefMenuItemScript.ITEM_INVAGG_TYPE.BANK              ||
			 m_item_agg_type == DefMenuItemScript.ITEM_INVAGG_TYPE.BANK )
		{
			MenuUtil.ButtonAction( m_main.SortButton, false );
		}
		else
		{
			MenuUtil.ButtonAction( m_main.SortButton, IsSortButtonEnable() );
		}
	}
	
	/// <summary>
	/// Returns true when ItemInfo has more than 8 entries. Otherwise it counts the entries that are
	/// not align and splits them into over and normal, and it needs at least two normal entries.
	/// For example, 5 entries with 1 align, 2 over and 2 normal give true.
	/// </summary>
	private bool IsSortButtonEnable()
	{
		// クイックメニュー以外でアイテムが 8 より多く 表示されている
		if ( this.ItemInfo.Length > 8 ) return true;
		
		// クイックメニューで正常品が二つ以上ある
		int normal_num = 0;
		int over_num   = 0;
		for (int i = 0; i < this.ItemInfo.Length; ++i)
		{
			if ( this.ItemInfo[i].align ) continue;
			if ( this.ItemInfo[i].over ) ++over_num;
			else                         ++normal_num;
		}
		
		if ( normal_num >= 2 ) return true;
		
		return false;
	}
	
	/// <summary>
	/// Order matters here: callbacks are set before the conveyor is reset, and ItemInfo is rebuilt
	/// before UpdateItemNum because IsSortButtonEnable reads ItemInfo. BuildItem follows once
	/// counts are current.
	/// </summary>
	public virtual void OnRebuildItem( bool _bKeepVirtualArea = false )
	{
		DeleteItem();

		// ステータス ON
		m_main.ItemStatus.OnWindowOutFunc = OnWindowOutPress;

		m_main.DragConveyor.CallbackFuncAddObject	= AddIcon;
		m_main.DragConveyor.CallbackFuncRemoveObject = RemoveIcon;
		
		// クリック
		m_main.DragConveyor.OperateCallbackClick = EventOnClick;
		// ドラッグ
		m_main.DragConveyor.OperateCallbackDrag = EventOnDrag;
		// プレス
		m_main.DragConveyor.OperateCallbackPress = EventOnPress;
		// プレスの処理
		m_main.DragConveyor.OperateCallbackPressAction = EventOnPressAction;
		// ドラッグの有無
		m_main.DragConveyor.OperateIsDragEventCallbackClick = IsEventOnDrag;
		// ドラッグの処理
		m_main.DragConveyor.OperateCallbackDragAction = EventOnDragAction;
		
		
		m_main.DragConveyor.Reset( _bKeepVirtualArea );
		
		// 表示するアイテムを決定する
		RebuildItemInfo( true );
		
		// アイテム数を更新
		UpdateItemNum();
		
		// アイテム生成
		BuildItem();
		
		m_main.DragConveyor.ForceUpdate();

		// UIPanel更新
		{
			// The UIPanel on the conveyor's parent is refreshed only if one exists.
			UIPanel panel = m_main.DragConveyor.gameObject.transform.parent.gameObject.GetComponent<UIPanel>();
			if ( panel != null )
			{
				panel.Refresh();
			}
		}

		// Raises the shared click-suppression span to at least 0.11 and never lowers a larger
		// value.
		if ( MenuCommonButton.s_prevent_send_message_span_click < 0.11f ) MenuCommonButton.s_prevent_send_message_span_click = 0.11f;
	}

	
	/// <summary>
	/// In ShopBuy mode only children that carry a ShopSaleIcon are destroyed. In other modes each
	/// child's MainMenuItemIcon component, which may be null, is passed to DestroyImmediateIcon.
	/// </summary>
	private void RemoveIcon( int idx, Transform _trns )
	{
		if ( m_main.MenuMode == DefMenuItemScript.Mode.ShopBuy )
		{
			for ( int i = 0; i < _trns.childCount; ++i )
			{
				ShopSaleIcon win = _trns.GetChild(i).GetComponent<ShopSaleIcon>();
				if ( win != null ) Object.DestroyImmediate( win.gameObject );
			}
		}
		else
		{
			for ( int i = 0; i < _trns.childCount; ++i )
			{
				MainMenuItemIcon.DestroyImmediateIcon( _trns.GetChild(i).gameObject.GetComponent<MainMenuItemIcon>() );
			}
		}
	}

	
	private void AddIcon( int idx, Transform _trns )
	{
		// An index outside ItemInfo creates nothing.
		if (idx < 0 || idx >= ItemInfo.Length) return;
		
		if ( m_main.MenuMode == DefMenuItemScript.Mode.ShopBuy )
		{
			ShopSaleIcon obj = Object.Instantiate( m_main.ShopSaleIconPrefab ) as ShopSaleIcon;
			obj.gameObject.SetActive( true );
			
			ShopSaleIcon.SaleIconParam param = new ShopSaleIcon.SaleIconParam();

			obj.OnBuyButtonClickCallback = EventOnClickItem;
			
			// The icon itself is clickable only for a sold-out exchange item. Otherwise only the
			// buy button reacts.
			if ( ( ShopUtil.IsExchangeItem() && ItemInfo[idx].m_shop_item_info.m_soldout ) )
			{
				obj.OnIconButtonClickCallback = EventOnClickItem;
			}
			else
			{
				obj.OnIconButtonClickCallback = null;
			}
			
			
			
			param.m_item_info	= GameDataManager.ItemConfig.SearchAll( ItemInfo[idx].item_id );
			param.item_num		= ItemInfo[idx].item_num;
			param.m_stock_num	= (int)PlayDataManager.InventoryStatus.GetItemNum( ItemInfo[idx].item_id );
			// The stock shown is capped at 999999.
			if ( param.m_stock_num > 999999 ) param.m_stock_num = 999999;
			param.m_price		= ItemInfo[idx].m_shop_item_info.m_price;
			param.m_exchange_shop = m_main.IsExchangeShop();
			param.m_soldout		= ItemInfo[idx].m_shop_item_info.m_soldout;
			
			
			obj.SetupIcon( param );

			GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(ItemInfo[idx].item_id);
			
			// When the item is a recipe whose target equipment exists, the name label is set up
			// from that equipment instead.
			if (item_info != null)
			{
				GDSItemConfig.RecipeInfo recipe_info = GameDataManager.ItemConfig.SearchRecipe( ItemInfo[idx].item_id);
				
				{
					if (recipe_info != null)
					{
						GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip(recipe_info.TargetID, GameDataCommon.JOB.NONE);
						if (equip_info != null)
						{
							MenuUtil.SetupMenuItemLabel(obj.NameLabel, equip_info);
						}
					}
				}
			}
						
			obj.transform.parent = _trns;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			
			obj.BuyLabel.MarkAsChanged();
			MenuCommonConveyorContents contents = obj.BuyButton.gameObject.AddComponent<MenuCommonConveyorContents>();
			// The buy button gets a MenuCommonConveyorContents with RejectOnClick set.
			if ( contents != null ) contents.RejectOnClick = true;

			// PushPos records the buy button's current local position as a new vector.
			obj.BuyButton.PushPos = new Vector3( obj.BuyButton.gameObject.transform.localPosition.x, obj.BuyButton.gameObject.transform.localPosition.y, obj.BuyButton.gameObject.transform.localPosition.z );

			// Sold-out entries swap the buy button for the sold-out button and its text.
			if ( ItemInfo[ idx ].m_shop_item_info.m_soldout )
			{
				obj.BuyButton.gameObject.SetActive( false );
				obj.SoldOutButton.gameObject.SetActive( true );
				obj.SoldOutLabel.text = GameDataManager.SearchSystemTextString("memory_dome_soldout");
			}
			else
			{
				obj.BuyButton.gameObject.SetActive( true );
				obj.SoldOutButton.gameObject.SetActive( false );
			}
			
			// 交換ショップ
			if( ShopUtil.IsExchangeItem() )
			{
				obj.SetupExchnageIcon( ShopUtil.GetExhangeItem() );
			}
			
			// The buy button starts with its collider off and a wait count of 2, and its press and
			// drag handlers are named by string.
			obj.ButtonWaitCount = 2;
			obj.BuyButton.collider.enabled = false;
			obj.BuyButton.PressMethodName = "OnBuyButtonPress";
			obj.BuyButton.DragMethodName  = "OnBuyButtonDrag";
		}
		else
		{
			GDDInventoryAggregate.Data itemData = ItemInfo[idx].m_inventory_data;
			// Entries without inventory data create no icon.
			if (itemData == null) return;
			
			// 親オブジェクトは非表示のまま
			GameObject parentObj = m_main.DragConveyor.gameObject;
			
			//	テクスチャ適用
			GameObject icon_win_obj = MenuLayoutParts.CreateChild( idx.ToString("d3"), parentObj, parentObj.layer );
			icon_win_obj.transform.localPosition = Vector3.zero;
			
			// The icon is built on a child named by the index in three digits, for example 7 gives
			// "007". It stays inactive while its BoxCollider is removed, then is activated and
			// parented to the slot.
			MainMenuItemIcon win = m_main.CreateIcon(icon_win_obj, itemData.item_info, (int)itemData.stack_num, ItemInfo[idx].over, itemData.handle);
			SetIconMenuItemInfo( win, ItemInfo[idx] );
			
			icon_win_obj.SetActive( false );
			
			
			UnityEngine.Component collider = win.Button.gameObject.GetComponent<BoxCollider>();
			if ( collider != null )
			{
				Object.DestroyImmediate( collider );
			}
			
			win.gameObject.SetActive( true );

			win.gameObject.transform.parent = _trns;
			win.gameObject.transform.localPosition = Vector3.zero;

			// 発光範囲の再設定
			if ( ( IsIconLightDownState() && IsEquipedLightDown( ItemInfo[idx] ) ) || IsRecipeIconLightDown( ItemInfo[idx] ) )
			{
				// Dimmed when the light-down state holds for an equipped item, or when the recipe
				// check asks for it.
				MenuUtil.SetLightDown( icon_win_obj, true );
			}

			// LVOVER
			if ( ItemInfo[idx].over )
			{
				// Over-level icons pulse their window sprite between transparent and opaque black,
				// with a one-second ping-pong.
				MenuUtil.PlayColorAnimation( win.WinSprite.gameObject , new Color(0.0f, 0.0f, 0.0f, 0.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), 1.0f , UITweener.Style.PingPong );

				// 点滅(コピー)
				{
					// When both the new icon and the active tab have a TweenColor, every tab tween
					// and every item icon tween restart together, so all blinks run in step.
					TweenColor trg = win.WinSprite.gameObject.GetComponent<TweenColor>();
					TweenColor src = m_main.TabSet.ActiveTab.m_Icon.GetComponent<TweenColor>();

					if ( ( trg != null ) && ( src != null ) )
					{
						for (int i = 0 ; i < m_main.TabSet.m_Tabs.Length; i++)
						{
							TweenColor tc = m_main.TabSet.m_Tabs[i].m_Icon.GetComponent<TweenColor>();
							if ( tc == null ) continue;
							
							tc.Reset();
							tc.Play( true );
						}
						
						MenuCommonConveyorNode[] nodes = m_main.DragConveyor.GetComponentsInChildren<MenuCommonConveyorNode>();
						for (int i = 0 ; i < nodes.Length; i++)
						{
							MainMenuItemIcon item = nodes[i].GetComponentInChildren<MainMenuItemIcon>();
							if ( item == null ) continue;
							
							TweenColor tc = item.WinSprite.GetComponent<TweenColor>();
							if ( tc == null ) continue;
							
							tc.Reset();
							tc.Play( true );
						}
					}
				}
			}
			
			// 選択範囲
			if ( IsCurrentTidyAnimationState() )
			{
				// In the current-tidy state, only the icon at m_CurrentItemIndex gets the
				// highlight.
				if ( idx == m_CurrentItemIndex )
				{
					SetCurrentTidyAnimation( win, true );
				}
				else
				{
					SetCurrentTidyAnimation( win, false );
				}
			}

			// 整理ビュー
			if ( IsTidyView() )
			{
				SetTidyAnimation( win, true );
				SetTidyViewItemList( true );
			}
			else
			{
				SetTidyAnimation( win, false );
			}

			// 売却ビュー
			bool trash_visible = true;
			// The trash marker appears only when the trash view is on and this entry qualifies for
			// it.
			if ( ! IsItemInfoTrashView( ItemInfo[ idx ] ) ) trash_visible = false;
			if ( IsTrashView() && trash_visible )
			{
				win.SetVisibleTrash( true );
				
				SetTrashAnimationViewItemList( true );
			}
			else
			{
				win.SetVisibleTrash( false );
				
				SetTrashAnimation( win, false );
			}


			// レシピ取得中通知
			if ( ItemInfo[idx].selecting )
			{
				// Entries still being selected show the recipe-selecting notice.
				win.SetVisibleNotice(true);
				win.SetNoticText(GameDataManager.SearchSystemTextString("itm_recipe_selecting"));
			}
		}
	}


	/// <summary>
	/// Piece shops format the item name and count. Exchange shops use a singular format when _num
	/// is 1. Other shops format only the count. A null _base_info in a piece or exchange shop
	/// returns an empty string.
	/// </summary>
	public string GetBuyResultText( GDSItemConfig.BaseInfo _base_info, int _num )
	{
		if ( m_main.IsPieceShop() )
		{
			if ( _base_info != null )
			{
				string format = GameDataManager.SearchSystemTextString( "memory_dome_itm_get" );
				return string.Format(format, MenuUtil.GetWindowMenuItemName(_base_info), _num );
			}
		}
		else
		if ( m_main.IsExchangeShop() )
		{
			if ( _base_info != null )
			{
				if ( _num == 1 )
				{
					string format_s = GameDataManager.SearchSystemTextString( "exchange_shop_itm_get_s" );
					return string.Format(format_s, MenuUtil.GetWindowMenuItemName(_base_info) );
				}
				string format = GameDataManager.SearchSystemTextString( "exchange_shop_itm_get" );
				return string.Format(format, MenuUtil.GetWindowMenuItemName(_base_info), _num );
			}
		}
		else
		{
			string format = GameDataManager.SearchSystemTextString( "shop_win_buy_result" );
			return string.Format(format, _num );
		}
		return string.Empty;
	}

	
	public void SetShopItemStatusPosition( GDSItemConfig.BaseInfo _base_info )
	{
		// Weapons and armor place the status window at -361, and all other categories at -441.
		if ( _base_info == null ) return;
		
		if ( _base_info.item_ctgy != (uint)GDSItemConfig.CATEGORY.WEAPON && 
			 _base_info.item_ctgy != (uint)GDSItemConfig.CATEGORY.ARMOR )
		{
			m_main.ItemStatus.SetPositionY( -441.0f );
		}
		else
		{
			m_main.ItemStatus.SetPositionY( -361.0f );
		}
	}

	private int GetCurrencyMoney() { return ShopUtil.GetCurrencyMoney(); }
	private int GetCurrencyMoneyNum() { return ShopUtil.GetCurrencyMoneyNum(); }
	
	/// <summary>
	/// presentList refers to the shared MenuGameDataUtil.s_ShopBuyPresentList, so anything added
	/// here is added to that shared list.
	/// </summary>
	public IEnumerator PlayItemPresent( bool _bFigure )
	{
		System.Collections.Generic.List< MenuItemIconLoop.SHOP_PRESENT_ITEM_INFO > presentList = new System.Collections.Generic.List< MenuItemIconLoop.SHOP_PRESENT_ITEM_INFO >();
		presentList = MenuGameDataUtil.s_ShopBuyPresentList;
		
		// Only for an offline piece shop: on even m_BuyCount values (0, 2, 4 and so on) one ticket
		// is added, and m_BuyCount rises on every call. For example, m_BuyCount 0 adds a ticket
		// and 1 does not.
		if ( !MenuUtil.IsNetworkServer() && m_main.IsPieceShop() )
		{
			// 購入２回に１回の確率で、中身が空のものに空を付与する
			if ((m_BuyCount & 1) == 0) {
				// 空チケット
				uint[] presetTable = {
					90000101u, // 空テーブル
					90000201u, // 空コモン
					90000301u, // 空アンコモン
					90000401u, // 空レア
					90000501u, // 空エピック
					90000601u, // 空ネクスト
					90000111u, // 空テーブル
					90000211u, // 空コモン
					90000311u, // 空アンコモン
					90000411u, // 空レア
					90000511u, // 空エピック
					90000611u, // 空ネクスト
				};
				// The first table entry with none held is added with a count of 1, and the loop
				// stops there. If every entry is already held, nothing is added.
				for (int i=0; i < presetTable.Length; i++) {
					// すでに持っているものは除外する
					if (PlayDataManager.InventoryStatus.GetItemNum(presetTable[i]) == 0) {
						MenuItemIconLoop.SHOP_PRESENT_ITEM_INFO presentItemInfo = new MenuItemIconLoop.SHOP_PRESENT_ITEM_INFO();
						presentItemInfo.m_item_id = presetTable[i];
						presentItemInfo.m_num = 1;
						presentList.Add( presentItemInfo );
						break;
					}
				}
			}
			m_BuyCount++;
		}
		
		// All presents enter the inventory before any display, including ids that have no item
		// config.
		foreach ( MenuItemIconLoop.SHOP_PRESENT_ITEM_INFO src in presentList )
		{
			PlayDataManager.InventoryStatus.AddItem( src.m_item_id, src.m_num, ADD_ITEM_ATTR_BIT.NONE );
		}
		
		
		// プレゼントがない場合は何者か購入してない
		if ( presentList.Count > 0 )
		{
			// The touch-wait window is shown once with the figure position and size, then
			// restored.
			ResetTouchWaitWindow();
			
			// 表示タイプに合わせてメニューを表示
			m_main.TouchWaitWindow.Win.transform.localPosition       = DefMenuItemScript.SHOP_FIGURE_TOUCH_WAIT_POSITION;
			m_main.TouchWaitWindow.WinSpr.transform.localScale = DefMenuItemScript.SHOP_FIGURE_TOUCH_WAIT_SIZE;
			m_main.TouchWaitWindow.WinText.text    = GameDataManager.SearchSystemTextString("memory_dome_rune_get_notice");
			
			yield return m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
			
			ReverseTouchWaitWindow();
		}
		
		// Each present with an item config plays its get-item display in turn. Unknown ids are
		// skipped.
		for ( int i = 0; i < presentList.Count; ++i )
		{
			GDSItemConfig.BaseInfo presentBaseInfo = GameDataManager.ItemConfig.SearchAll( presentList[i].m_item_id );
			if ( presentBaseInfo == null ) continue;
			
			yield return m_main.StartCoroutine( 
				MenuUtil.PlayGetItem( presentBaseInfo.item_id, presentList[i].m_num, m_main, m_main.EventPanel.transform.gameObject,
				                     _bFigure ? DefMenuItemScript.PRESENT_ITEM_ICON_POS : DefMenuItemScript.NO_FIGURE_PRESENT_ITEM_ICON_POS, DefMenuItemScript.PRESENT_ICON_SIZE,
				                     m_main.TouchWaitWindow, DefMenuItemScript.SHOP_FIGURE_TOUCH_WAIT_POSITION, DefMenuItemScript.SHOP_FIGURE_TOUCH_WAIT_SIZE,
				                     "memory_dome_rune_get", "memory_dome_rune_get", m_main.transform.root.gameObject, PRIZE_IN_BAG_DEPTH, "se_passive_rune_get" ) );
		}
		
		// The shop list is refreshed only if something was presented.
		if ( presentList.Count > 0 ) ShopUpdateItemList();
	}
}
