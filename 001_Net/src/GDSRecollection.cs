/*
 * Loads recollection entries from a script asset, each with an id, a practice event string and an
 * optional compiled display condition. Build clears the list, parses the tags, then fills in the
 * text of every entry from the system text table by position. A RECOLLECTION_DATA line stores its
 * id in m_now_index, so a following RECOLLECTION_DATA_COND line attaches its condition to that
 * entry.
 */
using UnityEngine;

public class GDSRecollection	: GDSBase
{
	public class RecollectionData
	{
		public uint id;
		public string text;
		
		public byte[] condition;
		
		public	string	practice_event;
		/// <summary>
		/// True only when the condition bytes evaluate successfully and the evaluator's first
		/// result is true; a failed evaluation hides the entry.
		/// </summary>
		public bool CanDisplay
		{
			get{
				if( GameDataCommon.Expression.Calc( condition ) ){
					return GameDataCommon.Expression.GetResult( 0 );
				}
				return false;
			}
		}
	}
	
	public RecollectionData[] GetData()
	{
		return m_main_data.Array;
	}
	
	/// <summary>
	/// Text is taken from the "event_recollection_name" table by list position i, not by id, so the
	/// order in the asset must match the order of the text table.
	/// </summary>
	private void LoadText()
	{
		for( int i = 0; i < m_main_data.Count; ++i ){
			m_main_data[ i ].text = GameDataCommon.SystemText.SearchTextString( "event_recollection_name", i );
		}
	}
	
	public override void Build( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		LoadText();
	}

	public override void Clear()
	{
		m_main_data.Clear();
	}
	
	#region タグ

	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag( RECOLLECTION_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( RECOLLECTION_DATA ),
		new ScriptInterpreter.Tag( RECOLLECTION_DATA_COND),
	};

	private static ScriptInterpreter.Result RECOLLECTION_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){
			return ScriptInterpreter.Result.Failure;
		}
		
		int length = _args[ 0 ].IntValue;
		if( length > 0 ){
			GDSRecollection sel = ( GDSRecollection )_param;
			sel.m_main_data.Setup( length );
		}
		
		return ScriptInterpreter.Result.Success;
	}	
	
	/// <summary>
	/// Decodes the first argument into condition bytes for the entry named by m_now_index. While
	/// that is still -1, before any data line has been read, the condition is dropped but the line
	/// still succeeds.
	/// </summary>
	private static ScriptInterpreter.Result RECOLLECTION_DATA_COND( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSRecollection sel = ( GDSRecollection )_param;
		if( sel.m_now_index != -1 ){
		sel.m_main_data[ sel.m_now_index ].condition = GDSExpression.Decode(_args[ 0 ].StringValue);
		}
		
		return ScriptInterpreter.Result.Success;
	}		

	/// <summary>
	/// Reads the id from the first argument and the practice event from the second, then records
	/// the id as the target for the next condition line.
	/// </summary>
	private static ScriptInterpreter.Result RECOLLECTION_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ){
			return ScriptInterpreter.Result.Failure;
		}

		RecollectionData info = new RecollectionData();
		info.id   = ( uint   )_args[ 0 ].IntValue;
		info.practice_event   = _args[ 1 ].StringValue;
		
		GDSRecollection sel = ( GDSRecollection )_param;
		sel.m_main_data.Add( (int)info.id, info );
		sel.m_now_index = ( int )info.id;

		return ScriptInterpreter.Result.Success;
	}	
	#endregion
	
	private Collection<RecollectionData>   	m_main_data = new Collection<RecollectionData>();
	
	/// <summary>
	/// -1 means no data line has been read yet.
	/// </summary>
	private int								m_now_index = -1;
}
