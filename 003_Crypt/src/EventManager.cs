/*
 * Runs one scripted event at a time through a single static instance. PlayEvent queues EventIn on
 * the Coroutiner, which waits for Idle, applies the start fades selected by Attribute bits, hides
 * menus and optionally the scene object, loads and instantiates the event prefab, hands it
 * one-shot settings, and waits until it plays. Update steps the coroutiner every frame, offers a
 * skip dialog on a long touch, and starts EventOut when the event ends. EventOut undoes the setup,
 * optionally restores the previous map, resets the attributes to Default and restores the
 * save-on-sleep setting.
 */
using UnityEngine;
using System.Collections;
using System;

public class EventManager : MonoBehaviour
{
	//--------------------------------------------------
	// コンポーネント
	//--------------------------------------------------
	private static EventManager	m_this;
	/// <summary>
	/// Camera handed to CreateCamera on each event object instantiated in EventIn.
	/// </summary>
	[SerializeField] private Camera		m_res_camera;

	private MoviePlayer			m_movie_player;
	private TrialEventMessage	m_trial_msg;
	private EventObjectLogic	m_cur_evt_obj;

	/// <summary>
	/// When set, EventIn records the current main map if the event loads another one, and EventOut
	/// recreates that map and clears this flag.
	/// </summary>
	private bool	m_is_map_restore	= false;
	private string	m_prev_map_id		= string.Empty;
	private float	m_bgm_fade_in_time	= 0.0f;
	/// <summary>
	/// Duration passed to PauseBGM(false, ...) when EventOut resumes the BGM; EventOut resets it to
	/// 2 seconds after use, so SetBGMFadeTime affects only the next event end.
	/// </summary>
	private float	m_bgm_fade_out_time	= 2.0f;

	private ResourceManager	m_res_mngr	= null;

	//--------------------------------------------------
	// 内部変数
	//--------------------------------------------------
	private State				m_state		= State.Idle;
	private Attribute			m_attr		= Attribute.Default;
	/// <summary>
	/// Runs EventIn, EventOut and SelectSkip; it only advances when Update calls MoveNext, and
	/// IsBusy counts its running coroutines.
	/// </summary>
	private Coroutiner			m_coroutiner = new Coroutiner();
	/// <summary>
	/// Scene root hidden during the event when DisableSceneObj is set, and reactivated by EventOut.
	/// </summary>
	private GameObject			m_scene_obj = null;
	/// <summary>
	/// Save-on-sleep setting captured by DisableSleepSave so RestoreSleepSave can put it back.
	/// </summary>
	private bool				m_pre_enable_save = false;
	private bool				m_main_menu_enable = false;
	/// <summary>
	/// Main menu state captured in EventIn before the menu is disabled; EventOut re-enables the
	/// menu only if this is true.
	/// </summary>
	private bool				m_sub_menu_enable = false;

	private static string RES_YES_NO_WIN = "YesNoWindow";

	//--------------------------------------------------
	// 動的変数
	//--------------------------------------------------
	public static bool IsBusy
	{
		get {
			// Stays true through the Ending phase and while any coroutine, such as a skip dialog,
			// is still running.
			return ( m_this.m_coroutiner.Count >  0 ||
					 m_this.m_state != EventManager.State.Idle );
		}
	}
	public static bool IsPlaying
	{
		get {
			return ( m_this.m_state == EventManager.State.Playing );
		}
	}
	
	/// <summary>
	/// One-shot value: EventIn copies it into the next event object's IsPlay, then resets it to
	/// true.
	/// </summary>
	private bool m_autoPlayEvent = true;
	public static bool IsAutoPlayEvent
	{
		get {
			return m_this.m_autoPlayEvent;
		}
		set {
			m_this.m_autoPlayEvent = value;
		}
	}
	
	/// <summary>
	/// One-shot callback: EventIn hands it to the next event object and then clears it to null.
	/// </summary>
	private Func<string, GameObject, GameObject> m_funcGetOtherChara;
	public static Func<string, GameObject, GameObject> FuncGetOtherChara
	{
		get {
			return m_this.m_funcGetOtherChara;
		}
		set {
			m_this.m_funcGetOtherChara = value;
		}
	}
	
	private EventObjectLogic.FuncGetPlayMotInfo m_funcPlayMotionName;
	public static EventObjectLogic.FuncGetPlayMotInfo FuncPlayMotionName
	{
		get {
			return m_this.m_funcPlayMotionName;
		}
		set {
			m_this.m_funcPlayMotionName = value;
		}
	}
	
	/// <summary>
	/// One-shot flag, copied into the next event object and then reset to true.
	/// </summary>
	private bool m_enablePreActiveOnDestroy = true;
	public static bool IsEnablePreActiveOnDestroy
	{
		get {
			return m_this.m_enablePreActiveOnDestroy;
		}
		set {
			m_this.m_enablePreActiveOnDestroy = value;
		}
	}
	
	public static bool IsMapRestore
	{
		get {
			return m_this.m_is_map_restore;
		}
		set{
			m_this.m_is_map_restore = value;
		}
	}

	public static EventObjectLogic GetCurrentEventObject()
	{
		return m_this.m_cur_evt_obj;
	}
	//--------------------------------------------------
	// Unityイベント
	//--------------------------------------------------
	void Awake()
	{
		// Only the first instance becomes the singleton and gets a ResourceManager; later
		// instances leave m_res_mngr null.
		if( m_this == null ){
			m_this = this;
			m_res_mngr = this.gameObject.AddComponent<ResourceManager>();
			Debug.Log( m_this.m_attr );
		}
	}
	//--------------------------------------------------
	// イベント制御用コード
	//--------------------------------------------------
	private static void DisableSleepSave()
	{
		if(m_this != null) {
			// The current value must be read before it is switched off, otherwise RestoreSleepSave
			// would write back false.
			m_this.m_pre_enable_save = SaveData.IsEnableSaveOnSleep();
			SaveData.EnableSaveOnSleep(false);
		}
	}
	private static void RestoreSleepSave()
	{
		if(m_this != null) {
			SaveData.EnableSaveOnSleep(m_this.m_pre_enable_save);
		}
	}
	private static bool LoadResource( string _name, int _groupId=0 )
	{
		// Only issues the request; EventIn polls IsLoadedResource each frame until the prefab is
		// ready.
		return m_this.m_res_mngr.LoadResourceRequest( _name, _groupId, GameDataManager.DataType.EventData, null);
	}
	private static void RemoveResource( string _name )
	{
		m_this.m_res_mngr.RemoveResource( _name );
	}
	private static bool IsLoadedResource( string _name )
	{
		return m_this.m_res_mngr.IsResourceLoad( _name );
	}
	private static GameObject GetResource( string _name )
	{
		return m_this.m_res_mngr.GetResource( _name );
	}
	public static void SetAttrBit( EventManager.Attribute _attr, bool _enable )
    {
		if( m_this == null ) {
			return;
		}
	    if( _enable ) {
			m_this.m_attr |= _attr;
		}
	    else {
			// XOR with AllEnable gives the complement within the low 16 bits, e.g. EnableSkip (16)
			// becomes 0xFFEF, and ANDing with it clears only bit 4.
			m_this.m_attr &= ( _attr ^ Attribute.AllEnable );
		}
    }
	public static void SetAttr( EventManager.Attribute _attr )
	{
		if( m_this == null ) {
			return;
		}
		m_this.__SetAttr(_attr);
	}
	private void __SetAttr( EventManager.Attribute _attr )
	{
		m_attr = _attr;
	}
	private bool GetEnableAttr( Attribute _arrt )
	{
		// True if any of the given bits are set.
		return ( ( m_attr & _arrt ) != 0 );
	}
	public static void SetBGMFadeTime( float _fade_in=0.0f, float _fade_out=0.0f )
	{
		if( m_this == null ) {
			return;
		}
		m_this.m_bgm_fade_in_time  = _fade_in;
		m_this.m_bgm_fade_out_time = _fade_out;
	}
    public static void PlayEvent( string _name, bool _force=false )
    {
		// When busy, a non-forced call is dropped; a forced one queues EventOut, and EventIn then
		// waits for Idle before starting.
		if( IsBusy ){
			if( _force ){
				StopEvent();			
			}else{
				return;
		}	}
		m_this.m_coroutiner.Start( EventIn( _name ) );
		
		// UI input stays off until EventIn or EventOut re-enables it.
		GameManager.DisableUIControl();
		
		TrialReset.FadeOut(0.001f);
    }
	private static IEnumerator EventIn( string _name )
	{
		DisableSleepSave();
		// Stops an event that is still running, then waits until EventOut has brought the state
		// back to Idle.
		if( m_this.m_state == State.Playing ||
		    m_this.m_state == State.Pause ){
			StopEvent();
		}
		while( m_this.m_state != State.Idle ){
			yield return null;
		}
		// Ready keeps IsBusy true and keeps Update's Playing checks from firing during setup.
		m_this.m_state = State.Ready;

		if( m_this.GetEnableAttr( Attribute.StartBGMFadeOut ) ){
			SoundData sd = SoundManager.GetBGM();
			if( sd != null ){
				if( sd.IsPause() == false ){
					// Only a BGM that is still playing is paused, with a 1-second fade; EventOut
					// resumes it when EndBGMFadeIn is set.
					SoundManager.PauseBGM(true, 1.0f);
				}
		}	}
		if( m_this.GetEnableAttr( Attribute.StartScreenFadeOut ) ){
			bool is_fade_out = MenuFade.IsFadeOut();
			if( is_fade_out == false )
			{
				// Waits until the top-level fade fully covers the screen before menus and the
				// scene are changed underneath it.
				MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
				while( MenuFade.IsFadeOut() == false ){
					yield return null;
		}	}	}

		m_this.m_sub_menu_enable = MenuMainStatus.IsEnableMenu();
		
	  // メインメニューを非表示にする
		MenuMainStatus.DisableMenu();
		
		// 運営お知らせメニュー
		var menu_bug = GameObject.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if(menu_bug) {
			// Pairs with PopIconInfo in EventOut, which restores the icon state saved here.
			menu_bug.PushIconInfo();
			menu_bug.EnableSetting = MenuBug.EnableMenu.None;
			menu_bug.BackClickEvent = null;
		}
		ControlMessage.Close();
		
		// イベント無いで背景を更新させたくないのでお知らせを非表示にする
		NoticeBanner.SwitchActive(false, true, false);
		
		if( m_this.GetEnableAttr( Attribute.DisableSceneObj ) ){
			m_this.m_scene_obj = SceneLoader.Instance.CurrentSceneGameObject;
			if(m_this.m_scene_obj == null) {
				// Fallback when the scene loader has no current scene object: looks up an object
				// named "SCENE_" plus the loaded level name.
				m_this.m_scene_obj = GameObject.Find("SCENE_"+Application.loadedLevelName);
			}
			if( m_this.m_scene_obj != null ){
				m_this.m_scene_obj.SetActive( false );
		}	}

		LoadResource( _name );
		
		while( IsLoadedResource( _name ) == false ){
			yield return null;
		}
		GameObject res_evt = GetResource( _name );
		if( res_evt != null ){
			GameObject evt_go = Instantiate( res_evt ) as GameObject;
			if( evt_go != null ){
				evt_go.name			  = res_evt.name;
				EventObjectLogic evt_obj_logic = evt_go.GetComponent<EventObjectLogic>();
				
				if( evt_obj_logic != null ){
					evt_obj_logic.IsLandscape = true;					
					evt_obj_logic.CreateCamera( m_this.m_res_camera );
					evt_obj_logic.IsLandscape = false;
					
					evt_obj_logic.IsPlay = m_this.m_autoPlayEvent;
					
					// The one-shot settings are handed over and then reset to defaults, so a later
					// PlayEvent starts clean unless the caller sets them again.
					evt_obj_logic.FuncGetOtherChara = EventManager.FuncGetOtherChara;
					evt_obj_logic.FuncPlayMotionName = EventManager.FuncPlayMotionName;
					evt_obj_logic.IsEnablePreActiveOnDestroy = EventManager.IsEnablePreActiveOnDestroy;
					EventManager.FuncGetOtherChara = null;
					EventManager.FuncPlayMotionName = null;
					m_this.m_autoPlayEvent = true;
					EventManager.IsEnablePreActiveOnDestroy = true;
					
					m_this.m_cur_evt_obj = evt_obj_logic;
					if( EventManager.IsMapRestore ){
						GameObject main_map = MapManager.GetMainMap();
						EventObject evt_obj = evt_go.GetComponent<EventObject>();
						if( evt_obj != null && main_map != null ){
							// Stores the previous map only when the event names a non-empty map
							// different from the current one; e.g. current "A" with LoadMap "B"
							// stores "A", while LoadMap "A" or an empty one stores nothing.
							if( ( main_map.name        != evt_obj.LoadMap ) &&
								  !string.IsNullOrEmpty( evt_obj.LoadMap )	   ){
								m_this.m_prev_map_id = main_map.name;
			}	}	}	}	}
			// Only the loaded source is released; the instantiated copy keeps running.
			RemoveResource( _name );
			
			if( m_this.m_cur_evt_obj != null )
			{
				if(DebugParam.IsTrial) {
					// nop
				}

				// Playing is set only once the event object reports that it plays, which enables
				// skip and end detection in Update.
				while( m_this.m_cur_evt_obj.IsPlaying == false ){
					yield return null;
				}
				m_this.m_state = State.Playing;
			}
		}
		
		// When no prefab or no EventObjectLogic was found, the state falls back to Idle so IsBusy
		// can clear.
		if( m_this.m_state != State.Playing ){
			m_this.m_state = State.Idle;
		}
		MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
		GameManager.EnableUIControl();
	}
	
    public static void StopEvent()
    {
		// Ignored when idle or already ending, so repeated calls queue only one EventOut.
		if( IsBusy && 
			m_this.m_state != State.Ending ){
			if( m_this.m_cur_evt_obj != null ){
				m_this.m_cur_evt_obj.PauseAnime( true );
			}
			m_this.m_coroutiner.Start( m_this.EventOut() );
    }	}
	
	public static void DeleteEvent()
	{
		if( m_this.m_cur_evt_obj == null )
			return;
		
		// Unity destroys the object at the end of the frame, which is why EventOut yields one
		// frame after calling this.
		Destroy( m_this.m_cur_evt_obj.gameObject );
		m_this.m_cur_evt_obj = null;
	}
	private IEnumerator EventOut()
	{
		// Ending blocks further StopEvent calls and Update's Playing branches while the teardown
		// runs.
		m_state = State.Ending;
		
		if( DebugParam.IsTrial ){
			yield return m_coroutiner.StartChild( m_trial_msg.ShowEndMessage() );
		}
		
		if( GetEnableAttr( Attribute.EndBGMFadeIn ) ){
			// Resumes the BGM that EventIn paused.
			SoundManager.PauseBGM(false, m_bgm_fade_out_time);
			m_bgm_fade_out_time = 2.0f;
		}
		if( GetEnableAttr( Attribute.EndScreenFadeOut ) ){
			MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
			while( MenuFade.IsFadeOut() == false ){
				yield return null;
		}	}

		if( m_sub_menu_enable ) {
			MenuMainStatus.EnableMenu();
		}
		
		if( m_this.m_cur_evt_obj != null )
		{
			DeleteEvent();
			yield return null;
		}
		
		if( IsMapRestore ){
			if( !string.IsNullOrEmpty( m_this.m_prev_map_id ) ){
				bool is_end = false;
				// The callback sets is_end, so the loop below waits until the main map has been
				// recreated.
				MapManager.CreateMainMap( m_this.m_prev_map_id, true, delegate(){ is_end = true; } );
				while( is_end == false ){
					yield return null;
			}	}
			// Cleared even when no map had to be recreated, so the next event starts without
			// restoring.
			IsMapRestore = false;
		}
		
		if( m_this.GetEnableAttr( Attribute.DisableSceneObj ) ){
			if( m_this.m_scene_obj != null ){
				m_this.m_scene_obj.SetActive( true );
		}	}

		// 運営お知らせメニュー
		var menu_bug = GameObject.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if(menu_bug) {
			menu_bug.PopIconInfo();
		}
		
		// お知らせバナーの表示制御
		NoticeBanner.SwitchActiveLastState();
		
		// イベント動かした時にキャラが見えていなかった場合OFFにする
		EditChara edit_chr = CharaManager.GetMainChara(0);
		if(edit_chr != null) {
			// Hides main character slot 0 after every event.
			edit_chr.gameObject.SetActive(false);
		}
		
		if( GetEnableAttr( Attribute.EndScreenFadeIn ) ){
			MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
			while( MenuFade.IsFadeIn() == false ){
				yield return null;
			}
			// UI input is re-enabled here only when EndScreenFadeIn is set.
			GameManager.EnableUIControl();
		}
		
		TrialReset.FadeIn(0.001f);
		
		m_state = State.Idle;
		// Attributes go back to Default, so a SetAttr call applies to a single event.
		__SetAttr( Attribute.Default );
		RestoreSleepSave();
	}
	public static void Reset()
	{
		if( m_this != null ) {
			m_this.m_cur_evt_obj.Reset();
		}
	}
	
	private IEnumerator SelectSkip()
	{
		// Returns at once if skipping is disabled or if a fade is running or has already covered
		// the screen.
		if( GetEnableAttr( Attribute.EnableSkip ) == false ){
			yield break;
		}
		if( MenuFade.IsPlaying()  != false ||
			MenuFade.IsFadeOut() != false ){
			yield break;
		}

		// Pause stops Update from starting another SelectSkip or ending the event while the dialog
		// is open.
		m_state = State.Pause;

		m_this.m_cur_evt_obj.PauseAnime( true );
		
		MenuYesNoWindow yes_no_win = MenuResourceManager.CreateGameObject<MenuYesNoWindow>( RES_YES_NO_WIN );

		yes_no_win.WinText.text = GameDataManager.SystemText.SearchTextString( "event_skip_dialog" );
		float scale_x = yes_no_win.WinText.relativeSize.x * yes_no_win.WinText.transform.localScale.x;
		Vector3 scale = yes_no_win.WinSpr.transform.localScale;
		// Sizes the window sprite to its text plus 40 units of padding, e.g. relative width 5
		// times scale 20 gives 100, so the scale becomes 140.
		scale.x = scale_x + 40f;
		yes_no_win.WinSpr.transform.localScale = scale;
		if( m_cur_evt_obj.IsLandscape )
		{
			yes_no_win.gameObject.SetActive( true );
			UIAnchor anchor = yes_no_win.GetComponentInChildren<UIAnchor>();
			if( anchor != null ){
				anchor.side = UIAnchor.Side.Center;
			}
			yes_no_win.Window.transform.localPosition = Vector3.zero;
			// Landscape events show the dialog centred and rotated by -90 degrees.
			yes_no_win.Window.transform.localRotation = Quaternion.Euler( new Vector3( 0, 0, -90 ) );
		}
		// The current time scale is captured so the dialog can freeze time while it waits for an
		// answer and restore it on fade-out.
		float time_scale = Time.timeScale;
		yes_no_win.PreWaitYesNoEvent = delegate
		{
			Time.timeScale = 0.0f;
		};
		yes_no_win.FadeOutEvent = delegate
		{
			Time.timeScale = time_scale;
		};
		yes_no_win.gameObject.SetActive( false );
		
		yield return m_coroutiner.StartChild( yes_no_win.ShowWindow() );
		
		// Yes tears the event down; No resumes the animation and returns to Playing.
		if( yes_no_win.Result ){
			m_coroutiner.Start( EventOut() );
		}else{
			m_this.m_cur_evt_obj.PauseAnime( false );
			m_state = State.Playing;
		}
		
		Destroy( yes_no_win.gameObject );
	}
	private void Update()
	{
		// Every coroutine started by this class advances only here, once per frame.
		m_coroutiner.MoveNext();
		// A touch held longer than 0.5 seconds during playback offers the skip dialog, provided
		// the event object still exists and is active.
		if( m_state == State.Playing &&
			InputTouch.GetTouchDuration() > 0.5f ){
			if( m_this.m_cur_evt_obj && m_this.m_cur_evt_obj.gameObject.activeSelf ) {
				m_coroutiner.Start( SelectSkip() );
			}
		}else
		if( m_state == State.Playing ){
			// A destroyed or finished event object ends the event, unless KeepEnd is set.
			if( m_cur_evt_obj == null ||
				m_cur_evt_obj.IsEnd   != false ){
				if( GetEnableAttr( Attribute.KeepEnd ) == false ){
					m_coroutiner.Start( EventOut() );
				}
			}
		}
	}
	/// <summary>
	/// Bit flags combined with | and tested by GetEnableAttr; AllEnable covers the low 16 bits so
	/// that SetAttrBit can clear a flag, and Default sets every flag except KeepEnd.
	/// </summary>
	public enum Attribute
	{
		None							= 0,
		StartScreenFadeOut	= ( 1 << 0 ),
		StartBGMFadeOut			= ( 1 << 1 ),
		EndScreenFadeIn			= ( 1 << 2 ),
		EndBGMFadeIn				= ( 1 << 3 ),
		EnableSkip					= ( 1 << 4 ),
		DisableSceneObj			= ( 1 << 5 ),
		KeepEnd									= ( 1 << 6 ),
		EndScreenFadeOut		= ( 1 << 7 ),
		AllEnable						= ( ( 1 << 16 ) - 1 ),
		Default							= ( StartScreenFadeOut |
                             StartBGMFadeOut |
                             EndScreenFadeIn |
                             EndBGMFadeIn |
                             EnableSkip |
                             DisableSceneObj |
														 EndScreenFadeOut ),
	}
	/// <summary>
	/// Idle, then Ready during EventIn, then Playing, Pause while the skip dialog is open, and
	/// Ending during EventOut, then back to Idle.
	/// </summary>
	private enum State
	{
		Idle,
		Ready,
		Playing,
		Pause,
		Ending,
	}
}
