/*
 * Records timed local poses of a set of source objects into one of several capture slots, then
 * replays a slot onto destination objects by interpolating between recorded frames. CaptureStart
 * adds a PostureCaptureCollider to each source, so its collisions come back through
 * RecordOnCollisionEnter and are stored with timestamps. Update appends frames, limited by the
 * interval, and for AllObjStoped ends capture after ten still frames in a row. Playback goes
 * through __Play, which advances time by the play speed, fires the collision delegate for events
 * that have passed, and writes the interpolated poses. Entry j of every frame lines up with entry
 * j of m_go_lst, so that list must be the same when capturing and when playing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 姿勢保存クラス
/// </summary>
public class PostureCapture : MonoBehaviour
{
	//----------------
	/// <summary>
	/// 姿勢情報
	/// </summary>
	public class PostureData
	{
		/// <summary>
		/// Local values, relative to the object's parent, read from the source transform during
		/// capture and written to the destination transform during playback.
		/// </summary>
		public	Vector3			m_local_pos;
		public	Quaternion		m_local_rot;
		public	PostureData	()
		{
			m_local_pos	=	Vector3.zero;
			m_local_rot	=	Quaternion.identity;
		}
		
		/// <summary>
		/// Writes into the instance that _out already refers to, so _out must be allocated before
		/// the call.
		/// </summary>
		public	void	Copy	( ref PostureData _out )
		{
			_out.m_local_pos	=	m_local_pos	;
			_out.m_local_rot	=	m_local_rot	;
		}
	}

	/// <summary>
	/// Holds deep copies of every capture slot. GetCaptureDataCtx fills it and RewriteCaptureData
	/// reads it back.
	/// </summary>
	public	class	CaptureDataCtx
	{
		public	CaptureIndexData[]	m_cap_data;	

		public CaptureDataCtx () {
			m_cap_data = null;
		}
	}

//--------------------------------
//----
	[Serializable] class CapObj
	{
		/// <summary>
		/// m_src is the object whose pose is recorded. m_dst receives the pose during playback and
		/// is the same object as m_src when AddGameObject gets a null destination.
		/// </summary>
		public	GameObject				m_src;
		public	GameObject				m_dst;
		/// <summary>
		/// Holds the collider component that CaptureStart adds, and is cleared again by CaptureEnd.
		/// </summary>
		private PostureCaptureCollider	m_collider;
		
		public PostureCaptureCollider	collider{ get{ return m_collider; } set{ m_collider = value; } }
	}

	//--------------------------------
	public class PostureDataList
	{
		/// <summary>
		/// Seconds since capture start, measured against m_cap_start_time, when this frame was
		/// stored.
		/// </summary>
		public	float			time = 0.0f;
		public	PostureData[]	m_data_list;

		//--------
		public	void	Copy	( ref PostureDataList _out )
		{
			// Deep copy: each PostureData is newly allocated, and a null or empty source list
			// leaves _out.m_data_list null.
			_out.time	=	time;
			//----
			_out.m_data_list = null;
			//----
			if	( m_data_list != null && 0 < m_data_list.Length )
			{
				_out.m_data_list = new PostureData[m_data_list.Length];
				for ( int i=0; i<m_data_list.Length; i++ ) {
					_out.m_data_list[i] = new PostureData();
					m_data_list	[i]	.Copy	( ref _out.m_data_list[i] );
				}
			}
		}
	}

	//--------------------------------
	public class	EventOnCollisionEnterList
	{
		/// <summary>
		/// Seconds since capture start at which the collision happened, on the same time base as
		/// the posture frames.
		/// </summary>
		public	float		time = 0.0f;
		public	GameObject	game_obj;
		public	EventOnCollisionEnterList	() {
		}

		/// <summary>
		/// game_obj is not carried over. A copied entry therefore has a null object, and __Play
		/// removes it without calling the delegate once its time passes.
		/// </summary>
		public	void	Copy ( ref EventOnCollisionEnterList _out ) {
			_out.time		=	time;
			_out.game_obj	=	null;
		}
	}

	//--------------------------------
	public	class	CaptureIndexData
	{
		/// <summary>
		/// Frames in the order they were stored, so their times ascend. __Play's bracket search
		/// depends on this order.
		/// </summary>
		public	List<PostureDataList>			m_pst_list;
		/// <summary>
		/// Collision events for this slot. Playback removes each one as it fires, so a slot's
		/// events play only once.
		/// </summary>
		public	List<EventOnCollisionEnterList>	m_col_enter_list;

		//--------
		public	CaptureIndexData	() {
			m_pst_list	= new List<PostureDataList>();
			m_col_enter_list	= new List<EventOnCollisionEnterList>();
		}

		//--------
		public	void	Reset	()
		{
			m_pst_list.Clear();
			m_col_enter_list.Clear();
		}

		//--------
		public	void	Copy	( ref CaptureIndexData _out )
		{
			// Replaces both of _out's lists with newly built deep copies instead of appending to
			// them.
			_out.m_pst_list = new List<PostureDataList>();
			for ( int i=0; i<m_pst_list.Count; i++ ) {
				
				PostureDataList	p_dat = new PostureDataList();
				m_pst_list[i]	.Copy	( ref p_dat );
				_out.m_pst_list.Add ( p_dat );

			}
			
			_out.m_col_enter_list = new List<EventOnCollisionEnterList>();
			for ( int i=0; i<m_col_enter_list.Count; i++ ) {
				
				EventOnCollisionEnterList	p_dat = new EventOnCollisionEnterList();
				m_col_enter_list[i]	.Copy	( ref p_dat );
				_out.m_col_enter_list.Add ( p_dat );
				
			}
		}
	}

	/// <summary>
	/// 保存終了タイプ
	/// </summary>
	public enum CapEndType
	{
		/// <summary>
		/// None ends capture only through an explicit CaptureEnd call.
		/// </summary>
		None,
		/// <summary>
		/// AllObjStoped makes Update call CaptureEnd after 10 consecutive frames in which no object
		/// moved past the 0.01 thresholds.
		/// </summary>
		AllObjStoped,
	}

//--------------------------------
//----
	/// <summary>
	/// 初期に登録しておくGameObject
	/// </summary>
	[SerializeField]
	private CapObj[]	m_init_object_list = null;

	/// <summary>
	/// 収集を限定するOnCollisionEnter
	/// </summary>
	[SerializeField]
	private GameObject[]	m_limited_event_collision = null;

	/// <summary>
	/// OnCollisionEnterで呼ぶソレ
	/// </summary>
	private OnCollisionEnterDelegate	m_on_collision_enter_delegate = null;
	//----
	public delegate void  OnCollisionEnterDelegate ( GameObject go );
	//----
	public void SetupOnCollisionEnterDelegate ( OnCollisionEnterDelegate _dlg ) {
		// Only one delegate is held, and each call replaces it. __Play invokes it with the object
		// of each recorded collision.
		m_on_collision_enter_delegate	= _dlg
			;
	}

	/// <summary>
	/// オブジェクトリスト。収集・再生間は短く存在する
	/// </summary>
	private List<CapObj>	m_go_lst = new List<CapObj>();

	/// <summary>
	/// 姿勢情報。パックされているので注意する
	/// </summary>
	private PostureData[]	m_go_pst_before_frame;
	//--------

	/// <summary>
	/// 姿勢情報追加
	/// </summary>
	public void AddGameObject ( GameObject _src, GameObject _dst ) {
		//----
		CapObj	obj	= new CapObj();
		//----
		obj.m_src	=	_src;
		//----
		if ( _dst == null )	{ obj.m_dst = _src; }
		else				{ obj.m_dst	= _dst; }
		//----
		m_go_lst.Add ( obj );
	}
	
	/// <summary>
	/// 姿勢情報再生先の情報を差し替える
	/// </summary>
	public void SetPostureDest ( int _idx, GameObject _dst )
	{
		//----
		if ( 0 <= _idx && _idx < m_go_lst.Count ) {
			//----
			m_go_lst[_idx].m_dst = _dst;
		}
	}
	
	/// <summary>
	/// 保存機能
	/// </summary>
	[SerializeField]
	private int				m_capture_index_num = 1;
	/// <summary>
	/// Slot being recorded, or -1 when idle. __Capture ignores an out-of-range index, so CaptureEnd
	/// while idle stores nothing.
	/// </summary>
	private int				m_capturing_idx = -1;
	private	bool			m_capturing	= false;
	/// <summary>
	/// Time.time when capture began. Frame and collision times are stored relative to it.
	/// </summary>
	private	float			m_cap_start_time = 0.0f;
	private	CapEndType		m_cap_end_type = CapEndType.None;
	/// <summary>
	/// Minimum number of seconds between stored frames. Zero stores a frame on every call.
	/// </summary>
	private	float			m_cap_interval = 0.0f;
	/// <summary>
	/// Time.time of the last stored frame. Zero means none has been stored yet, so the next
	/// __Capture call always stores.
	/// </summary>
	private	float			m_cap_interval_now = 0.0f;
	/// <summary>
	/// Counts consecutive still frames for AllObjStoped. It is reset when something moves and in
	/// CaptureEnd.
	/// </summary>
	private	int				m_all_obj_stoping_count = 0;
	/// <summary>
	/// Allocated in Awake with m_capture_index_num slots. Every method that indexes it assumes
	/// Awake has already run.
	/// </summary>
	private	CaptureIndexData[]	m_cap_idx_dat;

	/// <summary>
	/// 保存開始
	/// </summary>
	/// <returns><c>true</c>, if start was captured, <c>false</c> otherwise.</returns>
	public bool CaptureStart( int _idx, CapEndType _end_type=CapEndType.None, float _interval=0.0f, int _capasity_second = 0 )
	{
		// Capture cannot start during another capture or a playback. _idx is not range-checked
		// here, so an out-of-range slot throws at the Reset call.
		if( IsCapturing() || IsPlaying() )
		{
			// already started, can't start
			return false;
		}

		m_capturing		= true;

		//---- 
		m_cap_idx_dat	[_idx]	.Reset ();
		//----
		if ( 0 < _capasity_second )
		{
			//----
			if ( 0.0f < _interval ) {
				// Pre-sizes the frame list as frames per second times seconds. An interval of 0.1
				// for 5 seconds gives (int)10 * 5 = 50, and an interval of 0.3 truncates 3.33 to
				// 3, giving 15.
				m_cap_idx_dat[_idx].m_pst_list.Capacity	= (int)( 1.0f / _interval ) * _capasity_second;
			} else {
				// With no interval, one frame per call is assumed at 60 per second, so 5 seconds
				// gives a capacity of 300.
				m_cap_idx_dat[_idx].m_pst_list.Capacity	= 60 * _capasity_second;
			}
		}

		//----
		for ( int i=0; i<m_go_lst.Count; i++ )
		{
			//----
			m_go_lst[i].collider = m_go_lst[i].m_src.AddComponent<PostureCaptureCollider>();
			//----
			if ( m_go_lst[i].collider != null ) {
				// Links the new collider back to this component, so collisions on each source
				// reach RecordOnCollisionEnter.
				m_go_lst[i].collider.Setup ( this );
			}
		}

		//---- 記録しておく用インスタンス生成
		m_go_pst_before_frame = new PostureData[m_go_lst.Count];
		// Previous-frame buffer for the stillness test, one entry per object. It starts at zero
		// position and identity rotation, so on the first Update a source away from the origin
		// counts as moving.
		for ( int i=0; i<m_go_pst_before_frame.Length; i++ )
		{
			m_go_pst_before_frame[i] = new PostureData();
		}

		//----
		m_cap_end_type	= _end_type;
		m_cap_interval	= _interval;
		// Zeroing this makes the __Capture call below store the first frame at once, at time close
		// to zero.
		m_cap_interval_now	= 0.0f;
		//----
		m_cap_start_time = Time.time;

		//----
		m_capturing_idx		= _idx;
		__Capture	( m_capturing_idx );

		//----
		return true;
	}

	/// <summary>
	/// Returns deep copies of all slots. With zero slots, ctx.m_cap_data stays null.
	/// </summary>
	public CaptureDataCtx GetCaptureDataCtx ()
	{
		CaptureDataCtx	ctx = new CaptureDataCtx();
		//----
		if ( 0 < m_cap_idx_dat.Length ) {
			ctx.m_cap_data = new CaptureIndexData[m_cap_idx_dat.Length];
			//----
			for ( int i=0; i<m_cap_idx_dat.Length; i++ )
			{
				//----
				ctx.m_cap_data[i] = new CaptureIndexData();
				//----
				m_cap_idx_dat[i].Copy	( ref ctx.m_cap_data[i] );
			}
		}
		return ctx;
	}

	public void RewriteCaptureData ( CaptureDataCtx _ctx )
	{
		// Slots are replaced only when the counts match. Otherwise the call changes nothing.
		if ( m_cap_idx_dat.Length == _ctx.m_cap_data.Length ) {
			//----
			for ( int i=0; i<m_cap_idx_dat.Length; i++ )
			{
				//----
				m_cap_idx_dat[i] = new CaptureIndexData();
				//----
				_ctx.m_cap_data[i].Copy	( ref m_cap_idx_dat[i] );
			}
		}
	}

	/// <summary>
	/// 保存中なら現在の姿勢を強制的に保存する
	/// </summary>
	public void CaptureForce() {
		// Still goes through the interval check in __Capture, so a call made too soon after the
		// last stored frame stores nothing.
		if ( IsCapturing() )
		{
			__Capture ( m_capturing_idx );
		}
	}

	/// <summary>
	/// 保存中かどうか
	/// </summary>
	/// <returns><c>true</c>, if capturing was ised, <c>false</c> otherwise.</returns>
	public bool IsCapturing()
	{
		// Only CaptureStart sets this flag to true, and only CaptureEnd clears it.
		return m_capturing;
	}

	/// <summary>
	/// 保存終了
	/// </summary>
	public void CaptureEnd()
	{
		//----
		__ResetAllObjectStopingCounter	();
		//----
		m_cap_interval_now	= 0.0f;
		// Zeroing the interval timestamp first makes this final frame always stored. It has to
		// happen before m_capturing_idx is cleared, because __Capture needs the index.
		__Capture ( m_capturing_idx );
		//----
		m_capturing_idx		= -1;
		m_capturing			= false;

		//----
		for ( int i=0; i<m_go_lst.Count; i++ )
		{
			//----
			if ( m_go_lst[i].collider != null ) {
				//----
				Destroy ( m_go_lst[i].collider );
				// With the colliders gone, collisions on the sources are no longer reported once
				// capture ends.
				m_go_lst[i].collider = null;
			}
		}
	}

	/// <summary>
	/// 保存開始位置の姿勢を取得
	/// </summary>
	public PostureData GetFirstPosture	( int _idx, GameObject _obj ) {
		//----
		if ( 0 < m_cap_idx_dat[_idx].m_pst_list.Count ) {
			//----
			for ( int i=m_go_lst.Count, j=0; j<i;	j++ ) {
				// Matches by source object. The matching position j in m_go_lst is also the
				// object's position in every stored frame.
				if ( m_go_lst[j].m_src == _obj ) {
					// Returns the stored instance itself, so changing it changes the capture data.
					return m_cap_idx_dat[_idx].m_pst_list[0].m_data_list[j];
				}
			}
		}
		//--------
		return null;
	}
	
	public PostureData GetLastPosture	( int _idx, GameObject _obj ) {
		//----
		if ( 0 < m_cap_idx_dat[_idx].m_pst_list.Count ) {
			//----
			for ( int i=m_go_lst.Count, j=0; j<i;	j++ ) {
				if ( m_go_lst[j].m_src == _obj ) {
					// Same search as GetFirstPosture, but reads the most recent frame of the slot.
					return m_cap_idx_dat[_idx].m_pst_list[m_cap_idx_dat[_idx].m_pst_list.Count-1].m_data_list[j];
				}
			}
		}
		//--------
		return null;
	}

	public Quaternion GetPlayInitRot() {
		return	m_play_init_rot;
	}

	/// <summary>
	/// 再生機能
	/// </summary>
	private float	m_play_speed	= 1.0f;
	/// <summary>
	/// Slot being replayed, or -1 after Stop.
	/// </summary>
	private int		m_playing_idx	= -1;
	private	bool	m_playing		= false;
	private	float	m_play_elapse_time	= 0.0f;
	/// <summary>
	/// Seconds at the start of playback during which positions blend from the destination's current
	/// pose toward the recorded one. Zero disables the blend.
	/// </summary>
	private	float	m_play_first_interpolate_pos	= 0.0f;
	private	float	m_play_first_interpolate_rot	= 0.0f;
	/// <summary>
	/// Multiplied on the right of every interpolated rotation during playback.
	/// </summary>
	private	Quaternion	m_play_init_rot	= Quaternion.identity;

	public float PlaySpeed { get { return m_play_speed; } set { m_play_speed = value; } }

	/// <summary>
	/// 再生経過時間
	/// </summary>
	public float PlayNowTime { get { return m_play_elapse_time; } }

	/// <summary>
	/// 再生開始
	/// </summary>
	/// <returns><c>true</c>, if start was played, <c>false</c> otherwise.</returns>
	public bool Play ( int _idx, Quaternion _initRot, float _first_interpolate_pos, float _first_interpolate_rot )
	{
		// Only an active capture blocks playback. Calling Play while already playing restarts from
		// time 0 in the new slot.
		if( m_capturing )
		{
			// currently capturing, can't start
			return false;
		}

		m_playing			= true;
		m_play_elapse_time	= 0.0f;
		// Play always resets the speed to 1.25, overwriting any earlier PlaySpeed value. A
		// different speed has to be set after Play returns.
		m_play_speed		= 1.25f;
		m_playing_idx		= _idx;
		m_play_first_interpolate_pos = _first_interpolate_pos;
		m_play_first_interpolate_rot = _first_interpolate_rot;
		m_play_init_rot		= _initRot;

		//----
		__Play	( m_playing_idx );

		// The first __Play call above has already posed the destinations for elapsed time 0.
		return true;
	}

	/// <summary>
	/// 再生終了
	/// </summary>
	public void Stop()
	{
		// Clears destination rigidbody velocities. Playback itself also ends when __Play reaches
		// the last frame, without Stop being called.
		__StopRigidbody();
		//----
		m_playing_idx		= -1;
		m_playing			= false;
	}

	/// <summary>
	/// 再生中かどうか
	/// </summary>
	/// <returns><c>true</c>, if playing was ised, <c>false</c> otherwise.</returns>
	public bool IsPlaying()
	{
		return m_playing;
	}

	/// <summary>
	/// ユニットデータに記録する
	/// </summary>
	public void RecordOnCollisionEnter( Collision _collision )
	{
		//----
		if ( m_limited_event_collision != null ) {
			//----
			int		col_num = m_limited_event_collision.Length;
			//----
			if ( 0 < col_num ) {
				//----
				bool	is_limited_object = false;

				//----
				for ( int i=0; i<col_num; i++ ) {
					//----
					if ( _collision.gameObject == m_limited_event_collision[i] )
					{
						// Only objects listed in m_limited_event_collision are recorded when that
						// list is non-empty. A null or empty list records every collision.
						is_limited_object = true;
					}
				}

				if ( is_limited_object == false ) {
					return;
				}
			}
		}

		if ( IsCapturing() )
		{
			if ( 0 <= m_capturing_idx ) {
				//----
				EventOnCollisionEnterList	col_enter = new EventOnCollisionEnterList();
				// Stored relative to capture start, so __Play can compare it against playback
				// elapsed time.
				col_enter.time			= Time.time - m_cap_start_time;
				col_enter.game_obj		= _collision.gameObject;
				//----
				m_cap_idx_dat[m_capturing_idx].m_col_enter_list.Add ( col_enter );
			}
		}
	}


	//--------
	void Awake()
	{
		//----
		m_cap_idx_dat = new CaptureIndexData[m_capture_index_num];
		for ( int i=0; i<m_capture_index_num; i++ )
		{
			// The number of slots comes from the serialized m_capture_index_num, with a default of
			// 1.
			m_cap_idx_dat[i] = new CaptureIndexData();
		}
		//----
		if ( m_init_object_list != null )
		{
			for ( int i=m_init_object_list.Length, j=0; j<i; j++ )
			{
				// Inspector-configured objects are registered first, so they take the lowest
				// indices, ahead of any later AddGameObject calls.
				AddGameObject ( m_init_object_list[j].m_src, m_init_object_list[j].m_dst );
			}
		}
	}


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update ()
	{
		//--------
		if( IsCapturing() ) {
			//----
			bool	capture_flag = true;
			//----
			int		go_num = m_go_lst.Count;
			//----
			if ( m_cap_end_type == CapEndType.AllObjStoped ) {
				//----
				bool	stoping = true;
				//----
				for ( int i=0; i<go_num && stoping; i++ ) {
					//----
					Vector3		next_pos	= m_go_lst[i].m_src.transform.localPosition;
					// Movement is measured as the sum of absolute per-axis position differences
					// plus the sum of absolute quaternion component differences, each compared
					// with 0.01. For example, 0.004 on x plus 0.004 on y is 0.008, which counts as
					// still. When CaptureEnd fires, capture_flag skips the normal capture, because
					// CaptureEnd has already stored the final frame.
					Quaternion	next_rot	= m_go_lst[i].m_src.transform.localRotation;
					//----
					float	move_len = Mathf.Abs(m_go_pst_before_frame[i].m_local_pos[0] - next_pos[0]) + Mathf.Abs(m_go_pst_before_frame[i].m_local_pos[1] - next_pos[1]) + Mathf.Abs(m_go_pst_before_frame[i].m_local_pos[2] - next_pos[2]);
					//----
					float	rot_len	= Mathf.Abs(m_go_pst_before_frame[i].m_local_rot.x - next_rot.x) + Mathf.Abs(m_go_pst_before_frame[i].m_local_rot.y - next_rot.y) + Mathf.Abs(m_go_pst_before_frame[i].m_local_rot.z - next_rot.z) + Mathf.Abs(m_go_pst_before_frame[i].m_local_rot.w - next_rot.w);
					//----
					if ( 0.01f < move_len || 0.01f < rot_len ) {
						//----
						stoping = false;
					}
				}
				//----
				if ( stoping ) {
					//----
					m_all_obj_stoping_count ++;
					//----
					//  10フレーム以上静止したら終了要求
					if ( 10 <= m_all_obj_stoping_count ) {
						//----
						CaptureEnd ();

						//----
						capture_flag = false;
					}
				}
				else { 
					//----
					__ResetAllObjectStopingCounter();
				}
			}
			//----
			if ( capture_flag ) {
				//----
				__Capture ( m_capturing_idx );
			}
			//----
			for ( int i=0; i<go_num; i++ ) {
				//----
				m_go_pst_before_frame[i].m_local_pos	= m_go_lst[i].m_src.transform.localPosition;
				// Runs after capturing, so the buffer holds this frame's pose for the next
				// Update's stillness comparison.
				m_go_pst_before_frame[i].m_local_rot	= m_go_lst[i].m_src.transform.localRotation;
			}
		}
		
		//--------
		if( IsPlaying() ) {
			//----
			__Play	( m_playing_idx );
		}
	}


	//--------
	private void __Capture		( int _idx )
	{
		//--------
		if ( 0 <= _idx && _idx < m_capture_index_num ) {
			//----
			if ( m_cap_interval_now == 0.0f || ((Time.time - m_cap_interval_now) >= m_cap_interval) ) {
				//----
				int				go_num = m_go_lst.Count;
				// Reached only on the first store or once m_cap_interval seconds have passed since
				// the last one. With an interval of 0.1 and the last store at 2.00, a call at 2.05
				// is skipped and one at 2.10 stores.
				PostureDataList	pst_dat = new PostureDataList();
				pst_dat.m_data_list	= new PostureData[go_num];
				//----
				for ( int i=0; i<go_num; i++ ) {
					//----
					pst_dat.m_data_list[i]			= new PostureData();
					// Reads from m_src for every object. Playback later writes the same indices to
					// m_dst.
					pst_dat.m_data_list[i].m_local_pos	= m_go_lst[i].m_src.transform.localPosition;
					pst_dat.m_data_list[i].m_local_rot	= m_go_lst[i].m_src.transform.localRotation;
				}
				//----
				pst_dat.time	= Time.time - m_cap_start_time;
				//----
				m_cap_idx_dat[_idx].m_pst_list.Add	( pst_dat );
				//----
				m_cap_interval_now	= Time.time;
			}
		}
	}

	/// <summary>
	/// Advances elapsed time, fires the collision events that have passed, finds the two frames
	/// around that time, and writes the blended pose to every destination.
	/// </summary>
	private void __Play	( int _idx )
	{
		//--------
		if ( 0 <= _idx && _idx < m_capture_index_num ) {
			//----
			__StopRigidbody();
			//----
			PostureDataList	pst_pre	= null;
			// pst_pre and pst_els are the frames just before and just after the search time. They
			// are the same frame when clamped at either end.
			PostureDataList	pst_els	= null;
			//----
			int		cap_num = m_cap_idx_dat[_idx].m_pst_list.Count;
			//----
			float	search_time	= 0.0f;
			//----
			if ( 0.0f <= m_play_speed ) {
				//----
				m_play_elapse_time  += Time.deltaTime * m_play_speed;
				//----
				search_time			= m_play_elapse_time;

				//----
				if( m_on_collision_enter_delegate != null )
				{
					//----
					int	col_enter_num = m_cap_idx_dat[_idx].m_col_enter_list.Count;
					//----
					for	( int i=col_enter_num-1; 0 <= i; i-- ) {
						//----
						if ( m_cap_idx_dat[_idx].m_col_enter_list[i].time <= search_time ) {
							//----
							if ( m_cap_idx_dat[_idx].m_col_enter_list[i].game_obj != null ) {
								// Fires each event whose time has been reached, then removes it so
								// it never fires again. The loop runs backwards so RemoveAt does
								// not skip entries, which means events due in the same frame fire
								// newest first.
								m_on_collision_enter_delegate	( m_cap_idx_dat[_idx].m_col_enter_list[i].game_obj );
							}
							//----
							m_cap_idx_dat[_idx].m_col_enter_list.RemoveAt ( i );
						}
					}
				}

				//----
				for ( int i=0; i<cap_num && pst_pre == null ; i++ ) {
					//----
					if ( search_time < m_cap_idx_dat[_idx].m_pst_list[i].time ) {
						//----
						if ( i == 0 ) {
							// Before the first frame's time, both ends point at that frame, so the
							// zero time span gives a rate of 0 and the first pose is held.
							pst_pre	= m_cap_idx_dat[_idx].m_pst_list[i];
							pst_els	= m_cap_idx_dat[_idx].m_pst_list[i];
						}
						else {
							// The first frame whose time is greater than search_time is the upper
							// bound, so time[i-1] <= search_time < time[i].
							pst_pre	= m_cap_idx_dat[_idx].m_pst_list[i-1];
							pst_els	= m_cap_idx_dat[_idx].m_pst_list[i];
						}
					}
				}
			}
			//----
			search_time	= m_play_elapse_time;
			//----
			if ( pst_pre == null ) {
				//----
				pst_pre = m_cap_idx_dat[_idx].m_pst_list[cap_num-1];
				// Past the last frame, or with a negative play speed, which skips the search, the
				// pose clamps to the last frame and playback stops by itself.
				pst_els = m_cap_idx_dat[_idx].m_pst_list[cap_num-1];
				//----
				search_time = pst_pre.time;
				//----
				m_playing = false;
			}
			//----
			if ( pst_pre != null ) {
				//----
				float	time_rate
					=	( pst_els.time-pst_pre.time == 0.0f ) ? 0.0f : (search_time-pst_pre.time) / (pst_els.time-pst_pre.time);
				//----
				int		go_num = pst_pre.m_data_list.Length;
				// time_rate is the fraction of the way from pst_pre to pst_els. Frames at 1.0 and
				// 1.5 with a search time of 1.2 give 0.4.
				for ( int i=0; i<go_num; i++ )
				{
					//----
					Vector3		next_pos
						=	(pst_pre.m_data_list[i].m_local_pos * (1.0f-time_rate)) + (pst_els.m_data_list[i].m_local_pos * time_rate);
					//----
					Quaternion	next_rot
						=	Quaternion.Slerp(pst_pre.m_data_list[i].m_local_rot, pst_els.m_data_list[i].m_local_rot, time_rate) * m_play_init_rot;
					//----
					if ( 0 < m_play_first_interpolate_pos && search_time < m_play_first_interpolate_pos ) {
						//----
						float	lerp_pow = search_time/m_play_first_interpolate_pos;
						// During the opening blend, the current position moves toward the target
						// by search_time/duration. With a duration of 0.5 at time 0.1, it moves 20
						// percent of the remaining gap, and because it starts from the
						// already-moved pose each frame, the blend compounds.
						m_go_lst[i].m_dst.transform.localPosition	= Vector3.Lerp	( m_go_lst[i].m_dst.transform.localPosition, next_pos, lerp_pow );
					} else {
						m_go_lst[i].m_dst.transform.localPosition	= next_pos;
					}
					//----
					if ( 0 < m_play_first_interpolate_rot && search_time < m_play_first_interpolate_rot ) {
						//----
						float	lerp_pow = search_time/m_play_first_interpolate_rot;
						// Same opening blend as position, applied to rotation with Slerp and its
						// own duration.
						m_go_lst[i].m_dst.transform.localRotation	= Quaternion.Slerp	( m_go_lst[i].m_dst.transform.localRotation, next_rot, lerp_pow );
					} else {
						// The recorded rotation already includes m_play_init_rot at this point.
						m_go_lst[i].m_dst.transform.localRotation	= next_rot;
					}

				}
			}
		}
	}
	
	//--------
	private void __StopRigidbody()
	{
		//----
		int		go_num = m_go_lst.Count;
		for ( int i=0; i<go_num; i++ )
		{
			// Objects without a rigidbody are skipped. Called at the start of every __Play and on
			// Stop.
			if( m_go_lst[i].m_dst.rigidbody != null )
			{
				m_go_lst[i].m_dst.rigidbody.velocity = Vector3.zero;
				m_go_lst[i].m_dst.rigidbody.angularVelocity = Vector3.zero;
			}
		}
	}
	
	//--------
	private void __ResetAllObjectStopingCounter ()
	{
		//----
		m_all_obj_stoping_count = 0;
	}
}
