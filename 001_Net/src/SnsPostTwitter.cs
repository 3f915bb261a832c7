/*
 * Posts a status, or a status with a PNG, to Twitter's v1.1 endpoints, signed with OAuth 1.0a. The
 * signing uses the app key and secret from Setup and the user's token and secret. Each coroutine
 * checks its input, builds a WWWForm, and signs a parameter dictionary with SnsSystemTwitter. The
 * signed header is set into the form's own headers and posted. A transport error, an iOS
 * FileNotFoundException error or a code found in the body marks failure.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Twitter投稿周り
///認証用のトークンでヘッダーを作成して投稿するのみ
/// </summary>
public class SnsPostTwitter : SnsPost
{
	/// <summary>
	/// 投稿で用いるURL
	/// </summary>
	const string STR_AUTH = "Authorization";
	const string STR_POST_TEXT_URL = "https://api.twitter.com/1.1/statuses/update.json";
	const string STR_POST_IMAGE_URL= "https://api.twitter.com/1.1/statuses/update_with_media.json";
	
	string		m_AppKey;		// アプリケーションキー
	string		m_AppSecret;	// アプリケーションシークレット
	
	void	Awake()
	{
	}

	// Use this for initialization
	void Start () {
	}

	/// <summary>
	/// Sns投稿APIの初期化
	/// </summary>
	/// <param name="_app_key">アプリケーションキー.</param>
	/// <param name="_app_secret">アプリケーションシークレット.未使用のサービスは空のままでよい</param>
	public void	Setup( string _app_key, string _app_secret )
	{
		Setup( Type.Twitter );
		m_AppKey		= _app_key;
		m_AppSecret		= _app_secret;
	}
	
	protected override IEnumerator _PostText(string _AccessToken ,string _AccessSecret ,string _Text )
	{
		SnsCommon.DebugLog("AccessToken : " + _AccessToken );
		SnsCommon.DebugLog("AccessSecret : " + _AccessSecret );
		// Null or empty credentials or text, or text over 140 characters, end with Error_Exception
		// and code 999 before any request.
		if( string.IsNullOrEmpty(_AccessToken)
		   || string.IsNullOrEmpty(_AccessSecret)
		   || string.IsNullOrEmpty(_Text)
		   || _Text.Length > 140 )
		{
			SetCoroutineEnd( Result.Error_Exception ,999,null );
			yield break;
		}
		// とりあえず投稿する文を生成
		WWWForm form = new WWWForm();
		form.AddField("status",_Text);
		Hashtable header = new Hashtable();
		// The new Hashtable is replaced by the form's headers, keeping the content type WWWForm
		// set for its body.
		header = form.headers;
		Dictionary<string,string> param = new Dictionary<string, string>();
		SnsSystemTwitter.AddDefaultOauthParam( param ,m_AppKey ,m_AppSecret );
		param.Add("oauth_token", _AccessToken);
		param.Add("oauth_token_secret", _AccessSecret);
		// status is signed because form-encoded body fields belong in an OAuth 1.0a signature.
		param.Add("status", _Text);
		string signature = SnsSystemTwitter.CreateSignature( "POST",STR_POST_TEXT_URL,param );
		param.Add( "oauth_signature",signature );
		header[STR_AUTH] = SnsSystemTwitter.SortAndConnectOauthParam( param );
		
		WWW web = new WWW(STR_POST_TEXT_URL ,form.data ,header);
		
		SnsCommon.DebugLog(web.url);
		
		yield return web;
		while(!web.isDone) {
			yield return null;
		}
		
		// An error containing FileNotFoundException is reported as Error_TemporaryDowntime with
		// code 0 (T000); any other transport error becomes Error_Connect with -1.
		if( string.IsNullOrEmpty( web.error ) == false ) {
			// IOS上でpending状態のものをファイル読み込みし場所が分からない際FileNotFoundExceptionが出る
			if( web.error.IndexOf("FileNotFoundException") >= 0 ){
				SetCoroutineEnd( Result.Error_TemporaryDowntime ,0 ,web.error );
			} else {
				SetCoroutineEnd( Result.Error_Connect ,-1 ,web.error );
			}
			yield break;
		}
		{
			// A non-negative code in the body means failure; a negative one means success.
			int code = SnsSystemTwitter.GetErrorCode( web.text );
			if( code >= 0 ){
				SetCoroutineEnd( SnsSystemTwitter.GetResult(code) ,code,web.text );
				yield break;
			}
		}
		
		SetCoroutineEnd( Result.Success ,-1,null );
		yield break;
	}
	
	protected override IEnumerator _PostImage(string _AccessToken ,string _AccessSecret ,string _Text ,byte[] _Data )
	{
		SnsCommon.DebugLog("AccessToken : " + _AccessToken );
		SnsCommon.DebugLog("AccessSecret : " + _AccessSecret );
		if( string.IsNullOrEmpty(_AccessToken)
		   || string.IsNullOrEmpty(_AccessSecret)
		   || string.IsNullOrEmpty(_Text)
		   || _Text.Length > 140 )
		{
			SetCoroutineEnd( Result.Error_Exception ,999,null );
			yield break;
		}
		WWWForm form = new WWWForm();
		form.AddField("status",_Text);
		// The image goes as the media[] part with a fixed file name and type image/png.
		form.AddBinaryData("media[]", _Data, "media.png", "image/png");

		Hashtable header = new Hashtable();
		header = form.headers;
		// Only OAuth fields are signed here, because OAuth 1.0a leaves multipart body fields out
		// of the signature.
		Dictionary<string,string> param = new Dictionary<string, string>();
		SnsSystemTwitter.AddDefaultOauthParam( param ,m_AppKey ,m_AppSecret );
		param.Add("oauth_token", _AccessToken);
		param.Add("oauth_token_secret", _AccessSecret);

		// 署名用
		string signature = SnsSystemTwitter.CreateSignature( "POST",STR_POST_IMAGE_URL,param );
		param.Add( "oauth_signature",signature );
		header[STR_AUTH] = SnsSystemTwitter.SortAndConnectOauthParam( param );

		WWW web = new WWW(STR_POST_IMAGE_URL ,form.data ,header);

		SnsCommon.DebugLog(web.url);

		yield return web;
		while(!web.isDone) {
			yield return null;
		}
		
		if( string.IsNullOrEmpty( web.error ) == false ) {
			// IOS上でpending状態のものをファイル読み込みし場所が分からない際FileNotFoundExceptionが出る
			if( web.error.IndexOf("FileNotFoundException") >= 0 ){
				SetCoroutineEnd( Result.Error_TemporaryDowntime ,0 ,web.error );
			} else {
				SetCoroutineEnd( Result.Error_Connect ,-1 ,web.error );
			}
			yield break;
		}
		{
			int code = SnsSystemTwitter.GetErrorCode( web.text );
			if( code >= 0 ){
				SetCoroutineEnd( SnsSystemTwitter.GetResult(code) ,code,web.text );
				yield break;
			}
		}
		
		SetCoroutineEnd( Result.Success ,-1,null );
		yield break;
	}
}
