/*
 * Runs the in-game quest list menu, which has three tabs: quests being checked, all quests, and
 * story quests. Each tab is a loop object registered with a MainMenuLoopController under the tab's
 * Loop value. Button handlers on this component forward every click to whichever loop is current.
 * That loop rebuilds its row data and feeds the shared drag conveyor, which asks it to place or
 * pool QuestListItem rows by index. The component holds the shared state (current mask filter,
 * background sprite, card-view resource), and Start loads that resource, which OnDestroy releases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 * ゲーム中に表示されているメニュー(クエスト一覧)を管理します
 */
public class MenuQuestList : MainMenuBase
{
	[System.Serializable]
	public class Obj
	{
		public MenuCommonButton   ButtonMask;    // マスクボタン
		public UILabelGradation   LabelAcceptedNum;// ラベル：受注数
		public UILabelGradation   LabelClearNum;    // ラベル：クリア数
		public UILabelGradation   LabelMask;    // ラベル：マスクボタン
		public UISprite     SpriteBack;    // 背景
		public GameObject ButtonBack;
		/// <summary>
		/// Each tab's m_Param holds the Loop id that is passed to ChangeLoop when that tab becomes
		/// active.
		/// </summary>
		public MainMenuCommon.TabSet m_TabSet = new MainMenuCommon.TabSet();
	}

	#region 変数
	/// <summary>
	/// Inspector-assigned widget references; Awake indexes m_TabSet.m_Tabs 0 to 2, so the tab set
	/// needs at least three tabs.
	/// </summary>
	[SerializeField] private Obj m_Obj;
	[SerializeField] private MenuCommonConveyor m_DragConveyor;
	[SerializeField] private UIFont m_FontRodinM;
	[SerializeField] private UIFont m_FontSkipM;
	[SerializeField] private QuestListItem m_ResQuestListItem;

	// determine loop
	private enum Loop
	{
		Todo = 0,
		All,
		Story,
		Num,
	}

	/// <summary>
	/// Holds the three tab loops keyed by (int)Loop. CallEvent passes a method name as a string,
	/// and those strings match the public handlers of MenuItemTabLoop, so renaming a handler needs
	/// both sides changed.
	/// </summary>
	MainMenuLoopController m_controller = new MainMenuLoopController();
	MenuTodoTabLoop m_loop_todo = new MenuTodoTabLoop();
	MenuQuestTabLoop m_loop_quest = new MenuQuestTabLoop();
	MenuStoryTabLoop m_loop_story = new MenuStoryTabLoop();


	//-------------------
	// クエストタイプ
	private enum MaskType : int
	{
		All = 0,
		UnCompleted,
		Completed,

		Num
	}

	/// <summary>
	/// Indexed by (int)MaskType, so its order must follow All, UnCompleted, Completed.
	/// </summary>
	public readonly string[] MASK_BUTTON_TEXT_ID_ARRAY =
	{
		"qst_list_sort_btn_all" ,		
		"qst_list_sort_btn_not_cleared",
		"qst_list_sort_btn_cleared" 
	};
	
	/// <summary>
	/// The filter applied through CanShow; only the story list consults it.
	/// </summary>
	private MaskType m_cur_mask_type = MaskType.All;

	#endregion

	#region プロパティ
	private static readonly string RES_QUEST_CARD_UI_ROOT = "QuestCardUIRoot";
	public MainMenuLoopController LoopContloller {get {return m_controller;}}
	public MenuCommonConveyor DragConveyor { get { return m_DragConveyor; } }
	public UIFont FontRodinM { get { return m_FontRodinM; } }
	public UIFont FontSkipM { get { return m_FontSkipM; } }
	#endregion
	
	#region プロテクテッド関数
	// setup
	void Awake()
	{

		// ループ設定
		m_controller.AddLoop( (int)Loop.Todo, m_loop_todo );
		// Loops are added before the tabs are given their params, and QuestListSetup runs before
		// the first tab is activated, so the tab set is set up before any selection.
		m_controller.AddLoop( (int)Loop.All, m_loop_quest );
		m_controller.AddLoop( (int)Loop.Story, m_loop_story );

		// Ties each tab button to a loop id, so switching tabs becomes ChangeLoop(m_Param).
		m_Obj.m_TabSet.m_Tabs[0].m_Param = (int)Loop.Todo;
		m_Obj.m_TabSet.m_Tabs[1].m_Param = (int)Loop.All;
		m_Obj.m_TabSet.m_Tabs[2].m_Param = (int)Loop.Story;

		// initialize

		m_loop_todo.QuestListSetup( this, m_Obj.m_TabSet );
		m_loop_quest.QuestListSetup( this, m_Obj.m_TabSet );
		m_loop_story.QuestListSetup( this, m_Obj.m_TabSet );
		m_Obj.m_TabSet.SetActiveTab( m_Obj.m_TabSet.m_Tabs[0].m_Button.gameObject );

	}

	// start
	void Start()
	{

		// セットアップ
		m_controller.Setup();

		// 最初のシーンは確認シーン
		m_controller.ChangeLoop( (int)Loop.Todo, false );

		// クエストラベルを更新
		UpdateQuestLabel();

		// フェードイン
		StartCoroutine( FadeIn( true ) );
		
		// リソースロード
		LoadResource();
	}

	void OnDestroy()
	{
		// リソース破棄
		UnloadResource();
	}

	private void LoadResource()
	{
		// Starts loading the card-view prefab; OnCardButtonClick does nothing until this resource
		// reports loaded.
		MenuResourceManager.LoadResource( RES_QUEST_CARD_UI_ROOT, 0 );
	}
	
	private void UnloadResource()
	{
		MenuResourceManager.RemoveResource( RES_QUEST_CARD_UI_ROOT );
	}

	// update
	void Update()
	{
		m_controller.Update();
	}

	#endregion

	#region プライベート関数

	// ボタンイベント
	private void OnTabButtonClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnTabButtonClick", _obj );
	}

	public virtual void OnPrevTabButtonClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnPrevTabButtonClick", _obj );
	}

	public virtual void OnNextTabButtonClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnNextTabButtonClick", _obj );
	}

	private void OnMaskButtonClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnMaskButtonClick", _obj );
	}

	private void OnBackButtonClick( GameObject _obj )
	{
		m_controller.CallEvent( "OnBackButtonClick", _obj );
	}

	private void OnCardButtonClick( GameObject _obj )
	{
		int item_idx = -1;
		// Starts at the parent and walks up to the first QuestListItem ancestor. Its object name
		// was set to the row index with format "d3" in AddItem, so "007" parses to 7. If no
		// ancestor is found, -1 is forwarded.
		for( Transform trns = _obj.transform.parent; trns; trns = trns.parent )
		{
			QuestListItem item = trns.GetComponent<QuestListItem>();
			if( item != null )
			{
				item_idx = int.Parse( item.gameObject.name );
				break;
			}
		}
		
		m_controller.CallEvent( "OnCardButtonClick", _obj, item_idx );
	}

	private void UpdateQuestLabel()
	{
		if( m_Obj.LabelAcceptedNum != null )
		{
			int accepted_num = GameDataManager.QuestConfig.GetActiveQuestNum( false );
			// Shows accepted count over a fixed 11, e.g. 4 accepted gives "4/11".
			m_Obj.LabelAcceptedNum.text = accepted_num.ToString() + "/" + 11;
		}
		if( m_Obj.LabelClearNum != null )
		{
			m_Obj.LabelClearNum.text = PlayDataManager.QuestStatus.GetCompleteQuestNum().ToString();
		}
	}

	private void ChangeMaskType()
	{
		
		// Cycles the filter and wraps with modulo Num: All(0) to UnCompleted(1) to Completed(2),
		// then (2+1)%3 = 0 back to All.
		m_cur_mask_type = (MaskType)(((int)m_cur_mask_type + 1) % (int)MaskType.Num);
		if( m_Obj.LabelMask != null )
		{
			m_Obj.LabelMask.text = GameDataManager.SystemText.SearchTextString(MASK_BUTTON_TEXT_ID_ARRAY[(int)m_cur_mask_type]);
		}
	}

	private IEnumerator EndQuestMenu()
	{
		// Input is disabled first so no click lands during the fade. The loop yields one frame at
		// a time until the fade-out reports finished, and only then ends the submenu.
		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Bottom );

		while( MenuFade.IsFadeOut() == false )
		{
			yield return null;
		}

		EndSubMenu( false, MenuFade.FadeDepth.Bottom );
	}

	public bool CanShow( bool _is_complete )
	{
		// All passes every row; the other two pass only rows whose completion flag matches.
		return
			m_cur_mask_type == MaskType.All ||
			(m_cur_mask_type == MaskType.Completed && _is_complete) ||
			(m_cur_mask_type == MaskType.UnCompleted && !_is_complete);
	}

	public void SetActiveMaskButton( bool _actv )
	{
		if( m_Obj.ButtonMask != null )
		{
			m_Obj.ButtonMask.gameObject.SetActive( _actv );
		}
	}

	// 背景を消す/戻す.
	public void SetActiveBackSprite( bool _actv )
	{
		if( m_Obj.SpriteBack != null )
		{
			// The sprite is switched on before its fade-in so the 0-to-1 tween is visible. When
			// hiding, it fades 1-to-0 and the onFinished handler then deactivates it.
			if( _actv ){
				m_Obj.SpriteBack.gameObject.SetActive(true);
			}
			float to = (_actv) ? 1.0f : 0.0f;
			TweenAlpha ta = TweenAlpha.Begin(m_Obj.SpriteBack.gameObject, 0.3f, to);
            ta.from = 1.0f - to;
			ta.Play(true);
			if(_actv){
				ta.onFinished = null;
			} else {
				ta.onFinished = ( x ) =>{ x.gameObject.SetActive(false); };
			}

			// The back button's children fade the opposite way. When the background appears, they
			// fade to 0 and their BoxCollider is disabled at the end; when it hides, they fade to
			// 1 and the collider is re-enabled.
			TweenAlphaChild tc = TweenAlphaChild.Begin(m_Obj.ButtonBack.gameObject, 0.3f, 1.0f - to);
			tc.from = to;
			tc.Play(true);
			tc.onFinished = (x) => {
				BoxCollider col = x.GetComponentInChildren<BoxCollider>();
				if(col){
					col.enabled = !_actv;
				}
			};
		}
	}


	#endregion

	#region inner class
	/// <summary>
	/// Shared behaviour of the three tabs; subclasses only set m_tab_type and the mask button's
	/// visibility. All loops use the owner's one TabSet and DragConveyor, so the active loop must
	/// re-bind the conveyor callbacks (OnRebuildItem) before rows are placed.
	/// </summary>
	public class MenuItemTabLoop : MainMenuLoopBase
	{
		protected enum TabType
		{
			None = 0,
			/// <summary> 確認中. </summary>
			Todo,
			/// <summary> すべて. </summary>
			Quest,
			/// <summary> ストーリー. </summary>
			Story,
		}

		#region 変数
		protected MenuQuestList   m_main;                    // 親
		protected MainMenuCommon.TabSet m_tab;
		
		protected TabType m_tab_type;
		protected List<QuestListItem.Data> m_item_data_list = new List<QuestListItem.Data>();
		/// <summary>
		/// Built alongside m_item_data_list with the same indices, so a row index from a card click
		/// selects the matching id for the card view.
		/// </summary>
		protected uint[] m_quest_id_array;
		/// <summary>
		/// The open card view, if any; while set, Back closes it instead of leaving the menu.
		/// </summary>
		protected QuestCardUIRoot m_quest_card_ui;
  
		// 必要なリストのみ構築する為のストック.
		private QuestListItem[] m_item_list;    // リスト.
		/// <summary>
		/// Pool that hands out and takes back QuestListItem instances, creating new ones through
		/// CreateStockItem.
		/// </summary>
		private MenuCommonConveyorStock<QuestListItem> m_item_stock = new MenuCommonConveyorStock<QuestListItem>();    // ストック.

		#endregion
		
		#region パブリック関数

		// setup
		public virtual void QuestListSetup( MenuQuestList _main, MainMenuCommon.TabSet _tab )
		{
			this.m_main = _main;
				
			this.m_tab = _tab;
			this.m_tab.Setup();
		}

		// start
		public override void OnStart()
		{
			m_tab.IsActive = true;
			OnRebuildItem();
		}

		public override void OnEnd()
		{
			m_tab.IsActive = false;
		}
		
		public virtual void OnTabButtonClick( GameObject _obj )
		{
			m_tab.SetActiveTab( _obj );
			// The newly active tab's m_Param selects the loop, so the tab change and the loop
			// change stay in step.
			m_main.LoopContloller.ChangeLoop((int)m_tab.ActiveTab.m_Param, false);
		}


		public virtual void OnPrevTabButtonClick( GameObject _obj )
		{
			m_tab.ChanagePrevTab();
			m_main.LoopContloller.ChangeLoop((int)m_tab.ActiveTab.m_Param, false);
		}
		public virtual void OnNextTabButtonClick( GameObject _obj )
		{
			m_tab.ChanageNextTab();
			m_main.LoopContloller.ChangeLoop((int)m_tab.ActiveTab.m_Param, false);
		}


		public virtual void OnMaskButtonClick( GameObject _obj )
		{
			// The mask is cycled before the rebuild so the new filter applies to the rows rebuilt
			// here.
			m_main.ChangeMaskType();
			OnRebuildItem();
		}
		

		public virtual void OnBackButtonClick( GameObject _obj )
		{
			if( m_quest_card_ui != null ) {
				m_quest_card_ui.Close();
			} else {
				m_main.StartCoroutine( m_main.EndQuestMenu() );
			}
		}
		
		
		public virtual void OnCardButtonClick( GameObject _obj, int _item_idx )
		{
			// Without the loaded resource the click is ignored and no card view opens.
			if( MenuResourceManager.IsLoadedResource( RES_QUEST_CARD_UI_ROOT ) == false )
			{
				return;
			}
			
			m_quest_card_ui = MenuResourceManager.CreateGameObject<QuestCardUIRoot>( RES_QUEST_CARD_UI_ROOT );
			if( m_quest_card_ui == null )
			{
				return ;
			}
			m_quest_card_ui.IsUseBack = false;
			// Opens the card view over the whole id list, starting at the clicked row's index.
			m_quest_card_ui.ViewQuestCard( m_quest_id_array, _item_idx, QuestCardUIRoot.ViewType.Check_QuestList, QuestCardUIRoot.AppearType.SlideL);

			// Retiring a quest from the card view rebuilds the list so the retired quest's row is
			// refreshed.
			m_quest_card_ui.OnRetireQuest = ( uint id, int idx ) => {
				OnRebuildItem();
			};
			// The background sprite is hidden as the card view begins closing, and shown again
			// just below when it opens.
			m_quest_card_ui.OnCloseBegin = (float time) => {
				m_main.SetActiveBackSprite( false );
			};
			m_main.SetActiveBackSprite( true );
		}
	
		// 生成.
		public virtual void OnRebuildItem()
		{
			// Callbacks are assigned before Reset so any removals or resets Reset triggers reach
			// this loop's methods. The data list is built before ObjectNum is set, since the count
			// sizes the conveyor.
			m_item_stock.CallbackFuncCreateItem = CreateStockItem;
			m_item_stock.CallbackFuncDeleteItem = DeleteStockItem;
			
			m_main.DragConveyor.CallbackFuncAddObject = AddItem;
			m_main.DragConveyor.CallbackFuncRemoveObject = RemoveItem;
			m_main.DragConveyor.CallbackFuncResetObject = ResetItem;
			m_main.DragConveyor.Reset( false, false );
			
			UpdateDataList( m_tab_type );
			m_main.DragConveyor.ObjectNum = m_item_data_list.Count;
			m_main.DragConveyor.ForceUpdate();

			m_main.UpdateQuestLabel();
		}

		#endregion
		#region プライベート関数

		// 新しくアイテムを生成.
		void CreateStockItem( int _idx, Transform _parent )
		{
			m_item_stock.Add( GameObject.Instantiate(m_main.m_ResQuestListItem) as QuestListItem );
		}

		// アイテムを削除.
		void DeleteStockItem( QuestListItem _data )
		{
			if( _data != null ) GameObject.Destroy( _data.gameObject );
		}

		// 初期化.
		void AddItem( int _idx, Transform _trns )
		{
			// Indices outside the data list are ignored.
			if( _idx < 0 || _idx >= m_item_data_list.Count ) return;
			
			// When the data count changed since the array was made, it is reallocated, e.g. 5 rows
			// to 8 gives a new 8-slot array. An index that already holds a row is left alone.
			if( m_item_list != null && m_item_list.Length != m_item_data_list.Count ) m_item_list = null;
			if( m_item_list == null ) m_item_list = new QuestListItem[ m_item_data_list.Count ];
			if( m_item_list[ _idx ] != null ) return;

			// 生成.
			QuestListItem item = m_item_stock.Alloc( _idx, _trns );
			if( item != null )
			{
				// Three-digit name, e.g. index 12 becomes "012", which OnCardButtonClick parses
				// back into the index.
				item.name = _idx.ToString( "d3" );
				item.transform.parent = _trns;
				item.transform.localPosition = Vector3.zero;
				item.transform.localScale = Vector3.one;

				QuestListItem.Type type = (m_tab_type == TabType.Todo) ? QuestListItem.Type.Todo: QuestListItem.Type.Quest;
				item.Setup( m_main.FontSkipM, m_item_data_list[ _idx ], type);
				// Card-button clicks on the row go to the owner component, which resolves the row
				// index and forwards the event to the current loop.
				item.CallBackObjectClickCardButton = m_main.gameObject;

				// アイテムからパネルを外す.
				UIPanel panel = item.GetComponent<UIPanel>();
				if( panel != null )
				{
					GameObject.Destroy( panel );
				}
				
				// 格納.
				m_item_list[ _idx ] = item;
			}
		}

		// リストから抹消.
		void RemoveItem( int _idx, Transform _trns )
		{
			if( m_item_list == null ) return;
			if( _idx < 0 || _idx >= m_item_list.Length ) return;
			
			// 格納からも消去.
			if( m_item_list[ _idx ] != null )
			{
				// Returns the row to the pool rather than destroying it, and frees the slot so
				// AddItem can refill it later.
				m_item_stock.Free( m_item_list[ _idx ] );
				m_item_list[ _idx ] = null;
			}
		}

		// 格納庫を掃除.
		void ResetItem( int _num )
		{
			m_item_stock.Reset();
		}

		private void UpdateDataList( TabType _type )
		{
			// The list is cleared first, so each tab type fills it from scratch. A type outside
			// the three cases leaves it empty, which gives an empty id array.
			m_item_data_list.Clear();
			if( _type == TabType.Todo )
			{
				SetTodoList();
			}
			else if( _type == TabType.Quest )
			{
				SetQuestList();
			}
			else if( _type == TabType.Story )
			{
				SetStoryList();
			}

			// データから新しくQuestリストを作成.
			int count = m_item_data_list.Count;
			m_quest_id_array = new uint[ count ];
			for( int i = 0; i < count; ++i )
			{
				m_quest_id_array[ i ] = m_item_data_list[ i ].Quest.id;
			}
		}

		// 確認中タブに表示するデータを作成します.
		private void SetTodoList()
		{
			// Story quests are excluded. The rest are sorted by category ascending, then id
			// descending, before rows are made.
			List<GDDQuestStatus.ActiveStatus> sort_list = new List<GDDQuestStatus.ActiveStatus>();
			foreach( var acs in PlayDataManager.QuestStatus.ActiveStatusList )
			{
				if( acs == null ) continue;
				if( GDSQuestConfig.GetCatergory( acs.quest_id ) == GDSQuestConfig.CATEGORY.STORY ) continue;
				sort_list.Add( acs );
			}
			sort_list.Sort( SortCategoryDescendingID );

			foreach( GDDQuestStatus.ActiveStatus acs in sort_list )
			{
				GDSQuestConfig.QuestBase cfg = GameDataManager.QuestConfig.SearchQuestConfig( acs.quest_id );
				if( cfg == null ) continue;
				
				// A quest whose current key purposes are all cleared gets one completed row.
				// Otherwise it gets one row per uncleared purpose among slots 0 to 2, so one quest
				// can fill several rows. For example, slot 1 cleared and slots 0 and 2 open gives
				// two rows with PurposeIdx 0 and 2.
				if( acs.IsClearCurKeyPurposeAll == true )
				{
					QuestListItem.Data data = new QuestListItem.Data();
					data.Quest = cfg;
					data.IsCompleted = true;
					m_item_data_list.Add( data );
				}
				else
				{
					for( int purpose_cnt = 0; purpose_cnt < 3; purpose_cnt ++ )
					{
						GDSQuestConfig.Purpose purpose = cfg.GetKeyPurpose( acs.key_pps_set_idx, purpose_cnt );
						if( purpose == null ) continue;
						
						if( acs.IsClearCurKeyPurpose( purpose_cnt ) == true ) continue;

						QuestListItem.Data data = new QuestListItem.Data();
						data.Quest = cfg;
						data.Purpose = purpose;
						data.PurposeIdx = purpose_cnt;
						
						m_item_data_list.Add( data );
					}
				}
			}
		}

		// クエストを表示する実装.
		private void SetQuestList()
		{
			foreach( var acs in PlayDataManager.QuestStatus.ActiveStatusList )
			{
				if( acs == null ) continue;
				if( GDSQuestConfig.GetCatergory( acs.quest_id ) == GDSQuestConfig.CATEGORY.STORY ) continue;

				GDSQuestConfig.CATEGORY category = GDSQuestConfig.GetCatergory( acs.quest_id );
				// Only NORMAL and RANDOM categories are listed, and each quest gets a single row
				// with no purpose.
				if( category == GDSQuestConfig.CATEGORY.NORMAL ||
				    category == GDSQuestConfig.CATEGORY.RANDOM ){
					QuestListItem.Data data = new QuestListItem.Data();
					data.Quest = GameDataManager.QuestConfig.SearchQuestConfig( acs.quest_id );
					m_item_data_list.Add( data );
				}
			}
			
			m_item_data_list.Sort( SortDescendingID );
		}

		// ストーリータブに表示するデータを作成します.
		private void SetStoryList()
		{
			// とりあえず既存のストーリーを得る.
			foreach( var qcfg in GameDataManager.QuestConfig.QuestList )
			{
				if( qcfg == null ) continue;
				if( qcfg.category != GDSQuestConfig.CATEGORY.STORY ) continue;

				GDDQuestStatus.StoryStatus stat = PlayDataManager.QuestStatus.GetStoryStatus( qcfg.id );
				if( stat == null ) continue;
				// A story quest is shown once its phase is 2 or higher, or once it has been
				// cleared at least once; it counts as complete when cleared.
				if( stat.PhaseNo < 2 &&
				    stat.clear_cnt <= 0 ) continue;
				
				bool is_complete = (stat.clear_cnt > 0);
				if( m_main.CanShow( is_complete ) == false ) continue;

				QuestListItem.Data data = new QuestListItem.Data();
				data.Quest = qcfg;
				data.IsCompleted = is_complete;
				// Inserting at the front reverses the config order, e.g. configs A, B, C end up as
				// C, B, A.
				m_item_data_list.Insert( 0, data );
			}
		}
		
		// ソート用関数.
		private int SortDescendingID( QuestListItem.Data _x, QuestListItem.Data _y )
		{
			// A positive result puts _x after _y, so higher ids come first.
			return (int)( _y.Quest.id - _x.Quest.id );
		}

		// ソート用関数カテゴリ昇順、ID降順
		private int SortCategoryDescendingID( GDDQuestStatus.ActiveStatus _x, GDDQuestStatus.ActiveStatus _y )
		{
			// カテゴリソート.
			int ret = GDSQuestConfig.GetCatergory( _x.quest_id ) - GDSQuestConfig.GetCatergory( _y.quest_id );
			// Categories compare through enum subtraction, so a lower category value sorts first.
			if( ret != 0 ) return ret;

			return (int)( _y.quest_id - _x.quest_id );
		}

      // update
		public override void OnUpdate()
		{
			// Once the card view reports it is no longer viewing, its object is destroyed.
			if ( m_quest_card_ui != null
				&& !m_quest_card_ui.IsViwing ) {
				GameObject.Destroy( m_quest_card_ui.gameObject );
			}
			base.OnUpdate();
		}


		#endregion

	}

	public class MenuTodoTabLoop : MenuItemTabLoop
	{
		// setup
		public override void OnSetup()
		{
			// m_tab_type is set before the base setup so later rebuilds see this tab's type.
			m_tab_type = TabType.Todo;
			
			base.OnSetup();
		}

		public override void OnStart()
		{
			// マスクボタンは非アクティブ.
			m_main.SetActiveMaskButton( false );

			base.OnStart();
		}
	}

	public class MenuQuestTabLoop : MenuItemTabLoop
	{
		#region パブリック関数

		// setup
		public override void OnSetup()
		{
			m_tab_type = TabType.Quest;
			
			// マスクボタンは非アクティブ.
			m_main.SetActiveMaskButton( false );
			base.OnSetup();
		}

		// start
		public override void OnStart()
		{
			// マスクボタンは非アクティブ.
			m_main.SetActiveMaskButton( false );

			base.OnStart();
		}
		#endregion
	}


	public class MenuStoryTabLoop : MenuItemTabLoop
	{
		#region パブリック関数

		// setup
		public override void OnSetup()
		{
			m_tab_type = TabType.Story;

			// マスクボタンはアクティブ.
			m_main.SetActiveMaskButton( true );

			base.OnSetup();
		}

		// start
		public override void OnStart()
		{
			// マスクボタンはアクティブ.
			m_main.SetActiveMaskButton( true );

			base.OnStart();
		}
		#endregion
	}

	#endregion
}
