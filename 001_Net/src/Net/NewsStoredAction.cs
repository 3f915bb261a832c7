/*
 * Asks NewsRubyStoredScript for news_of_the_day through the execute action, sending no arguments,
 * and returns the reply's "news" string as news_text.
 */
using System.Collections.Generic;
using UnityEngine;
using libgss;



namespace Net {
    public class NewsStoredAction : NetAction {
        public enum ActionName {
            news_of_the_day,
        };
        private ActionName m_actionName;
        /// <summary>
        /// _req is accepted but not stored; this call takes no parameters.
        /// </summary>
        public NewsStoredAction( ActionName _action_name, NetAction.RequestParam _req = null) {
            m_actionName = _action_name;
        }
        public override string actionName {
            get { return "execute"; }
        }
        public override Dictionary<string, JSONObject> args {
            get {
                Dictionary<string, JSONObject> dic = new Dictionary<string, JSONObject>();               
                dic.Add( "name", new JSONObject( "NewsRubyStoredScript" ) );
                dic.Add( "key", new JSONObject( m_actionName.ToString() ) );
                // The script takes no arguments, so a JSON null is sent in their place.
                dic.Add( "args", JSONObject.NullObject);
                return dic;
            }
        }
        public override ActionResult ResponseCallback(JSONObject _json) {
            ActionResult result = new ActionResult();
            bool is_ok = true;
            NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
            is_ok = ActionApi.IsOKCheck(_json, ref error_code);
            switch (m_actionName) {
                case ActionName.news_of_the_day:
                    ResponseParam_news_of_the_day resParam = new ResponseParam_news_of_the_day();
                    // Reads the "news" field from the top level of the reply.
                    resParam.news_text = JSONHelper.GetString(_json, "news");
                    result.responses = resParam;
                    break;
                default:
                    break;
            }

            result.responses.is_ok = is_ok;
            result.responses.error_code = error_code;
            return result;
        }
        public class RequestParam_news_of_the_day : NetAction.RequestParam {
        }
        public class ResponseParam_news_of_the_day : ActionResult.Response {
            public string news_text = string.Empty;
        }
    }
}
