/*
 * Sends calls to four uds_*_pfdata endpoints as HTTP GET requests and turns the replies into
 * response objects. send builds each query from values held by Network.instance and hands it to
 * HttpClient with onReceiveResponse as the callback. That callback parses the JSON body into a
 * PFApiResponse. The result is either pushed to a callback set with setCallback or kept until it
 * is polled once through getResponseIfFinished. Response and libGSSCode supply the shared 2xx
 * success test and the status codes.
 */
namespace libgss {
	using System;
	
	public class PFApiRequest : Request {
		/// <summary>
		/// Member names are sent verbatim as the last path segment of the URL, so renaming one
		/// changes the endpoint that is called.
		/// </summary>
		public enum RequestApi {
			uds_init_pfdata = 0,
			uds_new_pfdata,
			uds_replace_pfdata,
			uds_del_pfdata,
		}
		
	
		private Action<libgss.PFApiResponse> m_onReceive = null;
		private bool m_finish = false;
		private libgss.PFApiResponse m_response = null;
		private PFApiRequest.RequestApi m_api = PFApiRequest.RequestApi.uds_init_pfdata;
	
		public PFApiRequest(PFApiRequest.RequestApi _api)
		{
			m_finish = false;
			m_onReceive = null;
			m_response = null;
			m_api = _api;
		}
	
		private string url
		{
			get
			{
				// For example, uds_new_pfdata becomes the root URL plus "/api/v1/uds_new_pfdata".
				return Network.instance.pfsslApiRootUrl + "/api/v1/" + m_api.ToString();
			}
		}
	
		public void setCallback(Action<libgss.PFApiResponse> _callback)
		{
			m_onReceive = _callback;
		}
	
		/// <summary>
		/// Returns null until onReceiveResponse has finished, and always null while a callback is
		/// set, because the callback has already taken the response. The response is handed over
		/// only once and cleared here, so a second call returns null until the next send.
		/// </summary>
		public libgss.PFApiResponse getResponseIfFinished()
		{
			if( m_finish == false || (m_onReceive != null) )
			{
				return null;
			}
			
			libgss.PFApiResponse retval = m_response;
			m_response = null;
			return retval;
		}
	
		//  HTTP通信処理に入る前の共通処理
		protected internal override void send()
		{
			// Cleared first so that polling between this send and its reply does not report the
			// previous call as finished.
			m_finish = false;
			Network instance = Network.instance;
	
			HttpRequest httpRequest = new HttpRequest();
			
			// Every call sends apkey and udkey. Only uds_init_pfdata adds version, uds_replace_pfdata adds code
			// and uds_del_pfdata adds gdkey.
			string requestData = string.Empty;
			switch(m_api)
			{
			case PFApiRequest.RequestApi.uds_init_pfdata:
				requestData += "apkey=" + instance.pfapkey;
				requestData += "&udkey=" + instance.udkey;
				requestData += "&version=" + instance.pfversion;
				break;
			case PFApiRequest.RequestApi.uds_new_pfdata:
				requestData += "apkey=" + instance.pfapkey;
				requestData += "&udkey=" + instance.udkey;
				break;
			case PFApiRequest.RequestApi.uds_replace_pfdata:
				requestData += "apkey=" + instance.pfapkey;
				requestData += "&udkey=" + instance.udkey;
				requestData += "&code=" + instance.pfauthcode;
				break;
			case PFApiRequest.RequestApi.uds_del_pfdata:
				requestData += "apkey=" + instance.pfapkey;
				requestData += "&udkey=" + instance.udkey;
				requestData += "&gdkey=" + instance.gdkey;
				break;
			default:
				break;
			}
	
			httpRequest.url = url;
			httpRequest.requestType = HttpRequest.RequestType.GET;
			httpRequest.requestData = requestData;
			httpRequest.responseCallback = onReceiveResponse;
			httpRequest.requestTag = "pfLogin";
			
			HttpClient.instance.send(httpRequest);
		}
	
		//  HTTP通信処理受信後の共通処理
		protected internal override void onReceiveResponse( HttpResponse _data )
		{
			if(Response.isSuccessHttpStatus(_data.responseCode))
			{
				JSONObject Json = JSONObject.parse(_data.responseData);
				if(Json != null && Json.available)
				{
					if(m_api == PFApiRequest.RequestApi.uds_init_pfdata)
					{
						// An existing udkey is kept, and only an empty one is filled from the
						// reply. If the reply has no udkey field, an empty string is stored.
						if(string.IsNullOrEmpty(Network.instance.udkey))
						{
							JSONObject jsonValue = Json.get("udkey");
							Network.instance.udkey = (jsonValue != null) ? jsonValue.toString() : string.Empty;
						}
					}
					
					// The code stored is HTTP_OK (200), whatever exact 2xx status was received.
					m_response = new PFApiResponse(Json, libGSSCode.HTTP_OK, _data.responseErrorBuffer);
				}
				else
				{
					// A 2xx reply whose body does not parse becomes JSONParseError (-100), which
					// isSuccessHttpStatus rejects.
					m_response = new PFApiResponse(libGSSCode.JSONParseError, _data.responseErrorBuffer);
				}
			}
			else
			{
				m_response = new PFApiResponse(_data.responseCode, _data.responseErrorBuffer);
			}
			
			// With a callback set, the response goes to it and is dropped here; without one it
			// stays for getResponseIfFinished.
			if(m_onReceive != null)
			{
				m_onReceive(m_response);
				m_response = null;
			}
			// Set last, after any callback has returned, so polling only ever sees a complete
			// response.
			m_finish = true;
		}
	}
	
	public class PFApiResponse : Response {
		private JSONObject m_json = null;
		public PFApiResponse (JSONObject _json, int _code, string _message) : base(_code, _message)
		{
			m_json = _json;
		}
		public PFApiResponse (int _code, string _message) : base(_code, _message)
		{
			
		}
	
		public JSONObject GetJson()
		{
			return m_json;
		}
		
		/// <summary>
		/// False when there is no JSON, as with the error constructors, or when there is no result
		/// key; otherwise it is the bool value of the result field. This is separate from success,
		/// which checks only the HTTP code.
		/// </summary>
		public bool IsSuccess
		{
			get
			{
				bool retVal = false;
				if(m_json != null)
				{
					JSONObject jsonValue = m_json.get("result");
					if(jsonValue != null)
					{
						retVal = jsonValue.toBool();
					}
				}
				return retVal;
			}
		}

	}
	
	public abstract class Request {
		protected internal abstract void send();
		protected internal abstract void onReceiveResponse(HttpResponse _data);
	}
	
	public class Response {
		public static bool isSuccessHttpStatus(int _code)
		{
			// Accepts 200 through 299: 204 passes, while 300 and negative client codes such as
			// -100 fail.
			return (libGSSCode.HTTP_OK <= _code) && (_code < (libGSSCode.HTTP_OK + 100)); 
		}
		
		private int m_code = 0;
		private string m_message = string.Empty;
		
		private string m_download_address = string.Empty;
		private string m_new_client_ver = string.Empty;
	
		public Response(int _code, string _message)
		{
			// code and message have private setters, so they are fixed once construction is done.
			code = _code;
			message = _message;
		}
		
		public bool success
		{
			get { return isSuccessHttpStatus(this.code); }
		}

		public int code
		{
			get { return m_code; }
			private set { m_code = value; }
		}
		
		public string message
		{
			get { return m_message; }
			private set { m_message = value; }
		}
		
		public bool HasNewClient
		{
			// True once NewClientVerion has been set to a non-empty string; nothing else in this
			// type sets it.
			get { return string.IsNullOrEmpty(m_new_client_ver) == false; }
		}
		
		public string NewDownloadAddress {
			get { return m_download_address;}
			set { m_download_address = value;}
		}
		
		public string NewClientVerion {
			get { return m_new_client_ver;}
			set { m_new_client_ver = value;}
		}
	}
	
	/// <summary>
	/// Negative values are client-side codes that never come from an HTTP status, and the others
	/// are HTTP statuses.
	/// </summary>
	public class libGSSCode {
		public static readonly int HTTP_OK				= 200;		// ok
		public static readonly int JSONParseError 		= -100;		// json 解析失敗
		public static readonly int LoginNoAuthToken		= -101;		// ログイン認証情報が無い
		public static readonly int SERVICE_UNAVAILAVLE	= 503;		// service unavailable 
		public static readonly int InternalError		= 500;		// internal error
		public static readonly int ServerMaintenance    = 507;      // サーバメンテナンス中 
		public static readonly int NewClientHasReleased = 412;      // 新クライアント配信中
	    public static readonly int AuthorizationFailed  = 401;      // 認証エラー
	    public static readonly int TimeOut              = 408;      // HTTP Timeout
	}
}
