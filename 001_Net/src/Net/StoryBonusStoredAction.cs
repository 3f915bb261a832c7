/*
 * Requests a story bonus from its stored script by sending a cleared count, then reads back the
 * count and at most one bonus item. The constructor stores the action and request. The args getter
 * casts the request to RequestParam_get_bonus. ResponseCallback fills ResponseParam_get_bonus,
 * whose is_ok and error_code come only from IsOKCheck.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class StoryBonusStoredAction : NetAction
    {
        public enum ActionName
        {
            get_bonus,
        }

        private ActionName m_actionName;

        public StoryBonusStoredAction(ActionName _action_name, RequestParam _req = null)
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
                Dictionary<string, JSONObject> param = new Dictionary<string, JSONObject>();
                param.Add("name", new JSONObject("StoryBonusRubyStoredScript"));
                param.Add("key", new JSONObject(m_actionName.ToString()));

                JSONObject json_arg;
                switch (m_actionName)
                {
                    case ActionName.get_bonus:
                        {
                            // A null request or one of another type fails here, since get_bonus
                            // always reads cleared_count.
                            var info = (RequestParam_get_bonus)m_requestParam;
                            json_arg = new JSONObject();
                            // The field is sent under the key "count", and the reply echoes it
                            // back under the same key.
                            json_arg.set("count", info.cleared_count);
                        }
                        break;
                    default:
                        json_arg = JSONObject.NullObject;
                        break;
                }
                json_arg.set("signature", System.DateTime.Now.Ticks.ToString());
                param.Add("args", json_arg);

                return param;
            }
        }

        public override ActionResult ResponseCallback(JSONObject _json)
        {
            ActionResult result = new ActionResult();
            bool next = true;
            NetErrorCode.ErrorCode code = NetErrorCode.ErrorCode.is_ok;
            next = ActionApi.IsOKCheck(_json, ref code);
            switch (m_actionName)
            {
                case ActionName.get_bonus:
                    {
                        var param = new ResponseParam_get_bonus();
                        // The response is attached before parsing, so is_ok and error_code are set
                        // on it even if no bonus is present.
                        result.responses = param;
                        param.cleared_count = JSONHelper.GetInt(_json, "count");
                        JSONObject json = JSONHelper.GetJSONObject(_json, "bonus");
                        if( json != null )
                        {
                            // Only the first parsed item is kept. With a missing "bonus" object or
                            // an empty list, item_cd and item_num stay 0, which callers can use to
                            // detect that no bonus was granted.
                            var items = ApiCommonData.ParseCommonFormatServerItems(json);
                            if( items != null && items.Length > 0 )
                            {
                                param.item_cd = items[0].item_cd;
                                param.item_num = items[0].item_num;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            result.responses.is_ok = next;
            result.responses.error_code = code;
            return result;
        }

        public class RequestParam_get_bonus : RequestParam
        {
            public int cleared_count;
        }
        public class ResponseParam_get_bonus : ActionResult.Response
        {
            public uint item_cd;
            public int item_num;
            public int cleared_count;
        }
    }
}
