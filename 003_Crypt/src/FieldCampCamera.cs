/*
 * Drives an orbiting camera rig in which the main camera looks at this object as its pivot, and
 * the pivot's scale or the orthographic size acts as zoom. Move, MoveZoom, MoveFieldOfView and
 * MoveRotationX/Y store a target in an m_next_ field and an offset in the matching m_delta_ field,
 * chosen so target plus offset equals the current value. FixedUpdate shrinks those offsets each
 * step, applies and clamps the result, and IsArrival turns true once the offsets are near zero.
 * Set jumps without easing. Trigger capsules on the main characters and a collider object kept at
 * the camera's position report hits to a callback supplied through SetCameraHittingCallback.
 */
using UnityEngine;

public class FieldCampCamera : MonoBehaviour
{
	/// <summary>
	/// Bundles a position, a two-axis rotation, a zoom and a FOV in one value; the constructor
	/// copies each argument into its field.
	/// </summary>
	public struct CameraState
	{
		public Vector3		position;
		public Vector2		rotation;
		public float		zoom;
		public float		fov;

		public CameraState(Vector3 _position, Vector2 _rotation, float _zoom, float _fov)
		{
			position = _position;
			rotation = _rotation;
			zoom = _zoom;
			fov = _fov;
		}
	};

	/// <summary>
	/// Initialize, FixedUpdate and the FOV members use this camera without a null check; only Zoom
	/// tests it for null.
	/// </summary>
	[SerializeField]
	private Camera m_MainCamra;
	// カメラの移動を無効にします.
	private bool no_move = false;

	/// <summary>
	/// While true, FixedUpdate returns at once, so the rig freezes and pending offsets stop
	/// decaying; ForceUpdate can still run a single step.
	/// </summary>
	public bool NoMove
	{
		get { return no_move; }
		set { no_move = value; }
	}

	/// <summary>
	/// Its FieldCampColliderCamera receives the hit callback, and SyncColliderCamera moves this
	/// object to the camera's world position every step.
	/// </summary>
	[SerializeField]
	private Transform m_cameraController;	// カメラコライダー達の親オブジェクト
	[SerializeField]
	private float m_touchRotSpeed = 1.0f;
	public float touchRotSpeed { get { return m_touchRotSpeed; } }
	[SerializeField]
	private float m_touchUpDownSpeed = 0.05f;
	public float touchUpDownSpeed { get { return m_touchUpDownSpeed; } }
	[SerializeField]
	private float m_touchZoomSpeed = 0.1f;
	public float touchZoomSpeed { get { return m_touchZoomSpeed; } }
	/// <summary>
	/// Full width in degrees of the allowed rotation around m_rotateCenter; ClampAngle allows half
	/// of it on each side, so 100 means center ±50.
	/// </summary>
	[SerializeField]
	private float m_rotateRange = 100.0f;
	public float rotateRange { get { return m_rotateRange; } }
	[SerializeField]
	private float m_rotateCenter = 0.0f;
	public float rotateCenter { get { return m_rotateCenter; } }
	public Camera MainCamera { get { return m_MainCamra; } }
	// カメラの移動の最小FOV.
	[SerializeField]
	private float m_minFOV = 18.0f;
	// カメラの移動の最大FOV.
	[SerializeField]
	private float m_maxFOV = 60.0f;
	// カメラの移動の最小ズームアウト率.
	[SerializeField]
	private float m_minZoom = 1.0f;
	// カメラの移動の最大ズームアウト率.
	[SerializeField]
	private float m_maxZoom = 7.0f;
	// カメラ原点から移動できる最大距離.
	[SerializeField]
	private float m_moveRangeRadius = 5;
	// タッチ判定によるカメラの視点移動or操作の境界線.
	[SerializeField]
	private float m_touchAreaLineY = 190.0f;

	// カメラ視点
	// true: カメラの中心を原点とする移動 false: キャラクターを原点とする移動
	private bool m_is_around_center = true;
	// キャラクターを原点とした移動を行うかどうか.
	private bool m_is_around_charactor = false;
	// 視点を当てるキャラクターのゲームオブジェクト
	private GameObject m_target_chara = null;
	// カメラを動かしにくくさせるトランスフォームの受け皿達
	private Transform[] m_charaTransList = new Transform[3];
	// 前回のスクリーンタッチ.
	private bool	m_pre_touch = false;
	// 前回のスクリーンタッチ座標.
	private Vector2	m_pre_touch_pos;
	// 前回のカメラ移動.
	private bool	m_pre_move;
	// 前回の移動対象キャラクター.
	private int		m_pre_move_chara_index = 0;

	private Vector3		m_default_camera;
	private float		m_center_zoom;
	private float		m_default_fov;

	/// <summary>
	/// Offsets from the targets below for position, zoom, rotation and FOV; UpdateAroundPoint
	/// divides them every step and applies target plus offset, so they fade toward zero.
	/// </summary>
	private Vector3	m_delta_position = Vector3.zero;
	private float	m_delta_zoom = 0.0f;
	private Vector2	m_delta_rotation = Vector2.zero;
	private Vector3	m_delta_camera = Vector3.zero;
	private float	m_delta_fov = 0.0f;

	/// <summary>
	/// Targets the rig eases toward; Set writes them directly, and the Move methods pair each
	/// target with an offset.
	/// </summary>
	private Vector3	m_next_position = Vector3.zero;
	private float	m_next_zoom = 0.0f;
	private Vector2	m_next_rotation = Vector2.zero;
	private Vector3	m_next_camera = Vector3.zero;
	private float	m_next_fov;

	/// <summary>
	/// Written by EventTouchBackGround and read by CheckTouchCameraArea; it keeps the last reported
	/// state until the next event.
	/// </summary>
	private bool	m_is_press_back = false;

	// カメラのズーム値に直接アクセスする.
	public float Zoom 
	{
		get
		{
			// Orthographic cameras use orthographicSize as the zoom; otherwise the pivot's z scale
			// holds it.
			if (m_MainCamra != null && m_MainCamra.orthographic)
			{
				return m_MainCamra.orthographicSize;
			}
			return transform.localScale.z;
		}
		private set
		{
			if (m_MainCamra != null && m_MainCamra.orthographic)
			{
				m_MainCamra.orthographicSize = value;
			}
			else
			{
				// Scales z by the zoom and y by a tenth of it, e.g. zoom 7 gives a scale of (1,
				// 0.7, 7).
				transform.localScale = new Vector3(1, value * 0.1f, value);
			}
		}
	}

	// カメラのFOVを0.0~1.0の範囲で返す.
	public float normalFOV
	{
		// Maps the FOV linearly onto the min..max range; with 18 and 60, a FOV of 39 gives 0.5,
		// and values outside the range give results outside 0..1.
		get { return (m_MainCamra.fieldOfView - m_minFOV) / (m_maxFOV - m_minFOV); }
	}
	// カメラのズーム率を0.0~1.0の範囲で返す.
	public float normalZoom
	{
		// With a zoom range of 1..7, Zoom 4 gives 0.5; the setter clamps its input to 0..1 first,
		// so 1.5 sets 7.
		get { return (Zoom - m_minZoom) / (m_maxZoom - m_minZoom); }
		set { Zoom = m_minZoom + (m_maxZoom - m_minZoom) * Mathf.Clamp(value, 0.0f, 1.0f); }
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Initialize()
	{
		// キャラクターにコライダーをつける.
		SetColliderToChara();
		// The camera's starting local position and FOV are recorded before Set and the FOV
		// override below change them.
		m_default_camera = m_MainCamra.transform.localPosition;
		m_next_fov = m_MainCamra.fieldOfView;
		m_default_fov = m_MainCamra.fieldOfView;

		// カメラの視点移動は、予め定めた視点へのジャンプで行うので初期値はゼロでよい.
		Set(Vector3.zero, new Vector2(20, 180), m_maxZoom);
		// The FOV goes straight to 60 with a zero offset, so it does not ease; Set has already
		// placed the pivot at the origin with rotation (20, 180) and full zoom-out.
		m_next_fov = 60;
		m_delta_fov = 0;
		m_MainCamra.fieldOfView = m_next_fov;
	}

	/// <summary>
	/// カメラによるキャラクタの透視に対してキャラ透視を解除できるコライダーを作る
	/// </summary>
	public void SetColliderToChara()
	{
		// Walks exactly three main-character slots; a missing character or a missing "c_c2"
		// transform leaves that m_charaTransList slot unchanged, which is null at first.
		for (uint i = 0; i < 3; ++i)
		{
			EditChara obj_stock = CharaManager.GetMainChara(i);
			if (obj_stock != null)
			{
				// 取得したゲームオブジェクトから、子以下の全てのゲームオブジェクトを探し出して格納する
				Transform[] t_child = obj_stock.GetComponentsInChildren<Transform>();
				if (t_child != null)
				{
					Transform t_root = GameCharaLogic.Search<Transform>(t_child, "c_c2");	// 胸の真ん中と予測
					if (t_root != null)
					{
						// The capsule is a trigger sized from GameChara: 1.25 times its height and
						// 0.6 times its width, e.g. a height of 1.6 gives 2.0.
						CapsuleCollider cap = GameManager.AddComponentNoDuplication<CapsuleCollider>(t_root.gameObject);

						GameChara gamechara = obj_stock.gameObject.GetComponent<GameChara>();     // キャラクターに貼ってるスクリプト
						cap.height = gamechara.m_charaHeight * 1.25f;	// ちょっと高低差
						cap.radius = gamechara.m_charaWidth * 0.6f;        // ちょっと幅を広げて、透視の際のキャラが視界から見えにくくするため
						cap.isTrigger = true;

						// Stored transforms are what GetCharaFocusPoint returns and where the
						// refresh loops toggle colliders.
						m_charaTransList[i] = t_root;
					}
				}
			}
		}
	}

	/// <summary>
	/// カメラによるキャラクタの透視に対してキャラ透視が解除されているなら戻す
	/// </summary>
	public void Finalize()
	{
		// Undoes SetColliderToChara for the same three slots: it removes the capsule on "c_c2" and
		// turns every child renderer back on. Unity applies Destroy at the end of the frame, and
		// m_charaTransList keeps its entries.
		for (uint i = 0; i < 3; ++i)
		{
			EditChara obj_stock = CharaManager.GetMainChara(i);
			if (obj_stock != null)
			{
				// 取得したゲームオブジェクトから、子以下の全てのゲームオブジェクトを探し出して格納する
				Transform[] t_child = obj_stock.GetComponentsInChildren<Transform>();
				if (t_child != null)
				{
					// カメラによるキャラクタの透視に対してキャラ透視を解除できるコライダーを作る
					Transform t_root = GameCharaLogic.Search<Transform>(t_child, "c_c2");   // 胸の真ん中と予測
					if (t_root != null)
					{
						// 胸の真ん中にカメラ透視に対して調べるコライダーがあったら取る
						CapsuleCollider cap = t_root.gameObject.GetComponent<CapsuleCollider>();
						if (cap != null)
						{
							Destroy(cap);
						}
					}
				}

				// レンダラーの透視を戻す
				Renderer[] all_renderer = obj_stock.gameObject.GetComponentsInChildren<Renderer>();
				if (all_renderer != null)
				{
					foreach (Renderer node_renderer in all_renderer)
					{
						node_renderer.enabled = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// 1か所にのみカメラの向きを向けたい時に、ここを使用する。ドラゴンイベントの際はここを使う.
	/// 急激に動かす場合に使用する.
	/// </summary>
	/// <param name="_position">_position.</param>
	/// <param name="_rotation">_rotation.</param>
	/// <param name="_zoom">_zoom.</param>
	public void Set(Vector3 _position, Vector2 _rotation, float _zoom)
	{
		// Zeroing every offset before writing the targets leaves UpdateAroundPoint nothing to
		// ease, so the jump is immediate; the FOV is left as it is.
		m_delta_position = Vector3.zero;
		m_next_position = _position;
		transform.localPosition = m_next_position;
		m_delta_rotation = Vector2.zero;
		m_next_rotation = _rotation;
		transform.localEulerAngles = m_next_rotation;
		m_delta_zoom = 0.0f;
		m_next_zoom = _zoom;
		Zoom = m_next_zoom;
	}

	/// <summary>
	/// コールバック関数兼、タッチ判定用.
	/// </summary>
	/// <param name="_obj">_obj 判定を取ったオブジェクト</param>
	/// <param name="_is_pressed">_is_pressed trueならば押された瞬間, falseならば離された瞬間.</param>
	public bool EventTouchBackGround(GameObject _obj, bool _is_pressed)
	{
		// Returns true whatever the input; the flag holds the last press or release.
		m_is_press_back = _is_pressed;
		return true;
	}

	/// <summary>
	/// カメラ制御領域のタッチ.
	/// </summary>
	/// <returns><c>true</c>, if touch camera area was checked, <c>false</c> otherwise.</returns>
	public bool CheckTouchCameraArea()
	{
		return m_is_press_back;
	}

	/// <summary>
	/// 上下左右の向きを指定して動かす
	/// </summary>
	/// <param name="_angle_x">上下方向の向き.-90 ~ 90</param>
	public void MoveRotationX(float _angle_x)
	{
		// Takes the shortest signed turn from the current pitch to the request, limits it to just
		// under the range, then clamps the result around m_rotateCenter. With range 100, center 0,
		// pitch 0 and a request of 70, the turn 70 is kept, ClampAngle gives 50, and the offset
		// becomes -50, so the applied pitch starts at 0.
		float new_angle = CalcDeltaAngle(transform.localEulerAngles.x, _angle_x);
		if (m_rotateRange - 0.5f <= Mathf.Abs(new_angle))
		{
			new_angle = (m_rotateRange - 0.5f) * (new_angle < 0 ? -1 : 1);
		}
		m_next_rotation.x = ClampAngle(transform.localEulerAngles.x + new_angle, m_rotateCenter, m_rotateRange);
		m_delta_rotation.x = -CalcDeltaAngle(transform.localEulerAngles.x, m_next_rotation.x);
	}

	/// <summary>
	/// 上下左右の向きを指定して動かす
	/// </summary>
	/// <param name="_angle_y">左右方向の向き.0 ~ 360.0</param>
	public void MoveRotationY(float _angle_y)
	{
		// Yaw is taken as given with no range clamp; the offset is the shortest turn back to the
		// current yaw, so going from 350 to 10 gives an offset of -20 and eases through 0.
		m_next_rotation.y = _angle_y;
		m_delta_rotation.y = -CalcDeltaAngle(transform.localEulerAngles.y, m_next_rotation.y);
	}
	/// <summary>
	/// Ignores gestures with more than one touch. A one-finger vertical drag, scaled by _speed and
	/// negated, raises the targets for the camera's local y and the pivot's world y by the same
	/// amount, with an equal negative offset so both start from their current height.
	/// </summary>
	void MoveCameraUpDown(float _speed)
	{
		if (1 < InputTouch.GetTouchCount())
		{
			return;
		}
		float add_camera_y = -(InputTouch.GetTouchDeltaPos(0) * _speed).y;
		if (add_camera_y != 0)
		{
			m_next_camera.y = m_MainCamra.transform.localPosition.y + add_camera_y;
			m_delta_camera.y = -add_camera_y;
			m_next_position.y = transform.position.y + add_camera_y;
			m_delta_position.y = -add_camera_y;
		}
	}
	/// <summary>
	/// カメラの視野角を指定して動かす
	/// </summary>
	/// <param name="_fov"></param>
	public void MoveFieldOfView(float _fov)
	{
		// The offset is current minus target, so the applied FOV starts where it is;
		// UpdateAroundPoint later clamps it to m_minFOV..m_maxFOV.
		m_next_fov = _fov;
		m_delta_fov = m_MainCamra.fieldOfView - m_next_fov;
	}

	/// <summary>
	/// カメラのズーム倍率（といっても遠近法としては軸の伸縮である）を指定して動かす
	/// </summary>
	/// <param name="_zoom">カメラのズーム倍率</param>
	public void MoveZoom(float _zoom)
	{
		m_next_zoom = _zoom;
		m_delta_zoom = Zoom - m_next_zoom;
	}

	/// <summary>
	/// カメラのズーム倍率を0から1の値で指定して動かす
	/// </summary>
	/// <param name="_zoom_normal">何%の力を倍率に反映させるか</param>
	public void MoveZoomNormal(float _zoom_normal)
	{
		// Maps 0..1 onto m_minZoom..m_maxZoom after clamping, e.g. 0.5 with a range of 1..7 gives
		// 4.
		float zoom = m_minZoom + (m_maxZoom - m_minZoom) * Mathf.Clamp(_zoom_normal, 0.0f, 1.0f);
		MoveZoom(zoom);
	}

	/// <summary>
	/// カメラ位置・FOV・視点を指定して動かす (※ _zoom_normal = 0~1) (※ _fov = degree(度) ) (※ _angle = degree(度) )
	/// </summary>
	/// <param name="_position"></param>
	/// <param name="_zoom_normal"></param>
	/// <param name="_fov"></param>
	/// <param name="_angle"></param>
	public void Move(Vector3 _position, float? _zoom_normal = null, float? _fov = null, float? _angle = null)
	{
		// Position always eases toward _position; the optional values change only when given, and
		// a given angle sets the yaw clamped around m_rotateCenter, unlike MoveRotationY.
		m_next_position = _position;
		m_delta_position = transform.position - m_next_position;
		if (_zoom_normal != null)
		{
			MoveZoomNormal(_zoom_normal.Value);
		}
		if (_fov != null)
		{
			m_next_fov = _fov.Value;
			m_delta_fov = m_MainCamra.fieldOfView - m_next_fov;
		}
		if (_angle != null)
		{
			m_next_rotation.y = ClampAngle(_angle.Value, m_rotateCenter, m_rotateRange);
			m_delta_rotation.y = -CalcDeltaAngle(transform.localEulerAngles.y, m_next_rotation.y);
		}
	}

	public Transform GetCharaFocusPoint(int _index)
	{
		// Other indexes than 0..2 throw; a slot is null where SetColliderToChara found no
		// character or no "c_c2".
		return m_charaTransList[_index];
	}

	public bool IsArrival
	{
		get
		{
			// True only when every position, zoom, FOV, pitch and yaw offset lies strictly within
			// ±0.001; the targets are not compared with the actual transform.
			bool is_arrvial_position = 0.001f > m_delta_position.x && 0.001f > m_delta_position.y && 0.001f > m_delta_position.z
								   && -0.001f < m_delta_position.x && -0.001f < m_delta_position.y && -0.001f < m_delta_position.z;
			bool is_arrvial_zoom = 0.001f > m_delta_zoom && -0.001f < m_delta_zoom;
			bool is_arrvial_fov = 0.001f > m_delta_fov && -0.001f < m_delta_fov;
			bool is_arrvial_angle = 0.001f > m_delta_rotation.x && 0.001f > m_delta_rotation.y && -0.001f < m_delta_rotation.x && -0.001f < m_delta_rotation.y;
			return is_arrvial_position && is_arrvial_zoom && is_arrvial_fov && is_arrvial_angle;
		}
	}

	/// <summary>
	/// カメラ回転の制限を調整する
	/// </summary>
	/// <param name="_center"></param>
	/// <param name="_range"></param>
	public void SetRotateRange(float _center, float _range)
	{
		m_rotateCenter = _center;
		m_rotateRange = _range;
	}
	/// <summary>
	/// Centers the range on the character's world yaw plus 180; a missing character leaves both
	/// values unchanged.
	/// </summary>
	public void SetRotateRange(int _index, float _range)
	{
		EditChara chara = CharaManager.GetMainChara((uint)_index);
		if (chara != null)
		{
			m_rotateCenter = chara.transform.eulerAngles.y + 180;
			m_rotateRange = _range;
		}
	}

	/// <summary>
	/// Runs one FixedUpdate even while NoMove is set, then restores the flag.
	/// </summary>
	public void ForceUpdate()
	{
		bool pre = no_move;
		no_move = false;
		FixedUpdate();
		no_move = pre;
	}

	/// <summary>
	/// カメラ透視対象のオブジェクトにコールバック関数を設定する.
	/// </summary>
	/// <param name="_hit_function">_hit_function.</param>
	public void SetCameraHittingCallback(System.Action<Collider, bool> _hit_function)
	{
		// カメラ透視を阻害するかもしれない対象に設定を行う
		if (m_cameraController != null)
		{
			// Only a FieldCampColliderCamera on the controller object receives the callback; if
			// there is none, nothing is set.
			FieldCampColliderCamera col_camera = m_cameraController.gameObject.GetComponent<FieldCampColliderCamera>();
			if (col_camera != null)
			{
				col_camera.CallbackHitTriggerCollider = _hit_function;
			}
		}
	}

	/// <summary>
	/// Parks the controller far below, toggles each stored character collider off and on, then
	/// returns the controller to the camera's world position, so trigger contacts are evaluated
	/// again.
	/// </summary>
	public void RefreshCharaAndCameraCollider()
	{
		if (m_cameraController != null)
		{
			// カメラと一致した瞬間は判定が通らなくなるので、場外へずらしておく
			m_cameraController.localPosition = new Vector3(0, -2000, 0);

			// キャラクタのトランスフォームとコライダーの距離判定を無効、有効を切り替えることで判定の修正を行う
			if (m_charaTransList != null)
			{
				foreach (Transform t_chara_val in m_charaTransList)
				{
					if (t_chara_val == null)
					{
						continue;
					}

					// キャラクターの透視対策に付けてあるコライダーを取得する
					Collider coll = t_chara_val.GetComponent<Collider>();
					if (coll != null)
					{
						coll.enabled = false;
						coll.enabled = true;
					}
				}
			}

			m_cameraController.localPosition = m_MainCamra.transform.position;
		}

		// Recording the position here lets the next SyncColliderCamera tell whether the camera has
		// moved.
		m_pre_camera_position = m_MainCamra.transform.position;
	}
	/// <summary>
	/// Aims first, so LookAt uses the pivot position from before this step's easing; then it eases
	/// and clamps the rig, and finally it moves the collider object to the camera.
	/// </summary>
	void FixedUpdate()
	{
		if (no_move)
		{
			return;
		}


		// カメラの向きをキャラの方へ向ける/
		m_MainCamra.transform.LookAt(transform);

		UpdateAroundPoint();

		// カメラもどきのコライダー(カメラへ近い、けど丸い判定を持つ)をカメラと同じ位置にあわせる
		SyncColliderCamera();
	}

	/// <summary>
	/// 値を360度を1単位とする回転の値に直す
	/// </summary>
	/// <returns>The off360.</returns>
	/// <param name="_angle">_angle.</param>
	float RoundOff360(float _angle)
	{
		// Wraps the angle into 0..360, e.g. -30 gives 330 and 725 gives 5.
		_angle -= Mathf.Floor(_angle / 360.0f) * 360.0f;
		if (_angle < 0)
		{
			_angle = 360.0f + _angle;
		}
		return _angle;
	}

	/// <summary>
	/// from から to まで回転するとき、最小で進む値を得る(-180 ~ 180[degree])
	/// </summary>
	/// <returns>The delta angle.</returns>
	/// <param name="_from">_from.</param>
	/// <param name="_to">_to.</param>
	float CalcDeltaAngle(float _from, float _to)
	{
		// Wraps the difference into 0..360, then shifts the upper half down, giving a range from
		// -180 to just under 180. From 350 to 10 gives 20, from 10 to 350 gives -20, and an exact
		// half turn gives -180.
		float diffrence = _to - _from;
		diffrence -= Mathf.Floor(diffrence / 360.0f) * 360.0f;
		if (180.0f <= diffrence)	// -180 <= diff && diff <= 180 此処が真ならば真
		{
			diffrence -= 360.0f;
		}
		return diffrence;
	}

	/// <summary>
	/// 値を中心から指定範囲内に収める
	/// </summary>
	/// <returns>The angle.</returns>
	/// <param name="_angle">_angle.</param>
	/// <param name="_range"></param>
	float ClampAngle(float _angle, float _center, float _range)
	{
		// Measures the angle's offset from _center in 0..360 and snaps anything between half the
		// range and the opposite side to the nearer edge. With center 0 and range 100, 70 gives 50
		// and 300 gives 310, while 30 and 320 come back unchanged; unchanged results are returned
		// without wrapping.
		float range = _range * 0.5f;
		float zero = RoundOff360(_angle - _center);
		if (range <= zero && zero < 180)	// center + (_range * 0.5) <= angle <= center + 180
		{
			return RoundOff360(_center + range);
		}
		else
		if (180 <= zero && zero < 360 - range)	// centel + 180 <= angle <= 360
		{
			return RoundOff360(_center - range);
		}

		return _angle;
	}

	/// <summary>
	/// 指定軸の値を範囲に収める
	/// </summary>
	/// <returns>The vector.</returns>
	/// <param name="_vector">_vector.</param>
	/// <param name="_axis">_axis.</param>
	/// <param name="_min">_min.</param>
	/// <param name="_max">_max.</param>
	Vector3 ClampVector(Vector3 _vector, int _axis, float _min, float _max)
	{
		// An axis outside 0..2 returns the zero vector; otherwise only that component is clamped,
		// e.g. a y of 3 with limits 0.01..2 becomes 2.
		if (_axis < 0 || 2 < _axis)
		{
			return Vector3.zero;
		}
		Vector3 t_ans = _vector;
		if (_vector[_axis] < _min)
		{
			t_ans[_axis] = _min;
		}
		if (_max < _vector[_axis])
		{
			t_ans[_axis] = _max;
		}
		return t_ans;
	}

	/// <summary>
	/// The camera's world position as seen at the end of the last sync or refresh.
	/// </summary>
	private Vector3	m_pre_camera_position;

	// カメラスティックが動いた後のカメラもどきの座標変更
	void SyncColliderCamera()
	{
		if (m_cameraController != null)
		{
			// 透視対策用のコンポーネントを入れているモノをカメラの軌跡に合わせる
			m_cameraController.localPosition = m_MainCamra.transform.position;

			// カメラが前回と同じ位置にあるタイミングで、
			// キャラクタのトランスフォームとコライダーの距離判定を無効、有効を切り替えることで判定の修正を行う
			if (m_pre_camera_position == m_MainCamra.transform.position)
				if (m_charaTransList != null)
				{
					foreach (Transform t_chara_val in m_charaTransList)
					{
						if (t_chara_val == null)
						{
							continue;
						}

						// キャラクターの透視対策に付けてあるコライダーを取得する
						Collider coll = t_chara_val.GetComponent<Collider>();
						if (coll != null)
						{
							coll.enabled = false;
							coll.enabled = true;
						}
					}
				}
		}

		// Stored even when no controller is set, so the next comparison always uses the previous
		// step.
		m_pre_camera_position = m_MainCamra.transform.position;
	}

	// 中央にて、回す
	void UpdateAroundPoint()
	{
		// 通常の回転カメラの移動動作
		float slowdown = 0 < InputTouch.GetTapCount(0) ? 1.0f : 0.35f;	// タッチ時は急な動作、通常は緩やかな動作
		float _delta_slowdown = 1.0f + Time.deltaTime * 30.0f * slowdown;

		// 加算値を減衰
		m_delta_position /= _delta_slowdown;
		m_delta_zoom /= _delta_slowdown;
		m_delta_rotation /= _delta_slowdown;
		m_delta_fov /= _delta_slowdown;


		// 動作反映
		Zoom = m_next_zoom + m_delta_zoom;
		transform.position = m_next_position + m_delta_position;
		transform.localEulerAngles = m_next_rotation + m_delta_rotation;
		m_MainCamra.fieldOfView = m_next_fov + m_delta_fov;

		// 動作制限
		transform.position = ClampVector(transform.position, 1, 0.01f, 2.0f);
		m_MainCamra.fieldOfView = Mathf.Clamp(m_MainCamra.fieldOfView, m_minFOV, m_maxFOV);
		Zoom = Mathf.Clamp(Zoom, m_minZoom, m_maxZoom);

		// 見下げる角度の制限.
		{
			// カメラは半径1の球面に張り付いている
			// カメラの現在の高さは sinθ である
			// 見下げる角度αは 球面の赤道から極点までが90度であるため、sinθ の θ = asin(sinθ) = α となる
			float h = transform.localPosition.y;
			float z = Zoom;
			// Worked case: a local height of 1 and a Zoom of 2 give sin 0.5 and an asin of 30
			// degrees. A pitch of 320 gives 360 - 320 = 40, which exceeds 30, so the pitch becomes
			// 330. Heights above Zoom skip the limit.
			float sin = h / z;
			if (sin <= 1) // sinθ = 1 で半径1の球面の最上部
			{ // 見あげる角度には制限をかけない

				// 見下げる角度には制限をかける: C# 仕様における座標系では、Y軸が上負数-3.14rad
				if (180 < transform.localEulerAngles.x)
				{ // asinの結果が期待していた値となる範囲なら、判定を行う

					float result = Mathf.Asin(sin) * Mathf.Rad2Deg;
					if (result < 360 - transform.localEulerAngles.x)
					{ // 現在のカメラの角度から見て、下方向へ向こうとしていた場合に作用する

						transform.localEulerAngles = new Vector3(360 - result, transform.localEulerAngles.y, transform.localEulerAngles.z);    // 値を変更へ
					}
				}
			}
		}

		// カメラを原点から一定距離内に保つ
		Vector2 mov = new Vector2(transform.localPosition.x, transform.localPosition.z);
		// Keeps the pivot's local x and z within m_moveRangeRadius while keeping their direction;
		// with radius 5, (6, 8) becomes (3, 4), and y is untouched.
		if (m_moveRangeRadius < mov.magnitude)
		{
			Vector2 answer = mov.normalized * m_moveRangeRadius;
			transform.localPosition = new Vector3(answer.x, transform.localPosition.y, answer.y);
		}
	}
}
