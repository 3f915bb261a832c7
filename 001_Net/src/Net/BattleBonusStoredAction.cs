/*
 * Asks the battle bonus stored script for a fortune and turns the reply into a FortuneInfo. args
 * has no per-action case, so every action sends the script name, the key and a
 * JSONObject.NullObject argument value with the signature set on it. ResponseCallback keeps
 * IsOKCheck's outcome separate from the final flag, which lets a passing reply that is not an
 * object be reported as a day limit instead of a failure.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class BattleBonusStoredAction : NetAction
    {
        private BattleBonusStoredAction.ActionName m_actionName;

        public BattleBonusStoredAction(BattleBonusStoredAction.ActionName _action_name, NetAction.RequestParam _req = null)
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
                dictionary.Add("name", new JSONObject("BattleBonusRubyStoredScript"));
                dictionary.Add("key", new JSONObject(this.m_actionName.ToString()));
                JSONObject jsonobject = new JSONObject();
                switch (this.m_actionName)
                {
                    // Every action, including fortune_telling, lands here.
                    default:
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
            // Kept apart from is_ok because is_ok is recomputed below, and the day-limit branch
            // needs the original check.
            bool ok_check = ActionApi.IsOKCheck(_json, ref error_code);
            is_ok = ok_check;
            switch (this.m_actionName)
            {
                case BattleBonusStoredAction.ActionName.fortune_telling:
                    {
                        BattleBonusStoredAction.ResponseParam_fortune_telling responseParam_fortune_telling = new BattleBonusStoredAction.ResponseParam_fortune_telling();
                        // The reply's shape decides success: only a JSON object that passed
                        // IsOKCheck is read as a fortune.
                        is_ok = ok_check && _json.IsObject;
                        // The raw reply text is stored on every path, including failures.
                        responseParam_fortune_telling.fortune_info.param_string = JSONObject.ToJsonString(_json);
                        if (is_ok)
                        {
                            // enemy_group is read as an int, and start_at is read as text and
                            // converted by DataUtil.ToDateTime.
                            responseParam_fortune_telling.fortune_info.param_int = JSONHelper.GetInt(_json, "enemy_group");
                            responseParam_fortune_telling.fortune_info.start_at = ApiCommonData.DataUtil.ToDateTime(JSONHelper.GetString(_json, "start_at"));
                            responseParam_fortune_telling.fortune_info.fortune_type = ApiCommonData.FortuneType.BoostEnemyGroup;
                            responseParam_fortune_telling.fortune_info.error_type = ApiCommonData.FortuneErrorType.None;
                        }
                        else if (ok_check)
                        {
                            // A non-object reply that passed IsOKCheck is treated as the daily limit, not as a failure,
                            // so is_ok stays true and error_type carries the reason.
                            is_ok = true;
                            responseParam_fortune_telling.fortune_info.error_type = ApiCommonData.FortuneErrorType.DayLimit;
                        }
                        // When IsOKCheck fails, is_ok stays false and only param_string is set;
                        // the other fortune fields keep their defaults.
                        actionResult.responses = responseParam_fortune_telling;
                        break;
                    }
            }
            // fortune_telling is the only member and always sets responses, so these assignments
            // have a target.
            actionResult.responses.is_ok = is_ok;
            actionResult.responses.error_code = error_code;
            return actionResult;
        }

        public enum ActionName
        {
            fortune_telling,
        }

        public class RequestParam_fortune_telling : NetAction.RequestParam
        {
        }

        public class ResponseParam_fortune_telling : ActionResult.Response
        {
            public ApiCommonData.FortuneInfo fortune_info;
        }
    }
}
