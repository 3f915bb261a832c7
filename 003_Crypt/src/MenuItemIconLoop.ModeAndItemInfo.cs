/*
 * Decides which inventory entries a menu mode dims, and builds and orders the entry list the drag
 * conveyor shows. Mode hooks react to entering and leaving modes. RebuildItemInfo clears
 * m_ItemInfo and fills it group by group through AddAggTypeDataList, optionally putting a
 * separator before each non-empty group, then sorts and renumbers order_index. Dimming maps each
 * conveyor node's ObjectIndex into m_ItemInfo and asks IsEquipedLightDown and
 * IsRecipeIconLightDown, which rests on GetRecipeError. State shared through m_main (mode,
 * selection info, conveyor) decides every branch, and some sorted rebuilds write the order back to
 * the saved inventory.
 */
using UnityEngine;

/**
* @brief アイコンを並べるリストの基底クラス
* 
* 基底クラスには、アイテムデータをユーザーデータから読み込んで、
* それをリストにアイコンを乗せて並べるという作業を隠蔽する。
*/
public partial class MenuItemIconLoop : MenuItemTabLoop
{
	/// <summary>
	/// Returns true for ShopSell, BankPut and any recipe or present mode, the modes in which
	/// per-item dimming is evaluated.
	/// </summary>
	private bool IsIconLightDownState()
	{
		if (m_main.MenuMode == DefMenuItemScript.Mode.ShopSell)
		{
			return true;
		}
		if (m_main.MenuMode == DefMenuItemScript.Mode.BankPut)
		{
			return true;
		}

		if (m_main.IsRecipeMode())
		{
			return true;
		}

		if (m_main.IsPresentMode())
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Checks run in order and the first match wins. In present mode, for example, an equipped item
	/// reports EQUIP before its transfer attribute is read. Any non-NONE result marks the entry as
	/// unusable in the current mode.
	/// </summary>
	private DefMenuItemScript.RECIPE_ERROR GetRecipeError(MENU_ITEM_INFO _info)
	{
		if (!m_main.IsRecipeMode() && !m_main.IsPresentMode() ) return DefMenuItemScript.RECIPE_ERROR.NONE;
		// Every later branch dereferences m_inventory_data, so this guard must stay ahead of them.
		if (_info.m_inventory_data == null) return DefMenuItemScript.RECIPE_ERROR.NONE;
		if (m_main.IsPresentMode() )
		{
			if( _info.m_inventory_data.is_equip )
			{
				return DefMenuItemScript.RECIPE_ERROR.EQUIP;
			}
			if( _info.m_inventory_data.is_equip_other )
			{
				return DefMenuItemScript.RECIPE_ERROR.OTHER_JOB_EQUIP;
			}
			if( _info.m_inventory_data.item_info.IsAttr(GDSItemConfig.ATTR_BIT.DISABLE_TRANSFER) )
			{
				return DefMenuItemScript.RECIPE_ERROR.DISABLE_PRESENT;
			}
		}
		// In material selection, equip state is checked before identity, so an equipped copy of
		// the right item still reports EQUIP.
		if (m_main.MenuMode == DefMenuItemScript.Mode.RecipeMaterialSelect) {
			if(_info.m_inventory_data.is_equip)
			{
				return DefMenuItemScript.RECIPE_ERROR.EQUIP;
			}
			if( _info.m_inventory_data.is_equip_other )
			{
				return DefMenuItemScript.RECIPE_ERROR.OTHER_JOB_EQUIP;
			}
			// Memory selection accepts only the same item id as the selected item, and then
			// rejects handles in RejectItemHandleList, also reported as DISABLE_MATERIAL.
			if (_info.m_inventory_data.item_id != m_main.SelectModeInfo.ItemId) {
				return DefMenuItemScript.RECIPE_ERROR.DISABLE_MATERIAL;
			}
			// Linear scan that compares handle keys only, so any entry whose key is in the reject
			// list is refused.
			for(int i=0; i< m_main.SelectModeParam.RejectItemHandleList.Count; i++){
				if(_info.m_inventory_data.handle.key == m_main.SelectModeParam.RejectItemHandleList[i].key){
					return DefMenuItemScript.RECIPE_ERROR.DISABLE_MATERIAL;
				}
			}
		}
		// Merge and composite share this block. The base item itself is caught first as SAME_BASE,
		// so it can never be picked as its own partner.
		if (m_main.MenuMode == DefMenuItemScript.Mode.RecipeMerge ||
			m_main.MenuMode == DefMenuItemScript.Mode.RecipeComposite)
		{
			if (_info.m_inventory_data.handle.key == m_main.SelectModeParam.BaseItemHandle.key) 
			{
				return DefMenuItemScript.RECIPE_ERROR.SAME_BASE;
			}
			if (m_main.MenuMode == DefMenuItemScript.Mode.RecipeMerge) 
			{
				// Merge needs both id and level to match. With a selection of id 10 at level 2, an
				// entry with id 10 at level 1 gets COMPOSITE_ITEM.
				if (_info.m_inventory_data.item_id != m_main.SelectModeInfo.ItemId ||
					_info.m_inventory_data.item_lv != m_main.SelectModeInfo.ItemLv)
				{
					return DefMenuItemScript.RECIPE_ERROR.COMPOSITE_ITEM;
				}
			}
			if (m_main.MenuMode == DefMenuItemScript.Mode.RecipeComposite)
			{
				// In secondary selection a same id and level match is reported as WRONG_COMPOSITE_ITEM,
				// which is not NONE, so it is dimmed too.
				if (_info.m_inventory_data.item_id == m_main.SelectModeInfo.ItemId && _info.m_inventory_data.item_lv == m_main.SelectModeInfo.ItemLv)
				{
					return DefMenuItemScript.RECIPE_ERROR.WRONG_COMPOSITE_ITEM;
				}

				// Accessories skip the category and type test; any other item must match the base
				// selection's category and type.
				if ( !MenuUtil.IsItemTypeAccessory(_info.m_inventory_data.item_info) && !MenuUtil.IsItemCategoryType(_info.item_id, m_main.SelectModeInfo.BaseSelectItemCategory, m_main.SelectModeInfo.BaseSelectItemType))
				{
					return DefMenuItemScript.RECIPE_ERROR.WRONG_CATEGORY;
				}
			}
			// This runs after the identity and category tests, so a wrong-category item reports
			// WRONG_CATEGORY even when it also carries DISABLE_COMBINE.
			if (_info.m_inventory_data.item_info != null && _info.m_inventory_data.item_info.IsAttr(GDSItemConfig.ATTR_BIT.DISABLE_COMBINE))
			{
				return DefMenuItemScript.RECIPE_ERROR.DISABLE_COMBINE;
			}

			if( _info.m_inventory_data.is_equip )
			{
				return DefMenuItemScript.RECIPE_ERROR.EQUIP;
			}
			if( _info.m_inventory_data.is_equip_other )
			{
				return DefMenuItemScript.RECIPE_ERROR.OTHER_JOB_EQUIP;
			}
		}
		else if (m_main.MenuMode == DefMenuItemScript.Mode.RecipeBaseSelect)
		{
			// As a base, level 2 passes and level 3 or higher gets DISABLE_MATERIAL; accessories
			// are refused as a base at any level.
			if (_info.m_inventory_data.item_lv >= 3)
			{
				return DefMenuItemScript.RECIPE_ERROR.DISABLE_MATERIAL;
			}
			if (MenuUtil.IsItemTypeAccessory(_info.m_inventory_data.item_info))
			{
				return DefMenuItemScript.RECIPE_ERROR.DISABLE_MATERIAL;
			}
			if (_info.m_inventory_data.item_info != null && _info.m_inventory_data.item_info.IsAttr(GDSItemConfig.ATTR_BIT.DISABLE_COMBINE))
			{
				return DefMenuItemScript.RECIPE_ERROR.DISABLE_COMBINE;
			}
		}
		// A separate if, not part of the chain above. The entry must be made (is_make), have the
		// selected id and not be equipped; all three failures collapse into DISABLE_MATERIAL.
		if (m_main.MenuMode == DefMenuItemScript.Mode.QuestProductSelect)
		{
			if (!_info.m_inventory_data.is_make || _info.item_id != m_main.SelectModeInfo.ItemId ||
				_info.m_inventory_data.is_equip)
			{
				return DefMenuItemScript.RECIPE_ERROR.DISABLE_MATERIAL;
			}
			if( _info.m_inventory_data.is_equip_other )
			{
				return DefMenuItemScript.RECIPE_ERROR.OTHER_JOB_EQUIP;
			}
		}
		return DefMenuItemScript.RECIPE_ERROR.NONE;
	}
	/// <summary>
	/// Any non-NONE error dims the icon; which error it was is dropped here.
	/// </summary>
	private bool IsRecipeIconLightDown(MENU_ITEM_INFO _info)
	{
		if (GetRecipeError(_info) != DefMenuItemScript.RECIPE_ERROR.NONE)
		{
			return true;
		}

		return false;
	}
	/// <summary>
	/// Only ShopSell and BankPut dim here. Equip state is tested first; if the config lookup for
	/// the item id returns null, the item is not dimmed.
	/// </summary>
	private bool IsEquipedLightDown( MENU_ITEM_INFO _info)
	{
		if(m_main.MenuMode != DefMenuItemScript.Mode.ShopSell && m_main.MenuMode != DefMenuItemScript.Mode.BankPut) return false;

		// このアイテムを装備している／されているかを、赤表示する。
		if( _info.m_inventory_data != null ){
			if( _info.m_inventory_data.is_equip || // このアイテムが装備されている
				_info.m_inventory_data.is_equip_other )  // このアイテムがキャラクターに装備されている
			{
				return true;
			}
		}
		if( m_main.MenuMode == DefMenuItemScript.Mode.BankPut ){
			// そもそも装備不可な場合も赤表示する
			GDSItemConfig.BaseInfo baseInfo = GameDataManager.ItemConfig.SearchAll(_info.item_id);
			if (baseInfo != null)
			{
				if (!MenuUtil.IsPossiblePutItem(baseInfo))
				{
					return true;
				}
			}
		}
		if( m_main.MenuMode == DefMenuItemScript.Mode.ShopSell )
		{
			GDSItemConfig.BaseInfo baseInfo = GameDataManager.ItemConfig.SearchAll(_info.item_id);
			// 売却不可のものは薄く表示する
			if(baseInfo!=null)
			{
				if( baseInfo.IsAttr(GDSItemConfig.ATTR_BIT.DISABLE_SELL) )
				{
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Visits every conveyor node under DragConveyor. An icon stays lit when _bLightDown is false
	/// or the node's ObjectIndex falls outside m_ItemInfo, so calling with false undims every icon.
	/// Nodes without a MainMenuItemIcon are left alone.
	/// </summary>
	private void SetIconLightDownItemList(bool _bLightDown)
	{
		MenuCommonConveyorNode[] nodeArray = m_main.DragConveyor.GetComponentsInChildren<MenuCommonConveyorNode>();
		foreach (MenuCommonConveyorNode node in nodeArray)
		{
			MainMenuItemIcon icon = node.GetComponentInChildren<MainMenuItemIcon>();
			if (icon != null)
			{
				if (_bLightDown && node.ObjectIndex >= 0 && node.ObjectIndex < m_ItemInfo.Count)
				{
					if (IsEquipedLightDown(m_ItemInfo[node.ObjectIndex])||
						IsRecipeIconLightDown(m_ItemInfo[node.ObjectIndex]))
					{
						SetIconLightDown(icon, true);
						// Skipping ahead keeps the reset below from undoing the dim just applied.
						continue;
					}
				}
				SetIconLightDown(icon, false);
			}
		}
	}
	/// <summary>
	/// Runs the base handler first, then the mode-specific view setup. Bank modes rebuild through
	/// OnRebuildItem with false.
	/// </summary>
	public override void OnSetMode(DefMenuItemScript.Mode _mode)
	{
		base.OnSetMode(_mode);
		switch (_mode) {
		case DefMenuItemScript.Mode.Tidy:
			SetTidyViewItemList (true);
			break;
		case DefMenuItemScript.Mode.Trash:
			SetTrashViewItemList (true);
			SetTrashAnimationViewItemList (true);
			break;
		case DefMenuItemScript.Mode.BankPut:
		case DefMenuItemScript.Mode.BankTake:
			OnRebuildItem(false);
			break;
		default:
			break;
		}
	}
	/// <summary>
	/// Undoes what OnSetMode turned on; leaving Tidy also clears press info, and bank modes need no
	/// leave step.
	/// </summary>
	public override void OnLeaveMode(DefMenuItemScript.Mode _mode)
	{
		base.OnLeaveMode (_mode);
		switch (_mode) {
		case DefMenuItemScript.Mode.Tidy:
			SetTidyViewItemList (false);
			ResetPressInfo ();
			break;
		case DefMenuItemScript.Mode.Trash:
			SetTrashViewItemList (false);
			SetTrashAnimationViewItemList (false);
			break;
		default:
			break;
		}
	}
	public override void OnSetTidyMode( DefMenuItemScript.TIDY_MODE _mode )
	{
		// Top button colliders are off for the whole MOVE tidy phase and are restored in
		// OnLeaveTidyMode; the two calls must stay paired.
		if (_mode == DefMenuItemScript.TIDY_MODE.MOVE ) {
			m_main.SetTopButtonCollider (false);
		}
		base.OnSetTidyMode( _mode );
	}
	public override void OnLeaveTidyMode( DefMenuItemScript.TIDY_MODE _mode )
	{
		if (_mode == DefMenuItemScript.TIDY_MODE.MOVE ) {
			m_main.SetTopButtonCollider (true );
		}		
		base.OnLeaveTidyMode (_mode);
		// Clears the tidy animation state after the base handler has left the tidy mode.
		SetCurrentTidyAnimationItemList (false);
	}
	/**
	* @brief アイコン・テーブルのアイコンを更新する
	*
	* 持ってる数を更新する。
	*/
	private void UpdateItemList()
	{
		// Refreshes counts on the icons already on the conveyor without rebuilding them.
		MenuCommonConveyorNode[] nodeArray = m_main.DragConveyor.GetComponentsInChildren<MenuCommonConveyorNode>();
		foreach (MenuCommonConveyorNode node in nodeArray)
		{
			MainMenuItemIcon icon = node.GetComponentInChildren<MainMenuItemIcon>();
			if(icon != null && icon.ItemInfo != null) {
				int aggNum = 0;
				// The count comes from stack_num of the entry at the node's ObjectIndex, and stays
				// 0 when the index is out of range or the entry has no inventory data.
				if( node.ObjectIndex >= 0 && node.ObjectIndex < ItemInfo.Length && ItemInfo[node.ObjectIndex].m_inventory_data != null ) {
					aggNum = (int)ItemInfo[node.ObjectIndex].m_inventory_data.stack_num;
				}
				// Items whose stock number is not shown get -1 instead of a count.
				if(!MenuUtil.IsItemStockNumView(icon.ItemInfo) ) {
					aggNum = -1;
				}
				icon.SetNum( aggNum );
			}
		}		
	}
	/// <summary>
	/// Rebuilds the data list without separator nodes, then pushes the new counts to the existing
	/// icons.
	/// </summary>
	public virtual void OnRebuildItemInfo()
	{
		RebuildItemInfo( false );
		UpdateItemList ();
	}
	/// <summary>
	/// Rebuilds m_ItemInfo from the inventory for the current tab (m_item_agg_type) and mode. When
	/// _bCreateSeparatorNode is true, a separator node goes before each non-empty group.
	/// </summary>
	public virtual void RebuildItemInfo( bool _bCreateSeparatorNode = true)
	{
		m_ItemInfo.Clear();

		// Trash and ShopSell first fill the tab count labels using read-only adds. Label 0 holds
		// the total, labels 1 onward hold one group each, and label 5 holds the important group.
		if (m_main.MenuMode  == DefMenuItemScript.Mode.Trash ||
			m_main.MenuMode  == DefMenuItemScript.Mode.ShopSell
		) {
			DefMenuItemScript.ITEM_INVAGG_TYPE[] numTableAggList = {
				DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON,
				DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR,
				DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT,
				DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY,
			};
			DefMenuItemScript.ITEM_INVAGG_TYPE[] aggTypeList;
			// Exchange shops take their group list from m_main, and the important group is not
			// counted for them.
			if( m_main.IsExchangeShop() == true ){
				aggTypeList = m_main.ShopAllInvaggList;
			} else {
				aggTypeList = numTableAggList;
			}

			int totalNum = 0;
			for (int i = 0; i < aggTypeList.Length; i++) {
				int num = AddAggTypeDataList (aggTypeList[i], GDSItemConfig.TYPE.NONE, true);
				totalNum += num;
				m_main.NumTablLabel[i+1].text = num.ToString();
			}
			if( m_main.IsExchangeShop() == false ){
				// 右下の２つ（貴重品と、クエスト）は別扱いなので、特別に足す。
				int impNum = AddImpoartantAggTypeDataList (true);
				if(m_main.MenuMode != DefMenuItemScript.Mode.Trash ){
					// In Trash, AddImpoartantAggTypeDataList already queries IMPORTANT|QUEST
					// together, so quest items are added here only in other modes.
					impNum += AddQuestAggTypeDataList (true);
				}
				totalNum += impNum;
				m_main.NumTablLabel[5].text = impNum.ToString();
			}
			m_main.NumTablLabel[0].text = totalNum.ToString();
		}

		// On the ALL tab each group is followed by its OVER variant, so over entries sit right
		// after their normal group.
		if (m_item_agg_type == DefMenuItemScript.ITEM_INVAGG_TYPE.ALL)
		{
			DefMenuItemScript.ITEM_INVAGG_TYPE[] numTableAggList = {
				DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
				DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
				DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
				DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
			};
			DefMenuItemScript.ITEM_INVAGG_TYPE[] atachItemAtachList = {
				DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
				DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
			};
			DefMenuItemScript.ITEM_INVAGG_TYPE[] atachShieldAtachList = {
				DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
			};
			DefMenuItemScript.ITEM_INVAGG_TYPE[] atachAccessoryAtachList = {
				DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
			};
			DefMenuItemScript.ITEM_INVAGG_TYPE[] equipAtachList = {
				DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
				DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
				DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
				DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY,
				(DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER),
				(DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT | DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST)
			};
			DefMenuItemScript.ITEM_INVAGG_TYPE[] aggTypeList;
			if (m_main.IsExchangeShop()) {
				aggTypeList = m_main.ShopAllInvaggList;
			} else
			if (m_main.MenuMode == DefMenuItemScript.Mode.Trash ) {
				aggTypeList = equipAtachList;
			} else
			if (m_main.MenuMode == DefMenuItemScript.Mode.RecipeBaseSelect)
			{
				aggTypeList = atachItemAtachList;
			} else
			if (m_main.MenuMode == DefMenuItemScript.Mode.RecipeMerge ||
				m_main.MenuMode == DefMenuItemScript.Mode.RecipeComposite ||
				m_main.MenuMode == DefMenuItemScript.Mode.RecipeMaterialSelect ) {
				// Merge, composite and material selection with a weapon base use the SUIT groups
				// (atachShieldAtachList); any other base category uses the ACCESSORY groups.
				if( m_main.SelectModeInfo.BaseSelectItemCategory == GDSItemConfig.CATEGORY.WEAPON ){
					aggTypeList = atachShieldAtachList;
				} else {
					aggTypeList = atachAccessoryAtachList;
				}
			}
			else
			{
				aggTypeList = numTableAggList;
			}

			// With separators, each group goes through AddSeparactorAggTypeDataList, which adds a
			// separator only when the group has entries.
			for( int i =0; i < aggTypeList.Length;i++) {
				if (_bCreateSeparatorNode)
				{
					AddSeparactorAggTypeDataList (aggTypeList [i], GDSItemConfig.TYPE.NONE);
				}
				else
				{
					AddAggTypeDataList (aggTypeList [i], GDSItemConfig.TYPE.NONE, false);
				}
			}
				
			// Important and quest groups come last, and only outside ShopSell, recipe, Trash and
			// present modes; in Trash, equipAtachList already ends with IMPORTANT|QUEST.
			if( m_main.MenuMode != DefMenuItemScript.Mode.ShopSell && !m_main.IsRecipeMode() && m_main.MenuMode!= DefMenuItemScript.Mode.Trash && !m_main.IsPresentMode()) {
				if (_bCreateSeparatorNode)
				{
					AddImpoartantSeparatorAggTypeDataList ();
					AddQuestSeparatorAggTypeDataList ();
				}
				else
				{
					AddImpoartantAggTypeDataList (false);
					AddQuestAggTypeDataList (false);
				}
			}
		}
		else
		if (m_item_agg_type ==DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT )
		{
			// The IMPORTANT tab lists important entries per type, then quest entries.
			if (_bCreateSeparatorNode)
			{
				AddImpoartantSeparatorAggTypeDataList ();
				AddQuestSeparatorAggTypeDataList ();
			}
			else
			{
				AddImpoartantAggTypeDataList (false);
				AddQuestAggTypeDataList (false);
			}
		}
		else 
		if (m_item_agg_type == (DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT | DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST))
		{
			// The combined tab is one query with no separator.
			AddAggTypeDataList (m_item_agg_type, GDSItemConfig.TYPE.NONE, false);
		}
		else
		{
			// A single-type tab: the normal group never gets a separator, while the OVER group
			// gets one when separators are requested.
			AddAggTypeDataList (m_item_agg_type, GDSItemConfig.TYPE.NONE, false);
			if (_bCreateSeparatorNode) {
				// このアイテム種別に対して、過検出版があったら表示してよい。
				AddSeparactorAggTypeDataList (m_item_agg_type | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER, GDSItemConfig.TYPE.NONE);
			}
			else
			{
				AddAggTypeDataList (m_item_agg_type | DefMenuItemScript.ITEM_INVAGG_TYPE.OVER, GDSItemConfig.TYPE.NONE, false);
			}
		}

		// Sorts only when a sort type is pending or appoint mode is active; with no sort type in
		// appoint mode the switch does nothing.
		if (m_sort_type != DefMenuItemScript.SORT_TYPE.NONE || m_main.IsAppointMode() )
		{
			// 並び順を埋める
			switch (m_sort_type)
			{
			case DefMenuItemScript.SORT_TYPE.SORT_CATEGORY:
				m_ItemInfo.Sort(CompareSortCategory);
				break;
			case DefMenuItemScript.SORT_TYPE.SORT_STRENGTH:
				m_ItemInfo.Sort(CompareSortStrength);
				break;
			case DefMenuItemScript.SORT_TYPE.SORT_SET:
				m_ItemInfo.Sort(CompareSet);
				break;
			case DefMenuItemScript.SORT_TYPE.PRICE_HIGH:
				m_ItemInfo.Sort(ComparePriceHigh);
				break;
			case DefMenuItemScript.SORT_TYPE.PRICE_LOW:
				m_ItemInfo.Sort(ComparePriceLow);
				break;
			}
			{
				// order_index counts over and non-over entries separately. The sequence normal,
				// over, normal, normal, over gets 0, 0, 1, 2, 1.
				int notOverCnt = 0;
				int overCnt = 0;
				// ソートしたので、order_index を書き換える
				if (m_main.IsAppointMode() ) {
					notOverCnt = 0;
					overCnt = 0;
					for (int i = 0; i < m_ItemInfo.Count; i++) {
						GDDInventoryAggregate.Data itemAggInfo = ItemInfo [i].m_inventory_data;
						int newOrderIndex;
						if (ItemInfo [i].over) {
							newOrderIndex = overCnt++;
						} else {
							newOrderIndex = notOverCnt++;
						}
						if (itemAggInfo != null) {
							// The index is written both to the inventory aggregate data, cast to
							// short, and to the list entry.
							itemAggInfo.order_index = (short)newOrderIndex;
						}
						ItemInfo [i].order_index = newOrderIndex;
					}
					// The indices are refreshed from the order just sorted before this second sort
					// runs.
					m_ItemInfo.Sort (CompareAppoint);
				}
				if( m_main.IsRecipeMode() ) {
					notOverCnt = 0;
					overCnt = 0;
					for (int i = 0; i < m_ItemInfo.Count; i++) {
						GDDInventoryAggregate.Data itemAggInfo = ItemInfo [i].m_inventory_data;
						int newOrderIndex;
						if (ItemInfo [i].over) {
							newOrderIndex = overCnt++;
						} else {
							newOrderIndex = notOverCnt++;
						}
						if (itemAggInfo != null) {
							itemAggInfo.order_index = (short)newOrderIndex;
						}
						ItemInfo [i].order_index = newOrderIndex;
					}
					m_ItemInfo.Sort (CompareSelecting);
				}
			}
			int overCnt2 = 0;
			int notOverCnt2 = 0;

			// Renumbers once more after any second sort, so order_index matches the final list
			// order.
			for (int i = 0; i < m_ItemInfo.Count; i++) {
				GDDInventoryAggregate.Data itemAggInfo = ItemInfo [i].m_inventory_data;
				int newOrderIndex;
				if (ItemInfo [i].over) {
					newOrderIndex = overCnt2++;
				} else {
					newOrderIndex = notOverCnt2++;
				}
				if (itemAggInfo != null) {
					itemAggInfo.order_index = (short)newOrderIndex;
				}
			    ItemInfo[i].order_index = newOrderIndex;
			}
			// In these modes the order is saved and m_sort_type is cleared, so the next rebuild
			// does not sort again unless appoint mode is active.
			if (m_main.MenuMode != DefMenuItemScript.Mode.ShopSell
			    && !m_main.IsRecipeMode()
			    && m_main.MenuMode != DefMenuItemScript.Mode.Trash
			    && !m_main.IsPresentMode()
			) {
				// The saved order is the position i in the whole list. Over entries are skipped
				// but still take a position, so normal, over, normal saves 0 and 2.
				for (int i = 0; i < m_ItemInfo.Count; i++) {
					GDDInventoryAggregate.Data itemAggInfo = ItemInfo [i].m_inventory_data;
					if (itemAggInfo == null) {
						continue;
					}
					if( ItemInfo[i].over ){
						continue;
					}
					// Entries with a null handle have nothing to save an order against.
					if (!itemAggInfo.handle.IsNull) {
						PlayDataManager.InventoryStatus.SetOrder (itemAggInfo.handle, (short)i);
					}
				}
				PlayDataManager.Save (PlayDataManager.SAVE_MODE.NORMAL, false);
				m_sort_type = DefMenuItemScript.SORT_TYPE.NONE;
			}
		}
	}

	/// <summary>
	/// Outside Trash, adds one separated group per entry of s_all_important_type_list; Trash uses a
	/// single IMPORTANT group with type NONE. Returns the summed entry count.
	/// </summary>
	private int AddImpoartantSeparatorAggTypeDataList()
	{
		int totalNum = 0;
		if( m_main.MenuMode == DefMenuItemScript.Mode.Trash ){
			totalNum = AddSeparactorAggTypeDataList( DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT, GDSItemConfig.TYPE.NONE );
		} else {
			for( int i= 0; i< s_all_important_type_list.Length; i++){
				totalNum += AddSeparactorAggTypeDataList (DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT, s_all_important_type_list[i]);
			}
		}
		return totalNum;
	}
	/// <summary>
	/// Same grouping as the separator version, but without separators and with _read_only passed
	/// through. Trash queries IMPORTANT|QUEST as one group.
	/// </summary>
	private int AddImpoartantAggTypeDataList(bool _read_only)
	{
		int totalNum = 0;
		if( m_main.MenuMode == DefMenuItemScript.Mode.Trash ){
			totalNum = AddAggTypeDataList ((DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT | DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST), GDSItemConfig.TYPE.NONE, _read_only);
		} else {
			for( int i= 0; i< s_all_important_type_list.Length; i++){
				totalNum += AddAggTypeDataList (DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT, s_all_important_type_list[i],_read_only);
			}
		}
		return totalNum;
	}
	/// <summary>
	/// Adds the QUEST group with type NONE in every mode, with a separator when it has entries.
	/// </summary>
	private int AddQuestSeparatorAggTypeDataList()
	{
		int totalNum = 0;
		if( m_main.MenuMode == DefMenuItemScript.Mode.Trash ){
			totalNum = AddSeparactorAggTypeDataList( DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST, GDSItemConfig.TYPE.NONE );
		} else {
			totalNum = AddSeparactorAggTypeDataList (DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST, GDSItemConfig.TYPE.NONE);
		}
		return totalNum;
	}
	/// <summary>
	/// Adds the QUEST group with type NONE in every mode and returns its count.
	/// </summary>
	private int AddQuestAggTypeDataList(bool _read_only)
	{
		int totalNum = 0;
		if( m_main.MenuMode == DefMenuItemScript.Mode.Trash ){
			totalNum = AddAggTypeDataList (DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST, GDSItemConfig.TYPE.NONE, _read_only);
		} else {
			totalNum = AddAggTypeDataList( DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST, GDSItemConfig.TYPE.NONE, _read_only );
		}
		return totalNum;
	}
	/// <summary>
	/// Picks the label from the group type. For important groups, type NONE uses the tab name,
	/// story and free items share one text, and other types look up text indexed by the type value.
	/// Types matched by no case leave the label empty.
	/// </summary>
	private void AddCategorySeparactor(DefMenuItemScript.ITEM_INVAGG_TYPE _item_inv_type, GDSItemConfig.TYPE _type, int _data_num, int _aggTypeTopIndex)
	{
		string name = string.Empty;
		switch (_item_inv_type)
		{
		case DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON:
			name = GameDataManager.SearchSystemTextString ("itm_tab_name", 1);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR:
			name = GameDataManager.SearchSystemTextString ("itm_tab_name", 2);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT:
			name = GameDataManager.SearchSystemTextString ("itm_tab_name", 3);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY:
			name = GameDataManager.SearchSystemTextString ("itm_tab_name", 4);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT:
		case (DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT | DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST):
			if( _type == GDSItemConfig.TYPE.NONE )
			{
				name = GameDataManager.SearchSystemTextString ("itm_tab_name", 5);
			}
			else if( _type == GDSItemConfig.TYPE.STORY_ITEM || _type == GDSItemConfig.TYPE.FREE_ITEM )
			{
				name = GameDataManager.SearchSystemTextString ("itm_sta_info_other");
			}
			else
			{
				name = GameDataManager.SearchSystemTextString ("itm_sta_info_important", (int)_type);
			}
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE_RECOVER:
			name = GameDataManager.SearchSystemTextString ("memory_dome_tab_name", 1);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE_MATERIAL:
			name = GameDataManager.SearchSystemTextString ("memory_dome_tab_name", 2);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE_WEAPON:
			name = GameDataManager.SearchSystemTextString ("memory_dome_tab_name", 3);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE_ARMOR:
			name = GameDataManager.SearchSystemTextString ("memory_dome_tab_name", 4);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.QUEST:
			name = GameDataManager.SearchSystemTextString ("itm_sta_info_other");
			break;
		}
	
		// The node is named from the separator count before this one is added, giving separator000
		// for the first one.
		GameObject go = MenuLayoutParts.CreateChild ("separator" + m_separator_list.Count.ToString ("d3"), m_main.DragConveyor.gameObject, m_main.DragConveyor.gameObject.layer);
		MenuItemSeparator separator;
		// Any group with the OVER bit set gets the over text, a -1 count and the over background
		// in place of the name found above.
		if ((_item_inv_type & DefMenuItemScript.ITEM_INVAGG_TYPE.OVER) != 0)
		{
			name = GameDataManager.SearchSystemTextString ("itm_sta_over");
			separator = m_main.CreateSeparator (go, name, -1, "over_bg",_aggTypeTopIndex);
		}
		else
		{
			separator = m_main.CreateSeparator(go, name, _data_num, "font_bg2", _aggTypeTopIndex);
		}
		// Offsets by the conveyor's negative x position, so the separator cancels the conveyor's
		// horizontal offset.
		separator.Root.transform.localPosition = new Vector3(-m_main.DragConveyor.transform.localPosition.x, 0f, 0f);
		m_separator_list.Add(separator);
		
		// Registered at the m_ItemInfo index of the group's first entry.
		m_main.DragConveyor.AddSeparactor(_aggTypeTopIndex, 
		                                go);
	}
	private int AddSeparactorAggTypeDataList(DefMenuItemScript.ITEM_INVAGG_TYPE _item_inv_type, GDSItemConfig.TYPE _type)
	{
		// Taken before the add, so it is the first index of the new group: with 12 entries already
		// in the list, the group starts at 12.
		int _aggTypeTopIndex = m_ItemInfo.Count;
		int _data_num = AddAggTypeDataList(_item_inv_type, _type, false);
		// An empty group returns 0 and leaves no separator behind.
		if( _data_num > 0 ){
			AddCategorySeparactor (_item_inv_type, _type, _data_num, _aggTypeTopIndex);
        }
		return _data_num;
	}
}
