/*
 * Runs production and composition calls against one server-side stored script. A single action
 * name decides both how the request arguments are built and how the reply is parsed. The
 * constructor stores that name and the caller's request object. The args property then casts that
 * object to the matching RequestParam_ type and serializes it. ResponseCallback switches on the
 * same name to fill the matching ResponseParam_ type, using the public static Parse helpers, and
 * every reply carries an is_ok flag and the error code reported by ActionApi.IsOKCheck.
 */
using libgss;
using LitJson;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Net
{
    /// <summary>
    /// Supplies only actionName, args and ResponseCallback on top of NetAction, and reads the
    /// request object from base.m_requestParam.
    /// </summary>
    public class ProductionStoredAction : Net.NetAction
    {
        /// <summary>
        /// Set once in the constructor and read by both args and ResponseCallback, so an instance
        /// serves exactly one action kind for its whole life.
        /// </summary>
        private Net.ProductionStoredAction.ActionName m_actionName;

        /// <summary>
        /// _req must be the RequestParam_ subclass named after _action_name, because args casts it
        /// explicitly and any other subclass makes that cast throw. Null is workable only for
        /// recipe_list, which never reads it, and puzzle_retry, which casts it but never touches a
        /// field; every other action reads a field of it.
        /// </summary>
        public ProductionStoredAction(Net.ProductionStoredAction.ActionName _action_name, RequestParam _req = null)
        {
            this.m_actionName = _action_name;
            base.m_requestParam = _req;
        }

        /// <summary>
        /// Builds the composit request body. result goes out as the label from its LabeledEnum
        /// attribute, so PuzzleResult.BigSuccess becomes "big_success". roulette_selection goes out
        /// as its numeric value, so Roulette.Up_2 becomes 2.
        /// </summary>
        private JSONObject CreateJSONFromCompositInfo(ref CompositInfo _info)
        {
            JSONObject json = new JSONObject();
            json.set("base_equip_id", _info.base_equip_id);
            json.set("add_equip_id", _info.add_equip_id);
            json.set("result", LabeledEnum.ToLabel(_info.result));
            json.set("roulette_selection", (int) _info.roulette_selection);
            return json;
        }

        /// <summary>
        /// Serializes material lists for the product and product_fail requests. A null array drops
        /// its key entirely, while an empty array still writes an empty container. Consumption
        /// becomes an object keyed by the code text from DataUtil.ToItemcd with the count as value.
        /// Equipment becomes an array of objects carrying equip_cd, id and plus.
        /// </summary>
        private JSONObject CreateJSONFromMaterialInfo(ref MaterialInfo _materials)
        {
            JSONObject json = new JSONObject();
            if (_materials.consumption != null)
            {
                JSONObject consumption = new JSONObject();
                foreach (ApiCommonData.ItemConsume consume in _materials.consumption)
                {
                    consumption.set(ApiCommonData.DataUtil.ToItemcd((uint) consume.item_cd), consume.num);
                }
                json.set("consumption", consumption);
            }
            if (_materials.equipment != null)
            {
                JSONObject equipment = new JSONObject();
                foreach (ApiCommonData.ItemEquip equip in _materials.equipment)
                {
                    JSONObject item = new JSONObject();
                    item.set("equip_cd", ApiCommonData.DataUtil.ToItemcd((uint) equip.equip_id));
                    item.set("id", equip.id);
                    item.set("plus", equip.plus);
                    equipment.add(item);
                }
                json.set("equipment", equipment);
            }
            return json;
        }

        /// <summary>
        /// recipe_cd is written with plain ToString, so 123 goes out as "123". The product_fail
        /// branch of args instead pads its recipe code to nine digits.
        /// </summary>
        private JSONObject CreateJSONFromProductInfo(ref ProductInfo _info)
        {
            JSONObject json = new JSONObject();
            json.set("materials", this.CreateJSONFromMaterialInfo(ref _info.materials));
            json.set("recipe_cd", _info.recipe_cd.ToString());
            json.set("result", LabeledEnum.ToLabel(_info.result));
            json.set("roulette_selection", (int) _info.roulette_selection);
            return json;
        }

        /// <summary>
        /// Fills an Equip from a server equipment object; a null or unavailable object leaves
        /// _equip_inf untouched. An effects array of length zero still replaces effects with a
        /// zero-length array, unlike ParseEquipEffect, which keeps the old value in that case.
        /// </summary>
        public static void ParseEquip(JSONObject _json, ref Equip _equip_inf)
        {
            if ((_json != null) && _json.available)
            {
                _equip_inf.equip_cd = JSONHelper.GetString(_json, "equip_cd");
                _equip_inf.sv_id = JSONHelper.GetString(_json, "id");
                _equip_inf.plus = JSONHelper.GetInt(_json, "plus");
                _equip_inf.bp = JSONHelper.GetInt(_json, "bp");
                JSONObject effects = _json.get("effects");
                if (((effects != null) && effects.available) && effects.IsArray)
                {
                    _equip_inf.effects = new ApiCommonData.ItemEquipEffect[effects.arraySize];
                    for (int i = 0; i < effects.arraySize; i++)
                    {
                        JSONObject effect = effects.get(i);
                        // Null entries are skipped and keep the array's default element.
                        if (effect != null)
                        {
                            int effect_type = JSONHelper.GetInt(effect, "type");
                            // A nonzero "type" marks a base effect and is itself the effect type.
                            // A type of 0 marks a non-base effect whose type is read from
                            // "effect_type". For example, {"type":0,"effect_type":5} gives is_base
                            // false and effect_type 5, while {"type":3} gives is_base true and
                            // effect_type 3.
                            if (effect_type == 0)
                            {
                                _equip_inf.effects[i].is_base = false;
                                effect_type = JSONHelper.GetInt(effect, "effect_type");
                            }
                            else
                            {
                                _equip_inf.effects[i].is_base = true;
                            }
                            int effect_num = JSONHelper.GetInt(effect, "num");
                            // "num" takes priority. Only a value of 0 falls back to "effect_num",
                            // so {"num":0,"effect_num":30} yields 30.
                            if (effect_num == 0)
                            {
                                effect_num = JSONHelper.GetInt(effect, "effect_num");
                            }
                            _equip_inf.effects[i].effect_type = effect_type;
                            _equip_inf.effects[i].effect_num = effect_num;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same effect decoding as ParseEquip, reading the "effects" key of _json. It
        /// replaces _equip_effect only when that array has at least one entry; otherwise the
        /// caller's existing reference, null for a fresh struct, stays in place.
        /// </summary>
        public static void ParseEquipEffect(JSONObject _json, ref ApiCommonData.ItemEquipEffect[] _equip_effect)
        {
            if ((_json != null) && _json.available)
            {
                JSONObject effects = _json.get("effects");
                if (((effects != null) && effects.available) && (effects.IsArray && (effects.arraySize > 0)))
                {
                    _equip_effect = new ApiCommonData.ItemEquipEffect[effects.arraySize];
                    for (int i = 0; i < effects.arraySize; i++)
                    {
                        JSONObject effect = effects.get(i);
                        if (effect != null)
                        {
                            int effect_type = JSONHelper.GetInt(effect, "type");
                            if (effect_type == 0)
                            {
                                _equip_effect[i].is_base = false;
                                effect_type = JSONHelper.GetInt(effect, "effect_type");
                            }
                            else
                            {
                                _equip_effect[i].is_base = true;
                            }
                            int effect_num = JSONHelper.GetInt(effect, "num");
                            if (effect_num == 0)
                            {
                                effect_num = JSONHelper.GetInt(effect, "effect_num");
                            }
                            _equip_effect[i].effect_type = effect_type;
                            _equip_effect[i].effect_num = effect_num;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts an object keyed "1" to "4" into lvup[0] to lvup[3], so key "2" fills lvup[1].
        /// Whenever _json is present and available, four slots are allocated even if none of the
        /// keys exist, and missing levels keep level 0 and exp 0. That is what lets the lvup.Length
        /// &gt; 0 checks in ResponseCallback pass. A null or unavailable _json leaves lvup as it
        /// was, null for a fresh response, so those checks fail.
        /// </summary>
        public static void ParseProductionJob(JSONObject _json, ref ProductionJob _product_inf)
        {
            if ((_json != null) && _json.available)
            {
                _product_inf.lvup = new Lvup[4];
                for (int i = 0; i < 4; i++)
                {
                    JSONObject level_json = _json.get((i + 1).ToString());
                    if (level_json != null)
                    {
                        _product_inf.lvup[i].level = JSONHelper.GetInt(level_json, "level");
                        _product_inf.lvup[i].exp = JSONHelper.GetInt(level_json, "exp");
                    }
                }
            }
        }

        /// <summary>
        /// Reads result_item and remain_materials from the top level of the reply and
        /// production_job from its nested object. The roulette value is read from the key
        /// "roolette_result" without checking that the key exists, whereas the composit branch
        /// reads it only when present.
        /// </summary>
        public static void ParseProductResponse(JSONObject _json, ref ResponseParam_product _response)
        {
            ParseResultProductItem(_json, ref _response.result_item);
            ParseRemainMaterials(_json, ref _response.remain_materials);
            ParseProductionJob(_json.get("production_job"), ref _response.production_job);
            _response.roulette = JSONHelper.GetInt(_json, "roolette_result");
        }

        /// <summary>
        /// Decodes remain_materials from the reply; null, unavailable or empty sections leave the
        /// matching array unchanged. Consumption is an object whose keys are item codes parsed with
        /// int.TryParse, so {"1001":3} gives item_cd 1001 and num 3, and a non-integer key leaves
        /// item_cd 0.
        /// </summary>
        public static void ParseRemainMaterials(JSONObject _json, ref RemainMaterials _remain_mat_inf)
        {
            if ((_json != null) && _json.available)
            {
                JSONObject remain = _json.get("remain_materials");
                if (remain != null)
                {
                    JSONObject consumption = remain.get("consumption");
                    // The JsonType.None test rejects a consumption entry that exists but holds no
                    // value before Keys is read.
                    if (((consumption != null) && (consumption.jsonData.GetJsonType() != JsonType.None)) && ((consumption.Keys != null) && (consumption.Keys.Length > 0)))
                    {
                        _remain_mat_inf.consumption = new ApiCommonData.ItemConsume[consumption.Keys.Length];
                        for (int i = 0; i < consumption.Keys.Length; i++)
                        {
                            int.TryParse(consumption.Keys[i], out _remain_mat_inf.consumption[i].item_cd);
                            _remain_mat_inf.consumption[i].num = JSONHelper.GetInt(consumption, consumption.Keys[i]);
                        }
                    }
                    JSONObject equipment = remain.get("equipment");
                    if (((equipment != null) && equipment.IsArray) && (equipment.arraySize > 0))
                    {
                        _remain_mat_inf.equipment = new ApiCommonData.ItemEquip[equipment.arraySize];
                        for (int j = 0; j < equipment.arraySize; j++)
                        {
                            JSONObject equip = equipment.get(j);
                            if (equip != null)
                            {
                                string equip_cd = JSONHelper.GetString(equip, "equip_cd");
                                // equip_cd arrives as text and is parsed into the integer
                                // equip_id; text that is not an integer gives 0.
                                int.TryParse(equip_cd, out _remain_mat_inf.equipment[j].equip_id);
                                _remain_mat_inf.equipment[j].id = JSONHelper.GetString(equip, "id");
                                _remain_mat_inf.equipment[j].plus = JSONHelper.GetInt(equip, "plus");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts two reply shapes for result_item. A non-empty array gives one equipment entry
        /// per element, including its effects. An empty array matches neither branch and leaves
        /// _result_item_inf unchanged, null for a fresh response, so the product check in
        /// ResponseCallback fails.
        /// </summary>
        public static void ParseResultProductItem(JSONObject _json, ref ResultProductItem[] _result_item_inf)
        {
            if ((_json != null) && _json.available)
            {
                JSONObject result_item_json = _json.get("result_item");
                if (((result_item_json != null) && result_item_json.IsArray) && (result_item_json.arraySize > 0))
                {
                    _result_item_inf = new ResultProductItem[result_item_json.arraySize];
                    for (int i = 0; i < result_item_json.arraySize; i++)
                    {
                        JSONObject item_json = result_item_json.get(i);
                        if (item_json != null)
                        {
                            _result_item_inf[i].equip_cd = JSONHelper.GetString(item_json, "equip_cd");
                            _result_item_inf[i].plus = JSONHelper.GetInt(item_json, "plus");
                            _result_item_inf[i].brand = JSONHelper.GetString(item_json, "brand");
                            _result_item_inf[i].player = JSONHelper.GetString(item_json, "player");
                            _result_item_inf[i].sv_id = JSONHelper.GetString(item_json, "id");
                            ParseEquipEffect(item_json, ref _result_item_inf[i].effects);
                        }
                    }
                }
                // The second shape is a single object. It yields one entry holding only item_id,
                // num and type, taken from "id", "effect_num" and "effect_type", with the
                // equipment fields left empty.
                if ((result_item_json != null) && !result_item_json.IsArray)
                {
                    _result_item_inf = new ResultProductItem[1];
                    _result_item_inf[0].item_id = JSONHelper.GetInt(result_item_json, "id");
                    _result_item_inf[0].num = JSONHelper.GetInt(result_item_json, "effect_num");
                    _result_item_inf[0].type = JSONHelper.GetString(result_item_json, "effect_type");
                }
            }
        }

        /// <summary>
        /// Copies three integer arrays from the reply. Callers treat the result as usable only when
        /// all three are non-null; their lengths are not compared here.
        /// </summary>
        public static void ParseRouletteInfo(JSONObject _json, ref RouletteInfo _info)
        {
            _info.effect_type = JSONHelper.GetIntArray(_json, "effect_type");
            _info.effect_num = JSONHelper.GetIntArray(_json, "effect_num");
            _info.percentage = JSONHelper.GetIntArray(_json, "percentage");
        }

        /// <summary>
        /// Builds the ResponseParam_ object for m_actionName and stores it in result.responses.
        /// error_code always carries what ActionApi.IsOKCheck reported, whatever the branch decides
        /// for is_ok.
        /// </summary>
        public override ActionResult ResponseCallback(JSONObject _json)
        {
            ActionResult result = new ActionResult();
            bool is_ok = true;
            NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
            is_ok = ActionApi.IsOKCheck(_json, ref error_code);
            switch (this.m_actionName)
            {
                case Net.ProductionStoredAction.ActionName.composit:
                {
                    ResponseParam_composit param;
                    param = new ResponseParam_composit();
                    JSONObject base_equip = _json.get("base_equip");
                    if (base_equip != null)
                    {
                        Net.ProductionStoredAction.ParseEquip(base_equip, ref param.base_equip);
                    }
                    JSONObject production_job = _json.get("production_job");
                    if (production_job != null)
                    {
                        Net.ProductionStoredAction.ParseProductionJob(production_job, ref param.production_job);
                    }
                    // When the key is absent, roulette keeps its default of 0.
                    if (_json.contains("roolette_result"))
                    {
                        param.roulette = JSONHelper.GetInt(_json, "roolette_result");
                    }
                    result.responses = param;
                    // Resetting is_ok makes success depend only on parsed content. production_job
                    // must have produced its level array, and base_equip must have both equip_cd
                    // and sv_id non-empty.
                    is_ok = true;
                    is_ok &= (param.production_job.lvup != null) && (param.production_job.lvup.Length > 0);
                    is_ok &= !string.IsNullOrEmpty(param.base_equip.equip_cd) && !string.IsNullOrEmpty(param.base_equip.sv_id);
                    break;
                }
                case Net.ProductionStoredAction.ActionName.composit_fail:
                {
                    ResponseParam_composit_fail fail;
                    fail = new ResponseParam_composit_fail();
                    JSONObject production_job = _json.get("production_job");
                    if (production_job != null)
                    {
                        Net.ProductionStoredAction.ParseProductionJob(production_job, ref fail.production_job);
                    }
                    result.responses = fail;
                    // A failed composition succeeds as a call once the production job levels were
                    // parsed; nothing else in the reply is checked.
                    is_ok = true;
                    is_ok &= (fail.production_job.lvup != null) && (fail.production_job.lvup.Length > 0);
                    break;
                }
                case Net.ProductionStoredAction.ActionName.composit_roulette:
                {
                    ResponseParam_composit_roulette roulette;
                    roulette = new ResponseParam_composit_roulette();
                    Net.ProductionStoredAction.ParseRouletteInfo(_json, ref roulette.roulette_info);
                    result.responses = roulette;
                    // The roulette table counts as received only when all three arrays were
                    // present, regardless of what IsOKCheck returned.
                    is_ok = (roulette.roulette_info.percentage != null) && (roulette.roulette_info.effect_type != null) && (roulette.roulette_info.effect_num != null);
                    break;
                }
                case Net.ProductionStoredAction.ActionName.product:
                {
                    ResponseParam_product product;
                    product = new ResponseParam_product();
                    Net.ProductionStoredAction.ParseProductResponse(_json, ref product);
                    result.responses = product;
                    // Product success needs both the level array and at least one result item,
                    // from either result_item shape.
                    is_ok = true;
                    is_ok &= (product.production_job.lvup != null) && (product.production_job.lvup.Length > 0);
                    is_ok &= (product.result_item != null) && (product.result_item.Length > 0);
                    break;
                }
                case Net.ProductionStoredAction.ActionName.product_fail:
                {
                    ResponseParam_product_fail fail;
                    fail = new ResponseParam_product_fail();
                    JSONObject production_job = _json.get("production_job");
                    if (production_job != null)
                    {
                        Net.ProductionStoredAction.ParseProductionJob(production_job, ref fail.production_job);
                    }
                    result.responses = fail;
                    // Uses the same rule as composit_fail: the production job levels alone decide
                    // success.
                    is_ok = true;
                    is_ok &= (fail.production_job.lvup != null) && (fail.production_job.lvup.Length > 0);
                    break;
                }
                case Net.ProductionStoredAction.ActionName.product_roulette:
                {
                    ResponseParam_product_roulette roulette;
                    roulette = new ResponseParam_product_roulette();
                    Net.ProductionStoredAction.ParseRouletteInfo(_json, ref roulette.roulette_info);
                    result.responses = roulette;
                    is_ok = (roulette.roulette_info.percentage != null) && (roulette.roulette_info.effect_type != null) && (roulette.roulette_info.effect_num != null);
                    break;
                }
                case Net.ProductionStoredAction.ActionName.recipe_list:
                {
                    int i;
                    ResponseParam_recipe_list list;
                    list = new ResponseParam_recipe_list();
                    // The reply itself must be a bare array of recipe codes. Any other shape
                    // leaves recipe_cd_list null; is_ok stays the IsOKCheck result.
                    if ((_json != null) && _json.IsArray)
                    {
                        list.recipe_cd_list = new int[_json.arraySize];
                        i = 0;
                        while (i < list.recipe_cd_list.Length)
                        {
                            list.recipe_cd_list[i] = JSONHelper.GetInt(_json, i);
                            i++;
                        }
                    }
                    result.responses = list;
                    break;
                }
                case Net.ProductionStoredAction.ActionName.puzzle_retry:
                {
                    ResponseParam_puzzle_retry retry;
                    retry = new ResponseParam_puzzle_retry();
                    // This case does not touch is_ok, so it stays exactly the IsOKCheck
                    // result.
                    result.responses = retry;
                    break;
                }
            }
            // For every action except recipe_list and puzzle_retry, is_ok reflects only the
            // completeness checks in that action's case, because each of those cases overwrites the
            // value from IsOKCheck.
            // The server's own status is still available through error_code.
            result.responses.is_ok = is_ok;
            result.responses.error_code = error_code;
            return result;
        }

        /// <summary>
        /// Every action is sent under this one name; the stored script tells them apart by the
        /// "key" entry that args adds.
        /// </summary>
        public override string actionName
        {
            get
            {
                return "execute";
            }
        }

        /// <summary>
        /// Builds a new dictionary on each read. "name" is the fixed script name. "key" is the enum
        /// member name from ToString, so ActionName.product_fail sends "product_fail". "args" is
        /// the per-action body. Because the signature is taken from the clock at that moment, two
        /// reads of this property produce different signatures.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, JSONObject> args
        {
            get
            {
                System.Collections.Generic.Dictionary<string, JSONObject> dictionary = new Dictionary<string, JSONObject>();
                dictionary.Add("name", new JSONObject("ProductionRubyStoredScript"));
                dictionary.Add("key", new JSONObject(this.m_actionName.ToString()));
                JSONObject arg_json = new JSONObject();
                switch (this.m_actionName)
                {
                    case Net.ProductionStoredAction.ActionName.composit:
                    {
                        Net.ProductionStoredAction.RequestParam_composit param;
                        param = (RequestParam_composit) base.m_requestParam;
                        arg_json = this.CreateJSONFromCompositInfo(ref param.info);
                        break;
                    }
                    case Net.ProductionStoredAction.ActionName.composit_fail:
                    {
                        Net.ProductionStoredAction.RequestParam_composit_fail fail;
                        fail = (RequestParam_composit_fail) base.m_requestParam;
                        arg_json.set("base_equip_id", fail.base_server_id);
                        // remain_powder is written only when true, so a false value is omitted
                        // rather than sent.
                        if (fail.remain_powder)
                        {
                            arg_json.set("remain_powder", fail.remain_powder);
                        }
                        break;
                    }
                    case Net.ProductionStoredAction.ActionName.composit_roulette:
                    {
                        Net.ProductionStoredAction.RequestParam_composit_roulette roulette;
                        roulette = (RequestParam_composit_roulette) base.m_requestParam;
                        // The stored server_id is sent under the key "equip_id".
                        arg_json.set("equip_id", roulette.server_id);
                        break;
                    }
                    case Net.ProductionStoredAction.ActionName.product:
                    {
                        Net.ProductionStoredAction.RequestParam_product product;
                        product = (RequestParam_product) base.m_requestParam;
                        arg_json = this.CreateJSONFromProductInfo(ref product.info);
                        break;
                    }
                    case Net.ProductionStoredAction.ActionName.product_fail:
                    {
                        Net.ProductionStoredAction.RequestParam_product_fail fail;
                        fail = (RequestParam_product_fail) base.m_requestParam;
                        arg_json.set("materials", this.CreateJSONFromMaterialInfo(ref fail.materials));
                        // The "d9" format pads to nine digits, so recipe code 123 is sent as
                        // "000000123".
                        arg_json.set("recipe_cd", fail.recipe_cd.ToString("d9"));
                        break;
                    }
                    case Net.ProductionStoredAction.ActionName.product_roulette:
                    {
                        Net.ProductionStoredAction.RequestParam_product_roulette roulette;
                        roulette = (RequestParam_product_roulette) base.m_requestParam;
                        // item_id is sent under the key "equip_cd", padded to nine digits the same
                        // way, so 45 becomes "000000045".
                        arg_json.set("equip_cd", roulette.item_id.ToString("d9"));
                        break;
                    }
                    case Net.ProductionStoredAction.ActionName.puzzle_retry:
                    {
                        // puzzle_retry adds no fields of its own, so its body carries only the
                        // signature.
                        Net.ProductionStoredAction.RequestParam_puzzle_retry retry;
                        retry = (RequestParam_puzzle_retry) base.m_requestParam;
                        break;
                    }
                    default:
                    {
                        // recipe_list has no case here and lands in this default, so its body
                        // starts as JSONObject.NullObject.
                        arg_json = JSONObject.NullObject;
                        break;
                    }
                }
                // The signature is the local clock's tick count as decimal text. It is added after
                // the switch, so every action, including the default branch, sends one.
                arg_json.set("signature", System.DateTime.Now.Ticks.ToString());
                dictionary.Add("args", arg_json);
                return dictionary;
            }
        }

        /// <summary>
        /// Carries the composition details that CreateJSONFromCompositInfo turns into the composit
        /// body.
        /// </summary>
        public class RequestParam_composit : NetAction.RequestParam
        {
            public ProductionStoredAction.CompositInfo info;
        }

        /// <summary>
        /// Filled by ResponseCallback from the "base_equip" and "production_job" objects of the
        /// reply.
        /// </summary>
        public class ResponseParam_composit : ActionResult.Response
        {
            public Net.ProductionStoredAction.Equip base_equip;
            public Net.ProductionStoredAction.ProductionJob production_job;
            /// <summary>
            /// Read from the reply key "roolette_result"; stays 0 when that key is missing.
            /// </summary>
            public int roulette;
        }

        /// <summary>
        /// base_server_id is sent as "base_equip_id", and remain_powder is sent only when true.
        /// </summary>
        public class RequestParam_composit_fail : NetAction.RequestParam
        {
            public string base_server_id;
            public bool remain_powder;
        }

        public class ResponseParam_composit_fail : ActionResult.Response
        {
            public Net.ProductionStoredAction.ProductionJob production_job;
        }

        /// <summary>
        /// server_id is sent under the key "equip_id".
        /// </summary>
        public class RequestParam_composit_roulette : NetAction.RequestParam
        {
            public string server_id;
        }

        public class ResponseParam_composit_roulette : ActionResult.Response
        {
            public Net.ProductionStoredAction.RouletteInfo roulette_info;
        }

        /// <summary>
        /// Serialized by CreateJSONFromProductInfo, with its recipe code unpadded.
        /// </summary>
        public class RequestParam_product : NetAction.RequestParam
        {
            public ProductionStoredAction.ProductInfo info;
        }

        /// <summary>
        /// Filled by ParseProductResponse; result_item holds either equipment entries or one
        /// non-equipment item, depending on the reply shape.
        /// </summary>
        public class ResponseParam_product : ActionResult.Response
        {
            public Net.ProductionStoredAction.ResultProductItem[] result_item;
            public Net.ProductionStoredAction.RemainMaterials remain_materials;
            public Net.ProductionStoredAction.ProductionJob production_job;
            /// <summary>
            /// Read from "roolette_result" without a presence check.
            /// </summary>
            public int roulette;
        }

        /// <summary>
        /// recipe_cd is sent padded to nine digits, and materials use the same serializer as the
        /// product request.
        /// </summary>
        public class RequestParam_product_fail : NetAction.RequestParam
        {
            public int recipe_cd;
            public Net.ProductionStoredAction.MaterialInfo materials;
        }

        public class ResponseParam_product_fail : ActionResult.Response
        {
            public Net.ProductionStoredAction.ProductionJob production_job;
        }

        /// <summary>
        /// item_id is sent padded to nine digits under the key "equip_cd".
        /// </summary>
        public class RequestParam_product_roulette : NetAction.RequestParam
        {
            public int item_id;
        }

        public class ResponseParam_product_roulette : ActionResult.Response
        {
            public Net.ProductionStoredAction.RouletteInfo roulette_info;
        }

        public class RequestParam_recipe_list : NetAction.RequestParam
        {
        }

        public class ResponseParam_recipe_list : ActionResult.Response
        {
            /// <summary>
            /// Stays null unless the reply itself is a JSON array.
            /// </summary>
            public int[] recipe_cd_list;
        }

        public class RequestParam_puzzle_retry : NetAction.RequestParam
        {
        }

        /// <summary>
        /// Carries no fields; only the is_ok and error_code values set in ResponseCallback matter.
        /// </summary>
        public class ResponseParam_puzzle_retry : ActionResult.Response
        {
        }

        /// <summary>
        /// Member names are sent verbatim as the "key" argument, so renaming a member changes what
        /// the server receives.
        /// </summary>
        public enum ActionName
        {
            composit,
            composit_fail,
            composit_roulette,
            product,
            product_fail,
            product_roulette,
            recipe_list,
            puzzle_retry
        }

        /// <summary>
        /// Holds the two equipment ids and the chosen outcome and roulette value that make up the
        /// composit request.
        /// </summary>
        public struct CompositInfo
        {
            public string base_equip_id;
            public string add_equip_id;
            public Net.ProductionStoredAction.PuzzleResult result;
            public Net.ProductionStoredAction.Roulette roulette_selection;
        }

        /// <summary>
        /// Filled by ParseEquip; equip_cd and sv_id must both be non-empty for a composit reply to
        /// count as successful.
        /// </summary>
        public struct Equip
        {
            public string equip_cd;
            public int plus;
            public string sv_id;
            public int bp;
            public ApiCommonData.ItemEquipEffect[] effects;
        }

        public struct EquipEffect
        {
            public int effect_type;
            public int effect_num;
        }

        /// <summary>
        /// One entry per slot of ProductionJob.lvup, read from that slot's "level" and "exp" keys.
        /// </summary>
        public struct Lvup
        {
            public int level;
            public int exp;
        }

        /// <summary>
        /// Either array may be null, in which case its section is left out of the request.
        /// </summary>
        public struct MaterialInfo
        {
            public ApiCommonData.ItemConsume[] consumption;
            public ApiCommonData.ItemEquip[] equipment;
        }

        public struct ProductInfo
        {
            public int recipe_cd;
            public Net.ProductionStoredAction.MaterialInfo materials;
            public Net.ProductionStoredAction.PuzzleResult result;
            public Net.ProductionStoredAction.Roulette roulette_selection;
        }

        /// <summary>
        /// lvup has four slots when parsed from an available object, indexed from key "1" at slot
        /// 0.
        /// </summary>
        public struct ProductionJob
        {
            public Net.ProductionStoredAction.Lvup[] lvup;
        }

        /// <summary>
        /// Each member is sent as its label rather than its number, so the labels must match what
        /// the stored script expects.
        /// </summary>
        public enum PuzzleResult
        {
            [LabeledEnum("success")]
            Success,
            [LabeledEnum("big_success")]
            BigSuccess,
            [LabeledEnum("super_success")]
            SuperSuccess
        }

        /// <summary>
        /// Filled from the reply by ParseRemainMaterials, using the same two sections that
        /// MaterialInfo sends.
        /// </summary>
        public struct RemainMaterials
        {
            public ApiCommonData.ItemConsume[] consumption;
            public ApiCommonData.ItemEquip[] equipment;
        }

        /// <summary>
        /// Equipment results fill equip_cd through sv_id plus effects; a single-object result fills
        /// only item_id, num and type.
        /// </summary>
        public struct ResultProductItem
        {
            public string equip_cd;
            public int plus;
            public string brand;
            public string player;
            public string sv_id;
            public string type;
            public int item_id;
            public int num;
            public ApiCommonData.ItemEquipEffect[] effects;
        }

        /// <summary>
        /// Sent as its numeric value, 0 for None through 3 for Up_3, so reordering members changes
        /// what the server receives.
        /// </summary>
        public enum Roulette
        {
            None,
            Up_1,
            Up_2,
            Up_3
        }

        /// <summary>
        /// Filled by ParseRouletteInfo; a reply counts as valid only when all three arrays are
        /// non-null.
        /// </summary>
        public struct RouletteInfo
        {
            public int[] effect_type;
            public int[] effect_num;
            public int[] percentage;
        }
    }
}
