/*
 * Runs the town turtle-race counter screen as one long coroutine, stepped each frame by Update
 * through m_coroutiner. Play copies the player's saved race entry into m_base_data and starts
 * Loop. Loop asks the server for the result of an existing bet (Wait mode, with a countdown) or
 * for a new lottery table (Top mode), then loads the talk window, NPC and BGM, animates the
 * matching panels in, and spins until m_is_loop goes false. The back button, the select screen's
 * callback, ToResult and a failed WaitToResult end that idle phase, after which Loop runs the
 * reward check, animates out, restores the banner and BGM, and destroys this object. m_mode is
 * shared state: UpdateTime switches Wait to Result when the countdown reaches zero, and the In/Out
 * helpers choose panels from it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// タウンミニタートルクラス
/// </summary>
public class TownTurtle : MonoBehaviour
{
	/// <summary>
	/// Panel references are set in the inspector; m_TopBgPanel is the shared background, and
	/// FadeInChildren/FadeOutChildren skip it so that only Loop's own TownInstitutionAnime fade
	/// controls it.
	/// </summary>
	[SerializeField] private UIPanel m_TopBgPanel;
	[SerializeField] private GameObject m_TopInfoPanel;
	[SerializeField] private GameObject m_TopPanel;
	[SerializeField] private UIPanel m_WaitPanel;
	[SerializeField] private UIPanel m_ResultTelopPanel;
	[SerializeField] private GameObject m_Result2Panel;
	[SerializeField] private UIPanel m_ReservePanel;
	[SerializeField] private UIPanel m_SelectPanel;
	[SerializeField] private UIPanel m_CommonPanel;
	[SerializeField] private UIFont m_FontSkip;
	[SerializeField] private UILabelGradation m_ExpRateSingleLabel;
	[SerializeField] private UILabelGradation m_ExpRateChainLabel;
	[SerializeField] private UILabelGradation m_LabelResvTimeHour;
	[SerializeField] private UILabelGradation m_LabelResvTimeMinu;
	[SerializeField] private TownTurtleSelect.SelectInfo m_SelInfoWin;
	[SerializeField] private GameObject m_ButtonCheckResult;
	[SerializeField] private ResultInfo m_ResultInfo;
	[SerializeField] private GameObject m_ResultTitlePanel;
	[SerializeField] private GameObject m_ResultWinPanel;
	[SerializeField] private GameObject m_ResultLosePanel;

	/// <summary>
	/// Talk ids passed to GDSTalkText.LoadNormalTalk: TOP_TALK_ID is loaded by TopIn, CHK_TALK_ID
	/// by ResultIn in Wait mode, and RET_TALK_ID by ResultIn in Result mode and by WaitToResult.
	/// </summary>
	public const int TOP_TALK_ID = 101;
	public const int SEL_TALK_ID = 102;
	public const int CHK_TALK_ID = 103;
	public const int RET_TALK_ID = 104;

	/// <summary>
	/// Item granted locally in Loop and sent as mount in ToResult once TurtleClearNum is at least
	/// 10 and the inventory holds none of it.
	/// </summary>
	public const uint TURTLE_RIDE_ITEM_ID = 61700011;

	/// <summary>
	/// Custom coroutine runner pumped once per frame in Update; everything started on it, Loop
	/// included, advances only while this component updates, unlike the Unity StartCoroutine calls
	/// in RunMoney, PlayMoney and ToResult.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();
	/// <summary>
	/// Keeps Loop's idle phase spinning; clearing it lets Loop continue into its closing sequence.
	/// </summary>
	private bool m_is_loop = true;
	private uint m_npc_id;
	private uint m_town_id;
	private PlazaChara m_plaza_chara;
	private TownBanner m_banner;

	/// <summary>
	/// Top: no bet is pending and the entry screen is shown. Wait: a bet exists and its race time
	/// has not run out. Result: the time is over and the result can be checked.
	/// </summary>
	public enum MenuMode
	{
		Top,
		Wait,
		Result,
	};

	/// <summary>
	/// Local copy of PlayDataManager.PlayerData.Turtle taken in Play and recopied whenever the
	/// saved entry changes; its IsExist decides whether Loop asks for a race result or a new
	/// lottery.
	/// </summary>
	private GDDPlayerData.TurtleRace m_base_data = new GDDPlayerData.TurtleRace();
	private MenuMode m_mode;
	private MenuTouchWaitWindow m_tch_wait_win = null;
	/// <summary>
	/// Seconds left until the race result is available, taken from the server's result time;
	/// UpdateTime counts it down by frame time and clamps it at 0.
	/// </summary>
	private double m_reserve_time;
	private MenuGameDataUtil.TurtleRaceResultInfo m_race_result = null;
	private SoundData m_bgm = null;
	/// <summary>
	/// True while PlayMoney's storing animation runs; set by RunMoney and cleared when
	/// PlayStoringMoney finishes.
	/// </summary>
	public bool m_money_busy = false;

	/// <summary>
	/// Labels for the bet summary on the result screen, split into a single-bet group and a
	/// two-turtle chain group.
	/// </summary>
	[System.Serializable]
	public class ResultInfo
	{
		public GameObject m_SingleParent = null;
		public GameObject m_ChainParent = null;
		public UILabelGradation m_LabelSingleExpName1st = null;
		public UILabelGradation m_LabelSingleRetName1st = null;
		public UILabelGradation m_LabelSingleBetRate = null;
		public UILabelGradation m_LabelSingleBetNum = null;
		public UILabelGradation m_LabelChainExpName1st = null;
		public UILabelGradation m_LabelChainRetName1st = null;
		public UILabelGradation m_LabelChainExpName2nd = null;
		public UILabelGradation m_LabelChainRetName2nd = null;
		public UILabelGradation m_LabelChainBetRate = null;
		public UILabelGradation m_LabelChainBetNum = null;

		/// <summary>
		/// Activates only the group that matches IsSingle and fills the expected names from the
		/// bet's selections. A finisher name is written only when the result is non-null and holds
		/// a nonzero turtle id, so otherwise that label keeps its previous text. The rate goes
		/// through GetRateText and the stake through ToString.
		/// </summary>
		public void Setup(GDDPlayerData.TurtleRace _play_data, MenuGameDataUtil.TurtleRaceResultInfo _race_result)
		{
			GDSTurtleRace tur = GameDataManager.TurtleRace;
			m_SingleParent.SetActive(_play_data.IsSingle);
			m_ChainParent.SetActive(_play_data.IsSingle == false);
			if (_play_data.IsSingle)
			{
				m_LabelSingleExpName1st.text = tur.SearchTurtle(_play_data.sel_1st_id).name;
				if (_race_result != null && _race_result.ret_1st != 0)
				{
					m_LabelSingleRetName1st.text = tur.SearchTurtle(_race_result.ret_1st).name;
				}
				m_LabelSingleBetRate.text = TownTurtle.GetRateText(_play_data.bet_rate);
				m_LabelSingleBetNum.text = _play_data.bet_num.ToString();
			}
			else
			{
				m_LabelChainExpName1st.text = tur.SearchTurtle(_play_data.sel_1st_id).name;
				m_LabelChainExpName2nd.text = tur.SearchTurtle(_play_data.sel_2nd_id).name;
				if (_race_result != null && _race_result.ret_1st != 0)
				{
					m_LabelChainRetName1st.text = tur.SearchTurtle(_race_result.ret_1st).name;
				}
				if (_race_result != null && _race_result.ret_2nd != 0)
				{
					m_LabelChainRetName2nd.text = tur.SearchTurtle(_race_result.ret_2nd).name;
				}
				m_LabelChainBetRate.text = TownTurtle.GetRateText(_play_data.bet_rate);
				m_LabelChainBetNum.text = _play_data.bet_num.ToString();
			}
		}
	};

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		// Advances every coroutine in m_coroutiner by one step per frame; without this call none
		// of the screen's flow would progress.
		m_coroutiner.MoveNext();
	}

	/// <summary>
	/// ボタンタップ時のイベント受信.
	/// </summary>
	/// <param name="_obj"></param>
	void OnButtonClick(GameObject _obj)
	{
		// Dispatches on the clicked object's name: the result frame starts the result sequence,
		// race_join1 opens selection in single mode, and any other name falls through to chain
		// mode.
		if(_obj.name == "frame")
		{
			m_coroutiner.Start(ToResult());
		}
		else if(_obj.name == "race_join1")
		{
			m_coroutiner.Start(ToTurtleSelect(TownTurtleSelect.MenuMode.Single));
		}
		else
		{
			m_coroutiner.Start(ToTurtleSelect(TownTurtleSelect.MenuMode.Chain));
		}
	}

	/// <summary>
	/// バックボタンタップ時のイベント受信.
	/// </summary>
	/// <param name="_obj"></param>
	void OnCancelClick(GameObject _obj)
	{
		// Ends Loop's idle phase; Loop then runs its exit sequence and destroys this object.
		m_is_loop = false;
	}

	/// <summary>
	/// プレイ開始.
	/// </summary>
	/// <param name="_npc_id"></param>
	/// <param name="_town_id"></param>
	public void Play(uint _npc_id, uint _town_id)
	{
		// Stores the ids used later for talk loading and the NPC config, and snapshots the saved
		// entry. Input stays disabled until Loop has finished the intro animation and calls
		// EnableUIControl.
		m_npc_id = _npc_id;
		m_town_id = _town_id;
		m_base_data.Copy(PlayDataManager.PlayerData.Turtle);
		// ゲームの操作を受け付けないようにする
		GameManager.DisableUIControl();
		m_coroutiner.Start (Loop());
	}

	/// <summary>
	/// Plays Play_In on every TownInstitutionAnime2 under _obj except the background panel and
	/// counts completions in the callbacks. It yields each frame until the count reaches the number
	/// of components found, then calls _finish; with no such components, _finish runs on the first
	/// step.
	/// </summary>
	private IEnumerator FadeInChildren(GameObject _obj, System.Action _finish = null)
	{
		TownInstitutionAnime2[] ch = _obj.GetComponentsInChildren<TownInstitutionAnime2>();
		int cnt = 0;
		if (ch.Length > 0)
		{
			for (int i=0; i < ch.Length; ++i)
			{
				if (ch[i].gameObject != m_TopBgPanel.gameObject)
				{
					ch[i].Play_In(()=>
					{
						cnt++;
					});
				}
			}
			while (cnt < ch.Length)
			{
				yield return null;
			}
		}
		if (_finish != null)
		{
			_finish();
		}
	}

	/// <summary>
	/// Mirror of FadeInChildren using Play_Out; callers usually deactivate the panel in _finish
	/// once the out animation completes.
	/// </summary>
	private IEnumerator FadeOutChildren(GameObject _obj, System.Action _finish = null)
	{
		TownInstitutionAnime2[] ch = _obj.GetComponentsInChildren<TownInstitutionAnime2>();
		int cnt = 0;
		if (ch.Length > 0)
		{
			for (int i=0; i < ch.Length; ++i)
			{
				if (ch[i].gameObject != m_TopBgPanel.gameObject)
				{
					ch[i].Play_Out(()=>
					{
						cnt++;
					});
				}
			}
			while (cnt < ch.Length)
			{
				yield return null;
			}
		}
		if (_finish != null)
		{
			_finish();
		}
	}

	/// <summary>
	/// Runs the bag's money animation on Unity's own scheduler rather than m_coroutiner, then
	/// clears the busy flag.
	/// </summary>
	private IEnumerator PlayMoney(PrizeInBag _bag, Transform _trans)
	{
		yield return StartCoroutine(_bag.PlayStoringMoney(_trans));
		m_money_busy = false;
	}

	private void RunMoney(PrizeInBag _bag, Transform _trans)
	{
		// Sets the flag before starting, so anything polling m_money_busy sees it at once.
		m_money_busy = true;
		StartCoroutine(PlayMoney(_bag, _trans));
	}

	private IEnumerator Loop()
	{
		// Pushes the notice banner text here and pops it as the very last step, so the pair
		// brackets the whole screen.
		NoticeBanner.PushBaseText(NoticeBanner.MsgType.TurtleClear);
		m_TopBgPanel.gameObject.SetActive(true);
		TownInstitutionAnime bg_anime = m_TopBgPanel.GetComponent<TownInstitutionAnime>();
		if(bg_anime != null)
		{
			bg_anime.Play(TownInstitutionAnime.AnimeType.FadeIn);
		}

		// Carried through both server branches; if neither succeeds it stays false, the whole
		// screen body is skipped, and flow jumps to the background fade-out and destroy.
		bool result = false;
		// A saved bet exists, so its race result is fetched. On success the screen starts in Wait
		// mode with the server's remaining time. On failure the saved selections are zeroed and
		// recopied, and the check below re-tests IsExist on that cleared copy.
		if(m_base_data.IsExist)
		{
			GameManager.EnableNetLoading();
			// プレイ時
			bool is_wait = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.default_erorr;
			m_coroutiner.Start(MenuGameDataUtil.SendTurtleRaceResultCoroutine(
			delegate(bool b, MenuGameDataUtil.TurtleRaceResultInfo info, NetErrorCode.ErrorCode err)
			{
				result = b;
				is_wait = false;
				m_race_result = info;
				error_code = err;
			}));
			// The callback clears is_wait; this loop polls it once per frame, the same pattern
			// used for every server call here.
			while(is_wait)
			{
				yield return null;
			}
			if(result)
			{
				// リザルト処理
				m_reserve_time = m_race_result.time;
				m_mode = MenuMode.Wait;
			}
			else
			{
				PlayDataManager.PlayerData.Turtle.sel_1st_id = 0;
				PlayDataManager.PlayerData.Turtle.sel_2nd_id = 0;
				m_base_data.Copy(PlayDataManager.PlayerData.Turtle);
			}
			GameManager.DisableNetLoading();
		}
		// Not an else: it runs after the branch above may have cleared the entry. It requests a
		// lottery table id and stores the matching order as CurrentOrder, which TopIn reads for
		// its odds; failure shows a retry message and leaves result false.
		if(!m_base_data.IsExist)
		{
			GameManager.EnableNetLoading();
			// サーバーアクセス(抽選)
			uint tbl_id = 0;
			bool is_wait = true;
			m_coroutiner.Start(MenuGameDataUtil.SendTurtleLotteryCoroutine(
			delegate(bool b, uint id)
			{
				result = b;
				is_wait = false;
				tbl_id = id;
			}));
			while(is_wait)
			{
				yield return null;
			}
			if(result)
			{
				GameDataManager.TurtleRace.CurrentOrder = GameDataManager.TurtleRace.SearchOrder(tbl_id);
			}
			else
			{
				NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
			}
			m_mode = MenuMode.Top;
			GameManager.DisableNetLoading();
		}

		// Each prefab is loaded, instanced and then removed from MenuResourceManager right away;
		// the touch-wait window is parented beside this object and reused later by ToResult.
		if(result)
		{
			GameManager.EnableNetLoading();
			// 表示用の初期設定やサーバーアクセス以外の事前データ取得など
			// タッチウェイトウィンドウリソース取得
			MenuResourceManager.LoadResource("TouchWaitWindow");
			while(!MenuResourceManager.IsLoadedResource("TouchWaitWindow"))
			{
				yield return null;
			}
			m_tch_wait_win = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
			m_tch_wait_win.transform.parent = transform.parent;
			MenuResourceManager.RemoveResource("TouchWaitWindow");

			// プレイヤーキャラ＆モンスターリソース取得
			MenuResourceManager.LoadResource("PlazaChara");
			while(!MenuResourceManager.IsLoadedResource("PlazaChara"))
			{
				yield return null;
			}
			m_plaza_chara = MenuResourceManager.CreateGameObject<PlazaChara>("PlazaChara");
			MenuResourceManager.RemoveResource("PlazaChara");

			// BGM対策
			m_bgm = SoundManager.GetBGM();
			m_bgm.Pause(true, 1.0f);
			while (SoundManager.IsFadingVolumeBGM())
			{
				yield return null;
			}
			SoundUtil.PlayBGM("bgm_turtle_race", 1.0f, 0.0f, 0.0f);
			GameManager.DisableNetLoading();

			// NPCの初期ポーズ設定
			m_banner = FindObjectOfType(typeof(TownBanner)) as TownBanner;

			// The banner is detached from its parent while the screen is open and reattached to
			// banner_parent on exit.
			Transform banner_parent = m_banner.transform.parent;
			m_banner.transform.parent = null;

			GDSNPCConfig.Npc npc = GameDataManager.NPCConfig.SearchNpcConfig(m_npc_id);
			if (npc != null)
			{
				// Places the NPC on the common panel at a fixed local offset, zeroes its first
				// child's offset and turns off touch on it.
				Common.Utility.ResetTransform(m_plaza_chara.transform, m_CommonPanel.transform);
				m_plaza_chara.transform.localPosition = new Vector3(48.0f, -154.0f);
				m_plaza_chara.Setup(npc, m_FontSkip, null, null, null);
				m_plaza_chara.transform.GetChild(0).transform.localPosition = Vector3.zero;
				m_plaza_chara.EnableTouch = false;
			}

			// 表示
			UpdateTime(true);
			// Redirects MenuBug's back button to OnCancelClick on this object; its icon state is
			// pushed here and popped on exit.
			MenuBug bug = FindObjectOfType(typeof(MenuBug)) as MenuBug;
			if(bug != null)
			{
				bug.PushIconInfo();
				bug.BackEventObjReceiver = gameObject;
				bug.BackEventName = "OnCancelClick";
				bug.BackSEId = MenuBug.SE_BACK_ID;
			}
			// Hides the main sub-menus while the screen is open, plus the back entry in Result
			// mode; the same mask is passed to ResetMenuStateHide on exit.
			MenuStateCtrl.MenuMask bug_mask = MenuStateCtrl.MenuMask.SubMenuMain | MenuStateCtrl.MenuMask.SubMenuMyChara | MenuStateCtrl.MenuMask.SubMenuProp | MenuStateCtrl.MenuMask.SubMenuMake;
			if(m_mode == MenuMode.Result)
			{
				bug_mask |= MenuStateCtrl.MenuMask.SubMenuBack;
			}
			MenuStateCtrl.SetMenuStateHide(bug_mask);
			bool is_in = false;
			// Top mode shows the entry screen; Wait and Result share ResultIn, which picks its
			// panels from m_mode.
			if(m_mode == MenuMode.Top)
			{
				m_coroutiner.Start(TopIn(()=>
				{
					is_in = true;
				}));
			}
			else
			{
				m_coroutiner.Start(ResultIn(()=>
				{
					is_in = true;
				}));
			}
			while(!is_in)
			{
				yield return null;
			}
			GameManager.EnableUIControl();
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.TURTLE, 0);
			m_is_loop = true;
			// Idle phase: the countdown label is refreshed each frame until something clears
			// m_is_loop.
			while(m_is_loop)
			{
				UpdateTime(false);
				yield return null;
			}
			GameManager.DisableUIControl();

			// 終了チェック
			if(m_mode == MenuMode.Result && PlayDataManager.PlayerData.TurtleClearNum >= 10 && PlayDataManager.InventoryStatus.GetItemNum(TURTLE_RIDE_ITEM_ID) == 0)
			{
				// 騎獣入手処理
				PlayDataManager.InventoryStatus.AddItem(TURTLE_RIDE_ITEM_ID, 1, 0);
				// This block runs only after a result was viewed, with at least 10 clears and no
				// ride item owned, and after the item has been added locally.
				bool is_wait = true;
				// Hides the main status and fades out all four result panels, each deactivating
				// itself when its out animation completes.
				MenuMainStatus.PlayAnimeOut();
				m_coroutiner.Start(FadeOutChildren(m_ResultTitlePanel, ()=>{ m_ResultTitlePanel.SetActive(false); }));
				m_coroutiner.Start(FadeOutChildren(m_ResultWinPanel, ()=>{ m_ResultWinPanel.SetActive(false); }));
				m_coroutiner.Start(FadeOutChildren(m_ResultLosePanel, ()=>{ m_ResultLosePanel.SetActive(false); }));
				m_coroutiner.Start(FadeOutChildren(m_Result2Panel, ()=>{ m_Result2Panel.SetActive(false); }));
				while (!is_wait)
				{
					yield return null;
				}

				// アイテム獲得演出
				MenuResourceManager.LoadResource("PrizeInBag");
				while(!MenuResourceManager.IsLoadedResource("PrizeInBag"))
				{
					yield return null;
				}
				// The prize bag is parented beside this object, and its iterators are stepped by
				// hand one step per frame, so they run inside Loop's own stepping.
				PrizeInBag prize = MenuResourceManager.CreateGameObject<PrizeInBag>("PrizeInBag");
				MenuResourceManager.RemoveResource("PrizeInBag");
				prize.transform.parent = transform.parent;
				prize.SePopupItem = 20214;
				IEnumerator itr = prize.ViewItemIcon(new Vector2(320.0f, -568.0f), new Vector3(150.0f, 150.0f, 1.0f), TURTLE_RIDE_ITEM_ID);
				while (itr.MoveNext())
				{
					yield return null;
				}
				MenuResourceManager.LoadResource("MenuGet");
				while(!MenuResourceManager.IsLoadedResource("MenuGet"))
				{
					yield return null;
				}
				// Shows the got-item window with the ride text and waits until it reports IsEnd
				// before destroying it.
				MenuGet menu_get = MenuResourceManager.CreateGameObject("MenuGet").GetComponent<MenuGet>();
				MenuResourceManager.RemoveResource("MenuGet");
				menu_get.transform.parent = transform.parent;
				menu_get.CameraDepth = MenuGet.Depth.Talk;
				menu_get.ViewGotItemWindow(GameDataManager.SystemText.SearchTextString("ttr_ret_ride_get"));
				while(!menu_get.IsEnd)
				{
					yield return null;
				}
				Destroy(menu_get.gameObject);
				IEnumerator itr_store_item = prize.PlayStoringItemSprite(transform.parent);
				while (itr_store_item.MoveNext())
				{
					yield return null;
				}

				// Fixed 2-second pause measured by subtracting frame time.
				float time = 2.0f;
				while (time > 0.0f)
				{
					time -= Time.deltaTime;
					yield return null;
				}

				if (prize != null)
				{
					Destroy(prize.gameObject);
				}
				// Refreshes local flags, shows any reserved unlock message, then brings the main
				// status display back.
				PlayDataManager.FlagStatus.UpdateLocalFlag(false);
				PlayDataManager.FlagStatus.ShowReservedUnlockMessage();
				MenuMainStatus.PlayAnimeIn();
			}

			// Separate from the reward block: runs whenever the clear count is at least 10, in any
			// mode, and waits until the achievement coroutine is no longer in m_coroutiner.
			if (PlayDataManager.PlayerData.TurtleClearNum >= 10)
			{
				int id = m_coroutiner.Start(GameManager.UnlockAchievement(GooglePlayUtility.Achievement.WIN_TURTLERACE_10, "achievement_clear_turtle01"));
				while (m_coroutiner.IsExist(id))
				{
					yield return null;
				}
			}

			// The exit animation follows m_mode as it is now, which UpdateTime may have switched
			// to Result since the intro.
			bool is_out = false;
			if(m_mode == MenuMode.Top)
			{
				m_coroutiner.Start(TopOut(()=>
				{
					is_out = true;
				}));
			}
			else
			{
				m_coroutiner.Start(ResultOut(()=>
				{
					is_out = true;
				}));
			}
			while(!is_out)
			{
				yield return null;
			}
			// Adds the back entry if m_mode became Result during the idle phase, so the reset also
			// covers what WaitToResult hid.
			if(m_mode == MenuMode.Result)
			{
				bug_mask |= MenuStateCtrl.MenuMask.SubMenuBack;
			}
			MenuStateCtrl.ResetMenuStateHide(bug_mask);
			if(bug != null)
			{
				bug.PopIconInfo();
			}

			// ToTurtleSelect fades the screen out; if that fade is still in effect, it is undone
			// here before the banner and BGM are restored.
			if (MenuFade.IsFadeOut())
			{
				MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
				while (MenuFade.IsPlaying())
				{
					yield return null;
				}
			}

			m_banner.transform.parent = banner_parent;
			m_banner.Depth = TownBanner.CameraDepth.Normal;
			// Fades the race BGM to zero over half a second before resuming the paused BGM.
			SoundManager.FadeVolumeBGM(0.0f, 0.5f);
			while (SoundManager.IsFadingVolumeBGM())
			{
				yield return null;
			}

			// BGM対策
			m_bgm.Pause(false, 1.0f);
		}

		// Reached on every path, including a failed server exchange: fades the background out,
		// restores input, destroys the touch-wait window and this object, and pops the banner
		// text.
		if(bg_anime != null)
		{
			bool is_fade = true;
			bg_anime.Play(TownInstitutionAnime.AnimeType.FadeOut, ()=>{ is_fade = false; });
			while(is_fade)
			{
				yield return null;
			}
		}
		// ゲームの操作が受け付けられるようにする
		GameManager.EnableUIControl();

		if (m_tch_wait_win != null)
		{
			Destroy(m_tch_wait_win.gameObject);
			m_tch_wait_win = null;
		}
		Destroy(gameObject);
		NoticeBanner.PopBaseText();
	}

	private IEnumerator ToTurtleSelect(TownTurtleSelect.MenuMode _mode)
	{
		// Fades out, then opens the select prefab and hands it end_dlg. If the select screen
		// reports true, the saved entry changed, so m_base_data is recopied and the idle loop
		// ends; on false the loop keeps running. This coroutine ends right after Play, leaving the
		// select screen to run itself.
		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while(MenuFade.IsPlaying())
		{
			yield return null;
		}

		MenuResourceManager.LoadResource("TownTurtleSelect");
		while(!MenuResourceManager.IsLoadedResource("TownTurtleSelect"))
		{
			yield return null;
		}
		GameObject select = MenuResourceManager.CreateGameObject("TownTurtleSelect");
		MenuResourceManager.RemoveResource("TownTurtleSelect");
		System.Action<bool> end_dlg =
		delegate(bool b)
		{
			if(b)
			{
				// プレイ中に変更されてる
				m_base_data.Copy(PlayDataManager.PlayerData.Turtle);
				m_is_loop = false;
			}
		};
		TownTurtleSelect tur_sel = select.GetComponentInChildren<TownTurtleSelect>();
		tur_sel.Play(_mode, transform.root.gameObject, m_npc_id, m_town_id, end_dlg);
		yield break;
	}

	private IEnumerator ToResult()
	{
		// Uses m_race_result as set by Loop or WaitToResult. IsSuccess on the bet decides win; a
		// win fills the rate and winning amount into the message placeholders and adds the amount
		// to Money at once.
		m_ResultInfo.Setup(m_base_data, m_race_result);

		bool win = false;
		string text = string.Empty;
		if(m_race_result.IsSuccess(m_base_data))
		{
			win = true;
			float rate = m_base_data.bet_rate;
			text = GameDataManager.SystemText.SearchTextString("ttr_ret_msg", 0);
			text = text.Replace("<T_RATE>", GetRateText(rate));
			text = text.Replace("<T_MOENY>", m_race_result.winning_amount.ToString());
			PlayDataManager.PlayerData.Money += m_race_result.winning_amount;
		}
		else
		{
			text = GameDataManager.SystemText.SearchTextString("ttr_ret_msg", 1);
		}
		// 処理終了
		PlayDataManager.PlayerData.Turtle.Init();
		m_base_data.Copy(PlayDataManager.PlayerData.Turtle);
		// クエストチェック用なので通信エラー関係なく保存する.
		PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);

		// クロノトリガー騎獣送信.
		bool is_mount_send = false;
		// Asks the server to set the ride item as mount when the clear threshold is met, the item
		// is not owned and no mount is set. The callback clears is_mount_send whatever its
		// outcome, and the end of this method waits on it.
		if (PlayDataManager.PlayerData.TurtleClearNum >= 10 &&
		    PlayDataManager.InventoryStatus.GetItemNum(TURTLE_RIDE_ITEM_ID) == 0 && 
		    PlayDataManager.PlayerData.MountItem == 0)
		{
			is_mount_send = true;
			m_coroutiner.Start(MenuGameDataUtil.SetMountItemCoroutine(TURTLE_RIDE_ITEM_ID,
				delegate (bool flg)
				{
					is_mount_send = false;
				}
			));
		}

		// Fades out the select, telop and common panels, then shows the title and result2 panels
		// and waits until both report their fade-in.
		m_SelectPanel.GetComponent<TownInstitutionAnime>().Play(TownInstitutionAnime.AnimeType.FadeOut, ()=>{ m_SelectPanel.gameObject.SetActive(false); });
		m_ResultTelopPanel.GetComponent<TownInstitutionAnime>().Play(TownInstitutionAnime.AnimeType.FadeOut, ()=>{ m_ResultTelopPanel.gameObject.SetActive(false); });
		m_CommonPanel.GetComponent<TownInstitutionAnime>().Play(TownInstitutionAnime.AnimeType.FadeOut, ()=>{ m_CommonPanel.gameObject.SetActive(false); });
		m_ResultTitlePanel.SetActive(true);
		m_Result2Panel.SetActive(true);
		int inCnt = 0;
		m_coroutiner.Start(FadeInChildren(m_ResultTitlePanel, ()=>{ inCnt++; }));
		m_coroutiner.Start(FadeInChildren(m_Result2Panel, ()=>{ inCnt++; }));
		SoundUtil.PlaySE("se_turtle_result");
		while (inCnt < 2)
		{
			yield return null;
		}

		// Second phase: the title fades out while the win or lose panel fades in; inCnt reaches 2
		// when both callbacks have fired.
		inCnt = 0;
		m_coroutiner.Start(FadeOutChildren(m_ResultTitlePanel, ()=>
		{
			inCnt++;
			m_ResultTitlePanel.SetActive(false);
		}));
		if(win)
		{
			m_ResultWinPanel.SetActive(true);
			m_coroutiner.Start(FadeInChildren(m_ResultWinPanel, ()=>{ inCnt++; }));
			SoundUtil.PlaySE("se_turtle_win");
		}
		else
		{
			m_ResultLosePanel.SetActive(true);
			m_coroutiner.Start(FadeInChildren(m_ResultLosePanel, ()=>{ inCnt++; }));
			SoundUtil.PlaySE("se_turtle_lose");
		}
		while (inCnt < 2)
		{
			yield return null;
		}

		// 完了メッセージ
		bool is_wait = true;
		// Shows the result message in the reused touch-wait window and waits for its OnFinish.
		m_tch_wait_win.ResetParam();
		m_tch_wait_win.IsAutoResize = true;
		m_tch_wait_win.Win.transform.localPosition = new Vector3(320.0f, -830.0f);
		m_tch_wait_win.WinText.text = text;
		m_tch_wait_win.OnFinish = ()=>{ is_wait = false; };
		m_coroutiner.Start(m_tch_wait_win.Show());
		while(is_wait)
		{
			yield return null;
		}

		if(win)
		{
			// 入手演出
			GameManager.DisableUIControl();
			// アイテム獲得演出
			MenuResourceManager.LoadResource("PrizeInBag");
			while(!MenuResourceManager.IsLoadedResource("PrizeInBag"))
			{
				yield return null;
			}
			PrizeInBag prize_money = MenuResourceManager.CreateGameObject<PrizeInBag>("PrizeInBag");
			MenuResourceManager.RemoveResource("PrizeInBag");
			prize_money.transform.parent = transform.parent;
			Camera prizeInBagCamera = prize_money.GetComponentInChildren<Camera>();
			if(prizeInBagCamera != null)
			{
				prizeInBagCamera.depth = 43;
			}

			SoundUtil.PlaySE("se_turtle_trade");
			MenuMainStatus.UpdateGold(PlayDataManager.PlayerData.Money);
			MenuMainStatus.UpdateMainStatusMenu(false);
			StartCoroutine(prize_money.PlayStoringMoney(transform.parent));

			while(prize_money)
			{
				yield return null;
			}

			GameManager.EnableUIControl();
		}

		if (is_mount_send)
		{
			GameManager.DisableUIControl();
			while (is_mount_send)
			{
				yield return null;
			}
			GameManager.EnableUIControl();
		}
		// Ends the idle phase, so Loop runs its reward and exit sequence in Result mode.
		m_is_loop = false;
	}

	private IEnumerator TopIn(System.Action _dlg)
	{
		// Fills the best single and chain odds for CurrentOrder, then loads the top talk text and
		// waits for it. It fades in the info and top panels while the common panel slides in,
		// waits only for m_TopPanel's fade, shows the NPC window and calls _dlg last.
		int single_id = 0;
		float single_rate = 0.0f;
		GameDataManager.TurtleRace.GetTopOdds(GameDataManager.TurtleRace.CurrentOrder, GDSTurtleRace.OddsType.Single, out single_id, out single_rate);
		m_ExpRateSingleLabel.text = GetRateText(single_rate);
		int chain_id = 0;
		float chain_rate = 0.0f;
		GameDataManager.TurtleRace.GetTopOdds(GameDataManager.TurtleRace.CurrentOrder, GDSTurtleRace.OddsType.Chain, out chain_id, out chain_rate);
		m_ExpRateChainLabel.text = GetRateText(chain_rate);

		GDSTalkText.LoadNormalTalk(GameDataManager.DataType.TalkText, m_npc_id, m_town_id, TOP_TALK_ID);
		while(GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}

		m_TopBgPanel.gameObject.SetActive(true);
		m_CommonPanel.gameObject.SetActive(true);
		m_plaza_chara.MenuNPC.SetupWindow(MenuCommonTalkWindow.WindowType.Normal, MenuCommonTalkWindow.Direct.Left, GameDataManager.TalkText.TalkTextList[0].text, m_FontSkip, false, MenuCommonTalkNPC.Type.Normal);

		// フェードイン
		bool is_fade_in = true;
		m_TopInfoPanel.SetActive(true);
		m_TopPanel.SetActive(true);
		m_coroutiner.Start(FadeInChildren(m_TopInfoPanel, null));
		m_coroutiner.Start(FadeInChildren(m_TopPanel, ()=>
		{
			is_fade_in = false;
		}));
		TownInstitutionAnime anime4 = m_CommonPanel.GetComponent<TownInstitutionAnime>();
		anime4.Play(TownInstitutionAnime.AnimeType.SlideIn);
		while (is_fade_in)
		{
			yield return null;
		}
		m_plaza_chara.MenuNPC.ShowWindow(true, false, true, false);			// コルーチン分ずらす

		if (_dlg != null)
		{
			_dlg();	// フェードインコールバック
		}
	}
	private IEnumerator TopOut(System.Action _dlg)
	{
		// フェードアウト
		TownInstitutionAnime anime4 = m_CommonPanel.GetComponent<TownInstitutionAnime>();
		// Fades out the common, info and top panels; only the top panel's completion is counted
		// before _dlg runs.
		anime4.Play(TownInstitutionAnime.AnimeType.FadeOut);

		int fadeCnt = 0;
		m_coroutiner.Start(FadeOutChildren(m_TopInfoPanel, null));
		m_coroutiner.Start(FadeOutChildren(m_TopPanel, ()=>
		{
			fadeCnt++;
		}));

		while (fadeCnt < 1)
		{
			yield return null;
		}

		if (_dlg != null)
		{
			_dlg();	// フェードアウトコールバック
		}
	}

	private IEnumerator ResultIn(System.Action _dlg)
	{
		// Activates the select panel, plus the reserve and wait panels in Wait mode or the result
		// telop and check button otherwise, and loads the CHK or RET talk to match. The check
		// button is turned off in Wait mode. The bet summary is filled, then the slide-ins play
		// and the method waits on anime4's fade-in, which is the wait panel or the telop panel.
		m_TopBgPanel.gameObject.SetActive(true);
		m_SelectPanel.gameObject.SetActive(true);
		if(m_mode == MenuMode.Wait)
		{
			m_ReservePanel.gameObject.SetActive(true);
			m_WaitPanel.gameObject.SetActive(true);
		}
		else
		{
			m_ResultTelopPanel.gameObject.SetActive(true);
			m_ButtonCheckResult.SetActive(true);
		}
		m_CommonPanel.gameObject.SetActive(true);
		// フェードイン
		TownInstitutionAnime anime2 = m_ReservePanel.GetComponent<TownInstitutionAnime>();
		TownInstitutionAnime anime3 = m_SelectPanel.GetComponent<TownInstitutionAnime>();
		TownInstitutionAnime anime4 = null;
		if(m_mode == MenuMode.Wait)
		{
			anime4 = m_WaitPanel.GetComponent<TownInstitutionAnime>();
		}
		else
		{
			anime4 = m_ResultTelopPanel.GetComponent<TownInstitutionAnime>();
		}
		TownInstitutionAnime anime5 = m_CommonPanel.GetComponent<TownInstitutionAnime>();

		if(m_mode == MenuMode.Wait)
		{
			GDSTalkText.LoadNormalTalk(GameDataManager.DataType.TalkText, m_npc_id, m_town_id, CHK_TALK_ID);
			while(GameDataManager.IsLoadingGameData)
			{
				yield return null;
			}
			m_plaza_chara.MenuNPC.SetupWindow(MenuCommonTalkWindow.WindowType.Normal, MenuCommonTalkWindow.Direct.Left, GameDataManager.TalkText.TalkTextList[0].text, m_FontSkip, false, MenuCommonTalkNPC.Type.Normal);
			m_ButtonCheckResult.SetActive(false);
		}
		else
		{
			GDSTalkText.LoadNormalTalk(GameDataManager.DataType.TalkText, m_npc_id, m_town_id, RET_TALK_ID);
			while(GameDataManager.IsLoadingGameData)
			{
				yield return null;
			}
			m_plaza_chara.MenuNPC.SetupWindow(MenuCommonTalkWindow.WindowType.Normal, MenuCommonTalkWindow.Direct.Left, GameDataManager.TalkText.TalkTextList[0].text, m_FontSkip, false, MenuCommonTalkNPC.Type.Normal);
		}

		// Single bets show one turtle and chain bets show both; bet_num is cast to int for the
		// summary window.
		if (m_base_data.IsSingle)
		{
			m_SelInfoWin.SetMode(false);
			m_SelInfoWin.SetTurtle1st(GameDataManager.TurtleRace.SearchTurtle(m_base_data.sel_1st_id));
			m_SelInfoWin.SetRate(m_base_data.bet_rate);
			m_SelInfoWin.SetBet((int)m_base_data.bet_num);
		}
		else
		{
			m_SelInfoWin.SetMode(true);
			m_SelInfoWin.SetTurtle1st(GameDataManager.TurtleRace.SearchTurtle(m_base_data.sel_1st_id));
			m_SelInfoWin.SetTurtle2nd(GameDataManager.TurtleRace.SearchTurtle(m_base_data.sel_2nd_id));
			m_SelInfoWin.SetRate(m_base_data.bet_rate);
			m_SelInfoWin.SetBet((int)m_base_data.bet_num);
		}

		bool is_fade_in = true;
		if(anime2 != null)
		{
			anime2.Play(TownInstitutionAnime.AnimeType.SlideIn);
		}
		if(anime3 != null)
		{
			anime3.Play(TownInstitutionAnime.AnimeType.SlideIn);
		}
		if(anime4 != null)
		{
			anime4.Play(TownInstitutionAnime.AnimeType.FadeIn, ()=>{ is_fade_in = false; });
		}
		if(anime5 != null)
		{
			anime5.Play(TownInstitutionAnime.AnimeType.SlideIn);
		}
		while(is_fade_in)
		{
			yield return null;
		}

		m_plaza_chara.MenuNPC.ShowWindow(true, false, true, false);			// コルーチン分ずらす

		if (_dlg != null)
		{
			_dlg();	// フェードインコールバック
		}
	}
	private IEnumerator ResultOut(System.Action _dlg)
	{
		// フェードアウト
		TownInstitutionAnime anime2 = m_ReservePanel.GetComponent<TownInstitutionAnime>();
		TownInstitutionAnime anime3 = m_SelectPanel.GetComponent<TownInstitutionAnime>();
		TownInstitutionAnime anime4 = null;
		if(m_mode == MenuMode.Wait)
		{
			anime4 = m_WaitPanel.GetComponent<TownInstitutionAnime>();
		}
		else
		{
			anime4 = m_ResultTelopPanel.GetComponent<TownInstitutionAnime>();
		}
		TownInstitutionAnime anime5 = m_CommonPanel.GetComponent<TownInstitutionAnime>();

		int fadeoutCnt = 0;
		m_coroutiner.Start(FadeOutChildren(m_Result2Panel, ()=>
		{
			fadeoutCnt++;
		}));
		m_coroutiner.Start(FadeOutChildren(m_ResultWinPanel, null));
		m_coroutiner.Start(FadeOutChildren(m_ResultLosePanel, null));
		if(anime2 != null)
		{
			anime2.Play(TownInstitutionAnime.AnimeType.FadeOut);
		}
		if(anime3 != null)
		{
			anime3.Play(TownInstitutionAnime.AnimeType.FadeOut);
		}
		if(anime4 != null)
		{
			anime4.Play(TownInstitutionAnime.AnimeType.FadeOut);
		}
		if(anime5 != null)
		{
			anime5.Play(TownInstitutionAnime.AnimeType.FadeOut);
		}
		while (fadeoutCnt < 1)
		{
			yield return null;
		}

		if (_dlg != null)
		{
			_dlg();	// フェードアウトコールバック
		}
	}

	public static string GetRateText(float _rate)
	{
		// Formats with one decimal before the width conversion, which is passed '.' as its char
		// argument; for example 3f becomes "3.0" first.
		return Common.Utility.HalfToWide(_rate.ToString("f1"), new char[]{'.'});
	}

	private void UpdateTime(bool _is_init)
	{
		// Acts only in Wait mode. Counts m_reserve_time down by frame time, clamped at 0, and
		// shows whole hours and leftover minutes: 5430 s gives 5430/3600 = 1.5, shown as "1", and
		// 5430/60 % 60 = 90.5 % 60 = 30.5, shown as "30".
		if(m_mode != MenuMode.Wait)
		{
			return;
		}

		if(m_reserve_time > 0)
		{
			m_reserve_time -= Time.deltaTime;
			if(m_reserve_time <= 0)
			{
				m_reserve_time = 0;
			}
		}

		float hour_d = (float)(m_reserve_time / 3600);
		float minu_d = (float)(m_reserve_time / 60 % 60);
		m_LabelResvTimeHour.text = Mathf.Max((int)(hour_d), 0).ToString();
		m_LabelResvTimeMinu.text = Mathf.Max((int)(minu_d), 0).ToString();

		// At 0 the mode becomes Result, so later calls return early and WaitToResult starts only
		// once; on the initial call from Loop it is not started.
		if(m_reserve_time <= 0)
		{
			m_mode = MenuMode.Result;
			if(!_is_init)
			{
				// 結果取得
				m_coroutiner.Start(WaitToResult());
			}
		}
	}

	private IEnumerator WaitToResult()
	{
		// 終了。リザルト情報取得
		bool result = false;
		// Fetches the race result from the server once the countdown ends. If it still reports
		// time left, the screen returns to Wait with that time and the countdown resumes. On
		// failure the loop ends and a retry message is shown.
		bool is_wait = true;
		NetErrorCode.ErrorCode err = NetErrorCode.ErrorCode.default_erorr;
		m_coroutiner.Start(MenuGameDataUtil.SendTurtleRaceResultCoroutine(
		delegate(bool b, MenuGameDataUtil.TurtleRaceResultInfo info, NetErrorCode.ErrorCode e)
		{
			result = b;
			is_wait = false;
			m_race_result = info;
			err = e;
		}));
		while(is_wait)
		{
			yield return null;
		}
		if(result)
		{
			// リザルト処理
			if(m_race_result.time > 0)
			{
				m_mode = MenuMode.Wait;
				m_reserve_time = m_race_result.time;
				yield break;
			}
		}
		else
		{
			// リトライさせると成功してしまった時に抽選がやり直されてしまう.
			// UIからアプリ終了させて復帰されると確実.
			m_is_loop = false;

			NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
			yield break;
		}
		// Otherwise switches to the result layout: hides the back entry (Loop's exit mask adds it
		// back in Result mode) and the NPC window, waits a quarter second, loads the result talk
		// and shows it after a further 0.25 s delay.
		MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.SubMenuBack);
		m_plaza_chara.MenuNPC.HideWindow();

		float wait = 0.25f;
		while (wait > 0.0f)
		{
			wait -= Time.deltaTime;
			yield return null;
		}

		GDSTalkText.LoadNormalTalk(GameDataManager.DataType.TalkText, m_npc_id, m_town_id, RET_TALK_ID);
		while(GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}
		m_plaza_chara.MenuNPC.SetupWindow(MenuCommonTalkWindow.WindowType.Normal, MenuCommonTalkWindow.Direct.Left, GameDataManager.TalkText.TalkTextList[0].text, m_FontSkip, false, MenuCommonTalkNPC.Type.Normal);
		m_coroutiner.Start(Common.Enumerator.DelayCall(()=>
			m_plaza_chara.MenuNPC.ShowWindow(true, false, true, false),
			0.25f));

		// The wait and reserve panels fade out and deactivate; the result telop fades in and the
		// check button appears, and its frame click starts ToResult.
		TownInstitutionAnime anime1 = m_WaitPanel.GetComponent<TownInstitutionAnime>();
		anime1.Play(TownInstitutionAnime.AnimeType.FadeOut, ()=>{ m_WaitPanel.gameObject.SetActive(false); });

		TownInstitutionAnime anime2 = m_ReservePanel.GetComponent<TownInstitutionAnime>();
		anime2.Play(TownInstitutionAnime.AnimeType.FadeOut, ()=>{ m_ReservePanel.gameObject.SetActive(false); });
		m_ResultTelopPanel.gameObject.SetActive(true);
		TownInstitutionAnime anime3 = m_ResultTelopPanel.GetComponent<TownInstitutionAnime>();
		anime3.Play(TownInstitutionAnime.AnimeType.FadeIn);
		m_ButtonCheckResult.SetActive(true);
	}
}
