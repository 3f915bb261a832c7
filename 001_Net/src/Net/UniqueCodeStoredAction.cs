/*
 * Asks the unique-code stored script to issue a code for an event. The constructor stores the
 * action and a RequestParam_issue. The args getter sends its event_id with a tick signature.
 * ResponseCallback returns an empty ResponseParam_issue whose is_ok and error_code come from
 * IsOKCheck alone.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class UniqueCodeStoredAction : NetAction
    {
        public enum ActionName
        {
            issue,
        }

        private ActionName m_actionName;

        public UniqueCodeStoredAction(ActionName _action_name, RequestParam _req = null)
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
                param.Add("name", new JSONObject("UniqueCodeRubyStoredScript"));
                param.Add("key", new JSONObject(m_actionName.ToString()));

                JSONObject json_arg;
                switch (m_actionName)
                {
                    case ActionName.issue:
                        {
                            // issue always reads event_id, so a request of this type must be
                            // supplied to the constructor.
                            RequestParam_issue inst = (RequestParam_issue)m_requestParam;
                            json_arg = new JSONObject();
                            // The event id is sent as given; the code is assigned on the server
                            // and the reply carries no fields of its own here.
                            json_arg.set("event_id", inst.event_id);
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
                case ActionName.issue:
                    {
                        ResponseParam_issue param = new ResponseParam_issue();
                        // The reply is only checked for success; any body beyond what IsOKCheck
                        // reads is ignored.
                        result.responses = param;
                    }
                    break;
                default:
                    break;
            }
            result.responses.is_ok = next;
            result.responses.error_code = code;
            return result;
        }

        public class RequestParam_issue : RequestParam
        {
            public string event_id;
        }
        public class ResponseParam_issue : ActionResult.Response
        {
        }
    }
}
