/*
 * Keeps a fixed-size inventory of stackable items in slots addressed by handles, each handle
 * pairing a slot index with a key that Get compares. It also keeps a display order for each item
 * in order_index, and a per-item-id record of the total stack count and the handles holding that
 * item. AddItem, DeleteItem, DivideItem, UniteItem and PushOver each update the slot array,
 * m_Count, the per-item totals and the order indices together, so those four stay consistent only
 * if callers go through these methods. When a SUB_CATEGORY_INFO is passed, order indices are
 * counted and shifted per category, and items that do not fit can spill into that info's overflow
 * collection. Setup must run, through a sized constructor or directly, before anything can be
 * stored, because the array starts empty.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GDDInventoryCollection<TValue> where TValue : GDDInventoryData, new()
{
    //---------------------------------------------------------------//
    // 変数
    //---------------------------------------------------------------//
    // タイプ
    private int m_Type;

    // シーケンス番号
    private int m_SeqNo;

    // カウント数
    private int m_Count;

    // LISTのMAX数
    private int m_LimitNum;

    // 配列
    private TValue[] m_Array = new TValue[0];

    // アイテムをコンパイルしたリスト
    private Dictionary<uint, ItemCompile> m_ItemCompileList = new Dictionary<uint, ItemCompile>();

    // 属性
    private INVENTORY_ATTR_BIT m_AttrBit = INVENTORY_ATTR_BIT.USE_RESERVE;

    // 入れ替えコールバック
    public System.Action<GDDInventoryStatus.INV_CATEGORY> OnPushInvOverCallBack = null;


    //---------------------------------------------------------------//
    // コンストラクタ
    //---------------------------------------------------------------//
    public GDDInventoryCollection()
    {
    }

    public GDDInventoryCollection(int _type, int _num)
    {
        // Setup leaves m_LimitNum alone, so it is set here afterwards and equals the slot count;
        // in AddItem a limit of 0 or less means no extra limit beyond the free slots.
        Setup(_type, _num, INVENTORY_ATTR_BIT.USE_RESERVE);
        m_LimitNum = _num;
    }

    public GDDInventoryCollection(int _type, int _num, INVENTORY_ATTR_BIT _attr)
    {
        // Same as the constructor above, but the caller chooses the attribute bits, for example
        // USE_SUB_CATEGORY, which SwapOrder checks.
        Setup(_type, _num, _attr);
        m_LimitNum = _num;
    }

    //---------------------------------------------------------------//
    // プロパティ
    //---------------------------------------------------------------//
    // Array
    public TValue[] Array { get { return m_Array; } }

    // Count
    public int Count { get { return m_Count; } }

    // MaxNum
    public int MaxNum { get { return m_Array.Length; } }

    // LimitNum
    public int LimitNum
    {
        // Changing the limit does not resize the array; AddItem refuses new nodes once m_Count
        // reaches a positive limit, even when slots are still free.
        get { return m_LimitNum; }
        set { m_LimitNum = value; }
    }

    // Type
    public int Type 
    {
        get { return m_Type; }
        set { m_Type = value; }
    }

    // SeqNo
    public int SeqNo
    {
        // Incremented before each new handle is built in AddItem, so after Setup the first handle
        // gets sequence number 1.
        get { return m_SeqNo; }
        set { m_SeqNo = value; }
    }

    /// <summary>
    /// Raw slot access by array index with no key check; an empty slot returns null and an index
    /// outside the array throws.
    /// </summary>
    public TValue this[int _idx] { get { return m_Array[_idx]; } }

    // カテゴリー くくり情報
    public class SUB_CATEGORY_INFO
    {
        // カテゴリー
        public GDDInventoryStatus.INV_CATEGORY m_InvCategory;

        // カテゴリー
        public GDSItemConfig.CATEGORY m_Category;

        // カウント数
        public int m_Count;

        // テンポラリーハンドルリスト
        public List<INVENTORY_HANDLE> m_TmpHdlList = new List<INVENTORY_HANDLE>();

        // あふれたカテゴリーリストポインタ
        public GDDInventoryCollection<TValue> m_OverList;
    }

    // アイテムの合算情報
    public class ItemCompile
    {
        // アイテムID
        public uint item_id;

        // スタック合算数
        public uint sum_stack_num;

        // ハンドルリスト
        public List<INVENTORY_HANDLE> handle_list = new List<INVENTORY_HANDLE>();
    }


    //---------------------------------------------------------------//
    // セットアップ
    //---------------------------------------------------------------//
    // セットアップ
    public void Setup(int _type, int _num, INVENTORY_ATTR_BIT _attr)
    {
        // Replaces the array, so every stored item and all order data are dropped; m_LimitNum is
        // not touched here.
        m_Array = new TValue[_num];
        m_Type = _type;
        m_SeqNo = 0;
        m_Count = 0;
        m_AttrBit = _attr;
        m_ItemCompileList.Clear();
    }

    // クリア
    public void Clear()
    {
        // Leaves a zero-length array, so MaxNum is 0 and every later AddItem fails to find a free
        // index until Setup runs again.
        Setup(0, 0, INVENTORY_ATTR_BIT.USE_RESERVE);
    }

    //---------------------------------------------------------------//
    // 取得系
    //---------------------------------------------------------------//
    // ハンドルから取得
    public TValue Get(INVENTORY_HANDLE _handle, bool _check = true)
    {
        // The index comes from the handle; the key comparison below is what rejects a handle whose
        // slot now holds a different item.
        int idx = _handle.Index;

        // harsh check
        if (_check == false) {
            // With _check false the range, null and key checks are skipped, so the index must lie
            // inside the array; an empty slot still gives null.
            return m_Array[idx];
        }

        // out of range check 
        if (idx < 0 || idx >= MaxNum) {
            // A null handle or one from a larger collection lands here instead of throwing.
            return null;
        }

        // null check
        if (m_Array[idx] == null) {
            return null;
        }

        // key check
        TValue ret = m_Array[idx];
        // A slot can be freed and reused by a later item, so a stale handle can point at an
        // occupied slot; only a matching key proves it is the same item.
        if (ret.handle.key != _handle.key) {
            return null;
        }

        return ret;
    }

    // ハンドルで実態があるかどうかのチェック
    public bool IsUse(INVENTORY_HANDLE _handle)
    {
        // Checks only range and occupancy, not the key, so it says whether the slot is used, not
        // whether it still holds this handle's item.
        int idx = _handle.Index;
        if (idx < 0 || idx >= MaxNum) {
            return false;
        }

        return (m_Array[idx] != null);
    }

    // 先頭の空きインデックスの取得
    private int SearchFreeIndex()
    {
        int ret = -1;

        // Linear scan from slot 0, so new items fill the lowest free slot first.
        for (int i = 0; i < MaxNum; ++i) {
            if (m_Array[i] == null) {
                ret = i;
                break;
            }
        }

        return ret;
    }

    // 空き数の取得
    public uint GetFreeCount()
    {
        // Based on array capacity and m_Count only; m_LimitNum is not considered here, so AddItem
        // can still refuse an item while this reports free space.
        int free_num = MaxNum - Count;
        if (free_num < 0) {
            return 0;
        }

        return (uint)free_num;
    }

    // 属性ビットチェック
    private bool IsAttr(INVENTORY_ATTR_BIT _attr)
    {
        // True when any bit of _attr is set in m_AttrBit.
        return ((m_AttrBit & _attr) != 0);
    }

    // サブカテゴリー系の利用があるかどうか
    public bool IsUseSubCategory()
    {
        return IsAttr(INVENTORY_ATTR_BIT.USE_SUB_CATEGORY);
    }

    // 予備欄の利用があるかどうか
    public bool IsUseReserve()
    {
        return IsAttr(INVENTORY_ATTR_BIT.USE_RESERVE);
    }


    // アイテムのコンパイル情報の取得
    private ItemCompile SearchItemCompile(uint _item_id)
    {
        ItemCompile item_compile = null;
        // Returns null for an item id with no stored node; the entry is removed in DeleteItem once
        // its last handle goes.
        if (m_ItemCompileList.TryGetValue(_item_id, out item_compile) == true) {
            return item_compile;
        }

        return null;
    }

    //---------------------------------------------------------------//
    // アイテム登録
    // アイテムIDを省いて、IDを持っているのはおかしいので、ID省き
    // 余りは消さないことで処理を簡単に。受け取り側に、余りを受け取ってくれている事を前提にすれば良い？
    // _value		対象データ
    // _num			登録数
    //---------------------------------------------------------------//
    public bool AddItem(
            ref TValue _value,
            ref uint _num,
            SUB_CATEGORY_INFO _sub_category_info,
            ADD_ITEM_ATTR_BIT _attr,                // 登録属性
            GDSItemConfig.BaseInfo _item_info = null
        )
    {
        // A caller-supplied config row skips the lookup; the overflow path below forwards it to
        // the overflow collection too.
        GDSItemConfig.BaseInfo item_info = _item_info;
        if (item_info == null) {
            item_info = GameDataManager.ItemConfig.SearchAll(_value.item_id);
            if (item_info == null) {
                return false;
            }
        }

        uint add_num = _num;
        // stack_max is the cap on the total count of this item id across all of this collection's
        // nodes; stack_group is the cap for a single node.
        uint avail_num = item_info.stack_max;

        // アイテムコンパイルを取得
        ItemCompile item_compile = SearchItemCompile(item_info.item_id);

        // 持数を算出
        if (item_compile != null) {
            if (avail_num > item_compile.sum_stack_num) {
                // Room left under the total cap; for example stack_max 99 with 90 already held
                // leaves 9.
                avail_num -= item_compile.sum_stack_num;
            }
            else {
                avail_num = 0;
            }
        }

        // 追加上限MAXチェック
        if (add_num > avail_num) {
            // Continuing the example, a request of 20 is cut to 9.
            add_num = avail_num;
        }

        // 数が0以下の場合はエラー
        if (add_num <= 0) {
            // add_num is unsigned, so this only catches 0, meaning the total cap is already
            // reached.
            return false;
        }

        // 纏められる数より、追加数が大きかったら補正
        if (add_num > item_info.stack_group) {
            // One call places at most one node's worth; with stack_group 5 the 9 becomes 5, and
            // the rest stays in _num for the caller to add again.
            add_num = item_info.stack_group;
        }

        // 同じアイテムで空きのあるところを探す
        TValue val = null;
        // NEW_NODE skips merging and always creates a separate node, which DivideItem and PushOver
        // rely on.
        if ((_attr & ADD_ITEM_ATTR_BIT.NEW_NODE) == 0 && item_compile != null) {
            // 同じアイテムIDのノードに空きがあるかをサーチ
            foreach (INVENTORY_HANDLE handle in item_compile.handle_list) {
                // 実態取得
                TValue target_val = Get(handle, false);
                // Handles are read without the key check, so each handle's index must lie inside
                // the array.
                if (target_val == null) {
                    continue;
                }

                // カテゴリーチェック サブカテゴリーチェック
                if (_sub_category_info != null) {
                    // カテゴリーが違ったら飛ばす
                    GDSItemConfig.CATEGORY category = GDSItemConfig.GetCategory(target_val.item_id);
                    // With sub-categories, a node of the same item id but another category is
                    // never merged into.
                    if (_sub_category_info.m_Category != category) {
                        continue;
                    }
                }

                // 順位が後の方が空いていると、前の方を空けておきたいので飛ばす
                if (val != null) {
                    // Combined with the room check below, the chosen node is the one that is not
                    // full and has the lowest order_index; the first such node wins a tie.
                    if (val.order_index <= target_val.order_index) {
                        continue;
                    }
                }

                // スタック数が纏め数より小さければ、空きがある
                if (target_val.stack_num < item_info.stack_group) {
                    val = target_val;
                }
            }
        }

        // 既存の比較対象が見つかったら足しこみ
        if (val != null) {
            // 空き数補正 
            if (item_info.stack_group > val.stack_num) {
                // Room in the chosen node; with stack_group 5 and 3 already stored this is 2.
                avail_num = item_info.stack_group - val.stack_num;
            }
            else {
                avail_num = 0;
            }

            // 足しこむ数補正
            if (add_num > avail_num) {
                // With 5 requested and room 2, only 2 are merged, _num drops by 2 and the caller
                // keeps the remainder.
                add_num = avail_num;
            }

            // データ更新
            _value.stack_num = add_num;
            _num -= add_num;

            // 既存データに足しこみ
            val.stack_num = val.stack_num + _value.stack_num;

            // 合算数に足しこみ
            if (item_compile != null) {
                // The per-item total tracks every merge so the stack_max check above stays
                // accurate.
                item_compile.sum_stack_num += _value.stack_num;
            }

            // ポインタを入れかえ
            _value = val;
        }
        // 入る入れ物が無かったので新規登録
        else {
            int free_idx = -1;

            // ハンドルを持ってなくて新規登録の場合
            if (_value.handle.IsNull == true) {

                // Only items without a handle need a new slot; the handle built below records it.
                free_idx = SearchFreeIndex();

                // 空きがない、もしくは、最大数設定がされていて、設定数を超えている場合は失敗
                if (free_idx < 0 || 
                     (m_LimitNum > 0 && m_Count >= m_LimitNum)) 
                {
                    // サブカテゴリーがあるなら葉は足しこみきれなかったアイテムをあふれたカテゴリーに足しこむ
                    if (_sub_category_info != null) {
                        // The overflow collection is a separate inventory with its own totals, so
                        // items placed there do not raise this collection's count.
                        GDDInventoryCollection<TValue> over_list = _sub_category_info.m_OverList;
                        if (over_list != null) {
                            do {
                                // 新規
                                TValue over_val = new TValue();
                                // Each pass adds a fresh copy with zero stack, so the overflow
                                // call's own merge or new-node logic sets the count, and _num
                                // shrinks by what it took.
                                over_val.CopyData(_value);

                                // オーバーアイテム数を保存
                                over_val.stack_num = 0;

                                // オーダーチェックも0から始まるので、-1を渡しておく
                                over_val.order_index = -1;

                                // カテゴリーに入りきらなかった場合は、あふれた場所 3Dゲーからカテゴリと要望来て実装
                                bool is_over = over_list.AddItem(ref over_val, ref _num, null, _attr, _item_info);
                                if (is_over == true) {
                                    // Records the handle of whichever overflow node received
                                    // items, a new node or a merged existing one, so the caller
                                    // can find what spilled over.
                                    _sub_category_info.m_TmpHdlList.Add(over_val.handle);
                                }

                                // 余りがなくなったら終了
                                if (is_over == false || _num <= 0) {
                                    // Stops when the overflow collection refuses or nothing is
                                    // left; otherwise the loop repeats because each call places at
                                    // most one node's worth.
                                    break;
                                }
                            }
                            while (true);
                        }
                    }

                    // Returns false even when the overflow collection took everything; the caller
                    // can tell from _num and the temporary handle list.
                    return false;
                }

                // ハンドル生成
                _value.handle.Set(free_idx, m_Type, ++m_SeqNo);
            }
            
            // ハンドルが存在するなら入れ替え
            else {
                // An item that already has a handle goes back into that handle's slot; the
                // free-slot and limit checks are skipped, and that slot is overwritten below.
                free_idx = _value.handle.Index;
            }

            // サバの調整
            _value.stack_num = add_num;
            // _num is reduced here just as in the merge branch, leaving only the unplaced
            // remainder.
            _num -= add_num;

            // order_indexは、0始まりなので、count数は2アイテムあったら、まだせ0と1を出して、次に入る空きはカウント数になる。

            // 本来なら登録OrderIndexは登録個数と一緒だが、登録OrderIndexが指定されていたら、指定されたIndexに入れる
            int order_index_count = m_Count;
            if (_sub_category_info != null) {
                // With sub-categories, order indices run from 0 within the category, so the
                // category count bounds them instead of the whole collection's count.
                order_index_count = _sub_category_info.m_Count;
            }

            // LIMIT以上の値が来たら調整
            if (_value.order_index < 0 || _value.order_index > order_index_count) {
                // Out-of-range orders append at the end; for example with 3 items at orders 0, 1
                // and 2, an order of -1 or 7 becomes 3.
                _value.order_index = (short)order_index_count;
            }
            // 先頭アイテムに差し込むと、それまでのIndex+1して追番処理
            else {
                // サブカテゴリーが使われているかどうか
                if (_sub_category_info != null) {
                    // Inserting at a used position shifts everything at or after it; with orders
                    // 0, 1 and 2 and a new item at 1, the old 1 and 2 become 2 and 3.
                    foreach (TValue other_val in m_Array) {
                        if (other_val == null) {
                            continue;
                        }

                        // サブカテゴリ違いなら順位を変えない
                        if (_sub_category_info.m_Category != GDSItemConfig.GetCategory(other_val.item_id)) {
                            // Only items of the same category share an order sequence, so others
                            // keep their indices.
                            continue;
                        }

                        if (other_val.order_index >= _value.order_index) {
                            other_val.order_index = (short)(other_val.order_index + 1);
                        }
                    }
                }
                // サブカテゴリー使われてないならシンプルに
                else {
                    // The new item is not in the array yet, so this shift never moves the new
                    // item's own order.
                    foreach (TValue other_val in m_Array) {
                        if (other_val == null) {
                            continue;
                        }

                        if (other_val.order_index >= _value.order_index) {
                            other_val.order_index = (short)(other_val.order_index + 1);
                        }
                    }
                }
            }

            // アイテム追加
            m_Array[free_idx] = _value;

            // カウント追加
            m_Count++;

            if (_sub_category_info != null) {
                // The caller-owned category count must move with m_Count so the order bound above
                // stays correct on later calls.
                _sub_category_info.m_Count++;
            }

            // アイテムのコンパイル情報がない場合は新規生成
            if (item_compile == null) {
                // A record is created only when a new node is stored, so every record in the
                // dictionary holds at least one handle.
                item_compile = new ItemCompile();
                item_compile.item_id = _value.item_id;
                m_ItemCompileList.Add(item_compile.item_id, item_compile);
            }

            // コンパイルリストに足しこみ
            item_compile.sum_stack_num += _value.stack_num;

            // ハンドルリストに足しこみ
            item_compile.handle_list.Add(_value.handle);
        }

        return true;
    }

    //---------------------------------------------------------------//
    // アイテム削除
    // _num			削除数
    //---------------------------------------------------------------//
    public void DeleteItem(
            uint _item_id,
            uint _num,
            SUB_CATEGORY_INFO _sub_category_info
        )
    {
        // アイテムコンパイル情報がない場合は対象のアイテムが無いので終了
        ItemCompile item_compile = SearchItemCompile(_item_id);
        // No record means no stored node of this id, so there is nothing to remove.
        if (item_compile == null) {
            return;
        }

        // 降順ソートリストを作成
        List<TValue> del_list = new List<TValue>();

        // The nodes are copied into a separate list because the handle-based DeleteItem removes
        // entries from item_compile.handle_list, which must not change while being enumerated.
        foreach (INVENTORY_HANDLE handle in item_compile.handle_list) {
            TValue val = Get(handle, false);
            if (val == null) {
                continue;
            }

            del_list.Add(val);
        }

        // 降順ソート
        del_list.Sort(delegate(TValue _v1, TValue _v2) {
            // Highest order_index first, so items are taken from the end of the display order
            // before the front.
            return _v2.order_index - _v1.order_index;
            }
        );

        // 降順リストの数まで消す
        uint del_num = _num;
        uint del_val_num = 0;
        foreach (TValue del_val in del_list) {
            // Takes the smaller of what remains and the node's stack; for example deleting 4 from
            // nodes at order 2 holding 3 and order 0 holding 5 takes 3 and then 1.
            del_val_num = (del_num > del_val.stack_num) ? del_val.stack_num : del_num;
            // Passes the record already found to avoid a second lookup; the node's handle is
            // passed by reference and comes back empty if the node is removed.
            DeleteItem(ref del_val.handle, del_val_num, _sub_category_info, item_compile); 
            del_num -= del_val_num;

            // del_num is unsigned and never goes below 0 here, so this ends the loop once the full
            // amount has been taken.
            if (del_num <= 0) {
                break;
            }
        }
    }

    //---------------------------------------------------------------//
    // アイテム削除(ハンドル版)
    // _num			削除数(スタック数まで)
    // _item_compile	合算情報(nullなら検索)
    // _is_sub_sum		合算数からも引くか(同じアイテム間の移動ならfalse)
    // スタックが空になったノードは外し、後ろの順位を詰めてハンドルを空にする
    //---------------------------------------------------------------//
    public void DeleteItem(
            ref INVENTORY_HANDLE _handle,
            uint _num,
            SUB_CATEGORY_INFO _sub_category_info,
            ItemCompile _item_compile = null,
            bool _is_sub_sum = true
        )
    {
        // The checked Get means a stale handle whose key no longer matches deletes nothing.
        TValue val = Get(_handle);
        if (val == null) {
            return;
        }

        ItemCompile item_compile = (_item_compile != null) ? _item_compile : SearchItemCompile(val.item_id);
        // The amount is clamped to the node's stack, so asking for more than it holds empties the
        // node.
        uint del_num = (_num > val.stack_num) ? val.stack_num : _num;
        val.stack_num -= del_num;
        if (_is_sub_sum && item_compile != null) {
            // Clamped at 0 so the unsigned total cannot wrap; UniteItem passes false because the
            // items only move to another node of the same id.
            item_compile.sum_stack_num = (item_compile.sum_stack_num > del_num) ? item_compile.sum_stack_num - del_num : 0;
        }
        if (val.stack_num > 0) {
            // A node with items left stays in its slot with its order and handle unchanged.
            return;
        }

        // ノードを外す
        short order_index = val.order_index;
        // Frees the slot for SearchFreeIndex; the slot number comes from the handle, which the
        // checked Get already matched.
        m_Array[_handle.Index] = null;
        m_Count--;
        if (_sub_category_info != null) {
            // Keeps the caller's category count equal to the number of stored items in that
            // category, which AddItem uses as its order bound.
            _sub_category_info.m_Count--;
        }

        // 後ろの順位を詰める(サブカテゴリーがあれば同じカテゴリー内だけ)
        foreach (TValue other_val in m_Array) {
            if (other_val == null) {
                continue;
            }
            if (_sub_category_info != null && _sub_category_info.m_Category != GDSItemConfig.GetCategory(other_val.item_id)) {
                continue;
            }
            // Closes the gap left by the removed node; with orders 0, 1, 2 and 3 and order 1
            // removed, 2 and 3 become 1 and 2.
            if (other_val.order_index > order_index) {
                other_val.order_index = (short)(other_val.order_index - 1);
            }
        }

        // コンパイル情報から外す
        if (item_compile != null) {
            int key = _handle.key;
            // Matches on key alone; a record whose last handle goes is dropped, so later lookups
            // for this id return nothing.
            item_compile.handle_list.RemoveAll(h => h.key == key);
            if (item_compile.handle_list.Count == 0) {
                m_ItemCompileList.Remove(item_compile.item_id);
            }
        }

        // The removed node keeps no order and the caller's handle is reset, so a later Get through
        // it fails.
        val.order_index = -1;
        _handle = new INVENTORY_HANDLE(0);
    }

    //---------------------------------------------------------------//
    // アイテム再初期化
    //---------------------------------------------------------------//
    public void DeleteAll()
    {
        // Reuses the current type, size and attributes, and keeps m_LimitNum, but drops every item
        // and resets the sequence number to 0.
        Setup(m_Type, m_Array.Length, m_AttrBit);
    }

    //---------------------------------------------------------------//
    // アイテム分割
    //---------------------------------------------------------------//
    public bool DivideItem(
        ref TValue _dest_val,
        INVENTORY_HANDLE _src_hdl,
        uint _divide_num,
        SUB_CATEGORY_INFO _sub_category_info
    )
    {
        // 対象取得
        TValue src_val = Get(_src_hdl);
        // The checked Get means a stale handle cannot split a reused slot.
        if (src_val == null) {
            return false;
        }

        // アイテムコンパイルを取得
        ItemCompile item_compile = SearchItemCompile(src_val.item_id);
        if (item_compile == null) {
            return false;
        }

        // 分割数の計算
        if (src_val.stack_num <= 0 || _divide_num > src_val.stack_num - 1) {
            // The source must keep at least one item; with 5 stacked at most 4 can be split off.
            // The zero test runs first, so the unsigned subtraction never wraps.
            return false;
        }

        // 追加
        _dest_val.item_id = src_val.item_id;
        // One past the source's order makes AddItem place the new node right after the source and
        // shift the later items.
        _dest_val.order_index = (short)(src_val.order_index + 1);

        // アイテムコンパイルリストを事前に減らしておいて（足しこんでおいて）調整する
        item_compile.sum_stack_num -= _divide_num;
        uint divide_num = _divide_num;
        // NEW_NODE keeps AddItem from merging the split items back into the source or another node
        // of the same id.
        bool is_ret = AddItem(
                        ref _dest_val,
                        ref divide_num,
                        _sub_category_info,
                        ADD_ITEM_ATTR_BIT.NEW_NODE
                    );

        // 空き数調整完了
        if (divide_num < _divide_num) {
            // The source loses only what AddItem actually took (placed here or pushed to the
            // overflow list), which is the requested amount minus the leftover.
            src_val.stack_num -= (_divide_num - divide_num);
        }

        // アイテムコンパイルを足し戻し
        item_compile.sum_stack_num += divide_num;

        return is_ret;
    }


    //---------------------------------------------------------------//
    // アイテム合算
    //---------------------------------------------------------------//
    public bool UniteItem(
        TValue dest_val,
        TValue src_val,
        ref INVENTORY_HANDLE _src_hdl,
        uint _unite_num,
        SUB_CATEGORY_INFO _sub_category_info
    )
    {
        // dest_val and src_val are taken as given; only _src_hdl is checked, inside the DeleteItem
        // call below.
        if (src_val == null) {
            return false;
        }

        if (dest_val == null) {
            return false;
        }

        // 同じアイテムでなければ終了
        if (dest_val.item_id != src_val.item_id) {
            return false;
        }

        // マスターデータの存在チェック
        GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(src_val.item_id);
        if (item_info == null) {
            return false;
        }

        // 登録数
        uint add_num = _unite_num;

        // 対象から取得できる数
        if (add_num > src_val.stack_num) {
            add_num = src_val.stack_num;
        }

        // 空き数の取得
        uint avail_num = 0;
        // Room in the destination node; for example stack_group 10 with 7 stored gives 3.
        if (item_info.stack_group > dest_val.stack_num) {
            avail_num = item_info.stack_group - dest_val.stack_num;
        }

        // 空き数補正 
        if (add_num > avail_num) {
            // Continuing the example, a request of 5 from a source holding 5 moves only 3, leaving
            // the source with 2.
            add_num = avail_num;
        }

        // 数が0以下の場合はエラー
        if (add_num <= 0) {
            // add_num is unsigned, so this fails only when the destination is full or the source
            // holds nothing.
            return false;
        }

        // 代入調整
        dest_val.stack_num += add_num;

        // 合算数調整(DestのトータルとSourceのトータルは変わらない)

        // 引いた数だけ削除
        DeleteItem(ref _src_hdl, add_num, _sub_category_info, null, false);

        return true;
    }


    //---------------------------------------------------------------//
    // サブカテゴリの余りから入れ替え
    //---------------------------------------------------------------//
    public bool PushOver(SUB_CATEGORY_INFO _sub_category_info)
    {
        // 数が0なら終了
        if (_sub_category_info.m_OverList != null) {
            // Nothing is moved when the overflow collection is empty.
            if (_sub_category_info.m_OverList.Count > 0)
            {
                // 先頭ハンドルを取得
                INVENTORY_HANDLE handle = _sub_category_info.m_OverList.SearchTopOrderIndexHandle();

                // 実データ取得
                TValue top_val = _sub_category_info.m_OverList.Get(handle);

                // 本家からコピーを取る
                TValue val = new TValue();
                if (top_val != null) {
                    // A copy is added so the overflow node stays unchanged until DeleteItem below
                    // removes exactly what moved.
                    val.CopyData(top_val);

                    // 並び順
                    val.order_index = (short)this.Count;

                    // 追加
                    uint add_num = val.stack_num;
                    // On return add_num holds what was not placed, and NEW_NODE keeps the item
                    // from merging into an existing node.
                    this.AddItem(
                            ref val,
                            ref add_num,
                            _sub_category_info,
                            ADD_ITEM_ATTR_BIT.NEW_NODE
                        );

                    // オーバーから削除
                    uint moved_num = top_val.stack_num - add_num;
                    if (moved_num > 0) {
                        // Removing the moved amount also lowers the overflow collection's total
                        // and frees its node once its stack reaches 0.
                        _sub_category_info.m_OverList.DeleteItem(
                                    ref handle,
                                    moved_num,
                                    null,
                                    null
                                );
                    }

                    // True only when at least one item moved, so a caller can repeat until the
                    // overflow collection is empty or nothing fits.
                    return (moved_num > 0);
                }
            }
        }
        return false;
    }

    //---------------------------------------------------------------//
    // アイテムの個数を取る
    //---------------------------------------------------------------//
    public uint GetItemNum(uint _item_id)
    {
        ItemCompile item_compile = SearchItemCompile(_item_id);
        if (item_compile == null) {
            return 0;
        }

        // The stored total kept by AddItem and DeleteItem, not a recount of the nodes.
        return item_compile.sum_stack_num;
    }
    
    public uint GetPatentItemNum(uint _item_id)
    {
        ItemCompile item_compile = SearchItemCompile(_item_id);
        if (item_compile == null) {
            return 0;
        }
        
        // The per-node cap stack_group comes from config, so an unknown id gives 0 even when nodes
        // exist.
        GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(_item_id);
        if (item_info == null) {
            return 0;
        }
        
        uint free_num = 0;
        foreach (INVENTORY_HANDLE handle in item_compile.handle_list) {
            // 実態取得
            TValue val = Get(handle, false);
            if (val == null) {
                continue;
            }
            
            // Adds the room left in each node; for example stack_group 10 with nodes of 7 and 10
            // gives 3.
            free_num += item_info.stack_group - val.stack_num;
        }
        
        return free_num;
    }


    //---------------------------------------------------------------//
    // アイテムハンドルの配列を取る
    //---------------------------------------------------------------//
    public INVENTORY_HANDLE[] SearchHandle(uint _item_id)
    {
        ItemCompile item_compile = SearchItemCompile(_item_id);
        // Returns null rather than an empty array when the item is absent.
        if (item_compile == null || item_compile.handle_list.Count <= 0) {
            return null;
        }

        // ToArray returns a new array, so later adds and deletes do not change what the caller
        // holds.
        return item_compile.handle_list.ToArray();
    }

    //---------------------------------------------------------------//
    // アイテム順番の最上位を取る
    //---------------------------------------------------------------//
    public INVENTORY_HANDLE SearchTopOrderIndexHandle()
    {
        // With no stored items the result stays this handle built from 0.
        INVENTORY_HANDLE handle = new INVENTORY_HANDLE(0);
        short top_order_idx = -1;
        foreach (TValue val in m_Array) {
            if (val == null) {
                continue;
            }

            // Keeps the lowest order_index seen; on a tie the item in the lower slot wins.
            if (top_order_idx == -1 || top_order_idx > val.order_index) {
                top_order_idx = val.order_index;
                handle = val.handle;
            }
        }

        return handle;
    }

    //---------------------------------------------------------------//
    // アイテム順位プロパティ操作
    //---------------------------------------------------------------//
    // アイテム順番設定
    public bool SetOrder(INVENTORY_HANDLE _handle, short _order_idx)
    {
        // 対象取得
        TValue val = Get(_handle);
        if (val == null) {
            return false;
        }

        // データ更新
        val.order_index = _order_idx;

        return true;
    }

    //---------------------------------------------------------------//
    // アイテム順位入れ替え(インデックス版)
    //---------------------------------------------------------------//
    public bool SwapOrder(
                short _dest_idx,
                INVENTORY_HANDLE _src_hdl
        )
    {
        // 入れ替え先のIndex範囲チェック
        if (_dest_idx < 0 || _dest_idx >= this.MaxNum) {
            // The destination order is checked against the slot count, not the item count.
            return false;
        }

        // 入れ替え元を取得
        TValue src_val = Get(_src_hdl);
        if (src_val == null) {
            return false;
        }

        // 入れ替え元の順位を取得
        short src_order_idx = src_val.order_index;

        // 入れ替える列を全検索
        foreach (TValue val in m_Array) {
            if (val == null) {
                continue;
            }

            // サブカテゴリ使われてたら、順位を変えない
            if (IsUseSubCategory() == true) {
                if (GDSItemConfig.GetCategory(val.item_id) != GDSItemConfig.GetCategory(src_val.item_id)) {
                    continue;
                }
            }

            // 入れ替え
            if (_dest_idx <= val.order_index && val.order_index < src_order_idx) {
                val.order_index = (short)(val.order_index + 1);
            }
            else if (src_order_idx < val.order_index && val.order_index <= _dest_idx) {
                val.order_index = (short)(val.order_index - 1);
            }
        }

        // 入れ替え元に送られる番号は変わらないので、上書き
        src_val.order_index = _dest_idx;

        return true;
    }

    //---------------------------------------------------------------//
    // アイテム順位入れ替え(ハンドル版)
    //---------------------------------------------------------------//
    public bool SwapOrder(INVENTORY_HANDLE _dest_hdl, INVENTORY_HANDLE _src_hdl)
    {
        // 入れ替え元データを取得
        TValue src_val = Get(_src_hdl);
        if (src_val == null) {
            return false;
        }

        // 入れ替え先データを取得
        TValue dest_val = Get(_dest_hdl);
        if (dest_val == null) {
            return false;
        }

        // 入れ替え順位を保存
        short dest_order_idx = dest_val.order_index;

        // 入れ替えを実行
        dest_val.order_index = src_val.order_index;
        // A plain exchange of the two order indices; nothing between them moves, unlike the index
        // version above.
        src_val.order_index = dest_order_idx;

        return true;
    }
}
