/*
 * Moves a character model held under a MenuCommonObject between two points and keeps its animation
 * in step. Setup parents a given model under ModelRootObj, copies the pose of the root's first
 * child (then hidden), scales the model and reads its width. MoveLeaveOffsetPos and
 * MoveReturnOffsetPos start MovePoint, which stores the endpoints and raises m_is_moving; Update
 * then advances the timer, derives a blend rate, places the object, optionally turns the model
 * toward its travel direction, and picks the move or stand animation. The two move calls take
 * turns through m_is_on_button, so a leave must come before a return.
 */
using System.Collections;

using UnityEngine;
using Common;

public class FieldMoveCharaModel : MonoBehaviour
{
	#region definition

	/// <summary>
	/// Base length of one move; MoveTime divides it by m_move_speed_rate, so at rate 1 a move lasts
	/// 0.5 s and at rate 2 it lasts 0.25 s.
	/// </summary>
	private const float DEFAULT_MOVE_TIME = 0.5f;

	#endregion

	#region serialize members

	[SerializeField]
	private MenuCommonObject ShadowObj = null;
	[SerializeField]
	private MenuCommonObject ModelRootObj = null;

	#endregion

	#region private member

	private MenuCommonObject m_common_object = null;
	private GameObject m_model_obj = null;
	private GameObject m_model_dummy_obj = null;
	/// <summary>
	/// From/to pair written by __SetMovePoint; Update does no positioning while this is still null.
	/// </summary>
	private Vector3 [] m_move_pos = null;
	private float m_move_time_cnt = 0.0f;
	/// <summary>
	/// Blend factor between the two points, capped at 1 in Update; MovePoint resets it to 0 at the
	/// start of each move.
	/// </summary>
	private float m_between_rate = 0.0f;
	private bool m_is_moving = false;
	private bool m_is_setup = false;

	private bool m_is_rotation_move = false;

	private float m_model_width = 1.0f;
	/// <summary>
	/// Applied as a uniform model scale in Setup and also multiplies ModelWidth, e.g. width 1.0
	/// with rate 0.5 reports 0.5.
	/// </summary>
	private float m_model_scale_rate = 0.5f;
	private float m_shadow_scale_rate = 1.0f;
	private Vector3 m_offset_pos = Vector3.zero;

	private float m_move_speed_rate = 1.0f;

	private float m_move_rotation_lerp = 0.2f;

	private float m_rot_center_time = 0.05f;

	/// <summary>
	/// True while the model rests at OffsetPos; a leave needs it true and a return needs it false.
	/// </summary>
	private	bool m_is_on_button = true;
	/// <summary>
	/// Chooses an eased approach (true) or progress linear in time (false); the MoveAnimeName
	/// setter switches it.
	/// </summary>
	private bool m_is_accel_move = true;
	private bool m_is_enable_move = true;

	private string m_stand_anim_name = "std010";
	private string m_move_anime_name = string.Empty;

	private Coroutiner m_coroutiner = new Coroutiner();

	#endregion

	#region property

	public bool IsSetup {
		get { return m_is_setup; }
	}

	public bool IsOnButton {
		get { return m_is_on_button; }
	}

	public float ModelWidth {
		get { return m_model_width * ScaleRate; }
	}

	public float MoveTime {
		get { return DEFAULT_MOVE_TIME / m_move_speed_rate; }
	}

	public string StandAnimeName {
		get { return m_stand_anim_name; }
		set { m_stand_anim_name = value; }
	}

	public string MoveAnimeName {
		get { return m_move_anime_name; }
		set
		{
			m_move_anime_name = value;
			// With a move animation set, progress follows time linearly so the walk matches the
			// distance covered; an empty name switches to the eased approach.
			if (!string.IsNullOrEmpty(m_move_anime_name))
			{
				m_is_accel_move = false;
			}
			else
			{
				m_is_accel_move = true;
			}
		}
	}

	public Vector3 OffsetPos {
		get { return m_offset_pos; }
		set { m_offset_pos = value; }
	}

	public Quaternion Rotation {
		get { return ModelRootObj.OffsetRotation; }
		set { ModelRootObj.OffsetRotation = value; }
	}

	public float ScaleRate {
		get { return m_model_scale_rate; }
		set { m_model_scale_rate = value; }
	}

	public float ShadowScaleRate {
		get { return m_shadow_scale_rate; }
		set { m_shadow_scale_rate = value; }
	}

	public bool IsRotation {
		get { return m_is_rotation_move; }
		set { m_is_rotation_move = value; }
	}

	public bool IsEnableMove {
		get { return m_is_enable_move; }
		set { m_is_enable_move = value; }
	}

	#endregion

	#region method

	/*===================================================*/
	private void Awake()
	{
		m_common_object = gameObject.GetComponent<MenuCommonObject>();
	}

	/*===================================================*/
	private void Update()
	{
		// Ticked before the IsEnableMove check, so the re-centring rotation still runs while
		// movement is disabled.
		m_coroutiner.MoveNext();

		if (!IsEnableMove)
		{
			return;
		}

		if (m_is_moving)
		{
			float add_time = Time.deltaTime;
			m_move_time_cnt += add_time;
			// Clamping the counter ends the move and makes the linear rate exactly 1 on the last
			// frame.
			if (m_move_time_cnt >= MoveTime)
			{
				m_move_time_cnt = MoveTime;
				m_is_moving = false;
			}
		}

		// Scales the easing step to 30 fps frames: at 30 fps each frame closes 20% of the gap (0,
		// 0.2, 0.36, 0.488...), at 60 fps about 10%. The eased rate keeps closing after
		// m_is_moving drops.
		float speed_adjust = Time.deltaTime / 0.0333f;
		if (m_is_accel_move)
		{
			m_between_rate += (1.0f - m_between_rate) * (0.2f * speed_adjust);
		}
		else
		{
			m_between_rate = m_move_time_cnt / MoveTime;
		}

		// A long frame (deltaTime above about 0.17 s) makes the eased step overshoot 1, which this
		// cap catches.
		if (m_between_rate >= 1.0f)
		{
			m_between_rate = 1.0f;
		}

		if (m_move_pos != null)
		{
			Vector3 pos = Vector3.Lerp(m_move_pos[0], m_move_pos[1], m_between_rate);

			if (m_is_rotation_move)
			{
				// Only x and y of the offset are kept, so yaw follows travel on the XY plane; a
				// zero offset falls back to facing down.
				Vector2 direction = pos - m_common_object.Position;
				if (Vector2.Distance(direction, Vector2.zero) < float.Epsilon)
				{
					direction = - Vector2.up;
				}
				Vector2 dir = direction.normalized;
				float now_rot_y = ModelRootObj.OffsetRotation.eulerAngles.y;
				// Example: moving straight down, dir (0,-1), gives Atan2(-1,-0)=-90 plus 90, so
				// yaw 0; moving right, dir (1,0), gives 180+90 = 270.
				float tar_rot_y = Mathf.Atan2(dir.y, - dir.x) * Mathf.Rad2Deg + 90.0f;
				// Closes a fifth of the angle gap each frame, taking the shorter way round; this
				// step is not adjusted for frame rate.
				float lerp_rot_y = Mathf.LerpAngle(now_rot_y, tar_rot_y, m_move_rotation_lerp);

				Quaternion q = Quaternion.Euler(0.0f, lerp_rot_y, 0.0f);
				ModelRootObj.OffsetRotation = q;
			}

			m_common_object.Position = pos;
		}

		__UpdateAnimation();
	}

	/*===================================================*/
	public void Setup(GameObject _model_obj)
	{
		if (_model_obj == null)
		{
			return;
		}
	
		// Any earlier model is destroyed first, so calling Setup again replaces it.
		DestroyModelObj();
		m_model_obj = _model_obj;
		if (m_model_obj == null)
		{
			return;
		}

		// Without a root the model just passed in is destroyed and IsSetup stays false.
		if (ModelRootObj == null)
		{
			DestroyModelObj();
			return;
		}

		Common.Utility.ResetTransform(m_model_obj.transform, ModelRootObj.gameObject.transform);

		Common.Utility.AddComponentNoDuplication<CharaMotEvent>(m_model_obj);

		StartCoroutine(__CoroutineChangeLayer(m_model_obj, this.gameObject.layer));

		// The root's first child serves as a placeholder whose local pose the model takes over.
		m_model_dummy_obj = ModelRootObj.transform.GetChild(0).gameObject;

		if (m_model_dummy_obj != null)
		{
			m_model_dummy_obj.SetActive(false);
		}

		if (ShadowObj != null)
		{
			// Multiplies the current scale, so each further Setup call compounds the shadow size.
			ShadowObj.Scale *= ShadowScaleRate;
		}

		if (m_model_dummy_obj != null)
		{
			m_model_obj.transform.localPosition = m_model_dummy_obj.transform.localPosition;
			m_model_obj.transform.localRotation = m_model_dummy_obj.transform.localRotation;
		}

		m_model_obj.transform.localScale = new Vector3(ScaleRate, ScaleRate, ScaleRate);

		GameCharaLogic chara_logic = Common.Utility.AddComponentNoDuplication<GameCharaLogic>(m_model_obj);
		if (chara_logic != null)
		{
			// If no component comes back, the width keeps its earlier value, 1.0 at first.
			m_model_width = chara_logic.charaWidth;
		}

		m_is_setup = true;
	}

	/*===================================================*/
	public void DestroyModelObj()
	{
		if (m_model_obj != null)
		{
			Destroy(m_model_obj);
			m_model_obj = null;
		}
	}

	/*===================================================*/
	public void MoveLeaveOffsetPos(Vector3 _to)
	{
		if (!IsEnableMove)
		{
			return;
		}

		// Calls made during a move are dropped rather than queued.
		if (!m_is_moving && m_is_on_button)
		{
			m_is_on_button = false;
			// Always starts from OffsetPos, while the return starts from the current local
			// position.
			StartCoroutine(MovePoint(OffsetPos, _to));
		}
	}

	/*===================================================*/
	public void MoveReturnOffsetPos()
	{
		if (!IsEnableMove)
		{
			return;
		}

		if (!m_is_moving && !m_is_on_button)
		{
			m_is_on_button = true;
			StartCoroutine(MovePoint(gameObject.transform.localPosition, OffsetPos));
		}
	}

	/*===================================================*/
	public void PlayRotationCenter()
	{
		m_coroutiner.StartChild(__RotationCenter());
	}

	/*===================================================*/
	private IEnumerator MovePoint(Vector3 _from, Vector3 _to)
	{
		m_is_moving = true;
		m_between_rate = 0.0f;

		// Facing is reset before each move so the turn-toward-travel eases in from the rest pose.
		Rotation = Quaternion.identity;
		__SetMovePoint(new Vector3[] { _from, _to });

		// Update clears m_is_moving once MoveTime has passed; in eased mode the position may still
		// be settling after this.
		while (m_is_moving)
		{
			yield return null;
		}

		if (m_is_rotation_move)
		{
			PlayRotationCenter();
		}

		m_is_moving = false;
	}

	/*===================================================*/
	private IEnumerator __RotationCenter()
	{
		float time = 0.0f;
		while (time < m_rot_center_time)
		{
			// Capping time makes the last step's factor exactly 1; with 0.05 s at 60 fps that is
			// about three frames at 1/3, 2/3 and 1.
			time = Mathf.Min(time + Time.deltaTime, m_rot_center_time);
			float prev = Rotation.eulerAngles.y;
			Rotation = Quaternion.Euler(0.0f, Mathf.LerpAngle(prev, 0.0f, time / m_rot_center_time), 0.0f);
			yield return null;
		}
		Rotation = Quaternion.identity;
	}

	/*===================================================*/
	private void __UpdateAnimation()
	{
		if (m_model_obj == null)
		{
			return;
		}

		Animation anim = m_model_obj.animation;
		if (anim != null)
		{
			// While moving with no move animation set, the empty name returns early and whatever
			// clip is playing continues.
			string anime_name = (m_is_moving) ? (MoveAnimeName) : (StandAnimeName);
			if (string.IsNullOrEmpty(anime_name))
			{
				return;
			}
			if (!anim.IsPlaying(anime_name))
			{
				// Cross-fades only when the clip isn't already playing, so it isn't restarted
				// every frame.
				anim.CrossFade(anime_name, 0.2f);
			}
		}
	}

	/*===================================================*/
	private void __SetMovePoint(Vector3[] _points)
	{
		// Fewer than two points are ignored, leaving the previous endpoints and timer untouched.
		if (_points == null || _points.Length < 2)
		{
			return;
		}

		m_move_pos = _points;
		m_move_time_cnt = 0.0f;
	}

	/*===================================================*/
	private IEnumerator __CoroutineChangeLayer(GameObject _obj, int _layer)
	{
		_obj.SetActive(true);

		EffectAttach attach = _obj.GetComponentInChildren<EffectAttach>();
		while (attach != null && !attach.IsLoaded())
		{
			yield return null;
		}

		// The object may have been destroyed during the wait, which Unity's null check catches.
		if (_obj == null)
		{
			yield break;
		}

		//メインレイヤー変更
		_obj.layer = _layer;

		// Includes the root's own Transform; inactive children are not returned by this overload
		// and keep their layer.
		Transform [] child = _obj.GetComponentsInChildren<Transform>();
		if (child  == null)
		{
			yield break;
		}

		//子も再帰でレイヤー変更
		foreach (Transform c in child)
		{
			c.gameObject.layer = _layer;
		}

		yield break;
	}

	#endregion
}
