/*
 * Reads touch and mouse input once per frame and serves it to callers through static getters.
 * Update records the mouse position, takes up to eight touch positions with smoothing, counts left
 * clicks that follow each other quickly and adds up how long input is held. The getters mix this
 * stored state with live Input calls, so mouse buttons and the wheel stand in for taps, drags and
 * pinches when no finger is down. Most getters read the first instance registered in Start and
 * return zero when there is none.
 */
using UnityEngine;

/*
 * スワイプ検出をするべー
 * */
public class InputTouch : MonoBehaviour {
	//静的メンバ変数
	private static InputTouch m_this = null;
	/// <summary>
	/// Goes up on each left press and drops back to 0 once mouseClickRangeTime passes without
	/// another press.
	/// </summary>
	private int mouseClickCount;						//ｸﾘｯｸ回数
	private float mouseClickTime;						//ｸﾘｯｸ有効時間
	private bool mousePrevClick;						//前回クリックしたか

	private Vector3 nowMousePos = Vector3.zero;			//今のマウスポジション
	private Vector3 prevMousePos = Vector3.zero;		//前回のマウスポジション

	/// <summary>
	/// Seconds of continuous touch or left-button hold; set back to 0 on the first frame with
	/// neither.
	/// </summary>
	private float touchDuration;						//ﾀｯﾁの継続時間
	/// ピンチイン・ピンチアウトの検出
	/// ドラッグ操作の検出
	public float 	mouseClickRangeTime = 0.2f;			//ｸﾘｯｸ入力有効範囲
	/// <summary>
	/// Share of the old position kept each frame; with 0.6, an old x of 100 and a new x of 200 give
	/// 140.
	/// </summary>
	public float	touchInterpRate = 0.6f;				//ﾀｯﾁ補完率
	public float	mouseRate		= 0.3f;				//マウスのレート
	public float	mouseScrollRate = 100f;				//マウススクロールのレート
	private Vector2[] touchPos;							//ﾀｯﾁのポジション
	private Vector2[] prevTouchPos;						//前回のﾀｯﾁのポジション
	/// <summary>
	/// The clamped touch count from the last Update, and the number of valid entries in touchPos
	/// and prevTouchPos.
	/// </summary>
	private int prevTouchCount;							//前回のﾀｯﾁの数
	/// <summary>
	/// インスタンスを取得します.
	/// </summary>
	public static InputTouch GetInstance()
	{
		return m_this;
	}
	/// <summary>
	/// 初めてUpdateが呼び出される前のフレームで呼び出されます.
	/// </summary>
	public void Start()
	{
		// Eight slots, matching the finger cap applied in Update.
		touchPos = new Vector2[8];
		prevTouchPos = new Vector2[8];
		prevTouchCount = 0;
		
		// マウスの位置を記録する.
		nowMousePos  = Input.mousePosition;
		prevMousePos = Input.mousePosition;
		mousePrevClick = false;

		// Only the first instance registers; later ones leave the static reference alone.
		if( m_this == null ){
			m_this = this;
		}
	}
	/// <summary>
	/// MonoBehaviourが破棄されたときに呼び出されます.
	/// </summary>
	private void OnDestroy()
	{
		// Clears the reference only if this is the registered instance.
		if( m_this == this ){
			m_this = null;
		}
	}
	/// <summary>
	/// ﾀｯﾁ情報を返す
	/// </summary>
	public static Touch GetTouchRaw( int _index )
	{
		return Input.GetTouch( _index );
	}
	/// <summary>
	/// Copies each field of the Unity touch into an L5Touch value.
	/// </summary>
	public static L5Touch GetTouch( int _index )
	{
		L5Touch ret;
		Touch touch = GetTouchRaw( _index );
		ret.deltaPosition = touch.deltaPosition;
		ret.deltaTime = touch.deltaTime;
		ret.fingerId = touch.fingerId;
		ret.phase = touch.phase;
		ret.position = touch.position;
		ret.tapCount = touch.tapCount;
		return ret;
	}
	/// <summary>
	/// タッチ数を取得.
	/// </summary>
	public static int touchCountRaw{
		get{ return Input.touchCount; }
	}
	public static int touchCount{
		get{ return Input.touchCount; }
	}
	/// <summary>
	/// マウスの位置を取得.
	/// </summary>
	public static Vector3 mousePosition {
		get { return Input.mousePosition; }
	}
	public static bool GetMouseButton( int _button ){
		return Input.GetMouseButton( _button );
	}
	public static bool GetMouseButtonDown( int _button ){
		return Input.GetMouseButtonDown( _button );
	}
	public static bool GetMouseButtonUp( int _button ){
		return Input.GetMouseButtonUp( _button );
	}
	/// <summary>
	/// マウスの位置を更新.
	/// </summary>
	public void Update()
	{
		// マウス.
		prevMousePos = nowMousePos;
		nowMousePos  = Input.mousePosition;

		bool touch_switch = false;

		int tch_num = touchCount;
		if( tch_num > 0 ){
			//ﾀｯﾁしてる
			touch_switch = true;

			//指の数
			if( tch_num > 8 ){
				tch_num = 8;
			}

			//ﾀｯﾁ情報を取得する.単純にどこに指があるかだけ
			for( int i = 0; i < tch_num; i++ ){
				L5Touch tch = GetTouch( i );
				
				// Slots by index, not fingerId; an index already held last frame is smoothed, and
				// a new one starts with both positions equal, so its first delta is zero.
				if( i < prevTouchCount ){
					prevTouchPos[i] = touchPos[i];
					//注1:deviceによって性能差があり、数が違い過ぎると位置がずれてしまうので、比率を抑えます.
					touchPos[i] = touchPos[i] * touchInterpRate + tch.position * (1.0f-touchInterpRate);
				}else{
					touchPos[i] = tch.position;
					prevTouchPos[i] = tch.position;
				}
			}
		}else{
			//マウスがクリックされてる.
			bool clicked = (		GetMouseButton( 0 ) ||
			                    	GetMouseButton( 1 ) ||
			                    	GetMouseButton( 2 ) );
			// On the frame a button goes down, the previous position is set to the current one so
			// the first drag delta is zero.
			if( !mousePrevClick && clicked ){
				//マウスの位置を記録する.
				prevMousePos = nowMousePos;
			}
			mousePrevClick = clicked;
		}
		// Becomes 0 on frames without touches, which switches the getters to their mouse
		// fallbacks.
		prevTouchCount = tch_num;

		//MouseをClickを入れる
		if( GetMouseButtonDown( 0 ) ){
			//マウスがクリックされた
			mouseClickCount ++;
			mouseClickTime = 0;
		}else if( mouseClickCount > 0 ){
			mouseClickTime += Time.deltaTime;
			if( mouseClickTime >= mouseClickRangeTime ){//ここで連続check
				//Resetする
				mouseClickCount = 0;
				mouseClickTime = 0;
			}
		}

		//ﾏｳｽが何かのﾎﾞﾀﾝを押してるのなら
		if( (GetMouseButton(0))){
			touch_switch = true;
		}

		if( touch_switch ){
			touchDuration += Time.deltaTime;
		}else{
			touchDuration = 0;
		}
	}
	/// <summary>
	/// タッチ数を取得.
	/// </summary>
	public static int GetTouchCount()
	{
		// With no fingers, the left button counts as one touch and the right button, the middle
		// button or the wheel count as two, so the mouse can drive two-finger gestures.
		int count = m_this ? m_this.prevTouchCount : touchCount;

		//マウスの場合を入れる.
		if( count <= 0 ){
			if( GetMouseButton( 0 ) ){
				count = 1;
			}
			else if( GetMouseButton( 1 ) || GetMouseButton( 2 ) || GetMouseWheel() != 0 ){
				count = 2;
			}
		}
		return count;
	}

	//タッチ位置を取得（マウスに対応）
	public static  Vector2 GetTouchPos( int _index = 0 )
	{
		Vector2 ret = Vector2.zero;
		
		// Touch positions are the smoothed ones; the mouse fallback gives the raw position.
		if( m_this && _index < m_this.prevTouchCount ){
			//前回で使用されたタッチ位置を取る.
			ret = m_this.touchPos[_index];
		}else if( _index < GetTouchCount() ){
			//今現在のマウスのタッチ位置を取る.
			ret.x = mousePosition.x;
			ret.y = mousePosition.y;
		}

		return ret;
	}

	//コール後に前フレームからのタッチ位置の移動量が返る
	public static Vector2 GetTouchDeltaPos( int _index = 0 )
	{
		if( m_this == null ){
			return Vector2.zero;
		}

		Vector2 ret = Vector2.zero;
		if( _index < m_this.prevTouchCount ){
			// 差分を記録する
			ret = m_this.touchPos[_index] - m_this.prevTouchPos[_index];
		}else if( _index < GetTouchCount() ){
			ret.x = m_this.nowMousePos.x - m_this.prevMousePos.x;
			ret.y = m_this.nowMousePos.y - m_this.prevMousePos.y;
			// Mouse deltas are scaled by mouseRate, while touch deltas are not.
			ret *= m_this.mouseRate;
	   }

		return ret;
	}

	//ピンチイン、ピンチアウトの値を取得
	public static float GetPinchInOut()
	{
		if( m_this == null ){
			return 0.0f;
		}

		float ret = 0.0f;
		// Only fingers moving against each other (negative dot product) count; the result is half
		// their relative movement and is negative when finger 0 moves toward finger 1, e.g. moves
		// of +10 and −10 x toward each other give −10.
		if( m_this.prevTouchCount >= 2 ){
			Vector2 v0 = m_this.touchPos[0] - m_this.prevTouchPos[0];
			Vector2 v1 = m_this.touchPos[1] - m_this.prevTouchPos[1];
			float dot = v0.x * v1.x + v0.y * v1.y;
			if( dot < 0.0f ){
				Vector2 n = v1 - v0;
				ret = n.x * n.x + n.y * n.y;
				ret = Mathf.Sqrt( ret ) * 0.5f;
				Vector2 nv = m_this.touchPos[1] - m_this.touchPos[0];
				if( (nv.x * v0.x + nv.y * v0.y) > 0 ){
					ret = -ret;
				}
			}
		}else{
			// Without two touches the wheel axis, scaled by mouseScrollRate, stands in for the
			// pinch.
			ret = GetMouseWheel() * m_this.mouseScrollRate;
		}

		return ret;
	}

	//ピンチ操作しているときの、間の座標の取得.
	public static Vector2 GetPinchCenterPos()
	{
		if( m_this == null ){
			return Vector2.zero;
		}

		// Falls back to the mouse position while the wheel turns, then to the midpoint of the last
		// mouse move while the middle button is held.
		if( m_this.prevTouchCount >= 2 ){
			return Vector2.Lerp( m_this.touchPos[0], m_this.touchPos[1], 0.5f );
		}
		else if( GetMouseWheel() != 0 ){
			return m_this.nowMousePos;
		}
		else if( GetMouseButton( 2 ) ){
			return Vector2.Lerp( m_this.prevMousePos, m_this.nowMousePos, 0.5f );
		}
		return Vector2.zero;
	}

	//２指で同時にドラッグ操作したときの、差分の取得
	public static Vector2 GetTwoTouchDeltaPos()
	{
		if( m_this == null ){
			return Vector2.zero;
		}

		Vector2 ret = Vector2.zero;
		// Tests the live touch count rather than prevTouchCount; only same-direction moves give a
		// delta, the average of both fingers.
		if( touchCount >= 2 ){
			Vector2 v0 = m_this.touchPos[0] - m_this.prevTouchPos[0];
			Vector2 v1 = m_this.touchPos[1] - m_this.prevTouchPos[1];
			float dot = v0.x * v1.x + v0.y * v1.y;
			if( dot > 0.0f ){
				ret = v0 * 0.5f + v1 * 0.5f;
			}
		}else if( GetMouseButton(1) ){
			ret.x = m_this.nowMousePos.x - m_this.prevMousePos.x;
			ret.y = m_this.nowMousePos.y - m_this.prevMousePos.y;
			ret *= m_this.mouseRate;
		}
		return ret;
	}
	//ﾀｯﾌﾟ回数を取得
	public static int GetTapCount( int _index = 0 )
	{
		int ret = 0;
		// Touches report the platform's tap count; the mouse reports the click count only while
		// the left button is held.
		if( _index < touchCount ){
			ret = GetTouch( _index ).tapCount;
		}else if(
			GetMouseButton( 0 ) ){
			ret = m_this ? m_this.mouseClickCount : 0;
		}

		return ret;
	}

	//ﾀｯﾁした時間を取得
	public static float GetTouchDuration()
	{
		// Seconds accumulated by Update.
		return m_this.touchDuration;
	}

	//返り値がプラス：マウスを手前に回した時
	//返り値がマイナス：奥に回した時
	//0:回していない
	public static float GetMouseWheel()
	{
		// Reads Unity's "Mouse ScrollWheel" axis.
		return Input.GetAxis( "Mouse ScrollWheel" );
	}
}
