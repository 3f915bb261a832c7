/*
 * Builds the request arguments and parses the replies for the shop's server-side stored script,
 * which covers the shop menu, buying and selling. A caller constructs ShopStoredAction with one
 * ActionName and the matching nested RequestParam type. The args getter packs the script name, the
 * action key, the action's own arguments and a time-based signature. ResponseCallback then turns
 * the returned JSON into the matching ResponseParam type. Buy requests group items in a four-slot
 * jagged array whose slot index also serves as the item kind.
 */
using System;
using System.Collections.Generic;
using libgss;

namespace Net
{
    public class ShopStoredAction : NetAction
    {
        /// <summary>
        /// Each member name is sent verbatim as the script "key" through ToString in args, so
        /// renaming a member changes the request the server receives.
        /// </summary>
        public enum ActionName
        {
            shop_menu,
            buy_item,
            sell_item,
        }

        /// <summary>
        /// These values are sent as their label strings through LabeledEnum.ToLabel.
        /// ItemKindToShopItemType never returns RecipeItem; args picks it only from the item code
        /// range.
        /// </summary>
        public enum ShopItemType
        {
            [LabeledEnum("Item")] Item,
            [LabeledEnum("Equipment")] Equipment,
            [LabeledEnum("ImportantItem")] ImportantItem,
            [LabeledEnum("RecipeItem")] RecipeItem,
        }

        private ActionName m_actionName;

        /// <summary>
        /// The request is kept in the inherited m_requestParam and cast in args to the type for
        /// _action_name. Every shop action reads fields from it, so a request of the matching type
        /// is needed; a different type makes the cast throw.
        /// </summary>
        public ShopStoredAction(ActionName _action_name, RequestParam _req = null)
        {
            m_actionName = _action_name;
            m_requestParam = _req;
        }

        /// <summary>
        /// Consumption and Other map to Item, Important maps to ImportantItem and Equipment maps to
        /// Equipment. Any other kind keeps the initial Item.
        /// </summary>
        public static ShopItemType ItemKindToShopItemType(ApiCommonData.ItemKind _kind )
        {
            ShopItemType type = ShopItemType.Item;
            switch (_kind)
            {
                case ApiCommonData.ItemKind.Consumption:
                case ApiCommonData.ItemKind.Other:
                    type = ShopItemType.Item;
                    break;
                case ApiCommonData.ItemKind.Important:
                    type = ShopItemType.ImportantItem;
                    break;
                case ApiCommonData.ItemKind.Equipment:
                    type = ShopItemType.Equipment;
                    break;
            }
            return type;
        }

        public override string actionName
        {
            // All stored actions send this same remote action name; the server script that runs is
            // chosen by the "name" and "key" entries built in args.
            get { return "execute"; }
        }

        public override Dictionary<string, JSONObject> args
        {
            get
            {
                Dictionary<string, JSONObject> param = new Dictionary<string, JSONObject>();
                param.Add("name", new JSONObject("ShopRubyStoredScript"));
                param.Add("key", new JSONObject(m_actionName.ToString()));

                JSONObject json_arg;
                switch (m_actionName)
                {
                    case ActionName.shop_menu:
                        {
                            RequestParam_shop_menu inst = (RequestParam_shop_menu)m_requestParam;
                            json_arg = new JSONObject();
                            // Here shop_cd is sent as a number, while buy_item below sends it as a
                            // string.
                            json_arg.set("shop_cd", (int)inst.shop_cd);
                        }
                        break;
                    case ActionName.buy_item:
                        {
                            
                            RequestParam_buy_item inst = (RequestParam_buy_item)m_requestParam;
                            json_arg = new JSONObject();
                            json_arg.set("shop_cd", inst.shop_cd.ToString());
                            JSONObject items = new JSONObject();
                            // The outer index is the item kind: slot i holds items of the
                            // ApiCommonData.ItemKind whose value is i. Slots left null by the
                            // constructor are skipped.
                            for ( int i = 0; i<inst.item_list.Length; ++i )
                            {
                                if (inst.item_list[i] == null) continue;
                                for ( int j = 0; j< inst.item_list[i].Length; ++j )
                                {
                                    JSONObject item = new JSONObject();
                                    var info = inst.item_list[i][j];

                                    ApiCommonData.ItemKind kind = (ApiCommonData.ItemKind)i;
                                    ShopItemType type = ItemKindToShopItemType(kind);
                                    if (kind == ApiCommonData.ItemKind.Important)
                                    {
                                        // For important items, dividing the code by 10,000,000
                                        // selects the recipe range. For example, 230000015 gives
                                        // 23, which lies within 22 to 27, so it is sent as
                                        // RecipeItem; 210000015 gives 21 and stays ImportantItem.
                                        uint base_cd = (uint)info.item_cd / 10000000u;
                                        if ( base_cd >= 22 && base_cd <= 27 )
                                        {
                                            type = ShopItemType.RecipeItem;
                                        }
                                    }
                                    item.set("type", LabeledEnum.ToLabel(type));
                                    item.set("id", ApiCommonData.DataUtil.ToItemcd((uint)info.item_cd));
                                    // The "num" entry is omitted for a quantity of 1 or less, so
                                    // zero and negative counts go out the same way as a single
                                    // item.
                                    if (info.num > 1)
                                    {
                                        item.set("num", info.num);
                                    }
                                    items.add(item);
                                }
                            }
                            json_arg.set("items", items);
                        }
                        break;
                    case ActionName.sell_item:
                        {
                            RequestParam_sell_item inst = (RequestParam_sell_item)m_requestParam;
                            // The modify info is passed by ref to the shared helper, and the JSON
                            // it returns becomes the only "items" entry.
                            var item_data = ApiCommonData.CreateJSONFromItemModifyInfo(ref inst.item_modify_info);

                            json_arg = new JSONObject();
                            json_arg.set("items", item_data);
                        }
                        break;
                    default:
                        // This branch is reached only by an ActionName value that has no case
                        // above.
                        json_arg = JSONObject.NullObject;
                        break;
                }
                // The signature is the current local time in ticks, written as a decimal string,
                // so each read of args produces a new value.
                json_arg.set("signature", System.DateTime.Now.Ticks.ToString());
                param.Add("args", json_arg);

                return param;
            }
        }

        public override ActionResult ResponseCallback(JSONObject _json)
        {
            ActionResult result = new ActionResult();
            bool next = true;
            NetErrorCode.ErrorCode code = NetErrorCode.ErrorCode.is_ok;
            // IsOKCheck fills code and gives the starting success flag. No shop case changes that
            // flag, so is_ok mirrors it.
            next = ActionApi.IsOKCheck(_json, ref code);
            switch (m_actionName)
            {
                case ActionName.shop_menu:
                    {
                        ResponseParam_shop_menu param = new ResponseParam_shop_menu();
                        // The reply body is read as a JSON array with one result slot per element.
                        // A null element is skipped, and its slot keeps its default value.
                        param.item_list = new ApiCommonData.ShopItemInfo[_json.arraySize];
                        for( int i = 0; i<_json.arraySize; ++i )
                        {
                            JSONObject item = _json.get(i);
                            if (item == null) continue;
                            ApiCommonData.ParseShopItemInfo(item, ref param.item_list[i]);
                        }
                        result.responses = param;
                    }
                    break;
                case ActionName.buy_item:
                    {
                        ResponseParam_buy_item param = new ResponseParam_buy_item();
                        // Buy and sell replies carry nothing beyond is_ok and error_code.
                        result.responses = param;
                    }
                    break;
                case ActionName.sell_item:
                    {
                        ResponseParam_sell_item param = new ResponseParam_sell_item();
                        result.responses = param;
                    }
                    break;
                default:
                    break;
            }
            result.responses.is_ok = next;
            result.responses.error_code = code;
            return result;
        }

        public class RequestParam_shop_menu : RequestParam
        {
            public uint shop_cd;
        }
        public class ResponseParam_shop_menu : ActionResult.Response
        {
            public ApiCommonData.ShopItemInfo[] item_list;
        }

        public class RequestParam_buy_item : RequestParam
        {
            public struct BuyItemInfo
            {
                public int item_cd;
                public int num;
            }
            public uint shop_cd;
            /// <summary>
            /// There are four slots, indexed by the numeric value of ApiCommonData.ItemKind.
            /// Because args walks them in index order, items are sent grouped by kind.
            /// </summary>
            public BuyItemInfo[][] item_list = new BuyItemInfo[4][];

            public RequestParam_buy_item() { }
            /// <summary>
            /// Builds a one-item purchase: ToItemKind picks the slot from the item id, and the
            /// other slots stay null. The id and count are cast from uint to int.
            /// </summary>
            public RequestParam_buy_item( uint _shop_id, uint _item_id, uint _num )
            {
                shop_cd = _shop_id;
                ApiCommonData.ItemKind kind = ApiCommonData.DataUtil.ToItemKind(_item_id);
                item_list[(int)kind] = new BuyItemInfo[1] { new BuyItemInfo() { item_cd = (int)_item_id, num = (int)_num } };
            }
        }
        public class ResponseParam_buy_item : ActionResult.Response
        {
        }

        public class RequestParam_sell_item : RequestParam
        {
            public ApiCommonData.ItemModifyInfo item_modify_info;
        }
        public class ResponseParam_sell_item : ActionResult.Response
        {
        }
    }
}
