/*
 * Loads letter definitions from a script asset into a fixed array and finds them by letter id.
 * Build clears, then ScriptInterpreter.Parse calls LETTER_INFO_LIST_BEG, which sizes the array
 * from its count and resets the write index m_TmpItemCnt, and then LETTER_INFO once per entry,
 * each storing into the next slot. ClearBuildTemp resets the index after parsing. Item keeps every
 * field in a Crypt wrapper and exposes it through properties.
 */
using UnityEngine;




public class GDSLetterConfig : GDSBase
{
	public class Item
	{
		private Crypt.cuint		c_letter_id		= new Crypt.cuint( 0 );
		private Crypt.cuint		c_sender_type	= new Crypt.cuint( 0 );
		private Crypt.cstring	c_title_id		= new Crypt.cstring( null );
		private Crypt.cstring	c_body_id		= new Crypt.cstring( null );
		private Crypt.cuint		c_item_id		= new Crypt.cuint( 0 );

		public uint letter_id{
			get{
				return c_letter_id.Value;
			}
			set{
				c_letter_id.Value = value;
			}
		}
		/// <summary>
		/// Stored as its uint value, so numbers outside SENDER_TYPE round-trip unchanged.
		/// </summary>
		public SENDER_TYPE sender_type{
			get{
				return (SENDER_TYPE)c_sender_type.Value;
			}
			set{
				c_sender_type.Value = (uint)value;
			}
		}
		public string title_id{
			get{
				return c_title_id.Value;
			}
			set{
				c_title_id.Value = value;
			}
		}
		public string body_id{
			get{
				return c_body_id.Value;
			}
			set{
				c_body_id.Value = value;
			}
		}
		public uint item_id{
			get{
				return c_item_id.Value;
			}
			set{
				c_item_id.Value = value;
			}
		}
	}

	public enum SENDER_TYPE
	{
		OPERATOR, // 0
		GOD, // 1
	}
	
	// variable.
	private Item[]		m_ItemList;

	// used for building
	private int m_TmpItemCnt;

	// property.
	public Item[] ItemList { get { return m_ItemList; } }
	public int GetItemListCount(){
		if( ItemList == null ){
			return 0;
		}
		return ItemList.Length;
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
		m_ItemList = null;
		ClearBuildTemp();
	}
	// build temporary
	private void ClearBuildTemp()
	{
		m_TmpItemCnt = 0;
	}
	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
			new ScriptInterpreter.Tag( LETTER_INFO_LIST_BEG ),
			new ScriptInterpreter.Tag( LETTER_INFO ),
	};	
	private static ScriptInterpreter.Result LETTER_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		int num = _args[0].IntValue;
		// With a count of zero or less the array is left as Clear set it, null.
		if( 0 < num ){
			GDSLetterConfig work = ( GDSLetterConfig )_param;
			work.m_ItemList = new Item[ num ];
			work.m_TmpItemCnt = 0;
		}
		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result LETTER_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 4 ){ return ScriptInterpreter.Result.Failure; }
		Item elem = new Item();
		elem.letter_id		= ( uint )_args[0].IntValue;
		elem.sender_type	= ( SENDER_TYPE )_args[1].IntValue;
		elem.title_id		= _args[2].StringValue;
		elem.body_id		= _args[3].StringValue;

		// The fifth argument is optional; without it the letter carries item id 0.
		if( _args.Length >= 5 ){
			elem.item_id	= ( uint )_args[4].IntValue;
		}else{
			elem.item_id = 0;
		}

		GDSLetterConfig work = ( GDSLetterConfig )_param;
		// Each entry takes the next slot, so an asset with more LETTER_INFO lines than its count
		// throws IndexOutOfRangeException.
		work.m_ItemList[ work.m_TmpItemCnt++ ] = elem;
		
		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Linear scan returning the first match; the uint and int ids are compared as long, so a
	/// negative _message_id never matches.
	/// </summary>
	public Item SearchMessage( int _message_id ){
		for( int i = 0; i < GetItemListCount(); i++ ){
			if( ItemList[i].letter_id == _message_id ){
				return ItemList[i];
			}
		}
		return null;
	}
}
