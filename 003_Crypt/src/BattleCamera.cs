/*
 * Drives the battle camera rig, and the main camera parented under it, in one of two modes. While
 * a named clip on the animation object is playing, UpdateAnime makes Update return early and
 * LateUpdate moves the main camera to the animated position and target markers and takes its field
 * of view from a marker's x scale. Otherwise Update builds a target transform, either framing a
 * watched character or orbiting the key character and the enemies' centroid under touch control,
 * and eases this object's local position, rotation and scale toward it. On the first normal frame
 * after an animation, Update restores the parent, transform, field of view and AspectCamera
 * settings that PlayAnime saved. Shake adds a decaying vertical wobble to the main camera
 * afterwards.
 */
using UnityEngine;

// バトルパートのカメラワーク
public class BattleCamera : MonoBehaviour
{
	/// <summary>
	/// Divisor for the easing rate used with a fixed move target: lerpRate = deltaTime*30/5, which
	/// is about 0.1 per frame at 60 fps.
	/// </summary>
	float m_moveDivRate = 5f;
	/// <summary>
	/// Divisor used in free orbit mode: at 60 fps, 30/60/20 = 0.025 per frame, so slower than the
	/// fixed-target rate.
	/// </summary>
	float m_moveDivRateNormal = 20f;
	/// <summary>
	/// Field of view recorded in Start and put back when an animation ends with the transform reset
	/// enabled.
	/// </summary>
	float m_prevFov = 60f;

	[SerializeField] private GameObject				mainCamera;			//! メインカメラオブジェクト
	[SerializeField] private float					m_maxRefOffset = 3f;			//! 最大のリファレンスオフセット距離
	[SerializeField] private float					m_minEyeLength = 10f;		//! 最小カメラ距離
	[SerializeField] private float					m_nearCameraAngleRange = 45f;//! 近づくときカメラの限界角
	[SerializeField] private float					m_farCameraAngleRange = 20f;	//! 離れる時カメラの限界角
	[SerializeField] private float					m_nearCharaRange = 2f;		//! 近づく時カメラのキャラ前後ポジション
	[SerializeField] private float					m_farCharaRange = 10f;		//! 離れる時カメラのキャラ前後ポジション
	[SerializeField] private float					m_nearRefHeight = 0f;		//! 近づく時カメラの注視点高さ
	[SerializeField] private float					m_farRefHeight = 0.5f;		//! 離れる時カメラの注視点高さ
	[SerializeField] private float					m_eyePosOffsetY = 2f;		//! カメラ位置の高さ
	[SerializeField] private float					m_touchMoveSpeed = 30f;		//! カメラの横移動の速さ
	[SerializeField] private float					m_limitFov = 0f;				//! カメラのfov値の上限

	private Transform				m_movePos = null;			//! カメラ基準位置（null以外位置に追従）
	private bool					m_isLockMovePos = false;	//! カメラ基準位置のロック（LookAtBattleCharaでのイベントカメラ用）
	private BattleChara				m_lookAtBtlChara = null;	//! 注視するバトルキャラ

	private bool					m_isNowTouchCtrl = false;	//! タッチコントロール中フラグ
	/// <summary>
	/// Degrees per second of orbit around the rig's position. Touch drags add to it and it decays
	/// every free-mode frame.
	/// </summary>
	private float					m_moveRotY = 0f;			//! キャラ中央起点のｙ軸回転速度

	/// <summary>
	/// Set by UpdateAnime while a clip drives the camera. LateUpdate reads it, and Update clears it
	/// once the animation stops.
	/// </summary>
	private bool					m_isPrevPlayAnime = false;	//! 前フレームでアニメ再生したかフラグ
	private bool					m_isPrevUpdateProj = false;	//! 前フレームでプロジェクション行列を更新したかフラグ
	/// <summary>
	/// Restored to the AspectCamera on the first normal frame after an animation.
	/// </summary>
	private Rect					m_prevCameraRect;			//! 前フレームでのカメラレクト

	private bool					m_isNoInterp = false;		//! 補間カットフラグ
	private bool					m_isForceUpdateCamera = false;//! カメラを無理矢理更新する

	private bool					m_setInitTransAfterAnime = true;//! アニメ後にカメラのTransを元に戻すフラグ

	/*! カスタム補間用 */
	private float					m_customInterpRate = 1f;	//! カメラ補間速度、1が基本、値が大きいほど遅くなる
	/// <summary>
	/// While above zero, m_customInterpRate replaces the divisor and this counts down by deltaTime
	/// each Update.
	/// </summary>
	private float					m_customInterpTime = 0f;	//! カスタム補間の継続時間

	[SerializeField] private GameObject				m_animeObj = null;
	[SerializeField] private Transform				m_animePosObj = null;
	[SerializeField] private Transform				m_animeRefObj = null;
	/// <summary>
	/// Reused as the target transform in both the look-at and the free orbit modes.
	/// </summary>
	[SerializeField]	private Transform				m_localMovePos = null;		//! アニメ中やキャラを見る時の原点
	private string					m_animePlayName = null;		//! アニメ名
	private AspectCamera			m_aspectCamera = null;		//! アスペクト制御用
	private bool					m_isAnimeEndAutoStop = false;//! アニメーションの終端に達したら自動で停止するか
	private bool					m_playAnimeFullRect = false;	//! アニメーションをフルレクトでプレイするか

	[SerializeField] private float					m_shakeTime = 0.3f;				//! カメラシェイクの時間
	[SerializeField] private float					m_shakeHeight = 1.5f;			//! カメラシェイクの振幅
	[SerializeField] private float					m_shakeAmpScale = 4.0f;			//! カメラシェイクの波打つ係数
	private float					m_shakeNowTime = 0f;			//! カメラシェイクの残り時間

#region プロパティ類
	public GameObject MainCamera
	{
		get{ return mainCamera; }
	}

	private bool	m_isAnimeLoaded = false;	//! アニメロードフラグ
	public bool IsAnimeLoaded
	{
		get{return m_isAnimeLoaded;}
		set{m_isAnimeLoaded = value;}
	}

	/*! @brief シーケンスの終端で自動停止するかどうか */
	public bool IsAnimeEndAutoStop
	{
		get{return m_isAnimeEndAutoStop;}
		set{m_isAnimeEndAutoStop = value;}
	}
#endregion

	// スタート
	void Start()
	{
		// Makes sure an Animation component exists, so that PlayAnime and AddAnime find one.
		if(m_animeObj != null && m_animeObj.animation == null)
		{
			m_animeObj.AddComponent<Animation>();
		}

		m_prevFov = mainCamera.camera.fieldOfView;

		// Requires an AspectCamera on the main camera. Later calls use m_aspectCamera without a
		// null check.
		m_aspectCamera = mainCamera.GetComponent<AspectCamera>();
		m_prevCameraRect = m_aspectCamera.ViewPortRect;
		
		m_shakeNowTime = 0f;
	}

	/*! @brief カメラの位置決定オブジェ、Transform.positionをここから消費 */
	public void SetMovePos(Transform _movePos, bool _lock=false)
	{
		// In Update a non-null transform here is followed only when no look-at character is set. A
		// null transform with _lock set stops the free orbit and leaves the rig where it is.
		m_movePos = _movePos;
		m_isLockMovePos = _lock;
	}

	/*! @brief 注視するバトルキャラ */
	public void SetLookAtBtlChara(BattleChara _btlChara)
	{
		m_lookAtBtlChara = _btlChara;
	}

	/*! @brief 移動補間を一切かかえさない実験　んーおそくなるんだったら意味ないし対策がいるかもね 
	 * 
	 * @param _flag カメラ補間するかしないか
	 */
	public void SetNoInterp(bool _flag)
	{
		// Cleared at the end of every normal Update, so it applies to one eased frame. It stays
		// set across paused or animated frames.
		m_isNoInterp = _flag;
	}

	/*! @brief 特殊補間警告
	 * 
	 * @param _interpRate 補間レートを管理する奴　1が基準で、大きいほど補間の速度が遅くなる
	 * @param _time _interpRateの効果がいつまで続くか
	 */
	public void SetCustomInterp(float _interpRate, float _time)
	{
		// Example: a rate of 30 at 60 fps gives lerpRate = (1/60)*30/30, about 0.017, so the
		// camera moves very slowly until _time runs out.
		m_customInterpRate = _interpRate;
		m_customInterpTime = _time;
	}
	
	/*! @brief アニメーションカメラの基準位置オブジェ
	 * 
	 * @param _trans カメラの基準位置オブジェ、nullだと基準在中リす
	 */
	public void SetAnimeBasePos(Transform _trans)
	{
		if(m_animeObj == null)
		{
			return;
		}
		if(_trans != null)
		{
			// Copies the world pose of _trans into the animation object's local pose.
			m_animeObj.transform.localPosition = _trans.position;
			m_animeObj.transform.localRotation = _trans.rotation;
		}
		else
		{
			m_animeObj.transform.localPosition = Vector3.zero;
			m_animeObj.transform.localEulerAngles = Vector3.zero;
		}
	}
	
	/*! @brief アニメーションカメラの基準位置オブジェ
	 * 
	 * @param _pos カメラの基準位置
	 * @param _quat カメラの基準回転
	 */
	public void SetAnimeBasePos(Vector3 _pos, Quaternion _quat)
	{
		if(m_animeObj == null)
		{
			return;
		}
		m_animeObj.transform.localPosition = _pos;
		m_animeObj.transform.localRotation = _quat;
	}

	/*! @brief アニメーションカメラ再生開始！
	 * 
	 * @param _animeName アニメーションの名前
	 * @param _autoStop アニメーションの終端で自動停止するかどうか
	 * @param _full_rect フルレクトで再生するかどうか
	 * @param _init_trans 終端で元のトランスフォームに戻すかどうか
	 * @param _startTime 開始時間　単位は秒　normalizedTime(0..1)でないことに注意！
	 */
	public bool PlayAnime(string _animeName, bool _autoStop, bool _full_rect = false, bool _init_trans = true, float _startTime = 0f)
	{
		print("PlayAnime(" + _animeName + ")");
		
		if(m_animeObj == null)
		{
			return false;
		}
		
		Animation anime = m_animeObj.animation;
		if(anime == null)
		{
			return false;
		}
		
		if(m_animePlayName != null)
		{
			// Stops the previous clip before switching clips.
			anime.Stop(m_animePlayName);
		}
		
		AnimationState state = anime[_animeName];
		if(state == null)
		{
			return false;
		}
		
		// ClampForever keeps the state enabled and holds the last frame while normalizedTime
		// passes 1. UpdateAnime's end check depends on this.
		state.wrapMode = WrapMode.ClampForever;
		
		anime.Play(_animeName);
		// The start time is set after Play, in seconds.
		state.time = _startTime;
		
		// The aspect settings are captured only when no animation is already active. Chained
		// animations therefore restore the values from before the first one, not values left by an
		// earlier animation.
		bool isAlreadyPlaying = m_isPrevPlayAnime || m_animePlayName != null;
		m_animePlayName = _animeName;
		m_isAnimeEndAutoStop = _autoStop;
		
		if(!isAlreadyPlaying)
		{
			m_isPrevUpdateProj = m_aspectCamera.EnableUpdareProjectionMatrix;
			m_prevCameraRect = m_aspectCamera.ViewPortRect;
		}
		m_aspectCamera.EnableUpdareProjectionMatrix = true;
		
		m_playAnimeFullRect = _full_rect;
		
		m_setInitTransAfterAnime = _init_trans;

		return true;
	}

	/*! @brief アニメーション停止、デバッグ用 */
	public void StopAmime()
	{
		if(m_animePlayName == null)
		{
			return;
		}
		
		// m_isPrevPlayAnime stays true here. The next Update finds no clip name and runs the
		// restore block.
		Animation anime = m_animeObj.animation;
		if(anime == null)
		{
			return;
		}
		
		AnimationState state = anime[m_animePlayName];
		if(state == null)
		{
			return;
		}
		
		anime.Stop();
		
		state.normalizedTime = 1.0f;
		state.enabled = false;
		
		m_animePlayName = null;
	}
	
	/*! @brief アニメーションカメラ追加 */
	public bool AddAnime( GameObject _resAnime )
	{
		if(m_animeObj == null)
		{
			return false;
		}
		
		print("AddAnime(" + _resAnime.name + ")");
		
		Animation anime = m_animeObj.animation;
		
		// インスタンシエートでつくらないとだめかも
		_resAnime = Instantiate(_resAnime) as GameObject;
		
		// ここからクローン
		
		Animation[]	resAnimes = _resAnime.GetComponents<Animation>();
		foreach(Animation resAnim in resAnimes)
		{
			foreach(AnimationState state in resAnim.animation)
			{
				if(state.clip != null)
				{
					anime.AddClip(state.clip, state.name);
				}
			}
		}
		
		Destroy(_resAnime);
		
		return true;
	}

	/*! @brief アニメーションカメラ削除 */
	public bool DeleteAnime( )
	{
		if(m_animeObj == null)
		{
			return false;
		}
		
		// Replaces the Animation component to drop every added clip.
		Destroy(m_animeObj.animation);
		m_animeObj.AddComponent<Animation>();

		return true;
	}

#region アニメーション
	/*! @brief アニメーションカメラの更新
	 * 
	 * @return アニメーションシーケンスのコントロールフラグ、trueだとアニメーション更新なので通常更新が動かない。
	 */
	bool UpdateAnime()
	{
		if(m_animePlayName == null)
		{
			return false;
		}
		
		Animation anime = m_animeObj.animation;
		if(anime == null)
		{
			return false;
		}
		
		// A clip name that no longer resolves is cleared, and normal camera control resumes.
		AnimationState state = anime[m_animePlayName];
		
		if(state == null)
		{
			print("UpdateAnime(" + m_animePlayName + ") false");
			m_animePlayName = null;
			return false;
		}

		bool ret = true;
		// A disabled state is restarted. The method then returns the previous frame's flag, so on
		// a restart before any animated frame the normal update still runs once.
		if(state.enabled == false)
		{
			state.wrapMode = WrapMode.ClampForever;
			anime.Play(m_animePlayName);
			print("UpdateAnime(" + m_animePlayName + ") Play");
			ret = m_isPrevPlayAnime;
		}
		else if(state.normalizedTime >= 1f && m_isAnimeEndAutoStop)
		{
			print("UpdateAnime(" + m_animePlayName + ") End");
			
			anime.Stop();
			m_animePlayName = null;

			state.enabled = false;
			
			ret = false;
		}
		
		// Latches the flag that LateUpdate uses to position the camera from the animation markers.
		if(ret)
		{
			m_isPrevPlayAnime = true;
		}
		
		return ret;
	}

	/*! @brief アニメーションを再生しているか取得 */
	public bool IsPlayAnime()
	{
		return m_isPrevPlayAnime;
	}
	
	/*! @brief アニメーションシーケンスが終わったかどうか */
	public bool IsEndAnime()
	{
		if(!IsPlayAnime())
		{
			return true;
		}
		
		Animation anime = m_animeObj.animation;
		if(anime == null)
		{
			return true;
		}
		
		AnimationState state = anime[m_animePlayName];
		// Reports the end once the clip passes its last frame, even while the camera is still held
		// on that frame.
		if(state == null || state.normalizedTime >= 1f)
		{
			return true;
		}
		
		return false;
	}
#endregion

//　更新処理
#region Update
	/*! @brief カメラの角度をキープしつつ敵に引っかからないカメラの距離を取得 */
	public float CalcCameraLength(Vector3 _vEyeDir, Vector3 _vEyePos, float _length, 
			BattleChara[]	btlEnemyAry,	ref	float	_retMaxHeight)
	{
		// The half-angle used for lateral fit is fov/2 scaled by aspect and viewport height, and
		// the angle used for height fit is fov/2. Both get 3 degrees of margin. Example: fov 60
		// gives 33 degrees for height, with a tangent of about 0.65.
		float vertFov = mainCamera.camera.aspect * mainCamera.camera.rect.height * mainCamera.camera.fieldOfView/2f + 3f;
		float horzFov = mainCamera.camera.fieldOfView/2f + 3f;
		vertFov *= Mathf.Deg2Rad;
		horzFov *= Mathf.Deg2Rad;
		
		float vTan = Mathf.Tan(vertFov);
		float hTan = Mathf.Tan(horzFov);

		foreach(BattleChara btlChara in btlEnemyAry)
		{
			// Raises _retMaxHeight to the tallest enemy, starting from the caller's value.
			if(_retMaxHeight < btlChara.charaHeight)
			{
				_retMaxHeight = btlChara.charaHeight;
			}
			
			Vector3 refPos = btlChara.transform.position;
			// camDotRefXZ is the character's distance along the flattened eye direction.
			// xzOnTrueRef is its offset from that point on the eye axis, and refDist is the length
			// of that offset.
			Vector3 camToRef = refPos - _vEyePos;
			camToRef.y = 0f;
			float camDotRefXZ = Vector3.Dot(camToRef, _vEyeDir);
			
			Vector3 xzOnTrueRef = refPos - (camDotRefXZ * _vEyeDir + _vEyePos);
			Vector3 vDirToRefX = xzOnTrueRef.normalized;
			Vector3 vDirToRefY = Vector3.Cross(vDirToRefX, _vEyeDir);
			// The perpendicular axis is flipped to point upward, so the height test measures above
			// the axis.
			if(vDirToRefY.y < 0f)
			{
				vDirToRefY *= -1f;
			}
			float refDist = Vector3.Dot(xzOnTrueRef, vDirToRefX);
			
			// Effective half-width is max(0.8*width, 0.6*height, 1.5). Example: width 1, height 3
			// gives max(0.8, 1.8, 1.5) = 1.8.
			float charaWidth = btlChara.charaWidth * 0.8f;
			if(charaWidth < btlChara.charaHeight * 0.6f )
			{
				charaWidth = btlChara.charaHeight * 0.6f;
			}
			if(charaWidth < 1.5f )
			{
				charaWidth = 1.5f;
			}
			refDist += charaWidth;
	
			// refDist/vTan is the distance at which the character's edge enters view. Any
			// shortfall against its current depth is added to _length, and these additions
			// accumulate over the enemies.
			camDotRefXZ = refDist/vTan - camDotRefXZ;
			
			if(camDotRefXZ > 0)
			{
				_length += camDotRefXZ;
			}
			
			// The point at 90% of the character's height, projected on the upward axis and divided
			// by hTan, gives a minimum distance. _length is raised to it but not summed.
			float camDotRefYZ = Vector3.Dot(xzOnTrueRef + new Vector3(0f,btlChara.charaHeight*0.9f,0f), vDirToRefY);

			camDotRefYZ /= hTan;
			
			if(_length < camDotRefYZ)
			{
				_length = camDotRefYZ;
			}
		}
		
		return _length;
	}
	
	
	/*! @brief カメラ更新 */
	void Update()
	{
		// While paused nothing moves and the shake timer does not advance.
		if(BattleManager.IsPause())
		{
			return;
		}
		
		// During an animation LateUpdate places the camera, so the normal logic is skipped.
		if(UpdateAnime())
		{
			return;
		}
		
		// Runs once on the first normal frame after an animation.
		if(m_isPrevPlayAnime)
		{
			mainCamera.transform.parent = transform;
			if(m_setInitTransAfterAnime)
			{
				mainCamera.transform.localPosition = new Vector3(0f, 0f, -1f);
				mainCamera.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
				mainCamera.transform.localScale = new Vector3(1f,1f,1f);
				mainCamera.camera.fieldOfView = m_prevFov;
			}
			
			m_isPrevPlayAnime = false;
			m_isAnimeEndAutoStop = false;
			
			// Restores the projection and viewport state saved by PlayAnime.
			m_aspectCamera.EnableUpdareProjectionMatrix = m_isPrevUpdateProj;
			m_aspectCamera.ViewPortRect = m_prevCameraRect;

			m_isPrevUpdateProj = false;
			m_aspectCamera.EnableCustomUpdateProj = true;
			
			if(m_playAnimeFullRect)
			{
				m_aspectCamera.UpdateProjectionMatrix();
			}
			
			m_playAnimeFullRect = false;
		}

		Transform tmpMovePos = m_movePos;
		float moveDivRate = m_moveDivRate;
		if(m_lookAtBtlChara != null)
		{
			// The aim point is midway between head and waist, lowered by 0.3*height capped at 1,
			// then pushed half the width along the character's facing. Example: height 5 gives
			// 1.5, which is capped to 1.
			Vector3 refPos = (m_lookAtBtlChara.HeadTransform.position + m_lookAtBtlChara.WaistTransform.position)*0.5f;
			float upOffset = m_lookAtBtlChara.charaHeight * 0.3f;
			if(upOffset > 1f)
			{
				upOffset = 1f;
			}
			refPos.y -= upOffset;
			refPos += m_lookAtBtlChara.transform.rotation * new Vector3( 0f, 0f, m_lookAtBtlChara.charaWidth * 0.5f);
			
			Vector3 localCenter = refPos;
			Vector3 worldCenter = mainCamera.transform.position;
			Vector3 worldCenterToCenter = localCenter - worldCenter;
			
			// Aiming from the main camera's current position keeps the present viewing direction
			// and changes only the distance.
			Quaternion localRot = Quaternion.LookRotation(worldCenterToCenter);
			
			float length = worldCenterToCenter.magnitude;
			
			// Distance is max(4*width, 8).
			float maxCameraDist = m_lookAtBtlChara.charaWidth * 4f;
			if(maxCameraDist < 8f)
			{
				maxCameraDist = 8f;
			}
			length = maxCameraDist;

			worldCenter = localRot * new Vector3(0f, 0f, -length) + localCenter;
			// Keeps the eye at least 1 above the ground and re-aims from the raised point.
			if(worldCenter.y < 1f)
			{
				worldCenter.y = 1f;
				localRot = Quaternion.LookRotation(localCenter - worldCenter);
			}
			
			tmpMovePos = m_localMovePos;
			tmpMovePos.rotation = localRot;
			tmpMovePos.localScale = new Vector3(1f, 1f, length);
			tmpMovePos.position = localCenter;
			
			moveDivRate = 8f;
			
		}
		else if(m_movePos == null && m_isLockMovePos == false)
		{
			Vector3 vecRefPos = transform.position;
			Vector3 vecCameraPos = mainCamera.transform.position;
				
			// Touches count only when BattleManager.IsRunningExludeMenu() is false.
			bool isTouchCtrl = !(BattleManager.IsRunningExludeMenu()) 
									&& InputTouch.GetTouchCount() > 0;
			
			// Orbit speed decays by 1/(1+30dt) while touching and by 1/(1+10.5dt) otherwise. At 60
			// fps that is ÷1.5 and ÷1.175 per frame.
			float dy = Time.deltaTime * 30;
			
			if(isTouchCtrl)
			{
				m_moveRotY /= 1f+dy;
			}
			else
			{
				m_moveRotY /= 1f+0.35f*dy;
			}

			if(m_isNowTouchCtrl == false)
			{
				// A drag starts only when touch 0's y over Screen.height exceeds 0.40. Once
				// started, it continues until all touches end.
				if(isTouchCtrl && InputTouch.GetTouchPos(0).y/Screen.height > 0.40f)
				{
					m_isNowTouchCtrl = true;
				}
			}
			else
			{
				if(isTouchCtrl)
				{
					float moveX = InputTouch.GetTouchDeltaPos(0).x * m_touchMoveSpeed;
					m_moveRotY += moveX;
				}
				else
				{
					m_isNowTouchCtrl = false;
				}
			}
			
			
			// Rotates the camera position about the world Y axis through the rig's position by
			// m_moveRotY*dt degrees.
			if(m_moveRotY != 0)
			{
				float dt = Time.deltaTime;
				Vector3 vecCenterToCamera = vecCameraPos - vecRefPos;
				Quaternion quatMove = Quaternion.AngleAxis( m_moveRotY * dt , new Vector3(0f, 1f, 0f));
				vecCameraPos = quatMove * vecCenterToCamera + vecRefPos;
			}

			moveDivRate = m_moveDivRateNormal;
			
			BattleChara	curBttlChara	=	BattleManager.GetBattleChara(
													BattleManager.GetCurrentCharaID());
			if(curBttlChara != null)
			{
				Vector3	vCurrentCharaPos = curBttlChara.transform.position;

				// キーポジション含めて参照用重心を取得する
				BattleChara[] btlEnemyAry = 
						BattleManager.GetEnableBattleCharaAll(true, false);
				
				if(btlEnemyAry != null)
				{
					// 重心取得
					Vector3	vGravity	=	new Vector3();
					
					// キーポジションもひっくるめて参照重心を取得するよ
					float fGravityCoe = 0f;
					Vector3	vDGravityDir = new Vector3();
					
					foreach(BattleChara btlChara in btlEnemyAry)
					{
						vGravity	+=	btlChara.transform.position;
					}
					// Centroid of the enabled characters returned by the manager.
					vGravity	/=	btlEnemyAry.GetLength(0);
					
					bool isInverse = false;
					if(BattleManager.IsAttackFever())
					{
						// フィーバー中はキーキャラが反対を向くので、カメラもひっくり返す必要がある
						// なのでキーを逆に見るカメラにするよ
						vCurrentCharaPos = vGravity;
						vGravity = curBttlChara.transform.position;
							
						isInverse = true;
					}
					
					Vector3	vGravityCenterDir = vGravity - vCurrentCharaPos;
					vDGravityDir = vGravityCenterDir.normalized;
					// Dotting a vector with its own normal gives its length, the key-to-centroid
					// distance.
					fGravityCoe = Vector3.Dot(vGravityCenterDir, vDGravityDir);
					// Example with max offset 3: a distance of 10 puts the aim 3 toward the
					// centroid, and a distance of 4 puts it at the midpoint. A distance of 1 keeps
					// the rig position and uses the camera-to-rig direction instead, with no
					// inversion.
					if(fGravityCoe*0.5f > m_maxRefOffset)
					{
						vecRefPos = vDGravityDir * m_maxRefOffset + vCurrentCharaPos;
					}
					else if(fGravityCoe > 1.5f)
					{
						vecRefPos = vGravityCenterDir * 0.5f + vCurrentCharaPos;
					}
					else
					{
						vDGravityDir = vecRefPos - vecCameraPos;
						vDGravityDir = Vector3.Normalize(vDGravityDir);
						fGravityCoe = 0f;
						isInverse = false;
					}
					if(isInverse)
					{
						vDGravityDir *= -1f;
					}
					
					float nearFactor = 0f;
					// nearFactor goes from 0 at the near range to 1 at the far range. Example with
					// 2 and 10: a distance of 6 gives 0.5.
					if(fGravityCoe > m_nearCharaRange)
					{
						nearFactor = (fGravityCoe - m_nearCharaRange) 
								/ (m_farCharaRange - m_nearCharaRange);
						if(nearFactor > 1f)
						{
							nearFactor = 1f;
						}
					}
					
					MapBattleInfo mapBtlInfo = BattleManager.MapBtlInfo;
					float	battle_max_fallen_range = mapBtlInfo.MaxMoveRangeForAttacker;
					
					// キーキャラの移動範囲に即した制限
					
					vecRefPos.y = 0f;
					// Keeps the aim point within MaxMoveRangeForAttacker of the world origin,
					// horizontally.
					if(vecRefPos.sqrMagnitude > battle_max_fallen_range*battle_max_fallen_range)
					{
						vecRefPos = vecRefPos.normalized * battle_max_fallen_range;
					}

					Vector3 vecLengthSrc = vecCameraPos - vecRefPos;
					vecLengthSrc.y = 0f;
					Vector3 vecLengthTmp = vecLengthSrc.normalized;
					// The direction is flipped so that it points from the group back toward the
					// side the camera should sit on.
					vDGravityDir *= -1f;
					
					// The allowed yaw spread goes from 45 to 20 degrees as nearFactor goes from 0
					// to 1. Example: 0.5 gives 32.5.
					float cameraRadius = (m_farCameraAngleRange - m_nearCameraAngleRange)*nearFactor + m_nearCameraAngleRange;
					float vecLengthTmpRad = Mathf.Atan2(vecLengthSrc.x, vecLengthSrc.z);
					float vecGravityDirRad = Mathf.Atan2(vDGravityDir.x, vDGravityDir.z);
					float afterRad = Mathf.DeltaAngle(vecGravityDirRad, vecLengthTmpRad);
					if(afterRad > Mathf.PI)
					{
						afterRad -= Mathf.PI*2;
					}
					else if(afterRad <= -Mathf.PI)
					{
						afterRad += Mathf.PI * 2;
					}
					
					// 角度がダメそうだったら角度で補正する
					if(Mathf.Abs(afterRad) > Mathf.Deg2Rad * cameraRadius)
					{
						if(afterRad < 0)
						{
							vecLengthTmp = Quaternion.AngleAxis( -cameraRadius , new Vector3(0f, 1f, 0f)) * vDGravityDir;
						}
						else
						{
							vecLengthTmp = Quaternion.AngleAxis( cameraRadius , new Vector3(0f, 1f, 0f)) * vDGravityDir;
						}
					}

					// Starts at the minimum eye length, then lengthens so that every enemy fits.
					// charaHeight collects the tallest enemy, with a floor of 1.5.
					vecCameraPos = vecLengthTmp * m_minEyeLength + vecRefPos;
					float vecLength = m_minEyeLength;
					
					float charaHeight = 1.5f;

					vecLengthTmp*=-1f;
					vecLength = CalcCameraLength(vecLengthTmp, vecCameraPos, vecLength,
						btlEnemyAry,ref	charaHeight);
					
					vecCameraPos = vecLengthTmp * -vecLength + vecRefPos;
					
					float currentMaxCameraDist = mapBtlInfo.MaxMoveRangeForCamera;
					
					// カメラの移動範囲に即した制限
					
					vecCameraPos.y = 0f;
					if(vecCameraPos.sqrMagnitude > currentMaxCameraDist*currentMaxCameraDist)
					{
						vecCameraPos = vecCameraPos.normalized * currentMaxCameraDist;
					}
					
					vecRefPos.y = (m_farRefHeight - m_nearRefHeight) * nearFactor + m_nearRefHeight;
					float eyeHeightOffset = m_eyePosOffsetY;
					
					float oldProjHeight = vecRefPos.y;
					// For enemies 8 or taller the aim rises to 15% of their height and the eye
					// offset drops by twice that rise, with a floor of 0.5. Example: height 10 and
					// aim 0 gives aim 1.5 and offset 2-3 = -1, which is clamped to 0.5.
					if(charaHeight >= 8f)
					{
						float LongTargetCenterChange = charaHeight * 0.15f - oldProjHeight;
						if(LongTargetCenterChange > 0f)
						{
							vecRefPos.y = charaHeight * 0.15f;
							eyeHeightOffset -= LongTargetCenterChange * 2f;
							if(eyeHeightOffset < 0.5f)
							{
								eyeHeightOffset = 0.5f;
							}
						}
					}
					
					
					// Eye height uses the aim height from before the tall-enemy adjustment.
					vecCameraPos.y = oldProjHeight + eyeHeightOffset;
					
					tmpMovePos = m_localMovePos;
					tmpMovePos.localPosition = vecRefPos;
					tmpMovePos.localRotation = Quaternion.LookRotation(vecRefPos - vecCameraPos);

					// The z scale carries the eye distance. With the main camera at local
					// (0,0,-1), as set after an animation, scaling places it vecLength units
					// behind the aim point.
					tmpMovePos.localScale = new Vector3(1f, 1f, vecLength);
				}
			}
		}
		else
		{

			m_moveRotY = 0f;
		}

		if(m_customInterpTime > 0f)
		{
			m_customInterpTime -= Time.deltaTime;
			moveDivRate = m_customInterpRate;
		}
	
		// With no target, for example when locked or when there is no current character, the rig
		// stays where it is.
		if(tmpMovePos)
		{
			// Rates above 1, which can happen with a long frame or a small divisor, snap straight
			// to the target.
			float lerpRate = Time.deltaTime * 30 / moveDivRate;
			if(m_isNoInterp || lerpRate > 1f)
			{
				lerpRate = 1f;
			}

			transform.localScale = Vector3.Lerp(transform.localScale, 
							tmpMovePos.localScale, lerpRate);
			transform.localRotation = Quaternion.Slerp(transform.localRotation, 
							tmpMovePos.localRotation, lerpRate);
			transform.localPosition = Vector3.Lerp(transform.localPosition, 
							tmpMovePos.localPosition, lerpRate);
		}

		m_isNoInterp = false;
		
		// シェイク中だったら振動を付け加えるよ
		if(m_shakeNowTime > 0f)
		{
			// The y offset is sin((1-r)*ampScale*π)*r*height, where r is the fraction of shake
			// time left. With a scale of 4 this makes two full oscillations that shrink to zero.
			// The final frame sets y back to 0.
			Vector3 offsetLocalPos = mainCamera.transform.localPosition;
			
			m_shakeNowTime -= Time.deltaTime;
			if(m_shakeNowTime <= 0f)
			{
				m_shakeNowTime = 0f;
				offsetLocalPos.y = 0f;
			}
			else
			{
				float lerpRate = m_shakeNowTime / m_shakeTime;
				float shakeOffset = Mathf.Sin((1f - lerpRate) * m_shakeAmpScale * Mathf.PI) * lerpRate * m_shakeHeight;
				offsetLocalPos.y = shakeOffset;
			}
			
			mainCamera.transform.localPosition = offsetLocalPos;
		}
	}

	/*! @brief アニメーション中のカメラ更新 */
	void LateUpdate()
	{
		if(m_isPrevPlayAnime)
		{
			// Moves the main camera out from under the rig, so the rig's scale and easing don't
			// affect the animated pose.
			mainCamera.transform.parent = transform.parent;
			Camera animeCamera = mainCamera.camera;
			mainCamera.transform.localScale = new Vector3(1f, 1f, 1f);
			mainCamera.transform.localPosition = m_animePosObj.position;
			m_animePosObj.LookAt(m_animeRefObj);
			mainCamera.transform.localRotation = m_animePosObj.rotation;
			// Field of view comes from the position marker's x scale.
			animeCamera.fieldOfView = m_animePosObj.localScale.x;
			
			if(m_playAnimeFullRect)
			{
				m_aspectCamera.ViewPortRect = new Rect(0f, 0f, 1f, 1f);
				m_aspectCamera.UpdateProjectionMatrix();
			}
			else
			{
				// Otherwise the viewport is the top band: y from 0.33 to 1, full width.
				float viewHeight = 0.67f;
				Rect viewRect = new Rect(0f, 1f - viewHeight, 1f, viewHeight);
				m_aspectCamera.ViewPortRect = viewRect;
				m_aspectCamera.UpdateAspectRect();
				m_aspectCamera.EnableCustomUpdateProj = false;
			}
		}
	}
	
#endregion

	/*! @brief シェイク!
	 * 
	 * @param _shake_height 振動の振幅
	 */
	public void Shake( float _shake_height = 1.5f)
	{
		// Restarts the timer. The amplitude persists for later shakes.
		m_shakeNowTime = m_shakeTime;
		m_shakeHeight = _shake_height;
	}
}
