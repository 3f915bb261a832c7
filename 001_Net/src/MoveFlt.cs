/*
 * Moves a float linearly from its current value to a target over a set time, advanced by Update
 * using Unity's frame delta; SetVal or a zero time jumps at once.
 */
using UnityEngine;

public class MoveFlt
{
	private float m_now;

	private float m_base;

	private float m_target;

	private float m_time;

	private float m_elapse;

	public MoveFlt()
	{
		this.SetVal(0f);
	}

	public void SetVal(float _val)
	{
		this.m_now = _val;
		this.m_base = _val;
		this.m_target = _val;
		this.m_elapse = 0f;
		this.m_time = 0f;
	}

	public void MoveTarget(float _val, float _time)
	{
		if (_time == 0f)
		{
			this.SetVal(_val);
		}
		else
		{
			this.m_base = this.m_now;
			this.m_target = _val;
			this.m_elapse = 0f;
			this.m_time = _time;
		}
	}

	public float GetNow()
	{
		return this.m_now;
	}

	public float GetTarget()
	{
		return this.m_target;
	}

	public bool IsMoving()
	{
		return 0f < this.m_time;
	}

	public void Update()
	{
		if (this.IsMoving())
		{
			this.m_elapse += Time.deltaTime;
			float num = this.m_elapse / this.m_time;
			if (1f <= num)
			{
				num = 1f;
				this.m_time = 0f;
				this.m_elapse = 0f;
			}
			// For example, with base 0, target 10 and time 2, after 0.5 s now is 2.5; past 2 s the
			// ratio clamps to 1, now is 10 and IsMoving turns false.
			this.m_now = (this.m_target - this.m_base) * num + this.m_base;
		}
	}
}
