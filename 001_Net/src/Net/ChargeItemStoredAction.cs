/*
 * Builds requests for the charge-item stored script, which covers purchase reservation, completion
 * and cancellation plus a few item uses, and wraps each reply in an empty per-action response.
 * Every request uses the same envelope: name ChargeItemRubyStoredScript, key set to the ActionName
 * member's name, and an args object that ends with a signature. The caller must pass the
 * RequestParam subclass that matches the ActionName given to the constructor, because args casts
 * m_requestParam to it. The reply carries no payload back: only is_ok and error_code from
 * ActionApi.IsOKCheck reach the caller.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net {
	/// <summary>
	/// チャージアイテム用　必須
	/// </summary>
	public class ChargeItemStoredAction : NetAction {
		private ActionName m_actionName = ActionName.cancel_purchase_reservation;
		
		/// <summary>
		/// Every action posts to the same execute endpoint; the ActionName travels as the key entry
		/// instead.
		/// </summary>
		public override string actionName { get { return "execute"; } }

		public ChargeItemStoredAction (ActionName _action_name, NetAction.RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		
		#region RequestParams
		public class RequestParam_cancel_purchase_reservation : NetAction.RequestParam {
			public string task_cd = string.Empty;
		}

		public class RequestParam_finish_purchase : NetAction.RequestParam {
			public string task_cd = string.Empty;
			public string receipt_data = string.Empty;
			public string inapp_purchase_signiture = string.Empty;
		}

		public class RequestParam_reserve_purchase : NetAction.RequestParam {
			public string task_cd = string.Empty;
			/// <summary>
			/// Raw purchase text; args Base64-encodes it before sending.
			/// </summary>
			public string purchase_data = string.Empty;
			public int total_price;
		}

		public class RequestParam_use_character_remake_ticket : NetAction.RequestParam {
		}

		public class RequestParam_reset_active_runes_with_fairy_coin : NetAction.RequestParam {
		}

		public class RequestParam_add_extra_frame : NetAction.RequestParam {
			/// <summary>
			/// Sent as the enum member's name, not its numeric value.
			/// </summary>
			public ApiCommonData.ItemExtraFrameType target;
		}

		#endregion RequestParams

		#region ResponseParams
		public class ResponseParam_cancel_purchase_reservation : ActionResult.Response {
		}
		public class ResponseParam_finish_purchase : ActionResult.Response {
		}
		public class ResponseParam_reserve_purchase : ActionResult.Response {
		}
		public class ResponseParam_use_character_remake_ticket : ActionResult.Response {
		}
		public class ResponseParam_reset_active_runes_with_fairy_coin : ActionResult.Response {
		}
		public class ResponseParam_add_extra_frame : ActionResult.Response {
		}
		#endregion ResponseParams

		public enum ActionName {
			cancel_purchase_reservation,
			finish_purchase,
			reserve_purchase,
			use_character_remake_ticket,
			reset_active_runes_with_fairy_coin,
			add_extra_frame,
		}

		/// <summary>
		/// リクエストを行うとき呼び出されます。
		/// </summary>
		public override Dictionary<string, JSONObject> args {
			get {
				Dictionary<string, JSONObject> responseArgs = new Dictionary<string, JSONObject>();
				responseArgs.Add("name", new JSONObject("ChargeItemRubyStoredScript"));
				responseArgs.Add("key", new JSONObject(m_actionName.ToString()));
				JSONObject argsObj = new JSONObject();
				switch(m_actionName) {
				case ActionName.cancel_purchase_reservation:
				{
					var request_args_cancel_purchase_reservation = (RequestParam_cancel_purchase_reservation) m_requestParam;
					argsObj.set("task_cd", request_args_cancel_purchase_reservation.task_cd);
				}
				break;
				case ActionName.finish_purchase:
				{
					var request_args_finish_purchase = (RequestParam_finish_purchase) m_requestParam;
					argsObj.set("task_cd", request_args_finish_purchase.task_cd);
					// The receipt is UTF-8 encoded and then Base64 encoded, so "ab" goes out as
					// "YWI=". It is sent under inapp_purchase_data rather than receipt_data.
					byte[] byteData = System.Text.Encoding.UTF8.GetBytes(request_args_finish_purchase.receipt_data);
					string receipt_data = Convert.ToBase64String(byteData);
					argsObj.set("inapp_purchase_data", receipt_data);
					argsObj.set("inapp_purchase_signiture", request_args_finish_purchase.inapp_purchase_signiture);
				}
				break;
				case ActionName.reserve_purchase:
				{
					var request_args_reserve_purchase = (RequestParam_reserve_purchase) m_requestParam;
					argsObj.set("task_cd", request_args_reserve_purchase.task_cd);
					byte[] byteData = System.Text.Encoding.UTF8.GetBytes(request_args_reserve_purchase.purchase_data);
					string purchase_data = Convert.ToBase64String(byteData);
					argsObj.set("purchase_data", purchase_data);
					// total_price is sent as a plain JSON number, without encoding.
					argsObj.set("total_price", request_args_reserve_purchase.total_price);
				}
				break;
				case ActionName.add_extra_frame:
				{
					var request_args_add_extra_frame = (RequestParam_add_extra_frame) m_requestParam;
					argsObj.set("target", request_args_add_extra_frame.target.ToString());
				}
				break;
				// use_character_remake_ticket and reset_active_runes_with_fairy_coin take no
				// arguments and land here, sending JSONObject.NullObject as args.
				default:
					argsObj = JSONObject.NullObject;
					break;
				}
				// The signature is the current local time in 100-nanosecond ticks, as a decimal
				// string, so two builds of the same request carry different values.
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
			
			// is_ok and error_code come only from this check; the per-action cases add no fields.
			is_ok = ActionApi.IsOKCheck (_json, ref error_code);
			// Each case only picks the matching empty response type, so the caller can tell which
			// action replied.
			switch (m_actionName) {
			case ActionName.cancel_purchase_reservation:
			{
				var response_args_cancel_purchase_reservation = new ResponseParam_cancel_purchase_reservation ();
				result_action.responses = response_args_cancel_purchase_reservation;
			}
			break;
			case ActionName.finish_purchase:
			{
				var response_args_finish_purchase = new ResponseParam_finish_purchase ();
				result_action.responses = response_args_finish_purchase;
			}
			break;
			case ActionName.reserve_purchase:
			{
				var response_args_reserve_purchase = new ResponseParam_reserve_purchase ();
				result_action.responses = response_args_reserve_purchase;
			}
			break;
			case ActionName.use_character_remake_ticket:
			{
				var response_args_use_character_remake_ticket = new ResponseParam_use_character_remake_ticket ();
				result_action.responses = response_args_use_character_remake_ticket;
			}
			break;
			case ActionName.reset_active_runes_with_fairy_coin:
			{
				var response_args_reset_active_runes_with_fairy_coin = new ResponseParam_reset_active_runes_with_fairy_coin ();
				result_action.responses = response_args_reset_active_runes_with_fairy_coin;
			}
			break;
			case ActionName.add_extra_frame:
			{
				var response_args_add_extra_frame = new ResponseParam_add_extra_frame ();
				result_action.responses = response_args_add_extra_frame;
			}
			break;
			}

			result_action.responses.is_ok = is_ok;
			result_action.responses.error_code = error_code;
			return result_action;
		}
	}
}
