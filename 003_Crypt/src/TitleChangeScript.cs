/*
 * Runs a screen for editing a character's three-part title: slot 0 and slot 2 take words and slot
 * 1 takes a conjunct, each picked from a list sorted by ID. The Start coroutine builds the top and
 * list views, their buttons, the status panel and the wait window, then hides the parent object
 * and sets IsInitialized; Show only works after that. Click callbacks wired in Awake move the
 * picks through three arrays: m_select_title holds list edits, m_improvise_title holds what the
 * list's decision accepted, and m_origin_title holds what was loaded. The top view's decision
 * writes m_improvise_title into the status and saves it through a Coroutiner pumped from Update,
 * restoring m_origin_title in the status if the server reports failure.
 */
using System;
using System.Collections;
using Common;
using Net;
using UnityEngine;

/// <summary>
/// 称号管理スクリプト
/// </summary>
public sealed class TitleChangeScript : MonoBehaviour
{
    /// <summary>
    /// リストのステータスを表す列挙子
    /// </summary>
    public enum ListState
    {
        /// <summary>
        /// Picks which sorted ID array EventTitleButtonItem reads; AWard and BWard share the word
        /// list, and Conjunct uses the conjunct list.
        /// </summary>
        IDSortedWord = 0,
        IDSortedConjunct,
    }

    /// <summary>
    /// ボタンの種別
    /// </summary>
    public enum TitleType
    {
        /// <summary>
        /// The values 0, 1 and 2 match the title array slots each type writes in
        /// EventTitleListItemButtonClick and reads in SyncTitleButtons, and the nozzle index passed
        /// to EnableNozzle.
        /// </summary>
        AWard = 0,
        Conjunct,
        BWard,
    }

    /// <summary>
    /// ボタンの群れをまとめるクラス
    /// </summary>
    public class TitleButtons
    {
        //--------------------------------------------
        // 変数
        //--------------------------------------------
        private TitleChangeButtonController m_a_ward;
        /// <summary>
        /// Each top and list view owns one instance, built by CreateTittleButtons; every button
        /// stores its TitleType in Setting.UserData so a click handler can tell which slot was hit.
        /// </summary>
        private TitleChangeButtonController m_b_ward;
        private TitleChangeButtonController m_conjunct;

        //--------------------------------------------
        // プロパティ
        //--------------------------------------------
        public GameObject AWardParent
        {
            // The parent GameObjects are what the top view receives in its InitialParam, so that
            // view handles the parents rather than the controllers.
            get { return m_a_ward.transform.parent.gameObject; }
        }

        public GameObject BWardParent
        {
            get { return m_b_ward.transform.parent.gameObject; }
        }

        public GameObject ConjunctParent
        {
            get { return m_conjunct.transform.parent.gameObject; }
        }

        public TitleChangeButtonController AWard
        {
            get { return m_a_ward; }
        }

        public TitleChangeButtonController BWard
        {
            get { return m_b_ward; }
        }

        public TitleChangeButtonController Conjunct
        {
            get { return m_conjunct; }
        }

        //--------------------------------------------
        // メソッド
        //--------------------------------------------
        public TitleButtons(TitleChangeButtonController _a_ward, TitleChangeButtonController _b_ward, TitleChangeButtonController _conjunct)
        {
            // The constructor takes the B word before the conjunct, which differs from the slot
            // order 0, 1, 2 (A, conjunct, B).
            m_a_ward = _a_ward;
            m_b_ward = _b_ward;
            m_conjunct = _conjunct;
        }
    }

    /// <summary>
    /// 初期化済みかどうか
    /// </summary>
    public bool IsInitialized
    {
        // Show checks this and does nothing until Start has run to its end.
        get { return m_is_initialized; }
    }

    //--------------------------------------------
    // コールバック
    //--------------------------------------------
    public System.Action OnHideStartTitleChange;    // この称号画面の非表示が始まったとき
    public System.Action OnHideEndTitleChange;      // この称号画面の非表示が終わったとき

    //--------------------------------------------
    // 変数
    //--------------------------------------------
	private static readonly Color NORMAL_TITLE_COLOR  = new Color( 0.15f, 0.15f, 0.15f );
	/// <summary>
	/// Special titles get this blue text together with IsGorgeous; other titles get the dark grey
	/// above.
	/// </summary>
	private static readonly Color SPECIAL_TITLE_COLOR = new Color( 0.00f, 0.00f, 1.00f );
    /// <summary>
    /// Item size handed to the list view; the word size is used for both word slots, the conjunct
    /// size only for the conjunct list.
    /// </summary>
    private static readonly Vector2 WORD_OBJ_SIZE       = new Vector2( 290, 110 );
	private static readonly Vector2 CONJUNCT_OBJ_SIZE   = new Vector2( 200, 120 );

    private static readonly string MYCHARA_MAIN_STATUS = "MainMenuMyCharaMainStatus";   // マイキャラメインステータスのリソース名
    private static readonly string TOUCH_WAIT_WINDOW   = "TouchWaitWindow";       // タッチ待ちウィンドウリソース名

    /// <summary>
    /// Set only at the last step of Start, after every view and resource exists.
    /// </summary>
    private bool m_is_initialized = false;

    /// <summary>
    /// Update calls MoveNext on this each frame, so SaveTitleData advances only on frames where
    /// Unity calls Update on this component.
    /// </summary>
    private Coroutiner m_coroutiner = new Coroutiner();                 // サブタスク制御クラスはゲームマネージャともオーバーラップしてしまいそうだし
    private Vector3[] m_out_side_origin = null;                         // 画面外に出してた時に使うやっか珍な配列
    private TitleChange m_param = null;                                 // 称号画面のパラメータスクリプト
    private TitleChangeMenuList m_menu = null;                          // 称号管理の情報一式

    private TitleChangeTop m_top = null;                                // TOP画面スクリプト
    private TitleChangeTitleList m_title_list = null;                   // 称号リスト
    private MenuMyCharaMainStatus m_main_status = null;                 // ステータス表示

    private TitleButtons m_top_buttons = null;                          // TakeTittle上の称号ボタン
    private TitleButtons m_list_buttons = null;                         // リスト画面上の称号ボタン
    /// <summary>
    /// ListState and TitleType are changed together by the two title-button handlers: the state
    /// chooses the list contents, the type chooses which slot a picked item fills.
    /// </summary>
    private ListState m_now_list_state = ListState.IDSortedWord;        // 現在のリストのステータス
    private TitleType m_now_list_type = TitleType.AWard;                // 現在リスト化してる称号の種類

    /// <summary>
    /// All three arrays have the same three slots; Start fills them all with NONE_ID and Initialize
    /// reloads them from the status on each Show.
    /// </summary>
    private int[] m_origin_title;	                                    // 処理前の称号番号
	private int[] m_improvise_title;                                    // 使用中称号
    private int[] m_select_title;						                // 現在選択中の称号

    /// <summary>
    /// Both hold title IDs sorted by number; an item's position in the list view is an index into
    /// one of them.
    /// </summary>
    private int[] m_word_list_id;                                       // ナンバー順並び替え称号リスト(インデックス)
	private int[] m_conjunct_list_id;                                   // 接続詞ナンバー順並び替え称号リスト(インデックス)

    private GDDCharaStatus m_chara_status = null;                       // 称号を挿げ替えるマイキャラステータス
    private EasyCapCtx m_cap_ctx = null;                                // EasyCapCtx

    private MenuTouchWaitWindow m_wait_window = null;                   // タッチ待ちウィンドウ

    //--------------------------------------------
    // 関数
    //--------------------------------------------
    /// <summary>
    /// スクリプト表示開始
    /// </summary>
    public void Show( GDDCharaStatus _status, EasyCapCtx _cap, Action _end_action = null )
    {
        // Before initialization finishes, the call is dropped, and _end_action is never run.
        if( m_is_initialized )
        {
            this.transform.parent.gameObject.SetActive( true );

            // These must be set before Initialize, because SyncTitleButtons only updates the
            // status panel when m_chara_status is not null.
            m_chara_status = _status;
            m_cap_ctx = _cap;

            // 称号情報の初期化
            Initialize( _status );
            // Called without a title array, so the panel shows the status as it stands, titles
            // included.
            SyncMainStatus( _status, _cap );

            // 表示
            m_top.ShowFromStatus( _end_action );

        }// if
    }

	/// <summary>
	/// 称号表示前処理
	/// </summary>
	private void Awake()
    {
		// スクリプト取得
        m_param = this.GetComponent<TitleChange>();
        // With no TitleChange present, an error is logged and an empty one is added so the later
        // reads of MenuList still have a component to go through.
        if( m_param == null )
        {
            Debug.LogError("TitleChange: スクリプト作成エラー");
            m_param = this.gameObject.AddComponent<TitleChange>();
        }

		// 参照メニューリストのセット
        m_menu = m_param.MenuList;

        // 決定
        m_menu.SetCallBackEvent( TitleChangeMenuList.ButtonType.TopMenuDecision, this.EventTopDecisionClick );
        // Each button type of the menu list is routed to one handler below; all handlers return
        // true.
        m_menu.SetCallBackEvent( TitleChangeMenuList.ButtonType.TopMenuCancel, this.EventTopCancelClick );
        m_menu.SetCallBackEvent( TitleChangeMenuList.ButtonType.TopMenuTitleButton, this.EventTopTitleButtonClick );
        m_menu.SetCallBackEvent( TitleChangeMenuList.ButtonType.ListMenuDecision, this.EventTitleListDecisionClick );
        m_menu.SetCallBackEvent( TitleChangeMenuList.ButtonType.ListMenuCancel, this.EventTitleListCancelClick );
        m_menu.SetCallBackEvent( TitleChangeMenuList.ButtonType.ListMenuTitleButton, this.EventTitleListTitleButtonClick );
		m_menu.SetCallBackEvent( TitleChangeMenuList.ButtonType.ListMenuItemButton, this.EventTitleListItemButtonClick );
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private IEnumerator Start()
    {
        // 一度メインルートを表示しておくことで、そのあと出てくるリソースを描画させる
        m_menu.Param.MainRoots.SetActive( true );
        // The load of the wait window is only started here; Start waits for it further down, after
        // other work has run.
        m_menu.Param.ShareRoots.SetActive( true );

        // タッチ待ちウィンドウロード
        MenuResourceManager.LoadResource( TOUCH_WAIT_WINDOW, 0 );

        // 並び順リスト生成
        m_word_list_id = TitleChangeData.CreateTitleListSortedID( false );
        // Passing true builds the conjunct ordering and false the word ordering.
        m_conjunct_list_id = TitleChangeData.CreateTitleListSortedID( true );

        // 称号情報初期化
        m_origin_title = new int[]{ GDSAchieveTitleConfig.NONE_ID, GDSAchieveTitleConfig.NONE_ID, GDSAchieveTitleConfig.NONE_ID };
        m_select_title = new int[GDSAchieveTitleConfig.TITLE_NUM];
        m_improvise_title = new int[GDSAchieveTitleConfig.TITLE_NUM];
        // CopyTo needs TITLE_NUM to be at least 3, the length of m_origin_title.
        m_origin_title.CopyTo( m_improvise_title, 0 );
        m_origin_title.CopyTo( m_select_title, 0 );

        // 所持称号画面UIへ表示デフォルト外メッセージ送信
        OutSideObjects( true );

        // ボタンコントローラの準備
        TitleChangeButtonController.Setup( m_menu.ButtonMenu.WardTemplate, m_menu.ButtonMenu.ConjunctTemplate, 
            m_menu.ButtonMenu.ColorMarkList );

        // 称号UIインスタンス化
        m_top_buttons = this.CreateTittleButtons( m_menu.TopMenu.ButtonsParent, "OnTopTitleButtonClick" );
        // The two sets are created from the same code but send different event names, so top and
        // list clicks reach different handlers.
        m_list_buttons = this.CreateTittleButtons( m_menu.TitleList.ButtonsParent, "OnListTitleButtonClick" );

        // 称号情報をUIに同期
        this.SyncTitleButtons( m_top_buttons, m_origin_title );
        // m_chara_status is still null here, so these calls skip SyncMainStatus, which would
        // otherwise reach m_main_status before it is created below.
        this.SyncTitleButtons( m_list_buttons, m_origin_title );

        // ステータス表示アセットロード
        MenuResourceManager.LoadResource( MYCHARA_MAIN_STATUS, 0 );
        // Yields one frame per check until the status panel asset reports loaded.
        while( !MenuResourceManager.IsLoadedResource( MYCHARA_MAIN_STATUS ) )
        {
            yield return null;
        }

        // ステータス表示生成
        m_main_status = MenuResourceManager.CreateGameObject( MYCHARA_MAIN_STATUS ).GetComponent<MenuMyCharaMainStatus>();
        // Places the panel under MainStatusNull; the resource is released right after, once the
        // instance exists.
        Utility.ResetTransform( m_main_status.transform, m_menu.TopMenu.MainStatusNull.transform );
        MenuResourceManager.RemoveResource( MYCHARA_MAIN_STATUS );

        // なんかLayoutで表示されてないので１フレームに１位置移動する。。。。あ～～～～～～～～～～～～～～あぁぁ～、
        m_main_status.transform.localPosition = new Vector3( 0.0f, 0.0f, 100000.0f );
        // The yield between the two assignments makes the panel spend one frame at z 100000 before
        // returning to the origin.
        yield return null;
        m_main_status.transform.localPosition = Vector3.zero;

        // 称号TOP画面初期化
        m_top = m_menu.TopMenu.Root.GetComponent<TitleChangeTop>();
        // Views already carrying their component are reused as is, so Initialize on them only runs
        // the first time.
        if( m_top == null )
        {
            TitleChangeTop.InitialParam top_param = new TitleChangeTop.InitialParam
            {
                BackGround = m_menu.TopMenu.BackGround,
                ButtonsParent = m_menu.TopMenu.ButtonsParent,
                AWordButton = m_top_buttons.AWardParent,
                BWordButton = m_top_buttons.BWardParent,
                ConjunctButton = m_top_buttons.ConjunctParent,
                TopBanner = m_menu.TopMenu.TopBanner,
                YesNoBack = m_menu.TopMenu.YesNoBack,
                YesNoButtonsParent = m_menu.TopMenu.YesNoButtonsParent,
                TittleBar = m_menu.TopMenu.TittleBar,
                TittleMessage = m_menu.TopMenu.TittleMessage,
                TweenList = m_menu.TopMenu.TweenList,
                MessageAnime = m_menu.TopMenu.MessageAnime,
                StatusPanel = m_main_status.gameObject,
            };
            // The top view receives the button parents and the status panel, which must both exist
            // by this point.
            m_top = m_menu.TopMenu.Root.AddComponent<TitleChangeTop>();
            m_top.Initialize( top_param );
            yield return null;
        }

        // 称号リスト初期化
        m_title_list = m_menu.TitleList.Root.GetComponent<TitleChangeTitleList>();
        if( m_title_list == null )
        {
            TitleChangeTitleList.InitialParam title_list_param = new TitleChangeTitleList.InitialParam
            {
                Conveyor = m_menu.TitleList.Conveyor,
                Scroll = m_menu.TitleList.Scroll,
                ButtonsParent = m_menu.TitleList.ButtonsParent,
                TopPanel = m_menu.TitleList.TopPanel,
                ScrollPanel = m_menu.TitleList.ScrollPanel,
                TweenList = m_menu.TitleList.TweenList,
                YesNoButtonsParent = m_menu.TitleList.YesNoButtonsParent,
                NozzleParent = m_menu.TitleList.NozzleParent,
                ScrollForeWidth = m_menu.TitleList.ScrollForeWidth,
                ScrollForeHeight = m_menu.TitleList.ScrollForeHeight,
            };
            m_title_list = m_menu.TitleList.Root.AddComponent<TitleChangeTitleList>();
            m_title_list.Initialize( title_list_param );
            // The list starts at one item; the title-button handlers set the real count before the
            // list is shown or reset.
            m_title_list.ItemMax = 1;
            m_title_list.ObjectSize = WORD_OBJ_SIZE;
	        // The list view calls this back to build each item, and it reads m_now_list_state at
	        // that time.
	        m_title_list.OnCreateItem = this.EventTitleButtonItem;
            yield return null;
        }

        // 称号変更後リスト初期化
        while( !MenuResourceManager.IsLoadedResource( TOUCH_WAIT_WINDOW ) ){ yield return null; }
        m_wait_window = MenuResourceManager.CreateGameObject( TOUCH_WAIT_WINDOW ).GetComponent<MenuTouchWaitWindow>();
        // Parented under MainRoots so the wait window shows with the main views.
        m_wait_window.transform.parent = m_menu.Param.MainRoots.transform;
        m_wait_window.IsUseNextIconCol = true;
        m_wait_window.IsUseFadeIn = true;
        m_wait_window.IsUseFadeOut = true;
        m_wait_window.WinText.text = GameDataManager.SystemText.SearchTextString( "mysta_title_none_message" );
        m_wait_window.SetupAutoResize();
        // The window text comes from the system text table by key and is resized to fit.
        MenuResourceManager.RemoveResource( TOUCH_WAIT_WINDOW );
        yield return null;

        // なんかLayoutで表示されてないのでなんとかする
        OutSideObjects( false );

        // OutSideObjects(false) above restores the positions saved by the earlier
        // OutSideObjects(true), so the two calls must stay in that order.
        m_is_initialized = true;
        // The screen stays hidden until Show turns the parent back on.
        this.transform.parent.gameObject.SetActive( false );
    }

    /// <summary>
    /// 要知更新
    /// </summary>
    void Update()
    {
        //コルーチンの更新
        m_coroutiner.MoveNext();
    }

	//--------------------------------------------
    // コールバック
    //--------------------------------------------
    /// <summary>
    /// TOPメニューの保存ボタンクリックイベント
    /// </summary>
    private bool EventTopDecisionClick( GameObject _obj )
    {
        // 画面上の情報更新
        this.SyncMainStatus( m_chara_status, m_cap_ctx, m_improvise_title );

        // 称号変更
        uint[] improvise_title = new uint[]{ (uint)m_improvise_title[0], (uint)m_improvise_title[1], (uint)m_improvise_title[2] };
        // The status is changed before the save runs, since SaveTitleData reads the IDs back from
        // the status to build its request.
        m_chara_status.SetTitleID( improvise_title );   // ステータスに仮称号を登録

        // 閉じるときに呼んでほしい処理
        Action local_end_action = new Action( 
            ()=>
            {
                // Runs at the end of SaveTitleData, after the server response, whether or not the
                // save succeeded.
                this.OnHideStartTitleChange?.Invoke();
                Action local = new Action( 
                    ()=>
                    {
                        this.transform.parent.gameObject.SetActive( false );
                    });
                // The handler that hides the parent is added to OnHideEndTitleChange, and the
                // combined delegate is passed to the top view's closing call.
                this.OnHideEndTitleChange += local;
                // ByeToStatus receives the delegate as it is after the handler was added.
                m_top.ByeToStatus( this.OnHideEndTitleChange );
            });

        // コルーチン開始(サーバに保存してたら時間かかるので、先にメニューを閉じる)
        m_coroutiner.Start( this.SaveTitleData( m_chara_status, local_end_action ) );

        // Returns at once; the save and the closing go on in the coroutine over later frames.
        return true;
    }

    /// <summary>
    /// TOPメニューのキャンセルボタンクリックイベント
    /// </summary>
    private bool EventTopCancelClick( GameObject _obj )
    {
        // Closes without writing the status or contacting the server.
        this.OnHideStartTitleChange?.Invoke();

        // Hides the parent object once the top view's closing ends, after any existing
        // OnHideEndTitleChange handlers.
        Action local = new Action( ()=>{ this.transform.parent.gameObject.SetActive( false ); } );
        this.OnHideEndTitleChange += local;
        // Leaves the status unchanged, so the next Show reloads it through Initialize.
        m_top.ByeToStatus( this.OnHideEndTitleChange );
        return true;
    }

    /// <summary>
    /// TOPメニューの所持称号ボタンクリックイベント
    /// </summary>
    private bool EventTopTitleButtonClick( GameObject _obj )
    {
        // When the object has no controller, the selection setup is skipped but the list still
        // opens with its previous type and contents.
        TitleChangeButtonController controller = TitleChangeButtonController.GetController( _obj );
        if( controller != null )
        {
            // まずはリストビューのボタン情報をリセット
            m_list_buttons.AWard.Setting.IsSelected = false;
            // Clears all three list highlights first, so only the one matching the clicked slot
            // stays set.
            m_list_buttons.BWard.Setting.IsSelected = false;
            m_list_buttons.Conjunct.Setting.IsSelected = false;

            //　リストビューのボタンをトップビューに同期し、リストビューの称号種別を変える
            if( (TitleType)controller.Setting.UserData == TitleType.Conjunct )
            {
                // Example: the conjunct button switches to the conjunct ordering, sets ItemMax to
                // its length, uses the conjunct size and nozzle 1.
                m_now_list_state = ListState.IDSortedConjunct;
                m_now_list_type = TitleType.Conjunct;
                // ItemMax must equal the array length, since EventTitleButtonItem returns false
                // past the end.
                m_title_list.ItemMax = m_conjunct_list_id.Length;
                m_title_list.ObjectSize = CONJUNCT_OBJ_SIZE;
                // The nozzle index equals the slot index of the type: 0 for A, 1 for conjunct, 2
                // for B.
                m_title_list.EnableNozzle( 1 );
                m_list_buttons.Conjunct.Setting.IsSelected = true;
            }
            else
            {
                // Both word slots share the word ordering and size; only the type and nozzle
                // differ.
                m_now_list_state = ListState.IDSortedWord;
                m_title_list.ItemMax = m_word_list_id.Length;
                m_title_list.ObjectSize = WORD_OBJ_SIZE;
                // UserData holds the TitleType set in CreateTittleButtons.
                if( (TitleType)controller.Setting.UserData == TitleType.AWard )
                {
                    m_now_list_type = TitleType.AWard;
                    m_title_list.EnableNozzle( 0 );
                    m_list_buttons.AWard.Setting.IsSelected = true;
                }
                else
                {
                    m_now_list_type = TitleType.BWard;
                    m_title_list.EnableNozzle( 2 );
                    m_list_buttons.BWard.Setting.IsSelected = true;
                }
            }
            // Highlights the top button too, which is cleared again when the view switch ends.
            controller.Setting.IsSelected = true;			// 選択した称号リスト格納先をリストビューにもハイライト表示する

            // ボタンオブジェクトに設定を適用
            controller.Apply();             // 格納先
            // Apply pushes the changed Setting to each list button.
            m_list_buttons.AWard.Apply();
            m_list_buttons.BWard.Apply();
            m_list_buttons.Conjunct.Apply();
        }

        // 本題
        m_title_list.ShowFromTop( true );
        // The lambda captures controller, so a null controller skips the cleanup.
        m_top.ByeToTitleList( ()=>
        {
            // ビューが切り替わったら格納先ハイライトを解除
            if( controller != null )
            {
                // Clears only the top highlight; the list highlight stays until another slot is
                // chosen.
                controller.Setting.IsSelected = false;
                controller.Apply();
            }
        } );

        // Always true, including when no controller was found.
        return true;
    }

    /// <summary>
    /// リストメニューの決定ボタンクリックイベント
    /// </summary>
    private bool EventTitleListDecisionClick( GameObject _obj )
    {
        // もしぜんぶ外してたらダメ
        if( m_select_title[0] == GDSAchieveTitleConfig.NONE_ID && m_select_title[2] == GDSAchieveTitleConfig.NONE_ID )
        {
            // Example: picks of NONE_ID in slot 0 and slot 2 show the wait window even if slot 1
            // has a conjunct; the list stays open and m_improvise_title keeps its value.
            StartCoroutine( m_wait_window.Show() );
        }
        else
        {
            // 本題
            m_select_title.CopyTo( m_improvise_title, 0 );
            // Reached when at least one word slot holds a title; m_improvise_title has just taken
            // the list picks.
            m_top.ShowFromTitleList();
            // Called without a callback, so the list buttons keep the picks just accepted.
            m_title_list.ByeToTop(  );
        }
        return true;
    }

    /// <summary>
    /// リストメニューのキャンセルボタンクリックイベント
    /// </summary>
    private bool EventTitleListCancelClick( GameObject _obj )
    {
        // トップのボタンを選択してるとこに戻る
        Action local = new Action( ()=>{ this.SyncTitleButtons( m_list_buttons, m_select_title ); } );

        // Drops the list edits by copying the last accepted picks back over them.
        m_improvise_title.CopyTo( m_select_title, 0 );
        // The top view is updated right away, before it shows again.
        this.SyncTitleButtons( m_top_buttons, m_select_title );
        m_top.ShowFromTitleList();
        // The list buttons are synced in the callback, after the list closes; the lambda reads
        // m_select_title at that time, already restored.
        m_title_list.ByeToTop( local );
        return true;
    }

    /// <summary>
    /// リストメニュー上部の称号パーツボタンクリックイベント
    /// </summary>
    private bool EventTitleListTitleButtonClick( GameObject _obj )
    {
        // Same slot switch as the top view's handler, but it stays in the list view and rebuilds
        // its items.
        TitleChangeButtonController controller = TitleChangeButtonController.GetController( _obj );
        if( controller != null )
        {
            // まずはリストビューのボタン情報をリセット
            m_list_buttons.AWard.Setting.IsSelected = false;
            m_list_buttons.BWard.Setting.IsSelected = false;
            m_list_buttons.Conjunct.Setting.IsSelected = false;

            //　リストビューのボタンをトップビューに同期し、リストビューの称号種別を変える
            if( (TitleType)controller.Setting.UserData == TitleType.Conjunct )
            {
                // The same state, count, size and nozzle are chosen here as in
                // EventTopTitleButtonClick.
                m_now_list_state = ListState.IDSortedConjunct;
                m_now_list_type = TitleType.Conjunct;
                m_title_list.ItemMax = m_conjunct_list_id.Length;
                m_title_list.ObjectSize = CONJUNCT_OBJ_SIZE;
                m_title_list.EnableNozzle( 1 );
            }
            else
            {
                m_now_list_state = ListState.IDSortedWord;
                m_title_list.ItemMax = m_word_list_id.Length;
                m_title_list.ObjectSize = WORD_OBJ_SIZE;
                if( (TitleType)controller.Setting.UserData == TitleType.AWard )
                {
                    m_now_list_type = TitleType.AWard;
                    m_title_list.EnableNozzle( 0 );
                }
                else
                {
                    m_now_list_type = TitleType.BWard;
                    m_title_list.EnableNozzle( 2 );
                }
            }
            // Marks only the clicked controller; the three list highlights were cleared above.
            controller.Setting.IsSelected = true;			// 選択した称号リスト格納先をリストビューにもハイライト表示する
            // Applies the three list buttons, which include the clicked one when the click came
            // from the list set.
            m_list_buttons.AWard.Apply();
            m_list_buttons.BWard.Apply();
            m_list_buttons.Conjunct.Apply();
        }

        // 本題
        m_title_list.ResetList();
        // ResetList runs after ItemMax and ObjectSize change, so the items are built with the new
        // type.
        return true;
    }

    /// <summary>
    /// リストメニュー下部アイテムボタンクリックイベント
    /// </summary>
    private bool EventTitleListItemButtonClick( GameObject _obj )
    {
        // Item buttons store the title ID in UserData as an int, unlike the slot buttons that
        // store a TitleType.
        TitleChangeButtonController controller = TitleChangeButtonController.GetController( _obj );
        if( controller != null )
        {
            // Example: with m_now_list_type BWard, picking the item whose UserData is 7 sets
            // m_select_title[2] to 7.
            int title = (int)controller.Setting.UserData;
            // Only m_select_title changes; m_improvise_title waits for the list decision.
            switch( m_now_list_type )
            {
			case TitleType.AWard:       m_select_title[0] = title;  break;
			case TitleType.Conjunct:    m_select_title[1] = title;  break;
			case TitleType.BWard:       m_select_title[2] = title;  break;
            }
            // Both views are synced so each shows the pick, and with a status set the panel also
            // shows the new title.
            this.SyncTitleButtons( m_list_buttons, m_select_title );
            this.SyncTitleButtons( m_top_buttons, m_select_title );
        }

        return true;
    }

    /// <summary>
    /// 称号ボタン生成時イベント
    /// </summary>
    private bool EventTitleButtonItem( int _index, Transform _parent )
    {
        // The list view passes _index as the item position; the sorted array maps it to the ID
        // given to TitleChangeData.
        TitleChangeData data = null;
        bool is_conjunct = false;
        int real_index = 0;

        // Reads the state at build time, so a change of state must be followed by a reset or show
        // of the list.
        switch( m_now_list_state )
        {
        case ListState.IDSortedWord:
            {
                // Returns false for positions at or past the end of the array, where no item is
                // built.
                if( m_word_list_id.Length <= _index){ return false; }
                real_index = m_word_list_id[ _index ];
                data = new TitleChangeData( real_index );
                is_conjunct = false;
                break;
            }

        case ListState.IDSortedConjunct:
            {
                if( m_conjunct_list_id.Length <= _index){ return false; }
                real_index = m_conjunct_list_id[ _index ];
                data = new TitleChangeData( real_index );
                is_conjunct = true;
                break;
            }
        }

        // The ID is stored as UserData so a click on the item can put it into a slot.
        TitleChangeButtonController.ButtonSetting setting = new TitleChangeButtonController.ButtonSetting
        {
            Text = data.Text,
            Color = (TitleChangeButtonController.ButtonColor)data.Color,
            TextColor = ( data.IsSpecial )? SPECIAL_TITLE_COLOR: NORMAL_TITLE_COLOR,
            IsGorgeous = data.IsSpecial,
            UserData = real_index,
        };
        // Conjunct items use the Conjunction button type and word items use Word.
        TitleChangeButtonController.ButtonType type = ( is_conjunct )?
            TitleChangeButtonController.ButtonType.Conjunction:
            TitleChangeButtonController.ButtonType.Word;

        // The item is built under _parent, and its clicks go through the menu object with the
        // given event name.
        TitleChangeButtonController.CreateTittleButton( _parent.gameObject, type, m_menu.gameObject, "OnListItemButtonClick", setting );
        // True tells the list view the item was created.
        return true;
    }

    //--------------------------------------------
    // メソッド
    //--------------------------------------------
    /// <summary>
    /// 初期化
    /// </summary>
    private void Initialize( GDDCharaStatus _status )
    {
        // 並び順リスト生成
        m_word_list_id = TitleChangeData.CreateTitleListSortedID( false );
        // The sorted orders are rebuilt on every Show, not only in Start.
        m_conjunct_list_id = TitleChangeData.CreateTitleListSortedID( true );

		// 保持している称号取得
        GDSAchieveTitleConfig.AchieveTitleInfo[] title_array = GameDataManager.AchieveTitleConfig.GetData( _status.GetTitleID() );
        // When the config lookup returns null or a null entry, the raw IDs from the status are
        // used instead. Any non-null result is read at indexes 0 to 2, so it must have three entries.
        m_origin_title = new int[]{ 
            ( title_array != null && title_array[ 0 ] != null )? title_array[ 0 ].ID: (int)_status.GetTitleID()[ 0 ],
            ( title_array != null && title_array[ 1 ] != null )? title_array[ 1 ].ID: (int)_status.GetTitleID()[ 1 ],
            ( title_array != null && title_array[ 2 ] != null )? title_array[ 2 ].ID: (int)_status.GetTitleID()[ 2 ] };
        // All three arrays start equal each time the screen opens, so edits from an earlier visit
        // are gone.
        m_select_title = new int[GDSAchieveTitleConfig.TITLE_NUM];
        m_improvise_title = new int[GDSAchieveTitleConfig.TITLE_NUM];
        m_origin_title.CopyTo( m_improvise_title, 0 );
        m_origin_title.CopyTo( m_select_title, 0 );

        // 現在UIにセット中の称号と情報を同期
        this.SyncTitleButtons( m_top_buttons, m_origin_title );
        // m_chara_status is set by now, so these syncs also update the status panel.
        this.SyncTitleButtons( m_list_buttons, m_origin_title );

        // Alpha of every slot button is reset to fully opaque each time the screen opens.
        m_top_buttons.AWard.SetAlpha( 1.0f );
        m_top_buttons.BWard.SetAlpha( 1.0f );
        m_top_buttons.Conjunct.SetAlpha( 1.0f );
        m_list_buttons.AWard.SetAlpha( 1.0f );
        m_list_buttons.BWard.SetAlpha( 1.0f );
        m_list_buttons.Conjunct.SetAlpha( 1.0f );
    }

    /// <summary>
    /// 終了
    /// </summary>
    private void Finalize()
    {
        // Hides the parent object, like the closing handlers do.
        this.transform.parent.gameObject.SetActive( false );
    }

    /// <summary>
    /// アタッチ時の点滅対策
    /// </summary>
    /// <returns></returns>
    private IEnumerator CheckFade()
    {
        // Turns input off for the whole check and back on at the end, in both branches.
        GameManager.DisableUIControl();
        // When faded out, waits one frame, starts a fade-in at the bottom depth and waits until it
        // has finished.
        if( MenuFade.IsFadeOut() )
        {
            // 画面を点滅させなければアタッチできるようにする
            yield return null;
            MenuFade.PlayFadeIn( true, MenuFade.FadeDepth.Bottom );
            while( !MenuFade.IsFadeIn() ){ yield return null; }
        }

        GameManager.EnableUIControl();
    }

    /// <summary>
    /// 画面外に置かれるオブジェクトの外出し処理
    /// </summary>
    /// <param name="_is_out_side"></param>
    private void OutSideObjects( bool _is_out_side )
    {
        // With true, saves each object's local position and moves it to y 50000; with false, puts
        // the saved positions back.
        if( _is_out_side )
        {
            // 今までの位置を記憶する
            m_out_side_origin = new Vector3[ m_menu.Param.OutSideObjects.Length ];
            // The saved array matches OutSideObjects in length and order, and the restore loop
            // relies on it.
            for( int i=0; i<m_out_side_origin.Length; i++ )
            {
                m_out_side_origin[ i ] = m_menu.Param.OutSideObjects[i].transform.localPosition;
                m_menu.Param.OutSideObjects[i].transform.localPosition = new Vector3( 0.0f, 50000.0f, 0.0f );
            }
        }
        else
        {
            // 記憶した場所に返す
            for( int i=0; i<m_out_side_origin.Length; i++ )
            {
                // Needs a prior call with true, or m_out_side_origin is still null.
                m_menu.Param.OutSideObjects[i].transform.localPosition = m_out_side_origin[ i ];
            }
        }
    }

    /// <summary>
    /// 未所持状態の称号番号配列を返す
    /// </summary>
    private int[] GetOriginTitle()
    {
        // Returns a new array with NONE_ID in all three slots, like the one Start builds.
        int[] ret = new int[]{ GDSAchieveTitleConfig.NONE_ID, GDSAchieveTitleConfig.NONE_ID, GDSAchieveTitleConfig.NONE_ID };
        return ret;
    }

    /// <summary>
    /// メインステータス表示同期
    /// </summary>
    private void SyncMainStatus( GDDCharaStatus _status, EasyCapCtx _cap, int[] _title = null )
    {
        // The panel is refreshed from the full status first; the title part may be replaced below.
        m_main_status.ChangeTitleFlag = false;
        // Without _title, the panel keeps the titles held in the status.
        m_main_status.UpdateParametor( _status, _cap, false );

        // 称号部分だけ別途同期する
		if( _title != null )
		{
			// The IDs are cast to uint for the config lookup, the form SetTitleID also takes.
			uint[] title_id = new uint[]{ (uint)_title[0], (uint)_title[1], (uint)_title[2] };
			GDSAchieveTitleConfig config = GameDataManager.AchieveTitleConfig;
			// With no config or no data for the IDs, the panel keeps the title from
			// UpdateParametor.
			if( config != null )
			{
				GDSAchieveTitleConfig.AchieveTitleInfo[] achieve_title_info = config.GetData( title_id );
				if( achieve_title_info != null )
				{
					bool is_special = false;
					// Example: if only the conjunct entry is special, the whole title name is
					// shown as special.
					for( int i=0; i<GDSAchieveTitleConfig.TITLE_NUM; ++i )
					{
						if( achieve_title_info[i].IsSpecial )
						{
							is_special = true;
						}
					}
					// Text for all three IDs comes back from the config as a single string.
					m_main_status.SetTitleName( config.GetText( title_id ), is_special );
				}
			}
		}
    }

    /// <summary>
    /// 称号ボタン同期
    /// </summary>
    private void SyncTitleButtons( TitleChangeButtonController _controller, TitleChangeData _data )
    {
        // Copies text and color from the data, then Apply pushes them to the button.
        _controller.Setting.Text = _data.Text;
        _controller.Setting.Color = (TitleChangeButtonController.ButtonColor)_data.Color;
		// A special title turns on both the blue text and the gorgeous look; others get the grey
		// text and a plain look.
		if( _data.IsSpecial )
        {
            _controller.Setting.TextColor = SPECIAL_TITLE_COLOR;
            _controller.Setting.IsGorgeous = true;
        }
        else
        {
            _controller.Setting.TextColor = NORMAL_TITLE_COLOR;
            _controller.Setting.IsGorgeous = false;
        }
        _controller.Apply();
    }

	/// <summary>
	/// 称号情報をボタンに同期する
	/// </summary>
	private void SyncTitleButtons( TitleButtons _buttons, int[] _title )
	{
		// The slot order is fixed: index 0 to the A button, 1 to the conjunct, 2 to the B button.
		this.SyncTitleButtons( _buttons.AWard, new TitleChangeData( _title[0] ) );
		this.SyncTitleButtons( _buttons.Conjunct, new TitleChangeData( _title[1] ) );
		this.SyncTitleButtons( _buttons.BWard, new TitleChangeData( _title[2] ) );

		// メインステータスも同期
		if( m_chara_status != null )
		{
			// Shows the same title array on the status panel, which lets edits be previewed before
			// saving.
			this.SyncMainStatus( m_chara_status, m_cap_ctx, _title );
		}
    }

    /// <summary>
    /// 称号ボタン生成
    /// </summary>
    private TitleButtons CreateTittleButtons( GameObject _parent, string _event_name )
    {
        // Each block finds a fixed child of _parent, which must exist, since a null from
        // Transform.Find would fail on .gameObject.
        TitleChangeButtonController a_ward = null;
        TitleChangeButtonController b_ward = null;
        TitleChangeButtonController conjunct = null;
        string event_name = _event_name;
        {
            // The word and conjunct anchors are found by name under _parent.
            Transform obj_null = _parent.transform.Find( "AWordNull" );
            TitleChangeButtonController.ButtonSetting setting = new TitleChangeButtonController.ButtonSetting
            {
                Text = string.Empty,
                Color = TitleChangeButtonController.ButtonColor.White,
                TextColor = NORMAL_TITLE_COLOR,
                UserData = TitleType.AWard,
            };
            // All three start empty and white; SyncTitleButtons fills them later.
            a_ward = TitleChangeButtonController.CreateTittleButton( obj_null.gameObject, TitleChangeButtonController.ButtonType.Word, 
                m_menu.gameObject, event_name, setting );
        }

        {
            Transform obj_null = _parent.transform.Find( "BWordNull" );
            TitleChangeButtonController.ButtonSetting setting = new TitleChangeButtonController.ButtonSetting
            {
                Text = string.Empty,
                Color = TitleChangeButtonController.ButtonColor.White,
                TextColor = NORMAL_TITLE_COLOR,
                UserData = TitleType.BWard,
            };
            b_ward = TitleChangeButtonController.CreateTittleButton( obj_null.gameObject, TitleChangeButtonController.ButtonType.Word, 
                m_menu.gameObject, event_name, setting );
        }

        {
            // The conjunct uses the Conjunction button type, the two words use Word.
            Transform obj_null = _parent.transform.Find( "ConjunctionNull" );
            TitleChangeButtonController.ButtonSetting setting = new TitleChangeButtonController.ButtonSetting
            {
                Text = string.Empty,
                Color = TitleChangeButtonController.ButtonColor.White,
                TextColor = NORMAL_TITLE_COLOR,
                UserData = TitleType.Conjunct,
            };
            conjunct = TitleChangeButtonController.CreateTittleButton( obj_null.gameObject, TitleChangeButtonController.ButtonType.Conjunction, 
                m_menu.gameObject, event_name, setting );
        }

        // The order of arguments matches the TitleButtons constructor: A, B, conjunct.
        return new TitleButtons( a_ward, b_ward, conjunct );
    }

    /// <summary>
    /// 称号データを保存する
    /// </summary>
    private IEnumerator SaveTitleData( GDDCharaStatus _status, Action _end_action = null )
    {
        // サーバへ保存
		var req = new CommonAction.RequestParam_common_update_field();
		// Indexes 0 to 2 are filled, so TITLE_NUM must be at least 3, and any extra entries stay
		// null.
		req.datas = new CommonAction.RequestParam_common_update_field.Datas[ GDSAchieveTitleConfig.TITLE_NUM ];
		// Each slot goes to its own field name, in slot order 0, 1, 2.
		req.datas[0] = new CommonAction.RequestParam_common_update_field.Datas() { update_field = "content.title.pref", value = (int)_status.GetTitleID()[0] };
		req.datas[1] = new CommonAction.RequestParam_common_update_field.Datas() { update_field = "content.title.conj", value = (int)_status.GetTitleID()[1] };
		req.datas[2] = new CommonAction.RequestParam_common_update_field.Datas() { update_field = "content.title.suff", value = (int)_status.GetTitleID()[2] };
        // Registers the request and polls it each frame through the Coroutiner.
        int task_id = NetTask.Regist( ActionApi.CommonAction_common_update_field( req ), null, false );

        // コール待機
        while( !NetTask.IsDone( task_id ) )
        {
            yield return null;
        }

        // 応答取得
        CommonAction.ResponseParam_common_update_field res = ActionApi.CommonAction_common_update_fieldResponse( NetTask.GetResult( task_id ) );
		// Only the status is restored; the picks and the panel keep the values shown before.
		if( !res.is_ok )
        {   // 失敗したら戻す
            // The IDs are rebuilt as uint because SetTitleID takes that type.
            uint[] origin = new uint[]{ (uint)m_origin_title[0], (uint)m_origin_title[1], (uint)m_origin_title[2] };
			_status.SetTitleID( origin );
		}

        // ネットタスク情報削除
        NetTask.Unregist( task_id );

		// Invoked after the task is unregistered, whether or not the save succeeded.
		_end_action?.Invoke();
    }
}
