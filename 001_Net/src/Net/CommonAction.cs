/*
 * Writes one or more fields of the GameData record through CommonRubyStoredScript, using the
 * update_data key, and returns a response that carries only success and error code. The request's
 * update_field/value pair and each entry of its datas array become attributes of one attrs object
 * sent in args.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net {
	public class CommonAction : NetAction {
		private ActionName m_actionName = ActionName.common_update_field;
		
		public override string actionName { get { return "execute"; } }

		public CommonAction (ActionName _action_name, NetAction.RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		
		/// <summary>
		/// リクエストを行うとき呼び出されます。
		/// </summary>
		public override Dictionary<string, JSONObject> args {
			get {
				Dictionary<string, JSONObject> responseArgs = new Dictionary<string, JSONObject>();
				responseArgs.Add("name", new JSONObject("CommonRubyStoredScript"));

				switch (m_actionName) {
				case ActionName.common_update_field:
					var request_args_common_update_field = (RequestParam_common_update_field)m_requestParam;
					// The key sent is update_data, not the enum member's name as in the default
					// branch.
					responseArgs.Add("key", new JSONObject("update_data"));
					JSONObject argsObj_common_update_field = new JSONObject ();
					argsObj_common_update_field.set("name", new JSONObject("GameData"));
						JSONObject attrs_common_update_field = new JSONObject();
						{
							string targetField = request_args_common_update_field.update_field;
							JSONObject obj = new JSONObject ();

							// A null or empty update_field is left out, so a request can rely on
							// datas alone.
							if (!String.IsNullOrEmpty(targetField))
							{
								// A null value is sent as 0, so update_field "gold" with value
								// null yields attrs { gold: 0 }.
								obj.set(targetField, (request_args_common_update_field.value != null)? request_args_common_update_field.value : 0);
							}
							//配列を持っていたら、数だけセットする
							if(request_args_common_update_field.datas!=null)
							{
								if(0 < request_args_common_update_field.datas.Length)
								{
									// Each datas entry is set after the single field, in array
									// order, with the same null-to-0 rule.
									for(int i=0;i< request_args_common_update_field.datas.Length;i++)
									{
										obj.set(request_args_common_update_field.datas[i].update_field, (request_args_common_update_field.datas[i].value != null)? request_args_common_update_field.datas[i].value : 0);
									}
								}
							}
							attrs_common_update_field = obj;
						}
						
						argsObj_common_update_field.set("attrs", attrs_common_update_field);
					argsObj_common_update_field.set("signature", DateTime.Now.Ticks.ToString ());
					responseArgs.Add("args", argsObj_common_update_field);
					// This case returns here, so the shared return below is reached only from the
					// default branch.
					return responseArgs;
				// The default branch sends JSONObject.NullObject as args and adds no signature,
				// unlike common_update_field.
				default:
					responseArgs.Add("key", new JSONObject(m_actionName.ToString()));
					JSONObject argsObj = new JSONObject ();
					switch (m_actionName) {
					default:
						argsObj = JSONObject.NullObject;
						break;
					}
					responseArgs.Add("args", argsObj);
					break;
				}
				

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
			bool is_ok = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			
			is_ok = ActionApi.IsOKCheck (_json, ref error_code);
			switch (m_actionName) {
			
			case ActionName.common_update_field:
				
				ResponseParam_common_update_field response_args_common_update_field = new ResponseParam_common_update_field ();
				result_action.responses = response_args_common_update_field;
				break;
				
			}

			result_action.responses.is_ok = is_ok;
			result_action.responses.error_code = error_code;
			return result_action;
		}

		#region  RequestParams
		
		#region common_update_field
		public class RequestParam_common_update_field: NetAction.RequestParam
		{
			public string update_field = string.Empty;
			public object value;
			public Datas []datas = null;
			/// <summary>
			/// One extra field/value pair. A null value is sent as 0.
			/// </summary>
			public struct Datas{
				public string update_field;
				public object value;
			}
		}
		#endregion
		#endregion 
		
		#region  ResponseParams
		
		#region common_update_field
		public class ResponseParam_common_update_field : ActionResult.Response
		{
		}
		#endregion
		#endregion   
				

		public enum ActionName{
			common_update_field,
		}
}
}
