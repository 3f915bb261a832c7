/// <summary>
/// Stores text in two two-level tables: a hashed record id selects a TextInfo or NounInfo, and a
/// sub id selects one entry inside it. Build clears both tables and parses the asset so that the
/// TEXT_INFO and NOUN_INFO handlers append records. It then runs Setup on each outer table and on
/// every inner table once all records are in. Lookups accept either a label, hashed with CRC.CRC32,
/// or the hash itself, and they default the sub id to 0. The string variants return an empty string
/// when the id or sub id is missing, and for nouns the string returned is the singular form.
/// </summary>
public class GDSText : GDSBase
{
	public class TextInfo
	{
		public uint m_id_crc = 0;
		/// <summary>
		/// Filled by sub id in TEXT_INFO; all records that share an id land in this table.
		/// </summary>
		public Collection<Text> m_text_table = new Collection<Text>();

		public string SearchString(int _sub_id)
		{
			Text tmp = this.m_text_table.Search(_sub_id);
			// Returns an empty string, not null, when the sub id is missing.
			return tmp != null ? tmp.m_text : string.Empty;
		}
	}

	public class Text
	{
		public int m_sub_id = 0;
		public string m_text = string.Empty;
	}

	public class NounInfo
	{
		public uint m_id_crc = 0;
		/// <summary>
		/// Filled by sub id in NOUN_INFO; all records that share an id land in this table.
		/// </summary>
		public Collection<Noun> m_noun_table = new Collection<Noun>();

		public string SearchString(int _sub_id)
		{
			Noun tmp = this.m_noun_table.Search(_sub_id);
			return tmp != null ? tmp.m_text : string.Empty;
		}
	}

	public class Noun
	{
		public int m_sub_id = 0;
		public string m_singular_article_definite = string.Empty;	// 単数定冠詞.
		public string m_singular_article_indefinite = string.Empty;	// 単数不定冠詞.
		public string m_singular_article_prefix = string.Empty;	// 単数前置詞.
		public string m_singular_article_form = string.Empty;	// 単数名詞形.
		public string m_plural_article_definite = string.Empty;	// 複数定冠詞.
		public string m_plural_article_indefinite = string.Empty;	// 複数不定冠詞.
		public string m_plural_article_prefix = string.Empty;	// 複数前置詞.
		public string m_plural_article_form = string.Empty;	// 複数名詞形.
		public int m_type1 = 0;
		public int m_type2 = 0;
 		public int m_type3 = 0;
		public int m_sort = 0;

		/// <summary>
		/// The singular noun form serves as the noun's plain text, so NounInfo.SearchString and
		/// SearchNounString return it.
		/// </summary>
		public string m_text
		{
			get
			{
				return this.m_singular_article_form;
			}
		}
	}

	/// <summary>
	/// Outer table keyed by the id hash cast to int; the uint lookups use the same cast.
	/// </summary>
	private Collection<TextInfo> m_text_info_table = new Collection<TextInfo>();
	private Collection<NounInfo> m_noun_info_table = new Collection<NounInfo>();

	public TextInfo SearchTextInfo( string _id ){ return SearchTextInfo( CRC.CRC32( _id ) ); }
	public TextInfo SearchTextInfo( uint _id_crc ){ return m_text_info_table.Search( (int)_id_crc ); }

	public Text SearchText( string _id ){ return SearchText( _id, 0 ); }
	public Text SearchText( uint _id_crc ){ return SearchText( _id_crc, 0 ); }
	public Text SearchText( string _id, int _sub_id ){ TextInfo info = SearchTextInfo( _id ); return info != null ? info.m_text_table.Search( _sub_id ) : null; }
	public Text SearchText( uint _id_crc, int _sub_id ){ TextInfo info = SearchTextInfo( _id_crc ); return info != null ? info.m_text_table.Search( _sub_id ) : null; }

	public string SearchTextString( string _id ){ return SearchTextString( _id, 0 ); }
	public string SearchTextString( uint _id_crc ){ return SearchTextString( _id_crc, 0 ); }
	public string SearchTextString( string _id, int _sub_id ){ Text tmp = SearchText( _id, _sub_id ); return tmp != null ? tmp.m_text : string.Empty; }
	public string SearchTextString( uint _id_crc, int _sub_id ){ Text tmp = SearchText( _id_crc, _sub_id ); return tmp != null ? tmp.m_text : string.Empty; }


	public NounInfo SearchNounInfo( string _id ){ return SearchNounInfo( CRC.CRC32( _id ) ); }
	public NounInfo SearchNounInfo( uint _id_crc ){ return m_noun_info_table.Search( (int)_id_crc ); }

	public Noun SearchNoun( string _id ){ return SearchNoun( _id, 0 ); }
	public Noun SearchNoun( uint _id_crc ){ return SearchNoun( _id_crc, 0 ); }
	public Noun SearchNoun( string _id, int _sub_id ){ NounInfo info = SearchNounInfo( _id ); return info != null ? info.m_noun_table.Search( _sub_id ) : null; }
	public Noun SearchNoun( uint _id_crc, int _sub_id ){ NounInfo info = SearchNounInfo( _id_crc ); return info != null ? info.m_noun_table.Search( _sub_id ) : null; }

	public string SearchNounString( string _id ){ return SearchNounString( _id, 0 ); }
	public string SearchNounString( uint _id_crc ){ return SearchNounString( _id_crc, 0 ); }
	public string SearchNounString( string _id, int _sub_id ){ Noun tmp = SearchNoun( _id, _sub_id ); return tmp != null ? tmp.m_text : string.Empty; }
	public string SearchNounString( uint _id_crc, int _sub_id ){ Noun tmp = SearchNoun( _id_crc, _sub_id ); return tmp != null ? tmp.m_text : string.Empty; }

	/** GDSラベルからのデータ構築処理(バイナリからの構築時のみ有効) */
	public override void	Build( byte[] _asset_bytes ){
		// Both tables are emptied before parsing, so a rebuild does not keep records from an
		// earlier asset.
		this.m_text_info_table.Clear();
		this.m_noun_info_table.Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, sm_tag_table );
		// Setup runs on the outer table before its Array is walked, and on each inner table only
		// after every record has been added; the noun tables follow the same order.
		this.m_text_info_table.Setup();
		foreach( TextInfo info in this.m_text_info_table.Array ){ info.m_text_table.Setup(); }
		this.m_noun_info_table.Setup();
		foreach( NounInfo info in this.m_noun_info_table.Array ){ info.m_noun_table.Setup(); }
	}

	/** 情報のクリア処理 */
	public override void Clear(){
		this.m_text_info_table.Clear();
		this.m_noun_info_table.Clear();
	}

	// 文字列置換
	public static string ConvertString(string _str)
	{
		// Turns the two-character sequence of a backslash followed by n into a real newline, so
		// stored text like Line1 backslash-n Line2 becomes two lines; other sequences are left as
		// they are.
		return _str.Replace("\\n", "\n");
	}

	//============================================================================.
	// コマンド.
	//============================================================================.
	/** データ一覧 */
	private static ScriptInterpreter.Result	TEXT_DATA( object _param, ScriptArg[] _args ){ return ScriptInterpreter.Result.Success; }
	/** テキスト情報一覧開始 */
	private static ScriptInterpreter.Result	TEXT_INFO_BEGIN( object _param, ScriptArg[] _args ){
		// Accepts the tag and changes nothing; the other BEGIN and END handlers behave the same
		// way.
		return ScriptInterpreter.Result.Success;
	}
	/** テキスト情報 */
	private static ScriptInterpreter.Result	TEXT_INFO( object _param, ScriptArg[] _args ){
		// Needs three arguments: hashed id, sub id, then text.
		if(_args.Length < 3){ return ScriptInterpreter.Result.Failure; }
		GDSText self = (GDSText)_param;
		uint id = _args[ 0 ].CRCValue;
		int sub_id = _args[ 1 ].IntValue;
		// Escapes are converted once here, so lookups return text that already contains real
		// newlines.
		string text = ConvertString(_args[ 2 ].StringValue);

		Text txt = new Text();
		txt.m_sub_id = sub_id;
		txt.m_text = text;

		// Groups records by id: the first record with a given id creates its TextInfo, and later
		// ones are added to that same inner table.
		TextInfo info = self.m_text_info_table.Search( (int)id );
		if( info != null )
		{
			info.m_text_table.Add( sub_id, txt );
		}
		else
		{
			info = new TextInfo();
			info.m_id_crc = id;
			info.m_text_table.Add( sub_id, txt );
			self.m_text_info_table.Add( (int)id, info );
		}

		return ScriptInterpreter.Result.Success;
	}
	/** テキスト情報一覧終了 */
	private static ScriptInterpreter.Result	TEXT_INFO_END( object _param, ScriptArg[] _args ){
		// Accepts the tag and changes nothing.
		return ScriptInterpreter.Result.Success;
	}
	/** 固有名詞情報一覧開始 */
	private static ScriptInterpreter.Result	NOUN_INFO_BEGIN( object _param, ScriptArg[] _args ){
		return ScriptInterpreter.Result.Success;
	}
	/** 固有名詞情報 */
	private static ScriptInterpreter.Result	NOUN_INFO( object _param, ScriptArg[] _args ){
		// Fourteen arguments are required: id and sub id, eight article and form strings, then
		// type1, type2, type3 and sort.
		if(_args.Length < 14){ return ScriptInterpreter.Result.Failure; }
		GDSText self = (GDSText)_param;
		// Running argument index; the reads below must follow the record's field order.
		int i = 0;
		uint id = _args[ i++ ].CRCValue;
		int sub_id = _args[ i++ ].IntValue;
		
		// Every string field goes through ConvertString, as text records do.
		string singular_article_definite = ConvertString(_args[ i++ ].StringValue);
		string singular_article_indefinite = ConvertString(_args[ i++ ].StringValue);
		string singular_article_prefix = ConvertString(_args[ i++ ].StringValue);
		string singular_article_form = ConvertString(_args[ i++ ].StringValue);
		string plural_article_definite = ConvertString(_args[ i++ ].StringValue);
		string plural_article_indefinite = ConvertString(_args[ i++ ].StringValue);
		string plural_article_prefix = ConvertString(_args[ i++ ].StringValue);
		string plural_article_form = ConvertString(_args[ i++ ].StringValue);

		int type1 = _args[ i++ ].IntValue;
		int type2 = _args[ i++ ].IntValue;
		int type3 = _args[ i++ ].IntValue;
		int sort = _args[ i++ ].IntValue;


		// Only m_singular_article_form is exposed through m_text; the other fields are reached
		// directly on the Noun.
		Noun info = new Noun();
		info.m_sub_id = sub_id;
		info.m_singular_article_definite = singular_article_definite;
		info.m_singular_article_indefinite = singular_article_indefinite;
		info.m_singular_article_prefix = singular_article_prefix;
		info.m_singular_article_form = singular_article_form;
		info.m_plural_article_definite = plural_article_definite;
		info.m_plural_article_indefinite = plural_article_indefinite;
		info.m_plural_article_prefix = plural_article_prefix;
		info.m_plural_article_form = plural_article_form;
		info.m_type1 = type1;
		info.m_type2 = type2;
		info.m_type3 = type3;
		info.m_sort = sort;

		// Uses the same grouping as TEXT_INFO: a new NounInfo is created only for the first record
		// of an id.
		NounInfo noun_info = self.m_noun_info_table.Search( (int)id );
		if( noun_info != null )
		{
			noun_info.m_noun_table.Add( sub_id, info );
		}
		else
		{
			noun_info = new NounInfo();
			noun_info.m_id_crc = id;
			noun_info.m_noun_table.Add( sub_id, info );
			self.m_noun_info_table.Add( (int)id, noun_info );
		}

		return ScriptInterpreter.Result.Success;
	}
	/** 固有名詞情報一覧終了 */
	private static ScriptInterpreter.Result	NOUN_INFO_END( object _param, ScriptArg[] _args ){
		// Accepts the tag and changes nothing.
		return ScriptInterpreter.Result.Success;
	}

	//------

	private static readonly ScriptInterpreter.Tag[] sm_tag_table = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag( TEXT_INFO_BEGIN ),
		new ScriptInterpreter.Tag( TEXT_INFO ),
		new ScriptInterpreter.Tag( TEXT_INFO_END ),
		new ScriptInterpreter.Tag( NOUN_INFO_BEGIN ),
		new ScriptInterpreter.Tag( NOUN_INFO ),
		new ScriptInterpreter.Tag( NOUN_INFO_END ),
	};
}
