/*
 * Holds picture-book data loaded from a script asset: four line values per hunt id and two sets of
 * camera framing records. Build clears every collection, then ScriptInterpreter.Parse walks the
 * asset and calls the static tag handlers with this instance as _param. Each *_LIST_BEG handler
 * sizes a collection, and the record handlers that follow add entries to it. Default camera
 * records are keyed by DefaultCameraCategory values and personal ones by a free numeric id, but
 * both use one record layout read by LoadCameraInfo. Afterwards, reads go through GetHuntLine and
 * the two GetCameraInfo overloads.
 */
using UnityEngine;

/// <summary>
///  図鑑の討伐リスト or カメラ距離データを管理
/// </summary>
public class GDSPictorialBookConfig : GDSBase
{
	/// <summary>
	/// Returns the four line values stored for a hunt id. On an unknown id it hands back a fresh
	/// four-element array of zeros rather than null, so callers can index [0] to [3] without a
	/// check, but writes to that array are not kept anywhere.
	/// </summary>
	public int[] GetHuntLine( uint _hunt_id )
	{
		HuntInfo hunt_info = m_hunt_data.Search( (int)_hunt_id );
		if( hunt_info == null ) {
			return new int[ 4 ];
		}
		return hunt_info.HuntLine;
	}

	/// <summary>
	/// Looks up default camera data by the enum's integer value, so Boss searches key 3. Unlike
	/// GetHuntLine there is no fallback record, and the result is whatever Search gives for that
	/// key.
	/// </summary>
	public CameraInfo GetCameraInfo( DefaultCameraCategory _category )
	{
		return m_camera_data.Search( (int)_category );
	}

	/// <summary>
	/// Same record type as the category overload, but searched in the personal camera collection,
	/// whose keys are the ids read from BOOK_MONSTER_PERSONAL_CAMERA lines.
	/// </summary>
	public CameraInfo GetCameraInfo( int _id )
	{
		return m_personal_camera_data.Search( _id );
	}

	/// <summary>
	/// Member order fixes the integer keys: None 0, Zako 1, Deka 2, Boss 3, GrandBoss 4. The
	/// default camera ids in the asset must match these, so reordering or inserting members changes
	/// which record each category finds.
	/// </summary>
	public enum DefaultCameraCategory
	{
		None,
		Zako,
		Deka,
		Boss,
		GrandBoss,
	}
	
	/// <summary>
	/// One parsed hunt record; HuntLine has exactly four entries when it is built by
	/// BOOK_MONSTER_HUNT.
	/// </summary>
	public class HuntInfo
	{
		public uint HuntID {
			get { return m_hunt_id; }
			set { m_hunt_id = value; }
		}
		
		public int[] HuntLine {
			get { return m_hunt_line_list; }
			set { m_hunt_line_list = value; }
		}

		private uint	m_hunt_id;
		private int[]	m_hunt_line_list;
	}

	/// <summary>
	/// Framing for one camera record: CenterOffset starts at Vector3.zero, and ZoomNear and ZoomFar
	/// are read as raw floats with no ordering check between them.
	/// </summary>
	public class CameraInfo
	{
		public uint ID {
			get { return m_id; }
			set { m_id = value; }
		}

		public Vector3 CenterOffset {
			get { return m_offset; }
			set { m_offset = value; }
		}
		
		public float ZoomNear {
			get { return m_zoom_near; }
			set { m_zoom_near = value; }
		}
		
		public float ZoomFar {
			get { return m_zoom_far; }
			set { m_zoom_far = value; }
		}

		private uint	m_id;
		private float	m_zoom_near;
		private float	m_zoom_far;
		private Vector3	m_offset = Vector3.zero;
	}

	/// <summary>
	/// Clearing first makes a rebuild replace all earlier data instead of merging into it.
	/// </summary>
	public override void Build( byte[] _asset_bytes )
	{
		Clear();

		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
	}
	
	public override void Clear()
	{
		m_hunt_data.Clear();
		m_camera_data.Clear();
		m_personal_camera_data.Clear();
		m_now_index = 0;
	}

	#region タグ
	
	/// <summary>
	/// Handlers the parser may call for this asset; each receives this instance as _param, as
	/// passed in Build.
	/// </summary>
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[] {
	    new ScriptInterpreter.Tag( BOOK_MONSTER_HUNT_LIST_BEG ),
	    new ScriptInterpreter.Tag( BOOK_MONSTER_HUNT ),
	    new ScriptInterpreter.Tag( BOOK_MONSTER_CAMERA_LIST_BEG ),
	    new ScriptInterpreter.Tag( BOOK_MONSTER_CAMERA ),
		new ScriptInterpreter.Tag( BOOK_MONSTER_PERSONAL_CAMERA_LIST_BEG ),
		new ScriptInterpreter.Tag( BOOK_MONSTER_PERSONAL_CAMERA ),
	};

	/// <summary>
	/// Sizes the hunt collection from the first argument; a count of zero or less skips Setup and
	/// the line is still reported as a success.
	/// </summary>
	private static ScriptInterpreter.Result BOOK_MONSTER_HUNT_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		
		int length = _args[ 0 ].IntValue;
		if( 0 < length ) {
			GDSPictorialBookConfig sel = ( GDSPictorialBookConfig )_param;
			sel.m_hunt_data.Setup( length );
		}
		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Needs five arguments: the hunt id, then four ints in order for HuntLine. With fewer, the
	/// line fails and nothing is added.
	/// </summary>
	private static ScriptInterpreter.Result BOOK_MONSTER_HUNT( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 5 ) {
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSPictorialBookConfig sel = ( GDSPictorialBookConfig )_param;
		HuntInfo info = new HuntInfo();

		int index = 0;
		info.HuntID = _args[ index++ ].UIntValue;
		
		info.HuntLine = new int[ 4 ];
		for( int i = 0; i < info.HuntLine.Length; ++i ) {
			info.HuntLine[ i ] = _args[ index++ ].IntValue;
		}

		// Keyed by the id cast to int, which is the same key GetHuntLine searches with.
		sel.m_hunt_data.Add( (int)info.HuntID, info );

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result BOOK_MONSTER_CAMERA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		
		int length = _args[ 0 ].IntValue;
		if( 0 < length ) {
			GDSPictorialBookConfig sel = ( GDSPictorialBookConfig )_param;
			sel.m_camera_data.Setup( length );
		}
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result BOOK_MONSTER_CAMERA( object _param, ScriptArg[] _args )
	{
		return LoadCameraInfo( _args, ( ( GDSPictorialBookConfig )_param ).m_camera_data );
	}

	/// <summary>
	/// Shared reader for both camera tag kinds, with the caller choosing the target collection. The
	/// argument order is id, offset x, y, z, near zoom and far zoom, so six values are required.
	/// </summary>
	private static ScriptInterpreter.Result LoadCameraInfo( ScriptArg[] _args, Collection<CameraInfo> _info )	
	{
		if( _args.Length < 6 ) {
			return ScriptInterpreter.Result.Failure;
		}

		CameraInfo info = new CameraInfo();
		
		int i = 0;
		info.ID = _args[ i ].UIntValue; ++i;
		{
			float x = _args[ i ].FloatValue; ++i;
			float y = _args[ i ].FloatValue; ++i;
			float z = _args[ i ].FloatValue; ++i;
			info.CenterOffset = new Vector3( x, y, z );
		}
		info.ZoomNear = _args[ i ].FloatValue; ++i;
		info.ZoomFar = _args[ i ].FloatValue; ++i;

		_info.Add( (int)info.ID, info );
		
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result BOOK_MONSTER_PERSONAL_CAMERA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		
		int length = _args[ 0 ].IntValue;
		if( 0 < length ) {
			GDSPictorialBookConfig sel = ( GDSPictorialBookConfig )_param;
			sel.m_personal_camera_data.Setup( length );
		}
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result BOOK_MONSTER_PERSONAL_CAMERA( object _param, ScriptArg[] _args )
	{
		return LoadCameraInfo( _args, ( ( GDSPictorialBookConfig )_param ).m_personal_camera_data );
	}
	#endregion

	private int 						m_now_index;
	private Collection<HuntInfo> 		m_hunt_data = new Collection<HuntInfo>();
	private Collection<CameraInfo> 		m_camera_data = new Collection<CameraInfo>();
	private Collection<CameraInfo> 		m_personal_camera_data = new Collection<CameraInfo>();
}
