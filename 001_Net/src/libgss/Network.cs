/*
 * Holds process-wide connection settings and session state, reached through one static instance.
 * Setup runs either through initWithConfigServer, which fetches a JSON document of server URLs and
 * then calls initWithApiServerUrlBase, or by calling initWithApiServerUrlBase directly.
 * LoginRequest later stores the auth token and signature key here, and ActionRequest reads them
 * back for its URL and for the HMAC-SHA1 signature built by CreateSignature. The init call and the
 * maintenance call each keep one pending delegate, so a second call made before the reply replaces
 * the first delegate.
 */
using System;
using UnityEngine;

namespace libgss {

	public class Network
	{

		private bool m_is_devive_move;
		private string m_host = "localhost";
		private string m_sslhost = string.Empty;
		private string m_clientVersion = "develop";
		private string m_deviceType = string.Empty;
		/// <summary>
		/// -1, or any other non-positive port, leaves the port out of the root URL.
		/// </summary>
		private int m_httpPort = -1;
		private int m_sslPort = -1;
		private string m_platform = "cathedral";
		private bool m_useSslLogin = true;
		private string m_publicAssetRoot = "http://localhost:3000/a/";
		private string m_maintenanceStatusUrl = string.Empty;
		private bool m_is_release = true;
		
		private string m_pfhost = "localhost";
		private string m_pfapihost = string.Empty;
		
		private string m_playerID = string.Empty;
		private string m_nickname = string.Empty;
		private string m_authToken = string.Empty;
		private string m_signatureKey = string.Empty;
		private string m_consumerSecret = string.Empty;
		private string m_gd_key = string.Empty;
		private string m_ud_key = string.Empty;
		
		private string m_pfconsumer_key = string.Empty;
		private string m_pfsecret = string.Empty;
		private string m_pfapkey = string.Empty;
		private string m_pfversion = string.Empty;
		private string m_pfauthcode = string.Empty;
		private string m_pfaccesstoken = string.Empty;

		private Network() {
		}
		
		/// <summary>
		/// Created when the class is first used; the private constructor keeps it the only
		/// instance.
		/// </summary>
		static private Network s_instance = new Network();
		
		static public Network instance {
			get {
				return s_instance;
			}
		}
		
		~Network () {			
		}

		/// <summary>
		/// Dispatches to the request's own send. Its response arrives later through the callback
		/// that the request registers with HttpClient.
		/// </summary>
		public void send(Request _request) {
			_request.send();		
		}

		public string CreateSignature (string _url, string _body)
		{
			// NOTE: body= maybe request body.
			if (_url == null) {
				_url = string.Empty;
			}
			if (_body == null) {
				_body = string.Empty;
			}
			string body = "body=" + EscapeDataString (_body);
			body += "&oauth_consumer_key=&oauth_signature_method=HMAC-SHA1";
			body += "&oauth_token=" + m_authToken;
			
			int i = _url.IndexOf ('?');
			// A '?' at index 0, or no '?' at all, keeps the whole URL.
			int len = (i <= 0) ? _url.Length : i;
			
			string base_string = "POST&" + EscapeDataString (_url.Substring (0, len ));
			base_string += "&" + EscapeDataString (body);
			
			string key = m_consumerSecret + "&" + m_signatureKey;
			
			byte[] buffer = System.Text.Encoding.UTF8.GetBytes (base_string);
			byte[] keybuffer = System.Text.Encoding.UTF8.GetBytes (key);
			
			System.Security.Cryptography.HMACSHA1 hmac_sha1 = new System.Security.Cryptography.HMACSHA1 (keybuffer);
			byte[] hash = hmac_sha1.ComputeHash (buffer);
			hmac_sha1.Clear();
			
			// HMAC-SHA1 yields 20 bytes, so the Base64 signature is always 28 characters long.
			string signature = Convert.ToBase64String (hash);
			
			return signature;
		}

		/* エンコードのメソッド */
		private string EscapeDataString (string _data)
		{
			// The loop escapes the input in chunks. Example: 70000 characters are escaped as
			// 32766, 32766 and 4468. An empty string passes through once and yields an empty
			// result.
			System.Text.StringBuilder _builder = new System.Text.StringBuilder (_data);
			System.Text.StringBuilder escapedBuilder = new System.Text.StringBuilder (_data.Length);
			
			while (true) {
				//32766文字はUriのlimits of 32766からきてる
				int _builderLength = Math.Min (_builder.Length, 32766);
				escapedBuilder.Append (Uri.EscapeDataString (_builder.ToString (0, _builderLength)));
				_builder.Remove (0, _builderLength);
				if (_builder.Length <= 0)
					break;
			}
			// These five characters can come back unescaped from Uri.EscapeDataString, so they are
			// replaced with their percent codes, giving the same signature input on either
			// behaviour.
			string[] unEscapedCode = new string[]{"!", "'", "(", ")", "*"};
			string[] escapedCode = new string[]{"%21", "%27", "%28", "%29", "%2A"};
			for (int _i = 0; _i < unEscapedCode.Length; _i++) {
				escapedBuilder.Replace (unEscapedCode [_i], escapedCode [_i]);	
			}
			return escapedBuilder.ToString ();
		}


		/// <summary>
		/// Asynchronous: the host stays empty until onLoadApiServer runs.
		/// </summary>
		public void initWithConfigServer (string _configServerUrlBase, string _clientVersion, string _deviceType, Action<int, string> _delegate)
		{
			m_clientVersion = _clientVersion;
			m_deviceType = _deviceType;
			m_host = string.Empty;
			m_sslhost = string.Empty;
			
			m_maintenanceStatusUrl = removeLastSlash (_configServerUrlBase) + "/maintenance";
			
			HttpRequest req = new HttpRequest ();
			req.url = removeLastSlash (_configServerUrlBase) + "/api_server/" + _deviceType + "/" + _clientVersion + ".json";
			req.requestType = HttpRequest.RequestType.GET;
			req.responseCallback = this.onLoadApiServer;
			// HttpClient.setInstance must have run before this, since the instance is used here
			// without a null check.
			m_init_delegate = _delegate;
			HttpClient.instance.send (req);
		}
		
		private void onLoadApiServer(HttpResponse _data) {
			// Version and device type are taken out and cleared. Only the success path restores
			// them through initWithApiServerUrlBase, so on every error path they stay empty.
			string deviceType = m_deviceType;
			string clientVersion = m_clientVersion;
			m_deviceType = string.Empty;
			m_clientVersion = string.Empty;
			// -1 is HttpResponse's default code for a reply without a status. It is accepted here
			// and becomes HTTP_OK below once the document is known to hold a server URL.
			if (Response.isSuccessHttpStatus (_data.responseCode) || _data.responseCode == -1) {
				Debug.Log( _data.responseData );
				JSONObject json = JSONObject.parse (_data.responseData);
				if (json == null || !json.available) {
					if (m_init_delegate != null) {
						m_init_delegate (libGSSCode.JSONParseError, _data.responseErrorBuffer);
					}
					return;
				}
				// A reply needs at least one of the two API base URLs; without either it is
				// reported as JSONParseError.
				if (!json.contains ("http_url_base") && !json.contains ("https_url_base")) {
					// OK! but, delegate status for library side is error.
					if (m_init_delegate != null) {
						m_init_delegate (libGSSCode.JSONParseError, _data.responseErrorBuffer);
					}
					return;
				}
				if (!Response.isSuccessHttpStatus(_data.responseCode)) {
					// ダミーサーバならHTTP通信エラーになるので、独自にレスポンスコードを作る。
					_data.responseCode = libGSSCode.HTTP_OK;
				}
				string apiServerHttpUrl = string.Empty;
				string apiServerSslUrl = string.Empty;
				if (json.contains ("http_url_base")) {
					apiServerHttpUrl = json.get ("http_url_base").toString ();
				}
				if (json.contains ("https_url_base")) {
					apiServerSslUrl = json.get ("https_url_base").toString ();
				}
				string publicAssetUrl = string.Empty;
				if (json.contains ("public_asset_url_base")) {
					publicAssetUrl = json.get ("public_asset_url_base").toString ();
				}
				// Missing URL fields arrive as empty strings, which leave the matching host empty.
				initWithApiServerUrlBase (apiServerHttpUrl, apiServerSslUrl, publicAssetUrl, clientVersion, deviceType);
				if (json.contains ("pf-auth_url_base")) {
					pfhost = json.get ("pf-auth_url_base").toString ();
				}
				if(json.contains("pf-api_url_base")) {
					m_pfapihost = json.get ("pf-api_url_base").toString ();
				}
				if (json.contains ("release_flag")) {
					// Only the integer 1 counts as a release build; any other value, including a
					// non-integer, sets false. An absent key keeps the previous value, which
					// defaults to true.
					m_is_release = json.get ("release_flag").toInt () == 1;
				}
				// Propagate delegate.
				if (m_init_delegate != null) {
					m_init_delegate( _data.responseCode, _data.responseErrorBuffer);
				}
			} else {
				// Transport and server errors pass the raw code and error text straight to the
				// delegate.
				if (m_init_delegate != null) {
					m_init_delegate( _data.responseCode, _data.responseErrorBuffer);
				}
			}
		}
	
		private Action<int, string> m_init_delegate;
		private Action<int, string> m_maintenace_delegate;
		
		public void requestMaintenanceStatus (Action<int, string> _delegate)
		{
			// The URL comes from initWithConfigServer or initMaintenanceServerUrlBase and is empty
			// before either has run.
			HttpRequest req = new HttpRequest ();
			req.url = m_maintenanceStatusUrl;
			req.requestType = HttpRequest.RequestType.GET;
			req.responseCallback = this.onMaintananceStatus;
			m_maintenace_delegate = _delegate;
			HttpClient.instance.send (req);
		}
		
		private void onMaintananceStatus(HttpResponse _data) {
			// On success the delegate receives the response body, and on failure the error buffer,
			// each with the status code.
			if (Response.isSuccessHttpStatus (_data.responseCode)) {
				// Propagate delegate.
				if (m_maintenace_delegate != null) {
					m_maintenace_delegate (_data.responseCode, _data.responseData);			
				}
			} else {
				if (m_maintenace_delegate != null) {
					m_maintenace_delegate (_data.responseCode, _data.responseErrorBuffer);
				}
			}
		}
		
		public void initWithApiServerUrlBase (string _apiServerHttpUrlBase, string _apiServerSslUrlBase, string _publicAssetUrlBase, string _clientVersion, string _deviceType)
		{
			// Trailing slashes are stripped from the two API hosts but not from the asset URL.
			m_host = removeLastSlash (_apiServerHttpUrlBase);
			m_sslhost = removeLastSlash (_apiServerSslUrlBase);
			m_clientVersion = _clientVersion;
			m_deviceType = _deviceType;

			m_publicAssetRoot = _publicAssetUrlBase;
		}
		
		public void initMaintenanceServerUrlBase (string _configServerUrlBase)
		{
			m_maintenanceStatusUrl = removeLastSlash (_configServerUrlBase) + "/maintenance";
		}
		
		private string removeLastSlash (string _url)
		{
			string url = _url;
			// Removes at most one trailing slash, so "a//" becomes "a/"; null and empty input are
			// returned unchanged.
			if (!string.IsNullOrEmpty (_url) && string.Compare (_url.Substring (_url.Length - 1), "/") == 0) {
				url = _url.Substring (0, _url.Length - 1);
			}
			return url;
		}
		
		public string host {
			get { return m_host; }
			set { m_host = value; }
		}
		
		public string sslhost {
			get { return m_sslhost; }
			set { m_sslhost = value; }
		}
		
		public string clientVersion {
			get { return m_clientVersion; }
			set { m_clientVersion = value; }
		}
		
		public string deviceType {
			get { return m_deviceType; }
			set { m_deviceType = value; }
		}
		
		public int port {
			get { return m_httpPort; }
			set { m_httpPort = value; }
		}
		
		public int sslPort {
			get { return m_sslPort; }
			set { m_sslPort = value; }
		}
		
		public string httpRootUrl {
			get {
				string root = string.Empty;
				root += host;
				if (port > 0) {
					root += ":" + port.ToString ();
				}
				return root;
			}
		}
		
		public string sslRootUrl {
			get {
				string root = string.Empty;
				root += sslhost;
				if (sslPort > 0) {
					root += ":" + sslPort.ToString ();
				}
				return root;
			}
		}
		
		public bool isUseSslLogin {
			get { return m_useSslLogin; }
			set { m_useSslLogin = value; }
		}
		
		[Obsolete("開発中",false)]
		public string publicAssetRoot {
			get { return m_publicAssetRoot; }
			set { m_publicAssetRoot = value; }
		}
		
		[Obsolete("削除予定", false)]
		public string platform {
			get { return m_platform; }
			set { m_platform = value; }
		}

		public string consumerSecret {
			get { return m_consumerSecret; }
			set { m_consumerSecret = value; }
		}
		
		public string pfhost {
			get { return m_pfhost; }
			set { m_pfhost = value; }
		}
		
		public string pfapihost {
			get { return m_pfapihost;}
			set { m_pfapihost = value; }
		}

		public string pfsslApiRootUrl {
			get {
				// Unlike httpRootUrl and sslRootUrl, this root and pfsslRootUrl never append a
				// port.
				string root = string.Empty;
				root += m_pfapihost;
				return root;
			}
		}
		
		public string pfsslRootUrl {
			get {
				string root = string.Empty;
				root += pfhost;
				return root;
			}
		}

		public bool isRelease {
			get { return m_is_release; }
			set { m_is_release = value; }
		}

		public bool isDeviceMove {
			get { return m_is_devive_move; }
			set { m_is_devive_move = value; }
		}

		public string playerId {
			get { return m_playerID; }
			set { m_playerID = value; }
		}

		public string nickname {
			get { return m_nickname; }
			set { m_nickname = value; }
		}

		public string authToken {
			get { return m_authToken; }
			set { m_authToken = value; }
		}

		public string signatureKey {
			get { return m_signatureKey; }
			set { m_signatureKey = value; }
		}
		
		public string gdkey {
			get { return m_gd_key; }
			set { m_gd_key = value; }
		}
		public string udkey {
			get { return m_ud_key; }
			set { m_ud_key = value; }
		}
				
		public string pfconsumer_key
		{
			get { return m_pfconsumer_key; }
			set { m_pfconsumer_key = value; }
		}

		
		public string pfsecret
		{
			get { return m_pfsecret; }
			set { m_pfsecret = value; }
		}

		public string pfapkey
		{
			get { return m_pfapkey; }
			set { m_pfapkey = value; }
		}
		
		public string pfversion
		{
			get { return m_pfversion; }
			set { m_pfversion = value; }
		}

		public string pfauthcode
		{
			get { return m_pfauthcode; }
			set { m_pfauthcode = value; }
		}		

		public string pfaccesstoken
		{
			get { return m_pfaccesstoken; }
			set { m_pfaccesstoken = value; }
		}
    }
}
