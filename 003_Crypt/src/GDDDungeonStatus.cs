/*
 * Holds the player's dungeon progress in memory and moves it to and from SaveData. It keeps
 * per-map DungeonState objects, per-dungeon practice lottery counters, haunt state and haunt clear
 * counts, an interrupt position, accumulated results, the last encounter ID and the gather popup
 * settings. Scalars live in Crypt wrapper values and are exposed through properties that read and
 * write their Value. Save walks every structure in a fixed order, going down DungeonState, Rank,
 * Course and Point through the Save helpers. Load pushes the same tags with the same key names
 * through the matching Load helpers, so any key or nesting change must be made on both sides.
 * CurrentDungeonState sends reads and writes either to the per-map list or to the haunt state,
 * depending on the player's current dungeon type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static GameDataCommon;

/// <summary>
/// The getters hand out the live dictionaries and objects, so a caller that adds or removes entries
/// changes what Save later writes.
/// </summary>
public class GDDDungeonStatus : IGDDDungeonStatus
{
    /// <summary>
    /// Keyed by map ID; CurrentDungeonState reads and writes this list only while the player's
    /// dungeon type is DungeonType.Default.
    /// </summary>
    private Dictionary<uint, DungeonState> m_dungeon_state_list = new Dictionary<uint, DungeonState>();
    /// <summary>
    /// Keyed by dungeon ID. Entries are created on demand by CheckResetLotPlacticeNum, GetLotInfo
    /// and LotFairyCoin, and also by Load.
    /// </summary>
    private Dictionary<uint, LotInfo> m_dungeon_lot_list = new Dictionary<uint, LotInfo>();
    private DungeonHauntInfo m_dungeon_haunt = new DungeonHauntInfo();
    /// <summary>
    /// Keyed by the area ID in the high 32 bits combined with the stone level in the low bits, as
    /// built in GetDungeonHauntClearInfo.
    /// </summary>
    private Dictionary<ulong, DungeonHauntClearInfo> m_dungeon_haunt_clear = new Dictionary<ulong, DungeonHauntClearInfo>();
    private DungeonInterruptInfo m_dungeon_intr = new DungeonInterruptInfo();
    private ResultData m_dungeon_rslt = new ResultData();
    /// <summary>
    /// Saved as two 32-bit halves under the LstEncID block and joined again on Load.
    /// </summary>
    private Crypt.culong c_last_enc_id = new Crypt.culong(0);
    private Crypt.cuint c_popup_gather_num = new Crypt.cuint(3);  //ポップアップで表示するギミックの数
    /// <summary>
    /// Starts at -1, which PopupGatherType casts straight to PickingType; it is saved and loaded as
    /// an int.
    /// </summary>
    private Crypt.cint c_popup_gather_type = new Crypt.cint(-1);

    /// <summary>
    /// Stored as a byte and cast to TBoxState by the TreasureBoxState property.
    /// </summary>
    private Crypt.cbyte c_treasure_box_state = new Crypt.cbyte(3);
    public GDDDungeonStatus()
    {
    }

    /// <summary>
    /// Saved and loaded at the head of the State block, before the per-map list.
    /// </summary>
    private Crypt.cuint c_continue_dungeon_id = new Crypt.cuint(0);
    public Dictionary<uint, DungeonState> DungeonStateList { get { return m_dungeon_state_list; } }
    public Dictionary<uint, LotInfo> DungeonLotList { get { return m_dungeon_lot_list; } }
    public DungeonHauntInfo DungeonHaunt { get { return m_dungeon_haunt; } }
    public Dictionary<ulong, DungeonHauntClearInfo> DungeonHauntClearList { get { return m_dungeon_haunt_clear; } }
    public DungeonInterruptInfo DungeonInterrupt { get { return m_dungeon_intr; } }
    public ResultData DungeonResult { get { return m_dungeon_rslt; } }

    public ulong LastEncountID { get { return c_last_enc_id.Value; } set { c_last_enc_id.Value = value; } }

    //ポップアップで表示するギミックの数
    public uint PopupGatherNum { get { return c_popup_gather_num.Value; } set { c_popup_gather_num.Value = value; } }
    /// <summary>
    /// The enum goes through its int value in both directions, so any PickingType number
    /// round-trips unchanged.
    /// </summary>
    public PickingType PopupGatherType { get { return (PickingType)c_popup_gather_type.Value; } set { c_popup_gather_type.Value = (int)value; } }

    /// <summary>
    /// Converts the array from PickingManager one element at a time with a numeric cast, so the two
    /// PickingType enums are matched by underlying value rather than by name; an empty source gives
    /// an empty array.
    /// </summary>
    public PickingType[] GetEnablePickingType()
    {
        PickingManager.PickingType[] wk_list_base = PickingManager.GetEnablePickingType();
        GameDataCommon.PickingType[] wk_list = new GameDataCommon.PickingType[wk_list_base.Length];

        for (int i = 0; i < wk_list_base.Length; i++) {
            wk_list[i] = (GameDataCommon.PickingType)wk_list_base[i];
        }

        return wk_list;
    }
    /// <summary>
    /// Forwards to PickingManager with no state of its own.
    /// </summary>
    public bool IsEnablePicking()
    {
        return PickingManager.IsEnablePicking();
    }


    /// <summary>
    /// The cursor starts on the Rank screen at rank 1, course 0, point 0.
    /// </summary>
    private Crypt.csbyte c_cur_screen_state = new Crypt.csbyte((sbyte)DungeonState.Screen.Rank);
    private Crypt.cbyte c_cur_rank_id = new Crypt.cbyte(1);
    private Crypt.cbyte c_cur_course_id = new Crypt.cbyte(0);
    private Crypt.cbyte c_cur_floor_id = new Crypt.cbyte(0);
    private Crypt.cbyte c_cur_point = new Crypt.cbyte(0);
    /// <summary>
    /// These private properties wrap the Crypt fields, and the public Current* properties below
    /// pass straight through them.
    /// </summary>
    private DungeonState.Screen m_cur_screen_state
    {
        get { return (DungeonState.Screen)c_cur_screen_state.Value; }
        set { c_cur_screen_state.Value = (sbyte)value; }
    }
    private byte m_cur_rank_id
    {
        get { return c_cur_rank_id.Value; }
        set { c_cur_rank_id.Value = value; }
    }
    private byte m_cur_course_id
    {
        get { return c_cur_course_id.Value; }
        set { c_cur_course_id.Value = value; }
    }
    private byte m_cur_point
    {
        get { return c_cur_point.Value; }
        set { c_cur_point.Value = value; }
    }
    /// <summary>
    /// Chooses the backing store by comparing the player's dungeon type as ints: with Default it
    /// uses the per-map entry for CurMapID, otherwise the single haunt state.
    /// </summary>
    public DungeonState CurrentDungeonState
    {
        // In the default case this can return null when the current map has no entry yet, because
        // GetDungeonState does not create one.
        get { return ((int)PlayDataManager.PlayerData.CurDugType == (int)DungeonType.Default) ? GetDungeonState(PlayDataManager.PlayerData.CurMapID) : DungeonHaunt.State; }
        set {
            if((int)PlayDataManager.PlayerData.CurDugType == (int)DungeonType.Default){
                SetDungeonState(PlayDataManager.PlayerData.CurMapID, value);
            }else{
                DungeonHaunt.State = value;
            }
        }
    }
    public uint ContinueDungeonId { get { return c_continue_dungeon_id.Value; } set { c_continue_dungeon_id.Value = value; } }
    public DungeonState.Screen CurrentScreen { get { return m_cur_screen_state; } set { m_cur_screen_state = value; } }
    public byte CurrentRankId { get { return m_cur_rank_id; } set { m_cur_rank_id = value; } }
    public byte CurrentCourseId { get { return m_cur_course_id; } set { m_cur_course_id = value; } }
    public byte CurrentPointId { get { return m_cur_point; } set { m_cur_point = value; } }

    /// <summary>
    /// Lookup only. A missing map ID yields null, and nothing is added to the list.
    /// </summary>
    public DungeonState GetDungeonState(uint _map_id)
    {
        if (m_dungeon_state_list.ContainsKey(_map_id))
        {
            return m_dungeon_state_list[_map_id];
        }
        return null;
    }
    /// <summary>
    /// Inserts the state or replaces an existing one, so each map ID holds at most one state.
    /// </summary>
    public void SetDungeonState(uint _map_id, DungeonState _state)
    {
        if (m_dungeon_state_list.ContainsKey(_map_id))
        {
            m_dungeon_state_list[_map_id] = _state;
        }
        else
        {
            m_dungeon_state_list.Add(_map_id, _state);
        }

    }
    /// <summary>
    /// Builds the dictionary key by shifting the area ID into the high 32 bits. For example, area 5
    /// with stone level 3 gives 0x0000000500000003, so different levels in the same area never
    /// collide.
    /// </summary>
    public DungeonHauntClearInfo GetDungeonHauntClearInfo(uint _area_id, byte _stone_lv)
    {
        ulong wk_key = ((ulong)_area_id << 32) | _stone_lv;
        // On a miss a new info object is created, stored and returned, so callers always get a
        // non-null object they can change directly.
        if (!DungeonHauntClearList.ContainsKey(wk_key))
        {
            DungeonHauntClearInfo wk_info = new DungeonHauntClearInfo();
            wk_info.AreaId = _area_id;
            wk_info.StoneLv = _stone_lv;
            DungeonHauntClearList.Add(wk_key, wk_info);
            return wk_info;
        }
        return DungeonHauntClearList[wk_key];
    }
    public enum TBoxState
    {
        None = 0,
        Encounted,
        GetItem,
    }
    public TBoxState TreasureBoxState { get { return (TBoxState)c_treasure_box_state.Value; } set { c_treasure_box_state.Value = (byte)value; } }
    /// <summary>
    /// Replaces the object instead of clearing it; a reference taken earlier from DungeonHaunt
    /// still points at the old instance.
    /// </summary>
    public void ResetDungeonHaunt()
    {
        m_dungeon_haunt = new DungeonHauntInfo();
    }
    /// <summary>
    /// Same replace-not-clear behaviour as ResetDungeonHaunt, applied to the accumulated result
    /// counters.
    /// </summary>
    public void ResetDungeonResult()
    {
        m_dungeon_rslt = new ResultData();
    }
    /// <summary>
    /// Returns the practice count used so far for a dungeon. Before reading, it runs the reset
    /// check, which may create the entry or zero its count.
    /// </summary>
    public uint GetPracticeLotNum(uint _dungeon_id)
    {
        // A negative configured limit short-circuits to 0 without creating or resetting any entry.
        if (GameDataManager.OutSideParam.dug_lot_practice_count_num < 0)
        {
            return 0;
        }
        CheckResetLotPlacticeNum(_dungeon_id);
        if (!DungeonLotList.ContainsKey(_dungeon_id))
        {
            return 0;
        }
        return DungeonLotList[_dungeon_id].plactice_num;
    }
    /// <summary>
    /// Compares the used count with the configured limit. With a limit of 3, counts 0, 1 and 2
    /// return true and 3 returns false; a negative limit returns false, because 0 is not below it.
    /// </summary>
    public bool IsPracticeLotFairyCoin(uint _dungeon_id)
    {
        return GetPracticeLotNum(_dungeon_id) < GameDataManager.OutSideParam.dug_lot_practice_count_num;
    }
    /// <summary>
    /// Ensures an entry exists for the dungeon and zeroes its practice count once the current time
    /// reaches the value Common.Utility.ToNextLoginTime returns for the last lot time with argument
    /// 4.
    /// </summary>
    private void CheckResetLotPlacticeNum(uint _dungeon_id)
    {
        if (!DungeonLotList.ContainsKey(_dungeon_id))
        {
            DungeonLotList.Add(_dungeon_id, new LotInfo() { dungeon_id = _dungeon_id });
        }
        LotInfo wk_lot = DungeonLotList[_dungeon_id];
        // Only the count is cleared here; last_lot keeps its old value until LotFairyCoin sets it
        // again.
        if (DateTime.Now >= Common.Utility.ToNextLoginTime(wk_lot.last_lot, 4))
        {
            wk_lot.plactice_num = 0;
        }
    }
    /// <summary>
    /// Spends one practice lot when the limit allows it and otherwise returns without a change.
    /// With limit 3 and count 2, the count becomes 3 and the next call is refused until the reset
    /// check clears it.
    /// </summary>
    public void LotFairyCoin(uint _dungeon_id)
    {
        CheckResetLotPlacticeNum(_dungeon_id);
        if (!IsPracticeLotFairyCoin(_dungeon_id))
        {
            return;
        }
        if (!DungeonLotList.ContainsKey(_dungeon_id))
        {
            DungeonLotList.Add(_dungeon_id, new LotInfo() { dungeon_id = _dungeon_id });
        }

        // Recording the current time here is what the next reset check measures from.
        DungeonLotList[_dungeon_id].plactice_num++;
        DungeonLotList[_dungeon_id].last_lot = DateTime.Now;
    }
    /// <summary>
    /// Creates an empty entry for an unknown dungeon so the caller always receives a LotInfo.
    /// Unlike GetPracticeLotNum, it does not run the reset check.
    /// </summary>
    public LotInfo GetLotInfo(uint _dungeon_id)
    {
        if (!DungeonLotList.ContainsKey(_dungeon_id))
        {
            DungeonLotList.Add(_dungeon_id, new LotInfo() { dungeon_id = _dungeon_id });
        }

        return DungeonLotList[_dungeon_id];
    }

    /// <summary>
    /// True when either of the two local tutorial flags below is set.
    /// </summary>
    public bool IsProgressingTutorial()
    {
        return IsProgressingTutorial_1() || IsProgressingTutorial_2();
    }
    public bool IsProgressingTutorial_1()
    {
        // Reads a local bit flag addressed by a CRC constant, passing false as the second
        // argument.
        return PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(0x8DA19D7E, false);
    }
    public bool IsProgressingTutorial_2()
    {
        return PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(0x14A3DA04, false);
    }
	/// <summary>
	/// Requires all three conditions: the quest search returns an active status, the player is on
	/// the given map, and the rank read through PlayDataManager.DungeonStatus has the given ID.
	/// </summary>
	public bool IsVronTutorial() {
        GDDQuestStatus.ActiveStatus wk_qst = PlayDataManager.QuestStatus.SearchActiveStatus(20380001);
        return wk_qst != null && PlayDataManager.PlayerData.CurMapID == 1011100 && PlayDataManager.DungeonStatus.CurrentRankId == 101;
    }

    /// <summary>
    /// Accumulated run totals. The five counts are unsigned 32-bit, while the two item counts are
    /// signed 16-bit and are saved with the short calls.
    /// </summary>
    public class ResultData
    {
        private Crypt.cuint c_clear_cnt = new Crypt.cuint(0);
        private Crypt.cuint c_enemy_cnt = new Crypt.cuint(0);
        private Crypt.cuint c_gameover_cnt = new Crypt.cuint(0);
        private Crypt.cuint c_total_exp = new Crypt.cuint(0);
        private Crypt.cuint c_total_money = new Crypt.cuint(0);
        private Crypt.cshort c_total_nml_item_num = new Crypt.cshort(0);
        private Crypt.cshort c_total_rare_item_num = new Crypt.cshort(0);
        public uint ClearCnt { get { return c_clear_cnt.Value; } set { c_clear_cnt.Value = value; } }
        public uint EnemyCnt { get { return c_enemy_cnt.Value; } set { c_enemy_cnt.Value = value; } }
        public uint GameOverCnt { get { return c_gameover_cnt.Value; } set { c_gameover_cnt.Value = value; } }
        public uint TotalExp { get { return c_total_exp.Value; } set { c_total_exp.Value = value; } }
        public uint TotalMoney { get { return c_total_money.Value; } set { c_total_money.Value = value; } }
        public short NormalItemCnt { get { return c_total_nml_item_num.Value; } set { c_total_nml_item_num.Value = value; } }
        public short RareItemCnt { get { return c_total_rare_item_num.Value; } set { c_total_rare_item_num.Value = value; } }

		/// <summary>
		/// Writes every total under the given block tag. Load must be called with the same block
		/// name for the keys to resolve.
		/// </summary>
		public void Save(string _block_name)
		{
			SaveData.PushBaseTag( _block_name );

			SaveData.SaveValueUInt( "[Clear]",		ClearCnt );
			SaveData.SaveValueUInt( "[Enemy]",		EnemyCnt );
			SaveData.SaveValueUInt( "[GameOver]",	GameOverCnt );
			SaveData.SaveValueUInt( "[Exp]",		TotalExp );
			SaveData.SaveValueUInt( "[Money]",		TotalMoney );
			SaveData.SaveValueShort( "[NmlItem]",	NormalItemCnt );
			SaveData.SaveValueShort( "[RareItem]",	RareItemCnt );

			SaveData.PopBaseTag();
		}

		/// <summary>
		/// Reads back the keys written by Save in the same block. Each property is assigned from
		/// whatever SaveData returns for its key.
		/// </summary>
		public void Load(string _block_name, string _version)
		{
			SaveData.PushBaseTag( _block_name );

			ClearCnt		= SaveData.LoadValueUInt( "[Clear]" );
			EnemyCnt		= SaveData.LoadValueUInt( "[Enemy]" );
			GameOverCnt		= SaveData.LoadValueUInt( "[GameOver]" );
			TotalExp		= SaveData.LoadValueUInt( "[Exp]" );
			TotalMoney		= SaveData.LoadValueUInt( "[Money]" );
			NormalItemCnt	= SaveData.LoadValueShort( "[NmlItem]" );
			RareItemCnt		= SaveData.LoadValueShort( "[RareItem]" );
			
			SaveData.PopBaseTag();
		}
    }

    /// <summary>
    /// Per-dungeon practice lottery record. The time is held as a tick count so it fits the Crypt
    /// long wrapper.
    /// </summary>
    public class LotInfo
    {
        private Crypt.cuint c_dungeon_id;
        private Crypt.cuint c_plactice_num;
        private Crypt.clong c_last_lot;

        public LotInfo()
        {
            c_dungeon_id = new Crypt.cuint(0);
            c_plactice_num = new Crypt.cuint(0);
            // New records start at DateTime.MinValue, which is the state used for a dungeon that
            // has never been drawn.
            c_last_lot = new Crypt.clong(DateTime.MinValue.Ticks);
        }
        public uint dungeon_id { get { return c_dungeon_id.Value; } set { c_dungeon_id.Value = value; } }
        public uint plactice_num { get { return c_plactice_num.Value; } set { c_plactice_num.Value = value; } }
        /// <summary>
        /// The getter builds a new DateTime from the stored ticks on every read, so the Kind of the
        /// value that was set is not kept.
        /// </summary>
        public DateTime last_lot { get { return new DateTime(c_last_lot.Value); } set { c_last_lot.Value = value.Ticks; } }
    }
    //SAVE

	public void Save(bool _is_sleep = false) {
        // For a sleep save, nothing is written unless the active scene state exists and reports
        // the name "Dungeon"; normal saves skip this check.
        if(_is_sleep) {
            ISceneState sceneState = SceneManager.Instance.NowSceneState;
            if(sceneState == null || sceneState.SceneName() != "Dungeon") {
                return;
            }
        }
        this.__Save();
    }

    private void __Save() {
        // Calls SaveDungeonState on the first DungeonScript found in the scene, if any, before any
        // key is written.
        DungeonScript obj = UnityEngine.Object.FindObjectOfType(typeof(DungeonScript)) as DungeonScript;
        if (obj != null)
        {
            obj.SaveDungeonState();
        }

		// Every block below hangs off the "[Dungeon]" prefix, and Load builds the same strings.
		string wk_base_block = "[Dungeon]";
		string wk_block = wk_base_block + "[State]";

		SaveData.PushBaseTag( wk_block );

		SaveData.SaveValueUInt( "[ContinueDungeonID]", ContinueDungeonId );
		// The count goes first, so Load knows how many indexed entries to read back.
		SaveData.SaveValueInt( "[Length]", DungeonStateList.Count );
		int wk_idx = 0;
		// Indices follow the dictionary's enumeration order. The map ID is written per index, so
		// Load rebuilds the keys from the data and not from the order.
		foreach (KeyValuePair<uint, DungeonState> wk_item in DungeonStateList)
		{
			// This inner push of the same tag is repeated in Load's loop, so both sides resolve
			// keys under the same nesting.
			SaveData.PushBaseTag( wk_block );
			SaveData.SaveValueUInt( "[" + wk_idx + "][MapID]", wk_item.Key );

			SaveState( wk_item.Value, wk_block + "[" + wk_idx + "]" );

			SaveData.PopBaseTag();
			wk_idx++;
		}
		SaveData.PopBaseTag();

		wk_block = wk_base_block + "[Lot]";
		SaveData.PushBaseTag( wk_block );
		SaveData.SaveValueInt( "[Length]", DungeonLotList.Count );

		wk_idx = 0;
		foreach( KeyValuePair<uint, LotInfo> w_item in DungeonLotList )
		{
			SaveData.SaveValueUInt( "[" + wk_idx + "][MapID]",				w_item.Key );
			SaveData.SaveValueUInt( "[" + wk_idx + "][PlacticeNum]",		w_item.Value.plactice_num );
			// Ticks are split into two unsigned halves. For example, 0x0000000100000002 is saved
			// as H=1 and L=2, and Load shifts H back up and ORs in L.
			SaveData.SaveValueUInt( "[" + wk_idx + "][LastDay][H]",		(uint)( ( w_item.Value.last_lot.Ticks >> 32 ) & 0xFFFFFFFF) );
			SaveData.SaveValueUInt( "[" + wk_idx + "][LastDay][L]",		(uint)( ( w_item.Value.last_lot.Ticks >> 0 ) & 0xFFFFFFFF) );
			wk_idx++;
		}

		SaveData.PopBaseTag();

        SaveData.PushBaseTag(wk_base_block + "[Haunt]");
		SaveData.SaveValueBool("[Enable]", DungeonHaunt.IsEnable );
		SaveData.SaveValueUInt("[Area]", DungeonHaunt.AreaId );
		SaveData.SaveValueByte("[StoneLv]", DungeonHaunt.StoneLv );
		SaveData.SaveValueUInt("[ObjKey]", DungeonHaunt.ObjKey );
		// The haunt state goes through the same SaveState path as the per-map states, under its
		// own block name.
		SaveState(DungeonHaunt.State, wk_base_block + "[Haunt][State]");
		SaveData.PopBaseTag();

        wk_idx = 0;
        SaveData.PushBaseTag(wk_base_block + "[Haunt][Clear]");
        // The length key carries the "[Dungeon]" prefix inside the Clear tag; Load reads the
        // identical key string.
        SaveData.SaveValueInt(wk_base_block + "[Length]", DungeonHauntClearList.Count);
        foreach (KeyValuePair<ulong, DungeonHauntClearInfo> wk_item in DungeonHauntClearList)
        {   
            // Only area, stone level and clear count are written; Load rebuilds each dictionary
            // key from these values.
            SaveData.SaveValueUInt("[" + wk_idx + "][AreaID]", wk_item.Value.AreaId);
            SaveData.SaveValueByte("[" + wk_idx + "][StoneLv]", wk_item.Value.StoneLv);
            SaveData.SaveValueUInt("[" + wk_idx + "][ClearNum]", wk_item.Value.ClearNum);
            wk_idx ++;
        }
        SaveData.PopBaseTag();

		SaveData.PushBaseTag( wk_base_block + "[Intr]" );
		SaveData.SaveValueUInt( "[MapID]",		DungeonInterrupt.MapId );
		SaveData.SaveValueByte( "[RankID]",		DungeonInterrupt.RankId );
		SaveData.SaveValueByte( "[CourseID]",	DungeonInterrupt.CourseId );
		SaveData.SaveValueByte( "[PointID]",		DungeonInterrupt.PointId );
		SaveData.PopBaseTag();

		// ResultData writes its own nested block, and Load calls the matching ResultData.Load with
		// the same name.
		DungeonResult.Save( wk_base_block + "[Rslt]" );

		SaveData.PushBaseTag( wk_base_block + "[LstEncID]" );
		// Same high/low split as the lot ticks. For example, ID 0x0000000A00000001 is saved as
		// High=10 and Low=1.
		SaveData.SaveValueUInt( "[High]",	(uint)( ( LastEncountID >> 32 ) & 0xFFFFFFFF) );
		SaveData.SaveValueUInt( "[Low]",		(uint)( ( LastEncountID >> 0 ) & 0xFFFFFFFF) );
		SaveData.PopBaseTag();

		SaveData.PushBaseTag( wk_base_block + "[Gather]" );
		// The popup type is stored as its int value, so the starting -1 round-trips.
		SaveData.SaveValueInt( "[PopupType]",		(int)PopupGatherType );
		SaveData.SaveValueUInt( "[PopupNum]",		PopupGatherNum );
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Merges saved data into the existing collections without clearing them first. The block order
	/// and key strings mirror __Save exactly.
	/// </summary>
	public void Load(string _version)
	{
		string wk_base_block = "[Dungeon]";
		string wk_block = wk_base_block + "[State]";

		SaveData.PushBaseTag( wk_block );

		ContinueDungeonId = SaveData.LoadValueUInt( "[ContinueDungeonID]" );
		int wk_list_length = SaveData.LoadValueInt( "[Length]" );
		for( int i = 0; i < wk_list_length; i++ )
		{
			SaveData.PushBaseTag( wk_block );
			uint wk_id = SaveData.LoadValueUInt( "[" + i + "][MapID]" );

            // Only the state for the player's current map gets its cursor fields restored. The
            // other maps load only their rank data.
            bool is_cur = false;
            if (wk_id == PlayDataManager.PlayerData.CurMapID)
            {
                is_cur = true;
            }

			// The state is filled before the duplicate check, so a duplicate map ID still reads
			// its data but is then dropped.
			DungeonState wk_v = new DungeonState();
			LoadState( wk_v, wk_block + "[" + i + "]", _version, is_cur);

			// If the map ID is already present, the first entry wins and the duplicate is only
			// logged.
			if( DungeonStateList.ContainsKey( wk_id ) == false )
			{
				DungeonStateList.Add( wk_id, wk_v );
			}
			else
			{
				Debug.LogError( "*****[ERROR] GDDDungeonStatus.Load() Already Exists map_id[" + wk_id + "] Idx(" + i + "/" + wk_list_length + ")" );
			}

			SaveData.PopBaseTag();
		}
		SaveData.PopBaseTag();

		//BaseTag( "[Dungeon]" ) + "[Lot]"
		wk_block = wk_base_block + "[Lot]";

		SaveData.PushBaseTag( wk_block );

		wk_list_length = SaveData.LoadValueInt( "[Length]" );
		for( int i = 0; i < wk_list_length; i++ )
		{
			uint wk_id = SaveData.LoadValueUInt( "[" + i + "][MapID]" );
			uint wk_num = SaveData.LoadValueUInt( "[" + i + "][PlacticeNum]" );
			// The high half is widened to long before shifting. The low uint is zero-extended by
			// the OR, so no sign bits leak into the result.
			long wk_ticks =
				( ( (long)SaveData.LoadValueUInt( "[" + i + "][LastDay][H]" ) ) << 32 ) |
				SaveData.LoadValueUInt( "[" + i + "][LastDay][L]" );
			DateTime wk_last = new DateTime( wk_ticks );

			// An existing entry for the same dungeon is kept, and the loaded count and time for it
			// are discarded.
			if( DungeonLotList.ContainsKey( wk_id ) == false )
			{
				DungeonLotList.Add( wk_id, new LotInfo() { dungeon_id = wk_id, plactice_num = wk_num, last_lot = wk_last } );
			}

			// Runs the reset check right after loading, so a count whose reset time has already
			// passed starts at 0.
			CheckResetLotPlacticeNum( wk_id );
		}
		SaveData.PopBaseTag();

		SaveData.PushBaseTag(wk_base_block + "[Haunt]");
		DungeonHaunt.IsEnable = SaveData.LoadValueBool("[Enable]");
		DungeonHaunt.AreaId = SaveData.LoadValueUInt("[Area]");
		DungeonHaunt.StoneLv = SaveData.LoadValueByte("[StoneLv]");
		DungeonHaunt.ObjKey = SaveData.LoadValueUInt("[ObjKey]");
		// Loads into the existing DungeonHaunt.State object. Cursor fields are restored only when
		// the haunt info of PlayDataManager.DungeonStatus reports IsEnable.
		LoadState(DungeonHaunt.State, wk_base_block + "[Haunt][State]", _version, PlayDataManager.DungeonStatus.DungeonHaunt.IsEnable );
		SaveData.PopBaseTag();

        SaveData.PushBaseTag(wk_base_block + "[Haunt][Clear]");
        wk_list_length = SaveData.LoadValueInt(wk_base_block + "[Length]");
        for (int i = 0; i < wk_list_length; i++)
        {
            DungeonHauntClearInfo wk_clear_info = new DungeonHauntClearInfo();
            wk_clear_info.AreaId = SaveData.LoadValueUInt("[" + i + "][AreaID]");
            wk_clear_info.StoneLv = SaveData.LoadValueByte("[" + i + "][StoneLv]");
            wk_clear_info.ClearNum = SaveData.LoadValueUInt("[" + i + "][ClearNum]");
            // The key comes from the info's Key property; Add is used rather than the lazy creator
            // in GetDungeonHauntClearInfo.
            DungeonHauntClearList.Add(wk_clear_info.Key, wk_clear_info);
        }
        SaveData.PopBaseTag();

		SaveData.PushBaseTag( wk_base_block + "[Intr]" );
		DungeonInterrupt.MapId		= SaveData.LoadValueUInt( "[MapID]" );
		DungeonInterrupt.RankId		= SaveData.LoadValueByte( "[RankID]" );
		DungeonInterrupt.CourseId	= SaveData.LoadValueByte( "[CourseID]" );
		DungeonInterrupt.PointId	= SaveData.LoadValueByte( "[PointID]" );
		SaveData.PopBaseTag();

		DungeonResult.Load( wk_base_block + "[Rslt]", _version );

		SaveData.PushBaseTag( wk_base_block + "[LstEncID]" );
		// The high word is widened to ulong before the shift, so the low word can be ORed in
		// without overlap.
		ulong wk_high	= (ulong)SaveData.LoadValueUInt( "[High]" ) << 32;
		ulong wk_low = SaveData.LoadValueUInt( "[Low]" );
		LastEncountID = wk_high | wk_low;
		SaveData.PopBaseTag();

		SaveData.PushBaseTag( wk_base_block + "[Gather]" );
		// The saved int is cast straight back to the enum without a range check.
		PopupGatherType = (PickingType)SaveData.LoadValueInt( "[PopupType]" );
		PopupGatherNum = SaveData.LoadValueUInt( "[PopupNum]" );
		SaveData.PopBaseTag();
	}


	/// <summary>
	/// Writes the cursor fields and then, in a nested Rank tag, the length and each rank by index.
	/// </summary>
	public void SaveState(DungeonState _state, string _block_name)
	{
		//package_tag
		SaveData.PushBaseTag( _block_name );
		SaveData.SaveValueSByte( "[Screen]",		(sbyte)_state.CurrentScreen );
		SaveData.SaveValueByte( "[CurRank]",		_state.CurrentRankId );
		SaveData.SaveValueByte( "[CurCourse]",	_state.CurrentCourseId );
		SaveData.SaveValueByte( "[CurPoint]",	_state.CurrentPointId );
		// A null RankList writes no Rank block at all, not a zero length.
		if( _state.RankList != null )
		{
			//package_list_tag
			SaveData.PushBaseTag( _block_name + "[Rank]" );
			SaveData.SaveValueInt( "[RankLength]",	_state.RankList.Length );
			for( int i = 0; i < _state.RankList.Length; i++ )
			{
				DungeonState.Rank w_item = _state.RankList[i];
				SaveRank( _state, w_item, _block_name + "[Rank][" + i + "]" );
			}
			SaveData.PopBaseTag();
		}
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Cursor fields are read only when _is_cur is true. The rank list is always read, so every map
	/// keeps its rank, course and point data.
	/// </summary>
	public void LoadState( DungeonState _state, string _block_name, string _version, bool _is_cur )
	{
		SaveData.PushBaseTag( _block_name );
        if (_is_cur) {
            _state.CurrentRankId = SaveData.LoadValueByte("[CurRank]");
            _state.CurrentCourseId = SaveData.LoadValueByte("[CurCourse]");
            _state.CurrentPointId = SaveData.LoadValueByte("[CurPoint]");
            _state.CurrentScreen = (DungeonState.Screen)SaveData.LoadValueSByte("[Screen]");

            //シーン再開した時にEvent入ってたら落ちちゃうので暫定処理
            if (_state.CurrentScreen == DungeonState.Screen.ModeChange)
            {
                _state.CurrentScreen = DungeonState.Screen.Rank;
            }
            else if (_state.CurrentScreen == DungeonState.Screen.Search)
            {
                _state.CurrentScreen = DungeonState.Screen.Select;
            }
        }

		SaveData.PopBaseTag();

		SaveData.PushBaseTag( _block_name + "[Rank]" );
		int wk_rank_length = SaveData.LoadValueInt( "[RankLength]" );
		// A length of zero or less leaves the state's existing RankList untouched. A positive
		// length replaces it with fresh Rank objects.
		if( wk_rank_length > 0 )
		{
			_state.RankList = new DungeonState.Rank[ wk_rank_length ];
			for( int i = 0; i < _state.RankList.Length; i++ )
			{
				_state.RankList[ i ] = new DungeonState.Rank();
				LoadRank( _state, _state.RankList[ i ], _block_name + "[Rank][" + i + "]", _version, _is_cur );
			}
		}
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Writes the rank's scalar fields, then its courses by index in a nested Course tag. A null
	/// CourseList writes no Course block.
	/// </summary>
	public void SaveRank( DungeonState _state, DungeonState.Rank _rank, string _block_name )
	{
		//package_tag
		SaveData.PushBaseTag( _block_name );
		SaveData.SaveValueByte( "[ID]",					_rank.Id );
		SaveData.SaveValueInt( "[RankSeed]",			_rank.RankSeed );
		SaveData.SaveValueBool( "[Lock]",				_rank.IsLock );
		SaveData.SaveValueByte( "[PerfClearCount]",	_rank.PerfClearCount );
		SaveData.SaveValueUInt( "[ClearCount]",			_rank.ClearCount );
		SaveData.SaveValueBool( "[ClearedOnce]",			_rank.IsClearedOnce );
		SaveData.SaveValueUInt( "[BonusCount]",			_rank.BonusCount );
		if( _rank.CourseList != null )
		{
			//package_list_tag
			SaveData.PushBaseTag( _block_name + "[Course]" );
			SaveData.SaveValueInt( "[CourseLength]",	_rank.CourseList.Length );
			for( int i = 0; i < _rank.CourseList.Length; i++ )
			{
				DungeonState.Course w_item = _rank.CourseList[ i ];
				SaveCourse( _state, _rank, w_item, _block_name + "[Course][" + i + "]" );
			}
			SaveData.PopBaseTag();
		}
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Mirrors SaveRank. The _is_cur flag is passed down to LoadCourse, and a non-positive course
	/// length keeps the existing CourseList.
	/// </summary>
	public void LoadRank(DungeonState _state, DungeonState.Rank _rank, string _block_name, string _version, bool _is_cur)
	{
		SaveData.PushBaseTag( _block_name );
		_rank.Id					= SaveData.LoadValueByte( "[ID]" );
		_rank.RankSeed				= SaveData.LoadValueInt( "[RankSeed]" );
		_rank.IsLock				= SaveData.LoadValueBool( "[Lock]" );
		_rank.PerfClearCount		= SaveData.LoadValueByte( "[PerfClearCount]" );
		_rank.ClearCount			= SaveData.LoadValueUInt( "[ClearCount]" );
		_rank.IsClearedOnce			= SaveData.LoadValueBool( "[ClearedOnce]" );
		_rank.BonusCount			= SaveData.LoadValueUInt( "[BonusCount]" );
		SaveData.PopBaseTag();

		SaveData.PushBaseTag( _block_name + "[Course]" );
		int wk_course_length = SaveData.LoadValueInt( "[CourseLength]" );
		if( wk_course_length > 0 )
		{
			_rank.CourseList = new DungeonState.Course[ wk_course_length ];
			for( int i = 0; i < _rank.CourseList.Length; i++ )
			{
				_rank.CourseList[ i ] = new DungeonState.Course();
				LoadCourse( _state, _rank, _rank.CourseList[ i ], _block_name + "[Course][" + i + "]", _version, _is_cur);
			}
		}
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Course fields are split into a Header group for identity and flags and a Data group for
	/// seeds, pick list and gold index, followed by the points.
	/// </summary>
	public void SaveCourse( DungeonState _state, DungeonState.Rank _rank, DungeonState.Course _course, string _block_name )
	{
		//package_tag
		SaveData.PushBaseTag( _block_name );

		string wk_header = "[Header]";
		SaveData.SaveValueByte( wk_header + "[ID]",					_course.Id );
		SaveData.SaveValueBool( wk_header + "[RouteReset]",		_course.IsRouteReset );
		SaveData.SaveValueBool( wk_header + "[Cleared]",			_course.IsCleared );
		SaveData.SaveValueBool( wk_header + "[Opened]",			_course.IsOpened );
		// The course type is narrowed to one signed byte, and LoadCourse reads it back with
		// LoadValueSByte.
		SaveData.SaveValueSByte( wk_header + "[CourseType]",		(sbyte)_course.CourseType );//short->sbyte

		string wk_data = "[Data]";

		SaveData.SaveValueInt(wk_data + "[EncountSeed]",	_course.EncountSeed);
		SaveData.SaveValueInt(wk_data + "[RandomSeed]",		_course.RandomSeed);

        // PickList is converted to a plain byte array for saving. Loading copies into the existing
        // PickList instead of replacing it.
        SaveData.SaveValueByteArray(wk_data + "[PickList]", (byte[])_course.PickList);

		SaveData.SaveValueSByte( wk_data + "[EnterGoldIndex]", (sbyte)_course.EnterGoldIndex );

		if( _course.PointList != null )
		{
			//package_list_tag
			SaveData.PushBaseTag( _block_name + "[Point]" );
			SaveData.SaveValueInt( "[PointLength]", _course.PointList.Length );
			for( int i = 0; i < _course.PointList.Length; i++ )
			{
				DungeonState.Point w_item = _course.PointList[ i ];
				SavePoint( _state, _rank, _course, w_item, _block_name + "[Point][" + i + "]" );
			}
			SaveData.PopBaseTag();
		}
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Fills a freshly created Course. The pick list goes through CopyFrom on the course's own
	/// PickList object in KeepSize mode.
	/// </summary>
	public void LoadCourse( DungeonState _state, DungeonState.Rank _rank, DungeonState.Course _course, string _block_name, string _version, bool _is_cur )
	{
		SaveData.PushBaseTag( _block_name );
		string wk_header = "[Header]";
		_course.Id				= SaveData.LoadValueByte( wk_header + "[ID]" );
		_course.IsRouteReset	= SaveData.LoadValueBool( wk_header + "[RouteReset]" );
		_course.IsCleared		= SaveData.LoadValueBool( wk_header + "[Cleared]" );
		_course.IsOpened		= SaveData.LoadValueBool( wk_header + "[Opened]" );
		_course.CourseType		= (DungeonCourseType)SaveData.LoadValueSByte( wk_header + "[CourseType]" );//byte->sbyte

		string wk_data = "[Data]";
		_course.EncountSeed = SaveData.LoadValueInt(wk_data + "[EncountSeed]");
		_course.RandomSeed = SaveData.LoadValueInt(wk_data + "[RandomSeed]");
		_course.PickList.CopyFrom(SaveData.LoadValueByteArray(wk_data + "[PickList]"), Crypt.CArrayCopyMode.KeepSize);
        _course.EnterGoldIndex = SaveData.LoadValueSByte(wk_data + "[EnterGoldIndex]");
		SaveData.PopBaseTag();

		SaveData.PushBaseTag( _block_name + "[Point]" );
		int wk_point_length = SaveData.LoadValueInt( "[PointLength]" );
		// As with ranks, a non-positive point length leaves PointList as it was, and a positive
		// one allocates new Point objects.
		if( wk_point_length > 0 )
		{
			_course.PointList = new DungeonState.Point[ wk_point_length ];
			for( int i = 0; i < _course.PointList.Length; i++ )
			{
				_course.PointList[ i ] = new DungeonState.Point();
				LoadPoint( _state, _rank, _course, _course.PointList[ i ], _block_name + "[Point][" + i + "]", _version );
			}
		}
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Writes one point's encounter arrays and its scalar fields under the point's own block name.
	/// </summary>
	public void SavePoint ( DungeonState _state, DungeonState.Rank _rank, DungeonState.Course _course, DungeonState.Point _point, string _block_name )
	{
		//package_tag
		SaveData.PushBaseTag( _block_name );
		SaveData.SaveValueByte( "[ID]",						_point.Id );
		SaveData.SaveValueSByteArray( "[EncountList]",			(sbyte[])_point.EncountList );
		SaveData.SaveValueBoolArray( "[EncountOpenedList]",	(bool[])_point.EncountOpenedList );
		SaveData.SaveValueByte( "[EncountIndex]",		_point.EncountIndex );

		// Branches takes one signed byte in the save, so only values within the sbyte range come
		// back unchanged.
		SaveData.SaveValueSByte( "[Branches]",	(sbyte)_point.Branches );//ulong->sbyteに変更！
		SaveData.SaveValueByte( "[PlaceSubIndex]",	_point.PlaceSubIndex );
		SaveData.SaveValueInt( "[PointSeed]",	_point.PointSeed );
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Mirrors SavePoint. Both encounter arrays are copied into the point's existing arrays in
	/// KeepSize mode rather than being reassigned.
	/// </summary>
	public void LoadPoint( DungeonState _state, DungeonState.Rank _rank, DungeonState.Course _course, DungeonState.Point _point, string _block_name, string _version )
	{
		SaveData.PushBaseTag( _block_name );
		_point.Id = SaveData.LoadValueByte( "[ID]" );
		_point.EncountList.CopyFrom( SaveData.LoadValueSByteArray( "[EncountList]" ), Crypt.CArrayCopyMode.KeepSize );
		_point.EncountOpenedList.CopyFrom( SaveData.LoadValueBoolArray( "[EncountOpenedList]" ), Crypt.CArrayCopyMode.KeepSize );
		_point.EncountIndex = SaveData.LoadValueByte( "[EncountIndex]" );

		_point.Branches = (DungeonBranches)SaveData.LoadValueSByte( "[Branches]" );
		_point.PlaceSubIndex = SaveData.LoadValueByte( "[PlaceSubIndex]" );
		_point.PointSeed = SaveData.LoadValueInt( "[PointSeed]" );

		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Uses the same key names as ResultData.Save, but works on a DungeonState.Result passed in by
	/// the caller.
	/// </summary>
	public void SaveResult( DungeonState.Result _result, string _block_name )
	{
		//package_tag
		SaveData.PushBaseTag( _block_name );
		SaveData.SaveValueUInt( "[Clear]",		_result.ClearCnt );
		SaveData.SaveValueUInt( "[Enemy]",		_result.EnemyCnt );
		SaveData.SaveValueUInt( "[GameOver]",	_result.GameOverCnt );
		SaveData.SaveValueUInt( "[Exp]",			_result.TotalExp );
		SaveData.SaveValueUInt( "[Money]",		_result.TotalMoney );
		SaveData.SaveValueShort( "[NmlItem]",	_result.NormalItemCnt );
		SaveData.SaveValueShort( "[RareItem]",	_result.RareItemCnt );
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Reads the same keys as SaveResult under the given block name into the supplied
	/// DungeonState.Result.
	/// </summary>
	public void LoadResult(DungeonState.Result _result, string _block_name, string _version)
	{
		SaveData.PushBaseTag( _block_name );
		_result.ClearCnt		= SaveData.LoadValueUInt( "[Clear]" );
		_result.EnemyCnt		= SaveData.LoadValueUInt( "[Enemy]" );
		_result.GameOverCnt	= SaveData.LoadValueUInt( "[GameOver]" );
		_result.TotalExp		= SaveData.LoadValueUInt( "[Exp]" );
		_result.TotalMoney	= SaveData.LoadValueUInt( "[Money]" );
		_result.NormalItemCnt	= SaveData.LoadValueShort( "[NmlItem]" );
		_result.RareItemCnt	= SaveData.LoadValueShort( "[RareItem]" );
		SaveData.PopBaseTag();
	}
}
