/// <summary>
/// Loads titles, each an id and a text id, from script asset bytes into a Collection keyed by id.
/// Build clears the collection and parses: the list tag passes the count to Setup, and each entry
/// tag adds a Title under its id. Title.GetName looks the name up in GameDataManager.CharaText on
/// every call while name_id is non-empty and stores the result in name. Otherwise it returns name
/// as it stands, which is null by default.
/// </summary>
public class GDSTitleConfig : GDSBase
{
	public class Title
	{
		public uint		id;
		public string	name_id;
		private string name;

		public string GetName ()
		{
			if( !string.IsNullOrEmpty( this.name_id ) ){
				this.name = GameDataManager.CharaText.SearchTextString( this.name_id );
			}
			return this.name;
		}

		public bool IsEnableTitle ()
		{
			return true;
		}
	}

	Collection <Title>			m_TitleList = new Collection<Title>();

	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
		{
			new ScriptInterpreter.Tag( TITLE_BASE_LIST_BEG ),
			new ScriptInterpreter.Tag( TITLE_BASE ),
        };


	public Title[]	TitleList		{ get { return this.m_TitleList.Array; } }

	public Title SearchTitle(uint _title_id)
	{
		// Uses the same uint-to-int cast as TITLE_BASE, so keys match even for ids above
		// int.MaxValue.
		return m_TitleList.Search( (int)_title_id );
	}

	public override void Build ( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
	}

	public override void Clear ()
	{
		this.m_TitleList.Clear();
	}

	private static ScriptInterpreter.Result TITLE_BASE_LIST_BEG ( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }

		GDSTitleConfig config = (GDSTitleConfig)_param;

		int list_num = _args[ 0 ].IntValue;
		config.m_TitleList.Setup( list_num );
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result TITLE_BASE ( object _param, ScriptArg[] _args )
	{
		// Only the id and the text id are read; further arguments are ignored.
		if( _args.Length < 2 ){ return ScriptInterpreter.Result.Failure; }
		GDSTitleConfig config = (GDSTitleConfig)_param;

		Title title = new Title();
		title.id			= (uint)_args[0].IntValue;
		title.name_id		= _args[ 1].StringValue;

		config.m_TitleList.Add( (int)title.id, title );
		
		return ScriptInterpreter.Result.Success;
	}
}
