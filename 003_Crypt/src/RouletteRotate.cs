/*
 * Computes the per-frame rotation step of a roulette wheel. Prepare stores the parameters and
 * enters Accel. Accel raises speed linearly to the maximum and switches to Stopping after at least
 * 1 s. Stopping first simulates the slowdown curve to predict how far the wheel will still turn
 * and derives a stop angle from it. Once the wheel is seen to cross that angle, it decelerates
 * along the same curve and goes to Stop. Steps use a fixed 0.0334 s instead of the passed delta,
 * and ReviseRotate normalises angles.
 */
using UnityEngine;

/// <summary>
/// ルーレット回転のクラス
/// </summary>
/// <remarks>
/// VersionUp前メニューリング(MenuRingRotate)を切り取ったモノ
/// </remarks>
public class RouletteRotate
{
	public enum State
	{
		Stop = 0,	//!< 停止状態
		Accel,		//!< 加速状態
		Stopping,	//!< 減速状態
	};
	
	public struct RotateInfo
	{
		public float m_TargetAngle;		//!< 目標位置[degree] (動作としての減速処理の後、この位置にくる)
		public float m_MaxSpeed;		//!< 最大角速度[deg/s]
		public float m_ForMaxSpeedSec;	//!< 最大角速度になるまでの時間
		public float m_StopSec;			//!< 終了位置までにかかる時間
	};

	/// <summary>
	/// 100 slots make 3.6 degrees per slot, so slot 25 lies at 90 degrees.
	/// </summary>
	private const int	HIT_TARGET_NUM			= 100;
	private const float	DEGREE_PER_ONE			= 360.0f/100;
	private const float	FIX_ELAPSED_TIME		= 1.0f/3.0f;

	private State			m_State;						//!< 状態
	private float			m_StoppingTime			= 1.0f;	//!< 減速のためのタイム
	private RotateInfo		m_Info					= new RotateInfo();
	/// <summary>
	/// -1 means the stop angle has not been computed yet.
	/// </summary>
	private float			m_StopTargetAngle		= -1.0f;
	private float			m_PrevAngle				= 0.0f;
	private float			m_StopSecCount			= 0.0f;
	private bool            m_IsOneLoop				= false;		//止まるまで廻りきるようにするフラグ

	/// <summary>
	/// 現在の角速度
	/// [deg/s]
	/// </summary>
	public float CurrentSpeed { get; private set; }

	/// <summary>
	/// 状態プロパティ
	/// </summary>
	public State CurrentState { get { return m_State; } }

	/// <summary>
	/// 最大角速度プロパティ
	/// </summary>
	public float MaxSpeed { get { return m_Info.m_MaxSpeed; } }

	public void Prepare(RotateInfo _info)
	{
		m_Info = _info;

		m_State = State.Accel;
		CurrentSpeed = 0f;
		m_StoppingTime = 1.0f;
		m_StopTargetAngle = -1.0f;
		m_PrevAngle = 0.0f;
		m_StopSecCount = 0.0f;
		m_IsOneLoop = false;
	}
	
	/// <summary>
	/// ルーレットメニュー回転を毎フレーム更新する
	/// </summary>
	/// <param name="_deltaTime">毎フレームの更新経過時間</param>
	/// <param name="_nowAngle">現在の角度</param>
	/// <param name="_isClockWise">進む方向(右/左)</param>
	/// <returns>更新した回転角度</returns>
	/// <remarks>
	/// 進む方向は毎フレーム計算して出しているが、毎フレームではなく半固定などで良いと思う・・・
	/// </remarks>
	public float UpdateRoulette( float _deltaTime, float _nowAngle, bool _isClockWise = false)
	{
		float fixedTime = 0.0334f;
		float realElapsedTime = fixedTime;

		State state = m_State;

		float differenceAngle = 0.0f;

		if(state == State.Stopping)
		{
			if(m_StopTargetAngle < 0.0f)
			{
// The debug hit number, when 0 or more, replaces the target with that slot's angle: slot n is n ×
// 3.6 degrees.
if(DebugParam.RouletteMenuHitNumber >= 0){m_Info.m_TargetAngle = DebugParam.RouletteMenuHitNumber*DEGREE_PER_ONE;}

				float speed = CurrentSpeed;
				float stopRotateAngle = 0f;

				float sec = 0f;
				// Speed follows max × cos⁴(π/2 · t / StopSec) and falls to 0 at StopSec. This sums
				// speed × step to get the remaining travel; with StopSec 1 that is about 30 steps.
				while(speed > 0f && sec < m_Info.m_StopSec)
				{
					sec += fixedTime;

					float t = Mathf.Sin(sec * Mathf.PI * 0.5f / m_Info.m_StopSec);
					float rate = 1.0f - t*t;

					speed = m_Info.m_MaxSpeed * rate * rate;
					
					stopRotateAngle += (speed > 0f ? speed : 0f) * fixedTime;
				}

				sec = 0.0f;

				if( !_isClockWise ) {
					// Direction decides whether the target is added or subtracted; the result is
					// then wrapped into 0–360.
					m_StopTargetAngle = stopRotateAngle + m_Info.m_TargetAngle;
				}
				else {
					m_StopTargetAngle = stopRotateAngle - m_Info.m_TargetAngle;
				}

				while(m_StopTargetAngle > 360.0f){m_StopTargetAngle -= 360.0f;}
				while(m_StopTargetAngle < 0.0f){m_StopTargetAngle += 360.0f;}

				m_PrevAngle = _nowAngle;
			}
			else
			{	
				if( !m_IsOneLoop )
				{
					// Compares the previous and current angle with the stop angle. When the
					// condition holds, it latches the crossing and folds the gap to the stop angle
					// into this frame's return value.
					bool isOneLoop = (m_PrevAngle < _nowAngle && (m_PrevAngle > m_StopTargetAngle || m_StopTargetAngle > _nowAngle))||(m_PrevAngle > _nowAngle && m_PrevAngle > m_StopTargetAngle && m_StopTargetAngle > _nowAngle);
					if(isOneLoop)
					{
						m_IsOneLoop = true;
						differenceAngle = m_StopTargetAngle - _nowAngle;
					}
					else
					{
						m_PrevAngle = _nowAngle;
					}
				}

				if(m_IsOneLoop)
				{
					// Uses the same curve as the prediction, so the travel matches what was
					// simulated. Stop is reached when the counter hits StopSec.
					m_StopSecCount += realElapsedTime;
					float t = Mathf.Sin(m_StopSecCount * Mathf.PI * 0.5f / m_Info.m_StopSec);
					float rate = 1.0f - t*t;

					CurrentSpeed = m_Info.m_MaxSpeed * rate * rate;

					if(CurrentSpeed < 0f || m_StopSecCount >= m_Info.m_StopSec)
					{
						CurrentSpeed = 0.0f;
						m_State = State.Stop;
					}
				}
			}
		}
		else if(state == State.Accel) 
		{
			// m_StoppingTime starts at 1 s, so Accel lasts at least that long even if full speed
			// comes sooner.
			if(m_StoppingTime >= 0f)
			{
				m_StoppingTime -= realElapsedTime;
			}
			
			if(CurrentSpeed < m_Info.m_MaxSpeed)
			{
				// Each step adds max × 0.0334 / ForMaxSpeedSec. With ForMaxSpeedSec 0.5 that takes
				// about 15 steps, and speed may pass the maximum by one increment.
				CurrentSpeed += m_Info.m_MaxSpeed * (realElapsedTime / m_Info.m_ForMaxSpeedSec);
			}
			else
			{
				if(m_StoppingTime < 0f)
				{
					m_State = State.Stopping;
				}
			}
		}
		
		float updateAngle = CurrentSpeed * realElapsedTime;
		return updateAngle - differenceAngle;
	}
	
	public static float ReviseRotate(float _rot)
	{
		// Maps an angle into the circle: 370 gives 10, and -30 goes through 390 → 30 → 330. -360
		// gives 360.
		float modify = (_rot < 0.0f) ? (360.0f - _rot) : (_rot);
		modify /= 360.0f;
		modify %= 1.0f;
		modify *= 360.0f;
		
		if(_rot < 0.0f){ modify = 360.0f - modify; }
		
		return modify;
	}
}
