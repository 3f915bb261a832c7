/*
 * Keeps the player's quest progress: one status record per quest ID, eleven accepted-quest slots,
 * generated random quests, a clear count and clear list, delivery items, pending requests and
 * scratch lists. Statuses come from the quest config or from a load. AddActiveStatus fills a slot
 * and RemoveActiveStatus empties it. AddRandomQuest registers a generated quest so that it gets
 * both a quest entry and a RandomStatus record. Save writes all of this through SaveData under the
 * "[Quest]" tag, and Load reads it back in a fixed order (clear count, random quests, statuses,
 * active slots) and then runs each active quest's phase-begin command.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Crypt;

public class GDDQuestStatus {
/* 定数------------------------------------------------- */
    public const int ACTIVE_QUEST_MAX = 11;			//!< ActiveQuestリストの最大数
    /// <summary>
    /// CanAcceptQuest and SearchEmptyActiveStatusIdx use this value as the first non-story slot,
    /// which leaves slots 2 to 10 for every other category.
    /// </summary>
    public const int ACTIVE_STORY_QUEST_MAX = 2;	/*!< ストーリークエストの上限数(0:親 / 1:子) */
    public const int ACTIVE_PARENT_STORY_QUEST_IDX = 0;		/*!< ストーリークエスト親Index */
    public const int ACTIVE_CHILD_STORY_QUEST_IDX = 1;		/*!< ストーリークエスト子Index */

    public const int PHASE_PPS_MAX = 4;					/*!< クエスト目的の数 */
    public const int BLANK_DAYS_TO_SHOW_TODO_MSG = 3;	/*!< To-Do表示メッセージ消失用のブランク日数 */



    /*<カウント>**********************************************/
    private uint	m_CreateRandomCount		= 0;		/*!< ランダムクエストの作成数 */
    /// <summary>
    /// Counts every clear, random quests and repeat clears included, while m_CompleteQuestList
    /// keeps each non-random ID only once.
    /// </summary>
    private uint	m_CompleteQuestNum		= 0;		/*!< クエスト クリア数 */
    /* 終了処理用データ*/
    private MenuBattleResult.ResultInfo		m_QuestResult;		//!< クエスト終了状態
    /* Todoメッセージフラグ*/
    private bool	m_IsSHowTodoMessageFlag		= false;		/*!< To-Do表示メッセージ表示フラグ */
    /* クエストステータス(ステートに依存しない領域)管理リスト */
    private Dictionary<uint, BaseStatus> m_QuestStatusList	= new Dictionary<uint, BaseStatus>();
    /* 進行中クエストステータス管理リスト */
    private ActiveStatus[] m_ActiveStatusList		= new ActiveStatus[ACTIVE_QUEST_MAX];
    /* ランダムクエスト管理リスト */
    private Dictionary<uint, ActiveQuest> m_RandomQuestList			= new Dictionary<uint, ActiveQuest>();
    /* クエストクリアリスト */
    private List<uint>	m_CompleteQuestList	    = new List<uint>();
    /*<配達状態>*/
    private Dictionary<uint, DeliveryItemInfo[]>	m_DeliveryItemInfo		= new Dictionary<uint, DeliveryItemInfo[]>();
    /*<一時保存情報>*****************************************/
    private List<uint>		m_condItemList	= new List<uint>();
    /*リクエスト系の情報*/
    private List<RequestInfo>		m_RequestList		= new List<RequestInfo>();


/* クエスト状態構造体 */
    /*! ベース */
    public class BaseStatus {
        /* クエスト進行ステータス */
        [SerializeField]
        private cbyte			c_phase_no  = new cbyte(0);				/*!< 最新のエンディング進行状況 */
        /* クリア状態 */
        [SerializeField]
        private cshort			c_clear_cnt = new cshort(0);			/*!< クリア回数 */

        /// <summary>
        /// Each field lives in a cbyte or cshort wrapper and is read and written only through its
        /// Value, so callers see plain byte and short values; Save stores just these two values per
        /// status.
        /// </summary>
        public byte phase_no {
            get { return c_phase_no.Value; }
            set { c_phase_no.Value = value; }
        }

        public short clear_cnt {
            get { return c_clear_cnt.Value; }
            set { c_clear_cnt.Value = value; }
        }

        /* クエスト開放状態 */
        public bool is_open {
            // The phase checks are thresholds, not equality: with NONE=0, OPEN=1, ACCEPT=2,
            // ACHIEVE=254 and COMPLETE=255, phase 10 reads as open and accepted but not achieved,
            // and phase 255 makes all four checks true.
            get { return (phase_no >= (byte)PHASE.OPEN); }
        }

        /* クエスト受注状態 */
        public bool is_accept {
            get { return (phase_no >= (byte)PHASE.ACCEPT); }
        }

        /* ストーリークエスト達成状態 */
        public bool is_achieved {
            get { return (phase_no >= (byte)PHASE.ACHIEVE); }
        }

        /* ストーリークエスト完遂状態 */
        public bool is_completed {
            get { return (phase_no >= (byte)PHASE.COMPLETE); }
        }

        /* クリア状態 */
        public bool is_cleared {
            // Cleared depends only on clear_cnt, never on the phase, so a quest can count as
            // cleared while its phase is still below ACHIEVE.
            get { return (clear_cnt > 0); }
        }

        /* エンドフェイズの種類(ゲーム用) */
        public PHASE PhaseType {
            get { return (PHASE)phase_no; }
            set { phase_no = (byte)value; }
        }

        /* エンドフェイズの値(ゲーム上は使わない) */
        public byte PhaseNo {
            get { return phase_no; }
            set { phase_no = value; }
        }

        /*! クリア回数を増やす */
        public void AddClearCount() {
            // Saturates at short.MaxValue (32767) instead of wrapping to a negative count; below
            // that, the pre-increment raises the value by one and the setter writes it back.
            clear_cnt = clear_cnt == short.MaxValue ? clear_cnt : ++clear_cnt;
        }
    }
    /// <summary>
    /// Story and normal statuses add nothing to BaseStatus; the subclass matters only for the
    /// as-casts in the typed getters and for the class chosen by category in CreateStatusList and
    /// Load.
    /// </summary>
    public class StoryStatus : BaseStatus {}

    public class NormalStatus : BaseStatus {}

    /// <summary>
    /// The rank, reward index and bonus index are saved with the random quest entry in Save, not in
    /// the status section, and LoadRandomQuest sets them again after AddRandomQuest has created the
    /// status.
    /// </summary>
    public class RandomStatus : BaseStatus {
        [SerializeField]
        private cbyte			c_rank              = new cbyte(0);			/*!< ランダムクエストランク */
        [SerializeField]
        private cbyte			c_reward_idx        = new cbyte(0);			/*!< 報酬ID */
        [SerializeField]
        private cbyte			c_bonus_idx        = new cbyte(0);			/*!< 報酬ID */

        public byte rank
        {
            get { return c_rank.Value; }
            set { c_rank.Value = value; }
        }
        /// <summary>
        /// Writing 0 is not rejected: the value is stored and only an error is logged.
        /// </summary>
        public byte reward_idx
        {
            get { return c_reward_idx.Value; }
            //ランダム受注クエストから復帰時、受注クエストが達成してたら再選するので、0以下はありえない。
            set { c_reward_idx.Value = value; if (value == 0) { Debug.LogError("Set 0"); } }
        }
        public byte bonus_idx
        {
            get { return c_bonus_idx.Value; }
            set { c_bonus_idx.Value = value; }
        }
    }
    /*! 進行中クエスト */
    public class ActiveQuest : GDSQuestConfig.QuestBase {}

    /* 配達データ */
	public class DeliveryItemInfo
	{
		/// <summary>
		/// Holds either an equipment handle, whose srv_id SetDeliveryItem fills in from the
		/// inventory, or a use-count array read as GetUseItemInfo describes.
		/// </summary>
		public uint		quest_id;
		public uint		m_item_id;
		public int[]	m_item_use_num;
		public uint		m_need_num;
		public INVENTORY_HANDLE		m_use_equip_data = new INVENTORY_HANDLE(0);
		public string		srv_id;

		public DeliveryItemInfo()
		{

		}

		/*! 合計使用数算出
			@return 合計使用数
		*/
		public int	GetUseSum()
		{
			// An equipment delivery counts as one item when the handle is set or srv_id is
			// present; otherwise the counts are summed, e.g. m_item_use_num {2, 0, 3} gives 5.
			int		sum = 0;
			if( !m_use_equip_data.IsNull || srv_id != null )
			{
				sum = 1;
			}
			else
			{
				foreach( int num in m_item_use_num ){
					sum += num;
				}
			}
			return sum;
		}

		/*! 使用情報取得
		*/
		public ItemInfo[]	GetUseItemInfo()
		{
			if( m_item_use_num == null )
			{
				return null;
			}

			List<ItemInfo>	use_item_list = new List<ItemInfo>();

			// Reading starts at the item's quality minus one, and add_id is the offset from
			// m_item_id for each index read; zero counts are skipped but still advance add_id.
			// Example: quality 2 with counts {0, 1, 4} gives m_item_id+0 with 1 and m_item_id+1
			// with 4. When every count read is zero the result is an empty array.
			int	tbl_size = m_item_use_num.Length;
			uint	add_id = 0;
			for( int i = GDSItemConfig.GetQuality( m_item_id )-1; i < tbl_size; i++ )
			{
				int		num = m_item_use_num[i];
				if( num > 0 )
				{
					ItemInfo	item_info = new ItemInfo();
					item_info.item_id = m_item_id + add_id;
					item_info.item_num = num;
					use_item_list.Add( item_info );
				}
				add_id++;
			}

			return use_item_list.ToArray();
		}


		/*! アイテム情報 */
		public class ItemInfo
		{
			public uint		item_id;
			public int		item_num;
		}

	}


	// クエスト終了データ ==========

    /* クエスト進行フェイズ */
	public enum PHASE
	{
        /// <summary>
        /// Phase numbers 3 to 253 pass is_open and is_accept but not is_achieved, because ACHIEVE
        /// and COMPLETE sit at 254 and 255, above every intermediate number a byte can hold.
        /// </summary>
        NONE,
        OPEN,
        ACCEPT,
        ACHIEVE = 254,
        COMPLETE = 255,
	}

	/// <summary>
	/// Setup stores each gain as the new total passed in minus the total PlayerData reports at call
	/// time; e.g. a popularity sum of 150 against a reported 120 gives pop_exp_get 30.
	/// </summary>
	public class QuestResult
	{
		public int		fame_exp_get;
		public int		fame_lv;
		public int		pop_exp_get;
		public int		pop_lv;
		public uint		map_id;

		public QuestResult() {}

		public void Setup( uint _map_id, int _pop_exp_sum, int _pop_lv, int _fame_exp_sum, int _fame_lv )
		{
			map_id = _map_id;
			pop_exp_get = _pop_exp_sum - (int)PlayDataManager.PlayerData.CalcPopularExpSum( _map_id );
			pop_lv = _pop_lv;
			fame_exp_get = _fame_exp_sum - (int)PlayDataManager.PlayerData.PlayerStatus.CalcFameExpSum( true );
			fame_lv = _fame_lv;
		}

		public bool	IsValid()
		{
			// Counts only on dungeon maps and only if at least one gain is nonzero; a negative
			// gain also passes.
			return GDSMapConfig.GetMapType( map_id ) == GDSMapConfig.MAP_TYPE.DUNGEON &&
				( pop_exp_get != 0 || fame_exp_get != 0 );
		}
	}

	// 状態 ==========

    /* 進行状態 */
    public class ActiveStatus {
        /*! ベースチャンク */
        private ActiveQuest quest		= null;
        /* 進行フラグ */
        [SerializeField]
        private cArray<cbool, bool>	c_pps_clear		= new cArray<cbool, bool>(0);		/*!< 進行状況 */
        /* 判定目的のカウンタ */
        [SerializeField]
        private cArray<cbyte, byte>	c_key_pps_cnt		= new cArray<cbyte, byte>(3);		/*!< 判定目的用のカウンタ */
        /* 判定目的表示IDX / 内容の取得は、クエスト内容(quest)から */
        [SerializeField]
        private cbyte			c_key_pps_set_idx		= new cbyte(0);		/*!< 目的ID */
        /* 報酬表示を行ったかどうか */
        [SerializeField]
        private cbool			c_is_showed_achieve		= new cbool(false);		/*!< 報酬表示フラグ */

        /// <summary>
        /// pps_clear starts with length 0 and gets a real size only from SetupPurposeClear or from
        /// loading, while key_pps_cnt starts with 3 entries, matching the 0 to 2 index checks in
        /// the key-count methods.
        /// </summary>
        public cArray<cbool, bool> pps_clear {
            get { return c_pps_clear; }
            set { c_pps_clear = value; }
        }

        public cArray<cbyte, byte> key_pps_cnt {
            get { return c_key_pps_cnt; }
            set { c_key_pps_cnt = value; }
        }

        public byte key_pps_set_idx {
            get { return c_key_pps_set_idx.Value; }
            set { c_key_pps_set_idx.Value = value; }
        }

        public bool is_showed_achieve {
            get { return c_is_showed_achieve.Value; }
            set { c_is_showed_achieve.Value = value; }
        }

        /// <summary>クエストクラス取得</summary>
        public ActiveQuest Quest { get { return quest; } }

        /*! クエストID */
        public uint quest_id { get { return ( quest != null ) ? quest.id : 0; } }

        /*! クエストフェイズ */
        public int phase_no { get; set; }

        /*! クエスト目的クリア */
        public bool IsClearPhase {
        	// Checks the purposes of the phase whose number equals phase_no; a missing quest, a
        	// missing phase or either array being null reports not cleared.
        	get {
                if ( quest == null )
                {
                	return false;
                }
                GDSQuestConfig.Phase	phase = quest.SearchPhase( (byte)phase_no );
                if( phase == null )
                {
                	return false;
                }

                if( pps_clear == null || phase.pps_array == null )
                {
                	return false;
                }

                // Walks the flags in order. An uncleared flag on an important purpose fails the
                // phase, unimportant purposes never block it, and running past the phase's purpose
                // count reports cleared. Example: flags {true, false} with purposes {important,
                // not important} gives true; with both purposes important it gives false. An empty
                // flag array gives true.
                for (int i = pps_clear.Length, j = 0; j < i; j++) {
                    if ( j >= phase.pps_array.Length )
                    {
                    	return true;
                    }
                    if (!pps_clear[j] && phase.pps_array[j].important)
                    {
                    	return false;
                    }
                }
            	return true;
            }
        }

        /*! 現在の判定目的がクリアしているか確認 */
        public bool IsClearCurKeyPurposeAll
        {
	    	get
	    	{
	            // key_pps_set_idx picks one row of the quest's key purpose table; a missing table
	            // or an out-of-range row reports not cleared, while a row with zero purposes
	            // reports cleared.
	            if( quest == null || quest.key_pps_array == null ||
	            	quest.key_pps_array.Length <= key_pps_set_idx )
	        	{
	        		return false;
	        	}

                int		purpose_num = quest.key_pps_array[ key_pps_set_idx ].Length;
	            for( int j=0; j<purpose_num; ++j )
	            {
	                if( !IsClearCurKeyPurpose( j ) )
	                {
	                	return false;
	                }
	            }

	            return true;
        	}
        }

        /// <summary>クエスト受注</summary>
        public bool SetQuest( uint _quest_id ) {

            // An unknown ID leaves the current quest untouched and returns false.
            GDSQuestConfig.QuestBase	tmp_info = GameDataManager.QuestConfig.SearchQuestConfig( _quest_id );
            if ( tmp_info == null ) {
                return false;
            }

            this.quest	= new ActiveQuest();

            // The slot gets a new ActiveQuest object filled from the config entry by CopyField,
            // not the config object itself; once the lookup succeeds, this overload always returns
            // true.
            Common.Utility.CopyField<GDSQuestConfig.QuestBase, GDSQuestConfig.QuestBase>( tmp_info, this.quest );

            return ( this.quest != null );
        }

        /// <summary>クエスト受注(既存クエスト)</summary>
        public bool SetQuest( ActiveQuest _act_quest ) {

            if ( _act_quest == null ) {
                return false;
            }

            this.quest	= _act_quest;

            return true;
        }

        /// <summary>クエスト進捗容量取得</summary>
        public void SetupPurposeClear( byte _num, int _phase_no ) {
            // Replaces the flag array with a new one of _num entries and sets the phase number at
            // the same time, so flags from an earlier phase do not carry over.
            this.pps_clear	= new cArray<cbool, bool>( _num );
            this.phase_no = _phase_no;
        }

        /// <summary>クエスト進捗設定</summary>
        public void SetPurposeClear( int _idx, bool _clear = true ){

            // Indexes at or past the array length are ignored, which includes every index while
            // the array still has length 0 before SetupPurposeClear.
            if ( this.pps_clear == null || _idx >= this.pps_clear.Length ) {
                return;
            }

            this.pps_clear[ _idx ] = _clear;
        }

        /// <summary>クエスト進捗確認</summary>
        public bool GetPurposeClear( int _idx ) {

            if ( this.pps_clear == null || _idx >= this.pps_clear.Length ) {
                return false;
            }

            return this.pps_clear[ _idx ];
        }

        /// <summary>
        /// Returns the size set by SetupPurposeClear or by loading, which can differ from the
        /// number of purposes in the current phase.
        /// </summary>
        public int GetPurposeNum() {
        	return pps_clear.Length;
        }

        /// <summary>判定クエスト達成度操作</summary>
        public byte UpdateKeyCount ( byte _num, int _key_idx, uint _max_num ) {
            // Only indexes 0 to 2 are accepted, matching the three counters, and the sum is
            // clamped to 0.._max_num before it is stored. Example: counter 4, _num 3 and _max_num
            // 5 store and return 5.
            if ( _key_idx < 0 || _key_idx >= 3 ) {
                return 0;
            }

            int num = key_pps_cnt[ _key_idx ] + _num;
            key_pps_cnt[ _key_idx ] = (byte)Mathf.Clamp( num, 0, _max_num );

            return key_pps_cnt[ _key_idx ];
        }

        public void SetKeyCount( byte _num, int _key_idx ) {
            if ( _key_idx < 0 || _key_idx >= 3 ) {
                return;
            }
            key_pps_cnt[ _key_idx ] = _num;
        }

        public byte GetKeyCount( int _key_idx ) {
            if ( _key_idx < 0 || _key_idx >= 3 ) {
                return 0;
            }

            return key_pps_cnt[ _key_idx ];
        }

        public void ResetKeyPurposeCount() {
            // Zeroes all three counters but leaves key_pps_set_idx and the clear flags unchanged.
            for ( int i = key_pps_cnt.Length, j = 0; j < i; j++ ) {
                key_pps_cnt[ j ] = 0;
            }
        }

        /*! 現在の判定目的がクリアしているか確認 */
        public bool IsClearCurKeyPurpose( int _idx )
        {
            // A missing purpose at this position counts as cleared, so a short row never blocks
            // IsClearCurKeyPurposeAll; quest is used here without a null check, so it must already
            // be set.
            GDSQuestConfig.Purpose		purpose = quest.GetKeyPurpose( key_pps_set_idx, _idx );
        	if( purpose == null )
        	{
        		return true; // クリア
        	}

   			bool	is_clear = false;
			// Delivery purposes are judged against the inventory at call time, not against a
			// stored counter: material items use the inventory's material count method and other
			// items the plain item count, each compared with param_val.
			if( purpose.IsDeliveryPurppose )
			{
				// 納品目的
				if( GDSItemConfig.GetCategory( purpose.item_id ) == GDSItemConfig.CATEGORY.MATERIAL ){
					is_clear =
						( PlayDataManager.InventoryStatus.GetMaterialItemNumContainsUpperQuality( purpose.item_id ) >= purpose.param_val );
				}else{
					is_clear =
						( PlayDataManager.InventoryStatus.GetItemNum( purpose.item_id ) >= purpose.param_val );
				}
			}
			else
			{
				// Other purposes compare the counter at the same position with param_val, and
				// counters exist only for positions 0 to 2.
				is_clear = ( key_pps_cnt[ _idx ] >= purpose.param_val );
			}

        	return is_clear;
        }
    }

    /* リクエスト情報 */
    public class RequestInfo
    {
        /* 状態 */
        public enum Type
        {
            /// <summary>
            /// None is never stored, because AddRequest rejects it.
            /// </summary>
            None    = 0,
            Receive,
            Update,
            Complete,
            Retire,
        }

        /// <summary>
        /// AddRequest stores the quest reference as given, not a copy.
        /// </summary>
        public Type     type        = Type.None;
        public GDSQuestConfig.QuestBase  quest       = null;
    }


/*-------------------<メソッド>-----------------------------------------*/

    /*<コンストラクタ>*/
    public GDDQuestStatus() {}

    /*<プロパティ>*/
    public ActiveStatus[] ActiveStatusList
    {
        // Returns the live array, so callers can change slots directly; ClearActiveStatus(false)
        // replaces the array, after which references obtained earlier point to the old one.
        get { return m_ActiveStatusList; }
    }

    public Dictionary<uint, ActiveQuest> RandomQuestList
    {
        get { return m_RandomQuestList; }
    }

    public ActiveStatus	ActiveStoryParent
    {
    	get
    	{
    		// Returns whichever story slot has the lower GDSQuestConfig.QuestNo, and slot 0 wins a
    		// tie; when slot 0 is empty it returns null even if slot 1 holds a quest.
    		ActiveStatus	parent = m_ActiveStatusList[ ACTIVE_PARENT_STORY_QUEST_IDX ];
    		if( parent == null )
    		{
    			return null;
    		}

    		ActiveStatus	child = m_ActiveStatusList[ ACTIVE_CHILD_STORY_QUEST_IDX ];
			if( child != null &&
				GDSQuestConfig.QuestNo( parent.quest_id ) > GDSQuestConfig.QuestNo( child.quest_id ) )
			{
        		parent = child;
			}
    		return parent;
    	}
    }

    public ActiveStatus	ActiveStoryChild
    {
    	get
    	{
    		// Mirrors ActiveStoryParent by returning the story slot with the higher quest number,
    		// and slot 1 wins a tie. Example: slot 0 at number 5 and slot 1 at number 3 make slot
    		// 1 the parent and slot 0 the child. It returns null only when slot 1 is empty.
    		ActiveStatus	child = m_ActiveStatusList[ ACTIVE_CHILD_STORY_QUEST_IDX ];
    		if( child == null )
    		{
    			return null;
    		}

    		ActiveStatus	parent = m_ActiveStatusList[ ACTIVE_PARENT_STORY_QUEST_IDX ];
			if( parent != null &&
				GDSQuestConfig.QuestNo( child.quest_id ) < GDSQuestConfig.QuestNo( parent.quest_id ) )
			{
        		child = parent;
			}
    		return child;
    	}
    }

    public RequestInfo[]	RequestList	{
        // Returns a copy, so changes to the returned array do not touch the request list.
        get { return m_RequestList.ToArray(); }
    }


    /*<クエスト結果取得>*/

    /* クエスト結果予約チェック */
    public bool		IsReservedQuestResult
    {
        // Whether a result is pending is decided entirely by the stored result's own
        // IsValidFameResult.
        get{ return m_QuestResult.IsValidFameResult(); }
    }

    /*! クエスト結果設定 */
    public void		SetQuestResult( MenuBattleResult.ResultInfo _result )
    {
    	// Clone首無し用データの設定を行っているので、それを壊さないように
    	// 派生クエストではなく、ベースのマップIDを設定するように補正を行う
    	_result.map_id = GDSMapConfig.GetMapBaseID( _result.map_id );
        m_QuestResult    = _result;
    }

    /*! クエスト結果取得 */
    public MenuBattleResult.ResultInfo		GetQuestResult()
    {
        return m_QuestResult;
    }

    /*! クエスト結果クリア */
    public void		ClearQuestResult()
    {
        m_QuestResult.Reset();
    }

    /*<クリア数取得・加算>*/
    public bool    AddCompleteQuest( uint _quest_id, uint _add_num = 1 )
    {
        // The counter rises by _add_num on every call, random quests included, and the method
        // always returns true.
        m_CompleteQuestNum    += _add_num;

        // ID 0 and random-category quests are counted but never listed, and an ID already in the
        // list is not added again, so IsCompleteQuest is always false for random quests.
        if( _quest_id != 0 && GDSQuestConfig.GetCatergory( _quest_id ) != GDSQuestConfig.CATEGORY.RANDOM )
        {
	        if( !m_CompleteQuestList.Contains( _quest_id ) )
	        {
	        	m_CompleteQuestList.Add( _quest_id );
	        }
        }

        return true;
    }

    /*! クエストクリア確認 */
    public bool IsCompleteQuest( uint _quest_id )
    {
    	return m_CompleteQuestList.Contains( _quest_id );
    }

    /*! クエストのクリア数取得 */
    public uint GetCompleteQuestNum()
    {
        return m_CompleteQuestNum;
    }

    /*! クエストクリア数クリア */
    public void ClearCompleteQuestNum()
    {
        m_CompleteQuestNum = 0;
    }

    /*<ランダムクエスト作成数 取得/設定>*/
    public uint    CreateRandomQuestNum {
        // Reading this property returns the current count and then adds one to it, so every read
        // changes the value that SearchEnmptyRandomStatusIdx and Save use next.
        get { return m_CreateRandomCount++; }
        set { m_CreateRandomCount = value; }
    }

    //definition member *************************

    public Dictionary<uint, BaseStatus>    QuestStatusList    {
        get { return m_QuestStatusList; }
    }

    /* Todoメッセージ */
    public bool    IsShowTodoMessageFlag {
        get { return m_IsSHowTodoMessageFlag; }
        set { m_IsSHowTodoMessageFlag = value; }
    }

    /*! ステータス一括作成 */
    public void CreateStatusList() {

        // Creates one status per config quest, with the class chosen by category; IDs that already
        // have a status keep it, and other categories get no status.
        GDSQuestConfig.QuestBase[]    tmp_quest_list = GameDataManager.QuestConfig.QuestList;

        foreach ( GDSQuestConfig.QuestBase quest in tmp_quest_list ) {
            if ( quest == null ) {
                continue;
            }
            switch( quest.category )
            {
            case GDSQuestConfig.CATEGORY.STORY:		CreateStatus<StoryStatus>( quest );	break;	//! ストーリーステータスの作成
            case GDSQuestConfig.CATEGORY.NORMAL:		CreateStatus<NormalStatus>( quest );	break;	//! 通常クエストステータスの作成
            case GDSQuestConfig.CATEGORY.RANDOM:		CreateStatus<RandomStatus>( quest );	break;	//! ランダムクエストステータスの作成
            default: break;
            }
        }
    }

    /*! クエストステータス作成 */
    private T CreateStatus<T>( GDSQuestConfig.QuestBase _quest ) where T : BaseStatus, new() {

        // Returns null both for a null quest and for an ID that already has a status, and in the
        // second case the existing entry stays in place.
        if ( _quest == null ) {
            return null;
        }

        uint id = _quest.id;

        if ( m_QuestStatusList.ContainsKey( id ) ) {
            return null;
        }

        m_QuestStatusList.Add( id, new T() );

        return ( T )m_QuestStatusList[ id ];
    }

    /*! クエストステータスの削除 */
    private bool DeleteRandomStatus( uint _quest_id ) {
        if ( GDSQuestConfig.GetCatergory( _quest_id ) != GDSQuestConfig.CATEGORY.RANDOM ) {
            return false;
        }
        return m_QuestStatusList.Remove( _quest_id );
    }

    /*! 使用していないランダムクエストIDの取得 */
    public uint SearchEnmptyRandomStatusIdx( GDSQuestConfig.TYPE _type ) {
        // Starts from the ID built from the current random-creation count and steps up by one
        // until it finds an ID with no status; e.g. if the built ID and the next one are taken,
        // the one after is returned. The count itself is not changed here.
        uint id = GDSQuestConfig.CreateQuestID( GDSQuestConfig.CATEGORY.RANDOM, _type, m_CreateRandomCount );
        while( true ){
            if( !m_QuestStatusList.ContainsKey( id ) ){
                return id;
            }else{
                id++;
            }
        }
    }

    /*! セットアップステータスリスト */
    public void SetupStatusList() {
    }

    /*! クエストステートの取得(IDから検索) */
    public BaseStatus GetBaseStatus( uint _id ) {

        // The category comes from the ID alone, and the typed getters use as-casts, so an entry
        // whose stored class does not match the ID's category comes back null.
        switch ( GDSQuestConfig.GetCatergory( _id ) ) {
        case GDSQuestConfig.CATEGORY.STORY:	return GetStoryStatus( _id );		/*! ストーリーステータスの取得 */
        case GDSQuestConfig.CATEGORY.NORMAL:	return GetNormalStatus( _id );		/*! 通常クエストステータスの取得 */
        case GDSQuestConfig.CATEGORY.RANDOM:	return GetRandomStatus( _id );		/*! ランダムクエストステータスの取得 */
        default:										break;
        }

        return null;
    }

    /*! ストーリークエストステータスの取得(IDから検索) */
    public StoryStatus GetStoryStatus( uint _id ) {
        // A missing ID and a stored class of the wrong type both give null.
        return m_QuestStatusList.ContainsKey( _id ) ? ( m_QuestStatusList[ _id ] as StoryStatus ) : null;
    }

    /*! 通常クエストステータス状態取得 */
    public NormalStatus GetNormalStatus( uint _id ) {
        return m_QuestStatusList.ContainsKey( _id ) ? ( m_QuestStatusList[ _id ] as NormalStatus ) : null;
    }

    /*! ランダムクエストステータス状態取得 */
    public RandomStatus GetRandomStatus( uint _id ) {
        return m_QuestStatusList.ContainsKey( _id ) ? ( m_QuestStatusList[ _id ] as RandomStatus ) : null;
    }

    /*! 現在受注しているクエストの数 */
    public int GetActiveStatusNum() {

        // Counts filled slots across all eleven, story and non-story alike.
        int count = 0;

        foreach ( ActiveStatus status in m_ActiveStatusList ) {
            if ( status != null ) {
                ++count;
            }
        }

        return count;
    }

    /*! クエスト受注可能かどうか判別 */
    public bool CanAcceptQuest( GDSQuestConfig.CATEGORY _ctgr ) {

        // A story quest can be accepted while either story slot is free; any other category needs
        // a free slot from index 2 onward.
        if ( _ctgr == GDSQuestConfig.CATEGORY.STORY ) {	//!< 本編クエストの重複判別
            return ( ( m_ActiveStatusList[ 0 ] == null ) || ( m_ActiveStatusList[ 1 ] == null ) );
        }

        for ( int i = 2; i < ACTIVE_QUEST_MAX; ++i ) {
            if ( m_ActiveStatusList[ i ] == null ) {
                return true;
            }
        }

        return false;
    }

    /*! 受注中クエストを取得 */
    public ActiveStatus SearchActiveStatus( uint _quest_id ) {
        foreach ( ActiveStatus status in m_ActiveStatusList ) {
            if ( status != null && status.quest_id == _quest_id ) {
                return status;
            }
        }
        return null;
    }

    private int SearchEmptyActiveStatusIdx( GDSQuestConfig.CATEGORY _category ) {
        // Story quests search from slot 0 and other categories from slot 2, both up to the last
        // slot; -1 means no slot is free.
        for ( int i = ( _category == GDSQuestConfig.CATEGORY.STORY ) ? 0 : ACTIVE_STORY_QUEST_MAX; i < ACTIVE_QUEST_MAX; ++i ) {
            if ( m_ActiveStatusList[ i ] == null ) {
                return i;
            }
        }
        return -1;
    }

    /*! クエストを受注状態にする */
    public ActiveStatus AddActiveStatus( uint _quest_id ) {

        // The slot is chosen by the category encoded in the ID; when no slot is free, nothing is
        // added and null is returned.
        int tmp_i = SearchEmptyActiveStatusIdx( GDSQuestConfig.GetCatergory( _quest_id ) );

        if ( tmp_i < 0 ) {
            Debug.Log( "[Play Data] ERROR => Cant Add Active Quest. Quest ID : " + _quest_id );
            return null;
        }

        Debug.Log( "[Play Data] Add Active Quest => Quest ID : " + _quest_id );

        // The new status starts with a zero-length flag array and phase 0 until SetupPurposeClear
        // is called.
        ActiveStatus	tmp_status = new ActiveStatus();
            tmp_status.SetQuest( _quest_id );

        m_ActiveStatusList[ tmp_i ] = tmp_status;

        return tmp_status;
    }

    /*! クエストを破棄する */
    public bool RemoveActiveStatus( uint _quest_id ) {

        // Only the first slot holding the ID is emptied.
        for ( int i = 0; i < ACTIVE_QUEST_MAX; ++i ) {
            ActiveStatus stat = m_ActiveStatusList[ i ];

            if ( stat == null || stat.quest_id != _quest_id ) {
                continue;
            }

            Debug.Log( "[Play Data] Remove Active Quest => Quest ID : " + _quest_id );

            m_ActiveStatusList[ i ] = null;

            if ( stat.Quest.category == GDSQuestConfig.CATEGORY.STORY ) {	//本編だった場合、末尾に子がいるかどうか確認、あったら親二することで、「常に０が親となっている状態」を維持。
                if ( i == 0 ) {
                    m_ActiveStatusList[ 0 ] = m_ActiveStatusList[ 1 ];
                    m_ActiveStatusList[ 1 ] = null;
                }
            } else {										//本編でなかった場合は、前詰めを行う
                // Compacts the slots: each empty slot from i onward takes the next filled slot
                // after it. Example: slots 2 to 5 holding A, B, C and empty; removing B at 3 moves
                // C to 3, leaves 4 and 5 empty and keeps A at 2.
                for ( int j = i; j < ACTIVE_QUEST_MAX - 1; ++j ) {
                    if ( m_ActiveStatusList[ j ] != null ) {
                        continue;
                    }
                    //不要な配列を対照にしているのは、アクセスが多くなるのを避ける為。
                    ActiveStatus tmp_stat = null;
                    for ( int k = j + 1; k < ACTIVE_QUEST_MAX; ++k ) {
                        tmp_stat = m_ActiveStatusList[ k ];
                        if ( tmp_stat != null ) {
                            m_ActiveStatusList[ k ] = null;
                            break;
                        }
                    }

                    if ( tmp_stat == null ) {
                        break;
                    }

                    m_ActiveStatusList[ j ] = tmp_stat;
                }
            }
    		// After the slots are rearranged, the quest's current phase event is deleted, and a
    		// random quest is also removed from the random list and the status dictionary through
    		// RemoveRandomQuest.
    		GDSQuestConfig.DeleteCurrentPhaseEvent( _quest_id );
            if( GDSQuestConfig.GetCatergory( stat.quest_id ) == GDSQuestConfig.CATEGORY.RANDOM ){
            	RemoveRandomQuest( stat.quest_id );
            }
            return true;
        }

        Debug.Log( "[Play Data] ERROR => Cant Remove Active Quest. Quest ID : " + _quest_id );

        return false;
    }

    /*! 配送データ設定 */
    public void SetDeliveryItem( DeliveryItemInfo[] _dlv_item, uint _quest_id ) {
        if ( _dlv_item == null ) {
            return;
        }

    	// For each entry with an equipment handle, srv_id is copied from the matching inventory
    	// equipment, which makes GetUseSum report 1 for that entry.
    	foreach( DeliveryItemInfo info in _dlv_item ){
    		if( !info.m_use_equip_data.IsNull )
    		{
    			GDDInventoryStatus.EquipData	equip = PlayDataManager.InventoryStatus.GetEquipData( info.m_use_equip_data );
    			if( equip != null )
    			{
    				info.srv_id = equip.srv_id;
    			}
    		}
    	}

        // A quest that already has delivery data keeps its first array and later calls do not
        // replace it, although srv_id is still filled in on the array passed in.
        if ( !m_DeliveryItemInfo.ContainsKey( _quest_id ) ) {
            m_DeliveryItemInfo.Add( _quest_id, _dlv_item );
        }
    }

    /*! 配送データ取得 */
    public DeliveryItemInfo[]	GetDeliveryItem( uint _quest_id ) {
        // Returns the stored array itself, or null when the quest has no delivery data.
        if ( m_DeliveryItemInfo.ContainsKey( _quest_id ) ) {
            return m_DeliveryItemInfo[ _quest_id ];
        }
        return null;
    }

    /* 配送データ全体削除 */
    public void ClearDeliveryItem() {
        m_DeliveryItemInfo.Clear();
    }

    /* 配送データ個別削除 */
    public void ClearDeliveryItem( uint _quest_id ) {
        if ( m_DeliveryItemInfo.ContainsKey( _quest_id ) ) {
            m_DeliveryItemInfo.Remove( _quest_id );
        }
    }

    /*! ランダムクエストの検索(ユニークID) */
    public ActiveQuest SearchRandomQuest( uint _quest_id ) {
        if ( m_RandomQuestList.ContainsKey( _quest_id ) ) {
            return m_RandomQuestList[ _quest_id ];
        }

        return null;
    }

    /*! ランダムクエストの検索(キャラクターID) */
    public ActiveQuest SearchRandomQuestByCharaID( uint _chara_id ) {

        ActiveQuest tmp_random_quest = null;

        // Checks only the first NPC of each random quest, and the loop does not stop at a match,
        // so when several quests match, the last one enumerated is returned; null when none match.
        foreach ( ActiveQuest quest in m_RandomQuestList.Values ) {
            if ( quest == null ) {
                continue;
            }

            GDSQuestConfig.Npc tmp_quest_npc = quest.GetNpc( 0 );
            if ( tmp_quest_npc.chara_id == _chara_id ) {
                tmp_random_quest = quest;
            }
        }

        return tmp_random_quest;
    }

    /*! ランダムクエスト追加 */
    public RandomStatus AddRandomQuest( ActiveQuest _random_quest ) {
        if ( _random_quest == null ) {
            return null;
        }

        // Dictionary.Add throws for an ID that is already present, so the caller needs a free ID,
        // such as one from SearchEnmptyRandomStatusIdx.
        m_RandomQuestList.Add( _random_quest.id, _random_quest );
        // Every added random quest advances the creation count, including quests rebuilt by
        // LoadRandomQuest after the saved count has been read.
        m_CreateRandomCount++;

        Debug.Log( "[PlayData]Add Random Quest => Quest ID : " + _random_quest.id );

        // Returns null if this ID already has a status, and that status is left in place.
        return CreateStatus<RandomStatus>( _random_quest );
    }

    /*! ランダムクエスト削除 */
    public bool RemoveRandomQuest( uint _id ) {

        // Both removals always run, and the result is true only if the ID is random-category, had
        // a status and was in the random list.
        bool flag = DeleteRandomStatus( _id );
        flag &= m_RandomQuestList.Remove( _id );

        Debug.Log( "[PlayData]Remove Random Quest => Quest ID : " + _id );

        return flag;
    }

    /*! ランダムクエスト全削除 */
    public void ClearRandomQuest() {
        // Removes only the random quest entries; their RandomStatus records stay in the status
        // dictionary.
        m_RandomQuestList.Clear();
    }

    /*! セーブ */
    public void Save() {
        string base_tag = "[Quest]";
        int i = 0;

        // Keys are relative to the base tag pushed last, so each Push is closed by its Pop before
        // the next section starts; Load reads the same tags in the same structure.
        SaveData.PushBaseTag(base_tag);
        SaveData.SaveValueUInt( "[ClearNum]", m_CompleteQuestNum );
        SaveData.PopBaseTag();

        //ランダムクエストに必要な項目
        SaveData.PushBaseTag( base_tag + "[RandomQuest]");
        SaveData.SaveValueUInt( "[CreateCnt]", m_CreateRandomCount );
        SaveData.SaveValueInt( "[Length]", m_RandomQuestList.Count );
        i = 0;
        // Entries are numbered in enumeration order, not by ID. Only the first NPC, the first
        // accept condition's level, the purposes of phase 0 and the reward list are written, and
        // that is all LoadRandomQuest rebuilds.
        foreach ( ActiveQuest quest in m_RandomQuestList.Values ) {
            RandomStatus	stat = PlayDataManager.QuestStatus.GetRandomStatus(quest.id);
            string tag = "[" + i + "]";
            SaveData.SaveValueUInt( tag + "[ID]", quest.id );
            SaveData.SaveValueUInt( tag + "[MapID]", quest.map_id );
            SaveData.SaveValueUInt( tag + "[NpcID]", quest.GetNpc( 0 ).chara_id );
            SaveData.SaveValueByte( tag + "[Rank]", stat.rank );
            SaveData.SaveValueByte( tag + "[RewardIdx]", stat.reward_idx );
            SaveData.SaveValueByte( tag + "[BonusIdx]", stat.bonus_idx );
            // A level of 0 stands for no accept condition; LoadRandomQuest creates an accept
            // condition only for a nonzero level.
            byte jobLv = 0;
            if( quest.accept_cond != null && quest.accept_cond.Length > 0 ){
                jobLv = quest.accept_cond[0].lv;
            }
            SaveData.SaveValueByte( tag + "[JobLv]", jobLv );

            // A single purpose type, taken from the first purpose, is saved for the whole list,
            // plus each purpose's parameters as an int array; on load, every purpose gets that one
            // type.
            GDSQuestConfig.Purpose[]	purpose_array = quest.GetPhase( 0 ).pps_array;
            SaveData.SaveValueInt( tag + "[Pps][Type]", (int)purpose_array[0].type );
            SaveData.SaveValueInt( tag + "[Pps][Length]", purpose_array.Length );
            int tmpCount = 0;
            foreach ( GDSQuestConfig.Purpose tmpPpsCfg in purpose_array ) {
                if ( tmpPpsCfg == null ) {
                    continue;
                }

                int[] param = new int[tmpPpsCfg.GetParamNum()];
                for ( int j = 0; j < param.Length; j++ ) {
                    param[j] = tmpPpsCfg.GetParamInt( j );
                }

                SaveData.SaveValueIntArray( tag + "[Pps][" + tmpCount + "][Param]", param ) ;
                tmpCount++;
            }

            SaveData.SaveValueInt( tag + "[Reward][Length]", quest.reward_array.Length );
            int tmpCount2 = 0;
            foreach ( GDSQuestConfig.Reward reward in quest.reward_array ) {
                string tmp_tag = tag + "[Reward][" + tmpCount2 + "]";
                SaveData.SaveValueByte( tmp_tag + "[Type]", (byte)reward.type );
                SaveData.SaveValueUInt( tmp_tag + "[Item]", reward.item_id );
                SaveData.SaveValueUInt( tmp_tag + "[Val]", reward.val );
                tmpCount2++;
            }

            i++;
        }
        SaveData.PopBaseTag();

        SaveData.PushBaseTag(base_tag + "[Status]");
        i = 0;
        foreach ( KeyValuePair<uint, BaseStatus> status in m_QuestStatusList ) {
            string tag = "[" + i + "]";
            SaveData.SaveValueUInt( tag + "[ID]", status.Key );
            SaveData.SaveValueByte( tag + "[Phase]", status.Value.phase_no );
            SaveData.SaveValueShort( tag + "[Clear]", status.Value.clear_cnt );

            i++;
        }
        // The count is written after the entries because it is known only once the loop ends; the
        // other sections write their count first.
        SaveData.SaveValueInt( "[Length]", i );
        SaveData.PopBaseTag();

        SaveData.PushBaseTag(base_tag + "[Active]");

        // Always writes all eleven slots, with ID 0 marking an empty one, so Load can put each
        // quest back into the same slot index.
        SaveData.SaveValueInt( "[Length]", m_ActiveStatusList.Length );
        i = 0;
        for (; i < m_ActiveStatusList.Length; i++) {
            string tag = "[" + i + "]";
            ActiveStatus status = m_ActiveStatusList[i];
            if ( status == null ) {
                SaveData.SaveValueUInt( tag + "[ID]", 0 );
                continue;
            }
            SaveData.SaveValueUInt( tag + "[ID]", status.quest_id );
            SaveData.SaveValueBoolArray( tag + "[PpsClear]", status.pps_clear );
            SaveData.SaveValueByteArray( tag + "[PpsCnt]", status.key_pps_cnt);
            SaveData.SaveValueByte( tag + "[KeyPpsIdx]", status.key_pps_set_idx);
            SaveData.SaveValueBool( tag + "[Achieved]", status.is_showed_achieve);
        }
        SaveData.PopBaseTag();
    }

    public void Load(string _version 
    ) {
        string base_tag = "[Quest]";
        int i = 0;

        SaveData.PushBaseTag(base_tag);
        m_CompleteQuestNum = SaveData.LoadValueUInt( "[ClearNum]" );
        SaveData.PopBaseTag();

        // Random quests load before statuses because AddRandomQuest creates their RandomStatus
        // records; the status section then finds those IDs already present and overwrites their
        // phase and clear count instead of adding new entries.
        LoadRandomQuest( base_tag + "[RandomQuest]", _version );

        SaveData.PushBaseTag(base_tag + "[Status]");
        i = SaveData.LoadValueInt( "[Length]" );
        for ( int j = 0; j < i; j++ ) {
            uint id = SaveData.LoadValueUInt( "[" + j + "][ID]" );

            BaseStatus status = null;
            // Entries whose ID maps to no known category are skipped.
            switch ( GDSQuestConfig.GetCatergory( id ) ) {

            case GDSQuestConfig.CATEGORY.STORY:	{	//! ストーリーステータス
                status = new StoryStatus();
                break;
            }

            case GDSQuestConfig.CATEGORY.NORMAL:{	//! 通常クエストステータス
                status = new NormalStatus();
                break;
            }

            case GDSQuestConfig.CATEGORY.RANDOM:{	//! ランダムクエストステータス
                status = new RandomStatus();
                break;
            }

            default: {
                continue;
            }
            }

            // An existing status, from CreateStatusList or the random quest load, is reused, so
            // references to it held elsewhere stay valid, and the newly made object is dropped.
            if ( m_QuestStatusList.ContainsKey( id ) ) {
                status = m_QuestStatusList[ id ];
            }else{
                m_QuestStatusList.Add( id, status );
            }

            status.phase_no = SaveData.LoadValueByte( "[" + j + "][Phase]" );
            status.clear_cnt = SaveData.LoadValueShort( "[" + j + "][Clear]" );
        }
        SaveData.PopBaseTag();

        SaveData.PushBaseTag(base_tag + "[Active]");

        i = SaveData.LoadValueInt( "[Length]" );
        for ( int j = 0; j < i; j++ ) {
            // Slots saved as 0 are skipped and keep what they held before Load; filled slots are
            // rebuilt from the config quest with that ID.
            uint id = SaveData.LoadValueUInt( "[" + j + "][ID]" );
            if ( id == 0 ) {
                continue;
            }

            ActiveStatus status = new ActiveStatus();
            status.SetQuest( id );

            // The phase number comes from the quest's BaseStatus, not from the slot data, which is
            // why statuses load first; without a status the phase stays 0.
            BaseStatus base_status = GetBaseStatus( id );
            if( base_status != null ){
                status.phase_no = base_status.PhaseNo;
            }

            // KeepSize is used here, while key_pps_cnt below uses the default copy mode, so
            // the two arrays follow different size rules on copy.
            status.pps_clear.CopyFrom( SaveData.LoadValueBoolArray( "[" + j + "][PpsClear]" ), Crypt.CArrayCopyMode.KeepSize );
            status.key_pps_cnt.CopyFrom( SaveData.LoadValueByteArray( "[" + j + "][PpsCnt]" ) );
            status.key_pps_set_idx = SaveData.LoadValueByte( "[" + j + "][KeyPpsIdx]" );
            status.is_showed_achieve = SaveData.LoadValueBool( "[" + j + "][Achieved]" );

            m_ActiveStatusList[ j ] = status;
        }
        SaveData.PopBaseTag();

        //現在の最新に用があるか確認、無ければBGNをスルー。(セーブロードを行うとOPEN状態から更新している為高速ですると重なって、セーブデータが壊れる。)
        bool highEndEnd = false;
        // The flag is true only when this fixed quest ID's status is exactly at ACCEPT, and it is
        // passed to every phase-begin command run below.
        BaseStatus highEndStatus = PlayDataManager.QuestStatus.GetBaseStatus( 10300020u );
        if( highEndStatus != null && highEndStatus.PhaseNo == (byte)PHASE.ACCEPT )
        {
        	highEndEnd = true;
        }
        // Running scripts are aborted and button events cleared before each filled slot's
        // phase-begin command runs, in slot order.
        RunCmdScript.AbortAll();
        ButtonInterruptManager.ClearEvent( null );

        foreach( ActiveStatus v in ActiveStatusList )
        {
            if( v == null )
            {
                continue;
            }
            QuestUtil.RunPhaseBgnCmd(v.Quest, highEndEnd);
        }
    }

    public void LoadRandomQuest( string _base_tag, string _version ){
    	// Empties the random quest list first; the saved creation count then replaces
    	// m_CreateRandomCount, and each AddRandomQuest below adds one to it.
    	ClearRandomQuest();

    	SaveData.PushBaseTag( _base_tag );
	    m_CreateRandomCount = SaveData.LoadValueUInt( "[CreateCnt]" );
	    int randomCount = SaveData.LoadValueInt( "[Length]" );
	    for (int i = 0; i < randomCount; i++) {
	        string tag = "[" + i + "]";
	        ActiveQuest quest = new ActiveQuest();
	        quest.id = SaveData.LoadValueUInt( tag + "[ID]" );
	        quest.map_id = SaveData.LoadValueUInt( tag + "[MapID]" );
	        int tmpIndex = 0;
	        // Each quest is rebuilt with a single NPC of type REQUEST carrying the saved character
	        // ID, matching the one NPC that Save wrote.
	        quest.SetupNpc( 1, ref tmpIndex );
	        GDSQuestConfig.Npc npc = new GDSQuestConfig.Npc();
	        npc.type = GDSQuestConfig.NPC_TYPE.REQUEST;
	        npc.chara_id = SaveData.LoadValueUInt( tag + "[NpcID]" );
	        quest.AddNpc( npc, ref tmpIndex );

            byte jobLv = SaveData.LoadValueByte( tag + "[JobLv]" );
	        if( jobLv > 0 ){
    	        quest.accept_cond = new GDSQuestConfig.AcceptCond[1];
    	        quest.accept_cond[0] = new GDSQuestConfig.AcceptCond();
        	    quest.accept_cond[0].type = GDSQuestConfig.ACCEPT_COND_TYPE.ANY_JOB;
        	    quest.accept_cond[0].lv  = jobLv;
            }

            tmpIndex = 0;
            // A single phase numbered ACCEPT holds the purposes, so a restored random quest always
            // has exactly one phase.
            quest.SetupPhase( 1, ref tmpIndex );
            GDSQuestConfig.Phase tmpPhase = new GDSQuestConfig.Phase();
            tmpPhase.no = (byte)PHASE.ACCEPT;
            quest.AddPhase( tmpPhase, ref tmpIndex );

            GDSQuestConfig.PPS_TYPE type = (GDSQuestConfig.PPS_TYPE)SaveData.LoadValueInt( tag + "[Pps][Type]" );
            int count = SaveData.LoadValueInt( tag + "[Pps][Length]" );
            tmpIndex = 0;
            tmpPhase.SetupPurpose( count, ref tmpIndex );
            GDSQuestConfig.Purpose[] tmpPurpose = new GDSQuestConfig.Purpose[count];
            // Every purpose gets the saved type, key set 0 and important set to true, so all of
            // them must be cleared for IsClearPhase; a purpose with no saved parameter array is
            // skipped and never added to the phase.
            for (int j = 0; j < count; j++) {
                GDSQuestConfig.Purpose tmpPc = new GDSQuestConfig.Purpose();
                tmpPc.key_set_idx = 0;
                tmpPc.type = type;
                tmpPc.important = true;

                int[] param = SaveData.LoadValueIntArray( tag + "[Pps][" + j + "][Param]" );
                if ( param == null ) {
                    continue;
                }

                tmpPc.SetupParam( param.Length );
                for ( int k = 0; k < param.Length; k++ ) {
                    tmpPc.SetParamInt( k, param[k] );
                }
                // The purpose goes into the key purpose row at the current tmpIndex, the same
                // index then passed by ref to AddPurpose, which keeps the phase list and the key
                // row in line.
                tmpPurpose[tmpIndex] = tmpPc;
                tmpPhase.AddPurpose( tmpPc, ref tmpIndex );
            }
            // The key purpose table gets exactly one row, so IsClearCurKeyPurposeAll can find it
            // only while key_pps_set_idx is 0.
            quest.SetKeyPurpose( new GDSQuestConfig.Purpose[][]{ tmpPurpose } );

            int rewardCount = SaveData.LoadValueInt( tag + "[Reward][Length]" );
            tmpIndex = 0;
            quest.SetupReward( rewardCount, ref tmpIndex );
            for (int j = 0; j < rewardCount; j++) {
                string tmp_tag = tag + "[Reward][" + j + "]";
                GDSQuestConfig.Reward rw = new GDSQuestConfig.Reward();
                rw.type = (GDSQuestConfig.REWARD_TYPE)SaveData.LoadValueByte( tmp_tag + "[Type]" );
                rw.item_id = SaveData.LoadValueUInt( tmp_tag + "[Item]" );
                rw.val = SaveData.LoadValueUInt( tmp_tag + "[Val]" );
                quest.AddReward( rw, ref tmpIndex );
            }

            // AddRandomQuest registers the quest and creates its RandomStatus, and the saved rank,
            // reward index and bonus index are then applied to that status; a saved reward index
            // of 0 makes the setter log an error.
            RandomStatus stat = PlayDataManager.QuestStatus.AddRandomQuest( quest );
            stat.rank = SaveData.LoadValueByte( tag + "[Rank]" );
            stat.reward_idx = SaveData.LoadValueByte( tag + "[RewardIdx]" );
            stat.bonus_idx = SaveData.LoadValueByte( tag + "[BonusIdx]" );
	    }
        SaveData.PopBaseTag();

    }

/*-------------------<リクエスト情報>-----------------------------------------*/
    public void AddRequest( RequestInfo.Type _type, GDSQuestConfig.QuestBase _quest ){

        // A None type or a null quest is ignored.
        if( _type == RequestInfo.Type.None || _quest == null ){
            return;
        }

        //同じデータが重複だったら登録しない場合。
        bool	isSame = false;
        // A request counts as a duplicate when one with the same type and quest ID is already
        // listed, so the same quest can appear once per type.
        foreach( RequestInfo info in m_RequestList ){
            if( info == null ){
                continue;
            }
            isSame = info.type == _type && info.quest.id == _quest.id;
            if( isSame ){
                break;
            }
        }

        if( !isSame ){
            RequestInfo	info = new RequestInfo();
            info.type = _type;
            info.quest = _quest;
            m_RequestList.Add( info );
            Debug.Log( "Add Request + "+ info.quest.id + "/ Type :"+ _type.ToString() );
        }
    }

    /*! リクエスト解除 */
    public void RemoveRequest( RequestInfo.Type _type ){
        // Removes every request of this type, whatever its quest.
        m_RequestList.RemoveAll( x => x.type == _type );
    }

    /*! リクエストをクリア */
    public void ClearRequest(){
        m_RequestList.Clear();
    }

    /*! リクエスト情報を削除 */
    public void RemoveRequest( RequestInfo.Type _type, uint _id ){
        int num = m_RequestList.Count;
        // Removes only the first request matching both type and quest ID; the break right after
        // RemoveAt keeps the index loop from running past the shortened list.
        for( int i = 0; i < num; i++ ){
            RequestInfo info = m_RequestList[i];
            if ( info.type == _type && info.quest.id == _id ) {
                m_RequestList.RemoveAt( i );
                break;
            }
        }
    }

    /*! リクエスト情報を元にクエストリストを取得 */
    public GDSQuestConfig.QuestBase[] GetRequestArray( RequestInfo.Type _type ){
        // Quests come back in the order their requests were added.
        List<GDSQuestConfig.QuestBase>	list = new List<GDSQuestConfig.QuestBase>();
        //フィルター
        foreach( RequestInfo info in m_RequestList ){
            if( info.type == _type ){
                list.Add( info.quest );
            }
        }
        return list.ToArray();
    }

    /*! 使用アイテムリストに登録 */
    public void AddCondItem( uint _id ){
        // There is no duplicate check, so the same ID can be added several times, and it stays
        // until ClearCondItemList.
        m_condItemList.Add( _id );
    }
    /*! リストを取得 */
    public uint[]    GetCondItemList(){
        return m_condItemList.ToArray();
    }
    /*! リストをクリア */
    public void ClearCondItemList(){
        m_condItemList.Clear();
    }

    /*! 無効となったクエストの登録 */
    public void AddInvalidQuest( uint _quest_id ){
        // Duplicates are ignored; the list is static, so every GDDQuestStatus instance shares it,
        // and Save and Load do not touch it.
        if( !m_InvalidQuestList.Contains( _quest_id ) ){
            m_InvalidQuestList.Add( _quest_id );
        }
    }

    /*! 無効となったクエストリストをクリア */
    public void ClearInvalidQuestList(){
        m_InvalidQuestList.Clear();
    }

    /*! 無効となったクエストリストを取得 */
    static private List<uint>        m_InvalidQuestList    = new List<uint>();
    public uint[]	GetInvalidQuest()
    {
        return m_InvalidQuestList.ToArray();
    }

    /*! クエスト状態を初期化する */
    public void ClearActiveStatus( bool _only_story ) {

        // With _only_story set, only the two story slots are emptied and the other slots are not
        // moved. Otherwise the whole slot array is replaced and every random quest and its
        // RandomStatus is removed, while other statuses and delivery data stay.
        if ( _only_story ) {	//ストーリーデータのみを削除
            m_ActiveStatusList[ 0 ] = null;
            m_ActiveStatusList[ 1 ] = null;
        }else{
            m_ActiveStatusList = new ActiveStatus[ACTIVE_QUEST_MAX];
            foreach ( uint quest_id in m_RandomQuestList.Keys ) {
                DeleteRandomStatus( quest_id );
            }
            m_RandomQuestList.Clear();
        }
    }

    /*! デバッグ用 */
    public void Debug_ClearStoryStatus() {
        // Story quests past OPEN go back to NONE with a clear count of 0; story quests at NONE or
        // OPEN, and all other categories, are left unchanged.
        foreach ( uint id in m_QuestStatusList.Keys ) {

            if ( !m_QuestStatusList.ContainsKey( id ) ) {
                continue;
            }

            if ( m_QuestStatusList[ id ] is StoryStatus ) {
                if ( m_QuestStatusList[ id ].PhaseType > PHASE.OPEN ) {
                    m_QuestStatusList[ id ].PhaseType = PHASE.NONE;
                    m_QuestStatusList[ id ].clear_cnt = 0;
                }
            }
        }
    }

    /**
        デバッグ用
        予約情報を文字列取得
    */
    public string Debug_GetReservedRequest(){
        string    text = string.Empty;
        // Produces one line per request, as "type : quest ID", in list order.
        foreach( RequestInfo info in m_RequestList ){
            text += string.Concat( info.type.ToString(), " : ", info.quest.id, "\n" );
        }
        return text;
    }
}
