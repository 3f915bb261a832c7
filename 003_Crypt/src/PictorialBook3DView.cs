/*
 * Shows one loaded character model in a 3D preview with an orbiting camera, a copied menu light
 * and an optional shadow floor. The constructor wires the camera, the orbit-centre transform and
 * its named child camera point, then EntryModel loads a model by name as a coroutine and resets
 * zoom, height and rotations. Move commands only write targets into m_next and the remaining gap
 * into m_delta. Each UpdateCameraMoving call shrinks that gap by a Time.deltaTime-based rate,
 * writes target plus gap back through the properties, re-aims the camera and switches the model
 * between a looping standard animation and a one-shot idling animation.
 */
using UnityEngine;

public class PictorialBook3DView
{
	// 定数定義
	private const float IDLE_START_TIME = 15.0f;			// アイドリング開始までの時間												[sec]	.
	private const string STANDARD_ANIME_NAME = "std100";	// 非アイドリング時のアニメーション名.
	private const string IDLING_ANIME_NAME = "idl100";		// アイドリング時のアニメーション名.
	/// <summary>
	/// Also the wait after the standard motion starts before PlayIdlingMotion may switch, and the
	/// lead time for blending out of the idling clip before it ends.
	/// </summary>
	private const float ANIME_INTERPOLATION_TIME = 0.2f;	// アニメーションの補間時間.

	// 初期化用強化体
	// (カメラや基準点(親と子が設定できる))
	// (キャラの親は回転だけするから移動はX,Y,Z=(0,0,0)でないといけません)
	public struct InitialParam
	{
		/// <summary>
		/// The loaded model is reset under this transform and then scaled and rotated in its local
		/// space.
		/// </summary>
		public Transform		ModelParent;
		public Transform		LightParent;
		public Camera			Camera;
		public Transform		ReferencePoint;	// ここの座標を公転中心とする
		/// <summary>
		/// Looked up with Transform.Find under ReferencePoint, so it must name a child path of that
		/// transform; if it is empty or not found, m_is_error stays true.
		/// </summary>
		public string			CameraPointName;// カメラの子にする基準点オブジェクトの名前
		/// <summary>
		/// Optional; when null, no shadow material is created.
		/// </summary>
		public MeshRenderer		Floor;
		public Color			ShadowColor;
		public Shader			ShadowShader;
		public float			LargeHeight;
		public float			LargeWidth;
		/// <summary>
		/// Yaw in degrees, copied to m_initial_camera_angle and applied on each EntryModel.
		/// </summary>
		public float			InitialCameraAngle;
	}

	// モンスター召還用強化体
	public class EntryParam
	{
		public string	CharaName;
		public bool		IsLargeShadow;
		/// <summary>
		/// Negated before use; its y shifts both height bounds.
		/// </summary>
		public Vector3	CenterOffset;
		/// <summary>
		/// ZoomNear and ZoomFar become the zoom clamp bounds: orthographicSize in orthographic
		/// mode, otherwise the z scale of the reference point.
		/// </summary>
		public float	ZoomNear;
		public float	ZoomFar;
		/// <summary>
		/// Selects the character's own frame rate and scale instead of 1.
		/// </summary>
		public bool		IsBigMonster;
		public bool		IsIdling;
	}

	/// <summary>
	/// The light and floor are set up even when the result is an error; the camera, reference point
	/// and camera point are later dereferenced without checks, so callers must check IsError first.
	/// </summary>
	public PictorialBook3DView( InitialParam _param )
	{
		m_camera = _param.Camera;
		m_refernce_point = _param.ReferencePoint;
		if( m_refernce_point != null && string.IsNullOrEmpty( _param.CameraPointName ) == false )
		{
			m_camera_point = m_refernce_point.Find( _param.CameraPointName );
		}
		m_chara_parent = _param.ModelParent;
		m_initial_camera_angle = _param.InitialCameraAngle;

		// ライト設定.
		m_light = UnityEngine.Object.Instantiate( CharaManager.GetResMenuLight() ) as GameObject;
		Common.Utility.ResetTransform( m_light.transform, _param.LightParent );

		// 床面設定.
		m_floor = _param.Floor;
		if( m_floor != null )
		{
			// A new Material is made here, so the shadow colour is set on a material that belongs
			// to this floor alone.
			m_floor.material = new Material( _param.ShadowShader );
			m_floor.material.SetColor( "_ShadowColor", _param.ShadowColor );
		}

		m_is_error = m_camera == null || m_refernce_point == null || m_camera_point == null;
	}
	
	public bool IsError
	{
		get{ return m_is_error; }
	}

	/// <summary>
	/// Coroutine; if LoadChara returns null it stops early and _end_action is never invoked.
	/// </summary>
	public System.Collections.IEnumerator EntryModel( EntryParam _param, System.Action _end_action = null )
	{
		DeleteModel();

		string path = GameDataManager.CharaData.SearchDataPath( _param.CharaName );
		m_hold_chara = CharaManager.LoadChara( _param.CharaName, path, EndOfCharaLoad );
		if( m_hold_chara == null )
		{
			yield break;
		}
		// Polls each frame until the model has an Animation component that is playing, so setup
		// runs only on a model whose animation has started.
		while( m_hold_chara.GetComponent<Animation>() == null || m_hold_chara.GetComponent<Animation>().isPlaying == false )
		{
			yield return null;
		}

		var chara = m_hold_chara.GetComponent<GameCharaLogic>();
		if( chara != null )
		{
			// Non-big monsters use a rate of 1, which also makes the idling play time in
			// UpdateIdlingMotion equal to the clip length.
			m_anime_flame_rate = _param.IsBigMonster == true ? chara.BigMonsterFrameRate : 1.0f;
			chara.PlayAnime( STANDARD_ANIME_NAME, ANIME_INTERPOLATION_TIME, WrapMode.Loop, m_anime_flame_rate, false, false );
			m_now_motion	 = MotionState.StandardMotion;
			m_idle_ended_time = Time.time;
		}

		Common.Utility.ResetTransform( m_hold_chara.transform, m_chara_parent );

		m_chara_scale = 1.0f;
		if( _param.IsBigMonster == true )
		{
			// 大型モンスターの場合は大きさに応じてオフセットを変更します.
			m_chara_scale = chara.BigMonsterScale;
			m_hold_chara.transform.localScale = Vector3.one * m_chara_scale;
		}
		Vector3 center_offset = -_param.CenterOffset;	// オフセットは回転しないので正の値は-Zだと思ってください
		m_hold_chara.transform.localEulerAngles = m_chara_euler_angles;

		if( chara != null )
		{
			// 予備ではいらないが製品版では影処理が必要
			if( PlayDataManager.SettingData.GraphicConfig <= 0 )
			{
				chara.DrawCircleShadow = true;
				CharaManager.SetupCircleShadow( chara );
			}
		}

		// 座標関係.
		if( chara != null )
		{
			// ズーム関係.
			m_min_zoom = _param.ZoomNear;
			m_max_zoom = _param.ZoomFar;

			m_chara_center = new Vector3( 0.0f, chara.charaHeight * m_chara_scale * 0.5f, 0.0f );
			m_chara_offset = center_offset;

			// 大型(にしたい場合は手動で数値を変更してください).
			float min_height = chara.charaHeight * m_chara_scale * 0.2f;
			float max_height = chara.charaHeight * m_chara_scale * 0.8f;

			m_height_range = max_height - min_height;
			m_min_height = m_chara_center.y + m_chara_offset.y - m_height_range * 0.5f;
			m_max_height = m_chara_center.y + m_chara_offset.y + m_height_range * 0.5f;
		}

		// 1 selects the far bound; because next equals current and delta is zero, the view starts
		// at rest.
		ZoomNormal = 1.0f;
		m_next.Zoom = this.Zoom;
		m_delta.Zoom = 0.0f;

		RefPosition = m_chara_center + m_chara_offset;
		m_next.RefPosition = this.RefPosition;
		m_delta.RefPosition = Vector3.zero;

		// The model and the camera turn by opposite amounts of the initial angle, so they differ
		// by twice that angle.
		CharaRotation = new Vector3( 0.0f, m_initial_camera_angle, 0.0f );
		m_next.CharaRotation = this.CharaRotation;
		m_delta.CharaRotation = Vector3.zero;

		CameraRotation = new Vector3( 0.0f, -m_initial_camera_angle, 0.0f );
		m_next.CameraRotation = this.CameraRotation;
		m_delta.CameraRotation = Vector3.zero;

		// Places the camera at once, without waiting for the next UpdateCameraMoving call.
		SyncCameraState();

		if( _end_action != null ){ _end_action.Invoke(); }
	}

	public void DeleteModel()
	{
		// Does nothing when no model is held; clearing the reference makes CharaRotation fall back
		// to m_chara_euler_angles.
		if( m_hold_chara != null )
		{
			UnityEngine.Object.Destroy( m_hold_chara );
			m_hold_chara = null;
		}
	}

	public float Zoom
	{
		// In perspective mode, zoom is the z scale of the reference point, which stretches the
		// local offset of its child camera point and so sets the camera distance.
		get{ return ( m_camera.orthographic == true ) ? m_camera.orthographicSize : m_refernce_point.localScale.z; }
		private set{
			if( m_camera.orthographic == true )
			{
				m_camera.orthographicSize = Mathf.Clamp( value, m_min_zoom, m_max_zoom );
			}
			else
			{
				m_refernce_point.localScale = new Vector3(
					m_refernce_point.localScale.x,
					m_refernce_point.localScale.y,
					Mathf.Clamp( value, m_min_zoom, m_max_zoom ) );
			}
		}
	}

	public float ZoomNormal
	{
		// Example: bounds 2 and 6 with zoom 4 give 0.5; when both bounds are equal, the divisor is
		// zero.
		get{ return ( Zoom - m_min_zoom ) / ( m_max_zoom - m_min_zoom ) ; }
		set{ Zoom = m_min_zoom + ( m_max_zoom - m_min_zoom ) * Mathf.Clamp( value, 0.0f, 1.0f ); }
	}

	public float NextZoomNormal
	{
		// Reads the pending target rather than the current zoom.
		get{ return ( m_next.Zoom - m_min_zoom ) / ( m_max_zoom - m_min_zoom ) ; }
	}

	public float ZoomNormalize( float _zoom )
	{
		// Not clamped, so values outside the zoom bounds give results below 0 or above 1.
		return ( _zoom - m_min_zoom ) / ( m_max_zoom - m_min_zoom );
	}
	
	public Vector3 RefPosition
	{
		get{ return m_refernce_point.transform.localPosition; }
		private set{ m_refernce_point.transform.localPosition = value; }
	}

	public float RefPositionHeightNormal
	{
		// 0 at m_min_height and 1 at m_max_height; the setter clamps to that range and keeps x and
		// z.
		get{ return ( RefPosition.y - m_min_height ) / ( m_max_height - m_min_height ); }
		private set
		{
			float height = m_min_height + ( m_max_height - m_min_height ) * Mathf.Clamp( value, 0.0f, 1.0f );
			RefPosition = new Vector3( RefPosition.x, height, RefPosition.z );
		}
	}

	// キャラやカメラの現在の回転を取得設定するプロパティですが
	// 初期設定で本体に余計なスクリプトを設定していない場合などは
	// キャラの初期回転はm_chara_euler_anglesを使用してください
	public Vector3 CharaRotation
	{
		get{ return ( m_hold_chara != null ) ? m_hold_chara.transform.localEulerAngles : m_chara_euler_angles; }
		private set
		{
			if( m_hold_chara != null )
			{
				m_hold_chara.transform.localEulerAngles = value;
			}
			else
			{
				m_chara_euler_angles = value;
			}
		}
	}
	
	public Vector3 CameraRotation
	{
		get{ return m_refernce_point.transform.localEulerAngles; }
		private set{ m_refernce_point.transform.localEulerAngles = value; }
	}

	//-----------------------------
	// 以下行動コマンド.
	//-----------------------------
	public void MoveZoom( float _next )
	{
		// Only the target is clamped; delta is current minus target, so with current 5 and target
		// 3, delta 2 decays toward 0 in UpdateCameraMoving.
		m_next.Zoom = _next;
		if( m_next.Zoom < m_min_zoom ){ m_next.Zoom = m_min_zoom; }
		if( m_max_zoom < m_next.Zoom ){ m_next.Zoom = m_max_zoom; }

		m_delta.Zoom = Zoom - m_next.Zoom;
	}
	
	public void MoveZoomNormal( float _next )
	{
		float next = m_min_zoom + ( m_max_zoom - m_min_zoom ) * Mathf.Clamp( _next, 0.0f, 1.0f );
		MoveZoom( next );
	}

	public void MoveRefPosition( Vector3 _next )
	{
		// Only height is clamped; x and z pass through unchanged.
		float height = Mathf.Clamp( _next.y, m_min_height, m_max_height );
		m_next.RefPosition = new Vector3( _next.x, height, _next.z );
		m_delta.RefPosition = RefPosition - m_next.RefPosition;
	}

	public void MoveRefPosition( int _vector_index, float _next )
	{
		// Indexes 0 to 2 select x, y and z; other axes take their current value, which replaces
		// any motion still pending on them.
		if( _vector_index < 0 || 3 <= _vector_index ){ return; }
		Vector3 vec = RefPosition;
		vec[_vector_index] = _next;
		MoveRefPosition( vec );
	}

	public void MoveCharaRotation( Vector3 _next )
	{
		m_next.CharaRotation = _next;
		// Delta is the shortest signed turn from target back to current; for current 350 and
		// target 10, CalcDeltaAngle gives 20, delta is -20, and the blended angle moves from -10
		// to 10.
		m_delta.CharaRotation = -CalcDeltaAngle( CharaRotation, m_next.CharaRotation );
	}

	public void MoveCharaRotation( int _vector_index, float _next )
	{
		if( _vector_index < 0 || 3 <= _vector_index ){ return; }
		Vector3 vec = CharaRotation;
		vec[_vector_index] = _next;
		MoveCharaRotation( vec );
	}

	public void MoveCameraRotation( Vector3 _next )
	{
		m_next.CameraRotation = _next;
		m_delta.CameraRotation = -CalcDeltaAngle( CameraRotation, m_next.CameraRotation );
	}
	
	public void MoveCameraRotation( int _vector_index, float _next )
	{
		if( _vector_index < 0 || 3 <= _vector_index ){ return; }
		Vector3 vec = CameraRotation;
		vec[_vector_index] = _next;
		MoveCameraRotation( vec );
	}

	public void UpdateCameraMoving( float _influence = 1.0f )
	{
		// 移動
		float moving_rate = 1.0f - Mathf.Clamp( Time.deltaTime * 30.0f * _influence, 0.01f, 0.99f );
		m_delta.Zoom		*= moving_rate;
		m_delta.RefPosition	*= moving_rate;
		m_delta.CharaRotation *= moving_rate;
		m_delta.CameraRotation *= moving_rate;

		// Writing through the properties re-applies the zoom clamp and sends chara rotation either
		// to the model or to the stored angles.
		Zoom		= m_next.Zoom + m_delta.Zoom;
		CharaRotation = m_next.CharaRotation + m_delta.CharaRotation;
		CameraRotation = m_next.CameraRotation + m_delta.CameraRotation;
		RefPosition = m_next.RefPosition + m_delta.RefPosition;

		SyncCameraState();
		UpdateIdlingMotion();
	}

	public void MoveRefPointHeight( float _height_range )
	{
		// Narrows the height window around centre plus offset: 0 pins it to a 0.002 band, and 1
		// restores the full range set in EntryModel.
		float min_to_max = ( m_height_range * 0.5f );
		float offset = min_to_max * Mathf.Clamp( _height_range, 0.0f, 1.0f );
		m_min_height = m_chara_center.y + m_chara_offset.y - offset - 0.001f;
		m_max_height = m_chara_center.y + m_chara_offset.y + offset + 0.001f;

		// Tests the current height, not the pending target, and moves it to the nearer bound
		// through the usual easing.
		if( RefPosition.y < m_min_height )
		{
			MoveRefPosition( new Vector3( RefPosition.x, m_min_height, RefPosition.z ) );
		}
		else if( m_max_height < RefPosition.y )
		{
			MoveRefPosition( new Vector3( RefPosition.x, m_max_height, RefPosition.z ) );
		}
	}

	public float CalcShadowRange()
	{
		if( m_hold_chara != null )
		{
			// 影落とす距離を調べます
			float dist = Mathf.Abs( ( m_refernce_point.transform.position - m_camera_point.transform.position ).magnitude );
			float chara_diameter = 1.0f;
			GameCharaLogic chara_ = m_hold_chara.GetComponent<GameCharaLogic>();
			if( chara_ != null )
			{
				// The 0.5 and 2.0 cancel, so this term is scaled height times scaled width; for
				// height 2, width 1 and scale 1 the result is 3 plus the distance.
				chara_diameter = chara_.charaHeight * m_chara_scale * ( chara_.charaWidth * m_chara_scale * 0.5f ) * 2.0f;
			}
			return chara_diameter + dist + 1.0f;
		}
		else
		{
			return QualitySettings.shadowDistance;
		}
	}

	public float ChangeRefPointHeightNormalToHeight( float _normal_height )
	{
		// Same mapping as the RefPositionHeightNormal setter, returned instead of applied.
		return m_min_height + ( m_max_height - m_min_height ) * Mathf.Clamp( _normal_height, 0.0f, 1.0f );
	}

	//----------------------
	// 以下アイドリング用.
	//----------------------
	public void PlayIdlingMotion()
	{
		if( m_hold_chara == null ) { return; }

		GameCharaLogic chara = m_hold_chara.GetComponent<GameCharaLogic>();
		if( chara == null ) { return; }

		// 排他待機中にしないと, 回転中に
		// ロードが入るとアニメーションが中途半端になる.
		if( m_now_motion == MotionState.StandardMotion && ( m_idle_ended_time + ANIME_INTERPOLATION_TIME ) < Time.time )
		{
			chara.PlayAnime( IDLING_ANIME_NAME, ANIME_INTERPOLATION_TIME, WrapMode.Once, m_anime_flame_rate, false, false );
			m_standard_ended_time = Time.time;
			m_now_motion = MotionState.IdlingMotion;
		}
	}

	private void EndOfCharaLoad( GameObject _object, bool _created )
	{
		if( _created == true )
		{
			Common.Utility.ResetTransform( _object.transform, m_chara_parent );
			// New objects are parked far off with shadow receiving turned off until EntryModel
			// places them.
			_object.transform.localPosition = new Vector3( 0.0f, -10000.0f, -10000.0f );
			Renderer[] renderers = _object.GetComponentsInChildren<Renderer>();
			foreach( Renderer renderer in renderers )
			{
				renderer.receiveShadows = false;
			}
		}
	}
	
	private void SyncCameraState()
	{
		( m_camera ).transform.position = m_camera_point.position;
		( m_camera ).transform.LookAt( m_next.RefPosition );
		// The light copies the orbit rotation, so lighting turns with the camera.
		m_light.transform.rotation = m_refernce_point.rotation;
	}

	// モーション状態
	public enum MotionState
	{
		StandardMotion,		// 基本モーション.
		IdlingMotion,		// アイドリングモーション.
	}

	void UpdateIdlingMotion()
	{
		if( m_hold_chara == null ) { return; }

		GameCharaLogic chara = m_hold_chara.GetComponent<GameCharaLogic>();
		if( chara == null ) { return; }

		if( m_now_motion == MotionState.StandardMotion )
		{
			// Standard motion switches to idling automatically after 15 seconds.
			if( ( m_idle_ended_time + IDLE_START_TIME ) < Time.time )
			{
				chara.PlayAnime( IDLING_ANIME_NAME, ANIME_INTERPOLATION_TIME, WrapMode.Once, m_anime_flame_rate, false, false );
				m_standard_ended_time = Time.time;
				m_now_motion = MotionState.IdlingMotion;
			}
		}
		else if( m_now_motion == MotionState.IdlingMotion )
		{
			// Without an idling clip, the state returns to standard and the 15-second wait
			// restarts.
			if( ( chara.GetComponent<Animation>() == null || chara.GetComponent<Animation>().GetClip( IDLING_ANIME_NAME ) == null ) )
			{
				// モデルデータが存在しない.
				m_idle_ended_time = Time.time;
				m_now_motion = MotionState.StandardMotion;
			}
			else
			{
				AnimationState anime = chara.GetComponent<Animation>()[ IDLING_ANIME_NAME ];
				// Equals (2 - rate) times the clip length; for example, rate 0.5 with a 4 s clip
				// gives 6 s.
				float total_play_time = ( 1.0f - m_anime_flame_rate + 1.0f ) * anime.length;
				// Switches back one blend time before the computed end so the crossfade finishes
				// with the clip.
				if( ( m_standard_ended_time + total_play_time - ANIME_INTERPOLATION_TIME ) < Time.time )
				{
					chara.PlayAnime( STANDARD_ANIME_NAME, ANIME_INTERPOLATION_TIME, WrapMode.Loop, m_anime_flame_rate, false, false );
					m_idle_ended_time = Time.time;
					m_now_motion = MotionState.StandardMotion;
				}
			}
		}
	}

	/// <summary>
	/// Returns per-axis differences wrapped into [-180, 180); for example, from 10 to 350 the raw
	/// 340 becomes -20.
	/// </summary>
	Vector3 CalcDeltaAngle( Vector3 _from, Vector3 _to )
	{
		Vector3 angles = new Vector3();
		for( int i = 0; i < 3; ++i )
		{
			float delta = _to[i] - _from[i];
			delta -= Mathf.Floor( delta / 360.0f ) * 360.0f;
			if( 180.0f <= delta )
			{
				delta -= 360.0f;
			}
			angles[i] = delta;
		}
		return angles;
	}

	// プライベート状態.
    private bool m_is_error = true;
    private Camera m_camera;
    private Transform m_refernce_point;			// ここを公転中心とします
    private Transform m_camera_point;			// ここをカメラにセットします
    private GameObject	m_light;
    private MeshRenderer	m_floor;				// オーナー側で初期化してください.
    private Transform	m_chara_parent;
    private GameObject	m_hold_chara;
    private float		m_min_zoom;
    /// <summary>
    /// Default bounds of 0 and 1 keep the normal mappings finite before any model is loaded.
    /// </summary>
    private float		m_max_zoom = 1.0f;
    /// <summary>
    /// Holds the chara rotation while no model exists.
    /// </summary>
    private Vector3		m_chara_euler_angles;
    private Vector3		m_chara_center;			// 公転中心相対
    private Vector3		m_chara_offset;			// 公転中心相対
    private float		m_min_height;			// 公転中心相対
    private float		m_max_height = 1.0f;	// 公転中心相対
    private float		m_height_range = 1.0f;	// 公転中心相対

	private MotionState	m_now_motion;
	/// <summary>
	/// Time the standard motion last began.
	/// </summary>
	private float		m_idle_ended_time;
	/// <summary>
	/// Time the idling motion last began.
	/// </summary>
	private float		m_standard_ended_time;

	public float		m_large_height_line = 9.0f;
	public float		m_large_width_line = 4.5f;
	public float		m_initial_camera_angle = 10.0f;

	private float		m_anime_flame_rate = 1.0f;

	private float		m_chara_scale = 1.0f;

	// カメラ状態構造体
	public struct CameraState
	{
		public float	Zoom;
		public Vector3	RefPosition;
		public Vector3	CharaRotation;
		public Vector3	CameraRotation;
	}
	/// <summary>
	/// m_next holds the targets and m_delta holds the current value minus the target; the shown
	/// value is always target plus delta.
	/// </summary>
	private CameraState	m_delta = new CameraState();
	private CameraState	m_next = new CameraState();
}
