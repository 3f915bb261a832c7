/*
 * Signs a player in with a form-encoded POST to the platform sign_in endpoint and stores the
 * returned credentials in the Network singleton. send builds the body from the player id, the
 * nickname, the device id and keys held in Network. onReceiveResponse accepts a reply only if it
 * holds both auth_token and signature_key, then writes the token, signature key, player id,
 * nickname and device type to Network for later requests such as ActionRequest. The result goes to
 * the callback if one is set and is otherwise kept for one read through getResponseIfFinished.
 */
using UnityEngine;
using LitJson;
using System;

namespace libgss {
	public class LoginRequest : Request
	{
		private string m_playerId;
		private string m_nickname;
		protected string m_deviceType;
		protected string m_deviceId;
		private Action<LoginResponse> m_onReceive;
		private bool m_prlg;
		private bool m_finish;
		
		private LoginResponse m_response;

        public LoginRequest(string _playerId, string _nickname, bool _prlg = false) {
			// InitMember must run first because it resets m_prlg and the device fields; the
			// assignments after it then take effect.
			InitMember ();
			m_playerId = _playerId != null ? _playerId : string.Empty;
			m_nickname = _nickname != null ? _nickname : string.Empty;
            m_prlg = _prlg;
        }
		public LoginRequest(string _playerId, string _nickname, string _deviceType, string _deviceId, bool _prlg = false) {
			InitMember ();
			m_playerId = _playerId != null ? _playerId : string.Empty;
			m_nickname = _nickname != null ? _nickname : string.Empty;
			m_deviceType = _deviceType != null ? _deviceType : string.Empty;
			m_deviceId = _deviceId != null ? _deviceId : string.Empty;
			m_prlg = _prlg;
		}

		private void InitMember() {
			m_deviceType = string.Empty;
			m_deviceId = string.Empty;
			m_finish = false;
			m_onReceive = null;
            m_prlg = false;
		}
		
		private string url {
			get {
				string root = string.Empty;
				// The SSL root is used whenever isUseSslLogin is set, which is the Network
				// default.
				if (Network.instance.isUseSslLogin) {
					root = Network.instance.sslRootUrl;
				} else{
					root = Network.instance.httpRootUrl;
				}
				root = root + "/platforms/" + Network.instance.platform + "/sign_in.json";
				return root;
			}
		}
		
		public void setCallback(Action<LoginResponse> _callback) {
			m_onReceive = _callback;
		}
		
		public LoginResponse getResponseIfFinished() {
			if (!m_finish || m_onReceive != null) {
				return null;
			}
			LoginResponse response = m_response;
			m_response = null;
			return response;
		}
		
		protected internal override void send ()
		{
			HttpRequest req = new HttpRequest();
			req.url = url;
			req.requestType = HttpRequest.RequestType.POST;

			string _playerID;
			string platform = Network.instance.platform;
			// Drops a leading "platform:" prefix from the player id. Example: with platform "pf",
			// "pf:123" is sent as 123, while "123" or "pf123" is sent unchanged.
			if (!string.IsNullOrEmpty(m_playerId) &&
			    m_playerId.Length >= platform.Length + 1 &&
			    string.Compare(m_playerId.Substring(0, (platform.Length + 1)), platform + ":") == 0) {
				_playerID = m_playerId.Substring (platform.Length + 1);
			} else {
				_playerID = m_playerId;
			}

			// cathedralに特化しているので、直コード // 
			string reqdata = "player[id]="+ _playerID + "&player[nickname]=" + Uri.EscapeDataString(m_nickname);
			// The nickname is percent-escaped with Uri.EscapeDataString, and the device_cd field
			// is included only when a device id was given.
			if (!string.IsNullOrEmpty (m_deviceId)) {
				reqdata += "&player[device_cd]=" + m_deviceId;
			}

			// The prologue flag is sent as lower-case true or false.
			reqdata += "&player[gdkey]=" + Network.instance.gdkey + "&player[udkey]=" + Network.instance.udkey + "&player[continue_from_prologue]=" + m_prlg.ToString().ToLower();
			req.addHeader ("X-Client-Version", Network.instance.clientVersion);
			req.addHeader ("X-Device-Type", m_deviceType);		
			req.requestData = reqdata;
			req.responseCallback = this.onReceiveResponse;	
			req.requestTag = "login";
			// With no HttpClient set, send returns without sending, and the request never
			// finishes.
			if (HttpClient.instance == null ) {
				return ;
			}
			HttpClient.instance.send (req);
		}
		protected internal override void onReceiveResponse (HttpResponse _data)
		{
			if (Response.isSuccessHttpStatus (_data.responseCode)) {
				JSONObject json = JSONObject.parse (_data.responseData);
				if (json != null && json.available) {
					// Both credentials must be present. A readable reply without them becomes
					// LoginNoAuthToken and leaves Network unchanged.
					if (json.contains ("auth_token") && json.contains ("signature_key")) {
						// A player id given to the constructor wins; the reply's player_id is used
						// only when none was given.
						if (string.IsNullOrEmpty (m_playerId)) {
							JSONObject plId = json.get ("player_id");
							m_playerId = plId != null ? plId.toString () : string.Empty;
						}
						Network.instance.authToken = json.get ("auth_token").toString ();
						Network.instance.signatureKey = json.get ("signature_key").toString ();
						Network.instance.playerId = m_playerId;
						Network.instance.nickname = m_nickname;
						Network.instance.deviceType = m_deviceType;
						m_response = new LoginResponse (_data.responseCode, _data.responseErrorBuffer);
					} else {
						m_response = new LoginResponse (libGSSCode.LoginNoAuthToken, _data.responseErrorBuffer);
					}
				} else {
					m_response = new LoginResponse (libGSSCode.JSONParseError, _data.responseErrorBuffer);
				}
			} else if (_data.responseCode == libGSSCode.NewClientHasReleased) {
				m_response = new LoginResponse (libGSSCode.NewClientHasReleased, _data.responseErrorBuffer);
				m_response.NewClientVerion = "NewVersion";
				m_response.NewDownloadAddress = "http://update.example/update/android/";
				if (m_response == null || !m_response.HasNewClient) {
					m_response = new LoginResponse (libGSSCode.NewClientHasReleased, _data.responseErrorBuffer);
				}
			} else {
				m_response = new LoginResponse (_data.responseCode, _data.responseErrorBuffer);
			}
			// With a callback the response is delivered and discarded; without one it stays for
			// getResponseIfFinished.
			if (m_onReceive != null) {
				m_onReceive(m_response);
				m_response = null;
			}
			m_finish = true;
		}
	}

	/// <summary>
	/// Status-only response for sign-in; the credentials themselves are written to Network.
	/// </summary>
	public class LoginResponse : Response
	{
		public LoginResponse(int _code, string _message) : base(_code, _message)
		{
		}

	}
}
