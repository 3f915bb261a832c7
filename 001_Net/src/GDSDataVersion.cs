/**
 * データバージョン情報の管理データ
 */
public class GDSDataVersion : GDSBase
{
	public enum TYPE
	{
		NONE = 0,
		ALL,
		NUM,
	}

	public class Data
	{
		public TYPE type;			// 種別
		public uint version;		// 現在のバージョン
		public uint flag_id_crc;	// グローバルフラグに保存するフラグID

		public int key { get { return (int)type; } }

		/**
		 * 保存しているバージョンを取得、設定
		 */
		public uint saved_version
		{
			get{
				// The saved version lives in a global int flag keyed by flag_id_crc, not in this
				// object. The casts between int and uint keep the bit pattern.
				return (uint)GameDataCommon.FlagStatus.GetGlobalIntFlagByCRC( flag_id_crc, 0 );
			}
			set{
				GameDataCommon.FlagStatus.SetGlobalIntFlagByCRC( flag_id_crc, (int)value );
			}
		}
	}

	//
	// データリスト
	//
	private Collection<Data> m_DataList = new Collection<Data>();

	public Data[] DataList{ get{ return m_DataList.Array; } }

	/**
	 * バージョン取得
	 */
	public uint GetVersion( TYPE _type ){
		Data data = m_DataList.Search( (int)_type );
		// An unknown type gives 0.
		return (data==null) ? 0 : data.version;
	}

	/**
	 * 更新チェック
	 * @return	true:更新あり、false:更新なし
	 */
	public bool CheckVersion( TYPE _type )
	{
		Data data = m_DataList.Search( (int)_type );
		if( data == null ) return false;

		// The comparison is strictly greater: it is true only when the asset's version is newer
		// than the saved one. An unknown type reports no update.
		return data.version > data.saved_version;
	}

	/**
	 * バージョン更新
	 */
	public void UpdateVersion( TYPE _type )
	{
		Data data = m_DataList.Search( (int)_type );
		if( data == null ) return;

		// Records the current version as seen, so CheckVersion returns false until the asset's
		// version goes up.
		data.saved_version = data.version;
	}
	/**
	 * バージョンを一括更新
	 */
	public void UpdateVersionAll()
	{
		foreach( Data data in m_DataList ){
			data.saved_version = data.version;
		}
	}

	//
	// 処理メインタグテーブル
	//
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]{
		 new ScriptInterpreter.Tag( DATA_VERSION_LIST_BEG )
		,new ScriptInterpreter.Tag( DATA_VERSION )
	};

	//
	// 更新
	//
	public override void Build( byte[] _asset_bytes ){
		this.Clear();

		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
	}
	//
	// データクリア
	//
	public override void Clear(){
		m_DataList.Clear();
	}

	//
	// サーババージョンリスト開始
	//
	private static ScriptInterpreter.Result DATA_VERSION_LIST_BEG(object _param , ScriptArg[] _args )
	{
		if(_args.Length < 1) return ScriptInterpreter.Result.Failure;

		int num = _args[ 0 ].IntValue;
		// A count of zero or less skips Setup, and DATA_VERSION still adds entries afterwards.
		if( num > 0 )
		{
			GDSDataVersion tbl = ( GDSDataVersion )_param;
			tbl.m_DataList.Setup( num );
		}
		return ScriptInterpreter.Result.Success;
	}
	//
	// サーババージョン
	//
	private static ScriptInterpreter.Result DATA_VERSION( object _param , ScriptArg[] _args )
	{
		if(_args.Length < 3) return ScriptInterpreter.Result.Failure;

		Data info = new Data();
					
		// The arguments are type, version and flag CRC. The type number is also the key that
		// GetVersion and CheckVersion search by.
		info.type   = (TYPE)_args[0].IntValue;
		info.version= (uint)_args[1].IntValue;
		info.flag_id_crc = (uint)_args[2].IntValue;

		GDSDataVersion tbl = (GDSDataVersion)_param;
		tbl.m_DataList.Add( info.key, info );

		return ScriptInterpreter.Result.Success;
	}
}
