/*
 * Runs a town bar menu in which an NPC talks to the player, pays out stored money and job
 * experience, lists hired characters with friend requests, sends an introduce request, edits a
 * short message, and opens a party-out screen. Each screen flow is an IEnumerator sequence picked
 * by SequenceType from m_seq_list and driven by m_coroutine, which Update advances once per frame.
 * Build must run before Open, because Open reads m_setup_param and the sequences need the loaded
 * resources, the NPC and the received data. Button handlers either start a new sequence, which
 * stacks the running one, or set the current sequence back to Continue to end its wait loop.
 * Network replies land in m_receive through Request/Build method pairs polled by
 * WaitRequestComplete, and Close and OneWord report to the caller through m_OnCloseBegin and
 * m_OnEnd.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Common;

/// <summary>
/// Only one sequence is current at a time; a sequence started on top of another suspends it on
/// m_seq_info_stack until the newer one returns.
/// </summary>
public class TownBarMaster : MonoBehaviour
{
	//----------------------------------------------
	// public.

	// Initialize parameter
	public class SetupParam
	{
		/// <summary>
		/// Read by Sequence_Build and Open: false skips the network requests during Build and makes
		/// Open run only the OneWord sequence instead of the full menu.
		/// </summary>
		public bool m_is_menu_enable;					// メニュー機能を有効にするか
		/// <summary>
		/// May be null, in which case NpcSetting and ChangeNpcMessage return without touching any
		/// NPC.
		/// </summary>
		public PlazaChara m_PlazaChara;					// NPCキャラクタ
		/// <summary>
		/// Supplies m_appear_pos.pos[0], the local position the NPC takes inside NpcPanel while the
		/// menu is open.
		/// </summary>
		public TownBar.NpcInfo m_npc_info;				// npc_info.
		public uint m_map_id;							// 地図ID.
	}

	// Result info
	public class ResultInfo
	{
		/// <summary>
		/// Copied from ActionStatus.is_exp_exist when Close starts; GetExp clears that flag once it
		/// runs to the end, so after a full reward collection this is false.
		/// </summary>
		public bool is_exp_exist;						// 経験値情報をリザルトが受け取ったかどうか
	}

	//----------------------------------------------
	// スタティック定数

	// リソース
	private const string MENU_RES_NEXT_ICON				= "NextIcon";					// 画面下に表示する「キーを押してください」の矢印
	/// <summary>
	/// Every resource key here is loaded in LoadResource and removed in UnloadResource, so a new
	/// key must be added to both lists.
	/// </summary>
	private const string MENU_RES_TOUCH_WAIT_WIN		= "TouchWaitWindow";			// 画面タップ待ち
	private const string MENU_RES_YES_NO_WIN			= "YesNoWindow";				// Yes / No 選択ウィンドウ
	private const string MENU_RES_MAIN_STATUS			= "MainMenuMyCharaMainStatus";	// プレイヤーの顔やHPなどを表示
	private const string MENU_RES_RESULT				= "MenuBattleResult";			// 戦闘終了時のようにプレイヤーのレベルアップを確認する
	private const string MENU_RES_PARTY_OUT				= "PartyOut";					// 別れる

	// ウィンドウのサイズ単位
	private const float EXPWIN_SIZE_UNIT				= 30f;	
	/// <summary>
	/// EXPWIN_SIZE_UNIT_2 is the height added to the exp window and the row spacing per extra job,
	/// while EXPWIN_SIZE_UNIT moves the offset and the next icon. With 3 jobs: offset y is -540 +
	/// 2*30 = -480, window height 248 + 2*60 = 368, rows sit 0, 60 and 120 below the template, and
	/// the next icon at -776 - 60 = -836.
	/// </summary>
	private const float EXPWIN_SIZE_UNIT_2				= 60f;

	// ひとことメッセージの最大文字数
	private const int MESSAGE_MAX_LENGTH				= 15;

	//----------------------------------------------
	// インナークラス

	// オブジェクトセット
	[System.Serializable] private class ObjectSet
	{
		/// <summary>
		/// Turned on by Open and OneWord and off again when Close or OneWord finishes.
		/// </summary>
		public GameObject m_MenuRootObj;
		/// <summary>
		/// Kept active for the whole of PlaySendFriendRequest, from before the confirmation window
		/// until both windows are destroyed.
		/// </summary>
		public GameObject m_TopBlackBoard;
		public UIPanel m_BgPanel;
		public UIPanel m_NpcPanel;
		/// <summary>
		/// May be left empty; Sequence_Build then creates it from the PartyOut resource. Reset and
		/// PartyOutPanel dereference it, so Build has to finish before Open.
		/// </summary>
		public MenuPartyOut m_MenuPartyOut;

		public ObjectSet_TopPanel m_SetTopPanel = new ObjectSet_TopPanel();
		public ObjectSet_ExpPanel m_SetExpPanel = new ObjectSet_ExpPanel();
		public ObjectSet_HirePanel m_SetHirePanel = new ObjectSet_HirePanel();
		public ObjectSet_Introduce m_SetIntroduce = new ObjectSet_Introduce();
		public ObjectSet_Message m_SetMessage = new ObjectSet_Message();

		/// <summary>
		/// Font handed to the NPC talk window by ChangeNpcMessage.
		/// </summary>
		public UIFont m_MessageFont;
		/// <summary>
		/// These two fonts are only passed through to MenuPartyOut.Show in Sequence_PartyOut.
		/// </summary>
		public UIFont m_FontSkip24;
		public UIFont m_FontRodin24;
	}

	// オブジェクトセット / メニュー上画面
	[System.Serializable] private class ObjectSet_TopPanel
	{
		public UIPanel m_TopPanel;

		/// <summary>
		/// Both icons are switched on or off by TopButtonIconSetting from the received action
		/// status.
		/// </summary>
		public UISprite m_IconExp;
		public UISprite m_IconIntroduce;
	}

	// オブジェクトセット / 経験値表示ウィンドウ
	[System.Serializable] private class ObjectSet_ExpPanel
	{
		public UIPanel m_ExpPanel;

		public Transform m_Offset;
		public UISprite m_Window;

		public UILabel m_MoneyLabel;

		/// <summary>
		/// Template row cloned once per job in ExpWindowSetting, which writes m_JobSetIcon and
		/// m_JobsetLabel just before each clone; the clones are tracked in m_JobExpSetList and
		/// destroyed by Reset.
		/// </summary>
		public GameObject m_JobSetTemplate;
		public UISprite m_JobSetIcon;
		public UILabel m_JobsetLabel;
	}
	
	// オブジェクトセット / 仲間一覧ウィンドウ
	[System.Serializable] private class ObjectSet_HirePanel
	{
		public GameObject m_PanelSet;
		public UIPanel m_HirePanel;
		public UIPanel m_ScrollPanel;

		public UILabel m_FriendCurLabel;
		public UILabel m_FriendMaxLabel;

		/// <summary>
		/// Its add, remove and reset callbacks are pointed at OnHireListAdd, OnHireListRemove and
		/// OnHireListReset by HireListSetting, which also sets ObjectNum to the hire list length.
		/// </summary>
		public MenuCommonConveyor m_Conveyor;
		/// <summary>
		/// Prototype that CreateStockHire instantiates to fill m_hire_stock.
		/// </summary>
		public TownBarMaster_HireListItem m_ListItemTemplate;

		/// <summary>
		/// Start sets its UI atlas shader; also exposed as TexMergeSys.
		/// </summary>
		public TextureMergeSystem m_TextureMergeSystem;
	}

	// オブジェクトセット / 紹介状況ウィンドウ
	[System.Serializable] private class ObjectSet_Introduce
	{
		public UIPanel m_IntroducePanel;

		public UILabel m_MessageLabel;
		public UILabel m_PrevJobNameLabel;
		public UILabel m_PrevJobLvLabel;
		public UILabel m_CurJobNameLabel;
		public UILabel m_CurJobLvLabel;
		public UISprite m_PrevJobIcon;
		public UISprite m_CurJobIcon;

		/// <summary>
		/// Faded out while the introduce result window is up and faded back in after it is
		/// dismissed.
		/// </summary>
		public GameObject m_Buttons;
	}

	// オブジェクトセット / ひとことメッセージ変更ウィンドウ
	[System.Serializable] private class ObjectSet_Message
	{
		public UIPanel m_MessagePanel;

		public UILabel m_MessageLabel;
		public UISprite m_MessageArea;

		/// <summary>
		/// Activated when the edit area is clicked and deactivated by a click outside it.
		/// </summary>
		public GameObject m_KeyboardRoot;
		public SoftwareKeyboard m_Keyboard;
	}

	// シーケンス情報
	private class SequenceInfo
	{
		public SequenceType	type;			// シーケンスタイプ
		public SequenceState state;			// シーケンス状態
		/// <summary>
		/// Snapshot of GameManager.IsEnableUIControl taken when another sequence starts on top of
		/// this one, and restored when that sequence returns.
		/// </summary>
		public bool control;				// UIコントロールなど、切り替える前の状態
	}

	// npc一時保存クラス
	private class NpcTemp
	{
		/// <summary>
		/// Saved by NpcSetting(true) so NpcSetting(false) can put the NPC back under its old parent
		/// with its old local transform.
		/// </summary>
		public Transform	m_parent;
		public Vector3		m_position = Vector3.zero;
		public Vector3		m_scale = Vector3.one;
		public Quaternion	m_rotation = Quaternion.identity;
	}

	// ひとことメッセージ編集状態
	public enum MessageEditState
	{
		/// <summary>
		/// Sequence_Message loops while the state is Editing; CheckEnableMessage sets Success and
		/// OnBackButtonClick_Message sets Cancel.
		/// </summary>
		Editing,											// 現在編集中
		Success,											// 決定
		Cancel,												// キャンセル
	}

	// メッセージ編集情報
	private class MessageEditInfo
	{ 
		public MessageEditState m_state;
		public string m_message;
	}

	// フレンド申請結果情報
	private class FriendRequestResult
	{
		/// <summary>
		/// One entry per requested player id; an entry stays null when no response object arrived
		/// for its index.
		/// </summary>
		public string m_player_id;
		public bool m_is_success;
	}

	//----------------------------------------------
	// 送信

	public class NetSend
	{
		/// <summary>
		/// Filled by BuildSendIntroduceInfo from the received message and the player status before
		/// each introduce request.
		/// </summary>
		public class IntroduceInfo
		{
			public string message;
			public GDDCharaStatus status;
		}

		public IntroduceInfo m_introduce_info;

		// 紹介の結果コード
		public enum IntroduceResult
		{
			/// <summary>
			/// None is the waiting marker that Sequence_Introduce_Exe polls on. The other values
			/// are used as the index into the bar_introduce_result text, so Success, DayLimit and
			/// ExpExist must keep indexes 0, 1 and 2.
			/// </summary>
			None = -1,

			Success = 0,			// 紹介成功
			DayLimit,				// 紹介回数オーバー
			ExpExist,				// 経験値が残っている
		}
	}

	//----------------------------------------------
	// 受信

	public class NetReceive
	{
		/// <summary>
		/// is_exp_exist is written by BuildExpInfoFromPlayerData and cleared at the end of GetExp;
		/// TopButtonIconSetting reads both flags for the top icons.
		/// </summary>
		public ActionStatus m_action_status = new ActionStatus();
		/// <summary>
		/// Replaced by BuildExpInfoFromPlayerData; AdjustExpSingle then rewrites each
		/// jobsets[i].exp with the amount actually gained.
		/// </summary>
		public ExpInfo m_exp_info = new ExpInfo();
		/// <summary>
		/// chara_list starts null and is replaced by BuildHireInfo, which stores an empty array
		/// rather than null when the reply is missing or empty.
		/// </summary>
		public HireInfo m_hire_info = new HireInfo();
		/// <summary>
		/// Replaced by BuildIntroduceInfo; BuildBarMessage then overwrites its message with the
		/// separately requested one.
		/// </summary>
		public IntroduceInfo m_introduce_info = new IntroduceInfo();

		public class ActionStatus
		{
			public bool is_exp_exist;
			public bool is_enable_introduce;
		}

		public class ExpInfo
		{
			public uint money;
			public JobExpSet[] jobsets;
		}

		public class HireInfo
		{
			public HireCharaInfo[] chara_list;

			public class HireCharaInfo
			{
				public string player_id;
				public string name;
				public byte lv;
				public GameDataCommon.JOB job;
				public uint money;
				public JobExpSet jobset;
				/// <summary>
				/// Starts as None when built from the server list, is set by RequestFriendInfo, and
				/// moves from None to Request after a successful friend request.
				/// </summary>
				public FriendStatus friend;
				public uint[] title;
			}
		}

		public class IntroduceInfo
		{
			public GameDataCommon.JOB job;
			public byte lv;
			public string message;
		}

		// フレンド状態
		public enum FriendStatus
		{
			None,				// フレンドがいない(ネット用語で言うリクエストを出せる状態)
			Friend,				// フレンド
			Request,			// 申請中。(受け取ったとかではない)
			/// <summary>
			/// RequestFriendInfo also uses Block when the other player has a pending request toward
			/// this player, not only for real blocks.
			/// </summary>
			Block,				// ブロック中(ネット用語で言うリクエストを出しても５日とか経ってないとエラーになる状態)
		}

		// ジョブと経験値のセット
		public struct JobExpSet
		{
			/// <summary>
			/// A struct, so AdjustExpSingle updates it by writing through jobsets[i].exp; changing
			/// a local copy would leave the array untouched.
			/// </summary>
			public GameDataCommon.JOB job;
			public uint exp;
		}
	}

	// Npcの出すメッセージ種別
	private enum NpcMessageType
	{
		/// <summary>
		/// Every value but None is cast to uint and used as the talk text id in ChangeNpcMessage
		/// (Top is 0, ExpExist 1 and so on), so reordering changes which line the NPC says.
		/// </summary>
		None = -1,
		Top,
		ExpExist,
		ExpNotExist,
		Introduce,
		ChangeMessage,
		PartyOut,
	}

	//----------------------------------------------
	// シーケンス

	// シーケンスタイプ
	private enum SequenceType
	{
		/// <summary>
		/// The order must match the array built in Awake, because _RunSequence indexes m_seq_list
		/// with (int)type; Num gives the array length.
		/// </summary>
		Build,
		Open,
		Close,
		GetExp,
		Introduce,
		Introduce_Exe,
		Message,
		PartyOut,
		OneWord,
		Num
	}

	// シーケンス状態
	private enum SequenceState
	{
		/// <summary>
		/// NotCurrent is returned by GetSequenceState for any type that is not on top; a sequence
		/// sets Wait before a wait loop and a back handler sets Continue to release it.
		/// </summary>
		NotCurrent = -1,
		Continue,
		Wait,
	}

	// シーケンス関数の型
	private delegate IEnumerator Sequence();

	//----------------------------------------------
	// inspector,
	[SerializeField] private ObjectSet m_ObjectSet = new ObjectSet();

	//----------------------------------------------
	// local.

	// local plyaer data.
	private System.Collections.Generic.List<GameObject> m_JobExpSetList = new System.Collections.Generic.List<GameObject>();
	private System.Collections.Generic.List<MenuMyCharaMainStatus> m_MainStatusList = new System.Collections.Generic.List<MenuMyCharaMainStatus>();
	/// <summary>
	/// Looked up in Sequence_Build with FindObjectOfType and may be null, so every use is guarded.
	/// </summary>
	private MenuBug m_MenuBag;
	/// <summary>
	/// Parallel to HireInfo.chara_list: slot i holds the row object for character i or null while
	/// that row is not built; it is dropped and rebuilt if the list length changes.
	/// </summary>
	private TownBarMaster_HireListItem[] m_hire_list;
	/// <summary>
	/// Pool of row objects; CreateHireListItem allocates from it and DeleteHireListItem returns
	/// rows to it instead of destroying them.
	/// </summary>
	private MenuCommonConveyorStock<TownBarMaster_HireListItem> m_hire_stock = new MenuCommonConveyorStock<TownBarMaster_HireListItem>();

	// setuped parameter.
	private SetupParam m_setup_param;
	/// <summary>
	/// Null until NpcSetting(true) first runs; NpcSetting(false) reads it to restore the NPC.
	/// </summary>
	private NpcTemp m_npc_temp;
	/// <summary>
	/// Null until the first Message sequence; the keyboard callbacks and the message back handler
	/// ignore input while it is null.
	/// </summary>
	private MessageEditInfo m_msg_edit_info;

	// network data.
	private Coroutiner m_coroutine = new Coroutiner();
	/// <summary>
	/// Holds only the data built for the introduce request.
	/// </summary>
	private NetSend m_send = new NetSend();
	private NetReceive m_receive = new NetReceive();

	// sequence
	private Sequence[] m_seq_list;
	/// <summary>
	/// The sequence on top; SetSequenceState and GetSequenceState act on it alone.
	/// </summary>
	private SequenceInfo m_cur_seq_info;
	private int m_outmember_idx = -1;
	/// <summary>
	/// Suspended sequences, pushed by _RunSequence when a new one starts and popped when it
	/// returns.
	/// </summary>
	private Stack<SequenceInfo> m_seq_info_stack = new Stack<SequenceInfo>();

	// callback.
	private Action<ResultInfo> m_OnCloseBegin;
	/// <summary>
	/// Called with a ResultInfo at the end of Close and with null at the end of OneWord, so a
	/// shared handler must accept null.
	/// </summary>
	private Action<ResultInfo> m_OnEnd;

	//------------------------------------------------
	// プロパティ

	// ビジー状態
	public bool IsBusy
	{
		// Set true by Build and false only at the end of Close or OneWord, so it covers the whole
		// time from building until the menu is gone.
		get;
		set;
	}

	// 構築終了
	public bool IsBuildEnd
	{
		// False from Build until Sequence_Build completes, which includes waiting for resources
		// and, when the menu is enabled, the first network replies.
		get;
		set;
	}

	//------------------------------------------------
	// ロジカルプロパティ

	// NPCパネル
	private UIPanel BgPanel
	{
		get { return m_ObjectSet.m_BgPanel; }
	}

	// NPCパネル
	private UIPanel NpcPanel
	{
		get { return m_ObjectSet.m_NpcPanel; }
	}

	// TOPパネル
	private UIPanel TopPanel
	{
		get { return m_ObjectSet.m_SetTopPanel.m_TopPanel; }
	}

	// TOPパネル
	private UIPanel ExpPanel
	{
		get { return m_ObjectSet.m_SetExpPanel.m_ExpPanel; }
	}

	// IntroducePanel
	private UIPanel IntroducePanel
	{
		get { return m_ObjectSet.m_SetIntroduce.m_IntroducePanel; }
	}

	// MessagePanel
	private UIPanel MessagePanel
	{
		get { return m_ObjectSet.m_SetMessage.m_MessagePanel; }
	}

	// PartyOutPanel
	private UIPanel PartyOutPanel
	{
		// Reads m_MenuPartyOut, so it fails before Sequence_Build has created or been given the
		// party-out screen.
		get { return m_ObjectSet.m_MenuPartyOut.PartyOutPanel; }
	}

	// HirePanel
	private UIPanel HirePanel
	{
		get { return m_ObjectSet.m_SetHirePanel.m_HirePanel; }
	}

	// HireScrollPanel
	private UIPanel HireScrollPanel
	{
		get { return m_ObjectSet.m_SetHirePanel.m_ScrollPanel; }
	}

	// HirePanelSet
	private GameObject HirePanelSet
	{
		get { return m_ObjectSet.m_SetHirePanel.m_PanelSet; }
	}

	// HireListConveyor
	private MenuCommonConveyor HireListConveyor
	{
		get { return m_ObjectSet.m_SetHirePanel.m_Conveyor; }
	}

	// HireListItemTemplate
	private TownBarMaster_HireListItem HireListItemTemplate
	{
		get { return m_ObjectSet.m_SetHirePanel.m_ListItemTemplate; }
	}

	// テクスチャマージ機能
	public TextureMergeSystem TexMergeSys
	{
		get
		{
			return m_ObjectSet.m_SetHirePanel.m_TextureMergeSystem;
		}
	}

	// 女将NPC実態
	private PlazaChara MasterNpc
	{
		get
		{
			// Null before Build has stored a setup param, which lets the NPC helpers skip their
			// work.
			return
				m_setup_param != null ?
				m_setup_param.m_PlazaChara :
				null;
		}
	}

	// 女将Npcパラメータ
	private TownBar.NpcInfo MasterInfo
	{
		get
		{
			return
				m_setup_param != null ?
				m_setup_param.m_npc_info :
				null;
		}
	}

	// マップID
	private uint MapId
	{
		get
		{
			return
				m_setup_param != null ?
				m_setup_param.m_map_id :
				0;
		}
	}

	// Actionの状態
	private NetReceive.ActionStatus ActionStatus
	{
		get { return m_receive.m_action_status; }
	}

	// 経験値情報
	private NetReceive.ExpInfo ExpInfo
	{
		get { return m_receive.m_exp_info; }
	}

	// 仲間情報
	private NetReceive.HireInfo HireInfo
	{
		get { return m_receive.m_hire_info; }
	}

	// 紹介情報
	private NetReceive.IntroduceInfo IntroduceInfo
	{
		get { return m_receive.m_introduce_info; }
	}

	/**
	 * Awake.
	 */
	void Awake()
	{
		// Entries are in SequenceType order; _RunSequence picks a sequence by casting its type to
		// an index into this array.
		m_seq_list = new Sequence[(int)SequenceType.Num]
		{
			Sequence_Build,				// 構築
			Sequence_Open,				// 起動
			Sequence_Close,				// 終了
			Sequence_GetExp,			// 経験値を受け取る
			Sequence_Introduce,			// 仲間の紹介(リストを見る)
			Sequence_Introduce_Exe,		// 仲間の紹介(やっつかるー)
			Sequence_Message,			// ひとことメッセージ変更
			Sequence_PartyOut,			// 仲間と別れる
			Sequence_OneWord,			// ひとことメッセージ
		};
	}

	/**
	 * Start.
	 */
	void Start()
	{
		// UIアトラス用のシェーダを設定する。
		// @memo
		// 現状は固定文字列で良い。
		TexMergeSys.SetUIAtlasShader("Unlit/Transparent Colored");
	}

	/**
	 * Update.
	 */
	void Update()
	{
		// シーケンスを実時間で進める
		m_coroutine.MoveNext();
	}

	/**
	 * 構築します。
	 * (複数回呼んでOKです。いらないと思われる構築は適当に制御します。)
	 */
	public void Build(
		SetupParam _param
	)
	{
		// Can be called again to rebuild: the flags are reset first so callers waiting on
		// IsBuildEnd wait for the new build.
		IsBuildEnd = false;
		IsBusy = true;
		m_setup_param = _param;

		// Dropping the current info and the stack makes Build the bottom sequence, so no earlier
		// UI-control flag is restored when it ends.
		m_cur_seq_info = null;
		m_seq_info_stack.Clear();
		RunSequenceImmediate(SequenceType.Build);
	}

	/**
	 * 女将メニュー、起動
	 */
	public void Open(
		Action<ResultInfo> _OnEnd,
		Action<ResultInfo> _OnCloseBegin
	)
	{
		// 終了コールバック
		m_OnEnd = _OnEnd;

		// 終了開始時コールバック
		m_OnCloseBegin = _OnCloseBegin;

		// メニュー機能が有効な時だけ
		if (m_setup_param.m_is_menu_enable)
		{
			// オープン シーケンスを実行
			RunSequenceImmediate(SequenceType.Open);
		}
		// 一言メッセージモードだけ
		else
		{
			// 一言だけ喋って終わるシーケンスを実行
			RunSequenceImmediate(SequenceType.OneWord);
		}
	}

	/**
	 * 指定のシーケンスを開始
	 */
	private void RunSequence(SequenceType _type)
	{
		// @memo
		// シーケンス関数の引数を別に渡す方法があればコールバックは必要がなくなる。
		m_coroutine.Start(_RunSequence(_type));
	}

	/**
	 * 指定のシーケンスを即時開始
	 */
	private void RunSequenceImmediate(SequenceType _type)
	{
		// @memo
		// シーケンス関数の引数を別に渡す方法があればコールバックは必要がなくなる。
		m_coroutine.StartImmediate(_RunSequence(_type));
	}

	/**
	 * 指定のシーケンスを開始
	 */
	private IEnumerator _RunSequence(SequenceType _type)
	{
		// 指定のシーケンスを作る。
		Sequence NewSeq = m_seq_list[(int)_type];

		// The running sequence keeps its state object on the stack, with the UI-control flag saved
		// so it can be restored when the new one returns.
		if (m_cur_seq_info != null)
		{
			m_cur_seq_info.control = GameManager.IsEnableUIControl();
			m_seq_info_stack.Push(m_cur_seq_info);
		}
		// Each new sequence starts with UI control off; the sequence itself turns it back on when
		// it waits for input.
		GameManager.DisableUIControl();

		SequenceInfo info = new SequenceInfo();
		info.type = _type;
		info.state = SequenceState.Continue;
		m_cur_seq_info = info;

		// シーケンスを進める。
		yield return m_coroutine.StartChild(NewSeq());

		// Restores the parent sequence and its UI-control flag; the bottom sequence leaves control
		// as it set it.
		if (m_seq_info_stack.Count > 0)
		{
			m_cur_seq_info = m_seq_info_stack.Pop();
			GameManager.SetEnableUIControl(m_cur_seq_info.control);
		}
		else
		{
			m_cur_seq_info = null;
		}
	}

	/**
	 * 指定のシーケンスの状態を取得
	 */
	private SequenceState GetSequenceState(SequenceType _type)
	{
		// もし指定したシーケンスが現在のシーケンスでなかったら。
		if (m_cur_seq_info == null || m_cur_seq_info.type != _type)
		{
			return SequenceState.NotCurrent;
		}

		// The stored state is returned only for the sequence on top, so a back handler can only
		// release the sequence currently running.
		return m_cur_seq_info.state;
	}

	/**
	 * 現在実行中のシーケンスの状態を設定
	 */
	private void SetSequenceState(SequenceState _state)
	{
		// Does nothing when no sequence runs, so a stray back press outside a sequence has no
		// effect.
		if (m_cur_seq_info == null)
		{
			return;
		}

		m_cur_seq_info.state = _state;
	}

	/**
	 * 構築します。
	 * (複数回呼んでOKです。いらないと思われる構築は適当に制御します。)
	 */
	private IEnumerator Sequence_Build()
	{
		Debug.Log("[女将メニュー]構築シーケンス開始");

		// 情報要求
		bool wait = false;
		// Network requests are made only when the menu is enabled; the local exp data from player
		// data is built either way.
		if (m_setup_param.m_is_menu_enable)
		{
			wait = true;
			// Runs alongside LoadResource; the callback clears wait, and the loop after the
			// resource load waits for it.
			m_coroutine.Start( RequestFirstInfo(()=>{ wait=false; }) );
		}
		BuildExpInfoFromPlayerData();

		// BagObjectがあれば取得
		m_MenuBag = FindObjectOfType(typeof(MenuBug)) as MenuBug;

		// リソースの読み込み待ち
		yield return m_coroutine.StartChildImmediate(LoadResource());

		// 通信完了待ち
		while (wait)
		{
			yield return null;
		}

		// PartyOutを作っておく
		if (m_ObjectSet.m_MenuPartyOut == null)
		{
			// Built only once; later Builds keep the existing party-out screen.
			m_ObjectSet.m_MenuPartyOut = CreatePartyOut();
		}

		// 構築終了
		IsBuildEnd = true;

		Debug.Log("[女将メニュー]構築シーケンス終了");
	}

	/**
	 * Open
	 */
	private IEnumerator Sequence_Open()
	{
		Debug.Log("[女将メニュー]起動シーケンス開始");
		// Re-disables control inside the sequence; _RunSequence already did it, and the Bag and
		// NPC are set up while input is off.
		GameManager.DisableUIControl();

		// Bag設定
		BagSetting(true);

		// Npc処理開始
		NpcSetting(true);

		// メニュー起動
		m_ObjectSet.m_MenuRootObj.SetActive(true);

		// ウィンドウをリセット
		Reset();

		// 上画面を表示
		m_coroutine.StartImmediate(FadeIn(TopPanel.gameObject));

		// 背景パネルの表示開始待ち
		yield return m_coroutine.StartChildImmediate(FadeIn(BgPanel.gameObject));

		// 台詞を表示
		ChangeNpcMessage(NpcMessageType.Top);

		// Input is only enabled after the background has faded in and the NPC's top line is shown.
		GameManager.EnableUIControl();

		Debug.Log("[女将メニュー]起動シーケンス終了");
	}

	/**
	 * 終了
	 */
	private IEnumerator Sequence_Close()
	{
		Debug.Log("[女将メニュー]終了シーケンス開始");
		GameManager.DisableUIControl();

		// 終了開始時コールバック実行
		ResultInfo result = new ResultInfo();
		// Captured before the close callback so the caller sees whether unclaimed experience is
		// still there.
		result.is_exp_exist = ActionStatus.is_exp_exist;
		if (m_OnCloseBegin != null)
		{
			m_OnCloseBegin(result);
		}

		// 台詞を削除
		ChangeNpcMessage(NpcMessageType.None);

		// The top panel fades out in parallel while the sequence waits only on the background
		// fade.
		m_coroutine.Start( FadeOut(TopPanel.gameObject) );
		yield return m_coroutine.StartChild( FadeOut(BgPanel.gameObject) );

		// リソースの解放。
		yield return m_coroutine.StartChild(UnloadResource());

		// メニュー終了
		m_ObjectSet.m_MenuRootObj.SetActive(false);

		// Bag解除
		BagSetting(false);

		// Npc処理終了
		NpcSetting(false);

		// ビジーを解除
		IsBusy = false;

		// 終了後のコールバック
		if (m_OnEnd != null)
		{
			// Called after resources are unloaded, the root is hidden and IsBusy is false, so the
			// caller may rebuild from here.
			m_OnEnd(result);
		}

		Debug.Log("[女将メニュー]終了シーケンス終了");
	}

	/**
	 * 経験値を受け取る
	 */
	private IEnumerator Sequence_GetExp()
	{
		Debug.Log("[女将メニュー]報酬受け取りシーケンス開始");
		GameManager.DisableUIControl();

		// 経験値情報を受け取っているかどうかをサーバに知らせて経験値情報を取得
		Net.BarStoredAction.ResponseParam_receive_rewards responce = null;
		// The reward request is only sent when there is something to collect; otherwise the exp
		// window shows the locally built data.
		if (ActionStatus.is_exp_exist)
		{
			bool wait = true;
			bool receive_success = false;
			RequestReceiveReward(
				( Net.BarStoredAction.ResponseParam_receive_rewards _responce ) =>
				{
					wait = false;
					// A null response counts as failure, and responce stays null so AdjustExp is
					// skipped.
					receive_success = (_responce != null && _responce.is_ok);
					responce = _responce;
				}
			);

			while (wait)
			{
				yield return null;
			}

			// On failure the sequence returns before hiding anything, so the top screen stays and
			// input is enabled again.
			if (!receive_success)
			{
				GameManager.EnableUIControl();
				yield break;
			}

			// 獲得経験値を解析する
			if (responce != null)
			{
				// The server sends totals, so AdjustExp turns them into the amount gained before
				// the window and the result show them.
				AdjustExp(responce.info.exp_result);
			}
		}

		// BagObjectがあれば隠れてもらう
		if (m_MenuBag != null)
		{
			m_MenuBag.FadeOut(0.2f, null);
		}

		// 上画面を隠す
		yield return m_coroutine.StartChild( FadeOut(TopPanel.gameObject) );

		// 経験値ウィンドウを設定
		ExpWindowSetting();

		// 経験値パネルの表示開始
		yield return m_coroutine.Start( FadeIn(ExpPanel.gameObject) );

		// 台詞変更
		NpcMessageType msg_type = ActionStatus.is_exp_exist ? NpcMessageType.ExpExist : NpcMessageType.ExpNotExist;
		// Chosen again from the flag, which still holds the value checked at the start of this
		// sequence.
		ChangeNpcMessage(msg_type);

		// 次を示唆するマークを取得
		MenuNextIcon next_icon = CreateNextIcon();

		// Input is enabled only for the next icon, so the player can tap to move on.
		GameManager.EnableUIControl();

		// 次を示唆する矢印が終わるまで待機
		yield return m_coroutine.StartChild( next_icon.Play() );

		// 見え方を変更
		yield return m_coroutine.StartChild( FadeOut(ExpPanel.gameObject) );

		// 経験値が取得できていれば
		if (ActionStatus.is_exp_exist)
		{
			// ジョブランクのリザルト結果を表示
			yield return m_coroutine.StartChild( PlayResult() );
		}

		// Input stays off while the hire list and friend states are fetched.
		GameManager.DisableUIControl();

		// 仲間リストのための情報を要求
		{
			bool wait = true;
			RequestHireInfo(
				() =>
				{
					wait = false;
				}
			);

			while (wait)
			{
				yield return null;
			}
		}

		// 仲間のフレンド有無情報を要求
		yield return m_coroutine.StartChild( RequestFriendInfo() );

		// 女将のメッセージウィンドウを消す
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
		// Each MenuFade call is polled until it stops so the list does not appear while the fade
		// runs.
		while ( MenuFade.IsPlaying() )
		{
			yield return null;
		}

		ChangeNpcMessage(NpcMessageType.None);
		// Waits until the NPC window is gone before showing the hire list over it.
		while ( MasterNpc.MenuNPC.TalkWin.IsShowWindow )
		{
			yield return null;
		}

		HirePanelSet.SetActive(true);
		// Needs both replies above: the row count comes from chara_list and each row's state from
		// the friend info.
		HireListSetting();

		// 終了の見え方に
		NpcPanel.gameObject.SetActive(false);
		ExpPanel.gameObject.SetActive(false);

		// メッセージウィンドウを出す
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Top);

		GameManager.EnableUIControl();

		// 状態がContinueになるのを待つ。
		SetSequenceState(SequenceState.Wait);
		// Waits here while the hire list is shown; OnBackButtonClick_Hire sets Continue to move
		// on.
		while (GetSequenceState(SequenceType.GetExp) != SequenceState.Continue)
		{
			yield return null;
		}

		GameManager.DisableUIControl();

		// 女将のメッセージウィンドウを消す
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
		while ( MenuFade.IsPlaying() )
		{
			yield return null;
		}

		// 経験値情報については破棄する
		ActionStatus.is_exp_exist = false;
		// Clears the claimed reward both in the action flag and in player data, so a later Build
		// produces no exp again.
		PlayDataManager.PlayerData.BarReward = new Net.BarStoredAction.HireExpInfo();

		// ウィンドウをリセット
		Reset();

		// 女将のメッセージウィンドウを出す
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Top);
		while ( MenuFade.IsPlaying() )
		{
			yield return null;
		}

		// TOP台詞に戻す
		ChangeNpcMessage(NpcMessageType.Top);

		GameManager.EnableUIControl();

		Debug.Log("[女将メニュー]報酬受け取りシーケンス終了");

		// After this one extra frame, _RunSequence pops back to the suspended top sequence.
		yield return null;
	}

	/**
	 * 紹介する
	 */
	private IEnumerator Sequence_Introduce()
	{
		Debug.Log("[女将メニュー]紹介シーケンス開始");
		// Hides the Bag and the top screen before the introduce panel appears.
		GameManager.DisableUIControl();

		// BagObjectがあれば隠れてもらう
		if (m_MenuBag != null)
		{
			m_MenuBag.FadeOut(0.2f, null);
		}

		// 上画面を隠す
		yield return m_coroutine.StartChild( FadeOut(TopPanel.gameObject) );

		// 紹介パネルの設定
		IntroduceSetting();

		// 台詞変更
		ChangeNpcMessage(NpcMessageType.Introduce);

		// 紹介画面を出す
		yield return m_coroutine.StartChild( FadeIn(IntroducePanel.gameObject) );

		GameManager.EnableUIControl();

		// 状態がContinueになるのを待つ。
		SetSequenceState(SequenceState.Wait);
		// Waits while the introduce panel is up; OnBackButtonClick_Introduce releases it.
		// Introduce_Exe can run on top of it during this time.
		while (GetSequenceState(SequenceType.Introduce) != SequenceState.Continue)
		{
			yield return null;
		}

		GameManager.DisableUIControl();

		// 紹介画面を隠す。
		yield return m_coroutine.StartChild( FadeOut(IntroducePanel.gameObject) );

		// ウィンドウをリセット
		Reset();

		// 上画面を出す
		yield return m_coroutine.StartChildImmediate( FadeIn(TopPanel.gameObject) );

		// 女将TOP台詞に変更
		ChangeNpcMessage(NpcMessageType.Top);

		// Back on the top screen after Reset has restored panels and icons.
		GameManager.EnableUIControl();

		Debug.Log("[女将メニュー]紹介シーケンス終了");
	}

	/**
	 * Sequence_Introduce_Exe
	 * 紹介を実行(リクエスト送信 -> 受信 -> 結果表示)
	 */
	private IEnumerator Sequence_Introduce_Exe()
	{
		Debug.Log("[女将メニュー]紹介実行シーケンス開始");

		// @inspector.
		ObjectSet_Introduce objset = m_ObjectSet.m_SetIntroduce;

		// Runs on top of Introduce, so the UI-control state saved here is restored to Introduce
		// when this ends.
		GameManager.DisableUIControl();

		// is_exp_existがtrueであれば、Net.BarStoredAction.RequestParam_introduceが発行されることはない
		NetSend.IntroduceResult result = NetSend.IntroduceResult.None;
		// With unclaimed experience the request is skipped and ExpExist is reported at once.
		if (ActionStatus.is_exp_exist)
		{
			result = NetSend.IntroduceResult.ExpExist;
		}
		else
		{
			// The callback sets the result, which ends the polling loop below.
			RequestExecuteIntroduce(( NetSend.IntroduceResult _result ) => { result = _result; });
		}

		// 返答待ち
		while (result == NetSend.IntroduceResult.None)
		{
			yield return null;
		}

		// Uses the result's integer value as the index into the result text.
		string result_message = GetIntroduceResultMessage(result);

		// 見た目補助、
		m_coroutine.Start( FadeOut(objset.m_Buttons) );

		// 結果を表示して、
		bool wait = true;
		MenuTouchWaitWindow window = CreateTouchWaitWindow();
		// Fixed screen position for the result window, with automatic resize for longer text.
		window.Win.transform.localPosition = new Vector3(320f, -870f);
		window.IsAutoResize = true;
		window.WinText.text = result_message;
		window.OnFinish =
			() =>
			{
				wait = false;
			}
		;
		m_coroutine.Start(window.Show());

		// 紹介に成功したら紹介状況ウィンドウを作りなおす
		if (result == NetSend.IntroduceResult.Success)
		{
			// On success the request callback has already stored the current job and level, so
			// rebuilding shows them as the last introduced.
			IntroduceSetting();
		}

		// Waits for the player to tap the result window before removing it.
		while (wait)
		{
			yield return null;
		}

		// ウィンドウをけして、見た目補助
		Destroy(window.gameObject);

		// Brings the buttons back before input is enabled again.
		yield return m_coroutine.StartChild( FadeIn(objset.m_Buttons) );

		GameManager.EnableUIControl();

		Debug.Log("[女将メニュー]紹介実行シーケンス終了");

		yield return null;
	}

	/**
	 * 女将との会話。
	 * ひとことメッセージを修正する
	 */
	private IEnumerator Sequence_Message()
	{
		Debug.Log("[女将メニュー]メッセージ編集シーケンス開始");
		GameManager.DisableUIControl();

		// BagObjectがあれば隠れてもらう
		if (m_MenuBag != null)
		{
			// Hides the Bag and the top screen before the edit panel appears.
			m_MenuBag.FadeOut(0.2f, null);
		}

		// 上画面を隠す
		yield return m_coroutine.StartChild( FadeOut(TopPanel.gameObject) );

		// メッセージ編集情報を設定
		MessageEditSetting();

		// 台詞変更
		ChangeNpcMessage(NpcMessageType.ChangeMessage);

		// メッセージ変更画面を出す
		yield return m_coroutine.StartChild( FadeIn(MessagePanel.gameObject) );

		// Input is enabled for editing; the keyboard and the apply and back buttons drive the
		// state.
		GameManager.EnableUIControl();

		// 編集が終わるのを待つ。
		while (m_msg_edit_info.m_state == MessageEditState.Editing)
		{
			// Loops until CheckEnableMessage sets Success or the back button sets Cancel.
			yield return null;
		}

		GameManager.DisableUIControl();

		// 決定押下した時・・・ひとことメッセージが編集されたなら、
		if (m_msg_edit_info.m_state == MessageEditState.Success				// 決定押下時した
				&&
			m_msg_edit_info.m_message != IntroduceInfo.message				// 文字列が変更された
		)
		{
			// 紹介状況ウィンドウを作りなおす
			m_receive.m_introduce_info.message = m_msg_edit_info.m_message;
			// m_receive is updated before the request because RequestUpdateMessage sends
			// m_receive.m_introduce_info.message.
			IntroduceSetting();

			// ひとことメッセージ編集リクエストを投げる・・・
			bool wait = true;
			// The callback runs whatever the server replies, so the player data below is set even
			// when the update failed.
			RequestUpdateMessage( () => { wait = false; } );
			while( wait )
			{
				yield return null;
			}

			// @どうやらプレイヤーデータにもセットしてほしいらしい。
			PlayDataManager.PlayerData.PlayerStatus.BarMessage = m_msg_edit_info.m_message;
		}

		// メッセージ変更画面を隠す
		yield return m_coroutine.StartChild( FadeOut(MessagePanel.gameObject) );

		// ウィンドウをリセット
		Reset();

		// 上画面を出す
		yield return m_coroutine.StartChildImmediate( FadeIn(TopPanel.gameObject) );

		// 台詞変更
		ChangeNpcMessage(NpcMessageType.Top);

		// Back on the top screen with the top line; the edit info stays in place until the next
		// edit.
		GameManager.EnableUIControl();

		Debug.Log("[女将メニュー]メッセージ編集シーケンス終了");
	}

	/**
	 * 仲間と別れる
	 */
	private IEnumerator Sequence_PartyOut()
	{
		Debug.Log("[女将メニュー]仲間と別れるシーケンス開始");
		GameManager.DisableUIControl();

		// BagObjectがあれば隠れてもらう
		if (m_MenuBag != null)
		{
			// Hides the Bag and the top screen before the party-out screen appears.
			m_MenuBag.FadeOut(0.2f, null);
		}

		// 上画面を隠す
		yield return m_coroutine.StartChild( FadeOut(TopPanel.gameObject) );

		// 台詞変更
		ChangeNpcMessage(NpcMessageType.PartyOut);

		// 画面
		m_ObjectSet.m_MenuPartyOut.gameObject.SetActive(true);

		// MenuPartyOutのセットアップ
		MenuPartyOut.SetupParam param = new MenuPartyOut.SetupParam();
		{
			// The party-out screen's cancel goes to OnBackButtonClick_PartyOut, which ends the
			// wait below.
			param.m_OnClickCancel = this.OnBackButtonClick_PartyOut;
			param.m_FontSkip24 = m_ObjectSet.m_FontSkip24;
			param.m_FontRodin24 = m_ObjectSet.m_FontRodin24;
		}

		// PartyOut画面
		yield return m_coroutine.StartChildImmediate(m_ObjectSet.m_MenuPartyOut.Show(param));

		GameManager.EnableUIControl();

		// 状態がContinueになるのを待つ。
		SetSequenceState(SequenceState.Wait);
		// Waits while the party-out screen is shown.
		while (GetSequenceState(SequenceType.PartyOut) != SequenceState.Continue)
		{
			yield return null;
		}

		GameManager.DisableUIControl();

		// 別れる画面を隠す。
		yield return m_coroutine.StartChild(m_ObjectSet.m_MenuPartyOut.Hide());

		// ウィンドウをリセット
		Reset();

		// 上画面を出す
		yield return m_coroutine.StartChildImmediate( FadeIn(TopPanel.gameObject) );

		// 女将TOP台詞に変更
		ChangeNpcMessage(NpcMessageType.Top);

		// Back on the top screen after the party-out screen has hidden itself.
		GameManager.EnableUIControl();

		Debug.Log("[女将メニュー]仲間と別れるシーケンス終了");
	}

	/**
	 * 一言メッセージだけ喋って終了
	 */
	private IEnumerator Sequence_OneWord()
	{
		Debug.Log("[女将メニュー]ひとことメッセージシーケンス開始");
		// Shows only the background and the NPC, without the Bag or the top panel.
		GameManager.DisableUIControl();

		// Npc処理開始
		NpcSetting(true);

		// メニュー起動
		m_ObjectSet.m_MenuRootObj.SetActive(true);

		// ウィンドウをリセット
		Reset();

		// 上パネルは非表示
		TopPanel.gameObject.SetActive(false);

		// 背景パネルの表示開始待ち
		yield return m_coroutine.StartChildImmediate(FadeIn(BgPanel.gameObject));

		// 台詞を表示
		ChangeNpcMessage(NpcMessageType.Top, true);

		// The talk window waits for a touch in this mode, so input must be enabled for the player
		// to end it.
		GameManager.EnableUIControl();

		// メッセージの表示が終わるまで待つ
		while ( !MasterNpc.MenuNPC.TalkWin.IsTalkEnd )
		{
			// Loops until the talk window reports the line has finished.
			yield return null;
		}

		GameManager.DisableUIControl();

		// 台詞を削除
		ChangeNpcMessage(NpcMessageType.None);

		yield return m_coroutine.StartChild( FadeOut(BgPanel.gameObject) );

		// メッセージが消えるまで待つ
		while ( MasterNpc.MenuNPC.TalkWin.IsShowWindow )
		{
			// Waits for the talk window to vanish so it does not disappear after the root is
			// hidden.
			yield return null;
		}

		// メニュー終了
		m_ObjectSet.m_MenuRootObj.SetActive(false);

		// Npc処理終了
		NpcSetting(false);

		// ビジーを解除
		IsBusy = false;

		// 終了後のコールバック
		if (m_OnEnd != null)
		{
			// No result is passed here, unlike Close, which passes one.
			m_OnEnd(null);
		}

		Debug.Log("[女将メニュー]ひとことメッセージシーケンス終了");
	}

	/**
	 * リソース読み込み
	 */
	private IEnumerator LoadResource()
	{
		// メニューのリソース読み込みを開始
		{
			// Loading starts for every key at once; the loops below wait for all of them.
			MenuResourceManager.LoadResource(MENU_RES_NEXT_ICON, 0);
			MenuResourceManager.LoadResource(MENU_RES_TOUCH_WAIT_WIN, 0);
			MenuResourceManager.LoadResource(MENU_RES_YES_NO_WIN, 0);
			MenuResourceManager.LoadResource(MENU_RES_MAIN_STATUS, 0);
			MenuResourceManager.LoadResource(MENU_RES_RESULT, 0);
			MenuResourceManager.LoadResource(MENU_RES_PARTY_OUT, 0);
		}

		// ゲームデータの読み込みを開始
		{
			// The NG word data is loaded with the menu and cleared again in UnloadResource.
			GameDataManager.LoadAsyncGameData(GameDataManager.DataType.NGWord);
		}

		// メニューのリソースの読み込みが終わるのを待つ
		while (MenuResourceManager.IsLoadedResourceAll() == false)
		{
			// Waits on every menu resource, not just the ones started here.
			yield return null;
		}

		// ゲームデータの読み込みが終わるのを待つ
		while (GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}
	}

	/**
	 * リソースの解放。
	 */
	private IEnumerator UnloadResource()
	{
		{
			// Each key loaded in LoadResource is removed here; the menu objects made from them
			// must not be created after Close.
			MenuResourceManager.RemoveResource(MENU_RES_NEXT_ICON);
			MenuResourceManager.RemoveResource(MENU_RES_TOUCH_WAIT_WIN);
			MenuResourceManager.RemoveResource(MENU_RES_YES_NO_WIN);
			MenuResourceManager.RemoveResource(MENU_RES_MAIN_STATUS);
			MenuResourceManager.RemoveResource(MENU_RES_RESULT);
			MenuResourceManager.RemoveResource(MENU_RES_PARTY_OUT);
		}

		// ゲームデータの破棄
		GameDataManager.ClearGameData(GameDataManager.DataType.NGWord);

		// Finishes at once, so Close waits no frame on it.
		yield break;
	}

	/**
	 * [ 次へ ]ボタンのイメージを作る
	 */
	private MenuNextIcon CreateNextIcon()
	{
		// Places the next icon below the last job row; an empty list counts as one row. With 3
		// jobs, y = -776 - 2*30 = -836.
		int job_set_count = Mathf.Max(1, ExpInfo.jobsets.Length);
		float y = -776f - ((job_set_count - 1) * EXPWIN_SIZE_UNIT);
		MenuNextIcon icon = MenuResourceManager.CreateGameObject<MenuNextIcon>(MENU_RES_NEXT_ICON);
		// Parented under this component before its position is set.
		Utility.ResetTransform(icon.transform, transform);
		icon.PositionWithoutOffset = new Vector3(570f, y);
		return icon;
	}

	/**
	 * [ タップしてください でウィンドウ ]を作る
	 */
	private MenuTouchWaitWindow CreateTouchWaitWindow()
	{
		// Each call makes a new window; callers destroy it themselves when done.
		MenuTouchWaitWindow window = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>(MENU_RES_TOUCH_WAIT_WIN);
		Utility.ResetTransform(window.transform, transform);
		return window;
	}

	/**
	 * プレイヤーの顔のイメージを作る
	 */
	private MenuMyCharaMainStatus CreateMainStatus()
	{
		MenuMyCharaMainStatus main_status = MenuResourceManager.CreateGameObject<MenuMyCharaMainStatus>(MENU_RES_MAIN_STATUS);
		Utility.ResetTransform(main_status.transform, transform);

		// UIパネルをまとめて巻き込んで移動するためUIパネルがあっては困る
		UIPanel[] ui_panel_list = main_status.GetComponentsInChildren<UIPanel>(true);
		foreach (UIPanel ui_panel in ui_panel_list)
		{
			Destroy(ui_panel);
		}

		return main_status;
	}

	/**
	 * [ YES / NO ] ウィンドウを作る
	 */
	private MenuYesNoWindow CreateYesNoWindow()
	{
		// Made per friend request and destroyed at the end of PlaySendFriendRequest.
		MenuYesNoWindow window = MenuResourceManager.CreateGameObject<MenuYesNoWindow>(MENU_RES_YES_NO_WIN);
		Utility.ResetTransform(window.transform, transform);
		return window;
	}

	/**
	 * [ 仲間と別れる画面 ]を作る
	 */
	private MenuPartyOut CreatePartyOut()
	{
		MenuPartyOut param = MenuResourceManager.CreateGameObject<MenuPartyOut>(MENU_RES_PARTY_OUT);
		// Put beside the top panel under the same parent rather than under this component.
		Utility.ResetTransform(param.transform, TopPanel.transform.parent);
		return param;
	}

	/**
	 * 各ウィンドウをリセットする
	 */
	private void Reset()
	{
		// オブジェクトを有効にする
		BgPanel.gameObject.SetActive(true);
		// Returns to the top screen layout: background, top and NPC panels on, every sub-screen
		// off.
		TopPanel.gameObject.SetActive(true);
		NpcPanel.gameObject.SetActive(true);
		ExpPanel.gameObject.SetActive(false);
		HirePanelSet.SetActive(false);
		IntroducePanel.gameObject.SetActive(false);
		MessagePanel.gameObject.SetActive(false);
		PartyOutPanel.gameObject.SetActive(false);

		// アルファ値をリセット
		BgPanel.alpha = 1f;
		// Every panel is set fully opaque, whatever alpha an earlier fade left on it.
		TopPanel.alpha = 1f;
		NpcPanel.alpha = 1f;
		ExpPanel.alpha = 1f;
		HirePanel.alpha = 1f;
		HireScrollPanel.alpha = 1f;
		IntroducePanel.alpha = 1f;
		MessagePanel.alpha = 1f;
		PartyOutPanel.alpha = 1f;

		// PartyOutパネルの位置をリセット
		m_ObjectSet.m_MenuPartyOut.ObjSet.m_MemberRoot.transform.localPosition = Vector3.zero;

		// トップアイコンの表示非表示などをリセット
		TopButtonIconSetting();

		// ジョブと経験値セット一覧を全て削除
		ClearJobExpSetList();

		// BagObjectがあれば表示させる
		if (m_MenuBag)
		{
			// The Bag comes back at once with no fade time.
			m_MenuBag.FadeIn(0, null);
		}
	}

	/**
	 * Bagの設定を行う
	 */
	private void BagSetting(bool _is_in)
	{
		// Bagは存在しないかもしれないので・・・
		if (m_MenuBag == null)
		{
			// No Bag in the scene means no menu icons to change.
			return;
		}

		// 駒屋メニューを起動する
		if (_is_in)
		{
			// Saves the Bag's current icon setup so PopIconInfo can restore it when the menu
			// closes.
			m_MenuBag.PushIconInfo();
			m_MenuBag.EnableSetting =	MenuBug.EnableMenu.Bag |
										MenuBug.EnableMenu.MyChara |
										MenuBug.EnableMenu.Return;
			m_MenuBag.TopSetting = MenuBug.EnableMenu.Return;

			// The Bag's back button closes the whole menu by running Close.
			m_MenuBag.BackClickEvent = _obj => OnBackButtonClick_Top();

			m_MenuBag.BackSEId = MenuBug.SE_BACK_ID;
			m_MenuBag.BackSpriteName = "cansel";
		}
		// 駒屋メニューを終了する
		else
		{
			m_MenuBag.PopIconInfo();
		}
	}

	/**
	 * Npc処理の設定を行う
	 */
	private void NpcSetting(bool _is_in)
	{
		// 駒屋Npcは存在しないかもしれないので・・・
		if (MasterNpc == null || MasterInfo == null)
		{
			// Needs both the NPC and its info; without either the NPC stays where it is.
			return;
		}

		// Npc処理を起動する
		if (_is_in)
		{
			// (一時)Npcを抜いておく
			m_npc_temp = new NpcTemp();
			// The NPC's place is saved before it is moved under NpcPanel so NpcSetting(false) can
			// return it.
			m_npc_temp.m_parent		= MasterNpc.transform.parent;
			m_npc_temp.m_position	= MasterNpc.transform.localPosition;
			m_npc_temp.m_scale		= MasterNpc.transform.localScale;
			m_npc_temp.m_rotation	= MasterNpc.transform.localRotation;
			// Moves the NPC under NpcPanel; touch is then turned off so it cannot start its own
			// talk while the menu is open.
			Utility.ResetTransform(MasterNpc.transform, NpcPanel.transform);

			// Npcを女将メニュー向けの位置に移動させる
			MasterNpc.transform.localPosition	= MasterInfo.m_appear_pos.pos[0];

			// Npcの会話を無効化しておく
			MasterNpc.EnableTouch = false;
		}

		// Npc処理を終了する
		else
		{
			// 抜いてたNpcを親に返す
			MasterNpc.transform.parent			= m_npc_temp.m_parent;
			// The parent is restored first so the local values apply in the old parent's space.
			MasterNpc.transform.localPosition	= m_npc_temp.m_position;
			MasterNpc.transform.localScale		= m_npc_temp.m_scale;
			MasterNpc.transform.localRotation	= m_npc_temp.m_rotation;

			// Npcの会話有効化
			MasterNpc.EnableTouch = true;
		}
	}

	/**
	 * Npcの台詞を変化させる
	 */
	private void ChangeNpcMessage(NpcMessageType _type, bool _touch_wait = false)
	{
		// 駒屋Npcは存在しないかもしれないので・・・
		if (MasterNpc == null)
		{
			// Without an NPC no line is shown.
			return;
		}

		MenuCommonTalkNPC npc = MasterNpc.MenuNPC;

		// 何もしない
		if (_type == NpcMessageType.None)
		{
			npc.HideWindow();
		}
		// 台詞の変更
		else
		{
			// The message type is cast to the talk text id; a missing entry shows an empty line.
			GDSTalkText.TalkText talk = GameDataManager.TalkText.GetTalkText((uint)_type);
			npc.SetupWindow(
				MenuCommonTalkWindow.WindowType.Normal,
				MenuCommonTalkWindow.Direct.Left,
				talk != null ? talk.text : string.Empty,
				m_ObjectSet.m_MessageFont,
				false,
				MenuCommonTalkNPC.Type.Normal
			);
			// _touch_wait is true only from OneWord, which waits for IsTalkEnd.
			npc.ShowWindow(true, _touch_wait, true, false);
		}
	}

	/**
	 * 面談メニュー上部のアイコンを正しい表示非表示にする
	 */
	private void TopButtonIconSetting()
	{
		// 情報が足りなければ何もしない
		if (m_ObjectSet == null || m_ObjectSet.m_SetTopPanel == null || m_receive.m_action_status == null)
		{
			// Returns without changes while the object set or action status is missing.
			return;
		}

		// 経験値マークの表示非表示
		m_ObjectSet.m_SetTopPanel.m_IconExp.gameObject.SetActive(m_receive.m_action_status.is_exp_exist);

		// 紹介マークの表示非表示
		m_ObjectSet.m_SetTopPanel.m_IconIntroduce.gameObject.SetActive(m_receive.m_action_status.is_enable_introduce);

		// 点滅する
		TweenColor[] tweens = TopPanel.GetComponentsInChildren<TweenColor>(true);
		// Every TweenColor under the top panel is replayed from white to doubled white, so the
		// shown icons blink.
		foreach (TweenColor tw in tweens)
		{
			tw.from = new Color(1f, 1f, 1f);
			tw.to = new Color(2f, 2f, 2f);
			tw.Play(true);
		}
	}

	/**
	 * 経験値表示ウィンドウを正しい場所に設定
	 */
	private void ExpWindowSetting()
	{
		// Sizes the window and offset by job count, with no jobs treated as one row, then clones
		// one row per job.
		ObjectSet_ExpPanel panel = m_ObjectSet.m_SetExpPanel;
		int job_set_count = Mathf.Max(1, ExpInfo.jobsets.Length);

		// オフセットの位置
		float x = panel.m_Offset.localPosition.x;
		float y = (float)(-540 + ((job_set_count - 1) * EXPWIN_SIZE_UNIT));
		panel.m_Offset.localPosition = new Vector3(x, y);

		// ウィンドウのサイズ
		float scale_x = panel.m_Window.transform.localScale.x;
		float scale_y = (float)(248 + ((job_set_count - 1) * EXPWIN_SIZE_UNIT_2));
		panel.m_Window.transform.localScale = new Vector3(scale_x, scale_y);

		// 取得金額
		panel.m_MoneyLabel.text = ExpInfo.money.ToString();

		// ジョブと経験値セット
		for (int i = 0; i < ExpInfo.jobsets.Length; ++i)
		{
			NetReceive.JobExpSet set = ExpInfo.jobsets[i];

			// The template's icon and label are written before each clone so the clone carries
			// this job's values.
			panel.m_JobSetIcon.spriteName = GetJobSpriteNameL(set.job);
			panel.m_JobsetLabel.text = set.exp.ToString();

			// テンプレートを複製
			GameObject obj = GameObject.Instantiate(panel.m_JobSetTemplate) as GameObject;
			// A failed clone is skipped without a row.
			if (obj == null)
			{
				continue;
			}
			obj.SetActive(true);

			// 正しい位置に設定
			x = panel.m_JobSetTemplate.transform.localPosition.x;
			// Row i sits 60 * i below the template, the same step the window grows by per job.
			y = (float)(panel.m_JobSetTemplate.transform.localPosition.y - (EXPWIN_SIZE_UNIT_2 * i));
			Utility.ResetTransform(obj.transform, panel.m_JobSetTemplate.transform.parent);
			obj.transform.localPosition = new Vector3(x, y);
			// Tracked so Reset can destroy the rows through ClearJobExpSetList.
			m_JobExpSetList.Add(obj);
		}
	}

	/**
	 * ジョブと経験値情報のテンプレートを全て削除
	 */
	private void ClearJobExpSetList()
	{
		if (m_JobExpSetList == null)
		{
			return;
		}

		for (int i=0; i < m_JobExpSetList.Count; ++i)
		{
			// Destroys the cloned rows; the template itself is not in this list.
			Destroy(m_JobExpSetList[i]);
		}
		m_JobExpSetList.Clear();
	}

	/**
	 * 仲間一覧ウィンドウを設定
	 */
	private void HireListSetting()
	{
		// 情報を設定
		int current_friend_num = GetCurrentFriendNum();
		// The counts shown come from fixed values: 0 current and 80 maximum.
		int max_friend_num = GetMaxFriendNum();
		m_ObjectSet.m_SetHirePanel.m_FriendCurLabel.text = current_friend_num.ToString();
		m_ObjectSet.m_SetHirePanel.m_FriendMaxLabel.text = "/" + max_friend_num.ToString();

		// 作成済みの仲間一覧コンベアを削除
		DeleteAllConveyorChild();

		// コンベア機能のCallbackを設定
		HireListConveyor.CallbackFuncAddObject		= OnHireListAdd;
		HireListConveyor.CallbackFuncRemoveObject	= OnHireListRemove;
		// The list rows are reset before ObjectNum is set from the new hire list.
		HireListConveyor.CallbackFuncResetObject	= OnHireListReset;

		// コンベアをリセットと構築。
		HireListConveyor.Reset(false, false);
		// An empty chara_list gives zero rows; BuildHireInfo stores an empty array, not null.
		HireListConveyor.ObjectNum = HireInfo.chara_list.Length;

		// コンベアをストックする機能を追加
		m_hire_stock.CallbackFuncCreateItem = CreateStockHire;
		// The stock's create and delete callbacks are set before ForceUpdate so the pool can
		// create rows when needed.
		m_hire_stock.CallbackFuncDeleteItem = DeleteStockHire;

		// ひとまず作らせる？
		HireListConveyor.ForceUpdate();
	}

	/**
	 * ストック用のコンベアを作る
	 */
	private void CreateStockHire(int _idx, Transform _parent)
	{
		// Each stock item is a fresh copy of the template, added to the pool.
		TownBarMaster_HireListItem res_item = GameObject.Instantiate( HireListItemTemplate ) as TownBarMaster_HireListItem;
		m_hire_stock.Add(res_item);
	}

	/**
	 * ストック用のコンベアを破棄する
	 */
	private void DeleteStockHire(TownBarMaster_HireListItem _data)
	{
		// 実体を破棄。
		GameObject.Destroy(_data.gameObject);
	}

	/**
	 * 仲間一覧の一要素を生成
	 */
	private void CreateHireListItem(int _idx, Transform _parent)
	{
		// 渡された添字が範囲外の場合は何もしない
		if (_idx < 0 || _idx >= HireInfo.chara_list.Length)
		{
			// Indexes outside chara_list are ignored.
			return;
		}

		// 作ろうとしているリスト要素数とリスト要素数が異なるなら初期化してやりなおし
		if (m_hire_list != null && m_hire_list.Length != HireInfo.chara_list.Length)
		{
			// A length change means a new hire list; the old slots are dropped and a new array of
			// that length is made.
			m_hire_list = null;
		}

		// 仲間一覧生成
		if (m_hire_list == null)
		{
			m_hire_list = new TownBarMaster_HireListItem[HireInfo.chara_list.Length];
		}

		// 既にそれが作られていたら再生成はしない
		if (m_hire_list[_idx] != null)
		{
			// A slot that already has a row keeps it, so repeated add calls do not duplicate rows.
			return;
		}

		// ストックからオブジェクトを取得
		TownBarMaster_HireListItem firend_item = m_hire_stock.Alloc(_idx, _parent);
		if (firend_item)
		{
			// Rows are named by two-digit index, so index 7 becomes "07".
			firend_item.name = _idx.ToString("00");

			// 正しい場所に設定
			Utility.ResetTransform(firend_item.transform, _parent);
			// The row is reset under the conveyor slot and pushed slightly forward with z of -1.
			firend_item.transform.localPosition = new Vector3(0, 0, -1f);

			// 情報を設定
			TownBarMaster_HireListItem.SetupParam param = new TownBarMaster_HireListItem.SetupParam();
			param.m_BarMaster = this;
			// The row gets a reference to this master so its friend button can call
			// OnFriendButtonClick.
			param.m_hire_info = HireInfo.chara_list[_idx];
			firend_item.Setup(param);

			// 仲間一覧リストに保存する
			m_hire_list[_idx] = firend_item;
		}
	}

	/**
	 * 仲間一覧の一要素破棄
	 */
	private void DeleteHireListItem(int _idx, Transform _parent)
	{
		// 渡された添字が範囲外の場合は何もしない
		if (_idx < 0 || _idx >= HireInfo.chara_list.Length)
		{
			return;
		}

		// 仲間一覧がなければ何もしない
		if (m_hire_list == null)
		{
			return;
		}

		// 指定要素があれば破棄する
		if ( m_hire_list[_idx] != null )
		{
			// The row goes back to the pool rather than being destroyed.
			m_hire_stock.Free( m_hire_list[_idx] );
			m_hire_list[_idx] = null;
		}
	}

	/**
	 * 作成済みの仲間一覧子オブジェクトを全て削除
	 */
	private void DeleteAllConveyorChild()
	{
		if (m_hire_list == null)
		{
			return;
		}

		// リスト要素を全て破棄
		for (int i=0; i < m_hire_list.Length; ++i)
		{
			// The parent argument is not used when removing, so null is passed.
			DeleteHireListItem(i, null);
		}
		// Dropping the array makes the next CreateHireListItem build a new one sized for the
		// current list.
		m_hire_list = null;
	}

	/**
	 * 紹介状況ウィンドウを設定
	 */
	private void IntroduceSetting()
	{
		// 参照の設定ができてない時には動かすのはNG。
		if (m_receive == null || m_ObjectSet == null )
		{
			return;
		}

		ObjectSet_Introduce panel = m_ObjectSet.m_SetIntroduce;
		if (panel == null)
		{
			return;
		}

		// 現在のジョブ情報
		GDDCharaStatus myStatus = PlayDataManager.PlayerData.PlayerStatus;
		if (myStatus != null)
		{
			// The current job comes straight from player data each time this runs.
			panel.m_CurJobLvLabel.text	= myStatus.CurJobLv.ToString();
			panel.m_CurJobNameLabel.text= GetJobName(myStatus.CurJobID);
			panel.m_CurJobIcon.spriteName= GetJobSpriteNameS(myStatus.CurJobID);
		}

		// 前回紹介情報
		NetReceive.IntroduceInfo prevStatus = m_receive.m_introduce_info;
		if (prevStatus != null)
		{
			GameDataCommon.JOB prev_job	= prevStatus.job;
			string prev_message = prevStatus.message;
			int prev_lv	= prevStatus.lv;

			// 「前回」紹介した記録がないので。
			// ひとまず現在のジョブ情報をつかうようにする。
			if (prev_job == GameDataCommon.JOB.NONE)
			{
				// With no previous introduce, the current job is shown at level 1, and a fixed
				// greeting is used if no message is set.
				prev_job	= myStatus.CurJobID;
				prev_lv		= 1;
				if (string.IsNullOrEmpty(prev_message))
				{
					prev_message = "よろしくおねがいします！";
				}
			}
			// The message label shows the received message, the same text MessageEditSetting
			// starts editing.
			panel.m_MessageLabel.text		= prev_message;
			panel.m_PrevJobLvLabel.text		= prev_lv.ToString();
			panel.m_PrevJobNameLabel.text	= GetJobName(prev_job);
			panel.m_PrevJobIcon.spriteName	= GetJobSpriteNameS(prev_job);
		}
	}

	/**
	 * ひとことメッセージ編集ウィンドウ
	 */
	private void MessageEditSetting()
	{
		// 編集情報を作る。
		m_msg_edit_info = new MessageEditInfo();
		// Editing starts from the received message; the label shows it until the keyboard changes
		// it.
		m_msg_edit_info.m_message = IntroduceInfo.message;
		m_msg_edit_info.m_state = MessageEditState.Editing;

		// 編集対象のメッセージ欄表示を取得。
		ObjectSet_Message panel = m_ObjectSet.m_SetMessage;

		// 編集対象のメッセージ欄に現在の値を設定する。
		panel.m_MessageLabel.text = IntroduceInfo.message;
	}

	/**
	 * メッセージの内容を確認して、キーボード入力終了するかどうかを決める。
	 */
	private void CheckEnableMessage(string _message)
	{
		bool is_enable = true;
		string error_message = string.Empty;

		// NGチェック
		if (IsMessageNullOrEmptyOrSpace(_message))
		{
			// A null, empty or whitespace-only message is rejected with the bar_msg_none text.
			is_enable = false;
			error_message = GameDataManager.SystemText.SearchTextString("bar_msg_none");
		}
		// 長いかどうかチェック
		else if (_message.Length > MESSAGE_MAX_LENGTH)
		{
			// More than 15 characters is rejected; the length is counted on the text after
			// ConvTextToWide, so a 16-character entry fails.
			is_enable = false;
			error_message = GameDataManager.SystemText.SearchTextString("bar_msg_too_long");
		}

		// OKメッセージ
		if (is_enable)
		{
			// ひとことメッセージの禁止チェック
			if (GameManager.CheckInputText(_message, -1, GameDataManager.SystemText.SearchTextString("bar_msg_none")) == false)
			{
				// When CheckInputText returns false the state stays Editing, so the player can
				// change the text and apply again.
				return;
			}
			
			// 登録が決められた状態に持って行く
			m_msg_edit_info.m_state = MessageEditState.Success;
		}
		// NGメッセージ
		else
		{
			// タップしてください
			MenuTouchWaitWindow window = CreateTouchWaitWindow();
			// Error windows use a dark backdrop and destroy themselves when tapped; the edit state
			// stays Editing.
			window.Win.transform.localPosition = new Vector3(320f, -568f);
			window.WinText.text = error_message;
			window.IsUseDark = true;
			window.OnFinish =
				() =>
				{
					Destroy( window.gameObject );
				}
			;
			m_coroutine.Start( window.Show() );
		}
	}

	/**
	 * 経験値があるかどうか。
	 */
	private bool IsExistExp()
	{
		// Reads the same flag as ActionStatus.is_exp_exist.
		return m_receive.m_action_status.is_exp_exist;
	}

	/**
	 * 入手した経験値を解析する
	 */
	private void AdjustExp(Net.BarStoredAction.HireExpInfo.JobExpResult[] _exp_result_list)
	{
		if (_exp_result_list == null)
		{
			// A null list leaves the local jobsets unchanged.
			return;
		}

		//serverから送られてくる値は加算値なので、差分を計算します
		foreach (Net.BarStoredAction.HireExpInfo.JobExpResult job_exp in _exp_result_list)
		{
			AdjustExpSingle(job_exp);
		}
	}

	/**
	 * 入手した経験値を解析する。１つ。
	 */
	private void AdjustExpSingle(Net.BarStoredAction.HireExpInfo.JobExpResult _exp_result)
	{
		// The gain is the server total minus the player's current sum for that job. Total 1500 and
		// current 1200 give 300; a current sum above the total gives 0.
		int total_exp = _exp_result.total_exp;
		int current_exp = (int)PlayDataManager.PlayerData.PlayerStatus.GetJobExpSum((int)_exp_result.type, true);

		for (int i = 0; i < m_receive.m_exp_info.jobsets.Length; ++i)
		{
			// Every jobset entry with this job is updated, so duplicates of a job all get the same
			// gain.
			if( (int)m_receive.m_exp_info.jobsets[i].job == (int)_exp_result.type )
			{
				m_receive.m_exp_info.jobsets[i].exp = (uint)Mathf.Max(0, total_exp - current_exp);
			}
		}
	}

	/**
	 * 全員申請モードでリクエストを投げる仲間一覧を作る
	 */
	private string[] BuildFriendRequestList()
	{
		List<string> req_list = new List<string>();

		foreach (NetReceive.HireInfo.HireCharaInfo hire_info in HireInfo.chara_list)
		{
			// 申請できる状態になければリストに含めない
			if (hire_info == null || hire_info.friend != NetReceive.FriendStatus.None)
			{
				continue;
			}

			req_list.Add(hire_info.player_id);
		}

		// An empty array makes PlaySendFriendRequest show the no-target message instead of asking.
		return req_list.ToArray();
	}

	/**
	 * フレンド中のプレイヤー数を取得
	 */
	private int GetCurrentFriendNum()
	{
		// 0固定だっていうんだけど・・・
		return 0;
	}

	/**
	 * フレンド数最大値を取得
	 */
	private int GetMaxFriendNum()
	{
		// 80固定だっていうんだけど・・・
		return 80;
	}

	/**
	 * 渡されたメッセージは、null or 空文字 or 空白文字　か？
	 */
	private bool IsMessageNullOrEmptyOrSpace( string _message )
	{
		if( string.IsNullOrEmpty( _message ) )
		{
			return true;
		}

		// Whitespace-only text counts as empty after trimming.
		if( _message.Trim().Length == 0 )
		{
			return true;
		}

		return false;
	}

	/**
	 * ひとことメッセージは禁止ですか？
	 */
	private bool IsMessageProhibit( string _message )
	{
		// @memo
		// 明示的に呼び出し元が禁止判定を行っているので
		// ひとまず、ここではOKとしておく。
		return false;
	}

	///------------------------------------------
	/// [ 経験値を受け取る ]を押した
	///------------------------------------------
	private void OnExpButtonClick()
	{
		// Each click starts a sequence on top of the running one, which is suspended on the stack
		// until it ends.
		RunSequence(SequenceType.GetExp);
	}

	///------------------------------------------
	/// [ 弟子取り ]を押した
	///------------------------------------------
	private void OnIntroduceButtonClick()
	{
		RunSequence(SequenceType.Introduce);
	}

	///------------------------------------------
	/// [ 弟子に別れを告げる ]を押した
	///------------------------------------------
	private void OnPartyOutButtonClick()
	{
		RunSequence(SequenceType.PartyOut);
	}

	///------------------------------------------
	/// 面談メニュー上で [ 戻る ]を押した
	///------------------------------------------
	private void OnBackButtonClick_Top()
	{
		RunSequence(SequenceType.Close);
	}

	///------------------------------------------
	/// 仲間メニューで [ 戻る ]を押した
	///------------------------------------------
	private void OnBackButtonClick_Hire()
	{
		// Releases the wait in GetExp; it only works while GetExp is the top sequence.
		SetSequenceState(SequenceState.Continue);
	}

	///------------------------------------------
	/// 紹介メニューで [ 戻る ]を押した
	///------------------------------------------
	private void OnBackButtonClick_Introduce()
	{
		SetSequenceState(SequenceState.Continue);
	}

	///------------------------------------------
	/// [ 別れる ]メニューで [ 戻る ]を押した
	///------------------------------------------
	private void OnBackButtonClick_PartyOut()
	{
		SetSequenceState(SequenceState.Continue);
	}

	///------------------------------------------
	/// [ 弟子入りを申し込む ]を押した
	///------------------------------------------
	private void OnIntroduceExeButtonClick()
	{
		// 紹介を実行する。
		RunSequence(SequenceType.Introduce_Exe);
	}

	///------------------------------------------
	/// [ ひとことメッセージを修正 ]を押した
	///------------------------------------------
	private void OnChangeMessageButtonClick()
	{
		RunSequence(SequenceType.Message);
	}

	///------------------------------------------
	/// [ ○○さんにリクエスト ]を押した
	///------------------------------------------
	public void OnFriendButtonClick( string _player_id, string _name, Action<bool> _onEnd )
	{
		// Only the first result entry is used, as only one player id is requested in this mode.
		m_coroutine.Start( PlaySendFriendRequest( _player_id, _name, ( FriendRequestResult[] _result_list ) =>
		{
			if(_result_list != null && _result_list.Length > 0 && _result_list[0] != null )
			{
				foreach(TownBarMaster_HireListItem item in HireListConveyor.GetComponentsInChildren<TownBarMaster_HireListItem>())
				{
					if( item == null || item.HireCharaInfo == null || item.HireCharaInfo.player_id != _result_list[0].m_player_id )
					{
						continue;
					}
					// Updates each visible row showing this player; rows not built now get the
					// status from chara_list when built.
					item.OnSendFriendRequest( _result_list[0].m_is_success );
				}
				foreach(NetReceive.HireInfo.HireCharaInfo chara in HireInfo.chara_list)
				{
					if( chara == null || chara.player_id != _result_list[0].m_player_id )
					{
						continue;
					}
					// Only None moves to Request; Friend and Block are kept.
					if( _result_list[0].m_is_success && chara.friend == NetReceive.FriendStatus.None )
					{
						chara.friend = NetReceive.FriendStatus.Request;
					}
				}
			}
		} ) );
	}

	///------------------------------------------
	/// [ まとめてリクエスト ]を押した
	///------------------------------------------
	private void OnFriendAllButtonClick()
	{
		// Passing a null id makes PlaySendFriendRequest ask every character with no friend status.
		m_coroutine.Start( PlaySendFriendRequest( null, null, ( FriendRequestResult[] _result_list ) =>
		{
			if(_result_list != null)
			{
				// Each result updates its rows and data the same way as the single request.
				for (int i = 0; i < _result_list.Length; ++i )
				{
					if( _result_list[i] == null )
					{
						continue;
					}
					foreach(TownBarMaster_HireListItem item in HireListConveyor.GetComponentsInChildren<TownBarMaster_HireListItem>())
					{
						if( item == null || item.HireCharaInfo == null || item.HireCharaInfo.player_id != _result_list[i].m_player_id )
						{
							continue;
						}
						item.OnSendFriendRequest( _result_list[i].m_is_success );
					}
					foreach(NetReceive.HireInfo.HireCharaInfo chara in HireInfo.chara_list)
					{
						if( chara == null || chara.player_id != _result_list[i].m_player_id )
						{
							continue;
						}
						if( _result_list[i].m_is_success && chara.friend == NetReceive.FriendStatus.None )
						{
							chara.friend = NetReceive.FriendStatus.Request;
						}
					}
				}
			}
		} ) );
	}

	///------------------------------------------
	/// 弟子一覧にオブジェクトを追加
	///------------------------------------------
	private void OnHireListAdd(int _idx, Transform _trns)
	{
		CreateHireListItem(_idx, _trns);
	}

	///------------------------------------------
	/// 弟子一覧からオブジェクトを削除
	///------------------------------------------
	private void OnHireListRemove(int _idx, Transform _trns)
	{
		DeleteHireListItem(_idx, _trns);
	}

	///------------------------------------------
	/// 弟子一覧からオブジェクトの破棄
	///------------------------------------------
	private void OnHireListReset(int _num)
	{
		// Resets the stock pool when the conveyor resets.
		m_hire_stock.Reset();
	}

	///------------------------------------------
	/// [メッセージ編集エリア]を押した
	///------------------------------------------
	private void OnMessageEditAreaPress(MenuCommonButton.PressInfo _info)
	{
		// Switches the edit area sprite while it is pressed.
		m_ObjectSet.m_SetMessage.m_MessageArea.spriteName = _info.m_is_pressed ? "cm_sel_on" : "text_edit0";
	}

	///------------------------------------------
	/// [メッセージ編集エリア]をクリック
	///------------------------------------------
	private void OnMessageEditAreaClick()
	{
		// メッセージ編集キーボードエリアにキーボードを転送し、キーボード入力をスタート。
		m_ObjectSet.m_SetMessage.m_KeyboardRoot.SetActive(true);
		// Opens the keyboard empty with the 15 character limit, not with the current message.
		m_ObjectSet.m_SetMessage.m_Keyboard.Open(string.Empty, MESSAGE_MAX_LENGTH, false, false);
	}

	///------------------------------------------
	/// メッセージ編集の外をクリック
	///------------------------------------------
	private void OnOutColliderClick()
	{
		// キーボード入力を終了
		m_ObjectSet.m_SetMessage.m_Keyboard.Close();
		m_ObjectSet.m_SetMessage.m_KeyboardRoot.SetActive(false);
	}

	///------------------------------------------
	/// [決定]を押した
	///------------------------------------------
	private void OnApplyMessageButtonClick()
	{
		// Checks the text the keyboard last reported, not the label.
		CheckEnableMessage(m_msg_edit_info.m_message);
	}

	///------------------------------------------
	/// メッセージ編集画面で [もどる] を押した
	///------------------------------------------
	private void OnBackButtonClick_Message()
	{
		if (m_msg_edit_info == null)
		{
			return;
		}

		// Cancel ends the edit loop and Sequence_Message keeps the old message.
		m_msg_edit_info.m_state = MessageEditState.Cancel;
	}

	///------------------------------------------
	/// キーボードで文字を入力した
	///------------------------------------------
	public void OnInputTextChanged(string _text)
	{
		if (m_msg_edit_info == null)
		{
			return;
		}

		// Text is converted with ConvTextToWide before it is stored and shown, so the length check
		// counts the converted text.
		string wide = GameManager.ConvTextToWide(_text);
		m_msg_edit_info.m_message = wide;
		m_ObjectSet.m_SetMessage.m_MessageLabel.text = wide;
	}

	///------------------------------------------
	/// キーボード入力終了
	///------------------------------------------
	public void OnInputTextDone(string _text)
	{
		if (m_msg_edit_info == null)
		{
			return;
		}

		string wide = GameManager.ConvTextToWide(_text);
		m_msg_edit_info.m_message = wide;
		m_ObjectSet.m_SetMessage.m_MessageLabel.text = wide;
	}

	///------------------------------------------
	/// 指定オブジェクト表示
	///------------------------------------------
	private IEnumerator PlayAnime(GameObject _obj, MenuCommonAnimation.AnimationType _type)
	{
		// A missing object ends at once without waiting.
		if (!_obj)
		{
			yield break;
		}

		_obj.SetActive(true);
		// Reuses an existing animation component so repeated fades do not stack components.
		MenuCommonAnimation anime = GameManager.AddComponentNoDuplication<MenuCommonAnimation>(_obj);
		if (!anime)
		{
			yield break;
		}

		// Plays just this one animation type at full base alpha.
		anime.PlayList = new MenuCommonAnimation.AnimationType[] { _type };
		anime.PlayListIndex = 0;
		anime.AutoStartOnEnable = false;
		anime.BaseAlpha = 1.0f;
		anime.RefreshTween();

		// Waits until the animation stops running.
		while (anime.IsRunning)
		{
			yield return null;
		}
	}

	/**
	 * 指定オブジェクトのフェードイン
	 */
	private IEnumerator FadeIn(GameObject _obj)
	{
		yield return m_coroutine.StartChildImmediate(PlayAnime(_obj, MenuCommonAnimation.AnimationType.FadeInFast));
	}

	/**
	 * 指定オブジェクトのフェードアウト
	 */
	private IEnumerator FadeOut(GameObject _obj)
	{
		yield return m_coroutine.StartChildImmediate(PlayAnime(_obj, MenuCommonAnimation.AnimationType.FadeOutFast));
		// The object is only deactivated after the fade has finished.
		_obj.SetActive(false);
	}

	/**
	 * 指定オブジェクト移送
	 */
	private IEnumerator Slide(GameObject _obj, Vector3 _from, Vector3 _to, float _duration, UITweener.Method _method)
	{
		// The tween is added if missing and destroyed on finish, so each slide starts with a fresh
		// one.
		TweenPosition tp = GameManager.AddComponentNoDuplication<TweenPosition>(_obj);
		if (tp)
		{
			bool wait = true;
			tp.enabled	= true;
			tp.from		= _from;
			tp.to		= _to;
			tp.duration	= 0.2f;
			tp.method	= _method;
			tp.onFinished = _tw =>
			{
				Destroy(_tw);
				wait = false;
			};
			tp.Play(true);

			while (wait)
			{
				yield return null;
			}
		}
	}

	/**
	 * 指定オブジェクトを下からスライドイン
	 */
	private IEnumerator SlideInToUp(GameObject _obj)
	{
		Vector3 to = _obj.transform.localPosition;
		// The slide starts 30 units below the current position and ends there.
		Vector3 from = to + Vector3.down * TownBarMaster.EXPWIN_SIZE_UNIT;
		yield return m_coroutine.StartChildImmediate(Slide(_obj, from, to, 0.2f, UITweener.Method.EaseOut));
	}

	/**
	 * 指定オブジェクトを下へスライドアウト
	 */
	private IEnumerator SlideOutToDown(GameObject _obj)
	{
		Vector3 from = _obj.transform.localPosition;
		// The slide moves 30 units down from where the object is now.
		Vector3 to = from + Vector3.down * TownBarMaster.EXPWIN_SIZE_UNIT;
		yield return m_coroutine.StartChildImmediate(Slide(_obj, from, to, 0.2f, UITweener.Method.EaseIn));
	}


	/**
	 * リザルトで使う入力情報を、入手した経験値を元に構築する。
	 */
	private IEnumerator PlayResult()
	{
		// Nothing is paid out without exp info.
		if (m_receive == null || m_receive.m_exp_info == null)
		{
			yield break;
		}

		// お金は増やす
		PlayDataManager.PlayerData.Money += (int)m_receive.m_exp_info.money;
		// Money is added once, before any job result, and the status display is refreshed.
		MenuMainStatus.UpdateMainStatusMenu(false);

		// ジョブ経験値が入ってこない場合はない。
		if (m_receive.m_exp_info.jobsets == null || m_receive.m_exp_info.jobsets.Length <= 0)
		{
			yield break;
		}

		// ジョブごとに画面演出を実行する。入力情報も作る
		foreach (NetReceive.JobExpSet job_set in m_receive.m_exp_info.jobsets)
		{
			// Each job's result plays in turn, and the status display refreshes after each one.
			yield return m_coroutine.StartChild(PlayResultSingle((int)job_set.exp, job_set.job));
			MenuMainStatus.UpdateMainStatusMenu(false);
		}

	}

	/**
	 * ひとつリザルトの表示を行う。(入手した経験値から演出する。)
	 */
	private IEnumerator PlayResultSingle(int _exp, GameDataCommon.JOB _job)
	{
		MenuBattleResult result = MenuResourceManager.CreateGameObject<MenuBattleResult>(MENU_RES_RESULT);
		Utility.ResetTransform(result.transform,transform);

		// All cameras in the result are raised by 10 depth so it draws above the menu.
		float deep = 10f;
		Camera[] cameras = result.GetComponentsInChildren<Camera>(true);
		foreach (Camera cmr in cameras)
		{
			cmr.depth += deep;
		}

		result.gameObject.SetActive(true);
		result.ViewBarResult(_exp, _job, -810f, -472f, new Vector3(320f, -950f));

		// リザルト演出が終わるまで待機
		while (result.IsEnd == false)
		{
			// Waits for the result to finish, then destroys it.
			yield return null;
		}

		// 削除しとく
		GameObject.Destroy(result.gameObject);
	}

	/**
	 * 指定したIDリストのプレイヤーに対してフレンド申請する
	 */
	private IEnumerator PlaySendFriendRequest(string _player_id, string _name, Action<FriendRequestResult[]> _onEnd = null)
	{
		// 全員申請の場合は結果取得先がないので用意する
		FriendRequestResult[] result_list = null;

		string[] player_id_list = null;
		string confirm_msg = null;
		string result_msg = null;

		// Both windows are made up front and destroyed at the end whatever path is taken.
		m_ObjectSet.m_TopBlackBoard.SetActive( true );
		MenuYesNoWindow yn_win = CreateYesNoWindow();
		MenuTouchWaitWindow wait_win = CreateTouchWaitWindow();

		// A null id means request all eligible characters; otherwise only the given id is
		// requested.
		if( _player_id == null )
		{
			// 全員申請のモードなので申請先のリストを作る
			player_id_list = BuildFriendRequestList();
			confirm_msg = GameDataManager.SystemText.SearchTextString("bar_friend_all_confirm");
			result_msg = GameDataManager.SystemText.SearchTextString("bar_friend_all_result");
		}
		else
		{
			// 個別申請のモードなので渡されたプレイヤーIDでリスト作る
			player_id_list = new string[] { _player_id };
			confirm_msg = GameDataManager.SystemText.SearchTextString("bar_friend_single_confirm");
			// The single-mode texts take the player's name as their format argument.
			confirm_msg = string.Format( confirm_msg , _name );
			result_msg = GameDataManager.SystemText.SearchTextString("bar_friend_single_result");
			result_msg = string.Format( result_msg , _name );
		}

		// 申請対象が存在しない
		if (player_id_list == null || player_id_list.Length <= 0)
		{
			// With nothing to request, only a notice is shown and result_list stays null, so the
			// callbacks change nothing.
			wait_win.WinText.text = GameDataManager.SystemText.SearchTextString("bar_friend_target_none");
			yield return m_coroutine.StartChild(wait_win.Show());
		}
		// 申請対象が存在する。
		else
		{
			// 実行していいですか
			yn_win.WinText.text = confirm_msg;
			yield return m_coroutine.StartChild(yn_win.ShowWindow());

			// 申請実行
			if (yn_win.Result)
			{
				// スキップ禁止モードにする
				GameManager.DisableUIControl();

				Net.ActionTask task = new Net.ActionTask();
				List<Net.FriendStoredAction.ResponseParam_want_to_be_friends> res_list = new List<Net.FriendStoredAction.ResponseParam_want_to_be_friends>(); 
				for (int i = 0; i < player_id_list.Length; ++i)
				{
					Net.FriendStoredAction.RequestParam_want_to_be_friends req = new Net.FriendStoredAction.RequestParam_want_to_be_friends();
					req.player_id = player_id_list[i];
					// Every request is added to one task; each response, or null, is appended to
					// res_list.
					task.Add(Net.ActionApi.FriendStored_want_to_be_friends(req), (Net.ActionResult _result, object _obj) =>
						{
							Net.FriendStoredAction.ResponseParam_want_to_be_friends res =
								(_result != null) ?
								_result.responses as Net.FriendStoredAction.ResponseParam_want_to_be_friends :
								null
							;
							res_list.Add(res);
						}, null);
				}

				// リクエスト送信
				int task_id = NetTask.Regist(task, null, true, 0u);
				// The loop polls the task until it is done, then unregisters it.
				while (NetTask.IsDone(task_id) == false)
				{
					yield return null;
				}

				// 通信が終わったのでタスクを破棄
				NetTask.Unregist(task_id);

				// レスポンス確認
				int success_count = 0;
				NetErrorCode.ErrorCode err_code = 0;

				result_list = new FriendRequestResult[player_id_list.Length];

				// Responses are matched to ids by position, so res_list must hold them in request
				// order; missing responses leave null entries.
				for (int i = 0; i < player_id_list.Length; ++i)
				{
					if (i >= res_list.Count)
					{
						break;
					}

					if (res_list[i] == null)
					{
						continue;
					}

					if (res_list[i].is_ok)
					{
						success_count++;
					}

					result_list[i] = new FriendRequestResult();
					{
						result_list[i].m_player_id = player_id_list[i];
						result_list[i].m_is_success = res_list[i].is_ok;
					}
					
					if( ! res_list[i].is_ok )
					{
						// Keeps the error code of the last failing response.
						err_code = res_list[i].error_code;
					}
				}

				// 成功数が0の時は解説メッセージをエラー用に変更
				if( success_count == 0 )
				{
					// With no success, several requests show a fixed failure text and a single
					// request shows the text for its error code.
					if (player_id_list.Length > 1)
					{
						result_msg = GameDataManager.SystemText.SearchTextString("friend_apply_all_end_fail");
					}
					else
					{
						result_msg = GnUtil.GetErroCodeSystemText(err_code);
					}
				}

				// 解説メッセージを作る
				wait_win.WinText.text = result_msg;
				wait_win.IsAutoResize = true;
				yield return m_coroutine.StartChild(wait_win.Show());

				// スキップ許可モードに戻す
				GameManager.EnableUIControl();
			}
		}

		if( _onEnd != null )
		{
			// Called before the windows are destroyed, with null when nothing was sent.
			_onEnd( result_list );
		}
		m_ObjectSet.m_TopBlackBoard.SetActive( false );
		Destroy( yn_win.gameObject );
		Destroy( wait_win.gameObject );

		yield break;
	}

	/**
	 * リクエスト要求後の画面構築に必要なデータを集める。
	 */
	private IEnumerator RequestFirstInfo(System.Action _onReceive)
	{
		int request_num = 0;
		int receive_count = 0;

		// Counts replies; only the bar message reply calls it.
		System.Action onReceive = () =>
		{
			receive_count++;
		};

		// The introduce reply starts the bar message request, so the two replies arrive in that
		// order.
		System.Action onIntroduceInfoReceive = () =>
		{
			// 紹介情報が受け取れたら、ひとことメッセージの最新を受け取る
			RequestBarMessage( onReceive );
		};

		// リクエストを投げる
		RequestIntroduceInfo( onIntroduceInfoReceive );
		// One count covers both chained requests, since only the last reply increments
		// receive_count.
		++request_num;

		// リクエストがすべて終了するのを待つ
		while ( receive_count < request_num )
		{
			yield return null;
		}

		// 受け取り終了を通知する
		if (_onReceive != null)
		{
			// Tells Sequence_Build the first data has arrived, clearing its wait flag.
			_onReceive();
		}
	}

	/**
	 * 仲間一覧要求
	 */
	private void RequestHireInfo(System.Action _onReceive)
	{
		// The reply is parsed in BuildHireInfo, which then calls _onReceive.
		System.Action<int> onReceive = (int _task_id) => BuildHireInfo(_task_id, _onReceive);

		// 送信データを作る
		Net.BarStoredAction.RequestParam_hired_history info = new Net.BarStoredAction.RequestParam_hired_history();

		// 仲間一覧を要求
		int task_id = NetTask.Regist( Net.ActionApi.BarStored_hired_history(info), null, false, false );

		// レスポンスが届いた時の受け取り方のデリゲートを設定
		m_coroutine.Start(WaitRequestComplete(task_id, onReceive));
	}

	/**
	 * フレンド情報要求
	 */
	private IEnumerator RequestFriendInfo()
	{
		// Nothing is requested for an empty or missing list, and statuses stay as they are.
		if (HireInfo.chara_list != null && HireInfo.chara_list.Length > 0)
		{
			Net.ActionTask task = new Net.ActionTask();
			List<Net.FriendStoredAction.ResponseParam_get_friendship> responce_list = new List<Net.FriendStoredAction.ResponseParam_get_friendship>(); 

			// 「友達をしらべる」を要求する。
			for (int i = 0; i < HireInfo.chara_list.Length; ++i )
			{
				Net.FriendStoredAction.RequestParam_get_friendship req = new Net.FriendStoredAction.RequestParam_get_friendship();
				req.player_id = HireInfo.chara_list[i].player_id;
				// One get_friendship per character in one task; responses, or null, are appended
				// in callback order.
				task.Add(Net.ActionApi.FriendStored_get_friendship(req), (Net.ActionResult _result, object _obj) =>
					{
						Net.FriendStoredAction.ResponseParam_get_friendship res =
							(_result != null) ?
							_result.responses as Net.FriendStoredAction.ResponseParam_get_friendship :
							null;
						responce_list.Add(res);
					}, null);
			}

			// リクエスト送信
			int task_id = NetTask.Regist(task, null, false, 0u);
			while (NetTask.IsDone(task_id) == false)
			{
				yield return null;
			}

			// 通信が終わったのでタスクを破棄
			NetTask.Unregist(task_id);

			// いただいた応答からフレンドステータスを決定する
			for (int i = 0; i < HireInfo.chara_list.Length; ++i )
			{
				// Responses are matched to characters by position; a null response leaves that
				// status unchanged.
				if( i >= responce_list.Count )
				{
					break;
				}

				Net.FriendStoredAction.ResponseParam_get_friendship res = responce_list[i];
				if( res != null )
				{
					// Unlisted states fall back to None.
					NetReceive.FriendStatus status = NetReceive.FriendStatus.None;
					switch (res.friendship_info.status_cd)
					{
						case Net.ApiCommonData.FriendshipInfo.FriendState.Friend :
							// 成立
							status = NetReceive.FriendStatus.Friend;
							break;
						case Net.ApiCommonData.FriendshipInfo.FriendState.ReqestRequester :
						case Net.ApiCommonData.FriendshipInfo.FriendState.ReqestAccepter :
							string apply_id;
							// Whoever sent the pending request is compared with this player's id:
							// this player's request gives Request, the other player's gives Block.
							if( res.friendship_info.status_cd == Net.ApiCommonData.FriendshipInfo.FriendState.ReqestRequester )
							{
								apply_id = res.friendship_info.requester_id;
							}
							else
							{
								apply_id = res.friendship_info.accepter_id;
							}

							if( apply_id == PlayDataManager.PlayerData.PlayerStatus.PlayerID )
							{
								// 自分が申請してたら
								status = NetReceive.FriendStatus.Request;
							}
							else
							{
								// 相手が申請してたら
								status = NetReceive.FriendStatus.Block;
							}
							break;

						case Net.ApiCommonData.FriendshipInfo.FriendState.BlockRequester :
						case Net.ApiCommonData.FriendshipInfo.FriendState.BlockAccepter :
						case Net.ApiCommonData.FriendshipInfo.FriendState.BlockMutual :
							// 自分が申請不可能 
							status = NetReceive.FriendStatus.Block;
							break;

						case Net.ApiCommonData.FriendshipInfo.FriendState.None :
						case Net.ApiCommonData.FriendshipInfo.FriendState.Other :
							// 申請できる
							status = NetReceive.FriendStatus.None;
							break;
					}
					HireInfo.chara_list[i].friend = status;
				}
			}
		}
	}

	/**
	 * 紹介情報要求
	 */
	private void RequestIntroduceInfo(System.Action _onReceive)
	{
		System.Action<int> onReceive = (int _task_id) => BuildIntroduceInfo(_task_id, _onReceive);

		// 紹介情報を要求
		Net.GetDataAction.RequestParam_get_player_data info = new Net.GetDataAction.RequestParam_get_player_data();
		// Asks for this player's content and bar_message data.
		info.player_id = PlayDataManager.PlayerData.PlayerStatus.PlayerID;
		info.game_data_type_list = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType[]
		{
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.content,
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.bar_message,
		};

		// The reply is parsed in BuildIntroduceInfo, which calls _onReceive.
		int task_id = NetTask.Regist( Net.ActionApi.GetData_get_player_data(info), null, false, false );

		// レスポンスが届いた時の受け取り方のデリゲートを設定
		m_coroutine.Start(WaitRequestComplete(task_id, onReceive));
	}

	/**
	 * ひとことメッセージを要求
	 */
	private void RequestBarMessage(System.Action _onReceive)
	{
		System.Action<int> onReceive = (int _task_id) => BuildBarMessage(_task_id, _onReceive);

		// 情報要求
		Net.GameDataStoredAction.RequestParam_get_gamedata_by_name info = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
		// Asks only for the bar_message data.
		info.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.bar_message;

		int task_id = NetTask.Regist( Net.ActionApi.GameDataStored_get_gamedata_by_name(info), null, false, false );

		/// レスポンスが届いた時の受け取り方のデリゲートを設定
		m_coroutine.Start(WaitRequestComplete(task_id, onReceive));
	}

	/**
	 * ひとことメッセージを更新
	 */
	private void RequestUpdateMessage(System.Action _onReceive)
	{
		// サーバへメッセージ変更を通達する
		System.Action<int> onReceive = (int _task_id) =>
			{
				// どうやら成功しても失敗しても同じらしい。
				// 後始末関数を呼び出しましょう。
				if (_onReceive != null)
				{
					// The callback runs whatever the reply was.
					_onReceive();
				}
			};

		// 送信データを作る
		Net.BarStoredAction.RequestParam_update_message info = new Net.BarStoredAction.RequestParam_update_message();
		// Sends the message already in m_receive, so callers must update it first.
		info.message = m_receive.m_introduce_info.message;

		// ひとことメッセージ更新を要求
		int task_id = NetTask.Regist( Net.ActionApi.BarStored_update_message(info), null, false, false );

		print("ひとことメッセージ更新リクエスト送信：" + task_id);

		// レスポンスが届いた時の受け取り方のデリゲートを設定
		m_coroutine.Start(WaitRequestComplete(task_id, onReceive));
	}

	/**
	 * 紹介実行リクエスト(のみ)。
	 */
	private void RequestExecuteIntroduce(System.Action<NetSend.IntroduceResult> _onReceive)
	{
		// 送信データを作る
		BuildSendIntroduceInfo();

		// 受信関数
		System.Action<int> onReceive =
			(int _task_id) =>
			{
				// 受信した結果からメッセージの結果を設定
				NetSend.IntroduceResult result = NetSend.IntroduceResult.Success;
				// Anything but an ok response, including null, is reported as DayLimit.
				Net.BarStoredAction.ResponseParam_introduce res = Net.ActionApi.BarStored_introduceResponse(NetTask.GetResult(_task_id));
				if (res != null && res.is_ok)
				{
					// 弟子紹介が成功した旨を女将データに保存する
					m_receive.m_introduce_info.job = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
					// Storing the current job and level makes IntroduceSetting show them as the
					// last introduced.
					m_receive.m_introduce_info.lv = PlayDataManager.PlayerData.PlayerStatus.CurJobLv;
				}
				else
				{
					// 今日はもう出来ない とか・・・
					result = NetSend.IntroduceResult.DayLimit;
				}

				// 呼び出し元のデリゲートを呼び出す。
				_onReceive(result);
			}
		;

		// 送信データを作る
		Net.BarStoredAction.RequestParam_introduce info = new Net.BarStoredAction.RequestParam_introduce();

		// リクエストを投げる。
		int task_id = NetTask.Regist( Net.ActionApi.BarStored_introduce(info), null, false, true, 0u );

		print("紹介実行リクエスト送信：" + task_id);

		m_coroutine.Start(WaitRequestComplete(task_id, onReceive));
	}

	/**
	 * (経験値受け取れました的なリクエストを送信。)
	 */
	private void RequestReceiveReward(System.Action<Net.BarStoredAction.ResponseParam_receive_rewards> _onReceive)
	{
		// 受信関数
		System.Action<int> onReceive =
			(int _task_id) =>
			{
				// The response may be null; Sequence_GetExp treats null or not-ok as failure.
				Net.BarStoredAction.ResponseParam_receive_rewards res = Net.ActionApi.BarStored_receive_rewardsResponse(NetTask.GetResult(_task_id));

				if (_onReceive != null)
				{
					_onReceive(res);
				}
			}
		;

		// 送信データを作る
		Net.BarStoredAction.RequestParam_receive_rewards info = new Net.BarStoredAction.RequestParam_receive_rewards();

		// 報酬受領！
		int task_id = NetTask.Regist( Net.ActionApi.BarStored_receive_rewards(info), null, false, false );

		m_coroutine.Start(WaitRequestComplete(task_id, onReceive));
	}

	/**
	 * 紹介送信の情報を構築
	 */
	private bool BuildSendIntroduceInfo()
	{
		m_send.m_introduce_info = null;

		if (m_send == null || m_receive == null || m_receive.m_introduce_info == null)
		{
			return false;
		}

		NetSend.IntroduceInfo info = new NetSend.IntroduceInfo();
		// Built from the received message and the current player status.
		info.message = m_receive.m_introduce_info.message;
		info.status = PlayDataManager.PlayerData.PlayerStatus;

		m_send.m_introduce_info = info;
		return true;
	}

	/**
	 * 経験値情報の構築
	 */
	private void BuildExpInfoFromPlayerData()
	{
		NetReceive.ExpInfo exp_info = new NetReceive.ExpInfo();
		bool is_exist_exp = false;

		exp_info.money = 0;
		// Starts empty, so a reward with no exp array gives zero job rows.
		exp_info.jobsets = new NetReceive.JobExpSet[0];

		Net.BarStoredAction.HireExpInfo hire_exp = PlayDataManager.PlayerData.BarReward;
		// Copies gold and each exp entry's type and value from the stored bar reward in player
		// data.
		exp_info.money = (uint)hire_exp.gold;
		if (hire_exp.exp != null)
		{
			exp_info.jobsets = new NetReceive.JobExpSet[hire_exp.exp.Length];
			for (int i = 0; i < exp_info.jobsets.Length; ++i )
			{
				NetReceive.JobExpSet job_exp;
				job_exp.job = (GameDataCommon.JOB)hire_exp.exp[i].type;
				job_exp.exp = (uint)hire_exp.exp[i].value;
				exp_info.jobsets[i] = job_exp;
			}
		}

		// The exist flag comes from the reward's IsExist, not from the array length.
		is_exist_exp = hire_exp.IsExist;

		m_receive.m_exp_info = exp_info;
		// Also sets is_exp_exist, which the top icon and GetExp both read.
		m_receive.m_action_status.is_exp_exist = is_exist_exp;
	}

	/**
	 * 仲間一覧情報の構築
	 */
	private void BuildHireInfo(int _task_id, System.Action _onReceive)
	{
		NetReceive.HireInfo info = new NetReceive.HireInfo();
		// An empty list is kept when the reply is missing, not ok or empty.
		info.chara_list = new NetReceive.HireInfo.HireCharaInfo[0];

		// @memo
		// 本来は戻り値で受け取るのが自然だが、致し方なく応答結果から解析する。
		Net.BarStoredAction.ResponseParam_hired_history data = Net.ActionApi.BarStored_hired_historyResponse(NetTask.GetResult(_task_id));
		if (data != null && data.is_ok && data.m_hired_list != null && data.m_hired_list.Length > 0)
		{
			info.chara_list = new NetReceive.HireInfo.HireCharaInfo[data.m_hired_list.Length];
			for (int i = 0; i < info.chara_list.Length; ++i)
			{
				// Each entry is converted in order, so row index matches the server list index.
				info.chara_list[i] = CreateHireCharaInfoByNpcHiredInfo(ref data.m_hired_list[i]);
			}
		}
		
		m_receive.m_hire_info = info;

		if (_onReceive != null)
		{
			_onReceive();
		}
	}

	/**
	 * 仲間一覧の単体情報を作る
	 */
	private NetReceive.HireInfo.HireCharaInfo CreateHireCharaInfoByNpcHiredInfo(ref Net.ApiCommonData.NPCHiredInfo _hire_info)
	{
		NetReceive.HireInfo.HireCharaInfo hire_info = new NetReceive.HireInfo.HireCharaInfo();
		{
			hire_info.player_id = _hire_info.target_id;
			hire_info.name = _hire_info.npc.avatar_info.char_name;
			// Level is cast to byte.
			hire_info.lv = (byte)_hire_info.npc.content_info.level;
			hire_info.job = (GameDataCommon.JOB)_hire_info.npc.content_info.job;
			hire_info.money = (uint)_hire_info.gold;
			hire_info.jobset.job = (GameDataCommon.JOB)_hire_info.job;
			hire_info.jobset.exp = (uint)_hire_info.exp;
			// Every character starts with None until RequestFriendInfo sets the real state.
			hire_info.friend = NetReceive.FriendStatus.None;
			if( _hire_info.npc.content_info.title != null )
			{
				// Titles are copied only when present; otherwise title stays null.
				hire_info.title = _hire_info.npc.content_info.title;
			}
		}

		return hire_info;
	}

	/**
	 * 紹介情報の構築
	 */
	private void BuildIntroduceInfo(int _task_id, System.Action _onReceive)
	{
		NetReceive.IntroduceInfo info = new NetReceive.IntroduceInfo();

		// @memo
		// 本来は戻り値で受け取るのが自然だが、致し方なく応答結果から解析する。
		Net.GetDataAction.ResponseParam_get_player_data data = Net.ActionApi.GetData_get_player_dataResponse(NetTask.GetResult(_task_id));
		// On failure the default info is stored, a retry message is shown, and the callback still
		// runs so the chain continues.
		if (data != null && data.is_ok)
		{
			info.job = (GameDataCommon.JOB)data.game_data.content.job;
			info.lv = (byte)data.game_data.content.level;
			info.message = data.game_data.bar_message;
		}
		// ヌルがかえってきた
		else
		{
			NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
		}

		m_receive.m_introduce_info = info;
		if (_onReceive != null)
		{
			_onReceive();
		}
	}

	/**
	 * バーメッセージの構築
	 */
	private void BuildBarMessage(int _task_id, System.Action _onReceive)
	{
		// バーメッセージは古い情報かもしれないがいったん破棄する。
		string message = string.Empty;

		// @memo
		// 本来は戻り値で受け取るのが自然だが、致し方なく応答結果から解析する。
		Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name data = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(NetTask.GetResult(_task_id));
		// On failure the message becomes empty and a retry message is shown.
		if (data != null && data.is_ok)
		{
			message = data.bar_message;
		}
		else
		{
			NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
		}

		// The message is stored both in m_receive and in player data.
		m_receive.m_introduce_info.message = message;
		PlayDataManager.PlayerData.PlayerStatus.BarMessage = message;

		if (_onReceive != null)
		{
			_onReceive();
		}
	}

	/**
	 * 戻り値が必要なので、リクエストの終了を待てる専用のコルーチンを。
	 */
	IEnumerator WaitRequestComplete(int _task_id, Action<int> _onReceive)
	{
		print("通信リクエスト待ち：" + _task_id);
		// Polls each frame until the task is done.
		while (!NetTask.IsDone(_task_id))
		{
			yield return null;
		}
		print("通信終了デリゲート実行：" + _onReceive);
		if (_onReceive != null)
		{
			// The callback runs before Unregist so it can still read the task result.
			_onReceive(_task_id);
		}
		print("通信タスク削除");
		NetTask.Unregist(_task_id);
	}

	IEnumerator Dmy_Request(Action<int> _onReceive)
	{
		print("リクエスト送信");

		// 送信
		yield return null;
		
		print("通信中...");
		yield return null;
		print("通信中...");
		yield return null;
		print("通信中...");
		yield return null;
		print("受信完了");
		print("受信デリゲート実行");
		if (_onReceive != null)
		{
			_onReceive(0);
		}
	}

	/**
	 * 紹介結果メッセージを作る
	 */
	private static string GetIntroduceResultMessage(NetSend.IntroduceResult _result)
	{
		// @memo
		// bar_introduce_result にちゃんと必要な説明文が全部入っているという前提に則っている。
		string result = GameDataManager.SystemText.SearchTextString("bar_introduce_result", (int)_result);
		// The result's integer value is the index into the bar_introduce_result text.
		return result;
	}

	/**
	 * 職業の簡易スプライト名を取得
	 */
	public static string GetJobSpriteNameS(GameDataCommon.JOB _job)
	{
		string result = string.Empty;
		// Jobs not listed give an empty sprite name.
		switch (_job)
		{
			case GameDataCommon.JOB.WARRIOR :	result = "job01_warrior";	break;
			case GameDataCommon.JOB.MAGICIAN :	result = "job02_magician";	break;
			case GameDataCommon.JOB.THIEF :		result = "job03_thief";		break;
			case GameDataCommon.JOB.MINSTREL :	result = "job04_minstrel";	break;
		}

		return result;
	}

	/**
	 * 職業の大きいスプライト名を取得
	 */
	public static string GetJobSpriteNameL(GameDataCommon.JOB _job)
	{
		// @memo
		// 仕方なくここに記述、本来は GameDataCommon にあるべき定義
		return "exp_job" + ((int)_job).ToString("00");
	}

	/**
	 * ジョブ名称を取得する
	 */
	public static string GetJobName(GameDataCommon.JOB _job)
	{
		// The key is "job_" plus the job value in two digits, so a job with value 3 looks up
		// "job_03".
		string job_key = "job_" + ((int)_job).ToString("00");
		return GameDataManager.SystemText.SearchTextString(job_key);
	}
}
