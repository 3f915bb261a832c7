//--------------------------------------------------------------
/// <summary>
/// キャラ戦闘用データ
/// </summary>
public class GDSCharaData : GDSBase {
	/// <summary>
	/// One name-to-path entry, keyed by name in m_charaDataTable.
	/// </summary>
	public class CharaDataInfo {
		public string name = string.Empty;
		public string path = string.Empty;
	}

	//-----------------------------//
	// 内部メンバー
	// 基準パスの定義
	private string						m_basePath;
	// キャラデータの配列
	private GDSBase.Collection<CharaDataInfo> m_charaDataTable = new GDSBase.Collection<CharaDataInfo>();

	//-----------------------------//
	// 外部向け命令

	//-----------------------------//
	// 基準パスを取得する
	public string						basePath {
		get {
			return m_basePath;
		}
	}

	//-----------------------------//
	// キャラデータを返す
	public GDSBase.Collection<CharaDataInfo>	CharaDataList {
		get {
			// Returns the live collection itself, so callers see later Clear and Build changes.
			return m_charaDataTable;
		}
	}

	//-------------------------------------------------------------------------------//
	// 共通呼び出し
	//-------------------------------------------------------------------------------//
	// ゲームデータを構築
	public override void Build( byte[] _asset_bytes ) {
		// 一度消す
		m_charaDataTable.Clear();

		// スクリプトのバイナリから構築
		ScriptInterpreter.Parse( _asset_bytes, this, SM_TAG_TABLE );
	}

	//---------------------------------------------------------------//
	/// クリアしてnullにしない
	public override void Clear() {
		// Only the table is cleared; m_basePath keeps its last value, and Build does not reset it
		// either.
		m_charaDataTable.Clear();
	}

	//---------------------------------------------------------------//
	/// データを検索する
	public CharaDataInfo SearchData( string _name ) {
		return m_charaDataTable.Search( _name );
	}

	//---------------------------------------------------------------//
	/// パスコンバータ
	public string ConvDataPath( string _partsBasePath ) {
		string pass = _partsBasePath;

		// Plain concatenation with no separator added, e.g. base "Chara/" plus "hero.asset" gives
		// "Chara/hero.asset"; a null base path adds nothing.
		return m_basePath + pass;
	}

	//---------------------------------------------------------------//
	/// データ検索ショートカット
	public string SearchDataPath( string _name ) {
		var data = SearchData( _name );
		// データ存在チェック
		if ( data == null ) {
			// An unknown name yields null rather than a path built from the base path alone.
			return null;
		}
		return ConvDataPath( data.path );
	}

	//-------------------------------------------------------------------------------//
	// パース・テーブル群
	//-------------------------------------------------------------------------------//

	// スクリプトパース開始
	private static ScriptInterpreter.Result CHARA_DATA_DATA_LIST_BEG( object _param, ScriptArg[] _args ) {
		// バイナリから復元中
			if ( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		// 引数を取得して情報配列を構築する
		GDSCharaData container = ( GDSCharaData )_param;
		// Unlike the GDSCharaConfig list tags, the count is passed to Setup without checking that
		// it is positive.
		container.m_charaDataTable.Setup( _args[ 0 ].IntValue );
		return ScriptInterpreter.Result.Success;
	}

	// パース・基準パスのセット
	private static ScriptInterpreter.Result CHARA_DATA_BASE_PATH( object _param, ScriptArg[] _args ) {
		// バイナリから復元中
		if ( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		// 引数を取得して情報配列を構築する
		GDSCharaData _this = ( GDSCharaData )_param;
		// The last CHARA_DATA_BASE_PATH tag in the data wins, and it applies to every path
		// converted afterwards.
		_this.m_basePath = _args[ 0 ].StringValue;
		return ScriptInterpreter.Result.Success;
	}

	// スクリプトパース・キャラデータ要素登録
	private static ScriptInterpreter.Result CHARA_DATA_DATA( object _param, ScriptArg[] _args ) {
		// バイナリから復元中
		if ( _args.Length < 2 ) {
			return ScriptInterpreter.Result.Failure;
		}

		// 引数を取得して情報配列を構築する
		GDSCharaData _this = ( GDSCharaData )_param;
		// Argument 0 is the lookup name and argument 1 the path relative to the base path.
		CharaDataInfo adr = new CharaDataInfo();
		// データ構築
		adr.name = _args[ 0 ].StringValue;
		adr.path = _args[ 1 ].StringValue;
		// テーブルに追加
		_this.m_charaDataTable.Add( adr.name, adr );
		return ScriptInterpreter.Result.Success;
	}
	//-------------------------------------------------------------------------------//
	/// スクリプトアサーションのためのタグテーブル
	private static readonly ScriptInterpreter.Tag[]		SM_TAG_TABLE = {
		new ScriptInterpreter.Tag( CHARA_DATA_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( CHARA_DATA_BASE_PATH ),
		new ScriptInterpreter.Tag( CHARA_DATA_DATA ),
	};

	//-------------------------------------------------------------------------------//
}
