/*
 * Drives the achievement menu, which shows achievements in three list views: an icon grid, a
 * purpose list with one row per achievement, and a detail list for one chosen achievement. The
 * menu-event handlers registered in Awake start coroutines on a shared Coroutiner, and Update
 * advances that Coroutiner once per frame. Each view change runs three steps in order:
 * RequestAchieveData rebuilds m_achieve_data_list, UpdateMenuObject sets panel visibility and
 * buttons, and UpdateAchieveList points the current conveyor and panel stock at this class's
 * create, add, remove and reset callbacks. m_cur_mode must be set before those steps, because the
 * row count, the panel prefab and the click parameters all read it. Opening the detail view may
 * also show a reward window, whose server request is handled by RequestAchieveClear.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// 実績メニュー.
/// </summary>
public class MenuAchieve : MainMenuBase
{
    //------------------------------------------------------
    // Serialize Field.
    //------------------------------------------------------
    [SerializeField]
    private MenuAchieve_Panel m_achieve_panel = null;   //!< 実績パネル

    /// <summary>
    /// Prefab cloned by CreateAchieveStockPanel for icon-view rows; one clone shows up to four
    /// achievements side by side.
    /// </summary>
    [SerializeField]
    private MenuAchieve_PanelA m_achieve_panel_a = null;    //!< 実績パネル.アイコンビュー

    /// <summary>
    /// Prefab cloned for purpose-view rows, one achievement per row.
    /// </summary>
    [SerializeField]
    private MenuAchieve_PanelB m_achieve_panel_b = null;    //!< 実績パネル.目的ビュー

    /// <summary>
    /// Prefab cloned for detail-view rows, one detail of the chosen achievement per row.
    /// </summary>
    [SerializeField]
    private MenuAchieve_PanelC m_achieve_panel_c = null;    //!< 実績パネル.詳細ビュー

    /// <summary>
    /// Shown only in icon mode; it slides horizontally against the purpose panel in
    /// SeqChangeMenuSlide.
    /// </summary>
    [SerializeField]
    private UIPanel m_achieve_conveyor_panel = null;    //!< 実績リスト.アイコンビュー

    [SerializeField]
    private UIPanel m_purpose_conveyor_panel = null;    //!< 実績リスト.目的ビュー

    /// <summary>
    /// Shown only in detail mode, together with the detail purpose panel and the window line.
    /// </summary>
    [SerializeField]
    private UIPanel m_detail_conveyor_panel = null;    //!< 実績リスト.詳細ビュー

    [SerializeField]
    private MenuCommonConveyor m_achieve_conveyor = null;   //!< 実績一覧コンベアー

    [SerializeField]
    private MenuCommonConveyor m_achieve_purpose_conveyor = null;   //!< 実績目的一覧コンベアー

    /// <summary>
    /// Moved 635 units down before detail mode is entered, then slid back up by
    /// SeqChangeMenuSlideSub.
    /// </summary>
    [SerializeField]
    private MenuCommonConveyor m_achieve_detail_conveyor = null;    //!< 実績詳細一覧コンベアー

    [SerializeField]
    private GameObject m_detail_mode_win_line = null;   //!< 詳細ビュー表示時に開ける窓の線

    /// <summary>
    /// Filled in UpdateMenuObject with a single summary entry for m_choice_achieve_id.
    /// </summary>
    [SerializeField]
    private MenuAchieve_PanelB m_detail_purpose_panel = null;    //!< 詳細ビュー専用目的パネル

    [SerializeField]
    private GameObject m_change_bottuns_root = null;    //!< ビュー変更ボタンルートオブジェクト

    /// <summary>
    /// Indexed in step with the columns of BOTTOM_BUTTONS_ENABLE; UpdateMenuObject shows a button
    /// only where the current mode's row holds 1.
    /// </summary>
    [SerializeField]
    private MenuCommonButton[] m_bottom_buttons = null; //!< ビュー変更用のボタンリスト

    //------------------------------------------------------
    // Enum, Class.
    //------------------------------------------------------

    /// <summary>
    /// 実績の状態.
    /// </summary>
    public enum Mode : int
    {
        /// <summary>
        /// The values 1 and 2 match the type numbers the list buttons pass to
        /// SeqOnClick_ChangeList, and the mode numbers written into panel click parameters.
        /// </summary>
        Icon = 1 << 0,  //!< アイコン表示
        Purpose = 1 << 1,   //!< 目的表示
        /// <summary>
        /// Detail is 3, so masking with MaskMain leaves 3, and UpdateMenuObject reads the third row
        /// of BOTTOM_BUTTONS_ENABLE.
        /// </summary>
        Detail = 3,    //!< 詳細表示

        /// <summary>
        /// UpdateMenuObject masks the mode with these; only the low four bits select the
        /// button-table row.
        /// </summary>
        MaskMain = 0x0F,    //!< メインモードマスク
        MaskSub = 0xF0,     //!< サブモードマスク
    }

    /// <summary>
    /// 実績データ.
    /// </summary>
    public class AchieveData
    {
        /// <summary>
        /// Zero marks a filler entry: icon mode pads its list with such entries, and
        /// AddAchievePanel gives them an empty placeholder panel.
        /// </summary>
        public uint id;                     //!< 実績ID
        public uint detail_id;              //!< 実績詳細ID
        public int now_param;               //!< 現在のパラメータ
        /// <summary>
        /// In icon and purpose modes this marks an unreceived reward, but in detail mode it holds
        /// whether the detail is achieved.
        /// </summary>
        public bool is_show_check;          //!< 実績完了通知表示フラグ
    }

    //------------------------------------------------------
    // Field.
    //------------------------------------------------------

    private Coroutiner m_coroutiner = new Coroutiner();

    /// <summary>
    /// Points at one of the two stocks below, as chosen by UpdateAchieveList; the icon and detail
    /// views share m_achieve_panel_stock, while the purpose view uses the sub stock.
    /// </summary>
    private MenuCommonConveyorStock<MenuAchieve_Panel>
        m_cur_stock;            //!< 実績リスト用のストック情報

    private MenuCommonConveyorStock<MenuAchieve_Panel>
        m_achieve_panel_stock = new MenuCommonConveyorStock<MenuAchieve_Panel>();       //!< 実績リスト用のストック情報

    /// <summary>
    /// Because purpose panels are kept here, the icon stock is left alone while the icon and
    /// purpose views slide past each other.
    /// </summary>
    private MenuCommonConveyorStock<MenuAchieve_Panel>
        m_achieve_panel_stock_sub = new MenuCommonConveyorStock<MenuAchieve_Panel>();   //!< 実績リスト用のサブストック情報

    /// <summary>
    /// The conveyor currently wired to this class's callbacks; it is switched together with
    /// m_cur_stock.
    /// </summary>
    private MenuCommonConveyor m_cur_achieve_conveyor;      //!< 設定ウィンドウ情報
    /// <summary>
    /// Read by the row count, the panel prefab choice and the panel click parameters, so every path
    /// sets it before requesting data or rebuilding the list.
    /// </summary>
    private Mode m_cur_mode;                                //!< 現在のパネルの状態

    /// <summary>
    /// Indexed by conveyor row, not by data entry; it is sized in RequestAchieveData from
    /// CurAchieveListObjNum and its slots are cleared by RemoveAchievePanel.
    /// </summary>
    private MenuAchieve_Panel[] m_achieve_panel_list;//!< 実績パネルデータ
    /// <summary>
    /// Counts data entries, including icon-mode filler entries; in icon mode it is larger than the
    /// row count because each row holds several entries.
    /// </summary>
    private int m_achieve_data_num;                  //!< 実績所持数
    private AchieveData[] m_achieve_data_list;       //!< 実績パラメータ

    /// <summary>
    /// The achievement shown by the detail view; SeqOnClick_GotoDetail overwrites it before detail
    /// mode is entered.
    /// </summary>
    private uint m_choice_achieve_id = 1010;//!< 現在選択している実績ID
    /// <summary>
    /// Starts at -1 and holds the view number (1 or 2) that opened the detail view; every
    /// list-change click sets it to 0. A positive value overrides the clicked button, so the detail
    /// view returns to the view that opened it.
    /// </summary>
    private int m_pre_schene_to_detail = -1;//!< 詳細から戻る時に遷移する画面

    //------------------------------------------------------
    // Constant Field.
    //------------------------------------------------------
    private readonly string REWARD_GET_WINDOW = "MenuAchieveGetReward";

    /// <summary>
    /// 状態モードに合わせて有効にするボタンのID
    /// [状態モード, ボタンID]の二次元リスト
    /// 0:無効 1:有効 -1:未定義
    /// </summary>
    private readonly int[,]
        BOTTOM_BUTTONS_ENABLE =
        new int[,] {
            {  1, -1, -1,  1 },
            { -1,  1, -1,  1 },
            { -1, -1,  1, -1 },
        };

    //------------------------------------------------------
    // Property.
    //------------------------------------------------------
    private int CurAchieveListObjNum
    {
        // Icon rows alternate between four and three entries, so each full group of seven entries
        // takes two rows. A remainder takes one row when it has at most four entries and two rows
        // otherwise.
        get
        {
            int all_bag  = m_achieve_data_num / 7;
            int lasts    = m_achieve_data_num % 7;
            if (lasts > 0)
            {
                // Example: 17 entries give two full groups and a remainder of 3, so 2 * 2 + 1 = 5
                // rows; a remainder of 5 would need one four-entry row plus one three-entry row,
                // giving 2.
                lasts = (lasts > 4) ? 2 : 1;
            }
            // The purpose and detail views use one row per entry.
            return (m_cur_mode == Mode.Icon) ? (all_bag * 2 + lasts) : m_achieve_data_num;
        }
    }

    //------------------------------------------------------
    // Unity base function.
    //------------------------------------------------------
    private void Awake()
    {
        // The base class dispatches menu events through m_fnc_table; these four handlers cover
        // build, suspend, resume and close for this menu.
        m_fnc_table.Add(MenuEventManager.EventType.BUILD_MENU, BuildMenu);
        m_fnc_table.Add(MenuEventManager.EventType.SUSPEND_MENU_PST, SuspendMenu);
        m_fnc_table.Add(MenuEventManager.EventType.RESUME_MENU, ResumeMenu);
        m_fnc_table.Add(MenuEventManager.EventType.CLOSE_MENU_PST, CloseMenu);

    }

    private void Start()
    {
        // Registers this menu before firing BUILD_MENU, so the event reaches the handlers added in
        // Awake; OnDestroy pops the registration again.
        MenuEventManager.PushInfo(this);
        MenuEventManager.ExecEvent(MenuEventManager.EventType.BUILD_MENU, null, null, null, null);
    }

    private void OnDestroy()
    {
        MenuEventManager.PopInfo();
    }

    private void Update()
    {
        // Advances the menu coroutines once per frame before the base menu update; none of the Seq
        // methods make progress without this call.
        m_coroutiner.MoveNext();
        MainMenuUpdate();
    }

    //------------------------------------------------------
    // MonoBehaviour function.
    //------------------------------------------------------

    /// <summary>
    /// メニュー構築イベント.
    /// </summary>
    private MenuEventManager.EventResult BuildMenu(
        GameObject _obj,
        ref GameObject[] _act_obj,
        ref object[] _sys_param,
        ref object[] _user_param)
    {
        // The building flag stays set until SeqBuildMenu has finished its fade-in and tutorial.
        MenuEventManager.SetBuilding(true);
        m_coroutiner.Start(SeqBuildMenu());

        // CONTINUE is returned while the build keeps running on m_coroutiner.
        return MenuEventManager.EventResult.CONTINUE;
    }

    /// <summary>
    /// メニュー構築処理.
    /// </summary>
    private IEnumerator SeqBuildMenu()
    {
        // アイコン表示で開始.
        m_cur_mode = Mode.Icon;

        // 実績データのリクエスト.
        yield return m_coroutiner.StartChild(RequestAchieveData(m_cur_mode));

        // リストの設定処理.
        UpdateMenuObject(m_cur_mode);
        // Needs the data from RequestAchieveData, because the row count and m_achieve_panel_list
        // are both derived from it.
        UpdateAchieveList(m_cur_mode);

        // フェードイン.
        MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
        while (!MenuFade.IsFadeIn())
            yield return null;

        // 実績チュートリアル表示.
        MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.ACHIEVE);
        // UI input stays off until the achievement tutorial text has closed.
        while (MenuTutorial.IsShowingTutorialText())
            yield return null;

        GameManager.EnableUIControl();
        MenuEventManager.SetBuilding(false);
        yield break;
    }

    /// <summary>
    /// メニュー中断イベント.
    /// </summary>
    private MenuEventManager.EventResult SuspendMenu(
        GameObject _obj,
        ref GameObject[] _act_obj,
        ref object[] _sys_param,
        ref object[] _user_param)
    {
        // Falls back to panel 0 when no user parameter is passed.
        int suspend_panel_index = 0;
        if (MenuEventManager.CheckParamNum(ref _user_param, 1))
        {
            suspend_panel_index = (int)(_user_param[0]);      
        }
        m_coroutiner.Start(SeqSuspendMenu(suspend_panel_index));

        // END is returned at once while the fade-out keeps running on the coroutiner.
        return MenuEventManager.EventResult.END;
    }

    /// <summary>
    /// メニュー中断処理.
    /// </summary>
    private IEnumerator SeqSuspendMenu(int _panel_idx)
    {
        MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);

        while (!MenuFade.IsFadeOut())
        {
            yield return null;
        }
    }

    /// <summary>
    /// メニュー再開イベント.
    /// </summary>
    private MenuEventManager.EventResult ResumeMenu(
        GameObject _obj,
        ref GameObject[] _act_obj,
        ref object[] _sys_param,
        ref object[] _user_param)
    {
        // ※戻った時の状態はサブメニュー呼び出し前の状態にする
        m_coroutiner.Start(SeqResumeMenu());

        return MenuEventManager.EventResult.CONTINUE;
    }

    /// <summary>
    /// メニュー再開処理.
    /// </summary>
    private IEnumerator SeqResumeMenu()
    {
        // Blocks input while fading back in; the view mode and the lists stay as they were before
        // the sub menu opened.
        GameManager.DisableUIControl();

        MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);

        while (!MenuFade.IsFadeIn())
        {
            yield return null;
        }

        GameManager.EnableUIControl();
    }

    /// <summary>
    /// メニュー終了イベント.
    /// </summary>
    private MenuEventManager.EventResult CloseMenu(
        GameObject _obj,
        ref GameObject[] _act_obj,
        ref object[] _sys_param,
        ref object[] _user_param)
    {
        // Closing ends the sub menu with a bottom-depth fade.
        EndSubMenu(is_fade: true, fade_depth: MenuFade.FadeDepth.Bottom);

        return MenuEventManager.EventResult.END;
    }

    //------------------------------------------------------
    // Interface.
    //------------------------------------------------------

    /// <summary>
    /// リスト切り替えボタン押下時の処理.
    /// </summary>
    private void OnClick_ChangeList(object _param)
    {
        // Button parameters must arrive as an object array with at least one entry; anything else
        // is ignored.
        object[] param = _param as object[];
        if (param == null)
        {
            return;
        }
        if (!MenuEventManager.CheckParamNum(ref param, 1))
        {
            return;
        }
        // param[0] is the view number: 1 for icon, 2 for purpose.
        m_coroutiner.Start(SeqOnClick_ChangeList((int)param[0]));
    }
    private IEnumerator SeqOnClick_ChangeList(int _type)
    {
        // When coming back from the detail view, the view that opened it takes priority over the
        // button's type. The field is then cleared, so later clicks use their own type.
        _type = (m_pre_schene_to_detail > 0) ? m_pre_schene_to_detail : _type;
        m_pre_schene_to_detail = 0;

        // Types other than 1 and 2, including 3 for detail, change nothing.
        switch(_type)
        {
        case 1:
            yield return m_coroutiner.StartChild(SeqChangeMode(Mode.Icon));
            break;
        case 2:
            yield return m_coroutiner.StartChild(SeqChangeMode(Mode.Purpose));
            break;
        }
    }

    /// <summary>
    /// 詳細ビューに移行する時の処理.
    /// </summary>
    private void OnClick_GotoDetail(object _param)
    {
        object[] param = _param as object[];
        if (param == null)
        {
            return;
        }
        // param[0] is the mode and param[1] the achievement id, both stored on the panel's
        // receivers by EventCallbackSetMenuEvent.
        if (!MenuEventManager.CheckParamNum(ref param, 2))
        {
            return;
        }
        // While a talk event is running, the detail view cannot be opened and a lock message is
        // shown instead.
        if (PlayDataManager.IsRunningTalkEventFlg)
        {
            GameManager.ShowTalkLockMessage();
            return;
        }
        m_coroutiner.Start(SeqOnClick_GotoDetail((int)param[0], (int)param[1]));
    }
    private IEnumerator SeqOnClick_GotoDetail(int _cur_mode, int _achieve_id)
    {
        // Remembered so the next list-change click returns to this view.
        m_pre_schene_to_detail = _cur_mode;
        m_choice_achieve_id = (uint)_achieve_id;
        // The reward window opens only after the detail view has fully slid into place.
        yield return m_coroutiner.StartChild(SeqChangeMode(Mode.Detail));
        yield return m_coroutiner.StartChild(RunRewardWindow((uint)_achieve_id));
    }

    //------------------------------------------------------
    // Private function.
    //------------------------------------------------------

    /// <summary>
    /// モードの変更.
    /// </summary>
    private IEnumerator SeqChangeMode(Mode _next_mode)
    {
        // Input stays disabled across every yield until the chosen branch completes.
        GameManager.DisableUIControl();

        Mode old_mode = m_cur_mode;
        m_cur_mode = _next_mode;
        // When switching between the icon and purpose views, both panels are activated so the
        // incoming and outgoing lists can both be seen while they slide.
        if (old_mode != Mode.Detail && _next_mode != Mode.Detail)
        {
            // 別画面に遷移する時
            m_achieve_conveyor_panel.gameObject.SetActive(true);
            m_purpose_conveyor_panel.gameObject.SetActive(true);

            // データ更新.
            yield return m_coroutiner.StartChild(RequestAchieveData(m_cur_mode));
            // The new list is built before the slide so it moves in already filled. The old view's
            // stock is destroyed only after the slide, which keeps the outgoing panels visible,
            // and UpdateMenuObject then hides the old panel.
            UpdateAchieveList(m_cur_mode);

            // メニュースライド.
            yield return m_coroutiner.StartChild(SeqChangeMenuSlide(_next_mode));

            // ストックの強制削除.
            ResetAchievePanelForce(old_mode);

            // リスト設定.
            UpdateMenuObject(m_cur_mode);
        }
        else if (old_mode != Mode.Detail && _next_mode == Mode.Detail)
        {
            // 遷移後の詳細メニューを一時下部に配置し、遷移が完了していないとわからないようにする
            Vector3 base_pos = m_achieve_detail_conveyor.transform.localPosition;
            // Hides the detail list 635 units down while its rows are created;
            // SeqChangeMenuSlideSub brings it back to base_pos.
            m_achieve_detail_conveyor.transform.localPosition = base_pos + Vector3.down * 635;

            // ストックの強制削除.
            ResetAchievePanelForce(old_mode);

            // データ更新.
            yield return m_coroutiner.StartChild(RequestAchieveData(m_cur_mode));
            // The old stock is reset before the new rows are built, because the icon and detail
            // views share m_achieve_panel_stock but use different panel prefabs.
            UpdateMenuObject(m_cur_mode);
            UpdateAchieveList(m_cur_mode);

            // スライドイン
            yield return m_coroutiner.StartChild(SeqChangeMenuSlideSub(base_pos));
        }
        else
        {
            // ストックの強制削除.
            ResetAchievePanelForce(old_mode);

            // データ更新.
            yield return m_coroutiner.StartChild(RequestAchieveData(m_cur_mode));
            // Leaving the detail view, or entering it again from detail, swaps the lists directly
            // without any slide.
            UpdateMenuObject(m_cur_mode);
            UpdateAchieveList(m_cur_mode);
        }

        GameManager.EnableUIControl();
    }

    /// <summary>
    /// メニューのスライド演出.
    /// </summary>
    private IEnumerator SeqChangeMenuSlide(Mode _next_mode)
    {
        // Going to icon mode, the icon panel enters from the left while the purpose panel leaves
        // to the right; going to purpose mode reverses both directions.
        GameObject in_menu  = (_next_mode == Mode.Icon) ? m_achieve_conveyor_panel.gameObject : m_purpose_conveyor_panel.gameObject;
        GameObject out_menu = (_next_mode == Mode.Icon) ? m_purpose_conveyor_panel.gameObject : m_achieve_conveyor_panel.gameObject;

        UIScrollBar in_conv_menu = in_menu.GetComponentInChildren<UIScrollBar>();
        UIScrollBar out_bar_menu = out_menu.GetComponentInChildren<UIScrollBar>();

        // Scroll bars are hidden during the slide and shown again once the positions are final.
        in_conv_menu.gameObject.SetActive(false);
        out_bar_menu.gameObject.SetActive(false);

        Vector3 dir = (_next_mode == Mode.Icon) ? Vector3.right : Vector3.left;

        // Both tweens are measured from the outgoing panel's current position, with 640 units as
        // the slide distance on each side.
        Vector3 base_pos = out_menu.transform.localPosition;
        Vector3 out_end_pos = base_pos + dir * 640;
        Vector3 in_start_pos = base_pos - dir * 640;

        // 位置変更.
        TweenPosition tween_pos_in = Common.Utility.AddComponentNoDuplication<TweenPosition>(in_menu);
        tween_pos_in.from = in_start_pos;
        tween_pos_in.to = base_pos;
        tween_pos_in.method = UITweener.Method.EaseOut;
        tween_pos_in.duration = 0.3f;
        // Placed at its start point right away, so the incoming panel does not appear at its old
        // position for a frame.
        in_menu.gameObject.transform.localPosition = in_start_pos;

        TweenPosition tween_pos_out = Common.Utility.AddComponentNoDuplication<TweenPosition>(out_menu);
        tween_pos_out.from = base_pos;
        tween_pos_out.to = out_end_pos;
        tween_pos_out.method = UITweener.Method.EaseOut;
        tween_pos_out.duration = 0.3f;
        out_menu.gameObject.transform.localPosition = base_pos;

        // 終了待ち.
        float time = 0;
        // The wait uses its own timer, matching the 0.3 second tween duration.
        while (time < 0.3f)
        {
            time += Time.deltaTime;
            yield return null;
        }
        // Removing the tweens and then writing the end positions leaves both panels exactly at
        // their targets, whatever time was left on the tweens.
        if (tween_pos_in)
        {
            GameObject.Destroy(tween_pos_in);
        }
        if (tween_pos_out)
        {
            GameObject.Destroy(tween_pos_out);
        }

        // 座標決定.
        in_menu.gameObject.transform.localPosition = base_pos;
        out_menu.gameObject.transform.localPosition = out_end_pos;
        in_conv_menu.gameObject.SetActive(true);
        out_bar_menu.gameObject.SetActive(true);
    }

    /// <summary>
    /// 詳細メニューのスライド演出.
    /// </summary>
    private IEnumerator SeqChangeMenuSlideSub(Vector3 _base_pos)
    {
        Vector3 base_pos = _base_pos;
        // Kept at the hidden offset until the tween's first update; the tween itself only travels
        // the last 100 units up to base_pos.
        m_achieve_detail_conveyor.transform.localPosition = base_pos + Vector3.down * 635;

        // 位置変更.
        TweenPosition tween_pos = Common.Utility.AddComponentNoDuplication<TweenPosition>(m_achieve_detail_conveyor.gameObject);
        tween_pos.from = base_pos + Vector3.down * 100;
        tween_pos.to = base_pos;
        tween_pos.method = UITweener.Method.EaseOut;
        tween_pos.duration = 0.3f;

        // 終了待ち.
        float time = 0;
        while (time < 0.3f)
        {
            time += Time.deltaTime;
            yield return null;
        }
        if (tween_pos)
        {
            GameObject.Destroy(tween_pos);
        }

        // 座標決定.
        m_achieve_detail_conveyor.gameObject.transform.localPosition = base_pos;
    }

    /// <summary>
    /// モードの更新処理.
    /// </summary>
    private void UpdateMenuObject(Mode _mode)
    {
        // Only main_mode is used below, to select the button-table row.
        int main_mode = (int)_mode & (int)Mode.MaskMain;
        int sub_mode  = (int)_mode & (int)Mode.MaskSub;

        // True when the view is not detail; each list panel is shown only outside detail mode and
        // only in its own mode.
        bool is_detail = m_cur_mode != Mode.Detail;

        m_achieve_conveyor_panel.gameObject.SetActive(
            is_detail && m_cur_mode == Mode.Icon);
        m_purpose_conveyor_panel.gameObject.SetActive(
            is_detail && m_cur_mode == Mode.Purpose);

        // ボタンの有効化.
        for (int i = 0, size = m_bottom_buttons.Length; i < size; ++i)
        {
            // BOTTOM_BUTTONS_ENABLE is read at row main_mode - 1. Icon (1) enables buttons 0 and
            // 3, purpose (2) enables buttons 1 and 3, and detail (3) enables only button 2; both 0
            // and -1 hide a button.
            bool is_enable = (BOTTOM_BUTTONS_ENABLE[main_mode - 1, i] > 0);
            m_bottom_buttons[i].gameObject.SetActive(is_enable);
        }

        // コンベアーを入れ替える.
        GameObject in_conv  = (_mode == Mode.Icon) ? m_achieve_conveyor_panel.gameObject : m_purpose_conveyor_panel.gameObject;
        GameObject out_conv = (_mode == Mode.Icon) ? m_purpose_conveyor_panel.gameObject : m_achieve_conveyor_panel.gameObject;

        // Parks the hidden list 640 units to the side it will later slide in from. In icon mode
        // the purpose panel goes to the right; in purpose and detail modes the icon panel goes to
        // the left.
        Vector3 dir = (_mode == Mode.Icon) ? Vector3.left : Vector3.right;

        Vector3 in_conv_pos = in_conv.transform.localPosition;
        Vector3 out_conv_pos = in_conv_pos - dir * 640;

        in_conv.gameObject.transform.localPosition = in_conv_pos;
        out_conv.gameObject.transform.localPosition = out_conv_pos;

        // 詳細検索モード専用.
        bool is_show_detail = _mode == Mode.Detail;
        m_detail_conveyor_panel.gameObject.SetActive(is_show_detail);
        m_detail_purpose_panel.gameObject.SetActive(is_show_detail);
        m_detail_mode_win_line.gameObject.SetActive(is_show_detail);

        // アイコン表示限定の場合はディティールIDを最初の値で固定する.
        if (is_show_detail)
        {
            // Builds the single summary entry for the detail-mode purpose panel.
            MenuAchieve_Panel.AchieveInfo[] param = new MenuAchieve_Panel.AchieveInfo[1];
            for (int i = 0; i < 1; ++i)
            {
                GDSAchieveConfig achieve_config = GameDataCommon.AchieveConfig;
                GDSAchieveConfig.Achievement author = achieve_config.SearchAchievement(m_choice_achieve_id);
                // detail is replaced in both branches below; only its rank ends up in the entry.
                GDSAchieveConfig.AchieveDetail detail = achieve_config.SearchAchieveDetail(m_choice_achieve_id, 10);
                GDDAchieveStatus status = PlayDataManager.AchieveStatus;

                // For icon-view achievements, progress is the number of details whose completed
                // count equals their needed count, over the total detail count; for example, three
                // finished details out of five give 3 / 5.
                bool is_icon_view = author.icon_view == GDSAchieveConfig.ACHIEVE_ICON_VIEW.ON;
                uint now_param = 0;
                uint need_param = (uint)author.detail_list.Length;
                if (is_icon_view)
                {
                    // 数値ではなく個数で判断.
                    detail = author.detail_list[0];
                    foreach (GDSAchieveConfig.AchieveDetail detail_data in author.detail_list)
                    {
                        uint compl_num = status.GetDetailCompleteNum(m_choice_achieve_id, detail_data.id);
                        uint need_num = status.GetDetailNeedNum(m_choice_achieve_id, detail_data.id);
                        if (compl_num == need_num)
                        {
                            ++now_param;
                        }
                    }
                }
                else
                {
                    // 次に受け取る実績を指し示す.
                    detail = status.GetCurrentDetail(m_choice_achieve_id);
                    // With no current detail the last detail is used, so a fully finished
                    // achievement still shows a rank and its final counts.
                    if (detail == null)
                    {
                        detail = author.detail_list[author.detail_list.Length - 1];
                    }

                    // Otherwise progress is the completed and needed counts of that one detail.
                    now_param = status.GetDetailCompleteNum(m_choice_achieve_id, detail.id);
                    need_param = status.GetDetailNeedNum(author.id, detail.id);
                }

                param[i] = new MenuAchieve_Panel.AchieveInfo();
                param[i].id = m_choice_achieve_id;
                param[i].frame_rank = detail.rank;
                param[i].now_param = (int)now_param;
                param[i].next_param = (int)need_param;
                param[i].is_show_check = false;
            }
            // Index 0 is passed because this panel always shows one entry.
            m_detail_purpose_panel.Setup(0, param);
        }
    }


    /// <summary>
    /// 一覧の更新処理.
    /// </summary>
    private void UpdateAchieveList(Mode _mode)
    {
        // Builds nothing unless both the icon and detail conveyors are assigned.
        if(!m_achieve_conveyor || !m_achieve_detail_conveyor)
        {
            return;
        }
        // Modes other than these three leave the previous conveyor and stock in place.
        switch (_mode)
        {
            case Mode.Icon:
                m_cur_achieve_conveyor = m_achieve_conveyor;
                m_cur_stock = m_achieve_panel_stock;
                break;
            case Mode.Purpose:
                m_cur_achieve_conveyor = m_achieve_purpose_conveyor;
                m_cur_stock = m_achieve_panel_stock_sub;
                break;
            case Mode.Detail:
                m_cur_achieve_conveyor = m_achieve_detail_conveyor;
                m_cur_stock = m_achieve_panel_stock;
                break;
        }

        // ストック情報の設定.
        m_cur_stock.CallbackFuncCreateItem = CreateAchieveStockPanel;
        // Callbacks are reassigned on every switch because m_cur_stock may now be a different
        // stock.
        m_cur_stock.CallbackFuncDeleteItem = DeleteAchieveStockPanel;

        // リスト情報の設定.
        m_cur_achieve_conveyor.CallbackFuncAddObject = AddAchievePanel;
        m_cur_achieve_conveyor.CallbackFuncRemoveObject = RemoveAchievePanel;
        // The reset below keeps separators in every mode, and keeps the virtual area only in
        // detail mode.
        m_cur_achieve_conveyor.CallbackFuncResetObject = ResetAchievePanel;

        // リストをリセットする（座標以外）
        m_cur_achieve_conveyor.Reset(
            _bKeepVirtualArea: _mode == Mode.Detail,
            _bKeepSeparator: true);

        // 個数の指定と強制更新.
        m_cur_achieve_conveyor.ObjectNum = CurAchieveListObjNum;
        // The row count depends on m_cur_mode and on the data from RequestAchieveData, so both
        // must be current before this point.
        m_cur_achieve_conveyor.ForceUpdate();
    }

    /// <summary>
    /// 実績リストのストック生成コールバック.
    /// </summary>
    private void CreateAchieveStockPanel(int _idx, Transform _parent)
    {
        // The prefab depends on m_cur_mode at creation time, which is why a stock is force-reset
        // when its view changes.
        MenuAchieve_Panel obj = null;
        switch (m_cur_mode)
        {
            case Mode.Icon:
                obj = (MenuAchieve_PanelA)GameObject.Instantiate(m_achieve_panel_a);
                break;
            case Mode.Purpose:
                obj = (MenuAchieve_PanelB)GameObject.Instantiate(m_achieve_panel_b);
                break;
            case Mode.Detail:
                obj = (MenuAchieve_PanelC)GameObject.Instantiate(m_achieve_panel_c);
                break;
        }

        // イベントの設定.
        obj.CallbackMenuEventSet = EventCallbackSetMenuEvent;

        // Each new panel goes straight into the current stock, which hands it out later through
        // Alloc.
        m_cur_stock.Add(obj);
    }

    /// <summary>
    /// パネル生成時にイベントを登録するコールバック.
    /// </summary>
    private void EventCallbackSetMenuEvent(GameObject _obj, int _data_id)
    {
        MenuEventReceiver[] list = _obj.GetComponentsInChildren<MenuEventReceiver>();
        foreach (MenuEventReceiver receiver in list)
        {
            if (receiver)
            {
                // Slot 0 receives the mode as an int and slot 1 the data id; OnClick_GotoDetail
                // reads them back in that order.
                receiver.SetUserParam(MenuEventManager.EventType.CLICK, 0, (int)m_cur_mode);
                receiver.SetUserParam(MenuEventManager.EventType.CLICK, 1, _data_id);
            }
        }
    }


    /// <summary>
    /// 実績リストのストック削除コールバック.
    /// </summary>
    private void DeleteAchieveStockPanel(MenuAchieve_Panel _panel)
    {
        // Panels are destroyed immediately, not at the end of the frame.
        if (_panel != null && _panel.gameObject != null)
        {
            // ※生成した時点でUI用のカメラ配下に配置する為、shared_materialでリークは出ないが、
            // ※Material型のリークが0.5MB程度出るので注意.
            GameObject.DestroyImmediate(_panel.gameObject);
        }
    }


    /// <summary>
    /// 実績リストの生成コールバック.
    /// </summary>
    private void AddAchievePanel(int _idx, Transform _trns)
    {
        // Rows beyond the current row count are ignored.
        if (_idx >= CurAchieveListObjNum)
        {
            return;
        }

        // Compared after Alloc to tell a newly created panel from a reused one.
        int before_stock_count = m_cur_stock.Count;

        MenuAchieve_Panel obj = m_cur_stock.Alloc(_idx, _trns);
        if (obj != null)
        {
            // The allocated panel is recorded by row, so RemoveAchievePanel can later return it to
            // the stock.
            m_achieve_panel_list[_idx] = obj;

            // アイコン表示.
            bool is_icon_view = m_cur_mode == Mode.Icon;
            // By default a row shows one entry, whose index equals the row index.
            int base_idx = _idx;
            int loop_range = 1;
            if (is_icon_view)
            {
                // Even rows hold four entries and odd rows three. bag_num counts the even rows
                // before this one and bag_margin the odd rows before it, so rows 0, 1, 2 and 3
                // start at entries 0, 4, 7 and 11.
                int bag_num    = _idx / 2 + _idx % 2;       // 7データ分ずつ1オブジェクトにまとめられる
                int bag_margin = _idx - bag_num;            // 7データ分ずつまとめられた分を除く
                int all_margin = (_idx % 2) == 0 ? 4 : 3;   // 7データ分ずつまとめて、その余りデータ分を除く
                base_idx = bag_num * 4 + bag_margin * 3;

                // Only the last row can be short. With 17 entries, row 4 starts at entry 14 and
                // (17 - 14) % 4 = 3, so it shows 3 entries; a result of 0 means the row is full.
                int last_data_num = (_idx == CurAchieveListObjNum - 1) ? (m_achieve_data_num - base_idx) % all_margin : all_margin;
                loop_range = (last_data_num == 0) ? all_margin : last_data_num;
            }

            MenuAchieve_Panel.AchieveInfo[] param = new MenuAchieve_Panel.AchieveInfo[loop_range];
            for (int i = 0; i < loop_range; ++i)
            {
                GDSAchieveConfig achieve_config = GameDataCommon.AchieveConfig;

                AchieveData data       = m_achieve_data_list[base_idx + i];

                // Filler entries with id 0 skip all lookups and become empty placeholder entries
                // below.
                if (data.id != 0)   // 0のIDは、一覧表示時のストップパネル判別に使われるので注意
                {
                    GDSAchieveConfig.Achievement author     = achieve_config.SearchAchievement(data.id);
                    GDSAchieveConfig.AchieveDetail detail   = achieve_config.SearchAchieveDetail(data.id, data.detail_id);
                    GDDAchieveStatus status                 = PlayDataManager.AchieveStatus;

                    bool is_icon_type = author.icon_view == GDSAchieveConfig.ACHIEVE_ICON_VIEW.ON;
                    int now_param = 0;
                    int need_param = author.detail_list.Length;

                    // In the purpose view, an icon-view achievement's progress is the number of
                    // details completed to at least their needed count, over the total detail
                    // count.
                    if (is_icon_type && !is_icon_view)
                    {
                        // 数値ではなく個数で判断.
                        foreach (GDSAchieveConfig.AchieveDetail detail_data in author.detail_list)
                        {
                            uint compl_num = status.GetDetailCompleteNum(author.id, detail_data.id);
                            // The need count is read with detail_data from the loop.
                            uint need_num = status.GetDetailNeedNum(author.id, detail_data.id);
                            if (compl_num >= need_num)
                            {
                                ++now_param;
                            }
                        }
                    }
                    else if(is_icon_view)
                    {
                        // The icon view shows no counts; in that case the panel receives a need
                        // value of -1.
                        now_param = 0;
                        need_param = -1;
                    }
                    else
                    {
                        // 次に受け取る実績を指し示す.
                        GDSAchieveConfig.AchieveDetail current_detail = status.GetCurrentDetail(author.id);
                        // A finished achievement falls back to its last detail.
                        if (current_detail == null)
                        {
                            current_detail = author.detail_list[author.detail_list.Length - 1];
                        }

                        now_param = (int)status.GetDetailCompleteNum(author.id, current_detail.id);
                        need_param = (int)status.GetDetailNeedNum(author.id, current_detail.id);
                    }

                    // 報酬アイテム取得情報のコピーする文字列の作成.
                    string reward_item_name_work = string.Empty;
                    // A positive reward_item_name_id supplies the whole reward text; otherwise the
                    // text is assembled from the first reward item.
                    if (detail.reward_item_name_id > 0)
                    {
                        reward_item_name_work = GameDataCommon.SystemText.SearchTextString(detail.reward_item_name_id);
                    }
                    else
                    {
                        // 上に含まれるのでないものだけはここで
                        GDSAchieveConfig.AchieveDetail.RewardItem[] reward_item = detail.GetRewardItemArray();
                        var item_data = GameDataManager.ItemConfig.SearchAll(reward_item[0].item_id);
                        if (item_data == null)
                        {
                            continue;
                        }
                        // The text is built as the item name, then the recipe footer for recipe
                        // items, then "<NUM>" followed by the item count.
                        reward_item_name_work += MenuUtil.GetWindowMenuItemName(item_data);
                        if (GDSItemConfig.IsRecipeItem(reward_item[0].item_id))
                        {
                            reward_item_name_work += GameDataManager.SystemText.SearchText("sys_msg_get_recipe_footer").m_text;
                        }
                        reward_item_name_work = reward_item_name_work + "<NUM>" + reward_item[0].item_num.ToString();
                    }

                    param[i] = new MenuAchieve_Panel.AchieveInfo();
                    param[i].id = data.id;
                    param[i].detail_id = data.detail_id;
                    param[i].frame_rank = detail.rank;
                    param[i].now_param = now_param;
                    param[i].next_param = need_param;
                    param[i].reward_item_name = reward_item_name_work;
                    param[i].is_show_check = data.is_show_check;
                }
                else
                {
                    // 残りスペースパネル
                    param[i] = new MenuAchieve_Panel.AchieveInfo();
                    param[i].id = data.id;
                    param[i].detail_id = 0;
                    param[i].frame_rank = 0;
                    param[i].now_param = 0;
                    param[i].next_param = 0;
                    param[i].is_show_check = false;
                }
            }
            obj.Setup(_idx, param);
            obj.transform.parent = _trns;
            obj.transform.localPosition = Vector3.zero;
            // Re-parents the pooled panel under the conveyor slot and resets its local position
            // and scale.
            obj.transform.localScale = Vector3.one;

            // オブジェクトの生成したと判断できる場合（ストックもCreatedコールバックもチェック不可のため、それっぽい判断）.
            if (before_stock_count != m_cur_stock.Count)
            {
                // Only a changed stock count marks a freshly created panel, so
                // MenuCommonConveyorContents is added once per panel and not again when a pooled
                // panel is reused.
                MenuCommonButton[] buttons = obj.GetComponentsInChildren<MenuCommonButton>();
                foreach (MenuCommonButton button in buttons)
                {
                    if (button)
                    {
                        button.gameObject.AddComponent<MenuCommonConveyorContents>();
                    }
                }
            }
        }
    }

    /// <summary>
    /// 実績リストの削除コールバック.
    /// </summary>
    private void RemoveAchievePanel(int _idx, Transform _trns)
    {
        if (_idx < 0 || _idx >= CurAchieveListObjNum)
        {
            return;
        }
        // The panel goes back to the current stock for reuse, and its row slot is cleared.
        if (m_achieve_panel_list != null && m_achieve_panel_list[_idx] != null)
        {
            m_cur_stock.Free(m_achieve_panel_list[_idx]);
            m_achieve_panel_list[_idx] = null;
        }
    }

    /// <summary>
    /// 実績リストのリセット
    /// </summary>
    private void ResetAchievePanel(int num = 0)
    {
        // The num argument is not read; the whole current stock is reset.
        m_cur_stock.Reset();
    }

    /// <summary>
    /// 実績リストの強制リセット(破棄).
    /// </summary>
    private void ResetAchievePanelForce(Mode _mode)
    {
        // Icon and detail share m_achieve_panel_stock, so leaving either of those views resets the
        // same stock.
        switch (_mode)
        {
            case Mode.Icon:
                m_achieve_panel_stock.Reset();
                break;
            case Mode.Purpose:
                m_achieve_panel_stock_sub.Reset();
                break;
            case Mode.Detail:
                m_achieve_panel_stock.Reset();
                break;
        }
    }

    /// <summary>
    /// 実績取得リクエスト.
    /// </summary>
    private IEnumerator RequestAchieveData(Mode _mode)
    {
        //データ取得
        GDDAchieveStatus status = PlayDataManager.AchieveStatus;
        GDSAchieveConfig ach_conf = GameDataCommon.AchieveConfig;

        // データクリア.
        m_achieve_data_list = null;
        // The old data is dropped first, so a mode not handled below leaves an empty list with
        // zero rows.
        m_achieve_data_num = 0;

        switch (_mode)
        {
            case Mode.Icon:
                GDSAchieveConfig.Achievement[] ach_array = ach_conf.AchievementList;

                List<AchieveData> complete_achieve_list = new List<AchieveData>();
                List<AchieveData> achieve_list = new List<AchieveData>();

                // Tracks whether any completed detail still has an unreceived reward.
                bool is_exist_not_get_reward = false;
                for (int idx = 0; idx < ach_array.Length; ++idx)
                {
                    GDSAchieveConfig.Achievement ach = ach_array[idx];

                    // 表示タイプを判別.
                    if (ach.icon_view == GDSAchieveConfig.ACHIEVE_ICON_VIEW.ON)
                    {
                        // すべて生成.
                        foreach (GDSAchieveConfig.AchieveDetail detail in ach.detail_list)
                        {
                            // One filler entry is added per detail, completed or not, so the list
                            // length equals the total detail count.
                            AchieveData data = new AchieveData();
                            // 実績の各Key未所持でもパネルの一番上は確保しておく必要がある.
                            data.id = 0;
                            achieve_list.Add(data);

                            // 未完了のものは生成しない.
                            if (!status.IsAchievement(ach.id, detail.id, false))
                            {
                                continue;
                            }

                            AchieveData comp_data = new AchieveData();
                            comp_data.id = ach.id;
                            comp_data.detail_id = detail.id;
                            comp_data.is_show_check = !status.IsReciveRewardItem(ach.id, detail.id);

                            if (!is_exist_not_get_reward)
                            {
                                if (comp_data.is_show_check)
                                {
                                    is_exist_not_get_reward = true;
                                }
                            }

                            complete_achieve_list.Add(comp_data);
                        }
                    }
                    else
                    {
                        // 最新のものだけ生成.
                        AchieveData data = new AchieveData();
                        // 実績の各Key未所持でもパネルの一番上は確保しておく必要がある.
                        data.id = 0;
                        achieve_list.Add(data);

                        // Scans the details from last to first and keeps only the highest
                        // completed one, stopping at the break; one filler entry is still added
                        // for the achievement.
                        int end_idx = ach.detail_list.Length;
                        for (int detail_idx = end_idx - 1; detail_idx >= 0; --detail_idx)
                        {
                            GDSAchieveConfig.AchieveDetail detail = ach.detail_list[detail_idx];

                            // 未完了のものは生成しない.
                            if (!status.IsAchievement(ach.id, detail.id, false))
                            {
                                continue;
                            }

                            AchieveData comp_data = new AchieveData();
                            comp_data.id = ach.id;
                            comp_data.detail_id = detail.id;
                            comp_data.is_show_check = !status.IsReciveRewardItem(ach.id, detail.id);

                            if (!is_exist_not_get_reward)
                            {
                                if (comp_data.is_show_check)
                                {
                                    is_exist_not_get_reward = true;
                                }
                            }

                            complete_achieve_list.Add(comp_data);
                            break;
                        }
                    }
                }

                // *空白埋めにより増える予定の値を先に置いておく.
                m_achieve_data_num = achieve_list.Count;

                // The filler array sets the list length, and the completed entries then overwrite
                // its front in list order. For example, 10 slots with 3 completed details give 3
                // real entries followed by 7 entries with id 0.
                m_achieve_data_list = achieve_list.ToArray();

                // 達成通知が無い場合は、通知状態をリセット.
                if (!is_exist_not_get_reward)
                {
                    // Clears the completion notice when no completed detail is waiting for its
                    // reward.
                    status.HasCompletePurpose = false;
                }

                // リストの更新.
                for (int idx = 0; idx < complete_achieve_list.Count; ++idx)
                {
                    m_achieve_data_list[idx] = complete_achieve_list[idx];
                }
                break;
            case Mode.Purpose:
                GDSAchieveConfig.Achievement[] tmp_ach_array = ach_conf.AchievementList;

                // One entry per achievement, in configuration order.
                m_achieve_data_num = tmp_ach_array.Length;

                m_achieve_data_list = new AchieveData[m_achieve_data_num];
                for (int idx = 0; idx < m_achieve_data_num; ++idx)
                {
                    uint detail_id = 0;
                    GDSAchieveConfig.Achievement ach = tmp_ach_array[idx];
                    // An icon-view achievement is represented by its first detail; any other
                    // achievement by its current detail, or by its last detail once none is
                    // current.
                    if (ach.icon_view == GDSAchieveConfig.ACHIEVE_ICON_VIEW.ON)
                    {
                        detail_id = ach.detail_list[0].id;
                    }
                    else
                    {
                        GDSAchieveConfig.AchieveDetail detail = status.GetCurrentDetail(ach.id);
                        if (detail == null)
                        {
                            detail = ach.detail_list[ach.detail_list.Length - 1];
                        }
                        detail_id = detail.id;
                    }

                    // Marks the entry when any achieved detail still has an unreceived reward.
                    bool is_not_reward = false;
                    foreach (GDSAchieveConfig.AchieveDetail detail in ach.detail_list)
                    {
                        if (status.IsAchievement(ach.id, detail.id, false))
                        {
                            if (!status.IsReciveRewardItem(ach.id, detail.id))
                            {
                                is_not_reward = true;
                                break;
                            }
                        }
                    }

                    m_achieve_data_list[idx] = new AchieveData();
                    m_achieve_data_list[idx].id = ach.id;
                    m_achieve_data_list[idx].detail_id = detail_id;
                    m_achieve_data_list[idx].is_show_check = is_not_reward;
                }
                break;
            case Mode.Detail:
                // ※元となるIDは外部から受け取る形なのでマスターが更新されて無くなるのであれば、
                // ※存在確認した方が良いが、詳細画面のため直リンク以外ではアクセス出来ない担保してる

                GDSAchieveConfig.Achievement achieve = ach_conf.SearchAchievement(m_choice_achieve_id);
                // A missing achievement gives an empty list instead of an error.
                if (achieve == null)
                {
                    // 念のためここではエラーログは出さない事にする.
                    m_achieve_data_num = 0;
                    m_achieve_data_list = new AchieveData[0];
                }
                else
                {
                    m_achieve_data_num = achieve.detail_list.Length;

                    m_achieve_data_list = new AchieveData[m_achieve_data_num];
                    GDSAchieveConfig.AchieveDetail[] detail_list = achieve.detail_list;
                    for (int idx = 0; idx < m_achieve_data_num; ++idx)
                    {
                        m_achieve_data_list[idx] = new AchieveData();
                        m_achieve_data_list[idx].id = m_choice_achieve_id;
                        m_achieve_data_list[idx].detail_id = detail_list[idx].id;
                        // In detail mode this flag holds the achieved state of each detail.
                        m_achieve_data_list[idx].is_show_check = status.IsAchievement(m_choice_achieve_id, detail_list[idx].id, false);
                    }
                }
                break;
        }

        // Sized after the data and m_cur_mode are set, so it matches CurAchieveListObjNum for the
        // new view.
        m_achieve_panel_list = new MenuAchieve_Panel[CurAchieveListObjNum];
        // Nothing in this method waits; all of its work runs in the first step.
        yield break;
    }

    /// <summary>
    /// 報酬受取リクエスト.
    /// </summary>
    /// <param name="_responseCallBack">レスポンスコールバック.</param>
    private IEnumerator RequestAchieveClear(uint _achieve_mend_id, uint _detail_id, Action<bool> _responseCallBack)
    {
        GDSAchieveConfig ach_conf = GameDataCommon.AchieveConfig;
        GDSAchieveConfig.AchieveDetail detail = ach_conf.SearchAchieveDetail(_achieve_mend_id, _detail_id);
        GDSAchieveConfig.AchieveDetail.RewardItem[] item_array = detail.GetRewardItemArray();

        bool is_charge_item_sync = false;
        bool is_equipment_item_sync = false;
        // The first reward item that is a charge item or belongs to an equipment category decides
        // the sync type and ends the scan; the charge check comes first for each item.
        for (uint idx = 0; idx < item_array.Length; ++idx)
        {
            // チャージアイテム判定.
            if (MenuUtil.IsChargeItem(item_array[idx].item_id))
            {
                is_charge_item_sync = true;
                break;
            }
            else if (MenuUtil.IsItemEquipCategory(item_array[idx].item_id))
            {
                is_equipment_item_sync = true;
                break;
            }
        }

        Net.AchievementStoredAction.RequestParam_get_achievement_reward reward = new Net.AchievementStoredAction.RequestParam_get_achievement_reward();
        reward.main_id = (int)_achieve_mend_id;
        reward.sub_id = (int)_detail_id;

        int task_id = 0;
        // Charge and equipment rewards register the request together with a sync of that game data
        // type; other rewards send only the request.
        if (is_charge_item_sync)
        {
            // 報酬リクエストと同時にサーバーデータを同期.
            task_id = NetTask.Regist(
                Net.ActionApi.AchievementStored_get_achievement_reward(reward),
                new NetTask.GameDataType[] { NetTask.GameDataType.ChargeItem },
                false, false);
        }
        else if (is_equipment_item_sync)
        {
            task_id = NetTask.Regist(
                Net.ActionApi.AchievementStored_get_achievement_reward(reward),
                new NetTask.GameDataType[] { NetTask.GameDataType.PouchEquipment },
                false, false);
        }
        else
        {
            // 通常の場合は、サーバーリクエストのみ.
            task_id = NetTask.Regist(
                Net.ActionApi.AchievementStored_get_achievement_reward(reward));
        }
        while (!NetTask.IsDone(task_id))
            yield return null;

        Net.AchievementStoredAction.ResponseParam_get_achievement_reward response_result =
            Net.ActionApi.AchievementStored_get_achievement_rewardResponse(NetTask.GetResult(task_id));

        if (response_result.is_ok)
        {
            for (uint idx = 0; idx < response_result.items.Length; ++idx)
            {
                // Returned items are added to the local inventory only when no sync type was
                // registered.
                if (is_charge_item_sync ||
                    is_equipment_item_sync)
                {
                    continue;
                }

                PlayDataManager.InventoryStatus.AddItem(
                    response_result.items[idx],
                    (uint)response_result.nums[idx],
                    ADD_ITEM_ATTR_BIT.NONE);
            }
            // The reward is marked as received only after a successful response.
            PlayDataManager.AchieveStatus.SetReciveRewardItem(_achieve_mend_id, _detail_id);
        }

        // The callback receives the response result whether or not the request succeeded.
        if (_responseCallBack != null)
        {
            _responseCallBack(response_result.is_ok);
        }

        // The task is unregistered after its result has been read and the callback has run.
        NetTask.Unregist(task_id);
    }

    /// <summary>
    /// 報酬受取ウィンドウを出す.
    /// </summary>
    /// <param name="_choice_achieve_id">出したい実績のIDを指定する.</param>
    private IEnumerator RunRewardWindow(uint _choice_achieve_id)
    {
        GDDAchieveStatus status = PlayDataManager.AchieveStatus;
        GDSAchieveConfig ach_conf = GameDataCommon.AchieveConfig;
        GDSAchieveConfig.Achievement achieve = ach_conf.SearchAchievement(_choice_achieve_id);

        if (achieve == null)
        {
            yield break;
        }

        // 出現条件
        // 実績条件が達成されている、かつ、報酬受け取り待ちの場合、強制出現させる.

        List<GDSAchieveConfig.AchieveDetail> list = new List<GDSAchieveConfig.AchieveDetail>();
        // Collects every detail that is achieved but whose reward has not yet been received.
        foreach (GDSAchieveConfig.AchieveDetail detail in achieve.detail_list)
        {
            if (status.IsAchievement(achieve.id, detail.id, false))
            {
                if (!status.IsReciveRewardItem(achieve.id, detail.id))
                {
                    list.Add(detail);
                }
            }
        }

        // If no detail qualifies, no window is shown and input control is left untouched.
        if (list.Count <= 0)
        {
            // 出現条件に当てはまらない.
            yield break;
        }

        GameManager.DisableUIControl();

        // リソースの読み込み.
        MenuResourceManager.LoadResource(REWARD_GET_WINDOW);
        MenuResourceManager.LoadResource("PrizeInBag");
        MenuResourceManager.LoadResource("TouchWaitWindow");
        // The two extra resources are requested as well, but only the window resource is waited
        // for.
        while (!MenuResourceManager.IsLoadedResource(REWARD_GET_WINDOW))
        {
            yield return null;
        }

        // The resource reference is released right after the window object has been created from
        // it.
        MenuAchieve_RewardWindow reward_window = MenuResourceManager.CreateGameObject<MenuAchieve_RewardWindow>(REWARD_GET_WINDOW);
        // リソースの削除.
        MenuResourceManager.RemoveResource(REWARD_GET_WINDOW);

        // リワードウィンドウの設定.
        reward_window.Setup(_choice_achieve_id, list.ToArray());
        // The window calls RequestAchieveClear for its reward requests.
        reward_window.RequestItemResponce = new MenuAchieve_RewardWindow.NetResponce(RequestAchieveClear);
        reward_window.RunWindow();

        // 終了待ち.
        while (reward_window.IsRunWindow)
        {
            yield return null;
        }

        if (reward_window != null)
        {
            GameObject.Destroy(reward_window.gameObject);
        }

        MenuResourceManager.RemoveResource("PrizeInBag");
        MenuResourceManager.RemoveResource("TouchWaitWindow");
        MenuResourceManager.RemoveResource(REWARD_GET_WINDOW);
        // Input is enabled again only after the window has closed and the resources have been
        // released.
        GameManager.EnableUIControl();
    }
}
