/*
 * Each LateUpdate, when both a virtual parent and a real transform parent exist, overrides this
 * object's scale, rotation and position one by one, as each INHERIT_TYPE setting selects. Rotation
 * and position are written in world space. REAL_PARENT therefore copies the real parent's pose
 * exactly, discarding any local offset. NOTHING pins the object to the world origin, identity
 * rotation and a world scale that cancels the parent's.
 */
using UnityEngine;
/// <summary>
/// 親継承タイプを変える
/// </summary>
public class ParentInheritSelector : MonoBehaviour
{
	/// <summary>
	/// 親継承タイプ
	/// </summary>
	public enum INHERIT_TYPE
	{
		/// <summary>
		/// NOTHING ignores both parents: world position zero, identity rotation, and parent scale
		/// divided out.
		/// </summary>
		NOTHING,
		/// <summary>
		/// REAL_PARENT copies the transform parent's world position and rotation and uses unit
		/// local scale.
		/// </summary>
		REAL_PARENT,
		/// <summary>
		/// VIRTUAL_PARENT copies virtualParentObject's world position, rotation and lossy scale
		/// instead.
		/// </summary>
		VIRTUAL_PARENT,
	}

	/// <summary>
	/// 親になるオブジェクト
	/// </summary>
	public GameObject	virtualParentObject = null;

	/// <summary>
	/// 座標継承タイプ
	/// </summary>
	public INHERIT_TYPE inheritPosition = INHERIT_TYPE.REAL_PARENT;
	/// <summary>
	/// 回転継承タイプ
	/// </summary>
	public INHERIT_TYPE inheritRotation = INHERIT_TYPE.REAL_PARENT;
	/// <summary>
	/// スケール継承タイプ
	/// </summary>
	public INHERIT_TYPE inheritScale = INHERIT_TYPE.REAL_PARENT;


	/// <summary>
	/// 更新処理
	/// </summary>
	public void LateUpdate()
	{
		//--------
		if( virtualParentObject != null
		&&	transform.parent != null )
		{
			//----
			if ( inheritScale == INHERIT_TYPE.VIRTUAL_PARENT ) {
				//----
				Vector3	dst_scale = transform.localScale;
				// Dividing by the real parent's lossy scale cancels the parent's scale. For
				// example, a virtual lossy x of 2 and a parent lossy x of 4 give local 0.5, so the
				// world x scale comes out as 2.
				dst_scale[0] = virtualParentObject.transform.lossyScale[0] / transform.parent.lossyScale[0];
				dst_scale[1] = virtualParentObject.transform.lossyScale[1] / transform.parent.lossyScale[1];
				dst_scale[2] = virtualParentObject.transform.lossyScale[2] / transform.parent.lossyScale[2];
				//----
				transform.localScale = dst_scale;
			}
			else if ( inheritScale == INHERIT_TYPE.REAL_PARENT ) {
				// A unit local scale makes the world scale equal the real parent's lossy scale.
				transform.localScale = Vector3.one;
			}
			else if ( inheritScale == INHERIT_TYPE.NOTHING ) {
				//----
				Vector3	dst_scale = new Vector3();
				//----
				dst_scale[0] = 1.0f / transform.parent.lossyScale[0];
				// The reciprocal cancels the parent's scale. A parent lossy scale of 4 gives local
				// 0.25, so the world scale is 1.
				dst_scale[1] = 1.0f / transform.parent.lossyScale[1];
				dst_scale[2] = 1.0f / transform.parent.lossyScale[2];
				//----
				transform.localScale = dst_scale;
			}
			
			
			//----
			if ( inheritRotation == INHERIT_TYPE.VIRTUAL_PARENT ) {
				//----
				transform.rotation = virtualParentObject.transform.rotation;
			}
			else if ( inheritRotation == INHERIT_TYPE.REAL_PARENT ) {
				//----
				transform.rotation = transform.parent.rotation;
			}
			else if ( inheritRotation == INHERIT_TYPE.NOTHING ) {
				//----
				transform.rotation = Quaternion.identity;
			}


			//----
			if ( inheritPosition == INHERIT_TYPE.VIRTUAL_PARENT ) {
				//----
				transform.position = virtualParentObject.transform.position;
			}
			else if ( inheritPosition == INHERIT_TYPE.REAL_PARENT ) {
				//----
				transform.position = transform.parent.position;
			}
			else if ( inheritPosition == INHERIT_TYPE.NOTHING ) {
				//----
				transform.position = Vector3.zero;
			}
			
		}
	}
}
