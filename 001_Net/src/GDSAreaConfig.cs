/// <summary>
/// Loads area entries from a script asset into a store keyed by area ID. Build clears the store and
/// passes the bytes to ScriptInterpreter.Parse with s_tag. The begin handler sizes the store from a
/// count, and the data handler adds one Area per row. AreaList and SearchArea read the result.
/// </summary>
public class GDSAreaConfig : GDSBase
{
	private GDSBase.Collection<Area>		m_AreaList			= new GDSBase.Collection<Area>();

	public Area[] AreaList { get { return m_AreaList.Array;	} }
	/// <summary>
	/// The uint ID is cast to int to match the key each Area stores.
	/// </summary>
	public Area SearchArea( uint _area_id ) { return m_AreaList.Search( (int)_area_id ); }

	static readonly ScriptInterpreter.Tag[]	s_tag =
	{
		new ScriptInterpreter.Tag(AREA_INFO_LIST_BEG),
		new ScriptInterpreter.Tag(AREA_INFO),
	};


	
	public override void Build( byte[] _asset_bytes )
	{
		Clear();

		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );

		ClearBuildTemp();
	}

	public override void Clear()
	{
		m_AreaList.Clear();

		ClearBuildTemp();
	}

	private void ClearBuildTemp()
	{
	}
	
	private static ScriptInterpreter.Result AREA_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.Failure; }

		int count = _args[ 0 ].IntValue;

		if ( count > 0 )
		{
			var config = (GDSAreaConfig)_param;
			// A count of 0 or less leaves the store without setup.
			config.m_AreaList.Setup( count ); 
		}

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result AREA_INFO( object _param, ScriptArg[] _args )
	{
		// A row needs at least the ID and the battle map ID; a shorter row fails and adds nothing.
		if( _args.Length < 2 ) { return ScriptInterpreter.Result.Failure; }
		
		Area info = new Area();

		info.area_id				= (uint)_args[ 0 ].IntValue;
		info.btlmap_id				= _args[ 1 ].StringValue;
		// The grand boss map ID is optional and stays empty when the row has only two values.
		if( _args.Length >= 3 )
		{
			info.grand_boss_btlmap_id = _args[ 2 ].StringValue;
		}

		var config = (GDSAreaConfig)_param;
		config.m_AreaList.Add( info.key, info );
		
		return ScriptInterpreter.Result.Success;
	}

	/*
	 *	地域情報
	 */
	public class Area
	{
		/*
		 *	パラメータ
		 */
		public uint						area_id;									// ID
		public string					btlmap_id					= string.Empty;	// バトルマップID
		public string					grand_boss_btlmap_id		= string.Empty;	// グランドボスバトルマップID

		/*
		 *	アクセス
		 */
		public int key { get { return (int)area_id; } }
	}
}
