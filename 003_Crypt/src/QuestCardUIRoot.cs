/*
 * Shows quest cards one at a time and sets up the buttons under them for viewing, accepting,
 * checking, reporting or jumping to a quest's destination. ViewQuestCard (one id or an id array)
 * and ViewQuestProgress each create a card from m_PrefabQuestCard and animate it in. Accept,
 * retire and report update quest data, and for random-category quests they first ask the server
 * through QuestUtil, going back to title if the request fails. Most paths end in __Close, which
 * fades out, resets the id list and restores the saved UI-control state. Every coroutine runs on
 * the private Coroutiner, which only advances when Update calls MoveNext. Callers read
 * PushedButton once IsViwing turns false.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// クエスト表示パネル全体を制御するクラス.
/// </summary>
public class QuestCardUIRoot : MenuManagerBase
{


	// @@@ VIEW TYPE @@@ view_only, accept, check, report

	// @@@ PROGRESS_COMPLETE : S1 @@@passive
	// 画面遷移後
	// ・プログレス : クエストの受注/達成/完了の演出。
	// ・完了       : 完了パネルを表示

	// @@@ DIRCT_ACTIVE : S2 @@@Active
	// 画面遷移前
	// ・確認のみ   : 未受注クエストを確認する。
	// ・受注       : 新規にクエストを受注する。
	// ・確認       : 受注クエストを確認する。

	// @@@ COMPLETE : S3 @@@active
	// 画面遷移前
	// ・完了報告   : 受注したクエストを報告して完了する。

	const string RES_NAME_YES_NO_WIN = "YesNoWindow";
	const string RES_NAME_RECIPE_CARD = "MakeRecipeCard";

	/// <summary>
	/// Local position given to the story text window that __ShowStoryWindow opens.
	/// </summary>
	static readonly Vector3 POS_STORY_WINDOW = new Vector3(320f, -724f);

	public enum ButtonType
	{
		None,		// 無効

		Accept,		// 受注
		Reject,		// 拒否
		TalkCheck,	// ストーリー確認
		Retire,		// 破棄
		OK,			// OK
		Report,     // 完了報告
		Cansel,		// キャンセル
        QuickMenu,  // 目的地へ
	};

	public enum ViewType
	{
		None,			// 無効
		
		ViewOnly,		// 確認のみ
		Accept,			// 受注(Active)
		Check,			// 確認(Active)
		Check_QuestList,// 確認(受注クエスト一覧) 
		Report,			// 完了報告(Active)
		Progress_Complete,	// プログレス会話 / 完了

        QuickMenu,      // 目的地へ(Active)
        QuickMenuComp,  // 目的地へ(完了)
	};

	public enum AppearType
	{
		None,
		Fade,
		SlideL,
		SlideR,
	}

	/// <summary>
	/// Update reads only Select, to keep UI control on until a button is recorded. RecipeCard is
	/// set while the recipe card from Suspend is shown, and Resume puts back the state saved in
	/// m_old_state.
	/// </summary>
	enum State
	{
		None,
		Select,
		Selected,
		RecipeCard,
	}

	/// <summary>
	/// Durations in seconds: SecFade is passed to the card's ViewCard/HideCard, and SecSlide is the
	/// TweenPosition length in SlideCard.
	/// </summary>
	[Serializable]
	public class Params
	{
		public float SecFade = 0.3f;
		public float SecSlide = 0.3f;
	}
	[SerializeField] private QuestCard m_PrefabQuestCard;
	[SerializeField] Params m_Params;

	// 下のボタン
	[SerializeField] UIPanel m_PanelBtn;
	[SerializeField] MenuCommonButton m_BtnOk;
	[SerializeField] MenuCommonButton m_BtnAccept;
	[SerializeField] MenuCommonButton m_BtnReject;
	[SerializeField] MenuCommonButton m_BtnRetire;
	[SerializeField] MenuCommonButton m_BtnReport;
	[SerializeField] MenuCommonButton m_BtnCansel;
	[SerializeField] MenuCommonButton m_BtnTalk;
    [SerializeField] MenuCommonButton m_BtnQuickMenu;
	[SerializeField] GameObject m_BtnParent;

	[SerializeField] GameObject m_TouchGuard;
	[SerializeField] Transform m_CardOffset;
	[SerializeField] UISprite m_LeftArrow;
	[SerializeField] UISprite m_RightArrow;
	[SerializeField] TweenPosition m_AlphaAnimation;
	[SerializeField] UICamera m_Camera;

	/// <summary>
	/// Created in Start once its resource has loaded, so it is null at first. OnRetireButtonClick
	/// returns early and OnReportButtonClick skips its confirmation while it is still null.
	/// </summary>
	MenuYesNoWindow		m_yes_no_win = null;
	/// <summary>
	/// Ids the user can browse with swipes, with m_cur_card_idx pointing at the one shown. The list
	/// may hold duplicates, which DeleteQuestID removes together.
	/// </summary>
	List<uint>			m_quest_id_list = new List<uint>();
	int					m_cur_card_idx = 0;	// 現在のクエストカードのインデックス
	QuestCard			m_card;
	Coroutiner			m_coroutiner;
	bool				m_is_viewing;
	bool				m_is_ok_clicked;
	ButtonType			m_pushed_btn;
	/// <summary>
	/// True only after the array overload of ViewQuestCard. It makes CreateQuestCard add a swipe
	/// collider, makes Update drive the arrows, and lets RequestRetire move on to the next card
	/// instead of closing.
	/// </summary>
	bool				m_changable_card;
	GDSQuestQuickInfo.Purpose m_quick_pps;
	Transform			m_anchor_trans;
	AppearType			m_app_type;
	State				m_state;
	State				m_old_state;
	MenuMake_RecipeCard	m_recipe_card;
	bool				m_is_use_back = true;
	bool				m_loop_view = true;
	bool				m_is_show_getting_trans_item = true;
	ViewType			m_view_type = ViewType.ViewOnly;
	/// <summary>
	/// Each ViewCard call stores the UI-control state from just before it disables input, and
	/// __Close restores it. The value from the last ViewCard before closing is the one that wins.
	/// </summary>
	bool				m_before_virw_ui_ctrl = true;

	public bool IsDontChangeQuestData{get; set;}	// クエスト情報を変更するクラスならtrueにする
	public bool IsUseBack { get { return m_is_use_back; } set { m_is_use_back = value; } }
	public bool IsLoopView { get { return m_loop_view; } set { m_loop_view = value; } }
	public bool IsAutoDelete { get; set; }			// Closeの終了で自動でDestroy
	public bool IsShowGettingTransItem
	{
		get { return m_is_show_getting_trans_item; }
		set { m_is_show_getting_trans_item = value; }
	}

	private QuestCard CurCard {get {return m_card;} set{m_card = value;}}
	private uint CurQuestID
	{
		// Returns 0 when the index is past the end; for example, with the list {5, 7} and index 2
		// the result is 0.
		get { return m_quest_id_list.Count > m_cur_card_idx ? m_quest_id_list[m_cur_card_idx] : 0; }
	}
	
	public bool IsViwing {get{return m_is_viewing;}} // 閲覧中はtrue
	public ButtonType PushedButton{get{return m_pushed_btn;}}

	public GDSQuestQuickInfo.Purpose QuickPurpose
	{
		set { m_quick_pps = value; }
	}

	/// <summary>
	/// Gets the retired quest id and the index it had before DeleteQuestID rearranges the list.
	/// </summary>
	public Action<uint, int> OnRetireQuest{get;set;}			// 破棄
	public Action<float> OnCloseBegin { get; set; }
	public Action OnCloseEnd { get; set; }

	// is_check : ViewType.Progress~or~CheckでtrueになるOK責
	private void OnOKButtonClick_Progress()
	{
		// WaitTouch in ViewQuestProgress polls this button's activeSelf, so hiding it here is what
		// lets that task chain move on to the fade-out.
		m_BtnOk.gameObject.SetActive(false);
		m_is_ok_clicked = true;
		m_pushed_btn = ButtonType.OK;
	}
	private void OnOKButtonClick_Check()
	{
		// SetupButton wires the cancel button to this by name in the Check and ViewOnly views. It
		// starts __Close directly instead of going through Close.
		m_is_ok_clicked = true;
		m_pushed_btn = ButtonType.OK;
		m_coroutiner.Start(__Close());
	}

	// ＡＣＴＩＶＥ用( 引き受ける )
	private void OnAcceptButtonClick()
	{
		// The buttons are hidden and the card's colliders turned off so nothing can be tapped or
		// swiped again while the request is pending. Random-category quests need the server's
		// approval before AddQuest(false); other categories call AddQuest(true) at once.
		m_BtnAccept.gameObject.SetActive(false);
		m_BtnReject.gameObject.SetActive(false);
		DisableCardCollision(CurCard);
		CurCard.ChangeState(QuestCard.State.WaitingRequest);
		if (GDSQuestConfig.GetCatergory(CurCard.QuestID) == GDSQuestConfig.CATEGORY.RANDOM)
		{
			m_coroutiner.Start(
				QuestUtil.RequestAccept(CurCard.QuestID, (bool x) =>
			{
				if (x)
				{
					AddQuest(false);
				}
				else
				{
					// 失敗／処理もしないし進まない
					m_coroutiner.Start(MenuGameDataUtil.ReturnToTitle());
				}
			}));
		} else {
			AddQuest(true);
		}
	}
	private void AddQuest(bool _add_request)
	{
		// Records Accept, then registers the quest locally unless IsDontChangeQuestData is set.
		// The accept telop runs with input disabled, and Close follows when the telop finishes.
		m_pushed_btn = QuestCardUIRoot.ButtonType.Accept;
		QuestCard card = CurCard;
		if (! IsDontChangeQuestData)
		{
			// 受理して終了
			GameDataManager.QuestConfig.AddActiveQuest(card.QuestID, _add_request);
		}
		// 受注完了のテロップを掃く
		GDSQuestConfig.QuestBase quest_info = GameDataManager.QuestConfig.SearchQuestConfig(card.QuestID);
		if (quest_info != null) {
			GameManager.DisableUIControl();
			CoroutineTask task = new CoroutineTask( card.ViewTelop(QuestCard.Telop.Accept, quest_info.type, 0f) );
			task = task.OnComplete(( x ) => { Close(); } );
			m_coroutiner.Start(task);
		}
	}
	private void OnRejectButtonClick()
	{
		// Reject just hides both choice buttons and closes; nothing changes in the quest data.
		m_BtnAccept.gameObject.SetActive(false);
		m_BtnReject.gameObject.SetActive(false);
		m_pushed_btn = ButtonType.Reject;
		Close();
	}

	private void OnTalkCheckButtonClick()
	{
		// STORY and RANDOM quests open a text window through __ShowStoryWindow, and NORMAL quests
		// replay their line talk. Any other category does nothing.
		GDSQuestConfig.CATEGORY ctgr = GDSQuestConfig.GetCatergory(CurQuestID);
		if (ctgr == GDSQuestConfig.CATEGORY.STORY)
		{
			ShowStory_Story();
		} else if (ctgr == GDSQuestConfig.CATEGORY.NORMAL) {
			ShowStory_Normal();
		} else if (ctgr == GDSQuestConfig.CATEGORY.RANDOM){
			ShowStory_NMQ();
		}
	}

	void ShowStory_Story()
	{
		__ShowStoryWindow(CurQuestID);
	}
	void ShowStory_NMQ()
	{
		__ShowStoryWindow(CurQuestID);
	}
	private void __ShowStoryWindow(uint _quest_id)
	{
		// Retire, talk and cancel are dimmed and locked while the window is open. The
		// on_closed_window callback that unlocks them is only set inside on_built_text, and only
		// when the built window is a MenuTouchWaitWindow.
		SetCheckButtonsColor(new Color(0.5f, 0.5f, 0.5f, 1f), false);
		GDSQuestConfig.CATEGORY ctgr = GDSQuestConfig.GetCatergory(_quest_id);
		MenuCommonUI.WindowParam win_prm = new MenuCommonUI.WindowParam();
		win_prm.on_built_text = ( x ) => 
		{
			MenuTouchWaitWindow win = x as MenuTouchWaitWindow;
			if (win != null)
			{
				if (ctgr == GDSQuestConfig.CATEGORY.RANDOM)
				{
					GDSQuestConfig.QuestBase quest_base = GameDataManager.QuestConfig.SearchQuestConfig(_quest_id);
					QuestUtil.SetNoMessageText(quest_base, win.WinText);
				}
				win.Win.transform.localPosition = POS_STORY_WINDOW;
				win_prm.on_closed_window = () =>
				{
					SetCheckButtonsColor(new Color(1f, 1f, 1f, 1f), true);
				};
			}
		};
		// Only STORY quests pass a text here. For RANDOM quests the window text is filled in
		// on_built_text through SetNoMessageText, and other categories get an empty string.
		string text = string.Empty;
		if (ctgr == GDSQuestConfig.CATEGORY.STORY)
		{
			text = GameDataManager.QuestText.SearchTextString(GDSQuestConfig.GetQuestTextID(CurQuestID), 4);	// 4: 詳細説明 (MenuPurpose と同じ)
		}
		MenuCommonUI.ShowWindow(MenuCommonUI.WindowType.Common, text, win_prm);
	}

	void SetCheckButtonsColor(Color _color, bool _enable = true)
	{
		// Works as a modal lock for the check buttons: it tints each one's children and turns its
		// collider on or off. Any of the three colliders that is null is skipped.
		Common.UI.SetColorChildren(m_BtnRetire.gameObject, _color);
		Common.UI.SetColorChildren(m_BtnTalk.gameObject, _color);
		Common.UI.SetColorChildren(m_BtnCansel.gameObject, _color);
		Collider col = m_BtnRetire.collider;
		if (col != null) col.enabled = _enable;
		col = m_BtnTalk.collider;
		if (col != null) col.enabled = _enable;
		col = m_BtnCansel.collider;
		if (col != null) col.enabled = _enable;
	}

	void ShowStory_Normal()
	{
		m_coroutiner.Start( ShowStory_Normal(CurQuestID) );
		
	}
	IEnumerator ShowStory_Normal(uint _quest_id)
	{
		// If the quest or its first phase is missing, the coroutine stops before any fading.
		// Otherwise it fades out, loads the LineTalk resource, runs the first talk entry in check
		// mode with this panel's camera and the town banner hidden, then fades back in and
		// restores them.
		GDSQuestConfig.QuestBase quest = GameDataManager.QuestConfig.SearchQuestConfig(_quest_id);
		if (quest == null)
		{
			yield break;
		}

		// Phaseも1つのハズ
		GDSQuestConfig.Phase phase = quest.GetPhase(0);
		if (phase == null)
		{
			yield break;
		}

		
		// フェードアウト
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);

		// テキストリソースの読み込みを開始
		MenuResourceManager.LoadResource("LineTalk", 0);
		while (!MenuResourceManager.IsLoadedResource("LineTalk"))
		{
			yield return null;
		}

		// 会話クラスの作成
		MenuTalk menu_talk = MenuResourceManager.CreateGameObject<MenuTalk>("LineTalk");
		// The loaded resource is released as soon as the talk object has been created from it; the
		// object then stands on its own.
		MenuResourceManager.RemoveResource("LineTalk");
		menu_talk.gameObject.SetActive(true);
		menu_talk.SetTalkType(MenuTalk.Type.Line);
		GDSQuestTalk.QuestTalk quest_talk = GameDataManager.QuestTalk.SearchQuestTalk(_quest_id);
		if (quest_talk != null && quest_talk.TalkList != null && quest_talk.TalkList.Length > 0)
		{
			menu_talk.Quest_LoadTalkText(_quest_id, quest_talk.TalkList[0].talk_id);
			while (menu_talk.IsLoading || !MenuFade.IsFadeOut())
			{
				yield return null;
			}
		}

		// カメラをOFFにして待つ
		m_Camera.gameObject.SetActive(false);

		// タウンなら、バナーを非表示にする
		TownBanner banner = GetTownBanner();
		if (banner != null)
		{
			banner.gameObject.SetActive(false);
		}

		// フェードインして会話に出現させる
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		// When no talk text was loaded the talk object is not ready, so the talk is skipped and
		// the sequence goes straight to the closing fade-out.
		if (menu_talk.IsReady)
		{
			menu_talk.IsCheckMode = true;		// チェックモードで開始
			menu_talk.Quest_StartTalk();

			while (!menu_talk.IsTalkEnd)
			{
				yield return null;
			}
		}

		// フェードアウトして終了 
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeOut())
		{
			yield return null;
		}
		m_Camera.gameObject.SetActive(true);
		// 会話クラス削除
		GameObject.Destroy(menu_talk.gameObject);

		// タウンなら、バナー再表示
		if (banner != null)
		{
			banner.gameObject.SetActive(true);
		}

		// フェードインして通常メニューに戻る
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeIn())
		{
			yield return null;
		}

		// 2014/06/19追加
		// FireFogが深度認識せず前面に描画されてしまうので、タグを子供にも継承するおまじない！
		yield return null;
		MenuLayerManager.SetTagInHierarchy(gameObject);
	}
	TownBanner GetTownBanner()
	{
		// タウン表示ならバナーを隠したい
		TownBanner banner = null;
		// Returns null, so the banner is left alone, when there is no TownPlaza or the plaza is in
		// the Talking state; otherwise it returns the first TownBanner found.
		TownPlaza plaza = FindObjectOfType(typeof(TownPlaza)) as TownPlaza;
		if (plaza != null)
		{
			if (plaza.PlazaState != TownPlaza.State.Talking)	// 会話中でないなら表示
			{
				banner = FindObjectOfType(typeof(TownBanner)) as TownBanner;
			}
		}
		return banner;
	}

	private void OnRetireButtonClick()
	{
		// Retiring needs both the yes/no window and a current card. STORY quests can never be
		// retired, which matches SetupButton hiding the retire button for them.
		if (m_yes_no_win == null || CurCard == null)
		{
			return;
		}
		if (CurCard != null &&
            GDSQuestConfig.GetCatergory(CurCard.QuestID) == GDSQuestConfig.CATEGORY.STORY)
		{
			return;
		}
		SetCheckButtonsColor(new Color(0.5f, 0.5f, 0.5f, 1f), false);

		m_pushed_btn = ButtonType.Retire;
		m_coroutiner.Start(RequestRetire(CurCard.QuestID));
	}
	IEnumerator RequestRetire(uint _quest_id)
	{
		// The card is captured at the start so later steps act on the card that was confirmed. The
		// dialog runs on a raised menu layer, and answering No just unlocks the check buttons
		// again.
		QuestCard card = CurCard;
		if (card == null)
		{
			yield break;
		}
		MenuLayerManager.IncLayer(true, m_yes_no_win.gameObject);
		m_yes_no_win.WinText.text = GameDataManager.SystemText.SearchTextString("quest_card_retire_msg_00");
		yield return m_coroutiner.StartChild(m_yes_no_win.ShowWindow());
		MenuLayerManager.DecLayer();

		if (! m_yes_no_win.Result)
		{
			SetCheckButtonsColor(new Color(1f, 1f, 1f, 1f), true);
			yield break;
		}

		DisableCardCollision(CurCard);
		card.ChangeState(QuestCard.State.WaitingDelete);

		// 結果
		bool	res_retire = false;
		bool	is_end = false;
		// 破棄要求
		m_coroutiner.Start(
			QuestUtil.RequestUpdate(_quest_id, (bool x)=>
			{
				res_retire = x;
				is_end = true;
			}, true
		));
		// The server result arrives in a callback that sets local flags, so the coroutine polls
		// is_end once per frame.
		while (! is_end)
		{
			yield return null;
		}
		if (! res_retire)
		{
			// 失敗／処理もしないし進まない
			m_coroutiner.Start(MenuGameDataUtil.ReturnToTitle());
			// After a failed retire, ReturnToTitle takes over and this coroutine keeps yielding
			// forever, so none of the local removal or saving below ever runs.
			while (true)
			{
				yield return null;
			}
		}


		// From here on the retire has succeeded: the quest is removed locally (unless
		// IsDontChangeQuestData), the callback runs, play data is saved, and the id is dropped
		// from the browse list.
		if (! IsDontChangeQuestData)
		{
			GameDataManager.QuestConfig.RemoveActiveQuest(_quest_id, false);
		}
		if (OnRetireQuest != null)
		{
			OnRetireQuest(_quest_id, m_cur_card_idx);
		}

        PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL);		// quest情報を含むaplayerの保存
		PlayDataManager.IsQuestStatusChangeMenu = true;
		// リストから削除
		DeleteQuestID(m_cur_card_idx);
		// 移動してるなら
		if (m_changable_card && m_quest_id_list.Count > 0)
		{
			// When browsing with ids left, the retired card fades out and is destroyed, and the
			// card at the index DeleteQuestID chose slides in with SlideL. Buttons are rebuilt
			// only after that slide ends.
			QuestCard pre_card = CurCard;
			ViewCard(pre_card, false, AppearType.Fade, () =>
				{
					DeleteQuestCard(pre_card);
					// 次のカードを表示
					CurCard = CreateQuestCard(CurQuestID, m_view_type);
					ViewCard(CurCard, true, AppearType.SlideL, () =>
						{
							SetupButton(m_view_type, CurQuestID);
						});
				});
		} else
		// 破棄終了
		{
			Close();
		}
	}

	private void OnReportButtonClick()
	{
		// A non-empty high-quality item text triggers a Yes/No check, with <ITEM> in the message
		// replaced by that text. Only Yes goes on to OnReport, and the layer is lowered in
		// EndEvent whatever the answer.
		string high_item_text = CurCard.GetHighQualityItemText();
		if (! string.IsNullOrEmpty(high_item_text) && m_yes_no_win != null)
		{
			MenuLayerManager.IncLayer(true, m_yes_no_win.gameObject);
			m_yes_no_win.WinText.text = GameDataManager.SystemText.SearchTextString("quest_card_report_msg_high_qual");
			m_yes_no_win.IsAutoResize = true;
			UILabelReplaceTag tag = GameManager.AddComponentNoDuplication<UILabelReplaceTag>(m_yes_no_win.WinText.gameObject);
			tag.AddReplace("<ITEM>", high_item_text);

			m_coroutiner.Start(m_yes_no_win.ShowWindow());

			m_yes_no_win.EndEvent = (bool x) =>
				{
					MenuLayerManager.DecLayer();
					m_yes_no_win.EndEvent = null;
					if (x)
					{
						OnReport();
					}
				};
		} else {
			OnReport();
		}
	}
	private void OnReport()
	{
		// For RANDOM quests the delivery items are recorded and the server is asked first; on
		// success the complete telop plays, Close follows, and __OnReport saves. For other quests
		// Close is called at once and __OnReport runs without saving. __Close clears m_card only
		// after yielding for its fade, so CurCard is still set for the calls that follow Close.
		m_pushed_btn = ButtonType.Report;
		
		m_BtnReport.gameObject.SetActive(false);
		m_BtnCansel.gameObject.SetActive(false);
		DisableCardCollision(CurCard);

		if (GDSQuestConfig.GetCatergory(CurQuestID) == GDSQuestConfig.CATEGORY.RANDOM)
		{
			CurCard.ChangeState(QuestCard.State.WaitingRequest);
			if (CurCard != null)
			{
				if (GDSQuestConfig.IsDeliveryQuest(CurCard.QuestID))
				{
					PlayDataManager.QuestStatus.SetDeliveryItem(CurCard.DeliveryItemInfo, CurCard.QuestID);
				}
			}
			m_coroutiner.Start(
				QuestUtil.RequestComplete(CurQuestID, (bool x) =>
			{
				if (x)
				{
					// 達成
					// テロップ
					GameManager.DisableUIControl();
					CoroutineTask task = new CoroutineTask( CurCard.ViewTelop(QuestCard.Telop.Complete, GDSQuestConfig.GetQuestType(CurQuestID), 0f) );
					task = task.OnComplete(( y ) => { Close(); });
					m_coroutiner.StartImmediate(task);

					__OnReport(true);
				}
				else
				{
					// 失敗／処理もしないし進まない
					m_coroutiner.Start(MenuGameDataUtil.ReturnToTitle());
				}
				})
			);
		}
		else
		{
			// 達成
			Close();

			if (CurCard != null)
			{
				if (GDSQuestConfig.IsDeliveryQuest(CurCard.QuestID))
				{
					PlayDataManager.QuestStatus.SetDeliveryItem(CurCard.DeliveryItemInfo, CurCard.QuestID);
				}
			}
			
			__OnReport(false);
		}
	}
	private void __OnReport(bool _is_save)
	{
		// OnReportの成功時に呼ばれる処理
		GameDataManager.QuestConfig.UpdatePhase(CurCard.QuestID, GDSQuestConfig.PPS_TYPE.REPORT);

		// 依頼品の削除
		GDSQuestConfig.QuestBase quest_base = GameDataManager.QuestConfig.SearchQuestConfig(CurCard.QuestID);
		if (quest_base == null)
		{
			return;
		}
		// 依頼品保持クエストならば
		if (quest_base.IsDeliveryQuest)
		{
			// NeedItem情報
			GDDQuestStatus.DeliveryItemInfo[] dlv_ary = CurCard.DeliveryItemInfo;
			foreach (GDDQuestStatus.DeliveryItemInfo dlv in dlv_ary)
			{
				if (dlv == null)
				{
					continue;
				}
				// 重要アイテムは削除しない
				if (GDSItemConfig.GetCategory(dlv.m_item_id) == GDSItemConfig.CATEGORY.IMPORTANT)
				{
					continue;
				}
				// 装備品削除
				if (! dlv.m_use_equip_data.IsNull)
				{
					// Equipment entries delete exactly one unit of the referenced equipment data.
					PlayDataManager.InventoryStatus.DeleteItem(ref dlv.m_use_equip_data, 1);
				}
				// アイテム削除
				else
				{
					int add = 0;
					// Quality tiers use consecutive item ids starting from m_item_id. For example,
					// an item of quality 2 gives start_idx 1: the loop deletes m_item_use_num[1]
					// of m_item_id, then m_item_use_num[2] of m_item_id+1. Because the cast to
					// uint happens before the subtraction, a quality of 0 wraps around to
					// uint.MaxValue and nothing is deleted.
					uint start_idx = (uint)GDSItemConfig.GetQuality(dlv.m_item_id) - 1;
					for (uint q = start_idx; q < 3; q ++)
					{
						// An index beyond m_item_use_num is skipped without increasing add, so the
						// item-id offset only grows for tiers that were actually deleted.
						if (q >= dlv.m_item_use_num.Length)
						{
							continue;
						}

						PlayDataManager.InventoryStatus.DeleteItem(dlv.m_item_id + (uint)add, (uint)dlv.m_item_use_num[q]);
						++ add;
					}
				}
			}
		}

		if (_is_save)
		{
			PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL);
		}
	}
	private void OnCanselButtonClick()
	{
		m_pushed_btn = ButtonType.Cansel;
		Close();
	}

    private void OnQuickMenuButtonClick()
    {
        m_pushed_btn = ButtonType.QuickMenu;
        Close();
    }

	// 依頼品のアイコンやテキスト反映
	public bool UpdateReportButton(GDDQuestStatus.DeliveryItemInfo[] _dlv_item)
	{
		// A null array returns false and leaves the button as it is. Otherwise every entry's
		// GetUseSum must reach its m_need_num, so an empty array counts as enough. The button is
		// then tinted and its BoxCollider set to match.
		if (_dlv_item == null)
		{
			return false;
		}

		// 足りているかチェック
		bool is_ok = true;
		uint need_num;
		for (int idx = 0, max = _dlv_item.Length; idx < max; idx ++)
		{
			need_num = _dlv_item[idx].m_need_num;
			// 費用増加は固定
			is_ok &= (_dlv_item[idx].GetUseSum() >= need_num);
		}

		// 依頼結果に反映
		if (m_BtnReport != null)
		{
			Color col = (is_ok ? Color.white : Color.gray);
			Common.UI.SetColorChildren(m_BtnReport.gameObject, col);
			// 無条件でtrueは危ない
			// 持ってない状態で、reportを行う可能性がある
			BoxCollider box = m_BtnReport.GetComponent<BoxCollider>();
			if ((bool)box)
			{
				box.enabled = is_ok;
			}
		}
		return is_ok;
	}

	void OnThrowEvent(MenuThrowContents.ThrowInfo _throw)
	{
		// A zero direction is ignored, so a throw with no movement does not change the card.
		if (_throw.m_dir == Vector2.zero)
		{
			return;
		}
		ChangeCard(_throw);
	}
	void ChangeCard(MenuThrowContents.ThrowInfo _throw)
	{
		// 依頼は1カードのみで不要な依頼なら
		if (m_quest_id_list.Count <= 1)
		{
			return;
		}

		// Only mostly horizontal throws count. For example, a direction of (0.6, 0.8) gives a dot
		// of 0.6 and moves to the previous id with SlideR, while (0.3, 0.95) gives 0.3 and is
		// ignored.
		float x_vec = Vector2.Dot(_throw.m_dir, Vector2.right);

		bool can_move = false;
		if (x_vec > 0.5f)
		{
			m_app_type = AppearType.SlideR;
			can_move = AddCurIdx(-1);
		}
		else if (x_vec < -0.5f)
		{
			m_app_type = AppearType.SlideL;
			can_move = AddCurIdx(1);
		}
		else
		{
			return;
		}

		if (can_move)
		{
			SlideChange(m_card, m_cur_card_idx, m_app_type);
		}
	}

	void Awake()
	{
		// Without a card prefab and a UIAnchor child, Awake stops here: m_coroutiner stays null
		// and the Suspend/Resume handlers are never registered.
		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		if (
			!m_PrefabQuestCard||
			!anchor
			)
		{
			return;
		}
		m_anchor_trans = anchor.transform;

		m_coroutiner = new Coroutiner();
		IsDontChangeQuestData = false;


		// These handlers let the recipe card opened from a request icon suspend this menu and hand
		// control back later.
		m_fnc_table.Add(MenuEventManager.EventType.SUSPEND_MENU_PST, Suspend);		// レシピ確認時の中断
		m_fnc_table.Add(MenuEventManager.EventType.RESUME_MENU, Resume);		// レシピ確認時の中断
	}
	void Start()
	{
		// Paired with PopInfo in OnDestroy.
		MenuEventManager.PushInfo(this);

		// The yes/no window is created once its resource is loaded and is parented to this panel's
		// parent, not to the panel. That is why OnDestroy destroys it separately.
		m_coroutiner.Start(
			Common.Enumerator.WaitExecute(() => MenuResourceManager.IsLoadedResource(RES_NAME_YES_NO_WIN),
				() =>
				{
					m_yes_no_win = MenuResourceManager.CreateGameObject
						(RES_NAME_YES_NO_WIN).GetComponent<MenuYesNoWindow>();
					m_yes_no_win.transform.parent = transform.parent;
					m_yes_no_win.IsUseBackDark = true;
				}
			)
		);
	}
	void OnDestroy()
	{
		if (m_yes_no_win != null)
		{
			GameObject.Destroy(m_yes_no_win.gameObject);
		}

		MenuEventManager.PopInfo();
	}

	void SetupButton(ViewType _type, uint _quest_id)
	{
		// Only activates buttons for the given view; it never hides ones that are already shown,
		// except the retire button during a talk event. In Accept view the accept button is greyed
		// and its collider turned off when PlayDataManager reports the category cannot take
		// another quest.
		if (_type == ViewType.Accept)
		{
			if (m_BtnAccept)
			{
				m_BtnAccept.gameObject.SetActive(true);

				bool can_accept = PlayDataManager.QuestStatus.CanAcceptQuest(GDSQuestConfig.GetCatergory(_quest_id));
				UISprite icon = m_BtnAccept.GetComponentInChildren<UISprite>();
				if (can_accept)
				{
					Common.UI.SetColorChildren(m_BtnAccept.gameObject, new Color(1f, 1f, 1f, 1f));
					m_BtnAccept.collider.enabled = true;
				}
				else
				{
					Common.UI.SetColorChildren(m_BtnAccept.gameObject, new Color(0.5f, 0.5f, 0.5f, 1f));
					m_BtnAccept.collider.enabled = false;
				}
			}
			if (m_BtnReject)
			{
				m_BtnReject.gameObject.SetActive(true);
			}
		} else if (_type == ViewType.Check || _type == ViewType.Check_QuestList)
		{
			if(m_BtnRetire)
			{
				m_BtnRetire.gameObject.SetActive((GDSQuestConfig.GetCatergory(_quest_id) != GDSQuestConfig.CATEGORY.STORY));
			}
			if (m_BtnTalk)
			{
				// @@@マップビューには詳細はボタンは載せない......
				bool is_map_view = MenuTalk.Instance != null;
				if (! is_map_view)
				{
					m_BtnTalk.gameObject.SetActive(true);
				}
			}
			if (m_BtnCansel)
			{
				m_BtnCansel.gameObject.SetActive(true);
				m_BtnCansel.MethodName = "OnOKButtonClick_Check";
			}
			SetCheckButtonsColor(new Color(1f, 1f, 1f, 1f), true);
		} else if (_type == ViewType.ViewOnly)
		{
			if (m_BtnTalk)
			{
				bool is_map_view = MenuTalk.Instance != null;
				if (! is_map_view)
				{
					m_BtnTalk.gameObject.SetActive(true);
				}
			}
			if (m_BtnCansel)
			{
				m_BtnCansel.gameObject.SetActive(true);
				m_BtnCansel.MethodName = "OnOKButtonClick_Check";
			}
			SetCheckButtonsColor(new Color(1f, 1f, 1f, 1f), true);
		} else if (_type == ViewType.Report)
		{
			if (m_BtnReport)
			{
				m_BtnReport.gameObject.SetActive(true);
			}

			if (m_BtnCansel)
			{
				m_BtnCansel.gameObject.SetActive(true);
				m_BtnCansel.MethodName = "OnCanselButtonClick";
			}
		} else if (_type == ViewType.QuickMenu)
		{
			if (m_BtnQuickMenu)
			{
				m_BtnQuickMenu.gameObject.SetActive(true);
				// 目的によってはボタンのラベルが違う
				UILabelGradation label_grad = m_BtnQuickMenu.GetComponentInChildren<UILabelGradation>();
				if (label_grad != null && m_quick_pps != null)
				{
					switch (m_quick_pps.pps_type)
					{
						// ダンジョン探索
						case GDSQuestQuickInfo.PPS_TYPE.DUNGEON:
						case GDSQuestQuickInfo.PPS_TYPE.TOWN:
						case GDSQuestQuickInfo.PPS_TYPE.FIELD:
							label_grad.text = GameDataCommon.SystemText.SearchTextString("quick_menu_purpose_btn_label", 0);
							break;

						// 作る
						case GDSQuestQuickInfo.PPS_TYPE.PRODUCT:
							label_grad.text = GameDataCommon.SystemText.SearchTextString("quick_menu_purpose_btn_label", 1);
							break;

						// 商品購入
						case GDSQuestQuickInfo.PPS_TYPE.SHOP:
							label_grad.text = GameDataCommon.SystemText.SearchTextString("quick_menu_purpose_btn_label", 2);
							break;
						
						// デフォルト
						default:
							label_grad.text = GameDataCommon.SystemText.SearchTextString("quick_menu_purpose_btn_label", 0);
							break;
					}
				}
				// ダンジョン中はボタンを選択出来ない
				GDSMapConfig.MapBase map_base = GameDataManager.MapConfig.SearchMapBase(PlayDataManager.PlayerData.CurMapID);
				// The && binds tighter than ||, so this is locked when the current map is a
				// dungeon or when DungeonHaunt is enabled.
				bool is_locked = (map_base != null && map_base.is_dungeon || PlayDataManager.DungeonStatus.DungeonHaunt.IsEnable);
                bool is_dbg_town = SceneManager.Instance.NowSceneState.SceneName() == "Camp"; 
				if (is_locked || is_dbg_town)
				{
					MenuUtil.ButtonAction(m_BtnQuickMenu, false);
				}
			}
			
			if (m_BtnCansel)
			{
				m_BtnCansel.gameObject.SetActive(true);
				m_BtnCansel.MethodName = "OnCanselButtonClick";
			}
		} else if (_type == ViewType.QuickMenuComp)
		{
			if (m_BtnCansel)
			{
				m_BtnCansel.gameObject.SetActive(true);
				m_BtnCansel.MethodName = "OnCanselButtonClick";
			}
		}


		// 表示タイプ記憶
		m_view_type = _type;
		// 選択ボタン情報リセット
		m_pushed_btn = ButtonType.None;

		// イベント中に表示するカードの場合の処理(会話のみ可　他クリック不可)
		if (PlayDataManager.IsRunningTalkEventFlg)
		{
			m_BtnRetire.gameObject.SetActive(false);
		}
	}
	void Finalize()
	{
		// Clears the browsing state at the end of __Close. The card object itself is not destroyed
		// here.
		m_quest_id_list.Clear();
		m_cur_card_idx = 0; 
		m_app_type = AppearType.None;
		m_card = null;
	}

	// id
	public void ViewQuestCard(
		uint					_id,
		ViewType				_type,
        AppearType _in_type = AppearType.Fade
	)
	{
		// Cleared before the card is created, so a single card gets no swipe collider. The id is
		// stored only if the card was created.
		m_changable_card = false;
		bool guard = __ViewQuestCard(_id, _type, _in_type);
		if (guard)
		{
			m_quest_id_list.Add(_id);

			m_cur_card_idx = 0;
		}
	}

	// ids
	public void ViewQuestCard(
		uint[]					_id,
		int						_init_idx,
		ViewType				_type,
        AppearType _in_type = AppearType.Fade
	)
	{
		// Null or empty arrays are ignored, and _init_idx must be a valid index into _id. The ids
		// are appended to the list, which is only emptied by Finalize.
		if (_id == null || _id.Length <= 0)
		{
			return;
		}
		m_changable_card = true;

		bool guard = __ViewQuestCard(_id[_init_idx], _type, _in_type);
		if (guard)
		{
			m_quest_id_list.AddRange(_id);

			// カードリストのインデックス
			m_cur_card_idx = _init_idx;
		}
	}
	bool __ViewQuestCard(
		uint					_id,
		ViewType				_type,
		AppearType				_in_type
	)
	{
		// The buttons are set up before the card exists. The button panel fades from 0 to 1 over
		// 0.3 s while the card appears.
		m_app_type = _in_type;
		// 各ボタンをセットアップ
		SetupButton(_type, _id);
		
		// 2014/06/23 配置修正
		QuestCard card = CreateQuestCard(_id, _type);	// テロップを非表示にする場合もあるのでType渡す
		if (card == null)
		{
			return false;
		}
		m_card = card;
		m_is_viewing = true;
		ChangeTouchGuardEnable(true);
		FadeWidgets(m_PanelBtn.gameObject, 0.3f, 0f, 1f);

		// @@@ シーン移動
		ViewCard(m_card, true, _in_type);

		return true;
	}

	public bool ViewQuestProgress(uint _id, QuestCard.Telop _telop, float _delay = 0f, AppearType _in_type = AppearType.Fade)
	{
		// The UI-control state on entry is restored when the whole chain ends. A Complete telop
		// builds the card as Progress_Complete and other telops use None; for OBTAIN_HUNT, OBTAIN
		// and PRODUCT quest types the Complete telop also switches the request icon to a
		// silhouette.
		bool ctrl = GameManager.IsEnableUIControl();

		QuestCard card = CreateQuestCard(_id, _telop == QuestCard.Telop.Complete ? ViewType.Progress_Complete : ViewType.None);	// テロップを非表示にする場合もあるのでType渡す
		if (card == null)
		{
			return false;
		}
		m_card = card;
		// シルエット演出の場合はあっち向かせる
		GDSQuestConfig.TYPE qt = GDSQuestConfig.GetQuestType(_id);
		if (_telop == QuestCard.Telop.Complete && IsChangeShilhouette(qt))
		{
			m_card.ChangeSilhouetteRequestIcon();
		}

		// タッチガード有効
		ChangeTouchGuardEnable(true);

		// テロップ演出終了後、OKボタン押下で終了()
		CoroutineTask task = new CoroutineTask( __ViewQuestProgress(_id, _telop, _delay));
		if (_telop == QuestCard.Telop.Achieve)
		{
			task = task.OnComplete((x) =>
			{
				// テロップ演出終了後に表示済みクエストに登録す
				GameDataManager.QuestConfig.UpdateAchievedFlag(_id);
			});
		}
		// The chain waits until OnOKButtonClick_Progress hides the OK button, then fades the card
		// out. It never goes through __Close, so the list and the touch guard are left as they
		// are.
		task = task.ContinuousTask(WaitTouch(m_BtnOk.gameObject));
		// 表示終了
		task = task.ContinuousTask(FadeCard(false, card));

		task.OnComplete((x) =>
		{
			// タッチガードはこの時点で終了
			m_is_viewing = false;
			if (ctrl)
			{
				GameManager.EnableUIControl();
			}
			else
			{
				GameManager.DisableUIControl();
			}
		});

		// Set before the task starts so ShowAchieveQuestNotYetShown's wait loop sees it right
		// away.
		m_is_viewing = true;
		m_coroutiner.Start( task );

		return true;
	}

	bool IsChangeShilhouette(GDSQuestConfig.TYPE _type)
	{
		return (
			_type == GDSQuestConfig.TYPE.OBTAIN_HUNT ||
			_type == GDSQuestConfig.TYPE.OBTAIN ||
			_type == GDSQuestConfig.TYPE.PRODUCT
		);
	}

	/// <summary>
	/// Ends in the first frame where _go is inactive; if it is already inactive, it ends
	/// immediately.
	/// </summary>
	IEnumerator WaitTouch(GameObject _go)
	{
		while (_go.activeSelf)
		{
			yield return null;
		}
	}

	public void Close()
	{
		// Forces Fade as the appear type; the closing animation in __Close always uses FadeCard.
		m_app_type = AppearType.Fade;
		m_coroutiner.Start(__Close());
	}

	// ボタンの表示制御( phase2表示でボタン未表示にしたい )
	public void SetActiveButton(bool _active)
	{
		m_BtnParent.gameObject.SetActive(_active);
	}

	// クエストカードの生成
	QuestCard CreateQuestCard(uint _id, ViewType _view)
	{
		// Each card is tagged for the current layer, parented under m_CardOffset with a reset
		// transform, and set up with this panel. When browsing, a screen-wide BoxCollider and a
		// MenuThrowContents that reports to this object are added, and those reports arrive as
		// OnThrowEvent.
		QuestCard card = GameObject.Instantiate(m_PrefabQuestCard) as QuestCard;
		if (card == null)
		{
			return null;
		}

		// layerの継承を忘れずに
		MenuLayerManager.SetTagInHierarchy(card.gameObject);

		// 親の設定
		card.transform.parent = m_CardOffset;
		Common.Utility.ResetTransform(card.transform);

		// 初期化
		card.Setup(_id, _view, this);
		card.IsShowGettingTransItem = IsShowGettingTransItem;
		if (m_changable_card)
		{
			
			BoxCollider col = card.gameObject.AddComponent<BoxCollider>();
			col.center = new Vector3((Common.UI.ScreenHalf).x, -520f, 0f);
			col.size = new Vector3((Common.UI.ScreenSize).x, 800f, 1f);
			MenuThrowContents throw_contents = card.gameObject.AddComponent<MenuThrowContents>();
			throw_contents.Reciver = gameObject;
		}
		return card;
	}

	// クエストカードの破棄
	bool DeleteQuestCard(QuestCard _card)
	{
		if (_card == null)
		{
			return false;
		}
		GameObject.Destroy(_card.gameObject);

		return true;
	}
	// IDの削除
	bool DeleteQuestID(int _idx)
	{
		// Removes every copy of the id at _idx, then points at the first id that followed it. For
		// example, {3,5,5,8} with _idx 1 becomes {3,8} with index 1; {8,5,8} with _idx 1 becomes
		// {8,8} with index 0, since FindIndex finds the first 8. When no different id follows,
		// del_top stays 0 and the search is for id 0, falling back to index 0 when none is found.
		if (_idx < 0 || _idx >= m_quest_id_list.Count)
		{
			return false;
		}

		// 対象のクエストIDが見つかった場合：見つかったよりも後ろの同じクエストIDを全て削除する
		// かつ、その中で消えるIDのボトムを覚えておく
		// _idxのもの含めて消して、覚えたIDの場所を再検索して設定する
		uint	now_id = m_quest_id_list[_idx];
		uint	del_top = 0;
		for (int i = _idx + 1; i < m_quest_id_list.Count; i ++)
		{
			if (m_quest_id_list[i] != now_id)
			{
				del_top = m_quest_id_list[i];
				break;
			}
		}
		// _idxのものを含めて、同じものを削除する
		// 削除しない限りリストがずれ続ける......
		m_quest_id_list.RemoveAll((id) => {
			return (id == now_id);
		});

		// 削除したリストも含めてもう一度探す
		m_cur_card_idx = m_quest_id_list.FindIndex((id) =>
			{
				return (id == del_top);
			});
		if (m_cur_card_idx < 0)
		{
			m_cur_card_idx = 0;	// なければ先頭
		}
		return true;
	}

	void ViewCard(QuestCard _card, bool _view, AppearType _app_type, Action _cmp_act = null)
	{
		if (_card == null)
		{
			return;
		}

		// 入力禁止処理の直前までのUIControlの状態を記憶
		// (会話イベント中なのか知らないといけないからね)
		m_before_virw_ui_ctrl = GameManager.IsEnableUIControl();
		
		// 見たり見えなくするのは終了まで

		GameManager.DisableUIControl();
		CoroutineTask task = null;
		if (_app_type == AppearType.Fade)
		{
			task = new CoroutineTask(FadeCard(_view, _card));
		}
		else if (_app_type == AppearType.SlideL || _app_type == AppearType.SlideR)
		{
			task = new CoroutineTask(SlideCard(_view, _card, _app_type));
		}
		else
		{
			// この状態にはならないはず
			return;
		}
		// 演出終了までUIControlを切る
		task.OnComplete((x) =>
		{
			// UIControl一時有効フラグによって制御内部が行われるので、常に解除を行う。
			GameManager.EnableUIControl();
			m_state = State.Select;
			if (_cmp_act != null)
			{
				_cmp_act();
			}
		});
		m_coroutiner.Start(task);
	}

	IEnumerator FadeCard(bool _view, QuestCard _card)
	{
		if (_card == null)
		{
			yield break;
		}

		if (_view)
		{
			yield return m_coroutiner.StartChild(_card.ViewCard(m_Params.SecFade));
		} else {
			yield return m_coroutiner.StartChild(_card.HideCard(m_Params.SecFade));
		}
	}

	private IEnumerator SlideCard(bool _view, QuestCard _card, AppearType _app_type)
	{
		if (_card == null)
		{
			yield break;
		}

		// With SlideL the sign is +1: a card being shown comes in from one screen width to the
		// right, and a card being hidden leaves one screen width to the left. SlideR mirrors both.
		// The fade runs at the same time and is not waited for; only the tween is.
		float sign_x = (_app_type == AppearType.SlideL ? 1f : -1f);
		Vector3 from = Vector3.zero;
		Vector3 to = Vector3.zero;
		if (_view)
		{
			from = new Vector3(sign_x * Common.UI.ScreenSize.x, 0f, 0f);
		}
		else
		{
			to = new Vector3(-sign_x * Common.UI.ScreenSize.x, 0f, 0f);
		}
		// フェード開始
		m_coroutiner.Start(FadeCard(_view, _card));

		// クエスト情報をスライドさせる
		TweenPosition twn_pos = TweenPosition.Begin(_card.gameObject, m_Params.SecSlide, to);
		twn_pos.from = from;
		twn_pos.method = UITweener.Method.EaseOut;

		while (twn_pos.enabled)
		{
			yield return null;
		}
	}

	void SlideChange(QuestCard _cur_card, int _new_card_idx, AppearType _app_type)
	{
		// スライド演出用のスクリプトが消えるともうCardクラスの中でめんどくさい
		// Collierの出し入れだけしとく
		if (_cur_card.collider != null)
		{
			// The old card's collider is turned off so no more throws register on it while it
			// leaves. The new card is created and slid in at the same moment. The old one is
			// destroyed and the buttons rebuilt for the new CurQuestID only when its exit
			// finishes.
			_cur_card.collider.enabled = false;
		}

		CoroutineTask task = new CoroutineTask(SlideCard(false, _cur_card, _app_type));
		task.OnComplete((x) =>
			{
				DeleteQuestCard(_cur_card);
				// ボタンの付け直し
				SetupButton(m_view_type, CurQuestID);
			});

		// 非表示しつつ、新たなクエスト情報を表示させる
		m_coroutiner.Start(task);

		CurCard = CreateQuestCard(m_quest_id_list[_new_card_idx], m_view_type);
		// SEは再生しない
		ViewCard(CurCard, true, _app_type);
		SoundManager.Play(SND_TYP.SE, 20050, 1f);
	}

	IEnumerator __ViewQuestProgress(uint _quest_id, QuestCard.Telop _telop, float _delay = 0f)
	{
		QuestCard card = CurCard;
		if (card == null)
		{
			yield break;
		}

		// Input and the sub menu are locked during the delay, the fade-in and the telop. The delay
		// counts down by Time.deltaTime, so 0.5 s at 60 fps takes about 30 frames. Then the OK
		// button fades in, and the control state saved on entry is put back.
		bool ctrl = GameManager.IsEnableUIControl();

		GameManager.DisableUIControl();
		MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenu);

		float delay = _delay;
		while (delay > 0f)
		{
			yield return null;
			delay -= Time.deltaTime;
		}

		ChangeTouchGuardEnable(true);
		// カード表示
		yield return m_coroutiner.StartChild(FadeCard(true, card));

		// テロップを演出する
		GDSQuestConfig.QuestBase quest_base = GameDataManager.QuestConfig.SearchQuestConfig(_quest_id);
		if (quest_base != null)
		{
			yield return m_coroutiner.StartChild(card.ViewTelop(_telop, quest_base.type, 1f));
		}

		GameManager.EnableUIControl();
		m_state = State.Select;
		m_BtnOk.gameObject.SetActive(true);
		m_BtnOk.GetComponent<MenuCommonButton>().MethodName = "OnOKButtonClick_Progress";
		TweenAlphaChild twn_alpha = TweenAlphaChild.Begin(m_BtnOk.gameObject, 0.3f, 1f);
		twn_alpha.from = 0f;

		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenu);

		if (ctrl)
		{
			GameManager.EnableUIControl();
		}
		else
		{
			GameManager.DisableUIControl();
		}
		// OKはスクリプト経由
		// 移行には一旦フェードアウト処理必要
	}

	private IEnumerator __Close()
	{
		// Input goes off and the touch guard's collider is disabled. OnCloseBegin receives the 0.3
		// s used for the button fade so outside effects can match it. IsViwing is false before
		// OnCloseEnd runs, and with IsAutoDelete set the panel destroys itself last.
		GameManager.DisableUIControl();	// OKボタン押下時
		ChangeTouchGuardEnable(false);

		// 閉じ演出のバックにかかる演出のフックポイント
		if (OnCloseBegin != null)
		{
			OnCloseBegin(0.3f);
		}

		FadeWidgets(m_PanelBtn.gameObject, 0.3f, 1f, 0f);

		yield return m_coroutiner.StartChild(FadeCard(false, CurCard));

		m_is_viewing = false;

		Finalize();
		GameManager.SetEnableUIControl(m_before_virw_ui_ctrl);

		// 閉じきったところでフックポイント
		if (OnCloseEnd != null)
		{
			OnCloseEnd();
		}

		if (IsAutoDelete)
		{
			GameObject.Destroy(gameObject);
		}
	}



	private void ChangeTouchGuardEnable(bool _enable)
	{
		// Has no effect when IsUseBack is false. Otherwise the guard object is always activated
		// and only its collider is switched, so the guard stays active after being "disabled".
		if (m_TouchGuard == null || !IsUseBack)
		{
			return;
		}

		if (m_TouchGuard)
		{
			m_TouchGuard.SetActive(true);
		}
		if (m_TouchGuard.collider)
		{
			m_TouchGuard.collider.enabled = _enable;
		}
	}

	private void FadeWidgets(GameObject _go, float _duration, float _from, float _to)
	{
		// Setting from and resetting the tween makes every call play from _from, not from the
		// alpha the widgets have now.
		TweenAlphaChild twn = TweenAlphaChild.Begin(_go, _duration, _to);
		if (twn == null)
		{
			return;
		}
		twn.from = _from;
		twn.Reset();
		twn.enabled = true;
	}

	void Update()
	{
		if (m_changable_card)
		{
			// The arrows take the x of m_AlphaAnimation.position as their alpha, and an arrow is
			// hidden when CanChangeIdx rules out that direction.
			float alpha = m_AlphaAnimation.position.x;

			// 移動可能なら
			if (CanChangeIdx(-1))
			{
				m_LeftArrow.alpha = alpha;
			} else {
				m_LeftArrow.alpha = 0f;
			}
			if ( CanChangeIdx(1) )
			{
				m_RightArrow.alpha = alpha;
			} else {
				m_RightArrow.alpha = 0f;
			}
		}

		if (m_state == State.Select)
		{
			// While in Select with no button recorded, UI control is forced on every frame, which
			// overrides anything else that disabled it in that state.
			if (m_pushed_btn == ButtonType.None)
			{
				if (! GameManager.IsEnableUIControl())
				{
					GameManager.EnableUIControl();
				}
			}
		}

		// まずはコルーチン実行じゃい
		if (m_coroutiner != null)
		{
			// Every coroutine in this class advances here, once per frame.
			m_coroutiner.MoveNext();
		}
		
		// v1.2 クエストの目的がデリバリーも含めて調達ならば 報告ボタンの状態はクエスト状態で変化させるより、
		// 常に報告ボタンを表示しておいて
		// 報告を押したら所持アイテムのクエストIDを総当たりして調達の場合は減らすという処理に変更する
		if ( m_view_type == QuestCardUIRoot.ViewType.Report && m_card != null )
		{
			// In Report view, each frame scans every purpose in every phase. If any purpose is
			// OBTAIN_HUNT, HUNT or TRANSPORT, the report button is forced white and clickable,
			// overriding the greying from UpdateReportButton.
			GDSQuestConfig.QuestBase quest_base = GameDataManager.QuestConfig.SearchQuestConfig(m_card.QuestID);
			if ( quest_base != null )
			{
				bool findopType = false;
				foreach ( GDSQuestConfig.Phase phase in quest_base.phase_array )
				{
					for ( int i = 0; i < phase.PurposeCnt; ++i )
					{
						GDSQuestConfig.Purpose purpose = phase.GetPurpose( i );
						if ( purpose == null )
						{
							continue;
						}

						// findされた時は 調達 or 討伐 or 輸送
						if ( purpose.type == GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT || purpose.type == GDSQuestConfig.PPS_TYPE.HUNT || purpose.type == GDSQuestConfig.PPS_TYPE.TRANSPORT )
						{
							findopType = true;
						}
					}
				}

				// デリバリーならば 常に報告ボタンは押せるようになってるはず
				if ( findopType && m_BtnReport != null )
				{
					Color col = Color.white;
					Common.UI.SetColorChildren(m_BtnReport.gameObject, col);
					BoxCollider box = m_BtnReport.GetComponent<BoxCollider>();
					if ((bool)box)
					{
						box.enabled = true;
					}

				}
			}
		}
		
	}

	// 現在のIDインデックスの加算
	bool AddCurIdx(int _add)
	{
		// Wraps around the ends. For example, with 4 ids, index 3 + 1 becomes 0 and index 0 - 1
		// becomes 3. Wrapping can only happen when IsLoopView is true, because CanChangeIdx
		// rejects out-of-range steps otherwise.
		if (! CanChangeIdx(_add))
		{
			return false;
		}
		m_cur_card_idx += _add;

		// 先頭から
		if (m_cur_card_idx < 0)
		{
			m_cur_card_idx += m_quest_id_list.Count;
		} else if (m_cur_card_idx >= m_quest_id_list.Count) {
			m_cur_card_idx -= m_quest_id_list.Count;
		}

		return true;
	}

	// 現在のインデックスが変更可能か
	bool CanChangeIdx(int _add)
	{
		// リストが2個以上じゃなければ変えられない
		if (m_quest_id_list.Count <= 1)
		{
			// With fewer than two ids there is nothing to move to; with looping on, any step is
			// allowed.
			return false;
		}

		// 変化したインデックスが範囲外
		int next_idx = m_cur_card_idx + _add;
		if (! IsLoopView)
		{
			if (next_idx < 0 || next_idx >= m_quest_id_list.Count)
			{
				return false;
			}
		}

		return true;
	}

	// クエストカードのコリジョンをオフにする
	void DisableCardCollision(QuestCard _card)
	{
		// Turns off every BoxCollider under the card, including the swipe collider added in
		// CreateQuestCard, so swiping stops too; each collider's name is printed to the log.
		BoxCollider[] boxes = _card.GetComponentsInChildren<BoxCollider>();
		if (boxes != null && boxes.Length > 0)
		{
			foreach (BoxCollider box in boxes)
			{
				print(box.name);
				box.enabled = false;
			}
		}
	}

	/// <summary>
	/// まだ表示していないクエストを表示する処理
	/// </summary>
	static public IEnumerator ShowAchieveQuestNotYetShown(QuestCardUIRoot _prefab, float _delay = 0f,
				bool _use_layer = false, bool _inc_layer = false)
	{
		// Shows achieved quests one after another, each on its own new instance of _prefab that is
		// destroyed once IsViwing turns false. IncLayer is paired with DecLayer only when both
		// _use_layer and _inc_layer are set. A null quest config does nothing, and a failed
		// instantiation ends the whole loop.
		GDSQuestConfig quest_comfig = GameDataManager.QuestConfig;
		//バトルから戻ってきたら　ダルサム先生で更新しない job=0という仕様だけど。。。。
		if ( quest_comfig == null )
		{
			yield break;
		}
		uint[] ids = quest_comfig.SearchAchieveQuestNotYetShown(GDSQuestConfig.TYPE.NONE);
		foreach (uint q_id in ids)
		{
			QuestCardUIRoot quest_card_root = GameObject.Instantiate(_prefab) as QuestCardUIRoot;
			if (quest_card_root == null)
			{
				yield break;
			}
			if (SceneLoader.Instance.CurrentSceneGameObject)
			{
				quest_card_root.transform.parent = SceneLoader.Instance.CurrentSceneGameObject.transform;
			}
			if (_use_layer)
			{
				if (_inc_layer)
				{
					MenuLayerManager.IncLayer(true, quest_card_root.gameObject);
				}
				else
				{
					MenuLayerManager.SetTagInHierarchy(quest_card_root.gameObject);
				}
			}
			
			quest_card_root.ViewQuestProgress(q_id, QuestCard.Telop.Achieve, _delay, QuestCardUIRoot.AppearType.Fade);

			while (quest_card_root.IsViwing)
			{
				yield return null;
			}

			GameObject.Destroy(quest_card_root.gameObject);

			if (_use_layer && _inc_layer)
			{
				MenuLayerManager.DecLayer();
			}

		}
	}
	
	// シーンが中断された( シーンはサスペンド、依頼強調演出が流される )
	public MenuEventManager.EventResult Suspend(
		GameObject _obj,
		ref GameObject[] _act_obj,
		ref System.Object[] _sys_param,
		ref System.Object[] _user_param)
	{
		// Responds only when the event object's parent has a QuestCardRequest, returning CONTINUE
		// then and END otherwise. Only PRODUCT purposes suspend the menu and open the recipe card
		// for the item's recipe.
		QuestCardRequest quest_card = _obj.transform.parent.GetComponent<QuestCardRequest>();
		if (quest_card)
		{
			if (quest_card.PurposeType == GDSQuestConfig.PPS_TYPE.PRODUCT)
			{
				MenuEventManager.SetSuspending(true);
				SoundManager.Play (SND_TYP.SE, MenuUtil.SOUND_ID_OK, 1f);
				uint recipe_id = GDSItemConfig.GetRecipeID(quest_card.PurposeItemID);

				// 中断が終わったらレシピ表示させる
				m_coroutiner.Start(SeqSuspendMenuToRecipe(recipe_id));
			}
			return MenuEventManager.EventResult.CONTINUE;
		}
		return MenuEventManager.EventResult.END;
	}

	IEnumerator SeqSuspendMenuToRecipe(uint _recipe_id)
	{
		// 中間で入力不可にする
		GameManager.DisableUIControl();
		// The current state is saved for Resume. The recipe card is created read-only beside this
		// panel, holds a reference back to it, and becomes the next menu manager. Suspending is
		// cleared even if the resource could not be created.
		m_old_state = m_state;
		m_state = State.RecipeCard;

		MenuResourceManager.LoadResource(RES_NAME_RECIPE_CARD, 0);
		// 準備完了まで待つ
		while (! MenuResourceManager.IsLoadedResource(RES_NAME_RECIPE_CARD))
		{
			yield return null;
		}
		GameObject obj = MenuResourceManager.CreateGameObject(RES_NAME_RECIPE_CARD);
		MenuResourceManager.RemoveResource(RES_NAME_RECIPE_CARD);

		GameManager.DisableUIControl();
		if (obj)
		{
			obj.transform.parent = transform.parent;
			m_recipe_card = obj.GetComponent<MenuMake_RecipeCard>();
			if (m_recipe_card)
			{
				m_recipe_card.CamraDepth = 40;
				m_recipe_card.ReadOnly = true;
				m_recipe_card.QuestCardMain = this;

				MenuEventManager.SetNextManager(m_recipe_card);
			}
		}
		MenuEventManager.SetSuspending(false);
	}


	// シーンが再度開始された
	public MenuEventManager.EventResult Resume(
		GameObject _obj,
		ref GameObject[] _act_obj,
		ref System.Object[] _sys_param,
		ref System.Object[] _user_param)
	{
		// Puts back the state saved in SeqSuspendMenuToRecipe and turns input on again after the
		// recipe card is closed.
		m_recipe_card = null;
		m_state = m_old_state;
		GameManager.EnableUIControl();
		return MenuEventManager.EventResult.CONTINUE;
	}




	// 2014/06/20
	// ボタンのフォルト設定用( 依頼を達成してない状態のボタン再表示処理 )
	public void ButtonFadeIn ()
	{
		// Both fades take 0.3 s on the whole button parent, and each sets its starting alpha
		// explicitly so it always plays the full range.
		TweenAlphaChild twn = TweenAlphaChild.Begin(m_BtnParent, 0.3f, 1.0f);
		if (twn)
		{
			twn.from = 0.0f;
			twn.Play(true);
		}
	}
	public void ButtonFadeOut ()
	{
		TweenAlphaChild twn = TweenAlphaChild.Begin(m_BtnParent, 0.3f, 0.0f);
		if (twn)
		{
			twn.from = 1.0f;
			twn.Play(true);
		}
	}
}
