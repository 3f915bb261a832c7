/*
 * Turns a one-finger drag into either a yaw rotation of a character transform or a zoom drag
 * forwarded to a receiver object. OnPress clears the accumulated drag and the mode. OnDrag sums
 * movement until it passes a small dead zone, then chooses Rotation for mostly horizontal drags
 * and Zoom for mostly vertical ones, and keeps that choice until the next press. In Rotation,
 * OnDrag sets a target quaternion relative to the current smoothed one, and LateUpdate eases
 * toward it and applies it on top of the rotation saved in Awake.
 */
using UnityEngine;

public class EquipCharaControl : MonoBehaviour
{
	[System.Serializable]
	public enum Mode
	{
		None = 0,
		Rotation = 1,
		Zoom = 2,
	}
	//--------------------------------------------------
	[SerializeField] private Transform m_Transform;

	/// <summary>
	/// Nearest UIRoot above this object, found in Awake; it supplies the ratio that converts raw
	/// drag deltas to UI units.
	/// </summary>
	private UIRoot	m_root;
	private bool	m_is_press;
	private Mode	m_mode;
	private GameObject	m_receiver;

	[SerializeField] private Vector2	m_Scale = Vector2.one;
	[SerializeField] private float		m_MoveLimit = 120.0f;
	[SerializeField] private float		m_MoveCoef = 0.6f;


	private Quaternion	m_target_quat = Quaternion.identity;
	private Quaternion	m_src_quat = Quaternion.identity;
	/// <summary>
	/// Rotation the character had at Awake; drag rotations are composed with it and never replace
	/// it.
	/// </summary>
	private Quaternion	m_save_rot = Quaternion.identity;
	private Vector2		m_move_delta = Vector2.zero;

	private float	m_ctrl_apply_rate = 1.0f;	// 操作量適用率
	//--------------------------------------------------
	public Transform CharaTrans { get { return m_Transform; } set { m_Transform = value; } }
	public GameObject	Receiever { get { return m_receiver; } set { m_receiver = value; } }
	public Vector2 Scale { get { return m_Scale; } set { m_Scale = value; } }
	/// <summary>
	/// Clamped to 0..1 and multiplied into the rotation angle, so 0 freezes rotation while Zoom
	/// drags still pass through.
	/// </summary>
	public float ControlApplyRate { get { return m_ctrl_apply_rate; } set { m_ctrl_apply_rate = Mathf.Clamp01(value); } }

	public System.Action OnDoubleTap { get; set; }
	//---------------------------------------------------------
	private void Awake()
	{
		// UIパネル取得
		for(Transform t = transform; t != null; t = t.parent)
		{
			// Walks up from this object through the topmost transform, taking the first UIRoot found.
			UIRoot u = t.gameObject.GetComponent<UIRoot>();
			if(u != null)
			{
				m_root = u;
				break;
			}
		}
		if(m_Transform != null){
			m_save_rot = m_Transform.localRotation;
		}
	}

	//---------------------------------------------------------
	void	OnPress(bool _pressed)
	{
		// New presses are ignored while disabled, but releases still pass so m_is_press is always
		// cleared.
		if(!enabled && _pressed){
			return;
		}
		if(_pressed){
			m_target_quat = m_src_quat;
			m_move_delta = Vector2.zero;
			// Mode is reset only on press, not on release, so LateUpdate keeps easing toward the
			// last target after the finger lifts.
			m_mode = Mode.None;
		}
		m_is_press = _pressed;
	}
	
	//---------------------------------------------------------
	void OnDrag(Vector2 _delta)
	{
		if(!m_is_press || !enabled){
			return;
		}
		// Multi-touch drags are ignored here.
		if(InputTouch.GetTouchCount() >= 2){
			return;
		}

		if(m_mode == Mode.None){
			m_move_delta += NGUIUtilPos.GetAdjustRation(m_root) * _delta;
			// Dead zone of 10 adjusted units: a summed delta of (6,6) is about 8.5 away from zero,
			// so the mode stays undecided.
			if(Vector2.Distance(m_move_delta, Vector2.zero) < 10.0f){
				return;
			}
			// Angle of the summed drag in degrees, -180..180: (12,-3) gives about -14 and selects
			// Rotation, while (2,15) gives about 82 and selects Zoom.
			float deg = Mathf.Atan2(m_move_delta.y, m_move_delta.x)*Mathf.Rad2Deg;
			if(deg < 45.0f && deg > -45.0f){
				m_mode = Mode.Rotation;		// →
			}else if(deg > 135.0f || deg < -135.0f){
				m_mode = Mode.Rotation;		// ←
			}else if(deg >= 45 && deg <= 135){
				m_mode = Mode.Zoom;			// ↑
			}else if(deg <= -45 && deg >= -135){
				m_mode = Mode.Zoom;			// ↓
			}
		}

		if(m_mode == Mode.Rotation){
			// Delta is scaled by m_Scale / m_MoveCoef: with the defaults (1,1) and 0.6, a 30-unit
			// horizontal drag becomes 50 degrees, which is then clamped to ±m_MoveLimit and
			// multiplied by the apply rate.
			Vector2 delta = Vector2.Scale(NGUIUtilPos.GetAdjustRation(m_root) * _delta, 1.0f/m_MoveCoef * m_Scale);
			float x = Common.Math.Limit(delta.x, -m_MoveLimit, m_MoveLimit) * m_ctrl_apply_rate;

			Vector3 axis = new Vector3(0.0f, 1.0f, 0.0f);
			// The target is built from the current smoothed rotation, so each drag event turns the
			// model relative to where it is now, about the Y axis.
			m_target_quat = m_src_quat * Quaternion.AngleAxis(-x, axis);
		}
		if(m_mode == Mode.Zoom){
			ReceiverSendDrag(_delta);
		}
	}

	//-----------------------------------------------------
	// ダブルタップ
	void OnDoubleClick()
	{
		if(OnDoubleTap != null){
			OnDoubleTap.Invoke();
		}
	}

	//-----------------------------------------------------
	void LateUpdate()
	{
		if(m_mode == Mode.Rotation){
			if(m_Transform == null){
				return;
			}
			// 補正
			float angle = Quaternion.Angle(m_src_quat, m_target_quat);
			// Within 1 degree the rotation snaps to the target and easing stops.
			if(angle <= 1.0f){
				m_src_quat = m_target_quat;
				m_Transform.transform.localRotation = m_src_quat * m_save_rot;
				return;
			}

			// The Slerp factor is m_MoveCoef times deltaTime*30: 0.6 per frame at 30 fps and 0.3
			// at 60 fps, so easing speed does not depend on frame rate.
			float upd = Time.deltaTime*30f;
			Quaternion nqt = Quaternion.Slerp(m_src_quat, m_target_quat, m_MoveCoef * upd);
			m_src_quat = nqt;
			m_Transform.transform.localRotation = m_src_quat * m_save_rot;
		}
	}

	//-----------------------------------------------------
	private void ReceiverSendDrag(Vector2 _delta)
	{
		if(m_receiver == null){
			return;
		}
		MenuCommonButton.DragInfo info = new MenuCommonButton.DragInfo();
		info.m_game_object = this.gameObject;
		info.m_delta = _delta;

		// The receiver gets this object and the raw, unadjusted delta.
		m_receiver.SendMessage("OnControlDrag", info);
	}

	
	//------------------------------------
	public void ResetRotation()
	{
		// Recovers the drag rotation from the transform's current rotation by removing the saved
		// one; setting the target to match stops LateUpdate from easing.
		m_src_quat = m_Transform.transform.localRotation * Quaternion.Inverse(m_save_rot);
		m_target_quat = m_src_quat;
	}

}
