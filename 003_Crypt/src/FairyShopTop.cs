/*
 * Drives the fairy shop's top screen, switching between a top menu, a slide-in exchange panel, a
 * purchase flow and an exchange shop. m_Mode decides which flow most button handlers may start.
 * The exchange flow turns feathers or mushrooms into free fairy coins: PlayExchange computes the
 * input limits, runs the number selector and yes/no confirmations, sends the exchange request,
 * then plays a reward animation. Panel slides and the exchange shop run on m_coroutiner, which
 * Update advances each frame, while the other flows use Unity coroutines. When a flow ends,
 * UpdateInfo refreshes the counters, labels and license display, and the mode returns to where
 * that flow began.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FairyShopTop : MonoBehaviour
{
	/// <summary>
	/// Set only while PlayExchangeShop's shop is running; it is cleared after the shop object is
	/// destroyed.
	/// </summary>
	private ShopScript	m_exshop_script				= null;	// お店の動作

    private const int FAIRY_PIECE_MAX_NUM = 9999;
    /// <summary>
    /// Serves both as the input cap for the piece exchange in PlayExchange and as the displayed
    /// mushroom cap in UpdateInfo.
    /// </summary>
    private const int FAIRY_MUSHROOM_MAX_NUM = 99;
	/// <summary>
	/// Shop ID passed to ShopScript.Run by PlayExchangeShop.
	/// </summary>
	private const uint FAIRY_COIN_EXCHANGE_SHOP_ID = 80000090;
    /// <summary>
    /// Camera depth given to the PrizeInBag camera during the reward animation in PlayExchange.
    /// </summary>
    private const int PRIZE_IN_BAG_DEPTH = 86;

    private const uint FAIRY_FEATHER_ITEM_ID = 60300031;        //妖精の羽根
    private const uint FAIRY_COIN_ITEM_ID = 10100011;           //妖精コイン
    private const uint FAIRY_MUSHROOM_ITEM_ID = 20200041;       //妖精のきのこ

    /// <summary>
    /// Chooses the source item in PlayExchange; both types convert into fairy coins.
    /// </summary>
    public enum EXCHANGE_TYPE
    {
        PIECE,
        MUSHROOM
    }

    /// <summary>
    /// State held in m_Mode. NONE is the top menu, EXCHANGE is the exchange panel, EXCHANGE_PIECE
    /// and EXCHANGE_MUSHROOM mean an exchange dialog is running, BUY is the purchase flow and
    /// EXCHANGE_SHOP is the exchange shop. Click handlers compare against it so a flow only starts
    /// from its own screen.
    /// </summary>
    public enum MODE
    {
        NONE,
        BUY,
        EXCHANGE,
        EXCHANGE_PIECE,
        EXCHANGE_MUSHROOM,
		EXCHANGE_SHOP
    }

    [SerializeField]
    private MenuYesNoWindow m_YesNoWindow = null;
    /// <summary>
    /// Creates the window lazily from the resource loaded in Start and parents it under this
    /// object's parent. Later calls reuse the cached instance, and a failed creation returns null.
    /// </summary>
    public MenuYesNoWindow YesNoWindow
    {
        get
        {
            if (m_YesNoWindow != null)
            {
                return m_YesNoWindow;
            }

            GameObject obj = MenuResourceManager.CreateGameObject("YesNoWindow");
            if (obj == null)
            {
                return null;
            }

            m_YesNoWindow = obj.GetComponent<MenuYesNoWindow>();
            m_YesNoWindow.transform.parent = transform.parent;

            return m_YesNoWindow;
        }
    }

    [SerializeField]
    private MenuTouchWaitWindow m_TouchWaitWindow = null;
    /// <summary>
    /// Same lazy creation and caching as YesNoWindow, applied to the touch-to-continue message
    /// window.
    /// </summary>
    public MenuTouchWaitWindow TouchWaitWindow
    {
        get
        {
            if (m_TouchWaitWindow != null)
            {
                return m_TouchWaitWindow;
            }

            GameObject obj = MenuResourceManager.CreateGameObject("TouchWaitWindow");
            if (obj == null)
            {
                return null;
            }

            m_TouchWaitWindow = obj.GetComponent<MenuTouchWaitWindow>();
            m_TouchWaitWindow.transform.parent = transform.parent;

            return m_TouchWaitWindow;
        }
    }

    /// <summary>
    /// Runs the panel slides and the exchange shop flow; it advances only when Update calls
    /// MoveNext, once per frame.
    /// </summary>
    private Coroutiner m_coroutiner = new Coroutiner();

    [SerializeField] public FairyShopProperty       m_FairyShop = null;
    [SerializeField] public FairyShopMain           m_FairyShopMain = null;

    [SerializeField] public GameObject              m_TopNode = null;
    [SerializeField] public GameObject              m_MainNode = null;

    [SerializeField] public UILabel                  m_FairyCoinNumLabel = null;

    [SerializeField] public GameObject              m_ExchangeNode = null;              //Exchange幕(アイテム→妖精コイン両替用)
    [SerializeField] public FairyShopMenuNumSelect  m_NumSelect = null;
    [SerializeField] public FairyShopCheck          m_FairyShopCheck = null;

    //String
    [SerializeField] public UILabel m_FairyPieceTitleLabel = null;
    [SerializeField] public UILabel m_FairyPieceNumLabel = null;
    [SerializeField] public UILabel m_FairyPieceMaxNumLabel = null;
    [SerializeField] public UILabel m_FairyMushroomTitleLabel = null;
    [SerializeField] public UILabel m_FairyMushroomNumLabel = null;
    [SerializeField] public UILabel m_FairyMushroomMaxNumLabel = null;
    [SerializeField] public UILabel m_PlatformWarningLabel = null;

    [SerializeField] public UIPanel                 m_FrontPanel = null;

    //Move
    private static readonly Vector3 PLATFORM_WARNING_TOUCH_WAIT_SIZE = new Vector3(600, 168, 0);
    /// <summary>
    /// Window sprite scale captured by ResetTouchWaitWindow, so that ReverseTouchWaitWindow can
    /// restore it after the platform warning has used the fixed PLATFORM_WARNING_TOUCH_WAIT_SIZE.
    /// </summary>
    [SerializeField] public Vector3 m_touchWaitSize = Vector3.zero;
    private static readonly Vector3 EXCHANGE_ICON_SIZE = new Vector3(150, 150, 1f);            //Exchange幕に移ったアイコンサイズ
    public Vector3 EXCHANGE_ITEM_ICON_POS = new Vector3(320, -568, 0);        //Exchange幕に移ったアイコンの表示場所

    /// <summary>
    /// Top-menu buttons that SetupItemControl locks or unlocks together.
    /// </summary>
    [SerializeField] public MenuCommonButton[] m_TopSelectButton = null;

    //ライセンス
    [SerializeField] public GameObject[] m_LicenseNode = null;

    //ステータス
    public MODE m_Mode = MODE.NONE;

    private const float NODE_POSX_OUTSIDE = 640.0f;             //ノード移動幅(画面外)
    private const float NODE_MOVE_TIME = 0.25f;

    private void Start()
    {
        // Preloads the two window resources the lazy properties instantiate; OnDestroy releases
        // them again.
        MenuResourceManager.LoadResource("YesNoWindow");
        MenuResourceManager.LoadResource("TouchWaitWindow");

        //見た目の更新
        UpdateInfo();
        // Starts the exchange panel off-screen to the right so ChangeModeExchange can slide it to
        // the centre.
        m_ExchangeNode.transform.localPosition = new Vector3(NODE_POSX_OUTSIDE, 0.0f);
    }

    private void OnDestroy()
    {
        MenuResourceManager.RemoveResource("YesNoWindow");
        MenuResourceManager.RemoveResource("TouchWaitWindow");
    }

    private void Update()
    {
        // Without this call, Move, the waits in ChangeModeTop and ChangeModeExchange, and
        // PlayExchangeShop would never progress.
        m_coroutiner.MoveNext();
    }
    
    /// <summary>
    /// PlatformWarningの表示用に値セット
    /// </summary>
    private void ResetTouchWaitWindow()
    {
        // Resets first so the captured scale is the window's default size rather than a size left
        // over from an earlier message.
        TouchWaitWindow.ResetParam();
        TouchWaitWindow.IsAutoResize = true;
        m_touchWaitSize = new Vector3(TouchWaitWindow.WinSpr.transform.localScale.x,
                                    TouchWaitWindow.WinSpr.transform.localScale.y,
                                    TouchWaitWindow.WinSpr.transform.localScale.z);
    }

    /// <summary>
    /// PlatformWarning以外がセットされていたら直す
    /// </summary>
    private void ReverseTouchWaitWindow()
    {
        TouchWaitWindow.WinSpr.transform.localScale = new Vector3(m_touchWaitSize.x,
                                                                  m_touchWaitSize.y,
                                                                  m_touchWaitSize.z);
    }

    /// <summary>
    /// Back steps from the exchange panel to the top menu, or from the top menu out of the fairy
    /// shop. In any other mode it does nothing.
    /// </summary>
    private void OnBackButtonClick()
    {
        if(m_Mode == MODE.EXCHANGE)
        {
            StartCoroutine(ChangeModeTop());
        }
        else if(m_Mode == MODE.NONE)
        {
            StartCoroutine(m_FairyShop.GetComponent<FairyShop>().EndFairyShop());
        }
    }

    private IEnumerator ChangeModeTop()
    {
        m_Mode = MODE.NONE;
        // Input stays disabled until the main panel has finished sliding back to the centre.
        GameManager.DisableUIControl();
        yield return null;

        // Both slides use NODE_MOVE_TIME, so only the main panel's id is polled.
        int id = m_coroutiner.Start(Move(m_MainNode, NODE_MOVE_TIME, Vector3.zero));
        m_coroutiner.Start(Move(m_ExchangeNode, NODE_MOVE_TIME, new Vector3(NODE_POSX_OUTSIDE, 0)));
        while (m_coroutiner.IsExist(id)) {
            yield return null;
        }

        GameManager.EnableUIControl();
    }

    private void OnExchangeButtonClick()
    {
        if(m_Mode != MODE.NONE) return;

        StartCoroutine(ChangeModeExchange());
    }

    private IEnumerator ChangeModeExchange()
    {
        m_Mode = MODE.EXCHANGE;
        GameManager.DisableUIControl();
        yield return null;

        // Mirror of ChangeModeTop: the main panel moves off to x -640 while the exchange panel
        // slides in to the centre.
        int id = m_coroutiner.Start(Move(m_MainNode, NODE_MOVE_TIME, new Vector3(-NODE_POSX_OUTSIDE, 0)));
        int id_exc = m_coroutiner.Start(Move(m_ExchangeNode, NODE_MOVE_TIME, Vector3.zero));

        while (m_coroutiner.IsExist(id)) {
            Debug.Log("-----  Main:" + m_coroutiner.IsExist(id) + "  Exc:" + m_coroutiner.IsExist(id_exc) + "  Count:" + m_coroutiner.Count);
            yield return null;
        }

        GameManager.EnableUIControl();
    }

    private void OnExchangePieceButtonClick()
    {
        // Acts only while the exchange panel is idle, which also stops a second dialog from
        // opening while one is running.
        if(m_Mode != MODE.EXCHANGE)     return;

        RunExchange(EXCHANGE_TYPE.PIECE);
    }

    private void OnExchangeMushroomClick()
    {
        if(m_Mode != MODE.EXCHANGE)     return;

        RunExchange(EXCHANGE_TYPE.MUSHROOM);
    }

    private void RunExchange(EXCHANGE_TYPE _exchangeType)
    {
        // Marks a dialog as running, so further exchange clicks are ignored until EndExchange sets
        // EXCHANGE again.
        m_Mode = (_exchangeType == EXCHANGE_TYPE.PIECE) ? MODE.EXCHANGE_PIECE : MODE.EXCHANGE_MUSHROOM;

        StartCoroutine(PlayExchange(_exchangeType));
    }

    private void EndExchange()
    {
        // Shows the selection node hidden at the start of PlayExchange and refreshes the counts,
        // since a successful exchange changes them.
        m_TopNode.SetActive(true);
        UpdateInfo();

        m_Mode = MODE.EXCHANGE;
    }

    /// <summary>
    /// Sets up the rates and limits for the chosen item, shows the number selector, then loops
    /// until the player confirms or cancels. Each pass checks coin room and stock, confirms any
    /// rounded-up cost and asks for final confirmation. On yes it sends the exchange request and,
    /// on success, plays the reward animation; a no returns to the selector.
    /// </summary>
    private IEnumerator PlayExchange(EXCHANGE_TYPE _exchangeType)
    {
        MenuNumSelect.NUM_SELECT_PARAM  param = new MenuNumSelect.NUM_SELECT_PARAM();

        uint            fromItemId      = 0;
        uint            toItemId        = 0;
        string          fromItemName    = string.Empty;
        string          toItemName      = string.Empty;
        int             fromStock       = 0;
        int             fromRate        = 1;        //何:何に交換するか決めるレート
        int             toRate          = 1;
        int             inputMax        = FAIRY_MUSHROOM_MAX_NUM;       //入力可能な最大数

        //交換タイプによる値の設定
        if(_exchangeType == EXCHANGE_TYPE.PIECE)
        {
            // Ten feathers per coin, in one-coin steps, with input capped at
            // FAIRY_MUSHROOM_MAX_NUM.
            fromItemId      = FAIRY_FEATHER_ITEM_ID;
            toItemId        = FAIRY_COIN_ITEM_ID;
            fromItemName    = FairyShop.GetFairyShopItemName(fromItemId);
            toItemName      = FairyShop.GetFairyShopItemName(toItemId);
            fromStock       = (int)PlayDataManager.InventoryStatus.GetItemNum(fromItemId);
            fromRate        = 10;
            toRate          = 1;
            inputMax        = FAIRY_MUSHROOM_MAX_NUM;

            //NumSelectウィンドウにあるプラスマイナス10ボタンを有効にする
            m_NumSelect.m_Minus10Button.gameObject.SetActive(true);
            m_NumSelect.m_Plus10Button.gameObject.SetActive(true);
        }
        else if(_exchangeType == EXCHANGE_TYPE.MUSHROOM)
        {
            // One mushroom per five coins, with input capped at 95 and stepped in fives.
            fromItemId = FAIRY_MUSHROOM_ITEM_ID;
            toItemId = FAIRY_COIN_ITEM_ID;
            fromItemName = FairyShop.GetFairyShopItemName(fromItemId);
            toItemName = FairyShop.GetFairyShopItemName(toItemId);
            fromStock = (int)PlayDataManager.InventoryStatus.GetItemNum(fromItemId);
            fromRate = 1;
            toRate = 5;
            inputMax = 95;

            //NumSelectウィンドウにあるプラスマイナス10ボタンを無効にする
            m_NumSelect.m_Minus10Button.gameObject.SetActive(false);
            m_NumSelect.m_Plus10Button.gameObject.SetActive(false);
        }

        // addableNum, taken from these values, is the coin room left below free_max. A full or
        // overfull balance makes it zero or negative, which the confirm branch reports as an
        // error.
        int     toStock         = PlayDataManager.PlayerData.FairyCoinInfo.free;
        int     toStockMax      = PlayDataManager.PlayerData.FairyCoinInfo.free_max;

        //妖精コインを沢山持っていると、FreeCoinが上限を超える事があるので気をつける
        int addableNum = toStockMax - toStock;

        //選択幕を隠す
        m_TopNode.SetActive(false);

        //操作可能な最大値を決める
        int max = addableNum;            //正しい最大値
        
        //交換できる数、交換する事で消費するアイテム数
        int exchangeableNum = fromStock;        
        // Coins the held stock can pay for, truncated. For example, 57 feathers at 10:1 give
        // 57*1/10 = 5, and 12 mushrooms at 1:5 give 12*5/1 = 60.
        if (fromRate != 0)
        {
            exchangeableNum = fromStock * toRate / fromRate;
        }

        if (max > exchangeableNum)
        {
            //所持可能スペースを持ってるアイテム数が超えていたら、限界を所持数にする
            max = exchangeableNum;
        }

        // Together the clamps give max = min(room, payable, input cap). With room 40 and 12
        // mushrooms, that is min(40, 60, 95) = 40.
        if (max > inputMax)
        {
            //所持アイテム数が最大入力数を超えてたら、限界を最大入力数にする
            max = inputMax;
        }

        //min > max の時，操作不能エラーがらみで{0,0}の場合など。
        int min = toRate;
        // For example, with room 3 in mushroom mode, max is 3 and min is lowered from 5 to 3.
        if( min > max )     min = max;

        //交換のためのUIを呼び出し
        param.m_Min = min;
        // The selector opens at the minimum and steps by toRate, so mushroom picks move in fives.
        // Stock feeds the stock label shown by FairyShopMenuNumSelect.SetNum.
        param.m_InitNum = min;
        param.m_Max = max;
        param.m_IncValue = toRate;
        param.Stock = fromStock;
        param.m_TitleText = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_exchange_title"), fromItemName);
        param.m_YesText = GameDataManager.SearchSystemTextString("fairy_shop_exchange_yes");
        param.m_NoText = GameDataManager.SearchSystemTextString("fairy_shop_exchange_no");
        m_NumSelect.m_WarningLabel.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_exchange_warning"), fromItemName, fromRate, toItemName, toRate);
        m_NumSelect.m_NeedTitleLabel.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_exchange_need"), fromItemName);
        // Passing the rates lets SetNum show the source-item cost while the player picks.
        m_NumSelect.FromRate = fromRate;
        m_NumSelect.ToRate = toRate;

        yield return StartCoroutine(m_NumSelect.Show(param));

        bool decide = false;
        do
        {
            // Result 0 leads to the checks and confirmations; any other result closes the selector
            // and ends the dialog.
            if (m_NumSelect.Result == 0)
            {
                // The selector is hidden while the error or confirmation windows are shown.
                m_NumSelect.gameObject.SetActive(false);

                // The checks run after the pick because the selector opens even when max is zero
                // or below. Each error message ends the dialog through EndExchange.
                if (addableNum <= 0)
                {
                    TouchWaitWindow.ResetParam();
                    TouchWaitWindow.IsUseDark = true;
                    TouchWaitWindow.IsAutoResize = true;
                    TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString("fairy_shop_exchange_error_full");
                    yield return StartCoroutine(TouchWaitWindow.Show());

                    EndExchange();

                    yield break;
                }

                // Stock below one rate unit cannot pay for any coin; for example, 7 feathers at
                // 10:1.
                if (fromStock < fromRate)
                {
                    TouchWaitWindow.ResetParam();
                    TouchWaitWindow.IsUseDark = true;
                    TouchWaitWindow.IsAutoResize = true;
                    TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString("fairy_shop_exchange_error_item");
                    yield return StartCoroutine(TouchWaitWindow.Show());

                    EndExchange();

                    yield break;
                }

                // Only a toRate above 1, as in the mushroom exchange, can leave a remainder.
                // Declining reopens the selector, and continue re-tests the loop condition, which
                // is still false, so the loop repeats.
                if (toRate > 1 && (m_NumSelect.ResultNum % toRate) != 0)
                {
                    //切り捨てられた場合
                    YesNoWindow.ResetParam();

                    // For example, picking 7 coins at 1:5 leaves remainder 2, so fraction is 5 - 2
                    // = 3.
                    int fraction = toRate - (m_NumSelect.ResultNum % toRate);   //計算結果から得た切り捨てられた数
                    YesNoWindow.WinText.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_exchange_question_fraction"), fraction);

                    yield return StartCoroutine(YesNoWindow.ShowWindow());

                    if (!YesNoWindow.Result)
                    {
                        yield return StartCoroutine(m_NumSelect.ReStart());
                        continue;
                    }
                }

                YesNoWindow.ResetParam();

                // The source cost rounds up to a whole rate unit. 7 coins at 1:5 cost 1*7/5 = 1,
                // plus 1 = 2 mushrooms; 3 coins at 10:1 cost 30 feathers.
                int fromNum = m_NumSelect.ResultNum;
                if (toRate != 0)
                {
                    //固定で決められた値から何が得られるか
                    fromNum = fromRate * m_NumSelect.ResultNum / toRate;
                    if (m_NumSelect.ResultNum % toRate != 0)
                    {
                        fromNum += fromRate;
                    }
                }
                YesNoWindow.WinText.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_exchange_question"), fromItemName, fromNum, toItemName, m_NumSelect.ResultNum);

                yield return StartCoroutine(YesNoWindow.ShowWindow());
                if (YesNoWindow.Result)
                {
                    //交換を実行
                    MenuNetBehaviour    op = new MenuNetBehaviour(this.gameObject);
                    // Requests fromNum source items in exchange for ResultNum coins, then polls
                    // each frame until the request is no longer busy.
                    op.Run(MenuGameDataUtil.ExchangeFairyCoin(fromItemId, (uint)fromNum, (uint)m_NumSelect.ResultNum));
                    while (op.CheckBusy())
                    {
                        yield return null;
                    }

                    //交換に成功していたら、成功の表示
                    if (!op.IsError())
                    {
                        //交換でProfile内のアイテム量（素材）は変動するので、合わせて最新情報を取って更新
                        UpdateInfo();

                        //SE再生
                        SoundUtil.PlaySE("se_fs_exchange_item_get", 1f, 0f, 0f);

                        //交換に成功した際のメッセージ表示
                        TouchWaitWindow.ResetParam();
                        TouchWaitWindow.IsAutoResize = true;
                        TouchWaitWindow.WinText.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_exchange_result"), toItemName, m_NumSelect.ResultNum);
                        yield return StartCoroutine(TouchWaitWindow.Show());
                        
                        //手に入ったアイコンを出現させる
                        //Preloadでもらったアイテムなので、手動で読み込む必要がある(Load & Unload)
                        MenuResourceManager.LoadResource("PrizeInBag");
                        // Waits until PrizeInBag has loaded before it is instantiated below; the
                        // resource is removed again once the animation ends.
                        while (!MenuResourceManager.IsLoadedResource("PrizeInBag")) {
                            yield return null;
                        }

                        // The icon texture is polled until it leaves Loading, then used to build
                        // the sprite on the front panel; it is unloaded after the animation.
                        TexMergeCtx ctx = IconManager.LoadRequestTextureFromItem(toItemId);                 //アイテムのアイコンを読み込む
                        while (ctx.status == TextureMergeSystem.Status.Loading)     yield return null;
                        
                        UISprite iconSprite = IconManager.CreateRequestNGUIObject(ctx, "ExchangeItem", m_FrontPanel.transform.gameObject, Vector3.zero, false);

                        //アイコンの配置場所，サイズ変更
                        iconSprite.transform.localPosition = EXCHANGE_ITEM_ICON_POS;
                        // Starts at near-zero scale before the popup coroutine, which is given
                        // EXCHANGE_ICON_SIZE.
                        iconSprite.transform.localScale = 0.001f * Vector3.one;

                        //ポップアップ表示
                        yield return StartCoroutine(MenuUtil.PopupItem_Coroutine(iconSprite.gameObject, EXCHANGE_ICON_SIZE));

                        //アニメーションでアイテムをしまう
                        GameObject orgPrizeInBag = MenuResourceManager.CreateGameObject("PrizeInBag");
                        // If the bag has a camera, its depth is set to PRIZE_IN_BAG_DEPTH before
                        // the storing animation plays.
                        PrizeInBag prizeInBag = orgPrizeInBag.GetComponent<PrizeInBag>();
                        Camera cam = prizeInBag.GetComponentInChildren<Camera>();
                        if (cam)
                        {
                            cam.depth = PRIZE_IN_BAG_DEPTH;

                        }

                        //バッグに格納するアニメーション
                        yield return StartCoroutine(prizeInBag.PlayStoringItemSprite(gameObject.transform.root, iconSprite, false));

                        //生成したアイコンの破棄
                        GameObject.Destroy(iconSprite.gameObject);

                        //交換アイテムのアイコン開放
                        IconManager.UnloadRequestTexture(toItemId);

                        //PrizeInBagを開放中に挟むので，フラグを下げておく
                        MenuResourceManager.RemoveResource("PrizeInBag");

                        //上で色々部屋に入れたので情報を更新しておく
                        MenuMainStatus.UpdateMainStatusMenu(false);
                    }

                    // Reached whether or not the request failed, so an error also ends the dialog
                    // without a retry.
                    decide = true;
                }
                else
                {
                    // Declining the final confirmation reopens the selector for another pick.
                    yield return StartCoroutine(m_NumSelect.ReStart());
                }
            }
            else
            {
                // Closing here skips every check and request.
                yield return StartCoroutine(m_NumSelect.Hide());
                decide = true;
            }
        } while (!decide);

        EndExchange();

        yield break;
    }

    /// <summary>
    /// Refreshes the top-screen labels from current player data. Coin, feather and mushroom counts
    /// are clamped for display only, leaving the inventory unchanged. Whether feathers have reached
    /// their cap is passed to SetNumFontColor, and the check panel and license nodes are updated
    /// too.
    /// </summary>
    private void UpdateInfo()
    {
        m_FairyShopCheck.UpdateCheckInfo();

        int FairyCoinNum = PlayDataManager.PlayerData.FairyCoinNum;
        if(FairyCoinNum > 999999)     FairyCoinNum = 999999;    //カンスト度 999,999
        m_FairyCoinNumLabel.text = FairyCoinNum.ToString();

        uint    FeatherNum      = PlayDataManager.InventoryStatus.GetItemNum(FAIRY_FEATHER_ITEM_ID);  //[Inv]妖精の羽根数
        uint    FeatherMax      = MenuUtil.GetItemStackGroup(FAIRY_FEATHER_ITEM_ID);                  //羽根のStackGroupは最大値は9999）
        if (FeatherNum > FeatherMax) FeatherNum = FeatherMax;       //あるだけをもらう仕様に変更のため、FeatherNumはmax値で打ち止め

        m_FairyPieceNumLabel.text       = FeatherNum.ToString();
        m_FairyPieceMaxNumLabel.text    = "/" + FeatherMax.ToString();

        //所持数表示の色を切り替え
        MenuUtil.SetNumFontColor(m_FairyPieceNumLabel, FeatherNum >= FeatherMax);

        uint    MushroomNum     = PlayDataManager.InventoryStatus.GetItemNum(FAIRY_MUSHROOM_ITEM_ID);  //[Inv]妖精のきのこ数
        uint    MushroomMax     = FAIRY_MUSHROOM_MAX_NUM;
        
        if (MushroomNum > MushroomMax) MushroomNum = MushroomMax;

        
        m_FairyMushroomNumLabel.text = MushroomNum.ToString();
        m_FairyMushroomMaxNumLabel.text = "/" + MushroomMax.ToString();

        //アイテム名をSetする（交換場所の説明用ラベル2つの上にあるアイテム名のみのもの）
        m_FairyPieceTitleLabel.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_exchange_title"), FairyShop.GetFairyShopItemName(FAIRY_FEATHER_ITEM_ID));
        m_FairyMushroomTitleLabel.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_exchange_title"), FairyShop.GetFairyShopItemName(FAIRY_MUSHROOM_ITEM_ID));

		//プレゴ警告メッセージ
		m_PlatformWarningLabel.text = FairyShopMain.GetPlatformWarningText();

        // Keeps the license display in step with the status card on every refresh.
        UpdateLicense();
    }

    #region BUY(SHOP)

    private void OnBuyItemButtonClick()
    {
        RunBuy();
    }

    private void RunBuy()
    {
        m_Mode = MODE.BUY;
        StartCoroutine(PlayBuy());
    }

    /// <summary>
    /// Shows the platform warning in the touch window at the fixed warning size, restores the saved
    /// size, fades out and hands control to FairyShopMain. The top screen stays hidden until EndBuy
    /// runs.
    /// </summary>
    private IEnumerator PlayBuy()
    {
        m_TopNode.SetActive(false);

        // Saves the default window scale before it is overridden below.
        ResetTouchWaitWindow();
        TouchWaitWindow.IsAutoResize = true;
        TouchWaitWindow.WinText.text = FairyShopMain.GetPlatformWarningText();
        TouchWaitWindow.WinSpr.transform.localScale = PLATFORM_WARNING_TOUCH_WAIT_SIZE;
        yield return StartCoroutine(TouchWaitWindow.Show());

        ReverseTouchWaitWindow();

        //　暗くする
        MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Top);
        // Begin is called only after the fade-out has completed.
        while (!MenuFade.IsFadeOut())
        {
            yield return null;
        }

        m_FairyShopCheck.gameObject.SetActive(false);

        //購入画面へ
        m_FairyShopMain.Begin();
    }

    /// <summary>
    /// Restores the top screen after a purchase: it re-enables this object, the top node and the
    /// check panel hidden by PlayBuy, then refreshes the counts and returns to NONE.
    /// </summary>
    public void EndBuy()
    {
        gameObject.SetActive(true);
        m_TopNode.SetActive(true);
        m_FairyShopCheck.gameObject.SetActive(true);
        UpdateInfo();

        m_Mode = MODE.NONE;
    }

    #endregion

    #region CONTROLL

    //ボタンが押された時に何かポインティングして表示
    private void OnErrorTopSelectButtonClick(GameObject _obj)
    {
        // Feedback for a locked top button; the talk lock message appears only when a talk event
        // is running.
        SoundUtil.PlaySE("se_sys_error", 1f, 0f, 0f);

        if (PlayDataManager.IsRunningTalkEventFlg)
        {
            GameManager.ShowTalkLockMessage(null, null);
            return;
        }
    }

    /// <summary>
    /// ボタン無効化
    /// </summary>
    public void SetupItemControl(bool _enable)
    {
        // A null button array is a no-op; otherwise every button gets the same lock state and
        // error callback.
        if (m_TopSelectButton == null)
        {
            return;
        }
        for (int i = 0; i < m_TopSelectButton.Length; ++i)
        {
            MenuUtil.ButtonActionLock(m_TopSelectButton[i], _enable, OnErrorTopSelectButtonClick);
        }
    }

    /// <summary>
    /// Shows only the license node for the current status card, at index StatusCard - 1 clamped at
    /// 0. For example, StatusCard 3 activates node 2, StatusCard 0 or 1 activates node 0, and an
    /// index past the array hides all nodes.
    /// </summary>
    public void UpdateLicense()
    {
        int len = PlayDataManager.PlayerData.StatusCard - 1;
        if (len < 0) len = 0;

        if (len < m_LicenseNode.Length)
        {
            for (int i = 0; i < m_LicenseNode.Length; ++i)
            {
                m_LicenseNode[i].gameObject.SetActive(i == len ? true : false);
            }
        }
        else
        {
            for (int i = 0; i < m_LicenseNode.Length; ++i)
            {
                m_LicenseNode[i].gameObject.SetActive(false);
            }
        }
    }

    //アップグレード時のライセンス押下
    public void OnLicenseButtonClick()
    {
        // A card of 1 or below has no earlier level to show; otherwise the upgrade window goes
        // from StatusCard - 1 to StatusCard.
        if (PlayDataManager.PlayerData.StatusCard <= 1) return;
        
        //SEを再生する → ウィンドウを出す
        SoundUtil.PlaySE("se_fs_status_card", 1f, 0f, 0f);

        GameManager.ShowUpgradeStatusCard(PlayDataManager.PlayerData.StatusCard-1, PlayDataManager.PlayerData.StatusCard);
        return;
    }
    #endregion

	#region SHOP_EXCHANGE
	/// <summary>
	/// The exchange shop opens only from the top menu.
	/// </summary>
	private void OnExchangeShopButtonClick()
	{
		if(MODE.NONE != m_Mode) return;

		RunExchangeShop();
	}

	private void RunExchangeShop()
	{
		m_Mode = MODE.EXCHANGE_SHOP;
		// Runs on m_coroutiner rather than StartCoroutine, so Update advances it.
		m_coroutiner.Start(PlayExchangeShop());
	}
	
	private void EndExchangeShop()
	{
		UpdateInfo();

		m_Mode = MODE.NONE;
	}

	/// <summary>
	/// Fades the fairy shop out, runs a ShopScript in buy mode on the coin exchange shop until it
	/// stops being busy, then destroys it. It then refreshes the info and fades back in. UI input
	/// stays disabled throughout and is re-enabled only after the fade-in.
	/// </summary>
	private IEnumerator PlayExchangeShop()
	{
		GameManager.DisableUIControl();

		// お店のフェードアウト
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}

		// お店の準備が出来次第開始する
		GameObject		shopGameObject		= new GameObject("Shop");
		m_exshop_script = shopGameObject.AddComponent<ShopScript>();
		// The shop script runs on its own new GameObject and is given this object's root.
		m_exshop_script.Run(ShopScript.SHOP_MODE.BUY, FAIRY_COIN_EXCHANGE_SHOP_ID, gameObject.transform.root.gameObject);
		while (m_exshop_script.IsBusy)
		{
			yield return null;
		}
		
		GameManager.DisableUIControl();
		
		// お店の削除
		GameObject.Destroy(shopGameObject);
		m_exshop_script		= null;
		
		// Waits one frame, since Unity applies Destroy at the end of the frame, before refreshing
		// and fading in.
		yield return null;
		
		EndExchangeShop();

		// フェードイン
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}
		
		GameManager.EnableUIControl();
	}
	#endregion

    /// <summary>
    /// Tweens _target's localPosition from its current value to _dest over _time through
    /// Common.Math.LerpDec, as a child of m_coroutiner. A null target ends at once.
    /// </summary>
    private IEnumerator Move(GameObject _target, float _time, Vector3 _dest)
    {
        if (_target == null)    yield break;

        // Start is captured once, so the tween begins from wherever the node sits at the moment of
        // the call.
        Vector3 start = _target.transform.localPosition;
        System.Action<object, float> dlg_update = (obj, val) => {
            var go = obj as GameObject;
            go.transform.localPosition = Common.Math.LerpDec(start, _dest, val);
        };

        yield return m_coroutiner.StartChild(Common.Enumerator.TimeAnimation(dlg_update, _target, _time), null);
    }

}
