/*
 * Holds one battle character's live state and works out which command it runs next. Fixed stats
 * come from m_baseStatus, while HP, MP, flags and timers sit in Crypt fields that are read and
 * written through Value. SetupCommand and SetupAICommand load CMD tables whose priorities act as
 * lottery weights. __LotCmd draws from such a table, and GetRunSeqAICommand walks one in order,
 * moving to the AI table's chageTableIdx when it reaches the end. Status effects are bits in
 * SteffFlag, with SteffInfo entries per effect and stat up/down levels that become the multipliers
 * in Atk, Def, Mag and Agi. Clear resets the per-battle state and schedules the next action
 * through SetNextActTime.
 */
using UnityEngine;


public class BattleCharaDataBase {
    //
    // internal structure
    //

    public enum STEFF : ulong {
              /// <summary>
              /// Each effect owns one bit of the 64-bit SteffFlag, so several can be active at once
              /// and each is tested with a mask, as in SteffFlag &amp; (ulong)STEFF.SLEEP; NONE is
              /// the empty set.
              /// </summary>
              NONE            = 0x0000000000000000,
              POISON          = 0x0000000000000001,
              SLEEP           = 0x0000000000000002,
              PARALYSIS       = 0x0000000000000004,
              CONFUSION       = 0x0000000000000008,
              DARK            = 0x0000000000000010,
              SKILL_DISABLE   = 0x0000000000000020,
              HEAL_DISABLE    = 0x0000000000000040,
              RED_GUARD       = 0x0000000000000080,
              GUARD           = 0x0000000000000100,
              ST_ATK_UP       = 0x0000000000000200,
              ST_DEF_UP       = 0x0000000000000400,
              ST_MAG_UP       = 0x0000000000000800,
              ST_AGI_UP       = 0x0000000000001000,
              ST_ATK_DOWN     = 0x0000000000002000,
              ST_DEF_DOWN     = 0x0000000000004000,
              ST_MAG_DOWN     = 0x0000000000008000,
              ST_AGI_DOWN     = 0x0000000000010000,
              ELE_FIRE_UP     = 0x0000000000020000,
              ELE_ICE_UP      = 0x0000000000040000,
              ELE_THUNDER_UP  = 0x0000000000080000,
              ELE_WIND_UP     = 0x0000000000100000,
              ELE_WATER_UP    = 0x0000000000200000,
              ELE_FIRE_DOWN   = 0x0000000000400000,
              ELE_ICE_DOWN    = 0x0000000000800000,
              ELE_THUNDER_DOWN= 0x0000000001000000,
              ELE_WIND_DOWN   = 0x0000000002000000,
              ELE_WATER_DOWN  = 0x0000000004000000,
              ATK_PERFECT_GUARD = 0x0000000008000000,
              MAGATK_PERFECT_GUARD = 0x0000000010000000,
              PROHIBIT_ATTACK = 0x0000000020000000, //誰かが怒った場合など、特定の行動パターンのみ許可する
              TIME_LIMIT_ATTAK = 0x0000000040000000, 
              /// <summary>
              /// From here the values no longer fit in 32 bits, which is why the enum is based on
              /// ulong.
              /// </summary>
              ST_ATK_STEP_UP = 0x0000000100000000,
              ST_DEF_STEP_UP = 0x0000000200000000,
              ST_MAG_STEP_UP = 0x0000000400000000,
              ST_AGI_STEP_UP = 0x0000000800000000,
              NEXT_ACT_TIME_UP = 0x0000001000000000,
              ABNORMAL_PERFECT_GUARD = 0x0000002000000000,
              PERFECT_AVOID   = 0x0000004000000000,
              NO_COMBO_COIN = 0x0000008000000000,
              NO_ATTACK_COIN  = 0x0000010000000000,
              NO_SPECIAL_COIN = 0x0000020000000000,
              NO_HEAL_COIN    = 0x0000040000000000,
              REFLECT_ATTACK  = 0x0000080000000000,
              REFLECT_MAGIC = 0x0000100000000000,
              TURN_STOP = 0x0000200000000000,
              SKILL_STOP = 0x0000400000000000,
              NO_CALL = 0x0000800000000000,
              NO_BOOST_MANA = 0x0001000000000000,
              BIND = 0x0002000000000000,
              SACRIFICE = 0x0004000000000000,
              REQUEST_POSE_SWAP = 0x0008000000000000,
              REQUEST_ANIM_SWAP = 0x0010000000000000,
              PUPU = 0x0020000000000000,
              NOW_SPECIAL_WAIT_CMD = 0x0040000000000000,
              FLEE = 0x0080000000000000,
              COUNTER_ATTACK = 0x0100000000000000,
              CONSEQUENCE_ATTACK = 0x0200000000000000,
              CONSEQUENCE_ATTACK_COUNTER = 0x0400000000000000,
              CLEARDRESS = 0x0800000000000000,
              CHANGE_PAT_COM = 0x1000000000000000,
              CHANGE_NORMAL_ATTACK = 0x2000000000000000,
              BUFF_DURABLE_2_SKIP = 0x4000000000000000,
              ATTACK_C1DN = 0x8000000000000000,


              ////////////////////////////////////////////////

              NO_MOVE           = SLEEP | PARALYSIS | RED_GUARD | GUARD,
              /// <summary>
              /// NO_MOVE just above also counts both guard bits, while NO_ACT holds only sleep and
              /// paralysis.
              /// </summary>
              NO_ACT            = SLEEP | PARALYSIS,
              /// <summary>
              /// While any of these bits is set, CheckAndRunSpecialWaitCommnad returns 0, so no new
              /// special-wait entry starts on top of a running special mode or a guard.
              /// </summary>
              ENEMY_SPECIAL_ACT = PROHIBIT_ATTACK | TIME_LIMIT_ATTAK | RED_GUARD | GUARD,
              
              //////////////////////////////////////////////////////


              ALL_GUARD = GUARD | RED_GUARD,
              /// <summary>
              /// ALL_GUARD just above is the mask that ClearGuardMode tests and clears in one step.
              /// </summary>
              ALL_DISABLE       = SKILL_DISABLE | HEAL_DISABLE,
              ALL_PERFECT_GUARD = ATK_PERFECT_GUARD | MAGATK_PERFECT_GUARD | ABNORMAL_PERFECT_GUARD,
              ALL_PERFECT = PERFECT_AVOID | ALL_PERFECT_GUARD,
              ALL_STEFF_ABNORMAL= POISON | SLEEP | PARALYSIS | CONFUSION | DARK,


              ALL_ST_UP = ST_ATK_UP | ST_DEF_UP | ST_MAG_UP | ST_AGI_UP,
              ALL_ST_DOWN = ST_ATK_DOWN | ST_DEF_DOWN | ST_MAG_DOWN | ST_AGI_DOWN,
              ALL_ELE_UP = ELE_FIRE_UP | ELE_ICE_UP | ELE_THUNDER_UP | ELE_WIND_UP | ELE_WATER_UP,
              ALL_ELE_DOWN = ELE_FIRE_DOWN | ELE_ICE_DOWN | ELE_THUNDER_DOWN |ELE_WIND_DOWN |ELE_WATER_DOWN,
              ALL_STEP_UP = ST_ATK_STEP_UP | ST_DEF_STEP_UP | ST_MAG_STEP_UP | ST_AGI_STEP_UP,
              ALL_NO_COIN = NO_COMBO_COIN | NO_ATTACK_COIN | NO_SPECIAL_COIN | NO_HEAL_COIN,
              ALL_REFLECT = REFLECT_ATTACK | REFLECT_MAGIC,
              //Display
              ALL_GOOD_STEFF = ALL_ELE_UP | ALL_ST_UP | ALL_ST_UP | ALL_PERFECT | ALL_STEP_UP | NEXT_ACT_TIME_UP | ALL_REFLECT,
              /// <summary>
              /// ALL_BAD_STEFF gathers the stat and element downs, the five abnormal states, the
              /// coin bans and both disables, so one AND against SteffFlag shows whether any
              /// harmful effect is on.
              /// </summary>
              ALL_BAD_STEFF = ALL_ELE_DOWN | ALL_ST_DOWN | ALL_STEFF_ABNORMAL | ALL_NO_COIN | ALL_DISABLE,
              ALL_BIG_ICON_STEFF = ALL_REFLECT | PERFECT_AVOID | ALL_STEP_UP
           }

    /// <summary>
    /// Kept one per effect key in m_nowStEffDataList. SetSteffInfo overwrites all four fields on
    /// every call, and the meaning of param0 to param2 is up to the caller.
    /// </summary>
    public  class SteffInfo {
                    public float timeLimit;
                    public int param0;
                    public int param1;
                    public int param2;
                }; //ステータス効果の効果時間など。

    /// <summary>
    /// A command id with its lottery weight. SetupCommand and SetupAICommand add the priorities
    /// into TotalPriority, and __LotCmd picks an entry with chance priority / sum.
    /// </summary>
    public struct CMD
    {
        public uint cmd;
        public uint priority;

        public CMD(uint _cmd, uint _prio)
        {
            cmd = _cmd;
            priority = _prio;
        }
    }

    /// <summary>
    /// type 1 yields CMD_SPECIAL_WAIT and type 2 yields CMD_SPECIAL_PROHIBIT. Other types never fire.
    /// hp_rate is an integer HP percentage threshold.
    /// </summary>
    public struct SPECIAL_WAIT_CMD
    {
        public int type;
        /// <summary>
        /// When this entry fires, CheckAndRunSpecialWaitCommnad stores cmd in
        /// m_nowSpecialWaitEndCmd. CheckAndSetCmdSpecialWaitEndCmd also reads it when no AI table
        /// is loaded.
        /// </summary>
        public uint cmd;
        /// <summary>
        /// Compared as hp_rate &gt;= current HP percent, so a value of 50 fires once HP is at or
        /// below 50%.
        /// </summary>
        public int hp_rate;

        public SPECIAL_WAIT_CMD(int _type, uint _cmd, int _hp_rate)
        {
            type = _type;
            cmd = _cmd;
            hp_rate = _hp_rate;
        }
    }

    /// <summary>
    /// Count of stats with step-rate slots (attack, defense, magic, agility); ClearStsStepRateAll
    /// loops this many times over the four-entry step arrays.
    /// </summary>
    public const int STATUS_RATE_NUM = 4;

    //
    // member
    //
    public  BattleStatus    m_baseStatus;       //!< 基本ステータス
	/// <summary>
	/// HP and MP start at 0 and are read and written through Hp and Mp.
	/// </summary>
	private Crypt.cint		m_nowHP = new Crypt.cint(0);			    //!< 今のHP
	private Crypt.cint		m_nowMP = new Crypt.cint(0);			    //!< 今のMP
	private byte			m_charaId;				                    //!< パーティを組んだ時に、各キャラを識別するId
    private uint            m_charaDataId;                              //!< クエストにプレイヤーキャラクターが呼び出される際の出現しているプレイヤーデータのSaveChara.bin u_id

    /// <summary>
    /// Table given to SetupCommand, kept by reference. The end-command pickers and several
    /// fallbacks return its entry 0.
    /// </summary>
    private BattleCharaDataBase.CMD[]   m_cmdTable;     //!<行動指令テーブル
    /// <summary>
    /// Index of the next entry in m_specialWaitCmndTable to test. It only grows as entries fire,
    /// and Clear resets it to 0.
    /// </summary>
    private int                         m_nowSpecialWaitCmndCnt;         //!<今の行動指令テーブルのカウント（特殊条件で使用）
    private BattleCharaDataBase.SPECIAL_WAIT_CMD[] m_specialWaitCmndTable;   //!<今の行動指令テーブル（特殊条件で使用）
    private uint m_nowSpecialWaitEndCmd;        //!<特殊行動条件にかかった時に設定される、専用行動指令テーブルから取得した行動指令(攻撃終了指令でのみ、決まった条件で使用される)

    private Crypt.cuint                 m_hdlTask = new Crypt.cuint(0u);            //!<スタックマネージャのハンドル
	private Crypt.cbool		            m_delete = new Crypt.cbool(false);			//!<削除フラグ(戦闘終了に使用)
    /// <summary>
    /// True means the current table is a weighted lottery; false means it is walked in order from
    /// m_nowCmdIdx.
    /// </summary>
    private bool m_cmd_random_choice = true; 

    /// <summary>
    /// Set by SetupAITableDataList. While it is null, SetAITableCmdTable does nothing and returns
    /// false.
    /// </summary>
    private GDSBtlAITableData.AITableDataList m_aiTableDataList;    //!<AI Table
    private GDSBtlAITableData.AITableData     m_nowAITableData;     //!<今のAI Table
    /// <summary>
    /// Last table passed to SetupAICommand. When it is non-null, GetRunGuardEndCommand scans it
    /// instead of m_cmdTable.
    /// </summary>
    private BattleCharaDataBase.CMD[]         m_cmdAITable;         //!<AI Table行動指令テーブル

    /// <summary>
    /// Own copy of the latest table from SetupCommand or SetupAICommand. GetRunSeqAICommand indexes
    /// it with m_nowCmdIdx, and m_totalPriority is the sum of its priorities.
    /// </summary>
    private BattleCharaDataBase.CMD[] m_cmdTableNow;
    private int m_nowCmdIdx;
    private uint m_totalPriority;

    private Crypt.cbool m_enableGuard = new Crypt.cbool(false);
    private Crypt.cbool m_forceSkillGuard = new Crypt.cbool(false);
    private Crypt.cbool m_guardBreaker = new Crypt.cbool(false);
    private Crypt.cbool m_joinMidWay = new Crypt.cbool(false);
    private Crypt.cbool m_stealer = new Crypt.cbool(false);
    private Crypt.cbool m_guardClearWait = new Crypt.cbool(false);
    /// <summary>
    /// Starts at 10. SetAITableCmdTable replaces it with the AI table's guardTime whenever it loads
    /// a table whose guardCmdId is not 0.
    /// </summary>
    private Crypt.cfloat m_guard_wait_time = new Crypt.cfloat(10.0f);
    private Crypt.cbool m_isPlayingAct = new Crypt.cbool(false);

    public BattleCharaDataBase.CMD[] CmdTable
    {
        get { return m_cmdTable; }
    }

    public BattleCharaDataBase.SPECIAL_WAIT_CMD[] SpecialCmdTable
    {
        get { return m_specialWaitCmndTable; }
    }

    public uint NowSpecialWaitEndCmd
    {
        get { return m_nowSpecialWaitEndCmd; }
        set { m_nowSpecialWaitEndCmd = value; }
    }
    
    public GDSBtlAITableData.AITableData NowAITableData
    {
        get { return m_nowAITableData; }
    }

    public BattleCharaDataBase.CMD[] CmdAITable
    {
        get { return m_cmdAITable; }
    }

    public int AITableIndex
    {
        get
        {
            // Without an AI table this casts uint.MaxValue to int, which gives -1 under the
            // default unchecked conversion.
            return (int)((m_nowAITableData != null)? m_nowAITableData.idx : uint.MaxValue);
        }
    }

    public int AITableCmdIndex
    {
        get
        {
            // Gives 0 when no AI table is loaded, even if m_nowCmdIdx is not 0.
            return (m_nowAITableData != null) ? m_nowCmdIdx : 0;
        }
    }

    public bool IsCmdRandomChoice
    {
        get
        {
            return m_cmd_random_choice;
        }
    }

    public BattleCharaDataBase.CMD[] CmdTableNow
    {
        get
        {
            return m_cmdTableNow;
        }

    }

    public uint TotalPriority
    {
        get
        {
            return m_totalPriority;
        }
    }

    /// <summary>
    /// Loads a plain command table: it keeps the reference, sums the weights into TotalPriority and
    /// copies the entries into CmdTableNow. Only in-order mode rewinds m_nowCmdIdx to 0; a lottery
    /// table leaves the index as it was. A null table throws at the foreach.
    /// </summary>
    public void SetupCommand(BattleCharaDataBase.CMD[] _cmdTable,bool _random_choice = true)
    {
        m_cmdTable = _cmdTable;
        m_cmd_random_choice = _random_choice;

        // Weights 10, 30 and 60 give a total of 100.
        m_totalPriority = 0;
        foreach (var v in m_cmdTable)
            m_totalPriority += v.priority;

        if (!_random_choice)
        {
            m_nowCmdIdx = 0;
        }

        // CMD is a struct, so this copy is independent of the caller's array.
        m_cmdTableNow = new BattleCharaDataBase.CMD[_cmdTable.Length];
        _cmdTable.CopyTo(m_cmdTableNow, 0);
    }

    /// <summary>
    /// Same as SetupCommand but for an AI table. The reference goes to CmdAITable, and an in-order
    /// table starts at _start_cmd_idx, which is not range-checked here.
    /// </summary>
    public void SetupAICommand(BattleCharaDataBase.CMD[] _cmdTable, bool _random_choice = true,int _start_cmd_idx = 0)
    {
        m_cmdAITable = _cmdTable;
        m_cmd_random_choice = _random_choice;

        m_totalPriority = 0;
        foreach (var v in m_cmdAITable)
            m_totalPriority += v.priority;


        if (!_random_choice)
        {
            m_nowCmdIdx = _start_cmd_idx;
        }

        m_cmdTableNow = new BattleCharaDataBase.CMD[_cmdTable.Length];
        _cmdTable.CopyTo(m_cmdTableNow, 0);
    }



    /// <summary>
    /// Takes a copy of the special-wait entries, and a null argument throws on Length. The read
    /// position m_nowSpecialWaitCmndCnt is not reset here; Clear resets it.
    /// </summary>
    public void SetupSpecialWaitCommand(BattleCharaDataBase.SPECIAL_WAIT_CMD[] _cmdTable)
    {
        m_specialWaitCmndTable = new BattleCharaDataBase.SPECIAL_WAIT_CMD[_cmdTable.Length];
        _cmdTable.CopyTo(m_specialWaitCmndTable, 0);
    }

    /// <summary>
    /// Stores the list and makes entry 0 the current AI table, but does not load its commands into
    /// CmdTableNow; SetAITableCmdTable does that. If entry 0 is missing, it logs an error and
    /// leaves m_nowAITableData unchanged.
    /// </summary>
    public void SetupAITableDataList(GDSBtlAITableData.AITableDataList _aiTable)
    {
        m_aiTableDataList = _aiTable;

        if (m_aiTableDataList != null)
        {
            GDSBtlAITableData.AITableData v = m_aiTableDataList.GetAITableData(0);
            if (v == null)
            {
                Debug.LogError("*****[ERROR]This Table Index is not Exist!!"+0);
                return;
            }

            m_nowAITableData = v;

        }
    }
    
    /// <summary>
    /// Switches to AI table _table_idx. It returns false if no list is set or the index is missing.
    /// Otherwise it makes that table current, builds CMD entries from its cmdTable and loads them
    /// through SetupAICommand, as a lottery when the tableType is Random.
    /// </summary>
    public bool SetAITableCmdTable(int _table_idx,int _cmd_idx = 0)
    {
        if (m_aiTableDataList == null)
        {
            return false;
        }

        GDSBtlAITableData.AITableData v = m_aiTableDataList.GetAITableData((uint)_table_idx);

        if (v == null)
        {
            Debug.LogError("*****[ERROR]This Table Index is not Exist!![Change Table]" + _table_idx);
            return false;
        }

        m_nowAITableData = v;
        SetupAICommand(GetCmndTableFromAITable(m_nowAITableData.cmdTable), 
            (m_nowAITableData.tableType == GDSBtlAITableData.TableType.Random),_cmd_idx);
            
        if (m_nowAITableData.guardCmdId != 0)
            guardWaitTime = m_nowAITableData.guardTime;
               
        return true;
    }

    #region OLD
    /// <summary>
    /// Picks the command to run when a guard ends. With SKILL_DISABLE set, or with one entry or
    /// fewer in m_cmdTable, it returns m_cmdTable[0].cmd. Otherwise it scans the AI table if one is
    /// loaded, else m_cmdTable, skipping guard and escape. The first SPECIAL wins at once; failing
    /// that, the last SKILL, then the first ATTACK, then 0. Example: ATTACK a, SKILL s1, SKILL s2
    /// gives s2.
    /// </summary>
    public uint GetRunGuardEndCommand()
    {
        uint run_cmd = 0;

        if ((SteffFlag & (int)BattleCharaDataBase.STEFF.SKILL_DISABLE) != 0)
        {
            return m_cmdTable[0].cmd;
        }

        // GetLength(0) of a one-dimensional array is its Length, and an empty table throws on the
        // index.
        if (m_cmdTable.GetLength(0) <= 1)
        {
            return m_cmdTable[0].cmd;
        }
        BattleCharaDataBase.CMD[] tableData;

        if (m_cmdAITable != null)
        {
            tableData = m_cmdAITable;
        }
        else
        {
            tableData = m_cmdTable;
        }


        foreach (BattleCharaDataBase.CMD cmd in tableData)
        {

            GDSBtlCmd.TYPE type = GDSBtlCmd.GetBtlCmdType(cmd.cmd);

            if (cmd.cmd == (uint)CmdId.CMD_GUARD)
            {
                continue;
            }
            if (cmd.cmd == (uint)CmdId.CMD_ESCAPE)
            {
                continue;
            }


            if (type == GDSBtlCmd.TYPE.SPECIAL)
            {
                return cmd.cmd;
            }
            if (type == GDSBtlCmd.TYPE.SKILL )
            {
                run_cmd = cmd.cmd;
            }
            else if (type == GDSBtlCmd.TYPE.ATTACK && run_cmd == 0)
            {
                // An ATTACK only counts while no SKILL has been taken, and any later SKILL
                // replaces it.
                run_cmd = cmd.cmd;
            }
        }

        return run_cmd;
    }

    /// <summary>
    /// Picks the command for the end of a special wait. SKILL_DISABLE gives entry 0, and a stored
    /// NowSpecialWaitEndCmd wins next. After that it runs the same scan as GetRunGuardEndCommand
    /// over m_cmdTable only. That scan also skips the special-wait and special-prohibit commands,
    /// so it cannot return them.
    /// </summary>
    public uint GetRunSpecialWaitEndCommand()
    {

        if ((SteffFlag & (int)BattleCharaDataBase.STEFF.SKILL_DISABLE) != 0)
        {
            return m_cmdTable[0].cmd;
        }

        uint run_cmd = m_nowSpecialWaitEndCmd;
        if (run_cmd != 0)
        {
            return m_nowSpecialWaitEndCmd;
        }

        if (m_cmdTable.GetLength(0) <= 1)
        {
            return m_cmdTable[0].cmd;
        }

        foreach (BattleCharaDataBase.CMD cmd in m_cmdTable)
        {

            GDSBtlCmd.TYPE type = GDSBtlCmd.GetBtlCmdType(cmd.cmd);

            if (cmd.cmd == (uint)CmdId.CMD_GUARD)
            {
                continue;
            }
            if (cmd.cmd == (uint)CmdId.CMD_ESCAPE)
            {
                continue;
            }
            if (cmd.cmd == (uint)CmdId.CMD_SPECIAL_WAIT)
            {
                continue;
            }
            if (cmd.cmd == (uint)CmdId.CMD_SPECIAL_PROHIBIT)
            {
                continue;
            }



            if (type == GDSBtlCmd.TYPE.SPECIAL)
            {
                return cmd.cmd;
            }
            if (type == GDSBtlCmd.TYPE.SKILL )
            {
                run_cmd = cmd.cmd;
            }
            else if (type == GDSBtlCmd.TYPE.ATTACK && run_cmd == 0)
            {
                run_cmd = cmd.cmd;
            }
        }

        return run_cmd;
    }
    #endregion

    /// <summary>
    /// Sets NowSpecialWaitEndCmd when _cmd_id is one of the two special commands. With an AI table
    /// loaded, the value is its specialWaitPowerCmdId or specialProhibitCmdId, even when that is 0.
    /// Otherwise the last special-wait entry of type 1 (wait) or type 2 (prohibit) wins. Other ids
    /// change nothing, and if no entry matches, the stored value stays.
    /// </summary>
    public void CheckAndSetCmdSpecialWaitEndCmd(uint _cmd_id)
    {

        
        if (_cmd_id == (uint)CmdId.CMD_SPECIAL_WAIT)
        {
            if (m_nowAITableData != null)
            {
                NowSpecialWaitEndCmd= m_nowAITableData.specialWaitPowerCmdId;
            }
            else
            {
                if (SpecialCmdTable == null)
                    return ;
                foreach (BattleCharaDataBase.SPECIAL_WAIT_CMD ssp_wait_cmd in SpecialCmdTable)
                {
                    //Power
                    if (ssp_wait_cmd.type == 1)
                    {
                        NowSpecialWaitEndCmd = ssp_wait_cmd.cmd;
                    }
                }
            }
        }
        if (_cmd_id == (uint)CmdId.CMD_SPECIAL_PROHIBIT)
        {
            if (m_nowAITableData != null)
            {
                NowSpecialWaitEndCmd = m_nowAITableData.specialProhibitCmdId;
            }
            else
            {
                if (SpecialCmdTable == null)
                    return ;
                foreach (BattleCharaDataBase.SPECIAL_WAIT_CMD ssp_wait_cmd in SpecialCmdTable)
                {
                    //対象外
                    if (ssp_wait_cmd.type == 2)
                    {
                        NowSpecialWaitEndCmd = ssp_wait_cmd.cmd;
                    }
                }
            }
        }
    }

    #region OLD
    /// <summary>
    /// Draws an attack command from another AI table: specialWaitPowerTableIdx while
    /// TIME_LIMIT_ATTAK is set, else specialProhibitTableIdx. Both the current AI table and the
    /// list must be loaded, or this throws. A missing table or a draw of 0 falls back to
    /// CmdTable[0].cmd.
    /// </summary>
    public uint GetRunSpceialAtkCmnd()
    {
        uint cmd_id = CmdTable[0].cmd;
        

        //対象外
        GDSBtlAITableData.AITableData tableData;
        uint table_idx = (uint)((SteffFlag & (int)BattleCharaDataBase.STEFF.TIME_LIMIT_ATTAK) > 0?
            m_nowAITableData.specialWaitPowerTableIdx : m_nowAITableData.specialProhibitTableIdx);
        tableData = m_aiTableDataList.GetAITableData(table_idx);
        if (tableData != null)
        {
            uint ret_atk_cmd_id = __LotCmd(GetCmndTableFromAITable(tableData.cmdTable));
            cmd_id = (ret_atk_cmd_id == 0) ? cmd_id : ret_atk_cmd_id;
        }

        return cmd_id;
    }
    #endregion

    /// <summary>
    /// Weighted draw. Random.Range with ints returns 0 to prio_sum-1, then the loop walks the
    /// entries, subtracting each weight until the roll falls under one. With weights 10, 30, 60 and
    /// a roll of 45: 45 is not &lt; 10, leaving 35; 35 is not &lt; 30, leaving 5; 5 &lt; 60 picks
    /// the third. A one-entry table returns its command without drawing, and an empty one throws.
    /// </summary>
    private uint __LotCmd(BattleCharaDataBase.CMD[] _cmd_data)
    {
            
        if (_cmd_data.GetLength(0) <= 1)
        {
            return _cmd_data[0].cmd;
        }
        
        uint prio_sum = 0;
        //Create Prio Array
        {
            int idx = 0;
            foreach (BattleCharaDataBase.CMD copy_cmd in _cmd_data)
            {
                // The local copy is only read, so this loop just sums the weights.
                BattleCharaDataBase.CMD cmd = copy_cmd;
                cmd.priority = _cmd_data[idx].priority;

                prio_sum += cmd.priority;
                idx++;
            }
        }


        // When every weight is 0, Range(0,0) returns 0, no entry matches and the method returns 0.
        uint prio = (uint)UnityEngine.Random.Range(0, (int)prio_sum);

        foreach (BattleCharaDataBase.CMD cmd in _cmd_data)
        {

            if (prio < cmd.priority)
            {
                return cmd.cmd;
            }

            prio -= cmd.priority;
        }

        return 0;

    }
    /// <summary>
    /// Turns AI table entries into CMD structs one for one, in the same order, keeping cmdId and
    /// prio.
    /// </summary>
    private BattleCharaDataBase.CMD[] GetCmndTableFromAITable(GDSBtlAITableData.AITableData.CmndData[] _cmd_table)
    {
        BattleCharaDataBase.CMD[] cmd_table = new  BattleCharaDataBase.CMD[_cmd_table.Length];

        int idx =0;
        foreach (GDSBtlAITableData.AITableData.CmndData _cmd in _cmd_table)
        {
            cmd_table[idx] = new BattleCharaDataBase.CMD(_cmd.cmdId,_cmd.prio);
            idx++;
        }

        return cmd_table;
    }


    /// <summary>
    /// Returns the command at m_nowCmdIdx in CmdTableNow, then advances. First it lets
    /// CheckAndSetCmdSpecialWaitEndCmd record an end command if this is a special command. Past the
    /// last entry it switches to the current AI table's chageTableIdx from index 0 and still
    /// returns the command just read. If that switch fails, it rewinds to 0 and returns
    /// CmdTable[0].cmd instead.
    /// </summary>
    protected uint GetRunSeqAICommand()
    {
        uint cmd_id = CmdTableNow[m_nowCmdIdx].cmd;
        
        CheckAndSetCmdSpecialWaitEndCmd(cmd_id);

        ++m_nowCmdIdx;
        if (m_nowCmdIdx >= CmdTableNow.Length)
        {
            if (NowAITableData == null)
            {
                m_nowCmdIdx = 0;
                Debug.LogError("*****[ERROR]AI Table Is Not Setup!!!!!");
                return cmd_id;
            }

            bool ret = SetAITableCmdTable(NowAITableData.chageTableIdx, 0);
            if (!ret)
            {
                m_nowCmdIdx = 0;
                Debug.LogError("*****[ERROR]Not Table Exist!!!!!" + NowAITableData.chageTableIdx);
                return CmdTable[0].cmd;
            }
            
        }

        return cmd_id;
    }


    /// <summary>
    /// Tests the next special-wait entry against HP and returns the command to start, or 0. Entries
    /// are used in order and each fires at most once, because a fired entry advances
    /// m_nowSpecialWaitCmndCnt.
    /// </summary>
    protected uint CheckAndRunSpecialWaitCommnad()
    {


        uint run_cmd = 0;


        if (m_specialWaitCmndTable == null)
            return 0;

        if (m_specialWaitCmndTable.Length <= m_nowSpecialWaitCmndCnt)
        {
            return 0;
        }

        if ((SteffFlag & (ulong)BattleCharaDataBase.STEFF.ENEMY_SPECIAL_ACT) > 0)
        {
            return 0;
        }


        // Integer percent, rounded down: Hp 455 of MaxHp 1000 gives 45, so an entry with hp_rate
        // 50 fires. MaxHp 0 throws DivideByZeroException.
        int hp_rate = Hp * 100 / MaxHp;
        if (m_specialWaitCmndTable[m_nowSpecialWaitCmndCnt].hp_rate >= hp_rate)
        {

            switch (m_specialWaitCmndTable[m_nowSpecialWaitCmndCnt].type)
            {
                case 1:
                    run_cmd = (uint)CmdId.CMD_SPECIAL_WAIT;
                    break;
                case 2:
                    run_cmd = (uint)CmdId.CMD_SPECIAL_PROHIBIT;
                    break;

                // Any other type returns 0 without advancing, so the same entry is tested again on
                // the next call.
                default:
                    return 0;
            }
            Debug.Log("*****[SpecialWaitCommand]" + run_cmd+":"+hp_rate);

            // Saves the entry's cmd as the end command, so GetRunSpecialWaitEndCommand returns it
            // later.
            m_nowSpecialWaitEndCmd = m_specialWaitCmndTable[m_nowSpecialWaitCmndCnt].cmd;

            ++m_nowSpecialWaitCmndCnt;

        }

        return run_cmd;
    }

    /// <summary>
    /// Tells whether the current AI table's switch condition holds. Only REMINE_HP is handled;
    /// every other condition type returns false.
    /// </summary>
    protected bool IsChangeTableCond()
    {
        if (NowAITableData == null)
            return false;

        if (NowAITableData.changeTableCond == null)
        {
            return false;
        }

        int param;
        GDSBtlAITableData.AITableData.ChangeTableCondType type = NowAITableData.changeTableCond.CondType;

        switch (type)
        {
            default:
                return false;
            case GDSBtlAITableData.AITableData.ChangeTableCondType.REMINE_HP:
                param = NowAITableData.changeTableCond.GetParamInt(0);
                // The threshold uses integer math: MaxHp 1000 with param 30 gives 300, so Hp of
                // 300 or less returns true.
                if( Hp <= (MaxHp*param/100))
                {
                    return true;
                }
                return false;

        }
    }
                    
        


///////////////////////////////////////////////////////////


    public byte			charaId         { set { m_charaId = value; }    get{ return m_charaId; } }
    public uint         charaDataId     { set { m_charaDataId = value; } get { return m_charaDataId; } }

                        //基本情報
	public string		Name            { get{ return m_baseStatus.name; } }							    //!<名前
	public ushort		Lv              { get{ return m_baseStatus.lv; } }								//!<LV
    public bool         IsLvSync        { get { return m_baseStatus.isLvSync; } }
	public GameDataCommon.JOB	JobID   { get{ return m_baseStatus.jobId; } }							        //!<ジョブPK

                        // 

	public int			Hp              {
                                            get { return m_nowHP.Value; }
                                            set { m_nowHP.Value = value; }
                                        }	//!<HP
	/// <summary>
	/// Base HP times HpRate, truncated toward zero: 1200 * 0.5 gives 600.
	/// </summary>
	public int			MaxHp           { get{ return (int)(m_baseStatus.Hp * m_baseStatus.HpRate); } }					//!<最大HP
	public int			Mp              {
                                            get { return m_nowMP.Value; }
                                            set { m_nowMP.Value = value; }

                                        }	//!<MP
	/// <summary>
	/// Truncated the same way as MaxHp.
	/// </summary>
	public int			MaxMp           { get{ return (int)(m_baseStatus.Mp * m_baseStatus.MpRate) ; } }					//!<最大MP
																	
						// in weapondata.
	public ushort		AtkMain         { get{ return m_baseStatus.AtkMain; } }								//!<メイン武器の攻撃力
	public byte			AtkMainType     { get{ return m_baseStatus.AtkMainType; } }                         //!<メイン武器のタイプ
	public ushort		AtkSub          { get{ return m_baseStatus.AtkSub; } }								//!<サブ武器の攻撃力
	public byte			AtkSubType      { get{ return m_baseStatus.AtkSubType; } }							//!<サブ武器のタイプ
	public ushort		AtkSkill        { get{ return m_baseStatus.AtkSkill; } }							//!<スキル武器の攻撃力
    public float        AtkRank         { get { return m_baseStatus.AtkRank; } }                           // 物理攻撃補正
    public float        DefRank         { get { return m_baseStatus.DefRank; } }                           // 物理防御補正
    public float        MagAtkRank      { get { return m_baseStatus.MagAtkRank; } }                        // 魔法攻撃補正
    public float        MagDefRank      { get { return m_baseStatus.MagDefRank; } }                        // 魔法防御補正
    public BattleStatus.BaseDamageInfo DamageInfo {get { return m_baseStatus.DamageInfo; } }
                        
						//変動ステータス
    public float         AtkRate          { 
                                               // m_nowStsRateArray holds up levels at 0-3 and down
                                               // levels at 4-7 for attack, defense, magic and
                                               // agility. The index is up - down + 3 (7 / 2): up 2
                                               // and down 0 gives index 5, which is 1.5; up 0 and
                                               // down 3 gives index 0, which is 0.1. A net level
                                               // beyond ±3 falls outside STATUS_RATE and throws.
                                               get { 
                                                   //index range [0-6]
                                                int rate_idx = m_nowStsRateArray[0] - m_nowStsRateArray[4] + (STATUS_RATE.Length / 2);
                                                return STATUS_RATE[rate_idx];
                                               }
                        }                                       // 物理攻撃補正

    /// <summary>
    /// Defense uses up slot 1 and down slot 5, the same way as AtkRate.
    /// </summary>
    public float DefRate
    {
        get
        {
            //index range [0-6]
            int rate_idx = m_nowStsRateArray[1] - m_nowStsRateArray[5] + (STATUS_RATE.Length / 2);
            return STATUS_RATE[rate_idx];
        }
    }

    /// <summary>
    /// Magic uses up slot 2 and down slot 6.
    /// </summary>
    public float         MagRate{ 
                get { 
                    //index range [0-6]
                    int rate_idx = m_nowStsRateArray[2] - m_nowStsRateArray[6] + (STATUS_RATE.Length / 2);
                    return STATUS_RATE[rate_idx];
                }
             }
    
    /// <summary>
    /// Agility uses up slot 3 and down slot 7.
    /// </summary>
    public float AgiRate
    {
        get
        {
            //index range [0-6]
            int rate_idx = m_nowStsRateArray[3] - m_nowStsRateArray[7] + (STATUS_RATE.Length / 2);
            return STATUS_RATE[rate_idx];
        }
    }
    /// <summary>
    /// Product of base value, base rate, level rate and step rate, truncated to ushort: base 200,
    /// base rate 1.0, AtkRate 1.25 and step rate 1.5 give 375.
    /// </summary>
    public ushort Atk { get { return (ushort)(m_baseStatus.Atk * m_baseStatus.AtkRate* AtkRate*GetNowStsStepRate(0)); } } //!<基本攻撃力
    /// <summary>
    /// Attack gained over the base value, plus AtkSkill; with the numbers above and AtkSkill 20 it
    /// is 375 - 200 + 20 = 195.
    /// </summary>
    public int AddAtk { get { return this.Atk - m_baseStatus.Atk + m_baseStatus.AtkSkill; } } //!<基本攻撃力のプラス分
    public ushort Def { get { return (ushort)(m_baseStatus.Def * m_baseStatus.DefRate * DefRate*GetNowStsStepRate(1)); } } //!<基本防御力
    public ushort Mag { get { return (ushort)(m_baseStatus.Mag * m_baseStatus.MagRate * MagRate * GetNowStsStepRate(2)); } } //!<基本魔力
    public ushort Agi { get { return (ushort)(m_baseStatus.Agi * m_baseStatus.AgiRate * AgiRate * GetNowStsStepRate(3)); } } //!<基本素早さ
    public byte[] NowStsRateEffArray {  get{ return (byte[])m_nowStsRateArray; } }
    public float[] NowStepStsRateEffArray { get { return (float[])m_nowStsRateArrayContine; } }
    public float[] NowStepStsAddRateArray { get { return (float[])m_nowStsAddArrayContine; } }
    public float[] NowStepStsUpSpanArray { get { return (float[])m_nowTimeSpanStsUpRateArrayContine; } }

    /// <summary>
    /// AntiAtkSts holds percent values, so 80 gives 0.8.
    /// </summary>
    public float GetAntiAtkSts(int _st_idx) { return (m_baseStatus.AntiAtkSts[_st_idx]/100f); }
    //
    //アクセス関数
    //
    public BattleStatus.EquipSkill[] EquipSkillList { get { return m_baseStatus.EquipSkillList; } } //!<装備スキルのリスト
    public GameDataCommon.ELEMENT AttackElement { get { return m_baseStatus.AttackElement; } }	//!<攻撃属性
	public BattleStatus.DamageUpMonster[] DmgUpMonsterTypeList { get { return m_baseStatus.DmgUpMonsterList; } }			//!<ダメージアップモンスターのリスト
    public BattleStatus.DamageUpDungeon[] DmgUpDungeonList { get { return m_baseStatus.DmgUpDungeonList; } }				//!<ダメージアップダンジョンのリスト
    public BattleStatus.AntiSkillParam[] AntiSkillList { get { return m_baseStatus.AntiSkillParamList; } }
    public uint  AtkSteffFlg { get { return m_baseStatus.AtkSteffFlg; } }
    public uint AtkLongTimeSteffFlg { get { return m_baseStatus.AtkLongSteffTimeFlg; } }


    public bool isDeathNotErase { get { return m_baseStatus.isDeathNotErase; } }
    public bool isBoss { get { return m_baseStatus.isBoss; } }
    public bool isBigMonster { get { return m_baseStatus.isBigMonster; } }
    public bool isHuntTarget { get { return m_baseStatus.isHuntTarget; } }
    public bool isLuckyMonter { get { return m_baseStatus.isLuckyMonster; } }
    public int MedamaMonster { get { return m_baseStatus.MedamaMonster; } }
    public bool isEquipZackRing { get { return m_baseStatus.isEquipZackRing; } }
    public bool isEquipZackRingEx { get { return m_baseStatus.isEquipZackRingEx; } }
    /// <summary>
    /// Any HP of 0 or below counts as dead.
    /// </summary>
    public bool isDeath { get { return  Hp <= 0; } }
    public bool isDelete { get { return m_delete.Value; } set { m_delete.Value = value; } }															//!<削除フラグ(戦闘終了に使用)

    public uint CrystalMagCmdID { get { return m_baseStatus.crystalMagCmdId;} }
    public uint BattleStartCmd { get { return m_baseStatus.StartUseCommand; } }

    public float guardWaitTime
    {
        set
        {
            m_guard_wait_time.Value = value;
        }
        get
        {
            return m_guard_wait_time.Value;
        }
    }



    public bool joinMidWay {
        get { 
            return m_joinMidWay.Value;
        } 
        set { 
            m_joinMidWay.Value = value;
        } 
    }
    /// <summary>
    /// Lucky or hunt-target monsters show this only when they did not join mid-way.
    /// </summary>
    public bool isEnableHuntTelop
    {
        get
        {
            return (isLuckyMonter || isHuntTarget) && !joinMidWay;
        }
    }
                                                                //
                                                                //state
                                                                //
    public uint hdlTask {
        get
        {
            return m_hdlTask.Value;
        }
        set { m_hdlTask.Value = value; }
    }  //!<スタックマネージャのハンドル
    
    public bool ForceSkillGuard {
        get
        {
            return m_forceSkillGuard.Value;
        }
        set { m_forceSkillGuard.Value = value; }
    }//!<スキルを強制的にガードで終わらせる。（スキルを使用できない状態異常の時にガードさせる為）
    public bool isGuardBreaker { 
        get
        {
            return m_guardBreaker.Value;
        }
        set { m_guardBreaker.Value = value; }
    } //!ガードブレイク攻撃解除したときtrue
    public bool isStealer { 
        get
        {
            return m_stealer.Value;
        }
        set { m_stealer.Value = value; }
    }//!ステアラー攻撃解除したときtrue
    public bool isGuardClearWait { 
        get
        {
            return m_guardClearWait.Value;
        }
        set { m_guardClearWait.Value = value; }
    } // !攻撃が解除されて、体制を整い中(連続ガード防止の為に使用)
    public bool isEnableGuard { 
        get
        {
            return m_enableGuard.Value;
        }
        set { m_enableGuard.Value = value; }
    }        //!<ガード解除から一定時間ガードできない

    public bool isPlayingAct {
        get
        {
            return m_isPlayingAct.Value;
        }
        set { m_isPlayingAct.Value=value; }
    }

    System.Collections.Generic.Dictionary<ulong, float> m_stEffWrightOverTime = new System.Collections.Generic.Dictionary<ulong,float>();

    /// <summary>
    /// Backed by m_steffApplyLongTimeFlg, which is declared further down; Clear does not reset it.
    /// </summary>
    public ulong ApplyLongTimeSteffFlg
    {
        get
        {
            return m_steffApplyLongTimeFlg.Value;
        }
        set 
        {
            m_steffApplyLongTimeFlg.Value = value;
        }
    }

    private Crypt.culong m_steffFlagApplyNowFrame = new Crypt.culong(0);
    public ulong ApplyNowFrameSteffFlg
    {
        get
        {
            return m_steffFlagApplyNowFrame.Value;
        }
        set
        {
            m_steffFlagApplyNowFrame.Value = value;
        }
    }

    public readonly float[] ANTI_STEFF_RATE =
        {
            //0（0%） 1（50%）2（75%） 3（100%） 4（125%）5（150%）参考1
            0.000F, 0.500f, 0.750F, 1.00F, 1.250F,1.5F
        };

    public readonly float[] ANTI_ELEM_RATE =
    {
            //0（0%） 1（50%）2（75%） 3（100%） 4（125%） 5（150%） 参考1
            0.000F, 0.500f, 0.750F, 1.00F, 1.250f,1.5F
    };
                                
    public readonly float[] ANTI_SKILL_RATE =
        {
            //0（25%） 1（50%） 2（75%） 3（100%） 4（125%）5（150%）参考1
            0.250F, 0.500F, 0.750F,1.00F,1.250f,1.5F
        };

    public readonly float[] ATTACK_SKILL_RATE =
        {
            //1（100%）2（125%）3（150%）
            1.0F,1.25F,1.5f
        };

    public readonly float[] ATTACK_STEFF_PROB =
        {
            //効果発動なし 0%
            //効果発動小 15%
            //効果発動中 30%
            0.0f,15.0f,30.0f
        };

    #region sattus__effect
    /*ステータス効果 
    毒や気絶などの全てのステータス効果を管理
    */

              

    //
    // internal member
    //

    private Crypt.culong    m_steffFlag = new Crypt.culong(0);                 //ステータス効果のフラグ管理
    private Crypt.culong m_steffApplyLongTimeFlg = new Crypt.culong(0);                 //ステータス効果のフラグ管理

    public ulong SteffFlag { get { return m_steffFlag.Value; } set { m_steffFlag.Value = value; } }           //!<ステータス効果のフラグ管理

    /// <summary>
    /// Starts at -1 until a caller stores a rate.
    /// </summary>
    private Crypt.cfloat m_steffPoisonApplyRate = new Crypt.cfloat(-1.0f);
    public float SteffPoisonApplyRate {
        get
        {
            return m_steffPoisonApplyRate.Value;
        }
        set
        {
            m_steffPoisonApplyRate.Value= value;
        }
    }
    //ステータスカウント
    private Crypt.cArray<Crypt.csbyte, sbyte> m_stEffCnt = new Crypt.cArray<Crypt.csbyte, sbyte>(5);

    /// <summary>
    /// Five counters, indexed 0 to 4.
    /// </summary>
    public sbyte GetSteffCnt(int _idx) { return m_stEffCnt[_idx]; }
    public void AddSteffCnt(int _idx)
    {
        // The sbyte cast wraps 127 + 1 to -128 under the default unchecked context.
        m_stEffCnt[_idx] = (sbyte)(m_stEffCnt[_idx]+1);
    }
    public void SetSteffCnt(int _idx,sbyte _cnt) { m_stEffCnt[_idx] = _cnt; }
    
    /// <summary>
    /// Multipliers for net levels -3 to +3. AtkRate and the other rate properties look them up with
    /// index 3 as the 1.0 centre.
    /// </summary>
    public readonly float[] STATUS_RATE =
        {
            //
            //UpDownMode,
            //Down3,
            //Down2,
            //Down1,
            //Normal,
            //Up1,
            //Up2,
            //Up3,
            //
            0.1f, 0.500f ,0.750F ,1.000f , 1.250f , 1.5f, 1.75F
        };

    /// <summary>
    /// Eight levels: slots 0-3 are up and 4-7 are down for attack, defense, magic and agility. The
    /// rate properties read them.
    /// </summary>
    private Crypt.cArray<Crypt.cbyte, byte> m_nowStsRateArray = new Crypt.cArray<Crypt.cbyte, byte>(8);
    /// <summary>
    /// Step-rate state per stat, four entries each: current added rate, amount per step, step
    /// interval, time limit and the time of the last step.
    /// </summary>
    private Crypt.cArray<Crypt.cfloat, float> m_nowStsRateArrayContine = new Crypt.cArray<Crypt.cfloat, float>(4);
    /// <summary>
    /// Pending levels and their times in the same eight-slot layout. SetNowStsRateForReserve moves
    /// them into m_nowStsRateArray.
    /// </summary>
    private Crypt.cArray<Crypt.cbyte, byte> m_reserveStsRateArray = new Crypt.cArray<Crypt.cbyte, byte>(8);
    private Crypt.cArray<Crypt.cfloat, float> m_reserveStsRateTimeArray = new Crypt.cArray<Crypt.cfloat, float>(8);
    private Crypt.cArray<Crypt.cfloat, float> m_nowStsAddArrayContine = new Crypt.cArray<Crypt.cfloat, float>(4);
    private Crypt.cArray<Crypt.cfloat, float> m_nowTimeSpanStsUpRateArrayContine = new Crypt.cArray<Crypt.cfloat, float>(4);
    private Crypt.cArray<Crypt.cfloat, float> m_nowTimeLimitStsRateArrayContine = new Crypt.cArray<Crypt.cfloat, float>(4);
    private Crypt.cArray<Crypt.cfloat, float> m_prevAddStsRateArrayContine = new Crypt.cArray<Crypt.cfloat, float>(4);

    /// <summary>
    /// One SteffInfo per effect key. It is created on the first SetSteffInfo and removed by
    /// RemoveSteffInfo, ClearSteffInfoAll or Clear.
    /// </summary>
    private System.Collections.Generic.Dictionary<ulong, BattleCharaDataBase.SteffInfo> m_nowStEffDataList = new System.Collections.Generic.Dictionary<ulong, BattleCharaDataBase.SteffInfo>();

    /// <summary>
    /// Up slots are 0-3 and down slots 4-7, so _idx 1 going down reads slot 5. No range check is
    /// made here.
    /// </summary>
    public float GetReserveStsRateLimitTime(int _idx, bool _is_up)
    {
        int arr_idx = _is_up ? _idx : _idx + 4;
        return m_reserveStsRateTimeArray[arr_idx];
    }

    /// <summary>
    /// Moves the pending level into the live level and zeroes the pending one, so each reserve
    /// applies once.
    /// </summary>
    public void SetNowStsRateForReserve(int _idx, bool _is_up)
    {
        int arr_idx = _is_up ? _idx : _idx + 4;
        m_nowStsRateArray[arr_idx] = m_reserveStsRateArray[arr_idx];
        m_reserveStsRateArray[arr_idx] = 0;
    }

    /// <summary>
    /// An out-of-range slot logs and returns. The stored level only rises, while the time is always
    /// overwritten: levels 1, 3 and 2 in turn leave 3 with the last call's time.
    /// </summary>
    public void SetReserveStsRate(int _st_idx, bool _is_up, byte _param, float _time)
    {
        int arr_idx = _is_up ? _st_idx : _st_idx + 4;
        if (arr_idx < 0 || arr_idx >= 8)
        {
            Debug.LogError(arr_idx + ":" + _param + ":" + _time);
            return;
        }

        if (m_reserveStsRateArray[arr_idx] < _param)
        {
            m_reserveStsRateArray[arr_idx] = _param;
        }
        m_reserveStsRateTimeArray[arr_idx] = _time;
    }

    /// <summary>
    /// Null input is ignored, and size handling follows CheckSize.
    /// </summary>
    public void CopyNowStsRateArray(byte[] _rateArray)
    {
        if (_rateArray == null)
            return;

        m_nowStsRateArray.CopyFrom(_rateArray, Crypt.CArrayCopyMode.CheckSize);
    }

    /// <summary>
    /// Starts a step buff for one stat. The added rate goes back to 0, and AddNowStsStepRate adds
    /// _add_param once per _span_time. _time is only stored for GetNowStsStepTime.
    /// </summary>
    public void SetStsStepRate(int _st_idx, float _add_param, float _span_time, float _time)
    {
        m_nowStsRateArrayContine[_st_idx] = 0.0f;
        m_nowStsAddArrayContine[_st_idx] = _add_param;
        m_nowTimeSpanStsUpRateArrayContine[_st_idx] = _span_time;
        m_nowTimeLimitStsRateArrayContine[_st_idx] = _time;
        m_prevAddStsRateArrayContine[_st_idx] = 0.0f;
    }

    /// <summary>
    /// Adds one step when more than the span has passed since the last step, capping the added rate
    /// at 2.0 so GetNowStsStepRate tops out at 3.0. With add 0.25 and span 5: time 6 gives 0.25,
    /// time 10 (4 after) adds nothing, and time 11.5 gives 0.5. The last-step time starts at 0, so
    /// the first step needs _time_cnt above the span.
    /// </summary>
    public void AddNowStsStepRate(int _st_idx, float _time_cnt)
    {
        if (_time_cnt - m_prevAddStsRateArrayContine[_st_idx] > m_nowTimeSpanStsUpRateArrayContine[_st_idx])
        {
            m_nowStsRateArrayContine[_st_idx] += m_nowStsAddArrayContine[_st_idx];
            if (m_nowStsRateArrayContine[_st_idx] >= 2.0f)
            {
                m_nowStsRateArrayContine[_st_idx] = 2.0f;
            }
            m_prevAddStsRateArrayContine[_st_idx] = _time_cnt;
        }
    }

    /// <summary>
    /// Zeroes every step value for one stat, bringing its step rate back to 1.0.
    /// </summary>
    public void ClearStsStepRate(int _st_idx)
    {
        m_nowStsRateArrayContine[_st_idx] = 0.0f;
        m_nowStsAddArrayContine[_st_idx] = 0.0f;
        m_prevAddStsRateArrayContine[_st_idx] = 0.0f;
        m_nowTimeSpanStsUpRateArrayContine[_st_idx] = 0.0f;
        m_nowTimeLimitStsRateArrayContine[_st_idx] = 0.0f;
    }

    public void ClearStsStepRateAll()
    {
        for (int i = 0; i < STATUS_RATE_NUM; i++)
        {
            ClearStsStepRate(i);
        }
    }

    public float GetNowStsStepTime(int _st_idx)
    {
        return m_nowTimeLimitStsRateArrayContine[_st_idx];
    }

    /// <summary>
    /// Multiplier used by Atk, Def, Mag and Agi; it is 1.0 when no step is active.
    /// </summary>
    public float GetNowStsStepRate(int _st_idx)
    {
        return 1.0f + m_nowStsRateArrayContine[_st_idx];
    }

    /// <summary>
    /// Null input is ignored by this and the next two copy methods.
    /// </summary>
    public void CopyNowStepStsRateArray(float[] _stepRateArray)
    {
        if (_stepRateArray == null)
            return;

        m_nowStsRateArrayContine.CopyFrom(_stepRateArray, Crypt.CArrayCopyMode.CheckSize);
    }

    public void CopyNowStepAddRateArray(float[] _stepAddRateArray)
    {
        if (_stepAddRateArray == null)
            return;

        m_nowStsAddArrayContine.CopyFrom(_stepAddRateArray, Crypt.CArrayCopyMode.CheckSize);
    }

    public void CopyNowStepSpanArray(float[] _stepSpanArray)
    {
        if (_stepSpanArray == null)
            return;

        m_nowTimeSpanStsUpRateArrayContine.CopyFrom(_stepSpanArray, Crypt.CArrayCopyMode.CheckSize);
    }

    /// <summary>
    /// Creates the entry for _steff on first use, then overwrites the time and all three params.
    /// Params left out become 0, not their old values.
    /// </summary>
    public void SetSteffInfo(ulong _steff, float _time, int _param0 = 0, int _param1 = 0, int _param2 = 0)
    {
        Debug.Log("[SetSteffInfo]" + ((BattleCharaDataBase.STEFF)_steff).ToString() + ":" + _time);

        if (!m_nowStEffDataList.ContainsKey(_steff))
        {
            m_nowStEffDataList.Add(_steff, new BattleCharaDataBase.SteffInfo());
        }

        BattleCharaDataBase.SteffInfo info = m_nowStEffDataList[_steff];
        info.timeLimit = _time;
        info.param0 = _param0;
        info.param1 = _param1;
        info.param2 = _param2;
    }

    /// <summary>
    /// Returns null when the effect has no entry.
    /// </summary>
    public BattleCharaDataBase.SteffInfo GetSteffInfo(ulong _steff)
    {
        if (!m_nowStEffDataList.ContainsKey(_steff))
            return null;

        return m_nowStEffDataList[_steff];
    }

    /// <summary>
    /// A missing key is ignored, so a second removal does nothing.
    /// </summary>
    public void RemoveSteffInfo(ulong _steff)
    {
        if (m_nowStEffDataList.ContainsKey(_steff))
        {
            Debug.Log("[RemoveSteffInfo]" + ((BattleCharaDataBase.STEFF)_steff).ToString());
            m_nowStEffDataList.Remove(_steff);
        }
    }

    public void ClearSteffInfoAll()
    {
        m_nowStEffDataList.Clear();
    }

    /// <summary>
    /// Clears both guard bits if either is set and returns true, otherwise false. With _resetTime
    /// it also schedules the next action, which zeroes hdlTask too.
    /// </summary>
    public bool ClearGuardMode(bool _resetTime = true)
    {
        if ((SteffFlag & (ulong)BattleCharaDataBase.STEFF.ALL_GUARD) != 0)
        {
            SteffFlag &= ~(ulong)BattleCharaDataBase.STEFF.ALL_GUARD;
            if (_resetTime)
            {
                SetNextActTime();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Like ClearGuardMode but for TIME_LIMIT_ATTAK. NowSpecialWaitEndCmd is zeroed only with
    /// _resetTime, so passing false keeps the stored end command.
    /// </summary>
    public bool ClearTimeLimitAttackMode(bool _resetTime = true)
    {
        if ((SteffFlag & (ulong)BattleCharaDataBase.STEFF.TIME_LIMIT_ATTAK) != 0)
        {
            SteffFlag &= ~(ulong)BattleCharaDataBase.STEFF.TIME_LIMIT_ATTAK;
            if (_resetTime)
            {
                NowSpecialWaitEndCmd = 0;
                SetNextActTime();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same pattern for PROHIBIT_ATTACK.
    /// </summary>
    public bool ClearProhibitAttackMode(bool _resetTime = true)
    {
        if ((SteffFlag & (ulong)BattleCharaDataBase.STEFF.PROHIBIT_ATTACK) != 0)
        {
            SteffFlag &= ~(ulong)BattleCharaDataBase.STEFF.PROHIBIT_ATTACK;
            if (_resetTime)
            {
                NowSpecialWaitEndCmd = 0;
                SetNextActTime();
            }
            return true;
        }
        return false;
    }
    #endregion

    private Crypt.cfloat m_nextActTime = new Crypt.cfloat(0.0f);
    private Crypt.cfloat m_reserveDelataActTime = new Crypt.cfloat(0.0f);
    /// <summary>
    /// Starts at 0, and SetNextActTime divides by it, so Clear or ClearActTimeRate sets it to 1
    /// before the first schedule.
    /// </summary>
    private Crypt.cfloat m_nextActTimeRate = new Crypt.cfloat(0.0f);
    private Crypt.cfloat m_nextActTimeRateLimit = new Crypt.cfloat(0.0f);

    public float nextActTime
    {
        get { return m_nextActTime.Value; }
        set { m_nextActTime.Value = value; }
    }

    /// <summary>
    /// Only SetReserveDeltaTime and ClearActTimeRate write the backing value.
    /// </summary>
    public float reserveDeleteActTime
    {
        get { return m_reserveDelataActTime.Value; }
    }

    public float actIntervalRate
    {
        get { return m_nextActTimeRate.Value; }
        set { m_nextActTimeRate.Value = value; }
    }

    /// <summary>
    /// The next action time is the base interval divided by the rate: interval 3.0 at rate 1.5
    /// gives 2.0. While the rate is still 0, float division makes it positive infinity. Every
    /// reschedule also zeroes hdlTask.
    /// </summary>
    public void SetNextActTime()
    {
        nextActTime = m_baseStatus.actIntervalTime * (1.0f / actIntervalRate);
        hdlTask = 0;
    }

    public void ClearActTimeRate()
    {
        actIntervalRate = 1.0f;
        m_reserveDelataActTime.Value = 0.0f;
    }

    protected void SetReserveDeltaTime(float _delta_time)
    {
        m_reserveDelataActTime.Value = _delta_time;
    }

    /// <summary>
    /// Resets per-battle state. With _clearSteff false, the effect flags, SteffInfo entries and
    /// stored end command survive, but the counter, the guard-break, stealer and guard-clear flags,
    /// the rate and the schedule are still reset. ApplyLongTimeSteffFlg and the stat level arrays
    /// are not touched here.
    /// </summary>
    public void Clear(bool _clearSteff = true)
    {
        if (_clearSteff)
        {
            SteffFlag = 0;
            ApplyNowFrameSteffFlg = 0;
            NowSpecialWaitEndCmd = 0;
            m_nowStEffDataList.Clear();
        }

        m_nowSpecialWaitCmndCnt = 0;
        hdlTask = 0;
        isGuardBreaker = false;
        isStealer = false;
        isGuardClearWait = false;
        actIntervalRate = 1.0f;
        // ClearActTimeRate sets the rate to 1 again and also zeroes the reserved delta time, which
        // the line above does not. SetNextActTime must run after it so the division uses rate 1.
        ClearActTimeRate();
        SetNextActTime();
    }
}
