/*
 * Runs one town spot, either the main plaza or a side spot, as a Unity component. Build resets the
 * drag view, sets which plaza-only objects show and starts PlazaIn. PlazaIn loads resources, NPC
 * data and the background, draws seats and an order-right budget, then spawns NPCs. Every
 * coroutine goes through m_coroutiner, which Update advances once per frame, and m_state gates
 * touch input so taps act only in InPlaza. Tapping an NPC leads to a quest card, a one-line
 * bubble, spot commands or a full MenuTalk scene. PlazaOut then saves the plaza's NPC list, tears
 * everything down and hands control back to the town map.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;
using Net;

// 大広場・各スポット
public class TownPlaza : MonoBehaviour
{
	/// <summary>
	/// Shared runner for every sequence in this class. It advances only through the MoveNext call
	/// in Update, so anything started on it depends on this component being updated.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();

	////////////////////////////////////////////////////////
	//パブリック変数
	////////////////////////////////////////////////////////
	public enum State
	{
		/// <summary>
		/// InPlaza is the only state in which OnButtonClick and OnSpecialCharaClick act on taps.
		/// The other states mark that a command, talk, result or unlock sequence owns the screen.
		/// </summary>
		InPlaza,				// 広場中
		RunCmd,					// コマンド実行
		Talking,				// 会話中
		TalkEnd,				// 会話終了
		QuestResult,			// クエスト処理
		ShowUnlock				// 武器開放メッセージ
	}

	/// <summary>
	/// Assigns the property holder that every other method reads through main. OnEnable returns
	/// early while it is still null.
	/// </summary>
	void SetProperty(TownPlazaProperty _prop)
	{
		main = _prop;
	}

	////////////////////////////////////////////////////////
	//パブリック関数
	////////////////////////////////////////////////////////
	public TownPlaza.State PlazaState{
		get{
			return m_state;
		}
	}

	// シャッフルボタンがあるか
	private bool IsExistShuffleBtn{
		get{
			// Also serves as the main-plaza test, because SetPlazaObjectActive turns the shuffle
			// button on only for the TOWN spot type.
			return main.m_Objects.m_ShuffleButton.activeSelf;
		}
	}

	// シャッフルボタンが押せるか
	private bool IsEnableShuffleBtn{
		get{
			// Shuffling is allowed once the minutes since the last recorded shuffle reach
			// MinShuffleWait. For example, 20 minutes elapsed with a wait of 30 gives false, so
			// the button stays grey and a tap shows the wait message.
			return (System.DateTime.Now - m_last_shuffle_time).TotalMinutes >= main.m_Params.MinShuffleWait;
		}
	}

	// ラッキーモンスター開始か
	public bool IsLuckyMonsterBeginEnable{
		get{
			// Set only by PreMessage when a fortune reading begins a new lucky period. Each
			// PreMessage clears it at its start, and PostMessage clears it again.
			return is_lucky_monster_bgn_enable;
		}
	}

	/// <summary>
	/// Prefix of every spawned NPC object's name. CreateNPC appends the chara id, and OnButtonClick
	/// recognises NPC taps by this substring.
	/// </summary>
	private const string CHARA_NAME = "PlazaChara";
	/// <summary>
	/// While PlayDataManager.IsPrologeFlg is set, ViewCard saves only while this quest's phase
	/// number is below 6.
	/// </summary>
	private const uint PROLOGUE_QUEST_ID = 10300020;

	/// <summary>
	/// Duration in seconds of every menu bag fade done by BagFadeIn and BagFadeOut.
	/// </summary>
	private static readonly float BAG_FADE = 0.2f;
	private static readonly int SE_CHARA_IN = 20100;
	private static readonly int CHAPA_CAPACITY = 6;
	private static readonly string EffAppearNPCName = "eo001800";
	private static readonly string RES_EFF_QUEST_BLN = "eo000300";
	/// <summary>
	/// These names are requested in LoadResource, polled in PlazaIn and released in RemoveResource,
	/// so all three lists must name the same resources.
	/// </summary>
	private static readonly string SIMPLE_QUEST_LIST = "SimpleQuestList";
	private static readonly string TOUCH_WAIT_WIN = "TouchWaitWindow";
	private static readonly string QUEST_CARD_VIEWER = "QuestCardUIRoot";
	private static readonly string MENU_TALK = "LineTalk";
	private static readonly string MENU_CMN_TALK_WIN = "CommonTalkWindow";

	/// <summary>
	/// Loaded only when entering a TURTLE_RACE spot, and released by RemoveResource only while
	/// m_spot_type is TURTLE_RACE.
	/// </summary>
	private static readonly string RES_NAME_TURTLE = "TownTurtle";

	/// <summary>
	/// Type of the spot this instance shows. It is set in Setting and switches behaviour for the
	/// plaza, the fortune teller, the turtle race and resource release.
	/// </summary>
	private GDSTownConfig.SPOT_TYPE m_spot_type = GDSTownConfig.SPOT_TYPE.NONE;

	// メニューオブジェクト
	TownPlazaProperty main = null;

	// メニュー会話
	MenuTalk m_menu_talk = null;

	// プラザの移動先スポットタイプ
	private GDSTownConfig.SPOT_TYPE m_move_spot = GDSTownConfig.SPOT_TYPE.NONE;

	// ステート
	private State m_state = State.InPlaza;

	// 会話エリア
	class TalkArea
	{
		/// <summary>
		/// Screen region, in the frame GetTalkDirection builds (x wrapped to one screen width, y
		/// flipped), inside which a speaker's bubble uses this direction.
		/// </summary>
		public Rect rect = new Rect();
		public MenuCommonTalkWindow.Direct direct = MenuCommonTalkWindow.Direct.Bottom;
	}
	/// <summary>
	/// Six areas laid out by OnAwake as two rows of three. GetTalkDirection returns the first area
	/// that contains the point, so array order decides overlaps.
	/// </summary>
	private TalkArea[] m_talk_area = new TalkArea[6];

	// 今いる町
	private uint m_town_id = 0;

	// 今いる広場
	private uint m_plaza_id = 0;

	// 来る所　帰る所
	private Stack<GDSTownConfig.SPOT_TYPE> m_move_spot_stack = new Stack<GDSTownConfig.SPOT_TYPE>();

	// リソースをロードしたか
	private bool m_is_load_resource = false;

	// ショップデータ
	private ShopScript m_shop_script = null;

	// キャラクターリスト
	private Dictionary<uint, PlazaChara> m_chr_list = new Dictionary<uint, PlazaChara>();

	// キャラクターの残り配置数
	private int m_remain_order_num = 0;

	// 簡易クエスト一覧
	private SimpleQuestList m_simple_quest_list = null;

	// 最後にシャッフルした時間
	private System.DateTime m_last_shuffle_time;

	// ラッキーモンスター開始
	private bool is_lucky_monster_bgn_enable = false;

	// 前メッセージの通信エラー
	private bool IsPreMessageError = false;

	// 前メッセージで選ばれた会話ID
	private uint PreMessageTalkId = 0;

	// NPC位置計算
	class AppearSpace
	{
		/// <summary>
		/// Copied from the AppearPos entry. LotSpace gives this seat only to an NPC with the same
		/// appear_type.
		/// </summary>
		public int appear_type = 0;
		/// <summary>
		/// Id of the character sitting here, 0 when free. EnmptySpace finds the seat to free by
		/// this id.
		/// </summary>
		public uint chara_id = 0;
		public Vector2 position = Vector2.zero;
	}
	/// <summary>
	/// Seat bookkeeping for NPC placement. m_space_list keeps every seat added for the current
	/// visit, while m_space_lot holds the free seats LotSpace draws from. A seat leaves the lot
	/// when LotSpace assigns it and returns through EnmptySpace. PlazaOut calls Clear to empty both
	/// lists.
	/// </summary>
	class AppearManager
	{
		private List<AppearSpace> m_space_list = new List<AppearSpace>();
		public int Remain{
			get{
				// Counts free seats in the draw pool, not all seats.
				return m_space_lot.Count;
			}
		}
		private GDSBase.DataLot<AppearSpace> m_space_lot = new GDSBase.DataLot<AppearSpace>();
		private int m_remain = CHAPA_CAPACITY;

		public AppearSpace[] AppearArray{
			get{
				return m_space_list.ToArray();
			}
		}

		//---------------------------------------------
		// 複数追加
		//---------------------------------------------
		public void AddSpace(GDSNPCConfig.AppearPos _app_pos){
			// Registers one seat per position of the entry, each free and with weight 1 in the
			// draw pool. Entries that are not fixed positions also raise the random-seat count
			// that LotSpace's random branch requires. A null entry is ignored.
			if (_app_pos == null){
				return ;
			}

			foreach(Vector2 pos in _app_pos.pos){
				AppearSpace sp = new AppearSpace();
				sp.appear_type = _app_pos.appear_type;
				sp.position = pos;
				m_space_list.Add(sp);
				m_space_lot.Add(sp, 1);

				if (!_app_pos.IsFixPosition())
				{
					++m_random_pos_remain;
				}
			}
		}

		//---------------------------------------------
		// 固定座標を除外
		//---------------------------------------------
		public void RemoveFixPosition()
		{
			m_space_list.RemoveAll(x => GDSNPCConfig.AppearPos.IsFixPosition(x.appear_type));
		}

		//---------------------------------------------
		// 全削除
		//---------------------------------------------
		public void Clear()
		{
			// PlazaOut calls this so the next visit's AddSpace calls start from an empty seat set.
			m_space_list.Clear();
			m_space_lot.Clear();
		}

		//---------------------------------------------
		// 決められたNPCに空きを取得
		//---------------------------------------------
		public Vector2 LotSpace(CharaCreateData _ccd){
			// Claims a free seat whose appear_type equals the NPC's. Vector2.zero is returned for
			// a null NPC, an empty pool or no matching seat, and LotSpaceToNPC reads zero as "no
			// seat".
			if (_ccd==null){
				return Vector2.zero;
			}
			int lot_num = m_space_lot.Count;
			if (lot_num<=0){
				return Vector2.zero;
			}
			// Candidates come from the pool. Each loop below picks a random index and drops
			// non-matching candidates, so each candidate is tried at most once. Example:
			// candidates A (type 1) and B (type 2) with an NPC of type 2: if A is picked first it
			// is removed, and the next pass can only pick B.
			List<AppearSpace> lot_list = new List<AppearSpace>(m_space_lot.Lots(lot_num));
			if (lot_list==null){
				return Vector2.zero;
			}
			// Fixed-position NPCs ignore the random-seat counter; only an exact seat type match
			// counts.
			if (GDSNPCConfig.AppearPos.IsFixPosition(_ccd.appear_type))
			{// 固定座標の場合
				while (lot_list.Count>0)
				{
					int idx = Random.Range(0,lot_list.Count);
					AppearSpace sp_data = lot_list[idx];
					if (sp_data.appear_type==_ccd.appear_type)
					{
						sp_data.chara_id = _ccd.chara_id;
						m_space_lot.Remove(sp_data);
						return sp_data.position;
					}
					lot_list.RemoveAt(idx);
				}
			}
			else
			{// ランダム座標の場合
				// Random-position NPCs are seated only while at least one random seat is counted
				// free. A successful claim lowers that count by one.
				if (m_random_pos_remain>0)
				{
					while (lot_list.Count>0)
					{
						int idx = Random.Range(0,lot_list.Count);
						AppearSpace sp_data = lot_list[idx];
						if ( sp_data.appear_type==_ccd.appear_type)
						{
							sp_data.chara_id = _ccd.chara_id;
							m_space_lot.Remove(sp_data);
							--m_random_pos_remain;
							return sp_data.position;
						}
						lot_list.Remove(sp_data);
					}
				}
			}
			return Vector2.zero;
		}

		//---------------------------------------------
		// 空きにする
		//---------------------------------------------
		public void EnmptySpace(uint _chara_id)
		{
			// Frees the first seat held by the given character: its occupant is cleared, it goes
			// back into the draw pool with weight 1, and the random-seat count rises. An id that
			// no seat holds changes nothing.
			foreach (AppearSpace sp in m_space_list)
			{
				if (sp==null){
					continue;
				}
				if (sp.chara_id==_chara_id)
				{
					sp.chara_id = 0;
					m_space_lot.Add(sp, 1);
					++m_random_pos_remain;
					break;
				}
			}
		}

		//---------------------------------------------
		private int m_random_pos_remain = 0;

	}
	/// <summary>
	/// One manager per TownPlaza. PlazaIn fills it and PlazaOut clears it.
	/// </summary>
	private AppearManager m_appear_mngr = new AppearManager();

	//---------------------------------------------
	// キャラ作成データ
	//---------------------------------------------
	private class CharaCreateData{
		/// <summary>
		/// Quests found for the NPC by SearchNPCQuest. SetQuest fixes StoryQuest, while CreateNPC
		/// may later replace OtherQuest with a wrapped random quest.
		/// </summary>
		public GDSQuestConfig.QuestWithPriority StoryQuest{get;private set;}
		public GDSQuestConfig.QuestWithPriority OtherQuest{get;set;}
		/// <summary>
		/// Smaller values are placed first, because AppearNPC sorts ascending and walks priority
		/// values upward from 0.
		/// </summary>
		public int Priority{get;private set;}
		public GDSNPCConfig.Npc npc = null;
		public uint chara_id = 0;
		/// <summary>
		/// Whether this NPC holds one of the limited order rights. GiveOrderRight sets it and
		/// CreateNPC copies it to the spawned PlazaChara.
		/// </summary>
		public bool have_order_right = false;
		public int appear_type = 0;
		public Vector2 position = Vector2.zero;
		/// <summary>
		/// Random quest chosen in LotSpaceToNPC for an NPC with no story or other quest; CreateNPC
		/// turns it into OtherQuest.
		/// </summary>
		public GDSQuestConfig.QuestBase random_quest = null;
		
		//---------------------------------------------
		//クエストを設定
		//---------------------------------------------
		public void SetQuest(GDSQuestConfig.QuestWithPriority _story, GDSQuestConfig.QuestWithPriority _other){
			StoryQuest = _story;
			OtherQuest = _other;
			// Priority becomes the smallest of RANDOM_UN_ACCEPT and the priorities of the quests
			// present. Example: a story quest at value 2 and another quest at 5 give 2, provided
			// both are below RANDOM_UN_ACCEPT. With no quests the value stays RANDOM_UN_ACCEPT.
			Priority = (int)GDSQuestConfig.Priority.RANDOM_UN_ACCEPT;
			if (_story==null && _other==null)
			{
				Priority = (int)GDSQuestConfig.Priority.RANDOM_UN_ACCEPT;
			}
			else 
			{
				if (StoryQuest!=null)
				{
					Priority = Mathf.Min(Priority, (int)StoryQuest.priority);
				}
				if (OtherQuest!=null)
				{
					Priority = Mathf.Min(Priority, (int)OtherQuest.priority);
				}
			}
		}
	}

	// 会話情報
	private class LoadTalkInfo
	{
		/// <summary>
		/// Everything the talk routines need to load a script. Quest talks use quest_id and
		/// talk_id, normal talks use chara_id and npc_key. TalkIn reads talk_type and one_word to
		/// choose the one-line, special or full line path.
		/// </summary>
		public bool one_word = false;
		public GDSNPCTalk.TalkType talk_type = GDSNPCTalk.TalkType.Normal;
		public uint quest_id = 0;
		public uint talk_id = 0;
		public uint chara_id = 0;
		public uint npc_key = 0;
	}

	// ボタンのタッチイベント
	private void OnButtonClick(GameObject _go)
	{
		// Taps are ignored while a command, talk, quest result or unlock sequence is running.
		if (PlazaState != State.InPlaza){
			return ;
		}

		switch (_go.name)
		{
			case "BtnBack":				// 戻るボタン
				OnButtonBackClick(_go);
				break;
			case "btn_shuffle":			// 再配置
				OnButtonShuffleClick(_go);
				break;
		}
		// Checked after the switch. NPC buttons are named CHARA_NAME plus the chara id (for
		// example "PlazaChara1203"), so they are routed by substring.
		if (_go.name.Contains(CHARA_NAME))
		{// キャラクター
			OnButtonCharaClick(_go);
		}
	}
	
	//---------------------------------------------
	// 再配置(シャッフル)のボタンタッチ
	//---------------------------------------------
	private void OnButtonShuffleClick(GameObject _go){
		// Only the main plaza shows the shuffle button, so this also blocks shuffles in side
		// spots.
		if (!IsExistShuffleBtn){
			return;
		}

		if (IsEnableShuffleBtn || DebugParam.NPCShuffleForceEnable)
		{// 押す
			// While the trial_jump flag is set the shuffle time is not stored, so the wait does
			// not restart.
			if (!PlayDataManager.FlagStatus.GetGlobalBitFlag("trial_jump", false))
			{
				SetLastShuffleTime(m_plaza_id, System.DateTime.Now);	// 最後の入れ替えを現在時刻に
				m_last_shuffle_time = System.DateTime.Now;
			}

			// 音鳴らす
			SoundManager.Play(SND_TYP.SE, 20010, 1.0f, 0.0f, 0.0f);
			SoundManager.Play(SND_TYP.SE, 30046, 1.0f, 0.0f, 0.0f);

			// Replaces every NPC whose quest is not in progress and plays the appear effect on the
			// new ones.
			AppearNPC(true, true);
		}
		else
		{// 押せない
			// The message comes from the system text table. Nothing is recorded, so the wait keeps
			// counting from the last stored time.
			string shuffle = GameDataManager.SystemText.SearchTextString("town_plaza_shuffle_button");
			string text = shuffle;
			MenuCommonUI.ShowWindow(MenuCommonUI.WindowType.Common, text);
			// 音鳴らす
			SoundManager.Play(SND_TYP.SE, 20070, 1.0f, 0.0f, 0.0f);
		}
	}

	//---------------------------------------------
	// 戻るボタンのタッチ
	//---------------------------------------------
	private void OnButtonBackClick(GameObject _go)
	{
		// The save is written at the scene transition. RunBackSpot then leaves for the spot on top
		// of the return stack, or for the map.
		SaveData.EnableFlush();	// セーブ処理のタイミングをscene遷移時に書き込みする
		RunBackSpot();
	}

	//---------------------------------------------
	// キャラのタッチ
	//---------------------------------------------
	private void OnButtonCharaClick(GameObject _go) 
	{
		if (!_go){
			return ;
		}

		// Removes any quest-accept insert message before the character's own UI appears.
		InsertMessage.HideTalk();	// クエスト受注インサートメッセージが出ていたら消す

		PlazaChara chr = _go.GetComponent<PlazaChara>();
		if (!chr){
			return ;
		}
		// Only NPCs that hold an order right and a quest take the quest route. With a talk id the
		// quest card or talk flow runs; without one the no-message quest flow runs. Everyone else,
		// including NPCs whose quest lacks a right, gets their normal talk.
		if (chr.HaveOrderRight && chr.Quest!=null)
		{// 順番がきている
			GDSQuestConfig.QuestBase quest = chr.Quest;
			if (chr && chr.TalkID!=0)
			{// 会話データがある。
				OnQuestCharaClick(chr, quest);
			}
			else
			{// 会話データがない。
				OnNoMsgQuestCharaClick(chr, quest);
			}
		}
		else
		{// 通常キャラ or クエスト進行中
			OnNormalMessageCharaClick(chr, false);
		}
	}

	//---------------------------------------------
	// スペシャルキャラ（ボタンのイベントはキャラ) のタッチ
	//---------------------------------------------
	private void OnSpecialCharaClick(GameObject _go)
	{
		if (!_go || PlazaState != State.InPlaza){
			return ;
		}

		InsertMessage.HideTalk();	// クエスト受注インサートメッセージが出ていたら消す

		// The tapped object sits two levels below the PlazaChara, so the component is looked up on
		// the grandparent.
		PlazaChara chr = _go.transform.parent.parent.GetComponent<PlazaChara>();
		if (!chr){
			return ;
		}

		// Forcing the line talk sends the fortune teller down the full talk route. That force flag
		// is also what lets PreMessage fetch the fortune over the network.
		if (m_spot_type == GDSTownConfig.SPOT_TYPE.FORTUNE_TELLING)
		{// 占い師ははじめてのメッセージのままにする
			OnNormalMessageCharaClick(chr, true, true);
		}
		else
		{
			OnNormalMessageCharaClick(chr, true);
		}
	}

	//---------------------------------------------
	// クエストキャラのタッチ
	//---------------------------------------------
	private void OnQuestCharaClick(PlazaChara _chr, GDSQuestConfig.QuestBase _quest)
	{
		// Chooses between a quest card and direct talk. A reporter whose purposes are all cleared
		// sees the Report card and reports through talk when Report is pressed. A requester or
		// reporter of an accepted quest sees a view-only card, then talks. A requester of an open
		// quest whose accept conditions fail sees a view-only card and gets the menus back. Any
		// other case talks at once.
		if (_chr == null || _chr.Quest == null){
			return ;
		}
		GDSQuestConfig.Quest quest = _quest as GDSQuestConfig.Quest;
		if (quest == null){
			return ;
		}
		GDSQuestConfig.Npc self_npc = quest.SearchNpc(_chr.CharaID);
		GDSQuestConfig.Npc report_npc = quest.SearchNpc(GDSQuestConfig.NPC_TYPE.REPORTED);
		if (self_npc == null || report_npc == null){
			return ;
		}
		GDDQuestStatus.BaseStatus base_status = PlayDataManager.QuestStatus.GetBaseStatus(_quest.id);
		GDDQuestStatus.ActiveStatus active_status = PlayDataManager.QuestStatus.SearchActiveStatus(_quest.id);
		if (base_status == null){
			return ;
		}

		bool is_requester = (self_npc.type == GDSQuestConfig.NPC_TYPE.REQUEST);
		// The NPC also counts as reporter when its chara id equals the quest's reporter, even if
		// its own NPC entry has another type.
		bool is_reporter = (self_npc.type == GDSQuestConfig.NPC_TYPE.REPORTED || _chr.CharaID == report_npc.chara_id);
		bool is_view_card = false;
		if (active_status != null && active_status.IsClearCurKeyPurposeAll)
		{// 目的達成済み
			if (is_reporter)
			{
				ViewCard(_chr, QuestCardUIRoot.ViewType.Report, _quest.id, (x)=>{
					if (x == QuestCardUIRoot.ButtonType.Report)
					{
						QuestTalkIn(_chr);
					}
					else
					{
						BagFadeIn();
						SimpleQuestCardSlideIn(SimpleQuestList.ShowType.Normal, true);
					}
				}, true);
				is_view_card = true;
			}
		}
		else if (base_status.is_accept)
		{// 受注中
			if (is_requester || is_reporter)
			{
				ViewCard(_chr, QuestCardUIRoot.ViewType.ViewOnly, _quest.id, (x)=>{
					QuestTalkIn(_chr);
				}, true);
				is_view_card = true;
			}
		}
		else if (base_status.PhaseType == GDDQuestStatus.PHASE.OPEN && !QuestUtil.CheckAcceptCond(quest) && is_requester)
		{// 受注条件を満たしていない
			ViewCard(_chr, QuestCardUIRoot.ViewType.ViewOnly, _quest.id, (x)=>{
				BagFadeIn();
				SimpleQuestCardSlideIn(SimpleQuestList.ShowType.Normal, true);
			}, true);
			is_view_card = true;
		}

		if (!is_view_card)
		{// そのまま会話
			QuestTalkIn(_chr);
			SimpleQuestCardSlideOut();
			BagFadeOut();
		}
	}

	//---------------------------------------------
	// クエスト会話に移行する
	//---------------------------------------------
	private void QuestTalkIn(PlazaChara _chr)
	{
		// Quest talk needs both the quest's talk table and the NPC's current talk entry. If either
		// lookup fails nothing happens and the state stays InPlaza.
		GDSQuestTalk.QuestTalk quest_talk = GameDataManager.QuestTalk.SearchQuestTalk(_chr.Quest.id);
		if (quest_talk == null){
			return ;
		}
		GDSQuestTalk.TalkInfo info = quest_talk.SearchTalk(_chr.TalkID);
		if (info == null){
			return ;
		}
		LoadTalkInfo load_info = new LoadTalkInfo();
		load_info.one_word = info.one_word;
		load_info.quest_id = _chr.Quest.id;
		load_info.talk_id = _chr.TalkID;
		load_info.chara_id = _chr.CharaID;
		TalkIn(_chr, load_info, true);
	}

	//---------------------------------------------
	// 通常キャラのタッチ
	//---------------------------------------------
	private void OnNormalMessageCharaClick(PlazaChara _chr, bool _is_special, bool _force_line=false)
	{
		// _is_special selects the NPC's special talk instead of its current one. _force_line is
		// passed on so TalkIn skips the one-line and special shortcuts.
		if (_chr == null){
			return ;
		}
		LoadTalkInfo load_info = new LoadTalkInfo();
		load_info.chara_id = _chr.NPC.chara_id;
		load_info.npc_key = (uint)_chr.NPC.key;

		GDSNPCTalk.NPCTalk npc_talk = GameDataManager.NPCTalk.SearchNPCTalk((uint)_chr.NPC.key);
		if (npc_talk == null){
			return ;
		}
		GDSNPCTalk.TalkInfo info = _is_special ? npc_talk.SelectSpecialTalk() : npc_talk.SelectCurrentTalk();
		if (info == null){
			return ;
		}
		load_info.talk_type = info.talk_type;
		load_info.one_word = info.one_word;
		load_info.talk_id = info.talk_id;

		// Special and exchange talks keep the menus visible, because SpecialTalk and OneTalkIn
		// hide and restore them themselves.
		if (load_info.talk_type != GDSNPCTalk.TalkType.Special && load_info.talk_type != GDSNPCTalk.TalkType.Exchange)
		{// メニューを隠す
			BagFadeOut();
			SimpleQuestCardSlideOut();
		}
		TalkIn(_chr, load_info, false, 0, _force_line);
	}

	//---------------------------------------------
	// 会話なしクエストキャラのタッチ
	//---------------------------------------------
	private void OnNoMsgQuestCharaClick(PlazaChara _chr, GDSQuestConfig.QuestBase _quest)
	{
		// No active status means the quest is not yet accepted, so a yes/no window asks first. Yes
		// opens the Accept card, whose close slides the quest list in with the last-accept
		// animation. Cleared purposes report through ReportAchievedQuest; otherwise the card is
		// shown for viewing only.
		GDDQuestStatus quest_status = PlayDataManager.QuestStatus;
		GDDQuestStatus.ActiveStatus active_status = quest_status.SearchActiveStatus(_quest.id);
		GDDQuestStatus.BaseStatus base_status = quest_status.GetBaseStatus(_quest.id);
		if (active_status == null)
		{// 未受注 → 受注確認
			MenuYesNoWindow win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>("YesNoWindow");
			if (win)
			{
				// The layer is raised before the window opens and lowered in EndEvent, so both
				// answers leave the menu layer count balanced.
				MenuLayerManager.IncLayer(true, new GameObject[]{ win.gameObject });
				BagFadeOut();
				SimpleQuestCardSlideOut();
				QuestUtil.SetNoMessageText(_quest, win.WinText, false, true, true);
				win.IsUseBackDark = true;
				win.IsAutoDelete = true;
				win.EndEvent = (x)=>{
					MenuLayerManager.DecLayer();
					if (x)
					{
						ViewCard(_chr, QuestCardUIRoot.ViewType.Accept, _quest.id, (y)=>{
							BagFadeIn();
							SimpleQuestCardSlideIn(SimpleQuestList.ShowType.AnimLastAccept, true);
						}, false);
					}
					else
					{
						BagFadeIn();
						SimpleQuestCardSlideIn(SimpleQuestList.ShowType.Normal, true);
					}
				};
				// The window frame is only ever enlarged. Vector3.Max keeps, for each axis, the
				// larger of the prefab scale and the size the text needs.
				win.WinSpr.transform.parent.localPosition = new Vector3(0.0f, 45.0f, 0.0f);
				win.WinSpr.transform.localScale = Vector3.Max(win.WinSpr.transform.localScale,
				                                               MenuUtil.CalcWindowSize(win.WinText, win.WinText.transform.localScale));
				m_coroutiner.Start(win.ShowWindow());
			}
		}
		else if (base_status != null && active_status.IsClearCurKeyPurposeAll)
		{// 目的達成済み → 報告
			CoroutineTask task = new CoroutineTask(ReportAchievedQuest(_quest.id, 0, _chr));
			m_coroutiner.Start(task);
		}
		else
		{// 進行中 → 確認
			// Reached when purposes are not all cleared, or when base status is missing. In that
			// second case a cleared quest still gets the Report view.
			QuestCardUIRoot.ViewType view = QuestCardUIRoot.ViewType.ViewOnly;
			if (active_status.IsClearCurKeyPurposeAll)
			{
				view = QuestCardUIRoot.ViewType.Report;
			}
			ViewCard(_chr, view, _quest.id, (x)=>{
				BagFadeIn();
				SimpleQuestCardSlideIn(SimpleQuestList.ShowType.Normal, true);
			}, true);
		}
	}

	//---------------------------------------------
	// クエストカードを表示する
	//---------------------------------------------
	private void ViewCard(PlazaChara _chr, QuestCardUIRoot.ViewType _view, uint _quest_id, System.Action<QuestCardUIRoot.ButtonType> _on_view_end = null, bool _is_menu_fade_out = true)
	{
		// Shows a quest card. When the card closes, NPC quests are refreshed (all of them on
		// Accept, only this NPC on Retire), the menu layer is lowered, the callback runs and the
		// game saves. The card is parented to the scene root and marked to delete itself.
		// ViewType.None shows nothing and never calls the callback.
		if (_view == QuestCardUIRoot.ViewType.None){
			return ;
		}
		QuestCardUIRoot quest_card_root = MenuResourceManager.CreateGameObject<QuestCardUIRoot>(QUEST_CARD_VIEWER);
		if (quest_card_root == null){
			return ;
		}
		quest_card_root.transform.parent = transform.root;
		quest_card_root.IsAutoDelete = true;
		MenuLayerManager.IncLayer(true, new GameObject[]{ quest_card_root.gameObject });
		quest_card_root.OnCloseEnd = ()=>{
			QuestCardUIRoot.ButtonType pushed = quest_card_root.PushedButton;
			if (pushed == QuestCardUIRoot.ButtonType.Accept)
			{// 受注したので全員更新
				UpdateNPCQuestAll();
			}
			else if (pushed == QuestCardUIRoot.ButtonType.Retire)
			{// リタイアしたので自分だけ更新
				UpdateNPCQuest(_chr);
			}
			MenuLayerManager.DecLayer();
			if (_on_view_end != null)
			{
				_on_view_end(pushed);
			}

			// プロローグ中は途中のフェーズまでセーブする
			if (PlayDataManager.IsPrologeFlg)
			{
				// During the prologue, saving stops once the prologue quest's phase number reaches
				// 6. Outside the prologue every close saves.
				GDDQuestStatus.BaseStatus status = PlayDataManager.QuestStatus.GetBaseStatus(PROLOGUE_QUEST_ID);
				if (status != null && status.PhaseNo < 6)
				{
					PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, false);
				}
			}
			else
			{
				PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, false);
			}
		};
		quest_card_root.ViewQuestCard(_quest_id, _view, QuestCardUIRoot.AppearType.Fade);
		// Callers pass false when they manage the menus themselves, such as the accept path after
		// the yes/no window, which has already hidden them.
		if (_is_menu_fade_out)
		{
			BagFadeOut();
			SimpleQuestCardSlideOut();
		}
	}

	//---------------------------------------------
	// 進行中クエストの確認
	//---------------------------------------------
	private IEnumerator CheckProgressingQuest(uint _quest_id)
	{
		// Shows a Check card and brings the menus back as soon as it starts closing. The card is
		// destroyed once IsViwing turns false.
		QuestCardUIRoot quest_card_root = MenuResourceManager.CreateGameObject<QuestCardUIRoot>(QUEST_CARD_VIEWER);
		if (!quest_card_root){
			yield break;
		}
		quest_card_root.transform.parent = transform.root;
		quest_card_root.ViewQuestCard(_quest_id, QuestCardUIRoot.ViewType.Check, QuestCardUIRoot.AppearType.Fade);
		quest_card_root.OnCloseBegin = (x)=>{
			BagFadeIn();
			SimpleQuestCardSlideIn(SimpleQuestList.ShowType.Normal, true);
		};
		while (quest_card_root.IsViwing)
		{
			yield return null;
		}
		Destroy(quest_card_root.gameObject);
	}

	//---------------------------------------------
	// 目的達成済みクエストの報告
	//---------------------------------------------
	private IEnumerator ReportAchievedQuest(uint _quest_id, uint _talk_id, PlazaChara _chr)
	{
		// Waits on the Report card. If Report was pressed, the active quest is removed, NPCs are
		// rearranged through UpdateNPCWhenCompleteQuest and the game saves. Menus come back here
		// only when no quest result was started, since ShowQuestResult restores them at its end.
		QuestCardUIRoot quest_card_root = MenuResourceManager.CreateGameObject<QuestCardUIRoot>(QUEST_CARD_VIEWER);
		if (!quest_card_root){
			yield break;
		}
		MenuLayerManager.IncLayer(true, new GameObject[]{ quest_card_root.gameObject });
		BagFadeOut();
		SimpleQuestCardSlideOut();
		quest_card_root.transform.parent = transform.root;
		quest_card_root.ViewQuestCard(_quest_id, QuestCardUIRoot.ViewType.Report, QuestCardUIRoot.AppearType.Fade);
		while (quest_card_root.IsViwing)
		{
			yield return null;
		}
		bool is_report = (quest_card_root.PushedButton == QuestCardUIRoot.ButtonType.Report);
		Destroy(quest_card_root.gameObject);
		MenuLayerManager.DecLayer();

		// The result check runs before the report is processed, and its return value also decides
		// the menu restore below.
		bool is_show_result = CheckQuestResult();
		if (is_report)
		{// 報告した
			GameDataManager.QuestConfig.RemoveActiveQuest(_quest_id, true, false);
			UpdateNPCWhenCompleteQuest(_chr);
			PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, false);
		}
		if (!is_show_result)
		{
			BagFadeIn();
			SimpleQuestCardSlideIn(SimpleQuestList.ShowType.Normal, true);
		}
	}

	//---------------------------------------------
	// 削除する
	// _delay → Deleteまで何秒かけるか
	//---------------------------------------------
	private void DeleteNPC(uint _chara_id, float _delay, bool _immediate=false){
		// Ids that are not on screen are ignored. Touch is disabled at once. The object then
		// either shrinks over 0.2 s after _delay seconds and destroys itself, or is destroyed
		// immediately. The bookkeeping below runs at once in both cases, so the id can be spawned
		// again while the old object is still shrinking.
		if (!m_chr_list.ContainsKey(_chara_id)){
			return ;
		}
		PlazaChara chr = m_chr_list[_chara_id];
		chr.EnableTouch = false;

		if (_immediate == false)
		{
			TweenScale twn = TweenScale.Begin(chr.gameObject, 0.2f, Vector3.zero);
			twn.method = UITweener.Method.EaseIn;
			twn.delay = _delay;
			twn.onFinished = (UITweener x)=>{
				Destroy(x.gameObject);
			};
		}
		else
		{
			Destroy(chr.gameObject);
		}

		// Returns the order right to the shared budget, removes a random quest's stored status,
		// and frees the seat for later draws.
		TakeOrderRight(m_chr_list[_chara_id]);						// 順番権を剥奪する
		if (chr.Quest!=null){
			if (chr.Quest.category == GDSQuestConfig.CATEGORY.RANDOM)
			{
				PlayDataManager.QuestStatus.RemoveRandomQuest(chr.Quest.id);
			}
		}
		m_appear_mngr.EnmptySpace(_chara_id);						// 席を空ける
		m_chr_list.Remove(_chara_id);
	}

	//---------------------------------------------
	// NPCキャラ生成
	// _delay → Deleteまで何秒かけるか
	//---------------------------------------------
	private void CreateNPC(CharaCreateData _ccd, float _delay, bool _is_shuffle)
	{
		// Spawns the NPC at its drawn seat at scale 0.001, then bounces it to full size over
		// NpcCreateSec after _delay seconds. The collider stays off until the tween finishes, so
		// the NPC cannot be tapped while it grows. The character is added to m_chr_list at the
		// very end.
		PlazaChara chr = (Instantiate(main.m_PrefabPlazaChara) as GameObject).GetComponent<PlazaChara>();
		if (chr==null){
			return ;
		}

		chr.name = CHARA_NAME + _ccd.chara_id;					// 名前設定
		chr.transform.parent = main.m_Objects.m_CharaNull;		// 親設定
		chr.transform.localPosition = _ccd.position;			// 位置
		chr.transform.localScale = 0.001f * Vector3.one;		// スケール
		chr.HaveOrderRight = _ccd.have_order_right;				// 順番が来ているか

		//シャッフルする際はランダムにクエストを持つ
		if (_ccd.random_quest!=null)
		{
			// A drawn random quest becomes the NPC's other quest with RANDOM_UN_ACCEPT priority,
			// replacing whatever SearchNPCQuest found.
			_ccd.OtherQuest = new GDSQuestConfig.QuestWithPriority(_ccd.random_quest,
			                                                       _ccd.random_quest.SearchNpc(_ccd.chara_id));
			_ccd.OtherQuest.priority = GDSQuestConfig.Priority.RANDOM_UN_ACCEPT;
		}

		// 各データを受け取りセット
		chr.Setup(_ccd.npc, 
		          main.m_Objects.m_FontSkip, 
		          main.m_TestAtlasChara,
		          _ccd.StoryQuest,
		          _ccd.OtherQuest);

		chr.AppearType = _ccd.appear_type;	

		//クエストアイコン・キャラ変更判定はNPCごとの抽選されたクエスト
		GDSNPCTalk.NPCTalk npcTalk = GameDataManager.NPCTalk.SearchNPCTalk((uint)_ccd.npc.key);
		if (npcTalk != null)
		{
			GDSNPCTalk.TalkInfo hasInfo = npcTalk.SelectCurrentTalk();
			if(hasInfo != null && hasInfo.talk_type == GDSNPCTalk.TalkType.Exchange)
			{
				chr.CharaType = PlazaChara.Type.Exchange;
				chr.UpdateBalloon(null);
			}
			foreach(var spTalk in npcTalk.TalkList){
				if(spTalk.talk_type == GDSNPCTalk.TalkType.Special){
					if (PlazaChara.IsSpotTalkID(spTalk.talk_id)){
						//条件を満たしているなら
						bool validCond = true;
						// When Calc returns false, validCond keeps its default of true, so the
						// button is still set up.
						if(GameDataManager.Expression.Calc(spTalk.valid_cond)){
							validCond = GameDataManager.Expression.GetResult(0);
						}
						if (validCond)
						{
							chr.SetupInstitution(spTalk.talk_id, main.m_Objects.m_FontSkip, gameObject, "OnSpecialCharaClick");
						}
					}
				}
			}
		}
		
		// The drag forwarder is added only while MenuDrag is enabled, and SetPlazaObjectActive
		// enables it only in the main plaza.
		if (main.m_Objects.m_MenuDrag.GetComponent<MenuDrag>().enabled)
		{
			MenuDragEvent drag_event = chr.gameObject.AddComponent<MenuDragEvent>();
			if (drag_event) {
				drag_event.Drag = main.m_Objects.m_MenuDrag.GetComponent<MenuDrag>();
			}
		}

		MenuCommonButton btn = chr.GetComponent<MenuCommonButton>();
		if (btn)
		{
			// Routes the button's taps to this object, where OnButtonClick receives them.
			btn.Object = this.gameObject;
		}

		TweenScale sequence = TweenScale.Begin(chr.gameObject, main.m_Params.NpcCreateSec, Vector3.one);
		sequence.from = 0.001f * Vector3.one;
		sequence.method = UITweener.Method.BounceIn;
		sequence.delay = _delay;
		if (chr.collider){
			chr.collider.enabled = false;
		}
		sequence.onFinished = (UITweener x)=>{
			if (x.collider){
				x.collider.enabled = true;
			}
		};

		// シャッフルは生成後に効果を出す
		m_coroutiner.Start(Common.Enumerator.DelayCall(()=>{
			if (!_is_shuffle) return ;
			
			GameObject prefab = EffectManager.GetResource(EffAppearNPCName);
			if (prefab==null){
				return ;
			}
			GameObject effect = Instantiate(prefab) as GameObject;
			effect.transform.parent = chr.transform.parent;
			Vector3 loc = chr.transform.localPosition + new Vector3(0, 0, -10.0f);
			Vector3 localScale = effect.transform.localScale;
			localScale.z = 1.0f;	//埋まっても見えるように
			effect.transform.localPosition = loc;
			effect.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
			effect.transform.localScale = localScale;	
			effect.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
			Common.Utility.ChangeLayerInChildren(effect, chr.gameObject.layer);

			SoundManager.Play(SND_TYP.SE, 20091, 1.0f, 0.0f, 0.0f);
		}, _delay));				
		m_chr_list.Add(_ccd.chara_id, chr);					// リストに追加
	}

	//---------------------------------------------
	// キャラの座標配置
	//---------------------------------------------
	private int SortCreateNPCPriority(CharaCreateData _x, CharaCreateData _y){
		// Ascending by Priority, so lower values come first.
		return _x.Priority - _y.Priority;
	}
	/// <summary>
	/// Nearest seat to the parent's origin comes first, compared by squared distance. The
	/// difference is truncated to int, so squares that differ by less than 1 compare equal; for
	/// example, 100.4 and 100.9 give (int)-0.5, which is 0.
	/// </summary>
	private int SortCreateNPCPosition(CharaCreateData _x, CharaCreateData _y){
		return (int)(_x.position.sqrMagnitude - _y.position.sqrMagnitude);
	}
	/// <summary>
	/// Same ordering for spawned characters, used to stagger deletions outward from the origin.
	/// </summary>
	private int SortCreateNPCPosition(PlazaChara _x, PlazaChara _y){
		return (int)(_x.transform.localPosition.sqrMagnitude - _y.transform.localPosition.sqrMagnitude);
	}

	//---------------------------------------------
	// 条件を満たしたクエストを探して収集
	//---------------------------------------------
	private List<CharaCreateData> SearchCreateChara()
	{
		// Candidates are drawn from every configured NPC.
		List<GDSNPCConfig.Npc> create_list = new List<GDSNPCConfig.Npc>(GameDataManager.NPCConfig.NpcList);	
		return __SearchCreateChara(create_list.ToArray());
	}
	private List<CharaCreateData> SearchCreateChara(uint[] _chara_id)
	{
		List<GDSNPCConfig.Npc> create_list = new List<GDSNPCConfig.Npc>(GameDataManager.NPCConfig.NpcList);	
		// Keeps only the listed ids. ret stays true, so the NPC is removed, unless some id
		// matches. Example with ids {3, 8}: NPC 5 is removed and NPC 8 is kept.
		create_list.RemoveAll(x=>{
			bool ret = true;
			foreach (uint id in _chara_id)
			{
				ret &= (id!=x.chara_id);
			}
			return ret;
		});
		return __SearchCreateChara(create_list.ToArray());
	}
	/// <summary>
	/// Builds spawn candidates. NPCs already on screen are never added again, and are deleted at
	/// once if their appear condition no longer holds. Off-screen NPCs without a valid appearance
	/// (null, or appear_type 0) are skipped. The rest get their story and other quests and the
	/// resulting priority.
	/// </summary>
	private List<CharaCreateData> __SearchCreateChara(GDSNPCConfig.Npc[] _npc_array)
	{
		List<CharaCreateData> create_data = new List<CharaCreateData>();
		foreach (GDSNPCConfig.Npc npc in _npc_array)
		{
			if (npc == null){
				continue;
			}
			
			GDSNPCConfig.Appear appear = npc.CalcAppearCond();
			bool is_appear = (appear!=null && appear.appear_type!=0);

			if (m_chr_list.ContainsKey(npc.chara_id))
			{// キャラクターが配置されている場合
				if (!is_appear)
				{// 登場していない場合削除(extradownloadでクエスト削除のとき）
					DeleteNPC(npc.chara_id, 0.0f);
				}
				continue;
			}
			else
			{// 未配置時に登場条件を満たしていないときは登場チェックから除外
				if (!is_appear){
					continue;
				}
			}
			
			CharaCreateData ccd = new CharaCreateData();
			ccd.npc = npc;
			ccd.chara_id = npc.chara_id;
			ccd.appear_type = appear.appear_type;

			//クエストを設定  -> ランダムクエストを抽選するのはAppearNPCの直前のため（先着優先）
			GDSQuestConfig.QuestWithPriority foundStory = null, foundOther = null;
			// Random quests are not drawn here. LotSpaceToNPC draws them after a seat is found, so
			// NPCs seated first get them first.
			GameDataManager.QuestConfig.SearchNPCQuest(npc.chara_id, ref foundStory, ref foundOther);
			ccd.SetQuest(foundStory,foundOther);
			create_data.Add(ccd);
		}
		return create_data;
	}

	//---------------------------------------------
	// NPCの出現
	//---------------------------------------------
	private void AppearNPC(bool _is_replace, bool _is_shuffle=false, uint[] _chara_id_array = null)
	{
		//シャッフルの場合は先に消しておく
		if (_is_replace)
		{
			// With _is_replace, every character whose quest is not in progress is deleted first.
			// Deletions go nearest-first, each 0.1 s after the previous, which frees their seats
			// and order rights for the passes below.
			List<PlazaChara> delete_chr_list = new List<PlazaChara>();
			foreach(var chr in m_chr_list.Values)
			{
				if (!chr.IsProgressing){
					delete_chr_list.Add(chr);
				}
			}
			// 場所順にソートする
			delete_chr_list.Sort(SortCreateNPCPosition);
			float delete_delay = 0.0f;
			foreach (var chr in delete_chr_list)
			{
				DeleteNPC(chr.CharaID, delete_delay);
				delete_delay += 0.1f;
			}
		}
		
		//キャラを作成するクエストを集める
		List<CharaCreateData> create_list = null;
		// A non-empty id list, from the saved plaza NPC list, limits the candidates to those ids.
		// Otherwise every configured NPC is a candidate.
		if (_chara_id_array != null && _chara_id_array.Length > 0){
			create_list = SearchCreateChara(_chara_id_array);
		}else {
			create_list = SearchCreateChara();			
		}

		// 優先度でソートする
		create_list.Sort(SortCreateNPCPriority);
		
		List<CharaCreateData> spawn_list = new List<CharaCreateData>();
		List<CharaCreateData> delete_list = new List<CharaCreateData>();
		//---------------------------------------------
		// 1) 固定位置からNPCを配置してくる
		//---------------------------------------------
		for (int idx = 0; idx < create_list.Count; ++idx)
		{
			CharaCreateData npc_data = create_list[idx];
			if (npc_data==null)
			{
				continue;
			}
			
			// Pass 1: fixed-position NPCs take their dedicated seats first, in priority order, so
			// random NPCs cannot take those seats.
			if (GDSNPCConfig.AppearPos.IsFixPosition(npc_data.appear_type))
			{// 固定座標
				if (LotSpaceToNPC(npc_data))
				{
					spawn_list.Add(npc_data);
					delete_list.Add(npc_data);
				}
			}
		}
		// 固定座標の人を除外
		foreach (CharaCreateData ccd in delete_list)
		{
			create_list.Remove(ccd);
		}
		
		//---------------------------------------------
		// 2) 優先度順にNPCを配置してくる
		//---------------------------------------------
		GDSBase.DataLot<CharaCreateData> lot = new GDSBase.DataLot<CharaCreateData>();
		// Pass 2: for each priority value from 0 upward, every candidate with exactly that value
		// goes into an equal-weight lot and is drawn one at a time, so ties are seated in random
		// order. The sorted list lets the inner loop stop at the first larger value. Each drawn
		// candidate leaves the list whether or not it found a seat.
		for (int prio = 0; prio < (int)GDSQuestConfig.Priority.RANDOM_UN_ACCEPT; ++prio)
		{
			// ソートが終わっているので優先度(値)が同じ人を探して抽選リスト作成
			foreach (CharaCreateData ccd in create_list)
			{
				if (ccd.Priority > prio)
				{// 優先度が低い人の範囲になってしまうので終了
					break;
				}
				else if (ccd.Priority == prio)
				{// 優先度が同じならば
					lot.Add(ccd, 1.0f);
				}
			}

			//抽選しては配置する（席がなくなるまで）
			while (lot.Count>0)
			{
				CharaCreateData ccd = lot.Lot();
				bool is_lot = LotSpaceToNPC(ccd);
				if (is_lot)
				{
					spawn_list.Add(ccd);
				}
				create_list.Remove(ccd);
				lot.Remove(ccd);
			}
		}

		// 場所順にソートして表示する
		spawn_list.Sort(SortCreateNPCPosition);

		//---------------------------------------------
		// 3) 配置したNPCを表示してくる
		//---------------------------------------------
		float delay = main.m_Params.NpcDeleteSec;
		// Pass 3: spawns in order of distance from the origin, starting at NpcDeleteSec and 0.1 s
		// apart. For example, with NpcDeleteSec 0.5 the first three appear at 0.5, 0.6 and 0.7 s.
		foreach (CharaCreateData ccd in spawn_list)
		{
			CreateNPC(ccd, delay, _is_shuffle);
			delay += 0.1f;
		}
	}

	//---------------------------------------------
	// NPCにスペースを抽選して配置する
	//---------------------------------------------
	private bool LotSpaceToNPC(CharaCreateData _ccd)
	{
		// Returns false when no matching seat is free. On success it stores the position and
		// requests an order right. An NPC with no quest that got a right also gets a random quest:
		// first one already stored for the character, otherwise, for NPCs that are not important,
		// up to three CreateRandomQuest attempts. If none results, the right goes back to the
		// budget, but the NPC still appears.
		Vector2 pos = m_appear_mngr.LotSpace(_ccd);
		if (pos == Vector2.zero)
		{// 席に座れないNPC
			return false;
		}
		_ccd.position = pos;
		GiveOrderRight(_ccd);	// 順番権を与える
		
		//クエストが未出現で表示したNPCは、ランダムクエストを持たせる。
		//固定座標の場合もFalse
		if (_ccd.Priority == (int)GDSQuestConfig.Priority.RANDOM_UN_ACCEPT
		    && _ccd.have_order_right)
		{
			_ccd.random_quest = PlayDataManager.QuestStatus.SearchRandomQuestByCharaID(_ccd.chara_id);
			if (_ccd.random_quest == null &&
			    !GDSNPCConfig.AppearPos.IsImportantNPC(_ccd.appear_type))
			{			
				for (int count=0;count<3;count++){
					//ショップも初期からランダムクエストを手渡す
					_ccd.random_quest = GameDataManager.QuestConfig.CreateRandomQuest(m_plaza_id, _ccd.chara_id);
					if (_ccd.random_quest != null){
						break;
					}
				}
				if (_ccd.random_quest == null){
					TakeOrderRight(_ccd);
				}
			}
		}
		return true;
	}
	
	//---------------------------------------------
	// クエストアイコンを生成・破棄する
	//---------------------------------------------
	private void UpdateNPCQuestAll()
	{
		// Quest icons are not refreshed while the plaza camera is off, as it is during a full
		// talk. OnEnable refreshes them later.
		if (!main.m_Objects.m_Camera.gameObject.activeInHierarchy)
		{// カメラが無効
			return ;
		}
		foreach( var chr in m_chr_list.Values)
		{
			UpdateNPCQuest(chr);
		}
	}
	/// <summary>
	/// Looks up the NPC's quests again. An NPC with none gives back its order right; otherwise it
	/// asks for one. The balloon is then rebuilt from the quests.
	/// </summary>
	private void UpdateNPCQuest(PlazaChara _chr)
	{
		if (_chr==null)
		{
			return ;
		}
		GDSQuestConfig.QuestWithPriority story = null, other = null;
		
		//---------------------------------------------
		// クエストを検索して
		//---------------------------------------------
		GameDataManager.QuestConfig.SearchNPCQuest(_chr.CharaID, ref story, ref other);
		if ((story==null) && (other==null))
		{
			TakeOrderRight(_chr);								// 順番権を剥奪する
		}
		else
		{
			GiveOrderRight(_chr);								// 順番権を与える
		}
		
		//---------------------------------------------
		// 表示更新
		//---------------------------------------------
		_chr.SetQuest(story, other, EffectManager.GetResource(RES_EFF_QUEST_BLN));
	}
	
	//---------------------------------------------
	// クエストをクリアしたのでNPCの表示を更新する
	//---------------------------------------------
	private void UpdateNPCWhenCompleteQuest(PlazaChara _chr)
	{
		// Advances obtain phases, then rearranges NPCs. A fixed-position NPC stays and only the
		// icons change. A random NPC first refreshes its own quest, then is deleted so its seat
		// and right are freed. Icons are refreshed, freed rights go to others that hold quests,
		// and AppearNPC(false) fills free seats without removing anyone.
		GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.OBTAIN);
		if (GDSNPCConfig.AppearPos.IsFixPosition(_chr.AppearType))
		{// 固定座標の場合
			//---------------------------------------------
			// クエストだけ更新
			//---------------------------------------------
			UpdateNPCQuestAll();
		}
		else
		{// ランダムの場合，自分だけ消して配置し直す。
			
			//---------------------------------------------
			// クエストだけ更新(先に)(吹き出しがなくなる、npc数のレコード)
			//---------------------------------------------
			UpdateNPCQuest(_chr);
			
			//---------------------------------------------
			// 自分を消す
			//---------------------------------------------
			DeleteNPC(_chr.CharaID,0);
			
			//---------------------------------------------
			// クエストだけ更新
			//---------------------------------------------
			UpdateNPCQuestAll();
			
			//---------------------------------------------
			// ランダムの配置だけ更新(シャッフル無し)
			//---------------------------------------------
			GiveSomeoneOrderRight();
			AppearNPC(false);
		}
	}

	//---------------------------------------------
	// 配置数を使い切っていない場合に配置権を与える
	//---------------------------------------------
	private bool GiveOrderRightRequest()
	{
		// Shared budget of order rights for NPCs that are not important. With 3 left this returns
		// true and leaves 2; at 0 it returns false.
		bool ret = (m_remain_order_num>0);
		if (ret)
		{
			--m_remain_order_num;
		}
		return ret;
	}
	/// <summary>
	/// Important NPCs always hold a right without spending the budget; others get one only while
	/// the budget lasts. An NPC that already holds a right returns early, so a right is never
	/// counted twice.
	/// </summary>
	private void GiveOrderRight(CharaCreateData _ccd)
	{
		if (_ccd==null || _ccd.have_order_right)
		{
			return ;
		}

		if (GDSNPCConfig.AppearPos.IsImportantNPC(_ccd.appear_type))
		{// シャッフルしない
			_ccd.have_order_right = true;
		}
		else
		{// シャッフルOK
			_ccd.have_order_right = GiveOrderRightRequest();
		}
	}
	/// <summary>
	/// PlazaChara counterpart of the method above, with the same budget rules.
	/// </summary>
	private void GiveOrderRight(PlazaChara _chr)
	{
		if (_chr==null || _chr.HaveOrderRight)
		{
			return ;
		}
		
		if (GDSNPCConfig.AppearPos.IsImportantNPC(_chr.AppearType))
		{// シャッフルしない
			_chr.HaveOrderRight = true;
		}
		else
		{// シャッフルOK
			_chr.HaveOrderRight = GiveOrderRightRequest();
		}
	}

	//---------------------------------------------
	// 配置権なしの人に順次与えていく
	//---------------------------------------------
	private void GiveSomeoneOrderRight()
	{
		// Visits characters in random order with equal weight and stops once the budget is empty.
		// Characters that already hold a right or have no quest are skipped. The rest receive a
		// right and a new quest balloon.
		GDSBase.DataLot<PlazaChara> lot = new GDSBase.DataLot<PlazaChara>();
		foreach (PlazaChara chr in m_chr_list.Values)
		{
			lot.Add(chr, 1);
		}
		while (lot.Count>0)
		{
			if (m_remain_order_num <= 0)
			{
				break;
			}
			PlazaChara chr = lot.Lot();
			lot.Remove(chr);
			if (chr.HaveOrderRight)
			{
				continue;
			}
			if (chr.Quest == null)
			{
				continue;
			}
		 
			print ("GiveOrderRight CharaID:"+chr.CharaID);
			
			GiveOrderRight(chr);
			chr.UpdateBalloon(EffectManager.GetResource(RES_EFF_QUEST_BLN));	// クエスト風船生成
		}
	}
	
	//---------------------------------------------
	// 順番権を剥奪する
	//---------------------------------------------
	private void TakeOrderRight(CharaCreateData _ccd)
	{
		// Important NPCs keep their right. For others a held right is cleared and returned to the
		// budget, so each take matches an earlier give.
		if (_ccd==null || GDSNPCConfig.AppearPos.IsImportantNPC(_ccd.appear_type))
		{
			return ;
		}
		if (_ccd.have_order_right)
		{
			_ccd.have_order_right = false;
			++m_remain_order_num;
		}
	}
	private void TakeOrderRight(PlazaChara _chr)
	{
		if (_chr==null || GDSNPCConfig.AppearPos.IsImportantNPC(_chr.AppearType))
		{
			return ;
		}
		if (_chr.HaveOrderRight)
		{
			_chr.HaveOrderRight = false;
			++m_remain_order_num;
		}
	}
	
	//--------------------------------------
	// リソースロード
	//--------------------------------------
	private void LoadResource()
	{
		// Requests are issued once per load cycle. RemoveResource clears the flag, so the next
		// visit requests again.
		if (m_is_load_resource)
		{
			return ;
		}
		
		EffectManager.LoadResourceRequest(EffAppearNPCName, EffectManager.GROUP_ID.NONE);
		EffectManager.LoadResourceRequest(RES_EFF_QUEST_BLN, EffectManager.GROUP_ID.NONE);
		MenuResourceManager.LoadResource(SIMPLE_QUEST_LIST, 0);
		MenuResourceManager.LoadResource(TOUCH_WAIT_WIN, 0);
		MenuResourceManager.LoadResource(QUEST_CARD_VIEWER, 0);
		MenuResourceManager.LoadResource(MENU_TALK, 0);
		MenuResourceManager.LoadResource(MENU_CMN_TALK_WIN, 0);

		m_is_load_resource = true;
	}

	//---------------------------------------------
	// リソースロード（遷移先スポット用）
	//---------------------------------------------
	private IEnumerator LoadResourceSpot(GDSTownConfig.Spot _spot)
	{
		// Only the turtle race needs a spot-specific resource. PlazaIn waits for this coroutine
		// before spawning NPCs.
		if (_spot.type == GDSTownConfig.SPOT_TYPE.CASTLE)
		{
		}
		else if (_spot.type == GDSTownConfig.SPOT_TYPE.TURTLE_RACE)
		{
			MenuResourceManager.LoadResource(RES_NAME_TURTLE, 0);
			while (!MenuResourceManager.IsLoadedResource(RES_NAME_TURTLE))
			{
				yield return null;
			}
		}
	}

	//--------------------------------------
	// ゲームデータ読み込み
	//--------------------------------------
	private IEnumerator LoadGameData(GDSTownConfig.Spot _spot)
	{
		// The path extension carries the spot map's field and map ids when the map is known;
		// otherwise the default extension is used. NPC config and talk data always load, turtle
		// race data only for that spot.
		GameDataManager.MakePathExt ext = new GameDataManager.MakePathExt();
		GDSMapConfig.MapBase map = GameDataManager.MapConfig.SearchMapBase(_spot.map_id);
		if (map != null)
		{
			ext.field_id = map.field_id;
			ext.map_id = map.id;
		}
		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.NPCConfig, ext);
		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.NPCTalk, ext);
		if (_spot.type == GDSTownConfig.SPOT_TYPE.TURTLE_RACE)
		{
			GameDataManager.LoadAsyncGameData(GameDataManager.DataType.TurtleRace, ext);
		}
		while (GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}
	}

	//--------------------------------------
	// ゲームデータ削除
	//--------------------------------------
	private void ClearGameData()
	{
		// Clears all three data types regardless of which ones were loaded.
		GameDataManager.ClearGameData(GameDataManager.DataType.NPCConfig);
		GameDataManager.ClearGameData(GameDataManager.DataType.NPCTalk);
		GameDataManager.ClearGameData(GameDataManager.DataType.TurtleRace);
	}

	//--------------------------------------
	// 背景読み込み
	//--------------------------------------
	private IEnumerator LoadBG(GDSTownConfig.SPOT_TYPE _type, uint _townNum)
	{
		string path = string.Empty;
		Vector3 scl = Vector3.one;
		// Picks the background by spot type and the town number padded to three digits. For town 7
		// in the plaza the path is "Menu/Town/plaza_town007_bg.tga"; the castle interior appends
		// "2" to the castle name. Spot types not listed leave the current background in place.
		string town_no = _townNum.ToString("000");
		switch (_type)
		{
			case GDSTownConfig.SPOT_TYPE.TOWN:
			case GDSTownConfig.SPOT_TYPE.TURTLE_RACE:
			case GDSTownConfig.SPOT_TYPE.WEAPON_SHOP:
			case GDSTownConfig.SPOT_TYPE.ARMOR_SHOP:
			case GDSTownConfig.SPOT_TYPE.ITEM_SHOP:
			case GDSTownConfig.SPOT_TYPE.ACCESSORY_SHOP:
			case GDSTownConfig.SPOT_TYPE.CHURCH:
				// 広場の背景
				path = "Menu/Town/plaza_town" + town_no + "_bg.tga";
				scl = new Vector3(1137.0f, 1137.0f, 1.0f);
				break;
			case GDSTownConfig.SPOT_TYPE.CASTLE:
			case GDSTownConfig.SPOT_TYPE.CASTLE_INSIDE:
			case GDSTownConfig.SPOT_TYPE.CASTLE_EVENT:
				// 王城の背景
				string surfix = (_type == GDSTownConfig.SPOT_TYPE.CASTLE_INSIDE) ? "2" : string.Empty;
				path = "Menu/Town/castle_t" + town_no + "_bg" + surfix + ".tga";
				scl = new Vector3(640.0f, 1136.0f, 1.0f);
				break;
			case GDSTownConfig.SPOT_TYPE.FORTUNE_TELLING:
			case GDSTownConfig.SPOT_TYPE.GUIDE:
				path = "Menu/Town/lead_town" + town_no + "_bg.tga";
				scl = new Vector3(1137.0f, 1137.0f, 1.0f);
				break;
		}

		if (string.IsNullOrEmpty(path))
		{
			yield break;
		}

		// Waits for the asset, assigns the texture and the spot's scale, then deletes the load
		// handle.
		main.m_Objects.m_HdlTexBackGround = AssetLoader.LoadRequest(path, null, 10);
		while (!AssetLoader.IsDone(main.m_Objects.m_HdlTexBackGround))
		{
			yield return null;
		}
		main.m_Objects.m_UITexBackground.mainTexture = AssetLoader.GetAsset<Texture2D>(main.m_Objects.m_HdlTexBackGround);
		if (main.m_Objects.m_UITexBackground)
		{
			main.m_Objects.m_UITexBackground.transform.localScale = scl;
		}
		AssetLoader.Delete(main.m_Objects.m_HdlTexBackGround);
	}

	//--------------------------------------
	// 未受領のスポットと大広場全ての購入納品受注確認
	//--------------------------------------
	private IEnumerator UpdateReciveSpot(GDSTownConfig.SPOT_TYPE _spot_type, System.Action _dlg=null)
	{
		// For the castle with the NOTEBOOK_IN_CASTLE local flag set, a network task fetches the
		// rewards list before continuing. Other spots go straight to the callback.
		if (_spot_type == GDSTownConfig.SPOT_TYPE.CASTLE)
		{// 王城は先に大広場に行っていたらプレゼント獲得があったりするので、ここで処理しておく
			// 台帳許可が降りているならば、台帳取得の処理を行う
			if (PlayDataManager.FlagStatus.GetLocalBitFlag("NOTEBOOK_IN_CASTLE"))
			{
				ActionTask task = new ActionTask();
				NetTaskData.SetTaskRewardsList(task);
				int hdl = NetTask.Regist(task);
				while (!NetTask.IsDone(hdl))
				{
					yield return null;
				}
				NetTask.Unregist(hdl);
			}
		}

		if (_dlg != null)
		{
			_dlg();
		}
	}

	//---------------------------------------------
	// スポット施設の表示状態を更新
	//---------------------------------------------
	private IEnumerator UpdateSpotEnable(System.Action _dlg=null)
	{
		// Run after a talk. For each NPC's special spot talks with id Turtle or FortuneEnd, the
		// institution button is shown or hidden by the talk's condition. A button whose label has
		// no font is treated as not yet set up. The loop finishes within one step, then the
		// callback runs.
		foreach (var chr in m_chr_list.Values)
		{
			// データに紐づいた条件が含まれていれば表示される
			GDSNPCTalk.NPCTalk talk = GameDataManager.NPCTalk.SearchNPCTalk((uint)chr.NPC.key);
			if (talk!=null) foreach (var info in talk.TalkList)
			{
				if (info.talk_type != GDSNPCTalk.TalkType.Special)
					continue;
				if (!PlazaChara.IsSpotTalkID(info.talk_id))
					continue;
				
				bool validCond = true;
				if (GameDataManager.Expression.Calc(info.valid_cond))
				{
					validCond = GameDataManager.Expression.GetResult(0);
				}

				bool is_special = false;

				switch ((PlazaChara.SpecialTalkID)info.talk_id)
				{
				case PlazaChara.SpecialTalkID.Turtle:
				case PlazaChara.SpecialTalkID.FortuneEnd:
					is_special = true;
					break;
				default:
					break;
				}

				if (is_special)
				{
					// 条件を満たしているなら
					if (validCond)
					{
						if (chr.InstitutionName.font == null)
						{
							chr.SetupInstitution(info.talk_id, main.m_Objects.m_FontSkip, gameObject, "OnSpecialCharaClick");
						}

						m_coroutiner.Start(chr.ShowInstitution());
					}
					else
					{
						m_coroutiner.Start(chr.HideInstitution());
					}
				}
			}
		}
		if (_dlg != null)
		{
			_dlg();
		}
		
		yield break;
	}

	//--------------------------------------
	// リソースを削除する
	// 全部消すわけではない―そのため個別リストを持っている。
	//--------------------------------------
	private void RemoveResource()
	{
		// Releases the same resources LoadResource requested, plus the turtle resource when
		// leaving a turtle race spot. Does nothing if nothing was loaded.
		if (!m_is_load_resource)
		{
			return ;
		}

		// マスタ系
		EffectManager.RemoveResource(EffAppearNPCName);
		EffectManager.RemoveResource(RES_EFF_QUEST_BLN);
		MenuResourceManager.RemoveResource(SIMPLE_QUEST_LIST);
		MenuResourceManager.RemoveResource(TOUCH_WAIT_WIN);
		MenuResourceManager.RemoveResource(QUEST_CARD_VIEWER);
		MenuResourceManager.RemoveResource(MENU_TALK);
		MenuResourceManager.RemoveResource(MENU_CMN_TALK_WIN);

		// ローカルスポットごと
		if (m_spot_type == GDSTownConfig.SPOT_TYPE.TURTLE_RACE)
		{
			MenuResourceManager.RemoveResource(RES_NAME_TURTLE);
		}

		m_is_load_resource = false;
	}

	//--------------------------------------
	// 構築
	//--------------------------------------
	public void Build(GDSTownConfig.Town _town, GDSTownConfig.Spot _spot, UIAtlas _atlas)
	{
		// The order matters: the drag view is reset and the spot settings applied before PlazaIn
		// starts.
		Initialize();
		Setting(_town, _spot, _atlas);
		m_coroutiner.Start(PlazaIn(_spot));
	}

	//--------------------------------------
	// スポットごとの設定
	//--------------------------------------
	private void Setting(GDSTownConfig.Town _town, GDSTownConfig.Spot _spot, UIAtlas _atlas)
	{
		// m_town_id comes from the town and drives the fame bar. PlazaIn later sets m_plaza_id
		// from the spot.
		m_spot_type = _spot.type;
		m_town_id = _town.map_id;

		// Only the main plaza shows its extra objects. Every listed side spot hides them, and any
		// other type leaves them as they are.
		switch (m_spot_type)
		{
			case GDSTownConfig.SPOT_TYPE.TOWN:
				// 大広場
				SetPlazaObjectActive(true);
				break;
			case GDSTownConfig.SPOT_TYPE.CASTLE:
			case GDSTownConfig.SPOT_TYPE.FORTUNE_TELLING:
			case GDSTownConfig.SPOT_TYPE.TURTLE_RACE:
			case GDSTownConfig.SPOT_TYPE.CASTLE_INSIDE:
			case GDSTownConfig.SPOT_TYPE.CASTLE_EVENT:
			case GDSTownConfig.SPOT_TYPE.GUIDE:
			case GDSTownConfig.SPOT_TYPE.WEAPON_SHOP:
			case GDSTownConfig.SPOT_TYPE.ARMOR_SHOP:
			case GDSTownConfig.SPOT_TYPE.ITEM_SHOP:
			case GDSTownConfig.SPOT_TYPE.ACCESSORY_SHOP:
			case GDSTownConfig.SPOT_TYPE.CHURCH:
				// その他のスポット
				SetPlazaObjectActive(false);
				break;
		}

		UpdatePoplarBar();
	}

	// 大広場専用のオブジェクトを切り替える
	private void SetPlazaObjectActive(bool _is_plaza)
	{
		// Toggles objects that only the main plaza uses. The institution button is hidden in every
		// case.
		var objs = main.m_Objects;
		if (objs.m_ThanksNull)
		{
			objs.m_ThanksNull.SetActive(_is_plaza);
		}
		if (objs.m_RightArrow)
		{
			objs.m_RightArrow.gameObject.SetActive(_is_plaza);
		}
		if (objs.m_LeftArrow)
		{
			objs.m_LeftArrow.gameObject.SetActive(_is_plaza);
		}
		MenuDrag drag = objs.m_MenuDrag.GetComponent<MenuDrag>();
		if (drag)
		{
			drag.enabled = _is_plaza;
		}
		if (objs.m_ShuffleButton)
		{
			objs.m_ShuffleButton.SetActive(_is_plaza);
		}
		if (objs.m_ToInstitutionButton)
		{
			objs.m_ToInstitutionButton.SetActive(false);
		}
	}

	//--------------------------------------
	// 人気度バーの更新
	//--------------------------------------
	private void UpdatePoplarBar()
	{
		// The fame bar's x scale is now/next fame exp; 30 of 120 gives 0.25. A next value of 0
		// gives an empty bar instead of a division by zero. The base x scale of 200 is set only
		// when MenuCommonObject is first added.
		if (main.m_Objects.m_LabelFameRank)
		{
			string rank_text = GameDataManager.SystemText.SearchTextString("town_plaza_fame_rank");
			main.m_Objects.m_LabelFameRank.text = rank_text + PlayDataManager.PlayerData.GetPopularLv(m_town_id);
		}

		UISprite bar = main.m_Objects.m_SprFameBar;
		if (!bar)
		{
			return ;
		}
		MenuCommonObject bar_obj = bar.GetComponent<MenuCommonObject>();
		if (bar_obj == null)
		{
			bar_obj = bar.gameObject.AddComponent<MenuCommonObject>();
			Vector3 scale = bar.transform.localScale;
			scale.x = 200.0f;
			bar_obj.Scale = scale;
		}
		uint now_exp = PlayDataManager.PlayerData.GetPopularNowExp(m_town_id);
		uint next_exp = PlayDataManager.PlayerData.GetPopularNextExp(m_town_id);
		float rate = (next_exp > 0) ? (float)now_exp / (float)next_exp : 0.0f;
		bar_obj.OffsetScale = new Vector3(rate, 1.0f, 1.0f);
	}

	//--------------------------------------
	// 大広場に入ってきたときの処理
	//--------------------------------------
	private IEnumerator PlazaIn(GDSTownConfig.Spot _spot)
	{
		// 移動地点クリア
		m_move_spot = GDSTownConfig.SPOT_TYPE.NONE;

		// マップを隠す
		if (main.m_Objects.m_MenuTown)
		{
			// Hides the town map and blocks input, then loads resources, data and the background,
			// and waits for all of them before placing NPCs. Input is re-enabled only at the end
			// of the sequence.
			main.m_Objects.m_MenuTown.SetActive(false);
		}
		GameManager.DisableUIControl();
		Banner.SetActive(false);
		GameDataManager.QuestConfig.UpdateOpenCondition(false);
		NoticeBanner.PushBaseText(NoticeBanner.MsgType.Plaza);
		
		//---------------------------------------------
		// リソースを読み込む
		//---------------------------------------------
		LoadResource();
		// These four coroutines run in parallel; the wait loop below polls their ids.
		int crt_id01 = m_coroutiner.Start(LoadResourceSpot(_spot));
		
		//---------------------------------------------
		// ゲームデータを読み込む
		//---------------------------------------------
		m_plaza_id = _spot.map_id;
		int crt_id02 = m_coroutiner.Start(LoadGameData(_spot));
		
		//---------------------------------------------
		// 背景を読み込む
		//---------------------------------------------
		uint town_base_no = GameDataManager.MapConfig.GetMapBaseNo(_spot.map_id);
		int crt_id03 = m_coroutiner.Start(LoadBG(_spot.type, town_base_no));
		
		//---------------------------------------------
		// 台帳等のメニューの更新
		// 影響を与えるメニュー
		//---------------------------------------------
		int crt_id04 = m_coroutiner.Start(UpdateReciveSpot(_spot.type));
		
		//---------------------------------------------
		// リソースを待つ
		//---------------------------------------------
		while( !EffectManager.IsLoadedResource(EffAppearNPCName) ||
		       !EffectManager.IsLoadedResource(RES_EFF_QUEST_BLN) ||
		       !MenuResourceManager.IsLoadedResource(SIMPLE_QUEST_LIST) ||
		       !MenuResourceManager.IsLoadedResource(TOUCH_WAIT_WIN) ||
		       !MenuResourceManager.IsLoadedResource(QUEST_CARD_VIEWER) ||
		       !MenuResourceManager.IsLoadedResource(MENU_TALK) ||
		       !MenuResourceManager.IsLoadedResource(MENU_CMN_TALK_WIN) || 
		       m_coroutiner.IsExist(crt_id01) || 
		       m_coroutiner.IsExist(crt_id02) || 
		       m_coroutiner.IsExist(crt_id03) || 
		       m_coroutiner.IsExist(crt_id04) ){
			yield return null;
		}

		//---------------------------------------------
		// NPCの座標設定
		//---------------------------------------------
		GDSBase.DataLot<int> type_lot = new GDSBase.DataLot<int>();
		// One non-fixed seat layout is drawn at random with equal weight. Only that layout and all
		// fixed layouts get seats for this visit.
		foreach( GDSNPCConfig.AppearPos app_pos in GameDataManager.NPCConfig.NpcAppearList )
		{
			if (app_pos == null || app_pos.IsFixPosition())
			{
				continue;
			}
			type_lot.Add(app_pos.appear_type, 1);			
		}

		int cur_type = type_lot.Lot();
		
		//残り配置権を初期化する。
		foreach ( GDSNPCConfig.AppearPos app_pos in GameDataManager.NPCConfig.NpcAppearList )
		{
			if (app_pos == null)
			{
				continue;
			}
			if (app_pos.appear_type != cur_type && !app_pos.IsFixPosition()){
				continue;
			}
			
			m_appear_mngr.AddSpace(app_pos);			// 配置をセットする
			if (!app_pos.IsFixPosition())
			{
				// Each layout that counts overwrites the budget, so the last one processed sets
				// it. After the loop the value is halved and truncated, so 7 seats give 3 order
				// rights.
				m_remain_order_num = app_pos.pos.Length;	// 残席をセットする。
			}
			else
			{
				if (!app_pos.IsImportantNPC())
				{
					m_remain_order_num = app_pos.pos.Length;
				}
			}
		}
		//残席を半分にする
		m_remain_order_num = (int)(0.5f * m_remain_order_num);

		//---------------------------------------------
		// メニューバックボタンのコールバック設定
		//---------------------------------------------
		MenuBug menu_bag = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (menu_bag)
		{
			// Saves the bag's icon state for PlazaOut to restore. Only the main plaza enables the
			// back button, which leaves through OnButtonBackClick.
			menu_bag.PushIconInfo();
			if (_spot.type == GDSTownConfig.SPOT_TYPE.TOWN)
			{// 大広場
				menu_bag.EnableSetting = MenuBug.EnableMenu.Back;
			}
			else
			{
				menu_bag.EnableSetting = MenuBug.EnableMenu.None;
			}
			menu_bag.ResetBackButtonEvent();
			menu_bag.BackClickEvent = (x)=>{
				OnButtonBackClick(x);
			};
			menu_bag.BackSEId = 20020;
			menu_bag.BackSpriteName = "cansel";

			menu_bag.SetAlpha(1.0f);
		}

		// Quest commands queued before arrival run first, in the RunCmd state, which blocks taps.
		int cmnd_num = RunCmdScript.GetStayingCmdNum(RunCmdScript.Type.Quest);
		RunCmdScript.SetEnableCallCmd(true);
		if (cmnd_num>0 ){
			m_state = State.RunCmd;
			
			while ( RunCmdScript.IsRun(RunCmdScript.Type.Quest) ){
				yield return null;
			}

			m_state = State.InPlaza;
		}
		
		// A pending quest result hides the menus here; ShowQuestResult brings them back later.
		bool is_show_quest_result = CheckQuestResult();
		if (is_show_quest_result) MenuFadeOut();
		
		GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.OBTAIN);			// クエスト　納品フェーズ更新
		// Waits for the quest update request that follows the obtain-phase update.
		yield return m_coroutiner.StartChild(QuestUtil.RequestUpdate());
		
		//---------------------------------------------
		// セーブ処理
		//---------------------------------------------
		PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
		
		//---------------------------------------------
		// フェードイン開始
		//---------------------------------------------
		yield return null;
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		
		//---------------------------------------------
		// 体験版の場合の移動先チュートリアル
		//---------------------------------------------
		if (DebugParam.IsTrial && 
		    _spot.type == GDSTownConfig.SPOT_TYPE.CASTLE &&
		    PlayDataManager.PlayerData.FirstVisitedCastle == false)
		{
			ControlMessage.Setup("control_message_trial_king_conf", ControlMessage.DepthLevel.TrapRoulette, 
			                     ControlMessage.ApperPos.Top, ControlMessage.ColorPresetType.Default);
			ControlMessage.Open();
			PlayDataManager.PlayerData.FirstVisitedCastle = true;
		}

		//---------------------------------------------
		// タウン大広場の場合は入ってきた部分を上にスライドインさせる
		//---------------------------------------------
		yield return null;			// イージングが戻りもクリアしてくれないので1フレーム待つ
		// In the main plaza the header tweens restart with a 0.3 s ease-in. WaitForSeconds below
		// waits the same time after the banner shows.
		float twn_duration = 0.3f;
		if (_spot.type == GDSTownConfig.SPOT_TYPE.TOWN)
		{
			UITweener[] tweeners = {
				main.m_Objects.m_ThanksNull.GetComponent<TweenPosition>(),
				main.m_Objects.m_ThanksNull.GetComponent<TweenAlpha>()
			};
			foreach (var twn in tweeners)
			{
				if (twn == null)
				{
					continue;
				}
				twn.method = UITweener.Method.EaseIn;
				twn.duration = twn_duration;
				twn.enabled = true;
				twn.Reset();
			}
		}
		
		yield return null;//このままだと戻りを再生してくれない

		//バナー表示
		main.m_Objects.m_TownBanner.GetComponent<TownBanner>().SpotType = _spot.type;
		main.m_Objects.m_TownBanner.GetComponent<TownBanner>().Show();
		yield return new WaitForSeconds(twn_duration);

		//大広場に訪れてからNPCシャッフルの挙動をそのままにするために記録したNPCリストから抜き出す
		//スポットが大広場でない場合　-> 入れ替えしていない
		//大広場だがデータがない場合　-> 入れ替えていない var chara_id_data == null
		//大広場でかつ、データが有りかつ、データの関してのNPCが登場条件を満たしていない場合
		//-> エクストラクエスト進行中に登場条件が変わったのでデータが変わっている可能性が高いためリストを作りなおす
		uint[] chara_id_data = null;
		// The main plaza reuses the NPC ids stored by PlazaOut, so the same faces return after
		// leaving. The list is dropped if any id has no NPC or no met appear condition. In trial
		// jump mode the list is not used at all.
		if (m_spot_type == GDSTownConfig.SPOT_TYPE.TOWN 
			&& !PlayDataManager.FlagStatus.GetGlobalBitFlag("trial_jump", false))
		{
			chara_id_data = PlayDataManager.PlayerData.GetNPCList(m_plaza_id);
			if (chara_id_data != null)
			{
				foreach (var id in chara_id_data)
				{
					var npc = GameDataManager.NPCConfig.SearchNpcConfig(id);
					if (npc == null || npc.CalcAppearCond() == null)
					{//条件を満たしていないNPCがいる
						chara_id_data = null;
						break;
					}
				}
			}
		}

		//---------------------------------------------
		// NPCを出す
		//---------------------------------------------
		AppearNPC(false, false, chara_id_data);
		
		//---------------------------------------------
		// 簡易クエスト一覧
		//---------------------------------------------
		yield return null;			// クエストのアイテム入手をしていたらクエストをやめるときに吹き出しが変更され本入店時に吹き出しが表示されないため
		// The quest list is created beside this object, not under it. Retiring a quest refreshes
		// all NPC icons, and showing or hiding a card hides or shows the bag.
		GameObject obj_sql = MenuResourceManager.CreateGameObject(SIMPLE_QUEST_LIST);
		if (obj_sql != null)
		{
			obj_sql.transform.parent = transform.parent;
			m_simple_quest_list = obj_sql.GetComponent<SimpleQuestList>();
			m_simple_quest_list.OnRetireQuest = (x,y)=>{
				UpdateNPCQuestAll();
			};
			m_simple_quest_list.OnShowCard = ()=>{
				BagFadeOut();
			};
			m_simple_quest_list.OnHideCard = ()=>{
				BagFadeIn();
			};
			if (_spot.type == GDSTownConfig.SPOT_TYPE.TOWN)
			{// 大広場
				m_simple_quest_list.SetPosType(SimpleQuestList.PosType.Plaza);	// 表示位置
				SimpleQuestCardSlideIn(SimpleQuestList.ShowType.Normal, false);	// 表示
			}
			else
			{
				m_simple_quest_list.SetPosType(SimpleQuestList.PosType.Other);	// 表示位置
			}
		}

		//---------------------------------------------
		// 運搬クエストの更新
		//---------------------------------------------
		yield return null;			// クエストリストの位置が初期化されていないので1フレーム待つ
		// Transport quests whose purposes were completed at this map are processed under a menu
		// fade-out. Menus return afterwards unless a quest result took over.
		GDSQuestConfig.UpdateData[] upd_data = GameDataManager.QuestConfig.SearchUpdatePhase(
		                                       GDSQuestConfig.PPS_TYPE.TRANSPORT, _spot.map_id);
		if (upd_data != null && upd_data.Length > 0)
		{
			MenuFadeOut();							// フェードアウト
			while (MenuFade.IsPlaying()){
				yield return null;
			}
			
			yield return m_coroutiner.StartChild(UpdateTransportQuest(upd_data, _spot.map_id));

			UpdateNPCQuestAll();
			if (m_state != State.QuestResult){
				MenuFadeIn();						// 切り上げる
			}
		}

		yield return null;

		//シャッフルボタンを更新
		if (IsExistShuffleBtn)
		{	
			//最後に更新した時間を取得
			m_last_shuffle_time = GetLastShuffleTime(m_plaza_id);
			// The stored last shuffle time for this plaza sets the button colour, which Update
			// keeps refreshing.
			UpdateShuffleButton();
		}

		//---------------------------------------------
		// いつもメッセージ表示
		//---------------------------------------------
		if (PlayDataManager.QuestStatus.IsShowTodoMessageFlag)
		{
			bool is_end = false;
			QuestUtil.ShowTodoMessage(()=>{
				is_end = true;
			});
			while(!is_end) yield return null;
		}
		
		//---------------------------------------------
		// 操作開始
		//---------------------------------------------
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Processes each delivery in order. A quest without messages shows a touch-wait window per
	/// cleared purpose, then updates the phase. If the quest clears, completion is reported online,
	/// the complete telop plays, the active quest is removed and any quest result is waited on. A
	/// quest with messages plays one talk per cleared purpose, each waiting until the state returns
	/// to InPlaza.
	/// </summary>
	private IEnumerator UpdateTransportQuest(GDSQuestConfig.UpdateData[] _upd_array, uint _map_id)
	{
		foreach (GDSQuestConfig.UpdateData upd_data in _upd_array)
		{
			bool is_no_msg = upd_data.quest.IsNoMsgQuest;
			
			if (is_no_msg)
			{
				// 依頼人を取得
				GDSQuestConfig.Npc npc = upd_data.quest.SearchNpc(GDSQuestConfig.NPC_TYPE.REQUEST);
				// Purposes are skipped silently when the requester, destination character or item
				// is unknown, or when the window cannot be created.
				if (npc==null){
					continue;
				}
				// 依頼キャラを取得
				GDSCharaConfig.CharaBase req_chr = GameDataManager.CharaConfig.SearchCharaBase(npc.chara_id);
				if (req_chr == null)
				{
					continue;
				}
				
				// クエストクリアしたものを取得
				foreach (GDSQuestConfig.Purpose pps in upd_data.clear_pps_array )
				{
					GDSCharaConfig.CharaBase dest_chr = GameDataManager.CharaConfig.SearchCharaBase(pps.chara_id);
					if (dest_chr==null)
					{
						continue;
					}
					// アイテムの本来のデータを取得
					GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(pps.item_id);
					if (item == null)
					{
						continue;
					}
					// 運搬したことを表示
					MenuTouchWaitWindow tww = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>(TOUCH_WAIT_WIN);
					if (tww == null)
					{
						continue;
					}
					tww.ResetParam();
					tww.IsAutoResize = true;
					QuestUtil.SetNoMessageText(upd_data.quest, tww.WinText, true, true, true);
					
					// 演出
					yield return m_coroutiner.StartChild(tww.Show());
					Destroy(tww.gameObject);
				}
				
				// 納品確認
				GDSQuestConfig.UpdateData real_upd_data = GameDataManager.QuestConfig.UpdatePhase(upd_data.quest.id, GDSQuestConfig.PPS_TYPE.TRANSPORT, _map_id);
				// A failed completion request returns to the title screen before the telop.
				if (real_upd_data.is_clear)
				{
					// 通信
					bool is_end = false;	//動きを止めるフラグ
					bool res = true;		//結果フラグ

					//通信
					m_coroutiner.Start(QuestUtil.RequestComplete(upd_data.quest.id, (x)=>{
						res = x;
						is_end = true;
					}));
					while(!is_end)
					{
						yield return null;
					}

					//タイトルに戻る必要あり
					if (!res)
					{
						yield return m_coroutiner.StartChild(MenuGameDataUtil.ReturnToTitle());
					}
					
					// クエストクリアテロップ演出
					QuestCardUIRoot card_viewer = MenuResourceManager.CreateGameObject<QuestCardUIRoot>(QUEST_CARD_VIEWER);
					if (card_viewer == null)
					{
						continue;
					}
					QuestCard.Telop telop = QuestCard.Telop.Complete;
					card_viewer.ViewQuestProgress(real_upd_data.quest.id, telop);
					while (card_viewer.IsViwing)
					{
						yield return null;
					}
					Destroy(card_viewer.gameObject);
					
					// 受注中クエストから外す
					GameDataManager.QuestConfig.RemoveActiveQuest(real_upd_data.quest.id, false);
					
					// クエスト結果があれば表示する
					bool is_end_result = false;
					bool is_show_result = CheckQuestResult(()=>{
						is_end_result = true;
					});
					if (is_show_result)
					{// メニューをフェードアウトしてから再生する必要あり
						if (m_simple_quest_list.IsShowing)
						{
							MenuFadeOut();
						}
						while(!is_end_result) yield return null;
					}
				}
			}
			else
			{
				GDDQuestStatus.BaseStatus status = PlayDataManager.QuestStatus.GetBaseStatus(upd_data.quest.id);
				if (status == null)
				{
					continue;
				}
				
				List<LoadTalkInfo> load_talk_list = new List<LoadTalkInfo>();
				
				// クエストクリアしたものを取得
				foreach (GDSQuestConfig.Purpose pps in upd_data.clear_pps_array )
				{
					GDSQuestConfig.Npc npc = upd_data.quest.SearchNpc(pps.chara_id);
					if (npc==null)
					{
						continue;
					}
					
					// そのキャラが話しかけてきたデータを取ってくる
					GDSQuestTalk.TalkInfo info = GameDataManager.QuestTalk.SelectCurrentTalk(upd_data.quest.id, status.PhaseNo, npc.type);
					if (info==null)
					{
						continue;
					}
					// talk_type stays Normal and one_word false, so TalkIn takes the full line
					// talk, which does not need the null character passed below.
					LoadTalkInfo load_info = new LoadTalkInfo();
					load_info.quest_id = upd_data.quest.id;
					load_info.talk_id  = info.talk_id;
					load_info.chara_id = pps.chara_id;
					
					load_talk_list.Add(load_info);
				}
				
				// 取ってきた話しかけてきたデータを順番に会話出来るように登録する
				int talk_num = load_talk_list.Count;
				// The phase is updated just before the last talk, so that talk's script sees the
				// delivery as done. With three talks, the update happens right before the third.
				for (int idx=0; idx<talk_num; ++idx)
				{
					// 最後の会話だったらクエスト更新を行う
					if (idx==talk_num-1)
					{
						GameDataManager.QuestConfig.UpdatePhase(upd_data.quest.id, GDSQuestConfig.PPS_TYPE.TRANSPORT, _map_id);
					}
					
					// 会話処理呼び出し
					TalkIn(null, load_talk_list[idx], true);
					
					// 終了を待つ
					while ( m_state != State.InPlaza )
					{
						yield return null;
					}
				}
			}
		}
	}

	//---------------------------------------------
	// 大広場から出ていく
	//---------------------------------------------
	private IEnumerator PlazaOut()
	{
		//---------------------------------------------
		// リソースを削除する
		//---------------------------------------------
		RemoveResource();

		//---------------------------------------------
		// 動きを止めて画面フェードアウト
		//ただし、trial版のの実況開始時は四層目の黒背景の下に見えてしまうのでTopで出力
		//---------------------------------------------
		GameManager.DisableUIControl();
		// Runs in a fixed order: resources are released, input is blocked and the screen fades out
		// before any object is destroyed.
		main.m_Objects.m_TownBanner.GetComponent<TownBanner>().Hide();
		var fadeDepth = MenuFade.FadeDepth.Bottom;
		// In the trial build, a town whose spot type is set fades at the top depth.
		if (DebugParam.IsTrial)
		{
			var town = (FindObjectOfType(typeof(Town3Script)) as Town3Script);
			if (town.SpotType != GDSTownConfig.SPOT_TYPE.NONE )//実況
			{
				fadeDepth = MenuFade.FadeDepth.Top;
			}
		}
		MenuFade.PlayFadeOut(false, fadeDepth);
		while (!MenuFade.IsFadeOut())
		{
			yield return null;
		}

		// 生成したNPCのリストを外部に保存
		if (m_spot_type == GDSTownConfig.SPOT_TYPE.TOWN)
		{
			// Only the main plaza stores its on-screen NPC ids, which PlazaIn reads on the next
			// visit.
			List<uint> chara_id_list = new List<uint>();
			foreach (PlazaChara chr in m_chr_list.Values)
			{
				chara_id_list.Add(chr.CharaID);
			}
			PlayDataManager.PlayerData.SetNPCList(m_plaza_id, chara_id_list.ToArray());
		}

		//次の背景にはしたくないのでこのフレームはfadeOutのままにしているので極力短いタイミングで消去
		if (main.m_Objects.m_UITexBackground){
			// The background is cleared while the screen is still faded out, so it does not show
			// under the next spot.
			main.m_Objects.m_UITexBackground.mainTexture = null;
			main.m_Objects.m_UITexBackground.material = null;
		}

		//---------------------------------------------
		// NPCを消す
		//---------------------------------------------
		foreach (PlazaChara chr in m_chr_list.Values)
		{
			if (chr!=null)
			{
				Destroy(chr.gameObject);
			}
		}
		// Characters are destroyed directly here, without DeleteNPC, so seats and rights are not
		// returned one by one. Clear drops the seats, and PlazaIn recomputes the budget on the
		// next visit.
		m_chr_list.Clear();
		m_appear_mngr.Clear();	// 出現場所リストをクリア

		// 簡易クエスト一覧
		if (m_simple_quest_list != null)
		{
			Destroy(m_simple_quest_list.gameObject);
			m_simple_quest_list = null;
		}

		//---------------------------------------------
		// ゲームデータを全部消す
		//---------------------------------------------
		ClearGameData();
		
		//---------------------------------------------
		// メニューを初期状態に戻す
		//---------------------------------------------
		Banner.SetActive(true);

		MenuBug menu_bag = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (menu_bag)
		{
			menu_bag.PopIconInfo();
		}
		
		//---------------------------------------------
		// マップを動かす
		//---------------------------------------------
		if (main.m_Objects.m_MenuTown)
		{
			main.m_Objects.m_MenuTown.SetActive(true);
			var town = FindObjectOfType(typeof(Town3Script)) as Town3Script;
			if (town)
			{
				// With a destination set, the map moves to that spot. NONE returns to the map.
				if (m_move_spot != GDSTownConfig.SPOT_TYPE.NONE)
				{
					town.ResetSpotButtonPositon(town.SpotType);	//変更されているとおかしくなるもとに戻す
					town.MoveSpot(m_move_spot);
				}
				else
				{// マップへ戻る方
					town.BackFromPlace(null);
				}
			}
		}
		
		NoticeBanner.PopBaseText();

		// The component is deactivated last, which also stops Update from advancing m_coroutiner.
		gameObject.SetActive(false);
	}
	
	//--------------------------------------
	// 会話に移行する
	//--------------------------------------
	private void TalkIn(PlazaChara _chr, LoadTalkInfo _load_info, bool _is_quest, uint _talk_id = 0, bool _force_line=false)
	{
		// 1ワードか
		if (_load_info.talk_type==GDSNPCTalk.TalkType.Once || _load_info.one_word){
			// Routes a talk by type. Once or one_word talks use the one-line bubble, special and
			// exchange talks use SpecialTalk, and everything else opens the full talk; _force_line
			// sends any talk to the full talk. The state becomes Talking except on the SpecialTalk
			// path, which leaves it unchanged.
			if (_force_line==false){
				// 一行会話
				m_coroutiner.Start(OneTalkIn(_chr, _load_info, _is_quest));
				m_state = State.Talking;
				return ;
			}
		}

		if ((_load_info.talk_type==GDSNPCTalk.TalkType.Special) || (_load_info.talk_type==GDSNPCTalk.TalkType.Exchange))
		{
			if (_force_line==false){
				// スペシャル会話 or 納品
				m_coroutiner.Start(SpecialTalk(_chr, _load_info));
				return ;
			}
		}

		// 行会話
		m_coroutiner.Start(__TalkIn(_load_info, _is_quest, _talk_id, _force_line));
		// フラグセットしておかないと台本が開始されない
		m_state = State.Talking;
	}

	// １ワード会話
	private IEnumerator OneTalkIn(PlazaChara _chr, LoadTalkInfo _load_info, bool _is_quest, System.Action _on_end=null)
	{
		//パラメータチェック
		if (_chr == null || _load_info == null) yield break;

		//---------------------------------------------
		// 行動制限
		//---------------------------------------------
		GameManager.DisableUIControl();
		//納品招待状持ちは一旦隠す
		bool is_rev_actv_inst = false;
		// The character's institution button is hidden during the bubble and restored afterwards.
		// m_chr_list is indexed by the character's id, so the character must be on screen.
		if (m_chr_list[_chr.CharaID].InstitutionButton.gameObject.activeSelf)
		{
			m_coroutiner.Start(m_chr_list[_chr.CharaID].HideInstitution());
			is_rev_actv_inst = true;
		}
		
		//---------------------------------------------
		// トークテキストを読み込む
		//---------------------------------------------
		if (_is_quest)
		{
			// Loads the talk text either for the quest or for the character at this plaza, then
			// waits for the load to finish.
			GDSTalkText.LoadQuestTalk(GameDataManager.DataType.TalkText, _load_info.quest_id, _load_info.talk_id);
		}
		else
		{
			GDSTalkText.LoadNormalTalk(GameDataManager.DataType.TalkText, _load_info.chara_id, m_plaza_id, _load_info.talk_id);
		}
		while (GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}
		//---------------------------------------------
		// トークテキストを取り出す
		//---------------------------------------------
		bool is_enable_talk = true;
		GDSTalkText.TalkText talk_text = GameDataManager.TalkText.GetTalkText(0);
		// Text containing "[BLANK]" shows no bubble, but its commands still run below.
		if (talk_text.text.IndexOf("[BLANK]") >= 0)
		{
			is_enable_talk = false;
		}
		if (is_enable_talk)
		{
			//設置位置を換える
			Vector3 chr_pos_org = _chr.transform.localPosition;
			// For the talk, the character is reparented above the dark backdrop at z -20 and made
			// untouchable. Afterwards it returns under m_CharaNull at its original local position.
			_chr.transform.parent = main.m_Objects.m_OneTalkParent;
			Vector3 chr_pos_talk = _chr.transform.transform.localPosition;
			chr_pos_talk.z = -20.0f;							//吹き出しが見えるよう親に対して奥に配置
			_chr.transform.transform.localPosition = chr_pos_talk;
			_chr.EnableTouch = false;
			_chr.gameObject.BroadcastMessage("ParentHasChanged", SendMessageOptions.RequireReceiver);		// 位置補正
			
			//背景を出して
			main.m_Objects.m_BlackBack.gameObject.SetActive(true);
			// The backdrop fades to alpha 1 over 0.3 s before the bubble appears, and back to 0
			// afterwards.
			yield return m_coroutiner.StartChild(Common.Enumerator.WidgetFade<UISprite>(main.m_Objects.m_BlackBack.gameObject, 1.0f, 0.3f));
			
			// 操作開始
			GameManager.EnableUIControl();

			//---------------------------------------------
			// NPCを言わせて
			//---------------------------------------------
			MenuCommonTalkWindow.Direct direct = GetTalkDirection(chr_pos_talk);
			_chr.MenuNPC.SetupWindow(MenuCommonTalkWindow.WindowType.Normal, direct, 
			                         talk_text.text, 
			                         main.m_Objects.m_FontSkip, 
			                         false, MenuCommonTalkNPC.Type.Normal);
			_chr.MenuNPC.ShowWindow(true, true, true);

			while (!_chr.MenuNPC.TalkWin.IsTalkEnd)
			{
				yield return null;
			}
			
			//---------------------------------------------
			// 吹き出し消す
			//---------------------------------------------
			_chr.MenuNPC.HideWindow();
			
			//---------------------------------------------
			// 背景消す
			//---------------------------------------------
			yield return m_coroutiner.StartChild(Common.Enumerator.WidgetFade<UISprite>(main.m_Objects.m_BlackBack.gameObject, 0.0f, 0.3f));
			main.m_Objects.m_BlackBack.gameObject.SetActive(false);
			
			//---------------------------------------------
			// もとに戻す
			//---------------------------------------------
			_chr.transform.parent = main.m_Objects.m_CharaNull;
			_chr.transform.localPosition = chr_pos_org;

			_chr.EnableTouch = true;
			_chr.gameObject.BroadcastMessage("ParentHasChanged", SendMessageOptions.RequireReceiver);		// 位置補正
		}

		if(is_rev_actv_inst)
		{//納品招待状持ちのInstitutionButtonを元に戻す
			m_coroutiner.Start(m_chr_list[_chr.CharaID].ShowInstitution());
		}
		// 操作開始
		GameManager.EnableUIControl();
		
		//---------------------------------------------
		// クエスト更新処理系は各々が終わった後のため，ここには書かない。
		//---------------------------------------------

		//---------------------------------------------
		// メニューを戻す
		//---------------------------------------------
		BagFadeIn();
		// Menus return and the state goes back to InPlaza before the commands run and before the
		// end callback fires.
		SimpleQuestCardSlideIn(SimpleQuestList.ShowType.Normal, false);
		
		//---------------------------------------------
		// コマンドを実行する
		// フラグセットで切り替え
		//---------------------------------------------
		m_state = State.InPlaza;
		// Quest talks run their commands as Quest type, other talks as Talk type.
		if (_is_quest)
		{
			RunCmdScript.Run(talk_text.cmd_list, RunCmdScript.Type.Quest, _chr.NPC);
		}
		else
		{
			RunCmdScript.Run(talk_text.cmd_list, RunCmdScript.Type.Talk, _chr.NPC);
		}

		if (_on_end!=null)
		{
			_on_end();
		}
	}

	// 会話ウィンドウ方向取得
	MenuCommonTalkWindow.Direct GetTalkDirection(Vector3 _chr_pos)
	{
		// The position is wrapped to one screen width and its y flipped to match the areas built
		// in OnAwake. With width 640, x 700 becomes 60 and falls in the first column. C# % keeps
		// the sign, so a negative x stays negative, matches no area and gives Unknown.
		_chr_pos.x	= _chr_pos.x%Common.UI.ScreenSize.x;
		_chr_pos.y *= -1.0f;
		foreach( var area in m_talk_area )
		{
			if (area.rect.Contains(_chr_pos))
			{
				return area.direct;
			}
		}
		return MenuCommonTalkWindow.Direct.Unknown;
	}

	//--------------------------------------
	// リソースロード後の会話部分
	//--------------------------------------
	private IEnumerator __TalkIn(LoadTalkInfo _load_info, bool _is_quest, uint _talk_id = 0, bool _force_line=false)
	{
		// Runs the full talk scene. PreMessage may replace the talk id, the plaza fades out at the
		// top depth and its camera turns off. A MenuTalk is then created whose OnEnd starts
		// TalkOut and sets TalkEnd.
		if (_load_info==null){
			yield break;
		}

		// 行動制限
		GameManager.DisableUIControl();

		//---------------------------------------------
		// 占い師用前メッセージ
		//---------------------------------------------
		PreMessageTalkId = _talk_id;
		// PreMessage reads and may overwrite PreMessageTalkId, so the id is passed in through that
		// field and read back afterwards.
		yield return m_coroutiner.StartChild(PreMessage(_load_info, _force_line));
		_talk_id = PreMessageTalkId;
		// A network failure in PreMessage restores the plaza menus and input and ends here without
		// opening the talk.
		if (IsPreMessageError)
		{// 通信エラーなので広場に戻す
			m_state = State.InPlaza;
			BagFadeIn();
			SimpleQuestCardSlideIn(SimpleQuestList.ShowType.Normal, true);
			GameManager.EnableUIControl();
			yield break;
		}

		//---------------------------------------------
		// コントロールメッセージ消す
		//---------------------------------------------
		ControlMessage.Close();
		
		// メニューを隠す
		TownBanner banner = main.m_Objects.m_TownBanner.GetComponent<TownBanner>();
		if (banner)
		{
			banner.Hide();
		}
		SimpleQuestCardSlideOut();
		BagFadeIn();

		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
		while (!MenuFade.IsFadeOut())
		{
			yield return null;
		}
		
		// キャラがいるプラザのカメラを切る
		if (main.m_Objects.m_Camera)
		{
			main.m_Objects.m_Camera.gameObject.SetActive(false);
		}
		
		//---------------------------------------------
		// 会話スクリプト生成(トークテキストを取得する)
		//---------------------------------------------
		m_menu_talk = MenuResourceManager.CreateGameObject<MenuTalk>(MENU_TALK);
		if (m_menu_talk == null){
			yield break ;
		}

		m_menu_talk.transform.parent = transform.parent;
		m_menu_talk.gameObject.SetActive(true);
		// TalkOut's first yield is inside its fade wait, so even if StartImmediate runs it at
		// once, TalkEnd is set before TalkOut changes the state.
		m_menu_talk.OnEnd = ()=>{
			// 退場演出
			m_coroutiner.StartImmediate(TalkOut());
			
			// ステート遷移
			m_state = State.TalkEnd;
		};

		if (_is_quest)
		{
			m_menu_talk.Quest_LoadTalkText(_load_info.quest_id, _load_info.talk_id);
			while (m_menu_talk.IsLoading)
			{
				yield return null;
			}
			
			if (m_menu_talk.IsReady)
			{// はじめ
				// The fade is lifted only once the script is ready. A load that does not produce a
				// ready script goes straight to TalkOut.
				MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);	// 会話パートでメニューを表示するため，フェードを戻す	
				m_menu_talk.SetTalkType(MenuTalk.Type.Line);			// 基本台本だがラインの背景と、ラインの未読情報を参照する。
				m_menu_talk.Quest_StartTalk(_load_info.chara_id);
			}
			else
			{
				m_coroutiner.Start(TalkOut());
			}
		}
		else
		{
			// A non-zero talk id, from the caller or from PreMessage, loads that exact talk; zero
			// lets the NPC key pick it.
			if (_talk_id>0)
			{
				m_menu_talk.Normal_LoadTalkText_ID(_load_info.chara_id, m_plaza_id, _talk_id);
			}
			else
			{
				m_menu_talk.Normal_LoadTalkText(_load_info.chara_id, _load_info.npc_key, m_plaza_id);
			}
			
			while (m_menu_talk.IsLoading)
			{
				yield return null;
			}
			
			if (m_menu_talk.IsReady)
			{// はじめ
				MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);	// 会話パートでメニューを表示するため，フェードを戻す	
				m_menu_talk.SetTalkType(MenuTalk.Type.Line);			// 基本台本だがラインの背景と、ラインの未読情報を参照する。
				m_menu_talk.Normal_StartTalk();
			}
			else
			{
				m_coroutiner.Start(TalkOut());
			}
		}
		GameManager.EnableUIControl();
	}

	//--------------------------------------
	// 占い師用前メッセージ（占い結果を通信で取得する）
	//--------------------------------------
	private IEnumerator PreMessage(LoadTalkInfo _load_info, bool _force_line)
	{
		// Uses the network only for the fortune teller with a forced line talk. It fetches the
		// previous fortune start time and requests a new fortune. On success with no fortune error
		// it stores the lucky monster and the start time, and a new lucky period begins when the
		// new start is more than a day after the previous one. It then picks the special talk and
		// sets the replace tags.
		IsPreMessageError = false;
		is_lucky_monster_bgn_enable = false;
		if (m_spot_type != GDSTownConfig.SPOT_TYPE.FORTUNE_TELLING || !_force_line)
		{
			yield break;
		}

		//---------------------------------------------
		// 前回の占い時刻を取得
		//---------------------------------------------
		GameDataStoredAction.RequestParam_get_gamedata_by_name before_param = new GameDataStoredAction.RequestParam_get_gamedata_by_name();
		before_param.game_data_type = GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
		before_param.sub_type = GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.boost_effect;
		int before_task_id = NetTask.Regist(ActionApi.GameDataStored_get_gamedata_by_name(before_param), null, false, false, 0);
		while (!NetTask.IsDone(before_task_id))
		{
			yield return null;
		}
		GameDataStoredAction.ResponseParam_get_gamedata_by_name before_res = ActionApi.GameDataStored_get_gamedata_by_nameResponse(NetTask.GetResult(before_task_id));
		NetTask.Unregist(before_task_id);
		// A failed response sets IsPreMessageError, which makes __TalkIn return to the plaza.
		if (before_res == null || !before_res.is_ok)
		{
			IsPreMessageError = true;
			yield break;
		}
		PlayDataManager.__FORTUNE_TIME = before_res.progress_status.boost_effect.divination.start_at;

		//---------------------------------------------
		// 占う
		//---------------------------------------------
		int task_id = NetTask.Regist(ActionApi.BattleBonusStored_fortune_telling(), null, false, false, 0);
		while (!NetTask.IsDone(task_id))
		{
			yield return null;
		}
		BattleBonusStoredAction.ResponseParam_fortune_telling res = ActionApi.BattleBonusStored_fortune_tellingResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);
		if (res == null || !res.is_ok)
		{
			IsPreMessageError = true;
			yield break;
		}

		// ラッキータイムの残り（分）
		System.TimeSpan diff_ongoing = res.fortune_info.start_at + new System.TimeSpan(1, 0, 0) - System.DateTime.Now - DebugParam.LuckyMonsterTimeOfs;
		// Minutes left in the one-hour lucky window, rounded up and clamped to 0..60. A start 20.5
		// minutes ago leaves 39.5, shown as 40.
		int lucky_time = Mathf.Clamp(System.Convert.ToInt32(System.Math.Ceiling(diff_ongoing.TotalMinutes)), 0, 60);

		if (res.fortune_info.error_type == ApiCommonData.FortuneErrorType.None)
		{
			// 前回の占いから1日経っていれば新しく開始
			System.TimeSpan diff_end = PlayDataManager.__FORTUNE_TIME + new System.TimeSpan(1, 0, 0, 0) - res.fortune_info.start_at - DebugParam.LuckyMonsterTimeOfs;
			// diff_end is the previous start plus one day minus the new start, so it is negative
			// when more than a day has passed. For example, 25 hours gives -1 hour, which begins a
			// new period and updates the achievement.
			if (diff_end.Ticks < 0)
			{
				is_lucky_monster_bgn_enable = true;
				PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.FORTUNE_TELLING);
				PlayDataManager.AchieveStatus.Flush();
			}
			PlayDataManager.__FORTUNE_LUCKY_MONSTER = (GDSCharaConfig.MONSTER_TYPE)res.fortune_info.param_int;
			PlayDataManager.__FORTUNE_TIME = res.fortune_info.start_at;
			DebugParam.LuckyMonsterTimeOfs = System.TimeSpan.Zero;
			PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
		}

		// スペシャル会話を選ぶ
		if (_load_info != null)
		{
			GDSNPCTalk.NPCTalk talk = GameDataManager.NPCTalk.SearchNPCTalk(_load_info.npc_key);
			if (talk != null)
			{
				GDSNPCTalk.TalkInfo talk_info = talk.SelectSpecialTalk();
				if (talk_info != null)
				{
					_load_info.talk_type = talk_info.talk_type;
					_load_info.one_word = talk_info.one_word;
					_load_info.talk_id = talk_info.talk_id;
					PreMessageTalkId = talk_info.talk_id;
				}
			}
		}

		// 置き換えタグ設定
		UILabelReplaceTag.AddReplaceS("<LUCKY_MONSTER>", GameDataManager.SystemText.SearchTextString("monster_type", (int)PlayDataManager.__FORTUNE_LUCKY_MONSTER));
		// These tags replace <LUCKY_MONSTER> and <LUCKY_TIME> in later labels until PostMessage
		// clears them.
		UILabelReplaceTag.AddReplaceS("<LUCKY_TIME>", lucky_time.ToString());
	}

	//--------------------------------------
	// 占い師用後処理
	//--------------------------------------
	private void PostMessage()
	{
		// Called from EndTalk. Only the fortune teller has tags and a lucky flag to reset.
		if (m_spot_type == GDSTownConfig.SPOT_TYPE.FORTUNE_TELLING)
		{
			is_lucky_monster_bgn_enable = false;
			UILabelReplaceTag.ClearReplaceS();
		}
	}

	// 会話終了処理
	private IEnumerator TalkOut(bool _return_top=true)
	{
		//---------------------------------------------
		// 行動制限
		//---------------------------------------------
		GameManager.DisableUIControl();
		
		//---------------------------------------------
		// メニュー隠す
		//---------------------------------------------
		MenuFadeOut();
		
		// 会話素材を隠す
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
		// Waits until the top fade is fully out before saving and tearing down the talk, so the
		// teardown is never visible.
		while (!MenuFade.IsFadeOut())
		{
			yield return null;
		}

		PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);	// 保険でセーブ
		SimpleQuestList.ShowType show_type = SimpleQuestList.ShowType.Normal;
		// IsAcceptQuest must be read before EndTalk destroys the MenuTalk. It makes the quest list
		// slide in with the last-accept animation.
		if (m_menu_talk.IsAcceptQuest)
		{
			show_type = SimpleQuestList.ShowType.AnimLastAccept;
		}
		EndTalk();

		//---------------------------------------------
		// NPCの会話関連を更新する
		//---------------------------------------------
		bool is_wait = true;
		// Institution buttons are updated while the screen is still dark.
		m_coroutiner.Start(UpdateSpotEnable(()=>{
			is_wait = false;
		}));

		while (is_wait)
		{
			yield return null;
		}
		
		//---------------------------------------------
		// フェードアウト解除
		//---------------------------------------------
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeIn())
		{
			yield return null;
		}
		
		//残っているようならバナーを再表示
		TownBanner banner = main.m_Objects.m_TownBanner.GetComponent<TownBanner>();
		if (banner)
		{
			banner.Show();
		}

		//---------------------------------------------
		// クエスト結果チェック
		//---------------------------------------------
		bool is_show_quest_result = CheckQuestResult();
		// The quest list is shown only when no result is reserved. Even then, it shows only if a
		// result was just started or no unlock message is pending; the unlock branch below shows
		// it itself afterwards.
		if (!PlayDataManager.QuestStatus.IsReservedQuestResult)
		{
			// クエスト結果中ではなければ出す
			if (is_show_quest_result || !PlayDataManager.FlagStatus.IsReservedUnlockMessage())
			{
				SimpleQuestCardSlideIn(show_type);
			}
		}
		
		//---------------------------------------------
		// NPC入れ替え
		//---------------------------------------------
		AppearNPC(false);
		
		//---------------------------------------------
		// クエストアイコン更新
		//---------------------------------------------
		UpdateNPCQuestAll();

		//---------------------------------------------
		// 体験版の場合は、おうじのキャラクター選択後の移動先を誘導
		//---------------------------------------------
		if (DebugParam.IsTrial && 
		    PlayDataManager.PlayerData.GetOutCastle == false)
		{
			ControlMessage.Setup("control_message_trial_get_out_castle", ControlMessage.DepthLevel.TrapRoulette,
			                     ControlMessage.ApperPos.Top, ControlMessage.ColorPresetType.Default);
			ControlMessage.Open();
			PlayDataManager.PlayerData.GetOutCastle = true;
		}
		
		//---------------------------------------------
		// クエスト結果待ちでなければ広場に戻す
		//---------------------------------------------
		if (!is_show_quest_result){
			// While a quest result runs, the state stays QuestResult, and ShowQuestResult returns
			// it to InPlaza at its end.
			m_state = State.InPlaza;
		}
		GameManager.EnableUIControl();

		//---------------------------------------------
		// クエスト結果表示(後にしないとウィンドウの大きさが変わってしまう)
		//---------------------------------------------
		if (!is_show_quest_result)
		{
			// 武器解放メッセージ
			if (PlayDataManager.FlagStatus.IsReservedUnlockMessage())
			{
				// The unlock message holds the ShowUnlock state while the common UI is showing,
				// then restores the quest list and InPlaza.
				m_state = State.ShowUnlock;
				PlayDataManager.FlagStatus.ShowReservedUnlockMessage();
				while(MenuCommonUI.IsShowing)
				{
					yield return null;
				}
				//---------------------------------------------
				// クエスト一覧を出す
				//---------------------------------------------
				if (!PlayDataManager.QuestStatus.IsReservedQuestResult){
					SimpleQuestCardSlideIn(show_type);
				}
				m_state = State.InPlaza;
			}
			
			MenuFadeIn();
		}
	}

	// メニュー会話終了
	public void EndTalk ()
	{
		// Clears fortune data, turns the plaza camera back on and destroys the MenuTalk. TalkOut
		// reads the talk's result before calling this.
		PostMessage();
		if (main.m_Objects.m_Camera){
			main.m_Objects.m_Camera.gameObject.SetActive(true);
		}
		if (m_menu_talk != null)
		{
			m_menu_talk.gameObject.SetActive(false);
			Destroy(m_menu_talk.gameObject);
			m_menu_talk = null;
		}
	}

	//------------------------------------------------
	// 会話イベントコントロール
	//------------------------------------------------
	private IEnumerator SpecialTalk(PlazaChara _chr, LoadTalkInfo _load_info)
	{
		//パラメータチェック
		if (_chr == null || _load_info == null) yield break;

		//---------------------------------------------
		// 行動制限
		//---------------------------------------------
		GameManager.DisableUIControl();
		
		//---------------------------------------------
		// トークテキストを読み込む
		//---------------------------------------------
		GDSTalkText.LoadNormalTalk(GameDataManager.DataType.TalkText, _load_info.chara_id, m_plaza_id, _load_info.talk_id);
		// Loads the NPC's talk text for this plaza and waits for the load to finish.
		while (GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}
		
		//---------------------------------------------
		// トークテキストを取り出す
		//---------------------------------------------
		GDSTalkText.TalkText talk_text = GameDataManager.TalkText.GetTalkText(0);
		if (talk_text != null)
		{
			// An exchange talk with real text is shown as a one-line bubble with the menus hidden;
			// any other special talk runs its commands and waits for them. A null text skips both.
			// Here the text must equal "[BLANK]" exactly, while OneTalkIn checks whether the text
			// contains it.
			if (_load_info.talk_type==GDSNPCTalk.TalkType.Exchange && !string.Equals(talk_text.text, "[BLANK]"))
			{
				// メニューを隠す
				MenuFadeOut();

				// 一行会話が終わるのを待つ
				bool is_end = false;
				m_coroutiner.Start(OneTalkIn(_chr, _load_info, false, ()=>{
					is_end = true;
				}));
				while (!is_end)
				{
					yield return null;
				}

				// メニュー出す
				MenuFadeIn();
			}
			else
			{
				// コマンド実行
				RunCmdScript.Run(talk_text.cmd_list, RunCmdScript.Type.Talk, _chr.NPC);
				
				// 会話パート終了待ち
				while (RunCmdScript.IsRun(RunCmdScript.Type.Talk))
				{
					yield return null;
				}

			}
		}
		
		// 操作開始
		GameManager.EnableUIControl();
	}

	///////////////////////////////////////////////////////////////////////////////
	// Unity標準関数
	///////////////////////////////////////////////////////////////////////////////

	//--------------------------------------
	// 更新処理
	//--------------------------------------
	void Update()
	{
		// Advances every coroutine started through m_coroutiner once per frame, then refreshes the
		// shuffle button colour.
		m_coroutiner.MoveNext();
		UpdateShuffleButton();
	}

	private void UpdateShuffleButton()
	{
		if (!IsExistShuffleBtn){
			return;
		}

		// Full colour when the button is usable, half grey otherwise. The debug flag forces the
		// usable look.
		if (IsEnableShuffleBtn || DebugParam.NPCShuffleForceEnable)
		{// 押せるのでグレーを外す
			UISprite autoMove = main.m_Objects.m_ShuffleButton.GetComponentInChildren<UISprite>();
			if (autoMove != null)
				autoMove.color = new Color(1.0f, 1.0f, 1.0f);
		}
		else
		{// 押せないのでグレー
			UISprite autoMove = main.m_Objects.m_ShuffleButton.GetComponentInChildren<UISprite>();
			if (autoMove != null)
				autoMove.color = new Color(0.5f, 0.5f, 0.5f);
		}
	}

	//--------------------------------------
	// 遅延更新処理
	//--------------------------------------
	private void LateUpdate()
	{
		UITexture bg = main.m_Objects.m_UITexBackground;
		MenuDrag drag = main.m_Objects.m_MenuDrag.GetComponent<MenuDrag>();
		if (bg && drag)
		{
			// Parallax: the background moves by TranslateBG scaled by the drag's horizontal
			// offset.
			float move = drag.NowMove.x;
			bg.transform.localPosition = main.m_Params.TranslateBG * move;
		}
	}
	
	//---------------------------------------------
	// クエスト結果があれば表示する
	//---------------------------------------------
	private bool CheckQuestResult(System.Action _on_end=null)
	{
		// Starts the pending quest result only when one is reserved and none is running, and the
		// bag exists, is not busy, and no tutorial or common UI is showing. Otherwise it returns
		// false and a later check retries. True means ShowQuestResult has taken over the menus and
		// the state.
		if (PlayDataManager.QuestStatus.IsReservedQuestResult && m_state != State.QuestResult)
		{// 結果待ち
			//---------------------------------------------
			// メニューのフェード様子が変なので，
			//チュートリアルが再生中だったり、別メッセージ再生中はチュートリアル終了後に再生するように
			//---------------------------------------------
			MenuBug menu_bag =  FindObjectOfType(typeof(MenuBug)) as MenuBug;
			if (menu_bag != null && !menu_bag.IsRunningBusy && !MenuTutorial.IsPlaying() && !MenuCommonUI.IsShowing)
			{
				ShowQuestResult(_on_end);
				return true ;
			}
		}
		return false ;
	}
	
	//---------------------------------------------
	// メニューフェード
	//---------------------------------------------
	private void MenuFadeIn()
	{
		// Pairs the bag fade with the quest list slide; MenuFadeOut below is the reverse.
		BagFadeIn();
		SimpleQuestCardSlideIn(SimpleQuestList.ShowType.Normal);
	}
	private void MenuFadeOut()
	{
		BagFadeOut();
		SimpleQuestCardSlideOut();
	}
	private void BagFadeIn()
	{
		// The bag is looked up on every call; if there is none, nothing fades.
		MenuBug menu_bag =  FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (menu_bag){
			menu_bag.FadeIn(BAG_FADE, null);
		}
	}
	private void BagFadeOut()
	{
		MenuBug menu_bag =  FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (menu_bag){
			menu_bag.FadeOut(BAG_FADE, null);
		}
	}
	private void SimpleQuestCardSlideIn(SimpleQuestList.ShowType _type=SimpleQuestList.ShowType.Normal, bool _is_update=true)
	{
		// Skipped when the list is missing or already shown. Outside the main plaza only the
		// last-accept animation is allowed. Updating discards cards and reserves an update, and a
		// reserved list always shows with the last-accept animation.
		if (m_simple_quest_list == null || m_simple_quest_list.IsShowing)
		{// 表示済みは処理しない
			return ;
		}

		//「最後のクエスト消化演出用」か「大広場でのデフォルト表示」の時のみ更新・表示する
		if (m_spot_type!=GDSTownConfig.SPOT_TYPE.TOWN &&
			_type!=SimpleQuestList.ShowType.AnimLastAccept)
		{
			return ;
		}

		if (_is_update)
		{// 更新可
			m_simple_quest_list.UpdateCardIcon(SimpleQuestList.UpdateType.DeleteAndReserve);	// 破棄
		}

		//予約してあったらアニメーション付きで出す
		var type = m_simple_quest_list.IsReserved ? SimpleQuestList.ShowType.AnimLastAccept : _type;
		m_simple_quest_list.Show(type);
	}
	private void SimpleQuestCardSlideOut()
	{
		if (m_simple_quest_list == null || !m_simple_quest_list.IsShowing)
		{// 非表示なら処理しない
			return ;
		}
		m_simple_quest_list.Hide();
	}
		
	//---------------------------------------------
	// クエスト結果表示
	//---------------------------------------------
	private void ShowQuestResult(System.Action _on_end )
	{
		// Chains steps on one task: a one-second wait, the quest result, a fame bar refresh, the
		// honor tutorial, the ShowUnlock state if an unlock is reserved, and the unlock message.
		// The last step brings the menus back, sets InPlaza, enables input and runs the callback.
		// Input is blocked throughout.
		GameManager.DisableUIControl();
		m_state = State.QuestResult;

		CoroutineTask crt = new CoroutineTask(Common.Enumerator.Wait(1.0f));
		crt = crt.ContinuousTask(QuestUtil.ShowQuestResult());					// クエスト結果
		crt = crt.OnComplete((x)=>{
			UpdatePoplarBar();
		});
		crt = crt.ContinuousTask(MenuTutorial.ShowTutorialText_Coroutine(MenuTutorial.MESSAGE_TYPE.HONOR));
		crt = crt.OnComplete((x)=>{
			if (PlayDataManager.FlagStatus.IsReservedUnlockMessage())
			{
				m_state = TownPlaza.State.ShowUnlock;
			}
		});
		crt = crt.ContinuousTask(PlayDataManager.FlagStatus.ShowReservedUnlockMessage_Coroutine());	// 武器開放
		crt = crt.OnComplete((x)=>{
			MenuFadeIn();																	// 切り上げる
			m_state = State.InPlaza;
			GameManager.EnableUIControl();
			if (_on_end != null)
			{
				_on_end();
			}
		});

		m_coroutiner.StartImmediate(crt);
	}

	//------------------------------------------------
	// スポットのコマンド実行
	//------------------------------------------------
	private void RunSpot(TalkCmdMenu.CmdInfo _info)
	{
		// Argument 1 names the spot action. Shop also reads the shop id from argument 2, and
		// Fortune does nothing here. Reward hides the NPC's institution once no rewards remain,
		// which needs the NPC still to be in m_chr_list.
		switch (_info.m_arg[1].StringValue)
		{
			case "TurtleRace":		// 亀レース
				TownTurtle turtle = MenuResourceManager.CreateGameObject<TownTurtle>(RES_NAME_TURTLE);
				turtle.transform.parent = transform.parent;
				turtle.Play(_info.m_npc.chara_id, m_plaza_id);
				break;
			case "Reward":			// 報酬受け取り
				uint chara_id = _info.m_npc.chara_id;
				TownRewardList.PARAM param = new TownRewardList.PARAM();
				param.item_list = PlayDataManager.PlayerData.Reward.rewards_list;
				param.end_dlg = ()=>{
					if (!PlayDataManager.PlayerData.Reward.IsEnable())
					{// 受け取るものがなくなったら施設を隠す
						m_coroutiner.Start(m_chr_list[chara_id].HideInstitution());
					}
				};
				m_coroutiner.Start(TownRewardList.Play(param));
				break;
			case "Fortune":			// 占い
				break;
			case "ResetSkill":		// スキルリセット
				m_coroutiner.Start(TownResetSkill.Play());
				break;
			case "Shop":			// ショップ
				uint shop_id = (uint)_info.m_arg[2].IntValue;
				m_coroutiner.Start(RunShop(ShopScript.SHOP_MODE.BUY, shop_id));
				break;
		}
	}

	//------------------------------------------------
	// ショップ実行
	//------------------------------------------------
	private IEnumerator RunShop(ShopScript.SHOP_MODE _shop_mode, uint _shop_id)
	{
		// The shop runs on a new object, given the scene root, with input enabled only while the
		// shop is busy. Afterwards local flags are refreshed and any reserved unlock message is
		// shown.
		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}
		ControlMessage.Close();
		NoticeBanner.PushBaseText(NoticeBanner.MsgType.Shop);

		GameObject shop_obj = new GameObject("Shop");
		m_shop_script = shop_obj.AddComponent<ShopScript>();
		GameManager.EnableUIControl();
		m_shop_script.Run(_shop_mode, _shop_id, transform.root.gameObject);
		while (m_shop_script.IsBusy)
		{
			yield return null;
		}

		GameManager.DisableUIControl();
		Destroy(shop_obj);
		m_shop_script = null;
		yield return null;

		NoticeBanner.PopBaseText();
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}
		GameManager.EnableUIControl();
		PlayDataManager.FlagStatus.UpdateLocalFlag(false);
		PlayDataManager.FlagStatus.ShowReservedUnlockMessage();
	}

	//------------------------------------------------
	// スポット移動（コマンドから）
	//------------------------------------------------
	private void RunChangeSpot(TalkCmdMenu.CmdInfo _info)
	{
		// The spot id is argument 1. The current spot is pushed so RunBackSpot can return here.
		// When the spot lookup gives null, the move target is left as it was and PlazaOut still
		// runs.
		uint spot_id = (uint)_info.m_arg[1].IntValue;
		GDSTownConfig.Town town = GameDataManager.TownConfig.SearchTownFromSpot(spot_id);
		GDSTownConfig.Spot spot = town.SearchSpot(spot_id);
		if (spot != null)
		{
			m_move_spot = spot.type;
			m_move_spot_stack.Push(m_spot_type);
		}
		m_coroutiner.Start(PlazaOut());
	}

	//------------------------------------------------
	// スポット移動
	//------------------------------------------------
	public void RunChangeSpot(GDSTownConfig.SPOT_TYPE _spot_type, bool _is_stack)
	{
		// Pushes the current spot only when _is_stack is set, so a later RunBackSpot returns here.
		m_move_spot = _spot_type;
		if (_is_stack)
		{
			m_move_spot_stack.Push(m_spot_type);
		}
		m_coroutiner.Start(PlazaOut());
	}

	//------------------------------------------------
	// 前のスポットに戻る
	//------------------------------------------------
	public void RunBackSpot()
	{
		// Pops the last pushed spot; an empty stack gives NONE, which sends PlazaOut back to the
		// map. For example, moving from the plaza to the castle pushes TOWN, and going back pops
		// TOWN.
		m_move_spot = GDSTownConfig.SPOT_TYPE.NONE;
		if (m_move_spot_stack.Count > 0)
		{
			m_move_spot = m_move_spot_stack.Pop();
		}
		m_coroutiner.Start(PlazaOut());
	}

	//------------------------------------------------
	// 最後にシャッフルした時間
	//------------------------------------------------
	private static System.DateTime GetLastShuffleTime(uint _spot_id)
	{
		// Each plaza has its own global time flag; spot 5, for example, uses the key
		// "npc_shuffle_5".
		string key = "npc_shuffle_" + _spot_id;
		return PlayDataManager.FlagStatus.GetGlobalTimeFlag(key);
	}
	private static void SetLastShuffleTime(uint _spot_id, System.DateTime _time)
	{
		string key = "npc_shuffle_" + _spot_id;
		PlayDataManager.FlagStatus.SetGlobalTimeFlag(key, _time);
	}

	//------------------------------------------------
	// オブジェクトの初期設定
	//------------------------------------------------
	void OnAwake()
	{
		// Starts the object inactive, then builds the six talk areas as two rows of three columns.
		gameObject.SetActive(false);		// 子供の設定上　インスタンシエイトで呼ぶためここは必要！
		
		int idx = 0;
		for (int ytype=0; ytype<2; ++ytype)
		{
			MenuCommonTalkWindow.Direct direct = (ytype==0) ? MenuCommonTalkWindow.Direct.Bottom :
				MenuCommonTalkWindow.Direct.Top;
			for (int xtype=0; xtype<3; ++xtype)
			{
				m_talk_area[idx] = new TalkArea();
				// Row 0 spans y from 0 to a third of the screen height. Row 1 starts at a third
				// and is two thirds tall. Row 0 is listed first, so it wins wherever the rows
				// meet.
				m_talk_area[idx].rect.y       = Common.UI.ScreenSize.y * ytype * 0.3333f;
				m_talk_area[idx].rect.height  = Common.UI.ScreenSize.y * (ytype+1) * 0.3333f;
				m_talk_area[idx].rect.x       = Common.UI.ScreenSize.x * xtype * 0.3333f;
				m_talk_area[idx].rect.width   = Common.UI.ScreenSize.x * 0.3333f;
				// The direction is the row's base direction plus the column index, so the enum
				// must list each row's three directions in order after Bottom and after Top.
				m_talk_area[idx].direct = direct+xtype;
				++idx;
			}
		}
	}

	void Start()
	{

	}

	//------------------------------------------------
	// 有効化
	//------------------------------------------------
	void OnEnable()
	{
		// Before SetProperty assigns main there is nothing to refresh. Later re-enables refresh
		// all quest icons, which were skipped while the camera was off.
		if (main == null)
		{
			return ;
		}
		UpdateNPCQuestAll();
	}
	
	//------------------------------------------------
	// 初期化確認
	//------------------------------------------------
	private void Initialize()
	{
		//ドラッグメニューの画面移動を0にしておく。
		main.m_Objects.m_MenuDrag.GetComponent<MenuDrag>().SetTarget(0,0);	
		// Resets the drag object after zeroing its target, so each Build starts from an unscrolled
		// view.
		main.m_Objects.m_MenuDrag.GetComponent<MenuDrag>().ResetObject();
	}

	//------------------------------------------------
	// デストラクタ
	//------------------------------------------------
	void OnDestroy()
	{
		// リソースは全部消す
		RemoveResource();

		// ゲームデータ更新は全部消す
		ClearGameData();

		//---------------------------------------------
		// テクスチャの解放
		//---------------------------------------------
		if (main.m_Objects.m_UITexBackground != null)
		{
			// Drops the background texture reference on destroy, as PlazaOut does on leaving.
			main.m_Objects.m_UITexBackground.mainTexture = null;
			main.m_Objects.m_UITexBackground.material = null;
		}

		//---------------------------------------------
		// ショップ
		//---------------------------------------------
		if (m_shop_script != null)
		{
			// A shop still running when this object is destroyed is destroyed with it.
			Destroy(m_shop_script.gameObject);
			m_shop_script = null;
		}
	}
}
