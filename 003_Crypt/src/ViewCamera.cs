/*
 * If the field is empty, ResetParam finds the camera among the children, and it does nothing when
 * there is none.
 */
using UnityEngine;

/// <summary>
/// ビューワー用カメラの注視点. 子のカメラをこの点から見る距離(平行投影ならサイズ)を設定する
/// </summary>
public class ViewCamera : MonoBehaviour
{
	public Camera	m_camera = null;	// 注視点から見るカメラ(未設定なら子から探す)

	// 距離を設定して、注視点の真後ろから見直す
	public void ResetParam( float _distance )
	{
		if( m_camera == null ) {
			m_camera = GetComponentInChildren<Camera>();
		}
		if( m_camera == null ) {
			return;
		}
		// An orthographic camera keeps its position and rotation, and only its size, which is half
		// the view's height in world units, takes the distance.
		if( m_camera.orthographic ) {
			m_camera.orthographicSize = _distance;
		}
		else {
			m_camera.transform.localPosition = new Vector3( 0.0f, 0.0f, -_distance );
			m_camera.transform.localRotation = Quaternion.identity;
		}
	}
}
