/*
 * Handles the item menu's bag-expansion and sort prompts, the comparers that order MENU_ITEM_INFO
 * entries, the builder that fills m_ItemInfo from the shop lineup or the aggregated inventory, and
 * the per-icon tint and tween effects for trash and tidy modes. The prompt coroutines ask through
 * the shared m_main.YesNoWindow, then either send a network request or set m_sort_type, and in
 * both cases finish with OnRebuildItem. Every comparer first moves covered (over) entries to the
 * back, and most then move alignment fillers behind real items before applying their own keys,
 * with order_index as the last tiebreak. AddAggTypeDataList sets the over, align, appoint and
 * selecting flags that those comparers read. The view helpers walk the conveyor nodes under
 * m_main.DragConveyor and use each node's ObjectIndex to look up ItemInfo.
 */
using System.Collections;

using System.Collections.Generic;
using UnityEngine;

public partial class MenuItemIconLoop : MenuItemTabLoop
{
#region ShopBag合体メソッド
    /// <summary>バッグ拡張</summary>
    public System.Collections.IEnumerator PlayBagExtendType( int _buttonIndex )
    {
        // An index past the button set means cancel, so the sub-window closes without asking.
        if( _buttonIndex >= m_main.BagExtendTypeButtonSet.Length ) {
            // The cancel path closes in this order: hide the node, turn off the cancel button,
            // fade the panel and notify m_main. The state is cleared only after that.
            m_main.BagExtendNode.SetActive( false );
            m_main.SetDetailCancelButtonEnable( false, false );

            FadePanelOut();
            m_main.OnCloseSubWindow();

            BagExtendState = BAG_EXTEND_STATE.NONE;
            yield break;
        }

        // For a valid choice the extend node and the cancel button are hidden while the question
        // is open. Both come back further down if the player refuses or the request fails.
        m_main.BagExtendNode.SetActive( false );
        m_main.SetDetailCancelButtonEnable( false, false );

        // YesNoWindow is also used by the sort prompts, so it is reset and set to auto-resize
        // before each question is written into it.
        m_main.YesNoWindow.ResetParam();
        m_main.YesNoWindow.IsAutoResize = true;

        // IsBankBagExtend chooses between bag and bank, and button 0 chooses the normal category
        // while any other valid index chooses equipment. That gives four combinations of text key,
        // current maximum and request type. Every valid index reaches one of them, so the empty
        // label and zero max are always replaced.
        bool is_bank = IsBankBagExtend();
        string label = string.Empty;
        int max = 0;
        GDDPlayerData.BAG_EXTEND bag_extend = GDDPlayerData.BAG_EXTEND.NORMAL;

        if ( !is_bank )
        {
            if ( _buttonIndex == 0 )
            {
                label = "bag_extend_question_normal";
                max = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.NORMAL );
                bag_extend = GDDPlayerData.BAG_EXTEND.NORMAL;
            }
            else
            {
                label = "bag_extend_question_equip";
                max = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.EQUIP );
                bag_extend = GDDPlayerData.BAG_EXTEND.EQUIP;
            }
        }
        else
        {
            if ( _buttonIndex == 0 )
            {
                label = "bag_extend_question_normal_bank";
                max = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.BANK_NORMAL );
                bag_extend = GDDPlayerData.BAG_EXTEND.BANK_NORMAL;
            }
            else
            {
                label = "bag_extend_question_equip_bank";
                max = MenuUtil.GetPlayerInvCategoryMaxNum( GDDInventoryStatus.INV_CATEGORY.BANK_EQUIP );
                bag_extend = GDDPlayerData.BAG_EXTEND.BANK_EQUIP;
            }
        }

        // The format arguments are: {0} the coin cost, {1} the slots added, {2} the current
        // maximum, and {3} the new maximum. For example, a maximum of 100 with bag_extend_num 20
        // shows 100 and 120.
        m_main.YesNoWindow.WinText.text = string.Format(
                                    GameDataManager.SearchSystemTextString(label),
                                    GameDataManager.OutSideParam.Param.bag_extend_fairy_coin_num,
                                    GameDataManager.OutSideParam.Param.bag_extend_num,
                                    max,
                                    max + GameDataManager.OutSideParam.Param.bag_extend_num );

        // The window coroutine runs on m_main and is awaited here, so YesNoWindow.Result below
        // holds the player's answer.
        yield return m_main.StartCoroutine( m_main.YesNoWindow.ShowWindow() );

        bool extend = false;
        if( m_main.YesNoWindow.Result ) 
        {
            extend = true;

            // The request runs on a MenuNetBehaviour built on m_main's game object. IsError is
            // read only after CheckBusy reports that it has finished.
            MenuNetBehaviour op = new MenuNetBehaviour( m_main.gameObject );

            op.Run( MenuGameDataUtil.SendBagExtend( bag_extend ) );
            // This waits for the network request to finish. On an error, extend stays false and
            // the player goes back to the extend menu.
            while ( op.CheckBusy() ) { yield return null; }
            if ( op.IsError() ) {
                extend = false;
            }
            else
            {
                // On success a touch-to-continue message confirms the expansion.
                // ResetTouchWaitWindow prepares the window before it is shown, and
                // ReverseTouchWaitWindow runs after it closes.
                ResetTouchWaitWindow();
                m_main.TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString("bag_extend_result");
                yield return m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
                ReverseTouchWaitWindow();
            }
        }
        else {
            extend = false;
        }

        // The cancel button is turned back on before the branch, so the retry path leaves it
        // usable. The success path turns it off again before closing.
        m_main.SetDetailCancelButtonEnable( true, false );

        // A refusal or a failure returns to the TOP state and shows the extend node again, so the
        // player can choose again.
        if( !extend ) {
            BagExtendState = BAG_EXTEND_STATE.TOP;
            m_main.BagExtendNode.SetActive( true );
            yield break;
        }

        // The list is rebuilt only after a successful expansion, so the new capacity is reflected
        // before the window closes.
        OnRebuildItem( true );

        m_main.SetDetailCancelButtonEnable( false, false );

        FadePanelOut();
        m_main.OnCloseSubWindow();

        // NONE ends the expand flow, matching the cancel branch at the top.
        BagExtendState = BAG_EXTEND_STATE.NONE;
    }

    // アイテムのソートを行う(カテゴリ順)
    private static int CompareSortCategory( MENU_ITEM_INFO _info1, MENU_ITEM_INFO _info2 )
    {
        // カバーが両方かかっていたら、元の順よ
        if ( _info1.over && _info2.over )
        {
            // When both entries are fillers this returns 1 for either order, so their relative
            // order is not consistent. It does not matter because fillers are interchangeable.
            if ( _info1.align )
            {
                return 1;
            }
            else if ( _info2.align )
            {
                return -1;
            }
            else
            {
                // Two covered real items keep their relative order_index order.
                return _info1.order_index - _info2.order_index;
            }
        }
        // カバーがかかっているほうは後ろ
        else if( _info1.over )
        {
            // Any covered entry sorts after any uncovered one, whatever its other keys, so covered
            // entries form one block at the end.
            return 1;
        }
        else if( _info2.over )
        {
            return -1;
        }

        // 補正かかっているのは最後尾
        if ( _info1.align )
        {
            // Among uncovered entries the fillers go last, so the keys below only ever compare two
            // real items.
            return 1;
        }
        else if ( _info2.align )
        {
            return -1;
        }


        // Keys are tried in this order: item category, sort_category_order, item id, level,
        // strength, then order_index, each ascending. For example, two copies of one id at levels
        // 3 and 5 give 3 - 5 = -2, so level 3 comes first.
        if ( _info1.item_ctgy == _info2.item_ctgy )
        {
            // 分類カテゴリ順
            if ( _info1.sort_category_order == _info2.sort_category_order )
            {
                // アイテムID
                if ( _info1.item_id == _info2.item_id )
                {
                    // レベル
                    if ( _info1.item_lv == _info2.item_lv )
                    {
                        // 強さ
                        if ( _info1.strength == _info2.strength )
                        {
                            // 順番を守る
                            return _info1.order_index - _info2.order_index;
                        }
                        else
                        {
                            // Lower strength comes first here. For strengths 12 and 30 the result
                            // is 12 - 30 = -18.
                            return _info1.strength - _info2.strength;
                        }
                    }
                    else
                    {
                        return _info1.item_lv - _info2.item_lv;
                    }
                }
                else
                {
                    // item_id is cast to int before subtracting, so the difference is signed.
                    return (int)_info1.item_id - (int)_info2.item_id;
                }
            }
            else
            {
                return _info1.sort_category_order - _info2.sort_category_order;
            }
        }

        // ゲームデータでつける番号
        return (int)_info1.item_ctgy - (int)_info2.item_ctgy;
    }

    // アイテムのソートを行う(強さ順)
    private static int CompareSortStrength( MENU_ITEM_INFO _info1, MENU_ITEM_INFO _info2 )
    {
        // カバーが両方かかっていたら、元の順よ
        if ( _info1.over && _info2.over )
        {
            // Covered and filler entries are handled exactly as in CompareSortCategory. Only the
            // keys used after the category check differ.
            if ( _info1.align )
            {
                return 1;
            }
            else if ( _info2.align )
            {
                return -1;
            }
            else
            {
                return _info1.order_index - _info2.order_index;
            }
        }
        // カバーがかかっているほうは後ろ
        else if( _info1.over )
        {
            return 1;
        }
        else if( _info2.over )
        {
            return -1;
        }

        // 補正かかっているのは最後尾
        if ( _info1.align )
        {
            return 1;
        }
        else if ( _info2.align )
        {
            return -1;
        }


        // Within a category sort_strength_order decides, and AddAggTypeDataList builds that key
        // from strength. Ties fall to item id, then level, then order_index.
        if ( _info1.item_ctgy == _info2.item_ctgy )
        {
            // 強さ順
            if ( _info1.sort_strength_order == _info2.sort_strength_order )
            {
                // アイテムID
                if ( _info1.item_id == _info2.item_id )
                {
                    // 降順
                    if ( _info1.item_lv == _info2.item_lv )
                    {
                        // Equal id and level keep inventory order.
                        return _info1.order_index - _info2.order_index;
                    }
                    else
                    {
                        // The operands are swapped here, so higher levels come first.
                        return _info2.item_lv - _info1.item_lv;
                    }
                }
                else
                {
                    return (int)_info1.item_id - (int)_info2.item_id;
                }
            }
            else
            {
                return _info1.sort_strength_order - _info2.sort_strength_order;
            }
        }

        // ゲームデータでつける番号
        return (int)_info1.item_ctgy - (int)_info2.item_ctgy;
    }

    // アイテムのソートを行う(セット順)
    private static int CompareSet( MENU_ITEM_INFO _info1, MENU_ITEM_INFO _info2 )
    {
        // カバーが両方かかっていたら、元の順よ
        if ( _info1.over && _info2.over )
        {
            // The covered and filler handling repeats the category comparer.
            if ( _info1.align )
            {
                return 1;
            }
            else if ( _info2.align )
            {
                return -1;
            }
            else
            {
                return _info1.order_index - _info2.order_index;
            }
        }
        // カバーがかかっているほうは後ろ
        else if( _info1.over )
        {
            return 1;
        }
        else if( _info2.over )
        {
            return -1;
        }

        // 補正かかっているのは最後尾
        if ( _info1.align )
        {
            return 1;
        }
        else if ( _info2.align )
        {
            return -1;
        }

        // セット順
        if ( _info1.order == _info2.order )
        {
            // レベル
            if ( _info1.item_lv == _info2.item_lv )
            {
                // 強さ
                if ( _info1.strength == _info2.strength )
                {
                    // 順番を守る
                    return _info1.order_index - _info2.order_index;
                }
                else
                {
                    // With equal order and level, the weaker item comes first.
                    return _info1.strength - _info2.strength;
                }
            }
            else
            {
                return _info1.item_lv - _info2.item_lv;
            }
        }
        else
        {
            // Category is not checked in this comparer, so items from different categories mix and
            // are ordered by the config order value alone.
            return _info1.order - _info2.order;
        }
    }

    // アイテムのソートを行う(高い順)
    private static int ComparePriceHigh( MENU_ITEM_INFO _info1, MENU_ITEM_INFO _info2 )
    {
        // カバーが両方かかっていたら、元の順よ
        if ( _info1.over && _info2.over )
        {
            // Covered entries and fillers are moved back before price is considered.
            if ( _info1.align )
            {
                return 1;
            }
            else if ( _info2.align )
            {
                return -1;
            }
            else
            {
                return _info1.order_index - _info2.order_index;
            }
        }
        // カバーがかかっているほうは後ろ
        else if( _info1.over )
        {
            return 1;
        }
        else if( _info2.over )
        {
            return -1;
        }

        // 補正かかっているのは最後尾
        if ( _info1.align )
        {
            return 1;
        }
        else if ( _info2.align )
        {
            return -1;
        }


        // Price comes from m_shop_item_info, which AddAggTypeDataList fills only in ShopBuy mode.
        // Equal prices fall back to order and then order_index, both ascending.
        if ( _info1.m_shop_item_info.m_price == _info2.m_shop_item_info.m_price )
        {
            //セット順
            if ( _info1.order == _info2.order )
            {
                // 順番を守る
                return _info1.order_index - _info2.order_index;
            }
            else
            {
                return _info1.order - _info2.order;
            }
        }
        else
        {
            // The subtraction is reversed here to give descending order. The price is cast to int
            // before subtracting.
            return (int)_info2.m_shop_item_info.m_price - (int)_info1.m_shop_item_info.m_price;
        }
    }

    // アイテムのソートを行う(安い順)
    private static int ComparePriceLow( MENU_ITEM_INFO _info1, MENU_ITEM_INFO _info2 )
    {
        // カバーが両方かかっていたら、元の順よ
        if ( _info1.over && _info2.over )
        {
            if ( _info1.align )
            {
                return 1;
            }
            else if ( _info2.align )
            {
                return -1;
            }
            else
            {
                return _info1.order_index - _info2.order_index;
            }
        }
        // カバーがかかっているほうは後ろ
        else if( _info1.over )
        {
            return 1;
        }
        else if( _info2.over )
        {
            return -1;
        }

        // 補正かかっているのは最後尾
        if ( _info1.align )
        {
            return 1;
        }
        else if ( _info2.align )
        {
            return -1;
        }


        if ( _info1.m_shop_item_info.m_price == _info2.m_shop_item_info.m_price )
        {
            //セット順
            if ( _info1.order == _info2.order )
            {
                // 順番を守る
                return _info1.order_index - _info2.order_index;
            }
            else
            {
                return _info1.order - _info2.order;
            }
        }
        else
        {
            // Ascending price: for prices 300 and 500 the result is 300 - 500 = -200, so the
            // cheaper item comes first. Ties are broken as in ComparePriceHigh.
            return (int)_info1.m_shop_item_info.m_price - (int)_info2.m_shop_item_info.m_price;
        }
    }
    
    // アイテムのソートを行う(指定してくれ)
    private static int CompareAppoint( MENU_ITEM_INFO _info1, MENU_ITEM_INFO _info2 )
    {
        // カバーが両方かかっていたら、元の順よ
        if ( _info1.over && _info2.over )
        {
            // Only covered entries get the filler check in this comparer.
            if ( _info1.align )
            {
                return 1;
            }
            else if ( _info2.align )
            {
                return -1;
            }
            else
            {
                return _info1.order_index - _info2.order_index;
            }
        }
        // カバーがかかっているほうは後ろ
        else if( _info1.over )
        {
            return 1;
        }
        else if ( _info2.over )
        {
            return -1;
        }

        // Within one category, appointed entries go first. Otherwise entries keep order_index, so
        // this comparer only lifts the matching items.
        if( _info1.item_ctgy == _info2.item_ctgy ) {
            // The inner test is true unless both entries are appointed, so an appointed item only
            // wins against an unappointed one. Two appointed items, or items from different
            // categories, fall through to order_index.
            if( ! _info1.appoint || !_info2.appoint ) {
                if( _info1.appoint ) return -1;
                if( _info2.appoint ) return 1;
            }
        }

        // This comparer has no separate filler step for uncovered entries, so a filler is ordered
        // by its order_index like any other entry.
        return _info1.order_index - _info2.order_index;
    }

    // アイテムのソートを行う(選択中の道具を上にしてくれ)
    private static int CompareSelecting( MENU_ITEM_INFO _info1, MENU_ITEM_INFO _info2 )
    {
        // カバーが両方かかっていたら、元の順よ
        if ( _info1.over && _info2.over )
        {
            if ( _info1.align )
            {
                return 1;
            }
            else if ( _info2.align )
            {
                return -1;
            }
            else
            {
                return _info1.order_index - _info2.order_index;
            }
        }
        // カバーがかかっているほうは後ろ
        else if( _info1.over )
        {
            return 1;
        }
        else if ( _info2.over )
        {
            return -1;
        }

        // Within one category, entries flagged as selecting go first, and all other pairs keep
        // order_index.
        if( _info1.item_ctgy == _info2.item_ctgy ) {
            // Same shape as CompareAppoint but reads selecting, which AddAggTypeDataList sets in
            // recipe modes for the base item handle and for rejected handles.
            if( ! _info1.selecting || !_info2.selecting ) {
                if( _info1.selecting ) return -1;
                if( _info2.selecting ) return 1;
            }
        }

        // Entries in different categories, or with equal selecting flags, keep inventory order.
        return _info1.order_index - _info2.order_index;
    }



    /// <summary>アイテムのソートを行う</summary>
    public System.Collections.IEnumerator  PlaySortDirect( DefMenuItemScript.SORT_TYPE _sortType )
    {
     
        // Unlike PlaySortType, this takes the sort type directly, leaves the sort window node and
        // the cancel button alone, and closes the sub-window whether or not the player agrees.
        m_main.YesNoWindow.ResetParam();

        // The question text is a format string, and its placeholder is filled with the name
        // returned by GetSortTypeString.
        string questionString = string.Format( GameDataManager.SearchSystemTextString( "itm_com_sort_ques" ), GetSortTypeString( _sortType ));

        m_main.YesNoWindow.WinText.text = questionString;

        yield return m_main.StartCoroutine( m_main.YesNoWindow.ShowWindow() );

        if (m_main.YesNoWindow.Result)
        {
            // Only a Yes changes m_sort_type and rebuilds. A No keeps the previous order and still
            // closes.
            m_sort_type = _sortType;
            OnRebuildItem(true);
        }

        FadePanelOut();

        m_main.OnCloseSubWindow();

        SortState = SORT_STATE.NONE;
    }
    
    /// <summary>アイテムのソートを行う</summary>
    public System.Collections.IEnumerator  PlaySortType(  int _buttonIndex )
    {
        // An out-of-range index goes back to the sort menu and shows no prompt.
        if ( _buttonIndex >= m_main.SortTypeSet.Length ) {
            SortState = SORT_STATE.TOP;
            yield break;
        }

        // The sort window is hidden while the question is open. The decline path shows it again,
        // and the accept path leaves it hidden.
        m_main.SortWindowNode.SetActive( false );

        m_main.SetDetailCancelButtonEnable( false, false );
     
        m_main.YesNoWindow.ResetParam();

        // The range check above keeps this index inside SortTypeSet.
        string questionString = string.Format( GameDataManager.SearchSystemTextString( "itm_com_sort_ques" ), GetSortTypeString( m_main.SortTypeSet[ _buttonIndex ] ));

        m_main.YesNoWindow.WinText.text = questionString;

        yield return m_main.StartCoroutine( m_main.YesNoWindow.ShowWindow() );
        // The cancel button comes back straight after the answer because the decline path returns
        // to the sort window. The accept path turns it off again.
        m_main.SetDetailCancelButtonEnable( true, false );

        // If the player declines, the sort window is shown again and the state goes back to TOP,
        // while m_sort_type stays unchanged.
        if(  !m_main.YesNoWindow.Result ) {
            SortState = SORT_STATE.TOP;
            m_main.SortWindowNode.SetActive( true );
            yield break;
        }
        
        // The sort type is set before the rebuild, so the rebuild uses the new order.
        m_sort_type = m_main.SortTypeSet[ _buttonIndex ];
        OnRebuildItem(true);

        // The closing steps match the success path of PlayBagExtendType.
        m_main.SetDetailCancelButtonEnable( false, false );

        FadePanelOut();

        m_main.OnCloseSubWindow();

        SortState = SORT_STATE.NONE;
    }

    /// <summary>インベントリから、アイテムのリストを作る</summary>
    /// <param name="_item_inv_type">結合済みインベントリ種別</param>
    /// <param name="_type">アイテムカテゴリ</param>
    /// <param name="_read_only">読み込みのみにする(個数のチェックなどに使用)</param>
    public int AddAggTypeDataList(
        DefMenuItemScript.ITEM_INVAGG_TYPE _item_inv_type,
        GDSItemConfig.TYPE _type,
        bool _read_only = false )
    {
        // all_count counts every item that passes the filters, and disp_count only those added to
        // m_ItemInfo, so with _read_only true the return value is a count and the list is left
        // unchanged.
        int all_count = 0;
        int disp_count = 0;
        // ショップからの読み込み
        if (m_main.MenuMode == DefMenuItemScript.Mode.ShopBuy ) {

            if ((_item_inv_type &
                    DefMenuItemScript.ITEM_INVAGG_TYPE.OVER) != 0)
            {
                // The shop lineup has no covered group, so a request that includes OVER adds
                // nothing and reports zero.
                return 0;
            }

            // Shop mode builds entries from m_main.m_ShopLineup instead of the player's inventory,
            // and each lineup entry must pass every filter below before it is counted.
            for (int i = 0; i < m_main.m_ShopLineup.GetItemListCount(); i++) {

                GDSShopConfig.Item item =  m_main.m_ShopLineup.ItemList[i];

                GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll( item.item_id );
                // A lineup id with no item config is skipped and counted in neither total.
                if( info == null ) continue;

                // タイプチェック
                if( (MenuItemScript.SearchInvAggType( _item_inv_type ) &
                        MenuUtil.GetInvAggType( (GDSItemConfig.CATEGORY)info.item_ctgy ) ) == 0)
                {
                    // This skip is reached when the item's category flags share no bit with the
                    // flags of the requested tab.
                    continue;
                }

                // タイプチェック
                if( _item_inv_type == DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON &&
                    MenuUtil.IsItemTypeAccessory( info ) ) 
                {
                    // The WEAPON and ARMOR tabs split on IsItemTypeAccessory: the weapon tab drops
                    // items for which it returns true, and the armor tab keeps only those.
                    continue;
                }
                if( _item_inv_type == DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR &&
                    ! MenuUtil.IsItemTypeAccessory( info ) )
                {
                    continue;
                }

                // The OTHER tab uses IsItemCategoryOther and ignores _type. Every other tab also
                // filters on item_type unless _type is NONE.
                if( _item_inv_type == DefMenuItemScript.ITEM_INVAGG_TYPE.OTHER )
                {
                    if( ! MenuUtil.IsItemCategoryOther( info ) ) continue;
                }
                else if ( _type != GDSItemConfig.TYPE.NONE && info.item_type != (int) _type )
                {
                    continue;
                }


                // When Calc fails the condition is treated as met, and the item is dropped only
                // when the result is false.
                if( GameDataManager.Expression.Calc( item.valid_cond ) )
                {
                    // GetResult(0) is read only after Calc has returned true.
                    if (!GameDataManager.Expression.GetResult(0))
                    {
                        continue;
                    }
                }

                if( ! _read_only ) {

                    // Each shop entry gets its own MENU_ITEM_INFO and its own inventory Data.
                    MenuItemIconLoop.MENU_ITEM_INFO menu_item_info = new MenuItemIconLoop.MENU_ITEM_INFO();
                    menu_item_info.m_inventory_data = new GDDInventoryAggregate.Data();
                    // Shop entries build a new inventory record that carries only the owned stack
                    // count, so is_equip and the other fields keep their defaults.
                    menu_item_info.m_inventory_data.stack_num = PlayDataManager.InventoryStatus.GetItemNum( item.item_id );

                    // item_num comes from the lineup entry, while stack_num above is what the
                    // player already owns.
                    menu_item_info.item_id = item.item_id;
                    menu_item_info.item_ctgy = info.item_ctgy;
				    menu_item_info.item_num = item.item_num;
                    menu_item_info.order = (int)info.GetOrder();

                    // Items that are neither weapon nor armour keep strength -1, and the strength
                    // sort order is built from that value cast to short.
                    menu_item_info.strength = -1;
                    // All shop entries carry order_index -1, so once the other keys tie, two shop
                    // entries compare as equal.
                    menu_item_info.order_index = -1;
                    menu_item_info.align = false;
                    menu_item_info.over = false;
                    menu_item_info.appoint = false;
                    menu_item_info.selecting = false;

                    short param = 0;
                    // Shop items always use level 0 and the item's initial equip skills when
                    // working out strength.
                    byte item_lv = 0;
                    {
                        // If SearchEquip finds no equip info, strength stays -1 and param stays 0.
                        GDSItemConfig.EquipInfo einfo = GameDataManager.ItemConfig.SearchEquip( info.item_id,GameDataCommon.JOB.NONE );
                        if( einfo != null ) {
				            // Non-shield weapons are ranked by attack.
				            if( einfo.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON && einfo.item_type != (uint)GDSItemConfig.TYPE.SHIELD ) {
                                menu_item_info.strength = MenuUtil.CalcEquipRsltParam( einfo, GDSCharaParam.BTL_STATUS.ATK, item_lv, einfo.init_eskill ); 
                                // param is the base attack with no level or skills. It feeds the
                                // category sort order, while strength, which includes level and
                                // skills, feeds the strength sort.
                                param = MenuUtil.CalcEquipRsltParam( einfo, GDSCharaParam.BTL_STATUS.ATK, 0, null ); 
                            }
				            // Shields are in the weapon category but are ranked by defence, like
				            // armour.
				            if( einfo.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR || 
                                (einfo.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON && einfo.item_type == (uint)GDSItemConfig.TYPE.SHIELD) ) {
                                menu_item_info.strength = MenuUtil.CalcEquipRsltParam( einfo, GDSCharaParam.BTL_STATUS.DEF, item_lv, einfo.init_eskill ); 
                                param = MenuUtil.CalcEquipRsltParam( einfo, GDSCharaParam.BTL_STATUS.DEF, 0, null ); 
                            }
                        }
                    }
                    menu_item_info.item_lv = item_lv;
                    // The two sort keys are built from category, type, item number, variation and
                    // a stat. Category order gets the bare stat, and strength order gets strength
                    // cast to short.
                    menu_item_info.sort_category_order = GetSortCategoryOrder(
                                                      (GDSItemConfig.CATEGORY)info.item_ctgy,
                                                      (GDSItemConfig.TYPE)info.item_type,
                                                      info.item_no,
                                                      info.item_variation,
                                                      param );

                    menu_item_info.sort_strength_order = GetSortStrengthOrder(
                                                      (GDSItemConfig.CATEGORY)info.item_ctgy,
                                                      (GDSItemConfig.TYPE)info.item_type,
                                                      info.item_no,
                                                      info.item_variation,
                                                      (short)menu_item_info.strength );

                    // 価格を設定
                    if (item.price == 0)
                    {
                        // A lineup price of 0 means the item's normal buy price applies, and any
                        // other value replaces it.
                        menu_item_info.m_shop_item_info.m_price = info.price_buy;
                    }
                    else
                    {
                        // 特別価格
                        menu_item_info.m_shop_item_info.m_price = item.price;
                    }

                    // フェアリーコインを設定
                    menu_item_info.m_shop_item_info.item_exchange_id = item.item_exchange_id;

                    // 品切れ
                    if (info.stack_max == 1 && info.stack_group == 1 && PlayDataManager.InventoryStatus.GetItemNum( info.item_id ) > 0 && m_main.IsExchangeShop() )
                    {
                        // Sold out needs all four of these: stack_max 1, stack_group 1, at least
                        // one already owned, and an exchange shop. An ordinary shop never marks
                        // entries sold out.
                        menu_item_info.m_shop_item_info.m_soldout = true;
                    }
                    else
                    {
                        menu_item_info.m_shop_item_info.m_soldout = false;
                    }

                    m_ItemInfo.Add( menu_item_info );
                    disp_count++;
                }
                // all_count grows even in read-only mode. Shop mode never adds filler rows,
                // because padding exists only in the inventory branch.
                all_count++;
            }
        }else {
            // ゲームプレイからの読み込み
            GDDInventoryAggregate aggInv = new GDDInventoryAggregate();
            // Loan mode adds the bank inventory to the requested categories.
            if (m_main.MenuMode == DefMenuItemScript.Mode.BankTake){
                aggInv.Make( MenuItemScript.SearchInvAggType( _item_inv_type ) | GDDInventoryAggregate.INVAGG_TYPE.BANK );
            }else{
                // Every other non-shop mode aggregates only the requested categories.
                aggInv.Make( MenuItemScript.SearchInvAggType( _item_inv_type ) );
            }
        
            // Each aggregated entry supplies its item_info, level, equip skills, handle and
            // order_index, which are copied or referenced below.
            for( int i = 0; i < aggInv.DataList.Length; i++ )
            {
                GDSItemConfig.BaseInfo info = aggInv.DataList[i].item_info;

                // A null info passes this check, but the checks below read info.item_ctgy without
                // a null test, so aggregated entries are expected to carry item info.
                if( _type != GDSItemConfig.TYPE.NONE && info != null && info.item_type != (uint) _type ) {
                    continue;
                }

                // その他をチェック
                if( _item_inv_type == DefMenuItemScript.ITEM_INVAGG_TYPE.OTHER ) 
                {
                    if( !MenuUtil.IsItemCategoryOther( info ) ) continue;
                }

                // Hideチェック
                if (info.item_ctgy == (int)GDSItemConfig.CATEGORY.IMPORTANT) 
                {
                    // Important items that the item config marks as hidden are neither listed nor
                    // counted.
                    if( GameDataManager.ItemConfig.IsHide( info.item_id ) ) continue;
                }

                // 放置クエスト開始アイテムはフラグが立たないと表示しない
                if (info.item_ctgy == (int)GDSItemConfig.CATEGORY.IMPORTANT) 
                {
                    if (info.item_type == (int)GDSItemConfig.TYPE.FREE_ITEM)
                    {
                        // The cast succeeds only for ImportantInfo. If it fails, the item is kept.
                        GDSItemConfig.ImportantInfo imInfo = info as GDSItemConfig.ImportantInfo;
                        if ( imInfo != null ){
                            // 始めから使用できるアイテムかつ、フラグが立っていない
                            if ( imInfo.IsDefaultAction() && !PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(0xAA11157E, false) ){
                                continue;
                            }
                        }
                    }
                }

                if( !_read_only ) {

                    MenuItemIconLoop.MENU_ITEM_INFO menu_item_info = new MenuItemIconLoop.MENU_ITEM_INFO();
                    menu_item_info.m_inventory_data = new GDDInventoryAggregate.Data();
                    // The new Data made just above is replaced straight away by the aggregated
                    // entry, so the menu entry shares that object.
                    menu_item_info.m_inventory_data = aggInv.DataList[i];

                    menu_item_info.item_id = aggInv.DataList[i].item_id;
                    menu_item_info.item_ctgy = info.item_ctgy;
                    // The stored level is the owned copy's level, unlike shop entries, which
                    // always use 0.
                    menu_item_info.item_lv = aggInv.DataList[i].item_lv;
                    menu_item_info.order = (int)info.GetOrder();

                    short param = 0;
                    // Level and equip skills default to 0 and none, and are replaced whenever
                    // inventory data is present.
                    byte item_lv = 0; //新規は全て0
                    GDSItemConfig.EquipSkill [] eskill_list = null;
                    if( menu_item_info.m_inventory_data != null ) {
                        item_lv = menu_item_info.m_inventory_data.item_lv;
                        eskill_list = menu_item_info.m_inventory_data.eskill_list;
                    }
                    // カテゴリ順の並び替え情報
                    {
                        // Unlike shop entries, strength here uses the owned copy's level and equip
                        // skills, so two copies of one weapon can differ. param still uses level 0
                        // and no skills, so they share a category key.
                        GDSItemConfig.EquipInfo einfo = GameDataManager.ItemConfig.SearchEquip( info.item_id, GameDataCommon.JOB.NONE );
                        if( einfo != null ) {
				            if( einfo.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON && einfo.item_type != (uint)GDSItemConfig.TYPE.SHIELD ) {
                                menu_item_info.strength = MenuUtil.CalcEquipRsltParam( einfo, GDSCharaParam.BTL_STATUS.ATK, item_lv, eskill_list ); 
                                param = MenuUtil.CalcEquipRsltParam( einfo, GDSCharaParam.BTL_STATUS.ATK, 0, null ); 
                            }
				            if( einfo.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR || 
                                (einfo.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON && einfo.item_type == (uint)GDSItemConfig.TYPE.SHIELD) ) {
                                menu_item_info.strength = MenuUtil.CalcEquipRsltParam( einfo, GDSCharaParam.BTL_STATUS.DEF, item_lv, eskill_list ); 
                                param = MenuUtil.CalcEquipRsltParam( einfo, GDSCharaParam.BTL_STATUS.DEF, 0, null ); 
                            }
                        }
                    }

                    //カテゴリ順
                    menu_item_info.sort_category_order = GetSortCategoryOrder( 
                                                      (GDSItemConfig.CATEGORY)info.item_ctgy,
                                                      (GDSItemConfig.TYPE)info.item_type,
                                                      info.item_no,
                                                      info.item_variation,
                                                      param );

                    // ステータス強さ順
                    menu_item_info.sort_strength_order = GetSortStrengthOrder(
                                                      (GDSItemConfig.CATEGORY)info.item_ctgy,
                                                      (GDSItemConfig.TYPE)info.item_type,
                                                      info.item_no,
                                                      info.item_variation,
                                                      (short)menu_item_info.strength );

                    // order_index from the aggregate is the final tiebreak in every comparer, so
                    // otherwise equal items stay in inventory order.
                    menu_item_info.order_index = aggInv.DataList[i].order_index;
                    menu_item_info.align = false;

                    // Items read with the OVER flag are marked as covered, and every comparer
                    // places covered entries after all uncovered ones.
                    if ( ( _item_inv_type & DefMenuItemScript.ITEM_INVAGG_TYPE.OVER ) != 0 ) 
                    {
                        // The flag follows the OVER bit of the request, so one call produces
                        // either only covered entries or only uncovered ones.
                        menu_item_info.over = true;
                    }
                    else 
                    {
                        menu_item_info.over = false;
                    }

                    menu_item_info.appoint = false;
                    menu_item_info.selecting = false;

                    // 選択アイテム
                    if( m_main.MenuMode == DefMenuItemScript.Mode.RecipeMaterialSelect ) {
                        // RecipeMaterialSelect marks every copy of the selected item id, whatever
                        // its level.
                        if( info.item_id == m_main.SelectModeInfo.ItemId ) {
                            menu_item_info.appoint = true;
                        }
                    }

                    // 選択アイテムレベル付き
                    if( m_main.MenuMode == DefMenuItemScript.Mode.RecipeMerge ) {
                        // RecipeMerge also requires the level to match SelectModeInfo.ItemLv, so
                        // only copies at that level are marked.
                        if( info.item_id == m_main.SelectModeInfo.ItemId && menu_item_info.m_inventory_data != null &&
                            menu_item_info.m_inventory_data.item_lv == m_main.SelectModeInfo.ItemLv )
                        {
                            menu_item_info.appoint = true;
                        }
                    }

                    // アイテムカテゴリ指定
                    if( m_main.MenuMode == DefMenuItemScript.Mode.RecipeComposite ) {
                        // RecipeComposite marks items by category and type rather than by id.
                        if( info.item_ctgy == (uint) m_main.SelectModeInfo.BaseSelectItemCategory &&
                            info.item_type == (uint) m_main.SelectModeInfo.BaseSelectItemType )
                        {
                            menu_item_info.appoint = true;
                        }
                    }

                    // レシピなら
                    if( m_main.IsRecipeMode( ) ) {

                        // selecting is set when the handle key matches the base item or any handle
                        // in RejectItemHandleList. The loop stops at the first match.
                        bool sel = false;
                        if( menu_item_info.m_inventory_data != null ) {
                            if (menu_item_info.m_inventory_data.handle.key == m_main.SelectModeParam.BaseItemHandle.key) 
                            {
                                sel = true;
                            }
                            for( int j = 0; j < m_main.SelectModeParam.RejectItemHandleList.Count; j++ )
                            {
                                if( menu_item_info.m_inventory_data.handle.key == m_main.SelectModeParam.RejectItemHandleList[j].key )
                                {
                                    sel = true;
                                    break;
                                }
                            }
                        }
                        menu_item_info.selecting = sel;
                    }

                    m_ItemInfo.Add( menu_item_info );
                    disp_count++;
                }
                all_count++;
            }

            // 4個ではみ出してたら、穴埋めの補正用を入れるYO
            if( ! _read_only && all_count % 4 > 0 )
            {
                // One instance is added repeatedly, so every filler row entry points at the same
                // object.
                MenuItemIconLoop.MENU_ITEM_INFO menu_item_info = new MenuItemIconLoop.MENU_ITEM_INFO();
                // A filler has no inventory data, id 0, and -1 for order and every sort key.
                menu_item_info.m_inventory_data = null;
                menu_item_info.item_id = 0;
                menu_item_info.item_ctgy = 0;
                menu_item_info.order = -1;
                menu_item_info.strength = -1;
                menu_item_info.sort_category_order = -1;
                menu_item_info.sort_strength_order = -1;
                // Fillers take the next display index so that comparers falling back to
                // order_index keep them behind the real items of this call.
                menu_item_info.order_index = disp_count;
                menu_item_info.align = true;
                menu_item_info.appoint = false;
                menu_item_info.selecting = false;

                // Fillers take the same over flag as the real entries of this call, so they stay
                // in that group when the comparers separate covered entries from the rest.
                if ( ( _item_inv_type & DefMenuItemScript.ITEM_INVAGG_TYPE.OVER ) != 0 ) 
                {
                    menu_item_info.over = true;
                }
                else 
                {
                    menu_item_info.over = false;
                }

                // all_count counts even the items skipped for _read_only, but this block only runs
                // when _read_only is false, so all_count equals the number of real entries added.
                for( int num = 0; num < 4 - all_count % 4; num++ )
                {
                    // For example, 10 real items give 10 % 4 = 2, so this loop adds 4 - 2 = 2
                    // fillers and this call's entries total 12, a multiple of 4.
                    m_ItemInfo.Add( menu_item_info );
                    disp_count++;
                }
            }
        }

        // The returned count never includes fillers. In read-only mode it is the only result.
        return all_count;
    }


    //=============================================
    // ショップ：アイテム数更新
    private void ShopUpdateItemList()
    {
		// Updates the stock counts shown on shop icons, and does nothing outside ShopBuy.
		if( m_main.MenuMode == DefMenuItemScript.Mode.ShopBuy ) {

			// The conveyor nodes are looked up again on each call, and each node's ObjectIndex is
			// used as an index into ItemInfo.
			MenuCommonConveyorNode[] allObjectList = m_main.DragConveyor.GetComponentsInChildren<MenuCommonConveyorNode>();

			for (int i = 0; i < allObjectList.Length; i++ )
			{
            	ShopSaleIcon  itemIcon = allObjectList[i].GetComponentInChildren< ShopSaleIcon >();
				if( itemIcon == null ) continue;

                int num = 0;
                // An index outside ItemInfo shows 0 instead of reading past the array.
                if( allObjectList[i].ObjectIndex >= 0 && allObjectList[i].ObjectIndex < ItemInfo.Length ) {
                    num = (int)PlayDataManager.InventoryStatus.GetItemNum( 
                        ItemInfo[allObjectList[i].ObjectIndex].item_id );
                }
                // The value is capped at 999999 before being passed to the stock label.
                if( num > 999999 ) num = 999999;
                itemIcon.SetStockNumLabelText( num );
			}

            // Exchange shops also refresh the piece window when one exists.
            if( m_main.IsExchangeShop() && m_main.PieceWindow != null ) {
                m_main.PieceWindow.UpdatePiece();
            }

		}
    }

    /// <summary>並び替え中なら明るく</summary>
    private void SetCurrentTidyAnimation( MainMenuItemIcon _icon, bool _bTidy )
    {
        // SetCurrentTidyAnimationItemList calls this for every icon with an item, so only the
        // current index keeps the tint.
        SetIconTidyAnimation( _icon, _bTidy );
    }

    private void SetIconTidyAnimation( MainMenuItemIcon _icon, bool _bTidy )
    {
        // The tidy highlight halves the alpha of every widget on the icon, and turning it off
        // restores full opacity.
        Color color = _bTidy ? new Color( 1.0f, 1.0f, 1.0f, 0.5f ) : new Color( 1.0f, 1.0f, 1.0f, 1.0f );

        // GetComponentsInChildren includes the icon's own object, so every UIWidget on it and
        // below it is set to white at the chosen alpha, replacing any earlier colour.
        UIWidget [] array = _icon.gameObject.GetComponentsInChildren<UIWidget>();
        for( int i = 0; i < array.Length; ++i )
        {
            array[i].color = color;
        }
    }

    /// <summary>
    /// Tidy highlighting applies only while an item is selected, or after it has been moved, in
    /// tidy mode.
    /// </summary>
    private bool IsCurrentTidyAnimationState()
    {
        if (m_main.MenuMode == DefMenuItemScript.Mode.Tidy)
        {
            if (m_main.TidyMode == DefMenuItemScript.TIDY_MODE.ITEM_SELECT ||
                m_main.TidyMode == DefMenuItemScript.TIDY_MODE.ITEM_SELECT)
            {
                return true;
            }
        }
        
        return false;
    }

    private void SetCurrentTidyAnimationItemList( bool _bTidy )
    {
		MenuCommonConveyorNode[] allObjectList = m_main.DragConveyor.GetComponentsInChildren<MenuCommonConveyorNode>();

		for (int i = 0; i < allObjectList.Length; i++ )
		{
        	MainMenuItemIcon  itemIcon = allObjectList[i].GetComponentInChildren< MainMenuItemIcon >();
            // Icons with no ItemInfo are left unchanged.
            if ( itemIcon != null && itemIcon.ItemInfo != null )
            {
                // Only the node at m_CurrentItemIndex is dimmed, and every other icon is reset.
                if ( _bTidy && allObjectList[i].ObjectIndex == m_CurrentItemIndex )
                {
                    SetCurrentTidyAnimation(itemIcon, true);
                }
                else
                {
                    SetCurrentTidyAnimation(itemIcon, false);
                }
            }
		}
    }

    //=============================================
    // バッグ：ピックアップ：
    private void SetPickupAnimation( MainMenuItemIcon _icon, bool _bPickup )
    {
        // IconNull is the child that rotates, and if it is missing the call has no effect.
        GameObject iconObject = _icon.IconNull;
        if( iconObject == null ) return;

        // The tween is created once and set up the first time it is used, and later calls just
        // enable or disable it. This component is shared with SetTrashAnimation.
        TweenRotation tween = iconObject.GetComponent< TweenRotation >();
        if( tween == null )
        {
            tween = iconObject.AddComponent< TweenRotation >();
            // The PingPong style with a one-second duration swings the icon back and forth between
            // the two angles until the tween is disabled.
            tween.from = new UnityEngine.Vector3( 0.0f, 0.0f, 355.0f );
            tween.to = new UnityEngine.Vector3( 0.0f, 0.0f, 5.0f );
            tween.duration = 1.0f;
            tween.style = UITweener.Style.PingPong;
            tween.method = UITweener.Method.EaseInOut;
        }

        if( _bPickup )
        {
            // Turning it on resets the tween and plays it forward, so it starts again from the
            // first angle.
            tween.enabled = true;
            tween.Reset();
            tween.Play( true );
        }
        else
        {
            // Disabling the tween leaves the icon wherever it last was, so the rotation is reset
            // to upright.
            tween.enabled = false;
            iconObject.transform.localRotation = UnityEngine.Quaternion.identity;
        }
    }

    private void SetTrashViewItemList( bool _bTrash )
    {
		// Shows or hides the trash marker on every listed icon.
		MenuCommonConveyorNode[] allObjectList = m_main.DragConveyor.GetComponentsInChildren<MenuCommonConveyorNode>();

		for (int i = 0; i < allObjectList.Length; i++ )
		{
            bool bTrash = _bTrash;
            // Nodes outside ItemInfo keep the requested flag, and only known items that cannot be
            // discarded are forced off.
            if ( allObjectList[i].ObjectIndex >= 0 && allObjectList[i].ObjectIndex < ItemInfo.Length )
            {
                if ( !IsItemInfoTrashView( ItemInfo[allObjectList[i].ObjectIndex] ) )
                {
                    bTrash = false;
                }
            }

        	MainMenuItemIcon  itemIcon = allObjectList[i].GetComponentInChildren< MainMenuItemIcon >();
            if ( itemIcon != null )
            {
                // The marker follows the per-node flag worked out above.
                itemIcon.SetVisibleTrash(bTrash);
            }
		}
    }

    public bool IsTrashView()
    {
        if ( m_main.MenuMode == DefMenuItemScript.Mode.Trash )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unknown item ids count as discardable. Items that cannot be discarded, and items equipped by
    /// this or another character, are excluded.
    /// </summary>
    private bool IsItemInfoTrashView( MENU_ITEM_INFO _info )
    {
        GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll( _info.item_id );
        if ( info != null )
        {
            // 例外（捨てられないアイテムと装備中）
            if ( !MenuUtil.IsPossibleDiscardItem( info ) ||
                ( _info.m_inventory_data != null && ( _info.m_inventory_data.is_equip || _info.m_inventory_data.is_equip_other ) ) )
            {
                return false;
            }
        }

        return true;
    }

    private void SetTrashAnimation( MainMenuItemIcon _icon, bool _bTrash )
    {
        GameObject iconObject = _icon.IconNull;
        if( iconObject == null ) return;

        // The setup values are identical to those in SetPickupAnimation, so it does not matter
        // which method created the tween.
        TweenRotation tween = iconObject.GetComponent< TweenRotation >();
        if( tween == null )
        {
            tween = iconObject.AddComponent< TweenRotation >();
            tween.from = new UnityEngine.Vector3( 0.0f, 0.0f, 355.0f );
            tween.to = new UnityEngine.Vector3( 0.0f, 0.0f, 5.0f );
            tween.duration = 1.0f;
            tween.style = UITweener.Style.PingPong;
            tween.method = UITweener.Method.EaseInOut;
        }

        if( _bTrash )
        {
            tween.enabled = true;
            tween.Reset();
            tween.Play( true );
        }
        else
        {
            tween.enabled = false;
            iconObject.transform.localRotation = UnityEngine.Quaternion.identity;
        }
    }

    private void SetTrashAnimationViewItemList( bool _bTrash )
    {
		MenuCommonConveyorNode[] allObjectList = m_main.DragConveyor.GetComponentsInChildren<MenuCommonConveyorNode>();

		for (int i = 0; i < allObjectList.Length; i++ )
		{
        	MainMenuItemIcon  itemIcon = allObjectList[i].GetComponentInChildren< MainMenuItemIcon >();
            if ( itemIcon != null )
            {
                bool bTrash = _bTrash;
                // This uses the same per-node discard check as SetTrashViewItemList, but drives
                // the rocking animation instead of the marker. Nodes without an icon are skipped
                // before the check.
                if ( allObjectList[i].ObjectIndex >= 0 && allObjectList[i].ObjectIndex < ItemInfo.Length )
                {
                    if ( !IsItemInfoTrashView( ItemInfo[allObjectList[i].ObjectIndex] ) )
                    {
                        bTrash = false;
                    }
                }

                SetTrashAnimation( itemIcon, bTrash );
            }
		}
    }

    private void SetTidyAnimation( MainMenuItemIcon _icon, bool _bTidy )
    {
        GameObject nullObject = _icon.NullObject;
        if ( nullObject == null ) return;

        // Tidy mode uses a scale tween on NullObject, which is separate from the rotation tween on
        // IconNull, so both can run on one icon. The scale pulses between full size and 97
        // percent.
        TweenScale tween = nullObject.GetComponent< TweenScale >();
        if( tween == null )
        {
            tween = nullObject.AddComponent< TweenScale >();
            tween.from = new UnityEngine.Vector3( 1.0f, 1.0f, 1.0f );
            tween.to = new UnityEngine.Vector3( 0.97f, 0.97f, 1.0f );
            tween.duration = 1.0f;
            tween.style = UITweener.Style.PingPong;
            tween.method = UITweener.Method.EaseInOut;
        }

        if( _bTidy )
        {
            tween.enabled = true;
            tween.Reset();
            tween.Play( true );
        }
        else
        {
            tween.enabled = false;
            // The scale is reset for the same reason as the rotation reset, because the tween
            // stops wherever it last was.
            nullObject.transform.localScale = UnityEngine.Vector3.one;
        }
    }

    private void SetTidyViewItemList( bool _bTidy )
    {
		MenuCommonConveyorNode[] allObjectList = m_main.DragConveyor.GetComponentsInChildren<MenuCommonConveyorNode>();

		for (int i = 0; i < allObjectList.Length; i++ )
		{
        	MainMenuItemIcon  itemIcon = allObjectList[i].GetComponentInChildren< MainMenuItemIcon >();
            if ( itemIcon != null )
            {
                // Every icon gets the same flag, and unlike the trash helpers there is no check
                // per item.
                SetTidyAnimation(itemIcon, _bTidy);
            }
		}
    }

    public bool IsTidyView()
    {
        if ( m_main.MenuMode == DefMenuItemScript.Mode.Tidy )
        {
            return true;
        }

        return false;
    }

    private void SetIconLightDown( MainMenuItemIcon _icon, bool _bLightDown )
    {
        // A menu icon is lowered by showing its cover overlay, while shop icons dim their sprite
        // through MenuUtil.SetLightDown instead.
        _icon.SetVisibleCover(_bLightDown);
    }

    private void SetSaleIconLightDown(ShopSaleIcon _icon, bool _bLightDown)
    {
        MenuUtil.SetLightDown(_icon.IconSprite.gameObject, _bLightDown);
    }



#endregion


}
