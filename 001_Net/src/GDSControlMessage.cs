/// <summary>
/// Keeps display conditions for messages, read from a script asset, and answers whether a given
/// text may be shown. Build parses the bytes with SM_TAG_TABLE: the list-begin tag sizes the table,
/// then each data tag adds a text-id hash with its decoded condition. IsEnableMessageShow hashes
/// the id with CRC32, looks it up, and shows the text whenever no entry exists.
/// </summary>
public class GDSControlMessage : GDSBase
{
	public class ShowTextCond
	{
		public int    text_id;
		public byte[] open_cond = null;

		/// <summary>
		/// Hides the text only when Calc returns true and its first result is false. When Calc
		/// returns false, the text is shown.
		/// </summary>
		public bool GetShowCond(){
			if( GameDataCommon.Expression.Calc( open_cond ) ){
				if( GameDataCommon.Expression.GetResult( 0 ) == false ) 
					return false;
			}
			return true;
		}
	}

	private Collection<ShowTextCond> m_showTextCondDataTable = new Collection<ShowTextCond>();
	public  Collection<ShowTextCond> ShowTextCondTable
	{
		get{ return m_showTextCondDataTable; }
	}

	//
	// 処理メインタグテーブル
	//
	private static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[]{
 		 new ScriptInterpreter.Tag( CONTROL_MESSAGE_COND_DATA_LIST_BEG ),
		 new ScriptInterpreter.Tag( CONTROL_MESSAGE_COND_DATA ),
	};

	public ShowTextCond SearchData( int _text_id_hash )
	{
		return m_showTextCondDataTable.Search( _text_id_hash );
	}
	public ShowTextCond SearchData( string _text_id )
	{
		// The table keys are the ints read from the data, so they must hold the CRC32 of the id
		// string reinterpreted as an int.
		return SearchData( (int)CRC.CRC32(_text_id) );
	}

	public bool IsEnableMessageShow( string _text_id )
	{
		ShowTextCond txtCond = SearchData( _text_id );
		if( txtCond == null ){ return true;}

		return txtCond.GetShowCond();
	}

	public override void Build( byte[] _asset_bytes ){
		m_showTextCondDataTable.Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, SM_TAG_TABLE );
	}
	public override void Clear(){
		m_showTextCondDataTable.Clear();
	}
	

	//
	// 情報作成
	//
	private static ScriptInterpreter.Result CONTROL_MESSAGE_COND_DATA_LIST_BEG(object _param , ScriptArg[] _args)
	{
		// Sizes the table before the data tags add entries.
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		( ( GDSControlMessage )_param ).m_showTextCondDataTable.Setup( _args[ 0 ].IntValue );
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result CONTROL_MESSAGE_COND_DATA(object _param , ScriptArg[] _args)
	{
		if (_args.Length < 2) return ScriptInterpreter.Result.Failure;

		ShowTextCond info = new ShowTextCond();
		int idx = 0;
		info.text_id  = _args[idx++].IntValue;
		info.open_cond = GDSExpression.Decode( _args[idx++].StringValue );
		( ( GDSControlMessage )_param ).m_showTextCondDataTable.Add( info.text_id , info );

		return ScriptInterpreter.Result.Success;
	}
}
