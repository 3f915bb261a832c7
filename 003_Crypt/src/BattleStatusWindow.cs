/*
 * Slides a panel up through vertical drags and lets it fall back down with accelerating motion.
 * Outside input code calls Drag and Release while the panel is closed or opening. OnDrag arrives
 * as a touch callback on the collider, which is enabled only while the panel is fully open. Update
 * treats m_acc_y as a speed in local units per second for the Opening and Closing states. It snaps
 * the panel either to its rest height m_base_y or to 864 units above it.
 */
using UnityEngine;

public class BattleStatusWindow : MonoBehaviour
{
	/// <summary>
	/// Closed and Opened are resting positions, Drag follows the finger, and Update animates
	/// Opening and Closing.
	/// </summary>
	enum MoveState{
		Closed,
		Closing,
		Drag,
		Opening,
		Opened,
	};
	
    [SerializeField]    private string EventCallbackChangeChara;
    [SerializeField]    private string EventCallbackShowStatus;
    
	private float			m_acc_y;

	private MoveState		m_move_state;
	private float	 		m_elapsed_time;
	private float    		m_last_time;
	private float			m_base_y;
	private BoxCollider		m_collider;

	void Awake ()
	{
		m_acc_y = 0;
		m_move_state = MoveState.Closed;
		m_last_time = Time.time;
		m_base_y = this.transform.localPosition.y;
		m_collider = GetComponent<BoxCollider> ();
		m_collider.enabled = false;
	}
	
	void Update ()
	{
		m_elapsed_time = Time.time - m_last_time;
		m_last_time = Time.time;
		
		switch (m_move_state) {
		case MoveState.Closing:
			// Speed changes by 64 per frame until it passes -2560, so it settles at -2624: 40
			// steps from zero reach -2560, and one more step passes it.
			if (m_acc_y >= -2560) {
				m_acc_y -= 64;
			}

			this.transform.localPosition += new Vector3 (0, m_acc_y * m_elapsed_time, 0);

			if (m_base_y > this.transform.localPosition.y) {
				this.transform.localPosition = new Vector3 (0, m_base_y, 0);
				m_move_state = MoveState.Closed;
			}
			
			break;
		case MoveState.Opening:
			if (m_acc_y <= 2560) {
				m_acc_y += 64;
			}

			this.transform.localPosition += new Vector3 (0, m_acc_y * m_elapsed_time, 0);
			
			// Opened is reached once the panel passes 864 units above rest, and only then can
			// OnDrag close it.
			if( m_base_y + 864 < this.transform.localPosition.y ) {
				this.transform.localPosition = new Vector3 ( this.transform.localPosition.x, m_base_y + 864 );
				m_move_state = MoveState.Opened;
				m_collider.enabled = true;					
			}
			break;
		default:
			break;
		}
    }
	
	public void Drag ( GameObject ref_go, Vector2 v, ref bool end_drag )
	{
		if (m_move_state == MoveState.Drag) {
			this.transform.localPosition += new Vector3 (0, v.y, 0);

			// The panel opens on a fast upward move of more than 30 units per call, or after being
			// dragged more than 80 units above rest. For example, v.y = 40 gives a starting speed
			// of 1200, while a slow drag past the 80-unit line starts at 2560.
			if (v.y > 30f || ( this.transform.localPosition.y > m_base_y + 80 )) {
				m_move_state = MoveState.Opening;
				m_acc_y = v.y * 30f;
				if( v.y < 30f ) {
					m_acc_y = 2560;
				}
				end_drag = true;
			}
		}
		else if (m_move_state == MoveState.Opening) {
			// A faster upward drag while opening only raises the speed and never lowers it.
			if (m_acc_y <= v.y * 30f) {
				m_acc_y = v.y * 30f;
				end_drag = true;
			}
		} else if (m_move_state == MoveState.Closed) {
			m_move_state = MoveState.Drag;
			this.transform.localPosition += new Vector3 (0, v.y, 0);
		}
	}

	public void Release ( GameObject ref_go )
	{
		// Releasing mid-drag before reaching the open threshold lets the panel fall back to rest.
		if (m_move_state == MoveState.Drag) {
			m_move_state = MoveState.Closing;
		}
	}

	#region CollisionCallback
	void OnDrag(Vector2 v)
	{
		if( m_move_state == MoveState.Opened ) {
			// A downward swipe of more than 15 units starts closing from zero speed and turns the
			// collider off, so the open panel stops taking touches.
			if( v.y < -15 ) {
				m_move_state = MoveState.Closing;
				m_acc_y = 0;
				m_collider.enabled = false;	
			}
		} else if( m_move_state == MoveState.Closing ) {
			if( m_acc_y >= v.y * 30f ) {
				m_acc_y = v.y * 30f;
			}
		}
	}
    #endregion
}
