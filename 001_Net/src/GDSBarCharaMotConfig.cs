/// <summary>
/// Loads a list of character motion names, each flagged as battle or not, from a script asset into
/// a fixed-size array. During Parse, BAR_CHARA_MOT_INFO_LIST_BEG allocates the array from its count
/// and resets m_BarCharaMotCnt, and each BAR_CHARA_MOT_INFO tag appends one entry at that cursor
/// through AddBarCharaMot.
/// </summary>
public class GDSBarCharaMotConfig : GDSBase
{
	private BarCharaMotConfig[]	m_BarCharaMotList		= null;
	/// <summary>
	/// Write cursor passed by ref to Setup and Add; it counts stored entries, not the array length.
	/// </summary>
	private int					m_BarCharaMotCnt		= 0;

	public GDSBarCharaMotConfig()
	{}

	//==========================================================
	//=============================================Table properties
	public BarCharaMotConfig[] BarCharaMotList
	{
		get { return m_BarCharaMotList; }
	}

	public int BarCharaMotNum
	{
		// Gives the allocated length, which can exceed the number of entries actually added.
		get { return (m_BarCharaMotList != null) ? m_BarCharaMotList.Length : 0; }
	}

	// setup
	public bool SetupBarCharaMotList( int _num, ref int _cnt )
	{
		m_BarCharaMotList = new BarCharaMotConfig[_num];
		_cnt = 0;

		return true;
	}

	// add
	public bool AddBarCharaMot( BarCharaMotConfig _info, ref int _cnt )
	{
		// Returns false without storing when no list was allocated or the cursor has reached the
		// end of the array.
		if( m_BarCharaMotList == null || _cnt >= m_BarCharaMotList.Length )
			return false;

		m_BarCharaMotList[ _cnt++ ] = _info;

		return true;
	}

	public BarCharaMotConfig GetBarCharaMot( int _idx )
	{
		if( m_BarCharaMotList == null || _idx >= m_BarCharaMotList.Length )
			return null;

		return m_BarCharaMotList[ _idx ];
	}




	//==========================================================
	//=============================================init functions

	public override void Build( byte[] _asset_bytes )
	{
		Clear();

		// build
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );

		ClearBuildTemp();
	}

	public override void Clear()
	{
		ClearBuildTemp();
	}

	private void ClearBuildTemp()
	{
	}


	private static readonly ScriptInterpreter.Tag[]	s_tag = new ScriptInterpreter.Tag[]
	{
		//リスト開始
		new ScriptInterpreter.Tag( BAR_CHARA_MOT_INFO_LIST_BEG ),

		new ScriptInterpreter.Tag( BAR_CHARA_MOT_INFO ),

	};


	//==========================================================
	//=============================================タグコールバック


	//リスト開始
	private static ScriptInterpreter.Result BAR_CHARA_MOT_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
			return ScriptInterpreter.Result.Failure;

		int len = _args[0].IntValue;

		// A count of zero or less allocates nothing, so entries that follow find no new list to go
		// into.
		if( len > 0 )
		{
			GDSBarCharaMotConfig _this = (GDSBarCharaMotConfig)_param;

			_this.SetupBarCharaMotList( len, ref _this.m_BarCharaMotCnt );
		}

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result BAR_CHARA_MOT_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 )
			return ScriptInterpreter.Result.Failure;

		BarCharaMotConfig info = new BarCharaMotConfig();

		info.m_chara_motion_name	= _args[0].StringValue;
		// Any nonzero second argument marks a battle motion.
		info.m_is_battle_motion		= (_args[1].IntValue != 0)? true : false;

		((GDSBarCharaMotConfig)_param).AddBarCharaMot( info, ref ((GDSBarCharaMotConfig)_param).m_BarCharaMotCnt );

		return ScriptInterpreter.Result.Success;
	}



	public class BarCharaMotConfig
	{
		public string					m_chara_motion_name		= string.Empty;
		public	bool					m_is_battle_motion		= false;
	}
}
