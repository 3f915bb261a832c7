/// <summary>
/// Loads state-effect parameter records from a script asset into a collection keyed by a bit flag
/// derived from each record's id. Build clears the collection and parses, and
/// ST_EFF_PARAM_DATA_LIST_BEG passes its first argument to Setup. Each ST_EFF_PARAM_DATA line
/// yields an id, a limit time and a float parameter array of any further arguments, left null when
/// there are only two. A record is stored under 1 &lt;&lt; id only when id is below 32, so id 3 is
/// stored and searched under 8; lines with larger ids are dropped but still succeed.
/// </summary>
public class GDSStEffData : GDSBase{
	//---------------------------------------------------------------
	//  HALの関数を呼び出すための情報
	//---------------------------------------------------------------
	// ステートエフェクトのデータクラス
	public class StEffData {
		public int   id		    ;				 // 形態ID
		public float limit_time ;
		public float[]  param   ;				// パラメータ情報
	}
	
	//---------------------------------------------------------------
	//  メンバ変数
	//---------------------------------------------------------------
	// ステートエフェクトのデータリスト(ステートエフェクトタイプ)
	private Collection<StEffData> m_dataList = new Collection<StEffData>();
	
	//---------------------------------------------------------------
	//  プロパティ
	//---------------------------------------------------------------
	public Collection<StEffData> DataList{
		get{return m_dataList;}
	}
	
	//---------------------------------------------------------------
	//  メンバ関数
	//---------------------------------------------------------------
	// 指定のステートエフェクトを実行するためのデータを検索してデータを返す.
	public StEffData SearchStEffData( uint _id )
	{
		return m_dataList.Search((int)_id);
	}
	
	//---------------------------------------------------------------
	//  static メンバ
	//---------------------------------------------------------------
	/// アドエフェクト実行命令読み込みテーブル
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag( "ST_EFF_PARAM_DATA_LIST_BEG", ST_EFF_PARAM_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( "ST_EFF_PARAM_DATA", ST_EFF_PARAM_DATA ),
	};

	//---------------------------------------------------------------
	//  HALを実行するためのデータ生成用関数
	//---------------------------------------------------------------
	// ビルド処理
	public override void Build( byte[] _asset_bytes )
	{
		m_dataList.Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
	}

	// クリア処理
	public override void Clear()
	{
		m_dataList.Clear();
	}

	// アドエフェクト実行命令でステートエフェクトのデータリスト開始命令
	private static ScriptInterpreter.Result ST_EFF_PARAM_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){			// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSStEffData self = (GDSStEffData)_param;
		self.m_dataList.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;	
	}
	// アドエフェクト実行命令でステートエフェクトのパラメータ情報
	private static ScriptInterpreter.Result ST_EFF_PARAM_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ){	// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}

		// アドエフェクト実行命令データ作成
		StEffData data  = new StEffData();
		data.id 	    = _args[0].IntValue;
		data.limit_time = _args[1].FloatValue;

		if( _args.Length > 2 )
		{	// パラメータをセット
			int num		= _args.Length - 2;
			data.param = new float[num];
			for(int i = 0 ; i < num ; i++)
			{
				data.param[i]	= _args[i+2].FloatValue;
			}
		}

		// ステートエフェクトタイプ
		if( data.id < 32 )
		{	// 登録
			int type = 1 << data.id;
			GDSStEffData self = (GDSStEffData)_param;
			self.m_dataList.Add(type, data);
		}

		return ScriptInterpreter.Result.Success;	
	}

	
}
