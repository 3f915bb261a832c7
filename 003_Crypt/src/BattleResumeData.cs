/*
 * Restores an interrupted battle from the Battle save slot. Load switches SaveData to the Battle
 * type and checks an [Enable] flag. It then reads these sections into the fields below: setup
 * parameters, grand boss party, dungeon position, per-character state, camera, queued commands,
 * reserved and timed events, menu and medal state, roulette data and the retry count. Most scalar
 * state sits in the Crypt wrapper types (cint, cbool, cuint and similar), and read-only properties
 * return each wrapper's Value, while the nested structs each mirror one saved record. Every
 * section is read under a tag opened with SaveData.PushBaseTag and closed with a matching
 * PopBaseTag, so the pushes and pops must stay balanced on every path, including the early return
 * and the continue branches.
 */
using System;
using Crypt;
using UnityEngine;


/// <summary>
/// Holds one battle snapshot that Load fills from the save data; callers read most of it through
/// the getters below, though the fields themselves are public.
/// </summary>
public class BattleResumeData
{
	/// <summary>
	/// Progress flags saved with the battle; Load overwrites these six from [Start], [Result],
	/// [ThrowDropDice], [EndResultNetwork], [EndEnemyNetwork] and [EndQuestNetwork].
	/// </summary>
	public cbool m_startBattlePlay = new cbool(false);
	public cbool m_startBattleResult = new cbool(false);
	public cbool m_startThrowDropDice = new cbool(false);
	public cbool m_endResultNetwork = new cbool(false);
	public cbool m_endEnemyNetwork = new cbool(false);
	public cbool m_endQuestNetwork = new cbool(false);
	/// <summary>
	/// Starts at -1, unlike the other counters which start at 0; Load replaces it with the saved
	/// [PrevDefeatMoney].
	/// </summary>
	public cint m_prevDefeatMoney = new cint(-1);
	public cbool m_getResultReward = new cbool(false);
	/// <summary>
	/// Stays null until Load finds a [DiceSpots] array of at least three entries.
	/// </summary>
	public cArray<cuint, UInt32> m_diceSpots;
	public cint m_dicePlayType = new cint(0);
	public cint m_normalDiceSpot = new cint(0);
	public cint m_dropDiceChanceForce = new cint(0);
	public cint m_dropDiceChangeFaceForce = new cint(0);
	public string m_mapName;
	public cint m_curExp = new cint(0);
	public cint m_gettingExp = new cint(0);
	public cint m_nextExp = new cint(0);
	public cint m_curMoney = new cint(0);
	public cint m_defeatFairyCoin = new cint(0);
	/// <summary>
	/// Setup parameters for re-entering the battle; Load fills the encounter id, type bytes, enemy
	/// list, item lots, boost values and roulette patterns section by section.
	/// </summary>
	public BattleManager.SetupParam m_setupParam = new BattleManager.SetupParam();
	public cint m_btlResultExp = new cint(0);
	public cuint m_btlResultBonus = new cuint(0);
	public cint m_currentCharaId = new cint(0);
	public cbool m_isAttackFerver = new cbool(false);
    public cint m_battle_encount_seed = new cint(0);
	public cint m_retryNum = new cint(0);
    public cint m_grandBossPhase = new cint(0);
    public cint m_grandBossPhaseMaxNum = new cint(0);
    /// <summary>
    /// Set only when the saved [Battle][GrandBoss][Enable] flag is true; otherwise both arrays keep
    /// whatever they held before Load.
    /// </summary>
    public GDDCharaStatus[] m_grandBossPartyStatus;
    public UInt32[] m_grandBossPartyIndex;
    
	/// <summary>
	/// Read-only views that unwrap each wrapper's Value; state changes go through the m_ fields,
	/// not these getters.
	/// </summary>
	public bool    StartBattlePlay { get { return m_startBattlePlay.Value; } }
	public bool    StartBattleResult { get { return m_startBattleResult.Value; } }
	public bool    StartThrowDropDice { get { return m_startThrowDropDice.Value; } }
	public bool    EndResultNetwork { get { return m_endResultNetwork.Value; } }
	public bool    EndEnemyNetwork { get { return m_endEnemyNetwork.Value; } }
	public bool    EndQuestNetwork { get { return m_endQuestNetwork.Value; } }
	public int		PrevDefeatMoney { get{ return m_prevDefeatMoney.Value; } }
	public bool		GetResultReward { get{ return m_getResultReward.Value; } }
	/// <summary>
	/// Returns null when no dice spots were loaded, otherwise the wrapper cast to a plain UInt32
	/// array.
	/// </summary>
	public UInt32[]	DiceSpots { get{ return m_diceSpots == null ? null : (UInt32[])m_diceSpots; } }
	public int		NormalDiceSpot { get{ return m_normalDiceSpot.Value; } }
	public int		DicePlayType { get{ return m_dicePlayType.Value; } }
	public int		DropDiceChanceForce { get{ return m_dropDiceChanceForce.Value; } }
	public int		DropDiceChangeFaceForce { get{ return m_dropDiceChangeFaceForce.Value; } }
	public string	MapName { get{ return m_mapName; } }
	public int		CurrentCharaId { get{ return m_currentCharaId.Value; } }
	public bool		IsAttackFerver { get{ return m_isAttackFerver.Value; } }
	public int		EncountSeed { get{ return m_battle_encount_seed.Value; } }
	public int  	CurExp { get{ return m_curExp.Value; } }
	public int  	GettingExp { get{ return m_gettingExp.Value; } }
	public int  	NextExp { get{ return m_nextExp.Value; } }
	public int  	CurMoney { get{ return m_curMoney.Value; } }
	public int  	GrandBossPhase { get{ return m_grandBossPhase.Value; } }
	public int  	GrandBossPhaseMaxNum { get{ return m_grandBossPhaseMaxNum.Value; } }
    public GDDCharaStatus[] GrandBossPartyStatus { get{ return m_grandBossPartyStatus; } }
    public UInt32[] GrandBossPartyIndex { get{ return m_grandBossPartyIndex; } }

	/// <summary>
	/// Camera pose and the runtime lists restored by Load; these are private and reached through
	/// the getters that follow, except m_timeEventData, which is public.
	/// </summary>
	Vector3 							m_cameraRefPos;
	Vector3 							m_cameraRefRot;
	float 								m_cameraLength;
	BattleCharaData[] 					m_btlCharaData;
	RunCmdInfo[] 						m_runCmdInfo;
	ReserveEvent[] 						m_reserveEvent;
	DungeonInfo 						m_dungeonInfo;
	public BattleTimeEventData[] 		m_timeEventData;

	public Vector3 CameraRefPos{ get{ return m_cameraRefPos; } }
	public Vector3 CameraRefRot{ get{ return m_cameraRefRot; } }
	public float CameraLength{ get{ return m_cameraLength; } }
	public BattleCharaData[] BtlCharaData{ get{ return m_btlCharaData; } }
	public RunCmdInfo[] RunCmdInfoData{ get{ return m_runCmdInfo; } }
	public ReserveEvent[] ReserveEventData{ get{ return m_reserveEvent; } }
	public DungeonInfo DungeonInfoData{ get{ return m_dungeonInfo; } }
	public BattleTimeEventData[] TimeEventData{ get{ return m_timeEventData; } }

	/// <summary>
	/// Handle counter read from [Battle][TimeEvent][HandleNum], kept apart from the time event
	/// array itself.
	/// </summary>
	public UInt32 m_timeEventHdlNum;

	/// <summary>
	/// Recreated as a new instance on every successful Load, so menu state from an earlier load is
	/// dropped.
	/// </summary>
	public BattleMenuData m_MenuData;

	// ルーレット情報
	public BattleResumeData.RouletteInfo	m_RouletteInfo;
	/// <summary>
	/// Both are struct fields; Load writes rouletteState, rouletteTarget, rouletteNum and
	/// rouletteCoinNum of the info and both FairyRoulette records of the result.
	/// </summary>
	public BattleResumeData.RouletteResult 	m_RouletteResult;

	/// <summary>
	/// One saved battle character. Load fills the entries in place inside an array; when [Enable]
	/// or [CharaEnable] is false, the fields after that flag keep their default values.
	/// </summary>
	public struct BattleCharaData{
		public bool Enable{ get{ return m_Enable; } }
		public int CharaId{ get{ return m_CharaId; } }
		public int Hp{ get{ return m_Hp.Value; } }
		public int Mp{ get{ return m_Mp.Value; } }
		public float NextActTime{ get{ return m_NextActTime.Value; } }
		public bool JoinMidWay{ get{ return m_JoinMidWay.Value; } }
		public bool IsDelete{ get{ return m_IsDelete.Value; } }
		/// <summary>
		/// The two 64-bit flag sets are saved as separate lower and upper 32-bit halves and rebuilt
		/// by Load.
		/// </summary>
		public UInt64 ApplyLongTimeSteffFlg{ get{ return m_ApplyLongTimeSteffFlg.Value; } }
		public UInt64 SteffFlag{ get{ return m_SteffFlag.Value; } }
		public bool ForceSkillGuard{ get{ return m_ForceSkillGuard.Value; } }
		public bool CharaEnable{ get{ return m_CharaEnable; } }
		public float PosX{ get{ return m_PosX.Value; } }
		public float PosZ{ get{ return m_PosZ.Value; } }
		public int FlagStatus{ get{ return m_FlagStatus.Value; } }
		public bool DownState{ get{ return m_DownState.Value; } }
		
		/// <summary>
		/// Load builds all four arrays for each entry whose [Enable] is true, from [SteffStsRate],
		/// [SteffStepupStsRate], [SteffStepupAddRate] and [SteffStepupSpan].
		/// </summary>
		public byte[] NowStsRateEffArray{ get{ return (byte[]) m_nowStsRateEffArray; } }
		public float[] NowStepStsRateEffArray{ get{ return (float[]) m_nowStepupStsRateEffArray; } }
		public float[] NowStepStsAddArray{ get{ return (float[]) m_nowStepupAddRateArray; } }
		public float[] NowStepStsUpSpan{ get{ return (float[]) m_nowStepupSpanArray; } }
		public float NowActInterbalRate{ get{ return m_nowActInterbalRate.Value; } }
		public float NowSteffPoisonRate{ get{ return m_nowSteffPoisonApplyRate.Value; } }
		public int AITableIdx{ get{ return m_aiTableIdx.Value; } }
		public int AITableCmdIdx{ get{ return m_aiTableCmdIdx.Value; } }

		/// <summary>
		/// m_Enable, m_CharaId and m_CharaEnable are plain values; the rest use wrappers.
		/// </summary>
		public bool 						m_Enable;
		public int 							m_CharaId;
		public cint							m_Hp;
		public cint							m_Mp;
		public cfloat 						m_NextActTime;
		public cbool						m_JoinMidWay;
		public cbool						m_IsDelete;
		public culong						m_ApplyLongTimeSteffFlg;
		public culong						m_SteffFlag;
		public cbool						m_ForceSkillGuard;
		public bool 						m_CharaEnable;
		public cfloat 						m_PosX;
		public cfloat 						m_PosZ;
		public cint							m_FlagStatus;
		public cbool						m_DownState;
		public cArray<cbyte, Byte>			m_nowStsRateEffArray;
		public cArray<cfloat, Single>		m_nowStepupStsRateEffArray;
		public cArray<cfloat, Single>		m_nowStepupAddRateArray;
		public cArray<cfloat, Single>		m_nowStepupSpanArray;
		public cfloat						m_nowActInterbalRate;
		public cfloat						m_nowSteffPoisonApplyRate;
		public cint							m_aiTableIdx;
		public cint							m_aiTableCmdIdx;
	}

	/// <summary>
	/// A queued command: who runs it, which command, its target and its charge count, restored from
	/// [Battle][RunCmdInfo][i].
	/// </summary>
	public struct RunCmdInfo{
		public int CharaId{ get{ return m_CharaId.Value; } }
		public UInt32 CmdId{ get{ return m_CmdId.Value; } }
		public int TargetId{ get{ return m_TargetId.Value; } }
		public int ChargeCount{ get{ return m_ChargeCount.Value; } }

		public cint 	m_CharaId;
		public cuint	m_CmdId;
		public cint 	m_TargetId;
		public cint 	m_ChargeCount;
	}

	/// <summary>
	/// An event waiting to be applied, with two unsigned parameters and a Force flag, restored from
	/// [Battle][ReserveEvent][i].
	/// </summary>
	public struct ReserveEvent{
		public int Type{ get{ return m_Type.Value; } }
		public int CharaId{ get{ return m_CharaId.Value; } }
		public int TargetId{ get{ return m_TargetId.Value; } }
		public UInt32 Param0{ get{ return m_Param0.Value; } }
		public UInt32 Param1{ get{ return m_Param1.Value; } }
		public bool Force{ get{ return m_Force.Value; } }

		public cint 	m_Type;
		public cint 	m_CharaId;
		public cint 	m_TargetId;
		public cuint 	m_Param0;
		public cuint 	m_Param1;
		public cbool 	m_Force;
	}

	/// <summary>
	/// Dungeon position; the four fields after m_Enable are read only when the saved Enable is
	/// true.
	/// </summary>
	public struct DungeonInfo{
		public bool Enable{ get{ return m_Enable.Value; } }
		public int PointId{ get{ return m_PointId.Value; } }
		public int EncountIndex { get{ return m_EncountIndex.Value; } }
		public bool IsEncountOpened { get{ return m_IsEncountOpened.Value; } }
		public int PlaceSubIndex { get{ return m_PlaceSubIndex.Value; } }
 		public cbool 	m_Enable;
		public cint 	m_PointId;
		public cint		m_EncountIndex;
		public cbool	m_IsEncountOpened;
		public cint 	m_PlaceSubIndex;
	}

	// タイムイベント(アクションコマンド中に発石が発動するためのタイマー)
	public struct BattleTimeEventData
	{
		public UInt32 Handle{ get{ return hdl.Value; } }
		public int 						CharaId{ get{ return charaId.Value; } }
		/// <summary>
		/// The type is stored as an int and cast back to BattleTimeEvent.EVENT_TYPE on every read.
		/// </summary>
		public BattleTimeEvent.EVENT_TYPE Type{ get{ return (BattleTimeEvent.EVENT_TYPE)(type.Value); } }
		/// <summary>
		/// Load rebuilds steff from two 32-bit halves.
		/// </summary>
		public UInt64					Steff{ get{ return steff.Value; } }
		public float 					SpendTime{ get{ return spendTime.Value; } }
		public float 					TimeLimit{ get{ return timeLimit.Value; } }
		public bool 					IsLoop{ get{ return loop.Value; } }
		public bool 					IsActionCompletePlay{ get{ return actionCompletePlay.Value; } }
		public cuint 					hdl;
		public cint 					charaId;
		public cint 					type;
		public culong 					steff;
		public cfloat 					spendTime;
		public cfloat 					timeLimit;
		public cbool 					loop;
		public cbool 					actionCompletePlay;
	}

	//メダルの残数情報
	public struct MedalRemain
	{
		/// <summary>
		/// Remaining count for one medal type, one entry per [Battle][Menu][MedalRemain][i].
		/// </summary>
		public int Type{ get{ return m_Type.Value; } }
		public int RemainNum{ get{ return m_RemainNum.Value; } }

		public cint 	m_Type;
		public cint 	m_RemainNum;
	}

	/// <summary>
	/// Unlike the other records this is a class, so Load allocates it once and writes its nested
	/// structs through the reference.
	/// </summary>
	public class BattleMenuData{
		public int medalThrowNum; // メダル投げた数
		public int medalThrowHdlNum; // メダルの発射処理数(どっちかというと、『メダルのタッチイベントを登録した数』)
		public MenuBattleMain.MedalThrowInfo[] medalThrowInfoArray; // タッチしたメダルの情報(最大:メダル.　メダルの発射処理数はmedalThrowHdlNum)
		public cArray<cint,Int32>	medalTable;		// 盤外のメダルのテーブル（cint 0:フィールド、1:千夜盤）
		public MedalRemain[]	medalRemain;	// メダルの残数情報
		public ItemInfo[] 		itemInfoArray;
		public GuardTargetInfo[] guardInfoArray;
		public TimelimitTargetInfo[] timeLimitInfoArray;

		public bool 			IsCombo;
		/// <summary>
		/// Holds a single combo record despite the array-like name; Load reads it only from index
		/// 0.
		/// </summary>
		public ComboTargetInfo comboInfoArray;

		public FeverInfo 		feverInfo;
	}



	/// <summary>
	/// setMedal holds the saved [SetMedalArray], while comboSetNum comes from the separate
	/// [SetMedalNum] key.
	/// </summary>
	public struct ComboTargetInfo{
		public int target_idx;
		public float timeLimitRemine;
		public float timeLimit;
		public int[] setMedal;
		public int comboSetNum;
	}

	public struct FeverInfo
	{
	   public bool IsFeverModeReady;
       public bool IsFeverMode;
	   public bool IsFeverModeSent;
	   public int FeverAmount;
	}
		
	/// <summary>
	/// purposeMedal and purposeSuccess are loaded as two separate arrays, from [PurposeMedal] and
	/// [PurposeSuccess].
	/// </summary>
	public struct GuardTargetInfo{
		public int target_id;
		public float timeLimitRemine;
		public float timeLimit;
		public int[] purposeMedal;
		public bool[] purposeSuccess;
	}

	/// <summary>
	/// first_remine_num and remine_num come from [FirstRemineNum] and [RemineNum].
	/// </summary>
	public struct ItemInfo{
		public int item_id;
		public int first_remine_num;
		public int remine_num;
	}

	public struct RouletteInfo
	{
		public int rouletteState;
		public int rouletteTarget;		// ルーレットターゲットID(パーティID)
		public int rouletteNum;
		public int rouletteCoinNum;		// 投げたコイン数
		public int rouletteExecNum;
	}

	public struct RouletteResult {
		public int throw_gold;                                  // おさいせん金額
		public bool is_use_cookie;
		/// <summary>
		/// Both records use the network request type and are filled field by field from the
		/// [NormalRoulette] and [CookieRoulette] tags.
		/// </summary>
		public Net.BattleEncounterStoredAction.RequestParam_battle_result.FairyRoulette roulette_normal;
		public Net.BattleEncounterStoredAction.RequestParam_battle_result.FairyRoulette roulette_cookie;
	}

	/// <summary>
	/// type is saved as a byte under [TimeLimitType] and widened to int by Load.
	/// </summary>
	public struct TimelimitTargetInfo{
		public int target_id;
		public float timeLimitRemine;
		public float timeLimit;
		public int type;                    // フェアリー: 0, ギミック: 1
		public string cmdName;               // テロップ表示用
		public uint endCmdId;        // テロップ表示用
	}

	/// <summary>
	/// Returns false and changes no field when the saved [Battle][Enable] flag is false; otherwise
	/// it reads every section in a fixed order and returns true. _version is used only to pass on
	/// to GDDCharaStatus.Load for grand boss party members. The order matters mostly for the tag
	/// stack, since each PushBaseTag must meet its PopBaseTag.
	/// </summary>
	public bool Load(string _version)
	{
		// ロード
		SaveData.SetSaveType( SaveData.SaveType.Battle );
		// The save type is switched before any read and the outer [Battle] tag is opened; both are
		// undone on the early-return path and again at the end of the method.
		SaveData.PushBaseTag( "[Battle]" );
		// When [Enable] is false, the type is reset and the tag popped before returning false, so
		// the SaveData type and tag stack are restored.
		if( !SaveData.LoadValueBool( "[Enable]" ) ){
			SaveData.ResetSaveType();
			SaveData.PopBaseTag();
			return false;
		}
		
		// Plain flags and counters are read straight into the existing wrappers; none of these
		// reads depends on another.
		m_startBattlePlay.Value = SaveData.LoadValueBool( "[Start]" );
		m_startBattleResult.Value = SaveData.LoadValueBool( "[Result]" );
		m_startThrowDropDice.Value = SaveData.LoadValueBool( "[ThrowDropDice]" );
		m_endResultNetwork.Value = SaveData.LoadValueBool( "[EndResultNetwork]" );
		m_endEnemyNetwork.Value = SaveData.LoadValueBool( "[EndEnemyNetwork]" );
		m_endQuestNetwork.Value = SaveData.LoadValueBool( "[EndQuestNetwork]" );
		m_prevDefeatMoney.Value = SaveData.LoadValueInt( "[PrevDefeatMoney]" );
		m_getResultReward.Value = SaveData.LoadValueBool( "[GetResultReward]" );
		m_dropDiceChanceForce.Value = SaveData.LoadValueInt( "[DropDiceChanceForce]" );
		m_dropDiceChangeFaceForce.Value = SaveData.LoadValueInt( "[DropDiceChangeFaceForce]" );
		// Dice spots are taken only when at least three values are present; a shorter or missing
		// array leaves m_diceSpots as it was, which is null on a fresh instance.
		UInt32[] strValueArray = SaveData.LoadValueUIntArray("[DiceSpots]");
		if( strValueArray != null && strValueArray.Length >= 3 )
			m_diceSpots = new cArray<cuint, UInt32>(strValueArray);
		m_normalDiceSpot.Value = SaveData.LoadValueInt( "[NormalDiceSpot]" );
		m_dicePlayType.Value = SaveData.LoadValueInt( "[DicePlayType]" );
		m_mapName = SaveData.LoadValueString( "[Map]" );
		m_currentCharaId.Value = SaveData.LoadValueInt( "[CurrentCharaID]" );
		m_isAttackFerver.Value = SaveData.LoadValueBool( "[AttackFerver]" );
		m_battle_encount_seed.Value = SaveData.LoadValueInt( "[EncountSeed]" );
		m_curExp.Value = SaveData.LoadValueInt( "[CurrentExp]" );
		m_gettingExp.Value = SaveData.LoadValueInt( "[GettingExp]" );
		m_nextExp.Value = SaveData.LoadValueInt( "[NextExp]" );
		m_curMoney.Value = SaveData.LoadValueInt( "[Money]" );
		
		// Each sub-tag is pushed with its full path string and popped right after, so the
		// section's keys resolve under that path.
		SaveData.PushBaseTag( "[Battle][SetupParam]" );
		UInt32[] subStrValueArray = new UInt32[2];
		subStrValueArray = SaveData.LoadValueUIntArray( "[EncountId]" );
		// The encounter id is saved as two 32-bit halves, with element 0 as the upper word and
		// element 1 as the lower: [1, 2] gives 0x0000000100000002, or 4294967298. The two-element
		// array allocated just above is replaced by the loaded one.
		m_setupParam.encount_id = (UInt64)subStrValueArray[0] << 32 | subStrValueArray[1];
		// Saved as an int but stored as a byte, so only the low 8 bits survive: 300 becomes 44.
		m_setupParam.btl_type = (byte)SaveData.LoadValueInt( "[BtlType]" );
		m_setupParam.enemy_type = (byte)SaveData.LoadValueInt( "[EnemyType]" );
		m_setupParam.btl_attr = SaveData.LoadValueUInt( "[BtlAttr]" );
		m_setupParam.item_idx = SaveData.LoadValueInt( "[ItemIdx]" );
		m_setupParam.need_encount_in_event = SaveData.LoadValueBool( "[NeedEncountInEvent]" );
		SaveData.PopBaseTag();
		
		SaveData.PushBaseTag( "[Battle][SetupParam][EnemyInfo]" );
		// A positive [Length] allocates a fresh enemy array and reads [EnemyParamId] and [Lv] for
		// each index under its own [i] tag; zero or less keeps any earlier list.
		int subLength = SaveData.LoadValueInt( "[Length]" );
		if( subLength > 0 )
		{
			m_setupParam.encount_enemys = new BattleManager.SetupParam.ENC_ENEMY_INFO[subLength];
			for(int i = 0; i < subLength; ++i)
			{
				SaveData.PushBaseTag( "[Battle][SetupParam][EnemyInfo][" + i + "]" );
				m_setupParam.encount_enemys[i] = new BattleManager.SetupParam.ENC_ENEMY_INFO();
				m_setupParam.encount_enemys[i].enemy_param_id = SaveData.LoadValueInt( "[EnemyParamId]" );
				m_setupParam.encount_enemys[i].lv = SaveData.LoadValueInt( "[Lv]" );
				SaveData.PopBaseTag();
			}
		}
		SaveData.PopBaseTag();
		
		// The three item lot sections share the keys [LotSetNo] and [Kind] and differ only by tag;
		// the Tsudura section then fills tudura_info from [ItemId] and [Num].
		SaveData.PushBaseTag( "[Battle][SetupParam][SrareItemInfo]" );
		m_setupParam.srare_item_info.lot_set_no = SaveData.LoadValueInt( "[LotSetNo]" );
		m_setupParam.srare_item_info.kind = SaveData.LoadValueInt( "[Kind]" );
		SaveData.PopBaseTag();
		
		SaveData.PushBaseTag( "[Battle][SetupParam][RareItemInfo]" );
		m_setupParam.rare_item_info.lot_set_no = SaveData.LoadValueInt( "[LotSetNo]" );
		m_setupParam.rare_item_info.kind = SaveData.LoadValueInt( "[Kind]" );
		SaveData.PopBaseTag();
		
		SaveData.PushBaseTag( "[Battle][SetupParam][NormalItemInfo]" );
		m_setupParam.normal_item_info.lot_set_no = SaveData.LoadValueInt( "[LotSetNo]" );
		m_setupParam.normal_item_info.kind = SaveData.LoadValueInt( "[Kind]" );
		SaveData.PopBaseTag();
		
		SaveData.PushBaseTag( "[Battle][SetupParam][TsuduraItemInfo]" );
		m_setupParam.tudura_info.item_id = SaveData.LoadValueInt( "[ItemId]" );
		m_setupParam.tudura_info.num = SaveData.LoadValueInt( "[Num]" );
		SaveData.PopBaseTag();
		
		SaveData.PushBaseTag( "[Battle][SetupParam][BoostMultiInfo]" );
		m_setupParam.encount_boost.exp = SaveData.LoadValueInt( "[Exp]" );
		m_setupParam.encount_boost.gold = SaveData.LoadValueInt( "[Gold]" );
		m_setupParam.encount_boost.item = SaveData.LoadValueInt( "[Item]" );
		SaveData.PopBaseTag();
		
		// The roulette pattern comes from the [Exp] key under this tag and is replaced only when
		// present. [DropFeverLength] sizes an array whose slot i is read from [i][DropFever]; a
		// missing entry leaves that slot null, and a length of zero keeps the previous drop_fever.
		SaveData.PushBaseTag( "[Battle][SetupParam][NormalRouletteInfo]" );
		int[] subIntValueArray = SaveData.LoadValueIntArray( "[Exp]" );
		if( subIntValueArray != null )
			m_setupParam.encount_roulette.normal.pattern = new cArray<cint, int>(subIntValueArray);
		int dropFeverLength = SaveData.LoadValueInt( "[DropFeverLength]" );
		if( dropFeverLength > 0 ){
			cArray<cint, int>[] intCArray = new cArray<cint, int>[dropFeverLength];
			for(int i = 0; i < dropFeverLength; ++i){
				int[] intArray = SaveData.LoadValueIntArray( "[" + i + "][DropFever]" );
				if(intArray != null)
					intCArray[i] = new cArray<cint, int>(intArray);
			}
			m_setupParam.encount_roulette.normal.drop_fever = intCArray;
		}
		SaveData.PopBaseTag();
		
		// Same layout as the normal roulette above, written to the cookie roulette instead.
		SaveData.PushBaseTag( "[Battle][SetupParam][CookieRouletteInfo]" );
		int[] subIntValueArray2 = SaveData.LoadValueIntArray( "[Exp]" );
		if( subIntValueArray2 != null )
			m_setupParam.encount_roulette.cookie.pattern = new cArray<cint, int>(subIntValueArray2);
		int dropFeverLength2 = SaveData.LoadValueInt( "[DropFeverLength]" );
		if( dropFeverLength2 > 0 ){
			cArray<cint, int>[] intCArray2 = new cArray<cint, int>[dropFeverLength2];
			for(int i = 0; i < dropFeverLength2; ++i){
				int[] intArray = SaveData.LoadValueIntArray( "[" + i + "][DropFever]" );
				if(intArray != null)
					intCArray2[i] = new cArray<cint, int>(intArray);
			}
			m_setupParam.encount_roulette.cookie.drop_fever = intCArray2;
		}
		SaveData.PopBaseTag();
		
		SaveData.PushBaseTag( "[Battle][SetupParam][DungeonBonusDrop]" );
		// Bonus drops are read only into an object that already exists. When encount_bonus_drop is
		// null, both lengths are skipped, though the tag is still pushed and popped.
		if( m_setupParam.encount_bonus_drop != null )
		{
			// コースクリアボーナス
			subLength = SaveData.LoadValueInt("[CourseBonusLength]");
			if(subLength > 0)
			{
				m_setupParam.encount_bonus_drop.CourceClearBonus = new BattleManager.ItemInfo[subLength];
				for(int i = 0; i < subLength; ++i)
				{
					BattleManager.ItemInfo itemInfo = new BattleManager.ItemInfo();
					// Ids and counts are saved as int and cast to uint, so a stored -1 reads as
					// 4294967295.
					itemInfo.item_id = (uint)SaveData.LoadValueInt("[CourseBonus][" + i + "][ItemID]");
					itemInfo.item_num = (uint)SaveData.LoadValueInt("[CourseBonus][" + i + "][ItemNum]");
					m_setupParam.encount_bonus_drop.CourceClearBonus[i] = itemInfo;
				}
			}
			// ランクボーナス
			subLength = SaveData.LoadValueInt("[RankBonusLength]");
			if(subLength > 0)
			{
				m_setupParam.encount_bonus_drop.RankClearBonus = new BattleManager.ItemInfo[subLength];
				for(int i = 0; i < subLength; ++i)
				{
					BattleManager.ItemInfo itemInfo = new BattleManager.ItemInfo();
					itemInfo.item_id = (uint)SaveData.LoadValueInt("[RankBonus][" + i + "][ItemID]");
					itemInfo.item_num = (uint)SaveData.LoadValueInt("[RankBonus][" + i + "][ItemNum]");
					m_setupParam.encount_bonus_drop.RankClearBonus[i] = itemInfo;
				}
			}
		}
		SaveData.PopBaseTag();
		
		// 先行ドロップアイテム
		m_setupParam.SetGrandBossDropItem();

        
        // Grand boss state is optional: with [Enable] false nothing below is read, and the phase
        // counters and party arrays keep their prior values.
        SaveData.PushBaseTag("[Battle][GrandBoss]");
        bool isGrandBoss  = SaveData.LoadValueBool("[Enable]");
        if (isGrandBoss){

            m_grandBossPhase.Value    = SaveData.LoadValueInt("[Phase]");
            m_grandBossPhaseMaxNum.Value = SaveData.LoadValueInt("[PhaseMaxNum]");

            // [PartyNum] sizes the status array, and a value of 0 yields an empty array. Each
            // member loads from its own prefix, [Battle][GrandBoss][Party0], [Party1] and so on,
            // with the caller's _version.
            m_grandBossPartyStatus = new GDDCharaStatus[SaveData.LoadValueInt("[PartyNum]")];
            for(int i = 0; i < m_grandBossPartyStatus.Length; ++i){
                m_grandBossPartyStatus[i] = new GDDCharaStatus();
                m_grandBossPartyStatus[i].Load("[Battle][GrandBoss][Party"+i+"]",_version);
            }
            // Party indices are taken as saved, with no length check against the status array.
            m_grandBossPartyIndex = SaveData.LoadValueUIntArray("[PartyIndex]") ;
        }
		
		
		SaveData.PopBaseTag();

		// ダンジョンの情報
		SaveData.PushBaseTag( "[Battle][Dungeon]" );
		// m_dungeonInfo is a struct field, so its members are assigned in place; the other four
		// are read only when Enable is true.
		m_dungeonInfo.m_Enable.Value = SaveData.LoadValueBool( "[Enable]" );
		if ( m_dungeonInfo.Enable ){
			m_dungeonInfo.m_PointId.Value = SaveData.LoadValueInt( "[PointId]" );
			m_dungeonInfo.m_EncountIndex.Value = SaveData.LoadValueInt("[EncountIndex]");
			m_dungeonInfo.m_IsEncountOpened.Value = SaveData.LoadValueBool("[IsEncountOpened]");
			m_dungeonInfo.m_PlaceSubIndex.Value = SaveData.LoadValueInt("[PlaceSubIndex]");
		}
		SaveData.PopBaseTag();

		// キャラデータ
		SaveData.PushBaseTag( "[Battle][CharaData]" );
		// Only the count is read under [Battle][CharaData]. That tag is popped at once, and each
		// entry then pushes its own full [Battle][CharaData][i] path.
		int len = SaveData.LoadValueInt( "[Length]" );
		SaveData.PopBaseTag();
		if( len > 0 ){
			// Entries are filled in a temporary array that is stored into m_btlCharaData only
			// after the loop, so a count of zero or less keeps the earlier array.
			BattleCharaData[] tmp = new BattleCharaData[len];
			for( int i = 0; i < len; ++i ){
				SaveData.PushBaseTag( "[Battle][CharaData][" + i + "]" );
				tmp[i].m_Enable = SaveData.LoadValueBool( "[Enable]" );
				// An entry whose [Enable] is false stops here and keeps default values; the tag is
				// popped before continue to keep the stack balanced.
				if(!tmp[i].Enable){
					SaveData.PopBaseTag();
					continue;
				}
				tmp[i].m_CharaId = SaveData.LoadValueInt( "[CharaId]" );
				tmp[i].m_Hp.Value = SaveData.LoadValueInt( "[Hp]" );
				tmp[i].m_Mp.Value = SaveData.LoadValueInt( "[Mp]" );
				tmp[i].m_NextActTime.Value = SaveData.LoadValueFloat( "[NextActTime]" );
				tmp[i].m_JoinMidWay.Value = SaveData.LoadValueBool( "[JoinMidWay]" );
				tmp[i].m_IsDelete.Value = SaveData.LoadValueBool( "[IsDelete]" );
				// Each 64-bit flag set is rebuilt from two saved words, with the upper word
				// shifted left by 32: L = 5 and H = 1 give 0x0000000100000005.
				tmp[i].m_ApplyLongTimeSteffFlg.Value = SaveData.LoadValueUInt( "[ApplyLongTimeSteffFlg][L]" );
				tmp[i].m_ApplyLongTimeSteffFlg.Value |= (UInt64)SaveData.LoadValueUInt( "[ApplyLongTimeSteffFlg][H]" ) << 32;
				// SteffFlag uses the same split, but combines the halves in locals before a single
				// assignment.
				UInt64 flagL = SaveData.LoadValueUInt( "[SteffFlag][L]" );
				UInt64 flagH = SaveData.LoadValueUInt( "[SteffFlag][H]" );
				tmp[i].m_SteffFlag.Value = flagH << 32 | flagL;
				// The four status-rate arrays are wrapped exactly as loaded, with no length
				// checks.
				byte[] arrByte = SaveData.LoadValueByteArray( "[SteffStsRate]" );
				tmp[i].m_nowStsRateEffArray = new cArray<cbyte, Byte>(arrByte);
				float[] arrFloat = SaveData.LoadValueFloatArray( "[SteffStepupStsRate]" );
				tmp[i].m_nowStepupStsRateEffArray = new cArray<cfloat, Single>(arrFloat);
				float[] arrFloat2 = SaveData.LoadValueFloatArray( "[SteffStepupAddRate]" );
				tmp[i].m_nowStepupAddRateArray = new cArray<cfloat, Single>(arrFloat2);
				float[] arrFloat3 = SaveData.LoadValueFloatArray( "[SteffStepupSpan]" );
				tmp[i].m_nowStepupSpanArray = new cArray<cfloat, Single>(arrFloat3);
				tmp[i].m_ForceSkillGuard.Value = SaveData.LoadValueBool( "[ForceSkillGuard]" );
				// The poison rate comes from the [PoisonApplyRate] key and the action interval
				// rate from [NextTimeRate], so the key names differ from the field names.
				tmp[i].m_nowSteffPoisonApplyRate.Value = SaveData.LoadValueFloat( "[PoisonApplyRate]" );
				tmp[i].m_nowActInterbalRate.Value = SaveData.LoadValueFloat( "[NextTimeRate]" );
				tmp[i].m_aiTableIdx.Value = SaveData.LoadValueInt( "[AITableIdx]" );
				tmp[i].m_aiTableCmdIdx.Value = SaveData.LoadValueInt( "[AITableCmdIdx]" );
				tmp[i].m_CharaEnable = SaveData.LoadValueBool( "[CharaEnable]" );
				// With [CharaEnable] false, position, flag status and down state are skipped and
				// keep their defaults; again the tag is popped before continue.
				if(!tmp[i].CharaEnable){
					SaveData.PopBaseTag();
					continue;
				}
				tmp[i].m_PosX.Value = SaveData.LoadValueFloat( "[PosX]" );
				tmp[i].m_PosZ.Value = SaveData.LoadValueFloat( "[PosZ]" );
				tmp[i].m_FlagStatus.Value = SaveData.LoadValueInt( "[FlagStatus]" );
				tmp[i].m_DownState.Value = SaveData.LoadValueBool( "[DownState]" );
				SaveData.PopBaseTag();
			}
			m_btlCharaData = tmp;
		}

		// カメラセット
		SaveData.PushBaseTag( "[Battle][Camera]" );
		// Rotation comes from the Rot keys and the reference position from the Ref keys; [Length]
		// here is a float camera distance, not a count as in the other sections.
		m_cameraRefRot.x = SaveData.LoadValueFloat( "[RotX]" );
		m_cameraRefRot.y = SaveData.LoadValueFloat( "[RotY]" );
		m_cameraRefRot.z = SaveData.LoadValueFloat( "[RotZ]" );
		m_cameraRefPos.x = SaveData.LoadValueFloat( "[RefX]" );
		m_cameraRefPos.y = SaveData.LoadValueFloat( "[RefY]" );
		m_cameraRefPos.z = SaveData.LoadValueFloat( "[RefZ]" );
		m_cameraLength = SaveData.LoadValueFloat( "[Length]" );
		SaveData.PopBaseTag();
   		// コマンド情報
		SaveData.PushBaseTag( "[Battle][RunCmdInfo]" );
		// A positive [Length] replaces m_runCmdInfo, and any other value keeps the previous array.
		// Struct elements are written in place through the index.
		int runCmdLen = SaveData.LoadValueInt( "[Length]" );
		if( runCmdLen > 0 ){
			m_runCmdInfo = new RunCmdInfo[runCmdLen];
			for( int i = 0; i < runCmdLen; ++i ){
				SaveData.PushBaseTag( "[Battle][RunCmdInfo][" + i + "]" );
				m_runCmdInfo[i].m_CharaId.Value = SaveData.LoadValueInt( "[CharaId]" );
				m_runCmdInfo[i].m_CmdId.Value = SaveData.LoadValueUInt( "[CmdId]" );
				m_runCmdInfo[i].m_TargetId.Value = SaveData.LoadValueInt( "[TargetId]" );
				m_runCmdInfo[i].m_ChargeCount.Value = SaveData.LoadValueInt( "[ChargeCount]" );
				SaveData.PopBaseTag();
			}
		}
		SaveData.PopBaseTag();

		// Reserved events follow the same pattern: read the length, then each index under its own
		// tag.
		SaveData.PushBaseTag( "[Battle][ReserveEvent]" );
		int evtLen = SaveData.LoadValueInt( "[Length]" );
		if( evtLen > 0 ){
			m_reserveEvent = new ReserveEvent[evtLen];
			for( int i = 0; i < evtLen; ++i ){
				SaveData.PushBaseTag( "[Battle][ReserveEvent][" + i + "]" );
				m_reserveEvent[i].m_Type.Value = SaveData.LoadValueInt( "[Type]" );
				m_reserveEvent[i].m_CharaId.Value = SaveData.LoadValueInt( "[CharaId]" );
				m_reserveEvent[i].m_TargetId.Value = SaveData.LoadValueInt( "[TargetId]" );
				m_reserveEvent[i].m_Param0.Value = SaveData.LoadValueUInt( "[Param0]" );
				m_reserveEvent[i].m_Param1.Value = SaveData.LoadValueUInt( "[Param1]" );
				m_reserveEvent[i].m_Force.Value = SaveData.LoadValueBool( "[Force]" );
				SaveData.PopBaseTag();
			}
		}
		SaveData.PopBaseTag();
		
		SaveData.PushBaseTag( "[Battle][TimeEvent]" );
		// The handle counter is read as int and cast to uint before the event list.
		m_timeEventHdlNum = (uint)SaveData.LoadValueInt("[HandleNum]");
		int timeEvtLen = SaveData.LoadValueInt( "[Length]" );
		if( timeEvtLen > 0 ){
			m_timeEventData = new BattleTimeEventData[timeEvtLen];
			for( int i = 0; i < timeEvtLen; ++i ){
				SaveData.PushBaseTag( "[Battle][TimeEvent][" + i + "]" );
				m_timeEventData[i].hdl.Value = (uint)SaveData.LoadValueInt( "[Handle]" );
				m_timeEventData[i].charaId.Value = SaveData.LoadValueInt( "[CharaID]" );
				m_timeEventData[i].type.Value = SaveData.LoadValueInt( "[Type]" );
				// The lower word is cast through UInt32 so a negative saved int keeps only its
				// 32-bit pattern: -1 becomes 0xFFFFFFFF instead of sign-extending into the upper
				// word. The upper word's sign extension is pushed out by the 32-bit shift, so H =
				// -1 gives 0xFFFFFFFF00000000.
				UInt64 steffL = (UInt32)SaveData.LoadValueInt( "[Steff][L]" );
				UInt64 steffH = (UInt64)SaveData.LoadValueInt( "[Steff][H]" );
				m_timeEventData[i].steff.Value = steffH << 32 | steffL;
				m_timeEventData[i].spendTime.Value = SaveData.LoadValueFloat( "[TimeCount]" );
				m_timeEventData[i].timeLimit.Value = SaveData.LoadValueFloat( "[TimeLimit]" );
				m_timeEventData[i].loop.Value = SaveData.LoadValueBool( "[IsLoop]" );
				m_timeEventData[i].actionCompletePlay.Value = SaveData.LoadValueBool( "[IsActionComplete]" );
				SaveData.PopBaseTag();
			}
		}
		SaveData.PopBaseTag();

		// メニュー画面にかかわるもの
		SaveData.PushBaseTag("[Battle][Menu]");
		m_MenuData = new BattleMenuData();

		SaveData.PushBaseTag("[Battle][Menu][Medal]");
		m_MenuData.medalThrowNum = SaveData.LoadValueInt("[MedalThrowNum]");
		m_MenuData.medalThrowHdlNum = SaveData.LoadValueInt("[MedalThrowHdlNum]");
		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][Menu][MedalThrowInfo]");
		subLength = SaveData.LoadValueInt("[Length]");
		if(subLength > 0)
		{
			// Each throw record's [TargetType] is saved as int and cast back to
			// MenuBattleMedalTarget.TargetTypes.
			MenuBattleMain.MedalThrowInfo[] strList = new MenuBattleMain.MedalThrowInfo[subLength];
			for(int i = 0; i < subLength; ++i)
			{
				SaveData.PushBaseTag("[Battle][Menu][MedalThrowInfo][" + i + "]");
				strList[i] = new MenuBattleMain.MedalThrowInfo();
				strList[i].hdl = (uint)SaveData.LoadValueInt("[Handle]");
				strList[i].chara_id = SaveData.LoadValueInt("[CharaID]");
				strList[i].target_id = SaveData.LoadValueInt("[TargetID]");
				strList[i].target_type = (MenuBattleMedalTarget.TargetTypes)SaveData.LoadValueInt("[TargetType]");
				strList[i].cmnd_no = SaveData.LoadValueInt("[CmndNo]");
				strList[i].sub_cmnd_no = SaveData.LoadValueInt("[SubCmndNo]");
				SaveData.PopBaseTag();
			}
			m_MenuData.medalThrowInfoArray = strList;
		}
		SaveData.PopBaseTag();

		// A second [Battle][Menu] push opens the medal table and remain sections; the second of
		// the two pops after the remain loop closes it.
		SaveData.PushBaseTag("[Battle][Menu]");
		int[] medalArray = SaveData.LoadValueIntArray("[MedalTable]");
		// The medal table is set only when the key holds an array.
		if(medalArray != null)
			m_MenuData.medalTable = new cArray<cint, Int32>(medalArray);

		SaveData.PushBaseTag("[Battle][Menu][MedalRemain]");
		subLength = SaveData.LoadValueInt("[Length]");
		if(subLength > 0)
		{
			MedalRemain[] strList = new MedalRemain[subLength];
			for(int i = 0; i < subLength; ++i)
			{
				SaveData.PushBaseTag("[Battle][Menu][MedalRemain][" + i + "]");
				strList[i].m_Type.Value = SaveData.LoadValueInt("[Type]");
				strList[i].m_RemainNum.Value = SaveData.LoadValueInt("[RemainNum]");
				SaveData.PopBaseTag();
			}
			m_MenuData.medalRemain = strList;
		}
		SaveData.PopBaseTag();
		SaveData.PopBaseTag();

		// Item, guard and time-limit targets share one pattern: a positive [Length] allocates and
		// fills a new array, otherwise the field stays null because m_MenuData was just created.
		SaveData.PushBaseTag("[Battle][Menu][Item]");
		subLength = SaveData.LoadValueInt("[Length]");
		if(subLength > 0)
		{
			ItemInfo[] strList = new ItemInfo[subLength];
			for(int i = 0; i < subLength; ++i)
			{
				SaveData.PushBaseTag("[Battle][Menu][Item][" + i + "]");
				strList[i].item_id = SaveData.LoadValueInt("[ItemID]");
				strList[i].first_remine_num = SaveData.LoadValueInt("[FirstRemineNum]");
				strList[i].remine_num = SaveData.LoadValueInt("[RemineNum]");
				SaveData.PopBaseTag();
			}
			m_MenuData.itemInfoArray = strList;
		}
		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][Menu][GuardTrg]");
		subLength = SaveData.LoadValueInt("[Length]");
		if(subLength > 0)
		{
			GuardTargetInfo[] strList = new GuardTargetInfo[subLength];
			for(int i = 0; i < subLength; ++i)
			{
				SaveData.PushBaseTag("[Battle][Menu][GuardTrg][" + i + "]");
				strList[i].target_id = SaveData.LoadValueInt("[TargetID]");
				strList[i].timeLimitRemine = SaveData.LoadValueFloat("[TimeLimitRemain]");
				strList[i].timeLimit = SaveData.LoadValueFloat("[TimeLimit]");
				strList[i].purposeMedal = SaveData.LoadValueIntArray("[PurposeMedal]");
				strList[i].purposeSuccess = SaveData.LoadValueBoolArray("[PurposeSuccess]");
				SaveData.PopBaseTag();
			}
			m_MenuData.guardInfoArray = strList;
		}
		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][Menu][TimeLimitTrg]");
		subLength = SaveData.LoadValueInt("[Length]");
		if(subLength > 0)
		{
			TimelimitTargetInfo[] strList = new TimelimitTargetInfo[subLength];
			for(int i = 0; i < subLength; ++i)
			{
				SaveData.PushBaseTag("[Battle][Menu][TimeLimitTrg][" + i + "]");
				strList[i].target_id = SaveData.LoadValueInt("[TargetID]");
				strList[i].timeLimitRemine = SaveData.LoadValueFloat("[TimeLimitRemain]");
				strList[i].timeLimit = SaveData.LoadValueFloat("[TimeLimit]");
				// Read as a byte and stored in an int field.
				strList[i].type = SaveData.LoadValueByte("[TimeLimitType]");
				strList[i].cmdName = SaveData.LoadValueString("[TelopCmdName]");
				strList[i].endCmdId = SaveData.LoadValueUInt("[EndCmdId]");
				SaveData.PopBaseTag();
			}
			m_MenuData.timeLimitInfoArray = strList;
		}
		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][Menu][ComboTrg]");
		// The combo record is read only when [ComboFlg] is true, always from index 0; otherwise
		// comboInfoArray keeps the default struct of the new menu object.
		m_MenuData.IsCombo = SaveData.LoadValueBool("[ComboFlg]");
		// Logs the loaded combo flag to the Unity console on every load that reaches this point.
		Debug.Log("Load:IsComno"+m_MenuData.IsCombo);
		if(m_MenuData.IsCombo)
		{
			SaveData.PushBaseTag("[Battle][Menu][ComboTrg][" + 0 + "]");
			m_MenuData.comboInfoArray.target_idx = SaveData.LoadValueInt("[TargetIdx]");
			m_MenuData.comboInfoArray.timeLimitRemine = SaveData.LoadValueFloat("[TimeLimitRemain]");
			m_MenuData.comboInfoArray.timeLimit = SaveData.LoadValueFloat("[TimeLimit]");
			m_MenuData.comboInfoArray.comboSetNum = SaveData.LoadValueInt("[SetMedalNum]");
			m_MenuData.comboInfoArray.setMedal = SaveData.LoadValueIntArray("[SetMedalArray]");
			SaveData.PopBaseTag();
		}
		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][Menu][AttackFever]");
		// All four fever values are read unconditionally.
		m_MenuData.feverInfo.IsFeverModeReady = SaveData.LoadValueBool("[AttackFeverReady]");
		m_MenuData.feverInfo.IsFeverMode = SaveData.LoadValueBool("[AttackFever]");
		m_MenuData.feverInfo.IsFeverModeSent = SaveData.LoadValueBool("[AttackFeverSent]");
		m_MenuData.feverInfo.FeverAmount = SaveData.LoadValueInt("[FeverAmount]");
		SaveData.PopBaseTag();
		
		// ルーレット情報
		SaveData.PushBaseTag( "[Battle][Roulette]" );
		// Roulette info and result are struct fields written member by member.
		m_RouletteInfo.rouletteState = SaveData.LoadValueInt("[RouletteState]");
		m_RouletteInfo.rouletteTarget = SaveData.LoadValueInt("[RouletteTarget]");
		m_RouletteInfo.rouletteNum = SaveData.LoadValueInt("[RouletteNum]");
		m_RouletteInfo.rouletteCoinNum = SaveData.LoadValueInt("[RouletteCoinNum]");
		SaveData.PopBaseTag();

		// ルーレット結果
		SaveData.PushBaseTag( "[Battle][ResultRoulette]" );
		m_RouletteResult.is_use_cookie = SaveData.LoadValueBool( "[IsCookie]" );
		m_RouletteResult.throw_gold = SaveData.LoadValueInt( "[ThrowGold]" );
		SaveData.PopBaseTag();
		SaveData.PushBaseTag( "[Battle][ResultRoulette][NormalRoulette]" );
		// Normal and cookie results use identical keys under different tags.
		m_RouletteResult.roulette_normal.enemy_cd = SaveData.LoadValueInt( "[EnemyCD]" );
		m_RouletteResult.roulette_normal.enemy_level = SaveData.LoadValueInt( "[EnemyLv]" );
		m_RouletteResult.roulette_normal.coin_pattern = SaveData.LoadValueInt( "[CoinPattern]" );
		m_RouletteResult.roulette_normal.touch_count = SaveData.LoadValueInt( "[TouchCount]" );
		m_RouletteResult.roulette_normal.action = SaveData.LoadValueInt( "[Action]" );
		SaveData.PopBaseTag();
		SaveData.PushBaseTag( "[Battle][ResultRoulette][CookieRoulette]" );
		m_RouletteResult.roulette_cookie.enemy_cd = SaveData.LoadValueInt( "[EnemyCD]" );
		m_RouletteResult.roulette_cookie.enemy_level = SaveData.LoadValueInt( "[EnemyLv]" );
		m_RouletteResult.roulette_cookie.coin_pattern = SaveData.LoadValueInt( "[CoinPattern]" );
		m_RouletteResult.roulette_cookie.touch_count = SaveData.LoadValueInt( "[TouchCount]" );
		m_RouletteResult.roulette_cookie.action = SaveData.LoadValueInt( "[Action]" );
		SaveData.PopBaseTag();
		
		// The retry count is read last, still inside the menu tag; the pop after it closes the
		// outer [Battle][Menu] opened at the start of the menu section.
		SaveData.PushBaseTag("[Battle][Retry]");
		m_retryNum.Value = SaveData.LoadValueInt("[RetryNum]");
		SaveData.PopBaseTag();
		SaveData.PopBaseTag();
		
		SaveData.ResetSaveType();
		// SaveData.Clear runs for the Battle type with false only after every value has been read
		// and the save type reset; only then is the outer [Battle] tag popped.
		SaveData.Clear( SaveData.SaveType.Battle, false );
		SaveData.PopBaseTag();

		// Reaching this line means a stored battle was found and every section has been read.
		return true;
	}
}
