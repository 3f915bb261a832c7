/*
 * Shows an age-setting menu, asks the player to confirm a choice in a yes/no window and stores the
 * confirmed value in PlayDataManager. Button handlers start _OnClick_SettingBtn on a private
 * Coroutiner that only Update advances, so this flow and the Fade animations move one step per
 * frame. While the window is open, SetControl turns off the child colliders. After the answer, the
 * panel either slides back and re-enables input, or stays locked with the state set to Decide.
 * With IsDataTransmission set, the choice is sent through NetTask first and saved only on success.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using Net;

public class MenuAgeSetting : MonoBehaviour
{
	#region フィールド
	/// <summary>
	/// Bits kept together in m_option_flag; each bool property below sets or clears exactly one of
	/// them.
	/// </summary>
	[Flags]
	private enum Option : byte
	{
		LoopMenu				= 0x01,
		IsUseBackDark			= 0x02,
		IsDataTransmission		= 0x04,
	}

	public enum State : int
	{
		Select,		// 選択中
		Decide,		// 決定
	}

	private const string YN_WIN_NAME = "YesNoWindow";

	[SerializeField] private Transform m_btn_root = null;
	[SerializeField] private UIAtlas m_atlas = null;
	[SerializeField] private UISprite[] m_now_select = null;
	[SerializeField] private UILabelGradation m_summary_label = null;
	[SerializeField] private MenuCommonButton[] m_button_set = null;

	private UIPanel m_panel = null;
	private MenuYesNoWindow m_yn_win = null;

	/// <summary>
	/// Filled once in Awake from the child colliders; colliders added after that are not touched by
	/// SetControl.
	/// </summary>
	private List<Collider> m_list_collider;

	/// <summary>
	/// Starts as Select and only becomes Decide after a confirmed choice when LoopMenu is off;
	/// IsBusy reads it.
	/// </summary>
	private State m_state = State.Select;

	private Coroutiner m_coroutine;

	private Action m_OnSelect = null;
	private Action m_OnCancel = null;

	private float m_fade_duration = 0.25f;

	private bool m_use_slide = true;
	private Option m_option_flag = 0;
	/// <summary>
	/// Resting position of m_btn_root; Start places the root here and Fade adds its slide offset on
	/// top of it.
	/// </summary>
	private Vector2 m_btn_root_ofs = Vector2.zero;

	/// <summary>
	/// Taken from the first marker in Awake before the markers are shrunk, then given back to
	/// whichever marker matches the current age.
	/// </summary>
	private Vector3 m_now_select_scale = Vector3.one;

	private bool m_use_current_lock = false;

	// プレイデータとGDD上のenum変換用
	private readonly GDDSettingData.AgeConfigType[] m_age_list = new GDDSettingData.AgeConfigType[] {
		GDDSettingData.AgeConfigType.Free,
		GDDSettingData.AgeConfigType.Light,
	};
	#endregion

	#region プロパティ
	public MenuYesNoWindow YNWin
	{
		set { m_yn_win = value; }
	}

	public UIPanel Panel { get { return m_panel; } }

	public State CurState { get { return m_state; } }

	public float FadeDuration
	{
		get { return m_fade_duration; }
		set { m_fade_duration = value; }
	}

	public bool UseSlide
	{
		get { return m_use_slide; }
		set { m_use_slide = value; }
	}

	public UIAtlas Atlas
	{
		// Reads and writes the serialized atlas's replacement rather than the atlas itself; the
		// getter gives null and the setter does nothing when no atlas is assigned.
		get { return m_atlas ? m_atlas.replacement : null; }
		set { if ( m_atlas ) m_atlas.replacement = value; }
	}

	public UISprite[] NowSelect { get { return m_now_select; } }

	public Action OnSelect
	{
		set { m_OnSelect = value; }
	}

	public Action OnCancel
	{
		set { m_OnCancel = value; }
	}
	
	public bool IsSummaryView
	{
		get { return m_summary_label.enabled; }
		set { m_summary_label.enabled = value; }
	}

	public bool IsLoop
	{
		get { return ( m_option_flag & Option.LoopMenu ) != 0; }
		// Example: with flags 0x06, setting true gives 0x07 and setting false then gives back
		// 0x06.
		set { m_option_flag = value ? ( m_option_flag | Option.LoopMenu ) : ( m_option_flag & ~Option.LoopMenu ); }
	}

	public bool IsUseBackDark
	{
		get { return ( m_option_flag & Option.IsUseBackDark ) != 0; }
		set { m_option_flag = value ? ( m_option_flag | Option.IsUseBackDark ) : ( m_option_flag & ~Option.IsUseBackDark ); }
	}

	public bool IsDataTransmission
	{
		get { return ( m_option_flag & Option.IsDataTransmission ) != 0; }
		set { m_option_flag = value ? ( m_option_flag | Option.IsDataTransmission ) : ( m_option_flag & ~Option.IsDataTransmission ); }
	}

	public Vector2 ButtonRootOffset
	{
		get { return m_btn_root_ofs; }
		set { m_btn_root_ofs = value; }
	}

	public bool IsUseCurrentLock
	{
		get { return m_use_current_lock; }
		set { m_use_current_lock = value; }
	}
	#endregion

	#region メソッド
	private void Awake()
	{
		m_coroutine = new Coroutiner();
		m_list_collider = new List<Collider>();
		m_panel = GetComponent< UIPanel >();
		foreach ( Collider col in GetComponentsInChildren<Collider>() ) {
			m_list_collider.Add( col );
		}

		if ( m_now_select.Length > 0 ) {
			m_now_select_scale = m_now_select[ 0 ].transform.localScale;
		}

		// Every marker starts hidden; Start then shows the one matching the saved age.
		for ( int i = 0; i < m_now_select.Length; i++ ) {
			m_now_select[ i ].alpha = 0.0f;
			m_now_select[ i ].transform.localScale = Vector3.zero;
		}
	}
    
    private void Start()
    {
		UpdateNowSelect( PlayDataManager.AgeConfig );

		if ( m_btn_root ) {
			// z is forced to 0, the same base position that Fade slides from.
			m_btn_root.localPosition = new Vector3( m_btn_root_ofs.x, m_btn_root_ofs.y, 0.0f );
		}
    }

	private void Update()
	{
		m_coroutine.MoveNext();
	}

	private void SetAgeConfigType( GDDSettingData.AgeConfigType _type )
	{
		PlayDataManager.AgeConfig = _type;
	}

	public void SetControl( bool _ctrl )
	{
		foreach ( Collider col in m_list_collider ) {
			col.enabled = _ctrl;
		}
	}

	/// <summary>
	/// Marker n belongs to m_age_list[n], so m_now_select must not hold more entries than the two
	/// in m_age_list.
	/// </summary>
	private void UpdateNowSelect( GDDSettingData.AgeConfigType _type )
	{
		for ( int n = 0; n < m_now_select.Length; n++ ) {
			// Example: for Light, marker 1 gets the saved scale and alpha 1 while marker 0 gets
			// zero scale and alpha 0; a type not in m_age_list hides every marker.
			m_now_select[ n ].transform.localScale = ( m_age_list[ n ] == _type ) ? m_now_select_scale : Vector3.zero;
			m_now_select[ n ].alpha = ( m_age_list[ n ] == _type ) ? 1.0f : 0.0f;

			// 現在の選択中ボタンはロック状態にする
			if ( IsUseCurrentLock && ( m_button_set != null ) && ( n < m_button_set.Length ) ) {
				// The flag is true for buttons whose age differs from _type and false for the
				// current one; indices past m_button_set's length are skipped.
				MenuUtil.ButtonActionLock( m_button_set[n], m_age_list[n] != _type ? true : false );
			}
		}
	}

	private void OnClick_Free()
	{
		m_coroutine.Start( _OnClick_SettingBtn( GDDSettingData.AgeConfigType.Free ) );
	}

	/// <summary>
	/// HighSchool, School and Kids have no entry in m_age_list, so confirming one of them leaves
	/// all markers hidden.
	/// </summary>
	private void OnClick_HighScool()
	{
		m_coroutine.Start( _OnClick_SettingBtn( GDDSettingData.AgeConfigType.HighSchool ) );
	}
	
	private void OnClick_School()
	{
		m_coroutine.Start( _OnClick_SettingBtn( GDDSettingData.AgeConfigType.School ) );
	}
	
	private void OnClick_Kids()
	{
		m_coroutine.Start( _OnClick_SettingBtn( GDDSettingData.AgeConfigType.Kids ) );
	}

	private void OnClick_Light()
	{
		m_coroutine.Start( _OnClick_SettingBtn( GDDSettingData.AgeConfigType.Light ) );
	}

	private IEnumerator _OnClick_SettingBtn( GDDSettingData.AgeConfigType _type )
	{
		print( "_OnClick_SettingBtn:" + _type.ToString() );

		// msg_base is a format string whose {0} receives msg_target when the window text is set
		// below.
		string msg_base = GameDataManager.SystemText.SearchTextString( "ageset_confirm" );
		string msg_target = GameDataManager.SystemText.SearchTextString( "ageset_btn_target2", (int)_type );

		//ダイアログ表示。
		bool click  = false;
		bool result = false;
		// A window set through YNWin is reused; otherwise one is created from MenuResourceManager
		// after waiting at most one frame for it to load, and the coroutine ends with nothing
		// changed if creation or the component lookup fails.
		if ( !m_yn_win ) {
			if (! MenuResourceManager.IsLoadedResource( YN_WIN_NAME ) ) {
				yield return null;
			}
			GameObject obj = MenuResourceManager.CreateGameObject( YN_WIN_NAME );
			if( !obj ) yield break;
			m_yn_win = obj.GetComponent<MenuYesNoWindow>();
			if( !m_yn_win ) yield break;
		}
		m_yn_win.ResetParam();
		m_yn_win.IsAutoDelete = true;
		m_yn_win.Window.transform.localPosition = new Vector3( 320.0f, -530.0f );
		m_yn_win.WinSpr.transform.localScale    = new Vector3( 592.0f, 168.0f, 1.0f );
		m_yn_win.WinText.transform.localScale   = new Vector3( 30.0f, 30.0f, 1.0f );
		m_yn_win.WinText.text = string.Format( msg_base, msg_target );
		// The handler only sets the captured locals; the loop below polls click once per frame, so
		// the answer is handled on a later Coroutiner step.
		m_yn_win.ClickEvent = ( bool x ) => { click = true; result = x; };

		if ( m_use_slide ) {
			FadeOutToLeft( null );
		}
		// The dark back layer is turned on when the panel does not slide away, and also whenever
		// the IsUseBackDark option is set.
		if ( !m_use_slide || ( m_option_flag & Option.IsUseBackDark ) != 0 ) {
			m_yn_win.IsUseBackDark = true;
		}

		if( m_OnSelect != null ) {
			m_OnSelect();
		}
		// Runs on Unity's own coroutine scheduler, not m_coroutine, so the window animates while
		// this coroutine waits.
		StartCoroutine( m_yn_win.ShowWindow() );

		// Input stays off until one of the answer paths below turns it back on; the Decide paths
		// leave it off.
		SetControl( false );

		while (! click) yield return null;
		if( result == true )
		{
			if ( IsDataTransmission == false ) {
				SetAgeConfigType( _type );
				UpdateNowSelect( _type );

				// With LoopMenu the menu returns to selection after saving: OnCancel runs and
				// controls come back once the slide-in ends.
				if ( ( m_option_flag & Option.LoopMenu ) != 0 ) {
					if ( m_OnCancel != null ) {
						m_OnCancel();
					}
					if ( m_use_slide ) {
						FadeInFromLeft( () => {
							SetControl( true );
						} );
					} else {
						SetControl( true );
					}
				} else {
					m_state = State.Decide;
				}
			} else {
				var net_task = new ActionTask();

				// The age code sent is the enum's integer value; the request is polled every frame
				// until NetTask reports it done.
				int task_id = NetTask.Regist( ActionApi.AvatarStored_set_age_cd(
						new AvatarStoredAction.RequestParam_set_age_cd () { age_cd = (int)_type }
				) );
				while ( !NetTask.IsDone( task_id ) ) {
					yield return null;
				}

				AvatarStoredAction.ResponseParam_set_age_cd api_result = ActionApi.AvatarStored_set_age_cdResponse( NetTask.GetResult( task_id ) );
				// Only a successful response changes the saved age and the markers.
				if ( api_result.is_ok ) {
					SetAgeConfigType( _type );
					UpdateNowSelect( _type );
				} else {
					// On failure the message is shown and the coroutine waits until it closes
					// before restoring the panel.
					NetTask.ShowMessageEx( false );
					while ( NetTask.IsShowMessageEx() ) {
						yield return null;
					}
				}
				NetTask.Unregist( task_id );

				// A failed request returns to selection like a No answer, whatever LoopMenu says.
				if ( !api_result.is_ok || ( m_option_flag & Option.LoopMenu ) != 0 ) {
					if ( m_OnCancel != null ) {
						m_OnCancel();
					}
					if ( m_use_slide ) {
						FadeInFromLeft( () => {
							SetControl( true );
						} );
					} else {
						SetControl( true );
					}
				} else {
					m_state = State.Decide;
				}
			}
		}
		else
		{
			//結果がNOなら終了.
			if ( m_OnCancel != null ) {
				m_OnCancel();
			}
			if ( m_use_slide ) {
				FadeInFromLeft( () => {
					SetControl( true );
				} );
			} else {
				SetControl( true );
			}
		}
	}

	/// <summary>
	/// Returns false only after a choice has been decided and the window is closed; with LoopMenu
	/// on, state never becomes Decide, so this stays true.
	/// </summary>
	public bool IsBusy()
	{
		if ( CurState != State.Decide ) {
			return true;
		}
		if ( m_yn_win != null && m_yn_win.IsShow ) {
			return true;
		}
		return false;
	}

	public void SetNowSelectVisibility( bool _bVisible )
	{
		for( int i=0; i<m_now_select.Length; ++i )
		{
			m_now_select[i].gameObject.SetActive( _bVisible );
		}
	}

	/// <summary>
	/// Slides in from 64 units to the right while alpha goes from 0 to 1; controls are re-enabled
	/// before _dlg_end runs, whereas the fade-out variants leave them off.
	/// </summary>
	public void FadeInFromRight( Action _dlg_end )
	{
		SetControl( false );
		m_coroutine.Start(
			Fade( 0.0f, 1.0f,
				new Vector3( 64.0f, 0.0f ),
				Vector3.zero,
				() => {
					SetControl( true );
					if ( _dlg_end != null ) {
						_dlg_end();
					}
				}
			)
		);
	}

	public void FadeInFromLeft( Action _dlg_end )
	{
		SetControl( false );
		m_coroutine.Start(
			Fade( 0.0f, 1.0f,
				new Vector3( -64.0f, 0.0f ),
				Vector3.zero,
				() => {
					SetControl( true );
					if ( _dlg_end != null ) {
						_dlg_end();
					}
				}
			)
		);
	}

	public void FadeOutToRight( Action _dlg_end )
	{
		SetControl( false );
		m_coroutine.Start(
			Fade( 1.0f, 0.0f,
				Vector3.zero,
				new Vector3( 64.0f, 0.0f ),
				() => {
					if ( _dlg_end != null ) {
						_dlg_end();
					}
				}
			)
		);
	}

	public void FadeOutToLeft( Action _dlg_end )
	{
		SetControl( false );
		m_coroutine.Start(
			Fade( 1.0f, 0.0f,
				Vector3.zero,
				new Vector3( -64.0f, 0.0f ),
				() => {
					if ( _dlg_end != null ) {
						_dlg_end();
					}
				}
			)
		);
	}

	private IEnumerator Fade( float _alp_from, float _alp_to, Vector3 _pos_from, Vector3 _pos_to, Action _dlg_end )
	{
		// Without the panel or button root nothing animates and _dlg_end is never called, so
		// controls turned off by the caller stay off.
		if ( !m_panel || !m_btn_root ) {
			yield break;
		}
		Action< object, float > dlg_update = ( object _obj, float _val ) =>
		{
			if ( m_panel ) {
				m_panel.alpha = Mathf.Lerp( _alp_from, _alp_to, _val );
			}
			if ( m_btn_root ) {
				// The slide offset is added to m_btn_root_ofs, so with a zero _pos_to the root
				// ends at its resting offset.
				m_btn_root.localPosition = new Vector3( m_btn_root_ofs.x, m_btn_root_ofs.y, 0.0f ) + Common.Math.LerpDec( _pos_from, _pos_to, _val );
			}
		};
		// Runs as a child of m_coroutine for FadeDuration seconds, with _dlg_end called from the
		// completion callback.
		yield return m_coroutine.StartChild( Enumerator.TimeAnimation( dlg_update, this, FadeDuration, 0.0f, ( object _obj ) => { if ( _dlg_end != null ) { _dlg_end(); } } ) );
	}
	#endregion

}
