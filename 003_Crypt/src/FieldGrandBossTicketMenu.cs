/*
 * Drives a menu that lists grand boss challenge tickets and lets the player spend one on a
 * challenge. Setup builds per-ticket NodeData from player data and hands the list to a scrolling
 * conveyor, which calls AddItem and RemoveItem to build and destroy row objects as they scroll. A
 * per-frame state machine in Update then runs these steps in order: an initial count request, idle
 * selection, a confirm or refusal dialog, the ticket-use request, a fade-out, and finally the
 * OnEnd callback. SetCurGrabossInfo and SetLastShuffledAt must be called before Setup, because
 * SetupList reads both values while it builds the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Common;
using Utility = Common.Utility;
using Generic = System.Collections.Generic;

/// <summary>
/// The component keeps the current step in m_state; button clicks are only acted on in
/// State.Select, so dialogs and network waits cannot be re-entered while another step is running.
/// </summary>
public class FieldGrandBossTicketMenu : MonoBehaviour
{
	#region hierarchy_class_definition
	[System.Serializable]
	public class HierarchyObject
	{
		// 発行チケット数ラベル
		public UILabelGradation LabelTicketNum;
		// 挑戦可能回数ラベル
		public UILabelGradation LabelChallengableNum;
		// チケットのラベル
		public UILabelGradation LabelChallengeNum;
		// チケットテンプレ
		public FieldGrandBossTicketMenu.TicketNode NodeTemplateTicket;
	}

	// 1つの情報を表現するテンプレート
	[System.Serializable]
	public class TicketNode
	{
		public GameObject Parent;

		// グランドボス名
		public UILabelGradation LabelGrabossName;
		// Lvラベル
		public UILabelGradation LabelLv;
		// 発行者ラベル
		public UILabelGradation LabelPublisher;
		// チャレンジ...or 使用済
		public UILabelGradation LabelChallengeButton;
		// チャレンジボタン
		public MenuCommonButton ButtonChallenge;
		// グランドボスアイコン
		public UISprite SpriteGrabossIcon;

		/// <summary>
		/// Clones the template row under the template's own parent and rebinds each field to the
		/// clone's child with the same name as the template's component. Returns null when the
		/// template itself is null.
		/// </summary>
		public static TicketNode CreateCopyInstance( string _name, TicketNode _src )
		{
			if( _src == null ){
				return null;
			}
			
			// コピー生成
			GameObject obj = UnityEngine.Object.Instantiate( _src.Parent ) as GameObject;
			// The template may be kept inactive in the scene, so the clone is activated
			// explicitly.
			obj.SetActive( true );
			// ResetTransform reparents the clone, so the template's local position is copied back
			// right after it.
			Utility.ResetTransform( obj.transform, _src.Parent.transform.parent );
			obj.transform.localPosition = _src.Parent.transform.localPosition;
			obj.name = _name;
			
			// Each child is looked up by its template component's name, so those names must stay
			// unique inside a row for the right component to be found.
			TicketNode node = new TicketNode()
			{
				Parent = obj,
				
				LabelGrabossName	= Utility.FindComponentChildren<UILabelGradation>( _src.LabelGrabossName.name, obj, false ),
				LabelLv				= Utility.FindComponentChildren<UILabelGradation>( _src.LabelLv.name, obj, false ),
				LabelPublisher		= Utility.FindComponentChildren<UILabelGradation>( _src.LabelPublisher.name, obj, false ),
				LabelChallengeButton= Utility.FindComponentChildren<UILabelGradation>( _src.LabelChallengeButton.name, obj, false ),
				ButtonChallenge		= Utility.FindComponentChildren<MenuCommonButton>( _src.ButtonChallenge.name, obj, false ),
				SpriteGrabossIcon	= Utility.FindComponentChildren<UISprite>( _src.SpriteGrabossIcon.name, obj, false ),
			};
			
			return node;
		}
	}
	#endregion // hierarchy_class_definition

	#region parameter_class_definition
	/// <summary>
	/// PstEnd has no handler in Update, so once reached the menu stays idle until it is destroyed.
	/// </summary>
	private enum State
	{
		PreInitTransmit	= 0,	// 初期化通信前処理
		InitTransmit,			// 初期化通信中

		Select,					// 選択状態
		PreDialog,				// 対象選択ダイアログ前処理
		Dialog,					// 対象選択ダイアログ表示中
		PstDialog,				// 対象選択ダイアログ後処理
		
		ShowDisable,			// 選択された対象が使用不可

		PreEnd,					// 終了前処理

		PreTransmit,			// チケット使用通信前処理
		Transmit,				// チケット使用通信中
		
		End,					// 演出終了待ち
		PstEnd,					// 終了後処理
	}

	/// <summary>
	/// Holds everything about one list row: the ticket, the boss definition looked up from the
	/// ticket's boss_id, the icon request and the row's state. The node field is non-null only
	/// while the conveyor has the row built.
	/// </summary>
	private class NodeData
	{
		// 生成されたTicketNode
		public TicketNode node = null;
		// チケット
		public Net.GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo ticket;
		// ボスのパラメータ
		public GDSCharaConfig.MonsterBase mns_base = null;
		// アイコンのリクエスト
		public TexMergeCtx icon_ctx = null;
		// チケット使用状態
		public TicketState state = TicketState.Enable;

		// チケット使用のステート
		public enum TicketState
		{
			/// <summary>
			/// Used is only given to the synthesized entry that SetupList inserts at index 0;
			/// AddItem draws it in the used color and makes it unclickable.
			/// </summary>
			Used					= 0,
			Enable,
			/// <summary>
			/// Disabled rows stay clickable so that ShowChallengeDialog can route them to the
			/// ShowDisable explanation window.
			/// </summary>
			Disable_NotDefeat,		// グランドボスを倒していないので挑戦できない
			Disable_Challenged,		// 挑戦済み
		}
	}

	/// <summary>
	/// Describes the grand boss that has already been summoned with a ticket; an empty player name
	/// means no ticket is in use.
	/// </summary>
	private struct AppearGrandBossInfo
	{
		public string player_name;
		public uint monster_param_id;
		public byte monster_lv;

		public void Reset()
		{
			player_name = string.Empty;
			monster_param_id = 0;
			monster_lv = 0;
		}

		public bool IsUsedTicket()
		{
			return !string.IsNullOrEmpty( player_name );
		}

		public bool IsExistGraboss()
		{
			// Both id and level must be non-zero; for example id 12 with level 0 counts as no boss
			// present.
			return ( monster_param_id != 0 && monster_lv != 0 );
		}
	}
	#endregion // parameter_class_definition

	#region serialize_field
	// ヒエラルキーデータ
	[SerializeField] private HierarchyObject m_HierarchyObject;

	// スクロールコントローラー
	[SerializeField] private MenuCommonConveyor m_Conveyor;

	// グランドボスの回復時間
	[SerializeField] private UISprite m_SpriteResetTimeH;
	/// <summary>
	/// Paired with m_SpriteResetTimeH, these show the tens and ones digits of the time left until
	/// reset.
	/// </summary>
	[SerializeField] private UISprite m_SpriteResetTimeL;
	/// <summary>
	/// Gets its "&lt;T&gt;" placeholder replaced every frame with the hours or minutes unit text.
	/// </summary>
	[SerializeField] private UILabelGradation m_LabelTime;

	// Atlasのマテリアルシェーダー使ってるやつ
	[SerializeField] private UIAtlas m_AtlasGrabossMenu;
	#endregion // serialize_field

	#region fields
	// 付与されるチケットリスト
	private NodeData[] m_node_array = null;
	// 現在挑戦できるグランドボスの情報
	private AppearGrandBossInfo m_cur_graboss_info;

	// 選択されたノードのインデックス
	private int m_sel_idx = 0;

	// どれかのチケットが使用されたときのインデックス（マイナス値はチケット未使用）
	private int m_use_idx = -1;

	// state
	private State m_state = State.Select;

	// メニュー開始時間
	private DateTime m_start_menu_time = DateTime.MinValue;
	// メニュー閉じた時間
	private DateTime m_last_shuffled_at = DateTime.MinValue;

	/// <summary>
	/// Called once from Update_End. The bool is true and the info holds the spent ticket after a
	/// successful use; otherwise it is false and the info is a newly constructed default.
	/// </summary>
	public System.Action<bool, Net.GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo> OnEnd = null;

	// 直前で使われていたアイコンシェーダー
	private Shader m_pre_used_icon_shader = null;

	// 各種コンポーネント
	private MenuBug m_menu_bug = null;
	private MenuYesNoWindow m_yes_no_win = null;

	// 初回のチケットリストの通信完了フラグ
	private bool m_is_end_init_transmit = false;
	// チケット使用の通信完了フラグ
	private bool m_is_end_transmit = false;

	// チケット使用通信のレスポンスデータ
	private Net.GrandBossStoredAction.ResponseParam_use_ticket m_res_use_ticket = null;

	// ダイアログで選択が完了したかどうかのフラグ（true:使用する、false:キャンセルする）
	private bool m_is_use_ticket = false;

	// 選択したチケットが有効期限切れかどうかのフラグ
	private bool m_is_expired_ticket = false;

	#endregion // field

	#region constants
	// 使用不能時の背景
	private static readonly Color COLOR_BUTTON_DISABLE = new Color( 0.5f, 0.5f, 0.5f, 1.0f );
	// 使用済み時のラベル
	private static readonly Color COLOR_LABEL_USED = new Color32( 255, 100, 110, 255 );
	#endregion // constants

	#region property
	// ノードの個数
	private uint NodeNum {
		get {
			// Returns 0 while no list has been built, for example when there are no tickets and
			// none is in use.
			return (uint)( ( m_node_array != null ) ? m_node_array.Length : 0 );
		}
	}
	#endregion // property

	#region function
	//---------------------------------------------------------------------------
	// 初期化
	//---------------------------------------------------------------------------
	void Awake()
	{
		// Clears the current-boss info, so IsUsedTicket and IsExistGraboss are false until
		// SetCurGrabossInfo supplies values.
		m_cur_graboss_info.Reset();
	}

	//---------------------------------------------------------------------------
	// 破棄
	//---------------------------------------------------------------------------
	void OnDestroy()
	{
		// Restores the atlas shader that Setup swapped out and drops the icon textures the rows
		// requested.
		DeleteResource();
	}

	//---------------------------------------------------------------------------
	// ボタンが押されたとき
	//---------------------------------------------------------------------------
	private void OnButtonClick( GameObject _obj )
	{
		// The back button from MenuBug is also routed here, so it too is ignored outside the
		// Select state.
		if( _obj == null || m_state != State.Select ){
			return;
		}

		switch( _obj.name ){
			case "btn_challenge":
				int idx = 0;
				// AddItem names each row root with three digits, so a button directly under a root
				// named "007" parses to index 7.
				if( int.TryParse( _obj.transform.parent.name, out idx ) ){
					// チヤレンジボタン
					ShowChallengeDialog( idx );
				}
				break;
				
			case "Button_Back":
				End();
				break;
				
			default:
				break;
		}
	}

	//---------------------------------------------------------------------------
	// 挑戦するかどうかのダイアログ表示
	//---------------------------------------------------------------------------
	private void ShowChallengeDialog( int _idx )
	{
		// Indices past the list end are ignored; m_sel_idx keeps its previous value.
		if( _idx >= this.NodeNum ){
			return;
		}
		m_sel_idx = _idx;

		// 確認画面が表示できるまで待機
		MenuLayerManager.IncLayer();

		//有効期限切れ？
		var valid_time = GDDFlagStatus.ToNextLoginTime(m_start_menu_time, 4 ) - m_start_menu_time;
		var elapsed_time = DateTime.Now - m_start_menu_time;
		m_is_expired_ticket = ( valid_time < elapsed_time );
		Debug.Log("valid_time:"+valid_time);Debug.Log("elapsed_time:"+elapsed_time);

		// 挑戦できるかどうか
		bool is_enable_challenge = true;
		NodeData node_data = this.GetNodeData( m_sel_idx );
		if( node_data != null ){
			if( node_data.state != NodeData.TicketState.Enable ){
				is_enable_challenge = false;
			}
		}

		// Only a live, enabled ticket gets the Yes/No confirmation; an expired or disabled one
		// gets a one-button explanation instead. Each window resource is loaded here and polled
		// for in the next state.
		if( !m_is_expired_ticket && is_enable_challenge ){
			// 確認画面読み込み
			MenuResourceManager.LoadResource( "YesNoWindow" );
			ChangeState( State.PreDialog );
		}
		else {
			// 挑戦できないのでダイアログ表示
			MenuResourceManager.LoadResource( "TouchWaitWindow" );
			ChangeState( State.ShowDisable );
		}
	}
	#endregion // function

	#region public_function
	//---------------------------------------------------------------------------
	/**
	 * @brief	開始
	 */
	//---------------------------------------------------------------------------
	public void Setup()
	{
		// The current atlas shader is saved before it is replaced, so DeleteResource can put it
		// back when the menu is destroyed.
		IconManager.UnloadRequestTextureAll();
		// アトラスのシェーダーを一時的に変更
		m_pre_used_icon_shader = IconManager.GetUIAtlasShader();
		if( m_AtlasGrabossMenu != null && m_AtlasGrabossMenu.spriteMaterial != null ){
			IconManager.SetUIAtlasShader( m_AtlasGrabossMenu.spriteMaterial.shader );
		}

		// The list is built before the MenuBug is configured and before the start time is stamped;
		// the first network request starts on the next Update.
		SetupList();
		m_menu_bug = FindObjectOfType( typeof( MenuBug ) ) as MenuBug;
		if( m_menu_bug != null ){
			m_menu_bug.PushIconInfo();
			m_menu_bug.ResetBackButtonEvent();
			m_menu_bug.EnableSetting = MenuBug.EnableMenu.Back;
			m_menu_bug.BackSpriteName = "cansel";
			// Whatever object MenuBug passes goes through OnButtonClick's name switch, which
			// leaves the menu only on the "Button_Back" name.
			m_menu_bug.BackClickEvent = (obj) => { OnButtonClick(obj); };
		}

		// This timestamp is the base for the expiry check in ShowChallengeDialog.
		m_start_menu_time = DateTime.Now;
		// Entering PreInitTransmit fires the use-count request on the next frame.
		ChangeState( State.PreInitTransmit );
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	挑戦できるグランドボスの情報を入手
	 */
	//---------------------------------------------------------------------------
	public void SetCurGrabossInfo( string _player_name, uint _mons_param_id, byte _mons_lv )
	{
		m_cur_graboss_info.player_name = _player_name;
		m_cur_graboss_info.monster_param_id = _mons_param_id;
		m_cur_graboss_info.monster_lv = _mons_lv;
	}
	//---------------------------------------------------------------------------
	/**
	 * @brief	参加権を取得した時間
	 */
	//---------------------------------------------------------------------------
	public void SetLastShuffledAt( DateTime _time )
	{
		// SetupList uses this time to decide whether the reset boundary has passed since it was
		// set, which disables every ticket.
		m_last_shuffled_at = _time;
	}

	//---------------------------------------------------------------------------
	/**
	 @brief	終了
	 */
	//---------------------------------------------------------------------------
	public void End()
	{
		// Only switches the state; the fade-out and cleanup happen over the following frames in
		// Update_PreEnd and Update_End.
		ChangeState( State.PreEnd );
	}

	#endregion // public_function

	#region private_function
	//---------------------------------------------------------------------------
	private void DeleteResource()
	{
		// Releases every requested texture, including the boss icons that SetupList asked
		// IconManager to load.
		IconManager.UnloadRequestTextureAll();
		// シェーダーを一時前に使われていたものに戻す
		if( m_pre_used_icon_shader != null ){
			IconManager.SetUIAtlasShader( m_pre_used_icon_shader );
		}
	}

	//---------------------------------------------------------------------------
	private void SetupList()
	{
		// リストの生成
		List<Net.GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo> info_list =
			new List<Net.GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo>( PlayDataManager.PlayerData.GrandBossTicketList );
		// A copy of the player's ticket list is taken, so inserting the used entry below does not
		// change the player data.
		int info_list_count = info_list.Count;

		// 挑戦済みフラグ
		bool is_used_ticket = m_cur_graboss_info.IsUsedTicket();

		// With no tickets and no used ticket, m_node_array stays null and the conveyor is given
		// zero objects.
		if( info_list_count > 0 || is_used_ticket ){
			//----------------------------------------
			// 選択されたときのステート
			NodeData.TicketState state = NodeData.TicketState.Enable;
			// リセット時間を超えてメニューを閉じているかどうか
			bool is_after_reset = ( DateTime.Now >= GDDFlagStatus.ToNextLoginTime( m_last_shuffled_at, 4 ) );
			// One state is computed for every row. For example, if the boss was beaten, the reset
			// has not passed, the limit is 3 and UseTicketNumToday is 3, every row becomes
			// Disable_Challenged.
			if( !PlayDataManager.PlayerData.IsGrandBossWin || is_after_reset ){
				// ボスを倒していないので挑戦できない
				state = NodeData.TicketState.Disable_NotDefeat;
			}
			else{
				if( PlayDataManager.PlayerData.UseTicketNumToday >= GameDataManager.OutSideParam.graboss_ticket_use_limit ){
					// 今日挑戦した回数が規定値を超えているので挑戦できない
					state = NodeData.TicketState.Disable_Challenged;
				}
			}

			// 挑戦済みの場合は先頭に挿入
			if( is_used_ticket ){
				// The ticket already in use is not in the player's list, so an entry is rebuilt
				// from m_cur_graboss_info and shown first.
				Net.GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo info;
				info = new Net.GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo();
				info.info.player_name = m_cur_graboss_info.player_name;
				info.info.boss_id = m_cur_graboss_info.monster_param_id;
				info.info.level = m_cur_graboss_info.monster_lv;

				info_list.Insert( 0, info );
				info_list_count++;
			}

			// ノード生成
			m_node_array = new NodeData[info_list_count];
			for( int i = 0; i < info_list_count; i++ ){
				NodeData data = new NodeData();

				// チケットを保存
				data.ticket = info_list[i];
				// If the boss id or its base entry is missing, mns_base and icon_ctx stay null,
				// and AddItem shows an empty name.
				GDSCharaParam.MonsterParam mparam = GameDataManager.CharaParam.SearchMonsterParam( data.ticket.info.boss_id );
				if( mparam != null ){
					data.mns_base = GameDataManager.CharaConfig.SearchMonsterBase( mparam.base_id );
					if( data.mns_base != null ){
						data.icon_ctx = IconManager.LoadRequestTexture( "Menu/EnemyIcon/" + data.mns_base.model_data_name + ".png" );
					}
				}
				data.state = state;

				m_node_array[i] = data;
			}

			// 使用済みに設定
			if( is_used_ticket ){
				// Overrides the shared state only for the inserted entry, which is always at index
				// 0.
				m_node_array[0].state = NodeData.TicketState.Used;
			}
		}
		
		// リストが変わったので更新
		m_Conveyor.ObjectNum = ( m_node_array != null ) ? m_node_array.Length : 0;
		// Setting the callbacks and forcing an update makes the conveyor call AddItem for the rows
		// it shows now.
		m_Conveyor.CallbackFuncAddObject = AddItem;
		m_Conveyor.CallbackFuncRemoveObject = RemoveItem;
		m_Conveyor.ForceUpdate();
	}

	//---------------------------------------------------------------------------
	/**
	 @brief	更新処理
	 */
	//---------------------------------------------------------------------------
	private void UpdateLabel()
	{
		uint num = (uint)(( m_node_array != null ) ? m_node_array.Length : 0);

		// チケット発行数
		var tickets = PlayDataManager.PlayerData.GrandBossTicketList;
		// The issued-ticket count comes from the player's list, so the synthesized used entry is
		// not counted.
		m_HierarchyObject.LabelTicketNum.text = (tickets != null) ? (tickets.Length.ToString()) : ("0");

		// 挑戦可能回数
		m_HierarchyObject.LabelChallengeNum.text = GameDataManager.SystemText.SearchTextString("gbt_challenge_num", 1);
		Debug.Log(m_HierarchyObject.LabelChallengeNum.text);
		// AddComponentNoDuplication reuses an existing UILabelReplaceTag, so repeated calls keep
		// one replacer on the label.
		UILabelReplaceTag replace_tag_ = GameManager.AddComponentNoDuplication<UILabelReplaceTag>( m_HierarchyObject.LabelChallengeNum.gameObject );
		if( replace_tag_ != null ){
			// Shows the remaining uses for today; for example, a limit of 3 with 1 used shows 2.
			replace_tag_.AddReplace( "<NUM>", ( GameDataManager.OutSideParam.graboss_ticket_use_limit - PlayDataManager.PlayerData.UseTicketNumToday ).ToString() );
		}
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	リストに追加
	 */
	//---------------------------------------------------------------------------
	private void AddItem( int _idx, Transform _parent )
	{
		// Called by the conveyor; the row object is created on demand and stored in
		// m_node_array[_idx].node until RemoveItem destroys it.
		if( m_node_array == null || _idx >= m_node_array.Length ){
			return;
		}

		// ノードを作成
		TicketNode node = TicketNode.CreateCopyInstance( _idx.ToString("d3"), m_HierarchyObject.NodeTemplateTicket );

		Utility.ResetTransform( node.Parent.transform, _parent);
		// ResetTransform under the conveyor's parent resets the position, so the template's local
		// position is reapplied.
		node.Parent.transform.localPosition = m_HierarchyObject.NodeTemplateTicket.Parent.transform.localPosition;
		
		// データ
		NodeData data = m_node_array[_idx];

		// ボスのアイコン
		IconManager.CreateRequestNGUIObject( data.icon_ctx, node.SpriteGrabossIcon.gameObject, true );

		// ボスの名前
		node.LabelGrabossName.text = ( data.mns_base != null ) ? ( data.mns_base.GetName() ) : ( string.Empty );

		// Lv
		node.LabelLv.text = GameDataManager.SystemText.SearchTextString( "mysta_cmn_lv" ) + data.ticket.info.level;

		// 発行者
		if( !string.IsNullOrEmpty( data.ticket.info.player_name ) ){
			// An empty publisher name leaves the template's label text as it is.
			node.LabelPublisher.text = data.ticket.info.player_name;
		}

		// ボタンのステート
		string text_key = string.Empty;
		switch( data.state ){
			case NodeData.TicketState.Used:{
				text_key = "gbt_btn_used";
				// A used ticket gets the used label color, loses its challenge icon and has its
				// collider disabled, so it can no longer be tapped.
				node.LabelChallengeButton.TopColor		= COLOR_LABEL_USED;
				node.LabelChallengeButton.BottomColor	= COLOR_LABEL_USED;
				
				// チャレンジアイコンを消す
				UISprite icon = node.ButtonChallenge.gameObject.GetComponentInChildren<UISprite>();
				// GetComponentInChildren also checks the button object itself, so the first
				// UISprite found there or below is the one hidden.
				if( icon != null ){
					icon.gameObject.SetActive( false );
				}
				// コライダー殺す
				if( node.ButtonChallenge.collider != null ){
					node.ButtonChallenge.collider.enabled = false;
				}
			}break;
				
			// Disabled rows are only tinted gray and stay tappable, so the player can see why they
			// cannot challenge.
			case NodeData.TicketState.Disable_NotDefeat:
			case NodeData.TicketState.Disable_Challenged:
				text_key = "gbt_btn_challenge";
				Common.UI.SetColorChildren( node.ButtonChallenge.gameObject, COLOR_BUTTON_DISABLE );
				break;
				
			case NodeData.TicketState.Enable:
				text_key = "gbt_btn_challenge";
				break;
		}
		node.LabelChallengeButton.text = GameDataManager.SystemText.SearchTextString( text_key );

		// Update_PreDialog reads this node's name and level labels into the dialog text.
		m_node_array[_idx].node = node;
	}

	//---------------------------------------------------------------------------
	private void RemoveItem( int _idx, Transform _parent )
	{
		// Only the row object is destroyed; the NodeData stays, so a later AddItem can rebuild the
		// same row.
		if( m_node_array == null || _idx < 0 || _idx >= m_node_array.Length ){
			return;
		}

		if( m_node_array[_idx].node != null ){
			GameObject.Destroy( m_node_array[_idx].node.Parent );
			m_node_array[_idx].node = null;
		}
	}


	#region function_update
	//---------------------------------------------------------------------------
	/**
	 * @brief	更新処理
	 */
	//---------------------------------------------------------------------------
	private void Update()
	{
		// Select and PstEnd have no handler: Select waits for button input and PstEnd is final.
		switch( m_state ){
		case State.PreInitTransmit:
			Update_PreInitTransmit();
			break;

		case State.InitTransmit:
			Update_InitTransmit();
			break;

		case State.PreDialog:
			Update_PreDialog();
			break;
			
		case State.Dialog:
			Update_Dialog();
			break;
			
		case State.PstDialog:
			Update_PstDialog();
			break;

		case State.ShowDisable:
			Update_ShowDisable();
			break;

		case State.PreTransmit:
			Update_PreTransmit();
			break;

		case State.Transmit:
			Update_Transmit();
			break;

		case State.PreEnd:
			Update_PreEnd();
			break;

		case State.End:
			Update_End();
			break;
		}

		// 更新時間
		UpdateResetTime();
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	State.PreInitTransmit
	 */
	//---------------------------------------------------------------------------
	private void Update_PreInitTransmit()
	{
		// Asks the server for today's ticket use count; the callback only raises a flag, which
		// Update_InitTransmit polls.
		StartCoroutine( MenuGameDataUtil.RequestUseGrandBossTicketNum( (b, res)=> {
				m_is_end_init_transmit = true;

				if( res != null ){
					// When the response is null the locally stored count is kept, and the flag is
					// still set, so the menu still opens.
					PlayDataManager.PlayerData.UseTicketNumToday = (byte)res.ticket_num;
				}

				Debug.Log("END InitTransmit");
			}) );

		// The state changes right after starting the coroutine, so the request is issued only
		// once.
		ChangeState( State.InitTransmit );
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	State.InitTransmit
	 */
	//---------------------------------------------------------------------------
	private void Update_InitTransmit()
	{
		// Labels are only updated after the count arrives, because the remaining-uses text depends
		// on UseTicketNumToday.
		if( m_is_end_init_transmit ){
			// UI更新
			UpdateLabel();
			// フェードイン
			MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
			// 選択状態へ
			ChangeState( State.Select );
		}
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	State.PreDialog
	 */
	//---------------------------------------------------------------------------
	private void Update_PreDialog()
	{
		// ダイアログ生成
		if( MenuResourceManager.IsLoadedResource( "YesNoWindow" ) ){
			// The resource is freed as soon as the instance exists; the window itself is then
			// parented under this menu.
			m_yes_no_win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>( "YesNoWindow" );
			MenuResourceManager.RemoveResource( "YesNoWindow" );
			if( m_yes_no_win != null ){
				m_yes_no_win.transform.parent = this.transform;
				
				MenuLayerManager.SetTagInHierarchy( m_yes_no_win.gameObject );

				// 出現しているグランドボス対処
				string message_key = ( m_cur_graboss_info.IsExistGraboss() )
										? ( "gbt_dlg_use_ticket_gb_exist" )
										: ( "gbt_dlg_use_ticket" );
				m_yes_no_win.WinText.text = GameDataManager.SystemText.SearchTextString( message_key );
				// ラベル差し込み
				NodeData node = GetNodeData( m_sel_idx );
				// The "<ENM_NAME>" and "<LV>" tags are filled from the selected row's labels, so
				// the row must be built by the conveyor at this point.
				if( node != null ){
					UILabelReplaceTag replace_tag_ = GameManager.AddComponentNoDuplication<UILabelReplaceTag>( m_yes_no_win.WinText.gameObject );
					if( replace_tag_ != null ){
						replace_tag_.AddReplace( "<ENM_NAME>", node.node.LabelGrabossName.text );
						replace_tag_.AddReplace( "<LV>"		 , node.node.LabelLv.text );
					}
				}

				// With auto-delete on, the window removes itself after closing, which is why
				// Update_Dialog drops its reference once IsShow turns false.
				m_yes_no_win.IsAutoDelete = true;
				m_yes_no_win.IsAutoResize = true;
				m_yes_no_win.IsUseBackDark = true;
				StartCoroutine( m_yes_no_win.ShowWindow() );
			}

			// Reset before waiting, so a window that failed to create counts as a cancel.
			m_is_use_ticket = false;
			ChangeState( State.Dialog );
		}
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	State.Dialog
	 */
	//---------------------------------------------------------------------------
	private void Update_Dialog()
	{
		// A missing window goes straight to post-processing with m_is_use_ticket still false,
		// which returns to Select.
		if( m_yes_no_win == null ){
			// いないので後処理へ
			ChangeState( State.PstDialog );
			return;
		}
		
		if( !m_yes_no_win.IsShow ){
			// The Result is read at the moment the window closes, before the reference is dropped.
			m_is_use_ticket = m_yes_no_win.Result;
			m_yes_no_win = null;
			ChangeState( State.PstDialog );
		}
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	State.PstDialog
	 */
	//---------------------------------------------------------------------------
	private void Update_PstDialog()
	{
		// Balances the IncLayer from ShowChallengeDialog on both the Yes and No paths.
		MenuLayerManager.DecLayer();
		
		if( m_is_use_ticket ){
			ChangeState( State.PreTransmit );
		}
		else{
			ChangeState( State.Select );
		}
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	State.ShowDisable
	 */
	//---------------------------------------------------------------------------
	private void Update_ShowDisable()
	{
		if( MenuResourceManager.IsLoadedResource( "TouchWaitWindow" ) ){
			MenuTouchWaitWindow twin = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>( "TouchWaitWindow" );
			MenuResourceManager.RemoveResource( "TouchWaitWindow" );
			if( twin != null ){
				twin.transform.parent = this.transform;
				MenuLayerManager.SetTagInHierarchy( twin.gameObject );
				NodeData node = GetNodeData( m_sel_idx );
				string text_key = string.Empty;
				// Expiry wins over the row's state; an Enable row only gets here when it has
				// expired.
				if( m_is_expired_ticket ){
					text_key = "gbt_dlg_expired_ticket";
				}
				else if( node.state == NodeData.TicketState.Disable_NotDefeat ){
					text_key = "gbt_dlg_use_ticket_disable_not_defeat";
				}
				else if( node.state == NodeData.TicketState.Disable_Challenged ){
					text_key = "gbt_dlg_use_ticket_disable_challenged";
				}
				twin.WinText.text = GameDataManager.SystemText.SearchTextString( text_key );
				twin.IsAutoDelete = true;
				twin.IsAutoResize = true;
				twin.IsUseFadeIn = true;
				twin.IsUseFadeOut = true;
				twin.IsUseDark = true;

				// The layer is released only when the window finishes, even though the menu
				// returns to Select right away.
				twin.OnFinish = ( )=>{
					MenuLayerManager.DecLayer();
				};
				twin.ShowByMyself();
			}
			ChangeState( State.Select );
		}
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	State.PreTransmit
	 */
	//---------------------------------------------------------------------------
	private void Update_PreTransmit()
	{
		// 選択されたのが使用不能チケットならば抜ける
		NodeData sel_node = GetNodeData( m_sel_idx );
		if( m_is_use_ticket || sel_node == null ){
			ChangeState( State.Select );
		}

		// The response and flag are cleared before the request, so Update_Transmit cannot act on a
		// previous result.
		m_res_use_ticket = null;
		m_is_end_transmit = false;

		// リクエスト生成
		Net.GrandBossStoredAction.RequestParam_use_ticket param = new Net.GrandBossStoredAction.RequestParam_use_ticket();
		// The server identifies the ticket by its seed.
		param.ticket_seed = sel_node.ticket.info.seed;

		// The callback stores the response and raises the flag; Update_Transmit checks both.
		StartCoroutine( MenuGameDataUtil.RequestUseGrandBossTicket( param, (b,res)=> {
			m_res_use_ticket = res;
			m_is_end_transmit = true;

			Debug.Log("END Transmit");
		}) );

		ChangeState( State.Transmit );
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	State.Transmit
	 */
	//---------------------------------------------------------------------------
	private void Update_Transmit()
	{
		if( m_is_end_transmit ){
			// 結果を取得できた
			if( m_res_use_ticket != null && m_res_use_ticket.is_ok ){
				NodeData node = GetNodeData( m_sel_idx );
				PlayDataManager.PlayerData.UseGrandBossTicket( node.ticket );
				// m_use_idx marks which ticket was spent, for Update_End to report through OnEnd.
				m_use_idx = m_sel_idx;

				// この演出だけなぜか通信成功を待ってから次のシーンに行くので、通信終わったら終了処理を走らせる
				End();
			}
			else {
				ChangeState( State.Select );
			}
		}
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	State.PreEnd
	 */
	//---------------------------------------------------------------------------
	private void Update_PreEnd()
	{
		// The fade-out is started once; Update_End waits for MenuFade to finish before tearing
		// down.
		MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Bottom );
		ChangeState( State.End );
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	State.End
	 */
	//---------------------------------------------------------------------------
	private void Update_End()
	{
		if( !MenuFade.IsPlaying() ){
			// リストを破棄
			m_Conveyor.Reset( false, false );
			m_Conveyor.ForceUpdate();
			
			if( m_menu_bug != null ){
				m_menu_bug.PopIconInfo();
			}
			
			// Moving to PstEnd first ensures this teardown runs only once, even though the code
			// below continues in the same frame.
			ChangeState( State.PstEnd );
		
			// 使用するチケットが決定した
			NodeData node = GetNodeData( m_use_idx );
			// m_use_idx is -1 unless a use succeeded, and GetNodeData(-1) returns null, so
			// cancelled sessions report false and skip the save.
			bool is_ticket = ( node != null );
			if( is_ticket ){
				PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL, true );
			}

			if( OnEnd != null ){
				Net.GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo info = new Net.GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo();
				if( is_ticket ){
					info = node.ticket;
					Debug.Log( "GrabossID : " + info.info.boss_id );
				}
				OnEnd( is_ticket, info );
			}
		}
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	更新処理
	 */
	//---------------------------------------------------------------------------
	private void UpdateResetTime()
	{
		// Picks whole hours while at least one full hour remains, otherwise minutes, rounding up.
		// For example, 2h10m gives Hours 2 and ceil(2.17) = 3, so the sprites show "y_0" and "y_3"
		// with unit index 2; 45 minutes gives 45 with unit index 3.
		int hour_or_min = 0;
		int str_key_idx = 0;

		TimeSpan span = GDDFlagStatus.ToNextLoginTime(DateTime.Now, 4) - DateTime.Now;
		if( span.Hours > 0 ){
			hour_or_min = (int) Mathf.Ceil( (float) span.TotalHours );
			str_key_idx = 2;
		}
		else {
			hour_or_min = (int) Mathf.Ceil( (float) span.TotalMinutes );
			str_key_idx = 3;
		}

		// Only two digit sprites exist, so the value is split into tens (value / 10) and ones
		// (value % 10).
		m_SpriteResetTimeH.spriteName = "y_" + (hour_or_min / 10).ToString();
		m_SpriteResetTimeL.spriteName = "y_" + (hour_or_min % 10).ToString();
		
		// ラベルの差し込み
		UILabelReplaceTag replace_tag_ = GameManager.AddComponentNoDuplication<UILabelReplaceTag>(m_LabelTime.gameObject);
		if( replace_tag_ != null ) {
			replace_tag_.AddReplace( "<T>", GameDataManager.SystemText.SearchTextString( "gbt_reset_time", str_key_idx ) );
		}
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	ステートの変更
	 */
	//---------------------------------------------------------------------------
	private void ChangeState( State _state )
	{
		// Every transition goes through here, so the debug log traces the full state sequence.
		Debug.Log( "GrabossState : " + _state );
		m_state = _state;
	}

	//---------------------------------------------------------------------------
	/**
	 * @brief	取得する
	 */
	//---------------------------------------------------------------------------
	private NodeData GetNodeData( int _idx )
	{
		// Out-of-range indices, including the -1 default of m_use_idx, return null instead of
		// throwing.
		return ( m_node_array != null && _idx >= 0 && _idx < m_node_array.Length )
				? ( m_node_array[_idx] )
				: ( null );
	}
	#endregion // function_update
	#endregion // function
}
