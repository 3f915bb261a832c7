/*
 * Drives a recipe card menu. When the menu event system sends BUILD_MENU with a recipe ID, a
 * coroutine looks up the recipe and its target item, spawns three material slot widgets, and fills
 * in labels, icons, the owned count, the CP cost and up to two make conditions. It then raises
 * OPEN_MENU_PRE to open itself. Handlers registered in Awake react to the later open, close,
 * suspend and resume events: a suspend from the make button opens either a puzzle start window or
 * a tool error message, and a resume tagged "PuzzleStart" hands the chosen materials to
 * MenuMake.OnRunPuzzle. m_use_item_info is the shared state; it is seeded from inventory, edited
 * by the material and equipment pickers, and re-read by UpdateCard to enable the make button.
 * Every coroutine runs on m_coroutiner, which Update advances once per frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuMake_RecipeCard : MenuManagerBase
{
	//--- 定数 --
	private const string MENU_NAME_MATERIAL_INFO	= "MakeMaterialInfo";
	private const string MENU_NAME_PUZZLE_START		= "MakePuzzleStart";
	private const string MENU_NAME_ITEM_STATUS		= "MainMenuItemStatus";
	private const string MENU_NAME_MATERIAL_SELECT	= "MaterialSelect";
	private const string MENU_NAME_MESSAGE_WINDOW	= "MessageWindow";
	//--- 非公開変数 ---
	[SerializeField] private Camera m_camera	= null;
	[SerializeField] private UIPanel m_panel	= null;
	[SerializeField] private GameObject m_buttons_parent	= null;
	[SerializeField] private GameObject m_buttons_make	= null;
	[SerializeField] private GameObject m_buttons_cancel	= null;
	[SerializeField] private GameObject m_buttons_close	= null;
	[SerializeField] private UIPanel m_panel_cover	= null;
	/// <summary>
	/// Three parents, indexed like the recipe's material_info entries; SeqBuildMenu parents one
	/// MakeMaterialInfo instance under each.
	/// </summary>
	[SerializeField] private GameObject[] m_material_parent	= null;
	[SerializeField] private UISprite m_make_type_icon	= null;
	[SerializeField] private UILabel m_make_type_name	= null;
	[SerializeField] private UILabel m_recipe_name		= null;
	[SerializeField] private UILabel m_trg_item_name	= null;
	[SerializeField] private UISprite m_trg_ctgy_icon	= null;
	[SerializeField] private UILabel m_trg_ctgy_name	= null;
	[SerializeField] private UILabelGradation m_trg_item_num	= null;
	[SerializeField] private UISprite m_trg_item_icon	= null;
	[SerializeField] private UISprite m_trg_item_bg		= null;
	[SerializeField] private UILabel m_consume_cp_label	= null;
	/// <summary>
	/// Indexes 0 and 1 match make_condition[0] and [1]; the second pair, together with m_cnd_slash,
	/// is hidden when the second condition's type is None.
	/// </summary>
	[SerializeField] private UISprite[] m_cnd_make_type_icon	= null;
	[SerializeField] private UILabelGradation[] m_cnd_make_level	= null;
	[SerializeField] private GameObject m_cnd_slash	= null;
	/// <summary>
	/// Exit closes the card by simulating a click on this receiver after its message window ends.
	/// </summary>
	[SerializeField] private MenuEventReceiver m_evt_rcv_cancel	= null;

	/// <summary>
	/// The recipe as an item entry (source of create_rank) and as a make config entry (materials,
	/// target and conditions); both must be found for the card to be filled.
	/// </summary>
	private GDSItemConfig.RecipeInfo m_recipe_item_info			= null;
	private GDSMakeConfig.RecipeInfo m_recipe_info				= null;
	private GDSItemConfig.BaseInfo m_target_info				= null;
	/// <summary>
	/// Always three slots, created in SeqBuildMenu; UpdateCard and ResumeFromPuzzle index all three
	/// directly, so they depend on the build coroutine having finished.
	/// </summary>
	private MenuMake_MaterialInfo[] m_material_info				= new MenuMake_MaterialInfo[3];
	/// <summary>
	/// Per-slot selection, passed by ref to each MaterialInfo and to OnRunPuzzle;
	/// m_material_use_num holds counts for qualities 1 to 3 at index quality-1, and m_equip_data
	/// holds a chosen equipment entry.
	/// </summary>
	private MenuMake.UseItemInfo[] m_use_item_info				= new MenuMake.UseItemInfo[3];
	/// <summary>
	/// Last CP cost computed from create_rank and the first condition's type; StartPuzzle sends it
	/// to OnRunPuzzle.
	/// </summary>
	private int m_consume_cp									= 0;
	/// <summary>
	/// When true, the make and cancel buttons are hidden and close is shown; the value is also
	/// passed to each slot's Setup, so it must be set before the build coroutine runs.
	/// </summary>
	private bool m_is_readonly									= false;

	/// <summary>
	/// Advanced by hand in Update, so coroutines started here only move forward while this
	/// component updates.
	/// </summary>
	protected Coroutiner m_coroutiner							= new Coroutiner();

	/// <summary>
	/// Either host may be null; open and close fade that host's buttons, and only a MenuMake host
	/// triggers the tutorial text.
	/// </summary>
	public MenuMake MenuMakeMain { get; set; }

	public QuestCardUIRoot QuestCardMain { get; set; }

	public GameObject ButtonsParent{
		get {return m_buttons_parent;}
	}
	/// <summary>
	/// Used to place the item status window one depth above this card.
	/// </summary>
	public float CamraDepth{
		get {return m_camera.depth;}
		set {m_camera.depth = value;}
	}
	public bool ReadOnly{
		get {return m_is_readonly;}
		set {m_is_readonly = value;}
	}

	//=========================================================================
	/**
	 * Awake
	 */
	//=========================================================================
	protected override void Awake()
	{
		// Routes each menu event to its handler; BUILD_MENU starts the build, which itself raises
		// OPEN_MENU_PRE once the card is filled.
		m_fnc_table.Add( MenuEventManager.EventType.BUILD_MENU, this.BuildMenu );
		m_fnc_table.Add( MenuEventManager.EventType.OPEN_MENU_PRE, this.OpenMenuPre );
		m_fnc_table.Add( MenuEventManager.EventType.OPEN_MENU_PST, this.OpenMenuPst );
		m_fnc_table.Add( MenuEventManager.EventType.CLOSE_MENU_PRE, this.CloseMenuPre );
		m_fnc_table.Add( MenuEventManager.EventType.CLOSE_MENU_PST, this.CloseMenu );
		m_fnc_table.Add( MenuEventManager.EventType.SUSPEND_MENU_PST, this.SuspendMenu );
		m_fnc_table.Add( MenuEventManager.EventType.RESUME_MENU, this.ResumeMenu );
	}
	
	protected virtual void Update()
	{
		m_coroutiner.MoveNext();
	}

	//=========================================================================
	/**
	 * EVENT_TYPE.BUILD_MENU
	 * 
	 * _user_param[0] = レシピID(int)
	 */
	//=========================================================================
	private MenuEventManager.EventResult BuildMenu( GameObject _obj, ref GameObject[] _act_obj
		, ref object[] _sys_param, ref object[] _user_param )
	{
		// Builds only when CheckParamNum accepts the parameter array; END is returned in both
		// cases.
		if( MenuEventManager.CheckParamNum( ref _user_param, 1 ) ){
			m_coroutiner.Start( this.SeqBuildMenu( (int)_user_param[0] ) );
		}
		return MenuEventManager.EventResult.END;
	}

	/// <summary>
	/// Fills the whole card from the recipe ID, waiting on resource loads frame by frame, then
	/// opens the menu.
	/// </summary>
	private IEnumerator SeqBuildMenu( int _recipe_id )
	{
		Debug.Log(_recipe_id);
		// The explicit cast throws InvalidCastException if the found entry is not a RecipeInfo; a
		// null result passes through as null.
		m_recipe_item_info = (GDSItemConfig.RecipeInfo)GameDataManager.ItemConfig.SearchAll( (uint)_recipe_id );
		m_recipe_info = GameDataManager.MakeConfig.SearchRecipe(_recipe_id);
		if( m_recipe_item_info != null && m_recipe_info != null ){
			Debug.Log( m_recipe_info.target_id );
			m_target_info = GameDataManager.ItemConfig.SearchAll( m_recipe_info.target_id );
			if( m_target_info != null ){
				// アイコン南国ダウンロード開始
				TexMergeCtx[] tex_mrg_ctx_mtr	= new TexMergeCtx[3];
				TexMergeCtx tex_mrg_ctx_trg		= null;
				int mtr_num						= 0;
				// mtr_num ends as the count of leading non-zero material IDs: with IDs {A, B, 0}
				// it stops at 2, and slot 2 is later set up with no material.
				for( mtr_num=0; mtr_num<3; ++mtr_num ){
					uint item_id = m_recipe_info.material_info[mtr_num].item_id;
					if( item_id == 0 ){
						break;
					}
					tex_mrg_ctx_mtr[mtr_num] = IconManager.LoadRequestTextureFromItem(item_id);
				}
				tex_mrg_ctx_trg = IconManager.LoadRequestTextureFromItem(m_recipe_info.target_id);
				
				Debug.Log("[CREATE_RECIPE_CARD_MATERIAL]"+m_recipe_info.target_id);

				// 必要数作成(ソートしてきているはずので、ここでそろえない)
				for( int i=0; i<3; ++i ){
					uint item_id = m_recipe_info.material_info[i].item_id;
					uint need_num = m_recipe_info.material_info[i].num;
					m_use_item_info[i].m_item_id = item_id;
					m_use_item_info[i].m_material_use_num = new int[3];
					if( GDSItemConfig.GetCategory(item_id) == GDSItemConfig.CATEGORY.MATERIAL ){
						uint quality = item_id % 10;
						if( quality <= 3 ){
							m_use_item_info[i].m_material_use_num[quality-1] = Mathf.Min( (int)PlayDataManager.InventoryStatus.GetItemNum( item_id ), (int)need_num );
						}
					}
				}
				// マテリアルの作成
				bool is_ready = true;
				// Yields once per frame until the slot prefab is loaded, then creates three
				// instances from it.
				MenuResourceManager.LoadResource( MENU_NAME_MATERIAL_INFO, 0 );
				while( !MenuResourceManager.IsLoadedResource(MENU_NAME_MATERIAL_INFO) ){
					yield return null;
				}
				for( int i=0; i<3; ++i ){
					GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_MATERIAL_INFO);
					obj.transform.parent = m_material_parent[i].transform;
					obj.transform.localPosition = Vector3.zero;
					obj.transform.localScale = Vector3.one;
					m_material_info[i] = obj.GetComponent<MenuMake_MaterialInfo>();
					// Slots at or past mtr_num are set up with item ID 0 and count 0; every Setup
					// result is ANDed into is_ready.
					GDSMakeConfig.MaterialInfo mtr_info = (mtr_num>i) ? m_recipe_info.material_info[i] : null;
					is_ready &= m_material_info[i].Setup( i, tex_mrg_ctx_mtr[i], ref m_use_item_info, ((mtr_info!=null)?(mtr_info.item_id):(0)), ((mtr_info!=null)?(mtr_info.num):(0)), MenuMake_MaterialInfo.SETUP_MODE.NEED, this.ReadOnly );
				}
				// 解放
				MenuResourceManager.RemoveResource( MENU_NAME_MATERIAL_INFO );

				// 工程名設定
				MenuUtil.SetupMenuItemLabel( m_recipe_name, m_target_info, 0, true );
				MenuUtil.SetupMenuItemLabel( m_trg_item_name, m_target_info, 0, false );
				{
					// アイコンアトラス差し替え
					// カテゴリ名設定
					m_trg_ctgy_name.text = MenuUtil.GetCategoryText( m_target_info.item_ctgy, m_target_info.item_type );

					// カテゴリアイコン設定
					m_trg_ctgy_icon.spriteName = MenuUtil.GetCategoryIconSpriteName( m_target_info.item_ctgy, m_target_info.item_type );

					// アイテムアイコン設定
					IconManager.CreateRequestNGUIObject( tex_mrg_ctx_trg, m_trg_item_icon.gameObject, false );
					// アイテムプレート設定
					if( PlayDataManager.PlayerData.IsMakedRecipe( _recipe_id ) ){
						MenuUtil.SetupItemPlate( m_trg_item_bg, m_target_info );
					}else{
						m_trg_item_icon.color = new Color( 0.0f, 0.0f, 0.0f, 0.5f );
						m_trg_item_bg.gameObject.SetActive( false );
					}
					// The -1 user param matches the negative-index branch in SeqViewItemStatus,
					// which shows the target item instead of a material.
					MenuEventReceiver rcv = m_trg_item_icon.GetComponent<MenuEventReceiver>();
					if( (bool)rcv ){
						rcv.AddActionObject( MenuEventManager.EventType.TOUCH, m_buttons_parent );
						rcv.SetUserParam( MenuEventManager.EventType.TOUCH, 0, -1 );
					}
				}
				{
					// アイテムの所持数
					uint item_num = PlayDataManager.InventoryStatus.GetItemNum(m_recipe_info.target_id);
					// The displayed owned count is capped at 99; zero is drawn in a grey-blue
					// colour and any other count in white.
					m_trg_item_num.text = Mathf.Min( item_num, 99 ) + "";
					
					// カラー
					Color32 color = ( item_num == 0 )
						? new Color32( 167,167,196,255 )
						: new Color32( 255,255,255,255 );
					
					m_trg_item_num.TopColor = color;
					m_trg_item_num.BottomColor = color;
				}
				{
					// 消費CP
					m_consume_cp = MenuMake.CalcConsumeCP( MenuMake.MakeSubMenu.Make, new int[]{m_recipe_item_info.create_rank, (int)m_recipe_info.make_condition[0].type} );
					string consume_cp = GameDataManager.SearchSystemTextString( "make_menu_consume_cp", 0 );
					m_consume_cp_label.text = string.Format( consume_cp, m_consume_cp );
				}
				{
					// 作成条件
					// パズルタイプ
					PuzzleManager.MakeType make_type = m_recipe_info.make_condition[0].type;
					// The sprite name is "t_create" followed by the make type value plus one in
					// two digits, so type 0 gives "t_create01".
					m_make_type_icon.spriteName = "t_create" + ( (int)make_type +1 ).ToString("d2");
					// パズルスキル
					m_make_type_name.text = GameDataManager.SearchSystemTextString( "make_pzl_skill_name", (int)make_type );

					// 条件
					GDDCharaStatus chara_status = PlayDataManager.PlayerData.PlayerStatus;
					// 条件１
					make_type = m_recipe_info.make_condition[0].type;
					m_cnd_make_type_icon[0].spriteName = "t_create" + ( (int)make_type +1 ).ToString("d2");
					string condition_level = GameDataManager.SearchSystemTextString( "make_menu_condition_level", 0 );
					m_cnd_make_level[0].text = string.Format( condition_level, m_recipe_info.make_condition[0].level );
					int level = chara_status.GetCreateLv( make_type, false );
					bool enable = MenuMake.IsMakeEnable( (int)make_type );
					// A condition whose tool is not enabled, or whose required level is above the
					// player's create level, has its level label drawn in red.
					if( !enable || level < m_recipe_info.make_condition[0].level ){
						is_ready &= !enable;
						m_cnd_make_level[0].TopColor = new Color32(255,50,50,255);
						m_cnd_make_level[0].BottomColor = new Color32(255,50,50,255);
					}
					// 条件２
					make_type = m_recipe_info.make_condition[1].type;
					// A second condition of type None hides its icon, its level label and the
					// slash between the two conditions.
					if( make_type != PuzzleManager.MakeType.None ){
						m_cnd_make_type_icon[1].spriteName = "t_create" + ( (int)make_type +1 ).ToString("d2");
						m_cnd_make_level[1].text = string.Format( condition_level, m_recipe_info.make_condition[1].level );
						level = chara_status.GetCreateLv( make_type, false );
						enable = MenuMake.IsMakeEnable( (int)make_type );
						if( !enable || level < m_recipe_info.make_condition[1].level ){
							is_ready &= !enable;
							m_cnd_make_level[1].TopColor = new Color32(255,50,50,255);
							m_cnd_make_level[1].BottomColor = new Color32(255,50,50,255);
						}
					}else{
						m_cnd_slash.SetActive( false );
						m_cnd_make_type_icon[1].gameObject.SetActive(false);
						m_cnd_make_level[1].gameObject.SetActive(false);
					}
				}
				// is_ready combines every slot's Setup result with the condition checks and
				// decides whether the make button is enabled.
				if( (bool)m_buttons_make ){
					MenuCommonButton btn = m_buttons_make.GetComponentInChildren<MenuCommonButton>();
					if( btn != null ){
						MenuUtil.ButtonEnable( btn, is_ready );
					}
				}
			}
			// These run whenever both recipe entries were found, even if the target item lookup
			// failed.
			m_buttons_make.SetActive( !this.ReadOnly );
			m_buttons_cancel.SetActive( !this.ReadOnly );
			m_buttons_close.SetActive( this.ReadOnly );
		}
		
		// One frame passes before the hierarchy is tagged and OPEN_MENU_PRE is raised, with the
		// main panel and the cover as the objects to act on.
		yield return null;

		MenuLayerManager.SetTagInHierarchy(gameObject);

		GameObject[] act_obj = { m_panel.gameObject, m_panel_cover.gameObject };
		MenuEventManager.ExecEvent( MenuEventManager.EventType.OPEN_MENU_PRE, gameObject, act_obj, null );
	}

	//=========================================================================
	/**
	 * EVENT_TYPE.OPEN_MENU_PRE
	 */
	//=========================================================================
	private MenuEventManager.EventResult OpenMenuPre( GameObject _obj, ref GameObject[] _act_obj
		, ref object[] _sys_param, ref object[] _user_param )
	{
		// Fades out the host's buttons while the card is open; CloseMenuPre fades them back in.
		if( this.MenuMakeMain ){
			MenuMakeMain.CancelButtonFadeOut();
		}
		if( this.QuestCardMain ){
			QuestCardMain.ButtonFadeOut();
		}
		return MenuEventManager.EventResult.CONTINUE;
	}
	//=========================================================================
	/**
	 * EVENT_TYPE.OPEN_MENU_PST
	 */
	//=========================================================================
	private MenuEventManager.EventResult OpenMenuPst( GameObject _obj, ref GameObject[] _act_obj
		, ref object[] _sys_param, ref object[] _user_param )
	{
		if( this.MenuMakeMain ){
			MenuTutorial.ShowTutorialText( MenuTutorial.MESSAGE_TYPE.RECIPE_CARD );
		}
		// Sets the static click-guard span to 0.01 and re-enables UI input once the card has
		// opened.
		MenuCommonButton.s_prevent_send_message_span_click = 0.01f;
		GameManager.EnableUIControl();
		return MenuEventManager.EventResult.CONTINUE;
	}

	//=========================================================================
	/**
	 * EVENT_TYPE.CLOSE_MENU_PRE
	 */
	//=========================================================================
	private MenuEventManager.EventResult CloseMenuPre( GameObject _obj, ref GameObject[] _act_obj
		, ref object[] _sys_param, ref object[] _user_param )
	{
		// Input stays off from here until CloseMenu re-enables it after destroying the card.
		GameManager.DisableUIControl();
		if( this.MenuMakeMain ){
			MenuMakeMain.CancelButtonFadeIn();
		}
		if( this.QuestCardMain ){
			QuestCardMain.ButtonFadeIn();
		}
		return MenuEventManager.EventResult.CONTINUE;
	}

	//=========================================================================
	/**
	 * EVENT_TYPE.CLOSE_MENU_PST
	 */
	//=========================================================================
	private MenuEventManager.EventResult CloseMenu( GameObject _obj, ref GameObject[] _act_obj
		, ref object[] _sys_param, ref object[] _user_param )
	{
		// Unity defers Destroy to the end of the frame, so the input re-enable below still runs.
		Destroy(gameObject);
		GameManager.EnableUIControl();
		return MenuEventManager.EventResult.CONTINUE;
	}

	//=========================================================================
	/**
	 * EVENT_TYPE.SUSPEND_MENU_PST
	 */
	//=========================================================================
	private MenuEventManager.EventResult SuspendMenu( GameObject _obj, ref GameObject[] _act_obj
		, ref object[] _sys_param, ref object[] _user_param )
	{
		// Only the button named btn_y0 acts; any other suspend returns CONTINUE with no effect.
		// The second condition's tool is checked only when the first is enabled and the second
		// type is not None.
		if( _obj.name == "btn_y0" ){
			bool enable = true;
			// 使用ツールの確認
			enable = MenuMake.IsMakeEnable( (int)m_recipe_info.make_condition[0].type );
			if( enable && m_recipe_info.make_condition[1].type != PuzzleManager.MakeType.None ){
				enable = MenuMake.IsMakeEnable( (int)m_recipe_info.make_condition[1].type );
			}
			if( enable ){
				// Suspending is set here and cleared at the end of SeqPuzzleStartWindow, after the
				// window becomes the next manager.
				MenuEventManager.SetSuspending(true);
				m_coroutiner.Start( this.SeqPuzzleStartWindow() );
			}else{
				// The error message uses the first condition's make type as its text index.
				m_coroutiner.Start( this.SeqToolErrorWindow( (int)m_recipe_info.make_condition[0].type ) );
			}
		}

		return MenuEventManager.EventResult.CONTINUE;
	}

	private IEnumerator SeqPuzzleStartWindow()
	{
		// パズル開始確認ウィンドウ表示
		m_panel_cover.transform.localPosition = new Vector3( 0.0f, 0.0f, -20.0f );
		MenuResourceManager.LoadResource( MENU_NAME_PUZZLE_START, 0 );
		while( !MenuResourceManager.IsLoadedResource(MENU_NAME_PUZZLE_START) ){
			yield return null;
		}
		GameObject obj = MenuResourceManager.CreateGameObject( MENU_NAME_PUZZLE_START );
		MenuResourceManager.RemoveResource( MENU_NAME_PUZZLE_START );
		if( !obj ){
			yield break;
		}
		MenuMake_PuzzleStart puzzle_start = obj.GetComponent<MenuMake_PuzzleStart>();
		if( puzzle_start ){
			// The puzzle start window becomes the next event manager; the "PuzzleStart" case in
			// ResumeMenu reads the bool that comes back.
			MenuEventManager.SetNextManager( puzzle_start );
		}
		MenuEventManager.SetSuspending(false);
	}

	private IEnumerator SeqToolErrorWindow( int _make_type )
	{
		// 解読ツールが足りないときのメッセージ
		m_panel_cover.transform.localPosition = new Vector3( 0.0f, 0.0f, -20.0f );
		MenuResourceManager.LoadResource(MENU_NAME_MESSAGE_WINDOW, 0);
		while( !MenuResourceManager.IsLoadedResource(MENU_NAME_MESSAGE_WINDOW) ) {
			yield return null;
		}
		GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_MESSAGE_WINDOW);
		MenuResourceManager.RemoveResource( MENU_NAME_MESSAGE_WINDOW );
		if( !obj ){
			yield break;
		}
		MenuMessageWindow msg_win = obj.GetComponent<MenuMessageWindow>();
		if( msg_win == null ){
			yield break;
		}
		// セット
		string text = GameDataManager.SearchSystemTextString( "make_menu_not_have_tool", _make_type );
		msg_win.WinText.text = text;
		msg_win.IsUseBackDark = false;
		SoundManager.Play( SND_TYP.SE, MenuUtil.SOUND_ID_ERROR );
		yield return m_coroutiner.StartChild( msg_win.ShowWindow(false) );
		
		GameObject.Destroy( obj );
		
		m_panel_cover.transform.localPosition = new Vector3( 0.0f, 0.0f, 10.0f );
	}
	//=========================================================================
	/**
	 * EVENT_TYPE.RESUME_MENU
	 */
	//=========================================================================
	private MenuEventManager.EventResult ResumeMenu( GameObject _obj, ref GameObject[] _act_obj
		, ref object[] _sys_param, ref object[] _user_param )
	{
		m_panel_cover.transform.localPosition = new Vector3( 0.0f, 0.0f, 10.0f );
		// Expects two user params: a string tag and, for "PuzzleStart", a bool. Any other tag only
		// restores the cover.
		if( MenuEventManager.CheckParamNum( ref _user_param, 2 ) ){
			string v_1 = _user_param[0] as string;
			switch( v_1 ){
			case "PuzzleStart":
				this.StartPuzzle( (bool)_user_param[1] );
				break;
			}
		}
		
		return MenuEventManager.EventResult.CONTINUE;
	}

	/// <summary>
	/// Does nothing when _start is false or when no MenuMake exists in the scene.
	/// </summary>
	private void StartPuzzle( bool _start )
	{
		if( !_start ){
			return;
		}
		MenuMake menu_make = GameObject.FindObjectOfType(typeof(MenuMake)) as MenuMake;
		if( menu_make ){
			// アイテム合計
			int material_sum = 0;
			// For each material slot, use counts at qualities above the recipe's own are weighted
			// by 100 plus 200 per quality step. Example: an ID ending in 1 with 2 items at quality
			// 2 and 1 at quality 3 gives 300*2 + 500*1 = 1100; counts at the recipe's own quality
			// add nothing.
			for( int i=0; i<3; ++i ){
				uint item_id = m_recipe_info.material_info[i].item_id;
				if( GDSItemConfig.GetCategory( item_id ) == GDSItemConfig.CATEGORY.MATERIAL ){
					uint quality = item_id % 10;
					for( uint j=quality+1; j<=3; ++j ){
						material_sum += (100+(int)(j-quality)*200) * m_use_item_info[i].m_material_use_num[j-1];
					}
				}
			}
			// 作成開始
			menu_make.OnRunPuzzle( m_recipe_info.make_condition[0].type, ref m_use_item_info, m_target_info.item_id, m_consume_cp, (int)m_recipe_info.recipe_id, material_sum, 0 );
		}
	}

	/// <summary>
	/// Rebuilds the icons, owned count and use counts after a puzzle. Icons are requested again for
	/// every result, but on Cancel it returns right after that, so use counts chosen before the
	/// puzzle are kept.
	/// </summary>
	public void ResumeFromPuzzle( PuzzleManager.Result _result )
	{
		IconManager.SetUIAtlasShader("Unlit/Transparent Colored");

		// マテリアル画像作成
		TexMergeCtx tex_mrg_ctx = null;
		int mtr_num = 0;
		for( mtr_num=0; mtr_num<3; ++mtr_num ){
			uint item_id = m_recipe_info.material_info[mtr_num].item_id;
			if( item_id == 0 ){
				break;
			}
			tex_mrg_ctx = IconManager.LoadRequestTextureFromItem(item_id);
			IconManager.CreateRequestNGUIObject( tex_mrg_ctx, m_material_info[mtr_num].ItemIcon, false );
		}
		// アイコン南国ダウンロード開始
		tex_mrg_ctx = IconManager.LoadRequestTextureFromItem(m_recipe_info.target_id);

		// The sprite returned by CreateRequestNGUIObject replaces the stored target icon
		// reference, so later colour changes apply to it.
		m_trg_item_icon = IconManager.CreateRequestNGUIObject(tex_mrg_ctx, m_trg_item_icon.gameObject, false);

		Debug.Log(tex_mrg_ctx.name);

		Debug.Log("[RECIPE_CARD_MATERIAL]"+m_trg_item_icon.spriteName);


		
		if( _result == PuzzleManager.Result.Cancel ){
			return;
		}
		// Success, or a recipe already marked as made, restores the plate and a white tint;
		// otherwise the icon is darkened and the plate hidden.
		if( (_result == PuzzleManager.Result.Success) || PlayDataManager.PlayerData.IsMakedRecipe( (int)m_recipe_item_info.item_id ) ){
			// アイテムアイコン設定
			MenuUtil.SetupItemPlate( m_trg_item_bg, m_target_info );
			m_trg_item_icon.color = Color.white;
		}else{
			// まだ作れない
			m_trg_item_icon.color = new Color( 0.0f, 0.0f, 0.0f, 0.5f );
			m_trg_item_bg.gameObject.SetActive( false );
		}

		{
			// アイテムの所持数
			uint item_num = PlayDataManager.InventoryStatus.GetItemNum(m_recipe_info.target_id);
			m_trg_item_num.text = item_num + "";
			
			Color32 color = ( item_num == 0 )
				? new Color32( 167,167,196,255 )
				: new Color32( 255,255,255,255 );
			
			m_trg_item_num.TopColor = color;
			m_trg_item_num.BottomColor = color;
		}

		// 必要数作成(ソートしてきているはずので、ここでそろえない)
		for( int i=0; i<3; ++i ){
			uint item_id = m_recipe_info.material_info[i].item_id;
			uint need_num = m_recipe_info.material_info[i].num;
			// Equipment choices are cleared and material counts are reset from current inventory,
			// as in SeqBuildMenu; UpdateCard then refreshes the slots and the button.
			m_use_item_info[i].m_equip_data = null;
			m_use_item_info[i].m_item_id = item_id;
			m_use_item_info[i].m_material_use_num = new int[3];
			if( GDSItemConfig.GetCategory(item_id) == GDSItemConfig.CATEGORY.MATERIAL ){
				uint quality = item_id % 10;
				if( quality <= 3 ){
					m_use_item_info[i].m_material_use_num[quality-1] = Mathf.Min( (int)PlayDataManager.InventoryStatus.GetItemNum( item_id ), (int)need_num );
				}
			}
		}
		UpdateCard();
	}

	/// <summary>
	/// Runs a message window for _text_id on the caller's coroutiner, waits for it to finish, then
	/// clicks the cancel receiver to close the card.
	/// </summary>
	public IEnumerator Exit( Coroutiner _coroutiner, string _text_id )
	{
		yield return _coroutiner.StartChild( MenuMake.RunMessageWindow( null, _coroutiner, _text_id ) );
		m_evt_rcv_cancel.OnButtonClick( m_evt_rcv_cancel.gameObject );
	}


	//=========================================================================
	/**
	 * アイテムステータスを表示
	 */
	//=========================================================================
	private void ViewItemStatus( object _param )
	{
		// Plays the OK sound, then shows the item status for the slot index in the first param,
		// where a negative value means the target item.
		int seid = GameDataManager.SoundData.SearchSEID( "se_sys_ok" );
		SoundManager.Play( SND_TYP.SE, seid );

		object[] param = (object[])_param;
		MenuEventManager.CheckParamNum( ref param, 1 );
		m_coroutiner.Start( SeqViewItemStatus( (int)param[0] ) );
	}

	//=========================================================================
	/**
	 * アイテムステータスを表示
	 */
	//=========================================================================
	private IEnumerator SeqViewItemStatus( int _idx )
	{
		// Hides the buttons with an OUT action and raises the cover; OnWindowOutFunc undoes both.
		m_panel_cover.transform.localPosition = new Vector3( 0.0f, 0.0f, -20.0f );

		ActionInterpreter btn_act = m_buttons_parent.GetComponent<ActionInterpreter>();
		if( btn_act ){
			btn_act.ExecEvent( ActionInterpreter.ActionType.OUT );
		}

		// 装備情報表示
		uint item_id = 0;
		// A negative index selects the target item; any other index selects the recipe material in
		// that slot.
		if( _idx < 0 ){
			item_id = m_target_info.item_id;
		}else{
			item_id = m_recipe_info.material_info[_idx].item_id;
		}
		GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll( item_id );
		if( item_info == null ){
			yield break;
		}

		MenuResourceManager.LoadResource(MENU_NAME_ITEM_STATUS, 0);
		while( !MenuResourceManager.IsLoadedResource(MENU_NAME_ITEM_STATUS) ) {
			yield return null;
		}
		GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_ITEM_STATUS);
		MenuResourceManager.RemoveResource( MENU_NAME_ITEM_STATUS );
		if( !obj ){
			yield break;
		}

		MenuLayerManager.SetTagInHierarchy(obj);

		MainMenuItemStatus item_status = obj.GetComponent<MainMenuItemStatus>();
		if( item_status ){
			// The depth is one above this card's camera, so the window draws over it.
			item_status.SetDepth( this.CamraDepth + 1.0f );
			MainMenuItemStatus.ItemParam param = new MainMenuItemStatus.ItemParam();

			// パラメータ設定
			if( _idx >= 0 ){
				// 作成ツール以外
				if( m_use_item_info[_idx].m_equip_data != null ){
					// 個数は1
					// アイテムセット
					param.SetupInventoryInfo( m_use_item_info[_idx].m_equip_data.handle );
				}else{
					// 装備以外
					// アイテムセット
					param.SetupGDSEquipItemInfo( item_id, false );
					// アイテム所持数設定
					param.m_stock_num = (int)PlayDataManager.InventoryStatus.GetItemNum( item_id );
				}
			}else{
				// 作成ツールの場合
				// アイテムセット
				param.SetupGDSEquipItemInfo( item_id, false );
				// アイテム所持数設定
				param.m_stock_num = (int)PlayDataManager.InventoryStatus.GetItemNum( item_id );
			}
			// キャンセルボタン有り
			param.m_is_cancel_button = true;
			param.m_item_info = item_info;

			// アイテムステータス設定
			item_status.SetupNormal( param );
			// 座標補正しない
			item_status.RootOffset.transform.localPosition = new Vector3( 14.0f, -440.0f, 0.0f );
			// 最初は表示していない
			item_status.Alpha = 0.0f;
			// 戻った時のコールバックを指定
			item_status.OnWindowOutFunc = () => {
				m_buttons_parent.SetActive( true );
				if( btn_act ){
					btn_act.ExecEvent( ActionInterpreter.ActionType.IN );
				}
				m_panel_cover.transform.localPosition = new Vector3( 0.0f, 0.0f, 10.0f );
				m_coroutiner.Start( item_status.Hide(
					() => {
						GameObject.Destroy( item_status.gameObject );
					}
				) );
			};
			// A target item not yet made shows its icon darkened with the plate hidden, matching
			// the card.
			if( _idx < 0 && !PlayDataManager.PlayerData.IsMakedRecipe( (int)m_recipe_info.recipe_id ) ){
				item_status.IconSprite.color = new Color( 0.0f, 0.0f, 0.0f, 0.5f );
				item_status.IconPlate.gameObject.SetActive( false );
			}

			// One frame passes after setup before Show runs as a child coroutine.
			yield return null;
			// 表示する
			yield return m_coroutiner.StartChild( item_status.Show() );
		}
	}

	//=========================================================================
	/**
	 * 素材選択
	 */
	//=========================================================================
	private void SelectMaterial( object _param )
	{
		object[] param = (object[])_param;
		MenuEventManager.CheckParamNum( ref param, 1 );
		// Items in the material category open the quantity picker, seeded with the slot's current
		// use counts; anything else opens the equipment picker.
		int idx = (int)param[0];
		uint item_id = m_recipe_info.material_info[idx].item_id;
		if( GDSItemConfig.GetCategory( item_id ) == GDSItemConfig.CATEGORY.MATERIAL ){
			m_coroutiner.Start( this.SeqSelectMaterialItem( idx, item_id, (int)m_recipe_info.material_info[idx].num, m_use_item_info[idx].m_material_use_num ) );
		}else{
			this.SelectEquipItem( idx, item_id );
		}
	}

	//=========================================================================
	/**
	 * 素材選択
	 */
	//=========================================================================
	private IEnumerator SeqSelectMaterialItem( int _idx, uint _item_id, int _need_sum, int[] _use_num )
	{
		// Input is off while the picker loads; OnStartPst turns it back on and hides the card's
		// buttons.
		GameManager.DisableUIControl();

		// 素材一覧表示
		MenuResourceManager.LoadResource( MENU_NAME_MATERIAL_SELECT, 0 );
		while( !MenuResourceManager.IsLoadedResource(MENU_NAME_MATERIAL_SELECT) ) {
			yield return null;
		}
		GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_MATERIAL_SELECT);
		MenuResourceManager.RemoveResource( MENU_NAME_MATERIAL_SELECT );
		if( !obj ){
			yield break;
		}
		yield return null;
		m_panel_cover.transform.localPosition = new Vector3( 0.0f, 0.0f, -20.0f );
		MenuMaterialSelectWindow win = obj.GetComponent<MenuMaterialSelectWindow>();
		if( win ){
			win.Setup( _item_id, _need_sum, false, _use_num );
			win.IsUseGrayCover = false;
			// 開始時の挙動
			win.OnStartPst = () => {
				// 最初のボタンを暫く押させない
				MenuCommonButton.s_prevent_send_message_span_click = 0.01f;
				GameManager.EnableUIControl();
				m_buttons_parent.SetActive( false );
			};
			// 終了時の挙動
			win.OnEndPre = () => {
				GameManager.DisableUIControl();
				m_buttons_parent.SetActive( true );
			};
			// 終了後の挙動
			win.OnEndPst = () => {
				m_panel_cover.transform.localPosition = new Vector3( 0.0f, 0.0f, 10.0f );
				// 素材使用数を反映
				if( win.IsSelected ){
					m_use_item_info[_idx].m_material_use_num = win.SelectNum;
				}
				// UI更新
				UpdateCard();
				GameObject.Destroy( obj );
				GameManager.EnableUIControl();
			};
			win.Play();
		}
		yield return null;
	}

	//=========================================================================
	/**
	 * 装備選択
	 */
	//=========================================================================
	private void SelectEquipItem( int _idx, uint _item_id )
	{
		// Handles already picked in any slot are collected and passed to the item menu as its
		// except list.
		List<INVENTORY_HANDLE> except_list = new List<INVENTORY_HANDLE>();
		for( int i=0; i<3; i++ ){
			if( m_use_item_info[i].m_equip_data != null && !m_use_item_info[i].m_equip_data.handle.IsNull ){
				except_list.Add( m_use_item_info[i].m_equip_data.handle );
			}
		}

		// 装備一覧表示
		MenuMake menu_make = GameObject.FindObjectOfType(typeof(MenuMake)) as MenuMake;
		if( menu_make ){
			// The callback receives the chosen handle and continues in ResumeFromItemSelect; the
			// last argument is null.
			menu_make.OnRunItemMenu( _item_id, except_list.ToArray(),
				( INVENTORY_HANDLE _handle ) => {
					m_coroutiner.Start( ResumeFromItemSelect( _idx, _item_id, _handle ) );
				},
				null
			);
		}
	}
	
	//=========================================================================
	/**
	 * 装備選択
	 */
	//=========================================================================
	private IEnumerator ResumeFromItemSelect( int _idx, uint _item_id, INVENTORY_HANDLE _handle )
	{
		//---------------------------
		// リストから選択で戻る
		//---------------------------
		GDDInventoryStatus.EquipData equip_data = PlayDataManager.InventoryStatus.GetEquipData( _handle );
		// The choice is kept only if the handle resolves to equipment with the item ID this slot
		// needs; otherwise the slot is left unchanged.
		if( ( equip_data != null ) && ( equip_data.item_id == _item_id ) ){
			m_use_item_info[_idx].m_equip_data = equip_data;
			// UI更新
			UpdateCard();
		}

		// Waits for the fade-in to finish before re-enabling input, whether or not the choice was
		// kept.
		MenuFade.PlayFadeIn( true, MenuFade.FadeDepth.Bottom );

		while( !MenuFade.IsFadeIn() ){
			yield return null;
		}

		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Recomputes the make button state. Every slot's UpdateInfo must pass, the player must hold at
	/// least one tool item for the first condition's type, and each active condition needs its tool
	/// enabled and a high enough create level. It also refreshes the CP label.
	/// </summary>
	private void UpdateCard()
	{
		bool is_ready = true;
		for( int i=0; i<3; ++i ){
			is_ready &= m_material_info[i].UpdateInfo( i, ref m_use_item_info, MenuMake_MaterialInfo.SETUP_MODE.NEED );
		}
		// MAKE_ITEM_ID is indexed by the first condition's make type; owning none of that item
		// disables making.
		is_ready &= PlayDataManager.InventoryStatus.GetItemNum( MenuMake.MAKE_ITEM_ID[(int)m_recipe_info.make_condition[0].type] ) >= 1;

		// 消費CP
		m_consume_cp = MenuMake.CalcConsumeCP( MenuMake.MakeSubMenu.Make, new int[]{m_recipe_item_info.create_rank, (int)m_recipe_info.make_condition[0].type} );
		string consume_cp = GameDataManager.SearchSystemTextString( "make_menu_consume_cp", 0 );
		m_consume_cp_label.text = string.Format( consume_cp, m_consume_cp );

		// 条件
		GDDCharaStatus chara_status = PlayDataManager.PlayerData.PlayerStatus;
		// 条件１
		PuzzleManager.MakeType make_type = m_recipe_info.make_condition[0].type;
		int level = chara_status.GetCreateLv( make_type, false );
		bool enable = MenuMake.IsMakeEnable( (int)make_type );
		if( !enable || level < m_recipe_info.make_condition[0].level ){
			is_ready = false;
		}
		// 条件２
		make_type = m_recipe_info.make_condition[1].type;
		if( make_type != PuzzleManager.MakeType.None ){
			level = chara_status.GetCreateLv( make_type, false );
			enable = MenuMake.IsMakeEnable( (int)make_type );
			if( !enable || level < m_recipe_info.make_condition[1].level ){
				is_ready = false;
			}
		}

		// ボタン更新
		if( (bool)m_buttons_make ){
			MenuCommonButton btn = m_buttons_make.GetComponentInChildren<MenuCommonButton>();
			if( btn != null ){
				MenuUtil.ButtonEnable( btn, is_ready );
			}
		}
	}
}
