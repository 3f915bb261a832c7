/*
 * Drives a turtle-race betting menu: it shows a scrolling list of odds entries, a 3D view of the
 * turtles, and a bet window whose result is sent to the server. Play starts the __Play coroutine,
 * which loads the race map, the turtle models, the dialog windows and an NPC, then builds the icon
 * list for the chosen mode. After that, button, arrow and swipe handlers start coroutines on one
 * shared Coroutiner, which Update advances once per frame. The m_screen field selects what the
 * confirm button does: list to view, view back to list, or in the bet screen open or submit the
 * bet. EndMenu, reached by cancelling or after a finished bet, restores the previous map and
 * parent UI, reports the result and destroys the whole menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TownTurtleSelect : MonoBehaviour {

	// =========================================================================================
	// 
	// 定数

	// 賭け金の最小最大
	private const int BET_MONEY_MIN = 100;
	private const int BET_MONEY_MAX = 1000;
	private const int BET_MONEY_ADD = 100;

	/// <summary>
	/// マップID.
	/// </summary>
	private const string MAP_ID = "mf00010";


	/// <summary>
	/// 画面.
	/// </summary>
	public enum Screen
	{
		/// <summary>
		/// Drives OnCheckClick: List and View toggle into each other, and Bet either opens the bet
		/// window or submits the bet.
		/// </summary>
		List,
		View,
		Bet,
	}

	/// <summary>
	/// 亀メニュー.
	/// </summary>
	public enum MenuMode
	{
		/// <summary>
		/// Single lists one entry per turtle (5); Chain lists 20 pair entries that
		/// GDSTurtleRace.GetIdxToChain turns into a 1st and a 2nd turtle number.
		/// </summary>
		Single = 0,	// 単勝
		Chain,		// システム
	}

	/// <summary>
	/// アイコン情報.
	/// </summary>
	public class IconInfo
	{
		/// <summary>
		/// The icon object is created and destroyed by the conveyor callbacks; the rate is read
		/// from the odds table in __Play and stays for the life of the menu.
		/// </summary>
		public GameObject	m_icon_obj;
		public float		m_rate;
	}

	/// <summary>
	/// 亀情報.
	/// </summary>
	public class Turtle
	{
		/// <summary>
		/// Holds a turtle number and model id.
		/// </summary>
		public int		m_no;
		public string	m_model_id = string.Empty;
	}

	/// <summary>
	/// 亀選択情報.
	/// </summary>
	[System.Serializable]
	public class SelectInfo
	{
		/// <summary>
		/// The single and chain parents are shown exclusively through SetMode, but every setter
		/// below writes both label sets, so the text is correct whichever parent is visible.
		/// </summary>
		public GameObject m_SingleParent;
		public GameObject m_ChainParent;

		public UILabelGradation m_LabelSingleTurtle1st;
		public UILabelGradation m_LabelSingleRate;
		public UILabelGradation m_LabelSingleBet;

		public UILabelGradation m_LabelChainTurtle1st;
		public UILabelGradation m_LabelChainTurtle2nd;
		public UILabelGradation m_LabelChainRate;
		public UILabelGradation m_LabelChainBet;

		/// <summary>
		/// Exactly one of the two parents is active after this call.
		/// </summary>
		public void SetMode( bool _is_chain )
		{
			m_SingleParent.SetActive(!_is_chain);
			m_ChainParent.SetActive(_is_chain);
		}

		/// <summary>
		/// Fills the template's number and name placeholders and writes the same text into both the
		/// single and chain labels.
		/// </summary>
		public void SetTurtle1st( GDSTurtleRace.Turtle _turtle )
		{
			string org = GameDataManager.SystemText.SearchTextString("ttr_bet_info_1st");
			org = org.Replace("<1ST_NO>",_turtle.id.ToString());
			org = org.Replace("<1ST_NAME>",_turtle.name);
			m_LabelSingleTurtle1st.text = org;
			m_LabelChainTurtle1st.text = org;
		}

		public void SetTurtle2nd( GDSTurtleRace.Turtle _turtle )
		{
			string org = GameDataManager.SystemText.SearchTextString("ttr_bet_info_2nd");
			org = org.Replace("<2ND_NO>",_turtle.id.ToString());
			org = org.Replace("<2ND_NAME>",_turtle.name);
			m_LabelChainTurtle2nd.text = org;
		}

		/// <summary>
		/// The same formatted rate goes to both modes' labels.
		/// </summary>
		public void SetRate( float _rate )
		{
			string txt = TownTurtle.GetRateText(_rate);
			m_LabelSingleRate.text = txt;
			m_LabelChainRate.text = txt;
		}

		public void SetBet( int _bet )
		{
			// A negative bet means no bet has been placed yet; ShowBet passes -1 to show a dash,
			// and BetFinish later passes the real amount.
			if( _bet < 0 )
			{
				m_LabelSingleBet.text = Common.Utility.HalfToWide("-");
				m_LabelChainBet.text = Common.Utility.HalfToWide("-");
			}
			else
			{
				m_LabelSingleBet.text = Common.Utility.HalfToWide( _bet.ToString() );
				m_LabelChainBet.text = Common.Utility.HalfToWide( _bet.ToString() );
			}
		}
	}

	/// <summary>
	/// 亀賭け情報.
	/// </summary>
	[System.Serializable]
	public class BetInfo
	{
		/// <summary>
		/// Holds the bet amount and the player's money as read at Setup; the plus and minus buttons
		/// are enabled from these two values.
		/// </summary>
		public UILabelGradation m_LabelBetMin;
		public UILabelGradation m_LabelBetMax;
		public UILabelGradation m_LabelBetNum;
		public UILabelGradation m_LabelHave;

		public MenuCommonButton m_ButtonPlus;
		public MenuCommonButton m_ButtonMinus;

		/// <summary>
		/// Always a multiple of the step between the minimum and maximum, as long as only Setup,
		/// IncBet and DecBet change it.
		/// </summary>
		public int BetNum
		{
			get;
			set;
		}

		public int Money
		{
			get;
			set;
		}

		/// <summary>
		/// Must run each time the bet window opens: it takes a fresh copy of the money and resets
		/// the bet to the minimum.
		/// </summary>
		public void Setup()
		{
			Money = PlayDataManager.PlayerData.Money;
			BetNum = BET_MONEY_MIN;

			m_LabelBetMin.text = BET_MONEY_MIN.ToString();
			m_LabelBetMax.text = BET_MONEY_MAX.ToString();
			m_LabelBetNum.text = BetNum.ToString();
			m_LabelHave.text = Money.ToString();

			UpdateButton();
		}

		/// <summary>
		/// The add has no bound check of its own; it relies on UpdateButton turning off the plus
		/// button's collider once the next step is not allowed.
		/// </summary>
		public void IncBet()
		{
			BetNum += BET_MONEY_ADD;
			m_LabelBetNum.text = BetNum.ToString();

			UpdateButton();
		}

		public void DecBet()
		{
			BetNum -= BET_MONEY_ADD;
			m_LabelBetNum.text = BetNum.ToString();

			UpdateButton();
		}

		/// <summary>
		/// Plus needs the bet below the maximum and the next step to fit in the money; for example,
		/// with 350 money and a bet of 300, 400 &gt; 350 so plus greys out. Minus needs the bet
		/// above the minimum. A disabled button is tinted grey and its collider is turned off so it
		/// cannot be tapped.
		/// </summary>
		private void UpdateButton()
		{
			bool enable_plus = (BetNum < BET_MONEY_MAX) && ((BetNum + BET_MONEY_ADD) <= Money);
			bool enable_minus = (BetNum > BET_MONEY_MIN);
			
			if( enable_plus ) {
				m_ButtonPlus.ShadowBase.color = new Color32 (255, 255, 255, 255);
			} else {
				m_ButtonPlus.ShadowBase.color = new Color32 (128, 128, 128, 255);
			}
			m_ButtonPlus.ButtonCollider.enabled = enable_plus;
			
			if( enable_minus ) {
				m_ButtonMinus.ShadowBase.color = new Color32 (255, 255, 255, 255);
			} else {
				m_ButtonMinus.ShadowBase.color = new Color32 (128, 128, 128, 255);
			}
			m_ButtonMinus.ButtonCollider.enabled = enable_minus;
		}
	}

	// =========================================================================================
	// 
	// インスペクタ設定

	[SerializeField]
	private GameObject m_CommonRoot;
	[SerializeField]
	private GameObject m_SelectRoot;
	[SerializeField]
	private GameObject m_CharaRoot;
	[SerializeField]
	private Camera m_CharaCamera;
	[SerializeField]
	private GameObject m_CameraOfs;
	/// <summary>
	/// Fraction of the remaining distance the camera covers per 1/30 s frame in the view screen; 1
	/// snaps at once.
	/// </summary>
	[SerializeField, Range (0f, 1.0f)]
	private float m_CameraLerp = 0.25f;

	[SerializeField]
	private MenuCommonConveyor m_Conveyor;
	[SerializeField]
	private GameObject m_IconTemplate;
	[SerializeField]
	private UIPanel m_PartsPanel;
	[SerializeField]
	private UIFont m_FontSkip;
	[SerializeField]
	private GameObject m_ButtonYes;
	[SerializeField]
	private GameObject m_ButtonNo;

	[SerializeField]
	private UIPanel m_TurtlePanel;
	[SerializeField]
	private UIPanel m_BetPanel;
	[SerializeField]
	private UIPanel m_BetBgPanel;
	[SerializeField]
	private UIPanel m_SelPanel;

	[SerializeField]
	private UILabelGradation m_LabelTurtleChara;
	[SerializeField]
	private UILabelGradation m_LabelTurtleTitle;
	[SerializeField]
	private UILabelGradation m_LabelTurtleCond;

	[SerializeField]
	private SelectInfo m_SelWinInfo;

	[SerializeField]
	private BetInfo m_BetWinInfo;


	// =========================================================================================
	// 
	// クラスメンバー
	
	private Coroutiner m_coroutiner = new Coroutiner();
	
	/// <summary>
	/// アイコン情報.
	/// </summary>
	private IconInfo[] m_icon_list;

	// 戻り先
	private GameObject m_root;

	// モード
	private MenuMode m_mode;

	// 選んだ亀
	private int m_sel_ttr_idx;	// 亀インデックス
	/// <summary>
	/// m_sel_ttr_idx is a 0-based index into the turtle models for the view screen; this one is an
	/// index into m_icon_list for the entry being bet on.
	/// </summary>
	private int m_sel_lst_idx;	// リストインデックス

	// 亀のモデル
	private GameObject[] m_turtle_chara_list;

	// マップ
	private GameObject m_map;
	/// <summary>
	/// Stays empty unless __Play replaced another main map; EndMenu reloads this map only when it
	/// is set.
	/// </summary>
	private string m_prev_map = string.Empty;

	// キャラクター
	private PlazaChara m_plaza_chara;
	private uint m_npc_id;
	private uint m_town_id;

	// 終了通知
	private System.Action<bool> m_finish_dlg;

	// 画面
	private Screen m_screen;

	// ウィンドウ
	private MenuYesNoWindow m_yes_no_win;
	private MenuTouchWaitWindow m_tch_wait_win;

	// 投票中か
	private bool m_is_tch_bet;

	// =========================================================================================
	// 
	// 通常メソッド

	void Awake()
	{
	}

	IEnumerator Start () {
		yield break;
	}

	// Update is called once per frame
	void Update()
	{
		// Every coroutine this menu starts runs only through this call, so it advances once per
		// frame while the component updates.
		m_coroutiner.MoveNext();

		if( m_screen == Screen.View ) {
			// Scales the easing to a 30 fps frame; at 60 fps deltaTime*30 is 0.5, so with lerp
			// 0.25 the camera closes 12.5% of the gap per frame instead of 25%.
			UpdateCamera(Time.deltaTime * 30f);
		}
	}

	// =========================================================================================
	// 

	/// <summary>
	/// 決定.
	/// </summary>
	/// <param name="_obj">_obj.</param>
	private void OnCheckClick( GameObject _obj )
	{
		// In the bet screen, an active bet panel means the window is open and the tap submits;
		// otherwise the window is opened first.
		if( m_screen == Screen.List ) {
			m_coroutiner.Start( ToTurtleView() );
		} else if( m_screen == Screen.View ) {
			m_coroutiner.Start( ToTurtleList() );
		} else if( m_screen == Screen.Bet ) {
			if( m_BetPanel.gameObject.activeSelf ) {
				MenuGameDataUtil.TurtleRaceBetInfo info = new MenuGameDataUtil.TurtleRaceBetInfo();
				info.order_id = GameDataManager.TurtleRace.CurrentOrder.id;
				// Single entries map straight to turtle numbers: list index 2 bets on turtle 3.
				if( m_mode == MenuMode.Single ) {
					info.type = GDSTurtleRace.OddsType.Single;
					info.sel_1st = m_sel_lst_idx + 1;
				} else {
					info.type = GDSTurtleRace.OddsType.Chain;
					GDSTurtleRace.GetIdxToChain(m_sel_lst_idx, out info.sel_1st, out info.sel_2nd);
				}
				info.bet_money = m_BetWinInfo.BetNum;
				
				// UI input stays locked until the server callback runs, so the bet cannot be sent
				// twice while the request is in flight.
				GameManager.DisableUIControl();
				int money_left = 0;
				// Called by SendTurtleBetCoroutine with the outcome; on success it records the bet
				// locally and plays the panel out before BetFinish.
				System.Action<bool> unit_dlg = delegate(bool _is_flg) {
					GameManager.EnableUIControl();
					
					if( _is_flg == false ) {
						// A server that answered has sent its gold back, which replaced the
						// balance; only a balance still as the deduction left it is given back.
						if( PlayDataManager.PlayerData.Money == money_left ) {
							PlayDataManager.PlayerData.Money += m_BetWinInfo.BetNum;
						}
						NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
						return;
					}
					
					// From here on the cancel, selection, arrow, swipe, bet and plus/minus
					// handlers all return at once, so the placed bet can no longer be changed.
					m_is_tch_bet = true;

					// 賭けた時の情報保存
					GDDPlayerData.TurtleRace player_ttr = PlayDataManager.PlayerData.Turtle;
					// Records the chosen numbers, the rate shown in the list and the amount in the
					// saved player data; in single mode the 2nd id is 0.
					if( m_mode == MenuMode.Single ) {
						player_ttr.sel_1st_id = (uint)(m_sel_lst_idx + 1);
						player_ttr.sel_2nd_id = 0;
						player_ttr.bet_rate = m_icon_list[m_sel_lst_idx].m_rate;
						player_ttr.bet_num = (uint)m_BetWinInfo.BetNum;
					} else {
						int no1; int no2;
						GDSTurtleRace.GetIdxToChain(m_sel_lst_idx, out no1, out no2);
						player_ttr.sel_1st_id = (uint)no1;
						player_ttr.sel_2nd_id = (uint)no2;
						player_ttr.bet_rate = m_icon_list[m_sel_lst_idx].m_rate;
						player_ttr.bet_num = (uint)m_BetWinInfo.BetNum;
					}
					// Saves at once so the recorded bet persists on disk along with the deducted
					// money.
					PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);

					AnimeOut( m_BetPanel.gameObject, () => BetFinish() );
				};
				
				// Money is deducted before the server reply arrives; if the send fails with no
				// gold read back, the callback gives the amount back and shows a retry message.
				PlayDataManager.PlayerData.Money -= m_BetWinInfo.BetNum;
				// Snapshot of the balance right after deduction, compared in the failure branch to
				// tell whether the server has replaced it.
				money_left = PlayDataManager.PlayerData.Money;
				
				// The callback closes over money_left and the current BetNum, so both must be set
				// before this coroutine starts.
				m_coroutiner.Start( MenuGameDataUtil.SendTurtleBetCoroutine(info, m_BetWinInfo.BetNum, unit_dlg) );
			} else {
				m_coroutiner.Start( ShowBet() );
			}
		}
	}

	/// <summary>
	/// キャンセル.
	/// </summary>
	/// <param name="_obj">_obj.</param>
	private void OnCanselClick( GameObject _obj )
	{
		// After a successful bet, cancel does nothing; the menu closes only through the wait
		// window's finish callback.
		if( m_is_tch_bet ) {
			return;
		}
		
		if( m_screen == Screen.Bet ) {
			m_coroutiner.Start( HideBet() );
		} else {
			m_coroutiner.Start( EndMenu(false) );
		}
	}

	/// <summary>
	/// 選択.
	/// </summary>
	/// <param name="_left">If set to <c>true</c> _left.</param>
	private void OnSelection( bool _left )
	{
		if( m_is_tch_bet ) {
			return;
		}
		
		// Left moves forward and wraps: with 5 models, index 4 goes to 0, and going right from 0
		// goes to 4.
		if( _left ) {
			m_sel_ttr_idx ++;
			if( m_sel_ttr_idx >= m_turtle_chara_list.Length ) {
				m_sel_ttr_idx = 0;
			}
		} else {
			m_sel_ttr_idx --;
			if( m_sel_ttr_idx < 0 ) {
				m_sel_ttr_idx = m_turtle_chara_list.Length - 1;
			}
		}

		// Turtle numbers are 1-based, so model index 0 shows turtle 1's details.
		SetTurtleStatus( m_sel_ttr_idx + 1 );
	}

	/// <summary>
	/// 矢印クリック.
	/// </summary>
	/// <param name="_obj">_obj.</param>
	private void OnArrowClick( GameObject _obj )
	{
		if( m_is_tch_bet ) {
			return;
		}

		// Any arrow not named "scl_arw_left" is treated as the right arrow.
		if( _obj.name == "scl_arw_left" ) {
			OnSelection(true);
		} else {
			OnSelection(false);
		}
	}

	/// <summary>
	/// スワイプキャラ.
	/// </summary>
	/// <param name="_throw">_throw.</param>
	private void OnThrowEvent(MenuThrowContents.ThrowInfo _throw)
	{
		if( m_is_tch_bet ) {
			return;
		}
		
		// Only mostly horizontal swipes count: for a unit direction, a dot above 0.5 or below -0.5
		// means within 60 degrees of right or left; other swipes are ignored.
		float dot = Vector2.Dot(_throw.m_dir, Vector2.right);
		
		if( dot > 0.5f ) {
			OnSelection(true);
		} else if( dot < -0.5f ) {
			OnSelection(false);
		} else {
			return;
		}
	}

	/// <summary>
	/// 賭けクリック.
	/// </summary>
	/// <param name="_obj">_obj.</param>
	private void OnBetClick( GameObject _obj )
	{
		if( m_is_tch_bet ) {
			return;
		}
		
		// The button's parent is the icon root that AddIcon names with its index as three digits,
		// so "007" parses back to 7.
		int idx = int.Parse(_obj.transform.parent.name);
		if (idx < 0 || idx >= m_icon_list.Length ) {
			return;
		}

		// 所持金が足りてなければ賭けられない
		if (PlayDataManager.PlayerData.Money < BET_MONEY_MIN) {
			m_tch_wait_win.ResetParam();
			m_tch_wait_win.IsAutoResize = true;
			m_tch_wait_win.IsUseDark = true;
			m_tch_wait_win.WinText.text = GameDataManager.SystemText.SearchTextString("ttr_bet_err");
			m_coroutiner.Start( m_tch_wait_win.Show() );
			return;
		}

		// The list index is kept for ShowBet and for the submit branch of OnCheckClick.
		m_sel_lst_idx = idx;
		m_coroutiner.Start( ShowBet() );
	}

	/// <summary>
	/// キャラクター馬券カウントダウン押下.
	/// </summary>
	/// <param name="_obj">_obj.</param>
	private void OnBetMinusClick( GameObject _obj )
	{
		if( m_is_tch_bet ) {
			return;
		}
		m_BetWinInfo.DecBet();
	}

	/// <summary>
	/// キャラクター馬券カウントアップ押下.
	/// </summary>
	/// <param name="_obj">_obj.</param>
	private void OnBetPlusClick( GameObject _obj )
	{
		if( m_is_tch_bet ) {
			return;
		}
		m_BetWinInfo.IncBet();
	}

	/// <summary>
	/// プレイ.
	/// </summary>
	/// <param name="_root">_root.</param>
	public void Play( MenuMode _mode, GameObject _root, uint _npc_id, uint _town_id, System.Action<bool> _dlg = null )
	{
		// All of these must be set before __Play runs, since it and EndMenu read them later.
		m_npc_id = _npc_id;
		m_town_id = _town_id;

		m_mode = _mode;
		m_root = _root;
		m_finish_dlg = _dlg;
		
		GameManager.DisableUIControl();
		// The caller's screen is hidden now and shown again by EndMenu; _root must not be null
		// here.
		_root.SetActive(false);
		m_coroutiner.Start( __Play(_root) );
	}

	/// <summary>
	/// プレイ.
	/// </summary>
	/// <param name="_root">_root.</param>
	private IEnumerator __Play( GameObject _root )
	{
		// Loading runs in order: map, turtle models, the two dialog windows, the NPC and its talk
		// text, then the list; each step waits for its own completion flag.
		GDSTurtleRace config = GameDataManager.TurtleRace;

		m_CharaRoot.SetActive(true);
		
		// マップ
		m_map = MapManager.GetMainMap();
		// A map is loaded only when the current main map is missing or differs; the old map's name
		// is kept so EndMenu can switch back.
		if( m_map == null || m_map.name != MAP_ID ) {
			if( m_map != null ) {
				m_prev_map = m_map.name;
			}
			bool is_map_load = false;
			// The load callback sets a local flag, which the loop below polls once per frame.
			m_map = MapManager.CreateMainMap(MAP_ID, true, () => is_map_load = true);
			
			while( !is_map_load ) {
				yield return null;
			}
		}
		if( m_map != null ) {
			m_map.SetActive(true);
		}

		// 亀モデルロード
		m_turtle_chara_list = new GameObject[config.TurtleList.Length];
		// Models load one at a time; each is placed before its load finishes, and the loop waits
		// for it before starting the next.
		for (int idx = 0; idx < m_turtle_chara_list.Length; idx++) {
			GDSTurtleRace.Turtle turtle = config.TurtleList[idx];

			bool is_chr_load = false;
			m_turtle_chara_list[idx] = CharaManager.LoadChara(turtle.model_id, (_chara, _is_cache) => is_chr_load = true);
			m_turtle_chara_list[idx].transform.parent = m_CharaRoot.transform;
			// Models sit 4 units apart along x: index 0 at -16, index 2 at -8, index 4 at 0;
			// UpdateCamera follows these positions.
			m_turtle_chara_list[idx].transform.localPosition = new Vector3(-8 + (idx - 2) * 4, 0);

			while( !is_chr_load ) {
				yield return null;
			}
		}
		// Models and map stay hidden until ToTurtleView shows them.
		m_CharaRoot.SetActive(false);
		m_map.SetActive(false);
		
		// リソースロード
		MenuResourceManager.LoadResource("YesNoWindow", 0);		
		while( ! MenuResourceManager.IsLoadedResource("YesNoWindow") ) {
			yield return null;
		}
		// Each window is created from its loaded resource and moved under this menu's parent; the
		// resource entry is removed once the instance exists.
		m_yes_no_win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>("YesNoWindow");
		m_yes_no_win.transform.parent = this.transform.parent;
		MenuResourceManager.RemoveResource("YesNoWindow");

		// リソースロード
		MenuResourceManager.LoadResource("TouchWaitWindow", 0);		
		while( ! MenuResourceManager.IsLoadedResource("TouchWaitWindow") ) {
			yield return null;
		}
		m_tch_wait_win = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
		m_tch_wait_win.transform.parent = this.transform.parent;
		MenuResourceManager.RemoveResource("TouchWaitWindow");
		
		// キャラクターロード
		MenuResourceManager.LoadResource("PlazaChara", 0);
		while( ! MenuResourceManager.IsLoadedResource("PlazaChara") ) {
			yield return null;
		}
		m_plaza_chara = MenuResourceManager.CreateGameObject<PlazaChara>("PlazaChara");
		Common.Utility.ResetTransform(m_plaza_chara.transform, m_PartsPanel.transform);
		MenuResourceManager.RemoveResource("PlazaChara");
		
		// Npc取得待ち.
		GDSNPCConfig.Npc npc = GameDataManager.NPCConfig.SearchNpcConfig(m_npc_id);
		// Without an NPC config the character is created but not set up, and no talk text is
		// loaded.
		if( npc != null ) {
			Common.Utility.ResetTransform(m_plaza_chara.transform, m_PartsPanel.transform);
			m_plaza_chara.transform.localPosition = new Vector3(48,-118);
			m_plaza_chara.Setup(npc, m_FontSkip, null, null, null);
			m_plaza_chara.transform.GetChild(0).transform.localPosition = Vector3.zero;
			m_plaza_chara.EnableTouch = false;
			
			// Npc会話テキストロード.
			GDSTalkText.LoadNormalTalk(GameDataManager.DataType.TalkText, m_npc_id, m_town_id, 102);
			// Waits for the talk data before reading the first entry of TalkTextList.
			while( GameDataManager.IsLoadingGameData ) {
				yield return null;
			}
			
			m_plaza_chara.MenuNPC.SetupWindow(
				MenuCommonTalkWindow.WindowType.Normal,
				MenuCommonTalkWindow.Direct.Left,
				GameDataManager.TalkText.TalkTextList[0].text,
				m_FontSkip
			);
		}

		// リスト設定
		if( m_mode == MenuMode.Single ) {
			// Single mode takes 5 rates, one per turtle, at the start offsets in OddsRateBeginIdx.
			GDSTurtleRace.Odds odds = GameDataManager.TurtleRace.SearchOdds(GameDataManager.TurtleRace.CurrentOrder.odds_single_no);
			
			m_icon_list = new IconInfo[5];
			for (int idx = 0; idx < 5; ++idx) {
				m_icon_list[idx] = new IconInfo();
				m_icon_list[idx].m_rate = odds.rates[GDSTurtleRace.OddsRateBeginIdx[idx]];
			}
		} else {
			GDSTurtleRace.Odds odds = GameDataManager.TurtleRace.SearchOdds(GameDataManager.TurtleRace.CurrentOrder.odds_chain_no);
			
			// Chain mode reads rates 0 to 19 in order, so list index i uses odds.rates[i].
			m_icon_list = new IconInfo[20];
			for (int idx = 0; idx < 20; ++idx) {
				m_icon_list[idx] = new IconInfo();
				m_icon_list[idx].m_rate = odds.rates[idx];
			}
		}

		// The callbacks are set before the reset and the object count, so the conveyor can build
		// icons as soon as ForceUpdate runs.
		m_Conveyor.CallbackFuncAddObject = AddIcon;
		m_Conveyor.CallbackFuncRemoveObject = RemoveIcon;
		m_Conveyor.Reset(false, false);
		m_Conveyor.ObjectNum = m_icon_list.Length;
		m_Conveyor.ForceUpdate();
		
		GameManager.EnableUIControl();

		// Fills the view screen's detail labels for the current model before it is ever shown.
		SetTurtleStatus( m_sel_ttr_idx + 1 );

		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		while( MenuFade.IsPlaying() ) {
			yield return null;
		}
		
		// ウインドウを表示させる
		m_plaza_chara.MenuNPC.ShowWindow(true);
	}

	/// <summary>
	/// メニュー終了.
	/// </summary>
	/// <param name="_is_end">_is_end</param>
	private IEnumerator EndMenu( bool _is_end )
	{
		// Fades out first so teardown and the map switch happen behind a covered screen.
		GameManager.DisableUIControl();

		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while( MenuFade.IsPlaying() ) {
			yield return null;
		}

		// The extra yield lets the character's destroy take effect before the map changes.
		if( m_plaza_chara != null ) {
			Destroy(m_plaza_chara.gameObject);

			// 一個進める.
			yield return null;
		}
		
		// 安全のためにデストロイ前にメインマップ切り替え信号送っとく
		if( !string.IsNullOrEmpty(m_prev_map) ) {
			// Reloads the map that __Play replaced and waits for it to finish.
			bool is_load = false;
			MapManager.CreateMainMap(m_prev_map, false, () => is_load = true );
			
			while( !is_load ) {
				yield return null;
			}
		}
		
		// マップ非表示
		GameObject map = MapManager.GetMainMap();
		// Whatever main map is current at this point is hidden before control goes back to the
		// caller.
		if( map != null ) {
			map.SetActive(false);
		}
		
		// 戻る
		if( m_root != null ) {
			m_root.SetActive(true);		// 親の表を表示させる
		}
		if( m_finish_dlg != null ) {
			m_finish_dlg(_is_end);	// 終了を通知
		}
		
		// 破棄
		GameManager.EnableUIControl();
		// Destroy takes effect at the end of the frame, so the fade-in on the following lines
		// still runs.
		Destroy(this.transform.root.gameObject);

		// Only a cancel fades back in here; after a bet (true), fading back is left to whoever
		// handles the finish callback.
		if( !_is_end ) {
			MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		}
	}

	/// <summary>
	/// Conveyor callback: builds the icon for one list index under the given parent; indexes
	/// outside the list are ignored.
	/// </summary>
	private void AddIcon( int _idx, Transform _parent )
	{
		if( _idx < 0 || _idx >= m_icon_list.Length ) {
			return;
		}
		
		GameObject root = Instantiate(m_IconTemplate) as GameObject;
		// The three-digit name is what OnBetClick parses back into the list index.
		root.name = _idx.ToString("d3");
		root.SetActive(true);
		
		Common.Utility.ResetTransform(root.transform, _parent);

		Transform font_mag_num = root.transform.Find("font_mag_num");
		if( font_mag_num != null ) {
			string org = GameDataManager.SystemText.SearchTextString("ttr_list_rate", 1);
			// The rate is shown with one decimal, for example 3 becomes "3.0", and passed through
			// HalfToWide before filling the template.
			font_mag_num.GetComponent<UILabelGradation>().text = org.Replace("<T_RATE>", Common.Utility.HalfToWide(m_icon_list[_idx].m_rate.ToString("f1")));
		}
		
		if( m_mode == MenuMode.Single ) {
			// Single icons are numbered from 1: index 2 shows sprite "ico_no3" and turtle 3's
			// name.
			int no = _idx + 1;
			GDSTurtleRace.Turtle turtle = GameDataManager.TurtleRace.SearchTurtle((uint)no);
			
			Transform parent = root.transform.Find("single");
			if( parent != null ) {
				parent.gameObject.SetActive(true);
				
				foreach (Transform top in parent) {
					switch( top.name ) {
					case "POS_icon":
						UISprite icon = top.GetComponent<UISprite>();
						if( icon != null ) {
							icon.spriteName = "ico_no" + no.ToString();
						}
						break;
					case "font_turtle_name":
						UILabelGradation txt = top.GetComponent<UILabelGradation>();
						if( txt != null ) {
							string org = GameDataManager.SystemText.SearchTextString("ttr_single_name");
							org = org.Replace("<T_NO>", no.ToString());
							org = org.Replace("<T_NAME>", turtle.name);
							txt.text = org;
						}
						break;
					}
				}
			}
		} else {
			int no1 = 0; int no2 = 0;
			// Both turtles of a chain entry come from the same mapping that OnCheckClick and
			// ShowBet use, so the list, the bet window and the sent bet agree.
			GDSTurtleRace.GetIdxToChain( _idx, out no1, out no2 );
			GDSTurtleRace.Turtle turtle1 = GameDataManager.TurtleRace.SearchTurtle((uint)no1);
			GDSTurtleRace.Turtle turtle2 = GameDataManager.TurtleRace.SearchTurtle((uint)no2);
			
			Transform parent = root.transform.Find("chain");
			if( parent != null ) {
				parent.gameObject.SetActive(true);
				
				foreach (Transform top in parent) {
					switch( top.name ) {
					case "POS_1st":
						UISprite icon1 = top.GetComponent<UISprite>();
						if( icon1 != null ) {
							icon1.spriteName = "ico_no" + no1.ToString();
						}
						break;
					case "POS_2nd":
						UISprite icon2 = top.GetComponent<UISprite>();
						if( icon2 != null ) {
							icon2.spriteName = "ico_no" + no2.ToString();
						}
						break;
					case "font_rank":
						UILabelGradation txt = top.GetComponent<UILabelGradation>();
						if( txt != null ) {
							string org = GameDataManager.SystemText.SearchTextString("ttr_chain_name");
							org = org.Replace("<1ST_NO>", no1.ToString());
							org = org.Replace("<1ST_NAME>", turtle1.name);
							org = org.Replace("<2ND_NO>", no2.ToString());
							org = org.Replace("<2ND_NAME>", turtle2.name);
							txt.text = org;
						}
						break;
					}
				}
			}
		}
		
		m_icon_list[_idx].m_icon_obj = root;
	}

	/// <summary>
	/// Conveyor callback: destroys the icon for an index and clears its reference so a later
	/// AddIcon can rebuild it.
	/// </summary>
	private void RemoveIcon( int _idx, Transform _parent )
	{
		if( _idx < 0 || _idx >= m_icon_list.Length ) {
			return;
		}
		
		if( m_icon_list[_idx].m_icon_obj != null ) {
			Destroy(m_icon_list[_idx].m_icon_obj);
			m_icon_list[_idx].m_icon_obj = null;
		}
	}

	/// <summary>
	/// Switches from the list to the 3D view behind a fade and relabels the confirm button with
	/// text variant 1.
	/// </summary>
	private IEnumerator ToTurtleView()
	{
		GameManager.DisableUIControl();
		
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while( MenuFade.IsPlaying() ) {
			yield return null;
		}

		// リストにあるGUIを非表示
		m_SelectRoot.SetActive(false);

		// 3Dモデル
		m_CharaRoot.SetActive(true);
		m_TurtlePanel.gameObject.SetActive(true);
		m_map.SetActive(true);

		// ボタン
		m_ButtonYes.GetComponentInChildren<UILabel>().text = GameDataManager.SystemText.SearchTextString("ttr_btn_chk_turtle",1);
		m_ButtonYes.GetComponentInChildren<MenuCommonButtonSound>().SoundIDOnClick = MenuUtil.SOUND_ID_OK;

		// The screen is set before the camera snap so that Update's easing begins from the snapped
		// position.
		m_screen = Screen.View;

		// アニメーション再生
		foreach( GameObject go in m_turtle_chara_list ) {
			Animation anime = go.GetComponent<Animation>();
			if( anime != null ) {
				anime.Play("std100");
			}
		}

		// カメラ位置更新
		UpdateCamera(-1f);
		
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		while( MenuFade.IsPlaying() ) {
			yield return null;
		}

		GameManager.EnableUIControl();
	}

	private IEnumerator ToTurtleList()
	{
		GameManager.DisableUIControl();
		
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while( MenuFade.IsPlaying() ) {
			yield return null;
		}
		
		m_CharaRoot.SetActive(false);
		m_map.SetActive(false);
		m_TurtlePanel.gameObject.SetActive(false);

		// リストにあるGUIを表示
		m_SelectRoot.SetActive(true);

		// ボタン
		m_ButtonYes.GetComponentInChildren<UILabel>().text = GameDataManager.SystemText.SearchTextString("ttr_btn_chk_turtle",0);
		m_ButtonYes.GetComponentInChildren<MenuCommonButtonSound>().SoundIDOnClick = MenuUtil.SOUND_ID_OK;
		
		m_screen = Screen.List;
		
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		while( MenuFade.IsPlaying() ) {
			yield return null;
		}
		
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// A negative rate snaps the camera onto the target; otherwise it moves a capped fraction of
	/// the way toward it.
	/// </summary>
	private void UpdateCamera( float _frame_rate )
	{
		Vector3 cPos = m_CharaCamera.transform.localPosition;
		Quaternion cRot = m_CharaCamera.transform.localRotation;
		// The target is the selected model's local position plus the offset object's local
		// position, and the rotation is the offset's local rotation.
		Vector3 tPos = m_turtle_chara_list[m_sel_ttr_idx].transform.localPosition + m_CameraOfs.transform.localPosition;
		Quaternion tRot = m_CameraOfs.transform.localRotation;
		if( _frame_rate < 0 ) {
			m_CharaCamera.transform.localPosition = tPos;
			m_CharaCamera.transform.localRotation = tRot;
			return;
		}
		
		// The fraction is capped at 1, so a long frame can only reach the target, never overshoot
		// it.
		m_CharaCamera.transform.localPosition = Vector3.Lerp(cPos, tPos, Mathf.Min(m_CameraLerp * _frame_rate, 1f));
		m_CharaCamera.transform.localRotation = Quaternion.Slerp(cRot, tRot, Mathf.Min(m_CameraLerp * _frame_rate, 1f));
	}

	/// <summary>
	/// 亀ステータス登録.
	/// </summary>
	/// <param name="_no">_no.</param>
	private void SetTurtleStatus( int _no )
	{
		// The number is 1-based; if no turtle is found, the labels keep their earlier text.
		GDSTurtleRace.Turtle turtle = GameDataManager.TurtleRace.SearchTurtle((uint)_no);
		if( turtle == null ) {
			return;
		}
		
		string org = GameDataManager.SystemText.SearchTextString("ttr_detail_name");
		org = org.Replace("<T_NO>", _no.ToString());
		org = org.Replace("<T_NAME>", turtle.name);
		org = org.Replace("<T_LV>", turtle.lv.ToString());
		m_LabelTurtleTitle.text = org;
		m_LabelTurtleChara.text = turtle.pers_name;
		
		// The current race order indexes status from 0, so turtle 1 reads slot 0; the status value
		// selects the variant of the "ttr_cond" text.
		GDSTurtleRace.Status stt = GameDataManager.TurtleRace.CurrentOrder.GetTurtleStatus(_no - 1);
		m_LabelTurtleCond.text = GameDataManager.SystemText.SearchTextString("ttr_cond", (int)stt);
	}

	/// <summary>
	/// 賭け表示.
	/// </summary>
	private IEnumerator ShowBet()
	{
		// The screen becomes Bet at once, so confirm taps go to the bet branch even during the
		// open animation.
		GameManager.DisableUIControl();
		m_screen = Screen.Bet;
		
		// The confirm and cancel buttons stay hidden until the bet panel's open animation
		// completes.
		m_ButtonYes.SetActive(false);
		m_ButtonNo.SetActive(false);
		
		m_BetBgPanel.gameObject.SetActive(true);
		m_BetPanel.gameObject.SetActive(true);
		m_SelPanel.gameObject.SetActive(true);
		
		if( m_mode == MenuMode.Single ) {
			m_SelWinInfo.SetMode(false);
			m_SelWinInfo.SetTurtle1st( GameDataManager.TurtleRace.SearchTurtle((uint)(m_sel_lst_idx + 1)) );
			m_SelWinInfo.SetRate( m_icon_list[m_sel_lst_idx].m_rate );
			// -1 shows a dash for the amount until BetFinish writes the placed bet.
			m_SelWinInfo.SetBet(-1);
		} else {
			int no1; int no2;
			GDSTurtleRace.GetIdxToChain(m_sel_lst_idx, out no1, out no2);
			m_SelWinInfo.SetMode(true);
			m_SelWinInfo.SetTurtle1st( GameDataManager.TurtleRace.SearchTurtle((uint)no1) );
			m_SelWinInfo.SetTurtle2nd( GameDataManager.TurtleRace.SearchTurtle((uint)no2) );
			m_SelWinInfo.SetRate( m_icon_list[m_sel_lst_idx].m_rate );
			m_SelWinInfo.SetBet(-1);
		}

		// Resets the amount to the minimum and reads the current money, so each opening starts
		// fresh.
		m_BetWinInfo.Setup();

		bool is_end = false;
		// Only the bet panel's animation is waited on; the select panel has no callback.
		AnimeIn( m_BetPanel.gameObject, () => is_end = true );
		AnimeIn( m_SelPanel.gameObject, null );	// おまけ

		while( !is_end ) {
			yield return null;
		}
		
		// ボタンを表示
		m_ButtonYes.SetActive(true);
		// Relabels the confirm button for placing the bet and gives it its own click sound.
		m_ButtonYes.GetComponentInChildren<UILabel>().text = GameDataManager.SystemText.SearchTextString("ttr_btn_bet_ok");
		m_ButtonYes.GetComponentInChildren<MenuCommonButtonSound>().SoundIDOnClick = 20083;
		m_ButtonNo.SetActive(true);
		m_ButtonNo.GetComponentInChildren<UILabel>().text = GameDataManager.SystemText.SearchTextString("sys_can", 1);
		
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// 賭け非表示.
	/// </summary>
	private IEnumerator HideBet()
	{
		// Returns the screen to List before the panels animate out, so the next confirm tap goes
		// back to the list branch.
		GameManager.DisableUIControl();
		m_screen = Screen.List;
		
		m_ButtonYes.SetActive(false);
		m_ButtonNo.SetActive(false);
		
		bool is_end = false;
		AnimeOut( m_BetPanel.gameObject, () => is_end = true );
		AnimeOut( m_SelPanel.gameObject, null );	// おまけ
		
		while( !is_end ) {
			yield return null;
		}

		// The panels are deactivated only after the out animation completes, so it can play fully.
		m_BetBgPanel.gameObject.SetActive(false);
		m_BetPanel.gameObject.SetActive(false);
		m_SelPanel.gameObject.SetActive(false);
		
		// ボタンを表示
		m_ButtonYes.SetActive(true);
		m_ButtonYes.GetComponentInChildren<UILabel>().text = GameDataManager.SystemText.SearchTextString("ttr_btn_chk_turtle",0);
		m_ButtonYes.GetComponentInChildren<MenuCommonButtonSound>().SoundIDOnClick = MenuUtil.SOUND_ID_OK;
		m_ButtonNo.SetActive(true);
		m_ButtonNo.GetComponentInChildren<UILabel>().text = GameDataManager.SystemText.SearchTextString("sys_can",1);
		
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// アニメを開く.
	/// </summary>
	/// <param name="_obj">_obj.</param>
	/// <param name="_dlg">_dlg.</param>
	private MenuCommonAnimation AnimeIn( GameObject _obj, System.Action _dlg )
	{
		// Plays entry 0 of the object's animation list at full alpha; passing null for the
		// callback replaces any earlier one.
		MenuCommonAnimation animation = _obj.GetComponent<MenuCommonAnimation>();
		animation.PlayListIndex = 0;
		animation.BaseAlpha = 1.0f;
		animation.OnCompeteFunc = _dlg;
		animation.RefreshTween();
		return animation;
	}

	/// <summary>
	/// アニメを閉じる.
	/// </summary>
	/// <param name="_obj">_obj.</param>
	/// <param name="_dlg">_dlg.</param>
	private MenuCommonAnimation AnimeOut( GameObject _obj, System.Action _dlg )
	{
		MenuCommonAnimation animation = _obj.GetComponent<MenuCommonAnimation>();
		// Same as AnimeIn but plays entry 1, the closing animation.
		animation.PlayListIndex = 1;
		animation.BaseAlpha = 1.0f;
		animation.OnCompeteFunc = _dlg;
		animation.RefreshTween();
		return animation;
	}
	
	/// <summary>
	/// 賭けた時の処理.
	/// </summary>
	private void BetFinish()
	{
		// お金の更新
		MenuMainStatus.UpdateGold(PlayDataManager.PlayerData.Money);
		// Runs after the bet panel has animated out: the gold display and the select window's
		// amount show the new values.
		m_SelWinInfo.SetBet(m_BetWinInfo.BetNum);
		m_ButtonYes.SetActive(false);
		m_ButtonNo.SetActive(false);
		
		m_BetPanel.gameObject.SetActive(false);
		
		string msg = GameDataManager.SystemText.SearchTextString("ttr_bet_end");
		m_tch_wait_win.ResetParam();
		m_tch_wait_win.IsAutoResize = true;
		m_tch_wait_win.WinText.text = msg;
		m_tch_wait_win.Win.transform.localPosition = new Vector3(320,-732);

		// Closing the message plays the select panel out and deactivates it once that animation
		// ends.
		m_tch_wait_win.OnHide = delegate() {
			AnimeOut( m_SelPanel.gameObject, delegate() {
				m_SelPanel.gameObject.SetActive(false);
			});
		};
		
		// The menu ends with true only after the message finishes, which is how the caller learns
		// a bet was placed.
		m_tch_wait_win.OnFinish = delegate() {
			m_coroutiner.Start( EndMenu(true) );
		};
		
		m_coroutiner.Start(m_tch_wait_win.Show());
	}
}
