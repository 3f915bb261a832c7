/*
 * Manages every item list the player owns: carried items, equipment, important items, recipes,
 * other items, the overflow lists that catch consumables, materials, weapons and armor when the
 * carried lists are full, and the bank lists. Public calls turn an item ID into an item category
 * through GDSItemConfig, map that to an INV_CATEGORY with GetCategory, GetBankCategory or
 * GetOverCategory, and pick the matching collection with GetNormalDataList or GetEquipDataList.
 * Handle-based calls skip that mapping because a handle's Type already names its list.
 * Per-sub-category counts live in m_CategoryCounter and are copied into a SUB_CATEGORY_INFO before
 * each collection operation, then written back afterwards. Save and Load walk the lists in the
 * same fixed order under "[Inventory]" keys, and Load rebuilds everything through the collections'
 * AddItem.
 */
using System.Collections.Generic;

public class GDDInventoryStatus : IGDDInventoryStatus
{
    /// <summary>
    /// Fixed capacities, each passed as the second constructor argument of the matching collection
    /// below. The recipe list gets the largest value and the bank important list only 4, even
    /// though GetBankCategory sends most item categories there.
    /// </summary>
    public const ushort INV_NORMAL_MAX = 256;
    public const ushort INV_EQUIP_MAX = 256;
    public const ushort INV_IMPORTANT_MAX = 256;
    public const ushort INV_RECIPE_MAX = 640;
    public const ushort INV_OTHER_MAX = 128;
    public const ushort INV_OVER_RECOVER_MAX = 128;
    public const ushort INV_OVER_MATERIAL_MAX = 128;
    public const ushort INV_OVER_WEAPON_MAX = 128;
    public const ushort INV_OVER_ARMOR_MAX = 128;
    public const ushort INV_BANK_NORMAL_MAX = 256;
    public const ushort INV_BANK_EQUIP_MAX = 256;
    public const ushort INV_BANK_IMPORTANT_MAX = 4;


    // インベントリコレクション
    private GDDInventoryCollection<NormalData> m_NormalList = new GDDInventoryCollection<NormalData>(
        0,
        INV_NORMAL_MAX,
        INVENTORY_ATTR_BIT.USE_SUB_CATEGORY | INVENTORY_ATTR_BIT.USE_RESERVE
    );
    /// <summary>
    /// The first constructor argument of each collection equals its INV_CATEGORY value (NORMAL 0,
    /// EQUIP 1, up to BANK_IMPORTANT 11). Handles carry it as Type, and GetNormalSubCategoryInfo
    /// and GetEquipSubCategoryInfo cast the list's Type back to INV_CATEGORY, so these numbers and
    /// the enum must stay in step.
    /// </summary>
    private GDDInventoryCollection<EquipData> m_EquipList = new GDDInventoryCollection<EquipData>(
        1,
        INV_EQUIP_MAX,
        INVENTORY_ATTR_BIT.USE_SUB_CATEGORY | INVENTORY_ATTR_BIT.USE_RESERVE
    );
    private GDDInventoryCollection<NormalData> m_ImportantList = new GDDInventoryCollection<NormalData>(
        2,
        INV_IMPORTANT_MAX
    );
    private GDDInventoryCollection<NormalData> m_RecipeList = new GDDInventoryCollection<NormalData>(
        3,
        INV_RECIPE_MAX,
        INVENTORY_ATTR_BIT.NONE
    );
    private GDDInventoryCollection<NormalData> m_OtherList = new GDDInventoryCollection<NormalData>(
        4,
        INV_OTHER_MAX,
        INVENTORY_ATTR_BIT.NONE
    );
    /// <summary>
    /// The four overflow lists never receive items through GetCategory. They are reached only
    /// through SUB_CATEGORY_INFO.m_OverList, which is filled only for lists built with USE_RESERVE,
    /// or directly through DeleteOverItem, GetOverItemNum and handles whose Type names them.
    /// </summary>
    private GDDInventoryCollection<NormalData> m_OverRecoverList = new GDDInventoryCollection<NormalData>(
        5,
        INV_OVER_RECOVER_MAX
    );
    private GDDInventoryCollection<NormalData> m_OverMaterialList = new GDDInventoryCollection<NormalData>(
        6,
        INV_OVER_MATERIAL_MAX
    );
    private GDDInventoryCollection<EquipData> m_OverWeaponList = new GDDInventoryCollection<EquipData>(
        7,
        INV_OVER_WEAPON_MAX
    );
    private GDDInventoryCollection<EquipData> m_OverArmorList = new GDDInventoryCollection<EquipData>(
        8,
        INV_OVER_ARMOR_MAX
    );
    /// <summary>
    /// The bank normal and equip lists use sub-categories but not USE_RESERVE, so their
    /// sub-category info carries counters (the BANK_* entries of CATEGORY_COUNT) and no overflow
    /// list.
    /// </summary>
    private GDDInventoryCollection<NormalData> m_BankNormalList = new GDDInventoryCollection<NormalData>(
        9,
        INV_BANK_NORMAL_MAX,
        INVENTORY_ATTR_BIT.USE_SUB_CATEGORY
    );
    private GDDInventoryCollection<EquipData> m_BankEquipList = new GDDInventoryCollection<EquipData>(
        10,
        INV_BANK_EQUIP_MAX,
        INVENTORY_ATTR_BIT.USE_SUB_CATEGORY
    );
    private GDDInventoryCollection<NormalData> m_BankImportantList = new GDDInventoryCollection<NormalData>(
        11,
        INV_BANK_IMPORTANT_MAX
    );


    // リストパブリックアクセッサ
    public NormalData[]    NormalList => m_NormalList.Array;
    /// <summary>
    /// Each accessor returns the collection's backing array itself. The loops in this class skip
    /// null entries and entries with a null handle, so callers should expect empty slots in these
    /// arrays too.
    /// </summary>
    public EquipData[]     EquipList => m_EquipList.Array;
    public NormalData[]    ImportantList => m_ImportantList.Array;
    public NormalData[]    RecipeList => m_RecipeList.Array;
    public NormalData[]    OtherList => m_OtherList.Array;
    public NormalData[]    OverRecoverList => m_OverRecoverList.Array;
    public NormalData[]    OverMaterialList => m_OverMaterialList.Array;
    public EquipData[]     OverWeaponList => m_OverWeaponList.Array;
    public EquipData[]     OverArmorList => m_OverArmorList.Array;
    public NormalData[]    BankNormalList => m_BankNormalList.Array;
    public EquipData[]     BankEquipList => m_BankEquipList.Array;
    public NormalData[]    BankImportantList => m_BankImportantList.Array;



    // サブカテゴリカウンタリスト
    private int[] m_CategoryCounter = new int[(int)CATEGORY_COUNT.NUM];


    // コンストラクタ
    public GDDInventoryStatus()
    {
        // Only the two lists that own overflow lists get this callback. When the collection
        // invokes it with its category, PushInvOver tries to lift one entry from the matching
        // overflow lists back into the parent list.
        if (m_NormalList != null) m_NormalList.OnPushInvOverCallBack = PushInvOver;
        if (m_EquipList != null) m_EquipList.OnPushInvOverCallBack = PushInvOver;
    }




    // アイテム追加処理
    private void CheckAddItem(uint _item_id)
    {
        // ID 0 stands for no item, so no achievement or mount change is made for it.
        if (_item_id == 0)
        {
            return;
        }

        // Category and type come from the ID alone. This runs only after AddItem placed at least
        // one stack, and it runs once per AddItem call however many stacks were created.
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        GDSItemConfig.TYPE     item_type = GDSItemConfig.GetType(_item_id);

        // レシピ取得時にレシピ取得アチーブを更新
        if (item_ctgy == GDSItemConfig.CATEGORY.RECIPE_RECOVER ||
            item_ctgy == GDSItemConfig.CATEGORY.RECIPE_MATERIAL ||
            item_ctgy == GDSItemConfig.CATEGORY.RECIPE_WEAPON ||
            item_ctgy == GDSItemConfig.CATEGORY.RECIPE_ARMOR ||
            item_ctgy == GDSItemConfig.CATEGORY.RECIPE_IMPORTANT)
        {
            // レシピ取得
            PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.RECIPE_GET);
        }

        // バイク獲得時にバイク取得アチーブを更新
        if (item_ctgy == GDSItemConfig.CATEGORY.IMPORTANT &&
            item_type == GDSItemConfig.TYPE.RIDE)
        {
            // The mount check runs before the ride achievement update. It only assigns a mount
            // when none is set, so the first ride item obtained becomes the mounted one.
            CheckRideItem(_item_id);

            // バイク取得
            PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.RIDE_GET);
        }

        // 特技ルーン獲得を更新
        if (item_ctgy == GDSItemConfig.CATEGORY.ABILITY_RUNE)
        {
            // バトル特技ルーン取得
            PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.ABILITY_RUNE_GET);
        }
    }


    // バイクアイテム追加処理
    private void CheckRideItem(uint _item_id)
    {
        if (_item_id == 0)
        {
            return;
        }
        // A non-zero MountItem means a ride is already assigned, and later ride items never
        // replace it here.
        if (PlayDataManager.PlayerData.MountItem != 0)
        {
            return;
        }

        // Category and type are checked again here, so this method still sets MountItem only for
        // IMPORTANT items of type RIDE even when called without CheckAddItem's filter.
        GDSItemConfig.CATEGORY item_ctgy;
        item_ctgy = GDSItemConfig.GetCategory(_item_id);
        if (item_ctgy != GDSItemConfig.CATEGORY.IMPORTANT)
        {
            return;
        }
        GDSItemConfig.TYPE item_type;
        item_type = GDSItemConfig.GetType(_item_id);
        if (item_type != GDSItemConfig.TYPE.RIDE)
        {
            return;
        }
        PlayDataManager.PlayerData.MountItem = _item_id;
    }


    // アイテム追加
    public INVENTORY_HANDLE[] AddItem(
        uint _item_id,
        uint _num = 1,
        ADD_ITEM_ATTR_BIT _attr = ADD_ITEM_ATTR_BIT.NONE
    ) {
        // Adds _num units of an item and returns the handles of every slot it placed into, or null
        // if nothing was placed. The collection's AddItem is called in a loop: each pass places
        // what it can into one slot and lowers num through ref, until num reaches 0 or a pass
        // fails.
        GDSItemConfig.CATEGORY item_ctgy;
        item_ctgy = GDSItemConfig.GetCategory(_item_id);

        INV_CATEGORY inv_ctgy;
        // The BANK bit in _attr sends the add to the bank list for the category; without it,
        // GetCategory picks the carried list. Example: a WEAPON goes to EQUIP, or to BANK_EQUIP
        // when BANK is set.
        inv_ctgy = (_attr & ADD_ITEM_ATTR_BIT.BANK) != 0 ? GetBankCategory(item_ctgy) : GetCategory(item_ctgy);

        INVENTORY_HANDLE[] ret_hdl = null;

        // アイテムDBから参考情報を取得
        GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(_item_id);
        // Unknown IDs return null before anything changes, including the quest phase update below.
        if (item_info == null)
        {
            return ret_hdl;
        }

        // クエストフェイズを更新
        GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.OBTAIN);

        // The quest phase above is updated before it is known whether the add succeeds. This list
        // gathers the handle of every slot each pass fills, and it is shared with the sub-category
        // info so the collection sees the same list.
        List<INVENTORY_HANDLE> tmp_handle_list = new List<INVENTORY_HANDLE>();

        // 追加アイテム登録情報
        uint num = _num;

        // ノーマルインベントリコレクション追加
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        // At most one of the two branches runs, because GetNormalDataList and GetEquipDataList map
        // disjoint categories. Every value GetCategory or GetBankCategory returns is mapped by one
        // of them.
        if (normal_list != null)
        {
            // 残数チェック
            while (true)
            {
                //追加アイテム情報
                NormalData add_item = new NormalData();
                // A fresh NormalData is made on each pass because the collection receives it by
                // ref and each pass can fill a different slot. The handle read after the call is
                // the one the collection assigned.
                add_item.item_id = _item_id;

                // サブカテゴリ
                GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO normal_sub_ctgy_info;
                // The sub-category info is rebuilt on every pass from m_CategoryCounter. That way
                // it starts from the count the previous pass wrote back through
                // ReflectNormalSubCategoryInfo.
                normal_sub_ctgy_info = GetNormalSubCategoryInfo(normal_list, item_ctgy);
                if (normal_sub_ctgy_info != null)
                {
                    normal_sub_ctgy_info.m_TmpHdlList = tmp_handle_list;
                }
                // アイテム追加
                if (!normal_list.AddItem(
                        ref add_item,
                        ref num,
                        normal_sub_ctgy_info,
                        _attr,
                        item_info
                ))
                {
                    // A false return means nothing more could be placed. The loop stops with num
                    // still holding the unplaced amount, and earlier passes stay in the inventory.
                    break;
                }
                // カテゴリ情報を反映
                ReflectNormalSubCategoryInfo(item_ctgy, normal_sub_ctgy_info);

                // num is reduced by the amount each pass placed. Example: if each pass can place
                // at most 99 units, adding 250 runs 250 → 151 → 52 → 0, producing three handles as
                // long as slots last.
                tmp_handle_list.Add(add_item.handle);
                if (num <= 0)
                {
                    break;
                }
            }

            if (tmp_handle_list.Count > 0)
            {
                // Callers get null rather than an empty array when nothing at all was placed.
                ret_hdl = tmp_handle_list.ToArray();
            }

            // 追加成功時アイテムチェック
            if (ret_hdl != null)
            {
                // Achievements and mount checks fire only when at least one handle was produced.
                CheckAddItem(_item_id);
            }

            return ret_hdl;
        }

        // エクイップインベントリコレクションへ追加
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            // 残数チェック
            while (true)
            {
                // 追加アイテム情報
                EquipData add_item = new EquipData();
                // now_next_bp holds the BP still needed for the next level, so a new item starts
                // at CalcNextBp(0), which is the equipment's base_bp, or 0 if the item has no
                // equipment entry.
                add_item.item_id = _item_id;

                // 装備レベルとBPゲージを更新
                add_item.now_next_bp = add_item.CalcNextBp(0);

                // 初期装備時特技取得
                if ((_attr & ADD_ITEM_ATTR_BIT.DISABLE_INIT_ESKILL) == 0)
                {
                    // 装備アイテム情報からジョブに依存しない特技を取得
                    GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip(_item_id);
                    // Skills from init_eskill are copied in order into slots 0, 1, … through the
                    // EquipSkill copy constructor. With DISABLE_INIT_ESKILL set, all four slots
                    // keep the empty skills made by the EquipData constructor.
                    if (equip_info != null && equip_info.init_eskill != null)
                    {
                        int index = 0;

                        foreach (GDSItemConfig.EquipSkill init_eskill in equip_info.init_eskill)
                        {
                            add_item.eskill_list[index++] = new GDSItemConfig.EquipSkill(init_eskill);
                        }
                    }
                }

                // サブカテゴリ
                GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO equip_sub_ctgy_info;
                // Same per-pass rebuild of the sub-category info as in the normal branch, so each
                // pass sees the WEAPON or ARMOR counter already updated by the previous pass.
                equip_sub_ctgy_info = GetEquipSubCategoryInfo(equip_list, item_ctgy);
                if (equip_sub_ctgy_info != null)
                {
                    equip_sub_ctgy_info.m_TmpHdlList = tmp_handle_list;
                }
                // アイテム追加
                if (!equip_list.AddItem(
                        ref add_item,
                        ref num,
                        equip_sub_ctgy_info,
                        _attr,
                        item_info
                ))
                {
                    // As in the normal branch, placed units stay, and any unplaced remainder in
                    // num is dropped.
                    break;
                }
                // カテゴリ情報を反映
                ReflectEquipSubCategoryInfo(item_ctgy, equip_sub_ctgy_info);

                // Each equipment pass builds its own EquipData with the same initial BP and
                // skills, so every returned handle starts identical.
                tmp_handle_list.Add(add_item.handle);
                if (num <= 0)
                {
                    break;
                }
            }

            if (tmp_handle_list.Count > 0)
            {
                ret_hdl = tmp_handle_list.ToArray();
            }

            // 追加成功時アイテムチェック
            if (ret_hdl != null)
            {
                CheckAddItem(_item_id);
            }

            return ret_hdl;
        }

        // 追加成功時アイテムチェック
        if (ret_hdl != null)
        {
            CheckAddItem(_item_id);
        }

        return ret_hdl;
    }


    // アイテム破棄(ハンドル指定版)
    public void DeleteItem(ref INVENTORY_HANDLE _handle, uint _num = 1)
    {
        // A handle's Type is the INV_CATEGORY of the list that owns it, so the list is found
        // without looking up the item ID.
        INV_CATEGORY inv_ctgy = (INV_CATEGORY)_handle.Type;

        // ノーマルインベントリコレクション追加
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            NormalData normal_data = normal_list.Get(_handle);
            // If the handle no longer resolves, the category becomes NONE, GetCategoryCount yields
            // no counter, the sub-category info is null, and no counter changes. The collection's
            // DeleteItem is still called with the handle.
            GDSItemConfig.CATEGORY item_ctgy = normal_data != null ? GDSItemConfig.GetCategory(normal_data.item_id) : GDSItemConfig.CATEGORY.NONE;

            GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO normal_sub_ctgy_info;
            normal_sub_ctgy_info = GetNormalSubCategoryInfo(normal_list, item_ctgy);
            normal_list.DeleteItem(ref _handle, _num, normal_sub_ctgy_info);
            ReflectNormalSubCategoryInfo(item_ctgy, normal_sub_ctgy_info);

            // The quest phase is refreshed after every delete through this overload, even when the
            // collection removed nothing.
            GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.OBTAIN);
            return;
        }

        // エクイップインベントリコレクションへ追加
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            EquipData equip_data = equip_list.Get(_handle);
            GDSItemConfig.CATEGORY item_ctgy = equip_data != null ? GDSItemConfig.GetCategory(equip_data.item_id) : GDSItemConfig.CATEGORY.NONE;

            GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO equip_sub_ctgy_info;
            equip_sub_ctgy_info = GetEquipSubCategoryInfo(equip_list, item_ctgy);
            equip_list.DeleteItem(ref _handle, _num, equip_sub_ctgy_info);
            ReflectEquipSubCategoryInfo(item_ctgy, equip_sub_ctgy_info);

            GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.OBTAIN);
            return;
        }
    }


    // アイテム破棄(アイテムID指定版)
    public void DeleteItem(uint _item_id, uint _num = 1)
    {
        // フェアリーコインの場合は所持数を減らすだけ。特殊処理なのでここで書く。
        if (_item_id == 10100011)
        {
            // This one ID is not kept in any collection; its count lives in PlayerData, so
            // deleting only lowers that count.
            PlayDataManager.PlayerData.DecFairyCoin((int)_num);
            return;
        }
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        // Only the carried list for the category is searched. Units in bank or overflow lists are
        // not removed here, and DeleteOverItem covers the overflow lists.
        INV_CATEGORY inv_ctgy = GetCategory(item_ctgy);

        // ノーマルインベントリコレクション追加
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO normal_sub_ctgy_info;
            normal_sub_ctgy_info = GetNormalSubCategoryInfo(normal_list, item_ctgy);
            normal_list.DeleteItem(_item_id, _num, normal_sub_ctgy_info);
            ReflectNormalSubCategoryInfo(item_ctgy, normal_sub_ctgy_info);

            GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.OBTAIN);
            return;
        }

        // エクイップインベントリコレクションへ追加
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO equip_sub_ctgy_info;
            equip_sub_ctgy_info = GetEquipSubCategoryInfo(equip_list, item_ctgy);
            equip_list.DeleteItem(_item_id, _num, equip_sub_ctgy_info);
            ReflectEquipSubCategoryInfo(item_ctgy, equip_sub_ctgy_info);

            GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.OBTAIN);
            return;
        }
    }



    // 溢れアイテム破棄
    public void DeleteOverItem(uint _item_id, uint _num = 1)
    {
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        // Only CONSUME, MATERIAL, WEAPON and ARMOR have overflow lists; every other category maps
        // to NONE, neither list matches, and the call does nothing. Unlike DeleteItem, no quest
        // phase update follows.
        INV_CATEGORY inv_ctgy = GetOverCategory(item_ctgy);

        // ノーマルインベントリコレクション追加
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO normal_sub_ctgy_info;
            normal_sub_ctgy_info = GetNormalSubCategoryInfo(normal_list, item_ctgy);
            normal_list.DeleteItem(_item_id, _num, normal_sub_ctgy_info);
            ReflectNormalSubCategoryInfo(item_ctgy, normal_sub_ctgy_info);
            return;
        }

        // エクイップインベントリコレクションへ追加
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO equip_sub_ctgy_info;
            equip_sub_ctgy_info = GetEquipSubCategoryInfo(equip_list, item_ctgy);
            equip_list.DeleteItem(_item_id, _num, equip_sub_ctgy_info);
            ReflectEquipSubCategoryInfo(item_ctgy, equip_sub_ctgy_info);
            return;
        }
    }


    // 全てのアイテム破棄
    public enum DEL_CATEGORY_BIT
    {
        /// <summary>
        /// Each bit sits at the position of its INV_CATEGORY value. Example: RECIPE is 3, so its
        /// bit is 1 &lt;&lt; 3 = 8. Overflow categories have no bit of their own and are cleared
        /// through NORMAL and EQUIP.
        /// </summary>
        NORMAL         = (1 << (int)INV_CATEGORY.NORMAL),
        EQUIP          = (1 << (int)INV_CATEGORY.EQUIP),
        IMPORTANT      = (1 << (int)INV_CATEGORY.IMPORTANT),
        RECIPE         = (1 << (int)INV_CATEGORY.RECIPE),
        OTHER          = (1 << (int)INV_CATEGORY.OTHER),

        BANK_NORMAL    = (1 << (int)INV_CATEGORY.BANK_NORMAL),
        BANK_EQUIP     = (1 << (int)INV_CATEGORY.BANK_EQUIP),
        BANK_IMPORTANT = (1 << (int)INV_CATEGORY.BANK_IMPORTANT),

        /// <summary>
        /// Combined masks: MENU_ALL covers the five carried lists, BANK_ALL the three bank lists,
        /// and ALL both groups. POUCH_ALL leaves out equipment, important items and recipes.
        /// </summary>
        MENU_ALL       = NORMAL | EQUIP | IMPORTANT | RECIPE | OTHER,
        BANK_ALL       = BANK_NORMAL | BANK_EQUIP | BANK_IMPORTANT,
        ALL            = MENU_ALL | BANK_ALL,
        EQUIP_ALL      = EQUIP | BANK_EQUIP,
        POUCH_ALL      = NORMAL | OTHER,
        POUCH_ALL_IMPORTANT = POUCH_ALL | IMPORTANT,
    }
    /// <summary>
    /// Each set bit clears its list. NORMAL and EQUIP also clear their overflow lists and zero
    /// their two sub-category counters, and the bank normal and equip bits zero the BANK_*
    /// counters. Counters must be reset here because they are kept outside the collections and
    /// would otherwise survive the clear.
    /// </summary>
    public void DeleteAll(DEL_CATEGORY_BIT _ctgy_bit = DEL_CATEGORY_BIT.ALL)
    {
        // ノーマルアイテム
        if ((_ctgy_bit & DEL_CATEGORY_BIT.NORMAL) > 0)
        {
            m_NormalList.DeleteAll();
            m_OverRecoverList.DeleteAll();
            m_OverMaterialList.DeleteAll();
            m_CategoryCounter[(int)CATEGORY_COUNT.RECOVER]  = 0;
            m_CategoryCounter[(int)CATEGORY_COUNT.MATERIAL] = 0;
        }

        // 装備アイテム
        if ((_ctgy_bit & DEL_CATEGORY_BIT.EQUIP) > 0)
        {
            m_EquipList.DeleteAll();
            m_OverWeaponList.DeleteAll();
            m_OverArmorList.DeleteAll();
            m_CategoryCounter[(int)CATEGORY_COUNT.WEAPON] = 0;
            m_CategoryCounter[(int)CATEGORY_COUNT.ARMOR]  = 0;
        }

        // 重要アイテム
        if ((_ctgy_bit & DEL_CATEGORY_BIT.IMPORTANT) > 0)
        {
            m_ImportantList.DeleteAll();
        }

        // レシピ
        if ((_ctgy_bit & DEL_CATEGORY_BIT.RECIPE) > 0)
        {
            m_RecipeList.DeleteAll();
        }

        // その他
        if ((_ctgy_bit & DEL_CATEGORY_BIT.OTHER) > 0)
        {
            m_OtherList.DeleteAll();
        }

        // 預かりノーマルアイテム
        if ((_ctgy_bit & DEL_CATEGORY_BIT.BANK_NORMAL) > 0)
        {
            m_BankNormalList.DeleteAll();
            m_CategoryCounter[(int)CATEGORY_COUNT.BANK_RECOVER]  = 0;
            m_CategoryCounter[(int)CATEGORY_COUNT.BANK_MATERIAL] = 0;
        }

        // 預かり装備アイテム
        if ((_ctgy_bit & DEL_CATEGORY_BIT.BANK_EQUIP) > 0)
        {
            m_BankEquipList.DeleteAll();
            m_CategoryCounter[(int)CATEGORY_COUNT.BANK_WEAPON] = 0;
            m_CategoryCounter[(int)CATEGORY_COUNT.BANK_ARMOR]  = 0;
        }

        // 預かり重要アイテム
        if ((_ctgy_bit & DEL_CATEGORY_BIT.BANK_IMPORTANT) > 0)
        {
            m_BankImportantList.DeleteAll();
        }
    }


    // アイテム分割
    public INVENTORY_HANDLE DivideItem(
        INVENTORY_HANDLE _src_hdl,
        uint _num = 1
    ) {
        // Splits _num units off the stack at _src_hdl into a new slot of the same list. It returns
        // the new handle, or handle 0 when the split fails or the Type names no list.
        INV_CATEGORY inv_ctgy = (INV_CATEGORY)_src_hdl.Type;

        INVENTORY_HANDLE new_handle = new INVENTORY_HANDLE(0);

        // ノーマルインベントリコレクション分割
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            NormalData src_normal_data = normal_list.Get(_src_hdl);
            GDSItemConfig.CATEGORY item_ctgy = src_normal_data != null ? GDSItemConfig.GetCategory(src_normal_data.item_id) : GDSItemConfig.CATEGORY.NONE;

            // サブカテゴリ
            GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO normal_sub_ctgy_info;
            normal_sub_ctgy_info = GetNormalSubCategoryInfo(normal_list, item_ctgy);

            // アイテム分割
            NormalData new_normal_data = new NormalData();
            // The collection fills new_normal_data by ref on success. The counter is written back
            // whether or not the split worked, because the info may have been changed either way.
            if (normal_list.DivideItem(
                    ref new_normal_data,
                    _src_hdl,
                    _num,
                    normal_sub_ctgy_info
            ))
            {
                new_handle = new_normal_data.handle;
            }

            // カテゴリ情報を反映
            ReflectNormalSubCategoryInfo(item_ctgy, normal_sub_ctgy_info);

            return new_handle;
        }

        // エクイップインベントリコレクション分割
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            EquipData src_equip_data = equip_list.Get(_src_hdl);
            GDSItemConfig.CATEGORY item_ctgy = src_equip_data != null ? GDSItemConfig.GetCategory(src_equip_data.item_id) : GDSItemConfig.CATEGORY.NONE;

            // サブカテゴリ
            GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO equip_sub_ctgy_info;
            equip_sub_ctgy_info = GetEquipSubCategoryInfo(equip_list, item_ctgy);

            // アイテム分割
            EquipData new_equip_data = new EquipData();
            if (equip_list.DivideItem(
                    ref new_equip_data,
                    _src_hdl,
                    _num,
                    equip_sub_ctgy_info
            ))
            {
                new_handle = new_equip_data.handle;
            }

            // カテゴリ情報を反映
            ReflectEquipSubCategoryInfo(item_ctgy, equip_sub_ctgy_info);

            return new_handle;
        }

        return new_handle;
    }


    // アイテムスタック統合(substituteは、同一アイテム取得時にすでに取得している、並びを崩したくないスタックのため、オーダー情報は使わない) & _numには(uint)-1を入れれば最大個数できる
    public void UnitItem(INVENTORY_HANDLE _dest_hdl, ref INVENTORY_HANDLE _src_hdl, uint _num = uint.MaxValue)
    {
        // Merges up to _num units from the source stack into the destination stack; the default
        // uint.MaxValue asks for all of them. The sub-category info comes from the source list,
        // and UniteItem runs on the source collection with the destination's data object, so the
        // two handles may name different lists of the same kind.
        INV_CATEGORY src_inv_ctgy = (INV_CATEGORY)_src_hdl.Type;
        INV_CATEGORY dest_inv_ctgy = (INV_CATEGORY)_dest_hdl.Type;

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> src_normal_list = GetNormalDataList(src_inv_ctgy);
        GDDInventoryCollection<NormalData> dest_normal_list = GetNormalDataList(dest_inv_ctgy);
        // For any pair of handles, at most one of the two blocks runs. A normal handle paired with
        // an equipment handle matches neither block and nothing happens.
        if (src_normal_list != null && dest_normal_list != null)
        {
            NormalData src_normal_data = src_normal_list.Get(_src_hdl);
            NormalData dest_normal_data = dest_normal_list.Get(_dest_hdl);

            GDSItemConfig.CATEGORY item_ctgy = src_normal_data != null ? GDSItemConfig.GetCategory(src_normal_data.item_id) : GDSItemConfig.CATEGORY.NONE;

            // サブカテゴリ
            GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO normal_sub_ctgy_info;
            normal_sub_ctgy_info = GetNormalSubCategoryInfo(src_normal_list, item_ctgy);

            // アイテムスタック統合
            src_normal_list.UniteItem(
                dest_normal_data,
                src_normal_data,
                ref _src_hdl,
                _num,
                normal_sub_ctgy_info
            );

            // カテゴリ情報を反映
            ReflectNormalSubCategoryInfo(item_ctgy, normal_sub_ctgy_info);
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> src_equip_list = GetEquipDataList(src_inv_ctgy);
        GDDInventoryCollection<EquipData> dest_equip_list = GetEquipDataList(dest_inv_ctgy);
        if (src_equip_list != null && dest_equip_list != null)
        {
            EquipData src_equip_data = src_equip_list.Get(_src_hdl);
            EquipData dest_equip_data = dest_equip_list.Get(_dest_hdl);

            GDSItemConfig.CATEGORY item_ctgy = src_equip_data != null ? GDSItemConfig.GetCategory(src_equip_data.item_id) : GDSItemConfig.CATEGORY.NONE;

            // サブカテゴリ
            GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO equip_sub_ctgy_info;
            equip_sub_ctgy_info = GetEquipSubCategoryInfo(src_equip_list, item_ctgy);

            // アイテムスタック統合
            src_equip_list.UniteItem(
                dest_equip_data,
                src_equip_data,
                ref _src_hdl,
                _num,
                equip_sub_ctgy_info
            );

            // カテゴリ情報を反映
            ReflectEquipSubCategoryInfo(item_ctgy, equip_sub_ctgy_info);
        }
    }


    // 並び替え(_srcに空きがあるスロットインデックスを指定し、移動なしのためオーダー自体は変えない) _srcが指定バッグと違った場合動かず
    public void SwapOrder(short _dest_idx, INVENTORY_HANDLE _src_hdl)
    {
        // Moves the entry at _src_hdl to slot index _dest_idx inside the list named by the
        // handle's Type. The order index is handled inside the collection.
        INV_CATEGORY src_inv_ctgy = (INV_CATEGORY)_src_hdl.Type;

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(src_inv_ctgy);
        if (normal_list != null)
        {
            normal_list.SwapOrder(_dest_idx, _src_hdl);
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(src_inv_ctgy);
        if (equip_list != null)
        {
            equip_list.SwapOrder(_dest_idx, _src_hdl);
        }
    }
    public void SwapOrder(
        INVENTORY_HANDLE _dest_hdl,
        INVENTORY_HANDLE _src_hdl
    ) {
        // Only the source handle's Type picks the list. The destination handle is passed through
        // for the collection to resolve, so both handles are expected to belong to the same list.
        INV_CATEGORY src_inv_ctgy = (INV_CATEGORY)_src_hdl.Type;

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(src_inv_ctgy);
        if (normal_list != null)
        {
            normal_list.SwapOrder(_dest_hdl, _src_hdl);
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(src_inv_ctgy);
        if (equip_list != null)
        {
            equip_list.SwapOrder(_dest_hdl, _src_hdl);
        }
    }



    // アイテム所持数取得
    public uint GetItemNum(uint _item_id)
    {
        // The same special ID as in DeleteItem: its count is read from PlayerData and no
        // collection is searched.
        if (_item_id == 10100011)
        {
            return (uint)(PlayDataManager.PlayerData.FairyCoinNum);
        }
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        // Only the carried list for the category is counted, so units in overflow or bank lists
        // are not included. GetOverItemNum and GetBankItemNum count those.
        INV_CATEGORY inv_ctgy = GetCategory(item_ctgy);

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            return normal_list.GetItemNum(_item_id);
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.GetItemNum(_item_id);
        }

        return 0u;
    }


    // 預かりアイテム所持数取得
    public uint GetBankItemNum(uint _item_id)
    {
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        // Same lookup as GetItemNum, but in the bank list chosen by GetBankCategory, so no special
        // ID is handled here.
        INV_CATEGORY inv_ctgy = GetBankCategory(item_ctgy);

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            return normal_list.GetItemNum(_item_id);
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.GetItemNum(_item_id);
        }

        return 0u;
    }


    // 溢れアイテム所持数取得
    public uint GetOverItemNum(uint _item_id)
    {
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        // Categories without an overflow list map to NONE, and the method returns 0 for them.
        INV_CATEGORY inv_ctgy = GetOverCategory(item_ctgy);

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            return normal_list.GetItemNum(_item_id);
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.GetItemNum(_item_id);
        }

        return 0u;
    }


    // 自分職業保有数取得
    public uint GetSelfMakeEquipNum(uint _item_id)
    {
        // 装備以外
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        // Only WEAPON and ARMOR IDs can be counted here; other categories return 0 without
        // searching.
        if (item_ctgy != GDSItemConfig.CATEGORY.WEAPON &&
            item_ctgy != GDSItemConfig.CATEGORY.ARMOR)
        {
            return 0u;
        }

        // 装備の場合
        INV_CATEGORY inv_ctgy = GetCategory(item_ctgy);

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            uint num = 0;

            foreach (EquipData ed in equip_list.Array)
            {
                if (ed == null)
                {
                    continue;
                }
                if (ed.item_id == _item_id)
                {
                    // An entry counts once per slot, not per stack unit, when it is flagged as
                    // self-made or its producer_code equals the player's InvitationCode. Example:
                    // three matching slots give 3 regardless of their stack sizes.
                    if (ed.is_self_make ||
                        ed.producer_code == PlayDataManager.PlayerData.InvitationCode)
                    {
                        ++num;
                    }
                }
            }
            return num;
        }

        return 0u;
    }



    // 特許アイテム所持数取得
    public uint GetPatentItemNum(uint _item_id)
    {
        // The count comes from the collection's GetPatentItemNum on the carried list for the
        // category. GetAddableItemNum also uses it as the base of its estimate.
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        INV_CATEGORY inv_ctgy = GetCategory(item_ctgy);

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            return normal_list.GetPatentItemNum(_item_id);
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.GetPatentItemNum(_item_id);
        }

        return 0u;
    }


    // 預かり品特許アイテム所持数取得
    public uint GetBankPatentItemNum(uint _item_id)
    {
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        // The bank counterpart of GetPatentItemNum, using the list chosen by GetBankCategory.
        INV_CATEGORY inv_ctgy = GetBankCategory(item_ctgy);

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            return normal_list.GetPatentItemNum(_item_id);
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.GetPatentItemNum(_item_id);
        }

        return 0u;
    }


    // 追加可能アイテム数取得
    public uint GetAddableItemNum(uint _item_id)
    {
        // アイテム情報取得
        GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(_item_id);
        // Unknown IDs return 0, meaning nothing can be added.
        if (item_info == null)
        {
            return 0u;
        }

        // 各ロケーションから開くインベントリのカテゴリが同じであり、そのカテゴリ毎に溢れ先が共通なので、
        // 他の領域にあるかの確認はスタック重複許容数での最大数チェックだけ行う

        uint empty_stack_num = 0u;
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        INV_CATEGORY inv_ctgy = GetCategory(item_ctgy);

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            // GetFreeCount is taken from the carried list only, and exactly one of the two lists
            // matches. Overflow space is not counted, as the comment above explains.
            empty_stack_num += normal_list.GetFreeCount();
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            empty_stack_num += equip_list.GetFreeCount();
        }

        // 残りのスロット空き上限を最大所持量とし、現所持量を足して現所持できる数を個数とする
        uint ret_num = GetPatentItemNum(_item_id) + (empty_stack_num * item_info.stack_group);

        // クランプ処理
        if (ret_num > item_info.stack_max &&
            item_info.stack_max > 0)
        {
            // Estimate = GetPatentItemNum + free slots × stack_group, clamped when stack_max is
            // non-zero. Example: a count of 5, 2 free slots and stack_group 99 give 203. If
            // stack_max is 99, the result becomes 99 − GetItemNum, which is 94 if 5 are carried.
            // stack_max 0 means no clamp.
            ret_num = item_info.stack_max - GetItemNum(_item_id);
        }

        return ret_num;
    }


    // 所持マテリアル数（取得用マテリアルが含まれる以上の品質のマテリアルの合計）
    public uint GetMaterialItemNumContainsUpperQuality(uint _item_id)
    {
        // Only MATERIAL IDs are summed; any other category returns 0.
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        if ( item_ctgy != GDSItemConfig.CATEGORY.MATERIAL ) {
            return 0;
        }

        INV_CATEGORY inv_ctgy = GetCategory(item_ctgy);

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list == null) {
            return 0;
        }

        uint ret_num = 0;

        // Dividing and multiplying by 10 zeroes the last decimal digit, so quality variants are
        // assumed to differ only in that digit. Example: for a hypothetical ID 5012 with quality
        // 2, the loop sums IDs 5012 and 5013.
        uint item_id_low = (_item_id / 10) * 10;
        uint quality     = GDSItemConfig.GetQuality(_item_id);

        // Qualities run up to 3 inclusive. A quality above 3 skips the loop and returns 0.
        for (uint i = quality; i <= 3; ++i) {
            ret_num += normal_list.GetItemNum(item_id_low + i);
        }

        return ret_num;
    }

    

    // インベントリ現最大所持数取得
    public int GetInvCategoryMaxNum(INV_CATEGORY _inv_ctgy)
    {
        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(_inv_ctgy);
        if (normal_list != null)
        {
            // MaxNum is the collection's own figure, as opposed to LimitNum, which
            // SetInvCategoryLimitNum changes at run time.
            return normal_list.MaxNum;
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(_inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.MaxNum;
        }

        return 0;
    }


    // インベントリ所持数上限取得
    public int GetInvCategoryLimitNum(INV_CATEGORY _inv_ctgy)
    {
        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(_inv_ctgy);
        if (normal_list != null)
        {
            return normal_list.LimitNum;
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(_inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.LimitNum;
        }

        return 0;
    }


    // インベントリ所持数上限設定
    public void SetInvCategoryLimitNum(INV_CATEGORY _inv_ctgy, int _limit_num)
    {
        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(_inv_ctgy);
        if (normal_list != null)
        {
            // At most one of the two lists matches a category, and an unmapped category changes
            // nothing. ReflectLimiNum sets these limits for four lists from PlayDataManager.
            normal_list.LimitNum = _limit_num;
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(_inv_ctgy);
        if (equip_list != null)
        {
            equip_list.LimitNum = _limit_num;
        }
    }


    // インベントリ所持数取得
    public int GetInvCategoryCount(INV_CATEGORY _inv_ctgy)
    {
        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(_inv_ctgy);
        if (normal_list != null)
        {
            // Count is the collection's own figure for the list named by _inv_ctgy.
            return normal_list.Count;
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(_inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.Count;
        }

        return 0;
    }


    // 溢れインベントリ所持数取得
    public int GetOverInvCategoryCount(GDSItemConfig.CATEGORY _item_ctgy)
    {
        // Takes an item category, not an inventory category. Categories with no overflow list
        // return 0.
        INV_CATEGORY inv_ctgy = GetOverCategory(_item_ctgy);

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            return normal_list.Count;
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.Count;
        }

        return 0;
    }




    // ハンドルからノーマルデータを取得
    public NormalData GetNormalData(INVENTORY_HANDLE _hdl)
    {
        // EquipData derives from NormalData, so this also returns equipment entries typed as
        // NormalData. Null handles and Types naming no list give null.
        if (_hdl.IsNull)
        {
            return null;
        }
        INV_CATEGORY inv_ctgy = (INV_CATEGORY)_hdl.Type;

        // ノーマルリスト
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            return normal_list.Get(_hdl);
        }

        // エクイップリスト
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.Get(_hdl);
        }

        return null;
    }


    // ハンドルからエクイップデータを取得
    public EquipData GetEquipData(INVENTORY_HANDLE _hdl)
    {
        // Only equipment lists are searched, so a handle into a normal list returns null here.
        if (_hdl.IsNull)
        {
            return null;
        }
        INV_CATEGORY inv_ctgy = (INV_CATEGORY)_hdl.Type;

        // エクイップリスト
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.Get(_hdl);
        }

        return null;
    }


    // ハンドルからアイテムIDを取得
    public uint GetItemID(INVENTORY_HANDLE _hdl)
    {
        // Returns 0 for a null handle or a handle that no longer resolves, because GetNormalData
        // returns null for both.
        NormalData normal_data = GetNormalData(_hdl);
        if (normal_data == null)
        {
            return 0u;
        }
        return normal_data.item_id;
    }


    // 装備フラグ設定(フラグ変更する操作に対してクリアするのにすごくめんどくさいので...)
    public bool SetEquipFlag(INVENTORY_HANDLE _hdl, bool _val)
    {
        // Only the flag on the entry changes. Nothing moves between lists, and false means the
        // handle is not an equipment entry.
        EquipData equip_data = GetEquipData(_hdl);
        if (equip_data == null)
        {
            return false;
        }
        equip_data.is_equip = _val;
        return true;
    }


    // BP追加
    public bool AddEquipBp(INVENTORY_HANDLE _hdl, ushort _bp)
    {
        EquipData equip_data = GetEquipData(_hdl);
        if (equip_data == null)
        {
            return false;
        }
        // Returns true only when the added BP raised the item's level. See AddBp for how the level
        // and remaining BP change.
        return equip_data.AddBp(_bp);
    }


    // 特技追加
    public bool SetEquipSkill(
        INVENTORY_HANDLE _hdl,
        int _slot_idx,
        int _type,
        int _param_val
    ) {
        // スロット数取得
        if (_slot_idx < 0 || _slot_idx >= 4)
        {
            // Slot indexes 0–3 match the four-entry eskill_list that every EquipData is built
            // with.
            return false;
        }

        // 装備アイテムデータを取得
        EquipData equip_data = GetEquipData(_hdl);
        if (equip_data == null)
        {
            return false;
        }

        // 特技登録
        equip_data.eskill_list[_slot_idx] =
            new GDSItemConfig.EquipSkill()
            {
                type = _type,
                param_val = _param_val,
            };
        return true;
    }


    // ハンドル検索
    public INVENTORY_HANDLE[] SearchHandle(uint _item_id)
    {
        // Only the carried list for the item's category is searched; bank and overflow handles are
        // not returned.
        GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(_item_id);
        INV_CATEGORY inv_ctgy = GetCategory(item_ctgy);

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            return normal_list.SearchHandle(_item_id);
        }

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.SearchHandle(_item_id);
        }

        return null;
    }


    // サーバIDからハンドル検索
    public INVENTORY_HANDLE SearchHandleByServerID(
        string _srv_id,
        INV_CATEGORY _ctgy = INV_CATEGORY.EQUIP
    ) {
        // An unparseable or empty string becomes the empty GUID. That equals the SrvID of any
        // entry whose server ID was never set, so the first such entry's handle is returned. With
        // no match, or if _ctgy is not an equipment list, handle 0 is returned.
        EquipData.ServerID srv_id = new EquipData.ServerID(_srv_id);

        // 装備インベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(_ctgy);
        if (equip_list != null)
        {
            foreach (EquipData ed in equip_list.Array)
            {
                if (ed == null)
                {
                    continue;
                }

                // サーバIDが一致したらハンドルを返す
                if (ed.SrvID == srv_id)
                {
                    return ed.handle;
                }
            }
        }

        return new INVENTORY_HANDLE(0);
    }


    // オーダー設定
    public bool SetOrder(
        INVENTORY_HANDLE _hdl,
        short _order_idx
    ) {
        // Null handles are rejected here, before the collection is asked to set the order index.
        if (_hdl.IsNull)
        {
            return false;
        }
        INV_CATEGORY inv_ctgy = (INV_CATEGORY)_hdl.Type;

        // ノーマルリスト
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            return normal_list.SetOrder(_hdl, _order_idx);
        }

        // エクイップリスト
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            return equip_list.SetOrder(_hdl, _order_idx);
        }

        return false;
    }




    // カテゴリ取得(ノーマルリスト、上記の機能だけ関数化)
    private GDDInventoryCollection<NormalData> GetNormalDataList(INV_CATEGORY _ctgy)
    {
        GDDInventoryCollection<NormalData> normal_list = null;

        // Maps the eight categories stored as NormalData. EQUIP, the two equipment overflow lists,
        // BANK_EQUIP, NUM, NONE and MAX all give null, and callers use that null to try
        // GetEquipDataList next.
        switch (_ctgy)
        {
        case INV_CATEGORY.NORMAL:
            normal_list = m_NormalList;
            break;
        case INV_CATEGORY.IMPORTANT:
            normal_list = m_ImportantList;
            break;
        case INV_CATEGORY.RECIPE:
            normal_list = m_RecipeList;
            break;
        case INV_CATEGORY.OTHER:
            normal_list = m_OtherList;
            break;
        case INV_CATEGORY.OVER_RECOVER:
            normal_list = m_OverRecoverList;
            break;
        case INV_CATEGORY.OVER_MATERIAL:
            normal_list = m_OverMaterialList;
            break;
        case INV_CATEGORY.BANK_NORMAL:
            normal_list = m_BankNormalList;
            break;
        case INV_CATEGORY.BANK_IMPORTANT:
            normal_list = m_BankImportantList;
            break;
        default:
            break;
        }

        return normal_list;
    }


    // カテゴリ取得(エクイップリスト、上記の機能だけ関数化)
    private GDDInventoryCollection<EquipData> GetEquipDataList(INV_CATEGORY _ctgy)
    {
        GDDInventoryCollection<EquipData> equip_list = null;

        // Maps the four equipment categories; every other value gives null.
        switch (_ctgy)
        {
        case INV_CATEGORY.EQUIP:
            equip_list = m_EquipList;
            break;
        case INV_CATEGORY.OVER_WEAPON:
            equip_list = m_OverWeaponList;
            break;
        case INV_CATEGORY.OVER_ARMOR:
            equip_list = m_OverArmorList;
            break;
        case INV_CATEGORY.BANK_EQUIP:
            equip_list = m_BankEquipList;
            break;
        default:
            break;
        }

        return equip_list;
    }


    // インベントリカテゴリ取得
    public enum INV_CATEGORY
    {
        // ロケーション保存値(データ削除を想定しないとき増えたら最後尾に付け加える){
        // メニューインベントリ
        NORMAL            = 0,
        /// <summary>
        /// Values 0–11 match the collection IDs in the field initializers and the Type stored in
        /// handles and save data, so existing members must keep their numbers.
        /// </summary>
        EQUIP,
        IMPORTANT,
        RECIPE,
        OTHER,

        // 溢れ
        OVER_RECOVER,
        OVER_MATERIAL,
        OVER_WEAPON,
        OVER_ARMOR,

        // 倉庫
        BANK_NORMAL,
        BANK_EQUIP,
        BANK_IMPORTANT,

        // その他
        NUM,
        /// <summary>
        /// NONE is 13 and names no list. GetOverCategory returns it for items with no overflow
        /// list, and GetCategoryCount and the DEL bits never use it.
        /// </summary>
        NONE,
        MAX = 15,
        // ロケーション保存値(データ削除を想定しないとき増えたら最後尾に付け加える)}
    }
    /// <summary>
    /// Unlisted categories, NONE included, fall to OTHER, so a carried list is always chosen.
    /// </summary>
    public static INV_CATEGORY GetCategory(GDSItemConfig.CATEGORY _item_ctgy)
    {
        switch (_item_ctgy)
        {
        case GDSItemConfig.CATEGORY.CHARGE:
            return INV_CATEGORY.OTHER;
        case GDSItemConfig.CATEGORY.CONSUME:
            return INV_CATEGORY.NORMAL;
        case GDSItemConfig.CATEGORY.MATERIAL:
            return INV_CATEGORY.NORMAL;
        case GDSItemConfig.CATEGORY.WEAPON:
            return INV_CATEGORY.EQUIP;
        case GDSItemConfig.CATEGORY.ARMOR:
            return INV_CATEGORY.EQUIP;
        case GDSItemConfig.CATEGORY.SKILL_RUNE:
            return INV_CATEGORY.OTHER;
        case GDSItemConfig.CATEGORY.ABILITY_RUNE:
            return INV_CATEGORY.OTHER;
        case GDSItemConfig.CATEGORY.IMPORTANT:
            return INV_CATEGORY.IMPORTANT;
        case GDSItemConfig.CATEGORY.QUEST:
            return INV_CATEGORY.IMPORTANT;
        case GDSItemConfig.CATEGORY.RECIPE_RECOVER:
            return INV_CATEGORY.RECIPE;
        case GDSItemConfig.CATEGORY.RECIPE_MATERIAL:
            return INV_CATEGORY.RECIPE;
        case GDSItemConfig.CATEGORY.RECIPE_WEAPON:
            return INV_CATEGORY.RECIPE;
        case GDSItemConfig.CATEGORY.RECIPE_ARMOR:
            return INV_CATEGORY.RECIPE;
        case GDSItemConfig.CATEGORY.RECIPE_IMPORTANT:
            return INV_CATEGORY.RECIPE;
        case GDSItemConfig.CATEGORY.RECIPE_QUEST:
            return INV_CATEGORY.RECIPE;
        default:
            break;
        }
        return INV_CATEGORY.OTHER;
    }


    // インベントリカテゴリ取得
    public static INV_CATEGORY GetOverCategory(GDSItemConfig.CATEGORY _item_ctgy)
    {
        // Only CONSUME, MATERIAL, WEAPON and ARMOR have overflow lists, matching
        // GetOverNormalDataList and GetOverEquipDataList; everything else gives NONE.
        switch (_item_ctgy)
        {
        case GDSItemConfig.CATEGORY.CHARGE:
            return INV_CATEGORY.NONE;
        case GDSItemConfig.CATEGORY.CONSUME:
            return INV_CATEGORY.OVER_RECOVER;
        case GDSItemConfig.CATEGORY.MATERIAL:
            return INV_CATEGORY.OVER_MATERIAL;
        case GDSItemConfig.CATEGORY.WEAPON:
            return INV_CATEGORY.OVER_WEAPON;
        case GDSItemConfig.CATEGORY.ARMOR:
            return INV_CATEGORY.OVER_ARMOR;
        case GDSItemConfig.CATEGORY.SKILL_RUNE:
            return INV_CATEGORY.NONE;
        case GDSItemConfig.CATEGORY.ABILITY_RUNE:
            return INV_CATEGORY.NONE;
        case GDSItemConfig.CATEGORY.IMPORTANT:
            return INV_CATEGORY.NONE;
        case GDSItemConfig.CATEGORY.QUEST:
            return INV_CATEGORY.NONE;
        case GDSItemConfig.CATEGORY.RECIPE_RECOVER:
            return INV_CATEGORY.NONE;
        case GDSItemConfig.CATEGORY.RECIPE_MATERIAL:
            return INV_CATEGORY.NONE;
        case GDSItemConfig.CATEGORY.RECIPE_WEAPON:
            return INV_CATEGORY.NONE;
        case GDSItemConfig.CATEGORY.RECIPE_ARMOR:
            return INV_CATEGORY.NONE;
        case GDSItemConfig.CATEGORY.RECIPE_IMPORTANT:
            return INV_CATEGORY.NONE;
        case GDSItemConfig.CATEGORY.RECIPE_QUEST:
            return INV_CATEGORY.NONE;
        default:
            break;
        }
        return INV_CATEGORY.NONE;
    }


    // インベントリ預かり倉庫カテゴリ取得
    public static INV_CATEGORY GetBankCategory(GDSItemConfig.CATEGORY _item_ctgy)
    {
        // Consumables and materials go to BANK_NORMAL, weapons and armor to BANK_EQUIP, and every
        // other category, unlisted ones included, to BANK_IMPORTANT.
        switch (_item_ctgy)
        {
        case GDSItemConfig.CATEGORY.CHARGE:
            return INV_CATEGORY.BANK_IMPORTANT;
        case GDSItemConfig.CATEGORY.CONSUME:
            return INV_CATEGORY.BANK_NORMAL;
        case GDSItemConfig.CATEGORY.MATERIAL:
            return INV_CATEGORY.BANK_NORMAL;
        case GDSItemConfig.CATEGORY.WEAPON:
            return INV_CATEGORY.BANK_EQUIP;
        case GDSItemConfig.CATEGORY.ARMOR:
            return INV_CATEGORY.BANK_EQUIP;
        case GDSItemConfig.CATEGORY.SKILL_RUNE:
            return INV_CATEGORY.BANK_IMPORTANT;
        case GDSItemConfig.CATEGORY.ABILITY_RUNE:
            return INV_CATEGORY.BANK_IMPORTANT;
        case GDSItemConfig.CATEGORY.IMPORTANT:
            return INV_CATEGORY.BANK_IMPORTANT;
        case GDSItemConfig.CATEGORY.QUEST:
            return INV_CATEGORY.BANK_IMPORTANT;
        case GDSItemConfig.CATEGORY.RECIPE_RECOVER:
            return INV_CATEGORY.BANK_IMPORTANT;
        case GDSItemConfig.CATEGORY.RECIPE_MATERIAL:
            return INV_CATEGORY.BANK_IMPORTANT;
        case GDSItemConfig.CATEGORY.RECIPE_WEAPON:
            return INV_CATEGORY.BANK_IMPORTANT;
        case GDSItemConfig.CATEGORY.RECIPE_ARMOR:
            return INV_CATEGORY.BANK_IMPORTANT;
        case GDSItemConfig.CATEGORY.RECIPE_IMPORTANT:
            return INV_CATEGORY.BANK_IMPORTANT;
        case GDSItemConfig.CATEGORY.RECIPE_QUEST:
            return INV_CATEGORY.BANK_IMPORTANT;
        default:
            break;
        }
        return INV_CATEGORY.BANK_IMPORTANT;
    }


    // インベントリカテゴリカウント
    public enum CATEGORY_COUNT
    {
        /// <summary>
        /// Indexes into m_CategoryCounter. NUM (8) sizes that array, and NONE marks an inventory
        /// and item category pair that has no counter.
        /// </summary>
        RECOVER      = 0,
        MATERIAL,
        WEAPON,
        ARMOR,

        BANK_RECOVER,
        BANK_MATERIAL,
        BANK_WEAPON,
        BANK_ARMOR,

        NUM,
        NONE,
    }
    // インベントリカテゴリ情報取得
    public static CATEGORY_COUNT GetCategoryCount(INV_CATEGORY _inv_ctgy, GDSItemConfig.CATEGORY _item_ctgy)
    {
        // Only NORMAL, EQUIP, BANK_NORMAL and BANK_EQUIP have counters, two each. Example: NORMAL
        // with MATERIAL gives MATERIAL (index 1), BANK_EQUIP with ARMOR gives BANK_ARMOR (index
        // 7), and OTHER with CHARGE gives NONE.
        switch (_inv_ctgy)
        {
        case INV_CATEGORY.NORMAL:
            switch (_item_ctgy)
            {
            case GDSItemConfig.CATEGORY.CONSUME:
                return CATEGORY_COUNT.RECOVER;
            case GDSItemConfig.CATEGORY.MATERIAL:
                return CATEGORY_COUNT.MATERIAL;
            default:
                break;
            }
            break;
            
        case INV_CATEGORY.EQUIP:
            switch (_item_ctgy)
            {
            case GDSItemConfig.CATEGORY.WEAPON:
                return CATEGORY_COUNT.WEAPON;
            case GDSItemConfig.CATEGORY.ARMOR:
                return CATEGORY_COUNT.ARMOR;
            default:
                break;
            }
            break;

        case INV_CATEGORY.BANK_NORMAL:
            switch (_item_ctgy)
            {
            case GDSItemConfig.CATEGORY.CONSUME:
                return CATEGORY_COUNT.BANK_RECOVER;
            case GDSItemConfig.CATEGORY.MATERIAL:
                return CATEGORY_COUNT.BANK_MATERIAL;
            default:
                break;
            }
            break;
            
        case INV_CATEGORY.BANK_EQUIP:
            switch (_item_ctgy)
            {
            case GDSItemConfig.CATEGORY.WEAPON:
                return CATEGORY_COUNT.BANK_WEAPON;
            case GDSItemConfig.CATEGORY.ARMOR:
                return CATEGORY_COUNT.BANK_ARMOR;
            default:
                break;
            }
            break;
            
        default:
            break;
        }

        return CATEGORY_COUNT.NONE;
    }


    // サブカテゴリ情報取得(ノーマルリスト)
    private GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO GetNormalSubCategoryInfo(
        GDDInventoryCollection<NormalData> _normal_list,
        GDSItemConfig.CATEGORY _item_ctgy
    ) {
        // サブカテゴリを使用しないならnull
        if (!_normal_list.IsUseSubCategory())
        {
            // A null result tells the collection to skip sub-category handling and tells
            // ReflectNormalSubCategoryInfo to skip the write-back.
            return null;
        }

        GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO ret_sub_ctgy_info = null;

        // アイテムカテゴリ毎の、インベントリのサブカテゴリ分類
        CATEGORY_COUNT ctgy_counter;
        // The list's Type is cast to INV_CATEGORY, which relies on the collection IDs matching the
        // enum values.
        ctgy_counter = GetCategoryCount((INV_CATEGORY)_normal_list.Type, _item_ctgy);

        // サブカテゴリが登録されている場合
        if (ctgy_counter != CATEGORY_COUNT.NONE)
        {
            // サブカテゴリ情報作成
            ret_sub_ctgy_info = new GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO();
            ret_sub_ctgy_info.m_InvCategory = (INV_CATEGORY)_normal_list.Type;
            ret_sub_ctgy_info.m_Category    = _item_ctgy;
            // The counter is copied in here, and the collection may change m_Count during the
            // operation. The matching Reflect call then copies it back. Every operation that gets
            // an info must be followed by that Reflect call with the same item category, or
            // m_CategoryCounter stays stale.
            ret_sub_ctgy_info.m_Count = m_CategoryCounter[(int)ctgy_counter];

            // 差分連結で配列生成しなくていいように溢れリストインターフェースに渡す
            if (!_normal_list.IsUseReserve())
            {
                ret_sub_ctgy_info.m_OverList = null;
            }
            else
            {
                // The overflow list is set only for lists with USE_RESERVE. It is null for CONSUME
                // and MATERIAL in any other case.
                ret_sub_ctgy_info.m_OverList = GetOverNormalDataList(_item_ctgy);
            }
        }

        return ret_sub_ctgy_info;
    }


    // サブカテゴリ情報取得(エクイップリスト)
    private GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO GetEquipSubCategoryInfo(
        GDDInventoryCollection<EquipData> _equip_list,
        GDSItemConfig.CATEGORY _item_ctgy
    ) {
        // サブカテゴリを使用しないならnull
        if (!_equip_list.IsUseSubCategory())
        {
            return null;
        }

        GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO ret_sub_ctgy_info = null;

        // アイテムカテゴリ毎の、インベントリのサブカテゴリ分類
        CATEGORY_COUNT ctgy_counter;
        ctgy_counter = GetCategoryCount((INV_CATEGORY)_equip_list.Type, _item_ctgy);

        // サブカテゴリが登録されている場合
        if (ctgy_counter != CATEGORY_COUNT.NONE)
        {
            // サブカテゴリ情報作成
            ret_sub_ctgy_info = new GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO();
            // Same construction as the normal version, with the counter taken from the WEAPON or
            // ARMOR index, or BANK_WEAPON or BANK_ARMOR for the bank list.
            ret_sub_ctgy_info.m_InvCategory = (INV_CATEGORY)_equip_list.Type; ;
            ret_sub_ctgy_info.m_Category    = _item_ctgy;
            ret_sub_ctgy_info.m_Count = m_CategoryCounter[(int)ctgy_counter];

            // 差分連結で配列生成しなくていいように溢れリストインターフェースに渡す
            if (!_equip_list.IsUseReserve())
            {
                ret_sub_ctgy_info.m_OverList = null;
            }
            else
            {
                // Only WEAPON and ARMOR get an overflow list here, via GetOverEquipDataList.
                ret_sub_ctgy_info.m_OverList = GetOverEquipDataList(_item_ctgy);
            }
        }

        return ret_sub_ctgy_info;
    }


    // カテゴリ情報を反映(ノーマルリスト)
    private void ReflectNormalSubCategoryInfo(
        GDSItemConfig.CATEGORY _item_ctgy,
        GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO _sub_category_info
    ) {
        // カテゴリ情報がない場合は反映もしない
        if (_sub_category_info == null)
        {
            return;
        }

        CATEGORY_COUNT ctgy_counter;
        // The counter index is worked out again from the inventory category stored in the info, so
        // the caller only needs to pass the same item category it used to build the info.
        ctgy_counter = GetCategoryCount(_sub_category_info.m_InvCategory, _item_ctgy);

        if (ctgy_counter != CATEGORY_COUNT.NONE)
        {
            // Example: adding one consumable to NORMAL with the RECOVER counter at 5. The info
            // starts at 5, and if the collection sets m_Count to 6, index 0 becomes 6.
            m_CategoryCounter[(int)ctgy_counter] = _sub_category_info.m_Count;
        }
    }


    // カテゴリ情報を反映(エクイップリスト)
    private void ReflectEquipSubCategoryInfo(
        GDSItemConfig.CATEGORY _item_ctgy,
        GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO _sub_category_info
    ) {
        // カテゴリ情報がない場合は反映もしない
        if (_sub_category_info == null)
        {
            return;
        }

        CATEGORY_COUNT ctgy_counter;
        ctgy_counter = GetCategoryCount(_sub_category_info.m_InvCategory, _item_ctgy);

        if (ctgy_counter != CATEGORY_COUNT.NONE)
        {
            // Same write-back for equipment counters; a null info or a NONE pairing leaves the
            // counters untouched.
            m_CategoryCounter[(int)ctgy_counter] = _sub_category_info.m_Count;
        }
    }


    // 溢れノーマルリスト取得
    private GDDInventoryCollection<NormalData> GetOverNormalDataList(GDSItemConfig.CATEGORY _item_ctgy)
    {
        // Used only to fill SUB_CATEGORY_INFO.m_OverList; categories without an overflow list give
        // null.
        switch (_item_ctgy)
        {
        case GDSItemConfig.CATEGORY.CONSUME:
            return m_OverRecoverList;
        case GDSItemConfig.CATEGORY.MATERIAL:
            return m_OverMaterialList;
        default:
            break;
        }
        return null;
    }


    // 溢れエクイップリスト取得
    private GDDInventoryCollection<EquipData> GetOverEquipDataList(GDSItemConfig.CATEGORY _item_ctgy)
    {
        switch (_item_ctgy)
        {
        case GDSItemConfig.CATEGORY.WEAPON:
            return m_OverWeaponList;
        case GDSItemConfig.CATEGORY.ARMOR:
            return m_OverArmorList;
        default:
            break;
        }
        return null;
    }


    // データ交換処理
    private INVENTORY_HANDLE[] TradeBank(
        ref INVENTORY_HANDLE _handle,
        uint _num = 1,
        ADD_ITEM_ATTR_BIT _attr = ADD_ITEM_ATTR_BIT.NONE
    ) {
        // Moves units between a carried list and a bank list by adding by item ID and then
        // deleting from the source. The direction comes from _attr: BANK adds into the bank list,
        // and NONE adds into the carried list.
        INV_CATEGORY inv_ctgy = (INV_CATEGORY)_handle.Type;

        // ノーマルインベントリコレクション
        GDDInventoryCollection<NormalData> normal_list = GetNormalDataList(inv_ctgy);
        if (normal_list != null)
        {
            NormalData normal_data = GetNormalData(_handle);
            if (normal_data == null)
            {
                return null;
            }

            // 交換情報取得(交換数は実在を超えないように)
            uint exchange_num = _num;
            // The move never asks for more than the source stack holds. Example: asking to move 15
            // from a stack of 10 moves 10.
            if (exchange_num > normal_data.stack_num)
            {
                exchange_num = normal_data.stack_num;
            }

            // 交換先ハンドル
            GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(normal_data.item_id);
            INV_CATEGORY tg_inv_ctgy;
            // The target is chosen by item category, not by the source handle, so the item may
            // land in any slot of the target list.
            tg_inv_ctgy = (_attr & ADD_ITEM_ATTR_BIT.BANK) != 0 ? GetBankCategory(item_ctgy) : GetCategory(item_ctgy);

            GDDInventoryCollection<NormalData> tg_normal_list = GetNormalDataList(tg_inv_ctgy);
            // A target that is not a normal list returns null before anything is added.
            if (tg_normal_list == null)
            {
                return null;
            }

            // 交換前の交換先アイテムの数
            uint before_num = tg_normal_list.GetItemNum(normal_data.item_id);

            // アイテムID指定して追加する。交換対象より重要度の高いものもスロットの分割ひとひとつ配置を変えるので、スロット指定して配置交換はなし
            INVENTORY_HANDLE[] ret_chg_hdl = AddItem(normal_data.item_id, exchange_num, _attr);

            // 交換成功時は交換先に追加した分引く
            if (ret_chg_hdl != null)
            {
                // 交換先に追加できた数の取得
                uint inc_num = tg_normal_list.GetItemNum(normal_data.item_id) - before_num;

                // 交換先に追加できた数に依存
                DeleteItem(ref _handle, inc_num);
            }

            // The source loses only what the target list gained. Example: the target held 3 and
            // holds 11 after AddItem, so 8 are deleted from the source. Units that AddItem placed
            // elsewhere are not counted in that difference.
            return ret_chg_hdl;
        }

        // エクイップインベントリコレクション
        GDDInventoryCollection<EquipData> equip_list = GetEquipDataList(inv_ctgy);
        if (equip_list != null)
        {
            EquipData equip_data = GetEquipData(_handle);
            if (equip_data == null)
            {
                return null;
            }

            // 交換情報取得(交換数は実在を超えないように)
            uint exchange_num = _num;
            // The same clamp as in the normal branch, against the equipment stack.
            if (exchange_num > equip_data.stack_num)
            {
                exchange_num = equip_data.stack_num;
            }

            // 交換先ハンドル
            GDSItemConfig.CATEGORY item_ctgy = GDSItemConfig.GetCategory(equip_data.item_id);
            INV_CATEGORY tg_inv_ctgy;
            tg_inv_ctgy = (_attr & ADD_ITEM_ATTR_BIT.BANK) != 0 ? GetBankCategory(item_ctgy) : GetCategory(item_ctgy);

            GDDInventoryCollection<EquipData> tg_equip_list = GetEquipDataList(tg_inv_ctgy);
            if (tg_equip_list == null)
            {
                // A non-equipment target list returns null before anything is added.
                return null;
            }

            // アイテムID指定して追加する。交換対象より重要度の高いものもスロットの分割ひとひとつ配置を変えるので、スロット指定して配置交換はなし
            INVENTORY_HANDLE[] ret_chg_hdl = AddItem(equip_data.item_id, exchange_num, _attr);

            // 交換成功時は交換元から交換数分引く
            if (ret_chg_hdl != null)
            {
                // AddItem creates fresh EquipData, so level, BP, producer, server ID and skills
                // are copied from the source onto every new handle.
                for (int i = 0; i < ret_chg_hdl.Length; ++i)
                {
                    EquipData chg_data = GetEquipData(ret_chg_hdl[i]);
                    if (chg_data == null)
                    {
                        continue;
                    }

                    // 交換先のいstack数個をコピー
                    chg_data.CopyEquipData(equip_data);
                }

                // Here the full exchange_num is deleted from the source, not a measured difference
                // as in the normal branch.
                DeleteItem(ref _handle, exchange_num);
            }

            return ret_chg_hdl;
        }

        return null;
    }


    // 預けイベント
    public INVENTORY_HANDLE[] PutBank(
        ref INVENTORY_HANDLE _handle,
        uint _num = 1
    ) {
        // Passing BANK makes TradeBank add into the bank list chosen by GetBankCategory.
        return TradeBank(ref _handle, _num, ADD_ITEM_ATTR_BIT.BANK);
    }


    // 引き出しイベント
    public INVENTORY_HANDLE[] TakeBank(
        ref INVENTORY_HANDLE _handle,
        uint _num = 1
    ) {
        // Passing NONE makes TradeBank add into the carried list chosen by GetCategory.
        return TradeBank(ref _handle, _num, ADD_ITEM_ATTR_BIT.NONE);
    }


    // コレクション満杯コールバック
    public void PushInvOver(INV_CATEGORY _inv_ctgy)
    {
        // Lifts at most one entry from an overflow list back into the carried NORMAL or EQUIP
        // list. Other categories are ignored.
        switch (_inv_ctgy)
        {
        case INV_CATEGORY.NORMAL:
            {
                // 比較用リストからチェックする
                GDSItemConfig.CATEGORY[] itemctgy_list =
                {
                    GDSItemConfig.CATEGORY.CONSUME,
                    GDSItemConfig.CATEGORY.MATERIAL,
                };

                // CONSUME is tried before MATERIAL, and WEAPON before ARMOR below. The loop stops
                // at the first successful PushOver, and only that category's counter is written
                // back.
                for (int i = 0; i < itemctgy_list.Length; ++i)
                {
                    GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO normal_sub_ctgy_info;
                    normal_sub_ctgy_info = GetNormalSubCategoryInfo(m_NormalList, itemctgy_list[i]);
                    // ひとつだけ溢れから上げられればいいためbreak
                    if (m_NormalList.PushOver(normal_sub_ctgy_info))
                    {
                        ReflectNormalSubCategoryInfo(itemctgy_list[i], normal_sub_ctgy_info);
                        break;
                    }
                }
            }
            break;
        case INV_CATEGORY.EQUIP:
            {
                // 比較用リストからチェックする
                GDSItemConfig.CATEGORY[] itemctgy_list =
                {
                    GDSItemConfig.CATEGORY.WEAPON,
                    GDSItemConfig.CATEGORY.ARMOR,
                };

                for (int i = 0; i < itemctgy_list.Length; ++i)
                {
                    GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO equip_sub_ctgy_info;
                    equip_sub_ctgy_info = GetEquipSubCategoryInfo(m_EquipList, itemctgy_list[i]);
                    // ひとつだけ溢れから上げられればいいためbreak
                    if (m_EquipList.PushOver(equip_sub_ctgy_info))
                    {
                        ReflectEquipSubCategoryInfo(itemctgy_list[i], equip_sub_ctgy_info);
                        break;
                    }
                }
            }
            break;
        default:
            break;
        }
    }


    // アイテムを拾えるフラグ前処理
    public void PushPossibleInvOver(INV_CATEGORY _inv_ctgy)
    {
        switch (_inv_ctgy)
        {
        case INV_CATEGORY.NORMAL:
            {
                // Calls PushInvOver once per free slot while any matching overflow list is
                // non-empty. Example: a limit of 100 and a count of 97 give up to three attempts.
                // A zero or negative gap gives none.
                int inv_count = GetInvCategoryLimitNum(_inv_ctgy) - GetInvCategoryCount(_inv_ctgy);

                for ( int i = 0 ; i < inv_count ; ++i ) {
                    // 移動してくる中に溢れがあったとき、移動させる必要がある
                    if (GetInvCategoryCount(INV_CATEGORY.OVER_RECOVER) > 0 ||
                        GetInvCategoryCount(INV_CATEGORY.OVER_MATERIAL) > 0)
                    {
                        // The call goes through PlayDataManager.InventoryStatus rather than this
                        // object directly, so it acts on whatever inventory that property returns.
                        PlayDataManager.InventoryStatus.PushInvOver(_inv_ctgy);
                    }
                }
            }
            break;
        case INV_CATEGORY.EQUIP:
            {
                int inv_count = GetInvCategoryLimitNum(_inv_ctgy) - GetInvCategoryCount(_inv_ctgy);

                for ( int i = 0 ; i < inv_count ; ++i ) {
                    // 移動してくる中に溢れがあったとき、移動させる必要がある
                    if (GetInvCategoryCount(INV_CATEGORY.OVER_WEAPON) > 0 ||
                        GetInvCategoryCount(INV_CATEGORY.OVER_ARMOR) > 0)
                    {
                        PlayDataManager.InventoryStatus.PushInvOver(_inv_ctgy);
                    }
                }
            }
            break;
        default:
            break;
        }
    }




    // セーブ
    public void Save()
    {
        // The block order here must match Load. Each block is written under "[Inventory]" plus its
        // own tag, and the recipe block uses a shorter format.
        SaveData.PushBaseTag("[Inventory]");

        // Normal
        SaveNormalData("[Normal]", m_NormalList);

        // Equip
        SaveEquipData("[Equip]", m_EquipList);

        // Important
        SaveNormalData("[Important]", m_ImportantList);

        // レシピインベントリはスタック機能使用していないため、格納アイテムが多くなりやすい。
        // そのため最適化してセーブする
        SaveRecipeData();

        SaveNormalData("[Other]", m_OtherList);
        SaveNormalData("[OverRecover]", m_OverRecoverList);
        SaveNormalData("[OverMaterial]", m_OverMaterialList);
        SaveEquipData("[OverWeapon]", m_OverWeaponList);
        SaveEquipData("[OverArmor]", m_OverArmorList);
        SaveNormalData("[BankNormal]", m_BankNormalList);
        SaveEquipData("[BankEquip]", m_BankEquipList);
        SaveNormalData("[BankImportant]", m_BankImportantList);

        SaveData.PopBaseTag();
    }


    // ノーマルデータ
    private void SaveNormalData(string _block_name, GDDInventoryCollection<NormalData> _data_list)
    {
        // Each block stores the collection's SeqNo, one record per non-empty entry under "[n]",
        // and the record count as "[Length]". Records are numbered densely from 0, so empty slots
        // leave no gaps.
        SaveData.PushBaseTag("[Inventory]" + _block_name);
        SaveData.SaveValueInt("[SeqNo]", _data_list.SeqNo);

        int count = 0;
        foreach (NormalData normal_data in _data_list.Array)
        {
            // データが存在しない場合スキップ
            if (normal_data == null ||
                normal_data.handle.IsNull)
            {
                continue;
            }

            // Example key: the second kept entry of the normal list is written under
            // "[1][Handle]", "[1][Item]" and so on within the "[Inventory][Normal]" base tag.
            string key = "[" + count + "]";
            SaveData.SaveValueInt(key + "[Handle]", normal_data.handle.key);
            SaveData.SaveValueUInt(key + "[Item]", normal_data.item_id);
            SaveData.SaveValueUInt(key + "[Num]", normal_data.stack_num);
            SaveData.SaveValueShort(key + "[Order]", normal_data.order_index);

            ++count;
        }

        SaveData.SaveValueInt("[Length]", count);

        SaveData.PopBaseTag();
    }


    // レシピデータ(スタック思想がなく登録数も多くなるカテゴリなので、圧縮データとしてセーブする。)
    private void SaveRecipeData()
    {
        // Only item IDs are written: no handle, stack count, order or SeqNo. On load every recipe
        // gets a new handle and a count of 1.
        SaveData.PushBaseTag("[Inventory][Recipe]");

        int count = 0;
        foreach (NormalData normal_data in m_RecipeList.Array)
        {
            // データが存在しない場合スキップ
            if (normal_data == null ||
                normal_data.handle.IsNull)
            {
                continue;
            }

            string key = "[" + count + "]";
            SaveData.SaveValueUInt(key + "[Item]", normal_data.item_id);

            ++count;
        }

        SaveData.SaveValueInt("[Length]", count);

        SaveData.PopBaseTag();
    }


    // エクイップデータ
    private void SaveEquipData(string _block_name, GDDInventoryCollection<EquipData> _data_list)
    {
        // Equipment records add producer, level, BP, server ID and skills to the normal record
        // fields.
        SaveData.PushBaseTag("[Inventory]" + _block_name);
        SaveData.SaveValueInt("[SeqNo]", _data_list.SeqNo);

        int count = 0;
        foreach (EquipData equip_data in _data_list.Array)
        {
            // データが存在しない場合スキップ
            if (equip_data == null ||
                equip_data.handle.IsNull)
            {
                continue;
            }

            string key = "[" + count + "]";
            SaveData.SaveValueInt(key + "[Handle]", equip_data.handle.key);
            SaveData.SaveValueUInt(key + "[Item]", equip_data.item_id);
            SaveData.SaveValueUInt(key + "[Num]", equip_data.stack_num);
            SaveData.SaveValueShort(key + "[Order]", equip_data.order_index);
            SaveData.SaveValueUTF8(key + "[Name]", equip_data.producer_name);
            SaveData.SaveValueUTF8(key + "[Code]", equip_data.producer_code);
            SaveData.SaveValueByte(key + "[Lv]", equip_data.item_lv);
            SaveData.SaveValueUShort(key + "[Bp]", equip_data.now_next_bp);
            SaveData.SaveValueString(key + "[Srv]", equip_data.srv_id);

            // Null or empty skill slots are skipped and the rest are renumbered from 0. A gap
            // between skills therefore closes up after a save and load.
            int eskill_count = 0;
            foreach (GDSItemConfig.EquipSkill eskill in equip_data.eskill_list)
            {
                if (eskill == null ||
                    eskill.IsNull)
                {
                    continue;
                }

                SaveData.SaveValueBool(key + "[ESkill][" + eskill_count + "][Base]", eskill.is_base);
                SaveData.SaveValueInt(key + "[ESkill][" + eskill_count + "][Type]", eskill.type);
                SaveData.SaveValueInt(key + "[ESkill][" + eskill_count + "][Val]", eskill.param_val);
                ++eskill_count;
            }

            SaveData.SaveValueInt(key + "[ESkill][Length]", eskill_count);

            ++count;
        }

        SaveData.SaveValueInt("[Length]", count);

        SaveData.PopBaseTag();
    }


    // 所持数上限反映
    public void ReflectLimiNum()
    {
        // Only these four lists get run-time limits from PlayDataManager; the others keep whatever
        // their collections start with.
        SetInvCategoryLimitNum(INV_CATEGORY.NORMAL, PlayDataManager.GetInvLimit(PlayDataManager.INV_LIMIT.NORMAL));
        SetInvCategoryLimitNum(INV_CATEGORY.EQUIP, PlayDataManager.GetInvLimit(PlayDataManager.INV_LIMIT.EQUIP));
        SetInvCategoryLimitNum(INV_CATEGORY.BANK_NORMAL, PlayDataManager.GetInvLimit(PlayDataManager.INV_LIMIT.BANK_NORMAL));
        SetInvCategoryLimitNum(INV_CATEGORY.BANK_EQUIP, PlayDataManager.GetInvLimit(PlayDataManager.INV_LIMIT.BANK_EQUIP));
    }



    // 初期設定時に配置するアクションカードの雛形づくり
    public void AddDefaultActionCard()
    {
        // Gives the player one of each action card marked as default. Load calls it after every
        // other block is read.
        GDSItemConfig.ImportantInfo[] important_item_list = GameDataManager.ItemConfig.ImportantList;
        // インベントリ追加
        foreach (GDSItemConfig.ImportantInfo important_item in important_item_list)
        {
            if (important_item == null)
            {
                continue;
            }
            
            // アクションカードと判別するにはなぜかこんな情報が必要です...
            if (important_item.item_ctgy != (uint)GDSItemConfig.CATEGORY.IMPORTANT ||
                important_item.item_type != (uint)GDSItemConfig.TYPE.ACTION_CARD)
            {
                continue;
            }

            // デフォルト登録コード取得フラグを確認
            if (!important_item.IsDefaultAction())
            {
                continue;
            }

            // 溢れてたら、くれてやらないと溢れてる分のアクションカードを取得できないですがまあ...はじめてなので。
            if (GetItemNum(important_item.item_id) == 0)
            {
                // The item is added only when none is carried, so repeated loads do not add
                // duplicates. Copies held in overflow or bank lists are not counted by GetItemNum.
                AddItem(important_item.item_id);
            }
        }
    }


    // ロード
    public void Load(string _version)
    {
        // データ全消去
        DeleteAll();

        // 所持数上限反映
        ReflectLimiNum();


        // DeleteAll above clears every list and counter, so loading starts empty. ReflectLimiNum
        // sets the limits before items are re-added through AddItem. Blocks are read in the same
        // order Save wrote them.
        SaveData.PushBaseTag("[Inventory]");

        // Normal
        LoadNormalData(_version, "[Normal]", m_NormalList);

        // Equip
        LoadEquipData(_version, "[Equip]", m_EquipList);

        // Important
        LoadNormalData(_version, "[Important]", m_ImportantList);

        // レシピ
        LoadRecipeData(_version);

        LoadNormalData(_version, "[Other]", m_OtherList);
        LoadNormalData(_version, "[OverRecover]", m_OverRecoverList);
        LoadNormalData(_version, "[OverMaterial]", m_OverMaterialList);
        LoadEquipData(_version, "[OverWeapon]", m_OverWeaponList);
        LoadEquipData(_version, "[OverArmor]", m_OverArmorList);
        LoadNormalData(_version, "[BankNormal]", m_BankNormalList);
        LoadEquipData(_version, "[BankEquip]", m_BankEquipList);
        LoadNormalData(_version, "[BankImportant]", m_BankImportantList);

        SaveData.PopBaseTag();

        // Runs after all blocks are loaded, so GetItemNum sees the restored inventory.
        AddDefaultActionCard();
    }


    // ノーマルデータ
    private void LoadNormalData(string _version, string _block_name, GDDInventoryCollection<NormalData> _data_list)
    {
        SaveData.PushBaseTag("[Inventory]" + _block_name);

        NormalData normal_data;
        // SeqNo is restored before any item is added, so the collection continues from the saved
        // value.
        _data_list.SeqNo = SaveData.LoadValueInt("[SeqNo]");
        int length = SaveData.LoadValueInt("[Length]");

        for (int i = 0; i < length; ++i)
        {
            string key = "[" + i + "]";

            normal_data = new NormalData();

            // 一時バッファから追加アイテムの生成
            normal_data.handle = new INVENTORY_HANDLE(SaveData.LoadValueInt(key + "[Handle]"));
            // The saved handle is set on the new entry before AddItem. With NEW_NODE, the load
            // goes through the same add path as gameplay, so sub-category counters are rebuilt as
            // entries come back.
            normal_data.item_id = SaveData.LoadValueUInt(key + "[Item]");
            uint num = SaveData.LoadValueUInt(key + "[Num]");

            GDSItemConfig.CATEGORY item_ctgy = normal_data != null ? GDSItemConfig.GetCategory(normal_data.item_id) : GDSItemConfig.CATEGORY.NONE;

            // ロード用にアイテム追加を使用する
            GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO normal_sub_ctgy_info;
            normal_sub_ctgy_info = GetNormalSubCategoryInfo(_data_list, item_ctgy);
            // A failed add skips the entry, and its order index is not read.
            if (!_data_list.AddItem(
                    ref normal_data,
                    ref num,
                    normal_sub_ctgy_info,
                    ADD_ITEM_ATTR_BIT.NEW_NODE     // 新しい道を使うので新規ノードフラグ
            ))
            {
                continue;
            }

            // カテゴリ情報を反映
            ReflectNormalSubCategoryInfo(item_ctgy, normal_sub_ctgy_info);

            // アイテム設定により取得状況が変化する可能性がある箇所をロード
            normal_data = GetNormalData(normal_data.handle);
            // The entry is fetched again by handle after the add, and the order index is set on
            // the stored entry. Setting it before AddItem would not reach the entry the collection
            // holds if that entry is a different object.
            if (normal_data == null)
            {
                continue;
            }

            // オーダー設定
            normal_data.order_index = SaveData.LoadValueShort(key + "[Order]");
        }

        SaveData.PopBaseTag();
    }


    // レシピデータ(スタック思想がなく登録数も多くなるカテゴリなので、圧縮データとしてセーブする。)
    private void LoadRecipeData(string _version)
    {
        SaveData.PushBaseTag("[Inventory][Recipe]");

        // No SeqNo is saved or restored for recipes. Each record is one item with a count of 1 and
        // no saved handle.
        int length = SaveData.LoadValueInt("[Length]");

        for (int i = 0; i < length; ++i)
        {
            string key = "[" + i + "]";

            NormalData normal_data = new NormalData();

            normal_data.item_id = SaveData.LoadValueUInt(key + "[Item]");

            // レシピはスタックを使わない思想
            uint num = 1;

            GDSItemConfig.CATEGORY item_ctgy = normal_data != null ? GDSItemConfig.GetCategory(normal_data.item_id) : GDSItemConfig.CATEGORY.NONE;
            GDDInventoryCollection<NormalData>.SUB_CATEGORY_INFO normal_sub_ctgy_info;
            normal_sub_ctgy_info = GetNormalSubCategoryInfo(m_RecipeList, item_ctgy);
            if (!m_RecipeList.AddItem(
                    ref normal_data,
                    ref num,
                    normal_sub_ctgy_info,
                    ADD_ITEM_ATTR_BIT.NEW_NODE     // 新しい道を使うので新規ノードフラグ
            ))
            {
                continue;
            }

            // カテゴリ情報を反映
            ReflectNormalSubCategoryInfo(item_ctgy, normal_sub_ctgy_info);
        }

        SaveData.PopBaseTag();
    }


    // エクイップデータ
    private void LoadEquipData(string _version, string _block_name, GDDInventoryCollection<EquipData> _data_list)
    {
        SaveData.PushBaseTag("[Inventory]" + _block_name);

        EquipData equip_data;
        // Same restore order as LoadNormalData: SeqNo, then adds with saved handles, then
        // per-entry fields on the stored entry.
        _data_list.SeqNo = SaveData.LoadValueInt("[SeqNo]");
        int length = SaveData.LoadValueInt("[Length]");

        for (int i = 0; i < length; ++i)
        {
            string key = "[" + i + "]";

            equip_data = new EquipData();
            equip_data.handle = new INVENTORY_HANDLE(SaveData.LoadValueInt(key + "[Handle]"));
            equip_data.item_id = SaveData.LoadValueUInt(key + "[Item]");
            uint num = SaveData.LoadValueUInt(key + "[Num]");

            GDSItemConfig.CATEGORY item_ctgy = equip_data != null ? GDSItemConfig.GetCategory(equip_data.item_id) : GDSItemConfig.CATEGORY.NONE;

            // ロード用にアイテム追加を使用する
            GDDInventoryCollection<EquipData>.SUB_CATEGORY_INFO equip_sub_ctgy_info;
            equip_sub_ctgy_info = GetEquipSubCategoryInfo(_data_list, item_ctgy);
            if (!_data_list.AddItem(
                    ref equip_data,
                    ref num,
                    equip_sub_ctgy_info,
                    ADD_ITEM_ATTR_BIT.NEW_NODE     // 新しい道を使うので新規ノードフラグ
            ))
            {
                continue;
            }

            // カテゴリ情報を反映
            ReflectEquipSubCategoryInfo(item_ctgy, equip_sub_ctgy_info);

            // アイテムごとの値を反映
            equip_data = GetEquipData(equip_data.handle);
            if (equip_data == null)
            {
                continue;
            }

            // オーダー設定
            equip_data.order_index = SaveData.LoadValueShort(key + "[Order]");

            // 装備アイテムデータ
            equip_data.producer_name = SaveData.LoadValueUTF8(key + "[Name]");
            // Producer fields, level, BP and server ID are written through the accessors after the
            // add, so they overwrite the defaults AddItem created.
            equip_data.producer_code = SaveData.LoadValueUTF8(key + "[Code]");
            equip_data.item_lv    = SaveData.LoadValueByte(key + "[Lv]");
            equip_data.now_next_bp= SaveData.LoadValueUShort(key + "[Bp]");
            equip_data.srv_id = SaveData.LoadValueString(key + "[Srv]");

            int eskill_length = SaveData.LoadValueInt(key + "[ESkill][Length]");
            // Skills are written into slots 0 to length−1 in saved order; slots beyond that keep
            // the empty skills from the constructor. SaveEquipData counts at most the four slots
            // of eskill_list.
            for (int j = 0; j < eskill_length; ++j)
            {
                equip_data.eskill_list[j] =
                    new GDSItemConfig.EquipSkill()
                    {
                        is_base    = SaveData.LoadValueBool(key + "[ESkill][" + j + "][Base]"),
                        type       = SaveData.LoadValueInt(key + "[ESkill][" + j + "][Type]"),
                        param_val  = SaveData.LoadValueInt(key + "[ESkill][" + j + "][Val]"),
                    };
            }
        }

        SaveData.PopBaseTag();
    }


    // アイテムデータクラス
    public class NormalData : GDDInventoryData
    {
        /// <summary>
        /// Adds no fields of its own; the shared fields and the copy logic come from
        /// GDDInventoryData.
        /// </summary>
        public NormalData() : base()
        {
        }

        public override void CopyData(GDDInventoryData _src)
        {
            base.CopyData(_src);
        }
    }


    // エクイップデータクラス
    public class EquipData : NormalData
    {
        /// <summary>
        /// These values are held in Crypt wrapper objects and read or written only through the
        /// Value properties of the accessors below.
        /// </summary>
        private Crypt.cbool    c_is_equip      = new Crypt.cbool(false);
        private Crypt.cbyte    c_item_lv       = new Crypt.cbyte(0);
	    private Crypt.cushort  c_now_next_bp   = new Crypt.cushort(0);  // 次BPまでの値及び、現レベルまでで加算した値を保存するバッファ
        private Crypt.cstring  c_producer_name = new Crypt.cstring(null);
        private Crypt.cstring  c_producer_code = new Crypt.cstring(null);

	    /// <summary>
	    /// Four skill slots; SetEquipSkill, SaveEquipData and SetupSkill all assume this length.
	    /// </summary>
	    public GDSItemConfig.EquipSkill[]	eskill_list = new GDSItemConfig.EquipSkill[4];

        // サーバのidは生成院がわからないのでやらない
        public ServerID SrvID = ServerID.Empty;

        // 作成者自分かどうか(両コードが一致して初めて自分作成)
        public bool is_self_make
        {
            get {
                // Self-made requires a non-empty producer_code equal to the player's
                // InvitationCode, so entries with no producer are never self-made.
                bool is_self_make = !string.IsNullOrEmpty(producer_code) &&
                    string.Equals(producer_code, PlayDataManager.PlayerData.InvitationCode);
                return is_self_make;
            }
        }

        // アクセッサ
        public bool    is_equip         { get { return c_is_equip.Value;      } set { c_is_equip.Value      = value; } }
        public byte    item_lv          { get { return c_item_lv.Value;       } set { c_item_lv.Value       = value; } }
        public ushort  now_next_bp      { get { return c_now_next_bp.Value;   } set { c_now_next_bp.Value   = value; } }
        public string  producer_name    { get { return c_producer_name.Value; } set { c_producer_name.Value = value; } }
        public string  producer_code    { get { return c_producer_code.Value; } set { c_producer_code.Value = value; } }
        public string  srv_id           { get { return SrvID.Value;           } set { SrvID.Value           = value; } }

        
        // コンストラクタ
        public EquipData() : base()
        {
            // Every slot starts as an empty EquipSkill rather than null, so slot checks can use
            // IsNull.
            for(int i=0; i< eskill_list.Length; ++i)
            {
                eskill_list[i] = new GDSItemConfig.EquipSkill();
            }
        }


        // コピーコンストラクタ
        public override void CopyData(GDDInventoryData _src)
        {
            // The base fields are copied first. Equipment fields are copied only when the source
            // is also an EquipData.
            base.CopyData(_src);
            EquipData equip_data = _src as EquipData;
            if (equip_data != null)
            {
                CopyEquipData(equip_data);
            }
        }
        public void CopyEquipData(EquipData _src)
        {
            // Copies every equipment field and all four skill slots, so the target ends up
            // identical to the source apart from the base fields.
            producer_name = _src.producer_name;
            producer_code = _src.producer_code;
            is_equip = _src.is_equip;
            item_lv = _src.item_lv;
            now_next_bp = _src.now_next_bp;
            srv_id = _src.srv_id;

            for (int i = 0; i < eskill_list.Length; ++i)
            {
                eskill_list[i] = _src.eskill_list[i];
            }

        }


        // 現オーバーフロー分取得
        public ushort GetNowBp(ushort _next_bp = 0)
        {
            // Returns the BP already earned within the current level. Example: next_bp 200 with
            // now_next_bp 50 still needed gives 150. With _next_bp at 0 the level's full
            // requirement from GetNextBp is used.
            ushort next_bp = _next_bp > 0 ? _next_bp : GetNextBp();
            return (ushort)(next_bp - now_next_bp);
        }


        // 次レベル値取得
        public ushort GetNextBp()
        {
            // At level 3 or above this is 0, because CalcNextBp treats level 3 as the maximum.
            return CalcNextBp(item_lv);
        }
        // 仮で増える値の取得関数
        public ushort CalcAddBp()
        {
            // 再度MAXフラグ用に
            if ( item_lv >= 3 ) {
                // At maximum level the value is 80 percent of base_bp, for example 80 for a
                // base_bp of 100. Below that it is 10 percent of the current level's requirement,
                // for example 20 at level 1 with a base_bp of 100.
                GDSItemConfig.EquipInfo data_info = GameDataManager.ItemConfig.SearchEquip(item_id);
                if ( data_info == null ) {
                    return 0;
                }
                return (ushort)(data_info.base_bp * 0.8f);
            }
            return (ushort)(CalcNextBp(item_lv) * 0.1f);
        }
        public ushort CalcNextBp(byte _item_lv)
        {
            // レベルMaxの場合は次がないので0を返す
            if (_item_lv >= 3)
            {
                // Level 3 is the maximum and has no next level.
                return 0;
            }
            GDSItemConfig.EquipInfo info = GameDataManager.ItemConfig.SearchEquip(item_id);
            if (info == null)
            {
                return 0;
            }
            // The requirement doubles with each level: with a base_bp of 100, levels 0, 1 and 2
            // need 100, 200 and 400. An item with no equipment entry needs 0.
            return (ushort)(info.base_bp * (1 << _item_lv));
        }


        // 装備のBPの上昇処理
        public bool AddBp(ushort _bp)
        {
            // Spends BP against now_next_bp, the amount still needed, and carries the rest into
            // the following levels. Example with a base_bp of 100: level 0, needing 100, gains
            // 250. It reaches level 1 with 150 left over, needs 200, and ends with now_next_bp 50
            // and a return of true.
            byte new_item_lv = item_lv;
            ushort overflow_bp = _bp;
            while (overflow_bp >= now_next_bp)
            {
                // 装備レベルはレベル最大の更新のみなのでここで機能する
                ++new_item_lv;

                // レベル最大かどうか
                if (new_item_lv >= 3)
                {
                    new_item_lv = 3;

                    // MAXフラグを立てる
                    overflow_bp = 0;
                    // Reaching level 3 zeroes both values, so the item sits at maximum with
                    // nothing left to earn and any remaining BP is dropped.
                    now_next_bp = 0;
                    break;
                }

                // まだMax到達していないなら上げる
                overflow_bp -= now_next_bp;
                now_next_bp = CalcNextBp(new_item_lv);

                // gdsで設定したbump_veluが0の場合は何もだるのでブレイク
                if ( now_next_bp <= 0 ) {
                    // A requirement of 0 stops the loop; otherwise a zero target would be reached
                    // again on every pass.
                    break;
                }
            }

            // The leftover BP is taken off the new level's requirement, leaving what is still
            // needed.
            now_next_bp -= overflow_bp;

            // レベル上昇チェック
            if (new_item_lv > item_lv)
            {
                item_lv = new_item_lv;

                return true;
            }

            return false;
        }
        /// <summary>
        /// Puts the skill into the first empty slot. Null skills are ignored, and when all four
        /// slots are taken the skill is dropped.
        /// </summary>
        public void AddSkill( GDSItemConfig.EquipSkill _skill ) {
	        // ヌルならションがない
	        if( _skill.IsNull ) {
		        return;
	        }

	        // 空きスロットから探す
	        for( int i = 0; i < eskill_list.Length; ++i ) {
		        if( eskill_list[i].IsNull ) {
			        eskill_list[i] = _skill;
			        break;
		        }
	        }

	        // 見つからない場合は知らない
        }
        /// <summary>
        /// Rebuilds the skill slots: first the equipment table's initial skills when producer_code
        /// is empty, then the skills from _skill_list, and the remaining slots are filled with
        /// empty skills. Filling stops once all four slots are used.
        /// </summary>
        public void SetupSkill(Net.ApiCommonData.ItemEquipEffect[] _skill_list)
        {
            if (eskill_list == null || eskill_list.Length < 4)
            {
                eskill_list = new GDSItemConfig.EquipSkill[4];
            }
            int index = 0;

            // 自分で作成したアイテムの場合のみ、装備アイテムテーブルにある特技を設定する
            if (string.IsNullOrEmpty(producer_code))
            {
                // Null initial skills are skipped without using a slot, so table skills fill from
                // slot 0 without gaps.
                GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip(item_id);
                if (equip_info != null && equip_info.init_eskill != null)
                {
                    foreach (GDSItemConfig.EquipSkill equip_skill in equip_info.init_eskill)
                    {
                        // 無効データは弾く
                        if (equip_skill.IsNull)
                        {
                            continue;
                        }

                        eskill_list[index++] = new GDSItemConfig.EquipSkill(equip_skill);

                        // 最大登録数を超えたら弾く
                        if (index >= eskill_list.Length)
                        {
                            return;
                        }
                    }
                }
            }

            // Skills from _skill_list continue from the slot after the table skills. Example: two
            // table skills place the first listed skill in slot 2.
            if (_skill_list != null)
            {
                foreach (Net.ApiCommonData.ItemEquipEffect equip_skill in _skill_list)
                {
                    eskill_list[index++] = new GDSItemConfig.EquipSkill()
                    {
                        is_base = equip_skill.is_base,
                        type = equip_skill.effect_type,
                        param_val = equip_skill.effect_num,
                    };
                    // 最大登録数を超えたら弾く
                    if (index >= eskill_list.Length)
                    {
                        return;
                    }
                }
            }
            // データに足りない値があったら無効特技を代入する
            for (; index < eskill_list.Length; ++index)
            {
                // Any slot not filled above becomes an empty skill, so no slot keeps a value from
                // before the call.
                eskill_list[index] = new GDSItemConfig.EquipSkill();
            }
        }


        // サーバID構造体
        public struct ServerID
        {
            // コンストラクタ(文字列がないときはEmptyを生成して返す)
            public ServerID(string _id)
            {
                // Wraps a GUID parsed from a string. Text that cannot be parsed, or null, becomes
                // the empty GUID instead of throwing.
                guid = NewGuid(_id);
            }
            // アクセッサ
            public string Value {
                get
                {
                    // Returns the GUID's standard string form, so reading Value can differ in case
                    // or layout from the string that was set.
                    return guid.ToString();
                }
                set
                {
                    guid = NewGuid(value);
                }
            }
            // 値ベースなのでEqualsメソッドオーバーライド
            public bool Equals(string _other)
            {
                // Compares by parsed GUID, so two spellings of the same GUID are equal, and any
                // unparseable string equals an empty ServerID.
                return this.guid == NewGuid(_other);
            }

            /// <summary>
            /// The only stored state; struct copies therefore carry independent values.
            /// </summary>
            private System.Guid guid;
            public static ServerID Empty
            {
                get
                {
                    System.Guid tmp = System.Guid.Empty;
                    // Built by converting Guid.Empty to a string and parsing it back, which gives
                    // the same value as Guid.Empty.
                    return new ServerID(tmp.ToString());
                }
            }
            private static System.Guid NewGuid(string _id)
            {
                System.Guid ret_guid;
                try
                {
                    // The Guid constructor throws for null or malformed text; the catch turns any
                    // such failure into Guid.Empty.
                    ret_guid = new System.Guid(_id);
                }
                catch
                {
                    ret_guid = System.Guid.Empty;
                }
                return ret_guid;
            }

            // ==!=演算子オーバーロード
            public static bool operator == (ServerID a, ServerID b)
            {
                // Equality compares only the stored GUIDs, and SearchHandleByServerID relies on it
                // to match entries.
                return a.guid == b.guid;
            }
            public static bool operator != (ServerID a, ServerID b)
            {
                return a.guid != b.guid;
            }
        }
    }
}
