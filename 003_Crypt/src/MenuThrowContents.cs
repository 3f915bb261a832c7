/*
 * Turns NGUI press, drag, click and drop callbacks into gesture messages sent by SendMessage to
 * m_Reciver, each carrying an info struct. A press starts a countdown. Update turns Press into
 * Hold when the countdown runs out, or into Throw when the accumulated drag, scaled by the UI
 * ratio, passes AcceptAmount. When dragging is enabled, m_DraggingTarget eases toward the touch
 * and back to its home on release. Dropping on another instance in the same dragging layer swaps
 * their homes. The static sm_current and sm_last are shared by all instances: while one is pressed
 * the others ignore input, and the last one released is the only valid drop source.
 */
using System;
using UnityEngine;

public class MenuThrowContents : MonoBehaviour
{
	//------------------------------------------------------------.
	// 定数.

	// 受付開始時間.
	const float ACCEPT_TIME = 0.25f;		// 0.25秒.

	// アクションとして受け入れる長さ.
	const float ACCEPT_AMOUNT = 40;		// 判定の為の距離.

	//------------------------------------------------------------.
	// 列挙型.

	/// <summary>
	/// 状態
	/// 長押しで、Holdの通知とともにドラッグするのでオブジェクトを投げる状態を
	/// 振る舞いとして名づけました
	/// </summary>
	public enum State
	{
		None	= 0,
		Press	= 1,
		Throw	= 2,
		Hold	= 3,
		/// <summary>
		/// Set only through SetCansel. Update has no branch for it, so no Hold/Throw promotion or
		/// touch tracking happens until the next press, though easing continues.
		/// </summary>
		Cansel	= 4,
	}

	//------------------------------------------------------------.
	// 構造体.

	/// <summary>
	/// クリック情報
	/// </summary>
	public struct ClickInfo
	{
		public MenuThrowContents	m_contents;
	}

	/// <summary>
	/// ドラッグの情報
	/// </summary>
	public struct DragInfo
	{
		public MenuThrowContents	m_contents;
		public Vector2				m_delta;
	}

	/// <summary>
	/// ドロップの情報
	/// </summary>
	public struct DropInfo
	{
		public MenuThrowContents	m_from;
		public MenuThrowContents	m_to;
		/// <summary>
		/// True when the two objects exchanged home positions.
		/// </summary>
		public bool					m_is_swap;
	}

	/// <summary>
	/// ホールドの情報
	/// </summary>
	public struct HoldInfo
	{
		public MenuThrowContents	m_contents;
		public Vector2				m_dir;
		/// <summary>
		/// Length of the accumulated drag before UI ratio scaling.
		/// </summary>
		public float				m_length;
	}

	/// <summary>
	/// プレスの情報
	/// </summary>
	public struct PressInfo
	{
		public MenuThrowContents	m_contents;
		public bool					m_is_pressed;
	}

	/// <summary>
	/// スローの情報
	/// </summary>
	public struct ThrowInfo
	{
		public MenuThrowContents	m_contents;
		public Vector2				m_dir;
		public float				m_length;
	}

	//------------------------------------------------------------.
	// クラス変数.
	[SerializeField] GameObject m_Reciver;
	[SerializeField] bool		m_IsEnableDragging;		// ドラッグが有効?
	[SerializeField] Transform  m_DraggingTarget;		// ドラッグ対象のオブジェクト
	/// <summary>
	/// Home positions are swapped only between instances with the same value.
	/// </summary>
	[SerializeField] int		m_DraggingLayer;		// ドラッグが入れ替わる範囲

	[SerializeField] string		m_OnPressEvent	 = "OnPressEvent";
	[SerializeField] string		m_OnClickEvent	 = "OnClickEvent";
	[SerializeField] string		m_OnDragEvent	 = "OnDragEvent";
	[SerializeField] string		m_OnThrowEvent	 = "OnThrowEvent";
	[SerializeField] string		m_OnHoldEvent	 = "OnHoldEvent";
	[SerializeField] string		m_OnDropEvent	 = "OnDropEvent";
	/// <summary>
	/// Awake overwrites this and m_AcceptAmount with the constants, so inspector values do not
	/// survive.
	/// </summary>
	[SerializeField] float		m_AcceptTime	 = ACCEPT_TIME;		// 受付開始時間
	[SerializeField] float      m_AcceptAmount	 = ACCEPT_AMOUNT;		// アクションとして受け入れる長さ
	/// <summary>
	/// While dragging, the target's z is pulled back by this amount and the collider center is
	/// pushed to twice it.
	/// </summary>
	[SerializeField] float		m_DraggingDepth  = 100.0f;			// ドラッグした時に奥に移動する量

	private UIRoot   m_ui_root  = null;

	private Vector2         m_move        = Vector2.zero;
	/// <summary>
	/// Ratio from the UI root. It multiplies the drag length before the compare with AcceptAmount.
	/// </summary>
	private float           m_adjust = 0.0f;
	private bool			m_is_press    = false;
	/// <summary>
	/// Countdown to Hold, reset to AcceptTime on each press.
	/// </summary>
	private float			m_accept_time = ACCEPT_TIME;
	private State			m_state       = State.None;

	bool IsLayerCheckPass() {
		return MenuLayerManager.IsObjectEnable( gameObject );
	}
	// static変数.
	static MenuThrowContents sm_current = null;
	/// <summary>
	/// Last released instance. A new press anywhere clears it, and OnDrop accepts only a source
	/// equal to it.
	/// </summary>
	static MenuThrowContents sm_last = null;

	/// <summary>
	/// m_from_pos is the home position; m_target_pos is where Update eases the dragging target to.
	/// </summary>
	private Vector3			m_from_pos = Vector3.zero;
	private Vector3			m_target_pos = Vector3.zero;
	private BoxCollider		m_collider = null;

	/// <summary>
	/// Set when Press becomes Hold or Throw. A drop counts only if the source has it.
	/// </summary>
	private bool			m_is_drag = false;

	//
	// プロパティ
	//

	/** 除外有効 */
	public bool IsEnableExclude { get; set; }
	public GameObject Reciver { get { return m_Reciver; } set { m_Reciver = value; } }

	/** OnClickのイベント名 */
	public string OnClickEvent  { get { return m_OnClickEvent; }	set { m_OnClickEvent = value; } }
	/** OnPressEventのイベント名 */
	public string OnPressEvent  { get { return m_OnPressEvent; }	set { m_OnPressEvent = value; } }
	/** OnDragEventのイベント名 */
	public string OnDragEvent   { get { return m_OnDragEvent; }		set { m_OnDragEvent = value; } }
	/** OnThrowEventのイベント名 */
	public string OnThrowEvent  { get { return m_OnThrowEvent; }	set { m_OnThrowEvent = value; } }
	/** OnHoldEventのイベント名 */
	public string OnHoldEvent	{ get { return m_OnHoldEvent; }		set { m_OnHoldEvent = value; } }
	/** OnDropEventのイベント名 */
	public string OnDropEvent	{ get { return m_OnDropEvent; }		set { m_OnDropEvent = value; } }

	/** 状態*/
	public	State ThrowState		{ get { return m_state; } }

	/// <summary>
	/// 受付開始時間を設定/取得する.
	/// </summary>
	public float AcceptTime
	{
		get { return this.m_AcceptTime; }
		set { this.m_AcceptTime = value; }
	}
	/// <summary>
	/// アクションとして受け入れる長さを設定/取得する.
	/// </summary>
	public float AcceptAmount
	{
		get { return this.m_AcceptAmount; }
		set { this.m_AcceptAmount = value; }
	}
	/// <summary>
	/// ドラッグが有効?
	/// </summary>
	public bool	IsEnableDragging
	{
		get { return this.m_IsEnableDragging; }
		set { this.m_IsEnableDragging = value; }
	}
	/// <summary>
	/// ドラッグ対象のオブジェクト
	/// </summary>
	public Transform DraggingTarget
	{
		get { return this.m_DraggingTarget; }
		set { this.m_DraggingTarget = value; }
	}
	/// <summary>
	/// ドラッグが入れ替わる範囲
	/// </summary>
	public int		DraggingLayer
	{
		get { return this.m_DraggingLayer; }
		set { this.m_DraggingLayer = value; }
	}

	//
	// ゲッターのみ.
	//
	/// <summary>
	/// 移動位置取得
	/// </summary>
	public Vector2 MoveDelta { get { return m_move; } }

	/// <summary>
	/// プレスしているか?
	/// </summary>
	public bool IsPressed { get { return m_is_press; } }

	/// <summary>
	/// Cleared before each click message, so the receiver can set it during SendMessage to stop the
	/// click sound.
	/// </summary>
	bool	m_is_disable_click_se = false;						// TRUEの時はクリック時SEを出さない

	/// <summary>
	/// TRUEの時はクリック時SEを出さない
	/// </summary>
	public	bool	IsDisableClickSE
	{
		get { return m_is_disable_click_se; }
		set { this.m_is_disable_click_se = value; }
	}

	//
	// 関数.
	//

	//--------------------------------.
	// 行動.

	// Unity.

	//--------------------.
	// 初期化.
	void Awake()
	{
		IsEnableExclude = false;
		AcceptTime	= ACCEPT_TIME;
		AcceptAmount= ACCEPT_AMOUNT;
	}
	//------------------.
	// 初期化.
	void Start()
	{
		GameObject ui_root_obj = NGUIUtilPos.GetUIRootGameObject(gameObject);
		if (ui_root_obj != null) {
			m_ui_root  = ui_root_obj.GetComponent<UIRoot>();
		}

		//------------.
		// 調整.
		m_adjust = NGUIUtilPos.GetAdjustRation(m_ui_root);

		// 参照オブジェクトがあれば座標を代入.
		if (m_DraggingTarget != null) {
			// Home is taken once here; call UpdateDraggingBasePos if the target is moved later.
			m_from_pos = m_DraggingTarget.localPosition;
			m_target_pos = m_from_pos;
		}
		m_collider = base.GetComponent<BoxCollider>();
	}
	//-----------------------------.
	// オブジェクトが無効になった時.
	void OnDisable() {
		// Clears the shared slots so a disabled object cannot block the others or act as a drop
		// source.
		if( sm_current == this ) {
			sm_current = null;
		}
		if( sm_last == this ) {
			sm_last = null;
		}
	}
	//-------------------------.
	// オブジェクト破棄時処理.
	void OnDestroy()
	{
		if( sm_current == this ) {
			sm_current = null;
		}
		if( sm_last == this ) {
			sm_last = null;
		}
	}

	/** 除外チェック */
	bool IsCheckExclude {
		// True while a different instance is pressed; this one then ignores click, press and drag.
		get { return sm_current != null && sm_current != this; }
	}

	/** 最終チェック */
	bool IsCheckLast {
		get { return sm_last != null && sm_last == this; }
	}

	//--------------------------------------.
	// 実行するかどうか、クリック出来るかどうか.
	private bool IsCanClick
	{
		get
		{
			// Clicks are blocked during a fade and while the shared click cooldown, set by
			// OnClick, is above zero.
			if(((MenuFade.IsPlaying() == true) || (MenuFade.IsFadeOut() == true))
				||(MenuCommonButton.s_prevent_send_message_span_click > 0f)) {
				return (false);
			}

			return (true);
		}
	}

	//--------------------------------.
	// 実行するかどうか.
	private bool IsCanDragAndDrop
	{
		get
		{
			if((MenuFade.IsPlaying() == true) || (MenuFade.IsFadeOut() == true))
			{
				return (false);
			}

			return (true);
		}
	}

	//------------.
	// アップデート.
	void Update()
	{
		if( m_state == State.Press ) {
			// m is the length of the drag accumulated since the press.
			float m = Vector2.Distance( Vector2.zero, m_move );
			m_accept_time = Mathf.Max( m_accept_time - Time.deltaTime, 0.0f );
            // Hold is checked first, so if the countdown ends in the same frame the threshold is
            // passed, Hold wins.
            if( m_accept_time <= 0.0f ) {
				m_state = State.Hold;
				if( m_Reciver != null && !string.IsNullOrEmpty( m_OnHoldEvent ) ) {
					HoldInfo info;
					info = new HoldInfo();
					info.m_contents = this;
					// A drag under 0.001 gives a zero direction instead of a normalized near-zero
					// vector.
					info.m_dir = ( m > 0.001f ) ? m_move.normalized : Vector2.zero;
					info.m_length = m;
					this.m_Reciver.SendMessage( m_OnHoldEvent, info, SendMessageOptions.DontRequireReceiver );
				}
				m_is_drag = true;
				if( m_IsEnableDragging ) {
					m_collider.center = new Vector3(m_collider.center.x, m_collider.center.y, m_DraggingDepth * 2);
				}
            } else if( m*m_adjust > AcceptAmount ) {
				// With AcceptAmount 40 and a ratio of 1.5, a drag of 27 gives 40.5, which triggers
				// Throw.
				m_state = State.Throw;
				if( m_Reciver != null && !string.IsNullOrEmpty( m_OnThrowEvent ) ) {
					ThrowInfo info;
					info = new ThrowInfo();
					info.m_contents = this;
					info.m_dir = m_move.normalized;
					info.m_length = m;
					m_Reciver.SendMessage( m_OnThrowEvent, info, SendMessageOptions.DontRequireReceiver );
				}
				m_is_drag = true;
				if( m_IsEnableDragging ) {
					m_collider.center = new Vector3(m_collider.center.x, m_collider.center.y, m_DraggingDepth * 2);
				}
			}
		}
		else if( m_state == State.Hold || m_state == State.Throw ) {
			// During Hold or Throw with a touch down, the target follows the first touch,
			// converted to NGUI coordinates and pulled back by m_DraggingDepth.
			if(m_is_drag && InputTouch.GetTouchCount() > 0)
			{
			    if( m_IsEnableDragging && m_DraggingTarget != null ) {
    				// 再計算.
    				Vector2 pos_vec = InputTouch.GetTouchPos(0);
    				Vector2 ngui_pos = NGUIUtilPos.ScreenPosToNGUIPos(m_ui_root, pos_vec);
    				m_target_pos = new Vector3(ngui_pos.x, ngui_pos.y, m_from_pos.z - m_DraggingDepth);
    			}
            }
		}
		// Eases every frame in any state, covering 30% of the remaining gap: 100 away becomes 70,
		// then 49. Once under 1 unit away it snaps to the target.
		if( m_IsEnableDragging && m_DraggingTarget != null ) {
			// １フレーム前 -> 今の位置まで線形補完しながら移動
			Vector3 next_pos = m_target_pos;
			Vector3 last_pos = m_DraggingTarget.transform.localPosition;
			Vector3 current_pos = Vector3.Lerp( last_pos, next_pos, 0.3f );
			if( !object.Equals( next_pos, current_pos ) ) {
				// 差分が小さくなったら、違う座標になることが無いようにめり込み防止.
				if( Vector3.Distance( next_pos, current_pos ) < 1.0f ) {
					m_DraggingTarget.transform.localPosition = next_pos;
				} else {
					m_DraggingTarget.transform.localPosition = current_pos;
				}
			}
		}
	}

	//----------------------.
	// クリック受付時呼ばれる.
	void OnClick() {
		if( !base.enabled || IsCheckExclude ) {
			return;
		}

		// 処理を行うかどうか？
		if (IsCanClick == false)
		{
			return;
		}

		// コンテンツスクロールでドラッグ中だった場合はクリックイベントを起こさないように.
		MenuCommonConveyorContents conveyor_contents = this.GetComponent<MenuCommonConveyorContents>();
		// Clicks are dropped while a conveyor on the same object is scrolling.
		if (conveyor_contents != null)
		{
			// ドラッグ中.
			if (conveyor_contents.IsDragging == true)
			{
				return;
			}
		}

		//------------.
		// 表示物へ.
		if( m_Reciver != null && !string.IsNullOrEmpty( m_OnClickEvent ) ) {
			ClickInfo info;
			info = new ClickInfo();
			info.m_contents = this;
			// Cleared before the message so only this click's receiver decides about the sound.
			m_is_disable_click_se = false;
			m_Reciver.SendMessage( m_OnClickEvent, info, SendMessageOptions.DontRequireReceiver );
			if(!m_is_disable_click_se)
			{
				this.SendMessage("OnPlayClickSE", SendMessageOptions.DontRequireReceiver);
			}
			// Starts the shared cooldown, which blocks clicks through IsCanClick on every
			// instance.
			MenuCommonButton.s_prevent_send_message_span_click = MenuCommonButton.PREVENT_EVENT_TIME;
		}
	}

	//-----------------------------.
	// 押されているか押されていないか.
	// MEMO : 押されている場合true, 押されていない場合false.
	void OnPress(bool _is_pressed)
	{
		// When rejected, m_is_press and the shared slots are left untouched.
		if( !base.enabled || IsCheckExclude || !IsLayerCheckPass() ) {
			return;
		}

		// プレス中.
		this.m_is_press = _is_pressed;

		// 押されている.
		if( _is_pressed ) {
            // This instance becomes the one others defer to, and any pending drop source is
            // cleared.
            sm_current = this;
            sm_last = null;
            // 受付開始.
            m_accept_time = AcceptTime;
			m_state = State.Press;
			m_move = Vector2.zero;
			m_is_drag = false;
		}
		// オブジェクトを離したとき.
		else
		{
            // On release the target eases back home and the collider z returns to 0. The instance
            // is recorded as the source a following OnDrop will accept.
            sm_current = null;
			sm_last = this;
            m_target_pos = m_from_pos;
			m_state = State.None;
			if( m_IsEnableDragging ) {
				m_collider.center = new Vector3(m_collider.center.x, m_collider.center.y, 0);
			}
		}

		//------------.
		// 表示物へ.
		if( m_Reciver != null && !string.IsNullOrEmpty( m_OnPressEvent ) ) {
			PressInfo info;
			info = new PressInfo();
			info.m_contents = this;
			info.m_is_pressed = _is_pressed;
			m_Reciver.SendMessage( m_OnPressEvent, info, SendMessageOptions.DontRequireReceiver );
		}
	}

	//---------------.
	// ドラッグ時送信.
	void OnDrag(Vector2 _delta)
	{
		// Drag deltas are added only while this instance is pressed and no other is current.
		if( !base.enabled || !m_is_press || IsCheckExclude || !IsCanDragAndDrop ) {
			return;
		}

		// 移動情報の取得.
		m_move += _delta;

		//------------.
		// 表示物へ.
		if( m_Reciver != null && !string.IsNullOrEmpty( m_OnDragEvent ) ) {
			DragInfo info;
			info = new DragInfo();
			info.m_contents = this;
			info.m_delta = _delta;
			m_Reciver.SendMessage( m_OnDragEvent, info, SendMessageOptions.DontRequireReceiver );
		}

	}

	//------------------.
	// ドロップ時呼ばれる.
	void OnDrop( GameObject _obj ) {
		// 行動を行うかどうか？
		if (this.IsCanDragAndDrop == false)
		{
			return;
		}

		// _obj is the dragged object; this is the object it was dropped on.
		MenuThrowContents mtc = _obj.GetComponent<MenuThrowContents>();
		if( mtc == null ) {
			return;
		}

		// The source must be enabled, be the last one released, and have reached Hold or Throw.
		if( mtc.enabled && mtc.IsCheckLast && mtc.m_is_drag ) {
			bool is_swap = false;
			// The swap needs dragging enabled on both and equal layers. Each then eases to the
			// other's old home.
			if( m_IsEnableDragging && mtc.IsEnableDragging && m_DraggingLayer == mtc.m_DraggingLayer ) {
				Vector3 tmp = m_from_pos;
				m_from_pos = mtc.m_from_pos;
				m_target_pos = m_from_pos;
				mtc.m_from_pos = tmp;
				mtc.m_target_pos = tmp;
				
				is_swap = true;
			}

			// 通知
			if( mtc.m_Reciver != null && !string.IsNullOrEmpty( mtc.m_OnDropEvent ) ) {
				DropInfo info;
				info = new DropInfo();
				info.m_from = mtc;
				info.m_to = this;
				info.m_is_swap = is_swap;
				mtc.m_Reciver.SendMessage( mtc.m_OnDropEvent, info, SendMessageOptions.DontRequireReceiver );
			}
		}
	}

	//-------------------------.
	// キャンセル.
	public void SetCansel()
	{
		m_state = State.Cansel;
	}

	/// <summary>
	/// ドラッグする基準の点を更新
	/// </summary>
	public void UpdateDraggingBasePos()
	{
		// Re-reads home from the dragging target, which must be set, and stops any pending easing
		// toward the old home.
		m_from_pos = m_DraggingTarget.localPosition;
		m_target_pos = m_from_pos;
	}
}
