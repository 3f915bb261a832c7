/*
 * Uses and grants important items through the stored script ImportantItemRubyStoredScript, called
 * as "execute" with the operation name as key. use_important_item serialises its ItemUseInfo with
 * ApiCommonData.CreateJSONFromItemUseInfo. get_important_item sends a nine-digit item code and an
 * amount. Neither reply is parsed beyond the OK flag and error code, so both response types carry
 * only that status.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Net;
using libgss;

namespace Net
{
	//-------------------------------------------------------
	// コンソール画面からリクエストを送信するのにも使用します。
	// ■ use_important_item
    //    大事なアイテムを使用する
	// ■ get_important_item
    //    大事なアイテムを取得する
	// ■ その他
	//    詳しくはドキュメントを参照して下さい。
	//-------------------------------------------------------
	public class ImportantItemStoredAction : NetAction
	{
		public enum ActionName{
			use_important_item,
			get_important_item,
		}

        #region Request/ResponseParam
        //リクエストパラメータ
        public class RequestParam_use_important_item : RequestParam
        {
            public ApiCommonData.ItemUseInfo use_info;
        }
        //応答パラメータ
        public class ResponseParam_use_important_item : ActionResult.Response
        {
        }
        //リクエストパラメータ
        public class RequestParam_get_important_item : RequestParam
        {
            /// <summary>
            /// Only item_cd is read from it when the request is built.
            /// </summary>
            public ApiCommonData.ItemImportant itemimportant;
            /// <summary>
            /// Sent unchanged as amount.
            /// </summary>
            public int amount;
        }
        //応答パラメータ
        public class ResponseParam_get_important_item : ActionResult.Response
        {

        }
        #endregion

        private ActionName m_actionName = ActionName.use_important_item;

        /*
		 * コンストラクタ
		 * */
        public ImportantItemStoredAction(ActionName _action_name, NetAction.RequestParam _req = null)
		{
			// Chooses the branch in both args and ResponseCallback; the request parameter must be
			// the matching subclass, or its as cast yields null.
			m_actionName = _action_name;
            m_requestParam = _req;

		}

		public override string actionName { get { return "execute"; } }
		
		#region 作成
		//-------------------------------------------------------
		// 各種アクション生成
		//-------------------------------------------------------
		public override Dictionary<string, JSONObject> args {
			get {
				Dictionary<string, JSONObject> _args = new Dictionary<string, JSONObject>();
				//リソース名
                _args.Add("name", new JSONObject("ImportantItemRubyStoredScript"));
				
				//キー名
				_args.Add("key",new JSONObject( m_actionName.ToString())); 
				
				//引数生成
				JSONObject _json = new JSONObject();
				
				switch(m_actionName){
					case ActionName.use_important_item:
                    {
                        var _param = m_requestParam as RequestParam_use_important_item;
                        // The whole argument object comes from the helper, and the signature is
                        // added to it afterwards.
                        _json = ApiCommonData.CreateJSONFromItemUseInfo(ref _param.use_info);
                        break;
                    }
                   case ActionName.get_important_item:
                    {
                        var _param = m_requestParam as RequestParam_get_important_item;
                        // D9 pads the code to nine digits, e.g. 1234 becomes "000001234".
                        _json.set("item_cd", _param.itemimportant.item_cd.ToString("D9"));
                        _json.set("amount", _param.amount);
                        break;
                    }
                    default:
                        // Reached only by a value outside the two defined operations, so the
                        // arguments start from JSONObject.NullObject.
                        _json = JSONObject.NullObject;
                        break;
                }
                // Ticks differ between requests built at different moments, so each carries its
                // own signature string.
                _json.set("signature", DateTime.Now.Ticks.ToString());
				_args.Add("args",_json);
				return _args;
			}
		}
		#endregion
		
		#region 応答
		//-------------------------------------------------------
		// レスポンスを処理する
		//-------------------------------------------------------
		public override ActionResult ResponseCallback (JSONObject _json)
		{
            ActionResult _result = new ActionResult();
			//Ok判定
			bool _isOK = true;
			NetErrorCode.ErrorCode _error = NetErrorCode.ErrorCode.is_ok;
			_isOK = ActionApi.IsOKCheck(_json, ref _error);
			// Both cases only create the response object; no field of the reply body is read.
			switch(m_actionName){
				case ImportantItemStoredAction.ActionName.use_important_item:
				{
					var _res = new ResponseParam_use_important_item();
					_result.responses = _res;
                    break;
				}
                case ImportantItemStoredAction.ActionName.get_important_item:
				{
					var _res = new ResponseParam_get_important_item();
					_result.responses = _res;
					break;
				}
			}
            // Status from IsOKCheck is the only information the caller receives for either
            // operation.
            _result.responses.is_ok = _isOK;
            _result.responses.error_code = _error;
            return _result;
		}
		#endregion
	};
};
