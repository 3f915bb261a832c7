/*
 * Keeps the player's achievement counters (battle wins, kills per job, production, drops, hires,
 * gifts, town spots, dungeon clears) in Crypt wrapper types, along with a table of achievement
 * details whose rewards were claimed. When a game event happens, UpdateAchieve bumps the matching
 * counter, marks its category dirty in m_update_field, and then runs CheckCompletePurpose and
 * SetCompleteNoticeBannerMessage. Both of those rescan the achievement config through
 * IsAchievement, which compares GetAchieveDetailCompleteNum with GetAchieveDetailNeedNum. Save and
 * Load move the whole state through SaveData under "[Achieve]" tags. CreateDatasForClientContext
 * turns the dirty categories into server update fields and clears them, and while IsBuilding is
 * true no update or check runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RequestParam_common_update_field = Net.CommonAction.RequestParam_common_update_field;

/// <summary>
/// GameDataDefine側でのDefineクラス定義
/// </summary>
public class GDDAchieveStatus
{
	//##########################################################
	// セーブデータ
	//##########################################################
	[Flags]
	public enum UpdateField
	{
		/// <summary>
		/// Each member is a separate bit, so several categories can be OR-ed together; for example
		/// ForBattle | ForGetDrop is 3. A set bit means that group of counters changed since the
		/// last CreateDatasForClientContext call.
		/// </summary>
		None		= 0,

		ForBattle		= (1 << 0),
		ForGetDrop		= (1 << 1),
		ForProduction	= (1 << 2),
		ForFriendship	= (1 << 3),
		ForTownSpot		= (1 << 4),
		ForDungeon		= (1 << 5),
	}
	/// <summary>
	/// Collects dirty bits through SetUpdateFieldFlag. It is reset to None only at the end of
	/// CreateDatasForClientContext, so bits keep piling up across any number of UpdateAchieve calls
	/// until then.
	/// </summary>
	private UpdateField	m_update_field	= UpdateField.None;

	//--------------------
	public class ClearAchieveInfo
	{
		//プロパティ
		//############################
		public uint id
		{
			// One record per achievement detail in ClearAchieveTable, keyed by the same id. That
			// id comes from GDSAchieveConfig.GetServerAchieveID, and achieve_id and detail_id are
			// derived back from it by GDSAchieveConfig on each read instead of being stored.
			set { c_id.Value = value; }
			get { return c_id.Value; }
		}
		public uint achieve_id
		{
			get { return GDSAchieveConfig.GetAchieveID(id); }
		}
		public uint detail_id
		{
			get { return GDSAchieveConfig.GetDetailID(id); }
		}

		public bool is_get_reward
		{
			// Set to true by SetReciveRewardItem or restored by Load. Once true, the detail counts
			// as achieved and is skipped by completion checks and banners.
			set { c_is_get_reward.Value = value; }
			get { return c_is_get_reward.Value; }
		}

		//変数
		//############################
		private Crypt.cuint		c_id			= new Crypt.cuint(0);
		
		private Crypt.cbool		c_is_get_reward	= new Crypt.cbool(false);
	};

	/// <summary>
	/// Fixes the size of c_composition_num. A composition level n is stored at index n - 1, so only
	/// levels 1 to 3 have a slot.
	/// </summary>
	private const int		COMPOSITION_MAX	= 3;	//合成の最大回数
	/// <summary>
	/// Upper bound handed to Math.Min wherever UpdateAchieve adds an event count to a stored
	/// counter.
	/// </summary>
	private const uint		DEFAULT_MAX		= uint.MaxValue;

	//--------------------
	//変数
	//############################
	private bool										m_is_building						= false;
	
	// 戦闘勝利回数
	private Crypt.cuint									c_battle_win_num					= new Crypt.cuint( 0 );		// 戦闘勝利回数
	// ジョブ撃破モンスター数
	private Dictionary<GameDataCommon.JOB, Crypt.cuint>	c_job_monster_battle_num			= new Dictionary<GameDataCommon.JOB, Crypt.cuint>();
	// ジョブ討伐モンスター数
	private Dictionary<GameDataCommon.JOB, Crypt.cuint>	c_job_grandboss_battle_num			= new Dictionary<GameDataCommon.JOB, Crypt.cuint>();
	
	// 作製回数(プロダクション)
	private Crypt.cuint									c_merge_num							= new Crypt.cuint( 0 );		// ジャック通常回数
	/// <summary>
	/// One counter per composition level, read and written through the CompositionNum indexer as
	/// plain uint values.
	/// </summary>
	private Crypt.cArray<Crypt.cuint, uint>				c_composition_num					= new Crypt.cArray<Crypt.cuint, uint>( COMPOSITION_MAX );	// 合成回数
	
	// ダンジョン
	private Crypt.cuint									c_haunt_clear_num					= new Crypt.cuint( 0 );		// 遺跡クリア回数
	
	// ドロップ
	private Crypt.cuint									c_normal_drop_num					= new Crypt.cuint( 0 );		// 通常ドロップ
	private Crypt.cuint									c_rare_drop_num						= new Crypt.cuint( 0 );		// レアドロップ
	/// <summary>
	/// Each drop counter grows by the optional count argument of its UpdateAchieve case, defaulting
	/// to 1.
	/// </summary>
	private Crypt.cuint									c_srare_drop_num					= new Crypt.cuint( 0 );		// SRareドロップ
	
	// 仲間
	private Crypt.cuint									c_hire_team_num						= new Crypt.cuint( 0 );		// 雇ったパーティ数
	/// <summary>
	/// Unlike the other counters, this one is overwritten with an absolute count by HAVE_FRIEND_NUM
	/// rather than added to.
	/// </summary>
	private Crypt.cuint									c_friend_num						= new Crypt.cuint( 0 );		// 仲間の数
	private Crypt.cuint									c_send_present_num					= new Crypt.cuint( 0 );		// プレゼントを送った回数
	
	// 町スポット
	private Crypt.cuint									c_reward_num						= new Crypt.cuint( 0 );		// 報酬受け取り数
	private Crypt.cuint									c_turtle_race_num					= new Crypt.cuint( 0 );		// カメレース勝利数
	/// <summary>
	/// The three town-spot counters are sent together whenever ForTownSpot is dirty.
	/// </summary>
	private Crypt.cuint									c_fortune_num						= new Crypt.cuint( 0 );		// 運試し回数
	// 達成記録テーブル
	private Dictionary<uint, ClearAchieveInfo>			m_clear_achieve_info				= new Dictionary<uint, ClearAchieveInfo>();
	
	// 告知トップ画面
	private Crypt.cbool									c_has_complete_purpose				= new Crypt.cbool( false );		// 報酬を受け取れるフラグ
	/// <summary>
	/// Server ids (from GetServerAchieveID) of details already shown in a completion banner.
	/// SetCompleteNoticeBannerMessage checks this list so the same detail is not announced twice,
	/// and Save and Load persist it.
	/// </summary>
	private	List<uint>									m_banner_complete_purpose_list		= new List<uint>();				// 告知バナー表示告知達成項目リスト
	//--------------------
	//プロパティ
	//############################
	public	void	SetUpdateFieldFlag(UpdateField _field){ m_update_field |= _field;	}
	/// <summary>
	/// True from the first SetUpdateFieldFlag call until CreateDatasForClientContext resets the
	/// bits; for example, it turns true after a BATTLE_WIN update.
	/// </summary>
	public	bool	IsExistUpdateField(){return m_update_field != UpdateField.None;	}

	//--------------------
	public	Dictionary<GameDataCommon.JOB, Crypt.cuint> JobMonsterBattleNum
	{
		// The setter swaps in a whole dictionary. UpdateAchieve, Save, Load and
		// CreateDatasForClientContext all go through this property, so they work on whatever
		// dictionary was last assigned.
		set { c_job_monster_battle_num = value;	}
		get	{ return c_job_monster_battle_num;	}
	}
	
	//--------------------
	public	Dictionary<GameDataCommon.JOB, Crypt.cuint> JobGrandbossBattleNum
	{
		set { c_job_grandboss_battle_num = value;	}
		get	{ return c_job_grandboss_battle_num;	}
	}
	
	//--------------------
	public	uint BattleWinNum
	{
		set { c_battle_win_num.Value	= value;	}
		get	{ return c_battle_win_num.Value;	}
	}

	//--------------------
	public	uint MergeNum
	{
		set { c_merge_num.Value	= value;	}
		get	{ return c_merge_num.Value;	}
	}
	
	//--------------------
	public	Crypt.cArray<Crypt.cuint, uint> CompositionNum
	{
		// Load assigns a new array here, and its length follows the saved data rather than
		// COMPOSITION_MAX.
		set { c_composition_num = value;	}
		get{ return c_composition_num;	}
	}
	
	//--------------------
	public	uint HauntClearNum
	{
		set { c_haunt_clear_num.Value	= value;	}
		get	{ return c_haunt_clear_num.Value;	}
	}
	
	//--------------------
	public	uint NormalDropNum
	{
		set { c_normal_drop_num.Value	= value;	}
		get	{ return c_normal_drop_num.Value;	}
	}
	
	//--------------------
	public	uint RareDropNum
	{
		set { c_rare_drop_num.Value	= value;	}
		get	{ return c_rare_drop_num.Value;	}
	}
	
	//--------------------
	public	uint SrareDropNum
	{
		set { c_srare_drop_num.Value	= value;	}
		get	{ return c_srare_drop_num.Value;	}
	}

	//--------------------
	public	uint HirePartyNum
	{
		set { c_hire_team_num.Value	= value;	}
		get	{ return c_hire_team_num.Value;	}
	}

	//--------------------
	public	uint FriendNum
	{
		set { c_friend_num.Value	= value;	}
		get	{ return c_friend_num.Value;	}
	}

	//--------------------
	public	uint SendPresentNum
	{
		set { c_send_present_num.Value	= value;	}
		get	{ return c_send_present_num.Value;	}
	}

	//--------------------
	public	uint RewardNum
	{
		set { c_reward_num.Value	= value;	}
		get	{ return c_reward_num.Value;	}
	}
	
	//--------------------
	public	uint TurtleRaceNum
	{
		set { c_turtle_race_num.Value	= value;	}
		get	{ return c_turtle_race_num.Value;	}
	}
	
	//--------------------
	public	uint FortuneNum
	{
		set { c_fortune_num.Value	= value;	}
		get	{ return c_fortune_num.Value;	}
	}

	//--------------------
	public Dictionary<uint, ClearAchieveInfo> ClearAchieveTable
	{
		// Keyed by server achievement id. A missing key is treated the same as an unclaimed reward
		// by every lookup in this class.
		set { m_clear_achieve_info = value;	}
		get	{ return m_clear_achieve_info;	}
	}
	
	//--------------------
	public	bool	HasCompletePurpose
	{
		// Set true by CheckCompletePurpose when some unclaimed detail meets its target. It is
		// cleared only by a full recheck (purpose NONE) or by SetReciveRewardItem.
		set { c_has_complete_purpose.Value	= value;	}
		get	{ return c_has_complete_purpose.Value;	}
	}
	
	//--------------------
	public	bool	IsBuilding
	{
		// While true, UpdateAchieve does nothing and both detail number helpers return 0.
		set { m_is_building = value; }
		get { return m_is_building; }
	}

	//--------------------
	//関数
	//############################
	//達成記録更新
	public void UpdateAchieve( GDSAchieveConfig.ACHIEVE_PURPOSE _pps, params object[] _param )
	{
		// Bail out before anything changes, so events raised while building leave every counter
		// and flag untouched.
		if( IsBuilding ){ return; }
		bool is_achieve_update = false;
		
		// Each case either updates a counter stored here and sets its dirty bit, or only sets
		// is_achieve_update because that purpose's progress is read live from other game data when
		// checked.
		switch( _pps )
		{
		//  [1]	:	戦闘に勝利した
		case GDSAchieveConfig.ACHIEVE_PURPOSE.BATTLE_WIN:
			// Adds exactly one per call; any extra arguments are ignored.
			BattleWinNum ++;
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForBattle);
			break;
			
		//  [2][モンスターの種類]	:	モンスター別記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.MONSTER_TYPE_BATTLE_WIN:
			// No counter is kept here, because kills come from PlayerData.HuntEnemyNum. A recheck
			// is requested only if some MONSTER_TYPE_BATTLE_WIN achievement in the config uses
			// this monster type as its param.
			if( _param.Length >= 1 )
			{
				GDSCharaConfig.MONSTER_TYPE type = Common.Utility.StaticCast<GDSCharaConfig.MONSTER_TYPE>( _param[0] );
				foreach( GDSAchieveConfig.Achievement achieve in GameDataManager.AchieveConfig.AchievementList )
				{
					if( achieve.purpose != GDSAchieveConfig.ACHIEVE_PURPOSE.MONSTER_TYPE_BATTLE_WIN ){ continue; }
					if( achieve.param != (uint)type ){ continue; }
					is_achieve_update = true;
					break;
				}
			}
			break;
			
		//  [3][モンスターID]		:	モンスター別記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.MONSTER_BATTLE_WIN:
			// Searches the detail entries of MONSTER_BATTLE_WIN achievements for this monster id,
			// since here the id sits on the detail and not on the achievement.
			if( _param.Length >= 1 )
			{
				uint monster_id = Common.Utility.StaticCast<uint>( _param[0] );
				foreach( GDSAchieveConfig.Achievement achieve in GameDataManager.AchieveConfig.AchievementList )
				{
					if( achieve.purpose != GDSAchieveConfig.ACHIEVE_PURPOSE.MONSTER_BATTLE_WIN ){ continue; }
					if( achieve.detail_list == null ){ continue; }
					foreach( GDSAchieveConfig.AchieveDetail detail in achieve.detail_list )
					{
						if( detail.param != monster_id ){ continue; }
						is_achieve_update = true;
						break;
					}
					// Propagates the inner match outward so the scan stops at the first hit.
					if( is_achieve_update ){ break; }
				}
			}
			break;
			
		//  [10][ジョブ]	:	ジョブ別モンスター決着記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JOB_MONSTER_BATTLE_WIN:
			// The first argument is the job; an optional second argument is the count, defaulting
			// to 1. For example, a stored count of 5 with a count argument of 3 becomes 8.
			if( _param.Length >= 1 )
			{
				GameDataCommon.JOB monster_job = Common.Utility.StaticCast<GameDataCommon.JOB>( _param[0] );
				uint monster_job_num = (_param.Length >= 2) ? Common.Utility.StaticCast<uint>( _param[1] ) : 1;
				// Creates a zero entry first so the indexer read below cannot miss the key.
				if( JobMonsterBattleNum.ContainsKey( monster_job ) == false ){
					JobMonsterBattleNum.Add( monster_job, new Crypt.cuint( 0 ) );
				}
				uint monster_job_total = Math.Min( JobMonsterBattleNum[monster_job].Value + monster_job_num, DEFAULT_MAX );
				// Stores a fresh Crypt.cuint instead of assigning .Value on the existing one.
				JobMonsterBattleNum[monster_job] = new Crypt.cuint( monster_job_total );
				is_achieve_update = true;
				SetUpdateFieldFlag(UpdateField.ForBattle);
			}
			break;
			
		//  [11][ジョブ]	:	ジョブレベル記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JOB_LEVEL:
			// No counter is kept for this case; GetAchieveDetailCompleteNum reads the level from
			// PlayerStatus.JobLv. A recheck runs only when a job argument is supplied.
			if( _param.Length >= 1 )
			{
				GameDataCommon.JOB level_job = Common.Utility.StaticCast<GameDataCommon.JOB>( _param[0] );
				is_achieve_update = true;
			}
			break;
			
		//	[12][ジョブ]	:	ジョブグランドボス決着数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JOB_GRANDBOSS_BATTLE_WIN:
			// Same pattern as JOB_MONSTER_BATTLE_WIN, but it keeps its own dictionary.
			if( _param.Length >= 1 )
			{
				GameDataCommon.JOB boss_job = Common.Utility.StaticCast<GameDataCommon.JOB>( _param[0] );
				uint boss_job_num = (_param.Length >= 2) ? Common.Utility.StaticCast<uint>( _param[1] ) : 1;
				if( JobGrandbossBattleNum.ContainsKey( boss_job ) == false ){
					JobGrandbossBattleNum.Add( boss_job, new Crypt.cuint( 0 ) );
				}
				uint boss_job_total = Math.Min( JobGrandbossBattleNum[boss_job].Value + boss_job_num, DEFAULT_MAX );
				JobGrandbossBattleNum[boss_job] = new Crypt.cuint( boss_job_total );
				is_achieve_update = true;
				SetUpdateFieldFlag(UpdateField.ForBattle);
			}
			break;
			
		//	[13][タイプ]	:	生活スキル記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GATHER_LEVEL:
			// Gather and create levels are read from PlayerStatus when checked, so these two cases
			// only request a recheck when an argument is present.
			if( _param.Length >= 1 )
			{
				PickingManager.PickingType gather_type = Common.Utility.StaticCast<PickingManager.PickingType>( _param[0] );
				is_achieve_update = true;
			}
			break;
			
		//	[14][タイプ]	:	作製スキル記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.CREATE_LEVEL:
			if( _param.Length >= 1 )
			{
				PuzzleManager.MakeType make_type = Common.Utility.StaticCast<PuzzleManager.MakeType>( _param[0] );
				is_achieve_update = true;
			}
			break;
			
		//  [15]	:	ジャック作製(プロダクション)
		case GDSAchieveConfig.ACHIEVE_PURPOSE.MERGE:
			// Plain merges add one per call and mark production dirty.
			MergeNum ++;
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForProduction);
			break;
			
		//  [16][Lv]   :	合成回数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.COMPOSITION:
			// The argument is a 1-based level; level 2 goes to index 1. A level outside
			// 1..CompositionNum.Length counts nothing but still sets the dirty bit and requests a
			// recheck.
			if( _param.Length >= 1 )
			{
				uint comp_lv = Common.Utility.StaticCast<uint>( _param[0] );
				int comp_index = (int)comp_lv - 1;	// 添字合わせ
				if( 0 <= comp_index && comp_index < CompositionNum.Length )
				{
					// Read-modify-write through the cArray indexer, which hands out and takes
					// plain uint values.
					uint comp_num = CompositionNum[comp_index] + 1;
					CompositionNum[comp_index] = comp_num;
				}
				is_achieve_update = true;
				SetUpdateFieldFlag(UpdateField.ForProduction);
			}
			break;
			
		//	[17][カテゴリ]	:	武器カテゴリ別作製数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.CATEGORY_WEAPON_MERGE:
			// Weapon and armor category counts are summed from PlayerData.ProductNum when checked,
			// so both cases only request a recheck.
			is_achieve_update = true;
			break;
			
		//	[18][カテゴリ]	:	防具カテゴリ別作製数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.CATEGORY_ARMOR_MERGE:
			is_achieve_update = true;
			break;
			
		//	[19][ジャックid]	:	ジャック作製数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JACK_MERGE:
			// Jack production is read from ProductNum at check time. This case only needs an
			// argument to be present to request a recheck.
			if( _param.Length >= 1 )
			{
				uint jack_id = Common.Utility.StaticCast<uint>( _param[0] );
				is_achieve_update = true;
			}
			break;
			
		//  [20][未定タイプ]
		case GDSAchieveConfig.ACHIEVE_PURPOSE.UNKNOWN_20:
			// Requests a recheck only; the completion helpers decide this purpose from the detail
			// param alone.
			if( _param.Length >= 1 )
			{
				uint unknown_param = Common.Utility.StaticCast<uint>( _param[0] );
				is_achieve_update = true;
			}
			break;
			
		//  [21]		:	遺跡クリア記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAUNT_CLEAR:
			// Adds one per dungeon clear and marks ForDungeon dirty.
			HauntClearNum ++;
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForDungeon);
			break;
			
		//	[22][ジャックid]	:	遺跡報酬購入出現記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAUNT_BUY_JACK:
			// Requests a recheck only; rank clear state is read from PlayDataManager.DungeonStatus
			// at check time.
			is_achieve_update = true;
			break;
			
		//  [30]	:	通常ドロップ入手
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GET_NORMAL_DROP:
			// The optional first argument is the number of drops, defaulting to 1. For example,
			// NormalDropNum 10 with an argument of 4 becomes 14.
			uint normal_num = (_param.Length >= 1) ? Common.Utility.StaticCast<uint>( _param[0] ) : 1;
			NormalDropNum = Math.Min(NormalDropNum + normal_num, DEFAULT_MAX);
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForGetDrop);
			break;
			
		//  [31]	:	レアドロップ入手
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GET_RARE_DROP:
			uint rare_num = (_param.Length >= 1) ? Common.Utility.StaticCast<uint>( _param[0] ) : 1;
			RareDropNum = Math.Min(RareDropNum + rare_num, DEFAULT_MAX);
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForGetDrop);
			break;
			
		//  [32]	:	SRareドロップ入手
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GET_SRARE_DROP:
			uint srare_num = (_param.Length >= 1) ? Common.Utility.StaticCast<uint>( _param[0] ) : 1;
			SrareDropNum = Math.Min(SrareDropNum + srare_num, DEFAULT_MAX);
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForGetDrop);
			break;
			
		//  [40]	:	主人公レベル
		case GDSAchieveConfig.ACHIEVE_PURPOSE.FAME_LEVEL:
			// This case and the following ones through HAVE_IMPORTANT store nothing. Their
			// progress comes from player status, money, inventory aggregates or recipe data at
			// check time, so they only request a recheck.
			is_achieve_update = true;
			break;
			
		//  [41]	:	所持金
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_MONEY:
			is_achieve_update = true;
			break;
			
		//  [42][レアリティ]   :	オンスキルルーン取得数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_ON_SKILL_RUNE:
			is_achieve_update = true;
			break;
			
		//  [43][レアリティ]   :	オンアビリティルーン取得数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_ON_ABILITY_RUNE:
			is_achieve_update = true;
			break;
			
		//	[44]	 :	レシピ習得数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_RECIPE:
			is_achieve_update = true;
			break;
			
		//	[45]	:	重要アイテム所持数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_IMPORTANT:
			is_achieve_update = true;
			break;
			
		//  [60]	:	パーティを雇う
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HURE_PARTY:
			// The optional first argument is the number of parties hired, defaulting to 1. The
			// case marks ForFriendship dirty.
			uint hure_num = (_param.Length >= 1) ? Common.Utility.StaticCast<uint>( _param[0] ) : 1;
			HirePartyNum = Math.Min(HirePartyNum + hure_num, DEFAULT_MAX);
			 
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForFriendship);
			break;
			
		//  [61]	:	仲間の所持数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_FRIEND_NUM:
			if( _param.Length >= 1 )
			{
				// Overwrites FriendNum with the supplied total and sets no dirty bit. Without an
				// argument, nothing changes and no recheck runs.
				FriendNum = Common.Utility.StaticCast<uint>( _param[0] );
				is_achieve_update = true;
			}
			break;
			

		//  [62]	:	プレゼントをあげる
		case GDSAchieveConfig.ACHIEVE_PURPOSE.PRESENT_PRINCESS:
			// Gift count, with a default of 1 and ForFriendship marked dirty just like hires.
			uint present_num = (_param.Length >= 1) ? Common.Utility.StaticCast<uint>( _param[0] ) : 1;
			SendPresentNum = Math.Min(SendPresentNum + present_num, DEFAULT_MAX);
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForFriendship);
			break;
			
		//  [63]	:	姫蘇生したか
		case GDSAchieveConfig.ACHIEVE_PURPOSE.RESSURECTION_PRINCESS:
			// Revival state is counted from PrincessConfig and PlayerData at check time, so both
			// revival cases only request a recheck.
			is_achieve_update = true;
			break;
			
		//  [64]	:	王子蘇生したか
		case GDSAchieveConfig.ACHIEVE_PURPOSE.RESSURECTION_PRINCE:
			is_achieve_update = true;
			break;
			
		//  [80]	:	報酬受け取り
		case GDSAchieveConfig.ACHIEVE_PURPOSE.RECIVE_REWARD:
			// The three town-spot cases share one pattern: add the optional count (default 1), cap
			// it, and mark ForTownSpot dirty.
			uint reward_num = (_param.Length >= 1) ? Common.Utility.StaticCast<uint>( _param[0] ) : 1;
			RewardNum = Math.Min(RewardNum + reward_num, DEFAULT_MAX);
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForTownSpot);
			break;
			
		//  [81]	:	カメレース
		case GDSAchieveConfig.ACHIEVE_PURPOSE.TURTLE_RACE:
			uint trace_num = (_param.Length >= 1) ? Common.Utility.StaticCast<uint>( _param[0] ) : 1;
			TurtleRaceNum = Math.Min(TurtleRaceNum + trace_num, DEFAULT_MAX);
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForTownSpot);
			break;
			
		//  [82]	:	運試し
		case GDSAchieveConfig.ACHIEVE_PURPOSE.PLAY_FORTUNE:
			uint fortune_num = (_param.Length >= 1) ? Common.Utility.StaticCast<uint>( _param[0] ) : 1;
			FortuneNum = Math.Min(FortuneNum + fortune_num, DEFAULT_MAX);
			is_achieve_update = true;
			SetUpdateFieldFlag(UpdateField.ForTownSpot);
			break;

		}

		// 達成チェック
		if( is_achieve_update )
		{
			bool prev_update = HasCompletePurpose;	// 後でバナー表示をするか判断する
			// Both calls are limited to the purpose just updated. The first may raise
			// HasCompletePurpose, and the second may queue one banner for a newly completed
			// detail.
			CheckCompletePurpose( _pps );
			SetCompleteNoticeBannerMessage( _pps );
		}
	}

	//--------------------
	private uint GetAchieveDetailCompleteNum( GDSAchieveConfig.Achievement _achieve, GDSAchieveConfig.AchieveDetail _detail )
	{
		// Returns progress toward one detail, clamped to that detail's target so it never shows
		// more than the goal. It returns 0 for null input, while building, or for a purpose it
		// does not handle.
		if( _achieve == null ){ return 0; }
		if( _detail == null ){ return 0; }
		if( IsBuilding ){ return 0; }
		// A claimed detail reports its full target, so later drops in live values such as money do
		// not undo displayed completion.
		if( IsReciveRewardItem( _achieve.id, _detail.id ) )
		{
			// 報酬を受け取った場合は、必要数を完了数と同じとする
			return GetAchieveDetailNeedNum( _achieve, _detail );
		}
		
		switch( _achieve.purpose )
		{
		// [1]	:	戦闘勝利回数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.BATTLE_WIN:
			// Clamped by Math.Min; for example, 120 wins against a target of 100 report 100.
			return Math.Min( BattleWinNum, _detail.param );
		
		//  [2]	:	モンスター記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.MONSTER_TYPE_BATTLE_WIN:
			// Sums HuntEnemyNum over every hunted monster whose base type equals the achievement's
			// param. Monsters missing from CharaConfig are skipped.
			uint num = 0;
			GDSCharaConfig.MONSTER_TYPE m_type = (GDSCharaConfig.MONSTER_TYPE)_achieve.param;
			foreach( var hunt_enemy in PlayDataManager.PlayerData.HuntEnemyNum )
			{
				GDSCharaConfig.MonsterBase monster_base = GameDataManager.CharaConfig.SearchMonsterBase(hunt_enemy.Key);
				if( monster_base == null ){ continue; }
				if( monster_base.monster_type != m_type ){ continue; }
				num += hunt_enemy.Value.Value;
			}
			return Math.Min( num, _detail.param );
		//  [3]	:	モンスター討伐記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.MONSTER_BATTLE_WIN:
			// The detail param is a monster id. The result is 1 if that monster was defeated at
			// least once and 0 otherwise, matching a need of 1.
			uint monster_id = _detail.param;
			if( PlayDataManager.PlayerData.HuntEnemyNum.ContainsKey( monster_id ) )
			{
				return (PlayDataManager.PlayerData.HuntEnemyNum[monster_id].Value > 0) ? (uint)1 : 0;
			}
			return 0;
		
		// [10]	:	ジョブ撃破モンスター数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JOB_MONSTER_BATTLE_WIN:
			// The job comes from the achievement param, and a job never recorded reports 0.
			GameDataCommon.JOB job = (GameDataCommon.JOB)_achieve.param;
			if( JobMonsterBattleNum.ContainsKey( job ) ){ return Math.Min( JobMonsterBattleNum[job].Value, _detail.param ); }
			return 0;

		// [11]	:	ジョブレベル記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JOB_LEVEL:
			GameDataCommon.JOB job2 = (GameDataCommon.JOB)_achieve.param;
			// The job is mapped to a JobLv slot by GDDCharaStatus.GetJobIndex. An index outside
			// the array reports 0 instead of throwing.
			int job2_index = GDDCharaStatus.GetJobIndex( job2 );
			if( job2_index >= 0 && job2_index < PlayDataManager.PlayerData.PlayerStatus.JobLv.Length )
			{
				return Math.Min( PlayDataManager.PlayerData.PlayerStatus.JobLv[job2_index], _detail.param );
			}
			return 0;

		//	[12]	:	ジョブグランドボス討伐数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JOB_GRANDBOSS_BATTLE_WIN:
			GameDataCommon.JOB job3 = (GameDataCommon.JOB)_achieve.param;
			if( JobGrandbossBattleNum.ContainsKey( job3 ) ){ return Math.Min( JobGrandbossBattleNum[job3].Value, _detail.param ); }
			return 0;
			
		//	[13]	:	生活スキル記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GATHER_LEVEL:
			// The achievement param is cast to the gather type, and the result is the player's
			// current level clamped to the target.
			PickingManager.PickingType type = (PickingManager.PickingType)_achieve.param;
			return Math.Min( PlayDataManager.PlayerData.PlayerStatus.GetGatherLv( type ), _detail.param );

		//	[14]	:	作製スキル記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.CREATE_LEVEL:
			PuzzleManager.MakeType m_type2 = (PuzzleManager.MakeType)_achieve.param;
			return Math.Min( PlayDataManager.PlayerData.PlayerStatus.GetCreateLv( m_type2 ), _detail.param );
			
		//  [15]	:	ジャック作製(プロダクション)
		case GDSAchieveConfig.ACHIEVE_PURPOSE.MERGE:
		   return Math.Min( MergeNum, _detail.param );
		   
		//  [16][Lv]   :	合成回数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.COMPOSITION:
			// The achievement param is a 1-based composition level, shifted down by one to index
			// CompositionNum. Out-of-range levels report 0.
			int lv = (int)_achieve.param - 1;	// 添字合わせ
			if( 0 <= lv && lv < CompositionNum.Length ){ return Math.Min( CompositionNum[lv], _detail.param ); }
			return 0;

		//	[17][カテゴリ]	:	武器カテゴリ別作製数（空欄がトータル記録）
		case GDSAchieveConfig.ACHIEVE_PURPOSE.CATEGORY_WEAPON_MERGE:
			// Builds a fresh RECIPE_WEAPON aggregate on every call. It keeps only weapon-recipe
			// entries whose item type equals the achievement param and sums their ProductNum
			// counts by item id.
			uint weapon_num = 0;
			GDSItemConfig.TYPE weapon_type = (GDSItemConfig.TYPE)_achieve.param;
			GDDInventoryAggregate weapon_aggregate = new GDDInventoryAggregate();
			weapon_aggregate.Make(GDDInventoryAggregate.INVAGG_TYPE.RECIPE_WEAPON);
			foreach( GDDInventoryAggregate.Data data in weapon_aggregate.DataList )
			{
				if( data.item_info.item_ctgy != (uint)GDSItemConfig.CATEGORY.RECIPE_WEAPON ){ continue; }
				if( data.item_info.item_type != (uint)weapon_type ){ continue; }
				if( PlayDataManager.PlayerData.ProductNum.ContainsKey( (int)data.item_id ) )
				{
					weapon_num += (uint)PlayDataManager.PlayerData.ProductNum[(int)data.item_id].Value;
				}
			}
			return Math.Min( weapon_num, _detail.param );

		//	[18][カテゴリ]	:	防具カテゴリ別作製数（空欄がトータル記録）
		case GDSAchieveConfig.ACHIEVE_PURPOSE.CATEGORY_ARMOR_MERGE:
			// Same as the weapon case, but an achievement param of 0 skips the type filter and
			// totals every armor recipe.
			uint armor_num = 0;
			GDDInventoryAggregate armor_aggregate = new GDDInventoryAggregate();
			armor_aggregate.Make(GDDInventoryAggregate.INVAGG_TYPE.RECIPE_ARMOR);
			foreach( GDDInventoryAggregate.Data data in armor_aggregate.DataList )
			{
				if( data.item_info.item_ctgy != (uint)GDSItemConfig.CATEGORY.RECIPE_ARMOR ){ continue; }
				if( _achieve.param != 0 && data.item_info.item_type != _achieve.param ){ continue; }
				if( PlayDataManager.PlayerData.ProductNum.ContainsKey( (int)data.item_id ) )
				{
					armor_num += (uint)PlayDataManager.PlayerData.ProductNum[(int)data.item_id].Value;
				}
			}
			return Math.Min( armor_num, _detail.param );

		//	[19][ジャックid]	:	カテゴリごとの全ジャック作製数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JACK_MERGE:
			// The detail param is turned into a recipe id by GDSItemConfig.GetRecipeID. The result
			// is 1 once that recipe has been produced at least once.
			uint jack_detail = _detail.param;
			uint jack_id = GDSItemConfig.GetRecipeID( jack_detail );
			return ( PlayDataManager.PlayerData.ProductNum.ContainsKey( (int)jack_id ) ) ? ( ( PlayDataManager.PlayerData.ProductNum[(int)jack_id].Value > 0 )? (uint)1 : 0 ) : 0;

		//  [20][未定タイプ]	:	カテゴリごとの全ジャック作製数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.UNKNOWN_20:
			// Reports the detail param itself against a need of 1, so any param of 1 or more
			// counts as complete.
			return _detail.param;
			
		//  [21]		:	遺跡クリア記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAUNT_CLEAR:
			return Math.Min( HauntClearNum, _detail.param );
		
		//	[22][ジャックid]	:	遺跡報酬購入出現記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAUNT_BUY_JACK:
			// The achievement param selects the dungeon state and the detail param, truncated to a
			// byte, selects the rank. The result is 1 when that rank was cleared once, and 0 if
			// either lookup is null.
			uint h_jack_id = _achieve.param;
			byte h_rank = (byte)_detail.param;
			DungeonState dungeon_state = PlayDataManager.DungeonStatus.GetDungeonState( h_jack_id );
			if( dungeon_state != null )
			{
				DungeonState.Rank rank_state = dungeon_state.SearchRank( h_rank );
				if( rank_state != null )
				{
					return ( rank_state.IsClearedOnce ? (uint)1 : 0 );
				}
			}
			
			return 0;

		//  [30]	:	通常ドロップ入手
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GET_NORMAL_DROP:
			// Drop counters are compared directly against the detail target.
			return Math.Min( NormalDropNum, _detail.param );
		
		//  [31]	:	レアドロップ入手
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GET_RARE_DROP:
			return Math.Min( RareDropNum, _detail.param );
			
		//  [32]	:	SRareドロップ入手
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GET_SRARE_DROP:
			return Math.Min( SrareDropNum, _detail.param );

		//	[40]	:	主人公レベル
		case GDSAchieveConfig.ACHIEVE_PURPOSE.FAME_LEVEL:
			// The current fame level, clamped to the target.
			return Math.Min( PlayDataManager.PlayerData.PlayerStatus.FameLv, _detail.param );
		
		//  [41]	:	所持金
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_MONEY:
			// Money is cast to uint before clamping.
			return Math.Min( (uint)PlayDataManager.PlayerData.Money, _detail.param );
			
		//  [42][レアリティ]   :	オンスキルルーン取得数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_ON_SKILL_RUNE:
			// Counts entries of a fresh SKILL_RUNE aggregate that are RuneInfo and report
			// IsLearned. Every learned rune adds one.
			uint have_on_skill = 0;
			GDDInventoryAggregate skill_aggregate = new GDDInventoryAggregate();
			skill_aggregate.Make(GDDInventoryAggregate.INVAGG_TYPE.SKILL_RUNE);
			foreach( GDDInventoryAggregate.Data data in skill_aggregate.DataList )
			{
				GDSItemConfig.RuneInfo data_info = data.item_info as GDSItemConfig.RuneInfo;
				if( data_info == null ){ continue; }
				if( !data_info.IsLearned() ){ continue; }
				have_on_skill ++;
			}
			return Math.Min( have_on_skill, _detail.param );
		   
		//  [43][レアリティ]   :	オンアビリティルーン取得数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_ON_ABILITY_RUNE:
			// Same counting as skill runes, over the ABILITY_RUNE aggregate.
			uint have_on_ability = 0;
			GDDInventoryAggregate ability_aggregate = new GDDInventoryAggregate();
			ability_aggregate.Make(GDDInventoryAggregate.INVAGG_TYPE.ABILITY_RUNE);
			foreach( GDDInventoryAggregate.Data data in ability_aggregate.DataList )
			{
				GDSItemConfig.RuneInfo data_info = data.item_info as GDSItemConfig.RuneInfo;
				if( data_info == null ){ continue; }
				if( !data_info.IsLearned() ){ continue; }
				have_on_ability ++;
			}
			return Math.Min( have_on_ability, _detail.param );
			
		//	[44]	 :	レシピ習得数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_RECIPE:
			// Counts every entry of the RECIPE aggregate whose info is a RecipeInfo.
			uint have_recipe = 0;
			GDDInventoryAggregate recipe_all = new GDDInventoryAggregate();
			recipe_all.Make( GDDInventoryAggregate.INVAGG_TYPE.RECIPE );
			foreach( GDDInventoryAggregate.Data data in recipe_all.DataList )
			{
				GDSItemConfig.RecipeInfo data_recipe = data.item_info as GDSItemConfig.RecipeInfo;
				if( data_recipe == null ){ continue; }
				have_recipe ++;
			}
			return Math.Min( have_recipe, _detail.param );
			
		//	[45]	:	重要アイテム所持数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_IMPORTANT:
			// Counts only important items whose type is TOWN_PROOF; other important items are
			// ignored.
			uint have_import = 0;
			GDDInventoryAggregate import_all = new GDDInventoryAggregate();
			import_all.Make( GDDInventoryAggregate.INVAGG_TYPE.IMPORTANT );
			foreach( GDDInventoryAggregate.Data data in import_all.DataList )
			{
				GDSItemConfig.ImportantInfo data_import = data.item_info as GDSItemConfig.ImportantInfo;
				if( data_import == null ){ continue; }
				if( data_import.item_type == (uint)GDSItemConfig.TYPE.TOWN_PROOF )
				{
					have_import ++;
				}
			}
			return Math.Min( have_import, _detail.param );

		//	[60]	:	パーティを雇う
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HURE_PARTY:
			// Hire, friend and gift counters compare directly with the target.
			return Math.Min( HirePartyNum, _detail.param );
			
		//	[61]	:	仲間の所持数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_FRIEND_NUM:
			return Math.Min( FriendNum, _detail.param );
			
		//	[62]	:	プレゼントをあげる
		case GDSAchieveConfig.ACHIEVE_PURPOSE.PRESENT_PRINCESS:
			return Math.Min( SendPresentNum, _detail.param );
			
		//	[63]	:	姫蘇生したか
		case GDSAchieveConfig.ACHIEVE_PURPOSE.RESSURECTION_PRINCESS:
			// Counts PrincessConfig entries of type PRINCESS that PlayerData reports as revived.
			uint re_princess = 0;
			foreach( GDSPrincessConfig.Data config_data in GameDataManager.PrincessConfig.DataList )
			{
				if( config_data.type != GDSPrincessConfig.TYPE.PRINCESS ){ continue; }
				if( PlayDataManager.PlayerData.IsRevivedPrincess( config_data.id ) )
				{
					re_princess ++;
				}
			}
			return Math.Min( re_princess, _detail.param );
			
		//	[64]	:	王子蘇生したか
		case GDSAchieveConfig.ACHIEVE_PURPOSE.RESSURECTION_PRINCE:
			// Same as the princess count, restricted to entries of type PRINCE.
			uint re_prince = 0;
			foreach( GDSPrincessConfig.Data config_data in GameDataManager.PrincessConfig.DataList )
			{
				if( config_data.type != GDSPrincessConfig.TYPE.PRINCE ){ continue; }
				if( PlayDataManager.PlayerData.IsRevivedPrincess( config_data.id ) )
				{
					re_prince ++;
				}
			}
			return Math.Min( re_prince, _detail.param );

		//	[80]	:	報酬受け取り
		case GDSAchieveConfig.ACHIEVE_PURPOSE.RECIVE_REWARD:
			// Town-spot counters compare directly with the target.
			return Math.Min( RewardNum, _detail.param );
			
		//	[81]	:	カメレース
		case GDSAchieveConfig.ACHIEVE_PURPOSE.TURTLE_RACE:
			return Math.Min( TurtleRaceNum, _detail.param );
			
		//	[82]	:	運試し
		case GDSAchieveConfig.ACHIEVE_PURPOSE.PLAY_FORTUNE:
			return Math.Min( FortuneNum, _detail.param );
		}
		
		// Purposes not listed above report no progress.
		return 0;
	}

	//--------------------
	private uint GetAchieveDetailNeedNum( GDSAchieveConfig.Achievement _achieve, GDSAchieveConfig.AchieveDetail _detail )
	{
		// Returns the target for one detail. Most purposes use the detail param, while yes/no
		// purposes use 1. It returns 0 for null input or while building.
		if( _achieve == null ){ return 0; }
		if( _detail == null ){ return 0; }
		if( IsBuilding ){ return 0; }

		switch( _achieve.purpose )
		{
		// [1]	:	戦闘勝利回数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.BATTLE_WIN:
			return _detail.param;
		
		//  [2]	:	モンスター記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.MONSTER_TYPE_BATTLE_WIN:
			return _detail.param;
		//  [3]	:	モンスター討伐記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.MONSTER_BATTLE_WIN:
			// Monster-id progress is 0 or 1, so the target is 1.
			return 1;
		
		// [10]	:	ジョブ撃破モンスター数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JOB_MONSTER_BATTLE_WIN:
			return _detail.param;

		// [11]	:	ジョブレベル記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JOB_LEVEL:
			return _detail.param;
			
		//	[12]	:	ジョブグランドボス討伐数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JOB_GRANDBOSS_BATTLE_WIN:
			return _detail.param;
	
		//	[13]	:	生活スキル記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GATHER_LEVEL:
			return _detail.param;

		//	[14]	:	作製スキル記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.CREATE_LEVEL:
			return _detail.param;
			
		//  [15]	:	ジャック作製(プロダクション)
		case GDSAchieveConfig.ACHIEVE_PURPOSE.MERGE:
		   return _detail.param;
		   
		//  [16][Lv]   :	合成回数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.COMPOSITION:
			return _detail.param;

		//	[17][カテゴリ]	:	武器カテゴリ別作製数（空欄がトータル記録）
		case GDSAchieveConfig.ACHIEVE_PURPOSE.CATEGORY_WEAPON_MERGE:
			return _detail.param;

		//	[18][カテゴリ]	:	防具カテゴリ別作製数（空欄がトータル記録）
		case GDSAchieveConfig.ACHIEVE_PURPOSE.CATEGORY_ARMOR_MERGE:
			return _detail.param;

		//	[19][ジャックid]	:	カテゴリごとの全ジャック作製数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.JACK_MERGE:
			// Jack production progress is 0 or 1, so the target is 1.
			return 1;

		//  [20][未定タイプ]	:	カテゴリごとの全ジャック作製数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.UNKNOWN_20:
			// Paired with the completion value being the detail param itself.
			return 1;
			
		//  [21]		:	遺跡クリア記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAUNT_CLEAR:
			return _detail.param;
		
		//	[22][ジャックid]	:	遺跡報酬購入出現記録
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAUNT_BUY_JACK:
			// Rank clear progress is 0 or 1.
			return 1;

		//  [30]	:	通常ドロップ入手
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GET_NORMAL_DROP:
			return _detail.param;
		
		//  [31]	:	レアドロップ入手
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GET_RARE_DROP:
			return _detail.param;
			
		//  [32]	:	SRareドロップ入手
		case GDSAchieveConfig.ACHIEVE_PURPOSE.GET_SRARE_DROP:
			return _detail.param;

		//	[40]	:	主人公レベル
		case GDSAchieveConfig.ACHIEVE_PURPOSE.FAME_LEVEL:
			return _detail.param;
		
		//  [41]	:	所持金
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_MONEY:
			return _detail.param;
			
		//  [42][レアリティ]   :	オンスキルルーン取得数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_ON_SKILL_RUNE:
			return _detail.param;
		   
		//  [43][レアリティ]   :	オンアビリティルーン取得数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_ON_ABILITY_RUNE:
			return _detail.param;
			
		//	[44]	 :	レシピ習得数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_RECIPE:
			return _detail.param;
			
		//	[45]	:	重要アイテム所持数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_IMPORTANT:
			return _detail.param;

		//	[60]	:	パーティを雇う
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HURE_PARTY:
			return _detail.param;
			
		//	[61]	:	仲間の所持数
		case GDSAchieveConfig.ACHIEVE_PURPOSE.HAVE_FRIEND_NUM:
			return _detail.param;
			
		//	[62]	:	プレゼントをあげる
		case GDSAchieveConfig.ACHIEVE_PURPOSE.PRESENT_PRINCESS:
			return _detail.param;
			
		//	[63]	:	姫蘇生したか
		case GDSAchieveConfig.ACHIEVE_PURPOSE.RESSURECTION_PRINCESS:
			return _detail.param;
			
		//	[64]	:	王子蘇生したか
		case GDSAchieveConfig.ACHIEVE_PURPOSE.RESSURECTION_PRINCE:
			return _detail.param;

		//	[80]	:	報酬受け取り
		case GDSAchieveConfig.ACHIEVE_PURPOSE.RECIVE_REWARD:
			return _detail.param;
			
		//	[81]	: カメレース
		case GDSAchieveConfig.ACHIEVE_PURPOSE.TURTLE_RACE:
			return _detail.param;
			
		//	[82]	: 運試し
		case GDSAchieveConfig.ACHIEVE_PURPOSE.PLAY_FORTUNE:
			return _detail.param;
		}
		
		// Unlisted purposes get 0, which IsAchievement treats as achieved.
		return 0;
	}
	
	//--------------------
    // バナー表示項目リストに実績完了項目を登録（1つだけ）
	private void SetCompleteNoticeBannerMessage( GDSAchieveConfig.ACHIEVE_PURPOSE _pps = GDSAchieveConfig.ACHIEVE_PURPOSE.NONE )
	{
        // Queues at most one completion banner per call. It walks achievements in config order,
        // filtered to _pps unless _pps is NONE, and stops after the first detail it announces.
        foreach (GDSAchieveConfig.Achievement achieve in GameDataManager.AchieveConfig.AchievementList)
        {
            // With NONE every achievement is scanned; otherwise only those with a matching purpose
            // are.
            if (achieve.purpose != _pps && _pps != GDSAchieveConfig.ACHIEVE_PURPOSE.NONE)
            {
                continue;
            }
            if (achieve.detail_list == null) { continue; }

            uint complete_detail = 0;   // 完了詳細ID
            // 追加報酬などを考慮して、下から見る
            int count = achieve.detail_list.Length;
            // Walks details from last to first so the highest unclaimed completed detail is
            // announced. For example, with details 1 to 3 where 2 is met, detail 3 fails, then 2
            // is announced and the loop stops.
            for (int detail_index = count - 1; detail_index >= 0; detail_index--)
            {
                GDSAchieveConfig.AchieveDetail detail = achieve.detail_list[detail_index];
                if (detail == null) { continue; }
                uint db_id = GDSAchieveConfig.GetServerAchieveID(achieve.id, detail.id);
				// Details whose reward was already claimed are never announced.
				if( ClearAchieveTable.ContainsKey( db_id ) ){
					if (ClearAchieveTable[db_id].is_get_reward) { continue; }
				}

                // An already announced detail is not shown again. For
                // BANNER_MENU_SHOW_ONLY_COMPLETED achievements, meeting one also ends the scan of
                // that achievement; for others, earlier details are still checked.
                if( m_banner_complete_purpose_list.Contains( db_id ) )
                {
					// バナー表示項目リストに入っていれば、表示完了しているので終了
					if( achieve.icon_view == GDSAchieveConfig.ACHIEVE_ICON_VIEW.BANNER_MENU_SHOW_ONLY_COMPLETED ){ break; }
                }
                else
                {
                    // Passes false so the check rests on progress alone; claimed details were
                    // already skipped above.
                    if (IsAchievement(achieve.id, detail.id, false))
                    {
                        complete_detail = detail.id;
                        // Recorded before the banner is built, so a later call with the same state
                        // does not repeat it.
                        m_banner_complete_purpose_list.Add(db_id);
						break;
                    }
                }
            }

            // 見つかったら本文登録を行い終了
            if( complete_detail > 0 )
            {
                // 通知バナーデータ作成
                NoticeBanner.NoticeTextInfo notice_data = new NoticeBanner.NoticeTextInfo();

                // The system text "achieve_msg_notice" is the format, and the detail's own text
                // fills its first placeholder.
                string format = GameDataCommon.SystemText.SearchTextString("achieve_msg_notice");
                notice_data.text = string.Format( format, achieve.GetDetailText( complete_detail ) );
                
                // The banner plays this sound effect when it starts.
                int sound_id = GameDataManager.SoundData.SearchSEID("se_achieve_complete_msg");
                notice_data.start_se_id = sound_id;

                // 登録
                NoticeBanner.SetPlayOnceText( notice_data );
                // Stops after one banner, even if other achievements also have unannounced
                // completions.
                break;
            }
        }
	}

	//--------------------
    // 達成しているものがあるかチェック
	public void CheckCompletePurpose( GDSAchieveConfig.ACHIEVE_PURPOSE _pps = GDSAchieveConfig.ACHIEVE_PURPOSE.NONE )
	{
		// NONE means a full recheck, so the flag is cleared first and recomputed from every
		// achievement. With a specific purpose, the flag can only be raised, never cleared.
		if(    _pps == GDSAchieveConfig.ACHIEVE_PURPOSE.NONE )
		{
			HasCompletePurpose = false;
		}

		// すでに達成が検出されていたら、以降は判定しない
		if( HasCompletePurpose ){ return; }

		// Becomes true at the first unclaimed detail whose progress meets its target.
		bool is_update = false;	// 判定変更されたかどうか
		GDSAchieveConfig.ACHIEVE_PURPOSE purpose = _pps;
		// ターゲットが明示された場合は、ターゲットの判定を見る
		foreach( GDSAchieveConfig.Achievement achieve in GameDataManager.AchieveConfig.AchievementList )
		{
			// Skips null achievements and those without details, as well as achievements outside
			// the requested purpose.
			if( achieve == null || achieve.detail_list == null ){ continue; }
			if( achieve.purpose != _pps && _pps != GDSAchieveConfig.ACHIEVE_PURPOSE.NONE ){ continue; }
			foreach( GDSAchieveConfig.AchieveDetail detail in achieve.detail_list )
			{
				if( detail == null ){ continue; }
				uint db_id = GDSAchieveConfig.GetServerAchieveID( achieve.id, detail.id );

				// 報酬受取済みは判定しない
				bool is_clear = false;
				// Claimed details do not count, since a pending reward is what the flag reports.
				if( ClearAchieveTable.ContainsKey( db_id ) ){
					if( ClearAchieveTable[db_id].is_get_reward ){
						is_clear = true;
					}
				}
				if( is_clear ){ continue; }

				// 達成詳細を探す
				if( IsAchievement( achieve.id, detail.id, false ) )
				{
					// 達成見つかった
					is_update = true;
					purpose = achieve.purpose;
					break;
				}
			}
			// Stops the outer scan too, because one hit is enough to raise the flag.
			if( is_update ){ break; }
		}
		
		// 達成している項目が見つかったら、完了フラグを立てる
		if( is_update )
		{
			// Only raises the flag; when nothing is found, it keeps the value set above.
			HasCompletePurpose = true;
		}
	}
	
	//--------------------
    // 達成しているかどうか
    public bool IsAchievement( uint _achieve_id, uint _detail_id, bool _with_reward_get = true )
	{
		// Both configs must exist, or the detail is reported as not achieved.
		GDSAchieveConfig.Achievement achieve_config = GameDataManager.AchieveConfig.SearchAchievement( _achieve_id );
		GDSAchieveConfig.AchieveDetail detail_config = GameDataManager.AchieveConfig.SearchAchieveDetail( _achieve_id, _detail_id );
		if( achieve_config == null || detail_config == null ){ return false; }
		// The key comes from the detail config's id, so it matches the keys written by
		// SetReciveRewardItem.
		uint db_id = GDSAchieveConfig.GetServerAchieveID( _achieve_id, detail_config.id );
		
		// 報酬受取判定
		if( _with_reward_get ){
			// With _with_reward_get true, a claimed detail stays achieved even if live progress
			// later falls. For example, spending money below a HAVE_MONEY target still reports
			// true.
			if( ClearAchieveTable.ContainsKey( db_id ) ){
				if( ClearAchieveTable[db_id].is_get_reward ){
					return true;
				}
			}
		}
		
		// 達成率判定
		uint complete_num = GetAchieveDetailCompleteNum( achieve_config, detail_config );
		// Both helpers return 0 while IsBuilding, so need_num is 0 in that state and the next
		// check returns true.
		uint need_num = GetAchieveDetailNeedNum( achieve_config, detail_config );
		if( need_num == 0 ){
			// 設計値がおかしい場合は、達成を返しておく（「回復技を使う」などの判定は、やりようがない）
			return true;
		}
		
		// For example, progress 50 against a need of 50 reports achieved, and 49 does not.
		return complete_num >= need_num;
	}
	
	//--------------------
    // 次の達成項目
    public GDSAchieveConfig.AchieveDetail GetCurrentDetail( uint _achieve_id )
    {
		// Returns the first detail in config order that is not yet achieved, counting claimed ones
		// as achieved. It returns null when every detail is done or the config is missing.
		GDSAchieveConfig.Achievement achieve_config = GameDataManager.AchieveConfig.SearchAchievement( _achieve_id );
		if( achieve_config == null || achieve_config.detail_list == null ){ return null; }
        
        foreach( GDSAchieveConfig.AchieveDetail detail in achieve_config.detail_list )
        {
            if( IsAchievement( _achieve_id, detail.id ) == false )
            {
                return detail;
            }
        }

        return null;
    }

	//--------------------
    // 指定詳細の達成回数
    public uint GetDetailCompleteNum( uint _achieve_id, uint _detail_id )
    {
		// Public lookup by ids for the clamped progress value; it returns 0 when either config is
		// missing.
		GDSAchieveConfig.Achievement achieve_config = GameDataManager.AchieveConfig.SearchAchievement( _achieve_id );
		if( achieve_config == null ){ return 0; }
		GDSAchieveConfig.AchieveDetail detail_config = GameDataManager.AchieveConfig.SearchAchieveDetail( _achieve_id, _detail_id );
		if( detail_config == null ){ return 0; }
		return GetAchieveDetailCompleteNum( achieve_config, detail_config );
    }

	//--------------------
    // 指定詳細の目標回数
    public uint GetDetailNeedNum( uint _achieve_id, uint _detail_id )
    {
		// Public lookup by ids for the detail target; it returns 0 when either config is missing.
		GDSAchieveConfig.Achievement achieve_config = GameDataManager.AchieveConfig.SearchAchievement( _achieve_id );
		if( achieve_config == null ){ return 0; }
		GDSAchieveConfig.AchieveDetail detail_config = GameDataManager.AchieveConfig.SearchAchieveDetail( _achieve_id, _detail_id );
		if( detail_config == null ){ return 0; }
		return GetAchieveDetailNeedNum( achieve_config, detail_config );
    }
    
    //--------------------
    // 指定詳細の報酬受け取り済みか
    public bool IsReciveRewardItem( uint _achieve_id, uint _detail_id)
    {
        // True only when an entry exists and is marked claimed; ids never claimed report false.
        uint db_id = GDSAchieveConfig.GetServerAchieveID(_achieve_id, _detail_id);
        if (ClearAchieveTable.ContainsKey(db_id))
        {
            return ClearAchieveTable[db_id].is_get_reward;
        }

        return false;
    }
	
    //--------------------
    // 指定詳細の報酬を受け取る
    public void SetReciveRewardItem( uint _achieve_id, uint _detail_id)
    {
        // Creates the table entry on first claim, marks it claimed, and then rechecks every
        // purpose. The claimed detail may have been what raised HasCompletePurpose, and another
        // completion may now need a banner.
        uint db_id = GDSAchieveConfig.GetServerAchieveID(_achieve_id, _detail_id);
		if( ClearAchieveTable.ContainsKey( db_id ) == false ){
			ClearAchieveTable.Add( db_id, new ClearAchieveInfo(){ id = db_id } );
		}
        ClearAchieveTable[db_id].is_get_reward = true;
		
		// 最後に判定
		HasCompletePurpose = false;
		// Passing NONE makes this a full recheck over all achievements rather than one purpose.
		CheckCompletePurpose();
		SetCompleteNoticeBannerMessage();
    }

//--------------------
    //セーブ
    public void Save()
    {
        // Writes into the Achieve save type after clearing its previous contents. Keys are built
        // as "[Achieve]" plus a field tag, and Load must read the same keys in the same structure.
        SaveData.SetSaveType(SaveData.SaveType.Achieve);
        SaveData.Clear(SaveData.SaveType.Achieve, false);
        // Remembers whether saving was enabled so the state can be restored after EndSave.
        bool beginState = SaveData.IsEnableSave();

        SaveData.EnableSave();          //セーブ機能を有効化
        SaveData.BeginSave(false);      //自動的にタグを付ける

        string baseTag = "[Achieve]";

      int lp;
      // ジョブ撃破モンスター数
      lp = 0;
      SaveData.PushBaseTag(baseTag + "[JobMonsterBattleNum]");
      // The length is written first so Load knows how many indexed "[i]" entries follow.
      SaveData.SaveValueInt("[Length]", JobMonsterBattleNum.Count);
      foreach (KeyValuePair<GameDataCommon.JOB, Crypt.cuint> item in JobMonsterBattleNum)
      {
          // The index is only the position in dictionary enumeration; the job itself is stored
          // under "[Type]" as an int.
          string tag = "[" + lp + "]";
          SaveData.SaveValueInt(tag + "[Type]", (int)item.Key);
          SaveData.SaveValueUInt(tag + "[Num]", item.Value.Value);
          lp++;
      }
      SaveData.PopBaseTag();

      // ジョブ討伐モンスター数
      lp = 0;
      SaveData.PushBaseTag(baseTag + "[JobGrandbossBattleNum]");
      SaveData.SaveValueInt("[Length]", JobGrandbossBattleNum.Count);
      foreach (KeyValuePair<GameDataCommon.JOB, Crypt.cuint> item in JobGrandbossBattleNum)
      {
          string tag = "[" + lp + "]";
          SaveData.SaveValueInt(tag + "[Type]", (int)item.Key);
          SaveData.SaveValueUInt(tag + "[Num]", item.Value.Value);
          lp++;
      }
      SaveData.PopBaseTag();
      
      // 戦闘勝利回数
      SaveData.SaveValueUInt( baseTag + "[BattleWinNum]"	, BattleWinNum );		// 戦闘勝利回数

      // 作製回数(プロダクション)
      SaveData.SaveValueUInt( baseTag + "[MergeNum]"	, MergeNum );				// ジャック通常回数
      // The composition counters are stored as one uint array, whose length is restored on Load.
      SaveData.SaveValueUIntArray( baseTag + "[CompositionNum]", (uint[])CompositionNum );		// 合成回数

      // ダンジョン
      SaveData.SaveValueUInt( baseTag + "[HauntClearNum]"	, HauntClearNum );		// 遺跡クリア回数
      		  		  		  
      // ドロップ
      SaveData.SaveValueUInt( baseTag + "[NormalDropNum]"	, NormalDropNum );		// 通常ドロップ
      SaveData.SaveValueUInt( baseTag + "[RareDropNum]"	, RareDropNum );		// レアドロップ
      SaveData.SaveValueUInt( baseTag + "[SrareDropNum]"	, SrareDropNum );		// SRareドロップ
      		  		  		  
      // 仲間			  		  
      SaveData.SaveValueUInt( baseTag + "[HirePartyNum]"	, HirePartyNum );		// 雇ったパーティ数
      SaveData.SaveValueUInt( baseTag + "[FriendNum]"	, FriendNum );				// 仲間の数
      SaveData.SaveValueUInt( baseTag + "[SendPresentNum]"	, SendPresentNum );		// プレゼントを送った回数
      		  		  		  
      // 町スポット	  		  		  
      SaveData.SaveValueUInt( baseTag + "[RewardNum]"		, RewardNum );			// 報酬受け取り数
      SaveData.SaveValueUInt( baseTag + "[TurtleRaceNum]", TurtleRaceNum );			// カメレース勝利数
      SaveData.SaveValueUInt( baseTag + "[FortuneNum]"	, FortuneNum );				// 運試し回数

      // 達成記録テーブル
      lp = 0;
      SaveData.PushBaseTag(baseTag + "[ClearAchieveTable]");
      SaveData.SaveValueInt("[Length]", ClearAchieveTable.Count);
      foreach (KeyValuePair<uint, ClearAchieveInfo> item in ClearAchieveTable)
      {
          string tag = "[" + lp + "]";
          SaveData.SaveValueUInt(tag + "[ID]", item.Key);
          // Only the server id and the claimed flag are saved; achieve_id and detail_id are
          // derived again from the id.
          SaveData.SaveValueBool(tag + "[Get]", item.Value.is_get_reward);
          lp++;
      }
      SaveData.PopBaseTag();

      // 告知トップ画面
      SaveData.SaveValueBool( baseTag + "[HasCompletePurpose]"	, HasCompletePurpose );		// 報酬を受け取れるフラグ

      // バナー告知表示項目
      lp = 0;
      SaveData.PushBaseTag(baseTag + "[BannerAchieveList]");
      // Banner ids are saved in list order under "[BannerAchieveList]".
      SaveData.SaveValueInt("[Length]", m_banner_complete_purpose_list.Count);
      foreach ( uint achieve_id in m_banner_complete_purpose_list )
      {
          string tag = "[" + lp + "]";
          SaveData.SaveValueUInt(tag + "[ID]", achieve_id );
          lp++;
      }
      SaveData.PopBaseTag();

      // Closes the save block opened by BeginSave.
      SaveData.EndSave(true);
        
        if (beginState == false)
        {
            // Turns saving back off only if it was off before this call.
            SaveData.DisableSave();
        }
        
        // Drops the Achieve save type so later SaveData calls are not written into it.
        SaveData.ResetSaveType();
    }

    //ロード
  public void Load()
  {
      SaveData.ResetBaseTag();//うっかり変なタグがついてないか確認
      SaveData.SetSaveType(SaveData.SaveType.Achieve);

      // Load must follow this same tag layout, so a key renamed here also has to change there.
      SaveData.PrepareLoad();

      string baseTag = "[Achieve]";

      int loadLength;
      int lp;
      // Each collection is cleared before reading so no stale entries survive. For a job saved
      // twice, the first value wins.
      JobMonsterBattleNum.Clear();
      SaveData.PushBaseTag(baseTag + "[JobMonsterBattleNum]");
      loadLength = SaveData.LoadValueInt("[Length]");
      for (lp = 0; lp < loadLength; ++lp)
      {
          string tag = "[" + lp + "]";
          // The job is stored as an int and cast straight back to the enum.
          GameDataCommon.JOB job = (GameDataCommon.JOB)SaveData.LoadValueInt(tag + "[Type]");
          uint num = SaveData.LoadValueUInt(tag + "[Num]");
          if( JobMonsterBattleNum.ContainsKey( job ) == false ){
              JobMonsterBattleNum.Add(job, new Crypt.cuint(num));
          }
      }
      SaveData.PopBaseTag();

      JobGrandbossBattleNum.Clear();
      SaveData.PushBaseTag(baseTag + "[JobGrandbossBattleNum]");
      loadLength = SaveData.LoadValueInt("[Length]");
      for (lp = 0; lp < loadLength; ++lp)
      {
          string tag = "[" + lp + "]";
          GameDataCommon.JOB job = (GameDataCommon.JOB)SaveData.LoadValueInt(tag + "[Type]");
          uint num = SaveData.LoadValueUInt(tag + "[Num]");
          if (JobGrandbossBattleNum.ContainsKey(job) == false)
          {
              JobGrandbossBattleNum.Add(job, new Crypt.cuint(num));
          }
      }
      SaveData.PopBaseTag();
      
      // 戦闘勝利回数
      BattleWinNum = SaveData.LoadValueUInt( baseTag + "[BattleWinNum]" );		// 戦闘勝利回数

      // 作製回数(プロダクション)
      MergeNum = SaveData.LoadValueUInt( baseTag + "[MergeNum]" );				// ジャック通常回数
      // When no array was saved, a zeroed array of COMPOSITION_MAX slots is used. Otherwise the
      // saved values are taken with whatever length they had.
      uint[] composition = SaveData.LoadValueUIntArray( baseTag + "[CompositionNum]" );			// 合成回数
      if( composition == null )
      {
          CompositionNum = new Crypt.cArray<Crypt.cuint, uint>( COMPOSITION_MAX  );
      }
      else
      {
          CompositionNum = new Crypt.cArray<Crypt.cuint, uint>( composition );
      }

      // ダンジョン
      HauntClearNum = SaveData.LoadValueUInt( baseTag + "[HauntClearNum]" );		// 遺跡クリア回数
      		  		  		  
      // ドロップ	  		  		  
      NormalDropNum = SaveData.LoadValueUInt( baseTag + "[NormalDropNum]" );		// 通常ドロップ
      RareDropNum = SaveData.LoadValueUInt( baseTag + "[RareDropNum]" );			// レアドロップ
      SrareDropNum = SaveData.LoadValueUInt( baseTag + "[SrareDropNum]" );			// SRareドロップ
      		  		  		  
      // 仲間			  		  
      HirePartyNum = SaveData.LoadValueUInt( baseTag + "[HirePartyNum]" );			// 雇ったパーティ数
      FriendNum = SaveData.LoadValueUInt( baseTag + "[FriendNum]" );				// 仲間の数
      SendPresentNum = SaveData.LoadValueUInt( baseTag + "[SendPresentNum]" );		// プレゼントを送った回数

      // 町スポット
      RewardNum = SaveData.LoadValueUInt( baseTag + "[RewardNum]" );			// 報酬受け取り数
      TurtleRaceNum = SaveData.LoadValueUInt( baseTag + "[TurtleRaceNum]" );	// カメレース勝利数
      FortuneNum = SaveData.LoadValueUInt( baseTag + "[FortuneNum]" );			// 運試し回数

      // 達成記録テーブル
      ClearAchieveTable.Clear();
      // Reads the claimed-reward table with the same "[Length]" and "[i][ID]"/"[i][Get]" layout
      // Save wrote.
      SaveData.PushBaseTag( baseTag + "[ClearAchieveTable]" );
      loadLength = SaveData.LoadValueInt( "[Length]" );
      for( lp = 0; lp < loadLength; ++lp )
      {
          string tag = "[" + lp + "]";
          uint id = SaveData.LoadValueUInt( tag + "[ID]" );
          bool get_reward = SaveData.LoadValueBool(tag + "[Get]");
          ClearAchieveInfo info = new ClearAchieveInfo();
          // Repeated ids are ignored, so the first saved record for an id is kept.
          if (!ClearAchieveTable.ContainsKey(id))
          {
              info.id = id;
              info.is_get_reward = get_reward;
              ClearAchieveTable.Add(id, info);
          }
      }
      SaveData.PopBaseTag();

      // 告知トップ画面
      HasCompletePurpose = SaveData.LoadValueBool( baseTag + "[HasCompletePurpose]" );		// 報酬を受け取れるフラグ

      // バナー告知表示項目
      m_banner_complete_purpose_list.Clear();
      SaveData.PushBaseTag(baseTag + "[BannerAchieveList]");
      // Rebuilds the announced-banner list, dropping repeated ids.
      loadLength = SaveData.LoadValueInt("[Length]");
      for (lp = 0; lp < loadLength; ++lp)
      {
          string tag = "[" + lp + "]";
          uint achieve_id = SaveData.LoadValueUInt( tag + "[ID]" );
          if( m_banner_complete_purpose_list.Contains( achieve_id ) == false )
          {
              m_banner_complete_purpose_list.Add( achieve_id );
          }
      }
      SaveData.PopBaseTag();

      // Releases the Achieve save type once every field has been read.
      SaveData.ResetSaveType();
  }

	//--------------------
    // 実績状態を反映
    public void Flush()
    {
        // Hands persistence to PlayDataManager.Save in its ACHIVE mode with a true flag, rather
        // than calling Save here directly.
        PlayDataManager.Save( PlayDataManager.SAVE_MODE.ACHIVE, true );
    }
    
	//--------------------
    // ユーザー別端末状態を送信用データとして取り出す
    private static bool s_send_device_info	= false;
	/// <summary>
	/// Builds the update-field list for the dirty categories only and then clears the dirty bits.
	/// On the first call in the process, it also appends the device model and OS once, tracked by
	/// the static s_send_device_info.
	/// </summary>
	public RequestParam_common_update_field.Datas[] CreateDatasForClientContext()
	{
		List<RequestParam_common_update_field.Datas> datas = new List<RequestParam_common_update_field.Datas>();

		// Indexed by the JOB value cast to int to form the field suffix; for example, index 2
		// gives "mage".
		string[] job_str_conv = {"none", "soldier", "mage", "thief", "bard"};

		//	シリアライズされたデータでは今のところ扱わずに
		//	UPDATE_FIELDを使用しクライアントコンテキストに専用のテーブルを用意して送る

		if(( m_update_field & UpdateField.ForBattle ) != UpdateField.None ){
			// Sends one field per job that has an entry, named like "defenemy_job.soldier", after
			// the shared prefix is added.
			foreach( GameDataCommon.JOB job in JobMonsterBattleNum.Keys ){		// ジョブ撃破モンスター数
				SetClientContextData( ref datas, "defenemy_job."+job_str_conv[(int)job] , JobMonsterBattleNum[job].Value );
			}
			

			// The grand-boss counts follow the same naming with "defgboss_job.".
			foreach( GameDataCommon.JOB job in JobGrandbossBattleNum.Keys ){	// ジョブ討伐モンスター数
				SetClientContextData( ref datas, "defgboss_job."+job_str_conv[(int)job], JobGrandbossBattleNum[job].Value );
			}
			
			// 戦闘勝利回数
			SetClientContextData( ref datas, "battle_win_num", BattleWinNum );		// 戦闘勝利回数
		}
		
		if(( m_update_field & UpdateField.ForGetDrop ) != UpdateField.None ){
			// ドロップ
			SetClientContextData( ref datas, "drop_normal", NormalDropNum );		// 通常ドロップ
			// All three drop counters are sent together whenever any drop changed.
			SetClientContextData( ref datas, "drop_rare", RareDropNum );			// レアドロップ
			SetClientContextData( ref datas, "drop_srare", SrareDropNum );			// SRareドロップ
		}
		if(( m_update_field & UpdateField.ForProduction ) != UpdateField.None ){
			// 作製回数(プロダクション)
			
			SetClientContextData( ref datas, "merge_num", MergeNum );				// ジャック通常回数
			// Sends "prod_lv1" to "prod_lv3" from indices 0 to 2, along with the merge count.
			for( int lv = 0; lv < COMPOSITION_MAX; ++lv ){								// 合成回数
				SetClientContextData( ref datas, "prod_lv"+(lv+1).ToString(), CompositionNum[lv] );
			}
		}

		if(( m_update_field & UpdateField.ForFriendship ) != UpdateField.None ){
			// 仲間
			SetClientContextData( ref datas, "hire_num", HirePartyNum );			// 雇ったパーティ数
			// FriendNum is not among the friendship fields sent here.
			SetClientContextData( ref datas, "send_gift_num", SendPresentNum );		// プレゼントを送った回数
			
		}

		if(( m_update_field & UpdateField.ForTownSpot ) != UpdateField.None ){
			// 町スポット	
			SetClientContextData( ref datas, "castle_reward_num", RewardNum );		// 報酬受け取り数
			// All three town-spot counters are sent together.
			SetClientContextData( ref datas, "turtle_race_num", TurtleRaceNum );	// カメレース勝利数
			SetClientContextData( ref datas, "fortune_num", FortuneNum );			// 運試し回数
		}
		
		if(( m_update_field & UpdateField.ForDungeon ) != UpdateField.None ){
			SetClientContextData( ref datas, "haunt_clear_num", HauntClearNum );	// 遺跡クリア回数
		}
		// Cleared after the list is built, so a later call sends only what changed afterwards.
		m_update_field	= UpdateField.None;

		// 端末情報を1回だけ送信
		if( !s_send_device_info ){
			// Device info uses its own "client_context.device_info." prefix and string values from
			// SystemInfo.
			RequestParam_common_update_field.Datas model = new RequestParam_common_update_field.Datas();
			model.update_field = "client_context.device_info.model";
			model.value        = SystemInfo.deviceModel;
			datas.Add( model );

			RequestParam_common_update_field.Datas os = new RequestParam_common_update_field.Datas();
			os.update_field = "client_context.device_info.os";
			os.value        = SystemInfo.operatingSystem;
			datas.Add( os );

			// Static, so this is shared by every instance of the class.
			s_send_device_info = true;
		}
		return datas.ToArray();
	}
	
	/// <summary>
	/// Prefixes the name with "client_context.achieve." and stores the counter cast to int as the
	/// value, then appends the entry to the caller's list.
	/// </summary>
	private void SetClientContextData( ref List<RequestParam_common_update_field.Datas> _datas, string _field_name, uint _num )
	{
		const string field_base = "client_context.achieve.";
		
		RequestParam_common_update_field.Datas new_data = new RequestParam_common_update_field.Datas();
		new_data.update_field = field_base + _field_name;
		new_data.value        = (int)_num;
		_datas.Add( new_data );
	}
//--------------------
};
