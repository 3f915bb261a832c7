/*
 * Moves a camera to frame a BattleChara target and then keeps drifting it around that target.
 * Start sizes the orbit distance from the target's size and the camera's field of view, and picks
 * a first pose. Update then calls whichever phase method m_camera_update holds: first an approach
 * phase, then an attack phase that keeps choosing random nearby poses. TargetObject must be
 * assigned before Start runs, and the target must carry CharaNullPosCollector.
 */
using UnityEngine;

public class DropFeverCamera : MonoBehaviour {

	#region MyProperty

	public float baseLength = 13f;
	public bool FinishStartFlg { get { return m_finish_start_flg; } }
	public BattleChara TargetObject
	{
		get{ return m_target_object; }
		set{ m_target_object = value; }
	}

	#endregion //MyProperty

	const float CAMERA_MOVE_SECOND = 0.5f;

	private float m_fCameraLerpValue = 0;


	bool m_finish_start_flg = false;
	//プレイヤ-から見て固定となる位置
	Transform m_enemy_trans = null;
	Vector3 m_inti_camera_pos = Vector3.zero;
	Quaternion m_quat_base = Quaternion.identity;
	Vector3 m_pos_camera_set = Vector3.zero;
	Quaternion m_quat_set = Quaternion.identity;
	Vector3 m_target_pos = Vector3.zero;
	float m_rot_value = 0;
	BattleChara m_target_object;
	/// <summary>
	/// The lower bound for baseLength, so small characters are not framed too closely.
	/// </summary>
	readonly float MIN_CAMERA_LENGTH = 10f;
	float m_base_pos_y;
	float m_delta_move_value = 1.1f;
	UPDATE_CAMERA m_camera_update = null;
	CharaNullPosCollector m_null_pos = null;

	delegate void UPDATE_CAMERA();


	// Use this for initialization
	void Start () {

		m_null_pos = m_target_object.gameObject.GetComponent<CharaNullPosCollector>();
		m_enemy_trans = m_target_object.gameObject.transform;
		m_target_pos = m_enemy_trans.position + m_null_pos.GetCameraRefOffset();

		//スタート時の位置に移動しないと画面がちかちかする
		m_inti_camera_pos = this.transform.localPosition;
		m_quat_base = this.transform.localRotation;
		m_rot_value = 0;

		//横と縦を取り出して大きい方を利用する
		float chara_size = m_target_object.charaWidth >= m_target_object.charaHeight ? m_target_object.charaWidth : m_target_object.charaHeight;
		Camera main_cam = GetComponent<Camera>();

		//カメラから距離
		float cal_distance = chara_size;
		// Distance is the larger of width and height times 1.8, then scaled by tan((180 − FOV)/2).
		// For example, size 5 with a 60° FOV gives 9 × tan 60° ≈ 15.6; a result below 10 is raised
		// to 10.
		cal_distance *= (1.8f);


		//半分の角度
		var angl_tan = (180f - main_cam.fieldOfView) * 0.5f;

		var coefficient_value = Mathf.Tan(angl_tan * Mathf.Deg2Rad);

		baseLength = cal_distance * coefficient_value;



		{
			if( baseLength <= MIN_CAMERA_LENGTH ){
				baseLength = MIN_CAMERA_LENGTH;
			}

			Quaternion born_quat = m_target_object.transform.localRotation;
			//測定部分の作成
			Quaternion null_qua  = born_quat * Quaternion.AngleAxis(m_null_pos.GetCameraRotY() + m_rot_value, Vector3.up);
			// The y component of the unit vector from the target to the camera's starting
			// position, which keeps the camera's original elevation in the first pose and in later
			// ones.
			m_base_pos_y = (m_inti_camera_pos - m_target_pos).normalized.y;
			Vector3 ref_vec = (Vector3.forward + new Vector3(0f, m_base_pos_y));
			ref_vec = null_qua * ref_vec;

			// The camera is placed baseLength away along a direction that is turned by the
			// target's rotation plus a yaw offset; CalcCameraRotation then aims it at the target.
			m_pos_camera_set = m_target_pos + ref_vec.normalized * baseLength;
			m_quat_set  = CalcCameraRotation(m_target_pos, m_pos_camera_set);
		}
		m_camera_update = UpdateStartCamera;
	}


	void Update()
	{
		if( m_camera_update != null  )
		{
			m_camera_update();
		}
	}

	void UpdateStartCamera()
	{
		if( m_enemy_trans == null )
		{
			return;
		}
		if( m_finish_start_flg == true )
		{
			return;
		}
		// Each frame closes 10% of the remaining gap: 0.1, 0.19, 0.271, … The factor reaches 0.9
		// on the 22nd frame, so this phase's length depends on frame rate.
		MoveCamera(0.1f);
		if( m_fCameraLerpValue >= 0.9f )
		{
			SetNextPos(this.transform.localPosition, this.transform.localRotation);
			m_finish_start_flg = true;
			m_camera_update = UpdateAttackCamera;
		}
	}

	float m_MoveDeltaTime = 0;
	float m_MoveDeltaTimeLimit = 0;
	void UpdateAttackCamera()
	{
		if( m_enemy_trans == null )
		{
			return;
		}


		m_MoveDeltaTime += Time.deltaTime;
		// A new random pose is chosen after a random 0.03–0.6 s, each time starting from wherever
		// the camera currently is.
		if(m_MoveDeltaTime >= m_MoveDeltaTimeLimit)
		{
			SetNextPos(this.transform.localPosition, this.transform.localRotation);
		}
		// The 1% step makes the drift toward each new pose slow, and it is often cut short by the
		// next SetNextPos.
		MoveCamera(0.01f);
	}


	/// <summary>
	/// ターゲットの方を向く角度を計算する
	/// </summary>
	/// <returns>The camera rotation.</returns>
	/// <param name="_trg_pos">Trg position.</param>
	/// <param name="_eye_pos">Eye position.</param>
	Quaternion CalcCameraRotation(Vector3 _trg_pos, Vector3 _eye_pos)
	{
		Vector3 cam_trg_pos = _trg_pos;
		Vector3 eye_pos = _eye_pos;
		Vector3 trg_vec = cam_trg_pos - eye_pos;//視点位置からカメラの距離と向きのベクトルを作成
		Quaternion out_quat = Quaternion.LookRotation( trg_vec );

		return out_quat;
	}

	void MoveCamera( float _move_value )
	{
		m_fCameraLerpValue += (1.0f - m_fCameraLerpValue) * _move_value;
		if( m_fCameraLerpValue >= 1.0f )
		{
			m_fCameraLerpValue = 1.0f;
		}

		this.transform.localPosition = Vector3.Lerp(m_inti_camera_pos, m_pos_camera_set, m_fCameraLerpValue);
		this.transform.localRotation = Quaternion.Lerp(m_quat_base, m_quat_set, m_fCameraLerpValue);
	}


	void SetNextPos(Vector3 _init_pos, Quaternion _quat_base)
	{
		m_inti_camera_pos = _init_pos;
		m_quat_base = _quat_base;
		// Elevation varies randomly within ±m_base_pos_y around the base value, and yaw within
		// ±30° around the collector's camera angle.
		float base_move_val = Random.Range(-m_base_pos_y, m_base_pos_y);
		m_rot_value = Random.Range(-30f, 30f);

		Quaternion born_quat = m_target_object.transform.localRotation;
		//測定部分の作成
		Quaternion null_qua  = born_quat * Quaternion.AngleAxis(m_null_pos.GetCameraRotY() + m_rot_value, Vector3.up);

		Vector3 ref_vec = (Vector3.forward + new Vector3(0, m_base_pos_y + base_move_val) );
		ref_vec = null_qua  * ref_vec;

		m_pos_camera_set = m_target_pos + ref_vec.normalized * baseLength;
		m_quat_set  = CalcCameraRotation(m_target_pos, m_pos_camera_set);

		m_MoveDeltaTime = 0;
		// The blend factor is reset so MoveCamera eases from the current pose toward the new one.
		m_fCameraLerpValue = 0;
		m_MoveDeltaTimeLimit = Random.Range(0.03f, 0.6f);
	}

}
