/*
 * Builds requests for, and parses replies from, the stamina stored script. Two actions are
 * supported: recovering stamina and reading the current value. The ActionName given to the
 * constructor drives both the args switch and the ResponseCallback switch. Only recovery sends its
 * own arguments. Both replies are reduced to a single stamina integer plus the shared is_ok and
 * error_code.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class StaminaStoredAction : NetAction
    {
        /// <summary>
        /// Member names are sent verbatim as the script key, so they must match the server's keys.
        /// </summary>
        public enum ActionName
        {
            recover_by_fairy_coin,
            refer_to_current_stamina,
        }

        private ActionName m_actionName;

        public StaminaStoredAction(ActionName _action_name, RequestParam _req = null)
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
                param.Add("name", new JSONObject("StaminaRubyStoredScript"));
                param.Add("key", new JSONObject(m_actionName.ToString()));

                JSONObject json_arg;
                switch (m_actionName)
                {
                    case ActionName.recover_by_fairy_coin:
                        {
                            // For this action the request must be a
                            // RequestParam_recover_by_fairy_coin; any other non-null type makes
                            // the cast throw.
                            RequestParam_recover_by_fairy_coin inst = (RequestParam_recover_by_fairy_coin)m_requestParam;
                            json_arg = new JSONObject();
                            // The recover type goes out as its LabeledEnum label string, not as
                            // its numeric value, next to the requested count.
                            string type = LabeledEnum.ToLabel(inst.recover_type);
                            json_arg.set("type", type);
                            json_arg.set("num", inst.num);
                        }
                        break;
                    default:
                        // refer_to_current_stamina takes this branch, so it needs no request
                        // object and sends only the signature.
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
                case ActionName.recover_by_fairy_coin:
                    {
                        var param = new ResponseParam_recover_by_fairy_coin();
                        // Both actions read the same "stamina" field, so callers get the
                        // post-action value from either reply type.
                        param.stamina = JSONHelper.GetInt(_json, "stamina");
                        
                        result.responses = param;
                    }
                    break;
                case ActionName.refer_to_current_stamina:
                    {
                        var param = new ResponseParam_refer_to_current_stamina();
                        param.stamina = JSONHelper.GetInt(_json, "stamina");

                        result.responses = param;
                    }
                    break;
                default:
                    break;
            }
            // The success flag and error code both come from IsOKCheck, because neither case
            // changes next.
            result.responses.is_ok = next;
            result.responses.error_code = code;
            return result;
        }

        public class RequestParam_recover_by_fairy_coin : RequestParam
        {
            public ApiCommonData.StaminaRecoverType recover_type;
            public int num;
        }
        public class ResponseParam_recover_by_fairy_coin : ActionResult.Response
        {
            public int stamina;
        }

        public class RequestParam_refer_to_current_stamina : RequestParam
        {
        }
        public class ResponseParam_refer_to_current_stamina : ActionResult.Response
        {
            public int stamina;
        }
    }
}
