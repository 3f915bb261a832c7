/*
 * Sends an equipment change to the server script EquipmentRubyStoredScript. args turns the
 * RequestParam_update_equipment kept since construction into a fixed list of twelve equipment ids,
 * plus an optional list of parts to hide. ResponseCallback returns an empty response whose status
 * comes only from IsOKCheck.
 */
using System;
using System.Collections.Generic;

namespace Net {
	public class EquipmentStoredAction : NetAction {
		#region ActionNameの定義
		// アクションの名前.
		public enum ActionName {
			// 装備交換.
			update_equipment,
		}
		#endregion ActionNameの定義
		
		
		#region フィールド変数
		private ActionName m_actionName;
		#endregion フィールド変数
		
		
		#region コンストラクタ
		public EquipmentStoredAction(ActionName _action_name, RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}
		#endregion コンストラクタ
		
		
		#region クラス定義
		// リクエストパラメータ.
		public class RequestParam_update_equipment : RequestParam {
			public ApiCommonData.EquipmentInfo equip_info;
			public ApiCommonData.AvatartInfo.HeadVisibleType head_visible_type;
			
			
			/// <summary>
			/// Setup runs at construction, so equip_info is prepared before the caller fills it and
			/// before args reads equip_list.
			/// </summary>
			public RequestParam_update_equipment() : base() {
				equip_info.Setup();
			}
		}
		
		// レスポンスパラメータ.
		public class ResponseParam_update_equipment : ActionResult.Response {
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
				ret.Add("name", new libgss.JSONObject("EquipmentRubyStoredScript"));
				ret.Add("key", new libgss.JSONObject(m_actionName.ToString()));
				
				libgss.JSONObject args = new libgss.JSONObject();
				#region API引数作成.
				switch (m_actionName) {
				case ActionName.update_equipment:
					{
						RequestParam_update_equipment param = (RequestParam_update_equipment)m_requestParam;
						
						// 装備品配列を作る.
						libgss.JSONObject equipments = new libgss.JSONObject();
						// Always sends twelve entries in slot order, so equip_list must hold at
						// least twelve. Each entry carries only the id.
						for(int i = 0;i < 12;++i) {
							libgss.JSONObject equip_info = new libgss.JSONObject();
							equip_info.set("id", param.equip_info.equip_list[i].id);
							equipments.add(equip_info);
						}
						args.set("equipment", equipments);
						
						// 透明オプションがある場合.
						if(param.head_visible_type != ApiCommonData.AvatartInfo.HeadVisibleType.VISIBLE) {
							libgss.JSONObject invisible_json = new libgss.JSONObject();
							
							// invisibleオプションを作る.
							string invisible_key = null;
							if(param.head_visible_type == ApiCommonData.AvatartInfo.HeadVisibleType.INVISIBLE) {
								invisible_key = "head";
							}
							
							// The key is added to a JSON list, so "invisible" is sent as an array
							// of part names, for example ["head"].
							invisible_json.add(invisible_key);
							
							args.set("invisible", invisible_json);
						}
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
			isOk = ActionApi.IsOKCheck(_json, ref error_code);

			#region レスポンス作成.
			switch (m_actionName) {
			case ActionName.update_equipment: {
					// No fields of this reply are read; success and error_code come only from
					// IsOKCheck.
					ResponseParam_update_equipment response = new ResponseParam_update_equipment();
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
