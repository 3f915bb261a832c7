/*
 * Redeems a present code through PresentCodeRubyStoredScript's use_code key via the execute
 * action. The args getter sends the code as present_cd. ResponseCallback reads the reply as an
 * array of granted items, each with an id and a count, into ItemConsume entries; the reported
 * is_ok comes from the server status check.
 */
using System.Collections.Generic;
using UnityEngine;
using libgss;



namespace Net {
    public class PresentCodeStoredAction : NetAction {
        public enum ActionName {
            use_code,
        };
        private ActionName m_actionName;
        /// <summary>
        /// _req must be a RequestParam_use_code for use_code, since args casts it directly.
        /// </summary>
        public PresentCodeStoredAction( ActionName _action_name, NetAction.RequestParam _req = null) {
            m_actionName = _action_name;
            m_requestParam = _req;
        }
        public override string actionName {
            get { return "execute"; }
        }
        public override Dictionary<string, JSONObject> args {
            get {
                Dictionary<string, JSONObject> dic = new Dictionary<string, JSONObject>();               
                dic.Add( "name", new JSONObject( "PresentCodeRubyStoredScript" ) );
                dic.Add( "key", new JSONObject( m_actionName.ToString() ) );
                JSONObject arg = new JSONObject();
                switch (m_actionName) {
                    case ActionName.use_code:
                        RequestParam_use_code param01 = (RequestParam_use_code)m_requestParam;
                        // Sent as a plain string under present_cd.
                        arg.set("present_cd", param01.present_cd);
                        break;

                    default:
                        arg = JSONObject.NullObject;
                        break;
                }
                dic.Add( "args", arg );
                return dic;
            }
        }
        public override ActionResult ResponseCallback(JSONObject _json) {
            ActionResult result = new ActionResult();
            bool is_ok = true;
            NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
            is_ok = ActionApi.IsOKCheck(_json, ref error_code);
            switch (m_actionName) {
                case ActionName.use_code:
                {
                    ResponseParam_use_code resParam = new ResponseParam_use_code();
                    // A null, non-array or empty reply leaves items null.
                    if (_json != null && _json.IsArray &&  0 < _json.arraySize )
                    {
                        resParam.items = new ApiCommonData.ItemConsume[_json.arraySize];
                        // Entries that aren't objects are skipped but keep their slot, so items
                        // matches the reply array's length; e.g. [{"id":5,"num":2}] gives one
                        // entry with item_cd 5 and num 2.
                        for (int i = 0; i < _json.arraySize; i++)
                        {
                            JSONObject jsonCategory = JSONHelper.GetJSONObjectInArray(_json, i);
                            if (jsonCategory == null) continue;

                            resParam.items[i].item_cd = JSONHelper.GetInt(jsonCategory , "id");
                            resParam.items[i].num = JSONHelper.GetInt(jsonCategory , "num");
                        }                        
                    }
                    resParam.is_ok = (resParam.items != null);
                    result.responses = resParam;
                    break;
                }
                default:
                    break;
            }

            // These overwrite any is_ok set in the case above, so the reported result is the
            // status check's.
            result.responses.is_ok = is_ok;
            result.responses.error_code = error_code;
            return result;
        }
        /// <summary>
        /// プレゼントコードを使用する
        /// </summary>
        public class RequestParam_use_code : NetAction.RequestParam {
            public string present_cd;
        }
        /// <summary>
        /// プレゼントコードを使用する
        /// </summary>
        public class ResponseParam_use_code : ActionResult.Response {
            /// <summary>
            /// Null when the reply held no item array.
            /// </summary>
            public ApiCommonData.ItemConsume[] items;
        }
    }
}
