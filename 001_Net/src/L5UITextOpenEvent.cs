/*
 * Watches touch input and sends OnOpenPanel to m_L5UITextListGameObject when a drag that starts
 * inside a set panel rectangle goes far enough in a set direction. A per-touch state machine moves
 * Idle, Touch, Drag, End and drops back to Idle once no touches remain. The static sm_current is
 * shared by every instance: while an instance's m_AcviveObject is active it holds that slot and
 * does nothing else, other instances skip their updates, and disabling or destroying the holder
 * frees it.
 */
using UnityEngine;


/************************************************************************
 *
 *   ドラッグによるフルスクリーン化処理
 *
 *
 ************************************************************************/
public class L5UITextOpenEvent : MonoBehaviour
{
	public enum Dir
	{
		Left,
		Right,
		Up,
		Down,
	}

	public enum State
	{
		Idle,
		Touch,
		Drag,
		End,
	}


	[SerializeField] private GameObject m_L5UITextListGameObject = null;
	/// <summary>
	/// Top-left corner of the panel in UI coordinates; the test in Update spans right by
	/// m_PanelSize.x and down by m_PanelSize.y.
	/// </summary>
	[SerializeField] private Vector2 m_PanelPos = Vector2.zero;
	[SerializeField] private Vector2 m_PanelSize = Vector2.zero;
	[SerializeField] private float m_DragAmount = 20.0f;
	[SerializeField] private Dir m_ReactionDir = Dir.Down;
	/// <summary>
	/// Widens each direction's 90 degree sector by half this value on each side; 20 makes Down
	/// accept 35 to 145 degrees.
	/// </summary>
	[SerializeField] private float m_PaddingAngle = 0;
	[SerializeField] private GameObject m_AcviveObject = null;

	private UIRoot m_root = null;
	private Vector2 m_touch_pos = Vector2.zero;
	private Vector2 m_move_delta = Vector2.zero;
	private State m_state = State.Idle;


	//-------------------------------------------------

	private static L5UITextOpenEvent sm_current = null;
	

	//-------------------------------------------------

    void OnDestroy()
    {
		if(sm_current==this)
		{
	        sm_current = null;
		}
	}
    void OnDisable()
    {
		if(sm_current==this)
		{
	        sm_current = null;
		}
	}


	//-------------------------------------------------

	void Start()
	{
		m_root = NGUIUtilPos.GetUIRootGameObject(gameObject).GetComponent<UIRoot>();
	}

	void Update()
	{
		if( m_L5UITextListGameObject==null || m_AcviveObject==null )
		{
			return;
		}

		if( sm_current!=null && sm_current!=this )
		{
			return;
		}

		if( m_AcviveObject.activeSelf )
		{
	        sm_current = this;
	        return;
		}
        sm_current = null;

		// Releasing every finger is the only way back to Idle, so End holds until release and one
		// touch triggers at most once.
		if( InputTouch.GetTouchCount() <= 0 )
		{
			m_state  = State.Idle;
			return;
		}

		switch( m_state )
		{
		case State.Idle:
			{
				m_touch_pos = NGUIUtilPos.ScreenPosToNGUIPos(m_root, InputTouch.GetTouchPos(0));
				m_state = State.Touch;
				break;
			}
		case State.Touch:
			{
				// Only the first touch position is tested; if it lies outside the panel the state
				// stays Touch and the same point is retested until release.
				if( m_touch_pos.x >= m_PanelPos.x && m_touch_pos.x <= m_PanelPos.x + m_PanelSize.x &&
					m_touch_pos.y <= m_PanelPos.y && m_touch_pos.y >= m_PanelPos.y - m_PanelSize.y )
				{
					m_move_delta = Vector3.zero;
					m_state = State.Drag;
				}
				break;
			}
		case State.Drag:
			{
				// The y sign is flipped so that dragging downward on screen gives positive y, then
				// scaled by the root's adjust ratio; a straight downward drag gives angle 90,
				// which matches Down.
				m_move_delta += Vector2.Scale(InputTouch.GetTouchDeltaPos(0), new Vector2(1,-1)) * NGUIUtilPos.GetAdjustRation(m_root);
				if( m_move_delta.magnitude > m_DragAmount )
				{
					float angle = Mathf.Atan2(m_move_delta.y, m_move_delta.x) * Mathf.Rad2Deg;

					bool reaction = false;
					switch( m_ReactionDir )
					{
					case Dir.Up:
						if( angle >= (-135.0f - m_PaddingAngle*0.5f) && angle <= (-45.0f + m_PaddingAngle*0.5f) )
						{
							reaction = true;
						}
						break;
					case Dir.Down:
						if( angle >= (45.0f - m_PaddingAngle*0.5f) && angle <= (135.0f + m_PaddingAngle*0.5f) )
						{
							reaction = true;
						}
						break;
					case Dir.Right:
						if( angle >= (-45.0f - m_PaddingAngle*0.5f) && angle <= (45.0f + m_PaddingAngle*0.5f) )
						{
							reaction = true;
						}
						break;
					case Dir.Left:
						// Left spans the wrap at plus or minus 180 degrees, so the two bounds are
						// joined with OR.
						if( angle >= (135.0f - m_PaddingAngle*0.5f) || angle <= (-135.0f + m_PaddingAngle*0.5f) )
						{
							reaction = true;
						}
						break;
					}
					if( reaction )
					{
						m_L5UITextListGameObject.SendMessage("OnOpenPanel", SendMessageOptions.DontRequireReceiver);
					}
					// End is reached even with no reaction, so a drag in another direction still
					// uses up the touch.
					m_state = State.End;
				}
				break;
			}
		case State.End:
			{
				break;
			}
		}
	}
}
