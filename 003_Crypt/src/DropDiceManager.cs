/*
 * Runs the dice-roll drop sequence as a per-frame state machine. Play activates the effect object
 * and enters the start state chosen by SetPlayType or IsPlayDice. Update then calls one handler
 * per DropDiceState; each handler does its setup on the first frame after ChangeState (tracked by
 * m_isFirstUpdate) and polls on later frames until it moves on. The normal path throws two dice,
 * may run the gold service, shows the drop-chance telop, throws the last die, may let the fairy
 * change it, then judges the three spots into a PrizeType and opens a treasure box. Skip paths
 * jump to a fixed result after a network request, winnings go to BattleManager, and callers poll
 * IsFinished.
 */
using UnityEngine;
using System.Collections.Generic;
//--------------------------------------------
// ドロップ判定さいころ演出の進行
//--------------------------------------------
public class DropDiceManager : MonoBehaviour
{
	#region 変数
	const string		EffDiceCollideName	= "eo000900";

	// RESOURCE NAME
	const string		RES_PRIZE			= "Prize";

	// PUBLIC
	[SerializeField]
	RollOfDice[]		m_dice = new RollOfDice[DefaultDiceNum];// さいころ
	public static uint	DefaultDiceNum = 3;					// デフォルトのさいころの数
	/// <summary>
	/// Bit flags read with masks 1, 2 and 4. Each set bit adds one to the money multiplier in
	/// GetPrize, and bit 1 also enables the gold service after the first two dice.
	/// </summary>
	public uint			BonusType { get; set; }				// ボーナス種類
	uint				m_dice_num = DefaultDiceNum;		// さいころの数
	public static uint	DROP_ITEM_TYPE_NUM = 3;				// ドロップするアイテムのタイプの数
	/// <summary>
	/// Assigned to Physics.gravity while dice are thrown; Initialize saves the scene gravity in
	/// m_gravity and DisAppearFairy restores it.
	/// </summary>
	public static Vector3 Gravity = 25.0f * Vector3.down;	// ドロップ演出中の重力

	// EDIT
	[SerializeField]
	GameObject			m_dropDiceObject;				// ドロップ演出のオブジェクト(さいころの演出ＯＮ・ＯＦＦに使用)
	[SerializeField]
	uint				m_get_money_skip = 15;			// ドロップチャンスのスキップでもらえるお金
	[SerializeField]
	GameObject			m_sceneCamera;					// 背後のシーンを写すカメラ
	[SerializeField]
	DropDiceCamera		m_dropDiceCamera;				// ドロップ用のカメラ
	[SerializeField]
	DropDiceFairy		m_fairy;						// ドロップの妖精クラス
	[SerializeField]
	GameObject			m_diceParent;					// さいころのルートオブジェクト
	[SerializeField]
	GameObject			m_collider;						// ドロップチャンス台の当たり判定のデータ
	[SerializeField]
	DropDiceUI			m_UIRoot;						// ドロップ演出のUIルート
	[SerializeField]
	GameObject			m_menuFairyCoin;				// 左下のコインUI
	[SerializeField]
	float				m_fadeSec = 1.0f;				// フェードがかかるまでの時間
	[SerializeField]
	float				m_serviceRate_Normal = 0.2f;		// サービスに移行するレア以外の確率
	[SerializeField]
	float				m_serviceRate_Rare = 0.18181819f;	// サービスに移行するレアの時の確率
	[SerializeField]
	float				m_serviceCorrectRate = 0.5f;		// サービスでの任意の面を出すための成功度
	/// <summary>
	/// When left at Default, JudgeResult computes the result from the spots; Money, NormalItem,
	/// RareItem or SRareItem force that result regardless of the dice.
	/// </summary>
	[SerializeField]
	DropDiceManager.PrizeType m_prizeType;	// 戦闘ではないところでテストするために宝箱の中身を選択できるようにしたもの

	// LOCAL
	GameObject			m_black;	// フェードする黒パネル
	/// <summary>
	/// Spot value per die, filled as each die settles by ChangeSpot or replaced wholesale by
	/// PlaySkipDiceResult. It is read by the judgement, telops, coin costs and money payout.
	/// </summary>
	uint []				m_spots;	// 各さいころの出目
	DropDiceState		m_state;	// 現在の進行
	bool				m_is_service;	// サービス挑戦するか
	PrizeType			m_result;	// 結果
	Prize				m_prize;	// 宝箱と中身一式
	/// <summary>
	/// Set true by every ChangeState so the next handler call does its one-time setup; each handler
	/// clears it once that setup is done.
	/// </summary>
	private bool			m_isFirstUpdate = true;	// 各状態の初回更新か
	bool				m_is_end;	// ドロップ演出が終わったか
	DropDiceState		m_init_state;	// ドロップ演出の開始状態
	/// <summary>
	/// Spot on the drop-chance stand that the last die must show to win a normal item when the
	/// first two dice match. It is overwritten from the fairy in ViewDropChanceTelop unless
	/// IsChangeRare is set.
	/// </summary>
	uint				m_normal_drop_spot;	// ドロップチャンス台の出目
	PlayType			m_play_type;	// プレイするタイプ
	ChanceForce			m_chance_force;	// 強制連抽
	ChangeFaceForce		m_change_face_force;	// 強制目変更
	int					m_use_coin_num = 0;
	/// <summary>
	/// Zero means GetPrize picks one of the two TSUDURA_ITEM_ID entries at random.
	/// </summary>
	uint				m_tudura_item_id = 0;	// どのつづらアイテムになるか
	/// <summary>
	/// Written by the skip network callback; when true, DelayAction opens the treasure box at once
	/// instead of waiting.
	/// </summary>
	bool				m_skip_dice_net_success = false;	// スキップレア抽選通信のリザルト

	Vector3				m_gravity = Vector3.zero;
	ServerDiceResult	m_server_dice_result = new ServerDiceResult();
	BattleManager.DropItem	m_drop_item = new BattleManager.DropItem();
	int					m_tudura_item_num = 1;

	/// <summary>
	/// Countdown used only when a die plays its animation at negative speed, giving it extra time
	/// after it reports stopped. It is reset to 0.5 in ThrowTwoDice and 0.8 in ThrowLastDice.
	/// </summary>
	float				m_dice_stop_wait_time_on_skip = 0.8f;		// スキップ時のさいころが止まるまでの待ち時間

	/// <summary>
	/// A value above 1 replaces the bit-count multiplier computed in GetPrize instead of adding to
	/// it.
	/// </summary>
	uint				m_bonus_rate = 1;	// ボーナス倍率

	// CONST数値
	[SerializeField]
	float				m_superGetWindowPosY = -1015.0f;	// スーパーゲットのウィンドウ表示予定位置
	#endregion

	#region プロパティ
	static int			SE_GET_ITEM = 30280;
	public uint BonusRate
	{
		get { return m_bonus_rate; }
		set	{ m_bonus_rate = value; }
	}
	public uint NormalDropSpot { get { return m_normal_drop_spot; } set { m_normal_drop_spot = value; } }
	static uint [] TSUDURA_ITEM_ID = { 60300031,20100031 };
	// ドロップ演出を更新するかのフラグ
	public	 bool	IsPlayDice	{ set { if (value) { m_init_state = DropDiceState.AppearFairy; } else { m_init_state = DropDiceState.SkipDice; } } } 
	
	// 状態
	public	 DropDiceState	State
	{ get { return m_state; } }
	
	// チャンスシーンでは台無視して台抽選
	public bool IsChangeRare { get; set; }

	// 終了チェック
	public	 bool	IsFinished { get { return m_is_end; } }

	// ドロップ用の妖精のアクセス
	public DropDiceFairy	Fairy { get { return m_fairy; } }

	// さいころの数
	public uint DiceNum { get { return m_dice_num; } }

	// さいころ
	public RollOfDice LastDice
	{
		// With the default three dice this is index 2, the die thrown onto the drop-chance stand.
		get
		{ return m_dice[m_dice_num - 1]; }
	}

	// さいころ
	public RollOfDice [] DiceArray
	{
		get { return m_dice; }
	}

	// さいころの出目の数値表現
	public uint []		 SpotArray
	{ get { return m_spots; } }

	// サービスチェック用に最後のさいころを除外したさいころの出目が全て同じならその出目を返す
	public uint			SameSpotWithoutLast
	{
		get
		{
			// Compares the middle dice (index 1 up to the one before last) against die 0. With
			// three dice only die 1 is checked. If that die has not stopped, the loop exits and
			// die 0's spot is returned without comparison.
			for (int i = 1; i < m_spots.Length - 1; ++i)
			{
				if (m_dice[i].IsStop() == false)
				{ break; }
				// Any mismatch returns 0, meaning no pair. Example: spots {4,4,x} return 4,
				// {4,2,x} return 0.
				if (m_spots[0] != m_spots[i])
				{ return 0; }
			}
			return m_spots[0];
		}
	}

	// 降ってきたさいころで一番大きい出目を返す
	public uint GreatestFixSpot
	{
		get
		{
			uint ret = 0;
			for (int i = 0; i < m_spots.Length; ++i)
			{
				// Dice still rolling are ignored, so this returns 0 when no die has stopped yet.
				if ( m_dice[i].IsStop() == false){ continue; }
				if (ret < m_spots[i]) { ret = m_spots[i]; }
			}
			return ret;
		}
	}

	// サービス時の成功補正値
	public	float	FairyServiceCorrectRate
	{
		get { return m_serviceCorrectRate; }
	}

	public PrizeType SetPrize { set { m_prizeType = value; } }

	public uint TuduraItemID { set { m_tudura_item_id = value; } }
	public int TuduraItemNum { set { m_tudura_item_num = value; } }
	#endregion

	/// <summary>
	/// Holds force/keep flags for the rare and normal chances and drop-chance flags. Initialize
	/// fills it with random outcomes and GetServerDiceResult hands it out.
	/// </summary>
	public class ServerDiceResult
	{
		public struct FinalResult
		{
			public bool		Force3;
			public bool		Force2;
			public bool		Keep;
		};

		public FinalResult	rare_chance;
		public FinalResult	normal_chance;
		public FinalResult	rare_chance_force;
		public FinalResult	normal_chance_force;
		public bool			rare_drop_chance;
		public bool			normal_drop_chance;
		public int			gold_chance_percent;
	}

	#region 初期化
	/**
	\brief	初期化
	\return	無し
	*/
	void Initialize()
	{
		// 演出オブジェクトを一旦有効にする
		m_dropDiceObject.SetActive(true);

		// The effect object is switched on for the whole setup and switched off again at the end,
		// so nothing shows until Play.
		Transform	find;
		// 黒パネル
		find = m_dropDiceObject.transform.FindChild("Black");
		if (find)
		{ m_black = find.gameObject; }

		// 妖精
		m_fairy.SetDices(m_dice);

		// 出目
		m_spots	 = new uint [m_dice_num];

		// メインカメラ
		if (Camera.main != null)
		{ m_sceneCamera = Camera.main.gameObject; }

		// ドロップカメラに親設定
		m_dropDiceCamera.Setup(m_sceneCamera);

		// 重力保存
		m_gravity = Physics.gravity;

		// フォント再構築
		RebuildFont();

		// The plain chance results start cleared; only the forced variants and drop-chance flags
		// below are rolled.
		m_server_dice_result.rare_chance.Force3			= false;
		m_server_dice_result.rare_chance.Force2			= false;
		m_server_dice_result.rare_chance.Keep			= false;
		m_server_dice_result.normal_chance.Force3		= false;
		m_server_dice_result.normal_chance.Force2		= false;
		m_server_dice_result.normal_chance.Keep			= false;

		// Each flag is an independent roll: Random.Range(0, 100) returns 0 to 99, so "< 70" is
		// true on 70 of 100 values (70%), "< 40" 40% and "< 20" 20%.
		m_server_dice_result.rare_chance_force.Force3	= Random.Range(0, 100) < 70 ? true : false;
		m_server_dice_result.rare_chance_force.Force2	= Random.Range(0, 100) < 40 ? true : false;
		m_server_dice_result.rare_chance_force.Keep		= Random.Range(0, 100) < 20 ? true : false;
		m_server_dice_result.normal_chance_force.Force3= Random.Range(0, 100) < 70 ? true : false;
		m_server_dice_result.normal_chance_force.Force2= Random.Range(0, 100) < 40 ? true : false;
		m_server_dice_result.normal_chance_force.Keep	= Random.Range(0, 100) < 20 ? true : false;

		// Both drop-chance flags come out true 25% of the time, independently of each other.
		m_server_dice_result.rare_drop_chance			= Random.Range(0, 100) < 25 ? true : false;
		m_server_dice_result.normal_drop_chance			= Random.Range(0, 100) < 25 ? true : false;

		m_server_dice_result.gold_chance_percent		= 50;

		m_dropDiceObject.SetActive(false);
	}

	/**
	\brief	現在の使用フォントで再構築
	\return	無し
	*/
	void RebuildFont()
	{
		{
			// ダイアログ
			UILabel [] text = GetComponentsInChildren<UILabel>();
			// Each label asks its font's FontSetup, if the font has one, to prepare the glyphs of
			// its current text; labels whose font has no FontSetup are skipped.
			if (text != null)
			{
				foreach (UILabel snd in text)
				{
					FontSetup setup = snd.font.gameObject.GetComponent<FontSetup>();
					if (setup == null)
					{ continue; }
					setup.RequestSetup(snd.text);
				}
			}
		}
		{
			// ダイアログ
			UILabelGradation [] text = GetComponentsInChildren<UILabelGradation>();
			if (text != null)
			{
				foreach (UILabelGradation snd in text)
				{
					FontSetup setup = snd.font.gameObject.GetComponent<FontSetup>();
					if (setup == null)
					{ continue; }
					setup.RequestSetup(snd.text);
				}
			}
		}
	}
	#endregion

	#region 外部にリソースを読み込んでもらう場合に呼ぶ
	void Start()
	{ }

	/// <summary>
	/// Requests the two effects, the Prize resource and the UI's resources. GetPrize refuses to
	/// spawn the box until the Prize resource reports loaded, and OnDestroy releases the same
	/// names.
	/// </summary>
	public void LoadResource()
	{
		// エフェクト
		EffectManager.LoadResourceRequest(EffDiceCollideName, EffectManager.GROUP_ID.NONE, null);

		// エフェクト
		EffectManager.LoadResourceRequest("eb000100", EffectManager.GROUP_ID.NONE, null);

		// 宝箱一式読み込み
		MenuResourceManager.LoadResource(RES_PRIZE);

		if (m_UIRoot != null)
		{
			m_UIRoot.LoadResource();
		}
	}
	#endregion

	#region リソース外す。
	void OnDestroy()
	{
		EffectManager.RemoveResource(EffDiceCollideName);
		EffectManager.RemoveResource("eb000100");
		// 宝箱一式解放
		MenuResourceManager.RemoveResource(RES_PRIZE);
	}
	#endregion

	#region 設定して再生
	/**
	\brief	ドロップ演出プレイ設定
	\param	_play_type 演出プレイタイプ
	\return	無し
	*/
	public void SetPlayType(PlayType _play_type)
	{
		m_play_type = _play_type;
		// Normal plays the full animation from AppearFairy, and every skip type jumps to SkipDice.
		// Any other value keeps whatever start state was set before.
		switch (_play_type)
		{
			case DropDiceManager.PlayType.Normal:
				m_init_state = DropDiceState.AppearFairy;
				break;
			case DropDiceManager.PlayType.Skip_Tsudura:
			case DropDiceManager.PlayType.Skip_SRare:
			case DropDiceManager.PlayType.Skip_NRare:
					m_init_state = DropDiceState.SkipDice;
				break;
			default:
				break;
		}
	}

	/**
	\brief	ドロップ演出プレイタイプ取得
	\param	無し
	\return	ドロップ演出プレイタイプ
	*/
	public PlayType GetPlayType()
	{
		return m_play_type;
	}

	/**
	\brief	ドロップ演出開始
	\return	無し
	*/
	public void Play()
	{
		// The state is set before the UI is hidden; Update picks up the new state on the next
		// frame.
		m_dropDiceObject.SetActive(true);
		ChangeState(m_init_state);

		// スキップならUIはじめから消しておく
		if (m_init_state == DropDiceState.SkipDice && m_UIRoot)
		{ m_UIRoot.gameObject.SetActive(false); }
	}
	#endregion

	#region Unity関数 + α
	/*
	\brief	ゲーム開始時、無効になっていてもUnityから呼ばれる
	\return	無し
	*/
	void Awake()
	{
		// Awake runs even when the object starts inactive, so the spot array, camera link and
		// saved gravity exist before any Play call.
		Initialize();
	}

	/**
	\brief	さいころを投げるボタン押下時、サービス判定をして最後のさいころを投げる
	\return	無し
	*/
	void OnThrowButtonClick()
	{
		m_UIRoot.IsEnableItemStatus = false;

		// A non-zero SameSpotWithoutLast means the first two dice match, which makes the last
		// throw slow and eligible for the fairy service.
		bool service = SameSpotWithoutLast == 0 ? false : true;
		RollOfDice dice = LastDice;
		if (dice) { dice.UseSlow = service; }
		if (service)
		{
			// Reseeds Unity's shared random generator from elapsed real time before the service
			// roll.
			Random.seed = (int)(100.0f * Time.realtimeSinceStartup);
			float rnd = Random.value;
			// Example: a pair of 1s uses m_serviceRate_Rare (about 0.18), so a Random.value of
			// 0.15 sets the service and 0.19 does not; any other pair compares against
			// m_serviceRate_Normal (0.2). m_is_service is only set to true here, never cleared.
			float rate = m_spots[0] == 1 ? m_serviceRate_Rare : m_serviceRate_Normal;
			if (rnd <= rate)
			{ m_is_service = true; }
		}
		// 左下のコインUIを隠す
		m_menuFairyCoin.SetActive(false);
		m_UIRoot.DiceButton.SetActive(false);

		m_fairy.PlayDice();

		
		// バトルマネージャーに結果を知らせる
		BattleManager.SetThrowDropDiceResult(m_chance_force, m_change_face_force);
	}

	/**
	\brief	黒パネルを半分までフェード
	\return	無し
	*/
	void FadeOutHalf()
	{
		if (m_isFirstUpdate)
		{
			// Fade runs as a coroutine over m_fadeSec. The alpha check below is polled every frame
			// until the panel reaches 0.75 and the sequence advances.
			StartCoroutine(Fade(0.75f));
			m_isFirstUpdate = false;
		}
		if (m_black.guiTexture.color.a >= 0.75f)
		{ ChangeState(DropDiceState.AppearFairy); }
	}

	/**
	\brief	カメラを見下ろして、妖精出現
	\return	無し
	*/
	void AppearFairy()
	{
		// Setup happens on the first call and the state moves on at the next frame, so the fairy
		// is shown for exactly one frame before the throw begins.
		if (m_isFirstUpdate)
		{
			m_dropDiceCamera.LookDown();
			m_UIRoot.IsEnableItemStatus = false;
			m_fairy.gameObject.SetActive(true);
			m_isFirstUpdate = false;
		}
		else
		{
			ChangeState(DropDiceState.ThrowTwoDice);
		}
	}

	/**
	\brief	最初の2個のさいころを投げる
	\return	無し
	*/
	void ThrowTwoDice()
	{
		if (m_isFirstUpdate)
		{
			// ドロップ演出中はドロップ用の重力
			Physics.gravity = Gravity;

			m_fairy.PlayDice();
			m_isFirstUpdate = false;
			m_UIRoot.ShowSpots();
			// 停止待ち時間
			m_dice_stop_wait_time_on_skip = 0.5f;
		}
		else if (m_dice[0].IsStop() && m_dice[1].IsStop())
		{
			// A negative playback speed means the die is still animating after reporting stopped.
			// The countdown holds the state for about 0.5 s of frame time before the spots are
			// read.
			if (m_dice[0].GetPlaySpeedOnSimulation() < 0.0f)
			{
				// スピードマイナスアニメのダイスの場合
				m_dice_stop_wait_time_on_skip -= Time.deltaTime;
				
				if (m_dice_stop_wait_time_on_skip > 0.0f)
				{ return; }
			}
			// Spots are recorded before FixDice so the values read and shown match the resting
			// faces.
			ChangeSpot(0);
			ChangeSpot(1);

			m_dice[0].FixDice();
			m_dice[1].FixDice();

			DropDiceState	next = DropDiceState.DropChanceMessage;
			// The gold service runs only when bonus bit 1 is set and the first two dice differ;
			// otherwise the drop-chance telop follows directly.
			if ((BonusType & 1) != 0 && SameSpotWithoutLast == 0)	// ゴールドサービス施行判定
			{
				next = DropDiceState.GoldService;
			}

			ChangeState(next);
		}
	}

	/**
	\brief	ドロップチャンスのテロップ表示
	\return	無し
	*/
	void DropChance()
	{
		if (m_isFirstUpdate)
		{
			ViewDropChanceTelop();
			m_isFirstUpdate = false;
		}
		else if(!m_UIRoot.IsPlayingChanceTelopAnimation())
		{ ChangeState(DropDiceState.ThrowLastDice); }
	}

	/**
	\brief	ドロップチャンス台の当たり判定を有効にして、最後のさいころを投げる
	\return	無し
	*/
	void ThrowLastDice()
	{
		if (m_isFirstUpdate)
		{
			// UI control is enabled here, since the player must press the throw button;
			// OnThrowButtonClick then throws die 2.
			GameManager.EnableUIControl();
			m_UIRoot.IsEnableItemStatus = true;
			// ドロップ演出中はドロップ用の重力
			Physics.gravity = Gravity;

			m_fairy.PrepareDice(2);

			m_UIRoot.ViewMenuFairyCoin();
			m_UIRoot.SetupCoinUI();
			m_menuFairyCoin.SetActive(true);

			// ドロップチャンス台の当たり判定を有効にする
			for (int i = 0; i < m_collider.transform.childCount; ++i)
			{
				Transform trans = m_collider.transform.GetChild(i);
				if (trans != null)
				{ trans.gameObject.SetActive(true); }
			}
			m_isFirstUpdate = false;
			m_dice_stop_wait_time_on_skip = 0.8f;
		}
		else if (m_dice[2].IsStop())
		{
			if (m_dice[2].GetPlaySpeedOnSimulation() < 0.0f)
			{
				// スピードマイナスアニメのダイスの場合
				m_dice_stop_wait_time_on_skip -= Time.deltaTime;

				if (m_dice_stop_wait_time_on_skip > 0.0f)
				{ return; }
			}

			// Uses CalculateSpot(false) for a match test on the resting faces before ChangeSpot
			// records die 2. Dice 0 and 1 were already fixed in ThrowTwoDice.
			uint spot0 = m_dice[0].CalculateSpot(false);
			uint spot1 = m_dice[1].CalculateSpot(false);
			uint spot2 = m_dice[2].CalculateSpot(false);
			bool all_same = (spot0 == spot1 && spot1 == spot2);

			ChangeSpot(2);

			SoundManager.Play(SND_TYP.SE, 30200);

			// スロー解除
			Time.timeScale = 1;
			m_dice[2].UseSlow = false;

			// サービス中で3つ揃っていなければサービス演出へ
			if (m_is_service && !all_same)
			{ ChangeState(DropDiceState.FairyService); }
			else									// ドロップアイテム終了
			{ ChangeState(DropDiceState.DisAppearFairy); }
		}
	}

	/**
	\brief	ゴールドサービス
	\return	無し
	*/
	void GoldService()
	{
		if (m_isFirstUpdate)
		{
			m_isFirstUpdate = false;
			m_UIRoot.ViewDropChanceTelop(ChanceTelop.TelopType.GoldRoute, 0, 0);
			// 2個とも1ならSレアチャンス、それ以外はレアチャンス
			if (m_fairy.DiceNormalResult0 == 1 && m_fairy.DiceNormalResult1 == 1)
			{ m_UIRoot.OnUseCoinMakeSRareChance(null); }
			else
			{ m_UIRoot.OnUseCoinMakeRareChance(null); }
		}
		else if (!m_fairy.IsChangingSpot &&
			 !m_UIRoot.IsPlayingChanceTelopAnimation())
		{
			// The chance routines may change the first two dice, so their spots are reread from
			// the dice once the fairy finishes changing them.
			m_spots[0] = m_dice[0].Spot;
			m_spots[1] = m_dice[1].Spot;
			ChangeState(DropDiceState.DropChanceMessage);
		}
	}

	/**
	\brief	妖精のサービスで最後のさいころの出目を変える
	\return	無し
	*/
	void FairyService()
	{
		if (m_isFirstUpdate)
		{
			m_isFirstUpdate = false;
			// Cleared first so the service cannot trigger again in this run.
			m_is_service = false;
			m_UIRoot.ViewServiceTelop();
			SoundManager.Play(SND_TYP.SE, 30230);
			// Asks the fairy to turn the last die to the pair's value; m_spots[2] is reread from
			// the die once IsChangingSpot goes false.
			m_fairy.Service(m_spots[0]);					// 最後のさいころを揃える
		}
		else if(!m_fairy.IsChangingSpot)
		{
			m_spots[2] = m_dice[2].Spot;
			ChangeState(DropDiceState.DisAppearFairy);
		}
	}
	/**
	\brief	妖精さん立ち去った
	\return	無し
	*/
	void DisAppearFairy()
	{
		if(m_isFirstUpdate)
		{
			// JudgeResult runs after die 2 is fixed. For skip playback started through
			// PlaySkipDiceResult, m_spots already holds the caller's values.
			m_dice[2].FixDice();
			// 当たりチェック
			JudgeResult();

			// さいころ消す
			m_diceParent.SetActive(false);

			// A money result has no exit animation or hit jingle, so the fairy is hidden at once.
			if (m_result == PrizeType.Money)
			{	// お金なら速攻で消せる
				m_fairy.gameObject.SetActive(false);
			}
			else
			{
				StartCoroutine(m_fairy.AnimExit());
				SoundManager.Play(SND_TYP.SE, SE_GET_ITEM);
				StartCoroutine(PlayHitBGM());
			}
			m_UIRoot.ViewDropChanceTelop(ChanceTelop.TelopType.None, 0, 0);
			m_UIRoot.ServiceTelop.SetActive(false);

			// ドロップテロップ
			m_UIRoot.ViewDropTelop(m_result);

			// 重力を元に戻す
			Physics.gravity = m_gravity;

			// カメラ位置変更
			m_dropDiceCamera.LookPrize();

			m_isFirstUpdate = false;
		}

		// Runs on the same frame as the setup, so this state lasts one Update and GetPrize starts
		// on the next.
		ChangeState(DropDiceState.GetPrize);
	}

	/**
	\brief	当たりの曲を鳴らす
	\return	無し
	*/
	System.Collections.IEnumerator PlayHitBGM()
	{
		// BGM is paused while the hit SE plays and resumed once it stops; a null SoundData ends
		// the wait at once.
		SoundManager.PauseBGM(true, 0.01f);
		// SE
		int se_id;
		se_id = 16031;
		// Rare and S-rare results use one SE id and every other result uses the other.
		if (m_result == PrizeType.RareItem || m_result == PrizeType.SRareItem)
		{
			se_id = 16030;
		}
		SoundData sd = SoundManager.Play(SND_TYP.SE, se_id);
		while (sd != null && sd.IsPlaying())
		{
			yield return null;
		}
		SoundManager.PauseBGM(false, 1.0f);
	}

	/**
	\brief	スキップ時の結果
	\return	無し
	*/
	void SkipDice()
	{
		if (m_isFirstUpdate)
		{
			// The result is fixed by play type: tsudura and any unlisted type give FixMoney, the
			// rare skips give their item tier.
			switch (m_play_type)
			{
				case DropDiceManager.PlayType.Skip_Tsudura:
					m_result = PrizeType.FixMoney;
					break;
				case DropDiceManager.PlayType.Skip_SRare:
					m_result = PrizeType.SRareItem;
					break;
				case DropDiceManager.PlayType.Skip_NRare:
					m_result = PrizeType.RareItem;
					break;
				default:
					m_result = PrizeType.FixMoney;
					break;
			}

			// さいころ消す
			m_diceParent.SetActive(false);

			// 妖精さん消す
			m_fairy.gameObject.SetActive(false);

			// 宝箱を見るカメラに
			m_dropDiceCamera.SetLook(DropDiceCamera.LookType.Down);
			m_dropDiceCamera.LookPrize();

			// The state stays SkipDice until the network callback runs. Success moves to GetPrize
			// and plays the hit jingle for rare tiers; failure ends the sequence with no prize.
			StartCoroutine(BattleManager.RequestBattleEndNetwork(this, m_play_type, null, (bool _res)=>
			{
				// スキップ成功結果をリザルトに入れる
				m_skip_dice_net_success = _res;
				if (_res)
				{// 成功
					if (m_result == PrizeType.RareItem || m_result == PrizeType.SRareItem)
					{
						SoundManager.Play(SND_TYP.SE, SE_GET_ITEM);
						StartCoroutine(PlayHitBGM());
					}
					ChangeState(DropDiceState.GetPrize);
				}
				else
				{// 失敗
					ChangeState(DropDiceState.End);
				}
			}));
			m_isFirstUpdate = false;
		}
	}

	/**
	\brief	宝箱を出して中身を獲得
	\return	無し
	*/
	void GetPrize()
	{
		if (m_isFirstUpdate)
		{
			// Returning early leaves m_isFirstUpdate set, so the whole setup retries each frame
			// until the Prize resource finishes loading.
			if (!MenuResourceManager.IsLoadedResource(RES_PRIZE))
			{ return; }

			// エフェクト消す
			EffectManager.DeleteEffectObjectAll(false);
			
			// ドロップ演出中のアイテムスロットはいらない
			m_UIRoot.HideItemWindow();

			m_UIRoot.HideLuckyPowerBar(0.25f);

			// 宝箱出現
			m_prize	 = MenuResourceManager.CreateGameObject<Prize>(RES_PRIZE);
			m_prize.transform.parent			= m_dropDiceObject.transform;
			m_prize.transform.localPosition		= Vector3.zero;
			m_prize.transform.localRotation		= Quaternion.identity;

			// Each case builds the box contents and a delegate that opens it; DelayAction runs
			// that delegate 0.3 s later, or at once after a successful skip request.
			System.Action	open_treasure = null;
			uint item_id = 0;
			uint item_num = 0;
			switch (m_result)
			{
			case PrizeType.Money:
			case PrizeType.DoubleMoney:
				// お金なら即表示
				{
					// 獲得額
					uint				got_money = 0;
					// The payout starts from the sum of all spots. Example: DoubleMoney spots
					// {2,3,3} sum to 8.
					for (int i = 0; i < m_spots.Length; ++i)
					{ got_money += m_spots[i]; }
					// 同じ出目が2個あった場合
					uint				same_spot = 0;
					// ダブルマネーなら同じ出目を記録
					if (m_result == PrizeType.DoubleMoney)
					{
						// Picks the duplicated value: if die 0 matches neither other die, the pair
						// is dice 1 and 2. For {2,3,3}, same_spot is 3.
						if (m_spots[0] == m_spots[1] || m_spots[0] == m_spots[2])
						{ same_spot = m_spots[0];}
						else
						{ same_spot = m_spots[1];}
					}
					// 合計値にボーナス倍率
					uint				bonus_rate = 1;
					// The multiplier starts at 1 and gains one per bonus bit; BonusRate above 1
					// replaces it. A double-money pair then adds one more. Example: BonusType 1,
					// BonusRate 1, pair present gives 1+1+1 = 3, so {2,3,3} pays 8 × 3 = 24.
					if ((BonusType & 1) > 0)
					{ ++bonus_rate; }
					if ((BonusType & 2) > 0)
					{ ++bonus_rate; }
					if ((BonusType & 4) > 0)
					{ ++bonus_rate; }
					if (BonusRate > 1)
					{ bonus_rate = BonusRate; }
					if (same_spot != 0)
					{ ++bonus_rate; }

					got_money	= got_money * bonus_rate;

					Debug.Log("つづらアイテムＩＤ：[" + m_tudura_item_id + "]");

					// The current total for the box display is player money plus pending battle
					// money, floored at 0. If the battle reward was already taken, only player
					// money is used, so it is not counted twice.
					int	now_money = PlayDataManager.PlayerData.Money + BattleManager.GetBtlResultMoney();
					if (now_money <= 0) { now_money = 0; }
					if (BattleManager.IsGetBtlResultReward) { now_money = PlayDataManager.PlayerData.Money; }
					item_id = (m_tudura_item_id == 0 ? TSUDURA_ITEM_ID[Random.Range(0, 2)] : m_tudura_item_id);
					// 中身をお金入りの宝箱
					m_prize.LoadMoney();
					open_treasure = delegate()
					{ m_prize.PlayMoney(got_money, m_spots, same_spot, BonusType, item_id, now_money, m_tudura_item_num); };

					// One item entry is sent per m_tudura_item_num, with telops off, since the
					// money box shows the item itself.
					for (int i = 0; i < m_tudura_item_num; ++i)
					{
						SendItemToBattleManager(new BattleManager.ItemInfo(item_id, (uint)m_tudura_item_num), false);
					}

					// IsGetBtlResultReward guards the battle result so the money is added only
					// once, even if GetPrize runs again in the same battle.
					if (BattleManager.IsGetBtlResultReward == false)
					{ BattleManager.AddBtlResultMoney((int)(got_money)); BattleManager.IsGetBtlResultReward = true; }
				}							
				break;
			case PrizeType.NormalItem:
				{
					// 何が出るかはサーバーに聞いた奴
					item_id = m_drop_item.item_normal.item_id;
					item_num = m_drop_item.item_normal.item_num;
					// 中身を赤箱
					m_prize.LoadTreasureBox(Prize.TBOX_TYPE.RED);
					// 中身だす
					open_treasure = () =>
					{ m_prize.PlayTreasure(Prize.TBOX_TYPE.RED, item_id, (int)item_num, 0.0f, 0.5f, 0.1f, false, true); };

					// バトルマネージャーにアイテム送る
					SendItemToBattleManager(m_drop_item.item_normal, true);// 通常アイテムは宝箱内部から表示するため今渡さなければならない
					if (BattleManager.GetBattleType() == BattleManager.BTL_TYPE.DUNGEON)
					{ ++PlayDataManager.DungeonStatus.DungeonResult.NormalItemCnt;}

					if (BattleManager.IsGetBtlResultReward == false)
					{ BattleManager.IsGetBtlResultReward = true; }
				}
				break;
			case PrizeType.RareItem:
				{
					// 何が出るかはサーバーに聞いた奴
					item_id = m_drop_item.item_rare.item_id;
					item_num = m_drop_item.item_rare.item_num;

					// 中身を金箱
					m_prize.LoadTreasureBox(Prize.TBOX_TYPE.GOLD);
					// 中身だす
					open_treasure = ()=>
					{
						// Only the N-rare skip path uses the super-get window; the last
						// PlayTreasure flag is then passed false.
						bool super_get = (m_play_type == PlayType.Skip_NRare);
						if (super_get)
						{ SetupPrizeAtSuperGet(m_prize, m_drop_item.item_rare); }
						m_prize.PlayTreasure(Prize.TBOX_TYPE.GOLD, item_id, (int)item_num, 0.0f, 0.5f, 0.1f, false, !super_get);
					};

					// バトルマネージャーに自分で入手するアイテムにもう送る
					SendItemToBattleManager(m_drop_item.item_rare, true);
					// In dungeons a rare drop raises both the normal and the rare item counters.
					if (BattleManager.GetBattleType() == BattleManager.BTL_TYPE.DUNGEON)
					{
						++PlayDataManager.DungeonStatus.DungeonResult.NormalItemCnt;
						++PlayDataManager.DungeonStatus.DungeonResult.RareItemCnt;
					}

					if (BattleManager.IsGetBtlResultReward == false)
					{ BattleManager.IsGetBtlResultReward = true; }
				}
				break;
			case PrizeType.SRareItem:
				{
					// 何が出るかはサーバーに聞いた奴
					item_id = m_drop_item.item_s_rare.item_id;
					item_num = m_drop_item.item_s_rare.item_num;

					// 中身をピンク箱
					m_prize.LoadTreasureBox(Prize.TBOX_TYPE.PINK);
					// 中身だす
					open_treasure = () =>
					{
						bool super_get = (m_play_type == PlayType.Skip_SRare);
						if (super_get)
						{ SetupPrizeAtSuperGet(m_prize, m_drop_item.item_s_rare); }
						m_prize.PlayTreasure(Prize.TBOX_TYPE.PINK, item_id, (int)item_num, 0.0f, 0.5f, 0.1f, false, !super_get);
					};

					// バトルマネージャーに自分で入手するアイテムにもう送る
					SendItemToBattleManager(m_drop_item.item_s_rare, true);
					if (BattleManager.GetBattleType() == BattleManager.BTL_TYPE.DUNGEON)
					{
						++PlayDataManager.DungeonStatus.DungeonResult.NormalItemCnt;
						++PlayDataManager.DungeonStatus.DungeonResult.RareItemCnt;
					}
					if (BattleManager.IsGetBtlResultReward == false)
					{ BattleManager.IsGetBtlResultReward = true; }
				}
				break;

			case PrizeType.FixMoney:
				// お金なら即表示
				{
					Debug.Log("つづらアイテムＩＤ：[" + m_tudura_item_id + "]");
					// つづらアイテムが指定されているためそのアイテムとして設定。もしなければランダム値から決定する。
					item_id = (m_tudura_item_id == 0 ? TSUDURA_ITEM_ID[Random.Range(0, 2)] : m_tudura_item_id);
					int	now_money = PlayDataManager.PlayerData.Money + BattleManager.GetBtlResultMoney();
					if (now_money <= 0) { now_money = 0; }
					if (BattleManager.IsGetBtlResultReward){ now_money = PlayDataManager.PlayerData.Money; }
					// The skip payout ignores the dice and starts from the inspector amount, 15 by
					// default. Example: BonusType 3 gives multiplier 3, so 15 × 3 = 45.
					uint got_money = m_get_money_skip;

					// 合計値にボーナス倍率
					uint				bonus_rate = 1;
					if ((BonusType & 1) > 0)
					{ ++bonus_rate; }
					if ((BonusType & 2) > 0)
					{ ++bonus_rate; }
					if ((BonusType & 4) > 0)
					{ ++bonus_rate; }
					if (BonusRate > 1)
					{ bonus_rate = BonusRate; }

					got_money	= got_money * bonus_rate;
					// 中身をお金入りの宝箱
					m_prize.LoadMoney();
					open_treasure = () =>
					{ m_prize.PlayMoney(got_money, item_id, BonusType, now_money, m_tudura_item_num); };

					// バトルマネージャーに自分で入手するアイテムにもう送る
					for (int i = 0; i < m_tudura_item_num; ++i)
					{ SendItemToBattleManager(new BattleManager.ItemInfo(item_id, (uint)m_tudura_item_num), true); }

					// リザルト処理に値を送る
					if (BattleManager.IsGetBtlResultReward == false)
					{ BattleManager.AddBtlResultMoney((int)(got_money)); BattleManager.IsGetBtlResultReward = true; }
				}
				break;
			}

			// A null open_treasure reaches here only if m_result matched no case, such as Default.
			StartCoroutine(DelayAction(open_treasure, 0.3f));

			m_UIRoot.HideSpots();

			m_isFirstUpdate = false;
		}
		else if (m_prize.IsEnd)
		{
			// Cost is read only after the box animation ends. Lucky power is charged only when
			// coins were spent, the result is not rare or S-rare, and the gauge is not already
			// full.
			m_use_coin_num = CalcUseCoin();

			// ドロップ演出にて、アイテムが出た以外はゲージ増加
			if(m_use_coin_num > 0 && m_result != PrizeType.RareItem && m_result != PrizeType.SRareItem && !PlayDataManager.PlayerData.IsLuckyPowerMax)
			{
				ChangeState(DropDiceState.ChargeLuckyPower);
			}
			else
			{
				ChangeState(DropDiceState.End);
			}
		}
	}

	/**
	\brief	妖精コインが使用された数を計算
	\param	無し
	\return	使用されたコインの数
	*/
	int CalcUseCoin()
	{
		// Adds the price of the chance bought (normal or rare, with or without change) to the
		// price of a face change. A pair of 1s uses the rare price for each face-change tier.
		int coin_count = 0;

		// ドロップチャンス
		if (IsDropDiceChanceForce == ChanceForce.Normal
		||	IsDropDiceChanceForce == ChanceForce.NormalChange)
		{
			coin_count += m_UIRoot.m_UseDropChanseCoin;
		}
		// レアドロップチャンス
		else if (IsDropDiceChanceForce == ChanceForce.Rare
		||	IsDropDiceChanceForce == ChanceForce.RareChange)
		{
			coin_count += m_UIRoot.m_UseRareDropChanseCoin;
		}
		// 面変更
		if (IsDropDiceChangeFaceForce == ChangeFaceForce.Two)
		{
			if (m_spots[0] == 1)
			{coin_count += m_UIRoot.m_UseChangeRareOneSpotCoin;}
			else
			{coin_count += m_UIRoot.m_UseChangeOneSpotCoin;}
		}
		else if (IsDropDiceChangeFaceForce == ChangeFaceForce.Three)
		{
			if (m_spots[0] == 1)
			{coin_count += m_UIRoot.m_UseChangeRareTwoSpotCoin;}
			else
			{coin_count += m_UIRoot.m_UseChangeTwoSpotCoin;}
		}

		return coin_count;
	}

	System.Collections.IEnumerator DelayAction(System.Action _dlg, float _delay)
	{
		// With a successful skip request the delay is dropped and the box opens on the same frame.
		if (m_skip_dice_net_success == false)
		{
			yield return new WaitForSeconds(_delay);
		}
		_dlg.Invoke();
	}

	/**
	\brief	スーパーゲットのウィンドウを表示するためのコールバック
	\return	無し
	*/
	void SetupPrizeAtSuperGet(Prize _prize, BattleManager.ItemInfo _item_info)
	{
		// Holding IsWaitStore true keeps the prize waiting until the super-get window is closed,
		// which clears it again.
		_prize.IsWaitStore	= true;
		_prize.OnShowItemName = () =>
		{
			// 「Ｓレアゲット」ウィンドウ
			// リザルトの上に出したかったので、生成後にウィンドウ位置をいじる
			MenuCommonUI.WindowParam	window_param = new MenuCommonUI.WindowParam();
			// The window is moved after creation to m_superGetWindowPosY so it appears above the
			// result screen.
			window_param.on_create_window	= (x)=>
			{
				Transform	trans = ((MenuTouchWaitWindow)x).Win.transform;
				Vector3		pos = trans.localPosition;
				pos.y = m_superGetWindowPosY;
				trans.localPosition = pos;
			};
			
			window_param.on_replace_tag		= (x,y)=>
			{
				y.AddReplace("<ITEM_NAME>",	MenuUtil.GetMenuItemNameWithNum(GameDataManager.ItemConfig.SearchAll(_item_info.item_id), (int)(_item_info.item_num), 0, false));
				// Index 1 selects the S-rare rarity text for the S-rare skip; every other play
				// type uses index 0.
				int		index = (m_play_type == PlayType.Skip_SRare ? 1 : 0);
				y.AddReplace("<RARE>",	GameDataManager.SystemText.SearchTextString("itm_sta_rare", index));
			};

			window_param.on_closed_window = () =>
			{
				_prize.IsWaitStore = false;
			};
			MenuCommonUI.ShowWindow(MenuCommonUI.WindowType.Common, GameDataManager.SystemText.SearchTextString("dd_result_super_get_result"), window_param);
		};
	}

	void ChargeLuckyPower()
	{
		if (m_isFirstUpdate)
		{
			m_isFirstUpdate = false;
			
			// The bar is set up with the current lucky power and the configured maximum only if it
			// does not exist yet, so the increase is animated from the old value.
			if (!m_UIRoot.IsSetuppedLuckyPowerBar())
			{	// まだない時のみ
				m_UIRoot.SetupLuckyPowerBar(PlayDataManager.PlayerData.LuckyPower, GameDataManager.OutSideParam.GetParam<int>("lucky_power_menu_max_num"));
			}

			float	rate = GameDataManager.OutSideParam.GetParam<float>("lucky_power_charge_rate_dropdice");

			// ゲージを増やす
			PlayDataManager.PlayerData.LuckyPower += (int)(rate * m_use_coin_num);

			m_UIRoot.ShowLuckyPowerBar(0.3f, () =>
			{ m_UIRoot.UpdateLuckyPowerBar(PlayDataManager.PlayerData.LuckyPower, true); });
		}
		else if (m_UIRoot.IsShowLuckyPowerBar() &&
				!m_UIRoot.IsUpdatingLuckyBar())
		{
			ChangeState(DropDiceState.ShowLuckyPowerResult);
		}
	}

	void ShowLuckyPowerResult()
	{
		if (m_isFirstUpdate)
		{
			m_isFirstUpdate = false;

			MenuCommonUI.WindowParam	window_param = new MenuCommonUI.WindowParam();
			window_param.on_create_window = (x) =>
				{
					Transform trans = ((MenuTouchWaitWindow)x).Win.transform;
					Vector3 pos = trans.localPosition;
					pos.y = m_superGetWindowPosY;
					trans.localPosition = pos;
				};
			MenuCommonUI.ShowWindow(MenuCommonUI.WindowType.Common, GameDataManager.SystemText.SearchTextString("dd_result_lucky_power_result", 0), window_param);
			// A second window is shown only when the gauge is full; the state ends when no common
			// window remains open.
			if (PlayDataManager.PlayerData.IsLuckyPowerMax)
			{
				MenuCommonUI.ShowWindow(MenuCommonUI.WindowType.Common, GameDataManager.SystemText.SearchTextString("dd_result_lucky_power_result", 1), window_param);
			}
		}
		else if (MenuCommonUI.IsShowing == false)
		{
			ChangeState(DropDiceState.End);
		}
	}

	/**
	\brief	終了フラグを立てる
	\return	無し
	*/
	void End()
	{
		// Stays in End and sets this every frame; callers see it through IsFinished.
		m_is_end = true;
	}
	#endregion

	#region ドロップ演出アニメーションステート
	/**
	\brief	各アニメーション状態を変える
	\return	無し
	*/
	public void ChangeState(DropDiceState _state)
	{
		m_state = _state;
		// Every state change re-arms the first-frame setup of the next handler, including a change
		// to the current state.
		m_isFirstUpdate = true;
		print("DropDice:" + m_state.ToString());
	}

	/**
	\brief	アイテム関連のドロップでUIでも使う情報をこっちに送る
	\return	無し
	*/
	public void SetDropItem(BattleManager.DropItem _item)
	{
		// A null argument keeps the previous drop item, which starts as an empty DropItem.
		if (_item == null)
		{
			return;
		}
		m_drop_item = _item;
	}
	#endregion

	/**
	\brief	ドロップアイテムの一覧を作る
	*/
	public void CreateDropItemTable()
	{
		m_UIRoot.CreateDropItemMenu(m_drop_item);
	}

	public void DisableUseCoin(string _text_id)
	{
		m_UIRoot.SetButtonDiableUseFairyCoinFlg(_text_id);
	}

	/**
	\brief	ゲージの初期設定
	\param	_lucky_power 現在値
	\param	_max_pow マックス値
	\return	無し
	*/
	public void SetupLuckyBar(int _lucky_power, int _max_pow)
	{
		m_UIRoot.SetupLuckyPowerBar(_lucky_power, _max_pow);
	}

	/**
	\brief	ゲージの値変更
	\param	_lucky_power 値
	\param	_show_eff  演出フラグ
	\return	無し
	*/
	public void UpdateLuckyPowerBar(int _lucky_power, bool _show_eff)
	{
		m_UIRoot.UpdateLuckyPowerBar(_lucky_power, _show_eff);
	}

	/**
	\brief	ゲージ表示
	\param	_sec 時間
	\return	無し
	*/
	public void ShowLuckyPowerBar(float _sec)
	{
		m_UIRoot.ShowLuckyPowerBar(_sec);
	}

	/**
	\brief	ゲージ非表示
	\param	_sec 時間
	\return	無し
	*/
	public void HideLuckyPowerBar(float _sec)
	{
		m_UIRoot.HideLuckyPowerBar(_sec);
	}

	/**
	\brief	ラッキーパワーバーが表示中かどうか
	\return	表示中か
	*/
	public bool IsShowLuckyPowerBar()
	{
		return m_UIRoot.IsShowLuckyPowerBar();
	}

	/**
	\brief	さいころ結果の設定を取得（UI用）
	\return	結果
	*/
	public ServerDiceResult GetServerDiceResult()
	{
		return m_server_dice_result;
	}

	/// <summary>
	///	強制連抽を送る
	/// </summary>
	public ChanceForce IsDropDiceChanceForce
	{
		set { m_chance_force = value; }
		get { return m_chance_force; }
	}
	
	/// <summary>
	/// 強制面変更
	/// </summary>
	public ChangeFaceForce IsDropDiceChangeFaceForce
	{
		set { m_change_face_force = value; }
		get { return m_change_face_force; }
	}
	/// <summary>
	/// サービスかどうか
	/// </summary>
	public bool IsService
	{
		set { m_is_service = value; }
		get { return m_is_service; }
	}
	/// <summary>
	/// アイテム変更確認画面が表示中かどうか
	/// </summary>
	public bool IsShowItemStatus
	{
		get { return m_UIRoot.IsShowItemStatus; }
	}
	/**
	\brief	ゴールドサービス演出に行くか判定する
	\param	_sum_spot 2つのさいころの出目の合計
	\return	行くならtrue
	*/
	bool IsGoldChance(uint _sum_spot)
	{
		// The first two dice qualify for gold when their sum is below 7. Example: 2+4 = 6
		// qualifies, 3+4 = 7 does not.
		return _sum_spot < 7;
	}

	/// <summary>
	/// 受け取った番目のさいころの結果を更新してUIに送る
	/// </summary>
	/// <param name="_dice_idx">さいころ配列のインデックス</param>
	public void ChangeSpot(uint _dice_idx)
	{
		// CalculateSpot is called with its default argument here, unlike the ThrowLastDice check;
		// the UI label and fix effect update on every call.
		m_spots[_dice_idx] = m_dice[_dice_idx].CalculateSpot();
		m_UIRoot.ChangeSpotUI(_dice_idx, m_spots[_dice_idx]);
		m_UIRoot.PlayDiceFixEffect(_dice_idx);
	}

	/// <summary>
	/// フェアリーコインを使用する
	/// </summary>
	/// <param name="_num">量</param>
	public void UseFairyCoin(int _num)
	{
		GameManager.DecFairyCoin(_num);
	}
	
	public void ViewDropChanceTelop()
	{
		uint same_spot = SameSpotWithoutLast;
		// With no pair, the telop is gold chance or normal by the sum of the first two spots.
		if (same_spot == 0)
		{
			if (IsGoldChance(m_spots[0] + m_spots[1]))
			{ m_UIRoot.ViewDropChanceTelop(ChanceTelop.TelopType.GoldChance, m_spots[0], m_spots[1]); }
			else
			{ m_UIRoot.ViewDropChanceTelop(ChanceTelop.TelopType.Normal, m_spots[0], m_spots[1]); }
		}
		else if (same_spot == 1)
		{
			// ドロップチャンス演出の妖精が光って変わる場合は
			// チャンス表示用にキャッシュしているドロップ出目が
			// 変更されるので、SRareの時にのみ上書きする
			if (IsChangeRare == false)
			{ m_normal_drop_spot = (uint)m_fairy.DropChanceDiceSpot; }
			m_UIRoot.ViewDropChanceTelop(ChanceTelop.TelopType.SRare, 1, m_normal_drop_spot);
		}
		else
		{
			// ドロップチャンス演出の妖精が光って変わる場合は
			// チャンス表示用にキャッシュしているドロップ出目が
			// 変更されるので、Rareの時に上書きする
			if (IsChangeRare == false)
			{
				m_normal_drop_spot = (uint)m_fairy.DropChanceDiceSpot;
			}
			m_UIRoot.ViewDropChanceTelop(ChanceTelop.TelopType.Rare, same_spot, m_normal_drop_spot);
		}

		// The extra SE plays only for pair telops (rare or S-rare).
		if (SameSpotWithoutLast != 0)
		{ SoundManager.Play(SND_TYP.SE, 30230); }
	}

	/// <summary>
	/// ドロップ演出開始時にスーパーゲットテロップを表示させる
	/// </summary>
	public void ViewSuperGetTelop()
	{
		m_UIRoot.ViewDropChanceTelop(ChanceTelop.TelopType.SuperGet, 0, 0);
	}

	/// <summary>
	/// 外部から渡された出目で結果を再生する
	/// </summary>
	/// <param name="_spots">外部入力されたさいころの出目</param>
	/// <param name="_play_type">演出プレイタイプ</param>
	public void PlaySkipDiceResult(uint [] _spots, PlayType _play_type)
	{
		// さいころの出目を渡す
		m_spots = _spots;

		// 妖精退場から始める
		m_init_state = DropDiceState.DisAppearFairy;

		// 終了通知
		BattleManager.RequestEnd(this, _play_type, _spots);

		// 再生
		Play();
	}

	/**
	\brief	黒パネルのフェード
	\return	コルーチン返却値
	*/
	System.Collections.IEnumerator Fade(float _trg)
	{
		Color	color = m_black.guiTexture.color;
		float	from = color.a;
		float	rat = 0;
		// Interpolates alpha from its start toward _trg by rat, which grows by deltaTime /
		// m_fadeSec per frame. Example: from 0 to 0.75 over 1 s gives about 0.375 at 0.5 s.
		while (rat <= 1)
		{
			rat += Time.deltaTime / m_fadeSec;
			Color	cur_color = color;
			cur_color.a = color.a + rat * (_trg - from);
			m_black.guiTexture.color = cur_color;
			yield return null;
		}
		// The final frame can overshoot rat past 1, so alpha is set exactly to the target
		// afterwards.
		color.a = _trg;
		m_black.guiTexture.color = color;
	}

	#region 判定
	/**
	\brief	出目から結果を判定する
	*		  1個目と2個目が同じ出目 ＋3個目も同じ			= レア(出目1ならSレア)
	*		  1個目と2個目が同じ出目 ＋3個目がドロップチャンス台の出目	= 通常アイテム
	*		  1個目と2個目が異なる ＋3個目がどちらかと同じ		= ゴールドチャンスなら倍のお金、それ以外は通常アイテム
	*		  それ以外								= お金
	\return	無し
	\*/
	void JudgeResult()
	{
		switch (m_prizeType)
		{
		case PrizeType.Default:
			{
				// 初期化
				m_result = PrizeType.Default;
				// Examples with stand spot 5: {3,3,3} is RareItem, {1,1,1} SRareItem, {3,3,5}
				// NormalItem, {3,3,4} Money.
				if (m_spots[0] == m_spots[1])
				{
					if (m_spots[0] == m_spots[2])
					{
						if (m_spots[0] == 1)
						{ m_result = PrizeType.SRareItem; }
						else
						{ m_result = PrizeType.RareItem; }
					}
					else if (m_spots[2] == m_normal_drop_spot)
					{
						m_result = PrizeType.NormalItem;
					}
				}
				else if (m_spots[2] == m_spots[0] ||
						 m_spots[2] == m_spots[1])
				{
					if (IsGoldChance(m_spots[0] + m_spots[1]))
					{ m_result = PrizeType.DoubleMoney; }
					else
					{ m_result = PrizeType.NormalItem; }
				}

				// 何も当たらなければお金
				if (m_result == PrizeType.Default)
				{ m_result = PrizeType.Money; }
			}				
			break;
		// Forced types replace the judgement; a forced DoubleMoney or FixMoney matches no case and
		// leaves m_result unchanged.
		case PrizeType.Money:
			m_result = PrizeType.Money;
			break;
		case PrizeType.NormalItem:
			m_result = PrizeType.NormalItem;
			break;
		case PrizeType.RareItem:
			m_result = PrizeType.RareItem;
			break;
		case PrizeType.SRareItem:
			m_result = PrizeType.SRareItem;
			break;
		}
	}

	/**
	\brief	サーバーが返してきた出目からどんな結果かを判定する
	\param	_spot さいころの出目
	\return	結果判定
	\*/
	public PrizeType JudgeSpotResult(int[] _spot)
	{
		// Same rules as the Default branch of JudgeResult, applied to a caller's int array;
		// m_prizeType is ignored. It returns the result without storing it and needs at least
		// three entries.
		PrizeType ret = PrizeType.Default;
		if (_spot[0] == _spot[1])
		{
			if (_spot[0] == _spot[2])
			{
				if (_spot[0] == 1)
				{
					ret = PrizeType.SRareItem;
				}
				else
				{
					ret = PrizeType.RareItem;
				}
			}
			else if (_spot[2] == m_normal_drop_spot)
			{
				ret = PrizeType.NormalItem;
			}
		}
		else if (_spot[2] == _spot[0] ||
				 _spot[2] == _spot[1])
		{
			if (IsGoldChance((uint)(_spot[0] + _spot[1])))
			{
				ret = PrizeType.DoubleMoney;
			}
			else
			{
				ret = PrizeType.NormalItem;
			}
		}
		if (ret == PrizeType.Default)
		{ ret = PrizeType.Money; }
		
		return ret;
	}
	#endregion

	/**
	\brief	バトルマネージャーにアイテムを送る
	*/
	void SendItemToBattleManager(BattleManager.ItemInfo _item, bool _show_telop)
	{
		// Every item goes to the battle result list; a telop hook is attached only when requested
		// and SetOtainItem returns true.
		BattleManager.AddBtlResultItemList(_item);
		bool	set_item = BattleManager.SetOtainItem(_item.item_id);
		// アイテム入手テロップ
		if (_show_telop && set_item)
		{
			// アイテムテロップ
			m_prize.OnOpenTreasureBox = (x) =>
			{
				m_UIRoot.HideDropTelop(m_prizeType);
				// ドロップ演出一旦抜けてからアイテム獲得テロップ
				BattleManager.ShowOtainItem();
			};
		}
	}


	/**
	\brief	毎フレームの更新処理
	\return	無し
	*/
	void Update()
	{
		// None and any unlisted value do nothing, so the sequence stays idle until Play sets a
		// state.
		switch (m_state)
		{
		case DropDiceState.FadeOutHalf:			FadeOutHalf();			break;
		case DropDiceState.AppearFairy:			AppearFairy();			break;
		case DropDiceState.ThrowTwoDice:		ThrowTwoDice();			break;
		case DropDiceState.GoldService:			GoldService();			break;
		case DropDiceState.DropChanceMessage:	DropChance();			break;
		case DropDiceState.ThrowLastDice:		ThrowLastDice();		break;
		case DropDiceState.FairyService:		FairyService();			break;
		case DropDiceState.DisAppearFairy:		DisAppearFairy();		break;
		case DropDiceState.GetPrize:			GetPrize();				break;
		case DropDiceState.ChargeLuckyPower:	ChargeLuckyPower();		break;
		case DropDiceState.ShowLuckyPowerResult:ShowLuckyPowerResult(); break;
		case DropDiceState.End:					End();					break;
		case DropDiceState.SkipDice:			SkipDice();				break;
		default:																break;
		}
	}

	#region ENUM
	/// <summary>
	/// Normal order: AppearFairy, ThrowTwoDice, optional GoldService, DropChanceMessage,
	/// ThrowLastDice, optional FairyService, DisAppearFairy, GetPrize, optional lucky power states,
	/// End. SkipDice leads to GetPrize or End.
	/// </summary>
	public enum DropDiceState
	{
		None = 0,			// 無し
		FadeOutHalf,		// 黒パネルを半分までフェード
		AppearFairy,		// カメラを見下ろして、妖精出現
		ThrowTwoDice,		// 最初の2個のさいころを投げる
		GoldService,		// ゴールドサービス
		DropChanceMessage,	// ドロップチャンスのテロップ
		ThrowLastDice,		// 最後のさいころを投げる
		FairyService,		// 妖精のサービスで出目を変える
		DisAppearFairy,		// 妖精退場と結果判定
		GetPrize,			// 宝箱にて中身獲得
		ChargeLuckyPower,	// ラッキーパワー貯め
		ShowLuckyPowerResult,// ラッキーパワー貯めて出た結果出す
		End,				// 終わり
		SkipDice,			//	スキップ状態
	};

	public enum PrizeType
	{
		Default = 0,		 // 初期状態
		Money,				 // 金
		DoubleMoney,		 // 倍の金
		NormalItem,			 // 通常アイテム
		RareItem,			 // レアアイテム
		SRareItem,			 // Sレアアイテム
		FixMoney,			 // スキップ時の絶対にお金
	};

	/// <summary>
	/// CalcUseCoin prices Normal and NormalChange at the drop-chance coin cost and Rare and
	/// RareChange at the rare cost.
	/// </summary>
	public enum ChanceForce
	{
		None = 0,
		Normal,
		Rare,
		NormalChange,
		RareChange,
	};

	/// <summary>
	/// CalcUseCoin prices Two at the one-spot change cost and Three at the two-spot cost.
	/// </summary>
	public enum ChangeFaceForce
	{
		None = 0,		// なし
		Two,
		Three,
	};
	#endregion

	/// <summary>
	/// SetPlayType sends every skip type to SkipDice, which fixes the result: Skip_Tsudura gives
	/// FixMoney and the rare skips give their item tier.
	/// </summary>
	public enum PlayType
	{
		Normal = 0,		// 通常
		Skip_Tsudura,	// つづらスキップ
		Skip_SRare,		// SRareスキップ
		Skip_NRare,		// NRareスキップ
	}
}
