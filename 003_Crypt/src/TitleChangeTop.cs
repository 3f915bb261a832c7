/*
 * Shows and hides the top menu panel using three tables of tween and target pairs: an enter table
 * used when arriving from the status screen, a leave table used when arriving from the title list,
 * and a one-entry table for the title message. The show methods activate the object and the yes/no
 * buttons, put the chosen table in its start state and play it forward. The matching Bye methods
 * play the same table in reverse and chain Hide after the caller's action. Table playback is
 * stepped by a Coroutiner in Update, while the message pop-in runs as a Unity coroutine that
 * attaches a MenuCommonAnimation and destroys it when finished. Initialize must run before any
 * other call.
 */
using UnityEngine;
using System.Collections;

public class TitleChangeTop : MonoBehaviour {
	public class	InitialParam{
		public GameObject			BackGround			= null;
		public GameObject			ButtonsParent		= null;//MenuObject/SelectButton
		public GameObject			AWordButton			= null;//MenuObject/SelectButton/AButton
		public GameObject			BWordButton			= null;//MenuObject/SelectButton/BButton
		public GameObject			ConjunctButton		= null;//MenuObject/SelectButton/ConjunctButton
		public GameObject			TopBanner			= null;//MenuObject/TopBanner/Banner
		public GameObject			YesNoBack			= null;//MenuObject/TopBanner/YesNoBack
		public GameObject			YesNoButtonsParent	= null;//MenuObject/YesNoButton
		public GameObject			TittleBar			= null;//MenuObject/TopBanner/TittleBar
		public GameObject			TittleMessage		= null;//MenuObject/TopBanner/MessagePanel
		public GameObject			StatusPanel			= null;//MenuObject/StatusPanel
		public GameObject			TweenList			= null;
		/// <summary>
		/// Animation type played on the title message when the panel opens from the status screen.
		/// </summary>
		public MenuCommonAnimation.AnimationType	MessageAnime;
	}

	/// <summary>
	/// The enter table covers background, buttons, yes/no parts, title bar, status panel and
	/// banner; the leave table drops background, yes/no back and banner but adds the title message.
	/// </summary>
	private MenuTransitioner.Pair[]	m_enter_transition = null;
	private MenuTransitioner.Pair[]	m_leave_transition = null;
	/// <summary>
	/// Played only in reverse, from ByeToStatus, to move the title message out.
	/// </summary>
	private MenuTransitioner.Pair[]	m_message_transition = null;
	private MenuCommonAnimation.AnimationType	m_expand;


	private bool				m_is_show = false;
	public bool					IsShow{ get{ return m_is_show; } }

	private GameObject			m_back_ground = null;
	private GameObject			m_buttons = null;
	private GameObject			m_a_word_button = null;
	private GameObject			m_b_word_button = null;
	private GameObject			m_conjunct_button = null;
	private GameObject			m_top_banner = null;
	private GameObject			m_yesno_back = null;
	private GameObject			m_yesno_buttons = null;
	private GameObject			m_title_bar = null;
	private GameObject			m_title_message = null;
	private GameObject			m_status_panel = null;

	private const string	TWEENTAG_FORE			= "TAG_FORE";
	private const string	TWEENTAG_FORE_PARENT	= "TAG_FORE_PARENT";
	private const string	TWEENTAG_BANNER_DOWN	= "TAG_BANNER_DOWN";

	private Coroutiner			m_coroutiner = new Coroutiner();


//Member Function
	public void Initialize( InitialParam _param ){

		m_back_ground = _param.BackGround;
		m_buttons = _param.ButtonsParent;
		m_a_word_button = _param.AWordButton;
		m_b_word_button = _param.ButtonsParent;
		m_conjunct_button = _param.ConjunctButton;
		m_top_banner = _param.TopBanner;
		m_yesno_back = _param.YesNoBack;
		m_yesno_buttons = _param.YesNoButtonsParent;
		m_title_bar = _param.TittleBar;
		m_title_message = _param.TittleMessage;
		m_status_panel = _param.StatusPanel;
		m_expand = _param.MessageAnime;
		
		UITweener banner_down_tween = null;
		UITweener fore_tween = null;
		UITweener fore_parent_tween = null;
		// Here a tween is matched only when callWhenFinished equals a tag exactly, and a later
		// tween with the same tag replaces an earlier one.
		UITweener[] tweens = _param.TweenList.GetComponents< UITweener >();
		if( tweens != null ){
			foreach( UITweener tween in tweens ){
				if( tween.callWhenFinished == TWEENTAG_BANNER_DOWN ){
					banner_down_tween = tween;
				} else if( tween.callWhenFinished == TWEENTAG_FORE ){
					fore_tween = tween;
				} else if( tween.callWhenFinished == TWEENTAG_FORE_PARENT ){
					fore_parent_tween = tween;
				}
			}
		}

		m_enter_transition = new MenuTransitioner.Pair[]{
			new MenuTransitioner.Pair( fore_tween , m_back_ground , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_buttons , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_yesno_back , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_yesno_buttons , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_title_bar , false ) ,
			new MenuTransitioner.Pair( fore_parent_tween , m_status_panel , false ) ,
			new MenuTransitioner.Pair( banner_down_tween , m_top_banner , false ) ,
		};
		m_leave_transition = new MenuTransitioner.Pair[]{
			new MenuTransitioner.Pair( fore_tween , m_buttons , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_yesno_buttons , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_title_bar , false ) ,
			new MenuTransitioner.Pair( fore_parent_tween , m_status_panel , false ) ,
			new MenuTransitioner.Pair( fore_tween , m_title_message , false ) ,
		};
		m_message_transition = new MenuTransitioner.Pair[]{
			new MenuTransitioner.Pair( fore_tween , m_title_message , true ) ,
		};

		// The panel starts hidden until one of the show methods activates it.
		gameObject.SetActive( false );
		m_is_show = false;
	}

//Show & Hide
	public void ShowFromStatus( System.Action _end_action = null ){
		m_yesno_buttons.SetActive( true );
		gameObject.SetActive( true );
		m_is_show = true;

		// Puts the targets in their start state before StartTransition plays the table.
		MenuTransitioner.SetupTransition( m_enter_transition , false );
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_enter_transition , false , _end_action ) );

		// Runs through Unity's StartCoroutine instead of m_coroutiner, so the message animation
		// proceeds alongside the table; it starts at alpha 0 with a 0.4 second delay.
		StartCoroutine( StartCommonAnimation( m_title_message , m_expand , 0 , 0.4f ) );
	}
	public void		ByeToStatus( System.Action _end_action = null ){
		if( null != _end_action ){
			_end_action += Hide;
		} else {
			_end_action = Hide;
		}
		// The enter table is reversed first, then the message table is reversed with no end action
		// of its own; with a null argument only Hide runs when the enter table finishes.
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_enter_transition , true , _end_action ) );

		m_coroutiner.Start( MenuTransitioner.StartTransition( m_message_transition , true , null ) );
	}
	public void ShowFromTitleList( System.Action _end_action = null ){
		m_yesno_buttons.SetActive( true );
		gameObject.SetActive( true );
		m_is_show = true;

		MenuTransitioner.SetupTransition( m_leave_transition , false );
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_leave_transition , false , _end_action ) );
	}
	public void ByeToTitleList( System.Action _end_action = null ){
		if( null != _end_action ){
			_end_action += Hide;
		} else {
			_end_action = Hide;
		}
		m_coroutiner.Start( MenuTransitioner.StartTransition( m_leave_transition , true , _end_action ) );
	}

	/// <summary>
	/// Also runs as the last action of ByeToStatus and ByeToTitleList, after any caller action.
	/// </summary>
	public void		Hide(){
		m_yesno_buttons.SetActive( false );
		m_is_show = false;
		gameObject.SetActive( false );
	}

//Unity Component
	private void	Update(){
		m_coroutiner.MoveNext();
	}

///////////////////////////////////////////////
//メッセージのパネル移動終了後にアニメーションをつける
	private IEnumerator	StartCommonAnimation( GameObject _anime_obj , MenuCommonAnimation.AnimationType _anime_type , float _start_alpha = 0 , float _seconds = 0 ){
		if( null == _anime_obj ){
			yield break;
		}

		// The delay is counted from the point it is yielded, after the two single-frame yields, so
		// with 0.4 the tween starts about 0.4 seconds plus two frames after the call.
		WaitForSeconds wait_for_seconds = new WaitForSeconds( _seconds );
		UIWidget w = _anime_obj.GetComponent< UIWidget >();
		if( null != w ){
			w.alpha = 1.0f;
		}
		MenuCommonAnimation anime = _anime_obj.AddComponent< MenuCommonAnimation >();

		UIWidget widget = _anime_obj.GetComponent< UIWidget >();
		if( null != widget ){
			// Alpha is set to 1 before AddComponent and to _start_alpha after it; with the default
			// 0 the message starts invisible.
			widget.alpha = _start_alpha;
		}
		yield return null;

		anime.StopTween();
		yield return null;

		bool	is_end = false;
		anime.BaseScale = _anime_obj.transform.localScale;
		anime.PlayList = new MenuCommonAnimation.AnimationType[]{
			_anime_type
		};
		anime.PlayListIndex = 0;
		// The callback only raises a flag, and the loop below polls it once per frame.
		anime.OnCompeteFunc = delegate(){
			is_end = true;
		};
		yield return wait_for_seconds;
		anime.RunTween();

		// If the completion callback never fires, this coroutine keeps waiting and the component
		// stays on the object.
		while( !is_end ){
			yield return null;
		}
		// Removing the component means the next ShowFromStatus adds a fresh MenuCommonAnimation to
		// this object.
		Destroy( anime );
	}
}
