/*
 * A fake IHttpClient that never touches the network. send logs the request, hands it to the
 * optional onSend hook, builds a fixed 200 response whose body is an empty outputs JSON object,
 * and delivers it to the request's responseCallback two frames later through a coroutine. The
 * coroutine runs on the MonoBehaviour stored by SetMonoBehaviour, so send is only usable after
 * TestHttpClient.Awake has passed the host in.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using libgss;

//////////////////////////////////////////////////////////////////////////////
///	テスト用のHttpクライアントの実装
//////////////////////////////////////////////////////////////////////////////
public class TestHttpClientImpl : IHttpClient
{
	// MonoBehaviour
	private UnityEngine.MonoBehaviour m_mono = null;

	// HTTPリクエスト時用のコールバック
	public Action<libgss.HttpRequest> onSend = null;

	///--------------------------------------------------------------------------
    /// 実行
    ///--------------------------------------------------------------------------
    internal void SetMonoBehaviour(UnityEngine.MonoBehaviour _mono)
    {
    	this.m_mono = _mono;

		if (this.m_mono != null)
		{

		}
    }
    
	///--------------------------------------------------------------------------
	///	通信実行
	///--------------------------------------------------------------------------
	public void send(libgss.HttpRequest _request)
	{
		///@memo 送られた内容をログ出力
		string str = "###[send] url=>" + _request.url
					+ "\n###[send] type=>" + _request.requestType
					+ "\n###[send] tag=>" + _request.requestTag
					+ "\n###[send] data=>" + _request.requestData;
		Debug.Log(str);

		///@note リクエスト時のコールバック
		if (this.onSend != null)
		{
			// The hook runs synchronously before responseCallback is read, so a hook that replaces
			// the callback on the request changes where the fake response goes.
			this.onSend(_request);
		}

		///@memo レスポンスを生成
		var res = new libgss.HttpResponse();
		res.responseCode = 200;
		res.responseData = "{\"outputs\":{}}";
		res.responseErrorBuffer = string.Empty;

		///@note 一定時間をおいて返却
		this.m_mono.StartCoroutine(
							this.DelayCallback(res, _request.responseCallback));

	}


	///--------------------------------------------------------------------------
	/// レスポンス返却
	///--------------------------------------------------------------------------
	private IEnumerator DelayCallback(libgss.HttpResponse _res,
														Action<libgss.HttpResponse> _cb)
	{
		// Yielding null twice defers the callback by two frames, so callers always receive the
		// response asynchronously rather than from inside send.
		yield return null;

		yield return null;

		///@memo レスポンスを返却
		if (_cb != null)
		{
			_cb(_res);
		}
	}
}
