/*
 * Sends princess commands to PrincessRubyStoredScript through the execute action and parses the
 * replies. The args getter builds arguments per key, adding optional revival fields only when set
 * and a single command code for action_command; break_up sends none of its own, and every call
 * carries a tick-based signature. ResponseCallback maps each key to its response class; revival
 * judges success by the returned id, and action_command fills princess status and command effect
 * from two sub-objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using libgss;


namespace Net
{
    public class PrincessStoredAction : NetAction
    {
        /// <summary>
        /// The enum name is sent as the script key, so its spelling must match the script's
        /// entries.
        /// </summary>
        public enum ActionName
        {
            revival,        // 復活
            break_up,       // 破談
            action_command, // お姫様のアクションコマンド
        };
        private ActionName m_actionName;
        /// <summary>
        /// _req must be the RequestParam class matching _action_name, since args casts it directly.
        /// </summary>
        public PrincessStoredAction(ActionName _action_name, NetAction.RequestParam _req = null)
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
                Dictionary<string, JSONObject> dic = new Dictionary<string, JSONObject>();

                dic.Add("name", new JSONObject("PrincessRubyStoredScript"));
                dic.Add("key", new JSONObject(m_actionName.ToString()));
                JSONObject arg = new JSONObject();
                switch (m_actionName)
                {                    
                    case ActionName.revival:
                        RequestParam_revival param01 = (RequestParam_revival)m_requestParam;
                        // Each revival field is sent only when set: a zero id or item_cd, or a
                        // type of None, leaves its key out of the request.
                        if (0 < param01.id)
                        {
                            arg.set("princess_cd", (int)param01.id);
                        }
                        if (ApiCommonData.PrincessType.None != param01.type)
                        {
                            arg.set("princess_type", (int)param01.type);
                        }
                        if (0 < param01.item_cd)
                        {
                            // item_cd is zero-padded to nine digits, e.g. 1234 becomes
                            // "000001234".
                            arg.set("item_cd", param01.item_cd.ToString("D9"));
                        }
                        break;

                    case ActionName.action_command:
                        {
                            var reqParam = (RequestParam_action_command)m_requestParam;

                            // Princess id, table id and command index are folded into one command
                            // code by DataUtil, and only that code is sent.
                            var cmdCode = ApiCommonData.DataUtil.BuildPrincessCommandId(
                                                reqParam.princess_id,
                                                reqParam.table_id,
                                                reqParam.command_idx
                                          );

                            arg.set("command_cd", cmdCode);
                        }
                        break;

                    default:
                        arg = JSONObject.NullObject;
                        break;
                }

                // Attached to every call, including break_up, which has no other arguments.
                arg.set("signature", System.DateTime.Now.Ticks.ToString());

                dic.Add("args", arg);
                return dic;
            }
        }
        public override ActionResult ResponseCallback(JSONObject _json)
        {
            ActionResult result = new ActionResult();
            bool is_ok = true;
            NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
            is_ok = ActionApi.IsOKCheck(_json, ref error_code);
            switch (m_actionName)
            {
                case ActionName.revival:
                {
                    ResponseParam_revival resParam = new ResponseParam_revival();
                    // The reply is read as a single integer into id, and the call counts as failed
                    // unless that id is positive, replacing the status check result.
                    resParam.id = (uint)JSONHelper.GetInt(_json);
                    result.responses = resParam;
                    is_ok = (0 < resParam.id);
                    break;
                }
                case ActionName.break_up:
                {
                    ResponseParam_break_up resParam = new ResponseParam_break_up();
                    result.responses = resParam;
                    break;
                }
                case ActionName.action_command:
                    {
                        var resParam = new ResponseParam_action_command();

                        // The "status" object fills info and the "effect" object fills cmd, both
                        // in place; the third argument 0 selects the user princess.
                        ApiCommonData.ParsePrincessInfo(
                            JSONHelper.GetJSONObject(_json, "status"),
                            ref resParam.info, 
                            0 // ユーザプリンセスを指定
                        );

                        ApiCommonData.ParsePrincessCmdInfo(
                            JSONHelper.GetJSONObject(_json, "effect"),
                            ref resParam.cmd
                        );

                        result.responses = resParam;
                    }
                    break;

                default:
                    break;
            }

            result.responses.is_ok = is_ok;
            result.responses.error_code = error_code;
            return result;
        }
        public class RequestParam_revival : NetAction.RequestParam
        {
            /// <summary>
            /// Zero means unset and leaves princess_cd out of the request; item_cd below works the
            /// same way.
            /// </summary>
            public uint id;
            /// <summary>
            /// None means unset and leaves princess_type out of the request.
            /// </summary>
            public ApiCommonData.PrincessType type;
            public uint item_cd;
        }
        public class ResponseParam_revival : ActionResult.Response
        {
            public uint id;
        }
        public class RequestParam_break_up : NetAction.RequestParam
        {
        }
        public class ResponseParam_break_up : ActionResult.Response
        {
        }

        public class RequestParam_action_command : NetAction.RequestParam
        {
            /// <summary>
            /// Combined with table_id and command_idx into the command_cd that args sends.
            /// </summary>
            public uint princess_id;
            public uint table_id;
            public int command_idx;
        }
        public class ResponseParam_action_command : ActionResult.Response
        {
            /// <summary>
            /// Filled from the reply's "status" object; cmd comes from "effect".
            /// </summary>
            public ApiCommonData.PrincessInfo info;
            public ApiCommonData.PrincessCmdInfo cmd;
        }
    }
}
