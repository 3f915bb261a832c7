/*
 * Describes one stored-script call, selected by ActionName, as a NetAction. The args property
 * builds the request body from a fixed script name, the enum name as key, and an args object that
 * carries a tick-based signature. ResponseCallback turns the reply JSON into a
 * ResponseParam_shuffle. It then stamps the ok flag and error code from ActionApi.IsOKCheck onto
 * that result.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class WorldShuffleStoredAction : NetAction
    {
        public enum ActionName
        {
            shuffle
        }
        private ActionName m_actionName;

        public WorldShuffleStoredAction(ActionName _action_name, NetAction.RequestParam _req = null)
        {
            m_actionName = _action_name;
            m_requestParam = _req;
        }

        public override string actionName
        {
            get
            {
                // Every action of this class uses the same API name. The script name and key in
                // args choose the operation.
                return "execute"; //ApiName
            }
        }
        public override Dictionary<string, JSONObject> args
        {
            get 
            {
                Dictionary<string, JSONObject> ret = new Dictionary<string, JSONObject>();
                ret.Add("name", new JSONObject("WorldShuffleRubyStoredScript"));
                // The key is the enum member name, so shuffle sends "shuffle".
                ret.Add("key", new JSONObject(m_actionName.ToString()));
                JSONObject args = new JSONObject();

                #region timestamp
                // No case is listed, so every action name takes the default branch and args
                // becomes JSONObject.NullObject.
                switch (m_actionName) {
                    default:
                        args = JSONObject.NullObject;
                        break;
                }
                #endregion

                // Adds the current local time in ticks, so requests built at different moments
                // carry different values.
                args.@set("signature", DateTime.Now.Ticks.ToString());
                ret.Add("args", args);
                return ret;
            }
        }
        public override ActionResult ResponseCallback(JSONObject _json)
        {
            ActionResult ret = new ActionResult();
            bool is_ok = true;
            NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
            // The flag and code from this check are written onto the response after the switch, so
            // they are the values callers see.
            is_ok = ActionApi.IsOKCheck(_json, ref error_code);

            #region result
            switch (m_actionName)
            {
                case ActionName.shuffle:
                {                    
                        var param2 = new ResponseParam_shuffle();
                        // info is passed by ref so the parser can assign it directly.
                        ApiCommonData.ParseWorldShuffleInfo(_json, ref param2.info);
                        param2.is_ok = param2.info.IsAvailable; 

                        ret.responses = param2;
                        break;
                    }
            }
			#endregion
				
            ret.responses.is_ok = is_ok;
			ret.responses.error_code = error_code;
    
            return ret;
        }

        #region Response

        public class ResponseParam_shuffle : ActionResult.Response
        {
            public ApiCommonData.WorldShuffleInfo info;
        };

        #endregion
        #region Request
        /// <summary>
        /// Declares no fields, so it adds nothing to RequestParam.
        /// </summary>
        public class RequestParam_shuffle : RequestParam
        {
            public RequestParam_shuffle()
            {
            }
        }
    
        #endregion
    }
}
