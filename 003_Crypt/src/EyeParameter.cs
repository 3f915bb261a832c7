/*
 * Holds the look-at and sight-movement settings for one character's eyes as fields that can be set
 * in the Unity inspector, exposed through read-only properties. The static CopyParam is the only
 * way shown here to change them from code: it copies every field from one instance onto another.
 */
using UnityEngine;

public class EyeParameter : MonoBehaviour
{
	[SerializeField] private bool m_lookAtOnlyInRange;
	[SerializeField] private float m_lookAtMaxRot = 60.0f;
	[SerializeField] private float m_lookAtSpeedRate = 0.3f;

	[SerializeField] private float m_sightMaxRate = 1.0f;
	[SerializeField] private float m_sightSpeedRate = 0.25f;
	[SerializeField] private Vector2 m_sightMaxRot = new Vector2(5.0f, 18.0f);
	[SerializeField] private Vector2 m_sightRotPlayMin = new Vector2(0.0f, 7.0f);
	[SerializeField] private Vector2 m_sightRotPlayMax = new Vector2(0.0f, 15.0f);
	/// <summary>
	/// The default array has two offset entries, and they differ only in the sign of a zero X
	/// component.
	/// </summary>
	[SerializeField] private Vector3[] m_sightPosOffset = new Vector3[]
	{
		new Vector3(-0.0f, -0.8f, 2.0f),
		new Vector3(0.0f, -0.8f, 2.0f),
	};

	public float LookAtMaxRot { get { return m_lookAtMaxRot; } }
	public float LookAtSpeedRate { get { return m_lookAtSpeedRate; } }
	public bool LookAtOnlyInRange { get { return m_lookAtOnlyInRange; } }
	public float SightMaxRate { get { return m_sightMaxRate; } }
	public float SightSpeedRate { get { return m_sightSpeedRate; } }
	public Vector2 SightMaxRot { get { return m_sightMaxRot; } }
	public Vector2 SightRotPlayMin { get { return m_sightRotPlayMin; } }
	public Vector2 SightRotPlayMax { get { return m_sightRotPlayMax; } }
	public Vector3[] SightPosOffset { get { return m_sightPosOffset; } }

	/// <summary>
	/// Returns without copying anything if either the source or the destination is null.
	/// </summary>
	static public void CopyParam(EyeParameter _srcEye, EyeParameter _dstEye)
	{
		if(_srcEye == null || _dstEye == null)
		{
			return;
		}
		_dstEye.m_lookAtMaxRot = _srcEye.m_lookAtMaxRot;
		_dstEye.m_lookAtSpeedRate = _srcEye.m_lookAtSpeedRate;
		_dstEye.m_lookAtOnlyInRange = _srcEye.m_lookAtOnlyInRange;
		_dstEye.m_sightMaxRate = _srcEye.m_sightMaxRate;
		_dstEye.m_sightSpeedRate = _srcEye.m_sightSpeedRate;
		// The Vector2 fields are structs, so the destination gets its own copies of them.
		_dstEye.m_sightMaxRot = _srcEye.m_sightMaxRot;
		_dstEye.m_sightRotPlayMin = _srcEye.m_sightRotPlayMin;
		_dstEye.m_sightRotPlayMax = _srcEye.m_sightRotPlayMax;
		// Arrays are reference types, so after this assignment both components share one offset
		// array. Editing an element through either component changes it for both.
		_dstEye.m_sightPosOffset = _srcEye.m_sightPosOffset;
	}
}
