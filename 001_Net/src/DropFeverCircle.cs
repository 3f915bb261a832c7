/*
 * Moves a circle from its current local position toward a random point on a ring around a given
 * center, easing there over frames. It also tracks visibility and when the circle was hidden.
 * SetMovePos picks the target and starts the move, Update advances it until done, and MoveFlg
 * shows whether a move is running.
 */
using System;
using UnityEngine;

public class DropFeverCircle : MonoBehaviour
{
	const float WAVE_DELTA		= ( Mathf.PI / 20.0f );	//	1f辺りの移動量
	const float RANDOM_AXIS_DIFF = 60.0f;				//	問答無用で吹っ飛ぶらないように

	float		m_fUnDispTime = 0.0f;	//非表示になった時のTIME

	Vector3		m_PosCenter = Vector3.zero;

	bool		m_bDisp = true;
	bool		m_bReactiveFlg = true;	//非表示になったが復活するか
	bool		m_bMoveFlg = false;

	/// <summary>
	/// 運指セット時の揺れのプロパティ
	/// </summary>
	private float m_rate;

	/// <summary>
	/// 運指セット移動時の補完台数
	/// </summary>
	private float m_lerp_value;

    private float m_now_angle;

	/// <summary>
	/// 運指の移動先
	/// </summary>
	Vector3	m_move_dir = Vector3.zero;

	void Start()
	{
		TweenScale t_scale = this.gameObject.GetComponent<TweenScale>();
                // Needs a TweenScale component on the same object; its delay is randomized to
                // 0..1, and the first direction angle is random.
                t_scale.delay = UnityEngine.Random.value;
        m_now_angle = UnityEngine.Random.Range(0.0f, Mathf.PI * 2.0f);
	}
	
	void Update()
	{
		if(m_bMoveFlg == true)
		{	
			//	時間を稼ぐ
			float frame_time = Time.deltaTime;
			// dt counts elapsed time in 30 fps frames, e.g. 0.0167 s gives about 0.5.
			float dt = (frame_time / 0.0333f);

			if( dt > 0.0f ){
                // Eases 5% of the remaining distance per 30 fps frame; it approaches 1
                // asymptotically, so it also stops once a step no longer changes the value.
                float prev_lerp = m_lerp_value;
                m_lerp_value += (1.0f - m_lerp_value) * ( 0.05f * dt );

                if (m_lerp_value >= 1.0f || m_lerp_value == prev_lerp)
				{	
					m_lerp_value = 1.0f;
					m_bMoveFlg = false;
				}
			}
				
			transform.localPosition = Vector3.Lerp( m_PosCenter, m_move_dir, m_lerp_value );
		}

	}

	//表示非表示を切り替える
	public void SetDispFlg(bool _disp_flg, bool _reactive_flg = true)
	{
		gameObject.SetActive(_disp_flg);
		m_bDisp = _disp_flg;
		m_bReactiveFlg = _reactive_flg;

		//非表示になった物の時間を保存しておく
		if(m_bDisp == false)
		{
			// UnDispTime is stored only for objects hidden with reactivation allowed.
			if(m_bReactiveFlg == true){
				m_fUnDispTime = Time.time;
			}
		}
	}

	//発射ポイント
	public void SetMovePos( Vector3 _center, float _range )
	{
        //角度のブレを設けて移動させる
        float angle = m_now_angle * Mathf.Rad2Deg;
        // Choosing between previous+60 and previous+300 degrees keeps each new direction at least
        // 60 degrees from the last one.
        angle = UnityEngine.Random.Range(angle + RANDOM_AXIS_DIFF, angle + 360.0f - RANDOM_AXIS_DIFF);	//	前回角度より60度以上ズラす
        m_now_angle = angle * Mathf.Deg2Rad;

        //角度から座標に移動
        Vector3 pos = new Vector3(
			Mathf.Cos(m_now_angle),
			Mathf.Sin(m_now_angle));

		//移動
		float move_size = _range;
		m_move_dir = _center + ( pos.normalized * move_size );

		// The move starts from wherever the circle is now, so calling this mid-move retargets it
		// from the current spot.
		m_PosCenter = this.transform.localPosition;

		m_lerp_value = 0.0f;

		m_bMoveFlg = true;

	}

	//復活を許可するか
	public bool ReactiveFlg{
		get{
			return m_bReactiveFlg;
		}
	}
	
	public bool MoveFlg{
		get{
			return m_bMoveFlg;
		}
	}
	
	//非表示になった時の時間
	public float UnDispTime{
		get{
			return m_fUnDispTime;
		}
		set{
			m_fUnDispTime = value;
		}
	}

	public Vector3 PosCenter{
		get{
			return m_PosCenter;
		}
		set{
			m_PosCenter = value;
		}
		
	}

}
