/*
 * Builds requests for, and parses replies from, a server-side stored script that handles
 * gathering, choosing the operation by the ActionName given to the constructor. Every request goes
 * out under the fixed action name "execute". Its args dictionary holds the script name, the
 * operation name as key, and a per-operation argument object that always gets a signature field.
 * ResponseCallback picks the ResponseParam subclass matching the same ActionName, fills it from
 * the reply JSON and stamps it with the OK flag and error code. The request parameter passed in
 * must therefore be the RequestParam subclass whose suffix matches the chosen operation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Net;
using libgss;

namespace Net
{
    /// <summary>
    /// 排掘ストアドAction
    /// </summary>
    public class GatherStoredAction : NetAction
    {
        /// <summary>ストアドアクション名前定数</summary>
        public enum ActionName
        {
            /// <summary>ダンジョンルート突入採掘</summary>
            dice_dungeon_route_gather,
            /// <summary>ルートクリア後採掘</summary>
            dice_route_clear_gather,
            /// <summary>隠し採掘準備</summary>
            prepare_route_clear_gather,
            /// <summary>フィールド採掘</summary>
            dice_field_gather,
            /// <summary>採掘結果</summary>
            gather_result,
            /// <summary>採掘終了</summary>
            exit_gather,
            //モンスターズデン採掘
            dice_monsters_den_gather,
        }

        #region Request/ResponseParam
        /// <summary>ダンジョンルート突入採掘用パラメータ</summary>
        public class RequestParam_dice_dungeon_route_gather : RequestParam
        {
            /// <summary>
            /// Dungeon position and rank for a route gather; CreateJSONFromDungeonGatherInfo turns
            /// them into request codes, leaving out the picking type for this operation.
            /// </summary>
            public DungeonGatherInfo info;
        }

        /// <summary>ダンジョンルート突入採掘用結果パラメータ</summary>
        public class ResponseParam_dice_dungeon_route_gather : ActionResult.Response
        {
            /// <summary>
            /// Filled from the whole reply object by ApiCommonData.ParseGatherEncountInfo.
            /// </summary>
            public ApiCommonData.GatherEncountInfo encount_info;
        }

        /// <summary>ルートクリア後採掘用パラメータ</summary>
        public class RequestParam_dice_route_clear_gather : RequestParam
        {
            /// <summary>
            /// Sent with the picking type included, unlike the dungeon route gather.
            /// </summary>
            public DungeonGatherInfo info;
        }

        /// <summary>ルートクリア後採掘用結果パラメータ</summary>
        public class ResponseParam_dice_route_clear_gather : ActionResult.Response
        {
            public ApiCommonData.GatherEncountInfo encount_info;
        }

        /// <summary>隠し採掘用パラメータ</summary>
        public class RequestParam_prepare_route_clear_gather : RequestParam
        {
            /// <summary>
            /// Serialised the same way as the route clear gather, picking type included.
            /// </summary>
            public DungeonGatherInfo info;
        }

        /// <summary>隠し採掘用結果パラメータ</summary>
        public class ResponseParam_prepare_route_clear_gather : ActionResult.Response
        {
            /// <summary>
            /// Parsed from the whole reply by ApiCommonData.ParseRouteInfo rather than as encounter
            /// info.
            /// </summary>
            public ApiCommonData.RouteInfo route_info;
        }

        /// <summary>フィールド採掘準備用パラメータ</summary>
        public class RequestParam_dice_field_gather : RequestParam
        {
            /// <summary>
            /// One id feeds two request fields: args converts it into both map_cd and area_cd.
            /// </summary>
            public int area_id;//マップID
            /// <summary>
            /// Converted by DataUtil.ToDaimasekiCode and sent as daimaseki_cd.
            /// </summary>
            public int stone_lv;//Lv
            /// <summary>
            /// Sent unchanged as object_id.
            /// </summary>
            public int object_id;//オブジェクトID
        }

        /// <summary>フィールド採掘準備用結果パラメータ</summary>
        public class ResponseParam_dice_field_gather : ActionResult.Response
        {
            public ApiCommonData.GatherEncountInfo encount_info;
        }

        /// <summary>採掘結果用パラメータ</summary>
        public class RequestParam_gather_result : RequestParam
        {
            /// <summary>
            /// Each action is sent as its integer enum value, so Open, Coin, Failed go out as [1,
            /// 2, 4]. It must not be null, because args iterates it directly.
            /// </summary>
            public UserAction[] user_actions;
            /// <summary>
            /// gather_param, nice_count and perfect are sent under their own names without
            /// conversion.
            /// </summary>
            public int gather_param;
            public int nice_count;
            public bool perfect;
        }

        /// <summary>採掘結果用結果パラメータ</summary>
        public class ResponseParam_gather_result : ActionResult.Response
        {
            /// <summary>
            /// Read from the reply's gather_encounter member, not from the reply root as in the
            /// other encounter operations.
            /// </summary>
            public ApiCommonData.GatherEncountInfo encount_info;
            /// <summary>
            /// Read from the reply's gather_skill member.
            /// </summary>
            public ApiCommonData.GatherSkill gather_skill;
            /// <summary>
            /// item_cd and num come from the nested keys item.id and item.num.
            /// </summary>
            public ApiCommonData.ItemConsume item;//排掘アイテム
        }

        /// <summary>採掘終了処理絵用パラメータ</summary>
        public class RequestParam_exit_gather : RequestParam
        {
        }

        /// <summary>採掘終了処理用結果パラメータ</summary>
        public class ResponseParam_exit_gather : ActionResult.Response
        {
        }

        /// <summary>モンスターズデン採掘用パラメータ</summary>
        public class RequestParam_dice_monsters_den_gather : RequestParam
        {
            /// <summary>
            /// Same fields and same serialisation as the field gather request; only the key naming
            /// the operation differs.
            /// </summary>
            public int area_id;//マップID
            public int stone_lv;//Lv
            public int object_id;//オブジェクトID
        }

        /// <summary>モンスターズデン採掘用結果パラメータ</summary>
        public class ResponseParam_dice_monsters_den_gather : ActionResult.Response
        {
            /// <summary>
            /// Parsed from the whole reply, as for the field gather.
            /// </summary>
            public ApiCommonData.GatherEncountInfo encount_info;
        }
        #endregion

        /// <summary>ダンジョンに関する採掘主旨</summary>
        public struct DungeonGatherInfo
        {
            /// <summary>
            /// Source of map_cd, area_cd and dungeon_cd, all derived from this one id by separate
            /// DataUtil conversions.
            /// </summary>
            public int dungeon_id;
            /// <summary>
            /// Converted by DataUtil.ToDungeonRankCode into dungeon_rank_cd.
            /// </summary>
            public int rank;
            public ApiCommonData.DungeonType dungeon_type;
            /// <summary>
            /// Sent as gather_cd only when the caller of CreateJSONFromDungeonGatherInfo asks for
            /// the picking type.
            /// </summary>
            public ApiCommonData.PickingType picking_type;
        }

        /// <summary>
        /// Selects both the request arguments and the reply type; set once by the constructor.
        /// </summary>
        private ActionName m_actionName = ActionName.dice_dungeon_route_gather;

        /// <summary>コンストラクタで呼び出すアクション名を指定</summary>
        /// <param name="_action_name"></param>
        public GatherStoredAction(ActionName _action_name,NetAction.RequestParam _req = null )
        {
            // The action name fixes which RequestParam subclass args will cast m_requestParam to.
            m_actionName = _action_name;
            // May be null for exit_gather, whose args path falls to the default branch and does
            // not read it.
            m_requestParam = _req;
        }

        /// <summary>
        /// Every operation uses the same server action; the operation itself is named by the key
        /// entry in args.
        /// </summary>
        public override string actionName { get { return "execute"; } }

        #region 作成
        /// <summary>API用変数値を作成</summary>
        /// <returns></returns>
        public override Dictionary<string, JSONObject> args
        {
            // Builds a new dictionary on each read, so each read also gets a fresh signature.
            get
            {
                Dictionary<string, JSONObject> _args = new Dictionary<string, JSONObject>();
                //リソース名
                _args.Add("name", new JSONObject("GatherRubyStoredScript"));

                //キー名
                _args.Add("key", new JSONObject(m_actionName.ToString()));

                //引数生成
                JSONObject _json = new JSONObject();

                // Each case casts m_requestParam with as. The parameter must be the matching
                // subclass, since any other type casts to null and the following field access
                // throws.
                switch (m_actionName)
                {
                    case ActionName.dice_dungeon_route_gather:
                        {
                            var _param = m_requestParam as RequestParam_dice_dungeon_route_gather;
                            // Passing false leaves gather_cd out; the two route clear cases below
                            // pass true.
                            _json = CreateJSONFromDungeonGatherInfo(ref _param.info, false);
                            break;
                        }
                    case ActionName.dice_route_clear_gather:
                        {
                            var _param = m_requestParam as RequestParam_dice_route_clear_gather;
                            _json = CreateJSONFromDungeonGatherInfo(ref _param.info, true);
                            break;
                        }
                    case ActionName.prepare_route_clear_gather:
                        {
                            var _param = m_requestParam as RequestParam_prepare_route_clear_gather;
                            _json = CreateJSONFromDungeonGatherInfo(ref _param.info, true);
                            break;
                        }
                    case ActionName.dice_field_gather:
                        {
                            var _param = m_requestParam as RequestParam_dice_field_gather;
                            _json.set("object_id", _param.object_id);
                            // map_cd and area_cd are both derived from the same area_id by
                            // different DataUtil conversions.
                            _json.set("map_cd", ApiCommonData.DataUtil.ToMapCode(_param.area_id));
                            _json.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(_param.area_id));
                            _json.set("daimaseki_cd", ApiCommonData.DataUtil.ToDaimasekiCode(_param.stone_lv));
                            break;
                        }
                    case ActionName.gather_result:
                        {
                            var _param = m_requestParam as RequestParam_gather_result;
                            JSONObject _op = new JSONObject();
                            // Builds a JSON array in the order of user_actions, e.g. [Open, Play]
                            // becomes [1, 3].
                            foreach (var _elm in _param.user_actions)
                                _op.add((int)_elm);

                            _json.set("user_actions", _op);
                            _json.set("gather_param", _param.gather_param);
                            _json.set("nice_count", _param.nice_count);
                            _json.set("perfect", _param.perfect);
                            break;
                        }
                    // Identical serialisation to dice_field_gather; only the key sent above tells
                    // the two apart.
                    case ActionName.dice_monsters_den_gather:
                        {
                            var _param = m_requestParam as RequestParam_dice_monsters_den_gather;
                            _json.set("object_id", _param.object_id);
                            _json.set("map_cd", ApiCommonData.DataUtil.ToMapCode(_param.area_id));
                            _json.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(_param.area_id));
                            _json.set("daimaseki_cd", ApiCommonData.DataUtil.ToDaimasekiCode(_param.stone_lv));
                            break;
                        }
                    // exit_gather has no case, so it lands here and its arguments start from
                    // JSONObject.NullObject instead of a new empty object.
                    default:
                        _json = JSONObject.NullObject;
                        break;
                }

                // Ticks count 100-nanosecond intervals, so requests built at different moments
                // carry different signature strings.
                _json.set("signature", DateTime.Now.Ticks.ToString());
                _args.Add("args", _json);
                return _args;
            }
        }
        #endregion

        #region 応答
        /// <summary>応答</summary>
        /// <param name="_json">Json</param>
        /// <returns>ActionResult</returns>
        public override ActionResult ResponseCallback(JSONObject _json)
        {
            ActionResult _result = new ActionResult();
            //Ok判定
            bool _isOK = true;
            NetErrorCode.ErrorCode _error = NetErrorCode.ErrorCode.is_ok;
            // IsOKCheck returns the success flag and fills _error from the reply; the cases below
            // parse the body whatever that result is.
            _isOK = ActionApi.IsOKCheck(_json, ref _error);
            // Every ActionName value has a case here, so responses is non-null when is_ok is
            // written after the switch; a value without a case would leave it null.
            switch (m_actionName)
            {
                case ActionName.dice_dungeon_route_gather:
                    {
                        ResponseParam_dice_dungeon_route_gather _res = new ResponseParam_dice_dungeon_route_gather();
                        ApiCommonData.ParseGatherEncountInfo(_json, ref _res.encount_info);
                        _result.responses = _res;
                        break;
                    }
                case ActionName.dice_route_clear_gather:
                    {
                        ResponseParam_dice_route_clear_gather _res = new ResponseParam_dice_route_clear_gather();
                        ApiCommonData.ParseGatherEncountInfo(_json, ref _res.encount_info);
                        _result.responses = _res;
                        break;
                    }
                case ActionName.prepare_route_clear_gather:
                    {
                        ResponseParam_prepare_route_clear_gather _res = new ResponseParam_prepare_route_clear_gather();
                        ApiCommonData.ParseRouteInfo(_json, ref _res.route_info);
                        _result.responses = _res;
                        break;
                    }
                case ActionName.dice_field_gather:
                    {
                        ResponseParam_dice_field_gather _res = new ResponseParam_dice_field_gather();
                        ApiCommonData.ParseGatherEncountInfo(_json, ref _res.encount_info);
                        _result.responses = _res;
                        break;
                    }
                case ActionName.gather_result:
                    {
                        ResponseParam_gather_result _res = new ResponseParam_gather_result();
                        // gather_result reads its parts from named members, unlike the other
                        // encounter replies, which parse the reply root.
                        ApiCommonData.ParseGatherEncountInfo(_json.get("gather_encounter"), ref _res.encount_info);
                        ApiCommonData.ParseGatherSkill(_json.get("gather_skill"), ref _res.gather_skill);

                        {
                            // GetJSONObjectByKeyArray walks item then id; item.num is read the
                            // same way on the next line.
                            _res.item.item_cd = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(_json, new string[] { "item","id" }));
                            _res.item.num = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(_json, new string[] { "item","num" }));
                        }

                        _result.responses = _res;
                        break;
                    }
                case ActionName.exit_gather:
                    {
                        // exit_gather carries no payload; only the OK flag and error code set
                        // below are meaningful.
                        ResponseParam_exit_gather _res = new ResponseParam_exit_gather();
                        _result.responses = _res;
                        break;
                    }
                case ActionName.dice_monsters_den_gather:
                    {
                        ResponseParam_dice_monsters_den_gather _res = new ResponseParam_dice_monsters_den_gather();
                        ApiCommonData.ParseGatherEncountInfo(_json, ref _res.encount_info);
                        _result.responses = _res;
                        break;
                    }
                default:
                    break;
            }
            // Applied after the switch so every response type gets the same status from IsOKCheck.
            _result.responses.is_ok = _isOK;
            _result.responses.error_code = _error;
            return _result;
        }
                #endregion

        /// <summary>ダンジョン情報からリクエスト用のJSONを作成する</summary>
        /// <param name="_info"></param>
        /// <returns></returns>
        public JSONObject CreateJSONFromDungeonGatherInfo(ref DungeonGatherInfo _info, bool _use_picking_type )
        {
            // Reads _info by reference without changing it and returns a new object. For example,
            // with picking requested it holds map_cd, area_cd, dungeon_cd, dungeon_rank_cd and
            // gather_cd.
            JSONObject _json = new JSONObject();
            // map_cd, area_cd and dungeon_cd are three separate conversions of the same
            // dungeon_id.
            _json.set("map_cd", ApiCommonData.DataUtil.ToMapCode(_info.dungeon_id));
            _json.set("area_cd", ApiCommonData.DataUtil.ToAreaCode(_info.dungeon_id));
            _json.set("dungeon_cd", ApiCommonData.DataUtil.ToDungeonCode(_info.dungeon_id));
            _json.set("dungeon_rank_cd", ApiCommonData.DataUtil.ToDungeonRankCode(_info.rank));
            // Only the route clear and prepare route clear requests ask for gather_cd; the dungeon
            // route request passes false.
            if (_use_picking_type)
            {
                _json.set("gather_cd", ApiCommonData.DataUtil.ToGatherCode(_info.picking_type));
            }
            return _json;

        }

        /// <summary>ユーザが操作する動作</summary>
        public enum UserAction
        {
            /// <summary>無動作</summary>
            None = 0,
            /// <summary>開封動作</summary>
            Open = 1,
            /// <summary>開閉動作</summary>
            Coin = 2,
            /// <summary>演奏動作</summary>
            Play = 3,
            /// <summary>失敗動作</summary>
            Failed = 4,
        }

    };

}
