/*
 * Holds a list of banned words and a string of special characters, both loaded from script asset
 * bytes. Build resets everything and then runs ScriptInterpreter.Parse, which calls four tag
 * handlers with this instance. List-begin tags reset their list. Word tags append under a running
 * counter key, and letter tags append one character each.
 */
using System;
using UnityEngine;

/// <summary>
/// NGワード情報
/// </summary>
public class GDSNGWordConfig : GDSBase
{
	// NGワードリスト登録数
	private int m_id_ngword = 0;
	// NGワードリスト
	private Collection<string> m_NGWordList = new Collection<string>();
	public string[] NGWordList
	{
		get
		{
			return m_NGWordList.Array;
		}
	}
	// 特殊文字リスト
	private string m_SPLetterList = string.Empty;
	public string SPLetterList
	{
		get
		{
			return m_SPLetterList;
		}
	}

	
	/// スクリプト解釈
	private static readonly ScriptInterpreter.Tag[]
	sm_tag = {
		new ScriptInterpreter.Tag( NG_WORD_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( NG_WORD_DATA ),
		new ScriptInterpreter.Tag( SP_LETTER_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( SP_LETTER_DATA ),
	};

	/// ビルド
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first restarts the word counter and empties the letter string, so a rebuild
		// does not keep earlier data.
		Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, sm_tag);
	}

	/// 破棄
	public override void Clear()
	{
		m_NGWordList.Clear();
		m_SPLetterList = string.Empty;
		m_id_ngword = 0;
	}


	/// NGワードリスト - 開始
	private static ScriptInterpreter.Result NG_WORD_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSNGWordConfig gds = (GDSNGWordConfig)_param;

		// The key restarts at 0, so words get keys 0, 1, 2 in the order they appear.
		gds.m_id_ngword = 0;
		gds.m_NGWordList.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	/// NGワードデータ
	private static ScriptInterpreter.Result NG_WORD_DATA(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		// Uses a post-increment key: the first word is added under key 0 and the counter then
		// becomes 1.
		string ngword = _args[0].StringValue;
		((GDSNGWordConfig)_param).m_NGWordList.Add( ((GDSNGWordConfig)_param).m_id_ngword++, ngword );
		
		return ScriptInterpreter.Result.Success;
	}

	/// 特殊文字リスト - 開始
	private static ScriptInterpreter.Result SP_LETTER_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		// The count argument must be present but is not used, because the letter list grows by
		// appending.
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		((GDSNGWordConfig)_param).m_SPLetterList = string.Empty;
		
		return ScriptInterpreter.Result.Success;
	}

	/// 特殊文字リストデータ
	private static ScriptInterpreter.Result SP_LETTER_DATA(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		string strSPLetter = _args[0].StringValue;
		// Only the first character of each argument is kept, so each argument must be at least one
		// character long. For example, entries "ab" and "c" give "ac".
		char splchr = strSPLetter[0];
		((GDSNGWordConfig)_param).m_SPLetterList += splchr;
		
		return ScriptInterpreter.Result.Success;
	}
}
