/*
 * Loads grand boss drop tables and per-enemy phase definitions from a script asset and answers
 * lookups over them. Build clears both collections, then hands the bytes and the static tag table
 * to ScriptInterpreter.Parse, whose handlers get this instance as _param and cast it back. Drop
 * rows are independent: each GRAND_BOSS_ITEM_DATA call adds one list keyed by enemy ID. Phase rows
 * depend on call order, because PHASE_CONFIG_INFO, its DATA_LIST_BEG, each DATA and each DATA_COND
 * all write into the most recently started phase and data row. The m_TempLast fields hold those
 * rows during the build, and the searches read the built collections afterwards.
 */
using System.Collections.Generic;

/// <summary>
/// ゲームデータスクリプト:グランドボスconfig
/// </summary>
public class GDSGrandBossConfig : GDSBase
{
    /// <summary>
    /// A drop table for one enemy at one location and DaimasekiLv, holding the items it can drop.
    /// </summary>
    public class GrandBossDropList
    {
        /// <summary>
        /// The three keys are held in Crypt.cuint wrappers and exposed as plain uint through the
        /// properties below. All three start at zero.
        /// </summary>
        Crypt.cuint c_enemy_id = new Crypt.cuint(0);
        Crypt.cuint c_location_id = new Crypt.cuint(0);
        Crypt.cuint c_daimaseki_lv = new Crypt.cuint(0);

        public uint EnemyID { get { return c_enemy_id.Value; } set { c_enemy_id.Value = value; } }
        public uint LocationID { get { return c_location_id.Value; } set { c_location_id.Value = value; } }
        public uint DaimasekiLv { get { return c_daimaseki_lv.Value; } set { c_daimaseki_lv.Value = value; } }
        GrandBossDropListItem[] m_grand_boss_item_list;
        public GrandBossDropListItem[] ItemList { get { return m_grand_boss_item_list; } set { m_grand_boss_item_list = value; } }
        /// <summary>
        /// True only when all three keys match. The three-argument SearchDropList relies on this
        /// test.
        /// </summary>
        public bool IsEqual(uint _enemy_id,uint _location_id,uint _daimaseki_lv)
        {
            return (EnemyID == _enemy_id && LocationID == _location_id && DaimasekiLv == _daimaseki_lv);
        }
    }
    /// <summary>
    /// One drop entry, read from the script as a triple of type, count and item ID.
    /// </summary>
    public class GrandBossDropListItem
    {
        Crypt.cuint c_drop_type = new Crypt.cuint(0);
        Crypt.cuint c_drop_num = new Crypt.cuint(0);
        Crypt.cuint c_drop_item_id = new Crypt.cuint(0);

        /// <summary>
        /// The type is stored as its uint value, so Money is kept as 0 and Item as 1 in the wrapped
        /// field.
        /// </summary>
        public DropType DropType { get { return (DropType)c_drop_type.Value; } set { c_drop_type.Value = (uint)value; } }
        public uint DropNum { get { return c_drop_num.Value; } set { c_drop_num.Value = value; } }
        public uint DropItemID { get { return c_drop_item_id.Value; } set { c_drop_item_id.Value = value; } }

    }

    public enum DropType
    {
        Money = 0,
        Item
    }

    /// <summary>
    /// Phase definition for one enemy. PHASE_CONFIG_INFO_DATA_LIST_BEG sizes data_list, and
    /// PHASE_CONFIG_INFO_DATA fills it in order.
    /// </summary>
    public class Phase
    {
            public uint enemy_id;
            public Data[] data_list;
            public class Data
            {
                public ushort phase;
                public uint skill_name_id;
                /// <summary>
                /// rune_list stays null when a data row has no arguments beyond phase and skill
                /// name. cond_attention stays null unless a DATA_COND row follows that data row.
                /// </summary>
                public uint[] rune_list;
                string skill_name;
                public CondAttention[] cond_attention;
                /// <summary>
                /// On first read it resolves skill_name_id through the system text table and caches
                /// the result. An empty or null result is looked up again on the next read.
                /// </summary>
                public string SkillName
                {
                    get
                    {
                        if (string.IsNullOrEmpty(skill_name))
                        {
                            skill_name = GameDataCommon.SystemText.SearchTextString(skill_name_id);
                        }
                        return skill_name;
                    }
                }

            }
            public enum AttentionCondType
            {
                None = -1,
                WatiEndCmd,
                EnemySteff,
                
            }
            /// <summary>
            /// A type and value pair, parsed from consecutive arguments of
            /// PHASE_CONFIG_INFO_DATA_COND.
            /// </summary>
            public struct CondAttention
            {
                public AttentionCondType cond_type;
                public int cond_param;
            }
    }
    /// <summary>
    /// Tag table passed to ScriptInterpreter.Parse, with one entry wrapping each static handler
    /// below.
    /// </summary>
    static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
    {
        new ScriptInterpreter.Tag(GRAND_BOSS_ITEM_DATA_LIST_BEG),
        new ScriptInterpreter.Tag(GRAND_BOSS_ITEM_DATA),
        new ScriptInterpreter.Tag(PHASE_CONFIG_INFO_LIST_BEG),
        new ScriptInterpreter.Tag(PHASE_CONFIG_INFO),
        new ScriptInterpreter.Tag(PHASE_CONFIG_INFO_DATA_LIST_BEG),
        new ScriptInterpreter.Tag(PHASE_CONFIG_INFO_DATA),
        new ScriptInterpreter.Tag(PHASE_CONFIG_INFO_DATA_COND),
        
    };

    Collection<GrandBossDropList> m_GrandBossDropList
        = new Collection<GrandBossDropList>();
    public GrandBossDropList[] GrandBossDropListArray { get { return m_GrandBossDropList.Array; } }
    public Phase[] PhaseList{ get { return m_PhaseList.Array; } }
    Collection<Phase> m_PhaseList = new Collection<Phase>();
    /// <summary>
    /// Build-time cursor. It holds the phase last created by PHASE_CONFIG_INFO, the next free slot
    /// in its data_list, and the data row last added, so that later tags know where to write.
    /// </summary>
    Phase m_TempLastPhase;
    int m_TempLastPhaseDataNum;
    Phase.Data m_TempLastPhaseData;
    /// <summary>
    /// Keyed lookup by enemy ID, the same key that GRAND_BOSS_ITEM_DATA adds with. Rows that share
    /// an enemy ID but differ in location or level need the three-key overload. That overload scans
    /// the whole array and returns the first match, or null if none matches.
    /// </summary>
    public GrandBossDropList SearchDropList(uint _enemy_id)
    {
        return m_GrandBossDropList.Search((int)_enemy_id);

    }
    public GrandBossDropList SearchDropList(uint _enemy_id, uint _location_id, uint _daimaseki_lv)
    {
        foreach (var item in GrandBossDropListArray)
        {
            if (item.IsEqual(_enemy_id, _location_id, _daimaseki_lv))
            {
                return item;
            }
        }
        return null;
    }
    /// <summary>
    /// An enemy ID of zero does not search; it takes the first drop list in the collection by
    /// index, so 0 gives m_GrandBossDropList[0].ItemList. A nonzero ID with no match returns null.
    /// </summary>
    public GrandBossDropListItem[] SearchDropListItem(uint _enemy_id)
    {
        GrandBossDropList dropList = null;
        if (_enemy_id != 0)
        {
            dropList = SearchDropList(_enemy_id);
        }
        else
        {
            dropList = m_GrandBossDropList[0];
        }
        if (dropList == null)
        {
            return null;
        }
        return dropList.ItemList; 
    }
    public Phase SearchPhase(uint _enemy_id)
    {
        return m_PhaseList.Search((int)_enemy_id);
    }
    /// <summary>
    /// Returns the cached skill name of the row at _phase_idx. It returns an empty string when the
    /// enemy has no phase or the index is outside data_list; with three rows, index 3 or -1 both
    /// give an empty string.
    /// </summary>
    public string SearchPhaseSkillName(uint _enemy_id, int _phase_idx)
    {
        var phase = SearchPhase(_enemy_id);
        if (phase == null)
        {
            return string.Empty;
        }
        if (_phase_idx < 0 || _phase_idx >= phase.data_list.Length)
        {
            return string.Empty;
        }
        return phase.data_list[_phase_idx].SkillName;
    }
    /// <summary>
    /// フェイズリスト取得
    /// </summary>
    /// <param name="_monster_param_id"></param>
    /// <returns></returns>
    public string[] SearchGrandBossPhaseName(uint _monster_param_id)
    {
        // Returns null when no phase is registered for this ID, which callers can tell apart from
        // a phase with no rows, whose eight entries are all empty.
        var phase = SearchPhase(_monster_param_id);
        if (phase == null)
        {
            return null;
        }
        // Always eight names. Slots beyond the data rows, and null slots in data_list, are empty.
        string[] name = new string[8];
        // 名称取得
        for (int i = 0; i < name.Length; i++)
        {
            var data = (phase.data_list != null && i < phase.data_list.Length) ? phase.data_list[i] : null;
            name[i] = (data != null) ? data.SkillName : string.Empty;
        }
        return name;
    }
    /// <summary>
    /// Clear runs first, so a rebuild starts from empty collections. The phase cursor is reset
    /// after parsing, so it no longer refers to the last phase read.
    /// </summary>
    public override void Build(byte[] _asset_bytes)
    {
        Clear();
        ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
        m_TempLastPhase = null;
        m_TempLastPhaseDataNum = 0;
    }
    // グランドボスドロップリスト
    static ScriptInterpreter.Result GRAND_BOSS_ITEM_DATA_LIST_BEG(object _param, ScriptArg[] _args)
    {// GRAND_BOSS_ITEM_DATA_LIST_BEG
        if (_args.Length < 1) return ScriptInterpreter.Result.Failure;

        GDSGrandBossConfig _this = ((GDSGrandBossConfig)_param);
        // Passes the declared list count to Setup before any GRAND_BOSS_ITEM_DATA row is added.
        _this.m_GrandBossDropList.Setup(_args[0].IntValue);
        return ScriptInterpreter.Result.Success;
    }
    static ScriptInterpreter.Result GRAND_BOSS_ITEM_DATA(object _param, ScriptArg[] _args)
    {// GRAND_BOSS_ITEM_DATA

        if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
        // The arguments are enemy ID, location ID and DaimasekiLv, followed by item triples.
        int i = 0;
        GrandBossDropList data = new GrandBossDropList();
        //ID
        data.EnemyID = (uint)_args[i++].IntValue;
        data.LocationID = (uint)_args[i++].IntValue;
        data.DaimasekiLv = (uint)_args[i++].IntValue;
        List<GrandBossDropListItem> list = new List<GrandBossDropListItem>();
        // Consumes triples of type, count and item ID, stopping at the end of the arguments or at
        // a negative value in a type position. For example, args 10,2,3, 1,5,700, 0,100,0, -1 give
        // two items: Item with count 5 and ID 700, then Money with count 100.
        for (int j = i; j < _args.Length; )
        {
            // 負があったら終了
            if (_args[j].IntValue < 0)
            {
                break;
            }
            var item = new GrandBossDropListItem();
            item.DropType = (DropType)_args[j++].IntValue;
            item.DropNum = (uint)_args[j++].IntValue;
            item.DropItemID = (uint)_args[j++].IntValue;
            list.Add(item);
        }
        data.ItemList = list.ToArray();
        GDSGrandBossConfig _this = ((GDSGrandBossConfig)_param);
        // Stored under the enemy ID, the key that SearchDropList(uint) looks up.
        _this.m_GrandBossDropList.Add((int)data.EnemyID, data);
        return ScriptInterpreter.Result.Success;
    }
    // フェイズ設定リスト
    static ScriptInterpreter.Result PHASE_CONFIG_INFO_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) return ScriptInterpreter.Result.Failure;

        ((GDSGrandBossConfig)_param).m_PhaseList.Setup(_args[0].IntValue);
        return ScriptInterpreter.Result.Success;
    }
    static ScriptInterpreter.Result PHASE_CONFIG_INFO(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) return ScriptInterpreter.Result.Failure;

        var _this = ((GDSGrandBossConfig)_param);
        var phase = new Phase();
        phase.enemy_id = (uint)_args[0].IntValue;
        // Registers the phase under its enemy ID and makes it the target for the data-list and
        // data tags that follow.
        _this.m_PhaseList.Add((int)phase.enemy_id, phase);
        _this.m_TempLastPhase = phase;
        return ScriptInterpreter.Result.Success;
    }
    static ScriptInterpreter.Result PHASE_CONFIG_INFO_DATA_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) return ScriptInterpreter.Result.Failure;

        var _this = ((GDSGrandBossConfig)_param);
        // A data list with no preceding PHASE_CONFIG_INFO fails.
        if (_this.m_TempLastPhase == null)
        {
            return ScriptInterpreter.Result.Failure;
        }
        // Allocates an array of the declared count and restarts the slot index, so exactly that
        // many DATA rows fit. A DATA row beyond that count fails.
        _this.m_TempLastPhase.data_list = new Phase.Data[_args[0].IntValue];
        _this.m_TempLastPhaseDataNum = 0;


        return ScriptInterpreter.Result.Success;
    }
    static ScriptInterpreter.Result PHASE_CONFIG_INFO_DATA(object _param, ScriptArg[] _args)
    {
        // At least the phase number and skill name are needed. The skill name argument is stored
        // as its CRCValue, the ID that SkillName later resolves.
        if (_args.Length < 2) return ScriptInterpreter.Result.Failure;

        var _this = ((GDSGrandBossConfig)_param);
        if (_this.m_TempLastPhase == null || _this.m_TempLastPhase.data_list ==null)
        {
            return ScriptInterpreter.Result.Failure;
        }
        if (_this.m_TempLastPhaseDataNum >= _this.m_TempLastPhase.data_list.Length)
        {
            return ScriptInterpreter.Result.Failure;
        }
        var data= new Phase.Data();
        data.phase = (ushort)_args[0].IntValue;
        data.skill_name_id = _args[1].CRCValue;
        List<uint> list = new List<uint>();
        // Arguments from the third on become rune_list, so (2, name, 11, 12) gives phase 2 with
        // runes [11, 12].
        for (int i = 2; i < _args.Length; i++)
        {
            list.Add((uint)_args[i].IntValue);
        }
        if(list.Count>0)
        {
            data.rune_list = list.ToArray();
        }
        // Stored in the next free slot and remembered as the row that a following DATA_COND
        // applies to.
        _this.m_TempLastPhase.data_list[_this.m_TempLastPhaseDataNum++] = data;
        _this.m_TempLastPhaseData = data;
        return ScriptInterpreter.Result.Success;
    }
    static ScriptInterpreter.Result PHASE_CONFIG_INFO_DATA_COND(object _param, ScriptArg[] _args)
    {
        if (_args.Length <2) return ScriptInterpreter.Result.Failure;

        var _this = ((GDSGrandBossConfig)_param);
        if (_this.m_TempLastPhase == null || _this.m_TempLastPhase.data_list == null)
        {
            return ScriptInterpreter.Result.Failure;
        }
        if (_this.m_TempLastPhaseData == null)
        {
            return ScriptInterpreter.Result.Failure;
        }
        var data = _this.m_TempLastPhaseData;
        // Arguments come in pairs of condition type and parameter, so an odd count fails. For
        // example, (0, 5, 1, 30) gives WatiEndCmd with 5 and EnemySteff with 30. A later COND row
        // for the same data row replaces the array.
        if (_args.Length % 2 != 0) {

            return ScriptInterpreter.Result.Failure;
        }
        data.cond_attention = new Phase.CondAttention[_args.Length / 2];
        for (int i = 0; i < _args.Length; i += 2)
        {
            int attention_index = i / 2;
            data.cond_attention[attention_index].cond_type = (Phase.AttentionCondType)_args[i].IntValue;
            data.cond_attention[attention_index].cond_param = _args[i+1].IntValue;
        }

        return ScriptInterpreter.Result.Success;
    }
    
    // クリアー
    public override void Clear()
    {
        // Empties both collections and resets the phase cursor and its slot index.
        m_GrandBossDropList.Clear();
        m_PhaseList.Clear();
        m_TempLastPhase = null;
        m_TempLastPhaseDataNum = 0;
    }

}
