/*
 * Builds the request for the escape_dungeon_battle key of a stored script. Map, area and dungeon
 * codes are all derived from one dungeon_id, and an optional rank code is assembled locally from
 * the rank and dungeon type. ResponseCallback returns only the success flag and error code.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net {
  public class BattleStoredAction : NetAction {
    private ActionName m_actionName;

    public enum ActionName {
      escape_dungeon_battle,
    }

    public BattleStoredAction(ActionName _action_name, RequestParam _req=null) {
      m_actionName = _action_name;
      m_requestParam = _req;
    }
    public override string actionName { get { return "execute"; } }

    public override Dictionary<string, JSONObject> args {
      get {
        Dictionary<string, JSONObject> __ret = new Dictionary<string, JSONObject>();
        __ret.Add("name", new JSONObject("BattleRubyStoredScript"));
        __ret.Add("key", new JSONObject(m_actionName.ToString()));
        JSONObject __value = new JSONObject();
        switch (m_actionName) {
        case ActionName.escape_dungeon_battle:
          {
            RequestParam_escape_dungeon_battle req = (RequestParam_escape_dungeon_battle)m_requestParam;
            __value.set("map_cd", ApiCommonData.DataUtil.ToMapCode(req.dungeon_id));
            __value.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(req.dungeon_id));
            __value.set("dungeon_cd", ApiCommonData.DataUtil.ToDungeonCode(req.dungeon_id));
            // A rank of 0 or below sends no "rank_cd" at all.
            if( req.rank > 0 ){
              string dungeon_rank = string.Empty;
              // The code is a prefix letter plus the rank padded to two digits: "E" for Event
              // dungeons and "R" for every other type. Rank 3 of an Event dungeon gives "E03", and
              // rank 12 of any other gives "R12". The "00" format pads but does not truncate, so
              // 123 gives "R123".
              if( req.type == ApiCommonData.DungeonType.Event ){
                dungeon_rank = "E";
              }else{
                dungeon_rank = "R";
              }
              dungeon_rank += req.rank.ToString("00");
              __value.set("rank_cd", dungeon_rank);
            }
            break;
          }
        default:
          __value = JSONObject.NullObject;
          break;
        }

        // The signature, DateTime.Now.Ticks as a string, is added whatever branch ran.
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
      case ActionName.escape_dungeon_battle:
        ResponseParam_escape_dungeon_battle escape_dungeon_battle = new ResponseParam_escape_dungeon_battle();
        __result.responses = escape_dungeon_battle;
        break;
      default:
        break;
      }

      // For this key, these two values are the whole response.
      __result.responses.is_ok = is_ok;
      __result.responses.error_code = error_code;
      return __result;
    }

    #region Request, Response
    #region escape_dungeon_battle
    /// <summary>
    /// type is read only when rank is positive.
    /// </summary>
    public class RequestParam_escape_dungeon_battle : RequestParam {
      public int dungeon_id;
      public int rank;
      public ApiCommonData.DungeonType type;
    }

    // ﾚｽﾎﾟﾝｽﾊﾟﾗﾒｰﾀ
    public class ResponseParam_escape_dungeon_battle : ActionResult.Response {
    }
    #endregion escape_dungeon_battle

    #endregion Request, Response
  }
}
