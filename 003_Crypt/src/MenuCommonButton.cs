/*
 * Turns the object's press, drag and click events into messages to a receiver object, with shared
 * static state across all buttons. A 0.3 s click guard is restarted by each accepted click, and
 * one pressed button is recorded for exclusion. The same IsEnableClick check decides presses and
 * clicks. While pressed, the button moves by PushOffset over a shadow sprite made in Start. Each
 * frame it re-reads the menu state from its masks and calls the matching status event when that
 * state changes.
 */
using System;
using UnityEngine;

/// <summary>
/// 共通ボタンコンポーネント.
/// Takes the UI events of its object (OnPress, OnClick, OnDrag) and passes them on to Object by
/// SendMessage: MethodName with the button's GameObject on a click, PressMethodName with a PressInfo
/// on a press, DragMethodName with a DragInfo on a drag. A click is refused while the button is
/// locked, while the shared click guard (s_prevent_send_message_span_click) runs, or while its menu
/// mask is not shown; each accepted click starts the guard again.
/// </summary>
public class MenuCommonButton : MonoBehaviour
{
	/// <summary>
	/// 連打防止時間(秒).
	/// </summary>
	public const float PREVENT_EVENT_TIME = 0.3f;

	/// <summary>
	/// 連打防止の残り時間. GameManager が減らす.
	/// </summary>
	public static float s_prevent_send_message_span_click = 0.0f;

	/// <summary>
	/// 押されているボタン (同時押しの排他用).
	/// </summary>
	private static MenuCommonButton s_press_button = null;

	/// <summary>
	/// Sent with PressMethodName on both press and release; m_is_pressed tells which.
	/// </summary>
	public class PressInfo
	{
		public bool			m_is_pressed;
		public GameObject	m_game_object;
	}

	/// <summary>
	/// m_delta is the delta passed to OnDrag, unchanged.
	/// </summary>
	public class DragInfo
	{
		public Vector2		m_delta;
		public GameObject	m_game_object;
	}

	/// <summary>
	/// 画面遷移が確定したボタン (IsChangeMenu).
	/// </summary>
	public class MenuStateReceiver
	{
		/// <summary>
		/// Receivers of OnChangeMenu may set state on this object; PostSendMessageClick reads it
		/// back after the send returns.
		/// </summary>
		public GameObject	obj_button;
		/// <summary>
		/// 受け取り側が決めた遷移先. UNKNOWN のままなら今の状態を変えない.
		/// </summary>
		public GDDPlayerData.MENU_STATE	state = GDDPlayerData.MENU_STATE.UNKNOWN;
	}

	/// <summary>
	/// 押下時に一緒に動くオブジェクト.
	/// </summary>
	[Serializable]
	public class Offset
	{
		/// <summary>
		/// m_Move is subtracted from this transform's starting position while the button is held.
		/// </summary>
		public Transform	m_Transform;
		public Vector2		m_Move;
	}

	/// <summary>
	/// No message is sent while this is null, though a click still plays its sound and restarts the
	/// guard.
	/// </summary>
	[SerializeField] protected GameObject	m_Object = null;
	[SerializeField] private string		m_MethodName = "OnButtonClick";
	[SerializeField] private string		m_PressMethodName = "OnButtonPress";
	[SerializeField] private string		m_DragMethodName = "OnButtonDrag";
	[SerializeField] private UISprite	m_ShadowBase = null;
	/// <summary>
	/// Non-zero turns on both the shadow and the move while pressed.
	/// </summary>
	[SerializeField] private Vector2	m_PushOffset = Vector2.zero;
	[SerializeField] private Offset		m_OffsetData = new Offset();
	[SerializeField] private MenuStateCtrl.MenuMask[]	m_MenuMask = null;
	[SerializeField] private MenuStatusEvent.EventType	m_EventType = MenuStatusEvent.EventType.None;
	/// <summary>
	/// Only stored and returned by this class.
	/// </summary>
	[SerializeField] private string		m_LocalBitFlagID = string.Empty;

	private UISprite	m_shadow = null;
	private UISprite	m_image_sprite = null;
	/// <summary>
	/// Once set, PushPos stops following the current position and the button returns to this stored
	/// point on release.
	/// </summary>
	private bool		m_is_push_pos = false;
	private Vector3		m_push_pos;
	/// <summary>
	/// The Offset transform's rest position, taken once in Start.
	/// </summary>
	private Vector3		m_offset_pos;
	private bool		m_is_pressed = false;
	private bool		m_is_enable_se = true;
	/// <summary>
	/// False forces UpdateMenuState to run the status event again even if the state is the same;
	/// the MenuMask and EventType setters and UpdateLocalBitFlagEvent clear it.
	/// </summary>
	private bool		m_is_state = false;
	private int			m_bag_layer = -1;
	private MenuStateCtrl.MenuState	m_state = MenuStateCtrl.MenuState.Show;

	public GameObject Object { get { return m_Object; } set { m_Object = value; } }
	public string MethodName { get { return m_MethodName; } set { m_MethodName = value; } }
	public string PressMethodName { get { return m_PressMethodName; } set { m_PressMethodName = value; } }
	public string DragMethodName { get { return m_DragMethodName; } set { m_DragMethodName = value; } }
	public UISprite ShadowBase { get { return m_ShadowBase; } set { m_ShadowBase = value; } }
	public UISprite Shadow { get { return m_shadow; } }
	public Vector2 PushOffset { get { return m_PushOffset; } set { m_PushOffset = value; } }
	public Offset OffsetData { get { return m_OffsetData; } }
	public MenuStateCtrl.MenuMask[] MenuMask { get { return m_MenuMask; } set { m_MenuMask = value; m_is_state = false; } }
	public MenuStatusEvent.EventType EventType { get { return m_EventType; } set { m_EventType = value; m_is_state = false; } }
	public object EventParam { get; set; }

	/// <summary>
	/// 押下時の基準位置.
	/// </summary>
	public Vector3 PushPos
	{
		get { return m_is_push_pos ? m_push_pos : transform.localPosition; }
		set { m_push_pos = value; m_is_push_pos = true; }
	}

	/// <summary>
	/// Any one of these four locks makes IsEnableClick fail. IsActionLock also sends clicks to
	/// OnActionLockButtonClickCallback when that callback is set.
	/// </summary>
	public bool IsActionLock { get; set; }
	public bool IsLock { get; set; }
	public bool IsControlLock { get; set; }
	public bool IsButtonLock { get; set; }
	public bool IsDisableClickSE { get; set; }
	public bool IsChangeMenu { get; set; }
	public bool IsUseMenuEventManager { get; set; }
	/// <summary>
	/// 連打防止中でも押せる.
	/// </summary>
	public bool IgnoreExlucdeClick { get; set; }
	/// <summary>
	/// コリジョンを画面全体に広げる.
	/// </summary>
	public bool ColliderFitScreen { get; set; }
	/// <summary>
	/// このボタンが押せるバッグ画面の階層 (-1 はどこでも).
	/// </summary>
	public int BagLayer { get { return m_bag_layer; } set { m_bag_layer = value; } }
	/// <summary>
	/// IsActionLock 中に押されたとき.
	/// </summary>
	public Action<GameObject> OnActionLockButtonClickCallback { get; set; }

	/// <summary>
	/// Both SetEnableSE and IsDisableClickSE must allow it.
	/// </summary>
	public bool IsEnableSE { get { return m_is_enable_se && !IsDisableClickSE; } }

	/// <summary>
	/// メニューマスクから見た今の状態.
	/// </summary>
	public MenuStateCtrl.MenuState MenuState
	{
		// A button without masks always reports Show.
		get { return ( m_MenuMask != null && m_MenuMask.Length > 0 ) ? MenuStateCtrl.GetMenuState( MenuMaskAll ) : MenuStateCtrl.MenuState.Show; }
	}

	/// <summary>
	/// Looked up on every access, not cached.
	/// </summary>
	public BoxCollider ButtonCollider { get { return GetComponent<BoxCollider>(); } }

	public UISprite ImageSprite
	{
		get
		{
			if( m_image_sprite == null )
			{
				// The first UISprite on this object or its children is cached; a null result means
				// the next access searches again.
				m_image_sprite = GetComponentInChildren<UISprite>();
			}
			return m_image_sprite;
		}
	}

	/// <summary>
	/// MenuMask を合わせたもの.
	/// </summary>
	public MenuStateCtrl.MenuMask MenuMaskAll
	{
		get
		{
			// All masks are OR-ed into one value, and an empty or null array gives 0.
			MenuStateCtrl.MenuMask mask = 0;
			if( m_MenuMask != null )
			{
				foreach( MenuStateCtrl.MenuMask m in m_MenuMask )
				{
					mask |= m;
				}
			}
			return mask;
		}
	}

	/// <summary>
	/// 連打防止中かどうか.
	/// </summary>
	public static bool IsExcludeClickFlag()
	{
		return s_prevent_send_message_span_click > 0.0f;
	}

	/// <summary>
	/// 他のボタンが押されている間は true.
	/// </summary>
	public static bool IsExcludeButton()
	{
		return s_press_button != null;
	}

	public void SetButtonLock( bool _lock )
	{
		IsButtonLock = _lock;
	}

	/// <summary>
	/// ボタンを押せなくする.
	/// </summary>
	public void SetStateDisableButton()
	{
		// Sets only the lock and colour; SetButtonLock(false) unlocks but leaves the disabled
		// colour.
		IsButtonLock = true;
		if( ImageSprite != null )
		{
			ImageSprite.color = MenuStateCtrl.BasicColorDisable;
		}
	}

	public void SetEnableSE( bool _enable )
	{
		m_is_enable_se = _enable;
	}

	public void SetLocalBitFlagID( string _id )
	{
		m_LocalBitFlagID = _id;
	}

	public string GetLocalBitFlagID()
	{
		return m_LocalBitFlagID;
	}

	/// <summary>
	/// フラグが変わったので、次の Update でメニュー状態を当て直す.
	/// </summary>
	public void UpdateLocalBitFlagEvent()
	{
		m_is_state = false;
	}

	/// <summary>
	/// ShadowBase の影を作る.
	/// </summary>
	public void CreateShadow()
	{
		// The shadow is made once, and only when ShadowBase is set.
		if( m_shadow != null || m_ShadowBase == null )
		{
			return;
		}
		GameObject obj = new GameObject( "Shadow" );
		obj.layer = m_ShadowBase.gameObject.layer;
		obj.transform.parent = m_ShadowBase.transform.parent;
		// Placed where the button moves when pressed, so the pressed button covers it; with
		// PushOffset (0, 4) it sits 4 units below the base.
		obj.transform.localPosition = m_ShadowBase.transform.localPosition - (Vector3)m_PushOffset;
		obj.transform.localRotation = m_ShadowBase.transform.localRotation;
		obj.transform.localScale = m_ShadowBase.transform.localScale;
		m_shadow = obj.AddComponent<UISprite>();
		m_shadow.atlas = m_ShadowBase.atlas;
		m_shadow.spriteName = m_ShadowBase.spriteName;
		// One depth below the base sprite, so it is drawn behind it.
		m_shadow.depth = m_ShadowBase.depth - 1;
		// Black at half the base sprite's alpha.
		m_shadow.color = new Color( 0.0f, 0.0f, 0.0f, m_ShadowBase.color.a * 0.5f );
		MenuCommonButtonShadow shadow = obj.AddComponent<MenuCommonButtonShadow>();
		shadow.ParentSprite = m_ShadowBase;
	}

	protected virtual void Start()
	{
		// Start makes a shadow only for buttons that move when pressed.
		if( m_PushOffset != Vector2.zero )
		{
			CreateShadow();
		}
		if( m_OffsetData.m_Transform != null )
		{
			// Later moves of this transform are overwritten from this base each time the button is
			// pressed or released.
			m_offset_pos = m_OffsetData.m_Transform.localPosition;
		}
	}

	protected virtual void Update()
	{
		if( ColliderFitScreen && ButtonCollider != null )
		{
			// Runs every frame, so the collider keeps the screen size after it changes.
			ButtonCollider.size = new Vector3( Common.UI.ScreenSize.x, Common.UI.ScreenSize.y, 1.0f );
		}
		UpdateMenuState();
	}

	private void OnDisable()
	{
		// A button disabled while held releases the shared press and its pushed pose; no release
		// message is sent.
		if( s_press_button == this )
		{
			s_press_button = null;
		}
		if( m_is_pressed )
		{
			SetPushed( false );
		}
	}

	/// <summary>
	/// メニュー状態に合わせて見た目を変える.
	/// </summary>
	private void UpdateMenuState()
	{
		if( m_MenuMask == null || m_MenuMask.Length == 0 )
		{
			return;
		}
		MenuStateCtrl.MenuState state = MenuStateCtrl.GetMenuState( MenuMaskAll );
		// The event runs only when the state changes or a reset of m_is_state forces it.
		if( m_is_state && state == m_state )
		{
			return;
		}
		m_is_state = true;
		m_state = state;
		MenuStatusEvent.EventFuncParam param = MenuStatusEvent.GetEventParam( m_EventType );
		// The event functions are indexed by the state's value; an empty entry is skipped.
		if( param != null && param.m_event_func[(int)state] != null )
		{
			param.m_event_func[(int)state]( state, gameObject );
		}
	}

	/// <summary>
	/// 押せる状態かどうか.
	/// </summary>
	protected bool IsEnableClick()
	{
		if( !enabled || IsActionLock || IsLock || IsControlLock || IsButtonLock )
		{
			return false;
		}
		if( !IgnoreExlucdeClick && IsExcludeClickFlag() )
		{
			return false;
		}
		if( BagLayer >= 0 && BagLayer != MenuEventManager.GetCurBagLayer() )
		{
			return false;
		}
		if( m_MenuMask != null && m_MenuMask.Length > 0 )
		{
			MenuStateCtrl.MenuState state = MenuStateCtrl.GetMenuState( MenuMaskAll );
			// Lock still allows a click; every state except Show and Lock refuses it.
			if( state != MenuStateCtrl.MenuState.Show && state != MenuStateCtrl.MenuState.Lock )
			{
				return false;
			}
		}
		return true;
	}

	private void SetPushed( bool _pushed )
	{
		m_is_pressed = _pushed;
		Vector3 move = _pushed ? -(Vector3)m_PushOffset : Vector3.zero;
		if( m_PushOffset != Vector2.zero )
		{
			// The position comes from PushPos and not the current position, so repeated presses do
			// not drift.
			transform.localPosition = PushPos + move;
		}
		if( m_OffsetData.m_Transform != null )
		{
			m_OffsetData.m_Transform.localPosition = m_offset_pos - ( _pushed ? (Vector3)m_OffsetData.m_Move : Vector3.zero );
		}
	}

	protected virtual void OnPress( bool _is_pressed )
	{
		// A press must pass IsEnableClick. A release is handled if this is the recorded pressed
		// button or it still looks pushed, and ignored otherwise.
		if( _is_pressed )
		{
			if( !IsEnableClick() )
			{
				return;
			}
			if( m_PushOffset != Vector2.zero && !m_is_push_pos )
			{
				// The first accepted press stores the rest position that later presses return to.
				PushPos = transform.localPosition;
			}
			// Recorded for IsExcludeButton; OnPress itself does not check it, so a later press
			// takes over.
			s_press_button = this;
		}
		else if( s_press_button == this )
		{
			s_press_button = null;
		}
		else if( !m_is_pressed )
		{
			return;
		}
		SetPushed( _is_pressed );

		if( m_Object != null && !string.IsNullOrEmpty( m_PressMethodName ) )
		{
			PressInfo info = new PressInfo();
			info.m_is_pressed = _is_pressed;
			info.m_game_object = gameObject;
			m_Object.SendMessage( m_PressMethodName, info, SendMessageOptions.DontRequireReceiver );
		}
	}

	protected virtual void OnDrag( Vector2 _delta )
	{
		// Drags are forwarded without any lock or guard check.
		if( m_Object != null && !string.IsNullOrEmpty( m_DragMethodName ) )
		{
			DragInfo info = new DragInfo();
			info.m_delta = _delta;
			info.m_game_object = gameObject;
			m_Object.SendMessage( m_DragMethodName, info, SendMessageOptions.DontRequireReceiver );
		}
	}

	/// <summary>
	/// 押されたことにする (戻るキーなど).
	/// </summary>
	public void ClickSimulate()
	{
		// Goes through the same checks as a real click, including the guard.
		OnClick();
	}

	protected virtual void OnClick()
	{
		// This path skips every other check and does not restart the guard. Without a callback,
		// IsActionLock makes IsEnableClick refuse the click.
		if( IsActionLock && OnActionLockButtonClickCallback != null )
		{
			OnActionLockButtonClickCallback( gameObject );
			return;
		}
		if( !IsEnableClick() )
		{
			return;
		}
		MenuCommonButtonSound snd = GetComponent<MenuCommonButtonSound>();
		if( snd != null && IsEnableSE )
		{
			snd.OnPlayClickSE();
		}
		ExecClickEvent();
		PostSendMessageClick();
		// Restarted after the messages, so any other button is refused for the next 0.3 s unless
		// it sets IgnoreExlucdeClick.
		s_prevent_send_message_span_click = PREVENT_EVENT_TIME;
	}

	/// <summary>
	/// クリックを Object に送る.
	/// </summary>
	protected void ExecClickEvent()
	{
		if( m_Object != null && !string.IsNullOrEmpty( m_MethodName ) )
		{
			m_Object.SendMessage( m_MethodName, gameObject, SendMessageOptions.DontRequireReceiver );
		}
		// Also calls a MenuEventReceiver on this button's own object, in addition to the message
		// to Object.
		if( IsUseMenuEventManager )
		{
			MenuEventReceiver receiver = GetComponent<MenuEventReceiver>();
			if( receiver != null )
			{
				receiver.OnButtonClick( gameObject );
			}
		}
	}

	/// <summary>
	/// クリック後の連絡 (画面遷移の確定).
	/// </summary>
	protected void PostSendMessageClick()
	{
		if( IsChangeMenu && m_Object != null )
		{
			MenuStateReceiver msr = new MenuStateReceiver();
			msr.obj_button = gameObject;
			// SendMessage runs the receivers before returning, so a state set by any of them is
			// visible on the next line; with several receivers the last one to write wins.
			m_Object.SendMessage( "OnChangeMenu", msr, SendMessageOptions.DontRequireReceiver );
			if( msr.state != GDDPlayerData.MENU_STATE.UNKNOWN )
			{
				PlayDataManager.PlayerData.CurMenuState = msr.state;
			}
		}
	}
}
