/*
 * Shows a quick menu that lists quest purposes, either the open ones or the completed ones, on two
 * conveyor panels that slide past each other, with a talking NPC beside them. On BUILD_MENU, a
 * sequence on m_coroutiner asks the server for a clear reward while it loads the quest card UI
 * resource and the NPC talk data, and it waits for all three. It then picks the mode, fills
 * m_quest_data_list, lays out the panels and fades in, opening a reward window first if an item
 * was granted. Conveyor callbacks hand out and take back pooled QuestListItem panels by data
 * index. Clicking a card opens a QuestCardUIRoot whose quick-menu button sets an auto-move target
 * and closes the menu, and OnDestroy releases what was loaded and puts back the talk data that was
 * replaced.
 */
using System;
using System.Collections;
using UnityEngine;

public class MenuQuickMenu : MainMenuBase {

	/// <summary>
	/// Values start at 1 because UpdateMenuObject uses (int)mode - 1 as the row of
	/// BOTTOM_BUTTONS_ENABLE, and OnClick_ChangeList casts an int button parameter straight to
	/// Mode.
	/// </summary>
	public enum Mode {
		QuestList = 1,
		CompleteQuest,
	}

	private static readonly string TITLE_SPRITE_NAME_LIST = "title_f_quick";
	private static readonly string TITLE_SPRITE_NAME_COMP = "title_f_quick2";

	[SerializeField] private UIFont m_quest_item_font;

	[SerializeField] private QuestListItem m_quest_list_panel;
	[SerializeField] private UIPanel m_quest_list_conveyor_panel;
	[SerializeField] private MenuCommonConveyor m_quest_list_conveyor;
	[SerializeField] private UIPanel m_comp_list_conveyor_panel;
	[SerializeField] private MenuCommonConveyor m_comp_list_conveyor;
	[SerializeField] private UILabel m_quest_list_next_reward_num;
	[SerializeField] private UISprite m_menu_title;
	[SerializeField] private UIPanel m_god_show_panel;

	[SerializeField] private GameObject m_get_reward_window_res;

	[SerializeField] private GameObject m_change_bottuns_root;
	[SerializeField] private MenuCommonButton[] m_bottom_buttons;

	/// <summary>
	/// Set in SeqBuildMenu and SeqChangeMode; AddPanel reads it for IsCompleted and
	/// OnCardButtonClick reads it to pick the card view type.
	/// </summary>
	private Mode m_cur_mode;

	private static readonly string RES_QUEST_CARD_UI_ROOT = "QuestCardUIRoot";
	private QuestCardUIRoot m_quest_card_ui;

	private MenuCommonTalkNPC m_npc_chara;
	private TexUICtx m_chara_tex_ctx;
	/// <summary>
	/// Written by RequestQuestClearReward, so the mode choice, the PrevStoryCompNum update and the
	/// next-reward countdown must all run after that request.
	/// </summary>
	private int m_complete_quest_num;

	private static readonly string RES_COMMON_TALK_NPC = "CommonTalkNPC";
	private static readonly uint NPC_GOD_ID = 100010;
	private static readonly uint NPC_GOD_TALK_ID = 20;
	private static readonly float MESS_REP_TIME = 3f;

	/// <summary>
	/// Hold the NPC talk and talk text data that LoadTalkData swaps out for fresh instances;
	/// OnDestroy sets them back into GameDataManager.
	/// </summary>
	private GDSBase m_pushNpcTalk;
	private GDSBase m_pushTalkText;

	/// <summary>
	/// Each mode has its own pool of panels; m_cur_stock and m_cur_conveyor point at the pair for
	/// the current mode and are set in UpdateList, and all conveyor callbacks act on that pair.
	/// </summary>
	private MenuCommonConveyorStock<QuestListItem> m_quick_item_stock = new MenuCommonConveyorStock<QuestListItem>();
	private MenuCommonConveyorStock<QuestListItem> m_comp_item_stock = new MenuCommonConveyorStock<QuestListItem>();
	private MenuCommonConveyorStock<QuestListItem> m_cur_stock;
	private MenuCommonConveyor m_cur_conveyor;
	/// <summary>
	/// Maps each data index to the panel allocated for it, so RemovePanel can free the right
	/// instance; UpdateData reallocates it with one slot per entry.
	/// </summary>
	private QuestListItem[] m_quest_item_panel_list;
	/// <summary>
	/// Rows are modes in enum order and columns follow m_bottom_buttons; a positive value shows the
	/// button, so QuestList shows buttons 0 and 2 and CompleteQuest shows 1 and 2.
	/// </summary>
	private readonly int[,] BOTTOM_BUTTONS_ENABLE = {
		{ 1, -1, 1},
		{-1,  1, 1},
	};

	private int m_quest_data_num;
	private GDSQuestQuickInfo.Purpose[] m_quest_data_list;

	/// <summary>
	/// Stepped once per frame from Update; every sequence started on it advances only there, unlike
	/// MessageLoop, which runs on Unity's StartCoroutine.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();

	private void Awake()
	{
		// The base class dispatches each menu event through m_fnc_table to the handler registered
		// for its type.
		m_fnc_table.Add(MenuEventManager.EventType.BUILD_MENU			, this.BuildMenu		);
		m_fnc_table.Add(MenuEventManager.EventType.SUSPEND_MENU_PST	, this.SuspendMenu	);
		m_fnc_table.Add(MenuEventManager.EventType.RESUME_MENU		, this.ResumeMenu		);
		m_fnc_table.Add(MenuEventManager.EventType.CLOSE_MENU_PST		, this.CloseMenu		);
	}

	private void Start()
	{
		// The menu is pushed onto the event manager before BUILD_MENU is raised; OnDestroy pops it
		// again.
		MenuEventManager.PushInfo(this);
		MenuEventManager.ExecEvent(MenuEventManager.EventType.BUILD_MENU, null, null, null);
	}

	private void OnDestroy()
	{
		// Derives the same face sprite path as LoadTalkData so that the texture requested there is
		// released.
		GDSCharaConfig.CharaBase chara_base = GameDataCommon.CharaConfig.SearchCharaBase(NPC_GOD_ID);
		string chara_icon_path = chara_base.GetSpritePath(GDSCharaConfig.CHARA_FACE.NORMAL);
		TextureUIHelper.UnloadRequestTexture(chara_icon_path);

		GDSTalkText.ClearTalk(GameDataManager.DataType.TalkText);
		GameDataManager.ClearGameData(GameDataManager.DataType.NPCTalk);

		MenuResourceManager.RemoveResource(RES_QUEST_CARD_UI_ROOT);

		MenuEventManager.PopInfo();

		if (m_quest_card_ui) {
			GameObject.Destroy(m_quest_card_ui.gameObject);
			m_quest_card_ui = null;
		}

		// Puts back the data saved in LoadTalkData, so other screens see their own talk data again
		// after this menu closes.
		if (m_pushNpcTalk != null) {
			GameDataManager.SetGameData(GameDataManager.DataType.NPCTalk, m_pushNpcTalk);
			m_pushNpcTalk = null;
		}

		if (m_pushTalkText != null) {
			GameDataManager.SetGameData(GameDataManager.DataType.TalkText, m_pushTalkText);
			m_pushTalkText = null;
		}
	}

	private void Update()
	{
		// Sequences advance before the base menu update in each frame.
		m_coroutiner.MoveNext();
		MainMenuUpdate();
	}

	private MenuEventManager.EventResult BuildMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		// The building flag stays set until the last line of SeqBuildMenu clears it, after the
		// fade and any reward window.
		MenuEventManager.SetBuilding(true);
		m_coroutiner.Start( this.SeqBuildMenu() );
		return MenuEventManager.EventResult.CONTINUE;
	}
	private IEnumerator SeqBuildMenu()
	{
		// クリア報酬取得リクエスト
		bool is_request_end = false;
		uint reward_item_id = 0;
		uint reward_item_num = 0;
		// The reward request, the card UI load and the talk load run at the same time; each raises
		// its own flag and the loops below wait for all of them.
		m_coroutiner.StartChild(
			this.RequestQuestClearReward((bool is_reward, uint _item_id, int _item_num) => {
				// クリア報酬取得
				if(is_reward) {
					PlayDataManager.InventoryStatus.AddItem(_item_id, (uint)_item_num, ADD_ITEM_ATTR_BIT.NONE);
					reward_item_id = _item_id;
					reward_item_num = (uint)_item_num;
				}

				// クリア数更新
				if((uint)m_complete_quest_num > PlayDataManager.PlayerData.PrevStoryCompNum) {
					PlayDataManager.PlayerData.PrevStoryCompNum = (uint)m_complete_quest_num;
				}

				is_request_end = true;
			})
		);

		// トークデータ読み込み
		bool is_loaded_talk = false;
		MenuResourceManager.LoadResource(RES_QUEST_CARD_UI_ROOT);
		m_coroutiner.StartChild(
			this.LoadTalkData(() => {
				is_loaded_talk = true;
			})
		);

		while(MenuResourceManager.IsLoadedResource(RES_QUEST_CARD_UI_ROOT) == false) {
			yield return null;
		}

		while(is_request_end == false) {
			yield return null;
		}

		while(is_loaded_talk == false) {
			yield return null;
		}

		// どっち出すか先に決めておく
		int all_quest_num = GameDataManager.QuestQuickInfo.ListPurpose.Count;
		// Completed mode is chosen when a reward item came back or every purpose is done; with 9
		// purposes, 9 done gives CompleteQuest, while 5 done and no reward gives QuestList.
		// UpdateData must run before UpdateList, which sizes the conveyor from m_quest_data_num.
		m_cur_mode = (0 < reward_item_id || all_quest_num <= m_complete_quest_num) ? Mode.CompleteQuest : Mode.QuestList;
		this.UpdateData(m_cur_mode);
		this.UpdateMenuObject(m_cur_mode);
		this.UpdateList(m_cur_mode);
		MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
		while(MenuFade.IsFadeIn() == false) {
			yield return null;
		}

		// 報酬アイテム
		if(0 < reward_item_id) {
			GameObject reward_window_obj = GameObject.Instantiate(m_get_reward_window_res) as GameObject;
			Common.Utility.ResetTransform(reward_window_obj.transform, gameObject.transform);
			MenuQuickMenuReward reward_menu = reward_window_obj.GetComponent<MenuQuickMenuReward>();
			reward_menu.Setup(reward_item_id, reward_item_num);

			reward_menu.RunWindow();
			while(reward_menu.IsRunWindow) {
				yield return null;
			}

			if(reward_window_obj != null) {
				GameObject.Destroy(reward_window_obj);
				reward_window_obj = null;
			}
		}

		StartCoroutine(MessageLoop());

		// Input is turned on only after any reward window has closed.
		GameManager.EnableUIControl();

		MenuEventManager.SetBuilding(false);
	}

	private IEnumerator LoadTalkData(Action _end_callback)
	{
		// Saves the current data first, then puts in empty instances for this menu to fill.
		m_pushNpcTalk = GameDataManager.GetGameData<GDSBase>(GameDataManager.DataType.NPCTalk);
		m_pushTalkText = GameDataManager.GetGameData<GDSBase>(GameDataManager.DataType.TalkText);
		GameDataManager.SetGameData(GameDataManager.DataType.NPCTalk, new GDSNPCTalk());
		GameDataManager.SetGameData(GameDataManager.DataType.TalkText, new GDSTalkText());

		MenuResourceManager.LoadResource(RES_COMMON_TALK_NPC);

		GameDataManager.MakePathExt path_ext = new GameDataManager.MakePathExt();
		path_ext.mode = 1;
		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.NPCTalk, path_ext);
		// The common talk load starts only once the NPC talk load is no longer running; the next
		// loop also waits for the NPC resource.
		while(GameDataManager.IsLoadingGameData) {	// NPCトークロード待ち
			yield return null;
		}

		GDSTalkText.LoadCommonTalk(GameDataManager.DataType.TalkText, NPC_GOD_ID, NPC_GOD_TALK_ID);

		while(GameDataManager.IsLoadingGameData || MenuResourceManager.IsLoadedResource(RES_COMMON_TALK_NPC) == false) { // NPCトークが読みきれるまで待ち、リソース読みきれるまで待ち
			yield return null;
		}

		m_npc_chara = MenuResourceManager.CreateGameObject<MenuCommonTalkNPC>(RES_COMMON_TALK_NPC);
		// The resource is removed right after the instance is created; the instance stays parented
		// under m_god_show_panel.
		MenuResourceManager.RemoveResource(RES_COMMON_TALK_NPC);

		Common.Utility.ResetTransform(m_npc_chara.transform, m_god_show_panel.transform);
		m_npc_chara.transform.localPosition = new Vector3(40f, -120f);

		GDSCharaConfig.CharaBase chara_base = GameDataCommon.CharaConfig.SearchCharaBase(NPC_GOD_ID);
		string chara_icon_path = chara_base.GetSpritePath(GDSCharaConfig.CHARA_FACE.NORMAL);
		// This texture request is matched by the unload in OnDestroy.
		m_chara_tex_ctx = TextureUIHelper.LoadRequestTexture(chara_icon_path);
		m_npc_chara.CreateCharaIcon(m_chara_tex_ctx, null, false, MenuCommonTalkNPC.Type.Normal);
		m_npc_chara.SetupName(chara_base.GetName(), m_quest_item_font);

		if(_end_callback != null) {
			_end_callback();
		}
	}

	private MenuEventManager.EventResult SuspendMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		int panel_idx = 0;
		// The optional first user parameter is read as a panel index and is 0 when it is absent.
		if(MenuEventManager.CheckParamNum(ref _user_param, 1)) {
			panel_idx = (int)_user_param[0];
		}

		m_coroutiner.Start( this.SeqSuspendMenu(panel_idx) );
		return MenuEventManager.EventResult.END;
	}
	private IEnumerator SeqSuspendMenu(int _panel_idx)
	{
		MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
		while(MenuFade.IsFadeOut() == false) {
			yield return null;
		}
	}

	private MenuEventManager.EventResult ResumeMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		m_coroutiner.Start( this.SeqResumeMenu() );
		return MenuEventManager.EventResult.CONTINUE;
	}
	private IEnumerator SeqResumeMenu()
	{
		// Input is off while the menu fades back in and comes back on once the fade is done.
		GameManager.DisableUIControl();

		MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
		while(MenuFade.IsFadeIn() == false) {
			yield return null;
		}

		GameManager.EnableUIControl();
	}

	private MenuEventManager.EventResult CloseMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		EndSubMenu(true, MenuFade.FadeDepth.Bottom);
		return MenuEventManager.EventResult.END;
	}

	private void UpdateData(Mode _mode)
	{
		// Cleared first so that, with nothing to show, the list stays null and the count stays
		// zero.
		m_quest_data_list = null;	// とりあえず初期化
		m_quest_data_num = 0;

		// GetEnablePurpose(true) is the same call RequestQuestClearReward uses to count completed
		// purposes.
		bool is_participle = _mode == Mode.CompleteQuest;
		GDSQuestQuickInfo quick_info = GameDataManager.QuestQuickInfo;
		GDSQuestQuickInfo.Purpose[] purposes = quick_info.GetEnablePurpose(is_participle);
		if((0 < m_quest_data_num && purposes == null)
			|| purposes == null) {	// 表示出来るやつないので終了
			return;
		}

		m_quest_data_list = purposes;
		m_quest_data_num = m_quest_data_list.Length;

		// Completed entries are reversed in place; with 5 entries, 0 swaps with 4 and 1 with 3,
		// and 2 stays where it is.
		if(_mode == Mode.CompleteQuest) {
			GDSQuestQuickInfo.Purpose swap_purpose = null;
			int num = m_quest_data_num / 2;
			for(int i=0; i<num; ++i) {
				swap_purpose = m_quest_data_list[i];
				m_quest_data_list[i] = m_quest_data_list[m_quest_data_num - (i + 1)];
				m_quest_data_list[m_quest_data_num - (i + 1)] = swap_purpose;
			}
		}

		m_quest_item_panel_list = new QuestListItem[m_quest_data_num];
	}

	private void UpdateMenuObject(Mode _mode)
	{
		// 表示するメニューの初期化
		m_quest_list_conveyor_panel.gameObject.SetActive(m_cur_mode == Mode.QuestList);
		m_comp_list_conveyor_panel.gameObject.SetActive(m_cur_mode == Mode.CompleteQuest);

		// 表示していないメニューは画面外へ
		GameObject act_menu = (_mode == Mode.CompleteQuest) ? m_comp_list_conveyor_panel.gameObject : m_quest_list_conveyor_panel.gameObject;
		GameObject no_act_menu = (_mode == Mode.CompleteQuest) ? m_quest_list_conveyor_panel.gameObject : m_comp_list_conveyor_panel.gameObject;
		Vector3 out_dir = (_mode == Mode.CompleteQuest) ? Vector3.left : Vector3.right;
		Vector3 act_pos = act_menu.transform.localPosition;
		// The hidden panel is put 640 units to one side; in CompleteQuest mode out_dir is left, so
		// the quest list goes to act_pos + 640 on x, and in QuestList mode the completed list goes
		// to act_pos - 640.
		Vector3 no_act_pos = act_pos - out_dir * 640f;
		act_menu.gameObject.transform.localPosition = act_pos;
		no_act_menu.gameObject.transform.localPosition = no_act_pos;

		// タブボタンの表示切替
		int num = m_bottom_buttons.Length;
		for(int i=0; i<num; ++i) {
			bool is_active = 0 < BOTTOM_BUTTONS_ENABLE[(int)m_cur_mode - 1, i];
			m_bottom_buttons[i].gameObject.SetActive(is_active);
		}

		// タイトル初期化
		m_menu_title.spriteName = m_cur_mode == Mode.QuestList ? TITLE_SPRITE_NAME_LIST : TITLE_SPRITE_NAME_COMP;
		m_menu_title.MakePixelPerfect();

		// 次の報酬が出るのに必要なクリア数を初期化
		m_quest_list_next_reward_num.text = (3 - (m_complete_quest_num % 3)).ToString();
	}

	private void UpdateList(Mode _mode)
	{
		// ほんとは怒られるかもだけど、気にしない
		if(!m_quest_list_conveyor) {
			return;
		}

		switch(_mode) {
		case Mode.QuestList:
			m_cur_conveyor = m_quest_list_conveyor;
			m_cur_stock = m_quick_item_stock;
			break;
		case Mode.CompleteQuest:
			m_cur_conveyor = m_comp_list_conveyor;
			m_cur_stock = m_comp_item_stock;
			break;
		}
		// The callbacks are bound again on every call so they point at the current pair; ObjectNum
		// is set after Reset, then ForceUpdate refreshes the conveyor.
		m_cur_stock.CallbackFuncCreateItem = this.CreateStockPanel;
		m_cur_stock.CallbackFuncDeleteItem = this.DeleteStockPanel;
		m_cur_conveyor.CallbackFuncAddObject = this.AddPanel;
		m_cur_conveyor.CallbackFuncRemoveObject = this.RemovePanel;
		m_cur_conveyor.CallbackFuncResetObject = this.ResetPanel;
		m_cur_conveyor.Reset();
		m_cur_conveyor.ObjectNum = m_quest_data_num;
		m_cur_conveyor.ForceUpdate();
	}

	private void CreateStockPanel(int _idx, Transform _parent)
	{
		QuestListItem item = null;
		item = GameObject.Instantiate(m_quest_list_panel) as QuestListItem;
		// Card button clicks on every new panel are routed to this menu's game object.
		item.CallBackObjectClickCardButton = this.gameObject;
		m_cur_stock.Add(item);
	}

	private void DeleteStockPanel(QuestListItem _panel)
	{
		if(_panel != null && _panel.gameObject != null) {
			GameObject.DestroyImmediate(_panel.gameObject);
		}
	}

	private void AddPanel(int _idx, Transform _trns)
	{
		// Only the upper bound is checked; indices past the data count get no panel.
		if(_idx >= m_quest_data_num) {
			return;
		}

		GDSQuestQuickInfo.Purpose chara_info = m_quest_data_list[_idx];
		if(chara_info == null) {
			return;
		}

		// Alloc may reuse a pooled panel; a stock count that has grown means a new instance was
		// made, and only that instance gets the conveyor components.
		int prev_num = m_cur_stock.Count;
		QuestListItem item = m_cur_stock.Alloc(_idx, _trns);
		if(item != null) {
			m_quest_item_panel_list[_idx] = item;

			GDSQuestConfig.QuestBase quest_config = GameDataManager.QuestConfig.SearchQuestConfig(chara_info.quest_id);
			QuestListItem.Data data = new QuestListItem.Data();
			data.Quest = quest_config;
			data.Purpose = chara_info.quest_purpose;
			data.QuickPurpose = chara_info;
			data.IsCompleted = (m_cur_mode == Mode.CompleteQuest);
			item.Setup(m_quest_item_font, data, QuestListItem.Type.Quick);

			// The zero-padded index, such as "007" for 7, is parsed back by OnCardButtonClick to
			// find the data entry, so both must keep the same format.
			item.name = _idx.ToString("000");
			item.transform.parent = _trns;
			item.transform.localPosition = Vector3.zero;
			item.transform.localScale = Vector3.one;

			if(prev_num != m_cur_stock.Count) {	// 新規生成時のみ、ボタンにコンベア用コンポーネントを付ける
				MenuCommonButton[] buttons = item.GetComponentsInChildren<MenuCommonButton>();
				foreach(MenuCommonButton button in buttons) {
					if(button) {
						button.gameObject.AddComponent<MenuCommonConveyorContents>();
					}
				}
			}
		}
	}

	private void RemovePanel(int _idx, Transform _trns)
	{
		// Out-of-range indices are ignored; a slot that is already null is left alone, so a second
		// remove does nothing.
		if(_idx < 0 || _idx >= m_quest_data_num) {
			return;
		}

		if(m_quest_item_panel_list != null && m_quest_item_panel_list[_idx] != null) {
			m_cur_stock.Free(m_quest_item_panel_list[_idx]);
			m_quest_item_panel_list[_idx] = null;
		}
	}

	private void ResetPanel(int num=0)
	{
		// The conveyor's reset callback clears the whole current stock.
		m_cur_stock.Reset();
	}

	/// <summary>
	/// Resets the stock of the given mode whatever the current mode is; SeqChangeMode uses it to
	/// clear the outgoing list after the slide.
	/// </summary>
	private void ResetPanelForce(Mode _mode)
	{
		switch(_mode) {
		case Mode.QuestList:
			m_quick_item_stock.Reset();
			break;
		case Mode.CompleteQuest:
			m_comp_item_stock.Reset();
			break;
		}
	}

	private void OnClick_ChangeList(object _param)
	{
		// The click parameter must be an object[] with at least one element, whose first element
		// is cast to Mode.
		object[] param = _param as object[];
		if(param == null) {
			return;
		}

		if(MenuEventManager.CheckParamNum(ref param, 1) == false) {
			return;
		}

		m_coroutiner.Start( this.SeqOnClick_ChangeList((int)param[0]) );
	}
	private IEnumerator SeqOnClick_ChangeList(int _type)
	{
		yield return m_coroutiner.StartChild( this.SeqChangeMode((Mode)_type) );
	}

	private IEnumerator SeqChangeMode(Mode _next_mode)
	{
		GameManager.DisableUIControl();

		// The old mode is kept so that its stock can be reset once the slide ends.
		Mode old_mode = m_cur_mode;
		m_cur_mode = _next_mode;

		// Both panels stay active during the slide; UpdateMenuObject afterwards hides the outgoing
		// one and moves it off screen.
		m_quest_list_conveyor_panel.gameObject.SetActive(true);
		m_comp_list_conveyor_panel.gameObject.SetActive(true);
		this.UpdateData(m_cur_mode);
		this.UpdateList(m_cur_mode);

		// 動かす
		yield return m_coroutiner.StartChild( this.__SeqMenuSlideIn(_next_mode) );
		this.ResetPanelForce(old_mode);

		this.UpdateMenuObject(m_cur_mode);

		GameManager.EnableUIControl();
	}
	private IEnumerator __SeqMenuSlideIn(Mode _next_mode)
	{
		GameObject in_menu = (_next_mode == Mode.CompleteQuest) ? m_comp_list_conveyor_panel.gameObject : m_quest_list_conveyor_panel.gameObject;
		GameObject out_menu = (_next_mode == Mode.CompleteQuest) ? m_quest_list_conveyor_panel.gameObject : m_comp_list_conveyor_panel.gameObject;
		UIScrollBar in_conv_menu = in_menu.GetComponentInChildren<UIScrollBar>();
		UIScrollBar out_bar_menu = out_menu.GetComponentInChildren<UIScrollBar>();
		// Scroll bars are hidden while the panels move and turned back on at the end.
		in_conv_menu.gameObject.SetActive(false);
		out_bar_menu.gameObject.SetActive(false);

		Vector3 dir = (_next_mode == Mode.CompleteQuest) ? Vector3.left : Vector3.right;
		// Both paths are taken from the outgoing panel's position; going to CompleteQuest with
		// base (0,0), dir is left, so the outgoing panel ends at (-640,0) and the incoming one
		// starts at (640,0).
		Vector3 base_pos = out_menu.transform.localPosition;
		Vector3 out_end_pos = base_pos + dir * 640f;
		Vector3 in_start_pos = base_pos - dir * 640f;

		// IN
		TweenPosition tween_pos_in = Common.Utility.AddComponentNoDuplication<TweenPosition>(in_menu);
		tween_pos_in.from = in_start_pos;
		tween_pos_in.to = base_pos;
		tween_pos_in.method = UITweener.Method.EaseOut;
		tween_pos_in.duration = 0.3f;
		in_menu.gameObject.transform.localPosition = in_start_pos;

		// OUT
		TweenPosition tween_pos_out = Common.Utility.AddComponentNoDuplication<TweenPosition>(out_menu);
		tween_pos_out.from = base_pos;
		tween_pos_out.to = out_end_pos;
		tween_pos_out.method = UITweener.Method.EaseOut;
		tween_pos_out.duration = 0.3f;
		out_menu.gameObject.transform.localPosition = base_pos;

		float time = 0f;
		// The wait matches the 0.3 s tween duration; the tweens are then removed and both panels
		// snapped to their end positions.
		while(time < 0.3f) {
			time += Time.deltaTime;
			yield return null;
		}

		if(tween_pos_in) {
			Destroy(tween_pos_in);
		}
		if(tween_pos_out) {
			Destroy(tween_pos_out);
		}

		in_menu.gameObject.transform.localPosition = base_pos;
		out_menu.gameObject.transform.localPosition = out_end_pos;
		in_conv_menu.gameObject.SetActive(true);
		out_bar_menu.gameObject.SetActive(true);
	}

	private void OnCardButtonClick(GameObject _obj)
	{
		// A card opens only once its resource is loaded and no other card is open.
		if(MenuResourceManager.IsLoadedResource(RES_QUEST_CARD_UI_ROOT) == false) {
			return;
		}

		if(m_quest_card_ui != null) {
			return;
		}

		// アイテム番号を取得
		int item_idx = -1;
		// Walks up from the clicked object to the first QuestListItem, whose name holds the data
		// index set by AddPanel; item_idx stays -1 when no such parent is found.
		for(Transform tmp_parent = _obj.transform.parent; tmp_parent; tmp_parent = tmp_parent.parent) {
			QuestListItem item = tmp_parent.GetComponent<QuestListItem>();
			if(item != null) {
				item_idx = int.Parse(item.gameObject.name);
				break;
			}
		}

		m_quest_card_ui = MenuResourceManager.CreateGameObject<QuestCardUIRoot>(RES_QUEST_CARD_UI_ROOT);
		if(m_quest_card_ui == null) {
			return;
		}
		m_quest_card_ui.transform.parent = this.transform;

		m_quest_card_ui.IsUseBack = true;
		// The close handler sets m_quest_card_ui back to null so that another card can be opened.
		m_quest_card_ui.IsAutoDelete = true;

		m_quest_card_ui.QuickPurpose = m_quest_data_list[item_idx];

		m_quest_card_ui.OnCloseEnd = () => {
			// The auto-move target is set and the menu closed only when the card was left through
			// its quick-menu button; any other way out just frees the slot.
			if(m_quest_card_ui.PushedButton == QuestCardUIRoot.ButtonType.QuickMenu) {
				GDSQuestQuickInfo.Purpose purpose = m_quest_data_list[item_idx];

				switch(purpose.pps_type) {
				case GDSQuestQuickInfo.PPS_TYPE.DUNGEON:
				case GDSQuestQuickInfo.PPS_TYPE.TOWN:
				case GDSQuestQuickInfo.PPS_TYPE.SHOP:
				case GDSQuestQuickInfo.PPS_TYPE.FIELD:
					// A map purpose falls back to its map_id when no area is found for it, and
					// otherwise uses the area's dest_point_hash.
					uint dest_point_id = purpose.map_id;
					GDSMapConfig.AreaBase area = GameDataManager.MapConfig.SearchAreaBase(purpose.map_id);
					if(area != null) {
						dest_point_id = area.dest_point_hash;
					}
					PlayDataManager.PlayerData.AutoDestPoint = dest_point_id;
					break;
				case GDSQuestQuickInfo.PPS_TYPE.PRODUCT:
					PlayDataManager.PlayerData.AutoMoveRecipeID = purpose.param_id;
					break;
				}

				MenuEventManager.ExecEvent(MenuEventManager.EventType.CLOSE_MENU_PRE, null, null, null);
			}

			m_quest_card_ui = null;
		};

		m_quest_card_ui.ViewQuestCard(
			m_quest_data_list[item_idx].quest_id,
			(m_cur_mode == Mode.QuestList) ? QuestCardUIRoot.ViewType.QuickMenu : QuestCardUIRoot.ViewType.QuickMenuComp,
			QuestCardUIRoot.AppearType.SlideL
		);
	}

	private IEnumerator MessageLoop()
	{
		// Talk lines cycle once: when there is no window or it has finished speaking, the wait
		// builds up to MESS_REP_TIME (3 s) before the next line. Because wait starts at 3, the
		// first line shows at once. The loop stops after the last line, or after the first when
		// there is only one, then idles while the NPC exists.
		int cnt = 0;
		float wait = MESS_REP_TIME;
		GDSTalkText.TalkText[] text_array = GameDataManager.TalkText.TalkTextList;

		while(m_npc_chara) {
			if(m_npc_chara.TalkWin == null || m_npc_chara.TalkWin.IsSpeakEnd) {
				wait += Time.deltaTime;
				if(MESS_REP_TIME <= wait) {
					wait = 0f;
					m_npc_chara.SetupWindow(MenuCommonTalkWindow.WindowType.Normal, MenuCommonTalkWindow.Direct.Left, text_array[cnt].text, m_quest_item_font, false, MenuCommonTalkNPC.Type.Normal);
					m_npc_chara.ShowWindow();
					++cnt;
					if(text_array.Length <= cnt) {
						break;
					} else if(text_array.Length <= 1) {
						break;
					}
				}
			}
			yield return null;
		}

		while(m_npc_chara) {
			yield return null;
		}
	}

	/** クリア報酬取得リクエスト　*/
	private IEnumerator RequestQuestClearReward(Action<bool, uint, int> _responseCallBack)
	{
		// Rewards due are completed / 3, so 10 completed gives 3; a request is sent only when the
		// rewards already received are fewer, and it carries the total due as cleared_count.
		int reward_num = 0;

		// 完了数取得
		GDSQuestQuickInfo.Purpose[] purposes = GameDataManager.QuestQuickInfo.GetEnablePurpose(true);
		// This is the only place m_complete_quest_num is set; it counts completed purposes and is
		// 0 when there are none.
		m_complete_quest_num = (purposes == null) ? 0 : purposes.Length;

		// 3個でご褒美一回
		reward_num = (purposes == null) ? 0 : m_complete_quest_num / 3;

		// 受け取った数
		uint cleared_num = PlayDataManager.PlayerData.StoryClearRewardNum;

		// リクエスト
		bool is_reward_get = (cleared_num < reward_num);
		// The callback still runs with no reward, so SeqBuildMenu's wait always ends on this path.
		if(is_reward_get == false) {	// ご褒美渡せないときは報酬チェック終了
			if(_responseCallBack != null) {
				_responseCallBack(false, 0, 0);
			}
			yield break;
		}

		Net.StoryBonusStoredAction.RequestParam_get_bonus request_params = new Net.StoryBonusStoredAction.RequestParam_get_bonus();
		request_params.cleared_count = reward_num;

		int task_id = 0;
		task_id = NetTask.Regist(Net.ActionApi.StoryBonusStored_get_bonus(request_params));

		while(NetTask.IsDone(task_id) == false) {	// 通信終了待ち
			yield return null;
		}

		// A nonzero item_cd counts as a granted reward; the task is unregistered only after the
		// callback has run.
		Net.StoryBonusStoredAction.ResponseParam_get_bonus response_result = Net.ActionApi.StoryBonusStored_get_bonusResponse(NetTask.GetResult(task_id));
		if(_responseCallBack != null) {
			_responseCallBack(response_result.item_cd != 0, response_result.item_cd, response_result.item_num);
		}

		NetTask.Unregist(task_id);
	}
}
