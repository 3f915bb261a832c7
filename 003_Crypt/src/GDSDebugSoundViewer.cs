/*
 * Builds a list of BGM entries for a debug sound viewer from a script asset, each holding a
 * display name and two sound names, and exposes the count and indexed access. BGM_INFO_LIST_BEG
 * creates the list sized by its first argument, each BGM_INFO appends one entry in script order,
 * and BGM_INFO_LIST_END does nothing.
 */
using UnityEngine;
using System.Collections;
/* 
 * ファイル 
 * DebugSoundViewer.cs
 * 説明
 * CDebugSoundViewerData_BGM.h
 */


//---------------------------------------------------------------
//  サウンドビューワのBGM情報
//---------------------------------------------------------------
public class DebugSoundViewerData_BGM{
	public string			show_name;
	public string			sndset_name;
	public string			snddat_name;
}

//---------------------------------------------------------------
// 全体のまとめ
//---------------------------------------------------------------
public class GDSDebugSoundViewer : GDSBase{
	/// <summary>
	/// Null until the list-begin tag is parsed; Build resets it to null before each parse.
	/// </summary>
	private ArrayList m_viewer_data_lst=null;

	// スクリプト生成時の読み込み関数テーブル
	private static readonly ScriptInterpreter.Tag[] sm_tag_table = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag( BGM_INFO ),
		new ScriptInterpreter.Tag( BGM_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( BGM_INFO_LIST_END ),
	};

	// 全体BGM数
	public int GetSoundViewerDataBGMCound(){
		return m_viewer_data_lst.Count;
	}
	// BGM情報
	public DebugSoundViewerData_BGM GetSoundViewerDataBGM( int _idx ){
		// _idx runs from 0 to GetSoundViewerDataBGMCound() minus one; the ArrayList throws outside
		// that range.
		return (m_viewer_data_lst[_idx] as DebugSoundViewerData_BGM);
	}

	// 生成処理
	public override void Build( byte[] _asset_bytes ){
		m_viewer_data_lst = null;
		ScriptInterpreter.Parse( _asset_bytes, this, sm_tag_table );
	}

	// BGM一覧開始要素　（要素数を取得が出来る）
	private static ScriptInterpreter.Result BGM_INFO_LIST_BEG( object _param, ScriptArg[] _args ){
		if( _args.Length < 1 ){			// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}

		GDSDebugSoundViewer self = (GDSDebugSoundViewer)_param;
		// The argument sets only the initial capacity; more entries than that can still be added.
		self.m_viewer_data_lst = new ArrayList( _args[0].IntValue );
		
		return ScriptInterpreter.Result.Success;	
	}
	// BGM一覧終了要素
	private static ScriptInterpreter.Result BGM_INFO_LIST_END( object _param, ScriptArg[] _args ){
		return ScriptInterpreter.Result.Success;
	}

	// BGM情報要素
	private static ScriptInterpreter.Result BGM_INFO( object _param, ScriptArg[] _args ){
		// The three strings are taken in order: display name, sound set name, sound data name.
		if( _args.Length < 3 ){			// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}

		DebugSoundViewerData_BGM data = new DebugSoundViewerData_BGM();

		data.show_name		= _args[0].StringValue;
		data.sndset_name	= _args[1].StringValue;
		data.snddat_name	= _args[2].StringValue;

		GDSDebugSoundViewer self = (GDSDebugSoundViewer)_param;
		self.m_viewer_data_lst.Add( data );
		
		return ScriptInterpreter.Result.Success;	
	}
}
