/*
 * Posts text, or an image with text, to a Facebook feed through Graph API addresses. The
 * AccessSecret argument fills the id slot of each address, which matches the user id that
 * SnsAuthoFacebook.GetAccessSecret returns. Both coroutines reject bad input, send the request,
 * and then decide the outcome from WWW's error and from SnsSystemFacebook.GetErrorCode on the
 * body.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SnsPostFacebook : SnsPost
{
	/// <summary>
	/// 投稿で用いるURL
	/// </summary>
	const string STR_POST_TEXT_URL = "https://graph.facebook.com/{0}/feed?method=post&access_token={1}&message={2}";
	const string STR_POST_IMAGE_URL ="https://graph.facebook.com/{0}/photos?method=post&access_token={1}&message={2}";
	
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
	public void	Setup( string _app_key,string _app_secret )
	{
		Setup( Type.Facebook );
		m_AppKey		= _app_key;
		m_AppSecret		= _app_secret;
	}
	
	protected override IEnumerator _PostText(string _AccessToken ,string _AccessSecret ,string _Text )
	{
		SnsCommon.DebugLog("AccessToken : " + _AccessToken );
		SnsCommon.DebugLog("AccessSecret : " + _AccessSecret );
		// Null or empty token, id or text, or text over 140 characters, ends at once with
		// Error_Exception and code 999, without a request.
		if( string.IsNullOrEmpty(_AccessToken)
		   || string.IsNullOrEmpty(_AccessSecret)
		   || string.IsNullOrEmpty(_Text)
		   || _Text.Length > 140 )
		{
			SetCoroutineEnd( Result.Error_Exception ,999,null );
			yield break;
		}
		// とりあえず投稿する文を生成
		string url =  string.Format(STR_POST_TEXT_URL,_AccessSecret ,_AccessToken ,SnsSystemFacebook.UrlEncode( _Text ));

		SnsCommon.DebugLog( url );

		// Sent as a GET whose query carries method=post, the token and the message URL-encoded by
		// SnsSystemFacebook.UrlEncode.
		WWW web = new WWW(url);
		
		yield return web;
		while(!web.isDone) {
			yield return null;
		}
		
		if( string.IsNullOrEmpty( web.error ) == false ) {
			SetCoroutineEnd( Result.Error_Connect ,-1 ,web.error );
			yield break;
		}
		{
			// A non-negative code in the body counts as failure even though the transfer worked; a
			// negative one means success.
			int code = SnsSystemFacebook.GetErrorCode( web.text );
			if( code >= 0 ){
				SetCoroutineEnd( SnsSystemFacebook.GetResult(code) ,code,web.text );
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
		// とりあえず投稿する文を生成
		string url = string.Format(STR_POST_IMAGE_URL,_AccessSecret ,_AccessToken ,SnsSystemFacebook.UrlEncode( _Text ));

		SnsCommon.DebugLog( url );

		// The image goes as multipart form data under a fixed file name, which makes this a POST;
		// the message is sent both in the query and as a form field.
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddBinaryData("image", _Data, "InteractiveConsole.png");
		wwwForm.AddField("message", _Text);


		WWW web = new WWW(url ,wwwForm);

		yield return web;
		while(!web.isDone) {
			yield return null;
		}
		
		if( string.IsNullOrEmpty( web.error ) == false ) {
			SetCoroutineEnd( Result.Error_Connect ,-1 ,web.error );
			yield break;
		}
		{
			int code = SnsSystemFacebook.GetErrorCode( web.text );
			if( code >= 0 ){
				SetCoroutineEnd( SnsSystemFacebook.GetResult(code) ,code,web.text );
				yield break;
			}
		}
		
		SetCoroutineEnd( Result.Success ,-1,null );
		yield break;
	}
}
