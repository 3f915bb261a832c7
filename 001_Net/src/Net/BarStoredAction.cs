/*
 * Calls the bar stored script for NPC hiring and its experience rewards, and converts replies into
 * NPC lists, hire history, and gold and job experience totals. The args getter sends arguments
 * only for pickup_npc and update_message; every other action sends just the signature.
 * ResponseCallback builds each action's response type. For pickup_npc, check_rewards,
 * receive_rewards and hired_history it sets is_ok to true whatever IsOKCheck said, while
 * error_code keeps IsOKCheck's value. ParseHireExpInfo is shared by the two reward actions:
 * check_rewards reads plain per-job values from a rewards object, and receive_rewards reads
 * per-job level results from the whole reply.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class BarStoredAction : NetAction
    {
        private BarStoredAction.ActionName m_actionName;

        public BarStoredAction(BarStoredAction.ActionName _action_name, NetAction.RequestParam _req = null)
        {
            this.m_actionName = _action_name;
            this.m_requestParam = _req;
        }

        public override string actionName
        {
            get
            {
                return "execute";
            }
        }

        public override Dictionary<string, JSONObject> args
        {
            get
            {
                Dictionary<string, JSONObject> dictionary = new Dictionary<string, JSONObject>();
                dictionary.Add("name", new JSONObject("BarRubyStoredScript"));
                dictionary.Add("key", new JSONObject(this.m_actionName.ToString()));
                JSONObject jsonobject = new JSONObject();
                switch (this.m_actionName)
                {
                    case BarStoredAction.ActionName.pickup_npc:
                        {

                            BarStoredAction.RequestParam_pickup_npc requestParam_pickup_npc = (BarStoredAction.RequestParam_pickup_npc)this.m_requestParam;
                            // num defaults to -1, so it is left out unless a positive count was
                            // set.
                            if (requestParam_pickup_npc.num > 0)
                            {
                                jsonobject.set("num", requestParam_pickup_npc.num);
                            }
                            // town_cd is left out when it is null or empty.
                            if (!string.IsNullOrEmpty(requestParam_pickup_npc.town_cd))
                            {

                                jsonobject.set("town_cd ", requestParam_pickup_npc.town_cd);
                            }
                        }
                        break;
                    case BarStoredAction.ActionName.update_message:
                        {

                            BarStoredAction.RequestParam_update_message requestParam_update_message = (BarStoredAction.RequestParam_update_message)this.m_requestParam;
                            // The message text is sent exactly as given.
                            jsonobject.set("message", requestParam_update_message.message);
                        }
                        break;
                    default:
                        // introduce, check_rewards, receive_rewards and hired_history have no case
                        // here and take this path.
                        jsonobject = JSONObject.NullObject;
                        break;
                }
                jsonobject.set("signature", DateTime.Now.Ticks.ToString());
                dictionary.Add("args", jsonobject);
                return dictionary;
            }
        }

        public override ActionResult ResponseCallback(JSONObject _json)
        {
            ActionResult actionResult = new ActionResult();
            bool is_ok = true;
            NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
            is_ok = ActionApi.IsOKCheck(_json, ref error_code);
            switch (this.m_actionName)
            {
                case BarStoredAction.ActionName.pickup_npc:
                    {
                        BarStoredAction.ResponseParam_pickup_npc responseParam_pickup_npc = new BarStoredAction.ResponseParam_pickup_npc();
                        // The array is sized by arraySize, so an error reply that is not an array
                        // gives an empty list. is_ok is then forced to true.
                        responseParam_pickup_npc.m_npc_list = new ApiCommonData.NPCInfo[_json.arraySize];
                        for (int i = 0; i < _json.arraySize; i++)
                        {
                            // Each element is parsed in place into its array slot through ref.
                            ApiCommonData.ParseNPCInfo(_json.get(i), ref responseParam_pickup_npc.m_npc_list[i]);
                        }
                        actionResult.responses = responseParam_pickup_npc;
                        is_ok = true;
                        break;
                    }
                case BarStoredAction.ActionName.introduce:
                    {
                        BarStoredAction.ResponseParam_introduce responseParam_introduce = new BarStoredAction.ResponseParam_introduce();
                        actionResult.responses = responseParam_introduce;
                        break;
                    }
                case BarStoredAction.ActionName.update_message:
                    {
                        BarStoredAction.ResponseParam_update_message responseParam_update_message = new BarStoredAction.ResponseParam_update_message();
                        actionResult.responses = responseParam_update_message;
                        break;
                    }
                case BarStoredAction.ActionName.check_rewards:
                    {
                        BarStoredAction.ResponseParam_check_rewards responseParam_check_rewards = new BarStoredAction.ResponseParam_check_rewards();
                        // rewards comes from the "rewards" key. If it is missing or unavailable,
                        // info keeps its defaults: gold 0, and exp and exp_result null.
                        JSONObject rewards = JSONHelper.GetJSONObjectByKeyArray(_json, new string[]
                        {
                            "rewards"
                        });
                        if (JSONHelper.IsAvailable(rewards))
                        {
                            // Passing false fills info.exp with plain per-job values and leaves
                            // exp_result null.
                            BarStoredAction.ParseHireExpInfo(rewards, ref responseParam_check_rewards.info, false);
                        }
                        actionResult.responses = responseParam_check_rewards;
                        is_ok = true;
                        break;
                    }
                case BarStoredAction.ActionName.receive_rewards:
                    {
                        BarStoredAction.ResponseParam_receive_rewards responseParam_receive_rewards = new BarStoredAction.ResponseParam_receive_rewards();
                        // Passing true fills info.exp_result with level data and leaves info.exp
                        // null, so HireExpInfo.IsExist here only reflects gold.
                        BarStoredAction.ParseHireExpInfo(_json, ref responseParam_receive_rewards.info, true);
                        actionResult.responses = responseParam_receive_rewards;
                        is_ok = true;
                        break;
                    }
                case BarStoredAction.ActionName.hired_history:
                    {
                        BarStoredAction.ResponseParam_hired_history responseParam_hired_history = new BarStoredAction.ResponseParam_hired_history();
                        // Same pattern as pickup_npc: the array is sized by arraySize and each
                        // slot is parsed in place.
                        responseParam_hired_history.m_hired_list = new ApiCommonData.NPCHiredInfo[_json.arraySize];
                        for (int i = 0; i < _json.arraySize; i++)
                        {
                            ApiCommonData.ParseNPCHiredInfo(_json.get(i), ref responseParam_hired_history.m_hired_list[i]);
                        }
                        actionResult.responses = responseParam_hired_history;
                        is_ok = true;
                        break;
                    }
            }
            // Every ActionName member has a case, so responses is non-null here.
            actionResult.responses.is_ok = is_ok;
            actionResult.responses.error_code = error_code;
            return actionResult;
        }

        /// <summary>
        /// Fills _info only when _json is available; otherwise _info is left untouched. gold is
        /// read first, then each key under "exp" is turned into a JobType by LabeledEnum.ToEnum. In
        /// result mode each key should map to an object with level, exp and is_level_up. In plain
        /// mode each key should map to a number.
        /// </summary>
        public static void ParseHireExpInfo(JSONObject _json, ref BarStoredAction.HireExpInfo _info, bool _is_result = false)
        {
            if (!JSONHelper.IsAvailable(_json))
            {
                return;
            }
            _info.gold = JSONHelper.GetInt(_json, "gold");
            JSONObject exp = JSONHelper.GetJSONObjectByKeyArray(_json, new string[]
            {
                "exp"
            });
            if (JSONHelper.IsAvailable(exp))
            {
                // An exp object with no keys leaves both arrays as they were, null for a fresh
                // info.
                string[] keys = exp.Keys;
                if (keys != null && 0 < keys.Length)
                {
                    if (_is_result)
                    {
                        // The array is sized to the key count. A key whose value is not an
                        // available object keeps a default entry in its slot, so the array can
                        // hold blank items.
                        _info.exp_result = new BarStoredAction.HireExpInfo.JobExpResult[keys.Length];
                        for (int i = 0; i < keys.Length; i++)
                        {
                            JSONObject job_exp = JSONHelper.GetJSONObjectByKeyArray(exp, new string[]
                            {
                                keys[i]
                            });
                            if (JSONHelper.IsAvailable(job_exp))
                            {
                                _info.exp_result[i] = default(BarStoredAction.HireExpInfo.JobExpResult);
                                _info.exp_result[i].type = LabeledEnum.ToEnum<ApiCommonData.JobType>(keys[i]);
                                _info.exp_result[i].level = JSONHelper.GetInt(job_exp, "level");
                                _info.exp_result[i].total_exp = JSONHelper.GetInt(job_exp, "exp");
                                _info.exp_result[i].is_level_up = JSONHelper.GetBool(job_exp, "is_level_up");
                            }
                        }
                    }
                    else
                    {
                        _info.exp = new BarStoredAction.HireExpInfo.JobExp[keys.Length];
                        for (int j = 0; j < keys.Length; j++)
                        {
                            // value comes straight from exp[key]: {"k": 120} gives one JobExp
                            // whose type is k's enum and whose value is 120.
                            _info.exp[j] = default(BarStoredAction.HireExpInfo.JobExp);
                            _info.exp[j].type = LabeledEnum.ToEnum<ApiCommonData.JobType>(keys[j]);
                            _info.exp[j].value = JSONHelper.GetInt(exp, keys[j]);
                        }
                    }
                }
            }
        }

        public enum ActionName
        {
            update_message,
            pickup_npc,
            introduce,
            check_rewards,
            receive_rewards,
            hired_history,
        }

        public class RequestParam_update_message : NetAction.RequestParam
        {
            public string message;
        }

        public class ResponseParam_update_message : ActionResult.Response
        {
        }

        public class RequestParam_pickup_npc : NetAction.RequestParam
        {
            public string town_cd;

            /// <summary>
            /// -1 means not set; args sends num only when it is above 0.
            /// </summary>
            public int num = -1;
        }

        public class ResponseParam_pickup_npc : ActionResult.Response
        {
            public ApiCommonData.NPCInfo[] m_npc_list;
        }

        public class RequestParam_introduce : NetAction.RequestParam
        {
        }

        public class ResponseParam_introduce : ActionResult.Response
        {
        }

        public class RequestParam_check_rewards : NetAction.RequestParam
        {
        }

        public class ResponseParam_check_rewards : ActionResult.Response
        {
            public BarStoredAction.HireExpInfo info;
        }

        public class RequestParam_receive_rewards : NetAction.RequestParam
        {
        }

        public class ResponseParam_receive_rewards : ActionResult.Response
        {
            public BarStoredAction.HireExpInfo info;
        }

        public class RequestParam_hired_history : NetAction.RequestParam
        {
        }

        public class ResponseParam_hired_history : ActionResult.Response
        {
            public ApiCommonData.NPCHiredInfo[] m_hired_list;
        }

        public struct HireExpInfo
        {
            /// <summary>
            /// True if gold is positive or any plain exp value is positive; exp_result is not
            /// checked. For example, gold 0 with exp values 0 and 30 gives true.
            /// </summary>
            public bool IsExist
            {
                get
                {
                    if (this.gold > 0)
                    {
                        return true;
                    }
                    if (this.exp != null)
                    {
                        for (int i = 0; i < this.exp.Length; i++)
                        {
                            if (this.exp[i].value > 0)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// True only when exp was parsed and nothing in it is positive. Gold 0 with all exp
            /// values 0 gives true. Gold 0 with exp null gives false, so an info that was never
            /// parsed is neither existing nor empty.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return !this.IsExist && this.exp != null;
                }
            }

            public int gold;

            /// <summary>
            /// Filled only by ParseHireExpInfo in plain mode, one entry per key under "exp".
            /// </summary>
            public BarStoredAction.HireExpInfo.JobExp[] exp;

            /// <summary>
            /// Filled only in result mode, one entry per key; it stays null after a plain parse.
            /// </summary>
            public BarStoredAction.HireExpInfo.JobExpResult[] exp_result;

            public struct JobExp
            {
                public ApiCommonData.JobType type;

                public int value;
            }

            public struct JobExpResult
            {
                public ApiCommonData.JobType type;

                public int level;

                public int total_exp;

                public bool is_level_up;
            }
        }
    }
}
