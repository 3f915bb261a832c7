/*
 * Holds the player's saved game state and the rules for changing it. That covers a party of up to
 * three character statuses, money and fairy coins, stamina, map position, riding, the equipment
 * handles kept for each job, grand boss tickets, craft counts, princess and town popularity
 * progress, plus several small nested record types. Most scalar fields sit in Crypt wrapper types
 * and are reached through properties that read or write their Value. Equipment, skills and
 * abilities pass from inventory handles in EquipHandleList, chosen by PlayerStatus.CurJobIndex,
 * into PlayerStatus through SetEquip, SetSkill and SetAbility, so the current job must be set
 * before those calls. Save writes everything under the "[PlayerData]" tag; Load rebuilds the party
 * first and then reads the same keys back, while PreLoad reads only FairyPieceMax.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Crypt;
using Common;
using Net;

public class GDDPlayerData {

	// パーティ最大人数
	public const int PARTY_MAX_NUM = 3;

	// スタミナ最大値
	public const int STAMINA_MAX = (100 * 100);

	// 人気レベル最大値
	public const uint POPULAR_LV_MAX = 99;

	// フェアリーコイン最大値
	public const int FAIRY_COIN_NUM_MAX = 999999;

	// かめレース獲得賞金最大値
	public const byte TURTLE_CLEAR_MAX = 10;

	// お金最大値
	public const int MONEY_MAX = ( 9999999 );
	/// <summary>
	/// The display cap used by MoneyNum when reading. It has the same value as MONEY_MAX, which the
	/// Money setter uses to clamp on writing.
	/// </summary>
	public const int MONEY_NUM_MAX = 9999999; // 表示用

	// 黒い噂のリセット時刻
	public const byte GEABOSS_RESET_TIME = 4;
	//
	// 拡張バッグ
	public enum BAG_EXTEND {
		/// <summary>
		/// Each member indexes one entry of CBagExtendInfo.extend. Save and Load write the entries
		/// under the keys "[0][BagExtend]" to "[3][BagExtend]".
		/// </summary>
		NORMAL = 0, // ノーマル
		EQUIP , // 装備
		BANK_NORMAL, // 銀行ノーマル
		BANK_EQUIP , // 銀行装備
		
		/// <summary>
		/// Count of real members, not a bag. Save, Load and ResetBagExtend use it as the loop bound
		/// over the four-entry extend array, so any member added before NUM needs that array
		/// enlarged too.
		/// </summary>
		NUM, // 有効数字の数
	}


	// ジョブのレベルCAP
	public static readonly byte[] JOB_LV_CAPS = { 35, 50 }; // BARに転職できるレベル、BARに教えを乞うことができるレベル。

	// キャラステータスの連番
	private static Crypt.cuint sm_seq_no = new Crypt.cuint( 0 );

	/// <summary>
	/// Scans every LvData in the princess config and returns the smallest and largest flv as a
	/// level cap. With an empty list the int sentinels pass through the byte casts unchanged by the
	/// loop, which in the default unchecked context gives 255 and 0.
	/// </summary>
	public static GDDCharaStatus.LevelCap GetPrincessLvCap( int _idx = 0 ) {
		int	min_lv	= int.MaxValue;
		int	max_lv	= int.MinValue;
		foreach( GDSPrincessConfig.LvData lv_data in GameDataManager.PrincessConfig.LvDataList ) {
			min_lv	= Mathf.Min( min_lv , lv_data.flv );
			max_lv	= Mathf.Max( max_lv , lv_data.flv );
		}
		return new GDDCharaStatus.LevelCap( (byte)min_lv , (byte)max_lv );
	}

#region CryptMember

	//
	// Cryptメンバ宣言
	//
	// Cryptメンバ変数
	private Crypt.cuint c_monthly_using_expense = new Crypt.cuint( 0 ); // 一ヶ月に使用する料金
	/// <summary>
	/// Number of filled party slots, from 0 to PARTY_MAX_NUM. AddPartyMember and RemovePartyMember
	/// keep slots 0 to PartyNum-1 packed with no gaps.
	/// </summary>
	private Crypt.cint 	c_party_num = new Crypt.cint( 0 );		// パーティ数
	private Crypt.cint 	c_money = new Crypt.cint( 0 );			// 所持金
	/// <summary>
	/// Stamina is kept scaled by 100, so STAMINA_MAX (10000) means 100 displayed points.
	/// IsEnableStaminaPoint, IsUsageStamina and UseStamina multiply displayed points by 100, or by
	/// 75 when riding, before comparing or subtracting.
	/// </summary>
	private Crypt.cint	c_stamina_point = new Crypt.cint( STAMINA_MAX );	// スタミナポイント
	/// <summary>
	/// One bit per job index, set by SetJobChanged and tested by IsJobChanged. A ushort leaves room
	/// for job indices 0 to 15.
	/// </summary>
	private Crypt.cushort c_job_changed_flag = new Crypt.cushort( 0 );// 過去にジョブが変更されているか(bit演算)
	private Crypt.cint	c_skill_chip = new Crypt.cint( 0 );		// スキルチップ数
	/// <summary>
	/// Starts at 1; Load also turns a stored 0 into 1, so code reading StoneLv can expect at least
	/// 1.
	/// </summary>
	private Crypt.cbyte	c_stone_lv = new Crypt.cbyte( 1 );			// 育成時に使うエネルギー源（やる気石）のレベル
	private Crypt.cint	c_lucky_power = new Crypt.cint( 0 );		// ラッキーパワー
	// 現在位置情報
	private Crypt.cuint		c_cur_field_id = new Crypt.cuint( 0 );		// 現在位置情報：フィールドID
	private Crypt.cuint		c_cur_map_id = new Crypt.cuint( 0 );		// 現在位置情報：マップID
	private Crypt.cstring	c_cur_map_point = new Crypt.cstring( string.Empty );	// 現在位置情報：マップ移動ポイント名
	/// <summary>
	/// Starts at -1 and is cast back and forth to GDSTownConfig.SPOT_TYPE by CurTownSpot.
	/// </summary>
	private Crypt.cint		c_cur_town_spot = new Crypt.cint( -1 );	// 現在位置情報：街のスポット
	// 最新の街に戻る時の位置情報
	private Crypt.cuint		c_last_town_id = new Crypt.cuint( 0 );		// 現在位置情報：フィールドID
	private Crypt.cstring	c_last_town_point = new Crypt.cstring( string.Empty );	// 現在位置情報：マップ移動ポイント名
	private Crypt.cbool		c_is_jump_spot = new Crypt.cbool( false );
	//
	private	Crypt.cuint		c_mount_item = new Crypt.cuint( 0 );		// 騎乗しているかもしれないマウントID
	/// <summary>
	/// Stored as an int. IsRide treats any nonzero value as riding, and riding gives the 25%
	/// stamina discount in IsEnableStaminaPoint, IsUsageStamina and UseStamina.
	/// </summary>
	private	Crypt.cint		c_ride_object_type = new Crypt.cint( 0 );	// 騎乗している物（ライドステータスの宣言のGDSRideConfig.RideType）

	// ダンジョン
	private	Crypt.cint			c_cur_dug_type = new Crypt.cint( 0 );		// 進入中のダンジョンに定義しているDungeonType
	/// <summary>
	/// Starts with three entries, but SetPreWinEnemy replaces the whole array with one as long as
	/// its input, so the length is not fixed.
	/// </summary>
	private Crypt.cArray<Crypt.cuint, uint> c_btl_pre_win_enemu_party = new Crypt.cArray<Crypt.cuint, uint>( 3 );	// バトル前に入手したパーティー

	// バトル
	private Crypt.cint 	c_btl_result = new Crypt.cint( 0 );		// バトルの結果
	private Crypt.cint 	c_btl_fever_gauge = new Crypt.cint( 0 );	// バトルのフィーバーゲージ
	/// <summary>
	/// Starts at GDSEncountConfig.INVALID_RAND_SEED until a seed is set through BattleEncountSeed
	/// or restored by Load.
	/// </summary>
	private Crypt.cint 	c_btl_encount_seed = new Crypt.cint( GDSEncountConfig.INVALID_RAND_SEED );	// バトルエンカウント：シード
	//
	private Crypt.cint 	c_btl_boss_defeat = new Crypt.cint( 0 );	// バトル：ボス討伐数
	/// <summary>
	/// Raised by one in AddBattleWinNum and saved under "[BattleData][WinNum]".
	/// </summary>
	private Crypt.cint 	c_btl_count = new Crypt.cint( 0 );			// バトル：勝利数
	private Crypt.cbool 	c_is_now_floor_escape_btl = new Crypt.cbool( false );	// 現在のフロアバトルは(Rチーム調)逃走バトルフラグ

	//クラフト
	private Dictionary<int, Crypt.cint>	c_make_product_num = new Dictionary<int, Crypt.cint>();	// 錬金したレシピとその数
	/// <summary>
	/// Running total that AddCompoMakeNum raises and ClearCompoMakeNum sets back to 0.
	/// </summary>
	private Crypt.cint 					c_make_compo_num = new Crypt.cint( 0 );	// 錬金した合成素材の数

	// プリンセスライフ
	private Dictionary<uint, PrincessStatus>	m_princessList = new Dictionary<uint, PrincessStatus>();
	/// <summary>
	/// Used by GetPrincessStatus when it is called with id 0; a value of 0 here means no princess
	/// is selected, and that call then returns null.
	/// </summary>
	private Crypt.cuint							c_princess_id = new Crypt.cuint( 0 ); // 現在選択IDプリンセスライフ：プリンセスID

	//来店・コンパ
	private Crypt.cint 						c_now_menu_state = new Crypt.cint( 0 );	// 現在のメニュー状態
	// 町の人気情報
	private Dictionary<uint, Popular>	m_popularList = new Dictionary<uint, Popular>();

	// 町NPC情報 key:mapID
	private Dictionary<uint, Crypt.cArray<Crypt.cuint, uint>> m_npcList = new Dictionary<uint, Crypt.cArray<Crypt.cuint, uint>>();

	// 精霊コイン
	private CFairyCoinInfo	m_fairy_coin_info = new CFairyCoinInfo();

	// 拡張バッグ
	private CBagExtendInfo	m_bag_extend_info = new CBagExtendInfo();

	// 最大保持数
	private	Crypt.cuint		m_fariy_piece_max = new Crypt.cuint( 1500 );

	// ステータスカード
	private Crypt.cint		m_status_card = new Crypt.cint( 0 );

	// 招待コード
	private Crypt.cstring	c_invite_code = new Crypt.cstring( string.Empty );

	// かめレース
	private TurtleRace		m_turtle_race = new TurtleRace();
	/// <summary>
	/// Kept at TURTLE_CLEAR_MAX or below by the TurtleClearNum setter.
	/// </summary>
	private Crypt.cbyte		m_turtle_clear_num = new Crypt.cbyte( 0 );	// クリア数（10回で終了）

	// 進行中のレベルアップ
	private LevelUpStatus	m_progress_lavelup_status = new LevelUpStatus();

	// ロットリドーマ景品
	private CLotPrizeInfo	m_lot_prize_info = new CLotPrizeInfo();

	// チャットの最終日時
	private Dictionary<Crypt.cstring, Crypt.clong>	m_chat_last_date = new Dictionary<Crypt.cstring, Crypt.clong>();

	// ヘルムを非表示(固定メッセージ表示)にするかどうか
	private Crypt.cbool			c_is_hide_helm = new Crypt.cbool( false );

	//＊ダンジョン攻略禁止時間
	private Dictionary<uint, DungeonLockInfo>	m_dug_lock_list = new Dictionary<uint, DungeonLockInfo>();

	// ダンジョンBGM強制スキップフラグ（ランダムエンカウントで入ったダンジョンBGMをボスではスキップする）
	private bool	m_is_skip_dungeon_bgm = false;

	//エネミー討伐数
	private Dictionary<uint, Crypt.cuint> m_enemy_hunt_num = new Dictionary<uint, Crypt.cuint>();

	// ワールドシャッフル
	private ApiCommonData.WorldShuffleInfo m_world_shuffle_info;

	// 黒い噂
	private List<GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo>	m_grand_boss_ticket_list	= new List<GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo>();

	/// <summary>
	/// Holds the CRC32 of each known ticket seed. SetGrandBossTicketList compares incoming tickets
	/// against these keys to decide whether any ticket is new.
	/// </summary>
	private List<Crypt.cuint>													m_grand_boss_ticket_key_list= new List<Crypt.cuint>();
	/// <summary>
	/// Set by SetGrandBossTicketList when an incoming seed's key is not in the previous key list;
	/// cleared by ClearGrandBossTicketList, by UseGrandBossTicket and at the start of each
	/// SetGrandBossTicketList.
	/// </summary>
	private Crypt.cbool															m_is_exist_new_grand_boss_ticket = new Crypt.cbool( false );
	/// <summary>
	/// Ticks of the last ticket list receipt. It starts at DateTime.MinValue, so the first
	/// IsNeedClearGrandBossTicket check measures from the minimum date.
	/// </summary>
	private Crypt.clong															m_grand_boss_ticket_last_recive_time = new Crypt.clong( DateTime.MinValue.Ticks );
	/// <summary>
	/// Raised by one for each successful UseGrandBossTicket and persisted as a byte in Save and
	/// Load.
	/// </summary>
	private	Crypt.cbyte															m_use_grand_boss_ticket_today = new Crypt.cbyte( 0 );	// 本日餌を使用した回数
	//
	//クエスト
	private 			Crypt.cuint				c_story_comp_num = new Crypt.cuint( 0 );	// クエスト完了数
#endregion CryptMember

#region StandardParam

	// プレイヤーステータスインデックスは 0 自体が Player を表す
	private GDDCharaStatus[]	m_partyStatus = new GDDCharaStatus[ PARTY_MAX_NUM ];
	/// <summary>
	/// Pool of companion statuses for grand boss battles, sized by SetupGrandBossPartyStatus and
	/// filled one entry at a time by SetGrandBossPartyStatus.
	/// </summary>
	private GDDCharaStatus[]	m_btlGrandBossPartyStatus;
	/// <summary>
	/// Two entries per phase; entries 2p and 2p+1 are indices into the pool above for phase p's two
	/// companions.
	/// </summary>
	private uint[]				m_btlGrandBossPhasePartyStatusIndex;

	//
	// ボス出現
	private bool				m_appear_grand_boss_flg		= false;
	/// <summary>
	/// Saved and loaded under "[GrandBoss][ObjID]".
	/// </summary>
	private int					m_grand_boss_obj_id;

	//前回グランドボス討伐済みかどうか
	private bool	m_is_prev_grandboss_win;
	//現在のグランドボス討伐済みかどうか
	private bool	m_is_grandboss_win;

	// スタミナ進行情報
	private DateTime							m_stamina_heal_time	= DateTime.MinValue;

	// 装備情報
	private EquipHandle[]						m_equipHandle = new EquipHandle[ 4 ];

	// スタミナを調整するのはネットワークで通信している場合
	private bool								m_is_stamina_network = false;

	// 進行中のバトルエンカウント情報
	private ApiCommonData.BattleEncounterInfo	m_progress_btl_encount_info;

	//＊街で採取した情報（同じマップでエンカウントするとき用）
	private GatherEncountInfo	m_gather_encount = new GatherEncountInfo();
	//＊街で宝箱を見つけた情報（同じマップでエンカウントするとき用）
	private TrBoxEncountInfo	m_treasure_box_encount = new TrBoxEncountInfo();

	//＊BAR報酬情報
	private BarStoredAction.HireExpInfo m_bar_reward;

	// ワールドシャッフルのイベント起動が発生した時間
	private DateTime m_prev_world_shuffle_time = DateTime.Now;

	// バトルの再開フラグ（街のジャンプポイントから飛んできたときに再度バトルシーンへ遷移させるために使用する）
	private bool	m_resume_battle	= false;

	// 前回ログインした時間
	private DateTime m_prev_play_date = DateTime.Now;

	//-----------

	// ランキング情報
	private RankingParam	m_ranking_param	= new RankingParam();

	// 報酬情報
	private RewardInfo	m_reward	= new RewardInfo();

	// 自動移動ポイント
	private uint		m_auto_dest_point = 0;

	/// <summary>
	/// Ticks of the last SNS share reward. A value of 0 makes IsShareBenefit report the benefit as
	/// available.
	/// </summary>
	private Crypt.clong m_sns_share_last_recive_time = new Crypt.clong( DateTime.MinValue.Ticks );	//最後にsns共有を受け取った時間

	/// <summary>
	/// Persisted as a string under "[GDKEY]" and exposed as ServerGDKey.
	/// </summary>
	private Crypt.cstring	c_gdkey = new Crypt.cstring( string.Empty );	// gameDBでのユーザー設定したロット景品のリスト取得用key

	//＊最初にお城に来たかどうか
	private bool m_first_visited_castle;
	private bool m_get_out_castle;//＊お城を出たかどうか

	//＊ワールドシャッフルの次回発生時間
	private DateTime m_world_shuffle_remine_time	= DateTime.Now;

	// ヴロンドラゴンダンジョンが発見されているか
	private Crypt.cbool m_vron_dungeon_flg = new Crypt.cbool( false );


#endregion StandardParam

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public GDDPlayerData() {
		// Fills every slot, not just the first PartyNum. CreateCharaStatus skips keys already held
		// by earlier slots, so each slot gets a distinct key.
		for ( int i = 0; i < PARTY_MAX_NUM; ++i ) {
			PartyStatus[ i ] = CreateCharaStatus();
		}
		// Slot 0 is the player; PlayerStatus and many methods read index 0 directly.
		PartyStatus[ 0 ].PartyCharaType = GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER;
		// One EquipHandle per job index. CurEquipHandle picks one of these four by
		// PlayerStatus.CurJobIndex.
		for ( int i = 0; i < 4; ++i ) {
			EquipHandleList[ i ] = new EquipHandle();
		}
		// An auto-property has no field initialiser here, so the constructor sets the start value.
		RankingTargetEndTime = DateTime.MinValue;
	}

//
// プロパティ
//
#region GetSet
	public int m_stamina_point {
		// Raw stamina in units scaled by 100, read and written by the stamina methods below
		// without any clamp.
		get {	return c_stamina_point.Value; }
		set {	c_stamina_point.Value = value; }
	}

	// 
	public bool VronDungeonFlag {
		get { return m_vron_dungeon_flg.Value; }
		set { m_vron_dungeon_flg.Value = value; }
	}

#region VariousGetSet
	/// <summary>
	///  月に使用する料金
	/// </summary>
	public uint MonthlyUsingExpense {
		get {	return c_monthly_using_expense.Value;	}
		set {	c_monthly_using_expense.Value = value;	}
	}

	/// <summary>
	/// パーティ数
	/// </summary>
	public int PartyNum {
		get {	return c_party_num.Value;	}
		set {	c_party_num.Value = value;	}
	}

	/// <summary>
	/// パーティアクセサ
	/// </summary>
	public GDDCharaStatus[] PartyStatus   { get { return m_partyStatus; 		} }

	/// <summary>
	/// プレイヤーアクセサ(「自分の情報を取りたい」と思った時にコレを使ってください)
	/// </summary>
	public GDDCharaStatus PlayerStatus { get { return m_partyStatus[0]; 		} }

	/// <summary>
	/// グランドボスのパーティステータスコンテナ
	/// </summary>
	public GDDCharaStatus[] BtlGrandBossPartyStatus {
		get {	return m_btlGrandBossPartyStatus;	}
		set {	m_btlGrandBossPartyStatus = value;	}
	}

	/// <summary>
	/// グランドボスのフェイズ毎のパーティステータスインデックス( BtlGrandBossPartyStatus とセットでお使いください)
	/// </summary>
	public uint[] BtlGrandBossPhasePartyStatusIndex	{
		get {	return m_btlGrandBossPhasePartyStatusIndex;	}
		set {	m_btlGrandBossPhasePartyStatusIndex = value;	}
	}
	//
#endregion VariousGetSet

	//
#region GrabdBossPartyStatusFunction
	//
	/// <summary>
	///  グランドボスのインデックスをもとにパーティステータスを取得
	/// </summary>
	/// <param name="_phase"></param>
	/// <returns></returns>
	public GDDCharaStatus[] GetGrandBossPartyStatus( uint _phase ) {
		// Returns null until SetupGrandBossPartyStatus has allocated both arrays.
		if ( this.m_btlGrandBossPartyStatus == null || this.m_btlGrandBossPhasePartyStatusIndex == null ) {
			return null;
		}
		// The index table holds two entries per phase, so the phase count is half its length; for
		// example, with 16 entries the valid phases are 0 to 7.
		if ( _phase >= this.m_btlGrandBossPhasePartyStatusIndex.Length / 2 ) {
			return null;
		}
		// Builds a fresh three-slot table: the player first, then the two pool entries that the
		// phase maps to. For phase 1 these are pool[index[2]] and pool[index[3]]. An entry is null
		// if SetGrandBossPartyStatus was never called for that pool index.
		GDDCharaStatus[] unit_status_tbl = new GDDCharaStatus[ 3 ];
		unit_status_tbl[0]	= this.PlayerStatus;
		unit_status_tbl[1]	= this.BtlGrandBossPartyStatus[this.m_btlGrandBossPhasePartyStatusIndex[_phase*2 + 0]];
		unit_status_tbl[2]	= this.BtlGrandBossPartyStatus[this.m_btlGrandBossPhasePartyStatusIndex[_phase*2 + 1]];
		return unit_status_tbl;
	}

	/// <summary>
	///  グランドボスのパーティステータスを生成
	/// </summary>
	/// <param name="n"></param>
	public void SetupGrandBossPartyStatus( uint _partyNum = 8, uint _phaseNum = 8 ) {
		// Replaces any previous pool and index table, dropping earlier SetGrandBossPartyStatus and
		// SetGrandBossPartysPhaseIndex results.
		this.m_btlGrandBossPartyStatus = new GDDCharaStatus[ _partyNum ];
		this.m_btlGrandBossPhasePartyStatusIndex = new uint[ _phaseNum * 2 ];
		// Writes i at positions i and i+_phaseNum, so it requires _partyNum <= _phaseNum to stay
		// inside the 2*_phaseNum table. With the defaults (8, 8) the 16 entries read 0..7, 0..7,
		// which pairs phase 0 with pool (0,1), phase 3 with (6,7) and phase 4 with (0,1) again.
		for ( uint i = 0; i < _partyNum; ++i ) {
			this.m_btlGrandBossPhasePartyStatusIndex[i]						= i;
			this.m_btlGrandBossPhasePartyStatusIndex[i + _phaseNum]	= i;
		}
	}

	/// <summary>
	/// グランドボスのパーティステータスに _status を設定する
	/// </summary>
	/// <param name="_index"></param>
	/// <param name="_status"></param>
	public void SetGrandBossPartyStatus( uint _index, GDDCharaStatus _status ) {
		// An unallocated pool or an out-of-range index is ignored without any signal.
		if ( this.m_btlGrandBossPartyStatus == null || _index >= this.m_btlGrandBossPartyStatus.Length ) {
			return;
		}
		this.m_btlGrandBossPartyStatus[_index] = _status;
	}

	/// <summary>
	/// グランドボスのパーティステータスのインデックスを更新する
	/// </summary>
	/// <param name="_index"></param>
	/// <param name="_status"></param>
	public void SetGrandBossPartysPhaseIndex( uint _phase, uint _statusIndex1, uint _statusIndex2 ) {
		if ( this.m_btlGrandBossPartyStatus == null ) {
			return;
		}
		if ( this.m_btlGrandBossPhasePartyStatusIndex == null || _phase >= ( this.m_btlGrandBossPhasePartyStatusIndex.Length / 2 ) ) {
			return;
		}
		// プレイヤーは入れ替えできないので 1 と 2
		if ( _statusIndex1 < this.m_btlGrandBossPartyStatus.Length ) {
			// Each companion index is written only when it addresses an existing pool entry;
			// otherwise that half of the phase keeps its previous mapping.
			this.m_btlGrandBossPhasePartyStatusIndex[_phase * 2 + 0] = _statusIndex1;
		}
		if ( _statusIndex2 < this.m_btlGrandBossPartyStatus.Length ) {
			this.m_btlGrandBossPhasePartyStatusIndex[_phase * 2 + 1] = _statusIndex2;
		}
	}
#endregion GrabdBossPartyStatusFunction
	//


#region GrandBossFunction
	public bool AppearGrandBossFlg { get { return m_appear_grand_boss_flg;	} set { m_appear_grand_boss_flg = value; } }
	public int GrandBossObjID { get { return m_grand_boss_obj_id;	} set { m_grand_boss_obj_id = value; } }


	public bool IsGrandBossWin {
		get {	return m_is_grandboss_win;	}
		set {	m_is_grandboss_win = value;	}
	}
	public bool IsPrevGrandBossWin {
		get {	return m_is_prev_grandboss_win;	}
		set {	m_is_prev_grandboss_win = value;	}
	}
	
	#endregion GrandBossFunction
	
	// お金
	/// <summary>
	///  お金
	/// </summary>
	public int Money {
		get {	return c_money.Value;	}
		set {
			int v;
			// 範囲チェック
			v = value;
			// Clamps to the range 0 to MONEY_MAX before storing. Setting 12,000,000 stores
			// 9,999,999, and setting -5 stores 0.
			if ( v > MONEY_MAX) {
				v = MONEY_MAX;
			} else if ( v < 0 ) {
				v = 0;
			}
			// The achievement update after the store runs on every assignment, including the one
			// made during Load.
			c_money.Value = v;
			//実績解除
			PlayDataManager.AchieveStatus.UpdateAchieve( GDSAchieveConfig.ACHIEVE_PURPOSE.GOLD_POSSESSION, new object[0] );
		}
	}

	/// <summary>
	/// GameManagerでGameDataManager.OutSideParamを使用できないようなので。。
	/// </summary>
	public int MoneyNum {
		get {
			// Clamps the value on the way out only; the stored money is not changed.
			int	v = c_money.Value;
			if ( v > MONEY_NUM_MAX) {
				v = MONEY_NUM_MAX;
			}
			else if (v < 0) {
				v = 0;
			}
			return  v;
		}
	}

	public CFairyCoinInfo	FairyCoinInfo	{
		get {	return	m_fairy_coin_info;	}
	}
	/// <summary>
	/// フェアリーコイン
	/// </summary>
	public int FairyCoin {
		get {
			// Sum of the charge, premium and free buckets with no cap; FairyCoinNum applies the
			// 999999 display cap.
			return m_fairy_coin_info.GetTotal();
		}
	}

	/// <summary>
	/// GameManagerでGameDataManager.OutSideParamを使用できないようなので。。
	/// </summary>
	public int FairyCoinNum {
		get {
			int	v = m_fairy_coin_info.GetTotal();
			if ( v > FAIRY_COIN_NUM_MAX) {
				v = FAIRY_COIN_NUM_MAX;
			}
			return  v;
		}
	}

	/// <summary>
	/// フェアリーコイン消費（優先：無料＞有料＞通常）
	/// </summary>
	/// <param name="_value"></param>
	public void DecFairyCoin(int _value)
	{
		// Takes coins from the free bucket first, then premium, then charge. Example: free 50,
		// premium 30, charge 100 and _value 120 leave free 0, premium 0 and charge 60. When _value
		// exceeds the total, all three reach 0 and the rest is not reported.
		int total = _value;
		int free	= (total > m_fairy_coin_info.free)		? m_fairy_coin_info.free : total;
		m_fairy_coin_info.free	-= free;	total -= free;

		int premium	= (total > m_fairy_coin_info.premium)	? m_fairy_coin_info.premium : total;
		m_fairy_coin_info.premium -= premium;	total -= premium;

		int charge	= (total > m_fairy_coin_info.charge)	? m_fairy_coin_info.charge : total;
		m_fairy_coin_info.charge -= charge;	total -= charge;

	}


	/// <summary>
	/// 無料フェアリーコイン
	/// </summary>
	public int FreeFairyCoin {
		get {
			return m_fairy_coin_info.free;
		}
		set {
			// Stores first, then lowers the value to free_max (300 by default); there is no lower
			// bound.
			m_fairy_coin_info.free = value;

			if ( m_fairy_coin_info.free > m_fairy_coin_info.free_max ) {
				m_fairy_coin_info.free = m_fairy_coin_info.free_max;
			}	
		}

	}

	/// <summary>
	/// 妖精の欠片最大値
	/// </summary>
	public uint FairyPieceMax {
		// Load and PreLoad both reset a stored 0 to 1500.
		get {	return m_fariy_piece_max.Value;	}
		set {	m_fariy_piece_max.Value = value;	}
	}
	/// <summary>
	/// 拡張バッグ情報
	/// </summary>
	public CBagExtendInfo	BagExtendInfo	{
		get {	return m_bag_extend_info;	}
	}

	public int	StatusCard	{
		get {	return m_status_card.Value;		}
		set {	m_status_card.Value = value;	}
	}

	/// <summary>
	/// ロットリドーマ景品リスト
	/// </summary>
	public CLotPrizeInfo	LotPrizeInfo {
		get {	return m_lot_prize_info;	}
		set {	m_lot_prize_info = value;	}
	}

	/// <summary>
	/// 招待コード
	/// </summary>
	public string	InvitationCode {
		get {	return c_invite_code.Value;		}
		set {	c_invite_code.Value = value;	}
	}

	/// <summary>
	/// かめレース情報
	/// </summary>
	public TurtleRace	Turtle	{
		get {	return m_turtle_race;	}
		set {	m_turtle_race = value;	}
	}

	/// <summary>
	/// クリア数（かめレース：町長と話したときに報酬を獲得できて次がかめレースへ移行する）
	/// </summary>
	/// <value></value>
	public byte TurtleClearNum {
		get {	return m_turtle_clear_num.Value;		}
		// Mathf.Min works on ints here, so the value is limited to TURTLE_CLEAR_MAX (10) before
		// the byte cast.
		set {	m_turtle_clear_num.Value = (byte)Mathf.Min( value, TURTLE_CLEAR_MAX );	}
	}

	/// <summary>
	/// 新・レベルアップ状態
	/// </summary>
	public LevelUpStatus ProgLvUpStatus	{
		get {	return m_progress_lavelup_status;	}
		set {	m_progress_lavelup_status = value;	}
	}				
	
#region GetSet Craft
		/// <summary>
		/// クラフト:異金したレシピとその数
		/// </summary>
		public Dictionary<int, Crypt.cint> ProductNum {
			get { return c_make_product_num; }
			set { c_make_product_num = value; }
		}
		//
#endregion GetSet Craft

	// ヘルム
	/// <summary>
	/// ヘルムを非表示(固定メッセージ表示)にするかどうか
	/// </summary>
	public bool IsHideHelm	{
		get {	return c_is_hide_helm.Value;	}
		set {	c_is_hide_helm.Value = value;	}
	}

	/// <summary>
	/// ロック状態の進入禁止ダンジョンマップリスト
	/// </summary>
	public Dictionary<uint, DungeonLockInfo>	DungeonLockList {
		get {	return m_dug_lock_list;	}
		set {	m_dug_lock_list = value;	}
	}

	/// <summary>
	/// ダンジョンBGM強制スキップフラグ（ランダムエンカウントで入ったダンジョンBGMをボスではスキップする）
	/// </summary>
	public bool		IsSkipDungeonBGM	{
		get {	return m_is_skip_dungeon_bgm;		} set {	m_is_skip_dungeon_bgm = value;	}
	}

	// 町EPCリスト
	/// <summary>
	///  町NPCリスト
	/// </summary>
	public Dictionary<uint, Crypt.cArray<Crypt.cuint, uint> > NPCList {
		get {	return m_npcList;	}
		set {	m_npcList = value;	}
	}

	/// <summary>
	/// 討伐した敵情報
	/// </summary>
	public Dictionary<uint, Crypt.cuint>	HuntEnemyNum {
		get {	return m_enemy_hunt_num;		} set {	m_enemy_hunt_num = value;	}
	}

	/// <summary>
	/// スタミナ
	/// </summary>
	public int 	StaminaPoint {
		get {	return m_stamina_point;			}
		set {	m_stamina_point = value;		}
	}

	/// <summary>
	/// スタミナ：回復時間
	/// </summary>
	public DateTime NextStaminaHealTime {
		get {	return m_stamina_heal_time;			}
		set {	m_stamina_heal_time = value;		}
	}

	/// <summary>
	/// スタミナ使用可否
	/// </summary>
	/// <param name="_point"></param>
	public bool 	IsEnableStaminaPoint(int _point, bool _with_ride = false) {
		// Turns displayed points into stored units. A request of 8 points needs 800, or 600 when
		// riding (800*3/4). Because of integer division, 1 point needs 75 when riding.
		int load_stamina = _point * 100;
		// 乗馬時は25％オフ
		if ( _with_ride && IsRide ) {
			load_stamina = load_stamina * 3 / 4;
		}
		return (m_stamina_point >= load_stamina);
	}

	public bool	IsStaminaUpdateForNetwork	{
		get {	return m_is_stamina_network;	}
		set {	m_is_stamina_network = value;	}
	}


	/// <summary>
	/// ジョブ変更状態(過去に一回も変更していないジョブは全て装備されている状態を維持する)
	/// </summary>
	public ushort JobChangedFlag {
		get {	return c_job_changed_flag.Value;					}
		set {	c_job_changed_flag.Value = value;					}
	}	

	/// <summary>
	/// スキルチップ数
	/// </summary>
	public int SkillChip {
		get {	return c_skill_chip.Value;							}
		set {	c_skill_chip.Value = value;							}
	}

	/// <summary>
	/// 育成エネルギー源（やる気石）のレベル
	/// </summary>
	public byte StoneLv {
		get { return c_stone_lv.Value; }
		set { c_stone_lv.Value = value; }
	}

	/// <summary>
	/// ラッキーパワー
	/// </summary>
	public int LuckyPower {
		get { return c_lucky_power.Value; }
		// Clamped to the range 0 to the external lucky_power_max, so IsLuckyPowerMax can only
		// become true by reaching the cap exactly.
		set { c_lucky_power.Value = Mathf.Clamp( value, 0, GameDataManager.OutSideParam.lucky_power_max ); }
	}

	/// <summary>
	/// ラッキーパワーの割合
	/// </summary>
	public float LuckyPowerRate {
		// Float division of the stored value by the external cap; for example, 30 of 120 gives
		// 0.25.
		get { return this.c_lucky_power.Value / ( float ) GameDataManager.OutSideParam.lucky_power_max; }
	}

	/// <summary>
	/// ラッキーパワーが最大値か？
	/// </summary>
	public bool IsLuckyPowerMax {
		get { return ( this.c_lucky_power.Value >= GameDataManager.OutSideParam.lucky_power_max ); }
	}			

	/// <summary>
	/// 現在選択中のプリンセスID
	/// </summary>
	public uint 	PrincessID {
		get {	return c_princess_id.Value;						}
		set {	c_princess_id.Value = value;						}
	}

	//
	/// <summary>
	/// 装備行動
	/// なぜ属性が列挙型じゃない..
	/// </summary>
	/// <param name="_job_id"></param>
	/// <returns></returns>
	public EquipHandle[]		EquipHandleList {
		get {	return m_equipHandle;	}
		set {	m_equipHandle = value;	}
	}

	/// <summary>
	/// 現在の装備.
	/// 
	/// </summary>
	/// <param name="_job_id"></param>
	/// <returns></returns>
	public EquipHandle	CurEquipHandle {
		// Depends on PlayerStatus.CurJobIndex, so after CurJobID changes, every later SetEquip,
		// SetSkill or SetAbility works on the new job's handle.
		get {	return EquipHandleList[ PlayerStatus.CurJobIndex ];	}
	}
	//


	/// <summary>
	/// 現在フィールドID
	/// </summary>
	public uint		CurFieldID {
		get {	return c_cur_field_id.Value;	}
		set {	c_cur_field_id.Value = value;	}
	}

	/// <summary>
	/// 現在マップID
	/// </summary>
	public uint		CurMapID {
		get {	return c_cur_map_id.Value;	}
		set {	c_cur_map_id.Value = value;	}
	}

	/// <summary>
	/// 現在マップ移動ポイント名
	/// </summary>
	public string 		CurMapPoint {
		get {	return c_cur_map_point.Value;	}
		set {	c_cur_map_point.Value = value;	}
	}

	/// <summary>
	/// 現在位置がどこかの町にいるかどうか.
	/// </summary>
	public GDSTownConfig.SPOT_TYPE    	CurTownSpot {
		// The stored int is cast to the enum unchecked, so any saved int comes back as an enum
		// value even if it has no named member.
		get {	return (GDSTownConfig.SPOT_TYPE) c_cur_town_spot.Value;	}
		set {	c_cur_town_spot.Value = (int) value;					}
	}

	//
	/// <summary>
	/// 最新の街あるいはダンジョンの戻り地点(名称変更予定)
	/// 
	/// 
	/// </summary>
	public uint		LastTownID {
		get {	return c_last_town_id.Value;	}
		set {	c_last_town_id.Value = value;	}
	}

	/// <summary>
	/// 最新の街あるいはダンジョンの戻り地点ポイント(名称変更予定)
	/// </summary>
	public string 	LastTownPoint {
		get {	return c_last_town_point.Value;	}
		set {	c_last_town_point.Value = value;	}
	}

	/// <summary>
	///	 ジャンプした先がロードシャッフルでシャッフルされた先かどうか
	/// </summary>
	public bool 		IsJumpSpot {
		get {	return c_is_jump_spot.Value;	}
		set {	c_is_jump_spot.Value = value;	}
	}
	//

	/// <summary>
	/// ワールドシャッフル情報
	/// </summary>
	/// <value></value>
	public ApiCommonData.WorldShuffleInfo WorldShuffleInfo {
		get {
			return m_world_shuffle_info;
		}
		set {
			m_world_shuffle_info = value;
		}
	}


#region GrandBossTicket
	/// <summary>
	/// 黒い噂リスト
	/// </summary>
	public GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo[] GrandBossTicketList
	{
		get {
			// Returns an array snapshot, so callers cannot change the stored list through it.
			return m_grand_boss_ticket_list.ToArray();
		}
	}

	/// <summary>
	/// 黒い噂リスト設定
	/// </summary>
	/// <param name="_ticket_list"></param>
	public void SetGrandBossTicketList( GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo[] _ticket_list )
	{
		// Order matters. The new flag is reset, the stored lists are cleared if the daily reset
		// point has passed, and only then are incoming keys compared with the old ones. After a
		// reset, therefore, any non-empty incoming list counts as new.
		m_is_exist_new_grand_boss_ticket.Value = false;

		// 受取った日が次の4時以降（もしくは黒噂が消えている）かどうか判定する
		if ( IsNeedClearGrandBossTicket ) {
			// Clears both the key list and the ticket list, so the comparison below sees no
			// previous keys.
			ClearGrandBossTicketList();
		}

		// 以前のキーと再度比較する
		if ( _ticket_list != null ) {
			foreach ( GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo info in _ticket_list ) {
				
				// Tickets are matched by the CRC32 of their seed, not by the whole ticket; two
				// tickets with equal seeds count as the same.
				uint add_key = CRC.CRC32( info.info.seed );
				if ( m_grand_boss_ticket_key_list.Exists(delegate( Crypt.cuint x ) { return x.Value == add_key; } ) == false ) {
					m_is_exist_new_grand_boss_ticket.Value = true;
					// One unknown key is enough to raise the flag, so the scan stops there.
					break;
				}
			}
		}


		// The key list is rebuilt from the incoming tickets whether or not they were new; a null
		// input leaves it empty.
		m_grand_boss_ticket_key_list.Clear();
		if ( _ticket_list != null ) {
			foreach ( GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo info in _ticket_list ) {
				uint add_key = CRC.CRC32( info.info.seed );
				m_grand_boss_ticket_key_list.Add( new Crypt.cuint( add_key ) );
			}
		}
		// The ticket list is replaced, not merged, with the new one.
		m_grand_boss_ticket_list.Clear();
		if ( _ticket_list != null ) {
			m_grand_boss_ticket_list.AddRange( _ticket_list );
		}

		// This timestamp is what the next IsNeedClearGrandBossTicket call measures the reset point
		// from.
		m_grand_boss_ticket_last_recive_time.Value = DateTime.Now.Ticks;
	}

	/// <summary>
	/// 黒い噂リストのクリア
	/// </summary>
	public void ClearGrandBossTicketList()
	{
		m_grand_boss_ticket_key_list.Clear();
		m_grand_boss_ticket_list.Clear();
		m_is_exist_new_grand_boss_ticket.Value = false;
	}

	/// <summary>
	/// 黒い噂リストのキーのリストを返す
	/// </summary>
	public uint[] GrandBossTicketKeyList
	{
		get {
			// Unwraps each Crypt value into a plain uint array in list order.
			List<uint>	list = new List<uint>();
			foreach ( Crypt.cuint val in m_grand_boss_ticket_key_list ) {
				list.Add( val.Value );
			}
			return list.ToArray();
		}
		set {
			m_grand_boss_ticket_key_list.Clear();
			// A null assignment leaves the key list empty instead of throwing.
			if ( value != null ) {
				foreach ( uint val in value ) {
					m_grand_boss_ticket_key_list.Add( new Crypt.cuint( val ) );
				}
			}
		}
	}

	/// <summary>
	/// 新しい黒い噂が発生した
	/// </summary>
	public bool IsExistNewGrandBossTicket
	{
		get {
			return m_is_exist_new_grand_boss_ticket.Value;
		}
		set {
			m_is_exist_new_grand_boss_ticket.Value = value;
		}
	}

	/// <summary>
	/// 最後に黒い噂を受け取った時間
	/// </summary>
	public DateTime GrandBossTicketLastReciveTime
	{
		get {
			// The stored ticks are turned back into a DateTime on each read.
			return new DateTime( m_grand_boss_ticket_last_recive_time.Value );
		}
		set {
			m_grand_boss_ticket_last_recive_time.Value = value.Ticks;
		}
	}

	/// <summary>
	/// 本日餌を使用した回数
	/// </summary>
	public byte UseTicketNumToday
	{
		get {
			return m_use_grand_boss_ticket_today.Value;
		}
		set {
			m_use_grand_boss_ticket_today.Value = value;
		}
	}

	/// <summary>
	/// 黒い噂をデータクリアする必要があるか
	/// </summary>
	public bool IsNeedClearGrandBossTicket
	{
		get {
			bool	is_clear = false;
			DateTime last_revive_time = new DateTime( m_grand_boss_ticket_last_recive_time.Value );
			// True once now reaches the point that GDDFlagStatus.ToNextLoginTime derives from the
			// last receive time and GEABOSS_RESET_TIME (4).
			if ( DateTime.Now >= GDDFlagStatus.ToNextLoginTime( last_revive_time, GEABOSS_RESET_TIME ) ) {
				is_clear = true;
			}
			return is_clear;
		}
	}

	/// <summary>
	/// 黒い噂を使用する
	/// </summary>
	/// <param name="_ticket_id"></param>
	public void UseGrandBossTicket( GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo _ticket_info )
	{
		// Finds the first stored ticket whose seed equals the given one. If no seed matches,
		// nothing changes, including the daily use count.
		for ( int i = 0; i < m_grand_boss_ticket_list.Count; ++i ) {
			GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo info = m_grand_boss_ticket_list[i];
			if ( info.info.seed == _ticket_info.info.seed ) {
				// Removes the key built from the same CRC32 that SetGrandBossTicketList used, so
				// the key and ticket lists stay in step.
				m_grand_boss_ticket_key_list.Remove( new Crypt.cuint( CRC.CRC32( _ticket_info.info.seed ) ) );
				m_grand_boss_ticket_list.RemoveAt( i );
				m_is_exist_new_grand_boss_ticket.Value = false;
				// Counts only successful uses. The byte is persisted through Save and Load under
				// "[GrandBoss][UseTicketNum]".
				m_use_grand_boss_ticket_today.Value ++;
				break;
			}
		}
	}
	//

#endregion GrandBossTicket


	/// <summary>
	/// 騎乗情報となる MountItem ID
	/// GDSItemConfig.ImportantInfo information # RideItemInfo => renewal GDSRideConfig = itemID
	/// 
	/// ※こんな機能を追加したくなかったので男らしく「騎乗情報」
	/// </summary>
	public uint MountItem	{
		get {	return c_mount_item.Value; }
		set {	c_mount_item.Value = value;
			// The null check covers calls made before slot 0 holds a status.
			if ( PlayerStatus != null ) {
				PlayerStatus.RideItem = value;
			}
		}
	}

	/// <summary>
	/// 騎乗の種別
	///  .Impl GDSRideConfig.RideType
	/// </summary>
	public GDSRideConfig.RideType RideType {
		get {	return (GDSRideConfig.RideType)c_ride_object_type.Value; }
		set {	c_ride_object_type.Value = (int)value;					}
	}

	/// <summary>
	/// 騎乗フラグ
	/// </summary>
	public bool IsRide {
		// Any nonzero ride type counts as riding. The setter below stores only 1 or 0, so a
		// specific RideType is lost when IsRide is assigned.
		get {	return c_ride_object_type.Value != 0;	} // 0 じゃなかったら騎乗してあげます
		set {	c_ride_object_type.Value = value ? 1:0;	} // デバッグ用
	}

	/// <summary>
	/// 現在選択しているライド情報
	/// GDSItemConfig.ImportantInfo information # GDSRideConfig.RideData information.
	/// </summary>
	/// <returns></returns>
	public GDSItemConfig.ImportantInfo GetRideMountItemInfo() {
		// Looks up the important-item record for MountItem whether or not the player is riding.
		GDSItemConfig.ImportantInfo item_inp = GameDataManager.ItemConfig.SearchImportant( MountItem );
		return item_inp;
	}


	/// <summary>
	/// 現在選択しているライド情報
	/// GDSItemConfig.ImportantInfo information # GDSRideConfig.RideData information.
	/// 
	/// 最低限こういう情報を Data クラスから排出して欲しい..そうすれば人名フィールドの削除が可能、処理関係も完全移籍できるモノのはず
	/// </summary>
	/// <returns></returns>
	public GDSRideConfig.RideData GetRideData() {
		// Unlike GetRideMountItemInfo, this returns null when not riding, even if MountItem is
		// still set.
		if ( IsRide == false ) { return null; }
		return GameDataManager.RideConfig.SearchRideData( MountItem );
	}
	//

	/// <summary>
	/// 選択間のダンジョン情報
	/// </summary>
	public DungeonType	CurDugType	{
		get {	return (DungeonType) c_cur_dug_type.Value;	}
		set {	c_cur_dug_type.Value = (int) value;			}
	}

	/// <summary>
	/// バトルの勝敗
	/// </summary>
	public BattleManager.BattleResult BattleResult {
		get {	return (BattleManager.BattleResult) c_btl_result.Value; }
		set {	c_btl_result.Value = (int) value;			}
	}

	/// <summary>
	/// バトルのフィーバーゲージ
	/// </summary>
	public int	BattleFeverGauge	{
		get {	return c_btl_fever_gauge.Value;	}
		set {	c_btl_fever_gauge.Value = value;	}
	}

	/// <summary>
	/// バトルエンカウントのシード
	/// </summary>
	public int	BattleEncountSeed	{
		get {	return c_btl_encount_seed.Value;	}
		set {	c_btl_encount_seed.Value = value;		}
	}

	/// <summary>
	/// 敗北メッセージ有効フラグ
	/// </summary>
	public bool IsEnableLoseTalk {
		// Not stored in this class; it reads and writes a global bit flag in FlagStatus keyed by
		// GBIT_ENABLE_BTL_LOSE_TALK, with false as the default.
		get { return PlayDataManager.FlagStatus.GetGlobalBitFlagByCRC( DEF_FLAG_CRC.GBIT_ENABLE_BTL_LOSE_TALK, false ); }
		set { PlayDataManager.FlagStatus.SetGlobalBitFlagByCRC( DEF_FLAG_CRC.GBIT_ENABLE_BTL_LOSE_TALK, value ); }
	}

	/// <summary>
	///  現在のフロアーバトルは(Rチーム調)逃走禁止だとか
	/// </summary>
	public bool IsNowFloorEscapeBtl {
		get {	return c_is_now_floor_escape_btl.Value;	}
		set {	c_is_now_floor_escape_btl.Value = value;	}
	}

	/// <summary>
	/// 進行中のバトルエンカウント情報
	/// </summary>
	public ApiCommonData.BattleEncounterInfo ProgressBtlEncountInfo {
		get {	return m_progress_btl_encount_info;		}
		set {	m_progress_btl_encount_info = value;	}
	}

	/// <summary>
	///  採取した情報（同じマップでエンカウントするとき用）
	/// </summary>
	public GatherEncountInfo GatherInfo	{
		get {	return m_gather_encount;	}
		set {	m_gather_encount = value;	}
	}

	/// <summary>
	/// 宝箱を見つけた情報（同じマップでエンカウントするとき用）
	/// </summary>
	public TrBoxEncountInfo TrBoxInfo {
		get {	return m_treasure_box_encount;	}
		set {	m_treasure_box_encount = value;	}
	}

	/// <summary>
	///  BAR報酬情報
	/// </summary>
	public BarStoredAction.HireExpInfo BarReward	{
		get {	return m_bar_reward;	}
		set {	m_bar_reward = value;	}
	}

	/// <summary>
	/// 現在のメニュー状態
	/// </summary>
	public	MENU_STATE	CurMenuState	{
		// Stored as an int through c_now_menu_state, so values outside MENU_STATE come back cast
		// as they were stored.
		get {	return (MENU_STATE)c_now_menu_state.Value;	}
		set {	c_now_menu_state.Value = (int)value;	}
	}

	// メニュー情報
	public enum MENU_STATE {
		/// <summary>
		/// Town screens use the values 1000 to 1020. TOWN_SPOT_BGN below is an alias for
		/// TOWN_CASTLE (1001), FIELD_MAP is 2000 and ALL is 0xFFFF.
		/// </summary>
		UNKNOWN			= 0,
		TOWN_TOP		= 1000,	/// 街の概要 				( coordinates_no : 0 )
		TOWN_CASTLE		= 1001,	/// 城 					( coordinates_no : 102 )
		TOWN_FRIEND		= 1002,	/// 知人 				( coordinates_no : 101 )
		TOWN_QUEST		= 1003,	/// クエスト 				( coordinates_no : 102 )
		TOWN_HOTEL		= 1004,	/// 宿屋 				( coordinates_no : 111 )
		TOWN_BAZAAR		= 1005,	/// バザー				( coordinates_no : 108 )
		TOWN_TURTLE 	= 1006,	/// かめレース			( coordinates_no : 134 )
		TOWN_MUSHROOM	= 1007,	/// なぞの石（キノコ）	( coordinates_no : 130 )
		TOWN_AUCTION	= 1008,	/// お宝市場（競売場）	( coordinates_no : 131 )
		TOWN_RARE_METAL	= 1009,	/// レアメタルマーケット	( coordinates_no : 132 )
		TOWN_PRESENT	= 1010,	/// プレゼント			( coordinates_no : 133 )
		TOWN_DUEL		= 1011,	/// 強さの館				( coordinates_no : 112 )
		TOWN_CASINO		= 1012,	/// カジノ				( coordinates_no : 119 )
		TOWN_FORTUNE	= 1013,	/// 運勢占い				( coordinates_no : 123 )
		TOWN_PRINCESS	= 1014,	/// れいじょうの病室		( coordinates_no : 127 )
		TOWN_JOB		= 1015,	/// 職業					( coordinates_no : 149 )
		TOWN_PREV_LIFE	= 1016,	/// 前世の記憶			( coordinates_no : 148 )
		TOWN_MY_HOME	= 1017,	/// マイホーム（プレゼント）	( coordinates_no : 147 )
		TOWN_GUILD		= 1018,	/// 古の医療士団			( coordinates_no : 146 )
		TOWN_LOT		= 1019,	/// ロットリドーマ図書館		( coordinates_no : 140 )
		TOWN_MANSION	= 1020,	/// マンション 			( coordinates_no : 150 )


		// 街スポット開始番号
		TOWN_SPOT_BGN	= TOWN_CASTLE,
		//
		FIELD_MAP		= 2000,	// フィールド２
		//
		ALL				= 0xFFFF,
	}

	/// <summary>
	/// 前回のワールドシャッフルのイベントが発生した時間
	/// 起動していないかもしれない
	/// </summary>
	public DateTime PrevWorldShuffleTime {
		get { return m_prev_world_shuffle_time; }
		set { m_prev_world_shuffle_time = value; }
	}

	/// <summary>
	/// バトルの再開フラグ
	/// </summary>
	public bool		IsResumeBattle	{
		get { return m_resume_battle;	}
		set { m_resume_battle = value;	}
	}

	/// <summary>
	/// 前回ログインした日時
	/// </summary>
	public DateTime	PrevPlayDate	{
		get { return m_prev_play_date;	}
		// Only Load assigns this value. Save writes the current time instead, so after a load it
		// holds the time of the last save.
		private set { m_prev_play_date = value;	}
	}
#endregion GetSet

#region ChallengeState

	/// <summary>
	/// ランキング情報
	/// </summary>
	public RankingParam	Ranking	{
		get {	return m_ranking_param;	}
		set {	m_ranking_param = value;	}
	}

	/// <summary>
	/// 報酬情報
	/// </summary>
	public RewardInfo	Reward	{
		get { return m_reward;	}
		set {	m_reward = value;	}
	}

	public uint	AutoDestPoint	{
		get {	return m_auto_dest_point;	}
		set {	m_auto_dest_point = value;	}
	}

	public uint AutoMoveRecipeID	{
		get;
		set;
	}
#endregion ChallengeState

#region GetSetQuest

	// クエスト
	/// <summary>
	///  クエスト完了数
	/// </summary>
	public uint StoryClearRewardNum {
		// Integer division by 3 of the completed story count; for example, 7 completions give 2.
		get {	return c_story_comp_num.Value / 3;	}
	}

	public uint PrevStoryCompNum {
		get {	return c_story_comp_num.Value;	}
		set {	c_story_comp_num.Value = value;	}
	}
#endregion GetSetQuest

	/// <summary>
	/// ロットリドーマタグドラゴンに送られるデータベースのキー
	/// </summary>
	public string ServerGDKey {
		get {	return c_gdkey.Value;	}
		set {	c_gdkey.Value = value;	}
	}

	/// <summary>
	/// ランキングのターゲットタイプ
	/// </summary>
	public int RankingTargetType
	{
		get;
		set;
	}

	/// <summary>
	/// ランキングのターゲットの終了時間
	/// </summary>
	public DateTime RankingTargetEndTime
	{
		get;
		set;
	}

	/// <summary>
	/// ランキングのターゲットのスペシャルID配列
	/// </summary>
	public uint[] RankingTargetSPIDs
	{
		get;
		set;
	}

	/// <summary>
	/// ランキングのターゲットのID配列
	/// </summary>
	public uint[] RankingTargetIDs
	{
		get;
		set;
	}

	/// <summary>
	/// 本日シェアによる特効が利用可能
	/// </summary>
	public bool IsShareBenefit()
	{
		DateTime now_time = DateTime.Now;
		DateTime last_receive_time = new DateTime( m_sns_share_last_recive_time.Value );
		bool is_share = true;
		// Stored ticks of 0 mean a share was never received, so the benefit stays available.
		if ( last_receive_time.Ticks != 0 ) {
			// Until now reaches the point Utility.ToNextLoginTime derives from the last receipt
			// and hour 4, the benefit reads as already taken.
			DateTime to_next_time = Utility.ToNextLoginTime( last_receive_time, 4 );
			if ( now_time < to_next_time ) {	/* 本日はもうすでに受け取っているので受け取りチェックをしない */
				is_share = false;
			}
		}
		return	is_share;
	}

	/// <summary>
	/// シェアによる特効を受け取った時間を更新する
	/// </summary>
	/// <returns></returns>
	public void	SetShareBenefitRecieveTime()
	{
		// Stamps the current time; IsShareBenefit then reports false until the next reset point.
		m_sns_share_last_recive_time.Value = DateTime.Now.Ticks;		// ４時以降だったら受取り
	}

	/// <summary>
	/// 最後にシェアによる特効を受け取った時間
	/// </summary>
	public long SnsShareLastReceiveTime
	{
		get { return m_sns_share_last_recive_time.Value; }
		set { m_sns_share_last_recive_time.Value = value; }
	}

#region GetSetSystemFlag
	//＊お城に来たとき
	public bool FirstVisitedCastle
	{
		get
		{
			return m_first_visited_castle;
		}
		set
		{
			m_first_visited_castle = value;
		}
	}

	//＊お城から出たかどうか	
	public bool GetOutCastle
	{
		get
		{
			return m_get_out_castle;
		}
		set
		{
			m_get_out_castle = value;
		}
	}

	//＊ワールドシャッフルの発生時間
	public DateTime World_shuffle_remine_time
	{
		get
		{
			return m_world_shuffle_remine_time;
		}
		set
		{
			m_world_shuffle_remine_time = value;
		}
	}
	#endregion GetSetSystemFlag
	//

	
#region Control System Function
	/// <summary>
	/// キャラステータスを作る
	/// </summary>
	public GDDCharaStatus CreateCharaStatus() { return CreateCharaStatus( string.Empty, GameDataCommon.JOB.NONE ); }
	/// <summary>
	/// Chooses a key from the static counter sm_seq_no, which all instances share. Keys held by any
	/// of the three party slots are skipped. Example: counter 5 with party keys 5 and 6 gives key
	/// 7, and the counter becomes 8. PlayerID is the key as a decimal string.
	/// </summary>
	public GDDCharaStatus CreateCharaStatus( string _name, GameDataCommon.JOB _job_id ) {
		GDDCharaStatus	obj = null;
		// 連番で ID を振ります
		uint	seq_no = sm_seq_no.Value;
		for ( ; ; ) {
			// Wraps 0xFFFFFFFF to 0 before the collision test, so that value is never handed out
			// as a key.
			if ( seq_no == 0xFFFFFFFF ) {
				seq_no = 0;
			}
			bool seq_ng_flg = false;
			// Null slots are skipped. During the constructor and Load, slots not yet rebuilt still
			// take part in the collision check.
			for ( int i = 0; i < 3; ++i ) {
				if ( PartyStatus[ i ] != null ) {
					if ( PartyStatus[ i ].Key == seq_no ) {
						seq_ng_flg = true;
						break;
					}
				}
			}
			if ( seq_ng_flg == false ) {
				obj = new GDDCharaStatus();
				obj.Name = _name;
				obj.CurJobID = _job_id;
				obj.Key = seq_no;
				obj.PlayerID = seq_no.ToString();
				break;
			}
			++seq_no;
		}
		// The counter moves past the key just used, so the next call starts one higher.
		sm_seq_no.Value = seq_no + 1;
		return obj;
	}

	/// <summary>
	/// ネットワークのイベントプレイヤー情報からキャラステータス生成
	/// </summary>
	/// <param name="_net_npc_info"></param>
	/// <returns></returns>
	public GDDCharaStatus CreateCharaStatusByNetInfo( ApiCommonData.NPCInfo _net_npc_info )
	{
		// Gets a fresh key first; SetByNetInfo then fills the remaining data, and the type is set
		// to PLAYER_NPC.
		GDDCharaStatus status	= CreateCharaStatus();
		status.SetByNetInfo( _net_npc_info, true );
		status.PartyCharaType = GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER_NPC;
		return	status;
	}

	/// <summary>
	/// イベント一時NPC情報からキャラステータス作成
	/// </summary>
	/// <param name="_event_npc_info"></param>
	/// <returns></returns>
	public GDDCharaStatus CreateCharaStatusByEventNpcInfo( MasterDiffsAction.EventNpcInfo _event_npc_info )
	{
		GDDCharaStatus status	= CreateCharaStatus();
		status.SetByEventNpcInfo( _event_npc_info );
		// 
		status.InitStatus( GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER_NPC ); // 表示をプレイヤーNPC表示したいのでこの段階では PLAYER_NPC を食わせておく
		// The type is assigned only after InitStatus has run, so initialisation used PLAYER_NPC
		// while the status reports EVENT_NPC.
		status.PartyCharaType = GDDCharaStatus.PARTY_CHARA_TYPE.EVENT_NPC;
		return	status;
	}




	/// <summary>
	/// パーティに追加
	/// </summary>
	public bool AddPartyMember( GDDCharaStatus _status ) {
		// Appends at index PartyNum. A full party returns false, and duplicates are not checked.
		if ( PartyNum >= PARTY_MAX_NUM ) { return false; }
		m_partyStatus[ PartyNum ] = _status;
		PartyNum++;

		// メインステータス更新リクエスト
		MenuMainStatus.UpdateMainStatusMenu( true );

		return true;
	}

	/// <summary>
	/// パーティから外す
	/// </summary>
	public bool RemovePartyMember( int _idx ) {
		// Slot 0 is the player and cannot be removed.
		if ( _idx == 0 ) {	return false;	}
		if ( _idx >= PartyNum ) {	return false;	}
		// Shifts the later members down to fill the gap. Example: PartyNum 3, removing index 1
		// moves slot 2 into slot 1 and sets PartyNum to 2. Slot 2 still refers to the same status
		// object afterwards.
		for ( int i = _idx; i < ( PartyNum - 1 ); ++i ) {	// 詰める
			m_partyStatus[ i ] = m_partyStatus[ i + 1 ];
		}
		PartyNum--;	// 減らす

		// メインステータス更新リクエスト
		MenuMainStatus.UpdateMainStatusMenu( true );

		return true;
	}

	/// <summary>
	/// パーティにキャラがいるかチェックする
	/// </summary>
	public bool IsExistPartyMember( string _player_id ) {
		// A null or empty id never matches. Only slots 0 to PartyNum-1 are searched, by PlayerID.
		if ( string.IsNullOrEmpty( _player_id ) ) {
			return	false;
		}
		for ( int i = 0; i < PartyNum; ++i ) {
			GDDCharaStatus	status = PartyStatus[ i ];	if ( status == null ) {	continue;	}
			if ( status.PlayerID == _player_id ) {	return true;	}
		}
		return	false;
	}

	
	/// <summary>
	/// 仲間のLVをLVだけセットする
	/// ※主人公は含めない
	/// </summary>
	/// <param name="lv">レベル</param>
	/// <returns>bool</returns>
	public bool SetPartyLv( byte _lv ) {
		// Needs at least one companion, but the loop then covers slots 1 and 2 whether or not they
		// lie below PartyNum.
		if ( PartyNum <= 1 ) {	return	false;	}

		for ( int i = 1; i < GDDPlayerData.PARTY_MAX_NUM; ++i ) {
			m_partyStatus[ i ].SetJobLv( (int)m_partyStatus[ i ].CurJobID, _lv, true );
		}
		// メインステータス更新リクエスト
		MenuMainStatus.UpdateMainStatusMenu( true );

		return	true;
	}
	
	//
#region Control Party HP/MP
	/// <summary>
	/// パーティのHPがMAXであるか？
	/// </summary>
	/// <returns></returns>
	public bool IsPartyFullHP() {
		// Checks only the first PartyNum members; with PartyNum 0 it returns true.
		for ( int i = 0; i < PartyNum; ++i ) {
			if ( PartyStatus[i].IsFullHp() == false ) {	return false;	}
		}
		return true;
	}

	/// <summary>
	/// パーティのMPがMAXであるか？
	/// </summary>
	/// <returns></returns>
	public bool IsPartyFullMP() {
		for ( int i = 0; i < PartyNum; ++i ) {
			if ( PartyStatus[i].IsFullMp() == false ) {	return false;	}
		}
		return true;
	}

	/// <summary>
	/// パーティIndex順をHP割合でソートする
	/// </summary>
	/// <returns></returns>
	public int[] GetHpOrderByDec() {
		// Returns party indices sorted by ascending HP ratio, lowest first, by swapping pairs in
		// place. Example: ratios [0.9, 0.3, 0.6] give [1, 2, 0]. UseHealItemAuto relies on this
		// order to heal the weakest member first.
		int[]	index_set	= new int[ PartyNum ];
		float[]	hp_set		= new float[ PartyNum ];

		for ( int i = 0; i < PartyNum; ++i ) {
			index_set[ i ]	= i;
			hp_set[ i ]		= PartyStatus[ i ].NowHp / (float)PartyStatus[ i ].MaxHp;
		}

		for ( int i = 0; i < PartyNum; ++i ) {
			for ( int c = i + 1; c < PartyNum; ++c ) {
				if ( hp_set[ i ] > hp_set[ c ] ) {
					int		t_index = index_set[ i ];
					float	t_hp	= hp_set[ i ];

					index_set[ i ]	= index_set[ c ];
					hp_set[ i ]		= hp_set[ c ];

					index_set[ c ]	= t_index;
					hp_set[ c ]		= t_hp;
				}
			}
		}

		return	index_set;
	}

	/// <summary>
	/// HPが最大に成っていないキャラクターの数を数える
	/// </summary>
	/// <returns></returns>
	public int GetHpIsNotMaxCharaNum() {
		// Counts members among the first PartyNum whose HP is not full.
		int result = 0;
		for ( int i = 0; i < PartyNum; ++i ) {
			if ( PartyStatus[ i ].IsFullHp() == false ) {
				++result;
			}
		}
		return result;
	}

	/// <summary>
	/// パーティIndex順をMP割合でソートする
	/// </summary>
	/// <returns></returns>
	public int[] GetMpOrderByDec() {
		// Same pair-swapping sort as GetHpOrderByDec, but by MP ratio, lowest first.
		int[]	index_set	= new int[ PartyNum ];
		float[]	mp_set		= new float[ PartyNum ];

		for ( int i = 0; i < PartyNum; ++i ) {
			index_set[ i ]	= i;
			mp_set[ i ]		= PartyStatus[ i ].NowMp / (float)PartyStatus[ i ].MaxMp;
		}

		for ( int i = 0; i < PartyNum; ++i ) {
			for ( int c = i + 1; c < PartyNum; ++c ) {
				if ( mp_set[ i ] > mp_set[ c ] ) {
					int		t_index = index_set[ i ];
					float	t_mp	= mp_set[ i ];

					index_set[ i ]	= index_set[ c ];
					mp_set[ i ]		= mp_set[ c ];

					index_set[ c ]	= t_index;
					mp_set[ c ]		= t_mp;
				}
			}
		}

		return	index_set;
	}

	/// <summary>
	/// MPが最大に成っていないキャラクターの数を数える
	/// </summary>
	/// <returns></returns>
	public int GetMpIsNotMaxCharaNum() {
		int result = 0;
		for ( int i = 0; i < PartyNum; ++i ) {
			if ( PartyStatus[ i ].IsFullMp() == false ) {
				++result;
			}
		}
		return result;
	}

	/// <summary>
	/// 自動回復アイテムの使用指示
	/// </summary>
	/// <param name="_item_list"></param>
	public ItemUseInfo[]	UseHealItemAuto( uint[] _item_list ) {
		// Simulates auto-healing to plan item use. It heals party HP and MP in place, records per
		// item and per target how often each item would be used, then restores every HP and MP
		// value. No items are used and no status is left changed. A null list returns null.
		if ( _item_list == null ) {
			return null;
		}

		ushort[] backup_hp_set = new ushort[ PartyNum ];
		ushort[] backup_mp_set = new ushort[ PartyNum ];

		GDDCharaStatus	player_status	= PlayDataManager.PlayerData.PlayerStatus;
		int	skill_value	= 0;
		// Scans the player's ability slots for a rune skill with base_type 503; the last match
		// wins rather than summing. The value adds percentage points to HP_HEAL effects below.
		foreach ( uint skill in player_status.AbilitySlot ) {	// スキルチップ
			if ( skill == 0 ) {	continue;	}
			GDSItemConfig.RuneInfo item = GameDataManager.ItemConfig.SearchRune( skill );
			if ( item == null ) {	continue;	}
			if ( item.eskill == null ) {	continue;	}				
			if ( item.eskill.base_type == 503 ) {	// アイテム回復量アップ
				skill_value	 = item.eskill.param_val;
			}
		}

		Dictionary<uint, ItemUseInfo>	use_table = new Dictionary<uint, ItemUseInfo>();

		for ( int i = 0; i < PartyNum; ++i ) {
			// Backups are taken before any simulated healing, so the restore at the end undoes
			// every change.
			backup_hp_set[ i ] = PartyStatus[ i ].NowHp;
			backup_mp_set[ i ] = PartyStatus[ i ].NowMp;
		}

		// アイテムを使用してみる
		foreach ( uint item_id in _item_list ) {

			GDSItemConfig.ConsumeInfo consume = GameDataManager.ItemConfig.SearchConsume( item_id );
			if ( consume == null ) {	continue;	}

			// Owned count from the inventory. It bounds how many simulated uses this item can
			// plan, and the local copy is counted down as uses are planned.
			uint	item_num = PlayDataManager.InventoryStatus.GetItemNum( item_id );
			if ( item_num <= 0 ) {	continue;	}

			GDSBtlCmd.Data btl_cmd = GameDataManager.BattleCommand.SearchBtlCmdData( consume.GetBtlCmd() );
			if ( btl_cmd == null ) {	continue;	}
			// Commands with no status effects cannot heal, so the item is skipped.
			if ( btl_cmd.stEffNum == 0 ) {	continue;	}

			// 回復対象がいなくなるまで繰り返す
			for ( ;; ) {

				int[]	pt_index_set = null;
				// The command's first status effect decides whether targets are ordered by MP
				// ratio or by HP ratio.
				if ( GameDataManager.BattleCommand.stEff[ btl_cmd.stEffIdx ].stEff.id == DEF_BTL_STATUS_EFFECT_DEF.MP_HEAL ) {
					pt_index_set = GetMpOrderByDec();
				} else {
					pt_index_set = GetHpOrderByDec();
				}

				// Set when this simulated use heals at least one target for the first time; it
				// decides whether the use counts.
				bool get_use_fact = false;

				// 使用執行を出す
				bool[]	go_set = new bool[ PartyNum ];

				// Applies each status effect of the command in turn. Effects that are not HEAL
				// type are skipped.
				for ( int i = 0; i < btl_cmd.stEffNum ; ++i ) {

					GDSBtlCmd.StEff st_eff = GameDataManager.BattleCommand.stEff[ btl_cmd.stEffIdx + i ];
					if ( st_eff == null || st_eff.stEff.type != GDSBtlStEff.TYPE.HEAL ) { continue; }

					// HP全快チェック
					bool is_recover_enable = false;
					for ( int c = 0; c < PartyNum ; ++c ) {

						// Targets are visited from lowest ratio upward, so single-target effects
						// reach the weakest member who can still be healed.
						int target_index = pt_index_set[ c ];
						GDDCharaStatus	target_status	= PartyStatus[ target_index ];
						bool		t_go_set		= go_set[ target_index ];

						// オットセイの心臓
						if ( 	st_eff.stEff.id == DEF_BTL_STATUS_EFFECT_DEF.HP_HEAL )
						{
							// Heals a share of MaxHp equal to the effect's percent plus the skill
							// bonus. Example: MaxHp 200, param 30 and bonus 10 give 40%, so 80 is
							// added, limited to MaxHp.
							int		param_base	= st_eff.GetParamInt( 0 );
							int		param_rate	= param_base;
							param_rate	+= skill_value;
							// 体力全快チェック
							if ( target_status.IsFullHp() == false ) {

								int add_hp = (int)(target_status.MaxHp * (param_rate / 100f) );
								target_status.NowHp = (ushort)Mathf.Min( ( target_status.NowHp + add_hp ), target_status.MaxHp );
								go_set[ target_index ] = true;
								is_recover_enable = true;
							}
						} else
						// 人魚の涙
						if ( 	st_eff.stEff.id == DEF_BTL_STATUS_EFFECT_DEF.MP_HEAL ) {

							int		param_base	= st_eff.GetParamInt( 0 );
							int		param_rate	= param_base;
							// 魔力全快チェック
							if ( target_status.IsFullMp() == false ) {
								// Heals a share of MaxMp given by the effect's percent. Example:
								// MaxMp 50 and param 20 add 10, limited to MaxMp.
								int add_mp = (int)(target_status.MaxMp * (param_rate / 100f) );
								param_rate	+= skill_value;
								target_status.NowMp = (ushort)Mathf.Min( ( target_status.NowMp + add_mp ), target_status.MaxMp );
								go_set[ target_index ] = true;
								is_recover_enable = true;
							}
						} else
						// 小魔石
						if ( 	st_eff.stEff.id == DEF_BTL_STATUS_EFFECT_DEF.ALL_HEAL ) {
							// Fills both HP and MP to full when either of them is below full.
							if ( !(target_status.IsFullHp() && target_status.IsFullMp()) ) {
								target_status.NowHp = target_status.MaxHp;
								target_status.NowMp = target_status.MaxMp;
								go_set[ target_index ] = true;
								is_recover_enable = true;
							}
						}

						// 回復可能であること、対象キャラを初めて使用する場合	にカウントする
						if ( go_set[ target_index ] == true && t_go_set == false ) {
							// t_go_set was read before this effect touched the target, so each
							// target is counted at most once per simulated use even when several
							// effects heal it.
							if ( use_table.ContainsKey( item_id ) == false ) {
								use_table.Add( item_id, new ItemUseInfo{	m_item_id = item_id	} );
							}
							
							// Keys are party slot indices; each value is the number of simulated
							// uses that healed that slot.
							if ( use_table[ item_id ].m_use_table.ContainsKey( target_index ) ) {
								++use_table[ item_id ].m_use_table[ target_index ];
							} else {
								use_table[ item_id ].m_use_table.Add( target_index, 1 );
							}
							get_use_fact = true;
						}
						// 単体対象だった場合はここで抜けます
						if ( is_recover_enable == true ) {
							// For SELF and PARTY target types the effect stops after the first
							// target it heals; other target types go on to every member who is not
							// yet full.
							if ( st_eff.trgType == GDSBtlCmd.TARGET.SELF || st_eff.trgType == GDSBtlCmd.TARGET.PARTY ) {
								break;	// this for
							}
						}
					}
				}

				// A use that healed someone adds one to m_use_num and one less item in stock.
				// Planning stops when the stock runs out, or at the first use that heals nobody.
				if ( get_use_fact == true ) {
					if ( use_table.ContainsKey( item_id ) == true ) {
						++use_table[ item_id ].m_use_num;
					}
					
					--item_num;
					if ( item_num <= 0 ) {
						break;	// this while
					}
				} else {
					break;	// this while
				}
			}
		}

		// Puts back the HP and MP backed up before the simulation.
		for ( int i = 0; i < PartyNum; ++i ) {
			PartyStatus[ i ].NowHp = backup_hp_set[ i ];
			PartyStatus[ i ].NowMp = backup_mp_set[ i ];
		}

		// Result order follows the Dictionary's enumeration of use_table, one entry per item that
		// was used at least once.
		ItemUseInfo[]	rslt = new ItemUseInfo[ use_table.Count ];
		use_table.Values.CopyTo( rslt, 0 );

		return rslt;
	}
#endregion Control Party HP/MP
	//

	// 
	// スタミナ回復情報初期化
	// 
#region Control Stamina

	/// <summary>
	/// スタミナポイント減少要求
	/// </summary>
	/// <param name="_delta"></param>
	public bool		DeltaStaminaRequest( int _delta, float _delay = 0.0f ) {
		
		// _delta is in stored units scaled by 100. A request larger than the current stamina fails
		// with no change.
		if ( m_stamina_point < _delta ) {
			return	false;
		}
		
		//ここで減る値を合計し、スタミナのフィードバック表示に渡す
		int dec_before_point = m_stamina_point / 100;
		// The amount shown is the drop in whole displayed points. Example: 1050 minus 75 goes from
		// 10 to 9, so 1 is shown.
		int dec_after_point = ( m_stamina_point - _delta ) / 100;
		GameManager.ShowDecStamina( dec_before_point - dec_after_point, _delay );

		m_stamina_point -= _delta;
		Debug.Log( "[StaminaDeltaPoint]:" + _delta );
		if ( m_stamina_point <= 0 ) {
			m_stamina_point = 0;
		}
		
		// スタミナが減って、スタミナ回復時間が初期化されている場合はフィールドにいる場合も回復させる
		if ( m_stamina_heal_time == DateTime.MinValue ) {
			// Starts the regeneration timer only when it is idle (DateTime.MinValue); a pending
			// heal time is kept.
			m_stamina_heal_time = DateTime.Now.AddMinutes( GameDataManager.OutSideParam.Param.heal_stamina_minitue );
		}

		return true;
	}

	/// <summary>
	/// スタミナの使用可否
	/// </summary>
	/// <param name="_delta">指定するスタミナの割合</param>
	/// <param name="_is_with_calc_ride">乗馬時は計算する</param>
	/// <returns>使用可</returns>
	public bool IsUsageStamina(int _delta, bool _is_with_calc_ride)
	{
		// Expects _delta in displayed points: 75 units each when riding, 100 otherwise. This
		// matches the *3/4 rule in IsEnableStaminaPoint exactly.
		if ( _is_with_calc_ride && IsRide ) {
			return StaminaPoint >= ( _delta * 75 );
		} else {
			return StaminaPoint >= ( _delta * 100 );
		}
	}
	/// <summary>
	/// スタミナを使用する
	/// </summary>
	/// <param name="_delta">指定するスタミナの割合</param>
	/// <param name="_is_with_calc_ride">乗馬時は計算する</param>
	/// <returns>使用可</returns>
	public bool UseStamina(int _delta, bool _is_with_calc_ride, float _delay = 0.0f )
	{
		// Converts displayed points the same way as IsUsageStamina; DeltaStaminaRequest then does
		// the check and the subtraction.
		if ( _is_with_calc_ride && IsRide ) {
			return DeltaStaminaRequest( _delta * 75, _delay );
		} else {
			return DeltaStaminaRequest( _delta * 100, _delay );
		}
	}


	/// <summary>
	/// スタミナ時間経過
	/// </summary>
	/// <param name="_heal_val">回復値</param>
	public void		HealStaminaRequest( int _heal_val ) {
		// An idle timer (DateTime.MinValue) means regeneration is not running, so stamina is set
		// to full if it is lower, and nothing else happens.
		if ( m_stamina_heal_time == DateTime.MinValue ) {

			// スタミナを初期化している状態であれば 100％ で固定しておく
			if ( m_stamina_point < STAMINA_MAX ) {
				m_stamina_point = STAMINA_MAX;
			}
			return;
		}
		
		// 回復時間が現在時刻+設定時間を超えていたら設定時間にする。
		if ( ( m_stamina_heal_time - DateTime.Now ).Minutes > GameDataManager.OutSideParam.Param.heal_stamina_minitue ) {
			// A heal time lying further ahead than the configured interval, judged by the span's
			// Minutes field, is reset to now plus one interval.
			m_stamina_heal_time = DateTime.Now.AddMinutes( GameDataManager.OutSideParam.Param.heal_stamina_minitue );
		}

		// ネットワーク待機中は走らないメソッド
		if ( m_is_stamina_network == true ) {
			// While the network flag is set, only the catch-up loop below is skipped; the checks
			// above still run.
			return;
		}

		// 回復時間よりも経過時間のほうが大きくなっていたら時間を足し算して回復させる
		while ( m_stamina_heal_time <= DateTime.Now  ) {
			m_stamina_point += _heal_val;
			if ( StaminaPoint < STAMINA_MAX ) {
				// 再度回復させる時刻へ
				m_stamina_heal_time = m_stamina_heal_time.AddMinutes( GameDataManager.OutSideParam.Param.heal_stamina_minitue );
			} else {
				m_stamina_point = STAMINA_MAX;
				m_stamina_heal_time = System.DateTime.MinValue;
				break;
			}
		}
	}

	/// <summary>
	/// フェアリーコインでスタミナを回復する
	/// </summary>
	public IEnumerator HealStaminaByFairyCoinRequest(int _heal_val)
	{
		// This is an iterator method, so none of the body runs until the enumerator is advanced,
		// usually by starting it as a coroutine. It first applies time-based regeneration, then
		// adds _heal_val displayed points.
		int heal = GameDataManager.OutSideParam.Param.heal_stamina_point_in_hour;
		// 時間経過分のスタミナ回復
		HealStaminaRequest(heal);

		m_stamina_point += (_heal_val * 100);
		// On reaching full, the timer is set idle as in HealStaminaRequest, so the next
		// DeltaStaminaRequest restarts it.
		if (m_stamina_point >= STAMINA_MAX) {
			m_stamina_point = STAMINA_MAX;
			m_stamina_heal_time = System.DateTime.MinValue;
		}
		
		yield break;
	}


#endregion Control Stamina
	//
	//
#region 転職概念
	/// <summary>
	/// 過去に指定職業に転職したことがあるかどうか
	/// </summary>
	/// <param name="_job_id"></param>
	/// <returns></returns>
	public bool IsJobChanged(GameDataCommon.JOB _job_id) {
		int index = GDDCharaStatus.GetJobIndex( _job_id );
		// Tests the job's bit in JobChangedFlag; for example, job index 2 tests mask 0x4.
		return ( (this.JobChangedFlag & (1 << index)) == 0 ) ? false : true;
	}
	public void SetJobChanged(GameDataCommon.JOB _job_id,bool _is_changed = true) {
		// Sets or clears the job's bit and leaves the other bits as they were.
		int index = GDDCharaStatus.GetJobIndex( _job_id );
		if( _is_changed ) {
			this.JobChangedFlag |= (ushort)(1 << index);
		}
		else {
			this.JobChangedFlag &= (ushort)~(1 << index);
		}
	}
	///改修未の関数(変更時はChangeJobParty()の方も変更を行うこと)
	public bool ChangeJob(GameDataCommon.JOB _job_id,bool _change = false) {
		// Switches the player to _job_id. It backs up the old job's slots, changes CurJobID so
		// that CurEquipHandle points at the new job's handle, adds initial gear to empty slots,
		// carries usable old gear over, reapplies skills and abilities, recalculates stats, keeps
		// the HP and MP ratios, and grants starter skill chips on the first change into a job.
		GDSItemConfig			item_config		= GameDataManager.ItemConfig;
		GDDInventoryStatus		inv_sts			= PlayDataManager.InventoryStatus;
		GameDataCommon.GENDER	gender			= PlayerStatus.CharaMake.GetGender();

		INVENTORY_HANDLE[]	old_inv_slot		= new INVENTORY_HANDLE[GDDCharaStatus.EQUIUP_PARTS_NUM];
		INVENTORY_HANDLE[]	old_sk_inv_slot		= new INVENTORY_HANDLE[8];
		// 現在HP,MP比
		float	now_hp_rt = this.PlayerStatus.NowHp / (float)this.PlayerStatus.MaxHp;
		float	now_mp_rt = this.PlayerStatus.NowMp / (float)this.PlayerStatus.MaxMp;

		// 現在の職業を取得
		if( PlayerStatus.CurJobID != GameDataCommon.JOB.NONE ) {
			// 現在の装備IDをバックアップする
			GDDPlayerData.EquipHandle	old_equip_handle = this.CurEquipHandle;
			// Copies the old job's slot entries into local arrays for the carry-over step, before
			// CurJobID moves CurEquipHandle to the new job.
			Array.Copy( old_equip_handle.equip_slot, old_inv_slot, old_inv_slot.Length );
			Array.Copy( old_equip_handle.skill_slot, old_sk_inv_slot, old_sk_inv_slot.Length );

			// 現在の装備している装備の装備フラグをオフにしておく
			for( int i=0;i<GDDCharaStatus.EQUIUP_PARTS_NUM;++i ) {
				// Clears the inventory's equip flag on every item the old job was wearing;
				// SetEquip sets the flag again for the items that end up equipped.
				inv_sts.SetEquipFlag( old_equip_handle.equip_slot[ i ], false );
			}
		}
		// From here on, CurEquipHandle is the new job's handle.
		PlayerStatus.CurJobID = _job_id;

		// ジョブレベルを調べる

		byte job_lv = this.PlayerStatus.GetJobLv( _job_id );
		// A job never played has level 0; it becomes 1 here and is stored, so the equip checks
		// below use a valid level.
		if ( job_lv <= 0 ) {
			job_lv = 1;
			this.PlayerStatus.SetJobLv( (int)_job_id, job_lv, true );
		}

		// Slot 1 is never carried over. Other slots carry only into a job whose changed bit is
		// still clear, and only if the item's EquipInfo allows this gender, job and level.
		System.Func<INVENTORY_HANDLE[], int, bool>	can_continue_equipment = ( inv_slot, pos ) => {
			//武器はそもそも装備者が一番大元となる人なのでノンテスト装備のチェック自体がズレている。
			if ( pos == 1 ) { return false; }

			// 無装備の可能性も考え、有効なハンドルのみ処理予定
			if ( IsJobChanged( _job_id ) == false) {
				
				uint	item_id			= inv_sts.GetItemID( inv_slot[ pos ] );
				GDSItemConfig.EquipInfo	equip	= item_config.SearchEquip( item_id, _job_id );
				if ( equip != null && equip.IsEnableEquip( gender, _job_id, job_lv ) ) {
					return true;
				}
			}

			return false;
		};

		System.Func<INVENTORY_HANDLE[], int, uint, bool>	can_continue_skill = ( inv_slot, idx, wep_item ) => {

			//一部外部スキルでは所持武器種別を見ている為、、
			if ( IsJobChanged( _job_id ) == false) {
				
				uint	item_id			= inv_sts.GetItemID( inv_slot[ idx ] );
				GDSItemConfig.RuneInfo	rune	= item_config.SearchRune( item_id );
				if ( rune != null &&	rune.IsEnableEquip( wep_item ) ) {
					return true;
				}
			}

			return false;
		};

		// With no CharaParam for the job, initial gear and skills are skipped, but the carry-over
		// and restat steps still run.
		GDSCharaParam.CharaParam	cp = GameDataManager.CharaParam.SearchCharaParam( _job_id );
		GDDPlayerData.EquipHandle	equip_handle = this.CurEquipHandle;


		// キャラクタ基礎パラメータ取得
		if( cp != null ) {
			// 初期装備設定

			// 装備の初期装備設定
			int list_pos = 0;
			// 転職時は先頭のみ、それ以外は 0～2 番目まで
			for ( int i = 0, end = _change ? 0 : 2; i <= end; ++i, ++list_pos) {

				// 対象装備がある場合は初期値を入れない
				if ( equip_handle.equip_slot[ list_pos ].IsNull == false ) { continue; }

				// Only empty slots receive initial gear: slot 0 when _change is true, slots 0 to 2
				// otherwise. An id of 0 means there is no initial item for that slot.
				uint	equip_id = cp.init_equip[i];
				if ( equip_id == 0 ) { continue; }

				// Reuses the first handle of an owned copy, or adds one copy to the inventory. If
				// that also fails, the slot stays empty.
				INVENTORY_HANDLE[]	hdl = inv_sts.SearchHandle( equip_id );
				if( hdl == null ) {
					hdl = inv_sts.AddItem( equip_id, 1, ADD_ITEM_ATTR_BIT.NONE );
					if( hdl == null ) {
						continue;
					}
				}
				// Status updates are held back (false) until UpadateBaseBtlStatus and the calls
				// after it below.
				SetEquip( (GDDCharaStatus.EQUIUP_PARTS) list_pos, hdl[ 0 ], false );
			}

			// クリスタルはなぜか初期装備で設定されていないので追加チェック
			if ( _change == true && equip_handle.equip_slot[2].IsNull ) {
				// On a job change, an empty crystal slot (index 2) receives the old job's crystal
				// handle.
				SetEquip( GDDCharaStatus.EQUIUP_PARTS.CRYSTAL, old_inv_slot[2], false );
			}

			// スキルの初期装備設定
			list_pos = 0;
			// init_equip entries from index 3 onward fill skill slots 0, 1 and so on, but only
			// slots that are empty.
			for( int i=3;i<cp.init_equip.Length;++i,++list_pos ) {

				// 対象スキルスロットに何か入っている場合は初期装備を入れない
				if ( equip_handle.skill_slot[ list_pos ].IsNull == false ) { continue; }

				uint	equip_id = cp.init_equip[i];
				if( equip_id == 0 ) {	continue;		}
				INVENTORY_HANDLE[]	hdl = inv_sts.SearchHandle( equip_id );
				if ( hdl == null ) {
					hdl = inv_sts.AddItem( equip_id, 1, ADD_ITEM_ATTR_BIT.NONE );
					if( hdl == null ) {
						continue;
					}
				}
				// Passes true as the open flag, so SetSkill marks the rune as learned instead of
				// refusing it.
				SetSkill( list_pos, hdl[ 0 ], true );
			}
		}

		// 装備IDを現在の職業に引き継がせる

		for ( int spos=0;spos < GDDCharaStatus.EQUIUP_PARTS_NUM; ++spos ) {

			GDDCharaStatus.EQUIUP_PARTS	target_equip = (GDDCharaStatus.EQUIUP_PARTS)spos;

			// Gear that passes the carry check replaces the new job's slot; otherwise the new job
			// keeps its own item unless that item cannot be equipped.
			if ( can_continue_equipment( old_inv_slot, spos ) == true ) {
				SetEquip( target_equip, old_inv_slot[ spos ], false );
			} else {
				// Clears a slot holding an item whose EquipInfo for this job says it cannot be
				// equipped. An item with no EquipInfo for the job is kept.
				if ( equip_handle.equip_slot[spos].IsNull == false ) {
					uint	now_job_equip_item_id = inv_sts.GetItemID(		equip_handle.equip_slot[spos]	);
					GDSItemConfig.EquipInfo	now_job_equipinfo	= GameDataManager.ItemConfig.SearchEquip( now_job_equip_item_id, _job_id );
					//変更対象のjobが有効でないやつは外しとく.
					if ( now_job_equipinfo != null && now_job_equipinfo.IsEnableEquip( gender, _job_id, job_lv ) == false ) {
						SetEquip( target_equip, new INVENTORY_HANDLE(0), false );
						continue;
					}
				}
				//今の装備を引き継ぐなにもしない。
				SetEquip( target_equip, equip_handle.equip_slot[spos], false );
			}
		}

		uint	new_equip_id = inv_sts.GetItemID(	old_inv_slot[0]	);	// ユーザーが最新装備した
		// Writes every skill slot again with the open flag, so PlayerStatus receives the new job's
		// skill IDs and each rune is marked learned.
		for( int i=0; i<8; ++i ) {
			SetSkill( i, equip_handle.skill_slot[i], true );
		}

		// Pushes the new job's ability slots into PlayerStatus with status updates held back.
		for ( int i=0;i<8; ++i ) {
			SetAbility( i, equip_handle.ability_slot[i], false );
		}


		// A single recalculation after all slot writes, since every SetEquip and SetAbility above
		// passed false.
		this.PlayerStatus.UpadateBaseBtlStatus( false );
		this.PlayerStatus.UpadateBaseCreateStatus( true, true );
		this.PlayerStatus.UpadateEquipStatus( true );

		// Applies the saved ratio to the new maximum, rounding up and capping. Example: a ratio of
		// 0.75 with a new MaxHp of 101 gives ceil(75.75) = 76.
		this.PlayerStatus.NowHp = (ushort)Mathf.Min( Mathf.CeilToInt( this.PlayerStatus.MaxHp * now_hp_rt ), this.PlayerStatus.MaxHp );
		this.PlayerStatus.NowMp = (ushort)Mathf.Min( Mathf.CeilToInt( this.PlayerStatus.MaxMp * now_mp_rt ), this.PlayerStatus.MaxMp );

		// デフォルトスキルチップの設定
		if( IsJobChanged( _job_id ) == false && cp != null ) {
			
			// 持っていない初期スキルチップを入手
			foreach ( GDSCharaParam.LearnSkill ls in cp.learn_skill_list ) {
				// Runs only on the first change into this job, because SetJobChanged is called
				// after this block. Learn-skill items the inventory has none of are added once
				// each.
				if ( ls.IsNull ) { continue; }
					
				if ( inv_sts.GetItemNum( ls.item_id ) <= 0 ) {
					inv_sts.AddItem( ls.item_id, 1, ADD_ITEM_ATTR_BIT.NONE );
				}
			}
		}

		// Marking the job afterwards is what makes later changes into it skip the carry-over check
		// and the starter chip grant.
		SetJobChanged( _job_id );

		return	true;
	}

	/// <summary>
	/// 切替予定なのでconst的な(装備で気付いてやれよ改修班w
	/// 今はセットされてしまう値を取得するのみ。
	/// </summary>
	/// <param name="_equip_slot"></param>
	/// <param name="_skill_slot"></param>
	/// <param name="_ability_slot></param>
	public void GetPreviewTransferEquip(
		GameDataCommon.JOB _from_job,
		GameDataCommon.JOB _to_job,
		out uint[] _equip_slot, out uint[] _skill_slot, out uint[] _ability_slot
	) {
		//下準備
		_equip_slot		= new uint[GDDCharaStatus.EQUIUP_PARTS_NUM];
		// Fills three arrays with the item IDs a switch from _from_job to _to_job is expected to
		// leave in each slot. It reads both jobs' handles and the inventory but writes no slot,
		// and 0 means empty. The rules follow ChangeJob, with the differences traced below.
		_skill_slot		= new uint[8];
		_ability_slot	= new uint[8];
		GDSItemConfig	item_config		= GameDataManager.ItemConfig;
		GDDInventoryStatus		inv_sts			= PlayDataManager.InventoryStatus;
		GameDataCommon.GENDER	gender			= PlayerStatus.CharaMake.GetGender();

		// Both jobs' handles are looked up by job index, not through CurEquipHandle, so the
		// preview does not depend on the current job.
		INVENTORY_HANDLE[]	old_inv_slot		= EquipHandleList[ GDDCharaStatus.GetJobIndex(_from_job)].equip_slot;
		INVENTORY_HANDLE[]	old_sk_inv_slot		= EquipHandleList[ GDDCharaStatus.GetJobIndex(_from_job)].skill_slot;

		INVENTORY_HANDLE[]	now_inv_slot		= EquipHandleList[ GDDCharaStatus.GetJobIndex(_to_job)].equip_slot;
		INVENTORY_HANDLE[]	now_sk_inv_slot		= EquipHandleList[ GDDCharaStatus.GetJobIndex(_to_job)].skill_slot;
		INVENTORY_HANDLE[]	now_ab_inv_slot		= EquipHandleList[ GDDCharaStatus.GetJobIndex(_to_job)].ability_slot;

		GDSCharaParam.CharaParam	cp			= GameDataManager.CharaParam.SearchCharaParam( _to_job );

		// ジョブレベルを調べる
		byte job_lv = this.PlayerStatus.GetJobLv( _to_job );
		// The preview assumes level 1 for a job never played, without storing it the way ChangeJob
		// does.
		if ( job_lv <= 0 ) {
			job_lv = 1;
		}


		// 外しますよ (ラムダ式使い方間違えてね？
		System.Func<INVENTORY_HANDLE[], int, bool>	can_continue_equipment = ( inv_slot, pos ) => {
			//武器はそもそも装備者が一番大元となる人なのでノンテスト装備のチェック自体がズレている。
			if ( pos == 1 ) { return false; }
			// 無装備の可能性も考え、有効なハンドルのみ処理予定
			if ( IsJobChanged( _to_job ) == false) {
				uint	item_id			= inv_sts.GetItemID( inv_slot[ pos ] );
				GDSItemConfig.EquipInfo	equip	= item_config.SearchEquip( item_id, _to_job );
				if ( equip != null && equip.IsEnableEquip( gender, _to_job, job_lv ) ) {
					return true;
				}
			}
			return false;
		};

		System.Func<INVENTORY_HANDLE[], int, uint, bool>	can_continue_skill = ( inv_slot, idx, wep_item ) => {
			//一部外部スキルでは所持武器種別を見ている為、、
			if ( IsJobChanged( _to_job ) == false) {
				
				uint	item_id			= inv_sts.GetItemID( inv_slot[ idx ] );
				GDSItemConfig.RuneInfo	rune	= item_config.SearchRune( item_id );
				if ( rune != null &&	rune.IsEnableEquip( wep_item ) ) {
					return true;
				}
			}
			return false;
		};		
		// ここから設定
		int list_pos = 0;
		// list_pos advances with spos, so it always equals the slot index here.
		for( int spos=0;spos < GDDCharaStatus.EQUIUP_PARTS_NUM; ++spos, ++list_pos ) {

			// 可能な限りの過去装備を引き継ぐ試み
			if ( can_continue_equipment( old_inv_slot, spos ) == true ) {
				if ( old_inv_slot[ spos ].IsNull == false ) {
					_equip_slot[ spos ] = inv_sts.GetItemID( old_inv_slot[ spos ] );
				}
			} else {
				//変更対象のjobが有効でないやつは外しとく。
				_equip_slot[ spos ] = inv_sts.GetItemID( now_inv_slot[ spos ] );
				if ( _equip_slot[ spos ] != 0 ) {
					GDSItemConfig.EquipInfo	now_job_equip_info	= GameDataManager.ItemConfig.SearchEquip( _equip_slot[ spos ], _to_job );
					if ( now_job_equip_info != null && now_job_equip_info.IsEnableEquip( gender, _to_job, job_lv ) == false ) {
						_equip_slot[ spos ] = 0;
					}
				}
				//もし外されてしまった場合あたかも「引き継ぎました」な表向きを出す為、、
				if ( _equip_slot[ spos ] == 0 && list_pos == 0 ) {
					_equip_slot[ spos ] = cp.init_equip[list_pos];
				}
				//!!クリスタル(3) 以前の装備をセットしておく
				if ( _equip_slot[ spos ] == 0 && list_pos == 2 ) {
					_equip_slot[ spos ] = inv_sts.GetItemID( old_inv_slot[ spos ] );
				}
			}
		}

		//================================================
		//引継ぎ用Equipの武器分としてtmpに持っておくだけでOK
		uint	new_equip_id = inv_sts.GetItemID(	now_inv_slot[0]	);	// ユーザーが最新装備した武器

		// list_pos is set to 3 and not changed in the loop below, so every skill slot that ends up
		// 0 shows cp.init_equip[3].
		list_pos = 3;
		for( int spos=0;spos < 8; ++spos ) {

			// 可能な限りの過去装備を引き継ぐ試み
			if ( can_continue_skill( old_sk_inv_slot, spos, new_equip_id ) == true ) {
				if ( old_sk_inv_slot[ spos ].IsNull == false ) {
					_skill_slot[ spos ] = inv_sts.GetItemID(	old_sk_inv_slot[ spos ]	);
				}
			}else {
				_skill_slot[ spos ] = inv_sts.GetItemID(	now_sk_inv_slot[ spos ]	);
				if ( _skill_slot[ spos ] == 0 &&  list_pos < 4) {
					_skill_slot[ spos ] = cp.init_equip[list_pos];
				}
			}
		}
		//アビリティ設定.
		for( int spos=0; spos < 8; ++spos ) {
			// Abilities are shown as the target job's stored ability items without any check.
			_ability_slot[ spos ] = inv_sts.GetItemID(	now_ab_inv_slot[ spos ]	);
		}
	}
	/// <summary>
	/// 仲間の転職(変更時はChangeJob()の方も変更を行うこと)
	/// </summary>
	/// <param name="_job_id"></param>
	public bool ChangeJobParty(int _index, GameDataCommon.JOB _job_id) {
		// 主人公は専用関数を呼び出す
		if(_index == 0) {
			// The player goes through ChangeJob with _change true, so only the weapon slot takes
			// initial gear there.
			return ChangeJob(_job_id,true);
		}
		
		// 現在の職業を取得
		GDDCharaStatus	chara_status = this.PartyStatus[_index];
		// Companions get no carry-over: the equipment and skills from CharaParam overwrite their
		// slots, written directly into the status rather than through inventory handles.
		chara_status.CurJobID = _job_id;

		// ジョブレベルを調べる
		if ( chara_status.GetJobLv( _job_id ) <= 0 ) {
			// A job never played starts at level 1 for this companion.
			chara_status.SetJobLv( (int)_job_id, 1, true );
		}

		GDSCharaParam.CharaParam	cp = GameDataManager.CharaParam.SearchCharaParam( _job_id );
		if( cp != null ) {
			// 装備の初期装備設定
			int list_pos = 0;
			for( int i=0;i<3;++i,++list_pos ) {
				// Writes the three initial equipment IDs from init_equip[0..2] into the status
				// with level 1 and no update.
				chara_status.SetEquip( (GDDCharaStatus.EQUIUP_PARTS)list_pos, cp.init_equip[i], 1, null, false );
			}

			// スキルの初期装備設定
			list_pos = 0;
			for( int i=3;i<cp.init_equip.Length;++i,++list_pos ) {
				// init_equip entries from index 3 go into companion skill slots 0 and upward.
				chara_status.SetSkill( list_pos, cp.init_equip[i] );
			}
		}
	// 初期チップをつける（デフォルト設定）
		if ( _job_id == GameDataCommon.JOB.SOLDIER ) {
			// After the CharaParam step, skill slot 0 is overwritten with a literal item ID chosen
			// by job; mages also get a literal crystal, with the status updated.
			chara_status.SetSkill( 0, 80300201);
		}else
		if ( _job_id == GameDataCommon.JOB.MAGE ) {
			chara_status.SetSkill( 0, 80500101 );
			chara_status.SetEquip(GDDCharaStatus.EQUIUP_PARTS.CRYSTAL,40100301 , 0, null, true );
		}else{
			chara_status.SetSkill( 0, 80000101 );	
		}


		// 仲間の場合は引き継がない
		this.PartyStatus[_index].UpadateBaseBtlStatus( false );
		// Recalculates the companion's stats once, after all slot writes.
		this.PartyStatus[_index].UpadateBaseCreateStatus( true, true );
		this.PartyStatus[_index].UpadateEquipStatus( true );

		return	true;
	}

	/// <summary>
	/// 装備設定
	/// 
	/// ※注　コレは装備を設定する処理になります。インベントリ情報が参照に入っている物から、同時に参照装備品状態へのステータスバーリングが発生しています。
	///  : おおよそ(基本的にはインベントリから常設装備のステータスに付与させるという仕様)の目的が果たしているので、この仕様を解体するには
	///  : 実装時間が足りない
	/// </summary>
	/// <param name="_pos"></param>
	/// <param name="_inv_hdl"></param>
	/// <param name="_update_status"></param>
	public void SetEquip(GDDCharaStatus.EQUIUP_PARTS _pos, INVENTORY_HANDLE _inv_hdl, bool _update_status = true) {

		// Works on the current job's handle. An item already in the slot is removed first so its
		// inventory equip flag is cleared.
		EquipHandle	handle = CurEquipHandle;

		// 対象位置に既に装備している場合は Remove を呼び出す。
		if ( handle.equip_slot[(int)_pos].IsNull == false ) {
			this.RemoveEquip( _pos, false );
		}

		handle.equip_slot[ (int)_pos ] = _inv_hdl;

		// When the inventory has equip data for the handle, the item is flagged as equipped and
		// its ID, level and extra skills go into PlayerStatus. Otherwise the slot is cleared in
		// the status, so an empty handle (0) unequips.
		GDDInventoryStatus.EquipData equip = PlayDataManager.InventoryStatus.GetEquipData( _inv_hdl );
		if ( equip != null ) {
			equip.is_equip = true;

			// ステータスへ反映
			this.PlayerStatus.SetEquip( _pos, equip.item_id, equip.item_lv, equip.eskill_list, _update_status );
		} else {
			this.PlayerStatus.RemoveEquip( _pos, _update_status );
		}
	}

	/// <summary>
	/// 装備を外します
	/// </summary>
	/// <param name="_pos"></param>
	public void RemoveEquip(GDDCharaStatus.EQUIUP_PARTS _pos, bool _update_status = true)
	{
		EquipHandle	handle = CurEquipHandle;

		// An empty slot returns at once; otherwise the inventory flag is cleared, the slot is
		// reset to handle 0 and the status slot is cleared.
		INVENTORY_HANDLE	inv_hdl = handle.equip_slot[ (int)_pos ] ;
		if ( inv_hdl.IsNull == true ) { return; }

		PlayDataManager.InventoryStatus.SetEquipFlag( inv_hdl, false );

		handle.equip_slot[ (int)_pos ] = new INVENTORY_HANDLE( 0 );
		this.PlayerStatus.RemoveEquip( _pos, _update_status );
	}

	/// <summary>
	/// 指定のハンドルが装備中かどうかをチェックする
	/// </summary>
	/// <param name="_inv_hdl"></param>
	/// <param name="_current"></param>
	/// <returns></returns>
	public bool IsEquip( INVENTORY_HANDLE _inv_hdl, bool _current ) {

		// With _current true only the current job's handle is searched; with false only the other
		// three. Handles are matched by key.
		int current_idx = PlayerStatus.CurJobIndex;
		for ( int i = 0; i < 4; ++i ) {
			if ( (i == current_idx) != _current ) { continue; }

			foreach ( INVENTORY_HANDLE hdl in EquipHandleList[ i ].equip_slot ) {
				if ( hdl.key == _inv_hdl.key ) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// スキルを設定します
	/// スキルはインベントリ上のインデックスを渡して下さい
	/// -1 でスキルを空にできます
	/// </summary>
	/// <param name="_slot_idx"></param>
	/// <param name="_inv_idx"></param>
	public void SetSkill(int _slot_idx, INVENTORY_HANDLE _inv_hdl, bool _is_open_flag = false) {
		if (_slot_idx < 0 || _slot_idx > 8 ) {	return;		}
		uint	item_id	= 0;
		if(_inv_hdl.IsNull == false ) {
			// Non-empty handles are resolved to an item ID. A rune is marked learned when
			// _is_open_flag is set, and an unlearned rune is refused otherwise. Items that are not
			// runes pass through without this check.
			item_id = PlayDataManager.InventoryStatus.GetItemID( _inv_hdl );
			GDSItemConfig.RuneInfo	rune_info = GameDataManager.ItemConfig.SearchRune( item_id );
			if ( rune_info != null ) {
				if ( _is_open_flag == true ) {
					rune_info.SetLearned( true );
				} else {
					if ( rune_info.IsLearned() == false ) {
						return;
					}
				}
			}
		}

		EquipHandle	handle = this.CurEquipHandle;
		// The handle goes into the current job's slot and the item ID, 0 for an empty handle, into
		// PlayerStatus.
		handle.skill_slot[ _slot_idx ] = _inv_hdl;
		this.PlayerStatus.SetSkill( _slot_idx, item_id );
	}

	/// <summary>
	/// スキルを削除します
	/// </summary>
	public void	RemoveSkill( int _slot_idx ) {
		if ( _slot_idx < 0 || _slot_idx >= 8 ) {
			return;
		}

		EquipHandle	handle = this.CurEquipHandle;
		// Shifts the later skill handles down by one and empties slot 7. Example: removing slot 2
		// from [a,b,c,d,...] gives [a,b,d,...,empty]. PlayerStatus.RemoveSkill is given the same
		// index.
		for ( int i = _slot_idx; i < 7; ++i ) {
			handle.skill_slot[ i ] = handle.skill_slot[ i + 1 ];
		}
		handle.skill_slot[ 7 ] = new INVENTORY_HANDLE( 0 );
		this.PlayerStatus.RemoveSkill( _slot_idx );
	}

	/// <summary>
	/// アビリティを設定します
	/// アビリティはインベントリ上のインデックスを渡して下さい
	/// -1 でスキルを空にできます
	/// </summary>
	/// <param name="_slot_idx"></param>
	/// <param name="_inv_idx"></param>
	public void SetAbility(int _slot_idx, INVENTORY_HANDLE _inv_hdl, bool _update_status = true) {
		if ( _slot_idx < 0 || _slot_idx > 8 ) {	return;			}
		// Unlike SetSkill there is no learned check: the handle is stored and its item ID pushed
		// as is.
		EquipHandle	handle = this.CurEquipHandle;
		handle.ability_slot[ _slot_idx ] = _inv_hdl;
		uint	item_id	= 0;
		if ( _inv_hdl.IsNull == false ) {
			item_id = PlayDataManager.InventoryStatus.GetItemID( _inv_hdl );
		}
		this.PlayerStatus.SetAbility( _slot_idx, item_id, _update_status );
	}

	/// <summary>
	/// アビリティを削除します
	/// </summary>
	public void	RemoveAbility( int _slot_idx, bool _update_status = true ) {
		if ( _slot_idx < 0 || _slot_idx > 8 ) {
			return;
		}

		EquipHandle	handle = this.CurEquipHandle;
		// Same shift-down as RemoveSkill, applied to the ability slots.
		for ( int i = _slot_idx; i < 7; ++i ) {
			handle.ability_slot[ i ] = handle.ability_slot[ i + 1 ];
		}
		handle.ability_slot[ 7 ] = new INVENTORY_HANDLE( 0 );
		this.PlayerStatus.RemoveAbility( _slot_idx, _update_status );
	}

	/// <summary>
	/// スキルチップを追加 (0で経験値による追加)
	/// </summary>
	/// <param name="add"></param>
	public void AddSkillChip(int _add_num = 0) {
		int add = _add_num;
		// Zero or negative input has the external level-up bonus added. Example: a bonus of 5 with
		// input 0 adds 5, with input -3 adds 2.
		if (add <= 0) { add += GameDataManager.OutSideParam.Param.lvup_skillchip_bonus; }
		SkillChip += add;
	}
#endregion 転職概念
#region ControlCraft
	/// <summary>
	/// クラフトコントロール:作成したレシピ
	/// </summary>
	public void AddProductMakeNum( int _id, int add = 1) {
		if ( c_make_product_num.ContainsKey( _id ) ) {
			// Replaces the Crypt value with a new one holding the sum; a new recipe id starts at
			// the given amount.
			c_make_product_num[ _id ] = new Crypt.cint( c_make_product_num[ _id ].Value + add );
		} else {
			c_make_product_num.Add( _id, new Crypt.cint( add ) );
		}
	}
	public void ClearProductMakeNum() {
		c_make_product_num.Clear();
	}
	public int GetProductMakeNum() {
		int num = 0;
		// Sum of the counts over all recipes.
		foreach( Crypt.cint n in c_make_product_num.Values ){
			num += n.Value;
		}
		return num;
	}

	public void AddCompoMakeNum(uint _add = 1) {
		c_make_compo_num.Value += (int) _add;
	}
	public int GetCompoMakeNum() {
		return c_make_compo_num.Value;
	}
	public void ClearCompoMakeNum() {
		c_make_compo_num.Value = 0;
	}


	/// <summary>
	/// True once a recipe has an entry, even one added with an amount of 0.
	/// </summary>
	public bool IsMakedRecipe( int _id ) { return c_make_product_num.ContainsKey( _id ); }
#endregion ControlCraft
#region ControlPrincessLv
	/// <summary>
	/// プリンセスの状態取得（指定が無かったら現在プリンセス）
	/// </summary>
	public PrincessStatus GetPrincessStatus( uint _princess_id = 0 )
	{
		uint princess_id = _princess_id;
		// An id of 0 means the currently selected princess, and null is returned when none is
		// selected.
		if ( princess_id == 0 ) {
			princess_id = PrincessID;
			if ( princess_id == 0 ) {
				return null;
			}
		}

		if ( m_princessList.ContainsKey( princess_id ) == false ) {
			// The first access to an id creates a default entry (flv 1), which Save will then
			// write out.
			m_princessList.Add( princess_id, new PrincessStatus() );
		}
		return m_princessList[ princess_id ];
	}

	/// <summary>
	/// プリンセスの状態初期化
	/// </summary>
	public void ResetPrincessStatus()
	{
		PrincessID = 0;
		m_princessList.Clear();
	}

	/// <summary>
	/// プリンセスが追放から復帰されているかどうか
	/// </summary>
	/// <param name="_princess_id"></param>
	/// <returns></returns>
	public bool IsRevivedPrincess( uint _princess_id )
	{
		// Goes through GetPrincessStatus, so asking about an unknown id creates its entry.
		PrincessStatus status = GetPrincessStatus( _princess_id );
		if ( status == null ) {
			return false;
		}
		return status.is_revive;
	}

	#endregion ControlPrincessLv
	#region ControlPopularity
	/// <summary>
	/// 町の人気情報
	/// </summary>
	/// <returns></returns>
	public Popular GetPopular( uint _town_id )
	{
		// マスターマップＩＤ
		uint map_id = GDSMapConfig.GetMapBaseID( _town_id );
		// Keys are map base IDs from GDSMapConfig.GetMapBaseID. The first access creates a default
		// entry at level 1 with no progress.
		if ( m_popularList.ContainsKey( map_id ) == false ) {
			m_popularList.Add( map_id, new Popular() );
		}
		return m_popularList[ map_id ];
	}

	/// <summary>
	/// 人気のレベルを返す
	/// </summary>
	/// <param name="_map_id"></param>
	/// <returns></returns>
	public byte GetPopularLv( uint _map_id )
	{
		// マスターマップＩＤ
		uint map_id = GDSMapConfig.GetMapBaseID( _map_id );
		// The id is turned into its base ID here and again inside GetPopular.
		Popular popular = GetPopular( map_id );
		return ( popular != null ) ? popular.lv : (byte)0;
	}

	/// <summary>
	/// 人気のレベルをセット
	/// </summary>
	/// <param name="_map_id"></param>
	/// <param name="_val"></param>
	public void SetPopularLv( uint _map_id, byte _val )
	{
		// マスターマップＩＤ
		uint map_id = GDSMapConfig.GetMapBaseID( _map_id );
		Popular popular = GetPopular( map_id );
		if ( popular != null ) {
			popular.lv = _val;
		}
	}

	/// <summary>
	/// 次のレベルのまでの指定地における現在値の経験値を取得する
	/// </summary>
	/// <param name="_map_id"></param>
	public uint GetPopularNowExp( uint _map_id )
	{
		// マスターマップＩＤ
		uint map_id = GDSMapConfig.GetMapBaseID( _map_id );
		Popular popular = GetPopular( map_id );
		// Returns the experience earned inside the current level, not a level.
		return ( popular != null ) ? popular.next_lv : 0;
	}

	public void SetPopularNextLv( uint _map_id, uint _val )
	{
		// マスターマップＩＤ
		uint map_id = GDSMapConfig.GetMapBaseID( _map_id );
		Popular popular = GetPopular( map_id );
		if ( popular != null ) {
			popular.next_lv = _val;
		}
	}

	/// <summary>
	/// 次のレベルで必要な指定地での総経験値を取得する
	/// </summary>
	/// <param name="_map_id"></param>
	public uint GetPopularNextExp( uint _map_id )
	{
		// マスターマップＩＤ
		uint map_id = GDSMapConfig.GetMapBaseID( _map_id );
		byte now_lv = GetPopularLv( map_id );
		// The requirement depends only on the level, through CalcPopularNextExp.
		return CalcPopularNextExp( map_id, now_lv );
	}

	/// <summary>
	/// 次のレベルで必要な指定地での総経験値を取得する
	/// </summary>
	public static uint CalcPopularNextExp( uint _map_id, byte _now_lv ) {
		// Requirement for the next level, capped through POPULAR_LV_MAX.
		return (uint)GDDCharaStatus.CalcBaseNextExp( _now_lv, (int)POPULAR_LV_MAX );
	}

	/// <summary>
	/// 経験値合計
	/// </summary>
	/// <param name="_map_id"></param>
	/// <returns></returns>
	public uint CalcPopularExpSum( uint _map_id ) {
		// マスターマップＩＤ
		uint map_id = GDSMapConfig.GetMapBaseID( _map_id );
		byte now_lv = GetPopularLv( map_id );
		// 現在のレベルまでの経験値を取得
		uint now_sum = 0;
		// Total experience = the sum of requirements for levels 1 to lv-1 plus progress inside the
		// current level. At level 3 that is need(1) + need(2) + next_lv.
		now_sum = CalcPoplarExpSum( now_lv );
		now_sum += GetPopularNowExp( map_id );
		return now_sum;
	}

	/// <summary>
	/// 指定のレベルに到達するまでの必要な総経験値を計算する
	/// </summary>
	/// <param name="_lv"></param>
	/// <returns></returns>
	public static uint CalcPoplarExpSum( byte _lv ) {
		uint	sum = 0;
		// Levels 0 and 1 give 0, since the loop starts at 1.
		for ( byte l = 1; l < _lv; l++ ) {
			sum += CalcPopularNextExp( 0, l );
		}
		return ( sum );
	}

	/// <summary>
	///  指定レベルを達成するのに必要な次のレベルとの差を計算する
	/// </summary>
	/// <param name="_lv"></param>
	/// <returns></returns>
	public uint CalcPopularExp( byte _lv ) {
		// Passes a fixed set of curve coefficients to GDDCharaStatus.CalcBaseExp with no level
		// cap.
		return (uint)GDDCharaStatus.CalcBaseExp( _lv, int.MaxValue,
												0.00000f,
												0.08940f, 6.9306f, 12.98f,
												5.0f, 1.0f );
	}
	#endregion ControlPopularity
	#region CommonControl
	//
	public delegate uint	CalcNextExp(int _type, byte _lv);
	/// <summary>
	/// The three delegates let _AddExp read requirements and write level and progress without
	/// knowing which system it is updating.
	/// </summary>
	public delegate void	SetLv( int _type, byte _lv, bool _update_exp = true );
	public delegate void	SetExp(int _type , uint _exp);
	/// <summary>
	///  LVUP先のJOBLVのリストを返す
	/// </summary>
	/// <param name="_lv"></param>
	/// <returns></returns>
	public static int GetJobLvCapIdx( byte _lv )
	{
		// Returns the position of an exact match in JOB_LV_CAPS: 35 gives 0, 50 gives 1, any other
		// level -1.
		int	idx = 0;
		foreach ( byte lv_list in JOB_LV_CAPS ) {
			if ( lv_list == _lv ) {
				return	idx;
			}
			++idx;
		}
		return	-1;	// こっちを適用とする、、
	}

	/// <summary>
	/// 目的の経験値取得後のレベルを算出する
	/// </summary>
	/// <param name="_exp">目的の経験値</param>
	/// <param name="_now_lv">現在のLv</param>
	/// <param name="_now_exp">現在の経験値</param>
	private bool _AddExp( uint _exp, int _type, byte _now_lv, uint _now_exp, byte _max_lv, SetLv _set_lv_func, SetExp _set_exp_func, CalcNextExp _next_exp_func ) {
		// Adds _exp to the progress inside the current level and rolls any overflow into later
		// levels. Example: lv 2, progress 30, need(2) 100, add 150: 70 completes level 2, and 80
		// is carried into level 3. If need(3) is 120, it stops there: progress 80, lv 3, returns
		// true.
		byte		lv		= _now_lv;
		uint		exp		= _exp;
		uint		next	= _next_exp_func( _type, _now_lv );
		uint		must	= next - _now_exp;

		while ( exp >= must ) {
			lv++;

			// Reaching _max_lv clamps the level and drops all remaining and stored progress to 0.
			if ( lv >= _max_lv ) { lv = _max_lv; exp = 0; _now_exp = 0; break;	}	// MAX Lv

			exp			-= next - _now_exp;
			_now_exp	= 0;
			next		= _next_exp_func( _type, lv );
			must		= next;
			if ( exp <= 0 ) { break; } //繰越がなくなった
		}
		// Whatever is left after the last completed level becomes the new progress within the
		// level.
		_now_exp		+= exp;
		// 経験値反映
		_set_exp_func( _type, _now_exp );

		// レベルアップ判定
		if ( lv > _now_lv ) {
			// The level is written after the progress, with false as the update flag.
			_set_lv_func( _type, lv, false );
			return true;
		}
		return false;
	}



	/// <summary>
	///  街の人気 指定の場所に経験値を追加する
	/// </summary>
	/// <param name="_map_id">場所のＩＤ</param>
	/// <param name="_exp">追加する経験値</param>
	public bool AddPoplarExp( uint _map_id, uint _exp )
	{
		// Feeds the town's level and in-level progress into _AddExp, with the map id as the type
		// passed back to the setters.
		Popular popular = GetPopular( _map_id );
		if ( popular == null ) {
			return false;
		}
		// For town popularity, next_lv holds the experience earned inside the current level, not a
		// level. The cap is POPULAR_LV_MAX.
		return _AddExp( _exp, (int)_map_id, popular.lv, popular.next_lv, (byte)POPULAR_LV_MAX, SetPopLv, SetPopExp, SetPopNextExp );
	}

	/// <summary>
	/// 人気.レベルをセット
	/// </summary>
	/// <param name="_map_id"></param>
	/// <param name="_lv"></param>
	private void SetPopLv( int _map_id, byte _lv, bool _update_exp = true ) {
		// Goes through SetPopularLv, which turns the id into its base ID itself.
		SetPopularLv( (uint)_map_id, _lv );
	}
	/// <summary>
	/// 人気経験値更新
	/// </summary>
	/// <param name="_map_id"></param>
	/// <param name="_exp"></param>
	private void	SetPopExp( int _map_id, uint _exp )
	{
		// Stores progress into next_lv, which holds in-level experience for towns.
		SetPopularNextLv( (uint)_map_id, _exp );
	}

	/// <summary>
	/// 指定LVの次に必要な経験値を算出する
	/// </summary>
	/// <param name="_map_id"></param>
	/// <param name="_lv"></param>
	private uint	SetPopNextExp( int _map_id, byte _lv )
	{
		// Despite the name it returns the next-level requirement, as the CalcNextExp delegate in
		// _AddExp needs.
		return	(uint)GDDCharaStatus.CalcBaseNextExp( _lv, (int)POPULAR_LV_MAX );
	}

	/// <summary>
	/// チャットの最終日時を取得
	/// </summary>
	/// <param name="_player_id"></param>
	/// <returns></returns>
	public DateTime GetChatLastDate( string _player_id )
	{
		DateTime	date = DateTime.MinValue;
		Crypt.clong	ticks;
		// An unknown player id gives DateTime.MinValue.
		if ( m_chat_last_date.TryGetValue( new Crypt.cstring( _player_id ), out ticks ) )
		{
			date = new DateTime( ticks.Value );
		}
		return	date;
	}

	public void	SetChatLastDate( string _player_id, DateTime _date )
	{
		// Removes any old entry first, because Dictionary.Add throws on a duplicate key.
		RemoveChatLastDate( _player_id );
		m_chat_last_date.Add( new Crypt.cstring( _player_id ), new Crypt.clong( _date.Ticks ) );
	}

	/// <summary>
	///  チャット最終日時を削除
	/// </summary>
	/// <param name="_player_id"></param>
	public bool RemoveChatLastDate( string _player_id )
	{
		Crypt.cstring	key = new Crypt.cstring( _player_id );
		if ( m_chat_last_date.ContainsKey( key ) )
		{
			return	m_chat_last_date.Remove( key );
		}
		return	false;
	}


	/// <summary>
	/// 町NPCリストをセット
	/// </summary>
	/// <param name="_map_id"></param>
	/// <param name="_npc_list"></param>
	public void SetNPCList( uint _map_id, uint[] _npc_list )
	{
		if ( _npc_list == null ) {
			return;
		}
		// An existing entry is overwritten through CopyFrom; a new map id gets an array sized to
		// the input.
		if ( m_npcList.ContainsKey( _map_id ) == true ) {
			m_npcList[ _map_id ].CopyFrom( _npc_list );
		} else {
			m_npcList.Add( _map_id, new Crypt.cArray<Crypt.cuint, uint>( _npc_list.Length ) );
			m_npcList[ _map_id ].CopyFrom( _npc_list );
		}
	}

	/// <summary>
	/// 町NPCリストを取得する
	/// </summary>
	public uint[]	GetNPCList( uint _map_id )
	{
		if ( m_npcList == null ) {
			return	null;
		}
		uint[]	result = null;
		if ( m_npcList.ContainsKey( _map_id ) ) {
			// Converted with the cast operator that cArray defines.
			result = (uint[])m_npcList[ _map_id ];
		}
		return	result;
	}

	/// <summary>
	/// 町NPCリストをクリアする
	/// </summary>
	public void ClearNPCList()
	{
		m_npcList.Clear();
	}

	/// <summary>
	///  討伐した敵情報を加算する
	/// </summary>
	public void	AddEnemyHuntNum( uint _enemy_id, int _num )
	{
		if ( m_enemy_hunt_num == null ) {
			return;
		}
		if ( m_enemy_hunt_num.ContainsKey( _enemy_id ) ) {
			// Replaces the stored Crypt value with the new total; for example, 5 plus 2 gives a
			// fresh value holding 7.
			uint	num = m_enemy_hunt_num[ _enemy_id ].Value;
			m_enemy_hunt_num[ _enemy_id ] = new Crypt.cuint( (uint)( num + _num ) );
		} else {
			m_enemy_hunt_num.Add( _enemy_id, new Crypt.cuint( (uint)_num ) );
		}
	}

	/// <summary>
	/// 討伐敵情報全クリア
	/// </summary>
	public void	ClearEnemyHuntNum()
	{
		m_enemy_hunt_num.Clear();
	}

	/// <summary>
	///  バトル前に入手したパーティーをセット
	/// </summary>
	/// <param name="_enemy_id_array"></param>
	public void SetPreWinEnemy( uint[] _enemy_id_array ) {
		if ( _enemy_id_array == null ) {
			return;
		}
		// Allocates an array matching the input length before copying, so any number of enemy ids
		// fits.
		c_btl_pre_win_enemu_party = new Crypt.cArray<Crypt.cuint, uint>( _enemy_id_array.Length );
		c_btl_pre_win_enemu_party.CopyFrom( _enemy_id_array );
	}

	/// <summary>
	/// バトル前に入手したパーティーを取得する
	/// </summary>
	public uint[] GetPreWinEnemy() {
		if ( c_btl_pre_win_enemu_party == null ) {
			return null;
		}
		
		// Returns a copy, so changes made by the caller do not reach the stored array.
		uint[] enemy_id_list = new uint[c_btl_pre_win_enemu_party.Length];
		c_btl_pre_win_enemu_party.CopyTo( enemy_id_list );
		return enemy_id_list;
	}


	/// <summary>
	/// レベルアップ状態リセット
	/// </summary>
	public void	ClearProgLevelupState()
	{
		m_progress_lavelup_status.Clear();
	}

	/// <summary>
	/// バトルの勝利回数取得
	/// </summary>
	/// <returns></returns>
	public int GetBattleWinNum()
	{
		return c_btl_count.Value;
	}
	
	/// <summary>
	/// バトルの勝利回数記録
	/// </summary>
	public void AddBattleWinNum()
	{
		c_btl_count.Value++;
	}

	/// <summary>
	/// バトルのボス討伐回数取得
	/// </summary>
	/// <returns></returns>
	public int GetBossDefeatNum()
	{
		return c_btl_boss_defeat.Value;
	}
	
	/// <summary>
	/// バトルのボス討伐回数記録
	/// </summary>
	public void AddBossDefeatNum()
	{
		c_btl_boss_defeat.Value++;
	}

	/// <summary>
	/// 拡張バッグクリア
	/// </summary>
	public void ResetBagExtend()
	{
		for ( int i = 0; i < (int)BAG_EXTEND.NUM; ++i ) {
			// Sets all four extend entries to 0.
			BagExtendInfo.extend[i] = 0;
		}
	}

	/// <summary>
	/// IDからランキングのターゲットかを調べる
	/// </summary>
	/// <param name="_id"></param>
	/// <returns></returns>
	public int CheckRankingTarget( uint _id )
	{
		// スペシャルID
		if ( RankingTargetSPIDs != null ) {
			// Special ids are checked first, so an id in both lists returns 1. A plain id returns
			// 2 and an unknown one 0.
			for ( int i = 0; i < RankingTargetSPIDs.Length; ++i ) {
				if ( RankingTargetSPIDs[ i ] == _id ) {
					return 1;
				}
			}
		}
		// 普通のＩＤ
		if ( RankingTargetIDs != null ) {
			for ( int i = 0; i < RankingTargetIDs.Length; ++i ) {
				if ( RankingTargetIDs[ i ] == _id ) {
					return 2;
				}
			}
		}
		return 0;
	}

	#endregion CommonControl
#endregion Control System Function
	//
	
#region IO


	/// <summary>
	/// データをセーブ
	/// </summary>
	public void	Save() {
		// Every key is written relative to "[PlayerData]"; Load pushes the same tag, so both
		// methods must use the same key strings.
		SaveData.PushBaseTag("[PlayerData]");
		{
			for ( int i = 0; i < (int)BAG_EXTEND.NUM; ++i ) {
				// バッグ拡張
				string k = "[" + i + "]";
				SaveData.SaveValueInt( k + "[BagExtend]" , (int)this.BagExtendInfo.extend[i] );
			}
			SaveData.SaveValueInt	( "[MonthlyUsingExpense]", (int)this.MonthlyUsingExpense	);	// 一ヶ月に使用する料金
			// Load assigns this through the Money setter, so the value is clamped again and the
			// achievement update runs.
			SaveData.SaveValueInt	( "[Money]"				, this.Money				);	// オマケ

			SaveData.SaveValueInt	( "[FairyCoinCharge]"		, m_fairy_coin_info.charge		);
			SaveData.SaveValueInt	( "[FairyCoinPremium]"		, m_fairy_coin_info.premium		);
			SaveData.SaveValueInt	( "[FairyCoinFree]"			, m_fairy_coin_info.free		);
			SaveData.SaveValueInt	( "[FairyCoinFreeMax]"		, m_fairy_coin_info.free_max	);

			SaveData.SaveValueInt	( "[FairyPieceMax]"			, (int)FairyPieceMax			);
			SaveData.SaveValueInt	( "[StatusCard]"			, StatusCard					);
			SaveData.SaveValueInt	( "[StaminaPnt]"			, m_stamina_point				);
			// ToBinary packs the DateTime into a long, written as two 32-bit halves; for example,
			// 0x0000000100000002 gives H = 1 and L = 2. Load joins them and calls FromBinary.
			long l		= m_stamina_heal_time.ToBinary();
			SaveData.SaveValueUInt	( "[StaminaTime][H]"		, (uint)(l >> 32)				);
			SaveData.SaveValueUInt	( "[StaminaTime][L]"		, (uint)(l >>  0)				);
			SaveData.SaveValueUShort( "[JobChanged]"			, this.JobChangedFlag			);	// 転職フラグ
			SaveData.SaveValueInt	( "[SkillChip]"				, this.SkillChip				);	// スキルチップ数

			// プリンセス
			SaveData.SaveValueUInt( "[PrincessID]", this.PrincessID );

			// 育成エネルギー源（やる気石）のレベル
			SaveData.SaveValueUInt( "[StoneLv]", this.StoneLv );

			// ラッキーパワー
			SaveData.SaveValueInt( "[LuckyPower]", this.LuckyPower );

			//──────────────────────────────────
			// 装備IDの保存

			// 装備ハンドルリスト数
			SaveData.SaveValueInt ( "[EquipHdl][Length]"	, this.EquipHandleList.Length);
			// Writes the handle count, then for each job the length and keys of its equipment,
			// skill and ability slots; Load reads the lengths first to size its loops.
			for ( int i = 0; i < this.EquipHandleList.Length; ++i ) {
				EquipHandle	handle = this.EquipHandleList[ i ];
				// 装備ハンドル
				SaveData.SaveValueInt ( "[EquipHdl][" + i + "][Equip][Length]", handle.equip_slot.Length);
				for ( int h = 0; h < handle.equip_slot.Length; ++h ) {
					SaveData.SaveValueInt ( "[EquipHdl][" + i + "][Equip][" + h + "]"		, handle.equip_slot[h].key								);
				}
				// スキルハンドル
				SaveData.SaveValueInt ( "[EquipHdl][" + i + "][Skill][Length]"		, handle.skill_slot.Length);
				for ( int h = 0; h < handle.skill_slot.Length; ++h ) {
					SaveData.SaveValueInt ( "[EquipHdl][" + i + "][Skill][" + h + "]"		, handle.skill_slot[h].key								);
				}
				// アビリティハンドル
				SaveData.SaveValueInt ( "[EquipHdl][" + i + "][Ability][Length]"		, handle.ability_slot.Length);
				for ( int h = 0; h < handle.ability_slot.Length; ++h ) {
					SaveData.SaveValueInt ( "[EquipHdl][" + i + "][Ability][" + h + "]"		, handle.ability_slot[h].key								);
				}
			}

			//──────────────────────────────────
			// 現在位置情報

			// 現在位置情報：フィールドID
			SaveData.SaveValueUInt	( "[CurFieldID]"		, this.CurFieldID			);
			// 現在位置情報：マップID
			SaveData.SaveValueUInt	( "[CurMapID]"			, this.CurMapID				);
			// 現在位置情報：マップ移動ポイント名
			SaveData.SaveValueString( "[CurMapPnt]"			, this.CurMapPoint			);
			// 現在位置情報：街のスポット
			SaveData.SaveValueInt	( "[CurTownSpot]"		, (int) this.CurTownSpot	);

			//──────────────────────────────────
			// 最新の街に戻る時の位置情報

			// 最新の街：フィールドID
			SaveData.SaveValueUInt	( "[LastTownID]"		, this.LastTownID			);
			// 最新の街：マップ移動ポイント名
			SaveData.SaveValueString( "[LastTownPnt]"		, this.LastTownPoint		);

			SaveData.SaveValueBool	( "[IsJumpSpot]", 		this.IsJumpSpot			);


			//──────────────────────────────────
			// 騎乗物のマウントＩＤ情報
			SaveData.SaveValueInt	( "[MountItem]"		, (int)this.MountItem			);
			SaveData.SaveValueInt	( "[RideType]"		, (int)this.RideType			);

			//──────────────────────────────────

			// ダンジョン情報
			SaveData.SaveValueInt	( "[CurDugType]"		, (int)this.CurDugType			);

			// バトル情報
			SaveData.SaveValueInt	( "[BtlRslt]"			, (int)this.BattleResult		);
			SaveData.SaveValueInt	( "[BtlFeverGauge]"		, this.BattleFeverGauge	);
			SaveData.SaveValueInt	( "[BtlEncSeed]"		, this.BattleEncountSeed	);

			// 錬金したレシピとその数
			SaveData.SaveValueInt( "[MakeProduct][Length]", this.c_make_product_num.Count );
			int	make_product_index	= 0;
			// Entries are numbered by enumeration order; the recipe id is stored with each one, so
			// the order does not matter on load.
			foreach ( var data in c_make_product_num ) {
				SaveData.SaveValueInt( "[MakeProduct][" + make_product_index 	+ "][Recipe]", data.Key );
				SaveData.SaveValueInt( "[MakeProduct][" + make_product_index 	+ "][Num]", data.Value.Value );
				++make_product_index;
			}
			// 合成素材数
			SaveData.SaveValueInt( "[MakeCompoNum]", this.c_make_compo_num.Value );
			//
			// プリンセス
			int	princess_index = 0;
			SaveData.SaveValueInt( "[Princess][Length]", m_princessList.Count );
			foreach ( KeyValuePair<uint, PrincessStatus> data in m_princessList ) {
				SaveData.SaveValueUInt( "[Princess][" + princess_index	+ "][ID]",		data.Key );
				SaveData.SaveValueByte( "[Princess][" + princess_index	+ "][FLV]",		data.Value.flv );
				SaveData.SaveValueUInt( "[Princess][" + princess_index	+ "][FP]",		data.Value.fp );
				SaveData.SaveValueUInt( "[Princess][" + princess_index	+ "][COM]",		data.Value.com );
				SaveData.SaveValueBool( "[Princess][" + princess_index 	+ "][IsRevive]", data.Value.is_revive );

				Debug.Log( "[Princess][" + princess_index + "][UsedList]" );
				List<int>	used_cmd_list = new List<int>();
				foreach( Crypt.cint cmd_id in data.Value.c_used_cmd_list ) {
					Debug.Log( cmd_id.Value );
					used_cmd_list.Add( cmd_id.Value );
				}
				SaveData.SaveValueIntArray( "[Princess][" + princess_index + "][UsedList]", used_cmd_list.ToArray() );
				++princess_index;
			}



			SaveData.SaveValueInt	( "[PartyNum]", PartyNum );	// パーティ数
			// Only the first PartyNum statuses are written, each under "[Chara][i]" prefixes.
			for ( int i = 0; i < PartyNum; ++i ) {
				m_partyStatus[i].Save( "[Chara][" + i + "]" );
			}
			// 町人気情報
			int	popular_index	= 0;
			SaveData.SaveValueInt( "[Popular][Length]", m_popularList.Count );
			foreach ( KeyValuePair<uint, Popular> data in m_popularList ) {
				SaveData.SaveValueUInt( "[Popular][" + popular_index	+ "][TownID]",	data.Key );
				SaveData.SaveValueByte( "[Popular][" + popular_index	+ "][Lv]",	data.Value.lv );
				SaveData.SaveValueUInt( "[Popular][" + popular_index	+ "][NextLv]",	data.Value.next_lv );
				++popular_index;
			}
			// 町NPCリスト情報
			SaveData.SaveValueInt( "[NPC][Length]", m_npcList.Count );
			int	npc_index	= 0;
			foreach ( KeyValuePair<uint, Crypt.cArray<Crypt.cuint, uint>> data in m_npcList ) {
				SaveData.SaveValueUInt( "[NPC][" + npc_index	+ "][ID]",	data.Key );
				SaveData.SaveValueUIntArray(  "[NPC][" + npc_index	+ "][CharaID]", (uint[])data.Value);
				++npc_index;
			}

			//-----

			SaveData.SaveValueString ( "[GDKEY]"			, this.ServerGDKey		);

			//-----
			// 招待コード
			SaveData.SaveValueString ( "[INVCODE]"			, this.InvitationCode		);
			//-----
			// カメレース
			SaveData.SaveValueUInt( "[Turtle][Sel1st]"			, this.Turtle.sel_1st_id	);
			SaveData.SaveValueUInt( "[Turtle][Sel2nd]"			, this.Turtle.sel_2nd_id	);
			SaveData.SaveValueFloat( "[Turtle][BetRate]"		, this.Turtle.bet_rate		);
			SaveData.SaveValueUInt( "[Turtle][BetNum]"			, this.Turtle.bet_num		);
			SaveData.SaveValueByte( "[Turtle][ClearNum]"		, this.TurtleClearNum		);

			// チャット最終日時
			SaveData.SaveValueInt("[ChatDate][Length]", m_chat_last_date.Count);
			int u = 0;
			foreach (var data in m_chat_last_date)
			{
				SaveData.SaveValueString("[ChatDate][" + u + "][PlayerID]", data.Key.Value);
				// The tick count is split into a low half (DateD) and a high half (DateU).
				SaveData.SaveValueUInt("[ChatDate][" + u + "][DateD]", (uint)(data.Value.Value & 0xFFFFFFFF));
				SaveData.SaveValueUInt("[ChatDate][" + u + "][DateU]", (uint)(data.Value.Value >> 32));
				++u;
			}

			//--------
			// ヘルム情報
			//--------
			if ( PlayerStatus.HelmVisible != GDDCharaStatus.EQUIP_VISIBLE.VISIBLE ) {
				// When the helm is not VISIBLE, the player's hide state is copied into IsHideHelm
				// before saving; Load copies it back only when the helm is VISIBLE.
				IsHideHelm				= PlayerStatus.IsHelmHide;	// 権限アクセサ
			}
			SaveData.SaveValueBool( "[HideHelm]"			, this.IsHideHelm		);

			//--------
			// ダンジョン攻略禁止リスト情報
			//--------
			int	dungeon_lock_index = 0;
			SaveData.SaveValueInt( "[DugLock][Num]", DungeonLockList.Count );
			foreach( DungeonLockInfo info in  DungeonLockList.Values ) {
				long ltime = info.m_lock_time.Ticks;

				SaveData.SaveValueUInt( "[DugLock][" + dungeon_lock_index + "][MapID]",		info.m_map_id );
				// Both halves are written as int. Load masks them with 0xFFFFFFFF to undo sign
				// extension: a low half of 0x80000000 is saved as -2147483648 and masked back.
				SaveData.SaveValueInt( "[DugLock][" + dungeon_lock_index + "][TimeH]",		(int)( ltime >> 32 ) );
				SaveData.SaveValueInt( "[DugLock][" + dungeon_lock_index + "][TimeL]",		(int)( ltime & 0xFFFFFFFF ) );
				++dungeon_lock_index;
			}

			//--------
			// 討伐敵情報
			//--------
			SaveData.SaveValueInt ( "[EnemyHunt][Num]", m_enemy_hunt_num.Count );
			// Entries are numbered by enumeration order and keep their enemy id.
			int	hunt_no = 0;
			if ( m_enemy_hunt_num.Count > 0 ) {
				foreach ( KeyValuePair<uint, Crypt.cuint> data in m_enemy_hunt_num ) {
					SaveData.SaveValueUInt ( "[EnemyHunt][" + hunt_no + "][EnemyID]", data.Key );
					SaveData.SaveValueUInt ( "[EnemyHunt][" + hunt_no + "][HuntNum]", data.Value.Value );
					++hunt_no;
				}
			}

			//--------
			// 進行中のレベルアップ情報
			//--------
			SaveData.SaveValueInt( "[Proglvup][Job]"					, m_progress_lavelup_status.job );
			SaveData.SaveValueInt( "[Proglvup][current_level]"			, m_progress_lavelup_status.current_level );
			SaveData.SaveValueUInt( "[Proglvup][current_exp]"			, m_progress_lavelup_status.current_exp );
			SaveData.SaveValueInt( "[Proglvup][getting_exp]" 					, m_progress_lavelup_status.getting_exp );
			SaveData.SaveValueInt( "[Proglvup][getting_skilltip]" 				, m_progress_lavelup_status.getting_skilltip);
			SaveData.SaveValueInt( "[Proglvup][level]"					, m_progress_lavelup_status.level );
			SaveData.SaveValueUInt( "[Proglvup][exp]"					, m_progress_lavelup_status.exp );
			SaveData.SaveValueInt( "[Proglvup][hp]"						, m_progress_lavelup_status.hp );
			SaveData.SaveValueInt( "[Proglvup][mp]"						, m_progress_lavelup_status.mp );
			SaveData.SaveValueBool( "[Proglvup][level_up]"				, m_progress_lavelup_status.level_up );

			//--------
			// ヴロンドラゴンダンジョンに入ったかどうか
			//--------
			SaveData.SaveValueBool( "[Vron][Dug]", VronDungeonFlag );

			//--------
			// バトル情報
			//--------
			SaveData.SaveValueInt( "[BattleData][WinNum]", this.GetBattleWinNum()		);
			SaveData.SaveValueInt( "[BattleData][BossDefeatNum]", this.GetBossDefeatNum()		);

			//--------
			// ワールドシャッフル発生時間
			//--------
			long lw			= this.PrevWorldShuffleTime.ToBinary();
			// The ToBinary value is written as high and low 32-bit halves.
			SaveData.SaveValueUInt( "[PrevWorldShuffleTime][H]", (uint)(lw >> 32));
			SaveData.SaveValueUInt( "[PrevWorldShuffleTime][L]", (uint)(lw >> 0));

			//--------
			// 以前プレイした時間
			//--------
			long u_prev_play_date = DateTime.Now.Ticks;
			// The tick count is split into high and low 32-bit halves.
			SaveData.SaveValueUInt( "[PrevPlayDate][H]", (uint)(u_prev_play_date >> 32) );
			// The time stored is the save moment, not m_prev_play_date.
			SaveData.SaveValueUInt( "[PrevPlayDate][L]", (uint)u_prev_play_date );

			//--------
			// 新しい情報が存在するかどうか
			//--------

			// 黒い噂
			SaveData.SaveValueBool( "[GrandBoss][New]"				, m_is_exist_new_grand_boss_ticket.Value	);
			// Key count first, then each CRC key; Load adds them to the existing key list in this
			// order.
			SaveData.SaveValueInt( "[GrandBoss][TicketKey][Num]"	, m_grand_boss_ticket_key_list.Count );
			for ( int i=0;i<m_grand_boss_ticket_key_list.Count; ++i ) {
				SaveData.SaveValueUInt( "[GrandBoss][TicketKey][" + i + "]"			, m_grand_boss_ticket_key_list[i].Value	);
			}
			SaveData.SaveValueInt( "[GrandBoss][Recive][H]"								, (int)(m_grand_boss_ticket_last_recive_time.Value >> 32));
			SaveData.SaveValueInt( "[GrandBoss][Recive][L]"								, (int)(m_grand_boss_ticket_last_recive_time.Value >> 0));

			SaveData.SaveValueInt( "[GrandBoss][ObjID]"									, m_grand_boss_obj_id );
			SaveData.SaveValueByte( "[GrandBoss][UseTicketNum]"							, m_use_grand_boss_ticket_today.Value );
			// ボス討伐済み情報
			SaveData.SaveValueBool( "[GrandBoss][PrevWinGraBoss]", IsPrevGrandBossWin);
			//接触時の勝利心情状態チェック
			SaveData.SaveValueBool( "[GrandBoss][WinGraBoss]", IsGrandBossWin);
			//--------
			// ランキング情報
			//--------
			SaveData.SaveValueInt( "[Ranking][EventID]", Ranking.last_event_id );

			//--------
			// シェア受け取り情報
			//--------
			SaveData.SaveValueInt( "[SNS][Recive][H]", (int)(m_sns_share_last_recive_time.Value >> 32));
			SaveData.SaveValueInt( "[SNS][Recive][L]", (int)(m_sns_share_last_recive_time.Value >> 0));

			//--------
			// クリアしたストーリー数
			//--------
			SaveData.SaveValueInt( "[Quest][PrevCompQuestNum]"	, (int)this.PrevStoryCompNum				);

			// Pops the base tag pushed at the start.
			SaveData.PopBaseTag();
		}
	}

	/// <summary>
	/// Reads only FairyPieceMax under the same tag as Load and puts back 1500 when the stored value
	/// is 0.
	/// </summary>
	public void	PreLoad( string _version ) {
		SaveData.PushBaseTag("[PlayerData]");
		{
			FairyPieceMax = (uint)SaveData.LoadValueInt	("[FairyPieceMax]");
			if (FairyPieceMax == 0) {
				FairyPieceMax = 1500; // ゲーム標準5に対し、5*300(1日のプレイ上限)=1500で初期化
			}
		}
		SaveData.PopBaseTag();
	}

	public void	Load( string _version ) {
		// 最初は全て新規作成で初期化する
		for( int i=0;i<PARTY_MAX_NUM;++i) {
			// Fresh statuses replace every slot before any reading. Key choice avoids the keys of
			// statuses still in the slots being replaced.
			this.m_partyStatus[i] = CreateCharaStatus();
		}

		SaveData.PushBaseTag("[PlayerData]");
		{
			for ( int i = 0; i < (int)BAG_EXTEND.NUM; ++i ) {
				// バッグ拡張
				string k = "[" + i + "]";
				// Fills each bag extend entry from its own key.
				this.BagExtendInfo.extend[i]	= (uint)SaveData.LoadValueInt( k + "[BagExtend]" );
			}
			this.MonthlyUsingExpense		= (uint)SaveData.LoadValueInt("[MonthlyUsingExpense]"	);	// 一ヶ月に使用する料金
			this.Money = SaveData.LoadValueInt("[Money]"				);	// オマケ

			m_fairy_coin_info.charge		= SaveData.LoadValueInt("[FairyCoinCharge]"		);
			m_fairy_coin_info.premium		= SaveData.LoadValueInt("[FairyCoinPremium]"	);
			m_fairy_coin_info.free			= SaveData.LoadValueInt("[FairyCoinFree]"		);
			m_fairy_coin_info.free_max		= SaveData.LoadValueInt("[FairyCoinFreeMax]"	);

			FairyPieceMax					= (uint)SaveData.LoadValueInt	("[FairyPieceMax]"		);
			StatusCard						= SaveData.LoadValueInt	("[StatusCard]"				);
			if (FairyPieceMax == 0) {
				FairyPieceMax = 1500; // ゲーム標準5に対し、5*300(1日のプレイ上限)=1500で初期化
			}

			m_stamina_point					= SaveData.LoadValueInt("[StaminaPnt]"					);
			ulong upH						= SaveData.LoadValueUInt("[StaminaTime][H]"			);
			ulong upL						= SaveData.LoadValueUInt("[StaminaTime][L]"			);	
			// Joins the halves written by Save back into one long; FromBinary turns it into the
			// pending heal time.
			long ul							= (long)( (upH << 32) + upL );
			m_stamina_heal_time	= DateTime.FromBinary( ul );
			this.JobChangedFlag				= SaveData.LoadValueUShort("[JobChanged]"			);	// 転職フラグ
			SkillChip						= SaveData.LoadValueInt	("[SkillChip]"				);	// スキルチップ数


			// プリンセス
			PrincessID						= SaveData.LoadValueUInt	("[PrincessID]"				);

			// 育成エネルギー源（やる気石）のレベル
			this.StoneLv					= (byte)SaveData.LoadValueUInt( "[StoneLv]" );
			// A stored 0 becomes 1.
			int stoneLv	= ( (this.StoneLv > 0) ? ( this.StoneLv ) : ( 1 ) );
			this.StoneLv	= (byte)stoneLv;

			// ラッキーパワー
			this.LuckyPower					= SaveData.LoadValueInt	("[LuckyPower]"				);

			//────────────────────────────────────────
			// 現在位置情報

			// 現在位置情報：フィールドID
			this.CurFieldID					= SaveData.LoadValueUInt	("[CurFieldID]"		);
			// 現在位置情報：マップID
			this.CurMapID					= SaveData.LoadValueUInt	("[CurMapID]"		);
			// 現在位置情報：マップ移動ポイント名
			this.CurMapPoint				= SaveData.LoadValueString("[CurMapPnt]"	);
			// 現在位置情報：街のスポット
			this.CurTownSpot				= (GDSTownConfig.SPOT_TYPE)SaveData.LoadValueInt("[CurTownSpot]"	);

			//───────────────────────────────────────
			// 最新の街に戻る時の位置情報
			// 最新の街：フィールドID
			this.LastTownID					= SaveData.LoadValueUInt	("[LastTownID]"	);
			// 最新の街：マップ移動ポイント名
			this.LastTownPoint				= SaveData.LoadValueString("[LastTownPnt]"	);

			this.IsJumpSpot = SaveData.LoadValueBool("[IsJumpSpot]"	);

			//────────────────────────────────────────
			// マウントＩＤ情報
			this.MountItem					= (uint)SaveData.LoadValueInt("[MountItem]"	);
			// Read as an int so the range check on the next line can catch values at or above
			// RideType.Max.
			int	ride_type					= SaveData.LoadValueInt("[RideType]");
			// Out-of-range ride types fall back to None.
			this.RideType					= ( ride_type >= (int)GDSRideConfig.RideType.Max ) ? ( GDSRideConfig.RideType.None ) : ( (GDSRideConfig.RideType)ride_type );

			//────────────────────────────────────────

			// ダンジョン情報
			this.CurDugType					= (DungeonType)SaveData.LoadValueInt("[CurDugType]"	);

			//────────────────────────────────────────
			// 装備IDの保存

			// 装備ハンドルリストの数
			for (int i = 0, length = SaveData.LoadValueInt("[EquipHdl][Length]"); i < length; ++i) {
				// Assumes the saved handle and slot counts fit the four handles and their
				// fixed-size arrays.
				EquipHandle	handle = this.EquipHandleList[i];

				// 装備ハンドル
				for ( int x = 0, num = SaveData.LoadValueInt( "[EquipHdl][" + i + "][Equip][Length]" ); x < num; ++x ) {
					handle.equip_slot[x]	= new INVENTORY_HANDLE( SaveData.LoadValueInt( "[EquipHdl][" + i + "][Equip][" + x + "]" ) );
				}
				// スキルハンドル
				for ( int x = 0, num = SaveData.LoadValueInt( "[EquipHdl][" + i + "][Skill][Length]" ); x < num; ++x ) {
					handle.skill_slot[x]	= new INVENTORY_HANDLE( SaveData.LoadValueInt( "[EquipHdl][" + i + "][Skill][" + x + "]" ) );
				}
				// アビリティハンドル
				for ( int x = 0, num = SaveData.LoadValueInt( "[EquipHdl][" + i + "][Ability][Length]" ); x < num; ++x ) {
					handle.ability_slot[x]	= new INVENTORY_HANDLE( SaveData.LoadValueInt( "[EquipHdl][" + i + "][Ability][" + x + "]" ) );
				}
			}

			// バトル情報
			this.BattleResult				= (BattleManager.BattleResult)SaveData.LoadValueInt( "[BtlRslt]"		);
			this.BattleFeverGauge			= SaveData.LoadValueInt( "[BtlFeverGauge]"		);
			this.BattleEncountSeed			= SaveData.LoadValueInt( "[BtlEncSeed]"		);

			// 錬金したレシピとその数
			int	make_product_num	= SaveData.LoadValueInt( "[MakeProduct][Length]" );
			// Entries are added to the existing dictionary; Dictionary.Add throws if a recipe is
			// already present.
			for ( int i = 0; i < make_product_num; ++i ) {
				int recipe	= SaveData.LoadValueInt( "[MakeProduct][" + i 	+ "][Recipe]" );
				Crypt.cint num	= new Crypt.cint( SaveData.LoadValueInt( "[MakeProduct][" + i 	+ "][Num]" ) );
				c_make_product_num.Add( recipe, num );
			}
			// 合成数
			this.c_make_compo_num.Value	= SaveData.LoadValueInt( "[MakeCompoNum]" );

			for ( int i = 0, num_princess = SaveData.LoadValueInt( "[Princess][Length]" ); i < num_princess; ++i ) {
				uint				princess_id	= SaveData.LoadValueUInt( "[Princess][" + i	+ "][ID]" );
				// Runs after PrincessID is loaded, so a saved id of 0 means the selected princess.
				PrincessStatus	status		= GetPrincessStatus( princess_id );
				status.flv			= SaveData.LoadValueByte	( "[Princess][" + i	+ "][FLV]" );
				status.fp			= SaveData.LoadValueUInt	( "[Princess][" + i + "][FP]" );
				status.com			= SaveData.LoadValueUInt	( "[Princess][" + i + "][COM]" );
				status.is_revive	= SaveData.LoadValueBool	( "[Princess][" + i + "][IsRevive]" );

				int[]	used_cmd_index_list = SaveData.LoadValueIntArray( "[Princess][" + i + "][UsedList]" );
				if ( used_cmd_index_list != null ) {
					Debug.Log( "[Princess][" + i + "][UsedList]" );
					foreach ( int cmd_id in used_cmd_index_list ) {
						Debug.Log( cmd_id );
						status.AddUsedCommandList( cmd_id );
					}
				}
			}


			// Only the first PartyNum slots are read. If a status has no main weapon afterwards,
			// the job's first initial item is written straight into the status.
			this.PartyNum = SaveData.LoadValueInt( "[PartyNum]" );	// パーティ数
			for ( int i = 0; i < this.PartyNum; ++i ) {
				GDDCharaStatus	status = m_partyStatus[i];
				status.Load( "[Chara][" + i + "]" ,_version);
				// 主人公なのに装備が付与されていない場合は保険を含めて装備させる
				GDDCharaStatus.EquipItemStatus equip = status.EquipSlot[0];
				if ( equip == null  || equip.item_id == 0 )  {
					GDSCharaParam.CharaParam	chara_param	= GameDataManager.CharaParam.SearchCharaParam( status.CurJobID );
					status.SetEquip( GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON, chara_param.init_equip[0], 0, null, true );
				}
			}


			// Repair pass over all four job handles. A slot whose handle gives no inventory item,
			// or an empty slot of the current job, is fixed: slot 0 takes the job's initial weapon
			// handle if the inventory holds one, and other slots become empty.
			for ( int slot_pos = 0; slot_pos < 4; ++slot_pos ) {
				GDDPlayerData.EquipHandle	handle = this.EquipHandleList[ slot_pos ];

				for ( int i = 0; i < GDDCharaStatus.EQUIUP_PARTS_NUM; ++i ) {
					if ( ( handle.equip_slot[ i ].IsNull == false && PlayDataManager.InventoryStatus.GetItemID( handle.equip_slot[ i ] ) == 0 )||
						( handle.equip_slot[ i ].IsNull == true && slot_pos == this.PlayerStatus.CurJobIndex
						)
					) {
						if ( i == 0 ) {
							// Looks up CharaParamList by the handle index, so the list order
							// matches job index order.
							GDSCharaParam.CharaParam	chara_param	= GameDataManager.CharaParam.CharaParamList[ slot_pos ];
							INVENTORY_HANDLE[]			hdl			= PlayDataManager.InventoryStatus.SearchHandle( chara_param.init_equip[ 0 ] );
							if ( hdl != null ) {
								handle.equip_slot[ 0 ]	= hdl[ 0 ];
								if ( slot_pos == this.PlayerStatus.CurJobIndex ) {
									// When the repair touches the current job,
									// IsContinueUpdateEquip is set on PlayDataManager.
									PlayDataManager.IsContinueUpdateEquip = true;
								}
							}
						} else {
							handle.equip_slot[ i ] = new INVENTORY_HANDLE( 0 );
						}
					}
				}
			}

			EquipHandle	equip_handle	= this.CurEquipHandle;
			for ( int i = 0; i < GDDCharaStatus.EQUIUP_PARTS_NUM; ++i ) {
				// Applies the current job's repaired slots through SetEquip, which sets inventory
				// equip flags and pushes item data into PlayerStatus.
				SetEquip( (GDDCharaStatus.EQUIUP_PARTS)i, equip_handle.equip_slot[ i ], false );
			}


			// 町人気情報
			for ( int i = 0, num = SaveData.LoadValueInt( "[Popular][Length]" ); i < num; ++i ) {
				uint	map_id	= SaveData.LoadValueUInt( "[Popular][" + i + "][TownID]" );
				// Goes through GetPopular, so the saved ids are turned into base map IDs again.
				Popular	popular	= GetPopular( map_id );
				popular.lv		= SaveData.LoadValueByte( "[Popular][" + i + "][Lv]" );
				popular.next_lv	= SaveData.LoadValueUInt( "[Popular][" + i + "][NextLv]" );
			}
			// 町NPCリスト情報
			for ( int i = 0, num = SaveData.LoadValueInt( "[NPC][Length]" ); i < num; ++i ) {
				uint	map_id	= SaveData.LoadValueUInt( "[NPC][" + i + "][ID]" );
				uint[]	npclist	= SaveData.LoadValueUIntArray( "[NPC][" + i + "][CharaID]" );
				SetNPCList( map_id, npclist );
			}
			this.ServerGDKey	= SaveData.LoadValueString	( "[GDKEY]" );

			//-----
			// 招待コード
			this.InvitationCode	= SaveData.LoadValueString	( "[INVCODE]" );
			//-----
			// カメレース
			//-----
			uint	sel_1st_id	= SaveData.LoadValueUInt	( "[Turtle][Sel1st]"	);
			uint	sel_2nd_id	= SaveData.LoadValueUInt	( "[Turtle][Sel2nd]"	);
			float	bet_rate	= (float)SaveData.LoadValueFloat( "[Turtle][BetRate]" );
			uint	bet_num		= SaveData.LoadValueUInt	( "[Turtle][BetNum]"	);
			this.Turtle.sel_1st_id	= sel_1st_id;
			this.Turtle.sel_2nd_id	= sel_2nd_id;
			this.Turtle.bet_rate	= bet_rate;
			this.Turtle.bet_num		= bet_num;
			this.TurtleClearNum		= SaveData.LoadValueByte( "[Turtle][ClearNum]" );

			// チャット最終日時リストを取得
			for (int i = 0, num = SaveData.LoadValueInt("[ChatDate][Length]"); i < num; ++i)
			{
				string date_id = SaveData.LoadValueString("[ChatDate][" + i + "][PlayerID]");
				ulong	crc			= SaveData.LoadValueUInt("[ChatDate][" + i + "][DateD]");					
				ulong	ctx				= SaveData.LoadValueUInt("[ChatDate][" + i + "][DateU]");
				Debug.Log(date_id);
				Debug.Log( new System.DateTime((long)ctx << 32 | (long)crc) );
				// Joins high and low into ticks; Dictionary.Add throws if a player id appears
				// twice in the save.
				m_chat_last_date.Add( new Crypt.cstring( date_id ), new Crypt.clong( (long)ctx << 32 | (long)crc ) );
			}



			// The stored flag reaches PlayerStatus only when its helm is VISIBLE.
			IsHideHelm				= SaveData.LoadValueBool( "[HideHelm]" );
			if ( PlayerStatus.HelmVisible == GDDCharaStatus.EQUIP_VISIBLE.VISIBLE ) {
				PlayerStatus.IsHelmHide = IsHideHelm;
			}


			//--------
			// 攻略禁止ダンジョンマップ情報
			//--------
			m_dug_lock_list.Clear();
			{
				for ( int i = 0, num = SaveData.LoadValueInt( "[DugLock][Num]" ); i < num; ++i ) {
					uint	map_id	= SaveData.LoadValueUInt( "[DugLock][" + i + "][MapID]" );
					long	ltime_h	= SaveData.LoadValueInt( "[DugLock][" + i + "][TimeH]" );
					long	ltime_l	= SaveData.LoadValueInt( "[DugLock][" + i + "][TimeL]" );
					// Masks both halves to undo int sign extension. Example: H = -1 gives a
					// negative long, which fails the range check below and is skipped.
					long	ltime	= ( (ltime_h & 0xFFFFFFFF) << 32 ) | ( ltime_l & 0xFFFFFFFF );

					if (		ltime < DateTime.MinValue.Ticks
							||	ltime > DateTime.MaxValue.Ticks )
					{
						continue;
					}

					DungeonLockInfo	info = new DungeonLockInfo();
					info.m_map_id		= map_id;
					info.m_lock_time	= new DateTime( ltime );

					// Dictionary.Add throws if two saved entries share a map id.
					m_dug_lock_list.Add( map_id, info );
				}
			}

			//--------
			// 討伐敵情報
			//--------
			this.ClearEnemyHuntNum();
			int num_hunt	= SaveData.LoadValueInt( "[EnemyHunt][Num]" );
			if ( num_hunt > 0 ) {
				for ( int i = 0; i < num_hunt; ++i ) {
					// Ids and counts are read as int and cast to uint.
					int	enemy_id	= SaveData.LoadValueInt( "[EnemyHunt][" + i + "][EnemyID]" );
					int hunt_num	= SaveData.LoadValueInt( "[EnemyHunt][" + i + "][HuntNum]" );
					m_enemy_hunt_num.Add( (uint)enemy_id, new Crypt.cuint( (uint)hunt_num ) );
				}
			}

			//--------
			// 進行中のレベルアップ情報
			//--------
			this.ClearProgLevelupState();
			{
				m_progress_lavelup_status.job					= SaveData.LoadValueInt( "[Proglvup][Job]"					);
				m_progress_lavelup_status.current_level			= SaveData.LoadValueInt( "[Proglvup][current_level]"		);
				m_progress_lavelup_status.current_exp			= SaveData.LoadValueUInt( "[Proglvup][current_exp]"	);
				m_progress_lavelup_status.getting_exp			= SaveData.LoadValueInt( "[Proglvup][getting_exp]"			);
				m_progress_lavelup_status.getting_skilltip		= SaveData.LoadValueInt( "[Proglvup][getting_skilltip]"	);
				m_progress_lavelup_status.level					= SaveData.LoadValueInt( "[Proglvup][level]"				);
				m_progress_lavelup_status.exp					= SaveData.LoadValueUInt( "[Proglvup][exp]"			);
				m_progress_lavelup_status.hp					= SaveData.LoadValueInt( "[Proglvup][hp]"					);
				m_progress_lavelup_status.mp					= SaveData.LoadValueInt( "[Proglvup][mp]"					);
				m_progress_lavelup_status.level_up				= SaveData.LoadValueBool( "[Proglvup][level_up]"			);
			}

			//--------
			// ヴロンドラゴンダンジョンに入ったかどうか
			//--------
			VronDungeonFlag	= SaveData.LoadValueBool( "[Vron][Dug]"				);

			//--------
			// バトル情報
			//--------
			c_btl_count.Value				= SaveData.LoadValueInt( "[BattleData][WinNum]"			);
			c_btl_boss_defeat.Value			= SaveData.LoadValueInt( "[BattleData][BossDefeatNum]"			);

			//--------
			// ワールドシャッフル発生時間
			//--------
			long lw			= this.PrevWorldShuffleTime.ToBinary();
			// The high half keeps its sign and the low half is masked; an out-of-range result
			// leaves the construction-time value (DateTime.Now).
			long lw_h		= SaveData.LoadValueInt( "[PrevWorldShuffleTime][H]");
			long lw_l		= SaveData.LoadValueInt( "[PrevWorldShuffleTime][L]") & 0xFFFFFFFF;
			long lwt		= (lw_h << 32) | (lw_l);
			if (		lwt >= DateTime.MinValue.Ticks
					&&	lwt <= DateTime.MaxValue.Ticks )
			{
				this.PrevWorldShuffleTime	= new DateTime( lwt );
			}
			
			//--------
			// 以前プレイした時間
			//--------
			long u_prev_play_date = PrevPlayDate.ToBinary();
			// Same joining as above; an out-of-range result leaves PrevPlayDate at its
			// construction-time DateTime.Now.
			long u_prev_play_date_1 = SaveData.LoadValueInt( "[PrevPlayDate][H]" );
			long u_prev_play_date_2 = SaveData.LoadValueInt( "[PrevPlayDate][L]" ) & 0xFFFFFFFF;
			long u_prev_play_date_3 = (u_prev_play_date_1 << 32) | ( u_prev_play_date_2);
			if ( u_prev_play_date_3 >= DateTime.MinValue.Ticks && u_prev_play_date_3 <= DateTime.MaxValue.Ticks )
			{
			PrevPlayDate = new DateTime ( u_prev_play_date_3 );
			}
			//--------
			// 新しい情報が存在するかどうか
			//--------

			// 黒い噂
			m_is_exist_new_grand_boss_ticket.Value	= SaveData.LoadValueBool( "[GrandBoss][New]" );
			int num_ticket_key						= SaveData.LoadValueInt( "[GrandBoss][TicketKey][Num]" );
			// Keys are added to the existing list without clearing it.
			for ( int i=0;i<num_ticket_key;++i ) {
				Crypt.cuint	key					= new Crypt.cuint( SaveData.LoadValueUInt( "[GrandBoss][TicketKey][" + i + "]" ) );
				m_grand_boss_ticket_key_list.Add( key );
			}

			long l_recive_ticks_h						= SaveData.LoadValueInt( "[GrandBoss][Recive][H]" );
			long l_recive_ticks_l						= SaveData.LoadValueInt( "[GrandBoss][Recive][L]" ) & 0xFFFFFFFF;
			long l_recive_ticks							= ( l_recive_ticks_h << 32 ) | l_recive_ticks_l;
			// A value out of range leaves the receive time unchanged.
			if ( l_recive_ticks >= DateTime.MinValue.Ticks && l_recive_ticks <= DateTime.MaxValue.Ticks ) {
				m_grand_boss_ticket_last_recive_time.Value	= l_recive_ticks;
			}

			m_grand_boss_obj_id							= SaveData.LoadValueInt( "[GrandBoss][ObjID]" );
			m_use_grand_boss_ticket_today.Value			= SaveData.LoadValueByte( "[GrandBoss][UseTicketNum]" );

			//ボス討伐済み情報
			IsPrevGrandBossWin = SaveData.LoadValueBool("[GrandBoss][PrevWinGraBoss]");
			//最大Levelボス戦結果
			IsGrandBossWin = SaveData.LoadValueBool("[GrandBoss][WinGraBoss]");
			//--------
			// ランキング情報
			//--------
			Ranking.last_event_id	= SaveData.LoadValueInt( "[Ranking][EventID]" );

			//--------
			// シェア受け取り情報
			//--------
			long sns_ticks_h		= SaveData.LoadValueInt( "[SNS][Recive][H]" );
			long sns_ticks_l		= SaveData.LoadValueInt( "[SNS][Recive][L]" ) & 0xFFFFFFFF;
			// Joins the halves; only values that form a valid DateTime tick count are kept.
			long sns_ticks			= ( sns_ticks_h << 32 ) | sns_ticks_l;
			if ( sns_ticks >= DateTime.MinValue.Ticks && sns_ticks <= DateTime.MaxValue.Ticks ) {
				m_sns_share_last_recive_time.Value	= sns_ticks;
			}

			//--------
			// クリアしたストーリー数
			//--------
			this.PrevStoryCompNum	= (uint)SaveData.LoadValueInt( "[Quest][PrevCompQuestNum]" );
		}
		SaveData.PopBaseTag();
	}
#endregion IO

#region ResetSkill
	/// <summary>
	/// 習得済みスキルチップの必要数の合計を返す
	/// </summary>
	/// <returns></returns>
	public uint GetLearnedSkillTip() {
		// Sums GetNeedSkillTip over every learned SKILL_RUNE in the shared item config. Learned
		// state lives on the config's rune objects, not on this class.
		uint	total = 0;
		GDSItemConfig	item_config = GameDataManager.ItemConfig;
		foreach ( GDSItemConfig.RuneInfo rune in item_config.RuneList ) {
			if ( rune.item_ctgy != (uint)GDSItemConfig.CATEGORY.SKILL_RUNE ) { continue; }
			if ( rune.IsLearned() ) {
				total += rune.GetNeedSkillTip();
			}
		}
		return total;
	}

	/// <summary>
	/// スキルをリセットして初期スキルを装備し直す
	/// </summary>
	/// <param name="_bReverseSkillChip">習得済みスキルチップ分を返還するかどうか</param>
	public void ResetSkill( bool _bReverseSkillChip = false ) {
		if ( _bReverseSkillChip ) {
			// The refund is summed before the learned flags are cleared below; running these steps
			// the other way round would refund 0.
			int reverse_num = (int)GetLearnedSkillTip();
			SkillChip += reverse_num;
		}

		// 全職業のスキルスロットを空にする
		for ( int job_idx = 0; job_idx < 4; ++job_idx ) {
			// Empties all eight skill slots of all four jobs, then the player's skill IDs.
			for ( int slot = 0; slot < 8; ++slot ) {
				EquipHandleList[ job_idx ].skill_slot[ slot ] = new INVENTORY_HANDLE( 0 );
			}
		}
		for ( int i = 0; i < PlayerStatus.SkillSlot.Length; ++i ) {
			PlayerStatus.SkillSlot[ i ] = 0;
		}

		// 習得状態を解除
		GDSItemConfig	item_config = GameDataManager.ItemConfig;
		foreach ( GDSItemConfig.RuneInfo rune in item_config.RuneList ) {
			if ( rune.item_ctgy != (uint)GDSItemConfig.CATEGORY.SKILL_RUNE ) { continue; }
			// Clears the learned state of every skill rune.
			rune.SetLearned( false );
		}

		// 初期スキルを設定し直す
		GDDInventoryStatus	inv_sts = PlayDataManager.InventoryStatus;
		for ( int job_idx = 0; job_idx < 4; ++job_idx ) {
			// Handle index job_idx is paired with JOB value job_idx+1.
			GameDataCommon.JOB	job_id = (GameDataCommon.JOB)( job_idx + 1 );
			GDSCharaParam.CharaParam	cp = GameDataManager.CharaParam.SearchCharaParam( job_id );
			if ( cp == null ) { continue; }

			int list_pos = 0;
			for ( int i = 3; i < cp.init_equip.Length; ++i, ++list_pos ) {
				uint	equip_id = cp.init_equip[ i ];
				if ( equip_id == 0 ) { continue; }
				INVENTORY_HANDLE[]	hdl = inv_sts.SearchHandle( equip_id );
				if ( hdl == null ) {
					hdl = inv_sts.AddItem( equip_id, 1, ADD_ITEM_ATTR_BIT.NONE );
					if ( hdl == null ) {
						continue;
					}
				}
				GDSItemConfig.RuneInfo	rune_info = GameDataManager.ItemConfig.SearchRune( equip_id );
				if ( rune_info != null ) {
					rune_info.SetLearned( true );
				}
				// Writes handles directly instead of going through SetSkill. Only the job the
				// player currently has also gets the IDs pushed into PlayerStatus.
				EquipHandleList[ job_idx ].skill_slot[ list_pos ] = hdl[ 0 ];
				if ( PlayerStatus.CurJobID == job_id ) {
					PlayerStatus.SetSkill( list_pos, equip_id );
				}
			}
		}
	}
#endregion ResetSkill

#region EquipInfo
	/// <summary>
	/// Slots kept for one job: equipment parts, eight skill slots and eight ability slots. Every
	/// slot starts as handle 0, which reads as empty.
	/// </summary>
	public class EquipHandle {
		public	INVENTORY_HANDLE[]	equip_slot = new INVENTORY_HANDLE[GDDCharaStatus.EQUIUP_PARTS_NUM];
		public	INVENTORY_HANDLE[]	skill_slot = new INVENTORY_HANDLE[8];
		public	INVENTORY_HANDLE[]	ability_slot = new INVENTORY_HANDLE[8];	// スキルチップ装備

		public EquipHandle() {
			for( int i=0;i<GDDCharaStatus.EQUIUP_PARTS_NUM;++i) {
				this.equip_slot[i] = new INVENTORY_HANDLE( 0 );
			}
			for( int i=0;i<8;++i ) {
				this.skill_slot[i] = new INVENTORY_HANDLE( 0 );
			}

			for ( int i = 0; i < 8; ++i ) {
				this.ability_slot[i] = new INVENTORY_HANDLE( 0 );
			}
		}
		public int SkillNum
		{
			// Counts slots whose handle is not empty through GDDCharaStatus.CheckArrayNum.
			get { return GDDCharaStatus.CheckArrayNum<INVENTORY_HANDLE[]>( this.skill_slot, this.skill_slot.Length, ( x, y ) => { return !x[y].IsNull; } ); }
		}
		public int AbilityNum
		{
			get { return GDDCharaStatus.CheckArrayNum<INVENTORY_HANDLE[]>( this.ability_slot, this.ability_slot.Length, ( x, y ) => { return !x[y].IsNull; } ); }
		}
	}
#endregion EquipInfo
#region Popular
	/// <summary>
	/// 町の人気情報
	/// </summary>
	public class Popular {
		/// <summary>
		/// Level starts at 1; next_lv holds experience within the current level.
		/// </summary>
		private
			Crypt.cbyte	c_lv		= new Crypt.cbyte( 1 );
		private
			Crypt.cuint	c_next_lv	= new Crypt.cuint( 0 );
		public
			byte			lv			{ get { return c_lv.Value; } set { c_lv.Value = value; } }
		public
			uint			next_lv		{ get{ return c_next_lv.Value; } set{ c_next_lv.Value = value; } }
	}
#endregion Popular
#region FairyCoin
	/// <summary>
	///  フェアリーコイン情報
	/// </summary>
	public class CFairyCoinInfo {
		private
			Crypt.cint[]	c_coin			= new Crypt.cint[3];
		private
			Crypt.cint		c_charge		= new Crypt.cint( 0 );
		private
			Crypt.cint		c_premium		= new Crypt.cint( 0 );
		private
			Crypt.cint		c_free			= new Crypt.cint( 0 );
		private
			Crypt.cint		c_charge_max	= new Crypt.cint( 999999 );
		private
			Crypt.cint		c_premium_max	= new Crypt.cint( 999999 );
		private
			Crypt.cint		c_free_max		= new Crypt.cint( 300 );
		public
			int		charge			{ get { return c_charge.Value; }		set { c_charge.Value = value; } }
		public
			int		premium			{ get { return c_premium.Value; }		set { c_premium.Value = value; } }
		public
			int		free			{ get { return c_free.Value; }			set { c_free.Value = value; } }
		public
			int		charge_max		{ get { return c_charge_max.Value; }	set { c_charge_max.Value = value; } }
		public
			int		premium_max		{ get { return c_premium_max.Value; }	set { c_premium_max.Value = value; } }
		public
			int		free_max		{ get { return c_free_max.Value; }		set { c_free_max.Value = value; } }


		/// <summary>
		/// Plain sum of the three buckets. The charge_max and premium_max limits are not applied
		/// here; only free is clamped, in FreeFairyCoin.
		/// </summary>
		public int		GetTotal() { return charge + premium + free; }
	}
#endregion FairyCoin
#region BagExtend
	public	class	CBagExtendInfo {
		private
			Crypt.cArray<Crypt.cuint, uint>		c_extend	= new Crypt.cArray<Crypt.cuint, uint>( 4 );
		public
			Crypt.cArray<Crypt.cuint, uint>		extend {
			get { return c_extend; }
		}
	}
#endregion BagExtend
#region TurtleRace
	public class TurtleRace {
		private uint		c_win_1st_id;
		private uint		c_win_2nd_id;

		private Crypt.cuint		c_sel_1st_id	= new Crypt.cuint( 0 );
		private Crypt.cuint		c_sel_2nd_id	= new Crypt.cuint( 0 );
		private Crypt.cfloat	c_bet_rate		= new Crypt.cfloat( 0 );
		private Crypt.cuint		c_bet_num		= new Crypt.cuint( 0 );

		public DateTime	betted_time	= DateTime.MinValue;

		public DateTime end_time	{
			get {
				// An unset bet time (DateTime.MinValue) means no end time; otherwise the race ends
				// one day after the bet.
				if ( betted_time == DateTime.MinValue ) {
					return DateTime.MinValue;
				}
				return ( betted_time + new TimeSpan( 1, 0, 0, 0 ) );
			}
		}

		public uint sel_1st_id { get { return c_sel_1st_id.Value;	} set { c_sel_1st_id.Value = value; } }
		public uint sel_2nd_id { get { return c_sel_2nd_id.Value;	} set { c_sel_2nd_id.Value = value; } }
		public float bet_rate { get { return c_bet_rate.Value;		} set { c_bet_rate.Value = value; } }
		public uint bet_num { get { return c_bet_num.Value;		} set { c_bet_num.Value = value; } }
		public uint win_1st_id { get { return c_win_1st_id;	} set { c_win_1st_id = value; } }
		public uint win_2nd_id { get { return c_win_2nd_id;	} set { c_win_2nd_id = value; } }


		/// <summary>
		/// Resets every pick, the bet and the winners; IsExist then reads false.
		/// </summary>
		public void Init() {
			sel_1st_id	= 0;
			sel_2nd_id	= 0;
			bet_rate	= 0.0f;
			bet_num		= 0;
			betted_time	= DateTime.MinValue;
			win_1st_id	= 0;
			win_2nd_id	= 0;
		}
		/// <summary>
		/// Copies each field through its property, so the two instances share no Crypt wrappers.
		/// </summary>
		public void Copy( TurtleRace _inst ) {
			sel_1st_id	= _inst.sel_1st_id;
			sel_2nd_id	= _inst.sel_2nd_id;
			bet_rate	= _inst.bet_rate;
			bet_num		= _inst.bet_num;
			betted_time	= _inst.betted_time;
			win_1st_id	= _inst.win_1st_id;
			win_2nd_id	= _inst.win_2nd_id;
		}

		//
		/// <summary>
		///  .IsAppearRace (現在のレース情報が存在しているかどうか)
		/// </summary>
		public bool	IsExist { get { return sel_1st_id != 0; } }
		//
		/// <summary>
		/// 1地点を選択しているかどうか
		/// </summary>
		/// <value></value>
		public bool	IsSingle { get { return sel_2nd_id == 0; } }
		//
		/// <summary>
		///  レースが終了しているかどうか
		/// </summary>
		public bool	IsEndRace() {
			DateTime	betEndTIme = betted_time.AddHours( 24 );
			// A race has ended when a first pick exists and 24 hours have passed since betting,
			// measured against GameManager.NowServerTime.
			return sel_1st_id != 0 && betEndTIme < GameManager.NowServerTime;
		}
	}
#endregion TurtleRace
#region NewLevelupState
	/// <summary>
	/// レベルアップ状態
	/// </summary>
	public class LevelUpStatus {
		private Crypt.cint		c_job					= new Crypt.cint( 0 );
		private Crypt.cint		c_current_level			= new Crypt.cint( 1 );
		private Crypt.cuint		c_current_exp			= new Crypt.cuint( 0 );
		private Crypt.cint		c_getting_exp			= new Crypt.cint( 0 );
		private Crypt.cint		c_getting_skilltip		= new Crypt.cint( 0 );
		private Crypt.cint		c_level_up				= new Crypt.cint( 0 );
		private Crypt.cint		c_level					= new Crypt.cint( 1 );
		private Crypt.cuint		c_exp					= new Crypt.cuint( 0 );
		private Crypt.cint		c_skilltip				= new Crypt.cint( 0 );
		private Crypt.cint		c_hp					= new Crypt.cint( 0 );
		private Crypt.cint		c_mp					= new Crypt.cint( 0 );

		public int		job						{ get { return c_job.Value;					}	set { c_job.Value = value;					} }
		public int		current_level			{ get { return c_current_level.Value;		}	set { c_current_level.Value = value;		} }
		public uint		current_exp				{ get { return c_current_exp.Value;			}	set { c_current_exp.Value = value;			} }
		public int		getting_exp				{ get { return c_getting_exp.Value;			}	set { c_getting_exp.Value = value;			} }
		public int		getting_skilltip		{ get { return c_getting_skilltip.Value;	}	set { c_getting_skilltip.Value = value;		} }
		/// <summary>
		/// The flag is kept as an int, 1 or 0.
		/// </summary>
		public bool		level_up				{ get { return c_level_up.Value != 0;		}	set { c_level_up.Value = value ? 1 : 0;		} }
		public int		level					{ get { return c_level.Value;				}	set { c_level.Value = value;				} }
		public uint		exp						{ get { return c_exp.Value;					}	set { c_exp.Value = value;					} }
		public int		skilltip				{ get { return c_skilltip.Value;			}	set { c_skilltip.Value = value;				} }
		public int		hp						{ get { return c_hp.Value;					}	set { c_hp.Value = value;					} }
		public int		mp						{ get { return c_mp.Value;					}	set { c_mp.Value = value;					} }


		/// <summary>
		/// Sets the fields back to the starting values given in their initialisers.
		/// </summary>
		public void		Clear() {
			job					= 0;
			current_level		= 1;
			current_exp			= 0;
			getting_exp			= 0;
			getting_skilltip	= 0;
			level				= 1;
			exp					= 0;
			hp					= 0;
			mp					= 0;
			level_up			= false;
		}
	}
#endregion NewLevelupState
#region Reword
	/// <summary>
	/// ランキング報酬管理（リストと、前回受取り時刻）
	/// </summary>
	public class RewardInfo {
		public ApiCommonData.ItemConsumeList	rewards_list;
		public DateTime			last_received_at		= DateTime.MinValue;
		public DateTime			last_killed_rank_boss_at= DateTime.MinValue;

		//
		/// <summary>
		///  .(当日未使用者かどうか)
		/// </summary>
		public bool IsEnable() {

			// Requires the LBIT_UNLOCK_SYS_PRIZE local flag and a window around the last rank boss
			// kill. The last receipt must come before the reset point derived from (kill time − 1
			// day), and now must lie between that point and the one derived from the kill time.
			bool			is_enable	= PlayDataManager.FlagStatus.GetLocalBitFlagByCRC( DEF_FLAG_CRC.LBIT_UNLOCK_SYS_PRIZE, false );
			// 有効でない場合は常に false としづう
			DateTime	now_time	= DateTime.Now;
			DateTime	last_time	= last_received_at;
			DateTime	killed_time	= last_killed_rank_boss_at;
			bool		set_result	= false;

			// A kill time of 0 ticks means no rank boss kill, so the result stays false.
			if ( killed_time.Ticks != 0 ) {
				DateTime	to_next_check_time_n	= Utility.ToNextLoginTime( killed_time, 4 );
				DateTime	to_next_check_time_y	= Utility.ToNextLoginTime( killed_time.AddDays( -1 ), 4 );

				// 今回を跨いで、＆４時以降だったら受け取りチェックをする
				if ( last_time < to_next_check_time_y && now_time >= to_next_check_time_y && now_time < to_next_check_time_n ) {
					set_result	= true;
				}
			}

			return	is_enable && set_result;
		}
	}
#endregion Reword
#region LotPrize
	/// <summary>
	/// ロットリドーマ景品管理（リストと、前回受取り時刻）
	/// </summary>
	public class CLotPrizeInfo {
		private uint[]		u_item_id_array;
		//
		public	uint[]		item_id_array {
			get{ return u_item_id_array; }
			set{ u_item_id_array = value; }
		}
	}
#endregion LotPrize
#region ItemUse
	public class		ItemUseInfo {
		public uint		m_item_id;
		public uint		m_use_num;
		/// <summary>
		/// Maps party slot index to the number of planned uses that healed that slot.
		/// </summary>
		public Dictionary<int, int>		m_use_table = new Dictionary<int, int>();
	}


#endregion ItemUse
#region DungeonLock
	//
	/// <summary>
	///  ダンジョン攻略禁止情報
	/// </summary>
	public class DungeonLockInfo {
		private Crypt.cuint	c_map_id;
		private Crypt.clong c_lock_time;

		public DungeonLockInfo() {
			c_map_id	= new Crypt.cuint( 0 );
			// For DateTime.MinValue, ToBinary gives 0, so m_lock_time reads back as
			// DateTime.MinValue.
			c_lock_time	= new Crypt.clong( DateTime.MinValue.ToBinary() );
		}
		//
		//
		//
		public	uint	m_map_id {
			get {	return c_map_id.Value;	}
			set {	c_map_id.Value = value;	}
		}

		public	DateTime	m_lock_time {
			get {	return new DateTime( c_lock_time.Value );	}
			set {	c_lock_time.Value = value.Ticks;	}
		}
		//
		//
		//
		/// <summary>
		/// 経過時間を返す(.sec)
		/// </summary>
		/// <returns></returns>
		public int	GetElapseSeconds() {
			TimeSpan	time_span	= DateTime.Now - m_lock_time;
			// Rounded up to whole seconds; 2.1 s gives 3.
			double result = System.Math.Ceiling(time_span.TotalSeconds);
			return (int)result;
		}
		//
		/// <summary>
		///  .IsEnableDelete
		/// </summary>
		public bool	IsEnableDelete() {
			TimeSpan	time_span	= DateTime.Now - m_lock_time;
			// True when the lock time lies in the future (negative span) or at least three minutes
			// ago.
			return time_span.TotalSeconds < 0 || time_span.TotalMinutes >= 3.0;
		}
	}
#endregion DungeonLock
#region GatherEncount

	/// <summary>
	/// 採取情報
	/// </summary>
	public class GatherEncountInfo {

		private Crypt.cint c_gather_cd	= new Crypt.cint( 0 );
		private	Crypt.cint c_clear_count= new Crypt.cint( 0 );

		public	int	m_gather_cd { 
			get { return c_gather_cd.Value;	}
			set { c_gather_cd.Value = value;	}
		}

		public	int	m_clear_count { 
			get { return c_clear_count.Value;	}
			set { c_clear_count.Value = value;	}
		}
	}
#endregion GatherEncount
#region TrBoxEncount
	/// <summary>
	///  宝箱情報
	/// </summary>
	public class TrBoxEncountInfo {
		private Crypt.cint c_box_cd		= new Crypt.cint( 0 );
		private Crypt.cint c_rank_cd	= new Crypt.cint( 0 );
		private Crypt.cint c_object_id	= new Crypt.cint( 0 );

		public int	m_cbox_cd {
			get {	return c_box_cd.Value;	}
			set {	c_box_cd.Value = value;	}
		}
		public int	m_rank_cd {
			get {	return c_rank_cd.Value;	}
			set {	c_rank_cd.Value = value;	}
		}
		public int	m_object_id {
			get {	return c_object_id.Value;	}
			set {	c_object_id.Value = value;	}
		}
	}
#endregion TrBoxEncount
#region Princess
	/// <summary>
	/// プリンセス情報
	/// </summary>
	public class PrincessStatus {
		/// <summary>
		/// Princess level starts at 1, with no FP or COM.
		/// </summary>
		private Crypt.cbyte c_flv = new Crypt.cbyte( 1 );
		private Crypt.cuint c_fp = new Crypt.cuint( 0 );
		private Crypt.cuint c_com = new Crypt.cuint( 0 );
		private	Crypt.cbool	c_is_revive = new Crypt.cbool( false );	// 復活しているかどうか

		public List<Crypt.cint>	c_used_cmd_list	= new List<Crypt.cint>();

		public byte		flv		{ get { return c_flv.Value; } set { c_flv.Value = value; } }
		public uint		fp		{ get { return c_fp.Value; } set { c_fp.Value = value; } }
		public uint		com		{ get { return c_com.Value; } set { c_com.Value = value; } }
		public bool		is_revive	{ get { return c_is_revive.Value; } set { c_is_revive.Value = value; } }

		/// <summary>
		/// 現在レベルの最大FP取得
		/// </summary>
		/// <returns></returns>
		public uint MaxFP {	get {
			// Returns 0 when the config has no data for the current level.
			GDSPrincessConfig.LvData	lv_data = GameDataManager.PrincessConfig.GetLvData( flv );
			if ( lv_data == null ) { return 0; }
			return lv_data.max_fp;
			}
		}

		/// <summary>
		/// FP増加処理
		/// </summary>
		/// <param name="_add_point"></param>
		public void AddFP(int _add_point = 10) {
			// Adds the amount, limited to the range 0 to MaxFP. Example: fp 95 with max 100 and
			// +10 gives 100; fp 5 with -20 gives 0.
			int fp = (int)this.fp + _add_point;
			if (fp < 0) { fp = 0; }
			else {
				int max_fp = (int)MaxFP;
				if (fp > max_fp) { fp = max_fp; }
			}
			this.fp = (uint)fp;
		}

		/// <summary>
		/// COM加算処理
		/// </summary>
		/// <param name="_add_point"></param>
		/// <returns></returns>
		public bool AddCOM(uint _add_point)
		{
			return SetCOM(com + _add_point);
		}

		/// <summary>
		/// COM設定
		/// </summary>
		/// <param name="_com"></param>
		/// <returns></returns>
		public bool SetCOM(uint _com) {
			// Limits COM to the top level's need_com, then sets flv to the level SearchLvData
			// returns for that COM. The return is true only if the level went up; the level can
			// also go down.
			com = _com;

			// 最大値になってた場合はここで補正しておく
			GDSPrincessConfig.LvData	max_lv_data = GameDataManager.PrincessConfig.MaxLvData;
			if ( max_lv_data != null ) {
				if ( com > max_lv_data.need_com ) {
					com = max_lv_data.need_com;
				}
			}

			bool is_lv_up = false;
			GDSPrincessConfig.LvData lv_data = GameDataManager.PrincessConfig.SearchLvData(com);
			if (lv_data != null) {
				is_lv_up = (lv_data.flv > flv);
				flv = lv_data.flv;
				return is_lv_up;
			}
			return is_lv_up;
		}

		/// <summary>
		/// コマンド使用時のFPとCOM取得
		/// </summary>
		/// <param name="_fp"></param>
		/// <returns></returns>
		public bool UseFP(uint _fp)
		{
			// Takes up to _fp from FP (down to 0) but adds the full _fp to COM, whatever FP was
			// actually available.
			AddFP(-(int)_fp);
			return AddCOM(_fp);
		}

		/// <summary>
		/// FLV変更
		/// </summary>
		/// <param name="_flv"></param>
		public void SetFLV(byte _flv, bool _adjust_com = false) {
			// With _adjust_com, COM is pulled into the level's range. Example: with need_com 100
			// for this level and 250 for the next, COM 50 becomes 100 and COM 300 becomes 249.
			flv = _flv;

			if ( _adjust_com ) {
				// com調整する
				GDSPrincessConfig.LvData	crt_lv_data		= GameDataManager.PrincessConfig.GetLvData( flv );
				if ( crt_lv_data != null ) {
					if ( com < crt_lv_data.need_com ) {
						com = crt_lv_data.need_com;
					}
				}

				GDSPrincessConfig.LvData	next_lv_data	= GameDataManager.PrincessConfig.GetLvData( (byte)( flv + 1 ) );
				if ( next_lv_data != null ) {
					if ( com >= next_lv_data.need_com ) {
						com = (next_lv_data.need_com - 1);
					}
				}
			}
		}
		
		/// <summary>
		/// 復活状態を設定する
		/// </summary>
		/// <param name="_enable"></param>
		public void SetEnable( bool _enable ) {
			this.is_revive = _enable;
		}

		/// <summary>
		/// プリンセスが使用したコマンドかどうか
		/// </summary>
		//2D3~!!!>_cmd_indexはPriincessConfig.stCommand参照!!!
		public bool	IsCommandFirst( int _cmd_idx ) {
			// True while the command index is not yet in the used list.
			return !this.c_used_cmd_list.Contains( new Crypt.cint( _cmd_idx ) );
		}
		/// <summary>
		/// プリンセスのコマンド使用回数を追加
		/// 初使用時は経験値が増えるようにしている為、これは構成には必須なかんじるのギミックになる。
		/// </summary>
		/// <param name="_cmd_idx"></param>
		///	2D3~!!!>_cmd_indexはPriincessConfig.stCommand参照!!!
		public void AddUsedCommandList( int _cmd_idx ) {
			//有無の調査
			if( this.IsCommandFirst( _cmd_idx ) ) {
				// Adds an index only once, so the list holds no duplicates.
				this.c_used_cmd_list.Add( new Crypt.cint( _cmd_idx ) );
			}
		}

		/// <summary>
		/// プリンセスのコマンドリストをクリアする
		/// </summary>
		public void ClearUsedCommandList() {
			this.c_used_cmd_list.Clear();
		}
	}
#endregion Princess
#region ChallengeState
	/// <summary>
	/// ランキング情報
	/// </summary>
	public class RankingParam {
		public int[]	last_rank;		// イベント毎のランキング情報
		public int	cur_event_id;	// 
		public int	last_event_id;
		public int	cur_event_type;

		public DateTime	last_time	= DateTime.MinValue;

		public int	cur_rank = -1;
		public long	rank_point = -1;
		public long	cur_point = -1;

		/// <summary>
		/// A last_time still at DateTime.MinValue means no ranking data has been set.
		/// </summary>
		public bool IsEnable() {	return last_time != DateTime.MinValue;	}

		public int GetLastRank( int _event_type )
		{
			// A null array or an event type past its end returns 0.
			if ( last_rank == null ) {
				return 0;
			}
			if ( last_rank.Length <= _event_type ) {
				return 0;
			}
			return last_rank[ _event_type ];
		}
	}
#endregion ChallengeState
}
