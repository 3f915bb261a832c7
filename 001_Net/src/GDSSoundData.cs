/// <summary>
/// Keeps two sound tables, BGM and SE, and each entry pairs a hashed label with a sound ID. Build
/// clears both tables and parses the asset. Each list-begin handler calls Setup on its collection
/// with the announced count, and each data handler then adds one entry keyed by the label hash. The
/// string lookups hash the label with CRC.CRC32 and search by that hash. The ID lookups return the
/// entry's snd_id, or 0 when nothing matches, so a missing label looks the same as a stored sound
/// ID of 0. Precomputed hashes such as SE_OK_ID can be passed straight to the uint overloads.
/// </summary>
public class GDSSoundData : GDSBase{
	/** SE のデータ */
	public class Data{
		/// <summary>
		/// The wrapper fields are public, so callers can reach them as well as the properties.
		/// </summary>
		public Crypt.cuint c_id = new Crypt.cuint(0);		// ID.
		public uint			id{	get{ return this.c_id.Value; } set{ this.c_id.Value = value; } }
		public Crypt.cint	c_snd_id = new Crypt.cint(0);	// サウンド ID.
		public int			snd_id{ get{ return this.c_snd_id.Value; } set{ this.c_snd_id.Value = value; } }
	}

	//============================================================================.
	// メンバ.
	//============================================================================.
	private Collection<Data>	m_bgm_list = new Collection<Data>();
	private Collection<Data>	m_se_list = new Collection<Data>();

	//============================================================================.
	// パブリックメソッド.
	//============================================================================.
	/** BGM データ配列を返す */
	public Data[]	DataListBGM{ get{ return this.m_bgm_list.Array; } }
	/** SE データ配列を返す */
	public Data[]	DataListSE{ get{ return this.m_se_list.Array; } }

	/** BGM データをラベルから探す(無かったら NULL が帰ってくる) */
	public Data		SearchBGM( string _id ){ return SearchBGM( CRC.CRC32( _id ) ); }
	/** BGM データを ID から探す(無かったら NULL が帰ってくる) */
	public Data		SearchBGM( uint _id ){ return this.m_bgm_list.Search( (int)_id ); }

	/** SE データをラベルから探す(無かったら NULL が帰ってくる) */
	public Data		SearchSE( string _id ){ return SearchSE( CRC.CRC32( _id ) ); }
	/** SE データを ID から探す(無かったら NULL が帰ってくる) */
	public Data		SearchSE( uint _id ){ return this.m_se_list.Search( (int)_id ); }


	/** BGM サウンド ID をラベルから得る(無かったら 0) */
	public int		SearchBGMID( string _id ){ return SearchBGMID( CRC.CRC32( _id ) ); }
	/** BGM サウンド ID を ID から得る(無かったら 0) */
	public int		SearchBGMID( uint _id ){ Data tmp = SearchBGM( _id ); return tmp != null ? tmp.snd_id : 0; }


	/** SE サウンド ID をラベルから得る(無かったら 0) */
	public int		SearchSEID( string _id ){ return SearchSEID( CRC.CRC32( _id ) ); }
	/** SE サウンド ID を ID から得る(無かったら 0) */
	public int		SearchSEID( uint _id ){ Data tmp = SearchSE( _id ); return tmp != null ? tmp.snd_id : 0; }

	//============================================================================.
	// オーバーライド.
	//============================================================================.
	/** GDSラベルからのデータ構築処理(バイナリからの構築時のみ有効) */
	public override void	Build( byte[] _asset_bytes ){
		// Clearing first keeps a rebuild from mixing in entries from a previous asset.
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, sm_tag );
	}
	/** 情報のクリア処理 */
	public override void	Clear(){
		this.m_bgm_list.Clear();
		this.m_se_list.Clear();
	}

	//============================================================================.
	// コマンド.
	//============================================================================.
	/** データ一覧開始 */
	public static ScriptInterpreter.Result		DATA_LIST_BEG( object _param, ScriptArg[] _args, Collection<Data> _list ){
		// Shared by the BGM and SE begin handlers; _param is not used here because the target list
		// is passed in. One argument, the entry count, is required.
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		// Setup receives the count before any entry of that list is added.
		_list.Setup( _args[ 0 ].IntValue );

		return ScriptInterpreter.Result.Success;
	}
	/** データ一覧 */
	public static ScriptInterpreter.Result		DATA_LIST( object _param, ScriptArg[] _args, Collection<Data> _list ){
		if( _args.Length < 2 ){ return ScriptInterpreter.Result.Failure; }
		Data data = new Data();
		// The label is stored in hashed form through CRCValue; the string lookups compare against
		// CRC.CRC32 of the label they are given.
		data.id		= _args[ 0 ].CRCValue;
		data.snd_id	= _args[ 1 ].IntValue;

		// The uint hash is cast to int for the key, the same cast the uint lookups use, so hashes
		// above int.MaxValue still match.
		_list.Add( (int)data.id, data );

		return ScriptInterpreter.Result.Success;
	}

	//============================================================================.
	// コマンド.
	//============================================================================.
	/** BGM データ一覧開始 */
	public static ScriptInterpreter.Result		BGM_DATA_LIST_BEG( object _param, ScriptArg[] _args ){
		// Routes to the shared helper with the BGM list and passes its failure through unchanged.
		if( DATA_LIST_BEG( _param, _args, ((GDSSoundData)_param).m_bgm_list ) == ScriptInterpreter.Result.Failure ){ return ScriptInterpreter.Result.Failure; }
		return ScriptInterpreter.Result.Success;
	}
	/** BGM データ一覧 */
	public static ScriptInterpreter.Result		BGM_DATA( object _param, ScriptArg[] _args ){
		// Adds one BGM entry and fails when fewer than two arguments are given.
		if( DATA_LIST( _param, _args, ((GDSSoundData)_param).m_bgm_list ) == ScriptInterpreter.Result.Failure ){ return ScriptInterpreter.Result.Failure; }
		return ScriptInterpreter.Result.Success;
	}


	/** SE データ一覧開始 */
	public static ScriptInterpreter.Result		SE_DATA_LIST_BEG( object _param, ScriptArg[] _args ){
		// Works like the BGM handlers but targets the SE list.
		if( DATA_LIST_BEG( _param, _args, ((GDSSoundData)_param).m_se_list ) == ScriptInterpreter.Result.Failure ){ return ScriptInterpreter.Result.Failure; }
		return ScriptInterpreter.Result.Success;
	}
	/** SE データ一覧 */
	public static ScriptInterpreter.Result		SE_DATA( object _param, ScriptArg[] _args ){
		if( DATA_LIST( _param, _args, ((GDSSoundData)_param).m_se_list ) == ScriptInterpreter.Result.Failure ){ return ScriptInterpreter.Result.Failure; }
		return ScriptInterpreter.Result.Success;
	}

	//============================================================================.
	// ユーティリティ.
	//============================================================================.
	public static readonly uint
		SE_OK_ID = CRC.CRC32( "se_sys_ok" ),
		SE_CAN_ID = CRC.CRC32( "se_sys_can" ),
		SE_PAGE_CHANGE_ID = CRC.CRC32( "se_sys_page_change" ),
		SE_ERROR_ID = CRC.CRC32( "se_sys_error" );

	//============================================================================.
	// プライベートメソッド.
	//============================================================================.
	private static readonly ScriptInterpreter.Tag[] sm_tag = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag( BGM_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( BGM_DATA ),
		new ScriptInterpreter.Tag( SE_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( SE_DATA ),
	};
}
