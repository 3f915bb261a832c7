/*
 * Drives the scrolling monster list of the monster book. Row contents come from a caller-supplied
 * ItemCreator callback and the row count from ItemMax. A MenuCommonConveyor requests rows by index
 * through AddActionConveyor and removes them through DeleteActionConveyor. Each row is a clone of
 * a template whose placeholders are replaced or destroyed according to the filled ItemDisplayData.
 * The list slides in from the right or the left, each Show building the list before starting its
 * transition, and slides out with the matching Bye, which deactivates it at the end. Transitions
 * run on a Coroutiner advanced every Update.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// モンスター図鑑:モンスターリストUIパーツ監視クラス
/// </summary>
public class PictorialBookMonsterList : MonoBehaviour
{
	/// <summary>
	/// Selects which boss icon a row keeps; None removes both icons.
	/// </summary>
	public enum IconMark
	{
		None,
		Boss,
		GrandBoss,
	}

	/// <summary>
	/// Filled by the ItemCreator callback for one row. No becomes the displayed number, Family
	/// indexes the family prefabs, MedalRank sets how many medals appear, and IsUnknown keeps the
	/// face hidden and removes the view button.
	/// </summary>
	public class ItemDisplayData
	{
		public int No;
		public bool IsUnknown;
		public string Name;
		public int Family;
		public int MedalRank;
		public string FaceData;
		public IconMark Mark;
	}

	/// <summary>
	/// Returns false to skip creating a row for that index; a fresh data object is passed on each
	/// call.
	/// </summary>
	public delegate bool ItemCreator( int _index, ItemDisplayData _data );

	/// <summary>
	/// モンスターリストのリソースから生成するライブラリのリソース
	/// </summary>
	public class InitialParam
	{
		// フレームやトランジション
		public GameObject[]			MonsterFamily;
		public GameObject BackRoot;
		public GameObject BackGround;
		public GameObject TweenList;
		// 情報
		public MenuCommonConveyor	Conveyor;
		public GameObject			ListItem;
		public UIScrollBar			Scroll;
		// ドラッグ画面エリア
		public GameObject			SlideBack;
		public GameObject			DragRoot;
		public GameObject			ScrollRoot;
		public GameObject			FilterButton;
		public float				ScrollForeWidth;
		public float				ScrollForeHeight;
	}

	private const string TWEENTAG_BACK = "TAG_BACK";
	private const string TWEENTAG_SLIDE_FROM_RIGHT = "TAG_SLIDE_IN_FROM_RIGHT";
	private const string TWEENTAG_SLIDE_FROM_LEFT = "TAG_SLIDE_IN_FROM_LEFT";
	/// <summary>
	/// Zero-pads the book number to six digits; for example, 42 becomes "000042".
	/// </summary>
	private const string NUMBER_FORMAT	= "000000";

	private const string LISTITEM_ITEM = "Item";
	private const string LISTITEM_ITEM_MONSTER_NUMBER = "MonsterNumber";
	private const string LISTITEM_ITEM_MONSTER_NAME = "MonsterName";
	private const string LISTITEM_ITEM_BOSS_MARK = "BossMark";
	private const string LISTITEM_ITEM_GRABOSS_MARK = "GrandBossMark";
	private const string LISTITEM_ITEM_FAMILY_NULL = "FamilyNull";
	private const string LISTITEM_ITEM_FAMILY = "Family";
	private const string LISTITEM_ITEM_MEDAL = "Medal";
	private const string LISTITEM_ITEM_FACE_NULL = "FaceNull";
	private const string LISTITEM_ITEM_QUESTION = "FaceUnknown";
	private const string LISTITEM_ITEM_FACE = "Face";

	private const string LISTITEM_VIEWBUTTON = "ViewButton";
	
	private const string FILTER_BUTTON = "Button";
	private const string FILTER_BUTTON_LABEL = "NowFilterText";

	/// <summary>
	/// Prefix placed before every row number, read once by the static constructor.
	/// </summary>
	private static readonly string NUMBER_PREFIX;

	// メンバ変数
	bool        m_is_show;
	Coroutiner  m_coroutiner = new Coroutiner();
	MenuCommonConveyor	m_conveyor;
	GameObject	m_item;
	UIScrollBar	m_scroll;
	// 画面関係
	GameObject 	m_slide_back;
	GameObject 	m_back_root;
	GameObject 	m_back_ground;
	GameObject  m_drag_root;
	GameObject  m_scroll_root;
	GameObject  m_filter_button;
	GameObject[]	m_family;
	UILabel		m_filter_label;
	MenuTransitioner.Pair[]	m_right_transition;
	MenuTransitioner.Pair[]	m_left_transition;
	// アイテムの作成処理
	ItemCreator	m_CreateItem;
	/// <summary>
	/// Number of rows handed to the conveyor; set it through ItemMax before showing or resetting
	/// the list.
	/// </summary>
	int			m_item_max;
	/// <summary>
	/// Horizontal scale forced onto the scroll bar foreground in every LateUpdate; the height value
	/// is handed to the conveyor as the minimum bar length.
	/// </summary>
	float		m_scroll_fore_width;
	float		m_scroll_fore_height;

	static PictorialBookMonsterList()
	{
		NUMBER_PREFIX = GameDataManager.SystemText.SearchTextString("pictorial_book_monster_no");
	}

	/// <summary>
	/// メニュー表示状況チェック用プロパティ
	/// </summary>
	public bool IsShow{ get{ return m_is_show; } }

	/// <summary>
	/// アイテムの作成処理を受け取る変数
	/// </summary>
	public ItemCreator OnCreateItem { set { m_CreateItem=value; } }

	/// <summary>
	/// 表示アイテムの数
	/// </summary>
	public int  ItemMax { set { m_item_max=value; } }

	/// <summary>
	/// 初期化処理
	/// </summary>
	/// <param name="_param">UIパーツの初期化用パラメータ</param>
	public void Initialize( InitialParam _param ){
		m_family = _param.MonsterFamily;
		m_conveyor = _param.Conveyor;
		m_item = _param.ListItem;
		m_scroll = _param.Scroll;
		m_back_root = _param.BackRoot;
		m_back_ground = _param.BackGround;
		m_slide_back = _param.SlideBack;
		m_drag_root = _param.DragRoot;
		m_scroll_root = _param.ScrollRoot;
		m_filter_button = _param.FilterButton;
		m_scroll_fore_width =  _param.ScrollForeWidth;
		m_scroll_fore_height =  _param.ScrollForeHeight;
		
		// フィルタ名表示ラベル
		Transform trans = m_filter_button.transform.Find( FILTER_BUTTON );
		if( trans != null ){
			m_filter_label = ComponentGetter.GetComponentAtName<UILabel>( trans.gameObject, FILTER_BUTTON_LABEL );
		}

		// コンベア
		m_conveyor.CallbackFuncAddObject = AddActionConveyor;
		m_conveyor.CallbackFuncRemoveObject = DeleteActionConveyor;
		m_conveyor.ScrollBarMinLength = m_scroll_fore_height;
		m_conveyor.ForceUpdate();

		// 一時変数
		UITweener tween_back = null;
		UITweener tween_in_r = null;
		UITweener tween_in_l = null;

		// リストの内容をぶち込む
		UITweener[] list = _param.TweenList.GetComponents<UITweener>();
		if( list != null ){
			foreach( UITweener tween in list ){
				// Tags are matched by substring, unlike the filter's exact match; a later tweener
				// matching the same tag replaces an earlier one.
				if( tween.callWhenFinished.Contains( TWEENTAG_BACK ) ){
					tween_back = tween;
				}else if( tween.callWhenFinished.Contains( TWEENTAG_SLIDE_FROM_RIGHT ) ){
					tween_in_r = tween;
				}
				else if( tween.callWhenFinished.Contains( TWEENTAG_SLIDE_FROM_LEFT ) ){
					tween_in_l = tween;
				}
			}
		}

		// Only the right transition moves the background. The left one leaves it untouched, which
		// pairs with ByeSlide calls that keep the back root active.
		m_right_transition = new MenuTransitioner.Pair[]{
			new MenuTransitioner.Pair( tween_back, m_back_ground, false ),
			new MenuTransitioner.Pair( tween_in_r, m_drag_root, false ),
			new MenuTransitioner.Pair( tween_in_r, m_scroll_root, false ),
			new MenuTransitioner.Pair( tween_in_r, m_slide_back, false ),
			new MenuTransitioner.Pair( tween_in_r, m_filter_button, false ),
		};
		m_left_transition = new MenuTransitioner.Pair[]{
			new MenuTransitioner.Pair( tween_in_l, m_drag_root, false ),
			new MenuTransitioner.Pair( tween_in_l, m_scroll_root, false ),
			new MenuTransitioner.Pair( tween_in_l, m_slide_back, false ),
			new MenuTransitioner.Pair( tween_in_l, m_filter_button, false ),
		};

		// 最初は表示しない
		gameObject.SetActive( false );
		// The back root is a separate object, so it is hidden on its own here; EndOfMenu may later
		// leave it visible.
		m_back_root.SetActive( false );
		m_is_show = false;
	}

	/// <summary>
	/// スライド・パウン・リストの表示
	/// </summary>
	/// <param name="_reset_scroll">スクロールの位置を強制リセットさせたい場合はTrue</param>
	public void ShowSlideFromRight( bool _reset_scroll = false, System.Action _end_action = null ){
		// フレームを作る
		BuildList( m_right_transition, false, _reset_scroll );
		// スライドイン開始
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_right_transition, false, _end_action ) );
	}

	/// <summary>
	/// スライド・パウン・リストの表示
	/// </summary>
	/// <param name="_reset_scroll">スクロールの位置を強制リセットさせたい場合はTrue</param>
	public void ShowSlideFromLeft( bool _reset_scroll = false, System.Action _end_action = null ){
		// フレームを作る
		BuildList( m_left_transition, false, _reset_scroll );
		// スライドイン開始
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_left_transition, false, _end_action ) );
	}

	/// <summary>
	/// スライド・ボウン・リストの格納
	/// </summary>
	/// <param name="_disable_back">false:背景を消さない(主に前のメニューがコレだった場合)</param>
	public void ByeSlideToRight( bool _disable_back = true, System.Action _end_action = null ){
		// Delegates added with += run in order, so EndOfMenu runs first and the caller's action
		// after it; the list is already inactive when the caller's action runs.
		System.Action end_action = delegate{ EndOfMenu( _disable_back ); };
		// 引数で描画が来るようチェック
		if( _end_action != null ){
			end_action += _end_action;
		}
		m_coroutiner.Start(
			MenuTransitioner.StartTransition( m_right_transition, true, end_action )
		);
	}
	
	/// <summary>
	/// スライド・ボウン・リストの格納
	/// </summary>
	/// <param name="_disable_back">false:背景を消さない(主に前のメニューがコレだった場合)</param>
	public void ByeSlideToLeft( bool _disable_back = true, System.Action _end_action = null ){
		// Same order as ByeSlideToRight, using the left transition.
		System.Action end_action = delegate{ EndOfMenu( _disable_back ); };
		// 引数で描画が来るようチェック
		if( _end_action != null ){
			end_action += _end_action;
		}
		m_coroutiner.Start(
			MenuTransitioner.StartTransition( m_left_transition, true, end_action )
		);
	}

	/// <summary>
	/// リスト内の説明ボタン内にあるリストNOを取得
	/// engin側から呼ばれることを見越して用意さえている
	/// </summary>
	/// <param name="_view_button_obj">リスト内説明ボタンのオブジェクトを渡す</param>
	/// <returns>リストNO</returns>
	public int GetMonsterIndex( GameObject _view_button_obj ){
		int index = 0;
		// The view button sits directly under the row root, whose name AddActionConveyor sets to
		// the row index; for example, a row named "37" gives 37.
		Transform index_obj = _view_button_obj.transform.parent;
		if( index_obj != null ){
			Transform list_obj = index_obj.parent;
			if( list_obj != null ){
				// A name that does not parse, or a button without a parent and grandparent, yields
				// 0, the same value as the first row.
				int.TryParse( index_obj.name, out index );
			}
		}
		return index;
	}

	/// <summary>
	/// リストを再構築する
	/// </summary>
	public void ResetList()
	{
		// Clears the conveyor and rebuilds it with the current ItemMax.
		ConveyorSetup( true );
	}

	/// <summary>
	/// フィルター名を表示する
	/// </summary>
	/// <param name="_button_text"></param>
	public void SetFilterButtonText( string _button_text ){
		if( m_filter_label != null ){
			m_filter_label.text = _button_text;
		}
	}

	/// <summary>
	/// フレーム更新
	/// </summary>
	private void Update()
	{
		m_coroutiner.MoveNext();
	}

	/// <summary>
	/// スライダアンカー位置稼動の為、遅れて処理実行
	/// </summary>
	private void LateUpdate()
	{
		// コレをしないと、ブレットが選択項目数にかかわらず、同じになってしまう
		Vector3 scale = m_scroll.foreground.transform.localScale;
		// Only x is overwritten; y and z keep whatever the scroll bar set this frame.
		m_scroll.foreground.transform.localScale = new Vector3( m_scroll_fore_width, scale.y, scale.z );
	}

	/// <summary>
	/// コンベアから、新規アイテムを登録する際に実行される
	/// </summary>
	/// <param name="_index">登録対象のインデックス</param>
	private void AddActionConveyor( int _index, Transform _parent ){
		ItemDisplayData data = new ItemDisplayData();
		// No row is created when the creator is missing or returns false, so the slot stays empty.
		if( m_CreateItem != null && m_CreateItem( _index, data ) ){
			string number = NUMBER_PREFIX + data.No.ToString( NUMBER_FORMAT );
			// The template is activated only for cloning, so the clone starts active; it is
			// deactivated again at the end.
			m_item.SetActive( true );
			GameObject obj = Instantiate( m_item ) as GameObject;
			Common.Utility.ResetTransform( obj.transform, _parent );
			// Stores the index in the name so that GetMonsterIndex can read it back.
			obj.name = _index.ToString();
			// アイテムの配置先を取得。
			Transform item_obj = obj.transform.Find( LISTITEM_ITEM );
			if( item_obj != null ){
				// テキスト回り
				SetLabel( item_obj.gameObject, LISTITEM_ITEM_MONSTER_NUMBER, number );
				SetLabel( item_obj.gameObject, LISTITEM_ITEM_MONSTER_NAME, data.Name );
				// アイコンマーク
				Transform pattern = item_obj.Find( LISTITEM_ITEM_BOSS_MARK );
				// The template holds both marks; each mark that does not match Mark is destroyed,
				// so None removes both.
				if( pattern != null && data.Mark != IconMark.Boss ){
					GameObject.Destroy( pattern.gameObject );
				}
				pattern = item_obj.Find( LISTITEM_ITEM_GRABOSS_MARK );
				if( pattern != null && data.Mark != IconMark.GrandBoss ){
					GameObject.Destroy( pattern.gameObject );
				}
				// モンスタファミリー
				Transform icon_trans = item_obj.transform.Find( LISTITEM_ITEM_FAMILY_NULL );
				// The cloned family prefab takes the placeholder's local position, rotation and
				// scale, then the placeholder is removed; a Family at or past the prefab count
				// leaves the placeholder in place.
				if( icon_trans != null && data.Family < m_family.Length ){
					GameObject family = GameObject.Instantiate( m_family[data.Family] ) as GameObject;
					family.transform.parent = item_obj;
					family.transform.localPosition = icon_trans.localPosition;
					family.transform.localRotation = icon_trans.localRotation;
					family.transform.localScale    = icon_trans.localScale;
					family.name = LISTITEM_ITEM_FAMILY;
					GameObject.Destroy( icon_trans.gameObject );
				}
				// メダルランク
				icon_trans = item_obj.transform.Find( LISTITEM_ITEM_MEDAL );
				if( icon_trans != null ){
					for( int i=0; i<PictorialBookMonsterData.RANK_LINE_NUM; i++ ){
						Transform medal = icon_trans.GetChild( i );
						if( medal != null ){
							// The first MedalRank of the four medal children stay active; for
							// example, rank 2 shows children 0 and 1 and hides 2 and 3.
							medal.gameObject.SetActive( (i+1) <= data.MedalRank );
						}
					}
				}
				// 顔アイコン
				icon_trans = item_obj.transform.Find( LISTITEM_ITEM_FACE_NULL );
				// Without face data, or for an unknown monster, both the placeholder and the
				// question-mark image remain.
				if( icon_trans != null && !string.IsNullOrEmpty( data.FaceData )
					&& !data.IsUnknown ){
					// アイコンが有るなら存在しないテクスチャを消す
					Transform remove_trans = item_obj.transform.Find( LISTITEM_ITEM_QUESTION );
					if( remove_trans != null ){
						GameObject.Destroy( remove_trans.gameObject );
					}
					TexMergeCtx tex = IconManager.LoadRequestTexture( "Menu/EnemyIcon/" + data.FaceData + ".png" );
					UISprite sprite = IconManager.CreateRequestNGUIObject( tex, LISTITEM_ITEM_FACE, item_obj.gameObject, Vector3.zero, true );
					// The sprite is pivoted top-left and copies only the placeholder's position
					// and rotation, not its scale.
					sprite.pivot = UIWidget.Pivot.TopLeft;
					sprite.transform.localPosition = icon_trans.localPosition;
					sprite.transform.localRotation = icon_trans.localRotation;
					GameObject.Destroy( icon_trans.gameObject );
				}
			}
			// 未発見モンスターならボタンを消去する
			if( data.IsUnknown ){
				// Removing the view button means an unknown monster's row offers no way to open
				// its details.
				Transform button = obj.transform.Find( LISTITEM_VIEWBUTTON );
				if( button != null ){
					GameObject.Destroy( button.gameObject );
				}
			}
			m_item.SetActive( false );
		}
	}

	/// <summary>
	/// コンベアの準備
	/// </summary>
	private void ConveyorSetup( bool _reset ){
		// Reset is optional; without it, the conveyor only receives the new count.
		if( _reset ){
			m_conveyor.Reset( false, false );
		}
		m_conveyor.ObjectNum = m_item_max;
		m_conveyor.ForceUpdate();
	}

	/// <summary>
	/// コンベアから、アイテムを削除する際に実行される
	/// </summary>
	/// <param name="_index">削除対象のインデックス</param>
	private void DeleteActionConveyor( int _index, Transform _parent ){
		// Indexes at or beyond ItemMax return without destroying anything.
		if( m_item_max <= _index ){
			// 最終行の場合は、削除しない
			return;
		}
		foreach( Transform obj in _parent ){
			// Every child of the slot is destroyed. Unity defers the destruction to the end of the
			// frame, so destroying children while enumerating them does not disturb the loop.
			GameObject.Destroy( obj.gameObject );
		}
	}

	/// <summary>
	/// フレームの内容を作る
	/// </summary>
	/// <param name="_pair_list">UIを作るための情報</param>
	private void BuildList( MenuTransitioner.Pair[] _pair_list, bool _is_reverse, bool _reset_conveyor ){
		// Performs the same conveyor steps as ConveyorSetup, plus activating the list and
		// preparing the transition; the callers shown always pass false for _is_reverse.
		gameObject.SetActive( true );
		m_back_root.SetActive( true );
		m_is_show = true;
		// コンベアサイズ
		if( _reset_conveyor ){
			m_conveyor.Reset( false, false );
		}
		m_conveyor.ObjectNum = m_item_max;
		m_conveyor.ForceUpdate();
		// トランジション・アニメーションの開始
		MenuTransitioner.SetupTransition( _pair_list, _is_reverse );
	}

	/// <summary>
	/// メニュー終了時に処置
	/// </summary>
	/// <param name="_disable_back">false:背景を消さない(主に前のメニューがコレだった場合)</param>
	private void EndOfMenu( bool _disable_back ){
		m_is_show = false;
		gameObject.SetActive( false );
		// With false, only this list is hidden and the background root stays visible.
		if( _disable_back ){
			m_back_root.SetActive( false );
		}
	}

	/// <summary>
	/// モンスターリストの記載するするテキストを作る
	/// </summary>
	/// <param name="_parent_obj"></param>
	/// <param name="_obj_name"></param>
	/// <param name="_text"></param>
	private void SetLabel( GameObject _parent_obj, string _obj_name, string _text ){
		// A missing label is skipped silently.
		UILabel label = ComponentGetter.GetComponentAtName<UILabel>( _parent_obj, _obj_name );
		if( label != null ){
			label.text = _text;
		}
	}
}
