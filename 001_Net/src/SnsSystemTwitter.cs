using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Twitter通信の共有部分: OAuth 1.0a のパラメータ・HMAC-SHA1署名・Authorizationヘッダー・エラーコード
/// The secrets travel in the same parameter list (oauth_consumer_secret, oauth_token_secret): they
/// make the signing key and are left out of the signed text and of the header.
/// </summary>
public static class SnsSystemTwitter
{
	const string STR_CONSUMER_SECRET = "oauth_consumer_secret";
	const string STR_TOKEN_SECRET = "oauth_token_secret";

	static readonly Random s_random = new Random();

	// 全リクエスト共通のOAuthパラメータを追加
	public static void AddDefaultOauthParam( Dictionary<string,string> _param ,string _app_key ,string _app_secret )
	{
		string nonce;
		lock( s_random ) {
			nonce = s_random.Next().ToString("x8") + s_random.Next().ToString("x8");
		}
		_param.Add("oauth_consumer_key", _app_key);
		_param.Add("oauth_nonce", nonce);
		_param.Add("oauth_signature_method", "HMAC-SHA1");
		_param.Add("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString());
		_param.Add("oauth_version", "1.0");
		_param.Add(STR_CONSUMER_SECRET, _app_secret);
	}

	// 署名の作成 (Base64(HMAC-SHA1(鍵, メソッド&URL&パラメータ)))
	public static string CreateSignature( string _method ,string _url ,Dictionary<string,string> _param )
	{
		List<string> pairs = new List<string>();
		foreach( KeyValuePair<string,string> kv in _param ) {
			if( kv.Key == STR_CONSUMER_SECRET || kv.Key == STR_TOKEN_SECRET || kv.Key == "oauth_signature" ) {
				continue;
			}
			pairs.Add( Escape( kv.Key ) + "=" + Escape( kv.Value ) );
		}
		pairs.Sort( string.CompareOrdinal );
		string text = _method.ToUpperInvariant() + "&" + Escape( _url ) + "&" + Escape( string.Join( "&", pairs.ToArray() ) );
		string key = Escape( Get( _param, STR_CONSUMER_SECRET ) ) + "&" + Escape( Get( _param, STR_TOKEN_SECRET ) );
		using( HMACSHA1 hmac = new HMACSHA1( Encoding.UTF8.GetBytes( key ) ) ) {
			return Convert.ToBase64String( hmac.ComputeHash( Encoding.UTF8.GetBytes( text ) ) );
		}
	}

	// Authorizationヘッダーの値 (OAuth k="v", ... をキー順に; oauth_ 以外と秘密鍵は含めない)
	public static string SortAndConnectOauthParam( Dictionary<string,string> _param )
	{
		List<string> keys = new List<string>();
		foreach( string key in _param.Keys ) {
			if( key.StartsWith( "oauth_" ) && key != STR_CONSUMER_SECRET && key != STR_TOKEN_SECRET ) {
				keys.Add( key );
			}
		}
		keys.Sort( string.CompareOrdinal );
		StringBuilder sb = new StringBuilder( "OAuth " );
		for( int i = 0; i < keys.Count; i++ ) {
			if( i > 0 ) {
				sb.Append( ", " );
			}
			sb.Append( Escape( keys[i] ) ).Append( "=\"" ).Append( Escape( _param[keys[i]] ) ).Append( '"' );
		}
		return sb.ToString();
	}

	// 応答文からエラーコードを取得 ({"errors":[{"code":187,...}]} か <error code="32">); 無ければ -1
	public static int GetErrorCode( string _text )
	{
		if( string.IsNullOrEmpty( _text ) ) {
			return -1;
		}
		Match m = Regex.Match( _text, "\"code\"\\s*:\\s*(\\d+)|\\scode=\"(\\d+)\"" );
		if( m.Success == false ) {
			return -1;
		}
		return int.Parse( m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value );
	}

	// Twitterのエラーコードを処理結果へ
	public static SnsCommon.Result GetResult( int _code )
	{
		switch( _code ) {
		case 32:	// Could not authenticate you
		case 135:	// Timestamp out of bounds
		case 215:	// Bad authentication data
			return SnsCommon.Result.Error_Unauthorized;
		case 326:	// Account temporarily locked, log in to unlock
			return SnsCommon.Result.Error_LoginState_AccessToken;
		case 89:	// Invalid or expired token
			return SnsCommon.Result.Error_InvalidAccessToken;
		case 64:	// Account suspended
		case 220:	// Credentials do not allow access
		case 261:	// Application cannot perform write actions
			return SnsCommon.Result.Error_PermissionDenied;
		case 88:	// Rate limit exceeded
		case 130:	// Over capacity
		case 131:	// Internal error
			return SnsCommon.Result.Error_TemporaryDowntime;
		case 185:	// Over daily status update limit
		case 187:	// Status is a duplicate
			return SnsCommon.Result.Error_DuplicatePost;
		case 186:	// Status is over 140 characters
			return SnsCommon.Result.Error_CharactersOver;
		}
		return SnsCommon.Result.Error_Exception;
	}

	// RFC 3986 のパーセントエンコード (英数字と -._~ 以外を UTF-8 の %XX に)
	static string Escape( string _s )
	{
		StringBuilder sb = new StringBuilder();
		foreach( byte b in Encoding.UTF8.GetBytes( _s ?? string.Empty ) ) {
			if( ( b >= 'A' && b <= 'Z' ) || ( b >= 'a' && b <= 'z' ) || ( b >= '0' && b <= '9' ) || b == '-' || b == '.' || b == '_' || b == '~' ) {
				sb.Append( (char)b );
			} else {
				sb.Append( '%' ).Append( b.ToString( "X2" ) );
			}
		}
		return sb.ToString();
	}

	static string Get( Dictionary<string,string> _param ,string _key )
	{
		string value;
		return _param.TryGetValue( _key, out value ) ? value : null;
	}
}
