/*
 * Builds the request arguments for the battle_defeat and battle_escape keys of a server stored
 * script, and turns the reply into a typed result. Callers construct it with a key and a request
 * object whose concrete type must match that key. The args getter casts that object and flattens
 * its fields into one JSON object under "args", next to the script name, key and a timestamp
 * signature. ResponseCallback returns a result that carries only the success flag and error code
 * for either key.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net {
  public class BattleEncounterDefeatStoredAction : NetAction {
    /// <summary>
    /// The key chosen at construction. Both args and ResponseCallback switch on it, so it also
    /// decides which RequestParam subclass m_requestParam must hold.
    /// </summary>
    private ActionName m_actionName;

    /// <summary>
    /// The member names are sent verbatim as the "key" value via ToString(), so renaming a member
    /// changes what the server receives.
    /// </summary>
    public enum ActionName {
      battle_defeat,
      battle_escape,
    }

    /// <summary>
    /// _req must be a RequestParam_battle_defeat for battle_defeat and a RequestParam_battle_escape
    /// for battle_escape. args casts it without checking, so a mismatch throws
    /// InvalidCastException, and null throws NullReferenceException once its fields are read.
    /// </summary>
    public BattleEncounterDefeatStoredAction(ActionName _action_name, RequestParam _req=null) {
      m_actionName = _action_name;
      m_requestParam = _req;
    }
    /// <summary>
    /// Every key in this class goes through the same "execute" action; the script name and key
    /// inside args select what runs.
    /// </summary>
    public override string actionName { get { return "execute"; } }

    public override Dictionary<string, JSONObject> args {
      get {
        Dictionary<string, JSONObject> __ret = new Dictionary<string, JSONObject>();
        __ret.Add("name", new JSONObject("BattleEncounterDefeatRubyStoredScript"));
        __ret.Add("key", new JSONObject(m_actionName.ToString()));
        JSONObject __value = new JSONObject();
        switch (m_actionName) {
        case ActionName.battle_defeat:
          {
            RequestParam_battle_defeat req = (RequestParam_battle_defeat)m_requestParam;
            // An object_id of 0 counts as unset and is not sent.
            if (req.object_id != 0) {
              __value.set("object_id", req.object_id);
            }
            // A continue request sends only "continue", plus object_id and the signature; items,
            // gold and roulette data are skipped entirely.
            if (req.is_continue) {
              __value.set("continue", true);
            } else {
              // A null or empty array sends no "use_items" key at all. battle_escape differs: it
              // still sends the key for an empty array.
              if (req.use_items != null && req.use_items.Length > 0) {
                JSONObject use_items = new JSONObject();
                for (int i = 0; i < req.use_items.Length; i++) {

                  JSONObject use_item_sub = new JSONObject();

                  // Each entry becomes its own single-key object that maps the item code from
                  // DataUtil.ToItemcd to the count, so two entries become a list of two one-key
                  // objects. A negative item_id wraps when cast to uint.
                  use_item_sub.set(ApiCommonData.DataUtil.ToItemcd((uint)req.use_items[i].item_id), req.use_items[i].use_num);
                  use_items.add(use_item_sub);
                }

                __value.set("use_items", use_items);
              }
              // throw_gold is always sent on this path, even when it is 0.
              __value.set("throw_gold", req.throw_gold);

              // Runs twice. j=0 reads roulette_normal with "normal" and j=1 reads roulette_cookie
              // with "fortune_cookie", so keys come out like "faily_roulette_normal_touch_count".
              for (int j = 0; j < 2; j++){
                var coin_request = default(RequestParam_battle_defeat.FairyRoulette);
                string coin_type = string.Empty;
                switch(j)
                {
                  case 0 : coin_request = req.roulette_normal; coin_type = "normal"; break;
                  case 1 : coin_request = req.roulette_cookie; coin_type = "fortune_cookie"; break;
                }
                // An enemy_cd of 0 or less skips that roulette. A default FairyRoulette has 0
                // there, so a roulette left unset adds no keys.
                if(coin_request.enemy_cd <= 0) continue;
                __value.set("faily_roulette_" + coin_type + "_coin_pattern", coin_request.coin_pattern);
                __value.set("faily_roulette_" + coin_type + "_action", coin_request.action);
                __value.set("faily_roulette_" + coin_type + "_enemy_cd", coin_request.enemy_cd);
                __value.set("faily_roulette_" + coin_type + "_enemy_level", coin_request.enemy_level);
                __value.set("faily_roulette_" + coin_type + "_touch_count", coin_request.touch_count);
              }

              // The cookie amount is always 1, and it is sent whether or not roulette_cookie was
              // filled in.
              if(req.is_use_cookie){
                __value.set("faily_roulette_fortune_cookie_amount", 1);
              }
            }
            break;
          }
        case ActionName.battle_escape:
          {
            RequestParam_battle_escape req = (RequestParam_battle_escape)m_requestParam;
            // The enum is sent as its integer value. The request field defaults to
            // EncountEventType.Normal.
            int event_kind = (int)req.event_kind;
            __value.set("event_kind", event_kind);
            __value.set("hp", req.hp);
            __value.set("mp", req.mp);
            if(req.fellows != null){
              JSONObject is_edit_fellows = new JSONObject();
              bool has_fellows = false;

              // The loop starts at index 1, so fellows[0] is never sent. A one-element array
              // leaves has_fellows false, and no "fellows" key is added.
              for (int i = 1; i < req.fellows.Length; i++) {
                JSONObject fellow = new JSONObject();

                fellow.set("player_id", req.fellows[i].player_id);
                fellow.set("hp", req.fellows[i].hp);
                fellow.set("mp", req.fellows[i].mp);
                fellow.set("max_hp", req.fellows[i].max_hp);
                fellow.set("max_mp", req.fellows[i].max_mp);
                is_edit_fellows.add(fellow);
                has_fellows = true;
              }
              if(has_fellows) __value.set("fellows", is_edit_fellows);
            }

            // map_cd and area_cd default to empty strings, so leaving them unset omits both keys.
            if (!String.IsNullOrEmpty(req.map_cd)) {
              __value.set("map_cd", req.map_cd);
            }
            if (!String.IsNullOrEmpty(req.area_cd)) {
              __value.set("area_cd", req.area_cd);
            }
            // -1 is the field's default and sends no floor; 0 and above are sent.
            if (req.floor != -1) {
              __value.set("floor", req.floor);
            }
            if (req.object_id != 0) {
              __value.set("object_id", req.object_id);
            }
            // Any non-null array, even an empty one, sends a "use_items" key, here possibly with
            // no entries.
            if (req.use_items != null) {
              JSONObject use_items = new JSONObject();
              for (int i = 0; i < req.use_items.Length; i++) {
                JSONObject use_item_sub = new JSONObject();
                use_item_sub.set(ApiCommonData.DataUtil.ToItemcd((uint)req.use_items[i].item_id), req.use_items[i].use_num);
                use_items.add(use_item_sub);
              }
              __value.set("use_items", use_items);
            }

            __value.set("throw_gold", req.throw_gold);
            // Same two-pass roulette encoding as battle_defeat. Roulettes with enemy_cd of 0 or
            // less add nothing.
            for(int i = 0; i < 2; i++){
                var coin_request = default(RequestParam_battle_escape.FairyRoulette);
                string coin_type = string.Empty;
                switch(i)
                {
                    case 0 : coin_request = req.roulette_normal; coin_type = "normal"; break;
                    case 1 : coin_request = req.roulette_cookie; coin_type = "fortune_cookie"; break;
                }
                if(coin_request.enemy_cd <= 0) continue;
                __value.set("faily_roulette_" + coin_type + "_coin_pattern", coin_request.coin_pattern);
                __value.set("faily_roulette_" + coin_type + "_action", coin_request.action);
                __value.set("faily_roulette_" + coin_type + "_enemy_cd", coin_request.enemy_cd);
                __value.set("faily_roulette_" + coin_type + "_enemy_level", coin_request.enemy_level);
                __value.set("faily_roulette_" + coin_type + "_touch_count", coin_request.touch_count);
            }

            if(req.is_use_cookie){
                __value.set("faily_roulette_fortune_cookie_amount", 1);
            }

            break;
          }
        default:
          __value = JSONObject.NullObject;
          break;
        }

        // The signature is added after the switch, so every request carries DateTime.Now.Ticks as
        // a decimal string (100-nanosecond units of local time), whichever branch ran.
        __value.set("signature", DateTime.Now.Ticks.ToString());

        __ret.Add("args", __value);
        return __ret;
      }
    }
    /// <summary>
    /// IsOKCheck fills error_code through ref and returns the success flag. Both values are copied
    /// onto a response object that holds no other data for either key.
    /// </summary>
    public override ActionResult ResponseCallback(JSONObject _json) {
      ActionResult __result = new ActionResult();
      bool is_ok = true;
      NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;

      is_ok = ActionApi.IsOKCheck(_json, ref error_code);

      switch (m_actionName) {
      case ActionName.battle_defeat:
        ResponseParam_battle_defeat battle_defeat = new ResponseParam_battle_defeat();
        __result.responses = battle_defeat;
        break;
      case ActionName.battle_escape:
        ResponseParam_battle_escape battle_escape = new ResponseParam_battle_escape();
        __result.responses = battle_escape;
        break;
      default:
        break;
      }

      __result.responses.is_ok = is_ok;
      __result.responses.error_code = error_code;
      return __result;
    }

    #region Request, Response
    #region battle_defeat
    /// <summary>
    /// Request fields for battle_defeat. object_id 0 and roulettes whose enemy_cd is 0 are omitted,
    /// while throw_gold is always sent unless is_continue is set.
    /// </summary>
    public class RequestParam_battle_defeat : RequestParam {
      public bool is_continue;
      public int object_id;
      public ItemUseInfo[] use_items;
      public int throw_gold;
      public FairyRoulette roulette_normal;
      public FairyRoulette roulette_cookie;
      public bool is_use_cookie;

      public struct ItemUseInfo {
        public int item_id;
        public int use_num;
      }
      public struct FairyRoulette{
        public int coin_pattern;
        public int action;
        public int enemy_cd;
        public int enemy_level;
        public int touch_count;
      }
    }

    // ﾚｽﾎﾟﾝｽﾊﾟﾗﾒｰﾀ
    public class ResponseParam_battle_defeat : ActionResult.Response {
    }
    #endregion battle_defeat

    #region battle_escape
    /// <summary>
    /// Request fields for battle_escape. map_cd, area_cd and floor start at the values that args
    /// treats as unset: empty strings and -1.
    /// </summary>
    public class RequestParam_battle_escape : RequestParam {
      public ApiCommonData.EncountEventType event_kind = ApiCommonData.EncountEventType.Normal;
      public int hp;
      public int mp;
      public Fellows[] fellows;

      public string map_cd = string.Empty;
      public string area_cd = string.Empty;
      public int floor = -1;
      public int object_id;
      public ItemUseInfo[] use_items;
      public int throw_gold;
      public FairyRoulette roulette_normal;
      public FairyRoulette roulette_cookie;
      public bool is_use_cookie;

      public struct ItemUseInfo {
        public int item_id;
        public int use_num;
      }
      public struct FairyRoulette{
        public int coin_pattern;
        public int action;
        public int enemy_cd;
        public int enemy_level;
        public int touch_count;
      }
    }

    // ﾚｽﾎﾟﾝｽﾊﾟﾗﾒｰﾀ
    public class ResponseParam_battle_escape : ActionResult.Response {
    }
    #endregion battle_escape
    #endregion Request, Response

    /// <summary>
    /// Stats for one party member, used by RequestParam_battle_escape. args sends every entry after
    /// index 0.
    /// </summary>
    public struct Fellows{
      public string player_id;
      public int hp;
      public int mp;
      public int max_hp;
      public int max_mp;
    }
  }
}
