/*
 * Runs the hourly world-shuffle countdown on the field menu and places the field's content from
 * the server's shuffle data: item and gathering icons, monster nests, other players' figures and
 * the grand boss. UpdateWorldShuffleTime counts down to m_nextWorldShuffleTime and raises
 * m_shuffle_flg. ResetWorldShuffleFlg clears the cached layouts in m_item_icon_info and
 * m_player_pos_info and moves the deadline to the next full hour. CreateItemIconPoint and
 * CreateFieldPlayerPoint filter the map points, fill those caches only while they are empty, then
 * build GameObjects from them. The player pass skips points already in m_item_icon_info, so
 * running the item pass first keeps players off item points. Draws from the server seed
 * temporarily reseed UnityEngine.Random, so the same seed and candidate points give the same
 * layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// フィールドシーンクラス.
/// </summary>
public partial class FieldScript : MenuManagerBase
{
    /// <summary>
    /// 世界シャッフルの時間を更新する
    /// </summary>
    private void UpdateWorldShuffleTime()
    {
        // While the shuffle menu is hidden, nothing here runs: no countdown, no flashing.
        if (!m_FieldMenu.IsShowWorldShuffleMenu)
        {
            return;
        }
        // The shuffle countdown runs only once this local flag is set.
        if (!PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_IS_ENABLE_WORLD_SHUFFLE_PLAY, false))
        {
            return;
        }
        // There are two phases. While m_shuffle_flg is false the minutes are counted down. Once it
        // is set, the menu only flashes until ResetWorldShuffleFlg clears it.
        if (!m_shuffle_flg)
        {
            DateTime nowDateTime = DateTime.Now;
            bool isTimeCheck = false;
            // TimeSpan.Minutes is only the minute part, from 0 to 59. Adding one rounds the
            // display up. For example, 12 min 30 s left shows 13, and 40 s left shows 1.
            TimeSpan worldShuffleTime = m_nextWorldShuffleTime - nowDateTime;
            m_shuffle_time_cnt = worldShuffleTime.Minutes + 1;
            // Only a count of 1 or less needs a fix-up. A positive span with whole hours, such as
            // 1 h 0 min 20 s, has Minutes 0 and would show 1, so it is set to 60. Under a minute
            // left stays at 1. A span that is zero or negative, such as -5 min giving -4, becomes
            // 0.
            if (m_shuffle_time_cnt <= 1)
            {
                if (worldShuffleTime.Ticks > 0)
                {
                    if (worldShuffleTime.Hours > 0)
                    {
                        m_shuffle_time_cnt = 60;
                    }
                }
                else
                {
                    m_shuffle_time_cnt = 0;
                }
            }
            isTimeCheck = m_shuffle_time_cnt <= 0;
            // && binds tighter than ||. So this fires when time is up and no reset has happened
            // this minute, or whenever the debug force flag is set. The debug flag is consumed
            // here so it triggers once.
            if(isTimeCheck && !m_reset_shuffle_flg || DebugParam.IsForceWorldShuffle)
            {
                m_shuffle_flg = true;
                m_shuffle_time_cnt = 0;
                DebugParam.IsForceWorldShuffle = false;

                // The deadline that just passed is stored as the previous shuffle time before the
                // next one is set.
                PlayDataManager.PlayerData.PrevWorldShuffleTime = m_nextWorldShuffleTime;
            }
            else if(nowDateTime.Minute != 0 && m_reset_shuffle_flg)
            {
                m_reset_shuffle_flg = false;
            }
            // The count is pushed to the menu on every call in the counting phase, including 0 on
            // the call that triggers.
            m_FieldMenu.SetTimeWorldShuffle(m_shuffle_time_cnt);
        }
        else
        {
            // Once triggered, the menu only flashes; the count is no longer recomputed.
            m_FieldMenu.UpdateFlushWorldShuffle();
        }
    }
    /// <summary>
    /// 世界シャッフルのフラグをリセットして、時間を再設定する
    /// </summary>
    private void ResetWorldShuffleFlg()
    {
        Debug.Log("World Shuffle!!!!");
        // Emptying both caches makes the next CreateItemIconPoint and CreateFieldPlayerPoint draw
        // again from the network data, since each draws only when its cache is empty.
        m_item_icon_info.Clear();
        m_player_pos_info.Clear();
        m_shuffle_flg = false;
        m_reset_shuffle_flg = true;
        // The display resets to a full 60 minutes before the next update recomputes it.
        m_shuffle_time_cnt = 60;
        DateTime now = DateTime.Now;
        // The time is cut down to the start of the current hour, then one hour is added. For
        // example, 14:37:12 gives 15:00:00.
        m_nextWorldShuffleTime = new DateTime(now.Year,now.Month,now.Day,now.Hour,0,0).AddHours(1);
        Debug.Log("[Next World Shuffle Time]" + m_nextWorldShuffleTime);
    }
    /// <summary>
    /// アイテムアイコンポイントを作成
    /// </summary>
    private void CreateItemIconPoint()
    {
        //..............................................
        // 破棄
        //..............................................
        if (m_MapItemObjectNull != null && m_field_item_icons != null)
        {
            // Old icons are torn down only when both the parent and the array exist. DeleteIcon
            // runs before DestroyImmediate so the icon can release what it holds while still
            // alive.
            Debug.Log("Field Item Icon Delete !!! : num = " + m_field_item_icons.Length);

            for (int i = 0 ; i < m_field_item_icons.Length ; i++)
            {
                if (m_field_item_icons[i] != null)
                {
                    m_field_item_icons[i].DeleteIcon();
                    GameObject.DestroyImmediate(m_field_item_icons[i].gameObject);
                }
            }
            // Clearing the array means a later failure to rebuild leaves no stale references.
            m_field_item_icons = null;
        }
        //..............................................
        // リストをランダムに入れ替え
        // ※乱数を元に戻しておく
        //..............................................
        //  リストにランダムでアイテム位置をセットする
        //..............................................
        int nSeed = UnityEngine.Random.seed;
        // The global Random seed is saved before these lists are built and put back after the lot,
        // because the lot reseeds Random with the server seed.
        List<GDSMapPoint.Point> item_point_list = new List<GDSMapPoint.Point>();
        List<GDSMapPoint.Point> monster_nest_point_list = new List<GDSMapPoint.Point>();
        // A point qualifies only if it has a config entry, is not locked, and holds no fixed field
        // object. item_placement points go only to the item list. Other points become nest
        // candidates only if they are not is_place, have no lock bit CRC and are not grand boss
        // placements.
        foreach (GDSMapPoint.Point p in m_map_point.PointList)
        {
            GDSFieldConfig.Point now_point = m_field_config.SearchPoint(p.m_name);
            if (now_point == null)
            {
                continue;
            }

            if (now_point.IsLock() )
            {
                continue;
            }
            bool is_obj_place = true;
            foreach (GDSFieldConfig.FieldObject obj in GameDataManager.FieldConfig.ObjectList)
            {
                if (obj.point_name == p.m_name)
                {
                    is_obj_place = false;
                    break;
                }
            }
            if(!is_obj_place)
            {
                continue;
            }
            // The continue keeps an item point out of the nest list, so the two candidate sets
            // never overlap.
            if(now_point.item_placement)
            {
                item_point_list.Add(p);
                continue;
            }
            if (!now_point.is_place && now_point.SearchLockLocalBitCRC() == 0 && !now_point.grand_boss_placement)
            {
                monster_nest_point_list.Add(p);
            }
        }
        // Drawing only into an empty cache makes repeated calls rebuild the same layout until
        // ResetWorldShuffleFlg clears it.
        if (m_item_icon_info.Count <= 0)
        {
            LotIconPointForRequestNetwork(item_point_list.ToArray(), monster_nest_point_list.ToArray());
        }
        // Restoring the saved seed keeps the server seed from changing later random draws
        // elsewhere in the game.
        UnityEngine.Random.seed = nSeed;

        //..............................................
        // ポイント情報からアイテムアイコン作成
        //..............................................
        foreach (int hash in m_item_icon_info.Keys)
        {
            // Entries with m_get_flg false (objects already encountered) get no icon. They still
            // stay in the cache, so the player pass treats their points as taken.
            ItemIconPointInfo p = m_item_icon_info[hash];
            if (!p.m_get_flg)
            {
                continue;
            }
           // m_icon_type is cast straight to FieldItemIcon.ItemType. The lot methods store 0 for
           // treasure, 1 for gathering, 5 for nest and 6 for the other kinds.
           CreateItemIcon(m_MapItemObjectNull, p.m_name, p.m_pos, (FieldItemIcon.ItemType)p.m_icon_type, p.m_param, p.m_item_table);
        }
        //..............................................
        //  まとめる
        //..............................................
        if (m_MapItemObjectNull != null)
        {
            // Every FieldItemIcon under the parent is collected. Each is keyed by its GameObject
            // name, which CreateItemIcon sets to the point name. Dictionary.Add throws if two
            // icons share a name.
            m_field_item_icons = m_MapItemObjectNull.GetComponentsInChildren<FieldItemIcon>();
            if (m_field_item_icons != null)
            {
                m_item_hash_list = new Dictionary<string, FieldItemIcon>();
                foreach (FieldItemIcon e in m_field_item_icons)
                {
                    m_item_hash_list.Add(e.name, e);
                }
            }
        }
    }
    /// <summary>
    /// 通信結果を使ってアイコンを置く
    /// </summary>
    /// <param name="_item_point"></param>
    /// <param name="_monster_nest_point"></param>
    private void LotIconPointForRequestNetwork(GDSMapPoint.Point[] _item_point, GDSMapPoint.Point[] _monster_nest_point)
    {
        // When the shuffle data is unavailable, no entries are added. The cache stays empty, so
        // the next CreateItemIconPoint tries again.
        if (!PlayDataManager.PlayerData.WorldShuffleInfo.IsAvailable)
        {
            Debug.LogError("World Shuffle DisAvailable!!!!");
            return;
        }

        List<GDSMapPoint.Point> used_point_list = new List<GDSMapPoint.Point>();
        // int.Parse throws if the server seed is not a decimal integer. Every Random call below
        // advances this seeded sequence, so both the order of the objects and the candidate arrays
        // shape the result.
        UnityEngine.Random.seed = int.Parse(PlayDataManager.PlayerData.WorldShuffleInfo.seed);
        // These counters let at most three treasures and three gathering objects take item points.
        // Surplus objects go to nest points instead.
        int pickingItemNum = 0;
        int itemGatheringNum = 0;
        foreach (Net.ApiCommonData.WorldShuffleObjectInfo info in PlayDataManager.PlayerData.WorldShuffleInfo.objects)
        {
            // Hero and grand boss objects are placed by LotPlayerPointForRequestNetwork and
            // CreateGrandBossPoint.
            if (info.type == Net.ApiCommonData.WorldShuffleObjectType.Hero || info.type == Net.ApiCommonData.WorldShuffleObjectType.GrandBoss)
            {
                continue;
            }
            if (info.id == 0)
            {
                continue;
            }
            ItemIconPointInfo p = new ItemIconPointInfo();
            GDSMapPoint.Point point = null;
            // Gathering objects are recognised by an enum range from Cut to MagicShine, so this
            // depends on the enum's declared order.
            if (((info.type == Net.ApiCommonData.WorldShuffleObjectType.Treasure && pickingItemNum < 3) || (info.type >= Net.ApiCommonData.WorldShuffleObjectType.Cut
                && info.type <= Net.ApiCommonData.WorldShuffleObjectType.MagicShine && itemGatheringNum < 3)))
            {
                //アイテムとしての配置
                while (point == null && Array.Exists(_item_point, x => !used_point_list.Contains(x)))
                {
                    // This is rejection sampling. Array.Exists confirms a free point remains
                    // before each draw, so the loop ends once every point is used. Random.Range
                    // with int bounds excludes the maximum.
                    int idx = UnityEngine.Random.Range(0, _item_point.Length);
                    if (used_point_list.Contains(_item_point[idx]) == false)
                    {
                        point = _item_point[idx];
                        used_point_list.Add(point);
                    }
                }
            }
            else
            {
                //モンスターの巣としての配置を試みる
                while (point == null && Array.Exists(_monster_nest_point, x => !used_point_list.Contains(x)))
                {
                    int idx = UnityEngine.Random.Range(0, _monster_nest_point.Length);
                    if (used_point_list.Contains(_monster_nest_point[idx]) == false)
                    {
                        point = _monster_nest_point[idx];
                        used_point_list.Add(point);
                    }
                }
            }
            // With no free candidate left, the object is skipped and gets no entry.
            if (point == null)
            {
                continue;
            }
            p.m_name = point.m_name;
            p.m_pos = point.m_pos;
            // Only objects with status NotEncount later become visible icons.
            p.m_get_flg = info.status == Net.ApiCommonData.WorldShuffleObjectStatus.NotEncount;
            p.m_net_obj_id = info.id;
            if (info.type == Net.ApiCommonData.WorldShuffleObjectType.Treasure)
            {
                if (pickingItemNum < 3)
                {
                    // The first three treasures become icon type 0 and advance the counter that
                    // steers later treasures to nest points.
                    p.m_icon_type = 0;
                    pickingItemNum++;
                }
                else
                {
                    //采取物が多いので品切れ中としておく
                    p.m_param = 0;
                    // A treasure beyond the first three sits on a nest point, shown as type 6 with
                    // param 0.
                    p.m_icon_type = 6;
                }
            }
            else if (info.type >= Net.ApiCommonData.WorldShuffleObjectType.Cut && info.type <= Net.ApiCommonData.WorldShuffleObjectType.MagicShine)
            {
                if (itemGatheringNum < 3)
                {
                    p.m_icon_type = 1;
                    // The object type's numeric value minus one is used as the
                    // PickingManager.PickingType, both in the icon param and in the item table
                    // lookup.
                    p.m_param = (int)(info.type) - 1;
                    p.m_item_table = SearchPickingItemList(point.m_name_hash, p.m_param);
                    itemGatheringNum++;
                }
                else
                {
                    // A surplus gathering object keeps its picking type in m_net_obj_pick_type and
                    // is shown as type 6 with param 1.
                    p.m_net_obj_pick_type = (int)info.type - 1;
                    p.m_param = 1;
                    p.m_icon_type = 6;
                }
            }
            else if (info.type == Net.ApiCommonData.WorldShuffleObjectType.MonsterNest)
            {
                p.m_icon_type = 5;
                // The nest's param is its area id. SearchPoint is not null-checked here because
                // nest candidates were already filtered to points with a config entry.
                p.m_param = (int)m_field_config.SearchPoint(p.m_name).area_id;
            }

            // The key is the string hash of the point name, the same key CreateFieldPlayerPoint
            // checks. used_point_list keeps a point from being chosen twice in one call, and
            // Dictionary.Add would throw on a repeat.
            m_item_icon_info.Add(p.m_name.GetHashCode(), p);
        }
    }

    /// <summary>
    /// 通信前にアイコンを置く場所の抽選を行う
    /// </summary>
    /// <param name="_point_array"></param>
    private void LotItemIconPoint(GDSMapPoint.Point[] _point_array)
    {
        // A null array returns without drawing anything.
        if (_point_array == null)
        {
            return;
        }

        PickingManager.PickingType[] picking_type_array = PickingManager.GetEnablePickingType();

        //..............................................
        // アイテム　:最大６個
        //..............................................
        int nCnt = 0;
        // Up to six entries are placed, fewer if the array is shorter. A draw that hits a point
        // already in m_item_icon_info is simply retried.
        while (nCnt < _point_array.Length && nCnt < 6 )
        {
            int nPointIndex = UnityEngine.Random.Range(0, _point_array.Length);
            // Unlike the network lot, this one keys its entries by the point's m_name_hash.
            if (!m_item_icon_info.ContainsKey(_point_array[nPointIndex].m_name_hash))// DestroyＰｏｉｎｔも検索中
            {
                //..............................................
                // 今回作成するアイテムは、先番なら採取、後番なら素材
                //..............................................
                int item_index = (nCnt % 2);
                int item_type = 0;
                if (item_index == 1)
                {
                    if (picking_type_array.Length > 0)
                    {
                        item_type = (int)picking_type_array[UnityEngine.Random.Range(0, picking_type_array.Length)];
                    }
                    else
                    {
                        //採取地が存在しないエリアでは公に公開できるイベントアイテムは存在しないのでスルー
                        ++nCnt;
                        continue;
                    }
                }
                //..............................................
                // ポイント情報のフリーな参照を作っておく
                //..............................................
                ItemIconPointInfo p = new ItemIconPointInfo();
                p.m_name = _point_array[nPointIndex].m_name;
                p.m_pos = _point_array[nPointIndex].m_pos;
                p.m_get_flg = true;
                p.m_param = item_type;
                // The icon type equals the slot parity, and the param is the picking type, or 0
                // for even slots.
                p.m_icon_type = item_index;
                p.m_item_table = SearchPickingItemList(_point_array[nPointIndex].m_name_hash, item_type);
                m_item_icon_info.Add(_point_array[nPointIndex].m_name_hash, p);
                ++nCnt;
            }
        }
    }

    /// <summary>
    /// 取得リストを作るためにドロップテーブルを参照する関数
    /// </summary>
    /// <param name="_point_name_hash"></param>
    /// <param name="_param"></param>
    /// <returns></returns>
    private uint[] SearchPickingItemList(int _point_name_hash, int _param)
    {
        // The result is never null. A missing point config, encounter config or table yields an
        // empty array.
        List<uint> pickingItems = new List<uint>();
        GDSFieldConfig.Point config_point = GameDataManager.FieldConfig.SearchPoint(_point_name_hash);
        if (config_point != null)
        {
            // The encounter id is built from the point's area, the player's StoneLv and the
            // picking type, so the item list changes with the player's level.
            ulong nEncountID = GDSEncountConfig.MakeGatherEncountID(config_point.area_id, PlayDataManager.PlayerData.StoneLv, (PickingManager.PickingType)_param);
            GDSEncountConfig encountConfig = GameDataManager.EncountConfig;
            if (encountConfig != null)
            {
                GDSEncountConfig.EncountTable m_encount_table = encountConfig.SearchEncountTable(nEncountID);

                // エンカウント情報からドロップアイテムの情報を参照する
                if (m_encount_table != null && m_encount_table.data_list != null && m_encount_table.data_list.Length >= 0)
                {
                    // テーブルは抽選数（2種類のアイテム拾えることもあるため複数ある）
                    // エンカウントはエンカウントタイプ（拾うイベントの種別）
                    foreach (GDSEncountConfig.EncountData data in m_encount_table.data_list)
                    {
                        if (data == null || data.drop_item_list == null)
                        {
                            continue;
                        }

                        // あるエンカウントの１箇所のドロップテーブルをチェック
                        foreach (GDSEncountConfig.ItemData item in data.drop_item_list)
                        {
                            // Duplicates are dropped and first-seen order is kept. List.Contains
                            // is a linear scan.
                            if (!pickingItems.Contains(item.item_id))
                            {
                                pickingItems.Add(item.item_id);
                            }
                        }
                    }
                }
            }
        }


        return pickingItems.ToArray();
    }
    /// <summary>
    /// モンスター置き場所の抽選
    /// </summary>
    /// <param name="_point_array"></param>
    private void LotMonsterPoint(GDSMapPoint.Point[] _point_array)
    {
        // A null array returns without drawing anything.
        if (_point_array == null)
            return;

        GDSMapPoint.Point[] check_point_list = _point_array;

        //エリア強制
        if (DebugParam.LotMonsterNestForceArea != -1)
        {
            GDSAreaConfig area_conf = GameDataManager.AreaConfig;
            GDSAreaConfig.Area[] area_list = area_conf.AreaList;
            uint forceIntoPoint = area_list[DebugParam.LotMonsterNestForceArea].area_id;

            List<GDSMapPoint.Point> tmp_lists = new List<GDSMapPoint.Point>();
            for (int i = 0; i < check_point_list.Length; i++)
            {
                // SearchPoint is dereferenced directly, so every candidate needs a config entry
                // here.
                if (m_field_config.SearchPoint(check_point_list[i].m_name).area_id == forceIntoPoint)
                {
                    tmp_lists.Add(check_point_list[i]);
                }
            }
            check_point_list = tmp_lists.ToArray();
        }

        //..............................................
        // アイテム　:最大６個
        //..............................................
        int nCnt = 0;
        // Up to six entries are placed, retrying draws that land on points already in
        // m_item_icon_info.
        while (nCnt < check_point_list.Length && nCnt < 6 )
        {
            int nPointIndex = UnityEngine.Random.Range(0, check_point_list.Length);
            if (!m_item_icon_info.ContainsKey(check_point_list[nPointIndex].m_name_hash))   // Destroyのポイントもここで探してしまう
            {
                //..............................................
                // ポイント情報のフリーな参照を作っておく
                //..............................................
                GDSFieldConfig.Point config_point = m_field_config.SearchPoint(check_point_list[nPointIndex].m_name);

                ItemIconPointInfo p = new ItemIconPointInfo();
                p.m_name = check_point_list[nPointIndex].m_name;
                p.m_pos = check_point_list[nPointIndex].m_pos;
                p.m_get_flg = true;
                //..............................................
                //  今回作成するアイテムは、先番ならモンスターの巣、後番ならその他
                //..............................................
                int nItemIndex = (nCnt % 2);
                if (nItemIndex == 0)
                {
                    p.m_param = (int)config_point.area_id;
                    p.m_icon_type = 5;
                }
                else
                {
                    // 採取物or素材 から、ランダムで抽選する
                    p.m_param = UnityEngine.Random.Range(0, 3);
                    p.m_icon_type = 6;
                }
                m_item_icon_info.Add(check_point_list[nPointIndex].m_name_hash, p);
                ++nCnt;
            }
        }
    }
    /// <summary>
    /// アイテムアイコンを作成
    /// </summary>
    /// <param name="_parent_object"></param>
    /// <param name="_name"></param>
    /// <param name="_pos"></param>
    /// <param name="_type"></param>
    /// <param name="_param"></param>
    /// <returns></returns>
    private GameObject CreateItemIcon(GameObject _parent_object, string _name, Vector3 _pos, FieldItemIcon.ItemType _type, int _param, uint[] _item_table)
    {
        //..............................................
        // 調査地点ボタン作成
        //..............................................
        GameObject button_obj = MenuLayoutParts.CreateChild(_name, _parent_object, _parent_object.layer);
        // Any failed step returns null; the caller does not read the return value.
        if (button_obj == null)
        {
            return null;
        }
        //  座標と倍率
        button_obj.transform.localPosition =_pos;
        // The button is scaled by m_ButtonScale in X and Y and left at 1 in Z.
        button_obj.transform.localScale = new Vector3(m_ButtonScale, m_ButtonScale, 1.0f);
        //..............................................
        // アイコンを作成
        //..............................................
        GameObject mark_icon = MenuLayoutParts.CreateChild("ItemIcon", button_obj, button_obj.layer);
        if (mark_icon == null)
        {
            return null;
        }
        GameObject iconspr = null;
        // Picking icons get a plain child object. Every other type instantiates the
        // m_EffKiraKiraShader prefab. Both are then renamed "sprite" and reset to an identity
        // transform under mark_icon.
        if (_type == FieldItemIcon.ItemType.Picking)
        {
            iconspr = MenuLayoutParts.CreateChild("sprite", mark_icon, mark_icon.layer);
        }
        else
        {
            iconspr = Instantiate(m_EffKiraKiraShader) as GameObject;
        }

        if (iconspr == null)
        {
            return null;
        }
        iconspr.name = "sprite";
        iconspr.layer = mark_icon.layer;
        iconspr.transform.parent = mark_icon.transform;
        iconspr.transform.localPosition = Vector3.zero;
        iconspr.transform.localScale = Vector3.one;
        iconspr.transform.localRotation = Quaternion.identity;
        
        // The sprite is enabled, centred and drawn at depth 0. MakePixelPerfect sizes it to the
        // sprite's pixel dimensions.
        UISprite us = GameManager.AddComponentNoDuplication<UISprite>(iconspr);
        if (us == null)
        {
            return null;
        }
        us.enabled = true;
        // Picking uses the picking atlas. Treasure and every other type use the field atlas.
        switch (_type)
        {
            case FieldItemIcon.ItemType.Treasure:     us.atlas = m_FieldIconAtlas;   break;
            case FieldItemIcon.ItemType.Picking: us.atlas = m_PickingIconAtlas; break;
            default:       us.atlas = m_FieldIconAtlas;  break;
        }
        us.pivot = UIWidget.Pivot.Center;
        us.depth = 0;
        us.MakePixelPerfect();

        // The FieldItemIcon sits on the button object, whose name is the point name that
        // CreateItemIconPoint uses as its lookup key.
        FieldItemIcon itemIcon = button_obj.AddComponent<FieldItemIcon>();
        itemIcon.SetItemType(_type, _param);

        if (_type == FieldItemIcon.ItemType.Picking)
        {
            // The picking effect is parented to m_MapBackNull, not to the icon. Its layer is
            // copied to every child transform so one camera renders it all.
            GameObject baseGameObject = EffectManager.CreateGameObject(EFF_PICK_ITEM_ICON, Vector3.zero, default(Quaternion), Vector3.zero);
            if (baseGameObject != null)
            {
                baseGameObject.transform.parent = m_MapBackNull.transform;
                baseGameObject.layer = m_MapBackNull.layer;

                Transform[] transforms = baseGameObject.GetComponentsInChildren<Transform>();
                foreach (Transform transform in transforms)
                {
                    transform.gameObject.layer = baseGameObject.layer;
                }

                // The effect is placed at the icon's local position plus mark_icon's offset,
                // scaled to 60 by 60. It is handed to PickingIconEffect so the icon keeps a
                // reference to it.
                baseGameObject.transform.localPosition = itemIcon.transform.localPosition+mark_icon.transform.localPosition;
                baseGameObject.transform.localScale = new Vector3(60, 60, 1);

                itemIcon.PickingIconEffect = baseGameObject;
            }


            if (_type == FieldItemIcon.ItemType.Picking)
            {
                // The quest icon is built from the drop item ids found by SearchPickingItemList,
                // using the picking atlas.
                itemIcon.SetupQuestIcon(_item_table, m_PickingIconAtlas);
            }
        }

        return button_obj;
    }

    /// <summary>
    /// フィールドプレイヤーポイント作成
    /// </summary>
    /// <param name="_num"></param>
    private IEnumerator CreateFieldPlayerPoint(int _num = 3 ,bool _resume = false)
    {
        //..............................................
        // 数が無ければ破棄終了
        //..............................................
        if (_num <= 0)
        {
            // A count of zero or less returns before the old players are destroyed, so existing
            // figures stay.
            yield break;
        }

        //..............................................
        // 破棄
        //..............................................
        if (m_field_player_icons != null)
        {
            // Each old figure is deleted, its model unloaded, then its object destroyed. Both the
            // array and the name lookup are cleared.
            for (int i = m_field_player_icons.Length - 1 ; i >= 0 ; i-- )
            {
                if (m_field_player_icons[i] != null)
                {
                    m_field_player_icons[i].DeletePlayer();
                    m_field_player_icons[i].UnloadCharaModel();
                    GameObject.DestroyImmediate(m_field_player_icons[i].gameObject);
                }
            }
            m_field_player_icons = null;
            m_player_hash_list = null;
        }
        //..............................................
        // ポイント情報からプレイヤー
        // フィールドプレイヤーもアイテムと同じポイントにならないように
        // アイテム情報もチェックする
        //..............................................
        if (!_resume)
        {
            // When _resume is true this filtering and the lot are skipped, and figures are rebuilt
            // from the cached m_player_pos_info.
            List<GDSMapPoint.Point> point_list = new List<GDSMapPoint.Point>();
            foreach (GDSMapPoint.Point p in m_map_point.PointList)
            {
                // The point named like m_now_button is excluded, as are points holding fixed field
                // objects.
                if (p.m_name == m_now_button.name)
                {
                    continue;
                }
                bool is_obj_place = true;
                foreach (GDSFieldConfig.FieldObject obj in GameDataManager.FieldConfig.ObjectList)
                {
                    if (obj.point_name == p.m_name)
                    {
                        is_obj_place = false;
                        break;
                    }
                }
                if (!is_obj_place)
                {
                    continue;
                }

                GDSFieldConfig.Point fp = m_field_config.SearchPoint(p.m_name);
                if (fp == null)
                {
                    continue;
                }
                // Points that are is_place, is_placement_point or carry a lock bit CRC cannot hold
                // a player.
                if (fp.is_place || fp.is_placement_point || fp.SearchLockLocalBitCRC() != 0)
                {
                    continue;
                }
                // Points already in the item cache are skipped. This only works if the item lot
                // ran first with the same name-hash keys.
                if (m_item_icon_info.ContainsKey(p.m_name.GetHashCode()))
                {
                    continue;
                }
                point_list.Add(p);
            }

            // Drawing only into an empty cache keeps the same players until ResetWorldShuffleFlg
            // clears it.
            if (m_player_pos_info.Count <= 0)
            {
                LotPlayerPointForRequestNetwork(_num, point_list.ToArray());
            }

            //..............................................
            // 数が無ければリターン
            //..............................................
            if ( m_player_pos_info.Count <= 0)
            {
                // With no players drawn, the coroutine ends without creating objects and leaves
                // m_is_create_field_player_point unchanged.
                yield break;
            }

        }

        //..............................................
        // モデルを作成
        //
        // 空でも作らないと再開時で同期が取れなくなる
        // フィールドプレイヤーオブジェクトがnullになると
        // フィールドプレイヤーは更新処理を停止する。
        //..............................................
        m_is_create_field_player_point = false;

        // m_is_create_field_player_point stays false from just above until the completion callback
        // sets it. One MapPlayer object is made per cached entry, and its slot in
        // m_field_player_icons matches its position in the loop.
        MenuMovePlayer[] players = new MenuMovePlayer[m_player_pos_info.Count];
        m_field_player_icons = new FieldPlayerData[m_player_pos_info.Count];
        int nCnt = 0;
        while (nCnt < players.Length)
        {
            GameObject obj = MenuResourceManager.CreateGameObject("MapPlayer");
            obj.transform.parent = m_MapBackNull.transform;
            // The figure uses layer FieldMenuC0, is tilted 330 degrees about X and scaled to 0.3.
            obj.layer = LayerMask.NameToLayer("FieldMenuC0");
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.AngleAxis(330, Vector3.right);
            obj.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);

            players[nCnt] = obj.GetComponent<MenuMovePlayer>();
            // PlayerIndex is 1-based: slot 0 gets 1, slot 1 gets 2, and so on.
            players[nCnt].PlayerIndex = (uint)nCnt + 1;

            // CreateFieldPlayerData indexes this array by m_player_idx. The lot assigns that as 0,
            // 1, 2 and so on, matching the array size.
            m_field_player_icons[nCnt] = GameManager.AddComponentNoDuplication<FieldPlayerData>(obj);


            ++nCnt;
        }

        //..............................................
        // 作成されたらマルチプレイヤーを作成する
        // ルームは誰がいるか聞いて情報を作っている
        // いなければ作られないオブジェクト
        // リストは作成完了オブジェクトで構築
        //..............................................
        yield return CoroutineInstance.StartCoroutine(CreateFieldPlayerData(()=>
            {
                // The callback runs after every player is set up. It rebuilds the name-keyed
                // lookup, logs and skips duplicate names, and raises the ready flag last.
                if (m_field_player_icons != null)
                {
                    m_player_hash_list = new Dictionary<string, FieldPlayerData>();
                    foreach (FieldPlayerData f in m_field_player_icons)
                    {
                        if (f != null)
                        {
                            if (m_player_hash_list.ContainsKey(f.name))
                            {
                                Debug.LogError("Already Contains!!!" + f.name);
                            }
                            else
                            {
                                m_player_hash_list.Add(f.name, f);
                            }
                        }
                    }
                }
                m_is_create_field_player_point = true;
            }
            )
        );
    }
    /// <summary>
    /// フィールドプレイヤーデータ作成コルーチン
    /// </summary>
    /// <param name="_callBackEnd"></param>
    /// <returns></returns>
    private IEnumerator CreateFieldPlayerData(System.Action _callBackEnd)
    {
        // Entries are set up in dictionary order, each into the slot given by its m_player_idx.
        foreach (int index in m_player_pos_info.Keys)
        {
            PlayerPointInfo info = m_player_pos_info[index];
            // The player data is written into slot m_player_idx at the drawn position. Players are
            // initialised one at a time.
            bool is_created = false;
            m_field_player_icons[info.m_player_idx].SetPlayerData(info.m_player_idx, info.m_player_id, info.m_status,
                info.m_player_message, info.m_pos, m_light_data, m_MapBackNull.transform, info.m_ride_obj_id, (b) => { is_created = true; });
            // The coroutine yields one frame at a time until SetPlayerData reports back.
            while (!is_created) { yield return null; }
        }
        // The end callback fires only after every entry has finished.
        if (_callBackEnd != null)
        {
            _callBackEnd();
        }
    }
    /// <summary>
    /// 通信結果を使ってポイント抽選
    /// </summary>
    /// <param name="_num"></param>
    /// <param name="_point_array"></param>
    private void LotPlayerPointForRequestNetwork(int _num,GDSMapPoint.Point[] _point_array)
    {
        // When the shuffle data is unavailable, no entries are added, so the caller ends without
        // creating players.
        if (!PlayDataManager.PlayerData.WorldShuffleInfo.IsAvailable)
        {
            Debug.LogError("World Shuffle DisAvailable!!!!");
            return;
        }
        int nSeed = UnityEngine.Random.seed;
        List<GDSMapPoint.Point> used_point_list = new List<GDSMapPoint.Point>();
        int count = 0;
        // Only Hero objects with a non-zero id are placed here.
        foreach (Net.ApiCommonData.WorldShuffleObjectInfo info in PlayDataManager.PlayerData.WorldShuffleInfo.objects)
        {
            if (info.id == 0)
            {
                continue;
            }
            if (info.type == Net.ApiCommonData.WorldShuffleObjectType.Hero)
            {
                GDSMapPoint.Point point = null;
                // A drawn point is marked used only when the hero is accepted, so a skipped hero
                // leaves its point free for the next one.
                while (point == null && Array.Exists(_point_array, x => !used_point_list.Contains(x)))
                {
                    int idx = UnityEngine.Random.Range(0, _point_array.Length);
                    if (used_point_list.Contains(_point_array[idx]))
                    {
                    }
                    else
                    {
                        point = _point_array[idx];
                    }
                }
                if (point == null)
                {
                    // Once no free point remains, all remaining heroes are dropped.
                    break;
                }
                Debug.Log("[PlayerPoint ID:]" + point.m_name);
                //..............................................
                // 表示する都合上、いくつかの情報がない場合は表示しない
                //..............................................
                if (string.IsNullOrEmpty(info.npc.avatar_info.char_name))
                {
                    continue;
                }
                if (info.npc.equip_info.equip_list == null || info.npc.equip_info.equip_list[(int)GDDCharaStatus.EQUIP_PARTS_CONV_TABLE[0]].IsNullObject)
                {
                    continue;
                }
                if (point == null)
                    continue;
                PlayerPointInfo p = new PlayerPointInfo();
                p.m_name = point.m_name;
                p.m_pos = point.m_pos;
                p.m_get_flg = true;
                // m_player_idx equals count, so accepted heroes get consecutive slots starting at
                // 0.
                p.m_player_idx = count;

                GDSItemConfig.ImportantInfo ride = GameDataManager.ItemConfig.SearchImportant((uint)info.npc.vehicle);
                p.m_ride_obj_id = info.npc.vehicle;
                p.m_player_id = info.npc.player_id;
                // The full character status is built from the server's NPC info so the figure can
                // be drawn with its equipment.
                p.m_status = PlayDataManager.PlayerData.CreateCharaStatusByNetInfo(info.npc);
                p.m_player_message = info.npc.bar_message;

                // The key is the point's m_name_hash. used_point_list keeps the same point from
                // being taken twice.
                m_player_pos_info.Add(point.m_name_hash, p);
                used_point_list.Add(point);
                count++;
                // The loop stops at _num heroes. The default of 3 means at most three figures.
                if (_num <= count)
                {
                    break;
                }
            }
        }

    }


    /// <summary>
    /// グランドボスポイント作成
    /// </summary>
    private void CreateGrandBossPoint()
    {
        // Everything below runs only when this local flag is set, with true as the default.
        bool tired = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_IS_GRAND_BOSS_OPEN, true);
        // When the flag is off, any boss already on the map is left as it is.
        if (!tired)
        {
            return;
        }
        // The old boss object is removed before a new one is chosen.
        if (m_map_monster != null)
        {
            GameObject.Destroy(m_map_monster.gameObject);
            m_map_monster = null;
        }
        uint monster_param_id = 0;
        string player_name = string.Empty;
        int seed = 0;
        int level = 0;
        ulong encout_id = 0;
        int obj_id = 0;
        //..............................................
        // グランドボス情報を選択
        //
        // バトルに勝てば済んでいるので、条件なしで読み込む
        //..............................................
        bool isBossObjActive = false;//ワールドシャッフルでボスのエントリがあったかどうか
        Net.ApiCommonData.WorldShuffleObjectInfo worldShuffleBossInfo = new Net.ApiCommonData.WorldShuffleObjectInfo();
        bool active = false;
        foreach (Net.ApiCommonData.WorldShuffleObjectInfo info in PlayDataManager.PlayerData.WorldShuffleInfo.objects)
        {
            if (info.id == 0)
            {
                continue;
            }
            if (info.type == Net.ApiCommonData.WorldShuffleObjectType.GrandBoss)
            {
                // Every GrandBoss entry updates m_lastWorldShuffleTime and records that a boss
                // exists.
                m_lastWorldShuffleTime = info.boss.last_shuffled_at;
                isBossObjActive = true;
                GDDPlayerData playerData = PlayDataManager.PlayerData;

                // The win flags change only while they agree. A boss entry with a player id, or
                // one with no id but Defeat status, sets both to true.
                if(playerData.IsGrandBossWin == playerData.IsPrevGrandBossWin)
                {
                    if(!string.IsNullOrEmpty(info.boss.player_id))
                    {
                        playerData.IsGrandBossWin = true;
                        playerData.IsPrevGrandBossWin = true;
                    }

                    if(string.IsNullOrEmpty(info.boss.player_id) && info.status == Net.ApiCommonData.WorldShuffleObjectStatus.Defeat)
                    {
                        playerData.IsPrevGrandBossWin = true;
                        playerData.IsGrandBossWin = true;
                    }
                }

                // The first boss entry still at NotEncount is used, and the scan stops there.
                if (info.status == Net.ApiCommonData.WorldShuffleObjectStatus.NotEncount)
                {
                    worldShuffleBossInfo = info;
                    active = true;
                    break;
                }
            }
        }

        if(!isBossObjActive)
        {
            // With no boss entry at all, both win flags are cleared.
            Debug.Log("[GrandBoss]グランドボスがそもそもいない");

            PlayDataManager.PlayerData.IsGrandBossWin = false;
            PlayDataManager.PlayerData.IsPrevGrandBossWin = false;
        }

        if(active)
        {
            monster_param_id = worldShuffleBossInfo.boss.boss_id;
            player_name = worldShuffleBossInfo.boss.player_name;
            // The seed string's CRC32 is reinterpreted as an int. It serves both as a validity
            // check (0 means no boss) and as the seed for choosing the point.
            seed = (int)CRC.CRC32(worldShuffleBossInfo.boss.seed);
            level = worldShuffleBossInfo.boss.level;
            // The encounter id combines the boss's area, its daimaseki level cut to a byte, and
            // the GRAND_BOSS type.
            encout_id = GDSEncountConfig.MakeEncountID( worldShuffleBossInfo.boss.area_id,(byte)worldShuffleBossInfo.boss.daimaseki_level,GDSEncountConfig.TYPE.GRAND_BOSS);
            obj_id = worldShuffleBossInfo.id;

            //ユーザー名が空→グランドボスがまだ倒されていない
            if(string.IsNullOrEmpty(player_name))
            {
                // A boss without a player name counts as not yet defeated, so both win flags are
                // cleared.
                PlayDataManager.PlayerData.IsGrandBossWin = false;
                PlayDataManager.PlayerData.IsPrevGrandBossWin = false;
            }
        }

        //.............................................
        // 時間条件ありで討伐済み、討伐できなかった場合はnull
        //.............................................
        if (monster_param_id == 0 || seed == 0)
        {
            // With no active boss, a loaded MapMonster resource is released and nothing is placed.
            if (MenuResourceManager.IsLoadedResource("MapMonster"))
            {
                MenuResourceManager.RemoveResource("MapMonster");
            }
            return;
        }

        // The boss-present indicator is shown before a point is known, so it shows even if no
        // point is found below.
        ShowmGrabossStillAppearSprite();

        //..............................................
        // 置ける場所を探す
        //..............................................
        List<GDSMapPoint.Point> point_list = new List<GDSMapPoint.Point>();
        foreach (GDSMapPoint.Point p in m_map_point.PointList)
        {
            GDSFieldConfig.Point config_point = GameDataManager.FieldConfig.SearchPoint(p.m_name);
            if (config_point == null)
            {
                continue;
            }

            // A point qualifies if it allows grand boss placement and either has no condition or
            // its condition passes through IsGrandBossOK.
            if (config_point.grand_boss_placement)
            {
                //条件がついていたら、条件があっているかどうか
                if (config_point.grand_boss_placement_condition && config_point.IsGrandBossOK)
                {
                    point_list.Add(p);
                }
                else if (!config_point.grand_boss_placement_condition)
                {
                    point_list.Add(p);
                }
            }
        }

        //..............................................
        // シードで固定　ハードコード
        //..............................................
        int nSeed = UnityEngine.Random.seed;

        // Seeding with the boss seed makes the same boss land on the same point, given the same
        // candidate list. The previous seed is restored on both paths.
        UnityEngine.Random.seed = seed;
        int nI = point_list.Count;
        if (nI <= 0)
        {
            UnityEngine.Random.seed = nSeed;
            return;
        }
        GDSMapPoint.Point grand_boss_point = point_list[UnityEngine.Random.Range(0, nI)];

        UnityEngine.Random.seed = nSeed;
        // The appear event is queued only once, while AppearGrandBossFlg is still false.
        if (!PlayDataManager.PlayerData.AppearGrandBossFlg)
        {
            FieldEvent.AddEvent(new FieldEventGrandBossAppear(this, grand_boss_point.m_name));
            PlayDataManager.PlayerData.AppearGrandBossFlg = true;
        }
        PlayDataManager.PlayerData.GrandBossObjID = obj_id;
        if (!string.IsNullOrEmpty(player_name))
        {
            // When the boss has a player name, the ticket option on the sub menu is enabled.
            m_field_menu_sub.IsEnableTicket = true;
        }

        // The boss's encounter data is copied onto m_map_monster only when the model loaded.
        // Otherwise the boss is unloaded and destroyed.
        CoroutineInstance.StartCoroutine(CreateGrandBoss(monster_param_id, grand_boss_point, (_ret) =>
            {
                if (_ret && point_list.Count > 0)
                {
                    m_map_monster.BossCd = monster_param_id;
                    m_map_monster.PlayerName = player_name;
                    m_map_monster.EncountID = encout_id;
                    m_map_monster.MonsterLv = level;
                    m_map_monster.WorldShuffleObjID = obj_id;
                }
                else if (m_map_monster != null)
                {
                    m_map_monster.UnLoadModel();
                    GameObject.Destroy(m_map_monster.gameObject);
                    m_map_monster = null;
                }
            }
            ));
    }

    /// <summary>
    /// グランドボスポイント作成コルーチン
    /// </summary>
    /// <param name="_monster_param_id">モンスターパラメータ</param>
    /// <param name="_point_info">ポイント情報</param>
    /// <param name="_call_back_end">終了コールバック</param>
    /// <returns>リターン無し</returns>
    private IEnumerator CreateGrandBoss(uint _monster_param_id,GDSMapPoint.Point _point_info,System.Action<bool> _call_back_end)
    {
        // m_is_create_grand_boss stays false until the end callback has run.
        m_is_create_grand_boss = false;

        bool is_loaded_model = false;
        // The MapMonster resource and the boss model start loading together. The resource is
        // awaited first, one frame at a time.
        MenuResourceManager.LoadResource("MapMonster");
        GameObject model_obj = LoadGrandBossModel(_monster_param_id,()=>{ is_loaded_model = true; });

        while (true)
        {
            if (MenuResourceManager.IsLoadedResource("MapMonster"))
            {
                break;
            }
            yield return null;
        }
        
        // After instantiation, the resource entry is removed while the created instance stays in
        // the scene.
        m_map_monster = MenuResourceManager.CreateGameObject("MapMonster").GetComponent<FieldGrandBossMonster>();        
        Common.Utility.ChangeParent(m_map_monster.transform, m_MovePlayerParent.transform);

        MenuResourceManager.RemoveResource("MapMonster");

        // The boss is named after its point and placed at the point position. OffsetPos keeps that
        // position as a base.
        m_map_monster.name = _point_info.m_name;
        m_map_monster.transform.localPosition = _point_info.m_pos;
        m_map_monster.OffsetPos = _point_info.m_pos;

        while (true)
        {
            // Setup waits until the model-load callback has fired.
            if (is_loaded_model)
            {
                break;
            }
            yield return null;
        }
        m_map_monster.Setup(_monster_param_id, model_obj);
        if (_call_back_end != null)
        {
            // Success means the model object is not null. The ready flag is raised after the
            // callback.
            _call_back_end(model_obj != null);
        }
        m_is_create_grand_boss = true;
    }
    /// <summary>
    /// グランドボスモデルの読み込み
    /// </summary>
    /// <param name="_mon_para_id">モンスターパラメータID</param>
    /// <param name="_end_call_back">終了時コールバック</param>
    /// <returns>ローディング結果ゲームオブジェクト</returns>
    private GameObject LoadGrandBossModel(uint _mon_para_id, Action _end_call_back)
    {
        GDSCharaParam.MonsterParam mon_param = GameDataManager.CharaParam.SearchMonsterParam(_mon_para_id);
        if (mon_param == null)
        {
            // When the param or the base is missing, null is returned and the end callback fires
            // at once.
            if (_end_call_back != null)
            {
                _end_call_back();
            }
            return null;
        }
        // A missing monster base is handled the same way: null is returned and the callback fires
        // at once.
        GDSCharaConfig.MonsterBase monster_base = GameDataManager.CharaConfig.SearchMonsterBase(mon_param.base_id);
        if (monster_base == null)
        {
            if (_end_call_back != null)
            {
                _end_call_back();
            }
            return null;
        }

        string resource_name = monster_base.model_data_name;
        // LoadNPCCharaModel returns the object and calls back when it is loaded. The callback sets
        // the GameCharaLogic display name, if the component exists, before signalling the end.
        GameObject ret = LoadNPCCharaModel(resource_name, (_obj) => 
            {
                if (_obj != null)
                {
                    GameCharaLogic logic = _obj.GetComponent<GameCharaLogic>();
                    if (logic)
                    {
                        logic.showName = monster_base.GetName();
                    }
                }
                if (_end_call_back != null)
                {
                    _end_call_back();
                }
            }
        );

        return ret;
    }
    /// <summary>
    /// グランドボス出現情報
    /// </summary>
    private void ShowmGrabossStillAppearSprite()
    {
        // Both indicator toggles do nothing while m_field_menu_sub is null.
        if (m_field_menu_sub != null)
        {
            m_field_menu_sub.IsEnableGraboss = true;
        }
    }
    /// <summary>
    /// グランドボス出現情報
    /// </summary>
    private void HideGrabossStillAppearSprite()
    {
        if (m_field_menu_sub != null)
        {
            m_field_menu_sub.IsEnableGraboss = false;
        }
    }
}
