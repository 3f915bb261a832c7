/*
 * Holds the game's play data in a single registered instance, which the first constructor stores
 * in sm_this. Static properties forward to that instance's GDD status objects. Reset replaces most
 * of those objects, republishes three of them to GameDataCommon and clears the static timers;
 * SetupNewGame and SetupOnlineStart then fill in starting values. Save writes every part under
 * tagged keys between SaveData.BeginSave and EndSave, and Load reads them back using the stored
 * version string. Inventory limits live in a static array that status-card upgrades raise, and the
 * class also gathers the map destinations of active quests. Most static accessors read sm_this
 * without a null check, so the constructor must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Crypt;

//GDD組み込みまで.相当無理矢理変更してます
public class PlayDataManager
{
	/// <summary>
	/// State flags exposed through the static properties below. Reset clears the talk, equip and
	/// quest-menu flags but leaves both prologue flags and m_is_continue_update_equip as they are.
	/// </summary>
	private bool m_is_prologe;
	private bool m_is_prologe_clear;
	private bool m_is_runnning_talk_menu;
	private bool m_is_change_equip;
	private bool m_is_quest_status_change_menu;
	private bool m_is_continue_update_equip;
	/// <summary>
	/// Read and written only through EnableSave, whose accessors tolerate a missing instance;
	/// starts false.
	/// </summary>
	private bool m_enable_save;

	//========================================================================
	// GDD組み込みまでの.暫定処理
	//========================================================================
	private GDDFlagStatus        m_flag_status       = new GDDFlagStatus();
	/// <summary>
	/// These objects are created with the instance, but Reset replaces only flag, inventory (unless
	/// kept), player, dungeon, quest, generic-phase and achieve status. Network, setting, letter,
	/// friend and news data survive a Reset.
	/// </summary>
	private GDDInventoryStatus   m_inventory_status  = new GDDInventoryStatus();
	private GDDPlayerData        m_player_data       = new GDDPlayerData();
	private GDDDungeonStatus     m_dungeon_status    = new GDDDungeonStatus();
	private GDDQuestStatus       m_quest_status      = new GDDQuestStatus();
	private GDDNetworkSystemData m_net_sys_data      = new GDDNetworkSystemData();
	private GDDNetworkSystemDataSecondary m_net_sys_data_secondary = new GDDNetworkSystemDataSecondary();
	private GDDSettingData       m_setting_data      = new GDDSettingData();
	private GDDLetterStatus      m_letter_status     = new GDDLetterStatus();
	private GDDFriendStatus      m_friend_status     = new GDDFriendStatus();
	private GDDNewsStatus        m_news_status       = new GDDNewsStatus();
	private GDDGenericPhaseStatus m_generic_phase    = new GDDGenericPhaseStatus();
	private GDDAchieveStatus     m_achieve_status    = new GDDAchieveStatus();
	/// <summary>
	/// Starts true, and Reset sets it back to true rather than false.
	/// </summary>
	private bool                 m_is_enable_quest_update_request = true;
	/// <summary>
	/// Reset in the constructor and saved under the "[Prorogue]" tag in both NORMAL and
	/// PROROGUE_EDIT save modes.
	/// </summary>
	private CharaMakeData        m_pro_make_data     = default(CharaMakeData);

	/// <summary>
	/// Written as "[SaveVersion]" or "[ProrogueVersion]". HasSaveData treats an empty or null
	/// stored version as "no save", and Load passes the read string to each status loader.
	/// </summary>
	public static readonly string SAVE_VERSION = "1.00";


	//========================================================================
	// GDD組み込みに伴う暫定用の.Member・Property
	//========================================================================
	public static GDDFlagStatus	  FlagStatus       { get { return sm_this.m_flag_status; } }
	/// <summary>
	/// Each getter reads the field at call time. Because Reset assigns new objects, a reference a
	/// caller took before Reset keeps pointing at the old object.
	/// </summary>
	public static GDDInventoryStatus InventoryStatus  { get { return sm_this.m_inventory_status; } }
	public static GDDPlayerData      PlayerData       { get { return sm_this.m_player_data; } }
	public static GDDDungeonStatus   DungeonStatus    { get { return sm_this.m_dungeon_status; } }
	public static GDDQuestStatus     QuestStatus      { get { return sm_this.m_quest_status; } }
	public static GDDNetworkSystemData NetworkSystemData { get { return sm_this.m_net_sys_data; } }
	public static GDDNetworkSystemDataSecondary NetworkSystemDataSecondary { get { return sm_this.m_net_sys_data_secondary; } }
	public static GDDSettingData     SettingData      { get { return sm_this.m_setting_data; } }
	public static GDDLetterStatus    LetterStatus     { get { return sm_this.m_letter_status; } }
	public static GDDFriendStatus    FriendStatus     { get { return sm_this.m_friend_status; } }
	public static GDDNewsStatus      NewsStatus       { get { return sm_this.m_news_status; } }
	public static GDDGenericPhaseStatus GenericPhaseStatus { get { return sm_this.m_generic_phase; } }
	public static GDDAchieveStatus   AchieveStatus    { get { return sm_this.m_achieve_status; } }
	/// <summary>
	/// The only accessor that checks for a missing instance: it reads false and ignores writes when
	/// sm_this is null.
	/// </summary>
	public static bool EnableSave              { get { return sm_this != null ? sm_this.m_enable_save : false; }
												 set { if(sm_this != null) sm_this.m_enable_save = value; } }


	/// <summary>
	/// Set by the first constructor that finds it null. Every static accessor routes through it.
	/// </summary>
	static private PlayDataManager sm_this = null;
	public static PlayDataManager  Instance { get { return sm_this; } }
	/// <summary>
	/// Clearing the reference leaves the static limits, timers and purchase arrays untouched, and
	/// lets the next constructor register itself.
	/// </summary>
	public static void DeleteInstance() { sm_this = null; }


	//========================================================================
	// GDD暫定運用.GameDataManager版.設定部分アクセッサ
	//========================================================================
	public static GDDSettingData.AgeConfigType     AgeConfig              { get { return SettingData.AgeConfig; }
										    // The setting accessors forward to SettingData. Reset
										    // does not replace that object, so these values
										    // persist across a Reset and are written by
										    // Save_SettingData as well as by a NORMAL save.
										    set { SettingData.AgeConfig = value; } }

	public static GDDSettingData.GraphicConfigType GraphicConfig          { get { return SettingData.GraphicConfig; }
		                                    set { SettingData.GraphicConfig = value; } }

	public static float                 SoundBGM_Vol               { get { return SettingData.SoundBGM_Vol; }
											     set { SettingData.SoundBGM_Vol = value; } }

	public static float                 SoundSE_Vol                { get { return SettingData.SoundSE_Vol; }
											     set { SettingData.SoundSE_Vol = value; } }

	public static bool                 SysPrincessWord_Flag       { get { return SettingData.SysPrincessWord_Flag; }
											     set { SettingData.SysPrincessWord_Flag = value; } }

	public static bool                 SysGroundBossAutoRes_Flag  { get { return SettingData.SysGroundBossAutoRes_Flag; }
		                                    set { SettingData.SysGroundBossAutoRes_Flag = value; } }


	//========================================================================
	// インベントリ制限値
	//========================================================================
	private static Crypt.cArray<Crypt.cushort, ushort> c_inv_limit = new cArray<cushort, ushort>((int)INV_LIMIT.NUM);

	/// <summary>
	/// Indexes the static array by the enum value, which has four slots (NORMAL through
	/// BANK_EQUIP). Passing INV_LIMIT.NUM would be out of range. The array is shared and is never
	/// rebuilt by Reset.
	/// </summary>
	public static ushort GetInvLimit(INV_LIMIT _inv_limit)
	{
		return c_inv_limit[(int)_inv_limit];
	}

	/// <summary>
	/// Writes the value without comparison. UpgradeInvLimit is the path that only allows increases
	/// and also updates the inventory lists.
	/// </summary>
	public static void SetInvLimit(INV_LIMIT _inv_limit, ushort _limit_num)
	{
		c_inv_limit[(int)_inv_limit] = _limit_num;
	}

	//========================================================================
	// 状態フラグ
	//========================================================================
	public static bool IsPrologeFlg                { get { return sm_this.m_is_prologe; }
												     set { sm_this.m_is_prologe = value; } }

	/// <summary>
	/// Stored as "[Prorogue][Clear]" by a NORMAL save and restored by Load. The companion
	/// IsPrologeFlg is not saved, but while it is set it can block Save.
	/// </summary>
	public static bool IsPrologeClearFlg           { get { return sm_this.m_is_prologe_clear; }
												     set { sm_this.m_is_prologe_clear = value; } }

	public static bool IsRunningTalkEventFlg       { get { return sm_this.m_is_runnning_talk_menu; }
												     set { sm_this.m_is_runnning_talk_menu = value; } }

	public static bool IsChangeEquipFlg            { get { return sm_this.m_is_change_equip; }
												     set { sm_this.m_is_change_equip = value; } }

	public static bool IsQuestStatusChangeMenu     { get { return sm_this.m_is_quest_status_change_menu; }
												     set { sm_this.m_is_quest_status_change_menu = value; } }

	public static CharaMakeData ProrogueMakeData   { get { return sm_this.m_pro_make_data; }
												     set { sm_this.m_pro_make_data = value; } }

	/// <summary>
	/// Reset restores this to true.
	/// </summary>
	public static bool IsEnableQuestUpdateRequest  { get { return sm_this.m_is_enable_quest_update_request; }
												     set { sm_this.m_is_enable_quest_update_request = value; } }

	public static bool IsContinueUpdateEquip       { get { return sm_this.m_is_continue_update_equip; }
												     set { sm_this.m_is_continue_update_equip = value; } }

	/// <summary>
	/// When true, Save returns at once, and both setup methods skip setting the town BGM delay.
	/// </summary>
	public static bool IsJumpFesta                 { get { return DebugParam.IsJumpFesta; } }

	//--------------------------------------------------------------------------

	/// <summary>
	/// インスタンス
	/// </summary>
	/// <returns></returns>
	public PlayDataManager()
	{
		// Only the first instance registers. A later construction returns here with only field
		// initializers applied, and its Start does nothing because of the instance check there.
		if(sm_this != null) return;

		// インスタンス
		sm_this = this;

		// 初期化
		m_pro_make_data.Reset();
		// Make data and settings are reset first. ResetDataRef then hands the initial inventory,
		// flag and dungeon objects to GameDataCommon so both places share the same objects.
		m_setting_data.Reset();
		ResetDataRef();
	}

	/// <summary>
	/// 開始処理
	/// </summary>
	public void Start()
	{
		// Runs only on the registered instance. Reset is called with keep_inventory false, so
		// inventory and limits are rebuilt from status card 1.
		if(sm_this != this) return;

		Reset(true, false);
	}

	/// <summary>
	/// 共通参照を更新する
	/// </summary>
	private void ResetDataRef()
	{
		// GameDataCommon keeps its own references. This must be re-run whenever these three fields
		// get new objects, otherwise it would keep using the old ones; Reset calls it for that
		// reason.
		GameDataCommon.InventoryStatus = InventoryStatus;
		GameDataCommon.FlagStatus      = FlagStatus;
		GameDataCommon.DungeonStatus   = DungeonStatus;
	}


	// 日時
	public static DateTime[] m_date_time_array = new DateTime[4] {DateTime.MinValue,DateTime.MinValue,DateTime.MinValue,DateTime.MinValue,};

	//フェスティバル時間
	public static GDSCharaConfig.MONSTER_TYPE __FORTUNE_LUCKY_MONSTER = default(GDSCharaConfig.MONSTER_TYPE);
	/// <summary>
	/// Saved as two 32-bit halves of ToBinary by SaveMember and rebuilt by LoadMember. Reset sets
	/// it to tick 0.
	/// </summary>
	public static DateTime                    __FORTUNE_TIME = new DateTime();

	// メインメニューのレターの同期済みフラグ
	public static bool done_sync_letter_main_menu = true;

	//街機関の購入フラグ
	public static DateTime[] __TOWN_INSTITUTION_TIME_PURCHASE = new DateTime[5]; //適応期限
	/// <summary>
	/// Five-slot arrays that Reset replaces with all-false flags and default times. SaveMember does
	/// not write them.
	/// </summary>
	public static bool[]     __TOWN_INSTITUTION_IS_PURCHASE   = new bool[5];            //購入確認

	//--------------------------------------------------------------------------

	/// <summary>
	/// プレイデータをリセットする
	/// </summary>
	public static void Reset(bool _debug_start = false, bool _keep_inventory = false)
	{
		// データ初期化
		sm_this.m_flag_status      = new GDDFlagStatus();
		var is_keep_inv = (_keep_inventory && sm_this.m_inventory_status != null);//以前のインベントリを維持出来るか
		// With keep_inventory the existing inventory object stays, and one is created only if it
		// is null. Otherwise a fresh inventory replaces it.
		if(_keep_inventory)
		{
			if(sm_this.m_inventory_status == null)
				sm_this.m_inventory_status = new GDDInventoryStatus();
		}
		else 
			sm_this.m_inventory_status = new GDDInventoryStatus();
		// The remaining status objects are always replaced, whatever _keep_inventory is.
		sm_this.m_player_data      = new GDDPlayerData();
		sm_this.m_dungeon_status   = new GDDDungeonStatus();
		sm_this.m_quest_status     = new GDDQuestStatus();
		sm_this.m_generic_phase    = new GDDGenericPhaseStatus();
		sm_this.m_achieve_status   = new GDDAchieveStatus();
		// Must follow the replacements above so GameDataCommon sees the new inventory, flag and
		// dungeon objects.
		sm_this.ResetDataRef();
		__TOWN_INSTITUTION_IS_PURCHASE   = new bool[5];
		__TOWN_INSTITUTION_TIME_PURCHASE = new DateTime[5];
		__FORTUNE_LUCKY_MONSTER          = default(GDSCharaConfig.MONSTER_TYPE);
		__FORTUNE_TIME                   = new DateTime(0);
		// Rebuilt with DATE_TIME.NUM (4) default entries, so every boost time is earlier than any
		// real server time and GetNowBoostType reports NONE.
		m_date_time_array                = new DateTime[(int)DATE_TIME.NUM];
		sm_this.m_is_runnning_talk_menu = false;
		sm_this.m_is_change_equip       = false;
		sm_this.m_is_quest_status_change_menu = false;
		sm_this.m_is_enable_quest_update_request = true;
		// Called on the freshly created quest status so its list exists before anything reads it.
		sm_this.m_quest_status.CreateStatusList();
		// GetPlaceLockList returns this array. Before the first Reset it is the empty array from
		// the field initializer.
		sm_this.m_place_lock_list = new string[] { "pf01_0440", "pf01_0340", "pf01_0200", "pf01_0190" };

		// ボタン介入プログラムを除去
		ButtonInterruptManager.ClearEvent(null);

		// 戦闘のレジュームデータを除去
		BattleManager.ClearResumeData();

		// ステータスカードによるインベントリ制限値の更新
		NoticeBanner.ResetPlayOnceText();
		// Card level is set to 1 before the limit lookups below, which also read level 1 from the
		// config.
		PlayerData.StatusCard = 1;//getgoldsによるステータスカード更新とは.別で設定する。１～８
	
		//ActionCardは.ここでデフォ設定
		sm_this.m_inventory_status.AddDefaultActionCard();  	//スキル.初期値二種をセット
		// The default action cards above are added even when the inventory is kept. Only a full
		// reset clears bag extensions and takes the four limits from level 1. When keeping, the
		// static limits keep their earlier values.
		if(!_keep_inventory)
		{
			PlayerData.ResetBagExtend();
			SetInvLimit(INV_LIMIT.NORMAL      , (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.ConsumeHave));
			SetInvLimit(INV_LIMIT.BANK_NORMAL , (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.ConsumeCharge));
			SetInvLimit(INV_LIMIT.EQUIP       , (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.EquipHave));
			SetInvLimit(INV_LIMIT.BANK_EQUIP  , (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.EquipCharge));
			// Runs after all four SetInvLimit calls so the inventory picks up the new limits in
			// one pass.
			InventoryStatus.ReflectLimiNum();
		}

		// Writes through to SettingData, which survives Reset, so the Low setting stays until
		// changed.
		if (GameManager.IsSystemLowMemory() || !SystemInfo.supportsShadows)
		{
			GraphicConfig = GDDSettingData.GraphicConfigType.Low;
		}
	}

	/// <summary>
	/// 初期アイテムやデフォプレイデータをセットアップする
	/// ※モノ作りツールから出力したものを使用する場合は.出来れば別者化して
	/// 　このメソッドは.L編集出来ないような形に出来ると.安定のはず
	/// </summary>
	public static void SetupNewGame()
	{
		// Name, job and make data are read before the setup below and written back only when the
		// name is non-empty. With an empty name, whatever the player status holds after the item
		// and party setup stays.
		string _user_name            = PlayerData.PlayerStatus.Name;
		GameDataCommon.JOB _cur_job_id     = PlayerData.PlayerStatus.CurJobID;
		CharaMakeData _chara_make    = PlayerData.PlayerStatus.CharaMake;

		// ステータスカードによるインベントリ制限値の更新
		PlayerData.StatusCard = 1;
		// The same level-1 limit setup as a full Reset, repeated here so a new game starts from
		// base limits even if Reset kept the inventory.
		PlayerData.ResetBagExtend();
		SetInvLimit(INV_LIMIT.NORMAL     , (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.ConsumeHave));
		SetInvLimit(INV_LIMIT.BANK_NORMAL, (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.ConsumeCharge));
		SetInvLimit(INV_LIMIT.EQUIP      , (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.EquipHave));
		SetInvLimit(INV_LIMIT.BANK_EQUIP , (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.EquipCharge));
		InventoryStatus.ReflectLimiNum();

		// 所持アイテムを設定
		uint [] hold_ary = {
			20100011, 20,
			20100021, 20,
			20100041, 20,
			50200301,  1,	// ぼろい 服
			51100451,  1,	// ショートソード
			80000101,  1,
			80000201,  1,
			80000301,  1,
			80000401,  1,
			80000501,  1,
			80000601,  1,
			80000701,  1,
			80000801,  1,
		};
		// The array holds item id and count pairs, so the loop steps by 2 and the length must be
		// even. For example, i = 0 adds item hold_ary[0] with count hold_ary[1] = 20, and i = 6
		// adds hold_ary[6] with count 1.
		int hold_ary_length = hold_ary.Length;
		for(var i=0; i<hold_ary_length; i+=2)
		{
			InventoryStatus.AddItem(hold_ary[i+0], hold_ary[i+1], ADD_ITEM_ATTR_BIT.NONE);
		}

		// 初期パーティー加入オバケ
		PlayerData.PartyStatus[0] = PlayerData.CreateCharaStatus("レベルス", GameDataCommon.JOB.MAGE);
		// One companion was placed in slot 0 just above, so the party count is 1.
		PlayerData.PartyNum = 1;

		// プレイヤー
		if(!string.IsNullOrEmpty(_user_name))
		{
			PlayerData.PlayerStatus.Name = _user_name;
			PlayerData.PlayerStatus.CurJobID = _cur_job_id;
			PlayerData.PlayerStatus.CharaMake = _chara_make;
		}
		// Clears all three title slots.
		PlayerData.PlayerStatus.SetTitleID(new uint[] { 0, 0, 0});
		bool is_gender_female = PlayerData.PlayerStatus.CharaMake.GetGender() == GameDataCommon.GENDER.FEMALE;
		uint ini_body_id = 50200151; // ぶかぶか ロングスカート
		// The waist item depends on the gender in the make data restored above. The body and leg
		// items are the same for both genders.
		uint ini_waist_id = is_gender_female? 50300152u : 50300151u; // ぼろい パンツ・ ぼろい ズボン
		uint ini_leg_id = 50500151; // ぼろい ブーツ
		// The job is applied before equipping. Each SetEquip takes element 0 of the collection
		// AddItem returns as the item to equip.
		PlayerData.ChangeJob(PlayerData.PlayerStatus.CurJobID);
		PlayerData.SetEquip(GDDCharaStatus.EQUIUP_PARTS.BODY, InventoryStatus.AddItem(ini_body_id)[0]);
		PlayerData.SetEquip(GDDCharaStatus.EQUIUP_PARTS.WAIST, InventoryStatus.AddItem(ini_waist_id)[0]);
		PlayerData.SetEquip(GDDCharaStatus.EQUIUP_PARTS.LEG, InventoryStatus.AddItem(ini_leg_id)[0]);
		// Status is initialised after the job and equipment are in place.
		PlayerData.PlayerStatus.InitStatus(GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER);

		// スキルセット
		GDSCharaParam.CharaParam param = GameDataManager.CharaParam.SearchCharaParam(PlayerData.PlayerStatus.CurJobID);
		// The job stone is added only when the config has a parameter row for the current job.
		if(param != null)
		{
			InventoryStatus.AddItem(param.job_stone_id);
		}

		// Sets a fixed global bit flag identified by its CRC value.
		FlagStatus.SetGlobalBitFlagByCRC(2358087712u, true);

		// 最初に必要な手持ちマネー
		PlayerData.Money = 1000;

		// 年期初期化
		PlayerData.FairyCoinInfo.free_max = GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.Coin);
		// The piece cap is five times the free coin cap; for example, a level-1 Coin value of 10
		// gives 50.
		PlayerData.FairyPieceMax = (uint)((int)PlayerData.FairyCoinInfo.free_max * 5);
		PlayerData.FreeFairyCoin = 30; // 無料年期を払い戻し

		// マップ初期化
		PlayerData.CurFieldID     = 1u;
		// Current and last town are set to the same map and point, so "return to last town" leads
		// to the starting spot.
		PlayerData.CurMapID       = 1010100u;
		PlayerData.CurMapPoint    = "pf01_0010";
		PlayerData.CurTownSpot    = GDSTownConfig.SPOT_TYPE.NONE;
		PlayerData.LastTownID     = 1010100u;
		PlayerData.LastTownPoint  = "pf01_0010";
		// The BGM delay is only set outside the JumpFesta build.
		if (!DebugParam.IsJumpFesta) Town3Script.IsDelayBGM = true; // 起動から.最初のBGMDelay用

		// 初期化を決定
		FlagStatus.UpdateLocalFlag(true);
		// Local flags are refreshed with the final flag state before any running command scripts
		// are aborted.
		RunCmdScript.AbortAll();

		// 未読を初期化
		sm_this.m_letter_status.ResetRead();
		// Clearing the sync flag makes the main menu sync letters again. SaveMember stores this
		// flag as "[SyncLetter]".
		done_sync_letter_main_menu = false;
		LetterStatus.EnableSave = true;

		// 戦闘のレジュームデータを除去
		BattleManager.ClearResumeData();
	}


	/// <summary>
	/// オンライン起動した時のセットアップ
	/// </summary>
	public static void SetupOnlineStart()
	{
		// ステータスカードによるインベントリ制限値の更新
		PlayerData.StatusCard = 1;
		// Repeats the limit and map setup from SetupNewGame. It does not add items, party members,
		// money or player status, and it does not clear battle resume data.
		PlayerData.ResetBagExtend();
		SetInvLimit(INV_LIMIT.NORMAL, (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.ConsumeHave));
		SetInvLimit(INV_LIMIT.BANK_NORMAL, (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.ConsumeCharge));
		SetInvLimit(INV_LIMIT.EQUIP, (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.EquipHave));
		SetInvLimit(INV_LIMIT.BANK_EQUIP, (ushort)GameDataManager.StatusCardConfig.GetParam(1, GDSStatusCardConfig.ParamType.EquipCharge));
		InventoryStatus.ReflectLimiNum();

		// マップ初期化
		PlayerData.CurFieldID     = 1u;
		PlayerData.CurMapID       = 1010100u;
		PlayerData.CurMapPoint    = "pf01_0010";
		PlayerData.CurTownSpot    = GDSTownConfig.SPOT_TYPE.NONE;
		PlayerData.LastTownID     = 1010100u;
		PlayerData.LastTownPoint  = "pf01_0010";
		if (!DebugParam.IsJumpFesta) Town3Script.IsDelayBGM = true; // 起動から.最初のBGMDelay用

		// 初期化を決定
		FlagStatus.UpdateLocalFlag(true);
		RunCmdScript.AbortAll();

		// 未読を初期化
		sm_this.m_letter_status.ResetRead();
		done_sync_letter_main_menu = false;
		LetterStatus.EnableSave = true;
	}

	/// <summary>
	/// いま受けているクエストの目的地を取得する
	/// </summary>
	/// <returns></returns>
	public class QuestDestinationInfo
	{
		/// <summary>
		/// The arrays are parallel: story_dest_array[i] pairs with story_quest_array[i] (and the
		/// same for the other pair), because AddListQuestDistination adds a destination and its
		/// quest together.
		/// </summary>
		public uint[] story_dest_array;
		public uint[] other_dest_array;
		public uint[] story_quest_array;
		public uint[] other_quest_array;

		public QuestDestinationInfo()
		{
		}

		public uint StoryNextDest
		{
			// Returns the first story destination, or 0 when the array is null or empty.
			get { return story_dest_array != null && story_dest_array.Length > 0 ? story_dest_array[0] : 0; }
		}
	}

	/// <summary>
	/// Story destinations come from a single quest: the active child, or the parent when there is
	/// no child. Other destinations come from every non-story active quest. Duplicates are removed
	/// only within each list, so a map can appear in both.
	/// </summary>
	public static QuestDestinationInfo CurrentQuestDestInfo(bool _conv_base_id = true)
	{
		List<uint> story_dest_list = new List<uint>();
		List<uint> story_quest_list = new List<uint>();
		GDDQuestStatus.ActiveStatus act_sub_st = QuestStatus.ActiveStoryChild;
		if(act_sub_st == null) act_sub_st = QuestStatus.ActiveStoryParent;
		AddListQuestDistination(act_sub_st, ref story_dest_list, ref story_quest_list, _conv_base_id);
		
		List<uint> other_dest_list = new List<uint>();
		List<uint> other_quest_list = new List<uint>();
		foreach(var act_st in QuestStatus.ActiveStatusList)
		{
			// Skips null entries, entries without quest data and story quests, which were handled
			// above.
			if(act_st == null || act_st.Quest == null || act_st.Quest.category == GDSQuestConfig.CATEGORY.STORY) continue;
			AddListQuestDistination(act_st, ref other_dest_list, ref other_quest_list, _conv_base_id);
		}

		return new QuestDestinationInfo() {
			story_dest_array = story_dest_list.ToArray(), 
			other_dest_array = other_dest_list.ToArray(),
			story_quest_array = story_quest_list.ToArray(),
			other_quest_array = other_quest_list.ToArray(),
		};
	}

	static private int SortDestPriority(GDDQuestStatus.ActiveStatus _x, GDDQuestStatus.ActiveStatus _y)
	{
		if(_x == null || _y == null) return 0;
		return (int)(_x.quest_id - _y.quest_id);
	}

	/// <summary>
	/// Appends either the quest's report destination, once all key purposes are cleared and nothing
	/// remains to view, or one destination per uncleared purpose of the current phase. It returns
	/// early for a null status, a null list or a missing base status.
	/// </summary>
	static private void AddListQuestDistination(GDDQuestStatus.ActiveStatus _act_st, ref List<uint> _dest_list, ref List<uint> _quest_list, bool _conv_base_id)
	{
		if(_act_st == null || _dest_list == null) return;
		GDDQuestStatus.BaseStatus base_st = QuestStatus.GetBaseStatus(_act_st.Quest.id);
		if(base_st == null) return;
		// 全クリアしてるか
		bool is_all_clear = _act_st.IsClearCurKeyPurposeAll;
		// なおかつ、いますぐ報酬できるか
		if(is_all_clear)
		{
			// Even with every key purpose cleared, the quest counts as finished only if its
			// current phase has no viewable destinations left.
			GDSQuestConfig.QuestBase quest_base = GameDataManager.QuestConfig.SearchQuestConfig(_act_st.quest_id);
			if(quest_base != null)
			{
				int idx = quest_base.SearchPhaseIdx((byte)(_act_st.phase_no));
				uint[] able_dest_ary = QuestUtil.GetViewDestinationsID(_act_st.quest_id, false, quest_base.GetPhase(idx), true);
				// For example, if GetViewDestinationsID returns one id, is_all_clear becomes false
				// and the per-purpose branch runs. A null or empty result keeps it true.
				is_all_clear = able_dest_ary == null || !(able_dest_ary.Length > 0);
			}
		}

		// クリア済み...報酬目的地
		if(is_all_clear)
		{
			// The report map is converted to its base map id only when requested and the map
			// config has an entry for it.
			uint report_dest_id = QuestUtil.GetReportDestinationID(_act_st.quest_id);
			GDSMapConfig.MapBase map_base = GameDataManager.MapConfig.SearchMapBase(report_dest_id);
			if(map_base != null && _conv_base_id) report_dest_id = map_base.map_base_id;
			// Duplicates are checked by destination alone, so when a second quest reports to the
			// same map, its quest id is not recorded.
			if(!_dest_list.Contains(report_dest_id))
			{
				_dest_list.Add(report_dest_id);
				_quest_list.Add(_act_st.quest_id);
			}
		}
		// まだ、未クリアのとこがある
		else
		{
			// The phase comes from the saved base status PhaseNo, while the all-clear check above
			// used the active status phase_no.
			int phase_idx = _act_st.Quest.SearchPhaseIdx(base_st.PhaseNo);
			GDSQuestConfig.Phase phase = _act_st.Quest.GetPhase(phase_idx); if(phase == null) return;
			int purpose_num = _act_st.GetPurposeNum(); 
			for(int i = 0; i < purpose_num; ++i)
			{
				if(_act_st.GetPurposeClear(i)) continue;
				GDSQuestConfig.Purpose purpose_st = phase.GetPurpose(i);
				if(purpose_st == null) continue;
				uint dest_map_id = purpose_st.view_map_id;
				// With no view map, an OBTAIN purpose falls back to the map where its item is
				// obtained. For any other purpose type, the id stays 0 and can still be added
				// below.
				if(dest_map_id == 0 && purpose_st.type == GDSQuestConfig.PPS_TYPE.OBTAIN) 
				{
					GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(purpose_st.item_id);
					if(item_info != null && item_info.obtain_info != null)
					{
						dest_map_id = item_info.obtain_info.map_id;
					}
				}

				GDSMapConfig.MAP_TYPE map_type = GDSMapConfig.GetMapType(dest_map_id);
				// Only town, field and area maps are converted to their base id. Other map types
				// keep their raw id.
				if(map_type == GDSMapConfig.MAP_TYPE.TOWN || map_type == GDSMapConfig.MAP_TYPE.FIELD || map_type == GDSMapConfig.MAP_TYPE.AREA)
				{
					GDSMapConfig.MapBase map_base = GameDataManager.MapConfig.SearchMapBase(dest_map_id);
					if(map_base != null && _conv_base_id) dest_map_id = map_base.map_base_id;
				}

				// Same per-destination de-duplication as the report branch; here the quest id
				// comes from Quest.id.
				if(!_dest_list.Contains(dest_map_id))
				{
					_dest_list.Add(dest_map_id);
					_quest_list.Add(_act_st.Quest.id);
				}
			} // for
		}
	}

	/// <summary>
	/// 街に入れる場所の制限リストを取得
	/// </summary>
	/// <returns></returns>
	static public string[] GetPlaceLockList() { return sm_this.m_place_lock_list; }

	/// <summary>
	/// Empty until Reset fills it.
	/// </summary>
	private string[] m_place_lock_list = new string[0];

	/// <summary>
	/// The values index both c_inv_limit and PlayerData.BagExtendInfo.extend, and NUM gives the
	/// slot count (4). Note that EQUIP is 1 and BANK_NORMAL is 2.
	/// </summary>
	public enum INV_LIMIT
	{
		NORMAL = 0,
		EQUIP,
		BANK_NORMAL,
		BANK_EQUIP,
		NUM
	}

	// 任意の日時
	public enum DATE_TIME
	{
		/// <summary>
		/// Each value is an index into m_date_time_array and becomes the "[i]" prefix of its save
		/// keys, from "[0]" to "[3]".
		/// </summary>
		WARLOCK_COIN = 0,       // ワーロックコイン
		BOOST_MUSHROOM,         // 上昇茸
		WORLD_SHUFFLE,          // 世界シャッフル
		PRINCESS_CMD,           // プリンセスCMD
		NUM,
	}

	/// <summary>
	/// 日時をセットする(現状下記しか使ってない)
	/// ワーロックコイン...使用日時
	/// フェスティバル....発動日時
	/// プリンセスコマンド...配信予定日時
	/// </summary>
	/// <param name="_date_time"></param>
	public static void SetDateTime(DATE_TIME _date_time)
	{
		// Stores the device's current local time in the slot.
		m_date_time_array[(int)_date_time] = DateTime.Now;
	}
	/// <summary>
	/// 日時を取得する
	/// </summary>
	/// <param name="_date_time"></param>
	/// <returns></returns>
	public static DateTime GetDateTime(DATE_TIME _date_time)
	{
		return m_date_time_array[(int)_date_time];
	}

	public enum BOOST_TYPE
	{
		NONE = -1,
		WARLOCK_COIN = (int)(DATE_TIME.WARLOCK_COIN),
		BOOST_MUSHROOM = (int)(DATE_TIME.BOOST_MUSHROOM),
		PRINCESS_TALK = 2,
	}

	// いま使用している見た目エフェクトのタイプを取得
	public static BOOST_TYPE GetNowBoostType()
	{
		// Checked in priority order: if both the coin and the mushroom times lie after the
		// server's current time, WARLOCK_COIN is returned. A slot still at its default time never
		// counts as active.
		BOOST_TYPE result = BOOST_TYPE.NONE;
		if (GetDateTime(DATE_TIME.WARLOCK_COIN) > GameManager.NowServerTime) result = BOOST_TYPE.WARLOCK_COIN;
		else if (GetDateTime(DATE_TIME.BOOST_MUSHROOM) > GameManager.NowServerTime) result = BOOST_TYPE.BOOST_MUSHROOM;
		else if (GetDateTime(DATE_TIME.PRINCESS_CMD) > GameManager.NowServerTime) result = BOOST_TYPE.PRINCESS_TALK;

		return result;
	}
	
	//========================================================================
	// GDD組み込みに伴う.暫定保存読込処理
	//========================================================================
	/// <summary>
	/// カテゴリ保存 PlayDataManager内
	/// </summary>
	public static void SaveMember()
	{
		// Every key here sits under the "[PlayDataManager]" base tag and must match LoadMember key
		// for key.
		SaveData.PushBaseTag("[PlayDataManager]");

		//インベントリ最大値
		SaveData.SaveValueInt("[InvLimitNormal]", GetInvLimit(INV_LIMIT.NORMAL));
		SaveData.SaveValueInt("[InvLimitEquip]", GetInvLimit(INV_LIMIT.EQUIP));
		SaveData.SaveValueInt("[InvLimitBankNormal]", GetInvLimit(INV_LIMIT.BANK_NORMAL));
		SaveData.SaveValueInt("[InvLimitBankEquip]", GetInvLimit(INV_LIMIT.BANK_EQUIP));

		SaveData.SaveValueInt("[FortuneLucky]", (int)__FORTUNE_LUCKY_MONSTER);

		// ToBinary gives 64 bits, split into two uints. For example, 0x0000000100000002 saves H =
		// 1 and L = 2, and LoadMember rebuilds it as (1 << 32) + 2.
		long temp_long = __FORTUNE_TIME.ToBinary();
		SaveData.SaveValueUInt("[FortuneTime][H]", (uint)(temp_long >> 32));
		SaveData.SaveValueUInt("[FortuneTime][L]", (uint)temp_long);

		//日時
		for (int i = 0; i < (int)DATE_TIME.NUM; i++)
		{
			// Keys become "[0][DateTime][H]", "[0][DateTime][L]" and so on, one pair per DATE_TIME
			// slot.
			string str = "[" + i + "]";
			temp_long = m_date_time_array[i].ToBinary();
			SaveData.SaveValueUInt(str + "[DateTime][H]", (uint)(temp_long >> 32));
			SaveData.SaveValueUInt(str + "[DateTime][L]", (uint)temp_long);
		}

		// The flag is stored as 1 or 0. LoadMember treats any value above 0 as true.
		SaveData.SaveValueUInt("[SyncLetter]", (uint)(done_sync_letter_main_menu == true ? 1 : 0));
		SaveData.PopBaseTag();
	}
	
	//========================================================================
	// GDD組み込みに伴う.暫定保存読込処理
	//========================================================================
	public enum SAVE_MODE
	{
		NORMAL = 0,
		PROROGUE_EDIT = 1,
		PRE_LOAD = 2,
		CHARA = 3,//キャラメイクでセーブする時だけ.使用.ただ.恐らく新規ほうほうなら使用はしていない。
		ACHIVE= 4,//実績
	};
	/// <summary>
	/// ACHIVE mode skips the play-data block and saves only achievements. NORMAL saves both, and
	/// PROROGUE_EDIT, PRE_LOAD and CHARA run the play-data block only.
	/// </summary>
	public static void Save(SAVE_MODE _mode = PlayDataManager.SAVE_MODE.NORMAL, bool _need_flush = true)
	{
		// The JumpFesta build logs and writes nothing.
		if(IsJumpFesta) { Log.PrintSystem("!!![PlayDataManager]JumpFestaVersion is no Saving"); return; }
		
		// プロローグ強制途中終了状態では、セーブさせないように
		if(IsPrologeFlg)
		{
			// During the prologue, saving stops once the fixed quest's saved phase is above 6. If
			// that quest has no base status, the save continues.
			GDDQuestStatus.BaseStatus base_st = QuestStatus.GetBaseStatus(10300020u);
			if(base_st != null && base_st.PhaseNo > 6) return;
		}

		// セーブ
		Log.PrintSystem("[Execute Save] Start -----------------------------------" + DateTime.Now.ToString("HH:mm:ss.fff"));
		// Forces a full collection; GetTotalMemory(true) waits for collection to finish before the
		// save starts.
		GC.Collect();
		GC.GetTotalMemory(true);
		if(_mode != PlayDataManager.SAVE_MODE.ACHIVE)
		{
			// BeginSave receives true only for NORMAL mode.
			SaveData.BeginSave((_mode == SAVE_MODE.NORMAL));
			SavePlayData(_mode);
			SaveData.EndSave(_need_flush);
			// The reservation is cleared and the sync type reset only when flushing and no network
			// access is running. SaveSvSyncGameDataFlag below runs in either case.
			if(_need_flush && !NetTask.IsExitsAccess())
			{
				NetworkSystemData.saveReserve = false;
				NetworkSystemData.ResetSvGamedataSyncType();
			}
			NetworkSystemData.SaveSvSyncGameDataFlag(_need_flush); //通常保存とどうじに.スリープセーブの予約を解除する
		}

		//実績保存
		if(_mode == SAVE_MODE.NORMAL || _mode == SAVE_MODE.ACHIVE)
		{
			// Achievements are written for NORMAL and ACHIVE modes, after the play-data save if
			// there was one.
			AchieveStatus.Save();
		}

		Log.PrintSystem("[Execute Save] End -------------------------------------" + DateTime.Now.ToString("HH:mm:ss.fff"));
	
	}

	/// <summary>
	/// スリープ保存のセットアップ
	/// </summary>
	public static void SetupSaveOnSleep()
	{
		// Registers a callback that SaveData runs for OnSleep saves.
		SaveData.AddSaveEvent(()=>
			{
				SavePlayDataOnSleep();
			}, SaveData.SaveMask.OnSleep);
	}


	/// <summary>
	/// スリープ保存
	/// </summary>
	private static void SavePlayDataOnSleep()
	{
		// A sleep save writes only NetworkSystemData, and only when sleep saving is enabled and no
		// network access is running.
		if(SaveData.IsEnableSaveOnSleep() && !NetTask.IsExitsAccess())
		{
			// 不正防止セーブは行わない
			NetworkSystemData.saveReserve = false;
			NetworkSystemData.ResetSvGamedataSyncType();
			NetworkSystemData.Save();
		}
	}
	

	/// <summary>
	/// プレイデータをセーブする
	/// </summary>
	/// <param name="_mode">セーブモード</param>
	private static void SavePlayData(SAVE_MODE _mode = PlayDataManager.SAVE_MODE.NORMAL , bool _no_change = false)
	{
		// Starts from the root tag so that every following key path is absolute.
		SaveData.ResetBaseTag();

		if(_mode == SAVE_MODE.NORMAL)
		{
			// NORMAL first clears the common data, then writes the version, the manager's own
			// members and each status object.
			SaveData.Clear(SaveData.SaveType.Common, false);

			SaveData.SaveValueString("[SaveVersion]", SAVE_VERSION);

			SaveMember();
			sm_this.m_flag_status.Save();
			sm_this.m_inventory_status.Save();
			sm_this.m_player_data.Save();
			sm_this.m_dungeon_status.Save();
			sm_this.m_quest_status.Save();
			sm_this.m_setting_data.Save();
			sm_this.m_letter_status.Save();
			sm_this.m_news_status.Save();
			sm_this.m_generic_phase.Save();
			// The base tag is reset before each top-level key so "[Prorogue][Clear]" and the
			// "[Prorogue]" make data land at the paths Load reads after its own ResetBaseTag.
			SaveData.ResetBaseTag();
			SaveData.SaveValueBool("[Prorogue][Clear]", sm_this.m_is_prologe_clear);

			SaveData.ResetBaseTag();
			sm_this.m_pro_make_data.Save("[Prorogue]");

			// The battle state is saved only in NORMAL mode, matching Load, which reads it only in
			// NORMAL mode.
			BattleManager.SaveBattle(); // 戦闘途中のセーブ
		}
		else 
		{
			// PROROGUE_EDIT writes only "[ProrogueVersion]" and the make data, so
			// HasSaveData(true) reports true afterwards.
			if(_mode == SAVE_MODE.PROROGUE_EDIT)
			{
				SaveData.SaveValueString("[ProrogueVersion]", SAVE_VERSION);
				sm_this.m_pro_make_data.Save("[Prorogue]");
			}
		}
	}

	/// <summary>
	/// 設定データを保存
	/// </summary>
	public static void Save_SettingData()
	{
		// Remembers whether saving was enabled, forces it on for this write and turns it off again
		// afterwards if it was off before.
		bool is_auto_save = SaveData.IsEnableSave();

		// 保存
		SaveData.EnableSave(); // 「リエメロイデータ」からのセーブでも、ファイルに書き込みを許可（XBOX,PS3での対応）
		SaveData.BeginSave(false);
		SavePlayData_SettingData();
		SaveData.EndSave();

		// 保存設定を復旧
		if(!is_auto_save) SaveData.DisableSave();
	}
	/// <summary>
	/// Only the setting data is written; no version key is included.
	/// </summary>
	private static void SavePlayData_SettingData()
	{
		sm_this.m_setting_data.Save();
	}

	/// <summary>
	/// カテゴリ読込 PlayDataManager
	/// </summary>
	public static void LoadMember()
	{
		SaveData.PushBaseTag("[PlayDataManager]");

		//インベントリ最大値
		ushort _num_inv_normal		  = (ushort)SaveData.LoadValueInt("[InvLimitNormal]");
		// Each int is cast to ushort. A stored 0 becomes 50; for example, a save holding 0 for the
		// equipment limit loads as 50. The inventory lists are not refreshed here.
		ushort _num_inv_equip		  = (ushort)SaveData.LoadValueInt("[InvLimitEquip]");
		ushort _num_inv_bank_normal	  = (ushort)SaveData.LoadValueInt("[InvLimitBankNormal]");
		ushort _num_inv_bank_equip	  = (ushort)SaveData.LoadValueInt("[InvLimitBankEquip]");
		//該当無しは.50とする
		if(_num_inv_normal == 0)
		{
			_num_inv_normal = 50;
		}
		if ( _num_inv_equip == 0)
		{
			_num_inv_equip = 50;
		}
		if (_num_inv_bank_normal == 0)
		{
			_num_inv_bank_normal = 50;
		}
		if ( _num_inv_bank_equip == 0)
		{
			_num_inv_bank_equip = 50;
		}
		SetInvLimit(INV_LIMIT.NORMAL     , _num_inv_normal);
		SetInvLimit(INV_LIMIT.EQUIP      , _num_inv_equip);
		SetInvLimit(INV_LIMIT.BANK_NORMAL, _num_inv_bank_normal);
		SetInvLimit(INV_LIMIT.BANK_EQUIP , _num_inv_bank_equip);

		// Read back as an int and cast to the monster enum, mirroring the int cast in SaveMember.
		__FORTUNE_LUCKY_MONSTER = (GDSCharaConfig.MONSTER_TYPE)SaveData.LoadValueInt("[FortuneLucky]");

		uint temp_long_h        = SaveData.LoadValueUInt("[FortuneTime][H]");
		uint temp_long_l        = SaveData.LoadValueUInt("[FortuneTime][L]");
		// The high half is shifted back and the low half added; the low value fits in 32 bits, so
		// the sum equals the original 64-bit value.
		long temp_long          = ((long)temp_long_h << 32) + temp_long_l;
		__FORTUNE_TIME          = DateTime.FromBinary(temp_long);

		//日時
		for (int i = 0; i < (int)DATE_TIME.NUM; i++)
		{
			string str = "[" + i + "]";
			uint temp_long_h2 = (uint)SaveData.LoadValueUInt(str + "[DateTime][H]");
			uint temp_long_l2 = (uint)SaveData.LoadValueUInt(str + "[DateTime][L]");
			long temp_long3 = ((long)temp_long_h2 << 32) + temp_long_l2;
			// Each slot is rebuilt from its own H/L pair written by SaveMember.
			m_date_time_array[i] = DateTime.FromBinary(temp_long3);
		}

		uint temp_uint     = SaveData.LoadValueUInt("[SyncLetter]");
		done_sync_letter_main_menu = temp_uint > 0 ? true : false;
		SaveData.PopBaseTag();
	}

	/// <summary>
	/// セーブデータをロードする
	/// </summary>
	public static void Load(SAVE_MODE _mode = PlayDataManager.SAVE_MODE.NORMAL , bool _no_change = false)
	{
		// 必要かもしれないので.独自でPrepareLoadを叩くようにした
		SaveData.PrepareLoad();
		
		// Achievement building is marked as in progress before any play data loads, and cleared
		// only after AchieveStatus.Load below.
		if(_mode == SAVE_MODE.NORMAL || _mode == SAVE_MODE.ACHIVE)
		{
			AchieveStatus.IsBuilding = true;
		}

		// CHARA mode loads only the player pre-load, the inventory and the player data, in that
		// order.
		if(_mode == SAVE_MODE.CHARA)
		{
			string save_version     = LoadSaveVersion();
			sm_this.m_player_data.PreLoad(save_version);
			sm_this.m_inventory_status.Load(save_version);
			sm_this.m_player_data.Load(save_version);
		}
		else
		{
			if(_mode == SAVE_MODE.NORMAL || _mode == SAVE_MODE.PRE_LOAD)
			{
				// PlayerData.PreLoad runs before the inventory load, and the inventory load runs
				// before PlayerData.Load.
				string  save_version = LoadSaveVersion();
				LoadMember();
				FlagStatus.Load(save_version);
				PlayerData.PreLoad(save_version);
				InventoryStatus.Load(save_version);
				PlayerData.Load(save_version);
				DungeonStatus.Load(save_version);
				QuestStatus.Load(save_version);
				SettingData.Load();
				LetterStatus.Load();
				NewsStatus.Load();
				GenericPhaseStatus.Load(save_version);

				SaveData.ResetBaseTag();
				// Read after resetting the base tag, at the same path the NORMAL save writes it.
				sm_this.m_is_prologe_clear = SaveData.LoadValueBool("[Prorogue][Clear]");
				Log.PrintSystem("Load : [Prorogue][Clear] => " + IsPrologeClearFlg, Log.Level.Default);

				SaveData.ResetBaseTag();
				sm_this.m_pro_make_data.Load("[Prorogue]");

				// Local flags are refreshed only after all statuses are loaded.
				FlagStatus.UpdateLocalFlag(true);

				/*プロローグread_layout用.ヘラルディアフラグNGによる修正(現在はギメザでアクティブとするように調整)
				　-------
				　ヘラルディアに行く=S_851(2358087712) OFFがクリア済み(Global)
				　ギメザに行く=S_870(2907319296) ONがクリア済み(Global)
				　ところが・・
				　進捗表示とかは、Localで参照していて、Localではヘラルディアクリア時.SER_010(2542728416)がONになる
				*/
				if(FlagStatus.GetGlobalBitFlagByCRC(2907319296u, false) == false && FlagStatus.GetLocalBitFlagByCRC(2542728416u, false) == true)
				{
					// Sets the global flag when it is off while the related local flag is on, so
					// saves in that state load with the global flag set.
					FlagStatus.SetGlobalBitFlagByCRC(2907319296u, true);
				}
				if(_mode == SAVE_MODE.NORMAL)
				{
					// PRE_LOAD skips the battle resume; only a full NORMAL load restores it.
					BattleManager.LoadBattle(save_version);
				}

				// Runs last in this block, after flags, quests and battle state are in place.
				GameDataManager.FlagConfig.CalcRecoverFlag();
			}
		}


		//実績読込
		if(_mode == SAVE_MODE.NORMAL || _mode == SAVE_MODE.ACHIVE)
		{
			// Achievements load, building ends, and then the LOGIN purpose is checked against the
			// loaded state.
			AchieveStatus.Load();
			AchieveStatus.IsBuilding = false;

			//読込直後のクリア状態チェック
			AchieveStatus.CheckCompletePurpose(GDSAchieveConfig.ACHIEVE_PURPOSE.LOGIN);
		}
	}
	

	/// <summary>
	/// セーブデータがあるかを調べる
	/// </summary>
	/// <returns></returns>
	public static bool HasSaveData(bool _is_prorogue = false)
	{
		// A save counts as present when the version key reads non-empty. Passing true checks the
		// prologue version key instead.
		return !string.IsNullOrEmpty(LoadSaveVersion(_is_prorogue));
	}

	/// <summary>
	/// セーブデータのバージョンN.o
	/// </summary>
	/// <returns></returns>
	public static string LoadSaveVersion(bool _is_prorogue = false)
	{
		SaveData.ResetBaseTag();
		// Resets the base tag so the version key is read from the root, as SavePlayData writes it.
		return SaveData.LoadValueString(_is_prorogue ? "[ProrogueVersion]" : "[SaveVersion]");
	}
	
	/// <summary>
	/// 各インベントリ制限数を取得
	/// </summary>
	public static GDDInventoryStatus.INV_CATEGORY GetInvLimitCategory(INV_LIMIT _inv_limit)
	{
		// Maps each limit slot to the matching inventory category; INV_LIMIT.NUM gives NONE.
		switch(_inv_limit)
		{
		case INV_LIMIT.NORMAL:		return GDDInventoryStatus.INV_CATEGORY.NORMAL;
		case INV_LIMIT.EQUIP:		return GDDInventoryStatus.INV_CATEGORY.EQUIP;
		case INV_LIMIT.BANK_NORMAL:	return GDDInventoryStatus.INV_CATEGORY.BANK_NORMAL;
		case INV_LIMIT.BANK_EQUIP:	return GDDInventoryStatus.INV_CATEGORY.BANK_EQUIP;
		}
		return GDDInventoryStatus.INV_CATEGORY.NONE;
	}

	/// <summary>
	/// 各インベントリ制限数を増やす
	/// </summary>
	/// <param name="_num"></param>
	public static void UpgradeInvLimit(INV_LIMIT _inv_limit, ushort _num)
	{
		// Only increases are allowed. For example, with a limit of 50, a request of 60 is applied,
		// while a request of 50 or 40 logs and returns.
		if(_num <= GetInvLimit(_inv_limit))
		{
			Log.PrintSystem("UpgradeInvLimit downgrade error _num = " + _num + " inv_limit = " + GetInvLimit(_inv_limit));
			return;
		}

		// 制限数を増やす
		SetInvLimit(_inv_limit, _num);

		// カテゴリを選択
		GDDInventoryStatus.INV_CATEGORY inv_category = GetInvLimitCategory(_inv_limit);

		// リストを更新
		InventoryStatus.SetInvCategoryLimitNum(inv_category, _num);
		// Only the two carried categories get PushPossibleInvOver; bank limits update their lists
		// only.
		switch(_inv_limit)
		{
		case INV_LIMIT.NORMAL:
			InventoryStatus.PushPossibleInvOver(GDDInventoryStatus.INV_CATEGORY.NORMAL);
			break;

		case INV_LIMIT.EQUIP:
			InventoryStatus.PushPossibleInvOver(GDDInventoryStatus.INV_CATEGORY.EQUIP);
			break;
		}
	}

	/// <summary>
	/// ステータカードを上位のレベルに更新
	/// </summary>
	/// <param name="_status_card"></param>
	public static void UpgradeStatusCard(int _status_card)
	{
		// A lower card level returns without changes. The same level runs again, but the limits
		// then equal the current ones, so each UpgradeInvLimit call logs and keeps them.
		if(PlayerData.StatusCard > _status_card) return;
		PlayerData.StatusCard = _status_card;
		// Base values come from the card config, and each bag extension slot is then added. For
		// example, ConsumeHave 60 plus extend[NORMAL] 10 gives a normal limit of 70.
		int fay_max = GameDataManager.StatusCardConfig.GetParam(_status_card, GDSStatusCardConfig.ParamType.Coin);
		int nor_max = GameDataManager.StatusCardConfig.GetParam(_status_card, GDSStatusCardConfig.ParamType.ConsumeHave);
		int bank_nor_max = GameDataManager.StatusCardConfig.GetParam(_status_card, GDSStatusCardConfig.ParamType.ConsumeCharge);
		int equip_max = GameDataManager.StatusCardConfig.GetParam(_status_card, GDSStatusCardConfig.ParamType.EquipHave);
		int bank_equip_max = GameDataManager.StatusCardConfig.GetParam(_status_card, GDSStatusCardConfig.ParamType.EquipCharge);
		//
		// 拡張を含めた数に変更
		nor_max			+= (int)PlayerData.BagExtendInfo.extend[(int)INV_LIMIT.NORMAL];
		bank_nor_max	+= (int)PlayerData.BagExtendInfo.extend[(int)INV_LIMIT.BANK_NORMAL];
		equip_max		+= (int)PlayerData.BagExtendInfo.extend[(int)INV_LIMIT.EQUIP];
		bank_equip_max	+= (int)PlayerData.BagExtendInfo.extend[(int)INV_LIMIT.BANK_EQUIP];
		//
		PlayerData.FairyCoinInfo.free_max = fay_max;
		// Set directly, without an "only increase" check, unlike the inventory limits.
		PlayerData.FairyPieceMax          = (uint)((int)PlayerData.FairyCoinInfo.free_max * 5);
		// Each limit passes through UpgradeInvLimit, so a value that would not rise leaves that
		// limit as it is and logs.
		UpgradeInvLimit(PlayDataManager.INV_LIMIT.NORMAL, (ushort)nor_max);
		UpgradeInvLimit(PlayDataManager.INV_LIMIT.BANK_NORMAL, (ushort)bank_nor_max);
		UpgradeInvLimit(PlayDataManager.INV_LIMIT.EQUIP, (ushort)equip_max);
		UpgradeInvLimit(PlayDataManager.INV_LIMIT.BANK_EQUIP, (ushort)bank_equip_max);
	}
}
