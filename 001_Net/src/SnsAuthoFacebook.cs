/*
 * Signs a user in through Facebook's OAuth dialog and ends with an access token and the user's id.
 * Setup stores the app key, secret, scope and redirect address and clears earlier results.
 * _ActivateRequestToken makes no request, because the dialog runs in a browser; SetVerifier then
 * takes the code parameter from the address the browser returns to. _ActivateAccessToken must come
 * after that. It trades the code for a token, exchanges that token via fb_exchange_token, asks for
 * the user's id, and reports through SetCoroutineEnd, stopping at the first step that fails.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class SnsAuthoFacebook : SnsAutho
{
	const string STR_AUTHORIZE_QUERY =		"client_id={0}&redirect_uri={1}&scope={2}";
	const string STR_AUTHORIZE_URL =		"https://m.facebook.com/dialog/oauth?client_id={0}&redirect_uri={1}&scope={2}";
	const string STR_USER_ACCESS_TOKEN_2H_URL =	"https://graph.facebook.com/oauth/access_token?client_id={0}&client_secret={1}&redirect_uri={2}&code={3}";
	const string STR_USER_ACCESS_TOKEN_2M_URL =	"https://graph.facebook.com/oauth/access_token?client_id={0}&client_secret={1}&grant_type=fb_exchange_token&fb_exchange_token={2}";
	const string STR_USER_INFOMATION_URL =	"https://graph.facebook.com/me?access_token={0}";
	const string STR_APP_ACCESS_TOKEN_URL =	"https://graph.facebook.com/oauth/access_token?client_id={0}&client_secret={1}&grant_type=client_credentials";
	
	string		m_AppKey;		// アプリケーションキー
	string		m_AppSecret;	// アプリケーションシークレット


	string		m_Scope;		// スコープ
	string		m_RedirectURI;	// リダイレクトURL
	string		m_RequestCode;	// リクエスト用トークン

	string		m_AccessToken;	// トークン
	string		m_AccessUserID;	// ユーザーＩＤ

	public SnsAuthoFacebook()
	{
	}
	
	// トークン取得
	public override string GetAccessToken()
	{
		return m_AccessToken;
	}
	/// <summary>
	/// For this service the second credential is the user id found by _ActivateAccessToken.
	/// </summary>
	public override string GetAccessSecret()
	{
		return m_AccessUserID;
	}

	// ブラウザパラメータ取得
	public override string GetCertificationURLQuary()
	{
		// Same query as in STR_AUTHORIZE_URL without the host part; the values are inserted as
		// given, with no URL encoding.
		return string.Format(STR_AUTHORIZE_QUERY, m_AppKey, m_RedirectURI, m_Scope);
	}
	
	//ブラウザから抜けた場合
	public override bool	SetVerifier( string _url )
	{
		SnsCommon.DebugLog( "SetVerifier : " + _url );
		if( _url == null || _url=="" ){
			return false;
		}
		{
			// An address carrying error= counts as failure even if it also carries code=.
			Match mactchResult = Regex.Match(_url, "error=([^&]+)");
			if( mactchResult.Success == true ){
				return false;
			}
		}
		{
			// [^&]+ takes the value up to the next parameter, e.g. ?code=AB12&state=x yields AB12.
			Match mactchResult = Regex.Match(_url, "code=([^&]+)");
			if( mactchResult.Success == false ){
				return false;
			}
			m_RequestCode = mactchResult.Groups[1].Value;
		}

		SnsCommon.DebugLog( "成功 \nRequestCode : " + m_RequestCode + " \n" );

		return true;
			
	}
	
	void	Awake()
	{
	}

	// Use this for initialization
	void Start () {
	}

	
	/// <summary>
	/// The base Setup tags this object as Facebook, so GetErrorCodeString prefixes F; tokens from
	/// any earlier sign-in are cleared.
	/// </summary>
	public void	Setup( string _app_key,string _app_secret ,string _scope ,string _redirect_uri )
	{
		Setup( Type.Facebook );
		m_AppKey		= _app_key;
		m_AppSecret		= _app_secret;
		
		m_Scope			= _scope;
		m_RedirectURI	= _redirect_uri;
		m_RequestCode	= null;
		m_AccessToken	= null;
		m_AccessUserID	= null;
	}
	
	protected override IEnumerator _ActivateRequestToken()
	{
		SnsCommon.DebugLog("SnsAuthoFacebook::_ActivateRequestToken");
		m_RequestCode = null;

		// The address is only logged; the caller opens the browser with GetCertificationURLQuary,
		// and the coroutine ends at once with Success.
		string url = string.Format( STR_AUTHORIZE_URL, m_AppKey, m_RedirectURI, m_Scope );
		
		SnsCommon.DebugLog( url );

		// こっちはブラウザで起動するので通信しない
		SetCoroutineEnd( Result.Success ,-1,null );
		yield break;
	}

	
	protected override IEnumerator _ActivateAccessToken()
	{
		SnsCommon.DebugLog("SnsAuthoFacebook::_ActivateAccessToken");

		
// ユーザのアクセストークンを取得する ------------------------------
		string url = string.Format( STR_USER_ACCESS_TOKEN_2H_URL, m_AppKey, m_AppSecret, m_RedirectURI, m_RequestCode );
		
		SnsCommon.DebugLog( "Get 2H Token : " + url );

		// yield return hands the request to the driving Coroutiner, and the isDone loop keeps the
		// coroutine waiting frame by frame until the download ends.
		WWW web = new WWW(url);
		
		yield return web;
		while(!web.isDone) {
			yield return null;
		}
		
		// Transport errors end with Error_Connect and code -1.
		if( string.IsNullOrEmpty( web.error ) == false ) {
			SetCoroutineEnd( Result.Error_Connect ,-1,web.error );
			yield break;
		}
		{
			// あくせすとーくん と 期限　の取得
			Match mactchResult = Regex.Match(web.text, "access_token=([^&]+)&expires=([^&]+)");
			// The body must read like access_token=XYZ&expires=5183999, with expires directly
			// after the token. Otherwise the body goes to SnsSystemFacebook.GetErrorCode: a
			// negative code becomes Error_Unauthorized, and a non-negative one is mapped by
			// GetResult.
			if( mactchResult.Success == false ){
				int code = SnsSystemFacebook.GetErrorCode( web.text );
				SetCoroutineEnd( ( code < 0 ) ? Result.Error_Unauthorized : SnsSystemFacebook.GetResult( code ),code,web.text );
				yield break;
			}
			// From here m_RequestCode carries the token rather than the dialog code.
			m_RequestCode = mactchResult.Groups[1].Value;
		}
		SnsCommon.DebugLog( "２時間トークン取得成功 \nRequestCode : " + m_RequestCode + " \n" );


		
// ユーザのアクセストークンを取得する ------------------------------
		string a = string.Format( STR_USER_ACCESS_TOKEN_2M_URL, m_AppKey, m_AppSecret, m_RequestCode );
		
		SnsCommon.DebugLog( "Get 2M Token : " + a );

		// The token from the first step is sent as fb_exchange_token.
		WWW w = new WWW(a);
		
		yield return w;
		while(!w.isDone) {
			yield return null;
		}
		
		if( string.IsNullOrEmpty( w.error ) == false ) {
			SetCoroutineEnd( Result.Error_Connect ,-1,w.error );
			yield break;
		}
		{
			// あくせすとーくん と 期限　の取得
			Match mactchResult = Regex.Match(w.text, "access_token=([^&]+)&expires=([^&]+)");
			if( mactchResult.Success == false ){
				int code = SnsSystemFacebook.GetErrorCode( w.text );
				SetCoroutineEnd( ( code < 0 ) ? Result.Error_Unauthorized : SnsSystemFacebook.GetResult( code ),code,w.text );
				yield break;
			}
			// m_RequestCode now holds the exchanged token, used for the /me request and finally
			// copied to m_AccessToken.
			m_RequestCode = mactchResult.Groups[1].Value;
		}
		SnsCommon.DebugLog( "２ヶ月トークン取得成功 \nRequestCode : " + m_RequestCode + " \n" );

// ユーザーIDの取得 ------------------------------
		string b = string.Format( STR_USER_INFOMATION_URL, m_RequestCode );
		
		SnsCommon.DebugLog( "Get User ID : " + b );

		WWW www = new WWW(b);
		
		yield return www;
		while(!www.isDone) {
			yield return null;
		}
		
		if( string.IsNullOrEmpty( www.error ) == false ) {
			SetCoroutineEnd( Result.Error_Connect ,-1,www.error );
			yield break;
		}
		{
			// Removes quotes and spaces and turns commas into ampersands so a body like {"id":
			// "123", ...} reads id:123& and [^&}]+ takes the value up to the next field or the
			// closing brace.
			string c = www.text.Replace( "\"" ,string.Empty ).Replace( " ",string.Empty ).Replace( "," ,"&" );
			// ユーザIDの取得
			Match mactchResult = Regex.Match(c, "id:([^&}]+)");
			// Error decoding uses the raw body, not the stripped copy.
			if( mactchResult.Success == false ){
				int code = SnsSystemFacebook.GetErrorCode( www.text );
				SetCoroutineEnd( ( code < 0 ) ? Result.Error_Unauthorized : SnsSystemFacebook.GetResult( code ),code,www.text );
				yield break;
			}
			m_AccessUserID = mactchResult.Groups[1].Value;
		}
		// m_AccessToken is assigned only after all three requests succeed; after any earlier
		// failure it keeps its previous value, null right after Setup.
		SnsCommon.DebugLog( "ユーザーID取得成功 \nAccessUserID : " + m_AccessUserID + " \n" );


		
// トークンの取得 ------------------------------
		m_AccessToken = m_RequestCode;
		SnsCommon.DebugLog( "トークン取得成功 \nAccessToken : " + m_AccessToken + " \n" );

		SetCoroutineEnd( Result.Success ,-1,null );
		yield break;
	}
}
