/*
 * Builds the master_diffs request and turns its reply into lists of added, updated and deleted
 * master records. The args getter sends the version the client already holds under
 * "downloaded_versions", keyed by the chosen master's enum name. ResponseCallback reads the first
 * array element of the reply, takes its version and clean_required flag, and passes each of the
 * three diff_content arrays to ParseDiffData. ParseDiffData uses the request's masterName to pick
 * which IMasterElem class to create, then calls Parse on one new instance per element. The same
 * request parameter object is therefore read both when building args and when reading the reply.
 */
using UnityEngine;
using System.Collections.Generic;

using libgss;

namespace Net
{
    public class MasterDiffsAction : NetAction
    {
        /// <summary>
        /// Implemented by each master record class so ParseDiffData can fill a record from one JSON
        /// element without knowing its concrete type.
        /// </summary>
        public interface IMasterElem
        {
            void Parse(JSONObject _obj);
        }

        /// <summary>
        /// The enum name itself is returned as actionName, so its spelling must match the server's
        /// action.
        /// </summary>
        public enum ActionName
        {
            master_diffs
        }

        private ActionName m_actionName;

        /// <summary>
        /// _req is kept as m_requestParam and read back as RequestParam_master_diffs by both args
        /// and ResponseCallback, so the same object must be supplied for master_diffs.
        /// </summary>
        public MasterDiffsAction(ActionName _action_name, NetAction.RequestParam _req = null)
        {
            m_actionName = _action_name;
            m_requestParam = _req;
        }

        public override string actionName
        {
            get { return m_actionName.ToString(); }
        }

        public override Dictionary<string, JSONObject> args
        {
            get
            {
                Dictionary<string, JSONObject> dic = new Dictionary<string, JSONObject>();

                switch(m_actionName)
                {
                    case ActionName.master_diffs:
                        // A direct cast, so the stored parameter must be a
                        // RequestParam_master_diffs.
                        RequestParam_master_diffs req = (RequestParam_master_diffs)m_requestParam;

                        JSONObject jsonVersion = new JSONObject();
                        // Produces a one-key object, e.g. masterName News with downloaded_version
                        // "12" gives {"News": "12"}.
                        jsonVersion.set(req.masterName.ToString(), req.downloaded_version);

                        dic.Add("downloaded_versions", jsonVersion);
                        break;
                }

                return dic;
            }
        }

        public override ActionResult ResponseCallback(JSONObject _json)
        {
            ActionResult result = new ActionResult();
            bool is_ok = true;
            NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;

            // The server status is checked first; the parsing below can only turn is_ok to false,
            // never back to true.
            is_ok = ActionApi.IsOKCheck(_json, ref error_code);

            switch(m_actionName)
            {
                case ActionName.master_diffs:
                {
                        RequestParam_master_diffs req = m_requestParam as RequestParam_master_diffs;
                        ResponseParam_master_diffs data = new ResponseParam_master_diffs();

                        int arryCnt = JSONHelper.GetArrayCount(_json);
                        // A reply with no array elements means there is nothing to apply: the
                        // response reports the version the client already asked with and leaves
                        // the three lists null.
                        if (arryCnt <= 0)
                        {
                            data.download_version = req != null ? req.downloaded_version : string.Empty;
                            result.responses = data;
                            break;
                        }
                        // Only the first element is read; any further elements are ignored.
                        JSONObject contentsJson = JSONHelper.GetJSONObjectInArray(_json, 0);
                        // When the first element can't be read as an object, the break leaves
                        // result.responses null, so the caller gets a plain failed Response
                        // instead of a ResponseParam_master_diffs.
                        if (contentsJson == null)
                        {
                            is_ok = false;
                            break;
                        }

                        data.download_version = JSONHelper.GetString(contentsJson, "version");
                        // Falls back to the requested version when the server sends none, or to an
                        // empty string when there was no request object.
                        if (string.IsNullOrEmpty(data.download_version))
                        {
                            data.download_version = req != null ? req.downloaded_version : string.Empty;
                        }
                        data.clean_required = JSONHelper.GetBool(contentsJson, "clean_required");

                        // The lists are created before the sections are read, so a section the
                        // server omits leaves its list empty rather than null.
                        data.added_list = new List<IMasterElem>();
                        data.updated_list = new List<IMasterElem>();
                        data.deleted_list = new List<IMasterElem>();

                        JSONObject diffDataJson = contentsJson.get("diff_content");
                        // Without diff_content the version and flag read above are dropped: the
                        // break leaves result.responses null and a plain failed Response is
                        // returned.
                        if (diffDataJson == null)
                        {
                            is_ok = false;
                            break;
                        }
                        // Each of the three sections is optional and parsed independently into its
                        // own list.
                        JSONObject added = diffDataJson.get("added_documents");
                        if (added != null)
                            ParseDiffData(added, data.added_list, req);

                        JSONObject updated = diffDataJson.get("updated_documents");
                        if (updated != null)
                            ParseDiffData(updated, data.updated_list, req);

                        JSONObject deleted = diffDataJson.get("deleted_documents");
                        if (deleted != null)
                            ParseDiffData(deleted, data.deleted_list, req);

                        result.responses = data;
                    }
                    break;
            }

            // Covers the failure breaks above, which assign no response, so is_ok and error_code
            // can be written unconditionally.
            if (result.responses == null)
                result.responses = new ActionResult.Response();

            result.responses.is_ok = is_ok;
            result.responses.error_code = error_code;

            return result;
        }

        /// <summary>
        /// Appends one parsed record per array element to _list. The class comes from
        /// _req.masterName, e.g. News creates a NewsMaster for every element. A master name with no
        /// case logs an error and adds nothing. Elements that can't be read as objects are skipped,
        /// so _list can end up shorter than the JSON array.
        /// </summary>
        private void ParseDiffData(JSONObject _json, List<IMasterElem> _list, RequestParam_master_diffs _req)
        {
            System.Func<IMasterElem> cerateFunc = null;

            switch(_req.masterName)
            {
                case RequestParam_master_diffs.MasterName.Message:
                    cerateFunc = () => new MessageInfo();
                    break;
                case RequestParam_master_diffs.MasterName.News:
                    cerateFunc = () => new NewsMaster();
                    break;
                case RequestParam_master_diffs.MasterName.EventNpc:
                    cerateFunc = () => new EventNpcInfo();
                    break;
                case RequestParam_master_diffs.MasterName.BGAssetManagement:
                    cerateFunc = () => new BGAssetMaster();
                    break;
            }
        
            if (cerateFunc == null)
            {
                UnityEngine.Debug.LogError("[ERROR] Create Function is Null");
                return;
            }

            int arrayCnt = JSONHelper.GetArrayCount(_json);
            for(int i = 0; i < arrayCnt; ++i)
            {
                JSONObject elem = JSONHelper.GetJSONObjectInArray(_json, i);
                if(elem == null)
                {
                    continue;
                }

                // A fresh instance per element, because every record is kept in the list.
                IMasterElem master = cerateFunc();
                master.Parse(elem);

                _list.Add(master);
            }
        }

        /// <summary>
        /// Request data for master_diffs: which master to diff and the version the client already
        /// holds.
        /// </summary>
        public class RequestParam_master_diffs : NetAction.RequestParam
        {
            public enum MasterName
            {
                Message,
                News,
                EventNpc,
                BGAssetManagement
            };
            /// <summary>
            /// Its enum name becomes the key in downloaded_versions and also selects the record
            /// class in ParseDiffData.
            /// </summary>
            public MasterName masterName;
            public string downloaded_version = string.Empty;
        }

        /// <summary>
        /// download_version is the server's version, or the requested one when the server sends
        /// none; the three lists are null when the reply had no elements.
        /// </summary>
        public class ResponseParam_master_diffs : ActionResult.Response
        {
            public string download_version = string.Empty;
            public bool clean_required;
            public List<IMasterElem> added_list;
            public List<IMasterElem> updated_list;
            public List<IMasterElem> deleted_list;
        }

        //
        // お知らせ情報
        //
        public class MessageInfo : IMasterElem
        {
            /// <summary>
            /// Values are cast straight from the server's integers, so the numbering here must
            /// match the server; an unknown number becomes an unnamed enum value rather than an
            /// error.
            /// </summary>
            public enum MessageKind
            {
                None = 0,
                Normal = 1,
                Gift = 2
            }

            public int message_id;
            public MessageKind message_kind;
            public string title;
            public string message;

            public enum SendType
            {
                None = 0,
                Target = 1,
                Term = 2,
            }
            /// <summary>
            /// This and the other array fields stay null when their JSON array is missing or empty.
            /// </summary>
            public SendType[] send_types;
            public string send_start_at;
            public string send_end_at;
            public string[] send_players;

            public enum ReceiveType
            {
                None = 0,
                Term = 1,
            }
            public ReceiveType[] receive_types;
            public string receive_start_at;
            public string receive_end_at;

            public ApiCommonData.ItemConsume[] gift_item;

            /// <summary>
            /// Start of Unix time in UTC; both conversions below count seconds from it.
            /// </summary>
            private static readonly System.DateTime UnixEpoch =
                new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

            /// <summary>
            /// Unix timestamps are turned into local-time strings, the three simple arrays are
            /// filled only when present and non-empty, and gift_item is built whenever its key
            /// exists.
            /// </summary>
            public void Parse(JSONObject _obj)
            {
                message_id = JSONHelper.GetInt(_obj, "message_id");
                message_kind = (MessageKind)JSONHelper.GetInt(_obj, "message_kind");
                title = JSONHelper.GetString(_obj, "title");
                message = JSONHelper.GetString(_obj, "message");

                // The int from GetInt is widened to long; a zero timestamp becomes an empty string
                // instead of the epoch date.
                send_start_at = UnixTimeToDateString(JSONHelper.GetInt(_obj, "send_start_at"));
                send_end_at = UnixTimeToDateString(JSONHelper.GetInt(_obj, "send_end_at"));
                receive_start_at = UnixTimeToDateString(JSONHelper.GetInt(_obj, "receive_start_at"));
                receive_end_at = UnixTimeToDateString(JSONHelper.GetInt(_obj, "receive_end_at"));

                JSONObject sendTypesObj = JSONHelper.GetJSONObjectByKeyArray(_obj, new string[] { "send_types" });
                if (sendTypesObj != null && sendTypesObj.IsArray && sendTypesObj.arraySize > 0)
                {
                    send_types = new SendType[sendTypesObj.arraySize];
                    for (int i = 0; i < sendTypesObj.arraySize; ++i)
                    {
                        // Each element is cast to the enum as-is, with no range check.
                        send_types[i] = (SendType)JSONHelper.GetInt(sendTypesObj, i);
                    }
                }

                JSONObject sendPlayerObj = JSONHelper.GetJSONObjectByKeyArray(_obj, new string[] { "send_players" });
                if (sendPlayerObj != null && sendPlayerObj.IsArray && sendPlayerObj.arraySize > 0)
                {
                    send_players = new string[sendPlayerObj.arraySize];
                    for (int i = 0; i < sendPlayerObj.arraySize; ++i)
                    {
                        send_players[i] = JSONHelper.GetString(sendPlayerObj, i);
                    }
                }

                JSONObject receiveTypeObj = JSONHelper.GetJSONObjectByKeyArray(_obj, new string[] { "receive_types" });
                if (receiveTypeObj != null && receiveTypeObj.IsArray && receiveTypeObj.arraySize > 0)
                {
                    receive_types = new ReceiveType[receiveTypeObj.arraySize];
                    for (int i = 0; i < receiveTypeObj.arraySize; ++i)
                    {
                        receive_types[i] = (ReceiveType)JSONHelper.GetInt(receiveTypeObj, i);
                    }
                }

                JSONObject giftItemObj = JSONHelper.GetJSONObjectByKeyArray(_obj, new string[] { "gift_item" });
                // Unlike the arrays above, gift_item is allocated whenever the key exists, so an
                // empty JSON array yields a zero-length array rather than null.
                if (giftItemObj != null)
                {
                    int itemArrayCnt = JSONHelper.GetArrayCount(giftItemObj);

                    gift_item = new ApiCommonData.ItemConsume[itemArrayCnt];
                    for (int i = 0; i < itemArrayCnt; ++i)
                    {
                        JSONObject contentsJson = JSONHelper.GetJSONObjectInArray(giftItemObj, i);
                        // Unreadable entries are skipped but keep their slot with default values,
                        // so gift_item has exactly as many entries as the JSON array.
                        if (contentsJson == null)
                        {
                            continue;
                        }

                        gift_item[i].item_cd = JSONHelper.GetInt(contentsJson, "id");
                        gift_item[i].num = JSONHelper.GetInt(contentsJson, "num");

                        string coinTypeStr = JSONHelper.GetString(contentsJson, "coin_type");
                        // coin_type is a text label converted through LabeledEnum; when it is
                        // absent or empty the item counts as Free.
                        if (string.IsNullOrEmpty(coinTypeStr) == false)
                        {
                            gift_item[i].platform_type = LabeledEnum.ToEnum<ApiCommonData.ItemPlatformType>(coinTypeStr);
                        }
                        else
                        {
                            gift_item[i].platform_type = ApiCommonData.ItemPlatformType.Free;
                        }

                    }
                }
            }

            /// <summary>
            /// Example: 86400 is one day after the epoch, 1970-01-02 00:00:00 UTC, printed in the
            /// device's local zone with its offset, e.g. "1970-01-02 09:00:00 +09:00" on a UTC+9
            /// device.
            /// </summary>
            private string UnixTimeToDateString(long _unixTime)
            {
                if ( _unixTime == 0 )
                {
                    return string.Empty;
                }

                System.DateTime dateTime = UnixEpoch.AddSeconds(_unixTime);

                return dateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss zzz");
            }

            /// <summary>
            /// Returns a UTC DateTime with no local conversion and no zero check, so 0 gives the
            /// epoch itself.
            /// </summary>
            public static System.DateTime UnixTimeToDateTime(long _unixTime)
            {
                System.DateTime dateTime = UnixEpoch.AddSeconds(_unixTime);

                return dateTime;
            }
        }

        //
        // ニュース情報
        //
        public class NewsMaster : IMasterElem
        {
            public int news_id;
            public string news_outline;
            public string news_detail;
            public string news_start_at;
            public string news_end_at;
            
            /// <summary>
            /// Fields are copied from same-named keys; start and end times stay as the server's
            /// strings, unlike MessageInfo, which converts Unix seconds.
            /// </summary>
            public void Parse(JSONObject _json)
            {
                news_id = JSONHelper.GetInt(_json, "news_id");
                news_outline = JSONHelper.GetString(_json, "news_outline");
                news_detail = JSONHelper.GetString(_json, "news_detail");
                news_start_at = JSONHelper.GetString(_json, "news_start_at");
                news_end_at = JSONHelper.GetString(_json, "news_end_at");
            }
        }

        //
        // イベントNPC情報
        //
        public class EventNpcInfo : IMasterElem
        {
            public string npc_id;
            public int town_id;
            public int gender;
            public int level;   // 最大レベル

            public ApiCommonData.PlayerContentInfo content;             // コンテンツ情報
            public ApiCommonData.AvatartInfo avatar_info;               // 装備アバター情報
            public ApiCommonData.EquipmentInfo equipment;

            public ApiCommonData.JobStatus battle_job;

            public string npc_start_at;
            public string npc_end_at;


            //
            // パース
            //
            public void Parse( JSONObject _obj )
            {
                // An unusable object leaves every field at its default.
                if( !JSONHelper.IsAvailable( _obj ) ) return;

                npc_id = JSONHelper.GetString( _obj, "npc_id" );
                town_id = JSONHelper.GetInt( _obj, "town_id" );
                gender = JSONHelper.GetInt( _obj, "gender" );
                level = JSONHelper.GetInt( _obj, "level" );
                // Nested structures are filled by ApiCommonData parsers through ref; the JSON keys
                // don't always match the field names, e.g. avatar_information fills avatar_info.
                ApiCommonData.ParsePlayerContentInfo(_obj.get("content"), ref content);
                ApiCommonData.ParseAvatarInfo(_obj.get("avatar_information"), ref avatar_info);
                ApiCommonData.ParseJobStatus(_obj.get("battle_job"), ref battle_job);
                ApiCommonData.ParseEquipmentInfoNPC(_obj.get("equipment"), ref equipment);

                npc_start_at = JSONHelper.GetString( _obj, "npc_start_at" );
                npc_end_at = JSONHelper.GetString( _obj, "npc_end_at" );
            }
        }

        //
        // BGアセットマスタ情報
        //
        public class BGAssetMaster : IMasterElem
        {
            public int asset_id;
            /// <summary>
            /// Both times are DateTime.MinValue when the server value is missing or not a whole
            /// number.
            /// </summary>
            public System.DateTime start_at_utc;
            public System.DateTime end_at_utc;
            public string asset_path;

            //
            // パース
            //
            public void Parse(JSONObject _obj)
            {
                if (!JSONHelper.IsAvailable(_obj))
                    return;

                asset_id = JSONHelper.GetInt(_obj, "asset_id");
                start_at_utc = ToDateTimeUTC( JSONHelper.GetString(_obj, "start_at") );
                end_at_utc = ToDateTimeUTC(JSONHelper.GetString(_obj, "end_at"));
                asset_path = JSONHelper.GetString(_obj, "asset_path");
            }

            /// <summary>
            /// The server sends times as strings holding a Unix time, e.g. "86400"; the string is
            /// parsed to a long, converted by DataUtil.FromUnixTime and then forced to UTC. Empty
            /// or non-numeric input returns DateTime.MinValue.
            /// </summary>
            private System.DateTime ToDateTimeUTC( string _str )
            {
                System.DateTime ret = System.DateTime.MinValue;

                if( !string.IsNullOrEmpty(_str) )
                {
                    long baseTime = 0L;
                    if (long.TryParse(_str, out baseTime))
                    {
                        ret = ApiCommonData.DataUtil.FromUnixTime(baseTime);
                        ret = ret.ToUniversalTime();
                    };
                }

                return ret;
            }
        }
    }
}
