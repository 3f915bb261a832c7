/*
 * Moves this UI object so it sits over the screen position of a 3D world point seen by a given
 * camera. Awake works out how the reference size Common.UI.ScreenSize fits the real screen by
 * height, giving the horizontal margin and the x scale ratio. UpdateSync projects the point,
 * removes the margin, normalises it and scales it into that reference space.
 */
using UnityEngine;
/// <summary>
/// ワールド位置をびったりスクリーン座標に合わせる
/// </summary>
public class SyncWorldToScreen : MonoBehaviour
{
	/// <summary>
	/// 同期する座標
	/// </summary>
	[SerializeField]
	private Transform	m_Position = null;
	/// <summary>
	/// 3D表示に使うカメラ
	/// </summary>
	[SerializeField]
	private Camera	m_3DCamera = null;

	/// <summary>
	/// Worked example: a 1600x900 screen with a ScreenSize of (800,600) gives screen_rate 1.5 and a
	/// scaled width of 1200. That makes m_offset (1600-1200)/2 = 200 and m_rate_x 1600/1200 ≈
	/// 1.333.
	/// </summary>
	private	float	m_rate_x = 0.0f;
	private float	m_offset = 0.0f;

	/// <summary>
	/// 毎フレーム調整
	/// </summary>
	[SerializeField]
	private bool	m_IsAutoUpdate = true;

	/// <summary>
	/// 同期を取る座標の情報を取得する
	/// </summary>
	public Transform SyncPosition
	{
		get { return m_Position; }
		set { m_Position = value; }
	}

	/// <summary>
	/// 3Dカメラを取得する
	/// </summary>
	public Camera Sync3DCamera
	{
		get{ return m_3DCamera; }
		set{ m_3DCamera = value; }
	}

	/// <summary>
	/// カメラ更新
	/// </summary>
	public bool IsAutoUpdate
	{
		get{ return m_IsAutoUpdate; }
		set{ m_IsAutoUpdate = value; }
	}

	/// <summary>
	/// 起動時処理
	/// </summary>
	void Awake()
	{
		//----
		float screen_rate
			=	Screen.height
			/	Common.UI.ScreenSize.y;
		//----
		m_offset
			=	(	Screen.width
				-	(screen_rate * Common.UI.ScreenSize.x)
				)
			*	0.5f;
		//----
		m_rate_x
			=	Screen.width
			/	(Common.UI.ScreenSize.x * screen_rate);
	}

	/// <summary>
	/// 更新処理
	/// </summary>
	void LateUpdate()
	{
		// With auto update off, UpdateSync must be called explicitly to reposition the object.
		if ( m_IsAutoUpdate ) {
			//----
			UpdateSync();
		}
	}

	public void UpdateSync()
	{
		// Nothing moves until both the camera and the target transform are assigned.
		if( m_3DCamera == null
		||	m_Position == null )
		{
			return ;
		}

		//---- ワールド → スクリーン
		Vector2 screen_pos
			=	m_3DCamera.WorldToScreenPoint	( m_Position.position );
		//---- オフセット調整
		screen_pos.x -= m_offset;
		//----
		Vector2 uv_pos
			=	new Vector2
						( screen_pos.x / Screen.width	, screen_pos.y / Screen.height );
		//----
		uv_pos.x *= m_rate_x;
		// Maps normalised y so that the bottom of the screen gives -1 and the top gives 0. After
		// scaling, local y therefore runs from -ScreenSize.y up to 0.
		uv_pos.y = -(1.0f-uv_pos.y);
		//----スクリーン座標に調整して横座標をずらす
		transform.localPosition =	Vector2.Scale ( uv_pos, Common.UI.ScreenSize );
	}
}
