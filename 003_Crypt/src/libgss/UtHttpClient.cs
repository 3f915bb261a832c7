using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using libgss;


/// <summary>
/// TIMEOUT is set when the wait ends before WWW finishes; HTTP_OK is also assigned when no status
/// was obtained and WWW reports no error.
/// </summary>
public class UtHttpCode
{
    public static readonly int HTTP_OK = 200;
    public static readonly int TIMEOUT = 2;
}

////////////////////////////////////////////////////////////////////////////////
/// WWWを使ったHTTPクライアント
////////////////////////////////////////////////////////////////////////////////
public class UtHttpClient : MonoBehaviour
{
    /// <summary>
    /// The request count seen at the previous Update; comparing it with the current count detects
    /// transitions to and from zero.
    /// </summary>
    private int m_lastCount = 0;
    private libgss.UtHttpClientImpl m_impl = new libgss.UtHttpClientImpl();


	///--------------------------------------------------------------------------
	/// 開始
	///--------------------------------------------------------------------------
	void Awake()
	{
        ///@note UtHttpClientImplへMonoBehaviourを渡しておく
        m_impl.SetMonoBehaviour(this);
	}


	///--------------------------------------------------------------------------
	/// 終了
	///--------------------------------------------------------------------------
	void OnDestroy()
	{
		// Once the host is cleared, send on any remaining reference to the impl returns at once
		// without sending.
		m_impl.ResetMonoBehaviour();
		m_impl = null;
	}

	///--------------------------------------------------------------------------
	/// 実装のインスタンスを取得
	///--------------------------------------------------------------------------
	public libgss.UtHttpClientImpl GetImplInstance()
	{
		return m_impl;
	}

	///--------------------------------------------------------------------------
	/// 更新
	///--------------------------------------------------------------------------
	void Update()
	{
		///@note リクエストの有無を判定
		if (m_lastCount != m_impl.RequestCount)
		{
			// A rise from 0 shows the indicator and a drop to 0 hides it; changes between nonzero
			// counts, e.g. 1 to 2, only update m_lastCount.
			if (m_lastCount == 0)
			{
				NowLoading.Show(true);
			}else
			if (m_impl.RequestCount == 0)
			{
				NowLoading.Hide(true);
			}
			m_lastCount = m_impl.RequestCount;
		}
	}

}

////////////////////////////////////////////////////////////////////////////////
/// WWWを使ったHTTPクライアント
////////////////////////////////////////////////////////////////////////////////
namespace libgss
{
    public class UtHttpClientImpl : IHttpClient
    {
		// MonoBehaviour
		private UnityEngine.MonoBehaviour m_mono = null;

        ///使うヘッダー
        struct HeaderParse
		{
			public string key;
			public Action<string, HttpResponse> func;
		}
			
		/// <summary>
		/// Maps response header names to parsers, and both entries use headerParseSTATUS;
		/// ParseHttpHedaer runs the first entry whose key compares equal.
		/// </summary>
		private HeaderParse[] m_headerParseList = new HeaderParse[] {
			new HeaderParse() { key = "STATUS", func = headerParseSTATUS },
			new HeaderParse() { key = "NULL", func = headerParseSTATUS },
		};


		/// <summary>
		/// Incremented by send after the coroutine is started, and decremented once in the
		/// completion handler on either the timeout path or the normal path.
		/// </summary>
		private int m_requestCount = 0;


	    ///--------------------------------------------------------------------------
		/// リクエスト数を返却
		///--------------------------------------------------------------------------
		public int RequestCount { get { return m_requestCount; } }


        ///--------------------------------------------------------------------------
        /// 実行
        ///--------------------------------------------------------------------------
        internal void SetMonoBehaviour(UnityEngine.MonoBehaviour _mono)
        {
        	m_mono = _mono;
        }


        ///--------------------------------------------------------------------------
        /// リセット
        ///--------------------------------------------------------------------------
        internal void ResetMonoBehaviour()
        {
        	m_mono = null;
        }

        ///--------------------------------------------------------------------------
        /// 送出
        ///--------------------------------------------------------------------------
        public void send(HttpRequest _request)
        {
			// With no host component no coroutine can run, so the request is dropped and its
			// callback is never invoked.
			if (m_mono == null)
			{
				return;
			}


			///@note WWW呼び出し時の情報を生成
			UnityEngine.WWW www = null;
			bool isRequestTypePost = _request.requestType == HttpRequest.RequestType.POST;
			if (isRequestTypePost)
			{
				var wwwForm = new UnityEngine.WWWForm();
				
				// Headers are copied into a Hashtable for the WWW constructor; null headers stay
				// null.
				var headers = _request.headers;
				Hashtable headerTable = null;
				if (headers != null)
				{
					headerTable = new Hashtable(headers);
				}
				
				byte[] convertedData = System.Text.Encoding.UTF8.GetBytes(
																	_request.requestData);
				www = new UnityEngine.WWW(_request.url, convertedData, headerTable);

			}else
			{
				// requestData is appended after '?' unchanged, so it must already be a valid query
				// string; an empty requestData leaves a trailing '?'.
				www = new UnityEngine.WWW(_request.url + "?" + _request.requestData);

			}

			///@note リクエスト
			m_mono.StartCoroutine(new CoroutineTask(waitSend(www)).OnComplete((x) => 
			{
				var res = new HttpResponse();

				//----
				/// 死活判定
				//----
				if (!www.isDone)
				{
					//----
					/// 殺す
					//----
					www.Dispose();
					// WWW still running here means waitSend used up its 30 second budget, so the
					// request is disposed and reported as TIMEOUT with no body or error text.
					www = null;
					res.responseCode = UtHttpCode.TIMEOUT;
					
					//----
					/// リクエスト数を減らす
					//----
					m_requestCount--;

					//----
					/// コールバック
					//----
					if (_request.responseCallback != null)
					{
						_request.responseCallback(res);
					}
					
					// Returning here skips the normal path, so this request decrements the counter
					// only once.
					return;
				}


				//----
				/// レスポンスヘッダーを解析
				//----
				ParseHttpHedaer(res, www);
				if (res.responseCode < 0 )
				{
					//----
					/// サーバーエラー等
					//----
					///@note http://forum.unity3d.com/threads/unitywebrequest-instead-of-www-for-getting-http-status-codes.268123/
					if (string.IsNullOrEmpty(www.error))
					{
						///@memo エラーが存在しなければ正常
						res.responseCode = UtHttpCode.HTTP_OK;
						
					}else
					{
						///@memo リクエストがキャンセルされた時もここに入る
						
						///@note Unity5.4以降はヘッダー解析が行われない時があるため
						///WWW.errorでエラーの解析
						headerParseSTATUS(www.error, res);

						///@memo ヘッダー解析後も0の場合は不正とする
						if (res.responseCode == 0)
						{
							// If the error text yields no three-digit code, parsing gives 0, which
							// becomes -1 so the negative-code handling below applies.
							res.responseCode = -1;
						}
						
					}

				}


				//----
				/// レスポンスボディを解析
				//----
				if (www.bytes != null)
				{
					// The body is decoded even on errors, because the rejection check below reads
					// a JSON reason from it.
					res.responseData = System.Text.Encoding.UTF8.GetString(www.bytes);
				}


				//----
				/// エラー時
				//----
				if (res.responseCode != UtHttpCode.HTTP_OK)
				{
					///@memo サーバーから接続を拒絶された時の独自処理
					if (res.responseCode < 0 && !string.IsNullOrEmpty(res.responseData))
					{
						// Only for negative codes: a body such as {"reason":"new_client_released"}
						// maps to NewClientHasReleased, and any other body keeps the negative
						// code.
						JSONObject json = JSONObject.parse(res.responseData);
						if ((json != null) && json.available)
						{
							JSONObject resReason = json.get("reason");
							if ((resReason != null))
							{
								///@note 新しいクライアントが公開されたため切断
								if (string.Compare(resReason.toString(), "new_client_released") == 0)
								{
									res.responseCode = libGSSCode.NewClientHasReleased;
								}
							}
						}
					}

					res.responseErrorBuffer = www.error;
				}
				
				
				
				//----
				/// リクエスト数を減らす
				//----
				m_requestCount--;
				
				//----
				/// コールバック
				//----
				if (_request.responseCallback != null)
				{
					// The callback runs before the WWW is disposed, and it receives only the
					// fields copied into the response.
					_request.responseCallback(res);
				}
				
				www.Dispose();
				www = null;

			}));

			///@note リクエストが発行された
			m_requestCount++;
        }

        ///--------------------------------------------------------------------------
        /// 送出
        ///--------------------------------------------------------------------------
        private IEnumerator waitSend(UnityEngine.WWW _www)
        {
			// Counts real time, unaffected by Time.timeScale, against a 30 second budget by
			// subtracting the realtimeSinceStartup difference each frame. At 60 fps each pass
			// subtracts about 0.0167 s, so roughly 1800 frames pass before the loop gives up.
			float pre_frame_time = Time.realtimeSinceStartup;

			float remainTime = 30f;
	        while (!_www.isDone && 0 < remainTime)
	        {
	            float spend_time = Time.realtimeSinceStartup - pre_frame_time;
	            pre_frame_time = Time.realtimeSinceStartup;
	
	            remainTime -= spend_time;
	
	
	            yield return null;
	        }
        }

        /// <summary>
        /// For each response header, runs the parser of the first list entry with the same name;
        /// headers with no entry are ignored.
        /// </summary>
        private void ParseHttpHedaer(HttpResponse _res, UnityEngine.WWW _www)
        {
			/// ヘッダーを解析
			foreach (var element in _www.responseHeaders)
			{
				foreach (var header in m_headerParseList)
				{
					if (string.Compare(element.Key, header.key) == 0)
					{
						header.func.Invoke(element.Value, _res);
						break;
					}
				}
			}
        }
        
        private static void headerParseSTATUS(string _value, HttpResponse _response)
        {
			///すで解析されていた場合は以降の解析はしない
            if( _response.responseCode != -1 )
            {
                return;
            }

			// Authentication failure texts map to AuthorizationFailed before any numeric code is
			// searched for.
			bool isFailedAuth = 0 <= _value.IndexOf("No authentication challenges found") || 0 <= _value.IndexOf("Received authentication challenge is null");
	        if( isFailedAuth )
	        {
	            Debug.Log( "libGSSCode.AuthorizationFailed" );
	            _response.responseCode = libGSSCode.AuthorizationFailed;
	            return;
	        }


			var err_code_str = "0";
			// Takes the first three digits followed by whitespace: "HTTP/1.1 404 Not Found" gives
			// 404, since "1.1" is not three digits. With no match the code stays "0".
			var rege = new System.Text.RegularExpressions.Regex("([0-9]{3})\\s+");
			var match = rege.Match(_value);

			if( match != null && match.Success && 2 <= match.Groups.Count)
			{
				err_code_str = match.Groups[1].Value;
			}

			try
			{
				_response.responseCode = Int32.Parse(err_code_str);

			}catch(Exception)
			{

				///@note 不明なエラーと解釈
				_response.responseCode = -1;
			}
		}
		
	} // class UtHttpClientImpl
	
} // namespace libgss
