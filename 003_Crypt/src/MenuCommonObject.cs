/*
 * Keeps a base local position, rotation and scale and drives the transform from that base combined
 * with an offset, so other code can move the offset while the base stays put. The base is read
 * from the transform in Awake and again in Reset. Every setter applies at once, and LateUpdate
 * applies again each frame, so direct edits to this transform made earlier in the frame are
 * overwritten.
 */
using UnityEngine;

/// <summary>
/// 基準の位置・回転・スケールにオフセットを重ねてトランスフォームに当てる.
/// localPosition = Position + OffsetPosition, localRotation = Rotation * OffsetRotation,
/// localScale = Scale * OffsetScale (要素ごと). The base starts as the transform's own values.
/// </summary>
public class MenuCommonObject : MonoBehaviour
{
	private Vector3		m_position;
	private Quaternion	m_rotation;
	private Vector3		m_scale;
	private Vector3		m_offset_position = Vector3.zero;
	private Quaternion	m_offset_rotation = Quaternion.identity;
	private Vector3		m_offset_scale = Vector3.one;

	public Vector3 Position { get { return m_position; } set { m_position = value; Apply(); } }
	public Quaternion Rotation { get { return m_rotation; } set { m_rotation = value; Apply(); } }
	public Vector3 Scale { get { return m_scale; } set { m_scale = value; Apply(); } }
	public Vector3 OffsetPosition { get { return m_offset_position; } set { m_offset_position = value; Apply(); } }
	public Quaternion OffsetRotation { get { return m_offset_rotation; } set { m_offset_rotation = value; Apply(); } }
	public Vector3 OffsetScale { get { return m_offset_scale; } set { m_offset_scale = value; Apply(); } }

	/// <summary>
	/// Takes the base from the transform as it is placed in the scene.
	/// </summary>
	void Awake()
	{
		m_position = transform.localPosition;
		m_rotation = transform.localRotation;
		m_scale = transform.localScale;
	}

	/// <summary>
	/// 今のトランスフォームを基準にし、オフセットを戻す (親を変えた後など).
	/// </summary>
	public void Reset()
	{
		m_position = transform.localPosition;
		m_rotation = transform.localRotation;
		m_scale = transform.localScale;
		m_offset_position = Vector3.zero;
		m_offset_rotation = Quaternion.identity;
		m_offset_scale = Vector3.one;
	}

	void LateUpdate()
	{
		Apply();
	}

	/// <summary>
	/// Rotation is base times offset, so the offset turns about the base's own axes. Scale
	/// multiplies per axis: base (2,2,1) with offset (0.5,1,1) gives (1,2,1).
	/// </summary>
	private void Apply()
	{
		transform.localPosition = m_position + m_offset_position;
		transform.localRotation = m_rotation * m_offset_rotation;
		transform.localScale = Vector3.Scale( m_scale, m_offset_scale );
	}
}
