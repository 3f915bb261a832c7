/*
 * Drives first-time guidance in the menus through one instance kept in sm_this: arrow prompts that
 * follow whichever menu screen is open, and one-shot tutorial message windows gated by global bit
 * flags. The static entry points forward to that instance. Arrow and text sequences started here
 * run as iterators on the instance's Coroutiner, which Update steps once per frame. ShowTutorial
 * picks one arrow routine per CMD_TYPE, and m_is_playing lets only one arrow sequence run at a
 * time. ShowTutorialText marks the message as seen, may show the tutorial button window, then
 * shows message pages from sub-id 0 until a page comes back empty, with a menu layer raised and UI
 * control disabled meanwhile; HideTutorialText and AbortTutorialText end it early.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// チュートリアル通知制御クラス.
/// </summary>
public class MenuTutorial : MonoBehaviour
{
	#region CONSTANT CONTROL INFORMATION

	/// <summary>
	/// コマンド種類.
	/// </summary>
	public enum CMD_TYPE
	{
		/// <summary>
		/// クエスト一覧矢印表示.
		/// </summary>
		QUEST_LIST_00,

		/// <summary>
		/// 装備矢印表示.
		/// </summary>
		CHANGE_EQUIP_00,

		/// <summary>
		/// 街を出る矢印表示.
		/// </summary>
		OUT_TOWN_00,

		/// <summary>
		/// ルーン装備矢印表示.
		/// </summary>
		SET_RUNE_00,
	}

	/// <summary>
	/// メッセージタイプ.
	/// </summary>
	public enum MESSAGE_TYPE
	{
		/// <summary>
		/// NONE is rejected before any flag is touched. Every other value becomes a zero-padded
		/// four-digit suffix of its text key and flag name, so TOWN_SCENE gives tutorial_msg_0001
		/// and tutrial_msg_0001. The values skip 16 and 22, so the numbers, not the declaration
		/// order, tie each entry to its data.
		/// </summary>
		NONE = 0,
		TOWN_SCENE = 1,				// 街シーン
		DGN_ROOT_SELECT = 2,		// ダンジョン経路選択シーン
		FIELD_SCENE = 3,			// 探索シーン
		BTL_COMBO_MEDAL = 4,		// 戦闘　コンボメダル
		BTL_DROP_FEVER = 5,			// ドロップ フィーバー
		MENU_MYCHARA = 6,			// メニュー キャラステータス画面
		MENU_RUNE = 7,				// メニュー ルーンリスト画面
		MENU_SKILL_RUNE = 8,		// メニュー スキルルーン装備画面
		EQUIP_ACCESORY = 9,			// メニュー 装備ルーン着脱画面
		MENU_BAG = 10,				// メニュー 所持品バッグ画面
		MENU_MAKE = 11,				// メニュー 錬金画面
		MENU_COMP = 12,				// メニュー 合成画面
		MENU_MERGE = 13,			// メニュー レンズ・メルジーネ合成画面
		RECIPE_CARD = 14,			// レシピカード獲得
		PICKING = 15,				// ピッキング
		BTL_SKILL_MEDAL = 17,		// 戦闘　スキルメダル
		DICE_TBOX_SELECT = 18,		// ダイス 出目選択
		SRARE_RARE_SELECT = 19,		// S・レア選択
		DICE_2_UPWARD = 20,			// ダイス 2出目上昇
		RUNE_GETTABLE = 21,			// 獲得可能ルーン ふせん
		RUNE_GET = 23,				// ルーン獲得枠
		TURTLE = 24,				// 亀テレポ封鎖解除
		GRAPHIC = 25,			    // S・レアグラフィック分かりづらい解除

		BAR_IN					= 26,	// バー入場時
		BAR_MASTER_SELECT		= 27,	// ファミリアマスター選択画面

		STAMINA					= 28,	// STAMINA制登場
		HONOR					= 29,	// 名誉機能解放
		FRIEND					= 30,	// フレンド機能解放
		FIRLY_SHOP				= 31,	// ファーリーショップ解放
		ITEM_BANK				= 32,	// ロイヤルバンク解放
		JOB_CHANGE				= 33,	// 職業変更解放
		ROYAL_ROOM				= 34,	// ロイヤルルーム解放
		FIRST_REVIVE_PRI        = 35,   // 最初の気絶メンバーがプリの場合

		APPEAR_GRABOSS			= 36,   // グランボス出現
		GRABOSS_PREPARE			= 37,   // グランボス準備画面
		GRABOSS_PRE_MEMBER		= 38,   // グランボス出発前メンバー編成
		GRABOSS_POST_MEMBER		= 39,   // グランボス出発後メンバー編成
		GRABOSS_PRE_DECK        = 40,   // グランボスルーン編成
		GRABOSS_POST_DECK       = 41,   // グランボス出発後ルーン編成
		GET_GRABOSS_TICKET      = 42,   // グランボスチケット獲得
		DAIMASEKI               = 43,   // ダイマサイク
		FIRST_REVIVE_JIBANYAN   = 44,
		ACHIEVE                 = 45,

		// アリーナ ランキングプル通知
		RANKINGPULL_BASE        = 1000,
		RANKINGPULL_ITEM        = 1001,
		RANKINGPULL_MONSTER     = 1002,

		// ジバニャンLv上限35通知
		LV_CAP_35_SOLDIER       = 9001,   // 戦士ジョブを進化させようとしたとき
		LV_CAP_35_MAGE          = 9002,   // 魔法使いジョブを進化させようとしたとき
		LV_CAP_35_THIEF         = 9003,   // 盗賊ジョブを進化させようとしたとき
		LV_CAP_35_BARD          = 9004,   // 踊り子ジョブを進化させようとしたとき
	}

	// 表示位置.

	/// <summary>
	/// 装備ボタンアロー表示位置オフセット.
	/// </summary>
	public static readonly Vector3 BAG_BUTTON_ARROW_OFFSET = new Vector3( 0.0f, -20.0f, 0.0f );

	[System.NonSerialized]
	public static readonly int STAMINA_POINT = 1099;

	#endregion

	#region INSTANCE SECIFIC

	/// <summary>
	/// Static entry points reach the instance through this field. IsPlaying, Intialize and
	/// ShowTutorial return quietly when it is null; the other members that use it need an instance
	/// to exist first.
	/// </summary>
	static protected MenuTutorial sm_this = null;

	/// <summary>
	/// Static rather than per instance. It is true between IncLayer in ShowTutorialText_Coroutine
	/// and the matching DecLayer, so the abort callback in ShowTutorialText pops the layer only
	/// when the coroutine pushed it and has not popped it yet.
	/// </summary>
	static private bool m_added_layer = false;

	/// <summary>
	/// チュートリアル通知一括表示モード.
	/// </summary>
	static public bool IsShowTutorialFast => sm_this.m_is_show_tutorial_fast;

	/// <summary>
	/// 再生状態確認.
	/// </summary>
	/// <returns>チュートリアル通知が処理中か.</returns>
	static public bool IsPlaying()
	{
		return (sm_this != null) ? sm_this.__IsPlaying() : false;
	}

	/// <summary>
	/// 再生状態確認.
	/// </summary>
	/// <returns>チュートリアル通知が処理中か.</returns>
	private bool __IsPlaying()
	{
		return m_is_playing;
	}

	#endregion

	#region MEMBER VARIABLE

	/// <summary>
	/// True while an arrow task runs. Both the task's OnComplete handler and the callback passed to
	/// Coroutiner.Start clear it.
	/// </summary>
	private bool						m_is_playing;			// 再生処理中か.

	private MenuTutorialButton			m_tutorial_button;

	/// <summary>
	/// Holds both arrow tasks and tutorial text sequences. It advances only when Update calls
	/// MoveNext, one step per frame.
	/// </summary>
	private Coroutiner	m_coroutiner = new Coroutiner();

	/// <summary>
	/// Set while a text sequence runs, and raised early by ShowTutorialText for a message that will
	/// be shown. IsShowingTutorialText counts it as showing even between windows.
	/// </summary>
	private bool						m_is_show_tutorial_fast;	// フラグが立っているがチュートリアルを表示しない

	/// <summary>
	/// True from the start of the button setup until the sequence ends, so it also covers the
	/// loading and delay frames when neither the button nor a window is visible.
	/// </summary>
	private bool						m_is_waiting_tutorial_button_window; // チュートリアルボタンウィンドウ表示待ち
	#endregion

	#region UNITY MONOBEHABIOUR METHODS

	/// <summary>
	/// Awake.
	/// </summary>
	void Awake()
	{
		// A second instance removes only its own MenuTutorial component, not its GameObject, and
		// the first instance stays in use.
		if( sm_this != null )
		{
			// 必ず１つ存在しないといけない.
			Destroy( this );
			return;
		}
		sm_this = this;
	}

	/// <summary>
	/// Update.
	/// </summary>
	void Update()
	{
		// Every coroutine started on m_coroutiner progresses only through this call.
		m_coroutiner.MoveNext();
	}

	#endregion

	#region PUBLIC METHODS

	/// <summary>
	/// 初期化.
	/// </summary>
	static public void Intialize()
	{
		if( sm_this != null )
		{
			sm_this.__Initialize();
		}
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	private void __Initialize()
	{
		// チュートリアル通知.
		HideTutorialText();
		// HideTutorialText closes the current window and tells a visible button window to finish
		// on its own coroutiner. AbortTutorialText then drops every coroutine on this instance's
		// coroutiner, arrow and text alike.
		AbortTutorialText();

		// Reset directly so the next ShowTutorial call is accepted after the abort.
		m_is_playing = false;
	}

	/// <summary>
	/// 矢印表示.
	/// </summary>
	static public void ShowTutorial(CMD_TYPE _type, params object[] _params)
	{
		if( sm_this == null )
		{
			return;
		}
		sm_this.__ShowTurtorial(_type, _params);
	}
		
	/// <summary>
	/// 矢印表示.
	/// </summary>
	private void __ShowTurtorial(CMD_TYPE _type, object[] _params)
	{
		// A request made while an arrow sequence runs is dropped, not queued.
		if (m_is_playing)
		{
			return;
		}

		IEnumerator cr = null;
		// An unmatched type leaves cr null, so nothing starts and m_is_playing stays false.
		switch (_type)
		{
		case CMD_TYPE.QUEST_LIST_00:
			cr = ShowArrowQuestList00(_params);
			break;
		case CMD_TYPE.CHANGE_EQUIP_00:
			cr = ShowArrowEquipChange00(_params);
			break;
		case CMD_TYPE.OUT_TOWN_00:
			cr = ShowArrowOutTown00(_params);
			break;
		case CMD_TYPE.SET_RUNE_00:
			cr = ShowArrowSetRune00(_params);
			break;
		default:
			break;
		}

		if (cr != null)
		{
			// Set before the task starts, so any ShowTutorial call made while it runs is rejected.
			m_is_playing = true;
			CoroutineTask task = new CoroutineTask( cr );
			task.OnComplete( x => m_is_playing = false );
			m_coroutiner.Start( task, () => m_is_playing = false );
		}
	}

	/// <summary>
	/// クエスト一覧ボタン表示を促す矢印表示.
	/// </summary>
	/// <param name="_params">The _params.</param>
	private IEnumerator ShowArrowQuestList00(object[] _params)
	{
		// Found by scene search, unlike the MenuTalk.Instance used by the other routines. If none
		// exists the routine ends at once and no arrow is shown.
		MenuTalk menu_talk = FindObjectOfType(typeof(MenuTalk)) as MenuTalk;
		if (menu_talk == null)
		{
			yield break;
		}

		Vector2 pps_btn_pos = new Vector2(322.0f, -1000.0f);
		Vector2 qst_btn_pos = new Vector2(192.0f, -908.0f + 0.0f);

		// pre_phase starts at -1, so the first pass always differs from now_phase and shows the
		// arrow for the starting phase.
		int now_phase = 0;
		int pre_phase = -1;

		while (true)
		{
			// PPSが表示されている場合.
			if (menu_talk.gameObject.activeInHierarchy)
			{
				// The phase is chosen each frame by precedence: an active MenuTalk gives 0,
				// otherwise an existing MenuPurpose gives 1, otherwise 2.
				now_phase = 0;
			}
			// メニューが表示されている場合.
			else if (FindObjectOfType(typeof(MenuPurpose)) as MenuPurpose != null)
			{
				now_phase = 1;
			}
			// クエストリストが表示されている場合.
			else
			{
				now_phase = 2;
			}

			// This check runs every frame, not only on a phase change. Phase 2 can begin before a
			// MenuQuestList exists and stay 2 after one appears, so a change-only check would miss
			// it.
			if (now_phase == 2 && FindObjectOfType(typeof(MenuQuestList)) as MenuQuestList != null)
			{
				break;
			}

			if (now_phase != pre_phase)
			{
				if (now_phase == 0)
				{
					MenuCommonUI.ShowTutorialArrow(MenuCommonUI.Direction.Down, pps_btn_pos);
				}
				else if (now_phase == 1)
				{
					MenuCommonUI.ShowTutorialArrow(MenuCommonUI.Direction.Down, qst_btn_pos);
				}
				else if (now_phase == 2)
				{
					if (FindObjectOfType(typeof(MenuQuestList)) as MenuQuestList != null)
					{
						break;
					}
					else
					{
						// Phase 2 with no quest list yet hides the arrow and keeps polling.
						MenuCommonUI.HideTutorialArrow(0.0f);
					}
				}
			}

			pre_phase = now_phase;

			yield return null;
		}

		// Reached only through a break, that is, once a MenuQuestList was found.
		MenuCommonUI.HideTutorialArrow(0.0f);
	}

	/// <summary>
	/// 装備編集ボタン表示を促す矢印表示.
	/// </summary>
	/// <param name="_params">The _params.</param>
	private IEnumerator ShowArrowEquipChange00(object[] _params)
	{
		MenuTalk menu_talk = MenuTalk.Instance;
		if (menu_talk == null)
		{
			yield break;
		}

		MenuBug bag = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (bag == null)
		{
			yield break;
		}

		// The target is the bag's MyChara local position plus BAG_BUTTON_ARROW_OFFSET, keeping
		// only x and y. For example, a button at (100, -900) gives (100, -920).
		Vector2 equ_btn_pos = bag.MyChara.gameObject.transform.localPosition;
		equ_btn_pos += (Vector2)BAG_BUTTON_ARROW_OFFSET;

		int now_phase = 0;
		// pre_phase starts at 0 here and the arrow is shown once before the loop, so phase 0 on
		// the first frame does not show it again.
		int pre_phase = 0;

		MenuCommonUI.ShowTutorialArrow(MenuCommonUI.Direction.Down, equ_btn_pos);

		while (true)
		{
			// MENUトークが表示されている場合.
			if (menu_talk.gameObject.activeInHierarchy)
			{
				now_phase = 0;
			}
			else
			{
				now_phase = 1;
			}

			if (now_phase != pre_phase)
			{
				if (now_phase == 0)
				{
					MenuCommonUI.ShowTutorialArrow(MenuCommonUI.Direction.Down, equ_btn_pos);
				}
				else if (now_phase == 1)
				{
					// The first frame with the talk menu hidden hides the arrow and leaves the
					// loop.
					MenuCommonUI.HideTutorialArrow(0.0f);
					break;
				}
			}

			pre_phase = now_phase;

			yield return null;
		}

		// MENUトークが再表示されるまで待つ.
		while (!menu_talk.gameObject.activeInHierarchy)
		{
			// The task, and so m_is_playing, stays live until the talk menu is active again, and
			// other arrow requests are rejected meanwhile.
			yield return null;
		}
	}

	/// <summary>
	/// 街を出るボタン表示を促す矢印表示.
	/// </summary>
	/// <param name="_params">The _params.</param>
	private IEnumerator ShowArrowOutTown00(object[] _params)
	{
		Town3Script town_scr = FindObjectOfType(typeof(Town3Script)) as Town3Script;
		TownPlaza town_plaza = FindObjectOfType(typeof(TownPlaza)) as TownPlaza;
		if (town_scr == null || town_plaza == null)
		{
			yield break;
		}

		MenuBug bag = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (bag == null)
		{
			yield break;
		}

		UIWidget back_widget = null;
		Vector2 arrow_pos = new Vector2(576.0f, -920.0f);
		bool now_town_visible = false;
		bool old_town_visible = false;

		while (true)
		{
			// The routine runs until Town3Script is destroyed or the plaza is deactivated.
			// town_scr == null uses Unity's null check, which is also true for destroyed objects.
			if (town_scr == null || !town_plaza.gameObject.activeSelf)
			{
				break;
			}

			// 街表示状態を変更.
			MenuBug.EnableMenu em = bag.EnableSetting;
			// The arrow shows only while the town object is active in the hierarchy and the bag
			// enables Back or Return. For example, em with only Return set still gives a nonzero
			// mask, so the arrow is visible.
			now_town_visible = town_scr.gameObject.activeInHierarchy && ((em & (MenuBug.EnableMenu.Back | MenuBug.EnableMenu.Return)) != 0);
			if (now_town_visible != old_town_visible)
			{
				if (now_town_visible)
				{
					MenuCommonUI.ShowTutorialArrow(MenuCommonUI.Direction.Down, arrow_pos);
				}
				else
				{
					MenuCommonUI.HideTutorialArrow(0.0f);
				}
				old_town_visible = now_town_visible;
			}

			// 戦闘遷移アイコンの不透明度に連動して動作させる.
			if (MenuCommonUI.IsShowTutorialArrow)
			{
				// Looked up once the arrow is showing and then reused. If bag.Back has no UIWidget
				// child, the arrow alpha is left unchanged and the lookup repeats next frame.
				if (back_widget == null)
				{
					back_widget = bag.Back.GetComponentInChildren<UIWidget>();
				}
				if (back_widget != null)
				{
					// The arrow alpha follows the alpha of that widget's panel, so it fades
					// together with the back button. With no panel it becomes fully transparent.
					if (back_widget.panel != null)
					{
						MenuCommonUI.SetTutorialArrowAlpha(back_widget.panel.alpha);
					}
					else
					{
						MenuCommonUI.SetTutorialArrowAlpha(0.0f);
					}
				}
			}

			yield return null;
		}

		MenuCommonUI.HideTutorialArrow(0.0f);
	}

	/// <summary>
	/// スキルルーンセット促す矢印表示.
	/// </summary>
	/// <param name="_params">The _params.</param>
	private IEnumerator ShowArrowSetRune00(object[] _params)
	{
		MenuTalk menu_talk = MenuTalk.Instance;
		if (menu_talk == null)
		{
			yield break;
		}

		MenuBug bag = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (bag == null)
		{
			yield break;
		}

		// The Vector3 sum is narrowed to Vector2: MyChara's local position plus the offset.
		Vector2 arw_pos_mychara = bag.MyChara.gameObject.transform.localPosition + BAG_BUTTON_ARROW_OFFSET;
		Vector2 arw_pos_rune = new Vector2(62.0f, -230.0f);
		Vector2 arw_pos_slot = new Vector2(257.0f, -411.0f);

		int now_phase = 0;
		int pre_phase = -1;

		// The loop runs while the current equip handle has at most one skill. When SkillNum rises
		// from 1 to 2, the routine ends and the arrow is hidden.
		while (PlayDataManager.PlayerData.CurEquipHandle.SkillNum <= 1)
		{
			// MENUトークが表示されている場合.
			if (menu_talk.gameObject.activeInHierarchy)
			{
				// Coming back to the talk menu after any later phase ends the routine. For
				// example, phases 0, 1, 0 stop on the second 0.
				if (pre_phase >= 1)
				{
					break;
				}
				now_phase = 0;
			}
			// メニューが表示されている場合.
			else
			{
				MenuMyChara mychara = FindObjectOfType(typeof(MenuMyChara)) as MenuMyChara;
				if (mychara != null)
				{
					// ステータス画面が表示されている場合.
					if (mychara.CurrentSubMenu == MenuMyChara.SubMenu.Equip || mychara.CurrentSubMenu == MenuMyChara.SubMenu.Status || mychara.CurrentSubMenu == MenuMyChara.SubMenu.Friend1 || mychara.CurrentSubMenu == MenuMyChara.SubMenu.Friend2)
					{
						// Equip, Status, Friend1 and Friend2 all point the arrow up at the rune
						// tab.
						now_phase = 1;
					}
					// ルーン画面が表示されている場合.
					else if (mychara.CurrentSubMenu == MenuMyChara.SubMenu.Rune)
					{
						// Phase 2 points at the slot while no rune is chosen. Once IsSelectRune is
						// true, phase 3 hides the arrow.
						MenuMyCharaRune mychara_rune = FindObjectOfType(typeof(MenuMyCharaRune)) as MenuMyCharaRune;
						// ルーンが決定されていない場合.
						if (!mychara_rune.IsSelectRune)
						{
							now_phase = 2;
						}
						else
						{
							now_phase = 3;
						}
					}
					else
					{
						now_phase = 3;
					}
				}
				// キャラ画面が主に存在しない場合.
				else
				{
					// Any other sub-menu, or no MenuMyChara at all, gives phase 3, which hides the
					// arrow without ending the loop.
					now_phase = 3;
				}
			}

			if (now_phase != pre_phase)
			{
				if (now_phase == 0)
				{
					MenuCommonUI.ShowTutorialArrow(MenuCommonUI.Direction.Down, arw_pos_mychara);
				}
				else if (now_phase == 1)
				{
					MenuCommonUI.ShowTutorialArrow(MenuCommonUI.Direction.Up, arw_pos_rune);
				}
				else if (now_phase == 2)
				{
					MenuCommonUI.ShowTutorialArrow(MenuCommonUI.Direction.Up, arw_pos_slot);
				}
				else
				{
					MenuCommonUI.HideTutorialArrow(0.0f);
				}
			}

			pre_phase = now_phase;

			yield return null;
		}

		MenuCommonUI.HideTutorialArrow(0.0f);
	}

	/// <summary>
	/// 表示位置オフセットを返す.
	/// </summary>
	static private float GetOffsetY(MESSAGE_TYPE _msg_type, float _pos_y)
	{
		// Most types subtract 212 from the created y, so 100 gives -112. The three battle medal
		// and fever types ignore the input and use -370. The dice and S-rare selection types
		// subtract 111, so 100 gives -11. FIELD_SCENE subtracts 147, so 100 gives -47.
		float offset_y = _pos_y - 212.0f;

		if( _msg_type == MESSAGE_TYPE.BTL_COMBO_MEDAL || _msg_type == MESSAGE_TYPE.BTL_DROP_FEVER || _msg_type == MESSAGE_TYPE.BTL_SKILL_MEDAL )
		{
			offset_y = -370.0f;
		}
		else if( _msg_type == MESSAGE_TYPE.DICE_TBOX_SELECT || _msg_type == MESSAGE_TYPE.SRARE_RARE_SELECT
		     || _msg_type == MESSAGE_TYPE.DICE_2_UPWARD )
		{
			offset_y = _pos_y = _pos_y - 111.0f;
		}
		else if( _msg_type == MESSAGE_TYPE.FIELD_SCENE )
		{
			offset_y = _pos_y = _pos_y - 147.0f;
		}

		return offset_y;
	}

	/// <summary>
	/// チュートリアルメッセージ取得.
	/// </summary>
	static public string GetTutorialText(MESSAGE_TYPE _msg_type, int _sub_id = 0)
	{
		// For example, BTL_SKILL_MEDAL (17) with _sub_id 2 looks up tutorial_msg_0017, page 2. The
		// display loop stops at the first sub-id that returns null or empty.
		return GameDataManager.SystemText.SearchTextString( "tutorial_msg_" + ((int)_msg_type).ToString( "D4" ), _sub_id );
	}

	/// <summary>
	/// チュートリアル表示.
	/// </summary>
	static public IEnumerator ShowTutorialText_Coroutine(MESSAGE_TYPE _msg_type, float _delay = 0.3f)
	{
		if( _msg_type == MESSAGE_TYPE.NONE )
		{
			yield break;
		}

		// すでに表示済みならば何もしない.
		string flag_name = "tutrial_msg_" + ((int)_msg_type).ToString( "D4" );
		// The flag name uses the tutrial_msg_ prefix, not the text key. The flag is set before
		// anything is shown, so a later hide or abort still counts the message as seen.
		int idx = GameDataManager.FlagConfig.SearchFlagIndex( GDSFlagConfig.FLAG_TYPE.GLOBAL_BIT, flag_name );
		if( PlayDataManager.FlagStatus.GetGlobalBitFlagByIndex(idx) )
		{
			yield break;
		}
		// フラグを立てる.
		PlayDataManager.FlagStatus.SetGlobalBitFlagByIndex( idx, true );

		// Waits until any common window already open has closed.
		while( MenuCommonUI.IsShowing )
		{
			yield return null;
		}

		// UI control stays disabled for the whole sequence. It is restored at the end, on a button
		// abort, or by the callback given in ShowTutorialText.
		GameManager.DisableUIControl();

		sm_this.m_is_show_tutorial_fast = true;
		// m_added_layer records that this layer was pushed, so exactly one DecLayer follows.
		MenuLayerManager.IncLayer(true);
		m_added_layer = true;
		sm_this.m_is_waiting_tutorial_button_window = true;

		// ボタンを構築.
		if( sm_this.m_tutorial_button == null )
		{
			// リソースの準備.
			MenuResourceManager.LoadResource( "TutorialButtonWindow" );
			while( !MenuResourceManager.IsLoadedResource( "TutorialButtonWindow" ) )
			{
				yield return null;
			}

			// Rechecked after the load frames, so a button created during them is not replaced.
			if( sm_this.m_tutorial_button == null )
			{
				sm_this.m_tutorial_button = MenuResourceManager.CreateGameObject( "TutorialButtonWindow" ).GetComponent<MenuTutorialButton>();
			}
			// The resource is released once the instance exists; the created button object
			// remains.
			MenuResourceManager.RemoveResource( "TutorialButtonWindow" );
		}

		// 指定時間待つ.
		IEnumerator itr = Common.Enumerator.Wait(_delay, null);
		while (itr.MoveNext())
		{
			yield return null;
		}

		if( sm_this.m_tutorial_button != null )
		{
			// The button runs Show on its own coroutiner; this sequence only polls IsShow.
			MenuLayerManager.SetTagInHierarchy( sm_this.m_tutorial_button.gameObject );
			sm_this.m_tutorial_button.ShowByMyself();
			while( sm_this.m_tutorial_button.IsShow )
			{
				yield return null;
			}

			// ボタンで終了した場合.
			if( sm_this.m_tutorial_button.IsAborted )
			{
				// IsAborted is set only through HideTutorialText. In that case everything raised
				// above is undone and no pages are shown, while the seen flag stays set.
				GameManager.EnableUIControl();
				MenuLayerManager.DecLayer();
				m_added_layer = false;
				sm_this.m_is_show_tutorial_fast = false;
				sm_this.m_is_waiting_tutorial_button_window = false;
				yield break;
			}
			// The button's Show re-enables UI control after its entry animation, so control is
			// disabled again before the pages.
			GameManager.DisableUIControl();
		}

		string text = GetTutorialText(_msg_type, 0);
		MenuCommonUI.WindowParam param = new MenuCommonUI.WindowParam();
		// Each window is moved vertically by GetOffsetY when it is created.
		param.on_create_window = x => {
			MenuTouchWaitWindow ttw = (MenuTouchWaitWindow)x;
			Vector3 pos = ttw.Win.transform.localPosition;
			pos.y = GetOffsetY(_msg_type, pos.y);
			ttw.Win.transform.localPosition = pos;
		};
		param.on_show_window = x => {
			// In the Battle or BattleLoop_Battle scene, the battle is paused while the window
			// shows and resumed by on_hide_window, and IsUseNextIconCol is turned off.
			ISceneState state = SceneManager.Instance.NowSceneState;
			if( state != null )
			{
				if( state.SceneName() == "Battle" || state.SceneName() == "BattleLoop_Battle" )
				{
					Debug.Log( "現在バトル戦闘中" );
					MenuTouchWaitWindow ttw = x as MenuTouchWaitWindow;
					ttw.IsUseNextIconCol = false;
					BattleManager.OnPause( true );
				}
			}
		};
		param.on_hide_window = () => {
			// バトルシーン中の場合
			ISceneState state = SceneManager.Instance.NowSceneState;
			if( state != null )
			{
				if( state.SceneName() == "Battle" || state.SceneName() == "BattleLoop_Battle" )
				{
					Debug.Log( "現在バトル戦闘中" );
					BattleManager.OnPause( false );
				}
			}
		};
		MenuCommonUI.ShowWindow( MenuCommonUI.WindowType.Tutorial, text, param );
		while( MenuCommonUI.IsShowing ) yield return null;

		// sub_id++ post-increments, so lookups read 1, 2, 3 and so on. If pages 0 to 2 exist,
		// three windows show and the fourth lookup, for 3, ends the loop.
		int sub_id = 1;
		text = GetTutorialText(_msg_type, sub_id++);
		while( !string.IsNullOrEmpty(text) )
		{
			// A fresh param with the same three callbacks is built for each page.
			param = new MenuCommonUI.WindowParam();
			param.on_create_window = x => {
				MenuTouchWaitWindow ttw = (MenuTouchWaitWindow)x;
				Vector3 pos = ttw.Win.transform.localPosition;
				pos.y = GetOffsetY(_msg_type, pos.y);
				ttw.Win.transform.localPosition = pos;
			};
			param.on_show_window = x => {
				ISceneState state = SceneManager.Instance.NowSceneState;
				if( state != null )
				{
					if( state.SceneName() == "Battle" || state.SceneName() == "BattleLoop_Battle" )
					{
						Debug.Log( "現在バトル戦闘中" );
						MenuTouchWaitWindow ttw = x as MenuTouchWaitWindow;
						ttw.IsUseNextIconCol = false;
						BattleManager.OnPause( true );
					}
				}
			};
			param.on_hide_window = () => {
				// バトルシーン中の場合
				ISceneState state = SceneManager.Instance.NowSceneState;
				if( state != null )
				{
					if( state.SceneName() == "Battle" || state.SceneName() == "BattleLoop_Battle" )
					{
						Debug.Log( "現在バトル戦闘中" );
						BattleManager.OnPause( false );
					}
				}
			};
			MenuCommonUI.ShowWindow( MenuCommonUI.WindowType.Tutorial, text, param );
			while( MenuCommonUI.IsShowing ) yield return null;

			text = GetTutorialText(_msg_type, sub_id++);
		}

		// A normal finish undoes the UI lock, the layer and both flags.
		GameManager.EnableUIControl();
		MenuLayerManager.DecLayer();

		m_added_layer = false;
		sm_this.m_is_show_tutorial_fast = false;
		sm_this.m_is_waiting_tutorial_button_window = false;
	}

	/// <summary>
	/// チュートリアル表示.
	/// </summary>
	static public void ShowTutorialText(MESSAGE_TYPE _type, float _delay = 0.3f)
	{
		// Raised at once and lowered only for NONE or an already-set flag, the same cases in which
		// the coroutine exits early. So IsShowingTutorialText turns true immediately only for a
		// message that will be shown.
		sm_this.m_is_show_tutorial_fast = true;
		if( _type == MESSAGE_TYPE.NONE )
		{
			sm_this.m_is_show_tutorial_fast = false;
		}

		string flag_name = "tutrial_msg_" + ((int)_type).ToString( "D4" );
		int idx = GameDataManager.FlagConfig.SearchFlagIndex( GDSFlagConfig.FLAG_TYPE.GLOBAL_BIT, flag_name );
		if( PlayDataManager.FlagStatus.GetGlobalBitFlagByIndex(idx) )
		{
			sm_this.m_is_show_tutorial_fast = false;
		}

		// The callback re-enables UI control and clears the fast flag. It pops the layer only if
		// m_added_layer says it is still pushed, so it never pops twice after a normal finish.
		sm_this.m_coroutiner.StartImmediate(ShowTutorialText_Coroutine(_type, _delay), () => {
			GameManager.EnableUIControl();
			sm_this.m_is_show_tutorial_fast = false;
			if( m_added_layer )
			{
				MenuLayerManager.DecLayer();
				m_added_layer = false;
			}
		});
	}

	/// <summary>
	/// チュートリアル通知を閉じる.
	/// </summary>
	static public void HideTutorialText()
	{
		MenuCommonUI.HideCurWindow();

		// チュートリアルボタンも閉じる.
		if( sm_this.m_tutorial_button != null )
		if( sm_this.m_tutorial_button.IsShow )
		{
			// IsClicked ends the button's wait loop. IsAborted then makes
			// ShowTutorialText_Coroutine end without showing any pages.
			sm_this.m_tutorial_button.IsClicked = true;
			sm_this.m_tutorial_button.IsAborted = true;
		}

		sm_this.m_is_waiting_tutorial_button_window = false;
	}

	/// <summary>
	/// チュートリアル通知を表示中か確認する.
	/// </summary>
	static public bool IsShowingTutorialText()
	{
		// The result is true if a common window shows, the button window shows, a button window is
		// pending, or a text sequence is flagged. So it stays true during loading and in the gaps
		// between pages.
		bool is_showing = MenuCommonUI.IsShowing;

		if( sm_this.m_tutorial_button != null )
		{
			is_showing |= sm_this.m_tutorial_button.IsShow;
		}

		// チュートリアルボタンウィンドウ表示待ち.
		is_showing |= sm_this.m_is_waiting_tutorial_button_window;

		// チュートリアルフラグON
		is_showing |= sm_this.m_is_show_tutorial_fast;

		return is_showing;
	}

	/// <summary>
	/// チュートリアル通知を強制終了する.
	/// </summary>
	static public void AbortTutorialText()
	{
		sm_this.m_coroutiner.AbortAll();
		sm_this.m_is_waiting_tutorial_button_window = false;
	}

	#endregion
}
