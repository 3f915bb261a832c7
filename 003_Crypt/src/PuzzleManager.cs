using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Net;

public class PuzzleManager : MainMenuBase
{
    // ============================================================
    // シリアライズ変数
    // ============================================================

    [SerializeField] UnityEngine.Object PREFAB_PANEL;                   // パネルのプレハブ
    /// <summary>
    /// Instantiated once per panel in StartAction, so panel ii always owns the disappear effect
    /// stored at index ii of m_disappear_effect.
    /// </summary>
    [SerializeField] UnityEngine.Object PREFAB_EFFECT_DISAPPEAR;        // 消滅エフェクトのプレハブ
    /// <summary>
    /// Bomb, cross and material prefabs are instantiated on each use by CreateBonusEffect,
    /// CreateCrossEffect and CreateMaterialEffect, each parented under the object looked up by
    /// OBJ_NAME_TMP_EFFECT_B.
    /// </summary>
    [SerializeField] UnityEngine.Object PREFAB_EFFECT_BOMB;             // ボムエフェクトのプレハブ
    [SerializeField] UnityEngine.Object PREFAB_EFFECT_CROSS;            // クロスエフェクトのプレハブ
    [SerializeField] UnityEngine.Object PREFAB_EFFECT_MATERIAL;         // マテリアルエフェクトのプレハブ
    /// <summary>
    /// StartAction sets this atlas's replacement to the atlas for the current make type, and
    /// OnDestroy destroys that replacement. Panels and disappear effects receive ATLAS_NORMAL
    /// itself, so they draw through whichever replacement is set.
    /// </summary>
    [SerializeField] UIAtlas ATLAS_NORMAL;                              // アトラス
    [SerializeField] UIAtlas ATLAS_NORMAL_COMP;                         // アトラス
    /// <summary>
    /// Update_Quality fills the first gauge as m_score / m_quality_max; the second gauge shows only
    /// the part of m_score above m_quality_max, scaled by m_quality_max2.
    /// </summary>
    [SerializeField] UISprite QUALITY_GAUGE;                            // 品質ゲージ
    [SerializeField] UISprite QUALITY_GAUGE2;                           // 品質ゲージ
    [SerializeField] UISlider CP_GAUGE;                                 // CPゲージ
    [SerializeField] UILabelGradation CP_NUM;                           // CPテキスト

    [SerializeField] int                CP_MAX;                         // CP最大値
    /// <summary>
    /// Deducted through GameManager.DecFairyCoin once per retry in ResetPuzzle, and passed to the
    /// fairy aid window as its coin cost.
    /// </summary>
    [SerializeField] int                RETRY_COIN_NUM = 5;             // リトライ時の妖精コイン消費数
    /// <summary>
    /// Indexed by the coin selection that the roulette callback reports. EndAction_Success deducts
    /// ROULETTE_COIN_NUM[selection], and the selection stays 0 when no roulette runs, so entry 0
    /// applies to every success without a roulette.
    /// </summary>
    [SerializeField] int[]              ROULETTE_COIN_NUM = 
     { 0, 5, 3, 1 };                                                    // ルーレット時の妖精コイン消費数


    /// <summary>
    /// On success its TweenAlphaChild and TweenPosition components are enabled to fade and move the
    /// board away.
    /// </summary>
    [SerializeField] UIPanel PANEL_PANELS;                              // エフェクト表示制御用パネル
    /// <summary>
    /// Its TweenAlpha is forced to full alpha when the fail screen opens and on retry. The panel is
    /// faded out and back in around the fairy aid window, and faded out before a merge give-up.
    /// </summary>
    [SerializeField] UIPanel PANEL_TOP;                                 // エフェクト表示制御用パネル
    [SerializeField] GameObject CTRL_LOCK_OBJ;                          // 操作無効オブジェクト
    /// <summary>
    /// PauseExec hides every object listed here and OnButtonPause_Continue shows them again, so the
    /// board is not visible under the pause window.
    /// </summary>
    [SerializeField] GameObject[] PAUSE_OBJ_LIST;                       // ポーズしたときに非表示にするオブジェクト
    [SerializeField] UILabelGradation LIMIT_COUNT;                      // 残り時間テキスト
    [SerializeField] UILabelGradation LIMIT_TYPE_VIEW;                  // 残り時間テキスト
    /// <summary>
    /// These labels show the collected count (quota minus rest). They start at "0" in red and turn
    /// dark red when a type's quota is met, and OnFallMaterial walks over this array's full length.
    /// </summary>
    [SerializeField] UILabelGradation[] MATERIAL_REST_NUM;              // 残り素材数テキスト
    [SerializeField] UILabelGradation[] MATERIAL_MAX_NUM;              // 残り素材数テキスト
    /// <summary>
    /// FillPanel and SelectMaterialType sum stock over this array's length, so m_material_info must
    /// be at least as long; Awake sizes it for the default three types.
    /// </summary>
    [SerializeField] UISprite[] MATERIAL_ICON_U;                        // 素材アイコン
    /// <summary>
    /// OnStart hides entry 2 when fewer than three material types are used.
    /// </summary>
    [SerializeField] GameObject[] MATERIAL_PARENT;                      // 説明の親
    [SerializeField] UILabelGradation[] MATERIAL_NUM_HELP;                       // 素材数
    [SerializeField] UISprite[] MATERIAL_ICON_HELP;                     // 素材アイコン
    /// <summary>
    /// Scaled in from zero while the help message is open and scaled back to zero by iTween when it
    /// closes; with two types the first two are first moved to fixed positions.
    /// </summary>
    [SerializeField] TweenScale[] MATERIAL_ICON_TWEEN;                     // 素材アイコン
    [SerializeField] UILabelGradation TARGET_NAME;                      // 開始時制作アイテム名
    [SerializeField] UISprite TARGET_ICON;                              // 開始時制作アイテムアイコン
    [SerializeField] GameObject OBJ_PANELS_M;                           // パネル群-メイン
    [SerializeField] GameObject OBJ_PANELS_F;                           // パネル群-前面
    /// <summary>
    /// Add returns the current combo count, which ExecDelete turns into a bonus; ResetPuzzle resets
    /// it.
    /// </summary>
    [SerializeField] PuzzleCombo OBJ_COMBO;                             // 連鎖コンボID
    /// <summary>
    /// StartAction gives it a 1×1 white texture tinted black at 40% alpha. The cover stays visible
    /// until OnStart finishes and is shown again for pause and for both end sequences.
    /// </summary>
    [SerializeField] GameObject OBJ_COVER;                              // Cover画面
    [SerializeField] GameObject OBJ_PAUSE;                              // ポーズ画面
    [SerializeField] GameObject OBJ_PAUSE_WIN;                          // ポーズウィンドウ
    [SerializeField] GameObject OBJ_PAUSE_BTN;                          // ポーズ画面ボタン
    [SerializeField] GameObject[] OBJ_SUCCESS_TELOP;                    // 成功画面テロップ
    [SerializeField] GameObject OBJ_FAIL;                               // 失敗画面
    [SerializeField] GameObject OBJ_FAIRY_AID;                          // 失敗画面のフェアリーエイド
    /// <summary>
    /// Every call site except MATERIAL_BEAM_DEST fetches the PuzzleMakingBase below this object
    /// with GetComponentInChildren and skips the call when none is found.
    /// </summary>
    [SerializeField] GameObject OBJ_MAKING;                             // 調合アニメーション親
    [SerializeField] GameObject OBJ_ARROWS;                             // 課題の矢印
    [SerializeField] GameObject OBJ_RESULT;                             // 完成の結果画面
    [SerializeField] GameObject OBJ_HELP;                               // 課題ヘルプ画面
    [SerializeField] UIImageButton BTN_PAUSE;                           // ポーズボタン
    /// <summary>
    /// Animated in by AppearProductIcon; at the end of EndAction_Success its child UITexture is
    /// what gets stored into the bag.
    /// </summary>
    [SerializeField] PickItem ICON_PRODUCT;                             // 完成品アイコン
    /// <summary>
    /// Indexed with m_success_rank - 1, so only ranks 1 and 2 write a bonus text.
    /// </summary>
    [SerializeField] UILabelGradation[] LABEL_SUCCESS_BONUS;            // テロップのボーナス効果発動テキスト
    /// <summary>
    /// These colour tweens have their target switched to red (255, 50, 50) when CP or time runs
    /// low; OnStart and ResetPuzzle set the targets back to white.
    /// </summary>
    [SerializeField] TweenColor CLR_TWEEN_CP_NUM;                       // CP数値の色テーウィーン
    [SerializeField] TweenColor CLR_TWEEN_CP_BAR;                       // CPゲージの色テーウィーン
    [SerializeField] TweenColor CLR_TWEEN_TIME;                         // 残り時間数値の色テーウィーン
    [SerializeField] TweenColor CLR_TWEEN_PUZZLE_WIN;                   // 調合残り素材数テロップの色テーウィーン
    /// <summary>
    /// The first gauge's tween is disabled once that gauge is full. The second gauge's tween is
    /// enabled as soon as that gauge has any fill, and ResetPuzzle restores both.
    /// </summary>
    [SerializeField] TweenColor CLR_TWEEN_QUALITY_GAUGE;                // 品質ゲージ下地蓮華の色テーウィーン
    [SerializeField] TweenColor CLR_TWEEN_QUALITY_GAUGE2;               // 品質ゲージ下地蓮華の色テーウィーン

    /// <summary>
    /// For the Craft type StartAction moves this object's parent and flips the balloon. Its
    /// TweenScale replays whenever a material beam arrives, and its TweenAlphaChild fades it on
    /// success.
    /// </summary>
    [SerializeField] GameObject MAKING_ICON_PARENT;                     // 完成ゲージオブジェクト
    [SerializeField] GameObject MAKING_ICON_BLN_PARENT;                     // 完成ゲージバルーンオブジェクト
    [SerializeField] UITexture MAKING_ICON_BLN_BASE;                        // 完成ゲージバルーン
    [SerializeField] UITexture MAKING_ICON_BLN_SDW;                         // 完成ゲージバルーン影
    /// <summary>
    /// Update_IconGauge moves fillAmount toward m_dst_making_gauge; StartAction uses the product
    /// icon texture as its mask.
    /// </summary>
    [SerializeField] UITextureMultiScroll MAKING_ICON_GAUGE;                // 完成ゲージアイコン
    [SerializeField] UITexture MAKING_ICON_GAUGE_NEG;                       // 完成ゲージアイコンネガ
    [SerializeField] UITexture MAKING_ICON_GAUGE_SDW;                       // 完成ゲージアイコン影

    /// <summary>
    /// Shows up to three returned materials flying to the bag; a single returned item uses slot 1,
    /// otherwise slots start at 0.
    /// </summary>
    [SerializeField] PickItem[] MATERIAL_BACK_ICON;                     // 余った素材を逃がすアニメのアイコン

    /// <summary>
    /// Loads the material and target icon textures into atlases that are looked up later by icon
    /// path; OnDestroy unloads every requested texture.
    /// </summary>
    [SerializeField] TextureMergeSystem ICON_MANAGER;                   // アイコン画像管理部品
    [SerializeField] UITexture TTL_TEXTURE;                   // チュートリアル画像
    /// <summary>
    /// Play list 0 shows the tutorial image and play list 1 hides it, and OnStart waits on
    /// OnCompeteFunc for each.
    /// </summary>
    [SerializeField] MenuCommonAnimation TTL_ANIMATION;                   // チュートリアル画像アニメーション


    // ============================================================
    // 定数
    // ============================================================

    public static readonly byte PANEL_CLR_NUM = 5;                  // パネル色数
    /// <summary>
    /// The colour index one past the normal colours 0..4. Block and fixed panels carry it,
    /// IsDeletable never matches it, and it is the extra row of PuzzlePanel.SPRITE_NAME.
    /// </summary>
    public static readonly byte PANEL_CLR_EXT = PANEL_CLR_NUM;      // 特殊パネル色
    public static readonly byte PANEL_FNC_NUM = 5;                  // パネル機能数
    public static readonly byte PANEL_NUM_W = 7;                    // パネル横数
    public static readonly byte PANEL_NUM_H = 7;                    // パネル縦数
    /// <summary>
    /// 49 panels are stored row by row: index = row × 7 + column, with row 0 at the top, so U
    /// subtracts 7 and D adds 7. For example, index 23 is row 3, column 2.
    /// </summary>
    public static readonly byte PANEL_NUM = (byte)(PANEL_NUM_W * PANEL_NUM_H);   // パネル総数
    public static readonly byte PANEL_GAP_W = 88;                   // パネル横間隔
    public static readonly byte PANEL_GAP_H = 88;                   // パネル縦間隔
    /// <summary>
    /// 88 / 2 = 44, the x of column 0's centre; FillPanel places a new panel in column c at x = c ×
    /// 88 + 44.
    /// </summary>
    public static readonly int PANEL_OFS_W = PANEL_GAP_W / 2;       // パネル横オフセット
    /// <summary>
    /// -88 × 7 + 44 = -572. FillPanel places the n-th new panel of a column at y = (7 + n) × 88 -
    /// 572, which is 44 for n = 0 and 132 for n = 1, stacking new panels above one another.
    /// </summary>
    public static readonly int PANEL_OFS_H = -PANEL_GAP_H * PANEL_NUM_H + PANEL_GAP_H / 2;       // パネル縦オフセット

    public static readonly float TIME_DISAPPEAR_PRE = 0.15f;        // 消滅エフェクト前半の秒数
    public static readonly float TIME_DISAPPEAR_PST = 0.2f;         // 消滅エフェクト後半の秒数
    /// <summary>
    /// DeletePanel multiplies each panel's delete order by this delay, so order 0 starts at once
    /// and order 3 waits 0.3 s; bombs, crosses and blocks spread outward this way.
    /// </summary>
    public static readonly float TIME_DELETE_RUG = 0.1f;            // 消しに関する処理の遅延秒数
    /// <summary>
    /// MovePanel animates both swapped panels over this many seconds.
    /// </summary>
    public static readonly float TIME_SWAP = 0.07f;                 // 入れ替えに掛かる秒数
    public static readonly float TIME_DELETE = 0.2f;                // 消滅にかかる秒数
    public static readonly float TIME_GENERATE_BOMB = 0.3f;         // ボム生成にかかる秒数
    public static readonly float TIME_SCORE_FILL = 1.0f;            // スコアの加算に掛かる秒数

    public static readonly float TIME_COMBO = 4.0f;                 // コンボ継続秒数
    public static readonly float TIME_LINE_EFFECT = 0.5f;           // ラインのエフェクト時間
    /// <summary>
    /// Starting time set by Setup and ResetPuzzle; Setup adds 30 s more when the skill check
    /// passes.
    /// </summary>
    public static readonly float TIME_LIMIT = 120.0f;               // 制限時間
    public static readonly float ACC_FILL = 120.0f;                 // 加算アニメ時間

    /// <summary>
    /// Setup splits this total evenly over the material types with integer division: 2 types give 3
    /// each, and 3 types give 2 each. OnMaterialBeamArrived also divides the remaining count by it
    /// for the making gauge.
    /// </summary>
    public static readonly int MATERIAL_SUM = 6;                    // 素材の総数

    // ゲームオブジェクト名
    public static readonly string OBJ_NAME_TMP_EFFECT_B = "__TmpEffect_10";  // 一時オブジェクト名
    public static readonly string OBJ_NAME_TMP_EFFECT_T = "__TmpEffect_20";  // 一時オブジェクト名
    public static readonly string OBJ_NAME_DISAPPEAR = "__DisappearEffects"; // 消滅エフェクト親オブジェクト名

    /// <summary>
    /// StartAction requests and waits for all six of these effect resources before building the
    /// board, and OnDestroy removes the same six.
    /// </summary>
    public static readonly string EFF_NAME_DISAPPEAR = "eo010000";          // エフェクト管理のリソース名
    public static readonly string EFF_NAME_SUCCESS = "eo010100";            // エフェクト管理のリソース名
    public static readonly string EFF_NAME_FAIL = "eo010700";               // エフェクト管理のリソース名
    public static readonly string EFF_NAME_MATERIAL_ARRIVE = "eo010800";    // エフェクト管理のリソース名
    public static readonly string EFF_NAME_TRAJECTORY = "eo011000";         // エフェクト管理のリソース名
    public static readonly string EFF_NAME_MATERIAL_STAR = "eo010900";      // エフェクト管理のリソース名

    /// <summary>
    /// The fairy aid, experience result, result window and roulette menus are loaded here before
    /// they are instanced. PrizeInBag and NextIcon are instanced without a load call in this class.
    /// </summary>
    public static readonly string MENU_NAME_PRIZE_IN_BAG = "PrizeInBag";    // リソース管理メニュー名
    public static readonly string MENU_NAME_NEXT_ICON = "NextIcon";    // リソース管理メニュー名
    public static readonly string MENU_NAME_FAIRY_AID = "FairyAid";         // リソース管理メニュー名
    public static readonly string MENU_NAME_EXP_RESULT = "MenuBattleResult"; // リソース管理メニュー名
    public static readonly string MENU_NAME_RESULT_WINDOW = "ResultWindow"; // リソース管理メニュー名
    public static readonly string MENU_NAME_PUZZLE_ROULETTE = "PuzzleRoulette"; // リソース管理メニュー名

    /// <summary>
    /// Sizes m_fix_idx and m_fix_fill_dir in Awake.
    /// </summary>
    byte PANEL_FIX_NUM = 2;                                             // 固定パネル数
    /// <summary>
    /// Caps m_mtr_cur_num, the number of material panels on the board at once. It also sets how
    /// many grade slots of UseItemInfo.m_material_use_num ConsumeUseItem and __CreateMaterialInfo
    /// read.
    /// </summary>
    const byte MATERIAL_MAX = 3;                                        // 盤面上の素材パネル最大数
    /// <summary>
    /// FillPanel compares Random.Range(0, 100) with these percentages once per refill. That gives a
    /// 10% chance of one new cross panel, and, while stock remains and fewer than MATERIAL_MAX
    /// materials are on the board, a 40% chance of one new material panel.
    /// </summary>
    float CROSS_PANEL_GEN_RATE = 10.0f;                                 // クロスパネル発生率(%)
    float MATERIAL_PANEL_GEN_RATE = 40.0f;                              // 素材パネル発生率(%)
    /// <summary>
    /// Indexed by (int)PuzzleMakeType to build the resource names "PuzzleAtlas…",
    /// "PuzzleAtlas…_comp" and "PuzzleMaking…", so the order must follow MakeType Smithy, Alchemy,
    /// Craft, Magic.
    /// </summary>
    string[] TYPE_NAME = { "Smithy", "Alchemy", "Craft", "Magic" };     // 調合タイプ名

    // ============================================================
    // 変数
    // ============================================================

    PuzzlePanel[] m_panel;
    /// <summary>
    /// Indexed like m_panel; each panel's Setup receives the entry with its own index.
    /// </summary>
    PuzzleEffectDisappear[] m_disappear_effect;

    /// <summary>
    /// True from the start of SwapPanel until its match check. While set, touches cannot start a
    /// new hold and Update_CheckEnd does not declare the end by time or CP.
    /// </summary>
    bool                        m_is_swap = false;
    /// <summary>
    /// Set by SwapPanel when a swap completes a line while the state is not FREE; Update_Delete
    /// then runs the extraction once more and stays in DELETE.
    /// </summary>
    bool                        m_delete_add = false;

    // ---
    int                         m_score = 0;                // 表示中のスコア値
    int                         m_score_view = 0;           // 表示中のスコア値

    float                       m_socre_time = 0.0f;        // スコアの加算時間
    /// <summary>
    /// Multiplies each line's score. Awake sets it to 1 + Cre × 0.003, so a Cre of 100 gives 1.3,
    /// and a 4-panel line then scores 200 × 1.3 = 260.
    /// </summary>
    float                       m_score_rate = 0;           // スコア倍率

    int[]                       m_fix_idx;                  // 固定用パネルIndex
    /// <summary>
    /// Update_Delete resets every entry to DIR.L when a delete phase ends.
    /// </summary>
    PuzzleManager.DIR[]         m_fix_fill_dir;             // 固定用パネルフィルパネル移動方向

    /// <summary>
    /// One flag per column, written by Update_Fill: a column's flag is true once none of its panels
    /// is still SWAP or FILL.
    /// </summary>
    bool[]                      m_fill_end;                 // フィル完了したか

    /// <summary>
    /// Incremented when ShufflePanel or FillPanel places a material panel, and decremented when
    /// ExtractDeletePanel removes one from the bottom row. FillPanel adds no material while the
    /// count is at MATERIAL_MAX.
    /// </summary>
    byte                        m_mtr_cur_num = 0;          // 現在素材数

    /// <summary>
    /// OnApplicationPause and OnApplicationFocus each record their event here and only call
    /// PauseExec when the other flag is not set, so one suspension does not trigger a second pause
    /// call.
    /// </summary>
    bool                        m_app_pause = false;        // アプリポーズ中か
    bool                        m_app_focus = false;        // アプリ遷移中か

    /// <summary>
    /// Index of the held panel, or -1. It is set by OnTouchPanelEnter and cleared by
    /// OnTouchPanelEnd, by SwapPanel at its start, by edit mode after one step, and by DeletePanel
    /// when the held panel is deleted.
    /// </summary>
    int                         m_slide_panel = -1;         // スライド中のパネルIndex
    /// <summary>
    /// GetFlick measures the drag from this touch position.
    /// </summary>
    Vector2                     m_slide_bgn_pos = Vector2.zero; // スライド開始位置

    /// <summary>
    /// Created as a 1×1 white texture in StartAction and destroyed in OnDestroy.
    /// </summary>
    Texture2D m_cover_texture = null;                      // Coverテクスチャ
    UIAtlas[] m_atlas_item_mtr;                            // アイテムアトラス-素材
    UIAtlas m_atlas_item_trg;                              // アイテムアトラス-ターゲット

    /// <summary>
    /// A pool of star effects, one per material type, created inactive under OBJ_PANELS_M.
    /// SetMaterialStar attaches a free one to a material panel; the end sequences and ResetPuzzle
    /// deactivate them again.
    /// </summary>
    GameObject[] m_eff_material;                           // 素材が落ちるエフェクト

    /// <summary>
    /// Destroyed when the player gives up or retries.
    /// </summary>
    GameObject m_obj_fairy_aid;                            // フェアリーエイドオブジェクト
    /// <summary>
    /// Shown under the tutorial image and passed to every result window; OnDestroy destroys it.
    /// </summary>
    MenuNextIcon m_obj_next_icon;

    /// <summary>
    /// Refilled to m_cp_max by Setup and ResetPuzzle, and lowered by CpConsume on every swap,
    /// clamped at 0. Reaching 0 ends the puzzle once the board is idle: it is a success if every
    /// material was collected and a failure otherwise.
    /// </summary>
    public int                  m_cp_cur;                  // 現在CP値
    /// <summary>
    /// Counted down by Update_Limit and clamped at 0; like CP, reaching 0 ends the puzzle once the
    /// board is idle.
    /// </summary>
    public float                m_time_cur;                // 現在残り時間 


    

    // ============================================================
    // パブリック変数
    // ============================================================

    // 調合情報
    public PuzzleManager.MakeType PuzzleMakeType { get; set; } // 調合タイプ

    // 素材情報
    public int CpConsume { get; set; }                         // 消費CP情報
    /// <summary>
    /// SeqEndMakePuzzle reactivates this menu's root object and passes it the result.
    /// </summary>
    public MenuMake MenuMake { get; set; }                     // 調合メニューへの参照
    /// <summary>
    /// Make selects the product APIs and the make inventory path. Any other mode uses the
    /// composition APIs, with m_use_info[0] as the base equipment and m_use_info[1] as the added
    /// equipment.
    /// </summary>
    public MenuMake.MakeSubMenu CreateMode { get; set; }       // 作成モード
    /// <summary>
    /// Sent as recipe_cd in make requests, and counted in the client context after a successful
    /// make.
    /// </summary>
    public int RecipeID { get; set; }                          // レシピID
    /// <summary>
    /// Looked up on every read and returns the x and y of the beam target's local position inside
    /// the making animation. The animation must already be instanced under OBJ_MAKING.
    /// </summary>
    public Vector2 MATERIAL_BEAM_DEST
    {
        get {
            PuzzleMakingBase making = OBJ_MAKING.GetComponentInChildren<PuzzleMakingBase>();
            return new Vector2(making.m_obj_beam_dst.transform.localPosition.x, making.m_obj_beam_dst.transform.localPosition.y);
        }
    }

    // ============================================================
    // 内部型
    // ============================================================

    public enum PZL_STATE                           // パズル進行状態
    {
        FREE = 0,                               // フリー操作
        DELETE,                                 // 消去状態
        FILL,                                   // フィル状態
        SHUFFLE,                                // シャッフル状態
        MATERIAL_COMP,                          // 素材規定数集め完了
        PAUSE,                                  // ポーズ
        START,                                  // 開始時
        END_WAIT,                               // 終了時(素材取得アニメ終了待ち)
        END_SUCCESS,                            // 終了時(調合終了-成功)
        END_FAIL,                               // 終了時(調合終了-失敗)
    }
    /// <summary>
    /// Update runs per-frame logic only for FREE, DELETE, FILL and MATERIAL_COMP; START, PAUSE and
    /// the END states are left only by coroutines or callbacks.
    /// </summary>
    PZL_STATE m_state = PZL_STATE.START;            // 現在の状態
    /// <summary>
    /// Saved by PauseExec and restored by OnButtonPause_Continue.
    /// </summary>
    PZL_STATE m_state_prev_pause = PZL_STATE.START; // ポーズ直前の状態
    /// <summary>
    /// Saved when the materials-complete message opens, and restored by Update_ViewMaterialComp
    /// after 1.5 s.
    /// </summary>
    PZL_STATE m_state_prev_mtr_cmp = PZL_STATE.START;// 素材完了表示直前の状態

    /// <summary>
    /// This class reads FREE, SWAP, FILL and DELETED. Update_Delete waits until every panel is FREE
    /// or DELETED, and Update_Fill waits until no panel is SWAP or FILL.
    /// </summary>
    public enum PNL_STATE : int
    {
        NONE = 0,
        FREE,                                   // 何もしない状態
        SWAP,                                   // 入れ替わっている状態
        DELETE_RSV,                             // 消滅予約状態
        DELETING,                               // 消滅エフェクト中状態
        DELETED,                                // 削除中状態
        FILL,                                   // フィル状態
        SHUFFLE,                                // シャッフル移動中
        GEN_BOMB,                               // ボム生成中
        EXPLODE,                                // ボム起爆中
    }

    /// <summary>
    /// Line matching skips BLOCK, FIX and MATERIAL panels. ExtractDeletePanel_Func spreads a BOMB
    /// to the surrounding 3×3 and a CROSS along its row and column, and it removes any BLOCK next
    /// to a deleted non-block panel. Values 0–4 also index the columns of PuzzlePanel.SPRITE_NAME.
    /// </summary>
    public enum FNC : int                           // 機能状態
    {
        NORMAL = 0,                             // 通常
        CROSS,                                  // クロス状態
        BOMB,                                   // ボム状態
        BLOCK,                                  // 壁
        FIX,                                    // 固定パネル
        MATERIAL,                               // 素材
    }

    /// <summary>
    /// Values 0–3 index PuzzlePanel.m_next and REVERSE_DIR, so L, R, U, D must keep this order;
    /// NONE is skipped wherever all directions are enumerated.
    /// </summary>
    enum DIR : int                                  // 次の移動先
    {
        NONE = -1,
        L = 0,
        R = 1,
        U = 2,
        D = 3,
    }
    /// <summary>
    /// Opposite direction by index: L↔R and U↔D.
    /// </summary>
    DIR[] REVERSE_DIR = { DIR.R, DIR.L, DIR.D, DIR.U };


    /// <summary>
    /// Passed on to MenuMake.OnResumeFromPuzzle. Cancel is used when the player quits or a server
    /// request fails.
    /// </summary>
    public enum Result
    {
        Success,        // 合成成功
        Fail,           // 合成失敗
        Cancel,         // 合成キャンセル
    }

    /// <summary>
    /// One entry per matched line, holding its score and the midpoint between the line's end
    /// panels.
    /// </summary>
    public struct SCORE_INFO
    {
        public Vector2 m_pos;
        public int m_score;
    }

    /// <summary>
    /// Per material type: m_base_num is the quota, m_rest how many are not yet collected, and
    /// m_stock how many are not yet placed on the board. OnFallMaterial only lowers m_rest while it
    /// is above m_stock, which keeps m_stock ≤ m_rest.
    /// </summary>
    public struct MATERIAL_INFO
    {
        public byte m_base_num;
        public byte m_rest;
        public byte m_stock;
        public uint m_item_id;

        /// <summary>
        /// The path with ".png" serves as both sprite name and icon atlas key; a null or empty path
        /// is returned unchanged.
        /// </summary>
        public string GetIconPath()
        {
            string ret = GetIconPathNoExt();
            if (!string.IsNullOrEmpty(ret)) {
                ret += ".png";
            }
            return ret;
        }
        /// <summary>
        /// Pads the icon id to nine digits, so icon id 123 gives "Menu/Icon/itm000000123"; returns
        /// null when the item id is not in the item config.
        /// </summary>
        public string GetIconPathNoExt()
        {
            GDSItemConfig.BaseInfo item_conf = GameDataManager.ItemConfig.SearchAll(m_item_id);
            if (item_conf != null) {
                return "Menu/Icon/itm" + item_conf.GetIconID().ToString("d9");
            }
            return null;
        }

    }
    /// <summary>
    /// Indexes TYPE_NAME and the production job's lvup array, and, offset by 5,
    /// MenuBattleResult.ExpType.
    /// </summary>
    public enum MakeType
    {
        None = -1,
        Smithy,
        Alchemy,
        Craft,
        Magic,
        Num,
    }


    /// <summary>
    /// Indexed by line length: 3 gives 100, 4 gives 200, and 5 to 7 give 500. Lengths below 3 never
    /// reach it, and 7 is the longest line on a 7-wide board.
    /// </summary>
    private int[] SCORE_NORMAL = { 0, 0, 0, 100, 200, 500, 500, 500 };    // 通常消しの加算スコア
    /// <summary>
    /// Stored as m_score_on_del on panels caught by a cross or a bomb; blocks removed next to a
    /// deletion get 0.
    /// </summary>
    private int SCORE_CROSS = 100;                                      // クロス消しの加算スコア
    private int SCORE_BOMB = 100;                                       // ボム消しの加算スコア
    /// <summary>
    /// ExecDelete adds min(combo, 5) × 100 per delete phase, so combo 3 adds 300 and any combo of 5
    /// or more adds 500.
    /// </summary>
    private int SCORE_COMBO_BASE = 100;                                 // コンボ倍率
    private int SCORE_COMBO_MAX = 5;                                    // 最大コンボ数

    /// <summary>
    /// The default of 3 sizes m_eff_material and m_material_info in Awake. Setup overwrites it with
    /// the real count, which therefore must not exceed 3.
    /// </summary>
    private int m_mtr_type_num = 3;                                      // 素材種類数
    /// <summary>
    /// Setup sets both maxima to rare_rank × 5000 + 25000, e.g. 35000 for rank 2. Reaching the sum
    /// of both gives rank 2.
    /// </summary>
    private int m_quality_max = 50000;                                   // 品質最大
    private int m_quality_max2 = 50000;                                  // 品質２最大
    /// <summary>
    /// Replaced by the player's MaxCp in Setup.
    /// </summary>
    private int m_cp_max = 1000;                                         // CP
    // 現在の制作アイテム情報
    private MATERIAL_INFO[] m_material_info;
    private MATERIAL_INFO m_target_info;

    /// <summary>
    /// In composition modes this is the base equipment from m_use_info[0]; after a weapon or armour
    /// make it is the newly added inventory entry.
    /// </summary>
    private GDDInventoryStatus.EquipData m_target_equip;    // 制作物(省略時はnull)

    /// <summary>
    /// -1 is failure and 0 is success. 1 means m_score reached m_quality_max, and 2 means it
    /// reached both maxima. It indexes OBJ_SUCCESS_TELOP and is sent to the server as the
    /// PuzzleResult.
    /// </summary>
    private int m_success_rank = 0;
    /// <summary>
    /// The displayed making gauge moves toward the target value at 1.0 per second;
    /// OnMaterialBeamArrived sets the target.
    /// </summary>
    private float m_cur_making_gauge = 0.0f;
    private float m_dst_making_gauge = 0.0f;

    /// <summary>
    /// Make has one entry per material type with per-grade counts. Other modes use [0] as the base
    /// equipment, [1] as the added equipment, and [2] as the item consumed with them.
    /// </summary>
    private MenuMake.UseItemInfo[] m_use_info;

    /// <summary>
    /// Materials returned by a successful make, one id per unit: at most 1 entry for rank 1 and 3
    /// for rank 2.
    /// </summary>
    private uint[] m_back_item_id;
    private int m_back_num = 0;

    // 注入素材
    Texture m_balloon_tex;
    /// <summary>
    /// The balloon and product textures are loaded by StartAction and destroyed in OnDestroy.
    /// </summary>
    Texture m_product_tex;

    /// <summary>
    /// Counts deleted material panels whose beam has not arrived yet. DeletePanel raises it,
    /// OnMaterialBeamArrived lowers it, and Update_CheckEnd holds END_WAIT until it is 0.
    /// </summary>
    int m_mtr_eff_num = 0;
    /// <summary>
    /// Bonus BP from Setup, added to the base equipment on a successful composition.
    /// </summary>
    ushort m_compo_add_bp;
    /// <summary>
    /// Raised once per fairy-aid retry. After the result is sent, one puzzle_retry request per
    /// retry is posted within a single task.
    /// </summary>
    int m_retry_num = 0;

    /// <summary>
    /// Starts counting once the materials-complete message opens; once it is above 0 the message is
    /// not shown again.
    /// </summary>
    float m_material_comp_msg_time = 0;

    private DebugMenu m_debug_menu;

    /// <summary>
    /// Keeps the BGM from being pushed a second time when ResetPuzzle runs OnStart again.
    /// </summary>
    bool m_bgm_pushed = false;

    /// <summary>
    /// Set from the experience result in GetExp; when true, the SNS share menu runs before the
    /// puzzle ends.
    /// </summary>
    private bool m_is_now_lv_up = false;

    
    /// <summary>
    /// Fills the shared sprite name table, sizes the per-board arrays and computes the score rate.
    /// Setup writes into m_material_info, so it must run after this.
    /// </summary>
    void Awake()
    {
        // --  パネル名初期化  -------------------------------------------
        PuzzlePanel.SPRITE_NAME = new string[ PANEL_CLR_NUM + 1, PANEL_FNC_NUM ];
        // Colours 0..4 get "panel01".."panel05" in column 0, with the "_cross" and "_bomb"
        // variants in columns 1 and 2, e.g. colour 2 gives "panel03_bomb". Columns follow the FNC
        // values.
        for (int ii = 0; ii < PANEL_CLR_NUM; ii++) {
            PuzzlePanel.SPRITE_NAME[ii, 0] = "panel" + (ii + 1).ToString("D2");
            PuzzlePanel.SPRITE_NAME[ii, 1] = PuzzlePanel.SPRITE_NAME[ii, 0] + "_cross";
            PuzzlePanel.SPRITE_NAME[ii, 2] = PuzzlePanel.SPRITE_NAME[ii, 0] + "_bomb";
        }
        // Only the extra colour row gets entries for columns 3 and 4, the BLOCK and FIX values.
        PuzzlePanel.SPRITE_NAME[PANEL_CLR_EXT, 3] = "panel_enmy";
        PuzzlePanel.SPRITE_NAME[PANEL_CLR_EXT, 4] = "block";

        m_fix_idx = new int[PANEL_FIX_NUM];
        m_fix_fill_dir = new DIR[PANEL_FIX_NUM];

        m_fill_end = new bool[ PANEL_NUM_W ];

        // --  素材の初期化  ---------------------------------------------
        m_eff_material = new GameObject[m_mtr_type_num];

        // --  ターゲット情報の初期化  -----------------------------------
        m_material_info = new MATERIAL_INFO[m_mtr_type_num];

        // --  味方カード情報より  ---------------------------------------
        GDDCharaStatus mchr = PlayDataManager.PlayerData.PlayerStatus;
        // Each Cre point adds 0.3% to every line score.
        m_score_rate = 1.0f + mchr.GetCre(true, false, false) * 0.003f;

        // --  デバッガ参照  ---------------------------------------------
        m_debug_menu = UnityEngine.Object.FindObjectOfType<DebugMenu>();

        // --  リトライ数  -----------------------------------------------
        m_retry_num = 0;
    }



    /// <summary>
    /// Stores the inputs and resets per-run values in arrays that Awake allocated for three types;
    /// it must run before StartAction reads the material and target icons.
    /// </summary>
    public void Setup(MenuMake.UseItemInfo[] _use_info, int _use_num, uint _target_id, int _quality_bonus, int _add_bp)
    {
        m_state = PZL_STATE.START;

        // --  調合基本情報の取得  ---------------------------------------
        m_use_info = _use_info;
        m_mtr_type_num = _use_num;
        m_compo_add_bp = (ushort)_add_bp;


        // --  素材の初期化  ---------------------------------------
        byte base_num = (byte)(MATERIAL_SUM / _use_num);
        for (int ii = 0; ii < _use_num; ii++) {
            m_material_info[ii].m_base_num = base_num;
            m_material_info[ii].m_rest = base_num;
            m_material_info[ii].m_stock = base_num;
            m_material_info[ii].m_item_id = _use_info[ii].m_item_id;
        }


        // --  制作物の初期化  -------------------------------------
        if (this.CreateMode != MenuMake.MakeSubMenu.Make) {
            m_target_equip = _use_info[0].m_equip_data;
        }

        m_target_info.m_item_id = _target_id;
        // A nonzero debug value n forces MakeType n - 1, so 1 selects Smithy.
        if (DebugParam.PuzzleForceType != 0) {
            PuzzleMakeType = (MakeType)(DebugParam.PuzzleForceType - 1);
        }

        // --  制作・合成の情報初期化  -----------------------------
        m_cp_max = PlayDataManager.PlayerData.PlayerStatus.MaxCp;
        m_cp_cur = m_cp_max;
        m_score = _quality_bonus;

        GDSItemConfig.BaseInfo targetBase = GameDataManager.ItemConfig.SearchAll(m_target_info.m_item_id );
        if (targetBase != null) {
            // For example, rare_rank 3 gives 3 × 5000 + 25000 = 40000 for each gauge, so a full
            // double gauge needs 80000.
            m_quality_max = m_quality_max2 = targetBase.rare_rank * 5000 + 25000;
        }
        m_time_cur = TIME_LIMIT;

        // -- スキル補正
        GDSItemConfig.EquipSkill[] cre_skills = PlayDataManager.PlayerData.PlayerStatus.AggEquipSkill(false);
        if (cre_skills != null) {
            bool enable_cre_timer = false;
            bool enable_cre_quality = false;

            foreach (GDSItemConfig.EquipSkill skill in cre_skills) {
                enable_cre_timer |= (skill.base_type == 603);
                enable_cre_quality |= (skill.base_type == 604);
            }

            if (enable_cre_timer) {
                m_time_cur += 30.0f;
            }
            if (enable_cre_quality) {
                m_score += m_quality_max / 5;
            }
        }

    }

    /// <summary>
    /// Start only launches StartAction; the state stays START until OnStart sets FREE.
    /// </summary>
    void Start()
    {
        StartCoroutine(StartAction());
    }


    // ============================================================
    // 更新処理
    // ============================================================

    void Update()
    {
        // Only these four states have per-frame work; the others wait on coroutines.
        switch (m_state) {
            case PZL_STATE.FREE:
                Update_Free();
                break;
            case PZL_STATE.DELETE:
                Update_Delete();
                break;
            case PZL_STATE.FILL:
                Update_Fill();
                break;
            case PZL_STATE.MATERIAL_COMP:
                Update_ViewMaterialComp();
                break;
        }


        // These updates run every frame. Each one returns early in the states where it must not
        // change anything, except the icon gauge, which always eases toward its target.
        Update_Quality();
        Update_CP();
        Update_Limit();
        Update_IconGauge();

        // Checked after Update_Limit, so a timer that reaches 0 this frame is judged in the same
        // frame.
        Update_CheckEnd();

        // Esc時の処理
        if (Input.GetKeyDown(KeyCode.Escape) && GameManager.IsEnableUIControl()) {
            // Escape pauses only while the board is playable.
            if (m_state == PZL_STATE.FREE || m_state == PZL_STATE.FILL || m_state == PZL_STATE.DELETE) {
                PauseExec(true);
            }
        }
    }

    //----------------------------------------------------------
    // 状態分岐更新処理
    //----------------------------------------------------------

    void Update_Free()
    {
        // Nothing happens until a panel is held. GetFlick(15) then returns a unit vector on one
        // axis once the drag passes 15 units on either axis.
        if (m_slide_panel >= 0) {
            Vector2 flick = GetFlick(15.0f);
            if (flick != Vector2.zero) {
                DIR dir;                               // 移動方向
                // GetFlick sets only one component, so a nonzero x means a horizontal flick.
                if (flick.x != 0.0f) {
                    if (flick.x < 0.0f) {
                        dir = DIR.L;
                    }
                    else {
                        dir = DIR.R;
                    }
                }
                else {
                    if (flick.y < 0.0f) {
                        dir = DIR.D;
                    }
                    else {
                        dir = DIR.U;
                    }
                }

                // In play mode a swap starts only when the neighbour exists, both panels are FREE
                // and neither is BLOCK, FIX or MATERIAL. SwapPanel clears the hold, so a rejected
                // flick keeps the hold for another try.
                if (!DebugParam.PuzzleEditMode) {
                    if (IsExistNext(dir, m_slide_panel)) {
                        int dst_panel = GetNextIndex(dir, m_slide_panel);

                        if (m_panel[ m_slide_panel ].m_state == PNL_STATE.FREE && m_panel[ dst_panel ].m_state == PNL_STATE.FREE &&
                             m_panel[ m_slide_panel ].m_fnc_type != FNC.BLOCK && m_panel[ dst_panel ].m_fnc_type != FNC.BLOCK &&
                             m_panel[ m_slide_panel ].m_fnc_type != FNC.FIX && m_panel[ dst_panel ].m_fnc_type != FNC.FIX &&
                             m_panel[ m_slide_panel ].m_fnc_type != FNC.MATERIAL && m_panel[ dst_panel ].m_fnc_type != FNC.MATERIAL) {
                            StartCoroutine(SwapPanel(dir));
                        }
                    }
                }
                else {
                    // Edit mode changes the held panel instead of swapping. L and R step its
                    // colour down or up modulo 5 (colour 0 with L gives 4) and leave the extra
                    // colour alone.
                    switch (dir) {
                        case DIR.L: if (m_panel[ m_slide_panel ].m_clr_type != PANEL_CLR_EXT) m_panel[ m_slide_panel ].m_clr_type = (sbyte)((m_panel[ m_slide_panel ].m_clr_type + PANEL_CLR_NUM - 1) % (PANEL_CLR_NUM)); break;
                        case DIR.R: if (m_panel[ m_slide_panel ].m_clr_type != PANEL_CLR_EXT) m_panel[ m_slide_panel ].m_clr_type = (sbyte)((m_panel[ m_slide_panel ].m_clr_type + 1) % (PANEL_CLR_NUM)); break;
                        // U and D step the function modulo PANEL_FNC_NUM. Switching to FIX or
                        // BLOCK gives the extra colour, leaving them resets the colour to 0, and
                        // material panels are not edited.
                        case DIR.U:
                            if (m_panel[ m_slide_panel ].m_fnc_type != FNC.MATERIAL) {
                                m_panel[ m_slide_panel ].m_fnc_type = (FNC)(((sbyte)m_panel[ m_slide_panel ].m_fnc_type + PANEL_FNC_NUM - 1) % PANEL_FNC_NUM);
                                if (m_panel[ m_slide_panel ].m_fnc_type == FNC.MATERIAL) {
                                    m_panel[ m_slide_panel ].m_fnc_type = FNC.NORMAL;
                                }
                                if (m_panel[ m_slide_panel ].m_fnc_type == FNC.FIX || m_panel[ m_slide_panel ].m_fnc_type == FNC.BLOCK) {
                                    m_panel[ m_slide_panel ].m_clr_type = (sbyte)(PANEL_CLR_EXT);
                                }
                                else if (m_panel[ m_slide_panel ].m_clr_type == PANEL_CLR_EXT) {
                                    m_panel[ m_slide_panel ].m_clr_type = 0;
                                }
                            }
                            break;
                        case DIR.D:
                            if (m_panel[ m_slide_panel ].m_fnc_type != FNC.MATERIAL) {
                                m_panel[ m_slide_panel ].m_fnc_type = (FNC)(((sbyte)m_panel[ m_slide_panel ].m_fnc_type + 1) % PANEL_FNC_NUM);
                                if (m_panel[ m_slide_panel ].m_fnc_type == FNC.MATERIAL) {
                                    m_panel[ m_slide_panel ].m_fnc_type = FNC.NORMAL;
                                }
                                if (m_panel[ m_slide_panel ].m_fnc_type == FNC.FIX || m_panel[ m_slide_panel ].m_fnc_type == FNC.BLOCK) {
                                    m_panel[ m_slide_panel ].m_clr_type = (sbyte)(PANEL_CLR_EXT);
                                }
                                else if (m_panel[ m_slide_panel ].m_clr_type == PANEL_CLR_EXT) {
                                    m_panel[ m_slide_panel ].m_clr_type = 0;
                                }
                            }
                            break;
                    }

                    // Edit mode drops the hold after one step, so each flick changes one thing.
                    m_slide_panel = -1;
                }
            }

        }
    }

    void Update_Delete()
    {
        // Done only when every panel is FREE or DELETED, i.e. no swap, delete animation or fill is
        // still running.
        bool end = true;
        for (int ii = 0; ii < PANEL_NUM; ii++) {
            if (m_panel[ ii ].m_state != PNL_STATE.FREE && m_panel[ ii ].m_state != PNL_STATE.DELETED) {
                end = false;
                break;
            }
        }

        // A swap that matched while deletions were running is extracted now, and its delete keeps
        // the phase going.
        if (m_delete_add) {
            m_delete_add = false;
            end = false;
            int[] delete_order;
            bool[] is_bonus;
            bool[] is_heal;
            SCORE_INFO[] score_info;
            int score_info_num = 0;
            if (ExtractDeletePanel(out delete_order, out is_bonus, out is_heal, out score_info, ref score_info_num)) {
                ExecDelete(ref delete_order, ref is_bonus, ref is_heal, ref score_info, score_info_num);
            }
        }

        // Once everything has settled, surviving panels drop and new ones are generated; the FILL
        // phase then waits for them to land.
        if (end) {
            FillPanel();
            m_state = PZL_STATE.FILL;

            for (int ii = 0; ii < PANEL_FIX_NUM; ii++) {
                m_fix_fill_dir[ ii ] = DIR.L;
            }
        }
    }

    void Update_Fill()
    {
        bool end = true;
        int idx = 0;
        // jj is the column here: idx starts at jj and steps down by PANEL_NUM_W, which relies on
        // the board being square.
        for (int jj = 0; jj < PANEL_NUM_H; jj++) {
            idx = jj;
            m_fill_end[jj] = true;
            for (int ii = 0; ii < PANEL_NUM_W; ii++) {
                if (m_panel[ idx ].m_state == PNL_STATE.SWAP || m_panel[ idx ].m_state == PNL_STATE.FILL) {
                    m_fill_end[jj] = false;
                    end = false;
                    break;
                }
                idx += PANEL_NUM_W;
            }
        }

        // When every column has landed, neighbour colours are cached again and the board is
        // checked once more. A cascade returns to DELETE through ExecDelete; otherwise play
        // returns to FREE. No swap indices are passed, so bottom-row material panels are collected
        // here.
        if (end) {
            UpdateNextPanelInfoAll();

            int[] delete_order;
            bool[] is_bonus;
            bool[] is_heal;
            SCORE_INFO[] score_info;
            int score_info_num = 0;
            if (ExtractDeletePanel(out delete_order, out is_bonus, out is_heal, out score_info, ref score_info_num)) {
                ExecDelete(ref delete_order, ref is_bonus, ref is_heal, ref score_info, score_info_num);
            }
            else {
                m_state = PZL_STATE.FREE;
            }
        }
    }

    void Update_Quality()
    {
        if (m_state == PZL_STATE.PAUSE) { return; }

        // Example with both maxima at 35000 and m_score at 42000: the first gauge is 1, turning
        // grey with its tween stopped, and the second is (42000 - 35000) / 35000 = 0.2.
        QUALITY_GAUGE.fillAmount = Mathf.Min( 1.0f, (float)m_score / (float)m_quality_max );
        if (QUALITY_GAUGE.fillAmount == 1.0f) {
            QUALITY_GAUGE.color = new Color( 0.75f, 0.75f, 0.75f, 1.0f );
            CLR_TWEEN_QUALITY_GAUGE.enabled = false;
        }

        QUALITY_GAUGE2.fillAmount = Mathf.Max( 0.0f, Mathf.Min(1.0f, ((float)m_score - (float)m_quality_max) / m_quality_max2));
        if (QUALITY_GAUGE2.fillAmount > 0.0f) {
            CLR_TWEEN_QUALITY_GAUGE2.enabled = true;
        }
    }

    void Update_CP()
    {
        if (m_state == PZL_STATE.PAUSE) { return; }

        CP_GAUGE.sliderValue = Mathf.Min(1.0f, (float)m_cp_cur / (float)m_cp_max);
        CP_NUM.text = m_cp_cur.ToString();

        // Integer division: with m_cp_max 1000 the warning colour applies at 100 CP or less. Only
        // the tween targets change, and OnStart and ResetPuzzle set them back to white.
        if (m_cp_cur <= m_cp_max / 10) {
            CLR_TWEEN_CP_NUM.to = new Color32(255, 50, 50, 255);
            CLR_TWEEN_CP_BAR.to = new Color32(255, 50, 50, 255);
            CLR_TWEEN_PUZZLE_WIN.to = new Color32(255, 50, 50, 255);
        }
    }

    void Update_Limit()
    {
        // The clock runs in every other state, including END_WAIT; it stops during the 1.5 s
        // materials-complete message.
        if (m_state == PZL_STATE.PAUSE) { return; }
        if (m_state == PZL_STATE.MATERIAL_COMP) { return; }
        if (m_state == PZL_STATE.END_SUCCESS) { return; }
        if (m_state == PZL_STATE.END_FAIL) { return; }
        if (m_state == PZL_STATE.START) { return; }

        // Seconds are shown rounded up, so 0.3 s shows "1" and only exactly 0 shows "0".
        int cur_sec = (int)Mathf.Ceil(m_time_cur);
        m_time_cur = Mathf.Max(0.0f , m_time_cur - Time.deltaTime);
        int upd_sec = (int)Mathf.Ceil(m_time_cur);

        LIMIT_COUNT.text = (upd_sec).ToString();

        // Under 10 s a tick sound plays whenever the shown second changes: going from 9.02 to 8.99
        // changes 10 to 9. The warning colours are also set.
        if (m_time_cur <= 10.0f) {
            if (cur_sec != upd_sec) {
                SoundManager.Play(SND_TYP.SE, 30105);
            }
            CLR_TWEEN_TIME.to = new Color32(255, 50, 50, 255);
            CLR_TWEEN_PUZZLE_WIN.to = new Color32(255, 50, 50, 255);
        }
    }

    void Update_IconGauge()
    {
        // Rises by 1.0 per second without passing the target; if the target is lower, it jumps
        // down to it at once.
        if (m_cur_making_gauge != m_dst_making_gauge) {
            m_cur_making_gauge = Mathf.Min(m_dst_making_gauge, m_cur_making_gauge + 1.0f * Time.deltaTime);
            MAKING_ICON_GAUGE.fillAmount = m_cur_making_gauge;
        }
    }

    void Update_ViewMaterialComp()
    {
        // The message stays for 1.5 s, then the state from before it returns.
        m_material_comp_msg_time += Time.deltaTime;
        if (m_material_comp_msg_time > 1.5f) {
            m_state = m_state_prev_mtr_cmp;
            ControlMessage.CloseAlpha();
        }
    }

    /// <summary>
    /// Decides the end of the puzzle each frame outside START, PAUSE, MATERIAL_COMP and the END
    /// states. If the puzzle is not ending, it shows the materials-complete message the first time
    /// every quota is met.
    /// </summary>
    void Update_CheckEnd()
    {
        if (m_state == PZL_STATE.PAUSE) { return; }
        if (m_state == PZL_STATE.MATERIAL_COMP) { return; }
        if (m_state == PZL_STATE.END_SUCCESS) { return; }
        if (m_state == PZL_STATE.END_FAIL) { return; }
        if (m_state == PZL_STATE.START) { return; }

        bool f_fail = false;            // 失敗フラグ
        bool f_grt_clear = false;       // グレートクリアフラグ
        bool f_mtr_ok = false;          // 素材が全種類揃ったフラグ
        bool f_mtr_comp = false;          // 素材が全種類揃ったフラグ

        // A great clear means m_score is at or above m_quality_max + m_quality_max2.
        f_grt_clear = m_score >= m_quality_max + m_quality_max2;

        // Running out of time or CP only counts while the board is idle (FREE or END_WAIT) and no
        // swap is animating, so a running cascade still finishes first.
        f_fail = ((m_state == PZL_STATE.FREE || m_state == PZL_STATE.END_WAIT) && (m_is_swap == false) && (m_time_cur == 0 || m_cp_cur == 0));

        // Sums m_rest; 0 means every quota has been collected.
        int sum = 0;
        for (int ii = 0; ii < m_mtr_type_num; ii++) {
            sum += m_material_info[ii].m_rest;
        }

        f_mtr_ok = sum == 0;

        // A great clear with every material collected also ends the puzzle, even with time and CP
        // left; a great clear alone does not.
        if (f_fail || f_grt_clear) {
            f_mtr_comp = f_mtr_ok;
            if (f_grt_clear && f_mtr_comp) {
                f_fail = true;
            }
        }

        if (f_fail) {
            // Material beams still in flight hold the result in END_WAIT, and the check repeats
            // every frame until their count reaches 0.
            if (m_mtr_eff_num > 0) {
                m_state = PZL_STATE.END_WAIT;
            }
            else {
                // Ending with every material collected is a success even when time or CP ran out.
                // Rank is 0, or 1 from m_quality_max, or 2 from both maxima: with maxima of 35000
                // each, m_score 50000 gives rank 1. The debug flags override the rank once and
                // clear themselves.
                if (f_mtr_comp) {
                    m_success_rank = 0;                     // 総合ランク
                    if (m_score >= m_quality_max) {
                        m_success_rank = 1;
                    }
                    if (m_score >= m_quality_max + m_quality_max2) {
                        m_success_rank = 2;
                    }
                    if (DebugParam.PuzzleForceSuccess) {
                        m_success_rank = 0;
                        DebugParam.PuzzleForceSuccess = false;
                    }
                    if (DebugParam.PuzzleForceGreatSuccess) {
                        m_success_rank = 1;
                        DebugParam.PuzzleForceGreatSuccess = false;
                    }
                    if (DebugParam.PuzzleForceUltraGreatSuccess) {
                        m_success_rank = 2;
                        DebugParam.PuzzleForceUltraGreatSuccess = false;
                    }

                    m_state = PZL_STATE.END_SUCCESS;
                    StartCoroutine(EndAction_Success());
                }
                else {
                    // Ending without every material is a failure.
                    m_success_rank = -1;     // 総合ランク
                    m_state = PZL_STATE.END_FAIL;
                    DebugParam.PuzzleForceFail = false;
                    StartCoroutine(EndAction_Fail());
                }
            }
        }
        else if(m_material_comp_msg_time == 0 && f_mtr_ok  && m_mtr_eff_num == 0) {
            m_state_prev_mtr_cmp = m_state;
            m_state = PZL_STATE.MATERIAL_COMP;
            ControlMessage.Setup("make_pzl_material_comp", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.MakePuzzle);
            ControlMessage.OpenNotClose();
        }
    }

    /// <summary>
    /// Releases what StartAction loaded or created. The effects, sound set, replacement atlases,
    /// textures and the next icon are released, and icon textures are unloaded; DestroyImmediate
    /// with true also allows destroying asset textures.
    /// </summary>
    public void OnDestroy()
    {
        EffectManager.RemoveResource(EFF_NAME_DISAPPEAR);
        EffectManager.RemoveResource(EFF_NAME_SUCCESS);
        EffectManager.RemoveResource(EFF_NAME_FAIL);
        EffectManager.RemoveResource(EFF_NAME_MATERIAL_ARRIVE);
        EffectManager.RemoveResource(EFF_NAME_TRAJECTORY);
        EffectManager.RemoveResource(EFF_NAME_MATERIAL_STAR);

        Texture2D.DestroyImmediate(m_balloon_tex, true);
        Texture2D.DestroyImmediate(m_product_tex, true);

        SoundManager.UnloadSoundSet("SE_TRESURE");

        if (ATLAS_NORMAL.replacement) {
            Destroy(ATLAS_NORMAL.replacement.gameObject);
        }

        if (ATLAS_NORMAL_COMP.replacement) {
            Destroy(ATLAS_NORMAL_COMP.replacement.gameObject);
        }

        if (m_cover_texture != null) {
            Destroy(m_cover_texture);
        }
        if (m_obj_next_icon != null && m_obj_next_icon.gameObject != null) {
            Destroy(m_obj_next_icon.gameObject);
        }

        ICON_MANAGER.UnloadRequestTextureAll();
    }

    /// <summary>
    /// Ignored before play starts, while already paused and after the end. PauseExec only acts on
    /// true, so returning to the app leaves the pause window open until the player continues.
    /// </summary>
    public void OnApplicationPause(bool _pause_status)
    {
        if (m_state == PZL_STATE.START || m_state == PZL_STATE.PAUSE || m_state == PZL_STATE.END_SUCCESS || m_state == PZL_STATE.END_FAIL) { return; }
        m_app_pause = _pause_status;
        if (!m_app_focus) {
            PauseExec(_pause_status);
        }
    }

    /// <summary>
    /// Losing focus counts as a suspension in the same way.
    /// </summary>
    public void OnApplicationFocus(bool _focus_status)
    {
        if (m_state == PZL_STATE.START || m_state == PZL_STATE.PAUSE || m_state == PZL_STATE.END_SUCCESS || m_state == PZL_STATE.END_FAIL) { return; }
        m_app_focus = !_focus_status;
        if (!m_app_pause) {
            PauseExec(!_focus_status);
        }
    }

    public bool IsPause()
    {
        return m_state == PZL_STATE.PAUSE;
    }


    /// <summary>
    /// Prepares everything the board needs before OnStart: effects, icons, atlases, the making
    /// animation, textures, disappear effects and panels. If an atlas or the making instance cannot
    /// be created, yield break stops the coroutine, so no panels exist and the state stays START.
    /// </summary>
    IEnumerator StartAction()
    {
        EffectManager.LoadResourceRequest(EFF_NAME_DISAPPEAR);
        EffectManager.LoadResourceRequest(EFF_NAME_SUCCESS);
        EffectManager.LoadResourceRequest(EFF_NAME_FAIL);
        EffectManager.LoadResourceRequest(EFF_NAME_MATERIAL_ARRIVE);
        EffectManager.LoadResourceRequest(EFF_NAME_TRAJECTORY);
        EffectManager.LoadResourceRequest(EFF_NAME_MATERIAL_STAR);

        // All six are requested first, so waiting on them one by one costs no more than the
        // slowest load.
        while (!EffectManager.IsLoadedResource(EFF_NAME_DISAPPEAR)) { yield return null; }
        while (!EffectManager.IsLoadedResource(EFF_NAME_SUCCESS)) { yield return null; }
        while (!EffectManager.IsLoadedResource(EFF_NAME_FAIL)) { yield return null; }
        while (!EffectManager.IsLoadedResource(EFF_NAME_MATERIAL_ARRIVE)) { yield return null; }
        while (!EffectManager.IsLoadedResource(EFF_NAME_TRAJECTORY)) { yield return null; }
        while (!EffectManager.IsLoadedResource(EFF_NAME_MATERIAL_STAR)) { yield return null; }

        SoundManager.LoadSoundSet("SE_TRESURE");


        m_cover_texture = new Texture2D(1, 1);
        m_cover_texture.SetPixel(0, 0, Color.white);
        m_cover_texture.Apply();
        UITexture ui_tex = OBJ_COVER.GetComponent<UITexture>();
        if (ui_tex) {
            ui_tex.mainTexture = m_cover_texture;
            ui_tex.color = Color.black;
            ui_tex.alpha = 0.4f;
        }

        m_obj_next_icon = MenuResourceManager.CreateGameObject<MenuNextIcon>(MENU_NAME_NEXT_ICON);

        // One inactive star effect per material type, pooled for SetMaterialStar.
        for (int i = 0; i < m_mtr_type_num; i++) {
            m_eff_material[i] = EffectManager.CreateGameObject(EFF_NAME_MATERIAL_STAR, Vector3.zero, Quaternion.identity, Vector3.zero);
            m_eff_material[i].transform.parent = OBJ_PANELS_M.transform;
            m_eff_material[i].SetActive(false);
        }


        // アトラス切り替え
        TexMergeCtx[] icons = new TexMergeCtx[m_mtr_type_num + 1];
        ICON_MANAGER.SetUIAtlasShader("Unlit/Transparent Colored");
        for (int i = 0; i < m_mtr_type_num; i++) {
            icons[i] = ICON_MANAGER.LoadRequestTexture(m_material_info[i].GetIconPath());
        }
        // The last slot holds the target icon, after the material icons in slots 0 ..
        // m_mtr_type_num - 1.
        icons[m_mtr_type_num] = ICON_MANAGER.LoadRequestTexture(m_target_info.GetIconPath());

        // Polls every frame until every requested texture is Usable; the loop always yields at
        // least once.
        bool is_ready = false;
        while (!is_ready) {
            is_ready = true;
            for (int i = 0; i < m_mtr_type_num + 1; i++) {
                is_ready &= (icons[i].status == TextureMergeSystem.Status.Usable);
            }
            yield return null;
        }

        m_atlas_item_mtr = new UIAtlas[m_mtr_type_num];
        for (int i = 0; i < m_mtr_type_num; i++) {
            m_atlas_item_mtr[i] = ICON_MANAGER.SearchUIAtlas(m_material_info[i].GetIconPath());

        }
        m_atlas_item_trg = ICON_MANAGER.SearchUIAtlas(m_target_info.GetIconPath());

        {
            // The product icon is also loaded as a plain texture for the gauge mask and the
            // product pickup; the loader handle is deleted once the asset is taken.
            int hdl_icon = AssetLoader.LoadRequest(m_target_info.GetIconPath());
            while (!AssetLoader.IsDone(hdl_icon)) {
                yield return null;
            }
            m_product_tex = AssetLoader.GetAsset<Texture>(hdl_icon);
            AssetLoader.Delete(hdl_icon);
        }

        {

            // バトルアトラス
            string res_name = "PuzzleAtlas" + TYPE_NAME[(int)PuzzleMakeType];
            // The atlas is loaded, instanced, then released from the resource manager. The
            // instance's UIAtlas becomes ATLAS_NORMAL's replacement, so sprites drawn through
            // ATLAS_NORMAL switch to this type's atlas.
            MenuResourceManager.LoadResource(res_name);
            while (!MenuResourceManager.IsLoadedResource(res_name)) {
                yield return null;
            }

            GameObject atlas_obj = MenuResourceManager.CreateGameObject(res_name);
            MenuResourceManager.RemoveResource(res_name);

            if (atlas_obj == null) { yield break; }
            ATLAS_NORMAL.replacement = atlas_obj.GetComponent<UIAtlas>();
        }
        {
            // The "_comp" atlas for the same type becomes ATLAS_NORMAL_COMP's replacement in the
            // same way.
            string res_name = "PuzzleAtlas" + TYPE_NAME[(int)PuzzleMakeType] + "_comp";
            MenuResourceManager.LoadResource(res_name);
            while (!MenuResourceManager.IsLoadedResource(res_name)) {
                yield return null;
            }

            GameObject atlas_obj = MenuResourceManager.CreateGameObject(res_name);
            MenuResourceManager.RemoveResource(res_name);

            if (atlas_obj == null) { yield break; }
            UIAtlas atlas = atlas_obj.GetComponent<UIAtlas>();
            ATLAS_NORMAL_COMP.replacement = atlas;
        }

        // The making animation is only created when an object named "Making" exists. It is
        // parented there at the origin with unit scale and given the type's atlas.
        GameObject parentwk = GameObject.Find("Making");
        if (parentwk) {
            // 調合演出アニメ
            string res_name = "PuzzleMaking" + TYPE_NAME[(int)PuzzleMakeType];
            MenuResourceManager.LoadResource(res_name);
            while (!MenuResourceManager.IsLoadedResource(res_name)) {
                yield return null;
            }

            GameObject making_obj = MenuResourceManager.CreateGameObject(res_name);
            MenuResourceManager.RemoveResource(res_name);

            if (making_obj == null) { yield break; }
            making_obj.transform.parent = parentwk.transform;
            making_obj.transform.localPosition = Vector3.zero;
            making_obj.transform.localScale = Vector3.one;

            PuzzleMakingBase making = making_obj.GetComponent<PuzzleMakingBase>();
            if (making) {
                making.SetAtlas(ATLAS_NORMAL.replacement);
            }
        }


        // Material targets use the last decimal digit of the item id, so an id ending in 7 gives
        // 7. Other targets map rare_rank 0 to 1 and rank r to r + 2, so rank 2 gives 4 and selects
        // "Q4_bln.png".
        int balloon_id = 0;
        if (GDSItemConfig.GetCategory( m_target_info.m_item_id ) == GDSItemConfig.CATEGORY.MATERIAL) {
            balloon_id = ((int)m_target_info.m_item_id) % ((int)10);
        }
        else {
            GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll( m_target_info.m_item_id );
            if (item_info != null) {
                balloon_id = item_info.rare_rank;
                balloon_id = (balloon_id != 0) ? (balloon_id + 2) : 1;
            }
        }


        string texrare_path = "Menu/Make/Puzzle/Image/Q" + balloon_id.ToString() + "_bln.png";
        {
            int hdl = AssetLoader.LoadRequest(texrare_path);
            while (!AssetLoader.IsDone(hdl)) {
                yield return null;
            }
            m_balloon_tex = AssetLoader.GetAsset<Texture>(hdl);
            AssetLoader.Delete(hdl);
        }

        // A texture that failed to load leaves the widgets' existing textures in place.
        if (m_balloon_tex != null) {
            MAKING_ICON_BLN_BASE.mainTexture = m_balloon_tex;
            MAKING_ICON_BLN_SDW.mainTexture = m_balloon_tex;
        }
        if (m_product_tex != null) {
            MAKING_ICON_GAUGE.maskTexture = m_product_tex;
            MAKING_ICON_GAUGE_NEG.mainTexture = m_product_tex;
            MAKING_ICON_GAUGE_SDW.mainTexture = m_product_tex;
        }

        // Craft layout: the gauge's parent moves to (312, -184), and the balloon is turned -90°
        // and mirrored on Y.
        if (PuzzleMakeType == PuzzleManager.MakeType.Craft) {
            MAKING_ICON_PARENT.transform.parent.localPosition = new Vector3( 312, -184);
            MAKING_ICON_BLN_PARENT.transform.localEulerAngles = new Vector3(0, 0, -90);
            MAKING_ICON_BLN_PARENT.transform.localScale = new Vector3( 1, -1, 1 );
        }


        // One disappear effect per panel, parented under the object named by OBJ_NAME_DISAPPEAR
        // and drawn with ATLAS_NORMAL.
        GameObject obj_dspr_effect_parent = GameObject.Find(OBJ_NAME_DISAPPEAR);
        GameObject[] dspr_eff_obj = new GameObject[PANEL_NUM];
        m_disappear_effect = new PuzzleEffectDisappear[PANEL_NUM];
        for (int ii = 0; ii < PANEL_NUM; ii++) {
            dspr_eff_obj[ii] = Instantiate(PREFAB_EFFECT_DISAPPEAR) as GameObject;
            m_disappear_effect[ii] = dspr_eff_obj[ii].GetComponent<PuzzleEffectDisappear>();
            m_disappear_effect[ii].Setup(ii, obj_dspr_effect_parent, ATLAS_NORMAL);
        }

        // パネル
        GameObject[] pnl_obj = new GameObject[PANEL_NUM];
        // Panels are created in index order. Each gets its index, this manager, the main layer,
        // its own disappear effect and the shared atlas.
        m_panel = new PuzzlePanel[PANEL_NUM];
        for (int ii = 0; ii < PANEL_NUM; ii++) {
            pnl_obj[ii] = Instantiate( PREFAB_PANEL ) as GameObject;
            UISprite item_sprite = pnl_obj[ ii ].GetComponent<UISprite>();
            item_sprite.depth = 2;
            m_panel[ ii ] = pnl_obj[ ii ].GetComponent<PuzzlePanel>();
            m_panel[ ii ].Setup(ii, this, OBJ_PANELS_M, m_disappear_effect[ ii ], ATLAS_NORMAL);
        }

        // 課題の矢印ボタン
        {
            // The task arrows bob 5 units down and back, each leg taking 0.5 s.
            GameObject obj_arrow = GameObject.Find("Arrows");
            if (obj_arrow) {
                // 動かす
                iTween.MoveTo(obj_arrow, iTween.Hash("y", -5.0f, "islocal", true, "time", 0.5f, "looptype", iTween.LoopType.pingPong, "easeType", iTween.EaseType.easeInOutQuad));
            }
        }

        MenuBoost.SetPreset(MenuBoost.Preset.MakePuzzle);
        MenuBoost.SetVisible(false, false);

        // Waits for OnStart, which finishes the start sequence.
        yield return StartCoroutine(OnStart());
    }

    /// <summary>
    /// Runs at first start and again from ResetPuzzle. It fills the material and target UI and
    /// builds a new board, then fades in and may show help and the tutorial. Finally it enters
    /// FREE, which starts the clock.
    /// </summary>
    public IEnumerator OnStart()
    {
        if (OBJ_HELP) { OBJ_HELP.SetActive(true); }
        bool is_enable_show = GameDataManager.ControlMessageCond.IsEnableMessageShow("make_pzl_help");

        // --  パネル表示  -----------------------------------------------
        for (int ii = 0; ii < m_mtr_type_num; ii++) {
            // Each label pair shows collected / quota, e.g. "0" and "/2"; the help view shows the
            // remaining count instead.
            string sprite_name = m_material_info[ii].GetIconPath();
            MATERIAL_MAX_NUM[ii].text = "/" + m_material_info[ii].m_base_num.ToString();
            MATERIAL_REST_NUM[ii].text = "0";
            MATERIAL_REST_NUM[ii].TopColor = new Color(0.8157f, 0.0000f, 0.0000f);
            MATERIAL_REST_NUM[ii].BottomColor = new Color(0.8157f, 0.0000f, 0.0000f);
            MATERIAL_ICON_U[ ii ].atlas = m_atlas_item_mtr[ii];
            MATERIAL_ICON_U[ ii ].spriteName = sprite_name;
            MATERIAL_NUM_HELP[ ii ].text = m_material_info[ii].m_rest.ToString();
            MATERIAL_ICON_HELP[ ii ].atlas = m_atlas_item_mtr[ii];
            MATERIAL_ICON_HELP[ ii ].spriteName = sprite_name;
        }
        if (m_mtr_type_num < 3) {
            MATERIAL_PARENT[ 2 ].SetActive(false);          // 素材の数が3でなければ表示しない
        }

        // --  課題エリア初期化  -----------------------------------------
        TARGET_ICON.atlas = m_atlas_item_trg;
        TARGET_ICON.spriteName = m_target_info.GetIconPath( );
        GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(m_target_info.m_item_id);
        if (item_info != null) {
            int equip_level = 0;
            // For composition the shown level is the equipment's item_lv + 1.
            if (this.CreateMode != MenuMake.MakeSubMenu.Make && m_target_equip != null) {
                equip_level = m_target_equip.item_lv + 1;
            }
            TARGET_NAME.text = MenuUtil.GetMenuItemName(item_info, equip_level);
        }

        LIMIT_COUNT.text = Mathf.Ceil(m_time_cur).ToString();


        // With true, the board is built from scratch: normal panels on rows 0–5, a row of blocks
        // on row 6, and 1–3 material panels.
        ShufflePanel(true);


        // The BGM is pushed only on the first run, and the puzzle track starts 0.3 s later.
        int snd_id = GameDataManager.SoundData.SearchBGMID("bgm_make_puzzle");
        if( !m_bgm_pushed) {
            SoundManager.PushBGM(0.3f);
            StartCoroutine( Common.Enumerator.DelayCall(
                delegate () {
                    SoundManager.Play(SND_TYP.BGM, snd_id);
                }, 0.3f));
            m_bgm_pushed = true;
        }

        // --  フェードイン  ---------------------------------------------
        yield return StartCoroutine(FadeIn());

        // The help message appears only when its message condition allows it.
        if (is_enable_show) {
            // --  Help画面表示  -------------------------------------------
            ControlMessage.Setup("make_pzl_help", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.MakePuzzle);
            ControlMessage.OpenNotClose();

            // --  Help画面用アニメ  ---------------------------------------
            if (m_mtr_type_num == 2) {
                MATERIAL_ICON_TWEEN[0].gameObject.transform.localPosition = new Vector3(248, -448, 0.0f);
                MATERIAL_ICON_TWEEN[1].gameObject.transform.localPosition = new Vector3(392, -448, 0.0f);
            }

            for (int ii = 0; ii < m_mtr_type_num; ii++) {
                MATERIAL_ICON_TWEEN[ii].enabled = true;
                MATERIAL_ICON_TWEEN[ii].gameObject.transform.localScale = Vector3.zero;
                MATERIAL_ICON_TWEEN[ii].Reset();
                MATERIAL_ICON_TWEEN[ii].Play(true);
            }

            // --  画面タッチ待ち  -----------------------------------------
            yield return new WaitForSeconds(1.0f);
            // Touches are ignored for the first second, so an early tap cannot close the help
            // immediately.
            while (InputTouch.GetTouchCount() == 0) {
                yield return null;
            }

            // --  Help情報ウィンドウ閉じる  -------------------------------
            ControlMessage.CloseAlpha();
            for (int ii = 0; ii < m_mtr_type_num; ii++) {
                iTween.ScaleTo(MATERIAL_ICON_TWEEN[ii].gameObject, iTween.Hash(
                    "scale", Vector3.zero,
                    "islocal", true,
                    "time", 0.3f,
                    "easeType", iTween.EaseType.easeInOutQuart));
            }
        }

        // --  少し待ち  -------------------------------------------------
        yield return new WaitForSeconds(0.3f);

        // 説明の表示
        string sav_flg = "tutrial_make_puzzle";
        // Shown once per save: the global flag is set only after the tutorial has played to the
        // end.
        bool is_show_tutorial = PlayDataManager.FlagStatus.GetGlobalBitFlag( sav_flg, false);
        if( !is_show_tutorial ) {
            string path = "Menu/Make/Puzzle/Image/help_create01.png";
            int hdl_tex = AssetLoader.LoadRequest(path);
            while (!AssetLoader.IsDone(hdl_tex)) {
                yield return null;
            }

            Texture tutorial_tex = AssetLoader.GetAsset<Texture>(hdl_tex);
            AssetLoader.Delete(hdl_tex);
            if (tutorial_tex != null) {
                TTL_TEXTURE.mainTexture = tutorial_tex;
                bool is_end = false;

                TTL_ANIMATION.PlayListIndex = 0;
                TTL_ANIMATION.OnCompeteFunc = delegate () {
                    is_end = true;
                };
                TTL_ANIMATION.RunTween();
                
                while(is_end == false) {
                    yield return null;
                }

                if (m_obj_next_icon) {
                    m_obj_next_icon.Position = new Vector3( tutorial_tex.width * 0.5f, TTL_ANIMATION.transform.localPosition.y - tutorial_tex.height * 0.5f + 10.0f, 0.0f );
                    m_obj_next_icon.Show();
                }

                // Waits for every finger to lift before waiting for a new touch, so a touch still
                // held from earlier does not page past the image.
                yield return new WaitForSeconds(0.5f);
                while (InputTouch.GetTouchCount() != 0) {
                yield return null;
                }
                while (InputTouch.GetTouchCount() == 0) {
                    yield return null;
                }

                if (m_obj_next_icon) {
                    m_obj_next_icon.Hide();
                }

                is_end = false;
                TTL_ANIMATION.PlayListIndex = 1;
                TTL_ANIMATION.OnCompeteFunc = delegate () {
                    is_end = true;
                };
                TTL_ANIMATION.RunTween();

                while (is_end == false) {
                    yield return null;
                }

                GameManager.EnableUIControl();

                // 終了
                TTL_TEXTURE.gameObject.SetActive(false);
                Texture2D.DestroyImmediate(tutorial_tex, true);
                PlayDataManager.FlagStatus.SetGlobalBitFlag(sav_flg, true );
            }
        }


        // If the boost preset was changed meanwhile it is set again; otherwise the boost display
        // is made visible.
        if (MenuBoost.GetPreset() != MenuBoost.Preset.MakePuzzle) {
            // cutで起動されていない場合
            MenuBoost.SetPreset(MenuBoost.Preset.MakePuzzle);
        }
        else {
            MenuBoost.SetVisible(true, true);
        }
        OBJ_COVER.SetActive(false);
        if (OBJ_HELP) { OBJ_HELP.SetActive(false); }
            
        // FREE enables input and starts the countdown in Update_Limit.
        m_state = PZL_STATE.FREE;

        // Resets the warning tweens to white, since the low-CP and low-time checks only ever
        // switch them to red.
        CLR_TWEEN_CP_NUM.to = Color.white;
        CLR_TWEEN_CP_NUM.Play(true);
        CLR_TWEEN_CP_NUM.Reset();
        CLR_TWEEN_CP_BAR.to = Color.white;
        CLR_TWEEN_CP_BAR.Play(true);
        CLR_TWEEN_CP_BAR.Reset();
        CLR_TWEEN_TIME.to = Color.white;
        CLR_TWEEN_TIME.Play(true);
        CLR_TWEEN_TIME.Reset();
        CLR_TWEEN_PUZZLE_WIN.to = Color.white;
        CLR_TWEEN_PUZZLE_WIN.Play(true);
        CLR_TWEEN_PUZZLE_WIN.Reset();
        yield return null;
    }
    
    // ============================================================
    // 成功時の終了アクション
    // ============================================================

    IEnumerator EndAction_Success()
    {
        // Success sequence: it waits for the result window resource, dims the screen, starts the
        // making success animation, then shows the rank telop and the item window before reporting
        // to the server. Weapons and armour with rank above 0 go through the roulette, while
        // materials and consumables may return materials. Afterwards coins are deducted,
        // experience shown, the product stored and equipment refreshed for compositions before
        // EndMakePuzzle; any failed request ends with Cancel.
        MenuResourceManager.LoadResource(MENU_NAME_RESULT_WINDOW);

        while (!MenuResourceManager.IsLoadedResource(MENU_NAME_RESULT_WINDOW)) {
            yield return null;
        }

        // --  左下フェアリー表示  ---------------------------------------
        MenuBoost.SetVisible(false, true);

        // --  カバーを出す  ---------------------------------------------
        SoundManager.Play(SND_TYP.SE, 20214);
        OBJ_COVER.SetActive(true);
        UITexture ui_tex = OBJ_COVER.GetComponent<UITexture>();
        if (ui_tex) {
            ui_tex.alpha = 0.0f;
        }

        // --  演出終了処理呼び出し  -------------------------------------
        PuzzleMakingBase making = OBJ_MAKING.GetComponentInChildren<PuzzleMakingBase>();
        if (making) {
            // Runs alongside this sequence and is not awaited.
            StartCoroutine(making.OnSuccess());
        }
        for (int ii = 0; ii < m_mtr_type_num; ii++) {
            m_eff_material[ii].SetActive(false);
        }


        // 課題の矢印を消す
        OBJ_ARROWS.SetActive(false);

        // --  アニメ表示  -----------------------------------------------
        // --   演出アニメをかける  --------------------------------------
        TweenAlphaChild tween_alpha = PANEL_PANELS.GetComponent<TweenAlphaChild>();
        if (tween_alpha) {
            tween_alpha.enabled = true;
        }
        TweenPosition tweeen_pos = PANEL_PANELS.GetComponent<TweenPosition>();
        if (tweeen_pos) {
            tweeen_pos.enabled = true; 
        }

        // --  「『成功』の演出ウィンドウを開く  -------------------------
        TweenAlphaChild tween_alpha_gauge = MAKING_ICON_PARENT.GetComponent<TweenAlphaChild>();
        if (tween_alpha_gauge) {
            tween_alpha_gauge.enabled = true;
        }

        // --  少し待ち  -------------------------------------------------
        yield return new WaitForSeconds(1.0f);

        // --  テロップ表示  ---------------------------------------------
        {
            // One sound plays for rank 2 and another for ranks 0 and 1; the telop object is chosen
            // by rank.
            SoundManager.Play(SND_TYP.SE, (m_success_rank == 2)? 16030 : 16031 );
            OBJ_SUCCESS_TELOP[ m_success_rank ].SetActive(true);

            // Material and consumable targets get one bonus text, and weapons and armour another.
            if (m_success_rank > 0) {
                GDSItemConfig.CATEGORY ctgy = GDSItemConfig.GetCategory(m_target_info.m_item_id);
                if( ctgy == GDSItemConfig.CATEGORY.MATERIAL || ctgy == GDSItemConfig.CATEGORY.CONSUME) {
                    LABEL_SUCCESS_BONUS[ m_success_rank - 1].text = GameDataManager.SearchSystemTextString("make_pzl_bonus_material");
                }
                if (ctgy == GDSItemConfig.CATEGORY.WEAPON || ctgy == GDSItemConfig.CATEGORY.ARMOR) {
                    LABEL_SUCCESS_BONUS[m_success_rank - 1].text = GameDataManager.SearchSystemTextString("make_pzl_bonus_effect");
                }
            }

            GameObject obj_result_win = MenuResourceManager.CreateGameObject(MENU_NAME_RESULT_WINDOW);
            if (obj_result_win) {

                // The window keeps its prefab local position after being reparented under
                // OBJ_RESULT.
                Vector3 org_pos = obj_result_win.transform.localPosition;
                obj_result_win.transform.parent = OBJ_RESULT.transform;
                obj_result_win.transform.localPosition = org_pos;
                obj_result_win.transform.localScale = Vector3.one;

                MenuResultWindow result_win = obj_result_win.GetComponent<MenuResultWindow>();
                if (result_win) {
                    string upper_text = GameDataManager.SearchSystemTextString( "make_pzl_get_item", 0 );
                    GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(m_target_info.m_item_id);
                    int equip_level = 0;
                    if (this.CreateMode != MenuMake.MakeSubMenu.Make && m_target_equip != null) {
                        equip_level = m_target_equip.item_lv + 1;
                    }
                    string item_name = string.Empty;
                    if (base_info != null) {
                        item_name = MenuUtil.GetMenuItemName(base_info, equip_level);
                    }
                    upper_text = System.String.Format(upper_text, item_name);
                    string lower_text = GameDataManager.SearchSystemTextString("make_pzl_get_item", 1);

                    yield return StartCoroutine(result_win.Play(upper_text + "\n" + lower_text, m_obj_next_icon));
                    
                }
            }

            // --  テロップ終了  ---------------------------------------
            OBJ_SUCCESS_TELOP[ m_success_rank ].SetActive(false);

            // --  サーバイベント処理  ---------------------------------------一部async
            Net.ProductionStoredAction.ProductionJob exp = new Net.ProductionStoredAction.ProductionJob();
            // --  調合情報の提出  -------------------------------------------
            object response_make = null;

            // Stays 0 unless the roulette reports a coin choice. exp above defaults to an empty
            // job and is replaced from whichever server response arrives.
            int roulette_coin_sel = 0;
            // Only ranks above 0 can get a roulette or returned materials.
            if (m_success_rank > 0) {
                // ルーレット情報取得と実行
                GDSItemConfig.CATEGORY trg_ctgy = GDSItemConfig.GetCategory(m_target_info.m_item_id);
                if (trg_ctgy == GDSItemConfig.CATEGORY.WEAPON || trg_ctgy == GDSItemConfig.CATEGORY.ARMOR) {
                    bool net_roulette_ret = false;
                    Net.ProductionStoredAction.RouletteInfo roulette_info = new Net.ProductionStoredAction.RouletteInfo();
                    yield return StartCoroutine(ReceiveRoulette(delegate (bool _ret, Net.ProductionStoredAction.RouletteInfo _roulette_info) {
                        net_roulette_ret = _ret;
                        roulette_info = _roulette_info;
                    }));

                    // Failing to get the roulette info cancels the whole sequence.
                    if (!net_roulette_ret) {
                        EndMakePuzzle(Result.Cancel);
                        yield break;
                    }

                    MenuResourceManager.LoadResource(MENU_NAME_PUZZLE_ROULETTE);
                    while (!MenuResourceManager.IsLoadedResource(MENU_NAME_PUZZLE_ROULETTE)) {
                        yield return null;
                    }
                    PuzzleRoulette roulette = MenuResourceManager.CreateGameObject<PuzzleRoulette>(MENU_NAME_PUZZLE_ROULETTE);
                    MenuResourceManager.RemoveResource(MENU_NAME_PUZZLE_ROULETTE);


                    if (roulette) {
                        roulette.gameObject.transform.localPosition = new Vector3(6000, 0, 0);

                        int result = 0;
                        bool is_end = false;
                        // The roulette drives the server call itself through SendSuccess. Its
                        // callback reports the chosen index, completion, the server response and
                        // the coin choice; a negative index means cancelled.
                        roulette.Play(this.CreateMode, roulette_info, SendSuccess,
                            delegate (int _result, bool _is_end, object _res, int _coin_sel) {
                                result = _result;
                                is_end = _is_end;
                                response_make = _res;
                                exp = GetProductionJob(_res);
                                roulette_coin_sel = _coin_sel;
                            });

                        while (!is_end) {
                            yield return null;
                        }

                        if (result < 0) {
                            MenuResourceManager.RemoveResource(MENU_NAME_RESULT_WINDOW);
                            Destroy(roulette.gameObject);
                            EndMakePuzzle(Result.Cancel);
                            yield break;
                        }
                        Destroy(roulette.gameObject);
                        UpdateInventoryOnSuccess(response_make);

                        // 完成品の表示
                        obj_result_win = MenuResourceManager.CreateGameObject(MENU_NAME_RESULT_WINDOW);
                        if (obj_result_win) {

                            Vector3 org_pos = obj_result_win.transform.localPosition;
                            obj_result_win.transform.parent = OBJ_RESULT.transform;
                            obj_result_win.transform.localPosition = org_pos;
                            obj_result_win.transform.localScale = Vector3.one;

                            MenuResultWindow result_win = obj_result_win.GetComponent<MenuResultWindow>();
                            if (result_win) {
                                string upper_text = GameDataManager.SearchSystemTextString("make_pzl_get_effect", 0);
                                // The window names the effect at the chosen index of the
                                // roulette's effect_type and effect_num arrays.
                                upper_text = String.Format(upper_text, GDSItemConfig.EquipSkill.GetTextS(roulette_info.effect_type[result], roulette_info.effect_num[result]));
                                string lower_text = GameDataManager.SearchSystemTextString("make_pzl_get_effect", 1);
                                yield return StartCoroutine(result_win.Play(upper_text + "\n" + lower_text, m_obj_next_icon));
                            }
                        }
                    }
                }
                else if (trg_ctgy == GDSItemConfig.CATEGORY.MATERIAL || trg_ctgy == GDSItemConfig.CATEGORY.CONSUME) {
                    // ルーレットを選択しない
                    bool net_success_ret = false;
                    object response_mtr = null;
                    // Materials and consumables send Roulette.None; UpdateInventoryOnSuccess then
                    // fills the returned material list used below.
                    yield return StartCoroutine(SendSuccess(Net.ProductionStoredAction.Roulette.None,
                    delegate (bool _ret, object _res) {
                        net_success_ret = _ret;
                        response_mtr = _res;
                        exp = GetProductionJob(_res);
                    }));
                    if (!net_success_ret) {
                        MenuResourceManager.RemoveResource(MENU_NAME_RESULT_WINDOW);
                        EndMakePuzzle(Result.Cancel);
                        yield break;
                    }

                    UpdateInventoryOnSuccess(response_mtr);

                    // 素材返却
                    int idx_ofs = m_back_num == 1 ? 1 : 0;
                    // A single returned item animates in icon slot 1; otherwise slots from 0
                    // upward are used, at x = 200 + slot × 120 (200, 320, 440).
                    for (int ii = 0; ii < m_back_num; ii++) {
                        int idx = ii + idx_ofs;
                        StartCoroutine(MATERIAL_BACK_ICON[idx].StartAnime(
                                    new Vector3(200 + idx * 120, -780, 0), new Vector3(40, 40, 1), (int)m_back_item_id[ii]));
                    }

                    // Adjacent equal ids are merged into one window with a count: ids [A, A, B]
                    // give "A" with count 2, then B. Equal ids that are not adjacent get separate
                    // windows.
                    int back_item_num = 0;
                    for (int ii = 0; ii < m_back_num; ii++) {
                        back_item_num++;
                        if (ii + 1 < m_back_num && m_back_item_id[ii] == m_back_item_id[ii + 1]) {
                            continue;
                        }

                        obj_result_win = MenuResourceManager.CreateGameObject(MENU_NAME_RESULT_WINDOW);
                        if (obj_result_win) {

                            Vector3 org_pos = obj_result_win.transform.localPosition;
                            obj_result_win.transform.parent = OBJ_RESULT.transform;
                            obj_result_win.transform.localPosition = org_pos;
                            obj_result_win.transform.localScale = Vector3.one;

                            MenuResultWindow result_win = obj_result_win.GetComponent<MenuResultWindow>();
                            if (result_win) {
                                string upper_text = GameDataManager.SearchSystemTextString("make_pzl_back_material", 0);
                                GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(m_back_item_id[ii] );
                                string item_name = string.Empty;
                                if (base_info != null) {
                                    item_name = MenuUtil.GetMenuItemName(base_info);
                                }
                                if (back_item_num > 1) {
                                    item_name += GameDataManager.SearchSystemTextString("sys_num") + back_item_num.ToString();
                                }
                                upper_text = System.String.Format(upper_text, item_name);
                                string lower_text = GameDataManager.SearchSystemTextString("make_pzl_back_material", 1);
                                yield return StartCoroutine(result_win.Play(upper_text + "\n" + lower_text, m_obj_next_icon));                                
                            }
                        }
                        back_item_num = 0;
                    }
                    // The returned icons are stored into the bag before the product is.
                    PrizeInBag bag_back = MenuResourceManager.CreateGameObject<PrizeInBag>(MENU_NAME_PRIZE_IN_BAG);
                    UISprite[] back_item_spr = new UISprite[m_back_num];
                    for (int ii = 0; ii < m_back_num; ii++) {
                        back_item_spr[ii] = MATERIAL_BACK_ICON[ii + idx_ofs].GetComponentInChildren<UISprite>();
                    }
                    if (bag_back) {
                        bag_back.gameObject.transform.localPosition = new Vector3(-6000, 0, 0);
                        yield return StartCoroutine(bag_back.PlayStoringItemSpriteArray(
                                    gameObject.transform.parent, back_item_spr, 0.3f));
                    }  
                }
                else {
                    // ルーレットを選択しない
                    bool net_success_ret = false;
                    object response_other = null;
                    yield return StartCoroutine(SendSuccess(Net.ProductionStoredAction.Roulette.None,
                    delegate (bool _ret, object _res) {
                        net_success_ret = _ret;
                        response_other = _res;
                        exp = GetProductionJob(_res);
                    }));
                    if (!net_success_ret) {
                        MenuResourceManager.RemoveResource(MENU_NAME_RESULT_WINDOW);
                        EndMakePuzzle(Result.Cancel);
                        yield break;
                    }

                    UpdateInventoryOnSuccess(response_other);
                }
            }
            else {
                // ルーレットを選択しない
                bool net_success_ret = false;
                object response = null;
                // Rank 0 succeeds without roulette or returned materials.
                yield return StartCoroutine(SendSuccess(Net.ProductionStoredAction.Roulette.None,
                delegate (bool _ret, object _res) {
                    net_success_ret = _ret;
                    response = _res;
                    exp = GetProductionJob(_res);
                }));
                if (!net_success_ret) {
                    MenuResourceManager.RemoveResource(MENU_NAME_RESULT_WINDOW);
                    EndMakePuzzle(Result.Cancel);
                    yield break;
                }

                UpdateInventoryOnSuccess(response);
            }

            // Entry 0 costs nothing, so only a roulette that reported another coin choice takes
            // coins here.
            GameManager.DecFairyCoin(ROULETTE_COIN_NUM[roulette_coin_sel]);


            // 獲得経験値の取得
            yield return StartCoroutine(GetExp(exp));

            // The product icon's texture flies into the bag after its pickup effect ends.
            PrizeInBag bag = MenuResourceManager.CreateGameObject<PrizeInBag>(MENU_NAME_PRIZE_IN_BAG);
            UITexture item_icon_texture = ICON_PRODUCT.GetComponentInChildren<UITexture>();
            if (bag && item_icon_texture) {
                bag.gameObject.transform.localPosition = new Vector3(-6000, 0, 0);
                StartCoroutine(item_icon_texture.GetComponent<GetItemEffect>().PlayEnd());
                yield return StartCoroutine(bag.PlayStoringItemTexture(this.gameObject.transform.parent, item_icon_texture, false));
            }


            // マージの場合 装備テーブルの更新
            if (CreateMode == MenuMake.MakeSubMenu.Compo || CreateMode == MenuMake.MakeSubMenu.Marge) {
                // When the merged or composed base equipment is equipped, it is removed and set
                // again on party member 0 with its current level and skill list.
                if (m_use_info[0].m_equip_data.is_equip) {
                    GDDInventoryStatus.EquipData equip_data = m_use_info[0].m_equip_data;
                    GDDCharaStatus.EQUIUP_PARTS parts = MenuUtil.GetEquipPartsFromItemType(
                        (uint)GDSItemConfig.GetCategory(equip_data.item_id),
                        (uint)GDSItemConfig.GetType(equip_data.item_id));
                    PlayDataManager.PlayerData.PartyStatus[0].RemoveEquip(parts);
                    PlayDataManager.PlayerData.PartyStatus[0].SetEquip(parts, equip_data.item_id, equip_data.item_lv, equip_data.eskill_list);
                }

            }

            // SNSシェア
            if (m_is_now_lv_up) {
                // The SNS share runs only after a level-up and is waited on before ending.
                bool is_show_sns_end = false;
                StartCoroutine(ShowSNSShareMenu(delegate {
                    is_show_sns_end = true;
                }));
                while (!is_show_sns_end) {
                    yield return null;
                }
            }


            // --  終了  -----------------------------------------------------
            EndMakePuzzle(Result.Success);
            MenuResourceManager.RemoveResource(MENU_NAME_RESULT_WINDOW);
        }
    }



    /// <summary>
    /// Animates the product icon in from _pos at 100×100. It then adds a GetItemEffect to the
    /// icon's texture, reusing one already there, and plays it at the icon's default position with
    /// z 40.
    /// </summary>
    public IEnumerator AppearProductIcon( Vector3 _pos )
    {
        yield return StartCoroutine(ICON_PRODUCT.StartAnime(_pos, new Vector3(100, 100, 1), m_product_tex));

        Vector3 effect_pos = ICON_PRODUCT.DefaultPos;
        effect_pos.z = 40;

        UITexture item_icon_texture = ICON_PRODUCT.GetComponentInChildren<UITexture>();
        if (item_icon_texture) {
            GetItemEffect item_effect = GameManager.AddComponentNoDuplication<GetItemEffect>( item_icon_texture.gameObject);

            if (item_effect) {
                item_effect.Setup(m_target_info.m_item_id);
                StartCoroutine(item_effect.PlayIn(effect_pos, ICON_PRODUCT.transform));
            }
        }
    }
    // ============================================================
    // 失敗時の終了アクション
    // ============================================================
    IEnumerator EndAction_Fail()
    {
        // -- 左下フェアリー表示画面  -----------------------------------
        MenuBoost.SetVisible(false, true);

        // --  カバーを出す  ---------------------------------------------
        OBJ_COVER.SetActive(true);
        // Failure sequence: it shows the fail screen, restarts its tweens, tells the making
        // animation and disables pause. After 1 s it either gives up directly for merge or opens
        // the fairy aid window, whose choice leads to ResetPuzzle or to the give-up explosion.
        OBJ_FAIL.SetActive(true);
        SoundManager.Play(SND_TYP.SE, 20131);
        {
            TweenAlpha twn_alp = PANEL_TOP.GetComponent<TweenAlpha>();
            if (twn_alp) {
                twn_alp.alpha = 1.0f;
            }

            TweenColor[] tween_colors = OBJ_FAIL.GetComponentsInChildren<TweenColor>();
            TweenPosition tween_pos = OBJ_FAIL.GetComponentInChildren<TweenPosition>();

            // The tweens restart only when both the colour tweens and a position tween are
            // present.
            if (tween_colors != null && tween_pos != null) {
                for (int ii = 0; ii < tween_colors.Length; ii++) {
                    tween_colors[ii].Reset();
                    tween_colors[ii].Play(true);
                }

                tween_pos.Reset();
                tween_pos.Play(true);
            }
        }

        // --  リザルト演出  ---------------------------------------------
        // --  演出終了処理呼び出し  -------------------------------------
        PuzzleMakingBase making = OBJ_MAKING.GetComponentInChildren<PuzzleMakingBase>();
        if (making) {
            making.OnFail();
        }
        BTN_PAUSE.isEnabled = false;    // フぇあリーエイド時にパネルを動かしたくない


        yield return new WaitForSeconds(1.0f);

        // Merge has no retry: after another 0.5 s the top panel fades out over 0.2 s and the
        // give-up path runs.
        if (CreateMode == MenuMake.MakeSubMenu.Marge) {
            yield return new WaitForSeconds(0.5f);
            TweenAlpha twn = TweenAlpha.Begin(PANEL_TOP.gameObject, 0.2f, 0.0f);
            if (twn ) {
                twn.alpha = 1.0f;
                twn.from = 1.0f;
                twn.Play(true);
            }

            yield return new WaitForSeconds(0.2f);
            OnFairyAid_Giveup();
            yield break;
        }
        

        // --  フェアリーエイド起動  -------------------------------------
        MenuResourceManager.LoadResource(MENU_NAME_FAIRY_AID);
        // The fairy aid menu is loaded, instanced once, then released from the resource manager.
        while (!MenuResourceManager.IsLoadedResource(MENU_NAME_FAIRY_AID)) {
            yield return null;
        }
        m_obj_fairy_aid = MenuResourceManager.CreateGameObject(MENU_NAME_FAIRY_AID);
        MenuResourceManager.RemoveResource(MENU_NAME_FAIRY_AID);
        
        if (m_obj_fairy_aid) {
            m_obj_fairy_aid.transform.parent = OBJ_FAIRY_AID.transform;
            m_obj_fairy_aid.transform.localPosition = Vector3.zero;
            m_obj_fairy_aid.transform.localScale = Vector3.one;

            MenuFairyAid aid = m_obj_fairy_aid.GetComponent<MenuFairyAid>();
            if (aid) {
                // The notice text variant is chosen by the numeric value of CreateMode minus one.
                int sub_id = (int)CreateMode - 1; // 調合タイプ
                aid.Notice = GameDataManager.SearchSystemTextString("fairy_aid_notice_puzzle", sub_id);
                aid.CoinNum = RETRY_COIN_NUM;
                aid.IsUseBackDark = true;

                // The top panel fades out while the aid's other window is open and fades back in
                // when it closes.
                aid.OnOtherWindowFadeIn = delegate() {
                    TweenAlpha twn = TweenAlpha.Begin(PANEL_TOP.gameObject, 0.2f, 0.0f);
                    if (twn ) {
                        twn.alpha = 1.0f;
                        twn.from = 1.0f;
                        twn.Play(true);
                    }
                };
                aid.OnOtherWindowFadeOut = delegate () {
                    TweenAlpha twn = TweenAlpha.Begin(PANEL_TOP.gameObject, 0.2f, 1.0f);
                    if (twn) {
                        twn.alpha = 0.0f;
                        twn.from = 0.0f;
                        twn.Play(true);
                    }
                };

                // The first argument chooses retry (true) or give up (false); the second is not
                // used here.
                aid.Play( delegate (bool x, bool y) {
                    if( x ) {
                        OnFairyAid_Aid();       // 挑戦ボタン押下後
                    }
                    else {
                        OnFairyAid_Giveup();    // 辞めるボタン押下後
                    }
                });
            }
        }

        yield return null;
    }


    public void OnFairyAid_Aid()    // フェアリー挑戦時
    {
        StartCoroutine(ResetPuzzle());
    }

    /// <summary>
    /// Give-up: clears the fail screen and the front and arrow layers, then destroys the fairy aid
    /// and hides the stars.
    /// </summary>
    public void OnFairyAid_Giveup()    // フェアリー辞める時
    {
        // 中身の片付け
        OBJ_COVER.SetActive(false);
        OBJ_FAIL.SetActive(false);
        OBJ_PANELS_F.SetActive(false);
        OBJ_ARROWS.SetActive(false);
        Destroy(m_obj_fairy_aid);

        for (int ii = 0; ii < m_mtr_type_num; ii++) {
            m_eff_material[ii].SetActive(false);
        }


        // 爆破エフェクトを出す
        GameObject explode_parent = GameObject.Find("Explode");
        // Each panel's Explode gets a centre 360 units above the object named "Explode", and the
        // delayed fail effect follows.
        if (explode_parent) {
            Vector3 panels_center = explode_parent.transform.localPosition + Vector3.up * 360.0f;
            for (int ii = 0; ii < PANEL_NUM; ii++) {
                StartCoroutine(m_panel[ii].Explode(panels_center));
            }
            StartCoroutine( CreateExplodeEffect( explode_parent ) );
        }
    }

    /// <summary>
    /// After 1.5 s the fail effect plays, scaled 320 and turned 180° about Y. The rest of the
    /// give-up sequence starts from its AutoDelete callback, i.e. when the effect finishes.
    /// </summary>
    private IEnumerator CreateExplodeEffect( GameObject _explode_parent )
    {
        // 調合失敗演出
        yield return new WaitForSeconds(1.5f);
        SoundManager.Play(SND_TYP.SE, 20260);

        GameObject explode = EffectManager.CreateGameObject(EFF_NAME_FAIL);
        if (_explode_parent && explode) {
            explode.transform.parent = _explode_parent.transform;
            explode.transform.localPosition = new Vector3(0, 0, -30);
            explode.transform.localScale = new Vector3(320, 320, 1);
            explode.transform.localEulerAngles = new Vector3(0, 180, 0);
            EffectAnimation anime = explode.GetComponent<EffectAnimation>();
            anime.AutoDelete(delegate () {
                StartCoroutine(OnGiveupEffectEnd());
            });
        }
    }

    // 連戦をやめるのが確定したら
    public IEnumerator OnGiveupEffectEnd()
    {
        // サーバイベント処理  -------------------------------------------
        bool ret = false;
        // Reports the failure first. A failed report ends with Cancel before anything is consumed.
        // Otherwise retries are posted and used items consumed, then the mode's loss message,
        // experience and optional SNS share follow before ending with Fail.
        Net.ProductionStoredAction.ProductionJob exp = new Net.ProductionStoredAction.ProductionJob();
        yield return StartCoroutine(SendFail(delegate (bool _ret, Net.ProductionStoredAction.ProductionJob _exp) {
            ret = _ret;
            exp = _exp;
        }));

        if (!ret) {
            EndMakePuzzle(Result.Cancel);
            yield break;
        }

        // リトライ回数の送信  ----------------------------------------------
        if (m_retry_num > 0) {
            // One retry request per retry, all in one task.
            Net.ActionTask task = new Net.ActionTask();
            for (int i = 0; i < m_retry_num; i++) {
                Net.ProductionStoredAction.RequestParam_puzzle_retry req = new Net.ProductionStoredAction.RequestParam_puzzle_retry();
                task.Add(ActionApi.ProductionStored_puzzle_retry(req));
            }

            int task_id = NetTask.Regist(task, new NetTask.GameDataType[] { NetTask.GameDataType.CardStatus });
            while (!NetTask.IsDone(task_id)) {
                yield return null;
            }
        }

        // 素材消費  -------------------------------------------------
        ConsumeUseItem(false);

        // リザルト初期メニュー読込みを待つ
        MenuResourceManager.LoadResource(MENU_NAME_RESULT_WINDOW);
        while (!MenuResourceManager.IsLoadedResource(MENU_NAME_RESULT_WINDOW)) {
            yield return null;
        }

        // リザルト表示
        SoundManager.Play(SND_TYP.SE, 20131);
        GameObject obj_result_win = MenuResourceManager.CreateGameObject(MENU_NAME_RESULT_WINDOW);
        MenuResourceManager.RemoveResource(MENU_NAME_RESULT_WINDOW);

        if (obj_result_win) {
            Vector3 org_pos = obj_result_win.transform.localPosition;
            obj_result_win.transform.parent = OBJ_RESULT.transform;
            obj_result_win.transform.localPosition = org_pos;
            obj_result_win.transform.localScale = Vector3.one;

            MenuResultWindow result_win = obj_result_win.GetComponent<MenuResultWindow>();
            if (result_win) {
                string text_id = string.Empty;
                // The loss message depends on the mode: materials for Make, composition powder for
                // Compo, and the merge text for Marge.
                switch (this.CreateMode) {
                    case MenuMake.MakeSubMenu.Make:
                        text_id = "make_pzl_lose_material"; break;
                    case MenuMake.MakeSubMenu.Compo:
                        text_id = "make_pzl_lose_composition_powder"; break;
                    case MenuMake.MakeSubMenu.Marge:
                        text_id = "make_pzl_lose_marge"; break;
                }

                yield return StartCoroutine(result_win.Play(GameDataManager.SearchSystemTextString(text_id), m_obj_next_icon));
            }
        }

        // 獲得経験値の取得
        yield return StartCoroutine(GetExp( exp ));

        // SNSシェア
        if (m_is_now_lv_up) {
            bool is_show_sns_end = false;
            StartCoroutine(ShowSNSShareMenu(delegate {
                is_show_sns_end = true;
            }));
            while (!is_show_sns_end) {
                yield return null;
            }
        }


        // 終了
        EndMakePuzzle(Result.Fail);
        yield return null;
    }


    /// <summary>
    /// Gained experience is the server's total for this make type minus the locally stored total,
    /// e.g. 1500 - 1200 = 300 is shown. With 0 or less nothing is shown and m_is_now_lv_up keeps
    /// its value.
    /// </summary>
    public IEnumerator GetExp( Net.ProductionStoredAction.ProductionJob _exp)
    {
        // 描画  ---------------------------------------------
        int exp = 0;
        exp = _exp.lvup[(int)this.PuzzleMakeType].exp - (int)PlayDataManager.PlayerData.PlayerStatus.GetCreateExpSum((int)this.PuzzleMakeType, true);
        if (exp > 0) {

            MenuResourceManager.LoadResource(MENU_NAME_EXP_RESULT);
            while (!MenuResourceManager.IsLoadedResource(MENU_NAME_EXP_RESULT)) {
                yield return null;
            }
            MenuBattleResult result = MenuResourceManager.CreateGameObject<MenuBattleResult>(MENU_NAME_EXP_RESULT);
            MenuResourceManager.RemoveResource(MENU_NAME_EXP_RESULT);
            result.gameObject.SetActive(true);

            // 生産経験値描画
            result.ViewMakeResult(exp, (MenuBattleResult.ExpType)(5 + (int)this.PuzzleMakeType), -802f, -350f);
            while (!result.IsEnd) {
                yield return null;
            }
            m_is_now_lv_up = result.IsLvUp;


            DestroyImmediate(result.gameObject);
        }
    }

    // ============================================================
    // 調合終了
    // ============================================================
    public void EndMakePuzzle(Result _result)
    {
        // Runs the exit as a coroutine so callbacks can end the puzzle without waiting.
        StartCoroutine(SeqEndMakePuzzle(_result));
    }

    /// <summary>
    /// Final exit: disables input, pops the BGM and fades out. On success a Make sends the product
    /// count and updates achievements, while other modes send the composition count. It then saves,
    /// reactivates the MenuMake root with the result and destroys this root, which ends every
    /// coroutine here.
    /// </summary>
    public IEnumerator SeqEndMakePuzzle(Result _result)
    {
        GameManager.DisableUIControl();
        SoundManager.PopBGM(0.3f, 0.0f);
        MenuFade.PlayFadeOut();
        while (!MenuFade.IsFadeOut()) {
            yield return null;
        }


        // クライアントコンテクストの更新  --------------------------
        if (_result == Result.Success) {
            if (CreateMode == MenuMake.MakeSubMenu.Make) {
                yield return StartCoroutine(SendClientContextProductInfo(RecipeID));
                // 実績更新
                GDSItemConfig.CATEGORY ctgy = GDSItemConfig.GetCategory((uint)RecipeID);
                if (ctgy == GDSItemConfig.CATEGORY.RECIPE_WEAPON) {
                    PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.SINGLE_PRODUCTION_WEAPON);
                }
                else if (ctgy == GDSItemConfig.CATEGORY.RECIPE_ARMOR) {
                    PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.SINGLE_PRODUCTION_ARMOR);
                }

                //制作レベル到達
                PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.LEVEL_UP_CREATE, new object[] { this.PuzzleMakeType });
            }
            else {
                yield return StartCoroutine(SendClientContextCompositNum());
            }
        }

        PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL);
        if (this.MenuMake) {
            this.MenuMake.transform.root.gameObject.SetActive(true);
            this.MenuMake.OnResumeFromPuzzle(_result);
        }

        Destroy(transform.root.gameObject);
    }

    //---------------------------------------------------------
    // サーバーイベント発火
    //---------------------------------------------------------
    Net.ProductionStoredAction.ProductionJob GetProductionJob( object _response)
    {
        // The response type is chosen by mode; a mismatch or null response yields an empty job.
        if (CreateMode == MenuMake.MakeSubMenu.Make) {
            Net.ProductionStoredAction.ResponseParam_product item_res = _response as Net.ProductionStoredAction.ResponseParam_product;
            if (item_res != null) {
                return item_res.production_job;
            }
        }
        else {
            Net.ProductionStoredAction.ResponseParam_composit com_res = _response as Net.ProductionStoredAction.ResponseParam_composit;
            if (com_res != null) {
                return com_res.production_job;
            }
        }

        return new Net.ProductionStoredAction.ProductionJob();
    }
    //---------------------------------------------------------
    

    void UpdateInventoryOnSuccess( object _response )
    {
        // Make consumes the used items, then adds the product. Weapons and armour become a new
        // equipment entry; other items are added by id, with any returned materials.
        if (CreateMode == MenuMake.MakeSubMenu.Make) {
            ConsumeUseItem(true);

            Net.ProductionStoredAction.ResponseParam_product item_res = _response as Net.ProductionStoredAction.ResponseParam_product;
            if (item_res != null) {
                GDSItemConfig.CATEGORY ctgy = GDSItemConfig.GetCategory(m_target_info.m_item_id);
                if (ctgy == GDSItemConfig.CATEGORY.WEAPON || ctgy == GDSItemConfig.CATEGORY.ARMOR) {
                    // Only the first result item is used; its equip_cd string is parsed as the
                    // item id.
                    Net.ProductionStoredAction.ResultProductItem rsp_item = item_res.result_item[0];

                    INVENTORY_HANDLE[] h_iv = PlayDataManager.InventoryStatus.AddItem(
                        System.UInt32.Parse(rsp_item.equip_cd), 1, ADD_ITEM_ATTR_BIT.DISABLE_INIT_ESKILL);
                    m_target_equip = PlayDataManager.InventoryStatus.GetEquipData(h_iv[0]);
                    m_target_equip.srv_id = rsp_item.sv_id;
                    m_target_equip.producer_name = PlayDataManager.PlayerData.PlayerStatus.Name;
                    m_target_equip.producer_code = PlayDataManager.PlayerData.InvitationCode;

                    // 祝福スキルの付与
                    if (m_success_rank > 0) {
                        // Skills from the server are applied only for ranks above 0.
                        m_target_equip.SetupSkill(rsp_item.effects);
                    }
                }
                else {
                    // Non-equipment products are added by the target id.
                    PlayDataManager.InventoryStatus.AddItem(m_target_info.m_item_id, 1, ADD_ITEM_ATTR_BIT.NONE);
                    // 素材返却
                    if (ctgy == GDSItemConfig.CATEGORY.MATERIAL || ctgy == GDSItemConfig.CATEGORY.CONSUME) {
                        // Materials are returned only for ranks above 0 when the server lists
                        // some, one entry per unit, capped at 1 for rank 1 and 3 otherwise. For
                        // example, consumption [{A, 2}, {B, 2}] at rank 2 gives [A, A, B]; each is
                        // added to the inventory.
                        if( m_success_rank > 0 && item_res.remain_materials.consumption != null && item_res.remain_materials.consumption.Length > 0) {
                            m_back_item_id = new uint[(m_success_rank == 1) ? 1 : 3];
                            Net.ApiCommonData.ItemConsume[] consumes = item_res.remain_materials.consumption;
                            if (consumes != null) {
                                foreach (Net.ApiCommonData.ItemConsume con in consumes) {
                                    for (int ii = 0; (ii < con.num) && (m_back_num < m_back_item_id.Length); ii++) {
                                        m_back_item_id[m_back_num++] = (uint)con.item_cd;
                                    }
                                }

                                print(m_back_num);
                                for (int ii = 0; ii < m_back_num; ii++) {
                                    PlayDataManager.InventoryStatus.AddItem(m_back_item_id[ii], 1, ADD_ITEM_ATTR_BIT.NONE);
                                }
                            }
                        }
                    }
                }
            }
        }
        else {
            // AddBp's result decides whether the single-composition BP achievement is updated
            // below.
            bool change_bp_max = false;
            if (m_use_info[0].m_equip_data.AddBp(m_compo_add_bp)) {
                change_bp_max = true;
            }
            Net.ProductionStoredAction.ResponseParam_composit cmp_res = _response as Net.ProductionStoredAction.ResponseParam_composit;
            if(cmp_res != null) {
                if (m_success_rank > 0) {
                    m_target_equip.SetupSkill(cmp_res.base_equip.effects);
                }
            }
            // Composition consumes the used items only after BP and skills are applied to the base
            // equipment.
            ConsumeUseItem(true);

            if (CreateMode == MenuMake.MakeSubMenu.Compo) {
                if (change_bp_max) {
                    PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.SINGLE_COMPO_BP, new object[] { m_use_info[0].m_equip_data.item_lv });
                }
            }
            else if (CreateMode == MenuMake.MakeSubMenu.Marge) {
                PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.MARGE);
            }
        }
    }



    /// <summary>
    /// Removes used items from the local inventory. Make removes materials by grade and equipment
    /// by handle. Other modes remove the added equipment only on success and always remove one of
    /// item [2].
    /// </summary>
    void ConsumeUseItem( bool _is_success )
    {
        if (CreateMode == MenuMake.MakeSubMenu.Make) {
            for (int ii = 0; ii < m_use_info.Length; ii++) {
                uint use_item_id = m_use_info[ii].m_item_id;
                if (GDSItemConfig.GetCategory(use_item_id) == GDSItemConfig.CATEGORY.MATERIAL) {
                    // The base id drops the last digit, and grade g (1..3) is base + g. So id
                    // 100052 gives base 100050, and counts [2, 0, 1] remove 2 of 100051 and 1 of
                    // 100053.
                    uint material_item_id = use_item_id - (use_item_id % 10);
                    if (m_use_info[ii].m_material_use_num == null) {
                        continue;
                    }
                    for (uint jj = 1; jj <= PuzzleManager.MATERIAL_MAX; jj++) {
                        uint temp_num = (uint)m_use_info[ii].m_material_use_num[jj - 1];
                        if (temp_num > 0) {
                            PlayDataManager.InventoryStatus.DeleteItem(material_item_id + jj, (uint)temp_num);
                        }
                    }
                }
                else {
                    if (m_use_info[ii].m_equip_data != null) {
                        PlayDataManager.InventoryStatus.DeleteItem(ref m_use_info[ii].m_equip_data.handle, 1);
                    }
                }
            }
        }
        else {
            if (_is_success) {
                PlayDataManager.InventoryStatus.DeleteItem(ref m_use_info[1].m_equip_data.handle, 1);
            }

            PlayDataManager.InventoryStatus.DeleteItem(m_use_info[2].m_item_id, 1);
        }

    }


    /// <summary>
    /// Retry after failure: counts the retry, takes the coins, fades out and saves. It resets the
    /// making animation, score, gauges, CP, timer, tweens, combo, stars and material quotas, then
    /// reruns OnStart from START.
    /// </summary>
    IEnumerator ResetPuzzle()
    {
        m_retry_num++;
        GameManager.DecFairyCoin(RETRY_COIN_NUM);

        MenuFade.PlayFadeOut();
        while(!MenuFade.IsFadeOut()) {
            yield return null;
        }

        PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL);
        OBJ_FAIL.SetActive(false);
        Destroy(m_obj_fairy_aid);

        // --  アニメ壊して  ---------------------------------------------
        PuzzleMakingBase making = OBJ_MAKING.GetComponentInChildren<PuzzleMakingBase>();
        if (making) {
            making.OnReset();
        }


        // --  調合情報のリセット  ---------------------------------------
        m_time_cur = TIME_LIMIT;
        m_score = 0;
        QUALITY_GAUGE.fillAmount = 0.0f;
        QUALITY_GAUGE.color = Color.white;
        CLR_TWEEN_QUALITY_GAUGE.enabled = true;
        QUALITY_GAUGE2.fillAmount = 0.0f;
        QUALITY_GAUGE2.color = Color.white;
        CLR_TWEEN_QUALITY_GAUGE2.enabled = false;
        MAKING_ICON_GAUGE.fillAmount = 0.0f;
        m_cur_making_gauge = m_dst_making_gauge = 0.0f;
        m_cp_cur = m_cp_max;
        CP_GAUGE.sliderValue = Mathf.Min(1.0f, (float)m_cp_cur / (float)m_cp_max );
        CP_NUM.text = m_cp_cur.ToString();
        CLR_TWEEN_CP_BAR.to = Color.white;
        CLR_TWEEN_CP_NUM.to = Color.white;
        CLR_TWEEN_TIME.to = Color.white;
        CLR_TWEEN_PUZZLE_WIN.to = Color.white;

        OBJ_COMBO.Reset();

        BTN_PAUSE.isEnabled = true;

        // エフェクトの復帰
        for (int ii = 0; ii < m_mtr_type_num; ii++) {
            m_eff_material[ii].transform.parent = OBJ_PANELS_M.transform;
            m_eff_material[ii].SetActive(false);
        }

        // 素材の状態
        for (int ii = 0; ii < m_mtr_type_num; ii++) {
            m_material_info[ii].m_rest = m_material_info[ii].m_base_num;
            m_material_info[ii].m_stock = m_material_info[ii].m_base_num;
            MATERIAL_REST_NUM[ii].text = "0";
            MATERIAL_REST_NUM[ii].TopColor = new Color(0.8157f, 0.0000f, 0.0000f);
            MATERIAL_REST_NUM[ii].BottomColor = new Color(0.8157f, 0.0000f, 0.0000f);
        }

        // --  画面の表示  -----------------------------------------
        {
            TweenAlpha twn_alp = PANEL_TOP.GetComponent<TweenAlpha>();
            if (twn_alp) {
                twn_alp.alpha = 1.0f;
            }
        }
        m_state = PZL_STATE.START;
        yield return StartCoroutine(OnStart());
    }

    /// <summary>
    /// Shares the level-up message unless MenuShareSNS.CheckRunOff returns true. "&lt;MAKE&gt;"
    /// becomes the make skill name and "&lt;LEVEL&gt;" the current creation level, and the callback
    /// runs in either case.
    /// </summary>
    IEnumerator ShowSNSShareMenu( System.Action _end_callback )
    {
        // シェアチェック
        if (!MenuShareSNS.CheckRunOff()) {
            // SNSに送信するメッセージを作成
            string send_message = MenuShareSNS.GetMessage(MenuShareSNS.Mode.MakingLevelUp).Replace("<MAKE>", GameDataCommon.SystemText.SearchTextString("make_pzl_skill_name", (int)this.PuzzleMakeType));
            send_message = send_message.Replace("<LEVEL>", PlayDataManager.PlayerData.PlayerStatus.GetCreateLv(this.PuzzleMakeType).ToString());

            // SNSシェアメニューへ
            StartCoroutine(MenuShareSNS.RunShare(this, MenuShareSNS.Mode.MakingLevelUp, send_message));

            // SNSシェア終了まで待機
            while (MenuShareSNS.IsRunning()) {
                yield return null;
            }

            // 終了処理
            MenuShareSNS.EndShare();
        }

        if (_end_callback != null) {
            _end_callback();
        }
    }


    // ============================================================
    // パネル処理
    // ============================================================

    void ExecDelete( ref int[] _delete_order, ref bool[] _is_bonus, ref bool[] _is_heal, ref SCORE_INFO[] _score_info, int _score_info_num )
    {

        // Enters DELETE, starts the marked panels' delete animations, adds the combo bonus, then
        // each line's score. Callers only reach it after ExtractDeletePanel returned true.
        m_state = PZL_STATE.DELETE;
        SoundData sound_data = SoundManager.Play(SND_TYP.SE, 36020);
        DeletePanel(_delete_order, _is_bonus);

        int combo_num = OBJ_COMBO.Add();
        AddScore(System.Math.Min(SCORE_COMBO_MAX, combo_num) * SCORE_COMBO_BASE);

        CreateScoreEffectAll(ref _score_info, _score_info_num);
    }

    /// <summary>
    /// Colours rows 0..5 at random without creating three in a row. With _init true the first pass
    /// always runs and also places the block row and the material panels. With false, panels are
    /// recoloured in place except blocks, fixed panels and materials. Passes repeat until
    /// IsExistDeletablePanel finds a possible move.
    /// </summary>
    private void ShufflePanel(bool _init)
    {
        bool first_proc = !_init;
        while (!IsExistDeletablePanel() || !first_proc) {

            first_proc = true;
            // ======================================
            // (1)空きパネルに色を設定（上、左で色がかぶらないようにする）
            // ======================================
            int left_clr_num = -1;
            // left_clr_num holds a colour once a panel matches its left neighbour and keeps
            // excluding it for the rest of the row. up_clr_num[col] holds a colour while a panel
            // matches the one above and is cleared otherwise.
            int[] up_clr_num = new int[PANEL_NUM_W];
            for (int ii = 0; ii < PANEL_NUM_W; ii++) {
                up_clr_num[ii] = -1;
            }
            int idx = 0;

            // Only rows 0 to 5; row 6 becomes the block row on init and is left unchanged
            // otherwise.
            for (int jj = 0; jj < PANEL_NUM_H - 1; jj++) {
                left_clr_num = -1;
                for (int ii = 0; ii < PANEL_NUM_W; ii++, idx++) {
                    m_panel[ idx ].m_pos = m_panel[ idx ].m_base_pos;
                    if (!_init) {
                        if (m_panel[ idx ].m_fnc_type == FNC.BLOCK || m_panel[ idx ].m_fnc_type == FNC.FIX || m_panel[ idx ].m_fnc_type == FNC.MATERIAL) {
                            print("continue"); continue;
                        }
                    }

                    m_panel[ idx ].Reset(ATLAS_NORMAL);
                    // select_num counts the allowed colours: 5, minus one for the left colour,
                    // minus one for an up colour that differs from it. With left 2 and up 4, {0,
                    // 1, 3} remain, and rnd 1 picks colour 1.
                    int select_num = PANEL_CLR_NUM;
                    if (left_clr_num >= 0) {
                        select_num--;
                    }
                    if (up_clr_num[ ii ] >= 0 && left_clr_num != up_clr_num[ ii ]) {
                        select_num--;
                    }

                    // Flooring a float just below select_num gives an integer from 0 to select_num
                    // - 1.
                    int rnd = System.Convert.ToInt32(System.Math.Floor(UnityEngine.Random.Range(0.0f, (float)select_num - 0.0001f)));
                    int cnt = 0;
                    for (sbyte ll = 0; ll < PANEL_CLR_NUM; ll++) {
                        if (ll == left_clr_num || ll == up_clr_num[ ii ]) {
                            continue;
                        }
                        if (cnt == rnd) {
                            m_panel[ idx ].m_clr_type = ll;
                            break;
                        }
                        cnt++;
                    }


                    // 左のパネルの色を取る
                    if (idx % PANEL_NUM_W > 0 && m_panel[ idx ].m_clr_type == m_panel[ idx - 1 ].m_clr_type) {
                        left_clr_num = m_panel[ idx ].m_clr_type;
                    }

                    // 上のパネルの色を取る 
                    if (idx / PANEL_NUM_W > 0 ) {
                        if (m_panel[ idx ].m_clr_type == m_panel[ idx - PANEL_NUM_W ].m_clr_type) {
                            up_clr_num[ ii ] = m_panel[ idx ].m_clr_type;
                        }
                        else {
                            up_clr_num[ ii ] = -1;
                        }
                    }
                }
            }

            // ======================================
            // (2)起動前のみ、特殊パネルの起動（障害物と素材パネル）
            // ======================================
            if (_init) {
                // --  固定パネルをおく  -------------------------------
                for (int ii = 0; ii < PANEL_NUM_W; ii++) {
                    // The whole bottom row becomes BLOCK with the extra colour.
                    m_panel[ idx ].m_clr_type = (sbyte)PANEL_CLR_NUM;
                    m_panel[ idx ].m_fnc_type = FNC.BLOCK;
                    idx++;
                }



                // --  素材をおく  -------------------------------------
                int sum = 0;
                for (int jj = 0; jj < m_mtr_type_num; jj++) {
                    sum += m_material_info[ jj ].m_rest;
                }
                // Drawn from 1 up to min(total remaining, 4), exclusive: a total of 6 gives 1..3,
                // and a total of 2 gives 1.
                m_mtr_cur_num = ( byte)UnityEngine.Random.Range(1, System.Math.Min(sum, MATERIAL_MAX + 1));

                for (byte ii = 0; ii < m_mtr_cur_num ; ii++) {

                    // Starts at a random index in rows 0..3 (0..27) and walks back past FIX and
                    // MATERIAL panels, wrapping from -1 to 27.
                    int rnd = UnityEngine.Random.RandomRange(0, (PANEL_NUM_W * (PANEL_NUM_H - 3)));
                    while (m_panel[ rnd ].m_fnc_type == FNC.FIX || m_panel[ rnd ].m_fnc_type == FNC.MATERIAL) {
                        rnd--;
                        if (rnd < 0) {
                            rnd = PANEL_NUM_W * ( PANEL_NUM_H - 3 ) - 1;
                        }
                    }
                    // No material is placed once every type's stock is used up (-1).
                    int type = SelectMaterialType();
                    if( type >= 0) {
                        m_panel[ rnd ].SetAsMaterial( m_atlas_item_mtr[ type ], m_material_info[type].GetIconPath() );

                        SetMaterialStar(rnd);

                        m_material_info[ type ].m_stock--;
                    }
                }
            }


            // ======================================
            // 重複チェック
            // ======================================
            idx = 0;

            // Refreshes every neighbour colour cache that IsDeletable reads.
            for (int jj = 0; jj < PANEL_NUM_H; jj++) {
                for (int ii = 0; ii < PANEL_NUM_W; ii++) {
                    UpdateNextPanelInfo(idx, false);
                    idx++;
                }
            }


        }
    }

    /// <summary>
    /// Animates the swap and charges CpConsume whether or not a line forms. It checks the whole
    /// board but only acts when one of the two swapped panels is part of a match; without a match
    /// the panels stay in their swapped places.
    /// </summary>
    private IEnumerator SwapPanel(DIR _dir)
    {
        m_is_swap = true;

        // The held index is captured and cleared before the animation, so new touches can register
        // once m_is_swap drops.
        int dst_idx = GetNextIndex(_dir, m_slide_panel);
        int slide_panel = m_slide_panel;
        m_slide_panel = -1;

        Vector2 vec = Vector2.zero;
        // One gap from the source toward the destination.
        switch (_dir) {
            case DIR.L: vec.Set(-PANEL_GAP_W, 0.0f); break;
            case DIR.R: vec.Set( PANEL_GAP_W, 0.0f); break;
            case DIR.U: vec.Set(0.0f,  PANEL_GAP_H); break;
            case DIR.D: vec.Set(0.0f, -PANEL_GAP_H); break;
        }

        yield return StartCoroutine( MovePanel( vec, dst_idx, slide_panel) );

        m_panel[ slide_panel ].m_state = PNL_STATE.FREE;
        m_panel[ dst_idx ].m_state = PNL_STATE.FREE;

        // 消すパネルの選択
        int score_info_num = 0;

        // CP cannot go below 0; a swap at 5 CP with CpConsume 10 leaves 0.
        m_cp_cur = (int)System.Math.Max(0, m_cp_cur - CpConsume);

        int[] delete_order;
        bool[] is_bonus;
        bool[] is_heal;
        SCORE_INFO[] score_info;
        // Passing the swapped indices puts any bonus on a swapped panel and leaves bottom-row
        // materials out of this check.
        ExtractDeletePanel(out delete_order, out is_bonus, out is_heal, out score_info, ref score_info_num, slide_panel, dst_idx);

        if (delete_order[ slide_panel ] >= 0 || delete_order[ dst_idx ] >= 0) {
            m_is_swap = false;
            // A swap finishing during pause waits until the player continues.
            while (m_state == PZL_STATE.PAUSE) {
                // ポーズ中なら無限に待つ
                yield return null;
            }
            // If a delete or fill phase started meanwhile, the match is deferred through
            // m_delete_add.
            if (m_state == PZL_STATE.FREE) {
                ExecDelete(ref delete_order, ref is_bonus, ref is_heal, ref score_info, score_info_num);
            }
            else {
                m_delete_add = true;
            }

        }
        else {
            m_is_swap = false;
            m_panel[ slide_panel ].m_state = PNL_STATE.FREE;
            m_panel[ dst_idx ].m_state = PNL_STATE.FREE;
        }
    }

    /// <summary>
    /// After PuzzlePanel.SwapInfo, each slot's panel starts at the other slot's position and slides
    /// back to its own over TIME_SWAP. Swapping right from x 44 to 132, the source slot moves 132 →
    /// 44 and the destination 44 → 132. Both panels' neighbour caches are refreshed afterwards in
    /// both directions.
    /// </summary>
    private IEnumerator MovePanel(Vector2 _move_vec, int _dst_idx, int _src_idx)
    {
        SoundManager.Play(SND_TYP.SE, 36000);
        Vector2 src_pos = m_panel[ _src_idx ].m_pos;
        Vector2 dst_pos = m_panel[ _dst_idx ].m_pos;

        PuzzlePanel.SwapInfo(m_panel[ _dst_idx ], m_panel[ _src_idx ]);
        m_panel[ _src_idx ].m_state = PNL_STATE.SWAP;
        m_panel[ _dst_idx ].m_state = PNL_STATE.SWAP;

        float MOVE_TIME = TIME_SWAP;
        float elp_time = 0.0f;

        while (elp_time < MOVE_TIME) {
            if (m_state == PZL_STATE.PAUSE) {
                yield return null;
            }
            elp_time = System.Math.Min(elp_time + Time.deltaTime, MOVE_TIME);
            m_panel[ _src_idx ].m_pos.Set(dst_pos.x, dst_pos.y);
            m_panel[ _src_idx ].m_pos = m_panel[ _src_idx ].m_pos - _move_vec * (elp_time / MOVE_TIME);
            m_panel[ _dst_idx ].m_pos.Set(src_pos.x, src_pos.y);
            m_panel[ _dst_idx ].m_pos = m_panel[ _dst_idx ].m_pos + _move_vec * (elp_time / MOVE_TIME);

            yield return null;
        }
        UpdateNextPanelInfo(_src_idx);
        UpdateNextPanelInfo(_dst_idx);

        yield return null;
    }

    private bool IsExistDeletablePanel()
    {
        // A negative colour at panel 0 is treated as an uncoloured board.
        if (m_panel[ 0 ].m_clr_type < 0) {
            return false;
        }

        bool found = false;
        int idx = 0;
        for (int i = 0; i < PANEL_NUM_H; i++) {
            for (int ii = 0; ii < PANEL_NUM_W; ii++) {
                if (IsDeletable(idx)) {
                    found = true;
                    break;
                }
                idx++;
            }
        }

        return found;
    }

    /// <summary>
    /// Returns whether one swap can make a line of three using this panel's colour. It reads the
    /// cached m_next colours, so the caches must be current; the extra colour never matches.
    /// </summary>
    private bool IsDeletable(int _idx)
    {
        sbyte clr_type = m_panel[ _idx ].m_clr_type;

        if (clr_type == PANEL_CLR_EXT) {
            return false;
        }

        bool res = false;

        // 行く幅1のマッチ判定
        if (false == res) {
            // Pair case: the neighbour in dir has the same colour, so a third can enter the slot
            // on the opposite side (idx3) from any of idx3's other neighbours. With colour 1 at 16
            // and 17 (dir R), idx3 is 15, and colour 1 above, below or left of 15 makes 15-16-17
            // possible.
            foreach (DIR dir in Enum.GetValues(typeof(DIR))) {
                if (dir == DIR.NONE) {
                    continue;
                }

                if (IsExistNext(dir, _idx) && m_panel[ GetNextIndex(dir, _idx) ].m_clr_type == clr_type) {
                    DIR dirp1 = REVERSE_DIR[(int)dir];
                    if (IsExistNext(dirp1, _idx) == false) {
                        continue;
                    }
                    int idx3 = GetNextIndex(REVERSE_DIR[(int)dir], _idx);

                    foreach (DIR dirp2 in Enum.GetValues(typeof(DIR))) {
                        if (dirp2 == DIR.NONE || dirp2 == dir) {
                            continue;
                        }
                        if (m_panel[ idx3 ].m_next[(int)dirp2] == clr_type) {
                            res = true;
                            break;
                        }
                    }
                }
                if (res) { break; }
            }
        }

        // 行く幅2のマッチ判定
        if (false == res) {
            // Gap case: if a horizontal neighbour has the colour both above and below it, or a
            // vertical neighbour has it left and right, moving this panel there forms a line of
            // three across.
            foreach (DIR dir in Enum.GetValues(typeof(DIR))) {
                if (dir == DIR.NONE) {
                    continue;
                }
                if (IsExistNext(dir, _idx)) {
                    int idx_next = GetNextIndex(dir, _idx);
                    if ((int)dir == 0 || dir == DIR.R) {
                        if (m_panel[ idx_next ].m_next[ 2 ] == clr_type && m_panel[ idx_next ].m_next[ 3 ] == clr_type) {
                            res = true;
                            break;
                        }
                    }
                    if (dir == DIR.U || dir == DIR.D) {
                        if (m_panel[ idx_next ].m_next[ 0 ] == clr_type && m_panel[ idx_next ].m_next[ 1 ] == clr_type) {
                            res = true;
                            break;
                        }
                    }
                }
            }
        }


        return res;
    }

    /// <summary>
    /// Marks what to delete. _delete_order holds -1 to keep a panel or a delay step, _is_bonus
    /// marks one panel per line of 4+, and _score_info gets one entry per line. Lines are runs of
    /// 3+ equal colours among FREE panels that are not BLOCK, FIX or MATERIAL, scanned per row,
    /// then per column. Returns whether anything was marked.
    /// </summary>
    private bool ExtractDeletePanel(out int[] _delete_order, out bool[] _is_bonus, out bool[] _is_heal, out SCORE_INFO[] _score_info, ref int _score_info_num, int _swap_idx0 = -1, int _swap_idx1 = -1)
    {
        bool is_delete = false;
        _delete_order = new int[PANEL_NUM];
        _is_bonus = new bool[PANEL_NUM];
        _is_heal = new bool[PANEL_NUM];
        _score_info = new SCORE_INFO[PANEL_NUM];

        bool[] is_fnc_end = new bool[PANEL_NUM];

        for (int ii = 0; ii < PANEL_NUM; ii++) {
            _delete_order[ ii ] = -1;
            _is_bonus[ ii ] = false;
            _is_heal[ ii ] = false;
            is_fnc_end[ ii ] = false;
        }

        int idx = 0;
        sbyte sav_clr = -1;
        sbyte count = 0;
        // 横チェック
        for (int j = 0; j < PANEL_NUM_H; j++) {
            // A run ends at a non-matchable panel, a colour change or the row's last panel. For
            // example, colours 2, 2, 2, 1 close the run at i = 3 with count 3 and call
            // ExtractDeletePanel_X(3, idx - 1).
            sav_clr = -1;
            count = 0;
            for (int i = 0; i < PANEL_NUM_W; i++) {
                FNC sav_fnc = m_panel[ idx ].m_fnc_type;

                // 機能パネルはここでは消さない
                if (m_panel[ idx ].m_state != PNL_STATE.FREE || sav_fnc == FNC.BLOCK || sav_fnc == FNC.FIX || sav_fnc == FNC.MATERIAL) {
                    // A run cut off by a blocked panel still counts when it reached 3.
                    if (count >= 3) {
                        ExtractDeletePanel_X(count, idx - 1, ref _delete_order, ref _is_bonus, ref _is_heal, ref is_fnc_end, ref _score_info, ref _score_info_num, _swap_idx0, _swap_idx1);
                        is_delete = true;
                    }
                    sav_clr = -1;
                    count = 0;
                }
                else {
                    if (sav_clr != m_panel[ idx ].m_clr_type) {
                        if (count >= 3) {
                            ExtractDeletePanel_X(count, idx - 1, ref _delete_order, ref _is_bonus, ref _is_heal, ref is_fnc_end, ref _score_info, ref _score_info_num, _swap_idx0, _swap_idx1);
                            is_delete = true;
                        }

                        sav_clr = m_panel[ idx ].m_clr_type;
                        count = 1;
                    }
                    else {
                        count++;

                        if (i == PANEL_NUM_W - 1 && count >= 3) {
                            ExtractDeletePanel_X(count, idx, ref _delete_order, ref _is_bonus, ref _is_heal, ref is_fnc_end, ref _score_info, ref _score_info_num, _swap_idx0, _swap_idx1);
                            is_delete = true;
                        }
                    }
                }
                idx++;
            }
        }

        // 縦チェック
        idx = 0;
        sav_clr = -1;
        count = 0;
        // The column scan uses the same rules with idx stepping by 7.
        for (int i = 0; i < PANEL_NUM_W; i++) {
            sav_clr = -1;
            count = 0;
            idx = i;
            for (int j = 0; j < PANEL_NUM_H; j++) {
                FNC sav_fnc = m_panel[ idx ].m_fnc_type;

                // 機能パネルはここでは消さない
                if (m_panel[ idx ].m_state != PNL_STATE.FREE || sav_fnc == FNC.BLOCK || sav_fnc == FNC.FIX || sav_fnc == FNC.MATERIAL) {
                    if (count >= 3) {
                        ExtractDeletePanel_Y(count, idx - PANEL_NUM_W, ref _delete_order, ref _is_bonus, ref _is_heal, ref is_fnc_end, ref _score_info, ref _score_info_num, _swap_idx0, _swap_idx1);
                        is_delete = true;
                    }
                    sav_clr = -1;
                    count = 0;
                }
                else {
                    if (sav_clr != m_panel[ idx ].m_clr_type) {
                        if (count >= 3) {
                            ExtractDeletePanel_Y(count, idx - PANEL_NUM_W, ref _delete_order, ref _is_bonus, ref _is_heal, ref is_fnc_end, ref _score_info, ref _score_info_num, _swap_idx0, _swap_idx1);
                            is_delete = true;
                        }

                        sav_clr = m_panel[ idx ].m_clr_type;
                        count = 1;
                    }
                    else {
                        count++;

                        if (j == PANEL_NUM_H - 1 && count >= 3) {
                            ExtractDeletePanel_Y(count, idx, ref _delete_order, ref _is_bonus, ref _is_heal, ref is_fnc_end, ref _score_info, ref _score_info_num, _swap_idx0, _swap_idx1);
                            is_delete = true;
                        }
                    }
                }
                idx += PANEL_NUM_W;
            }
        }

        // 特殊パネルの消去
        if (_swap_idx0 < 0) {
            // Only when no swap indices are given: every material panel on the bottom row (42–48)
            // gets order 0 and leaves the on-board count.
            idx = PANEL_NUM - PANEL_NUM_W;
            for (int j = 0; j < PANEL_NUM_W; j++) {
                if (m_panel[ idx ].m_fnc_type == FNC.MATERIAL) {
                    _delete_order[ idx ] = 0;
                    m_mtr_cur_num--;
                    is_delete = true;
                }
                idx += 1;
            }
        }

        return is_delete;
    }
    /// <summary>
    /// _idx is the run's right-most panel. The score is SCORE_NORMAL[count] × rate, so count 4 at
    /// rate 1.3 gives 260, placed midway between the run's end panels. Each panel is marked through
    /// ExtractDeletePanel_Func with order 0.
    /// </summary>
    private void ExtractDeletePanel_X(int _count, int _idx, ref int[] _delete_order, ref bool[] _is_bonus, ref bool[] _is_heal, ref bool[] _is_fnc_end, ref SCORE_INFO[] _score_info, ref int _score_info_num, int _swap_idx0, int _swap_idx1)
    {
        _score_info[ _score_info_num ].m_score = (int)(SCORE_NORMAL[ _count ] * m_score_rate);
        _score_info[ _score_info_num ].m_pos = (m_panel[ _idx - _count + 1 ].m_pos + m_panel[ _idx ].m_pos) * 0.5f;
        _score_info_num++;

        for (int ii = _idx - (_count - 1), jj = _idx; jj >= ii; jj--) {
            ExtractDeletePanel_Func(jj, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, 0, true, 0);
        }

        // 4個以上つながってたら特殊ボーナス
        if (_count >= 4) {
            // For 4+ the bonus goes to a random panel of the run during cascades, or, after a
            // swap, to a swapped panel found while scanning leftward from _idx.
            if (!DebugParam.PuzzleNoSpecial) {
                int rnd = 0;
                if (_swap_idx0 < 0) {
                    rnd = _idx - UnityEngine.Random.Range(0, _count);
                }
                else {
                    int ii = _idx - _count;
                    for (rnd = _idx; rnd > ii; rnd--) {
                        if (rnd == _swap_idx0 || rnd == _swap_idx1) {
                            break;
                        }
                    }
                }

                _is_bonus[ rnd ] = true;
            }
        }
    }

    /// <summary>
    /// _idx is the run's lowest panel and the run covers _idx, _idx - 7, and so on; count 3 ending
    /// at 40 covers 26, 33 and 40.
    /// </summary>
    private void ExtractDeletePanel_Y(int _count, int _idx, ref int[] _delete_order, ref bool[] _is_bonus, ref bool[] _is_heal, ref bool[] _is_fnc_end, ref SCORE_INFO[] _score_info, ref int _score_info_num, int _swap_idx0, int _swap_idx1)
    {
        _score_info[ _score_info_num ].m_score = (int)(SCORE_NORMAL[ _count ] * m_score_rate);
        _score_info[ _score_info_num ].m_pos = (m_panel[ _idx - (_count - 1) * PANEL_NUM_W ].m_pos + m_panel[ _idx ].m_pos) * 0.5f;
        _score_info_num++;

        int ii = _idx - (_count - 1) * PANEL_NUM_W;
        for (int jj = _idx; jj >= ii; jj -= PANEL_NUM_W) {
            ExtractDeletePanel_Func(jj, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, 0, true, 0);
        }

        // 4個以上つながってたら特殊ボーナス
        if (_count >= 4) {
            // For 4+ the bonus goes to a random panel of the column run during cascades, or to a
            // swapped panel found while scanning upward.
            if (!DebugParam.PuzzleNoSpecial) {
                int rnd = 0;
                if (_swap_idx0 < 0) {
                    rnd = _idx - UnityEngine.Random.Range(0, _count) * PANEL_NUM_W;
                }
                else {
                    int rr = _idx - _count * PANEL_NUM_W;
                    for (rnd = _idx; rnd > rr; rnd -= PANEL_NUM_W) {
                        if (rnd == _swap_idx0 || rnd == _swap_idx1) {
                            break;
                        }
                    }
                }
                _is_bonus[ rnd ] = true;
            }
        }
    }

    /// <summary>
    /// Marks one panel and spreads special effects recursively. Panels that are already swapping,
    /// deleting or filling are left out.
    /// </summary>
    private void ExtractDeletePanel_Func(int _idx, ref int[] _delete_order, ref bool[] _is_bonus, ref bool[] _is_heal, ref bool[] _is_fnc_end, int _count, bool _bonus_enable, int _score)
    {
        // 機能パネルの消去（特殊パネルによる、敵パネルはここで首をしめる）
        if (m_panel[ _idx ].m_state != PNL_STATE.FREE) {
            return;
        }

        // The smallest order wins, so the nearest trigger sets the delay; FIX and MATERIAL panels
        // never get an order here.
        if (_delete_order[ _idx ] < 0 || _delete_order[ _idx ] > _count) {
            if (m_panel[ _idx ].m_fnc_type != FNC.FIX && m_panel[ _idx ].m_fnc_type != FNC.MATERIAL) {
                _delete_order[ _idx ] = _count;
            }
        }

        bool[] is_exist_next = new bool[4];
        is_exist_next[ 0 ] = IsExistNext(DIR.L, _idx);
        is_exist_next[ 1 ] = IsExistNext(DIR.R, _idx);
        is_exist_next[ 2 ] = IsExistNext(DIR.U, _idx);
        is_exist_next[ 3 ] = IsExistNext(DIR.D, _idx);

        // Each panel spreads its effect at most once per extraction, which also stops bombs and
        // crosses from recursing endlessly through each other.
        if (_is_fnc_end[ _idx ]) {
            return;
        }
        _is_fnc_end[ _idx ] = true;
        m_panel[ _idx ].m_score_on_del = _score;

        switch (m_panel[ _idx ].m_fnc_type) {
            // A bomb marks the 3×3 block around it at order + 1 with SCORE_BOMB.
            case FNC.BOMB:
                // 左
                if (is_exist_next[ 0 ]) {
                    ExtractDeletePanel_Func(_idx - 1, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, _count + 1, false, SCORE_BOMB);
                    if (is_exist_next[ 2 ]) {
                        ExtractDeletePanel_Func(_idx - PANEL_NUM_W - 1, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, _count + 1, false, SCORE_BOMB);
                    }
                    if (is_exist_next[ 3 ]) {
                        ExtractDeletePanel_Func(_idx + PANEL_NUM_W - 1, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, _count + 1, false, SCORE_BOMB);
                    }
                }
                // 右
                if (is_exist_next[ 1 ]) {
                    ExtractDeletePanel_Func(_idx + 1, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, _count + 1, false, SCORE_BOMB);
                    if (is_exist_next[ 2 ]) {
                        ExtractDeletePanel_Func(_idx - PANEL_NUM_W + 1, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, _count + 1, false, SCORE_BOMB);
                    }
                    if (is_exist_next[ 3 ]) {
                        ExtractDeletePanel_Func(_idx + PANEL_NUM_W + 1, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, _count + 1, false, SCORE_BOMB);
                    }
                }
                // 上
                if (is_exist_next[ 2 ]) {
                    ExtractDeletePanel_Func(_idx - PANEL_NUM_W, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, _count + 1, false, SCORE_BOMB);
                }
                // 下
                if (is_exist_next[ 3 ]) {
                    ExtractDeletePanel_Func(_idx + PANEL_NUM_W, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, _count + 1, false, SCORE_BOMB);
                }
                break;
            // A cross marks every other panel in its row and column, with order equal to the
            // distance. A cross in column 1 gives column 6 order 5, so that panel vanishes 0.5 s
            // later.
            case FNC.CROSS:
                // １マスずつ進む
                int x_pos = _idx % PANEL_NUM_W;
                int y_pos = _idx / PANEL_NUM_W;
                int pt = y_pos * PANEL_NUM_W;
                for (int i = 0; i < PANEL_NUM_W; i++, pt++) {
                    if (pt == _idx) { continue; }
                    ExtractDeletePanel_Func(pt, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, System.Math.Abs(x_pos - i), false, SCORE_CROSS);
                }
                pt = x_pos;
                for (int i = 0; i < PANEL_NUM_H; i++, pt += PANEL_NUM_W) {
                    if (pt == _idx) { continue; }
                    ExtractDeletePanel_Func(pt, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, System.Math.Abs(y_pos - i), false, SCORE_CROSS);
                }
                break;
        }

        // 周りの障害物を消す
        if (m_panel[ _idx ].m_fnc_type != FNC.BLOCK) {
            // Deleting any non-block panel also removes adjacent BLOCK panels one step later with
            // no score; blocks do not spread to other blocks.
            foreach (DIR dir in Enum.GetValues(typeof(DIR))) {
                if (dir == DIR.NONE) {
                    continue;
                }
                if (is_exist_next[(int)dir]) {
                    int next_idx = GetNextIndex(dir, _idx);
                    if (m_panel[ next_idx ].m_fnc_type == FNC.BLOCK) {
                        ExtractDeletePanel_Func(next_idx, ref _delete_order, ref _is_bonus, ref _is_heal, ref _is_fnc_end, _count + 1, false, 0);
                    }
                }

            }
        }
    }


    /// <summary>
    /// Starts each marked panel's delete after order × TIME_DELETE_RUG. Deleted materials are
    /// counted for the beam wait, and a held panel that is deleted is released.
    /// </summary>
    private void DeletePanel(int[] _delete_order, bool[] _is_bonus)
    {
        int cnt = 0;
        for (int ii = 0; ii < PANEL_NUM; ii++) {
            if (_delete_order[ ii ] < 0) {
                continue;
            }
            m_panel[ ii ].SetDelete(_delete_order[ ii ] * TIME_DELETE_RUG, _is_bonus[ ii ]);
            if (m_panel[ ii ].m_fnc_type == FNC.MATERIAL) {
                m_mtr_eff_num++;
            }
            if (m_slide_panel == ii) {
                m_slide_panel = -1;
            }
            cnt++;
        }
    }

    /// <summary>
    /// In each column, dst_idx walks every row upward while src_idx is the lowest slot still to
    /// fill. A surviving panel above a gap is copied down into src_idx, marked FILL, and its old
    /// slot blanked. Slots left at the top get new random normal panels above the board,
    /// transparent and FILL. If only row 6 was deleted, rows 0–5 shift down and row 0 gets one new
    /// panel at y 44.
    /// </summary>
    private void FillPanel()
    {
        int[] rand = new int[PANEL_NUM];
        byte rand_idx = 0;
        for (int i = 0; i < PANEL_NUM_W; i++) {
            int src_idx = i + PANEL_NUM_W * (PANEL_NUM_H - 1);
            int dst_idx = i + PANEL_NUM_W * (PANEL_NUM_H - 1);

            for (int j = PANEL_NUM_H - 1; j >= 0; j--) {
                if (m_panel[ dst_idx ].m_state != PNL_STATE.DELETED) {
                    // A survivor with no gap below it stays in place and keeps its state.
                    if (dst_idx != src_idx) {
                        PuzzlePanel.CopyInfo(m_panel[ src_idx ], m_panel[ dst_idx ]);
                        m_panel[ src_idx ].m_state = PNL_STATE.FILL;
                        m_panel[ dst_idx ].m_clr_type = -1;
                        m_panel[ dst_idx ].m_fnc_type = FNC.NORMAL;
                    }

                    src_idx -= PANEL_NUM_W;
                }
                dst_idx -= PANEL_NUM_W;
            }

            int cnt = 0;
            while (src_idx >= 0) {
                m_panel[ src_idx ].m_clr_type = System.Convert.ToSByte(System.Math.Floor(UnityEngine.Random.Range(0f, PANEL_CLR_NUM - 0.0001f)));
                m_panel[ src_idx ].m_fnc_type = FNC.NORMAL;
                m_panel[ src_idx ].m_state = PNL_STATE.FILL;
                m_panel[ src_idx ].m_pos = new Vector2((src_idx % PANEL_NUM_W) * PANEL_GAP_W + PANEL_OFS_W, (PANEL_NUM_H + cnt) * PANEL_GAP_H + PANEL_OFS_H);
                m_panel[ src_idx ].SetAtlas(ATLAS_NORMAL);
                m_panel[ src_idx ].ResetColor();
                m_panel[ src_idx ].SetAlpha(0.0f);

                // Indices of new panels are collected so that a cross or material can be placed
                // among them.
                rand[ rand_idx++ ] = src_idx;
                src_idx -= PANEL_NUM_W;
                cnt++;
            }
        }


        // 十字発生
        if (UnityEngine.Random.Range(0.0f, 100.0f) < CROSS_PANEL_GEN_RATE && !DebugParam.PuzzleNoSpecial) {
            // A cross is only placed on a newly generated panel.
            int cross_rand = rand[UnityEngine.Random.Range(0, rand_idx)];
            m_panel[ cross_rand ].m_fnc_type = FNC.CROSS;
        }

        // 素材素材
        {
            int mat_clr_num = MATERIAL_ICON_U.GetLength(0);
            int sum = 0;
            for (int ii = 0; ii < mat_clr_num; ii++) {
                sum += m_material_info[ ii ].m_stock;
            }

            // A material appears only while stock remains and fewer than MATERIAL_MAX are on the
            // board; it is then counted on the board and taken from stock.
            if (sum > 0 && m_mtr_cur_num < MATERIAL_MAX && UnityEngine.Random.Range(0.0f, 100.0f) < MATERIAL_PANEL_GEN_RATE) {
                int mtr_rand = rand[UnityEngine.Random.Range(0, rand_idx)];

                int type = SelectMaterialType();
                m_panel[ mtr_rand ].SetAsMaterial( m_atlas_item_mtr[ type ], m_material_info[ type ].GetIconPath() );
                SetMaterialStar(mtr_rand);
                m_material_info[ type ].m_stock--;
                m_mtr_cur_num++;
            }
        }
    }

    /// <summary>
    /// Chooses uniformly among types that still have stock, not weighted by stock. Stocks [0, 2, 1]
    /// give 2 candidates, so rnd 0 picks type 1 and rnd 1 picks type 2. Returns -1 when no stock
    /// remains.
    /// </summary>
    private int SelectMaterialType()
    {
        int mtr_type_num = MATERIAL_ICON_U.GetLength(0);
        int sum = 0;
        for (int ii = 0; ii < mtr_type_num; ii++) {
            sum += m_material_info[ ii ].m_stock;
        }

        if (sum <= 0) {
            return -1;
        }

        int rangesum = 0;
        for (int ii = 0; ii < m_mtr_type_num; ii++) {
            if (m_material_info[ ii ].m_stock > 0) { rangesum++; }
        }

        int rnd = UnityEngine.Random.RandomRange(0, rangesum);
        for (int ii = 0; ii < m_mtr_type_num; ii++) {
            if (m_material_info[ ii ].m_stock <= 0) { continue; }
            if (rnd == 0) {
                return ii;
            }
            rnd--;
        }
        return -1;
    }


    /// <summary>
    /// Index 13 is row 1, column 6, so R is false while L, U and D are true.
    /// </summary>
    private bool IsExistNext(DIR _dir, int _idx)
    {
        switch (_dir) {
            case DIR.L: return (_idx % PANEL_NUM_W) > 0;
            case DIR.R: return (_idx % PANEL_NUM_W) < (PANEL_NUM_W - 1);
            case DIR.U: return (_idx / PANEL_NUM_W) > 0;
            case DIR.D: return (_idx / PANEL_NUM_W) < (PANEL_NUM_H - 1);
        }
        return false;
    }

    /// <summary>
    /// No bounds check; callers pair it with IsExistNext.
    /// </summary>
    private int GetNextIndex(DIR _dir, int _idx)
    {
        switch (_dir) {
            case DIR.L: return _idx - 1;
            case DIR.R: return _idx + 1;
            case DIR.U: return _idx - PANEL_NUM_W;
            case DIR.D: return _idx + PANEL_NUM_W;
        }
        return -1;
    }

    /// <summary>
    /// Each panel refreshes only its own cache; visiting all of them makes the reverse update
    /// unnecessary.
    /// </summary>
    private void UpdateNextPanelInfoAll()
    {
        int idx = 0;
        for (int i = 0; i < PANEL_NUM_H; i++) {
            for (int ii = 0; ii < PANEL_NUM_W; ii++) {
                UpdateNextPanelInfo(idx, false);
                idx++;
            }
        }
    }

    /// <summary>
    /// m_next[dir] caches the neighbour's colour. With _reverse, this panel's colour is also
    /// written into the neighbour's opposite slot, so a single-panel update keeps both sides
    /// consistent.
    /// </summary>
    private void UpdateNextPanelInfo(int _idx, bool _reverse = true)
    {
        foreach (DIR dir in Enum.GetValues(typeof(DIR))) {
            if (dir == DIR.NONE) {
                continue;
            }

            if (IsExistNext(dir, _idx)) {
                int next_index = GetNextIndex(dir, _idx);
                m_panel[ _idx ].m_next[(int)dir] = m_panel[ next_index ].m_clr_type;
                if (_reverse) {
                    m_panel[ next_index ].m_next[(int)REVERSE_DIR[(int)dir]] = m_panel[ _idx ].m_clr_type;
                }
            }
        }
    }

    /// <summary>
    /// A hold starts only when no swap is running, nothing is held and the panel is FREE.
    /// </summary>
    public void OnTouchPanelEnter(int _idx)
    {
        if (!m_is_swap && m_slide_panel < 0 && m_panel[ _idx ].m_state == PNL_STATE.FREE) {
            m_slide_bgn_pos = InputTouch.GetTouchPos(0);
            m_slide_panel = _idx;
        }
    }

    /// <summary>
    /// Only the held panel can end the hold, and not while a swap is running.
    /// </summary>
    public void OnTouchPanelEnd(int _idx)
    {
        if (!m_is_swap && m_slide_panel == _idx) {
            m_slide_bgn_pos = Vector2.zero;
            m_slide_panel = -1;
        }
    }

    /// <summary>
    /// Measured from the hold's start position. Below the threshold on both axes it returns zero;
    /// otherwise the larger axis wins and a tie goes vertical. A drag of (20, -30) returns (0, -1),
    /// which Update_Free maps to D.
    /// </summary>
    private Vector2 GetFlick(float _threshold)
    {
        if (InputTouch.GetTouchCount() == 0) {
            return Vector2.zero;
        }

        Vector2 vec = InputTouch.GetTouchPos(0) - m_slide_bgn_pos;
        float flick_x = System.Math.Abs(vec.x);
        float flick_y = System.Math.Abs(vec.y);

        if (flick_x < _threshold && flick_y < _threshold) {
            return Vector2.zero;
        }

        if (flick_x > flick_y) {
            return (vec.x < 0.0f) ? -Vector2.right : Vector2.right;
        }
        return (vec.y < 0.0f) ? -Vector2.up : Vector2.up;
    }

    /// <summary>
    /// Placed at the panel's base position, under the object found by OBJ_NAME_TMP_EFFECT_B.
    /// </summary>
    public void CreateBonusEffect(int _idx)
    {
        GameObject eff_bomb_parent = GameObject.Find(OBJ_NAME_TMP_EFFECT_B);
        GameObject eff_bomb = Instantiate(PREFAB_EFFECT_BOMB) as GameObject;
        PuzzleEffectBomb item_bomb = eff_bomb.GetComponent<PuzzleEffectBomb>();
        item_bomb.Setup(m_panel[ _idx ].m_base_pos, eff_bomb_parent);
    }

    public void CreateCrossEffect(int _idx)
    {
        GameObject eff_cross_parent = GameObject.Find(OBJ_NAME_TMP_EFFECT_B);
        GameObject eff_cross = Instantiate(PREFAB_EFFECT_CROSS) as GameObject;
        PuzzleEffectCross item_cross = eff_cross.GetComponent<PuzzleEffectCross>();
        item_cross.Setup(m_panel[ _idx ].m_base_pos, eff_cross_parent);
    }

    /// <summary>
    /// The effect receives the panel's atlas and sprite.
    /// </summary>
    public void CreateMaterialEffect(int _idx)
    {
        GameObject eff_material_parent = GameObject.Find(OBJ_NAME_TMP_EFFECT_B);
        GameObject eff_material = Instantiate(PREFAB_EFFECT_MATERIAL) as GameObject;
        PuzzleEffectMaterial item_material = eff_material.GetComponent<PuzzleEffectMaterial>();
        item_material.Setup(_idx, m_panel[ _idx ].m_base_pos, m_panel[ _idx ].m_atlas, m_panel[ _idx ].m_sprite_name, eff_material_parent, this, OBJ_PANELS_M.transform.localPosition);

        // くるくる消す
        Animation anm = m_panel[ _idx ].GetComponentInChildren<Animation>();
        // The panel's rotating star (its Animation child) is hidden.
        if (anm) {
            anm.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each line's score is added in order.
    /// </summary>
    public void CreateScoreEffectAll(ref SCORE_INFO[] _score_info, int _score_info_num)
    {
        for (int ii = 0; ii < _score_info_num; ii++) {
            CreateScoreEffect(_score_info[ ii ]);
        }
    }

    /// <summary>
    /// Only adds the score; the gauges read m_score directly each frame.
    /// </summary>
    public void CreateScoreEffect(SCORE_INFO _score_info)
    {
        AddScore(_score_info.m_score);
    }


    /// <summary>
    /// Matches the sprite name against each type's icon path. A collection counts only while rest
    /// exceeds stock, i.e. for a unit that was actually placed, and only the first matching type is
    /// updated. The label shows quota minus rest: quota 2 with rest 1 shows "1", and rest 0 turns
    /// it dark.
    /// </summary>
    public void OnFallMaterial(int _idx, string _sprite_name)
    {

        int mtr_clr_num = MATERIAL_REST_NUM.GetLength(0);
        for (int ii = 0; ii < mtr_clr_num; ii++) {
            if (m_material_info[ ii ].GetIconPath() == _sprite_name && m_material_info[ ii ].m_rest > m_material_info[ ii ].m_stock) {
                m_material_info[ ii ].m_rest--;

                MATERIAL_REST_NUM[ ii ].text = (m_material_info[ ii ].m_base_num - m_material_info[ ii ].m_rest).ToString();
                if (m_material_info[ ii ].m_rest == 0) {
                    MATERIAL_REST_NUM[ ii ].TopColor = new Color(0.1098f, 0.0000f, 0.0000f);
                    MATERIAL_REST_NUM[ ii ].BottomColor = new Color(0.1098f, 0.0000f, 0.0000f);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Called when a material beam lands. The making gauge's target becomes 1 - remaining / 6, so 4
    /// remaining gives 0.333; that is set only when the gauge has a TweenScale. The final decrement
    /// lets Update_CheckEnd leave END_WAIT.
    /// </summary>
    public void OnMaterialBeamArrived()
    {
        PuzzleMakingBase making = OBJ_MAKING.GetComponentInChildren<PuzzleMakingBase>();
        if (making) {
            StartCoroutine(making.OnBeamArrived());
        }

        TweenScale tween = MAKING_ICON_PARENT.GetComponent<TweenScale>();
        if (tween) {
            tween.Play(true);
            tween.Reset();
            int sum = 0;
            for (int ii = 0; ii < m_mtr_type_num; ii++) {
                sum += m_material_info[ ii ].m_rest;
            }
            m_dst_making_gauge = 1.0f - sum / (float)MATERIAL_SUM;
        }

        Reserve_MakingAction(PuzzleMakingBase.MAKING_STATE.MATERIAL);
        m_mtr_eff_num--;
    }

    /// <summary>
    /// Uses the first inactive star in the pool; when all are active, no star is attached.
    /// </summary>
    public void SetMaterialStar(int _dst_idx)
    {
        for (int ii = 0; ii < m_mtr_type_num; ii++) {
            if (m_eff_material[ii].activeSelf == false) {
                m_eff_material[ii].transform.parent = m_panel[ _dst_idx ].transform;
                m_eff_material[ii].transform.localPosition = Vector3.zero;
                m_eff_material[ii].transform.localScale = Vector3.one;
                m_eff_material[ii].SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// Moves the source panel's Animation child (its star) onto the destination panel and activates
    /// it.
    /// </summary>
    public void SetMaterialStar(int _dst_idx, int _src_idx)
    {
        Animation rotate = m_panel[ _src_idx ].GetComponentInChildren<Animation>();
        if (rotate) {
            rotate.gameObject.transform.parent = m_panel[ _dst_idx ].transform;
            rotate.gameObject.transform.localPosition = Vector3.zero;
            rotate.gameObject.transform.localScale = Vector3.one;
            rotate.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Moves a widget between the main and front panel layers, and ParentHasChanged lets NGUI
    /// re-evaluate the widget's panel. Objects without a UIWidget are ignored.
    /// </summary>
    public void MoveHierarchy(GameObject _obj, bool _to_high)
    {
        UIWidget widget = _obj.GetComponent<UIWidget>();
        if (!widget) {
            return;
        }

        GameObject from_parent = null;
        GameObject to_parent = null;
        if (_to_high) {
            from_parent = OBJ_PANELS_M;
            to_parent = OBJ_PANELS_F;
        }
        else {
            from_parent = OBJ_PANELS_F;
            to_parent = OBJ_PANELS_M;
        }

        _obj.transform.parent = to_parent.transform;
        widget.ParentHasChanged();
    }

    public void Reserve_MakingAction(PuzzleMakingBase.MAKING_STATE _state)
    {
        PuzzleMakingBase making = OBJ_MAKING.GetComponentInChildren<PuzzleMakingBase>();
        if (making) {
            making.Reserve_Action(_state);
        }
    }

    /// <summary>
    /// Sets FREE directly, regardless of the current state.
    /// </summary>
    public void OnEndStartTelop()
    {
        m_state = PZL_STATE.FREE;
    }

    public void OnEndChangeTelop()
    {
    }

    public void AddScore(int _score)
    {
        m_score += _score;
        m_socre_time = TIME_SCORE_FILL;
    }

    /// <summary>
    /// Finds any PuzzleManager in the scene; returns None when there is none.
    /// </summary>
    public static MakeType GetNowPuzzleMakeType()
    {
        PuzzleManager puzzle = UnityEngine.Object.FindObjectOfType<PuzzleManager>();
        if (puzzle == null) {
            return MakeType.None;
        }

        return puzzle.PuzzleMakeType;
    }

    // ============================================================
    // ポーズ
    // ============================================================
    public IEnumerator PauseIn(System.Action _onend)
    {
        // Opens the pause window, waits for its open animation (play list 0), shows the buttons,
        // then calls _onend. Without a MenuCommonAnimation the buttons appear at once.
        OBJ_PAUSE.SetActive(true);
        MenuCommonAnimation anm = OBJ_PAUSE_WIN.GetComponent<MenuCommonAnimation>();
        if (anm ) {
            bool is_end = false;
            anm.PlayListIndex = 0;
            anm.OnCompeteFunc = delegate () {
                is_end = true;
            };
            anm.RunTween();

            while( is_end == false )
            {
                yield return null;
            }
        }
        OBJ_PAUSE_BTN.SetActive(true);

        if (_onend != null) {
            _onend();
        }
    }

    /// <summary>
    /// Hides the buttons and plays the close animation (play list 1). It then deactivates the pause
    /// object and calls _onend.
    /// </summary>
    public IEnumerator PauseOut(System.Action _onend)
    {
        yield return null;    // TweenにはたたいてからStartしたほうが見栄えがよい・・・
        OBJ_PAUSE_BTN.SetActive(false);
        MenuCommonAnimation anm = OBJ_PAUSE_WIN.GetComponent<MenuCommonAnimation>();
        if (anm) {
            bool is_end = false;
            anm.PlayListIndex = 1;
            anm.OnCompeteFunc = delegate () {
                is_end = true;
            };
            anm.RunTween();

            while (is_end == false) {
                yield return null;
            }
        }
        OBJ_PAUSE.SetActive(false);

        if (_onend != null) {
            _onend();
        }
    }

    public void OnPauseButton(GameObject _obj)
    {
        PauseExec(true);
    }

    /// <summary>
    /// Only enabling does anything: the state is saved and PAUSE set, the pause list and
    /// ControlMessage are hidden, and the window opens. Calls while already paused or after the end
    /// are ignored.
    /// </summary>
    public void PauseExec(bool _enable)
    {
        if (_enable && m_state != PZL_STATE.PAUSE && m_state != PZL_STATE.END_SUCCESS && m_state != PZL_STATE.END_FAIL) {
            OBJ_COVER.SetActive(true);

            if (m_state != PZL_STATE.END_SUCCESS && m_state != PZL_STATE.END_FAIL) {
                m_state_prev_pause = m_state;
                m_state = PZL_STATE.PAUSE;
                for (int ii = 0; ii < PAUSE_OBJ_LIST.Length; ii++) {
                    PAUSE_OBJ_LIST[ ii ].SetActive(false);
                }
                ControlMessage.Instance.gameObject.SetActive(false);
            }

            StartCoroutine(PauseIn(null));
        }
    }

    /// <summary>
    /// The saved state is restored only if the state is still PAUSE when the close animation ends.
    /// </summary>
    public void OnButtonPause_Continue(GameObject _obj)
    {
        StartCoroutine(PauseOut(delegate () {
            OBJ_COVER.SetActive(false);
            OBJ_PAUSE.SetActive(false);

            if (m_state == PZL_STATE.PAUSE) {
                m_state = m_state_prev_pause;
                for (int ii = 0; ii < PAUSE_OBJ_LIST.Length; ii++) {
                    PAUSE_OBJ_LIST[ ii ].SetActive(true);
                }
                ControlMessage.Instance.gameObject.SetActive(true);
            }
        }));
    }

    public void OnButtonPause_End(GameObject _obj)
    {
        StartCoroutine(ConfirmEnd());
    }

    /// <summary>
    /// Closes the pause window, then waits until the YesNoWindow resource is loaded; there is no
    /// load call here. It asks with the mode's text: yes ends with Cancel, and no reopens the pause
    /// window with the state still PAUSE.
    /// </summary>
    private IEnumerator ConfirmEnd()
    {
        yield return StartCoroutine(PauseOut(null));

        while (!MenuResourceManager.IsLoadedResource("YesNoWindow")) {
            yield return null;
        }

        GameObject yn_obj = MenuResourceManager.CreateGameObject("YesNoWindow");
        MenuYesNoWindow yn_window = yn_obj.GetComponent<MenuYesNoWindow>();
        if (!yn_window) {
            yield break;
        }

        yn_window.ResetParam();
        yn_window.Window.transform.localPosition = new Vector3(320, -588, 0.0f);
        string text_id = (this.CreateMode == MenuMake.MakeSubMenu.Make) ? "make_pzl_confirm_end_production" : "make_pzl_confirm_end_composition";
        yn_window.WinText.text = GameDataManager.SearchSystemTextString(text_id);
        yn_window.IsUseBackDark = false;

        yield return StartCoroutine(yn_window.ShowWindow());

        if (yn_window.Result) {
            EndMakePuzzle(Result.Cancel);
        }
        else {
            yield return StartCoroutine(PauseIn(null));
        }

        Destroy(yn_obj);
    }

    private IEnumerator SendSuccess(
            Net.ProductionStoredAction.Roulette _roulette,
            System.Action<bool, object> _on_end)
    {
        // Runs the make or composition success request and waits for it. It then posts the retry
        // count whether or not the request succeeded, and reports the result with the raw
        // response.
        bool is_end = false;
        bool ret = false;
        object response = null;

        if (this.CreateMode == MenuMake.MakeSubMenu.Make) {
            StartCoroutine(SendMakeSuccess(this.RecipeID, m_use_info, m_mtr_type_num, (Net.ProductionStoredAction.PuzzleResult)m_success_rank, _roulette,
                delegate (bool _ret, Net.ProductionStoredAction.ResponseParam_product _res) {
                    ret = _ret;
                    response = _res;
                    is_end = true;
                }));
        }
        else {
            StartCoroutine(SendCompoSuccess(
                m_use_info[0].m_equip_data.SrvID.Value,
                m_use_info[1].m_equip_data.SrvID.Value,
                (Net.ProductionStoredAction.PuzzleResult)m_success_rank, _roulette,
                delegate (bool _ret, Net.ProductionStoredAction.ResponseParam_composit _res) {
                    ret = _ret;
                    response = _res;
                    is_end = true;
                }));
        }

        while (!is_end) {
            yield return null;
        }

        // リトライ回数の送信  ----------------------------------------------
        if (m_retry_num > 0) {
            Net.ActionTask task = new Net.ActionTask();
            for (int i = 0; i < m_retry_num; i++) {
                Net.ProductionStoredAction.RequestParam_puzzle_retry req = new Net.ProductionStoredAction.RequestParam_puzzle_retry();
                task.Add(ActionApi.ProductionStored_puzzle_retry(req));
            }

            int task_id = NetTask.Regist(task, new NetTask.GameDataType[] { NetTask.GameDataType.CardStatus });
            while (!NetTask.IsDone(task_id)) {
                yield return null;
            }
        }

        if (_on_end != null) {
            _on_end(ret, response);
        }
    }

    private IEnumerator SendFail(System.Action<bool, Net.ProductionStoredAction.ProductionJob> _on_end)
    {
        // Runs the make or composition failure request, waits, and reports the result with the
        // production job.
        bool is_end = false;
        bool ret = false;
        Net.ProductionStoredAction.ProductionJob exp = new Net.ProductionStoredAction.ProductionJob();

        if (this.CreateMode == MenuMake.MakeSubMenu.Make) {
            StartCoroutine(SendMakeFail(this.RecipeID, m_use_info, m_mtr_type_num,
                delegate (bool _ret, Net.ProductionStoredAction.ProductionJob _exp) {
                    ret = _ret;
                    exp = _exp;
                    is_end = true;
                }));
        }
        else {
            bool is_marge = (this.CreateMode == MenuMake.MakeSubMenu.Marge);
            StartCoroutine(SendCompoFail(m_use_info[0].m_equip_data.SrvID.Value, is_marge,
                delegate (bool _ret, Net.ProductionStoredAction.ProductionJob _exp) {
                    ret = _ret;
                    exp = _exp;
                    is_end = true;
                }));
        }

        while (!is_end) {
            yield return null;
        }

        if (_on_end != null) {
            _on_end(ret, exp);
        }
    }

    private IEnumerator ReceiveRoulette(System.Action<bool, Net.ProductionStoredAction.RouletteInfo> _on_end)
    {
        // Requests roulette info by target item for Make and by base equipment server id
        // otherwise.
        bool is_end = false;
        bool ret = false;
        Net.ProductionStoredAction.RouletteInfo roulette_info = new Net.ProductionStoredAction.RouletteInfo();

        if (this.CreateMode == MenuMake.MakeSubMenu.Make) {
            StartCoroutine(ReceiveMakeRoulette((int)m_target_info.m_item_id,
                delegate (bool _ret, Net.ProductionStoredAction.RouletteInfo _roulette_info) {
                    ret = _ret;
                    roulette_info = _roulette_info;
                    is_end = true;
                }));
        }
        else {
            StartCoroutine(ReceiveCompoRoulette(m_use_info[0].m_equip_data.SrvID.Value,
                delegate (bool _ret, Net.ProductionStoredAction.RouletteInfo _roulette_info) {
                    ret = _ret;
                    roulette_info = _roulette_info;
                    is_end = true;
                }));
        }

        while (!is_end) {
            yield return null;
        }

        if (_on_end != null) {
            _on_end(ret, roulette_info);
        }
    }


    /// <summary>
    /// Builds a composition request from both equipment server ids, the rank and the roulette
    /// choice. It registers the request, polls until it is done, then parses and unregisters it,
    /// shows a retry message on failure, and reports is_ok with the response.
    /// </summary>
    public static IEnumerator SendCompoSuccess(
            string _base_srv_id, string _add_srv_id,
            Net.ProductionStoredAction.PuzzleResult _result,
            Net.ProductionStoredAction.Roulette _roulette,
            System.Action<bool, Net.ProductionStoredAction.ResponseParam_composit> _on_end)
    {
        Net.ProductionStoredAction.RequestParam_composit req = new Net.ProductionStoredAction.RequestParam_composit();
        Net.ProductionStoredAction.CompositInfo info = new Net.ProductionStoredAction.CompositInfo();
        info.base_equip_id = _base_srv_id;
        info.add_equip_id = _add_srv_id;
        info.result = _result;
        info.roulette_selection = _roulette;
        req.info = info;

        int task_id = NetTask.Regist(ActionApi.ProductionStored_composit(req), new NetTask.GameDataType[] { NetTask.GameDataType.CardStatus });
        while (!NetTask.IsDone(task_id)) {
            yield return null;
        }

        Net.ProductionStoredAction.ResponseParam_composit res = ActionApi.ProductionStored_compositResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);
        if (!res.is_ok) {
            NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
        }

        if (_on_end != null) {
            _on_end(res.is_ok, res);
        }
    }

    /// <summary>
    /// remain_powder is true for merge; the callback gets is_ok and the production job.
    /// </summary>
    private static IEnumerator SendCompoFail(
            string _base_srv_id, bool _is_marge,
            System.Action<bool, Net.ProductionStoredAction.ProductionJob> _on_end)
    {
        Net.ProductionStoredAction.RequestParam_composit_fail req = new Net.ProductionStoredAction.RequestParam_composit_fail();
        req.base_server_id = _base_srv_id;
        req.remain_powder = _is_marge;

        int task_id = NetTask.Regist(ActionApi.ProductionStored_composit_fail(req));
        while (!NetTask.IsDone(task_id)) {
            yield return null;
        }

        Net.ProductionStoredAction.ResponseParam_composit_fail res = ActionApi.ProductionStored_composit_failResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);
        if (!res.is_ok) {
            NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
        }

        if (_on_end != null) {
            _on_end(res.is_ok, res.production_job);
        }
    }

    /// <summary>
    /// Requests the roulette for a base equipment's server id, following the same register, poll,
    /// parse and unregister pattern.
    /// </summary>
    private static IEnumerator ReceiveCompoRoulette(string _base_srv_id, System.Action<bool, Net.ProductionStoredAction.RouletteInfo> _on_end)
    {
        Net.ProductionStoredAction.RequestParam_composit_roulette req = new Net.ProductionStoredAction.RequestParam_composit_roulette();
        req.server_id = _base_srv_id;

        int task_id = NetTask.Regist(ActionApi.ProductionStored_composit_roulette(req));
        while (!NetTask.IsDone(task_id)) {
            yield return null;
        }

        Net.ProductionStoredAction.ResponseParam_composit_roulette res = ActionApi.ProductionStored_composit_rouletteResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);
        if (!res.is_ok) {
            NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
        }

        if (_on_end != null) {
            _on_end(res.is_ok, res.roulette_info);
        }
    }

    /// <summary>
    /// Builds a product request from the recipe, rank, roulette choice and the materials from
    /// __CreateMaterialInfo, then follows the same request pattern.
    /// </summary>
    public static IEnumerator SendMakeSuccess(
            int _recipe_cd,
            MenuMake.UseItemInfo[] _use_item_info, int _use_type_num,
            Net.ProductionStoredAction.PuzzleResult _result,
            Net.ProductionStoredAction.Roulette _roulette,
            System.Action<bool, Net.ProductionStoredAction.ResponseParam_product> _on_end)
    {
        Net.ProductionStoredAction.RequestParam_product req = new Net.ProductionStoredAction.RequestParam_product();
        Net.ProductionStoredAction.ProductInfo info = new Net.ProductionStoredAction.ProductInfo();
        info.result = _result;
        info.roulette_selection = _roulette;
        info.recipe_cd = _recipe_cd;
        info.materials = __CreateMaterialInfo(_use_item_info, _use_type_num);
        req.info = info;

        int task_id = NetTask.Regist(ActionApi.ProductionStored_product(req), new NetTask.GameDataType[] { NetTask.GameDataType.CardStatus });
        while (!NetTask.IsDone(task_id)) {
            yield return null;
        }

        Net.ProductionStoredAction.ResponseParam_product res = ActionApi.ProductionStored_productResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);
        if (!res.is_ok) {
            NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
        }

        if (_on_end != null) {
            _on_end(res.is_ok, res);
        }
    }

    /// <summary>
    /// Sends the recipe and materials as a failed product; the callback gets is_ok and the
    /// production job.
    /// </summary>
    public static IEnumerator SendMakeFail(int _recipe_cd, MenuMake.UseItemInfo[] _use_item_info, int _use_type_num,
            System.Action<bool, Net.ProductionStoredAction.ProductionJob> _on_end)
    {
        Net.ProductionStoredAction.RequestParam_product_fail req = new Net.ProductionStoredAction.RequestParam_product_fail();
        Net.ProductionStoredAction.MaterialInfo mtr = __CreateMaterialInfo(_use_item_info, _use_type_num);
        req.recipe_cd = _recipe_cd;
        req.materials = mtr;

        int task_id = NetTask.Regist(ActionApi.ProductionStored_product_fail(req));
        while (!NetTask.IsDone(task_id)) {
            yield return null;
        }

        Net.ProductionStoredAction.ResponseParam_product_fail res = ActionApi.ProductionStored_product_failResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);
        if (!res.is_ok) {
            NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
        }

        if (_on_end != null) {
            _on_end(res.is_ok, res.production_job);
        }
    }

    /// <summary>
    /// _base_cd is sent as the roulette's item id; this class passes the target item id.
    /// </summary>
    public static IEnumerator ReceiveMakeRoulette(int _base_cd,
            System.Action<bool, Net.ProductionStoredAction.RouletteInfo> _on_end)
    {
        Net.ProductionStoredAction.RequestParam_product_roulette req = new Net.ProductionStoredAction.RequestParam_product_roulette();
        req.item_id = _base_cd;

        int task_id = NetTask.Regist(ActionApi.ProductionStored_product_roulette(req));
        while (!NetTask.IsDone(task_id)) {
            yield return null;
        }

        Net.ProductionStoredAction.ResponseParam_product_roulette res = ActionApi.ProductionStored_product_rouletteResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);
        if (!res.is_ok) {
            NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
        }

        if (_on_end != null) {
            _on_end(res.is_ok, res.roulette_info);
        }
    }

    /// <summary>
    /// Posts a single retry request and reports is_ok.
    /// </summary>
    private static IEnumerator SendRetry(System.Action<bool> _on_end)
    {
        Net.ProductionStoredAction.RequestParam_puzzle_retry req = new Net.ProductionStoredAction.RequestParam_puzzle_retry();

        int task_id = NetTask.Regist(ActionApi.ProductionStored_puzzle_retry(req), new NetTask.GameDataType[] { NetTask.GameDataType.CardStatus });
        while (!NetTask.IsDone(task_id)) {
            yield return null;
        }

        Net.ProductionStoredAction.ResponseParam_puzzle_retry res = ActionApi.ProductionStored_puzzle_retryResponse(NetTask.GetResult(task_id));
        NetTask.Unregist(task_id);
        if (!res.is_ok) {
            NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
        }

        if (_on_end != null) {
            _on_end(res.is_ok);
        }
    }

    /// <summary>
    /// Increments the local product count for the recipe and converts all product info. That
    /// overwrites the server's ProductInfo section; the result is only reported through the
    /// optional callback, with no error message.
    /// </summary>
    public static IEnumerator SendClientContextProductInfo(int _recipe_id, System.Action<bool> _on_end = null)
    {
        // 内部に数カウント
        PlayDataManager.PlayerData.AddProductMakeNum(_recipe_id);

        Net.ApiCommonData.ProductInfo[] product_inf = null;
        GnUtil.ConvClientContextProductInfo(ref product_inf);


        Net.ClientContextStoredAction.RequestParam_update_client_context req_client = new Net.ClientContextStoredAction.RequestParam_update_client_context();
        req_client.overwrite_flag = ApiCommonData.ClientContextDataType.ProductInfo;
        req_client.client_context_data.product_inf = product_inf;

        int client_task_id = NetTask.Regist(ActionApi.ClientContextStored_update_client_context(req_client));
        while (!NetTask.IsDone(client_task_id)) {
            yield return null;
        }

        Net.ClientContextStoredAction.ResponseParam_update_client_context client_res = ActionApi.ClientContextStored_update_client_contextResponse(NetTask.GetResult(client_task_id));
        NetTask.Unregist(client_task_id);

        if (_on_end != null) {
            _on_end(client_res.is_ok);
        }
    }

    /// <summary>
    /// Increments the local composition count and overwrites the server's CompositNum section with
    /// it.
    /// </summary>
    public static IEnumerator SendClientContextCompositNum(System.Action<bool> _on_end = null)
    {
        // 内部にカウント
        PlayDataManager.PlayerData.AddCompoMakeNum();

        Net.ClientContextStoredAction.RequestParam_update_client_context req_client = new Net.ClientContextStoredAction.RequestParam_update_client_context();
        req_client.overwrite_flag = ApiCommonData.ClientContextDataType.CompositNum;
        req_client.client_context_data.composit_num = PlayDataManager.PlayerData.GetCompoMakeNum();

        int client_task_id = NetTask.Regist(ActionApi.ClientContextStored_update_client_context(req_client));
        while (!NetTask.IsDone(client_task_id)) {
            yield return null;
        }

        Net.ClientContextStoredAction.ResponseParam_update_client_context client_res = ActionApi.ClientContextStored_update_client_contextResponse(NetTask.GetResult(client_task_id));
        NetTask.Unregist(client_task_id);

        if (_on_end != null) {
            _on_end(client_res.is_ok);
        }
    }

    /// <summary>
    /// Two passes: the first counts entries so the arrays fit exactly, and the second fills them.
    /// Entries without equipment add one consumption per grade with a count above 0, and a kind
    /// with no entries stays null.
    /// </summary>
    private static Net.ProductionStoredAction.MaterialInfo __CreateMaterialInfo(MenuMake.UseItemInfo[] _use_item_info, int _use_type_num)
    {
        Net.ProductionStoredAction.MaterialInfo material_info = new Net.ProductionStoredAction.MaterialInfo();
        int equipment_num = 0;
        int consumption_num = 0;
        for (int ii = 0; ii < _use_type_num; ii++) {
            if (_use_item_info[ii].m_equip_data == null) {
                for (int jj = 0; jj < MATERIAL_MAX; jj++) {
                    if (_use_item_info[ ii ].m_material_use_num[ jj ] > 0) {
                        consumption_num++;
                    }
                }
            }
            else {
                equipment_num++;
            }
        }

        Net.ApiCommonData.ItemEquip[] equipment = (equipment_num == 0) ? null : new Net.ApiCommonData.ItemEquip[equipment_num];
        Net.ApiCommonData.ItemConsume[] consumption = (consumption_num == 0) ? null : new Net.ApiCommonData.ItemConsume[consumption_num];

        equipment_num = 0;
        consumption_num = 0;
        for (int ii = 0; ii < _use_type_num; ii++) {
            if (_use_item_info[ii].m_equip_data == null) {
                for (int jj = 0; jj < MATERIAL_MAX; jj++) {
                    if (_use_item_info[ ii ].m_material_use_num[ jj ] > 0) {
                        // The code is the id with its last digit replaced by the grade: id 100052
                        // with counts [2, 0, 1] gives (100051, 2) and (100053, 1).
                        int temp_item_cd = (int)_use_item_info[ ii ].m_item_id / 10 * 10 + (jj + 1);
                        int temp_item_num = _use_item_info[ ii ].m_material_use_num[ jj ];
                        consumption[ consumption_num++ ] = new Net.ApiCommonData.ItemConsume(temp_item_cd, temp_item_num);
                    }
                }
            }
            else {
                equipment[ equipment_num++ ] = new Net.ApiCommonData.ItemEquip((int)_use_item_info[ ii ].m_item_id, _use_item_info[ ii ].m_equip_data.SrvID.Value, (int)_use_item_info[ ii ].m_equip_data.item_lv, 0);
            }
        }
        material_info.equipment = equipment;
        material_info.consumption = consumption;

        return material_info;
    }
}
