/*
 * Runs Twitter's OAuth 1.0a sign-in in three steps. _ActivateRequestToken posts a signed request
 * for a request token, and the caller then sends the user to a browser using
 * GetCertificationURLQuary. SetVerifier takes oauth_verifier from the callback address, and
 * _ActivateAccessToken posts the request token and verifier to get the access token and secret.
 * SnsSystemTwitter signs a parameter dictionary and builds the Authorization header from it. Each
 * step reads fields filled by the one before, so they must run in that order.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Twitter認証周り
/// リクエストトークンの取得-ブラウザで認証されるURLの作成-認証時のPINの取得-アクセストークンの取得-までを行う
/// </summary>
public class SnsAuthoTwitter : SnsAutho
{
	const string STR_AUTH = "Authorization";
	const string STR_REQ_TOKEN_URL = "https://api.twitter.com/oauth/request_token";
	const string STR_AUTHORIZE_URL = "https://api.twitter.com/oauth/authorize?oauth_token=";
	const string STR_ACCESS_TOKEN_URL = "https://api.twitter.com/oauth/access_token";
	
	string		m_AppKey;		// アプリケーションキー
	string		m_AppSecret;	// アプリケーションシークレット
	
	string		m_RedirectURI;	// リダイレクトURL
	/// <summary>
	/// Filled by _ActivateRequestToken; read by GetCertificationURLQuary and sent as oauth_token by
	/// _ActivateAccessToken.
	/// </summary>
	string		m_RequestToken;	// リクエスト用トークン

	/// <summary>
	/// Holds the oauth_verifier value taken by SetVerifier.
	/// </summary>
	string		m_PinCode;		// PIN
	string		m_AccessToken;	// トークン
	string		m_AccessSecret;	// トークンと対になるキー

	public SnsAuthoTwitter()
	{
	}

	
	// トークン取得
	public override string GetAccessToken()
	{
		return m_AccessToken;
	}
	public override string GetAccessSecret()
	{
		return m_AccessSecret;
	}

	// ブラウザパラメータ取得
	public override string GetCertificationURLQuary()
	{
		// Before _ActivateRequestToken succeeds the token is null, and this returns just
		// "oauth_token=".
		return "oauth_token=" + m_RequestToken;
	}

	
	//ブラウザから抜けた場合
	public override bool	SetVerifier( string _url )
	{
		SnsCommon.DebugLog( "SetVerifier : " + _url );
		if( _url == null || _url=="" ){
			return false;
		}
		// Twitterは、oauth_tokenとoauth_verifierが飛んでくる

		{
			// oauth_token must be present, but its value is not compared with m_RequestToken; only
			// the verifier is kept.
			Match mactchResult = Regex.Match(_url, "oauth_token=([^&]+)");
			if( mactchResult.Success == false ){
				return false;
			}
		}
		{
			Match mactchResult = Regex.Match(_url, "oauth_verifier=([^&]+)");
			if( mactchResult.Success == false ){
				return false;
			}
			m_PinCode = mactchResult.Groups[1].Value;
		}
		SnsCommon.DebugLog( "成功 \nPinCode : " + m_PinCode + " \n" );
		return true;
			
	}
	
	void	Awake()
	{
	}

	// Use this for initialization
	void Start () {
	}

	
	/// <summary>
	/// Sns認証APIの初期化
	/// </summary>
	/// <param name="_app_key">アプリケーションキー.</param>
	/// <param name="_app_secret">アプリケーションシークレット.未使用のサービスは空のままでよい</param>
	/// <param name="_redirect_uri">認証成功時に飛ばしてほしいURL.アプリによってはブラウザから抜けるフックポイント.</param>
	public void	Setup( string _app_key,string _app_secret ,string _redirect_uri )
	{
		// The base Setup tags this object as Twitter, so GetErrorCodeString prefixes T.
		Setup( Type.Twitter );
		m_AppKey		= _app_key;
		m_AppSecret		= _app_secret;
		
		m_RedirectURI	= _redirect_uri;
		m_RequestToken	= null;
		m_PinCode		= null;
		m_AccessToken	= null;
		m_AccessSecret	= null;
	}

	//	アクションの流れはTwitterの規約に従う
	//	https://dev.twitter.com/docs/auth/implementing-sign-twitter#Requesting
	
	//リクエストトークンを使用して、ユーザをTwitterのサイトにリダイレクト
	protected override IEnumerator _ActivateRequestToken()
	{
		SnsCommon.DebugLog("SnsAuthoTwitter::_ActivateRequestToken");
		m_RequestToken = null;
		m_PinCode = null;

		// oauth_signature is added only after CreateSignature, since OAuth 1.0a leaves the
		// signature out of what is signed; the full set is then sorted and joined into the
		// Authorization header.
		Hashtable header = new Hashtable();
		Dictionary<string,string> param = new Dictionary<string, string>();
		SnsSystemTwitter.AddDefaultOauthParam( param ,m_AppKey,m_AppSecret );
		param.Add("oauth_callback", m_RedirectURI);
		string signature = SnsSystemTwitter.CreateSignature("POST", STR_REQ_TOKEN_URL, param);
		param.Add("oauth_signature",signature);
		header[STR_AUTH] = SnsSystemTwitter.SortAndConnectOauthParam(param);

		// A one-byte body makes WWW send a POST; all OAuth data travels in the header.
		byte[] dummy = new byte[1];
		dummy[0] = 0;
		WWW web = new WWW(STR_REQ_TOKEN_URL, dummy, header);
		
		SnsCommon.DebugLog(web.url + " + " + header[STR_AUTH].ToString());

		// The isDone loop keeps the coroutine waiting frame by frame until the download ends.
		yield return web;
		while(!web.isDone) {
			yield return null;
		}
		
		if( string.IsNullOrEmpty( web.error ) == false ) {
			SnsCommon.DebugLogError("接続失敗 : " + web.error );
			SetCoroutineEnd( Result.Error_Connect ,-1,web.error );
			yield break;
		}
		{
			// リクエストトークン と リクエストトークンシークレットの取得
			m_RequestToken = Regex.Match(web.text, "oauth_token=([^&]+)").Groups[1].Value;
			// A failed Match yields an empty Groups[1].Value rather than null, hence
			// IsNullOrEmpty. The request secret is only logged, never kept.
			string RequestSecret = Regex.Match(web.text, "oauth_token_secret=([^&]+)").Groups[1].Value;
			if( string.IsNullOrEmpty( m_RequestToken ) || string.IsNullOrEmpty( RequestSecret ) ){
				int code = SnsSystemTwitter.GetErrorCode( web.text );
				// Unlike the access-token step, a negative code goes straight to GetResult here.
				SetCoroutineEnd( SnsSystemTwitter.GetResult( code ),code,web.text );
				yield break;
			}
			
			SnsCommon.DebugLog( "成功 \nRequestToken : " + m_RequestToken + " \nRequestSecret : " + RequestSecret + " \n" );
		}

		SetCoroutineEnd( Result.Success ,-1,null );
		yield break;
	}

	
	//PINCodeを使ってアクセストークンを取得
	protected override IEnumerator _ActivateAccessToken()
	{
		SnsCommon.DebugLog("SnsAuthoTwitter::_ActivateAccessToken");
		SnsCommon.DebugLog("PINCode : " + m_PinCode + " \n" );

		// oauth_token and oauth_verifier are signed together with the default parameters.
		Hashtable header = new Hashtable();
		Dictionary<string,string> param = new Dictionary<string, string>();
		SnsSystemTwitter.AddDefaultOauthParam( param ,m_AppKey,m_AppSecret );
		param.Add("oauth_token", m_RequestToken);
		param.Add("oauth_verifier", m_PinCode);
		string signature = SnsSystemTwitter.CreateSignature("POST", STR_ACCESS_TOKEN_URL, param);
		param.Add("oauth_signature",signature);
		header[STR_AUTH] = SnsSystemTwitter.SortAndConnectOauthParam(param);

		byte[] dummy = new byte[1];
		dummy[0] = 0;
		WWW web = new WWW(STR_ACCESS_TOKEN_URL, dummy, header);
		
		SnsCommon.DebugLog(web.url + " + " + header[STR_AUTH].ToString());
		
		yield return web;
		while(!web.isDone) {
			yield return null;
		}
		
		if( string.IsNullOrEmpty( web.error ) == false ) {
			SnsCommon.DebugLogError("接続失敗 : " + web.error );
			SetCoroutineEnd( Result.Error_Connect ,-1,web.error );
			yield break;
		}
		{
			// アクセストークン と アクセストークンシークレット の取得
			m_AccessToken = Regex.Match(web.text, "oauth_token=([^&]+)").Groups[1].Value;
			// Success needs all four of token, secret, user_id and screen_name; the last two are
			// only logged. After a failure m_AccessToken and m_AccessSecret hold whatever matched,
			// possibly empty strings.
			m_AccessSecret = Regex.Match(web.text, "oauth_token_secret=([^&]+)").Groups[1].Value;
			string UserID = Regex.Match(web.text, "user_id=([^&]+)").Groups[1].Value;
			string ScreenName = Regex.Match(web.text, "screen_name=([^&]+)").Groups[1].Value;
			if( string.IsNullOrEmpty( m_AccessToken ) ||
			    string.IsNullOrEmpty( m_AccessSecret ) ||
			    string.IsNullOrEmpty( UserID ) ||
			    string.IsNullOrEmpty( ScreenName ) ){
				int code = SnsSystemTwitter.GetErrorCode( web.text );
				// A negative code means none was found in the body, and it is reported as
				// Error_Unauthorized.
				SetCoroutineEnd( ( code < 0 ) ? Result.Error_Unauthorized : SnsSystemTwitter.GetResult( code ),code,web.text );
				yield break;
			}
			
			SnsCommon.DebugLog( "成功 \nUserID : " + UserID + " \nScreenName : " + ScreenName + " \nAccessToken : " + m_AccessToken + "\nAccessSecret : " + m_AccessSecret);
		}

		SetCoroutineEnd( Result.Success ,-1,null );
		yield break;
	}
}
