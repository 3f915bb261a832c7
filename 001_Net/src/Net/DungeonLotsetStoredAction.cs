/*
 * Wraps the two entries of the DungeonLotsetRubyStoredScript server script: prize_list fetches the
 * prize list and cast_lots draws one lot. args sends the script name, the action as key and, for
 * cast_lots, whether fairy coin is used. ResponseCallback fills the matching nested response type
 * from the reply.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
	public class DungeonLotsetStoredAction : NetAction
	{
		public enum ActionName
		{
			prize_list,
			cast_lots,
		}
		
		private ActionName m_actionName = default(ActionName);
		
		/// <summary>
		/// cast_lots needs a RequestParam_cast_lots as _req, since args casts m_requestParam to it;
		/// prize_list may pass null.
		/// </summary>
		public DungeonLotsetStoredAction(ActionName _action_name, RequestParam _req = null)
				: base()
		{
			m_actionName = _action_name;
			m_requestParam = _req;
		}

		public override string actionName
		{
			get { return "execute"; }
		}
		
		public override Dictionary<string, JSONObject> args
		{
			get
			{
				Dictionary<string, JSONObject> arg_dic = new Dictionary<string, JSONObject>();
				arg_dic.Add("name", new JSONObject("DungeonLotsetRubyStoredScript"));
				arg_dic.Add("key", new JSONObject(m_actionName.ToString()));

				JSONObject args_js = new JSONObject();
				switch( m_actionName )
				{
				case ActionName.cast_lots:
					{
						RequestParam_cast_lots param = (RequestParam_cast_lots)m_requestParam;
						args_js.set("fairy_coin", param.use_fairy_coin);
					}
					break;
				// prize_list sends no parameters and uses JSONObject.NullObject as the argument
				// object.
				default:
					args_js = JSONObject.NullObject;
					break;
				}

				args_js.set("signature",DateTime.Now.Ticks.ToString());

				arg_dic.Add("args", args_js);

				return arg_dic;
			}
		}
		
		public override ActionResult ResponseCallback(JSONObject _json)
		{
			ActionResult result = new ActionResult();
			
			bool is_ok = true;
			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			// Here is_ok and error_code come only from ActionApi.IsOKCheck; neither case overrides
			// them.
			is_ok = ActionApi.IsOKCheck(_json, ref error_code);
			
			switch( m_actionName )
			{
			case ActionName.prize_list:
				{
					ResponseParam_prize_list res = new ResponseParam_prize_list ();
					
					result.responses = res;

					//景品情報のパース
					JSONObject prize_list_json = _json.get ("prize_list");
					ApiCommonData.ParseItemConsumeList (prize_list_json, ref res.prize_list);
				}
				break;

			case ActionName.cast_lots:
				{
					ResponseParam_cast_lots res = new ResponseParam_cast_lots();

					result.responses = res;
					// The reply's item_count key lands in item_num; item_cd is read as an int and
					// cast to uint.
					res.item_cd = (uint)JSONHelper.GetInt(_json, "item_cd");
					res.item_num = JSONHelper.GetInt(_json, "item_count");
				}
				break;
				
			default:
				break;
			}

			result.responses.is_ok = is_ok;
			result.responses.error_code = error_code;
			
			return result;
		}
		
		public class ResponseParam_prize_list : ActionResult.Response
		{
			public ApiCommonData.ItemConsumeList prize_list;//景品の種類
		}

		public class RequestParam_cast_lots : NetAction.RequestParam
		{
			/// <summary>
			/// Sent as the "fairy_coin" argument of cast_lots.
			/// </summary>
			public bool use_fairy_coin;
		}
		
		public class ResponseParam_cast_lots : ActionResult.Response
		{
			public uint item_cd;
			public int item_num;
		}
	}
}
