/*
 * Drives the material-selection screen for combining (Compo) or merging (Marge) equipment. Slot 0
 * of m_use_item_info holds the base item, slot 1 the material equipment and slot 2 an extra
 * consumed item. Menu events registered in Awake go to BuildMenu, CloseMenu, SuspendMenu and
 * ResumeMenu, and each starts a sequence on m_coroutiner, which Update advances once per frame. A
 * selection passes through SelectMaterial, the item menu on MenuMake, ResumeFromItemSelect and
 * UpdateCard; UpdateCard recomputes whether making is allowed, the BP bar, m_is_levelup and
 * m_consume_cp. The make button then either opens the puzzle-start window when BP would reach the
 * next level, or runs SeqAddBp, which reports to the server, edits the inventory and plays the
 * merge effects.
 */
using UnityEngine;
using System.Collections;
using Net;

/// <summary>
/// メニューつくるの素材選択.
/// </summary>
public class MenuMake_Compo : MenuManagerBase
{
	//------------------------------------------------------------
	// 定数定義.
	//------------------------------------------------------------
	/** 素材数. 製作装備+素材2. */
	private const int MATERIAL_NUM = 3;
	//アイテムフュージョン演出までの時間.
	private const float TIME_DISAPPEAR_PRE = 0.2f;
	//飛んでいく線演出時間
	private const float TIME_LINE_EFFECT = 0.4f;
	//装備ゲージ上昇時間
	private const float TIME_BP_MERGE = 0.3f;

	/** アイテムステータスのプレハブ名. */
	private const string MENU_NAME_ITEM_STATUS = "MainMenuItemStatus";
	/** 素材プレハブ名. */
	private const string MENU_NAME_MATERIAL_INFO = "MakeMaterialInfo";
	/** パズル開始ウィンドウのプレハブ名. */
	private const string MENU_NAME_PUZZLE_START = "MakePuzzleStart";
	/** メッセージダイアログ. */
	private const string MENU_NAME_MESSAGE_WINDOW = "MessageWindow";

	//------------------------------------------------------------
	// インスペクタ設定フィールド.
	//------------------------------------------------------------
	/** アイテム情報移動オブジェクト. */
	[SerializeField]
	private TweenPosition m_base_item;
	/** 選択ボタン. */
	[SerializeField]
	private GameObject m_button;
	/** 装備強化素材情報. */
	[SerializeField]
	private TweenAlphaChild m_material;
	/** えらばれてないダイアログの黒いオブジェクト. */
	[SerializeField]
	private UIPanel m_panel_cover;
	/** CP消費値ラベル. */
	[SerializeField]
	private UILabel m_label_cp;
	/** 設定ボタンオブジェクト（ヘルプ付きのボタンアセットの2段組にしているため）. */
	[SerializeField]
	private GameObject m_button_set;
	/** 製作アイテムのカテゴリアイコン. */
	[SerializeField]
	private UISprite m_ctgy_icon;
	/** 製作アイテムのカテゴリ種別名. */
	[SerializeField]
	private UILabel m_ctgy_name;
	/** 製作アイテムのカテゴリ種別名（セット装備の場合に使用）. */
	[SerializeField]
	private UILabel m_ctgy_name2;
	/** BPテキスト. */
	[SerializeField]
	private UILabel m_label_bp;
	/** BP現在量 */
	[SerializeField]
	private UISprite m_bp_cur;
	/** BP増分. */
	[SerializeField]
	private UISprite m_bp_add;
	/** BP増分表示オブジェクト. */
	[SerializeField]
	private GameObject m_bp_parent;
	/** パズルタイプアイコン. */
	[SerializeField]
	private UISprite m_make_type_icon;
	/** パズルタイプテキスト. */
	[SerializeField]
	private UILabel m_make_type_name;
	/** 選択アイテム名テキスト. */
	[SerializeField]
	private UILabel m_base_item_name;
	/** 選択アイテムのアイコン. */
	[SerializeField]
	private UISprite m_base_item_icon;
	/** 選択アイテムのアイコン背景. */
	[SerializeField]
	private UISprite m_base_item_icon_bg;
	/** 選択アイテム未選択テキスト. */
	[SerializeField]
	private UILabel m_base_item_not_select;
	/** 素材選択ウィンドウのタイトルテキスト. */
	[SerializeField]
	private UILabel m_material_window_title;
	/** 素材の親オブジェクト. */
	[SerializeField]
	private GameObject[] m_material_parent;

	/** 飛んでいく線演出. */
	[SerializeField]
	private TrajLine m_traj_line;
	/** UIルート. */
	[SerializeField]
	private NGUIUtilScalableUIRoot m_ui_root;

	/** 飛んでいく線演出の構造体. */
	[System.Serializable]
	private class TrajLine
	{
		/** アスペクト調整済みカメラ. */
		public AspectCamera m_aspect_camera;
		/** スタート位置. */
		public GameObject m_start_pos;
		/** エンド位置. */
		public GameObject m_end_pos;
		/** 投げる力. */
		public Vector2 m_spring;
		/** 線の太さ. */
		public float m_width;
		/** 線の滑らかさ. */
		public int m_division;
		/** マテリアル. */
		public Material m_material;
		/** テクスチャ. */
		public Texture2D m_tex_head;
		/// <summary>
		/// CreateLineEffect assigns these to the Liner materials by index in tail, body, head
		/// order, and passes the tail texture again when it creates the line object.
		/// </summary>
		public Texture2D m_tex_body;
		public Texture2D m_tex_tail;
		/** 親オブジェクト. */
		public GameObject m_parent;
	};

	//------------------------------------------------------------
	// フィールド.
	//------------------------------------------------------------
	/** コルーチン. */
	private Coroutiner m_coroutiner = new Coroutiner();
	/** 使用装備情報. */
	private MenuMake.UseItemInfo[] m_use_item_info = new MenuMake.UseItemInfo[MATERIAL_NUM];
	/** 素材情報. */
	private MenuMake_MaterialInfo[] m_material_info = new MenuMake_MaterialInfo[MATERIAL_NUM - 1];	// 製作装備をのぞいた数.
	/** 使用CP（前方参照のため）. */
	private int m_consume_cp;
	/** レベルアップフラグ（前方参照のため）. */
	private bool m_is_levelup;
	/** 装備作成（仕様変更でアイテム集合）メニュー. */
	private MenuMake m_main;
	/** 表示すべき素材メニュー（合成か集合）. */
	private MenuMake.MakeSubMenu m_cur_menu = MenuMake.MakeSubMenu.Compo;
	/** 演出のためのシェイク実行中判定. */
	private bool m_is_shaking;

	//------------------------------------------------------------
	// NGUI標準メソッド.
	//------------------------------------------------------------
	/**
	 * 作成.
	 */
	void Awake()
	{
		// Only these four events are handled here. Each handler starts its work as a coroutine and
		// returns at once, so menu events never block on loading or fades.
		m_fnc_table.Add( MenuEventManager.EventType.BUILD_MENU, new EventFunc(BuildMenu) );
		m_fnc_table.Add( MenuEventManager.EventType.CLOSE_MENU_PST, new EventFunc(CloseMenu) );
		m_fnc_table.Add( MenuEventManager.EventType.SUSPEND_MENU_PST, new EventFunc(SuspendMenu) );
		m_fnc_table.Add( MenuEventManager.EventType.RESUME_MENU, new EventFunc(ResumeMenu) );
	}

	/**
	 * 開始.
	 */
	void Start()
	{
	}

	/**
	 * 更新.
	 */
	void Update()
	{
		// Every sequence started through m_coroutiner, including child sequences started with
		// StartChild, advances only here, one step per frame. Unity skips Update while the
		// component is disabled, so the sequences pause with it.
		m_coroutiner.MoveNext();
	}

	//------------------------------------------------------------
	// メソッド.
	//------------------------------------------------------------
	/// メニュー作成.
	public MenuEventManager.EventResult BuildMenu( GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param )
	{
		// The building flag stays set until the last line of SeqBuildMenu, so the menu manager
		// treats the screen as under construction through prefab loading and the fade-in.
		MenuEventManager.SetBuilding( true );
		// _user_param[0] must hold the MakeSubMenu value. It fixes m_cur_menu for the life of this
		// menu, and that value selects the texts, the slot 2 setup and the validation rules used
		// in ResumeFromItemSelect and UpdateCard.
		MenuEventManager.CheckParamNum( ref _user_param, 1 );
		m_cur_menu = (MenuMake.MakeSubMenu)_user_param[0];

		m_coroutiner.Start( SeqBuildMenu() );

		// CONTINUE is returned while SeqBuildMenu is still running in the background.
		return MenuEventManager.EventResult.CONTINUE;
	}

	/**
	 * メニュー作成シーケンス.
	 */
	private IEnumerator SeqBuildMenu()
	{
		// The same shader is set again in ResumeFromPuzzle, after control comes back from the
		// puzzle.
		IconManager.SetUIAtlasShader("lv5Common/Texture Color Alpha For NGUI");

		//------------------------------------------------------------
		// 演出の初期設定.
		//------------------------------------------------------------
		if( m_base_item ) {
			//アイテム情報移動オブジェクトの初期座標を指定.
			m_base_item.transform.localPosition = new Vector3( 0.0f, -248.0f, 0.0f );
		}
		// The material panel stays hidden until a base item is chosen for the first time.
		// ResumeFromItemSelect then activates it and fades it in.
		if( m_material ) {
			//素材情報はいったん非アクティブ.
			m_material.gameObject.SetActive( false );
		}
		// 選択ボタン.
		if( m_button ) {
			//項目テキスト.
			UILabel label = m_button.GetComponentInChildren<UILabel>();
			if( label ) {
				// The button caption follows the sub-menu: combine text for Compo, merge text for
				// any other value.
				label.text = (m_cur_menu == MenuMake.MakeSubMenu.Compo)? 
					GameDataManager.SearchSystemTextString("make_menu_start_composition") : 
					GameDataManager.SearchSystemTextString("make_menu_start_merge");
			}
			//NGUIボタン.
			MenuCommonButton btn = m_button.GetComponentInChildren<MenuCommonButton>();
			if( btn ) {
				// The make button starts disabled. Only UpdateCard turns it on, once every
				// required slot is filled and in stock.
				MenuUtil.ButtonEnable( btn, false );
			}
		}

		//------------------------------------------------------------
		// アセット.
		//------------------------------------------------------------
		MenuResourceManager.LoadResource( MenuMake_Compo.MENU_NAME_MATERIAL_INFO );
		// Polls once per frame until the prefab is loaded. The same load, wait, create, remove
		// pattern is used for every prefab in this class.
		while( !MenuResourceManager.IsLoadedResource( MenuMake_Compo.MENU_NAME_MATERIAL_INFO ) ) {
			yield return null;
		}
		// Builds one material panel for each non-base slot, two in all. Each is attached under the
		// matching m_material_parent entry, so m_material_info[i] displays slot i + 1.
		for( int i = 0; i < MenuMake_Compo.MATERIAL_NUM - 1; i++ ) {
			GameObject obj = MenuResourceManager.CreateGameObject( MENU_NAME_MATERIAL_INFO );
			obj.transform.parent = m_material_parent[i].transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			m_material_info[i] = obj.GetComponent<MenuMake_MaterialInfo>();
		}
		// Removed once both instances exist. Every later use works through the created instances
		// in m_material_info.
		MenuResourceManager.RemoveResource( MenuMake_Compo.MENU_NAME_MATERIAL_INFO );

		//合成では、使用アイテムを設定しておく.
		if( m_cur_menu == MenuMake.MakeSubMenu.Compo ) {
			// In Compo mode, slot 2 is prefilled with a fixed consumable item id, and one of it is
			// used. Its m_srv_id is empty because SeqAddBp deletes this item by id, not by
			// inventory handle.
			m_use_item_info[2].m_item_id = 30600011;
			// The array has MATERIAL_NUM entries, but only index 0 is set. ResumeFromPuzzle later
			// limits it to the smaller of the owned count and 1.
			m_use_item_info[2].m_material_use_num = new int[MATERIAL_NUM];
			m_use_item_info[2].m_material_use_num[0] = 1;
			m_use_item_info[2].m_srv_id = string.Empty;
		}
		//------------------------------------------------------------
		// ウィンドウグラフィック更新.
		//------------------------------------------------------------
		//ウィンドウタイトルテキスト.
		m_material_window_title.text = (m_cur_menu == MenuMake.MakeSubMenu.Compo)?
			GameDataManager.SearchSystemTextString("make_menu_compo_material_title") :
			GameDataManager.SearchSystemTextString("make_menu_merge_material_title");

		//------------------------------------------------------------
		// 画面暗転
		//------------------------------------------------------------
		MenuFade.PlayFadeIn( true, MenuFade.FadeDepth.Bottom );
		// Waits as long as IsFadeIn reports the fade as running.
		while( MenuFade.IsFadeIn() ) {
			yield return null;
		}

		//------------------------------------------------------------
		// チュートリアルへ通知.
		//------------------------------------------------------------
		if(m_cur_menu == MenuMake.MakeSubMenu.Compo){
			// A tutorial message is shown only for Compo or Marge; any other sub-menu value shows
			// none.
			MenuTutorial.ShowTutorialText	( 	MenuTutorial.MESSAGE_TYPE.MENU_COMP	);
		}
		else if(m_cur_menu == MenuMake.MakeSubMenu.Marge){
			MenuTutorial.ShowTutorialText	( 	MenuTutorial.MESSAGE_TYPE.MENU_MERGE	);
		}

		//タップ有効.
		GameManager.EnableUIControl();

		// Clearing the flag after input is re-enabled signals that the screen is ready to use.
		MenuEventManager.SetBuilding( false );
	}

	/// メニュー終了.
	public MenuEventManager.EventResult CloseMenu( GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param )
	{
		// SeqCloseMenu clears the closing flag once the fade-out has finished.
		MenuEventManager.SetClosing( true );

		m_coroutiner.Start( SeqCloseMenu() );

		return MenuEventManager.EventResult.CONTINUE;
	}

	/**
	 * メニュー終了シーケンス.
	 */
	private IEnumerator SeqCloseMenu()
	{
		//タップ禁止.
		GameManager.DisableUIControl();

		//画面暗転.
		MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Bottom );
		// The object is not destroyed until the fade-out completes, so the screen is already dark
		// when the menu disappears.
		while( !MenuFade.IsFadeOut() ) {
			yield return null;
		}

		// The flag is cleared just before Destroy. Unity removes the object at the end of the
		// frame, so the rest of this step still runs.
		MenuEventManager.SetClosing( false );

		//削除.
		GameObject.Destroy( gameObject );
	}

	/// 中断.
	private MenuEventManager.EventResult SuspendMenu( GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param )
	{
		//装備ステータスボタンを押したら.
		if( _obj.name == "btn_y0" ) {
			// is_enable stays false when slot 0's item id has no equip entry. Otherwise it
			// reflects whether the tool for that item's create type is available.
			bool is_enable = false;

			//アイテム情報.
			GDSItemConfig.EquipInfo equip_data = GameDataManager.ItemConfig.SearchEquip(  m_use_item_info[0].m_item_id, GameDataCommon.JOB.NONE );
			if( equip_data != null ) {
				//パズルタイプ.
				is_enable = MenuMake.IsMakeEnable( (int)equip_data.GetCreateType() );
			}
			// There are three outcomes. A level-up opens the puzzle-start window and keeps the
			// menu suspended. A plain BP gain skips the puzzle and runs SeqAddBp directly. A
			// missing tool shows an error window. The last two return END, so the menu is not
			// suspended.
			if( is_enable ) {
				// m_is_levelup was computed by the most recent UpdateCard, so it matches the slots
				// that were on screen when the button was pressed.
				if( m_is_levelup ) {
					//レベルアップする要素を含んでいる.
					MenuEventManager.SetSuspending( true );
					// SeqPuzzleStartWindow clears the suspending flag once the window has been
					// handed to the menu manager.
					m_coroutiner.Start( SeqPuzzleStartWindow() );
					return MenuEventManager.EventResult.CONTINUE;
				} else {
					//ダイアログを表示せずにパズルをすっ飛ばす.
					//サーバー応答まで待たせたいけど、ここは中断イベント中なのでコルーチンの活動が止まってしまう.
					//なので、イベント前の更新処理で中断イベント前にSendCompoSuccessでサーバー応答を取っておけば、
					//あとは結果を受け取るだけにできる.
					m_coroutiner.Start( SeqAddBp() );
					// END lets the menu keep running, so SeqAddBp can wait for the server and
					// animate on this screen.
					return MenuEventManager.EventResult.END;
				}
			} else {
				//必要なツールを持っていない.
				m_coroutiner.Start( SeqToolErrorWindow( (int)equip_data.GetCreateType() ) );
				return MenuEventManager.EventResult.END;	// ウィンドウ閉じた時の処理は「ResumeMenu」で担当。
			}
		}
		// Any other object name lets the suspend event continue without action from this menu.
		return MenuEventManager.EventResult.CONTINUE;
	}

	/**
	 * えらばれてないダイアログシーケンス.
	 */
	private IEnumerator SeqPuzzleStartWindow()
	{
		// Darkens the unselected area while the dialog is open. ResumeMenu hides the cover again.
		m_panel_cover.gameObject.SetActive( true );

		MenuResourceManager.LoadResource( MENU_NAME_PUZZLE_START );
		while( !MenuResourceManager.IsLoadedResource( MENU_NAME_PUZZLE_START ) ) {
			yield return null;
		}
		// The instance is created before the resource is released. A failed create ends the
		// sequence here, before the suspending flag is cleared.
		GameObject obj = MenuResourceManager.CreateGameObject( MENU_NAME_PUZZLE_START );
		//これをしておかないとメモリリークする
		MenuResourceManager.RemoveResource( MENU_NAME_PUZZLE_START );
		if( !obj ) {
			yield break;
		}
		MenuMake_PuzzleStart puzzle_start = obj.GetComponent<MenuMake_PuzzleStart>();
		if( puzzle_start ) {
			// Control passes to the puzzle-start window. ResumeMenu handles a "PuzzleStart" key
			// with a bool, and that bool starts the puzzle through StartPuzzle.
			MenuEventManager.SetNextManager( puzzle_start );
		}
		// Ends the suspension that SuspendMenu began for the level-up path.
		MenuEventManager.SetSuspending( false );
			
		yield break;
	}
	//経験値上昇（直ミニゲーム）時
	private IEnumerator SeqAddBp() {
		// Input stays disabled for the whole sequence. It is re-enabled at the end whether or not
		// the server accepted the request.
		GameManager.DisableUIControl();

		bool result = false;
		// Sends the server ids of the base (slot 0) and material (slot 1) as a successful puzzle
		// with no roulette. Only the bool result is kept, through the closure; the response
		// payload is ignored.
		yield return m_coroutiner.StartChild( PuzzleManager.SendCompoSuccess( 
		m_use_item_info[0].m_equip_data.SrvID.Value,
		m_use_item_info[1].m_equip_data.SrvID.Value,
		ProductionStoredAction.PuzzleResult.Success,
		ProductionStoredAction.Roulette.None,
		delegate(bool _result, ProductionStoredAction.ResponseParam_composit _rep){
			result = _result;
		} ), null );

		// Every local change below is made only if the server reported success. On failure the
		// slots and the inventory stay as they were.
		if( result ) {
			if( PlayDataManager.PlayerData.GetPrincessStatus( 0 ) != null ) {
			}

			//BP取得は応答が帰ってきてからにする.
			float old_bp = 0.0f;
			//サーバー応答にBPは無いので、自分で計算.
			old_bp = m_use_item_info[0].m_equip_data.GetNowBp(0);
			//DBを更新.
			m_use_item_info[0].m_equip_data.AddBp( m_use_item_info[1].m_equip_data.CalcAddBp() );
			// AddBp above reads the material's CalcAddBp before the material is removed here by
			// its handle. Moving the delete before that call would change which data the BP gain
			// is computed from.
			PlayDataManager.InventoryStatus.DeleteItem( ref m_use_item_info[1].m_equip_data.handle, 1 );

			// Slot 2 is consumed by item id only when it is set. That is always true in Compo, and
			// only when the player chose an item in Marge.
			if( m_use_item_info[2].m_item_id != 0 ) {
				PlayDataManager.InventoryStatus.DeleteItem( m_use_item_info[2].m_item_id, 1 );
			}

			//実績を更新.
			//装備・アイテム作成実績.
			PlayDataManager.AchieveStatus.UpdateAchieve(
					GDSAchieveConfig.ACHIEVE_PURPOSE.EQUIP_NUMBER );

			//セーブ.
			PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);

			//ボタン無効化.
			if( m_button ) {
				// The button stays disabled until UpdateCard runs at the end of the sequence and
				// evaluates the now-empty material slot.
				MenuCommonButton btn = m_button.GetComponentInChildren<MenuCommonButton>();
				if( btn ) {
					MenuUtil.ButtonEnable( btn, false );
				}
			}

			//パズル演出を呼ぶ前にロードしておく.
			EffectManager.LoadResourceRequest( PuzzleManager.EFF_NAME_DISAPPEAR, EffectManager.GROUP_ID.NONE );
			// The three effects are loaded one after another and all are ready before any
			// animation starts. They are released together at the end of the success branch.
			while( !EffectManager.IsLoadedResource( PuzzleManager.EFF_NAME_DISAPPEAR ) ) {
				yield return null;
			}
			EffectManager.LoadResourceRequest( PuzzleManager.EFF_NAME_MATERIAL_ARRIVE, EffectManager.GROUP_ID.NONE );
			while( !EffectManager.IsLoadedResource( PuzzleManager.EFF_NAME_MATERIAL_ARRIVE ) ) {
				yield return null;
			}
			EffectManager.LoadResourceRequest( PuzzleManager.EFF_NAME_TRAJECTORY, EffectManager.GROUP_ID.NONE );
			while( !EffectManager.IsLoadedResource( PuzzleManager.EFF_NAME_TRAJECTORY ) ) {
				yield return null;
			}

			//演出ミニシェイク.
			m_is_shaking = true;
			// Shakes the icons of slots 1 and 2 for TIME_DISAPPEAR_PRE (0.2 s). Both tweens have
			// the same duration and call AddBp_ShakeEnd on completion, and the first one to finish
			// clears m_is_shaking.
			for( int i = 1; i < MenuMake_Compo.MATERIAL_NUM; i++ ) {
				MenuMake_MaterialInfo material_info = m_material_info[i - 1];
				iTween.ShakePosition( material_info.ItemIcon.gameObject, iTween.Hash( new object[] {
					"amount", new Vector3( 0.02f, 0.02f, 0.0f ),
					"time", MenuMake_Compo.TIME_DISAPPEAR_PRE,
					"oncomplete", "AddBp_ShakeEnd",
					"oncompletetarget", this.gameObject,
				} ) );
			}
			while( m_is_shaking ) {
				yield return null;
			}

			//演出分解.
			for( int i = 1; i < MenuMake_Compo.MATERIAL_NUM; i++ ) {
				// m_material_info[i - 1] is the panel for slot i. Its icon and gauge are hidden
				// and replaced by the disappear effect, placed 50 units closer on z, scaled 200,
				// turned 180 degrees on Y, and deleting itself when it ends.
				MenuMake_MaterialInfo material_info = m_material_info[i - 1];
				material_info.ItemIcon.SetActive( false );
				material_info.ItemGuage.SetActive( false );
				GameObject effect = EffectManager.CreateGameObject( PuzzleManager.EFF_NAME_DISAPPEAR );
				effect.transform.parent = material_info.ItemIcon.transform.parent;
				effect.transform.localPosition = material_info.ItemIcon.transform.localPosition + new Vector3( 0.0f, 0.0f, -50.0f );
				effect.transform.localScale = new Vector3( 200.0f, 200.0f, 1.0f );
				effect.transform.localEulerAngles = new Vector3( 0.0f, 180.0f, 0.0f );

				EffectAnimation anime = effect.GetComponent<EffectAnimation>();
				anime.AutoDelete();
			}

			//演出線.
			yield return m_coroutiner.StartChild( CreateLineEffect(), null );
			// The effect is attached under the line's end anchor, 50 units closer on z, scaled 100
			// and turned 180 degrees on Y.
			GameObject effect_arrive = EffectManager.CreateGameObject( PuzzleManager.EFF_NAME_MATERIAL_ARRIVE );
			effect_arrive.transform.parent = m_traj_line.m_end_pos.transform;
			effect_arrive.transform.localPosition = new Vector3( 0.0f, 0.0f, -50.0f );
			effect_arrive.transform.localScale = new Vector3( 100.0f, 100.0f, 1.0f );
			effect_arrive.transform.localEulerAngles = new Vector3( 0.0f, 180.0f, 0.0f );
			{
				EffectAnimation anime = effect_arrive.GetComponent<EffectAnimation>();
				anime.AutoDelete();
			}

			// old_bp was read before AddBp, so the bar animates from the value before the merge.
			yield return m_coroutiner.StartChild( BpAddAction(old_bp), null );

			
			//ウィンドウパーツを生成.
			MenuResourceManager.LoadResource( MenuMake_Compo.MENU_NAME_MESSAGE_WINDOW );
			while( !MenuResourceManager.IsLoadedResource( MenuMake_Compo.MENU_NAME_MESSAGE_WINDOW ) ) {
				yield return null;
			}
			// The success message is shown over a dark backdrop with camera depth 17. The sequence
			// waits for the window to close before destroying it and refreshing the card.
			GameObject msg_obj = MenuResourceManager.CreateGameObject( MenuMake_Compo.MENU_NAME_MESSAGE_WINDOW );
			MenuResourceManager.RemoveResource( MenuMake_Compo.MENU_NAME_MESSAGE_WINDOW );
			if( msg_obj ) {
				MenuMessageWindow msg_win = msg_obj.GetComponent<MenuMessageWindow>();
				msg_win.WinText.text = GameDataManager.SearchSystemTextString( "make_menu_merge_success" );
				msg_win.IsUseBackDark = true;
				msg_win.CameraDepth = 17.0f;

				SoundManager.Play(SND_TYP.SE, 30230);
				yield return m_coroutiner.StartChild( msg_win.ShowWindow(false), null );
				GameObject.Destroy( msg_win.gameObject );
			}

			//各情報を更新.
			RewriteInventory();
			m_use_item_info[1].m_item_id = 0;
			m_use_item_info[1].m_equip_data = null;
			m_use_item_info[1].m_srv_id = string.Empty;
			UpdateCard();

			//ロード解除.
			EffectManager.RemoveResource( PuzzleManager.EFF_NAME_DISAPPEAR );
			EffectManager.RemoveResource( PuzzleManager.EFF_NAME_MATERIAL_ARRIVE );
			EffectManager.RemoveResource( PuzzleManager.EFF_NAME_TRAJECTORY );

		}

		GameManager.EnableUIControl();
	}

	/// 装備アイテム生成演出のコールバック.
	private void AddBp_ShakeEnd()
	{
		// iTween calls this by name through the "oncomplete" string in SeqAddBp, so renaming the
		// method breaks the wait loop there.
		m_is_shaking = false;
	}

	/// 線演出.
	private IEnumerator CreateLineEffect()
	{
		//スタート・エンド地点計算.
		//※スタート地点などは1280*720のアスペクト比調整前の座標で登録しているので、
		//※画面の座標計算とワールド座標変換前に、
		//※画面高さをスタート地点・エンド地点それぞれに足す必要がある.
		float height = m_ui_root.manualHeight;
		// Anchor positions are stored relative to the unscaled layout, so the root's manualHeight
		// is added to y. For example, a manualHeight of 720 and an anchor y of -300 give 420.
		Vector3 start_pos_2d = m_traj_line.m_start_pos.transform.localPosition;
		start_pos_2d.y = height + start_pos_2d.y;
		Vector3 end_pos_2d = m_traj_line.m_end_pos.transform.localPosition;
		end_pos_2d.y = height + end_pos_2d.y;
		//2d座標をアス比非同期込みで画面座標に変換.
		Vector3 start_pos_screen = m_traj_line.m_aspect_camera.CalcScreenPointWithoutAspectRect( start_pos_2d );
		// The start point sits 1 unit past the near plane and the end point 2 units past it, so
		// the two points are placed at different depths.
		start_pos_screen.z = m_traj_line.m_aspect_camera.camera.near + 1.0f;
		//ワールド座標. これはワールドポイントとして出てくるのでAspectCameraでなくてもOK.
		Vector3 start_pos = AspectCamera.ScreenToWorldPoint( start_pos_screen );
		//出力座標に差が出るので、終点のほうは手前に少し出す.
		Vector3 end_pos_screen = m_traj_line.m_aspect_camera.CalcScreenPointWithoutAspectRect( end_pos_2d );
		end_pos_screen.z = m_traj_line.m_aspect_camera.camera.near + 2.0f;
		//ワールド座標. これはワールドポイントとして出てくるのでAspectCameraでなくてもOK.
		Vector3 end_pos = AspectCamera.ScreenToWorldPoint( end_pos_screen );


		// (0.2, 1).normalized is about (0.196, 0.981), and it is scaled component by component by
		// m_spring. With m_spring (100, 50) the result is about (19.6, 49.0): x is applied along
		// the camera's right vector in the XZ plane, and y is applied straight up.
		Vector3 throw_vec = Vector3.zero;
		Vector2 throw_intensity = Vector2.Scale( new Vector2( MenuMake_Compo.TIME_DISAPPEAR_PRE, 1.0f ).normalized, m_traj_line.m_spring );
		Vector3 vec_horizon = m_traj_line.m_aspect_camera.transform.right;
		throw_vec.x = vec_horizon.x * throw_intensity.x;
		throw_vec.y = throw_intensity.y;
		throw_vec.z = vec_horizon.z * throw_intensity.x;
		//左右どちらも外側に投げるので.
		Vector3 center = ( 0.5f * ( start_pos + end_pos ) ) + throw_vec;

		//カーブを指定点数で分割.
		Vector3[] points_intp = Spline.Interpolate( new Vector3[] {
			start_pos,
			center,
			end_pos
		}, m_traj_line.m_division );


		// The line is built from the interpolated spline points through start, offset midpoint and
		// end. line stays null if creation fails.
		Liner line = null;
		float time = 0.0f;
		GameObject obj_line = Liner.CreateObject<Vector3>( points_intp, m_traj_line.m_tex_tail, m_traj_line.m_width, m_traj_line.m_material, true );
		if( obj_line ) {
			obj_line.transform.parent = m_traj_line.m_parent.transform;
			obj_line.transform.localPosition = Vector3.zero;
			// Rotation and scale are reset after reparenting, because the parent transform may
			// flip or scale the line.
			obj_line.transform.localRotation = Quaternion.identity;		// 反転する可能性があるので、リセット.
			obj_line.transform.localScale = Vector3.one;				// 反転する可能性があるので、リセット.
			obj_line.layer = m_traj_line.m_parent.layer;

			//メッシュ情報も得る.
			line = obj_line.GetComponent<Liner>();

			//テクスチャを設定.
			Material[] materials = line.materials;
			// Each material gets the texture at the same index in tail, body, head order.
			Texture[] textures = new Texture[] { m_traj_line.m_tex_tail, m_traj_line.m_tex_body, m_traj_line.m_tex_head };
			for( int i = 0; i < materials.Length; i++ ) {
				materials[i].SetTexture( "_ColorTex0", textures[i] );
			}

			//頂点カラーをアニメーション.
			Color32 color_1st = new Color32( 0xff, 0xff, 0xff, 0xff );
			// The line starts with vertex color color_2nd (transparent black). It animates from
			// color_1st to color_2nd over TIME_LINE_EFFECT (0.4 s), and LineEffect polls
			// IsAnimation on that animation to know when to stop.
			Color32 color_2nd = new Color32( 0, 0, 0, 0 );
			Color32 color_bgn = new Color32( 0x20, 0x20, 0x20, 0x00 );
			line.CreateSharingColorBuffer();
			line.Vcolor = color_2nd;
			line.AnimChangeColor( color_1st, color_2nd, MenuMake_Compo.TIME_LINE_EFFECT, 0, 1, 0.5f );
			line.ChangeVertexColor( color_bgn, 0, 1, true );
		}

		//メッシュを使ってアニメーション.
		Mesh mesh = line.GetMesh;
		// The trail effect starts at the mesh's first vertex, or at the origin when there is no
		// mesh.
		Vector3 init_pos = Vector3.zero;
		if( mesh ) {
			//最初のパーティクル位置は最初の頂点位置.
			init_pos = mesh.vertices[0];
		}

		// The trail effect is parented to the line object. Its local position can then be set
		// directly from mesh vertex positions, which are in the line's local space.
		GameObject eff_trajectory = EffectManager.CreateGameObject( PuzzleManager.EFF_NAME_TRAJECTORY, init_pos, Quaternion.identity );
		if( eff_trajectory ) {
			eff_trajectory.transform.parent = obj_line.transform;
			eff_trajectory.transform.localPosition = init_pos;
			eff_trajectory.transform.localScale = Vector3.one;
			PuzzleEffectMaterial.SetLayer( eff_trajectory, m_traj_line.m_parent.layer );

			SoundManager.Play(SND_TYP.SE, 30030);
			// Moves the trail along the vertices in proportion to the time elapsed. For example,
			// with 40 vertices at 0.2 s of 0.4 s, rat is 0.5 and the index is 20. When rat reaches
			// 1, the index equals the vertex count and the check below skips the move.
			while( ( line == null ) || line.IsAnimation ) {		// アニメーションを続けている.
				//位置設定.
				int vertex_num = mesh.vertices.Length;
				float rat = Mathf.Min( time / MenuMake_Compo.TIME_LINE_EFFECT, 1.0f );
				int now_idx = (int)( rat * vertex_num );
				if( now_idx < vertex_num ) {
					Vector3 pos = mesh.vertices[now_idx];
					eff_trajectory.transform.localPosition = pos;
				}

				// The clock starts at the first frame of the loop, so the first position used is
				// vertex 0.
				time += Time.deltaTime;
				yield return null;
			};
		}

		//デフォルトメッシュは、マテリアルが不正だと表示できない.
		//この時、ひょっこりエッジが見えてしまうので、
		//アニメーションが終了してからDestroyすることにする.
		if( obj_line ) {
			// The line is destroyed only after its color animation ends. The effect parented to it
			// is destroyed along with it.
			Destroy( obj_line.gameObject );
		}
	}

	/// カードのBP上昇演出.
	private IEnumerator BpAddAction(float _old_bp) {

		// Animates the bar from the old BP toward old + add over TIME_BP_MERGE (0.3 s). For
		// example, with old 100, add 50 and next 200, at 0.15 s rate is 0.5 and the fill is (100 +
		// 25) / 200 = 0.625.
		float cur_bp = _old_bp;//初期値）現在のBP
		float full_bp = m_use_item_info[0].m_equip_data.GetNextBp();
		float add_bp = m_use_item_info[1].m_equip_data.CalcAddBp();//初期値）増加分

		SoundManager.Play(SND_TYP.SE, 30440);
		float time = 0;
		while(true){
			time += Time.deltaTime;
			float rate = Mathf.Min(1,time/TIME_BP_MERGE);
			m_bp_cur.fillAmount = (cur_bp + (rate * add_bp))/full_bp;
			// The increment bar shrinks from full to empty as the current bar grows.
			m_bp_add.fillAmount = 1 - rate;

			// The loop breaks only once time passes 0.3 s. By then rate was already clamped to 1
			// on the last frame drawn, so the bar ends on its final value.
			if(time > TIME_BP_MERGE)break;
			yield return null;
		}
	}

	/**
	 * 製作ツールが不足しているシーケンス.
	 */
	private IEnumerator SeqToolErrorWindow( int _make_type )
	{
		// The cover hides the unselected area while the tool error window is open, and it is
		// hidden again once the window closes.
		m_panel_cover.gameObject.SetActive( true );

		MenuResourceManager.LoadResource( MENU_NAME_MESSAGE_WINDOW );
		while( !MenuResourceManager.IsLoadedResource( MENU_NAME_MESSAGE_WINDOW ) ) {
			yield return null;
		}
		GameObject obj = MenuResourceManager.CreateGameObject( MENU_NAME_MESSAGE_WINDOW );
		//これをしておかないとメモリリークする
		MenuResourceManager.RemoveResource( MENU_NAME_MESSAGE_WINDOW );
		if( !obj ) {
			yield break;
		}
		MenuMessageWindow msg_win = obj.GetComponent<MenuMessageWindow>();
		if( msg_win == null ) {
			yield break;
		}

		//ウィンドウ文面.
		string text = GameDataManager.SearchSystemTextString( "make_menu_not_have_tool", _make_type );
		msg_win.WinText.text = text;
		msg_win.IsUseBackDark = false;
		// Waits for the player to close the window before destroying it and hiding the cover.
		yield return m_coroutiner.StartChild( msg_win.ShowWindow(false), null );
		GameObject.Destroy( obj );
		m_panel_cover.gameObject.SetActive( false );
	}

	/// メニュー復帰.
	private MenuEventManager.EventResult ResumeMenu( GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param )
	{
		// The cover is hidden on every resume, whatever the resume reason.
		m_panel_cover.gameObject.SetActive( false );

		// Resume parameters must be a string key followed by a bool. Only the "PuzzleStart" key is
		// handled.
		if( MenuEventManager.CheckParamNum( ref _user_param, 2 ) ) {
			//キーなどを確認.
			string key = _user_param[0] as string;
			if( key != null ) {
				if( key == "PuzzleStart" ) {
					StartPuzzle( (bool)_user_param[1] );
				}
			}
		}

		return MenuEventManager.EventResult.CONTINUE;
	}

	/**
	 * レベル１素材で錬成を開始.
	 */
	private void StartPuzzle( bool _start )
	{
		// False means the player declined in the puzzle-start window, and nothing happens.
		if( !_start ) {
			return;
		}

		// Used in StartPuzzle to turn excess BP into the princess item count passed to
		// OnRunPuzzle.
		const int BP_ONE_GROUP = 500;

		// The puzzle is launched through the MenuMake instance found in the scene. If none exists,
		// StartPuzzle does nothing.
		MenuMake make = GameObject.FindObjectOfType( typeof( MenuMake ) ) as MenuMake;
		if( make ) {
			GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip( m_use_item_info[0].m_item_id, GameDataCommon.JOB.NONE );
			if( equip_info != null ) {
				//プリンセススキル用データ.
				int start_bp = 0;
				int princess_item_num = 0;
				// In Marge, or when the base is at item level 2, start_bp is the BP still missing
				// to reach the next level, and the excess is converted. For example, with next
				// 300, now 200 and CalcAddBP 150, start_bp is 100 and princess_item_num is 50 ×
				// 500 = 25000. Otherwise the full CalcAddBP is passed and nothing is converted.
				if( m_cur_menu == MenuMake.MakeSubMenu.Marge || 
					m_use_item_info[0].m_equip_data.item_lv == 2 ) {
					GDDInventoryStatus.EquipData equip_data = m_use_item_info[0].m_equip_data;
					start_bp = equip_data.GetNextBp() - equip_data.GetNowBp(0);
					princess_item_num = ( CalcAddBP() - start_bp ) * BP_ONE_GROUP;
				} else {
					start_bp = CalcAddBP();
					princess_item_num = 0;
				}

				// The slot array is passed by ref, together with m_consume_cp as computed by the
				// last UpdateCard.
				make.OnRunPuzzle( equip_info.GetCreateType(), ref m_use_item_info, equip_info.item_id, m_consume_cp, 0, princess_item_num, start_bp );
			}
		}
	}

	/**
	 * 錬成終了して帰ってきた時.
	 */
	public void ResumeFromPuzzle( PuzzleManager.Result _result )
	{
		IconManager.SetUIAtlasShader("lv5Common/Texture Color Alpha For NGUI");

		//装備が選ばれてない時は、画面状態が変わらないので何もしない.
		if( m_use_item_info[1].m_equip_data == null ) {
			return;
		}
		//パズルキャンセル時は戻ってくるだけ.
		if( _result == PuzzleManager.Result.Cancel ) {
			return;
		}

		// Reloads the base item's data by server id before the slots are read again.
		RewriteInventory();

		//使用アイテム数は所持数と1の小さいほう.
		uint use_item_id = m_use_item_info[2].m_item_id;
		if( m_use_item_info[2].m_material_use_num != null ) {
			// The slot 2 count becomes the smaller of the owned amount and 1. For example, owning
			// 0 gives 0 and owning 5 gives 1.
			m_use_item_info[2].m_material_use_num[0] = (int)Mathf.Min( PlayDataManager.InventoryStatus.GetItemNum( use_item_id ), 1 );
		}

		if( _result == PuzzleManager.Result.Success ) {
			//強化や進化をしたら、
			//装備品の壊すのが出来ないようにその2つの装備を素材から外す.
			if( m_use_item_info[0].m_equip_data.item_lv == 3 ) {
				m_use_item_info[0].m_equip_data = null;
				m_use_item_info[0].m_item_id = 0;
				m_use_item_info[0].m_srv_id = string.Empty;
				m_use_item_info[1].m_equip_data = null;
				m_use_item_info[1].m_item_id = 0;
				m_use_item_info[1].m_srv_id = string.Empty;
				UpdateCard();
				
				m_base_item.position = m_base_item.from;
				m_base_item.enabled = false;
				m_base_item_icon.spriteName = string.Empty;
				m_base_item_icon.atlas = null;
				
				m_material.ResetWidget();
				m_material.alpha = m_material.from;
				m_material.enabled = false;
				m_material.gameObject.SetActive( false );
			} else {
				// Below level 3 the base stays selected and only the used material slot is
				// emptied.
				m_use_item_info[1].m_equip_data = null;
				m_use_item_info[1].m_item_id = 0;
				m_use_item_info[1].m_srv_id = string.Empty;
				UpdateCard();
			}
		} else {
			// On a result other than Success or Cancel, the selections are kept and the card is
			// refreshed after RewriteInventory.
			UpdateCard();
		}
	}

	/**
	 * 装備ボタンが押された.
	 */
	private void ViewItemStatus( System.Object _param )
	{
		// Viewing and selecting share one path: SelectMaterial decides whether to open the item
		// list or the status window.
		SelectMaterial( _param );
	}

	/**
	 * 素材を選択.
	 */
	private void SelectMaterial( System.Object _param )
	{
		// The parameter must be an object array whose first element is the slot index.
		object[] param = (object[])_param;
		if( MenuEventManager.CheckParamNum( ref param, 1 ) ) {
			int se_id = GameDataManager.SoundData.SearchSEID( "se_sys_ok" );
			SoundManager.Play(SND_TYP.SE, se_id);

			// false means the item list opens only if the slot is empty. A filled slot shows its
			// status window instead.
			SelectMaterial( (int)param[0], false );
		}
	}

	/**
	 * アイテム選択.
	 */
	private void SelectMaterial( int _idx, bool _is_change )
	{
		//0番目枠に何かがセットされた時.
		bool is_first_base = ( _idx == 0 ) && ( m_use_item_info[ _idx ].m_item_id == 0 ) && !_is_change;

		//アイテムが選ばれていない場合と、アイテム変更ボタンが押された場合.
		if( ( m_use_item_info[ _idx ].m_item_id == 0 ) || _is_change ) {
			//アイテム選択画面へ遷移.
			MenuMake a_make = GameObject.FindObjectOfType( typeof( MenuMake ) ) as MenuMake;
			// is_first_base is true only when slot 0 is chosen for the first time, not as a swap.
			// It later triggers the slide-in of the base item and the fade-in of the material
			// panel.
			if( a_make ) {

				//アイテム選択クラスにインスタンスを渡すための記述
				// フュージョンのみが変更ボタンは対象になる
				INVENTORY_HANDLE[] target_handle = (_idx == 0) ? null : new INVENTORY_HANDLE[] { m_use_item_info[0].m_equip_data.handle};

				// For the material slots, slot 0's handle is passed to the item list, so that list
				// needs a base equip entry to exist. Choosing an item resumes through
				// ResumeFromItemSelect, and cancelling hides the cover and destroys any open
				// status window.
				a_make.OnRunItemMenu( target_handle, delegate( INVENTORY_HANDLE _handle ){
					m_coroutiner.Start( ResumeFromItemSelect( _idx, _handle, is_first_base ) );
				}, delegate(){
					m_panel_cover.gameObject.SetActive(false);
					
					MainMenuItemStatus a_status = GameObject.FindObjectOfType( typeof(MainMenuItemStatus ) ) as MainMenuItemStatus;
					if(a_status){
						GameObject.Destroy(a_status.gameObject);
					}
				} );
			}
		} else {
			// A filled slot with no change request shows its status window instead of the item
			// list.
			m_coroutiner.Start( SeqViewItemStatus( _idx ) );
		}
	}

	/**
	 * ステータス情報を見る.
	 */
	private IEnumerator SeqViewItemStatus( int _idx )
	{
		m_panel_cover.gameObject.SetActive( true );

		// The make button plays its OUT action while the status window is open, and
		// OnWindowOutFunc plays IN again afterwards.
		ActionInterpreter btn_act = m_button.GetComponent<ActionInterpreter>();
		if( btn_act ) {
			btn_act.ExecEvent( ActionInterpreter.ActionType.OUT );
		}

		//アイテム個別の情報を得る.
		GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll( m_use_item_info[ _idx ].m_item_id );
		// An unknown item id ends the sequence with the cover still shown.
		if( item_info == null ) {
			yield break;
		}

		MenuResourceManager.LoadResource( MENU_NAME_ITEM_STATUS );
		while( !MenuResourceManager.IsLoadedResource( MENU_NAME_ITEM_STATUS ) ) {
			yield return null;
		}
		GameObject obj = MenuResourceManager.CreateGameObject( MENU_NAME_ITEM_STATUS );
		//これをしておかないとメモリリークする
		MenuResourceManager.RemoveResource( MENU_NAME_ITEM_STATUS );
		if( !obj ) {
			yield break;
		}
		MainMenuItemStatus item_status = obj.GetComponent<MainMenuItemStatus>();
		if( item_status ) {
			MainMenuItemStatus.ItemParam param = new MainMenuItemStatus.ItemParam();
			param.m_item_info = item_info;
			param.m_is_cancel_button = true;	// ボタンをキャンセルボタンにする.
			//持ち物に存在するアイテムの場合.
			if( _idx < 2 ) {
				// Slots 0 and 1 are set up from inventory handles. Slot 2 is set up from the item
				// id and its stock count.
				param.SetupInventoryInfo( m_use_item_info[_idx].m_equip_data.handle );
				item_status.SetupSelect( param );
			} else {
				param.m_stock_num = (int)PlayDataManager.InventoryStatus.GetItemNum( item_info.item_id );
				param.SetupGDSEquipItemInfo( item_info.item_id, false );
				item_status.SetupNormal( param );
			}
			//アイテム情報をちょっと変えておく.
			item_status.RootOffset.transform.localPosition = new Vector3( 14.0f, -440.0f, 0.0f );
			// The window starts fully transparent, and Show brings it in.
			item_status.Alpha = 0.0f;
			//このメニューでは、閉じた時の処理を差し替えてアクションボタンを使い回す.
			item_status.OnWindowOutFunc = delegate() {
				// Closing restores the make button and its IN action. It then hides the window,
				// and only when hiding ends does it remove the cover and destroy the window.
				m_button.SetActive( true );
				if( btn_act ) {
					btn_act.ExecEvent( ActionInterpreter.ActionType.IN );
				}
				m_coroutiner.Start( item_status.Hide( delegate() {
					m_panel_cover.gameObject.SetActive(false);
					GameObject.Destroy( item_status.gameObject );
				} ) );
			};
			//素材を選択したら.
			item_status.OnSelectFunc = delegate() {
				// The swap button reopens the item list for the same slot, with _is_change set to
				// true.
				SelectMaterial( _idx, true );
			};
			item_status.SetSelectButtonText( GameDataManager.SearchSystemTextString( "make_menu_material_swap" ) );
			yield return m_coroutiner.StartChild( item_status.Show(), null );
		}
	}

	/**
	 * アイテム選択から帰ってきたとき.
	 */
	private IEnumerator ResumeFromItemSelect(int _idx, INVENTORY_HANDLE _handle, bool _is_first_base)
	{
		// When the handle yields no equip data, the slots are left unchanged but the card is still
		// refreshed.
		GDDInventoryStatus.EquipData equip_data = PlayDataManager.InventoryStatus.GetEquipData( _handle );
		if( equip_data != null ) {
			m_use_item_info[_idx].m_equip_data = equip_data;
			m_use_item_info[_idx].m_item_id = equip_data.item_id;
			m_use_item_info[_idx].m_srv_id = equip_data.srv_id;
			if( _idx == 0 ) {
				//製作装備確定時に、素材が条件に合わなければ解除.
				if( m_cur_menu == MenuMake.MakeSubMenu.Compo ) {
					// In Compo the material must share the base's item id and level and be a
					// different inventory entry, or slot 1 is emptied. When slot 1 is empty its id
					// is 0, so the first test is already true and the level test is never reached.
					if( ( m_use_item_info[0].m_item_id != m_use_item_info[1].m_item_id ) || 
						( m_use_item_info[0].m_equip_data.item_lv != m_use_item_info[1].m_equip_data.item_lv ) || 
						( m_use_item_info[0].m_equip_data.handle.key == m_use_item_info[1].m_equip_data.handle.key ) ) {
						m_use_item_info[1].m_equip_data = null;
						m_use_item_info[1].m_item_id = 0;
						m_use_item_info[1].m_srv_id = string.Empty;
					}
				} else if( m_cur_menu == MenuMake.MakeSubMenu.Marge ) {
					// In Marge the material must share category and type with the base, and must
					// not be the same item id at the same level, or slot 1 is emptied.
					int ctgy0 = (int)GDSItemConfig.GetCategory( m_use_item_info[0].m_item_id );
					int ctgy1 = (int)GDSItemConfig.GetCategory( m_use_item_info[1].m_item_id );
					int type0 = (int)GDSItemConfig.GetType( m_use_item_info[0].m_item_id );
					int type1 = (int)GDSItemConfig.GetType( m_use_item_info[1].m_item_id );
					if( ( ( ctgy0 != ctgy1 ) || 
						( type0 != type1 ) ) || 
						( ( m_use_item_info[0].m_item_id == m_use_item_info[1].m_item_id ) && 
					     ( m_use_item_info[0].m_equip_data.item_lv == m_use_item_info[1].m_equip_data.item_lv ) ) ) {
						m_use_item_info[1].m_equip_data = null;
						m_use_item_info[1].m_item_id = 0;
						m_use_item_info[1].m_srv_id = string.Empty;
					}
				}
			}
		}
		// Refreshes the card before the fade-in, so the screen shows the new choice as it becomes
		// visible.
		UpdateCard();

		MenuFade.PlayFadeIn( true, MenuFade.FadeDepth.Bottom );
		// Waits until IsFadeIn reports true before playing the intro animation.
		while( !MenuFade.IsFadeIn() ) {
			yield return null;
		}

		//アイテム情報が動く演出.
		//※基礎アイテム選択時のみ.
		if( _is_first_base && equip_data != null ) {

			// Plays the base item slide and the material panel fade from their start values.
			m_base_item.enabled = true;
			m_base_item.Play( forward:true);
			m_base_item.Reset();

			m_material.gameObject.SetActive( true );
			m_material.ResetWidget();
			m_material.alpha = 0.0f;
			m_material.enabled = true;
			m_material.Play(true);
			m_material.Reset();
		}

		//タップ有効.
		GameManager.EnableUIControl();
	}

	/**
	 * カード情報を更新.
	 */
	private void UpdateCard()
	{
		// Shown in place of names and types when no base item is selected.
		string text_unknown = GameDataManager.SearchSystemTextString( "make_menu_unknown" );

		// Textures are requested only for filled slots. Empty slots leave null entries in
		// req_textures.
		TexMergeCtx[] req_textures = new TexMergeCtx[ MenuMake_Compo.MATERIAL_NUM ];
		for( int i = 0; i < MenuMake_Compo.MATERIAL_NUM; i++ ) {
			if( m_use_item_info[i].m_item_id != 0 ) {
				req_textures[i] = IconManager.LoadRequestTextureFromItem( m_use_item_info[i].m_item_id );
			}
		}

		//製作条件を満たしているか.
		bool is_enable_make = true;
		// Making requires every slot to be filled and owned, counting both normal and over stock.
		// The only exception is an empty slot 2 in Marge. For example, in Compo with none of the
		// slot 2 item owned, is_enable_make becomes false.
		for( int i = 0; i < MenuMake_Compo.MATERIAL_NUM; i++ ) {
			if( m_cur_menu == MenuMake.MakeSubMenu.Marge && i == 2 && m_use_item_info[i].m_item_id == 0 ) {
				continue;
			}

			//在庫があるか.
			uint num = PlayDataManager.InventoryStatus.GetItemNum( m_use_item_info[i].m_item_id ) + 
				PlayDataManager.InventoryStatus.GetOverItemNum( m_use_item_info[i].m_item_id );
			is_enable_make &= (m_use_item_info[i].m_item_id != 0) && ( num != 0 );
		}

		// とりあえず代入しておこう.
		m_is_levelup = false;

		//主人公の装備.
		GDSItemConfig.EquipInfo item_equip = GameDataManager.ItemConfig.SearchEquip( m_use_item_info[0].m_item_id );
		// Equip data is looked up by slot 0's item id, and the branch is taken only when that id
		// has an equip entry.
		if( item_equip != null ) {
			//装備の基本情報.
			MenuUtil.SetupMenuItemLabel( m_base_item_name, item_equip, m_use_item_info[0].m_equip_data.item_lv, false );
			//装備のカテゴリ種別名.
			m_ctgy_name.text = MenuUtil.GetCategoryText( item_equip.item_ctgy, item_equip.item_type );
			// The second category label mirrors the first.
			m_ctgy_name2.text = m_ctgy_name.text;
			//装備のカテゴリ種別アイコン.
			m_ctgy_icon.spriteName = MenuUtil.GetCategoryIconSpriteName( item_equip.item_ctgy, item_equip.item_type );
			m_ctgy_icon.gameObject.SetActive( true );

			//装備アイコン.
			m_base_item_icon.gameObject.SetActive( true );
			m_base_item_icon_bg.gameObject.SetActive( true );
			IconManager.CreateRequestNGUIObject( req_textures[0], m_base_item_icon.gameObject, false );
			MenuUtil.SetupItemPlate( m_base_item_icon_bg, item_equip );

			//選択アイテム未選択テキスト.
			m_base_item_not_select.gameObject.SetActive( false );

			//パズルタイプ.
			PuzzleManager.MakeType make_type = item_equip.GetCreateType();
			if( make_type != PuzzleManager.MakeType.None ) {
				// The sprite name uses the type value plus one, padded to two digits. For example,
				// a type value of 2 gives "t_create03".
				m_make_type_icon.spriteName = "t_create" + ( (int)( make_type + 1 ) ).ToString( "d2" );
				m_make_type_icon.gameObject.SetActive( true );
				m_make_type_name.text = GameDataManager.SearchSystemTextString( "make_pzl_skill_name", (int)make_type );
			} else {
				// A base with no puzzle type can never be made, even when all slots are stocked.
				is_enable_make = false;
			}

			//BPバー.
			m_bp_parent.SetActive( true );
			// The bar is 200 units wide. For example, with now 100, max 200 and add 150, the sum
			// is 250 ≥ 200, so this is a level-up; the fill is 0.5, the increment starts at x 100,
			// and its width is capped at (200 − 100) / 200 × 200 = 100. With add 50 the width
			// would be 50.
			float now_bp = m_use_item_info[0].m_equip_data.GetNowBp(0);
			float max_bp = m_use_item_info[0].m_equip_data.GetNextBp();
			float add_bp = is_enable_make? CalcAddBP() : 0.0f;
			// The small epsilon lets an exact float sum reach max_bp despite rounding.
			m_is_levelup = ( ( add_bp + now_bp + 0.0001f ) >= max_bp );
			m_bp_cur.fillAmount = now_bp / max_bp;
			m_bp_add.fillAmount = is_enable_make? 1.0f : 0.0f;
			m_bp_add.transform.localPosition = new Vector3( ( now_bp / max_bp * 200.0f ), 0.0f, 0.0f );
			m_bp_add.transform.localScale = new Vector3( ( m_is_levelup? ( max_bp - now_bp ) : add_bp ) / max_bp * 200.0f, 18.0f, 0.0f );

			//CP.
			//強化と進化でCP消費フラグが異なり、
			//進化は強化状態のフラグが必要なので、ここではCPを計算で出すだけにしておく.
			//製作をするボタンを押したら本表示.
			if( is_enable_make && m_is_levelup ) {
				// CP is computed only when the selection would level the item up. SuspendMenu and
				// StartPuzzle rely on m_consume_cp from this point.
				m_consume_cp = MenuMake.CalcConsumeCP( m_cur_menu, new int[] {
					m_use_item_info[0].m_equip_data.item_lv
				} );
				string text = GameDataManager.SearchSystemTextString( "make_menu_consume_cp", 0 );
				m_label_cp.text = string.Format( text, m_consume_cp );
				m_label_cp.gameObject.SetActive( true );
			}

			//素材を選択済みの時は設定ボタンを黒くする.
			UISprite set_spr = m_button_set.GetComponentInChildren<UISprite>();
			if( set_spr ) {
				// The set button sprite changes when a base item is selected.
				set_spr.spriteName = "btn_set2";
			}
		} else {
			//装備の基本情報.
			//選択アイテム名.
			m_base_item_name.text = text_unknown;
			//装備のカテゴリ種別名.
			m_ctgy_name.text = text_unknown;
			//装備のカテゴリ種別アイコン.
			m_ctgy_icon.gameObject.SetActive( false );

			//装備アイコン.
			m_base_item_icon_bg.gameObject.SetActive( false );
			//選択アイテム未選択テキスト.
			m_base_item_not_select.gameObject.SetActive( true );

			//パズルタイプ.
			m_make_type_icon.gameObject.SetActive( false );
			// The type name falls back to the unknown text while no base is selected.
			m_make_type_name.text = text_unknown;

			//BPバー.
			m_bp_parent.SetActive( false );

			//CP.
			m_label_cp.gameObject.SetActive( false );

			//素材を未選択の時は設定ボタンを元に戻す.
			UISprite set_spr = m_button_set.GetComponentInChildren<UISprite>();
			if( set_spr ) {
				set_spr.spriteName = "btn_set";
			}
		}

		//素材情報.
		for( int i = 1; i < MenuMake_Compo.MATERIAL_NUM; i++ ) {
			// In Marge, slot 2 is shown in NEED mode with no id or count. Every other material
			// slot shows its own id with a count of 1 in USE mode.
			if( m_cur_menu == MenuMake.MakeSubMenu.Marge && i == 2 ) {
				//集合の対象アイテムは未選択時はその旨を、選択時はアイテムを表示.
				m_material_info[i-1].Setup( i, req_textures[i], ref m_use_item_info, 0, 0, MenuMake_MaterialInfo.SETUP_MODE.NEED, true );
			} else {
				m_material_info[i-1].Setup( i, req_textures[i], ref m_use_item_info, m_use_item_info[i].m_item_id, 1, MenuMake_MaterialInfo.SETUP_MODE.USE, false );
			}
		}

		// The BP label sits on the first material panel and appears only while slot 1 holds an
		// item. Its text depends on m_is_levelup.
		m_material_info[0].CompoLabel.gameObject.SetActive( m_use_item_info[1].m_item_id != 0 );
		m_material_info[0].CompoLabel.text = m_is_levelup? GameDataManager.SearchSystemTextString( "make_menu_bp_level_up" ) : GameDataManager.SearchSystemTextString( "make_menu_bp_up" );

		//製作ボタン.
		if( m_button ) {
			MenuCommonButton btn = m_button.GetComponentInChildren<MenuCommonButton>();
			if( btn ) {
				// The final result of all the checks above decides whether the make button is
				// enabled.
				MenuUtil.ButtonEnable( btn, is_enable_make );
			}
		}
	}

	/**
	 * 所持アイテムテーブルを書き換え.
	 */
	private void RewriteInventory()
	{
		//装備強化・進化などで自分が素材になると、先頭素材は再抽選になるため、探しなおして上げる.
		if( m_use_item_info[0].m_srv_id != string.Empty ) {
			// The base item is looked up by server id in the equipment list first, then in the
			// over-weapon list, then in the over-armor list.
			GDDInventoryStatus a_stat = PlayDataManager.InventoryStatus;
			INVENTORY_HANDLE a_handle = a_stat.SearchHandleByServerID( m_use_item_info[0].m_srv_id, GDDInventoryStatus.INV_CATEGORY.EQUIP );
			if( a_handle.IsNull ) {
				a_handle = a_stat.SearchHandleByServerID( m_use_item_info[0].m_srv_id, GDDInventoryStatus.INV_CATEGORY.OVER_WEAPON );
			}
			if( a_handle.IsNull ) {
				a_handle = a_stat.SearchHandleByServerID( m_use_item_info[0].m_srv_id, GDDInventoryStatus.INV_CATEGORY.OVER_ARMOR );
			}
			if( a_handle.IsNull ) {
				// If none of the lists contains the id, the previous equip data in slot 0 is kept.
				return;
			}
			m_use_item_info[0].m_equip_data = a_stat.GetEquipData( a_handle );
		}
	}

	//------------------------------------------------------------
	// プロパティ.
	//------------------------------------------------------------
	/// メニュー.
	public MenuMake Main
	{
		get{ return m_main; }
		set{ m_main = value; }
	}
	//----------------------------------------
	//計算
	//----------------------------------------
	private int CalcAddBP()
	{
		// Both branches need slot 1's equip data. UpdateCard calls this only when is_enable_make
		// holds, and that requires slot 1 to be filled.
		if( m_cur_menu == MenuMake.MakeSubMenu.Marge ) {
			return m_use_item_info[1].m_equip_data.CalcAddBp();
		} 
		// In Compo the gain is CalcNextBp at the material's own level. Marge uses CalcAddBp, the
		// same value that SeqAddBp applies.
		return m_use_item_info[1].m_equip_data.CalcNextBp(m_use_item_info[1].m_equip_data.item_lv);
	}



}
