/// <summary>
/// ゲームデータスクリプト:会話挿入データ
/// </summary>
public class GDSInsertTalk : GDSBase
{
    //挿入情報
    public class Data
    {
        public string		text_id = string.Empty; //文章ＩＤ。めったに変わらないので、文字列で持っています
        /// <summary>
        /// Packs the text ID's string hash into the upper 32 bits and text_sub_id into the lower
        /// 32, so sub ID 3 sets the low word to 3. INSERT_TALK stores rows under this key.
        /// </summary>
        public long key //高速化のために、文字列ハッシュとサブＩＤからキー作成
        {
            get
            {
                return ((long)text_id.GetHashCode() << 32) | text_sub_id;
            }
        }
        public uint	        text_sub_id;	//文章中のサブＩＤ
        public uint			chara_id;
    }
	
    //テーブル全体
    Collection<Data, long>  m_DataList = new Collection<Data, long>();	
    public Data[] DataList { get { return m_DataList.Array; } }			//全データの一覧
    
    static readonly ScriptInterpreter.Tag[] s_tag = {
        new ScriptInterpreter.Tag(INSERT_TALK_LIST_BEG),
        new ScriptInterpreter.Tag(INSERT_TALK),
    };
	
    /// <summary>
    /// 指定した文章の挿入データを探す
    /// </summary>
	public Data SearchData(string _id, uint _sub_id = 0)
	{
        // Hashes the string ID and passes the result to the uint overload.
        return SearchData((uint)_id.GetHashCode(),_sub_id);
	}
	/// <summary>
	/// 指定した文章の挿入データを探す
	/// </summary>
	public Data SearchData(uint _id, uint _sub_id = 0)
	{
		// Shifts the ID into the upper 32 bits and ORs in the sub ID, so (5, 2) gives
		// 0x0000000500000002.
		long key = ((long)_id << 32) | _sub_id; 
		return m_DataList.Search(key);
	}
    public override void Build(byte[] _asset_bytes)
    {
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
        ClearBuildTemp();
    }
    // クリアー
    public override void Clear()
    {
		m_DataList.Clear();
        ClearBuildTemp();
    }
    void ClearBuildTemp()
    {
    }
    /// <summary>
    /// 挿入データリストの設定開始処理.
    /// INSERT_TALK_LIST_BEG( num )
    /// </summary>
    static ScriptInterpreter.Result INSERT_TALK_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if ( _args.Length < 1 )
        {
            return ScriptInterpreter.Result.Failure;
        }

        int list_num = _args[0].IntValue;
        // A count of zero or less skips Setup and still returns success.
        if ( list_num > 0 )
        {
            GDSInsertTalk _this = (GDSInsertTalk)_param;

			_this.m_DataList.Setup(list_num);
        }

        return ScriptInterpreter.Result.Success;
    }
    /// <summary>
    /// 挿入データの設定.
    /// INSERT_TALK( text_id, text_sub_id, character_id )
    /// </summary>
    static ScriptInterpreter.Result INSERT_TALK(object _param, ScriptArg[] _args)
    {
        if ( _args.Length < 3 )
        {
            return ScriptInterpreter.Result.Failure;
        }

		Data data = new Data();

		// text_id is kept as the string argument, and its hash forms the high half of the key.
		data.text_id     = _args[0].StringValue;
		data.text_sub_id = (uint)_args[1].IntValue;
		data.chara_id    = (uint)_args[2].IntValue;

		GDSInsertTalk _this = (GDSInsertTalk)_param;

        // Rows are stored under the packed key, so one text ID can hold a separate row for each
        // sub ID.
        _this.m_DataList.Add(data.key, data);

        return ScriptInterpreter.Result.Success;


    }
}
