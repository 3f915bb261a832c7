/*
 * Handles hiring a companion NPC for a wage and dismissing one, through the server script
 * FellowRubyStoredScript. The action chosen in the constructor decides how args sends the NPC id
 * and how ResponseCallback reads the reply. The NPC type decides which argument name carries the
 * id, so player, event and other NPCs arrive under different keys.
 */
using System;
using System.Collections.Generic;

namespace Net {
	public class FellowStoredAction : NetAction {
		#region ActionNameの定義
		// アクションの名前.
		public enum ActionName {
			incoming,
			break_up,
		}
		#endregion ActionNameの定義
		
		
		#region フィールド変数
		private ActionName m_actionName;
		#endregion フィールド変数
		
		
		#region コンストラクタ
		public FellowStoredAction(ActionName _action_name, RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		#endregion コンストラクタ
		
		
		#region クラス定義
		// リクエストパラメータ.
		public class RequestParam_incoming : RequestParam {
			// NPCの種類.
			public ApiCommonData.NPCType npc_type;
			/// <summary>
			/// Starts as an empty string, so an unset id is still sent as a string.
			/// </summary>
			public string npc_id = string.Empty;
			public int wage;
		}
		
		// レスポンスパラメータ.
		public class ResponseParam_incoming : ActionResult.Response {
			public ApiCommonData.NPCInfo npc;
			public string warning;
		}
		
		
		// リクエストパラメータ.
		public class RequestParam_break_up : RequestParam {
			// NPCの種類.
			public ApiCommonData.NPCType npc_type;
			public string npc_id = string.Empty;
		}
		
		// レスポンスパラメータ.
		public class ResponseParam_break_up : ActionResult.Response {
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
				ret.Add("name", new libgss.JSONObject("FellowRubyStoredScript"));
				ret.Add("key", new libgss.JSONObject(m_actionName.ToString()));
				
				libgss.JSONObject args = new libgss.JSONObject();
				#region API引数作成.
				switch (m_actionName) {
				case ActionName.incoming:
					{
						// Any type other than PlayerNPC or EventNPC falls through to
						// legend_npc_id.
						RequestParam_incoming param = (RequestParam_incoming)m_requestParam;
						
						string region = string.Empty;
						if(param.npc_type == ApiCommonData.NPCType.PlayerNPC) {
							region = "player_id";
						}
						else if(param.npc_type == ApiCommonData.NPCType.EventNPC) {
							region = "event_npc_id";
						}
						else{
							region = "legend_npc_id";
						}
						
						// Exactly one id key is sent, plus wage. For example, an EventNPC with
						// wage 50 gives event_npc_id set to npc_id and wage 50.
						args.set(region, param.npc_id);
						args.set("wage", param.wage);
					}
					break;
					
				case ActionName.break_up:
					{
						// Uses the same key choice as incoming, but the id is first wrapped in a
						// JSONObject built from the string.
						RequestParam_break_up param = (RequestParam_break_up)m_requestParam;
						
						string region = string.Empty;
						libgss.JSONObject json_pack = null;
						if(param.npc_type == ApiCommonData.NPCType.PlayerNPC) {
							region = "player_id";
							json_pack = new libgss.JSONObject(param.npc_id);
						}
						else if(param.npc_type == ApiCommonData.NPCType.EventNPC) {
							region = "event_npc_id";
							json_pack = new libgss.JSONObject(param.npc_id);
						}
						else{
							region = "legend_npc_id";
							json_pack = new libgss.JSONObject(param.npc_id);
						}
						
						args.set(region, json_pack);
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
			// For both actions, isOk and error_code come only from IsOKCheck; neither branch
			// changes them.
			isOk = ActionApi.IsOKCheck(_json, ref error_code);

			#region レスポンス作成.
			switch (m_actionName) {
			case ActionName.incoming: {
					ResponseParam_incoming response = new ResponseParam_incoming();
					// npc is filled by ApiCommonData.ParseNPCInfo from the "npc" sub-object, while
					// warning is read as a plain string from the top level of the reply.
					libgss.JSONObject npc_json = JSONHelper.GetJSONObject(_json, "npc");
					ApiCommonData.ParseNPCInfo(npc_json, ref response.npc);
					response.warning = JSONHelper.GetString(_json, "warning");

					ret.responses = response;
				}
				break;

			case ActionName.break_up: {
					ResponseParam_break_up response = new ResponseParam_break_up();
					// break_up replies carry nothing to read beyond the status.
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
		#endregion メソッド
	}
}
