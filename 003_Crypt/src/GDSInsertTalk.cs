/*
 * Loads insert-talk entries, each a text id, sub id and character id, and finds them by a 64-bit
 * key built from the text id's hash and the sub id. Build clears, parses the asset through the two
 * tag handlers with this instance as _param, then clears build temporaries, which hold nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GDSInsertTalk : GDSBase
{
	public class Data
	{
		public string	text_id		= string.Empty;
		public uint		text_sub_id;
		public uint		chara_id;

		/// <summary>
		/// The hash fills the upper 32 bits and the sub id the lower 32; a hash of 5 with sub id 2
		/// gives (5 &lt;&lt; 32) | 2 = 21474836482.
		/// </summary>
		public long key{ get{ return ( ( long )text_id.GetHashCode() << 32 ) | text_sub_id; } }
	}

	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
			new ScriptInterpreter.Tag( INSERT_TALK_LIST_BEG ),
			new ScriptInterpreter.Tag( INSERT_TALK ),
	};
	// variable.
	private	Collection<Data, long> m_DataList = new Collection<Data, long>();

	// property.
	public Data[] DataList { get { return m_DataList.Array; } }
	/// <summary>
	/// Casting the hash to uint keeps the same 32 bits, so this key matches Data.key for the same
	/// string and sub id.
	/// </summary>
	public Data SearchData( string _id, uint _sub_id = 0 ){ return SearchData( ( uint )_id.GetHashCode(), _sub_id ); }
	public Data SearchData( uint _id, uint _sub_id = 0 )
	{
		long key = ( (long)_id << 32 ) | _sub_id;
		return m_DataList.Search( key );
	}

	// method.
	public override void Build( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		ClearBuildTemp();
	}
	public override void Clear()
	{
		m_DataList.Clear();
		ClearBuildTemp();
	}
	// build temporary
	private void ClearBuildTemp()
	{
	}
	private static ScriptInterpreter.Result INSERT_TALK_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
				
		int num = _args[0].IntValue;
		// A count of zero or less skips Setup but still reports success.
		if( 0 < num )
		{
			GDSInsertTalk work = ( GDSInsertTalk )_param;
			work.m_DataList.Setup( num );
		}
		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result INSERT_TALK( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 3 ){ return ScriptInterpreter.Result.Failure; }
		Data work_data			= new Data();
		work_data.text_id		= _args[0].StringValue;
		work_data.text_sub_id	= ( uint )_args[1].IntValue;
		work_data.chara_id		= ( uint )_args[2].IntValue;

		GDSInsertTalk work	= ( GDSInsertTalk )_param;
		work.m_DataList.Add( work_data.key, work_data );

		return ScriptInterpreter.Result.Success;
	}
}
