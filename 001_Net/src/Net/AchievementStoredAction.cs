/*
 * Builds requests for the achievement stored script and turns its reply into two parallel arrays
 * of reward item ids and counts. The args getter sends a fixed script name, the action's enum name
 * as key, and an argument object that always gets a signature. ResponseCallback runs IsOKCheck,
 * creates a ResponseParam_get_achievement_reward for the single defined action and copies the ok
 * flag and error code onto it. For this action the request given to the constructor must be a
 * RequestParam_get_achievement_reward, because args casts it without a check.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class AchievementStoredAction : NetAction
    {
        /// <summary>
        /// Fixed at construction; it chooses both the argument shape in args and the response type
        /// built in ResponseCallback.
        /// </summary>
        private AchievementStoredAction.ActionName m_actionName;

        public AchievementStoredAction(AchievementStoredAction.ActionName _action_name, NetAction.RequestParam _req = null)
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
                dictionary.Add("name", new JSONObject("AchievementRubyStoredScript"));
                // The key is the enum member name as text, e.g. get_achievement_reward, so
                // renaming a member changes what is sent.
                dictionary.Add("key", new JSONObject(this.m_actionName.ToString()));
                JSONObject jsonobject = new JSONObject();
                switch (this.m_actionName)
                {
                    case AchievementStoredAction.ActionName.get_achievement_reward:
                        AchievementStoredAction.RequestParam_get_achievement_reward requestParam_get_achievement_reward = (AchievementStoredAction.RequestParam_get_achievement_reward)this.m_requestParam;
                        // The code is "1", main_id padded to six digits, then sub_id padded to
                        // two: main_id 12 and sub_id 3 give "100001203". Wider values are not cut,
                        // so main_id 1234567 makes the code one digit longer.
                        jsonobject.set("achievement_cd", "1" + requestParam_get_achievement_reward.main_id.ToString("000000") + requestParam_get_achievement_reward.sub_id.ToString("00"));
                        break;
                    default:
                        jsonobject = JSONObject.NullObject;
                        break;
                }
                // The signature comes from the local clock's ticks and is rebuilt on every read of
                // args, so two reads give different payloads.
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
            // IsOKCheck writes error_code through ref, and its return value becomes the is_ok
            // copied onto the response at the end.
            is_ok = ActionApi.IsOKCheck(_json, ref error_code);
            switch (this.m_actionName)
            {
                case AchievementStoredAction.ActionName.get_achievement_reward:
                    {
                        AchievementStoredAction.ResponseParam_get_achievement_reward responseParam_get_achievement_reward = new AchievementStoredAction.ResponseParam_get_achievement_reward();
                        actionResult.responses = responseParam_get_achievement_reward;
                        if (is_ok)
                        {
                            // Each array element is one reward. An empty or non-array reply leaves
                            // items and nums null rather than zero-length, so callers must test
                            // for null.
                            int arrayCount = JSONHelper.GetArrayCount(_json);
                            if (0 < arrayCount)
                            {
                                responseParam_get_achievement_reward.items = new uint[arrayCount];
                                responseParam_get_achievement_reward.nums = new int[arrayCount];
                                for (int i = 0; i < arrayCount; i++)
                                {
                                    JSONObject reward = JSONHelper.GetJSONObjectInArray(_json, i);
                                    // A null or unavailable entry leaves slot i at 0 in both
                                    // arrays, which keeps the two arrays the same length and
                                    // index-aligned.
                                    if (reward != null && reward.available)
                                    {
                                        string id = JSONHelper.GetString(reward, "id");
                                        int item_id = 0;
                                        // A missing or non-numeric id leaves item_id at 0, so that
                                        // slot is stored as item 0.
                                        int.TryParse(id, out item_id);
                                        responseParam_get_achievement_reward.items[i] = (uint)item_id;
                                        responseParam_get_achievement_reward.nums[i] = JSONHelper.GetInt(reward, "num");
                                    }
                                }
                            }
                            else
                            {
                                responseParam_get_achievement_reward.items = null;
                                responseParam_get_achievement_reward.nums = null;
                            }
                        }
                        break;
                    }
            }
            // The switch covers the only ActionName member, so responses has been set before these
            // lines run.
            actionResult.responses.is_ok = is_ok;
            actionResult.responses.error_code = error_code;
            return actionResult;
        }

        public enum ActionName
        {
            get_achievement_reward,
        }

        public class RequestParam_get_achievement_reward : NetAction.RequestParam
        {
            public int main_id;

            public int sub_id;
        }

        public class ResponseParam_get_achievement_reward : ActionResult.Response
        {
            public uint[] items;

            public int[] nums;
        }
    }
}
