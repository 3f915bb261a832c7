/*
 * Runs one battle character frame by frame. Other code queues attacks, moves and free motions into
 * an action list, and hit reactions into a separate reaction list; each entry gets a handle from
 * one shared counter. Update takes the strongest pending reaction or the first action allowed to
 * start, steps it through the START, WAIT, MOVE, ACT and END states, plays clips through
 * GameCharaLogic, and asks BattleManager to start attacks and cancel commands. LateUpdate reads
 * root motion from the c_gbl bone, and the next Update adds it to the world position before
 * collision and a map-radius clamp write it to the transform. When nothing is playing,
 * UpdateFreeMove wanders the character, and status bit flags drive rim colours, looping effects
 * and idle clips.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//バトルキャラクタ
public class BattleChara : MonoBehaviour
{
	// 状態
	public enum STATE
	{
		NONE = 0,	// なし

		/// <summary>
		/// PlayAction tests m_actState &lt;= WAIT to decide whether a charge can still be added, so
		/// NONE, START and WAIT must stay ahead of the later states in this order.
		/// </summary>
		START,	// 開始
		WAIT,		// 溜め（詠唱）
		MOVE,		// 移動
		ACT,		// アクション
		BACK,		// 移動後のねじれ（移動終了前の処理）
		END,		// アクション終了
	}

	// フラグ
	public enum FLAG
	{
		NORMAL = 0,	// 通常
		DEATH,		// 死亡
		WIN,		// 勝利
		PIYORI, // ぴより状態
	}

	// アクションタイプ
	public enum TYPE
	{
		NONE = 0,	//なし
		NORMAL,	//通常
		MOVE,		//移動
		ATTACK,	//攻撃
		REACT,	//反応
		FREE,		//自由行動

		NUM,
	}

	// 攻撃アニメパターン
	public enum MOVE
	{
		NONE = 0,	// なし
		/// <summary>
		/// UpdateMove relies on FRONT, LEFT, BACK and RIGHT being 1 to 4 in this order: it turns a
		/// sector number 0 to 3 into one of them by adding FRONT.
		/// </summary>
		FRONT,		// 前移動
		LEFT,		// 左移動
		BACK,		// 後退移動
		RIGHT,	// 右移動
	}

	// リアクション
	public enum REACT_MASK
	{
		/// <summary>
		/// The low three bits (mask 7) carry the damage level copied from PlayReaction's _dmgLv,
		/// and the other members are single bits above them. A plain numeric comparison of two
		/// flags therefore ranks REVIVAL over BREAK over DEATH over GUARD over DAMAGE_BIG over any
		/// bare level, and Update uses that comparison to pick one reaction per frame.
		/// </summary>
		DAMAGE_LV = 7,	//ダメージレベル
		DAMAGE_BIG = 8,	//大ダメージ
		GUARD = 16,			//ガード
		DEATH = 32,			//死亡
		BREAK = 64,			//ブレイク
		REVIVAL = 128,	//戦線復帰
	};

	// ボイス情報
	public enum VoiceId
	{
		/// <summary>
		/// None means no voice request is pending in Update; the other values are sent as their int
		/// value with the PlayVoice message.
		/// </summary>
		None = -1,

		Attack = 0,
		AttackLast,
		Skill,
		Fever,
		Item,
		Damage,
		DamageBig,
		Death,
	}

	/// <summary>
	/// One queued or running unit of behaviour, held by the action list, the reaction list or
	/// m_playAction. Update changes it in place: waitTime counts down, and cmdData and actType are
	/// reset at END. A handle returned by the Play methods finds this object through GetAction
	/// until it finishes.
	/// </summary>
	public class Action
	{
		public TYPE actType = TYPE.NORMAL;	// アクション種類
		/// <summary>
		/// Copied from the owner's m_actHdlCount when the action is queued; GetAction and IsPlaying
		/// look actions up by it.
		/// </summary>
		public uint actHdl;									// アクションハンドル
		/// <summary>
		/// Passed to BattleManager to look up or cancel the running command; 0 skips the cancel
		/// when a reaction interrupts the action.
		/// </summary>
		public uint runCmdHdl;							// 実行コマンドハンドル
		public string freeActName;					// 自由行動：アニメ名（再生するたびに上書き）
		public float motInterpTime = 0.2f;	// アニメの補間時間（基本値）
		public GDSBtlCmd.Data cmdData;			// コマンドデータ
		public uint reactFlag;							// リアクション・アクションフラグ
		public BattleChara trgObj;					// 対象オブジェクト
		/// <summary>
		/// CallHit increments it; a count of zero when BACK is entered makes ChangeState send one
		/// hit itself.
		/// </summary>
		public uint callHitCount;						// HitCallのカウント（一振り中に何度呼ばれているか）
		public float delayTime;							// ディレイ時間
		public float waitTime;							// 溜め時間
		/// <summary>
		/// For attacks it picks the entry of motNameAct to play, and a value of 2 or more selects
		/// the AttackLast voice. For MOVE actions, 0 means run and 1 means jump.
		/// </summary>
		public uint actIndex;								// アクションインデックス
		/// <summary>
		/// PlayAction raises chargeCount, up to 2, when the same area skill is requested again.
		/// UpdateSteffEffect raises chargedCount to catch up and fires the charge-up effect once
		/// for each extra charge.
		/// </summary>
		public uint chargeCount;						// 溜め回数
		public uint chargedCount;						// 溜め済み回数
		public bool enableMotionCancel;			// モーションキャンセル
		public bool playEffect;							// エフェクト再生済み
		public GameObject[] effect;					// 再生するエフェクト
		/// <summary>
		/// Forced actions go to the front of the list and may start an attack even while
		/// BattleManager.IsEnableCommand is false.
		/// </summary>
		public bool forceRunAction;					// 強制実行
		public bool playAttackStartEffect;	// AttackStartのエフェクトを表示したか
		public bool attackFerver;						// 攻撃中にフィーバーモードになったか
		public float motStartTime;					// モーションの開始時間

		public Func<BattleChara, bool> funcStart;	// 開始時に呼び出される関数
		public Func<BattleChara, bool> funcEnd;		// 終了時に呼び出される関数

		public Action() {}

		/// <summary>戦線復帰か</summary>
        public bool IsReactRevival() {
            return IsReactAttr(REACT_MASK.REVIVAL);
        }
		/// <summary>大ダメージか</summary>
        public bool IsReactDamageBig() {
			return IsReactAttr(REACT_MASK.DAMAGE_BIG);
        }
		/// <summary>死亡か</summary>
        public bool IsReactDeath() {
            return IsReactAttr(REACT_MASK.DEATH);
        }
		/// <summary>ブレイクか</summary>
        public bool IsReactBreak() {
            return IsReactAttr(REACT_MASK.BREAK);
        }
		/// <summary>ガードか</summary>
        public bool IsReactGuard() {
            return IsReactAttr(REACT_MASK.GUARD);
        }
		/// <summary>指定のアトリビュートが有効か</summary>
        public bool IsReactAttr(REACT_MASK _reactMask) {
			return BattleChara.IsReactAttr(reactFlag, _reactMask);
        }
	};

	//!< モーション状態
	private STATE		m_actState = STATE.START;
	/// <summary>
	/// Read-only from outside; only Clear, Update, UpdateFreeMove, ChangeState and ClearAction
	/// change the state.
	/// </summary>
	public STATE actState {
		get { return m_actState; }
	}

	//!< キャラ固有ID
	private byte		m_charaId;
	public byte charaId {
		get { return m_charaId; }
		set { m_charaId = value; }
	}

	//!< 行動制御用のハンドル
	private uint		m_actHdlCount;

	//!< アクションの時間
	private float		m_actTime;

	//!< ディレイの時間
	private float		m_delayTime;

	//!< アクション開始時の座標
	private Vector3		m_basePos;

	//!< アクション時の移動の方向
	private Vector3		m_moveDir;

	//!< アクション時の移動の長さ
	private float		m_fMoveLength;

	//!< アクション時の補間時間
	[SerializeField]
	private float		m_attackInterpTime = 0.2f;

	//!< アクション時のバック移動係数
	[SerializeField]
	private float		m_attackBackInterpTime = 0.2f;

	//!< 移動の速度
	private float		m_fMoveSpeed = 10.0f;

	//!< 復帰後無敵時間
	private float		m_fRevivalNoDamageTime = 0.0f;
	/// <summary>
	/// True for one second after PlayReaction is called with _revival; Update counts
	/// m_fRevivalNoDamageTime down to zero.
	/// </summary>
	public bool isNoDamage { get { return m_fRevivalNoDamageTime > 0.0f; } }

	//!< アクションインデックス
	private uint		m_actIndex;

	//!< 最後に実行されたコマンド
	private GDSBtlCmd.Data	m_prevActCmdData;

	//!< モーションロック
	private bool		m_is_motion_lock;
	public bool IsMotionLock {
		get { return m_is_motion_lock; }
		set { m_is_motion_lock = value; }
	}

	//!< 再生中アニメーションステート
	private AnimationState	m_playAnimeState;

	//!< 後退オフセット
	private float		m_fEndBackOffset;

	//!< フラグ管理
	private FLAG		m_flagStatus;

	//!< ステータス異常管理
	private ulong			m_steffFlag;
	public ulong SteffFlag { get { return m_steffFlag; }
		set { m_steffFlag = value; } }

	//!< 前回のステータス異常
	private ulong		m_prevStEffFlg = 0;
	public ulong PrevStEffFlg { get { return m_prevStEffFlg; } }

	//!< ダウン状態管理
	private bool		m_downState = false;
	public bool DownState {
		get { return m_downState; }
		set { m_downState = value; }
	}

	//!< 次の攻撃時の移動タイプ
	private MOVE		m_moveType = MOVE.NONE;

	//!< アクション終了できるか
	private bool		m_bEndActCondition;

	//!< 移動先
	private Vector3		m_movePos;
	/// <summary>
	/// Setting this also turns on m_ctrlMove, which makes an idle ally in UpdateFreeMove walk
	/// straight to this point at speed 2 with no stop distance instead of wandering. Nothing in
	/// this class turns m_ctrlMove off again.
	/// </summary>
	public Vector3 MovePos {
		get { return m_movePos; }
		set {
			m_movePos = value;
			m_enableMovePos = true;
			m_ctrlMove = true;
		}
	}

//!< 移動を開始できる範囲
	private float		m_moveRange;

//!< 移動する速度
	private float		m_moveSpeed = 15f;

//!< 移動先での角度
	private float		m_moveRotY;

//!< 角度自動調整する
	private bool		m_bAutoMoveRot;

//!< エネミーの移動を許可
	private bool		m_enableMovePos;

//!< 自由移動の制御
	private bool		m_ctrlMove;

	//!< 回転の速度
	private float		m_moveRotSpeed = 360f;

//!< 移動を開始できる範囲
	private float		m_moveRangeErrorRange = 0.5f;

	//!< フリー行動のアップデート間隔
	private float		m_updateFreeMoveTime;

	//!< 対象オブジェクト
	private BattleChara	m_mainTarget;
	public BattleChara mainTarget {
		get { return m_mainTarget; }
	}

	//!< コリジョンを有効にするか
	private bool		m_enableCollision = true;
	public bool IsEnableCollision {
		get { return m_enableCollision; }
		set { m_enableCollision = value; }
	}

	//!< 行動タイム用数値取得
	private bool		m_bGuardEndCommand;
	/// <summary>
	/// Outside code sets the Reserve flags. When an attack enters START, they are copied into the
	/// active flags and cleared, so each reservation applies to the next attack only.
	/// </summary>
	private bool		m_bReserveGuardEndCommand;
	private bool		m_bWaitEndCommand;
	private bool		m_bReserveWaitEndCommand;
	public bool IsReserveGuardEndCommand {
		get { return m_bReserveGuardEndCommand; }
		set { m_bReserveGuardEndCommand = value; }
	}
	public bool IsGuardEndCommand {
		get { return m_bGuardEndCommand; }
		set { m_bGuardEndCommand = value; }
	}
	public bool IsResereveWaitEndCommand {
		get { return m_bReserveWaitEndCommand; }
		set { m_bReserveWaitEndCommand = value; }
	}
	public bool IsWaitEndCommand {
		get { return m_bWaitEndCommand; }
		set { m_bWaitEndCommand = value; }
	}

	//!< 勝利時モーション状態
	private bool		m_callDeathEvent;
	/// <summary>
	/// PlayNormalAction builds the victory clip name from this number plus one; for example, 0
	/// gives "win102".
	/// </summary>
	private int			m_WinAnimationNo = 0;
	public int WinCharaMotionNo {
		get { return m_WinAnimationNo; }
		set { m_WinAnimationNo = value; }
	}

	//!< ゲームキャラ制御
	private GameCharaLogic	m_gameChara;
	public GameCharaLogic gameChara {
		get { return m_gameChara; }
	}
	public float charaHeight {
		get { return m_gameChara.charaHeight; }
	}
	public float charaWidth {
		get { return m_gameChara.charaWidth; }
	}

	//!< 前回のフレームでのモーション移動量
	private Vector3		m_nowMotMove;
	/// <summary>
	/// LateUpdate stores the root bone's current and previous horizontal offset and yaw. Update
	/// adds only the difference between them, so each frame moves the character by the motion's
	/// change rather than its total.
	/// </summary>
	private Vector3		m_prevMotMove;
	private float		m_nowMotRotY;
	private float		m_prevMotRotY;

	//!< モーションで移動させる基点
	private Vector3		m_late_update_pos_elapse;

	//!< キャラクターのワールド座標
	private Vector3		m_nowMovePos;
	public Vector3 NowMovePos {
		get { return m_nowMovePos; }
		set { m_nowMovePos = value; }
	}

	//!< モーション移動を制御する間隔
	private float		m_waitEnableMotMove;
	public bool IsEnableMotionMove {
		get { return m_enableMotionMove; }
		set { m_enableMotionMove = value; }
	}
	/// <summary>
	/// When false, LateUpdate zeroes the motion deltas and leaves the root bone as the animation
	/// posed it.
	/// </summary>
	private bool		m_enableMotionMove = true;

	//!< 敵がターゲットを自動調整するか
	private bool		m_enableEnemyAutoCurrentTarget = true;
	public bool IsEnableEnemyAutoCurrentTarget {
		get { return m_enableEnemyAutoCurrentTarget; }
		set { m_enableEnemyAutoCurrentTarget = value; }
	}

	//!< 子供情報保持
	private Transform	m_gblTransform;
	public Transform WaistTransform {
		get { return m_waistTransform; }
		set { m_waistTransform = value; }
	}
	public Transform HeadTransform {
		get { return m_headTransform; }
		set { m_headTransform = value; }
	}
	/// <summary>
	/// OnCreatedSkeleton fills these, and each one falls back to a coarser node, so none is null
	/// after it has run.
	/// </summary>
	private Transform	m_waistTransform;
	private Transform	m_headTransform;
	private Transform	m_effAbnormalTransform;
	private Transform	m_eyeTransform;

	//!< 武器カテゴリ
	private CharaManager.WeaponCategory	m_wepCategory;
	public CharaManager.WeaponCategory WepCategory {
		get { return m_wepCategory; }
		set { m_wepCategory = value; }
	}

	//!< ボスかどうか
	private bool m_bBigMonster;
	public bool IsBigMonster {
		get { return m_bBigMonster; }
		set { m_bBigMonster = value; }
	}
	/// <summary>
	/// Copied from the attack's attackFerver when it enters START, and cleared in Update as soon as
	/// BattleManager reports that fever is over. While set, it scales animation by 1.5 and movement
	/// by 1.75, and it caps the attack approach range at 3.
	/// </summary>
	private bool m_bAttackFever = false;
	public bool IsAttackFever { get { return m_bAttackFever; } }

	/// <summary>
	/// Resource names passed to EffectManager.CreateGameObject.
	/// </summary>
	public static readonly string GuardEffName		= "eb001600";
	public static readonly string RedGuardEffName	= "eb001610";

	private GameObject	m_effGuard;

	public static readonly string ReflectAtkEffName	= "eb110000";
	public static readonly string ReflectMagEffName	= "eb110100";

	private GameObject	m_effReflect;

	public static readonly string ChargeEffName		= "eb001500";
	public static readonly string ChargeUpEffName	= "eb001510";

	private GameObject	m_effCharge;
	private GameObject	m_effChargeUp;

	private static readonly string[] AbnormalEffName = new string[]
	{
		"eb040000",	//スロー
		"eb040100",	//燃焼
		"eb040200",	//毒
		"eb040300",	//凍結
		"eb040400",	//暗闇
	};
	/// <summary>
	/// One slot per entry of AbnormalEffName; UpdateSteffEffect keeps slot i in step with the bit
	/// of value 1 &lt;&lt; i in m_steffFlag.
	/// </summary>
	private GameObject[] m_effAbnormal = new GameObject[5];

	//!< 再生するボイスの種類
	private VoiceId m_playVoiceId = VoiceId.None;
	/// <summary>
	/// Seconds left before the pending voice is sent. A new PlayBattleVoice call overwrites both
	/// the id and the delay, so only the latest request survives.
	/// </summary>
	private float m_playVoiceTime = 0;

	//!< アクションリスト
	private LinkedList<Action> m_actList;
	public LinkedList<Action> ActList { get { return m_actList; } }

	//!< リアクションリスト
	private LinkedList<Action> m_reactList;

	//!< 再生中のアクション
	private Action m_playAction;
	public Action playAction {
		get { return m_playAction; }
	}

	/// <summary>
	/// Fever multipliers: 1.5 on animation speed in PlayAnime and 1.75 on movement speed in
	/// UpdateMoveSpeed.
	/// </summary>
	public float AttackFeverFrameScale { get { return 1.5f; } }
	public float AttackFeverSpeedScale { get { return 1.75f; } }

	//!< とりあえずここに必要な機能移植
	public static bool IsReactAttr(uint _reactFlag, REACT_MASK _reactMask)
	{
		// Example: flag 42 (level 2 with DAMAGE_BIG and DEATH) tested against GUARD gives 42 & 16
		// = 0, so the result is false.
		return (_reactFlag & (uint)_reactMask) != 0;
	}
	public static bool IsExistReactAttr(uint _reactFlag)
	{
		// True when any bit other than the damage level is set: a bare level such as 3 gives
		// false, while 3 with GUARD gives true.
		return (_reactFlag & ~(uint)REACT_MASK.DAMAGE_LV) != 0;
	}

	//!< 移動可能な状態か
	public bool IsEnableMoveFlagStatus {
		get { return m_flagStatus==FLAG.NORMAL && !m_downState; }
	}

	//--------------------------------
	public float GetPlayAnimeSpeed() {
		return (m_playAnimeState != null) ? m_playAnimeState.speed : 0.0f;
	}
	public Vector3 GetLateUpdatePosElapse() {
		return m_late_update_pos_elapse;
	}
	public bool isDeath {
		get { return m_flagStatus == FLAG.DEATH; }
	}
	// 消去
	public void Clear(bool _clearSteff=true) {
		// Resets the character to a living idle state; status flags and their effects are kept
		// when _clearSteff is false. Queued actions and reactions stay in their lists.
		m_flagStatus = FLAG.NORMAL;
		m_actState = STATE.START;
		m_late_update_pos_elapse = Vector3.zero;

		m_playAction = null;
		m_mainTarget = null;

		if ( _clearSteff ) {
			m_steffFlag = 0;
			DestroyStAbnormalEffectAll();
		}

		// Interpolation 0 snaps straight to the idle clip chosen from the flags just reset.
		PlayNormalAction(0.0f);
	}

	public bool IsReserveReaction() {
		return m_reactList.Count > 0;
	}

	// アニメ再生
	private bool PlayAnime(String _anime)                           { return PlayAnime(_anime, 0.2f, true);  }
	private bool PlayAnime(String _anime, float _interpTime)        { return PlayAnime(_anime, _interpTime, true); }
	/// <summary>
	/// Returns false when there is no Animation component or when GameCharaLogic finds no state. On
	/// success it also starts the clip's sound and resets root-motion tracking, so the new clip's
	/// first frame is not read as movement.
	/// </summary>
	private bool PlayAnime(String _anime, float _interpTime, bool _bLoop)
	{
		if (animation == null) {
			return false;
		}

		// ループモードを変更
		if (animation.GetClip(_anime) != null) {
			m_playAnimeState = animation[_anime];
			if ( m_playAnimeState ) {
				// Looping clips wrap; the others use ClampForever so they hold their last frame
				// and IsEndAnime can see normalizedTime reach 1.
				m_playAnimeState.wrapMode = (_bLoop == true) ? WrapMode.Loop : WrapMode.ClampForever;
			}
		}

		float animeSpeed = 1.0f;
		if( m_bBigMonster ){
			// Example: a big monster with frame rate 0.8 plays at 0.8 × 1.5 = 1.2 during fever.
			animeSpeed = m_gameChara.BigMonsterFrameRate;
		}
		if( IsAttackFever ){
			animeSpeed *= AttackFeverFrameScale;
		}

		//既に再生中のアニメーションを再生しようとしたら仕切りなおす
		if( animation.IsPlaying( _anime ) )
		{
			// Rewinding restarts a clip that is already playing, so repeating the same motion
			// starts from its first frame.
			animation.Rewind( _anime );
		}

		// アニメ再生
		m_playAnimeState = m_gameChara.PlayAnime( _anime, _interpTime, (_bLoop==true) ? WrapMode.Loop : WrapMode.ClampForever, animeSpeed );
		if ( m_playAnimeState != null )
		{
			System.Action playAnimeSE = () =>
			{
				// キャラ動作SEを再生
				gameChara.PlayAnimeSE( _anime, animeSpeed );
			};

			//主人公のモーションよりは若干ずれて発動しないとずれて聞こえる
			if ( m_bBigMonster ) 
			{
				// For big monsters the clip's sound starts 0.2 s after the clip, through the
				// WaitCallback coroutine.
				StartCoroutine( WaitCallback( 0.2f, playAnimeSE ) );
			}
			else
			{
				playAnimeSE();
			}
		}
		else
		{
			Debug.Log("*****[ERROR] BattleChara.PlayAnime() Not Found Anime CharaID="+charaId+" AnimeName="+_anime);
		}

		// Root motion is ignored for as long as the blend lasts, and LateUpdate counts this time
		// down; a 0.2 s interpolation drops about 12 frames of motion at 60 fps.
		m_waitEnableMotMove = _interpTime;
		if ( m_waitEnableMotMove < 0.0f ) {
			m_waitEnableMotMove = 0.0f;
		}

		m_prevMotMove = m_nowMotMove = Vector3.zero;
		m_prevMotRotY = m_nowMotRotY = 0.0f;

		return m_playAnimeState != null;
	}

	//================================================================
	// ●コールバック用コルーチン。
	//================================================================
	private IEnumerator WaitCallback( float _waitTime, System.Action _func )
	{
		// 指定秒待つ
		yield return new WaitForSeconds( _waitTime );
		// 呼ぶ
		_func();
	}

	// アニメ終了したかを返す。
	private bool IsEndAnime()
	{
		// 無効状態。
		if ( m_playAnimeState == null )
		{
			return true;
		}

		// 再生が止まっていたら、ループでも終了。
		if( !m_playAnimeState.enabled )
		{
			return true;
		}

		// A looping clip never ends by time, so it counts as finished only after its state has
		// been disabled.
		return ( ( m_playAnimeState.wrapMode != WrapMode.Loop ) && ( m_playAnimeState.normalizedTime >= 1.0f ) );
	}

	//--------------------------------------------------------------
	private void Awake()
	{
		// GameCharaLogic
		m_gameChara = GetComponent<GameCharaLogic>();

		//Action
		m_actList = new LinkedList<Action>();
		// Both lists must exist before Start runs, because Start calls Clear, Clear calls
		// PlayNormalAction, and that may queue a free action.
		m_reactList = new LinkedList<Action>();
	}

	// 通常アクションの再生
	public void PlayNormalAction(float _interp=0.2f)
	{
		// Picks the idle clip from these checks in order: a pending get-up after being knocked
		// down, the flag status, status bits, and the walking direction UpdateMove left in
		// m_moveType. The default is std100.
		string animeName = "std100";

		if ( m_downState && !isDeath ) {
			// Getting up is queued as a forced free action, which runs ahead of everything queued,
			// and the down flag is cleared so it is queued only once.
			PlayFreeAction( "dmb103", true, 0.5f );
			m_downState = false;
			return;
		}

		switch (m_flagStatus) {
		case FLAG.DEATH:	// 死亡
			animeName = "dmz102";
			if ( m_downState ) {
				animeName = "dmb102";
			}
			break;
		case FLAG.WIN:	// 勝利
			animeName = "win" + (m_WinAnimationNo+1) + "02";
			break;
		case FLAG.PIYORI: // ぴより
			animeName = "dmc100";
			break;
		default:
			// Status bits in mask 31 select dmc100, and for allies the bit of value 4 selects
			// dmc101 instead. Bits in mask 384 then override with acl100 and skip the walking
			// clips.
			if ( (m_steffFlag & 31ul) != 0ul ) {
				animeName = "dmc100";
				if( (m_steffFlag & 4ul) != 0ul && !BattleManager.IsEnemy(charaId) )
				{
					animeName = "dmc101";
				}
			}
			if ( (m_steffFlag & 384ul) != 0ul ) {
				// ガードはしない
				animeName = "acl100";
			} else {
				// m_moveType is set by UpdateMove only on frames it steps toward a destination, so
				// this picks a walk or strafe clip for that frame only.
				switch (m_moveType) {
				case MOVE.FRONT:	// 前移動
					animeName = "mvf100";
					break;
				case MOVE.LEFT:		// 左移動
					animeName = "mvl100";
					break;
				case MOVE.BACK:		// 後退移動
					animeName = "mvb100";
					break;
				case MOVE.RIGHT:	// 右移動
					animeName = "mvr100";
					break;
				}
			}
			break;
		}

		// A request for the clip that is already playing is skipped, so idle loops are not rewound
		// every frame.
		if ( animation != null && animation.IsPlaying( animeName ) == false ) {
			PlayAnime( animeName, _interp );
		}

		// The direction is used up here; UpdateMove must set it again next frame for walking to
		// continue.
		m_moveType = MOVE.NONE;
	}

	// 座標更新
	private void UpdateMovePos(Action _act)
	{
		// Chooses where UpdateMove heads. A MOVE action goes to the base position plus the stored
		// direction times length. An action with a target goes to the target's ground position and
		// stops short of it by a distance set from the attack range. Anything else stays at the
		// current position and keeps its current facing.
		if ( _act != null && _act.actType == TYPE.MOVE ) {
			m_movePos = m_moveDir * m_fMoveLength + m_basePos;
			m_bAutoMoveRot = true;
			m_enableMovePos = true;
		} else if ( _act != null && _act.trgObj != null ) {
			m_movePos = _act.trgObj.transform.position;
			m_movePos.y = 0;

			m_bAutoMoveRot = true;

			if ( _act.actType == TYPE.ATTACK ) {
				// キャラ情報
				float myRadius  = charaWidth;
				float trgRadius = _act.trgObj.charaWidth;

				// 範囲攻撃距離取得
				float attackRange = _act.cmdData.charaBtlCmd.attackRange;
				if (attackRange < 0) {
					attackRange = gameChara.charaAttackRange;
				}
				if (attackRange < 1)						{ attackRange = 1.0f; }		// 便宜的に最低値を用意
				if ( IsAttackFever && (attackRange>3) )		{ attackRange = 3.0f; }		// フィーバーモード中は「識別距離」を制限（他攻撃への重なりを減らす）
				attackRange += myRadius + trgRadius;

				// 判定セット
				m_moveRangeErrorRange = 0.5f;
				m_moveRange = attackRange - m_moveRangeErrorRange;
			} else {
				// A non-attack action with a target, such as a reaction, only turns toward the
				// target unless it is more than 100.5 units away.
				m_moveRange = 100;
				m_moveRangeErrorRange = 0.5f;
			}

			m_enableMovePos = true;
		} else {
			m_movePos = m_nowMovePos;
			m_moveRotY = transform.eulerAngles.y;
			m_bAutoMoveRot = true;
		}
	}
	// 移動速度更新
	private void UpdateMoveSpeed(float _speed, bool _useAnimeRate)
	{
		// 同速
		m_moveSpeed = _speed;
		// 逆算
		if ( _useAnimeRate &&  m_playAnimeState != null ) {
			// With _useAnimeRate, the speed is set so the approach finishes as the current clip
			// ends. Example: 10 units away with m_moveRange 3 leaves 7 units; a 1.4 s clip gives 5
			// units/s, and a big monster with frame rate 0.5 stretches the clip to 2.8 s, giving
			// 2.5. A target already within range plus margin gives speed 0.
			Vector3 sa = m_movePos - m_nowMovePos;
			float tempMoveRange = m_moveRange + m_moveRangeErrorRange;
			if (sa.sqrMagnitude <= (tempMoveRange * tempMoveRange)) {
				// 距離も無いのに移動する意味は無い
				m_moveSpeed = 0;
				return;
			}

			float len = sa.magnitude;
			len -= m_moveRange;
			if ( len < 0 ) {
				len = 0;
			}

			float time = m_playAnimeState.clip.length;
			if(IsBigMonster)
			{
				time = time / m_gameChara.BigMonsterFrameRate;
			}

			m_moveSpeed = len / time;
		}

		if ( IsAttackFever ) {
			// Applied after either path, so fever also speeds fixed rates such as the 0.5 used in
			// ACT.
			m_moveSpeed = m_moveSpeed * AttackFeverSpeedScale;
		}
	}

	//! 移動制限の範囲外かどうか
	private bool CheckMoveRange()
	{
		// Uses m_moveRange without the margin that UpdateMove adds. A character between the two
		// distances therefore counts as out of range here but as arrived in UpdateMove.
		Vector3 sa = m_movePos - m_nowMovePos;
		float len = sa.sqrMagnitude;

		float moveRange = m_moveRange;

		return (len > (moveRange * moveRange));
	}
	//!　移動でのアニメ再生
	private bool UpdateMove()
	{
		// Turns toward m_moveRotY and then steps toward m_movePos, and records the step direction
		// in m_moveType for PlayNormalAction. It returns true only when no more turning or walking
		// is needed, or when m_enableMovePos is off; false means it is still moving or movement is
		// blocked.
		if ( !BattleManager.IsEnableMove() && m_playAction == null ) {
			// 移動を許可されていない
			return false;
		}

		m_moveType = MOVE.NONE;

		if ( m_enableMovePos == false ) {
			// 動かないフラグが立っている
			return true;
		}

		// Any flag other than NORMAL, or a status bit in mask 390, stops movement for this frame
		// and reports not finished.
		if (m_flagStatus != FLAG.NORMAL || (m_steffFlag & 390ul) != 0ul) {
			// 死亡, ガード、スタンなどは強制的に中止
			return false;
		}

		// 距離計算
		Vector3 sa = m_movePos - m_nowMovePos;
		// Height is ignored, so distance and heading are measured on the ground plane.
		sa.y = 0;
		float len = sa.sqrMagnitude;

		// 移動先での回転使用
		Vector3 angle = transform.eulerAngles;

		if (m_bAutoMoveRot == true) {
			m_moveRotY = angle.y;
			if (len > 0.0f) {
				// Atan2(x, z) times 57.29578 gives the heading in degrees measured the same way as
				// Unity's Y rotation, so 0 faces +z.
				m_moveRotY = 57.29578F * Mathf.Atan2(sa.x, sa.z);
			}
		}

		//!---回転の開始-----------------------------
		bool bNotNeedMove = false;	//回転でもういいやのフラグ

		//現在の角度が到着あんたけの角度と違うかどうか
		float deltaAngle = Mathf.DeltaAngle( angle.y, m_moveRotY );
		if ( deltaAngle != 0.0f )
		{
			//現在の角度から向きたい角度までの差のその差の絶対値
			float rotSub = Mathf.Abs( deltaAngle );

			//回転移動制限値
			float rotMovLimit = m_moveRotSpeed * Time.deltaTime;

			if(BattleManager.IsEnemy(charaId))
			{
				// Enemies turn a fifth of the remaining angle per 30 fps frame, capped at the base
				// rate. At dt 1/30 with 30° left that is 6°; with 90° left it would be 18°, so the
				// cap of 12° applies. Allies turn at twice the base rate, 24° per frame at 30 fps.
				float rotMovLimitNo = rotMovLimit;
				float moveMagni = Time.deltaTime * 30f;
				rotMovLimit = ( ( rotSub * moveMagni ) / 5f );	//0→180°まで回して来るので 5フレームで回りきる

				if ( rotMovLimit > rotMovLimitNo )
				{
					rotMovLimit = rotMovLimitNo;
				}
			}
			else
			{
				rotMovLimit = rotMovLimit * 2f;
			}

			// Within 3°, or within one frame's turn, the yaw snaps to the goal and turning counts
			// as done.
			if ( rotSub > 3.0f && rotSub > rotMovLimit )
			{
				angle.y += ( deltaAngle >= 0.0f ) ? rotMovLimit : -rotMovLimit;
			}
			else
			{
				//いよいよ右向いたら回転終了
				bNotNeedMove = true;
				angle.y = m_moveRotY;
			}
			transform.eulerAngles = angle;
		}
		else
		{
			//それでも１フレーム目から回転はしているので
			m_moveRotY = angle.y;
			bNotNeedMove = true;
		}
		//!---回転の終了-----------------------------

		//移動完了範囲
		float moveRange = m_moveRange + m_moveRangeErrorRange;
		// Inside the stop distance plus margin, the move is over only if turning has also
		// finished. Otherwise m_enableMovePos stays set so the next frame keeps turning.
		if (len <= (moveRange * moveRange)) {
			m_enableMovePos = ! bNotNeedMove;
			return bNotNeedMove;
		}

		//!---移動の開始-----------------------
		float moveSpeed = m_moveSpeed * Time.deltaTime;
		Vector3 normal = sa.normalized;
		// dist equals the horizontal distance to the destination.
		float dist = Vector3.Dot( normal, sa );

		//!< 移動し終えたらもう移動終了のフラグ
		if ( dist <= (m_moveRange + moveSpeed) ) {
			// When this step would reach the stop distance, the position snaps to exactly
			// m_moveRange short of the destination instead of overshooting.
			m_nowMovePos = m_movePos + normal * -m_moveRange;
			bNotNeedMove = bNotNeedMove && true;
		} else {
			m_nowMovePos += normal * moveSpeed;
			bNotNeedMove = false;

			// Classifies the step relative to facing: facing minus heading is shifted by 45° and
			// cut into 90° sectors. Example: 0° gives 45, sector 0, FRONT; 90° gives 135, LEFT;
			// 180° becomes -180, then -135, which wraps to 225, BACK; -90° gives -45, which wraps
			// to 315, RIGHT.
			float angle1 = 57.29578F * Mathf.Atan2(sa.x, sa.z);
			float angle1_2 = Mathf.DeltaAngle(angle1, transform.eulerAngles.y);
			if ( angle1_2 >= 180.0f ) {
				angle1_2 -= 360.0f;
			}
			angle1_2 += 45.0f;
			if ( angle1_2 < 0.0f ) {
				angle1_2 += 360.0f;
			}
			m_moveType = (MOVE)( (int)(angle1_2 / 90.0f) % (int)MOVE.RIGHT + (int)MOVE.FRONT );

		}
		//!---移動の終了-----------------------

		m_enableMovePos = ! bNotNeedMove;
		return bNotNeedMove;
	}

	private void PlayAttackMove(Action _act)
	{
		// Sets the destination, then plays the approach clip; the clip loops unless the approach
		// is timed to one play of it.
		UpdateMovePos(_act);

		bool useAnimeRate = _act.cmdData.charaBtlCmd.moveInMotRate;

		// 未指定なら走りモーション
		string moveName = _act.cmdData.charaBtlCmd.motNameMoveIn;
		if (moveName == null) {
			moveName = "run100";
		}

		// 移動モーション開始してアクションモーション中で完了するなら、ここで「接近開始」エフェクトを呼ぶ
		if ( useAnimeRate ) {
			PlayAttackEffectStart(_act);
		}

		PlayAnime(moveName, 0.2f, !useAnimeRate );

		// This must follow PlayAnime, because the anime-rate speed reads the length of the clip
		// just started.
		UpdateMoveSpeed(m_fMoveSpeed, useAnimeRate);
	}

	private bool IsMoveCommand(GDSBtlCmd.Data _cmdData)
	{
		// Fever makes every attack approach its target even without an approach motion;
		// PlayAttackMove then falls back to run100.
		return ((_cmdData.charaBtlCmd.motNameMoveIn != null) || IsAttackFever);
	}

	// 開始
	private void Start()
	{
		// A character whose flag is not NORMAL keeps its flags and only gets the matching idle
		// clip; a NORMAL one is fully reset.
		if ( m_flagStatus == FLAG.NORMAL ) {
			// 最初の状態に戻す
			Clear();
		} else {
			PlayNormalAction(0.0f);
		}

		// Points the destination at the current position so nothing walks on the first frame.
		UpdateMovePos(null);

		// スケルトンはできているのか
		if(transform.childCount > 0)
		{
			// Bones are looked up only if the model is already attached; otherwise m_gblTransform
			// stays null and LateUpdate skips root motion.
			OnCreatedSkeleton();
		}
	}

//当たり判定作成
	private void OnCreatedSkeleton()
	{
		// 各パーツを作る
		Transform[] cts	 = GetComponentsInChildren<Transform>();
		// Each lookup falls back step by step: the root-motion bone to the first child, the waist
		// to the object itself, the head through c_c4, c_c3 and c_c2 to the waist, and the two
		// effect anchors to the head.
		m_gblTransform = GameCharaLogic.Search<Transform>(cts, "c_gbl");
		if ( m_gblTransform == null ) {
			m_gblTransform = transform.GetChild(0);
		}

		m_waistTransform = GameCharaLogic.Search<Transform>(cts, "c_c1");
		if ( m_waistTransform == null ) {
			m_waistTransform = transform;
		}

		m_headTransform = GameCharaLogic.Search<Transform>(cts, "c_head");

		if ( m_headTransform == null )
		{
			m_headTransform = GameCharaLogic.Search<Transform>(cts, "c_c4");
		}
		if ( m_headTransform == null )
		{
			m_headTransform = GameCharaLogic.Search<Transform>(cts, "c_c3");
		}
		if ( m_headTransform == null )
		{
			m_headTransform = GameCharaLogic.Search<Transform>(cts, "c_c2");
		}
		if ( m_headTransform == null ) {
			m_headTransform = m_waistTransform;
		}

		foreach (Transform c in cts) {
			if ( c.name == "atc91" ) {
				m_effAbnormalTransform = c;
				break;
			}
		}
		if ( m_effAbnormalTransform == null ) {
			m_effAbnormalTransform = m_headTransform;
		}

		foreach (Transform c in cts) {
			if ( c.name == "atc92" ) {
				m_eyeTransform = c;
				break;
			}
		}
		if ( m_eyeTransform == null ) {
			m_eyeTransform = m_headTransform;
		}

		// エネミーなら
		if ( IsBigMonster ) {
			// 巨大化
			float scale = m_gameChara.BigMonsterScale;
			// Example: scale 2 turns width 1.0 into 1.5 and height 3.0 into 5.4, so the collision
			// sizes grow less than the model.
			transform.localScale = new Vector3( scale, scale, scale );
			// 当たり判定パラメータのスケーリング＆巨大さ誤魔化し処理
			m_gameChara.charaWidth  *= scale * 0.75f;
			m_gameChara.charaHeight *= scale * 0.9f;
		}

		//大きめのキャラ特有の問題、ソフトシャドウの計算が２重になるとPS3だと重い
		if(m_gameChara.charaHeight >= 8)
		{
			// Characters whose height after scaling is 8 or more set the shadow distance to 50
			// through BattleManager.
			BattleManager.SetShadowDistance(50);
		}
	}

// ターゲット自動設定
	private bool UpdateTarget()
	{
		// Returns true only when m_mainTarget was replaced. Enemies follow the character
		// BattleManager reports as current, but only while idle and with the status bit of value 8
		// clear. Allies drop a dead enemy target, or an ally target once idle, then pick the
		// nearest candidate; id 0 means none was found.
		if ( BattleManager.IsEnemy(m_charaId) ) {
			// エネミーのターゲット制御
			if ( BattleManager.IsEnableMove() && m_enableEnemyAutoCurrentTarget ) {
				byte nextCharaId = BattleManager.GetCurrentCharaID();
				if ( m_mainTarget == null || nextCharaId != m_mainTarget.charaId ) {
					if ( m_playAction == null && (SteffFlag & 8ul) == 0 ) {
						m_mainTarget = BattleManager.GetBattleChara( nextCharaId );
						return true;
					}
				}
			}
		} else {
			// 味方キャラターゲット制御
			if ( m_mainTarget != null ) {
				BattleCharaData btlData = BattleManager.GetBattleData( m_mainTarget.m_charaId );
				if ( ( btlData.isDeath && BattleManager.IsEnemy( m_mainTarget.m_charaId ) ) || ( m_playAction == null && !BattleManager.IsEnemy(m_mainTarget.m_charaId) ) ) {
					m_mainTarget = null;
				}
			}
			if ( m_mainTarget == null ) {
				//ここで、最も近い敵を判定
				byte charaId = BattleManager.SearchNearActiveCharaId( true, m_nowMovePos );
				if ( charaId != 0 ) {
					m_mainTarget = BattleManager.GetBattleChara( charaId );
					return true;
				}
			}
		}

		return false;
	}

	// 更新
	private void Update()
	{
		// The death event is re-armed whenever the character is alive, so a later death sends
		// AddEventCharaDeath again.
		if (isDeath == false) {
			m_callDeathEvent = false;
		}

		if (m_playVoiceId != VoiceId.None)
		{
			// The pending voice is sent once its delay has run out; for example, a 0.3 s delay
			// fires on the first frame after 0.3 s have passed.
			m_playVoiceTime -= Time.deltaTime;
			if (m_playVoiceTime <= 0)
			{
				SendMessage("PlayVoice", (int)m_playVoiceId, SendMessageOptions.DontRequireReceiver);
				m_playVoiceId = VoiceId.None;
			}
		}

		//フィーバー中かどうか
		if( !BattleManager.IsAttackFever() ) {
			m_bAttackFever = false;
		}

		// ステータス異常外観の適用
		Color transColor = new Color(1.0f,1.0f,1.0f,1.0f);
		float transColorFactor = 0.0f;
		// The first matching status test wins, so with both the 256 bit and a reflect bit set only
		// the first colour shows. With none set, white is passed with factor 0.
		if( (m_steffFlag & 256ul) != 0ul ) {
			// ガード
			transColor = new Color(0.0f,1.0f,2.5f,1.0f);
			transColorFactor = 1.0f;
		} else if( (m_steffFlag & 1073741824ul) != 0ul ) {
			// 浸食
			transColor = new Color(1.0f,1.0f,0.0f,1.0f);
			transColorFactor = 1.0f;
		} else if( (m_steffFlag & 536870912ul) != 0ul
				|| (m_steffFlag & 128ul) != 0ul ) {
			// 反射
			transColor = new Color(2.5f,0.0f,0.5f,1.0f);
			transColorFactor = 1.0f;
		} else if( (m_steffFlag & 64424509440ul) != 0ul ) {
			// パワーアップ・ダメージ上昇
			transColor = new Color(1.0f,0.0f,1.0f,1.0f);
			transColorFactor = 1.0f;
		}
		m_gameChara.SetCustomRimColor( transColor, transColorFactor, false );


		// 現在座標を取得
		m_nowMovePos = transform.position;

		// モーションによる回転値を更新
		if ( m_nowMotRotY != m_prevMotRotY ) {
			// Yaw from root motion gathered in LateUpdate is added to the character's own yaw as a
			// change.
			Vector3 localEulerAngles = transform.localEulerAngles;
			localEulerAngles.y += (m_nowMotRotY - m_prevMotRotY);
			transform.localEulerAngles = localEulerAngles;
		}
		// モーションによる移動量から、ワールド座標へ変換
		Vector3 diffMotMove = m_nowMotMove - m_prevMotMove;
		// The bone offset is in the character's local frame, so it is rotated by the character's
		// yaw first: 1 unit forward while facing 90° moves the character 1 unit along +x.
		m_nowMovePos += Quaternion.AngleAxis( transform.localEulerAngles.y, new Vector3(0,1,0) ) * diffMotMove;

		// The outer loop repeats whenever an action ends, so the next queued action starts in the
		// same frame. The inner loop repeats while a state change asks to run the new state at
		// once.
		bool request_action;

		// アクション条件が揃った場合それを指定し、すぐさま次に移る（１ループで複数フレーム）
		do
		{
			//最もダメージが高い反応行動
			request_action = false;
			Action reactAct = null;

			// リアクションを取得
			if ( m_reactList.First != null ) {
				// 死亡しているならば、選択肢を絞る。
				bool deathImmediate = false;
				// A dead character with nothing playing accepts only revival reactions.
				if ( m_playAction == null && m_flagStatus == FLAG.DEATH ) {
					deathImmediate = true;
				}

				bool battleCharaExistAction = false;

				// 実行できるアクションが残ってるか
				if( BattleManager.IsEnemy(charaId) && m_actList.First != null )
				{
					// Enemies with queued actions ignore reactions that carry only a damage level,
					// but still take any reaction with an attribute bit set.
					battleCharaExistAction = true;
				}

				// Among the accepted reactions, the one with the largest reactFlag wins and ties
				// keep the earliest. Every other reaction from this frame is discarded.
				for( LinkedListNode<Action> cr=m_reactList.First; cr!=null; cr=cr.Next ) {
					uint reactFlag = cr.Value.reactFlag;

					// 選択肢を絞る事ができるか
					bool extracted = deathImmediate;

					// 実行できるアクションがあるならば、反応行動が来ても無視する。
					if( !extracted && battleCharaExistAction && !IsExistReactAttr( reactFlag ) ) {
						extracted = true;
					}

					// 絞る事ができない、もしくは回復なら登録する。
					if( extracted == false || (reactFlag & (uint)(REACT_MASK.REVIVAL)) != 0 ) {
						// リアクションデータの確定。
						if( reactAct == null || reactAct.reactFlag < reactFlag ) {
							reactAct = cr.Value;
						}
					}
				}
				// リアクションリストを空にする
				m_reactList.Clear();
			}

			//!< 行動を開始できるか
			if ( m_playAction == null )
			{
				if (reactAct != null ) {

					//実行可能かどうか判定
					m_playAction = reactAct;
					// Clearing the previous command makes the next attack start its motion
					// sequence again at index 0.
					m_prevActCmdData = null;
				} else {
					bool frg = false;

					// Attacks may start only for enemies, for the character BattleManager reports
					// as current, or during fever, and then only while commands are enabled or the
					// action is forced. Other action types are always eligible. The first eligible
					// entry is taken, so a blocked attack stays queued while later entries run.
					if ( BattleManager.IsEnemy( m_charaId ) || BattleManager.GetCurrentCharaID() == m_charaId
						 || BattleManager.IsAttackFever() )
					{
						frg = true;
					}

					//リストの先頭から搭載可能なアクションの検索
					for (LinkedListNode<Action> cr=m_actList.First; cr!=null; cr=cr.Next) {
						Action action = cr.Value;

						if ( action.actType != TYPE.ATTACK
							|| ( frg
								&& (BattleManager.IsEnableCommand() || action.forceRunAction)
							)
				         ) {
							//見つかったので開始できるように設定
							m_playAction = action;
							m_actList.Remove(cr);

							// Repeating the same command cycles through its motions: with three
							// entries in motNameAct, successive attacks use indices 0, 1, 2, 0. A
							// different command, or any non-attack, resets the index to 0.
							if ( action.actType != TYPE.ATTACK || action.cmdData != m_prevActCmdData ) {
								m_actIndex = 0;
								m_prevActCmdData = action.cmdData;
							} else {
								GDSCharaBtlCmd.Data btlCmdC = action.cmdData.charaBtlCmd;
								if ( btlCmdC != null && btlCmdC.motNameAct != null ) {
									m_actIndex += 1;
									m_actIndex %= (uint)btlCmdC.motNameAct.Length;
								}
							}

							if ( action.actType == TYPE.ATTACK ) {
								m_playAction.actIndex = m_actIndex;
								//二刀は２振り目から１ヒット扱いにする
								if ( m_playAction.actIndex >= 2 && WepCategory == CharaManager.WeaponCategory.DoubleKnife ) {
									BattleManager.RunCmdInfo info = BattleManager.SearchRunCmdInfo( m_playAction.runCmdHdl );
									if ( info != null ) {
										info.hitNum = 1;
									}
								}
							}
							break;
						}
					}
				}

				// 見つかった

				if ( m_playAction != null ) {
					// The delay is copied so the action's own delayTime stays unchanged while
					// START counts it down.
					m_delayTime = m_playAction.delayTime;

					//見つかったら次の状態に移行
					m_actState = STATE.START;
					m_bEndActCondition = false;
					m_actTime = 0.0f;
				}
			}
			else
			{
				// リアクションは
				if ( reactAct != null && ( (reactAct.reactFlag & (uint)(REACT_MASK.DAMAGE_BIG | REACT_MASK.DEATH | REACT_MASK.BREAK)) != 0 ||
						m_playAction.actType == TYPE.REACT ) )
				{
					// アクション中にリアクションが来たら、とりあえず入れ替える
					bool next = true;
					if ( m_playAction.actType == TYPE.REACT ) {
						if ( m_playAction.IsReactDamageBig() || isDeath ) {
							next = false;


							if( reactAct.IsReactDeath())
							{
								//この場で意味も無くデス代入しているのでテスト
								Debug.Log("Chara is Death!!");
								m_flagStatus = FLAG.DEATH;
							}

							if ( (reactAct.reactFlag & (uint)(REACT_MASK.REVIVAL)) == 0 ) {
								Shake();
							}
						}
					}

					if ( next ) {
						// The interrupted action's running command is cancelled with BattleManager
						// before the action is dropped.
						if ( m_playAction.runCmdHdl != 0u ) {
							BattleManager.CancelRunCmdInfo( m_playAction.runCmdHdl, false );
						}
						m_playAction = reactAct;

						m_actState = STATE.START;
						m_bEndActCondition = false;
						m_actTime = 0.0f;
						m_prevActCmdData = null;
					}
				} else if ( reactAct != null && (reactAct.reactFlag & (uint)(REACT_MASK.REVIVAL)) == 0 ) {
					// A weaker reaction during an action only shakes the character, and a revival
					// does not even do that.
					Shake();
				}
			}

			Action curAct = m_playAction;

			//!< 行動を遂行する事もしくは
			if (curAct == null ) {
				// With nothing playing, targeting and free movement run every frame and the
				// previous command is forgotten.
				m_prevActCmdData = null;
				
				UpdateTarget();

				UpdateFreeMove();
			} else {
				// Resetting the timer makes the next idle frame choose a new wander point straight
				// away.
				m_updateFreeMoveTime = 0.0f;
				// サブループで１フレームに複数動作するフラグ
				bool loopFrame = false;
				do {
					loopFrame = false;
					switch (m_actState) {
					//!< 開始
					case STATE.START:
						m_bEndActCondition = false;
						//ディレイがあるならば
						if ( m_delayTime > 0.0f) {
							m_delayTime -= Time.deltaTime;
							//ディレイがまだ残っていたら待つ
							if ( m_delayTime > 0.0f) {
								break;
							} 
						}

						//リアクションでは遠隔攻撃系のターゲットが変わるのを防ぐため
						if ( curAct.trgObj != null && curAct.actType != TYPE.REACT ) {

							// Reactions keep their attacker as target; other actions take on their
							// target, and if UpdateTarget replaces it with null the action is
							// dropped.
							m_mainTarget = curAct.trgObj;

							if ( UpdateTarget() ) {
								//スキル攻撃はマニュアルで対象指定しているので、
								//ターゲットが削除されていたりした場合、アクションを中断する
								curAct.trgObj = m_mainTarget;
								if (curAct.trgObj == null) {
									m_playAction = null;
									break;
								}
							}
						}

						//アクション開始時に呼び出す
						if ( curAct.funcStart != null ) {
							curAct.funcStart( this );
						}

						// By default the new state runs in the same frame; branches that start a
						// clip set this back to false so the clip plays for a frame first.
						loopFrame = true;

						// 初期化
						m_basePos = m_nowMovePos;

						if ( curAct.actType == TYPE.ATTACK ) {
							m_bAttackFever = curAct.attackFerver;
							m_bGuardEndCommand = m_bReserveGuardEndCommand;
							m_bReserveGuardEndCommand = false;
							m_bWaitEndCommand = m_bReserveWaitEndCommand;
							m_bReserveWaitEndCommand = false;

							// 倍率の更新。
							m_gameChara.ClearWeaponLocusLine();
							// BattleManager may return different command data, and it replaces the
							// action's data for the rest of the sequence; the motion names below
							// are read from it.
							curAct.cmdData = BattleManager.StartBattleAttack(this, curAct.trgObj, curAct.cmdData, 0);

							// 移動座標生成
							UpdateMovePos(curAct);
							// Order of choice: a start motion leads to WAIT. Otherwise an approach
							// leads to MOVE when it is timed to its clip or the target is out of
							// range. Otherwise ACT follows when there are act motions, and with
							// none of these the attack ends in the same frame.
							if ( curAct.cmdData.charaBtlCmd.motNameStart != null ) {
								ChangeState(curAct, STATE.WAIT);
								loopFrame = false;
							} else {
								// 始動演出なしの実行

								// 移動に切り替えるか
								if ( IsMoveCommand(curAct.cmdData) && ( curAct.cmdData.charaBtlCmd.moveInMotRate || CheckMoveRange() ) ) {
									ChangeState(curAct, STATE.MOVE);
									loopFrame = false;
								}
								//移動が無くてアクション時間が無いならノーアクション
								else if ( curAct.cmdData.charaBtlCmd.motNameAct != null && curAct.cmdData.charaBtlCmd.motNameAct.Length > 0 ) {
									ChangeState(curAct, STATE.ACT);
									loopFrame = false;
								} else {
									ChangeState(curAct, STATE.END);
									loopFrame = true;
								}
							}
						} else if ( curAct.actType == TYPE.REACT ) {
							// The reaction clip is chosen in this order: revival, big damage
							// (allies only, which also knocks them down), death, break, guard,
							// else dma100. Enemies hit by big damage alone fall through to the
							// later tests.
							ChangeState(curAct, STATE.ACT);

							// 移動しない
							m_moveDir = Vector3.zero;

							// ターゲットを対象へ変更（コールバックで使用）
							m_mainTarget = curAct.trgObj;

							//ダメージアニメーションを再生
							//何もなければダメージその１（ひるみ）
							string animeName = "dma100";
							bool isMovePos = true;
							VoiceId voicId = VoiceId.Damage;
							//戦線復帰
							if ( curAct.IsReactRevival() ) {
								animeName = "res100";
								m_flagStatus = FLAG.NORMAL;
								isMovePos = false;
								m_downState = false;
								voicId = VoiceId.None;
							} else if ( !BattleManager.IsEnemy(charaId) && curAct.IsReactDamageBig() ) {
								//ダメージその２
								animeName = "dmb101";
								m_downState = true;
								//死亡
								if ( curAct.IsReactDeath() ) {
									m_flagStatus = FLAG.DEATH;
								}
								voicId = VoiceId.DamageBig;
							} else if ( curAct.IsReactDeath() ) {
								//ダメージその３（死亡）
								animeName = "dmz101";
								m_flagStatus = FLAG.DEATH;
								voicId = VoiceId.Death;
							} else if ( curAct.IsReactBreak() ) {
								//ダメージ３？
								animeName = "dma100";
								voicId = VoiceId.DamageBig;
							} else if ( curAct.IsReactGuard() ) {
								//ガード
								animeName = "grd100";
								voicId = VoiceId.None;
							}

							loopFrame = false;
							// If the clip is missing, only a revival ends at once. Other reactions
							// stay in ACT, where IsEndAnime reports an end because
							// m_playAnimeState is null.
							if ( PlayAnime( animeName, 0.2f, false ) == false ) {
								//アニメで見つからないなら即終了
								if ( curAct.IsReactRevival() ) {
									PlayNormalAction(0.0f);
									ChangeState(curAct, STATE.END);
									loopFrame = true;
								}
							}
							// Revivals stay in place; other reactions turn toward the attacker
							// through UpdateMovePos.
							if ( isMovePos ) {
								UpdateMovePos(curAct);
							} else {
								UpdateMovePos(null);
							}

							//振動
							if ( isMovePos ) {
								GameCharaLogic logic = GetComponent<GameCharaLogic>();
								logic.Shake();
							}

							// Damage voices are requested for allies only, with no delay.
							if (voicId != VoiceId.None && !BattleManager.IsEnemy(charaId))
							{
								PlayBattleVoice(voicId, 0f);
							}
						} else if (curAct.actType == TYPE.MOVE ) {
							ChangeState(curAct, STATE.MOVE);

							// アニメーション調査
							if ( curAct.actIndex == 0 ) {
								//着地
								UpdateMoveSpeed(m_fMoveSpeed, false);
								UpdateMovePos(curAct);
								PlayAnime("run100", 0.2f, true);
								curAct.freeActName = "run100";
							} else {
								//ジャンプ
								PlayAnime("jmp100", 0.2f, false);
								m_bEndActCondition = true;
							}

							loopFrame = false;
						} else if (curAct.actType == TYPE.FREE ) {
							//移動制限解除
							UpdateMovePos( null );

							// Free motions hold their position and end when their non-looping clip
							// finishes.
							ChangeState(curAct, STATE.ACT);
							PlayAnime( curAct.freeActName, curAct.motInterpTime, false );
							loopFrame = false;
						}

						// モーション再生開始時間
						if ( curAct.motStartTime != 0 && m_playAnimeState != null ) {
							m_playAnimeState.time = curAct.motStartTime;
						}
						break;

					case STATE.WAIT:
						// Charge time counts down every frame. A looping start motion ends when
						// the charge time runs out, a one-shot one when its clip finishes; further
						// charges from PlayAction reset waitTime and lengthen a loop.
						curAct.waitTime -= Time.deltaTime;
						if ( IsEndAnime() || (m_playAnimeState.wrapMode == WrapMode.Loop && curAct.waitTime <= 0.0f)) {
							// 予備動作アニメ終了時に、開始直後アニメがあれば再生を試みる
							if ( (curAct.cmdData.charaBtlCmd.motNameStart2 != null) && (base.animation.IsPlaying( curAct.cmdData.charaBtlCmd.motNameStart2 ) == false ) ) {
								PlayAnime(curAct.cmdData.charaBtlCmd.motNameStart2, 0.2f, false);
								PlayAttackEffectStart(curAct);
							} else if ( curAct.cmdData.charaBtlCmd.motNameMoveIn != null ) {
								PlayAttackMove(curAct);
								ChangeState(curAct, STATE.MOVE);
							} else {
								ChangeState(curAct, STATE.ACT);
							}
							loopFrame = false;
						}
						break;

					case STATE.MOVE:
						// The destination is refreshed every frame, so the approach follows a
						// moving target. Without anime rate, the approach ends on arrival or after
						// 3 s in this state, since ChangeState resets m_actTime; with anime rate,
						// it ends when the clip ends.
						if ( curAct.actType == TYPE.ATTACK ) {
							// 移動座標の更新（予約直後に最終ターゲットの位置により変動している場合がある）
							UpdateMovePos(curAct);

							bool useAnimeRate = curAct.cmdData.charaBtlCmd.moveInMotRate;
							bool isMoveEnd = UpdateMove();
							if ( (!useAnimeRate && (isMoveEnd || m_actTime > 3.0f)) || (useAnimeRate && IsEndAnime()) ) {
								// 時間計測タイマーで強制終了
								// DEBUG：まれに先に進まないKARAーTが発生する（押したら進む）
								ChangeState(curAct, STATE.ACT);

								loopFrame = true;
							}
						} else if ( curAct.actType == TYPE.MOVE ) {

							// Running moves end on arrival and jumps end with their clip. Both
							// snap to the base plus direction times length, so the end point does
							// not depend on how the steps added up.
							if ( curAct.freeActName != null && curAct.actIndex == 0 )
							{
								UpdateMovePos(curAct);

								bool isMoveEnd = UpdateMove();
								if ( isMoveEnd ) {
									ChangeState(curAct, STATE.END);

									//移動の変わり目を更新
									// 移動完了より先にエフェクトが走ってしまうので修正する
									m_nowMovePos = m_moveDir * m_fMoveLength + m_basePos;

									loopFrame = true;
								}
							} else if ( IsEndAnime() ) {
								ChangeState(curAct, STATE.END);

								//移動の変わり目を更新
								m_nowMovePos = m_moveDir * m_fMoveLength + m_basePos;

								loopFrame = true;
							} else {
								// アニメーションに合わせた座標の変化
								m_nowMovePos = m_moveDir * m_fMoveLength * m_playAnimeState.normalizedTime + m_basePos;
							}
						} else {
							// Other action types have no move phase and go straight to ACT.
							ChangeState(curAct, STATE.ACT);
							loopFrame = true;
						}
						break;

					case STATE.ACT:

						// Attacks keep tracking the target during the act at the slow speed set by
						// ChangeState. They end when the clip ends or, with motion cancel on, as
						// soon as another action is queued.
						if (curAct.actType == TYPE.ATTACK ) {
							// 移動座標の更新
							UpdateMovePos( curAct );
							UpdateMove();

							if ( IsEndAnime() ||
							   ( curAct.enableMotionCancel && m_actList.Count > 0 ) ) {
								ChangeState(curAct, STATE.END);
								loopFrame = true;
							}
						} else {
							// Reactions and free motions end with their clip without looping on,
							// so END runs on the next frame.
							UpdateMove();
							if ( IsEndAnime() ) {
								ChangeState(curAct, STATE.END);
							}
						}
						break;

					case STATE.BACK:
						ChangeState(curAct, STATE.END);
						break;

					case STATE.END:
						// アクション終了時に呼び出す
						if ( curAct.funcEnd != null ) {
							// funcEnd runs before the action is reset, so it can still read
							// cmdData.
							curAct.funcEnd( this );
						}

						//変数リセット
						curAct.cmdData = null;
						curAct.actType = TYPE.NORMAL;

						//リセット
						m_fEndBackOffset = 0.0f;
						m_delayTime = 0.0f;
						m_bEndActCondition = false;
						m_playAction = null;
						// This sends the outer loop round again to pick the next action in this
						// frame.
						request_action = true;
						break;
					}
				}while( loopFrame == true );
			}
		} while ( request_action == true );

		// アクション時間計測
		m_actTime += Time.deltaTime;

		// ステータス異常管理
		UpdateSteffEffect();

		// 移動とコリジョンの兼ね合い
		UpdateCollision();

		// エフェクトアニメの進行速度調整
		EffectAnimation[] effectAnimations = GetComponentsInChildren<EffectAnimation>();
		// Effect animations under the character follow the current clip's speed, so fever and
		// big-monster rates apply to them too.
		if ( effectAnimations != null && m_playAnimeState != null ) {
			int num = effectAnimations.Length;
			for ( int i=0; i<num; i++ ) {
				effectAnimations[i].SetSpeed( m_playAnimeState.speed );
			}
		}

		//戦線復帰時間
		if (m_fRevivalNoDamageTime >  0.0f)
		{
			m_fRevivalNoDamageTime -= Time.deltaTime;

			Debug.Log("RevivalTime" + (m_fRevivalNoDamageTime));
			if (m_fRevivalNoDamageTime <=  0.0f)
			{
				m_fRevivalNoDamageTime = 0.0f;
			}
		}
	}

	//! コリジョン処理
	private void UpdateCollision()
	{
		// Only the change of position goes to BattleManager, which returns it adjusted for
		// collisions; the result is added back to the transform's position.
		Vector3 diff = m_nowMovePos - transform.position;
		diff = BattleManager.UpdateCollision( this, diff );
		m_nowMovePos = diff + transform.position;

		// バトル中はマップを超えて移動不可
		if ( PlayDataManager.PlayerData.BattleResult != BattleManager.BattleResult.ESCAPE ) {
			// Unless the battle result is ESCAPE, the horizontal position is clamped to a circle
			// of radius MaxMoveRangeForChara around the origin. With radius 8, (6, y, 8) at
			// distance 10 becomes (4.8, y, 6.4).
			float y_pos = m_nowMovePos.y;
			m_nowMovePos.y = 0;
			MapBattleInfo mapBtlInfo = BattleManager.MapBtlInfo;
			float mag = m_nowMovePos.sqrMagnitude;
			float max = mapBtlInfo.MaxMoveRangeForChara;
			if ( mag > max*max ) {
				m_nowMovePos = m_nowMovePos.normalized * max;
			}
			m_nowMovePos.y = y_pos;
		}

		// The position built up during the frame in m_nowMovePos is written to the transform only
		// here.
		transform.position = m_nowMovePos;
	}

	// 後更新
	private void LateUpdate()
	{
		// アニメ移動量取得
		Transform trans = m_gblTransform;
		// Runs after the animation has posed the bones. The root bone's horizontal offset and yaw
		// are recorded and then zeroed on the bone, so the model stays on the character while
		// Update moves the character by the recorded change.
		if ( trans != null && IsEnableMotionMove ) {
			Vector3 pos_prev = trans.position;

			// いろいろ保存
			Vector3 localPosition = trans.localPosition;
			Vector3 localEulerAngles  = trans.localEulerAngles;

			// モーションによる移動量はキャラ座標に反映させるため、ここで割く、後でキャラのワールド座標に合わせて再度足している
			float pos_y = localPosition.y;
			// Height stays on the bone; only the horizontal part is treated as movement.
			localPosition.y = 0;
			m_prevMotMove = m_nowMotMove;
			m_nowMotMove = localPosition;

			m_prevMotRotY = m_nowMotRotY;
			m_nowMotRotY = localEulerAngles.y;

			localPosition.y = pos_y;
			localPosition.x = 0;
			localPosition.z = 0;
			localEulerAngles.y = 0;

			// とりあえず永久ループモーションは上半身だけにしてもらわないとはまる可能性がある
			trans.localPosition = localPosition;
			trans.localEulerAngles = localEulerAngles;

			//アニメのブレンド時は少し除外する
			m_waitEnableMotMove -= Time.deltaTime;
			// During the blend time set by PlayAnime, both current and previous values are zeroed,
			// so no motion change reaches Update.
			if( m_waitEnableMotMove > 0 ) {
				m_prevMotMove = m_nowMotMove = Vector3.zero;
				m_prevMotRotY = m_nowMotRotY = 0.0f;
			}

			// ゼロではない場合は蓄積更新
			m_late_update_pos_elapse = transform.position - pos_prev;
		} else {
			// With no root bone, or with motion move off, no motion change is produced.
			m_nowMotMove = m_prevMotMove = Vector3.zero;
			m_prevMotRotY = m_nowMotRotY = 0.0f;
		}
	}

	// 「避ける」チェック
	//!< 範囲内に死亡したキャラがいたら避ける
	private bool CheckAvoid()
	{
		//生き残り側を取得
		BattleChara[] btlCharaAll = BattleManager.GetEnableBattleCharaAll( !BattleManager.IsEnemy(charaId), false );
		// Called only for idle allies. It looks for dead characters still playing an action that
		// are within reach; for the first one found it queues a forced jump away from it and
		// returns true, so UpdateFreeMove skips its own movement.
		if ( btlCharaAll == null ) {
			return false;
		}

		foreach ( BattleChara chara in btlCharaAll ) {
			if ( chara.isDeath && chara.m_playAction != null ) {
				// The overlap test uses the c_c3 bone, falling back to c_c2, c_c1 and finally the
				// root.
				Transform cobne3Obj = chara.SearchChild("c_c3");
				if ( cobne3Obj == null ) {
					cobne3Obj = chara.SearchChild("c_c2");
					if ( cobne3Obj == null ) {
						cobne3Obj = chara.SearchChild("c_c1");
						if ( cobne3Obj == null ) {
							cobne3Obj = chara.transform;
						}
					}
				}
				Vector3 charaPos = cobne3Obj.position;
				float   trgRadius = chara.charaWidth;
				// Example: a dead character 1 wide and 4 tall gives radius 2; adding this
				// character's width 0.5 and 0.1 gives 2.6.
				if ( trgRadius < chara.charaHeight * 0.5f ) {
					trgRadius = chara.charaHeight * 0.5f;
				}
				trgRadius += charaWidth + 0.1f;

				Vector3 kyori = m_nowMovePos - charaPos;
				kyori.y = 0;
				if ( kyori.sqrMagnitude < trgRadius*trgRadius ) {
					print ("CheckAvoid("+charaId+") => ("+chara.charaId+") Length="+kyori.magnitude+" Range="+trgRadius);
					// 現在地から相手までのベクトルの逆ベクトルを相手の方向へ向いてる座標を目的地として指定する。
					kyori = m_nowMovePos - chara.transform.position;
					kyori.y = 0;
					Vector3 pos = kyori.normalized * trgRadius + m_nowMovePos;
					PlayMoveAction( pos, true );
					return true;
				}
			}
		}
		return false;
	}

	// 自由移動
	private void UpdateFreeMove()
	{
		// Runs only when no action is playing. It keeps the state at START and counts down the
		// wander timer before choosing a destination.
		m_actState = STATE.START;
		m_bEndActCondition = false;

		m_updateFreeMoveTime -= Time.deltaTime;

		// ターゲットの方向を見る
		if ( m_mainTarget != null ) {
			// With a target, the character always turns to face it (auto-rotation off), whichever
			// way it walks.
			m_bAutoMoveRot = false;
			Vector3 sa = m_mainTarget.transform.position - m_nowMovePos;
			if (sa.sqrMagnitude > 0.0f) {
				m_moveRotY = 57.29578F * Mathf.Atan2(sa.x, sa.z);
			}
			m_enableMovePos = true;
		} else {
			m_bAutoMoveRot = true;
		}

		// 味方キャラの処理
		if ( BattleManager.IsEnemy(m_charaId) == false ) {
			// ※仮実装
			// 周囲にいる死亡した敵を避ける処理
			if ( IsEnableMoveFlagStatus ) {
				if ( CheckAvoid() ) {
					return;
				}
			}

			// ターゲットが絶対パス（移動速度操作有り）
			if ( m_ctrlMove ) {
				// m_ctrlMove, set by the MovePos setter, replaces wandering: the ally walks
				// exactly onto the set point at speed 2.
				m_moveRange = 0.0f;
				m_moveRangeErrorRange = 0.05f;
				UpdateMoveSpeed(2.0f, false);
			} else {
				//一定時間ごとにランダムでフリーに動きを制御する
				if ( m_updateFreeMoveTime <= 0.0f ) {
					// A new wander point is chosen every 2.5 to 3.5 s.
					m_updateFreeMoveTime = UnityEngine.Random.Range(2.5f, 3.5f);
					if ( m_mainTarget != null ) {

						float overRange = charaWidth + m_mainTarget.charaWidth;
						float nextRange = overRange;

						//ここワザと変数無視して計算してる
						if (!BattleManager.IsAttackFever() && BattleManager.GetCurrentCharaID() == m_charaId) {
							nextRange += UnityEngine.Random.Range( 2.0f, 4.0f );
						} else {
							nextRange += UnityEngine.Random.Range( 4.0f, 7.0f );
						}

						// 適当な向きに移動させる
						Vector3 norm = m_nowMovePos - m_mainTarget.transform.position;
						// The point lies on the line from the target toward this character,
						// rotated up to 30° either way around the target.
						norm = Quaternion.AngleAxis( UnityEngine.Random.Range(-30f, 30f), new Vector3(0,1,0) ) * norm.normalized * nextRange;
						m_movePos = norm + m_mainTarget.transform.position;
						m_moveRange = 0.0f;
						m_moveRangeErrorRange = 0.05f;

						//移動範囲を超えていたら制限する
						MapBattleInfo mapBtlInfo = BattleManager.MapBtlInfo;
						float max = mapBtlInfo.MaxMoveRangeForAttacker;
						if ( BattleManager.GetCurrentCharaID() == charaId ) {
							max = mapBtlInfo.MaxMoveRangeForAttacker;
						}
						// The point is clamped onto a circle of radius MaxMoveRangeForAttacker
						// around the origin, keeping its height.
						Vector3 clamp = m_movePos;
						clamp.y = 0;
						if ( clamp.sqrMagnitude > max*max ) {
							clamp = clamp.normalized * max;
							m_movePos.x = clamp.x;
							m_movePos.z = clamp.z;
						}
						
						m_enableMovePos = true;

						// ターゲットがいる場合は移動処理
						UpdateMoveSpeed(1.5f, false);
					} else {
						// ターゲットがいない場合は直前のまま
						m_movePos = m_nowMovePos;
					}
				}
			}
		} else {
			// エネミーの処理
			Vector3 pos = m_nowMovePos;
			// The limit is 3.5 units while m_enableMovePos is set and 5 otherwise. Beyond it the
			// enemy heads for the origin at speed 1.5; inside it the destination is its own
			// position.
			pos.y = 0;
			float toLen = pos.sqrMagnitude;
			float maxRange = (m_enableMovePos) ? 3.5f : 5.0f;
			if (toLen > maxRange*maxRange) {
				m_movePos = default(Vector3);
				m_enableMovePos = true;
				m_moveRange = 0.0f;
				m_moveRangeErrorRange = 0.05f;
				UpdateMoveSpeed(1.5f, false);
			} else {
				m_movePos = m_nowMovePos;
				m_moveRangeErrorRange = 0.05f;
			}
		}

		// Movement and the idle clip run on every idle frame, and PlayNormalAction reads the
		// m_moveType that UpdateMove has just set.
		UpdateMove();
		PlayNormalAction(0.2f);

		// 死亡判定
		if( isDeath && m_actTime > 0.5f && !m_callDeathEvent )
		{
			// Death is reported once, after the dead character has been idle for more than 0.5 s
			// of m_actTime.
			BattleManager.AddEventCharaDeath(m_charaId);
			m_callDeathEvent = true;
		}
	}

	//
	private void ChangeState( Action _act, STATE _nextState )
	{
		// Every state change restarts m_actTime, which MOVE uses for its 3 s limit and
		// UpdateFreeMove for its death delay.
		m_actState = _nextState;
		m_actTime = 0.0f;

		switch ( m_actState )
		{
		//!< アクション
		case STATE.ACT:
			// Actions without command data (reactions, moves and free motions) change state here
			// with no side effects; Update chooses their clips.
			if ( _act.cmdData != null )
			{
				if (_act.cmdData.charaBtlCmd == null)
				{
					// おそらくスペシャルコマンドで読み込めないファイルを行動させてしまっている。
					ChangeState(_act, STATE.END);
					break;
				}

				PlayAttackEffectStart(_act);

				// コマンド毎にアニメと補間を指定させる
				float fInterpTime = ( _act.cmdData.charaBtlCmd.motActInterp >= 0.0f ) 
				                  ? _act.cmdData.charaBtlCmd.motActInterp : m_attackInterpTime;
				PlayAnime( _act.cmdData.charaBtlCmd.motNameAct[_act.actIndex], fInterpTime, false );

				// アクション中移動速度調整
				UpdateMoveSpeed( 0.5f, false );
			}
			break;

		//!< 溜め
		case STATE.WAIT:
			// The start motion loops only when there is charge time, so WAIT can hold it until
			// waitTime runs out.
			PlayAnime( _act.cmdData.charaBtlCmd.motNameStart, 0.2f, ( _act.waitTime > 0 ) );

			if ( _act.cmdData.charaBtlCmd.playCameraAnime )
			{
				BattleManager.PlayCameraAnime( _act.cmdData.charaBtlCmd.motNameStart, true, transform);
			}
			break;

		//!< 移動
		case STATE.MOVE:
			if ( _act.actType == TYPE.ATTACK ) {
				PlayAttackMove(_act);
			}
			break;

		//!< 移動後のねじれ、戻り（移動モーション終了前の処理）→普通の攻撃なら次はアクション終了
		case STATE.BACK:
			// 何も動きをしなかった場合は必ず呼ぶ
			if ( _act.callHitCount <= 0 ) {
				// If the animation has sent no hit event yet, one is sent here.
				CallHit();
			}

			//モーション終了
			PlayAnime( _act.cmdData.charaBtlCmd.motNameMoveOut, m_attackBackInterpTime, false );
			if ( m_fEndBackOffset != 0 ) {
				m_basePos.z += m_fEndBackOffset;
				Vector3 animeEndPos = m_nowMovePos - m_basePos;
				m_moveDir = Vector3.Normalize(animeEndPos);
				m_fMoveLength = Vector3.Dot(m_moveDir, animeEndPos);
			}
			break;

		//!< アクション終了
		case STATE.END:
			// Uses the default interpolation of 0.2 s.
			PlayNormalAction();
			break;

		default:
			break;
		}
	}

	///!< ステータス. 異常に対応したエフェクトの再生
	private void UpdateSteffEffect()
	{
		// 現在の異常状態を取得（即値便利だからずっと使われてきてるけど嫌い）
		ulong nowFlg = m_steffFlag;

		// 異常状態は定期的に生き返らせる
		bool exist = false;
		// Every existing abnormal effect gets LiveRequest each frame, and exist records whether
		// any slot still holds one.
		foreach( GameObject effect in m_effAbnormal )
		{
			if ( effect != null ) {
				effect.SendMessage( "LiveRequest" );
				exist = true;
			}
		}

		// 異常状態のビット比較でエフェクトの生成・破棄
		ulong chgFlg = m_prevStEffFlg ^ nowFlg;

		// エフェクトが全部消滅（エフェクトの自然減もあり）していたら、全部のエフェクトを再生成させる為に適当な値を与える
		if ( chgFlg == 0 && nowFlg > 0 && !exist ) {
			// If the flags are unchanged but no slot holds an effect, every set bit is treated as
			// new so its effect is created again.
			chgFlg = nowFlg;
		}

		if ( chgFlg > 0 ) {
			// overFlg holds newly set bits. Example: previous 0b00001 and now 0b00100 give changed
			// bits 0b00101 and new bits 0b00100, so slot 2 is created and slot 0 destroyed. Only
			// the low five bits are examined.
			ulong overFlg = nowFlg & chgFlg;
			for( int i=0; i<5; i++ ) {
				ulong bx = (ulong)(1 << i);
				if ( (bx & overFlg) > 0 ) {
					if ( m_effAbnormal[i] != null ) {
						DestroyStAbnormalEffect( i );
					}
					CreateStAbnormalEffect( i, nowFlg );
				} else if( (bx & chgFlg) > 0 && (bx & overFlg) == 0 ) {
					DestroyStAbnormalEffect( i );
				}
			}

		}

		// ガードエフェクト（２つのビットを扱うので、発生場所が別）
		if ( (m_steffFlag & 384ul) != 0 ) {
			if ( m_effGuard == null ) {
				// The 256 bit selects GuardEffName; otherwise the 128 bit gives RedGuardEffName.
				// The effect is not swapped if the bits change while it exists.
				string guardEffectName = ( (m_steffFlag & 256ul) != 0 ) ? GuardEffName : RedGuardEffName;
				m_effGuard = EffectManager.CreateGameObject( guardEffectName, true, transform.position, transform.rotation, transform.position );
				if ( m_effGuard != null ) {
					// The effect is parented to the root of the battle manager's hierarchy and
					// follows this character through SyncTransform, scaled by width but at least
					// 1.
					SyncTransform sync = m_effGuard.AddComponent<SyncTransform>();
					sync.SetConstrain( SyncTransform.Constrain.PosY, true );
					sync.Position = Vector3.zero;
					sync.SyncPosition = transform;
					sync.SyncGlobal = true;
					m_effGuard.transform.parent = BattleManager.GetBattleManagerObject().transform.root;
					// ガードエフェクトの大きさはデフォルトで半径１より小さめになっているため最低値を設定
					float scale = charaWidth;
					if ( scale < 1 ) {
						scale = 1.0f;
					}
					sync.Scale = new Vector3( scale, scale, scale );
				}
			}
		} else if ( m_effGuard != null ) {
			// Looping effects are asked to finish rather than destroyed, and the reference is
			// dropped at once so a new one can be made.
			m_effGuard.SendMessage("LoopEndAndChainEnd");
			m_effGuard = null;
		}

		// リフレクトエフェクト
		if ( (m_steffFlag & 26388279066624ul) != 0 ) {
			if ( m_effReflect == null ) {
				// The 8796093022208 bit selects the attack version; otherwise the magic version is
				// used.
				string reflectEffectName = ((m_steffFlag & 8796093022208ul) != 0) ? ReflectAtkEffName : ReflectMagEffName;
				m_effReflect = EffectManager.CreateGameObject( reflectEffectName, true, transform.position, transform.rotation, transform.position );
				if ( m_effReflect != null ) {
					SyncTransform sync = m_effReflect.AddComponent<SyncTransform>();
					sync.SetConstrain(SyncTransform.Constrain.PosY,true);
					sync.Position = Vector3.zero;
					sync.SyncPosition = transform;
					sync.SyncGlobal = true;
					m_effReflect.transform.parent = BattleManager.GetBattleManagerObject().transform.root;
					// ガードエフェクトの大きさはデフォルトで半径１より小さめになっているため最低値を設定
					float scale = charaWidth;
					if ( scale < 1 ) {
						scale = 1.0f;
					}
					sync.Scale = new Vector3( scale, scale, scale );
				}
			}
		} else if ( m_effReflect != null ) {
			m_effReflect.SendMessage("LoopEndAndChainEnd");
			m_effReflect = null;
		}

		// チャージエフェクト
		if ( m_playAction != null && m_playAction.waitTime > 0 && m_playAction.cmdData.type == GDSBtlCmd.TYPE.SKILL ) {
			//溜め２度目時は、一度入ったら切れるまで一回だけ実行
			if ( m_playAction.chargeCount > m_playAction.chargedCount && m_effChargeUp == null ) {
				// The charge-up effect fires once for each charge that PlayAction added, and only
				// after the previous one has been released.
				m_effChargeUp = BattleManager.PlaySkillInvokeEffect( this, ChargeUpEffName );
				m_playAction.chargedCount++;
			}

			// The plain charge effect lasts while the playing skill still has charge time, and is
			// asked to finish once it has none.
			if ( m_effCharge == null ) {
				// 自前チャージエフェクト：仮なので疑ってかかって下さい
				m_effCharge = EffectManager.CreateGameObject( ChargeEffName, true, transform.position, transform.rotation, transform.position );
				if ( m_effCharge != null ) {
					SyncTransform sync = m_effCharge.AddComponent<SyncTransform>();
					sync.SetConstrain( SyncTransform.Constrain.PosY, true );
					sync.Position = Vector3.zero;
					sync.SyncPosition = transform;
					sync.SyncGlobal = true;
					m_effCharge.transform.parent = BattleManager.GetBattleManagerObject().transform.root;
				}
			}
		} else if ( m_effCharge != null ) {
			m_effCharge.SendMessage("LoopEndAndChainEnd");
			m_effCharge = null;
		}

		// 異常状態の最終更新は変化量の計算だけ
		m_prevStEffFlg = nowFlg;
	}

	// 行動を開始
	public uint PlayAction(GDSBtlCmd.Data _cmdData, BattleChara _trgObj, bool _force)
	{
		// Queues an attack and returns its handle. It returns 0 when there is no command data, or
		// when the request was merged into an earlier charge.
		if ( _cmdData == null ) {
			return 0u;
		}

		// 新規アクションの作成
		Action act = new Action();
		act.actType = TYPE.ATTACK;
		act.cmdData = _cmdData;
		act.trgObj = _trgObj;

		act.actType = TYPE.ATTACK;

		// フィーバー中か
		if ( !BattleManager.IsEnemy( charaId) && BattleManager.IsAttackFever() && _cmdData.type == GDSBtlCmd.TYPE.ATTACK ) {
			act.attackFerver = true;
		// ウェイトはコマンドデータであらかじめ決まっているので、とりあえずここにチャージ値設定を書いておく
		} else if ( _cmdData.type == GDSBtlCmd.TYPE.SKILL && _cmdData.charaBtlCmd != null && _cmdData.charaBtlCmd.motNameStart != null ) {

			// Skill charge time is 0.4 s for staff users and 0.8 s otherwise, rising to 0.8 and
			// 1.5 for skills whose main target is all enemies or a range.
			float waitTime = ( WepCategory == CharaManager.WeaponCategory.Staff ) ? 0.4f : 0.8f;

			GDSBtlCmd.TARGET mainTarget = BattleManager.GetBtlCmd().GetMainTarget(_cmdData);
			if ( mainTarget == GDSBtlCmd.TARGET.ENEMY_ALL || mainTarget == GDSBtlCmd.TARGET.ENEMY_RANGE ) {
				waitTime = ( WepCategory == CharaManager.WeaponCategory.Staff ) ? 0.8f : 1.5f;
				// A repeated area skill adds a charge to the last queued action, or to the playing
				// one while it is still in START or WAIT, up to two extra charges. The first
				// request queues an action, the second and third add charges and return 0, and a
				// fourth queues a new action.
				BattleChara.Action last = m_playAction;
				if ( m_actList.Count > 0 ) {
					last = m_actList.Last.Value;
				}
				if ( last != null && last.cmdData == _cmdData ) {
					if ( (m_playAction != last || m_actState <= BattleChara.STATE.WAIT) ) {
						if ( last.chargeCount < 2 ) {
							last.waitTime = waitTime;
							last.chargeCount++;

							BattleManager.RunCmdInfo info = BattleManager.SearchRunCmdInfo( last.runCmdHdl );
							if ( info != null ) {
								info.chargeCount++;
							}

							return 0u;
						}
					}
				}
			}
			act.waitTime = waitTime;
		}

		m_actHdlCount++;
		act.actHdl = m_actHdlCount;
		// Forced actions jump the queue, and later forced actions go in front of earlier ones.
		if ( _force ) {
			act.forceRunAction = true;
			m_actList.AddFirst(act);
		} else {
			m_actList.AddLast(act);
		}

		return m_actHdlCount;
	}

	public uint PlayFreeAction( string _motName, bool _force=true, float _interpTime=0.5f )
	{
		// While the motion lock is set, free motions are refused with handle 0.
		if ( m_is_motion_lock ) {
			return 0u;
		}

		// アクションの設定
		Action act = new Action();
		act.freeActName = _motName;
		act.actType = TYPE.FREE;
		act.motInterpTime = _interpTime;

		// 行動開始の登録
		m_actHdlCount++;
		act.actHdl = m_actHdlCount;
		if ( _force ) {
			act.forceRunAction = true;
			m_actList.AddFirst(act);
		} else {
			m_actList.AddLast(act);
		}

		return m_actHdlCount;
	}

	//!< 登録済み行動をキャンセルする
	public void ClearAction(bool _force=true)
	{
		// 死亡起因の行動を止めない
		if ( m_is_motion_lock ) {
			return;
		}

		// Cancels the running command of every queued action, empties the queue and stops walking.
		// With _force, the playing action and pending reactions go too and the idle clip is
		// restored; nothing is cleared while the motion lock is set.
		m_enableMovePos = false;

		// 溜め中での制御を考えて先に消化（DEBUG:ヘナチョコ行動管理以外では呼ばない事！）
		foreach ( Action act in m_actList ) {
			BattleManager.CancelRunCmdInfo( act.runCmdHdl, _force );
		}

		// アクションリストを殺す
		m_actList.Clear();
		// 強制終了
		if ( _force ) {
			m_playAction = null;
			// No case in Update handles NONE; the next idle frame sets the state back to START.
			m_actState = STATE.NONE;
			m_reactList.Clear();
			PlayNormalAction(0.0f);	// 終了したので呼び出し
		}
	}

	//!< アクション開始最初に呼ぶ
	public void SetEnableMotionCancel(bool _flag)
	{
		if ( m_playAction != null ) {
			m_playAction.enableMotionCancel = true;
		}
	}

	//!< アクション開始はちょっと待って
	public void SetActionDelay(float _time)
	{
		// Applies to the last queued action, which is the one just queued only if it was added
		// without _force or the queue was otherwise empty.
		if ( m_actList.Last != null ) {
			Action act = m_actList.Last.Value;
			act.delayTime = _time;
		}
	}

	//!< アクション時に利用する機能
	public void SetActionStartFunc(Func<BattleChara, bool> _func)
	{
		// Same targeting rule as SetActionDelay.
		if ( m_actList.Last != null ) {
			Action act = m_actList.Last.Value;
			act.funcStart = _func;
		}
	}
	public void SetActionEndFunc(Func<BattleChara, bool> _func)
	{
		// Same targeting rule as SetActionDelay.
		if ( m_actList.Last != null ) {
			Action act = m_actList.Last.Value;
			act.funcEnd = _func;
		}
	}

	//!< ステータスフラグを返す（0:生きてる, 1:死んでる, 2:勝ってる, 3:ぴより）
	public FLAG GetFlagStatus()
	{
		return m_flagStatus;
	}

	//!< ステータスフラグを設定
	public void SetFlagStatus(FLAG _flagStatus, bool _resetDown = false)
	{
		m_flagStatus = _flagStatus;
		if ( _resetDown ) {
			m_downState = false;
		}
	}

	//!< アニメーションイベントによるヒットフラグ検出
	private void CallHit()
	{
		// Reports a hit for the playing action to BattleManager, with target id 0 when it has no
		// target, and counts it so that entering BACK sends no extra hit.
		MonoBehaviour.print ("CallHitEvent[" + ( ( m_playAction != null ) ? "*" : " " ) + "]\n");
		if ( m_playAction != null ) {
			BattleManager.AddEventHit( m_charaId, ( m_playAction.trgObj != null ) ? m_playAction.trgObj.charaId : (byte)0, m_playAction.runCmdHdl, false );

			m_playAction.callHitCount++;
		}
	}

	private void CallFootSE( CharaMotEvent.FOOT_TYPE _type )
	{
		BattleManager.PlayFootSE(this, _type);
	}

	//!< 戦闘行動（反応行動）（_attackerから_dmgLvのダメージを_guardで_deathで受ける）
	public uint PlayReaction( BattleChara _attackObj, uint _dmgLv, bool _guard, bool _death, bool _break, bool _revival )
	{
		// 新規アクションの作成
		Action act = new Action();
		// Builds a reaction flag and queues it for the next Update, which keeps only the strongest
		// reaction of the frame. Example: _dmgLv 2 with _death gives 2 | 8 | 32 = 42. Only levels
		// 0 to 7 fit in the DAMAGE_LV bits.
		act.trgObj = _attackObj;
		act.reactFlag = _dmgLv;

		if( _revival ) {
			act.reactFlag |= (uint)(REACT_MASK.REVIVAL);
			// Invulnerability starts when the revival is queued, not when it plays.
			m_fRevivalNoDamageTime = 1.0f;//戦線復帰中の時間が１フレーム分ゼロになってました
		}
		if( _dmgLv > 1 ) {
			// 強ダメージ表現
			act.reactFlag |= (uint)(REACT_MASK.DAMAGE_BIG);
		}
		if( _break ) {
			// ブレイク攻撃
			act.reactFlag |= (uint)(REACT_MASK.BREAK);
		}
		if( _guard ) {
			// ガード中表現
			act.reactFlag |= (uint)(REACT_MASK.GUARD);
		}
		if( _death ) {
			// 死亡表現
			act.reactFlag |= (uint)(REACT_MASK.DEATH);
		}
		act.trgObj = _attackObj;
		act.actType = TYPE.REACT ;

		m_actHdlCount++;
		act.actHdl = m_actHdlCount;
		m_reactList.AddLast(act);

		return m_actHdlCount;
	}

	//!< 振動させる
	public void Shake()
	{
		m_gameChara.Shake();
	}

	//!< 移動を開始（攻撃と混合してはいけない）
	public uint PlayMoveAction( Vector3 _vPos, bool _jump, bool _force=true )
	{
		// 新規アクションの作成
		Action act = new Action();
		act.actType = TYPE.MOVE;
		// _jump selects the jump variant through actIndex 1.
		act.actIndex = (uint)(_jump ? 1 : 0);

		// 移動データ調整
		Vector3 animeEndPos = _vPos - m_nowMovePos;
		// Direction and length are stored on the character, not the action, and measured from the
		// position at queue time, so the latest queued move sets them for whichever move runs
		// next. A zero offset gives direction zero and length 0.
		m_moveDir = Vector3.Normalize(animeEndPos);
		m_fMoveLength = Vector3.Dot(animeEndPos, m_moveDir);

		// 行動開始の登録
		m_actHdlCount++;
		act.actHdl = m_actHdlCount;
		if ( _force ) {
			act.forceRunAction = true;
			m_actList.AddFirst(act);
		} else {
			m_actList.AddLast(act);
		}

		return m_actHdlCount;
	}

	//!< 登録されたアクションを取得
	public Action GetAction( uint _actHdl )
	{
		// The playing action is checked first, then the queue from front to back; reactions
		// waiting in the reaction list are not found.
		if ( m_playAction != null && m_playAction.actHdl == _actHdl ) {
			return m_playAction;
		}
		for ( LinkedListNode<Action> act=m_actList.First; act!=null; act=act.Next ) {
			if ( act.Value.actHdl == _actHdl ) {
				return act.Value;
			}
		}
		return null;
	}

	//!< 登録されたアクションが再生中かを返す
	public bool IsPlaying( uint _actHdl )
	{
		if ( m_playAction != null && m_playAction.actHdl == _actHdl ) {
			// The playing action counts as finished once m_bEndActCondition is set, which jump
			// moves do from their first frame.
			return ( m_bEndActCondition == false );
		}
		for ( LinkedListNode<Action> act=m_actList.First; act!=null; act=act.Next ) {
			if ( act.Value.actHdl == _actHdl ) {
				return true;
			}
		}
		return false;
	}

	//!< アクション予約中かを返す
	public bool IsReserveAction( bool _withNow=true )
	{
		// 今実行中のアクションを含めて主導権
		if ( m_playAction != null && _withNow && m_playAction.actType != TYPE.REACT ) {
			// A playing reaction is never counted, even with _withNow.
			return true;
		}

		// 先頭のアクションが始動できればOK（ただしターゲット先の状態による）
		LinkedListNode<Action> act = m_actList.First;
		// The queue head counts when commands are enabled; while they are disabled it counts only
		// if forced.
		if ( act != null ) {
			if ( BattleManager.IsEnableCommand() == false ) {
				if ( act.Value.forceRunAction ) {
					return true;
				}
			} else {
				// ターゲット行動制御を行ってないので始動できるのに始動しない問題発生中。
				// 強制攻撃以外はキャンセルしているので、リストに残っている時点で実行できると考えて良い。
				return true;
			}
		}

		return false;
	}

	//!< 攻撃モーションに入ってから最初で呼ぶ
	private void PlayAttackEffectStart(Action _act)
	{
		// Runs at most once per action, because it can be reached from START, PlayAttackMove, WAIT
		// and ACT.
		if ( _act.playAttackStartEffect == false ) {

			// ボイス
			GDSBtlCmd.Data cmdData = _act.cmdData;
			if( cmdData != null && !BattleManager.IsEnemy(charaId) )
			{
				VoiceId voicId = VoiceId.None;
				float voiceDelay = 0.3f;
				
				if((cmdData.type == GDSBtlCmd.TYPE.ATTACK) ||
					(cmdData.type == GDSBtlCmd.TYPE.SKILL))
				{
					// Ally voices: attacks and skills use Attack, or AttackLast from motion index
					// 2 on; special commands and the two guard-break skills use Skill; items use
					// Item with a 0.6 s delay instead of 0.3 s.
					if ( _act.actIndex >= 2 )
					{
						voicId = VoiceId.AttackLast;
					}
					else
					{
						voicId = VoiceId.Attack;
					}
				}
				else if((cmdData.type == GDSBtlCmd.TYPE.SPECIAL) ||
					(cmdData.cmdId == DEF_BTL_CMD_DEF.SKILL_GUARD_BREAK) || (cmdData.cmdId == DEF_BTL_CMD_DEF.SKILL_RED_GUARD_BREAK))
				{
					voicId = VoiceId.Skill;
				}
				else if(cmdData.type == GDSBtlCmd.TYPE.ITEM)
				{
					voicId = VoiceId.Item;
					voiceDelay = 0.6f;
				}

				// ボイス読み込みが終わるので、ちょっと遅延時間つける(発声モーション対応)
				if (voicId != VoiceId.None)
				{
					PlayBattleVoice(voicId, voiceDelay);
				}
			}
				
			BattleManager.PlayEffectStart( this, _act.trgObj, _act.runCmdHdl );

			_act.playAttackStartEffect = true;
		}
	}

	// ボイス再生リクエストを出す
	public void PlayBattleVoice(VoiceId _id, float _delay = 0.3f)
	{
		m_playVoiceId = _id;
		m_playVoiceTime = _delay;
	}
	
	//!< ゲームキャラの子を探す
	public Transform SearchChild( String _name )
	{
		return m_gameChara.SearchChild(_name);
	}

	#region 視覚的ステータス異常の生成、存続、終了関数の集まり
	private void CreateStAbnormalEffect( int _index, ulong _nowFlg )
	{
		// Needs OnCreatedSkeleton to have run; without the anchor nothing is created. Slot 4
		// follows the eye bone, slot 2 follows the waist and is scaled by half the character
		// height, and the others follow the effect anchor.
		if ( m_effAbnormalTransform == null ) {
			return;
		}

		m_effAbnormal[_index] = EffectManager.CreateGameObject( AbnormalEffName[_index], Vector3.zero, new Quaternion(), Vector3.zero );
		if ( m_effAbnormal != null && m_effAbnormal[_index] != null ) {
			Transform sync = null;
			if ( _index == 4 ) {
				sync = m_eyeTransform;
			} else if ( _index == 2 ) {
				sync = m_waistTransform;
			} else {
				sync = m_effAbnormalTransform;
			}
			SyncTransform sc = m_effAbnormal[_index].AddComponent<SyncTransform>();
			sc.Position = Vector3.zero;

			// 頭に同期
			if ( sync == m_headTransform ) {
				// ステータス異常が上昇状態（黄色）なら胸の前に配置
				if ( ( (1L << _index) & 16L ) > 0 ) {

					// プレイヤーキャラの場合はキャラクターの頭を中心に配置
					if ( BattleManager.IsEnemy(charaId) == false ) {
						sync = m_headTransform;
						sc.Position = Vector3.zero;

					// 敵はポジションエフェクトに合わせて縮尺を調整
					} else {
						sc.Position = Vector3.forward * 0.75f;
					}
				// とりあえず頭の上
				} else {
					sc.Position = Vector3.up * 0.75f;
				}
			}
			sc.SyncPosition = sync;
			sc.SyncGlobal = true;
			float scale = (_index != 2) ? 1.0f : charaHeight / 2.0f;
			sc.Scale = Vector3.one * Mathf.Abs( scale );
			m_effAbnormal[_index].transform.parent = BattleManager.GetBattleManagerObject().transform.root;
			m_effAbnormal[_index].transform.localRotation = Quaternion.identity;
		}
	}

	public void DestroyStAbnormalEffect( int _index )
	{
		if ( m_effAbnormal[_index] != null ) {
			// Asks the effect to finish and frees the slot, leaving m_steffFlag unchanged. If
			// every slot ends up empty while bits remain set, UpdateSteffEffect recreates the
			// effects.
			Debug.Log("BattleChara Destroy StAbEffect :" + (BattleCharaData.STEFF)(1<<_index));
			//Effect[m_charaId]AbStEffをFade
			m_effAbnormal[_index].SendMessage("LoopEndAndChainEnd");
			m_effAbnormal[_index] = null;
		}
	}

	public void DestroyStAbnormalEffectAll()
	{
		// Clears every status bit as well as the slots, so the next UpdateSteffEffect sees all
		// bits as removed.
		m_steffFlag = 0;
		for( int i=0; i<m_effAbnormal.Length; i++ ) {
			DestroyStAbnormalEffect( i );
		}
	}

	#endregion

	//!< 指定の表情アニメを再生する
	public bool PlayFaceAnime( GameCharaLogic.FaceType _faceType )
	{
		return m_gameChara.PlayFaceAnime( _faceType );
	}

	public void PlayNextSkillTelop()
	{
		// Reads the playing action's command, so an action must be in progress.
		BattleManager.PlayPopupSkillName( m_playAction.cmdData, 1, false );
	}
}
