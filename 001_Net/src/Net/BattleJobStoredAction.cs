/*
 * Sends a job choice to a stored script under two keys, change and prepare_change, and parses
 * equipment data from the reply. Both keys build the same argument: the job converted with
 * LabeledEnum.ToLabel, plus a timestamp signature. Both responses allocate a fresh EquipmentInfo
 * and fill it with ParseEquipmentInfoJob. The request object must be the subclass that matches the
 * key, since args casts it without checking.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net {
  public class BattleJobStoredAction : NetAction {
    private ActionName m_actionName;

    public enum ActionName {
      change,
      prepare_change,
    }

    public BattleJobStoredAction(ActionName _action_name, RequestParam _req=null) {
      m_actionName = _action_name;
      m_requestParam = _req;
    }
    public override string actionName { get { return "execute"; } }

    public override Dictionary<string, JSONObject> args {
      get {
        Dictionary<string, JSONObject> __ret = new Dictionary<string, JSONObject>();
        __ret.Add("name", new JSONObject("BattleJobRubyStoredScript"));
        __ret.Add("key", new JSONObject(m_actionName.ToString()));
        JSONObject __value = new JSONObject();
        switch (m_actionName) {
        case ActionName.change:
          {
            RequestParam_change req = (RequestParam_change)m_requestParam;
            // The job goes out as its label string from LabeledEnum.ToLabel, not as its numeric
            // value.
            __value.set("job", LabeledEnum.ToLabel(req.job));
            break;
          }
        case ActionName.prepare_change:
          {
            RequestParam_prepare_change req = (RequestParam_prepare_change)m_requestParam;
            __value.set("job", LabeledEnum.ToLabel(req.job));
            break;
          }
        default:
          __value = JSONObject.NullObject;
          break;
        }

        // Every key gets DateTime.Now.Ticks as a decimal string under "signature".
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
      case ActionName.change:
        ResponseParam_change change = new ResponseParam_change();
        // EquipmentInfo is allocated before the ref call, so the parser writes into a new object
        // for each response. Parsing runs even when IsOKCheck reported failure.
        change.equipment = new ApiCommonData.EquipmentInfo();
        ApiCommonData.ParseEquipmentInfoJob(_json, ref change.equipment);
        __result.responses = change;
        break;
      case ActionName.prepare_change:
        ResponseParam_prepare_change prepare_change = new ResponseParam_prepare_change();
        prepare_change.equipment = new ApiCommonData.EquipmentInfo();
        ApiCommonData.ParseEquipmentInfoJob(_json, ref prepare_change.equipment);
        __result.responses = prepare_change;
        break;
      default:
        break;
      }

      __result.responses.is_ok = is_ok;
      __result.responses.error_code = error_code;
      return __result;
    }

    #region Request, Response
    public class RequestParam_change : RequestParam {
      public ApiCommonData.JobType job;
    }

    public class ResponseParam_change : ActionResult.Response {
      public ApiCommonData.EquipmentInfo equipment;
    }

    public class RequestParam_prepare_change : RequestParam {
      public ApiCommonData.JobType job;
    }

    public class ResponseParam_prepare_change : ActionResult.Response {
      public ApiCommonData.EquipmentInfo equipment;
    }
    #endregion Request, Response
  }
}
