/*
 * Drives the town stored script: full recovery, visiting a town, listing rewards and receiving one
 * reward. The constructor stores the action and request; args casts the request per action and
 * adds a tick signature, and ResponseCallback builds the action's ResponseParam. Full recovery and
 * visit replies carry only status. The rewards list and reward receipt parse fields and set is_ok
 * by their own rules instead of IsOKCheck's flag, while error_code always comes from IsOKCheck.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class TownStoredAction : NetAction
    {
        public enum ActionName
        {
            /// <summary>
            /// Member names are sent as the script key verbatim.
            /// </summary>
            full_recovery,
            visit,
            rewards_list,
            receive_reward,
        }

        private ActionName m_actionName;

        public TownStoredAction(ActionName _action_name, RequestParam _req = null)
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
                param.Add("name", new JSONObject("TownRubyStoredScript"));
                param.Add("key", new JSONObject(m_actionName.ToString()));

                JSONObject json_arg;
                switch (m_actionName)
                {
                    case ActionName.full_recovery:
                        {
                            RequestParam_full_recovery inst = (RequestParam_full_recovery)m_requestParam;
                            json_arg = new JSONObject();
                            json_arg.set("gold", inst.gold);
                            // "camp" is sent only when true, so a false value is expressed by
                            // leaving the key out.
                            if (inst.camp)
                            {
                                json_arg.set("camp", inst.camp);
                            }
                        }
                        break;
                    case ActionName.visit:
                        {
                            RequestParam_visit inst = (RequestParam_visit)m_requestParam;
                            json_arg = new JSONObject();
                            // The town code is sent as a decimal string rather than a number.
                            json_arg.set("town_cd", inst.town_cd.ToString());
                        }
                        break;
                    case ActionName.receive_reward:
                        {
                            RequestParam_receive_reward inst = (RequestParam_receive_reward)m_requestParam;
                            json_arg = new JSONObject();
                            // The numeric item id is converted through ToItemcd before sending.
                            json_arg.set("item_id", ApiCommonData.DataUtil.ToItemcd(inst.item_id));
                        }
                        break;
                    default:
                        // rewards_list has no case here, so it needs no request object and sends
                        // only the signature.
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
                case ActionName.full_recovery:
                    {
                        ResponseParam_full_recovery param = new ResponseParam_full_recovery();
                        result.responses = param;
                    }
                    break;
                case ActionName.visit:
                    {
                        ResponseParam_visit param = new ResponseParam_visit();
                        result.responses = param;
                    }
                    break;
                case ActionName.rewards_list:
                    {
                        var param = new ResponseParam_rewards_list();
                        param.last_received_at = JSONHelper.GetString(_json, "last_received_at");
                        param.last_killed_rank_boss_at = JSONHelper.GetString(_json, "last_killed_rank_boss_at");

                        var jObj = _json.get("rewards_list");
                        // The "rewards_list" array is parsed into the response by ref; its IsOK
                        // feeds next_bonuses.
                        ApiCommonData.ParseItemConsumeList(jObj, ref param.rewards_list);
                        bool next_last_received_at = param.last_received_at != null || param.last_received_at != string.Empty;
                        bool next_last_killed_rank_boss_at = param.last_killed_rank_boss_at != null || param.last_killed_rank_boss_at != string.Empty;
                        bool next_bonuses = param.rewards_list.IsOK;

                        // The assignment below replaces this combination, so is_ok for
                        // rewards_list ends up true whatever IsOKCheck or these flags report.
                        next = next_bonuses && next_last_received_at && next_last_killed_rank_boss_at;
                        //連携時刻が未設定ならGetGift直後等であろうから、何もしない
                        next = true;

                        result.responses = param;
                    }
                    break;
                case ActionName.receive_reward:
                    {
                        var param = new ResponseParam_receive_reward();
                        param.item_id = (uint)JSONHelper.GetInt(_json, "item_id");
                        param.item_count = (uint)JSONHelper.GetInt(_json, "item_count");
                        param.warning = JSONHelper.GetString(_json, "warning");

                        result.responses = param;
                        // Success needs a positive id, a positive count and a warning that is
                        // present but empty. IsOKCheck's flag is discarded here, though its error
                        // code is kept. For example, item_id 5 with item_count 0 gives is_ok
                        // false.
                        bool has_item = (0 < param.item_id && 0 < param.item_count);
                        bool no_warning = (null != param.warning && string.Empty == param.warning);
                        next = has_item && no_warning;
                    }
                    break;
                default:
                    break;
            }
            result.responses.is_ok = next;
            result.responses.error_code = code;
            return result;
        }

        public class RequestParam_full_recovery : RequestParam
        {
            public int gold;
            public bool camp;
        }
        public class ResponseParam_full_recovery : ActionResult.Response
        {
        }

        public class RequestParam_visit : RequestParam
        {
            public int town_cd;
        }
        public class ResponseParam_visit : ActionResult.Response
        {
        }

        public class RequestParam_rewards_list : RequestParam 
        {

        }
        public class ResponseParam_rewards_list : ActionResult.Response
        {
            public ApiCommonData.ItemConsumeList rewards_list;
            public string last_received_at;
            public string last_killed_rank_boss_at;
        }

        public class RequestParam_receive_reward : RequestParam
        {
            public uint item_id;
        }

        public class ResponseParam_receive_reward : ActionResult.Response
        {
            public uint item_id;
            public uint item_count;
            public string warning;
        }
    }
}
