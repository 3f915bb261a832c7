/*
 * Reports two field events to the server script FieldRubyStoredScript: meeting a monster's den and
 * touching a daimaseki. args builds the arguments for the action chosen in the constructor from
 * the matching request class. ResponseCallback returns an empty response whose status and error
 * code come only from IsOKCheck.
 */
using System;
using System.Collections.Generic;

namespace Net {
	public class FieldStoredAction : NetAction {
		// アクションの名前.
		public enum ActionName {
			// ==========================================================================
			// 	Monster's Den
			// ==========================================================================
			encounter_monsters_den,
			touch_daimaseki,
		}

		private ActionName m_actionName;

		public FieldStoredAction(ActionName _action_name, RequestParam _req = null) {
			m_actionName = _action_name;
			m_requestParam = _req;
		}

		// リクエストパラメータ.
		public class RequestParam_touch_daimaseki : RequestParam {
			/// <summary>
			/// Sent as the number after "DM" in daimaseki_cd.
			/// </summary>
			public int daimaskei_lv;
		}

		// レスポンスパラメータ.
		public class ResponseParam_touch_daimaseki : ActionResult.Response {
		}

		// リクエストパラメータ.
		public class RequestParam_encounter_monsters_den : RequestParam {
			/// <summary>
			/// When true, dungeon_cd is added to the request; map, area and rank are sent either
			/// way.
			/// </summary>
			public bool is_dungeon;
			public int dungeon_id;
			public int area_id;
			public int rank;
		}

		// レスポンスパラメータ.
		public class ResponseParam_encounter_monsters_den : ActionResult.Response {
		}

		// アクションAPIの名前を返す.
		public override string actionName {
			get { return "execute"; }
		}

		// 引数の一覧を送る.
		public override Dictionary<string, libgss.JSONObject> args {
			get {
				Dictionary<string, libgss.JSONObject> ret = new Dictionary<string, libgss.JSONObject>();
				ret.Add("name", new libgss.JSONObject("FieldRubyStoredScript"));
				// The key is the enum name, so the server receives the exact texts
				// encounter_monsters_den or touch_daimaseki.
				ret.Add("key", new libgss.JSONObject(m_actionName.ToString()));

				libgss.JSONObject args = new libgss.JSONObject();
				#region API引数作成.
				switch (m_actionName) {
					// ==========================================================================
					// Monster's Den
					// ==========================================================================
				case ActionName.encounter_monsters_den:
					{
						RequestParam_encounter_monsters_den param = (RequestParam_encounter_monsters_den)m_requestParam;

						// 経由してきたマップのIDを返す.
						// MapとDungeonが共用になっているので、IDが渡される。
						// "dungeon_id"で入力すること、厳守.
						args.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.dungeon_id));
						args.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.dungeon_id));
						// Unlike the treasure box requests, rank is sent as a two-digit string
						// rather than through a DataUtil code: rank 3 gives "03" and rank 12 gives
						// "12".
						args.set("rank_cd", param.rank.ToString("00"));

						// dungeon_cd comes from the same dungeon_id as map_cd and area_cd, so all
						// three codes describe one location.
						if (param.is_dungeon) {
							args.set("dungeon_cd", ApiCommonData.DataUtil.ToDungeonCode(param.dungeon_id));
						}
					}
					break;

					// ==========================================================================
					// ダイマスキにタッチした。
					// ==========================================================================
				case ActionName.touch_daimaseki:
					{
						RequestParam_touch_daimaseki param = (RequestParam_touch_daimaseki)m_requestParam;
						// No padding here: level 2 gives "DM2" and level 12 gives "DM12".
						args.set("daimaseki_cd", "DM" + param.daimaskei_lv);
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

		// JSONを受け取ったらレスポンスを作成する.
		public override ActionResult ResponseCallback(libgss.JSONObject _json) {
			ActionResult ret = new ActionResult();

			bool isOk = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			isOk = ActionApi.IsOKCheck(_json, ref error_code);

			#region レスポンス作成.
			switch (m_actionName) {
					// ==========================================================================
					// Monster's Den
					// ==========================================================================
				case ActionName.encounter_monsters_den: {
						// Neither reply has fields to read; the response exists only to carry
						// is_ok and error_code.
						ResponseParam_encounter_monsters_den response = new ResponseParam_encounter_monsters_den();
						ret.responses = response;
					}
					break;

					// ==========================================================================
					// ダイマスキにタッチした。
					// ==========================================================================
				case ActionName.touch_daimaseki: {
						ResponseParam_touch_daimaseki response = new ResponseParam_touch_daimaseki();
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
	}
}
