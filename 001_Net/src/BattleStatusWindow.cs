/*
 * Slides a panel vertically between its starting local Y and 864 units above it through a small
 * state machine. The first Drag call moves it from Closed to Drag, a fast or long upward drag
 * turns Drag into Opening, and Release turns an unfinished drag into Closing. Update animates
 * Opening and Closing with a per-frame speed ramp and snaps to the end position. The box collider
 * is enabled only once the panel is fully opened.
 */
using UnityEngine;

public class BattleStatusWindow : MonoBehaviour {
	private enum MoveState{
		Closed,				//	閉じた状態
		Closing,			//	閉じている状態	
		Drag,				//	ドラッグ
		Opening,			//	開いている状態
		Opened,				//	開いた状態
	}
	//	Y方向加速度
	float m_acc_y;
	//	移動状態
	MoveState m_move_state;
	//	経過時間
	float m_elapsed_time;
	//	処理時の時間
	float m_last_time;
	//	ベースY座標
	float m_base_y;
	//	コライダー
	BoxCollider m_collider;
	[SerializeField]string EventCallbackChangeChara;		// キャラ変更コールバック
	[SerializeField]string EventCallbackShowStatus;			// ステータス表示したとき
	
	//
	private void Awake()
	{
		m_acc_y = 0.0f;
		m_move_state = MoveState.Closed;
		m_last_time = UnityEngine.Time.time;
		m_base_y = transform.localPosition.y;
		m_collider = GetComponent<BoxCollider>();
		m_collider.enabled = false;
	}
	//
	private void Update()
	{
		//	経過時間測定
		m_elapsed_time = UnityEngine.Time.time - m_last_time;
		m_last_time = UnityEngine.Time.time;
		// Speed changes by 64 per frame, not per second, toward a cap near 2560, while the
		// displacement uses real elapsed time.
		switch( m_move_state ){
		case MoveState.Closing:
			//	Y方向に移動
			if( m_acc_y >= -2560 ){
				m_acc_y -= 64;
			}
			transform.localPosition += new Vector3( 0, m_acc_y * m_elapsed_time, 0 );
			//	閉じたら終了
			if( m_base_y > transform.localPosition.y ){
				transform.localPosition = new Vector3( 0, m_base_y, 0 );
				m_move_state = MoveState.Closed;
			}
			break;
		case MoveState.Opening:
			//	Y方向に移動
			if( m_acc_y <= 2560 ){
				m_acc_y += 64;
			}
			transform.localPosition += new Vector3( 0, m_acc_y * m_elapsed_time, 0 );
			//	開いたら終了
			if(864 + m_base_y < transform.localPosition.y ){
				transform.localPosition = new Vector3( transform.localPosition.x, 864 + m_base_y );
				m_move_state = MoveState.Opened;
				m_collider.enabled = true;
			}
			break;
		}
	}
	//
	public void Drag(GameObject ref_go, Vector2 v, ref bool end_drag)
	{
		if( m_move_state == MoveState.Drag ){
			//	移動
			transform.localPosition += new Vector3( 0, v.y );
			// Opens on a flick faster than 30 per call or once dragged more than 80 above the
			// base; e.g. v.y 40 gives speed 1200, but a slow drag past 80 uses 2560.
			if( v.y > 30 || transform.localPosition.y > (m_base_y + 80) ){
				//	開いた状態にする
				//	遷移
				m_move_state = MoveState.Opening;
				//	速度
				m_acc_y = v.y * 30.0f;
				if( v.y < 30 ){
					m_acc_y = 2560;
				}
				// Reports through end_drag that this drag has been consumed.
				end_drag = true;
			}
		}else if( m_move_state == MoveState.Opening ){
			if( m_acc_y <= v.y * 30.0f ){
				m_acc_y = v.y * 30.0f;
				end_drag = true;
			}
		}else if( m_move_state == MoveState.Closed ){
			//	状態を遷移
			m_move_state = MoveState.Drag;
			//	移動
			transform.localPosition += new Vector3( 0, v.y );
		}
	}
	//
	public void Release(GameObject ref_go)
	{
		if( m_move_state == MoveState.Drag ){
			//	閉じさせる
			m_move_state = MoveState.Closing;
		}
	}
	//
	private void OnDrag(Vector2 v)
	{
		if( m_move_state == MoveState.Opened ){
			//	下方向にドラッグしていると
			//	閉じる動作に遷移する
			if( v.y < -15 ){
				//	閉じる
				m_move_state = MoveState.Closing;
				// Closing starts from rest so the downward ramp builds from zero.
				m_acc_y = 0;
				m_collider.enabled = false;
			}
		}else if( m_move_state == MoveState.Closing ){
			if( m_acc_y >= v.y * 30.0f ){
				m_acc_y = v.y * 30.0f;
			}
		}
	}
}
