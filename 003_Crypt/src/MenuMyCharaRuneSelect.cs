/*
 * Builds the scrolling list of skill or ability runes a character may put into one slot, plus a
 * header showing the rune currently in that slot. Setup records the character, modes, slot index
 * and selected handle, fills the header through SetupIcon unless read-only, collects the owned
 * runes of the category and drops those the character cannot equip. The rows are ordered as an
 * optional removal dummy first, then unlocked runes, then locked ones, and stored in m_icon_list.
 * That array backs a conveyor, which calls ConveyorAddIcon and ConveyorRemoveIcon as rows scroll
 * in and out. A row click parses its index from the object name and raises OnIconClickEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//====================================================================================
// マイルーン選択シーンのトップ画面
//====================================================================================
public class MenuMyCharaRuneSelect : MonoBehaviour
{
    [SerializeField] private MenuCommonConveyor m_Conveyor = null;
    [SerializeField] private UILabelGradation m_LabelTitle = null;
    [SerializeField] private UILabelGradation m_LabelRuneNum = null;

    [SerializeField] private UIAtlas m_AtlasItemParts = null;
    [SerializeField] private UIAtlas m_AtlasItemWin = null;

    [SerializeField] private UIFont m_FontRodin = null;

    [SerializeField] private SlotIcon m_SlotIcon = null;

    /// <summary>
    /// Data for one list row; Dummy has no rune info and marks the entry that removes the slot's
    /// rune.
    /// </summary>
    public class IconData
    {
        public GDSItemConfig.RuneInfo m_item_info;
        public INVENTORY_HANDLE m_handle = new INVENTORY_HANDLE(0);
        public bool m_is_equip;

        /// <summary>
        /// Icon built for this row while the conveyor shows it; ConveyorRemoveIcon sets it back to
        /// null.
        /// </summary>
        public MainMenuItemIcon m_item_icon;

        /// <summary>
        /// Dummy is one static instance, so its m_item_icon field is shared by every list that
        /// contains it.
        /// </summary>
        public static readonly IconData Dummy = new IconData();
    }
    private IconData[] m_icon_list;

    /// <summary>
    /// Inspector-assigned parts of the header that shows the slot being edited.
    /// </summary>
    [Serializable]
    public class SlotIcon
    {
        public GameObject m_Parent;
        public UILabelGradation m_LabelMpNum;
        public UILabelGradation m_LabelPlaceIndex;
        public UISprite m_SpriteBlank;
        public MenuCommonIcon m_Icon;
    }

    private GDDCharaStatus m_chara_status;

    public enum RuneMode
    {
        Skill,
        Ability
    }
    private RuneMode m_rune_mode;

    public enum CtrlMode
    {
        Default,
        ReadOnly
    }
    private CtrlMode m_ctrl_mode;

    /// <summary>
    /// Handle of the rune in the slot being edited, as given to Setup; SetupIcon reads it for the
    /// header.
    /// </summary>
    private INVENTORY_HANDLE m_select_rune_handle = new INVENTORY_HANDLE(0);
    /// <summary>
    /// Slot being edited; it is passed unchanged to OnIconClickEvent, whatever row is clicked.
    /// </summary>
    private int m_select_slot_idx = -1;

    public RuneMode CurRuneMode { get { return m_rune_mode; } }
    public CtrlMode CurCtrlMode { get { return m_ctrl_mode; } }

    
    //----------------------------------------------------------------------------
    /**
     *	アイコンクリック時のイベント
     */
    //-----------------------------------------------------------------------------
    public Action<int, INVENTORY_HANDLE> OnIconClickEvent
    {
        get;
        set;
    }

    //--------------------------------- 初期化--------------------------------------
    private void Start()
    {
        // なし
    }

    //------------------------------- ドラッグ＆ドロップ処理 --------------------------------
    private void OnIconClick(MenuThrowContents.ClickInfo _click)
    {
        // Relies on the clicked handle's parent object carrying a three-digit row index as its
        // name, e.g. "012" gives 12.
        int idx = int.Parse(_click.m_contents.transform.parent.name);

        if (OnIconClickEvent != null)
        {
            // Sends the slot index from Setup together with the clicked row's handle; for the
            // removal row that is Dummy's handle.
            OnIconClickEvent.Invoke(m_select_slot_idx, m_icon_list[idx].m_handle);
        }
    }

    private void OnIconThrow(MenuThrowContents.ThrowInfo _throw)
    {

    }

    /// <summary>
    /// With _is_scroll_mem true the conveyor's scroll position survives the rebuild; otherwise the
    /// list starts from the reset position.
    /// </summary>
    public void Setup(GDDCharaStatus _chara_status, RuneMode _rune_mode, CtrlMode _ctrl_mode, int _slot_idx, INVENTORY_HANDLE _sel_rune_handle, bool _is_scroll_mem)
    {
        m_chara_status = _chara_status;
        m_rune_mode = _rune_mode;
        m_ctrl_mode = _ctrl_mode;

        m_select_rune_handle = _sel_rune_handle;
        m_select_slot_idx = _slot_idx;

        // タイトルテキスト
        if (_rune_mode == RuneMode.Skill)
        {
            // The title text is looked up by key; the two keys separate the skill and ability
            // screens.
            m_LabelTitle.text = GameDataManager.SystemText.SearchTextString("myrune_skill");
        }
        else
        {
            m_LabelTitle.text = GameDataManager.SystemText.SearchTextString("myrune_ability");
        }

        // モードに合わせた表示
        if (_ctrl_mode == CtrlMode.ReadOnly)
        {
            // Read-only mode hides the header and never calls SetupIcon, so the slot data is not
            // read.
            m_SlotIcon.m_Parent.SetActive(false);
        }
        else
        {
            m_SlotIcon.m_Parent.SetActive(true);
            SetupIcon();
        }

        // スクロールバーメモ
        Vector3 scroll_mem = m_Conveyor.m_PanelPosOnVirtualArea;

        // カテゴリで絞る
        GDDInventoryAggregate inv = new GDDInventoryAggregate();
        // Only runes of the category matching the mode are aggregated from the inventory.
        if (_rune_mode == RuneMode.Skill)
        {
            inv.Make(GDDInventoryAggregate.INVAGG_TYPE.SKILL_RUNE);
        }
        else
        {
            inv.Make(GDDInventoryAggregate.INVAGG_TYPE.ABILITY_RUNE);
        }

        // icon_list作成
        List<IconData> list_rune = new List<IconData>();
        bool is_exsist_rune = false;
        // 外れる用のアイテムを追加
        if (!_sel_rune_handle.IsNull)
        {
            // When the slot already holds a rune, row 0 becomes the removal entry and the count
            // label later leaves it out.
            is_exsist_rune = true;
            list_rune.Add(IconData.Dummy);
        }

        // 比較用関数作る（ここしか使わないのでメンバにしない）
        Func<INVENTORY_HANDLE, bool> is_equip = (x) =>
        {
            // Marks a handle equipped when its key matches any of the eight skill or ability slots
            // in the player's current equipment, not in _chara_status; a null handle is never
            // equipped.
            if (x.IsNull)
            {
                return false;
            }

            if (_rune_mode == RuneMode.Skill)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (PlayDataManager.PlayerData.CurEquipHandle.skill_slot[i].key == x.key)
                    {
                        return true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    if (PlayDataManager.PlayerData.CurEquipHandle.ability_slot[i].key == x.key)
                    {
                        return true;
                    }
                }
            }

            return false;
        };

        // The id from the first equip slot is passed to IsEnableEquip, or 0 when that slot is
        // empty.
        uint equip_chara_id = 0;
        if (_chara_status.EquipSlot[0] != null)
        {
            equip_chara_id = _chara_status.EquipSlot[0].item_id;
        }

        // 通常のアイテム（＝ロックされていないかつ、装備は可能）
        List<GDDInventoryAggregate.Data> data_list = new List<GDDInventoryAggregate.Data>();
        // ロック中のアイテム
        List<GDDInventoryAggregate.Data> lock_data_list = new List<GDDInventoryAggregate.Data>();

        foreach (GDDInventoryAggregate.Data data in inv.DataList)
        {
            // Inventory entries whose item info is not a rune are skipped.
            GDSItemConfig.RuneInfo equip_rune = data.item_info as GDSItemConfig.RuneInfo;
            if (equip_rune == null)
            {
                continue;
            }

            // 装備できないものは飛ばす（＝画面に表示させない）
            if (!equip_rune.IsEnableEquip(equip_chara_id))
            {
                continue;
            }

            // Locked runes go to a separate list so they are appended after all unlocked ones.
            if (MenuUtil.IsLockSkillRune(equip_rune))
            {
                lock_data_list.Add(data);
            }
            else
            {
                data_list.Add(data);
            }
        }

        // 通常のアイテム
        foreach (GDDInventoryAggregate.Data data in data_list)
        {
            IconData add_data = new IconData();

            add_data.m_handle = data.handle;
            add_data.m_item_info = data.item_info as GDSItemConfig.RuneInfo;
            add_data.m_is_equip = is_equip(data.handle);

            list_rune.Add(add_data);
        }

        // ロック中のアイテム
        foreach (GDDInventoryAggregate.Data data in lock_data_list)
        {
            IconData add_data = new IconData();

            add_data.m_handle = data.handle;
            add_data.m_item_info = data.item_info as GDSItemConfig.RuneInfo;
            // Locked rows are always shown as not equipped, without running the equip check.
            add_data.m_is_equip = false;

            list_rune.Add(add_data);
        }

        // Row order is now fixed; row indices used by the conveyor and by name parsing index this
        // array.
        m_icon_list = list_rune.ToArray();

        // テキスト
        m_LabelRuneNum.text = (is_exsist_rune ? (m_icon_list.Length - 1) : (m_icon_list.Length)).ToString();

        // スクロールバーは不要であれば非表示に。
        m_Conveyor.m_ScrollBar.gameObject.SetActive(m_icon_list.Length > 0);

        // ScrollBar
        m_Conveyor.CallbackFuncAddObject = ConveyorAddIcon;
        // Callbacks are assigned before Reset and ObjectNum so the conveyor builds rows through
        // them.
        m_Conveyor.CallbackFuncRemoveObject = ConveyorRemoveIcon;
        m_Conveyor.Reset(false, false);
        // One conveyor row per list entry, the removal dummy included.
        m_Conveyor.ObjectNum = m_icon_list.Length;

        // スクロールバー記憶
        if (_is_scroll_mem)
        {
            // Restores the position read before Reset, so with memory on the list reopens where it
            // was scrolled.
            m_Conveyor.m_PanelPosOnVirtualArea = scroll_mem;
        }

        // Forces the conveyor to build the visible rows now instead of waiting for its own update.
        m_Conveyor.ForceUpdate();
    }

    //----------------------------------------------------------------------------
    /**
     *	アイコンセット
     */
    //-----------------------------------------------------------------------------
    private void SetupIcon()
    {
        // An item id of 0 means the slot is empty, and the header then shows only the blank
        // sprite.
        uint item_id = PlayDataManager.InventoryStatus.GetItemID(m_select_rune_handle);

        // インデックスのチェック
        Func<int, int> adj_slot_index = (x) =>
        {
            // An index outside the owned slot range maps to the slot count, the next free
            // position; with SkillNum 3, a slot of -1 becomes 3 and the label reads "4".
            if (m_rune_mode == RuneMode.Skill)
            {
                if (x >= 0 && x < m_chara_status.SkillNum)
                {
                    return x;
                }
                else
                {
                    return m_chara_status.SkillNum;
                }
            }
            else
            {
                if (x >= 0 && x < m_chara_status.AbilityNum)
                {
                    return x;
                }
                else
                {
                    return m_chara_status.AbilityNum;
                }
            }
        };

        // The place label is 1-based after clamping.
        m_SlotIcon.m_LabelPlaceIndex.text = (adj_slot_index(m_select_slot_idx) + 1).ToString();

        // アイテムあり＝1、装備外し＝0
        bool is_exist_item = (item_id != 0);

        // The blank sprite shows for an empty slot; the MP label and icon show only when a rune is
        // set.
        m_SlotIcon.m_SpriteBlank.gameObject.SetActive(!is_exist_item);
        m_SlotIcon.m_LabelMpNum.gameObject.SetActive(is_exist_item);
        m_SlotIcon.m_Icon.gameObject.SetActive(is_exist_item);

        // Both branches inside hide the MP label again, so once SetupIcon finishes it is inactive
        // whether or not a rune is set.
        if (is_exist_item)
        {
            // アイテム情報取得
            GDSItemConfig.RuneInfo rune_info = GameDataManager.ItemConfig.SearchRune(item_id);
            // The icon name is the rune's icon id padded to nine digits, then loaded below.
            m_SlotIcon.m_Icon.IconName = rune_info.GetIconID().ToString("d9");

            // ルーンの種類マーク切り替え
            if (this.m_rune_mode == RuneMode.Skill)
            {
                // SPはいつでも使用可能なので仕様変更  #2812
                m_SlotIcon.m_LabelMpNum.gameObject.SetActive(false);
            }
            else
            {
                // SPはいつでも使用可能なので仕様変更  #2812
                m_SlotIcon.m_LabelMpNum.gameObject.SetActive(false);
            }

            // アイコン更新
            m_SlotIcon.m_Icon.LoadIcon();
        }
    }

    //----------------------------------------------------------------------------
    /**
     *	アイコン削除
     */
    //-----------------------------------------------------------------------------
    public void DeleteIcon()
    {
        // With no rows there is nothing to remove, so the conveyor is left untouched.
        if (m_Conveyor.ObjectNum <= 0)
        {
            return;
        }

        // Resetting and setting the count to 0 makes the conveyor remove its rows through
        // ConveyorRemoveIcon.
        m_Conveyor.Reset(false, false);
        m_Conveyor.ObjectNum = 0;
        m_Conveyor.ForceUpdate();
    }

    //----------------------------------------------------------------------------
    /**
     *	アイコン追加（スクロールバーのコールバック用）
     */
    //-----------------------------------------------------------------------------
    private void ConveyorAddIcon(int _idx, Transform _parent)
    {
        // The conveyor may ask for slots past the list end; those get no icon.
        if (_idx >= m_Conveyor.ObjectNum)
        {
            return;
        }

        // The built icon is kept on the row data so ConveyorRemoveIcon can find and destroy it
        // later.
        MainMenuItemIcon icon = CreateIcon(_parent.gameObject, Vector3.zero, m_icon_list[_idx], _idx);
        m_icon_list[_idx].m_item_icon = icon;
    }

    //----------------------------------------------------------------------------
    /**
     *	アイコン削除（スクロールバーのコールバック用）
     */
    //-----------------------------------------------------------------------------
    private void ConveyorRemoveIcon(int _idx, Transform _parent)
    {
        // Out-of-range requests are ignored, and rows that never got an icon skip the destroy.
        if (_idx < 0 || _idx >= m_Conveyor.ObjectNum)
        {
            return;
        }

        if (m_icon_list[_idx].m_item_icon != null)
        {
            MainMenuItemIcon.DestroyIcon(m_icon_list[_idx].m_item_icon);
            m_icon_list[_idx].m_item_icon = null;
        }
    }

    //----------------------------------------------------------------------------
    /**
     *	アイコン生成
     */
    //-----------------------------------------------------------------------------
    private MainMenuItemIcon CreateIcon(GameObject _parent, Vector3 _pos, IconData _icon_data, int _idx)
    {
        // The child object is named with the row index in three digits, e.g. "005".
        GameObject go = MenuLayoutParts.CreateChild(_idx.ToString("d3"), _parent, _parent.layer);

        // パーツ作成
        MainMenuItemIcon.RuneIconInfo info = new MainMenuItemIcon.RuneIconInfo();
        info.m_parts_atlas = m_AtlasItemParts;
        info.m_win_atlas = m_AtlasItemWin;
        info.m_rodin_font = m_FontRodin;

        info.m_rune_info = _icon_data.m_item_info;
        // Rows in this list get no place index, unlike the slot icons in the top screen.
        info.m_place_idx = -1;
        info.m_is_equip = _icon_data.m_is_equip;

        // ブランクにするなら
        info.m_is_visible_blank = (_icon_data.m_item_info == null);

        // ロック
        info.m_is_lock = (_icon_data.m_item_info != null) ? MenuUtil.IsLockSkillRune(_icon_data.m_item_info) : false;

        // SPを所持しているならロックマークを非表示
        if (info.m_is_lock && _icon_data.m_item_info != null)
        {
            // A locked rune shows no lock mark when the player's SkillChip count reaches the
            // rune's requirement; needing 5 and having 5 hides it.
            if (PlayDataManager.PlayerData.SkillChip >= _icon_data.m_item_info.GetNeedSkillTip())
            {
                info.m_is_lock_icon_off = true;
            }
        }

        MainMenuItemIcon icon = MainMenuItemIcon.CreateRuneIcon(go, info);

        // The removal row shows its fixed text in place of a rune name.
        if (info.m_is_visible_blank)
        {
            // アイテム名変更
            icon.Rune.LabelName.text = GameDataManager.SystemText.SearchTextString("itm_sta_info_remove");
        }

        // ウィンドウサイズ
        Vector3 window_size = icon.Rune.SpriteWindow.transform.localScale;
        // Half the window size, right and down, shifts both the object and its collider so they
        // cover the window.
        Vector3 pos_offset = new Vector3(window_size.x * 0.5f, -window_size.y * 0.5f);

        // ガイアシールドのワイプのタップを拾うためにダミーオブジェクト追加
        go.transform.localPosition = _pos + new Vector3(window_size.x * 0.5f, -window_size.y * 0.5f);
        // The collider is pushed 50 units toward the camera so its taps are caught before anything
        // at depth 0.
        BoxCollider box_col = icon.Rune.Null.AddComponent<BoxCollider>();
        box_col.center = pos_offset + new Vector3(0, 0, -50);   // ガイアシールドのワイプよりも手前に
        box_col.size = window_size;

        // Marks the icon as content of the conveyor.
        icon.Rune.Null.AddComponent<MenuCommonConveyorContents>();

        // スロットのドラッグ＆ドロップ
        MenuThrowContents throw_contents = icon.Rune.Null.AddComponent<MenuThrowContents>();
        // Touch events are delivered to this component by method name; OnIconClick answers clicks.
        throw_contents.Reciver = gameObject;
        throw_contents.OnPressEvent = "OnIconPress";
        throw_contents.OnClickEvent = "OnIconClick";
        throw_contents.OnDragEvent = "OnIconDrag";
        throw_contents.OnHoldEvent = "OnIconHold";
        throw_contents.OnThrowEvent = "OnIconThrow";
        throw_contents.OnDropEvent = "OnIconDrop";

        MenuCommonButtonSound btn_se = icon.Rune.Null.AddComponent<MenuCommonButtonSound>();
        // The removal row plays a different click sound from the rune rows.
        if (info.m_is_visible_blank)
        {
            btn_se.SoundIDOnClick = (int)SoundDefine.SIGNAL_SE.MENU_ITEM_ENCHANT_OFF;
        }
        else
        {
            btn_se.SoundIDOnClick = (int)SoundDefine.SIGNAL_SE.MENU_ITEM_ENCHANT_SET;
        }

        return icon;
    }
}
