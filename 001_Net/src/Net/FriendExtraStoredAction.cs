/*
 * Wraps friend chat and present exchange calls to the server script FriendExtraRubyStoredScript.
 * The action chosen in the constructor decides which RequestParam class args casts and how it
 * becomes arguments; the other player is always sent as target_id. ResponseCallback then builds
 * the matching response. Two of the chat reads take the reply as a bare array and one as a bare
 * number, not as an object. ParseCommentInfoList and ParseCommentInfo together turn an array of
 * comments into CommentInfo values.
 */
using System;
using System.Collections.Generic;

namespace Net {
	public class FriendExtraStoredAction : NetAction {
		#region ActionNameの定義
		// アクションの名前.
		public enum ActionName {
			get_current_chat_comment,
			get_current_chat_count,
			get_past_chat_comment,
			post_chat_comment,
			receive_present,
			send_present,
		}
		#endregion ActionNameの定義
		
		
		#region フィールド変数
		/// <summary>
		/// Format of the outgoing "time" argument: month, day and hour have no zero padding, while
		/// minutes and seconds always have two digits.
		/// </summary>
		private const string DATE_FORMAT = "yyyy/M/d H:mm:ss";
		private ActionName m_actionName;
		#endregion フィールド変数
		
		
		#region コンストラクタ
		public FriendExtraStoredAction(ActionName _action_name, RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		#endregion コンストラクタ
		
		
		#region クラス定義
		// リクエストパラメータ.
		public class RequestParam_get_current_chat_comment : RequestParam {
			public string player_id = string.Empty;
			/// <summary>
			/// Left unset (DateTime.MinValue), no time is sent at all; get_current_chat_count
			/// follows the same rule.
			/// </summary>
			public DateTime date;
		}
		
		// レスポンスパラメータ.
		public class ResponseParam_get_current_chat_comment : ActionResult.Response {
			public CommentInfo[] comment_list;
		}
		
		
		// リクエストパラメータ.
		public class RequestParam_get_current_chat_count : RequestParam {
			public string player_id = string.Empty;
			public DateTime date;
		}
		
		// レスポンスパラメータ.
		public class ResponseParam_get_current_chat_count : ActionResult.Response {
			public int comment_count;
		}
		
		
		// リクエストパラメータ.
		public class RequestParam_get_past_chat_comment : RequestParam {
			public string player_id = string.Empty;
			/// <summary>
			/// Always sent; an unset value is formatted as DateTime.MinValue.
			/// </summary>
			public DateTime date;
		}
		
		// レスポンスパラメータ.
		public class ResponseParam_get_past_chat_comment : ActionResult.Response {
			public CommentInfo[] comment_list;
		}
		
		
		// リクエストパラメータ.
		public class RequestParam_post_chat_comment : RequestParam {
			public string player_id = string.Empty;
			public string message = string.Empty;
		}
		
		// レスポンスパラメータ.
		public class ResponseParam_post_chat_comment : ActionResult.Response {
		}


		// リクエストパラメータ.
		public class RequestParam_receive_present : RequestParam {
			public string player_id = string.Empty;
		}
		
		// レスポンスパラメータ.
		public class ResponseParam_receive_present : ActionResult.Response {
		}
		
		
		// リクエストパラメータ.
		public class RequestParam_send_present : RequestParam {
			public string player_id = string.Empty;
			/// <summary>
			/// Picks which field is sent: Equipment sends equip, and every other kind sends
			/// consume.
			/// </summary>
			public ApiCommonData.ItemKind item_kind;
			public ApiCommonData.ItemConsume consume;
			public ApiCommonData.ItemEquip equip;
		}
		
		// レスポンスパラメータ.
		public class ResponseParam_send_present : ActionResult.Response {
		}

		public struct CommentInfo {
			public string sender_id;
			public string receiver_id;
			public string message;
			/// <summary>
			/// Converted by ToDateTimeJP from the reply's created_at string. It stays
			/// DateTime.MinValue when the comment entry was null.
			/// </summary>
			public DateTime created_at;
		}
		#endregion クラス定義
		
		
		#region プロパティ
		// アクションAPIの名前を返す.
		public override string actionName {
			get { return "execute"; }
		}
		
		// 引数の一覧を送る.
		public override Dictionary<string, libgss.JSONObject> args {
			get {
				Dictionary<string, libgss.JSONObject> ret = new Dictionary<string, libgss.JSONObject>();
				ret.Add("name", new libgss.JSONObject("FriendExtraRubyStoredScript"));
				ret.Add("key", new libgss.JSONObject(m_actionName.ToString()));
				
				libgss.JSONObject args = new libgss.JSONObject();
				#region API引数作成.
				switch (m_actionName) {
				case ActionName.get_current_chat_comment:
					{
						RequestParam_get_current_chat_comment param = (RequestParam_get_current_chat_comment)m_requestParam;
						args.set("target_id", param.player_id);
						
						// A DateTime field that was never set equals DateTime.MinValue, so leaving
						// date alone leaves "time" out.
						if(param.date != DateTime.MinValue) {
							args.set("time", param.date.ToString(DATE_FORMAT));
						}
					}
					break;
				case ActionName.get_current_chat_count:
					{
						RequestParam_get_current_chat_count param = (RequestParam_get_current_chat_count)m_requestParam;
						args.set("target_id", param.player_id);
						
						if(param.date != DateTime.MinValue) {
							args.set("time", param.date.ToString(DATE_FORMAT));
						}
					}
					break;
				case ActionName.get_past_chat_comment: 
					{
						RequestParam_get_past_chat_comment param = (RequestParam_get_past_chat_comment)m_requestParam;
						args.set("target_id", param.player_id);
						
						// GET_PAST_CHAT_COMMENTは必ず過去を取得するため、代替値は使用しない.
						args.set("time", param.date.ToString(DATE_FORMAT));
					}
					break;
				case ActionName.post_chat_comment:
					{
						RequestParam_post_chat_comment param = (RequestParam_post_chat_comment)m_requestParam;
						args.set("target_id", param.player_id);
						args.set("message", param.message);
					}
					break;
				case ActionName.receive_present:
					{
						RequestParam_receive_present param = (RequestParam_receive_present)m_requestParam;
						args.set("target_id", param.player_id);
					}
					break;
				case ActionName.send_present:
					{
						RequestParam_send_present param = (RequestParam_send_present)m_requestParam;
						args.set("target_id", param.player_id);
						// present_type is sent as the label of item_kind from LabeledEnum, not as
						// its number.
						args.set("present_type", LabeledEnum.ToLabel(param.item_kind));
						libgss.JSONObject json = new libgss.JSONObject();
						if(param.item_kind == ApiCommonData.ItemKind.Equipment) {
							json = ApiCommonData.CreateJSONFromItemEquip(ref param.equip);
						}
						else{
							// Consumables go as a one-entry object keyed by item_cd padded to nine
							// digits. For example, item_cd 1234 with num 5 gives {"000001234": 5}.
							json.set(param.consume.item_cd.ToString("d9"), param.consume.num);
						}
						args.set("present", json);
					}
					break;
				default:
					args = libgss.JSONObject.NullObject;
					break;
				}
				#endregion API引数作成終わり.

				// シグネチャー.
				args.set("signature", DateTime.Now.Ticks.ToString());

				ret.Add("args", args);
				return ret;
			}
		}
		#endregion プロパティ
		
		
		#region メソッド
		// JSONを受け取ったらレスポンスを作成する.
		public override ActionResult ResponseCallback(libgss.JSONObject _json) {
			ActionResult ret = new ActionResult();
			
			bool isOk = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			// error_code always comes from IsOKCheck. The three chat reads then force isOk to
			// true, while the other actions keep the IsOKCheck result.
			isOk = ActionApi.IsOKCheck(_json, ref error_code);

			#region レスポンス作成.
			switch (m_actionName) {
				case ActionName.get_current_chat_comment: {
					ResponseParam_get_current_chat_comment response = new ResponseParam_get_current_chat_comment();
					
					// The whole reply is read as the comment array, not as a field inside it.
					response.comment_list = ParseCommentInfoList(_json);
					ret.responses = response;
					isOk = true;
				}
				break;
				
				case ActionName.get_current_chat_count: {
					ResponseParam_get_current_chat_count response = new ResponseParam_get_current_chat_count();
					// The whole reply is read as a single integer, which is the count.
					response.comment_count = _json.toInt();
					ret.responses = response;
					isOk = true;
				}
				break;
				
				case ActionName.get_past_chat_comment: {
					ResponseParam_get_past_chat_comment response = new ResponseParam_get_past_chat_comment();
					
					response.comment_list = ParseCommentInfoList(_json);
					ret.responses = response;
					isOk = true;
				}
				break;
				
				case ActionName.post_chat_comment: {
					ResponseParam_post_chat_comment response = new ResponseParam_post_chat_comment();
					ret.responses = response;
				}
				break;

				case ActionName.receive_present: {
					ResponseParam_receive_present response = new ResponseParam_receive_present();
					ret.responses = response;
				}
				break;
				
				case ActionName.send_present: {
					ResponseParam_send_present response = new ResponseParam_send_present();
					ret.responses = response;
				}
				break;
				
				default:
					break;
			}
			#endregion レスポンス作成終わり.
			ret.responses.is_ok = isOk;
			ret.responses.error_code = error_code;

			return ret;
		}
		
		/// <summary>
		/// Fills every CommentInfo field from one array entry; created_at is converted from its
		/// string form by ToDateTimeJP.
		/// </summary>
		public void ParseCommentInfo(libgss.JSONObject _json, ref CommentInfo _info) {
			_info.sender_id = JSONHelper.GetString(_json, "sender_id");
			_info.receiver_id = JSONHelper.GetString(_json, "receiver_id");
			_info.message = JSONHelper.GetString(_json, "message");
			_info.created_at = ApiCommonData.DataUtil.ToDateTimeJP(JSONHelper.GetString(_json, "created_at"), false);
		}

		public CommentInfo[] ParseCommentInfoList(libgss.JSONObject _json) {
			// The result is sized to the array count, so a count of 0 gives an empty array rather
			// than null.
			int array_count = JSONHelper.GetArrayCount(_json);

			CommentInfo[] ret_list = new CommentInfo[array_count];
			for (int i = 0; i < array_count; ++i) {
				libgss.JSONObject json_info = JSONHelper.GetJSONObjectInArray(_json, i);
				// A null entry is skipped, leaving that slot as a default CommentInfo with null
				// strings and created_at at DateTime.MinValue. The result keeps the reply's length
				// and positions.
				if (json_info == null) {
					continue;
				}
				ParseCommentInfo(json_info, ref ret_list[i]);
			}

			return ret_list;
		}
		#endregion メソッド
	}
}
