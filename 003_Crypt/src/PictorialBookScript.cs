/*
 * Runs the monster encyclopedia screen: a top page of notes, a scrollable monster list that can be
 * filtered by type, and a detail page that shows data panels beside a rotatable, zoomable 3D
 * model. Awake builds one ID list for each of 12 type values and registers every button callback;
 * the Start coroutine then creates or reuses the top, list, detail-page and filter components
 * across several frames before setting m_is_initialized. Until that flag is set, Update only
 * advances the base class and the shared Coroutiner. After that, each frame turns slider, pinch,
 * drag and double-tap input on the detail page into camera and model changes. EndOfPictorialBook
 * restores the UI shader and the shadow distance saved in Start before leaving the screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


/// <summary>
/// 図鑑画面.
/// </summary>
public sealed class PictorialBookScript : MainMenuBase
{
	/// <summary>
	/// Tracks which drag axis owns the camera, so a drag that began as a rotation cannot turn into
	/// a height move partway through, and the other way round.
	/// </summary>
	private enum CameraControlMode{
		None,
		UpDownMoving,
		LeftRightRotation,
	}
	
	#region Variables
	/// <summary>
	/// Corners of the area where a double tap plays the idle motion, in NGUI coordinates with y
	/// pointing up, so the top edge (247) is larger than the bottom edge (-616).
	/// </summary>
	private readonly Vector2 IDLING_TOUCH_AREA_LEFT_TOP = new Vector2( 51.0f, 247.0f );
	private readonly Vector2 IDLING_TOUCH_AREA_RIGHT_BOTTOM = new Vector2( 555.0f, -616.0f );
	
	/// <summary>
	/// 初期化したか.
	/// </summary>
	private bool m_is_initialized = false;
	
	/// <summary>
	/// 図鑑クラス.
	/// </summary>
	private PictorialBook m_param = null;
	
	/// <summary>
	/// UI参照.
	/// </summary>
	private PictorialBookMenuList m_menu = null;
	
	/// <summary>
	/// TOP役のScript.
	/// </summary>
	private PictorialBookTop m_top = null;
	
	/// <summary>
	/// 一覧役のScript.
	/// </summary>
	private PictorialBookMonsterList m_monster_list = null;
	
	/// <summary>
	/// モンスター詳細役のScript.
	/// </summary>
	private PictorialBookMonsterPage m_monster_page = null;
	
	/// <summary>
	/// フィルター.
	/// </summary>
	private PictorialBookMonsterFilter m_monster_filter = null;
	
	/// <summary>
	/// モンスター用スライダー.
	/// </summary>
	private PictorialBookSlider m_monster_slider = null;
	
	/// <summary>
	/// 詳細ボタンの3D表示.
	/// </summary>
	private PictorialBook3DView m_3d_view = null;
	
	/// <summary>
	/// 詳細ページのUIを制御しているUIRoot.
	/// </summary>
	private UIRoot m_monster_page_ui_root = null;
	
	/// <summary>
	/// タブの分類ごとのモンスターIDリストのリスト.
	/// </summary>
	private uint[][] m_monster_id_list_list = null;
	
	/// <summary>
	/// モンスターIDのリスト.
	/// </summary>
	private uint[] m_monster_id_list = null;
	
	/// <summary>
	/// 初期状態のシェーダー.
	/// </summary>
	private Shader m_default_shader = null;
	
	/// <summary>
	/// このシーンになる前の影の表示距離.
	/// </summary>
	private float m_default_shadow_distance = 0f;
	
	/// <summary>
	/// 合成ピンチ状態か.
	/// </summary>
	private bool m_is_zoom_pinch_now = false;
	
	#region Button PressState
	/// <summary>
	/// ズームスライダーが押されているか.
	/// </summary>
	private bool m_monster_slider_is_press = false;
	
	/// <summary>
	/// モンスター図鑑の背面（背中）が押されているか.
	/// </summary>
	private bool m_monster_back_top_is_press = false;
	
	/// <summary>
	/// モンスター図鑑の背面（座面）がフリックされたか.
	/// </summary>
	private bool m_monster_back_bottom_flicked = false;
	#endregion
	
	/// <summary>
	/// カメラの状態.
	/// </summary>
	private CameraControlMode m_monster_camera = CameraControlMode.None;
	
	/// <summary>
	/// Index into m_monster_id_list (the currently filtered list) of the monster shown on the
	/// detail page; it stays -1 until a list item is clicked.
	/// </summary>
	private int m_monster_page_index = -1;
	/// <summary>
	/// Number of entries in the starting list that are not unknown; it is counted once in Start and
	/// is not recounted when the filter changes.
	/// </summary>
	private int m_listup_monster_num = 0;
	
	/// <summary>
	/// フィルター状態のモンスターの属性.
	/// </summary>
	private GDSCharaConfig.MONSTER_TYPE m_filter_type = GDSCharaConfig.MONSTER_TYPE.NONE;
	
	/// <summary>
	/// コルーチン実行.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();
	#endregion


	//
	// MonoBehaviour methods.
	// ----------------------------------------------------------------

	/// <summary>
	/// Awake.
	/// </summary>
	void Awake()
	{
		// If the PictorialBook component is missing, an error is logged and an empty one is added,
		// so m_menu is still read from a component rather than from null.
		m_param = GetComponent<PictorialBook>();
		if( m_param == null ) {
			Debug.LogError( "PictorialBook: スクリプト作成エラー" );
			m_param = gameObject.AddComponent<PictorialBook>();
		}
		m_menu = m_param.MenuList;
		
		// Entry i holds the IDs for type value i; SetMonsterListType later indexes this array by
		// the cast filter type, so every type used as a filter must cast to a value from 0 to 11.
		m_monster_id_list_list = new uint[12][];
		for( int i=0; i < 12; i++ ) {
			m_monster_id_list_list[i] = PictorialBookMonsterData.CreateMonsterList( (GDSCharaConfig.MONSTER_TYPE)i );
		}
		// The list starts on entry 0, the same list that Start counts and that sizes the monster
		// list.
		m_monster_id_list = m_monster_id_list_list[0];

		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.TopNote, EventTopNoteClick );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.TopCancel, EventTopCancelClick );
		
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterListView, EventMonsterListViewClick );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterListCancel, EventMonsterListCancelClick );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterPageCancel, EventMonsterPageCancelClick );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterPageNextData, EventMonsterPageNextDataClick );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterPagePrevData, EventMonsterPagePrevDataClick );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterPageNextPage, EventMonsterPageNextPageClick );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterPagePrevPage, EventMonsterPagePrevPageClick );
		// Press and drag handlers are registered separately for both back-area buttons: the press
		// handlers set the flags that Update and the drag handler read.
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterPageBackTop, EventMonsterPageBackTopPress );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterPageBackTop, EventMonsterPageBackTopDrag );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterPageBackBottom, EventMonsterPageBackBottomPress );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterPageBackBottom, EventMonsterPageBackBottomDrag );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterListFilter, EventMonsterListFilterClick );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterFilterCancel, EventMonsterFilterCancelClick );
		m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterFilterFamily, EventMonsterFilterFamilyClick );
	}
	
	/// <summary>
	/// Start.
	/// </summary>
	IEnumerator Start()
	{
		// シェーダーを変更.
		m_default_shader = IconManager.GetUIAtlasShader();
		// The previous shader is saved on the line above so EndOfPictorialBook can put it back on
		// exit.
		IconManager.SetUIAtlasShader( "Unlit/Transparent Colored" );
		
		// Saved because Update overwrites QualitySettings.shadowDistance every frame;
		// EndOfPictorialBook restores this value.
		m_default_shadow_distance = QualitySettings.shadowDistance;
		
		// 有効なモンスターをカウントする.
		for( int i=0; i < m_monster_id_list.Length; i++ ) {
			// A null result is skipped, although every index from this loop is in range.
			PictorialBookMonsterData monster_data = CreateMonsterData( i );
			if( monster_data == null ) {
				continue;
			}
			if( !monster_data.IsUnknown ) {
				m_listup_monster_num++;
			}
		}
		
		//
		// TOP.
		//
		m_top = m_menu.TopMenu.Root.GetComponent<PictorialBookTop>();
		// Each sub-screen is built only when its component is not already on the root, and each
		// build yields one frame so the setup work is spread over several frames.
		if( m_top == null ) {
			PictorialBookTop.InitialParam top_param = new PictorialBookTop.InitialParam();
			top_param.BackGround = m_menu.TopMenu.BackGround;
			top_param.NoteButtons = m_menu.TopMenu.NoteButtons;
			top_param.TweenList = m_menu.TopMenu.TweenList;
			
			m_top = m_menu.TopMenu.Root.AddComponent<PictorialBookTop>();
			m_top.Initialize( top_param );
			yield return null;
		}
		
		//
		// モンスター一覧.
		//
		m_monster_list = m_menu.MonsterList.Root.GetComponent<PictorialBookMonsterList>();
		if( m_monster_list == null ) {
			PictorialBookMonsterList.InitialParam list_param = new PictorialBookMonsterList.InitialParam();
			list_param.MonsterFamily = m_menu.MonsterMenu.Family;
			list_param.BackRoot = m_menu.MonsterMenu.BackRoot;
			list_param.BackGround = m_menu.MonsterMenu.BackGround;
			list_param.TweenList = m_menu.MonsterMenu.TweenList;
			list_param.Conveyor = m_menu.MonsterList.Conveyor;
			list_param.ListItem = m_menu.MonsterList.ListItem;
			list_param.Scroll = m_menu.MonsterList.Scroll;
			list_param.SlideBack = m_menu.MonsterList.BackGround;
			list_param.DragRoot = m_menu.MonsterList.DragPanel;
			list_param.ScrollRoot = m_menu.MonsterList.ScrollPanel;
			list_param.ScrollForeWidth = m_menu.MonsterList.ScrollBarWidth;
			list_param.ScrollForeHeight = m_menu.MonsterList.ScrollBarLength;
			list_param.FilterButton = m_menu.MonsterList.FilterButton;
			
			m_monster_list = m_menu.MonsterList.Root.AddComponent<PictorialBookMonsterList>();
			m_monster_list.Initialize( list_param );
			// ItemMax sets how many items the list asks EventCreateItem to fill, one call per
			// index.
			m_monster_list.ItemMax = m_monster_id_list.Length;
			m_monster_list.OnCreateItem = EventCreateItem;
			yield return null;
		}
		
		
		//
		// モンスター詳細.
		//
		m_monster_page = m_menu.MonsterPage.Root.GetComponent<PictorialBookMonsterPage>();
		if( m_monster_page == null ) {
			// スライダー.
			m_monster_slider = new PictorialBookSlider( m_menu.MonsterPage.Slider, "Back", "Knob", 168.0f );
			// The slider press callback and the UIRoot used for touch conversion are set up only
			// when the slider was created without error.
			if( !m_monster_slider.IsError ) {
				m_monster_slider.Value = 0.0f;
				m_monster_page_ui_root = m_menu.MonsterPage.Root.GetComponent<UIRoot>();
				m_menu.SetCallBackEvent( PictorialBookMenuList.ButtonType.MonsterSlider, EventMonsterSliderPress );
			} else {
				Debug.LogError( "PictorialBook: モンスター図鑑スライダー作成エラー" );
			}
			
			// モデル表示.
			PictorialBook3DView.InitialParam view_param = new PictorialBook3DView.InitialParam();
			view_param.ModelParent = m_menu.MonsterPage.ModelParent.transform;
			view_param.LightParent = m_menu.MonsterPage.LightParent.transform;
			view_param.Camera = m_menu.MonsterPage.Camera;
			view_param.ReferencePoint = m_menu.MonsterPage.ReferencePoint.transform;
			view_param.CameraPointName = m_menu.MonsterPage.CameraPointName;
			view_param.Floor = m_menu.MonsterPage.Floor;
			view_param.ShadowColor = m_menu.MonsterPage.ShadowColor;
			view_param.ShadowShader = m_menu.MonsterPage.ShadowShader;
			view_param.LargeHeight = m_menu.MonsterPage.LargeHeight;
			view_param.LargeWidth = m_menu.MonsterPage.LargeWidth;
			view_param.InitialCameraAngle = m_menu.MonsterPage.InitialCameraAngle;
			m_3d_view = new PictorialBook3DView( view_param );
			if( m_3d_view.IsError ) {
				Debug.LogError( "PictorialBook: モンスター図鑑3D部分作成エラー" );
			}
			
			// 本体.
			PictorialBookMonsterPage.InitialParam page_param = new PictorialBookMonsterPage.InitialParam();
			page_param.MonsterFamily = m_menu.MonsterMenu.Family;
			page_param.TweenList = m_menu.MonsterMenu.TweenList;
			page_param.TopDataRoot = m_menu.MonsterPage.TopData;
			page_param.BottomDataRoot = m_menu.MonsterPage.BottomData;
			page_param.SlideBack = m_menu.MonsterPage.BackGround;
			page_param.ButtonBright = m_menu.MonsterPage.ButtonBright as TweenColor;
			page_param.BottomDataLamp = m_menu.MonsterPage.BottomDataLamp;
			// The detail page gets the slider root, so the zoom slider is part of the page layout.
			page_param.SliderRoot = m_monster_slider.SliderRoot;
			page_param.DataBackGround = m_menu.MonsterPage.DataBackGround;
			page_param.ButtonsRoot = m_menu.MonsterPage.Buttons;
			page_param.DataTweenList = m_menu.MonsterPage.TweenList;
			m_monster_page = m_menu.MonsterPage.Root.AddComponent<PictorialBookMonsterPage>();
			m_monster_page.Initialize( page_param );
			// Page-flip buttons are turned off when exactly one known monster is listed, because
			// Next and Prev would have nowhere else to go.
			m_monster_page.ChangePageButtonEnable( m_listup_monster_num != 1 );
			yield return null;
			
			// ロード.
			for( int i=0; i < 3; i++ ) {
				m_monster_page.ShowBottomData( i );
				yield return null;
			}
			m_monster_page.ShowBottomData( 0 );
		}
		
		//
		// フィルター.
		//
		m_monster_filter = m_menu.MonsterFilter.Root.GetComponent<PictorialBookMonsterFilter>();
		if( m_monster_filter == null ) {
			PictorialBookMonsterFilter.InitialParam filter_param = new PictorialBookMonsterFilter.InitialParam();
			filter_param.Root = m_menu.MonsterFilter.Root;
			filter_param.BackGround = m_menu.MonsterFilter.BackGround;
			filter_param.CancelButton = m_menu.MonsterFilter.CancelButton;
			filter_param.FilterButtons = m_menu.MonsterFilter.FilterButtons;
			filter_param.WindowRoot = m_menu.MonsterFilter.WindowRoot;
			filter_param.TweenList = m_menu.MonsterFilter.TweenList;
			
			m_monster_filter = m_menu.MonsterFilter.Root.AddComponent<PictorialBookMonsterFilter>();
			m_monster_filter.Initialize( filter_param );
			yield return null;
			
			// The filter is hidden after one frame; EventMonsterListFilterClick shows it again on
			// demand.
			m_monster_filter.Hide();
		}
		
		//
		// セット.
		//
		
		// 表示.
		m_top.Show();
		
		// ボタン参照.
		m_menu.ShareMenu.TitleMenu.ChangeTitle( PictorialBookMenuList.TitleParam.TextType.Note );
		// The shared title and cancel button start in their top-page state; the click handlers
		// switch them as the user moves between pages.
		m_menu.ShareMenu.CancelMenu.ChangeCancel( PictorialBookMenuList.CancelParam.CancelType.Top );
		yield return null;
		
		// 親の親クラス.
		base.Start();
		
		// 初期化おわり.
		m_is_initialized = true;
	}
	
	/// <summary>
	/// Update.
	/// </summary>
	void Update()
	{
		base.Update();
		// The Coroutiner is advanced here, so coroutines started with m_coroutiner.Start (model
		// entry, closing the screen) run only while Update runs, including before initialization
		// ends.
		m_coroutiner.MoveNext();
		
		// 初期化がまだ.
		if( !m_is_initialized ) {
			return;
		}
		
		// ------------------------------------------------------------
		// モンスターの詳細を表示中なら
		if( m_monster_page.IsShow ) {
			// is_used is true when the slider or a pinch changed the zoom this frame, and then the
			// single-finger drag below is not used for the camera.
			bool is_used = SyncZoomValue( m_monster_slider_is_press, m_monster_slider, m_3d_view );
			Update3DViewAnime( m_3d_view );
			
			// タッチしているとき.
			if( 0 < InputTouch.GetTouchCount() && !is_used ) {
				// Only the first touch's delta drives rotation or height; m_monster_camera is
				// passed by ref so the axis lock carries over between frames.
				UpdateCameraState( InputTouch.GetTouchDeltaPos(0), m_3d_view, m_monster_slider, ref m_monster_camera );
			}
			
			// The camera follows its target with factor 0.5 while a tap is counted on touch 0 and
			// with 0.6 otherwise.
			m_3d_view.UpdateCameraMoving( (0 < InputTouch.GetTapCount(0))? 0.5f: 0.6f );
			m_monster_slider.UpdateKnobMoving( 0.5f );
		}
		// ------------------------------------------------------------
		
		//影描画距離補正の更新
		QualitySettings.shadowDistance = m_3d_view.CalcShadowRange();

	}
	
	/// <summary>
	/// LateUpdate.
	/// </summary>
	void LateUpdate()
	{
		// 初期化がまだ.
		if( !m_is_initialized ) {
			return;
		}
	}


	//
	// 図鑑TOP関連.
	// ----------------------------------------------------------------
	/// <summary>
	/// 図鑑メモボタンが押されたとき.
	/// </summary>
	private bool EventTopNoteClick( GameObject _obj )
	{
		// The button's parent name decides the action: only "Note00" opens the monster list, and
		// "Note01" only pushes a banner text.
		if( _obj.transform.parent.name.Contains( "Note00" ) ) {
			// The pushed banner text is popped again in EventMonsterListCancelClick when the list
			// is closed.
			NoticeBanner.PushBaseText( NoticeBanner.MsgType.PictorialBookMonsterTitle );
			m_top.Bye();
			m_menu.ShareMenu.TitleMenu.ChangeTitle( PictorialBookMenuList.TitleParam.TextType.Monster );
			m_menu.ShareMenu.CancelMenu.ChangeCancel( PictorialBookMenuList.CancelParam.CancelType.MonsterList );
			
			// The top page is hidden only in the slide-in callback, so it stays visible while the
			// list slides over it.
			m_monster_list.ShowSlideFromRight( true, delegate () {
					m_top.Hide();
				} );
		}
		else if( _obj.transform.parent.name.Contains( "Note01" ) ) {
			NoticeBanner.PushBaseText( NoticeBanner.MsgType.PictorialBookDataTitle );
		}
		
		return true;
	}
	
	/// <summary>
	/// 图鉴TOP取消按钮按下后.
	/// </summary>
	private bool EventTopCancelClick( GameObject _obj )
	{
		// 关闭图鉴.
		m_coroutiner.Start( EndOfPictorialBook() );
		// Closing runs as a coroutine on m_coroutiner, so it advances one step per Update until
		// the fade ends.
		return true;
	}
	
	
	//
	// リスト関連.
	// ----------------------------------------------------------------
	/// <summary>
	/// モンスター一覧要素が押されたとき.
	/// </summary>
	private bool EventMonsterListViewClick( GameObject _obj )
	{
		// モンスターインデックスの保存.
		m_monster_page_index =  m_monster_list.GetMonsterIndex( _obj );
		
		// 一覧を消す.
		m_monster_list.ByeSlideToLeft();
		
		// ページ表示用データ計算.
		PictorialBookMonsterData monster_data = CreateMonsterData( m_monster_page_index );
		// The same monster data object is passed in, so it is not built a second time for the page
		// data.
		PictorialBookMonsterPage.PageDisplayData data = CreateMonsterPageData( m_monster_page_index, monster_data );
		
		// ページ表示＋3D表示.
		Action show_slide_action = delegate () {
			// The model is entered only inside the slide action handed to ShowSlideFromRight; if
			// no per-ID or default camera info exists, the offset and both zoom limits fall back
			// to zero.
			GDSPictorialBookConfig.CameraInfo camera_info = GetCameraInfo( m_monster_page_index, monster_data );
			PictorialBook3DView.EntryParam entry_param = new PictorialBook3DView.EntryParam();
			entry_param.CharaName = data.ModelData;
			entry_param.IsLargeShadow = monster_data.IsGrandBoss;
			entry_param.CenterOffset = ( camera_info != null )? camera_info.CenterOffset: Vector3.zero;
			entry_param.ZoomNear = ( camera_info != null )? camera_info.ZoomNear: 0.0f;
			entry_param.ZoomFar = ( camera_info != null )? camera_info.ZoomFar: 0.0f;
			entry_param.IsBigMonster = monster_data.IsDeka;
			entry_param.IsIdling = true;
			m_coroutiner.Start( m_3d_view.EntryModel( entry_param, null ) );
		};
		// The zoom knob is set to 1.0 and updated with factor 1.0 before the page slides in, so
		// each newly opened monster starts from the same slider position.
		m_monster_slider.MoveToKnob( 1.0f );
		m_monster_slider.UpdateKnobMoving( 1.0f );
		m_monster_page.SetDisplayData( data );
		m_monster_page.ShowBottomData();
		m_monster_page.ShowSlideFromRight( show_slide_action );
		
		// ボタン参照を変更.
		m_menu.ShareMenu.CancelMenu.ChangeCancel( PictorialBookMenuList.CancelParam.CancelType.MonsterPage );
		
		return true;
	}

	/// <summary>
	/// モンスター一覧取消ボタンが押されたとき.
	/// </summary>
	private bool EventMonsterListCancelClick( GameObject _obj )
	{
		// Pops the banner text pushed by EventTopNoteClick when the list was opened.
		NoticeBanner.PopBaseText();
		
		// リストを消す.
		m_monster_list.ByeSlideToRight( true );
		
		// ページを最初に戻しておく.
		m_monster_page.SetBottomDataIndex( 0 );
		
		string all_show = GameDataManager.SystemText.SearchTextString( "pictorial_book_monster_filter_type" );
		m_top.Show( delegate () {
			// The filter is reset to NONE, using the system text label as the button caption, only
			// after the top page is shown, so the list is rebuilt off screen.
			SetMonsterListType( GDSCharaConfig.MONSTER_TYPE.NONE, all_show );
		} );
		
		// ボタン参照を変更.
		m_menu.ShareMenu.TitleMenu.ChangeTitle( PictorialBookMenuList.TitleParam.TextType.Note );
		m_menu.ShareMenu.CancelMenu.ChangeCancel( PictorialBookMenuList.CancelParam.CancelType.Top );
		
		return true;
	}
	
	/// <summary>
	/// モンスター一覧フィルターボタンが押されたとき.
	/// </summary>
	private bool EventMonsterListFilterClick( GameObject _obj )
	{
		// フィルター表示.
		m_monster_filter.Show( m_filter_type );
		
		return true;
	}
	
	
	//
	// フィルター関連.
	// ----------------------------------------------------------------
	/// <summary>
	/// モンスター一覧フィルター取消ボタンが押されたとき.
	/// </summary>
	private bool EventMonsterFilterCancelClick( GameObject _obj )
	{
		// Hide is called only after the Bye animation ends, through its callback.
		m_monster_filter.Bye( () => {
			m_monster_filter.Hide();
		} );
		
		return true;
	}
	
	/// <summary>
	/// モンスター一覧フィルターで分類項目ボタンが押されたとき.
	/// </summary>
	private bool EventMonsterFilterFamilyClick( GameObject _obj )
	{
		// The filter is applied at once from the button's type and family name; the window then
		// animates out and is hidden.
		SetMonsterListType( m_monster_filter.GetMonsterType( _obj ), m_monster_filter.GetMonsterFamilyName( _obj ) );
		m_monster_filter.Bye( () => {
			m_monster_filter.Hide();
		} );
		
		
		return true;
	}
	
	
	//
	// ページ関連.
	// ----------------------------------------------------------------
	/// <summary>
	/// 詳細ページ.次のボトムデータボタンが押されたとき.
	/// </summary>
	private bool EventMonsterPageNextDataClick( GameObject _obj )
	{
		// Next data is false and previous data is true; the drag handler uses the same mapping.
		m_monster_page.ShowSlideBottomData( false );
		
		return true;
	}
	
	/// <summary>
	/// 詳細ページ.前のボトムデータボタンが押されたとき.
	/// </summary>
	private bool EventMonsterPagePrevDataClick( GameObject _obj )
	{
		m_monster_page.ShowSlideBottomData( true );
		return true;
	}

	/// <summary>
	/// モンスター詳細次へ.
	/// </summary>
	private bool EventMonsterPageNextPageClick( GameObject _obj )
	{
		int start_index = m_monster_page_index;
		// Wraps to the start: with 5 entries and index 4, (4 + 1) % 5 = 0.
		int next_index = ( m_monster_page_index + 1 ) % m_monster_id_list.Length;
		PictorialBookMonsterData monster_data = CreateMonsterData( next_index );
		
		// 未登録モンスターはスキップする.
		if( monster_data.IsUnknown ) {
			// Steps forward past unknown monsters; if every other entry is unknown the loop ends
			// back at start_index and the page does not change.
			while( next_index != start_index ) {
				next_index = ( next_index + 1 ) % m_monster_id_list.Length;
				monster_data = CreateMonsterData( next_index );
				if( !monster_data.IsUnknown ) {
					break;
				}
			}
		}
		
		// 変わるとき.
		if( next_index != start_index ) {
			// The index is stored before ChangeMonsterPage, because that method reads
			// m_monster_page_index for the camera info.
			m_monster_page_index = next_index;
			ChangeMonsterPage( m_monster_page_index, monster_data );
		}
		
		return true;
	}
	
	/// <summary>
	/// モンスター詳細戻る.
	/// </summary>
	private bool EventMonsterPagePrevPageClick( GameObject _obj )
	{
		int start_index = m_monster_page_index;
		// Adding Length before subtracting keeps the value non-negative: with 5 entries and index
		// 0, (0 + 5 - 1) % 5 = 4.
		int prev_index = ( m_monster_page_index + m_monster_id_list.Length - 1 ) % m_monster_id_list.Length;
		PictorialBookMonsterData monster_data = CreateMonsterData( prev_index );
		
		// 未登録モンスターはスキップする.
		if( monster_data.IsUnknown ) {
			// Steps backward past unknown monsters in the same way; a full lap back to start_index
			// leaves the page as it is.
			while( prev_index != start_index ) {
				prev_index = ( prev_index + m_monster_id_list.Length - 1 ) % m_monster_id_list.Length;
				monster_data = CreateMonsterData( prev_index );
				if( !monster_data.IsUnknown ) {
					break;
				}
			}
		}
		
		// 変わるとき.
		if( prev_index != start_index ) {
			m_monster_page_index = prev_index;
			ChangeMonsterPage( m_monster_page_index, monster_data );
		}
		
		return true;
	}
	
	/// <summary>
	/// モンスター詳細取消ボタンが押されたとき.
	/// </summary>
	private bool EventMonsterPageCancelClick( GameObject _obj )
	{
		// ページ部分.
		m_monster_page.ByeSlideToRight();
		
		// ボタン参照を変更.
		m_menu.ShareMenu.CancelMenu.ChangeCancel( PictorialBookMenuList.CancelParam.CancelType.MonsterList );
		
		// リスト開始.
		m_monster_list.ShowSlideFromLeft();
		
		// 3DView.
		m_3d_view.DeleteModel();

		return true;
	}
	
	/// <summary>
	/// ズームのスライダーが押された時.
	/// </summary>
	public bool EventMonsterSliderPress( GameObject _obj, bool _is_pressed )
	{
		// The flag is read every frame by SyncZoomValue, which moves the knob to the first touch
		// while it is set.
		m_monster_slider_is_press = _is_pressed;
		return true;
	}
	
	/// <summary>
	/// 詳細ページ.背景（背中）が押されたとき.
	/// </summary>
	public bool EventMonsterPageBackTopPress( GameObject _obj, bool _is_pressed )
	{
		// This flag is the only gate for camera drags: UpdateCameraState returns early and resets
		// the axis lock while it is false.
		m_monster_back_top_is_press = _is_pressed;
		
		return true;
	}
	
	/// <summary>
	/// 詳細ページ.背景（背中）がドラッグされたとき.
	/// </summary>
	public bool EventMonsterPageBackTopDrag( GameObject _obj, Vector2 _delta )
	{
		// Returns true with no other work, because camera movement from this area is driven from
		// Update through the press flag.
		return true;
	}
	
	/// <summary>
	/// 詳細ページ.背景（座面）が押されたとき.
	/// </summary>
	public bool EventMonsterPageBackBottomPress( GameObject _obj, bool _is_pressed )
	{
		if( _is_pressed ) {
			// Re-arms the flick only on press, so one drag can change the bottom panel at most
			// once.
			m_monster_back_bottom_flicked = false;
		}
		
		return true;
	}
	
	/// <summary>
	/// 詳細ページ.背景（座面）がドラッグされたとき.
	/// </summary>
	public bool EventMonsterPageBackBottomDrag( GameObject _obj, Vector2 _delta )
	{
		if( m_monster_back_bottom_flicked ) {
			return true;
		}
		
		// The absolute angle folds downward drags onto upward ones, so a vertical drag reads
		// between 45 and 135 degrees in either direction.
		float deg = Mathf.Abs( Mathf.Atan2( _delta.y, _delta.x ) * Mathf.Rad2Deg );
		bool is_vert = ( 45.0f <= deg && deg < 135.0f );

		// A mostly horizontal drag of at least 10 units flicks the panel: delta (12, 3) is about
		// 14 degrees, so it shows the previous panel (true); delta (-15, -2) is about 172 degrees,
		// so it shows the next panel (false).
		if( 10.0f <= _delta.x && !is_vert ) {
			SoundUtil.PlaySE( "se_sys_ok", 1.0f, 0.0f, 0.0f );
			m_monster_page.ShowSlideBottomData( true );
			m_monster_back_bottom_flicked = true;
		}
		if( _delta.x < -10.0f && !is_vert ) {
			SoundUtil.PlaySE( "se_sys_ok", 1.0f, 0.0f, 0.0f );
			m_monster_page.ShowSlideBottomData( false );
			m_monster_back_bottom_flicked = true;
		}
		
		return true;
	}
	

	//
	// private methods.
	// ----------------------------------------------------------------
	/// <summary>
	/// 終了処理.
	/// </summary>
	private IEnumerator EndOfPictorialBook()
	{
		// UI input is off for the whole fade and cleanup and is turned on again just before the
		// sub-menu ends.
		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Bottom );
		while( MenuFade.IsPlaying() ) {
			yield return null;
		}
		
		// シェーダーを元に戻しておく.
		IconManager.SetUIAtlasShader( m_default_shader );
		
		// テクスチャの後始末.
		IconManager.UnloadRequestTextureAll();
		
		QualitySettings.shadowDistance = m_default_shadow_distance;
		
		// シーン終了.
		GameManager.EnableUIControl();
		// Ends the screen with the same fade depth that was used for the fade-out.
		EndSubMenu( false, MenuFade.FadeDepth.Bottom );
	}
	
	/// <summary>
	/// モンスターIDのリストからモンスターデータを作る.
	/// </summary>
	private PictorialBookMonsterData CreateMonsterData( int _index )
	{
		// Returns null for a null list or an index outside 0..Length-1; otherwise it builds new
		// data from the ID at that index each time.
		if( (m_monster_id_list == null) ||
			(_index < 0) || (m_monster_id_list.Length <= _index) ) {
			return null;
		}
		
		return new PictorialBookMonsterData( m_monster_id_list[_index] );
	}
	
	/// <summary>
	/// モンスターIDのリストからモンスター表示用データを作る.
	/// </summary>
	private bool EventCreateItem( int _index, PictorialBookMonsterList.ItemDisplayData _data )
	{
		// Called by the list for each item index; false tells it the item has no data, either
		// because the index is out of range or because the data is marked as an error.
		if( (m_monster_id_list == null) ||
			(_index < 0) || (m_monster_id_list.Length <= _index) ) {
			return false;
		}
		
		PictorialBookMonsterData monster_data = new PictorialBookMonsterData( m_monster_id_list[_index] );
		if( monster_data.IsErrorData ) {
			return false;
		}
		
		_data.No = (int)monster_data.MonsterNum;
		_data.IsUnknown = monster_data.IsUnknown;
		_data.Name = monster_data.Name;
		_data.Family = (int)monster_data.Type;
		_data.MedalRank = monster_data.Rank;
		_data.FaceData = monster_data.FaceData;
		// Mark priority: a big monster or a boss gets Boss, and a grand boss overrides both with
		// GrandBoss.
		_data.Mark = PictorialBookMonsterList.IconMark.None;
		if( monster_data.IsDeka ) {
			_data.Mark = PictorialBookMonsterList.IconMark.Boss;
		}
		
		// 討伐ボス.
		if( monster_data.IsBoss ) {
			_data.Mark = PictorialBookMonsterList.IconMark.Boss;
		}
		
		// ドラゴン.
		if( monster_data.IsGrandBoss ) {
			_data.Mark = PictorialBookMonsterList.IconMark.GrandBoss;
		}
		
		return true;
	}
	
	/// <summary>
	/// モンスターIDのリストからモンスター図鑑表示用データを作る.
	/// </summary>
	private PictorialBookMonsterPage.PageDisplayData CreateMonsterPageData( int _index, PictorialBookMonsterData _data = null )
	{
		if( (m_monster_id_list == null) ||
			(_index < 0) || (m_monster_id_list.Length <= _index) ) {
			return null;
		}
		
		// Uses the caller's data when given and otherwise builds it from the ID, so the two
		// arguments must refer to the same list entry.
		PictorialBookMonsterData monster_data = ( _data == null )? new PictorialBookMonsterData( m_monster_id_list[_index] ): _data;
		
		PictorialBookMonsterPage.PageDisplayData data = new PictorialBookMonsterPage.PageDisplayData();
		data.No = (int)monster_data.MonsterNum;
		data.Name = monster_data.Name;
		data.Family = (int)monster_data.Type;
		data.MedalRank = monster_data.Rank;
		data.ModelData = monster_data.ModelData;
		data.Skill = monster_data.Skill;
		data.HuntNum = monster_data.HuntNum;
		data.RankLine = monster_data.RankLine;
		data.Description = monster_data.Description;
		data.Habitat = monster_data.Habitat;
		// The name-side mark follows the same priority as the list icon, with GrandBoss winning
		// over Boss.
		data.Mark = PictorialBookMonsterPage.NameSideMark.None;
		if( monster_data.IsDeka ) {
			data.Mark = PictorialBookMonsterPage.NameSideMark.Boss;
		}
		if( monster_data.IsBoss ) {
			data.Mark = PictorialBookMonsterPage.NameSideMark.Boss;
		}
		if( monster_data.IsGrandBoss ) {
			data.Mark = PictorialBookMonsterPage.NameSideMark.GrandBoss;
		}
		
		return data;
	}
	
	/// <summary>
	/// モンスター詳細ページを変更する.
	/// </summary>
	private void ChangeMonsterPage( int _change_page, PictorialBookMonsterData _data = null )
	{
		// 消す途中のアクション.
		Action slide_bye_action = delegate () {
			
			// いなければデータ作成.
			if( _data == null ) {
				// Data is built inside the callback only when the caller passed none; Next and
				// Prev always pass the data they already checked.
				_data = CreateMonsterData( _change_page );
			}
			
			// 新しいページの表示に切り替える表示データ.
			PictorialBookMonsterPage.PageDisplayData next = CreateMonsterPageData( _change_page, _data );
			
			// 次のモンスターに切り替え.
			m_monster_page.SetDisplayData( next );
			// The new page contents are set and shown while the old contents are being removed,
			// and the model is swapped in the same callback.
			m_monster_page.ShowDisplayData();
			
			// 消し終えたら表示.
			Action show_end_action = delegate () {
				// After the new model has entered, the zoom knob moves to the view's normal zoom
				// so the slider matches the camera.
				m_monster_slider.MoveToKnob( m_3d_view.ZoomNormal );
			};
			// Uses m_monster_page_index, not _change_page; both callers set the field to the new
			// index before calling.
			GDSPictorialBookConfig.CameraInfo camera_info = GetCameraInfo( m_monster_page_index, _data );
			PictorialBook3DView.EntryParam entry_param = new PictorialBook3DView.EntryParam();
			entry_param.CharaName = next.ModelData;
			entry_param.IsLargeShadow = _data.IsGrandBoss;
			entry_param.CenterOffset = ( camera_info != null )? camera_info.CenterOffset: Vector3.zero;
			entry_param.ZoomNear = ( camera_info != null )? camera_info.ZoomNear: 0.0f;
			entry_param.ZoomFar = ( camera_info != null )? camera_info.ZoomFar: 0.0f;
			entry_param.IsBigMonster = _data.IsDeka;
			entry_param.IsIdling = true;
			m_coroutiner.Start( m_3d_view.EntryModel( entry_param, show_end_action ) );
		};
		
		// ページ消し.
		m_monster_page.ByeDisplayData( slide_bye_action );
	}
	
	#region Picktion Methods
	/// <summary>
	/// ズームの状態を更新する.
	/// </summary>
	private bool SyncZoomValue( bool _slider_touch, PictorialBookSlider _slider, PictorialBook3DView _3d_view )
	{
		bool is_used = false;
		
		// スライダー.
		if( _slider_touch && 0 < InputTouch.GetTouchCount() ) {
			// While the slider is held, the knob follows the first touch, converted through the
			// detail page's UIRoot, and the zoom and reference height follow the knob.
			_slider.MoveToKnob( m_monster_page_ui_root, InputTouch.GetTouchPos(0) );
			_3d_view.MoveZoomNormal( _slider.NextValue );
			// The reference height is the inverse of the slider value, so 1.0 on the slider gives
			// height factor 0.0.
			_3d_view.MoveRefPointHeight( 1.0f - _slider.Value );
			is_used = true;
		}
		
		// ピンチ.
		float zoom_speed = m_menu.Param.CameraZoomSpeed;
		float zoom_speed_max = Mathf.Abs( m_menu.Param.CameraZoomSppedMax );
		// 速度制限.
		float pinch = Mathf.Clamp( -InputTouch.GetPinchInOut() * 0.01f * zoom_speed, -zoom_speed_max, zoom_speed_max );
		// A pinch of exactly zero changes nothing and leaves is_used as set by the slider branch.
		if( pinch != 0.0f ) {
			float new_value = _slider.Value + pinch;
			_slider.MoveToKnob( new_value );
			_3d_view.MoveZoomNormal( _slider.NextValue );
			_3d_view.MoveRefPointHeight( 1.0f - _slider.Value );
			is_used = true;
		}
		return is_used;
	}

	
	/// <summary>
	/// カメラの動作を更新する.
	/// </summary>
	private void UpdateCameraState( Vector2 _delta_pos, PictorialBook3DView _3d_view, PictorialBookSlider _slider, ref CameraControlMode _camera_mode )
	{
		if( !m_monster_back_top_is_press ) {
			// Releasing the back area unlocks the axis, so the next drag may choose either
			// rotation or height.
			_camera_mode = CameraControlMode.None;
			return;
		}
		
		// 斜めによってカメラがうねうねするのを防ぐ.
		float deg = Mathf.Abs( Mathf.Atan2( _delta_pos.y, _delta_pos.x ) * Mathf.Rad2Deg );
		bool is_vert = ( 45.0f <= deg && deg < 135.0f );
		
		// 速度制限.
		float rot_speed = m_menu.Param.CameraRotSpeed;
		float rot_speed_max = Mathf.Abs( m_menu.Param.CameraRotSpeedMax );
		// Horizontal delta becomes a clamped yaw step: delta x of 4 at speed 1 gives 40, which the
		// max limit then caps.
		float rot = Mathf.Clamp( _delta_pos.x * 10.0f * rot_speed, -rot_speed_max, rot_speed_max );
		if( rot != 0.0f && !is_vert ) {
			// A rotation happens only while the mode is free or already rotating, and it then
			// locks the mode to rotation.
			if( _camera_mode == CameraControlMode.None
			 || _camera_mode == CameraControlMode.LeftRightRotation ) {
				_3d_view.MoveCameraRotation( 1, _3d_view.CameraRotation.y + rot );
				_camera_mode = CameraControlMode.LeftRightRotation;
			}
		}
		
		// 速度制限.
		float move_speed = m_menu.Param.CameraMoveSpeed;
		float move_speed_max = Mathf.Abs( m_menu.Param.CameraMoveSpeedMax );
		// Vertical delta is scaled by 0.01 and clamped before it changes the normalized reference
		// height.
		float move = Mathf.Clamp( _delta_pos.y * 0.01f * move_speed, -move_speed_max, move_speed_max );
		if( move != 0.0f && is_vert ) {
			if( _camera_mode == CameraControlMode.None
			 || _camera_mode == CameraControlMode.UpDownMoving ) {
				Vector3 pos = _3d_view.RefPosition;
				// Subtracts from the normalized height and converts back to world height: 0.5 with
				// a move of 0.1 becomes 0.4 before conversion.
				float next_height = _3d_view.ChangeRefPointHeightNormalToHeight( _3d_view.RefPositionHeightNormal - move );
				pos = new Vector3( pos.x, next_height, pos.z );
				// Reapplies the slider-based height target before moving the reference position,
				// so the zoom-linked height and the dragged position are both updated this frame.
				_3d_view.MoveRefPointHeight( 1.0f - _slider.NextValue );
				_3d_view.MoveRefPosition( pos );
				_camera_mode = CameraControlMode.UpDownMoving;
			}
		}
	}
	#endregion
	
	/// <summary>
	/// 一覧のモンスター属性を変更.
	/// </summary>
	private void SetMonsterListType( GDSCharaConfig.MONSTER_TYPE _type, string _name )
	{
		// 登録.
		m_filter_type = _type;
		// The filter window's check mark is updated to the chosen type.
		m_monster_filter.Check( m_filter_type );
		
		// モンスターリストを変更.
		m_monster_id_list = m_monster_id_list_list[(int)m_filter_type];
		
		// リストを書き換え.
		m_monster_list.ItemMax = m_monster_id_list.Length;
		// ItemMax is set before ResetList so the rebuilt list uses the new filtered count.
		m_monster_list.ResetList();
		
		// フィルターボタンの表記を変更.
		m_monster_list.SetFilterButtonText( _name );
	}

	/// <summary>
	/// カメラの設定を取得する.
	/// </summary>
	private GDSPictorialBookConfig.CameraInfo GetCameraInfo( int _list_index, PictorialBookMonsterData _data )
	{
		// A per-ID camera setting comes first; without one, a category default is chosen in the
		// order grand boss, big monster, boss, and then the ordinary category.
		GDSPictorialBookConfig.CameraInfo camera_info = GameDataManager.BookConfig.GetCameraInfo( (int)m_monster_id_list[_list_index] );
		if( camera_info != null ) {
			return camera_info;
		}
		
		if( _data.IsGrandBoss ) {
			return GameDataManager.BookConfig.GetCameraInfo( GDSPictorialBookConfig.DefaultCameraCategory.GrandBoss );
		}
		if( _data.IsDeka ) {
			return GameDataManager.BookConfig.GetCameraInfo( GDSPictorialBookConfig.DefaultCameraCategory.Deka );
		}
		if( _data.IsBoss ) {
			return GameDataManager.BookConfig.GetCameraInfo( GDSPictorialBookConfig.DefaultCameraCategory.Boss );
		}
		return GameDataManager.BookConfig.GetCameraInfo( GDSPictorialBookConfig.DefaultCameraCategory.Zako );
	}
	
	private void Update3DViewAnime( PictorialBook3DView _3d_view )
	{
		// ダブルタップで反応.
		if( 2 <= InputTouch.GetTapCount( 0 ) && IsTouchArea( IDLING_TOUCH_AREA_LEFT_TOP, IDLING_TOUCH_AREA_RIGHT_BOTTOM, InputTouch.GetTouchPos( 0 ), m_monster_page_ui_root ) ) {
			_3d_view.PlayIdlingMotion();
		}
	}
	
	/// <summary>
	/// 指定した矩形領域内から調べる.
	/// </summary>
	private bool IsTouchArea( Vector2 _left_top, Vector2 _right_bottom, Vector2 _screen_pos, UIRoot _ui_root )
	{
		Vector2 pos = NGUIUtilPos.ScreenPosToNGUIPos( _ui_root, _screen_pos );
		// Left and top edges count as inside, right and bottom do not: x must be in [51, 555) and
		// y in (-616, 247] for the idle rectangle.
		if( pos.x >= _left_top.x && pos.x < _right_bottom.x &&
		    pos.y <= _left_top.y && pos.y > _right_bottom.y ) {
			return true;
		}
			    
		return false;
	}
}
