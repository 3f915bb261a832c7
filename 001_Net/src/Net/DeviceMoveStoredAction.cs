/*
 * Issues the two device-transfer calls on DeviceMoveRubyStoredScript,
 * update_game_data_taltetia_info and moved_info, neither of which takes arguments. Each request
 * uses the standard name/key/args envelope, with args set to JSONObject.NullObject plus a
 * signature. Each reply becomes an empty response carrying only is_ok and error_code.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net {
	/// <summary>
	/// デバイス引継ぎ用Api
	/// </summary>
	public class DeviceMoveStoredAction : NetAction {
		private ActionName m_actionName = ActionName.update_game_data_taltetia_info;
		
		public override string actionName { get { return "execute"; } }

		public DeviceMoveStoredAction (ActionName _action_name, NetAction.RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		
		#region RequestParams
		public class RequestParam_update_game_data_taltetia_info : NetAction.RequestParam {
		}
		public class RequestParam_moved_info : NetAction.RequestParam {
		}
		#endregion RequestParams

		#region ResponseParams
		public class ResponseParam_update_game_data_taltetia_info : ActionResult.Response {
		}
		public class ResponseParam_moved_info : ActionResult.Response {
		}
		#endregion ResponseParams

		public enum ActionName {
			update_game_data_taltetia_info,
			moved_info,
		}

		/// <summary>
		/// リクエストを行うとき呼び出されます。
		/// </summary>
		public override Dictionary<string, JSONObject> args {
			get {
				Dictionary<string, JSONObject> responseArgs = new Dictionary<string, JSONObject>();
				responseArgs.Add("name", new JSONObject("DeviceMoveRubyStoredScript"));
				// The enum member's name is the only thing that tells the script which of the two
				// calls this is.
				responseArgs.Add("key", new JSONObject(m_actionName.ToString()));
				JSONObject argsObj = new JSONObject();
				switch(m_actionName) {
				// Both actions land here, since neither has its own request case.
				default:
					argsObj = JSONObject.NullObject;
					break;
				}
				// Ticks of the current local time, as a decimal string, so each build differs.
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
			bool is_ok = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			
			// Both outputs come from this check; the cases below only choose the empty response
			// type.
			is_ok = ActionApi.IsOKCheck (_json, ref error_code);
			switch (m_actionName) {
			case ActionName.update_game_data_taltetia_info:
			{
				var response_args_update_game_data_taltetia_info = new ResponseParam_update_game_data_taltetia_info ();
				result_action.responses = response_args_update_game_data_taltetia_info;
			}
			break;
			case ActionName.moved_info:
			{
				var response_args_moved_info = new ResponseParam_moved_info ();
				result_action.responses = response_args_moved_info;
			}
			break;
			
			}

			result_action.responses.is_ok = is_ok;
			result_action.responses.error_code = error_code;
			return result_action;
		}
	}
}
