/// <summary>
/// Holds two lookup tables of localized strings, one for plain text and one for nouns with their
/// article forms. Each table groups entries by a string id hashed with GetHashCode, and each group
/// maps a sub id to one entry. Build clears both tables, parses the asset, then calls Setup on each
/// outer table and on every group's inner table. The string overloads hash the id and hand off to
/// the int overloads, which expect the hash string.GetHashCode gives for that id in the running
/// program. Missing groups give null from the object lookups and string.Empty from the string
/// lookups.
/// </summary>
public class GDSText : GDSBase
{
	public class TextInfo
	{
		/// <summary>
		/// Key of this group in the outer table; m_id keeps the original string for reference.
		/// </summary>
		public int						m_id_hash = 0;
		public string					m_id      = string.Empty;
		/// <summary>
		/// Keyed by sub id.
		/// </summary>
		public Collection<Text>			m_text_table = new Collection<Text>();
	}

	public class Text
	{
		public int		m_sub_id = 0;
		public string	m_text   = string.Empty;
	}

	public class NounInfo
	{
		public int						m_id_hash = 0;
		public string					m_id      = string.Empty;
		public Collection<Noun>			m_noun_table = new Collection<Noun>();
	}

	public class Noun
	{
		public int		m_sub_id = 0;
		public string	m_text   = string.Empty;
		
		public string 	m_singular_article_definite   = string.Empty;	//単数の定冠詞
		public string 	m_singular_article_indefinite = string.Empty;	//単数の不定冠詞
		public string 	m_singular_article_prefix     = string.Empty;	//単数の前置き文字列
		public string 	m_singular_article_form       = string.Empty;	//単数の正式表記
		
		public string 	m_plural_article_definite   = string.Empty;		//複数の定冠詞
		public string 	m_plural_article_indefinite = string.Empty;		//複数の不定冠詞
		public string 	m_plural_article_prefix     = string.Empty;		//複数の前置き文字列
		public string 	m_plural_article_form       = string.Empty;		//複数の正式表記
		
		/// <summary>
		/// Copied unchanged from NOUN_INFO arguments 10 to 13.
		/// </summary>
		public int		m_type1 = 0;
		public int		m_type2 = 0;
		public int		m_type3 = 0;
		public int		m_sort  = 0;
	}

	Collection<TextInfo>	m_text_info_table = new Collection<TextInfo>();
	public TextInfo SearchTextInfo( string _id )
	{
		// Hashing the id here means a null _id throws NullReferenceException before any lookup.
		return this.SearchTextInfo( _id.GetHashCode() );
	}
	public TextInfo SearchTextInfo( int _id )
	{
		return m_text_info_table.Search( _id ); 
	}
	public Text SearchText( string _id )
	{
		// Sub id 0 is the default entry of a group.
		return this.SearchText( _id, 0 );
	}
	public Text SearchText( string _id, int _sub_id )
	{
		var info = this.SearchTextInfo( _id );
		// Yields null when no group exists for the id, and otherwise whatever the inner Search
		// returns for the sub id.
		return info !=null ? info.m_text_table.Search( _sub_id ) : null;
	}
	public Text SearchText( int _id, int _sub_id )
	{
		var info = this.SearchTextInfo( _id );
		return info !=null ? info.m_text_table.Search( _sub_id ) : null;
	}
	public string SearchTextString( string _id )
	{
		return this.SearchTextString( _id, 0 );
	}
	public string SearchTextString( int _id )
	{
		return this.SearchTextString( _id, 0 );
	}
	public string SearchTextString( string _id, int _sub_id )
	{
		Text text = this.SearchText( _id, _sub_id );
		// Gives string.Empty instead of null, so callers can use the result directly.
		return text != null ? text.m_text : string.Empty;
	}
	public string SearchTextString( int _id, int _sub_id )
	{
		Text text = this.SearchText( _id, _sub_id );
		return text != null ? text.m_text : string.Empty;
	}
	
	Collection<NounInfo>	m_noun_info_table = new Collection<NounInfo>();
	public NounInfo SearchNounInfo( string _id )
	{
		// Same hashing as SearchTextInfo, so noun ids and text ids share the hashing rule but not
		// the table.
		return this.SearchNounInfo( _id.GetHashCode() );
	}
	public NounInfo SearchNounInfo( int _id )
	{
		// Looks in the noun table only; a text id with the same hash is never found here.
		return m_noun_info_table.Search( _id ); 
	}
	public Noun SearchNoun( string _id )
	{
		return this.SearchNoun( _id, 0 );
	}
	public Noun SearchNoun( string _id, int _sub_id )
	{
		var info = this.SearchNounInfo( _id );
		// Null when no noun group exists for the id.
		return info !=null ? info.m_noun_table.Search( _sub_id ) : null;
	}
	public Noun SearchNoun( int _id, int _sub_id )
	{
		var info = this.SearchNounInfo( _id );
		return info !=null ? info.m_noun_table.Search( _sub_id ) : null;
	}
	public string SearchNounString( string _id )
	{
		return this.SearchNounString( _id, 0 );
	}
	public string SearchNounString( int _id )
	{
		return this.SearchNounString( _id, 0 );
	}
	public string SearchNounString( string _id, int _sub_id )
	{
		Noun noun = this.SearchNoun( _id, _sub_id );
		// Returns the noun's base text, which is the same string stored as its singular form.
		return noun != null ? noun.m_text : string.Empty;
	}
	public string SearchNounString( int _id, int _sub_id )
	{
		Noun noun = this.SearchNoun( _id, _sub_id );
		return noun != null ? noun.m_text : string.Empty;
	}
	
	private static readonly ScriptInterpreter.Tag[]	sm_tag_table = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag( TEXT_INFO_BEGIN ),
		new ScriptInterpreter.Tag( TEXT_INFO ),
		new ScriptInterpreter.Tag( TEXT_INFO_END ),
		
		new ScriptInterpreter.Tag( NOUN_INFO_BEGIN ),
		new ScriptInterpreter.Tag( NOUN_INFO ),
		new ScriptInterpreter.Tag( NOUN_INFO_END ),
	};
	
	public override void Build( byte[] _asset_bytes )
	{
		m_text_info_table.Clear();
		m_noun_info_table.Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, sm_tag_table );
		// Setup runs only after Parse has added every entry, once on each outer table and then on
		// the inner table of every group.
		m_text_info_table.Setup();
		foreach( TextInfo i in m_text_info_table.Array ){
			i.m_text_table.Setup();
		}
		m_noun_info_table.Setup();
		foreach( NounInfo n in m_noun_info_table.Array ){
			n.m_noun_table.Setup();
		}
	}
	
	public override void Clear()
	{
		m_text_info_table.Clear();
		m_noun_info_table.Clear();
	}
	
	public static string ConvertString( string _str )
	{
		// Only the two-character sequence backslash followed by n is changed; e.g. data reading
		// A\nB becomes two lines, and other escapes stay as written.
		return _str.Replace( "\\n", "\n" );
	}
	
	private static ScriptInterpreter.Result TEXT_DATA( object _param, ScriptArg[] _args )
	{
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result TEXT_INFO_BEGIN( object _param, ScriptArg[] _args )
	{
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result TEXT_INFO( object _param, ScriptArg[] _args )
	{
		// Arguments are the id string, the sub id and the raw text.
		if( _args.Length < 3 )
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSText text = (GDSText)_param;
		string  id_string = _args[0].StringValue;
		int     id_string_hash = id_string.GetHashCode();
		int     sub_id = _args[1].IntValue;
		string  content = ConvertString( _args[2].StringValue );
		
		Text m_text = new Text();
		m_text.m_sub_id = sub_id;
		m_text.m_text = content;
		
		// Find-or-create by hash: two different id strings with the same hash end up in one group,
		// which keeps the first string's m_id.
		TextInfo info = text.m_text_info_table.Search( id_string_hash );
		if( info != null )
			info.m_text_table.Add( sub_id, m_text );
		else
		{
			info = new TextInfo();
			info.m_id = id_string;
			info.m_id_hash = id_string_hash;
			info.m_text_table.Add( sub_id, m_text );
			text.m_text_info_table.Add( id_string_hash, info );
		}
		
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result TEXT_INFO_END( object _param, ScriptArg[] _args )
	{
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result NOUN_INFO_BEGIN( object _param, ScriptArg[] _args )
	{
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result NOUN_INFO( object _param, ScriptArg[] _args )
	{
		// Expects the id, the sub id, eight strings (singular definite, indefinite, prefix, base
		// text, then plural definite, indefinite, prefix, form) and four ints.
		if( _args.Length < 14 )
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSText text = (GDSText)_param;
		string  id_string = _args[ 0].StringValue;
		int     id_string_hash = id_string.GetHashCode();
		int     sub_id = _args[ 1].IntValue;
		string	sing_art_def = ConvertString( _args[ 2].StringValue );
		string	sing_art_ind = ConvertString( _args[ 3].StringValue );
		string	sing_pre     = ConvertString( _args[ 4].StringValue );
		// Argument 5 serves as both m_text and the singular form.
		string  content      = ConvertString( _args[ 5].StringValue );
		string	plural_art_def = ConvertString( _args[ 6].StringValue );
		string	plural_art_ind = ConvertString( _args[ 7].StringValue );
		string	plural_pre     = ConvertString( _args[ 8].StringValue );
		string	plural_form    = ConvertString( _args[ 9].StringValue );
		int		i1 = _args[10].IntValue;
		int		i2 = _args[11].IntValue;
		int		i3 = _args[12].IntValue;
		int		sort = _args[13].IntValue;

		Noun m_noun = new Noun();
		m_noun.m_sub_id = sub_id;
		m_noun.m_text   = content;
		m_noun.m_singular_article_definite   = sing_art_def;
		m_noun.m_singular_article_indefinite = sing_art_ind;
		m_noun.m_singular_article_prefix     = sing_pre;
		m_noun.m_singular_article_form       = content;
		m_noun.m_plural_article_definite     = plural_art_def;
		m_noun.m_plural_article_indefinite   = plural_art_ind;
		m_noun.m_plural_article_prefix       = plural_pre;
		m_noun.m_plural_article_form         = plural_form;
		m_noun.m_type1 = i1;
		m_noun.m_type2 = i2;
		m_noun.m_type3 = i3;
		m_noun.m_sort  = sort;

		// Same find-or-create by hash as TEXT_INFO, with the same merging of colliding ids.
		NounInfo info = text.m_noun_info_table.Search( id_string_hash );
		if( info != null ){
			info.m_noun_table.Add( sub_id, m_noun );
		} else {
			info = new NounInfo();
			info.m_id = id_string;
			info.m_id_hash = id_string_hash;
			info.m_noun_table.Add( sub_id, m_noun );
			text.m_noun_info_table.Add( id_string_hash, info );
		}
		
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result NOUN_INFO_END( object _param, ScriptArg[] _args )
	{
		return ScriptInterpreter.Result.Success;
	}
}
