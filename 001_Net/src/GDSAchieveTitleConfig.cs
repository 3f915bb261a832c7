/*
 * Loads achievement title definitions from a script asset and answers lookups on them. Build
 * clears the store and passes the bytes to ScriptInterpreter.Parse with s_tag. The list-begin
 * handler sizes m_main_data and inserts a fixed "no title" entry. Each data handler then adds one
 * AchieveTitleInfo keyed by its ID. A shown title is three IDs: GetData resolves them and GetText
 * joins their texts, while GetWordList and GetConjunctList split the store by the IsConjunct flag
 * and sort by SortID. AchieveTitleInfo turns its text ID into display text, either the base text
 * or its ruby reading.
 */
using System.Collections.Generic;

public class GDSAchieveTitleConfig : GDSBase
{
	/*	============================:
	 *  定数
	 * 	[NOTICE]配布資料を見やすくするために何かあれば入れて下さい
	 * 	[Polish]当該クラス用の定数を定義して下さい...etc
	 *	============================*/
	public const int NONE_ID = 100000; // 称号なしの固定ID
	public const string NONE_TEXT_ID = "name_100000"; // 該当のテキストID
	private const	int NONE_SORT_ID = 0; // 称号なしのソートID

	/// <summary>
	/// IDs are grouped by their quotient by this value, and a quotient of 2 marks a conjunct. For
	/// example, 205000 / 100000 = 2 is a conjunct, while 105000 gives 1 and is not.
	/// </summary>
	private const	int CATEGORY_LINE = 100000; // カテゴリを分ける数値
	/// <summary>
	/// Number of ID slots in one title; the uint[] lookups require exactly this many.
	/// </summary>
	public const	int TITLE_NUM = 3;
	/*	============================:
	 *  メンバ変数
	 * 	[NOTICE]ページごとに必要な変数を書いておいて下さい
	 * 	[Polish]当該クラス用の変数を必須変数の後に記述して下さい
	 *	============================*/
	private int m_now_index = 0; // 読み込み中の番号

	/// <summary>
	/// All title entries keyed by ID, including the synthesized none entry.
	/// </summary>
	private	GDSBase.Collection<AchieveTitleInfo> m_main_data	    = new GDSBase.Collection<AchieveTitleInfo>();

	// 称号無し時に代わりとして使用するIDリスト
	private readonly int[] FIRST_TITLE = {103020, NONE_ID, NONE_ID};
	/*	============================:
	 *	メソッド
	 * 	[NOTICE]読み取り,操作,書き込み etc...
	 * 	[Polish]当該クラス用のメソッドを何かあれば記述して下さい
	 *	============================*/
	/*  アクセサ... ======================:
	    ==================================*/
	// タグ情報
	static readonly ScriptInterpreter.Tag[]	s_tag =
	{
		new ScriptInterpreter.Tag(ACHIEVE_TITLE_DATA_LIST_BEG),  // 称号情報を読み取り開始
		new ScriptInterpreter.Tag(ACHIEVE_TITLE_DATA) // 称号情報読み込み
	};

	/* ====================:
	/*	@brief	  指定IDの称号データを返す
	/*	@param	  [IN]_title_id	称号ID
	/* ==================== */
	public AchieveTitleInfo GetData(int _title_id)
	{
		// ID 0 is read as the none entry, so a caller holding an unset ID is looked up as NONE_ID.
		if(_title_id == 0) { _title_id = NONE_ID; }
		return m_main_data.Search( _title_id );
	}

	/* ====================:
	/*	@brief	  指定IDの称号データを返す(3ワード称号ID）
	/*	@param	  [IN]_title_id	称号ID（3ワード称号ID）
	/* ==================== */
	public AchieveTitleInfo[] GetData(uint[] _title_id_list)
	{
		// Exactly TITLE_NUM IDs are required; any other length or null gives null, which GetText
		// then treats as empty text.
		if(_title_id_list == null || _title_id_list.Length != TITLE_NUM) { return null; }

		AchieveTitleInfo[] now_info_list = new AchieveTitleInfo[3];
		// note: 称号無しはこの段階では6桁の項目が存在しないため、初期称号を返すようにする
		if(_title_id_list[0] == 0 || _title_id_list[1] == 0 || _title_id_list[2] == 0)
		{
			// A single 0 discards the other IDs too: {5, 0, 7} looks up the FIRST_TITLE IDs, not 5
			// and 7.
			for(int ii = 0;ii < TITLE_NUM;++ii) { now_info_list[ii] = GetData( FIRST_TITLE[ii]); }
		}
		else
		{
			// Each uint ID is cast to int and resolved through the int overload.
			for(int ii = 0;ii < TITLE_NUM;++ii) { now_info_list[ii] = GetData( (int)_title_id_list[ii]); }
		}

		return now_info_list;
	}

	/* ====================:
	/*	@brief	 指定3ワード称号IDのテキストを返す
	/*	@param	 [IN]_title_id 称号ID
	/* ==================== */
	public string GetText(uint[] _title_id_list)
	{
		AchieveTitleInfo[] title_list = GetData(_title_id_list);
		string title_text = string.Empty;
		if(title_list == null) { return title_text; }
		for(int ii = 0;ii < TITLE_NUM;++ii)
		{
			// NONE_ID parts add nothing, so a title with empty slots joins only the parts that are
			// set. A null lookup result adds nothing.
			if(title_list[ii] == null) { continue; }
			// Parts are appended with no separator, so texts "A", none and "C" give "AC".
			title_text += title_list[ii].ID == NONE_ID ?  string.Empty :  title_list[ii].GetText();
		}
		return title_text;
	}



	/* ====================:
	/*	@brief	 称号データリストを配列形式で返す
	/* ==================== */
	public AchieveTitleInfo[] GetDataList()
	{
		// Includes the none entry when a begin row with a positive count was read.
		return m_main_data.Array;
	}

	/* ====================:
	/*	@brief	 修飾語データリストを配列形式で返す
	/*	@param	 [IN]_sorted ソートされた状態で返すか
	/* ==================== */
	public AchieveTitleInfo[] GetWordList(bool _sorted = true)
	{
		AchieveTitleInfo[] data_list	= m_main_data.Array;
		List<AchieveTitleInfo> result_list = new List<AchieveTitleInfo>();
		foreach(var data in data_list)
		{
			if(data == null) { continue; }
			// Only non-conjunct entries remain; the none entry has IsConjunct false, so it appears
			// here too.
			if(data.IsConjunct == true) { continue; }
			result_list.Add(data);
		}

		if(_sorted == true) { result_list.Sort( TitleComparer ); }

		return result_list.ToArray();
	}


	/* ====================:
	/*	@brief	 助詞データリストを配列形式で返す
	/*	@param	 [IN]_sorted ソートされた状態で返すか
	/* ==================== */
	public AchieveTitleInfo[] GetConjunctList(bool _sorted = true)
	{
		AchieveTitleInfo[] data_list	= m_main_data.Array;
		List<AchieveTitleInfo> result_list = new List<AchieveTitleInfo>();
		// Added before the loop, which only picks conjuncts and so never adds it a second time.
		result_list.Add(GetData(NONE_ID)); //　なしを常に先頭に追加
		foreach(var data in data_list)
		{
			if(data == null) { continue; }
			if(data.IsConjunct == false) { continue; }
			result_list.Add(data);
		}

		// The none entry has SortID 0, so after sorting it comes before entries with positive
		// SortIDs.
		if(_sorted == true) { result_list.Sort( TitleComparer ); }

		return result_list.ToArray();
	}

	/* ====================:
	/*	@brief	 称号データを比べるソート関数
	/*	@param	 [IN]_a	比較データその１
	/*	@param	 [IN]_b	比較データその２
	/* ==================== */
	private int TitleComparer(AchieveTitleInfo _a, AchieveTitleInfo _b)
	{
		int result = 0;
		int sort_a = _a.SortID;
		int sort_b = _b.SortID;

		// Orders ascending by SortID alone; no other field breaks ties.
		if(sort_a < sort_b) result = -1;
		if(sort_a == sort_b) result = 0;
		if(sort_a > sort_b) result = 1;
		return result;
	}

	/*  メソッド ============================:
		==================================*/
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first keeps entries from a previous Build out of the new data.
		Clear();
		
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
	}

	public override void Clear()
	{
		m_main_data.Clear();
		m_now_index = 0;
	}
	
	private static ScriptInterpreter.Result ACHIEVE_TITLE_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1) { return ScriptInterpreter.Result.Failure; }

		int count = _args[0].IntValue;
		if(count > 0)
		{
			var config = (GDSAchieveTitleConfig)_param;
			// The +1 counts the none entry added here on top of the count data rows. With a count
			// of 0 or less, nothing is set up and no none entry is added.
			config.m_main_data.Setup( count + 1 );
			// 称号なしだけは別項目
			AchieveTitleInfo none_info = new AchieveTitleInfo()
			{
				ID				 = NONE_ID,
				TextID			 = NONE_TEXT_ID,
				Color			 = Color.None,
				IsConjunct		 = false,
				IsSpecial		 = false,
				IsAlreadyExists = true,
				SortID			 = NONE_SORT_ID
			};

			config.m_main_data.Add(NONE_ID, none_info);
		}

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result ACHIEVE_TITLE_DATA(object _param, ScriptArg[] _args)
	{
		var config = (GDSAchieveTitleConfig)_param;
		int index = 0;
		AchieveTitleInfo info = new AchieveTitleInfo();

		// A row needs six values in the order ID, TextID, Color, IsSpecial, IsAlreadyExists,
		// SortID; a shorter row fails and adds nothing.
		if(6 <= _args.Length)
		{
			info.ID					= _args[ index++ ].IntValue;
			info.TextID 				= _args[ index++ ].StringValue;
			// The integer is cast straight to Color with no range check.
			info.Color					= (Color)_args[ index++ ].IntValue;
			info.IsSpecial				= _args[ index++ ].BoolValue;
			// IsConjunct is not read from the row; it comes from the ID's category, and ID 0 is
			// never a conjunct.
			info.IsConjunct 			= (info.ID == 0 ? false : ((info.ID / CATEGORY_LINE) == 2));
			info.IsAlreadyExists = _args[ index++ ].BoolValue;
			info.SortID 				= _args[ index++ ].IntValue;
		}
		else { return  ScriptInterpreter.Result.Failure; }

		// Entries are keyed by their ID, the same key GetData searches with.
		config.m_main_data.Add(info.ID, info);

		config.m_now_index++;

		return  ScriptInterpreter.Result.Success;
	}

	/* =========================================:
	 *  型
	 * 	[NOTICE]データの形式などはこちらに記
	 * 	[Polish]当該クラス用の型を何かあれば定義して下さい
	 * ======================================== */
	public enum Color
	{
		/// <summary>
		/// Values run in order from 0, so White is 1 and Purple is 8; rows store these integers.
		/// </summary>
		None = 0,
		White,
		Red,
		Orange,
		Yellow,
		Green,
		Blue,
		Azure,
		Purple,
	}


	public class AchieveTitleInfo
	{
		private int m_id;
		private string m_text_id = string.Empty;
		private Color m_color;
		private bool m_is_special;
		private bool m_is_conjunct;
		private bool m_is_already_exists;
		private int m_sort_id;

		public int ID
		{
			get { return m_id; }
			set { m_id = value; }
		}

		public string TextID
		{
			get { return m_text_id; }
			set { m_text_id = value; }
		}

		public Color Color
		{
			get { return m_color; }
			set { m_color = value; }
		}

		public bool IsSpecial
		{
			get { return m_is_special; }
			set { m_is_special = value; }
		}

		public bool IsConjunct
		{
			get { return m_is_conjunct; }
			set { m_is_conjunct = value; }
		}

		public bool IsAlreadyExists
		{
			get { return m_is_already_exists; }
			set { m_is_already_exists = value; }
		}

		public int SortID
		{
			get { return m_sort_id; }
			set { m_sort_id = value; }
		}

		public string GetText()
		{
			// The text is looked up by TextID on every call and is not cached.
			string title_text = GameDataCommon.TitleText.SearchNounString(m_text_id);
			// 説明文が設定されていなかった場合は空文字を返す（ウィンドウ破綻防止）
			if(!string.IsNullOrEmpty(title_text))
			{
				// Each bracketed part has the form [base/ruby], and this keeps the base. For
				// "[AB/cd]" the '/' is at index 3, so Substring(1, 2) gives "AB".
				return System.Text.RegularExpressions.Regex
				.Replace(title_text,	@"\[[^\]]*]",
						 (_match) => _match.Value.Substring(1, _match.Value.IndexOf('/') - 1) );
			}
			else { return string.Empty; }
		}

		public string GetTextRuby()
		{
			string title_text = GameDataCommon.TitleText.SearchNounString(m_text_id);
			if(!string.IsNullOrEmpty(title_text))
			{
				// 一つずつ変換
				System.Text.RegularExpressions.MatchEvaluator convKana2Hira = _match =>
				{
					var code = (int)_match.Value[0];
					// Characters from U+30A1 to U+30F4 move to the hiragana block by subtracting
					// 0x60, the fixed distance between the two Unicode blocks. Any other character
					// goes through m_conv_table.
					if(0x30A1 <= code && code <= 0x30F4) { return "" + (char)(code - 0x60); }
					else
					{
						foreach(var convTable in m_conv_table)
						{
							if(_match.Value[0] == convTable.Katakana) { return convTable.Hiragana; }
						}
					}
					// A katakana-class character found in neither the range nor the table is
					// dropped.
					return string.Empty;
				};

				// Kana conversion runs first and also changes text inside brackets, so both base
				// and ruby are in hiragana before extraction.
				string NameHiragana = System.Text.RegularExpressions.Regex.Replace(title_text,
						   @"\p{IsKatakana}",	// カタカナにマッチ
						   convKana2Hira );

				// ルビだけを残して[原文/ルビ]の形式の文字列を置き換える
				System.Text.RegularExpressions.MatchEvaluator removeRubyMark = _match =>
				{
					int rubyIndex = _match.Value.IndexOf('/') + 1;
					// Keeps the text between '/' and the closing bracket. "[AB/cd]" has length 7
					// and rubyIndex 4, so 2 characters are kept: "cd".
					return _match.Value.Substring(rubyIndex, _match.Value.Length - 1 - rubyIndex);
				};
				return System.Text.RegularExpressions.Regex.Replace(NameHiragana, @"\[[^\]]*]", removeRubyMark);
			}
			else { return string.Empty; }
		}

		public string GetTextRubyAndKatakana()
		{
			string title_text = GameDataCommon.TitleText.SearchNounString(m_text_id);
			// 説明文が設定されていなかった場合は空文字を返す（ウィンドウ破綻防止）
			if(!string.IsNullOrEmpty(title_text))
			{
				// ルビだけを残して[原文/ルビ]の形式の文字列を置き換える
				System.Text.RegularExpressions.MatchEvaluator removeRubyMark = _match =>
				{
					int rubyIndex = _match.Value.IndexOf('/') + 1;
					return _match.Value.Substring(rubyIndex, _match.Value.Length - 1 - rubyIndex);
				};
				// Same ruby extraction as GetTextRuby but without the kana step, so katakana stays
				// as written.
				return System.Text.RegularExpressions.Regex.Replace(title_text, @"\[[^\]]*]", removeRubyMark);
			}
			else { return string.Empty; }
		}

		private struct KatakanaToHiragana
		{
			public char Katakana;
			public string Hiragana;
		}

		/// <summary>
		/// Used by GetTextRuby for characters outside the offset range; each entry maps one
		/// character to a string.
		/// </summary>
		private KatakanaToHiragana[] m_conv_table =
		{
			new KatakanaToHiragana() { Katakana = 'ヵ', Hiragana = "ゕ"},
			new KatakanaToHiragana() { Katakana = 'ヶ', Hiragana = "ゖ"},
			new KatakanaToHiragana() { Katakana = 'ヷ', Hiragana = "わ゛"},
			new KatakanaToHiragana() { Katakana = 'ヸ', Hiragana = "ゐ゛"},
			new KatakanaToHiragana() { Katakana = 'ヹ', Hiragana = "ゑ゛"},
			new KatakanaToHiragana() { Katakana = '・', Hiragana = "・"},
			new KatakanaToHiragana() { Katakana = 'ー', Hiragana = "ー"},
			new KatakanaToHiragana() { Katakana = 'ヽ', Hiragana = "ゝ"},
			new KatakanaToHiragana() { Katakana = 'ヾ', Hiragana = "ゞ"},
			new KatakanaToHiragana() { Katakana = 'ヿ', Hiragana = "こと"},
		};
	}
}
