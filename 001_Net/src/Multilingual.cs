/*
 * Holds the language-and-region settings: enumerations, the fixed per-language table
 * s_LanguageInfo, the keyword strings, and the static functions that read them. The current
 * language code lives in one static field, set directly or from Unity's system language. Lookups
 * then go through GetLanguageInfo, which scans the table and falls back to its last row.
 * BuildFilePathML uses that lookup through GetFileCode to turn tagged paths such as "<LG>" into
 * per-language names, then applies up to five extra keyword pairs registered through
 * SetExtKeyword. All state is static and shared by every caller.
 */
using System;

using UnityEngine;

#region LANG_COUNTRYの列挙体
//================================================================================
///	Multilingual.LANG_COUNTRYと同等の列挙型です。
//--------------------------------------------------------------------------------
/// @ingroup ml
/// @brief	国際化対応拡張パックLANG_COUNTRY列挙型
//--------------------------------------------------------------------------------
public partial class Multilingual
{
	/// @brief	言語コード（ないときは-1になる）
	public enum LANG_COUNTRY : int
	{
		/// @brief	不明言語
		UNKNOWN = -1,
		/// @brief	日本語　　　日本
		JA_JP = 0,
		/// @brief	英語　　アメリカ
		EN_US = 1,
		/// @brief	英語　　　　イギリス
		EN_GB = 2,
		/// @brief	フランス語  フランス
		FR_FR = 3,
		/// @brief	スペイン語  スペイン
		ES_ES = 4,
		/// @brief	ドイツ語　　ドイツ
		DE_DE = 5,
		/// @brief	イタリア語  イタリア
		IT_IT = 6,
		/// @brief	オランダ語  オランダ
		NL_NL = 7,
		/// @brief	ポルトガル語ポルトガル
		PT_PT = 8,
		/// @brief	ロシア語　　ロシア
		RT_RU = 9,
		/// @brief	韓国語　　　韓国
		KO_KR = 10,
		/// @brief	中国語　　　中国
		ZH_CN = 11,
		/// @brief	簡体字中国語
		ZHX_CN = 12,
		/// @brief	フィンランド語
		FI_FL = 13,
		/// @brief	スウェーデン語
		SV_SE = 14,
		/// @brief	デンマーク語
		DA_DK = 15,
		/// @brief	ノルウェー語
		NO_NO = 16,
		/// @brief	ポーランド語
		PL_PL = 17

	}
}
#endregion

#region LANG_PURPOSEの列挙体
//================================================================================
///	Multilingual.LANG_PURPOSEと同等の列挙型です。
//--------------------------------------------------------------------------------
/// @ingroup ml
/// @brief	国際化対応拡張パックLANG_PURPOSE列挙型
//--------------------------------------------------------------------------------
public partial class Multilingual
{
	//! データの用途
	public enum LANG_PURPOSE
	{
		//! 標準名属
		STANDARD = 0,
		//! グループ拡張
		GROUP = 1,
		//! ボイス
		VOICE = 2,
		//! ボイス全部
		VOICE_ALL = 3,
		//! JAEN
		JAEN = 4,
		//-------omit
		NUM = 5
	}

}
#endregion

///	Multilingual.LANGと同等の列挙型です。
public partial class Multilingual
{
	/// @brief	言語コード（ないときは-1になる）
	public enum LANG : int
	{
		/// @brief	不明言語
		UNKNOWN = -1,
		/// @brief	LANGの日本語
		JA = 0,
		/// @brief	LANGの英語
		EN = 1,
		/// @brief	LANGのフランス語
		FR = 2,
		/// @brief	LANGのスペイン語
		ES = 3,
		/// @brief	LANGのドイツ語
		DE = 4,
		/// @brief	LANGのイタリア語
		IT = 5,
		/// @brief	LANGのオランダ語
		NL = 6,
		/// @brief	LANGのポルトガル語
		PT = 7,
		/// @brief	LANGのロシア語
		RT = 8,
		/// @brief	LANGの韓国語
		KO = 9,
		/// @brief	LANGの中国語
		ZH = 10,
		/// @brief	LANGの簡体字中国語
		ZHX = 11,
		/// @brief	フィンランド語
		FI = 12,
		/// @brief	スウェーデン語
		SV = 13,
		/// @brief	デンマーク語
		DA = 14,
		/// @brief	ノルウェー語
		NO = 15,
		/// @brief	ポーランド語
		PL = 16
	}

}

///	Multilingual.COUNTRYと同等の列挙型です。
public partial class Multilingual
{
	/// コード（ないときは-1になる）
	public enum COUNTRY : int
	{
		/// 不明地域
		UNKNOWN = -1,
		/// 日本
		JP = 0,
		/// アメリカ
		US = 1,
		/// イギリス
		GB = 2,
		/// フランス
		FR = 3,
		/// スペイン
		ES = 4,
		/// ドイツ
		DE = 5,
		/// イタリア
		IT = 6,
		/// オランダ
		NL = 7,
		/// ポルトガル
		PT = 8,
		/// ロシア
		RU = 9,
		/// 韓国
		KR = 10,
		/// 中国
		CN = 11,
		/// フィンランド
		FL = 12,
		/// スウェーデン
		SE = 13,
		/// デンマーク
		DK = 14,
		/// ノルウェー
		NO = 15,
		/// ポーランド
		PL = 16,

	}

}

#region COUNTRY_IDの列挙体
//================================================================================
///	Multilingual.COUNTRY_IDと同等の列挙型です。
//--------------------------------------------------------------------------------
/// @ingroup ml
/// @brief	国際化対応拡張パックCOUNTRY_ID列挙型
//--------------------------------------------------------------------------------
public partial class Multilingual
{
	//! 通貨国別ID
	public enum COUNTRY_ID {
		/// <summary>
		/// Values start at 0 and rise by exactly one per entry, so a COUNTRY_ID cast to int can
		/// index an array laid out in this order.
		/// </summary>
		jp_Japan = 0x0,
		us_UnitedStates = 0x1,
		ca_Canada = 0x2,
		tw_Taiwan = 0x3,
		hk_HongKong = 0x4,
		gb_UK = 0x5,
		ie_Ireland = 0x6,
		be_Belgium = 0x7,
		lu_Luxembourg = 0x8,
		nl_Netherland = 0x9,
		fr_France = 0xa,
		de_Germany = 0xb,
		at_Austria = 0xc,
		ch_Switzerland = 0xd,
		it_Italy = 0xe,
		pt_Portugal = 0xf,
		dk_Denmark = 0x10,
		fi_Finland = 0x11,
		no_Norway = 0x12,
		se_Sweden = 0x13,
		au_Australia = 0x14,
		nz_NewZealand = 0x15,
		es_Spain = 0x16,
		ru_Russia = 0x17,
		ae_UAE = 0x18,
		za_South_Africa = 0x19,
		sg_Singapore = 0x1a,
		kr_Korea = 0x1b,
		bg_Bulgaria = 0x1c,
		hr_Croatia = 0x1d,
		ro_Romania = 0x1e,
		si_Slovenia = 0x1f,
		cz_CzechRepublic = 0x20,
		hu_Hungary = 0x21,
		pl_Poland = 0x22,
		sk_Slovakia = 0x23,
		tr_Turkey = 0x24,
		sa_SaudiArabia = 0x25,
		bh_Bahrain = 0x26,
		kw_Kuwait = 0x27,
		lb_Lebanon = 0x28,
		om_Oman = 0x29,
		qa_Qatar = 0x2a,
		il_Israel = 0x2b,
		mt_Malta = 0x2c,
		is_Iceland = 0x2d,
		gr_Greece = 0x2e,
		cy_Cyprus = 0x2f,
		in_India = 0x30,
		mx_Mexico = 0x31,
		cl_Chile = 0x32,
		pe_Peru = 0x33,
		ar_Argentina = 0x34,
		co_Colombia = 0x35,
		br_Brazil = 0x36,
		my_Malaysia = 0x37,

		/// <summary>
		/// Sits one past the last valid id (0x37 = 55), so its value 0x38 = 56 is also the count of
		/// valid ids; a range test of value &lt; InvalidCountryId accepts exactly the entries
		/// above.
		/// </summary>
		InvalidCountryId = 0x38
	}

}
#endregion

#region CURRENCY_CODEの列挙体
//================================================================================
///	Multilingual.CURRENCY_CODEと同等の列挙型です。
//--------------------------------------------------------------------------------
/// @ingroup ml
/// @brief	国際化対応拡張パックCURRENCY_CODE列挙型
//--------------------------------------------------------------------------------
public partial class Multilingual
{
	//!通貨コード
	/*! ISO4217
	 *
	 */
	public enum CURRENCY_CODE {
		/// <summary>
		/// The first twelve names share their values with the CURR_ entries below, so each value
		/// has two names; Enum.ToString on such a value may return either name, and code should
		/// compare numbers rather than names.
		/// </summary>
		None = 0,
		JapaneseYen = 1,
		USDollar = 2,
		CanadianDollar = 3,
		Euro = 4,
		BritishPound = 5,
		SwissFranc = 6,
		DanishKrone = 7,
		NorwegianKrone = 8,
		SwedishKrona = 9,
		CzechKoruna = 10,
		PolishZloty = 11,
		/// <summary>
		/// CURR_UNKNOWN equals None (0), CURR_JPY equals JapaneseYen (1), and so on pairwise up to
		/// CURR_PLN equalling PolishZloty (11).
		/// </summary>
		CURR_UNKNOWN = 0x0,
		CURR_JPY = 0x1,
		CURR_USD = 0x2,
		CURR_CAD = 0x3,
		CURR_EUR = 0x4,
		CURR_GBP = 0x5,
		CURR_FRF = 0x6,
		CURR_DKK = 0x7,
		CURR_NOK = 0x8,
		CURR_SEK = 0x9,
		CURR_CZK = 0xa,
		CURR_PLN = 0xb,
	}

}
#endregion

#region DATE_FORMAT_TYPEの列挙体
//================================================================================
///	Multilingual.DATE_FORMAT_TYPEと同等の列挙型です。
//--------------------------------------------------------------------------------
/// @ingroup ml
/// @brief	国際化対応拡張パックDATE_FORMAT_TYPE列挙型
//--------------------------------------------------------------------------------
public partial class Multilingual
{
	//! 日付フォーマットタイプ
	public enum DATE_FORMAT_TYPE : int {
		/// <summary>
		/// Each value 0–15 is the position of the matching pattern in every
		/// LANGUAGE_INFO.date_format array, whose entries are listed in this order in the table;
		/// for example YYYY_MM_DD = 8 selects "{YYYY:04}/{MM:02}/{DD:02}" in the JA_JP row.
		/// </summary>
		YYYY_MMMM_DD_AAAA = 0,	//!<YYYYMMMMDDAAAA
		YYYY_MMMM_D_AAAA = 1,		//!<YYYYMMMMDAAAA
		YYYY_MMM_DD_AAA = 2,		//!<YYYYMMMDDAAA
		YYYY_MMM_D_AAA = 3,		//!<YYYYMMMDAAA
		YYYY_MMMM_DD = 4,			//!<YYYYMMMMDD
		YYYY_MMMM_D = 5,			//!<YYYYMMMMD
		YYYY_MMM_DD = 6,			//!<YYYYMMMDD
		YYYY_MMM_D = 7,			//!<YYYYMMMD
		YYYY_MM_DD = 8,			//!<YYYYMMDD
		YYYY_M_D = 9,				//!<YYYYMD
		YY_MM_DD = 10,			//!<YYMMDD
		YY_M_D = 11,				//!<YYMD
		YYYY_MM_DD_G = 12,		//!<YYYYMMDD
		YYYY_M_D_G = 13,			//!<YYYYMD
		YY_MM_DD_G = 14,			//!<YYMMDD
		YY_M_D_G = 15,				//!<YYMD
		/// <summary>
		/// Equals the length of each date_format array (16), so it is a count and not a usable
		/// index.
		/// </summary>
		NUM = 16,
		/// <summary>
		/// Alias of YYYY_MM_DD (8), the default pattern; because two names share 8, ToString on
		/// that value may yield either.
		/// </summary>
		STD = 8,						//!<YYYYMMDD
		/// <summary>
		/// -1 means no format; used as an array index it would throw, so callers must test for it
		/// first.
		/// </summary>
		NONE = -1					//!<データなし
	}

}
#endregion

#region DECIMAL_CHARA_IDの列挙体
//================================================================================
///	Multilingual.DECIMAL_CHARA_IDと同等の列挙型です。
//--------------------------------------------------------------------------------
/// @ingroup ml
/// @brief	国際化対応拡張パックDECIMAL_CHARA_ID列挙型
//--------------------------------------------------------------------------------
public partial class Multilingual
{
	//! 小数点文字
	public enum DECIMAL_CHARA_ID : byte {
		/// <summary>
		/// Stored as a byte so the decimal_id field of MONEY_GRAMMAR_INFO takes one byte.
		/// </summary>
		PERIOD = 0,
		COMMMA = 1,
		CENTERED_DOT = 2,
		TERMINATOR = 3
	}

}
#endregion

#region ENTER_BUTTON_IDの列挙体
//================================================================================
///	Multilingual.ENTER_BUTTON_IDと同等の列挙型です。
//--------------------------------------------------------------------------------
/// @ingroup ml
/// @brief	国際化対応拡張パックENTER_BUTTON_ID列挙型
//--------------------------------------------------------------------------------
public partial class Multilingual
{
	//決定ボタン
	public enum ENTER_BUTTON_ID : int {
		/// <summary>
		/// Numbered 0 and 1; GetEnterButtonCode takes a uint for this choice but returns the same
		/// text for either value.
		/// </summary>
		IS_CIRCLE = 0,
		IS_CROSS = 1
	}

}
#endregion

#region TIME_FORMAT_TYPEの列挙体
//================================================================================
///	Multilingual.TIME_FORMAT_TYPEと同等の列挙型です。
//--------------------------------------------------------------------------------
/// @ingroup ml
/// @brief	国際化対応拡張パックTIME_FORMAT_TYPE列挙型
//--------------------------------------------------------------------------------
public partial class Multilingual
{
	//! 時間フォーマットタイプ
	public enum TIME_FORMAT_TYPE : int {
		/// <summary>
		/// Values 0–15 index each LANGUAGE_INFO.time_format array in this order; the first eight
		/// use the 24-hour tags, the last eight the 12-hour tags with an AM/PM tag.
		/// </summary>
		HH24_MM_SS_L = 0,	//!<HH24:MM:SS（単位付き）
		H24_M_S_L = 1,		//!<H24:M:S（単位付き）
		HH24_MM_L = 2,		//!<HH24:MM（単位付き）
		H24_M_L = 3,		//!<H24:M（単位付き）
		HH24_MM_SS = 4,	//!<HH24:MM:SS
		H24_MM_SS = 5,		//!<H24:MM:SS
		HH24_MM = 6,		//!<HH24:MM
		H24_MM = 7,			//!<H24:MM
		HH_MM_SS_L = 8,		//!<HH:MM:SS（単位付き）
		H_M_S_L = 9,		//!<H:M:S（単位付き）
		HH_MM_L = 10,		//!<HH:MM（単位付き）
		H_M_L = 11,		//!<H:M（単位付き）
		HH_MM_SS = 12,		//!<HH:MM:SS
		H_M_S = 13,			//!<H:M:S
		HH_MM = 14,			//!<HH:MM
		H_MM = 15,			//!<H:MM
		/// <summary>
		/// Equals the length of every time_format array (16).
		/// </summary>
		NUM = 16,
		/// <summary>
		/// Alias of H_MM (15), the last entry; in the JA_JP row it selects "{HH}:{MI:02} {AMPM}".
		/// </summary>
		STD = 15,							//!<H:MM
		/// <summary>
		/// -1 means no format and must be tested before indexing time_format.
		/// </summary>
		NONE = -1							//!<データなし
	}

}
#endregion

///	Multilingual.LANGUAGE_INFOと同等の構造体です。
public partial class Multilingual
{
	/// @brief	言語情報を格納するための構造体定義
	///	Multilingualクラスの中にs_LanguageInfoとして格納しています。
	public struct LANGUAGE_INFO
	{
		/// @brief	言語型による区分
		public LANG l_code;
		/// @brief	国型による区分
		public COUNTRY c_code;
		/// @brief	言語・国型による区分
		public LANG_COUNTRY lc_code;
		/// @brief	言語名文字列
		public string lang;
		/// @brief	国名文字列
		public string country;
		/// @brief	言語・国名文字列
		public string lang_country;
		/// @brief	ファイル拡張名（文字列）
		public string[] file_code;
		/// @brief	データ切り替えを行うためのパラメータ
		public int data_index;
		/// @brief	小数点文字
		public string decimal_point;
		/// @brief	3桁区切り文字
		public string thousand_point;
		/// @brief	曜日文字列（長）
		public string[] week_l;
		/// @brief	曜日文字列（短）
		public string[] week_s;
		/// @brief	月文字列（長）
		public string[] month_l;
		/// @brief	月文字列（短）
		public string[] month_s;
		/// @brief	午前/午後文字列（長）
		public string[] ampm_l;
		/// @brief	午前/午後文字列（短）
		public string[] ampm_s;
		/// @brief	日付書式
		public string[] date_format;
		/// @brief	時刻書式
		public string[] time_format;
		/// @brief	身長単位
		public float	height_unit;
		/// @brief	体重単位
		public float	weight_unit;
		/// @brief	ヨーロッパ地域
		public bool		is_europe_lang;
		
		 //! LANGUAGE_INFOのコンストラクタ
		public LANGUAGE_INFO(
			LANG	_l_code,
			COUNTRY	_c_code,
			LANG_COUNTRY _lc_code,
			string	_lang,
			string	_country,
			string	_lang_country,
			string[] _file_code,
			int		_data_index,
			string	_decimal_point,
			string	_thousand_point,
			string[]	_week_l,
			string[]	_week_s,
			string[]	_month_l,
			string[]	_month_s,
			string[]	_ampm_l,
			string[]	_ampm_s,
			string[] _date_format,
			string[] _time_format,
			float	_height_unit,
			float	_weight_unit,
			bool	_is_europe_lang
			)
		{
			// A struct constructor here must assign every field, so a new field added to
			// LANGUAGE_INFO needs a line in this block as well. The arrays are stored by
			// reference, so a table row and every copy of it share the same arrays.
			l_code		 = _l_code		;
			c_code		 = _c_code		;
			lc_code		 = _lc_code		;
			lang		 = _lang		;
			country		 = _country		;
			lang_country = _lang_country;
			file_code	 = _file_code	;
			data_index	 = _data_index	;
			decimal_point = _decimal_point;
			thousand_point = _thousand_point;
			week_l = _week_l;
			week_s = _week_s;
			month_l = _month_l;
			month_s = _month_s;
			ampm_l = _ampm_l;
			ampm_s = _ampm_s;
			date_format = _date_format;
			time_format = _time_format;
			height_unit = _height_unit;
			weight_unit = _weight_unit;
			is_europe_lang = _is_europe_lang;
		}


	};

}

///	Multilingual.MONEY_GRAMMAR_INFOと同等の構造体です。
public partial class Multilingual
{

	/// 金額文法情報
	public struct MONEY_GRAMMAR_INFO {

		/// 小数点
		private DECIMAL_CHARA_ID decimal_id;
		/// 前置詞か
		private bool is_preposition;
		
	}

}

///	Multilingual.static readonly string ML_KEYWORD_STD_STRと同等の定数です。
public partial class Multilingual
{

	/// <summary>
	/// Tag bodies: "LG" for the standard or group file code, "LGV" for the voice code, "JAEN" for
	/// the JAEN code; the brackets are added below.
	/// </summary>
	public static readonly string ML_KEYWORD_STD_STR = "LG";
	public static readonly string ML_KEYWORD_VOICE_STR = "LGV";
	public static readonly string ML_KEYWORD_JAEN_STR = "JAEN";

	/// <summary>
	/// "&lt;" also serves as the trigger test in BuildFilePathML: a path without this character is
	/// returned unchanged, extra keywords included.
	/// </summary>
	public static readonly string ML_KEYWORD_BRACKET_BEGIN = "<";
	public static readonly string ML_KEYWORD_BRACKET_END = ">";

	/// <summary>
	/// Built from the fields above, giving "&lt;LG&gt;", "&lt;LGV&gt;" and "&lt;JAEN&gt;". Static
	/// initializers in this file run in text order, so the bracket fields must stay above these
	/// lines or the concatenation sees null parts. "&lt;LG&gt;" is not a substring of
	/// "&lt;LGV&gt;", because "&gt;" follows "LG", so the two replacements cannot collide.
	/// </summary>
	public static readonly string ML_KEYWORD_STD	= ML_KEYWORD_BRACKET_BEGIN + ML_KEYWORD_STD_STR		+ ML_KEYWORD_BRACKET_END;	// STD
	public static readonly string ML_KEYWORD_VOICE	= ML_KEYWORD_BRACKET_BEGIN + ML_KEYWORD_VOICE_STR	+ ML_KEYWORD_BRACKET_END;	// ボイス
	public static readonly string ML_KEYWORD_JAEN	= ML_KEYWORD_BRACKET_BEGIN + ML_KEYWORD_JAEN_STR	+ ML_KEYWORD_BRACKET_END;	// JAEN

	/// エンターキーのことです、文字がついてきます。
	public static readonly string ENTERB_KEYWORD_STD_STR = "EB";
	/// <summary>
	/// Same bracket characters as the ML_ keywords, so an "&lt;EB&gt;" tag alone is enough to pass
	/// the "&lt;" test in BuildFilePathML.
	/// </summary>
	public static readonly string ENTERB_KEYWORD_BRACKET_BEGIN = "<";
	public static readonly string ENTERB_KEYWORD_BRACKET_END = ">";

	/// <summary>
	/// Yields "&lt;EB&gt;", which BuildFilePathML replaces with the result of GetEnterButtonCode.
	/// </summary>
	public static readonly string ENTERB_KEYWORD_STD = ENTERB_KEYWORD_BRACKET_BEGIN + ENTERB_KEYWORD_STD_STR + ENTERB_KEYWORD_BRACKET_END;

}

///	Multilingual.s_defaultLanguageCountryCodeと同等の定数です。
public partial class Multilingual
{

	/// <summary>
	/// Used only as the fallback in SetCurrentLanguageCountryCodeBySystemParam when the system
	/// language is not matched.
	/// </summary>
	static Multilingual.LANG_COUNTRY s_defaultLanguageCountryCode		= LANG_COUNTRY.JA_JP;	///< デフォルトの言語と地域
	/// <summary>
	/// The one shared "current language" state. Every lookup given LANG_COUNTRY.UNKNOWN, and
	/// GetCurrentLanguageInfo, read it at call time, so changing it takes effect on the next call.
	/// </summary>
	static Multilingual.LANG_COUNTRY s_currentLanguageCountryCode		= LANG_COUNTRY.JA_JP;	///< 現在の言語と地域

	/// <summary>
	/// These copies are what BuildFilePathML actually searches for; they take the ML_ values at
	/// static initialization, because initializers further up in this file run first.
	/// </summary>
	static string STANDARD_KEYWORD	= ML_KEYWORD_STD;	//!< STD
	static string VOICE_KEYWORD		= ML_KEYWORD_VOICE;	//!< ボイス
	static string JAEN_KEYWORD		= ML_KEYWORD_JAEN;	//!< JAEN
	static string ENTERB_KEYWORD	= ENTERB_KEYWORD_STD;	//!< ENTER

	/// <summary>
	/// Sizes both keyword arrays and bounds the index check in SetExtKeyword; BuildFilePathML has
	/// five fixed replacement lines, so changing this count requires editing those lines too.
	/// </summary>
	const int EXT_KEYWORD_NUM = 5;								//!< 拡張キーワード数
	/// <summary>
	/// Slot i here pairs with slot i of EXT_KEYWORD_VALUE; SetExtKeyword rewrites both together. A
	/// slot that is null or empty is skipped by BuildFilePathML.
	/// </summary>
	static string[] EXT_KEYWORD	= new string[EXT_KEYWORD_NUM] {		//!< 拡張キーワード
		"***"	,
		"***"	,
		"***"	,
		"***"	,
		"***"
	};
	/// <summary>
	/// The text that replaces the keyword in the same slot; an empty value makes the keyword be
	/// removed from the path.
	/// </summary>
	static string[] EXT_KEYWORD_VALUE	= new string[EXT_KEYWORD_NUM] {	//!< 拡張キーワードの値
		"***"	,
		"***"	,
		"***"	,
		"***"	,
		"***"
	};

	/// @brief	単位情報。
	///  身長（cm表示）および体重（kg表示）を、その他単位で表示したい場合に乗算する数値を定義。
	static readonly float MULTILINGUAL_UNIT_ONE_CM			= 1.0f;
	static readonly float MULTILINGUAL_UNIT_ONE_KG			= 1.0f;
	/// <summary>
	/// Multiplier applied to a height held in cm; for example 170 cm × 0.3937 = 66.93. These
	/// readonly values must be declared above s_LanguageInfo in this file; if they came after it,
	/// the rows would copy 0f.
	/// </summary>
	static readonly float MULTILINGUAL_UNIT_ONE_FEET		= 0.3937f;
	/// <summary>
	/// 0.45359236 kg per pound, inverted to about 2.2046 pounds per kg; for example 60 kg × 2.2046
	/// ≈ 132.28. Only the EN_US and UNKNOWN rows use the FEET and POUND pair.
	/// </summary>
	static readonly float MULTILINGUAL_UNIT_ONE_POUND		= 1.0f / 0.45359236f;
}

#region 情報データ、その他
//================================================================================
///	定数とインスタンスの実体をここに記述してください
//================================================================================
public partial class Multilingual
{

	//! 言語テーブル
	static readonly Multilingual.LANGUAGE_INFO[] s_LanguageInfo = new Multilingual.LANGUAGE_INFO[]{
		new LANGUAGE_INFO(	// 日本語
			LANG.JA,															// l_code（JA）
			COUNTRY.JP,															// c_code（JP）
			LANG_COUNTRY.JA_JP,													// lc_code（JA_JP）
			"JA",																// lang（"JA"）
			"JP",																// country（"JP"）
			"JA_JP",															// lang_country（"JA_JP"）
			new string[]{"ja", "ja", "ja", "ja", "ja"},							// file_code（"ja", "ja", "ja", "ja", "ja"）
			0,																	// data_index
			//　以下フォーマット情報
			".",								// decimal_point
			",",								// thousand_point
			new string[]{ "日曜日", "月曜日", "火曜日", "水曜日", "木曜日", "金曜日", "土曜日" },	// week_l
			new string[]{ "日", "月", "火", "水", "木", "金", "土" },								// week_s
			new string[]{ "01月", "02月", "03月", "04月", "05月", "06月", "07月", "08月", "09月", "10月", "11月", "12月" },	// month_l
			new string[]{ "1月", "2月", "3月", "4月", "5月", "6月", "7月", "8月", "9月", "10月", "11月", "12月" },	// month_s
			new string[]{ "午前", "午後" },																// ampm_l
			new string[]{ "AM", "PM" },							// ampm_s
      new string[] {						// date_format
        "{YYYY:04}年{MM:02}月{DD:02}日({AAAA})",
        "{YYYY:04}年{MM}月{DD}日({AAAA})",
        "{YYYY:04}年{MM:02}月{DD:02}日({AAA})",
        "{YYYY:04}年{MM}月{DD}日({AAA})",
        "{YYYY:04}年{MM:02}月{DD:02}日",
        "{YYYY:04}年{MM}月{DD}日",
        "{YYYY:04}年{MM:02}月{DD:02}日",
        "{YYYY:04}年{MM}月{DD}日",
        "{YYYY:04}/{MM:02}/{DD:02}",
        "{YYYY:04}/{MM}/{DD}",
        "{YY:02}/{MM:02}/{DD:02}",
        "{YY:02}/{MM}/{DD}",
        "{YYYY:04}-{MM:02}-{DD:02}",
        "{YYYY:04}-{MM}-{DD}",
        "{YY:02}-{MM:02}-{DD:02}",
        "{YY:02}-{MM}-{DD}"
      },
			new string[] {						// time_format
				"{HH24:02}時{MI:02}分{SS:02}秒",	// HH24_MM_SS_L
				"{HH24}時{MI}分{SS}秒",				// H24_M_S_L
				"{HH24:02}時{MI:02}分",				// HH24_MM_L
				"{HH24}時{MI}分",					// H24_M_L
				"{HH24:02}:{MI:02}:{SS:02}",		// HH24_MM_SS
				"{HH24}:{MI:02}:{SS:02}",			// H24_MM_SS
				"{HH24:02}:{MI:02}",				// HH24_MM
				"{HH24}:{MI:02}",					// H24_MM
				"{AMPML} {HH:02}時{MI:02}分{SS:02}秒",	// HH_MM_SS_L
				"{AMPML} {HH}時{MI}分{SS}秒",		// H_M_S_L
				"{AMPML} {HH:02}時{MI:02}分",		// HH_MM_L
				"{AMPML} {HH}時{MI}分",				// H_M_L
				"{HH:02}:{MI:02}:{SS:02} {AMPM}",	// HH_MM_SS
				"{HH}:{MI:02}:{SS:02} {AMPM}",		// H_M_S
				"{HH:02}:{MI:02} {AMPM}",			// HH_MM
				"{HH}:{MI:02} {AMPM}"				// H_MM
			},
			MULTILINGUAL_UNIT_ONE_CM,	MULTILINGUAL_UNIT_ONE_KG,
			false
			),	//　日本語
		new LANGUAGE_INFO(	// 英語
			LANG.EN,															// l_code
			COUNTRY.US,															// c_code
			LANG_COUNTRY.EN_US,													// lc_code
			"EN",																// lang
			"US",																// country
			"EN_US",															// lang_country
			new string[]{"en", "en", "en", "en", "en"},							// file_code
			1,																	// data_index
			//　以下フォーマット情報
			".",								// decimal_point
			",",								// thousand_point
			new string[]{ "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" },	// week_l
			new string[]{ "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" },								// week_s
			new string[]{ "January", "Febrary", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" },		// month_l
			new string[]{ "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" },												// month_s
			new string[]{ "A.M.", "P.M." },																					// ampm_l
			new string[]{ "AM", "PM" },							// ampm_s
			new string[] {						// date_format
				"{AAAA}, {DD:02} {MMMM}, {YYYY:04}",	// YYYY_MMMM_DD_AAAA
				"{AAAA}, {DD} {MMMM}, {YYYY:04}",		// YYYY_MMMM_D_AAAA
				"{AAA}, {DD:02} {MMM}, {YYYY:04}",		// YYYY_MMM_DD_AAA
				"{AAA}, {DD} {MMM}, {YYYY:04}",			// YYYY_MMM_D_AAA
				"{DD:02} {MMMM}, {YYYY:04}",			// YYYY_MMMM_DD
				"{DD} {MMMM}, {YYYY:04}",				// YYYY_MMMM_D
				"{DD:02} {MMM}, {YYYY:04}",				// YYYY_MMM_DD
				"{DD} {MMM}, {YYYY:04}",				// YYYY_MMM_D
				"{DD:02} {MM:02}, {YYYY:04}",			// YYYY_MM_DD
				"{DD} {MM}, {YYYY:04}",					// YYYY_M_D
				"{DD:02} {MM:02}, {YY:02}",				// YY_MM_DD
				"{DD} {MM}, {YY:02}",					// YY_M_D
                "{YYYY:04}-{MM:02}-{DD:02}",						// YYYY_MM_DD_G
                "{YYYY:04}-{MM}-{DD}",								// YYYY_M_D_G
                "{YY:02}-{MM:02}-{DD:02}",							// YY_MM_DD_G
                "{YY:02}-{MM}-{DD}"									// YY_M_D_G
			},
			new string[] {						// time_format
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS_L
				"{HH24}:{MI:02}:{SS:02}",				// H24_M_S_L
				"{HH24:02}:{MI:02}",					// HH24_MM_L
				"{HH24}:{MI:02}",						// H24_M_L
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS
				"{HH24}:{MI:02}:{SS:02}",				// H24_MM_SS
				"{HH24:02}:{MI:02}",					// HH24_MM
				"{HH24}:{MI:02}",						// H24_MM
				"{HH:02}:{MI:02}:{SS:02} {AMPML}",	// HH_MM_SS_L
				"{HH}:{MI:02}:{SS:02} {AMPML}",		// H_M_S_L
				"{HH:02}:{MI:02} {AMPML}",			// HH_MM_L
				"{HH}:{MI:02} {AMPML}",				// H_M_L
				"{HH:02}:{MI:02}:{SS:02} {AMPM}",	// HH_MM_SS
				"{HH}:{MI:02}:{SS:02} {AMPM}",		// H_M_S
				"{HH:02}:{MI:02} {AMPM}",			// HH_MM
				"{HH}:{MI:02} {AMPM}"				// H_MM
			},
			MULTILINGUAL_UNIT_ONE_FEET,		MULTILINGUAL_UNIT_ONE_POUND,
			false
			),	//　英語（アメリカ）
		new LANGUAGE_INFO(	// 英語（イギリス）
			LANG.EN,															// l_code
			COUNTRY.GB,															// c_code
			LANG_COUNTRY.EN_GB,													// lc_code
			"EN",																// lang
			"GB",																// country
			"EN_GB",															// lang_country
			new string[]{"engb", "en", "en", "en", "en"},							// file_code
			2,																	// data_index
			//　以下フォーマット情報
			".",								// decimal_point
			",",								// thousand_point
			new string[]{ "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" },	// week_l
			new string[]{ "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" },								// week_s
			new string[]{ "January", "Febrary", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" },		// month_l
			new string[]{ "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" },												// month_s
			new string[]{ "A.M.", "P.M." },		// ampm_l
			new string[]{ "AM", "PM" },							// ampm_s
			new string[] {						// date_format
				"{AAAA}, {DD:02} {MMMM}, {YYYY:04}",	// YYYY_MMMM_DD_AAAA
				"{AAAA}, {DD} {MMMM}, {YYYY:04}",		// YYYY_MMMM_D_AAAA
				"{AAA}, {DD:02} {MMM}, {YYYY:04}",		// YYYY_MMM_DD_AAA
				"{AAA}, {DD} {MMM}, {YYYY:04}",			// YYYY_MMM_D_AAA
				"{DD:02} {MMMM}, {YYYY:04}",			// YYYY_MMMM_DD
				"{DD} {MMMM}, {YYYY:04}",				// YYYY_MMMM_D
				"{DD:02} {MMM}, {YYYY:04}",				// YYYY_MMM_DD
				"{DD} {MMM}, {YYYY:04}",				// YYYY_MMM_D
				"{DD:02} {MM:02}, {YYYY:04}",			// YYYY_MM_DD
				"{DD} {MM}, {YYYY:04}",					// YYYY_M_D
				"{DD:02} {MM:02}, {YY:02}",				// YY_MM_DD
				"{DD} {MM}, {YY:02}",					// YY_M_D
                "{YYYY:04}-{MM:02}-{DD:02}",						// YYYY_MM_DD_G
                "{YYYY:04}-{MM}-{DD}",								// YYYY_M_D_G
                "{YY:02}-{MM:02}-{DD:02}",							// YY_MM_DD_G
                "{YY:02}-{MM}-{DD}"									// YY_M_D_G
			},
			new string[] {						// time_format
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS_L
				"{HH24}:{MI:02}:{SS:02}",				// H24_M_S_L
				"{HH24:02}:{MI:02}",					// HH24_MM_L
				"{HH24}:{MI:02}",						// H24_M_L
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS
				"{HH24}:{MI:02}:{SS:02}",				// H24_MM_SS
				"{HH24:02}:{MI:02}",					// HH24_MM
				"{HH24}:{MI:02}",						// H24_MM
				"{HH:02}:{MI:02}:{SS:02} {AMPML}",	// HH_MM_SS_L
				"{HH}:{MI:02}:{SS:02} {AMPML}",		// H_M_S_L
				"{HH:02}:{MI:02} {AMPML}",			// HH_MM_L
				"{HH}:{MI:02} {AMPML}",				// H_M_L
				"{HH:02}:{MI:02}:{SS:02} {AMPM}",	// HH_MM_SS
				"{HH}:{MI:02}:{SS:02} {AMPM}",		// H_M_S
				"{HH:02}:{MI:02} {AMPM}",			// HH_MM
				"{HH}:{MI:02} {AMPM}"				// H_MM
			},
			MULTILINGUAL_UNIT_ONE_CM,	MULTILINGUAL_UNIT_ONE_KG,
			false
			),	//　英語（イギリス）
		new LANGUAGE_INFO(	// イタリア語
			LANG.IT,															// l_code
			COUNTRY.IT,															// c_code
			LANG_COUNTRY.IT_IT,													// lc_code
			"IT",																// lang
			"IT",																// country
			"IT_IT",															// lang_country
			new string[]{"it", "it", "en", "it", "en"},							// file_code
			3,																	// data_index
			//　以下フォーマット情報
			".",								// decimal_point
			",",								// thousand_point
			new string[]{ "Domenica", "Lunedì", "Martedì", "Mercoledì", "Giovedì", "Venerdì", "Sabato" },	// week_l
			new string[]{ "Dom", "Lun", "Mar", "Mer", "Gio", "Ven", "Sab" },								// week_s
			new string[]{ "Gennaio", "Febbraio", "Marzo", "Aprile", "Maggio", "Giugno", "Luglio", "Agosto", "Settembre", "Ottobre", "Novembre", "Dicembre" },	// month_l
			new string[]{ "Gen", "Feb", "Mar", "Apr", "Mag", "Giu", "Lug", "Ago", "Set", "Ott", "Nov", "Dic" },											// month_s
			new string[]{ "A.M.", "P.M." },		// ampm_l
			new string[]{ "AM", "PM" },							// ampm_s
			new string[] {						// date_format
				"{AAAA} {DD:02}/{MMMM}/{YYYY:04}",		// YYYY_MMMM_DD_AAAA
				"{AAAA} {DD}/{MMMM}/{YYYY:04}",			// YYYY_MMMM_D_AAAA
				"{AAA}. {DD:02}/{MMM}/{YYYY:04}",		// YYYY_MMM_DD_AAA
				"{AAA}. {DD}/{MMM}/{YYYY:04}",			// YYYY_MMM_D_AAA
				"{DD:02}/{MMMM}/{YYYY:04}",				// YYYY_MMMM_DD
				"{DD}/{MMMM}/{YYYY:04}",				// YYYY_MMMM_D
				"{DD:02}/{MMM}/{YYYY:04}",				// YYYY_MMM_DD
				"{DD}/{MMM}/{YYYY:04}",					// YYYY_MMM_D
				"{DD:02}/{MM:02}/{YYYY:04}",			// YYYY_MM_DD
				"{DD}/{MM}/{YYYY:04}",					// YYYY_M_D
				"{DD:02}/{MM:02}/{YY:02}",				// YY_MM_DD
				"{DD}/{MM}/{YY:02}",					// YY_M_D
                "{DD:02}-{MM:02}-{YYYY:04}",						// YYYY_MM_DD_G
                "{DD}-{MM}-{YYYY:04}",								// YYYY_M_D_G
                "{DD:02}-{MM:02}-{YY:02}",							// YY_MM_DD_G
                "{DD}-{MM}-{YY:02}"									// YY_M_D_G
			},
			new string[] {						// time_format
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS_L
				"{HH24}:{MI:02}:{SS:02}",				// H24_M_S_L
				"{HH24:02}:{MI:02}",					// HH24_MM_L
				"{HH24}:{MI:02}",						// H24_M_L
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS
				"{HH24}:{MI:02}:{SS:02}",				// H24_MM_SS
				"{HH24:02}:{MI:02}",					// HH24_MM
				"{HH24}:{MI:02}",						// H24_MM
				"{HH:02}:{MI:02}:{SS:02} {AMPML}",	// HH_MM_SS_L
				"{HH}:{MI:02}:{SS:02} {AMPML}",		// H_M_S_L
				"{HH:02}:{MI:02} {AMPML}",			// HH_MM_L
				"{HH}:{MI:02} {AMPML}",				// H_M_L
				"{HH:02}:{MI:02}:{SS:02} {AMPM}",	// HH_MM_SS
				"{HH}:{MI:02}:{SS:02} {AMPM}",		// H_M_S
				"{HH:02}:{MI:02} {AMPM}",			// HH_MM
				"{HH}:{MI:02} {AMPM}"				// H_MM
			},
			MULTILINGUAL_UNIT_ONE_CM,	MULTILINGUAL_UNIT_ONE_KG,
			false
			),	//　イタリア語
		new LANGUAGE_INFO(	// ドイツ語
			LANG.DE,															// l_code
			COUNTRY.DE,															// c_code
			LANG_COUNTRY.DE_DE,													// lc_code
			"DE",																// lang
			"DE",																// country
			"DE_DE",															// lang_country
			new string[]{"de", "de", "en", "de", "en"},							// file_code
			4,																	// data_index
			//　以下フォーマット情報
			".",								// decimal_point
			",",								// thousand_point
			new string[]{ "Sonntag", "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag" },	// week_l
			new string[]{ "So", "Mo", "Di", "Mi", "Do", "Fr", "Sa" },											// week_s
			new string[]{ "Januar", "Februar", "März", "April", "Mai", "Juni", "Juli", "August", "September", "Oktober", "November", "Dezember" },	// month_l
			new string[]{ "Jan", "Feb", "Mär", "Apr", "Mai", "Jun", "Jul", "Aug", "Sep", "Okt", "Nov", "Dez" },												// month_s
			new string[]{ "A.M.", "P.M." },		// ampm_l
			new string[]{ "a.m.", "p.m." },								// ampm_s
			new string[] {						// date_format
				"{DD:02}/{MMMM}/{YYYY:04} ({AAAA})",	// YYYY_MMMM_DD_AAAA
				"{DD}/{MMMM}/{YYYY:04} ({AAAA})",		// YYYY_MMMM_D_AAAA
				"{DD:02}/{MMM}/{YYYY:04} ({AAA})",		// YYYY_MMM_DD_AAA
				"{DD}/{MMM}/{YYYY:04} ({AAA})",			// YYYY_MMM_D_AAA
				"{DD:02}/{MMMM}/{YYYY:04}",				// YYYY_MMMM_DD
				"{DD}/{MMMM}/{YYYY:04}",				// YYYY_MMMM_D
				"{DD:02}/{MMM}/{YYYY:04}",				// YYYY_MMM_DD
				"{DD}/{MMM}/{YYYY:04}",					// YYYY_MMM_D
				"{DD:02}.{MM:02}.{YYYY:04}",			// YYYY_MM_DD
				"{DD}.{MM}.{YYYY:04}",					// YYYY_M_D
				"{DD:02}.{MM:02}.{YY:02}",				// YY_MM_DD
				"{DD}.{MM}.{YY:02}",					// YY_M_D
                "{DD:02}-{MM:02}-{YYYY:04}",						// YYYY_MM_DD_G
                "{DD}-{MM}-{YYYY:04}",								// YYYY_M_D_G
                "{DD:02}-{MM:02}-{YY:02}",							// YY_MM_DD_G
                "{DD}-{MM}-{YY:02}"									// YY_M_D_G
			},
			new string[] {						// time_format
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS_L
				"{HH24}:{MI:02}:{SS:02}",				// H24_M_S_L
				"{HH24:02}:{MI:02}",					// HH24_MM_L
				"{HH24}:{MI:02}",						// H24_M_L
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS
				"{HH24}:{MI:02}:{SS:02}",				// H24_MM_SS
				"{HH24:02}:{MI:02}",					// HH24_MM
				"{HH24}:{MI:02}",						// H24_MM
				"{HH:02}:{MI:02}:{SS:02} {AMPML}",	// HH_MM_SS_L
				"{HH}:{MI:02}:{SS:02} {AMPML}",		// H_M_S_L
				"{HH:02}:{MI:02} {AMPML}",			// HH_MM_L
				"{HH}:{MI:02} {AMPML}",				// H_M_L
				"{HH:02}:{MI:02}:{SS:02} {AMPM}",	// HH_MM_SS
				"{HH}:{MI:02}:{SS:02} {AMPM}",		// H_M_S
				"{HH:02}:{MI:02} {AMPM}",			// HH_MM
				"{HH}:{MI:02} {AMPM}"				// H_MM
			},
			MULTILINGUAL_UNIT_ONE_CM,	MULTILINGUAL_UNIT_ONE_KG,
			true
			),	//　ドイツ語
		new LANGUAGE_INFO(	// スペイン語
			LANG.ES,															// l_code
			COUNTRY.ES,															// c_code
			LANG_COUNTRY.ES_ES,													// lc_code
			"ES",																// lang
			"ES",																// country
			"ES_ES",															// lang_country
			new string[]{"es", "es", "en", "es", "en"},							// file_code
			5,																	// data_index
			//　以下フォーマット情報
			".",								// decimal_point
			",",								// thousand_point
			new string[]{ "Domingo", "Lunes", "Martes", "Miércoles", "Jueves", "Viernes", "Sábado" },	// week_l
			new string[]{ "Dom", "Lun", "Mar", "Mié", "Jue", "Vie", "Sáb" },								// week_s
			new string[]{ "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre" },	// month_l
			new string[]{ "Ene", "Feb", "Mar", "Abr", "May", "Jun", "Jul", "Ago", "Sep", "Oct", "Nov", "Dic" },											// month_s
			new string[]{ "A.M.", "P.M." },		// ampm_l
			new string[]{ "AM", "PM" },							// ampm_s
			new string[] {						// date_format
				"{AAAA}, {DD:02}/{MMMM}/{YYYY:04}",		// YYYY_MMMM_DD_AAAA
				"{AAAA}, {DD}/{MMMM}/{YYYY:04}",		// YYYY_MMMM_D_AAAA
				"{AAA}, {DD:02}/{MMM}/{YYYY:04}",		// YYYY_MMM_DD_AAA
				"{AAA}, {DD}/{MMM}/{YYYY:04}",			// YYYY_MMM_D_AAA
				"{DD:02}/{MMMM}/{YYYY:04}",				// YYYY_MMMM_DD
				"{DD}/{MMMM}/{YYYY:04}",				// YYYY_MMMM_D
				"{DD:02}/{MMM}/{YYYY:04}",				// YYYY_MMM_DD
				"{DD}/{MMM}/{YYYY:04}",					// YYYY_MMM_D
				"{DD:02}/{MM:02}/{YYYY:04}",			// YYYY_MM_DD
				"{DD}/{MM}/{YYYY:04}",					// YYYY_M_D
				"{DD:02}/{MM:02}/{YY:02}",				// YY_MM_DD
				"{DD}/{MM}/{YY:02}",					// YY_M_D
                "{YYYY:04}-{MM:02}-{DD:02}",							// YYYY_MM_DD_G
                "{YYYY:04}-{MM}-{DD}",									// YYYY_M_D_G
                "{YY:02}-{MM:02}-{DD:02}",								// YY_MM_DD_G
                "{YY:02}-{MM}-{DD}"										// YY_M_D_G
			},
			new string[] {						// time_format
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS_L
				"{HH24}:{MI:02}:{SS:02}",				// H24_M_S_L
				"{HH24:02}:{MI:02}",					// HH24_MM_L
				"{HH24}:{MI:02}",						// H24_M_L
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS
				"{HH24}:{MI:02}:{SS:02}",				// H24_MM_SS
				"{HH24:02}:{MI:02}",					// HH24_MM
				"{HH24}:{MI:02}",						// H24_MM
				"{HH:02}:{MI:02}:{SS:02} {AMPML}",	// HH_MM_SS_L
				"{HH}:{MI:02}:{SS:02} {AMPML}",		// H_M_S_L
				"{HH:02}:{MI:02} {AMPML}",			// HH_MM_L
				"{HH}:{MI:02} {AMPML}",				// H_M_L
				"{HH:02}:{MI:02}:{SS:02} {AMPM}",	// HH_MM_SS
				"{HH}:{MI:02}:{SS:02} {AMPM}",		// H_M_S
				"{HH:02}:{MI:02} {AMPM}",			// HH_MM
				"{HH}:{MI:02} {AMPM}"				// H_MM
			},
			MULTILINGUAL_UNIT_ONE_CM,	MULTILINGUAL_UNIT_ONE_KG,
			true
			),	//　スペイン語
		new LANGUAGE_INFO(	// フランス語
			LANG.FR,															// l_code
			COUNTRY.FR,															// c_code
			LANG_COUNTRY.FR_FR,													// lc_code
			"FR",																// lang
			"FR",																// country
			"FR_FR",															// lang_country
			new string[]{"fr", "fr", "en", "fr", "en"},							// file_code
			6,																	// data_index
			//　以下フォーマット情報
			".",								// decimal_point
			",",								// thousand_point
			new string[]{ "Dimanche", "Lundi", "Mardi", "Mercredi", "Jeudi", "Vendredi", "Samedi" },							// week_l
			new string[]{ "Dim", "Lun", "Mar", "Mer", "Jeu", "Ven", "Sam" },													// week_s
			new string[]{ "Janvier", "Février", "Mars", "Avril", "Mai", "Juin", "Juillet", "Août", "Septembre", "Octobre", "Novembre", "Décembre" },	// month_l
			new string[]{ "Jan", "Fév", "Mar", "Avr", "Mai", "Jun", "Jul", "Aoû", "Sep", "Oct", "Nov", "Déc" },												// month_s
			new string[]{ "A.M.", "P.M." },		// ampm_l
			new string[]{ "AM", "PM" },							// ampm_s
			new string[] {						// date_format
				"{AAAA}, {DD:02} {MMMM}, {YYYY:04}",	// YYYY_MMMM_DD_AAAA
				"{AAAA}, {DD} {MMMM}, {YYYY:04}",		// YYYY_MMMM_D_AAAA
				"{AAA}, {DD:02} {MMM}, {YYYY:04}",		// YYYY_MMM_DD_AAA
				"{AAA}, {DD} {MMM}, {YYYY:04}",			// YYYY_MMM_D_AAA
				"{DD:02} {MMMM}, {YYYY:04}",			// YYYY_MMMM_DD
				"{DD} {MMMM}, {YYYY:04}",				// YYYY_MMMM_D
				"{DD:02} {MMM}, {YYYY:04}",				// YYYY_MMM_DD
				"{DD} {MMM}, {YYYY:04}",				// YYYY_MMM_D
				"{DD:02} {MM:02}, {YYYY:04}",			// YYYY_MM_DD
				"{DD} {MM}, {YYYY:04}",					// YYYY_M_D
				"{DD:02} {MM:02}, {YY:02}",				// YY_MM_DD
				"{DD} {MM}, {YY:02}",					// YY_M_D
                "{YYYY:04}-{MM:02}-{DD:02}",							// YYYY_MM_DD_G
                "{YYYY:04}-{MM}-{DD}",									// YYYY_M_D_G
                "{YY:02}-{MM:02}-{DD:02}",								// YY_MM_DD_G
                "{YY:02}-{MM}-{DD}"										// YY_M_D_G
			},
			new string[] {						// time_format
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS_L
				"{HH24}:{MI:02}:{SS:02}",				// H24_M_S_L
				"{HH24:02}:{MI:02}",					// HH24_MM_L
				"{HH24}:{MI:02}",						// H24_M_L
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS
				"{HH24}:{MI:02}:{SS:02}",				// H24_MM_SS
				"{HH24:02}:{MI:02}",					// HH24_MM
				"{HH24}:{MI:02}",						// H24_MM
				"{HH:02}:{MI:02}:{SS:02} {AMPML}",	// HH_MM_SS_L
				"{HH}:{MI:02}:{SS:02} {AMPML}",		// H_M_S_L
				"{HH:02}:{MI:02} {AMPML}",			// HH_MM_L
				"{HH}:{MI:02} {AMPML}",				// H_M_L
				"{HH:02}:{MI:02}:{SS:02} {AMPM}",	// HH_MM_SS
				"{HH}:{MI:02}:{SS:02} {AMPM}",		// H_M_S
				"{HH:02}:{MI:02} {AMPM}",			// HH_MM
				"{HH}:{MI:02} {AMPM}"				// H_MM
			},
			MULTILINGUAL_UNIT_ONE_CM,	MULTILINGUAL_UNIT_ONE_KG,
			true
			),	//　フランス語
		new LANGUAGE_INFO(	// UNKNOWN
			LANG.UNKNOWN,														// l_code
			COUNTRY.UNKNOWN,													// c_code
			LANG_COUNTRY.UNKNOWN,												// lc_code
			"??",																// lang
			"??",																// country
			"??_??",															// lang_country
			new string[]{"??", "??", "??", "??", "en"},							// file_code
			(-1),																// data_index
			//　以下フォーマット情報
			".",								// decimal_point
			",",								// thousand_point
			new string[]{ "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" },	// week_l
			new string[]{ "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" },								// week_s
			new string[]{ "January", "Febrary", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" },		// month_l
			new string[]{ "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" },																					// month_s
			new string[]{ "A.M.", "P.M." },		// ampm_l
			new string[]{ "AM", "PM" },							// ampm_s
			new string[] {						// date_format
				"{AAAA}, {DD:02} {MMMM}, {YYYY:04}",	// YYYY_MMMM_DD_AAAA
				"{AAAA}, {DD} {MMMM}, {YYYY:04}",		// YYYY_MMMM_D_AAAA
				"{AAA}, {DD:02} {MMM}, {YYYY:04}",		// YYYY_MMM_DD_AAA
				"{AAA}, {DD} {MMM}, {YYYY:04}",			// YYYY_MMM_D_AAA
				"{DD:02} {MMMM}, {YYYY:04}",			// YYYY_MMMM_DD
				"{DD} {MMMM}, {YYYY:04}",				// YYYY_MMMM_D
				"{DD:02} {MMM}, {YYYY:04}",				// YYYY_MMM_DD
				"{DD} {MMM}, {YYYY:04}",				// YYYY_MMM_D
				"{DD:02} {MM:02}, {YYYY:04}",			// YYYY_MM_DD
				"{DD} {MM}, {YYYY:04}",					// YYYY_M_D
				"{DD:02} {MM:02}, {YY:02}",				// YY_MM_DD
				"{DD} {MM}, {YY:02}",					// YY_M_D
                "{YYYY:04}-{MM:02}-{DD:02}",							// YYYY_MM_DD_G
                "{YYYY:04}-{MM}-{DD}",									// YYYY_M_D_G
                "{YY:02}-{MM:02}-{DD:02}",								// YY_MM_DD_G
                "{YY:02}-{MM}-{DD}"										// YY_M_D_G
			},
			new string[] {						// time_format
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS_L
				"{HH24}:{MI:02}:{SS:02}",				// H24_M_S_L
				"{HH24:02}:{MI:02}",					// HH24_MM_L
				"{HH24}:{MI:02}",						// H24_M_L
				"{HH24:02}:{MI:02}:{SS:02}",			// HH24_MM_SS
				"{HH24}:{MI:02}:{SS:02}",				// H24_MM_SS
				"{HH24:02}:{MI:02}",					// HH24_MM
				"{HH24}:{MI:02}",						// H24_MM
				"{HH:02}:{MI:02}:{SS:02} {AMPML}",	// HH_MM_SS_L
				"{HH}:{MI:02}:{SS:02} {AMPML}",		// H_M_S_L
				"{HH:02}:{MI:02} {AMPML}",			// HH_MM_L
				"{HH}:{MI:02} {AMPML}",				// H_M_L
				"{HH:02}:{MI:02}:{SS:02} {AMPM}",	// HH_MM_SS
				"{HH}:{MI:02}:{SS:02} {AMPM}",		// H_M_S
				"{HH:02}:{MI:02} {AMPM}",			// HH_MM
				"{HH}:{MI:02} {AMPM}"				// H_MM
			},
			MULTILINGUAL_UNIT_ONE_FEET,		MULTILINGUAL_UNIT_ONE_POUND,
			false
			)	//　UNKNOWN
	};

	#region General Func.
	//================================================================================
	///	@name	【AUTO】General Func.
	//--------------------------------------------------------------------------------
	///	Multilingual.SetCurrentLanguageCountryCodeと同等の関数です。
	public static void SetCurrentLanguageCountryCode(LANG_COUNTRY _code) {
		// Accepts any value, including ones with no table row (for example KO_KR); later lookups
		// then resolve to the last, UNKNOWN row rather than failing.
		s_currentLanguageCountryCode = _code;
	}
	///	Multilingual.GetCurrentLanguageCountryCodeと同等の関数です。
	public static LANG_COUNTRY GetCurrentLanguageCountryCode() {
		// Returns the stored code as is, which may be a code with no row of its own in the table.
		return s_currentLanguageCountryCode;
	}
	///	Multilingual.SetCurrentLanguageCountryCodeBySystemParamと同等の関数です。
	public static void SetCurrentLanguageCountryCodeBySystemParam() {
		// Starts from the default (JA_JP), so every system language other than the cases below
		// ends up as the default.
		Multilingual.LANG_COUNTRY lang_code = s_defaultLanguageCountryCode;
		// Only English is mapped; it always becomes EN_US, never EN_GB, whatever the device
		// region.
		switch (UnityEngine.Application.systemLanguage) {
			case UnityEngine.SystemLanguage.English:
				lang_code = Multilingual.LANG_COUNTRY.EN_US;
				break;
		}
		// Sets the code through the public setter, so this call overwrites any code set earlier.
		Multilingual.SetCurrentLanguageCountryCode(lang_code);
	}
	#endregion

	#region ファイル処理関数
	//================================================================================
	///	@name	【AUTO】ファイル処理関数
	//--------------------------------------------------------------------------------
	///	Multilingual.GetFileCodeと同等の関数です。
	//! 指定目的のファイルコード（無い場合は現在の地域コード）取得
	/*! \param[in]	_purpose	目的（STANDARD/GROUP/VOICE）
	 *  \param[in]	_code  言語・地域コード（UNKNOWNのときは現在の地域コード）
		\retval 文字列（対象のファイル拡張子）
	 */
	public static string GetFileCode(LANG_PURPOSE _purpose, LANG_COUNTRY _code = LANG_COUNTRY.UNKNOWN) {
		// UNKNOWN acts as "use the current language", read from the shared static at the moment of
		// the call.
		LANG_COUNTRY lang = _code;
		// An explicit code is used as given, even one with no table row.
		if (lang == Multilingual.LANG_COUNTRY.UNKNOWN) {
			lang = s_currentLanguageCountryCode;
		}
		// The purpose value indexes the five-entry file_code array, so STANDARD..JAEN (0–4) are
		// valid, and NUM (5) would throw IndexOutOfRangeException. Example: IT_IT with VOICE (2)
		// gives "en", with STANDARD gives "it"; a code with no row, such as KO_KR, reads the
		// UNKNOWN row and gives "??", except JAEN, which gives "en".
		return (GetLanguageInfo(lang).file_code[(int)_purpose]);
	}

	//================================================================================
	///	Multilingual.GetLanguageInfoTableと同等の関数です。
	public static LANGUAGE_INFO[] GetLanguageInfoTable() {
		// Returns the shared static array itself, not a copy, so an element assigned by a caller
		// changes what every later lookup sees.
		return s_LanguageInfo;
	}
	///	Multilingual.GetLanguageInfoと同等の関数です。
	public static LANGUAGE_INFO GetLanguageInfo(LANG_COUNTRY _code) {
		// Linear scan comparing lc_code; the first matching row wins, so a duplicate lc_code later
		// in the table would never be reached. Rows are in table order, not enum order; for
		// example IT_IT (value 6) is row 3, matching its data_index of 3.
		for (int i = 0; i < s_LanguageInfo.Length; i++) {
			if (s_LanguageInfo[i].lc_code == _code) {
				return s_LanguageInfo[i];
			}
		}
		// Falls back to the last row, so the UNKNOWN entry must stay at the end of s_LanguageInfo.
		// The returned struct is a copy, but its arrays are shared with the table.
		return s_LanguageInfo[s_LanguageInfo.Length - 1];
	}
	///	Multilingual.GetCurrentLanguageInfoと同等の関数です。
	public static LANGUAGE_INFO GetCurrentLanguageInfo() {
		// Same lookup using the current code, so an unmapped current code also yields the UNKNOWN
		// row.
		return GetLanguageInfo(s_currentLanguageCountryCode);
	}
	#endregion

	#region ファイル処理関数
	//================================================================================
	///	@name	【AUTO】ファイル処理関数
	//--------------------------------------------------------------------------------
	///	Multilingual.GetEnterButtonCodeと同等の関数です。
	//! 決定ボタンによるファイル拡張子名を戻す
	public static string GetEnterButtonCode(uint _enter_button){
		// Returns "cir" for every argument value, so "<EB>" always expands to "cir".
		return "cir";
	}
	///	Multilingual.BuildFilePathMLと同等の関数です。
	public static string BuildFilePathML(string _filepath, LANG_PURPOSE _purpose = LANG_PURPOSE.STANDARD, LANG_COUNTRY _code = LANG_COUNTRY.UNKNOWN, uint _enter_button = 0) {
		// UNKNOWN again means the current language; the resolved code is passed to every
		// GetFileCode call below so all tags use the same row.
		LANG_COUNTRY lang = _code;
		if (lang == Multilingual.LANG_COUNTRY.UNKNOWN) {
			lang = s_currentLanguageCountryCode;
		}
		// The "<LG>" tag uses GROUP only when GROUP was asked for; every other purpose, VOICE
		// included, maps to STANDARD. Example: _purpose = VOICE gives std_purpose = STANDARD.
		LANG_PURPOSE std_purpose = _purpose == Multilingual.LANG_PURPOSE.GROUP ? Multilingual.LANG_PURPOSE.GROUP : Multilingual.LANG_PURPOSE.STANDARD;
		// The "<LGV>" tag uses VOICE_ALL only when it was asked for; any other purpose maps to
		// VOICE. Both tags are replaced in one call, so one path may hold both.
		LANG_PURPOSE voice_purpose = _purpose == Multilingual.LANG_PURPOSE.VOICE_ALL ? Multilingual.LANG_PURPOSE.VOICE_ALL : Multilingual.LANG_PURPOSE.VOICE;

		// A null path throws at the IndexOf call below.
		string ret_str = _filepath;
		// Fast exit: a path with no "<" is returned unchanged, and then the extra keywords are not
		// applied either, even if they contain no "<".
		if (ret_str.IndexOf(ML_KEYWORD_BRACKET_BEGIN) >= 0) {
			// Example: "data/<LG>/msg.bin" with EN_GB and STANDARD becomes "data/engb/msg.bin",
			// since file_code[0] of that row is "engb".
			ret_str = ret_str.Replace(STANDARD_KEYWORD, GetFileCode(std_purpose, lang));
			// With EN_GB, "<LGV>" becomes "en" (file_code[2]), so the voice files of a row can
			// come from another language than its text.
			ret_str = ret_str.Replace(VOICE_KEYWORD, GetFileCode(voice_purpose, lang));
			// Uses purpose JAEN, index 4, which is "en" for every row except JA_JP ("ja"),
			// including the UNKNOWN row.
			ret_str = ret_str.Replace(JAEN_KEYWORD, GetFileCode(Multilingual.LANG_PURPOSE.JAEN, lang));
			// The result does not depend on _enter_button, since GetEnterButtonCode ignores it.
			ret_str = ret_str.Replace(ENTERB_KEYWORD, GetEnterButtonCode(_enter_button));
			
			// The literal tag "<VER>" is replaced with the value of Version.SystemVersion read at
			// call time.
			ret_str = ret_str.Replace("<VER>", Version.SystemVersion);

			// Extra keywords run after the built-in tags, so a value that contains a built-in tag
			// such as "<LG>" is left unexpanded. Slots are applied in order 0 to 4, so a later
			// slot can rewrite text inserted by an earlier one. Empty slots are skipped because
			// string.Replace throws on an empty search string.
			if (!string.IsNullOrEmpty(EXT_KEYWORD[0])) ret_str = ret_str.Replace(EXT_KEYWORD[0], EXT_KEYWORD_VALUE[0]);
			if (!string.IsNullOrEmpty(EXT_KEYWORD[1])) ret_str = ret_str.Replace(EXT_KEYWORD[1], EXT_KEYWORD_VALUE[1]);
			if (!string.IsNullOrEmpty(EXT_KEYWORD[2])) ret_str = ret_str.Replace(EXT_KEYWORD[2], EXT_KEYWORD_VALUE[2]);
			if (!string.IsNullOrEmpty(EXT_KEYWORD[3])) ret_str = ret_str.Replace(EXT_KEYWORD[3], EXT_KEYWORD_VALUE[3]);
			if (!string.IsNullOrEmpty(EXT_KEYWORD[4])) ret_str = ret_str.Replace(EXT_KEYWORD[4], EXT_KEYWORD_VALUE[4]);
		}
		// The same path object is returned when nothing matched; no error is raised for an unknown
		// tag, which remains in the result.
		return ret_str;
	}

	///	Multilingual.BuildMoneyStrと同等の関数です。
	public static bool BuildMoneyStr(uint MoneyUnitCode, ref string _buff, uint value, uint period_pos) {
		// Writes the plain decimal digits of value with no separators, for example 12345 gives
		// "12345"; MoneyUnitCode and period_pos are not read.
		_buff = value.ToString();
		return (true);
	}

	//================================================================================
	///	Multilingual.SetExtKeywordと同等の関数です。
	public static bool SetExtKeyword(int index, string keyword, string value) {
		// Out-of-range indexes return false and leave both arrays as they were.
		if (index < 0 || index >= EXT_KEYWORD_NUM) {
			return (false);
		}

		// Both halves of the slot are cleared first, so a call with an empty or null keyword turns
		// the slot off and leaves no old value behind.
		EXT_KEYWORD[index] = string.Empty;
		EXT_KEYWORD_VALUE[index] = string.Empty;

		// A keyword is stored only if it is non-empty; BuildFilePathML skips empty keywords, so an
		// empty keyword never reaches string.Replace.
		if (!string.IsNullOrEmpty(keyword)) {
			EXT_KEYWORD[index] = keyword;
			// A keyword with an empty value keeps the value as string.Empty, so BuildFilePathML
			// deletes that keyword from paths.
			if (!string.IsNullOrEmpty(value)) {
				EXT_KEYWORD_VALUE[index] = value;
			}
		}
		// True means the index was valid, even when the slot was only cleared.
		return (true);
	}
	#endregion

}


#endregion
