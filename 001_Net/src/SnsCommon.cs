/*
 * Shared base for the sign-in and posting components. It holds the service type, the outcome of
 * the latest operation and the Coroutiner that runs that operation. A subclass starts work with
 * CoroutinerStart, which clears the old outcome. It ends the work with SetCoroutineEnd, which
 * records result, code and text and sets the end flag. Update calls the Coroutiner's MoveNext once
 * per frame, and callers poll IsCoroutineEnd before reading the result getters.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Sns通信の共有部分
/// </summary>
public class SnsCommon : MonoBehaviour
{
	protected enum	Type	//サービス種類
	{
		Unknown = 0,
		Twitter,	//Twitter
		Facebook,	//Facebook
	};

	/// <summary>
	/// Success is -1 and errors are 0 or above, grouped by tens.
	/// </summary>
	public enum Result //処理結果
	{
		Unknown = -2,//不明
		
		Success = -1,						//成功
		Error_Connect =	0,                  //接続失敗
		Error_Exception,                    //例外エラー
		Error_Unauthorized = 10,            //認証エラー
		Error_LoginState_AccessToken = 20,  //ログイン状態エラー
		Error_InvalidAccessToken,           //アカウント情報エラー
		Error_PasswordChanged,              //パスワード変更エラー
		Error_PermissionDenied,				//権限エラー
		Error_TemporaryDowntime,            //一時的なダウンエラー
		Error_DuplicatePost = 30,			//連続投稿
		Error_CharactersOver,               //文字数オーバー
	};
	
	
	Type			m_type;
	Result			m_result = Result.Unknown;//処理結果
    /// <summary>
    /// -1 means no code.
    /// </summary>
    int				m_error_code = -1;//呼び出し元で扱うエラーコード
	string			m_error_text;//エラーコードが返らず文字列か、エラーコードに文字列もくっづいている際に設定
	bool			m_crtn_end = false;
	
	Coroutiner		m_coroutiner = new Coroutiner();

	public bool IsSuccess()
	{
		return m_result == Result.Success;
	}
	
	/// <summary>
	/// Also true while work is running or before any has started, since the result is then Unknown.
	/// </summary>
	public bool IsFailed()
	{
		return m_result != Result.Success;
	}
	
	//処理結果の取得
	public Result GetResult()
	{
		return m_result;
	}
	
	//呼び出し元で扱うエラーコードの取得
	public int GetErrorCode()
	{
		return m_error_code;
	}
	
	//分かりやすい文字列でエラーコードの取得
	public string GetErrorCodeString()
	{
		// E.g. Twitter with code 88 gives T088; code -1 gives T-001; codes above 999 keep all
		// their digits.
		return ((m_type == Type.Twitter)
		        ? "T" : ((m_type == Type.Facebook)
		         		? "F" : string.Empty ) )
				+ m_error_code.ToString("000");
	}
	
	//エラー時のメッセージの取得
	public string GetErrorMessage()
	{
		return m_error_text;
	}
	
	//処理中かどうかを取得
	public bool IsCoroutineEnd()
	{
		return m_crtn_end;
	}

	//通信開始
	protected void	CoroutinerStart( IEnumerator _ie )
	{
		// The old outcome is cleared first so a caller polling IsCoroutineEnd cannot read it as
		// the new one.
		m_crtn_end = false;
		m_result = Result.Unknown;
		m_error_code = -1;
		m_error_text = null;
		m_coroutiner.Start( _ie );
	}
	
	//通信の終了時に呼んでもらう処理
	protected void	SetCoroutineEnd( Result _result ,int _error_code,string _error_text )
	{
		m_result = _result;
		m_error_code = _error_code;
		m_error_text = _error_text;
		m_crtn_end = true;
		if( m_result == Result.Success ) {
			DebugLog("Success");
		} else {
			string debug = "Failed : " + _result.ToString();
			// The code appears in the log only when it is 0 or more.
			if( _error_code >= 0 ){
				debug += " [" + GetErrorCodeString() + "]";
			}
			if( string.IsNullOrEmpty( _error_text ) == false ){
				debug += " (" + _error_text + ")";
			}
			DebugLogError( debug );
		}
	}

	/// <summary>
	/// 初期化時に呼ばれる処理
	/// </summary>
	/// <param name="_type">サービス種類</param>
	protected void	Setup( Type _type )
	{
		m_type = _type;
	}
	
	/// <summary>
	/// Both log methods have empty bodies, so calls through them have no effect.
	/// </summary>
	public static void DebugLog( string str )
	{
	}
	
	public static void DebugLogError( string str )
	{
	}

	void	Update()
	{
		// Steps the running coroutine once per frame.
		m_coroutiner.MoveNext();
	}
}
