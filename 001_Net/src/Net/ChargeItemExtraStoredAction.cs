/*
 * Requests the server's diff of charge item master data since a version the client holds, and
 * turns the reply into added, deleted and updated ChargeItemInfo lists. The caller builds the
 * action with ActionName.master_diffs and a RequestParam_master_diffs. args reads that parameter
 * to form the request body, and ResponseCallback parses the reply into a
 * ResponseParam_master_diffs. ResponseCallback calls ParseDiffData once per diff category, and
 * each call fills a list created just before.
 */
using System.Collections.Generic;
using libgss;

namespace Net {
	public class ChargeItemExtraStoredAction : NetAction {
		private ActionName m_actionName = ActionName.master_diffs;
		
		/// <summary>
		/// Unlike the script-based actions, the action name sent is the enum member's own name, so
		/// master_diffs goes out as "master_diffs".
		/// </summary>
		public override string actionName { get { return m_actionName.ToString (); } }

		public ChargeItemExtraStoredAction (ActionName _action_name, NetAction.RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		
		#region RequestParams
		public class RequestParam_master_diffs : NetAction.RequestParam {
			public string downloaded_version = string.Empty;
		}
		
		#endregion RequestParams
		
		#region ResponseParams
		public class ResponseParam_master_diffs : ActionResult.Response {
			public string origin_version = string.Empty;
			public string download_version = string.Empty;
			public List<ApiCommonData.ChargeItemInfo> added_list;
			public List<ApiCommonData.ChargeItemInfo> deleted_list;
			public List<ApiCommonData.ChargeItemInfo> updated_list;
		}
		#endregion ResponseParams
		
		public enum ActionName {
			master_diffs
		}

		/// <summary>
		/// リクエストを行うとき呼び出されます。
		/// </summary>
		public override Dictionary<string, JSONObject> args {
			get {
				Dictionary<string, JSONObject> responseArgs = new Dictionary<string, JSONObject>();
				
				switch (m_actionName) {
				case ActionName.master_diffs:
					// m_requestParam must be a RequestParam_master_diffs: any other type throws
					// InvalidCastException here, and a null one fails on the next field read.
					RequestParam_master_diffs request_args_master_diffs = (RequestParam_master_diffs) m_requestParam;
					JSONObject downloaded_versions_jsonObject_master_diffs = new JSONObject();
					{
						// The client's version is filed under the single key ProductItem, so the
						// body becomes downloaded_versions: { ProductItem: <downloaded_version> }.
						downloaded_versions_jsonObject_master_diffs.set ("ProductItem", request_args_master_diffs.downloaded_version);
						responseArgs.Add ("downloaded_versions", downloaded_versions_jsonObject_master_diffs);
					}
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
			is_ok = true;
			
			switch (m_actionName) {
			case ActionName.master_diffs:
				ResponseParam_master_diffs response_args_master_diffs = new ResponseParam_master_diffs ();
				{
					// The reply is read as an array and only its first element is used. A count of
					// zero leaves responses unset, so the fallback after the switch supplies a
					// plain Response.
					int docCount = JSONHelper.GetArrayCount (_json);
					if (docCount > 0) {
						JSONObject script2 = JSONHelper.GetJSONObjectInArray (_json, 0);
						if (script2 != null) {
							response_args_master_diffs.origin_version = JSONHelper.GetString (script2, "origin_version");
							// The server's field named version is stored as download_version.
							response_args_master_diffs.download_version = JSONHelper.GetString (script2, "version");
							response_args_master_diffs.added_list = new List<ApiCommonData.ChargeItemInfo> ();
							response_args_master_diffs.deleted_list = new List<ApiCommonData.ChargeItemInfo> ();
							response_args_master_diffs.updated_list = new List<ApiCommonData.ChargeItemInfo> ();

							JSONObject diffContent = script2.get ("diff_content");
							// responses is set only when diff_content exists. Without it the
							// versions parsed above are dropped, and the caller gets a bare
							// Response rather than a ResponseParam_master_diffs.
							if (diffContent != null) {
								JSONObject added = diffContent.get ("added_documents");
								if (added != null) {
									ParseDiffData (added, ref response_args_master_diffs.added_list);
								}
								JSONObject deleted = diffContent.get ("deleted_documents");
								if (deleted != null) {
									ParseDiffData (deleted, ref response_args_master_diffs.deleted_list);
								}
								JSONObject updated = diffContent.get ("updated_documents");
								if (updated != null) {
									ParseDiffData (updated, ref response_args_master_diffs.updated_list);
								}
								result_action.responses = response_args_master_diffs;
							}
						}
					}
				}
				break;
			}

			// This fallback guarantees is_ok and error_code have an object to be written to,
			// whichever step above left responses unset.
			if (result_action.responses == null) {
				result_action.responses = new ActionResult.Response ();
			}
			result_action.responses.is_ok = is_ok;
			result_action.responses.error_code = error_code;
			return result_action;
		}
		/// <summary>
		/// Appends one ChargeItemInfo per non-null object in the given JSON array, in array order.
		/// Null entries are skipped, so the list can end up shorter than the array.
		/// </summary>
		private void ParseDiffData (JSONObject _json, ref List<ApiCommonData.ChargeItemInfo> _list)
		{
			int cnt = JSONHelper.GetArrayCount (_json);
			for (int i = 0; i < cnt; i++) {
				JSONObject json = JSONHelper.GetJSONObjectInArray (_json, i);
				if (json == null) {
					continue;
				}
				ApiCommonData.ChargeItemInfo info = new ApiCommonData.ChargeItemInfo ();
				info.product_id = JSONHelper.GetString (json, "product_id");
				// GetInt results are cast to uint, so a negative value wraps: -1 becomes
				// 4294967295.
				info.item_cd = (uint)JSONHelper.GetInt (json, "item_cd");
				info.item_key = JSONHelper.GetString (json, "item_key");
				info.item_amount = (uint)JSONHelper.GetInt (json, "item_amount");
				info.bonus_item_amount = (uint)JSONHelper.GetInt (json, "bonus_item_amount");
				_list.Add (info);
			}
		}
	}
}
