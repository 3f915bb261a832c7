/*
 * Loads the quest master data from a tag script and drives quest progress against the player's
 * quest status. Build clears the old data, creates a temporary build buffer, and lets
 * ScriptInterpreter call the static tag handlers listed in s_tag. Each QUEST_INFO tag creates a
 * quest, and later tags attach conditions, NPCs, phases, purposes, commands and rewards to the
 * most recently created quest, phase or purpose. At runtime, game events call UpdatePhase or
 * SearchUpdatePhase with a purpose type and boxed parameters; these walk the active quest
 * statuses, test each uncleared purpose of the current phase through CanClearPurpose, advance key
 * sets and phases, run command lists and then refresh every quest's open state. Random quests are
 * assembled at runtime by CreateRandomQuest and looked up in play data rather than in m_QuestList.
 * The remaining members answer UI questions: which quest an NPC offers, title and summary text,
 * drop items, restart spots and the story progress name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GDSQuestConfig : GDSBase
{
    /// <summary>
    /// Each key purpose set built by QUEST_INFO_PHASE_PPS is an array of this length, and KeyPpsCnt
    /// indexes into it, so one script key set can hold at most three purposes; unused slots stay
    /// null and are skipped by readers.
    /// </summary>
    public const int KEY_PURPOSE_MAX = 3;

    //============================================================
    // クエストカテゴリ
    //------------------------------------------------------------
    public enum CATEGORY
    {
        /// <summary>
        /// Values line up with the leading digit of a quest ID: GetCatergory divides the ID by
        /// 10000000, so 20300015 gives 2, which is NORMAL.
        /// </summary>
        NONE = 0,       // 未設定
        STORY,          // ストーリークエスト
        NORMAL,         // 通常クエスト
        RANDOM,         // ランダムクエスト
        /// <summary>
        /// NUM shares the value of RANDOM, the highest category, so it names the last valid value
        /// rather than one past it.
        /// </summary>
        NUM = RANDOM
    }

    // クエストタイプ
    public enum TYPE
    {
        /// <summary>
        /// Values match the two digits GetQuestType extracts as (id / 100000) % 100; for 20300015
        /// that is 203 % 100 = 3, HUNT. The first five values also equal the first five PPS_TYPE
        /// values, which CreateRandomQuest relies on when it casts a purpose type to a quest type.
        /// </summary>
        NONE = 0,           // 未設定
        OBTAIN_HUNT,        // 依頼達成（交易[討伐報酬]）
        OBTAIN,             // 依頼達成（交易）
        HUNT,               // 依頼達成（掃討）
        PRODUCT,            // 依頼達成（製作）
        TRANSPORT,          // 配送
    }

    /// <summary>
    /// OBTAIN through DAIMASEKI are consecutive from DATA_TOP, and SetPurposeSummaryText subtracts
    /// DATA_TOP to index TEXT_ID_PPS_SUMMARY: OBTAIN gives 0, HUNT 1, and DAIMASEKI 6, matching the
    /// seven summary text IDs, so inserting or reordering entries here shifts that mapping.
    /// </summary>
    public enum SHOW_TYPE
    {
        UNKNOWN = 0,
        OBTAIN = 1,

        DATA_TOP = OBTAIN,
        HUNT,
        PRODUCT,
        TRANSPORT,
        CLEAR,
        POPULAR,

        DAIMASEKI,

        // 呼び出し側の別名
        NONE = UNKNOWN, INVALID = UNKNOWN, REPORT = CLEAR,
    }
    
    /// <summary>
    /// Each BGN/END alias pair brackets a contiguous block (production 3 to 6, gathering 7 to 10,
    /// jobs 11 to 18), so a value can be tested against a whole group with a range check; the TYPE_
    /// values follow after the job block.
    /// </summary>
    public enum ACCEPT_COND_TYPE
    {
        NONE = 0,
        ANY_JOB = 1,
        FAME = 2,
        PRODUCT_IRON_SMITH = 3,
        PRODUCT_ALCHEMY = 4,
        PRODUCT_CRAFT = 5,
        PRODUCT_MAGIC_SMITH = 6,
        PRODUCT_BGN = PRODUCT_IRON_SMITH,
        PRODUCT_END = PRODUCT_MAGIC_SMITH,
        PICK_CUT = 7,
        PICK_MINE = 8,
        PICK_DIG = 9,
        PICK_MAGIC_SHINE = 10,
        PICK_BGN = PICK_CUT,
        PICK_END = PICK_MAGIC_SHINE,
        JOB_SOLDIER = 11,
        JOB_MAGE = 12,
        JOB_THIEF = 13,
        JOB_BARD = 14,
        JOB_KNIGHT = 15,
        JOB_SORCERER = 16,
        JOB_TAMER = 17,
        JOB_PROPHET = 18,
        JOB_BGN = JOB_SOLDIER,
        JOB_END = JOB_PROPHET,
        TYPE_PRODUCT = 19,
        TYPE_PICK = 20,
        TYPE_JOB = 21,
    }
    //============================================================


    //============================================================
    // 依頼者・メンバータイプ
    //------------------------------------------------------------
    public enum NPC_TYPE
    {
        /// <summary>
        /// Npc.TalkerType adds 2 to this value, so REQUEST (1) maps to talker type 3 and REPORTED
        /// (7) to 9; this order has to stay in step with GDSTalkText.TALKER_TYPE.
        /// </summary>
        NONE = 0,               // 未設定
        REQUEST,                // 依頼者
        MEMBER1,                // メンバー1
        MEMBER2,                // メンバー2
        MEMBER3,                // メンバー3
        MEMBER4,                // メンバー4
        MEMBER5,                // メンバー5
        REPORTED,               // 報告先
    }
    //============================================================


    //============================================================
    // 目的タイプ
    //------------------------------------------------------------
    public enum PPS_TYPE
    {
        /// <summary>
        /// The four BTL_*_ENC entries sit exactly four places after BTL_BGN, BTL_END, BTL_WIN and
        /// BTL_LOSE in the same order; SetupQuestInfoPhasePps subtracts that distance to turn a
        /// parsed _ENC type into its plain battle type, so both blocks must keep their length and
        /// order.
        /// </summary>
        NONE = 0,               // 未設定
        
        // 収集(戦闘終了＋アイテム)：第1,2引数：アイテムID、必要個数、第3,4，5引数：戦闘エンカウント
        OBTAIN_HUNT,

        // 入手(所持数直接参照)：第1,2引数：アイテムID、必要個数
        OBTAIN,

        // 討伐(戦闘終了)：第1,2引数：敵ID、必要回数、第3引数：出現マップID
        HUNT,

        // 製作(所持数直接参照)：第1,2引数：アイテムID、必要個数
        PRODUCT,

        // 配達(マップ訪問)：マップID
        TRANSPORT,

        // 全開放エリア／マップへの訪問：マップID
        PRE_MAP_VISIT,

        // 追加訪問（到達対象）エリア／マップへの訪問：マップID
        MAP_VISIT,

        // 追加訪問（ポイント対象）エリア／マップへの訪問：マップID
        POINT_VISIT,

        // ダンジョンルート指定進入：ダンジョンID、ルートNo
        DGN_ROOT_SEL_IN,

        // ダンジョンルート進入：ダンジョンID、ルートID
        DGN_ROOT_IN,

        // 依頼者話しかける：依頼者ID
        QUEST_TALK,

        // 戦闘開始：戦闘ID
        BTL_BGN,

        // 戦闘終了（苦節除く）：戦闘ID
        BTL_END,

        // 戦闘勝利（苦節除く）：戦闘ID
        BTL_WIN,

        // 戦闘敗退（苦節除く）：戦闘Id
        BTL_LOSE,

        // 戦闘開始：Encount文字列
        BTL_BGN_ENC,

        // 戦闘終了（苦節除く）：Encount文字列
        BTL_END_ENC,

        // 戦闘勝利（苦節除く）：Encount文字列
        BTL_WIN_ENC,

        // 戦闘敗退（苦節除く）：Encount文字列
        BTL_LOSE_ENC,

        // 敵HP条件：第1引数：N%以下、第2引数：条件敵ID
        HP_UNDER_ENM,

        // メンバーHP条件：第1引数：N%以下
        HP_UNDER_PTY,

        // 敵orメンバーHP条件：第1引数：N%以下
        HP_UNDER_EITHER,

        // 魔石使用操作：第1引数：魔石Lv
        USE_DAIMASEKI,

        // ダンジョンボス戦闘開始前遭遇：ダンジョンエリアID、強さ
        PRE_DGN_BOSS_BTL,

        // 報告
        REPORT,

        // 強制到達：汎用的な条件（主にストーリー）
        FORCE_ACHIEVE,

        // 更新条件
        UPDATE,

        /// <summary>
        /// For PARTY, rank and param_val both read slot 1, and map_id reads slot 0. For DGN_CLEAR,
        /// rank reads slot 1 and param_val reads slot 2.
        /// </summary>
        PARTY,              // パーティ数が条件に達した。第1引数(param_id)：マップID、第2引数(rank)：人数
        POPULAR,            // 人気スポット条件をクリア。第1引数(param_id)：スポットID、第2引数(rank)：レベル
        QUEST_CLEAR,        // クエストをクリアした。第1引数(param_id)：クリア対象クエストID、第2引数(chara_id)：クエストを依頼したキャラのID
        DGN_CLEAR,          // ダンジョンをクリア。第1引数(param_id)：マップID、第2(rank)、第3(val)
    }
    //============================================================

    //============================================================
    // 報酬タイプ
    //------------------------------------------------------------
    public enum REWARD_TYPE
    {
        /// <summary>
        /// GetReward in this class acts only on ITEM entries; CreateRandomQuest records the money
        /// amount of a random quest as a MONEY entry.
        /// </summary>
        NONE = 0,       // 未設定
        MONEY,          // ゴールド
        ITEM,           // アイテム
        GUILD_MONEY,    // ギルド資金
    }
    //============================================================

    //============================================================
    // 目的
    //------------------------------------------------------------
    public class Purpose
    {
        /// <summary>
        /// Every field of a purpose is held in a Crypt wrapper and reached through a property. The
        /// type decides how the loosely typed param slots are read by the accessors below, so the
        /// same slot can mean an item, an enemy, a map or a character depending on type.
        /// </summary>
        private Crypt.cint c_type = new Crypt.cint((int)PPS_TYPE.NONE);
        /// <summary>
        /// Map ID given directly on the purpose line. map_id falls back to it when the
        /// type-specific slot yields 0, view_map_id prefers it, and its getter is private so
        /// outside code sees only those two views.
        /// </summary>
        private Crypt.cuint c_pps_map_id = new Crypt.cuint(0u);
        /// <summary>
        /// The parser stores the script's one-based set number minus one, so a 0 in the script
        /// becomes -1 and marks an ordinary purpose; is_key tests for a value of zero or more.
        /// </summary>
        private Crypt.csbyte c_key_set_idx = new Crypt.csbyte(-1);      // 重要目的時はKeyPurpose配列のインデックス, 通常目的はマイナス値
        private Crypt.cbool c_important = new Crypt.cbool(false);       // 重要目的
        /// <summary>
        /// Quick data comes from QUEST_INFO_PHASE_PPS_QUICK or QUICK_PPS. With the default 0, a key
        /// purpose still counts as quick while a non-key purpose does not, and a negative value
        /// turns quick display off for both.
        /// </summary>
        private Crypt.csbyte c_quick_id = new Crypt.csbyte(0);          // クエストクイック情報：ID
        private Crypt.csbyte c_quick_cond_id = new Crypt.csbyte(0);     // クエストクイック情報：クリア条件ID
        private Crypt.cushort c_quick_end_phase = new Crypt.cushort(0); // クエストクイック情報：終了フェイズ
        /// <summary>
        /// When nonzero, SetPurposeSummaryText looks up text by this value with sub index 1 and
        /// shows it instead of the generated summary.
        /// </summary>
        public uint purpose_text_crc;     // 目的テキストのCRC32

        /// <summary>
        /// The slots actually hold Crypt.cint, Crypt.cfloat or Crypt.cuint objects, and each getter
        /// casts to one wrapper type, so reading a slot with the getter for another type throws
        /// InvalidCastException.
        /// </summary>
        public object[] param;  // int, float, uint
        /// <summary>
        /// Encoded expression from GDSExpression.Decode. _UpdatePhase skips the purpose when this
        /// evaluates successfully and yields false.
        /// </summary>
        public byte[] need_cond;                // 前提条件
        /// <summary>
        /// _UpdatePhase runs these through RunCmdScript when the purpose clears outside check-only
        /// mode, and adds their count to UpdateData.run_cmd_num.
        /// </summary>
        public GDSRunCmd.CallInfo[] cmd_list;   // 目的「達成時」に実行するコマンド

        //------------------------------------------------------------
        public PPS_TYPE type
        {
            get { return (PPS_TYPE)c_type.Value; }
            set { c_type.Value = (int)value; }
        }
        //------------------------------------------------------------
        public uint pps_map_id
        {
            private get { return c_pps_map_id.Value; }
            set { c_pps_map_id.Value = value; }
        }
        //------------------------------------------------------------
        public sbyte key_set_idx
        {
            get { return c_key_set_idx.Value; }
            set { c_key_set_idx.Value = value; }
        }
        //------------------------------------------------------------
        public bool important
        {
            get { return c_important.Value; }
            set { c_important.Value = value; }
        }
        //------------------------------------------------------------
        public sbyte quick_id
        {
            get { return c_quick_id.Value; }
            set { c_quick_id.Value = value; }
        }
        //------------------------------------------------------------
        public sbyte quick_cond_id
        {
            get { return c_quick_cond_id.Value; }
            set { c_quick_cond_id.Value = value; }
        }
        //------------------------------------------------------------
        public ushort quick_end_phase
        {
            get { return c_quick_end_phase.Value; }
            set { c_quick_end_phase.Value = value; }
        }

        public bool is_quick
        {
            // Example: a key purpose with quick_id 0 gives true through the first clause; a
            // non-key purpose needs quick_id 1 or more; quick_id -1 gives false in both cases.
            get { return (is_key && (quick_id >= 0)) || (quick_id > 0); }
        }

        //------------------------------------------------------------
        public void SetupParam(int _num)
        {
            // Replaces the array and drops any earlier values; it has to run before the setters
            // and getters, which read param.Length.
            param = new System.Object[_num];
        }
        //------------------------------------------------------------
        private bool IsExistParam(int _idx)
        {
            // A slot counts as present when it lies inside the array and a setter has filled it;
            // unfilled slots read back as 0 or 0.0f through the getters.
            return ((param.Length > _idx) && (param[_idx] != null));
        }
        //------------------------------------------------------------
        public int GetParamInt(int _idx)
        {
            // Example: a HUNT purpose parsed with three values has no slot 3, so GetParamInt(3)
            // returns 0 and rank reports 0.
            return IsExistParam(_idx) ? ((Crypt.cint)param[_idx]).Value : 0;
        }
        //------------------------------------------------------------
        public float GetParamFloat(int _idx)
        {
            return IsExistParam(_idx) ? ((Crypt.cfloat)param[_idx]).Value : 0.0f;
        }
        //------------------------------------------------------------
        public uint GetParamCRC32(int _idx)
        {
            // Reads a cuint slot, which only SetParamString writes.
            return IsExistParam(_idx) ? ((Crypt.cuint)param[_idx]).Value : 0u;
        }
        //------------------------------------------------------------
        public int GetParamNum()
        {
            // Counts allocated slots, including any that no setter has filled.
            return param.Length;
        }
        //------------------------------------------------------------
        public void SetParamInt(int _idx, int _param)
        {
            // An index at or past the end is ignored without error, so a purpose set up with fewer
            // slots loses the extra values.
            if (param.Length > _idx)
            {
                param[_idx] = new Crypt.cint(_param);
            }
        }
        //------------------------------------------------------------
        public void SetParamFloat(int _idx, float _param)
        {
            if (param.Length > _idx)
            {
                param[_idx] = new Crypt.cfloat(_param);
            }
        }
        //------------------------------------------------------------
        public void SetParamString(int _idx, string _param)
        {
            if (param.Length > _idx)
            {
                // Only the CRC32 of the string is kept, as a cuint, so the text itself cannot be
                // read back.
                param[_idx] = new Crypt.cuint(CRC.CRC32(_param));
            }
        }

        // 対象アイテムID
        public uint item_id
        {
            get
            {
                // For the five collection and delivery types, slot 0 holds the item ID; every
                // other type yields 0. The int is cast to uint, so a negative slot value becomes a
                // large ID.
                switch (type)
                {
                    case PPS_TYPE.OBTAIN_HUNT:
                    case PPS_TYPE.OBTAIN:
                    case PPS_TYPE.HUNT:
                    case PPS_TYPE.PRODUCT:
                    case PPS_TYPE.TRANSPORT:
                        return (uint)GetParamInt(0);
                }
                return 0u;
            }
        }

        //------------------------------------------------------------
        public uint enemy_id
        {
            get
            {
                // The enemy ID sits in a different slot per type: slot 2 for OBTAIN_HUNT, slot 0
                // for HUNT and slot 1 for the enemy HP conditions.
                switch (type)
                {
                    case PPS_TYPE.OBTAIN_HUNT:
                        return (uint)GetParamInt(2);
                    case PPS_TYPE.HUNT:
                        return (uint)GetParamInt(0);
                    case PPS_TYPE.HP_UNDER_ENM:
                    case PPS_TYPE.HP_UNDER_EITHER:
                        return (uint)GetParamInt(1);
                    default:
                        return 0u;
                }
            }
        }
        //------------------------------------------------------------
        public uint chara_id
        {
            get
            {
                // TRANSPORT keeps the character in slot 2, REPORT and QUEST_CLEAR in slot 1. Other
                // types fall through to enemy_id, so for HUNT this returns the enemy ID, which
                // IsTransportThisCharaQuest then compares against an NPC character ID.
                switch (type)
                {
                    case PPS_TYPE.TRANSPORT:
                        return (uint)GetParamInt(2);
                    case PPS_TYPE.REPORT:
                    case PPS_TYPE.QUEST_CLEAR:
                        return (uint)GetParamInt(1);
                    default:
                        return enemy_id;
                }
            }
        }
        //------------------------------------------------------------
        public uint param_val
        {
            get
            {
                // This is the required count. TRANSPORT is fixed at 1, matching the
                // UpdateKeyCount(1, ..., 1) call in CanClearPurpose, and DGN_CLEAR reads slot 2.
                // Types not listed give 0.
                switch (type)
                {
                    case PPS_TYPE.OBTAIN_HUNT:
                    case PPS_TYPE.OBTAIN:
                    case PPS_TYPE.HUNT:
                    case PPS_TYPE.PRODUCT:
                    case PPS_TYPE.PARTY:
                        return (uint)GetParamInt(1);
                    case PPS_TYPE.DGN_CLEAR:
                        return (uint)GetParamInt(2);
                    case PPS_TYPE.TRANSPORT:
                        return 1u;
                    default:
                        return 0u;
                }
            }
        }
        //------------------------------------------------------------
        public float param_valf
        {
            get
            {
                // The HP threshold comes from slot 0 and needs to have been stored with
                // SetParamFloat; the parser does this when the script argument is a FLOAT.
                switch (type)
                {
                    case PPS_TYPE.HP_UNDER_ENM:
                    case PPS_TYPE.HP_UNDER_PTY:
                    case PPS_TYPE.HP_UNDER_EITHER:
                        return (float)GetParamFloat(0);
                    default:
                        return 0.0f;
                }
            }
        }
        //------------------------------------------------------------
        public uint map_id
        {
            get
            {
                // A type-specific slot is tried first, with pps_map_id as the fallback when it
                // yields 0. Example: a HUNT purpose whose slot 2 is 0 and whose pps_map_id is 500
                // returns 500. OBTAIN returns the item's obtain map directly and skips the
                // fallback, and the BTL_ types ask GDSEncountConfig for the location of the
                // encounter built from slots 0 and 1.
                uint map_id = 0u;
                switch (type)
                {
                    case PPS_TYPE.OBTAIN_HUNT:
                        map_id = (uint)GetParamInt(3);
                        break;
                    case PPS_TYPE.OBTAIN:
                        return GetMapIDObtain();
                    case PPS_TYPE.HUNT:
                        map_id = (uint)GetParamInt(2);
                        break;
                    case PPS_TYPE.TRANSPORT:
                    case PPS_TYPE.USE_DAIMASEKI:
                        map_id = (uint)GetParamInt(1);
                        break;
                    case PPS_TYPE.PRE_MAP_VISIT:
                    case PPS_TYPE.MAP_VISIT:
                    case PPS_TYPE.POINT_VISIT:
                    case PPS_TYPE.DGN_ROOT_SEL_IN:
                    case PPS_TYPE.DGN_ROOT_IN:
                    case PPS_TYPE.REPORT:
                    case PPS_TYPE.PARTY:
                    case PPS_TYPE.DGN_CLEAR:
                        map_id = (uint)GetParamInt(0);
                        break;
                    case PPS_TYPE.BTL_BGN:
                    case PPS_TYPE.BTL_END:
                    case PPS_TYPE.BTL_WIN:
                    case PPS_TYPE.BTL_LOSE:
                        map_id = GDSEncountConfig.GetEncountLocationID(encount_id);
                        break;
                }
                if (map_id == 0u)
                {
                    map_id = pps_map_id;
                }
                return map_id;
            }
        }

        public uint view_map_id
        {
            get
            {
                // The priority is the reverse of map_id: the explicit script map wins for display,
                // and the type-specific map is used only when no script map is set.
                uint map_id = pps_map_id;
                if (map_id == 0u)
                {
                    map_id = this.map_id;
                }
                return map_id;
            }
        }

        //------------------------------------------------------------
        public int rank
        {
            get
            {
                // The rank comes from a per-type slot. OBTAIN takes map_rank from the item's
                // obtain info, the BTL_ types take the encounter location level, and USE_DAIMASEKI
                // reads slot 0, the stone level.
                switch (type)
                {
                    case PPS_TYPE.OBTAIN_HUNT:
                        return GetParamInt(4);
                    case PPS_TYPE.OBTAIN:
                        return GetRankObtain();
                    case PPS_TYPE.HUNT:
                        return GetParamInt(3);
                    case PPS_TYPE.DGN_ROOT_SEL_IN:
                    case PPS_TYPE.DGN_ROOT_IN:
                    case PPS_TYPE.PRE_DGN_BOSS_BTL:
                    case PPS_TYPE.PARTY:
                    case PPS_TYPE.POPULAR:
                    case PPS_TYPE.DGN_CLEAR:
                        return GetParamInt(1);
                    case PPS_TYPE.BTL_BGN:
                    case PPS_TYPE.BTL_END:
                    case PPS_TYPE.BTL_WIN:
                    case PPS_TYPE.BTL_LOSE:
                        return GDSEncountConfig.GetEncountLocationLv(encount_id);
                    case PPS_TYPE.USE_DAIMASEKI:
                        return GetParamInt(0);
                    default:
                        return 0;
                }
            }
        }
        //------------------------------------------------------------
        public UInt16 enm_lv
        {
            // The int rank is cast to UInt16, so a rank of -1 reads as 65535.
            get { return (UInt16)rank; }
        }
        //------------------------------------------------------------
        public ulong encount_id
        {
            get
            {
                // SetupQuestInfoPhasePps converts parsed _ENC types to the plain battle types with
                // the same two-slot layout, so both groups combine slot 0 (high part) and slot 1
                // (low part) into one key.
                switch (type)
                {

                    case PPS_TYPE.BTL_BGN:
                    case PPS_TYPE.BTL_END:
                    case PPS_TYPE.BTL_WIN:
                    case PPS_TYPE.BTL_LOSE:
                        return GDSEncountConfig.EncountTable.MakeKey((uint)GetParamInt(0), (uint)GetParamInt(1));
                    case PPS_TYPE.BTL_BGN_ENC:
                    case PPS_TYPE.BTL_END_ENC:
                    case PPS_TYPE.BTL_WIN_ENC:
                    case PPS_TYPE.BTL_LOSE_ENC:
                        return GDSEncountConfig.EncountTable.MakeKey((uint)GetParamInt(0), (uint)GetParamInt(1));
                    default:
                        return 0u;
                }
            }
        }
        //------------------------------------------------------------
        public uint param_id
        {
            // For TRANSPORT, slot 1 is also what map_id reads, so CanClearPurpose compares the
            // visited map against this; every other type uses slot 0.
            get { return (type == PPS_TYPE.TRANSPORT) ? (uint)GetParamInt(1) : (uint)GetParamInt(0); }
        }
        //------------------------------------------------------------
        private int GetRankObtain()
        {
            // Returns 0 when the item is unknown or has no obtain info.
            GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(item_id);
            if (item == null || item.obtain_info == null)
            {
                return 0;
            }
            return item.obtain_info.map_rank;
        }
        //------------------------------------------------------------
        private uint GetMapIDObtain()
        {
            // Returns 0 when the item is unknown or has no obtain info, and map_id passes that 0
            // straight to its caller.
            GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(item_id);
            if (item == null || item.obtain_info == null)
            {
                return 0u;
            }
            return item.obtain_info.map_id;
        }
        //------------------------------------------------------------
        public bool is_key
        {
            get { return (key_set_idx >= 0); }
        }
        //------------------------------------------------------------
        public bool IsDeliveryPurppose
        {
            get
            {
                // SetPurposeSummaryText uses this to keep building text for delivery purposes even
                // when no destination name is found.
                return type == PPS_TYPE.OBTAIN || type == PPS_TYPE.PRODUCT;
            }
        }
        //------------------------------------------------------------
        // 目的対象名
        public string GetTargetName()
        {
            // Returns null for types not listed and when the lookup fails. HUNT looks up param_id
            // (slot 0, the enemy), POPULAR treats slot 0 as a map, and REPORT and QUEST_CLEAR use
            // chara_id (slot 1).
            string tgt_name = null;
            switch (type)
            {
                case PPS_TYPE.OBTAIN_HUNT:
                case PPS_TYPE.OBTAIN:
                case PPS_TYPE.PRODUCT:
                case PPS_TYPE.TRANSPORT:
                    GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(item_id);
                    if (item != null)
                    {
                        tgt_name = MenuUtil.GetMenuItemName(item, 0, false, 1u);
                    }
                    break;
                case PPS_TYPE.HUNT:
                    GDSCharaConfig.MonsterBase mon = GameDataManager.CharaConfig.SearchMonsterBase(param_id);
                    if (mon != null)
                    {
                        tgt_name = mon.GetName();
                    }
                    break;
                case PPS_TYPE.POPULAR:
                    GDSMapConfig.MapBase map = GameDataManager.MapConfig.SearchMapBase((uint)GetParamInt(0));
                    if (map != null)
                    {
                        tgt_name = map.GetName();
                    }
                    break;
                case PPS_TYPE.REPORT:
                case PPS_TYPE.QUEST_CLEAR:
                    GDSCharaConfig.CharaBase chara = GameDataManager.CharaConfig.SearchCharaBase(chara_id);
                    if (chara != null)
                    {
                        tgt_name = chara.GetName();
                    }
                    break;
                default:
                    return null;
            }
            return tgt_name;
        }
        //------------------------------------------------------------
        // 目的地名（マップ名）
        public string GetDestinationName(bool _use_map_base = false)
        {
            // Returns an empty string when view_map_id is not an area, town, dungeon or story
            // haunt, or when the lookup fails. _use_map_base converts the ID to its base map only
            // for the town, dungeon and story haunt branch; areas are looked up by view_map_id as
            // is.
            string dst_name = string.Empty;
            GDSMapConfig.MAP_TYPE map_type = GDSMapConfig.GetMapType(view_map_id);
            if (map_type == GDSMapConfig.MAP_TYPE.AREA)
            {
                GDSMapConfig.AreaBase area = GameDataManager.MapConfig.SearchAreaBase(view_map_id);
                if (area != null)
                {
                    dst_name = area.GetName();
                }
            }
            else if (map_type == GDSMapConfig.MAP_TYPE.TOWN || map_type == GDSMapConfig.MAP_TYPE.DUNGEON || map_type == GDSMapConfig.MAP_TYPE.STORY_HAUNT)
            {
                uint id = (_use_map_base) ? GDSMapConfig.GetMapBaseID(view_map_id) : view_map_id;
                GDSMapConfig.MapBase map = GameDataManager.MapConfig.SearchMapBase(id);
                if (map != null)
                {
                    dst_name = map.GetName();
                }
            }
            return dst_name;
        }
    }
    //============================================================

    //============================================================
    // 目的達成判定のためのデータ
    //------------------------------------------------------------
    public class UpdateData
    {
        /// <summary>
        /// quest is assigned at the end of _UpdatePhase. run_cmd_num adds up the purpose, phase end
        /// and phase begin commands run during one check, so callers can tell whether scripts were
        /// queued.
        /// </summary>
        public GDSQuestConfig.QuestBase quest;
        public uint run_cmd_num;
        public bool is_clear;               // 目的達成したか
        /// <summary>
        /// Set when an important purpose clears; in that case _UpdatePhase also reserves an Update
        /// request unless it is in check-only mode.
        /// </summary>
        public bool is_achieve_important_pps;
        public bool is_cnt;

        /// <summary>
        /// Cleared purposes go into the first list. The second list receives any purpose
        /// CanClearPurpose counted or cleared, and the multi-quest _UpdatePhase keeps an UpdateData
        /// only when at least one of the two lists is non-empty.
        /// </summary>
        private List<GDSQuestConfig.Purpose> m_clear_pps_list = new List<GDSQuestConfig.Purpose>();
        private List<GDSQuestConfig.Purpose> m_progress_pps_list = new List<GDSQuestConfig.Purpose>();

        public Purpose[] clear_pps_array
        {
            // Each read builds a new array copy of the list.
            get { return m_clear_pps_list.ToArray(); }
        }

        public Purpose[] progress_pps_array
        {
            get { return m_progress_pps_list.ToArray(); }
        }

        public void AddClearPurpose(GDSQuestConfig.Purpose _pps)
        {
            // Null purposes are dropped so the arrays hold only real entries.
            if (_pps == null) { return; }
            m_clear_pps_list.Add(_pps);
        }

        public void AddProgressPurpose(GDSQuestConfig.Purpose _pps)
        {
            if (_pps == null) { return; }
            m_progress_pps_list.Add(_pps);
        }
    }
    //============================================================

    //============================================================
    // フェイズ
    //------------------------------------------------------------
    public class Phase
    {
        /// <summary>
        /// Phase number from the script. SearchPhaseIdx matches on it, and phase 1 is not stored in
        /// a quest's phase_array (see QUEST_INFO_PHASE).
        /// </summary>
        private Crypt.cbyte c_no = new Crypt.cbyte(0);

        /// <summary>
        /// Indexes here line up with the active status's clear flags, since _UpdatePhase uses the
        /// same index i for GetPurpose and for pps_clear and SetPurposeClear.
        /// </summary>
        public Purpose[] pps_array;

        public GDSRunCmd.CallInfo[] bgn_cmd_list;
        public GDSRunCmd.CallInfo[] end_cmd_list;

        //------------------------------------------------------------
        public byte no
        {
            get { return c_no.Value; }
            set { c_no.Value = value; }
        }
        //------------------------------------------------------------
        public bool SetupPurpose(int _num, ref int _cnt)
        {
            // Allocates the array and resets the caller's counter through ref. The counter lives
            // in TmpBuildParam, so every AddPurpose for this phase needs to pass that same
            // variable; the other Setup and Add pairs follow the same pattern.
            pps_array = new Purpose[_num];
            _cnt = 0;
            return true;
        }
        //------------------------------------------------------------
        public bool AddPurpose(Purpose _info, ref int _cnt)
        {
            // Returns false when the array was never set up or is already full; slots that were
            // never filled stay null, and readers skip them.
            if (pps_array == null || _cnt >= pps_array.Length)
            {
                return false;
            }
            pps_array[_cnt++] = _info;
            return true;
        }
        //------------------------------------------------------------
        public Purpose GetPurpose(int _idx)
        {
            // Returns null past the end or before setup.
            if (pps_array == null || _idx >= pps_array.Length)
            {
                return null;
            }
            return pps_array[_idx];
        }
        //------------------------------------------------------------
        public int PurposeCnt
        {
            // Counts allocated slots, null ones included, which is the size AddActiveQuest gives
            // the clear flags.
            get { return (pps_array != null) ? pps_array.Length : 0; }
        }
    }
    //============================================================

    //============================================================
    // クエスト受注条件
    //------------------------------------------------------------
    public struct AcceptCond
    {
        private Crypt.cbyte c_type;
        private Crypt.cbyte c_lv;

        /// <summary>
        /// Creates both wrappers; QUEST_INFO_ACCEPT_COND uses this for each non-NONE type and level
        /// pair.
        /// </summary>
        public AcceptCond(ACCEPT_COND_TYPE _type, byte _lv)
        {
            c_type = new Crypt.cbyte((byte)_type);
            c_lv = new Crypt.cbyte(_lv);
        }

        public ACCEPT_COND_TYPE type
        {
            get { return (ACCEPT_COND_TYPE)c_type.Value; }
            set { c_type.Value = (byte)value; }
        }

        public byte lv
        {
            get { return c_lv.Value; }
            set { c_lv.Value = value; }
        }
    }
    //============================================================

    //============================================================
    // クエスト実行者、報告先情報
    //------------------------------------------------------------
    public class Npc
    {
        private Crypt.cbyte c_type = new Crypt.cbyte((byte)NPC_TYPE.NONE);
        private Crypt.cuint c_chara_id = new Crypt.cuint(0u);

        public NPC_TYPE type
        {
            get { return (NPC_TYPE)c_type.Value; }
            set { c_type.Value = (byte)value; }
        }

        public uint chara_id
        {
            get { return c_chara_id.Value; }
            set { c_chara_id.Value = value; }
        }

        public GDSTalkText.TALKER_TYPE TalkerType
        {
            // Example: a MEMBER1 NPC has type 2 and maps to talker type 4.
            get { return (GDSTalkText.TALKER_TYPE)((int)type + 2); }
        }
    }
    //============================================================

    //============================================================
    // 報酬
    //------------------------------------------------------------
    public class Reward
    {
        /// <summary>
        /// val is the item count for ITEM rewards (GetReward casts it to ushort) and the amount for
        /// MONEY.
        /// </summary>
        private Crypt.cbyte c_type = new Crypt.cbyte((byte)REWARD_TYPE.NONE);
        private Crypt.cuint c_item_id = new Crypt.cuint(0u);
        private Crypt.cuint c_val = new Crypt.cuint(0u);

        public REWARD_TYPE type
        {
            get { return (REWARD_TYPE)c_type.Value; }
            set { c_type.Value = (byte)value; }
        }

        public uint item_id
        {
            get { return c_item_id.Value; }
            set { c_item_id.Value = value; }
        }

        public uint val
        {
            get { return c_val.Value; }
            set { c_val.Value = value; }
        }
    }
    //============================================================

    //============================================================
    // クエスト
    //------------------------------------------------------------
    public class QuestBase
    {
        /// <summary>
        /// The ID packs category, type and number as built by CreateQuestID; category, type and
        /// quest_no decode it on each read.
        /// </summary>
        public Crypt.cuint c_id = new Crypt.cuint(0u);
        public Crypt.cstring c_title_text_id = new Crypt.cstring(null);
        public Crypt.cuint c_map_id = new Crypt.cuint(0u);

        public Npc[] npc_array;
        public Reward[] reward_array;
        public Phase[] phase_array;

        /// <summary>
        /// The outer index is the key set (script set number minus one), which the active status
        /// walks in order through key_pps_set_idx. Parsed quests pad each set to KEY_PURPOSE_MAX
        /// with nulls, while a random quest has one set sized to its purpose count.
        /// </summary>
        public Purpose[][] key_pps_array;   // 大元は最大3個
        /// <summary>
        /// Filled by SetKeyPurpose with the count of non-null entries in each set.
        /// </summary>
        public byte[] key_pps_num_array;    // 必要な重要目的数
        /// <summary>
        /// Cached by GetTitleText on first successful lookup and kept for later calls.
        /// </summary>
        private GDSText.Text title_text;    // menu_record 用

        /// <summary>
        /// Holds zero to two entries for parsed quests, and one for a random quest that needs a job
        /// level.
        /// </summary>
        public AcceptCond[] accept_cond;    // クエスト受注条件

        //------------------------------------------------------------
        public uint id
        {
            get { return c_id.Value; }
            set { c_id.Value = value; }
        }
        //------------------------------------------------------------
        public string title_text_id
        {
            get { return c_title_text_id.Value; }
            set { c_title_text_id.Value = value; }
        }
        //------------------------------------------------------------
        public uint map_id
        {
            get { return c_map_id.Value; }
            set { c_map_id.Value = value; }
        }

        //------------------------------------------------------------
        public int key
        {
            // m_QuestList is keyed by this int, and SearchQuestConfig looks quests up with the
            // same (int) cast.
            get { return (int)id; }
        }
        //------------------------------------------------------------
        public CATEGORY category
        {
            get { return GetCatergory(id); }
        }
        //------------------------------------------------------------
        public TYPE type
        {
            get { return GetQuestType(id); }
        }
        //------------------------------------------------------------
        public uint quest_no
        {
            get { return QuestNo(id); }
        }
        //------------------------------------------------------------
        // 専用メッセージあるかどうか
        public bool IsNoMsgQuest
        {
            // Random quests have no dedicated text, so GetTitleText builds their titles from the
            // target name.
            get { return (category == CATEGORY.RANDOM); }
        }
        //------------------------------------------------------------
        // 配達タイプ
        public bool IsDeliveryQuest
        {
            get
            {
                return (type == TYPE.OBTAIN || type == TYPE.PRODUCT);
            }
        }
        //------------------------------------------------------------
        public bool IsSeriesQuest
        {
            // True when the quest has more than one key set, which means its key purposes are
            // cleared in stages.
            get { return (key_pps_array != null) && (key_pps_array.Length > 1); }
        }

        //------------------------------------------------------------
        public bool CanCustomMessage
        {
            get
            {
                return !(GetCatergory(id) == CATEGORY.RANDOM);
            }
        }

        //------------------------------------------------------------
        public string GetTitleText()
        {
            // Random quests read the first key purpose of set 0, so key_pps_array has to be filled
            // first; CreateRandomQuest does this. Quest types other than the four handled leave
            // the title null. Other quests look up their title text once and cache it; a failed
            // lookup returns null without caching, so the search is repeated on the next call.
            string title = null;
            if (IsNoMsgQuest)
            {
                if (this.type == GDSQuestConfig.TYPE.HUNT)
                {
                    // 「<<モンスター名>>掃討クエスト」
                    GDSCharaConfig.MonsterBase mon_base = GameDataManager.CharaConfig.SearchMonsterBase(key_pps_array[0][0].param_id);
                    if (mon_base != null)
                    {
                        title = mon_base.GetName() + GameDataManager.SystemText.SearchTextString("quest_card_random_title_hunt");
                    }
                }
                else if (this.type == GDSQuestConfig.TYPE.OBTAIN || this.type == GDSQuestConfig.TYPE.OBTAIN_HUNT)
                {
                    // 「<<アイテム名>>収集クエスト」
                    GDSItemConfig.BaseInfo item_base = GameDataManager.ItemConfig.SearchAll(key_pps_array[0][0].param_id);
                    if (item_base != null)
                    {
                        title = item_base.GetName() + GameDataManager.SystemText.SearchTextString("quest_card_random_title_obtain");
                    }
                }
                else if (this.type == GDSQuestConfig.TYPE.PRODUCT)
                {
                    // 「<<アイテム名>>製作クエスト」
                    GDSItemConfig.BaseInfo item_base = GameDataManager.ItemConfig.SearchAll(key_pps_array[0][0].param_id);
                    if (item_base != null)
                    {
                        title = item_base.GetName() + GameDataManager.SystemText.SearchTextString("quest_card_random_title_product");
                    }
                }
                else if (this.type == GDSQuestConfig.TYPE.TRANSPORT)
                {
                    // 「<<依頼者名>>からの配送クエスト」
                    GDSQuestConfig.Npc request_npc = SearchNpc(NPC_TYPE.REQUEST);
                    if (request_npc != null)
                    {
                        GDSCharaConfig.CharaBase chara = GameDataManager.CharaConfig.SearchCharaBase(request_npc.chara_id);
                        if (chara != null)
                        {
                            title = chara.GetName() + GameDataManager.SystemText.SearchTextString("quest_card_random_title_transport");
                        }
                    }
               }
            }
            else
            {   // 通常テキスト
                if (title_text == null)
                {   // 初回参照時に検索
                    string text_id = this.title_text_id;
                    if (string.IsNullOrEmpty(text_id))
                    {
                        // The ID is zero-padded to nine digits, the same text as GetQuestTextID
                        // gives: 20300015 becomes "name_020300015".
                        text_id = "name_" + id.ToString("000000000");
                    }
                    title_text = GameDataManager.QuestText.SearchText(text_id);
                    if (title_text == null)
                    {
                        return null;
                    }
                }
                title = title_text.m_text;
            }
            return title;
        }

        //------------------------------------------------------------
        /// 追加目的テキストを取得
        public string GetExtraPurposeText(int _idx)
        {
            // Only sub indexes 0 to 2 are looked up; others return an empty string. The text ID
            // uses the same nine-digit padding, for example "pps_020300015".
            if (_idx < 0 || _idx >= 3)
            {
                return string.Empty;
            }
            return GameDataManager.QuestText.SearchTextString("pps_" + id.ToString("D9"), _idx);
        }

        //------------------------------------------------------------
        public bool SetupNpc(int _num, ref int _cnt)
        {
            // Allocates the NPC array and resets the shared counter, the same pattern as
            // Phase.SetupPurpose.
            npc_array = new Npc[_num];
            _cnt = 0;
            return true;
        }
        //------------------------------------------------------------
        public bool AddNpc(Npc _info, ref int _cnt)
        {
            if (npc_array == null || _cnt >= npc_array.Length)
            {
                return false;
            }
            npc_array[_cnt++] = _info;
            return true;
        }
        //------------------------------------------------------------
        public Npc GetNpc(int _idx)
        {
            if (npc_array == null || _idx >= npc_array.Length)
            {
                return null;
            }
            return npc_array[_idx];
        }
        //------------------------------------------------------------
        public GDSQuestConfig.Npc SearchNpc(NPC_TYPE _type)
        {
            // Returns the first NPC of the type in array order. When no REPORTED entry exists, the
            // requester is returned instead, so quests without a separate report NPC are reported
            // to the requester; SetQuestPriority depends on this when it compares the two by
            // reference. The loop expects npc_array to be set up and every slot filled.
            foreach (var npc in npc_array)
            {
                if (npc.type == _type)
                {
                    return npc;
                }
            }
            return (_type == NPC_TYPE.REPORTED) ? SearchNpc(NPC_TYPE.REQUEST) : null;
        }
        //------------------------------------------------------------
        public GDSQuestConfig.Npc SearchNpc(uint _chara_id)
        {
            // First NPC with the character ID, or null.
            foreach (var npc in npc_array)
            {
                if (npc.chara_id == _chara_id)
                {
                    return npc;
                }
            }
            return null;
        }
        //------------------------------------------------------------
        public Npc[] NpcList
        {
            get { return npc_array; }
        }
        //------------------------------------------------------------
        public int NpcCnt
        {
            // Expects npc_array to be set up.
            get { return npc_array.Length; }
        }

        //------------------------------------------------------------
        public bool SetupPhase(int _num, ref int _cnt)
        {
            phase_array = new Phase[_num];
            _cnt = 0;
            return true;
        }
        //------------------------------------------------------------
        public bool AddPhase(Phase _info, ref int _cnt)
        {
            if (phase_array == null || _cnt >= phase_array.Length)
            {
                return false;
            }
            phase_array[_cnt++] = _info;
            return true;
        }
        //------------------------------------------------------------
        public GDSQuestConfig.Phase GetPhase(int _idx)
        {
            // Index -1, which SearchPhaseIdx returns for an unknown number, gives null here, so
            // SearchPhase and _UpdatePhase can rely on a null check.
            if (phase_array == null || _idx < 0 || _idx >= phase_array.Length)
            {
                return null;
            }
            return phase_array[_idx];
        }
        //------------------------------------------------------------
        public int GetPhaseNum()
        {
            if (phase_array == null)
            {
                return 0;
            }
            return phase_array.Length;
        }
        //------------------------------------------------------------
        public void FixPhaseArray()
        {
            // Parsing leaves trailing nulls because phase 1 is counted in the declared total but
            // not added. Example: phases 1, 2 and 3 declared give [P2, P3, null], which this
            // compacts in order to [P2, P3]. The array is resized only when a null is found.
            int num = GetPhaseNum();
            bool is_fix = false;
            for (int i = 0; i < num; ++i)
            {
                if (phase_array[i] == null)
                {
                    is_fix = true;
                    break;
                }
            }
            if (is_fix)
            {
                int cnt = 0;
                for (int i = 0; i < num; ++i)
                {
                    if (phase_array[i] != null)
                    {
                        phase_array[cnt] = phase_array[i];
                        ++cnt;
                    }
                }
                System.Array.Resize(ref phase_array, cnt);
            }
        }
        //------------------------------------------------------------
        public int SearchPhaseIdx(byte _phase_no)
        {
            // Linear search by phase number that returns the array index, or -1 when no phase has
            // that number.
            int idx = 0;
            foreach (var ph in phase_array)
            {
                if (ph.no == _phase_no)
                {
                    return idx;
                }
                ++idx;
            }
            return -1;
        }
        //------------------------------------------------------------
        public Phase SearchPhase(byte _phase_no)
        {
            return GetPhase(SearchPhaseIdx(_phase_no));
        }

        //------------------------------------------------------------
        public bool SetKeyPurpose(GDSQuestConfig.Purpose[][] _key_pps_array)
        {
            // Counts the non-null purposes of each set; a set [A, B, null] counts 2. The jagged
            // array is then stored as given, not copied.
            if (_key_pps_array != null || _key_pps_array.Length > 0)
            {
                int num = _key_pps_array.Length;
                key_pps_num_array = new byte[num];
                for (int i = 0; i < num; ++i)
                {
                    foreach (var pps in _key_pps_array[i])
                    {
                        if (pps != null)
                        {
                            key_pps_num_array[i]++;
                        }
                    }
                }
            }
            key_pps_array = _key_pps_array;
            return true;
        }
        //------------------------------------------------------------
        public GDSQuestConfig.Purpose GetKeyPurpose(int _set_idx, int _pps_idx)
        {
            // Returns null when the arrays are missing or an index is past the end.
            if (key_pps_array == null || _set_idx >= key_pps_array.Length || _pps_idx >= key_pps_array[_set_idx].Length)
            {
                return null;
            }
            return key_pps_array[_set_idx][_pps_idx];
        }
        //------------------------------------------------------------
        public int GetKeyPurposeNum(int _set_idx)
        {
            // Returns 0 for a missing array or an index past the end.
            if (key_pps_num_array == null || _set_idx >= key_pps_num_array.Length)
            {
                return 0;
            }
            return key_pps_num_array[_set_idx];
        }

        //------------------------------------------------------------
        public bool SetupReward(int _num, ref int _cnt)
        {
            // Same setup pattern as SetupNpc, using the reward counter.
            reward_array = new Reward[_num];
            _cnt = 0;
            return true;
        }
        //------------------------------------------------------------
        public bool AddReward(Reward _info, ref int _cnt)
        {
            if (reward_array == null || _cnt >= reward_array.Length)
            {
                return false;
            }
            reward_array[_cnt++] = _info;
            return true;
        }
        //------------------------------------------------------------
        public GDSQuestConfig.Reward GetReward(int _idx)
        {
            if (reward_array == null || _idx >= reward_array.Length)
            {
                return null;
            }
            return reward_array[_idx];
        }
        //------------------------------------------------------------
        public int GetRewardNum()
        {
            if (reward_array == null)
            {
                return 0;
            }
            return reward_array.Length;
        }
    }
    //------------------------------------------------------------
    // メインクエスト
    public class Quest : QuestBase
    {
        /// <summary>
        /// IsOpenQuest requires every parent quest that has a base status to be cleared first.
        /// </summary>
        private Crypt.cArray<Crypt.cuint, uint> c_parent_quest_list;

        /// <summary>
        /// Expression bytes decoded from QUEST_INFO_OPEN_COND.
        /// </summary>
        public byte[] open_cond;    // 開始条件
        /// <summary>
        /// During parsing this also receives the begin commands of phase 1. _UpdateOpenCondition
        /// runs it when the quest moves into OPEN.
        /// </summary>
        public GDSRunCmd.CallInfo[] open_cmd_list;

        private Crypt.cstring c_control_text_id = new Crypt.cstring(null);
        private Crypt.cstring c_accept_msg_text_id = new Crypt.cstring(null);
        private Crypt.cbyte c_accept_msg_sprite_type = new Crypt.cbyte((byte)GDSCharaConfig.CHARA_FACE.NORMAL);
        private Crypt.cstring c_complete_msg_text_id = new Crypt.cstring(null);
        private Crypt.cbyte c_complete_msg_sprite_type = new Crypt.cbyte((byte)GDSCharaConfig.CHARA_FACE.NORMAL);

        public static readonly int MSG_TEXT_SUB_ID_SUMMARY = 1;     // menu_record で表示する概要説明
        public static readonly int MSG_TEXT_SUB_ID_ACCEPT = 2;
        public static readonly int MSG_TEXT_SUB_ID_COMPLETE = 3;

        //------------------------------------------------------------
        public Crypt.cArray<Crypt.cuint, uint> parent_quest_list
        {
            get { return c_parent_quest_list; }
        }
        //------------------------------------------------------------
        public string control_text_id
        {
            get { return c_control_text_id.Value; }
            set { c_control_text_id.Value = value; }
        }
        //------------------------------------------------------------
        public string accept_msg_text_id
        {
            get { return c_accept_msg_text_id.Value; }
            set { c_accept_msg_text_id.Value = value; }
        }
        //------------------------------------------------------------
        public GDSCharaConfig.CHARA_FACE accept_msg_sprite_type
        {
            get { return (GDSCharaConfig.CHARA_FACE)c_accept_msg_sprite_type.Value; }
            set { c_accept_msg_sprite_type.Value = (byte)value; }
        }
        //------------------------------------------------------------
        public string complete_msg_text_id
        {
            get { return c_complete_msg_text_id.Value; }
            set { c_complete_msg_text_id.Value = value; }
        }
        //------------------------------------------------------------
        public GDSCharaConfig.CHARA_FACE complete_msg_sprite_type
        {
            get { return (GDSCharaConfig.CHARA_FACE)c_complete_msg_sprite_type.Value; }
            set { c_complete_msg_sprite_type.Value = (byte)value; }
        }

        //------------------------------------------------------------
        public bool SetupParentQuest(int _num, ref int _cnt)
        {
            // Allocates the parent list and resets the shared ParentCnt counter.
            c_parent_quest_list = new Crypt.cArray<Crypt.cuint, uint>(_num);
            _cnt = 0;
            return true;
        }
        //------------------------------------------------------------
        public bool AddParentQuest(uint _quest_id, ref int _cnt)
        {
            // Returns false when the list is missing or already full.
            if (c_parent_quest_list == null || _cnt >= c_parent_quest_list.Length)
            {
                return false;
            }
            c_parent_quest_list[_cnt++] = _quest_id;
            return true;
        }
    }
    //============================================================

    //============================================================
    // リスタート条件
    //------------------------------------------------------------
    public class RestartCond
    {
        /// <summary>
        /// CheckRestartCond treats this condition as met only when the quest's base status is at
        /// exactly this phase number.
        /// </summary>
        private Crypt.cuint c_quest_id = new Crypt.cuint(0u);
        private Crypt.cbyte c_phase = new Crypt.cbyte((byte)0);
        //------------------------------------------------------------
        public uint quest_id
        {
            get { return c_quest_id.Value; }
            set { c_quest_id.Value = value; }
        }
        //------------------------------------------------------------
        public byte phase
        {
            get { return c_phase.Value; }
            set { c_phase.Value = value; }
        }
    }
    //------------------------------------------------------------
    public class RestartInfo
    {
        /// <summary>
        /// GetRestartSpot returns spot_type, cast to SPOT_TYPE, for the first entry whose
        /// conditions all hold.
        /// </summary>
        private Crypt.cuint c_id = new Crypt.cuint(0u);
        private Crypt.cushort c_spot_type = new Crypt.cushort((ushort)0);
        public RestartCond[] restart_cond;
        //------------------------------------------------------------
        public uint id
        {
            get { return c_id.Value; }
            set { c_id.Value = value; }
        }
        //------------------------------------------------------------
        public ushort spot_type
        {
            get { return c_spot_type.Value; }
            set { c_spot_type.Value = value; }
        }
    }
    //============================================================

    //============================================================
    // 進行フラグ条件
    //------------------------------------------------------------
    public struct QuestProgress
    {
        /// <summary>
        /// GetCurrentStroyPhaseText treats one entry as matching while the begin quest has reached
        /// at least bgn_phase and the end quest has not passed end_phase.
        /// </summary>
        private Crypt.cuint c_bgn_quest_id;
        private Crypt.cuint c_end_quest_id;
        private Crypt.cbyte c_bgn_phase;
        private Crypt.cbyte c_end_phase;
        //------------------------------------------------------------
        public uint bgn_quest_id
        {
            get { return c_bgn_quest_id.Value; }
            set { c_bgn_quest_id.Value = value; }
        }
        //------------------------------------------------------------
        public uint end_quest_id
        {
            get { return c_end_quest_id.Value; }
            set { c_end_quest_id.Value = value; }
        }
        //------------------------------------------------------------
        public byte bgn_phase
        {
            get { return c_bgn_phase.Value; }
            set { c_bgn_phase.Value = value; }
        }
        //------------------------------------------------------------
        public byte end_phase
        {
            get { return c_end_phase.Value; }
            set { c_end_phase.Value = value; }
        }
    }
    //------------------------------------------------------------
    public class Progress
    {
        private Crypt.cuint c_id;
        private Crypt.cstring c_display_name;
        /// <summary>
        /// Null when the script gave an empty condition string.
        /// </summary>
        private byte[] m_condition;                                     // 条件式のデータ
        private GDSQuestConfig.QuestProgress[] m_quest_condition;       // クエスト進捗条件

        // アクセサ
        public uint id { get { return c_id.Value; } set { c_id.Value = value; } }
        public string display_name { get { return c_display_name.Value; } set { c_display_name.Value = value; } }
        public byte[] condition { get { return m_condition; } set { m_condition = value; } }
        public GDSQuestConfig.QuestProgress[] quest_condition { get { return m_quest_condition; } set { m_quest_condition = value; } }

        public bool SetupQuestCond(int _num)
        {
            m_quest_condition = new GDSQuestConfig.QuestProgress[_num];
            return true;
        }
        /// <summary>
        /// Writes at the given index rather than a running counter, replacing whatever was there.
        /// </summary>
        public bool AddQuestCond(GDSQuestConfig.QuestProgress _cond, int _cnt)
        {
            if (m_quest_condition == null || _cnt >= m_quest_condition.Length)
            {
                return false;
            }
            m_quest_condition[_cnt] = _cond;
            return true;
        }
    }
    //============================================================

    //============================================================
    // リカバリーコマンド
    //------------------------------------------------------------
    public class RecoverCmd
    {
        public byte[] valid_cond;                   // 有効になる条件式データ
        public GDSRunCmd.CallInfo[] cmd_list;       // 実行するコマンド

        /// <summary>
        /// Commands are skipped only when Calc succeeds and GetResult is false; when Calc returns
        /// false the condition counts as met and the commands run. The return value reports whether
        /// the commands were considered for running.
        /// </summary>
        public bool Run()
        {
            if (GameDataManager.Expression.Calc(valid_cond) && !GameDataManager.Expression.GetResult())
            {   // 有効でない
                return false;
            }
            if (cmd_list != null)
            {
                RunCmdScript.Run(cmd_list, RunCmdScript.Type.Recovery, (int)0, true);
            }
            return true;
        }
    }
    //============================================================

    //============================================================
    // クエストクイック情報
    //------------------------------------------------------------
    public class QuickInfo
    {
        /// <summary>
        /// QUICK_PPS replaces phase_id with 254 for REPORT purposes, the same number _UpdatePhase
        /// passes to SetupPurposeClear once a quest reaches ACHIEVE.
        /// </summary>
        private Crypt.cuint c_quest_id = new Crypt.cuint(0u);
        private Crypt.cuint c_phase_id = new Crypt.cuint(0u);
        public GDSQuestConfig.Purpose purpose;      // 完了目的
        //------------------------------------------------------------
        public uint quest_id
        {
            get { return c_quest_id.Value; }
            set { c_quest_id.Value = value; }
        }
        //------------------------------------------------------------
        public uint phase_id
        {
            get { return c_phase_id.Value; }
            set { c_phase_id.Value = value; }
        }
    }
    //============================================================


    //============================================================
    // 内部処理用
    //------------------------------------------------------------
    private class TmpBuildParam
    {
        /// <summary>
        /// The Last fields are the objects the next tags attach to, and the counters are the ref
        /// targets shared by each Setup and Add pair. The whole object exists only while Build
        /// parses.
        /// </summary>
        public GDSQuestConfig.Quest LastQuest;
        public GDSQuestConfig.Phase LastPhase;
        public GDSQuestConfig.Purpose LastPps;
        public GDSQuestConfig.Progress LastProgress;
        public GDSQuestConfig.RecoverCmd LastRecoverCmd;

        public int NpcCnt;
        public int PhaseCnt;
        public int PpsCnt;
        public int CmdCnt;
        public int KeyPpsCnt;
        public int RewardCnt;
        public int ParentCnt;
        public int RecoverCmdCnt;
        public int QuickInfoCnt;
        public uint LastQuickQuestId;

        /// <summary>
        /// Key sets for the quest being parsed. QUEST_INFO_PHASE_LIST_END moves them into that
        /// quest and clears the list, so sets do not carry over to the next quest.
        /// </summary>
        public List<GDSQuestConfig.Purpose[]> KeyPps = new List<GDSQuestConfig.Purpose[]>();     // [KeyPurpose-set0][Idx] ...
    }
    //============================================================

    public class PurposeProgress
    {
        /// <summary>
        /// The three values describe one purpose for UI: what it targets, how many are needed and
        /// how many are counted so far.
        /// </summary>
        public uint TargetID
        {
            get;
            set;
        }

        public uint TargetNum
        {
            get;
            set;
        }

        public uint ProgressNum
        {
            get;
            set;
        }
    }

    //============================================================
    // 外部参照用
    //------------------------------------------------------------
    private Collection<Quest> m_QuestList = new Collection<Quest>();
    /// <summary>
    /// Returns the collection's backing array for the parsed quests; random quests are not in it.
    /// </summary>
    public Quest[] QuestList { get { return m_QuestList.Array; } }
    //------------------------------------------------------------
    private Collection<RestartInfo> m_RestartInfoList = new Collection<RestartInfo>();				// リスタートポイント情報リスト
    //------------------------------------------------------------
    private Collection<Progress> m_ProgressList = new Collection<Progress>();							// クエスト進捗リスト
    //------------------------------------------------------------
    private RecoverCmd[] m_RecoverCmdList;                                                    // リカバリーコマンド
    //------------------------------------------------------------
    public RecoverCmd[] RecoverCmdList { get { return m_RecoverCmdList; } }
    //------------------------------------------------------------
    private QuickInfo[] m_QuickInfo;                                                         // クエストクイック情報
    public QuickInfo[] QuickInfoList { get { return m_QuickInfo; } }                         // クエストクイック情報
    //------------------------------------------------------------
    private TmpBuildParam	m_TmpBuildParam;														// ビルド中状態保持バッファ
    /// <summary>
    /// Counted in QUEST_INFO for STORY quests whose type is not NONE, and reset by Clear and
    /// QUEST_INFO_LIST_BEG.
    /// </summary>
    private uint m_storyQuestNum = 0u;                                                      // ストーリークエスト数
    public uint StoryQuestNum { get { return m_storyQuestNum; } }                           // ストーリークエスト数
    //============================================================


    //============================================================
    // menu_record でサマリーのテキスト表示用
    //------------------------------------------------------------
    private static readonly string[] TEXT_ID_PPS_SUMMARY =
    {
        "qst_list_todo_summary_obtain",
        "qst_list_todo_summary_hunt",
        "qst_list_todo_summary_product",
        "qst_list_todo_summary_transport",
        "qst_list_todo_summary_clear",
        "qst_list_todo_summary_popular",
        "qst_list_todo_summary_daimaseki"
    };
    //============================================================

    //============================================================
    // Function
    //------------------------------------------------------------
    public static CATEGORY GetCatergory(uint _quest_id)
    {
        // Example: 20300015 / 10000000 = 2, NORMAL. IDs of 40000000 and above give values outside
        // the enum.
        return (CATEGORY)(_quest_id / 10000000u);
    }
    //------------------------------------------------------------
    public static TYPE GetQuestType(uint _quest_id)
    {
        // Quests whose type digits are 00 (NONE) are excluded from the story quest count, can be
        // dropped even when they are story quests, and are left out of GetActiveQuestNum unless
        // dummies are asked for.
        return (TYPE)((_quest_id / 100000u) % 100u);
    }
    //------------------------------------------------------------
    public static uint QuestNo(uint _quest_id)
    {
        // Example: 20300015 % 100000 = 15.
        return _quest_id % 100000u;
    }
    //------------------------------------------------------------
    /// 到達連絡を表示するクエストタイプかどうか
    public static bool IsShowAchieveTelop(uint _quest)
    {
        // Only hunting, hunt-and-collect and transport quests get the achievement notice, so
        // SearchAchieveQuestNotYetShown ignores the rest.
        TYPE type = GetQuestType(_quest);
        return type == TYPE.HUNT || type == TYPE.OBTAIN_HUNT || type == TYPE.TRANSPORT;
    }
    //--------------------------------------------------------
    public static bool IsDeliveryQuest(uint _id)
    {
        TYPE type = GDSQuestConfig.GetQuestType(_id);
        return type == TYPE.OBTAIN || type == TYPE.PRODUCT;
    }

    //--------------------------------------------------------
    public static string GetQuestTextID(uint _id)
    {
        // Gives the same text ID GetTitleText falls back to when a quest has no title text ID.
        return "name_" + _id.ToString("D9");
    }

    //--------------------------------------------------------
    public static SHOW_TYPE GetShowType(TYPE _quest_type)
    {
        // Both collection types share the OBTAIN display; types not listed give UNKNOWN.
        switch (_quest_type)
        {
            case TYPE.OBTAIN_HUNT:
                return SHOW_TYPE.OBTAIN;
            case TYPE.OBTAIN:
                return SHOW_TYPE.OBTAIN;
            case TYPE.HUNT:
                return SHOW_TYPE.HUNT;
            case TYPE.PRODUCT:
                return SHOW_TYPE.PRODUCT;
            case TYPE.TRANSPORT:
                return SHOW_TYPE.TRANSPORT;
            default:
                return SHOW_TYPE.UNKNOWN;
        }
    }

    //--------------------------------------------------------
    public static SHOW_TYPE GetShowType(PPS_TYPE _pps_type)
    {
        // REPORT displays as CLEAR; types not listed give UNKNOWN, which makes
        // SetPurposeSummaryText fail unless the purpose has direct text.
        switch (_pps_type)
        {
            case PPS_TYPE.OBTAIN_HUNT:
                return SHOW_TYPE.OBTAIN;
            case PPS_TYPE.OBTAIN:
                return SHOW_TYPE.OBTAIN;
            case PPS_TYPE.HUNT:
                return SHOW_TYPE.HUNT;
            case PPS_TYPE.PRODUCT:
                return SHOW_TYPE.PRODUCT;
            case PPS_TYPE.TRANSPORT:
                return SHOW_TYPE.TRANSPORT;
            case PPS_TYPE.REPORT:
                return SHOW_TYPE.CLEAR;
            case PPS_TYPE.POPULAR:
                return SHOW_TYPE.POPULAR;
            default:
                return SHOW_TYPE.UNKNOWN;
        }
    }

    //------------------------------------------------------------
    /// クエストクイック項目向け、ShowType取得
    /// 用途対象外：デフォルト返し
    public static SHOW_TYPE GetShowTypeQuick(PPS_TYPE _pps_type)
    {
        // The normal mapping is tried first, and the switch adds quick-only mappings: PARTY to
        // CLEAR, USE_DAIMASEKI to DAIMASEKI, QUEST_CLEAR to TRANSPORT and DGN_CLEAR to OBTAIN.
        var val = GetShowType(_pps_type);
        if (val != SHOW_TYPE.UNKNOWN)
        {
            return val;
        }
        switch (_pps_type)
        {
            case PPS_TYPE.REPORT:
            case PPS_TYPE.PARTY:
                return SHOW_TYPE.CLEAR;
            case PPS_TYPE.USE_DAIMASEKI:
                return SHOW_TYPE.DAIMASEKI;
            case PPS_TYPE.QUEST_CLEAR:
                return SHOW_TYPE.TRANSPORT;
            case PPS_TYPE.DGN_CLEAR:
                return SHOW_TYPE.OBTAIN;
        }
        return SHOW_TYPE.UNKNOWN;
    }

    //============================================================
    // ストーリー進捗状況
    //------------------------------------------------------------
    public string GetCurrentStroyPhaseText()
    {
        // Entries are scanned from last to first and the first match wins, so later entries in the
        // script take priority. Returns null when none match.
        string cur_name = null;
		for (var i = m_ProgressList.Count - 1 ;i >= 0 ;i--)
        {
			if (m_ProgressList[i].quest_condition != null)
            {	// クエスト進捗条件
                GDDQuestStatus q_stat = PlayDataManager.QuestStatus;
				bool is_each = false;
				// A condition fails only when a status exists and is outside the range; a quest
				// with no status does not block. Example with begin (Q, 3) and end (Q, 5): PhaseNo
				// 4 matches and 6 does not. One matching condition is enough.
				foreach (var quest_progress in m_ProgressList[i].quest_condition)
              	{
					GDDQuestStatus.BaseStatus b_bgn_stat = q_stat.GetBaseStatus(quest_progress.bgn_quest_id);
					if (b_bgn_stat != null &&
						b_bgn_stat.PhaseNo < quest_progress.bgn_phase)
					{
						continue;
					}
					GDDQuestStatus.BaseStatus b_end_stat = q_stat.GetBaseStatus(quest_progress.end_quest_id);
					if (b_end_stat != null &&
						b_end_stat.PhaseNo > quest_progress.end_phase)
					{
						continue;
					}
					is_each = true;
					break;
				}
				if(is_each == true)
				{
					cur_name = m_ProgressList [i].display_name;
					break;
				}
			}
            // Unlike RecoverCmd.Run, this needs Calc to succeed and the result to be true, so an
            // expression that fails to evaluate does not select the entry.
            if (GameDataManager.Expression.Calc(m_ProgressList[i].condition) && GameDataManager.Expression.GetResult())
            {   // 現在のストーリー進捗を指し示す名称決定
                cur_name = m_ProgressList[i].display_name;
                break;
            }
        }
        return cur_name;
    }
    //============================================================

    //============================================================
    // クエスト設定を検索
    //------------------------------------------------------------
    public GDSQuestConfig.QuestBase SearchQuestConfig(uint _id)
    {
        // Random quest IDs are resolved from play data because CreateRandomQuest stores those
        // quests there, not in m_QuestList.
        GDSQuestConfig.QuestBase quest = null;
        if (GetCatergory(_id) == CATEGORY.RANDOM)
        {   // ランダムクエストはプレイデータから検索
            quest = PlayDataManager.QuestStatus.SearchRandomQuest(_id);
        }
        else
        {
            quest = m_QuestList.Search((int)_id);
        }
        return quest;
    }

    //------------------------------------------------------------
    // リカバリーコマンドを実行
    public void RunRecoverCmd()
    {
        // The list stays null when the script had no recover commands.
        if (m_RecoverCmdList == null)
        {
            return;
        }
        foreach (var recover_cmd in m_RecoverCmdList)
        {
            recover_cmd.Run();
        }
    }
    //============================================================


    //============================================================
    // スクリプト解析タグ
    //------------------------------------------------------------
    private static readonly ScriptInterpreter.Tag[] s_tag =
	{
		new ScriptInterpreter.Tag( QUEST_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( QUEST_INFO ),
		new ScriptInterpreter.Tag( QUEST_INFO_OPEN_COND ),
		new ScriptInterpreter.Tag( QUEST_INFO_ACCEPT_COND ),
		new ScriptInterpreter.Tag( QUEST_INFO_MESSAGE ),
		new ScriptInterpreter.Tag( QUEST_INFO_OPEN_PARENT_LIST_BEG ),
		new ScriptInterpreter.Tag( QUEST_INFO_OPEN_PARENT ),
		new ScriptInterpreter.Tag( QUEST_INFO_MEMBER_LIST_BEG ),
		new ScriptInterpreter.Tag( QUEST_INFO_MEMBER ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_LIST_BEG ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_LIST_END ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_BGN_CMD_LIST_BEG ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_BGN_CMD ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_END_CMD_LIST_BEG ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_END_CMD ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_PPS_LIST_BEG ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_PPS ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_PPS_NEED_COND ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_PPS_CMD_LIST_BEG ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_PPS_CMD ),
		new ScriptInterpreter.Tag( QUEST_INFO_PHASE_PPS_QUICK ),
		new ScriptInterpreter.Tag( QUEST_INFO_REWARD_LIST_BEG ),
		new ScriptInterpreter.Tag( QUEST_INFO_REWARD ),
		// リスタートポイントの情報リスト
		new ScriptInterpreter.Tag( RESTART_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( RESTART_INFO ),
		// クエスト進捗
		new ScriptInterpreter.Tag( PROGRESS_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( PROGRESS_INFO ),
		new ScriptInterpreter.Tag( PROGRESS_INFO_QUEST_COND_LIST_BEG ),
		new ScriptInterpreter.Tag( PROGRESS_INFO_QUEST_COND ),
        // リカバリーコマンド
        new ScriptInterpreter.Tag( RECOVER_CMD_LIST_BEG ),
        new ScriptInterpreter.Tag( RECOVER_CMD ),
        new ScriptInterpreter.Tag( RECOVER_CMD_DATA_LIST_BEG ),
        new ScriptInterpreter.Tag( RECOVER_CMD_DATA ),
		// クエストクイック情報
		new ScriptInterpreter.Tag( QUICK_PPS_LIST_BEG ),
		new ScriptInterpreter.Tag( QUICK_PPS ),
		new ScriptInterpreter.Tag( QUICK_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( QUICK_INFO ),
		new ScriptInterpreter.Tag( QUICK_INFO_REF_PPS ),
	};

    //------------------------------------------------------------
    /// 全クエストの開始状態を更新
    public void UpdateOpenCondition(bool _immediate_run_cmd = false)
    {
        // Only quests in QuestList are visited, so random quests keep their state.
        foreach (var quest in QuestList)
        {
            _UpdateOpenCondition(quest, _immediate_run_cmd);
        }
    }

    //------------------------------------------------------------
    /// 個別のクエスト開始状態の更新
    private void _UpdateOpenCondition(Quest _quest, bool _immediate_run_cmd)
    {
        GDDQuestStatus q_stat = PlayDataManager.QuestStatus;
        GDDQuestStatus.BaseStatus b_stat = q_stat.GetBaseStatus(_quest.id);
        if (b_stat == null)
        {
            return;
        }
        
        // Base states inside the ACCEPT..ACHIEVE range are left untouched. Only states outside that
        // range are recomputed here.
        if (b_stat.PhaseType >= GDDQuestStatus.PHASE.ACCEPT && b_stat.PhaseType <= GDDQuestStatus.PHASE.ACHIEVE)
        {   // ケジメ未参照
            return;
        }

        GDDQuestStatus.PHASE new_phase = GDDQuestStatus.PHASE.NONE;
        if (IsOpenQuest(_quest))
        {
            // A state below ACCEPT becomes OPEN, and one above ACHIEVE stays COMPLETE. A quest that
            // fails its open check drops to NONE.
            new_phase = b_stat.PhaseType < GDDQuestStatus.PHASE.ACCEPT ? GDDQuestStatus.PHASE.OPEN : GDDQuestStatus.PHASE.COMPLETE;
            // Open commands run only on the change into OPEN; a quest that was already OPEN does
            // not repeat them. _immediate_run_cmd is passed through to RunCmdScript.
            if (new_phase == GDDQuestStatus.PHASE.OPEN && b_stat.PhaseType != new_phase)
            {   // 今回、新規開始状態に変更された
                // 開始コマンド実行
                RunCmdScript.Run(_quest.open_cmd_list, RunCmdScript.Type.Quest, _quest.id, _immediate_run_cmd);
            }
        }
        // Written even when unchanged, so a quest outside the protected range drops to NONE as
        // soon as its open check fails.
        b_stat.PhaseType = new_phase;
    }

    //------------------------------------------------------------
    /// クエストが開始状態かどうかを判定
    private bool IsOpenQuest(Quest _quest)
    {
        //------------------------------------------------------------
        // 親のクエストを終了していなければならない
        if (_quest.parent_quest_list != null)
        {
            // Parents with no base status are skipped rather than treated as uncleared.
            for (int i = 0; i < _quest.parent_quest_list.Length; ++i)
            {
                GDDQuestStatus.BaseStatus b_stat = PlayDataManager.QuestStatus.GetBaseStatus(_quest.parent_quest_list[i]);
                if (b_stat != null && !b_stat.is_cleared)
                {
                    return false;
                }
            }
        }
        //------------------------------------------------------------
        // 開始条件が満たされていなければならない
        if (!QuestUtil.CanOpen(_quest))
        {   // 開始条件を満たしていない
            return false;
        }
        return true;
    }

    //------------------------------------------------------------
    /// クエスト受注条件更新
    public void UpdateAcceptCondition()
    {
        // _UpdateAcceptCondition changes no state; it returns true only for quests whose base
        // status is OPEN.
        foreach (var quest in QuestList)
        {
            _UpdateAcceptCondition(quest);
        }
    }

    //------------------------------------------------------------
    /// クエスト受注条件更新
    private bool _UpdateAcceptCondition(Quest _quest)
    {
        GDDQuestStatus q_stat = PlayDataManager.QuestStatus;
        GDDQuestStatus.BaseStatus b_stat = q_stat.GetBaseStatus(_quest.id);
        if(b_stat == null)
        {
            return false;
        }

        var phase_type = b_stat.PhaseType;
        if (phase_type != GDDQuestStatus.PHASE.OPEN)
        {   // 受注可能状態でない
            return false;
        }

        return true;
    }

    //============================================================
    /// 進行中クエスト追加
    public GDDQuestStatus.ActiveStatus AddActiveQuest(uint _quest_id, bool _request = true)
    {
		// Returns null when the quest is already active, has no config, or has no stored phase.
		GDDQuestStatus q_stat = PlayDataManager.QuestStatus;
        if (q_stat.SearchActiveStatus(_quest_id) != null)
        {   // 指定クエストはすでに進行中
            return null;
        }
		var quest = SearchQuestConfig(_quest_id);
        if (quest == null)
        {   // クエスト設定情報がない
            return null;
        }
        // Phase index 0 is the first phase stored after FixPhaseArray, the first one after the
        // unstored phase 1 in script order.
        var phase = quest.GetPhase(0);
        if (phase == null)
        {
            return null;
        }

        GDDQuestStatus.ActiveStatus now_stat = null;
        now_stat = q_stat.AddActiveStatus(_quest_id);
        // Sizes the clear flags to the phase's purpose count, null slots included, and records the
        // phase number.
        now_stat.SetupPurposeClear((byte)phase.PurposeCnt, phase.no);

		// Sets the base status to ACCEPT before the begin commands and the request run. For
		// delivery quests it also runs UpdatePhase with OBTAIN, which counts items already held;
		// PRODUCT purposes react to OBTAIN events too.
		InitNewQuest (quest);

        PlayDataManager.FlagStatus.UpdateLocalFlag(false);

        // 開始フェイズ(1)コマンド
        QuestUtil.RunPhaseBgnCmd(quest, false);

        // 依頼情報リクエストを予約
        if (_request)
        {
            QuestUtil.ReserveRequest(GDDQuestStatus.RequestInfo.Type.Receive, quest);
        }

        return now_stat;
    }

    // 新規受諾クエスト情報初期化
    private void InitNewQuest( GDSQuestConfig.QuestBase _quest )
    {
		GDDQuestStatus.BaseStatus b_stat = PlayDataManager.QuestStatus.GetBaseStatus(_quest.id);
		if (b_stat != null)
        {	// フェイズケジメを設定
			b_stat.PhaseType = GDDQuestStatus.PHASE.ACCEPT;
        }

		if (_quest.IsDeliveryQuest == true) {
			// クエストアイテム配送クエストの初期化処理
			UpdatePhase( _quest.id, GDSQuestConfig.PPS_TYPE.OBTAIN );
        }
    }

    //============================================================
    public bool RemoveActiveQuest(uint _quest_id, bool _is_clear, bool _request = true)
    {
        // A STORY quest with a type cannot be abandoned, only cleared. Clearing hands out rewards,
        // records completion and sets COMPLETE; abandoning puts the quest back to OPEN. Either way
        // the active status is removed, flags and open states are refreshed with open commands run
        // at once, the menu is marked changed, and a Complete or Retire request is reserved when
        // _request is true.
        GDSQuestConfig.QuestBase quest = SearchQuestConfig(_quest_id);
        if (quest == null)
        {   // クエスト設定情報がない
            return false;
        }

		if (quest.category == CATEGORY.STORY
            && !_is_clear
            && quest.type != TYPE.NONE)
        {   // ストーリー依頼を放棄しない
            return false;
        }

        GDDQuestStatus q_stat = PlayDataManager.QuestStatus;
        GDDQuestStatus.BaseStatus b_stat = q_stat.GetBaseStatus(quest.id);
        GDDQuestStatus.ActiveStatus now_stat = q_stat.SearchActiveStatus(_quest_id);
        if (now_stat == null || b_stat == null)
        {   // 現在進行中クエスト情報にない
            return false;
        }

        if (_is_clear)
        {   // 終了時は報酬を配る
            GetReward(quest);

			// クリアクエスト情報に追加
			q_stat.AddCompleteQuest( _quest_id, 1u );
            b_stat.AddClearCount();
            b_stat.PhaseType = GDDQuestStatus.PHASE.COMPLETE;

        }
        else
        {
            b_stat.PhaseType = GDDQuestStatus.PHASE.OPEN;
        }
        q_stat.RemoveActiveStatus(_quest_id);
        
		PlayDataManager.FlagStatus.UpdateLocalFlag(false);
        // Runs after the active status is removed and the base state written, so quests whose
        // parent just cleared can move to OPEN in the same call.
        UpdateOpenCondition(true);
        PlayDataManager.IsQuestStatusChangeMenu = true;

        // 依頼情報リクエストを予約
        if(_request)
        {
            if (_is_clear)
            {
                QuestUtil.ReserveRequest(GDDQuestStatus.RequestInfo.Type.Complete, quest);
            }
            else
            {
                QuestUtil.ReserveRequest(GDDQuestStatus.RequestInfo.Type.Retire, quest);
            }
        }
        return true;
    }

    // ========================================================
    // 報酬受取
    public void GetReward( GDSQuestConfig.QuestBase _quest )
	{
		// Only ITEM rewards are added here, and for random quests equipment items are skipped. val
		// is cast to ushort, so 70000 would add 4464. The gold display is refreshed afterwards
		// from the player's current money.
		if (_quest == null ||
			_quest.reward_array == null) 
		{
			return;
		}

		foreach (var reward in _quest.reward_array)
		{
			if (reward.type == REWARD_TYPE.ITEM)
			{
                if (_quest.category != GDSQuestConfig.CATEGORY.RANDOM || (GDSItemConfig.IsEquip(reward.item_id) == false))
                {
                	PlayDataManager.InventoryStatus.AddItem( reward.item_id, (ushort)reward.val, ADD_ITEM_ATTR_BIT.NONE );
                }
          	}
		}
        MenuMainStatus.UpdateGold( PlayDataManager.PlayerData.MoneyNum );
    }

    //============================================================
    // 目的情報更新（判定のみ）
    public GDSQuestConfig.UpdateData[] SearchUpdatePhase(PPS_TYPE _type, params object[] _params)
    {
        // With check-only, clear flags, purpose commands, phase changes and requests are not
        // applied. Held item counts are still stored through SetKeyCount, and open conditions are
        // still refreshed.
        return _UpdatePhase(_type, _params, true);
    }
    //------------------------------------------------------------
    // 目的情報更新（下請フェイズ）
    public GDSQuestConfig.UpdateData[] UpdatePhase(PPS_TYPE _type, params object[] _params)
    {
        return _UpdatePhase(_type, _params, false);
    }

    /// 目的情報更新（指定クエストのみ）
    public GDSQuestConfig.UpdateData UpdatePhase(uint _quest_id, PPS_TYPE _type, params object[] _params)
    {
        // Tests only one quest; the quest has to be active, because the active status found here
        // is read directly by _UpdatePhase.
        bool is_clear_phase = false;
        var upd_data = _UpdatePhase(PlayDataManager.QuestStatus.SearchActiveStatus(_quest_id), _type, _params, false, ref is_clear_phase);
        if (is_clear_phase)
        {
            PlayDataManager.FlagStatus.UpdateLocalFlag(false);
        }
        GameDataManager.QuestConfig.UpdateOpenCondition();
        return upd_data;
    }

    //------------------------------------------------------------
    // _check_only: 判定チェックのみ
    private GDSQuestConfig.UpdateData[] _UpdatePhase(PPS_TYPE _type, object[] _params, bool _check_only)
    {
        // Gathers results across all active statuses and then refreshes local flags once if any
        // phase ended, followed by the open state of every quest.
        List<GDSQuestConfig.UpdateData> upd_data_list = new List<GDSQuestConfig.UpdateData>();

        GDDQuestStatus q_stat = PlayDataManager.QuestStatus;
        bool is_clear_phase = false;
        foreach (var actv in q_stat.ActiveStatusList)
        {
            if (actv == null)
            {   // 進行中クエストステータスが格納されていない
                continue;
            }
            GDSQuestConfig.UpdateData one_upd_data = _UpdatePhase(actv, _type, _params, _check_only, ref is_clear_phase);
            if (one_upd_data != null)
            {
                // Results with nothing counted or cleared are dropped, so an empty array means the
                // event touched no quest.
                if (one_upd_data.clear_pps_array.Length > 0 || one_upd_data.progress_pps_array.Length > 0)
                {
                    upd_data_list.Add(one_upd_data);
                }
            }
        }

        if (is_clear_phase)
        {
            PlayDataManager.FlagStatus.UpdateLocalFlag(false);
        }

        GameDataManager.QuestConfig.UpdateOpenCondition();
        return upd_data_list.ToArray();
    }

    //------------------------------------------------------------
    private GDSQuestConfig.UpdateData _UpdatePhase(GDDQuestStatus.ActiveStatus _actv, PPS_TYPE _type, object[] _params, bool _check_only, ref bool _is_clear_phase)
    {
        // Returns null for unknown quests, missing statuses, quests not accepted, quests already
        // at ACHIEVE, and unknown phase numbers.
        GDSQuestConfig.QuestBase quest = SearchQuestConfig(_actv.quest_id);
        if (quest == null)
        {
            return null;
        }

        GDDQuestStatus q_stat = PlayDataManager.QuestStatus;
        GDDQuestStatus.BaseStatus b_stat = q_stat.GetBaseStatus(quest.id);
        if (b_stat == null)
        {
            return null;
        }

        //----------------------------------------

        if (!b_stat.is_accept || b_stat.PhaseType == GDDQuestStatus.PHASE.ACHIEVE)
        {   // 受注状態でない
            return null;
        }

        int curr_phase_idx = quest.SearchPhaseIdx(b_stat.PhaseNo);
        var curr_phase = quest.GetPhase(curr_phase_idx);
        if (curr_phase == null)
        {
            return null;
        }

        //----------------------------------------

        GDSQuestConfig.UpdateData upd_data = new GDSQuestConfig.UpdateData(); // 更新内容データ
        // Filled only in check-only mode, by CanClearPurpose for OBTAIN_HUNT purposes, with one
        // item ID per unit that would be added.
        List<uint> add_item_list = new List<uint>();                        // 入手した場合はここに格納される
        bool need_save = false;
        // Starts true and is ANDed only with purposes actually tested. Purposes that are null,
        // already cleared or blocked by need_cond leave it unchanged, so a phase whose every open
        // purpose is blocked still reports true here.
        bool is_all_pps_cleared = true;     // 全目的達成済み？
        // 未達成目的と比較
        int key_pps_idx = -1;
        for (int i = 0; i < curr_phase.PurposeCnt; ++i)
        {
            GDSQuestConfig.Purpose pps = curr_phase.GetPurpose(i);
            if (pps == null)
            {
                continue;
            }
            if (pps.is_key)
            {
                ++key_pps_idx;
            }
            if (_actv.pps_clear[i])
            {   // クリア済
                continue;
            }

            bool is_clear_pps = false;
            // Same rule as RecoverCmd.Run: the purpose is skipped only when the expression
            // evaluates and gives false.
            if (GameDataManager.Expression.Calc(pps.need_cond) && !GameDataManager.Expression.GetResult())
            {   // 前提条件を満たしていない
                continue;
            }
            is_clear_pps = CanClearPurpose(_type, _params, _actv, pps, key_pps_idx, _check_only, add_item_list, quest.category, upd_data);
            is_all_pps_cleared &= is_clear_pps;

            if (is_clear_pps)
            {
                upd_data.AddClearPurpose(pps);
                if (pps.important)
                {
                    need_save = true;
                    upd_data.is_achieve_important_pps = true;
                }
            }

            // Only here is state changed: the clear flag is set, the command count is added and
            // the commands are queued without immediate execution.
            if (!_check_only && is_clear_pps)
            {
                _actv.SetPurposeClear(i, is_clear_pps);
                if (pps.cmd_list != null)
                {
                    upd_data.run_cmd_num += (uint)pps.cmd_list.Length;
                }
                RunCmdScript.Run(pps.cmd_list, RunCmdScript.Type.Quest, quest.id, false);

                // 重要目的達成時
                if (quest.key_pps_array.Length > (_actv.key_pps_set_idx + 1) && _actv.IsClearCurKeyPurposeAll)
                {   // 重要目的セットをクリア -> 次の重要目的へ
                    _actv.key_pps_set_idx++;
                    _actv.ResetKeyPurposeCount();
                }
            }
        }

        // IsClearPhase is read after the loop, so purposes cleared in this same call can end the
        // phase.
        if (!_check_only && _actv.IsClearPhase)
        {   // フェイズ終了
            DeleteCurrentPhaseEvent(quest.id);    // 割り込みイベントがあったかもしれないので消す
            if (curr_phase.end_cmd_list != null)
            {
                upd_data.run_cmd_num += (uint)curr_phase.end_cmd_list.Length;
            }
            RunCmdScript.Run(curr_phase.end_cmd_list, RunCmdScript.Type.Quest, quest.id, false);
            // The next phase is the next array entry, not the next phase number. Without one, the
            // quest goes to ACHIEVE and the clear flags are reset with no purposes and phase 254.
            var next_phase = quest.GetPhase(curr_phase_idx + 1);
            if (next_phase != null)
            {   // 次のフェイズを設定
                b_stat.PhaseNo = next_phase.no;
                _actv.SetupPurposeClear((byte)next_phase.PurposeCnt, next_phase.no);
                upd_data.run_cmd_num += QuestUtil.RunPhaseBgnCmd(quest, false);
            }
            else
            {   // 終了状態へ遷移
                b_stat.PhaseType = GDDQuestStatus.PHASE.ACHIEVE;
                _actv.SetupPurposeClear(0, 254);
            }
            // Tells the caller to refresh local flags after all quests are processed.
            _is_clear_phase = true;
        }
        //----------------------------------------
        if (add_item_list.Count > 0)
        {   // アイテムドロップと判断
            // 紙芝居リストに加える
            BattleManager.AddQuestDropList(new BattleManager.QuestDropItem(quest.GetTitleText(), add_item_list.ToArray()));
        }
        // Either the current key set is complete or every purpose tested in this call cleared.
        upd_data.is_clear = (_actv.IsClearCurKeyPurposeAll || is_all_pps_cleared);
        upd_data.quest = quest;
        // Reserved only when an important purpose cleared and state was actually applied.
        if (need_save && !_check_only)
        {   // 重要目的を達成したので更新リクエストを予約
            QuestUtil.ReserveRequest(GDDQuestStatus.RequestInfo.Type.Update, quest);
        }
        return upd_data;
    }
    //------------------------------------------------------------
    // 現在のクエスト進行フェイズの割り込みイベントを削除
    public static void DeleteCurrentPhaseEvent(uint _quest_id)
    {
        // Only STORY quests have interrupt events, so other categories return without touching
        // ButtonInterruptManager.
        if (GetCatergory(_quest_id) != CATEGORY.STORY)
        {   // 割り込みイベントが発生するのはストーリークエストのみ
            return;
        }
        ButtonInterruptManager.ClearEvent(_quest_id);   // 割り込みイベントがあったかもしれないので消す
    }
    //============================================================
    public static bool CanClearPurpose(GDSQuestConfig.PPS_TYPE _type, object[] _params, GDDQuestStatus.ActiveStatus _actv, GDSQuestConfig.Purpose _pps, int _key_pps_idx, bool _check_only, List<uint> _add_item_list, GDSQuestConfig.CATEGORY _ctgr, GDSQuestConfig.UpdateData _upd_data)
    {
      
        // The event type is first matched against the purpose type, with some purposes accepting
        // related events; then a per-type test reads the boxed _params. Unboxing needs the exact
        // boxed type, so callers have to pass uint, byte, ushort, ulong or float exactly where
        // each case casts.
        if (_actv == null || _pps == null)
        {
            return false;
        }

        bool clear_pps = false;
        // UPDATE re-tests hunting and production purposes from stored or held counts, without any
        // new event data.
        bool is_upd = (_type == PPS_TYPE.UPDATE);
        bool is_type_match = (_pps.type == _type);
        // Hunting purposes also react to HUNT and UPDATE events; BTL_END reacts to wins and
        // losses; OBTAIN and PRODUCT react to each other and to REPORT; HP_UNDER_EITHER reacts to
        // either side's HP event.
        if (_pps.type == PPS_TYPE.OBTAIN_HUNT || _pps.type == PPS_TYPE.HUNT)
        {
            is_type_match |= is_type_match || is_upd || (_type == PPS_TYPE.HUNT);
        }
        else if(_pps.type == PPS_TYPE.BTL_END || _pps.type == PPS_TYPE.BTL_END_ENC)
        {
            is_type_match |= (_type == PPS_TYPE.BTL_WIN || _type == PPS_TYPE.BTL_LOSE);
        }
        else if (_pps.type == PPS_TYPE.BTL_BGN_ENC)
        {
            is_type_match |= (_type == PPS_TYPE.BTL_BGN);
        }
        else if (_pps.type == PPS_TYPE.BTL_WIN_ENC)
        {
            is_type_match |= (_type == PPS_TYPE.BTL_WIN);
        }
        else if (_pps.type == PPS_TYPE.BTL_LOSE_ENC)
        {
            is_type_match |= (_type == PPS_TYPE.BTL_LOSE);
        }
        else if (_pps.type == PPS_TYPE.OBTAIN)
        {
            is_type_match |= (_type == PPS_TYPE.PRODUCT || _type == PPS_TYPE.REPORT);
        }
        else if (_pps.type == PPS_TYPE.PRODUCT)
        {
            is_type_match |= (_type == PPS_TYPE.OBTAIN || _type == PPS_TYPE.REPORT || is_upd);
        }
        else if (_pps.type == PPS_TYPE.HP_UNDER_EITHER)
        {
            is_type_match |= ((_type == PPS_TYPE.HP_UNDER_ENM || _type == PPS_TYPE.HP_UNDER_PTY));
        }

        if (!is_type_match)
        {
            return false;
        }

        bool is_add_done = false;
        // Zero when no parameters were passed; only the dungeon route case checks it.
        int param_num = (_params != null) ? _params.Length : 0;
        switch (_pps.type)
        {
            case PPS_TYPE.OBTAIN_HUNT:  // 収集(戦闘終了＋アイテム)：第1,2引数：アイテムID、必要個数、第3,4，5引数：戦闘エンカウント
            case PPS_TYPE.HUNT:
                // Expected layout: [0] enemy ID as uint, [1] count as byte, [2] map ID as uint,
                // [3] rank as byte, [4] enemy level as ushort.
                byte key_cnt = _actv.GetKeyCount(_key_pps_idx);
                if (is_upd || (_pps.enemy_id == (uint)_params[0]))
                {
                    byte add_num = 0;
                    if (!is_upd)
                    {
                        uint map_id = _pps.map_id;
                        // A purpose with a map needs the same map and exactly its rank. One
                        // without a map accepts any map when the battle level is at least enm_lv;
                        // for example enm_lv 10 with level 12 counts.
                        if (map_id == 0u || map_id == (uint)_params[2])
                        {
                            if (((map_id != 0u) && (_pps.rank == (byte)_params[3])) || ((map_id == 0u) && (_pps.enm_lv <= (ushort)_params[4])))
                            {
                                add_num = (byte)_params[1]; is_add_done = true;
                                if (_pps.type == PPS_TYPE.OBTAIN_HUNT)
                                {
                                    // Hunt-and-collect purposes gain at most one per event,
                                    // whatever count the event reports.
                                    add_num = (add_num >= 1) ? (byte)1 : (byte)0;
                                }
                            }
                        }
                    }

                    // The new count is computed and capped without storing it. Example: current 2,
                    // add 3, need 4 gives key_cnt 4 and real_add_num 2, so two item IDs are queued
                    // for the drop display.
                    if (_check_only)
                    {
                        var curr_cnt = _actv.GetKeyCount(_key_pps_idx);
                        var new_cnt = (byte)(curr_cnt + add_num);
                        key_cnt = (new_cnt > _pps.param_val) ? (byte)_pps.param_val : new_cnt;
                        var real_add_num = (byte)(key_cnt - curr_cnt);
                        if (_pps.type == PPS_TYPE.OBTAIN_HUNT && real_add_num > 0)
                        {   // ドロップアイテムを保持しておく
                            for (int i = 0; i < real_add_num; ++i)
                            {
                                _add_item_list.Add(_pps.item_id);
                            }
                        }
                    }
                    else
                    {
                        var old_cnt = _actv.GetKeyCount(_key_pps_idx);
                        // UpdateKeyCount stores the capped count and returns it.
                        key_cnt = _actv.UpdateKeyCount(add_num, _key_pps_idx, _pps.param_val);
                    }
                }
                // For UPDATE events add_num stays 0, so this re-tests the stored count.
                clear_pps = (key_cnt >= _pps.param_val);
                break;

            case PPS_TYPE.OBTAIN:   // 入手(所持数直接参照)：第1,2引数：アイテムID、必要個数
                byte item_num = 0;
                // Materials count higher qualities as well. The held count is stored whatever the
                // event, but the purpose clears only on a REPORT event or for important items and
                // quest consumables. Ordinary items that reach the count stay open until reported.
                if (GDSItemConfig.GetCategory(_pps.item_id) == GDSItemConfig.CATEGORY.MATERIAL)
                {
                    item_num = (byte)PlayDataManager.InventoryStatus.GetMaterialItemNumContainsUpperQuality(_pps.item_id);
                }
                else
                {
                    item_num = (byte)PlayDataManager.InventoryStatus.GetItemNum(_pps.item_id);
                }
                _actv.SetKeyCount(item_num, _key_pps_idx);
                if (item_num >= _pps.param_val)
                {
                    if (_type == PPS_TYPE.REPORT || GDSItemConfig.GetCategory(_pps.item_id) == GDSItemConfig.CATEGORY.IMPORTANT
						|| (GDSItemConfig.GetCategory(_pps.item_id) == GDSItemConfig.CATEGORY.CONSUME && GDSItemConfig.GetType(_pps.item_id) == GDSItemConfig.TYPE.CONSUME_QUEST))
                    {   // 報告または重要アイテムはそのまま
                        clear_pps = true;
                    }
                }
                // Marks the purpose as progressed so it is listed even when it does not clear.
                is_add_done = true;
                break;

            case PPS_TYPE.PRODUCT:  // 製作(所持数直接参照)：第1,2引数：アイテムID、必要個数
                // Clears under the same rule as OBTAIN but without the quest consumable case.
                // is_add_done stays false, so the purpose is listed only when it clears.
                byte make_num = (byte)CheckProductNum(_pps.item_id);
                _actv.SetKeyCount(make_num, _key_pps_idx);
                if (make_num >= _pps.param_val)
                {
                    if (_type == PPS_TYPE.REPORT || GDSItemConfig.GetCategory(_pps.item_id) == GDSItemConfig.CATEGORY.IMPORTANT)
                    {   // 報告または重要アイテムはそのまま
                        clear_pps = true;
                    }
                }
                break;

            case PPS_TYPE.TRANSPORT:    // 配達(マップ訪問)：マップID
                // For random quests, _params[0] is the visited map. It has to be a TRANSFER spot
                // of a town, and only base map IDs are compared, so any map sharing the
                // destination's base counts.
                if (_ctgr == CATEGORY.RANDOM)
                {   // ランダムクエストの場合、エリアの訪問判定をチェックする
                    GDSTownConfig.Town town = GameDataManager.TownConfig.SearchTown(
                        GDSMapConfig.GetMapBaseID((uint)_params[0]));
                    if (town != null)
                    {
                        GDSTownConfig.Spot spot = town.SearchSpot((uint)_params[0]);
                        if (spot != null && spot.type == GDSTownConfig.SPOT_TYPE.TRANSFER)
                        {	// 移動判定
                            clear_pps = GDSMapConfig.GetMapBaseID(_pps.param_id) == GDSMapConfig.GetMapBaseID((uint)_params[0]);
                        }
                    }
                }
                else
                {
                    // For other quests the visited map must equal param_id, which for TRANSPORT is
                    // slot 1.
                    clear_pps = (_pps.param_id == (uint)_params[0]);
                }
                if (!_check_only && clear_pps)
                {
                    _actv.UpdateKeyCount(1, _key_pps_idx, 1);
                }
                break;

            case PPS_TYPE.PRE_MAP_VISIT:    // 全開放エリア／マップへの訪問：マップID
            case PPS_TYPE.MAP_VISIT:    // 追加訪問（到達対象）エリア／マップへの訪問：マップID
            case PPS_TYPE.POINT_VISIT:    // 追加訪問（ポイント対象）エリア／マップへの訪問：マップID
            case PPS_TYPE.DGN_ROOT_SEL_IN:    // ダンジョンルート指定進入：ダンジョンID、ルートNo
            case PPS_TYPE.DGN_ROOT_IN:    // ダンジョンルート進入：ダンジョンID、ルートID
                // _params[0] is compared with slot 0. Dungeon route purposes also compare rank
                // (slot 1) with _params[1] when a second value is passed.
                clear_pps = (_pps.param_id == (uint)_params[0]);

				if (_pps.type == PPS_TYPE.DGN_ROOT_SEL_IN || _pps.type == PPS_TYPE.DGN_ROOT_IN) {
					if (param_num >= 2) {
						clear_pps &= 
							(_pps.rank == (uint)_params [1]);
					}
				}
                if (_pps.type == PPS_TYPE.TRANSPORT && !_check_only && clear_pps)
                {
                    _actv.UpdateKeyCount(1, _key_pps_idx, 1);
                }
                break;

            case PPS_TYPE.QUEST_TALK:   // 依頼者話しかける：依頼者ID
                // _params[0] is the quest ID being talked about and _params[1] the character; a
                // param_id of 0 accepts any character.
                bool is_talk = (_actv.Quest.id == (uint)_params[0]);
                is_talk &= (_pps.param_id == 0 || _pps.param_id == (uint)_params[1]);
                clear_pps = is_talk;
                break;

            case PPS_TYPE.BTL_BGN:      // 戦闘開始：戦闘ID
            case PPS_TYPE.BTL_END:      // 戦闘終了（苦節除く）：戦闘ID
            case PPS_TYPE.BTL_WIN:      // 戦闘勝利（苦節除く）：戦闘ID
            case PPS_TYPE.BTL_LOSE:     // 戦闘敗退（苦節除く）：戦闘Id
            case PPS_TYPE.BTL_BGN_ENC:  // 戦闘開始：Encount文字列
            case PPS_TYPE.BTL_END_ENC:  // 戦闘終了（苦節除く）：Encount文字列
            case PPS_TYPE.BTL_WIN_ENC:  // 戦闘勝利（苦節除く）：Encount文字列
            case PPS_TYPE.BTL_LOSE_ENC: // 戦闘敗退（苦節除く）：Encount文字列
                // _params[0] must be the boxed ulong encounter key, matched against the key built
                // from slots 0 and 1.
                clear_pps = (_pps.encount_id == (ulong)_params[0]);
                break;

            case PPS_TYPE.HP_UNDER_ENM:     // 敵HP条件：第1引数：N%以下、第2引数：条件敵ID
            case PPS_TYPE.HP_UNDER_PTY:     // メンバーHP条件：第1引数：N%以下
            case PPS_TYPE.HP_UNDER_EITHER:  // 敵orメンバーHP条件：第1引数：N%以下
                // The event's HP ratio must be at or below the threshold; for example a threshold
                // of 30 passes at 25. Enemy variants also need the enemy ID in _params[1] when one
                // is passed.
                clear_pps = ((float)_params[0] <= _pps.param_valf);
                if (clear_pps)
                {
                    if (_pps.type == PPS_TYPE.HP_UNDER_ENM || _pps.type == PPS_TYPE.HP_UNDER_EITHER)
                    {   // 敵の場合
                        if (_params.Length >= 2)
                        {
                            clear_pps = (((uint)(_params[1]) == _pps.enemy_id));
                        }
                    }
                }
                break;

            case PPS_TYPE.USE_DAIMASEKI:    // 魔石使用操作：第1引数：魔石Lv
                // With param_id 0 the purpose does not clear here; otherwise the stone level is
                // compared as a byte.
                if (_pps.param_id != 0)
                {
                    clear_pps = (byte)_params[0] == (byte)_pps.param_id;    // 魔石lvを入力する場合……
                }
                break;

            case PPS_TYPE.PRE_DGN_BOSS_BTL: // ダンジョンボス戦闘開始前遭遇：ダンジョンエリアID、強さ
                // Starts true and each configured slot narrows it, so a purpose with no slots, or
                // an event with null parameters, clears at once.
                clear_pps = true;
                int param_len = _pps.GetParamNum();
                if(_params != null)
                {
                    if(param_len > 0)
                    {
                        clear_pps &= (_pps.param_id == (uint)_params[0]);
                    }
                    if (param_len > 1)
                    {
                        clear_pps &= ((byte)_pps.rank == (byte)_params[1]);
                    }
                    if (param_len > 2)
                    {
                        clear_pps &= (_pps.GetParamInt(2) == (int)_params[2]);
                    }
                }
                break;

            default:
                break;
        }

        // Counted or cleared purposes are recorded for the caller's progress display.
        if (is_add_done || clear_pps)
        {
            _upd_data.AddProgressPurpose(_pps);
        }

        return clear_pps;
    }

    //============================================================
    // 製作数をチェック
    public static int CheckProductNum(uint _item_id)
    {
		// Equipment counts only self-made pieces, materials include higher qualities, and other
		// items use the plain held count; each result is cast to byte.
		int product_num = 0;
		if (GDSItemConfig.IsEquip (_item_id)) 
		{
			product_num = (byte)PlayDataManager.InventoryStatus.GetSelfMakeEquipNum( _item_id);
		} else if (GDSItemConfig.GetCategory(_item_id) == GDSItemConfig.CATEGORY.MATERIAL) {
			product_num = (byte)PlayDataManager.InventoryStatus.GetMaterialItemNumContainsUpperQuality(_item_id);
		} else {
			product_num = (byte)PlayDataManager.InventoryStatus.GetItemNum( _item_id);
		}
        return product_num;
    }

    //============================================================
    // 未表示達成クエストを弾く
    public uint[] SearchAchieveQuestNotYetShown(TYPE _type = GDSQuestConfig.TYPE.NONE)
    {
        // Returns active quests of the notice types whose current key set is complete and whose
        // notice is not yet shown. With a type other than NONE, only quests of that type are
        // returned.
        List<uint> ret_arr = new List<uint>();
        GDDQuestStatus q_stat = PlayDataManager.QuestStatus;
        foreach (var actv in q_stat.ActiveStatusList)
        {
            if (actv == null)
            {   // 進行中クエストステータスが格納されていない
                continue;
            }
            if (!actv.is_showed_achieve && IsShowAchieveTelop(actv.quest_id))
            {   // 未表示？
                GDSQuestConfig.QuestBase quest = SearchQuestConfig(actv.quest_id);
                if (quest == null || ((_type != GDSQuestConfig.TYPE.NONE) && (_type != quest.type)))
                {   // クエストマスタが見つからない、またはQuest-IDのタイプ指定が指定機能と一致しない
                    continue;
                }
                if (actv.IsClearCurKeyPurposeAll)
                {
                    ret_arr.Add(quest.id);
                }
            }
        }
        return ret_arr.ToArray();
    }

    //============================================================
    // 指定クエストの表示済みフラグを立てる
    public void UpdateAchievedFlag(uint _quest_id)
    {
        // Sets the flag on the first active status with this quest ID only.
        GDDQuestStatus q_stat = PlayDataManager.QuestStatus;
        foreach (var actv in q_stat.ActiveStatusList)
        {
            if (actv == null)
            {   // 進行中クエストステータスが格納されていない
                continue;
            }
            if (actv.quest_id == _quest_id)
            {
                actv.is_showed_achieve = true;
                break;
            }
        }
    }

    //============================================================
    // NPCに該当する、受注可能/終了可能な Quest を検索する
    public void SearchNPCQuest(uint _chara_id, ref QuestWithPriority _story_quest, ref QuestWithPriority _other_quest)
    {
        // Parsed quests qualify when they are open, never cleared, have this character as an NPC
        // who is not a delivery target, and have talk text for the current phase and NPC type.
        // Random quests need only the NPC match. Candidates are then ranked, and the best story
        // quest and best other quest are returned through the ref arguments, null when none exist.
        GDDQuestStatus q_stat = PlayDataManager.QuestStatus;
        List<QuestWithPriority> candidate_list = new List<QuestWithPriority>();

        //-------------------------------------------------------------------
        // 静的NPCリストの探索
        foreach (var quest in QuestList)
        {
            if (quest.NpcList == null)
            {
                continue;
            }

            GDDQuestStatus.BaseStatus b_stat = q_stat.GetBaseStatus(quest.id);
            if (b_stat == null || !b_stat.is_open || b_stat.clear_cnt > 0)
            {
                continue;
            }
            // テキストがあるかどうかのみをチェックしています
            foreach (var npc in quest.NpcList)
            {
                if (npc.chara_id == _chara_id && !IsTransportThisCharaQuest( quest, b_stat, _chara_id ))
                {
                    GDSQuestTalk.TalkInfo t_info = GameDataManager.QuestTalk.SelectCurrentTalk(quest.id, b_stat.PhaseNo, npc.type);
                    if(t_info == null)
                    {   // テキストがない
                        continue;
                    }
                    candidate_list.Add(new QuestWithPriority(quest, npc));
                }
            }
        }

        //-------------------------------------------------------------------
        // ランダムクエスト：動的NPCリストの探索
        foreach (var quest in PlayDataManager.QuestStatus.RandomQuestList.Values)
        {
            if (quest == null)
            {
                continue;
            }
            GDDQuestStatus.BaseStatus b_stat = q_stat.GetBaseStatus(quest.id);
            // b_stat may be null here; IsTransportThisCharaQuest then returns false, so the NPC
            // still qualifies.
            foreach (var npc in quest.NpcList)
            {
                if (npc.chara_id == _chara_id && !IsTransportThisCharaQuest( quest, b_stat, _chara_id ))
                {
                    candidate_list.Add(new QuestWithPriority(quest, npc));
                }
            }
        }

        //-------------------------------------------------------------------
        // 優先度を決める
        foreach (var cand in candidate_list)
        {
            SetQuestPriority(cand);
        }

        //-------------------------------------------------------------------
        // 優先度で並び替える
        candidate_list.Sort(CompareByQuestPriority);

        //-------------------------------------------------------------------
        // 優先度が最大のクエストを探す
        GDSQuestConfig.QuestWithPriority ret_story_quest = null, ret_other_quest = null;
        SetQuestByPriority(candidate_list, ref ret_story_quest, ref ret_other_quest);
        _story_quest = ret_story_quest; 
        _other_quest = ret_other_quest; 
    }

    //-------------------------------------------------------------------
    /// 運搬対象の NPC では無いか
    private static bool IsTransportThisCharaQuest( QuestBase _quest, GDDQuestStatus.BaseStatus _status, uint _chara_id )
    {
		// True when this is an active TRANSPORT quest and a purpose of its current phase names
		// this character; for TRANSPORT, chara_id is slot 2, the delivery target. That NPC is then
		// not offered the quest.
		if (_quest == null || _status == null) 
		{
			return false;
		}
		if (_quest.type == GDSQuestConfig.TYPE.TRANSPORT) // 対象依頼主が依頼対象になる運搬クエストか
		{
			GDDQuestStatus.ActiveStatus actv =
				PlayDataManager.QuestStatus.SearchActiveStatus (_quest.id);
			if (actv != null) {
				int curr_phase_idx = _quest.SearchPhaseIdx(_status.PhaseNo);
				var curr_phase = _quest.GetPhase(curr_phase_idx );
				if (curr_phase != null) {
					var phase_len = curr_phase.PurposeCnt;
					for (var pps_cnt = 0; pps_cnt < phase_len; pps_cnt++) {
						var pps = curr_phase.GetPurpose(pps_cnt);
						if (pps != null && pps.chara_id == _chara_id ) {
							return true;
						}
					}
				}
			}
		}
		return false;
    }

    //------------------------------------------------------------------------
    /// 各 NpcList に対し、優先度を決める
    private static void SetQuestPriority(QuestWithPriority _qwp)
    {
        // Lower values win. A requester or reporter of an active quest gets a COMPLETE rank when
        // its current key set is done, otherwise an ACCEPT rank; an inactive quest gets an
        // UN_ACCEPT rank; member NPCs get MEMBER ranks. A category outside the three leaves
        // UNKNOWN.
        if (_qwp == null || _qwp.quest_base == null || _qwp.npc == null)
        {
            return;
        }

        GDSQuestConfig.QuestBase quest_base = _qwp.quest_base;
        GDDQuestStatus.ActiveStatus actv = PlayDataManager.QuestStatus.SearchActiveStatus(quest_base.id);
        if (_qwp.npc.type == GDSQuestConfig.NPC_TYPE.REQUEST || _qwp.npc.type == GDSQuestConfig.NPC_TYPE.REPORTED)
        {
            if (actv != null)
            {
                if (actv.IsClearCurKeyPurposeAll)
                {
                    if (quest_base.category == GDSQuestConfig.CATEGORY.STORY)
                    {
                        _qwp.priority = Priority.STORY_COMPLETE;
                    }
                    else if (quest_base.category == GDSQuestConfig.CATEGORY.NORMAL)
                    {
                        _qwp.priority = Priority.NORMAL_COMPLETE;
                    }
                    else if (quest_base.category == GDSQuestConfig.CATEGORY.RANDOM)
                    {
                        _qwp.priority = Priority.RANDOM_COMPLETE;
                    }

					// 依頼者と報告先が異なる場合、依頼者側の優先度を下げて
					// 報告先より後に終了連絡が来るようにする。
					if (quest_base.SearchNpc (NPC_TYPE.REQUEST) != quest_base.SearchNpc (NPC_TYPE.REPORTED)
						&& _qwp.npc.type == GDSQuestConfig.NPC_TYPE.REQUEST) 
					{
						// Example: STORY_COMPLETE 0 + 3 = 3, the same as STORY_ACCEPT, so the
						// report NPC at 0 comes first. When no separate reporter exists, SearchNpc
						// returns the same object for both types and no penalty applies.
						_qwp.priority += 3;
					}
                }
                else
                {
                    if (quest_base.category == GDSQuestConfig.CATEGORY.STORY)
                    {
                        _qwp.priority = Priority.STORY_ACCEPT;
                    }
                    else if (quest_base.category == GDSQuestConfig.CATEGORY.NORMAL)
                    {
                        _qwp.priority = Priority.NORMAL_ACCEPT;
                    }
                    else if (quest_base.category == GDSQuestConfig.CATEGORY.RANDOM)
                    {
                        _qwp.priority = Priority.RANDOM_ACCEPT;
                    }
                }
            }
            else
            {	// 未受注
                // Example: 20380001 % 100000 = 80001, and 80001 / 10000 = 8, so that quest gets
                // EVENT_UN_ACCEPT, which sorts before un-accepted story quests.
                if (((quest_base.id % 100000u) / 10000u) == 8u/*イベントクエスト*/)
                {
                    _qwp.priority = Priority.EVENT_UN_ACCEPT;
                }
                else if (quest_base.category == GDSQuestConfig.CATEGORY.STORY)
                {
                    _qwp.priority = Priority.STORY_UN_ACCEPT;
                }
                else if (quest_base.category == GDSQuestConfig.CATEGORY.NORMAL)
                {
                    _qwp.priority = Priority.NORMAL_UN_ACCEPT;
                }
                else if (quest_base.category == GDSQuestConfig.CATEGORY.RANDOM)
                {
                    _qwp.priority = Priority.RANDOM_UN_ACCEPT;
                }
            }
        }
        else
        {
            if (quest_base.category == GDSQuestConfig.CATEGORY.STORY)
            {
                _qwp.priority = Priority.STORY_MEMBER;
            }
            else if (quest_base.category == GDSQuestConfig.CATEGORY.NORMAL)
            {
                _qwp.priority = Priority.NORMAL_MEMBER;
            }
            else if (quest_base.category == GDSQuestConfig.CATEGORY.RANDOM)
            {
                _qwp.priority = Priority.RANDOM_MEMBER;
            }
        }
    }

    //============================================================
    /// 優先度を比較
    /// 優先度が高いほど小さい整数値として比較したい
    private static int CompareByQuestPriority(QuestWithPriority x, QuestWithPriority y)
    {
        // All Priority values are zero or positive, so the subtraction stays within int even with
        // UNKNOWN. Ties compare the last three ID digits; 20300015 gives 15, so the lower number
        // sorts first.
        int ret = x.priority - y.priority;
        if (ret == 0)
        {   // クエストのidが若い方を優先
            ret = (int)(x.quest_base.id % 1000) - (int)(y.quest_base.id % 1000);
        }
        return ret;
    }

    //============================================================
    /// 優先度順に並んでいるFQuestListから、優先度が最大のクエストを探す
    private static void SetQuestByPriority(List<QuestWithPriority> _quest_list, ref QuestWithPriority _story_quest, ref QuestWithPriority _other_quest)
    {   // 優先度で並び替えられていることが前提

        // The list has to be sorted already; the first story entry and the first non-story entry
        // are taken, and the loop stops once both are found.
        foreach (var quest in _quest_list)
        {
            if (quest.quest_base.category == GDSQuestConfig.CATEGORY.STORY)
            {
                if (_story_quest == null)
                {
                    _story_quest = quest;
                }
            }
            else
            {
                if (_other_quest == null)
                {
                    _other_quest = quest;
                }
            }

            if (_story_quest != null && _other_quest != null)
            {
                break;
            }
        }
    }

    //============================================================
    // ランダムクエスト作成
    //============================================================
    public GDDQuestStatus.ActiveQuest CreateRandomQuest(uint _map_id, uint _chara_id)
    {
        // Builds a one-phase quest from the lottery result: one requester NPC, an optional job
        // level condition, phase number 2, important purposes in key set 0, and a money reward
        // followed by item rewards. The quest is then stored in play data with its rank and reward
        // indexes. Returns null when the lottery gives nothing.
        GDSRandomQuestConfig.RsltLotRandomQuest rslt = GameDataManager.RandomQuestConfig.LotRandomQuest(_chara_id);
        if (rslt == null)
        {
            return null;
        }

        GDDQuestStatus.ActiveQuest new_quest = new GDDQuestStatus.ActiveQuest();
        // The ID comes from play data as a free random status slot for the purpose type cast to a
        // quest type, which works because the first five values of both enums are the same.
        new_quest.id = PlayDataManager.QuestStatus.SearchEnmptyRandomStatusIdx((GDSQuestConfig.TYPE)rslt.pps_type);
        new_quest.map_id = _map_id;

        // 依頼者
        int cnt = 0;
        new_quest.SetupNpc(1, ref cnt);
        GDSQuestConfig.Npc npc = new GDSQuestConfig.Npc();
        npc.type = GDSQuestConfig.NPC_TYPE.REQUEST;
        npc.chara_id = _chara_id;
        new_quest.AddNpc(npc, ref cnt);

        // 受注条件
        if(rslt.need_job_lv > 0)
        {
            new_quest.accept_cond = new AcceptCond[1];
            new_quest.accept_cond[0] = new AcceptCond {
                type = ACCEPT_COND_TYPE.ANY_JOB,
                lv = (byte)rslt.need_job_lv
            };
        }

        // フェイズ
        cnt = 0;
        new_quest.SetupPhase(1, ref cnt);
        GDSQuestConfig.Phase phase = new GDSQuestConfig.Phase();
        phase.no = 2;  // ランダムクエストの場合常にNO2をつける仕様
        new_quest.AddPhase(phase, ref cnt);

        // 目的達成条件
        int pps_cnt = 0;
        phase.SetupPurpose(rslt.pps_info.Length, ref pps_cnt);
        // Filled at pps_cnt before AddPurpose increments it, so the key set keeps the same order
        // as the phase purposes.
        Purpose[] add_item_pps_list = new Purpose[rslt.pps_info.Length];
        foreach (var rslt_pps in rslt.pps_info)
        {
            Purpose new_pps = new Purpose();
            new_pps.key_set_idx = 0;
            new_pps.type = rslt.pps_type;
            new_pps.important = true;
            var pps_len = rslt_pps.param_list.Length;
            new_pps.SetupParam(pps_len);
            for (int i = 0; i < pps_len; ++i)
            {
                // Slot 1 is the count. Codes 0, 2 and 3 are replaced by a random value in 1 to 3,
                // 2 to 3 and 3 to 4, since Random.Range with ints excludes its upper bound, hence
                // max_num + 1. Any other value is kept as given.
                int val = (int)rslt_pps.param_list[i];
                if(i == 1)
                {   // 数量の場合
                    int min_num = 0;
                    int max_num = 0;
                    switch(val)
                    {
                        case 0:
                            min_num = 1;
                            max_num = 3;
                            break;
                        case 2:
                            min_num = 2;
                            max_num = 3;
                            break;
                        case 3:
                            min_num = 3;
                            max_num = 4;
                            break;
                        default:
                            break;
                    }
                    if (min_num > 0 && max_num > 0)
                    {
                        val = UnityEngine.Random.Range(min_num, max_num + 1); // 左から、指定整数、最大-1
                    }
                }
                new_pps.SetParamInt(i, val);
            }

            add_item_pps_list[pps_cnt] = new_pps;
            phase.AddPurpose(new_pps, ref pps_cnt);
        }
        // 重要目的を設定する
        new_quest.SetKeyPurpose(new Purpose[][] { add_item_pps_list });

		// 報酬
		int reward_cnt = 1;
        if (rslt.reward_item_list != null)
        { 
			reward_cnt += rslt.reward_item_list.Length;
        }
		int cnt_reward = 0;
		new_quest.SetupReward (reward_cnt, ref cnt_reward );
		{
			GDSQuestConfig.Reward info = new GDSQuestConfig.Reward ();
			info.type = GDSQuestConfig.REWARD_TYPE.MONEY;
			info.val = rslt.reward_money;
			new_quest.AddReward (info, ref cnt_reward);
		}
        if (reward_cnt > 1)
        {
            foreach (var data in rslt.reward_item_list)
            {
				GDSQuestConfig.Reward  info = new GDSQuestConfig.Reward();
				info.type = GDSQuestConfig.REWARD_TYPE.ITEM;
				info.item_id = data.id;
				info.val = data.num;
                new_quest.AddReward(info, ref cnt_reward );
            }
        }

        //============================================================
        GDDQuestStatus.RandomStatus write_data = PlayDataManager.QuestStatus.AddRandomQuest(new_quest);
        write_data.rank    = (byte)rslt.reward_rank; 
        write_data.reward_idx = (byte)rslt.reward_idx;
        write_data.bonus_idx  = (byte)rslt.bonus_idx;

        Debug.Log ("------------------------------");
		Debug.Log ("[rank]"     + rslt.reward_rank);
		Debug.Log ("[reward_idx]" + rslt.reward_idx);
		Debug.Log ("[bonus_idx]"  + rslt.bonus_idx);
		Debug.Log ("------------------------------");
        return new_quest;
    }

	// ============================================================
	// IDの生成
	public static uint CreateQuestID( GDSQuestConfig.CATEGORY _ctgr, GDSQuestConfig.TYPE _type, uint _num )
	{
		// Inverse of GetCatergory, GetQuestType and QuestNo: (NORMAL, HUNT, 15) gives 20000000 +
		// 300000 + 15 = 20300015. _num must stay below 100000 and the type below 100, or the
		// digits overlap.
		return ((uint)_ctgr * 10000000u) + ((uint)_type * 100000u) + _num;
	}

    //============================================================
    /// 進行中クエスト数
    public int GetActiveQuestNum(bool _contain_dummy = false)
    {
        // Type NONE quests count only when _contain_dummy is true.
        int num = 0;
        foreach (var actv in PlayDataManager.QuestStatus.ActiveStatusList)
        {            
			if (actv == null )
			{	// 進行中クエストステータスが存格納されていない
				continue;
			}

			if (_contain_dummy || GetQuestType (actv.quest_id) != TYPE.NONE) {
				++num;
			} 
        }
        return num;
    }

    //============================================================
    // 対象物あつめ
    //============================================================
    public uint[] SearchAllTargetIDs(TYPE _type, CATEGORY _category = CATEGORY.NONE)
    {
        // For active quests of the type (and of the category unless it is NONE), collects the
        // param_id of each purpose in the current key set whose count is still below the required
        // count, without duplicates.
        List<uint> tgt_list = new List<uint>();
        foreach (var actv in PlayDataManager.QuestStatus.ActiveStatusList)
        {
            if (actv == null)
            {
                continue;
            }
            var quest = SearchQuestConfig(actv.quest_id);
            if (quest == null || quest.type != _type)
            {
                continue;
            }
            if(((int)_category != 0) && (quest.category != _category))
            {
                continue;
            }
            // cnt advances only for non-null entries, so it indexes key_pps_cnt by position among
            // real purposes.
            uint cnt = 0;
            foreach (var pps in quest.key_pps_array[actv.key_pps_set_idx])
            {
                if (pps == null)
                {
                    continue;
                }
                if (!tgt_list.Contains(pps.param_id))
                {   // 未追加でクリアしていないことが条件
                    if (actv.key_pps_cnt[cnt] < pps.param_val)
                    {
                        tgt_list.Add(pps.param_id);
                    }
                }
                ++cnt;
            }
        }
        return tgt_list.ToArray();
    }

    //============================================================
    // 進行中の掃討クエストで未達成の目的を集める
    //============================================================
    public Purpose[] SearchHuntTargetPurpose()
    {
        // Same walk as SearchAllTargetIDs for HUNT quests, but collects the purpose objects and
        // removes duplicates by reference.
        List<Purpose> pps_list = new List<Purpose>();
        foreach (var actv in PlayDataManager.QuestStatus.ActiveStatusList)
        {
            if (actv == null)
            {
                continue;
            }
            var quest = SearchQuestConfig(actv.quest_id);
            if (quest == null || quest.type != TYPE.HUNT)
            {
                continue;
            }
            uint cnt = 0;
            foreach (var pps in quest.key_pps_array[actv.key_pps_set_idx])
            {
                if (pps == null)
                {
                    continue;
                }
                if (!pps_list.Contains(pps))
                {   // 未追加でクリアしていないことが条件
                    if (actv.key_pps_cnt[cnt] < pps.param_val)
                    {
                        pps_list.Add(pps);
                    }
                }
                ++cnt;
            }
        }
        return pps_list.ToArray();
    }
        

    //============================================================
    // ターゲット対象の目的進捗
    //============================================================
    public PurposeProgress[] SearchPurposeProgress(TYPE _type, uint _id, bool _sort_target_progress = false)
    {
        // Each quest contributes at most its first unfinished purpose targeting _id. Sorting puts
        // the smallest remaining count first; target 5 with progress 2 gives 3.
        List<PurposeProgress> ret_pps_prgs_list = new List<PurposeProgress>();
        foreach (var actv in PlayDataManager.QuestStatus.ActiveStatusList)
        {
            if (actv == null)
            {
                continue;
            }
            var quest = SearchQuestConfig(actv.quest_id);
            if (quest == null || quest.type != _type)
            {
                continue;
            }
            uint cnt = 0;
            foreach (var pps in quest.key_pps_array[actv.key_pps_set_idx])
            {
                if (pps == null)
                {
                    continue;
                }
                if (pps.param_id == _id)
                {   // ターゲットID一致
                    if (actv.key_pps_cnt[cnt] < pps.param_val)
                    {
                        PurposeProgress pps_prg = new PurposeProgress();
                        pps_prg.TargetID = _id;
                        pps_prg.TargetNum = pps.param_val;
                        pps_prg.ProgressNum = actv.key_pps_cnt[cnt];
                        ret_pps_prgs_list.Add(pps_prg);
                        break;
                    }

                }
                ++cnt;
            }
        }
        if(_sort_target_progress)
        {
            ret_pps_prgs_list.Sort((x, y) =>
            {
                return (int)(x.TargetNum - x.ProgressNum) - (int)(y.TargetNum - y.ProgressNum);
            });
        }
        return ret_pps_prgs_list.ToArray();
    }

    //============================================================
    // ターゲット対象の目的進捗
    //============================================================
    public PurposeProgress[] SearchPurposeProgress(TYPE _type, Purpose _pps, bool _sort_target_progress = false, bool is_contain_clear_pps = false)
    {
        // Matches the purpose by reference. is_contain_clear_pps also keeps finished purposes,
        // whose remaining count can be 0.
        List<PurposeProgress> ret_pps_prgs_list = new List<PurposeProgress>();
        foreach (var actv in PlayDataManager.QuestStatus.ActiveStatusList)
        {
            if (actv == null)
            {
                continue;
            }
            var quest = SearchQuestConfig(actv.quest_id);
            if (quest == null || quest.type != _type)
            {
                continue;
            }
            uint cnt = 0;
            foreach (var pps in quest.key_pps_array[actv.key_pps_set_idx])
            {
                if (pps == null)
                {
                    continue;
                }
                if (pps == _pps)
                {   // ターゲットID一致
                    if (is_contain_clear_pps || (actv.key_pps_cnt[cnt] < pps.param_val))
                    {
                        PurposeProgress pps_prg = new PurposeProgress();
                        pps_prg.TargetID = pps.param_id;
                        pps_prg.TargetNum = pps.param_val;
                        pps_prg.ProgressNum = actv.key_pps_cnt[cnt];
                        ret_pps_prgs_list.Add(pps_prg);
                        break;
                    }

                }
                ++cnt;
            }
        }
        if (_sort_target_progress)
        {
            ret_pps_prgs_list.Sort((x, y) =>
            {
                return (int)(x.TargetNum - x.ProgressNum) - (int)(y.TargetNum - y.ProgressNum);
            });
        }
        return ret_pps_prgs_list.ToArray();
    }

    //============================================================
    // 割込みエンカウントを走査
    ///
    public ulong SearchInterruptEncount(uint _map_id, int _rank)
    {
        return 0ul;
    }

    //============================================================
    // ドロップアイテムを走査
    public BattleManager.QuestDropItem[] SearchDropItemWithEncountID(ulong _encount_id)
    {
        // For each active quest, collects the item IDs of OBTAIN_HUNT purposes in the current key
        // set whose encounter matches; repeated IDs are kept on purpose, and each quest yields one
        // entry under its title.
        List<BattleManager.QuestDropItem> ret_lst = new List<BattleManager.QuestDropItem>();
        foreach (var actv in PlayDataManager.QuestStatus.ActiveStatusList)
        {
            if (actv == null)
            {
                continue;
            }
            GDSQuestConfig.QuestBase quest = SearchQuestConfig(actv.quest_id);
            if (quest == null || quest.GetKeyPurpose(actv.key_pps_set_idx, 0) == null)
            {
                continue;
            }

            List<uint> idx_list = new List<uint>();
            foreach (var pps in quest.key_pps_array[actv.key_pps_set_idx])
            {
                if (pps == null || pps.type != GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT)
                {
                    continue;
                }
                if (pps.encount_id == _encount_id)
                {
                    // なお、重複数値がある場合、重複する数値も戦闘紙芝居側では表示する
                    idx_list.Add(pps.item_id);
                }
            }
            if (idx_list.Count > 0)
            {
                ret_lst.Add(new BattleManager.QuestDropItem(quest.GetTitleText(), idx_list.ToArray()));
            }
        }
        return ret_lst.ToArray();
    }

    //============================================================
    // 目的サマリーテキスト設定
    //============================================================
    public static bool SetPurposeSummaryText(GDSQuestConfig.Purpose _pps, UILabel _label, bool _quick = false)
    {
        // Returns false when no text can be produced; otherwise sets _label.text and returns true.
        // Direct text found through purpose_text_crc wins over the generated summary.
        if (_pps == null || _label == null)
        {
            return false;
        }

        string summary = null;
        if (_pps.purpose_text_crc != 0u)
        {
            summary = GameDataManager.QuestText.SearchTextString(_pps.purpose_text_crc, 1);
        }

        GDSQuestConfig.SHOW_TYPE type = _quick ? GDSQuestConfig.GetShowTypeQuick(_pps.type) : GDSQuestConfig.GetShowType(_pps.type);
        // The generated summary is reached only when summary is empty, which this check guarantees
        // comes with a known type, so text_idx is not -1 when it is used.
        if(type == GDSQuestConfig.SHOW_TYPE.UNKNOWN && string.IsNullOrEmpty(summary))
        {   // 非推奨タイプ かつ 直接設定されていなければ
            return false;
        }

        UILabelReplaceTag rt = GameManager.AddComponentNoDuplication<UILabelReplaceTag>(_label.gameObject);

        int text_idx = (int)type - (int)GDSQuestConfig.SHOW_TYPE.DATA_TOP;
        int text_num = 0;

        string unknown_dst_text = GameDataManager.SystemText.SearchTextString("quest_card_info_dest_unknown");

        // The stone type has no destination, so map, level and rank tags are filled only for the
        // other types; an empty destination for a non-delivery purpose shows the unknown
        // destination text instead.
        if (type != GDSQuestConfig.SHOW_TYPE.DAIMASEKI)
        {
            string dst_map = _pps.GetDestinationName(true);
            if (string.IsNullOrEmpty(dst_map) && !_pps.IsDeliveryPurppose)
            {
                _label.text = unknown_dst_text;
                return true;
            }

            rt.AddReplace("<PPS_MAP>", dst_map);
            rt.AddReplace("<ENM_LV>", "LV" + _pps.enm_lv.ToString());
            var map_type = GDSMapConfig.GetMapType(_pps.view_map_id);
            // The rank tag is blank for story haunts and, while a certain local flag is off, for
            // areas; event ranks show "E", and others show "R" with the number, for example "R3".
            if (map_type == GDSMapConfig.MAP_TYPE.STORY_HAUNT ||
                (map_type == GDSMapConfig.MAP_TYPE.AREA && !PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(1072967082u, false)))
            {
                rt.AddReplace("<RANK>", string.Empty);
            }
            else if (GDSDungeonConfig.Rank.IsEvent((byte)_pps.rank))
            {
                rt.AddReplace("<RANK>", "E");
            }
            else
            {
                rt.AddReplace("<RANK>", "R" + _pps.rank.ToString());
            }
        }

        switch (_pps.type)
        {
            case GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT:
            case GDSQuestConfig.PPS_TYPE.OBTAIN:
                string pps_way = null;
                // text_num selects the sub text of the summary ID, 1 when a rank exists. With an
                // enemy the monster name becomes the method; without one, the item's obtain text
                // or direct text is shown at once and the method returns.
                if (_pps.rank > 0)
                {
                    text_num = 1;
                }
                if (_pps.enemy_id > 0)
                {   // 討伐
                    GDSCharaConfig.MonsterBase mon_base = GameDataManager.CharaConfig.SearchMonsterBase(_pps.enemy_id);
                    if (mon_base != null)
                    {
                        pps_way = mon_base.GetName();
                    }
                    rt.AddReplace("<PPS_WAY>", pps_way);
                }
                else
                {   // 採集
                    var item_base = GameDataManager.ItemConfig.SearchAll( _pps.item_id );
                    if (item_base != null)
                    {
                        if (item_base.obtain_info != null)
                        {
                            _label.text = item_base.obtain_info.GetObtainText(true, summary);
                        }
                        else
                        {
                            _label.text = string.IsNullOrEmpty(summary) ? unknown_dst_text : summary;
                        }
                        return true;
                    }
                }
                break;
            case GDSQuestConfig.PPS_TYPE.HUNT:
                // A map moves the hunting summary to sub text 1.
                if (_pps.map_id > 0)
                {
                    text_num = 1;
                    var pps_map_type = GDSMapConfig.GetMapType(_pps.map_id);
                }
                break;
            case GDSQuestConfig.PPS_TYPE.PRODUCT:
                string pps_product_way = string.Empty;
                // The production method is the skill name for the first make condition of the
                // item's recipe, or empty when no recipe is found.
                var recipe_id = GDSItemConfig.GetRecipeID(_pps.item_id);
                GDSMakeConfig.RecipeInfo recipe_info = GameDataManager.MakeConfig.SearchRecipe((int)recipe_id);
                if (recipe_info != null)
                {
                    int make_condition_type = (int)recipe_info.make_condition[0].type;
                    pps_product_way = GameDataManager.SystemText.SearchTextString("make_pzl_skill_name", make_condition_type);
                }
                rt.AddReplace("<PPS_WAY>", pps_product_way);
                break;
            case GDSQuestConfig.PPS_TYPE.TRANSPORT:
            case GDSQuestConfig.PPS_TYPE.QUEST_CLEAR:
                // The character name goes into the tag only when the character is found.
                GDSCharaConfig.CharaBase chara_base = GameDataManager.CharaConfig.SearchCharaBase(_pps.chara_id);
                if (chara_base != null)
                {
                    rt.AddReplace("<CHR_NAME>", chara_base.GetName());
                }
                break;
            case GDSQuestConfig.PPS_TYPE.DGN_CLEAR:
                rt.AddReplace("<PPS_WAY>", string.Empty);    // 今のところ空
                break;
            default:
                break;
        }


        if (string.IsNullOrEmpty(summary))
        {
            // The template is picked by show type and sub text, then the label's tag replacement
            // fills the values added above.
            _label.text = _label.ReplaceTag(GameDataManager.SystemText.SearchTextString(TEXT_ID_PPS_SUMMARY[text_idx], text_num));
        }
        else
        {
            _label.text = summary;
        }
        return true;
    }

    //============================================================
    // リスタートポイントを走査
    ///
    public GDSTownConfig.SPOT_TYPE GetRestartSpot()
    {
        // Entries are tried in list order and the first one whose conditions all hold wins.
        // Without a match, -1 is cast to SPOT_TYPE.
        foreach (GDSQuestConfig.RestartInfo restart_info in m_RestartInfoList)
        {
            if (restart_info == null)
            {
                continue;
            }

            if (CheckRestartCond(restart_info.restart_cond))
            {
                return (GDSTownConfig.SPOT_TYPE)(restart_info.spot_type);
            }
        }
        return unchecked((GDSTownConfig.SPOT_TYPE)(-1));
    }

    //============================================================
    private bool CheckRestartCond(GDSQuestConfig.RestartCond[] _cond)
    {
        // Every non-null condition must match; an array with no conditions, or only null ones,
        // gives true.
        bool is_restart = true;

        foreach (var cond in _cond)
        {
            if (cond == null)
            {   // 空のデータがあろうと無視する
                continue;
            }

            var qstat = PlayDataManager.QuestStatus.GetBaseStatus(cond.quest_id);
            
            if (qstat == null || qstat.PhaseNo != cond.phase)
            {
                is_restart = false;
                break;
            }
        }
        return is_restart;
    }

    //============================================================
    // Build
    //------------------------------------------------------------
    public override void Build(byte[] _asset_bytes)
    {
        // Clear must run first. The build buffer exists only during parsing, since the tag
        // handlers read it and it is set to null afterwards. Restart, progress and recover lists
        // are not emptied by Clear and are replaced only when their list tags carry a count above
        // zero.
        Clear();

        m_TmpBuildParam = new TmpBuildParam();

        ScriptInterpreter.Parse(_asset_bytes, this, s_tag);

        m_TmpBuildParam = null;

        // クエストクイック情報を更新
        GameDataManager.QuestQuickInfo.Setup(this);
    }
    //------------------------------------------------------------
    public override void Clear()
    {
        m_QuestList.Clear();
        m_QuickInfo = null;
        m_storyQuestNum = 0u;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_LIST_BEG(object _param, ScriptArg[] _args)
    {
        // A count of zero or less leaves the quest list as it was.
        if (_args.Length < 1)
        {
            return ScriptInterpreter.Result.ERROR;
        }

        int num = _args[0].IntValue;
        if (num > 0)
        {
            GDSQuestConfig qconf = (GDSQuestConfig)_param;
            qconf.m_QuestList.Setup(num);
            qconf.m_storyQuestNum = 0u;
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO(object _param, ScriptArg[] _args)
    {
        // Arguments are quest ID, title text ID and map ID. The new quest becomes LastQuest, which
        // the following quest tags fill.
        if (_args.Length < 3)
        {
            return ScriptInterpreter.Result.ERROR;
        }
        GDSQuestConfig.Quest info = new GDSQuestConfig.Quest();
        info.id = (uint)_args[0].IntValue;
        info.title_text_id = _args[1].StringValue;
        info.map_id = (uint)_args[2].IntValue;
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        qconf.m_QuestList.Add(info.key, info);
        if (GetCatergory(info.id) == GDSQuestConfig.CATEGORY.STORY && GetQuestType(info.id) != GDSQuestConfig.TYPE.NONE)
        {
            qconf.m_storyQuestNum++;
        }
        qconf.m_TmpBuildParam.LastQuest = info;
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_OPEN_COND(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastQuest != null)
        {
            qconf.m_TmpBuildParam.LastQuest.open_cond = GDSExpression.Decode(_args[0].StringValue);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_OPEN_PARENT_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        int num = _args[0].IntValue;
        if (num > 0)
        {
            GDSQuestConfig qconf = (GDSQuestConfig)_param;
            if (qconf.m_TmpBuildParam.LastQuest != null)
            {
                qconf.m_TmpBuildParam.LastQuest.SetupParentQuest(num, ref qconf.m_TmpBuildParam.ParentCnt);
            }
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_OPEN_PARENT(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastQuest != null)
        {
            uint quest_id = (uint)_args[0].IntValue;
            qconf.m_TmpBuildParam.LastQuest.AddParentQuest(quest_id, ref qconf.m_TmpBuildParam.ParentCnt);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_ACCEPT_COND(object _param, ScriptArg[] _args)
    {
        // Four arguments form two (type, level) pairs. NONE pairs are skipped and the array is
        // trimmed, so (FAME, 3, NONE, 0) leaves one condition.
        if (_args.Length < 4) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastQuest != null)
        {
            int add_num = 0;
            qconf.m_TmpBuildParam.LastQuest.accept_cond = new AcceptCond[2];
            int arg_idx = 0;
            for (int i = 0; i < 2; ++i)
            {
                ACCEPT_COND_TYPE type = (ACCEPT_COND_TYPE)_args[arg_idx++].IntValue;
                byte lv = (byte)_args[arg_idx++].IntValue;
                if (type == ACCEPT_COND_TYPE.NONE)
                {
                    continue;
                }
                qconf.m_TmpBuildParam.LastQuest.accept_cond[add_num] = new AcceptCond(type, lv);
                ++add_num;
            }
            System.Array.Resize<AcceptCond>(ref qconf.m_TmpBuildParam.LastQuest.accept_cond, add_num);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_MESSAGE(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 5)
        {
            return ScriptInterpreter.Result.ERROR;
        }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastQuest != null)
        {
            qconf.m_TmpBuildParam.LastQuest.control_text_id = _args[0].StringValue;
            qconf.m_TmpBuildParam.LastQuest.accept_msg_text_id = _args[1].StringValue;
            qconf.m_TmpBuildParam.LastQuest.accept_msg_sprite_type = (GDSCharaConfig.CHARA_FACE)_args[2].IntValue;
            qconf.m_TmpBuildParam.LastQuest.complete_msg_text_id = _args[3].StringValue;
            qconf.m_TmpBuildParam.LastQuest.complete_msg_sprite_type = (GDSCharaConfig.CHARA_FACE)_args[4].IntValue;
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_MEMBER_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        int num = _args[0].IntValue;
        if (num > 0)
        {
            GDSQuestConfig qconf = (GDSQuestConfig)_param;
            if (qconf.m_TmpBuildParam.LastQuest != null)
            {
                qconf.m_TmpBuildParam.LastQuest.SetupNpc(num, ref qconf.m_TmpBuildParam.NpcCnt);
            }
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_MEMBER(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 2) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastQuest != null)
        {
            GDSQuestConfig.Npc info = new GDSQuestConfig.Npc();
            info.type = (GDSQuestConfig.NPC_TYPE)_args[0].IntValue;
            info.chara_id = (uint)_args[1].IntValue;
            qconf.m_TmpBuildParam.LastQuest.AddNpc(info, ref qconf.m_TmpBuildParam.NpcCnt);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_LIST_BEG(object _param, ScriptArg[] _args)
    {
        // Only the array is allocated here; QUEST_INFO_PHASE_LIST_END compacts it after the phases
        // are read.
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        int num = _args[0].IntValue;
        if (num > 0)
        {
            GDSQuestConfig qconf = (GDSQuestConfig)_param;
            if (qconf.m_TmpBuildParam.LastQuest != null)
            {
                qconf.m_TmpBuildParam.LastQuest.SetupPhase(num, ref qconf.m_TmpBuildParam.PhaseCnt);
            }
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE(object _param, ScriptArg[] _args)
    {
        // Phase 1 is not stored, but it still becomes LastPhase, so its begin commands go to
        // open_cmd_list and its purposes attach to this unstored phase.
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastQuest != null)
        {
            GDSQuestConfig.Phase info = new GDSQuestConfig.Phase();
            info.no = (byte)_args[0].IntValue;
            if(info.no != 1)
            {
                qconf.m_TmpBuildParam.LastQuest.AddPhase(info, ref qconf.m_TmpBuildParam.PhaseCnt);
            }
            qconf.m_TmpBuildParam.LastPhase = info;
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_LIST_END(object _param, ScriptArg[] _args)
    {
        // SetKeyPurpose receives a copy from ToArray, so clearing the list afterwards does not
        // empty the stored sets.
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastQuest != null)
        {
            qconf.m_TmpBuildParam.LastQuest.SetKeyPurpose(qconf.m_TmpBuildParam.KeyPps.ToArray());
            qconf.m_TmpBuildParam.KeyPps.Clear();
            qconf.m_TmpBuildParam.LastQuest.FixPhaseArray();
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_BGN_CMD_LIST_BEG(object _param, ScriptArg[] _args)
    {
        // Phase 1 begin commands go to the quest's open command list, all other phases to their
        // own; both share the CmdCnt counter.
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastPhase != null)
        {
            if(qconf.m_TmpBuildParam.LastPhase.no == 1)
            {   // 開始フェイズだけは、オープンコマンドに追加します
                return GDSRunCmd._CALL_RUN_CMD_LIST_BEG(ref qconf.m_TmpBuildParam.LastQuest.open_cmd_list, ref qconf.m_TmpBuildParam.CmdCnt, _param, _args);
            }
            return GDSRunCmd._CALL_RUN_CMD_LIST_BEG(ref qconf.m_TmpBuildParam.LastPhase.bgn_cmd_list, ref qconf.m_TmpBuildParam.CmdCnt, _param, _args);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_BGN_CMD(object _param, ScriptArg[] _args)
    {
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastPhase != null)
        {
            if (qconf.m_TmpBuildParam.LastPhase.no == 1)
            {   // 開始フェイズだけは、オープンコマンドに追加します
                return GDSRunCmd._CALL_RUN_CMD(ref qconf.m_TmpBuildParam.LastQuest.open_cmd_list, ref qconf.m_TmpBuildParam.CmdCnt, _param, _args);
            }
            return GDSRunCmd._CALL_RUN_CMD(ref qconf.m_TmpBuildParam.LastPhase.bgn_cmd_list, ref qconf.m_TmpBuildParam.CmdCnt, _param, _args);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_END_CMD_LIST_BEG(object _param, ScriptArg[] _args)
    {
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastPhase != null)
        {
            return GDSRunCmd._CALL_RUN_CMD_LIST_BEG(ref qconf.m_TmpBuildParam.LastPhase.end_cmd_list, ref qconf.m_TmpBuildParam.CmdCnt, _param, _args);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_END_CMD(object _param, ScriptArg[] _args)
    {
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastPhase != null)
        {
            return GDSRunCmd._CALL_RUN_CMD(ref qconf.m_TmpBuildParam.LastPhase.end_cmd_list, ref qconf.m_TmpBuildParam.CmdCnt, _param, _args);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_PPS_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        int num = _args[0].IntValue;
        if (num > 0)
        {
            GDSQuestConfig qconf = (GDSQuestConfig)_param;
            if (qconf.m_TmpBuildParam.LastPhase != null)
            {
                qconf.m_TmpBuildParam.LastPhase.SetupPurpose(num, ref qconf.m_TmpBuildParam.PpsCnt);
            }
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private ScriptInterpreter.Result SetupQuestInfoPhasePps(GDSQuestConfig.Purpose pps, ScriptArg[] _args, ref int arg_idx)
    {
        // Reads type and map first and leaves arg_idx past them. QUEST_INFO_PHASE_PPS and
        // QUICK_PPS both call this with arg_idx already past their own leading fields.
        pps.type = (PPS_TYPE)(_args[arg_idx++].IntValue);    // 名前は重複しているが、ここはLastPpsを参照しない
        pps.pps_map_id = (uint)(_args[arg_idx++].IntValue);

        // Number of arguments left for the type-specific part.
        int pps_arg_num = _args.Length - arg_idx;
        switch (pps.type)
        {
            case GDSQuestConfig.PPS_TYPE.BTL_BGN:
            case GDSQuestConfig.PPS_TYPE.BTL_END:
            case GDSQuestConfig.PPS_TYPE.BTL_WIN:
            case GDSQuestConfig.PPS_TYPE.BTL_LOSE:
                if (pps_arg_num < 3)
                {
                    return ScriptInterpreter.Result.ERROR;
                }
                // Three values (high ID, sub ID, encounter type) are combined into an encounter ID
                // and stored as its high and low parts in slots 0 and 1.
                uint enc_h = (uint)(_args[arg_idx++].IntValue);
                byte enc_s = (byte)(_args[arg_idx++].IntValue);
                GDSEncountConfig.TYPE enc_t = (GDSEncountConfig.TYPE)(_args[arg_idx++].IntValue);
                ulong enc_id = GDSEncountConfig.MakeEncountID(enc_h, enc_s, enc_t);
                pps.SetupParam(2);
                pps.SetParamInt(0, (int)GDSEncountConfig.GetEncountHighID(enc_id));        // エンカウントテーブルID上位
                pps.SetParamInt(1, (int)GDSEncountConfig.GetEncountLowID(enc_id));         // エンカウントテーブルID下位
                break;

            case GDSQuestConfig.PPS_TYPE.BTL_BGN_ENC:
            case GDSQuestConfig.PPS_TYPE.BTL_END_ENC:
            case GDSQuestConfig.PPS_TYPE.BTL_WIN_ENC:
            case GDSQuestConfig.PPS_TYPE.BTL_LOSE_ENC:
                if (pps_arg_num < 1)
                {
                    return ScriptInterpreter.Result.ERROR;
                }
                ulong enc64_val = CRC.CRC32(_args[arg_idx++].StringValue);
                // Example: BTL_WIN_ENC (18) minus 4 gives BTL_WIN (14).
                pps.type = (PPS_TYPE)((int)pps.type - (int)(PPS_TYPE.BTL_BGN_ENC - PPS_TYPE.BTL_BGN));  // 変換
                pps.SetupParam(2);
                pps.SetParamInt(0, (int)GDSEncountConfig.GetEncountHighID(enc64_val));        // エンカウントテーブルID上位
                pps.SetParamInt(1, (int)GDSEncountConfig.GetEncountLowID(enc64_val));         // エンカウントテーブルID下位
                break;

            case GDSQuestConfig.PPS_TYPE.TRANSPORT:
            case GDSQuestConfig.PPS_TYPE.USE_DAIMASEKI:
            case GDSQuestConfig.PPS_TYPE.REPORT:
                pps.SetupParam(pps_arg_num);
                for (int j = 0; j < pps_arg_num; ++j)
                {   // intはそのまま、string は変換、float もそのまま)
                    // Ints and floats are copied as is, and strings are stored as their
                    // string.GetHashCode value.
                    switch (_args[arg_idx].Type)
                    {
                        case ScriptArg.ArgType.INT:
                            pps.SetParamInt(j, _args[arg_idx].IntValue);
                            break;
                        case ScriptArg.ArgType.FLOAT:
                            pps.SetParamFloat(j, _args[arg_idx].FloatValue);
                            break;
                        case ScriptArg.ArgType.STRING:
                            int crc = (_args[arg_idx].StringValue).GetHashCode();
                            pps.SetParamInt(j, crc);
                            break;
                        default:
                            break;
                    }
                    ++arg_idx;
                }
                break;

            default:
                pps.SetupParam(pps_arg_num);
                for (int j = 0; j < pps_arg_num; ++j)
                {   // intはそのまま、string は変換、float もそのまま)
                    // Ints and floats are copied as is, and strings are stored as their CRC32 cast
                    // to int.
                    switch (_args[arg_idx].Type)
                    {
                        case ScriptArg.ArgType.INT:
                            pps.SetParamInt(j, _args[arg_idx].IntValue);
                            break;
                        case ScriptArg.ArgType.FLOAT:
                            pps.SetParamFloat(j, _args[arg_idx].FloatValue);
                            break;
                        case ScriptArg.ArgType.STRING:
                            int crc = (int)CRC.CRC32(_args[arg_idx].StringValue);
                            pps.SetParamInt(j, crc);
                            break;
                        default:
                            break;
                    }
                    ++arg_idx;
                }
                break;
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_PPS(object _param, ScriptArg[] _args)
    {
        // Arguments are the one-based key set number (0 for none), the important flag, then type,
        // map and parameters.
        if (_args.Length < 3)
        {
            return ScriptInterpreter.Result.ERROR;
        }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;

        if (qconf.m_TmpBuildParam.LastPhase != null)
        {
            int arg_idx = 0;
            GDSQuestConfig.Purpose info = new GDSQuestConfig.Purpose();
            sbyte key_set_idx = (sbyte)(_args[arg_idx++].IntValue - 1);  // 本体は0始まり
            info.key_set_idx = key_set_idx;
            info.important = (_args[arg_idx++].BoolValue);
            if (qconf.SetupQuestInfoPhasePps(info, _args, ref arg_idx) != ScriptInterpreter.Result.CONTINUE)
            {
                return ScriptInterpreter.Result.ERROR;
            }
            qconf.m_TmpBuildParam.LastPhase.AddPurpose(info, ref qconf.m_TmpBuildParam.PpsCnt);
            qconf.m_TmpBuildParam.LastPps = info;
            if (info.is_key)
            {
                // Key sets have to appear in order 1, 2, 3, since one new array is added only when
                // Count is at or below the index. Example: key purposes in sets 1, 1, 2 give [A,
                // B, null] and [C, null, null].
                if (qconf.m_TmpBuildParam.KeyPps.Count <= key_set_idx)
                {
                    qconf.m_TmpBuildParam.KeyPps.Add(new GDSQuestConfig.Purpose[KEY_PURPOSE_MAX]);
                    qconf.m_TmpBuildParam.KeyPpsCnt = 0;
                }
                GDSQuestConfig.Purpose[] key_pps_arr = qconf.m_TmpBuildParam.KeyPps[key_set_idx];
                key_pps_arr[qconf.m_TmpBuildParam.KeyPpsCnt] = info;
                qconf.m_TmpBuildParam.KeyPpsCnt++;
            }
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_PPS_NEED_COND(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastPps != null)
        {
            qconf.m_TmpBuildParam.LastPps.need_cond = GDSExpression.Decode(_args[0].StringValue);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_PPS_CMD_LIST_BEG(object _param, ScriptArg[] _args)
    {
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastPps != null)
        {
            return GDSRunCmd._CALL_RUN_CMD_LIST_BEG(ref qconf.m_TmpBuildParam.LastPps.cmd_list, ref qconf.m_TmpBuildParam.CmdCnt, _param, _args);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_PPS_CMD(object _param, ScriptArg[] _args)
    {
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastPps != null)
        {
            return GDSRunCmd._CALL_RUN_CMD(ref qconf.m_TmpBuildParam.LastPps.cmd_list, ref qconf.m_TmpBuildParam.CmdCnt, _param, _args);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_PHASE_PPS_QUICK(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastPps != null)
        {
            int arg_idx = 0;
            // The condition ID and text CRC are optional, read only when arguments remain.
            qconf.m_TmpBuildParam.LastPps.quick_id = (sbyte)_args[arg_idx++].IntValue;
            if (arg_idx < _args.Length)
            {
                qconf.m_TmpBuildParam.LastPps.quick_cond_id = (sbyte)_args[arg_idx++].IntValue;
            }
            if (arg_idx < _args.Length)
            {
                qconf.m_TmpBuildParam.LastPps.purpose_text_crc = _args[arg_idx++].UIntValue;
            }
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_REWARD_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        int num = _args[0].IntValue;
        if (num > 0)
        {
            GDSQuestConfig qconf = (GDSQuestConfig)_param;
            if (qconf.m_TmpBuildParam.LastQuest != null)
            {
                qconf.m_TmpBuildParam.LastQuest.SetupReward(num, ref qconf.m_TmpBuildParam.RewardCnt);
            }
        }
        return ScriptInterpreter.Result.CONTINUE;
    }
    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUEST_INFO_REWARD(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 3) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastQuest != null)
        {
            GDSQuestConfig.Reward info = new GDSQuestConfig.Reward();
            info.type = (GDSQuestConfig.REWARD_TYPE)_args[0].IntValue;
            info.item_id = (uint)_args[1].IntValue;
            info.val = (uint)_args[2].IntValue;
            qconf.m_TmpBuildParam.LastQuest.AddReward(info, ref qconf.m_TmpBuildParam.RewardCnt);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result RESTART_INFO_LIST_BEG(object _param, ScriptArg[] _args)
    {
        // A fresh collection replaces the old list.
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        int num = _args[0].IntValue;
        if (num > 0)
        {
            GDSQuestConfig qconf = (GDSQuestConfig)_param;
            qconf.m_RestartInfoList = new GDSQuestConfig.Collection<RestartInfo>();
            qconf.m_RestartInfoList.Setup(num);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result RESTART_INFO(object _param, ScriptArg[] _args)
    {
        // Arguments are ID, quest ID, phase and spot type, giving one condition per entry.
        if (_args.Length < 4) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_RestartInfoList != null)
        {
            GDSQuestConfig.RestartInfo info = new GDSQuestConfig.RestartInfo();
            info.id = (uint)_args[0].IntValue;

            info.spot_type = (ushort)_args[3].IntValue;

            GDSQuestConfig.RestartCond cond = new GDSQuestConfig.RestartCond();
            cond.quest_id = (uint)_args[1].IntValue;
            cond.phase = (byte)_args[2].IntValue;
            info.restart_cond = new GDSQuestConfig.RestartCond[] { cond }; // 引数も複数になる見込みなので配列のまま
            qconf.m_RestartInfoList.Add(info.id.ToString(), info);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result PROGRESS_INFO_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        int num = _args[0].IntValue;
        if (num > 0)
        {
            GDSQuestConfig qconf = (GDSQuestConfig)_param;
            qconf.m_ProgressList = new GDSQuestConfig.Collection<Progress>();
            qconf.m_ProgressList.Setup(num);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result PROGRESS_INFO(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 3) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_ProgressList != null)
        {
            GDSQuestConfig.Progress info = new GDSQuestConfig.Progress();
            info.id = (uint)_args[0].IntValue;
            info.display_name = _args[1].StringValue;
            // An empty string leaves the condition null.
            if (string.IsNullOrEmpty(_args[2].StringValue))
            {	// 空の場合は明示する
                info.condition = null;
            }
            else
            {
                info.condition = GDSExpression.Decode(_args[2].StringValue);
            }
            qconf.m_ProgressList.Add(info.id.ToString(), info);
            qconf.m_TmpBuildParam.LastProgress = info;
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result PROGRESS_INFO_QUEST_COND_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastProgress != null)
        {
            qconf.m_TmpBuildParam.LastProgress.SetupQuestCond(_args[0].IntValue);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result PROGRESS_INFO_QUEST_COND(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 4) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastProgress != null)
        {
            // One tag holds all conditions, four arguments each, so it needs at least 4 times the
            // count declared in the list tag; a count of 2 reads arguments 0 to 7.
            for (int i = 0; i < qconf.m_TmpBuildParam.LastProgress.quest_condition.Length; ++i)
            {
                GDSQuestConfig.QuestProgress cond = new GDSQuestConfig.QuestProgress();
                cond.bgn_quest_id = (uint)_args[(4 * i) + 0].IntValue;
                cond.bgn_phase = (byte)_args[(4 * i) + 1].IntValue;
                cond.end_quest_id = (uint)_args[(4 * i) + 2].IntValue;
                cond.end_phase = (byte)_args[(4 * i) + 3].IntValue;
                qconf.m_TmpBuildParam.LastProgress.AddQuestCond(cond, i);
            }
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result RECOVER_CMD_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        int num = _args[0].IntValue;
        if (num > 0)
        {
            GDSQuestConfig qconf = (GDSQuestConfig)_param;
            qconf.m_RecoverCmdList = new GDSQuestConfig.RecoverCmd[num];
            qconf.m_TmpBuildParam.RecoverCmdCnt = 0;
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result RECOVER_CMD(object _param, ScriptArg[] _args)
    {
        // Only argument 1, the condition, is read. The list has to be allocated by
        // RECOVER_CMD_LIST_BEG first.
        if (_args.Length < 2) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig.RecoverCmd info = new GDSQuestConfig.RecoverCmd();
        info.valid_cond = GDSExpression.Decode(_args[1].StringValue);
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        qconf.m_RecoverCmdList[qconf.m_TmpBuildParam.RecoverCmdCnt++] = info;
        qconf.m_TmpBuildParam.LastRecoverCmd = info;
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result RECOVER_CMD_DATA_LIST_BEG(object _param, ScriptArg[] _args)
    {
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastRecoverCmd != null)
        {
            return GDSRunCmd._CALL_RUN_CMD_LIST_BEG(ref qconf.m_TmpBuildParam.LastRecoverCmd.cmd_list, ref qconf.m_TmpBuildParam.CmdCnt, _param, _args);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result RECOVER_CMD_DATA(object _param, ScriptArg[] _args)
    {
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        if (qconf.m_TmpBuildParam.LastRecoverCmd != null)
        {
            return GDSRunCmd._CALL_RUN_CMD(ref qconf.m_TmpBuildParam.LastRecoverCmd.cmd_list, ref qconf.m_TmpBuildParam.CmdCnt, _param, _args);
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUICK_PPS_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        qconf.m_QuickInfo = new GDSQuestConfig.QuickInfo[_args[0].IntValue];
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUICK_PPS(object _param, ScriptArg[] _args)
    {
        // Arguments are phase, quick ID, condition ID, end phase and text CRC, followed by the
        // purpose fields that SetupQuestInfoPhasePps reads.
        if (_args.Length < 6) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;

        GDSQuestConfig.QuickInfo info = new GDSQuestConfig.QuickInfo();
        info.purpose = new GDSQuestConfig.Purpose();
        int arg_idx = 0;
        info.phase_id = (uint)_args[arg_idx++].IntValue;
        info.purpose.quick_id = (sbyte)_args[arg_idx++].IntValue;
        info.purpose.quick_cond_id = (sbyte)_args[arg_idx++].IntValue;
        info.purpose.quick_end_phase = (ushort)_args[arg_idx++].IntValue;
        info.purpose.purpose_text_crc = (uint)_args[arg_idx++].UIntValue;
        if (qconf.SetupQuestInfoPhasePps(info.purpose, _args, ref arg_idx ) != ScriptInterpreter.Result.CONTINUE)
        {
            return ScriptInterpreter.Result.ERROR;
        }
        if (info.purpose.type == GDSQuestConfig.PPS_TYPE.REPORT)
        {   // 報告目的は達成フェイズ扱い
            info.phase_id = 254u;
            info.purpose.quick_end_phase = 254;
        }
        qconf.m_QuickInfo[qconf.m_TmpBuildParam.QuickInfoCnt++] = info;
        
        return ScriptInterpreter.Result.CONTINUE;
    }

    /// <summary>
    /// The quest ID for the following references is set by QUICK_INFO instead.
    /// </summary>
    private static ScriptInterpreter.Result QUICK_INFO_LIST_BEG(object _param, ScriptArg[] _args)
    {   // そのままでOK
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUICK_INFO(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.ERROR; }
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        // Kept until the next QUICK_INFO, for the reference tags that follow.
        qconf.m_TmpBuildParam.LastQuickQuestId = (uint)_args[0].UIntValue;
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    private static ScriptInterpreter.Result QUICK_INFO_REF_PPS(object _param, ScriptArg[] _args)
    {
        // Gives the current quest ID to quick entries start through start plus count minus one;
        // start 4 with count 3 fills 4, 5 and 6.
        if (_args.Length < 2) { return ScriptInterpreter.Result.ERROR; }
        int i = _args[0].IntValue;          // 開始
        int end = _args[1].IntValue + i; // 開始位置を足す
        GDSQuestConfig qconf = (GDSQuestConfig)_param;
        for (; i < end; ++i)
        {
            qconf.m_QuickInfo[i].quest_id = qconf.m_TmpBuildParam.LastQuickQuestId;
        }
        return ScriptInterpreter.Result.CONTINUE;
    }

    //------------------------------------------------------------
    public class QuestWithPriority
    {
        /// <summary>
        /// priority starts at UNKNOWN until SetQuestPriority assigns it.
        /// </summary>
        public QuestWithPriority(QuestBase _quest_base, Npc _npc)
        {
            quest_base = _quest_base;
            npc = _npc;
        }

        public QuestBase quest_base = null;
        public Npc npc = null;
        public Priority priority = Priority.UNKNOWN;
    }
    
    public enum Priority
    {
        /// <summary>
        /// Lower values sort first in CompareByQuestPriority: completions, then active quests, then
        /// un-accepted quests, then member NPCs.
        /// </summary>
        STORY_COMPLETE = 0,
        NORMAL_COMPLETE,
        RANDOM_COMPLETE,
        STORY_ACCEPT,
        NORMAL_ACCEPT,
        RANDOM_ACCEPT,
        MIN_ACCEPT = RANDOM_ACCEPT,
        EVENT_UN_ACCEPT,
        STORY_UN_ACCEPT,
        NORMAL_UN_ACCEPT,
        RANDOM_UN_ACCEPT,
        STORY_MEMBER,
        NORMAL_MEMBER,
        RANDOM_MEMBER,
        RANDOM_WILL_CREATED,
        MAX,
        /// <summary>
        /// int.MaxValue places unranked candidates last.
        /// </summary>
        UNKNOWN = int.MaxValue
    }
}
