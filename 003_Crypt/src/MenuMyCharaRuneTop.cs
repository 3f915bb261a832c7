/*
 * Shows a character's eight skill slots and eight ability slots as rune icons, and lets the player
 * tap one to select it or drag one onto another to swap them. Setup builds an icon for each slot:
 * filled ones for owned slots, one "add" blank right after them in Player mode, and empty ones
 * beyond. Each icon carries a MenuThrowContents that reports press, click, hold, throw and drop
 * back here by method name, and its DraggingLayer decides whether skill or ability events fire.
 * Hold and throw clone a half-transparent dummy, releasing the press destroys it, and a swap drop
 * raises the swap event then exchanges the two icons' names and place labels. DeleteIcon destroys
 * the built icons.
 */
using System;
using UnityEngine;

//====================================================================================
// マイルーン画面のトップ画面
//====================================================================================
public class MenuMyCharaRuneTop : MonoBehaviour
{
    /// <summary>
    /// Layer values stamped on each icon's drag handle; OnIconClick and OnIconDrop read them to
    /// choose between skill and ability events.
    /// </summary>
    private const int DRAG_LAYER_RUNE = 1;
    private const int DRAG_LAYER_ABI = 2;
    
    [SerializeField] private Transform[] m_SkillRunePosList;
    [SerializeField] private GameObject m_SkillRuneParent;

    [SerializeField] private Transform[] m_AbilityPosList;
    [SerializeField] private GameObject m_AbilityRuneParent;

    [SerializeField] private UIAtlas m_AtlasItemParts;
    [SerializeField] private UIAtlas m_AtlasItemWin;

    [SerializeField] private UIFont m_FontRodin;

    private GDDCharaStatus m_chara_status;
    private MenuMyCharaRune.Mode m_mode;

    /// <summary>
    /// Semi-transparent copy shown while an icon is held; set by CreateDummy and destroyed when the
    /// press is released.
    /// </summary>
    private GameObject m_dummy_icon;
    /// <summary>
    /// Always eight entries, matching the eight-pass loops in Setup; DeleteIcon skips entries still
    /// null.
    /// </summary>
    private MainMenuItemIcon[] m_skill_rune_icon_list = new MainMenuItemIcon[8];
    private MainMenuItemIcon[] m_ability_icon_list = new MainMenuItemIcon[8];

    //----------------------------------------------------------------------------
    /**
     *	スキルスワップイベント
     */
    //-----------------------------------------------------------------------------
    public Action<int, int> OnSkillSwapEvent
    {
        get;
        set;
    }

    //----------------------------------------------------------------------------
    /**
     *	特性スワップイベント
     */
    //-----------------------------------------------------------------------------
    public Action<int, int> OnAbilitySwapEvent
    {
        get;
        set;
    }

    //----------------------------------------------------------------------------
    /**
     *	スキル選択イベント
     */
    //-----------------------------------------------------------------------------
    public Action<int> OnSkillSelectEvent
    {
        get;
        set;
    }
    
    //----------------------------------------------------------------------------
    /**
     *	特性選択イベント
     */
    //-----------------------------------------------------------------------------
    public Action<int> OnAbilitySelectEvent
    {
        get;
        set;
    }

    //--------------------------------- 初期化--------------------------------------
    private void Awake()
    {

    }

    //--------------------------------- 初期化--------------------------------------
    private void Start()
    {
        
    }

    //-------------------- ドラッグ＆ドロップのプレスぶんのけん制 ----------------------
    private void OnIconPress(MenuThrowContents.PressInfo _press)
    {
        // Only a release that happens while a dummy exists plays the release sound and removes it.
        if(!_press.m_is_pressed && m_dummy_icon != null)
        {
            // SE
            SoundUtil.PlaySE("se_rune_release");

            // Destroyed immediately rather than at frame end so the copy disappears at once.
            DestroyImmediate(m_dummy_icon);
            m_dummy_icon = null;
        }
    }

    //------------------------------- ドラッグ＆ドロップ処理 --------------------------------
    private void OnIconClick(MenuThrowContents.ClickInfo _click)
    {
        // Clicks are ignored entirely while the tutorial flag is set.
        if (MenuTutorial.IsShowTutorialFast)
        {
            return;
        }

        GameObject go = _click.m_contents.transform.parent.gameObject;
        // The icon's object name is its current slot index, which OnIconDrop rewrites after every
        // swap.
        int idx = int.Parse(go.name);

        // スキル
        if (_click.m_contents.DraggingLayer == DRAG_LAYER_RUNE)
        {
            if(OnSkillSelectEvent != null)
            {
                OnSkillSelectEvent(idx);
            }
        }    // 特性
        else if (_click.m_contents.DraggingLayer == DRAG_LAYER_ABI)
        {
            if (OnAbilitySelectEvent != null)
            {
                OnAbilitySelectEvent(idx);
            }
        }
    }

    //----------------------------------------------------------
    /**
     *	@brief  ドラッグ処理
     */
    //-----------------------------------------------------------
    private void OnIconDrag(MenuThrowContents.DragInfo _drag)
    {
        
    }

    //----------------------------------------------------------
    /**
     *	@brief  投げ動作処理
     */
    //-----------------------------------------------------------
    private void OnIconThrow(MenuThrowContents.ThrowInfo _throw)
    {
        // Icons with dragging disabled never produce a dummy.
        if(!_throw.m_contents.IsEnableDragging)
        {
            return;
        }

        CreateDummy(_throw.m_contents.transform.parent.GetComponent<MainMenuItemIcon>());
    }

    //----------------------------------------------------------
    /**
     *	@brief  掴んでいる状態
     */
    //-----------------------------------------------------------
    private void OnIconHold(MenuThrowContents.HoldInfo _hold)
    {
        if (!_hold.m_contents.IsEnableDragging)
        {
            return;
        }

        // Holding clones the icon the handle belongs to and plays the pick-up sound.
        CreateDummy(_hold.m_contents.transform.parent.GetComponent<MainMenuItemIcon>());

        // SE
        SoundUtil.PlaySE("se_rune_catch");
    }

    //----------------------------------------------------------
    /**
     *	@brief  離した
     */
    //-----------------------------------------------------------
    private void OnIconDrop(MenuThrowContents.DropInfo _drop)
    {
        // Drops that are not swaps change nothing.
        if(!_drop.m_is_swap)
        {
            return;
        }

        // おきかえ作業
        GameObject from = _drop.m_from.transform.parent.gameObject;
        GameObject to = _drop.m_to.transform.parent.gameObject;

        // Both indices come from the three-digit object names, e.g. "002" gives 2.
        int from_idx = int.Parse(from.name);
        int to_idx = int.Parse(to.name);

        // The dragged icon's layer decides which swap event fires.
        if (_drop.m_from.DraggingLayer == DRAG_LAYER_RUNE)
        {
            if(OnSkillSwapEvent != null)
            {
                OnSkillSwapEvent(from_idx, to_idx);
            }
        }
        else if(_drop.m_from.DraggingLayer == DRAG_LAYER_ABI)
        {
            if (OnAbilitySwapEvent != null)
            {
                OnAbilitySwapEvent(from_idx, to_idx);
            }
        }

        UILabel from_label = from.GetComponent<MainMenuItemIcon>().Rune.LabelPlaceNum;
        UILabel to_label = to.GetComponent<MainMenuItemIcon>().Rune.LabelPlaceNum;

        // Dragging slot 0 onto slot 2 fires the event with (0, 2), then renames the objects "002"
        // and "000" and sets their labels to "3" and "1".
        from.name = to_idx.ToString("d3");
        to.name = from_idx.ToString("d3");

        from_label.text = (to_idx + 1).ToString();
        // Each label is flagged as changed so the new number is redrawn.
        from_label.MarkAsChangedLite();
        to_label.text = (from_idx + 1).ToString();
        to_label.MarkAsChangedLite();
    }

    //----------------------------------------------------------------------------
    /**
     *	@brief  セット
     */
    //-----------------------------------------------------------------------------
    public void Setup(GDDCharaStatus _chara_status, MenuMyCharaRune.Mode _mode)
    {
        m_chara_status = _chara_status;
        m_mode = _mode;

        // スロットの最大数分ループ回す    スキルスロット
        int ownslotnum = _chara_status.SkillNum;
        for (int i = 0; i < 8; i++)
        {
            // Dragging is allowed only in Player mode and only with at least two owned slots,
            // since one slot has nothing to swap with.
            bool is_ctrl = ownslotnum >= 2 && _mode == MenuMyCharaRune.Mode.Player;

            if (i < ownslotnum)
            {
                // スキルルーンがある
                m_skill_rune_icon_list[i] = CreateIcon(m_SkillRuneParent, m_SkillRunePosList[i].localPosition, _chara_status.SkillSlot[i], i, false, is_ctrl, DRAG_LAYER_RUNE);
            }
            else
            {
                // Only the first unowned slot becomes the "add" blank, and only in Player mode;
                // with SkillNum 3, slot 3 is the blank and slots 4 to 7 are plain empty icons.
                bool is_blank = i == ownslotnum && _mode == MenuMyCharaRune.Mode.Player;
                m_skill_rune_icon_list[i] = CreateIcon(m_SkillRuneParent, m_SkillRunePosList[i].localPosition, 0, i, is_blank, is_ctrl, DRAG_LAYER_RUNE);
            }
        }
        // スキルが１つならReadOnlyにする。
        if(ownslotnum == 1)
        {
            m_skill_rune_icon_list[0].Rune.Null.GetComponent<MenuThrowContents>().IsEnableDragging = false;
        }

        // スロットの最大数分ループ回す   特性スロット
        int abinum = _chara_status.AbilityNum;
        for (int i = 0; i < 8; i++)
        {
            // Same rule as the skill slots, using the ability count.
            bool is_ctrl = abinum >= 2 && _mode == MenuMyCharaRune.Mode.Player;

            if (i < abinum)
            {
                // 特性ルーンがある
                m_ability_icon_list[i] = CreateIcon(m_AbilityRuneParent, m_AbilityPosList[i].localPosition, _chara_status.AbilitySlot[i], i, false, is_ctrl, DRAG_LAYER_ABI);
            }
            else
            {
                // Same blank rule as the skill slots: only index AbilityNum, only in Player mode.
                bool is_blank = i == abinum && _mode == MenuMyCharaRune.Mode.Player;
                m_ability_icon_list[i] = CreateIcon(m_AbilityRuneParent, m_AbilityPosList[i].localPosition, 0, i, is_blank, is_ctrl, DRAG_LAYER_ABI);
            }
        }
        // 特性が１つならReadOnlyにする。
        if (abinum == 1)
        {
            m_ability_icon_list[0].Rune.Null.GetComponent<MenuThrowContents>().IsEnableDragging = false;
        }

        // チュートリアルメッセージ表示
        MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.MENU_RUNE);
    }

    //----------------------------------------------------------------------------
    /**
     *	スロット削除
     */
    //-----------------------------------------------------------------------------
    public void DeleteIcon()
    {
        // スロットのアイコン削除
        foreach(var icon in m_skill_rune_icon_list)
        {
            // Entries not yet built stay null and are skipped.
            if(icon != null)
            {
                MainMenuItemIcon.DestroyImmediateIcon(icon);
            }
        }
        // 空なら、nullが入っている
        foreach (var icon in m_ability_icon_list)
        {
            if (icon != null)
            {
                MainMenuItemIcon.DestroyImmediateIcon(icon);
            }
        }
    }

    //----------------------------------------------------------
    /**
     *	@brief   ドラッグ時のダミー複製
     */
    //-----------------------------------------------------------
    private void CreateDummy(MainMenuItemIcon _base_icon)
    {
        // ダミー
        m_dummy_icon = Instantiate(_base_icon.gameObject) as GameObject;

        // The copy's texture context is cleared so it holds no reference of its own.
        MainMenuItemIcon item_icon = m_dummy_icon.GetComponent<MainMenuItemIcon>();
        item_icon.TexUiCtx = null;

        // ドラッグアンドドロップ消去
        MenuThrowContents thr = m_dummy_icon.GetComponentInChildren<MenuThrowContents>();
        if (thr != null)
        {
            // The copy's drag handle is removed so it sends no touch events.
            Destroy(thr);
        }

        // 場所とかをコピー
        m_dummy_icon.transform.parent = _base_icon.transform.parent;
        // The cast to Vector2 drops the depth, so the copy sits at z 0.
        m_dummy_icon.transform.localPosition = (Vector2)_base_icon.transform.localPosition;
        m_dummy_icon.transform.localRotation = _base_icon.transform.localRotation;
        m_dummy_icon.transform.localScale = _base_icon.transform.localScale;

        UIPanel pan = m_dummy_icon.GetComponent<UIPanel>();
        if (pan != null)
        {
            // The copy is dimmed to half opacity when it has a panel.
            pan.alpha = 0.5f;
        }
    }


    //----------------------------------------------------------------------------
    /**
     *	アイコン生成
     */
    //-----------------------------------------------------------------------------
    private MainMenuItemIcon CreateIcon(GameObject _parent, Vector3 _pos, uint _item_id, int _idx, bool _is_blank, bool _is_ctrl, int _drag_layer)
    {
        GameObject go = MenuLayoutParts.CreateChild(_idx.ToString("d3"), _parent, _parent.layer);
        // Each icon gets its own panel, marked as having static widgets.
        UIPanel pan = go.AddComponent<UIPanel>();
        pan.widgetsAreStatic = true;

        // アイコンパーツ生成
        MainMenuItemIcon.RuneIconInfo info = new MainMenuItemIcon.RuneIconInfo();
        info.m_parts_atlas = m_AtlasItemParts;
        info.m_win_atlas = m_AtlasItemWin;
        info.m_rodin_font = m_FontRodin;
        info.m_rune_info = GameDataManager.ItemConfig.SearchRune(_item_id);
        // Place numbers are 1-based, so slot 0 shows "1".
        info.m_place_idx = _idx + 1;
        info.m_is_visible_blank = _is_blank;

        MainMenuItemIcon icon = MainMenuItemIcon.CreateRuneIcon(go, info);

        // ウィンドウサイズ
        Vector3 window_size = icon.Rune.SpriteWindow.transform.localScale;
        // Half the window size, right and down; used for both the object position and the collider
        // centre.
        Vector3 pos_offset = new Vector3(window_size.x * 0.5f, -window_size.y * 0.5f);

        // ガイアシールドのワイプのタップを拾うためにダミーオブジェクト追加
        go.transform.localPosition = _pos + new Vector3(window_size.x * 0.5f, -window_size.y * 0.5f);
        // Blank slots get the "add" text, and only in Player mode.
        if (_is_blank && m_mode == MenuMyCharaRune.Mode.Player)
        {
            // ブランクのとき
            icon.Rune.LabelName.text = GameDataManager.SystemText.SearchTextString("myrune_add");
        }

        BoxCollider box_col = icon.Rune.Null.AddComponent<BoxCollider>();
        // The collider is pushed 100 units toward the camera so its taps are caught before
        // anything at depth 0.
        box_col.center = pos_offset + new Vector3(0, 0, -100);   // ガイアシールドのワイプよりも手前に
        box_col.size = window_size;

        // スロットのドラッグ＆ドロップ
        MenuThrowContents throw_contents = icon.Rune.Null.AddComponent<MenuThrowContents>();
        // Touch events are delivered back to this component by the method names below.
        throw_contents.Reciver = gameObject;
        throw_contents.OnPressEvent = "OnIconPress";
        throw_contents.OnClickEvent = "OnIconClick";
        throw_contents.OnDragEvent = "OnIconDrag";
        throw_contents.OnHoldEvent = "OnIconHold";
        throw_contents.OnThrowEvent = "OnIconThrow";
        throw_contents.OnDropEvent = "OnIconDrop";
        // Only filled slots on a controllable screen can be dragged; empty and blank slots stay
        // fixed.
        throw_contents.IsEnableDragging = (_item_id != 0 && _is_ctrl);
        // Dragging moves the whole icon object, not just the handle.
        throw_contents.DraggingTarget = go.transform;
        throw_contents.DraggingLayer = _drag_layer;

        // チュートリアル中は操作を禁止
        if(PlayDataManager.IsRunningTalkEventFlg)
        {
            // While the talk-event flag is set, dragging is disabled whatever the checks above
            // decided.
            throw_contents.IsEnableDragging = false;
        }

        MenuCommonButtonSound btn_se = icon.Rune.Null.AddComponent<MenuCommonButtonSound>();
        // Every slot icon uses the same click sound.
        btn_se.SoundIDOnClick = (int)SoundDefine.SIGNAL_SE.MENU_ITEM_ENCHANT_SET;

        return icon;
    }
}
