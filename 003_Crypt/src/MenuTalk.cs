/*
 * Runs an in-game conversation screen. It loads talk text and speaker portraits for quest, NPC,
 * field, princess or friend-chat talks, then plays the lines one by one as speech balloons. The
 * balloons appear in a scrolling log, a fixed front layout, a chat history or a fading "secret"
 * log. Loading coroutines move m_state from Empty through Loading to Ready; ExecuteTalk sets
 * Talking, loops over the lines waiting on taps, buttons and command scripts, and TalkEnd sets
 * End. Most coroutines run on m_coroutiner, which Update steps once per frame after refreshing the
 * touch state. Static lists collect items, runes, letters and condition flags reserved during a
 * talk, and Request sends them to the server after the last line.
 */
using UnityEngine;
using Net;
using System.Collections;
using System.Collections.Generic;
using System;

public class MenuTalk : MenuManagerBase
{
	/// <summary>
	/// Groups the scene references this menu drives, set in the inspector. Several are used without
	/// null checks (panelMsg, merge, btnQuit, objTouchGuard, scrollBar), so those must be assigned
	/// for the talk types that reach them.
	/// </summary>
	[Serializable]
	public class MenuTalkObject
	{
		public UICamera										camera;						/// クリック判定用のカメラ
		public Transform									transMsgPanel;				/// メッセージパネルを含んだTransform
		public UIPanel										panelMsg;					/// メッセージパネル
		/// <summary>
		/// panelOther and panelFixedMsg have no role of their own here; Fade drives their alpha
		/// together with panelMsg.
		/// </summary>
		public UIPanel										panelOther;	
		public UIPanel										panelFixedMsg;
		/// <summary>
		/// LateUpdate recenters this collider every frame, and MoveNewestPosition places no balloon
		/// at all when it is missing.
		/// </summary>
		public BoxCollider									dragCollider;				/// ドラッグ用のコライダ
		public Transform									objTalkWindowNullLine;		/// 会話ウィンドウをくっつけるオブジェクト
		public Transform									objTalkWindowNull3D;		/// 会話ウィンドウをくっつけるオブジェクト
		public GameObject									objDummyWidget;		/// スクロール領域
		public GameObject									objTouchGuard;			/// タッチ用
		public UIScrollBar									scrollBar;					/// スクロールバー
		public UISprite										backGround;					/// 背景
		public MenuCommonButton								btnNext;					/// 次へ進む/飛ばすの兼用
		/// <summary>
		/// These two nulls parent the player's reply button. GetUnusedBtnNull picks the first one
		/// that has no children, and DeleteButton empties both.
		/// </summary>
		public GameObject									buttonNull00;
		public GameObject									buttonNull01;
		public MenuCommonButton								btnQuit;					/// 会話を閉じる
		public TextureMergeSystem							merge;						/// マージ表示をするための
		public UILabel										labelTelop;					/// 画面にどん！と出る
		public UILabel										chatUpdateNotice;			/// チャット更新通知
	}

	/// <summary>
	/// Layout and timing tunables in UI units and seconds. SideBlank* are horizontal margins and
	/// WindowBlank_* are vertical gaps between stacked balloons, both read by MoveNewestPosition.
	/// </summary>
	[Serializable]
	public class MenuTalkParam
	{
		/* 表示関係 */
		public float			SideBlankLeft					= 40f;
		public float			SideBlankRight					= 24f;
		public float			SideBlankSecret					= 65f;
		public float			SideBlankChatLeft				= 40f;
		public float			SideBlankChatRight				= 68f;
		public float			WindowBlank_Chat				= 30f;
		public float			WindowBlank_M					= 16f;
		public float			WindowBlank_L					= 24f;
		public float			WindowBlank_Secret				= 48;
		/// <summary>
		/// When the previous window has more text lines than this, the larger WindowBlank_L gap is
		/// used instead of WindowBlank_M.
		/// </summary>
		public int				MaxLine							= 3;
		/* 動き関係 */
		public float			fastFwdStartTime				= 0.5f;		//押しっぱなしで早送りが始まる時間[秒]
		public float			fastFwdInterval					= 0.15f;		//早送りのインターバル[秒]
		public float			secScrollNewest					= 0.2f;		//最新位置に合わせるのスクロール時間[秒]
		/// <summary>
		/// CalcNewestPosition and ScrollToNewestWindow_Immidiate put the dummy widget this far
		/// below the content. The extra space lets the newest balloon scroll clear of the bottom
		/// edge.
		/// </summary>
		public float			offsetPosNewest					= 200f;			/// 最新位置に合わせる時にずらす値
		/* あれば */
		public float			PlayerDirectHeightOffset		= -10f;		//プレイヤーの吹き出し補正
		/// <summary>
		/// SetTalkType(Secret) writes these two values onto m_fontTalk itself.
		/// </summary>
		public int				FontSizeSecret					= 34;
		public int				FontSpacingY					= 8;
	}

	/// <summary>
	/// One queued item gain. val may be negative; both the local add and the server report use its
	/// absolute value.
	/// </summary>
	public class ItemResult
	{
		public uint item_id;
		public int val;
	}

	[SerializeField]
	private MenuTalkObject		m_objects;
	[SerializeField]
	private MenuTalkParam		m_params;
	[SerializeField]
	private Collider[]			m_TouchCollider;
	[SerializeField]
	private UIFont				m_fontBody;
	[SerializeField]
	private UIFont				m_fontTalk;
	[SerializeField]
	private UIFont				m_fontTelop;
	[SerializeField]
	private MenuCommonTalkNPC	m_PrefabTalkNPC;
	[SerializeField]
	private MenuCommonButton	m_talk_button;
	[SerializeField]
	private GameObject			m_EndBtm;
	/// <summary>
	/// Only Update steps this runner, so coroutines started on it advance only while this component
	/// is enabled and its object is active.
	/// </summary>
	private Coroutiner			m_coroutiner						= new Coroutiner();
	private UIDraggablePanel	m_draggable_panel					= null;
	/// <summary>
	/// Size of the balloon content as last read from the draggable panel. MoveNewestPosition uses
	/// it to stack the next balloon, and the newest-scroll math uses it to find the bottom of the
	/// log.
	/// </summary>
	private Bounds				m_windws_bounds						= new Bounds();
	/// <summary>
	/// m_cur_talk_npc is the newest balloon and m_prev_talk_npc the one before it. Each creation
	/// path shifts the pair after placing its balloon.
	/// </summary>
	private MenuCommonTalkNPC	m_cur_talk_npc;
	private MenuCommonTalkNPC	m_prev_talk_npc;
	private MenuCommonTalkNPC	m_player_talk_npc;
	/// <summary>
	/// Indexes FIX_MSG_POS_Y_ARRAY for Front3D placement. Its default, BOTTOM (0), selects the
	/// array's only entry.
	/// </summary>
	private FIX_MSG_POS			m_fix_msg_pos;
	private BackGroundType		m_bg_type;
	private TexUICtx			m_bg_ctx;

	/// <summary>
	/// Every MenuTalk adds itself here in Awake and removes itself in OnDestroy. Instance searches
	/// this list, so a chat window and a story talk can exist at the same time.
	/// </summary>
	private static List<MenuTalk>	s_instance_list					= new List<MenuTalk>();

	public Coroutiner Coroutine
	{
		get { return m_coroutiner; }
	}
	
	/// <summary>
	/// True only for Line talks. These set PlayDataManager.IsRunningTalkEventFlg while they run,
	/// and TalkEnd and OnDestroy clear it.
	/// </summary>
	private bool IsRestrict
	{
		get { return (m_type == Type.Line); }
	}
	
	/* 関数＆変数 */
	public bool IsLoading
	{
		get { return m_state == State.Loading; }
	}

	public bool IsEmpty
	{
		get { return m_state == State.Empty; }
	}

	public bool IsReady
	{
		get { return m_state == State.Ready; }
	}

	public bool IsTalking
	{
		get { return m_state == State.Talking; }
	}

	public bool IsTalkEnd
	{
		get { return m_state == State.End; }
	}

	public bool IsFinishedFadeIn
	{
		get { return m_fade_state == FadeState.FinishedFadeIn; }
	}

	public bool IsFinishedFadeOut
	{
		get { return m_fade_state == FadeState.FinishedFadeOut; }
	}

	public bool IsForceStop
	{
		// The getter also reports true while MenuFade is playing, so setting false does not make
		// it read false during a fade. ExecuteTalk waits on this before moving to the next line.
		get { return m_is_force_stop || MenuFade.IsPlaying(); }
		set { m_is_force_stop = value; }
	}

	public Type TalkType
	{
		get { return m_type; }
	}

	public BackGroundType BGType
	{
		get { return m_bg_type; }
		set { m_bg_type = value; }
	}

	public bool IsAcceptQuest { get; private set; }

	/// <summary>
	/// Returns the first registered instance that is not a FriendChat, in Awake order, or null if
	/// there is none.
	/// </summary>
	public static MenuTalk Instance
	{
		get
		{
			MenuTalk instance = null;
			foreach (MenuTalk mt in s_instance_list)
			{
				if (mt.TalkType != Type.FriendChat)
				{
					instance = mt;
					break;
				}
			}
			return instance;
		}
	}

	public UILabel ChatUpdateNotice
	{
		get { return m_objects.chatUpdateNotice; }
	}

	public System.Action OnPreEnd { get; set; }
	public System.Action OnEnd { get; set; }
	public System.Action<GDSTalkText.TalkText> OnTalkBegin { get; set; }
	public System.Action<GDSTalkText.TalkText,int> OnPlayVoice { get; set; }
	public System.Action<GDSTalkText.TalkText,string> OnPlayCharaMotion { get; set; }

	/// <summary>
	/// Turning check mode on also shows the quit button. In check mode, phase updates, progress
	/// checks and the quest card are all skipped.
	/// </summary>
	public bool IsCheckMode
	{
		get { return m_check_mode; }
		set 
		{
			m_check_mode = value;
			m_objects.btnQuit.gameObject.SetActive(value);
		}
	}

	public Mode TalkMode
	{
		get { return m_talk_mode; }
		set { m_talk_mode = value; }
	}

	/// <summary>
	/// Princess mode reads the princess talk table for NPC data as well; every other mode uses the
	/// NPC table.
	/// </summary>
	public GameDataManager.DataType NPCTalkType
	{
		get
		{
			switch (m_talk_mode)
			{
				case Mode.Princess:
					return GameDataManager.DataType.PrincessTalkText;
				case Mode.NPC:
					return GameDataManager.DataType.NPCTalk;
				default:
					return GameDataManager.DataType.NPCTalk;
			}
		}
	}

	public GameDataManager.DataType TalkTextType
	{
		get
		{
			switch (m_talk_mode)
			{
				case Mode.Princess:
					return GameDataManager.DataType.PrincessTalkText;
				case Mode.NPC:
					return GameDataManager.DataType.TalkText;
				default:
					return GameDataManager.DataType.TalkText;
			}
		}
	}

	/// <summary>
	/// Both properties look the data up again on every access, so they follow any later change to
	/// TalkMode.
	/// </summary>
	public GDSNPCTalk NPCTalk
	{
		get	{ return GameDataManager.GetGameData<GDSNPCTalk>(NPCTalkType); }
	}

	public GDSTalkText TalkText
	{
		get { return GameDataManager.GetGameData<GDSTalkText>(TalkTextType); }
	}

	public bool IsVisibleBoost
	{
		get { return m_is_visible_boost; }
		set { m_is_visible_boost = value; }
	}

	/* バトルデータ */
	private static List<ItemResult>	m_item_result_list	= new List<ItemResult>();
	private static List<uint>		m_learn_rune_list	=	new List<uint>();
	/// <summary>
	/// Copies of the 8 skill and 8 ability slots. ExecuteTalk takes them only while they are null,
	/// so the first talk after a reset fixes the "before" state.
	/// </summary>
	private static INVENTORY_HANDLE[]	m_before_skill_list		=	null;
	private static INVENTORY_HANDLE[]	m_before_ability_list	=	null;
	private static List<uint>		m_send_letter_list	=	new List<uint>();

	// カートボタンなどの主人公の吹き出しをスキップ用
	public static bool IsEnableMainStatus { get; set; }
	
	/// <summary>
	/// Drops every queued request without sending it, including the condition flags.
	/// </summary>
	public static void ClearRequest()
	{
		m_item_result_list.Clear();
		m_learn_rune_list.Clear();
		m_before_skill_list = null;
		m_before_ability_list = null;
		m_send_letter_list.Clear();

		m_condition_store.Clear();
	}
	
	/// <summary>
	/// The order of steps matters. The quest requests run first, then runes, items, letters and
	/// condition flags.
	/// </summary>
	public IEnumerator Request(System.Action _on_end = null)
	{
		// RequestQuest sends all pending quest requests and clears them before any rune is
		// learned.
		yield return StartCoroutine(RequestQuest(null));

		foreach (uint item_id in m_learn_rune_list)
		{
			yield return StartCoroutine(LearnRune(item_id, null));
		}

		// This runs after every queued rune has been sent. The next talk therefore starts with an
		// empty rune list and takes a fresh equipment snapshot.
		ResetRuneParam();

		yield return StartCoroutine(RequestGetItem(null));

		yield return StartCoroutine(RequestSendLetter(null));

		yield return StartCoroutine(RequestUpdateConditionStore(null));
		
		if (_on_end != null)
			_on_end();
	}
	
	/**
		@brief 	クエストの情報を更新
	*/
	public IEnumerator RequestQuest(System.Action _on_end)
	{
		// Pending quest requests go out one at a time. Each QuestUtil callback sets res and
		// is_end, and the loop below polls is_end every frame before it moves to the next request.
		foreach (var req in PlayDataManager.QuestStatus.RequestList)
		{
			/* 通信完了したリクエストを削除しながら通信 */
			bool res = true;
			bool is_end = false;
			uint quest_id = req.quest.id;

			/* クエスト受注（ゲーム中） */
			if (req.type == GDDQuestStatus.RequestInfo.Type.Receive)
			{
				m_coroutiner.Start(QuestUtil.RequestAccept(req.quest.id,delegate(bool x)
					{
						res = x;
						is_end = true;
					}));
			}
			/* クエスト状態更新 */
			else if (req.type == GDDQuestStatus.RequestInfo.Type.Update)
			{
				// Update and Retire both call RequestUpdate; the last argument is false for a
				// normal update and true for a retire.
				m_coroutiner.Start(QuestUtil.RequestUpdate(req.quest.id,delegate(bool x)
					{
						res = x;
						is_end = true;
					},false));
			}
			/* クエスト破棄 */
			else if (req.type == GDDQuestStatus.RequestInfo.Type.Retire)
			{
				m_coroutiner.Start(QuestUtil.RequestUpdate(req.quest.id,delegate(bool x)
					{
						res = x;
						is_end = true;
					},true));
			}
			/* クエストクリア */
			else if (req.type == GDDQuestStatus.RequestInfo.Type.Complete)
			{
				m_coroutiner.Start(QuestUtil.RequestComplete(req.quest.id,delegate(bool x)
					{
						res = x;
						is_end = true;
					}));
			}
			
			/* 通信完了まで待つ */
			while (!is_end) yield return null;
			
			/* 通信失敗したらタイトルへ */
			if (!res)
			{
				// On failure, this waits for the return-to-title coroutine as a child and then
				// goes on with the loop.
				yield return m_coroutiner.StartChild(MenuGameDataUtil.ReturnToTitle());
			}
		}

		//必要な物をリクエストで送りのでクリアする
		PlayDataManager.QuestStatus.ClearRequest();

		if (_on_end != null)
			_on_end();
	}

	/// <summary>
	/// Sends one network task per queued item, each registered and awaited in queue order, so N
	/// items cost at least N waits.
	/// </summary>
	public IEnumerator RequestGetItem(System.Action _on_end)
	{
		bool result = true;

		foreach (ItemResult item in m_item_result_list)
		{
			ActionTask task = new ActionTask();

			GDSItemConfig.BaseInfo item_base = GameDataManager.ItemConfig.SearchAll(item.item_id);

			// The item is already in the local inventory (AddItemResult), so the reply is only
			// checked.
			if (item_base != null)
			{
				ItemStoredAction.RequestParam_get_condition_item req = new ItemStoredAction.RequestParam_get_condition_item();
				req.item_inf.item_cd = item.item_id.ToString();
				// The count is always sent as a positive number; for example, val -3 sends num 3.
				req.item_inf.num = Mathf.Abs(item.val);

				task.Add(ActionApi.ItemStored_get_condition_item(req), delegate(ActionResult result_, System.Object obj)
						{
							ItemStoredAction.ResponseParam_get_condition_item res = ActionApi.ItemStored_get_condition_itemResponse(result_);

							if (!res.is_ok)
							{
								result = false;
							}
						}
				);
			}

			// The task is registered even when the item is not in the master and nothing was
			// added, so each entry still costs one wait.
			int req_hndl = NetTask.Regist(task, null);

			// NetTask is polled once per frame, and the handle is unregistered only after it
			// reports done.
			while (!NetTask.IsDone(req_hndl))
			{
				yield return null;
			}

			NetTask.Unregist(req_hndl);
		}

		if (_on_end != null)
			_on_end();
	}

	/// <summary>
	/// Unlike RequestGetItem, this batches every reserved letter into a single ActionTask, so all
	/// of them go out in one registration. An empty list still registers and awaits an empty task.
	/// </summary>
	public IEnumerator RequestSendLetter(System.Action _on_end)
	{
		bool result = true;
		ActionTask task = new ActionTask();

		foreach (UInt32 event_id in m_send_letter_list)
		{
			Debug.Log("Send Letter ID:" + event_id);

			UniqueCodeStoredAction.RequestParam_issue req = new UniqueCodeStoredAction.RequestParam_issue();

			// The event id is sent as its decimal string.
			req.event_id = event_id.ToString();

			task.Add(ActionApi.UniqueCodeStored_issue(req),
				delegate(ActionResult _result, object obj)
				{
					UniqueCodeStoredAction.ResponseParam_issue res = ActionApi.UniqueCodeStored_issueResponse(_result);
					if (!res.is_ok)
					{
						result = false;
					}
				}
			);
		}

		int req_hndl = NetTask.Regist(task, null);

		while (!NetTask.IsDone(req_hndl))
		{
			yield return null;
		}

		NetTask.Unregist(req_hndl);

		if (_on_end != null)
			_on_end();
	}

	/// <summary>
	/// Duplicates are kept, and Request sends one learn request per entry.
	/// </summary>
	public static void AddLearnRune(uint _item_id)
	{
		m_learn_rune_list.Add(_item_id);
	}

	private static void ResetRuneParam()
	{
		m_learn_rune_list.Clear();
		m_before_skill_list = null;
		m_before_ability_list = null;
	}

	/// <summary>
	/// Wraps the rune-learn send, waits for its callback, shows a retry message on failure, and
	/// then passes the result to _dlg if one is given.
	/// </summary>
	private IEnumerator LearnRune(uint item_id, System.Action<bool> _dlg)
	{
		bool result = false;
		bool is_wait = true;

		StartCoroutine(MenuGameDataUtil.SendRunLearnRune(item_id, delegate(bool b)
			{
				result = b;
				is_wait = false;
			}
		));

		while (is_wait) yield return null;

		if (!result)
		{
			NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
		}

		if (_dlg != null) _dlg(result);
	}
	
	/* 内部クラス */
	private class CommandTagInfo
	{
		/// <summary>
		/// tag is the literal marker searched for in a line's raw text; TagFunc adjusts that line's
		/// TalkInfo when the marker is found.
		/// </summary>
		public string tag;
		
		public CommandTagInfo(string _tag_name, System.Action<TalkInfo> _tag_func)
		{
			tag = _tag_name;
			TagFunc = _tag_func;
		}

		public System.Action<TalkInfo> TagFunc { get; set; }
	}
	
	/// <summary>
	/// A speaker: its character config plus one merged portrait texture per face, filled by
	/// LoadCharaIcon.
	/// </summary>
	public class Talker
	{
		public GDSCharaConfig.CharaBase chara_base;
		/// <summary>
		/// Keyed by the face enum cast to uint.
		/// </summary>
		private Dictionary<uint, TexMergeCtx> m_ctx_list = new Dictionary<uint, TexMergeCtx>();
		
		public Talker()
		{
		}

		public string GetName()
		{
			if (chara_base == null) return null;

			return chara_base.GetName();
		}

		public TexMergeCtx GetCtx(GDSCharaConfig.CHARA_FACE _face)
		{
			uint key = (uint)_face;
		
			if (m_ctx_list.ContainsKey(key))
			{
				return m_ctx_list[key];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// A null context is ignored, and the first context stored for a face is kept; later ones
		/// for the same face are dropped.
		/// </summary>
		public void SetCtx(TexMergeCtx _ctx, GDSCharaConfig.CHARA_FACE _face)
		{
			if (_ctx == null) return;

			uint key = (uint)_face;

			if (!m_ctx_list.ContainsKey(key))
			{
				m_ctx_list.Add(key, _ctx);
			}
		}
	}

	/// <summary>
	/// Display settings for one line, built by CreateTalkInfo from the talk text, the speaker and
	/// any command tags.
	/// </summary>
	public class TalkInfo
	{
		public string text;
		public UIFont font;
		public GDSCharaConfig.CHARA_FACE face;
		public Talker talker;
		public TalkPosition talk_pos;
		public MenuCommonTalkWindow.WindowType win_type;
		public bool is_centering_text;
		/// <summary>
		/// True by default; the &lt;W02&gt; tag turns typing animation off.
		/// </summary>
		public bool is_enable_text_anim = true;

		public TalkInfo()
		{
		}

		/// <summary>
		/// Maps the position to the balloon's arrow side: Left gives Left, Right or NoIconRight
		/// gives Right, and any other value gives Unknown.
		/// </summary>
		public MenuCommonTalkWindow.Direct TalkDirect
		{
			get
			{
				if (talk_pos == TalkPosition.Left) return MenuCommonTalkWindow.Direct.Left;
				if (talk_pos == TalkPosition.NoIconRight || talk_pos == TalkPosition.Right) return MenuCommonTalkWindow.Direct.Right;
				return MenuCommonTalkWindow.Direct.Unknown;
			}
		}
	}

	/// <summary>
	/// A quest talk queued by ReserveQuestTalk. LoadNextQuestTalk consumes these first-in first-out
	/// when the current text runs out.
	/// </summary>
	private class ReserveQuestTalkInfo
	{
		public uint quest_id;
		public uint talk_id;

		public ReserveQuestTalkInfo(uint _quest_id, uint _talk_id)
		{
			quest_id = _quest_id;
			talk_id = _talk_id;
		}
	}
	
	/// <summary>
	/// Normal flow is Empty, then Loading, then Ready from a load coroutine, then Talking in
	/// ExecuteTalk, then End in TalkEnd. A failed load goes back to Empty.
	/// </summary>
	public enum State
	{
		Empty = 0,
		Loading,
		Ready,
		Talking,
		End,
	}
	
	public enum QuestWindowReply
	{
		Undecided = 0,
		Yes,
		No,
	}
	
	private enum FadeState
	{
		None,		
		FadeIn,
		FinishedFadeIn,
		FadeOut,
		FinishedFadeOut,
	}
	
	public enum Type
	{
		Line = 0,
		Front3D,
		FriendChat,
		Secret,
	}

	public enum BackGroundType
	{
		Default = 0,
		HalfBlack,
		None = 99,
	}

	public enum TalkPosition
	{
		None = 0,
		Left,
		Center,
		Right,
		NoIconRight,		// 主人公専用の右
		Telop,				// 画面の真ん中にどーんと表示
		Secret,
	}

	/// <summary>
	/// UpdateTouchState recomputes this from the touch flags on every Update and on each reset
	/// call; IsSkip is true in Touch or Skip_Next.
	/// </summary>
	private enum InputState
	{
		Free = 0,
		Touch,			// タッチしたが解除してないとき
		Skip_Wait,		// スキップ中でWaitに入っているとき
		Skip_Next,		// スキップ中で次に進んでいるとき
		Scroll,			// スクロールをつかんでいるとき
	}

	public enum Mode
	{ 
		NPC = 0,
		Princess,
	}

	/// <summary>
	/// One pending condition-store write: phase selects the field, and phase_no is the value
	/// written to it.
	/// </summary>
	public struct CondStore
	{
		public uint phase;
		public byte phase_no;
	}

	private static List<CondStore>	m_condition_store		=	new List<CondStore>();

	/// <summary>
	/// Sends all reserved condition writes as one batched task and waits for it. After that, it
	/// applies each write to the local GenericPhaseStatus, adding the phase key when it is not
	/// present yet.
	/// </summary>
	public IEnumerator RequestUpdateConditionStore(System.Action _on_end)
	{
		ActionTask task = new ActionTask();

		foreach (CondStore cond_param in m_condition_store)
		{
			CommonAction.RequestParam_common_update_field req = new CommonAction.RequestParam_common_update_field();
			req.datas				= new CommonAction.RequestParam_common_update_field.Datas[1];
			req.datas[0]			= new CommonAction.RequestParam_common_update_field.Datas();
			// For example, phase 12 writes the field "condition_store.12.phase".
			req.datas[0].update_field = "condition_store."+cond_param.phase.ToString()+".phase";
			req.datas[0].value		= (int)cond_param.phase_no;

			// No callback is attached, so the reply is not inspected here, and the local update
			// below runs either way.
			task.Add(ActionApi.CommonAction_common_update_field(req),null,null);
		}

		int req_hndl = NetTask.Regist(task, null);

		while (!NetTask.IsDone(req_hndl))
		{
			yield return null;
		}

		NetTask.Unregist(req_hndl);

		// Writes are applied in reservation order, so when the same phase is reserved twice, the
		// later value ends up stored locally.
		foreach (CondStore cond_param in m_condition_store)
		{
			if (PlayDataManager.GenericPhaseStatus.IsContainKey(cond_param.phase))
			{
				PlayDataManager.GenericPhaseStatus.UpdatePhase(cond_param.phase, cond_param.phase_no);
			}
			else
			{
				PlayDataManager.GenericPhaseStatus.AddPhaseKey(cond_param.phase, cond_param.phase_no);
			}
		}

		if (_on_end != null)
		{
			_on_end();
		}
	}

	/// <summary>
	/// Only queues the write; it reaches the server and local data when Request runs
	/// RequestUpdateConditionStore.
	/// </summary>
	public void ReserveUpdateConditionStore(uint _phase, byte _phase_no)
	{
		m_condition_store.Add(new CondStore()	{	 phase = _phase, phase_no = _phase_no	});
	}

	/* 定数 */
	private static readonly int SE_CREATE_WINDOW		= 20110;
	private static readonly int SE_VIEW_TEXT			= 20120;
	/// <summary>
	/// ExecuteTalk and Chat_AddWord play this every time a balloon appears.
	/// </summary>
	private static readonly int SE_WIN_CREATE			= 20051;		/// 吹き出しが出るSE
	/// <summary>
	/// WaitTouch shifts the next icon left by 50 for right-pointing windows and by 20 for all
	/// others.
	/// </summary>
	private static readonly float OFS_TOUCH_ION_NORMAL	= -20f;
	private static readonly float OFS_TOUCH_ION_PLAYER	= -50f;
	private static readonly string RES_QUEST_CARD_VIEWER = "QuestCardUIRoot";
	private static readonly string RES_NEXT_ICON		= "NextIcon";
	public enum FIX_MSG_POS
	{
		BOTTOM = 0,
	}
	/// 固定会話欄の高さ
	private static readonly float[]		FIX_MSG_POS_Y_ARRAY			=
	{
		-700f,
	};

	/// ログの限界値
	private static readonly int			LOG_MAX			= 100;
	
	/// <summary>
	/// Raised at most once per peak by CheckChatUpdate. Chat_Build rearms it when the drag spring
	/// finishes, and that handler also calls OnDragFinished.
	/// </summary>
	public System.Action OnPeakOver;
	public System.Action OnDragFinished;
	/// <summary>
	/// CheckChatUpdate compares the panel position against these two lines to detect a scroll past
	/// the top or bottom of the loaded chat.
	/// </summary>
	private static readonly float		CHAT_UPDATE_LINE1	= 113f;		/// 下限ラインで過去情報検索
	private static readonly float		CHAT_UPDATE_LINE2	= -750f;	/// 上限ラインで未来情報検索
	private static readonly float		CHAT_OfS_Y			= 140f;		/// 会話欄とスクロール欄の差
	/// <summary>
	/// Stays true after a peak fires, so OnPeakOver is not repeated until the spring-finished
	/// handler clears it.
	/// </summary>
	private bool						m_chat_update_peak_is_over = false;

	/// <summary>
	/// Quest talks waiting to play after the current text, in reservation order.
	/// </summary>
	private System.Collections.Generic.List<ReserveQuestTalkInfo> m_qst_rsv_list = new System.Collections.Generic.List<ReserveQuestTalkInfo>();

	/* グローバル変数 */
	private Dictionary<GDSTalkText.TALKER_TYPE, Talker>				m_talker_list				= new Dictionary<GDSTalkText.TALKER_TYPE, Talker>();					/// 会話する主人公
	
	/// <summary>
	/// Every balloon in creation order, including preloaded hidden ones. AddTalkNpc caps the
	/// length, the preloaded path indexes into it, and the visibility and alpha passes walk it.
	/// </summary>
	private List<MenuCommonTalkNPC> m_balloon_list = new List<MenuCommonTalkNPC>();							/// ログ用の吹き出しリスト
	private State					m_state						= State.Empty;							/// 状態
	private InputState				m_input_state				= InputState.Free;						/// ぐりぐり用入力状態
	private FadeState				m_fade_state				= FadeState.None;						/// フェードの状態
	private Type					m_type						= Type.Line;							/// 会話タイプ
	/// <summary>
	/// ExecuteTalk captures the save-on-sleep setting here before turning it off, and OnDestroy
	/// restores it.
	/// </summary>
	private bool					m_pre_enable_save			= false;								/// このスクリプトの前に処理されたスクリプトがスリープ発動時に
	/// <summary>
	/// Ensures the event and layer push in OnEnable happens once per instance; OnDestroy pops it.
	/// </summary>
	private bool					m_menu_mng_pushed			= false;
	private bool					m_is_speaking				= false;								/// 今しゃべっているか
	private GDSQuestConfig.QuestBase m_cur_quest				= null;									/// 現在のクエストコンフィグ
	private uint					m_talk_id					= 0;									/// 現在のトークID
	private QuestCardUIRoot.ButtonType	m_qst_card_reply		= QuestCardUIRoot.ButtonType.None;		/// クエストカードの返答
	private bool					m_check_mode				= false;								/// ストーリーチェックモードか
	/// <summary>
	/// m_idx is the current line index and m_sel the branch selector. GetNextTalkText advances
	/// both, Jump rewrites them, and LoadNextQuestTalk resets them to 0.
	/// </summary>
	private uint					m_idx						= 0;									/// 会話テキストのインデックス
	private uint					m_sel						= 0;									/// 選択肢連携用
	private CommandTagInfo[]		m_cmd_tag_array;													/// タグ用
	
	private Shader					m_use_icon_shader;													/// アイコン用のシェーダー
	private Shader					m_old_icon_shader;													/// アイコン用のシェーダー（退避用）
	/// <summary>
	/// Fast-forward spacing in seconds; ResetFastFwdItvl reloads it from m_params for each line.
	/// </summary>
	private float					m_fast_fwd_interval			= 0f;									/// 早送りのインターバル時間
	private bool					m_is_touch_next				= false;								/// タッチされたか
	private bool					m_is_pressing				= false;								/// ずっと押さえているか
	private bool					m_is_scrolling				= false;								/// スクロールしたか
	private float					m_touching_sec				= 0f;									/// 押さえている時間[秒]
	private bool					m_is_force_stop				= false;								/// スキップなどを行うか
	private MenuTalk.Mode			m_talk_mode					= MenuTalk.Mode.NPC;					/// 会話モードの切り替え
	private bool					m_is_visible_boost			= false;								/// バトル出撃表示 or 非表示  
	private TexMergeCtx				m_chat_icn_ctx_mine			= null;								/// チャットアイコン（自分）
	private TexMergeCtx				m_chat_icn_ctx_friend		= null;								/// チャットアイコン（相手）
	private MenuFriend.FriendInfoSet m_chat_friend_data			= new MenuFriend.FriendInfoSet();		/// チャット相手の情報

	private MenuBug						m_menu_bug							= null;
	private MenuBug.IconInfo			m_menu_bug_settings;

	/// <summary>
	/// Records whether the menu-bug icon info was pushed, so OnDisable pops it only once for each
	/// push.
	/// </summary>
	private bool						m_on_enabled	= false;

	/// <summary>
	/// The status menu's state when this menu was created; OnDestroy restores it.
	/// </summary>
	private bool						m_is_enable_status_menu				= true;
	/// <summary>
	/// Parallel lists filled by __PreLoadTalkWindow, one entry per line in playback order, which
	/// ExecuteTalk(true) reads by talkTxtIdx.
	/// </summary>
	private List<TalkInfo>				m_talkInfoList						= new List<TalkInfo>();
	private List<GDSTalkText.TalkText>	m_talkTextList						= new List<GDSTalkText.TalkText>();

	// メニューの状態をスクリプトないし退避して制御するよう 
	private MenuStateCtrl.MenuState m_save_field_menu_sub_mask;
	/// <summary>
	/// Both masks are captured in Awake before OnEnable hides those menus. OnDisable unhides a menu
	/// only if it was not already hidden at capture time.
	/// </summary>
	private MenuStateCtrl.MenuState m_save_field_camp_mask;
	
	/// <summary>
	/// ExecuteTalk saves the UI-control and command-call states here, and TalkEnd restores them.
	/// </summary>
	private bool old_ui_ctrl;
	private bool old_enable_cmd;
	
	/// <summary>
	/// Deactivates the object at the end of setup. A type set with SetTalkType before activation is
	/// therefore already in effect when OnEnable and Start read m_type.
	/// </summary>
	private void Awake()
	{
		s_instance_list.Add(this);
		m_save_field_menu_sub_mask	= MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.FieldMenuSub);
		m_save_field_camp_mask		= MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.FieldCamp);
		gameObject.SetActive(false);

		// The status menu state is recorded first, then the menu is disabled unless
		// IsEnableMainStatus was set. The flag is reset right away, so it applies to one creation
		// only.
		m_is_enable_status_menu = MenuMainStatus.IsEnableMenu();

		if (IsEnableMainStatus == false)
		{
			MenuMainStatus.DisableMenu();
		}

		IsEnableMainStatus = false;

		//エラー防止
		m_fnc_table.Add(MenuEventManager.EventType.OPEN_BAG_MENU, new EventFunc(OpenBagMenu));
		m_fnc_table.Add(MenuEventManager.EventType.CLOSE_BAG_MENU, new EventFunc(CloseBagMenu));
		m_fnc_table.Add(MenuEventManager.EventType.BEGIN_BUTTON_INTR, new EventFunc(BeginButtonInterrupt));
		m_fnc_table.Add(MenuEventManager.EventType.END_BUTTON_INTR, new EventFunc(EndButtonInterrupt));
	}

	private void Start()
	{
		// Icons are merged through the soft-clip shader so they are clipped with the scrolling
		// panel. The previous shader is saved here, and OnDisable puts it back.
		m_use_icon_shader = ShaderBank.Find("Unlit/Transparent Colored (SoftClip)");
		m_old_icon_shader = m_objects.merge.GetUIAtlasShader();
		m_objects.merge.SetUIAtlasShader(m_use_icon_shader);
		
		if (m_objects.panelMsg)
			m_draggable_panel = m_objects.panelMsg.GetComponent<UIDraggablePanel>();

		CreateCommandTag();

		// PushPreset is matched by PopPreset in OnDestroy.
		MenuBoost.PushPreset();
		MenuBoost.SetVisible(m_is_visible_boost, false);

		// Secret talks switch the notice banner off, and OnDestroy restores its last state; other
		// types push a base text that OnDestroy pops.
		if (m_type == Type.Secret)
		{
			NoticeBanner.SwitchActive(false, true, false);
		}
		else if (m_type == Type.FriendChat)
		{
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.DICPLETE);
		}
		else
		{
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.TALK);
		}
	}

	/// <summary>
	/// Front3D and a missing background do nothing. Default loads the talk atlas, HalfBlack
	/// switches the sprite, and None hides the background; each case waits until is_load_end is
	/// set.
	/// </summary>
	private IEnumerator LoadBG()
	{
		if (m_objects.backGround == null)
		{
			yield break;
		}

		if (m_type == Type.Front3D)
		{
			yield break;
		}

		bool is_load_end = false;

		switch (m_bg_type)
		{
			case BackGroundType.Default:
				m_coroutiner.Start(LoadBG_Atlas("Menu/Image/Talk/AtlasImage_TalkBG.prefab", "talk_bg", () => { is_load_end = true; }));
				break;

			case BackGroundType.HalfBlack:
				m_objects.backGround.spriteName = "place_bg";
				is_load_end = true;
				break;

			case BackGroundType.None:
				m_objects.backGround.gameObject.SetActive(false);
				is_load_end = true;
				break;

			default:
				yield break;
		}

		while(!is_load_end)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Loads the atlas prefab, releases the loader handle as soon as the asset is fetched, and
	/// assigns the sprite only if a UIAtlas was found. _on_end is called in every case, so LoadBG
	/// never waits forever on a failed load.
	/// </summary>
	private IEnumerator LoadBG_Atlas(string _path, string _sprite_name, System.Action _on_end)
	{
		if (!string.IsNullOrEmpty(_path))
		{
			int hdl = AssetLoader.LoadRequest(_path, null);
			while (!AssetLoader.IsDone(hdl))
			{
				yield return null;
			}

			GameObject obj_atlas = AssetLoader.GetAsset<GameObject>(hdl);
			AssetLoader.Delete(hdl);

			if (obj_atlas != null)
			{
				UIAtlas atlas = obj_atlas.GetComponent<UIAtlas>();
				if (atlas != null)
				{
					m_objects.backGround.atlas = atlas;
					m_objects.backGround.spriteName = _sprite_name;
				}
			}
		}

		if (_on_end != null)
			_on_end();
	}

	/// <summary>
	/// The texture context is kept in m_bg_ctx so RemoveResource can release it later.
	/// </summary>
	private IEnumerator LoadBG_Texture(string _path, System.Action _on_end)
	{
		m_bg_ctx = TextureUIHelper.LoadRequestTexture(_path);
		if (m_bg_ctx != null)
		{
			while (m_bg_ctx.status == TextureUISystem.Status.Loading)
			{
				yield return null;
			}
			TextureUIHelper.CreateRequestNGUIObject(m_bg_ctx, m_objects.backGround.gameObject, null, false);
		}

		if (_on_end != null)
			_on_end();
	}
	
	/// <summary>
	/// Builds the three command tags and registers each with an empty replacement string in
	/// UILabelReplaceTag.
	/// </summary>
	private void CreateCommandTag()
	{
		m_cmd_tag_array = new CommandTagInfo[]
		{
			new CommandTagInfo("<W01>", (TalkInfo x) => 
			{
				// <W01> shows a shout window in the telop font.
				x.win_type = MenuCommonTalkWindow.WindowType.Shout;
				x.font = m_fontTelop;
			}),
			
			new CommandTagInfo("<W02>", (TalkInfo x) => 
			{
				// <W02> shows centered stage directions without typing animation; CreateTalkWindow
				// gives this window type no portrait.
				x.win_type = MenuCommonTalkWindow.WindowType.StageDirections;
				x.is_centering_text = true;
				x.talk_pos = TalkPosition.Center;
				x.is_enable_text_anim = false;
			}),

			new CommandTagInfo("<W03>", (TalkInfo x) => 
			{
				// <W03> routes the line to FlowTelop instead of a balloon. The array is applied in
				// order, so with both <W02> and <W03>, Telop wins the position.
				x.talk_pos = TalkPosition.Telop;
			}),
		};
		
		foreach (CommandTagInfo item in m_cmd_tag_array)
			UILabelReplaceTag.AddReplaceS(item.tag, string.Empty);
	}

	/// <summary>
	/// Releases the loaded background texture and detaches the atlas and material from the
	/// background sprite.
	/// </summary>
	private void RemoveResource()
	{
		if(m_bg_ctx != null)
		{
			TextureUIHelper.UnloadRequestTexture(m_bg_ctx);
			m_bg_ctx = null;	
		} 
		if(m_objects.backGround != null)
		{
			m_objects.backGround.atlas = null;
			m_objects.backGround.material = null;
		}
	}
	
	private void Update()
	{
		// The touch state is refreshed before m_coroutiner steps, so coroutines stepping this
		// frame see the current IsSkip.
		UpdateTouchState();

		if (m_type == Type.Line || m_type == Type.FriendChat || m_type == Type.Secret)
		{
			UpdateTalkWinActive();
		}

		if (m_type == Type.Secret)
		{
			UpdateTalkWinAlpha();
		}
		
		//会話欄事前取得
	
		if (m_type == Type.FriendChat)
		{
			CheckChatUpdate();
		}
		
		if (m_coroutiner != null)
		{
			m_coroutiner.MoveNext();
		} 
	}

	private void UpdateTalkWinActive()
	{
		// The first and last balloons stay active. Each one between them is active only within
		// 1000 units of the clip center; for example, with view_y -2000, a balloon at -3100 is
		// 1100 away and is turned off.
		float view_y = m_objects.panelMsg.clipRange.y;

		int num = m_balloon_list.Count - 1;
		if (num >= 0)
		{
			for (int i = 1; i < num; ++i)
			{
				m_balloon_list[i].gameObject.SetActive(Mathf.Abs(m_balloon_list[i].transform.localPosition.y - view_y) < 1000f);
			}

			m_balloon_list[0].gameObject.SetActive(true);
			m_balloon_list[num].gameObject.SetActive(true);
		}
	}

	private void UpdateTalkWinAlpha()
	{
		float view_y = m_objects.panelMsg.clipRange.y;

		float diff_border = 0f;
		// Balloons above the view center fade linearly over 0.8 of the clip height, and those at
		// or below it stay opaque. For example, with a clip height of 1000 the range is 800, so a
		// balloon 400 above has alpha 0.5 and one 800 above has alpha 0.
		float diff_range = 0.8f * m_objects.panelMsg.clipRange.w;

		int num = m_balloon_list.Count;
		for (int i = 0; i < num; ++i)
		{
			MenuCommonTalkNPC talk_npc = m_balloon_list[i];
			if (talk_npc == null || !talk_npc.gameObject.activeInHierarchy) continue;
			float diff = talk_npc.transform.localPosition.y - view_y;
			if (diff > diff_border)
			{
				float alpha = (1.0f - (diff - diff_border) / diff_range);
				Common.UI.SetColorChildren(talk_npc.gameObject, new Color(1.0f, 1.0f, 1.0f, alpha));
			}
			else
			{
				Common.UI.SetColorChildren(talk_npc.gameObject, new Color(1.0f, 1.0f, 1.0f, 1.0f));
			}
		}
	}

	private void CheckChatUpdate()
	{
		// Once a peak has fired, the check is skipped until the drag spring finishes.
		if (m_chat_update_peak_is_over) return;

		bool is_peak = false;

		// When the content is shorter than the clip, the raw panel offset is compared with 113.
		// Otherwise the bottom of the content plus the offset is compared with -750; for example,
		// bounds min -2000 with panel y 1300 gives -700, which counts as a peak.
		if (m_windws_bounds.size.y < m_objects.panelMsg.clipRange.w)
		{
			//　表示中の会話欄に補充しきれない
			is_peak = m_objects.panelMsg.transform.localPosition.y > CHAT_UPDATE_LINE1;
		}
		else
		{
			//　表示中の会話欄に埋まっている
			is_peak = (m_windws_bounds.min.y + m_objects.panelMsg.transform.localPosition.y) > CHAT_UPDATE_LINE2;
		}

		if (is_peak)
		{
			if (OnPeakOver != null)
			{
				OnPeakOver();
			}

			m_chat_update_peak_is_over = true;
		}
	}

	private void LateUpdate()
	{
		//BoxColliderの位置情報が遅れて更新される不具合への対処
		if (m_objects.panelMsg && m_objects.dragCollider)
		{
			// Keeps the drag collider centered on the screen while the panel moves. For example,
			// with a half screen of 320x568 and panel y 200, the center becomes (320, -768).
			Vector3 pos = m_objects.panelMsg.transform.localPosition;
			Vector3 screen_half = new Vector3(Common.UI.ScreenHalf.x, -(Common.UI.ScreenHalf.y + pos.y), 0f);

			m_objects.dragCollider.center = screen_half;
		}
	}
	
	private void OnEnable()
	{
		// Chat windows skip all of this, and OnDestroy also skips the matching pops for them.
		if(m_type != Type.FriendChat)
		{
			// Uses Unity's object truth test, so a destroyed MenuBug is looked up again. The icon
			// settings route its quit action to OnQuitButtonClick on this object.
			if (m_menu_bug == false)
			{
				m_menu_bug = (MenuBug)FindObjectOfType(typeof(MenuBug));
				m_menu_bug_settings = new MenuBug.IconInfo(MenuBug.EnableMenu.Bag | MenuBug.EnableMenu.MyChara | MenuBug.EnableMenu.Purpose | MenuBug.EnableMenu.Make | MenuBug.EnableMenu.MyHome, MenuBug.EnableMenu.None, MenuBug.DepthLevel.Talk, new Vector3(0f, -93f, 0f), gameObject, "OnQuitButtonClick");
			}

			if(m_menu_bug != false && m_on_enabled == false)
			{
				m_menu_bug.PushIconInfo();
				m_menu_bug.SetIconInfo(ref m_menu_bug_settings);

				m_on_enabled = true;
			}

			MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.FieldMenuSub);
			MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.FieldCamp);

			// OnEnable can run many times, but the event info and Talk scene are pushed only the
			// first time.
			if(m_menu_mng_pushed == false)
			{
				m_menu_mng_pushed = true;

				MenuEventManager.PushInfo(this);
				MenuLayerManager.PushScene(MenuLayerManager.SceneType.Talk);
			}
			MenuLayerManager.SetTagInHierarchy(gameObject);
		}
		m_objects.merge.SetUIAtlasShader(m_use_icon_shader);
	}
	
	private void OnDisable()
	{
		// Only a menu that was visible when Awake ran is unhidden.
		if (m_save_field_menu_sub_mask != MenuStateCtrl.MenuState.Hide)
		{
			MenuStateCtrl.ResetMenuStateHide(MenuStateCtrl.MenuMask.FieldMenuSub);
		}
		if (m_save_field_camp_mask != MenuStateCtrl.MenuState.Hide)
		{
			MenuStateCtrl.ResetMenuStateHide(MenuStateCtrl.MenuMask.FieldCamp);
		}

		if(m_menu_bug && m_on_enabled == true)
		{
			m_menu_bug.PopIconInfo();
			m_on_enabled = false;
		}

		m_objects.merge.SetUIAtlasShader(m_old_icon_shader);
	}
	
	/// <summary>
	/// Undoes what Awake, Start and OnEnable set up. Talk text data is cleared unless all talk text
	/// is loaded, and the status menu and sleep-save setting go back to their saved values.
	/// </summary>
	private void OnDestroy()
	{
		s_instance_list.Remove(this);
		if (m_type != Type.FriendChat)
		{
			MenuLayerManager.PopScene();
			MenuEventManager.PopInfo();

			if (!TalkText.IsLoadTalkAll)
			{
				GameDataManager.ClearGameData(TalkTextType);
			}
		}

		if (m_is_enable_status_menu)
			MenuMainStatus.EnableMenu();
		else
			MenuMainStatus.DisableMenu();
		
		MenuBoost.PopPreset();

		if (m_type == Type.Secret)
		{
			NoticeBanner.SwitchActiveLastState();
		}
		else
		{
			NoticeBanner.PopBaseText();
		}

		RemoveResource();
		
		/* 会話終了時にゲーム進行を再生 */
		if (IsRestrict)
		{
			PlayDataManager.IsRunningTalkEventFlg = false;
		}
		
		SaveData.EnableSaveOnSleep(m_pre_enable_save);
	}
	
	/// <summary>
	/// Ends the talk from the cancel button: it marks End, pops the layer pushed for the talk, and
	/// then runs TalkEnd.
	/// </summary>
	private void OnCancelButtonClick(GameObject _go)
	{
		m_state = State.End;
		
		MenuLayerManager.DecLayer();
		
		TalkEnd();
	}

	/// <summary>
	/// Secret talks only (subscribed in SetTalkType). While the current line is still typing, any
	/// panel change springs the log back to the newest position, so the reader cannot scroll away
	/// mid-line.
	/// </summary>
	private void OnChangeScrollPanel_Secret()
	{
		if (m_draggable_panel == null || m_cur_talk_npc == null) return;
	
		if (m_is_speaking && !m_cur_talk_npc.TalkWin.IsStopTalk )
		{
			Vector3 newest = CalcNewestPosition();
			SpringPanel.Begin(m_draggable_panel.gameObject, newest, 10f);
		}
	}
	
	private IEnumerator ExecuteTalk(bool _preloaded = false)
	{
		// Plays the loaded text to the end, one line per loop pass, then handles quest progress,
		// the end button and the server requests.
		m_state = State.Talking;
		
		if (IsRestrict)
		{
			PlayDataManager.IsRunningTalkEventFlg = true;
		}
		
		// Sleep saving stays off for the whole talk and is restored in OnDestroy.
		m_pre_enable_save = SaveData.IsEnableSaveOnSleep();
		SaveData.EnableSaveOnSleep(false);

		// Takes the equipment snapshot only when none is held yet, copying exactly 8 slots of each
		// kind.
		GDDPlayerData.EquipHandle equip_handle = PlayDataManager.PlayerData.CurEquipHandle;
		if (equip_handle != null)
		{
			if (m_before_skill_list == null)
			{
				m_before_skill_list = new INVENTORY_HANDLE[8];
				System.Array.Copy(equip_handle.skill_slot, m_before_skill_list, 8);
			}

			if (m_before_ability_list == null)
			{
				m_before_ability_list = new INVENTORY_HANDLE[8];
				System.Array.Copy(equip_handle.ability_slot, m_before_ability_list, 8);
			}
		}

		// The touch guard is off for one frame and then back on.
		m_objects.objTouchGuard.SetActive(false);

		yield return null;

		m_objects.objTouchGuard.SetActive(true);

		// These two states are restored by TalkEnd.
		old_ui_ctrl = GameManager.IsEnableUIControl();
		GameManager.EnableUIControl();
		old_enable_cmd = RunCmdScript.GetEnableCallCmd();
		RunCmdScript.SetEnableCallCmd(true);

		// talkTxtIdx indexes the preloaded text and info lists, and talkWndIdx indexes
		// m_balloon_list. Telop lines have no balloon, so after a telop the two indexes differ.
		m_idx = 0;
		int talkWndIdx = 0;
		int talkTxtIdx = 0;

		// This layer is popped after the loop ends, at the DecLayer below.
		MenuLayerManager.IncLayer(m_objects.panelMsg.gameObject, m_objects.objTouchGuard, m_objects.btnQuit.gameObject);
		
		while (true)
		{
			ResetTalkingParams();
			ResetTouchFlag();
			ResetFastFwdItvl();
			MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenu);
		
			// A null line ends the talk. With preloading, the lists are read by position instead
			// of through m_idx.
			GDSTalkText.TalkText talk_text = _preloaded ? m_talkTextList[talkTxtIdx] : TalkText.GetTalkText(m_idx);
			if (talk_text == null) 
				break;
			
			TalkInfo talk_info = _preloaded ? m_talkInfoList[talkTxtIdx] : CreateTalkInfo(talk_text);
			
			// In Line talks, a player line is first offered as a reply button. The loop waits
			// until the button's collider is disabled, then deletes the button and waits one frame
			// before popping its layer.
			if (talk_text.TalkerType == GDSTalkText.TALKER_TYPE.PLAYER && m_type == Type.Line)
			{
				MenuCommonButton btn = CreateTalkButton(talk_info.text, true);
				/*CreateTalkButton内で入力をブロック→ここで解除 */
				
				MenuLayerManager.IncLayer(true, btn.gameObject);
				
				yield return m_coroutiner.StartChild(WaitButtonClick(btn));
				
				DeleteButton();

				yield return null;

				MenuLayerManager.DecLayer();
			}
			
			if (OnTalkBegin != null)
			{
				OnTalkBegin(talk_text);
			}

			// Telop lines play FlowTelop to completion and skip the balloon, the touch wait and
			// talkWndIdx.
			if (talk_info.talk_pos == TalkPosition.Telop)
			{
				yield return m_coroutiner.StartChildImmediate(FlowTelop(talk_info));
				talkTxtIdx++;
			}
			else
			{
				MenuCommonTalkNPC talk_npc = null;

				// A preloaded balloon is re-shown; otherwise a new one is built and placed now.
				if(_preloaded)
				{
					talk_npc = m_balloon_list[talkWndIdx++];
					
					ShowTalkWindowPreLoaded(talk_npc, talk_info);
				}
				else
				{
					talk_npc = CreateTalkWindow(talk_info);
				}
				
				SoundManager.Play(SND_TYP.SE, SE_WIN_CREATE, 1.0f);
				
				// In Line and Secret talks, typing is held until the scroll to the newest balloon
				// finishes, and the scroll's end callback releases it.
				if (m_type == Type.Line || m_type == Type.Secret)
				{
					talk_npc.TalkWin.IsStopTalk = true;
				}

				m_coroutiner.StartChild(ScrollToNewestWindow(() =>
				{
					talk_npc.TalkWin.IsStopTalk = false;
				}));
				
				// Waits until the balloon finishes its text or the player taps.
				while (!talk_npc.IsTalkEnd && !IsSkip)
				{
					yield return null;
				}

				//会話が終了してももしスクロールバーが動いていたら会話が終わらないので強制的に終わらせる

				talk_npc.TalkWin.IsStopTalk = false;
				// The typing hold is released and the text is forced to complete. This covers a
				// tap that arrives before the scroll ends.
				m_cur_talk_npc.ForceSkipSpeaking();
				ResetTouchFlag();
				
				// Player lines outside Front3D pause for 0.5 seconds, or less if tapped, and never
				// wait for a touch.
				if (talk_text.TalkerType == GDSTalkText.TALKER_TYPE.PLAYER
					&& m_type != Type.Front3D)
				{
					float time = 0.0f;
					while (time < 0.5f && !IsSkip)
					{
						time += Time.deltaTime;
						yield return null;
					}
				}
				else
				{
					// Copies are passed so this peek does not move the real cursor.
					uint tmp_idx = m_idx;
					uint tmp_sel = m_sel;

					// With preloading, a next line exists while talkTxtIdx is below Count-1. For
					// example, with 5 lines, index 3 has a next line and index 4 does not.
					bool nextExist = _preloaded ? talkTxtIdx < (m_talkTextList.Count-1) : TalkText.GetNextTalkText(ref tmp_idx, ref tmp_sel) != null;
					bool exist_cmd = talk_text.cmd_list != null && talk_text.cmd_list.Length > 0;
					
					// A tap is awaited if a next line or commands follow, and always in Front3D.
					// The last line with no commands in the other types ends without a tap.
					if (m_type == Type.Front3D || nextExist || exist_cmd)
					{
						if(!IsSkip)
						{
							MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenu);

							yield return m_coroutiner.StartChild(WaitTouch());
						}
					}
				}
				
				talkTxtIdx++;
			}
		
			ResetTouchFlag();
			MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenu);

			// Waits while the menu-bug icon reports itself busy.
			if(m_menu_bug != null)
			{
				while(m_menu_bug.IsRunningBusy) {
					yield return null;
				}
			}	

			RunCmdScript.SetEnableCallCmd(true);

			// The line's commands run with this instance as context. The loop waits for them and
			// then for IsForceStop, so anything that changes m_idx or m_sel before this point,
			// such as Jump, steers the advance below.
			RunCmdScript.Run(talk_text.cmd_list, RunCmdScript.Type.Talk, this, true);
			while (RunCmdScript.IsRun(RunCmdScript.Type.Talk))
			{
				yield return null;
			}
			
			while(IsForceStop)
			{
				yield return null;
			}

			// Without preloading, the cursor advances in place. When the text runs out, a reserved
			// quest talk is loaded and the loop goes on from its first line; otherwise the loop
			// ends.
			if(_preloaded)
			{
				if (talkTxtIdx >= m_talkTextList.Count)
					break;
			}
			else
			{
				GDSTalkText.TalkText next_text = TalkText.GetNextTalkText(ref m_idx, ref m_sel);
				if (next_text == null)
				{
					if (m_qst_rsv_list.Count > 0)
					{
						yield return m_coroutiner.StartChildImmediate(LoadNextQuestTalk());
					}
					else
					{
						break;
					}
				}
			}
		}
		
		// After the last line, the quest's talk phase is recorded and completion is checked.
		if (m_cur_quest != null)
		{
			Quest_UpdatePhase(m_cur_quest.id, m_talk_id);
		
			yield return m_coroutiner.StartChild(Quest_CheckProgress());
		}
		
		MenuLayerManager.DecLayer();

		if (m_type != Type.Secret)
		{
			m_objects.btnQuit.gameObject.SetActive(false);
		}
		else
		{
			MenuLayerManager.SetTagInHierarchy(m_objects.btnQuit.gameObject);
		}

		if (OnPreEnd != null)
		{
			OnPreEnd();
		}

		// Line talks show the end button and wait until its collider is disabled, refreshing its
		// bag layer every frame.
		if (m_type == Type.Line)
		{
			m_EndBtm.SetActive(true);
			MenuLayerManager.SetTagInHierarchy(m_EndBtm);
			MenuCommonButton end_button = m_EndBtm.GetComponent<MenuCommonButton>();

			if (end_button != null)
			{
				end_button.IsButtonLock = true;
				while (end_button.collider.enabled)
				{
					end_button.BagLayer = MenuEventManager.GetCurBagLayer();
					yield return null;
				}
			}
			
			m_EndBtm.SetActive(false);
		}

		// リクエスト以降は別ScriptController時間が流れるので直ちにリクエストを開始
		yield return m_coroutiner.StartChild(Request(null));

		// Secret talks stay open after Request; the cancel button then calls TalkEnd.
		if (m_type != Type.Secret)
			TalkEnd();
	}
	
	/// <summary>
	/// Calls OnEnd first, then restores the command and UI-control states saved by ExecuteTalk,
	/// clears the event flag for Line talks, and marks End last.
	/// </summary>
	public void TalkEnd()
	{
		if (OnEnd != null)
		{
			OnEnd();
		}

		RunCmdScript.SetEnableCallCmd(old_enable_cmd);
		GameManager.SetEnableUIControl(old_ui_ctrl);

		if (IsRestrict)
		{
			PlayDataManager.IsRunningTalkEventFlg = false;
		}

		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenu);

		m_state = State.End;
	}

	private IEnumerator LoadNextQuestTalk()
	{
		// Clears the talkers, loads the oldest reservation, waits until loading finishes while the
		// loading indicator shows, then drops that reservation and resets the cursor to the start.
		if (m_qst_rsv_list.Count <= 0) yield break;

		m_talker_list.Clear();
		ReserveQuestTalkInfo rsv = m_qst_rsv_list[0];
		Quest_LoadTalkText(rsv.quest_id, rsv.talk_id);
		print("【次のクエスト会話をロード中・・・】 クエストID：" + rsv.quest_id + ", 会話ID：" + rsv.talk_id);
		NowLoading.Show(false);
		while (IsLoading)
		{
			yield return null;
		}
		NowLoading.Hide(false);
		print("【クエスト会話のロードが完了】");
		m_qst_rsv_list.RemoveAt(0);
		m_idx = 0;
		m_sel = 0;
	}
	
	private void ResetTalkingParams()
	{
		m_qst_card_reply = QuestCardUIRoot.ButtonType.None;
	}
	
	/// <summary>
	/// Builds, sets up, shows and places a new balloon for one line, then makes it the current
	/// balloon.
	/// </summary>
	private MenuCommonTalkNPC CreateTalkWindow(TalkInfo _talk_info)
	{
		MenuCommonTalkNPC talk_npc = Instantiate(m_PrefabTalkNPC) as MenuCommonTalkNPC;
		if (!talk_npc) return null;
		
		if (m_type == Type.Front3D)
		{
			// In Front3D only the newest balloons stay on screen. A non-player line hides the
			// current, previous and player balloons, while a player line normally appears next to
			// the NPC balloon before it.
			if ((m_cur_talk_npc != null && _talk_info.win_type != MenuCommonTalkWindow.WindowType.Player)
			 || (m_player_talk_npc != null && m_player_talk_npc.TalkWin.WinType == MenuCommonTalkWindow.WindowType.Player))
			{
				m_cur_talk_npc.gameObject.SetActive(false);

				if (m_prev_talk_npc != null)
				{
					m_prev_talk_npc.gameObject.SetActive(false);
				}

				if (m_player_talk_npc != null)
				{
					m_player_talk_npc.gameObject.SetActive(false);
				}
			}
		}
		
		// Only lines with a talker get a portrait and name, and stage directions never do; other
		// balloons hide the NPC part.
		if (_talk_info.talker != null && _talk_info.win_type != MenuCommonTalkWindow.WindowType.StageDirections)
		{
			talk_npc.CreateCharaIcon(_talk_info.talker.GetCtx(_talk_info.face), m_objects.merge, false);
			talk_npc.SetupName(_talk_info.talker.GetName(), m_fontBody);
			talk_npc.NPCEmotion = MenuCommonNPC.EMOTION.NORMAL;
		}
		else
		{
			talk_npc.NPC.gameObject.SetActive(false);
		}

		talk_npc.SetupWindow(_talk_info.win_type, _talk_info.TalkDirect, _talk_info.text, _talk_info.font, _talk_info.is_centering_text);
		if (_talk_info.win_type == MenuCommonTalkWindow.WindowType.Player)
		{
			talk_npc.TalkWin.SetDirectOffset(new Vector2(0f, m_params.PlayerDirectHeightOffset));
		}
		
		// m_is_speaking stays true until the text ends. The end callback clears it, and re-enables
		// dragging for Secret, through a coroutine on m_coroutiner rather than inside the
		// callback.
		m_is_speaking = true;
		talk_npc.TalkWin.OnTextEnd = delegate()
		{
			m_coroutiner.Start(Common.Enumerator.WaitExecute(() => true,()=>
			{
				if (m_type == Type.Secret)
				{
					SetEnableDraggablePanel(true);
				}
				m_is_speaking = false;
			}));
		};
		talk_npc.ShowWindow(_talk_info.is_enable_text_anim, false);
		// Secret logs cannot be dragged while a line is typing.
		if (m_type == Type.Secret)
		{
			SetEnableDraggablePanel(false);
		}

		// Placement runs before the current/previous pair is shifted.
		MoveNewestPosition(talk_npc, _talk_info.talk_pos);
		m_prev_talk_npc = m_cur_talk_npc;
		m_cur_talk_npc = talk_npc;
		return talk_npc;
	}
	
	/// <summary>
	/// Same setup as CreateTalkWindow, but without showing the balloon, without Front3D hiding, and
	/// without updating the current balloon. Stage directions still get a portrait here.
	/// MoveNewestPosition adds the balloon to m_balloon_list, so preloaded balloons fill it in line
	/// order.
	/// </summary>
	private MenuCommonTalkNPC CreateTalkWindow_BackGround(TalkInfo _talk_info)
	{
		MenuCommonTalkNPC talk_npc = Instantiate(m_PrefabTalkNPC) as MenuCommonTalkNPC;
		if (!talk_npc) return null;
		
		if (_talk_info.talker != null)
		{
			talk_npc.CreateCharaIcon(_talk_info.talker.GetCtx(_talk_info.face), m_objects.merge, false);
			talk_npc.SetupName(_talk_info.talker.GetName(), m_fontBody);
			talk_npc.NPCEmotion = MenuCommonNPC.EMOTION.NORMAL;
		}
		else
		{
			talk_npc.NPC.gameObject.SetActive(false);
		}

		talk_npc.SetupWindow(_talk_info.win_type, _talk_info.TalkDirect, _talk_info.text, _talk_info.font, _talk_info.is_centering_text);
		if (_talk_info.win_type == MenuCommonTalkWindow.WindowType.Player)
		{
			talk_npc.TalkWin.SetDirectOffset(new Vector2(0f, m_params.PlayerDirectHeightOffset));
		}
		
		MoveNewestPosition(talk_npc, _talk_info.talk_pos);

		return talk_npc;
	}

	private void ShowTalkWindowPreLoaded(	MenuCommonTalkNPC _talk, 
											TalkInfo _talk_info)
	{
		if (_talk == null) return;

		// Re-activates a balloon hidden by the preload. The portrait is shown only when the line
		// has a talker.
		_talk.gameObject.SetActive(true);

		if (m_type == Type.Front3D)
		{
			if ((m_cur_talk_npc != null && _talk_info.win_type != MenuCommonTalkWindow.WindowType.Player)
			 || (m_player_talk_npc != null && m_player_talk_npc.TalkWin.WinType == MenuCommonTalkWindow.WindowType.Player))
			{
				m_cur_talk_npc.gameObject.SetActive(false);

				if (m_prev_talk_npc != null)
				{
					m_prev_talk_npc.gameObject.SetActive(false);
				}

				if (m_player_talk_npc != null)
				{
					m_player_talk_npc.gameObject.SetActive(false);
				}
			}
		}

		bool is_visible_npc = false;
		if ( _talk_info.talker != null )
		{
			is_visible_npc = true;
		}

		_talk.ShowWindow(is_visible_npc, false);
		// Subtracting Vector3.down * 4800 raises the balloon by 4800, which undoes the downward
		// shift applied during preloading.
		_talk.transform.position -= Vector3.down * 4800f; 

		m_prev_talk_npc = m_cur_talk_npc;
		m_cur_talk_npc = _talk;
	}
	
	// 吹き出し作成をコルーチンにしたもの
	public void PreLoadTalkWindow()
	{
		// Starts immediately; IsLoading and then IsReady report its progress.
		m_coroutiner.StartChildImmediate(__PreLoadTalkWindow());
	}
	
	// 全ての吹き出しを背面生成する
	private IEnumerator __PreLoadTalkWindow()
	{
		// Walks the text from index 0 using the same next-line rule as ExecuteTalk, so the lists
		// match playback order. Telop lines get a TalkInfo but no balloon.
		m_state = State.Loading;

		uint idx = 0;
		uint sel = 0;

		while(true)
		{
			GDSTalkText.TalkText talk_text = TalkText.GetTalkText( idx );
			
			if (talk_text == null) 
				break;
				
			TalkInfo talk_info = CreateTalkInfo(talk_text);
			
			if( talk_info.talk_pos != TalkPosition.Telop )
			{
				MenuCommonTalkNPC talk_npc = CreateTalkWindow_BackGround( talk_info );
				// Each balloon is placed and then moved 4800 units down and deactivated until
				// ExecuteTalk shows it.
				talk_npc.transform.position += Vector3.down * 4800f;
				talk_npc.gameObject.SetActive( false );
			}
		
			m_talkTextList.Add(talk_text);
			m_talkInfoList.Add(talk_info);
			
			GDSTalkText.TalkText next_text = TalkText.GetNextTalkText(ref idx, ref sel);
			if (next_text == null)
				break;
		}

		yield return null;

		// Ready is set one frame after the last balloon is built.
		m_state = State.Ready;
	}
	
	private bool IsSkip
	{
		get	{ return m_input_state == InputState.Touch || m_input_state == InputState.Skip_Next; }
	}

	private bool Debug_IsFastForward
	{
		get { return false; }
	}
	
	private void UpdateTouchState()
	{
		// With no touch on screen, the press and scroll flags are cleared.
		if(InputTouch.GetTouchCount() <= 0)
		{
			m_is_pressing = false;
			m_is_scrolling = false;
		}

		if (Debug_IsFastForward)
		{
			m_fast_fwd_interval = Mathf.Max(m_fast_fwd_interval - Time.deltaTime, 0f);
		}
		else if (m_is_pressing)
		{
			// Counts how long the press has been held, and resets to 0 on release.
			m_touching_sec += Time.deltaTime;
			if (m_touching_sec > m_params.fastFwdStartTime && m_type == Type.Line)
			{
			}
		}
		else
		{
			m_touching_sec = 0f;
		}
		
		// 入力状態遷移
		if (Debug_IsFastForward)
		{
			if (m_fast_fwd_interval == 0f)
				m_input_state = InputState.Skip_Next;
			else
				m_input_state = InputState.Skip_Wait;
		}
		else if (m_is_scrolling)
		{
			// A scroll grab outranks a pending tap, so dragging the log is never read as a skip.
			m_input_state = InputState.Scroll;	
		}
		else if (m_is_touch_next)
		{
			m_input_state = InputState.Touch;
		}
		else
		{
			m_input_state = InputState.Free;
		}
	}	
	
	/// <summary>
	/// Returns at once under Skip_Next or if the button has no collider; otherwise it waits until
	/// the button's collider is disabled.
	/// </summary>
	private IEnumerator WaitButtonClick(MenuCommonButton _btn)
	{
		if (m_input_state == InputState.Skip_Next || Debug_IsFastForward)
		{
			yield break;
		}
		
		if (!_btn.collider)
		{
			yield break;
		}
		
		while(_btn.collider.enabled)
		{	
			yield return null;
		}
	}

	private IEnumerator WaitTouch()
	{
		// Returns at once if a tap is already pending, and also if the next icon could not be
		// created.
		if (IsSkip) yield break;

		MenuNextIcon next_icon = MenuResourceManager.CreateGameObject<MenuNextIcon>(RES_NEXT_ICON);
		
		if (next_icon == null)
		{
			yield break;
		}
		
		Vector3 icon_pos_bgn = Vector3.zero;
		MenuCommonTalkWindow talk_win = m_cur_talk_npc.TalkWin;

		icon_pos_bgn = talk_win.CalcTouchIconPos();

		if (talk_win.ArrowDirect == MenuCommonTalkWindow.Direct.Right)
		{
			icon_pos_bgn.x += OFS_TOUCH_ION_PLAYER;
		}
		else
		{
			icon_pos_bgn.x += OFS_TOUCH_ION_NORMAL;
		}
		
		if (next_icon)
		{
			next_icon.transform.parent = transform;
			next_icon.transform.localPosition += new Vector3(100, 0, 0);
			next_icon.PositionWithoutOffset = icon_pos_bgn;
			next_icon.CameraDepth = MenuNextIcon.Depth.Talk;
			if (m_type == Type.Line || m_type == Type.Secret)
			{
				// In scrolling types, the icon is soft-clipped to the message panel's area, with
				// the clip center set to minus half its height; for example, height 800 gives y
				// -400.
				Vector4 range = m_objects.panelMsg.clipRange;
				range.y = -0.5f * range.w;
				next_icon.Panel.clipping = UIDrawCall.Clipping.SoftClip;
				next_icon.Panel.clipRange = range;
			}
			
			// The icon's collider is turned off so it does not catch the tap being waited for.
			BoxCollider col = next_icon.Collider;
			if (col)
				col.enabled = false;
			
			next_icon.Show();
			
			GameManager.EnableUIControl();
		}
		
		Transform trans_now = m_objects.panelMsg.gameObject.transform;
		Vector3 pos_bgn = trans_now.localPosition;
		
		while (!IsSkip)
		{
			if (m_type == Type.Line || m_type == Type.Secret)
			{
				// The icon follows the panel's vertical scroll but keeps its x; for example, if
				// the panel moves up 120, the icon moves up 120.
				Vector3 icon_pos_now = icon_pos_bgn + (trans_now.localPosition - pos_bgn);
				icon_pos_now.x = icon_pos_bgn.x;
				next_icon.PositionWithoutOffset = icon_pos_now;
			}

			yield return null;
		}

		if (next_icon)
		{
			// Removal runs as its own coroutine, so this wait ends without waiting for it.
			m_coroutiner.Start(next_icon.Remove());
		}
	}

	/// <summary>
	/// Clearing the tap and recomputing the state at once makes IsSkip false within the same frame.
	/// </summary>
	private void ResetTouchFlag()
	{
		m_is_touch_next = false;
		UpdateTouchState();
	}

	private void ResetPressing()
	{
		m_is_pressing = false;
		UpdateTouchState();
	}

	private void ResetFastFwdItvl()
	{
		if (Debug_IsFastForward)
		{
			m_fast_fwd_interval = m_params.fastFwdInterval * 0.5f;
		}
		else
		{
			m_fast_fwd_interval = m_params.fastFwdInterval;
		}

		UpdateTouchState();
	}
	
	private void OnNextButtonClick(GameObject _go)
	{
		// The tap stays pending until ResetTouchFlag clears it, and UpdateTouchState turns it into
		// the Touch state.
		m_is_touch_next = true;
	}
	
	private void OnPressSkip(MenuCommonButton.PressInfo _press)
	{
		m_is_pressing = _press.m_is_pressed;

		if (!m_is_pressing)
		{
			m_is_scrolling = false;
		}
	}

	private void OnCancelSkip(MenuCommonButton.DragInfo _drag)
	{
		// A drag cancels the press and counts as scrolling until the touch is released.
		m_is_pressing = false;
		m_is_scrolling = true;
	}
	
	private void SetActiveScrollObj(bool _actv, Vector3 _pos = default(Vector3))
	{
		// A hidden or moved dummy widget changes the panel's content bounds. Placing it below the
		// balloons reserves scroll space, and the scrollbars are refreshed afterwards. The
		// position defaults to zero.
		if (m_objects.objDummyWidget)
		{
			m_objects.objDummyWidget.SetActive(_actv);
			m_objects.objDummyWidget.transform.localPosition = _pos;
		}
		if (m_draggable_panel)
		{
			m_draggable_panel.UpdateScrollbars(true);
		}
	}
	
	/// <summary>
	/// Clips the panel to the bounds and stretches the scrollbar background to their height. The
	/// scrollbar is moved to their top edge; for example, center -300 with height 600 puts it at 0.
	/// </summary>
	public void SetBounds(Bounds _bounds)
	{	
		m_windws_bounds = _bounds;
		
		// コリジョン
		m_objects.panelMsg.clipRange = new Vector4(_bounds.center.x, _bounds.center.y, _bounds.size.x, _bounds.size.y);
		
		// スクロールバー
		Vector3 bg_scale = m_objects.scrollBar.background.transform.localScale;
		m_objects.scrollBar.background.transform.localScale = new Vector3(bg_scale.x, _bounds.size.y, bg_scale.z);
		
		Vector3 scroll_pos = m_objects.scrollBar.transform.localPosition;
		m_objects.scrollBar.transform.localPosition = new Vector3(scroll_pos.x, _bounds.center.y + _bounds.size.y * 0.5f, scroll_pos.z);
	}

	public void SetClippingSoftness(Vector2 _sofness)
	{
		m_objects.panelMsg.clipSoftness = _sofness;
	}
	
	private void MoveNewestPosition(MenuCommonTalkNPC _talk_npc, TalkPosition _talk_pos)
	{
		// Does nothing without a balloon or a drag collider; the balloon is then left unplaced and
		// is not added to the log.
		if (!_talk_npc || !m_objects.dragCollider) return;

		if (m_type == Type.Line || m_type == Type.FriendChat || m_type == Type.Secret)
		{
			// The dummy widget is hidden first, so the bounds read here cover only real balloons.
			SetActiveScrollObj(false);
			if (m_draggable_panel)
			{
				m_windws_bounds = m_draggable_panel.bounds;
			}
		}

		if (m_type == Type.Line || m_type == Type.FriendChat || m_type == Type.Secret)
		{
			_talk_npc.transform.parent = m_objects.objTalkWindowNullLine.transform;
		}
		else
		{
			_talk_npc.transform.parent = m_objects.objTalkWindowNull3D.transform;
		}

		_talk_npc.transform.localScale = Vector3.one;
		_talk_npc.transform.localPosition = Vector3.zero;
		
		Vector3 offset_pos = Vector3.zero;
		if (m_type == Type.Line)
		{
			// Line talks stack each balloon below the content. The gap is 24 after a player window
			// or one longer than MaxLine lines, otherwise 16, plus 16 more for a surprised
			// emotion. The first balloon, with height 0, gets no gap; for example, 500 of content
			// after a short NPC window gives y -516.
			offset_pos.y = -m_windws_bounds.size.y;
			if (offset_pos.y != 0)
			{
				MenuCommonTalkWindow prev_win = (m_prev_talk_npc != null) ? m_prev_talk_npc.TalkWin : null;
				if (prev_win)
				{
					if (prev_win.WinType == MenuCommonTalkWindow.WindowType.Player ||
						prev_win.TextLines > m_params.MaxLine)
					{
						offset_pos.y -= m_params.WindowBlank_L;
					}
					else
					{
						offset_pos.y -= m_params.WindowBlank_M;
					}
				}
				else
				{
					offset_pos.y -= m_params.WindowBlank_M;
				}
				if (_talk_npc.NPCEmotion == MenuCommonNPC.EMOTION.SURPRISED)
				{
					offset_pos.y -= m_params.WindowBlank_M;
				}
			}

			// NoIconRight anchors the window's top-right corner 24 from the right edge, and Right
			// also leaves room for the icon; for example, a screen width of 640 gives NoIconRight
			// x 616. Center anchors the top of the window at half the screen.
			if (_talk_pos == TalkPosition.NoIconRight)
			{
				_talk_npc.TalkWin.SetPivot(UIWidget.Pivot.TopRight);
				_talk_npc.TalkWin.transform.localPosition = Vector3.zero;
				offset_pos.x = Common.UI.ScreenSize.x - m_params.SideBlankRight;
			}
			else if (_talk_pos == TalkPosition.Left)
			{
				offset_pos.x = m_params.SideBlankLeft;
			}
			else if (_talk_pos == TalkPosition.Right)
			{
				offset_pos.x = Common.UI.ScreenSize.x - (m_params.SideBlankRight + _talk_npc.NPC.IconSize.x);
			}
			else if (_talk_pos == TalkPosition.Center)
			{
				_talk_npc.TalkWin.SetPivot(UIWidget.Pivot.Top);
				_talk_npc.TalkWin.transform.localPosition = new Vector3(Common.UI.ScreenHalf.x, 0f, 0f);
				offset_pos.x = 0f;
			}
		}
		else if (m_type == Type.FriendChat)
		{
			// Chat balloons always drop a further 140 and add a 30 gap once content exists; for
			// example, 1000 of content gives y -1170, and an empty log gives -140.
			offset_pos.y = -m_windws_bounds.size.y;
			if (offset_pos.y != 0)
			{
				offset_pos.y -= m_params.WindowBlank_Chat;
			}
			offset_pos.y -= CHAT_OfS_Y;

			if (_talk_pos == TalkPosition.Left)
			{
				offset_pos.x = m_params.SideBlankChatLeft;
			}
			else if (_talk_pos == TalkPosition.Right)
			{
				offset_pos.x = Common.UI.ScreenSize.x - (m_params.SideBlankChatRight + _talk_npc.NPC.IconSize.x);
			}
		}
		else if (m_type == Type.Front3D)
		{
			// Front3D does not stack balloons. y comes from FIX_MSG_POS_Y_ARRAY, so -700, and
			// NoIconRight sits 150 lower, at -850.
			if (_talk_pos == TalkPosition.Left)
			{
				offset_pos.x = m_params.SideBlankLeft;
			}
			else if (_talk_pos == TalkPosition.NoIconRight)
			{
				offset_pos.x = Common.UI.ScreenSize.x - m_params.SideBlankRight;
				offset_pos.y -= 150;
			}
			else if (_talk_pos == TalkPosition.Center)
			{
				_talk_npc.TalkWin.SetPivot(UIWidget.Pivot.Top);
				_talk_npc.TalkWin.transform.localPosition = new Vector3(Common.UI.ScreenHalf.x, 0f, 0f);
				offset_pos.x = 0f;
			}
			
			offset_pos.y += FIX_MSG_POS_Y_ARRAY[(int)m_fix_msg_pos];
		}
		else if (m_type == Type.Secret)
		{
			// Secret balloons use a 48 gap and start a full clip height lower, so they enter from
			// below the visible area.
			offset_pos.y = -m_windws_bounds.size.y;
			if (offset_pos.y != 0f)
			{
				offset_pos.y -= m_params.WindowBlank_Secret;
			}
			
			if (_talk_pos == TalkPosition.Secret)
			{
				_talk_npc.TalkWin.SetPivot(UIWidget.Pivot.TopLeft);
				_talk_npc.TalkWin.transform.localPosition = Vector3.zero;
				offset_pos.x = m_params.SideBlankSecret;
				offset_pos.y -= m_objects.panelMsg.clipRange.w;
			}
		}

		_talk_npc.transform.localPosition = offset_pos;
		
		// Added after placement, because trimming at LOG_MAX shifts every remaining balloon.
		AddTalkNpc(_talk_npc);
		
		if (m_type == Type.Line || m_type == Type.FriendChat || m_type == Type.Secret)
		{
			// Assumes m_draggable_panel is set for all scrolling types.
			m_draggable_panel.UpdateScrollbars(true);
		}
	}
	
	/// <summary>
	/// Returns the panel position that brings the bottom of the content into view. Outside Secret,
	/// the dummy widget is placed offsetPosNewest (plus 140 for chat) below the content before the
	/// bounds are read.
	/// </summary>
	private Vector3 CalcNewestPosition()
	{		
		UIPanel panel = m_objects.panelMsg;
		float chat_ofs = ((m_type == Type.FriendChat) ? CHAT_OfS_Y : 0f);

		if (m_type == Type.Secret)
		{
			SetActiveScrollObj(true);
			if (m_draggable_panel)
			{
				m_windws_bounds = m_draggable_panel.bounds;
			}

			SetActiveScrollObj(false);
		}
		else
		{
			SetActiveScrollObj(true, Vector3.down * (m_draggable_panel.bounds.size.y + m_params.offsetPosNewest + chat_ofs));
			if (m_draggable_panel)
			{
				m_windws_bounds = m_draggable_panel.bounds;
			}
		}

		// clip.y + panel.y stays constant while scrolling, because the scroll moves the clip
		// opposite to the panel. For example, bounds 1500, clip height 800, clip.y -400 and panel
		// y 0 give 1500 - 800 + 0 = 700.
		float newest_pos_y = m_windws_bounds.size.y - panel.clipRange.w +
			(panel.clipRange.y + panel.transform.localPosition.y + panel.clipRange.w * 0.5f) + chat_ofs;


		if (panel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			newest_pos_y += panel.clipSoftness.y;
		}

		Vector3 newestPos = panel.transform.localPosition;
		// A result of 0 or less means the content fits. y is then left as is, except that soft
		// clipping pins it to minus the softness.
		if (newest_pos_y > 0f)
		{
			newestPos.y = Mathf.Max(0f, newest_pos_y);
		}
		else if(panel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			newestPos.y = -panel.clipSoftness.y;
		}

		return newestPos;
	}
	
	private IEnumerator ScrollToNewestWindow(System.Action _on_end = null)
	{
		// Front3D returns here without calling _on_end. ExecuteTalk holds typing only for Line and
		// Secret, so no balloon waits on that callback.
		if (!m_objects.panelMsg || (m_type != Type.Line && m_type != Type.FriendChat && m_type != Type.Secret))
		{
			yield break;
		}
		
		UIPanel msg_panel = m_objects.panelMsg;
		// Waits one frame so the newly added balloon is included in the bounds.
		yield return null;
		Vector3 trg_pos = CalcNewestPosition();
			
		// The spring is turned off so it does not pull against the animated scroll.
		SpringPanel spring = msg_panel.GetComponent<SpringPanel>();
		if (spring)
			spring.enabled = false;
	
		Vector3 pos_bgn = msg_panel.gameObject.transform.localPosition;
		if (pos_bgn != trg_pos)
		{
			float now_time = 0f;
			float sec = m_params.secScrollNewest;
			
			while (now_time < sec)
			{
				now_time += Time.deltaTime;
				float rat = Mathf.Min(1f, now_time / sec);
				Vector3 before = msg_panel.transform.localPosition;
				// Eases over secScrollNewest seconds (0.2 by default). The clip moves by the
				// opposite offset, so the view keeps its place while the content slides, and the
				// scrollbars are refreshed every step.
				Vector3 after = Common.Math.LerpSft(pos_bgn, trg_pos, rat);
				msg_panel.transform.localPosition = after;
				Vector3 offset = after - before;
				Vector4 clip = msg_panel.clipRange;
				clip.x -= offset.x;
				clip.y -= offset.y;
				msg_panel.clipRange = clip;
				
				m_draggable_panel.UpdateScrollbars(false);
					
				yield return null;
			}
		}
		
		if (_on_end != null)
			_on_end();
	}
	
	/// <summary>
	/// Jumps to the newest position without animation, for rebuilding the chat history. The chat
	/// offset is added only when the content is taller than the clip.
	/// </summary>
	private void ScrollToNewestWindow_Immidiate()
	{
		if (!m_objects.panelMsg || (m_type != Type.Line && m_type != Type.FriendChat && m_type != Type.Secret))
		{
			return;
		}
		
		UIPanel panel = m_objects.panelMsg;
		
		if (m_type != MenuTalk.Type.Secret)
		{
			SetActiveScrollObj(true, Vector3.down * (m_draggable_panel.bounds.size.y + m_params.offsetPosNewest + (m_type == Type.FriendChat ? CHAT_OfS_Y : 0)));
		}
		
		if (m_draggable_panel)
		{
			m_windws_bounds = m_draggable_panel.bounds;
		}
		
		float newest_pos_y = m_windws_bounds.size.y - panel.clipRange.w +
			(panel.clipRange.y + panel.transform.localPosition.y + panel.clipRange.w * 0.5f);
		if (panel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			newest_pos_y += panel.clipSoftness.y;
		}
		
		float chat_ofs = 0f;
		if (m_type == Type.FriendChat)
		{
			if (m_windws_bounds.size.y > m_objects.panelMsg.clipRange.w)
			{
				chat_ofs = CHAT_OfS_Y;
			}
		}

		Vector3 pos_bgn	= panel.transform.localPosition;
		Vector3 new_pos	= panel.transform.localPosition;
		
		if (newest_pos_y > 0f)
		{
			new_pos.y = Mathf.Max(0f, newest_pos_y);
		}
		else if(panel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			new_pos.y = - panel.clipSoftness.y;
		}

		new_pos.y += chat_ofs;
		
		SpringPanel spring = panel.GetComponent<SpringPanel>();
		if (spring)
			spring.enabled = false;

		// The clip is shifted by the opposite of the move before the panel is repositioned.
		Vector2 now_old_pos = new_pos - pos_bgn;

		Vector4 clip = panel.clipRange;
		clip.x -= now_old_pos.x;
		clip.y -= now_old_pos.y;
		panel.clipRange = clip;
		
		//ここで現在位置前回位置が違うので
		panel.transform.localPosition = new_pos;
	}
	
	/// <summary>
	/// Adds a Talker for each speaker type in the text that is not NONE or PLAYER and not yet
	/// listed, then loads five faces for every listed talker, including ones added earlier.
	/// </summary>
	private IEnumerator AddNotMemberNPC(Dictionary<GDSTalkText.TALKER_TYPE, Talker> _talker_list)
	{
		uint idx = 0;
		uint sel = 0;
		
		while (true)
		{
			GDSTalkText.TalkText talk_text = TalkText.GetTalkText(idx);
			
			if (talk_text == null)  
				break;
			
			if (talk_text.TalkerType != GDSTalkText.TALKER_TYPE.NONE 
			 && talk_text.TalkerType != GDSTalkText.TALKER_TYPE.PLAYER 
			 && _talker_list.ContainsKey(talk_text.TalkerType) != true)
			{
				//　メッセージクリエイターの「主人公を入れる」を治す
				Talker talker = new Talker();
				
				GDSCharaConfig.CharaBase chara_base = GameDataManager.CharaConfig.SearchCharaBase(talk_text.talker_id);
				// A missing character is only logged; the talker is still added with a null
				// chara_base, and LoadCharaIcon skips it.
				UnityEngine.Debug.Assert(chara_base != null, "吹き出し主の立ち絵取得失敗");
				if (chara_base == null)
				{
					Debug.LogWarning("talk_text.TalkerType : " + talk_text.TalkerType + ", talk_text.talker_id : " + talk_text.talker_id + ", talk_text.text : " + talk_text.text);
				}
				
				talker.chara_base = chara_base;
				_talker_list.Add(talk_text.TalkerType, talker);
			}
			
			GDSTalkText.TalkText next_text = TalkText.GetNextTalkText(ref idx, ref sel);
			if (next_text == null)
				break;
		}
		
		foreach (Talker talker in _talker_list.Values)
		{
			yield return m_coroutiner.StartChildImmediate(LoadCharaIcon(talker, GDSCharaConfig.CHARA_FACE.NORMAL));
			yield return m_coroutiner.StartChildImmediate(LoadCharaIcon(talker, GDSCharaConfig.CHARA_FACE.GLAD));
			yield return m_coroutiner.StartChildImmediate(LoadCharaIcon(talker, GDSCharaConfig.CHARA_FACE.ANGRY));
			yield return m_coroutiner.StartChildImmediate(LoadCharaIcon(talker, GDSCharaConfig.CHARA_FACE.SAD));
			yield return m_coroutiner.StartChildImmediate(LoadCharaIcon(talker, GDSCharaConfig.CHARA_FACE.JOY));
		}
	}
	
	/// <summary>
	/// Loads one face of a talker into the merge system and keeps it on the talker. A face already
	/// stored, or a talker without a character, is skipped.
	/// </summary>
	private IEnumerator LoadCharaIcon(Talker _talker, GDSCharaConfig.CHARA_FACE _face)
	{
		if (_talker.chara_base == null || _talker.GetCtx(_face) != null) yield break;

		string path = _talker.chara_base.GetSpritePath(_face);
		if (path == null) yield break;

		TexMergeCtx ctx = m_objects.merge.LoadRequestTexture(path);
		// The context is stored before loading finishes, so GetCtx already returns it while it is
		// still loading.
		_talker.SetCtx(ctx, _face);

		while (ctx != null && ctx.status == TextureMergeSystem.Status.Loading) yield return null;
	}
	
	/// <summary>
	/// Builds a line's TalkInfo. A known talker puts the line on the left in a normal window, and
	/// Secret talks override that with a header prefix.
	/// </summary>
	private TalkInfo CreateTalkInfo(GDSTalkText.TalkText _talk_text)
	{
		if (_talk_text == null) return null;
		
		TalkInfo talk_info = new TalkInfo();
		talk_info.text = _talk_text.text;
		talk_info.font = m_fontTalk;
		talk_info.face = _talk_text.TalkerFace;
		
		if (m_talker_list.ContainsKey(_talk_text.TalkerType))
		{
			talk_info.talker = m_talker_list[_talk_text.TalkerType];
		}
		
		if (talk_info.talker != null)
		{
			talk_info.talk_pos = TalkPosition.Left;
			talk_info.win_type = MenuCommonTalkWindow.WindowType.Normal;
		}
		
		if (m_type == Type.Secret)
		{
			talk_info.win_type = MenuCommonTalkWindow.WindowType.Nothing;
			talk_info.talk_pos = TalkPosition.Secret;
			talk_info.text = GameDataManager.PrincessText.SearchTextString("secret_msg_header") + talk_info.text; 
		}
		
		// Tags are matched against the raw text, without the Secret header, and applied in array
		// order.
		foreach (CommandTagInfo item in m_cmd_tag_array)
		{
			if (_talk_text.text.Contains(item.tag) && item.TagFunc != null)
				item.TagFunc(talk_info);
		}
		
		// A line whose position is still None and window type still Nothing after the tags becomes
		// the player's right-side balloon.
		if (talk_info.talk_pos == TalkPosition.None && talk_info.win_type == MenuCommonTalkWindow.WindowType.Nothing)
		{
			talk_info.talk_pos = TalkPosition.NoIconRight;
			talk_info.win_type = MenuCommonTalkWindow.WindowType.Player;
		}

		return talk_info;
	}

	public void AddTalkNpc(MenuCommonTalkNPC talk_npc)
	{
		m_balloon_list.Add(talk_npc);

		// When the log reaches 100, the oldest balloon is destroyed and the rest move up by the
		// gap between the first two, which keeps the log at 99 after every add. For example, first
		// y 0 and second y -180 give an offset of 180.
		if (m_balloon_list.Count == LOG_MAX)
		{
			/* ウィンドウ削除 */
			Vector3 offset = new Vector3(0.0f, m_balloon_list[0].transform.localPosition.y - m_balloon_list[1].transform.localPosition.y, 0.0f);
			Destroy(m_balloon_list[0].gameObject);
			m_balloon_list.RemoveAt(0);
			
			/* 削除した分位置調整 */
			foreach (MenuCommonTalkNPC talk in m_balloon_list)
			{
				talk.transform.localPosition += offset;
			}
		}
	}

	/// <summary>
	/// Must be called before activation for Start and OnEnable to see the type.
	/// </summary>
	public void SetTalkType(Type _type)
	{
		m_type = _type;
		
		switch (m_type)
		{
		case Type.Line:
		case MenuTalk.Type.FriendChat:
			if (m_objects.panelMsg != null) m_objects.panelMsg.gameObject.SetActive(true);
			if (m_objects.scrollBar != null) m_objects.scrollBar.gameObject.SetActive(true);
			if (m_objects.backGround != null) m_objects.backGround.gameObject.SetActive(true);
			break;
		case Type.Front3D:
			if (m_objects.panelMsg != null) m_objects.panelMsg.gameObject.SetActive(false);
			if (m_objects.scrollBar != null) m_objects.scrollBar.gameObject.SetActive(false);
			if (m_objects.backGround != null) m_objects.backGround.gameObject.SetActive(false);
			break;
		case Type.Secret:
			if (m_objects.panelMsg != null)
			{
				m_objects.panelMsg.gameObject.SetActive(true);
				m_objects.panelMsg.onChange += OnChangeScrollPanel_Secret;
			}
			if (m_objects.scrollBar != null) m_objects.scrollBar.gameObject.SetActive(true);
			if (m_objects.backGround != null) m_objects.backGround.gameObject.SetActive(true);
			if (m_objects.btnQuit != null)
			{
				m_objects.btnQuit.gameObject.SetActive(true);
			}

			// Secret writes its size and spacing onto m_fontTalk and raises the quit button by 93
			// on each call.
			m_fontTalk.dynamicFontSize = m_params.FontSizeSecret;
			m_fontTalk.verticalSpacing = m_params.FontSpacingY;

			m_objects.btnQuit.transform.localPosition += new Vector3(0f, 93f, 0f);

			break;
		}
	}
	
	/// <summary>
	/// Both fades take 0.3 seconds and move the alpha of the message, other and fixed panels
	/// together. The fade state flips to finished in the completion callback.
	/// </summary>
	public void FadeIn(System.Action _on_end = null)
	{
		m_fade_state = FadeState.FadeIn;
		Fade(0.0f, 1.0f, 0.3f, delegate(CoroutineTask x)
			{
				m_fade_state = FadeState.FinishedFadeIn;
				if (_on_end != null) _on_end();
			});
	}
	
	public void FadeOut(System.Action _on_end = null)
	{
		m_fade_state = FadeState.FadeOut;
		Fade(1.0f, 0.0f, 0.3f, delegate(CoroutineTask x)
			{
				m_fade_state = FadeState.FinishedFadeOut;
				if (_on_end != null) _on_end();
			});
	}
	
	private void Fade(float _from, float _to, float _sec, System.Action<CoroutineTask> _end_dlg)
	{
		CoroutineTask task = new CoroutineTask(Common.Enumerator.Fade((x, y) =>
		{
			m_objects.panelMsg.alpha = y;
			m_objects.panelOther.alpha = y;
			m_objects.panelFixedMsg.alpha = y;
		}, null, _from, _to, _sec));

		if (_end_dlg != null)
		{
			task = task.OnComplete(_end_dlg);
		}

		m_coroutiner.Start(task);
	}

	/// <summary>
	/// Starts loading at once; IsLoading and then IsReady report its progress.
	/// </summary>
	public void Quest_LoadTalkText(uint _quest_id, uint _talk_id)
	{
		m_coroutiner.StartImmediate(__Quest_LoadTalkText(_quest_id, _talk_id));
	}
	
	private IEnumerator __Quest_LoadTalkText(uint _quest_id, uint _talk_id)
	{
		// Switching quests records the previous quest's phase first. It uses that quest's own
		// talk id.
		if (m_cur_quest != null && m_cur_quest.id != 0)
		{
			Quest_UpdatePhase(m_cur_quest.id, m_talk_id);
		}
		
		// An unknown quest leaves the state Empty and loads nothing.
		m_state = State.Empty;
		m_cur_quest = GameDataManager.QuestConfig.SearchQuestConfig(_quest_id);
		m_talk_id = _talk_id;
		
		if (m_cur_quest == null)
		{
			yield break;
		}
		
		m_state = State.Loading;
		
		GDSTalkText.LoadQuestTalk(TalkTextType, _quest_id, _talk_id);
		
		while (GameDataManager.IsLoadingGameData) yield return null;
		
		// m_talker_list is not cleared here, and Dictionary.Add throws on a duplicate talker type.
		// LoadNextQuestTalk clears the list first.
		for (int i = 0; i < m_cur_quest.NpcCnt; ++i)
		{
			Talker talker = new Talker();
			
			GDSQuestConfig.Npc npc = m_cur_quest.NpcList[i];
			GDSCharaConfig.CharaBase chara_base = GameDataManager.CharaConfig.SearchCharaBase(npc.chara_id);
			
			if (chara_base == null)
			{
				continue;
			}

			talker.chara_base = chara_base;
			m_talker_list.Add(npc.TalkerType, talker);
		}
		
		// Speakers in the text that are not quest NPCs are added next, then the background is
		// loaded before Ready is set.
		yield return m_coroutiner.StartChild(AddNotMemberNPC(m_talker_list));

		yield return m_coroutiner.StartChild(LoadBG());
		
		m_state = State.Ready;
	}
	
	/// <summary>
	/// Needs a loaded quest and a QuestTalk entry. With a nonzero chara id, the matching talker is
	/// also registered as SELF, which later enables Quest_CheckProgress.
	/// </summary>
	public void Quest_StartTalk(uint _chara_id = 0, bool _preload = false)
	{
		if (m_cur_quest == null) return;
		GDSQuestTalk.QuestTalk qt = GameDataManager.QuestTalk.SearchQuestTalk(m_cur_quest.id);
		if (qt == null) return;
		if (_chara_id != 0)
		{
			foreach (var tk in m_talker_list.Values)
			{
				if (tk.chara_base.id == _chara_id)
				{
					m_talker_list.Add(GDSTalkText.TALKER_TYPE.SELF, tk);
					break;
				}
			}
		}
		m_coroutiner.Start(ExecuteTalk(_preload));
	}
	
	public void Quest_FinishTalk()
	{
		if (m_cur_quest != null)
		{
			Quest_UpdatePhase(m_cur_quest.id, m_talk_id);
		}
		MenuLayerManager.DecLayer();
	}
	
	/// <summary>
	/// Records that this talk of the quest has been seen, unless in check mode.
	/// </summary>
	private void Quest_UpdatePhase(uint _quest_id, uint _talk_id)
	{
		// チェックモードならスルー
		if (IsCheckMode) return;
		
		GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.QUEST_TALK, new object[]{ _quest_id, _talk_id });
	}
	
	/// <summary>
	/// Runs only when the quest has a REPORTED NPC, a SELF talker exists, and the quest status is
	/// ACHIEVE. After a tap it shows the quest card; a Complete telop then removes the active
	/// quest.
	/// </summary>
	private IEnumerator Quest_CheckProgress()
	{
		// チェックモードならスルー
		if (IsCheckMode)
		{
			yield break;
		}
		
		if (m_cur_quest == null) yield break;
		
		GDSQuestConfig.Npc rep_npc = m_cur_quest.SearchNpc(GDSQuestConfig.NPC_TYPE.REPORTED);
		if (rep_npc == null) yield break;

		if (!m_talker_list.ContainsKey(GDSTalkText.TALKER_TYPE.SELF)) yield break;

		Talker self = m_talker_list[GDSTalkText.TALKER_TYPE.SELF];

		GDDQuestStatus.BaseStatus b_st = PlayDataManager.QuestStatus.GetBaseStatus(m_cur_quest.id);
		if (b_st == null || b_st.PhaseType != GDDQuestStatus.PHASE.ACHIEVE) yield break;
		
		yield return m_coroutiner.StartChild(WaitTouch());

		QuestCard.Telop telop =  QuestCard.Telop.Complete;
		
		// Transport quests that have not yet shown their achieve telop show Achieve instead of
		// Complete, and stay active.
		if (m_cur_quest.type == GDSQuestConfig.TYPE.TRANSPORT)
		{
			GDDQuestStatus.ActiveStatus act_st = PlayDataManager.QuestStatus.SearchActiveStatus(m_cur_quest.id);
			if (!act_st.is_showed_achieve)
				telop = QuestCard.Telop.Achieve;
		}
		
		MenuResourceManager.LoadResource(RES_QUEST_CARD_VIEWER, 0);
		
		while (!MenuResourceManager.IsLoadedResource(RES_QUEST_CARD_VIEWER))
			yield return null;

		// The card instance is created and then its resource is released right away.
		QuestCardUIRoot	quest_card_root = MenuResourceManager.CreateGameObject<QuestCardUIRoot>(RES_QUEST_CARD_VIEWER);
		
		MenuResourceManager.RemoveResource(RES_QUEST_CARD_VIEWER);
				
		quest_card_root.transform.parent = transform.root;		
		quest_card_root.transform.localPosition = new Vector3(100f, 0f, 0f);

		quest_card_root.ViewQuestProgress(
			m_cur_quest.id, 
			telop, 
			0f,
			QuestCardUIRoot.AppearType.Fade 
		);

		while (quest_card_root.IsViwing) 
			yield return null;
		
		Destroy(quest_card_root.gameObject);

		if (telop == QuestCard.Telop.Complete)
		{
			// 親クエストのクリア
			GameDataManager.QuestConfig.RemoveActiveQuest(m_cur_quest.id, true);
		}
	}
	
	/// <summary>
	/// Loads the NPC's currently selected talk. A missing NPC or talk sets Empty and loads nothing.
	/// </summary>
	public void Normal_LoadTalkText(uint _chara_id, uint _npc_key, uint _town_id)
	{
		GDSNPCTalk.NPCTalk npctalk = NPCTalk.SearchNPCTalk(_npc_key);
		
		if (npctalk == null)
		{
			m_state = State.Empty;
			return;
		}
		
		GDSNPCTalk.TalkInfo talk = npctalk.SelectCurrentTalk();
		
		if (talk == null)
		{
			m_state = State.Empty;
			return;
		}
		
		m_coroutiner.StartImmediate(__Normal_LoadTalkText(_chara_id, delegate()
		{
			GDSTalkText.LoadNormalTalk(TalkTextType, _chara_id, _town_id, talk.talk_id); 
		}));
	}
	
	/// <summary>
	/// The load variants below differ only in the loader call passed to __Normal_LoadTalkText.
	/// </summary>
	public void Normal_LoadTalkText_ID(uint _chara_id, uint _map_id, uint _talk_id)
	{
		m_coroutiner.StartImmediate(__Normal_LoadTalkText(_chara_id, delegate()
		{
			GDSTalkText.LoadNormalTalk(TalkTextType, _chara_id, _map_id, _talk_id); 
		}));
	}
	
	public void Commonl_LoadTalkText(uint _chara_id, uint _talk_id)
	{
		m_coroutiner.StartImmediate(__Normal_LoadTalkText(_chara_id, delegate()
		{
			GDSTalkText.LoadCommonTalk(TalkTextType, _chara_id, _talk_id); 
		}));
	}

	public void Princess_LoadTalkText(uint _chara_id, uint _talk_id)
	{
		m_coroutiner.StartImmediate(__Normal_LoadTalkText(_chara_id, delegate()
		{
			GDSTalkText.LoadPrincessTalk(TalkTextType, _chara_id, _talk_id);
		}));
	}

	public void Field_LoadTalkText(uint _chara_id, uint _talk_id, uint _field_id)
	{
		m_coroutiner.StartImmediate(__Normal_LoadTalkText(_chara_id, delegate()
		{
			GDSTalkText.LoadFieldTalk(TalkTextType, _chara_id, _talk_id, _field_id);
		}));
	}

	/// <summary>
	/// Clears any quest and all talkers, runs the given loader, and waits for game data. The given
	/// character becomes SELF, the other speakers are added, the background is loaded, and then
	/// Ready is set.
	/// </summary>
	private IEnumerator __Normal_LoadTalkText(uint _chara_id, System.Action _on_load)
	{
		m_cur_quest = null;
		m_state = State.Loading;
		m_talker_list.Clear();
		bool is_complete = false;

		_on_load();
		
		while (GameDataManager.IsLoadingGameData) yield return null;
		
		GDSCharaConfig.CharaBase chara_base = GameDataManager.CharaConfig.SearchCharaBase(_chara_id);
		if (chara_base != null) 
		{
			Talker talker = new Talker();
			talker.chara_base = chara_base;
			m_talker_list.Add(GDSTalkText.TALKER_TYPE.SELF, talker);
		}
		
		// Started as a separate coroutine and polled by handle until it finishes.
		int hdl = m_coroutiner.Start(AddNotMemberNPC(m_talker_list));
		while (m_coroutiner.IsExist(hdl)) yield return null;
		
		yield return m_coroutiner.StartChild(LoadBG());

		is_complete = true;
		
		if (is_complete)
		{
			m_state = State.Ready;
		}
		else
		{
			m_state = State.Empty;
		}
	}
	
	public void Normal_StartTalk()
	{
		m_coroutiner.Start(ExecuteTalk());
	}
	
	/// <summary>
	/// Sets up a friend chat: background, both players' icons, zero clip softness and the history.
	/// With no history, dragging stays off until Chat_AddWord enables it.
	/// </summary>
	public IEnumerator Chat_Build(MenuFriend.FriendInfoSet _friend_data, MenuFriend_Chat.WordData[] _past_word)
	{
		yield return m_coroutiner.StartChild(LoadBG());
		m_chat_friend_data = _friend_data;
		
		UIDraggablePanel drg_pnl = m_objects.panelMsg.GetComponent<UIDraggablePanel>();
		// When the drag spring finishes, the peak check is rearmed and OnDragFinished is called,
		// so that callback must be set before a drag ends.
		drg_pnl.onSpringFinished = () => { m_chat_update_peak_is_over = false; OnDragFinished(); };
		/* アイコンのロード */
		m_chat_icn_ctx_mine = m_objects.merge.DownloadCharaImageRequest(PlayDataManager.PlayerData.PlayerStatus.PlayerID);
		m_chat_icn_ctx_friend = m_objects.merge.DownloadCharaImageRequest(_friend_data.m_info.player_id);

		m_objects.panelMsg.clipSoftness = Vector2.zero;
		if (m_draggable_panel)
		{
			m_windws_bounds = m_draggable_panel.bounds;
		}
		
		if (_past_word == null || _past_word.Length == 0)
		{
			m_draggable_panel.enabled = false;
			yield break;
		}
		
		int word_num = _past_word.Length;
		for (int i = 0; i < word_num; i++)
		{
			__Chat_BuildWord(ref _past_word[i]);
		}
		// Waits one frame after building the history before jumping to its newest entry.
		yield return null;
		
		ScrollToNewestWindow_Immidiate();
	}
	
	public IEnumerator Chat_AddWord(MenuFriend_Chat.WordData _word_data)
	{
		m_draggable_panel.enabled = true;
		
		MenuCommonTalkNPC talk_npc = __Chat_BuildWord(ref _word_data);
			
		SoundManager.Play(SND_TYP.SE, SE_WIN_CREATE, 1.0f);
			
		yield return m_coroutiner.StartChild(ScrollToNewestWindow());
	}
	
	/// <summary>
	/// Own words become right-side player balloons with the player's name and icon, and the
	/// friend's words left-side normal ones. Each shows at once without typing and is placed at the
	/// bottom of the log.
	/// </summary>
	public MenuCommonTalkNPC __Chat_BuildWord(ref MenuFriend_Chat.WordData _word)
	{
		MenuCommonTalkNPC talk_npc = Instantiate(m_PrefabTalkNPC) as MenuCommonTalkNPC;
		if (!talk_npc) return null;
		
		talk_npc.NPC.SprCharaScale = new Vector3(84, 84, 1);

		talk_npc.CreateCharaIcon(
			_word.m_is_my_word ? m_chat_icn_ctx_mine : m_chat_icn_ctx_friend,
			m_objects.merge,
			false,
			_word.m_is_my_word ? MenuCommonTalkNPC.Type.ChatR : MenuCommonTalkNPC.Type.ChatL
		);

		talk_npc.SetupName(_word.m_is_my_word ? PlayDataManager.PlayerData.PlayerStatus.Name : m_chat_friend_data.m_info.name, m_fontBody);

		talk_npc.SetupDate(_word.m_date);
		
		talk_npc.NPCEmotion = MenuCommonNPC.EMOTION.NORMAL;
		talk_npc.SetupWindow(
			_word.m_is_my_word ? MenuCommonTalkWindow.WindowType.Player : MenuCommonTalkWindow.WindowType.Normal,
			_word.m_is_my_word ? MenuCommonTalkWindow.Direct.Right : MenuCommonTalkWindow.Direct.Left,
			_word.m_string,
			m_fontTalk,
			false,
			_word.m_is_my_word ? MenuCommonTalkNPC.Type.ChatR : MenuCommonTalkNPC.Type.ChatL
		);
		if (_word.m_is_my_word)
		{
			talk_npc.TalkWin.SetDirectOffset(new Vector2(0f, m_params.PlayerDirectHeightOffset));
		}
		talk_npc.ShowWindow(false, false);

		MoveNewestPosition(talk_npc, _word.m_is_my_word ? TalkPosition.Right : TalkPosition.Left);
		m_prev_talk_npc = m_cur_talk_npc;
		m_cur_talk_npc = talk_npc;
		return talk_npc;
	}
	
	private IEnumerator FlowTelop(TalkInfo _talk_info)
	{
		// UI control is off while the telop animates and comes back on at the end.
		GameManager.DisableUIControl();

		m_objects.labelTelop.text = _talk_info.text;
		Transform telop_parent = m_objects.labelTelop.transform.parent;
		
		telop_parent.gameObject.SetActive(true);

		Vector3 telop_pos = Vector3.zero;
		// The telop's parent starts half a screen down and then plays the Telop05 animation until
		// it stops.
		telop_pos.y = -Common.UI.ScreenHalf.y;

		telop_parent.localPosition = telop_pos;

		MenuCommonAnimation anm = GameManager.AddComponentNoDuplication<MenuCommonAnimation>(telop_parent.gameObject);
		if (anm)
		{	
			anm.PlayList = new MenuCommonAnimation.AnimationType[]{ MenuCommonAnimation.AnimationType.Telop05 };
			anm.PlayListIndex = 0;
			anm.RefreshTween();
			while(anm.IsRunning && !Debug_IsFastForward)
			{
				yield return null;
			}
		}
		
		telop_parent.gameObject.SetActive(false);
		
		GameManager.EnableUIControl();
	}
	
	/// <summary>
	/// Builds the player's reply button, locked, with drags passed to the log panel. It is parented
	/// to a free button null, if one exists, and its text types in through InputText.
	/// </summary>
	private MenuCommonButton CreateTalkButton(string _text, bool _collider_fit_screen = false)
	{
		MenuCommonButton talk_btn = Instantiate(m_talk_button) as MenuCommonButton;
		if (!talk_btn) return null;
			
		talk_btn.Object = gameObject;
		talk_btn.IsButtonLock = true;
		
		UILabel label = talk_btn.GetComponentInChildren<UILabel>();
		
		if (label)
			label.font = m_fontBody;
		
		UIDragPanelContents drg_pnl = talk_btn.gameObject.AddComponent<UIDragPanelContents>();
		if (drg_pnl)
		{
			drg_pnl.draggablePanel = m_draggable_panel;
		}
		
		GameObject btn_null = GetUnusedBtnNull();
		if (btn_null)
		{
			talk_btn.transform.parent = btn_null.transform;
			talk_btn.transform.localPosition = Vector3.zero;
			talk_btn.transform.localScale = Vector3.one;
			talk_btn.PushPos = talk_btn.transform.localPosition;
			talk_btn.ColliderFitScreen = _collider_fit_screen;
		}

		m_coroutiner.StartImmediate(InputText(label, _text));
		
		return talk_btn;
	}
	
	private IEnumerator InputText(UILabel _label, string _text)
	{
		if (!_label || string.IsNullOrEmpty(_text)) yield break;
	
		MenuCommonTalkMessage text_progress = _label.GetComponent<MenuCommonTalkMessage>();
		
		if (text_progress == null) yield break;

		_label.text = string.Empty;
		
		// Waits 0.1 seconds, or less if tapped, then types the text; a tap completes it at once.
		float time = 0.1f;
		while (time > 0.0f && !IsSkip)
		{
			time -= Time.deltaTime;
			yield return null;
		}
		
		text_progress.Play(_text, 0f);
		
		while (text_progress.CurRate < 1f)
		{
			if (IsSkip)
			{
				text_progress.CurRate = 1f;
				break;
			}

			_label.text = text_progress.CurText;

			yield return null;
		}

		_label.text = text_progress.CurText;
	}
	
	private GameObject GetUnusedBtnNull()
	{
		if (m_objects.buttonNull00 && m_objects.buttonNull00.transform.childCount == 0)
		{
			return m_objects.buttonNull00;
		}

		if (m_objects.buttonNull01 && m_objects.buttonNull01.transform.childCount == 0)
		{
			return m_objects.buttonNull01;
		}

		return null;
	}
	
	private void DeleteButton()
	{
		if (m_objects.buttonNull00)
		{
			DeleteButton(m_objects.buttonNull00.transform);
		}

		if (m_objects.buttonNull01)
		{
			DeleteButton(m_objects.buttonNull01.transform);
		}
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so the children stay reachable by index
	/// throughout this loop.
	/// </summary>
	private void DeleteButton(Transform _btn_null)
	{
		if (!_btn_null)
			return;

		for (int i = 0, icnt = _btn_null.childCount; i < icnt; ++i)
		{
			Transform ch = _btn_null.GetChild(i);
				
			if (ch)
			{
				Destroy(ch.gameObject);
			}	
		}
	}

	/* コマンド連携 */
	public void Jump(uint _sel)
	{
		// Finds the first line with the given sel and non-empty text, and sets m_idx one before it
		// and m_sel to its sel. With no match, the cursor is left unchanged.
		int num = TalkText.TalkTextCnt;
		
		for (uint i = 0u; i < num; i++)
		{
			GDSTalkText.TalkText talk_text = TalkText.GetTalkText(i);
			
			if (talk_text == null) continue;
			
			if (talk_text.sel == _sel && !string.IsNullOrEmpty(talk_text.text))
			{
				m_idx = i - 1;
				m_sel = (uint)talk_text.sel;
				break;
			}
		}
	}

	public IEnumerator ViewQuestCard(uint _quest_id, uint _sel01, uint _sel02, bool _accept, bool _is_eff)
	{
		// Check mode skips the card and takes the accept branch directly.
		if (IsCheckMode)
		{
			Jump(_sel01);
			yield break;
		}
		
		MenuLayerManager.IncLayer(true);

		while (MenuFade.IsPlaying())
		{
			yield return null;
		}

		MenuResourceManager.LoadResource(RES_QUEST_CARD_VIEWER, 0);

		while (!MenuResourceManager.IsLoadedResource(RES_QUEST_CARD_VIEWER))
			yield return null;

		QuestCardUIRoot	quest_card_root = MenuResourceManager.CreateGameObject<QuestCardUIRoot>(RES_QUEST_CARD_VIEWER);

		MenuResourceManager.RemoveResource(RES_QUEST_CARD_VIEWER);
				
		quest_card_root.transform.parent = transform.root;		
		quest_card_root.transform.localPosition = new Vector3(100f, 0f, 0f);
		// Declining from this call leaves the quest data unchanged, and a quest already active is
		// shown view-only.
		quest_card_root.IsDontChangeQuestData = !_accept;

		MenuLayerManager.SetTagInHierarchy(quest_card_root.gameObject);

		QuestCardUIRoot.ViewType type = QuestCardUIRoot.ViewType.Accept;
		
		if (PlayDataManager.QuestStatus.SearchActiveStatus(_quest_id) != null)
		{
			type = QuestCardUIRoot.ViewType.ViewOnly;
		}

		quest_card_root.IsShowGettingTransItem = _is_eff;
		quest_card_root.ViewQuestCard(
			_quest_id, 
			type,
			QuestCardUIRoot.AppearType.Fade
		);
	
		while (quest_card_root.IsViwing) 
			yield return null;
		
		GameManager.EnableUIControl();

		m_qst_card_reply = quest_card_root.PushedButton;
		
		Destroy(quest_card_root.gameObject);
		
		// uint.MaxValue means no reply: only Accept or Reject jumps, and Accept also sets
		// IsAcceptQuest.
		uint next_sel = uint.MaxValue;
		
		if (m_qst_card_reply == QuestCardUIRoot.ButtonType.Accept)
		{
			next_sel = _sel01;
			IsAcceptQuest = true;
		}
		else if (m_qst_card_reply == QuestCardUIRoot.ButtonType.Reject)
		{
			next_sel = _sel02;
		}

		if (next_sel != uint.MaxValue)
		{
			Jump(next_sel);
		}

		MenuLayerManager.DecLayer();
	}

	public void AddItemResult(uint _item_id, int _val)
	{
		// The item is added to the local inventory immediately and also queued, so RequestGetItem
		// can report it to the server later. A negative value adds its size, the count that
		// RequestGetItem reports.
		PlayDataManager.InventoryStatus.AddItem(_item_id, (uint)Mathf.Abs(_val), ADD_ITEM_ATTR_BIT.NONE);

		ItemResult item_res = new ItemResult();
		item_res.item_id = _item_id;
		item_res.val = _val;

		m_item_result_list.Add(item_res);
	}

	public void ReserveQuestTalk(uint _quest_id, uint _talk_id)
	{
		print("【次のクエスト会話を予約】 クエストID：" + _quest_id + ", 会話ID："+ _talk_id);
		ReserveQuestTalkInfo info = new ReserveQuestTalkInfo(_quest_id, _talk_id);
		m_qst_rsv_list.Add(info);
	}

	/// <summary>
	/// Adds the shake component at most once and puts the panel back at its starting position when
	/// the shake completes.
	/// </summary>
	public void ShakeWindow(float _sec, float _wave_num, float _wave_value)
	{
		MenuShake menu_shake = GameManager.AddComponentNoDuplication<MenuShake>(m_objects.transMsgPanel.gameObject);
		
		if (menu_shake == null)
		{
			return;
		}
		
		Vector3 pos_org = menu_shake.transform.localPosition;

		menu_shake.OnComplete = delegate()
		{
			menu_shake.transform.localPosition = pos_org;
		};
		
		menu_shake.PlayRandom(menu_shake.transform.localPosition, false, _wave_num, _sec, _wave_value);
	}
	
	public void SetEnableDraggablePanel(bool _enable)
	{
		if (m_draggable_panel)
		{
			m_draggable_panel.enabled = _enable;
		}
	}
	
	/// <summary>
	/// Duplicate letter ids are ignored, unlike runes.
	/// </summary>
	public void ReserveSendLetterResult(uint _letter_id)
	{
		if (m_send_letter_list.Contains(_letter_id))
			return;

		m_send_letter_list.Add(_letter_id);
	}

	/// <summary>
	/// All four event handlers only return CONTINUE.
	/// </summary>
	private MenuEventManager.EventResult OpenBagMenu(GameObject _obj, ref GameObject[] _act_obj, ref System.Object[] _sys_param, ref System.Object[] _user_param)
	{
		return MenuEventManager.EventResult.CONTINUE;
	}

	private MenuEventManager.EventResult CloseBagMenu(GameObject _obj, ref GameObject[] _act_obj, ref System.Object[] _sys_param, ref System.Object[] _user_param)
	{
		return MenuEventManager.EventResult.CONTINUE;
	}
	private MenuEventManager.EventResult BeginButtonInterrupt(GameObject _obj, ref GameObject[] _act_obj, ref System.Object[] _sys_param, ref System.Object[] _user_param)
	{
		return MenuEventManager.EventResult.CONTINUE;
	}

	private MenuEventManager.EventResult EndButtonInterrupt(GameObject _obj, ref GameObject[] _act_obj, ref System.Object[] _sys_param, ref System.Object[] _user_param)
	{
		return MenuEventManager.EventResult.CONTINUE;
	}

	/// <summary>
	/// For each call in the line to the command found from RunCmdFunc.CommonParam, a non-negative
	/// arg0 plays a voice and a non-empty arg1 plays a motion.
	/// </summary>
	public void TalkVoiceMotionEvent(GDSTalkText.TalkText _talk_text)
	{
		if(_talk_text.cmd_list == null)
		{
			return;
		}

		GDSRunCmdFunc func = GameDataManager.RunCmd.RunCmdFunc as GDSRunCmdFunc;
		GDSRunCmd.Cmd cmd = null;
		if(func != null)
			cmd = GameDataManager.RunCmd.SearchCmd(func.CommonParam);
		else
		{
			return;
		}

		foreach(GDSRunCmd.CallInfo call_info in _talk_text.cmd_list)
		{
			if(call_info.cmd_id == cmd.id)
			{
				if(call_info.args.Length > 0 && call_info.args[0].IntValue >= 0)
				{
					Debug.Log("Play Voice "+ call_info.args[0].IntValue);
					if(OnPlayVoice != null)
						OnPlayVoice(_talk_text,call_info.args[0].IntValue);
				}
				if(call_info.args.Length > 1 && !string.IsNullOrEmpty(call_info.args[1].StringValue))
				{
					Debug.Log("Play Motion "+ call_info.args[1].StringValue);
					if(OnPlayCharaMotion != null)
						OnPlayCharaMotion(_talk_text,call_info.args[1].StringValue);
				}
				// With a motion and a positive arg2, talk holds for arg2 / 30 seconds; for
				// example, 45 holds 1.5 seconds. Otherwise the hold flag is cleared.
				if(call_info.args.Length > 2 && !string.IsNullOrEmpty(call_info.args[1].StringValue) && call_info.args[2].FloatValue > 0f)
				{
					Debug.Log("Motion Wait Begin "+ call_info.args[2].FloatValue +" Frame");
					IsForceStop = true;
					m_coroutiner.Start(Common.Enumerator.DelayCall(()=>
					{
						IsForceStop = false;
						Debug.Log("Motion Wait End");
					},call_info.args[2].FloatValue / 30.0f));
				}
				else
				{
					IsForceStop = false;
				}
			}
		}
	}
}
