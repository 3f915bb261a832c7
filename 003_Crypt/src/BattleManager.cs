/*
 * Holds the state of one battle in a MonoBehaviour that registers itself as the static m_this in
 * Awake and clears it at the end of OnDestroy. The static accessors and setters read and write
 * that single instance, and those that do not test m_this for null need a battle to be running.
 * Hit effects, hit sound effects and loaded effect names are kept in fixed-size arrays sized in
 * Awake, and AddEffect with CheckEffect keeps each one packed from the front, evicting the oldest
 * entry when full. Turn timing rates come from outside parameters. SaveBattle writes resumable
 * state under a battle save tag, and OnDestroy tears down resources, restores render settings and,
 * unless the application is quitting, clears the battle save.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// 戦闘を管理するクラス
/// </summary>
public partial class BattleManager : MonoBehaviour
{

	private const Int32 SE_DROP_FEVER_HIT = 30410;

	[SerializeField]
	private ENEMY_TYPE m_defEnemyType = ENEMY_TYPE.DEFAULT;
	[SerializeField]
	private BTL_TYPE m_btlType = BTL_TYPE.NORMAL;
	[SerializeField]
	private ENEMY_TYPE m_enemyType = ENEMY_TYPE.DEFAULT;
	private uint m_btlAttr = 0;

	// クエストID情報
	private UInt64 m_encountID = 0;

	// 戦闘結果情報
	private int m_btlResultExp = 0;
	private uint m_btlResultBonus = 0;
	private int m_btlResultMoney = 0;
	private List<ItemInfo> m_btlResultItem = new List<ItemInfo>();

	// 戦闘終了フラグ
	private bool m_IsEnd = false;

	// デモ戦闘の終了フラグ(デモ戦闘を流す場所は無いので立たない)
	private bool m_IsDemoEnd = false;

	// 戦闘ポーズフラグ
	private bool m_IsPause = false;

	// キャラの行動ターン
	private byte[] m_char_act_turn = new byte[]{ 1, 2, 3 };

	// グランドボス/ペットボスフェイズ
	private int m_grandBossPhase = 0;
	private int m_grandBossPhaseMaxNum = 8;
	private int m_grandBossPhaseDamage = 0;
	private bool m_is_show_boss_name = false;

	// クエストドロップ情報
	private List<QuestDropItem> m_questDropList = new List<QuestDropItem>();

	// イベントバトルかどうか
	private bool m_is_event_battle = false;

	private GrandBossItem m_grandBossItem = null;
	private BonusDropItem m_bonusDrop = null;

	Net.BattleEncounterStoredAction.RequestParam_battle_result m_btlResultInfo = null;

	// バトル開始時のキャラクター情報
	private GDDCharaStatus[] m_currentPartyStatus = null;

	// ラベルのアトラス
	private LabelAtlas m_label_atlas = null;

	/// <summary>
	/// 戦闘全体の管理
	/// </summary>
	// 戦闘エフェクト
	private GameObject m_effCircle = null;
	private GameObject[] m_effHitEffObj = null;
	private GameObject[] m_effHitSeEffObj = null;
	private string[] m_effLoadName = null;
	private Action<GameObject, BattleChara> m_callbackHit = null;
	private Vector3 m_lastEffectPos;
	private BattleChara m_lastSlashChara = null;
	private Vector3 m_lastSlashPos;
	private readonly string m_strEffDeath = "eb000000";
	private readonly string m_strEffCircle = "eb000400";
	private float m_effCircleOffsetY = 0.1f;
	private readonly string m_strEffHit = "eb010000";
	private readonly string m_strEffGuard = "eb000700";
	private readonly string m_strEffSkillInvoke = "eb000900";
	private readonly string m_strEffSlash = "eb010020";
	private readonly string m_strEffCritical = "eb010040";
	private readonly string[] m_strEffHitElement = new string[]			// 弱点属性攻撃
	{
		"eb010100",	// 無
		"eb010200",	// 火
		"eb010300",	// 水
		"eb010400",	// 風
		"eb010500",	// 地
		"eb011100",	// 光
		"eb011200",	// 闇
		"eb011300",	// 天
		"eb011400",	// 冥
		"eb011500",	// 幻
		"eb030000",	// 変身キャンセル
		"eb030100",	// ステータスダウン系
		"eb000500",	// 吸血
		"eb110010",	// 燃焼No1（単属通常攻撃転用）
		"eb110110",	// 燃焼No2（単属通常攻撃転用）
	};
	private readonly string[] m_strEffHitReflect = new string[]			// 反射効果
	{
		"eb120000",	// 回復魔法反射
		"eb120100",	// 蘇生魔法反射
		"eb120010",	// ダメージ魔法反射
		"eb120110",	// 反射後にデバフかかる時(SEのみ)
	};

	private int[] m_seHitId = new int[2] { 40000, 40999 };
	private int m_seHealId = 41060;
	private int[] m_seFootId = new int[2] { -1, 90003 };
	/// <summary>
	/// Resolved by name through SearchBGMID when the instance is constructed, which is before Awake
	/// runs.
	/// </summary>
	private readonly int BGM_GRAND_BOSS_DEATH_TRAP = GameDataManager.SoundData.SearchBGMID("bgm_btl_grand_boss_death_trap");

	// BGM
	private SoundData m_bgm = null;
	private int m_bgmNo = 0;
	private SoundData m_boss_bgm = null;

	private string m_soundSetName = string.Empty;
	public string SoundSetName
	{
		get { return m_soundSetName; }
	}
	private string[] m_defBtlMapID = new string[]
	{
		"mf00010", // サーチアンドデストロイ
		"md00011", // 死の罠
	};

	[SerializeField]
	private float m_resultMotDelayTime = 0.5f;

	int m_prevDefeatMoney = -1;
	/// <summary>
	/// -1 marks an unset target, and SetRouletteState only replaces it with a non-negative index.
	/// </summary>
	int m_saveRouletteTarget = -1;
	/// <summary>
	/// The retry count is held in a Crypt.cint starting at -1, and m_saveRetryNum wraps its Value
	/// so the rest of the class can treat it as a plain int.
	/// </summary>
	Crypt.cint c_saveRetryNum = new Crypt.cint( -1 );
	private int m_saveRetryNum {
		get { return c_saveRetryNum.Value; }
		set { c_saveRetryNum.Value = value; }
	}

	// メニューの有効フラグ
	bool m_enableMenu = true;

	public static void SetEnableMenu( bool _flag )
	{
		m_this.m_enableMenu = _flag;
	}

	/// <summary>
	/// 再開用情報のセットアップパラメータ
	/// </summary>
	private static SetupParam s_setupParam = new SetupParam();
	private static bool s_switchFieldBgmFlag = false;

	private static BattleManager m_this = null;
	/// <summary>
	/// Static, so it outlives the instance; OnDestroy and ClearResumeData reset it to null.
	/// </summary>
	private static BattleResumeData m_resumeData = null;
	private static uint[] m_questItemIDArray = null;

	public static GDDCharaStatus[] GetPartyStatus()
	{
		return m_this.m_currentPartyStatus;
	}

	public static uint GetPartyNum()
	{
		// This is the length of the party status array, so it does not depend on which members are
		// still able to act.
		return (uint)m_this.m_currentPartyStatus.Length;
	}

	/// <summary>
	/// 保持配列を前詰めし、有効な要素数を返す
	/// </summary>
	private int CheckEffect<T>( T[] _ary, Func<T, bool> _funcExist )
	{
		// Packs the array in place. Each entry failing _funcExist is removed by shifting every
		// later entry down one slot and clearing the last slot, and the scan stops once nothing
		// valid remains after the gap. The return value is the count of valid entries now at the
		// front, which is also the first free index. Example: [A, null, B, null] becomes [A, B,
		// null, null] and returns 2, and an all-empty array returns 0.
		int count = 0;
		int index = 0;
		while( index < _ary.Length )
		{
			if( !_funcExist( _ary[index] ) )
			{
				bool exist = false;
				for( int i = index + 1; i < _ary.Length; i++ )
				{
					_ary[i - 1] = _ary[i];
					if( _funcExist( _ary[i] ) )
					{
						exist = true;
					}
				}
				if( !exist )
				{
					break;
				}
				_ary[_ary.Length - 1] = default(T);
			}
			else
			{
				index++;
				count = index;
			}
		}
		return count;
	}

	/// <summary>
	/// 保持配列に追加する（一杯なら一番古いものを削除）
	/// </summary>
	private void AddEffect<T>( T _add, T[] _ary, Func<T, bool> _funcExist, Action<T> _deleteFunc )
	{
		// Appends _add as the newest entry, with the array kept oldest first. When every slot is
		// valid, the entry in slot 0 is passed to _deleteFunc, cleared, and the rest packed down,
		// which frees the last slot. Example with three slots: [A, B, C] plus D destroys A and
		// gives [B, C, D], and [B, A, empty] plus B gives [A, B, empty].
		int index = CheckEffect<T>( _ary, _funcExist );
		if( index >= _ary.Length )
		{
			_deleteFunc( _ary[0] );
			_ary[0] = default(T);
			index = CheckEffect<T>( _ary, _funcExist );
		}
		for( int i = 0; i < _ary.Length; i++ )
		{
			// The array is packed from the front, so the first null ends the stored entries.
			if( _ary[i] == null )
			{
				break;
			}
			// An entry already present is cleared without calling the delete callback, then packed
			// away, so the re-added value moves to the newest position instead of being stored
			// twice.
			if( _ary[i].Equals( _add ) )
			{
				_ary[i] = default(T);
				index = CheckEffect<T>( _ary, _funcExist );
				break;
			}
		}
		// index is the first free slot after packing; the eviction above leaves at least one slot
		// free.
		_ary[index] = _add;
	}

	public static void AddHitEffect( GameObject _obj )
	{
		// Does nothing while the array has not been allocated. When all slots are taken, the
		// oldest effect object is destroyed.
		if( m_this.m_effHitEffObj == null )
		{
			return;
		}
		m_this.AddEffect<GameObject>( _obj, m_this.m_effHitEffObj,
			( GameObject _checkObj ) => { return _checkObj != null; },
			( GameObject _delObj ) => { Destroy( _delObj ); } );
	}

	public static void AddHitSeEffect( GameObject _obj )
	{
		if( m_this.m_effHitSeEffObj == null )
		{
			return;
		}
		m_this.AddEffect<GameObject>( _obj, m_this.m_effHitSeEffObj,
			( GameObject _checkObj ) => { return _checkObj != null; },
			( GameObject _delObj ) => { Destroy( _delObj ); } );
	}

	public static void AddLoadEffectName( string _effName )
	{
		// Loaded effect names are tracked the same way, but an evicted name is released through
		// EffectManager.RemoveResource instead of being destroyed.
		if( m_this.m_effLoadName == null )
		{
			return;
		}
		m_this.AddEffect<string>( _effName, m_this.m_effLoadName,
			( string _checkObj ) => { return _checkObj != null; },
			( string _delName ) => { EffectManager.RemoveResource( _delName, -1 ); } );
	}

	/// <summary>
	/// バトルで利用するキャラクターのデータ
	/// </summary>
	BattleCharaData[] m_btlData = null;
	public static BattleCharaData[] btlData { get { return ( m_this.m_btlData ); } }

	/// <summary>
	/// バトルで利用するキャラクターのインスタンス
	/// </summary>
	// プレイヤー
	private GameObject[] m_btlPlayer = null;
	// エネミー
	private GameObject[] m_btlEnemy = null;

	/// <summary>
	/// 敵登場時のデータ
	/// </summary>
	CreateCharaData[] m_createEnemyData = null;

	private Dictionary<uint, HuntEnemyData> m_huntCntList = null;
	private Dictionary<uint, PurposeList> m_huntQuestProgressList = null;

	/// <summary>
	/// 敵が出現する座標
	/// </summary>
	[SerializeField]
	private Transform[] m_enemyPos = null;

	/// <summary>
	/// 戦闘用のマップ
	/// </summary>
	// ゲームオブジェクト
	private GameObject m_objBtlMap = null;
	public static GameObject ObjBtlMap {
		get {
			return m_this != null ? m_this.m_objBtlMap : null;
		}
	}
	// クラスの情報
	private MapBattleInfo m_mapBtlInfo = null;
	public static MapBattleInfo MapBtlInfo
	{
		// Fetched lazily on first read. It uses the MapBattleInfo already on the battle map
		// object, or adds one, and then caches it. It returns null only while nothing is cached
		// and no map object exists.
		get
		{	// 初回取得の場合はアタッチして取得
			if ( m_this.m_mapBtlInfo == null && ObjBtlMap != null )
			{
				m_this.m_mapBtlInfo = ObjBtlMap.GetComponent< MapBattleInfo >();
				if ( m_this.m_mapBtlInfo == null )
				{
					m_this.m_mapBtlInfo = ObjBtlMap.AddComponent< MapBattleInfo >();
				}
			}
			return m_this.m_mapBtlInfo;
		}
	}

	/// <summary>
	/// 戦闘メニュー
	/// </summary>
	private GameObject m_menuResult = null;					// リザルト 

	private MenuBattleTimeline m_menuEnemyStatus = null;	// 敵ステータス情報

	private MenuBattleMain m_menuBattleIcon = null;
	public static MenuBattleMain MenuMain { get { return( m_this.m_menuBattleIcon ); } }

	private MenuPlayerStatus m_menuPlayerStatus = null;
	private MenuBattleDropFever m_menuDropFever = null;
	private MenuBattleFade m_menuFade = null;

	private GameObject m_dropDice = null;

	/// <summary>
	/// メニュー及びダイス用のルート
	/// </summary>
	[SerializeField]
	private GameObject m_dropDiceRoot = null;
	[SerializeField]
	private GameObject m_menuRoot = null;

	/// <summary>
	/// 戦闘のカメラ
	/// </summary>
	[SerializeField]
	private BattleCamera m_btlCamera = null;
	[SerializeField]
	private Transform m_btlCameraStartPos = null;
	[SerializeField]
	private Transform m_btlCameraResultPos = null;

	/// <summary>
	/// リザルトポーズ時のカメラをロックするか
	/// </summary>
	bool m_bLockCamera = false;

	/// <summary>
	/// カメラのコントロールオブジェクト
	/// </summary>
	GameObject m_cameraCtrl = null;

	// リトライ中用フラグ
	bool m_saveResumeData = false;

	// バトル開始フラグ
	bool m_startBattlePlay = false;
	// バトルリザルトフラグ
	bool m_startBattleResult = false;

	/// <summary>
	/// ターン経過フラグ
	/// </summary>
	bool m_startThrowDropDice = false;

	/// <summary>
	/// マスター報酬処理完了フラグ
	/// </summary>
	bool m_endResultNetwork = false;

	/// <summary>
	/// 会話テーブル完了フラグ
	/// </summary>
	bool m_endEnemyNetwork = false;

	/// <summary>
	/// クエスト報酬処理完了フラグ
	/// </summary>
	bool m_endQuestNetwork = false;

	/// <summary>
	/// リザルトの報酬の受取完了フラグ
	/// </summary>
	bool m_getResultReward = false;

	/// <summary>
	/// レベルアップフラグ
	/// </summary>
	bool m_isExpLvUp = false;
	public static bool IsExpLvUp { get { return m_this.m_isExpLvUp; } }

	/// <summary>
	/// ターンのダイスの内容
	/// </summary>
	DropDiceManager.ChanceForce	m_dropDiceChanceForce ;
	DropDiceManager.ChangeFaceForce	m_dropDiceChangeFaceForce ;
	uint[] m_dropDiceSpots;
	int m_normalDiceSpot;

	DropDiceManager.PlayType m_dicePlayType;
	SaveRouletteType m_saveRouletteType = SaveRouletteType.NONE;
	int m_saveRouletteCoinNum;
	int m_saveRouletteNum;

	bool m_waitRetryRevival = false;
	bool m_waitRetryMenu = false;
	#region 全体の流れ

	/// <summary>
	/// 右下キャラアイコンのターンデータ管理
	/// </summary>
	float m_turnUpdateTime = 0.0f;
	/// <summary>
	/// Turn delete time multipliers, indexed by the active character count minus one. The defaults
	/// match what UpdateTurnDeleteTime produces for loaded times of 1.5, 1.25 and 1.0.
	/// </summary>
	float[] m_turnDeleteTimeRate = new float[]{ 1.0f, 1.0f/1.2f, 1.0f/1.5f };
	float m_turnDeleteTime = 1.5f;
	float m_turnJustSystemTime = 6.0f;
	/// <summary>
	/// Stays 0 until UpdateTurnDeleteTime loads it, so until then GetTurnDeleteTimeRate returns 0
	/// for attack turns.
	/// </summary>
	float m_turnDeleteTimeRateOnAttack = 0.0f;
	bool m_activeTurn = false;	// release_debug で外したい時ここをfalseに

	public static bool IsActiveTurn()
	{
		return m_this.m_activeTurn;
	}

	public static void UpdateTurnDeleteTime()
	{
		// Returns early when no battle instance exists.
		if( m_this == null )
		{
			return;
		}
		GDSOutSideParam param = GameDataManager.OutSideParam;
		if( param != null )
		{
			// Loads battle_turn_delete_time_0 to _2. The first value becomes m_turnDeleteTime
			// before any division, so each rate becomes its time divided by the first, and rate 0
			// becomes 1. Example: 1.5, 1.25 and 1.0 give a base of 1.5 and rates 1, 0.833 and
			// 0.667.
			for( int i=0; i<m_this.m_turnDeleteTimeRate.Length; i++ )
			{
				m_this.m_turnDeleteTimeRate[i] = param.GetParam<float>("battle_turn_delete_time_"+i);
				if( i == 0 )
				{
					m_this.m_turnDeleteTime = m_this.m_turnDeleteTimeRate[0];
				}
				m_this.m_turnDeleteTimeRate[i] /= m_this.m_turnDeleteTime;
			}
			m_this.m_turnJustSystemTime = param.GetParam<float>("battle_turn_just_system_time");
			m_this.m_turnDeleteTimeRateOnAttack = param.GetParam<float>("battle_turn_delete_time_rate_on_attack");
		}
	}


	public static float GetTurnDeleteTime()
	{
		return m_this.m_turnDeleteTime;
	}
	public static float GetTurnJustSystemTime()
	{
		return m_this.m_turnJustSystemTime;
	}

	public static float GetTurnDeleteTimeRate( bool _attack )
	{
		// Turns the count from GetActiveCharaNum(true) into an index: 0 or 1 active use rate 0, 2
		// use rate 1, and 3 use rate 2.
		uint rateIndex = GetActiveCharaNum( true );
		if( rateIndex > 0 )
		{
			rateIndex--;
		}
		float rate = m_this.m_turnDeleteTimeRate[rateIndex];
		// Attack turns are scaled again by the on-attack rate; a rate of 0.833 with an on-attack
		// rate of 0.5 gives about 0.417.
		if( _attack )
		{
			rate = rate * m_this.m_turnDeleteTimeRateOnAttack;
		}
		return rate;
	}
	#endregion

	/// <summary>
	/// ルーレットのパラメータ
	/// </summary>
	public static void SetThrowDropDiceResult( DropDiceManager.ChanceForce _chance, DropDiceManager.ChangeFaceForce _changeFace )
	{
		if( m_this == null )
		{
			return;
		}
		// The flag is raised together with both forces, so the forces are already stored whenever
		// the flag is seen set.
		m_this.m_startThrowDropDice = true;
		m_this.m_dropDiceChanceForce = _chance ;
		m_this.m_dropDiceChangeFaceForce = _changeFace ;
	}
	public static void SetRouletteState( SaveRouletteType _type, int _target_index = -1 )
	{
		m_this.m_saveRouletteType = _type;
		// A negative index keeps the previously saved target, so a caller can change only the
		// type.
		if( _target_index >= 0 )
		{
			m_this.m_saveRouletteTarget = _target_index;
		}
	}
	public static void SetRouletteNum( int _roulette_num )
	{
		m_this.m_saveRouletteNum = _roulette_num;
	}
	public static void SetRouletteCoinNum( int _coin_num )
	{
		m_this.m_saveRouletteCoinNum = _coin_num;
	}
	public static void AddRetryNum()
	{
		// Goes through the property, so the increment reads the Crypt.cint Value and writes the
		// sum back.
		m_this.m_saveRetryNum++;
	}
	public static void SetResultLvUpFlg( bool _is_lv_up )
	{
		m_this.m_isExpLvUp = _is_lv_up;
	}

	// ライト情報
	LightData m_lightData = null;
	WFPostEffect.DoFParameter m_saveDofParam = new WFPostEffect.DoFParameter();
	/// <summary>
	/// -1 means no shadow distance was saved, and OnDestroy restores it only when it is positive.
	/// </summary>
	float m_saveShadowLength = -1.0f;

	/// <summary>
	/// ターン管理
	/// </summary>
	// ターン中に処理中のイベント情報
	private LinkedList<EVENT> m_eventList = new LinkedList<EVENT>();
	private LinkedList<EVENT> m_reserveEventList = new LinkedList<EVENT>();
	private LinkedList<EVENT> m_attackFeverReserveEventList = new LinkedList<EVENT>();
	public LinkedList<EVENT> ReserveEventList
	{
		get
		{
			// Events reserved during attack fever go to their own list, so the list a caller gets
			// depends on the fever state at the moment of the call.
			if ( IsAttackFever() )
			{
				return m_attackFeverReserveEventList;
			}
			else
			{
				return m_reserveEventList;
			}
		}
	}
	private byte m_reserveNextCharaId = 0;
	private uint m_turnCount = 0;
	private uint m_playerTotalHp = 0;
	private uint m_playerTotalDamage = 0;
	private uint m_enemyTotalDamage = 0;

	/// <summary>
	/// フラグ
	/// </summary>
	bool m_registBattleResultTask = false;

	public static bool IsRegistBattleResultTask()
	{
		return( m_this.m_registBattleResultTask );
	}

	/// <summary>
	/// シミュレーション
	/// </summary>
	DropDiceSimulation m_diceSimulation = null;

	/// <summary>
	/// 行動計画
	/// </summary>
	GDSBtlCmd m_btlCmd = null;

	int m_battle_encount_seed = GDSEncountConfig.INVALID_RAND_SEED;			// バトル抽選用の乱数値

	public bool isEnableUpdateTime
	{
		get
		{
			// Battle time advances only when m_enableUpdateTime is set and no excluded menu,
			// attack fever, combo, drop fever task, tutorial text or pause is active.
			return(
				m_enableUpdateTime &&
				!m_menuBattleIcon.IsRunningExcludeMenu &&
				!IsAttackFever() &&
				!IsPlayingCombo() &&
				m_btlTaskDropFever == null &&
				!MenuTutorial.IsShowingTutorialText() &&
				!m_IsPause );
		}
	}
	// TimeScaleが1以下の時も1になった後もUIが速くならないようにするためのフラグ
	bool m_enableUpdateTime = false;
	private byte m_currentCharaId = 1;
	private byte m_nextCharaId = 1;

	/// <summary>
	/// 行動が可能かどうかのフラグ
	/// </summary>
	bool m_isEnableMove = false;
	bool m_isEnableCommand = true;
	float m_fAutoEnableMoveAndCommandWaitTime = 0.0f;

	public bool isEnableMove
	{
		get { return m_isEnableMove; }
	}
	public bool isEnableCommand
	{
		get { return m_isEnableCommand; }
	}

	BattleTaskAttackFever m_btlTaskAttackFever = null;
	BattleTaskDropFever m_btlTaskDropFever = null;
	BattleTaskCombo m_btlTaskCombo = null;

	bool m_resetTimeScale = false;
	float m_waitResetTimeScale = 0.0f;

	bool m_isPlayBossKillCamera = false;
	bool m_isPlayingFairyRoulette = false;
	bool m_isPlayingCombo = false;
	bool m_isPlayingEscape = false;
	bool m_isChangePhase = false;	// フェイズ変更待ち
	uint m_timeOverEventHdl = 0U;

	public static bool IsPlayBossKillCamera()
	{
		return m_this.m_isPlayBossKillCamera;
	}

	uint m_hdlRunCmdInfoListCount;
	List<RunCmdInfo> m_runCmdInfoList = new List<RunCmdInfo>();
	
	BattleTimeEventManager m_timeEventManager = new BattleTimeEventManager();

	/// <summary>
	/// ドロップアイテムの内容
	/// </summary>
	DropItem	m_dropItemList;
	DropDiceManager.ServerDiceResult m_dropDiceResult;

	[SerializeField]
	float m_resetTimeScaleSpeed = 0.2f;

	// 初回ガードフラグ
	bool m_first_guard_flg = true;

	bool m_isEndSetup = false;
	bool m_isEndLoadEnemy = false;
	BOSS_HP_STATE m_boss_hp_state = BOSS_HP_STATE.HEALTH;
	bool m_is_quit = false;

	public static bool IsEndLoadEnemy
	{
		get { return m_this.m_isEndLoadEnemy; }
	}

	uint[] m_obtainItemIDArray = null;

	// 戦闘終了リクエストフラグ
	bool m_request_end_battle = false;

	void Awake()
	{
		// Saving on sleep stays off for the whole battle, and OnDestroy turns it back on.
		SaveData.EnableSaveOnSleep( false );
		// From here on, every static member works on this instance.
		m_this = this;

		// RunCmdScriptのツール用機能を無効であることを宣言
		RunCmdScript.SetEnableCallCmd( false );

		// 先にフィールドを初期化しておく
		m_boss_hp_state = BOSS_HP_STATE.HEALTH;

		// エフェクト保持配列の調整
		int eff = 12;
		int seL = 3;
		int load = 20;
		// Low-memory devices keep fewer hit effects (5 instead of 12), hit sound effects (1
		// instead of 3) and loaded effect names (10 instead of 20), so AddEffect starts evicting
		// sooner.
		if( GameManager.IsSystemLowMemory() )
		{
			eff = 5;
			seL = 1;
			load = 10;
		}
		m_effHitEffObj = new GameObject[eff];
		m_effHitSeEffObj = new GameObject[seL];
		m_effLoadName = new string[load];
	}

	void OnDestroy()
	{
		// Hair physics is switched off for main character slots 0 to 2, and empty slots are
		// skipped.
		for( uint i=0; i<3; i++ )
		{
			EditChara editchara = CharaManager.GetMainChara( i );
			if( editchara )
			{
				editchara.IsEnableHairPhysics = false;
			}
		}

		// 登場エフェクトの削除
		EffectManager.DeleteEffectObjectAll( false );
		EffectManager.RemoveResourceGroup( EffectManager.GROUP_ID.COMMAND_EFF );
		
		// タスクのエラー発生を防ぐためにタスクを全部削除
		BattleTask.DeleteTaskAll( true );

		// メニューのリソースを削除
		MenuResourceManager.RemoveResource( "MenuPlayerStatus" );
		MenuResourceManager.RemoveResource( "MenuBattleMain" );
		MenuResourceManager.RemoveResource( "MenuBattleDropFever" );
		MenuResourceManager.RemoveResource( "MenuBattleResult" );

		MenuResourceManager.RemoveResource( "DropDice" );
		MenuResourceManager.RemoveResource( "DiceSimulation" );
		MenuResourceManager.RemoveResource( "ObtainItemList" );

		// エフェクトの削除
		if( m_effCircle != null )
		{
			Destroy( m_effCircle );
			m_effCircle = null;
		}

		DestroySoundSet();

		// フェイス情報を戻す
		PlayCharaFaceAnimePlayer( GameCharaLogic.FaceType.Normal );

		// カメラの削除
		Destroy( m_cameraCtrl );
		m_cameraCtrl = null;

		// BGMの停止
		SoundData bgm = SoundManager.GetBGM();
		if( bgm != null )
		{
			bgm.Stop( 0.3f );
		}
		
		// プレイヤーゲームオブジェクトの削除
		// これを行わないとバトル後にたまに回転されるから消しておく
		for( int i = 0; i < m_btlPlayer.Length; i++ )
		{
			if( m_btlPlayer[i] != null )
			{
				// Only the BattleChara component is destroyed, after its action is cleared; the
				// player object itself is kept and deactivated.
				var btl_chara = m_btlPlayer[i].GetComponent<BattleChara>();
				if( btl_chara != null )
				{
					if( btl_chara.gameChara != null )
					{
						btl_chara.gameChara.ClearAction();
					}
					Destroy( btl_chara );		
				}
				m_btlPlayer[i].SetActive( false );
			}
		}

		// ラベルを削除
		if( m_label_atlas )
		{
			Destroy( m_label_atlas );
			m_label_atlas = null;
		}

		LightData lightData = LightData.GetLightData();
		if( lightData )
		{
			// Copies back each depth of field value held in m_saveDofParam, then calls
			// SetUpdateFlagPostEff for the changed parameters.
			lightData.DOFParam.aperture = m_saveDofParam.aperture;
			lightData.DOFParam.focalSize = m_saveDofParam.focalSize;
			lightData.DOFParam.nearest = m_saveDofParam.nearest;
			lightData.DOFParam.near = m_saveDofParam.near;
			lightData.DOFParam.intensity = m_saveDofParam.intensity;
			lightData.SetUpdateFlagPostEff();
		}

		if( m_saveShadowLength > 0.0f )
		{
			QualitySettings.shadowDistance = m_saveShadowLength;
		}
		
		// ポーズが解除されていない場合がある
		Time.timeScale = 1.0f;
		// Resume data is static and would otherwise outlive this instance.
		m_resumeData = null;
		SaveData.EnableSaveOnSleep( true );

		// マップの削除はマップの設定時に行うので不要

		// バトルで生成/キャッシュをキャラマネージャに登録したものを戻す
		if( !m_is_quit )
		{
			// For grand boss battles, party slots 1 and 2 are rebuilt from the player's party
			// status as inactive MainChara01 and MainChara02 objects. Slots at or beyond PartyNum
			// are set to null.
			if( IsGrandBossBattle() )
			{
				GDDPlayerData playerData = PlayDataManager.PlayerData;
				for( uint i=1; i<3; i++ )
				{
					EditChara chara = null;
					if( playerData.PartyNum > i )
					{
						chara = CharaMakeUtility.CreateChara( "MainChara" + i.ToString("00"), playerData.PartyStatus[i], null, CharaMakeUtility.LoadMode.Default );
						CharaManager.SetMainChara( i, chara );
						if( chara != null )
						{
							chara.gameObject.SetActive( false );
						}
					}
					else
					{
						CharaManager.SetMainChara( i, chara );
					}
				}
			}

			// This block is skipped when the application is quitting, so a battle save written
			// before quitting is not cleared here.
			SaveData.Clear( SaveData.SaveType.Battle, true );
		}
		// Cleared last; from here IsExistInstance returns false.
		m_this = null;
	}

	public static void OnPause( bool _is_pause )
	{
		m_this.m_IsPause = _is_pause;
		// A time scale of 0 freezes time-scaled updates while paused, and unpausing sets 1
		// regardless of the earlier scale.
		Time.timeScale = _is_pause ? 0.0f : 1.0f;
	}

	public static bool IsPause()
	{
		return( m_this.m_IsPause );
	}

	// バトル中かフラグを取る
	public static bool IsExistInstance()
	{
		return m_this != null;
	}

	// 再開用データ
	public static bool IsExistResumeData()
	{
		return m_resumeData != null;
	}

	public static BattleResumeData GetResumeData()
	{
		return m_resumeData;
	}

	public static void ClearResumeData()
	{
		m_resumeData = null;
	}

	public static void SaveBattle( bool _sleep = true )
	{
		// ここで一度クリアしておく
		SaveData.Clear( SaveData.SaveType.Battle, false );
		
		if( m_this == null )
		{
			return;
		}
		if( IsEventBattle() || PlayDataManager.PlayerData.IsEnableLoseTalk )
		{
			return;
		}

		// The push and pop must stay paired around __SaveBattle so every key it writes falls under
		// the [Battle] tag, and the save type is reset afterwards.
		SaveData.SetSaveType( SaveData.SaveType.Battle );
		{
			// BattleManagerが主体
			SaveData.PushBaseTag( "[Battle]" );
			SaveData.SaveValueBool( "[Enable]", true );
			m_this.__SaveBattle();
			SaveData.PopBaseTag();
		}
		SaveData.ResetSaveType();
		
		// With _sleep, CheckAndSave is called with false; OnApplicationPause calls it with true on
		// resume.
		if( _sleep )
		{
			PlayDataManager.NetworkSystemData.CheckAndSave( false );
		}
	}

	void OnApplicationPause( bool _pause )
	{
		// Runs when returning to the foreground: the server check comes first, then the resume
		// flag is set, and only then is the battle save cleared.
		if( !_pause )
		{
			Debug.Log( "******[WARNING] Battle Resume" );

			// サーバと確認
			PlayDataManager.NetworkSystemData.CheckAndSave( true );

			// ポーズから戻ってきたことを伝える
			PlayDataManager.PlayerData.IsResumeBattle = true;

			SaveData.Clear( SaveData.SaveType.Battle, true );	// サーバとの確認後に削除
		}
	}

	void OnApplicationQuit()
	{
		// OnDestroy reads this to skip rebuilding grand boss party characters and clearing the
		// battle save.
		m_is_quit = true;
	}
}
