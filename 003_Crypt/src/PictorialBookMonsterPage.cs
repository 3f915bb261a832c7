/*
 * Drives one monster page of a picture-book screen. Initialize must run first: it caches the
 * page's top area, three bottom panels with their lamps and the page buttons, and builds tween
 * pair lists from tag text found in each tweener's callWhenFinished. SetDisplayData then copies
 * one PageDisplayData record into the labels and sprites that SetupDisplayObject cached. The whole
 * page enters and leaves through the ShowSlideFrom and ByeSlideTo methods. The bottom panels
 * rotate among three slots through ShowBottomData and ShowSlideBottomData, and
 * m_hold_bottom_data_index records the current slot. Every transition runs as a coroutine in
 * m_coroutiner, which advances only from Update.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// 図鑑モンスターページ.
/// </summary>
public class PictorialBookMonsterPage : MonoBehaviour
{
	#region define

	/// <summary>
	/// Per-channel target of the button brighten tween set in Initialize; a value above 1 pushes
	/// the tint past plain white.
	/// </summary>
	private const float	BRIGHT_COLOR_MAX		= 1.25f;

	/// <summary>
	/// ボトムデータの数.
	/// </summary>
	public const int	BOTTOM_DATA_MAX			= 3;
	/// <summary>
	/// ランクラインの数.
	/// </summary>
	public const int	RANK_LINE_NUM			= 4;
	/// <summary>
	/// スキルの数.
	/// </summary>
	public const int	SKILL_NUM				= 3;

	/// <summary>
	/// Matched as substrings of each UITweener's callWhenFinished text in Initialize to pick the
	/// whole-page slide tweens; the next four tags pick the bottom-panel and display-data tweens
	/// the same way.
	/// </summary>
	private const string	TWEENTAG_SLIDE_FROM_RIGHT		= "TAG_PAGE_SLIDE_RIGHT";
	private const string	TWEENTAG_SLIDE_FROM_LEFT		= "TAG_PAGE_SLIDE_LEFT";
	private const string	TWEENTAG_BACK_DATA				= "TAG_BACK";
	private const string	TWEENTAG_SLIDE_FROM_RIGHT_DATA	= "TAG_SLIDE_IN_FROM_RIGHT";
	private const string	TWEENTAG_SLIDE_FROM_LEFT_DATA	= "TAG_SLIDE_IN_FROM_LEFT";
	private const string	TWEENTAG_DISPLAY_DATA			= "TAG_DISPLAY_DATA";

	/// <summary>
	/// Pads the monster number to six digits, e.g. 42 becomes 000042.
	/// </summary>
	private const string	NUMBER_FORMAT					= "000000";

	/// <summary>
	/// Child names searched under ButtonsRoot for both the widgets to tint and the MenuCommonButton
	/// to lock.
	/// </summary>
	private const string	BUTTON_PREV_PAGE				= "PrevPageButton";
	private const string	BUTTON_NEXT_PAGE				= "NextPageButton";

	/// <summary>
	/// Child names searched under TopDataRoot by SetupDisplayObject.
	/// </summary>
	private const string	TOPDATA_MONSTER_NUMBER			= "MonsterNumber";
	private const string	TOPDATA_MONSTER_NAME			= "MonsterName";
	private const string	TOPDATA_BOSS_MARK				= "BossMark";
	private const string	TOPDATA_GRABOSS_MARK			= "GrandBossMark";
	private const string	TOPDATA_FAMILY_NULL				= "FamilyNull";
	private const string	TOPDATA_FAMILY					= "Family";
	private const string	TOPDATA_MEDAL					= "Medal";

	/// <summary>
	/// Child names searched inside the bottom panels by SetupDisplayObject.
	/// </summary>
	private const string	BOTTOM_DATA_SKILL				= "Skill";
	private const string	BOTTOM_DATA_CONQUEST_NUMBER		= "ConquestNumber";
	private const string	BOTTOM_DATA_CONQUEST_TEXT		= "ConquestText";
	private const string	BOTTOM_DATA_MEDAL				= "Medal";
	private const string	BOTTOM_DATA_DESCRIPTION			= "MonsterDescription";
	private const string	BOTTOM_DATA_HABITAT				= "HabitatPlace";

	/// <summary>
	/// Set once by the static constructor; NUMBER_PREFIX goes before the padded number and
	/// RANK_LINE_SUFFIX after each rank-line count.
	/// </summary>
	private static readonly string NUMBER_PREFIX;
	private static readonly string RANK_LINE_SUFFIX;

	#endregion

	#region readonly data

	#endregion

	#region field

	// 初期化のみのメンバ...
	private Coroutiner m_coroutiner = new Coroutiner();

	// 一度描画
	private bool							m_is_show;

	// パーツオブジェュ
	private GameObject						m_back_ground;
	private GameObject						m_buttons;
	private GameObject						m_bottom_back;
	private GameObject						m_top_data;			// トップデータ（モンスター名、進化形態、体力、クエスト数）
	private GameObject						m_bottom_data;		// ボトムデータ（獲得状況、スキル、解説）
	/// <summary>
	/// First three children of BottomDataRoot sorted by name; SetupDisplayObject reads skills from
	/// slot 0, hunt count, rank lines and medals from slot 1, and description and habitat from slot
	/// 2.
	/// </summary>
	private GameObject[]					m_bottom_datas;
	private GameObject						m_bottom_lamp;
	/// <summary>
	/// Lamps sorted the same way, so lamp i belongs to panel i.
	/// </summary>
	private GameObject[]					m_bottom_lamps;

	private GameObject						m_slider_root;
	/// <summary>
	/// Slot of the bottom panel last shown or requested; every setter keeps it within 0 to
	/// BOTTOM_DATA_MAX - 1.
	/// </summary>
	private int								m_hold_bottom_data_index	= 0;

	// DisplayObject
	private PageDisplayData					m_display_data;
	/// <summary>
	/// Family prefabs indexed by PageDisplayData.Family; SetDisplayData instantiates one copy per
	/// call.
	/// </summary>
	private GameObject[]					m_family = null;
	private TweenColor						m_button_bright = null;
	/// <summary>
	/// One pair array per bottom slot; the right and left arrays differ only in the tweener of
	/// their third pair.
	/// </summary>
	private	MenuTransitioner.Pair[][]		m_data_right_list = null;
	private MenuTransitioner.Pair[][]		m_data_left_list = null;
	/// <summary>
	/// Whole-page pairs that move every page part together.
	/// </summary>
	private MenuTransitioner.Pair[]			m_right_transition	= null;
	private MenuTransitioner.Pair[]			m_left_transition	= null;
	/// <summary>
	/// Pairs covering every data widget, used by ShowDisplayData and ByeDisplayData.
	/// </summary>
	private MenuTransitioner.Pair[]			m_display_transition= null;

	private PageDisplayObject				m_display_object	= null;
	/// <summary>
	/// Every widget named as a page button, tinted by ChangePageButtonEnable.
	/// </summary>
	private UIWidget[]						m_prev_page_button_ui;
	private UIWidget[]						m_next_page_button_ui;

	private MenuCommonButton				m_prev_page;
	private MenuCommonButton				m_next_page;

	#endregion

	#region accessor

	/// <summary>
	/// Gets a value indicating whether this instance is show.
	/// </summary>
	/// <value><c>true</c> if this instance is show; otherwise, <c>false</c>.</value>
	public bool IsShow
	{
		get{ return m_is_show; }
	}

	#endregion

	#region static, const

	/// <summary>
	/// 初期化した時のパラメータ.
	/// </summary>
	public class InitialParam
	{
		/// <summary>
		/// モンスターの「地上/空/水中」.
		/// </summary>
		public GameObject[]	MonsterFamily;
		/// <summary>
		/// 後方リストのトランジション.
		/// </summary>
		public GameObject	TweenList;
		/// <summary>
		/// トップデータのルート.
		/// </summary>
		public GameObject	TopDataRoot;
		/// <summary>
		/// ボトムデータのルート.
		/// </summary>
		public GameObject	BottomDataRoot;
		/// <summary>
		/// 後ろの背景.
		/// </summary>
		public GameObject	SlideBack;
		/// <summary>
		/// ボタンが明るくなる効果.
		/// </summary>
		public TweenColor	ButtonBright;
		/// <summary>
		/// ボトムデータのランプ.
		/// </summary>
		public GameObject	BottomDataLamp;

		/// <summary>
		/// Root moved along with the rest of the page by the whole-page slide pairs.
		/// </summary>
		public GameObject	SliderRoot;

		/// <summary>
		/// Bottom background moved by the whole-page slide pairs.
		/// </summary>
		public GameObject	DataBackGround;

		/// <summary>
		/// Parent searched for the page buttons and moved by the whole-page slide pairs.
		/// </summary>
		public GameObject	ButtonsRoot;

		/// <summary>
		/// Holder whose UITweener components are searched for the bottom-panel and display-data
		/// tags.
		/// </summary>
		public GameObject	DataTweenList;
	}

	/// <summary>
	/// Chooses which name-side sprite SetDisplayData shows: Boss shows only BossMark, GrandBoss
	/// only GrandBossMark, None shows neither.
	/// </summary>
	public enum NameSideMark
	{
		None,
		Boss,
		GrandBoss
	}

	/// <summary>
	/// モンスターデータ.
	/// </summary>
	public class PageDisplayData
	{
		/// <summary>
		/// NO.
		/// </summary>
		public int No;
		/// <summary>
		/// 名前.
		/// </summary>
		public string Name;
		/// <summary>
		/// ファミリー.
		/// Ground = 0,
		///	Sky = 1,
		///	Water = 2.
		/// </summary>
		public int Family;
		/// <summary>
		/// メダルランク.
		/// </summary>
		public int MedalRank;

		/// <summary>
		/// モデル名（未使用）.
		/// </summary>
		public string ModelData;

		/// <summary>
		/// スキル.
		/// </summary>
		public string[] Skill;
		/// <summary>
		/// 獲得数.
		/// </summary>
		public uint HuntNum;
		/// <summary>
		/// 獲得数の数値部分.
		/// </summary>
		public int[] RankLine;

		/// <summary>
		/// 解説.
		/// </summary>
		public string	Description;

		/// <summary>
		/// 生息地.
		/// </summary>
		public string	Habitat;

		/// <summary>
		/// 名前のBY（ボス/グランドボス）.
		/// </summary>
		public NameSideMark Mark = NameSideMark.None;
	}

	/// <summary>
	/// ディスプレィオブジェクト.
	/// </summary>
	private class PageDisplayObject
	{
		/// <summary>
		/// Filled once by SetupDisplayObject; any widget may stay null when its child is not found,
		/// and SetDisplayData skips null ones.
		/// </summary>
		public UILabel			No;
		public UILabel			Name;
		public Transform		Family;
		public UISprite[]		MedalTop;
		public UISprite[]		MedalBottom;
		public UILabel[]		Skill;
		public UILabel			HuntNum;
		public UILabel[]		RankLine;
		public UILabel			Description;
		public UILabel			Habitat;
		/// <summary>
		/// ボスマーク.
		/// </summary>
		public UISprite			BossMark;
		/// <summary>
		/// グランドボスマーク.
		/// </summary>
		public UISprite			GrandBossMark;
	}

	/// <summary>
	/// Runs once before the class is first used, so both system texts are looked up a single time
	/// and shared by every page.
	/// </summary>
	static PictorialBookMonsterPage()
	{
		NUMBER_PREFIX		= GameDataManager.SystemText.SearchTextString( "pictorial_book_monster_no" );
		RANK_LINE_SUFFIX	= GameDataManager.SystemText.SearchTextString( "pictorial_book_monster_hunt_num" );
	}
	#endregion

	#region action

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="_param">Parameter.</param>
	public void Initialize( InitialParam _param )
	{
		// These fields must be set first because SetupDisplayObject and the pair lists below read
		// them.
		m_top_data				= _param.TopDataRoot;
		m_bottom_data			= _param.BottomDataRoot;
		m_family				= _param.MonsterFamily;
		m_back_ground			= _param.SlideBack;

		m_bottom_lamp			= _param.BottomDataLamp;

		m_slider_root			= _param.SliderRoot;
		m_bottom_back			= _param.DataBackGround;
		m_buttons				= _param.ButtonsRoot;

		// オブジェクトの取得
		m_bottom_datas			= m_bottom_data.transform.Cast<Transform>().Select( _t => _t.gameObject ).OrderBy( _t => _t.name ).Take( BOTTOM_DATA_MAX ).ToArray();
		// Sorted by name so the child names decide the slot order; each root needs at least three
		// children, since later code indexes slots 0 to 2 directly.
		m_bottom_lamps			= m_bottom_lamp.transform.Cast<Transform>().Select( _t => _t.gameObject ).OrderBy( _t => _t.name ).Take( BOTTOM_DATA_MAX ).ToArray();
		// ディスプレイオブジェクトのセットアップ
		m_display_object		= SetupDisplayObject(new PageDisplayObject());

		// The page is active only while the button lookups run and is deactivated right after.
		gameObject.SetActive( true );
		m_next_page_button_ui				= ComponentGetter.GetComponentsInChildrenAtName<UIWidget>(m_buttons, BUTTON_NEXT_PAGE);
		m_prev_page_button_ui				= ComponentGetter.GetComponentsInChildrenAtName<UIWidget>(m_buttons, BUTTON_PREV_PAGE);

		m_next_page = ComponentGetter.GetComponentInChildrenAtName<MenuCommonButton>(m_buttons, BUTTON_NEXT_PAGE);
		m_prev_page = ComponentGetter.GetComponentInChildrenAtName<MenuCommonButton>(m_buttons, BUTTON_PREV_PAGE);
		gameObject.SetActive( false );


		// トランジションの探索
		// トランジションの登録
		UITweener tw_right = null;
		UITweener tw_left = null;
		// A later matching tweener overwrites an earlier one, and a tag with no match leaves its
		// tweener null in every pair built from it.
		UITweener[] slide_tween_list	= _param.TweenList.GetComponents<UITweener>();
		if( slide_tween_list != null )
		{
			foreach( UITweener _tween in slide_tween_list )
			{
				// Because of the else-if chain, a tweener whose text holds both tags counts only
				// as the right slide.
				if( _tween.callWhenFinished.Contains( TWEENTAG_SLIDE_FROM_RIGHT ) == true )
				{
					tw_right	= _tween;
				}
				else if( _tween.callWhenFinished.Contains( TWEENTAG_SLIDE_FROM_LEFT ) == true )
				{
					tw_left		= _tween;
				}
			}
		}
		// The same seven page parts are paired with the right tweener here and the left tweener
		// below, so the page moves as one block.
		m_right_transition	= new MenuTransitioner.Pair[]
		{
			new MenuTransitioner.Pair( tw_right, m_back_ground, false ),
			new MenuTransitioner.Pair( tw_right, m_bottom_data, false ),
			new MenuTransitioner.Pair( tw_right, m_buttons, false ),
			new MenuTransitioner.Pair( tw_right, m_bottom_back, false ),
			new MenuTransitioner.Pair( tw_right, m_bottom_lamp, false ),
			new MenuTransitioner.Pair( tw_right, m_slider_root, false ),
			new MenuTransitioner.Pair( tw_right, m_top_data, false ),
		};
		m_left_transition	= new MenuTransitioner.Pair[]
		{
			new MenuTransitioner.Pair( tw_left, m_back_ground, false ),
			new MenuTransitioner.Pair( tw_left, m_bottom_data, false ),
			new MenuTransitioner.Pair( tw_left, m_buttons, false ),
			new MenuTransitioner.Pair( tw_left, m_bottom_back, false ),
			new MenuTransitioner.Pair( tw_left, m_bottom_lamp, false ),
			new MenuTransitioner.Pair( tw_left, m_slider_root, false ),
			new MenuTransitioner.Pair( tw_left, m_top_data, false ),
		};

		// データトランジションの探索
		UITweener tw_data_back = null;
		UITweener tw_data_right = null;
		UITweener tw_data_left = null;
		UITweener tw_data_display = null;
		// Same tag scan as above over DataTweenList, with four tags checked in order.
		UITweener[] data_tween_list	= _param.DataTweenList.GetComponents<UITweener>();
		if( data_tween_list != null )
		{
			foreach( UITweener _tween in data_tween_list )
			{
				if( _tween.callWhenFinished.Contains( TWEENTAG_BACK_DATA ) == true )
				{
					tw_data_back	= _tween;
				}
				else if( _tween.callWhenFinished.Contains( TWEENTAG_SLIDE_FROM_RIGHT_DATA ) == true )
				{
					tw_data_right	= _tween;
				}
				else if( _tween.callWhenFinished.Contains( TWEENTAG_SLIDE_FROM_LEFT_DATA ) == true )
				{
					tw_data_left		= _tween;
				}
				else if( _tween.callWhenFinished.Contains( TWEENTAG_DISPLAY_DATA ) == true )
				{
					tw_data_display		= _tween;
				}

			}
		}

		m_data_right_list	= new MenuTransitioner.Pair[BOTTOM_DATA_MAX][];
		m_data_left_list	= new MenuTransitioner.Pair[BOTTOM_DATA_MAX][];
		// For slot i, the back tweener drives both lamp i and panel i, and the directional tweener
		// drives panel i as well.
		for( int i = 0; i < BOTTOM_DATA_MAX; i++ )
		{
			m_data_right_list[i]	= new MenuTransitioner.Pair[]
			{
				new MenuTransitioner.Pair( tw_data_back, m_bottom_lamps[i], false ),
				new MenuTransitioner.Pair( tw_data_back, m_bottom_datas[i], false ),
				new MenuTransitioner.Pair( tw_data_right, m_bottom_datas[i], false ),
			};
			m_data_left_list[i]	= new MenuTransitioner.Pair[]
			{
				new MenuTransitioner.Pair( tw_data_back, m_bottom_lamps[i], false ),
				new MenuTransitioner.Pair( tw_data_back, m_bottom_datas[i], false ),
				new MenuTransitioner.Pair( tw_data_left, m_bottom_datas[i], false ),
			};
		}

		// These eight widgets are read without null checks here, so their children must exist for
		// Initialize to finish.
		var list = new List<MenuTransitioner.Pair>();
		list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.No.gameObject, false) );
		list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.Name.gameObject, false) );
		list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.Family.gameObject, false) );
		list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.HuntNum.gameObject, false) );
		list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.Description.gameObject, false) );
		list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.Habitat.gameObject, false) );
		list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.BossMark.gameObject, false) );
		list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.GrandBossMark.gameObject, false) );

		// Rank widgets are added only when all three arrays exist, and each array needs
		// RANK_LINE_NUM entries because indexes 0 to 3 are read.
		if( m_display_object.MedalTop != null && m_display_object.MedalBottom != null && m_display_object.RankLine != null  )
		{
			for( int i = 0; i < RANK_LINE_NUM; i++ )
			{
				list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.MedalTop[i].gameObject, false ) );
				list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.MedalBottom[i].gameObject, false ) );
				list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.RankLine[i].gameObject, false ) );
			}
		}
		// The skill array needs SKILL_NUM entries for this loop.
		if( m_display_object.Skill != null )
		{
			for( int i = 0; i < SKILL_NUM; i++ )
			{
				list.Add( new MenuTransitioner.Pair( tw_data_display, m_display_object.Skill[i].gameObject, false ) );
			}
		}
		m_display_transition = list.ToArray();

		// Brighten tween runs from white to 1.25 on each channel; the three-argument Color
		// constructor keeps alpha at 1.
		TweenColor tc = _param.ButtonBright;
		if( tc != null )
		{
			tc.from = Color.white;
			tc.to = new Color( BRIGHT_COLOR_MAX, BRIGHT_COLOR_MAX, BRIGHT_COLOR_MAX );
		}

		// 描画終わり
		gameObject.SetActive( false );
		// The page starts hidden, and IsShow stays false until a ShowSlideFrom call.
		m_is_show			= false;
	}

	/// <summary>
	/// ページボタンの有効-無効.
	/// </summary>
	/// <param name="_is_enable">If set to <c>true</c> enable.</param>
	public void ChangePageButtonEnable( bool _is_enable )
	{
		// true unlocks both buttons and tints their widgets white; false locks them and tints
		// gray.
		m_prev_page.IsLock = !_is_enable;
		m_next_page.IsLock = !_is_enable;
		for ( int i = 0; i < m_prev_page_button_ui.Length; ++i ) {
			m_prev_page_button_ui[i].color = (_is_enable) ? Color.white : Color.gray;
		}
		for ( int i = 0; i < m_next_page_button_ui.Length; ++i ) {
			m_next_page_button_ui[i].color = (_is_enable) ? Color.white : Color.gray;
		}
	}


	/// <summary>
	/// 表示データの設定.
	/// </summary>
	/// <param name="_data">Data.</param>
	public void SetDisplayData( PageDisplayData _data )
	{
		// どうにもならない時
		if( _data == null )
		{
			// A null record leaves both the widgets and the held data unchanged.
			return;
		}
		
		// データの保持
		m_display_data		= _data;

		// 共通データ
		if( m_display_object.No != null )
		{
			// E.g. No 42 gives NUMBER_PREFIX followed by 000042.
			m_display_object.No.text = NUMBER_PREFIX + _data.No.ToString( NUMBER_FORMAT );
		}
		if( m_display_object.Name != null )
		{
			m_display_object.Name.text	 	 = _data.Name;
		}

		// BY（バイ：ボス表記）
		var bossMark = m_display_object.BossMark;
		if(bossMark != null ) {
			// Full alpha is restored before visibility is decided from Mark, so a shown mark is
			// never left partly faded.
			bossMark.alpha = 1;
			bossMark.gameObject.SetActive( _data.Mark == NameSideMark.Boss );
		}
		var grandBossMark = m_display_object.GrandBossMark;
		if (grandBossMark != null) {
			grandBossMark.alpha = 1;
			grandBossMark.gameObject.SetActive( _data.Mark == NameSideMark.GrandBoss );
		}

		// ファミリー
		if( m_display_object.Family != null )
		{
			// Clears the old family icon; Unity's Destroy takes effect at the end of the frame, so
			// the old child still exists while the new one is added.
			foreach( Transform _t in m_display_object.Family )
			{
				Destroy(_t.gameObject);
			}

			// A Family value at or past the prefab count leaves the holder empty; e.g. 3 with
			// three prefabs shows no icon.
			if( _data.Family < m_family.Length )
			{
				GameObject family = Instantiate( m_family[_data.Family] ) as GameObject;
				// The copy is placed under the holder with zero offset and rotation and renamed,
				// then sized pixel-perfect when it carries a UIWidget.
				family.transform.parent 			= m_display_object.Family;
				family.transform.localPosition		= Vector3.zero;
				family.transform.localEulerAngles	= Vector3.zero;
				family.name							= TOPDATA_FAMILY;

				UIWidget family_widget = family.GetComponent<UIWidget>();
				if( family_widget != null )
				{
					family_widget.MakePixelPerfect();
				}
			}
		}


		if( m_display_object.MedalTop != null )
		{
			int i = 0;
			foreach( UISprite _medal in m_display_object.MedalTop )
			{
				// Medal i shows when i+1 <= MedalRank: rank 2 shows medals 0 and 1 of four, and
				// rank 0 or below shows none.
				_medal.gameObject.SetActive( i+1 <= _data.MedalRank );
				i++;
			}
		}

		// スキル.
		if( m_display_object.Skill != null )
		{
			int i = 0;
			foreach( UILabel _skill in m_display_object.Skill )
			{
				// Skills are taken by label position, so _data.Skill needs at least as many
				// entries as there are skill labels.
				_skill.text			= _data.Skill[i];
				i++;
			}
		}
		
		if( m_display_object.HuntNum != null )
		{
			m_display_object.HuntNum.text		= _data.HuntNum.ToString();
		}

		// ランクライン
		if( m_display_object.RankLine != null )
		{
			int i = 0;
			foreach( UILabel _rank in m_display_object.RankLine )
			{
				// Each rank line shows its count followed by RANK_LINE_SUFFIX; _data.RankLine must
				// cover every label.
				_rank.text		= _data.RankLine[i] + RANK_LINE_SUFFIX;
				i++;
			}
		}

		// メダル.
		if( m_display_object.MedalBottom != null )
		{
			int j = 0;
			foreach( UISprite _medal in m_display_object.MedalBottom )
			{
				// Same rank rule as the top medals, applied to the copies in bottom slot 1.
				_medal.gameObject.SetActive( j+1 <= _data.MedalRank );
				j++;
			}
		}

		// 解説.
		if( m_display_object.Description != null )
		{
			m_display_object.Description.text	= _data.Description;
		}

		// 生息地.
		if( m_display_object.Habitat != null )
		{
			m_display_object.Habitat.text	= _data.Habitat;
		}
	}
	
	/// <summary>
	/// ページ内ボトムデータの表示位置を得る.
	/// </summary>
	/// <param name="_index">Index.</param>
	public void SetBottomDataIndex( int _index )
	{
		// Out-of-range indexes are ignored; a valid one is only recorded and shows nothing until
		// the next ShowBottomData or slide.
		if( _index < 0 || BOTTOM_DATA_MAX <= _index )
		{
			return;
		}
		
		m_hold_bottom_data_index = _index;
	}
	
	/// <summary>
	/// ボトムデータを表示する.
	/// </summary>
	/// <param name="_index"> 表示したいボトムデータのインデックス.</param>
	public void ShowBottomData( int _index )
	{
		if( _index < 0 || BOTTOM_DATA_MAX <= _index )
		{
			return;
		}
		
		for ( int i = 0; i < BOTTOM_DATA_MAX; ++i )
		{
			// Walks the slots starting at _index so only that slot stays active; e.g. _index 1
			// visits 1, 2, 0 and activates only 1.
			m_bottom_datas[(_index + i) % BOTTOM_DATA_MAX].SetActive( (i == 0) );
			m_bottom_lamps[(_index + i) % BOTTOM_DATA_MAX].SetActive( (i == 0) );
		}

		// Prepares the chosen slot's right-list pairs with the flag true; no coroutine is started
		// here.
		MenuTransitioner.SetupTransition( m_data_right_list[_index], true );
		m_hold_bottom_data_index						= _index;
	}
	/// <summary>
	/// Reshows the held slot; the page slide-ins call this so the page opens on the last panel.
	/// </summary>
	public void ShowBottomData()
	{
		ShowBottomData( m_hold_bottom_data_index );
	}
	
	/// <summary>
	/// ボトムデータをスライドして表示する.
	/// </summary>
	/// <param name="_index"> 表示したいボトムデータのインデックス.</param>
	public void ShowSlideBottomData( int _index )
	{
		if( _index < 0 || BOTTOM_DATA_MAX <= _index || m_hold_bottom_data_index < 0 )
		{
			return;
		}

		// prev_index is the slot before the held one, wrapping around: held 0 gives 2.
		int prev_index									= ( m_hold_bottom_data_index + BOTTOM_DATA_MAX - 1 ) % BOTTOM_DATA_MAX;
		int now_index									= m_hold_bottom_data_index;
		// The target panel is activated now so both panels are visible while they slide.
		m_bottom_datas[_index].SetActive( true );
		m_bottom_lamps[_index].SetActive( true );
		// A move back to prev_index plays the current panel on the right list and the target on
		// the left list; any other target swaps them. E.g. held 1: target 0 uses right then left,
		// target 2 uses left then right.
		var tr_now										= (_index != prev_index) ? m_data_left_list : m_data_right_list;
		var tr_next										= (_index != prev_index) ? m_data_right_list : m_data_left_list;
		MenuTransitioner.SetupTransition( tr_now[now_index], true );
		// The outgoing panel runs with the flag true and EndOfData hides it when it finishes;
		// now_index is captured, so a later change of the held slot does not change which panel is
		// hidden.
		m_coroutiner.Start( MenuTransitioner.StartTransition( tr_now[now_index], true, () => EndOfData( now_index ) ) );
		MenuTransitioner.SetupTransition( tr_next[_index], false );
		m_coroutiner.Start( MenuTransitioner.StartTransition( tr_next[_index], false, null ) );
		// The held slot changes at once, before either transition finishes.
		m_hold_bottom_data_index						= _index;
	}
	/// <summary>
	/// Forward moves to (held + 1) % 3 and preview moves back to (held + 2) % 3; e.g. held 2 goes
	/// to 0 forward and 1 back.
	/// </summary>
	public void ShowSlideBottomData( bool _is_preview = false )
	{
		int next_index									= m_hold_bottom_data_index;
		if (!_is_preview) {
			next_index = ( m_hold_bottom_data_index + 1 ) % BOTTOM_DATA_MAX;
		} else {
			next_index = ( m_hold_bottom_data_index + BOTTOM_DATA_MAX - 1 ) % BOTTOM_DATA_MAX;
		}
		ShowSlideBottomData( next_index );
	}

	/// <summary>
	/// The page is activated and flagged as shown before the coroutine starts, so Update can drive
	/// it; the bottom area is reset to the held slot.
	/// </summary>
	public void ShowSlideFromRight( Action _end_action = null )
	{
		gameObject.SetActive( true );
		m_is_show			= true;

		MenuTransitioner.SetupTransition( m_right_transition, false );
		ShowBottomData();
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_right_transition, false, _end_action ) );
	}
	/// <summary>
	/// Same entry steps as ShowSlideFromRight, with the left pair list driving the started
	/// coroutine.
	/// </summary>
	public void ShowSlideFromLeft( Action _end_action = null )
	{
		gameObject.SetActive( true );
		m_is_show			= true;
		MenuTransitioner.SetupTransition( m_right_transition, false );
		ShowBottomData();
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_left_transition, false, _end_action ) );
	}

	/// <summary>
	/// EndOfMenu is combined first, so when the slide ends the page hides and IsShow clears before
	/// the caller's action runs.
	/// </summary>
	public void ByeSlideToRight( Action _end_action = null )
	{
		Action end_action = EndOfMenu;
		if( _end_action != null )
		{
			end_action += _end_action;
		}
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_right_transition, true, end_action ) );
	}
	public void ByeSlideToLeft( Action _end_action = null)
	{
		Action end_action = EndOfMenu;
		if( _end_action != null )
		{
			end_action += _end_action;
		}
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_left_transition, true, end_action ) );
	}

	/// <summary>
	/// Fades the data widgets with the flag false; ByeDisplayData below uses true for closing.
	/// </summary>
	public void ShowDisplayData( Action _end_action = null )
	{
		MenuTransitioner.SetupTransition( m_display_transition, false );
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_display_transition, false, _end_action ) );
	}

	public void ByeDisplayData( Action _end_action = null )
	{
		// とじる
		MenuTransitioner.SetupTransition( m_display_transition, true );
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_display_transition, true, _end_action ) );
	}

	#endregion

	#region MonoBehaviour methods
	
	/// <summary>
	/// Transitions advance only here, so they progress only while this component is active and
	/// enabled; once EndOfMenu deactivates the page, Update stops running.
	/// </summary>
	void Update()
	{
		m_coroutiner.MoveNext();
	}

	#endregion

	#region private method

	/// <summary>
	/// ボトムデータ(内部).
	/// </summary>
	/// <param name="_index">Index.</param>
	private void EndOfData( int _index )
	{
		// Runs when the outgoing panel's slide finishes and hides that panel and its lamp.
		m_bottom_datas[_index].SetActive( false );
		m_bottom_lamps[_index].SetActive( false );
	}

	/// <summary>
	/// メニュー終了.
	/// </summary>
	private void EndOfMenu()
	{
		// Called at the end of both ByeSlideTo transitions.
		m_is_show			= false;
		gameObject.SetActive( false );
	}

	/// <summary>
	/// ディスプレィオブジェクトの設定.
	/// </summary>
	/// <returns>The display object.</returns>
	/// <param name="_new_display_object">New display object.</param>
	private PageDisplayObject SetupDisplayObject( PageDisplayObject _new_display_object )
	{
		// A null argument yields an empty object whose widgets are all null.
		if( _new_display_object == null )
		{
			return new PageDisplayObject();
		}

		// The page is activated for the lookups and deactivated again at the end.
		gameObject.SetActive( true );

		_new_display_object.No				= ComponentGetter.GetComponentAtName<UILabel>(   m_top_data,			        TOPDATA_MONSTER_NUMBER );
		_new_display_object.Name			= ComponentGetter.GetComponentAtName<UILabel>(   m_top_data,			        TOPDATA_MONSTER_NAME );
		_new_display_object.BossMark        = ComponentGetter.GetComponentAtName<UISprite>(  m_top_data,                    TOPDATA_BOSS_MARK);
		_new_display_object.GrandBossMark   = ComponentGetter.GetComponentAtName<UISprite>(  m_top_data,                    TOPDATA_GRABOSS_MARK);
		// Holder transform under which SetDisplayData places the family icon; null when the child
		// is absent.
		_new_display_object.Family			= m_top_data.transform.Find( TOPDATA_FAMILY_NULL );
		Transform medal						= m_top_data.transform.Find( TOPDATA_MEDAL );
		if( medal != null )
		{
			// SortedSprite
			_new_display_object.MedalTop	= ComponentGetter.GetComponentsSorted<UISprite>(   medal.gameObject, RANK_LINE_NUM, null );
		}

		Transform data = null;

		// 0
		data								= m_bottom_datas[0].transform;
		// Each bottom panel is activated for its lookups and then restored to its earlier
		// activeSelf state, so panel visibility is unchanged afterwards.
		bool is_curent_active = false;
		if( data != null )
		{
			is_curent_active				= data.gameObject.activeSelf;
			// SortedString
			data.gameObject.SetActive( true );
		    _new_display_object.Skill		= ComponentGetter.GetComponentsSortedInChildren<UILabel>( data.gameObject, SKILL_NUM, BOTTOM_DATA_SKILL );
			data.gameObject.SetActive( is_curent_active );
		}
		

		// 1
		data								= m_bottom_datas[1].transform;

		if( data != null )
		{
			bool is_active					= data.gameObject.activeSelf;
			data.gameObject.SetActive( true );

      		// Slot 1 holds the hunt count, the rank lines under ConquestText and the bottom medals
      		// under a Medal child.
      		_new_display_object.HuntNum		= ComponentGetter.GetComponentAtName<UILabel>(     	data.gameObject,					    BOTTOM_DATA_CONQUEST_NUMBER );
			Transform conquest_line			= data.Find( BOTTOM_DATA_CONQUEST_TEXT );
			if( conquest_line != null )
			{
				// Sorted
				_new_display_object.RankLine= ComponentGetter.GetComponentsSorted<UILabel>( conquest_line.gameObject, RANK_LINE_NUM, null );
			}

			Transform medal2				= data.Find( TOPDATA_MEDAL );
			if( medal2 != null )
			{
				// Sorted
				_new_display_object.MedalBottom = ComponentGetter.GetComponentsSorted<UISprite>( medal2.gameObject, RANK_LINE_NUM, null );
			}
			data.gameObject.SetActive( is_active );
		}

		// 2
		data								= m_bottom_datas[2].transform;

		if( data != null )
		{
			bool is_active					= data.gameObject.activeSelf;
			data.gameObject.SetActive( true );

			// Slot 2 holds the description and habitat labels.
			_new_display_object.Description	= ComponentGetter.GetComponentAtName<UILabel>( data.gameObject, BOTTOM_DATA_DESCRIPTION );
			_new_display_object.Habitat		= ComponentGetter.GetComponentAtName<UILabel>( data.gameObject, BOTTOM_DATA_HABITAT );

			data.gameObject.SetActive( is_active );
		}

		gameObject.SetActive( false );

		return _new_display_object;
	}

	#endregion

}
