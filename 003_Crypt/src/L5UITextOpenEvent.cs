/*
 * Watches one touch and, when a drag that began inside a set panel rectangle moves past a
 * threshold in the chosen direction, sends "OnOpenPanel" to the text list object. A static field
 * acts as a lock shared by all instances: while m_AcviveObject is shown, its owner holds the lock
 * and other instances skip input. Each touch steps Idle, Touch, Drag, End, and only releasing
 * every touch returns to Idle.
 */
using UnityEngine;

/// <summary>
/// テキストウインドウを開く処理
/// </summary>
public class L5UITextOpenEvent : MonoBehaviour {
	public enum State
	{
		Idle = 0,	// 待機
		Touch,		// タッチ中
		Drag,		// ドラッグ中
		End,		// 終了
	}

	// 開くときのアクション
	public enum Dir
	{
		Left = 0,
		Right,
		Up,
		Down,
	}
	[SerializeField] private GameObject 	m_L5UITextListGameObject = null;	// アクセスポイントが持ってるTextObjのGameObject
	[SerializeField] private Vector2 		m_PanelPos = Vector2.zero;			// 発動エリアのパネル左上座標
	[SerializeField] private Vector2 		m_PanelSize = Vector2.zero;			// 発動エリアのパネルサイズ
	[SerializeField] private float 			m_DragAmount = 20;					// ドラッグに切り替わるまでの移動量
	[SerializeField] private Dir 			m_ReactionDir = Dir.Down;			// 発動方向
	[SerializeField] private float 			m_PaddingAngle = 0.0f;				// 発動する角度の遊び

	private UIRoot					m_root = null;
	private Vector2 				m_touch_pos = Vector2.zero;
	private Vector2 				m_move_delta = Vector2.zero;
	private State 					m_state = State.Idle;
	[SerializeField] private GameObject	m_AcviveObject = null;	// このオブジェクトが表示中の場合は発動を待機する

	/// <summary>
	/// 開始時に実行する処理.
	/// </summary>
	void Start () 
	{
		m_root = NGUIUtilPos.GetUIRootGameObject(this.gameObject).GetComponent<UIRoot>();
	}

	/// <summary>
	/// Cleared in OnDestroy and OnDisable so a removed or disabled holder does not leave the lock
	/// held.
	/// </summary>
	private static L5UITextOpenEvent sm_current = null;			// 現在動かしているオブジェクトのインスタンス
	/// <summary>
	/// 終了時の処理.
	/// </summary>
	void OnDestroy()
	{
		if( sm_current == this )
		{
			sm_current = null;
		}
	}

	/// <summary>
	/// 無効状態に切り替わった時の処理.
	/// </summary>
	void OnDisable()
	{
		if( sm_current == this )
		{
			sm_current = null;
		}
	}

	/// <summary>
	/// 動作更新.
	/// </summary>
	void Update () 
	{
		if( m_L5UITextListGameObject == null || m_AcviveObject == null )
		{
			return;
		}
		
		if( sm_current != null && sm_current != this )
		{
			return;
		}

		if( m_AcviveObject.activeSelf )
		{
			sm_current = this;			// 開いている間はメッセージウィンドウでフリックしないようロックする
			return;
		}
		else
		{
			sm_current = null;			// ロック解除させる
		}

		// With no touch the state resets, so the next touch starts a new gesture.
		if( InputTouch.GetTouchCount() <= 0 )
		{
			m_state = State.Idle;
			return;
		}

		if( m_state == State.Idle)
		{
			// The start position is stored in NGUI coordinates; the panel hit test runs on the
			// next frame.
			m_touch_pos = NGUIUtilPos.ScreenPosToNGUIPos( m_root, InputTouch.GetTouchPos( 0 ) );
			m_state = State.Touch;
		}
		else if( m_state == State.Touch )
		{
			// m_PanelPos is the top-left corner and the area extends downward, so y must lie
			// between PanelPos.y - PanelSize.y and PanelPos.y. A touch outside stays in Touch
			// until it is released.
			if(		m_touch_pos.x >= m_PanelPos.x && m_touch_pos.x <= m_PanelPos.x + m_PanelSize.x
				&&	m_touch_pos.y <= m_PanelPos.y && m_touch_pos.y >= m_PanelPos.y - m_PanelSize.y )
			{
				m_move_delta = Vector3.zero;
				m_state = State.Drag;
			}
			return;
		}
		else if( m_state == State.Drag )
		{
			// Deltas accumulate with y negated and are scaled by the root ratio, so m_DragAmount
			// is compared in NGUI units.
			m_move_delta += Vector2.Scale( InputTouch.GetTouchDeltaPos( 0 ), new Vector2( 1.0f, -1.0f ) ) * NGUIUtilPos.GetAdjustRation( m_root );
			if( m_move_delta.magnitude > m_DragAmount )
			{
				// Padding widens each 90-degree window by half on each side; for example, padding
				// 20 makes Right cover -55 to 55.
				float angle = Mathf.Atan2( m_move_delta.y, m_move_delta.x ) * Mathf.Rad2Deg;
				bool bFlg = false;
				if( m_ReactionDir == Dir.Up )	
				{
					if( angle >= ( -135.0f - m_PaddingAngle * 0.5f ) && angle <= ( -45.0f + m_PaddingAngle * 0.5f ) )
					{
						bFlg = true;
					}
				}
				else if( m_ReactionDir == Dir.Right )	
				{
					if( angle >= ( -45.0f - m_PaddingAngle * 0.5f ) && angle <= ( 45.0f + m_PaddingAngle * 0.5f ) )
					{
						bFlg = true;
					}
				}
				else if( m_ReactionDir == Dir.Down )	
				{
					if( angle >= ( 45.0f - m_PaddingAngle * 0.5f ) && angle <= ( 135.0f + m_PaddingAngle * 0.5f ) )
					{
						bFlg = true;
					}
				}else if( m_ReactionDir == Dir.Left )	
				{
					// Left spans the ±180 wrap, so its two bounds are joined with OR.
					if( angle >= ( 135.0f - m_PaddingAngle * 0.5f ) || angle <= ( -135.0f + m_PaddingAngle * 0.5f ) )
					{
						bFlg = true;
					}
				}
			
				if( bFlg )
				{
					m_L5UITextListGameObject.SendMessage( "OnOpenPanel", SendMessageOptions.DontRequireReceiver );	// 開くメッセージを送信する
				}

				// End is set whether or not the direction matched, so each gesture can fire at
				// most once.
				m_state = State.End;
			}
		}
	}
}
