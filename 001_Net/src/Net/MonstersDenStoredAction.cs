/*
 * Sends the monster den route calls through the generic execute action, which names a server
 * script, a key and its arguments. Each of the four keys sends the same three arguments, with
 * location_id split into map and area codes, followed by a tick-based signature. ResponseCallback
 * creates the response class matching the key; only get_floor and route_give_up read data from the
 * reply, and get_floor replaces the server status check with its own test that floor data came
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using libgss;

namespace Net 
{
    public class MonstersDenStoredAction : NetAction 
    {
        /// <summary>
        /// The enum name is sent as the script key, so its spelling must match the script's
        /// entries.
        /// </summary>
        public enum ActionName 
        { 
            get_floor,
            route_boss_reward_lot,
            route_complete,
            route_give_up,
        }

        private ActionName m_actionName;

        /// <summary>
        /// _req must be the RequestParam class matching _action_name, since args casts it directly.
        /// </summary>
        public MonstersDenStoredAction ( ActionName _action_name, NetAction.RequestParam _req = null) 
        {
            m_actionName = _action_name;
            m_requestParam = _req;
        }
        public override string actionName 
        {
            // Every key goes through the one execute action; the script and key are chosen in
            // args.
            get { return "execute"; }
        }
        public override Dictionary<string, JSONObject> args 
        {
            get 
            {
                Dictionary<string, JSONObject> dic = new Dictionary<string, JSONObject>();

                dic.Add("name", new JSONObject("MonstersDenRubyStoredScript"));
                dic.Add("key", new JSONObject(m_actionName.ToString()));

                JSONObject arg = new JSONObject();

                switch (m_actionName) 
                {    
                    case ActionName.get_floor:
                    { 
                        RequestParam_get_floor param = (RequestParam_get_floor)m_requestParam;
                        // location_id is split into map and area codes by DataUtil, and the server
                        // receives both codes rather than the combined id.
                        arg.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.location_id));
                        arg.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.location_id));
                        arg.set("object_id", param.object_id);
                        break;
                    }
                    case ActionName.route_boss_reward_lot:
                    {
                        RequestParam_route_boss_reward_lot param = (RequestParam_route_boss_reward_lot)m_requestParam;
                        arg.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.location_id));
                        arg.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.location_id));
                        arg.set("object_id", param.object_id);
                        break;
                    }
                    case ActionName.route_complete:
                    {
                        RequestParam_route_complete param = (RequestParam_route_complete)m_requestParam;
                        arg.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.location_id));
                        arg.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.location_id));
                        arg.set("object_id", param.object_id);
                        break;
                    }
                    case ActionName.route_give_up:
                    {
                        RequestParam_route_give_up param = (RequestParam_route_give_up)m_requestParam;
                        arg.set("map_cd", ApiCommonData.DataUtil.ToMapCode(param.location_id));
                        arg.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(param.location_id));
                        arg.set("object_id", param.object_id);
                        break;
                    }
                    default:
                    {
                        arg = JSONObject.NullObject;
                        break;
                    }
                }

                // The local clock's tick count is attached as the signature on every call.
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
                case ActionName.get_floor:
                {
                    ResponseParam_get_floor res_param = new ResponseParam_get_floor();
                    // Floor data is parsed from the whole reply, then success is judged by
                    // content: the call counts as failed unless both floor_array and
                    // floor_progress are non-empty, whatever the status check said.
                    ApiCommonData.ParseMonsterDenFloorInfo(_json, ref res_param.floor_info);
                    result.responses = res_param;

                    is_ok = res_param.floor_info.floor_array != null && res_param.floor_info.floor_array.Length > 0
                        && res_param.floor_info.floor_progress != null && res_param.floor_info.floor_progress.Length > 0;

                    break;
                }
                case ActionName.route_boss_reward_lot:
                {
                    ResponseParam_route_boss_reward_lot res_param = new ResponseParam_route_boss_reward_lot();
                    // Only the status is reported; the reply body isn't read.
                    result.responses = res_param;
                    break;
                }
                case ActionName.route_complete:
                {
                    ResponseParam_route_complete res_param = new ResponseParam_route_complete();
                    result.responses = res_param;
                    break;
                }
                case ActionName.route_give_up:
                {
                    ResponseParam_route_give_up res_param = new ResponseParam_route_give_up();
                    // recent_location is always read; the shuffle info stays at its default unless
                    // world_shuffle is present.
                    res_param.recent_location = JSONHelper.GetString(_json, "recent_location");
                    JSONObject worldShuffleJson = _json.get("world_shuffle");
                    if (worldShuffleJson != null)
                    {
                        // シャッフル結果を反映
                        ApiCommonData.ParseWorldShuffleInfo( worldShuffleJson, ref res_param.info );
                    }
                    result.responses = res_param;
                    break;
                }
            }

            result.responses.is_ok = is_ok;
            result.responses.error_code = error_code;

            return result;
        }

        /// <summary> 挑戦中のフロア情報取得 </summary> 
        public class RequestParam_get_floor : NetAction.RequestParam 
        {
            /// <summary>
            /// A combined id that args splits into map and area codes.
            /// </summary>
            public int location_id;
            public int object_id;

            public RequestParam_get_floor() { }
        }
        public class ResponseParam_get_floor : ActionResult.Response 
        {
            /// <summary>
            /// Filled in place by ParseMonsterDenFloorInfo.
            /// </summary>
            public ApiCommonData.MonsterDenFloorInfo floor_info;

            public ResponseParam_get_floor() { }
        }

        /// <summary> ルートボス撃破報酬抽選 </summary>
        public class RequestParam_route_boss_reward_lot : NetAction.RequestParam 
        {
            public int location_id;
            public int object_id;

            public RequestParam_route_boss_reward_lot() { }
        }
        public class ResponseParam_route_boss_reward_lot : ActionResult.Response 
        {
            public ResponseParam_route_boss_reward_lot() { }
        }

        /// <summary> 平原の迷宮クリア時の処理 </summary>
        public class RequestParam_route_complete : NetAction.RequestParam 
        {
            public int location_id;
            public int object_id;

            public RequestParam_route_complete() { }
        }
        public class ResponseParam_route_complete : ActionResult.Response 
        {
            public ResponseParam_route_complete() { }
        }

        /// <summary> 平原の迷宮リタイア時の処理 </summary>
        public class RequestParam_route_give_up : NetAction.RequestParam 
        {
            public int location_id;
            public int object_id;

            public RequestParam_route_give_up() { }
        }
        public class ResponseParam_route_give_up : ActionResult.Response 
        {
            public string recent_location;
            /// <summary>
            /// Left at its default when the reply has no world_shuffle.
            /// </summary>
            public ApiCommonData.WorldShuffleInfo info;

            public ResponseParam_route_give_up() { }
        }
    }
}
