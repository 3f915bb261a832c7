/*
 * Wraps the turtle race stored script: drawing a race lineup with odds, placing a bet, and polling
 * the race result. Only bet sends arguments of its own; lottery and race_result send just the
 * signature. Each reply is parsed into its ResponseParam type, and is_ok is then set by that
 * action's field checks rather than by IsOKCheck, whose error code is still stored.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class TurtleRaceStoredAction : NetAction
    {
        public enum ActionName
        {
            lottery,
            bet,
            /// <summary>
            /// Member names are sent verbatim as the script key.
            /// </summary>
            race_result
        }

        private ActionName m_actionName;

        public TurtleRaceStoredAction(ActionName _action_name, RequestParam _req = null)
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
                param.Add("name", new JSONObject("TurtleRaceRubyStoredScript"));
                param.Add("key", new JSONObject(m_actionName.ToString()));

                JSONObject json_arg;
                switch (m_actionName)
                {
                    // Only bet has a case; lottery and race_result fall to the default and need no
                    // request object.
                    case ActionName.bet:
                        {
                            RequestParam_bet inst = (RequestParam_bet)m_requestParam;
                            json_arg = new JSONObject();
                            json_arg.set("turtle_list_id", inst.turtle_list_id);

                            // The turtle list is optional: a null or empty array leaves
                            // "turtle_list" out entirely.
                            if ( null != inst.turtle_list_ary && 0 < inst.turtle_list_ary.Length )
                            {
                                JSONObject obj = ApiCommonData.CreateTurtleInfoJSON(inst.turtle_list_ary);
                                json_arg.set("turtle_list", obj);
                            }

                            // The bet type is sent as its integer value, not as a label.
                            json_arg.set("bet_mode", (int)inst.turtle_bet_type);

                            // Each chosen turtle id is appended in order to a JSON array under
                            // "bet_turtle"; a null or empty array omits the key.
                            if (null != inst.turtle_bet_id && 0 < inst.turtle_bet_id.Length)
                            {
                                JSONObject obj = new JSONObject();
                                for (int i = 0; i < inst.turtle_bet_id.Length; ++i )
                                {
                                    obj.add( inst.turtle_bet_id[i] );
                                }
                                json_arg.set("bet_turtle", obj);
                            }

                            json_arg.set("bet_money", inst.trule_bet_money);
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
                case ActionName.lottery:
                    {
                        var param = new ResponseParam_lottery();
                        param.turtle_list_id = JSONHelper.GetInt(_json, "turtle_list_id");
                        // The win odds parser receives the turtle list just filled in, so the
                        // turtle list must be parsed first.
                        ApiCommonData.ParseTurtleInfo(_json, ref param.turtle_list_ary);
                        ApiCommonData.ParseTurtleWinOddsInfo(_json, param.turtle_list_ary, ref param.win_odds_ary);
                        ApiCommonData.ParseTurtleExactaOddsInfo(_json, ref param.exacta_odds_ary);

                        result.responses = param;
                        // Lottery succeeds only when the list id is nonzero and the turtle,
                        // win-odds and exacta-odds arrays are all non-null and non-empty.
                        next = !(0 == param.turtle_list_id ||
                                null == param.turtle_list_ary || 0 >= param.turtle_list_ary.Length ||
                                null == param.win_odds_ary || 0 >= param.win_odds_ary.Length ||
                                null == param.exacta_odds_ary || 0 >= param.exacta_odds_ary.Length);
                    }
                    break;
                case ActionName.bet:
                    {
                        var param = new ResponseParam_bet();
                        // "betted_at" is read as an int and widened into the long field. A zero or
                        // missing value marks the bet as failed.
                        param.time_stamp = JSONHelper.GetInt(_json, "betted_at");
                        param.gold = JSONHelper.GetInt(_json, "gold");
                        result.responses = param;
                        next = !(0 == param.time_stamp);
                    }
                    break;
                case ActionName.race_result:
                    {
                        var param = new ResponseParam_race_result();
                        ApiCommonData.ParseTurtleRaceResultInfo(_json, ref param.RaceResult);
                        result.responses = param;
                        // A result time of 0 is what marks the race as finished; while it is
                        // nonzero the race is still running and is_ok stays true.
                        param.RaceEnd = (param.RaceResult.time == 0);

                        next = true;
                        if (param.RaceEnd)
                        {
                            // Once the race has ended, both the first-place id and turtle_id_2rd
                            // must be non-empty for is_ok to be true.
                            next = !(string.IsNullOrEmpty(param.RaceResult.turtle_id_1st) ||
                                    string.IsNullOrEmpty(param.RaceResult.turtle_id_2rd));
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

        public class RequestParam_lottery : RequestParam
        {
        }
        public class ResponseParam_lottery : ActionResult.Response
        {
            public int turtle_list_id;
            public ApiCommonData.TurtleInfo[] turtle_list_ary;
            public ApiCommonData.TurtleWinOddsInfo[] win_odds_ary;
            public ApiCommonData.TurtleExactaOddsInfo[] exacta_odds_ary;
        }

        public class RequestParam_bet : RequestParam
        {
            public int turtle_list_id;
            public ApiCommonData.TurtleInfo[] turtle_list_ary;
            public ApiCommonData.BetType turtle_bet_type;
            public string[] turtle_bet_id;
            public int trule_bet_money;
        }
        public class ResponseParam_bet : ActionResult.Response
        {
            public long time_stamp;
            public int gold;
        }

        public class RequestParam_race_result : RequestParam
        {
        }
        public class ResponseParam_race_result : ActionResult.Response
        {
            public bool RaceEnd;
            public ApiCommonData.TurtleRaceResultInfo RaceResult;
        }
    }
}
