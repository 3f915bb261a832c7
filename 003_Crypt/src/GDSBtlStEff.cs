/*
 * Loads battle-state presentation records from a script asset into a collection keyed by their id,
 * and looks them up by that id. Build clears the object and hands the bytes to ScriptInterpreter
 * with the tag table. The interpreter calls the static handler for each matching tag, passing this
 * instance as the parameter, and Build then calls Setup on the collection once all records are in.
 * Each BTL_STATUS_EFFECT_DATA line becomes one Data holding an id, a display type and a script
 * name.
 */
using UnityEngine;
/* 
 * ファイル 
 * BtlStEff.cs
 * 説明
 * CBtlStEff.h
 */

public class GDSBtlStEff : GDSBase{
	//---------------------------------------------------------------
	//
	//  列挙型
	//
	//---------------------------------------------------------------
	// インデックス列挙型
	public enum TYPE {
		NONE,
		DAMAGE,
		BAD_EFFECT,
		GOOD_EFFECT,
		ABNORMAL,
		HEAL,
		REVIVAL,
		NUM
	}
	
	//---------------------------------------------------------------
	//  HALの関数を呼び出すための情報
	//---------------------------------------------------------------
	// データクラス
	public class Data {
		public uint id;					// バトルステート演出ID
		public TYPE type;				// 表示タイプ
		public string scriptName;		// スクリプト名
	}
	
	//---------------------------------------------------------------
	//  メンバ変数
	//---------------------------------------------------------------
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
	// バトルステート演出データを検索してデータを返す.
	public Data SearchBtlStEff( uint _id )
	{
		// The uint id is cast to int because the collection is keyed by int; Add used the same
		// cast, so a record stored for id 5 is found with 5.
		return m_dataList.Search((int)_id);
	}
	
	//---------------------------------------------------------------
	//  static メンバ
	//---------------------------------------------------------------
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag( "BTL_STATUS_EFFECT_DATA_LIST_BEG", NO_DATA ),
		new ScriptInterpreter.Tag( "BTL_STATUS_EFFECT_DATA", BTL_STATUS_EFFECT_DATA ),
	};
	
	// 何もしない
	private static ScriptInterpreter.Result NO_DATA( object _param, ScriptArg[] _args )
	{
		// The list-begin tag carries nothing needed here, so it is accepted and ignored.
		return ScriptInterpreter.Result.Success;
	}
	// ビルド処理
	public override void Build( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		// Setup runs once, after Parse has added every record, so lookups belong after Build
		// returns.
		m_dataList.Setup();
	}

	// バトルステート演出命令
	private static ScriptInterpreter.Result BTL_STATUS_EFFECT_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
		{			// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}
		
		// バトルステート演出データ作成
		Data data = new Data();
		data.id			= (uint)_args[0].IntValue;				// バトルステート演出ID
		data.type		= (TYPE)_args[1].IntValue;
		data.scriptName = _args[2].StringValue;
		
		// データリストに設定
		GDSBtlStEff self = (GDSBtlStEff)_param;
		// The handler is static, so the instance being built arrives through _param, the object
		// Build passed to Parse.
		self.m_dataList.Add( (int)data.id, data );
		
		return ScriptInterpreter.Result.Success;	
	}
}
