/*
 * Builds the request arguments for two keys of another stored script, battle_info and
 * battle_result, and parses the replies. battle_info sends map, area and dungeon codes, all
 * derived from one location_id through DataUtil. battle_result also sends used items, hp/mp, party
 * members, dice values and a "user_pattern" number picked by a priority chain of flags and dice.
 * ResponseCallback reads encounter data for battle_info, and reads excess gold and item data for
 * battle_result only on success. The request object must be the RequestParam subclass that matches
 * the key, because args casts it without checking.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net {
  public class BattleEncounterStoredAction : NetAction {
    private ActionName m_actionName;

    public enum ActionName {
      battle_info,
      battle_result,
    }

    /// <summary>
    /// _req must be a RequestParam_battle_info for battle_info and a RequestParam_battle_result for
    /// battle_result.
    /// </summary>
    public BattleEncounterStoredAction(ActionName _action_name, RequestParam _req=null) {
      m_actionName = _action_name;
      m_requestParam = _req;
    }
    public override string actionName { get { return "execute"; } }

    public override Dictionary<string, JSONObject> args {
      get {
        Dictionary<string, JSONObject> __ret = new Dictionary<string, JSONObject>();
        __ret.Add("name", new JSONObject("BattleEncounterRubyStoredScript"));
        __ret.Add("key", new JSONObject(m_actionName.ToString()));
        JSONObject __value = new JSONObject();
        switch (m_actionName) {
        case ActionName.battle_info:
          {
            RequestParam_battle_info req = (RequestParam_battle_info)m_requestParam;
            __value.set("event_kind", ((int)req.event_kind));
            // map_cd and area_cd both come from the same location_id, so one id carries the whole
            // location.
            __value.set("map_cd", ApiCommonData.DataUtil.ToMapCode(req.location_id));
            __value.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(req.location_id));
            // rank and floor default to -1, so leaving them unset omits these keys; any value from
            // 0 upward is sent.
            if (req.rank >= 0) {
              __value.set("rank_cd", ApiCommonData.DataUtil.ToDungeonRankCode(req.rank));
            }
            // A floor of 0 or more also sends dungeon_cd, which is again derived from location_id.
            if (req.floor >= 0) {
              __value.set("dungeon_cd", ApiCommonData.DataUtil.ToDungeonCode(req.location_id));
              __value.set("floor", req.floor);
            }
            // Only positive ids are sent. The default 0 and negative ids are omitted.
            if( req.world_shuffle_object_id > 0 ){
              __value.set("object_id", req.world_shuffle_object_id);
            }
            // Sent only when true; false leaves the key out instead of sending false.
            if( req.relottery_battle_info ){
              __value.set("relottery_battle_info", req.relottery_battle_info);
            }
            break;
          }
        case ActionName.battle_result:
          {
            RequestParam_battle_result req = (RequestParam_battle_result)m_requestParam;
            __value.set("map_cd", ApiCommonData.DataUtil.ToMapCode(req.location_id));
            __value.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(req.location_id));
            // Here the rank goes out under "dungeon_rank_cd", while battle_info uses "rank_cd".
            // Both dungeon keys are sent only when is_dungeon is set.
            if (req.is_dungeon) {
              __value.set("dungeon_cd", ApiCommonData.DataUtil.ToDungeonCode(req.location_id));
              __value.set("dungeon_rank_cd", ApiCommonData.DataUtil.ToDungeonRankCode(req.rank_id));
            }
            if( req.world_shuffle_object_id > 0 ){
              __value.set("object_id", req.world_shuffle_object_id);
            }
            // A non-null array, even an empty one, sends a "use_items" key.
            if (req.use_items != null) {
              JSONObject use_items = new JSONObject();
              for (int i = 0; i < req.use_items.Length; i++) {
                JSONObject use_item_sub = new JSONObject();
                use_item_sub.set(ApiCommonData.DataUtil.ToItemcd((uint)req.use_items[i].item_id), req.use_items[i].use_num);
                use_items.add(use_item_sub);
              }
              __value.set("use_items", use_items);
            }
            // hp and mp must be non-null and non-empty. Only element 0 of each is sent at the top
            // level.
            __value.set("hp", req.hp[0]);
            __value.set("mp", req.mp[0]);
            if(req.fellows != null){
              JSONObject is_edit_fellows = new JSONObject();
              bool has_fellows = false;
              
              // Starts at index 1, so fellows[0] is never sent, and a one-element array adds no
              // "fellows" key.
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
            // Exactly three values are read, so a non-null dices needs at least three elements.
            if (req.dices != null) {
              JSONObject dices = new JSONObject();
              dices.add(req.dices[0]);
              dices.add(req.dices[1]);
              dices.add(req.dices[2]);
              __value.set("dices", dices);
            }

            // pattern starts at 0 and takes its value from the first branch in the chain that
            // matches; later branches are never checked. A request that matches none sends 0.
            int pattern = 0;
            // is_tsudura outranks every other flag and the dice, giving 17 no matter what else is
            // set.
            if(req.is_tsudura)
            {
                pattern = 17;
            }
            // ダンスタイム特殊ガチャ
            else if(req.is_sr_super_get)
            {
                // The super-get branches leave pattern at 0 and send "force_drop" instead. If
                // dices was supplied, it was already sent above, so the fixed values here only
                // fill the gap.
                __value.set("force_drop", "s_rare");

                // 出目が指定されない場合は1,2,3でやってもらう
                if(req.dices == null)
                {
                    var zzmode = new JSONObject();
                    zzmode.add(1);
                    zzmode.add(2);
                    zzmode.add(3);
                    __value.set("dices", zzmode);
                }
            }
            // 金チャレンジ特殊ガチャ
            else if(req.is_nr_super_get)
            {
                __value.set("force_drop", "rare");

                // 出目が指定されない場合は1,2,3でやってもらう
                if(req.dices == null)
                {
                    var zzmode = new JSONObject();
                    zzmode.add(1);
                    zzmode.add(2);
                    zzmode.add(3);
                    __value.set("dices", zzmode);
                }
            }
            //上エリア確定系
            else if(req.is_sr_double_use || req.is_sr_reach_use || req.is_sr_triple_use) 
            {

                // Upper-area flags map to 1 through 5. Reach with double gives 2, reach with
                // triple 1, reach alone 3, double alone 5 and triple alone 4. Double is tested
                // before triple, so double and triple without reach give 5.
                if(req.is_sr_reach_use) //Reach
                {
                    if(req.is_sr_double_use) //Double
                    {
                        pattern = 2;
                    }
                    else if(req.is_sr_triple_use) //Triple
                    {
                        pattern = 1;
                    }
                    else //通常出目
                    {
                        pattern = 3;
                    }
                }
                else
                {
                    if(req.is_sr_double_use) //Double
                    {
                        pattern = 5;
                    }
                    else if(req.is_sr_triple_use) //Triple
                    {
                        pattern = 4;
                    }
                }
            }
            //下エリア確定系
            else if(req.is_nr_double_use || req.is_nr_reach_use || req.is_nr_triple_use)
            {
                if(req.is_nr_reach_use) //Reach
                {
                    if(req.is_nr_double_use) //Double
                    {
                        pattern = 2;
                    }
                    else if(req.is_nr_triple_use) //Triple
                    {
                        pattern = 1;
                    }
                    else //通常出目
                    {
                        pattern = 3;
                    }
                }
                else
                {
                    if(req.is_nr_double_use) //Double
                    {
                        pattern = 5;
                    }
                    else if(req.is_nr_triple_use) //Triple
                    {
                        pattern = 4;
                    }
                }
                // Lower-area flags use the same table shifted by 10. For example, is_nr_reach_use
                // alone gives 3 + 10 = 13, and is_nr_triple_use alone gives 14.
                pattern += 10;
            }
            else if(req.dices[0] == req.dices[1] && req.dices[1] == req.dices[2]) //ゾロ目
            {
                // Worked: 1-1-1 yields 6, while 5-5-5 yields 6 + 10 = 16.
                pattern = 6; //1のゾロ目
                if(req.dices[0] != 1) //1以外は10足した数字になる
                {
                    pattern += 10;
                }
            }
            else if (req.dices[0] == req.dices[1] || req.dices[1] == req.dices[2] || req.dices[0] == req.dices[2]) //ぞろ目じゃないけど、どこか2つの目がおなじ
            {
                // The sum always uses the first two dice, whichever pair matched. 2-5-5 sums 2+5 =
                // 7 and gives 9; 5-5-1 sums 10 and gives 9; 1-1-3 sums 2 and stays 0.
                if (req.dices[0] + req.dices[1] >= 7) {
                    pattern = 9;
                }
            }
            // "user_pattern" is always sent, 0 included.
            __value.set("user_pattern", pattern);
            __value.set("throw_gold", req.throw_gold);

            // Two passes: 0 encodes roulette_normal under "normal", and 1 encodes roulette_cookie
            // under "fortune_cookie".
            for(int i = 0; i < 2; i++){
                RequestParam_battle_result.FairyRoulette coin_request = default(RequestParam_battle_result.FairyRoulette);
                string coin_type = string.Empty;
                switch(i)
                {
                    case 0 : coin_request = req.roulette_normal; coin_type = "normal"; break;
                    case 1 : coin_request = req.roulette_cookie; coin_type = "fortune_cookie"; break;
                }
                // A roulette whose enemy_cd is 0 or less, including a default struct, adds no
                // keys.
                if(coin_request.enemy_cd <= 0) continue;
                __value.set("faily_roulette_" + coin_type + "_coin_pattern", coin_request.coin_pattern);
                __value.set("faily_roulette_" + coin_type + "_action", coin_request.action);
                __value.set("faily_roulette_" + coin_type + "_enemy_cd", coin_request.enemy_cd);
                __value.set("faily_roulette_" + coin_type + "_enemy_level", coin_request.enemy_level);
                __value.set("faily_roulette_" + coin_type + "_touch_count", coin_request.touch_count);
            }

            // Sends a fixed amount of 1 whenever is_use_cookie is set.
            if(req.is_use_cookie){
                __value.set("faily_roulette_fortune_cookie_amount", 1);
            }

            break;
          }
        default:
          __value = JSONObject.NullObject;
          break;
        }

        // Added after the switch, so every key carries the current local-time Ticks as a string.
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
      case ActionName.battle_info:
        ResponseParam_battle_info battle_info = new ResponseParam_battle_info();
        // Encounter data is parsed for battle_info whether or not IsOKCheck succeeded. The ref
        // writes straight into the new response's field.
        ApiCommonData.Parse_ProgressStatus_BattleEncounterInfo(_json, ref battle_info.battle_encounter_info);

        __result.responses = battle_info;
        break;
      case ActionName.battle_result:
        ResponseParam_battle_result battle_result = new ResponseParam_battle_result();
        __result.responses = battle_result;
        // Gold and item data are read only on success. On failure, gold and item_num stay 0 and
        // item_cd stays null.
        if (is_ok) {
          battle_result.gold = JSONHelper.GetInt(_json, "gold_excess");
          JSONObject items_excess = _json.get("items_excess");
          // If the reply has no "items_excess", only gold is filled.
          if (items_excess != null) {
            battle_result.item_cd = JSONHelper.GetString(items_excess, "drop_item_cd");
            battle_result.item_num = JSONHelper.GetInt(items_excess, "num");
          }
        }
        break;
      default:
        break;
      }

      __result.responses.is_ok = is_ok;
      __result.responses.error_code = error_code;
      return __result;
    }

    #region Request, Response
    #region battle_info
    public class RequestParam_battle_info : RequestParam {
      public ApiCommonData.EncountEventType event_kind;
      public int location_id;
      /// <summary>
      /// The -1 defaults mean unset; args sends rank and floor only when they are 0 or more.
      /// </summary>
      public int rank = -1;
      public int floor = -1;
      public int world_shuffle_object_id;
      public bool relottery_battle_info;
    }

    // ﾚｽﾎﾟﾝｽﾊﾟﾗﾒｰﾀ
    public class ResponseParam_battle_info : ActionResult.Response {
      public ApiCommonData.BattleEncounterInfo battle_encounter_info;
    }
    #endregion battle_info

    #region battle_result
    /// <summary>
    /// The boolean flags feed the user_pattern chain in args in a fixed priority: tsudura, then the
    /// two super gets, upper-area, lower-area, and finally the dice.
    /// </summary>
    public class RequestParam_battle_result : RequestParam {
      public bool is_tsudura;
      public bool is_sr_reach_use; //上エリアのリーチ出目の使用
      public bool is_nr_reach_use; //下エリアの使用
      public bool is_sr_double_use; //上エリアのダブル出目の使用
      public bool is_sr_triple_use; //上エリアのトリプル出目の使用
      public bool is_nr_double_use; //下エリアの使用
      public bool is_nr_triple_use; //下エリアの使用
      public bool is_sr_super_get; // 超ダンスタイムガチャ(1,2,3)
      public bool is_nr_super_get; // 金チャレンジ超ガチャ(1,2,3)

      public bool is_dungeon;
      public int location_id;
      public int rank_id;
      public int world_shuffle_object_id;

      public ItemUseInfo[] use_items;
      /// <summary>
      /// When set, it needs at least three elements. The first three are sent and also decide
      /// user_pattern when no flag applies.
      /// </summary>
      public int[] dices;
      public string quest_cd;
      /// <summary>
      /// args sends only index 0 of hp and mp.
      /// </summary>
      public int[] hp;
      public int[] mp;
      public int[] max_hp;
      public int[] max_mp;
      public int player_lv;
      public int max_damage;
      public int throw_gold;
      public FairyRoulette roulette_normal;
      public FairyRoulette roulette_cookie;
      public bool is_use_cookie;

      public Fellows[] fellows;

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

    /// <summary>
    /// Filled only when the server reports success. gold comes from "gold_excess", and the item
    /// fields come from the "items_excess" object.
    /// </summary>
    public class ResponseParam_battle_result : ActionResult.Response {
      public int gold;
      public string item_cd;
      public int item_num;
    }
    #endregion battle_result

    #endregion Request, Response

    /// <summary>
    /// Stats for one party member, used by RequestParam_battle_result. Entries from index 1 onward
    /// are sent.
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
