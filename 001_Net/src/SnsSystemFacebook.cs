using System;
using System.Text.RegularExpressions;

/// <summary>
/// Facebook通信の共有部分: Graph API の応答文のエラーコードと処理結果、URLエンコード
/// </summary>
public static class SnsSystemFacebook
{
	// 応答文からエラーコードを取得 ({"error":{"code":190,"error_subcode":460,...}}); 細分コードがあればそちら; 無ければ -1
	public static int GetErrorCode( string _text )
	{
		if( string.IsNullOrEmpty( _text ) ) {
			return -1;
		}
		Match m = Regex.Match( _text, "\"error_subcode\"\\s*:\\s*(\\d+)" );
		if( m.Success == false ) {
			m = Regex.Match( _text, "\"code\"\\s*:\\s*(\\d+)" );
		}
		return m.Success ? int.Parse( m.Groups[1].Value ) : -1;
	}

	// Facebookのエラーコード(細分コード)を処理結果へ
	public static SnsCommon.Result GetResult( int _code )
	{
		switch( _code ) {
		case 458:	// User has not authorized the application
			return SnsCommon.Result.Error_Unauthorized;
		case 102:	// API session
		case 459:	// User checkpointed
		case 463:	// Access token expired
		case 464:	// Unconfirmed user
			return SnsCommon.Result.Error_LoginState_AccessToken;
		case 190:	// Invalid OAuth access token
		case 467:	// Invalid access token
			return SnsCommon.Result.Error_InvalidAccessToken;
		case 460:	// Password changed
			return SnsCommon.Result.Error_PasswordChanged;
		case 10:	// Permission denied
			return SnsCommon.Result.Error_PermissionDenied;
		case 1:		// Unknown error, retry
		case 2:		// Service temporarily unavailable
		case 4:		// Application request limit reached
		case 17:	// User request limit reached
		case 341:	// Application limit reached
			return SnsCommon.Result.Error_TemporaryDowntime;
		case 506:	// Duplicate status message
			return SnsCommon.Result.Error_DuplicatePost;
		}
		if( _code >= 200 && _code <= 299 ) {	// Permission errors
			return SnsCommon.Result.Error_PermissionDenied;
		}
		return SnsCommon.Result.Error_Exception;
	}

	// URLのクエリに載せる文字列のエンコード
	public static string UrlEncode( string _text )
	{
		return Uri.EscapeDataString( _text ?? string.Empty );
	}
}
