/// <summary>
/// キャラ設定 ゲームデータ構造
/// </summary>
public class GDSCharaConfig : GDSBase {
	//--------------------------------
	/// <summary>
	/// キャラ基礎データ
	/// </summary>
	public class CharaBase {
		/// <summary>
		/// 名前テキスト
		/// </summary>
		private GDSText.Noun name_text;


		// データ
		private Crypt.cuint c_id = new Crypt.cuint( 0 );
		/// <summary>
		/// The name text ID read by GetName; when it is null or empty, GetName builds an ID from
		/// the character ID instead.
		/// </summary>
		private Crypt.cstring c_name_text_id = new Crypt.cstring( null );
		private Crypt.cbyte c_gender = new Crypt.cbyte( 0 );
		/// <summary>
		/// Holds eight entries, one per CHARA_FACE value from NORMAL (0) to PLACE (7), so a face's
		/// numeric value is its slot; CHARA_BASE fills all eight from script arguments 3 to 10.
		/// </summary>
		private Crypt.cArray<Crypt.cstring, string> c_sprite_name_array = new Crypt.cArray<Crypt.cstring, string>( 8 );


		/// <summary>
		/// キャラID
		/// </summary>
		public uint					id					{ get { return c_id.Value; } set { c_id.Value = value; } }

		/// <summary>
		/// 名前のテキストID
		/// </summary>
		public string				name_text_id		{ get { return c_name_text_id.Value; } set { c_name_text_id.Value = value; } }

		/// <summary>
		/// 性別
		/// </summary>
		public GameDataCommon.GENDER gender				{ get { return ( GameDataCommon.GENDER )c_gender.Value; } set { c_gender.Value = ( byte )value; } }

		/// <summary>
		/// 立ち絵のスプライト名配列
		/// </summary>
		public Crypt.cArray<Crypt.cstring, string> sprite_name_array{ get { return c_sprite_name_array; } set { c_sprite_name_array = value; } }


		/// <summary>
		/// キーデータ
		/// </summary>
		public int key {
			get {
				// The dictionary key is the character ID cast to int, and SearchCharaBase casts
				// its uint argument the same way, so both sides agree on the key.
				return ( int )id;
			}
		}

		/// <summary>
		/// 名前文字列取得
		/// </summary>
		public string GetName() {
			// The found noun is cached in name_text, so later calls skip the lookup; a failed
			// lookup is not cached and is retried on every call.
			if ( name_text == null ) {
				string text_id = name_text_id;

				if ( string.IsNullOrEmpty( text_id ) == true ) {
					// With no explicit text ID, the ID is padded to seven digits, e.g. id 42 gives
					// "name_0000042".
					text_id = "name_" + id.ToString( "0000000" );
				}

				name_text = GameDataCommon.CharaText.SearchNoun( text_id );
				if ( name_text == null ) {
					return null;
				}
			}
			return name_text.m_text;
		}

		/// <summary>
		/// 立ち絵のスプライト名を取得
		/// </summary>
		public string GetSpritePath( CHARA_FACE _face ) {
			string sprite_name = GetSpriteName( _face );
			if ( sprite_name == null ) {
				return null;
			}
			// For example, the name "npc00004202" becomes "Menu/CharaIcon/npc00004202.png"; a null
			// name from GetSpriteName is passed on as null.
			return "Menu/CharaIcon/" + sprite_name + ".png";
		}

		/// <summary>
		/// 立ち絵のスプライト名取得
		/// </summary>
		public string GetSpriteName( CHARA_FACE _face ) {
			int index = ( int )_face;
			// The face's numeric value is used directly as the array index, and null is returned
			// only when it is greater than the array length.
			if ( sprite_name_array.Length < index ) {
				return null;
			}

			string name = sprite_name_array[ index ];
			if ( string.IsNullOrEmpty( name ) == true ) {
				// An empty slot falls back to a derived name, so a face with no configured sprite
				// still resolves to a name.
				switch ( _face ) {
				case CHARA_FACE.PLACE:
					// PLACE takes whatever NORMAL resolves to, which is either NORMAL's configured
					// name or NORMAL's generated default.
					name = GetSpriteName( CHARA_FACE.NORMAL );
					break;
				default:
					// The name is "npc", then the ID padded to six digits, then the face index
					// padded to two, e.g. id 42 with ANGRY (2) gives "npc00004202"; IDs longer
					// than six digits are not cut short.
					name = "npc" + id.ToString( "d6" ) + index.ToString( "d2" );
					break;
				}
			}
			return name;
		}
	}


	//--------------------------------
	/// <summary>
	/// モンスター棲息地
	/// </summary>
	public struct Habitat {
		//----------------
		private Crypt.cuint c_map_id;
		private Crypt.cbyte c_map_rank;


		/// <summary>
		/// 棲息マップID
		/// </summary>
		public uint map_id {
			get { return c_map_id.Value; }
			set { c_map_id.Value = value; }
		}

		/// <summary>
		/// 棲息マップランク
		/// </summary>
		public byte map_rank {
			get { return c_map_rank.Value; }
			set { c_map_rank.Value = value; }
		}

		/// <summary>
		/// 棲息地が未設定の状態か
		/// </summary>
		public bool IsNull {
			// A map ID of zero marks an unset habitat, which is the state MonsterBase starts in
			// until a MONSTER_BASE_HABITAT tag sets it.
			get { return map_id == 0; }
		}


		//----------------
		/// <summary>
		/// 棲息地データを構築します
		/// </summary>
		public Habitat( uint _map_id, byte _map_rank ) {
			this.c_map_id = new Crypt.cuint( _map_id );
			this.c_map_rank = new Crypt.cbyte( _map_rank );
		}
	}

	//--------------------------------
	/// <summary>
	/// モンスター図鑑登録カテゴリ
	/// </summary>
	public enum BOOK_MONSTER_CATEGORY {
		/// <summary>
		/// These values match the quotient book_sort_id / 100000 that is tested by is_zako_at_book,
		/// is_boss_at_book and is_grandboss_at_book.
		/// </summary>
		ZAKO	= 1,
		BOSS	= 2,
		GRANDBOSS	= 3,
	}

	/// <summary>
	/// モンスター基礎データ
	/// </summary>
	public class MonsterBase {
		/// <summary>
		/// 名前テキスト
		/// </summary>
		private GDSText.Noun name_text;

		/// <summary>
		/// 説明テキスト
		/// </summary>
		private GDSText.Text desc_text;


		// データ
		private Crypt.cuint c_id = new Crypt.cuint( 0 );
		private Crypt.cstring c_name_text_id = new Crypt.cstring( null );
		private Crypt.cstring c_desc_text_id = new Crypt.cstring( null );
		/// <summary>
		/// Starts as MONSTER_TYPE.NONE; the enum value is stored as a byte, so only values up to
		/// 255 survive the round trip.
		/// </summary>
		private Crypt.cbyte c_monster_type = new Crypt.cbyte( ( byte )MONSTER_TYPE.NONE );
		private Crypt.cstring c_model_data_name = new Crypt.cstring( string.Empty );
		private Crypt.cbool c_appear_in_book = new Crypt.cbool( false );
		private Crypt.cuint c_book_sort_id	= new Crypt.cuint( 0 );
		private Crypt.cuint c_book_hunt_id	= new Crypt.cuint( 0 );

		/// <summary>
		/// モンスターID
		/// </summary>
		public uint				id					{ get { return c_id.Value; } set { c_id.Value = value; } }

		/// <summary>
		/// 名前のテキストID
		/// </summary>
		public string			name_text_id		{ get { return c_name_text_id.Value; } set { c_name_text_id.Value = value; } }

		/// <summary>
		/// 説明のテキストID
		/// </summary>
		public string			desc_text_id		{ get { return c_desc_text_id.Value; } set { c_desc_text_id.Value = value; } }

		/// <summary>
		/// 種類
		/// </summary>
		public MONSTER_TYPE		monster_type		{ get { return ( MONSTER_TYPE )c_monster_type.Value; } set { c_monster_type.Value = ( byte )value; } }

		/// <summary>
		/// モデルデータ名
		/// </summary>
		public string			model_data_name		{ get { return c_model_data_name.Value; } set { c_model_data_name.Value = value; } }

		/// <summary>
		/// 棲息地のデータ
		/// </summary>
		public Habitat			habitat_info		= new Habitat( 0, 0 );

		/// <summary>
		/// 図鑑に表示するかどうか
		/// </summary>
		public bool				appear_in_book		{ get { return c_appear_in_book.Value; } set { c_appear_in_book.Value = value; } }

		/// <summary>
		/// 図鑑データベース参照キー1データにモンスター違いで百などで番地をもつ
		/// </summary>
		public uint				book_sort_id		{ get { return c_book_sort_id.Value; } set { c_book_sort_id.Value = value; } }

		/// <summary>
		/// 図鑑データベース参照キー2データにモンスター違いで１！２！３！と割り当て
		/// </summary>
		public uint				book_hunt_id		{ get { return c_book_hunt_id.Value; } set { c_book_hunt_id.Value = value; } }

		/// <summary>
		/// キーデータ
		/// </summary>
		public int key {
			get {
				return ( int )id;
			}
		}

		/// <summary>
		/// キャラの種類
		/// </summary>
		public CHARA_TYPE	type {
			get {
				// The hundred-thousands part of the ID selects the CHARA_TYPE, e.g. id 301234 /
				// 100000 = 3, which is BOSS.
				return ( CHARA_TYPE )( id / 100000 );
			}
		}

		/// <summary>
		/// ボスかどうか
		/// </summary>
		public bool			is_boss {
			get {
				// True for IDs from 300000 to 399999, whose quotient is 3.
				return type == CHARA_TYPE.BOSS;
			}
		}

		/// <summary>
		/// モンスターのクラス（域）
		/// </summary>
		public uint monster_class {
			get {
				// The digits from hundreds to hundred-thousands-excluded, e.g. id 301234 gives
				// 3012 % 1000 = 12.
				return ( id / 100 ) % 1000;
			}
		}

		/// <summary>
		/// モンスターのクラスのバリエーション
		/// </summary>
		public uint variation {
			get {
				// The tens digit, e.g. id 301234 gives 30123 % 10 = 3.
				return ( id / 10 ) % 10;
			}
		}

		/// <summary>
		/// 大きいのかどうか
		/// </summary>
		public bool is_big {
			get {
				// Any non-zero ones digit counts as big, e.g. id 301234 ends in 4 and is big,
				// while 301230 is not.
				return ( ( id % 10 ) != 0 );
			}
		}


		/// <summary>
		/// 図鑑に表示するかどうか(雑魚)
		/// </summary>
		public bool				is_zako_at_book	{
			get {
				// The same quotient rule as the type property, applied to book_sort_id, e.g.
				// 100150 / 100000 = 1 means a zako entry.
				uint iw = book_sort_id / 100000;
				return ( iw == 1 );
			}
		}

		/// <summary>
		/// 図鑑に表示するかどうか(ボス)
		/// </summary>
		public bool				is_boss_at_book 	{
			get {
				uint iw = book_sort_id / 100000;
				return ( iw == 2 );
			}
		}

		/// <summary>
		/// 図鑑に表示するかどうか(グランドボス)
		/// </summary>
		public bool				is_grandboss_at_book {
			get {
				uint iw = book_sort_id  / 100000;
				return ( iw == 3 );
			}
		}


		/// <summary>
		/// 名前文字列取得
		/// </summary>
		public string GetName() {
			if ( name_text == null ) {
				string text_id = name_text_id;

				if ( string.IsNullOrEmpty( text_id ) == true ) {
					text_id = "name_" + id.ToString( "0000000" );
				}

				// Works like CharaBase.GetName and shares its fallback ID format, so a character
				// and a monster with the same ID resolve to the same fallback text ID.
				name_text = GameDataCommon.CharaText.SearchNoun( text_id );
				if ( name_text == null ) {
					return null;
				}
			}
			return name_text.m_text;
		}

		/// <summary>
		/// 説明文字列取得
		/// </summary>
		public string GetDescText() {
			if ( desc_text == null ) {
				string text_id = desc_text_id;

				if ( string.IsNullOrEmpty( text_id ) == true ) {
					// With no explicit text ID, the ID is padded to seven digits, e.g. id 42 gives
					// "desc_0000042"; a failed lookup is not cached and is retried on every call.
					text_id = "desc_" + id.ToString( "0000000" );
				}

				desc_text = GameDataCommon.CharaText.SearchText( text_id );
				if ( desc_text == null ) {
					return null;
				}
			}
			return desc_text.m_text;
		}
	}


	//--------------------------------
	/// <summary>
	/// キャラの種類
	/// </summary>
	public enum CHARA_TYPE {
		CHARA	= 1,
		ZAKO	= 2,
		BOSS	= 3
	}

	/// <summary>
	/// キャラの顔タイプ
	/// </summary>
	public enum CHARA_FACE {
		/// <summary>
		/// Declaration order matters: each value is an index into sprite_name_array, and NUM equals
		/// the count of faces (8).
		/// </summary>
		NORMAL,
		GLAD,
		ANGRY,
		SAD,
		JOY,
		SPECIAL1,
		SPECIAL2,
		PLACE,

		NUM
	}

	/// <summary>
	/// モンスターの種類識別
	/// </summary>
	public enum MONSTER_TYPE {
		/// <summary>
		/// Numeric values come straight from script integers in MONSTER_BASE, so the order of this
		/// list must stay fixed.
		/// </summary>
		NONE,
		FAIRY,	// 妖精
		NATURE,	// 自然
		ARMOR,	// 鉱機
		BEAST,	// 野獣
		MAJIN,	// 魔神
		DRAGON,	// 龍
		INSECT,	// 虫
		UNDEAD,	// 死鬼
		GRAND_BOSS,	// グランドボス
		UNKNOWN10,	// 不明
		UNKNOWN11,	// 不明
		UNKNOWN12,	// 不明
		UNKNOWN13,	// 不明
		UNKNOWN14,	// 不明
		UNKNOWN15,	// 不明
		UNKNOWN16,	// 不明
		UNKNOWN17,	// 不明
		UNKNOWN18,	// 不明
		UNKNOWN19,	// 不明
		UNKNOWN20,	// 不明
		UNKNOWN21,	// 不明
		UNKNOWN22,	// 不明
		UNKNOWN23,	// 不明
		UNKNOWN24,	// 不明
		UNKNOWN25,	// 不明
		UNKNOWN26,	// 不明
		UNKNOWN27,	// 不明
		UNKNOWN28,	// 不明
		UNKNOWN29,	// 不明
		UNKNOWN30,	// 不明
		UNKNOWN31,	// 不明
		UNKNOWN32,	// 不明
		UNKNOWN33,	// 不明
		UNKNOWN34,	// 不明
		UNKNOWN35,	// 不明
		UNKNOWN36,	// 不明
		UNKNOWN37,	// 不明
		UNKNOWN38,	// 不明
		UNKNOWN39,	// 不明
	}


	//--------------------------------
	/// <summary>
	/// キャラの基礎データ配列
	/// </summary>
	public CharaBase[] CharaBaseList {
		get {
			// Hands out the collection's internal array.
			return m_CharaBaseList.Array;
		}
	}

	/// <summary>
	/// キャラの基礎データリストを構築する時の作業用
	/// </summary>
	private GDSBase.Collection<CharaBase> m_CharaBaseList = new GDSBase.Collection<CharaBase>();


	/// <summary>
	/// モンスター基礎データ配列
	/// </summary>
	public MonsterBase[] MonsterBaseList {
		get {
			return m_MonsterBaseList.Array;
		}
	}

	/// <summary>
	/// モンスター基礎データリストを構築する時の作業用
	/// </summary>
	private GDSBase.Collection<MonsterBase> m_MonsterBaseList = new GDSBase.Collection<MonsterBase>();


	/// <summary>
	/// キャラの基礎データ取得
	/// </summary>
	public CharaBase SearchCharaBase( uint _base_id ) {
		// The uint ID is cast to int so that it matches the key each record was added under.
		return m_CharaBaseList.Search( ( int )_base_id ) ;
	}

	/// <summary>
	/// モンスターの基礎データ取得
	/// </summary>
	public MonsterBase SearchMonsterBase( uint _base_id ) {
		return m_MonsterBaseList.Search( ( int )_base_id ) ;
	}


	//--------------------------------
	/// <summary>
	/// ゲームデータを構築
	/// </summary>
	public override void Build( byte[] _asset_bytes ) {
		// スクリプトのバイナリから構築
		Clear();
		// The parser calls the static tag handlers in s_tag with this instance as _param; the
		// temporary monster reference is then dropped.
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		ClearBuildTemp();
	}


	/// <summary>
	/// ゲームデータをクリアします
	/// </summary>
	public override void Clear() {
		m_CharaBaseList.Clear();
		m_MonsterBaseList.Clear();
		// Resetting m_TmpLastMonster here keeps a habitat tag in a later parse from attaching to a
		// monster left over from an earlier one.
		ClearBuildTemp();
	}


	/// <summary>
	/// ゲームデータ構築のためのデータをクリア
	/// </summary>
	private void ClearBuildTemp() {
		m_TmpLastMonster = null; //コード側構築用の作業monster領域を無効化。
	}


	//--------------------------------
	/// <summary>
	/// スクリプトタグ：キャラクター基礎データリスト開始
	/// </summary>
	private static ScriptInterpreter.Result CHARA_BASE_LIST_BEG( object _param, ScriptArg[] _args ) {
		if ( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		int base_num = _args[ 0 ].IntValue;
		// A count of zero or less skips Setup but still reports success.
		if ( base_num > 0 ) {
			GDSCharaConfig container = ( GDSCharaConfig )_param;
			container.m_CharaBaseList.Setup( base_num ); // リストコンテナを初期化
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// スクリプトタグ：キャラクター基礎データ
	/// </summary>
	private static ScriptInterpreter.Result CHARA_BASE( object _param, ScriptArg[] _args ) {
		// Eleven arguments are needed: the ID, the name text ID, the gender, and eight sprite
		// names.
		if ( _args.Length < 11 ) {
			return ScriptInterpreter.Result.Failure;
		}

		CharaBase data = new CharaBase();

		// データ構築
		data.id = ( uint )_args[ 0 ].IntValue;
		data.name_text_id = _args[ 1 ].StringValue;
		data.gender = ( GameDataCommon.GENDER )( _args[ 2 ].IntValue );
		// 立ち絵データ
		{
			int index = 0;
			// Arguments 3 to 10 go to slots 0 to 7, in CHARA_FACE order.
			for ( int i = 3; i < 11; ++i ) {
				data.sprite_name_array[ index ] = _args[ i ].StringValue;
				++index;
			}
		}

		// 基礎データをリストに加える
		GDSCharaConfig container = ( GDSCharaConfig )_param;
		// The record is added under its int key.
		container.m_CharaBaseList.Add( data.key, data );

		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------
	/// <summary>
	/// スクリプトタグ：モンスター基礎データリスト開始
	/// </summary>
	private static ScriptInterpreter.Result MONSTER_BASE_LIST_BEG( object _param, ScriptArg[] _args ) {
		if ( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		int base_num = _args[ 0 ].IntValue;
		if ( base_num > 0 ) {
			GDSCharaConfig container = ( GDSCharaConfig )_param;
			container.m_MonsterBaseList.Setup( base_num ); // リストコンテナを初期化
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// スクリプトタグ：モンスター基礎データ
	/// </summary>
	private static ScriptInterpreter.Result MONSTER_BASE( object _param, ScriptArg[] _args ) {
		// Only the first five arguments are required; arguments 6 to 8 are optional and are read
		// in order.
		if ( _args.Length < 5 ) {
			return ScriptInterpreter.Result.Failure;
		}

		// データ構築
		MonsterBase data = new MonsterBase();

		// 要素数チェック	※旧バージョンのデータ互換チェック
		int argIndex = 0;
		data.id									= ( uint )_args[ argIndex++ ].IntValue;
		data.name_text_id						= _args[ argIndex++ ].StringValue;
		data.desc_text_id						= _args[ argIndex++ ].StringValue;
		data.monster_type						= ( MONSTER_TYPE )_args[ argIndex++ ].IntValue;
		data.model_data_name					= _args[ argIndex++ ].StringValue;

		// After the five required reads argIndex is 5, so each check admits exactly one more
		// argument; e.g. with 7 arguments, appear_in_book and book_sort_id are set and
		// book_hunt_id stays 0.
		if ( argIndex < _args.Length && argIndex < 6 ) {
			// The stored flag is the inverse of the script value: a false argument makes the
			// monster appear in the book, and with only five arguments it stays false.
			data.appear_in_book = (_args[ argIndex++ ].BoolValue == false);
		}
		if ( argIndex < _args.Length && argIndex < 7 ) {
			data.book_sort_id = _args[ argIndex++ ].UIntValue;
		}
		if ( argIndex < _args.Length && argIndex < 8 ) {
			data.book_hunt_id = _args[ argIndex++ ].UIntValue;
		}


		// 基礎データをリストに加える
		GDSCharaConfig container = ( GDSCharaConfig )_param;
		container.m_MonsterBaseList.Add( data.key, data );

		// 棲息地データセットアップのために作業用の領域に保持
		container.m_TmpLastMonster = data;

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// スクリプトタグ：モンスター棲息地データ
	/// </summary>
	private static ScriptInterpreter.Result MONSTER_BASE_HABITAT( object _param, ScriptArg[] _args ) {
		if ( _args.Length < 2 ) {
			return ScriptInterpreter.Result.Failure;
		}

		//棲息地のデータ
		GDSCharaConfig _this = ( GDSCharaConfig )_param;
		// A habitat tag applies to the monster from the most recent MONSTER_BASE; with no such
		// monster it is ignored but still returns success.
		if ( _this.m_TmpLastMonster != null ) {
			uint map_id = (uint)_args[ 0 ].IntValue;
			// The integer is narrowed to a byte.
			byte map_rank = (byte)_args[ 1 ].IntValue;
			_this.m_TmpLastMonster.habitat_info = new Habitat( map_id, map_rank );
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// モンスター棲息地データを構築する時の作業用
	/// </summary>
	private MonsterBase m_TmpLastMonster;
	
	
	//--------------------------------
	/// <summary>
	/// スクリプトアサーションのためのタグテーブル
	/// </summary>
	private static readonly ScriptInterpreter.Tag[] s_tag =
	{
		new ScriptInterpreter.Tag( CHARA_BASE_LIST_BEG ),	
		new ScriptInterpreter.Tag( CHARA_BASE ),	
		new ScriptInterpreter.Tag( MONSTER_BASE_LIST_BEG ),	
		new ScriptInterpreter.Tag( MONSTER_BASE ),	
		new ScriptInterpreter.Tag( MONSTER_BASE_HABITAT ),	
	};
}
