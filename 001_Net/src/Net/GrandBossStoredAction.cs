/*
 * Drives the grand boss flow through the stored script GrandBossRubyStoredScript: preparing a
 * battle, listing and using tickets, reading the ticket count and fetching the battle members.
 * Requests go out under "execute" with the operation name as key. Only battle_prepare and
 * use_ticket send their own arguments; the other operations start from JSONObject.NullObject.
 * ResponseCallback builds the matching ResponseParam, and several operations replace the OK flag
 * from IsOKCheck with their own test on the parsed data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Net;
using libgss;

namespace Net
{
    /// <summary>
    /// グランドボス
    /// </summary>
    public class GrandBossStoredAction : NetAction
    {
        /// <summary>ストアドアクション名前定数</summary>
        public enum ActionName
        {
            /// <summary>戦闘開始</summary>
            battle_prepare,
            /// <summary>出現チケット情報</summary>
            ticket_list,
            /// <summary>グランドボスチケット使用</summary>
            use_ticket,
            // グランドボスの使用チケットの枚数
            used_ticket_num,
            /// <summary>戦闘で使用するメンバー情報</summary>
            battle_members,//-----battle_prepareでは更新されない
        }

        /// <summary>構成情報</summary>
        /// <remarks>サーバー応答で使用する</remarks>
        public struct PhaseMember
        {
            /// <summary>
            /// Each phase is sent and read back as two indices. Index arrays shorter than two are
            /// skipped when sent and left null when read.
            /// </summary>
            public int[] index;
        }

        #region Request/ResponseParam
        /// <summary>戦闘開始時用パラメータ</summary>
        public class RequestParam_battle_prepare : RequestParam
        {
            /// <summary>
            /// Sent as the string form of the number under boss_cd.
            /// </summary>
            public uint boss_id;//グランドボスID
            /// <summary>
            /// Only each member's player_id is sent, as an array under member; a null or empty
            /// array omits the key.
            /// </summary>
            public ApiCommonData.GrandBossMemberInfo[] members;
            public PhaseMember[] deck;
        }
        /// <summary>戦闘開始時用結果パラメータ</summary>
        public class ResponseParam_battle_prepare : ActionResult.Response
        {

        }
        /// <summary>自分のグランドボス一覧 用パラメータ</summary>
        public class RequestParam_ticket_list : RequestParam
        {

        }
        /// <summary>自分のグランドボス一覧 用結果パラメータ</summary>
        public class ResponseParam_ticket_list : ActionResult.Response
        {
            /// <summary>チケット情報</summary>
            public TicketInfo[] tickets;

            public struct TicketInfo
            {
                public ApiCommonData.GrandBossInfo info;
            }
        }

        /// <summary>チケット使用 用パラメータ</summary>
        public class RequestParam_use_ticket : RequestParam
        {
            /// <summary>
            /// Sent as given under ticket_seed.
            /// </summary>
            public string ticket_seed;
        }
        /// <summary>チケット使用 用パラメータ</summary>
        public class ResponseParam_use_ticket : ActionResult.Response
        {
            /// <summary>使用したチケット情報</summary>
            public ApiCommonData.GrandBossInfo info;
        }
        /// <summary>戦闘メンバー ゲット用パラメータ</summary>
        public class RequestParam_battle_members : RequestParam
        {

        }
        /// <summary>戦闘メンバー ゲット用結果パラメータ</summary>
        public class ResponseParam_battle_members : ActionResult.Response
        {
            public ApiCommonData.NPCInfo[] members;
            public PhaseMember[] deck;
        }
        /// <summary>グランドボス使用数 取得用パラメータ</summary>
        public class RequestParam_used_ticket_num : RequestParam
        {

        }
        /// <summary>グランドボス使用数 取得用結果パラメータ</summary>
        public class ResponseParam_used_ticket_num : ActionResult.Response
        {
            /// <summary>グランドチケット 残数</summary>
            public int ticket_num;
            /// <summary>グランドチケット 最終更新日時</summary>
            public DateTime last_used_at;
        }
        #endregion

        private ActionName m_actionName = ActionName.battle_prepare;

        public GrandBossStoredAction(ActionName _action_name, NetAction.RequestParam _req = null)
        {
            m_actionName = _action_name;
            m_requestParam = _req;
        }

        public override string actionName { get { return "execute"; } }

        #region 作成
        /// <summary>API用変数値を作成</summary>
        /// <returns></returns>
        public override Dictionary<string, JSONObject> args
        {
            get
            {
                Dictionary<string, JSONObject> _args = new Dictionary<string, JSONObject>();
                //リソース名
                _args.Add("name", new JSONObject("GrandBossRubyStoredScript"));

                //キー名
                _args.Add("key", new JSONObject(m_actionName.ToString()));

                //引数生成
                JSONObject _json = new JSONObject();

                // The parameter must be the subclass matching m_actionName, as the as cast yields
                // null for any other type.
                switch (m_actionName)
                {
                    case ActionName.battle_prepare:
                        {
                            var _param = m_requestParam as RequestParam_battle_prepare;
                            _json.set("boss_cd", _param.boss_id.ToString());
                            if (_param.members != null && _param.members.Length > 0)
                            {
                                JSONObject _memberArgs = new JSONObject();
                                foreach (var _info in _param.members)
                                {
                                    _memberArgs.add(_info.player_id);
                                }
                                _json.set("member", _memberArgs);
                            }
                            if (_param.deck != null && _param.deck.Length > 0)
                            {
                                JSONObject _deckArgs = new JSONObject();
                                foreach (var _phase in _param.deck)
                                {
                                    // Phases with a null or one-element index are dropped, and any
                                    // element beyond the second is ignored; e.g. phases [0, 3] and
                                    // [1] produce deck [[0, 3]].
                                    if (_phase.index == null || _phase.index.Length < 2)
                                        continue;
                                    JSONObject _phaseArg = new JSONObject();
                                    _phaseArg.add(_phase.index[0]);
                                    _phaseArg.add(_phase.index[1]);

                                    _deckArgs.add(_phaseArg);
                                }
                                _json.set("deck", _deckArgs);
                            }
                            break;
                        }
                    case ActionName.use_ticket:
                        {
                            var _param = m_requestParam as RequestParam_use_ticket;
                            _json.set("ticket_seed", _param.ticket_seed);
                            break;
                        }
                    // ticket_list, used_ticket_num and battle_members reach this branch, so their
                    // arguments start from JSONObject.NullObject.
                    default:
                        _json = JSONObject.NullObject;
                        break;
                }

                // Ticks differ between requests built at different moments, so each carries its
                // own signature string.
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
            _isOK = ActionApi.IsOKCheck(_json, ref _error);
            // All five ActionName values have a case, so responses is set before the status lines
            // after the switch.
            switch (m_actionName)
            {
                case ActionName.battle_prepare:
                    {
                        ResponseParam_battle_prepare _res = new ResponseParam_battle_prepare();
                        _result.responses = _res;

                        // Replaces the IsOKCheck result with a plain test of the error code, so
                        // success depends only on _error being is_ok.
                        _isOK = (_error == NetErrorCode.ErrorCode.is_ok);

                        break;
                    }
                case ActionName.ticket_list:
                    {
                        ResponseParam_ticket_list _res = new ResponseParam_ticket_list();
                        // An empty or non-array reply leaves tickets null.
                        if (JSONHelper.IsAvailable(_json) && _json.IsArray && _json.arraySize > 0)
                        {
                            _res.tickets
                                = new ResponseParam_ticket_list.TicketInfo[_json.arraySize];
                            for (int _i = 0; _i < _json.arraySize; _i++)
                            {
                                JSONObject _obj = JSONHelper.GetJSONObjectInArray(_json, _i);
                                // Each array element is parsed into the ticket at the same index.
                                ApiCommonData.ParseGrandBossInfo(_obj, ref _res.tickets[_i].info);
                            }
                        }
                        // Success here means the reply was an array, even an empty one, regardless
                        // of IsOKCheck.
                        _isOK = _json != null && _json.IsArray;
                        _result.responses = _res;
                        break;
                    }
                case ActionName.use_ticket:
                    {
                        ResponseParam_use_ticket _res = new ResponseParam_use_ticket();
                        ApiCommonData.ParseGrandBossInfo(_json, ref _res.info);
                        _result.responses = _res;

                        // The ticket counts as used only when the parsed info has a non-empty
                        // seed.
                        _isOK = !string.IsNullOrEmpty(_res.info.seed);
                        break;
                    }
                case ActionName.battle_members:
                    {
                        ResponseParam_battle_members _res = new ResponseParam_battle_members();
                        // Members and deck are read from named members of the reply object, not
                        // from its root.
                        JSONObject _array = JSONHelper.GetJSONObject(_json, "member");
                        if (JSONHelper.IsAvailable(_array) && _array.IsArray && _array.arraySize > 0)
                        {
                            _res.members = new ApiCommonData.NPCInfo[_array.arraySize];
                            for (int _i = 0; _i < _array.arraySize; ++_i)
                            {
                                ApiCommonData.ParseNPCInfo(JSONHelper.GetJSONObjectInArray(_array, _i), ref _res.members[_i]);
                            }
                            // A non-empty member array forces success; otherwise the flag stays as
                            // IsOKCheck set it.
                            _isOK = true;
                        }
                        JSONObject _deck = JSONHelper.GetJSONObject(_json, "deck");
                        if (JSONHelper.IsAvailable(_deck) && _deck.IsArray && _deck.arraySize > 0)
                        {
                            _res.deck = new PhaseMember[_deck.arraySize];
                            for (int _i = 0; _i < _res.deck.Length; ++_i)
                            {
                                var _phase = JSONHelper.GetJSONObjectInArray(_deck, _i);
                                // Malformed phases are skipped, leaving that deck slot with a null
                                // index.
                                if (!JSONHelper.IsAvailable(_phase) || !_phase.IsArray || _phase.arraySize < 2)
                                    continue;
                                // Only the first two elements are kept, e.g. [2, 5, 9] becomes
                                // index {2, 5}.
                                _res.deck[_i].index = new int[] { JSONHelper.GetInt(_phase, 0), JSONHelper.GetInt(_phase, 1) };
                            }
                        }
                        _result.responses = _res;
                        break;
                    }
                case ActionName.used_ticket_num:
                    {
                        ResponseParam_used_ticket_num _res = new ResponseParam_used_ticket_num();
                        _res.ticket_num = JSONHelper.GetInt(_json, "ticket_num");
                        // last_used_at is read as an integer and converted by
                        // DataUtil.FromUnixTime.
                        _res.last_used_at = ApiCommonData.DataUtil.FromUnixTime(JSONHelper.GetInt(_json, "last_used_at"));
                        _result.responses = _res;
                        break;
                    }
                default:
                    break;
            }
            // Written after the switch so every response shares the final OK flag and the error
            // code from IsOKCheck.
            _result.responses.is_ok = _isOK;
            _result.responses.error_code = _error;
            return _result;
        }
        #endregion
    };

}
