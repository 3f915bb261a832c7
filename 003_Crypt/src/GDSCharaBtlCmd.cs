/*
 * Reads per-character battle command data from a script asset. For each command it holds the
 * motions for the start, moving in, the action and moving out, plus an interpolation time, a
 * camera animation flag and an attack range. A CHARA_BTL_CMD_DATA tag creates a record, adds it to
 * the id-keyed collection and remembers it in m_lastData. The ACT_START, ACT_MOVE_IN, ACT_ACT and
 * ACT_MOVE_OUT tags that follow fill in that remembered record, so they must come after the
 * command line they belong to. Build clears, parses, then calls Setup on the collection.
 */
using UnityEngine;

/* 
 * ファイル 
 * CharaBtlCmd.cs
 * 説明
 * CCharaBtlcmd.h
 */

public class GDSCharaBtlCmd : GDSBase{
	//---------------------------------------------------------------
	//
	//  列挙型
	//
	//---------------------------------------------------------------
	// インデックス列挙型
	public enum TYPE {
		NONE,
		DAMAGE,		// 敵にダメージ
		BAD_EFFECT,	// 敵に悪い効果
		GOOD_EFFECT,// 敵に良い効果 / 味方に悪い効果
		ABNORMAL,	// 状態変化
		HEAL,		// ヒール

		NUM,
	}

	//---------------------------------------------------------------
	//  HALの関数を呼び出すための情報
	//---------------------------------------------------------------
	// データクラス
	public class Data {
		public uint   id;					// 添字
		public string motNameStart = null;			// 始まりのアクションモーション
		public string motNameStart2 = null;		// 始まりのアクションモーション
		public string motNameMoveIn = null;		// 移動開始時のモーション
		public string[] motNameAct= null;			// アクション時のモーション
		public string motNameMoveOut = null;		// 移動終了時のモーション
		/// <summary>
		/// The -1 default is replaced by the second argument of CHARA_BTL_CMD_DATA whenever a
		/// record is built from script.
		/// </summary>
		public float  motActInterp = -1.0f;		// アクションモーションの補間時間
		public bool   moveInMotRate = false;		// 移動開始時のモーション時間を考慮に入れるかどうか
		public bool   playCameraAnime = false;		// カメラアニメがついているかどうか
		/// <summary>
		/// Unlike moveInMotRate this defaults to true, so a record with no move-out tag keeps it
		/// true.
		/// </summary>
		public bool   moveOutMotRate = true;		// 移動終了時のモーション時間を考慮に入れるかどうか
		public float  attackRange = -1.0f;			// 攻撃できる最大距離
	}

	//---------------------------------------------------------------
	//  メンバ変数
	//---------------------------------------------------------------
	private Data m_lastData;
	private Collection<Data> m_dataList = new Collection<Data>();
 
	//---------------------------------------------------------------
	//  プロパティ
	//---------------------------------------------------------------
	public Collection<Data> DataList{
		get{return m_dataList;}
	}
	//---------------------------------------------------------------
	//  メンバ関数
	//---------------------------------------------------------------
	// バトルコマンドデータを検索してデータを返す.
	public Data SearchBtlCmd( uint _id )
	{
		return m_dataList.Search((int)_id);
	}

	//---------------------------------------------------------------
	//  static メンバ
	//---------------------------------------------------------------
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag( "CHARA_BTL_CMD_DATA_LIST_BEG", NO_DATA ),
		new ScriptInterpreter.Tag( "CHARA_BTL_CMD_DATA", CHARA_BTL_CMD_DATA ),
		new ScriptInterpreter.Tag( "CHARA_BTL_CMD_DATA_ACT_START", CHARA_BTL_CMD_DATA_ACT_START ),
		new ScriptInterpreter.Tag( "CHARA_BTL_CMD_DATA_ACT_MOVE_IN", CHARA_BTL_CMD_DATA_ACT_MOVE_IN ),
		new ScriptInterpreter.Tag( "CHARA_BTL_CMD_DATA_ACT_ACT", CHARA_BTL_CMD_DATA_ACT_ACT ),
		new ScriptInterpreter.Tag( "CHARA_BTL_CMD_DATA_ACT_MOVE_OUT", CHARA_BTL_CMD_DATA_ACT_MOVE_OUT ),
	};

	// 何もしない
	private static ScriptInterpreter.Result NO_DATA( object _param, ScriptArg[] _args )
	{
		return ScriptInterpreter.Result.Success;
	}
	// ビルド処理
	public override void Build( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		// Setup runs once, after every record has been added during Parse.
		m_dataList.Setup();
	}

	// キャラのバトルコマンドデータ命令
	private static ScriptInterpreter.Result CHARA_BTL_CMD_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
		{	// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}

		//バトルコマンドデータ作成
		Data data=new Data();
		data.id=(uint)(_args[0].IntValue);							// 添字
		data.motActInterp = _args[1].FloatValue;					// アクションモーションの補間
		// Any nonzero integer counts as true; 0 gives false.
		data.playCameraAnime = _args[2].IntValue != 0 ? true : false;		// カメラアニメ再生用
		data.attackRange = _args[3].FloatValue;						// 攻撃できる最大距離

		// データリストに設定する
		GDSCharaBtlCmd self = (GDSCharaBtlCmd)_param;
		self.m_dataList.Add((int)data.id, data );
		// Remembered so the action tags that follow can fill this record in place.
		self.m_lastData=data;

		return ScriptInterpreter.Result.Success;	
	}
	// 始まりのアクション命令
	private static ScriptInterpreter.Result CHARA_BTL_CMD_DATA_ACT_START( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){								// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}

		GDSCharaBtlCmd self=(GDSCharaBtlCmd)_param;
		self.m_lastData.motNameStart = _args[0].StringValue;		// 始まりのアクションモーションの指定
		// The second start motion is optional; without it motNameStart2 stays null.
		if (_args.Length >= 2) {
			self.m_lastData.motNameStart2 = _args[1].StringValue;	// 始まりのアクションモーションの指定する
		}

		return ScriptInterpreter.Result.Success;
	}
	// 移動開始時のアクション命令
	private static ScriptInterpreter.Result CHARA_BTL_CMD_DATA_ACT_MOVE_IN( object _param, ScriptArg[] _args )
	{									
		if(_args.Length < 1 ){			// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSCharaBtlCmd self=(GDSCharaBtlCmd)_param;
		self.m_lastData.motNameMoveIn=_args[0].StringValue;			// 移動開始時のモーションの指定
		// Nonzero means true, 0 means false.
		self.m_lastData.moveInMotRate=_args[1].IntValue!=0?true:false;		// 移動開始時のモーション時間を考慮に入れるかどうか
		
		return ScriptInterpreter.Result.Success;
	}
	// アクションの時の命令
	private static ScriptInterpreter.Result CHARA_BTL_CMD_DATA_ACT_ACT( object _param, ScriptArg[] _args )
	{
		if(_args.Length < 1 ){			// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSCharaBtlCmd self=(GDSCharaBtlCmd)_param;										
		// Every argument becomes one motion name, in order: a tag with three names gives an array
		// of length three. A later ACT_ACT tag for the same record replaces the whole array.
		string[] tmpAct=new string[_args.Length];
		for( int i=0;i<_args.Length;i++ ){
			tmpAct[i]=_args[i].StringValue;
		}
		self.m_lastData.motNameAct=tmpAct;
		
		return ScriptInterpreter.Result.Success;
	}
	// 移動終了時のアクション命令
	private static ScriptInterpreter.Result CHARA_BTL_CMD_DATA_ACT_MOVE_OUT( object _param, ScriptArg[] _args )
	{
		if(_args.Length < 1 ){			// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}

		GDSCharaBtlCmd self=(GDSCharaBtlCmd)_param;
		self.m_lastData.motNameMoveOut=_args[0].StringValue;		// 移動終了時のモーションの指定
		// Overwrites the true default with the script's flag, so 0 here gives false.
		self.m_lastData.moveOutMotRate=_args[1].IntValue!=0?true:false;		// 移動終了時のモーション時間を考慮に入れるかどうか

		return ScriptInterpreter.Result.Success;
	}
}
