/*
 * Calls two keys of a bonus stored script that take no arguments besides a timestamp signature,
 * and parses the reply. For get_sns_posting_bonus it reads an item code and count from a nested
 * "sns_bonus" object; check_bonus yields an empty response. Unlike the other actions here, only
 * the success flag is copied onto the response.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net {
  public class BonusStoredAction : NetAction {
    private ActionName m_actionName;

    public enum ActionName {
      check_bonus,
      get_sns_posting_bonus,
    }

    public BonusStoredAction(ActionName _action_name, RequestParam _req=null) {
      m_actionName = _action_name;
      m_requestParam = _req;
    }
    public override string actionName { get { return "execute"; } }

    public override Dictionary<string, JSONObject> args {
      get {
        Dictionary<string, JSONObject> __ret = new Dictionary<string, JSONObject>();
        __ret.Add("name", new JSONObject("BonusRubyStoredScript"));
        __ret.Add("key", new JSONObject(m_actionName.ToString()));
        JSONObject __value = new JSONObject();
        switch (m_actionName) {
        case ActionName.check_bonus:
          {
            // Neither key sends parameters. The args object starts from JSONObject.NullObject, and
            // the signature is then set on it.
            __value = JSONObject.NullObject;
            break;
          }
        case ActionName.get_sns_posting_bonus:
          {
            __value = JSONObject.NullObject;
            break;
          }
        default:
          __value = JSONObject.NullObject;
          break;
        }

        __value.set("signature", DateTime.Now.Ticks.ToString());

        __ret.Add("args", __value);
        return __ret;
      }
    }
    public override ActionResult ResponseCallback(JSONObject _json) {
      ActionResult __result = new ActionResult();
      bool is_ok = true;
      NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;

      is_ok = ActionApi.IsOKCheck(_json, ref error_code);

      switch (m_actionName) {
      case ActionName.check_bonus:

        ResponseParam_check_bonus check_bonus = new ResponseParam_check_bonus();

        __result.responses = check_bonus;

        break;

      case ActionName.get_sns_posting_bonus:
        ResponseParam_get_sns_posting_bonus sns_posting_bonus = new ResponseParam_get_sns_posting_bonus();
        __result.responses = sns_posting_bonus;
        var sns_bonus = JSONHelper.GetJSONObject(_json, "sns_bonus");
        // Item fields are filled only when "sns_bonus" exists and its available member is true;
        // otherwise item_cd and item_num stay 0.
        if (sns_bonus != null && sns_bonus.available) {
          var item_id = JSONHelper.GetString(sns_bonus, "id");
          if (!string.IsNullOrEmpty(item_id)) {
            uint item_cd = 0U;
            // uint.TryParse leaves item_cd at 0 when the id is not an unsigned integer, such as
            // "abc" or "-5". item_num is still read in that case.
            uint.TryParse(item_id, out item_cd);
            sns_posting_bonus.item_cd = item_cd;
            sns_posting_bonus.item_num = JSONHelper.GetInt(sns_bonus, "num");
          }
        }
        break;
      default:
        break;
      }

      // Only is_ok is copied here. The error_code that IsOKCheck filled is not set on this
      // response.
      __result.responses.is_ok = is_ok;
      return __result;
    }

    #region Request, Response
    #region check_bonus
    // ﾚｽﾎﾟﾝｽﾊﾟﾗﾒｰﾀ
    public class ResponseParam_check_bonus : ActionResult.Response {
    }

    #endregion check_bonus

    #region get_sns_posting_bonus
    // ﾚｽﾎﾟﾝｽﾊﾟﾗﾒｰﾀ
    public class ResponseParam_get_sns_posting_bonus : ActionResult.Response {
      /// <summary>
      /// Parsed from the "id" string inside "sns_bonus"; 0 when the bonus was absent, unavailable
      /// or unparsable.
      /// </summary>
      public uint item_cd;
      public int item_num;
    }

    #endregion get_sns_posting_bonus
    #endregion Request, Response
  }
}
