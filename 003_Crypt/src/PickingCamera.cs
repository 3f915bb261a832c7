/*
 * Moves the camera from a start pose toward CameraTargetTrans once StartFlg is set, and can shake
 * it vertically. Each frame the blend factor closes 10% of its remaining gap per 1/30 s. The move
 * ends when the factor reaches 1 or after 2 seconds, which sets FinishFlg. If OnComplete is set,
 * the camera snaps to the target and the callback runs. CameraShake then oscillates around
 * m_pos_camera_set, the stored start position that the snap moves to the target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ＜概要＞
///  ピッキングゲーム用カメラ
///  2秒で開始時のカメラから終了時のカメラに移り変わる
/// </summary>

public class PickingCamera : MonoBehaviour 
{
	private const float CAMERA_MOVE_SECOND = 2f;	//カメラの移動には2秒かかる

	//時間
	private float m_fCameraTime = 0;

	//Lerp値
	private float m_fCameraLerpValue = 0;
	
	//動き許可するフラグ
	private bool m_is_start = false;

	//終了時のカメラ
	private Transform m_camera_target;

	//カメラの開始位置
	private Vector3 m_pos_camera_set = Vector3.zero;
	private Quaternion m_quat_set = Quaternion.identity;

	//終了フラグ
	private bool m_finish_flg;
	public bool FinishFlg { get { return m_finish_flg; } }

	public Transform CameraStartTrans
	{
		set
		{
			// Copies the given local pose and records it as the blend origin. Start records the
			// current pose too, so setting this before Start gives the same origin.
			gameObject.transform.localPosition = value.localPosition;
			gameObject.transform.localRotation = value.localRotation;
			gameObject.transform.localScale = value.localScale;

			m_pos_camera_set = transform.localPosition;
			m_quat_set = transform.localRotation;
		}
	}

	public bool StartFlg
	{
		set
		{
			m_is_start = value;
		}
	}

	public Transform CameraTargetTrans
	{
		get{ return m_camera_target; }
		set{ m_camera_target = value; }
	}

	public delegate void COMPLETE_FUNC();
	private COMPLETE_FUNC m_on_complete_func = null;
	public COMPLETE_FUNC OnComplete { set {m_on_complete_func = value;}	}

	//開始処理
	void Start() 
	{
		m_fCameraTime = 0;
		m_fCameraLerpValue = 0;

		// m_pos_camera_set is both the blend origin and the rest point CameraShake returns to.
		m_pos_camera_set = transform.localPosition;
		m_quat_set = transform.localRotation;
	}

	//更新処理
	void Update () 
	{
        if (!m_is_start)
        {
            return;
        }

		UpdateCameraStart ();
	}

	//開始時のカメラ挙動更新処理
	private void UpdateCameraStart()
	{
		if( m_camera_target == null)
		{
			return;
		}

		//終了フラグが立っていれば何もしません
		if (m_finish_flg == true)
		{
			return;
		}

		//まずは時間加算
		float fDeltaTime = Time.deltaTime;
		m_fCameraTime += fDeltaTime;
		
		//次に補間値更新
		float fRate = (fDeltaTime / 0.0333f);
		if (fRate > 0)
		{
			m_fCameraLerpValue += (1 - m_fCameraLerpValue) * (0.1f * fRate);
			
			if (m_fCameraLerpValue >= 1)
			{
				m_fCameraLerpValue = 1;
			}
		}

		//補間値が１になったから終了フラグを立てる
		if (m_fCameraLerpValue >= 1 || m_fCameraTime >= CAMERA_MOVE_SECOND)
		{
			//終了フラグを立てます
			m_finish_flg = true;

			//特定方法による終了です。
			if( m_on_complete_func != null)
			{
				m_fCameraLerpValue = 1;
				transform.localPosition = Vector3.Lerp ( m_pos_camera_set, m_camera_target.localPosition, m_fCameraLerpValue);
				transform.localRotation = Quaternion.Lerp ( m_quat_set, m_camera_target.localRotation, m_fCameraLerpValue);

				//位置は今の位置を設定します
				m_pos_camera_set = transform.localPosition;
				
				m_on_complete_func();
				return;
			}
		}

		transform.localPosition = Vector3.Lerp ( m_pos_camera_set, m_camera_target.localPosition, m_fCameraLerpValue);
		transform.localRotation = Quaternion.Lerp ( m_quat_set, m_camera_target.localRotation, m_fCameraLerpValue);
	}
	
	//カメラに行き先が立っていなくても、勝手に揺らす関数
	public IEnumerator CameraShake( float _wave_num, float _shake_time = 0.5f, float _wave_value = 0.15f )
	{
		//振動方向(現在下向きで固定）
		Vector3 dir = Vector3.down;
		dir = dir.normalized;

		//波の値
		float fTimeCnt = 0;
		float fTimeCntOneWave = 0;
		// For example, 3 waves over 0.5 s gives about 0.167 s per wave.
		float fWaveTime = _shake_time / _wave_num;
		float fWave = _wave_value;
		float power = fWave;

		while( fTimeCnt < _shake_time )
		{
			//時間カウント加算
			fTimeCnt += Time.deltaTime;
			fTimeCntOneWave += Time.deltaTime;
			
			//もし時間カウントが一波の時間を超えていたら、次のパラメータを設定する（行き幅の設定）
			if( fTimeCntOneWave >= fWaveTime )
			{
				fTimeCntOneWave -= fWaveTime;
				// Each new wave's cap is 70% of the previous one, and its amplitude is chosen at
				// random between half that cap and the full cap.
				fWave *= 0.7f;
				power = UnityEngine.Random.Range( fWave*0.5f, fWave);
			}
			
			//波の長さを算出
			float wave_length = CalcShakeParam( fTimeCntOneWave, fWaveTime, power);
			
			Vector3 pos = m_pos_camera_set + (dir.normalized *wave_length);
			transform.localPosition = pos;
			
			yield return null;
		}

		// Only the position is restored; the rotation is not touched by the shake.
		transform.localPosition = m_pos_camera_set;
	}


	//揺れの強さを返す(0~power~0)
	private float CalcShakeParam( float _cur_time, float _wave_time, float _wave_value )
	{
		//0～360度
		float deg = (_cur_time / _wave_time);

		// One full sine period per wave along the down axis: a quarter wave in gives +power
		// (downward), and three quarters gives -power (upward).
		return Mathf.Sin( deg * 360.0f * Mathf.Deg2Rad ) * _wave_value;

	}

}
