/*
 * Runs the town top screen of a Unity UI menu. Start waits for scene loading, creates the status,
 * touch-wait and bug overlays, picks the town BGM and syncs bar reward data. SceneStart then
 * builds the town (atlases, background, one button per non-sub spot) and plays either the full
 * entrance or an instant one that clicks a preset spot. Spot clicks go through OnButtonClick to a
 * facility sub-menu via GoPlace or TopFadeOut, and TopFadeIn or SeqBackFromPlace bring the top
 * back. Update mirrors SpotType into the player's menu state, steps m_coroutiner and drives auto
 * travel to AutoDestPoint through SeqAutoGoTop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Receives button messages by name (OnButtonClick, OnChangeMenu, OnBackButtonClick, OnTweenComp),
/// so renaming those methods silently breaks the wiring set up in Start and CreateIcon. Most scene
/// references come from serialized fields and are used without null checks (m_drag, m_throw,
/// m_Heal, m_LotLoader, m_SprOutSideBalloon), so they must be assigned in the scene.
/// </summary>
public class Town3Script : MenuManagerBase {


    /// <summary>
    /// ボタン名(アドベンチャーへ戻る).
    /// </summary>
    private const string NAME_BUTTON_GO_ADV = "Back";


    /// <summary>
    /// ボタン名.
    /// </summary>
    private const string NAME_BUTTON = "Button_Spot";


    /// <summary>
    /// ボタン名.
    /// </summary>
    private const string NAME_BUTTON_OFFSET = "ButtonOffset";


    /// <summary>
    /// コメント名.
    /// </summary>
    private const string NAME_COMMENT = "Comment";


    /// <summary>
    /// 名前名.
    /// </summary>
    private const string NAME_NAME = "Name";


    /// <summary>
    /// 名前.
    /// </summary>
    private const string NAME_PLATE_NULL = "NamePlateNull";


    /// <summary>
    /// 名前.
    /// </summary>
    private const string NAME_PLATE = "NamePlate";


    /// <summary>
    /// ロック名.
    /// </summary>
    private const string NAME_LOCK = "PlaceLock";


    /// <summary>
    /// スタート時の町.
    /// </summary>
    [SerializeField]
    private GameObject m_StartTown;


    /// <summary>
    /// スキップ用フォント.
    /// </summary>
    [SerializeField]
    private UIFont m_SkipStdFont;


    /// <summary>
    /// タウンフォント.
    /// </summary>
    [SerializeField]
    private UIFont m_KafuTechnoStdFont;


    /// <summary>
    /// タウンのルート.
    /// </summary>
    [SerializeField]
    private GameObject m_TownRoot;


    /// <summary>
    /// 背景ルート.
    /// </summary>
    [SerializeField]
    private GameObject m_BgRoot;


    /// <summary>
    /// パーツルート.
    /// </summary>
    [SerializeField]
    private GameObject m_PartsRoot;


    /// <summary>
    /// 共通アトラス.
    /// </summary>
    [SerializeField]
    private UIAtlas m_CommonAtlas;


    /// <summary>
    /// アイコンTweenPosition.
    /// </summary>
    [SerializeField]
    private TweenPosition m_TweenIcon1;


    /// <summary>
    /// アイコンTweenPosition.
    /// </summary>
    [SerializeField]
    private TweenPosition m_TweenIcon2;


    /// <summary>
    /// アイコンTweenScale.
    /// </summary>
    [SerializeField]
    private TweenScale m_TweenPopup;


    /// <summary>
    /// プラザプロパティ.
    /// </summary>
    [SerializeField]
    private TownPlazaProperty m_PlazaProp;


    /// <summary>
    /// プラザ.
    /// </summary>
    [SerializeField]
    private TownPlaza m_Plaza;


    /// <summary>
    /// バー.
    /// </summary>
    [SerializeField]
    private TownBarLoader m_BarLoader;


    /// <summary>
    /// 回復.
    /// </summary>
    [SerializeField]
    private Town3Heal m_Heal;


    /// <summary>
    /// ショップ.
    /// </summary>
    [SerializeField]
    private TownShop m_Shop;


    /// <summary>
    /// ロットローダー.
    /// </summary>
    [SerializeField]
    private TownLotLoader m_LotLoader;


    /// <summary>
    /// 施設 (カメレース・グルタン・オークション・レアメタル・プレゼント).
    /// </summary>
    [SerializeField]
    private TownInstitution m_Institution;


    /// <summary>
    /// サイド矢印.
    /// </summary>
    [SerializeField]
    private MenuCommonSideArrow m_SideArrow;


    /// <summary>
    /// 戻る矢印.
    /// </summary>
    [SerializeField]
    private TweenAlphaChild m_LeftArrow;


    /// <summary>
    /// 矢印.
    /// </summary>
    [SerializeField]
    private TweenAlphaChild m_RightArrow;


    /// <summary>
    /// TownBanner.
    /// </summary>
    [SerializeField]
    private TownBanner m_TownBanner;


    /// <summary>
    /// 町の外の目的地バルーン.
    /// </summary>
    [SerializeField]
    private UISprite m_SprOutSideBalloon;


    /// <summary>
    /// パーツのNull.
    /// </summary>
    [SerializeField]
    private GameObject m_PartsNull;


    /// <summary>
    /// 背景のNull.
    /// </summary>
    [SerializeField]
    private GameObject m_BgNull;


    /// <summary>
    /// 虫クラス.
    /// </summary>
    private MenuBug m_bug;


    /// <summary>
    /// タッチ待機ウィンドウ.
    /// </summary>
    private MenuTouchWaitWindow m_touch_wait;


    /// <summary>
    /// 背景アトラス.
    /// </summary>
    private UIAtlas m_bg_atlas;


    /// <summary>
    /// パーツアトラス.
    /// </summary>
    private UIAtlas m_parts_atlas;


    /// <summary>
    /// アイコンの辞書.
    /// </summary>
    private Dictionary<string, Icon> m_icon_table = new Dictionary<string, Icon>();


    /// <summary>
    /// アイコンのテーブル.
    /// </summary>
    private GameObject[] m_icon_list;


    /// <summary>
    /// 場所情報.
    /// </summary>
    private MenuLayoutParts.PlaceInfo m_place_info;


    /// <summary>
    /// 開始フラグ.
    /// </summary>
    private bool m_is_started = false;


    /// <summary>
    /// タウンID.
    /// </summary>
    private uint m_town_id = 1010100;


    /// <summary>
    /// タウン情報.
    /// </summary>
    private GDSTownConfig.Town m_town_info;


    /// <summary>
    /// 背景オブジェクト.
    /// </summary>
    private GameObject m_bg_obj;


    /// <summary>
    /// ドラッグ.
    /// </summary>
    private MenuDrag m_drag;


    /// <summary>
    /// ドラッグ出来るか.
    /// </summary>
    private bool m_drag_is_enable;


    /// <summary>
    /// ThrowContents.
    /// </summary>
    private MenuThrowContents m_throw;


    /// <summary>
    /// Coroutines started through this object advance only when Update calls MoveNext, so they
    /// pause whenever this component is disabled or inactive, unlike the StartCoroutine calls
    /// elsewhere. GoPlace, TopFadeOut, TopFadeIn, SeqBackFromPlace and GoAdventure all run here,
    /// and StartChild / StartWaitForSeconds are awaited from inside them.
    /// </summary>
    private Coroutiner m_coroutiner = new Coroutiner();


    /// <summary>
    /// 現在のサブメニュー.
    /// </summary>
    private GameObject m_cur_sub_menu;


    /// <summary>
    /// タウンイン完了フラグ.
    /// </summary>
    private bool m_is_town_in;


    /// <summary>
    /// 目的地への自動移動中フラグ.
    /// </summary>
    private bool m_is_auto_moving;


    /// <summary>
    /// クリックシミュレート中フラグ.
    /// </summary>
    private bool m_is_simulation;


    /// <summary>
    /// 開始時の施設情報
    /// </summary>
    private GDSTownConfig.SPOT_TYPE m_spot_type = GDSTownConfig.SPOT_TYPE.NONE;


    /// <summary>
    /// タウン起動フラグ.
    /// </summary>
    public static bool IsDelayBGM {
        // One-shot request read in Start: if the town BGM is already playing it is just cleared;
        // otherwise, after the BGM is (maybe) started, it pauses the BGM immediately and is then
        // cleared. Being static, it carries over between town instances until Start consumes it.
        set;
        get;
    }
    /// <summary>
    /// One-shot request read in Start: when true and the town BGM is not already playing,
    /// SoundManager.Play is skipped. Start resets it to false in that branch, so it affects only
    /// the next town entry that reaches it.
    /// </summary>
    public static bool IsNotPlayBGM {
        set;
        get;
    }

    /// <summary>
    /// タウンID.
    /// </summary>
    public uint TownID {
        // Defaults to 1010100 and is read by Start and BuildTown through SearchTown, so a
        // different town must be set before Start runs. The trial-mode gates in OnButtonClick
        // compare against the same 1010100 value.
        get {
            return m_town_id;
        }
        set {
            m_town_id = value;
        }
    }


    /// <summary>
    /// 施設ID.
    /// </summary>
    public GDSTownConfig.SPOT_TYPE SpotType {
        // NONE means the town top is showing; any other value means a facility is open. Update
        // derives CurMenuState from it every frame, and a non-NONE value present when SceneStart
        // runs makes the scene open directly into that facility.
        get {
            return m_spot_type;
        }
        set {
            m_spot_type = value;
        }
    }

    /// <summary>
    /// Becomes true only at the end of Start, after the bar reward sync. SceneStart does nothing
    /// while it is false, and OnEnable / OnDisable skip banner toggling until then.
    /// </summary>
    public bool IsStarted
    {
        get {
            return m_is_started;
        }
    }

    /// <summary>
    /// Awake.
    /// </summary>
    private void Awake() {
        // イベント情報の登録.
        MenuEventManager.PushInfo(this);

        //  ゲーム画面タイプを登録(タブバーのスワイプと競合のため、シーン移行が完了するまでブロック).
        MenuLayerManager.PushScene(MenuLayerManager.SceneType.Town);
    }


    /// <summary>
    /// Invoked when a newly created Behaviour is enabled.
    /// </summary>
    private IEnumerator Start() {
        // Replaces whatever the inspector put in m_Plaza with the main component of m_PlazaProp,
        // so m_PlazaProp is the reference that actually decides which plaza is used.
        m_Plaza = m_PlazaProp.GetMainComponent<TownPlaza>();
        // When a SceneLauncher exists, setup is held back frame by frame until it reports
        // IsLoaded; without one, setup continues at once.
        SceneLauncher launcher = FindObjectOfType(typeof(SceneLauncher)) as SceneLauncher;
        if(launcher != null) {
            while( !launcher.IsLoaded ) {
                yield return null;
            }
        }
        MenuBoost.SetPreset(MenuBoost.Preset.Town);

        // Creates the main status menu only once per run; later town entries re-enable the
        // existing instance instead of spawning a second one.
        if( !MenuMainStatus.IsExistInstance) {
            MenuResourceManager.CreateGameObject("MainStatus");
        }else{
            MenuMainStatus.EnableMenu();
        }

        // タッチ待機ウィンドウ作成
        m_touch_wait = MenuResourceManager.CreateGameObject("TouchWaitWindow").GetComponent<MenuTouchWaitWindow>();
        // Parented beside this object rather than under it, so the window's lifetime follows the
        // shared parent instead of this component.
        m_touch_wait.transform.parent = transform.parent;

        // 虫更新
        m_bug = MenuResourceManager.CreateGameObject("MenuBug").GetComponent<MenuBug>();
        m_bug.transform.parent = transform.parent;
        // Registers the bug menu's icon info and enables all of its menus before the back-button
        // wiring below.
        m_bug.PushIconInfo();
        m_bug.EnableSetting = MenuBug.EnableMenu.All;

        // The bug menu's back button reaches OnBackButtonClick by message name on this GameObject,
        // so the method name and that string must stay equal.
        m_bug.BackEventObjReceiver = gameObject;
        m_bug.BackEventName        = "OnBackButtonClick";

        // Chooses the back-button sound now that m_bug exists; ChangeBackSE returns early while
        // m_bug is null.
        ChangeBackSE();

        

        // Hides the field's main map, if one is loaded, while the town is shown.
        if(MapManager.GetMainMap() != null) {
            MapManager.GetMainMap().SetActive(false);
        }


        // 情報取得.
        m_town_info = GameDataManager.TownConfig.SearchTown(m_town_id);


        // If the current BGM is already the town track and playing, it is left untouched.
        // Otherwise the town BGM starts unless IsNotPlayBGM asks to skip it, and IsDelayBGM then
        // pauses it at once. Example: coming from the field with IsDelayBGM true, the track is
        // started and immediately paused, and both flags end false.
        SoundData snd_dat = SoundManager.GetBGM();
        int bgm_id = GameDataManager.SoundData.SearchBGMID ("bgm_town");

        if (snd_dat != null && snd_dat.GetSoundID () == bgm_id && snd_dat.IsPlaying ()) {
            IsDelayBGM = false;
        } else {
            if(!IsNotPlayBGM) {
                SoundManager.Play (SND_TYP.BGM, bgm_id);
            }
            IsNotPlayBGM = false;
            if (IsDelayBGM) {
                        SoundManager.PauseBGM (true, 0.0f);
                IsDelayBGM = false;
            }
        }

        //  バー情報を同期取得(※レスポンスの遅さで酒場のスタッフ名称が表示できんかった).
        Debug.Log("*** Update BarReward");
        // Start blocks here until the bar reward data arrives, so m_is_started, and therefore
        // SceneStart, comes only after the bar staff names can be shown.
        yield return StartCoroutine (MenuGameDataUtil.UpdateBarReward());




            // タウンの開始.
            m_is_started = true;

            // src/GnLogin.csの最後にタウンのパーツロードが入る為
            // ただし戦闘直後に呼ばれる時はここで作る
            if(GameObject.FindObjectOfType(typeof(SceneState_MainScene)) == null) {
                // When a SceneState_MainScene exists, SceneStart is not run here and instead
                // starts through the public SceneSetup.
                StartCoroutine(SceneStart ());
            }
    }


    /// <summary>
    /// Update.
    /// </summary>
    void Update() {
        // The expected state is TOWN_TOP + 1 + (int)SpotType, the same formula used for icons and
        // ChangePlace. Example: if SpotType's integer value is 3, the expected state is TOWN_TOP +
        // 4.
        GDDPlayerData.MENU_STATE state = PlayDataManager.PlayerData.CurMenuState;
        GDDPlayerData.MENU_STATE place_state =
            (GDDPlayerData.MENU_STATE)( GDDPlayerData.MENU_STATE.TOWN_TOP + 1 + (int)SpotType );

        // Writes the state only when it differs, so the bug menu's button name is refreshed once
        // per change rather than every frame.
        if(state != place_state) {
            PlayDataManager.PlayerData.CurMenuState = (GDDPlayerData.MENU_STATE)( GDDPlayerData.MENU_STATE.TOWN_TOP + 1 + (int)SpotType );
            if(m_bug != null) {
                m_bug.UpdateButtonName();
            }
            // The state was just set to TOWN_TOP + 1 + SpotType, so this holds only when
            // (int)SpotType is -1, which is when the back sound is re-chosen here.
            if(PlayDataManager.PlayerData.CurMenuState == GDDPlayerData.MENU_STATE.TOWN_TOP ) {
                ChangeBackSE();
            }
        }

        // 目的地が設定されていたら自動で移動する
        if( PlayDataManager.PlayerData.AutoDestPoint != 0 &&
            m_is_town_in &&
            !MenuFade.IsPlaying() &&
            !m_bug.IsRunningBusy ) {

            // Auto travel waits until the town entrance has finished, no fade is playing and the
            // bug menu is not busy. A destination inside this town (same map base ID) moves
            // between spots; any other destination leaves for the field.
            uint spot_id = PlayDataManager.PlayerData.AutoDestPoint;
            if(GDSMapConfig.GetMapBaseID(spot_id) == TownID ) {
                AutoGoSpotChange(spot_id);
            }else{
                AutoGoAdventure();
            }
        }

        // Steps every coroutine started on m_coroutiner by one frame; this is the only place they
        // advance.
        m_coroutiner.MoveNext();
    }


    /// <summary>
    /// Late Update.
    /// タウンの位置を移動.
    /// </summary>
    void LateUpdate() {
        // Background scrolling needs the background, the drag component and town data, and applies
        // only to towns wider than one page.
        if(m_bg_obj == null || m_drag == null) {
            return;
        }
        if(m_town_info == null) {
            return;
        }
        if(m_town_info.page_num <= 1) {
            return;
        }

        // The background's x is the drag amount times how much wider it is than the screen.
        // Example: with a 640-wide screen and page_num 3 the background is 1920 wide, so a drag of
        // -0.5 places it at x = -640.
        float move = m_drag.NowMove.x;
        Vector3 adjust = Vector3.zero;

        adjust.x  = move * 
                   ( m_bg_obj.transform.localScale.x - Common.UI.ScreenSize.x );
        m_bg_obj.transform.localPosition = adjust;
    }


    /// <summary>
    /// Raises the enable event.
    /// </summary>
    void OnEnable() {
        // Before Start finishes, and while the plaza or bar screen is active, re-enabling this
        // object leaves the banner alone, since those screens manage it.
        if(!m_is_started) {
            return;
        }
        if(m_Plaza && m_Plaza.gameObject.activeSelf) {
            return;
        }
        if(m_BarLoader && m_BarLoader.gameObject.activeSelf) {
            return;
        }
        Banner.SetActive(true);
        print("OnEnable");
    }

    /// <summary>
    /// Hides the banner when this object is disabled, but only once the town has started.
    /// </summary>
    void OnDisable() {
        if(!m_is_started) {
            return;
        }
        Banner.SetActive(false);
        print("OnDisable");
    }

    /// <summary>
    /// アトラス解放
    /// </summary>
    void OnDestroy() {
        {
            // Menuのシーンから抜けたらスプライトのアトラスを切っておく
            // ※AssetLoader.UnloadUnUsedAssetsNoLoadingが解放判定に使う
            UISprite s = m_bg_obj != null ? m_bg_obj.GetComponent<UISprite>() : null;
            // Detaching the atlas and material from the background sprite lets
            // UnloadUnUsedAssetsNoLoading treat the background atlas as unused.
            if (s != null) {
                s.atlas = null;
                s.material = null;
            }
            
            AssetLoader.UnloadUnUsedAssetsNoLoading();
        }

        // Undoes the PushScene and PushInfo made in Awake, in the reverse order.
        MenuLayerManager.PopScene();

        // イベント情報の削除.
        MenuEventManager.PopInfo();
    }


    /// <summary>
    /// タウンをビルドする.
    /// </summary>
    private IEnumerator BuildTown() {

        // 情報取得.
        m_town_info = GameDataManager.TownConfig.SearchTown(m_town_id);

        // Without town data or a map base entry the build stops early, leaving m_icon_list null,
        // which SceneStart's later steps and TownIn iterate.
        if(m_town_info == null) {
            yield break;
        }
        GDSMapConfig map_config = GameDataManager.MapConfig;
        GDSMapConfig.MapBase map_base = map_config.SearchMapBase(m_town_id);
        if(map_base == null) {
            yield break;
        }

        // Names the banner plate NAME_PLATE and carries the town's banner sprite name and display
        // name, which both banner setups later read through m_place_info.
        m_place_info =
            new MenuLayoutParts.PlaceInfo(NAME_PLATE,
                                          5.0f, -45.0f,
                                          29.0f, -151.0f,
                                          map_config.GetBannerName(map_base),
                                          map_base.GetName());

        // ロードリクエスト
        int handle_bg_atlas = AssetLoader.LoadRequest (map_config.GetAtlasPath(map_base, ".atlas"),
                                                       null,
                                                       10);
        // ロード待ち
        while (!AssetLoader.IsDone (handle_bg_atlas)) {
            // Polls once per frame until the background atlas is loaded, then takes its UIAtlas
            // before releasing the handle exactly once.
            yield return null;
        }
        // ロード完了時
        {
            GameObject atlas = AssetLoader.GetAsset<GameObject> (handle_bg_atlas);
            m_bg_atlas = atlas.GetComponent<UIAtlas> ();
        }
        // ハンドル初期化（ロード完了時を判定するたびにdeleteしてたらハンドルの多重初期化が起こって危ない）
        AssetLoader.Delete (handle_bg_atlas);

        // The parts atlas is loaded the same way; it supplies the spot button sprites and the town
        // banner, and is passed on to the plaza builders.
        int handle_parts_atlas = AssetLoader.LoadRequest (map_config.GetAtlasPath(map_base, "Parts"),
                                                          null,
                                                          10);
        while (!AssetLoader.IsDone (handle_parts_atlas)) {
            yield return null;
        }
        {
            GameObject atlas = AssetLoader.GetAsset<GameObject> (handle_parts_atlas);
            m_parts_atlas = atlas.GetComponent<UIAtlas> ();
        }
        AssetLoader.Delete (handle_parts_atlas);


        // バナー情報を読み込んでないとき
        if(Banner.BannerSprite.atlas == null) {
            // Loads the banner atlas only when the shared banner has no atlas yet, so returning to
            // a town whose banner is already set skips this load.
            int handle_bnr = AssetLoader.LoadRequest (map_config.GetBannerAtlasPath(map_base, string.Empty),
                                                       null,
                                                       10);
            while (!AssetLoader.IsDone (handle_bnr)) {
                yield return null;
            }
            GameObject bnr_atlas_obj =  AssetLoader.GetAsset<GameObject> (handle_bnr);
            UIAtlas bnr_atlas = bnr_atlas_obj.GetComponent<UIAtlas>();
            AssetLoader.Delete (handle_bnr);

            // Setting Sprite.
            bool is_actv = Banner.IsActive;
            // The banner is switched on just for Setup and one frame after it, then put back to
            // its previous active state so this build does not change its visibility.
            Banner.SetActive(true);
            Banner.Setup( Banner.MenuType.Town,
                          bnr_atlas,
                          m_place_info.m_sprite_name,
                          map_base.GetName(),
                          null,
                          null);
            // 最新状態では即時反映にならないため、1フレームだけ待つ
            yield return null;
            Banner.SetActive(is_actv);
        }


        // グリッド作成.
        int layer = LayerMask.NameToLayer("GUI");

        // Dragging is enabled only for towns with more than one page. MinMove is -(page_num - 1),
        // so a 3-page town can scroll down to -2; a 1-page town stays at 0. m_drag_is_enable keeps
        // its default false when the component is missing.
        m_drag = m_PartsRoot.GetComponent<MenuDrag>();
        if(m_drag != null) {
            m_drag_is_enable = ( m_town_info.page_num > 1 );
            m_drag.enabled = m_drag_is_enable;
            m_drag.MinMove = new Vector2( -( m_town_info.page_num - 1 ), 0.0f );
        }

        // The flick component follows the same enable flag as dragging, which TopFadeIn later
        // restores to true.
        m_throw = m_PartsRoot.GetComponent<MenuThrowContents>();
        if(m_throw != null) {
            m_throw.enabled = m_drag_is_enable;
        }


        // This is the same MenuThrowContents as m_throw, so its final enabled state is decided
        // here by page count alone.
        MenuThrowContents flick = m_PartsRoot.GetComponent<MenuThrowContents>();
        if(flick != null) {
            flick.enabled = m_town_info.page_num > 1;
        }

        // スワイプ判定のBox.
        BoxCollider box = m_PartsRoot.GetComponent<BoxCollider>();
        if(box != null) {
            // The swipe box spans every page. Example: with a 640x1136 screen, ScreenHalf being
            // its half and page_num 2, size is 1280x1136 and center (640, -568). It is disabled
            // for single-page towns.
            box.center = new Vector3(Common.UI.ScreenHalf.x * m_town_info.page_num, -Common.UI.ScreenHalf.y, 0.0f);
            box.size = new Vector3(Common.UI.ScreenSize.x * m_town_info.page_num, Common.UI.ScreenSize.y, 0.0f);
            box.enabled = m_town_info.page_num > 1;
        }

        // タウンのバナー設定.
        m_TownBanner.Atlas  = m_parts_atlas;
        // Town banner gets the parts atlas before the town ID, which may depend on it when
        // drawing.
        m_TownBanner.TownID = m_town_id;

        // 背景.
        m_bg_obj = MenuLayoutParts.CreateChild("Background", m_BgNull, m_BgNull.layer);
        // Background is a top-left-pivoted sprite at depth -1 so every icon draws above it; its
        // size comes from localScale below.
        UISprite sprite = m_bg_obj.AddComponent<UISprite>();
        sprite.pivot        = UIWidget.Pivot.TopLeft;
        sprite.atlas        = m_bg_atlas;
        sprite.spriteName   = map_config.GetBgName(map_base);
        sprite.depth        = -1;

        // Scaled to page_num screens wide by one screen high; LateUpdate relies on this width to
        // compute scrolling.
        m_bg_obj.transform.localScale = new Vector3(Common.UI.ScreenSize.x * m_town_info.page_num, Common.UI.ScreenSize.y, 10.0f);


        // ページ数が1ページなら.
        if(m_town_info.page_num <= 1) {
            // 矢印は常時表示のためそれらは非表示.
            m_LeftArrow.gameObject.SetActive(false);
            // With one page both side arrows are hidden for good.
            m_RightArrow.gameObject.SetActive(false);
        }

        // Quest destinations are fetched once and shared by every icon's balloon check and the
        // off-town balloon below.
        PlayDataManager.QuestDestinationInfo quest_dest =
            PlayDataManager.CurrentQuestDestInfo(false);

        // アイコン作成.
        List<GameObject> icon_list = new List<GameObject>();
        // Sub spots get no icon; they are reached through the parent icon that shares their sprite
        // name (see AutoGoSpotChangeFromTop and IsCheckSameSpot).
        foreach(GDSTownConfig.Spot spot in m_town_info.spot_array) {
            if(spot.sub_spot) {
                continue;
            }
            // Icon is filled by CreateIcon and then completed here. The table key is the root's
            // name, i.e. the spot sprite name, and Dictionary.Add throws on a second spot with the
            // same sprite name.
            Icon icon = new Icon();
            GameObject spot_obj = CreateIcon(spot, layer, m_PartsRoot, m_parts_atlas, icon);
            icon.m_obj = spot_obj;
            icon.m_spot_info = spot;
            icon.spot_id = spot.map_id;
            // Same formula Update uses for SpotType, so entering this icon's facility yields a
            // matching CurMenuState.
            icon.m_menu_state = (GDDPlayerData.MENU_STATE)( GDDPlayerData.MENU_STATE.TOWN_TOP + 1 + (int)spot.type );

            //  ロック.
            icon.Lock( IsSpotLock( spot.map_id ) );
            icon.CheckBalloon( quest_dest.story_dest_array,
                               quest_dest.story_quest_array,
                               quest_dest.other_dest_array,
                               quest_dest.other_quest_array );

            icon_list.Add(spot_obj);
            m_icon_table.Add(spot_obj.name, icon);

            // Applies the layer manager's tags to the whole icon hierarchy.
            MenuLayerManager.SetTagInHierarchy(spot_obj);
        }
        
        // Shows the off-town balloon when any story destination lies outside this town.
        CheckOutSideBalloon ( quest_dest.story_dest_array );

        // アイコンテーブル.
        m_icon_list = icon_list.ToArray();


        // もしこの時点で新開始が0.11秒未満だったら、0.11にしておく
        // (次への矢印など、フェードの最後の方で押すボタンのタップ抑制時間)
        if (MenuCommonButton.s_prevent_send_message_span_click < 0.110f) {
            // Raises the global button tap guard to at least 0.11 seconds; larger values are kept.
            MenuCommonButton.s_prevent_send_message_span_click = 0.110f;
        }
    }

    void CheckOutSideBalloon ( uint[] _dest  ) {

        // Compares map base IDs, so destinations anywhere in this town, including its spots, do
        // not count. An empty array hides the balloon. Example: one story destination whose base
        // differs from m_town_id's base turns it on.
        bool is_ballon = false;
        foreach ( uint dest in _dest ) {
            if ( GDSMapConfig.GetMapBaseID (m_town_id) != GDSMapConfig.GetMapBaseID (dest) ) {
                is_ballon = true;
                break;
            }
        }

        m_SprOutSideBalloon.gameObject.SetActive ( is_ballon );
    }


    /// <summary>
    /// ロック状態を待つ.
    /// </summary>
    private IEnumerator WaitLock(Icon _icon, bool _lock) {
        // Waits one frame, then activates the icon object; the lock flag is not read.
        yield return null;
        _icon.m_obj.SetActive(true);
    }


    /// <summary>
    /// 再開用.
    /// </summary>
    public void SceneSetup() {
        // Public entry point for starting the town when Start did not do it itself; it relies on
        // the m_is_started check in SceneStart.
        StartCoroutine(SceneStart ());
    }


    /// <summary>
    /// シーンのスタート.
    /// </summary>
    private IEnumerator SceneStart() {
        // Nothing happens before Start has finished, so calling SceneSetup too early is silently
        // ignored rather than queued.
        if(m_is_started) {
            yield return StartCoroutine (BuildTown ());

            // 起動時に施設が指定されていたら
            GDSTownConfig.Spot spot = null;
            if(m_spot_type != GDSTownConfig.SPOT_TYPE.NONE) {
                // SearchSpot returns the configured spot of the preset type; if the town has none,
                // the normal entrance runs and SpotType is reset to NONE.
                spot = m_town_info.SearchSpot(m_spot_type);
            }

            if(MenuCommonButton.s_prevent_send_message_span_click < 0.110f) {
                MenuCommonButton.s_prevent_send_message_span_click = 0.110f;
            }

            if(spot == null) {
                // タウンイン
                m_spot_type = GDSTownConfig.SPOT_TYPE.NONE;
                // The normal entrance runs on Unity's scheduler rather than m_coroutiner.
                StartCoroutine(TownIn () );
            }else{
                // タウン中画面を一瞬で再現する
                StartCoroutine(QuickTownIn ());

                // 施設入るボタンのクリック
                foreach(KeyValuePair<string, Icon> pair in m_icon_table) {
                    // Quick entry clicks the first icon of the preset type as if the player had
                    // tapped it. OnButtonClick then sets SpotType again from that icon and refuses
                    // if auto travel is pending or the spot is locked.
                    if(pair.Value.m_spot_info.type == m_spot_type) {
                        MenuCommonButton btn = pair.Value.m_obj.GetComponentInChildren<MenuCommonButton>();
                        if(btn != null){
                            OnButtonClick(btn.gameObject);
                        }
                        break;
                    }
                }
            }
        }
    }

    private void ChangeBackSE() {
        // Back uses sound 20070 when the interrupt manager has an interrupt event for the back
        // button, otherwise -1.
        if(m_bug == null) {
            return;
        }
        bool interrupt = ButtonInterruptManager.IsInterruptEvent(m_bug.GetBackButtonName());
        m_bug.BackSEId = ( interrupt ? 20070 : -1);
    }

    /// <summary>
    /// バックボタン押下時の処理.
    /// </summary>
    /// <param name="_game_object">Game object.</param>
    private void OnBackButtonClick(GameObject _game_object) {
        // サブメニューがいるならそこに渡す.
        if(m_cur_sub_menu && !PlayDataManager.PlayerData.IsJumpSpot) {
            // With a sub-menu open, back goes to it unless a spot jump is pending. The heal screen
            // forgets its sub-menu only when its select panel is showing; otherwise it stays open
            // and handles the next back press.
            m_cur_sub_menu.SendMessage("OnBackButtonClick", _game_object, SendMessageOptions.DontRequireReceiver);
            // 回復の施設の場合は表示を切り替えるが閉じない
            if(m_cur_sub_menu == m_Heal.gameObject) {
                if(m_Heal.SelectParent.activeSelf) {
                    m_cur_sub_menu = null;
                }
            }else{
                m_cur_sub_menu = null;
            }
        }else{
            // アドベンチャー戻り時にアイテム超過画面が出てたら中断
            if (GameManager.CheckItemOver (GameDataManager.SystemText.SearchTextString ("sys_item_over"))) {
                // If the item-over screen appears, leaving for the field is cancelled and UI
                // control stays as it was.
                return;
            }
            
            // 自画面から離れる時はボタンの連打を抑制する
            GameManager.DisableUIControl();
            // UI input stays disabled until GoAdventure re-enables it after the fade-out.
            m_coroutiner.Start(GoAdventure());
        }
    }
    
    /// <summary>
    /// 次の画面遷移が確定した時の処理.
    /// </summary>
    /// <param name="_msr"></param>
    private void OnChangeMenu(MenuCommonButton.MenuStateReceiver _msr) {

        // Called by MenuCommonButton when a transition is confirmed; it writes the next state into
        // _msr. Spot buttons are found by their parent's name, the icon table key.
        GDDPlayerData.MENU_STATE menu_state = GDDPlayerData.MENU_STATE.UNKNOWN;
        Icon icon = GetIcon(_msr.obj_button.transform.parent.name);
        uint map_id = 0;
        if(icon == null) {
            // バックボタンだったら
            if(_msr.obj_button.name == m_bug.GetBackButtonName()) {
                // Only the bug menu's back button leads to the field, using the current field ID
                // for the quest phase update; any other unknown button leaves _msr untouched.
                menu_state = GDDPlayerData.MENU_STATE.FIELD_MAP;
                map_id = PlayDataManager.PlayerData.CurFieldID;
            }else{
                return;
            }
        }else{
            map_id = icon.spot_id;
            menu_state = icon.m_menu_state;
        }

        _msr.state = menu_state;
        // Advances quest phases of the pre-visit kind for the target map before the transition,
        // then re-picks the back sound.
        GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.PRE_MAP_VISIT, map_id);
        ChangeBackSE();
    }


    /// <summary>
    /// アイコン情報を取得する.
    /// </summary>
    /// <returns>The icon.</returns>
    private Icon GetIcon(string _name) {
        // Returns null for unknown names, for example the back button or any object that is not a
        // spot root.
        if(m_icon_table.ContainsKey(_name)) {
            return m_icon_table[_name];
        }
        return null;
    }


    /// <summary>
    /// ボタンクリック時の処理.
    /// </summary>
    private void OnButtonClick(GameObject _game_object) {
        // 目的地自動遷移中は何もできないようにしておこう
        if(PlayDataManager.PlayerData.AutoDestPoint != 0) {
            // While an auto destination is set, clicks are ignored. AutoGoSpotChangeFromTop
            // therefore clears AutoDestPoint before it simulates a click.
            return;
        }

        // Only objects whose name contains Button_Spot are spot buttons; every other click just
        // re-enables UI control.
        if(_game_object.name.Contains(NAME_BUTTON)) {
            GameManager.EnableUIControl ();
            Icon icon = GetIcon(_game_object.transform.parent.name);
            if(icon != null) {

                // An icon without spot info is treated as type NONE and falls through to the
                // default branch.
                GDSTownConfig.SPOT_TYPE icon_type = icon.m_spot_info != null ? icon.m_spot_info.type : GDSTownConfig.SPOT_TYPE.NONE;

                // Locked spots return here, after UI control was re-enabled, and before SpotType
                // or the banner change.
                if(IsSpotLock (icon.spot_id)) {
                    return;
                }

                // SpotType and the banner type are updated before the switch, so they change even
                // when a case below does nothing.
                m_TownBanner.SpotType = icon_type;

                SpotType = icon_type;

                bool is_jump = false;
                switch(icon_type) {
                case GDSTownConfig.SPOT_TYPE.POST_OFFICE: // 郵便局へ.
                    if(m_Plaza) {
                        // In trial mode, facilities of any town other than 1010100 show a notice
                        // instead of opening, and is_jump stays false.
                        if(DebugParam.IsTrial &&
                           TownID != 1010100u ) {
                            StartCoroutine (Trial_ShowConfirmWindow ("town_trial_disable_enter"));
                            break;
                        }
                        // GoPlace fades to black and only then activates and builds the plaza, so
                        // the build happens behind the fade.
                        m_coroutiner.Start(GoPlace(_game_object, icon.m_spot_info.map_id, delegate() {
                            m_Plaza.gameObject.SetActive(true);
                            m_Plaza.Build(m_town_info, icon.m_spot_info, m_parts_atlas);
                        }, icon.m_menu_state));
                        is_jump = true;
                    }
                    break;
                case GDSTownConfig.SPOT_TYPE.DECIDE: // 決定の殿堂へ.
                    if(m_Plaza) {
                        if(DebugParam.IsTrial &&
                           TownID != 1010100u ) {
                            StartCoroutine (Trial_ShowConfirmWindow ("town_trial_disable_enter"));
                            break;
                        }
                        m_coroutiner.Start(GoPlace(_game_object, icon.m_spot_info.map_id, delegate() {
                            m_Plaza.gameObject.SetActive(true);
                            m_Plaza.Build(m_town_info, icon.m_spot_info, m_parts_atlas);
                        }, icon.m_menu_state));
                        is_jump = true;
                    }
                    break;
                case GDSTownConfig.SPOT_TYPE.HEAL: // 癒しの館へ.
                    if(m_Heal) {
                        if(DebugParam.IsTrial &&
                           TownID != 1010100u ) {
                            StartCoroutine (Trial_ShowConfirmWindow ("town_trial_disable_enter"));
                            break;
                        }
                        // The heal screen becomes the sub-menu for back handling; when healing
                        // ends, TopFadeIn brings the town icons back.
                        m_cur_sub_menu = m_Heal.gameObject;
                        m_Heal.OnHealEnd = delegate() {
                            m_coroutiner.Start(TopFadeIn(null, icon_type));
                        };
                        // Icons tween out first, and the heal screen starts only after that tween
                        // completes.
                        m_coroutiner.Start(TopFadeOut(_game_object, delegate() {
                            m_Heal.Play(icon.m_spot_info);
                        }));
                        is_jump = true;
                    }
                    break;
                case GDSTownConfig.SPOT_TYPE.SHOP: // ショップへ.
                    if(m_Shop) {
                        if(DebugParam.IsTrial &&
                           TownID != 1010100u ) {
                            StartCoroutine (Trial_ShowConfirmWindow ("town_trial_disable_enter"));
                            break;
                        }
                        // Same pattern as heal: the shop is the sub-menu, and its end callback
                        // fades the town top back in.
                        m_cur_sub_menu = m_Shop.gameObject;
                        m_Shop.OnEndCallback = delegate() {
                            m_coroutiner.Start(TopFadeIn(null, icon_type));
                        };
                        m_coroutiner.Start(TopFadeOut(_game_object, delegate() {
                            m_Shop.Run(icon.m_spot_info);
                        }));
                        is_jump = true;
                    }
                    break;
                case GDSTownConfig.SPOT_TYPE.POST: // 酒場.
                    if(m_BarLoader != null) {
                        m_TownBanner.SpotType = icon_type;
                        SpotType = icon_type;
                        // The bar is built behind the fade; OnEnable checks its active state to
                        // leave the banner alone.
                        m_coroutiner.Start(GoPlace(_game_object, icon.m_spot_info.map_id, delegate() {
                            print("酒場へGO!!");
                            m_BarLoader.gameObject.SetActive(true);
                            m_BarLoader.gameObject.SetActive(true);
                            m_BarLoader.Build(icon.m_spot_info);
                        }, icon.m_menu_state));
                        is_jump = true;
                    }
                    break;
                case GDSTownConfig.SPOT_TYPE.INN:
                case GDSTownConfig.SPOT_TYPE.CENTER:    // 中央区.
                case GDSTownConfig.SPOT_TYPE.MAIN:      // 居住区.
                case GDSTownConfig.SPOT_TYPE.DORM:
                case GDSTownConfig.SPOT_TYPE.BAR_SP:
                case GDSTownConfig.SPOT_TYPE.VISIT:
                    if(m_Plaza) {
                        // These spot types all open inside the plaza, which receives the town data
                        // and the clicked spot.
                        m_coroutiner.Start(GoPlace(_game_object, icon.m_spot_info.map_id, delegate() {
                            m_Plaza.gameObject.SetActive(true);
                            m_Plaza.Build(m_town_info, icon.m_spot_info, m_parts_atlas);
                        }, icon.m_menu_state));
                        is_jump = true;
                    }
                    break;
                // Commerce and square spots open nothing, but SpotType was already set above.
                case GDSTownConfig.SPOT_TYPE.TRADE:     // 商会.
                case GDSTownConfig.SPOT_TYPE.SQUARE:    // 広場.
                    break;
                case GDSTownConfig.SPOT_TYPE.PLAZA:
                    m_coroutiner.Start(GoPlace(_game_object, icon.m_spot_info.map_id, delegate() {
                        m_Plaza.gameObject.SetActive(true);
                        m_Plaza.Build(m_town_info, icon.m_spot_info, m_parts_atlas);
                    }, icon.m_menu_state));
                    is_jump = true;
                    break;
                case GDSTownConfig.SPOT_TYPE.REVIVAL:   // 教会.
                    // The revival prefab starts loading before the fade, and WaitExecute creates
                    // it once IsLoadedResource reports it ready, possibly after the fade has
                    // finished.
                    MenuResourceManager.LoadResource("TownRevival");
                    m_coroutiner.Start(GoPlace(_game_object, icon.m_spot_info.map_id, delegate() {
                        m_coroutiner.Start(Common.Enumerator.WaitExecute( ()=> { return MenuResourceManager.IsLoadedResource("TownRevival"); }, ()=> {
                            TownRevival revival = MenuResourceManager.CreateGameObject<TownRevival>("TownRevival");
                            if( revival != null ) {
                                // The revival screen is placed under this object's parent and gets
                                // the town root and banner to work with.
                                Common.Utility.ResetTransform( revival.transform, transform.parent );
                                revival.Build( icon.m_spot_info, m_TownRoot, m_TownBanner );
                            }
                        } ) );
                    }, icon.m_menu_state));
                    is_jump = true;
                    break;
                case GDSTownConfig.SPOT_TYPE.PREV_LIFE:   // プレイヤーの命.
                    m_coroutiner.Start(GoPlace(_game_object, icon.m_spot_info.map_id, delegate() {
                        // LoadExMenu instantiates the prefab after the fade; the icon fade-out
                        // only begins once the menu exists, and the menu runs after that.
                        LoadExMenu<TownPrevLife>(icon_type, "PrevLife", delegate(TownPrevLife _prev_life) {
                            _prev_life.OnEndCallback = delegate() {
                                m_coroutiner.Start(TopFadeIn(null, icon_type));
                            };
                            _prev_life.Setup( m_TownBanner, true );
                            m_coroutiner.Start(TopFadeOut(_game_object, delegate() {
                                _prev_life.Run(icon.m_spot_info);
                            }));
                        });
                    }, icon.m_menu_state));
                    is_jump = true;
                    break;
                case GDSTownConfig.SPOT_TYPE.EXCHANGE_SHOP:   // 交換所.
                    m_coroutiner.Start(GoPlace(_game_object, icon.m_spot_info.map_id, delegate() {
                        LoadExMenu<TownExchangeShop>(icon_type, "ExchangeShop", delegate(TownExchangeShop _studio) {
                            // Shop data is looked up by the spot's type_sub; when nothing is found
                            // the exchange screen keeps its default parameters.
                            GDSShopSpotConfig.Info info = GameDataManager.ShopSpotConfig.SearchInfo( (uint)icon.m_spot_info.type_sub );
                            if( info != null ) {
                                _studio.Param.shop_id = info.id;
                                _studio.Param.item_id = info.item_id;
                                _studio.Param.chara_id = info.chara_id;
                                _studio.Param.chara_talk_id = info.talk_text_id;
                                _studio.Param.exchange_title_id = info.btn_text_id;
                            }     
                            _studio.OnEndCallback = delegate() {
                                m_coroutiner.Start(TopFadeIn(null, icon_type));
                            };
                            _studio.Setup( m_TownBanner, true );
                            m_coroutiner.Start(TopFadeOut(_game_object, delegate() {
                                _studio.Run(icon.m_spot_info);
                            }));
                        });
                    }, icon.m_menu_state));
                    is_jump = true;
                    break;
                case GDSTownConfig.SPOT_TYPE.ACH_TITLE:   // 称号殿堂へ.
                case GDSTownConfig.SPOT_TYPE.RANKING:
                    // Nothing.
                    break;
                case GDSTownConfig.SPOT_TYPE.LOT_LOADER:  // ロットローダー.
                    // The lot loader returns to the top through OnLotEnd and opens after the icon
                    // fade-out, without a black fade.
                    m_LotLoader.OnLotEnd = delegate() {
                        m_coroutiner.Start(TopFadeIn(null, icon_type));
                    };

                    m_coroutiner.Start(TopFadeOut(_game_object, delegate() {
                        m_LotLoader.gameObject.SetActive(true);
                        m_LotLoader.gameObject.SetActive(true);
                        m_LotLoader.Build(icon.m_spot_info);
                    }));
                    is_jump = true;
                    break;
                case GDSTownConfig.SPOT_TYPE.TURTLE:      // 施設.
                case GDSTownConfig.SPOT_TYPE.MUSHROOM:
                case GDSTownConfig.SPOT_TYPE.AUCTION:
                case GDSTownConfig.SPOT_TYPE.RARE_METAL:
                case GDSTownConfig.SPOT_TYPE.PRESENT:
                    // The five institution types share one component, which is told the type so it
                    // shows the right facility.
                    if(m_Institution) {
                        m_coroutiner.Start(TopFadeOut(_game_object, delegate() {
                            m_Institution.gameObject.SetActive(true);
                            m_Institution.InstitutionIn(icon_type);
                        }));
                        is_jump = true;
                    }
                    break;
                default:
                    // Unknown types open nothing; in trial mode a notice explains that entry is
                    // disabled.
                    if( DebugParam.IsTrial ) {
                        StartCoroutine (Trial_ShowConfirmWindow ("town_trial_disable_enter"));
                    }
                    break;
                }

                if(is_jump) {
                    // The player's current town spot is recorded only when a case actually started
                    // a transition.
                    PlayDataManager.PlayerData.CurTownSpot = SpotType;
                }
            }
        }else{
            GameManager.EnableUIControl ();
        }
    }

    /// <summary>
    /// ボタン押下時の処理
    /// </summary>
    private void OnButtonPress(MenuCommonButton.PressInfo _info) {
    }

    /// <summary>
    /// Clears the touch-wait window, fills it with the system text for _id and waits until Show
    /// completes.
    /// </summary>
    private IEnumerator Trial_ShowConfirmWindow( string _id )
    {
        m_touch_wait.ResetParam ();

        m_touch_wait.WinText.text = GameDataManager.SystemText.SearchTextString (_id);

        yield return StartCoroutine (m_touch_wait.Show ());
    }

    /// <summary>
    /// 施設遷移.
    /// </summary>
    private void ChangePlace(GDSTownConfig.SPOT_TYPE _spot_type) {

        // 施設情報.
        Icon icon = null;
        // Finds the first icon of the type. It is read only by the exchange-shop branch, for its
        // type_sub lookup.
        foreach( Icon i in m_icon_table.Values) {
            if( i.m_spot_info.type == _spot_type ) {
                icon = i;
                break;
            }
        }
       
        // A type that the town does not configure ends here with no transition.
        GDSTownConfig.Spot spot_info = m_town_info.SearchSpot(_spot_type);
        if(spot_info == null) {
            return;
        }

        bool is_jump = false;
        GameObject btn_obj = null;
        // The button is taken from m_icon_list by the spot's index in the town config. It stays
        // null outside those ranges, and TopOut/TopIn then skip the icon animation.
        int index = m_town_info.GetSpotIdx(_spot_type);
        if(0 <= index && index < m_town_info.SpotCnt) {
            if(index < m_icon_list.Length) {
                btn_obj = m_icon_list[index];
            }
        }

        // Same TOWN_TOP + 1 + type formula used for icons and in Update.
        GDDPlayerData.MENU_STATE menu_state = (GDDPlayerData.MENU_STATE)( GDDPlayerData.MENU_STATE.TOWN_TOP + 1 + (int)_spot_type );
        switch(_spot_type) {
        case GDSTownConfig.SPOT_TYPE.POST_OFFICE: // 郵便局へ.
            if(m_Plaza) {
                m_TownBanner.SpotType = _spot_type;
                // No clicked button is passed, so GoPlace skips the icon move and goes straight to
                // the fade.
                m_coroutiner.Start(GoPlace(null, spot_info.map_id, delegate() {
                                                m_Plaza.gameObject.SetActive(true);
                                                m_Plaza.Build(m_town_info, spot_info, m_parts_atlas); }, menu_state));
                is_jump = true;
            }
            break;
        case GDSTownConfig.SPOT_TYPE.BAR_REVIVAL: // 宿屋・復活の間へ.
        case GDSTownConfig.SPOT_TYPE.DECIDE:      // 決定の殿堂へ.
        case GDSTownConfig.SPOT_TYPE.VISIT:
        case GDSTownConfig.SPOT_TYPE.PLAZA:
            if(m_Plaza) {
                m_TownBanner.SpotType = _spot_type;
                m_coroutiner.Start(GoPlace(null, spot_info.map_id, delegate() {
                    m_Plaza.gameObject.SetActive(true);
                    m_Plaza.Build(m_town_info, spot_info, m_parts_atlas); }, menu_state));
                is_jump = true;
            }
            break;
        case GDSTownConfig.SPOT_TYPE.HEAL: // 癒しの館へ.
            if(m_Heal) {
                m_TownBanner.SpotType = _spot_type;
                m_Heal.OnHealEnd = delegate() {
                    m_coroutiner.Start(TopFadeIn(null, _spot_type));
                };
                m_coroutiner.Start(TopFadeOut(btn_obj, delegate() {
                    m_Heal.Play(spot_info);
                }));
                is_jump = true;
            }
            break;
        case GDSTownConfig.SPOT_TYPE.PREV_LIFE:   // プレイヤーの命へ.
            // The extended menu loads asynchronously, yet is_jump is set right away, so SpotType
            // changes even if the prefab later fails to load.
            LoadExMenu<TownPrevLife>(_spot_type, "PrevLife", delegate(TownPrevLife _prev_life) {
                _prev_life.OnEndCallback = delegate() {
                    m_coroutiner.Start(TopFadeIn(null, _spot_type));
                };
                _prev_life.Setup( m_TownBanner, true );

                m_coroutiner.Start(TopFadeOut(btn_obj, delegate() {
                    _prev_life.Run(spot_info);
                }));
            });
            is_jump = true;
            break;
        case GDSTownConfig.SPOT_TYPE.EXCHANGE_SHOP:   // 交換所.
            LoadExMenu<TownExchangeShop>(_spot_type, "ExchangeShop", delegate(TownExchangeShop _studio) {
                GDSShopSpotConfig.Info info = GameDataManager.ShopSpotConfig.SearchInfo( (uint)icon.m_spot_info.type_sub );
                if( info != null ) {
                    _studio.Param.shop_id = info.id;
                    _studio.Param.item_id = info.item_id;
                    _studio.Param.chara_id = info.chara_id;
                    _studio.Param.chara_talk_id = info.talk_text_id;
                    _studio.Param.exchange_title_id = info.btn_text_id;
                }
                _studio.OnEndCallback = delegate() {
                    m_coroutiner.Start(TopFadeIn(null, _spot_type));
                };
                _studio.Setup( m_TownBanner, true );

                m_coroutiner.Start(TopFadeOut(btn_obj, delegate() {
                    _studio.Run(spot_info);
                }));
            });
            is_jump = true;
            break;
        default:
            break;
        }

        if(is_jump) {
            // Unlike OnButtonClick, SpotType is written only when a case started a transition, and
            // CurTownSpot is not touched.
            SpotType = _spot_type;
        }
    }


    /// <summary>
    /// 画面移動する.
    /// </summary>
    private IEnumerator GoPlace(GameObject _clicked_btn, uint _map_id, System.Action _dlg, GDDPlayerData.MENU_STATE _menu_state) {
        // UI control stays disabled after this coroutine; the opened facility or the return
        // sequence must re-enable it.
        GameManager.DisableUIControl();

        // Icon fly-out without alpha fade and without a completion callback; the fixed 0.2 s wait
        // below stands in for the callback.
        TopOut(_clicked_btn, false, null);
        m_SprOutSideBalloon.gameObject.SetActive(false);

        yield return m_coroutiner.StartWaitForSeconds(0.2f);

        // If the screen is already faded out, the current fade depth is kept; otherwise the fade
        // draws at the bottom depth.
        MenuFade.PlayFadeOut(false,
                             MenuFade.IsFadeOut() ? MenuFade.Depth : MenuFade.FadeDepth.Bottom);

        while(!MenuFade.IsFadeOut()) {
            yield return null;
        }


        // 更新チェックを挟む.
        {
            // Waits for the quest update check to report back; the result array is ignored and
            // only completion matters.
            bool is_end = false;
            m_coroutiner.Start(QuestUtil.CheckUpdatablePhase((GDSQuestConfig.UpdateData[] x) => {
                                           is_end = true;
                                       }, false));
            while( !is_end ) {
                yield return null;
            }
        }

        // The map-visit phase update and the one-frame wait happen while the screen is black, so
        // state changes are not seen before the facility draws.
        GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.MAP_VISIT, _map_id);
        // 塗りつぶされた画面の上で参照差分が出ないように1f待つ.
        yield return null;

        // Setting the state before _dlg means Update already sees the facility's state when the
        // facility builds.
        PlayDataManager.PlayerData.CurMenuState = _menu_state;

        if(_dlg != null) {
            _dlg();
        }

    }


    public void MoveSpot(uint _spot_id,bool _is_stack) {
        // The town is found from the spot's map base ID, which may be another town's; an unknown
        // town or spot does nothing.
        GDSTownConfig.Town tw = GameDataManager.TownConfig.SearchTown(GDSMapConfig.GetMapBaseID(_spot_id));
        if(tw == null) {
            return;
        }
        
        GDSTownConfig.Spot sp = tw.SearchSpot(_spot_id);
        if(sp == null) {
            return;
        }

        Debug.LogError(SpotType);
        // From the top, a spot change goes through ChangePlace; inside a facility, the plaza
        // performs the move and _is_stack is passed to it.
        if(SpotType == GDSTownConfig.SPOT_TYPE.NONE) {
            MoveSpot(sp.type);
        }else{
            m_Plaza.RunChangeSpot(sp.type, _is_stack);
        }
    }

    /// <summary>
    /// Type-based overload that skips the ID lookup and goes straight to ChangePlace.
    /// </summary>
    public void MoveSpot(GDSTownConfig.SPOT_TYPE _spot_type) {
        ChangePlace(_spot_type);
    }

    public void BackSpot() {
        // タウン入っている先かタウンに戻ったとき
        if( SpotType != GDSTownConfig.SPOT_TYPE.NONE ) {
            // Only acts while a facility is open; the plaza handles one step back per call, which
            // SeqAutoGoTop repeats.
            m_Plaza.RunBackSpot();
        }
    }


    /// <summary>
    /// 施設から戻ってきた際の処理
    /// </summary>
    public void FromInstitution() {
        // Restores the town top for the institution that was open, using the current SpotType to
        // find its icon.
        m_coroutiner.Start(TopFadeIn(null, SpotType));
    }

    /// <summary>
    /// 現場から戻ってきた際の処理
    /// </summary>
    /// <param name="_onend"></param>
    public void BackFromPlace(System.Action _onend) {

        // 施設IDの保管.
        GDSTownConfig.SPOT_TYPE _spot_type = SpotType;
        // The type is saved before SpotType is cleared, because the return sequence needs it to
        // find the icon to animate back.
        SpotType = GDSTownConfig.SPOT_TYPE.NONE;

        // The sequence runs on m_coroutiner; the quest update and status card below happen
        // immediately, before it progresses.
        m_coroutiner.Start(SeqBackFromPlace(_onend, _spot_type));

        // 情報更新.
        GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.MAP_VISIT, m_town_id);

        // A pending status upgrade is shown once, then its flag is cleared and saved.
        if(PlayDataManager.NetworkSystemData.chrgStatusUp) {
            PlayDataManager.NetworkSystemData.SaveChargeStatusUp(false);
            GameManager.ShowUpgradeStatusCard(PlayDataManager.PlayerData.StatusCard-1,PlayDataManager.PlayerData.StatusCard);
        }
    }

    /// <summary>
    /// 現場から戻ってきた際の処理
    /// </summary>
    /// <param name="_onend"></param>
    public void BackFromPlaceShowOnly(System.Action _onend, GDSTownConfig.SPOT_TYPE _spot_type ) {
        // Replays only the icon fly-in for the given spot, without fades, quest updates or
        // callbacks; an invalid index does nothing and _onend is never called.
        int index = m_town_info.GetSpotIdx(_spot_type);
        if(0 <= index && index < m_town_info.SpotCnt) {
            TopIn(m_icon_list[index], false, null, _spot_type);
        }
    }

    /// <summary>
    /// 現場から戻ってきた際のシーケンス
    /// </summary>
    /// <param name="_onend"></param>
    /// <param name="_spot_type"></param>
    private IEnumerator SeqBackFromPlace(System.Action _onend, GDSTownConfig.SPOT_TYPE _spot_type) {
        // Waits for the quest update request before saving, so any quest accepted during the visit
        // is stored.
        yield return m_coroutiner.StartChild(QuestUtil.RequestUpdate(), null);

        // 帰還時にクエスト受注などがあったらセーブしておく
        PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);

        bool fade_in = true;
        if(DebugParam.IsTrial) {
            // BackFromPlace sets SpotType to NONE just before starting this sequence, so this
            // trial branch runs only if something set SpotType again meanwhile.
            if(SpotType != GDSTownConfig.SPOT_TYPE.NONE) {
                yield return m_coroutiner.StartChild( GoAdventure(), null );
                fade_in = false;
            }
        }
        // A pending spot jump leaves for the field instead of showing the town top.
        if(PlayDataManager.PlayerData.IsJumpSpot) {
            yield return m_coroutiner.StartChild( GoAdventure(), null );
            fade_in = false;
        }

        // 新着バルーンの状態更新.
        UpdateBaloonAll();

        if(fade_in) {
            if(m_bug != null) {
                // The bug menu starts invisible so the FadeIn started by TopIn is what brings it
                // back.
                m_bug.SetAlpha(0.0f);
            }

            yield return null;
            
            // The screen fades in from black at the bottom depth while the icon flies back in
            // parallel.
            MenuFade.PlayFadeIn(false,
                                    MenuFade.FadeDepth.Bottom);

            // アイコンとバーをフェードイン.
            GameObject btn_obj = null;
            int index = m_town_info.GetSpotIdx(_spot_type);
            if(0 <= index && index < m_town_info.SpotCnt) {
                btn_obj = m_icon_list[index];
                // UI control returns when the icon tween completes; if the index is out of range
                // no tween runs and this line is not reached.
                TopIn(btn_obj, false, delegate() { GameManager.EnableUIControl();}, _spot_type);
            }

            while(!MenuFade.IsFadeIn()) {
                yield return null;
            }


            MenuCommonButton btn = btn_obj != null ? btn_obj.GetComponent<MenuCommonButton>() : null;
            if(btn != null) {
                // Hides the root's button shadow, if the root holds a MenuCommonButton, once the
                // screen is fully faded in.
                btn.Shadow.enabled = false;
            }
        }else{
                // GoAdventure already re-enables UI control; this covers the path without fade-in.
                GameManager.EnableUIControl();
        }

        // _onend runs last, after the fade-in has completed or the field transition has been
        // requested.
        if(_onend != null) {
            _onend();
        }
    }

        /// <summary>
        /// 各施設に置くバルーンを更新する
        /// </summary>
    public void UpdateBaloonAll() {
        // Refreshes lock state and balloons for every icon against the current quest destinations,
        // then the off-town balloon.
        PlayDataManager.QuestDestinationInfo quest_dest = PlayDataManager.CurrentQuestDestInfo(false);
        foreach(Icon icon in m_icon_table.Values) {
            if(icon == null) {
                continue;
            }

            // Lock is re-evaluated only for icons with a lock sprite, i.e. those made by
            // CreateIcon.
            if(icon.m_spr_lock != null) {
                icon.Lock(IsSpotLock(icon.spot_id));
            }
            icon.CheckBalloon( quest_dest.story_dest_array,
                               quest_dest.story_quest_array,
                               quest_dest.other_dest_array,
                               quest_dest.other_quest_array );
        }

        CheckOutSideBalloon ( quest_dest.story_dest_array );
    }


    /// <summary>
    /// 画面上のボタンの移動.
    /// </summary>
    private IEnumerator TopFadeOut(GameObject _clicked_btn, System.Action _dlg) {
        // Disabling the TownMenuTop mask blocks the town buttons before the icons move.
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.TownMenuTop);

        // Drag and flick are turned off during the facility; TopFadeIn restores them.
        m_drag.enabled = false;
        m_throw.enabled = false;
        m_SprOutSideBalloon.gameObject.SetActive(false);
        bool is_end = false;
        // Unlike GoPlace, this waits for the icon tween's completion callback. With a null button
        // TopOut returns without starting a tween, is_end never becomes true and this loop waits
        // without end.
        TopOut(_clicked_btn, true, delegate() {
            is_end = true;
        });
        while(!is_end) {
            yield return null;
        }

        // _dlg runs only after the fly-out has finished, which is when each facility's Run or Play
        // is called.
        if(_dlg != null) {
            _dlg();
        }

    }
    
    /// <summary>
    /// 画面上のボタンの移動.
    /// </summary>
    private IEnumerator TopFadeIn(System.Action _dlg, GDSTownConfig.SPOT_TYPE _spot_type) {

        // Saves on return from a facility, before the balloons and icons are refreshed.
        PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, false);

        PlayDataManager.QuestDestinationInfo quest_dest = PlayDataManager.CurrentQuestDestInfo(false);
        CheckOutSideBalloon ( quest_dest.story_dest_array );
        
        // SpotType is cleared right away, so Update resets CurMenuState to the town-top value
        // while the icons are still animating in.
        SpotType = GDSTownConfig.SPOT_TYPE.NONE;
        int index = m_town_info.GetSpotIdx(_spot_type);
        // If the type has no icon index, the fly-in and its wait are skipped and input is restored
        // at once.
        if(0 <= index && index < m_town_info.SpotCnt) {
            bool is_end = false;
            TopIn(m_icon_list[index], true, delegate() {
                is_end = true; }, _spot_type);
            while(!is_end) {
                yield return null;
            }
        }

        // Flick is forced on even for single-page towns, while dragging returns to the enable flag
        // computed in BuildTown.
        m_throw.enabled = true;
        m_drag.enabled = m_drag_is_enable;
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.TownMenuTop);

        if(PlayDataManager.NetworkSystemData.chrgStatusUp) {
            PlayDataManager.NetworkSystemData.SaveChargeStatusUp(false);
            GameManager.ShowUpgradeStatusCard(PlayDataManager.PlayerData.StatusCard-1,PlayDataManager.PlayerData.StatusCard);
        }

        // 現場に行っていた時にフラグに関する変更があったかもしれないので再計算する
        PlayDataManager.FlagStatus.UpdateLocalFlag(false);
        PlayDataManager.FlagStatus.ShowReservedUnlockMessage();

        if(_dlg != null) {
            _dlg();
        }
    }

    /// <summary>
    /// 施設アイコンアウト
    /// </summary>
    private void TopOut(GameObject _btn_obj, bool _fade, System.Action _onend) {

        // A null button means no fly-out, fades or banner move at all, and _onend is never called.
        if(_btn_obj == null) {
            return;
        }

        MenuCommonButton btn = _btn_obj.GetComponent<MenuCommonButton>();
        if(btn != null) {
            btn.Shadow.enabled = false;
        }

        UISprite spr = _btn_obj.GetComponentInChildren<UISprite> ();
        if(spr != null) {
            // The target is the current page's screen point (320 + 640 per page, -568) in the
            // parent's space. Example: page 0 and a parent at (200, -300) give (120, -268, 0).
            Vector3 pos = new Vector3((320.0f + 640.0f * Mathf.Abs(m_drag.NowRoundMove.x)),
                                      -568.0f,
                                      0.0f) 
                          - new Vector3(_btn_obj.transform.parent.localPosition.x,
                                         _btn_obj.transform.parent.localPosition.y,
                                         0.0f);
            // iTween calls OnTweenComp on this object with _onend, or an empty delegate so the
            // callback always receives a non-null action.
            iTween.MoveTo(_btn_obj.gameObject, iTween.Hash("position"        , pos,
                                                                "time"        , 0.5f,
                                                                "islocal"     , true,
                                                                "easetype"    , iTween.EaseType.easeOutCubic,
                                                                "oncomplete"  , "OnTweenComp",
                                                                "oncompletetarget", gameObject,
                                                                "oncompleteparams", ( _onend != null ) ? _onend : delegate(){}));
            // The icon grows to three times its size at the same speed as the move.
            iTween.ScaleTo(_btn_obj.gameObject, iTween.Hash("scale"       , new Vector3(3.0f, 3.0f, 1.0f),
                                                                "time"        , 0.5f,
                                                                "islocal"     , true,
                                                                "easetype"    , iTween.EaseType.easeOutCubic));

            if(_fade) {
                // The icon sprite fades over 0.2 s after a 0.3 s delay, so it vanishes as the 0.5
                // s move ends.
                TweenAlpha tween = TweenAlpha.Begin(spr.gameObject, 0.2f, 0.0f);
                if(tween) {
                    tween.delay = 0.3f;
                    tween.Play(true);
                }
            }
        }
        if(m_PartsRoot) {
            // Every other widget under the parts root fades out in 0.1 s; Forbid keeps the clicked
            // icon's sprite out of that fade.
            TweenAlphaChild tween = TweenAlphaChild.Begin(m_PartsRoot.gameObject, 0.1f, 0.0f);
            if(tween) {
                tween.ResetWidget();
                tween.delay = 0.0f;
                if(spr) {
                    tween.Forbid(spr);
                }
                tween.Play(true);
            }
        }
  
        if(m_bug) {
            m_bug.FadeOut(0.1f, null);
        }
        if(m_SideArrow) {
            m_SideArrow.FadeOut();
        }

        // Banner, bug menu and side arrows leave together with the icons.
        Banner.MoveUpOut();
    }


    /// <summary>
    /// アイコンイン.
    /// </summary>
    private void TopIn(GameObject _btn_obj, bool _fade, System.Action _onend, GDSTownConfig.SPOT_TYPE _spot_type)
    {
        if(_btn_obj == null) {
            return;
        }

        // The button found under _btn_obj is used only when the spot index is invalid; a valid
        // index replaces it with the icon list entry and also finds its sprite.
        MenuCommonButton btn =_btn_obj.GetComponentInChildren<MenuCommonButton>();
        UISprite spr = null;

        int index = m_town_info.GetSpotIdx(_spot_type);
        if(0 <= index && index < m_town_info.SpotCnt) {
            btn =m_icon_list[index].GetComponentInChildren<MenuCommonButton>();
            spr = btn.GetComponentInChildren<UISprite> ();
        }
        
        if(btn != null) {
            btn.Shadow.enabled = false;
            // The button is placed at the point TopOut sent it to (current page center minus the
            // root's position) and scaled to 3, then tweened back to (0,0) at scale 1 in 0.4 s,
            // mirroring TopOut.
            btn.transform.localPosition = new Vector3((320.0f + 640.0f * Mathf.Abs(m_drag.NowRoundMove.x)),
                                                      -568.0f,
                                                      0.0f) - _btn_obj.transform.localPosition;
            iTween.MoveTo(btn.gameObject, iTween.Hash("position"        , Vector3.zero,
                                                         "time"        , 0.4f,
                                                         "islocal"     , true,
                                                         "easetype"    , iTween.EaseType.easeOutCubic,
                                                         "oncomplete"  , "OnTweenComp",
                                                         "oncompletetarget", gameObject,
                                                         "oncompleteparams", ( _onend != null ) ? _onend : delegate(){}));
            btn.transform.localScale = new Vector3(3.0f, 3.0f, 1.0f);
            iTween.ScaleTo(btn.gameObject, iTween.Hash("scale"       , Vector3.one,
                                                         "time"        , 0.4f,
                                                         "islocal"     , true,
                                                         "easetype"    , iTween.EaseType.easeOutCubic));
            // Alpha fade-in happens only when _fade is set and the sprite was found through a
            // valid index.
            if(_fade && spr) {
                spr.alpha = 0.0f;
                TweenAlpha tween = TweenAlpha.Begin(spr.gameObject, 0.2f, 1.0f);
                tween.delay = 0.0f;
                if(tween) {
                    tween.Play(true);
                }
            }
        }
        // The banner slides back after 0.1 s, and the bug menu fades in 0.2 s after a 0.2 s delay.
        Banner.MoveDownInDelay(0.1f);
        if(m_bug) {
            m_bug.FadeIn(0.2f, 0.2f, null);
        }
        if(m_SideArrow) {
            m_SideArrow.FadeIn();
        }
        if(m_PartsRoot) {
            // Other parts fade from 0 to 1 after 0.2 s, excluding the moving icon sprite so its
            // own tween controls it.
            TweenAlphaChild tween = TweenAlphaChild.Begin(m_PartsRoot.gameObject, 0.2f, 1.0f);
            if(tween) {
                tween.ResetWidget();
                if(spr) {
                    tween.Forbid(spr);
                }
                tween.delay = 0.2f;
                tween.alpha = 0.0f;
                tween.Play(true);
            }
        }
    }


    /// <summary>
    /// 施設ボタンの位置を元に戻す
    /// </summary>
    /// <param name="_spot_type"></param>
    public void ResetSpotButtonPositon( GDSTownConfig.SPOT_TYPE _spot_type ) {
        // Snaps the spot's button back to its home position with the same fly-in as TopIn, but
        // with no fades and no banner or menu animation; the sprite's alpha is set to 1 at once.
        int index = m_town_info.GetSpotIdx(_spot_type);

        // Only the icon list bounds are checked, so an index that is valid in the town config but
        // beyond the built icons returns here.
        if( index < 0 || index >= m_icon_list.Length ) {
            return;
        }

        GameObject			iconObject = m_icon_list[ index ];
        MenuCommonButton	button     = iconObject.GetComponentInChildren<MenuCommonButton>();

        button.Shadow.enabled = false;

        System.Action	delagateAction = delegate() {};

        // Starts at the current page center minus the icon root's position, at triple scale, then
        // tweens to (0,0) at scale 1 over 0.4 s.
        button.transform.localPosition  = new Vector3( 320.0f + 640.0f * Mathf.Abs( m_drag.NowRoundMove.x ), 
                                                       -568.0f,
                                                        0.0f ) - iconObject.transform.localPosition;

        iTween.MoveTo( button.gameObject, iTween.Hash(  "position"        , Vector3.zero,
                                                        "time"            , 0.4f,
                                                        "islocal"         , true,
                                                        "easetype"        , iTween.EaseType.easeOutCubic,
                                                        "oncomplete"      , "OnTweenComp",
                                                        "oncompletetarget", gameObject,
                                                        "oncompleteparams", delagateAction));

        button.transform.localScale = new Vector3( 3.0f, 3.0f, 1.0f );

        iTween.ScaleTo( button.gameObject, iTween.Hash( "scale"     , Vector3.one,
                                                        "time"      , 0.4f,
                                                        "islocal"   , true,
                                                        "easetype"  , iTween.EaseType.easeOutCubic ) );

        UISprite    sprite      = m_icon_list[ index ].GetComponentInChildren<UISprite>();

        if( sprite != null ) {
            sprite.alpha = 1;
        }
    }

    /// <summary>
    /// Tween終わった.
    /// </summary>
    private void OnTweenComp(System.Action _dlg) {
        // iTween's oncomplete target for TopOut, TopIn and ResetSpotButtonPositon; it just runs
        // the action passed as oncompleteparams.
        if( _dlg != null ) {
            _dlg();
        }
    }

    /// <summary>
    /// 拡張メニューをロードする
    /// </summary>
    /// <param name="_spot_type">施設タイプ</param>
    /// <param name="_name">メニュー名</param>
    /// <param name="_on_success">生成成功時の処理</param>
    private void LoadExMenu<T>( GDSTownConfig.SPOT_TYPE _spot_type, string _name, System.Action<T>_on_success ) where T : Component {

        // The prefab path is built from _name. Example: "PrevLife" loads
        // Menu/Town/Town_PrevLife.prefab. On a load error, or when the asset does not instantiate,
        // it returns silently and _on_success never runs.
        AssetLoader.LoadRequest("Menu/Town/Town_" + _name + ".prefab", delegate(int _hdl, bool _is_error) {

            if(_is_error) {
                return;
            }

            GameObject obj = Instantiate(AssetLoader.GetAsset<GameObject>(_hdl)) as GameObject;
            if(!obj) {
                return;
            }

            // T is read before the handle is released; if the prefab lacks T, _on_success receives
            // null.
            T new_script = obj.GetComponent<T>();

            AssetLoader.Delete(_hdl);

            // The new menu becomes the sub-menu that back presses go to, and SpotType switches
            // only once it exists.
            m_cur_sub_menu = obj;

            m_TownBanner.SpotType = _spot_type;

            SpotType = _spot_type;

            _on_success( new_script );
        }, 10);
    }


    /// <summary>
    /// アドベンチャーへ戻る.
    /// </summary>
    public IEnumerator GoAdventure() {

        // Plays the leave sound, fades the BGM to silence over 1 s, and starts a top-depth
        // fade-out.
        ControlMessage.Close();
        
            // 効果音.
            SoundUtil.PlaySE( "se_town_go_adv" );
            SoundManager.FadeVolumeBGM(0.0f, 1.0f);

        // フェードアウト開始.
        MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);

        while(!MenuFade.IsFadeOut()) {
            yield return null;
        }

        // Marks the town as visited on leaving if it was not already.
        GDSMapConfig.MapBase map_bs = GameDataManager.MapConfig.SearchMapBase(m_town_id);
        if(map_bs != null && !map_bs.IsVisit()) {
            map_bs.SetVisit(true);
        }

        // Banner is reset, given one frame, then turned off before UI control returns.
        Banner.Reset();

        yield return null;
        Banner.SetActive(false);

        GameManager.EnableUIControl ();
        
        {
            // フィールドに移動する間なので先にフィールド用のサブアセットをダウンロードしておく
            // フィールドにはいった後だとぎっしり詰まってから移動するのでだめ
            yield return m_coroutiner.StartChild(GnLogin.DownloadSubAsset(), null);
        }

        // シーン終了リクエスト
        ChangeSceneParam prm = new ChangeSceneParam();
        prm.next_scene = 0;                 // フィールド
        // Requests the end of this scene with next_scene 0; m_is_auto_moving is cleared afterwards
        // so AutoGoAdventure may run again.
        SceneManager.RequestEndScene(gameObject, prm);

        m_is_auto_moving = false;
    }


    /// <summary>
    /// 施設アイコンを作成する.
    /// </summary>
    private GameObject CreateIcon(GDSTownConfig.Spot _spot, int _layer, GameObject _parent, UIAtlas _atlas, Icon _icon) {
        // Builds one spot's hierarchy: a root named after the sprite, a Button_Spot_<map_id> child
        // with the button, and a ButtonOffset child that moves with presses and holds the name
        // plate, lock and destination balloon. The root is returned and the Icon is filled with
        // its parts.
        GDSText text = GameDataManager.SystemText;

        GameObject root = MenuLayoutParts.CreateChild(_spot.sprite_name, _parent, _layer);

        // 施設ボタン.
        GameObject button_obj = MenuLayoutParts.CreateChild(NAME_BUTTON + "_" + _spot.map_id.ToString(), root, _layer);
        // The button sends its messages to this object; MenuLayoutParts receives the sprite name
        // for both sprite arguments, plus 0, 20010 and this object.
        MenuLayoutParts.CreateButton(button_obj, _layer, _atlas, _spot.sprite_name, _spot.sprite_name, 0, 20010, gameObject);
        MenuCommonButton button = button_obj.GetComponent<MenuCommonButton>();
        button.PushOffset   = new Vector2(0.0f, 5.0f);
        button.ShadowBase   = button_obj.GetComponentInChildren<UISprite>();
        button.MenuMask     = new MenuStateCtrl.MenuMask[] { MenuStateCtrl.MenuMask.TownMenuTop };
        button.EventType    = MenuStatusEvent.EventType.Ctrl;
        button.IsChangeMenu = true;
        // The button's enable state is linked to the same town_spot_enable_<map_id> flag that
        // IsSpotLock reads.
        button.SetLocalBitFlagID(BuildSpotEnableFlagName(_spot.map_id));

        // 押下時に一緒に動くオフセット.
        GameObject offset = MenuLayoutParts.CreateChild(NAME_BUTTON_OFFSET, root, _layer);
        button.OffsetData.m_Transform = offset.transform;
        button.OffsetData.m_Move      = new Vector2(0.0f, 6.0f);

        // ボタン上でもドラッグできるように.
        MenuDragEvent drag_event = button_obj.AddComponent<MenuDragEvent>();
        // Forwards drags that start on the button to the parent's MenuDrag, and only in multi-page
        // towns.
        drag_event.Drag    = _parent.GetComponent<MenuDrag>();
        drag_event.enabled = m_town_info.page_num > 1;

        UIAtlas.Sprite spot_sprite = _atlas.GetSprite(_spot.sprite_name);
        // Config positions are top-left corners, so the root moves by half the sprite size.
        // Example: pos (100, -200) with a 160x120 sprite gives (180, -260, -5).
        root.transform.localPosition = new Vector3(_spot.pos.x + spot_sprite.outer.width * 0.5f,
                                                   _spot.pos.y - spot_sprite.outer.height * 0.5f,
                                                   -5.0f);

        // コメント.
        GameObject comment = MenuLayoutParts.CreateChild(NAME_COMMENT, root, _layer);
        comment.transform.localPosition = new Vector3(0.0f, spot_sprite.outer.height * 0.5f - 4.0f, -10.0f);
        // The label text comes from town_menu_type at the spot type index; when type_sub is
        // nonzero, a non-empty town_menu_type_sub entry at that same type index replaces it.
        string comment_text = text.SearchTextString("town_menu_type", (int)_spot.type);
        if(_spot.type_sub != 0) {
            string sub_text = text.SearchTextString("town_menu_type_sub", (int)_spot.type);
            if(!string.IsNullOrEmpty(sub_text)) {
                comment_text = sub_text;
            }
        }
        // Each character of the label gets its own gradient label of size 41 with 3 spacing.
        CreateAnimeText(comment, _layer, m_KafuTechnoStdFont, UIWidget.Pivot.Center, comment_text, 41.0f, 3.0f, 2);

        // 施設名.
        GameObject name_null = MenuLayoutParts.CreateChild(NAME_PLATE_NULL, offset, _layer);
        GameObject name_obj  = MenuLayoutParts.CreateChild(NAME_NAME, name_null, _layer);
        // The name sits 2 units below the sprite's bottom edge, drawn in front at z -10.
        name_obj.transform.localPosition = new Vector3(0.0f, spot_sprite.outer.height * -0.5f - 2.0f, -10.0f);
        MenuLayoutParts.CreateLabel(name_obj, m_SkipStdFont, UIWidget.Pivot.Center, GameDataManager.MapConfig.GetMapName(_spot.map_id), 24.0f, 2);
        UILabel name_label = name_obj.GetComponent<UILabel>();

        // 名前の下地(本体と影).
        UISprite[] plates = new UISprite[2];
        UIAtlas.Sprite plate_sprite = m_CommonAtlas.GetSprite("name_bg");
        // Plate width is the label's drawn width plus the sprite's border width minus 8. Example:
        // a 100-wide label on a sprite with outer 40 and inner 20 gives 100 + 40 - 20 - 8 = 112.
        float label_width = name_label.transform.localScale.x * name_label.relativeSize.x;
        Vector3 plate_pos = name_obj.transform.localPosition;
        plate_pos.z = -9.0f;
        plate_pos.y += 5.0f;
        for(int i = 0; i < 2; i++) {
            GameObject plate_obj = MenuLayoutParts.CreateChild(NAME_PLATE, name_null, _layer);
            UISprite plate = MenuLayoutParts.CreateSprite(plate_obj, m_CommonAtlas, UIWidget.Pivot.Center, "name_bg", 0);
            if(plate) {
                Vector3 scale = plate.transform.localScale;
                scale.x = label_width + plate_sprite.outer.width - plate_sprite.inner.width - 8.0f;
                plate.transform.localScale    = scale;
                plate.transform.localPosition = plate_pos;
                plate.type = UISprite.Type.Sliced;
                // The second plate is the shadow: one depth lower, 3 units down, half-transparent
                // black, and attached to the first plate through MenuCommonButtonShadow.
                if(i == 1) {
                    plate_obj.name += "_shadow";
                    plate.depth--;
                    plate.transform.localPosition += 3.0f * Vector3.down;
                    plate.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
                    MenuCommonButtonShadow shadow = plate_obj.AddComponent<MenuCommonButtonShadow>();
                    shadow.ParentSprite = plates[0];
                }
            }
            plates[i] = plate;
        }

        // 錠前.
        GameObject lock_obj = MenuLayoutParts.CreateChild(NAME_LOCK, offset, _layer);
        lock_obj.transform.localPosition += new Vector3(0.0f, 0.0f, plate_pos.z);
        // The lock is a fixed 64x64 sprite centered on the offset, sharing the plate's z.
        UISprite lock_sprite = MenuLayoutParts.CreateSprite(lock_obj, m_CommonAtlas, UIWidget.Pivot.Center, "lock1", 0);
        lock_sprite.transform.localScale = new Vector3(64.0f, 64.0f, 1.0f);

        // 目的地バルーン.
        GameObject dest_obj = MenuLayoutParts.CreateChild("destination", offset, _layer);
        UISprite dest_sprite = MenuLayoutParts.CreateSprite(dest_obj, m_CommonAtlas, UIWidget.Pivot.Bottom, "town_story", 0);
        Vector3 dest_size = new Vector3(96.0f, 74.0f, 1.0f);
        // Balloon bottom starts at the sprite's top-right corner, then shifts by (-86 + 48, -32 -
        // 74) for a 96x74 balloon. Example: a 160x120 sprite gives (80 - 38, 60 - 106) = (42,
        // -46).
        dest_obj.transform.localPosition += new Vector3(0.5f * spot_sprite.outer.width, 0.5f * spot_sprite.outer.height, plate_pos.z)
                                          + new Vector3(-86.0f + 0.5f * dest_size.x, -32.0f - dest_size.y);
        // The balloon pulses between 96x74 and 110 percent of that, ping-ponging with the same
        // duration as m_TweenIcon2.
        TweenScale dest_tween = TweenScale.Begin(dest_sprite.gameObject, m_TweenIcon2.duration, 1.1f * dest_size);
        dest_tween.from   = dest_size;
        dest_tween.method = UITweener.Method.EaseInOut;
        dest_tween.style  = UITweener.Style.PingPong;

        // アイコンのアニメーション用Tween.
        TweenPosition icon_tween1 = Instantiate(m_TweenIcon1) as TweenPosition;
        icon_tween1.transform.parent        = root.transform;
        icon_tween1.transform.localPosition = Vector3.zero;
        icon_tween1.transform.localScale    = Vector3.one;
        icon_tween1.transform.localRotation = Quaternion.identity;

        TweenPosition icon_tween2 = Instantiate(m_TweenIcon2) as TweenPosition;
        icon_tween2.transform.parent        = root.transform;
        icon_tween2.transform.localPosition = Vector3.zero;
        icon_tween2.transform.localScale    = Vector3.one;
        icon_tween2.transform.localRotation = Quaternion.identity;

        TweenScale popup_tween = Instantiate(m_TweenPopup) as TweenScale;
        popup_tween.transform.parent        = root.transform;
        popup_tween.transform.localPosition = Vector3.zero;
        popup_tween.transform.localScale    = Vector3.one;
        popup_tween.transform.localRotation = Quaternion.identity;

        SyncTransform root_sync = root.AddComponent<SyncTransform>();
        root_sync.SyncPosition = icon_tween1.transform;
        root_sync.SyncScale    = popup_tween.transform;

        SyncTransform comment_sync = comment.AddComponent<SyncTransform>();
        comment_sync.SyncPosition = icon_tween2.transform;

        // アイコン情報.
        _icon.m_spr_btn        = button.ShadowBase;
        _icon.m_obj_comment    = comment;
        _icon.m_obj_name_null  = name_null;
        _icon.m_spr_lock       = lock_sprite;
        _icon.m_spr_dest       = dest_sprite;

        return root;
    }


    /// <summary>
    /// 一文字ずつのラベルでテキストを作成する.
    /// </summary>
    private void CreateAnimeText(GameObject _game_object, int _layer, UIFont _font, UIWidget.Pivot _pivot, string _text, float _size, float _dis, int _depth) {
        // Characters are spaced size + dis apart and centered on the parent. Example: 3 characters
        // at size 41 and dis 3 land at x -44, 0 and 44.
        for(int i = 0; i < _text.Length; i++) {
            GameObject char_obj = MenuLayoutParts.CreateChild("char" + i.ToString("d2"), _game_object, _layer);
            char_obj.transform.localPosition = new Vector3((i - _text.Length * 0.5f) * (_size + _dis) + (_size + _dis) * 0.5f, 0.0f, 0.0f);
            char_obj.transform.localScale    = new Vector3(_size, _size, 1.0f);

            UILabelGradation label = char_obj.AddComponent<UILabelGradation>();
            label.font                 = _font;
            label.text                 = _text[i].ToString();
            // The gradient colors match Icon.ColorNormalTop/Bottom, which Icon.Lock swaps for
            // grey-gold tones when the spot is locked.
            label.TopColor             = new Color32( 243, 198, 18, 255 );
            label.BottomColor          = new Color32( 236, 106, 0, 255 );
            label.effectStyle          = UILabelGradation.EffectGradation.ShadowOutline;
            label.effectDistance       = new Vector2(_dis, _dis);
            label.effectDistanceShadow = new Vector2(0.0f, 8.0f);
            label.effectColor          = new Color32( 57, 26, 12, 255 );
            label.ShadowColor          = new Color(0.0f, 0.0f, 0.0f, 0.7f);
            label.depth                = _depth;
            label.pivot                = _pivot;
        }
    }


    /// <summary>
    /// タウンイン演出.
    /// </summary>
    private IEnumerator TownIn() {
        // Input and town buttons stay blocked for the whole entrance; both are released near the
        // end.
        GameManager.DisableUIControl();
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.TownMenuTop);
        MenuBoost.SetVisible(false, false);

        // アイコンを一旦消しておく.
        foreach(GameObject obj in m_icon_list) {
            // All icon sprites and labels are set to alpha 0 at once so they can pop in one by one
            // later.
            StartCoroutine(Common.Enumerator.WidgetFade<UISprite>(obj, 0.0f, 0.0f, 0.0f, null));
            StartCoroutine(Common.Enumerator.WidgetFade<UILabel>(obj, 0.0f, 0.0f, 0.0f, null));
        }

        // Without an active banner, the screen is faded out instantly at top depth to hide the
        // setup.
        if(!Banner.IsActive) {
            MenuFade.PlayFadeOut(true, 0.0f, MenuFade.FadeDepth.Top, true);
        }

        GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.MAP_VISIT, m_town_id);

        // 更新リクエストが溜まっていたら送る.
        if(QuestUtil.GetReserveRequestNum(GDDQuestStatus.RequestInfo.Type.Update) > 0) {
            bool response = true;
            yield return m_coroutiner.StartChild(QuestUtil.RequestUpdate(delegate(bool _result) {
                response = _result;
            }, false), null);
            if(!response) {
                yield return m_coroutiner.StartChild(MenuGameDataUtil.ReturnToTitle(), null);
            }
            PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
        }

        yield return new WaitForSeconds(0.5f);
        // UI control is disabled again after the waits.
        GameManager.DisableUIControl();

        // バナー.
        if(!Banner.IsActive) {
            // An inactive banner is activated and slid in first; in both cases it then plays its
            // out animation before the icons appear.
            Banner.SetActive(true);
            yield return StartCoroutine(Banner.BannerIn());
        }
        yield return StartCoroutine(Banner.BannerOut());

        MenuBoost.SetVisible(true, true);
        TrialReset.FadeIn(0.5f);

        // アイコンを順番に表示.
        float icon_wait = 0.02f;
        // Icons pop in one at a time: each starts its scale tween, waits a frame, fades its sprite
        // in, then waits 0.02 s before the next; the final wait lets the last popup finish.
        foreach(GameObject obj in m_icon_list) {
            obj.GetComponentInChildren<TweenScale>().Play(true);
            yield return null;
            StartCoroutine(ShowIcon(obj));
            yield return new WaitForSeconds(icon_wait);
        }
        yield return new WaitForSeconds(m_TweenPopup.duration - icon_wait);

        // Shows the town control message at system depth at the top of the screen.
        ControlMessage.Setup("control_message_town",
                             ControlMessage.DepthLevel.System,
                             ControlMessage.ApperPos.Top,
                             ControlMessage.ColorPresetType.Default);
        ControlMessage.Open();

        if(PlayDataManager.NetworkSystemData.chrgStatusUp) {
            PlayDataManager.NetworkSystemData.SaveChargeStatusUp(false);
            GameManager.ShowUpgradeStatusCard(PlayDataManager.PlayerData.StatusCard-1,PlayDataManager.PlayerData.StatusCard);
        }

        // TODOメッセージの表示.
        if(PlayDataManager.QuestStatus.IsShowTodoMessageFlag) {
            bool is_end = false;
            QuestUtil.ShowTodoMessage(delegate() {
                is_end = true;
            });
            while(!is_end) {
                yield return null;
            }
        }

        GameManager.EnableUIControl();
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.TownMenuTop);

        // 目的地が設定されていたら自動で向かう.
        if(PlayDataManager.PlayerData.AutoDestPoint != 0) {
            // An auto destination is handled here before m_is_town_in is set, so Update's auto
            // check cannot act in this same frame.
            AutoGoSpotChangeFromTop();
        }

        // From here Update's auto-travel check may act.
        m_is_town_in = true;
    }


    /// <summary>
    /// タウン画面を一瞬で表示する.
    /// </summary>
    private IEnumerator QuickTownIn() {
        // Instant version of the entrance used when SceneStart opens a preset facility: the banner
        // is shown without animation and icons are jumped to their final scale.
        GameManager.DisableUIControl();

        GDSMapConfig map_config = GameDataManager.MapConfig;
        GDSMapConfig.MapBase map_base = map_config.SearchMapBase(m_town_id);

        // バナー情報を読み込んでないとき
        if(Banner.BannerSprite.atlas == null) {
            // Same banner atlas load as BuildTown, but with QuickShow instead of animations.
            int handle_bnr = AssetLoader.LoadRequest (map_config.GetBannerAtlasPath(map_base, string.Empty),
                                                       null,
                                                       10);
            while (!AssetLoader.IsDone (handle_bnr)) {
                yield return null;
            }
            GameObject bnr_atlas_obj = AssetLoader.GetAsset<GameObject> (handle_bnr);
            UIAtlas bnr_atlas = bnr_atlas_obj.GetComponent<UIAtlas>();
            AssetLoader.Delete (handle_bnr);

            Banner.SetActive(true);
            Banner.Setup( Banner.MenuType.Town,
                          bnr_atlas,
                          m_place_info.m_sprite_name,
                          map_base.GetName(),
                          null,
                          null);
            Banner.QuickShow();
        }else{
            Banner.SetActive(true);
            Banner.QuickShow();
        }

        // アイコンを最終状態の大きさに.
        foreach(GameObject obj in m_icon_list) {
            // Jumps each icon's scale tween to its end value without playing it.
            TweenScale tween = obj.GetComponentInChildren<TweenScale>();
            tween.transform.localScale = tween.to;
        }

        GameManager.EnableUIControl();
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.TownMenuTop);

        // Set immediately, so auto travel can start in the same frames that the preset facility is
        // opening.
        m_is_town_in = true;
    }


    /// <summary>
    /// アイコンを表示する.
    /// </summary>
    private IEnumerator ShowIcon(GameObject _obj) {
        // The sprite fades in at once, and the labels fade in only after the icon's scale tween
        // duration has passed.
        StartCoroutine(Common.Enumerator.WidgetFade<UISprite>(_obj, 1.0f, 0.0f, 0.0f, null));

        // ポップアップが終わってから文字を表示.
        CoroutineTask task = new CoroutineTask(Wait(_obj.GetComponentInChildren<TweenScale>().duration));
        task = task.OnComplete(delegate(CoroutineTask _task) {
            StartCoroutine(Common.Enumerator.WidgetFade<UILabel>(_obj, 1.0f, 0.2f, 0.0f, null));
        });
        yield return StartCoroutine(task);
    }


    /// <summary>
    /// 指定時間待つ.
    /// </summary>
    private IEnumerator Wait(float _wait_time) {
        // Waits _wait_time seconds; ShowIcon uses it to delay the label fade.
        yield return new WaitForSeconds(_wait_time);
    }


    /// <summary>
    /// 施設がロックされているか.
    /// </summary>
    public static bool IsSpotLock(uint _type) {
        // The debug unlock-all switch bypasses every flag check.
        if(DebugParam.TownSpotUnlockAll) {
            return false;
        }

        string flag_name = BuildSpotEnableFlagName(_type);
        // A spot is locked while its local bit flag is unset, with false as the default. Example:
        // spot ID 42 is locked until town_spot_enable_42 becomes true.
        bool is_lock = !PlayDataManager.FlagStatus.GetLocalBitFlag(flag_name, false);
        print("施設ロックチェック(" + _type.ToString() + ") => " + flag_name + " : " + is_lock.ToString());
        return is_lock;
    }


    /// <summary>
    /// 施設開放フラグ名を作る.
    /// </summary>
    private static string BuildSpotEnableFlagName(uint _spot_id) {
        // Shared by IsSpotLock and CreateIcon so the lock check and button flag use the same name.
        return "town_spot_enable_" + _spot_id.ToString();
    }


    /// <summary>
    /// タウントップから目的地の施設へ向かう.
    /// </summary>
    private void AutoGoSpotChangeFromTop() {
        // Destinations outside this town are left for AutoGoAdventure.
        uint dest_id = PlayDataManager.PlayerData.AutoDestPoint;
        if(GDSMapConfig.GetMapBaseID(dest_id) != TownID) {
            return;
        }

        // 目的地がタウンそのものなら到着済み.
        if(dest_id == TownID) {
            // Arriving at the town itself is the goal, so the destination is cleared with no
            // click.
            PlayDataManager.PlayerData.AutoDestPoint = 0;
            return;
        }

        // サブ施設なら親施設のスプライト名で探す.
        string sprite_name = string.Empty;
        // A sub-spot destination has no icon; its sprite name is remembered to find the parent
        // icon sharing that sprite.
        foreach(GDSTownConfig.Spot s in m_town_info.spot_array) {
            if(s.sub_spot && s.map_id == dest_id) {
                sprite_name = s.sprite_name;
                break;
            }
        }

        foreach(KeyValuePair<string, Icon> pair in m_icon_table) {
            GDSTownConfig.Spot spot = pair.Value.m_spot_info;
            // An icon matches if its map_id is the destination or it shares the sub spot's sprite
            // name; the first match ends the search.
            if(spot.map_id != dest_id && sprite_name != spot.sprite_name) {
                continue;
            }

            MenuCommonButton btn = pair.Value.m_obj.GetComponentInChildren<MenuCommonButton>();
            if(btn != null) {
                // Cleared before the click because OnButtonClick ignores clicks while
                // AutoDestPoint is set. Without a button, the destination stays set and Update
                // tries again.
                PlayDataManager.PlayerData.AutoDestPoint = 0;
                OnButtonClick(btn.gameObject);
            }
            break;
        }
    }


    /// <summary>
    /// 目的地の施設へ自動で移動する.
    /// </summary>
    private void AutoGoSpotChange(uint _spot_id) {
        // Only one auto trip runs at a time; later calls return until the trip's callback clears
        // the flag.
        if(m_is_auto_moving) {
            return;
        }

        if(SpotType == GDSTownConfig.SPOT_TYPE.NONE) {
            AutoGoSpotChangeFromTop();
        }else{
            // 既に目的地にいる.
            if(IsCheckSameSpot(_spot_id)) {
                PlayDataManager.PlayerData.AutoDestPoint = 0;
                return;
            }

            m_is_auto_moving = true;
            // Walks back to the top, clicks the destination from there, then ends the trip and
            // clears the destination.
            StartCoroutine(SeqAutoGoTop(delegate() {
                AutoGoSpotChangeFromTop();
                m_is_auto_moving = false;
                PlayDataManager.PlayerData.AutoDestPoint = 0;
            }));
        }
    }


    /// <summary>
    /// 施設からタウントップまで自動で戻るシーケンス.
    /// </summary>
    private IEnumerator SeqAutoGoTop(System.Action _end_callback) {
        // Each branch triggers one way of backing out, then waits for UI input, the TownMenuTop
        // mask and, in most branches, the tutorial text to settle. An open sub-menu gets a back
        // message and is forgotten in the same way as in OnBackButtonClick.
        if(m_cur_sub_menu) {
            // サブメニューに戻る操作を渡す.
            m_cur_sub_menu.SendMessage("OnBackButtonClick", m_bug.Back, SendMessageOptions.DontRequireReceiver);
            if(m_cur_sub_menu == m_Heal.gameObject) {
                if(m_Heal.SelectParent.activeSelf) {
                    m_cur_sub_menu = null;
                }
            }else{
                m_cur_sub_menu = null;
            }
            yield return null;
            while(!GameManager.IsEnableUIControl()) {
                yield return null;
            }
            while(MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.TownMenuTop) != 0) {
                yield return null;
            }
            while(MenuTutorial.IsShowingTutorialText()) {
                yield return null;
            }
        }else if(SpotType == GDSTownConfig.SPOT_TYPE.REVIVAL) {
            // 教会.
            if(m_bug.BackClickEvent != null) {
                // The revival screen is exited through the bug menu's back click event, if one is
                // set.
                m_bug.BackClickEvent(m_bug.Back);
            }
            yield return null;
            while(!GameManager.IsEnableUIControl()) {
                yield return null;
            }
            while(MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.TownMenuTop) != 0) {
                yield return null;
            }
            while(MenuTutorial.IsShowingTutorialText()) {
                yield return null;
            }
        }else if(SpotType == GDSTownConfig.SPOT_TYPE.POST) {
            // 酒場.
            TownBar bar = m_BarLoader.GetComponentInChildren<TownBar>();
            // The bar handles back through its own OnButtonBackClick message.
            bar.gameObject.SendMessage("OnButtonBackClick", m_bug.Back, SendMessageOptions.DontRequireReceiver);
            yield return null;
            while(!GameManager.IsEnableUIControl()) {
                yield return null;
            }
            while(MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.TownMenuTop) != 0) {
                yield return null;
            }
        }else if(SpotType == GDSTownConfig.SPOT_TYPE.LOT_LOADER) {
            // ロットローダーはリターンボタンで戻る.
            MenuCommonButton back_button = m_bug.Return.GetComponentInChildren<MenuCommonButton>();
            GameManager.DisableUIControl();
            ClickSimulate(back_button, null);
            while(m_is_simulation) {
                yield return null;
            }
            while(MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.TownMenuTop) != 0) {
                yield return null;
            }
            while(MenuTutorial.IsShowingTutorialText()) {
                yield return null;
            }
            while(SpotType != GDSTownConfig.SPOT_TYPE.NONE) {
                yield return null;
            }
        }else if(SpotType == GDSTownConfig.SPOT_TYPE.VISIT) {
            // Visit spots back out through the Back button and also wait for the fade-in to
            // complete.
            MenuCommonButton back_button = m_bug.Back.GetComponentInChildren<MenuCommonButton>();
            GameManager.DisableUIControl();
            ClickSimulate(back_button, null);
            while(m_is_simulation) {
                yield return null;
            }
            while(MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.TownMenuTop) != 0) {
                yield return null;
            }
            while(MenuTutorial.IsShowingTutorialText()) {
                yield return null;
            }
            while(SpotType != GDSTownConfig.SPOT_TYPE.NONE) {
                yield return null;
            }
            while(!MenuFade.IsFadeIn()) {
                yield return null;
            }
        }else{
            // トップか目的地に着くまで一つずつ戻る.
            while(SpotType != GDSTownConfig.SPOT_TYPE.NONE) {
                BackSpot();
                yield return null;
                while(!GameManager.IsEnableUIControl()) {
                    yield return null;
                }
                while(MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.TownMenuTop) != 0) {
                    yield return null;
                }
                while(MenuTutorial.IsShowingTutorialText()) {
                    yield return null;
                }
                if(IsCheckSameSpot(PlayDataManager.PlayerData.AutoDestPoint)) {
                    break;
                }
            }
        }

        // Input is blocked during the closing 0.3 s pause before the callback runs.
        GameManager.DisableUIControl();
        yield return new WaitForSeconds(0.3f);

        if(_end_callback != null) {
            _end_callback();
        }
    }


    /// <summary>
    /// 目的地がタウンの外ならアドベンチャーへ自動で戻る.
    /// </summary>
    private void AutoGoAdventure() {
        if(m_is_auto_moving) {
            return;
        }

        // アイテム超過画面が出たら自動移動をやめる
        if(GameManager.CheckItemOver(GameDataManager.SystemText.SearchTextString("sys_item_over"))) {
            PlayDataManager.PlayerData.AutoDestPoint = 0;
            return;
        }

        m_is_auto_moving = true;
        GameManager.DisableUIControl();
        // After returning to the top, town buttons are blocked and the Back button is clicked by
        // simulation; the block and the trip flag are released once that click has been sent.
        StartCoroutine(SeqAutoGoTop(delegate() {
            MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.TownMenuTop);
            MenuCommonButton back_button = m_bug.Back.GetComponentInChildren<MenuCommonButton>();
            ClickSimulate(back_button, delegate() {
                MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.TownMenuTop);
                m_is_auto_moving = false;
            });
        }));
    }


    /// <summary>
    /// ChangeSceneに使うので定義しとく
    /// </summary>
    public class ChangeSceneParam
    {
        /// <summary>
        /// Passed to SceneManager.RequestEndScene; GoAdventure sets only next_scene and leaves the
        /// other fields at their defaults.
        /// </summary>
        public int next_scene = 0;
        public ulong encount_id = 0;
        public CharaMakeLogic.Mode chara_make_mode;
    }


    /// <summary>
    /// アイコン情報.
    /// </summary>
    [System.Serializable]
    public class Icon {
        /// <summary>
        /// タウン内の施設オブジェクト.
        /// ボタンと範囲を含む全体を指す
        /// </summary>
        public GameObject m_obj;

        /// <summary>
        /// 錠前スプライト.
        /// </summary>
        public UISprite m_spr_lock;


        /// <summary>
        /// 目的地スプライト.
        /// </summary>
        public UISprite m_spr_dest;


        /// <summary>
        /// ボタン背景(影元)
        /// </summary>
        public UISprite m_spr_btn;


        /// <summary>
        /// コメントオブジェクト.
        /// </summary>
        public GameObject m_obj_comment;


        /// <summary>
        /// 施設名オブジェクト
        /// </summary>
        public GameObject m_obj_name_null;


        /// <summary>
        /// 施設情報
        /// </summary>
        public GDSTownConfig.Spot m_spot_info;

        /// <summary>
        /// Menu state this icon leads to, TOWN_TOP + 1 + spot type; CheckBalloon compares it to
        /// TOWN_FRIEND.
        /// </summary>
        public GDDPlayerData.MENU_STATE m_menu_state;
        
        /// <summary>
        /// マップID
        /// </summary>
        public uint spot_id;

        /// <summary>
        /// ロック色.
        /// </summary>
        private static readonly Color ColorGlay = new Color(0.5f, 0.5f, 0.5f);

        /// <summary>
        /// ロック色.
        /// </summary>
        private static readonly Color ColorGlayTop = new Color(0.745f, 0.588f, 0.063f);

        /// <summary>
        /// ロック色.
        /// </summary>
        private static readonly Color ColorGlayBottom = new Color(0.608f, 0.275f, 0.0f);

        /// <summary>
        /// 通常色.
        /// </summary>
        private static readonly Color ColorNormalTop = new Color32( 243, 198, 18, 255 );


        /// <summary>
        /// 通常色.
        /// </summary>
        private static readonly Color ColorNormalBottom = new Color32( 236, 106, 0, 255 );


        /// <summary>
        /// ロックのオンオフ.
        /// </summary>
        public void Lock(bool _lock) {
            // The lock sprite shows only while locked; labels, name plates and button take grey
            // tones then and return to normal colors when unlocked.
            if(m_spr_lock != null) {
                m_spr_lock.gameObject.SetActive(_lock);
            }

            // コメント.
            if(m_obj_comment != null) {
                UILabelGradation[] labels = m_obj_comment.GetComponentsInChildren<UILabelGradation>();
                if(labels != null) {
                    Color top = ColorNormalTop;
                    Color btm = ColorNormalBottom;
                    if(_lock) {
                        top = ColorGlayTop;
                        btm = ColorGlayBottom;
                    }
                    foreach(UILabelGradation label in labels) {
                        label.TopColor    = top;
                        label.BottomColor = btm;
                    }
                }
            }

            // その他は単色.
            Color c = _lock ? ColorGlay : Color.white;
            if(m_obj_name_null != null) {
                Common.UI.SetColorChildren(m_obj_name_null, c);
            }
            if(m_spr_btn != null) {
                // Alpha is saved and restored, so recoloring does not undo an ongoing fade of the
                // button sprite.
                float a = m_spr_btn.alpha;
                m_spr_btn.color = c;
                m_spr_btn.alpha = a;
            }
        }

        /// <summary>
        /// 新着バルーンのチェック.
        /// </summary>
        /// <param name="_dest_story">ストーリーの目的地</param>
        /// <param name="_quest_story">ストーリーのクエスト</param>
        /// <param name="_dest_normal">通常の目的地</param>
        /// <param name="_quest_normal">通常のクエスト</param>
        /// <returns></returns>
        public bool CheckBalloon(uint[] _dest_story, uint[] _quest_story, uint[] _dest_normal, uint[] _quest_normal) {
            // Checks in priority order: story destination, normal destination whose quest has all
            // key purposes cleared, any normal destination, then a pending bar reward on the
            // friend spot. The first match picks the balloon sprite.
            bool is_ballon  = false;
            string balloon = string.Empty;
            float  scale   = 0.5f;
            for(int i = 0; i < _dest_story.Length; i++) {
                if(spot_id == _dest_story[i]) {
                    is_ballon  = true;
                    balloon = "town_story";
                    break;
                }
            }
            if(!is_ballon) {
                for(int i = 0; i < _dest_normal.Length; i++) {
                    if(spot_id == _dest_normal[i]) {
                        // Normal destinations and their quests are paired by index, so the quest
                        // at position i belongs to destination i; a shorter or null quest array
                        // skips the check.
                        if(_quest_normal != null && i < _quest_normal.Length) {
                                GDDQuestStatus.ActiveStatus status = PlayDataManager.QuestStatus.SearchActiveStatus(_quest_normal[i]);
                                if(status != null && status.IsClearCurKeyPurposeAll) {
                                is_ballon = true;
                                balloon = "talk_quest_end";
                                break;
                            }
                        }
                    }
                }
            }
            if(!is_ballon) {
                for(int i = 0; i < _dest_normal.Length; i++) {
                    if(spot_id == _dest_normal[i]) {
                        is_ballon = true;
                        balloon = "talk_quest";
                        break;
                    }
                }
            }

            // 報酬バーがあるならバルーンを表示する
            if(!is_ballon) {
                if(m_menu_state == GDDPlayerData.MENU_STATE.TOWN_FRIEND) {
                    if(MenuGameDataUtil.IsBarRewardExist()) {
                        is_ballon = true;
                        balloon = "talk_bar_01";
                        // Bar reward balloon is drawn at full sprite size, the others at half.
                        scale = 1.0f;
                    }
                }
            }
            
            if(is_ballon) {
                Common.Utility.SetActive(m_spr_dest, true);
                SetBalloon( balloon, scale);
            }else{
                Common.Utility.SetActive(m_spr_dest, false);
            }

            if(!is_ballon) {
                // If no quest or reward balloon applied, a balloon attached to this spot in the
                // balloon config may still show; the return value reports whether any balloon is
                // now shown.
                is_ballon = CheckSpotBalloon();
            }

            return is_ballon;
        }

        /// <summary>
        /// 施設に付与されているバルーンの表示状況確認
        /// 施設マスタのマップIDに対応した施設バルーンのチェック
        /// </summary>
        /// <returns></returns>
        public bool CheckSpotBalloon() {

            // A balloon already showing takes priority, so this returns false without changing it.
            if(m_spr_dest.gameObject.activeSelf) {
                return false;
            }

            GDSBalloonConfig.TownBalloon data = GameDataManager.BalloonConfig.SearchTownBalloonFromAttach( spot_id );
            if( data == null ) {
                return false;
            }
            // The balloon config picks the icon through GetBestIcon; no entry or no icon leaves
            // the balloon hidden.
            GDSBalloonConfig.TownIcon icon = data.GetBestIcon();

            if(icon == null) {
                return false;
            }

            Common.Utility.SetActive(m_spr_dest, true);

            SetBalloon( icon.icon_name, 0.5f );

            return true;
        }

        private void SetBalloon(string _spr_name, float _scale_rate) {
            // Tween endpoints follow the new sprite's size. Example: a 96x74 sprite at rate 0.5
            // gives from (48, 37, 0.5) and to (52.8, 40.7, 0.55).
            m_spr_dest.spriteName =  _spr_name;
            TweenScale tween = m_spr_dest.GetComponent<TweenScale>();
            if(tween != null) {
                UIAtlas.Sprite s = m_spr_dest.GetAtlasSprite();
                if(s != null) {
                    tween.from = new Vector3(s.outer.width, s.outer.height, 1.0f) * _scale_rate;
                    tween.to = 1.1f * tween.from;
                }
                tween.Reset();
            }
        }
    }


    /// <summary>
    /// クリックシミュレート
    /// </summary>
    /// <param name="_button"></param>
    public void ClickSimulate( MenuCommonButton _button, System.Action _end_callback ) {

        // A second simulation while one is running, or a null button, is ignored and its callback
        // never runs.
        if( m_is_simulation ) {
            return;
        }

        if( _button == null ) {
            return;
        }

        m_is_simulation = true;

        StartCoroutine( SeqClickSimulate ( _button, _end_callback ) );
    }


    /// <summary>
    /// クリックシミュレートシーケンス
    /// </summary>
    /// <param name="_button"></param>
    /// <param name="_end_callback"></param>
    /// <returns></returns>
    private IEnumerator SeqClickSimulate( MenuCommonButton _button, System.Action _end_callback ) {

        // フェードIN中に実行するとバグるので
        while (!MenuFade.IsFadeIn ()) {
            // Waits until any fade-in has finished and the bug menu is idle before pressing.
            yield return null;
        }

        // DEBUGボタン押下中に実行するとバグるので
        while (m_bug.IsRunningBusy) {
            yield return null;
        }

        // UI control is enabled so the button accepts the simulated press.
        GameManager.EnableUIControl ();
        _button.SendMessage("OnPress", true);
        yield return null;  // この間にボタン押されてないか判定してくれてるので、ただOnPressを送るとタップ抑制が掛からなかった。1f待つと抑制掛かるので、1f 待ってる
        // The click is sent after one frame following OnPress, then one more frame passes before
        // the callback runs and the next simulation is allowed.
        _button.SendMessage("OnClick");
        yield return null;

        if( _end_callback != null ) {
            _end_callback();
        }

        m_is_simulation = false;
    }


    /// <summary>
    /// 指定したスポットIDが現在選択しているスポットとおなじかを確認する
    /// </summary>
    private bool IsCheckSameSpot( uint _spot_id ) {
        
        // Uses the same sprite-name matching as AutoGoSpotChangeFromTop, so a sub-spot destination
        // counts as reached when the open facility is its parent icon's type.
        string sprite_name = string.Empty;

        foreach(GDSTownConfig.Spot s in m_town_info.spot_array) {
            if(s.sub_spot && s.map_id == _spot_id) {
                sprite_name = s.sprite_name;
                break;
            }
        }

        GDSTownConfig.Spot spot = null;
        foreach(KeyValuePair<string, Icon> pair in m_icon_table) {
            spot = pair.Value.m_spot_info;

            if(spot.map_id != _spot_id && spot.sprite_name != sprite_name) {
                continue;
            }

            if(spot.type == SpotType) {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// 施設ボタンのロック制御
    /// 使ってないので必要になったら呼びましょう
    /// </summary>
    /// <param name="_is_lock"></param>
    private void SetTownSpotButtonLock(bool _is_lock) {

        // Sets IsButtonLock on every icon's button except those whose lock sprite is showing, so
        // locked spots keep their state.
        foreach(KeyValuePair<string, Icon> pair in m_icon_table) {
            // カギがかかっていたら変更しない.
            Icon icon = pair.Value;
            if(icon == null) {
                continue;
            }
            if(icon.m_spr_lock != null && icon.m_spr_lock.gameObject.activeSelf) {
                continue;
            }

            MenuCommonButton btn = icon.m_obj.GetComponentInChildren<MenuCommonButton>();
            if(btn) {
                Debug.LogError("入ってはいます");
                btn.IsButtonLock = _is_lock;
            }
        }
    }
}
