/*
 * Batches Action objects into one POST to the actions endpoint and turns the HTTP reply into an
 * ActionResponse. addAction fills the list, and Network.send calls send, which builds an
 * {"inputs":[...]} body from each action's id, name and args. HttpClient later calls
 * onReceiveResponse, whose result goes to the callback from setCallback or, when none is set, is
 * kept for one read through getResponseIfFinished. The URL, auth token, signing secret and client
 * headers all come from the Network singleton, so a login must have stored the token first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using System.Text;
using System.Security.Cryptography;

namespace libgss {
	public class ActionRequest: Request
	{
		private List<Action> m_action;
		private Action<ActionResponse> m_onReceive;
		private bool m_finish;
		
		private ActionResponse m_response;
		
		public ActionRequest() : base() {
			m_action = null;
			m_finish = false;
			m_onReceive = null;
			
			m_response = null;
			
			IsBlacket = false;
		}

		/// <summary>
		/// Passed to JSONObject.ToJsonString: when true, untyped JSON values are written as {}
		/// instead of nothing.
		/// </summary>
		public bool IsBlacket{ get; set; }

		private string url {
			get {
				// The auth token is read on each access, so the URL reflects whatever login last
				// stored in Network.
				return Network.instance.httpRootUrl + "/api/1.0.0/actions.json?auth_token=" + Network.instance.authToken;
			}
		}

		public void addAction(Action _action)
		{
			if (m_action == null) {
				m_action = new List<Action>();
			}
			m_action.Add(_action);
		}

		public void setCallback(Action<ActionResponse> _callback) {
			m_onReceive = _callback;
		}
		private HttpRequest m_lastRequest;
		public ActionResponse getResponseIfFinished() {
			// Returns null while the request is pending, and whenever a callback is set, because
			// onReceiveResponse then hands the response to the callback and clears it. A finished
			// response is returned once; a second call gets null.
			if (!m_finish || m_onReceive != null) {
				return null;
			}
			ActionResponse response = m_response;
			m_response = null;
			return response;
		}

		protected internal override void send ()
		{

			m_finish = false;

			JSONObject list = new JSONObject ();
			// m_action stays null until addAction is called, so at least one addAction must come
			// before send.
			foreach (Action action in m_action) {
				JSONObject json = new JSONObject ();
				json.set ("id", action.id);
				json.set ("action", action.actionName);
				Dictionary<string,JSONObject> actionArgs = action.args;
				foreach (string key in actionArgs.Keys) {
					JSONObject obj = actionArgs [key];
					// Arguments are written beside id and action in the same object, so an
					// argument named id or action replaces that field.
					json.set (key, obj);
				}
				list.add (json);
			}
			JSONObject t = new JSONObject();
			t.set ("inputs", list);
			string reqdata = JSONObject.ToJsonString(t, null, IsBlacket);
			Network network = Network.instance;
			HttpRequest req = null;

			// The first HttpRequest built here is kept in m_lastRequest, and later calls send that
			// same object again with its body, signature and headers as they were.
			if (m_lastRequest != null) {
				req = m_lastRequest;
			} else {
				req = new HttpRequest();
				req.url = url;
				req.requestType = HttpRequest.RequestType.POST;
				req.addHeader ("Accept", "application/jsonrequest");
				req.addHeader ("Content-Type", "application/jsonrequest");
				req.addHeader ("Content-Encoding", "identity");

				// The signature headers are added only when a consumer secret is configured. The
				// signature covers the URL without its query and this exact body string.
				if (!string.IsNullOrEmpty (network.consumerSecret)) {
					// ヘッダに署名をいれておく
					string signature = Network.instance.CreateSignature(url, reqdata);
					req.addHeader ("oauth_token", network.authToken);
					req.addHeader ("oauth_signature", signature);
				}
				req.addHeader ("X-Client-Version", network.clientVersion);
				req.addHeader ("X-Device-Type", network.deviceType);		
				req.requestData = reqdata;
				req.responseCallback = this.onReceiveResponse;	
				req.requestTag = "action";
			}

			HttpClient.instance.send (req);
			if (m_lastRequest == null) {
				m_lastRequest = req;
			}

		}
		protected internal override void onReceiveResponse (HttpResponse _data)
		{
			// A success status with unparsable JSON becomes JSONParseError; any other non-success
			// code is passed through as the response code.
			if (Response.isSuccessHttpStatus(_data.responseCode)) {
				JSONObject json = JSONObject.parse (_data.responseData);
				if (json != null && json.available) {
					m_response = new ActionResponse (json, libGSSCode.HTTP_OK, _data.responseErrorBuffer);
				} else {
					m_response = new ActionResponse (libGSSCode.JSONParseError, _data.responseErrorBuffer);
				}
			} else if (_data.responseCode == libGSSCode.NewClientHasReleased) {
				m_response = new ActionResponse (libGSSCode.NewClientHasReleased, _data.responseErrorBuffer);
				m_response.NewClientVerion = "NewVersion";
				m_response.NewDownloadAddress = "http://update.example/update/android/";
				if (m_response == null || !m_response.HasNewClient) {
					m_response = new ActionResponse (libGSSCode.NewClientHasReleased, _data.responseErrorBuffer);
				}
			} else {
				m_response = new ActionResponse (_data.responseCode, _data.responseErrorBuffer);
			}
			// With a callback the response is delivered and then dropped; without one it stays for
			// getResponseIfFinished. m_finish is set last in both cases.
			if (m_onReceive != null) {
				m_onReceive(m_response);
				m_response = null;
			}
			m_finish = true;
		}
	}
}
