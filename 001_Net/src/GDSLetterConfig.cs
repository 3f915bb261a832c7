/// <summary>
/// Loads letter definitions from a script asset into a fixed-size array filled in script order, and
/// searches that array by letter ID. Build clears the array and the temp counter, then
/// ScriptInterpreter.Parse runs the handlers. LETTER_INFO_LIST_BEG allocates the array with the
/// declared count, and each LETTER_INFO row writes to the next slot through m_TmpItemCnt. The
/// counter is reset after parsing. Until a list count above zero has been read, ItemList is null,
/// GetItemListCount gives 0, and SearchMessage returns null.
/// </summary>
public class GDSLetterConfig : GDSBase
{
    /// <summary>
    /// 差出人の種類
    /// </summary>
    public enum SENDER_TYPE
    {
        OPERATOR,           //オペレーター
        GOD,
        MISAKI,
        JIBANYAN,

        NUM,
    }

    /// <summary>
    /// 開封状態
    /// </summary>
    public enum READ_PHASE
    {
        UNREAD, //未開封
        OPEN,   //開封済み
        RECEIVE_ITEM,   //アイテム受け取り済み
        DELETE,
    }

    //------------------------
    //テーブルデータ定義
    //------------------------

    //項目定義
    public class Item
	{
        /// <summary>
        /// Each field is held in a Crypt wrapper and read or written through its Value property.
        /// The title and body IDs start null.
        /// </summary>
        Crypt.cuint c_letter_id = new Crypt.cuint(0);
		public uint		letter_id { get { return c_letter_id.Value; } set { c_letter_id.Value = value; } }

        Crypt.cuint c_chara_id = new Crypt.cuint(0);
        public uint     chara_id { get { return c_chara_id.Value; } set { c_chara_id.Value = value; } }

        Crypt.cstring c_title_id = new Crypt.cstring(null);
		public string		title_id { get { return c_title_id.Value; } set { c_title_id.Value = value; } }

        Crypt.cstring c_body_id = new Crypt.cstring(null);
        public string body_id { get { return c_body_id.Value; } set { c_body_id.Value = value; } }

        Crypt.cuint c_item_id = new Crypt.cuint(0);
        public uint item_id { get { return c_item_id.Value; } set { c_item_id.Value = value; } }

        Crypt.cuint c_read_index = new Crypt.cuint(0);
        public uint read_index { get { return c_read_index.Value; } set { c_read_index.Value = value; } }

        /// <summary>
        /// Null unless the row supplies a seventh argument, which GDSExpression.Decode turns into
        /// bytes.
        /// </summary>
        public byte[] valid_cond;
	}

    private Item[] m_ItemList;

    //-------------------------
    //処理
    //-------------------------

    static readonly ScriptInterpreter.Tag[] s_tag = {
        new ScriptInterpreter.Tag(LETTER_INFO_LIST_BEG),
		new ScriptInterpreter.Tag(LETTER_INFO),

	};

    public Item[] ItemList { get { return (m_ItemList); } }

    /// <summary>
    /// Returns 0 when no list has been allocated, so SearchMessage's loop does not run on an empty
    /// build.
    /// </summary>
    public int GetItemListCount()
    {
        if ( ItemList == null ) return 0;

        return ItemList.Length;
    }

    private int m_TmpItemCnt = 0;

    public override void Build(byte[] _asset_bytes)
    {
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
        ClearBuildTemp();
    }

    // クリアー
    public override void Clear()
    {
        m_ItemList = null;
        ClearBuildTemp();
    }

    void ClearBuildTemp()
    {
        m_TmpItemCnt = 0;
    }

    /// <summary>
    /// 項目リストの設定開始処理
    /// buf_size
    /// </summary>
    static ScriptInterpreter.Result LETTER_INFO_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1)
        {
            return ScriptInterpreter.Result.Failure;
        }


        int list_num = _args[0].IntValue;
        // A count of zero or less leaves m_ItemList unchanged and still returns success.
        if (list_num > 0)
        {
            GDSLetterConfig _this = (GDSLetterConfig)_param;
            _this.m_ItemList = new Item[list_num];

            _this.m_TmpItemCnt = 0;
        }
        return ScriptInterpreter.Result.Success;
    }

    //項目の設定
    // letter_id, chara_id, title_id, body_id, item_id, read_index, valid_cond

    static ScriptInterpreter.Result LETTER_INFO(object _param, ScriptArg[] _args)
    {
        // Six arguments are required, and a seventh, the validity condition, is optional.
        if (_args.Length < 6)
        {
            return ScriptInterpreter.Result.Failure;
        }

        Item data = new Item();

        data.letter_id = (uint)_args[0].IntValue;
        data.chara_id = (uint)_args[1].IntValue;
        data.title_id = _args[2].StringValue;
        data.body_id = _args[3].StringValue;
        data.item_id = (uint)_args[4].IntValue;
        data.read_index = (uint)_args[5].IntValue;
        if (_args.Length >= 7)
        {
            data.valid_cond = GDSExpression.Decode(_args[6].StringValue);
        }

        GDSLetterConfig _this = (GDSLetterConfig)_param;
        // Writes to the next slot and advances the counter, so rows land in script order.
        _this.m_ItemList[_this.m_TmpItemCnt++] = data;

        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// Linear search on letter_id. It returns null if no list was built, and the first match wins.
    /// </summary>
    public Item SearchMessage( int _message_id )
    {
        for ( int idx = 0; idx < GetItemListCount(); idx++ )
        {
            // letter_id is a uint and _message_id an int, so both are widened to long and a
            // negative ID never matches.
            if ( ItemList[ idx ].letter_id == _message_id )
            {
                return ItemList[idx];
            }
        }

        return( null );
    }
}
