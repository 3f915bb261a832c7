/*
 * Shows and hides a scrolling list panel whose rows are filled by a caller-supplied creator.
 * Initialize connects a conveyor's add and remove callbacks to that creator and to child
 * destruction, and builds one table of tween and target pairs. ShowFromTop activates the object,
 * lays out the conveyor with the current ItemMax and ObjectSize, and plays the table forward.
 * ByeToTop plays the same table in reverse and deactivates everything at the end. The transitions
 * are stepped by a Coroutiner in Update, so Initialize must run before any show call, and ItemMax
 * and ObjectSize should be set before showing.
 */
using UnityEngine;

public class TitleChangeTitleList : MonoBehaviour {
	/// <summary>
	/// Set through OnCreateItem; it receives the conveyor slot index and the slot's parent
	/// transform and puts the row's content under that parent.
	/// </summary>
	public delegate bool	ItemCreator( int _index , Transform _parent );

//Member Veriable
	private bool				m_is_show = false;
	public bool					IsShow{ get{ return m_is_show; } }

	/// <summary>
	/// Passed to the conveyor as ObjectNum, and also the bound at or past which
	/// DeleteActionConveyor leaves a slot's children alone.
	/// </summary>
	private int					m_item_max = 0;
	public int					ItemMax		{ set{ m_item_max = value; } }

	private Vector2				m_object_size = Vector2.zero;
	public Vector2				ObjectSize	{ set{ m_object_size = value; } }

	private ItemCreator			m_CreateItem = null;
	public ItemCreator			OnCreateItem{ set{ m_CreateItem = value; } }

	/// <summary>
	/// Built in Initialize with nine entries; played forward to show the panel and in reverse to
	/// hide it.
	/// </summary>
	private MenuTransitioner.Pair[]	m_transition = null;

	/// <summary>
	/// Tweens on the TweenList object are told apart by whether their callWhenFinished text
	/// contains one of these tags.
	/// </summary>
	private const string	TWEENTAG_FORE			= "TAG_FORE";
	private const string	TWEENTAG_UP_LIST		= "TAG_UP_LIST";
	private const string	TWEENTAG_UP_BUTTON		= "TAG_UP_BUTTON";

	public class	InitialParam{
		public MenuCommonConveyor	Conveyor			= null;//conveyor	
		public UIScrollBar			Scroll				= null;//conveyor
		public GameObject			ButtonsParent		= null;//MenuObject/SelectButton
		public GameObject			TopPanel			= null;//MenuObject/TopBanner
		public GameObject			ScrollPanel			= null;//MenuObject/LeftBackGround
		public GameObject			YesNoButtonsParent	= null;//MenuObject/YesNoButton
		public GameObject			NozzleParent		= null;
		public GameObject			TweenList			= null;
		public float				ScrollForeWidth		= 0;
		public float				ScrollForeHeight	= 0;//conveyor
	}

	private MenuCommonConveyor	m_conveyor = null;
	private UIScrollBar			m_scroll = null;
	private GameObject			m_buttons = null;
	private GameObject			m_top_panel = null;
	private GameObject			m_scroll_panel = null;
	private GameObject			m_yes_no_buttons = null;
	/// <summary>
	/// After EnableNozzle runs, at most one of these widgets is active.
	/// </summary>
	private UIWidget[]			m_nozzle_list = null;

	private float				m_scroll_fore_width = 0;
	private float				m_scroll_fore_height = 0;

	private Coroutiner			m_coroutiner = new Coroutiner();
	/// <summary>
	/// Guards the one-time collider move in ConveyorSetup and is cleared on each conveyor reset.
	/// </summary>
	private bool				m_collider_shifted = false;


//Member Function
	public void Initialize( InitialParam _param ){

		m_conveyor	= _param.Conveyor;
		m_scroll	= _param.Scroll;
		m_top_panel	= _param.TopPanel;
		m_scroll_panel	= _param.ScrollPanel;
		m_buttons	= _param.ButtonsParent;
		m_yes_no_buttons	= _param.YesNoButtonsParent;
		m_nozzle_list	= ComponentGetter.GetComponentsSorted<UIWidget>( _param.NozzleParent, int.MaxValue );

		foreach( UISprite sprite in m_nozzle_list ){
			sprite.gameObject.SetActive( false );
		}

		m_scroll_fore_width = _param.ScrollForeWidth;
		m_scroll_fore_height = _param.ScrollForeHeight;

		// The conveyor reports the slots it fills and empties through these callbacks.
		m_conveyor.CallbackFuncAddObject = new System.Action< int , Transform >( AddActionConveyor );
		m_conveyor.CallbackFuncRemoveObject = new System.Action< int , Transform >( DeleteActionConveyor );
		m_conveyor.ScrollBarMinLength = m_scroll_fore_height;
		m_conveyor.ForceUpdate();

		UITweener fore_tween = null;
		UITweener up_list_tween = null;
		UITweener up_button_tween = null;

		// Tags are tested in the order FORE, UP_LIST, UP_BUTTON, and a tween counts only for the
		// first tag it contains; a later tween with the same tag replaces an earlier one, and a
		// tag with no match leaves its variable null.
		UITweener[] tweens = _param.TweenList.GetComponents< UITweener >();
		if( tweens != null ){
			foreach( UITweener tween in tweens ){
				if( tween.callWhenFinished.Contains( TWEENTAG_FORE ) ){
					fore_tween = tween;
				} else if( tween.callWhenFinished.Contains( TWEENTAG_UP_LIST ) ){
					up_list_tween = tween;
				} else if( tween.callWhenFinished.Contains( TWEENTAG_UP_BUTTON ) ){
					up_button_tween = tween;
				}
			}
		}

		// The fore tween drives five targets, including the yes/no buttons; the up-button tween
		// drives the first four of them again, and the conveyor's parent object stands for the
		// list itself.
		m_transition	= new MenuTransitioner.Pair[]{
			new MenuTransitioner.Pair( fore_tween , m_conveyor.transform.parent.gameObject , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_top_panel , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_scroll_panel , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_buttons , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_yes_no_buttons , false ) ,
			new MenuTransitioner.Pair( up_button_tween , m_conveyor.transform.parent.gameObject , false ) ,
			new MenuTransitioner.Pair( up_button_tween , m_top_panel , false ) ,
			new MenuTransitioner.Pair( up_button_tween , m_scroll_panel , false ) ,
			new MenuTransitioner.Pair( up_button_tween , m_buttons , false ) ,
		};

		// The panel starts hidden until ShowFromTop reactivates it.
		gameObject.SetActive( false );
		m_is_show = false;
	}

	public void ShowFromTop( bool _reset_scroll = false , System.Action _end_action = null ){
		// _reset_scroll is passed on as the conveyor reset flag, so true clears the old layout
		// before the refill.
		BuildList( m_transition , false , _reset_scroll );
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_transition , false , _end_action ) );
	}
	public void ByeToTop( System.Action _end_action = null ){
		if( null != _end_action ){
			// Adding with += puts EndOfMenu after the caller's action, so the caller's action runs
			// first and the panel is hidden last.
			_end_action += EndOfMenu;
		} else {
			_end_action = EndOfMenu;
		}
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_transition , true , _end_action ) );
	}

	public void ResetList(){
		// Rebuilds the conveyor from scratch with the current ItemMax and ObjectSize and applies
		// the collider move again.
		ConveyorSetup( true );
	}

	public void EnableNozzle( int _index ){
		// An index at or past the count returns with nothing changed; with three nozzles, index 3
		// leaves the current one lit.
		if( m_nozzle_list == null || m_nozzle_list.Length <= _index ){
			return;
		}

		foreach( UISprite sprite in m_nozzle_list ){
			sprite.gameObject.SetActive( false );
		}
		m_nozzle_list[ _index ].gameObject.SetActive( true );
	}

//Unity Component
	private void	Update(){
		// Advances the transition coroutine by one step each frame.
		m_coroutiner.MoveNext();
	}
	private void	LateUpdate(){
		//Fore設定が反映されるよりLateに一度だけ反映する
		Vector3 scale = m_scroll.foreground.transform.localScale;
		// Only the x scale is replaced; y and z keep the values the scroll bar set.
		m_scroll.foreground.transform.localScale = new Vector3( m_scroll_fore_width , scale.y , scale.z );
	}

///////////////////////////////////////////////
	private void	AddActionConveyor( int _index , Transform _parent ){
		if( null == m_CreateItem ){
			return;
		}
		if( false == m_CreateItem.Invoke( _index , _parent ) ){
			return;
		}

	}
	private void	DeleteActionConveyor( int _index , Transform _parent ){
		// With ItemMax 5, slot 5 and above keep their children, while slots 0 to 4 have all
		// children destroyed.
		if( m_item_max <= _index ){
			return;
		}
		foreach( Transform child in _parent ){
			Destroy( child.gameObject );
		}
	}

	private void	ConveyorSetup( bool _reset ){
		// The size is set before any reset and the count after it, and ForceUpdate runs before the
		// collider is read, so the move applies to the fresh layout.
		m_conveyor.ObjectSize = m_object_size;
		if( _reset ){
			m_conveyor.Reset( false , false );
			// The reset conveyor lays its collider out afresh, so it is moved again below.
			m_collider_shifted = false;
		}
		m_conveyor.ObjectNum = m_item_max;
		m_conveyor.ForceUpdate();

		BoxCollider collider = m_conveyor.GetComponent<BoxCollider>();
		if( null != collider && !m_collider_shifted ){
			// The collider is moved 40 units left once per layout; later calls keep that offset.
			collider.center -= new Vector3( 40 , 0 , 0 );
			m_collider_shifted = true;
		}
	}

	private void	BuildList( MenuTransitioner.Pair[] _pair_list , bool _is_reverse , bool _reset_conveyor ){
		gameObject.SetActive( true );
		m_is_show = true;

		ConveyorSetup( _reset_conveyor );
		m_yes_no_buttons.SetActive( true );
		// Puts the targets in their start state before StartTransition plays the table.
		MenuTransitioner.SetupTransition( _pair_list , _is_reverse );
	}

	/// <summary>
	/// Runs only as the last action of ByeToTop.
	/// </summary>
	private void	EndOfMenu(){
		m_is_show = false;
		gameObject.SetActive( false );
		m_yes_no_buttons.SetActive( false );
	}
}
