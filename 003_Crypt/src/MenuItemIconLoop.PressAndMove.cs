/*
 * Handles press, drag and release on the item icon conveyor, and turns a dragged item into a
 * stack, swap, move or cancelled move. A press records the pressed slot. A drag in
 * Tidy/ITEM_SELECT mode picks the item up by creating a temporary icon on the front panel and
 * switching tidy mode to UNIT. On release, MoveTempTidyObject finds the grid node the icon
 * overlaps most and picks an outcome. Each outcome goes through a Run method that sets tidy mode
 * to MOVE and starts a coroutine. The coroutine plays a tween on temporary icons, calls
 * MenuGameDataUtil, marks item order dirty, rebuilds and returns to ITEM_SELECT.
 * m_ReserveIgnoreClick and m_IgnoreClick make sure the click that follows a pick-up is swallowed
 * once.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public partial class MenuItemIconLoop : MenuItemTabLoop
{
    /// <summary>
    /// Click handler for the item at _index; it always returns true. A pending m_IgnoreClick
    /// consumes exactly one click and is cleared. Otherwise the click is dropped while the exclude
    /// flag is set, while the conveyor is asleep or while conveyor clicks are disabled. Only a
    /// click that passes every check reaches EventOnClickItem.
    /// </summary>
    private bool EventOnClick(int _index)
    {
        // DoOnReleasePressAction copies m_ReserveIgnoreClick into m_IgnoreClick when a pick-up was
        // in progress, so the click that comes with that release ends here.
        if (m_IgnoreClick == true)
        {
            m_IgnoreClick = false;
            return true;
        }

        if (MenuCommonButton.IsExcludeClickFlag())
        {
            return true;
        }

        if (m_main.IsConveyorEventSleep() == true)
        {
            return true;
        }

        if (IsConveyorEventOnClick() == false)
        {
            return true;
        }


        EventOnClickItem(_index);

        return true;
    }


    /// <summary>
    /// Starts a drag of ItemInfo[idx], but only in Tidy mode with TIDY_MODE.ITEM_SELECT. Every
    /// rejection returns true and changes nothing. On success it stores the item and its index in
    /// m_CurrentItemInfo and m_CurrentItemIndex for MoveTempTidyObject, then switches to UNIT.
    /// After that, later drag events fail the ITEM_SELECT test and cannot start a second pick-up.
    /// </summary>
    private bool PickupTidyItem(int idx)
    {
        // Out-of-range indices, such as -1 for a drag that is not over any item, are ignored.
        if (idx < 0 || idx >= ItemInfo.Length)
        {
            return true;
        }

        // ピックアップできるかどうかはドラッグ先のオブジェクトにより決められているのでまず対象オブジェクトの取得
        MenuCommonConveyorNode current_range = m_main.DragConveyor.GetObjetIndexNode(idx);

        if (current_range == null)
        {
            return true;
        }

        if (m_main.MenuMode == DefMenuItemScript.Mode.Tidy)
        {
            if (m_main.TidyMode == DefMenuItemScript.TIDY_MODE.ITEM_SELECT)
            {

                GDSItemConfig.BaseInfo base_data = GameDataManager.ItemConfig.SearchAll(ItemInfo[idx].item_id);
                if (base_data == null)
                {
                    return true;
                }
                // Items whose config does not allow swapping cannot be picked up at all.
                if (MenuUtil.IsPossibleSwapItem(base_data) == false)
                {
                    return true;
                }
                // A slot without inventory data cannot be picked up, because the temporary icon
                // needs its stack_num and handle.
                if (ItemInfo[idx].m_inventory_data == null)
                {
                    return true;
                }

                MainMenuItemIcon icon = current_range.GetComponentInChildren<MainMenuItemIcon>();
                if (icon != null)
                {
                    SoundUtil.PlaySE("se_itm_pickup");

                    m_CurrentItemInfo = ItemInfo[idx];    
                    m_CurrentItemIndex = idx;

                    // 消されているはずだけど保険
                    if (m_main.TempTidyObject != null)
                    {
                        GameObject.DestroyImmediate(m_main.TempTidyObject.gameObject);
                        m_main.TempTidyObject = null;
                    }

                    GameObject frontPanel = m_main.FrontPanel.gameObject;
                    GameObject temp = MenuLayoutParts.CreateChild("TempTidy", frontPanel, frontPanel.layer);
                    temp.transform.localPosition = Vector3.zero;

                    // The temporary copy shows the same stack count, over flag and handle as the
                    // pressed item.
                    MainMenuItemIcon temp_icon = m_main.CreateIcon(temp, base_data, (int)ItemInfo[idx].m_inventory_data.stack_num, ItemInfo[idx].over, ItemInfo[idx].m_inventory_data.handle);
                    SetIconMenuItemInfo(temp_icon, ItemInfo[idx]);
                    SetPickupAnimation(temp_icon, true);
                    m_main.TempTidyObject = temp_icon;

                    m_main.TempTidyObject.transform.localScale = Vector3.one;

                    // PickupPos is the offset from the icon origin to the touch point. For
                    // example, with the node at (100,-200), the conveyor at (0,50) and a touch at
                    // (130,-140), the icon goes to (100,-150) and PickupPos is (30,10).
                    // MoveTempTidyObject subtracts it so the drop follows the icon, not the
                    // finger.
                    Vector2 mousePos = m_main.CalcTouchPos();

                    // Node position plus conveyor offset puts the copy exactly over the pressed
                    // slot; z is fixed at -50.
                    m_main.TempTidyObject.transform.localPosition = new Vector3(
                        current_range.gameObject.transform.localPosition.x + m_main.DragConveyor.transform.localPosition.x
                        , current_range.gameObject.transform.localPosition.y + m_main.DragConveyor.transform.localPosition.y
                        , -50f
                        );

                    // クリックした時の座標を記録しておいて、テンポラリの移動でも使用する
                    m_main.PickupPos = new Vector2(
                        mousePos.x - (current_range.gameObject.transform.localPosition.x + m_main.DragConveyor.transform.localPosition.x)
                        , mousePos.y - (current_range.gameObject.transform.localPosition.y + m_main.DragConveyor.transform.localPosition.y)
                        );

                    m_main.m_FollowRate = 0;

                    // 移動開始したので移動開始タイマー開始
                    m_main.ResetTempTidyKeepTime();

                    // 移動ターン開始に移動したのでremoveしない
                    m_ReserveIgnoreClick = true;

                    // Temp Objectアイテムを取得したのでTempTidyにする
                    m_main.SetTidyMode(DefMenuItemScript.TIDY_MODE.UNIT);
                }
            }
            return true;
        }
        return true;
    }

    /// <summary>
    /// In ShopBuy mode, sets IsDragging on every ShopSaleIcon found under the conveyor nodes; other
    /// modes do nothing. Always returns true.
    /// </summary>
    private bool EventOnDragAction(Vector2 _delta)
    {
        if (m_main.MenuMode == DefMenuItemScript.Mode.ShopBuy)
        {
            MenuCommonConveyorNode[] nodes = m_main.DragConveyor.GetComponentsInChildren<MenuCommonConveyorNode>();
            for (int no = 0; no < nodes.Length; ++no)
            {
                ShopSaleIcon shop_icon = nodes[no].GetComponentInChildren<ShopSaleIcon>();
                if (shop_icon == null) continue;

                shop_icon.IsDragging = true;
            }
        }
        return true;
    }


    /// <summary>
    /// Drag on item idx, with the same exclusion checks as a click. The reserve flag is cleared
    /// first and set again only inside a successful PickupTidyItem, so after this call it is true
    /// only if this drag actually picked something up.
    /// </summary>
    private bool EventOnDrag(Vector2 _delta, int idx)
    {
        if (MenuCommonButton.IsExcludeClickFlag())
        {
            return true;
        }

        if (m_main.IsConveyorEventSleep() == true)
        {
            return true;
        }

        // ドラッグが発生してカードを掴んだのでドラッグイベントの場合はクリックイベントをスルー
        m_ReserveIgnoreClick = false;

        PickupTidyItem(idx);

        return true;
    }


    /// <summary>
    /// No-op hook reached from EventOnPress for both press and release.
    /// </summary>
    private bool EventOnPressItem(bool _is_press, int idx)
    {
        return true;
    }

    //----------------------------------------
    // ユニット演出
    //----------------------------------------
    public IEnumerator PlayUnit(MenuItemIconLoop.MENU_ITEM_INFO _dest, MenuItemIconLoop.MENU_ITEM_INFO _src)
    {
        // Passes the target and dragged handles plus uint.MaxValue to
        // MenuGameDataUtil.UnitItemCoroutine through a MenuNetBehaviour, then polls CheckBusy once
        // per frame.
        MenuNetBehaviour api_result = new MenuNetBehaviour(m_main.gameObject);

        api_result.Run(MenuGameDataUtil.UnitItemCoroutine(_dest.m_inventory_data.handle, _src.m_inventory_data.handle, uint.MaxValue));

        // The error state is not read here; the flow goes on to mark order dirty and rebuild
        // either way.
        while (api_result.CheckBusy() != false)
        {
            yield return null;
            continue;
        }

        // 処理中にサブ画面とかに遷移して戻って操作再開すると、元アイテムが存在しないので座標解決に失敗する。
        // エラーでもシステムメニューに戻った段階でサーバに更新物投げるので必要。
        m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;

        // Rebuilds the conveyor from the updated inventory so the merged stack appears in its new
        // state.
        m_main.RebuildCall(true);

        // 操作可能に変更
        m_main.SetTidyMode(DefMenuItemScript.TIDY_MODE.ITEM_SELECT);
    }

    /// <summary>
    /// Unlike RunMove, RunSwap and RunMoveCancel, this one does not call DisableUIControl, and
    /// PlayUnit does not call EnableUIControl.
    /// </summary>
    private void RunUnit(MenuItemIconLoop.MENU_ITEM_INFO _dest, MenuItemIconLoop.MENU_ITEM_INFO _src)
    {
        // カード操作不能に変更
        m_main.SetTidyMode(DefMenuItemScript.TIDY_MODE.MOVE);

        m_main.StartCoroutine(PlayUnit(_dest, _src));
    }

    //----------------------------------------
    // 移動演出
    //----------------------------------------
    public IEnumerator PlayMove(MenuItemIconLoop.MENU_ITEM_INFO _info, int _object_index, short _order_index, Vector3 _tempTidyPosition)
    {
        // Plays the flight animation first, then sends the move for the item's handle with the new
        // order value. It ends by re-enabling UI control, pairing with the DisableUIControl in
        // RunMove.
        yield return m_main.StartCoroutine(PlayMoveAnimation(_info, _object_index, _tempTidyPosition));

        MenuNetBehaviour api_result = new MenuNetBehaviour(m_main.gameObject);

        api_result.Run(MenuGameDataUtil.MoveItemCoroutine(_info.m_inventory_data.handle, _order_index));

        while (api_result.CheckBusy() != false)
        {
            yield return null;
            continue;
        }

        // 処理中にサブ画面とかに遷移して戻って操作再開すると、元アイテムが存在しないので座標解決に失敗する。
        // エラーでもシステムメニューに戻った段階でサーバに更新物投げるので必要。
        m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;

        m_main.RebuildCall(true);

        // 操作可能に変更
        m_main.SetTidyMode(DefMenuItemScript.TIDY_MODE.ITEM_SELECT);

        GameManager.EnableUIControl();

        yield break;
    }

    /// <summary>
    /// Locks UI input and tidy mode before the coroutine starts, so no new pick-up can begin while
    /// the move is animating or the request is pending.
    /// </summary>
    private void RunMove(MenuItemIconLoop.MENU_ITEM_INFO _info, int _object_index, short _order_index, Vector3 _tempTidyPosition)
    {
        GameManager.DisableUIControl();

        // カード操作不能に変更
        m_main.SetTidyMode(DefMenuItemScript.TIDY_MODE.MOVE);

        if (IsCurrentTidyAnimationState() == true)
        {
            SetCurrentTidyAnimationItemList(true);
        }

        m_main.StartCoroutine(PlayMove(_info, _object_index, _order_index, _tempTidyPosition));
    }

    //----------------------------------------
    // 移動キャンセル演出
    //----------------------------------------
    public IEnumerator PlayMoveCancelAnimation(MenuItemIconLoop.MENU_ITEM_INFO _info, int _object_index, Vector3 _tempTidyPosition)
    {
        // Recreates the dragged icon at the drop point and tweens it for 0.1 s back to the grid
        // position of its own slot, then destroys it. If the config or inventory data is missing
        // it ends at once, and PlayMoveCancel still rebuilds.
        GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(_info.item_id);
        if (base_info == null || _info.m_inventory_data == null)
        {
            yield break;
        }

        GameObject gameObject = m_main.DragConveyor.gameObject;
        GameObject temp_obj = MenuLayoutParts.CreateChild("Temp", gameObject, gameObject.layer);
        temp_obj.transform.localPosition = Vector3.zero;

        MainMenuItemIcon temp_icon = m_main.CreateIcon(temp_obj, base_info, (int)_info.m_inventory_data.stack_num, _info.over, _info.m_inventory_data.handle);
        SetIconMenuItemInfo(temp_icon, _info);

        // _tempTidyPosition holds node plus conveyor offset; subtracting the conveyor offset
        // returns it to conveyor-local space. For example, (100,-150) with the conveyor at (0,50)
        // gives (100,-200).
        temp_obj.transform.localPosition = _tempTidyPosition - m_main.DragConveyor.transform.localPosition;

        // 移動位置
        Vector3 targetPosition = GetObjectIndexPosition(_object_index);

        TweenPosition tween_pos = temp_obj.AddComponent<TweenPosition>();
        bool is_anime = false;

        if (tween_pos != null)
        {
            tween_pos.enabled = true;
            tween_pos.from = new Vector3(temp_obj.transform.localPosition.x, temp_obj.transform.localPosition.y, -1.0f);
            tween_pos.to = new Vector3(targetPosition.x, targetPosition.y, -1.0f);
            tween_pos.duration = 0.1f;

            is_anime = true;
            // The lambda captures is_anime, so the loop below waits until the tween reports
            // finished. If AddComponent returned null, is_anime stays false and the loop is
            // skipped.
            tween_pos.onFinished = (UITweener x) => { is_anime = false; };
            tween_pos.Reset();
            tween_pos.Play(true);
        }

        while (is_anime == true)
        {
            yield return null;
            continue;
        }

        // 最後に移動する
        yield return null;

        // DestroyImmediate removes the copy before the caller's RebuildCall runs in the same
        // frame.
        GameObject.DestroyImmediate(temp_obj);

        yield break;
    }

    /// <summary>
    /// Cancel path: returns the icon visually, then marks order dirty, rebuilds and restores
    /// ITEM_SELECT and UI control; no server call is made.
    /// </summary>
    public IEnumerator PlayMoveCancel(MenuItemIconLoop.MENU_ITEM_INFO _info, int _object_index, Vector3 _tempTidyPosition)
    {
        yield return m_main.StartCoroutine(PlayMoveCancelAnimation(_info, _object_index, _tempTidyPosition));

        // 処理中にサブ画面とかに遷移して戻って操作再開すると、元アイテムが存在しないので座標解決に失敗する。
        // エラーでもシステムメニューに戻った段階でサーバに更新物投げるので必要。
        m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;

        m_main.RebuildCall(true);

        // 操作可能に変更
        m_main.SetTidyMode(DefMenuItemScript.TIDY_MODE.ITEM_SELECT);

        GameManager.EnableUIControl();

        yield break;
    }

    /// <summary>
    /// Mirrors RunMove: input is locked until PlayMoveCancel re-enables it.
    /// </summary>
    private void RunMoveCancel(MenuItemIconLoop.MENU_ITEM_INFO _info, int _object_index, Vector3 _tempTidyPosition)
    {
        GameManager.DisableUIControl();

        // カード操作不能に変更
        m_main.SetTidyMode(DefMenuItemScript.TIDY_MODE.MOVE);

        m_main.StartCoroutine(PlayMoveCancel(_info, _object_index, _tempTidyPosition));
    }


    //----------------------------------------
    // 上位アイテムに飲み込まれて消滅する演出
    //----------------------------------------
    public IEnumerator PlayMoveAnimation(MenuItemIconLoop.MENU_ITEM_INFO _info, int _object_index, Vector3 _tempTidyPosition)
    {
        // Flies a copy of the dragged icon for 0.25 s from the drop point to the last slot with
        // the same category and over flag, while squeezing it horizontally. The real reordering
        // happens afterwards in PlayMove.
        GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(_info.item_id);
        if (base_info == null || _info.m_inventory_data == null)
        {
            yield break;
        }

        GameObject gameObject = m_main.DragConveyor.gameObject;
        GameObject temp_obj = MenuLayoutParts.CreateChild("Temp", gameObject, gameObject.layer);
        temp_obj.transform.localPosition = Vector3.zero;

        MainMenuItemIcon temp_icon = m_main.CreateIcon(temp_obj, base_info, (int)_info.m_inventory_data.stack_num, _info.over, _info.m_inventory_data.handle);
        SetIconMenuItemInfo(temp_icon, _info);

        Vector3 temp_obj_pos = _tempTidyPosition - m_main.DragConveyor.transform.localPosition;
        temp_obj.transform.localPosition = new Vector3(temp_obj_pos.x, temp_obj_pos.y, -1.0f);

        // GetCategoryLastObjectIndex returns 0 when nothing matches, so the icon would fly to slot
        // 0.
        Vector3 lastCategoryPosition = GetObjectIndexPosition(GetCategoryLastObjectIndex((GDSItemConfig.CATEGORY)base_info.item_ctgy, _info.over));

        TweenPosition tween_pos = temp_obj.AddComponent<TweenPosition>();
        bool is_anime = false;

        if (tween_pos != null)
        {
            tween_pos.enabled = true;
            tween_pos.from = temp_obj.transform.localPosition;
            tween_pos.to = lastCategoryPosition;
            tween_pos.duration = 0.25f;

            is_anime = true;
            tween_pos.onFinished = (UITweener x) => { is_anime = false; };
            tween_pos.Reset();
            tween_pos.Play(true);
        }

        TweenScale tween_scale = temp_icon.NullObject.AddComponent<TweenScale>();
        if (tween_scale != null)
        {
            tween_scale.enabled = true;
            // The curve is reshaped only when it has at least two keys. Key 1 is removed, then
            // keys at half duration (value 0.6) and full duration (0.1) are added. The key times
            // use tween_scale.duration as it stands before the 0.25 set below.
            if (tween_scale.animationCurve.keys.Length >= 2)
            {
                tween_scale.animationCurve.RemoveKey(1);
                Keyframe key = new Keyframe();
                key.time = tween_scale.duration / 2;
                key.value = 0.6f;
                tween_scale.animationCurve.AddKey(key);
                key.time = tween_scale.duration;
                key.value = 0.1f;
                tween_scale.animationCurve.AddKey(key);
            }
            tween_scale.from = Vector3.one;
            // Only x goes to 0; y and z stay 1, so the icon narrows rather than shrinks evenly.
            tween_scale.to = new Vector3(0f, 1f, 1f);
            tween_scale.duration = 0.25f;

            // 小さくなる感じを見せて消す
            tween_scale.Reset();
            tween_scale.Play(true);
        }


        // Only the position tween is awaited; the scale tween has the same 0.25 s duration.
        while (is_anime == true)
        {
            yield return null;
            continue;
        }

        // 最後に移動する
        yield return null;

        GameObject.DestroyImmediate(temp_obj);

        yield break;
    }


    //----------------------------------------
    // スワップ演出
    //----------------------------------------
    public IEnumerator PlaySwapAnimation(MenuItemIconLoop.MENU_ITEM_INFO _dest_info, MenuItemIconLoop.MENU_ITEM_INFO _src_info, int _dest_object_index, int _src_object_index)
    {
        // Two temporary copies start at the grid positions of both slots and tween past each other
        // for 0.25 s, while the real icons in both nodes are hidden. If either config or inventory
        // data is missing, nothing is shown. This method does not reactivate the hidden icons;
        // PlaySwap follows with RebuildCall.
        GDSItemConfig.BaseInfo dest_base_info = GameDataManager.ItemConfig.SearchAll(_dest_info.item_id);
        GDSItemConfig.BaseInfo src_base_info = GameDataManager.ItemConfig.SearchAll(_src_info.item_id);
        if (dest_base_info == null || src_base_info == null
            || _dest_info.m_inventory_data == null || _src_info.m_inventory_data == null)
        {
            yield break;
        }

        GameObject gameObject = m_main.DragConveyor.gameObject;

        GameObject dest_temp_obj = MenuLayoutParts.CreateChild("DestTemp", gameObject, gameObject.layer);
        dest_temp_obj.transform.localPosition = Vector3.zero;
        MainMenuItemIcon dest_temp_icon = m_main.CreateIcon(dest_temp_obj, dest_base_info, (int)_dest_info.m_inventory_data.stack_num, _dest_info.over, _dest_info.m_inventory_data.handle);
        SetIconMenuItemInfo(dest_temp_icon, _dest_info);

        GameObject src_temp_obj = MenuLayoutParts.CreateChild("SrcTemp", gameObject, gameObject.layer);
        src_temp_obj.transform.localPosition = Vector3.zero;
        MainMenuItemIcon src_temp_icon = m_main.CreateIcon(src_temp_obj, src_base_info, (int)_src_info.m_inventory_data.stack_num, _src_info.over, _src_info.m_inventory_data.handle);
        SetIconMenuItemInfo(src_temp_icon, _src_info);

        // 初期位置
        dest_temp_obj.transform.localPosition = GetObjectIndexPosition(_dest_object_index);
        src_temp_obj.transform.localPosition = GetObjectIndexPosition(_src_object_index);

        // 埋め込まれている方を非表示にする
        MenuCommonConveyorNode dest_node = m_main.DragConveyor.GetObjetIndexNode(_dest_object_index);
        if (dest_node != null)
        {
            MainMenuItemIcon dest_node_icon = dest_node.GetComponentInChildren<MainMenuItemIcon>();
            if (dest_node_icon != null) dest_node_icon.gameObject.SetActive(false);
        }

        MenuCommonConveyorNode src_node = m_main.DragConveyor.GetObjetIndexNode(_src_object_index);
        if (src_node != null)
        {
            MainMenuItemIcon src_node_icon = src_node.GetComponentInChildren<MainMenuItemIcon>();
            if (src_node_icon != null) src_node_icon.gameObject.SetActive(false);
        }

        TweenPosition src_tween_pos = src_temp_obj.AddComponent<TweenPosition>();
        TweenPosition dest_tween_pos = dest_temp_obj.AddComponent<TweenPosition>();

        bool is_src_anime = false;
        bool is_dest_anime = false;

        if (src_tween_pos != null)
        {
            src_tween_pos.enabled = true;
            src_tween_pos.from = src_temp_obj.transform.localPosition;
            src_tween_pos.to = dest_temp_obj.transform.localPosition;
            src_tween_pos.duration = 0.25f;

            is_src_anime = true;
            src_tween_pos.onFinished = (UITweener x) => { is_src_anime = false; };
            src_tween_pos.Reset();
            src_tween_pos.Play(true);
        }

        if (dest_tween_pos != null)
        {
            dest_tween_pos.enabled = true;
            dest_tween_pos.from = dest_temp_obj.transform.localPosition;
            dest_tween_pos.to = src_temp_obj.transform.localPosition;
            dest_tween_pos.duration = 0.25f;

            is_dest_anime = true;
            dest_tween_pos.onFinished = (UITweener x) => { is_dest_anime = false; };
            dest_tween_pos.Reset();
            dest_tween_pos.Play(true);
        }

        // The two loops run one after the other; with equal durations the second usually exits at
        // once.
        while (is_src_anime == true)
        {
            yield return null;
            continue;
        }

        while (is_dest_anime == true)
        {
            yield return null;
            continue;
        }

        // 最後に移動する
        yield return null;

        // Destroy removes the copies at the end of the frame, unlike the DestroyImmediate used by
        // the other animations.
        GameObject.Destroy(src_temp_obj);
        GameObject.Destroy(dest_temp_obj);

        yield break;
    }

    //----------------------------------------
    // 移動位置計算
    //----------------------------------------
    private int GetObjectIndexSeparatorCount(int _objectIndex)
    {
        // Counts separators placed at or before the index. With separators at 0 and 8, index 5
        // gives 1 and index 8 gives 2.
        int count = 0;
        for (int i = 0; i < m_separator_list.Count; ++i)
        {
            if (m_separator_list[i].ObjectIndex <= _objectIndex)
                ++count;
        }
        return count;
    }

    private int GetCategoryLastObjectIndex(GDSItemConfig.CATEGORY _item_ctgy, bool _over)
    {
        // Returns the last array index whose category and over flag match, or 0 if none do, which
        // cannot be told apart from a real match at slot 0.
        int object_index = 0;

        for (int i = 0; i < ItemInfo.Length; ++i)
        {
            if (_item_ctgy == GDSItemConfig.GetCategory(ItemInfo[i].item_id) && ItemInfo[i].over == _over)
            {
                object_index = i;
            }
        }
        return object_index;
    }

    private Vector3 GetObjectIndexPosition(int _objectIndex)
    {
        // Grid position of a slot. With an integer grid width of 4 and object size (100,120),
        // index 6 gives x = (6 % 4) * 100 = 200 and y = -(6 / 4) * 120 = -120. Then y is shifted
        // by the panel offset and by one separator height for each separator counted.
        float x = _objectIndex % m_main.DragConveyor.m_PanelGridX * m_main.DragConveyor.m_ObjectSize.x;
        float y = -(_objectIndex / m_main.DragConveyor.m_PanelGridX) * m_main.DragConveyor.m_ObjectSize.y;

        y += m_main.DragConveyor.m_PanelPosOnVirtualArea.y;
        y += (-GetObjectIndexSeparatorCount(_objectIndex) * m_main.DragConveyor.m_SeparatorSize.y);
        return new Vector3(x, y, -1.0f);
    }

    //----------------------------------------
    // スワップ
    //----------------------------------------
    public IEnumerator PlaySwap(MenuItemIconLoop.MENU_ITEM_INFO _dest_info, MenuItemIconLoop.MENU_ITEM_INFO _src_info, int _dest_object_index, int _src_object_index)
    {
        // Runs the swap animation, then awaits SwapItemCoroutine directly as a nested coroutine,
        // but only when both entries have inventory data. Cleanup and the rebuild run even when
        // the call is skipped.
        yield return m_main.StartCoroutine(PlaySwapAnimation(_dest_info, _src_info, _dest_object_index, _src_object_index));

        if (_dest_info.m_inventory_data != null && _src_info.m_inventory_data != null)
        {
            MenuNetBehaviour api_result = new MenuNetBehaviour(m_main.gameObject);

            yield return m_main.StartCoroutine(MenuGameDataUtil.SwapItemCoroutine(_dest_info.m_inventory_data.handle, _src_info.m_inventory_data.handle));

            while (api_result.CheckBusy() != false)
            {
                yield return null;
                continue;
            }
        }

        // 処理中にサブ画面とかに遷移して戻って操作再開すると、元アイテムが存在しないので座標解決に失敗する。
        // エラーでもシステムメニューに戻った段階でサーバに更新物投げるので必要。
        m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;

        m_main.RebuildCall(true);

        // 操作可能に変更
        m_main.SetTidyMode(DefMenuItemScript.TIDY_MODE.ITEM_SELECT);

        GameManager.EnableUIControl();

        yield break;
    }

    /// <summary>
    /// Locks input and tidy mode; PlaySwap unlocks both when it finishes.
    /// </summary>
    private void RunSwap(MenuItemIconLoop.MENU_ITEM_INFO _dest_info, MenuItemIconLoop.MENU_ITEM_INFO _src_info, int _dest_object_index, int _src_object_index)
    {
        GameManager.DisableUIControl();

        // カード操作不能に変更
        m_main.SetTidyMode(DefMenuItemScript.TIDY_MODE.MOVE);

        m_main.StartCoroutine(PlaySwap(_dest_info, _src_info, _dest_object_index, _src_object_index));
    }

    /// <summary>
    /// On press, records the slot and resets the hold timer and reserve flag, but only for an
    /// in-range slot with a node and item config. A release is ignored here; ResetPressInfo clears
    /// the state.
    /// </summary>
    private bool SetPressInfo(bool _press, int idx)
    {
        if (_press)
        {
            if (idx < 0 || idx >= ItemInfo.Length)
            {
                return true;
            }

            // ピックアップできるかどうかはドラッグ先のオブジェクトにより決められているのでまず対象オブジェクトの取得
            MenuCommonConveyorNode current_range = m_main.DragConveyor.GetObjetIndexNode(idx);
            if (current_range == null)
            {
                return true;
            }

            GDSItemConfig.BaseInfo base_data = GameDataManager.ItemConfig.SearchAll(ItemInfo[idx].item_id);
            if (base_data == null)
            {
                return true;
            }

            m_PressItemIndex = idx;
            m_PressItemKeepTime = 0;
            m_ReserveIgnoreClick = false;
        }
        return true;
    }

    /// <summary>
    /// -1 means no item is held; it is called on every release.
    /// </summary>
    private void ResetPressInfo()
    {
        m_PressItemIndex = -1;
        m_PressItemKeepTime = 0;
    }

    /// <summary>
    /// The exclusion checks apply only to presses, so a release is always recorded even while those
    /// flags are set.
    /// </summary>
    private bool EventOnPress(bool _is_press, int _index)
    {
        if (_is_press)
        {
            if (MenuCommonButton.IsExcludeClickFlag())
            {
                return true;
            }

            if (m_main.IsConveyorEventSleep() == true)
            {
                return true;
            }
        }

        SetPressInfo(_is_press, _index);

        EventOnPressItem(_is_press, _index);
        return true;
    }

    //---------------------------------------------
    // TempTindyObjectの座標を現在のドラッグ位置に移動させる
    //---------------------------------------------
    public void MoveTempTidyObject()
    {
        // Resolves the drop. tempPos is the icon origin in conveyor space: mouse minus conveyor
        // offset minus PickupPos. With the mouse at (330,-140), the conveyor at (0,50) and
        // PickupPos (30,10), that gives (300,-200).
        Vector2 mousePos = m_main.CalcMousePos();
        Vector2 tempPos = mousePos - new Vector2(m_main.DragConveyor.transform.localPosition.x, m_main.DragConveyor.transform.localPosition.y) - m_main.PickupPos;

        // Gathers every node that overlaps an object-sized rectangle at tempPos.
        List<MenuCommonConveyorNode> node_list = m_main.DragConveyor.SearchRectNodeList(tempPos.x, tempPos.y, m_main.DragConveyor.m_ObjectSize.x, m_main.DragConveyor.m_ObjectSize.y);

        MenuCommonConveyorNode current_range = null;
        bool is_border = false;
        if (node_list.Count > 0)
        {
            // is_border marks a drop between two neighbouring slots, when the first two hits have
            // consecutive indices.
            if (node_list.Count >= 2 && node_list[0].ObjectIndex + 1 == node_list[1].ObjectIndex)
            {
                is_border = true;
            }
            // current_range is replaced below by the best-overlap node; if every hit is an align
            // entry, it ends up null.
            current_range = node_list[0];
        }

        MenuCommonConveyorNode temp_current_range = null;
        float temp_per = -1;
        for (int i = 0; i < node_list.Count; ++i)
        {
            // Align entries can never be drop targets.
            if (node_list[i].ObjectIndex >= 0 && node_list[i].ObjectIndex < ItemInfo.Length)
            {
                if (ItemInfo[node_list[i].ObjectIndex].align == true)
                {
                    continue;
                }
            }

            // より占有率の高いオブジェクトに移動見たいに受け渡す。占有率が同じ場合は最初のオブジェクトが使用される。

            float x, y;
            // The overlap on each axis is the object size minus the distance between the two
            // origins. For size 100 with the node at x 250 and tempPos.x 300, x = 250 + 100 - 300
            // = 50. The product is the overlap area; the largest wins, and ties keep the earlier
            // node.
            if (tempPos.x > node_list[i].transform.localPosition.x)
            {
                x = node_list[i].transform.localPosition.x + m_main.DragConveyor.m_ObjectSize.x - tempPos.x;
            }
            else
            {
                x = tempPos.x + m_main.DragConveyor.m_ObjectSize.x - node_list[i].transform.localPosition.x;
            }

            if (tempPos.y > node_list[i].transform.localPosition.y)
            {
                y = node_list[i].transform.localPosition.y + m_main.DragConveyor.m_ObjectSize.y - tempPos.y;
            }
            else
            {
                y = tempPos.y + m_main.DragConveyor.m_ObjectSize.y - node_list[i].transform.localPosition.y;
            }

            float one_per = x * y;
            if (temp_per < 0 || one_per > temp_per)
            {
                temp_per = one_per;
                temp_current_range = node_list[i];
            }
        }
        current_range = temp_current_range;

        // The position is saved before the copy is destroyed; move and cancel animations start
        // from it.
        Vector3 tempTidyPosition = m_main.TempTidyObject.transform.localPosition;

        // TempTidyObjectを削除
        if (m_main.TempTidyObject != null)
        {
            GameObject.DestroyImmediate(m_main.TempTidyObject.gameObject);
            m_main.TempTidyObject = null;
        }

        // m_CurrentItemIndex was set by PickupTidyItem when the drag began.
        GDSItemConfig.BaseInfo current_base_data = GameDataManager.ItemConfig.SearchAll(ItemInfo[m_CurrentItemIndex].item_id);
        if (current_base_data == null)
        {
            // 予期しないケースなので、選択状態に強制復帰。
            m_main.SetTidyMode(DefMenuItemScript.TIDY_MODE.ITEM_SELECT);
            return;
        }

        // ユニット判定
        if (current_range != null)
        {
            if (current_range.ObjectIndex >= 0 && current_range.ObjectIndex < ItemInfo.Length)
            {
                int currentRangeObjectIndex = current_range.ObjectIndex;

                GDSItemConfig.BaseInfo currentRange_base_data = GameDataManager.ItemConfig.SearchAll(ItemInfo[currentRangeObjectIndex].item_id);
                // Stacking needs a different slot, the same item_id, a stack_group above 1 and
                // inventory data on both sides. The target slot is the destination and the dragged
                // item the source.
                if (current_base_data != null
                    && ItemInfo[m_CurrentItemIndex].m_inventory_data != null
                    && currentRange_base_data != null
                    && ItemInfo[currentRangeObjectIndex].m_inventory_data != null
                    && m_CurrentItemIndex != currentRangeObjectIndex
                    && current_base_data.item_id == currentRange_base_data.item_id
                    && current_base_data.stack_group > 1
                    )
                {
                    SoundUtil.PlaySE("se_itm_unit");
                    // ユニットを実行してそれが終了すると、元のオブジェクトの位置にカードが戻る。
                    RunUnit(ItemInfo[currentRangeObjectIndex], ItemInfo[m_CurrentItemIndex]);
                    return;
                }
            }
        }

        // 新しい順序値を割り当てる
        short list_index = -1;
        // A swap target needs the same category and the same over flag, and the two may not both
        // be over. Here list_index holds an ItemInfo array index.
        if (current_range != null)
        {
            if (current_range.ObjectIndex >= 0 && current_range.ObjectIndex < ItemInfo.Length)
            {
                int currentRangeObjectIndex = current_range.ObjectIndex;

                if (ItemInfo[currentRangeObjectIndex].m_inventory_data != null)
                {
                    GDSItemConfig.BaseInfo currentRange_base_data = GameDataManager.ItemConfig.SearchAll(ItemInfo[currentRangeObjectIndex].item_id);

                    // カテゴリーが同じ
                    if (current_base_data.item_ctgy == currentRange_base_data.item_ctgy)
                    {
                        // over状態も同じ
                        if (ItemInfo[m_CurrentItemIndex].over == ItemInfo[currentRangeObjectIndex].over)
                        {
                            if (ItemInfo[m_CurrentItemIndex].over == false
                                || ItemInfo[currentRangeObjectIndex].over == false
                                )
                            {
                                list_index = (short)currentRangeObjectIndex;
                            }
                        }
                    }
                }
            }
        }

        bool is_move_operation = false;

        // list_index を持っていないので、コンベヤーアイテムのカテゴリー末尾位置を取得する
        if (list_index == -1)
        {
            // No swap target, so the list is scanned from the end for the last usable item of the
            // same category and over state. Its order_index becomes list_index, and the drop is
            // treated as a move. Because the over flags must already match, a dragged item that is
            // over never finds a move target.
            for (int i = ItemInfo.Length - 1; i >= 0; --i)
            {
                if (ItemInfo[i].align == true)
                {
                    continue;
                }

                if (ItemInfo[i].m_inventory_data == null)
                {
                    continue;
                }

                GDSItemConfig.BaseInfo data = GameDataManager.ItemConfig.SearchAll(ItemInfo[i].item_id);
                if (data == null)
                {
                    continue;
                }

                if (current_base_data.item_ctgy != data.item_ctgy || (ItemInfo[m_CurrentItemIndex].over != ItemInfo[i].over))
                {
                    continue;
                }

                // 両方over状態ならスキップ
                if (ItemInfo[m_CurrentItemIndex].over == true && ItemInfo[i].over == true)
                {
                    continue;
                }

                list_index = (short)ItemInfo[i].order_index;

                is_move_operation = true;

                break;
            }
        }

        // 先頭を挿入しようとした場合と、同じ場所に挿入しようとした場合は、移動キャンセル
        if (ItemInfo[m_CurrentItemIndex].m_inventory_data != null
            && is_border == false
            && ItemInfo[m_CurrentItemIndex].m_inventory_data.order_index == list_index)
        {
            // Dropping onto the value the item already holds is turned into a cancel.
            list_index = -1;
        }
        if (ItemInfo[m_CurrentItemIndex].m_inventory_data != null
            && ItemInfo[m_CurrentItemIndex].m_inventory_data.order_index == list_index)
        {
            list_index = -1;
        }

        // Move when the category scan found the value, swap when a direct target was found, and
        // cancel otherwise; each plays its own sound first.
        if (list_index != -1)
        {
            if (is_move_operation == true)
            {
                SoundUtil.PlaySE("se_itm_move");

                RunMove(ItemInfo[m_CurrentItemIndex], m_CurrentItemIndex, list_index, tempTidyPosition);
            }
            else
            {
                SoundUtil.PlaySE("se_itm_swap");

                RunSwap(ItemInfo[m_CurrentItemIndex], ItemInfo[list_index], m_CurrentItemIndex, list_index);
            }
        }
        else
        {
            SoundUtil.PlaySE("se_itm_move_cancel");

            RunMoveCancel(ItemInfo[m_CurrentItemIndex], m_CurrentItemIndex, tempTidyPosition);
        }
    }


    /// <summary>
    /// Clears the held slot. While a pick-up is active (UNIT), it passes the reserve flag to
    /// m_IgnoreClick, then resolves the drop through MoveTempTidyObject.
    /// </summary>
    public void DoOnReleasePressAction()
    {
        ResetPressInfo();

        if (m_main.MenuMode == DefMenuItemScript.Mode.Tidy && m_main.TidyMode == DefMenuItemScript.TIDY_MODE.UNIT)
        {
            m_IgnoreClick = m_ReserveIgnoreClick;
        }

        // 指を放した時に、もしテンポラリがあった場合は配置を行って、Tidyに復帰

        // テンポラリを掴んでいることを確認するためにTidyMode == TEMP をチェック
        if (m_main.MenuMode == DefMenuItemScript.Mode.Tidy && m_main.TidyMode == DefMenuItemScript.TIDY_MODE.UNIT)
        {
            // 配置できる物はやる
            MoveTempTidyObject();
        }
    }

    /// <summary>
    /// A press blocked by IsPreventConveyorEvent returns true. A release always returns false: it
    /// is handled now, or deferred through m_ReserveRelease while a page scroll is running (handle
    /// not -1).
    /// </summary>
    private bool EventOnPressAction(bool _is_press)
    {
        if (_is_press && IsPreventConveyorEvent())
        {
            return true;
        }

        if (_is_press == false)
        {
            if (m_main.m_ScrollPageChangeHandle != -1)
            {
                // ページ切り替え中なので、遅らせて呼び出してください。
                m_main.m_ReserveRelease = true;
            }
            else
            {
                DoOnReleasePressAction();
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// Both overloads end in OnBackEvent(true); the parameterless one passes null.
    /// </summary>
    private void OnWindowOutPress()
    {
        OnWindowOutPress(null);
    }

    private void OnWindowOutPress(MenuCommonButton.PressInfo _press)
    {
        OnBackEvent(true);
    }

    /// <summary>
    /// Uses m_CurrentItemInfo's handle with a null second argument. On success it marks order dirty
    /// and waits for CloseItemStatus. UseState returns to NONE whether or not the call failed.
    /// </summary>
    private IEnumerator DirectUseItem()
    {
        MenuNetBehaviour api_result = new MenuNetBehaviour(m_main.gameObject);

        api_result.Run(MenuGameDataUtil.UseItemCoroutine(m_CurrentItemInfo.m_inventory_data.handle, null));

        while (api_result.CheckBusy() != false)
        {
            yield return null;
            continue;
        }

        if (!api_result.IsError())
        {
            // 処理中にサブ画面とかに遷移して戻って操作再開すると、元アイテムが存在しないので座標解決に失敗する。
            // エラーでもシステムメニューに戻った段階でサーバに更新物投げるので必要。
            m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;

            yield return m_main.StartCoroutine(CloseItemStatus());
        }

        UseState = USE_STATE.NONE;
        yield break;
    }
}
