/*
 * Static helpers that translate between the server's network data (Net.ApiCommonData and
 * request/response params) and the client's local state. They cover avatar and equipment loading,
 * inventory sync, runes, turtle-race bets, dungeon rank/route/floor progress, quest requests,
 * princess status and error text. Most methods either read a network struct into a passed local
 * object, or read PlayDataManager/GameDataManager and fill a ref request. Dungeon conversion runs
 * in order: rank, then route, then floor. The route and floor steps reseed UnityEngine.Random from
 * server seeds and restore the caller's seed afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class GnUtil
{

    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // プレイヤー情報と装備情報の網羅設定系の処理
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////

    private static string ErrorCodeSystemTxt_ID = "error_code_system_txt" ;


    // プレイヤーの アバター情報をキャラクリ形式に変換
    // [引数] _avt        : アバター情報
    // [参照] _cm         : キャラクリ形式
    // [返値] なし
    public static void AvatarInfoToCharaMake(Net.ApiCommonData.AvatartInfo _avt, ref CharaMakeData _cm)
    {
        // Plain field-by-field copy with narrowing casts: body type and colours go to byte, parts
        // and voice to ushort, offsets to short. In C#'s default unchecked context an out-of-range
        // server value wraps instead of throwing.
        _cm.m_body_type = (byte)_avt.body_type;
        _cm.m_parts_hair = (ushort)_avt.hair_type;
        _cm.m_parts_outline = (ushort)_avt.face_type;
        _cm.m_parts_brow = (ushort)_avt.eyebrow_type;
        _cm.m_parts_eye = (ushort)_avt.eye_type;
        _cm.m_parts_mouth = (ushort)_avt.mouth_type;
        _cm.m_parts_special = (ushort)_avt.special_type;
        _cm.m_color_lip = (byte)_avt.lip_type;
        _cm.m_color_skin = (byte)_avt.skin_type;
        _cm.m_color_hair = (byte)_avt.hair_color_type ;
        _cm.m_color_eye = (byte)_avt.eye_color_type;
        _cm.m_offset_brow_x = (short)_avt.brow_offset_x;
        _cm.m_offset_brow_y = (short)_avt.brow_offset_y;
        _cm.m_offset_eye_x = (short)_avt.eye_offset_x;
        _cm.m_offset_eye_y = (short)_avt.eye_offset_y;
        _cm.m_voice_no = (ushort)_avt.voice;
    }

    //装備情報をキャラステータスに設定
    // [引数] _eq         : 装備情報
    // [参照] _chr        : キャラ画面
    // [返値] なし
    public static void EquipmentInfoToCharaStatus(Net.ApiCommonData.EquipmentInfo _eq, GDDCharaStatus _chr)
    {
        // Clears all 11 character slots first by casting 0 to 10 to EQUIUP_PARTS, so a part absent
        // from _eq ends up empty rather than keeping what was equipped before.
        for (int i = 0; i < 11; ++i)
        {
            _chr.RemoveEquip((GDDCharaStatus.EQUIUP_PARTS)i, true);
        }
        // The two-handed entry is tried for the main weapon first, but
        // EquipmentInfoToCharaStatusParts returns false on every path. So this block always runs
        // and the right- and left-hand entries are applied too; a right-hand entry overwrites a
        // two-handed one in MAIN_WEAPON.
        if (!EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.both_hands, GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON))
        {
            EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.right_hand, GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON);
            EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.left_hand, GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON);
        }
        // Fallback when the main weapon slot is still null or holds item_id 0 after loading. It
        // equips init_equip[0] from the current job's CharaParam. If the job has no param entry,
        // the slot stays empty.
        if( _chr.EquipSlot[(int)GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON] == null
            || _chr.EquipSlot[(int)GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON].item_id == 0 ){
            var param = GameDataManager.CharaParam.SearchCharaParam( _chr.CurJobID );
            if( param != null ){
                _chr.SetEquip( GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON, param.init_equip[0], 0, null, true );
            }
        }
        // The remaining parts map one-to-one from the server part enum to a distinct character
        // slot, so their order among themselves does not affect the result.
        EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.helm, GDDCharaStatus.EQUIUP_PARTS.HEAD);
        EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.armor, GDDCharaStatus.EQUIUP_PARTS.BODY);
        EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.glove, GDDCharaStatus.EQUIUP_PARTS.ARM);
        EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.torso, GDDCharaStatus.EQUIUP_PARTS.WAIST);
        EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.foot, GDDCharaStatus.EQUIUP_PARTS.LEG);
        EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.accessory1, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1);
        EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.accessory2, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2);
        EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.accessory3, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3);
        EquipmentInfoToCharaStatusParts(_eq, _chr, Net.ApiCommonData.EquipmentPart.crystal, GDDCharaStatus.EQUIUP_PARTS.CRYSTAL);
    }

    // 装備情報をキャラステータスに設定
    // [引数] _eq         : 装備情報
    // [引数] _eq_part    : 装備箇所
    // [参照] _chr        : キャラステータス
    // [参照] _chr_part   : キャラ部位
    // [返値] 常に false
    private static bool EquipmentInfoToCharaStatusParts(Net.ApiCommonData.EquipmentInfo _eq, GDDCharaStatus _chr, Net.ApiCommonData.EquipmentPart _eq_part, GDDCharaStatus.EQUIUP_PARTS _chr_part)
    {
        // equip_list is indexed by the EquipmentPart value, so the list must be laid out in that
        // enum's order. An entry with equip_cd 0 is treated as empty, and the slot keeps the state
        // left by the clearing loop.
        Net.ApiCommonData.EquipItem eqi = _eq.equip_list[(int)_eq_part];
        if (eqi.equip_cd != 0)
        {
            // Four skill pins are created up front, each a fresh EquipSkill with type 0, so pins
            // not filled below are still passed to SetEquip as type-0 entries.
            GDSItemConfig.EquipSkill[] skill_pins = new GDSItemConfig.EquipSkill[4];
            for (int pin_idx = 0; pin_idx < skill_pins.Length; pin_idx++)
            {
                skill_pins[pin_idx] = new GDSItemConfig.EquipSkill();
                skill_pins[pin_idx].type = 0;
            }
            int next_pin = 0;
            // The config's initial skills go into the first pins only when the item's player
            // string is null or empty. Example: 2 init skills and 3 server effects give [init0,
            // init1, eff0, eff1]. The third effect is dropped because only 4 − 2 = 2 pins remain.
            if (string.IsNullOrEmpty(eqi.player))
            {
                // The config lookup uses both the item code and _chr.CurJobID, so the character's
                // current job must already be set before equipment is loaded.
                GDSItemConfig.EquipInfo eq_cfg = GameDataManager.ItemConfig.SearchEquip((uint)eqi.equip_cd, _chr.CurJobID);
                if (eq_cfg != null)
                {
                    if (eq_cfg.init_eskill != null)
                    {
                        foreach (var init_skill in eq_cfg.init_eskill)
                        {
                            skill_pins[next_pin++] = new GDSItemConfig.EquipSkill(init_skill);
                        }
                    }
                }
            }
            if (eqi.effects != null && eqi.effects.Length > 0)
            {
                // Caps the copied effects at the pins left after the initial skills, keeping
                // next_pin within the 4-element array for the effects part.
                int max = System.Math.Min(eqi.effects.Length, skill_pins.Length - next_pin);
                for (int idx = 0; idx < max; idx++)
                {
                    GDSItemConfig.EquipSkill skill_pin = new GDSItemConfig.EquipSkill();
                    skill_pin.is_base = eqi.effects[idx].is_base;
                    skill_pin.type = eqi.effects[idx].effect_type;
                    skill_pin.param_val = eqi.effects[idx].effect_num;
                    skill_pins[next_pin++] = skill_pin;
                }
            }
            // plus is narrowed to byte here. skill_pins is passed even when every pin is still the
            // type-0 default.
            _chr.SetEquip(_chr_part, (uint)eqi.equip_cd, (byte)eqi.plus, skill_pins, true);
        }
        // Returns false whether or not an item was set, which is why the caller's both_hands test
        // always falls through.
        return false;
    }
    //装備情報を装備ハンドル形式に変換
    // [引数] _eq         : 装備情報
    // [参照] _eqhdl      : 装備ハンドル情報
    // [返値] なし
    public static void EquipmentInfoToEquipHandle(Net.ApiCommonData.EquipmentInfo _eq, GDDPlayerData.EquipHandle _eqhdl)
    {
        // Resets all 11 handle slots to INVENTORY_HANDLE(0) so that any part without a matching
        // inventory item is left in that reset state.
        for (int i = 0; i < 11; ++i)
        {
            _eqhdl.equip_slot[i] = new INVENTORY_HANDLE(0);
        }
        // Unlike the character-status version, this helper returns true when the two-handed item
        // resolves to a local inventory handle. Right and left hands are then skipped; otherwise
        // both are tried.
        if (!EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.both_hands, GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON))
        {
            EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.right_hand, GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON);
            EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.left_hand, GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON);
        }
        EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.helm, GDDCharaStatus.EQUIUP_PARTS.HEAD);
        EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.armor, GDDCharaStatus.EQUIUP_PARTS.BODY);
        EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.glove, GDDCharaStatus.EQUIUP_PARTS.ARM);
        EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.torso, GDDCharaStatus.EQUIUP_PARTS.WAIST);
        EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.foot, GDDCharaStatus.EQUIUP_PARTS.LEG);
        EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.accessory1, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1);
        EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.accessory2, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2);
        EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.accessory3, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3);
        EquipmentInfoToEquipHandleParts(_eq, _eqhdl, Net.ApiCommonData.EquipmentPart.crystal, GDDCharaStatus.EQUIUP_PARTS.CRYSTAL);
    }

    // 装備情報を装備ハンドル形式に変換
    // [引数] _eq         : 装備情報
    // [引数] _eq_part    : 装備箇所
    // [参照] _eqhdl      : 装備ハンドル
    // [参照] _chr_part   : キャラ部位
    // [返値] 設定時に true
    private static bool EquipmentInfoToEquipHandleParts(Net.ApiCommonData.EquipmentInfo _eq, GDDPlayerData.EquipHandle _eqhdl, Net.ApiCommonData.EquipmentPart _eq_part, GDDCharaStatus.EQUIUP_PARTS _chr_part)
    {
        Net.ApiCommonData.EquipItem eqi = _eq.equip_list[(int)_eq_part];
        // Matching is by server id, not item code, so the item must already exist in the local
        // EQUIP inventory category. A handle whose key is 0 means no match, and the slot keeps its
        // reset value.
        if (eqi.id != null && eqi.id != string.Empty)
        {
            INVENTORY_HANDLE handle = PlayDataManager.InventoryStatus.SearchHandleByServerID(eqi.id, GDDInventoryStatus.INV_CATEGORY.EQUIP);
            if (handle.key != 0)
            {
                _eqhdl.equip_slot[(int)_chr_part] = handle;
                return true;
            }
        }
        return false;
    }
    // 装備情報をプレイヤーデータ形式に変換
    // [引数] _eq         : 装備情報
    // [参照] _player     : プレイヤーデータ
    // [返値] なし
    public static void EquipmentInfoToPlayerData(Net.ApiCommonData.EquipmentInfo _eq, GDDPlayerData _player)
    {
        // Same flow as EquipmentInfoToEquipHandle, but each slot is cleared via RemoveEquip and
        // filled via GDDPlayerData.SetEquip with the inventory handle.
        for (int i = 0; i < 11; ++i)
        {
            _player.RemoveEquip((GDDCharaStatus.EQUIUP_PARTS)i, true);
        }
        if (!EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.both_hands, GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON))
        {
            EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.right_hand, GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON);
            EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.left_hand, GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON);
        }
        EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.helm, GDDCharaStatus.EQUIUP_PARTS.HEAD);
        EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.armor, GDDCharaStatus.EQUIUP_PARTS.BODY);
        EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.glove, GDDCharaStatus.EQUIUP_PARTS.ARM);
        EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.torso, GDDCharaStatus.EQUIUP_PARTS.WAIST);
        EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.foot, GDDCharaStatus.EQUIUP_PARTS.LEG);
        EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.accessory1, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1);
        EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.accessory2, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2);
        EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.accessory3, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3);
        EquipmentInfoToPlayerDataParts(_eq, _player, Net.ApiCommonData.EquipmentPart.crystal, GDDCharaStatus.EQUIUP_PARTS.CRYSTAL);
    }

    // 装備情報をプレイヤーデータ形式に変換
    // [引数] _eq         : 装備情報
    // [引数] _eq_part    : 装備箇所
    // [参照] _player     : プレイヤーデータ
    // [参照] _chr_part   : キャラ部位
    // [返値] 設定時に true
    private static bool EquipmentInfoToPlayerDataParts(Net.ApiCommonData.EquipmentInfo _eq, GDDPlayerData _player, Net.ApiCommonData.EquipmentPart _eq_part, GDDCharaStatus.EQUIUP_PARTS _chr_part)
    {
        Net.ApiCommonData.EquipItem eqi = _eq.equip_list[(int)_eq_part];
        // Null or empty server id means the part is unequipped on the server; the slot stays
        // removed from the loop above.
        if (eqi.id != null && eqi.id != string.Empty)
        {
            INVENTORY_HANDLE handle = PlayDataManager.InventoryStatus.SearchHandleByServerID(eqi.id, GDDInventoryStatus.INV_CATEGORY.EQUIP);
            if (handle.key != 0)
            {
                _player.SetEquip(_chr_part, handle,true);
                return true;
            }
        }
        return false;

    }
    //装備IDを取得
    // [引数] _handle    : インベントリハンドル
    // [返値] 装備ID
    public static string GetEquipServerId(INVENTORY_HANDLE _handle)
    {
        // Returns string.Empty, not null, when the handle does not resolve to equip data (for
        // example a consumable handle), so callers can test with IsNullOrEmpty.
        GDDInventoryStatus.EquipData equip_item = PlayDataManager.InventoryStatus.GetEquipData(_handle);
        if (equip_item != null)
        {
            return equip_item.srv_id;
        }
        return string.Empty;
    }
    //ItemModifyInfoに設定
    //[引数] _handle          :インベントリハンドル
    //[引数] _num             :指定数
    //[参照] _item_modify_info:ItemModifyInfo
    //return :なし
    public static void SetupItemModifyInfo(ref Net.ApiCommonData.ItemModifyInfo _item_modify_info,INVENTORY_HANDLE _handle , int _num=-1)
    {
        // Both lists are nulled first, so a null list in the result means that kind is not
        // modified. If the handle has no normal data, the method returns with both still null.
        _item_modify_info.consumption_list = null;
        _item_modify_info.equip_own_id_list = null;

        GDDInventoryStatus.NormalData normal_item  = PlayDataManager.InventoryStatus.GetNormalData(_handle);
        if (normal_item == null)
        {
            return;
        }

        // A handle that has normal data is also checked for equip data. Equip items are sent by
        // server id; everything else is sent as a single consume entry with item code and count.
        GDDInventoryStatus.EquipData  equip_item   = PlayDataManager.InventoryStatus.GetEquipData(_handle);
        if (equip_item == null)
        {
            _item_modify_info.consumption_list = new Net.ApiCommonData.ItemConsume[1];
            _item_modify_info.consumption_list[0].item_cd = (int)normal_item.item_id;
            // The default _num of -1 means the whole stack. Any other count above the stack is
            // clamped, e.g. stack 5 with _num 8 sends 5, while _num 3 sends 3.
            int num = (int)(_num == -1? normal_item.stack_num: (uint)_num );
            if( num > normal_item.stack_num ){
                num = (int)normal_item.stack_num;
            }
            _item_modify_info.consumption_list[0].num = num;
        }
        else
        {
            // 装備アイテム系
            _item_modify_info.equip_own_id_list = new string[1];
            // Only the server id is sent for equipment; _num is not used in this branch because
            // each equip item is a single unit.
            _item_modify_info.equip_own_id_list[0] = equip_item.srv_id;
        }
    }

    // プレイヤーデータを装備更新送信情報形式に変換
    // [引数] _player     : プレイヤーデータ
    // [参照] _info       : 装備更新送信情報
    // [参照] [オプション] _job        : (指定しなければ、プレイヤーの現在ジョブが使われる)
    // [返値] 変換成功時に true
    public static bool PlayerDataToEquipmentInfo(GDDPlayerData _player, ref Net.EquipmentStoredAction.RequestParam_update_equipment _info, GameDataCommon.JOB _job = GameDataCommon.JOB.NONE)
    {
        // JOB.NONE selects the player's current job index, otherwise the job is converted with
        // GetJobIndex. The index is turned back into a JOB below by adding 1, so JOB values run
        // one above their index.
        int job_idx = (_job == GameDataCommon.JOB.NONE) ? _player.PlayerStatus.CurJobIndex : GDDCharaStatus.GetJobIndex(_job);
        GDDPlayerData.EquipHandle eqhdl = _player.EquipHandleList[job_idx];

        // HelmVisible is cast straight to the network HeadVisibleType, so the two enums must share
        // numbering.
        _info.head_visible_type = (Net.ApiCommonData.AvatartInfo.HeadVisibleType)_player.PlayerStatus.HelmVisible;
        // The result is written into _info.equip_info, so the helm flag above is set even when the
        // conversion returns false.
        return EquipHandleToEquipmentInfo(eqhdl, ref _info.equip_info, (GameDataCommon.JOB)(job_idx + 1));
    }

    // 装備ハンドルを装備情報形式に変換
    // [引数] _handle     : 装備ハンドル
    // [参照] _info       : 装備情報
    // [参照] [オプション] _job        : (指定しなければ、プレイヤーの現在ジョブが使われる)
    // [返値] 変換成功時に true
    public static bool EquipHandleToEquipmentInfo(GDDPlayerData.EquipHandle _handle, ref Net.ApiCommonData.EquipmentInfo _info, GameDataCommon.JOB _job = GameDataCommon.JOB.NONE)
    {
        // Returns false only when there is no handle or no slot array. equip_list is created
        // through EquipItem.Setup() when null; otherwise existing entries for parts with no local
        // item are left as they were.
        if (_handle == null || _handle.equip_slot == null)
        {
            return false;
        }

        if (_info.equip_list == null)
        {
            _info.equip_list = Net.ApiCommonData.EquipItem.Setup();
        }

        // The slot index doubles as the EQUIUP_PARTS value. Slots whose handle does not resolve to
        // equip data are skipped and write nothing.
        for (int chr_part_id = 0; chr_part_id < _handle.equip_slot.Length; chr_part_id++)
        {
            GDDInventoryStatus.EquipData equip_item = PlayDataManager.InventoryStatus.GetEquipData(_handle.equip_slot[chr_part_id]);
            if (equip_item == null)
            {
                continue;
            }

            // Only code, level and server id are sent; effects and player are not filled for the
            // outgoing item.
            Net.ApiCommonData.EquipItem net_equip_item = new Net.ApiCommonData.EquipItem
            {
                equip_cd = (int)equip_item.item_id,
                plus = equip_item.item_lv,
                id = equip_item.srv_id
            };

            // The network part depends on the slot and, for weapon slots, on the item id's type.
            // So an item in MAIN_WEAPON can land in right_hand, left_hand, both_hands or crystal.
            Net.ApiCommonData.EquipmentPart net_part = DecideNetEquipmentPart(equip_item.item_id, (GDDCharaStatus.EQUIUP_PARTS)chr_part_id, _job);
            Debug.Log("DecideNetEquipmentPart("+equip_item.item_id+", "+((GDDCharaStatus.EQUIUP_PARTS)chr_part_id).ToString()+" = "+net_part.ToString() );
            // Only parts strictly above None and below 12 are written into equip_list; None from
            // an unmapped slot or category is dropped.
            if ((int)net_part < 12 && net_part > Net.ApiCommonData.EquipmentPart.None)
            {
                _info.equip_list[(int)net_part] = net_equip_item;
            }
        }

        return true;
    }

    /// <summary>
    /// Armour, accessory and crystal slots map to fixed network parts. Both weapon slots ignore
    /// which slot they are in and let the item id decide. Any other slot returns None, which
    /// EquipHandleToEquipmentInfo skips.
    /// </summary>
    public static Net.ApiCommonData.EquipmentPart DecideNetEquipmentPart(uint _item_id, GDDCharaStatus.EQUIUP_PARTS _part,GameDataCommon.JOB _job = GameDataCommon.JOB.NONE)
    {
        switch (_part)
        {
            case GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON:
            case GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON:{
                // _job is forwarded, but EquipItemIdToNetEquipmentPart does not read it.
                return EquipItemIdToNetEquipmentPart(_item_id, _job);
            }
            case GDDCharaStatus.EQUIUP_PARTS.CRYSTAL:
                return Net.ApiCommonData.EquipmentPart.crystal;
            case GDDCharaStatus.EQUIUP_PARTS.HEAD:
                return Net.ApiCommonData.EquipmentPart.helm;
            case GDDCharaStatus.EQUIUP_PARTS.BODY:
                return Net.ApiCommonData.EquipmentPart.armor;
            case GDDCharaStatus.EQUIUP_PARTS.WAIST:
                return Net.ApiCommonData.EquipmentPart.torso;
            case GDDCharaStatus.EQUIUP_PARTS.ARM:
                return Net.ApiCommonData.EquipmentPart.glove;
            case GDDCharaStatus.EQUIUP_PARTS.LEG:
                return Net.ApiCommonData.EquipmentPart.foot;
            case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1:
                return Net.ApiCommonData.EquipmentPart.accessory1;
            case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2:
                return Net.ApiCommonData.EquipmentPart.accessory2;
            case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3:
                return Net.ApiCommonData.EquipmentPart.accessory3;
        }
        return Net.ApiCommonData.EquipmentPart.None;
    }

    public static Net.ApiCommonData.EquipmentPart EquipItemIdToNetEquipmentPart(uint _item_id, GameDataCommon.JOB _job = GameDataCommon.JOB.NONE)
    {
        // Category and type are both derived from the item id alone. Within WEAPON each type picks
        // a hand, and CHARGE goes to crystal; unlisted types, TRANSFORM included, give both_hands.
        // Within ARMOR each type picks a body part and unlisted types give accessory1.
        GDSItemConfig.CATEGORY cat = GDSItemConfig.GetCategory(_item_id);
        GDSItemConfig.TYPE type    = GDSItemConfig.GetType(_item_id);
        if (cat == GDSItemConfig.CATEGORY.WEAPON)
        {
            switch (type)
            {
                case GDSItemConfig.TYPE.CHARGE:
                    return Net.ApiCommonData.EquipmentPart.crystal;
                case GDSItemConfig.TYPE.PRESENT:
                case GDSItemConfig.TYPE.CONSUME_QUEST:
                    return Net.ApiCommonData.EquipmentPart.right_hand;
                case GDSItemConfig.TYPE.MASHROOM:
                    return Net.ApiCommonData.EquipmentPart.left_hand;
                case GDSItemConfig.TYPE.TRANSFORM:
                {
                    return Net.ApiCommonData.EquipmentPart.both_hands;
                }
                default:
                    return Net.ApiCommonData.EquipmentPart.both_hands;
            }
        }
        else if (cat == GDSItemConfig.CATEGORY.ARMOR)
        {
            switch (type)
            {
                case GDSItemConfig.TYPE.CHARGE:
                    return Net.ApiCommonData.EquipmentPart.helm;
                case GDSItemConfig.TYPE.MASHROOM:
                    return Net.ApiCommonData.EquipmentPart.armor;
                case GDSItemConfig.TYPE.PRESENT:
                    return Net.ApiCommonData.EquipmentPart.torso;
                case GDSItemConfig.TYPE.MAGIC_SHINE:
                    return Net.ApiCommonData.EquipmentPart.glove;
                case GDSItemConfig.TYPE.CONSUME_QUEST:
                    return Net.ApiCommonData.EquipmentPart.foot;
                default:
                    return Net.ApiCommonData.EquipmentPart.accessory1;
            }
        }
        // Any category other than WEAPON or ARMOR yields None.
        return Net.ApiCommonData.EquipmentPart.None;
    }
    //ルーンハンドル情報を装備情報に変換
    // [引数] _prev_rune_slot   : 現ルーン情報
    // [引数] _to_rune_slot     : 装備ルーン情報
    // [引数] _rune_type        : ルーン種類
    // [参照] _rune_equip_info  : 装備情報
    // [参照] _rune_remove_info : 装備解除情報
    // [返値] 変換成功時に true
    public static bool EquipRuneHandleToNetRuneEquipInfo(INVENTORY_HANDLE[] _prev_rune_slot, INVENTORY_HANDLE[] _to_rune_slot, Net.ApiCommonData.RuneType _rune_type, ref Net.ApiCommonData.RuneEquipInfo[] _rune_equip_info, ref Net.ApiCommonData.RuneEquipInfo[] _rune_remove_info)
    {
        // Null arrays return false and leave both ref outputs untouched; otherwise both outputs
        // are always replaced.
        if (_prev_rune_slot == null || _to_rune_slot == null)
        {
            return false;
        }
        // Both rune types use 8 slots here, so both handle arrays must hold at least 8 entries.
        int rune_num = 0;
        if( _rune_type == Net.ApiCommonData.RuneType.Skill ){
            rune_num = 8;
        }else{
            rune_num = 8;
        }
        List<Net.ApiCommonData.RuneEquipInfo> add_rune_list = new List<Net.ApiCommonData.RuneEquipInfo>();
        List<Net.ApiCommonData.RuneEquipInfo> del_rune_list = new List<Net.ApiCommonData.RuneEquipInfo>();
        for (int rune_id = 0; rune_id < rune_num; ++rune_id)
        {
            // Only slots whose handle key differs produce an entry. A target key of 0 becomes a
            // removal carrying the old rune's item id; any other change becomes an equip carrying
            // the new rune's item id. Replacing one rune with another in the same slot is sent as
            // an equip only.
            if (_prev_rune_slot[rune_id].key != _to_rune_slot[rune_id].key)
            {
                Net.ApiCommonData.RuneEquipInfo re_info = new Net.ApiCommonData.RuneEquipInfo();
                re_info.type = _rune_type;
                re_info.slot_idx = rune_id;
                if (_to_rune_slot[rune_id].key == 0)
                {
                    //返還
                    re_info.rune_id = (int)PlayDataManager.InventoryStatus.GetItemID(_prev_rune_slot[rune_id]);
                    del_rune_list.Add(re_info);
                }
                else
                {
                    //装備
                    re_info.rune_id = (int)PlayDataManager.InventoryStatus.GetItemID(_to_rune_slot[rune_id]);
                    add_rune_list.Add(re_info);
                }
            }
        }

        // An unchanged loadout yields two empty arrays, not null.
        _rune_equip_info = add_rune_list.ToArray();
        _rune_remove_info = del_rune_list.ToArray();
        return true;
    }

    //ルーンハンドル情報を装備情報に変換
    // [引数] _player           : プレイヤーデータ
    // [参照] _rune_equip_info  : 装備情報
    // [返値] 変換成功時に true
    public static bool EquipAbilityRuneHandleToNetRuneEquipInfo(GDDPlayerData _player, ref Net.ApiCommonData.RuneEquipInfo[] _rune_equip_info)
    {

        // Unlike the diff-based method above, this sends all 8 ability slots from the current
        // equip handle, empty slots included, with no comparison to a previous state.
        GDDPlayerData.EquipHandle tEquipHandle = _player.CurEquipHandle;
        if (tEquipHandle == null)
        {
            return false;
        }

        Net.ApiCommonData.RuneEquipInfo[] tRuneEquipInfo = new Net.ApiCommonData.RuneEquipInfo[8];
        for (int rune_id = 0; rune_id < 8; ++rune_id)
        {
            tRuneEquipInfo[rune_id].type = Net.ApiCommonData.RuneType.Ability;
            tRuneEquipInfo[rune_id].slot_idx = rune_id;
            // rune_id is whatever GetItemID returns for the slot's handle, cast to int, whether or
            // not the slot holds a rune.
            tRuneEquipInfo[rune_id].rune_id = (int)PlayDataManager.InventoryStatus.GetItemID(tEquipHandle.ability_slot[rune_id]);
        }
        _rune_equip_info = tRuneEquipInfo;
        return true;
    }
    // ネット用の装備情報を、サーバのアイテム情報から検索
    // [引数] _srv_id : サーバ上の装置アイテムのID
    // [返値] ネット用の装備情報.見つからない場合は空の装備情報
    public static Net.ApiCommonData.EquipItem SearchEquipItem(string _srv_id, ref Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name.CommonItemInfo _item_info)
    {
        // Starts from a default EquipItem, so when no pouch equip has a matching id the caller
        // gets zeros and nulls. Only equip_cd, plus, effects and player are copied; the result's
        // id field is not filled in.
        Net.ApiCommonData.EquipItem net_equip = new Net.ApiCommonData.EquipItem();
        //NET装備情報の書き換えが到着する前のネット装備情報で情報を更新されてしまう為
        //暫定対応として、バックで持つネット情報から、該当するNET装備情報を検索しそのNET装備情報を更新する
        //装備サルーンの操作が全て完了した後に、NET装備情報の更新を行う
        if ((_item_info.pouch.equip != null) && (_item_info.pouch.equip.Length > 0))
        {
            foreach (var iq in _item_info.pouch.equip)
            {
                // First match wins; ids are compared by string equality, and the loop stops at
                // that match.
                if (iq.id == _srv_id)
                {
                    net_equip.equip_cd = iq.equip_id;
                    net_equip.plus = iq.plus;
                    net_equip.effects = iq.effects;
                    net_equip.player = iq.player;
                    break;
                }
            }
        }
        return net_equip;
    }

    // 共通アイテム情報を、サーバ側のデータに合わせて修正
    // [引数] _server_data : サーバの情報
    // [引数] _local_inv   : 書き換えする対象のインベントリ
    // [返値] インベントリ指定時に true
    public static bool SyncCommonItemServerToLocal(ref Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name.CommonItemInfo _server_data, GDDInventoryStatus _local_inv, GDDInventoryStatus.DEL_CATEGORY_BIT _ctgy_bit = GDDInventoryStatus.DEL_CATEGORY_BIT.ALL)
    {
        // _ctgy_bit selects which categories are reconciled, and each block below runs
        // independently when its bit is set. Returns false only for a null inventory.
        if (_local_inv == null)
        {
            return false;
        }
        GDDInventoryStatus inv = _local_inv;

        //消耗系アイテム
        if ((_ctgy_bit & GDDInventoryStatus.DEL_CATEGORY_BIT.NORMAL) > 0 && _server_data.pouch.consume != null)
        {
            foreach (Net.ApiCommonData.ItemConsume tServerItem in _server_data.pouch.consume)
            {
                // Local counts are read from PlayDataManager.InventoryStatus while changes go to
                // _local_inv; the diff is meaningful only when the caller passes that same
                // inventory.
                uint tLocalBagNum = PlayDataManager.InventoryStatus.GetItemNum((uint)tServerItem.item_cd);
                uint tLocalOverNum = PlayDataManager.InventoryStatus.GetOverItemNum((uint)tServerItem.item_cd);
                uint tLocalNum = tLocalBagNum + tLocalOverNum;
                // Server count minus local total (bag plus over-limit storage). Example: server
                // 10, bag 6, over 2 gives tDiff 2, so 2 are added; server 3 with the same counts
                // gives tDiff −5.
                int tDiff = (int)(tServerItem.num - tLocalNum);
                uint tAbsDiff = (uint)Mathf.Abs(tDiff);

                if (tDiff > 0)
                {
                    Debug.Log("インベントリ差分：サーバのが多いアイテム item_cd = " + tServerItem.item_cd + " diff = " + tDiff + " item_num = " + tServerItem.num + " bag_item_num = " + tLocalBagNum + " over_item_num = " + tLocalOverNum);
                    inv.AddItem((uint)tServerItem.item_cd, tAbsDiff, ADD_ITEM_ATTR_BIT.NONE);
                }
                else if (tDiff < 0)
                {
                    Debug.Log("インベントリ差分：サーバのが少ないアイテム item_cd = " + tServerItem.item_cd + " diff = " + tDiff + " item_num = " + tServerItem.num + " bag_item_num = " + tLocalBagNum + " over_item_num = " + tLocalOverNum);
                    // A surplus is removed from over-limit storage first, capped at the
                    // difference, and the rest from the bag. For tDiff −5 with 2 in over-limit
                    // storage: DeleteOverItem 2, then DeleteItem 3.
                    uint tLocalOverNumOrig = inv.GetOverItemNum((uint)tServerItem.item_cd);
                    if (tLocalOverNumOrig > tAbsDiff)
                    {
                        tLocalOverNumOrig = tAbsDiff;
                    }
                    if (tLocalOverNumOrig > 0)
                    {
                        Debug.Log("もちすぎに存在するので、そこから削除 diff_over_item_num = " + tLocalOverNumOrig);
                        inv.DeleteOverItem((uint)tServerItem.item_cd, tLocalOverNumOrig);
                        tAbsDiff -= tLocalOverNumOrig;
                    }
                    if (tAbsDiff > 0)
                    {
                        inv.DeleteItem((uint)tServerItem.item_cd, tAbsDiff);
                    }
                }
            }
            //サーバにないアイテムを削除
            GDDInventoryStatus.NormalData[][] target_list = new GDDInventoryStatus.NormalData[][] { inv.OverRecoverList, inv.OverMaterialList, inv.NormalList };
            // Second pass over the over-recover, over-material and normal lists. It deletes any
            // local stack whose item id is absent from the server consume list, which the first
            // pass cannot do because it only visits ids the server sent.
            for (int ll = 0; ll < target_list.Length; ++ll)
            {
                foreach (GDDInventoryStatus.NormalData target in target_list[ll])
                {
                    if (target == null)
                    {
                        continue;
                    }
                    bool is_exist_in_server = false;
                    foreach (Net.ApiCommonData.ItemConsume tServerItem in _server_data.pouch.consume)
                    {
                        if (target.item_id == tServerItem.item_cd)
                        {
                            is_exist_in_server = true;
                            break;
                        }
                    }
                    if (!is_exist_in_server)
                    {
                        Debug.Log("インベントリ差分：サーバにないアイテム削除 item_id = " + target.item_id + " item_num = " + target.stack_num + " i = " + ll);
                        // The whole stack goes, by handle, since the server holds none of that
                        // item.
                        inv.DeleteItem(ref target.handle, target.stack_num);
                    }
                }
            }
        }

        //装備アイテム
        if ((_ctgy_bit & GDDInventoryStatus.DEL_CATEGORY_BIT.EQUIP) > 0 && _server_data.pouch.equip != null)
        {
            // Each server equip is looked up by server id in the equipped category, then
            // over-weapon storage, then over-armor storage. A found item is overwritten field by
            // field; otherwise a new item is added and linked by server id.
            foreach (Net.ApiCommonData.ItemEquip equip in _server_data.pouch.equip)
            {
                INVENTORY_HANDLE tHandle = inv.SearchHandleByServerID(equip.id, GDDInventoryStatus.INV_CATEGORY.EQUIP);
                if (tHandle.IsNull)
                {
                    tHandle = inv.SearchHandleByServerID(equip.id, GDDInventoryStatus.INV_CATEGORY.OVER_WEAPON);
                }
                if (tHandle.IsNull)
                {
                    tHandle = inv.SearchHandleByServerID(equip.id, GDDInventoryStatus.INV_CATEGORY.OVER_ARMOR);
                }
                GDDInventoryStatus.EquipData tEquip = inv.GetEquipData(tHandle);
                if (tEquip != null)
                {
                    tEquip.item_id = (uint)equip.equip_id;
                    tEquip.item_lv = (byte)equip.plus;
                    tEquip.producer_name = equip.brand;
                    tEquip.producer_code = equip.player;
                    tEquip.SetupSkill(equip.effects);
                    // now_next_bp stores GetNextBp() minus the server bp, narrowed to ushort; e.g.
                    // next 100 and bp 30 store 70. SetupSkill runs first with the server effects.
                    tEquip.now_next_bp = (ushort)(tEquip.GetNextBp() - equip.bp);
                }
                else
                {
                    // AddItem returns the created handles; only the first is used because one item
                    // is added.
                    INVENTORY_HANDLE[] tAddHandle = inv.AddItem((uint)equip.equip_id, 1, ADD_ITEM_ATTR_BIT.NONE);
                    if (tAddHandle != null)
                    {
                        GDDInventoryStatus.EquipData tEquipLocal = inv.GetEquipData(tAddHandle[0]);
                        if (tEquipLocal != null)
                        {
                            Debug.Log("インベントリ装備差分：サーバのみ equip_id = " + equip.equip_id + " item_plus = " + equip.plus);
                            if (equip.effects != null)
                            {
                                for (int ii = 0; ii < equip.effects.Length; ++ii)
                                {
                                    Debug.Log("インベントリ装備差分：サーバのみ item effect n = " + ii + " effect_type = " + equip.effects[ii].effect_type);
                                }
                            }

                            // The server id is set so later syncs and the deletion pass below can
                            // find this item by server id.
                            tEquipLocal.srv_id = equip.id;
                            tEquipLocal.item_id = (uint)equip.equip_id;
                            tEquipLocal.item_lv = (byte)equip.plus;
                            tEquipLocal.producer_name = equip.brand;
                            tEquipLocal.producer_code = equip.player;
                            tEquipLocal.SetupSkill(equip.effects);
                            tEquipLocal.now_next_bp = (ushort)(tEquipLocal.GetNextBp() - equip.bp);
                        }
                    }
                }
            }
            //サーバにない装備アイテムを削除
            GDDInventoryStatus.EquipData[][] target_list = new GDDInventoryStatus.EquipData[][] { inv.OverWeaponList, inv.OverArmorList, inv.EquipList };
            // Equip items across over-weapon, over-armor and equip lists whose server id is not in
            // the pouch list are deleted one unit at a time.
            for (int ll = 0; ll < target_list.Length; ++ll)
            {
                foreach (GDDInventoryStatus.EquipData target in target_list[ll])
                {
                    if (target == null)
                    {
                        continue;
                    }
                    bool is_exist_in_server = false;
                    foreach (Net.ApiCommonData.ItemEquip equip in _server_data.pouch.equip)
                    {
                        if (target.SrvID.Equals(equip.id))
                        {
                            is_exist_in_server = true;
                            break;
                        }
                    }
                    if (!is_exist_in_server)
                    {
                        Debug.Log("インベントリ装備差分：サーバにない装備アイテム削除 item_id = " + target.item_id + " item_num = " + target.stack_num + " i = " + ll);
                        inv.DeleteItem(ref target.handle, 1);
                    }
                }
            }
        }

        if ((_ctgy_bit & GDDInventoryStatus.DEL_CATEGORY_BIT.IMPORTANT) > 0)
        {
            // The count of item 61800011 is captured before the important category is wiped. If
            // the server list lacks that id, the old count is added back afterwards, so only that
            // item survives a sync that omits it.
            uint preStone = inv.GetItemNum(61800011u);
            bool stoneAdded = false;
            // The important category is rebuilt from scratch: delete all, then add each server
            // entry.
            inv.DeleteAll(GDDInventoryStatus.DEL_CATEGORY_BIT.IMPORTANT);
            if (_server_data.important != null)
            {
                foreach (Net.ApiCommonData.ItemImportant tServerItem in _server_data.important)
                {
                    // |= keeps the flag set once any entry matches, even if later entries do not.
                    stoneAdded |= (tServerItem.item_cd == 61800011);
                    inv.AddItem((uint)tServerItem.item_cd, (uint)tServerItem.num, ADD_ITEM_ATTR_BIT.NONE);
                }
            }
            if (!stoneAdded)
            {
                inv.AddItem(61800011u, preStone, ADD_ITEM_ATTR_BIT.NONE);
            }
            // Runs after the rebuild in every case, including when the server sent no important
            // items.
            inv.AddDefaultActionCard();
        }

        if ((_ctgy_bit & GDDInventoryStatus.DEL_CATEGORY_BIT.RECIPE) > 0)
        {
            // Recipes are rebuilt wholesale in the same way: delete the category, then add every
            // server entry.
            inv.DeleteAll(GDDInventoryStatus.DEL_CATEGORY_BIT.RECIPE);
            if (_server_data.recipe != null)
            {
                foreach (Net.ApiCommonData.ItemRecipe tServerItem in _server_data.recipe)
                {
                    inv.AddItem((uint)tServerItem.item_cd, (uint)tServerItem.num, ADD_ITEM_ATTR_BIT.NONE);
                }
            }
        }

        //銀行からください
        if ((_ctgy_bit & GDDInventoryStatus.DEL_CATEGORY_BIT.BANK_NORMAL) > 0)
        {
            // Bank consumables are rebuilt from strage.consume with the BANK attribute, so they
            // are added to bank storage instead of the pouch.
            inv.DeleteAll(GDDInventoryStatus.DEL_CATEGORY_BIT.BANK_NORMAL);

            if (_server_data.strage.consume != null)
            {
                foreach (Net.ApiCommonData.ItemConsume tServerItem in _server_data.strage.consume)
                {
                    inv.AddItem((uint)tServerItem.item_cd, (uint)tServerItem.num, ADD_ITEM_ATTR_BIT.BANK);
                }
            }
        }
        if ((_ctgy_bit & GDDInventoryStatus.DEL_CATEGORY_BIT.BANK_EQUIP) > 0 && _server_data.strage.equip != null)
        {
            foreach (Net.ApiCommonData.ItemEquip equip in _server_data.strage.equip)
            {
                // Bank equips are matched only in the BANK_EQUIP category. In the add branch
                // item_id is taken from what AddItem created and is not reassigned from the
                // server.
                INVENTORY_HANDLE tHandle = inv.SearchHandleByServerID(equip.id, GDDInventoryStatus.INV_CATEGORY.BANK_EQUIP);
                GDDInventoryStatus.EquipData tEquip = inv.GetEquipData(tHandle);
                if (tEquip != null)
                {
                    tEquip.item_id = (uint)equip.equip_id;
                    tEquip.item_lv = (byte)equip.plus;
                    tEquip.producer_name = equip.brand;
                    tEquip.producer_code = equip.player;
                    tEquip.SetupSkill(equip.effects);
                    tEquip.now_next_bp = (ushort)(tEquip.GetNextBp() - equip.bp);
                }
                else
                {
                    INVENTORY_HANDLE[] tAddHandle = inv.AddItem((uint)equip.equip_id, 1, ADD_ITEM_ATTR_BIT.BANK);
                    if (tAddHandle != null)
                    {
                        GDDInventoryStatus.EquipData tEquipLocal = inv.GetEquipData(tAddHandle[0]);
                        if (tEquipLocal != null)
                        {
                            tEquipLocal.srv_id = equip.id;
                            tEquipLocal.item_lv = (byte)equip.plus;
                            tEquipLocal.producer_name = equip.brand;
                            tEquipLocal.producer_code = equip.player;
                            tEquipLocal.SetupSkill(equip.effects);
                            tEquipLocal.now_next_bp = (ushort)(tEquipLocal.GetNextBp() - equip.bp);
                        }
                    }
                }
            }
            //サーバにない装備アイテム削除
            foreach (GDDInventoryStatus.EquipData target in inv.BankEquipList)
            {
                if (target == null)
                {
                    continue;
                }
                bool is_exist_in_server = false;
                foreach (Net.ApiCommonData.ItemEquip equip in _server_data.strage.equip)
                {
                    if (target.SrvID.Equals(equip.id))
                    {
                        is_exist_in_server = true;
                        break;
                    }
                }
                // Bank equips whose server id is absent from strage.equip are deleted one unit at
                // a time.
                if (!is_exist_in_server)
                {
                    inv.DeleteItem(ref target.handle, 1);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Fills a bet request from a race order id and returns false only when the order is not found.
    /// Five turtles are always listed. A Single bet sends one selection as Win; any other odds type
    /// sends first and second picks as Exacta, e.g. 3 then 1 sends ["03","01"].
    /// </summary>
    public static bool TurtleRaceOrderToBet(uint _order_id, GDSTurtleRace.OddsType _type, int _sel_1st, int _sel_2nd, int _bet_money, ref Net.TurtleRaceStoredAction.RequestParam_bet _bet)
    {
        GDSTurtleRace.Order order = GameDataManager.TurtleRace.SearchOrder(_order_id);
        if (order == null)
        {
            return false;
        }

        GDSTurtleRace.Odds oddsSingle = GameDataManager.TurtleRace.SearchOdds(order.odds_single_no);
        GDSTurtleRace.Odds oddsChain = GameDataManager.TurtleRace.SearchOdds(order.odds_chain_no);

        _bet.trule_bet_money = _bet_money;
        _bet.turtle_list_id = (int)_order_id;
        _bet.turtle_list_ary = new Net.ApiCommonData.TurtleInfo[5];
        for (int i = 0; i < 5; ++i)
        {
            // Turtle ids are 1-based and zero-padded to two digits: i 0 gives "01", i 4 gives
            // "05". Condition comes from the order by 0-based index.
            _bet.turtle_list_ary[i].turtle_id = (i + 1).ToString("d2");
            _bet.turtle_list_ary[i].condition = (int)order.GetTurtleStatus(i);
        }
        if (_type == GDSTurtleRace.OddsType.Single)
        {
            _bet.turtle_bet_id = new string[1] { _sel_1st.ToString("d2") };
            _bet.turtle_bet_type = Net.ApiCommonData.BetType.Win;
        }
        else
        {
            _bet.turtle_bet_id = new string[2] { _sel_1st.ToString("d2"), _sel_2nd.ToString("d2") };
            _bet.turtle_bet_type = Net.ApiCommonData.BetType.Exacta;
        }
        return true;
    }

    //--------------------------------------
    // ダンジョン関連
    //--------------------------------------
    #region DungeonProgress
    public static DungeonCourseType ToDungeonCourseType( Net.ApiCommonData.DungeonRouteInfo.RouteType _route_type )
    {
        // Any route type other than Normal, Gold or Boss falls back to Normal.
        switch(_route_type){
        case Net.ApiCommonData.DungeonRouteInfo.RouteType.Normal:  return DungeonCourseType.Normal;
        case Net.ApiCommonData.DungeonRouteInfo.RouteType.Gold:  return DungeonCourseType.Gold;
        case Net.ApiCommonData.DungeonRouteInfo.RouteType.Boss:  return DungeonCourseType.Boss;
        default: return DungeonCourseType.Normal;
        }
    }

    public static byte GetRankIDFromNetRank(Net.ApiCommonData.DungeonRankInfo _rank_info)
    {
        return GetRankIDFromNetRank( _rank_info.dungeon_rank, (int)_rank_info.dungeon_type );
    }
    public static byte GetRankIDFromNetRank(int _rank_id, int _rank_type)
    {
        // Packs type and rank into one byte: type 1 keeps the rank number, type 2 adds 100.
        // Example: type 2, rank 5 gives 105. The byte cast wraps values above 255.
        return (byte)( (_rank_type - 1) * 100 + _rank_id );
    }
    public static byte GetRankIDFromNetRankCD( string _rank_cd ){
        // The first character is a prefix and the rest a number. "E" selects type 2 and any other
        // prefix type 1; e.g. "E3" gives 103 and "N12" gives 12. Fewer than two characters returns
        // 0, and a non-numeric tail makes int.Parse throw.
        if( string.IsNullOrEmpty(_rank_cd) || _rank_cd.Length < 2 ){ return 0; }
        string pre = _rank_cd.Substring(0,1);
        string num = _rank_cd.Substring(1);
        int rank_type = 1;
        if( pre == "E" ){ rank_type = 2; }

         return (byte)((rank_type - 1) * 100 + int.Parse(num));
    }

    public static byte GetCourseIDFromNetRoute(Net.ApiCommonData.DungeonRouteInfo _route_info, int _idx)
    {
        // Route and point ids are the array index narrowed to byte; the info arguments are not
        // read.
        return (byte)_idx;
    }

    public static byte GetPointIDFromNetFloor(Net.ApiCommonData.FloorElement _floor_info, int _idx)
    {
        return (byte)_idx;
    }

    //ネット情報からローカル ランク情報を生成
    public static bool DungeonConvertRankInfo(Net.ApiCommonData.DungeonRankInfo[] _res_rank, ref DungeonState.Rank[] _rank_ary, bool _is_rank_once = false)
    {
        if (_res_rank == null)
        {
            return false;
        }
        // With _is_rank_once only the first server rank is converted, into a one-element array,
        // which needs _res_rank to have at least one entry.
        DungeonState.Rank[] rank_ary = new DungeonState.Rank[_is_rank_once ? 1 : _res_rank.Length];
        for (int i = 0; i < rank_ary.Length; ++i)
        {
            Net.ApiCommonData.DungeonRankInfo rank = _res_rank[i];
            rank_ary[i] = new DungeonState.Rank();
            rank_ary[i].Id = GetRankIDFromNetRank(rank);
            // Counts are filled right after the Id so the rank is complete before route conversion
            // uses it.
            DungeonUpdateRankInfo(rank, rank_ary[i]);
            if (_is_rank_once)
            {
                break;
            }
        }
        _rank_ary = rank_ary;
        return true;
    }

    //ネット情報からローカル ランク情報を更新(ランク情報設定後、ルート情報上書き前に実行)
    public static bool DungeonUpdateRankInfo(Net.ApiCommonData.DungeonRankInfo _res_rank, DungeonState.Rank _rank)
    {
        if (_rank == null)
        {
            return false;
        }
        // PerfClearCount is taken from clear_count, narrowed to byte, not from
        // perfect_bonus_count. A rank counts as cleared once when either count is positive.
        _rank.PerfClearCount = (byte)(_res_rank.clear_count);
        _rank.ClearCount = (uint)(_res_rank.clear_count);
        _rank.IsClearedOnce = (_res_rank.clear_count > 0 || _res_rank.perfect_bonus_count > 0);
        _rank.BonusCount = (uint)(_res_rank.perfect_bonus_count);
        return true;
    }

    //ネット情報からローカル ルート情報を生成(ランク情報設定後に実行)
    public static bool DungeonConvertRouteInfo(Net.ApiCommonData.DungeonRouteInfo _res_course, ref DungeonState.Rank _rank, bool _is_boss_only = false)
    {
        if (_res_course.route_array == null)
        {
            return false;
        }
        // Saves the global UnityEngine.Random seed and reseeds with the server route seed before
        // the random draws below. The seed is also stored on the rank. The caller's seed is
        // restored before returning.
        int rand_seed = UnityEngine.Random.seed;
        UnityEngine.Random.seed = (int)(_res_course.route_seed);
        _rank.RankSeed = (int)_res_course.route_seed;
        List<int> org = new List<int>();
        List<int> idx = new List<int>();
        for (int i = 0; i < _res_course.route_array.Length; ++i)
        {
            org.Add(i);
        }
        // Builds a random permutation of route indices by drawing one remaining index per step and
        // removing it. With 3 routes: org [0,1,2], picks 1, then 2, then 0, giving idx [1,2,0].
        for (int i = 0; i < _res_course.route_array.Length; ++i)
        {
            int pick = org[DungeonUtility.GetRandom("RouteSeq", 0, org.Count)];
            org.Remove(pick);
            idx.Add(pick);
        }
        int course_idx = 0;
        // With _is_boss_only the array has one slot and only the first Boss route in shuffled
        // order fills it; if no Boss route exists, that slot stays null.
        DungeonState.Course[] course_ary = new DungeonState.Course[_is_boss_only ? 1 : _res_course.route_array.Length];
        for (int i = 0; i < _res_course.route_array.Length; ++i)
        {
            DungeonCourseType ctype = ToDungeonCourseType(_res_course.route_array[idx[i]]);
            if (_is_boss_only && ctype != DungeonCourseType.Boss)
            {
                continue;
            }
            course_ary[course_idx] = new DungeonState.Course();
            // The course Id is the route's original server index rather than its shuffled
            // position, so progress is read with idx[i] and stays aligned with the server arrays.
            course_ary[course_idx].Id = GetCourseIDFromNetRoute(_res_course, idx[i]);
            // Each kept course draws its own seed after the shuffle. In boss-only mode, routes
            // skipped before the boss draw nothing.
            course_ary[course_idx].RandomSeed = DungeonUtility.GetRandom("RouteSeed", int.MinValue, int.MaxValue);
            course_ary[course_idx].CourseType = ctype;
            DungeonUpdateRouteInfo(_res_course, course_ary[course_idx], idx[i]);
            ++course_idx;
            if (_is_boss_only)
            {
                break;
            }
        }
        _rank.CourseList = course_ary;
        UnityEngine.Random.seed = rand_seed;
        return true;
    }

    //ネット情報からローカル ルート情報を更新(ルート情報設定後、フロア情報上書き前に実行)
    public static bool DungeonUpdateRouteInfo(Net.ApiCommonData.DungeonRouteInfo _res_course, DungeonState.Course _course, int _idx)
    {
        if (_res_course.route_array == null || _course == null)
        {
            return false;
        }
        if (_idx >= _res_course.route_array.Length)
        {
            return false;
        }
        // Clear marks the course cleared, and any state other than Notyet marks it opened, so a
        // cleared course is also opened. route_progress must be at least as long as route_array.
        _course.IsCleared = _res_course.route_progress[_idx] == Net.ApiCommonData.DungeonRouteInfo.RouteProgressType.Clear;
        _course.IsOpened = _res_course.route_progress[_idx] != Net.ApiCommonData.DungeonRouteInfo.RouteProgressType.Notyet;
        return true;
    }

    //ネット情報からローカル フロア情報を生成(ルート情報設定後に実行)
    public static bool DungeonConvertFloorInfo(Net.DungeonOpenStoredAction.ResponseParam_get_floor _res_floor, ref DungeonState.Course _course)
    {
        // Dungeon and haunt floor responses share the same floor_info layout, so both go through
        // ConvertFloorInfo.
        return ConvertFloorInfo(_res_floor.floor_info.floor_seed, _res_floor.floor_info.floor_array, _res_floor.floor_info.floor_progress, ref _course);
    }

    public static bool HauntConvertFloorInfo(Net.MonstersDenStoredAction.ResponseParam_get_floor _res_floor, ref DungeonState.Course _course)
    {
        return ConvertFloorInfo(_res_floor.floor_info.floor_seed, _res_floor.floor_info.floor_array, _res_floor.floor_info.floor_progress, ref _course);
    }

    public static bool ConvertFloorInfo(long _floor_seed, Net.ApiCommonData.FloorElement[] _floor_ary, Net.ApiCommonData.FloorProgressElement[] _floor_progress, ref DungeonState.Course _course)
    {
        if (_floor_ary == null)
        {
            return false;
        }

        // Reseeds with the floor seed for the per-point draws and restores the caller's seed at
        // the end, as the route conversion does.
        int rand_seed = UnityEngine.Random.seed;
        UnityEngine.Random.seed = (int)(_floor_seed);
        // EnterGoldIndex starts at −1 and becomes the first gold-route floor index, only on Normal
        // courses; Gold and Boss courses keep −1.
        _course.EnterGoldIndex = -1;
        DungeonState.Point[] floor_ary = new DungeonState.Point[_floor_ary.Length];
        for (int i = 0; i < floor_ary.Length; ++i)
        {
            floor_ary[i] = new DungeonState.Point();
            floor_ary[i].Id = GetPointIDFromNetFloor(_floor_ary[i], i);
            // Each point draws its own seed in floor order from the reseeded generator.
            floor_ary[i].PointSeed = DungeonUtility.GetRandom("FloorSeed", int.MinValue, int.MaxValue);
            if (_floor_ary[i].is_gold_route)
            {
                if (_course.CourseType == DungeonCourseType.Normal && _course.EnterGoldIndex < 0)
                {
                    _course.EnterGoldIndex = i;
                }
            }
        }
        _course.PointList = floor_ary;
        // Branches and place sub-indices are computed right after PointList is assigned, and the
        // encounter loop below reads Branches, so this call must stay ahead of it.
        _course.SetupBranches();
        _course.SetupPlaceSubIndex();
        for (int i = 0; i < floor_ary.Length; ++i)
        {
            bool exist_enemy = _floor_ary[i].exist_enemy;
            // Chest and gather flags and states come from the previous floor (i − 1), and floor 0
            // never has them. For example, a chest recorded on floor 2 appears as an encounter on
            // point 3.
            bool exist_chest = (i > 0) ? _floor_ary[i - 1].exist_tresure_box : false;
            bool exist_gather = (i > 0) ? _floor_ary[i - 1].exist_gather : false;
            // _floor_progress is indexed with the same i, so it must be at least as long as
            // _floor_ary.
            Net.ApiCommonData.FloorProgressElement.FloorProgressState enemy_progress = _floor_progress[i].enemy_state;
            Net.ApiCommonData.FloorProgressElement.FloorProgressState chest_progress = (i > 0) ? _floor_progress[i - 1].tresure_box_state : Net.ApiCommonData.FloorProgressElement.FloorProgressState.Notyet;
            Net.ApiCommonData.FloorProgressElement.FloorProgressState gather_progress = (i > 0) ? _floor_progress[i - 1].gather_state : Net.ApiCommonData.FloorProgressElement.FloorProgressState.Notyet;
            List<sbyte> encount_ary = new List<sbyte>();
            List<bool> encount_opened = new List<bool>();
            if (exist_enemy)
            {
                DungeonEncountType type = DungeonEncountType.BattleEncount;
                // An enemy on the last floor becomes a boss encounter, on any earlier floor a
                // battle encounter.
                if (i >= floor_ary.Length - 1)
                {
                    type = DungeonEncountType.BossEncount;
                }
                encount_ary.Add((sbyte)type);
                // The primary enemy encounter counts as opened only when the enemy state is Done.
                encount_opened.Add(enemy_progress == Net.ApiCommonData.FloorProgressElement.FloorProgressState.Done);
                // A branch-begin point holds two encounters of the same type; the first counts as
                // opened only when CLEAR, the second once the floor is visited at all.
                if (floor_ary[i].Branches == DungeonBranches.Begin)
                {
                    encount_ary.Add((sbyte)type);
                    encount_opened.Add(enemy_progress != Net.ApiCommonData.FloorProgressElement.FloorProgressState.Notyet);
                }
            }
            if (exist_chest)
            {
                encount_ary.Add((sbyte)DungeonEncountType.TrapEncount);
                encount_opened.Add(chest_progress != Net.ApiCommonData.FloorProgressElement.FloorProgressState.Notyet);
            }
            // Gather encounters are added only while picking is enabled, so the same server data
            // can produce different encounter lists depending on PickingManager.
            if (exist_gather && PickingManager.IsEnablePicking())
            {
                encount_ary.Add((sbyte)DungeonEncountType.MineEncount);
                encount_opened.Add(gather_progress != Net.ApiCommonData.FloorProgressElement.FloorProgressState.Notyet);
            }
            // A point with nothing on it gets a single None encounter marked opened, so every
            // point has at least one encounter.
            if (encount_ary.Count == 0)
            {
                encount_ary.Add((sbyte)DungeonEncountType.None);
                encount_opened.Add(true);
            }
            floor_ary[i].EncountList = new Crypt.cArray<Crypt.csbyte, sbyte>(encount_ary.ToArray());
            floor_ary[i].EncountOpenedList = new Crypt.cArray<Crypt.cbool, bool>(encount_opened.ToArray());
            // A point whose enemy state is Avoid becomes the current point; if several do, the
            // last one in floor order wins.
            if (enemy_progress == Net.ApiCommonData.FloorProgressElement.FloorProgressState.Avoid)
            {
                _course.CurrentPointId = floor_ary[i].Id;
            }
        }
        UnityEngine.Random.seed = rand_seed;
        return true;
    }

    //データセット情報からローカル ランク情報を生成
    public static bool ConvertRankFromDungeonProgress(Net.ApiCommonData.Dungeon _dungeon, ref DungeonState _dungeon_state, bool _is_rank_once = false)
    {
        // Adapts the dataset dungeon format to the network rank struct and reuses
        // DungeonConvertRankInfo. Returns false for null or empty ranks, leaving RankList
        // unchanged.
        if (_dungeon.ranks == null || _dungeon.ranks.Length == 0)
        {
            return false;
        }
        Net.ApiCommonData.DungeonRankInfo[] res_rank = new Net.ApiCommonData.DungeonRankInfo[_dungeon.ranks.Length];
        for (int i = 0; i < _dungeon.ranks.Length; ++i)
        {
            res_rank[i].dungeon_rank = _dungeon.ranks[i].id;
            // Dataset rank types are 0-based while the network DungeonType is offset by one, and
            // GetRankIDFromNetRank subtracts that 1 again. Example: dataset type 1, id 4 gives
            // DungeonType 2, then rank id 104.
            res_rank[i].dungeon_type = (Net.ApiCommonData.DungeonType)((int)_dungeon.ranks[i].type + 1);
            res_rank[i].clear_count = _dungeon.ranks[i].clear_count;
            res_rank[i].perfect_bonus_count = _dungeon.ranks[i].perfect_bonus_count;
        }
        DungeonState.Rank[] rank_ary = null;
        // The return value is ignored. res_rank is non-empty here, so a rank array is always
        // produced.
        DungeonConvertRankInfo(res_rank, ref rank_ary, _is_rank_once);
        _dungeon_state.RankList = rank_ary;
        return true;
    }

    //データセット情報からローカル ルート情報を生成
    public static bool ConvertRouteFromDungeonProgress(Net.ApiCommonData.Dungeon.Rank.Progress.Route _route, ref DungeonState.Rank _rank, bool _is_boss_only = false)
    {
        if (_route.route_array == null || _route.route_array.Length == 0)
        {
            return false;
        }
        // Converts the dataset's uint arrays into a network route: route types and progress by
        // direct cast, statuses as non-zero to true. DungeonConvertRouteInfo then builds the
        // courses.
        Net.ApiCommonData.DungeonRouteInfo res_route = new Net.ApiCommonData.DungeonRouteInfo();
        res_route.route_seed = _route.route_seed;
        res_route.route_array = new Net.ApiCommonData.DungeonRouteInfo.RouteType[_route.route_array.Length];
        for (int i = 0; i < _route.route_array.Length; ++i)
        {
            res_route.route_array[i] = (Net.ApiCommonData.DungeonRouteInfo.RouteType)_route.route_array[i];
        }
        res_route.route_status_array = new bool[_route.route_status_array.Length];
        // These loops run over route_array's length, so route_status_array and route_progress must
        // be at least that long.
        for (int i = 0; i < _route.route_array.Length; ++i)
        {
            res_route.route_status_array[i] = _route.route_status_array[i] != (uint)0;
        }
        res_route.route_progress = new Net.ApiCommonData.DungeonRouteInfo.RouteProgressType[_route.route_progress.Length];
        for (int i = 0; i < _route.route_array.Length; ++i)
        {
            res_route.route_progress[i] = (Net.ApiCommonData.DungeonRouteInfo.RouteProgressType)_route.route_progress[i];
        }
        DungeonConvertRouteInfo(res_route, ref _rank, _is_boss_only);
        return true;
    }

    //データセット情報からローカル フロア情報を生成
    public static bool ConverFloorFromDungeonProgress(Net.ApiCommonData.Dungeon.Rank.Progress.Route _route, ref DungeonState.Course _course, int[] _place_sub_index = null)
    {
        // Repeats the route conversion from ConvertRouteFromDungeonProgress, then carries over
        // gather state and converts floors from the dataset's 2D arrays.
        Net.ApiCommonData.Dungeon.Rank.Progress.Route.Floor floor = _route.floor_info;

        Net.ApiCommonData.DungeonRouteInfo res_route = new Net.ApiCommonData.DungeonRouteInfo();
        res_route.route_seed = _route.route_seed;
        res_route.route_array = new Net.ApiCommonData.DungeonRouteInfo.RouteType[_route.route_array.Length];
        for (int i = 0; i < _route.route_array.Length; ++i)
        {
            res_route.route_array[i] = (Net.ApiCommonData.DungeonRouteInfo.RouteType)_route.route_array[i];
        }
        res_route.route_status_array = new bool[_route.route_status_array.Length];
        for (int i = 0; i < _route.route_array.Length; ++i)
        {
            res_route.route_status_array[i] = _route.route_status_array[i] != (uint)0;
        }
        res_route.route_progress = new Net.ApiCommonData.DungeonRouteInfo.RouteProgressType[_route.route_progress.Length];
        for (int i = 0; i < _route.route_array.Length; ++i)
        {
            res_route.route_progress[i] = (Net.ApiCommonData.DungeonRouteInfo.RouteProgressType)_route.route_progress[i];
        }

        //ピックアップ配置データの相互引き継ぎ
        if (!string.IsNullOrEmpty(_route.route_clear_gather.gather_cd))
        {
            // A non-empty gather code means the route was cleared. PickList is sized to the status
            // count and each entry whose status is non-zero is set to 0. Otherwise a one-entry
            // list is prepared and the course is marked not cleared.
            _course.PickupPickList(_route.route_clear_gather.statuses.Length);
            for (int i = 0; i < _route.route_clear_gather.statuses.Length; ++i )
            {
                if (_route.route_clear_gather.statuses[i] != 0)
                {
                    _course.PickList[i] = 0;
                }
            }
            _course.IsCleared = true;
        }
        else
        {
            _course.PickupPickList(1);
            _course.IsCleared = false;
        }

        Net.ApiCommonData.DungeonFloorInfo res_floor = new Net.ApiCommonData.DungeonFloorInfo() ;
        res_floor.floor_seed = floor.floor_seed;
        // Floor rows come from a 2D array whose columns 0 to 3 are enemy, treasure box, gather and
        // gold-route flags, each non-zero read as true. A null array leaves floor_array null,
        // which makes ConvertFloorInfo return false.
        int floor_num = floor.floor_array != null ? floor.floor_array.GetLength(0) : 0;
        if (floor_num > 0)
        {
            res_floor.floor_array = new Net.ApiCommonData.FloorElement[floor_num];
            for (int i = 0; i < floor_num; ++i)
            {
                res_floor.floor_array[i].exist_enemy = floor.floor_array[i, 0] != (uint)0;
                res_floor.floor_array[i].exist_tresure_box = floor.floor_array[i, 1] != (uint)0;
                res_floor.floor_array[i].exist_gather = floor.floor_array[i, 2] != (uint)0;
                res_floor.floor_array[i].is_gold_route = floor.floor_array[i, 3] != (uint)0;
            }
        }
        // Progress rows use columns 0 to 2, cast to the enemy, treasure box and gather states.
        floor_num = floor.floor_progress != null ? floor.floor_progress.GetLength(0) : 0;
        if (floor_num > 0)
        {
            res_floor.floor_progress = new Net.ApiCommonData.FloorProgressElement[floor_num];
            for (int i = 0; i < floor_num; ++i)
            {
                res_floor.floor_progress[i].enemy_state = (Net.ApiCommonData.FloorProgressElement.FloorProgressState)floor.floor_progress[i, 0];
                res_floor.floor_progress[i].tresure_box_state = (Net.ApiCommonData.FloorProgressElement.FloorProgressState)floor.floor_progress[i, 1];
                res_floor.floor_progress[i].gather_state = (Net.ApiCommonData.FloorProgressElement.FloorProgressState)floor.floor_progress[i, 2];
            }
        }

        // Wraps the rebuilt data in a get_floor response so the dungeon floor path is reused; its
        // return value is ignored, and this method still returns true.
        DungeonConvertFloorInfo(new Net.DungeonOpenStoredAction.ResponseParam_get_floor() { floor_info = res_floor, route_status_array = res_route.route_status_array }, ref _course);

        // Saved place sub-indices replace the computed ones only when their count matches the
        // point count exactly; otherwise the values from SetupPlaceSubIndex remain.
        if (_place_sub_index != null && _place_sub_index.Length == _course.PointList.Length)
        {
            for (int i = 0; i < _place_sub_index.Length; ++i)
            {
                _course.PointList[i].PlaceSubIndex = (byte)_place_sub_index[i];
            }
        }

        return true;
    }

    // 宝箱ルーレットのリクエスト系共通行
    public static Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result.FairyCoinPattern ToTrapRouletteFairyCoinPattern( CommonRoulette.StopInfo.FairyCoinUseType _fcoin_type ){
        // Use3 and Use5 map to UseThree and UseFive; every other use type sends NoUse.
        Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result.FairyCoinPattern tPattern
            = Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result.FairyCoinPattern.NoUse;
        if(      _fcoin_type == CommonRoulette.StopInfo.FairyCoinUseType.Use3){ tPattern = Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result.FairyCoinPattern.UseThree; }
        else if( _fcoin_type == CommonRoulette.StopInfo.FairyCoinUseType.Use5){ tPattern = Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result.FairyCoinPattern.UseFive; }
        return tPattern ;
    }
    /// <summary>
    /// This and the two builders below copy the same four ids into three different request types.
    /// </summary>
    public static void BuildEncounterTreasureBox(int _dungeon_id, int _location_id, int _object_id, int _rank, ref Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasure_box _param ){
        _param.dungeon_id = _dungeon_id ;
        _param.location_id = _location_id;
        _param.object_id = _object_id;
        _param.rank = _rank;
    }
    public static void BuildTrapRelease(int _dungeon_id, int _location_id, int _object_id, int _rank, ref Net.EncounterTreasureboxStoredAction.RequestParam_trap_release _param ){
        _param.dungeon_id = _dungeon_id ;
        _param.location_id = _location_id;
        _param.object_id = _object_id;
        _param.rank = _rank;
    }
    public static void BuildTreasureBoxResult(int _dungeon_id, int _location_id, int _object_id, int _rank, ref Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result _param ){
        _param.dungeon_id = _dungeon_id ;
        _param.location_id = _location_id;
        _param.object_id = _object_id;
        _param.rank = _rank;
    }

    #endregion //DungeonProgress

    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // クエスト関連処理
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    static Net.ApiCommonData.QuestPurpose.ItemMasterType ToItemMasterType( uint _item_id ){
        // Item id 10100011 is checked first and maps to ProductItem; then equipment, then the
        // consume and important categories. Anything else stays Item.
        Net.ApiCommonData.QuestPurpose.ItemMasterType type = Net.ApiCommonData.QuestPurpose.ItemMasterType.Item ;
        GDSItemConfig.CATEGORY cat_type = GDSItemConfig.GetCategory( _item_id ) ;
        if( _item_id == 10100011u ){
            type = Net.ApiCommonData.QuestPurpose.ItemMasterType.ProductItem;
        }else if( GDSItemConfig.IsEquip( _item_id ) ){
            type = Net.ApiCommonData.QuestPurpose.ItemMasterType.Equipment ;
        }else if( cat_type == GDSItemConfig.CATEGORY.CONSUME ){ 
            type = Net.ApiCommonData.QuestPurpose.ItemMasterType.Item ;
        }else if( cat_type == GDSItemConfig.CATEGORY.IMPORTANT ){
            type = Net.ApiCommonData.QuestPurpose.ItemMasterType.ImportantItem ;
        }
        return type;
    }

    // クエスト目的リクエスト情報のセットアップ
    static void BuildQuestPurpose( GDSQuestConfig.Purpose _cfg_pps, ref Net.ApiCommonData.QuestPurpose _net_pps ){
        switch( _cfg_pps.type ){
        case GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT:
        case GDSQuestConfig.PPS_TYPE.HUNT:      
            // The enemy code is the enemy id times 100 as a decimal string; e.g. enemy 123 gives
            // "12300".
            _net_pps.de_enemy_cd = (_cfg_pps.enemy_id * 100).ToString() ;
            _net_pps.de_num = (int)_cfg_pps.param_val;
            _net_pps.de_location = (int)_cfg_pps.map_id;
            _net_pps.de_rank = _cfg_pps.rank ;
            break ;
        case GDSQuestConfig.PPS_TYPE.OBTAIN:
        case GDSQuestConfig.PPS_TYPE.PRODUCT:   
        {
            uint tItemID = _cfg_pps.item_id;
            // The item id is zero-padded to nine digits; e.g. 4200001 gives "004200001".
            _net_pps.ig_item_id = tItemID.ToString("D9");
            _net_pps.ig_num = (int)_cfg_pps.param_val;
            _net_pps.ig_item_type = ToItemMasterType( tItemID );
            break ;
        }
        // Transport purposes send only an empty item id; every other field keeps its default.
        case GDSQuestConfig.PPS_TYPE.TRANSPORT: _net_pps.ig_item_id = string.Empty;    break ;
        }
    }
    // クエスト目的リクエスト情報のセットアップ
    static void BuildQuestPurpose( GDSQuestConfig.Purpose _cfg_pps, byte _num , ref Net.ApiCommonData.QuestPurpose _net_pps ){
        switch( _cfg_pps.type ){
        case GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT:
        case GDSQuestConfig.PPS_TYPE.HUNT:      
            _net_pps.de_enemy_cd = (_cfg_pps.enemy_id * 100).ToString() ;
            _net_pps.de_num = _num;
            _net_pps.de_location = (int)_cfg_pps.map_id;
            _net_pps.de_rank = _cfg_pps.rank ;
            break ;
        case GDSQuestConfig.PPS_TYPE.OBTAIN:
        case GDSQuestConfig.PPS_TYPE.PRODUCT:   
        {
            uint tItemID = _cfg_pps.item_id;
            _net_pps.ig_item_id = tItemID.ToString("D9");
            _net_pps.ig_num = _num;
            _net_pps.ig_item_type = ToItemMasterType( tItemID );
            break ;
        }
        case GDSQuestConfig.PPS_TYPE.TRANSPORT: _net_pps.ig_item_id = string.Empty;    break ;
        }
    }
    // クエスト達成情報リクエスト情報のセットアップ
    static void BuildQuestAchieve( GDSQuestConfig.QuestBase _quest, int _key_pps_set_idx,
                                   ref Net.ApiCommonData.QuestPurpose[] _params )
    {
        // The array length comes from the key purpose set. Entries whose config purpose is null
        // keep the default struct, with purpose_index unset.
        int pps_num = _quest.GetKeyPurposeNum(_key_pps_set_idx);
        _params = new Net.ApiCommonData.QuestPurpose[pps_num] ;
        for( int n=0; n<pps_num; ++n ){
            Net.ApiCommonData.QuestPurpose pp_info = new Net.ApiCommonData.QuestPurpose();
            GDSQuestConfig.Purpose  cfg_pps = _quest.GetKeyPurpose(_key_pps_set_idx,n);
            if( cfg_pps == null ){ continue ; }
            pp_info.purpose_index = n;
            BuildQuestPurpose( cfg_pps, ref pp_info );
            _params[n] = pp_info ;
        }
    }

    /// <summary>
    /// Splits delivered items by server id. Entries without one are consumables, with important
    /// items skipped; entries with one are sent as equip ids. Both output arrays are always
    /// replaced, possibly with empty arrays.
    /// </summary>
    public static void SetupItemModifyInfo(ref Net.ApiCommonData.ItemModifyInfo _item_modify_info, GDDQuestStatus.DeliveryItemInfo[] _dlv_list)
    {
        List<Net.ApiCommonData.ItemConsume> tConsumeList = new List<Net.ApiCommonData.ItemConsume>();
        List<string> tSrvIdList = new List<string>();
        foreach( GDDQuestStatus.DeliveryItemInfo tItemInfo in _dlv_list ){
            if( string.IsNullOrEmpty( tItemInfo.srv_id ) ){
                if( GDSItemConfig.IsImportntItem(tItemInfo.m_item_id) ){ continue; }
                else
                {
                    Net.ApiCommonData.ItemConsume item_cos = new Net.ApiCommonData.ItemConsume();
                    if (GDSItemConfig.GetCategory(tItemInfo.m_item_id) == GDSItemConfig.CATEGORY.MATERIAL)
                    {
                        int incr_quality = 0;
                        // Material use counts are stored per quality. The loop starts at the
                        // item's own quality index (quality − 1), runs to index 2, and adds 1 to
                        // the item id per step. Example: item 500 of quality 2 with counts [_,3,1]
                        // sends 500×3 and 501×1.
                        for (int quality = GDSItemConfig.GetQuality(tItemInfo.m_item_id) - 1; quality < 3; ++quality)
                        {
                            if (tItemInfo.m_item_use_num[quality] > 0)
                            {
                                item_cos.item_cd = (int)tItemInfo.m_item_id + incr_quality;
                                item_cos.num = (int)tItemInfo.m_item_use_num[quality];
                                tConsumeList.Add(item_cos);
                            }
                            // The offset advances even for qualities with no use, so the id offset
                            // always matches the quality step.
                            ++incr_quality;
                        }
                    }
                    else
                    {
                        item_cos.item_cd = (int)tItemInfo.m_item_id;
                        // Non-material items are sent as one entry with the summed use count.
                        item_cos.num = (int)tItemInfo.GetUseSum();
                        tConsumeList.Add(item_cos);
                    }

                }
            }
            else
            {
                tSrvIdList.Add( tItemInfo.srv_id );
            }
        }
        _item_modify_info.consumption_list   = tConsumeList.ToArray();
        _item_modify_info.equip_own_id_list  = tSrvIdList.ToArray();
    }

    // クエスト進行中リクエスト情報のセットアップ
    static void BuildQuestActiveAchieve( GDSQuestConfig.QuestBase _quest, GDDQuestStatus.ActiveStatus _act_st,
                                         ref Net.ApiCommonData.QuestPurpose[] _params )
    {
        // A null active status falls back to key set 0 and a count of 0 for every purpose.
        int key_pps_id = _act_st != null ? _act_st.key_pps_set_idx : 0 ;
        int pps_num = _quest.GetKeyPurposeNum(key_pps_id);
        _params = new Net.ApiCommonData.QuestPurpose[pps_num] ;
        for( int n=0; n<pps_num; ++n ){
            Net.ApiCommonData.QuestPurpose pp_info = new Net.ApiCommonData.QuestPurpose();
            GDSQuestConfig.Purpose  cfg_pps = _quest.GetKeyPurpose( key_pps_id, n );
            if( cfg_pps == null ){ continue ; }
            pp_info.purpose_index = n;
            byte num = _act_st != null ? _act_st.GetKeyCount(n) : (byte)0 ;
            BuildQuestPurpose( cfg_pps, num, ref pp_info );
            _params[n] = pp_info ;
        }
    }
    // クエストプロフィットリクエスト情報のセットアップ
    static void BuildQuestReward( GDDQuestStatus.ActiveQuest _quest,
                                  ref Net.ApiCommonData.QuestBonus[] _params, bool _is_main )
    {
        // Random-quest rewards are split: the main call sends the first one or two rewards and the
        // bonus call sends the third. With fewer than three rewards the bonus call sends the whole
        // array. Null quests or empty reward arrays leave _params untouched.
        if( _quest == null ){ return ; }
        GDSQuestConfig.Reward[]  cfg_reward = _quest.reward_array ;
        if( cfg_reward == null || cfg_reward == null || cfg_reward.Length <= 0 ){ return ; }
        if( _is_main ){
            if( cfg_reward.Length >= 2 ){
                cfg_reward = new GDSQuestConfig.Reward[2]{ _quest.reward_array[0], _quest.reward_array[1] };
            }else{
                cfg_reward = new GDSQuestConfig.Reward[1]{ _quest.reward_array[0] };
            }
        }else{
            if( cfg_reward.Length >= 3 ){
                cfg_reward = new GDSQuestConfig.Reward[1]{ _quest.reward_array[2] };
            }
        }
        int num = cfg_reward.Length ;
        _params = new Net.ApiCommonData.QuestBonus[num] ;
        for( int n=0; n<num; ++n ){
            GDSQuestConfig.Reward   cfg_rwd = cfg_reward[n];
            if( cfg_rwd == null ){ continue ; }
            Net.ApiCommonData.QuestBonus net_bns = new Net.ApiCommonData.QuestBonus();
            if( cfg_rwd.type == GDSQuestConfig.REWARD_TYPE.MONEY ){
                net_bns.type = Net.ApiCommonData.QuestBonusType.Gold ;
                net_bns.gold = (int)cfg_rwd.val;
                // Gold rewards send bonus_index 24. Item rewards take reward_idx (main) or
                // bonus_idx (bonus) from the random quest status, or keep 0 when there is none.
                net_bns.bonus_index = 24;
            }else if( cfg_rwd.type == GDSQuestConfig.REWARD_TYPE.ITEM ){
                uint tItemID = cfg_rwd.item_id;
                // The bonus type is chosen in priority order: id 10100011, then equipment,
                // important, passive rune, recipe, and otherwise plain item.
                if(tItemID == 10100011u)
                {
                    net_bns.type = Net.ApiCommonData.QuestBonusType.ProductItem;
                }
                else if(GDSItemConfig.IsEquip( tItemID ) ){
                    net_bns.type = Net.ApiCommonData.QuestBonusType.Equipment;
                }
                else if(GDSItemConfig.IsImportntItem( tItemID ) ){
                    net_bns.type = Net.ApiCommonData.QuestBonusType.ImportantItem;
                }
                else if(GDSItemConfig.IsPassiveRune( tItemID ) ){
                    net_bns.type = Net.ApiCommonData.QuestBonusType.RuneOfPassiveSkill;
                }
                else if(GDSItemConfig.IsRecipeItem( tItemID )){
                    net_bns.type = Net.ApiCommonData.QuestBonusType.RecipeItem;
                }
                else{ net_bns.type = Net.ApiCommonData.QuestBonusType.Item; }
                net_bns.item_id = (int)tItemID;
                net_bns.item_num = (int)cfg_rwd.val;
                var rd_stat = PlayDataManager.QuestStatus.GetRandomStatus( _quest.id );
                if( rd_stat != null ){
                    net_bns.bonus_index = _is_main ? rd_stat.reward_idx : rd_stat.bonus_idx;
                }
            }
            _params[n] = net_bns ;
        }
    }
    static void BuildQuestReward( GDSQuestConfig.QuestBase _quest,
                                  ref Net.ApiCommonData.QuestBonus[] _params )
    {
        if( _quest == null || _quest.reward_array == null || _quest.reward_array.Length <= 0 ){ return ; }
        int num = _quest.reward_array.Length ;
        _params = new Net.ApiCommonData.QuestBonus[num] ;
        for( int n=0; n<num; ++n ){
            GDSQuestConfig.Reward   cfg_rwd = _quest.reward_array[n] ;
            if( cfg_rwd == null ){ continue ; }
            Net.ApiCommonData.QuestBonus net_bns = new Net.ApiCommonData.QuestBonus();
            // For non-random quests bonus_index is simply the position in reward_array, and every
            // reward is sent.
            net_bns.bonus_index = n;
            if( cfg_rwd.type == GDSQuestConfig.REWARD_TYPE.MONEY ){
                net_bns.type = Net.ApiCommonData.QuestBonusType.Gold ;
                net_bns.gold = (int)cfg_rwd.val;
            }else if( cfg_rwd.type == GDSQuestConfig.REWARD_TYPE.ITEM ){
                uint tItemID = cfg_rwd.item_id;
                if( tItemID == 10100011u){
                    net_bns.type = Net.ApiCommonData.QuestBonusType.ProductItem;
                }
                else if(GDSItemConfig.IsEquip( tItemID ) ){
                    net_bns.type = Net.ApiCommonData.QuestBonusType.Equipment;
                }
                else if(GDSItemConfig.IsImportntItem( tItemID ) ){
                    net_bns.type = Net.ApiCommonData.QuestBonusType.ImportantItem;
                }
                else if(GDSItemConfig.IsPassiveRune( tItemID ) ){
                    net_bns.type = Net.ApiCommonData.QuestBonusType.RuneOfPassiveSkill;
                }
                else if(GDSItemConfig.IsRecipeItem( tItemID )){
                    net_bns.type = Net.ApiCommonData.QuestBonusType.RecipeItem;
                }
                else{ net_bns.type = Net.ApiCommonData.QuestBonusType.Item; }
                net_bns.item_id = (int)tItemID;
                net_bns.item_num = (int)cfg_rwd.val;
            }
            _params[n] = net_bns ;
        }
    }


    // ローカル クエスト情報から クエスト受理送信情報を構築
    // [引数] _quest       : クエスト情報
    // [参照] _param       : クエスト受理送信情報
    public static void BuildQuestReceiveParam( GDSQuestConfig.QuestBase _quest, ref Net.QuestStoredAction.RequestParam_quest_receive _param ){

        // Goal, destination, delivery and town fields are filled only for RANDOM quests; other
        // categories send just type, code and purpose type.
        if( _quest == null || _param == null ){ return ; }
        // Category and type are cast straight to the network enums, so their numbering must match.
        _param.type = (Net.ApiCommonData.QuestType)_quest.category ;
        _param.quest_cd = _quest.id.ToString() ;
        _param.quest_type = (Net.ApiCommonData.QuestPurposeType)_quest.type ;

        if( _quest.category == GDSQuestConfig.CATEGORY.RANDOM ){
            int pps_num = _quest.GetKeyPurposeNum( 0 );
            _param.quest_goal = new Net.ApiCommonData.QuestPurpose[ pps_num ] ;
            for( int n=0; n<pps_num; ++n ){
                GDSQuestConfig.Purpose  pps = _quest.GetKeyPurpose(0,n);
                Net.ApiCommonData.QuestPurpose pps_param = new Net.ApiCommonData.QuestPurpose();
                pps_param.purpose_index = n ;
                BuildQuestPurpose( pps, ref pps_param ) ;
                _param.quest_goal[n] = pps_param;
                // Transport goals set the destination to the target map's base town plus one
                // delivery item and its target character. Hunt goals encode map and rank into
                // town_cd. If several purposes write the destination, the last one wins.
                if( pps.type == GDSQuestConfig.PPS_TYPE.TRANSPORT ){
                    uint dest_map_id = GDSMapConfig.GetMapBaseID(pps.map_id) ;
                    _param.quest_destination.town_cd = dest_map_id.ToString();
                    _param.delivery_item = new Net.ApiCommonData.ItemConsume( (int)pps.item_id, 1 ) ;
                    _param.delivery_target = (int)pps.chara_id;
                }else if( pps.type == GDSQuestConfig.PPS_TYPE.HUNT || pps.type == GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT ){
                    uint map_id = pps.map_id;
                    int rank = pps.rank;
                    _param.quest_destination.town_cd = CreateHuntDestination( map_id, rank );
                }
            }
            // The request's own town is the base map of the quest's map, and fame level is read
            // from the current player.
            uint tMapId = GDSMapConfig.GetMapBaseID(_quest.map_id) ;
            _param.town_cd = tMapId.ToString();
            _param.fame_level =  PlayDataManager.PlayerData.PlayerStatus.FameLv;
        }
    }

    public static string CreateHuntDestination(uint _map_id, int _rank)
    {
        // Two eight-digit zero-padded fields concatenated; e.g. map 1200 and rank 3 give
        // "0000120000000003". GetHuntDestination reverses this.
        return _map_id.ToString("D8") + _rank.ToString("D8");
    }
    public static void GetHuntDestination( string _dest, ref uint _map_id, ref int _rank ){
        if( _dest == null ){ return ; }
        int dest_sz = _dest.Length ;
        string dest_mp = null, dest_rk = null ;
        // Parses only the parts present: 8 or more characters set the map id, 16 or more also set
        // the rank; otherwise the refs keep their values. Non-digit text makes Parse throw.
        if( dest_sz >= 8 ){ dest_mp = _dest.Substring(0,8); _map_id = uint.Parse(dest_mp) ; }
        if( dest_sz >= 16 ){ dest_rk = _dest.Substring(8,8); _rank = int.Parse(dest_rk) ; }
    }

    // クエスト進捗リクエスト情報勝つとの作成
    // [引数] _upd_data  : クエスト情報
    // [参照] _params    : リクエスト行
    // [引数] _cancel    : 破棄
    public static void BuildQuestUpdateParam( GDSQuestConfig.QuestBase[] _upd_data,
                                               ref Net.QuestStoredAction.RequestParam_quest_update[] _params,
                                               bool _cancel )
    {
        if( _upd_data == null || _upd_data.Length <= 0 ){ return ; }

        int num = _upd_data.Length ;
        _params = new Net.QuestStoredAction.RequestParam_quest_update[num];
        for( int n=0; n<num; ++n ){
            GDSQuestConfig.QuestBase quest = _upd_data[n];

            Net.ApiCommonData.QuestStatus.QuestInfo quest_info = new Net.ApiCommonData.QuestStatus.QuestInfo();
            uint quest_cd = quest.id;
            int phase_no = 0;
            Net.ApiCommonData.QuestPurpose[]    achieve_info = null;
            if( _cancel == false ){
                var base_st = PlayDataManager.QuestStatus.GetBaseStatus(quest_cd);
                // phase_no holds the phase number in the upper 16 bits and one cleared flag per
                // purpose in the lower bits. Example: phase 2 with purposes 0 and 2 cleared gives
                // (2 << 16) | 0b101 = 131077.
                if( base_st != null ){ phase_no = base_st.PhaseNo << 16; }
                int key_pps_set_idx = 0;
                var actv_st = PlayDataManager.QuestStatus.SearchActiveStatus(quest_cd);
                if( actv_st != null ){
                    int pps_bit = 0 ;
                    for(int pps_id=0, pps_max=actv_st.GetPurposeNum(); pps_id<pps_max; ++pps_id ){
                        int _cls = actv_st.GetPurposeClear(pps_id) ? 1 : 0 ;  // 目的達成片目
                        // Bit n is set when purpose n is cleared; the & 31 keeps the shift count
                        // within an int's width.
                        pps_bit |= (_cls << (pps_id&31));
                    }
                    phase_no |= pps_bit;
                    key_pps_set_idx = actv_st.key_pps_set_idx ;
                }
                // Cancelling skips this whole block, so a cancel request sends phase 0 and null
                // achievement data.
                BuildQuestActiveAchieve( quest, actv_st, ref achieve_info );

            }
            var rnd_qst = PlayDataManager.QuestStatus.SearchRandomQuest(quest_cd);
            var rnd_stat = PlayDataManager.QuestStatus.GetRandomStatus(quest_cd);
            Net.ApiCommonData.QuestPhase.NMQBonusInfo net_nmq = new Net.ApiCommonData.QuestPhase.NMQBonusInfo();
            // Random quests also carry rank, reward, bonus and requester. These are built through
            // BuildQuestCompleteParam so they match what a completion request would send.
            if( rnd_qst != null && rnd_stat != null ){
                Net.QuestStoredAction.RequestParam_quest_complete complete_info = new Net.QuestStoredAction.RequestParam_quest_complete();
                BuildQuestCompleteParam(quest, ref complete_info ) ;
                net_nmq.base_level = rnd_stat.rank ;
                net_nmq.reward = complete_info.reward;
                net_nmq.bonus  = complete_info.bonus;
                GDSQuestConfig.Npc cfg_npc = quest.SearchNpc( GDSQuestConfig.NPC_TYPE.REQUEST );
                if( cfg_npc != null ){
                    net_nmq.requester_cd = (int)cfg_npc.chara_id;
                }

                // 狩猟依頼は、報酬確認時に見るのでとりあえず設定しておく
                if (rnd_qst.type == GDSQuestConfig.TYPE.OBTAIN_HUNT)
                {
                    // Obtain-hunt quests list the item id of each key purpose in set 0; null
                    // purposes leave 0 in their entry.
                    int pps_num = rnd_qst.GetKeyPurposeNum(0);
                    net_nmq.enemy_get_item_list = new int[pps_num];
                    for (int m = 0; m < pps_num; m++)
                    {
                        GDSQuestConfig.Purpose cfg_pps = rnd_qst.GetKeyPurpose(0, m);
                        if (cfg_pps == null)
                        {
                            continue;
                        }
                        net_nmq.enemy_get_item_list[m] = (int)cfg_pps.item_id;
                    }
                }
            }
            // The town is the base map of the random quest when one exists, otherwise of the
            // quest's own map.
            uint tMapId = GDSMapConfig.GetMapBaseID( rnd_qst != null ? rnd_qst.map_id : quest.map_id ) ;

            quest_info.quest_cd = quest_cd.ToString();
            quest_info.phase.phase_no = phase_no;
            quest_info.phase.nmq_info = net_nmq;
            quest_info.achieved = achieve_info;
            quest_info.state = _cancel ? Net.ApiCommonData.QuestState.cancelled : Net.ApiCommonData.QuestState.started ;

            quest_info.town_cd = tMapId.ToString();

            Net.QuestStoredAction.RequestParam_quest_update param = new Net.QuestStoredAction.RequestParam_quest_update();
            param.info = quest_info  ;
            _params[n] = param ;
        }
    }

    // ローカル クエスト情報から クエスト進捗リクエスト情報の構築
    // [引数] _upd_data  : クエスト情報
    // [参照] _params    : リクエスト行
    // [引数] _cancel    : 破棄
    public static void BuildQuestUpdatePhaseParam( GDSQuestConfig.QuestBase[] _upd_data,
                                                    ref Net.QuestStoredAction.RequestParam_quest_phase_update[] _params,
                                                    bool _cancel )
    {
        // Phase-only variant using the same phase_no packing as BuildQuestUpdateParam. Purpose
        // bits are added only when a base status exists, and cancel requests still carry the
        // phase.
        if( _upd_data == null || _upd_data.Length <= 0 ){ return ; }

        int num = _upd_data.Length ;
        _params = new Net.QuestStoredAction.RequestParam_quest_phase_update[num];
        for( int n=0; n<num; ++n ){
            _params[n] = new Net.QuestStoredAction.RequestParam_quest_phase_update();
            _params[n].quest_cd = (int)_upd_data[n].id ;
            _params[n].state = _cancel ? Net.ApiCommonData.QuestState.cancelled : Net.ApiCommonData.QuestState.started ;
            var base_st = PlayDataManager.QuestStatus.GetBaseStatus(_upd_data[n].id);
            if( base_st != null ){
                _params[n].phase_no = base_st.PhaseNo << 16;
                // 目的達成フラグ
                var actv_st = PlayDataManager.QuestStatus.SearchActiveStatus(_upd_data[n].id);
                if( actv_st != null ){
                    int pps_bit = 0 ;
                    for(int pps_id=0, pps_max=actv_st.GetPurposeNum(); pps_id<pps_max; ++pps_id ){
                        int _cls = actv_st.GetPurposeClear(pps_id) ? 1 : 0 ;  // 目的達成片目
                        pps_bit |= (_cls << (pps_id&31));
                    }
                    _params[n].phase_no |= pps_bit;
                }
            }
        }
    }

    // クエスト更新リクエスト情報のセットアップ
    public static void BuildQuestCompleteParam( GDSQuestConfig.QuestBase _quest, ref Net.QuestStoredAction.RequestParam_quest_complete _param )
    {
        if( _quest == null || _param == null ){ return ; }
        _param.type = (Net.ApiCommonData.QuestType)_quest.category ;
        _param.quest_cd = _quest.id.ToString() ;

        GDSQuestConfig.Npc cfg_npc = _quest.SearchNpc( GDSQuestConfig.NPC_TYPE.REQUEST );
        if( cfg_npc != null ){
            _param.requester_cd = (int)cfg_npc.chara_id;
        }

        Net.ApiCommonData.QuestPurpose[]    achieve_info = null;
        BuildQuestAchieve( _quest, 0, ref achieve_info ) ;
        _param.achievement  = achieve_info ;
        // 信用度
        if(_quest.category == GDSQuestConfig.CATEGORY.RANDOM)
        {
            var rnd_stat = PlayDataManager.QuestStatus.GetRandomStatus(_quest.id);
            if (rnd_stat != null)
            {
                // Reputation = max(0, rank − 1) × 5 + 1; rank 1 gives 1, rank 3 gives 11, rank 0
                // gives 1. Left unset when there is no random status.
                _param.reputation = (Mathf.Max(0, rnd_stat.rank - 1) * 5) + 1;
            }
        }

        Net.ApiCommonData.QuestBonus[]  reward_info = null;
        Net.ApiCommonData.QuestBonus[]  bonus_info = null;
        if( _quest.category == GDSQuestConfig.CATEGORY.RANDOM ){
            // RANDOM quests must be GDDQuestStatus.ActiveQuest instances; otherwise the cast gives
            // null and both BuildQuestReward calls return without setting anything.
            GDDQuestStatus.ActiveQuest arand = _quest as GDDQuestStatus.ActiveQuest ;
            BuildQuestReward( arand, ref reward_info, true ) ;
            BuildQuestReward( arand, ref bonus_info,  false ) ;
        }else{
            // Non-random quests send all rewards, and bonus stays null.
            BuildQuestReward( _quest, ref reward_info ) ;
        }
        _param.reward   = reward_info ;
        _param.bonus    = bonus_info ;
    }

    // クエスト進捗リクエスト情報にキャラ画面の状況を書き込む
    // [引数] _request : リクエスト情報
    // [参照] _status  : キャラ画面情報
    public static void BuildQuestUpdateRequestParam( Net.QuestStoredAction.RequestParam_quest_update _request, ref Net.ApiCommonData.QuestStatus _status ){
        // Finds the status entry with the same quest code by linear search; with no match the
        // request is left unchanged.
        if( _request == null || _status.quest_info_list == null ){ return ; }
        int n = 0;
        for( n=0; n<_status.quest_info_list.Length; ++n ){
            if( _status.quest_info_list[n].quest_cd == _request.info.quest_cd ){
                break ;
            }
        }
        if( n >= _status.quest_info_list.Length ){ return ; }

        // Metadata is overwritten from the stored status so the update request matches what the
        // server last reported.
        _request.info.clear_count           = _status.quest_info_list[n].clear_count;
        _request.info.type                  = _status.quest_info_list[n].type;
        _request.info.quest_type            = _status.quest_info_list[n].quest_type;
        _request.info.quest_destination     = _status.quest_info_list[n].quest_destination;
        _request.info.combat_level          = _status.quest_info_list[n].combat_level;
        _request.info.town_cd               = _status.quest_info_list[n].town_cd;
        if( _request.info.phase.nmq_info != null && _status.quest_info_list[n].phase.nmq_info != null )
        {
            _request.info.phase.nmq_info.fame_level        = _status.quest_info_list[n].phase.nmq_info.fame_level; //状態確認送信で上げられた値をコンティニューで対戦送信する際に丸めないようにするためにセット


        }

        // ステップ 目的 達成数
        if( _status.quest_info_list[n].to_defeat != null ){
            // Purpose arrays are rebuilt fresh and filled element by element with
            // QuestPurpose.Copy, so the request does not share the status arrays.
            _request.info.to_defeat = new Net.ApiCommonData.QuestPurpose[_status.quest_info_list[n].to_defeat.Length];
            for( int i=0; i<_request.info.to_defeat.Length; ++i ){
                Net.ApiCommonData.QuestPurpose.Copy( ref _request.info.to_defeat[i], ref _status.quest_info_list[n].to_defeat[i] ) ;
            }
        }
        // 依頼 目的 達成数
        if( _status.quest_info_list[n].quest_goal != null ){
            _request.info.quest_goal  = new Net.ApiCommonData.QuestPurpose[_status.quest_info_list[n].quest_goal.Length];
            for( int i=0; i<_request.info.quest_goal.Length; ++i ){
                Net.ApiCommonData.QuestPurpose.Copy( ref _request.info.quest_goal[i], ref _status.quest_info_list[n].quest_goal[i] ) ;
            }
        }
        //  スキル レベル
        if( _status.quest_info_list[n].skill_level != null ){
            _request.info.skill_level = new Net.ApiCommonData.QuestSkillInfo[_status.quest_info_list[n].skill_level.Length];
            for( int i=0; i<_request.info.skill_level.Length; ++i ){
                // Skill levels are copied field by field into a new array.
                _request.info.skill_level[i].type  = _status.quest_info_list[n].skill_level[i].type;
                _request.info.skill_level[i].level = _status.quest_info_list[n].skill_level[i].level;
            }
        }
    }

    //--------------------------------------
    // プリンセス 関連
    //--------------------------------------
    public static void PrincessNetInfoToLocalStatus( Net.ApiCommonData.PrincessInfo _net_info, GDDPlayerData.PrincessStatus _local_status ){
        // Marks the princess revived and copies level and points. The used command list is rebuilt
        // from scratch by converting each command id to an index; null or empty commands leave it
        // empty.
        if( _local_status == null ){ return ; }

        _local_status.is_revive = true ;
        _local_status.flv   = _net_info.flv;
        _local_status.fp    = _net_info.fp ;
        _local_status.com   = _net_info.com ;
        _local_status.ClearUsedCommandList();
        if( _net_info.commands != null && _net_info.commands.Length > 0 ){
            foreach(uint cmd_id in _net_info.commands){
                _local_status.AddUsedCommandList( Net.ApiCommonData.DataUtil.PrincessCommandIdToIdx(cmd_id));
            }
        }
    }

    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // 依頼ポイント送信用依頼ポイント加算情報から敵討伐情報作成
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    public static bool ConvClientContextEnemyDefeatInfo( ref Net.ApiCommonData.EnemyDefeatInfo[] _enemy_hunt ){
        // Returns false if the hunt table is null, or true with a null output when it is empty.
        // Otherwise it builds one entry per enemy: the id as a decimal string and the count read
        // through Value. Entries follow dictionary enumeration order.
        Dictionary<uint, Crypt.cuint> cln_enemy_hunt_num = PlayDataManager.PlayerData.HuntEnemyNum ;
        if(cln_enemy_hunt_num == null){ return false ; }
        if(cln_enemy_hunt_num.Count <= 0){ _enemy_hunt = null ; return true ; }         // 持っていない、は例外処理
        _enemy_hunt = new Net.ApiCommonData.EnemyDefeatInfo[cln_enemy_hunt_num.Count] ;  // 確保
        int hunt_cnt = 0;
        foreach(KeyValuePair<uint, Crypt.cuint > enemy_hunt in cln_enemy_hunt_num){
            _enemy_hunt[hunt_cnt].enemy_id = enemy_hunt.Key.ToString() ;
            _enemy_hunt[hunt_cnt].enemy_count = (int)enemy_hunt.Value.Value ;
            ++hunt_cnt;
        }
        return true ;
    }


    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // 鑑定ポイント送信用納品情報から納品情報作成
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    public static bool ConvClientContextProductInfo( ref Net.ApiCommonData.ProductInfo[] _product ){
        // Same pattern as the hunt conversion: false for a null table, null output for an empty
        // one, otherwise one entry per recipe in enumeration order.
        Dictionary<int, Crypt.cint> cln_product = PlayDataManager.PlayerData.ProductNum ;
        if(cln_product == null){ return false ; }
        if(cln_product.Count <= 0){ _product = null ; return true ; }                   // 持っていない、は例外処理
        _product = new Net.ApiCommonData.ProductInfo[cln_product.Count] ;  // 確保
        int cnt = 0;
        foreach(KeyValuePair<int, Crypt.cint > product_info in cln_product){
            _product[cnt].recipe_id = product_info.Key ;
            _product[cnt].product_count = product_info.Value.Value ;
            ++cnt;
        }
        return true ;
    }

    // 同期取得フラグチェック
    public static bool IsSvGameDataSync(NetTask.GameDataType _type, uint _sync_flag)
    {
        // Bit n of _sync_flag corresponds to GameDataType value n; e.g. type 3 with flag 0b1010
        // gives true because bit 3 (value 8) is set.
        return (((int)_sync_flag & (1 << (int)_type)) != 0);
    }

    // エラーコードのシステムテキストを取得する
    // [引数] NetErrorCode.ErrorCode : エラーコード
    public static string GetErroCodeSystemText( NetErrorCode.ErrorCode _error_code )
    {
        // Returns an empty string when the code has no info entry or the text lookup comes back
        // empty.
        string result_text = string.Empty ;

        NetErrorCode.ErrorCodeInfo err_info = NetErrorCode.GetErrorInfo( _error_code ) ;
        if( err_info != null ){
            string system_text = GameDataManager.SystemText.SearchTextString( ErrorCodeSystemTxt_ID, err_info.show_system_text_id ) ;
            if( !string.IsNullOrEmpty( system_text ) ){
                result_text = system_text ;
            }
        }
        
        return result_text ;
    }
    public static NetErrorCode.ErrorResponseType GetErrorResponseType( NetErrorCode.ErrorCode _error_code )
    {
        NetErrorCode.ErrorCodeInfo err_info = NetErrorCode.GetErrorInfo( _error_code ) ;
        // Unknown codes map to ErrorResponseType.None.
        return (err_info != null) ? err_info.response_type : NetErrorCode.ErrorResponseType.None ; 
    }

    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // アセット再取得した直後に行うネットワーク系へのリクエスト行の処理
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    // ////////////////////////
    public static void UpdateNetworkSystemDataOnAssetUpdated()
    {
        // After assets are re-downloaded, records the current asset version and raises three
        // update flags, then saves at once so they persist.
        GDDNetworkSystemData netStatus = PlayDataManager.NetworkSystemData ;
        netStatus.downloadVersion           = Net.AssetDownloader.CurrentAssetVersion;
        netStatus.updatedAssetReBattle      = true;
        netStatus.updatedAssetEquipment     = true;
        netStatus.updatedAssetQuest         = true;
        netStatus.Save();
    }
}
