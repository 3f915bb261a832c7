/*
 * Sends a vehicle item code to the vehicle stored script, either to get off or to ride on, and
 * reads back a single integer item code. Both actions build the same argument shape and parse the
 * same way; only the script key differs. Their replies set is_ok to true whatever IsOKCheck
 * reports, though its error code is still stored.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class VehicleStoredAction : NetAction
    {
        /// <summary>
        /// The member name becomes the script key, which is the only difference between the two
        /// requests.
        /// </summary>
        public enum ActionName
        {
            get_off,
            ride_on,
        }

        private ActionName m_actionName;

        public VehicleStoredAction(ActionName _action_name, RequestParam _req = null)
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
                param.Add("name", new JSONObject("VehicleRubyStoredScript"));
                param.Add("key", new JSONObject(m_actionName.ToString()));

                JSONObject json_arg;
                switch (m_actionName)
                {
                    case ActionName.get_off:
                        {
                            RequestParam_get_off inst = (RequestParam_get_off)m_requestParam;
                            json_arg = new JSONObject();

                            // The int item code is cast to uint and converted through ToItemcd;
                            // the resulting string is what the server receives.
                            string base_cd = ApiCommonData.DataUtil.ToItemcd((uint)inst.item_cd);
                            json_arg.set("item_cd", base_cd);
                        }
                        break;
                    case ActionName.ride_on:
                        {
                            RequestParam_ride_on inst = (RequestParam_ride_on)m_requestParam;
                            json_arg = new JSONObject();

                            // Same conversion as get_off, so both requests carry an identical
                            // "item_cd" argument shape.
                            string base_cd = ApiCommonData.DataUtil.ToItemcd((uint)inst.item_cd);
                            json_arg.set("item_cd", base_cd);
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
                case ActionName.get_off:
                    {
                        ResponseParam_get_off param = new ResponseParam_get_off();
                        // GetInt is called with no key, so the item code is read from the reply
                        // JSON itself rather than from a named field.
                        param.item_cd = JSONHelper.GetInt( _json );
                        result.responses = param;
                        // The success flag from IsOKCheck is replaced here, so callers must
                        // inspect error_code to detect a server-side failure.
                        next = true;
                    }
                    break;
                case ActionName.ride_on:
                    {
                        ResponseParam_ride_on param = new ResponseParam_ride_on();
                        param.item_cd = JSONHelper.GetInt( _json );
                        result.responses = param;
                        // ride_on follows the same rule: is_ok is always true and error_code
                        // carries IsOKCheck's result.
                        next = true;
                    }
                    break;
                default:
                    break;
            }
            result.responses.is_ok = next;
            result.responses.error_code = code;
            return result;
        }

        public class RequestParam_get_off : RequestParam
        {
            public int item_cd;
        }
        public class ResponseParam_get_off : ActionResult.Response
        {
            public int item_cd;
        }

        public class RequestParam_ride_on : RequestParam
        {
            public int item_cd;
        }
        public class ResponseParam_ride_on : ActionResult.Response
        {
            public int item_cd;
        }
    }
}
