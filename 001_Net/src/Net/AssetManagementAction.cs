/*
 * Asks the server for asset changes since a downloaded version and turns the reply into a list of
 * assets to fetch and a list of asset ids to delete. Unlike the stored-script actions, actionName
 * sends the enum member name itself, and args holds only a downloaded_versions object.
 * ResponseCallback checks the reply, reads the first array element's version and diff_content, and
 * hands the added, updated and deleted parts to ParseDiffData and ParseDiffDeleteData, which
 * append into one shared response object. A device_moved entry in the reply stops parsing and is
 * recorded on Network.instance instead.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class AssetManagementAction : NetAction
    {
        private AssetManagementAction.ActionName m_actionName;

        public AssetManagementAction(AssetManagementAction.ActionName _action_name, NetAction.RequestParam _req = null)
        {
            this.m_actionName = _action_name;
            this.m_requestParam = _req;
        }

        public override string actionName
        {
            get
            {
                // Returns e.g. "master_diffs", so the member name is the action name sent.
                return this.m_actionName.ToString();
            }
        }

        public override Dictionary<string, JSONObject> args
        {
            get
            {
                Dictionary<string, JSONObject> dictionary = new Dictionary<string, JSONObject>();
                switch (this.m_actionName)
                {
                    case AssetManagementAction.ActionName.master_diffs:
                        {
                            // The request must be a RequestParam_master_diffs; any other type
                            // makes this cast throw.
                            AssetManagementAction.RequestParam_master_diffs requestParam_master_diffs = (AssetManagementAction.RequestParam_master_diffs)this.m_requestParam;
                            JSONObject downloaded_versions = new JSONObject();
                            // Only one key is sent. SubAsset maps to "SubAssetManagement", and
                            // every other type maps to "AssetManagementAndroid", each holding
                            // downloaded_version.
                            if (requestParam_master_diffs.asset_type == RequestParam_master_diffs.AssetType.SubAsset)
                            {
                                downloaded_versions.set("SubAssetManagement", requestParam_master_diffs.downloaded_version);
                            }
                            else
                            {
                                downloaded_versions.set("AssetManagementAndroid", requestParam_master_diffs.downloaded_version);
                            }
                            dictionary.Add("downloaded_versions", downloaded_versions);
                            break;
                        }
                }
                return dictionary;
            }
        }

        public override ActionResult ResponseCallback(JSONObject _json)
        {
            ActionResult actionResult = new ActionResult();
            bool is_ok = true;
            NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
            is_ok = ActionApi.IsOKCheck(_json, ref error_code);
            switch (this.m_actionName)
            {
                case AssetManagementAction.ActionName.master_diffs:
                    {
                        AssetManagementAction.ResponseParam_master_diffs responseParam_master_diffs = new AssetManagementAction.ResponseParam_master_diffs();
                        actionResult.responses = responseParam_master_diffs;
                        // When the reply contains device_moved, nothing else is read:
                        // download_version stays empty, both lists stay null, and is_ok keeps the
                        // IsOKCheck result.
                        if (_json.contains("device_moved"))
                        {
                            Network.instance.isDeviceMove = true;
                            break;
                        }

                        // An empty or non-array reply also leaves both lists null. Only element 0
                        // is read, and any later elements are ignored.
                        int arrayCount = JSONHelper.GetArrayCount(_json);
                        if (arrayCount <= 0)
                        {
                            break;
                        }
                        JSONObject jsonobject_version = JSONHelper.GetJSONObjectInArray(_json, 0);
                        // A missing first element, like a missing diff_content below, marks the
                        // call failed even if IsOKCheck passed.
                        if (jsonobject_version == null)
                        {
                            is_ok = false;
                            break;
                        }
                        responseParam_master_diffs.download_version = JSONHelper.GetString(jsonobject_version, "version");
                        // The lists are created before diff_content is checked, so a reply without
                        // a diff still returns empty, non-null lists alongside is_ok false.
                        responseParam_master_diffs.asset_list = new List<AssetManagementAction.AssetInfo>();
                        responseParam_master_diffs.asset_delete_list = new List<int>();
                        // 差分データの取得
                        JSONObject jsonobject_diff = jsonobject_version.get("diff_content");
                        if (jsonobject_diff == null)
                        {
                            is_ok = false;
                            break;
                        }
                        // アセット差分追加処理
                        JSONObject jsonobject_added = jsonobject_diff.get("added_documents");
                        if (jsonobject_added != null)
                        {
                            // Added and updated documents both go into asset_list, added first,
                            // with nothing to tell them apart. An asset present in both parts
                            // appears twice.
                            this.ParseDiffData(jsonobject_added, ref responseParam_master_diffs);
                        }

                        // アセット更新処理
                        JSONObject jsonobject_updated = jsonobject_diff.get("updated_documents");
                        if (jsonobject_updated != null)
                        {
                            this.ParseDiffData(jsonobject_updated, ref responseParam_master_diffs);
                        }

                        // アセット削除
                        JSONObject jsonobject_deleted = jsonobject_diff.get("deleted_documents");
                        if (jsonobject_deleted != null)
                        {
                            // Deleted documents feed only asset_delete_list, so removals never
                            // show up in asset_list.
                            this.ParseDiffDeleteData(jsonobject_deleted, ref responseParam_master_diffs);
                        }
                        break;
                    }
            }
            // Guards against an action without a case; master_diffs sets responses before any of
            // its breaks.
            if (actionResult.responses == null)
            {
                actionResult.responses = new ActionResult.Response();
            }
            actionResult.responses.is_ok = is_ok;
            actionResult.responses.error_code = error_code;
            return actionResult;
        }

        /// <summary>
        /// Appends one AssetInfo per non-null element of the array, in array order, to the list
        /// that ResponseCallback created.
        /// </summary>
        private void ParseDiffData(JSONObject _json, ref AssetManagementAction.ResponseParam_master_diffs _res)
        {

            int arrayCount = JSONHelper.GetArrayCount(_json);
            for (int i = 0; i < arrayCount; i++)
            {
                JSONObject asset = JSONHelper.GetJSONObjectInArray(_json, i);
                if (asset != null)
                {
                    AssetManagementAction.AssetInfo item;
                    item = default(AssetManagementAction.AssetInfo);
                    item.asset_id = JSONHelper.GetInt(asset, "asset_id");
                    item.asset_version = JSONHelper.GetString(asset, "asset_version");
                    item.asset_path = JSONHelper.GetString(asset, "asset_path");
                    // The validity window starts fully open. An absent, empty or non-numeric
                    // start_at keeps DateTime.MinValue, and the same holds for end_at with
                    // MaxValue, so comparing a time against them finds no limit.
                    item.start_at = DateTime.MinValue;
                    item.end_at = DateTime.MaxValue;
                    string startAt = JSONHelper.GetString(asset, "start_at");
                    string endAt = JSONHelper.GetString(asset, "end_at");
                    if (!string.IsNullOrEmpty(startAt))
                    {
                        long unix_time = 0L;
                        // The time arrives as text holding a whole number and is converted with
                        // DataUtil.FromUnixTimeJP only if it parses as a long; for example "abc"
                        // keeps the default.
                        if (long.TryParse(startAt, out unix_time))
                        {
                            item.start_at = ApiCommonData.DataUtil.FromUnixTimeJP(unix_time);
                        }
                    }
                    if (!string.IsNullOrEmpty(endAt))
                    {
                        long unix_time = 0L;
                        if (long.TryParse(endAt, out unix_time))
                        {
                            item.end_at = ApiCommonData.DataUtil.FromUnixTimeJP(unix_time);
                        }
                    }
                    _res.asset_list.Add(item);
                }
            }
        }

        /// <summary>
        /// Reads only asset_id from each non-null element. A missing id comes back as whatever
        /// JSONHelper.GetInt returns for it.
        /// </summary>
        private void ParseDiffDeleteData(JSONObject _json, ref AssetManagementAction.ResponseParam_master_diffs _res)
        {

            int arrayCount = JSONHelper.GetArrayCount(_json);
            for (int i = 0; i < arrayCount; i++)
            {
                JSONObject asset = JSONHelper.GetJSONObjectInArray(_json, i);
                if (asset != null)
                {
                    _res.asset_delete_list.Add(JSONHelper.GetInt(asset, "asset_id"));
                }
            }
        }

        public enum ActionName
        {
            master_diffs,
        }

        public class RequestParam_master_diffs : NetAction.RequestParam
        {
            public AssetManagementAction.RequestParam_master_diffs.AssetType asset_type;

            /// <summary>
            /// Sent unchanged as the value under the chosen downloaded_versions key; empty by
            /// default.
            /// </summary>
            public string downloaded_version = string.Empty;

            public string asset_version = string.Empty;

            public enum AssetType
            {
                MainAsset,
                SubAsset
            }
        }

        /// <summary>
        /// Both lists stay null unless ResponseCallback got past the first-element check.
        /// download_version is empty until then.
        /// </summary>
        public class ResponseParam_master_diffs : ActionResult.Response
        {
            public List<AssetManagementAction.AssetInfo> asset_list;

            public List<int> asset_delete_list;

            public string download_version = string.Empty;
        }

        /// <summary>
        /// A value type, so an element read out of asset_list is a copy, and changing it does not
        /// change the list.
        /// </summary>
        public struct AssetInfo
        {
            public int asset_id;

            public string asset_version;

            public string asset_path;

            public DateTime start_at;

            public DateTime end_at;
        }
    }
}
