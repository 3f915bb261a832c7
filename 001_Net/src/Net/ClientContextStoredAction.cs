/*
 * Sends the client context to ClientContextRubyStoredScript under the key update_client_context
 * and reports back only success and error code. The args object is produced by
 * ApiCommonData.CreateJSONFromClientContextInfo from the request's context data and
 * overwrite_flag, with a signature added to it.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net {
	public class ClientContextStoredAction : NetAction {
		private ActionName m_actionName = ActionName.update_client_context;
		
		public override string actionName { get { return "execute"; } }

		public ClientContextStoredAction (ActionName _action_name, NetAction.RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		
		#region RequestParams
		public class RequestParam_update_client_context : NetAction.RequestParam {
			public ApiCommonData.ClientContextInfo client_context_data;
			/// <summary>
			/// Defaults to All when the caller does not narrow which context data to overwrite.
			/// </summary>
			public ApiCommonData.ClientContextDataType overwrite_flag = ApiCommonData.ClientContextDataType.All;
		}

		#endregion RequestParams

		#region ResponseParams
		public class ResponseParam_update_client_context : ActionResult.Response {
		}
		#endregion ResponseParams

		public enum ActionName {
			update_client_context,
		}

		/// <summary>
		/// リクエストを行うとき呼び出されます。
		/// </summary>
		public override Dictionary<string, JSONObject> args {
			get {
				Dictionary<string, JSONObject> responseArgs = new Dictionary<string, JSONObject>();
				responseArgs.Add("name", new JSONObject("ClientContextRubyStoredScript"));
				responseArgs.Add("key", new JSONObject(m_actionName.ToString()));
				JSONObject argsObj = new JSONObject();
				switch(m_actionName) {
				case ActionName.update_client_context:
				{
					var request_args_update_client_context = (RequestParam_update_client_context) m_requestParam;
					// The helper's object replaces the empty argsObj entirely, so the signature
					// below is set on that object.
					JSONObject obj =  ApiCommonData.CreateJSONFromClientContextInfo(request_args_update_client_context.client_context_data,request_args_update_client_context.overwrite_flag);
					argsObj = obj;
				}
				break;
				default:
					argsObj = JSONObject.NullObject;
					break;
				}
				argsObj.set("signature", DateTime.Now.Ticks.ToString());
				responseArgs.Add("args", argsObj);
				return responseArgs;
			}
		}
		
		/// <summary>
		/// レスポンスが帰宅たとき呼び出されます。
		/// </summary>
		/// <returns>
		/// The response callback.
		/// </returns>
		/// <param name='_json'>
		/// _json.
		/// </param>
		public override ActionResult ResponseCallback (JSONObject _json)
		{
			ActionResult result_action = new ActionResult ();
            NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
            bool is_ok = true;

			// error_code is filled by IsOKCheck through ref; both values are copied onto the
			// response after the switch.
			is_ok = ActionApi.IsOKCheck (_json, ref error_code);
			switch (m_actionName) {
			case ActionName.update_client_context:
			{
				var response_args_update_client_context = new ResponseParam_update_client_context ();
				result_action.responses = response_args_update_client_context;
			}
			break;
			}

			result_action.responses.is_ok = is_ok;
			result_action.responses.error_code = error_code;
			return result_action;
		}
	}
}
