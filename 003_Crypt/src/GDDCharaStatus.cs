/*
 * Keeps the whole state of one party character and derives its battle and crafting statistics from
 * it. The state covers job, guild, crafting, gathering and fame levels, the experience still
 * missing for each next level, equipment, skill and ability slots, titles, looks and current
 * HP/MP. State is filled by SetByNetInfo, InitStatus or Load; each one ends by rebuilding base
 * statistics from the level tables, then equipment, ability, set and rank increments, and then
 * clamping or refilling HP and MP. Later changes to levels, equipment or abilities rerun parts of
 * that same chain. The job, crafting, gathering and fame tracks share one routine, _AddExp, which
 * spends gained experience against the stored remainder and reports the new level and remainder
 * through delegates. Getters such as GetHp or CalcBtlRsltAtk combine base, equipment, set and rank
 * parts on demand, and equipment-skill lists are merged across equipment, abilities, set effects
 * and party members with per-code stacking rules.
 */
using UnityEngine;

using Crypt;
using System;
using System.Collections.Generic;

// Game Design : プレイヤー情報
public class GDDCharaStatus
{
	/// <summary>
	/// Field initializers have already allocated every array when this body runs, so it only fills
	/// them. Levels and remaining experience start at 0, and skill and ability slots start empty
	/// (0).
	/// </summary>
	public GDDCharaStatus(){
		// 配列初期化
		for (int i = 0 ; i < JOB_TYPE_NUM ; i++)
		{
			JobLv[i] = 0; 
			JobNowNextExp[i] = 0;
		}
		for (int i = 0 ; i < GUILD_TYPE_NUM ; i++)
		{
			GuildLv[i] = 0; 
			GuildNowNextExp[i] = 0;
		}
		for (int i = 0 ; i < CREATE_TYPE_NUM ; i++)
		{
			CreateLv[i] = 0; 
			CreateNowNextExp[i] = 0;
		}
		for (int i = 0 ; i < GATHER_TYPE_NUM ; i++)
		{
			GatherLv[i] = 0; 
			GatherNowNextExp[i] = 0;
		}
		for (int i = 0; i < EquipSlot.Length; i++)
		{
			// Each slot gets an empty record with item ID 0 rather than null, so slot loops see a
			// non-null entry until RemoveEquip or _SetEquip stores null there.
			m_equip_slot[i]	= new EquipItemStatus();
		}
		for (int i = 0; i < SkillSlot.Length; i++)
		{
			SkillSlot[i]	= 0;
		}
		for (int i = 0; i < AbilitySlot.Length; i++)
		{
			AbilitySlot[i]	= 0;
		}
	}

	//=========================================================================
	// 定数.
	//=========================================================================

	// 各種レベル上限.
	public const byte JOB_LV_MAX	= 99;
	/// <summary>
	/// These caps feed the *_LV_LIMIT properties and, through them, _AddExp and CalcBaseExp. A
	/// track sitting at its cap needs 0 further experience, because CalcBaseExp returns 0 at or
	/// above the maximum level.
	/// </summary>
	public const byte GUILD_LV_MAX	= 10;
	public const byte CREATE_LV_MAX	= 99;
	public const byte GATHER_LV_MAX	= 99;
	public const byte FAME_LV_MAX	= 99;

	// 各種レベル上限(解放単位).
	public static readonly LevelCap[] JOB_LEVEL_CAPS = {
		new LevelCap(1,35),	// 最大35レベルまで.
		new LevelCap(35,50)	// 最大50レベルまで.
	};
	/// <summary>
	/// IsLimitJobLv picks an entry of JOB_LEVEL_CAPS by unlock phase: phase 0 caps jobs at 35 and
	/// phase 1 at 50. This count is how many phase rows of the flag table below are checked, so
	/// with 1 only the first row is read.
	/// </summary>
	public const int UNLOCK_LEVEL_CAP_NUM = 1;
	/// <summary>
	/// Rows are unlock phases and columns are indexed by the raw job ID, not by GetJobIndex. That
	/// is why column 0 holds a 0 placeholder and the four jobs sit at columns 1 to 4.
	/// </summary>
	public static readonly uint[][] UNLOCK_LEVEL_CAP_JOB_FLAG = new uint[][]{
		new uint[]{
			0,//GameDataCommon.JOB.NONE
			DEF_FLAG_CRC.LBIT_UNLOCK_LEVEL_CAP_JOB_01_01,//GameDataCommon.JOB.SOLDIER
			DEF_FLAG_CRC.LBIT_UNLOCK_LEVEL_CAP_JOB_02_01,//GameDataCommon.JOB.MAGE
			DEF_FLAG_CRC.LBIT_UNLOCK_LEVEL_CAP_JOB_03_01,//GameDataCommon.JOB.THIEF
			DEF_FLAG_CRC.LBIT_UNLOCK_LEVEL_CAP_JOB_04_01,//GameDataCommon.JOB.BARD
		}
	};

	// スキル個数.
	public const int SKILL_SLOT_NUM = 8;

	// 特殊能力所持数.
	public const int ABILITY_SLOT_NUM = 8;

	// 装備部位タイプ.
	public static readonly EQUIUP_PARTS[] EQUIP_PARTS_CONV_TABLE = new EQUIUP_PARTS[]
	{
		EQUIUP_PARTS.MAIN_WEAPON,			// メイン武器.
		EQUIUP_PARTS.SUB_WEAPON,			// サブ武器.
		EQUIUP_PARTS.MAIN_WEAPON,			// 両手武器.
		EQUIUP_PARTS.HEAD,				// 頭.
		EQUIUP_PARTS.BODY,				// 胴体.
		EQUIUP_PARTS.ARM,				// 腕.
		EQUIUP_PARTS.WAIST,				// 腰.
		EQUIUP_PARTS.LEG,				// 脚.
		EQUIUP_PARTS.ACCESSORY1,			// 装飾品1.
		EQUIUP_PARTS.ACCESSORY2,			// 装飾品2.
		EQUIUP_PARTS.ACCESSORY3,			// 装飾品3.
		EQUIUP_PARTS.CRYSTAL,				// クリスタル.
	};

	// セット効果判定対象の部位.
	private static readonly EQUIUP_PARTS[] s_SetEffectSearchParts = new EQUIUP_PARTS[]
	{
		EQUIUP_PARTS.HEAD,
		EQUIUP_PARTS.BODY,
		EQUIUP_PARTS.WAIST,
		EQUIUP_PARTS.ARM,
		EQUIUP_PARTS.LEG,
	};

	// ステータス上限
	public const ushort HP_MAX_VAL		= 9999;	// HP実数値
	/// <summary>
	/// GetBtlVal and GetCreateVal clamp HP to HP_MAX_VAL and every other battle or crafting value
	/// to STATUS_MAX_VAL. Below zero, values clamp to 0.
	/// </summary>
	public const ushort STATUS_MAX_VAL	= 999;	// ステータス

	//=========================================================================
	// 型定義
	//=========================================================================

	/// <summary> レベル上限区間 </summary>
	public class LevelCap
	{
		/// <summary>
		/// Only max is read in this file, by IsLimitJobLv; min is kept alongside it for the same
		/// phase.
		/// </summary>
		public LevelCap( byte _min, byte _max )
		{
			min = _min;
			max = _max;
		}

		public byte min { get; private set; }
		public byte max { get; private set; }
	}

	/// <summary> 装備部位 </summary>
	public enum EQUIUP_PARTS{
		/// <summary>
		/// Values double as indexes into m_equip_slot, so NUM (11) has to equal EQUIUP_PARTS_NUM.
		/// EQUIP_PARTS_CONV_TABLE above lists 12 entries in its own order and maps both its
		/// main-weapon and two-handed entries to MAIN_WEAPON, so both end up in slot 0.
		/// </summary>
		MAIN_WEAPON = 0,
		SUB_WEAPON,
		CRYSTAL,
		HEAD,
		BODY,
		WAIST,
		ARM,
		LEG,
		ACCESSORY1,
		ACCESSORY2,
		ACCESSORY3,
		NUM,
	};

	/// <summary> 同行キャラ種別 </summary>
	public enum PARTY_CHARA_TYPE{
		/// <summary>
		/// Stored as a signed byte so PLAYER can be -1. SetByNetInfo fills it by casting the server
		/// NPC type numerically. Job-level restore and level sync test for PLAYER_NPC; rank effects
		/// and achievement updates test for PLAYER.
		/// </summary>
		PLAYER = -1,
		PLAYER_NPC = 0,
		EVENT_NPC,
		LEGEND_NPC,
	};

	//=========================================================================
	// プロパティ
	//=========================================================================

	// 各種レベル上限.
	public static byte JOB_LV_LIMIT { get { return JOB_LV_MAX; } }
	public static byte GUILD_LV_LIMIT { get { return GUILD_LV_MAX; } }
	public static byte CREATE_LV_LIMIT { get { return CREATE_LV_MAX; } }
	public static byte GATHER_LV_LIMIT { get { return GATHER_LV_MAX; } }
	public static byte FAME_LV_LIMIT { get { return FAME_LV_MAX; } }
	// クラス数.
	private static int JOB_TYPE_NUM { get { return 4; } }
	/// <summary>
	/// These counts size the level and experience arrays and bound every per-track loop. Job and
	/// guild arrays are indexed by ID minus 1, while crafting and gathering arrays are indexed
	/// directly by their type value.
	/// </summary>
	private static int GUILD_TYPE_NUM { get { return 7; } }
	private static int CREATE_TYPE_NUM { get { return 4; } }
	private static int GATHER_TYPE_NUM { get { return 4; } }


	// 装備スロット数
	public static int EQUIUP_PARTS_NUM { get { return 11; } }

	//=========================================================================
	// 外部処理
	//=========================================================================

	/// <summary> イベントNPC情報を代入 </summary>
	public void SetByEventNpcInfo( Net.MasterDiffsAction.EventNpcInfo _event_npc_info )
	{
		// Event NPCs bring no production, gathering or fame data, so freshly built records are
		// passed by reference. The important-item list and bar message are null and the vehicle is
		// 0. HP/MP recovery is forced on, so the NPC ends up at full HP and MP.
		var prod_job_info = new Net.ApiCommonData.ProductionJobInfo();
		var gather_skill  = new Net.ApiCommonData.GatherSkill();
		var fame_status   = new Net.ApiCommonData.FameStatus();

		SetByNetInfo
		(
			_event_npc_info.npc_id,
			_event_npc_info.content,
			_event_npc_info.equipment,
			_event_npc_info.gender,
			_event_npc_info.avatar_info,
			ref _event_npc_info.battle_job,
			ref prod_job_info,
			ref gather_skill,
			ref fame_status,
			null,
			0,
			null,
			Net.ApiCommonData.NPCType.EventNPC,
			true
		);
	}
	
	/// <summary> ネット通信情報を代入 - NPC </summary>
	public void SetByNetInfo( Net.ApiCommonData.NPCInfo _npc_info, bool _isRecoverHpMp = true )
	{
		// Forwards the NPC's own records. The important-item list is null, so a crafting or
		// gathering track is restored only where its reported level is above 1.
		SetByNetInfo
		(
			_npc_info.player_id,
			_npc_info.content_info,
			_npc_info.equip_info,
			_npc_info.gender,
			_npc_info.avatar_info,
			ref _npc_info.battle_job,
			ref _npc_info.production_job,
			ref _npc_info.gather_skill,
			ref _npc_info.fame_status,
			null,
			_npc_info.vehicle,
			_npc_info.bar_message,
			_npc_info.type,
			_isRecoverHpMp
		);
	}
	
	/// <summary> ネット通信情報を代入 - プレイヤー </summary>
	public void SetByNetInfo( string _player_id, Net.ApiCommonData.PlayerContentInfo _content_info, Net.ApiCommonData.EquipmentInfo _equip_info, int _gender, Net.ApiCommonData.AvatartInfo _avatar_info, ref Net.ApiCommonData.JobStatus _job_status, ref Net.GetDataAction.ResponseParam_get_player_data _friend_data, int _vehicle_cd, string _bar_message, bool _isRecoverHpMp = true )
	{
		// Takes production, gathering, fame and important items from the fetched player record and
		// marks the result PlayerNPC. Because important items are passed, a crafting or gathering
		// track is restored only if its matching important item is held.
		SetByNetInfo
		(
			_player_id,
			_content_info,
			_equip_info,
			_gender,
			_avatar_info,
			ref _job_status,
			ref _friend_data.game_data.production_job,
			ref _friend_data.game_data.gather_skill,
			ref _friend_data.game_data.progress_status.fame_status,
			_friend_data.game_data.common_item.important,
			_vehicle_cd,
			_bar_message,
			Net.ApiCommonData.NPCType.PlayerNPC,
			_isRecoverHpMp
		);
	}

	/// <summary> ネット通信情報を代入 - プレイヤー </summary>
	public void SetByNetInfo(
		string                            _player_id,
		Net.ApiCommonData.PlayerContentInfo   _content_info,
		Net.ApiCommonData.EquipmentInfo       _equip_info,
		int                                  _gender,
		Net.ApiCommonData.AvatartInfo         _avatar_info,
		ref Net.ApiCommonData.JobStatus        _job_status,
		ref Net.ApiCommonData.ProductionJobInfo _production_job,
		ref Net.ApiCommonData.GatherSkill      _gather_skill,
		ref Net.ApiCommonData.FameStatus       _fame_status,
		Net.ApiCommonData.ItemImportant[]     _important,
		int                                  _vehicle_cd,
		string                               _bar_message,
		Net.ApiCommonData.NPCType            _npc_type = Net.ApiCommonData.NPCType.PlayerNPC,
		bool                               _isRecoverHpMp = true
	)
	{
		// The party type is set first because the job-level block below and every Add...Exp call
		// test it.
		PlayerID      = _player_id;
		PartyCharaType = (PARTY_CHARA_TYPE)_npc_type;

		// プレイヤー情報更新
		CurJobID = (GameDataCommon.JOB)_content_info.job;
		// CurJobID must be set before CurJobLv and CurJobNowNextExp, since both resolve their slot
		// through CurJobIndex. The current job's remainder is reset to the full requirement of
		// that level; the PLAYER_NPC block below may overwrite it.
		CurJobLv = (byte)_content_info.level;
		CurJobNowNextExp = CalcJobNextExp( (int)CurJobID, CurJobLv );

		// Titles are copied only when the server sent them. SetTitleID reads exactly three
		// entries, so a shorter array would fail there.
		if( _content_info.title != null )
		{
			SetTitleID( _content_info.title );
		}

		Name           = _content_info.char_name;
		// Falls back to the avatar name when the content name is null or empty.
		if( string.IsNullOrEmpty(Name) ) {
			Name = _avatar_info.char_name;
		}

		BarMessage = _bar_message;

		// 常に表示以外なら変更する
		if( _avatar_info.head_visible_type != Net.ApiCommonData.AvatartInfo.HeadVisibleType.UNKNOWN )
		{
			HelmVisible     = (EQUIP_VISIBLE)_avatar_info.head_visible_type;
		}

		// Fame is rebuilt rather than copied. The track restarts at level 1 with its full
		// requirement, and the reported experience is replayed through AddFameExp, which raises
		// the level as far as that experience reaches. A PLAYER character also triggers a fame
		// achievement update here.
		FameLv          = 1;
		FameNowNextExp  = CalcFameNextExp(0,FameLv);

		AddFameExp(0, (uint)_fame_status.exp);

		// Per-job levels are restored only for PLAYER_NPC characters that came with job data.
		// job_param is indexed by job ID 1 to 4, so it needs at least five entries.
		if( PartyCharaType == PARTY_CHARA_TYPE.PLAYER_NPC && _job_status.job_param != null && _job_status.job_param.Length > 0 )
		{
            for (int i = 1; i <= 4; i++)
			{
				int job_index = GetJobIndex((GameDataCommon.JOB)i);

				byte lv = (byte)_job_status.job_param[i].level;
				JobLv[job_index]          = lv;
				// The remainder is the sum of the requirements for levels 1 to lv minus the
				// reported experience, which is treated as everything earned since level 1.
				// Example: level 2 needs 100 + 200 = 300, so 250 reported leaves 50 missing. A
				// negative result is clamped to 0.
				int next_exp_total        = 0;
				for (byte j = 1; j <= lv; j++)
				{
					next_exp_total += (int)CalcJobNextExp(i, j);
				}
				next_exp_total -= (int)_job_status.job_param[i].exp;
				if ( next_exp_total < 0){
					next_exp_total = 0;
				}
				JobNowNextExp[job_index]  = (uint)next_exp_total;
			}
		}

		if( _production_job.status_list != null )
		{
			foreach( Net.ApiCommonData.ProductionJobInfo.Status s in _production_job.status_list )
			{
				// The status type is used directly as the crafting index and as the index into the
				// important-item code list, so it has to be 0 to 3.
				int i = (int)s.type;

				bool is_level_up_info = false;

				// With an important-item list, a track counts as reached only if the item at its
				// position in the code list is held. Without a list, only a reported level above 1
				// counts. Tracks that fail keep the level and remainder they already had.
				if( _important != null )
				{
					uint[] important_base_ids = new uint[]{
						61300011,// 調合
						61300021,// 料理
						61300031,// 鍛冶
						61300041// 木工
					};

					foreach( Net.ApiCommonData.ItemImportant important in _important )
					{
						if( important.item_cd == important_base_ids[i] )
						{
							is_level_up_info = true;
							break;
						}
					}
				}
				else
				{
					if( s.level > 1 )
					{
						is_level_up_info = true;
					}
				}

				if( !is_level_up_info )
				{
					continue;
				}

				// The track is reset to level 1 and the reported experience is replayed through
				// AddCreateExp, so the stored level comes from the experience, not from s.level.
				// Each level-up on the way recomputes the crafting base values through
				// SetCreateLv.
				CreateLv[i]     = 1;
				CreateNowNextExp[i]    = CalcCreateNextExp(i,CreateLv[i]);

				AddCreateExp( (PuzzleManager.MakeType)i, (uint)s.exp );
			}
		}

		if( _gather_skill.status_list != null )
		{
			foreach( Net.ApiCommonData.GatherSkill.Status s in _gather_skill.status_list )
            {
                // Same restore rule as the crafting loop, using the gathering codes, GatherLv and
                // AddGatherExp.
                int i = (int)s.type;

				bool is_level_up_info = false;

				if( _important != null )
				{
					uint[] important_base_ids = new uint[]{
						61200031,//勘択
						61200011,//採取
						61200021,//釣り
						61200041//解析
					};

					foreach( Net.ApiCommonData.ItemImportant important in _important )
					{
						if( important.item_cd == important_base_ids[i] )
						{
							is_level_up_info = true;
							break;
						}
					}
				}
				else
				{
					if( s.level > 1 )
					{
						is_level_up_info = true;
					}
				}

				if( !is_level_up_info )
				{
					continue;
				}

				GatherLv[i]    = 1;
				GatherNowNextExp[i]    = CalcGatherNextExp(i,GatherLv[i]);
				
				AddGatherExp( (PickingManager.PickingType)i, (uint)s.exp );
			}
		}

		// エクイップ情報更新
		GnUtil.EquipmentInfoToCharaStatus( _equip_info, this );

		// エクイップスキル情報更新
		if( _job_status.job_rune.equip_active != null )
		{
			// Both rune tables are indexed by job ID, so only the current job's skills and
			// abilities are loaded. An entry that fails to parse becomes 0, which empties that
			// slot. Entries past the eighth are dropped by the range checks in SetSkill and
			// SetAbility.
			string[] skill_nos = _job_status.job_rune.equip_active[(int)CurJobID];
			if( skill_nos != null )
			{
				for( int skill_index = 0; skill_index < skill_nos.Length; skill_index++ )
				{
					uint skill_no = 0;
					uint.TryParse( skill_nos[skill_index], out skill_no );
					SetSkill( skill_index, skill_no );
				}
			}
		}

		// 特殊能力のセット
		if( _job_status.job_rune.equip_passive != null )
		{
			string[] ability_nos = _job_status.job_rune.equip_passive[(int)CurJobID];
			if( ability_nos != null )
			{
				for( int ability_index = 0; ability_index < ability_nos.Length; ability_index++ )
				{
					uint ability_no = 0;
					uint.TryParse( ability_nos[ability_index], out ability_no );
					// Abilities are written with status updates off; the single full recompute
					// below covers all of them.
					SetAbility( ability_index, ability_no, false );
				}
			}
		}

		// Appearance and the mount code are set before the statistics pass. Neither enters any
		// statistic computed in this class.
		m_chara_make.SetByNetInfo( _gender, _avatar_info );

		RideItem = (uint)_vehicle_cd;

		// ベースステータスを調整.
		UpadateBaseBtlStatus(false);
		// Order matters: battle bases first, without clamping HP/MP yet, then crafting and
		// gathering bases, then equipment increments. UpadateEquipStatus reads the base values
		// through GetBtlVal and CalcBtlRslt... while building its totals.
		UpadateBaseCreateStatus(true, true);

		// 装備による増加値を調整.
		UpadateEquipStatus();

		// 装備による増加値も込みでHP・MP設定.
		NowHp = (ushort)_content_info.hp;
		NowMp = (ushort)_content_info.mp;
		// Server HP and MP are written only after the maxima include equipment, then clamped to
		// those maxima. When _isRecoverHpMp is true, they are then replaced by the maxima.
		AdjustHpMp();

		if( _isRecoverHpMp )
		{
			RecoverHpMp();
		}
	}

	/// <summary> 比較 </summary>
	public bool IsCompare( GDDCharaStatus _status )
	{
		// Identity is the Key value alone; a null argument is never equal.
		if(	_status == null ){ return false; }
		return ( Key == _status.Key );
	}

	/// <summary> 配列の中にいくつ入っているか調べる </summary>
	public static int CheckArrayNum<TType>( TType _ary, int _num, Func<TType, int, bool> _func )
	{
		// Counts the indexes 0 to _num - 1 for which the predicate holds. The whole container and
		// the index are passed in, so any indexable type works. Example: slots 5, 0, 9 with a
		// nonzero test and _num 3 give 2.
		int cnt = 0;
		for( int i = 0 ; i < _num ; i++ ){
			if( _func(_ary, i) ){ cnt ++; }
		}
		return cnt;
	}

	/// <summary> 名前 </summary>
	public string Name {
		// Name and the other scalar values below are held in wrapper objects and read or written
		// through their Value members.
		get { return c_name.Value; }
		set { c_name.Value = value; }
	}
	private cstring c_name			= new cstring(string.Empty);

	/// <summary> キー </summary>
	public uint Key{
		get { return c_key.Value; }
		set { c_key.Value = value; }
	}
	private cuint	c_key			= new cuint(0);

	/// <summary> プレイヤーID </summary>
	public string PlayerID{
		get { return c_player_id.Value; }
		set { c_player_id.Value = value; }
	}
	private cstring c_player_id		= new cstring(string.Empty);

	/// <summary> 同行キャラ種別 </summary>
	public PARTY_CHARA_TYPE PartyCharaType{
		// The enum is stored as its signed byte, so PLAYER round-trips as -1. The default is
		// PLAYER_NPC.
		get { return (PARTY_CHARA_TYPE)c_party_chara_type.Value; }
		set { c_party_chara_type.Value = (sbyte)value; }
	}
	private csbyte c_party_chara_type	= new csbyte( (sbyte)PARTY_CHARA_TYPE.PLAYER_NPC );

	public bool IsPlayer
	{
		// Only PLAYER counts. PLAYER_NPC, event and legend characters are all non-players, which
		// turns off the item-based level checks in the crafting and gathering getters.
		get{ return( PartyCharaType == PARTY_CHARA_TYPE.PLAYER ); }
	}
	
	//----------------------------------------------
	// ジョブ関連
	//----------------------------------------------

	/// <summary> ジョブレベル </summary>
	public cArray<cbyte,byte> JobLv
	{
		get { return c_job_lv; }
	}
	/// <summary>
	/// Four entries, indexed by job ID minus 1 through GetJobIndex.
	/// </summary>
	private cArray<cbyte,byte> c_job_lv	= new cArray<cbyte,byte>(JOB_TYPE_NUM);
	
	/// <summary> ジョブ次レベルまで必要経験値 </summary>
	public cArray<cuint,uint> JobNowNextExp
	{
		get { return c_job_next_exp; }
	}
	/// <summary>
	/// Each entry holds the experience still missing for that job's next level, not the experience
	/// earned. _AddExp counts it down, and GetJobNowExp derives the earned part from it.
	/// </summary>
	private cArray<cuint,uint>	c_job_next_exp		= new cArray<cuint,uint>(JOB_TYPE_NUM);

	/// <summary> ジョブIDからジョブ配列添え字へ変換 </summary>
	public static int GetJobIndex( GameDataCommon.JOB _job_id )
	{
		// Job IDs start at 1, so subtracting 1 gives the slot: ID 1 maps to 0 and ID 4 to 3. ID 0
		// and anything lower is clamped to slot 0, so it reads the first job's entry rather than
		// failing.
		int ret = (int)_job_id-1;
		if(ret < 0){ ret = 0; }
		
		return ret;
	}

	/// <summary> 現在ジョブID </summary>
	public GameDataCommon.JOB CurJobID{
		get { return (GameDataCommon.JOB)c_cur_job_id.Value; }
		set { c_cur_job_id.Value = ((byte)value); }
	}
	private cbyte						c_cur_job_id = new cbyte(0);
	
	/// <summary> 現在ジョブのレベル </summary>
	public byte CurJobLv{
		// Reads and writes go through CurJobIndex, so changing CurJobID retargets this property to
		// another job's level.
		get { return JobLv[CurJobIndex]; }
		set { JobLv[CurJobIndex] = value;}
	}
	
	/// <summary> 現在ジョブレベルまで必要経験値 </summary>
	public uint CurJobNowNextExp{
		get { return JobNowNextExp[CurJobIndex]; }
		set { JobNowNextExp[CurJobIndex] = value;}
	}

	/// <summary> 現在ジョブの添え字 </summary>
	public int CurJobIndex{
		get { return GetJobIndex(CurJobID); }
	}

	/// <summary> 最高ジョブレベル </summary>
	public byte HighestJobLv{
		// Recomputed on every read. The level sync code reads the player's copy of this value to
		// cap other party members.
		get { return GetHighestJobLv(); }
	}
	
	/// <summary> 最高採取レベル </summary>
	public byte HighestGatherLv
	{
		get { return GetHighestGatherLv(); }
	}
	
	/// <summary> 最高創作レベル </summary>
	public byte HighestCreateLv
	{
		get { return GetHighestCreateLv(); }
	}

	/// <summary> 指定フェーズの最大レベルを取得 </summary>
	public static LevelCap GetJobLvCap( int _phase )
	{
		// Only indexes strictly between 0 and the table length return an entry. With the two-entry
		// table, only phase 1 yields a cap; phase 0 or any other value gives null.
		return ( 0 < _phase && _phase < JOB_LEVEL_CAPS.Length ) ? JOB_LEVEL_CAPS[_phase] : null;
	}
	
	//----------------------------------------------
	// ギルド関連
	//----------------------------------------------

	/// <summary> ギルドレベル </summary>
	public cArray<cbyte,byte> GuildLv
	{
		get { return c_guild_lv; }
	}
	private cArray<cbyte,byte> c_guild_lv = new cArray<cbyte,byte>(GUILD_TYPE_NUM);
	
	/// <summary> ギルド次レベルまで必要経験値 </summary>
	public cArray<cuint,uint> GuildNowNextExp
	{
		get { return c_guild_next_exp; }
	}
	private cArray<cuint,uint> c_guild_next_exp = new cArray<cuint,uint>(GUILD_TYPE_NUM);

	/// <summary> ギルドIDからギルド配列添え字へ変換 </summary>
	public static int GetGuildIndex( GameDataCommon.GUILD _guild_id )
	{
		// Same ID-minus-1 rule as GetJobIndex. The current guild defaults to ID 1, which is slot
		// 0.
		int ret = (int)_guild_id-1;
		if(ret < 0){ ret = 0; }
		
		return ret;
	}

	/// <summary> 現在所属ギルドID </summary>
	public GameDataCommon.GUILD CurGuildID
	{
		get { return (GameDataCommon.GUILD)c_cur_guild_id.Value; }
		set { c_cur_guild_id.Value = ((ushort)value); }
	}
	private cushort						c_cur_guild_id = new cushort(1);
	
	/// <summary> 現在所属ギルドのレベル </summary>
	public byte CurGuildLv{
		get { return GuildLv[CurGuildIndex]; }
		set { GuildLv[CurGuildIndex] = value;}
	}
	
	/// <summary> 現在所属ギルドでのレベルまで必要経験値 </summary>
	public uint CurGuildNowNextExp{
		get { return GuildNowNextExp[CurGuildIndex]; }
		set { GuildNowNextExp[CurGuildIndex] = value;}
	}

	/// <summary> 現在ギルドの添え字 </summary>
	public int CurGuildIndex{
		get { return GetGuildIndex(CurGuildID); }
	}

	//----------------------------------------------
	// 創作関連
	//----------------------------------------------

	/// <summary> 創作レベル </summary>
	private cArray<cbyte,byte> CreateLv
	{
		// Crafting arrays are private; outside code reaches them through GetCreateLv,
		// GetCreateNowExp and GetCreateNextExp.
		get { return c_create_lv; }
	}
	private cArray<cbyte,byte> c_create_lv = new cArray<cbyte,byte>(CREATE_TYPE_NUM);
	
	/// <summary> 創作次レベルまで必要経験値 </summary>
	private cArray<cuint,uint> CreateNowNextExp
	{
		get { return c_create_next_exp; }
	}
	private cArray<cuint,uint> c_create_next_exp = new cArray<cuint,uint>(CREATE_TYPE_NUM);

	/// <summary> 創作添え字からそのアドレスへ変換 </summary>
	private static int GetCreateIndex( PuzzleManager.MakeType _create_type )
	{
		// Crafting types map to slots by their raw value, with no offset or clamping, unlike jobs
		// and guilds.
		int ret = (int)_create_type;
	
		return ret;
	}
	
	//----------------------------------------------
	// 採取関連
	//----------------------------------------------

	/// <summary> 採取レベル </summary>
	private cArray<cbyte,byte> GatherLv
	{
		get { return c_gather_lv; }
	}
	private cArray<cbyte,byte> c_gather_lv = new cArray<cbyte,byte>(GATHER_TYPE_NUM);
	
	/// <summary> 採取次レベルまで必要経験値 </summary>
	private cArray<cuint,uint> GatherNowNextExp
	{
		get { return c_gather_next_exp; }
	}
	private cArray<cuint,uint> c_gather_next_exp = new cArray<cuint,uint>(GATHER_TYPE_NUM);

	/// <summary> 採取添え字からそのアドレスへ変換 </summary>
	private static int GetGatherIndex( PickingManager.PickingType _gather_type )
	{
		// Gathering types map to slots by their raw value, just as crafting types do.
		int ret = (int)_gather_type;
	
		return ret;
	}

	//----------------------------------------------
	// 達人ランク関連
	//----------------------------------------------
	/// <summary> 達人ランク レベル </summary>
	public byte FameLv
	{
		// Fame is a single track, so plain scalars stand in for the arrays used elsewhere. The
		// fame methods take a type argument only to fit the _AddExp delegates.
		get { return c_fame_lv.Value; }
		set { c_fame_lv.Value = value; }
	}
	private cbyte c_fame_lv = new cbyte(0);
	
	/// <summary> 達人ランク次レベルまで必要経験値 </summary>
	public uint FameNowNextExp
	{
		get { return c_fame_next_exp.Value; }
		set { c_fame_next_exp.Value = value; }
	}
	private cuint c_fame_next_exp = new cuint(0);

	//----------------------------------------------
	// HP・MP関連
	//----------------------------------------------
	
	public ushort NowHp{
		get { return c_now_hp.Value; }
		set { c_now_hp.Value = value; }
	}
	private cushort c_now_hp			= new cushort(0);
	
	public ushort NowMp{
		get { return c_now_mp.Value; }
		set { c_now_mp.Value = value; }
	}
	private cushort c_now_mp			= new cushort(0);

	/// <summary> NowValue対して加算 </summary>
	public void AddNowHp(ushort _val)
	{
		// Adds the value, then clamps to MaxHp, which is rebuilt from base and equipment values on
		// every read.
		NowHp += _val;
		if( NowHp > MaxHp ){
			NowHp = MaxHp;
		}
	}
	
	/// <summary> NowValue対して加算 </summary>
	public void AddNowMp(ushort _val)
	{
		NowMp += _val;
		if( NowMp > MaxMp ){
			NowMp = MaxMp;
		}
	}

	//----------------------------------------------
	// 装備スロット
	//----------------------------------------------

	public EquipItemStatus[] EquipSlot{
		// Returns the live array, so writing into it skips UpadateEquipStatus. SetEquip and
		// RemoveEquip keep the derived values in step.
		get { return m_equip_slot; }
	}

	// クラス
	public class EquipItemStatus{
		
		/// <summary>
		/// Every equipment record starts with four non-null placeholder skills, so Save can read
		/// type and value from each entry without null checks.
		/// </summary>
		public EquipItemStatus(){
			for( int i = 0 ; i < eskill_list.Length ; i++ )
			{
				eskill_list[i] = new GDSItemConfig.EquipSkill();
			}
		}
		
		public uint item_id{
			get { return c_item_id.Value; }
			set { c_item_id.Value = value; }
		}
		private cuint	c_item_id = new cuint(0);
		
		public byte item_lv{
			get { return c_item_lv.Value; }
			set { c_item_lv.Value = value; }
		}
		private cbyte	c_item_lv = new cbyte(0);

		/// <summary>
		/// Fixed at four entries. SetEquip copies caller skills into these slots, and Load clamps
		/// its stored count to this length.
		/// </summary>
		public GDSItemConfig.EquipSkill[] eskill_list = new GDSItemConfig.EquipSkill[ 4 ];
	}
	/// <summary>
	/// Sized by EQUIUP_PARTS_NUM (11) and indexed by EQUIUP_PARTS values.
	/// </summary>
	private EquipItemStatus[] m_equip_slot = new EquipItemStatus[ EQUIUP_PARTS_NUM ];

	/// <summary> 装備リスト </summary>
	public uint[] EquipIdList {
		get
		{
			// Builds a new array on every call, one ID per slot in EQUIUP_PARTS order, with 0 for
			// null slots. GetRankEffectDataList passes it on.
			uint[] id_list = new uint[ m_equip_slot.Length ];
			for( int i = 0 ; i < id_list.Length ; i++ ){
				id_list[i] = m_equip_slot[i]==null ? 0 : m_equip_slot[i].item_id;
			}
			
			return id_list;
		}
	}
	
	//----------------------------------------------
	// スキルスロット
	//----------------------------------------------
	
	/// <summary> スキル </summary>
	public cArray<cuint,uint> SkillSlot
	{
		get { return c_skill_slot; }
	}
	/// <summary>
	/// Eight item codes; 0 marks an empty slot, which SkillNum and RemoveSkill rely on.
	/// </summary>
	private cArray<cuint,uint>	c_skill_slot	= new cArray<cuint,uint>(SKILL_SLOT_NUM);
	
	//----------------------------------------------
	// 特殊能力スロット
	//----------------------------------------------
	/// <summary> 特殊能力スロット </summary>
	public cArray<cuint,uint> AbilitySlot
	{
		get { return c_ability_slot; }
	}
	private cArray<cuint,uint>	c_ability_slot	= new cArray<cuint,uint>(ABILITY_SLOT_NUM);

	/// <summary> 実質的に使用するジョブレベルを返す </summary>
	public byte GetCurJobLvWithLvSync( bool _is_lv_sync )
	{
		// When sync is requested and IsLvSyncStatus holds, the level becomes the player's highest
		// job level plus 5. Example: player highest 20 and this character at 30 gives 25.
		// Otherwise the real current level is returned, including for sync requests that do not
		// apply.
		byte cur_job_lv				= CurJobLv;
		byte player_highest_job_lv	= PlayDataManager.PlayerData.PlayerStatus.HighestJobLv;

		if( !_is_lv_sync || !IsLvSyncStatus(player_highest_job_lv) ){

			// リストに対してのレベルを返す
			return cur_job_lv;
		}

		// 調整済みのレベルを返す
		return (byte)( player_highest_job_lv + 5 );
	}

	//=========================================================================
	// ジョブ基礎ステータス
	//=========================================================================
	
	/// <summary> 戦闘ジョブ基礎ステータス </summary>
	public cArray<cushort,ushort> BaseBtlStatus{
		get { return c_base_btl_sts; }
	}
	/// <summary>
	/// Base values come from the level table for the current job and level, and are rewritten by
	/// UpadateBaseBtlStatus.
	/// </summary>
	private cArray<cushort,ushort>	c_base_btl_sts = new cArray<cushort,ushort>( GDSCharaParam.BTL_BASE_STATUS_NUM );
	
	/// <summary> 戦闘ジョブ装備増加値 </summary>
	public cArray<cshort,short> EquipBtlStatus{
		get { return c_equip_btl_sts; }
	}
	/// <summary>
	/// Holds the total of all increments for each base statistic: abilities, equipment parameters
	/// and skills, the set effect and, for PLAYER, rank effects. The set and rank shares are also
	/// kept separately so getters can take them back out.
	/// </summary>
	private cArray<cshort,short>	c_equip_btl_sts = new cArray<cshort,short>( GDSCharaParam.BTL_BASE_STATUS_NUM );

	/// <summary> 戦闘ジョブ装備増加値(計算済) </summary>
	public cArray<cshort,short> EquipBtlRsltStatus{
		get { return c_equip_btl_rslt_sts; }
	}
	/// <summary>
	/// Increments for the derived battle values ATK, DEF, MAG and AGI. It is sized BTL_STATUS_NUM,
	/// not BTL_BASE_STATUS_NUM.
	/// </summary>
	private cArray<cshort,short>	c_equip_btl_rslt_sts = new cArray<cshort,short>( GDSCharaParam.BTL_STATUS_NUM );
	
	/// <summary> 戦闘ジョブ装備増加値(％) </summary>
	public cArray<cfloat,float> EquipBtlStsRank{
		get { return c_equip_sts_rank; }
	}
	/// <summary>
	/// Four averaged equipment ranks, filled by UpadateEquipStatus from weapon and armor rank data.
	/// </summary>
	private cArray<cfloat,float>	c_equip_sts_rank = new cArray<cfloat,float>( 4 );

	//=========================================================================
	// 創作ジョブ基礎ステータス
	//=========================================================================
	
	/// <summary> 創作ジョブ基礎ステータス </summary>
	public cArray<cushort,ushort> BaseCreateStatus{
		get { return c_base_create_sts; }
	}
	private cArray<cushort,ushort>	c_base_create_sts = new cArray<cushort,ushort>( GDSCharaParam.CREATE_STATUS_NUM );
	
	/// <summary> 創作ジョブ装備増加値 </summary>
	public cArray<cshort,short> EquipCreateStatus{
		get { return c_equip_create_sts; }
	}
	private cArray<cshort,short>	c_equip_create_sts = new cArray<cshort,short>( GDSCharaParam.CREATE_STATUS_NUM );

	//=========================================================================
	// セット効果増加値
	//=========================================================================
	public cArray<cshort, short> EquipBtlSetEffStatus
	{
		get { return c_equip_btl_set_eff_sts; }
	}
	/// <summary>
	/// The set-effect share of EquipBtlStatus. GetBtlVal subtracts it when _without_set_eff is
	/// true, so it has to match exactly what was added to the total.
	/// </summary>
	private cArray<cshort, short> c_equip_btl_set_eff_sts = new cArray<cshort, short>(GDSCharaParam.BTL_BASE_STATUS_NUM);
	
	public cArray<cshort, short> EquipBtlRsltSetEffStatus
	{
		get { return c_equip_btl_rslt_set_eff_sts; }
	}
	private cArray<cshort, short> c_equip_btl_rslt_set_eff_sts = new cArray<cshort, short>(GDSCharaParam.BTL_BASE_STATUS_NUM);

	
	public cArray<cshort, short> EquipCreateSetEffStatus
	{
		get { return c_equip_create_set_eff_sts; }
	}
	private cArray<cshort, short> c_equip_create_set_eff_sts = new cArray<cshort, short>(GDSCharaParam.CREATE_STATUS_NUM);

	//=========================================================================
	// ランク効果増加値
	//=========================================================================
	public cArray<cshort, short> EquipBtlRankEffStatus
	{
		get { return c_equip_btl_rank_eff_sts; }
	}
	/// <summary>
	/// The rank-effect share of EquipBtlStatus. Only PLAYER characters get non-zero values here,
	/// and GetBtlVal subtracts it when _without_rank_eff is true.
	/// </summary>
	private cArray<cshort, short> c_equip_btl_rank_eff_sts = new cArray<cshort, short>(GDSCharaParam.BTL_BASE_STATUS_NUM);
	
	public cArray<cshort, short> EquipBtlRsltRankEffStatus
	{
		get { return c_equip_btl_rslt_rank_eff_sts; }
	}
	private cArray<cshort, short> c_equip_btl_rslt_rank_eff_sts = new cArray<cshort, short>(GDSCharaParam.BTL_BASE_STATUS_NUM);

	
	public cArray<cshort, short> EquipCreateRankEffStatus
	{
		get { return c_equip_create_rank_eff_sts; }
	}
	private cArray<cshort, short> c_equip_create_rank_eff_sts = new cArray<cshort, short>(GDSCharaParam.CREATE_STATUS_NUM);

	//=========================================================================
	// 実数値
	//=========================================================================

	/// <summary> HP </summary>
	public ushort GetHp( bool _add_equip=true, bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		// Every getter in this group forwards to GetBtlVal with its statistic and cap. HP is the
		// only one capped at 9999; the rest are capped at 999.
		return GetBtlVal( GDSCharaParam.BTL_BASE_STATUS.HP, HP_MAX_VAL, _add_equip, _without_set_eff, _lv_sync, _without_rank_eff );
	}

	/// <summary> MP </summary>
	public ushort GetMp( bool _add_equip=true, bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		return GetBtlVal( GDSCharaParam.BTL_BASE_STATUS.MP, STATUS_MAX_VAL, _add_equip, _without_set_eff, _lv_sync, _without_rank_eff );
	}
	
	/// <summary> STR </summary>
	public ushort GetStr( bool _add_equip=true, bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		return GetBtlVal( GDSCharaParam.BTL_BASE_STATUS.STR, STATUS_MAX_VAL, _add_equip, _without_set_eff, _lv_sync, _without_rank_eff );
	}
	
	/// <summary> MND </summary>
	public ushort GetMnd( bool _add_equip=true, bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		return GetBtlVal( GDSCharaParam.BTL_BASE_STATUS.MND, STATUS_MAX_VAL, _add_equip, _without_set_eff, _lv_sync, _without_rank_eff );
	}
	
	/// <summary> DEX </summary>
	public ushort GetDex( bool _add_equip=true, bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		return GetBtlVal( GDSCharaParam.BTL_BASE_STATUS.DEX, STATUS_MAX_VAL, _add_equip, _without_set_eff, _lv_sync, _without_rank_eff );
	}
	
	/// <summary> QUI </summary>
	public ushort GetQui( bool _add_equip=true, bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		return GetBtlVal( GDSCharaParam.BTL_BASE_STATUS.QUI, STATUS_MAX_VAL, _add_equip, _without_set_eff, _lv_sync, _without_rank_eff );
	}
	
	/// <summary> DEF </summary>
	public ushort GetDef( bool _add_equip=true, bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		return GetBtlVal( GDSCharaParam.BTL_BASE_STATUS.DEF, STATUS_MAX_VAL, _add_equip, _without_set_eff, _lv_sync, _without_rank_eff );
	}

	/// <summary> AGI </summary>
	public ushort GetAgi( bool _add_equip=true, bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		return GetBtlVal( GDSCharaParam.BTL_BASE_STATUS.AGI, STATUS_MAX_VAL, _add_equip, _without_set_eff, _lv_sync, _without_rank_eff );
	}
	
	/// <summary> ATKランク </summary>
	public float GetAtkRank(){
		// GetBtlRank does not look at the parameter type, so all four rank getters return the same
		// level-based value.
		return GetBtlRank( GameDataCommon.STS_RANK_PARAM.ATK, 10.0f );
	}
	
	/// <summary> DEF </summary>
	public float GetDefRank(){
		return GetBtlRank( GameDataCommon.STS_RANK_PARAM.DEF, 10.0f );
	}
	
	/// <summary> MAG </summary>
	public float GetMagAtkRank(){
		return GetBtlRank( GameDataCommon.STS_RANK_PARAM.MAG_ATK, 10.0f );
	}
	
	/// <summary> AGI </summary>
	public float GetMagDefRank(){
		return GetBtlRank( GameDataCommon.STS_RANK_PARAM.MAG_DEF, 10.0f );
	}
	
	/// <summary> CP </summary>
	public ushort GetCp( bool _add_equip=true, bool _without_set_eff=false, bool _without_rank_eff=false ){
		return GetCreateVal( GDSCharaParam.CREATE_STATUS.CP, STATUS_MAX_VAL, _add_equip, _without_set_eff, _without_rank_eff );
	}

	/// <summary> GP </summary>
	public ushort GetGp( bool _add_equip=true, bool _without_set_eff=false, bool _without_rank_eff=false ){
		return GetCreateVal( GDSCharaParam.CREATE_STATUS.GP, STATUS_MAX_VAL, _add_equip, _without_set_eff, _without_rank_eff );
	}

	/// <summary> CRE </summary>
	public ushort GetCre( bool _add_equip=true, bool _without_set_eff=false, bool _without_rank_eff=false ){
		return GetCreateVal( GDSCharaParam.CREATE_STATUS.CRE, STATUS_MAX_VAL, _add_equip, _without_set_eff, _without_rank_eff );
	}

	/// <summary> GAT </summary>
	public ushort GetGat( bool _add_equip=true, bool _without_set_eff=false, bool _without_rank_eff=false ){
		return GetCreateVal( GDSCharaParam.CREATE_STATUS.GAT, STATUS_MAX_VAL, _add_equip, _without_set_eff, _without_rank_eff );
	}

	/// <summary> ATKスキルメインステータス種別 取得 </summary>
	public byte GetAtkMainType()
	{
		return GetBtlAtkStsType( CurJobID, true );
	}

	/// <summary> ATKスキルサブステータス種別 取得 </summary>
	public byte GetAtkSubType()
	{
		return GetBtlAtkStsType( CurJobID, false );
	}

	//=========================================================================
	// プライベート処理
	//=========================================================================
	
	/// <summary> 戦闘値 </summary>
	private ushort GetBtlVal( GDSCharaParam.BTL_BASE_STATUS _param_type, ushort _max, bool _add_equip, bool _without_set_eff, bool _is_level_sync=false, bool _without_rank_eff=false )
	{
		// The equipment total already includes the set and rank shares, so leaving them out means
		// subtracting those shares from the sum. Example: base 50 plus equipment 30, of which 10
		// is set effect, gives 70 with _without_set_eff.
		int val = BaseBtlStatus[(int)_param_type];
		if( _add_equip ){
			val += EquipBtlStatus[(int)_param_type];
			if( _without_set_eff ){ val -= EquipBtlSetEffStatus[(int)_param_type]; }	// セット効果を削除
			if (_without_rank_eff) { val -= EquipBtlRankEffStatus[(int)_param_type]; }	// ランク効果を削除
		}

		// Sync applies only to PLAYER_NPC characters more than five levels above the player's
		// highest job level. The value is then limited to the table entry for the player's level
		// plus 5. Example: player highest 20 and character at 30 gives 30 - 20 = 10 > 5, so the
		// level 25 entry caps the value.
		if( _is_level_sync )
		{
			byte player_highest_job_lv	= PlayDataManager.PlayerData.PlayerStatus.HighestJobLv;

			// 自分以外が対象の場合
			if( PartyCharaType == PARTY_CHARA_TYPE.PLAYER_NPC && CurJobLv - player_highest_job_lv > 5 )
			{
				byte max_lv = (byte)( player_highest_job_lv + 5 );

				GDSCharaParam.CharaParamCap cap = GameDataManager.CharaParam.SearchLvCapCharaParam( max_lv );

				int cap_val = cap.GetBtlBaseStatus( _param_type );

				val = Mathf.Min( val, cap_val );
			}
		}

		// Clamped to 0 through _max after every adjustment, so a negative result from subtracting
		// shares or from negative increments reads as 0.
		if( val < 0 ){
			val = 0;
		}else if( val > _max ){
			val = _max;
		}

		return (ushort)val;
	}

	/// <summary> 戦闘ランク </summary>
	private ushort GetBtlRank( GameDataCommon.STS_RANK_PARAM _param_type, float _max ){
		// Scales _max by the current level over 99 and truncates through the ushort return. Level
		// 50 gives 10 × 50 / 99 ≈ 5.05, returned as 5; level 99 gives 10.
		byte lv = CurJobLv;
		float val = _max * (CurJobLv / ((float)JOB_LV_MAX));

		if( val < 0 ){
			val = 0;
		}else if( val > _max ){
			val = _max;
		}

		return (ushort)val;
	}

	/// <summary> ATKスキル成長値を取得 </summary>
	private byte GetBtlAtkStsType( GameDataCommon.JOB _job_id, bool _is_main )
	{
		// Main/sub pairs are STR/MND for SOLDIER, MND/DEX for MAGE, QUI/STR for THIEF and DEX/QUI
		// for BARD, matching CalcRsltAtkMain and CalcRsltAtkSub. Any other job returns STR.
		GDSItemConfig.EQUIP_PARAM type = GDSItemConfig.EQUIP_PARAM.STR;

		switch( _job_id )
		{
			case GameDataCommon.JOB.SOLDIER:	// ちぇんじゃ：パワー-テクニック
				type = _is_main ? GDSItemConfig.EQUIP_PARAM.STR : GDSItemConfig.EQUIP_PARAM.MND;//str mnd
				break;
			case GameDataCommon.JOB.MAGE:		// まじゃでぶ：テクニック-スピード
				type = _is_main ? GDSItemConfig.EQUIP_PARAM.MND : GDSItemConfig.EQUIP_PARAM.DEX;//mnd, dex
				break;
			case GameDataCommon.JOB.THIEF:		// GNドコたん？：スピード-パワー
				type = _is_main ? GDSItemConfig.EQUIP_PARAM.QUI : GDSItemConfig.EQUIP_PARAM.STR;//qui, str
				break;
			case GameDataCommon.JOB.BARD:		// からす？：高速-技巧
				type = _is_main ? GDSItemConfig.EQUIP_PARAM.DEX : GDSItemConfig.EQUIP_PARAM.QUI;//dex, qui
				break;
			default:
				break;
		}

		return ((byte)type);
	}
	
	/// <summary> 創造値 </summary>
	private ushort GetCreateVal( GDSCharaParam.CREATE_STATUS _param_type, ushort _max, bool _add_equip, bool _without_set_eff, bool _without_rank_eff )
	{
		// Same composition and clamping as GetBtlVal, without the level sync step.
		int val = BaseCreateStatus[(int)_param_type];
		if( _add_equip ){
			val += EquipCreateStatus[(int)_param_type];
			if( _without_set_eff ){ val -= EquipCreateSetEffStatus[(int)_param_type]; }		// セット効果を削除
			if (_without_rank_eff) { val -= EquipCreateRankEffStatus[(int)_param_type]; }	// ランク効果を削除
		}
		
		if( val < 0 ){
			val = 0;
		}else if( val > _max ){
			val = _max;
		}
		
		return (ushort)val;
	}

	//=========================================================================
	// 計算結果算出
	//=========================================================================

	/// <summary> HP最大値 </summary>
	public ushort MaxHp{
		// Uses the level-synced value, so for a synced party member MaxHp can be below GetHp().
		// AdjustHpMp, AddNowHp, the recovery methods and UseHealItem all measure against this.
		get { return GetMaxHp(true); }
	}
	
	/// <summary> MP最大値 </summary>
	public ushort MaxMp{
		get { return GetMaxMp(true); }
	}
	
	/// <summary> HP最大値(レベル調整または指定) </summary>
	public ushort GetMaxHp(bool _lv_sync){
		return GetHp( true, false, _lv_sync );
	}
	
	/// <summary> MP最大値 </summary>
	public ushort GetMaxMp(bool _lv_sync){
		return GetMp( true, false, _lv_sync );
	}

	/// <summary> CP最大値 </summary>
	public ushort MaxCp{
		// CP and GP maxima include equipment with set and rank shares.
		get { return GetCp(true); }
	}
	
	/// <summary> GP最大値 </summary>
	public ushort MaxGp{
		get { return GetGp(true); }
	}
	
	/// <summary> 戦闘ATK値(メイン+サブ) </summary>
	public ushort CalcBtlRsltAtk( bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		// Adds the job's main statistic, half its sub statistic and the equipment ATK increment.
		// When syncing, the statistics are synced one by one and the combined result is then
		// capped again by CalcLvCapBtlStatus.
		ushort val = (ushort)
			CalcBtlRsltAtk(
				CurJobID,
				GetStr( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				GetMnd( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				GetDex( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				GetQui( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				CalcBtlRslt( GDSCharaParam.BTL_STATUS.ATK, _without_set_eff, _without_rank_eff )
			);
		
		return ( _lv_sync ) ? CalcLvCapBtlStatus( val, GDSCharaParam.BTL_STATUS.ATK ) : val;
	}

	/// <summary> 戦闘DEF値 </summary>
	public ushort CalcBtlRsltDef( bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		ushort val = (ushort)
			CalcBtlRsltDef(
				GetDef( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				CalcBtlRslt( GDSCharaParam.BTL_STATUS.DEF, _without_set_eff, _without_rank_eff )
			);
		
		return ( _lv_sync ) ? CalcLvCapBtlStatus( val, GDSCharaParam.BTL_STATUS.DEF ) : val;
	}

	/// <summary> 戦闘MAG攻撃値 </summary>
	public ushort CalcBtlRsltMag( bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){

		// 最大(片手武器) - 基礎ステータスからMAGのSTR係数値、MND係数値、DEX、QUI係数値を引く
	
		GDSItemConfig item_config = GameDataManager.ItemConfig;
		
		// Reads slot 0, which is MAIN_WEAPON. With an empty slot, or an item unknown for the
		// current job, MAG is 0.
		EquipItemStatus equip = EquipSlot[0];
		if( equip == null ){ return 0; }
		
		GDSItemConfig.EquipInfo info = item_config.SearchEquip( equip.item_id, CurJobID );
		if( info == null ){ return 0; }
		
		int[] base_param = new int[4];
		
		GDSItemConfig.EQUIP_PARAM main  = GetJobProperEquipParam( CurJobID );
		GDSItemConfig.EQUIP_PARAM sub   = GetJobSubProperEquipParam( CurJobID );
		
		// For the four weapon parameters other than the job's main and sub, the weapon's own
		// contribution at its level is collected so it can be taken out of the statistics below.
		// The main and sub entries stay 0 and are not subtracted. For a job with no mapping, main
		// and sub are NUM, so all four are collected.
		for( int i = 0 ; i < base_param.Length ; i++ )
		{
			// メイン・サブは除外
			if( i == (int)main || i == (int)sub ){ continue; }
			
			base_param[i] = info.CalcEquipBaseParam( (GDSItemConfig.EQUIP_PARAM)i, equip.item_lv );
		}
		
		// MAG is a fifth of the four adjusted statistics plus the equipment MAG increment.
		// Example: 100, 60, 40 and 50 with an increment of 10 give 250 / 5 + 10 = 60.
		ushort val = (ushort)
			CalcBtlRsltMag(
				GetStr( true, _without_set_eff, _lv_sync, _without_rank_eff ) - base_param[(int)GDSItemConfig.EQUIP_PARAM.STR],
				GetMnd( true, _without_set_eff, _lv_sync, _without_rank_eff ) - base_param[(int)GDSItemConfig.EQUIP_PARAM.MND],
				GetDex( true, _without_set_eff, _lv_sync, _without_rank_eff ) - base_param[(int)GDSItemConfig.EQUIP_PARAM.DEX],
				GetQui( true, _without_set_eff, _lv_sync, _without_rank_eff ) - base_param[(int)GDSItemConfig.EQUIP_PARAM.QUI],
				CalcBtlRslt( GDSCharaParam.BTL_STATUS.MAG, _without_set_eff, _without_rank_eff )
			);
		
		return ( _lv_sync ) ? CalcLvCapBtlStatus( val, GDSCharaParam.BTL_STATUS.MAG ) : val;
	}

	/// <summary> 戦闘AGI値 </summary>
	public ushort CalcBtlRsltAgi( bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		ushort val = (ushort)
			CalcBtlRsltAgi(
				GetAgi( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				CalcBtlRslt( GDSCharaParam.BTL_STATUS.AGI, _without_set_eff, _without_rank_eff )
			);
		
		return ( _lv_sync ) ? CalcLvCapBtlStatus( val, GDSCharaParam.BTL_STATUS.AGI ) : val;
	}

	/// <summary> ATKメイン値 </summary>
	public ushort CalcBtlRsltAtkMain( bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		// Returns only the job's main statistic, without the half-sub term, the equipment ATK
		// increment or the cap on the combined value.
		return (ushort)
			CalcRsltAtkMain(
				CurJobID,
				GetStr( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				GetMnd( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				GetDex( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				GetQui( true, _without_set_eff, _lv_sync, _without_rank_eff )
			);
	}

	/// <summary> ATKサブ値 </summary>
	public ushort CalcBtlRsltAtkSub( bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		return (ushort)
			CalcRsltAtkSub(
				CurJobID,
				GetStr( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				GetMnd( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				GetDex( true, _without_set_eff, _lv_sync, _without_rank_eff ),
				GetQui( true, _without_set_eff, _lv_sync, _without_rank_eff )
			);
	}
	
	/// <summary> 戦闘ATKスキル値 </summary>
	public ushort CalcBtlRsltAtkSkill( bool _without_set_eff=false, bool _lv_sync=false, bool _without_rank_eff=false ){
		return CalcBtlRslt(  GDSCharaParam.BTL_STATUS.ATK, _without_set_eff, _without_rank_eff );
	}
	
	/// <summary> 計算結果戦闘　使用値算出 通常攻撃のメインステータス </summary>
	public int CalcRsltAtkMain( GameDataCommon.JOB _job_id, int _str, int _mnd, int _dex, int _qui ){
		// An unknown job yields 0; the sub version below does the same.
		int val = 0;
		
		switch( _job_id )
		{
			case GameDataCommon.JOB.SOLDIER:	// ちぇんじゃ：パワー-テクニック
				val = _str;
				break;
			case GameDataCommon.JOB.MAGE:		// まじゃでぶ：テクニック-スピード
				val = _mnd;
				break;
			case GameDataCommon.JOB.THIEF:		// GNドコたん？：スピード-パワー
				val = _qui;
				break;
			case GameDataCommon.JOB.BARD:		// からす？：高速-技巧
				val = _dex;
				break;
			default:
				break;
		}
		
		return val;
	}
	
	/// <summary> 計算結果戦闘　使用値算出 通常攻撃のサブステータス </summary>
	public int CalcRsltAtkSub( GameDataCommon.JOB _job_id, int _str, int _mnd, int _dex, int _qui ){
		int val = 0;
		
		switch( _job_id )
		{
			case GameDataCommon.JOB.SOLDIER:	// ちぇんじゃ：パワー-テクニック
				val = _mnd;
				break;
			case GameDataCommon.JOB.MAGE:		// まじゃでぶ：テクニック-スピード
				val = _dex;
				break;
			case GameDataCommon.JOB.THIEF:		// GNドコたん？：スピード-パワー
				val = _str;
				break;
			case GameDataCommon.JOB.BARD:		// からす？：高速-技巧
				val = _qui;
				break;
			default:
				break;
		}
		
		return val;
	}

	/// <summary> 計算結果戦闘　使用値算出 戦闘ATK値 </summary>
	public static int CalcBtlRsltAtk( GameDataCommon.JOB _job_id, int _str, int _mnd, int _dex, int _qui, int _add_val=0 ){
		// Integer division halves the sub statistic. Example: SOLDIER with STR 100, MND 61 and
		// _add_val 20 gives 100 + 30 + 20 = 150. An unknown job gets only _add_val.
		int val = 0;
		
		switch( _job_id )
		{
			case GameDataCommon.JOB.SOLDIER:	// ちぇんじゃ：パワー-テクニック
				val = _str + ( _mnd / 2 );//str mnd
				break;
			case GameDataCommon.JOB.MAGE:		// まじゃでぶ：テクニック-スピード
				val = _mnd + ( _dex / 2 );//mnd, dex
				break;
			case GameDataCommon.JOB.THIEF:		// GNドコたん？：スピード-パワー
				val = _qui + ( _str / 2 );//qui, str
				break;
			case GameDataCommon.JOB.BARD:		// からす？：高速-技巧
				val = _dex + ( _qui / 2 );//dex, qui
				break;
			default:
				break;
		}
		
		val += _add_val;
		
		return val;
	}

	/// <summary> 計算結果戦闘　使用値算出 戦闘DEF値 </summary>
	public static int CalcBtlRsltDef( int _def, int _add_val=0 ){
		// DEF, and AGI below, are the statistic plus its increment, with no weighting.
		int val = _def;
		val += _add_val;
		return val;
	}

	/// <summary> 計算結果戦闘　使用値算出 戦闘MAG攻撃値 </summary>
	public static int CalcBtlRsltMag( int _str, int _mnd, int _dex, int _qui, int _add_val=0 ){
		int val = ( _str + _mnd + _dex + _qui ) / 5;
		val += _add_val;
		return val;
	}

	/// <summary> 計算結果戦闘　使用値算出 戦闘AGI値 </summary>
	public static int CalcBtlRsltAgi( int _agi, int _add_val=0 ){
		int val = _agi;
		val += _add_val;
		return val;
	}

	/// <summary> 指定ジョブ種別でメインプロパティとなる装備パラメータ種別を取得 </summary>
	public static GDSItemConfig.EQUIP_PARAM GetJobProperEquipParam( GameDataCommon.JOB _job )
	{
		// Jobs outside the four return NUM, which CalcBtlRsltMag then matches against no parameter
		// index.
		GDSItemConfig.EQUIP_PARAM main_param = GDSItemConfig.EQUIP_PARAM.NUM;
		
		switch( _job )
		{
			case GameDataCommon.JOB.SOLDIER:	// ちぇんじゃ：パワー-テクニック
				main_param = GDSItemConfig.EQUIP_PARAM.STR;//str mnd
				break;
			case GameDataCommon.JOB.MAGE:		// まじゃでぶ：テクニック-スピード
				main_param = GDSItemConfig.EQUIP_PARAM.MND;//mnd, dex
				break;
			case GameDataCommon.JOB.THIEF:		// GNドコたん？：スピード-パワー
				main_param = GDSItemConfig.EQUIP_PARAM.QUI;//qui, str
				break;
			case GameDataCommon.JOB.BARD:		// からす？：高速-技巧
				main_param = GDSItemConfig.EQUIP_PARAM.DEX;//dex, qui
				break;
			default:
				break;
		}
		
		return main_param;
	}

	/// <summary> 指定ジョブ種別でサブプロパティとなる装備パラメータ種別を取得 </summary>
	public static GDSItemConfig.EQUIP_PARAM GetJobSubProperEquipParam( GameDataCommon.JOB _job )
	{
		GDSItemConfig.EQUIP_PARAM main_param = GDSItemConfig.EQUIP_PARAM.NUM;
		
		switch( _job )
		{
			case GameDataCommon.JOB.SOLDIER:	// ちぇんじゃ：パワー-テクニック
				main_param = GDSItemConfig.EQUIP_PARAM.MND;//str mnd
				break;
			case GameDataCommon.JOB.MAGE:		// まじゃでぶ：テクニック-スピード
				main_param = GDSItemConfig.EQUIP_PARAM.DEX;//mnd, dex
				break;
			case GameDataCommon.JOB.THIEF:		// GNドコたん？：スピード-パワー
				main_param = GDSItemConfig.EQUIP_PARAM.STR;//qui, str
				break;
			case GameDataCommon.JOB.BARD:		// からす？：高速-技巧
				main_param = GDSItemConfig.EQUIP_PARAM.QUI;//dex, qui
				break;
			default:
				break;
		}
		
		return main_param;
	}

	/// <summary> 戦闘実行。充当時使用値を算出 </summary>
	private ushort CalcBtlRslt( GDSCharaParam.BTL_STATUS _btl_stat, bool _without_set_eff=false, bool _without_rank_eff=false ){
		// Reads the derived-value increment, optionally removes the set and rank shares, and
		// floors the result at 0 with no upper cap.
		int val = EquipBtlRsltStatus[(int)_btl_stat];
		if( _without_set_eff ){ val -= EquipBtlRsltSetEffStatus[(int)_btl_stat]; }		// セット効果を削除
		if (_without_rank_eff) { val -= EquipBtlRsltRankEffStatus[(int)_btl_stat]; }	// ランク効果を削除
		
		if( val < 0 ){
			val = 0;
		}
		
		return (ushort)val;
	}

	/// <summary> レベル制限でかかる数値を算出 この機能はパーティメンバーのみ </summary>
	private ushort CalcLvCapBtlStatus( ushort _val, GDSCharaParam.BTL_STATUS _param_type )
	{
		// Same sync test as GetBtlVal, but the cap comes from the table's derived-value entry
		// rather than its base-statistic entry.
		if( PartyCharaType != PARTY_CHARA_TYPE.PLAYER_NPC ){ return _val; }

		byte player_highest_job_lv	= PlayDataManager.PlayerData.PlayerStatus.HighestJobLv;
		
		// 自分以外が対象の場合
		if( CurJobLv - player_highest_job_lv <= 5 ){ return _val; }
		
		byte max_lv = (byte)( player_highest_job_lv + 5 );
		
		GDSCharaParam.CharaParamCap cap = GameDataManager.CharaParam.SearchLvCapCharaParam( max_lv );
		
		int cap_val = cap.GetBtlStatus( _param_type );
		
		return (ushort)Mathf.Min( _val, cap_val );
	}

	/// <summary> 調整状態を返す この機能はパーティメンバーのみ </summary>
	public bool IsLvSyncStatus( byte _player_highest_lv )
	{
		// The difference is computed in int, so a character below the player's level gives a
		// negative difference and is not synced.
		return ( PartyCharaType == PARTY_CHARA_TYPE.PLAYER_NPC && CurJobLv - _player_highest_lv > 5 );
	}

	/// <summary> ベースステータスが調整によって同等以下になったか返す この機能はパーティメンバーのみ </summary>
	public bool IsLvSyncStatusBaseParam( GDSCharaParam.BTL_BASE_STATUS _param_type )
	{
		if( !IsLvSyncStatus( PlayDataManager.PlayerData.PlayerStatus.HighestJobLv ) ){ return false; }

		// After the sync check, it compares two GetBtlVal readings that differ only in the sync
		// flag, both including equipment with set and rank shares. normal_val is the reading with
		// sync on and sync_val the one with sync off; the result is true when the synced reading
		// is lower.
		ushort max_val  = ( _param_type == GDSCharaParam.BTL_BASE_STATUS.HP ) ? HP_MAX_VAL : STATUS_MAX_VAL;
		ushort normal_val = GetBtlVal( _param_type, max_val, true,  false, true,  false ); //装備効果のばする
		ushort sync_val   = GetBtlVal( _param_type, max_val, true,  false, false, false );
		
		return ( normal_val < sync_val );
	}

	/// <summary> 戦闘値が調整によって同等以下になったか返す この機能はパーティメンバーのみ </summary>
	public bool IsLvSyncStatusBtlParam( GDSCharaParam.BTL_STATUS _param_type )
	{
		if( !IsLvSyncStatus( PlayDataManager.PlayerData.PlayerStatus.HighestJobLv ) ){ return false; }
		
		// Both readings are first taken for ATK and then replaced inside the switch, so a type not
		// listed there is compared using ATK.
		ushort normal_val = CalcBtlRsltAtk( false, true, false ); //装備効果のばする
		ushort sync_val = CalcBtlRsltAtk( false, false, false );

		switch( _param_type )
		{
			case GDSCharaParam.BTL_STATUS.ATK :
				normal_val = CalcBtlRsltAtk( false, true,  false ); //装備効果のばする
				sync_val   = CalcBtlRsltAtk( false, false, false );
				break;
			case GDSCharaParam.BTL_STATUS.DEF :
				normal_val = CalcBtlRsltDef( false, true,  false ); //装備効果のばする
				sync_val   = CalcBtlRsltDef( false, false, false );
				break;
			case GDSCharaParam.BTL_STATUS.MAG :
				normal_val = CalcBtlRsltMag( false, true,  false ); //装備効果のばする
				sync_val   = CalcBtlRsltMag( false, false, false );
				break;
			case GDSCharaParam.BTL_STATUS.AGI :
				normal_val = CalcBtlRsltAgi( false, true,  false ); //装備効果のばする
				sync_val   = CalcBtlRsltAgi( false, false, false );
				break;
		}

		return ( normal_val < sync_val );
	}

	//=========================================================================
	// 見た目.
	//=========================================================================

	/// <summary> フィールドモデル頭部表示状態 </summary>
	public enum EQUIP_VISIBLE{
		/// <summary>
		/// UNKNOWN is both the default and the value SetByNetInfo treats as leaving the current
		/// setting unchanged.
		/// </summary>
		UNKNOWN = 0,
		VISIBLE,
		INVISIBLE,
	};

	public EQUIP_VISIBLE HelmVisible{
		get { return (EQUIP_VISIBLE)c_helm_visible.Value; }
		set { c_helm_visible.Value = (sbyte)value; }
	}
	private csbyte c_helm_visible	= new csbyte((sbyte)EQUIP_VISIBLE.UNKNOWN);

	/// <summary>
	/// Writing false stores VISIBLE, not UNKNOWN, so after any write through this property the
	/// state is no longer UNKNOWN.
	/// </summary>
	public bool IsHelmHide {
		get { return HelmVisible == EQUIP_VISIBLE.INVISIBLE; }
		set {
			if( value ){
				HelmVisible = EQUIP_VISIBLE.INVISIBLE;
			}else{
				HelmVisible = EQUIP_VISIBLE.VISIBLE;
			}
		}
	}

	/// <summary> 自作アバター情報 </summary>
	public CharaMakeData CharaMake{
		get { return m_chara_make; }
		set { m_chara_make = value; }
	}
	/// <summary>
	/// Starts as CharaMakeData.DummyData. SetByNetInfo and Load write into whatever instance is
	/// held at the time.
	/// </summary>
	private CharaMakeData m_chara_make = CharaMakeData.DummyData;

	/// <summary> マウント </summary>
	public uint RideItem{
		get { return c_ride_item.Value; }
		set { c_ride_item.Value = value; }
	}
	private cuint c_ride_item		= new cuint(0);

	/// <summary> 称号 </summary>
	public uint[] GetTitleID()
	{ 
		// Returns a new three-entry copy on each call. SetTitleID reads exactly the first three
		// entries of its argument.
		return new uint[]{ c_title[0], c_title[1], c_title[2] };
	}
	public void SetTitleID(uint[] _new_id)
	{
		c_title[0] = _new_id[0];
		c_title[1] = _new_id[1];
		c_title[2] = _new_id[2];
	}
	private cArray<cuint,uint>	c_title	= new cArray<cuint,uint>(3);

	/// <summary> 看板メッセージ </summary>
	public string BarMessage{
		get { return c_bar_message.Value; }
		// A null message is stored as an empty string.
		set { c_bar_message.Value = value==null ? string.Empty : value; }
	}
	private cstring c_bar_message	= new cstring(string.Empty);
	
	//=========================================================================
	// ジョブ
	//=========================================================================
	
	/// <summary> 指定ジョブのレベルを取得(未指定は現在のジョブ) </summary>
	public byte GetJobLv( GameDataCommon.JOB _job_id=GameDataCommon.JOB.NONE )
	{
		GameDataCommon.JOB job_id = _job_id;
		// NONE selects the current job; any other ID goes through GetJobIndex.
		if( job_id == GameDataCommon.JOB.NONE ){ job_id = CurJobID; }
		
		int job_idx = GetJobIndex(job_id);
		return JobLv[job_idx];
	}

	/// <summary> 指定ジョブがレベル上限に達しているかどうか(未指定は現在のジョブ) </summary>
	public bool IsLimitJobLv( GameDataCommon.JOB _job_id=GameDataCommon.JOB.NONE )
	{
		GameDataCommon.JOB job_id = _job_id;
		if( job_id == GameDataCommon.JOB.NONE ){ job_id = CurJobID; }
		
		// 解放フェーズ算出.
		int phase =0;
		// The phase ends up as the highest unlock phase whose flag is set for this job; the flag
		// table is indexed by raw job ID.
		for(int i=0;i<UNLOCK_LEVEL_CAP_NUM;i++)
		{
			if(PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(UNLOCK_LEVEL_CAP_JOB_FLAG[i][(int)job_id]) == true)
			{
				phase = i+1;
			}
		}
		
		// Example: a job at level 35 with no unlock flag is in phase 0 and counts as capped, since
		// 35 >= 35. With the flag set, the cap becomes 50.
		return GetJobLv(job_id) >= JOB_LEVEL_CAPS[phase].max;
	}


	/// <summary> 指定ジョブで現在の経験値取得(ジョブ全体からではなく次のレベルにいくまでの現在値) </summary>
	public uint GetJobNowExp( GameDataCommon.JOB _job_id=GameDataCommon.JOB.NONE, uint _next_exp=0 )
	{
		GameDataCommon.JOB job_id = _job_id;
		if( job_id == GameDataCommon.JOB.NONE ){ job_id = CurJobID; }
		
		// Earned experience within the level is the full requirement minus what is still missing.
		// Example: a requirement of 200 with 50 missing gives 150. A caller can pass _next_exp to
		// measure against a different requirement; the subtraction is unsigned.
		uint next_exp = (_next_exp > 0) ? _next_exp : GetJobNextExp( job_id );
		
		int job_idx = GetJobIndex( job_id );
		return next_exp - JobNowNextExp[job_idx];
	}

	/// <summary> 指定ジョブで次のレベルまで必要な経験値取得(未指定は現在のジョブ) </summary>
	public uint GetJobNextExp( GameDataCommon.JOB _job_id=GameDataCommon.JOB.NONE )
	{
		GameDataCommon.JOB job_id = _job_id;
		if( job_id == GameDataCommon.JOB.NONE ){ job_id = CurJobID; }
		
		int job_idx = GetJobIndex(job_id);
		return CalcJobNextExp( (int)job_id, JobLv[job_idx] );
	}

	/// <summary> ジョブレベルの中で最高のレベルを取得 </summary>
	public byte GetHighestJobLv()
	{
		byte highest_lv = 0;
		// Scans all four job levels, not just the current job.
		foreach( byte lv in JobLv ){
			if( lv > highest_lv ){
				highest_lv = lv;
			}
		}
		return highest_lv;
	}
	
	/// <summary> 指定生産種別の創作レベルを取得 </summary>
	public byte GetCreateLv( PuzzleManager.MakeType _create_type, bool _check_item = false )
	{
		int create_idx = GetCreateIndex(_create_type);
		byte lv = CreateLv[create_idx];

		// With _check_item set for the player, a type the make menu reports as unavailable reads
		// as level 0. Other characters always get the stored level.
		if( IsPlayer && _check_item )
		{
			if( !MenuMake.IsMakeEnable( (int)_create_type ) ){
				lv = 0;
			}
		}

		return lv;
	}

	/// <summary> 指定生産種別がレベル上限に達しているかどうか </summary>
	public bool IsLimitCreateLv( PuzzleManager.MakeType _create_type )
	{
		// Compares the stored level, without the item check, against 99.
		return GetCreateLv( _create_type ) >= CREATE_LV_LIMIT;
	}

	/// <summary> 指定生産種別で現在の経験値取得(生産種別全体からではなく次のレベルにいくまでの現在値) </summary>
	public uint GetCreateNowExp( PuzzleManager.MakeType _create_type, uint _next_exp = 0 )
	{
		uint next_exp = (_next_exp > 0) ? _next_exp : GetCreateNextExp( _create_type );
		
		int create_idx = GetCreateIndex( _create_type );
		// The unsigned difference is cast to int, so a remainder larger than the requirement comes
		// out negative and is floored to 0.
		int now = (int)(next_exp - CreateNowNextExp[create_idx]);
		if( now < 0 ){ now = 0; }
		
		return (uint)now;
	}

	/// <summary> 指定生産種別で次のレベルまで必要な経験値取得 </summary>
	public uint GetCreateNextExp( PuzzleManager.MakeType _create_type )
	{
		int create_idx = GetCreateIndex(_create_type);
		return CalcCreateNextExp( (int)_create_type, CreateLv[create_idx] );
	}

	/// <summary> 創作レベルの中で最高のレベルを取得 </summary>
	public byte GetHighestCreateLv()
	{
		byte highest_lv = 0;
		for(int i = 0; i < CreateLv.Length; i++ ){
			// プレイヤーの場合、持っていない生産種別が対象となる場合があるので
			if( IsPlayer ){
				// For the player, types the make menu reports as unavailable are skipped, so their
				// stored levels do not count toward the highest.
				if( !MenuMake.IsMakeEnable( i ) ){ continue; }
			}

			if( CreateLv[i] > highest_lv ){
				highest_lv = CreateLv[i];
			}
		}
		return highest_lv;
	}

	/// <summary> 指定採取種別の創作レベルを取得 </summary>
	public byte GetGatherLv( PickingManager.PickingType _gather_type, bool _check_item = false )
	{
		int gather_idx = GetGatherIndex(_gather_type);
		byte lv = GatherLv[gather_idx];

		if( IsPlayer && _check_item )
		{
			if( !PickingManager.IsEnablePickingType( _gather_type ) ){
				lv = 0;
			}
		}

		return lv;
	}

	/// <summary> 指定採取種別がレベル上限に達しているかどうか </summary>
	public bool IsLimitGatherLv( PickingManager.PickingType _gather_type )
	{
		return GetGatherLv( _gather_type ) >= GATHER_LV_LIMIT;
	}

	/// <summary> 指定採取種別で現在の経験値取得(採取種別全体からではなく次のレベルにいくまでの現在値) </summary>
	public uint GetGatherNowExp( PickingManager.PickingType _gather_type, uint _next_exp = 0 )
	{
		uint next_exp = (_next_exp > 0) ? _next_exp : GetGatherNextExp( _gather_type );
		
		int gather_idx = GetGatherIndex( _gather_type );
		int now = (int)( next_exp - GatherNowNextExp[gather_idx] );
		// Same earned-within-level calculation and floor as the crafting version.
		if( now < 0 ){ now = 0; }
		
		return (uint)now;
	}

	/// <summary> 指定採取種別で次のレベルまで必要な経験値取得 </summary>
	public uint GetGatherNextExp( PickingManager.PickingType _gather_type )
	{
		int gather_idx = GetGatherIndex(_gather_type);
		return CalcGatherNextExp( (int)_gather_type, GatherLv[gather_idx] );
	}

	/// <summary> 勘択レベルの中で最高のレベルを取得 </summary>
	public byte GetHighestGatherLv()
	{
		byte highest_lv = 0;
		
		for(int i = 0; i < GatherLv.Length; i++ ){
			// プレイヤーの場合、持っていない生産種別が対象となる場合があるので
			if( IsPlayer ){
				if( !PickingManager.IsEnablePickingType((PickingManager.PickingType)i ) ){ continue; }
			}
			if( GatherLv[i] > highest_lv ){
				highest_lv = GatherLv[i];
			}
		}
		return highest_lv;
	}

	/// <summary> 達人レベル上限に達しているか </summary>
	public bool IsLimitFameLv()
	{
		return FameLv >= FAME_LV_LIMIT;
	}
	
	/// <summary> 現在の経験値取得(全体からではなく次のレベルにいくまでの現在値) </summary>
	public uint GetFameNowExp( )
	{
		// Subtracts in int and floors at 0, so a remainder above the requirement reads as 0
		// earned.
		int now = (int)GetFameNextExp() - (int)FameNowNextExp;
		if( now < 0 ){ now = 0; }
		return (uint)now;
	}

	/// <summary> 次のレベルまで必要な経験値取得 </summary>
	public uint GetFameNextExp( )
	{
		return CalcFameNextExp( 0, FameLv );
	}

	//=========================================================================
	// 計算
	//=========================================================================

	/// <summary> 雇用金を算出 </summary>
	public int CalcHireMoney( bool _is_friend=false )
	{
		// The fee is the base fee times the current job level times a rate chosen by the player's
		// status card value: 7 makes it 0, 6 halves it, anything else keeps it whole. Example:
		// base 100, level 30 and card 6 give 1500.
		int base_money = GameDataManager.OutSideParam.Param.add_member_base_money;
		float rate = 1.0f;

		if( PlayDataManager.PlayerData.StatusCard == 7 )
		{
			rate = 0.0f;
		}
		else if( PlayDataManager.PlayerData.StatusCard == 6 )
		{
			rate = 0.5f;
		}

		return ( (int)( base_money * CurJobLv * rate ) );
	}

	public int GetPartyIndex()
	{
		// Searches the first PartyNum party members by PlayerID and returns the first match's
		// index, or -1.
		int num = PlayDataManager.PlayerData.PartyNum;
		for( int i = 0 ; i < num ; ++i )
		{
			if( PlayDataManager.PlayerData.PartyStatus[i].PlayerID == PlayerID )
			{
				return i;
			}
		}

		return -1;
	}


	//=========================================================================
	// 初期化
	//=========================================================================

	/// <summary> 初期化 </summary>
	public void InitStatus( PARTY_CHARA_TYPE _party_chara_type = PARTY_CHARA_TYPE.PLAYER_NPC )
	{
		// 種別
		PartyCharaType = _party_chara_type;

		// 各ジョブの経験値初期化
		GameDataCommon.JOB job_id = GameDataCommon.JOB.SOLDIER;	// 0は含まない
		// Resets every job's remainder to the full requirement of its current level, dropping
		// progress within the level. The job ID advances with the index, so index i pairs with ID
		// i + 1.
		for( int i = 0 ; i < JOB_TYPE_NUM ; i++ )
		{
			JobNowNextExp[i] = CalcJobNextExp( (int)job_id, JobLv[i] );
			job_id ++;
		}
		
		for( int i = 0 ; i < CREATE_TYPE_NUM ; i++ )
		{
			// For the player, crafting and gathering tracks at level 0 are raised to 1 before
			// their requirements are computed.
			if( IsPlayer )
			{
				if( CreateLv[i] <= 0 ){ CreateLv[i] = 1; }
			}

			CreateNowNextExp[i] = CalcCreateNextExp(i,CreateLv[i]);
		}
		
		for( int i = 0 ; i < GATHER_TYPE_NUM ; i++ )
		{
			if( IsPlayer )
			{
				if( GatherLv[i] <= 0){ GatherLv[i] = 1; }
			}

			GatherNowNextExp[i] = CalcGatherNextExp(i,GatherLv[i]);
		}

		// Fame is raised to at least level 1, and its remainder is reset to the full requirement.
		if( FameLv <= 0){ FameLv = 1; }
		FameNowNextExp = CalcFameNextExp(0,FameLv);
		
		// ベースステータスを調整.
		UpadateBaseBtlStatus(false);
		// Same recompute order as SetByNetInfo: battle bases, crafting and gathering bases,
		// equipment increments. It ends with a full refill of HP and MP.
		UpadateBaseCreateStatus(true, true);
		
		// 装備による増加値を調整.
		UpadateEquipStatus();

		// HP・MP全快.
		RecoverHpMp();
	}


	//-------------------------------------------------------------------------
	// ステータス調整
	//-------------------------------------------------------------------------

	/// <summary> ベースステータスを調整 </summary>
	public void UpadateBaseBtlStatus( bool _adujust_just = false )
	{
		// When the job has no table entry the method returns early and the previous base values
		// stay. _adujust_just clamps current HP and MP to the new maxima.
		GDSCharaParam.CharaParam param = GameDataManager.CharaParam.SearchCharaParam(CurJobID);
		if( param == null ){ return; }

		byte lv = CurJobLv;
		for( int i = 0; i < GDSCharaParam.BTL_BASE_STATUS_NUM; ++i )
		{
			BaseBtlStatus[i] = param.CalcBtlStatus( (GDSCharaParam.BTL_BASE_STATUS)i, lv );
		}

		// 調整を行うか
		if( _adujust_just ){
			// HP・MPが最大値を越えた場合調整
			AdjustHpMp();
		}
	}
	
	/// <summary> ベースステータスを調整 </summary>
	public void UpadateBaseCreateStatus( bool _update_create, bool _update_gather )
	{
		// CP and CRE come from the sum of the four crafting levels, and GP and GAT from the sum of
		// the four gathering levels, each measured against 99 × 4 = 396. Example: crafting levels
		// 10, 5, 0 and 1 give 16 out of 396. Levels come from the item-checked getters, so a
		// player's unavailable types count as 0.
		if( !_update_create && !_update_gather ){ return; }
		
		GDSCharaParam.CharaParam param = GameDataManager.CharaParam.SearchCharaParam(CurJobID);
		if( param == null ){ return; }

		if( _update_create )
		{
			ushort create_lv = 0;
			for( int i = 0 ; i < CREATE_TYPE_NUM ; i++ )
			{
				create_lv += GetCreateLv( (PuzzleManager.MakeType)i, true );
			}
			
			if( create_lv < 0 )
			{
				create_lv = 1;
			}
			ushort max_create_lv = (ushort)(CREATE_LV_MAX*CREATE_TYPE_NUM);
	
			BaseCreateStatus[ (int)GDSCharaParam.CREATE_STATUS.CP ]  = param.CalcCreateStatus( GDSCharaParam.CREATE_STATUS.CP,  create_lv, max_create_lv );
			BaseCreateStatus[ (int)GDSCharaParam.CREATE_STATUS.CRE ] = param.CalcCreateStatus( GDSCharaParam.CREATE_STATUS.CRE, create_lv, max_create_lv );
		}
		
		if( _update_gather )
		{
			ushort gather_lv = 0;
			for( int i = 0 ; i < GATHER_TYPE_NUM ; i++ )
			{
				gather_lv += GetGatherLv( (PickingManager.PickingType)i, true );
			}
			
			if( gather_lv < 0 )
			{
				gather_lv = 1;
			}
			ushort max_gather_lv = (ushort)(GATHER_LV_MAX*GATHER_TYPE_NUM);
	
			BaseCreateStatus[ (int)GDSCharaParam.CREATE_STATUS.GP ]  = param.CalcCreateStatus( GDSCharaParam.CREATE_STATUS.GP,  gather_lv, max_gather_lv );
			BaseCreateStatus[ (int)GDSCharaParam.CREATE_STATUS.GAT ] = param.CalcCreateStatus( GDSCharaParam.CREATE_STATUS.GAT, gather_lv, max_gather_lv );
		}
	}
	
	/// <summary> 装備による増加値を調整 </summary>
	public void UpadateEquipStatus(bool _adujust_just = true)
	{
		// Everything is rebuilt from zero on each call, so it has to run again after any change to
		// bases, equipment, abilities or job. Each source is summed into temporary arrays first
		// and then added to the totals.
		ResetEquipStatus();
		
		// 特殊能力スキルによる増加値を調整.
		GDSItemConfig item_config = GameDataManager.ItemConfig;

		short[] add_btl_sts  = new short[GDSCharaParam.BTL_BASE_STATUS_NUM];
		short[] add_rslt_sts = new short[GDSCharaParam.BTL_STATUS_NUM];
		short[] add_crt_sts  = new short[GDSCharaParam.CREATE_STATUS_NUM];

		// Slots holding 0 and codes with no rune entry are skipped. Each rune contributes its
		// single equipment skill.
		foreach (uint cd in AbilitySlot)
		{
			if (cd == 0)
			{
				continue;
			}
			GDSItemConfig.RuneInfo info = item_config.SearchRune(cd);
			if (info == null)
			{
				continue;
			}
			_UpadateEquipStatusForESkill(info.eskill, ref add_btl_sts, ref add_rslt_sts, ref add_crt_sts);
		}

		for (int i = 0; i < EquipBtlStatus.Length; ++i)
		{
			EquipBtlStatus[i] += add_btl_sts[i];
		}
		for (int i = 0; i < EquipBtlRsltStatus.Length; ++i)
		{
			EquipBtlRsltStatus[i] += add_rslt_sts[i];
		}
		for (int i = 0; i < EquipCreateStatus.Length; ++i)
		{
			EquipCreateStatus[i] += add_crt_sts[i];
		}
		
		// 装備品によるステータス増加値を調整.
		add_btl_sts = new short[GDSCharaParam.BTL_BASE_STATUS_NUM];
		add_rslt_sts = new short[GDSCharaParam.BTL_STATUS_NUM];
		add_crt_sts = new short[GDSCharaParam.CREATE_STATUS_NUM];
		int[] count = new int[4];
		foreach( EquipItemStatus equip in EquipSlot )
		{
			if (equip == null)
			{
				continue;
			}
			GDSItemConfig.EquipInfo info = item_config.SearchEquip(equip.item_id, CurJobID);
			if (info == null)
			{
				continue;
			}
			// Equipment parameter i is added to base statistic 2 + i, so the first two base
			// entries get nothing from equipment parameters, only from skills.
			int idx = 2;
			for (int i = 0; i < GDSItemConfig.EQUIP_PARAM_NUM; i++)
			{
				EquipBtlStatus[idx] += info.CalcEquipBaseParam((GDSItemConfig.EQUIP_PARAM)i, equip.item_lv);
				idx++;
			}
			foreach (GDSItemConfig.EquipSkill eskill in equip.eskill_list)
			{
				_UpadateEquipStatusForESkill(eskill, ref add_btl_sts, ref add_rslt_sts, ref add_crt_sts);
			}

			// ランク増加値を調整
			if (info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON)
			{
				// Shields feed rank entries 1 and 3, other weapons except NO_WEAPON feed entries 0
				// and 2, and armor with a type up to EARRING feeds 1 and 3. Each stores rank + 1
				// and counts the item for averaging.
				if (info.item_type == (uint)GDSItemConfig.TYPE.SHIELD)
				{
					EquipBtlStsRank[1] += ((info.equip_st_rank[1] + 1));
					count[1]++;
					EquipBtlStsRank[3] += ((info.equip_st_rank[3] + 1));
					count[3]++;
				}
				else if (info.item_type != (uint)GDSItemConfig.TYPE.NO_WEAPON)
				{
					EquipBtlStsRank[0] += ((info.equip_st_rank[0] + 1));
					count[0]++;
					EquipBtlStsRank[2] += ((info.equip_st_rank[2] + 1));
					count[2]++;
				}
			}else if (info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR)
			{
				if (info.item_type <= (uint)GDSItemConfig.TYPE.EARRING)
				{
					EquipBtlStsRank[1] += ((info.equip_st_rank[1] + 1));
					count[1]++;
					EquipBtlStsRank[3] += ((info.equip_st_rank[3] + 1));
					count[3]+=1;
				}
			}
		}
		// The equipment-skill increments are added to the base totals here. Derived increments go
		// only into entries 2 to 5 of the result array, one entry at a time.
		int atk_status_limit = GameDataManager.OutSideParam.Param.equip_skill_status_limit;
		int min_idx = 0;
		short hp_mp_min = 0;
		short idx_max_val = 0;
		for (int idx = 0; idx < EquipBtlStatus.Length; ++idx)
		{
			hp_mp_min = (short)(GetBtlVal((GDSCharaParam.BTL_BASE_STATUS)idx, ushort.MaxValue, true, false) * atk_status_limit / 100);
			idx_max_val = add_btl_sts[idx];
			EquipBtlStatus[idx] += idx_max_val;
		}
		min_idx = 2;
		hp_mp_min = (short)(CalcBtlRsltAtk() * atk_status_limit / 100);
		idx_max_val = add_rslt_sts[min_idx];
		EquipBtlRsltStatus[min_idx] += idx_max_val;
		min_idx++;
		hp_mp_min = (short)(CalcBtlRsltDef() * atk_status_limit / 100);
		idx_max_val = add_rslt_sts[min_idx];
		EquipBtlRsltStatus[min_idx] += idx_max_val;
		min_idx++;
		hp_mp_min = (short)(CalcBtlRsltMag() * atk_status_limit / 100);
		idx_max_val = add_rslt_sts[min_idx];
		EquipBtlRsltStatus[min_idx] += idx_max_val;
		min_idx++;
		hp_mp_min = (short)(CalcBtlRsltAgi() * atk_status_limit / 100);
		idx_max_val = add_rslt_sts[min_idx];
		EquipBtlRsltStatus[min_idx] += idx_max_val;
		for (int idx = 0; idx < EquipCreateStatus.Length; ++idx)
		{
			idx_max_val = add_crt_sts[idx];
			EquipCreateStatus[idx] += idx_max_val;
		}
		// Turns the sums into averages and removes the +1 offset. Example: ranks 2 and 4 store 3 +
		// 5 = 8; divided by 2 that is 4, minus 1 gives 3. Entries that no item fed stay 0.
		for( int i  = 0 ; i < 4 ; i++ ){
			if( count[i] == 0 ){ continue; }
			EquipBtlStsRank[i] /= count[i];
			EquipBtlStsRank[i] -= 1;
		}

		// セット効果で増減する値を調整.
		GDSItemConfig.SetEffect set_effect = GetSetEffect();
		// At most one set effect applies: the first complete set GetSetEffect finds. Its share is
		// recorded in the separate set arrays and also added to the totals.
		if( set_effect != null && set_effect.eskill!=null )
		{
			add_btl_sts = new short[GDSCharaParam.BTL_BASE_STATUS_NUM];
			add_rslt_sts = new short[GDSCharaParam.BTL_STATUS_NUM];
			add_crt_sts = new short[GDSCharaParam.CREATE_STATUS_NUM];

			for(int i=0;i < set_effect.eskill.Length;i++)
			{
				_UpadateEquipStatusForESkill( set_effect.eskill[i], ref add_btl_sts, ref add_rslt_sts, ref add_crt_sts );
			}

			// 増加値を適用
			for(int i=0;i < GDSCharaParam.BTL_BASE_STATUS_NUM;++i){	EquipBtlSetEffStatus[i]			= add_btl_sts[i];  }
            for(int i=0;i < GDSCharaParam.BTL_STATUS_NUM;++i){	EquipBtlRsltSetEffStatus[i]		= add_rslt_sts[i]; }
			for(int i=0;i < GDSCharaParam.CREATE_STATUS_NUM;++i){	EquipCreateSetEffStatus[i]		= add_crt_sts[i];  }
			for(int i=0;i < EquipBtlStatus.Length;++i){		EquipBtlStatus[i]				+= add_btl_sts[i];  }
			for(int i=0;i < EquipBtlRsltStatus.Length;++i){	EquipBtlRsltStatus[i]			+= add_rslt_sts[i]; }
			for(int i=0;i < EquipCreateStatus.Length;++i){		EquipCreateStatus[i]			+= add_crt_sts[i];  }
		}
		
		// ランクのステータス値を調整.
		if( PartyCharaType == PARTY_CHARA_TYPE.PLAYER )
		{
			// Rank effects apply only to PLAYER. The lookup runs for each equipped item, and the
			// resulting skills are both recorded separately and added to the totals.
			add_btl_sts = new short[GDSCharaParam.BTL_BASE_STATUS_NUM];
			add_rslt_sts = new short[GDSCharaParam.BTL_STATUS_NUM];
			add_crt_sts = new short[GDSCharaParam.CREATE_STATUS_NUM];
			
			foreach( EquipItemStatus equip in EquipSlot )
			{
				if( equip == null ){ continue; }
				GDSItemConfig.EVENT_TYPE	event_type = GDSItemConfig.EVENT_TYPE.INVALID;
				int select_rank = 0;
				GDSItemConfig.EquipSkill[] eskill_list = GameDataManager.ItemConfig.SearchRankEffect( equip.item_id, ref event_type, ref select_rank );
				if( null != eskill_list )
				{
					foreach( GDSItemConfig.EquipSkill eskill in eskill_list )
					{
						_UpadateEquipStatusForESkill( eskill, ref add_btl_sts, ref add_rslt_sts, ref add_crt_sts );
					}
				}
			}
			for (int i = 0; i < GDSCharaParam.BTL_BASE_STATUS_NUM; i++)
			{
				EquipBtlRankEffStatus[i] = add_btl_sts[i];
			}
			for (int i = 0; i < GDSCharaParam.BTL_STATUS_NUM; i++)
			{
				EquipBtlRsltRankEffStatus[i] = add_rslt_sts[i];
			}
			for (int i = 0; i < GDSCharaParam.CREATE_STATUS_NUM; i++)
			{
				EquipCreateRankEffStatus[i] = add_crt_sts[i];
			}
			for (int i = 0; i < EquipBtlStatus.Length; ++i) { EquipBtlStatus[i] += add_btl_sts[i]; }
			for (int i = 0; i < EquipBtlRsltStatus.Length; ++i) { EquipBtlRsltStatus[i] += add_rslt_sts[i]; }
			for (int i = 0; i < EquipCreateStatus.Length; ++i) { EquipCreateStatus[i] += add_crt_sts[i]; }
		}
		// 調整を行うか
		if( _adujust_just ){
			// By default, current HP and MP are clamped to the new maxima so a lost item cannot
			// leave them above the cap.
			AdjustHpMp();
		}
	}

	/// <summary> 装備・特殊能力スキルによる増加値を調整 </summary>
	private void _UpadateEquipStatusForESkill(GDSItemConfig.EquipSkill _eskill, ref short[] _btl_sts, ref short[] _btl_rslt_sts, ref short[] _create_sts)
	{
		// Routes one skill's value by its base_type code. Codes 1–2 go to base HP/MP, 5–8 to
		// derived ATK/DEF/MAG/AGI, 9–10 to CRE/GAT, and 11–16 to base STR, MND, DEX, QUI, DEF and
		// AGI. Any other code, including party-wide and resistance codes, adds nothing here. The
		// value is narrowed to short before adding.
		if (_eskill == null || _eskill.IsNull)
		{
			return;
		}

		short val = (short)_eskill.param_val;
		switch (_eskill.base_type)	// メイン第１桁
		{
			case 1:
				_btl_sts[(int)GDSCharaParam.BTL_BASE_STATUS.HP] += val;
				break;
			case 2:
				_btl_sts[(int)GDSCharaParam.BTL_BASE_STATUS.MP] += val;
				break;

			case 5:
				_btl_rslt_sts[(int)GDSCharaParam.BTL_STATUS.ATK] += val;
				break;
			case 6:
				_btl_rslt_sts[(int)GDSCharaParam.BTL_STATUS.DEF] += val;
				break;
			case 7:
				_btl_rslt_sts[(int)GDSCharaParam.BTL_STATUS.MAG] += val;
				break;
			case 8:
				_btl_rslt_sts[(int)GDSCharaParam.BTL_STATUS.AGI] += val;
				break;

			case 9:
				_create_sts[(int)GDSCharaParam.CREATE_STATUS.CRE] += val;
				break;
			case 10:
				_create_sts[(int)GDSCharaParam.CREATE_STATUS.GAT] += val;
				break;

			case 11:
				_btl_sts[(int)GDSCharaParam.BTL_BASE_STATUS.STR] += val;
				break;
			case 12:
				_btl_sts[(int)GDSCharaParam.BTL_BASE_STATUS.MND] += val;
				break;
			case 13:
				_btl_sts[(int)GDSCharaParam.BTL_BASE_STATUS.DEX] += val;
				break;
			case 14:
				_btl_sts[(int)GDSCharaParam.BTL_BASE_STATUS.QUI] += val;
				break;
			case 15:
				_btl_sts[(int)GDSCharaParam.BTL_BASE_STATUS.DEF] += val;
				break;
			case 16:
				_btl_sts[(int)GDSCharaParam.BTL_BASE_STATUS.AGI] += val;
				break;

			default:
				break;
		}
	}

	//=========================================================================
	// HP・MP調整
	//=========================================================================
	
	/// <summary> 装備による増加値を調整 </summary>
	public void ResetEquipStatus()
	{
		// Zeroes the totals, the rank averages, and the separate set and rank shares, so the next
		// UpadateEquipStatus starts from nothing.
		for (int i = 0; i < EquipBtlStatus.Length; ++i)
		{
			EquipBtlStatus[i] = 0;
		}

		for (int i = 0; i < EquipBtlRsltStatus.Length; ++i)
		{
			EquipBtlRsltStatus[i] = 0;
		}

		for (int i = 0; i < EquipBtlStsRank.Length; ++i)
		{
			EquipBtlStsRank[i] = 0;
		}

		for (int i = 0; i < EquipCreateStatus.Length; ++i)
		{
			EquipCreateStatus[i] = 0;
		}

		for( int i = 0; i < EquipCreateStatus.Length; ++i )
		{
			EquipCreateStatus[i] = 0;
		}

		for( int i = 0; i < EquipBtlSetEffStatus.Length; ++i )
		{
			EquipBtlSetEffStatus[i] = 0;
		}

		for( int i = 0; i < EquipBtlRsltSetEffStatus.Length; ++i )
		{
			EquipBtlRsltSetEffStatus[i] = 0;
		}

		for( int i = 0; i < EquipCreateSetEffStatus.Length; ++i )
		{
			EquipCreateSetEffStatus[i] = 0;
		}

		for (int i = 0; i < EquipBtlRankEffStatus.Length; ++i)
		{
			EquipBtlRankEffStatus[i] = 0;
		}

		for (int i = 0; i < EquipBtlRsltRankEffStatus.Length; ++i)
		{
			EquipBtlRsltRankEffStatus[i] = 0;
		}

		for (int i = 0; i < EquipCreateRankEffStatus.Length; ++i)
		{
			EquipCreateRankEffStatus[i] = 0;
		}
	}
	
	/// <summary> HPとMPを回復 </summary>
	public void RecoverHpMp()
	{
		RecoverHp();
		RecoverMp();
	}

	/// <summary> HP・MPが装備値や基礎値などによって上限値を越えた場合の調整 </summary>
	public void AdjustHpMp()
	{
		// Only lowers values; HP or MP already below the maxima is left alone.
		if( NowHp > MaxHp ){
			NowHp = MaxHp;
		}
		
		if( NowMp > MaxMp ){
			NowMp = MaxMp;
		}
	}

	/// <summary> HPを全回復 </summary>
	public void RecoverHp()
	{
		NowHp = MaxHp;
	}
	
	/// <summary> MPを全回復 </summary>
	public void RecoverMp()
	{
		NowMp = MaxMp;
	}

	/// <summary> HP満タンか </summary>
	public bool IsFullHp()
	{
		return ( NowHp >= MaxHp );
	}
	
	/// <summary> MP満タンか </summary>
	public bool IsFullMp()
	{
		return (NowMp>=MaxMp);
	}

	//=========================================================================
	// EQUIP(アイテム USのみ)
	//=========================================================================

	public void SetEquip( EQUIUP_PARTS _pos, uint _item_id, byte _item_lv=0, GDSItemConfig.EquipSkill[] _item_eskill_list=null, bool _update_status = true )
	{
		// Builds a new record and copies each given skill into a new EquipSkill, so later changes
		// to the caller's objects do not reach this character. Skill positions not supplied keep
		// the constructor's placeholders. Statistics are recomputed unless _update_status is
		// false.
		EquipItemStatus equip = new EquipItemStatus();

		equip.item_id	= _item_id;
		equip.item_lv	= _item_lv;
		if( _item_eskill_list!= null && _item_eskill_list.Length>0 )
		{
			for(int i=0;i < _item_eskill_list.Length;i++)
			{
				equip.eskill_list[i] = new GDSItemConfig.EquipSkill( _item_eskill_list[i] );
			}
		}

		_SetEquip( _pos, equip, _update_status );
	}

	private void _SetEquip( EQUIUP_PARTS _pos, EquipItemStatus _item_sts, bool _update_status = true )
	{
		// Overwrites the slot whole. Null, as used by RemoveEquip, empties it, and every slot loop
		// in this class skips null.
		EquipSlot[(int)_pos] = _item_sts;

		// 調整を行うか
		if( _update_status ){
			UpadateEquipStatus();
		}
	}

	public void RemoveEquip( EQUIUP_PARTS _pos, bool _update_status = true )
	{
		_SetEquip( _pos, null, _update_status );
	}
	
	/// <summary> すでに装備しているかどうか </summary>
	public bool IsEquip( uint _item_id )
	{
		bool is_equip = false;
		foreach( EquipItemStatus equip in EquipSlot )
		{
			if( equip == null ){ continue; }
			if( equip.item_id == _item_id )
			{
				is_equip = true;
				break;
			}
		}
		return is_equip;
	}

	//=========================================================================
	// SKILL(アイテム USのみ)
	//=========================================================================

	public void SetSkill( int _slot_idx, uint _item_id )
	{
		// Out-of-range indexes are ignored. Skills do not enter statistics, so no recompute
		// follows.
		if( _slot_idx < 0 || _slot_idx >= SKILL_SLOT_NUM ){ return; }

		SkillSlot[_slot_idx] = _item_id;
	}

	public void RemoveSkill( int _slot_idx )
	{
		// Later slots shift down by one and the last is cleared. Example: [5, 7, 9, 0, …] with
		// index 0 removed becomes [7, 9, 0, …].
		if( _slot_idx < 0 || _slot_idx >= SKILL_SLOT_NUM  ){ return; }
		
		// 該当のスロット番号以下を前につめる
		for(int i = _slot_idx; i < (SKILL_SLOT_NUM-1); i++ )
		{
			SkillSlot[i] = SkillSlot[i+1];
		}
		
		// 最後は必ず0にしておく
		SkillSlot[(SKILL_SLOT_NUM-1)] = 0;
	}
	
	/// <summary> 設定済みスキル数 </summary>
	public int SkillNum
	{
		// Counts nonzero skill codes across all eight slots.
		get{ return CheckArrayNum( SkillSlot, SkillSlot.Length, (x,y) => ( x[y] != 0 ) ); }
	}

	/// <summary> 習得スキル数を返します </summary>
	public int LearnedSkillNum
	{
		get
		{
			int ct = 0;
			for (int idx = 0; idx < SKILL_SLOT_NUM; ++idx){
				if (SkillSlot[idx] > 0){
					ct++;
				}
			}
			return ct;
		}
	}

	//=========================================================================
	// ABILITY(アイテム USのみ)
	//=========================================================================

	public void SetAbility( int _slot_idx, uint _item_id, bool _update_status = true )
	{
		// Abilities feed UpadateEquipStatus, so each write recomputes unless told not to. Batch
		// writers such as SetByNetInfo pass false and recompute once at the end.
		if( _slot_idx < 0 || _slot_idx >= ABILITY_SLOT_NUM ){ return; }

		AbilitySlot[_slot_idx] = _item_id;

		// 調整を行うか
		if( _update_status ){
			UpadateEquipStatus();
		}
	}

	public void RemoveAbility( int _slot_idx, bool _update_status = true )
	{
		// Same shift-down as RemoveSkill, followed by a recompute unless _update_status is false.
		if( _slot_idx < 0 || _slot_idx >= ABILITY_SLOT_NUM  ){ return; }
		
		// 該当のスロット番号以下を前につめる
		for(int i = _slot_idx; i < (ABILITY_SLOT_NUM-1); i++ )
		{
			AbilitySlot[i] = AbilitySlot[i+1];
		}
		
		// 最後は必ず0にしておく
		AbilitySlot[(ABILITY_SLOT_NUM-1)] = 0;

		// 調整を行うか
		if( _update_status ){
			UpadateEquipStatus();
		}
	}
	
	/// <summary> 設定済み特殊能力数 </summary>
	public int AbilityNum
	{
		get{ return CheckArrayNum( AbilitySlot, AbilitySlot.Length, (x,y) => ( x[y] != 0 ) ); }
	}

	//=========================================================================
	// 経験値
	//=========================================================================
	
	/// <summary> 経験値調整実行 レベルアップしたら true を返す </summary>
	private delegate void		SetLv			( int _type, byte _lv, bool _update_exp = true );
	/// <summary>
	/// These delegates let one routine drive the job, crafting, gathering and fame tracks. _type is
	/// the job ID or the track's type value.
	/// </summary>
	private delegate void		SetExp			( int _type, uint _exp );
	private delegate uint	CalcNextExp		( int _type, byte _lv );
	/// <summary>
	/// _now_exp is the amount still missing for the next level. While the gain covers it, the level
	/// rises, the gain is reduced by that amount, and the next level's requirement is loaded.
	/// Whatever is left over is subtracted from the new requirement. Example: level 1 missing 100
	/// plus a gain of 250 gives level 2 with 150 left against 200, so 50 is missing and true is
	/// returned.
	/// </summary>
	private bool _AddExp( uint _exp, int _type, byte _now_lv, uint _now_exp, byte _max_lv, SetLv	_set_lv_func, SetExp _set_exp_func, CalcNextExp _next_exp_func ){

		byte lv = _now_lv;
		uint exp = _exp;
		
		// 反映
		while( exp >= _now_exp )
		{
			// レベルアップ
			lv ++;
			// Reaching the cap stops the loop and discards the leftover. A track already at its
			// cap therefore returns false, since the level cannot rise past it.
			if( lv >= _max_lv )
			{
				// ギリギリになるまで上げておく
				lv = _max_lv;
				exp = 0;
				_now_exp = 0;
				break;
			}
			else
			{
				exp = exp - _now_exp;
				// A requirement of 0 means CalcBaseExp got a level outside 1 to max - 1, so the
				// loop stops.
				_now_exp = _next_exp_func(_type,lv);
				// 次の経験値が無い 最大値のレベルに達しているはず、抜ける
				if( _now_exp<=0 ){
					break;
				}
			}
		}
		
		// 余った経験値分を足しておく
		_now_exp -= exp;
		
		// EXP反映
		_set_exp_func(_type,_now_exp);
		
		// レベルに変更があったらレベルアップフラグを立てる
		if( lv > _now_lv ){
			
			// The remainder is stored before the level, and the level setter is called with
			// _update_exp false so it keeps that remainder instead of resetting it to the full
			// requirement. The setter also runs its track's recompute.
			_set_lv_func(_type,lv,false);
			
			return true;
		}

		return false;
	}
	
	/// <summary> ジョブ経験値調整実行 </summary>
	public bool AddJobExp( uint _exp ){
		
		// Applies to the current job. For PLAYER, an achievement update follows whether or not the
		// level changed.
		bool is_level_up = _AddExp(_exp,(int)CurJobID,CurJobLv,CurJobNowNextExp,JOB_LV_LIMIT,new SetLv(SetJobLv),new SetExp(SetJobExp),new CalcNextExp(CalcJobNextExp));

		if( PartyCharaType == PARTY_CHARA_TYPE.PLAYER)
		{
			PlayDataManager.AchieveStatus.UpdateAchieve( GDSAchieveConfig.ACHIEVE_PURPOSE.UPDATE_JOB_LV, CurJobID );
		}

		return is_level_up;
	}
	
	/// <summary> ジョブ経験値調整実行 </summary>
	public bool AddJobExp( uint _exp, GameDataCommon.JOB _job  )
	{
		if( _job == GameDataCommon.JOB.NONE ) 
		{
			return AddJobExp( _exp );
		}
		
		// The remainder is rebuilt as requirement minus earned, which equals the stored
		// JobNowNextExp for that job.
		bool is_level_up = _AddExp(_exp, (int)_job,GetJobLv(_job),GetJobNextExp(_job)-GetJobNowExp(_job),JOB_LV_LIMIT,new SetLv(SetJobLv),new SetExp(SetJobExp),new CalcNextExp(CalcJobNextExp));

		if( PartyCharaType == PARTY_CHARA_TYPE.PLAYER)
		{
			PlayDataManager.AchieveStatus.UpdateAchieve( GDSAchieveConfig.ACHIEVE_PURPOSE.UPDATE_JOB_LV, _job );
		}

		return is_level_up;
	}

	/// <summary> ジョブレベルを指定 再計算有 </summary>
	public void SetJobLv( int _job_id, byte _lv, bool _update_exp = true )
	{
		// Every level write, including those from _AddExp, recomputes battle, crafting and
		// equipment values and refills HP and MP. A PLAYER rising from a level above 0 also gets
		// AddSkillChip(0).
		int idx = GetJobIndex( (GameDataCommon.JOB)_job_id );
		byte prev_lv = JobLv[ idx ];
		JobLv[idx] = _lv;
		if( _update_exp ){
			JobNowNextExp[ idx ] = CalcJobNextExp( _job_id, _lv );
		}
		
		// ベースステータスを調整.
		UpadateBaseBtlStatus(false);
		UpadateBaseCreateStatus( true, true );
		
		// 装備による増加値を調整.
		UpadateEquipStatus();

		// レベルアップした場合
		if (IsPlayer && _lv > prev_lv && prev_lv > 0) {
			PlayDataManager.PlayerData.AddSkillChip(0);
		}

		// HPとMPを回復
		RecoverHpMp();
	}
	
	/// <summary> ジョブ経験値を指定 再計算しません </summary>
	public void SetJobExp( int _job_id, uint _exp )
	{
		int idx = GetJobIndex( (GameDataCommon.JOB)_job_id );
		JobNowNextExp[ idx ] = _exp;
	}
	
	/// <summary> 次レベルまでの必要経験値を算出 </summary>
	public uint CalcJobNextExp( int _job_id, byte _lv )
	{
		// The job ID does not enter the curve, so all four jobs share one requirement table.
		return (uint)CalcBaseNextExp( _lv, JOB_LV_LIMIT );
	}

	/// <summary> 次レベルまでの必要経験値を算出 </summary>
	public static int CalcBaseNextExp( int _lv, int _max_lv )
	{
		// Uses 0.004·lv³ + 0.3·lv² + 10·lv − 0.32, rounded to a multiple of 5 and then multiplied
		// by 10. Level 1 gives 9.984, rounded to 10, so 100. Level 2 gives 20.912, rounded to 20,
		// so 200. Level 10 gives 133.68, rounded to 135, so 1350.
		return CalcBaseExp( _lv, _max_lv, 0.004f,0.3f,10.0f,-0.32f, 5.0f, 10.0f );
	}

	/// <summary> 次レベルまでの必要経験値を算出 </summary>
	public static int CalcBaseExp( int _lv, int _max_lv, float _a,float _b,float _c,float _d, float _mround, float _rate = 1f )
	{
		// Levels at or below 0, or at or above _max_lv, yield 0; this is how a capped track
		// reports that no further experience is needed.
		if( _lv <= 0 || _lv >= _max_lv ){ return 0; }
		
		float exp = 0;
		float[] rate = new float[]{
			_a,_b,_c,_d
		};
		float xn = 1f;
		// Walks the coefficients from last to first with a rising power of the level, so the sum
		// is _a·lv³ + _b·lv² + _c·lv + _d.
		for( int i = rate.Length-1;i >= 0 ;i-- )
		{
			exp += rate[i]*xn;
			xn *= _lv;
		}
		
		if( _mround > 0 )
		{
			// Rounds to the nearest multiple of _mround by adding half a step and truncating. This
			// happens before _rate is applied.
			exp = (int)((exp+(_mround/2))/_mround)*_mround;
		}
		
		return (int)(exp*_rate);
	}

	/// <summary> ジョブレベルが指定です合計必要経験値を算出 </summary>
	public uint GetJobExpSum( int _job_type, bool _with_now_exp=true )
	{
		// Sums the requirements of levels 1 through the current level and, by default, subtracts
		// what is still missing, giving the experience earned since level 1. Example: level 2 with
		// 50 missing gives 100 + 200 − 50 = 250, the inverse of the restore in SetByNetInfo.
		int idx = GetJobIndex( (GameDataCommon.JOB)_job_type );
		int lv = JobLv[idx];
		
		uint exp_sum = 0;
		for( byte i = 1 ; i <= lv ; i++ )
		{
			exp_sum += CalcJobNextExp( _job_type, i );
		}

		if( _with_now_exp )
		{
			exp_sum -= JobNowNextExp[idx];
		}
		
		return exp_sum;
	}

	/// <summary> 創作経験値調整実行 </summary>
	public bool AddCreateExp( PuzzleManager.MakeType _create_type, uint _exp )
	{
		int idx = GetCreateIndex( _create_type );

		bool is_level_up = _AddExp(_exp,(int)_create_type,CreateLv[idx],CreateNowNextExp[idx],CREATE_LV_LIMIT,new SetLv(SetCreateLv),new SetExp(SetCreateExp),new CalcNextExp(CalcCreateNextExp));
		
		if( PartyCharaType == PARTY_CHARA_TYPE.PLAYER)
		{
			PlayDataManager.AchieveStatus.UpdateAchieve( GDSAchieveConfig.ACHIEVE_PURPOSE.UPDATE_CREATE_LV, _create_type );
		}

		return is_level_up;
	}
	
	/// <summary> 創作種別レベルを指定 再計算有 </summary>
	public void SetCreateLv( int _create_type, byte _lv, bool _update_exp = true )
	{
		// Only the crafting half of the crafting and gathering bases is recomputed; equipment
		// values and HP/MP stay as they are.
		int idx =　GetCreateIndex((PuzzleManager.MakeType)_create_type);
		CreateLv[idx] = _lv;
		if( _update_exp ){
			CreateNowNextExp[idx] = CalcCreateNextExp( _create_type, _lv );
		}
		
		// 創作ジョブステータスを調整.
		UpadateBaseCreateStatus(true, false);
	}
	
	/// <summary> 創作種別経験値を指定 再計算しません </summary>
	public void SetCreateExp( int _create_type, uint _exp )
	{
		int idx =　GetCreateIndex((PuzzleManager.MakeType)_create_type);
		CreateNowNextExp[idx] = _exp;
	}
	
	/// <summary> 次レベルまでの必要経験値を算出 </summary>
	public uint CalcCreateNextExp( int _create_type, byte _lv )
	{
		return (uint)CalcBaseNextExp( _lv, CREATE_LV_LIMIT );
	}

	/// <summary> 創作レベルが指定です合計必要経験値を算出 </summary>
	public uint GetCreateExpSum(int _create_type, bool _with_now_exp = true)
	{
		int idx =　GetCreateIndex((PuzzleManager.MakeType)_create_type);
		// Uses the stored level without the item check, because the type passed may be one the
		// player does not hold.
		int lv = GetCreateLv( (PuzzleManager.MakeType)_create_type );// 調合レベルをとる、持っていないものが指定される場合がある
		
		uint exp_sum = 0;
		for( byte i = 1 ; i <= lv ; i++ )
		{
			exp_sum += CalcCreateNextExp( _create_type, i );
		}

		if( _with_now_exp )
		{
			exp_sum -= CreateNowNextExp[idx];
		}
		
		return exp_sum;
	}

	/// <summary> 生産の結果時獲得経験値算出 </summary>
	public uint CalcCreateExp( byte _lv, int _result )
	{
		// The result code picks the multiplier: −1 gives 0.3, 0 gives 1.0, 1 gives 1.2, 2 gives
		// 1.5, and any other value keeps 1.0.
		float rate = 1.0f;
		switch( _result )
		{

			// 失敗の場合
			case -1:
				rate = 0.3f;
				break;

			// 普通の場合
			case 0:
				rate = 1.0f;
				break;

			// 成功の場合
			case 1:
				rate = 1.2f;
				break;

			// 大成功の場合
			case 2:
				rate = 1.5f;
				break;

			default:
				break;
		}

		// The cubic term is 0, leaving 0.1268·lv² + 15.758·lv + 34.116, rounded to a multiple of 5
		// before the multiplier. Level 10 gives 204.376, rounded to 205, or 246 on a result of 1.
		// With int.MaxValue as the maximum, only levels at or below 0 give 0.
		return (uint)CalcBaseExp(_lv,int.MaxValue,0f,0.1268f, 15.758f, 34.116f, 5.0f, rate );
	}

	/// <summary> 経験値調整実行 </summary>
	public bool AddGatherExp( PickingManager.PickingType _gather_type, uint _exp )
	{
		int idx = GetGatherIndex( _gather_type );
	
		// Same flow as AddCreateExp for a gathering track, with a gathering achievement update for
		// PLAYER.
		bool is_level_up = _AddExp(_exp,(int)_gather_type,GatherLv[idx],GatherNowNextExp[idx],GATHER_LV_LIMIT,new SetLv(SetGatherLv),new SetExp(SetGatherExp),new CalcNextExp(CalcGatherNextExp));

		if( PartyCharaType == PARTY_CHARA_TYPE.PLAYER)
		{
			PlayDataManager.AchieveStatus.UpdateAchieve( GDSAchieveConfig.ACHIEVE_PURPOSE.UPDATE_GATHER_LV, _gather_type );
		}

		return is_level_up;
	}
	
	/// <summary> 採取種別レベルを指定 再計算有 </summary>
	public void SetGatherLv( int _gather_type, byte _lv, bool _update_exp = true )
	{
		// Only the gathering half of the crafting and gathering bases is recomputed.
		int idx =　GetGatherIndex((PickingManager.PickingType)_gather_type);
		GatherLv[idx] = _lv;
		if( _update_exp ){
			GatherNowNextExp[idx] = CalcGatherNextExp( _gather_type, _lv );
		}
		
		// 採取ジョブステータスを調整.
		UpadateBaseCreateStatus(false, true);
	}
	
	/// <summary> 採取種別経験値を指定 再計算しません </summary>
	public void SetGatherExp( int _gather_type, uint _exp )
	{
		int idx =　GetGatherIndex((PickingManager.PickingType)_gather_type);
		GatherNowNextExp[idx] = _exp;
	}
	
	/// <summary> 次レベルまでの必要経験値を算出 </summary>
	public uint CalcGatherNextExp( int _gather_type, byte _lv )
	{
		return (uint)CalcBaseNextExp( _lv, GATHER_LV_LIMIT );
	}

	/// <summary> 採取レベルが指定です合計必要経験値を算出 </summary>
	public uint GetGatherExpSum(int _gather_type, bool _with_now_exp = true)
	{
		int idx =　GetGatherIndex((PickingManager.PickingType)_gather_type);
		int lv = GetGatherLv( (PickingManager.PickingType)_gather_type );// 調合レベルをとる、持っていないものが指定される場合がある
		
		uint exp_sum = 0;
		for( byte i = 1 ; i <= lv ; i++ )
		{
			exp_sum += CalcGatherNextExp( _gather_type, i );
		}

		if( _with_now_exp )
		{
			exp_sum -= GatherNowNextExp[idx];
		}
		
		return exp_sum;
	}

	/// <summary> 採取の結果時獲得経験値算出 </summary>
	public uint CalcGatherExp( byte _lv )
	{
		// 0.0568·lv² + 3.5449·lv + 26.398, rounded to a multiple of 5. Level 10 gives 67.527,
		// which rounds to 70.
		return (uint)CalcBaseExp(_lv,int.MaxValue,0f,0.0568f, 3.5449f, 26.398f, 5.0f, 1.0f );
	}

	/// <summary> 経験値調整実行(ダミーいらんねんけどインターフェイスあわせ) </summary>
	public bool AddFameExp( int _dummy, uint _exp )
	{
		// The type argument is passed through unchanged; the fame setters and curve ignore it.
		bool is_level_up = _AddExp( _exp, _dummy, FameLv, FameNowNextExp, FAME_LV_LIMIT, new SetLv(SetFameLv),new SetExp(SetFameExp),new CalcNextExp(CalcFameNextExp));

		if( PartyCharaType == PARTY_CHARA_TYPE.PLAYER)
		{
			PlayDataManager.AchieveStatus.UpdateAchieve( GDSAchieveConfig.ACHIEVE_PURPOSE.UPDATE_FAME_LV );
		}

		return is_level_up;
	}
	
	/// <summary> 達人レベルを指定 再計算有 </summary>
	public void SetFameLv( int _dummy, byte _lv, bool _update_exp = true )
	{
		// No statistic depends on fame, so nothing is recomputed.
		FameLv = _lv;
		if( _update_exp ){
			FameNowNextExp = CalcFameNextExp( _dummy, _lv );
		}
	}
	
	/// <summary> 達人ランク経験値を指定 再計算しません </summary>
	public void SetFameExp( int _dummy, uint _exp )
	{
		FameNowNextExp = _exp;
	}
	
	/// <summary> 次レベルまでの必要経験値を算出(ダミーいらんねんけどインターフェイスあわせ) </summary>
	public uint CalcFameNextExp( int _dummy, byte _lv )
	{
		return (uint)CalcBaseNextExp( _lv, FAME_LV_LIMIT );
	}

	/// <summary> 達人ランクレベルが指定です合計必要経験値を算出 </summary>
	public uint CalcFameExpSum( bool _with_now_exp = true )
	{
		uint exp_sum = 0;
		// Same earned-since-level-1 sum as GetJobExpSum, over the fame track.
		for( byte i = 1 ; i <= FameLv ; i++ )
		{
			exp_sum += CalcFameNextExp( 0, i );
		}

		if( _with_now_exp )
		{
			exp_sum -= FameNowNextExp;
		}
		
		return exp_sum;
	}

	/// <summary> 達人ランクの結果時取得経験値算出 </summary>
	public uint CalcFameExp( byte _lv )
	{
		// 0.0016·lv² + 1.7526·lv + 8.2457, rounded to a multiple of 5. Level 10 gives 25.93, which
		// rounds to 25.
		return (uint)CalcBaseExp(_lv,int.MaxValue,0f,0.0016f, 1.7526f, 8.2457f, 5.0f, 1.0f );
	}

	/// <summary> 探して見つかった最初のタイプのエクイップスキル (ID-TYPEで見つからなければnull) </summary>
	public GDSItemConfig.EquipSkill SearchEquipSkill( int _type )
	{
		    // 装備のスキル解析.
        foreach( EquipItemStatus equip in EquipSlot )
        {
            // Returns the first entry with a matching base_type, in slot order and then skill
            // order. Abilities and set effects are not searched, and the stored object is
            // returned, not a copy.
            if( equip == null ){ continue; }
            
            // スキル効果解析.
            foreach( GDSItemConfig.EquipSkill eskill in equip.eskill_list )
            {
                if( eskill == null ){ continue; }

				if( eskill.base_type == _type ){
					return eskill;
				}
			}
		}

		return null;
	}

	/// <summary> アビリティやセット効果の影響を受けるか判定 </summary>
	public static bool IsEffectiveByOtherEquipSkill( GDSItemConfig.EquipSkill _eskill )
	{
		// The listed codes are party-wide skills. AggEquipSkill(bool) leaves them out, and
		// AggEquipSkillPT collects only them.
		switch( _eskill.base_type )
		{

			// レベル差補正	
			case   151:
			case   152:
			case   153:
			case   154:
			case   155:

			// レベル差増減
			case   161:
			case   162:
			case   163:
			case   164:
			case   165:

			// 戦闘スキル数增加
			case   251:
			case   252:
			case   253:
			case   254:
			case   255:

			//  MP消費減少
			case   511:
			case   512:

				return true;

			default:
				return false;
		}
	}

	/// <summary> 条件に当てはまるものをまとめる、ソートして同じ条件のキーを片付ける </summary>
	public bool AggEquipSkill( ref List<GDSItemConfig.EquipSkill> _output_list, Func<GDSItemConfig.EquipSkill,bool> _check_func ){
		// スキル配列がnullなら生成する
		if( null == _output_list ){
			// An existing list is extended rather than replaced, which lets AggEquipSkillPT pass
			// one list through several characters. Sources are added in order: equipment skills,
			// ability runes, then the set effect.
			_output_list = new List<GDSItemConfig.EquipSkill>();
		}

		// 装備品(＋武器１＋武器２)
		foreach( EquipItemStatus equip in EquipSlot )
		{
			if( equip == null ){ continue; }

			foreach( GDSItemConfig.EquipSkill eskill in equip.eskill_list )
			{
				_AggEquipSkill( eskill, ref _output_list, _check_func );
			}
		}

		// 特殊能力スキル
		GDSItemConfig item_config = GameDataManager.ItemConfig;
		// Every ability slot, including 0, goes to the rune lookup; only a null result is skipped.
		foreach (uint cd in AbilitySlot)
		{
			GDSItemConfig.RuneInfo info = item_config.SearchRune(cd);
			if (info == null)
			{
				continue;
			}
			_AggEquipSkill( info.eskill, ref _output_list, _check_func );
		}

		// セット効果
		GDSItemConfig.SetEffect set_effect = GetSetEffect();
		if( set_effect != null && set_effect.eskill!=null )
		{
			for(int i=0;i < set_effect.eskill.Length;i++)
			{
				_AggEquipSkill( set_effect.eskill[i], ref _output_list, _check_func );
			}
		}

		// True when the list holds anything, including entries that were already in it before the
		// call.
		return ( _output_list.Count > 0 );
	}
	/// <summary>
	/// Skills rejected by the filter are dropped. Accepted ones are copied before they enter the
	/// list, so summing into list entries does not change the objects they were copied from. A
	/// repeat is found as the first list entry with the same base_type.
	/// </summary>
	private bool _AggEquipSkill( GDSItemConfig.EquipSkill _eskill, ref List<GDSItemConfig.EquipSkill> _output_list, Func<GDSItemConfig.EquipSkill,bool> _check_func )
	{
		// 中身なし
        if( _eskill==null || _eskill.IsNull ){ return false; }
		
		// チェック関数を通す
		if( !_check_func( _eskill ) ){ return false; }

		// すでに有効になっているか
		GDSItemConfig.EquipSkill eskill_valid = null;
		
		foreach(GDSItemConfig.EquipSkill output_eskill in _output_list ){
			if(  _eskill.base_type == output_eskill.base_type ){
				eskill_valid = output_eskill;
				break;
			}
		}

		// 属性解析も忘れずにね
		if (_eskill.base_type / 10 == 54) {
			// Codes 540 to 549 are always appended as separate entries and never merged.
			_output_list.Add(new GDSItemConfig.EquipSkill(_eskill));
		}else{
			// A code not yet in the list is appended. A repeated code falls to the switch, whose
			// default sums values with no cap; that default also covers 161 to 165.
			if( null == eskill_valid )
			{
				// 新規で入れる
				_output_list.Add( new GDSItemConfig.EquipSkill( _eskill ) );
			}
			else
			{
				// すでに、あるので条件によって置き換える
				switch( _eskill.base_type )
				{
					// Codes 151–155 and 251–255 are summed and capped by the outside parameter
					// equip_skill_party_regist_limit.
					case   151:
					case   152:
					case   153:
					case   154:
					case   155:
					case   251:
					case   252:
					case   253:
					case   254:
					case   255:
						eskill_valid.param_val += _eskill.param_val;
						int level_hosei_limit = GameDataManager.OutSideParam.GetParam<int>( "equip_skill_party_regist_limit", false, 2 );
						if( eskill_valid.param_val > level_hosei_limit ){
							eskill_valid.param_val = level_hosei_limit;
						}
						break;

		    		// 特攻効果
				    case   401:
				    // Codes 401–409 are summed and capped by the monster-killer rate limit.
				    case   402:
				    case   403:
				    case   404:
				    case   405:
				    case   406:
				    case   407:
				    case   408:
				    case   409:
						eskill_valid.param_val += _eskill.param_val;
						int monster_killer_rate_limit = GameDataManager.OutSideParam.Param.equip_skill_monster_killer_rate_limit;
						if( eskill_valid.param_val > monster_killer_rate_limit ){
							eskill_valid.param_val = monster_killer_rate_limit;
						}
						break;
					
					// HP量 MP量 増加解析
				    case   501:
				    // Codes 501–504 are summed and capped by the other-rate limit.
				    case   502:
				    case   503:
				    case   504:
				    	eskill_valid.param_val += _eskill.param_val;
						int hpmp_rate_limit = GameDataManager.OutSideParam.Param.equip_skill_other_rate_limit;
						if( eskill_valid.param_val > hpmp_rate_limit ){
							eskill_valid.param_val = hpmp_rate_limit;
						}
						break;
					
					// 耐性解析
				    case   301:
				    // Codes 301–306 keep the largest value rather than the sum.
				    case   302:
				    case   303:
				    case   304:
				    case   305:
				    case   306:
				    	if( eskill_valid.param_val < _eskill.param_val )
						{
							eskill_valid.param_val = _eskill.param_val;
						}
						break;

					//  MP消費減少
				    case   506:// バディスキル消費MP増減
				    // Codes 506–508 and 511 keep the largest value; the cap is applied only when a
				    // larger value replaces the current one.
				    case   507:// スペシャルスキル消費MP増減
				    case   508:// 戦闘スキル消費MP増減
				    case   511:// 戦闘スキル消費MP増減(バディ/スペシャル適用)
				    	if( eskill_valid.param_val < _eskill.param_val )
				    	{
				    		eskill_valid.param_val = _eskill.param_val;
							int max_limit = GameDataManager.OutSideParam.Param.equip_skill_other_max_limit;
							if( eskill_valid.param_val > max_limit ){
								eskill_valid.param_val = max_limit;
							}
				    	}
				    	break;
				    //512Attackの場合は別の値になる
				    case 512:
						// Code 512 follows the same keep-largest rule but is capped by the attack
						// fever limit instead.
						if (eskill_valid.param_val < _eskill.param_val)
						{
							eskill_valid.param_val = _eskill.param_val;
							int max_limit = GameDataManager.OutSideParam.Param.equip_skill_attack_fever_max_limit;
							if (eskill_valid.param_val > max_limit) {
								eskill_valid.param_val = max_limit;
							}
						}
						break;
						
					// バディカウント回数軽減
			    	case 520:
						// Code 520 is appended as another entry even when one already exists, so
						// each copy stays separate.
						_output_list.Add( new GDSItemConfig.EquipSkill( _eskill ) );
						break;


					// 基本効果は加算
					default:						eskill_valid.param_val += _eskill.param_val;		break;
				}
			}
		}

		return true;
	}

	/// <summary> 戦闘中有効な全スキルを合計 </summary>
	public GDSItemConfig.EquipSkill[] AggEquipSkill(bool _is_battle){

		// Keeps codes 100 to 600 inclusive when _is_battle is true and all other codes when it is
		// false, leaving out party-wide codes either way. Returns null rather than an empty array
		// when nothing qualifies.
		Func<GDSItemConfig.EquipSkill,bool> check = (eskill) => {
			// 戦闘スキル以外は無効
			bool is_btlnum = 100 <= eskill.base_type && eskill.base_type <= 600;
			if( is_btlnum != _is_battle ){ return false; } 

			// 他のスキルで影響を受ける場合は無効
			if( IsEffectiveByOtherEquipSkill( eskill ) ){ return false; } 
			

			return true;
		};
		
		List<GDSItemConfig.EquipSkill> eskill_list = new List<GDSItemConfig.EquipSkill>();
		if( !AggEquipSkill( ref eskill_list, check ) )
		{
			return null;
		}

		// 返す
		return eskill_list.ToArray();
	}

	/// <summary> 戦闘中有効なPT所持スキルを合計 </summary>
	public static GDSItemConfig.EquipSkill[] AggEquipSkillPT( GDDCharaStatus[] _chara_list, int _party_num, bool _is_battle ){

		// Only party-wide codes pass, and all members share one list, so the same code from two
		// members merges under _AggEquipSkill's rules. Example: two 151 entries with values 1 and
		// 2 sum to 3 and are then capped. _chara_list needs at least _party_num entries.
		Func<GDSItemConfig.EquipSkill,bool> check = (eskill) => {
			// 戦闘スキル以外は無効
			bool is_btlnum = 100 <= eskill.base_type && eskill.base_type <= 600;
			if( is_btlnum != _is_battle ){ return false; } 

			// 影響を受けないスキル以外は無効
			if( !IsEffectiveByOtherEquipSkill( eskill ) ){ return false; } 

			return true;
		};
		
		List<GDSItemConfig.EquipSkill> eskill_list = new List<GDSItemConfig.EquipSkill>();

		for( int i = 0 ; i < _party_num ; i++ )
		{
			_chara_list[i].AggEquipSkill( ref eskill_list, check );
		}

		if( eskill_list.Count <= 0 )
		{
			return null;
		}

		// 返す
		return eskill_list.ToArray();
	}
	
	/// <summary> 回復アイテムの使用 </summary>
	public bool UseHealItem( uint _item_id )
	{
		// Returns false when the item, its battle command or its effects are missing. Otherwise
		// each HEAL effect of the command is applied in order.
		GDSItemConfig.ConsumeInfo consume = GameDataManager.ItemConfig.SearchConsume( _item_id );
		if( consume == null ){ return false; }
	
		GDSBtlCmd.Data cmd_data = GameDataManager.BattleCommand.SearchBtlCmdData( consume.GetBtlCmd() );
		if( cmd_data==null || cmd_data.stEffNum==0 ){ return false; }
		
		int bonus = 0;
		
		bool is_used = false;
		
		// 結果実行
		for( int i = 0 ; i < cmd_data.stEffNum ; i++ )
		{
			GDSBtlCmd.StEff st_eff = GameDataManager.BattleCommand.stEff[cmd_data.stEffIdx+i];
			if( st_eff==null || st_eff.stEff.type!=GDSBtlStEff.TYPE.HEAL ){ continue; }
			
			if( st_eff.stEff.id == DEF_BTL_STATUS_EFFECT_DEF.HP_HEAL ){
				int role = st_eff.GetParamInt( (int)GDSBtlStEff.Recorver.PARAM.ROLE );
				
				// HP recovery is a percentage of MaxHp. Example: a value of 30 with MaxHp 500
				// restores 150, capped at MaxHp. A full HP bar skips the effect without counting
				// it as used.
				int val=role+bonus;
				
				if( !IsFullHp() )
				{
					int recover_val = (int)( MaxHp * ( val/100.0f ) );
					NowHp = (ushort)Mathf.Min( NowHp+recover_val, MaxHp );
					
					is_used = true;
				}
			}else if( st_eff.stEff.id == DEF_BTL_STATUS_EFFECT_DEF.MP_HEAL ){
				int role = st_eff.GetParamInt( (int)GDSBtlStEff.Recorver.PARAM.ROLE );
				
				int val=role+bonus;
				
				if( !IsFullMp() )
				{
					int recover_val = (int)( MaxMp * ( val/100.0f ) );
					NowMp = (ushort)Mathf.Min( NowMp+recover_val, MaxMp );
					
					is_used = true;
				}
			}else if( st_eff.stEff.id == DEF_BTL_STATUS_EFFECT_DEF.ALL_HEAL ){
				// どちらかが最大値でなければ両方全回復
				if( !IsFullHp() || !IsFullMp() ){
					// Restores both HP and MP to their maxima when either is below its maximum.
					NowHp = MaxHp;
					NowMp = MaxMp;

					is_used = true;
				}
			}
		}
		
		// True only if at least one effect actually raised HP or MP.
		return is_used;
	}

	//=========================================================================
	// SAVEDATA
	//=========================================================================

	public void Save(string _block_name)
	{
		// Values are written under the block tag. Equipment goes under a second tag pushed inside
		// it, with one entry per slot and four skills per slot.
		SaveData.PushBaseTag( _block_name );
		
			SaveData.SaveValueUTF8( "[Name]", Name );
			SaveData.SaveValueString( "[PlayerID]", PlayerID );
			SaveData.SaveValueInt( "[PartyCharaType]", (int)PartyCharaType );

			// ジョブ
			SaveData.SaveValueInt( "[JobID]", (int)CurJobID );
			SaveData.SaveValueByteArray( "[JobLv]", (byte[])JobLv );
			SaveData.SaveValueUIntArray( "[JobExp]", (uint[])JobNowNextExp );

			// ギルド
			SaveData.SaveValueInt( "[GuildID]", (int)CurGuildID );
			SaveData.SaveValueByteArray( "[GuildLv]", (byte[])GuildLv );
			SaveData.SaveValueUIntArray( "[GuildExp]", (uint[])GuildNowNextExp );

			// 創作
			SaveData.SaveValueByteArray( "[CreateLv]", (byte[])CreateLv );
			SaveData.SaveValueUIntArray( "[CreateExp]", (uint[])CreateNowNextExp );

			// 採取
			SaveData.SaveValueByteArray( "[GatherLv]", (byte[])GatherLv );
			SaveData.SaveValueUIntArray( "[GatherExp]", (uint[])GatherNowNextExp );
			
			// 達人
			SaveData.SaveValueByte( "[FameLv]", FameLv );
			SaveData.SaveValueUInt( "[FameExp]", FameNowNextExp);

			// おもてに出さないモノ
			SaveData.SaveValueUShort( "[NowHp]", NowHp );
			SaveData.SaveValueUShort( "[NowMp]", NowMp );

			// スキル
			SaveData.SaveValueUIntArray( "[Skill]", (uint[])SkillSlot );
			
			// 特殊能力
			SaveData.SaveValueUIntArray( "[Ability]", (uint[])AbilitySlot );

			// 称号
			SaveData.SaveValueUIntArray( "[Title]", GetTitleID() );

			// 装備
			SaveData.PushBaseTag( _block_name + "[Equip]" );
			
			// Empty slots are written as a blank record (item 0 and four placeholder skills), so
			// every slot has the same keys and Load can recognise it by its zero ID.
			EquipItemStatus nullitem = new EquipItemStatus();
			
			SaveData.SaveValueInt( "[Length]", EquipSlot.Length );
			for( int i = 0 ; i < EquipSlot.Length ; i++ )
			{
				EquipItemStatus load_equip = ( EquipSlot[i]!=null ) ? EquipSlot[i] : nullitem;
				
				SaveData.SaveValueUInt( "["+i+"][Item]", load_equip.item_id );
				SaveData.SaveValueByte( "["+i+"][Lv]", load_equip.item_lv );
				SaveData.SaveValueInt( "["+i+"][ESkill][Length]", load_equip.eskill_list.Length );
				for(int idx=0; idx < load_equip.eskill_list.Length; idx++)
				{
					GDSItemConfig.EquipSkill load_eskill = load_equip.eskill_list[idx];
					SaveData.SaveValueInt( "["+i+"][ESkill]["+idx+"][Type]", load_eskill.type );
					SaveData.SaveValueInt( "["+i+"][ESkill]["+idx+"][Val]", load_eskill.param_val );
				}
			}
			
			SaveData.PopBaseTag();

			// 外見
			SaveData.SaveValueSByte( "[Visible][Helm]", (sbyte)HelmVisible );
			SaveData.SaveValueUInt( "[RideItem]", RideItem );
			SaveData.SaveValueUTF8( "[BarMessage]", BarMessage );

			// キャラメイク
			CharaMake.Save( _block_name );
			
		SaveData.PopBaseTag();
	}
	
	public void Load(string _block_name, string _version)
	{

		// Reads everything in Save's order, then repairs and recomputes. HP and MP are read last,
		// after the statistics are rebuilt, so AdjustHpMp can clamp them to the current maxima.
		SaveData.PushBaseTag( _block_name );
			
			Name					= SaveData.LoadValueUTF8( "[Name]" );
			PlayerID				= SaveData.LoadValueString( "[PlayerID]" );
			PartyCharaType			= (PARTY_CHARA_TYPE)SaveData.LoadValueInt( "[PartyCharaType]");

			// ジョブ
			CurJobID				= (GameDataCommon.JOB)SaveData.LoadValueInt( "[JobID]" );
			JobLv.CopyFrom(			SaveData.LoadValueByteArray("[JobLv]"));
			JobNowNextExp.CopyFrom(	SaveData.LoadValueUIntArray("[JobExp]"));

			// ギルド
			CurGuildID				= (GameDataCommon.GUILD)SaveData.LoadValueInt( "[GuildID]" );
			GuildLv.CopyFrom(		SaveData.LoadValueByteArray("[GuildLv]"));
			GuildNowNextExp.CopyFrom(SaveData.LoadValueUIntArray("[GuildExp]"));

			// 創作
			CreateLv.CopyFrom(		 SaveData.LoadValueByteArray("[CreateLv]"));
			CreateNowNextExp.CopyFrom( SaveData.LoadValueUIntArray("[CreateExp]"));

			// 採取
			GatherLv.CopyFrom(		 SaveData.LoadValueByteArray("[GatherLv]"));
			GatherNowNextExp.CopyFrom( SaveData.LoadValueUIntArray("[GatherExp]"));

			//  達人ランク
			FameLv					= SaveData.LoadValueByte("[FameLv]");
			FameNowNextExp			= SaveData.LoadValueUInt("[FameExp]");

			// スキル
			SkillSlot.CopyFrom(		SaveData.LoadValueUIntArray("[Skill]") );
			
			// 特殊能力
			AbilitySlot.CopyFrom(		SaveData.LoadValueUIntArray("[Ability]") );

			// 称号
			c_title.CopyFrom(		SaveData.LoadValueUIntArray("[Title]") );
			
			// 装備
			SaveData.PushBaseTag( _block_name + "[Equip]" );
			
			// The stored slot count is clamped to the slot array. A slot whose stored ID is 0 is
			// skipped and keeps whatever it held before.
			int eq_length = SaveData.LoadValueInt( "[Length]" );
			if( eq_length > EquipSlot.Length ) { eq_length =  EquipSlot.Length; }
			for( int i = 0 ; i < eq_length ; i++ )
			{
				uint item_id = SaveData.LoadValueUInt( "["+i+"][Item]" );
				if( item_id == 0 ){ continue; }
				
				EquipSlot[i] = new EquipItemStatus();
				EquipSlot[i].item_id	= item_id;
				EquipSlot[i].item_lv	= SaveData.LoadValueByte( "["+i+"][Lv]" );
				EquipItemStatus load_equip = EquipSlot[i];
				int eskill_length = SaveData.LoadValueInt( "["+i+"][ESkill][Length]" );
				// The skill count is clamped to four, and only type and param_val are restored for
				// each skill.
				if( eskill_length > load_equip.eskill_list.Length ) { eskill_length =  load_equip.eskill_list.Length; }
				for(int idx = 0; idx < eskill_length; idx++){
					load_equip.eskill_list[idx] = new GDSItemConfig.EquipSkill()
					{
						type		= SaveData.LoadValueInt( "["+i+"][ESkill]["+idx+"][Type]" )
						, param_val	= SaveData.LoadValueInt( "["+i+"][ESkill]["+idx+"][Val]" )
					};
				}
			}
			
			SaveData.PopBaseTag();

			// キャラメイク
			m_chara_make.Load( _block_name );

			// 外見
			HelmVisible				= (EQUIP_VISIBLE)SaveData.LoadValueSByte( "[Visible][Helm]" );
			RideItem				= SaveData.LoadValueUInt( "[RideItem]" );
			BarMessage = SaveData.LoadValueUTF8("[BarMessage]");

		// 初期化データを埋める
		if( IsPlayer )
		{
			// 生産状況.
			for( int i = 0 ; i < CREATE_TYPE_NUM ; i++ )
			{
				// 旧データには持っていない項目
				if( CreateLv[i] <= 0){ 
					// A player track stored at level 0 becomes level 1 with its full requirement.
					CreateLv[i] = 1;
					CreateNowNextExp[i] = CalcCreateNextExp(i,CreateLv[i]);
				}
			}
			for( int i = 0 ; i < GATHER_TYPE_NUM ; i++ )
			{
				// 旧データには持っていない項目
				if( GatherLv[i] <= 0){ 
					GatherLv[i] = 1;
					GatherNowNextExp[i] = CalcGatherNextExp(i,GatherLv[i]);
				}
			}
			


		}

		// データを補正
		GameDataCommon.JOB job_id = GameDataCommon.JOB.SOLDIER;	// 0は含まない
		for( int i = 0 ; i < JOB_TYPE_NUM ; i++ )
		{
			// Stored remainders larger than the current level's requirement are cut down to it;
			// for example, 500 missing at a level needing 200 becomes 200. Tracks at their cap end
			// up at 0 this way.
			uint next_exp = CalcJobNextExp( (int)job_id, JobLv[i] );
			if( JobNowNextExp[i] > next_exp ) {
				JobNowNextExp[i] = next_exp;
			}
			job_id ++;
		}

		for( int i = 0 ; i < CREATE_TYPE_NUM ; i++ )
		{
			uint next_exp = CalcCreateNextExp(i,CreateLv[i]);
			if( CreateNowNextExp[i] > next_exp ) {
				CreateNowNextExp[i] = next_exp;
			}
		}
		for( int i = 0 ; i < GATHER_TYPE_NUM ; i++ )
		{
			uint next_exp = CalcGatherNextExp(i,GatherLv[i]);
			if( GatherNowNextExp[i] > next_exp ) {
				GatherNowNextExp[i] = next_exp;
			}
		}

		uint next_exp_fame = CalcFameNextExp(0,FameLv);
		if( FameNowNextExp > next_exp_fame ) {
			FameNowNextExp = next_exp_fame;
		}

		// 調整.
		
		// ベースステータスを調整.
		UpadateBaseBtlStatus(false);
		UpadateBaseCreateStatus(true, true);
		
		// 装備による増加値を調整.
		UpadateEquipStatus();
		
		//セーブデータのHP/MP再セット
		SaveData.PushBaseTag(_block_name);

		// The block tag is pushed again because the statistics pass ran in between. The outer tag
		// opened at the start is still open and is popped at the end.
		NowHp					= SaveData.LoadValueUShort( "[NowHp]" );
		NowMp					= SaveData.LoadValueUShort( "[NowMp]" );

		SaveData.PopBaseTag();
		
		// 装備による増加値も込みでHP・MP設定.
		AdjustHpMp();
		
		SaveData.PopBaseTag();
	}


	//=========================================================================
	// SetEffect
	//=========================================================================

	/// <summary> 装備中のセット効果を取得(条件を満たしていない場合はnullを返す) </summary>
	public GDSItemConfig.SetEffect GetSetEffect()
	{

		// 装備情報を取得
		uint[] equip_id = new uint[ s_SetEffectSearchParts.Length ];
		// Collects the item IDs of the five armor parts listed in s_SetEffectSearchParts, with 0
		// for empty slots, so weapons and accessories never count toward a set.
		int num = s_SetEffectSearchParts.Length;
		for( int i = 0 ; i < num ; i++ )
		{
			if( EquipSlot[ (int)s_SetEffectSearchParts[i] ] == null ){
				equip_id[i] = 0;
			}else{
				equip_id[i] = EquipSlot[ (int)s_SetEffectSearchParts[i] ].item_id;
			}
		}

		// 各セット効果情報源をみて対応する装備を見つける
		GDSItemConfig.SetEffect[] set_effect_list = GameDataManager.ItemConfig.SetEffectList;
		// The first set in list order whose item IDs are all among those five wins. A set listing
		// no items would match even with nothing equipped.
		for( int i = 0 ; i < set_effect_list.Length ; ++i )
		{
			// 全部もっているかチェック
			bool is_equip_all = true;
			for( int j = 0 ; j < set_effect_list[i].GetItemNum() ; j++ )
			{
				bool is_equip = false;
				uint set_item_id = set_effect_list[i].GetItemId(j);
				for( int k = 0 ; k < num; k++ )
				{
					if( set_item_id == equip_id[k] )
					{
						is_equip = true;
						break;
					}
				}
				
				if( !is_equip )
				{
					is_equip_all = false;
					break;
				}
			}
			
			if( is_equip_all )
			{
				return set_effect_list[i];
			}
		}

		return null;
	}

	/// <summary> セット効果を発動しているか </summary>
	public bool HasSetEffect()
	{
		// Runs the full set search on every call.
		return ( GetSetEffect() == null ) ? false : true;
	}

	//=========================================================================
	// RankEffect
	//=========================================================================
	/// <summary> 装備リストから結果取得 </summary>
	public GDSItemConfig.RankEffectData[] GetRankEffectDataList()
	{
		// Non-player characters get null, matching UpadateEquipStatus, which applies rank effects
		// only to PLAYER.
		if (PartyCharaType != PARTY_CHARA_TYPE.PLAYER){ return null; }
		return( GameDataManager.ItemConfig.SearchRankEffectDataList( EquipIdList ) );
	}
}
