using UnityEngine;

/// <summary>
/// いつもカメラの方を向く.
/// Each LateUpdate the object takes the rotation of m_Transform (the camera; the main camera when
/// none is set); with BillboardType.Y it only turns about the vertical axis.
/// </summary>
public class Billboard : MonoBehaviour
{
	public enum BillboardType
	{
		All,
		Y,
	}

	public Transform		m_Transform = null;
	public BillboardType	m_Type = BillboardType.All;

	void LateUpdate()
	{
		Transform target = m_Transform;
		if( target == null && Camera.main != null )
		{
			target = Camera.main.transform;
		}
		if( target == null )
		{
			return;
		}
		if( m_Type == BillboardType.Y )
		{
			transform.rotation = Quaternion.Euler( 0.0f, target.rotation.eulerAngles.y, 0.0f );
		}
		else
		{
			transform.rotation = target.rotation;
		}
	}
}
