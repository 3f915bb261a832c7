/*
 * Loads guild definitions from a script asset into a collection keyed by guild id and answers
 * lookups by GameDataCommon.GUILD. Build clears the collection, then ScriptInterpreter.Parse calls
 * the static tag handlers with this instance as _param: GUILD_INFO_LIST_BEG passes the entry count
 * to Setup, and each GUILD_INFO adds one entry under its id.
 */
using UnityEngine;

public class GDSGuildConfig : GDSBase
{
	public class GuildInfo
	{
		public ushort	id;
		public string	name_id;
		string			name;
		public ushort	parts_no;
		public string	bg_file_name;

		public GameDataCommon.GUILD GetID() { return (GameDataCommon.GUILD)id; }
		/// <summary>
		/// Re-reads the text from SystemText on every call while name_id is set; with an empty or
		/// null name_id it returns name as last stored, which starts null.
		/// </summary>
		public string GetName()
		{
			if ( string.IsNullOrEmpty( name_id ) == false )
			{
				name = GameDataManager.SystemText.SearchTextString( name_id );
			}
			return name;
		}
	}
	static readonly ScriptInterpreter.Tag[] sm_tag = new ScriptInterpreter.Tag[]
	{
			new ScriptInterpreter.Tag( GUILD_INFO_LIST_BEG ),
			new ScriptInterpreter.Tag( GUILD_INFO ),
			new ScriptInterpreter.Tag( "GUILD_INFO_LIST_END", _DUMMY_FUNC ),
	};
	// variable.
	Collection<GuildInfo> m_GuildList	= new Collection<GuildInfo>();

	// property.
	public GuildInfo[] GuildList{ get{ return m_GuildList.Array; } }
	public GuildInfo SearchGuild( GameDataCommon.GUILD _id ) { return m_GuildList.Search( ( int )_id ); }

	// method.
	public override void Build( byte[] _asset_bytes )
	{	
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, sm_tag );
	}
	public override void Clear()
	{
		m_GuildList.Clear();
	}

	private static ScriptInterpreter.Result GUILD_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }

		GDSGuildConfig work = _param as GDSGuildConfig;
		
		int num = _args[0].IntValue;

		work.m_GuildList.Setup( num );

		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result GUILD_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 4 ){ return ScriptInterpreter.Result.Failure; }

		GDSGuildConfig work = _param as GDSGuildConfig;
		
		GuildInfo elem		= new GuildInfo();
		// In the default unchecked context the ushort cast keeps only the low 16 bits, so an id of
		// 65537 is stored as 1; parts_no is cut the same way.
		elem.id				= ( ushort )_args[0].IntValue;
		elem.name_id		= _args[1].StringValue;
		elem.parts_no		= ( ushort )_args[2].IntValue;
		elem.bg_file_name	= _args[3].StringValue;

		work.m_GuildList.Add( elem.id, elem );
		
		return ScriptInterpreter.Result.Success;
	}
}
