/*
 * Moves the camera from a start pose toward a target transform with eased interpolation, and
 * offers a downward shake coroutine. CameraStartTrans copies the start pose. Update does nothing
 * until StartFlg is set, and UpdateCameraStart waits for a non-null CameraTargetTrans. Each frame
 * it eases the lerp factor toward 1, fires OnComplete once, and places the camera between start
 * and target. CameraShake oscillates around m_pos_camera_set, which holds the position at Start
 * until completion sets it to the target position.
 */
using UnityEngine;
using System.Collections;

public class PickingCamera : MonoBehaviour {

	private const float CAMERA_MOVE_SECOND = 0.0f;

	// 演出終了時関数.
	public delegate void COMPLETE_FUNC();

	#region 変数
	private float		m_fCameraTime;
	private float		m_fCameraLerpValue;
	private bool		m_is_start;				// カメラ演出開始.
	private Transform	m_camera_target;		// ターゲットとなるセットアップ値.
	private bool		m_finish_flg;
	private COMPLETE_FUNC	m_on_complete_func;
	private Vector3		m_pos_camera_start	= Vector3.zero;
	private Quaternion	m_quat_start		= Quaternion.identity;
	private Vector3		m_pos_camera_set	= Vector3.zero;
	private Quaternion	m_quat_set			= Quaternion.identity;
	#endregion
	#region プロパティ
	// 開始位置設定.
	public Transform CameraStartTrans
	{
		set{
			gameObject.transform.localPosition	= value.localPosition;
			gameObject.transform.localRotation	= value.localRotation;
			gameObject.transform.localScale	 	= value.localScale;
			m_pos_camera_start					= transform.localPosition;
			m_quat_start						= transform.localRotation;
		}
	}
	// スタートフラグ.
	public bool		StartFlg
	{
		set{
			m_is_start = value;
		}
	}
	// ターゲット位置設定.
	public Transform CameraTargetTrans
	{
		get{
			return m_camera_target;
		}

		set
		{
			m_camera_target = value;
		}
	}
	// 演出終了フラグ取得.
	public bool FinishFlg
	{
		get{
			return m_finish_flg;
		}	
	}
	// 演出終了時関数セット.
	public COMPLETE_FUNC		OnComplete
	{
		set{ m_on_complete_func = value; }
	}
	#endregion


	// 初期値代入.
	void Start () {
		m_fCameraTime 		= 0.0f;
		// Starting at 1 means the easing step keeps the factor at 1, so the camera sits on the
		// target from its first update unless this value is changed.
		m_fCameraLerpValue 	= 1.0f;
		m_pos_camera_set	= transform.localPosition;
		m_quat_set			= transform.localRotation;
	}
	
	// カメラの位置更新.
	void Update () {
		if( !m_is_start )
			return;	// １度でも設定されるまで処理しない.

		UpdateCameraStart();

	}
	/// <summary>
	/// ゲームスタート時のカメラ演出.
	/// </summary>
	private void UpdateCameraStart()
	{
		if( m_camera_target == null )
			return;

		float move_time_sec = Time.deltaTime;
		m_fCameraTime += move_time_sec;

		// Lerp適用率計算.
		float time_scale	= 0.0333f;
		// The rate is frame time relative to a ~30 fps frame. At 1/60 s the rate is about 0.5, so
		// the factor closes 5% of its remaining gap that frame.
		float lerp_rate 	= (move_time_sec/time_scale);
		if( lerp_rate > 0.0f )
		{
			m_fCameraLerpValue += (1.0f - m_fCameraLerpValue) * (0.1f*lerp_rate); // 0.1f

			// 最大値.
			if( m_fCameraLerpValue >= 1.0f ){
				m_fCameraLerpValue = 1.0f;
			}
		}
		// 処理遅延時は今回でラープを1.0fまではもっていく.
		else if ( lerp_rate <= 0.001f ) {
			m_fCameraLerpValue = 1.0f;
			transform.localPosition = Vector3.Lerp( m_pos_camera_start, m_camera_target.localPosition, m_fCameraLerpValue );
			transform.localRotation = Quaternion.Slerp( m_quat_start, m_camera_target.localRotation, m_fCameraLerpValue );
		}

		// 最後のカメラアニメが終了した時.
		if( !m_finish_flg && m_fCameraTime >= CAMERA_MOVE_SECOND )
		{
			// カメラ演出終了.
			m_finish_flg = true;
			// After completion the shake centre moves to the target position.
			m_pos_camera_set = m_camera_target.localPosition;
			if( m_on_complete_func != null ){
				m_on_complete_func();
			}
		}

		transform.localPosition 	= Vector3.Lerp( m_pos_camera_start, m_camera_target.localPosition, m_fCameraLerpValue );
		transform.localRotation 	= Quaternion.Slerp( m_quat_start, m_camera_target.localRotation, m_fCameraLerpValue );

	}
	/// <summary>
	/// カメラのシェイク再生.
	/// </summary>
	public IEnumerator CameraShake( float _wave_num, float _shake_time = 0.5f, float _wave_value = 0.15f )
	{
		Vector3 dir = Vector3.down;
		dir = dir.normalized;

		float fTimeCnt = 0.0f;
		float fTimeCntOneWave = 0.0f;
		// Time per wave, for example 0.5 s over 5 waves gives 0.1 s per wave.
		float fWaveTime = _shake_time / _wave_num;
		float fWave = _wave_value;
		float power = fWave;

		// シェイク加算しつつ、
		while ( fTimeCnt < _shake_time )
		{
			fTimeCnt += Time.deltaTime;
			fTimeCntOneWave += Time.deltaTime;

			// 1波分経過したら減衰.
			if ( fTimeCntOneWave >= fWaveTime )
			{
				fTimeCntOneWave -= fWaveTime;
				// Each completed wave cuts the amplitude by 30%. The next wave's power is drawn at
				// random between half and all of that amplitude.
				fWave *= 0.7f;
				power = Random.Range( fWave * 0.5f, fWave );
			}

			float wave_length = CalcShakeParam( fTimeCntOneWave, fWaveTime, power );
			// Since the direction is down, a positive sine value moves the camera down from the
			// centre.
			transform.localPosition = m_pos_camera_set + dir.normalized * wave_length;
			yield return null;
		}

		// カメラの位置を戻す.
		transform.localPosition = m_pos_camera_set;
	}
	/// <summary>
	/// シェイク処理両辺を取得.
	/// </summary>
	private	float CalcShakeParam( float _cur_time, float _wave_time, float _wave_value )
	{
		// Phase within the current wave, from 0 to 1, scaled by 360 and converted to radians
		// before being passed to Mathf.Sin.
		float cur_time_rate = _cur_time/_wave_time;
		// Each wave spans one full sine period, so the offset passes back through zero at every
		// wave boundary.
		return Mathf.Sin( cur_time_rate*360.0f*Mathf.Deg2Rad ) * _wave_value;
	}
}
