/*
 * Base for sign-in classes: each Activate call hands the subclass coroutine to CoroutinerStart,
 * which clears the previous result, so callers poll IsCoroutineEnd and then read the outcome from
 * SnsCommon.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Sns認証の共有部分
/// </summary>
public abstract class SnsAutho : SnsCommon
{
	// トークン取得
	public	abstract	string	GetAccessToken();
	public	abstract	string	GetAccessSecret();

	// ブラウザパラメータ取得
	public	abstract	string	GetCertificationURLQuary();

	//ブラウザから抜けた場合
	public	abstract	bool	SetVerifier( string _url );

	protected	abstract	IEnumerator		_ActivateRequestToken();
	protected	abstract	IEnumerator		_ActivateAccessToken();

	public	void	ActivateRequestToken()
	{
		SnsCommon.DebugLog("ActivateRequestToken()");
		CoroutinerStart( _ActivateRequestToken() );
	}

	public	void	ActivateAccessToken()
	{
		SnsCommon.DebugLog("ActivateAccessToken()");
		CoroutinerStart( _ActivateAccessToken() );
	}
}
