/*
 * Plays the reward sequence for either a treasure box or a money bag. For boxes, PlayTreasure runs
 * CreateTreasureBox to place the model and roll for a trap. Treasure_Coroutine then waits for a
 * tap on a wobbling button, may run a TrapRoulette, and shows open or break effects and a MenuGet
 * window. For money, PlayMoney runs Money_Coroutine, which places the bag and tsudura models
 * through CreateMoney and shows the money window. Successful runs of both paths finish with a
 * PrizeInBag storing animation, and runs end by setting m_end_flag, which the owner polls through
 * IsEnd.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 宝箱演出・お金演出統合？ 
/// </summary>
public class Prize : MonoBehaviour {
	// ===================== 宝箱以外の定義 =====================
	// しつこいのモデル名
	private static readonly string TsuduraModelName = "i00110";
	// お金モデル名
	private static readonly string MoneyModelName = "i00201";
	// アイコン画像の大きさ
	private static readonly Vector2 ICON_SCALE                           = new Vector2(84.0f, 84.0f);
	// SE
	// 金アイテムが開く時のサウンドNo
	private static readonly int     SE_TSUDURA_FALL_OPEN        = 30160;

	/// <summary>
	/// Chooses what a failed box does in Treasure_Coroutine: Explode plays the break effect and
	/// hides the box, while Mimic skips that and also skips waiting for the BGM fade. PlayTreasure
	/// switches it to Mimic when _is_mimic is true.
	/// </summary>
	public enum FailureEvent { Explode, Mimic }
	/// <summary>
	/// Exposed through GetPrizeState; it starts at DROP_PRIZE, and Treasure_Coroutine or
	/// Money_Coroutine move it to PRIZE_IVENT once the model is in place and interaction begins.
	/// </summary>
	public enum PRIZE_STATE
	{
		DROP_PRIZE = 0,	// プライズ出現
		PRIZE_IVENT,	// プライズ演出
		BAG_IVENT,		// バックに進入
	};

	/// <summary>
	/// TrapRoulette_Coroutine sets this by casting the roulette's int result, so 0, 1 and 2 map to
	/// NONE, SUCCESS and FAILURE; a NONE after the click skips both result branches and goes
	/// straight to cleanup.
	/// </summary>
	public enum RESULT
	{
		NONE = 0,		// まだこない
		SUCCESS,		// 成功
		FAILURE,		// 失敗
	};

	// 宝箱の種類
	public enum TBOX_TYPE
	{
		NORMAL = 0,
		RED,
		GOLD,
		DARK,
		PINK,
		/// <summary>
		/// NUM follows the last real type and equals the number of types.
		/// </summary>
		NUM,
	};
	[SerializeField]
	private Transform m_CameraTrans = null;
	// 宝箱がドロップし出現する座標
	[SerializeField]
	private Transform m_PrizeTrans = null;

	// お金がドロップし出現する座標
	[SerializeField]
	private Transform m_MoneyTrans = null;

	// しつこい王がドロップし出現する座標
	[SerializeField]
	private Transform m_TsuduraTrans = null;
	// ボタン
	[SerializeField]
	private GameObject m_Buttom = null;
	// 抽選して決まるアイテムID
	private uint m_item_id                  = 0;
	/// <summary>
	/// Count shown in the got-item window and used to choose single or multiple icon display. The
	/// array overload of PlayTreasure sets it to the array length, and TrapRoulette_Coroutine
	/// overwrites it with the roulette's ItemNum.
	/// </summary>
	private int m_item_num = 1;

    // 全部出させるための暫定処理
    private uint[] m_item_id_array = null;
    /// <summary>
    /// Both arrays are set only by the array overload of PlayTreasure. When they are null,
    /// OnTreasureBoxOpen repeats m_item_id and computes the positions itself.
    /// </summary>
    private Vector2[] m_item_pos_array = null;

	// お金ドロップ時のアニメ
	[SerializeField]
	private string m_AnimeDropMoney;

	// 宝箱ドロップ時のアニメ
	[SerializeField]
	private string m_AnimeDropBox;

	// 宝箱オープン時のアニメ
	[SerializeField]
	private string m_AnimeOpenBox;

	// 宝箱の中身
	private PrizeInBag m_PrizeInBag = null;

	// 宝箱の中身のプレハブ
	private PrizeInBag m_prize_in_bag = null;

	// プライズアイコンのステート
	private PRIZE_STATE m_prize_state       = PRIZE_STATE.DROP_PRIZE;
	private TBOX_TYPE m_treasure_type;

	// プライズ
	private GameObject m_prize              = null;
	/// <summary>
	/// Preload slot filled, with the model hidden, by LoadTreasureBox or LoadMoney.
	/// CreateTreasureBox and CreateMoney move it into m_prize and clear it, so each preload is used
	/// once and a later load replaces an unused one.
	/// </summary>
	private GameObject m_loadPrize1         = null;
	/// <summary>
	/// Second preload slot, used only for the tsudura model by LoadMoney and CreateMoney.
	/// </summary>
	private GameObject m_loadPrize2         = null;
	/// <summary>
	/// Last open or break effect from CreateItemBoxEffect; its animation is polled to tell when the
	/// effect has finished, including by PlayMotEventTreasureBoxOpen.
	/// </summary>
	private GameObject m_open_effect        = null;

	// 罠ルーレット
	private TrapRoulette  m_trap_roulette   = null;
	// 獲得物ウインドウ
	private MenuGet m_menu_get              = null;

	// BGM
	private SoundData m_bgm_data            = null;

	// 演出が終わったかフラグ
	private bool m_end_flag                 = false;

	// ボタンを押したフラグ
	private bool m_click_flag               = false;

	// 抽選結果
	private RESULT m_result                 = RESULT.NONE;
	/// <summary>
	/// Read by the owner after IsEnd; money runs do not set it, and it stays NONE until the button
	/// has been handled.
	/// </summary>
	public RESULT Result { get { return m_result; } private set { m_result = value; } }

	// 失敗時イベント
	private FailureEvent m_failure_event    = FailureEvent.Explode;
	/// <summary>
	/// Can be set from outside before the click; PlayTreasure forces Mimic for mimic boxes but does
	/// not reset it to Explode.
	/// </summary>
	public FailureEvent Failure
	{
		get { return m_failure_event; }
		set { m_failure_event = value; }
	}

	// トラップフラグ
	private bool m_trap_flag                = false;

	// ミミックだったか
	private bool m_is_mimic                 = false;

	// Moneyかどうか
	private enum Type{ Money, Item }
	/// <summary>
	/// Set by whichever Play method ran; OnTreasureBoxOpen uses it to pick the fixed icon x
	/// position.
	/// </summary>
	private Type m_type;

	// 手のように揺れるアクション用変数
	private float m_hand_speed_time         = 0.0f;	// 速度用時間
	/// <summary>
	/// Both times are angles in degrees. ButtonAction adds 2 to m_hand_speed_time on each call and
	/// uses its sine to vary how fast m_hand_move_time turns.
	/// </summary>
	private float m_hand_move_time          = 0.0f;	// 座標ずらし用時間
	/// <summary>
	/// Captured from the button's local position when it is shown, so the circular wobble stays
	/// centred on where the button was placed.
	/// </summary>
	private Vector3  m_hand_center_pos      = Vector3.zero; // ボタン座標の中心
	private Vector3  m_hand_real_pos        = Vector3.zero; // 本当の座標

	// しきい値
	private float m_trap_win                = 0.0f;	// トラップが出る確率
	/// <summary>
	/// m_trap_win and m_up_win are stored by PlayTreasure from _win and _up; the trap chance that
	/// is actually rolled comes from the _trap argument passed to CreateTreasureBox.
	/// </summary>
	private float m_up_win                  = 0.0f;	// 当たる確率がアップ

	/// <summary>
	/// Null until CreatePrizeInBag has run; after that the same instance is reused by later calls.
	/// </summary>
	public PrizeInBag ObjPrizeInBag
	{
		get { return m_prize_in_bag; }
	}

	/// <summary>
	/// カメラ
	/// </summary>
	public Transform GetCameraTrans
	{
		get { return m_CameraTrans; }
	}

	/// <summary>
	/// 出現位置
	/// </summary>
	public Transform PrizeTrans
	{
		get { return m_PrizeTrans; }
	}

	/// <summary>
	/// ステート取得
	/// </summary>
	public PRIZE_STATE GetPrizeState
	{
		get { return m_prize_state; }
	}

	/// <summary>
	/// 終了フラグ
	/// </summary>
	public bool IsEnd
	{
		get { return m_end_flag; }
	}

	// エフェクト名
	private static readonly string EFF_DROP_EFFECT          = "eo000000";
	private static readonly string EFF_OPEN_EFFECT          = "eo000100";
	private static readonly string EFF_BREAK_EFFECT          = "eo000600";

	// アイコン出現を待つか
	private bool m_is_wait_pop = false;

	/// <summary>
	/// Called from OnTreasureBoxOpen with the item id once the icons start showing.
	/// </summary>
	public System.Action<uint> OnOpenTreasureBox { get; set; }

	/// <summary>
	/// Called after the PrizeInBag reports IsPoppedIcon, but only when IsWaitPopIcon is true.
	/// </summary>
	public System.Action OnPoppedUp { get; set; }
	/// <summary>
	/// Invoked on the success path after the got-item window, if one is shown, and before the wait
	/// on IsWaitStore.
	/// </summary>
	public System.Action OnShowItemName { get; set; }
	/// <summary>
	/// Handed to the TrapRoulette together with LocationID and OnSetResponse before the roulette
	/// starts.
	/// </summary>
	public TrapRoulette.RequestParam RequestParam { get; set; }

	/// <summary>
	/// While true, Treasure_Coroutine holds the success path between the window and the storing
	/// animation, so the owner has to clear it for the run to end.
	/// </summary>
	public bool IsWaitStore { get; set; }

	public uint LocationID { get; set; }

	// ウィンドウが閉じられた場合にレスポンスを保存する
	public System.Action<Net.BattleEncounterStoredAction.ResponseParam_battle_info> OnSetResponse { get; set; }

	/// <summary>
	/// When true, the success path waits for m_prize_in_bag.IsPoppedIcon before the window, so a
	/// PrizeInBag must already exist at that point.
	/// </summary>
	public bool IsWaitPopIcon
	{
		get { return m_is_wait_pop; }
		set { m_is_wait_pop = value; }
	}

	/// <summary>
	/// Resource keys passed to MenuResourceManager for loading, instancing and removal.
	/// </summary>
	private static readonly string MENU_PRIZE_IN_BAG        = "PrizeInBag";
	private static readonly string MENU_GET                 = "MenuGet";
	private static readonly string MENU_TRAP_ROULETTE       = "TrapRoulette";

	// Use this for initialization
	void Start()
	{
		// The drop effect is loaded for the component's lifetime and released in OnDestroy,
		// whereas the open and break effects are loaded and removed per run in Treasure_Coroutine.
		EffectManager.LoadResourceRequest(EFF_DROP_EFFECT);
	}


	void OnDestroy()
	{
		EffectManager.RemoveResource(EFF_DROP_EFFECT);
	}

	/// <summary>
	/// Entry point for one item. Only _trap decides whether the trap roulette runs: 1.0 or more
	/// always triggers it and 0 never does.
	/// </summary>
	public void PlayTreasure(
		TBOX_TYPE _type,
		uint _item_id,
		int _item_num,
		float _trap                     = 1.0f,
		float _win                      = 0.5f,
		float _up                       = 0.1f,
		bool _is_mimic                  = false,
		bool _is_show_win               = true
	)
	{
		m_type                          = Type.Item;
		m_trap_win                      = _win;
		m_up_win                        = _up;
		m_is_mimic                      = _is_mimic;
		if (m_is_mimic)
		{
			Failure                     = FailureEvent.Mimic;
		}
		StartCoroutine(_PlayTreasure(_type, _item_id, _item_num, _trap, _is_show_win));
	}

	/// <summary>
	/// Entry point for several items; it returns without starting anything when either array is
	/// null or empty. The id and position arrays are kept for OnTreasureBoxOpen, m_item_num becomes
	/// the id count, and the got-item window is not shown because false is passed for _is_show_win.
	/// </summary>
	public void PlayTreasure(
		TBOX_TYPE _type,
		uint[] _item_id_array,
		uint[] _item_num_array,
        Vector2[] _item_pos_array,
		float _trap                     = 1.0f,
		float _win                      = 0.5f,
		float _up                       = 0.1f,
		bool _is_mimic                  = false
	)
	{
		if (_item_id_array == null || _item_id_array.Length <= 0 || _item_num_array == null || _item_num_array.Length <= 0)
		{
			return;
		}

		m_type                          = Type.Item;
		m_trap_win                      = _win;
		m_up_win                        = _up;
		m_is_mimic                      = _is_mimic;
		m_item_num                      = _item_id_array.Length;
        m_item_id_array                 = _item_id_array;
        m_item_pos_array                = _item_pos_array;
        if (m_is_mimic)
		{
			Failure                     = FailureEvent.Mimic;
		}
		StartCoroutine(_PlayTreasure(_type, _item_id_array, _item_num_array, _trap, false));
	}

	/// <summary>
	/// 宝箱出す
	/// </summary>
	private IEnumerator _PlayTreasure(
		TBOX_TYPE _type,
		uint _item_id,
		int _item_num,
		float _trap                     = 1.0f,
		bool _is_show_win               = true
	)
	{
		// The local flag is cleared by CreateTreasureBox's callback. If m_prize is null
		// afterwards, loading failed and the run ends at once with IsEnd true.
		bool wait = true;
		StartCoroutine(CreateTreasureBox(_type, _trap, () =>
		{
			wait                = false;
		}));

		while (wait)
		{
			yield return null;
		}

		if (m_prize == null)
		{
			m_end_flag          = true;
			yield break;
		}

		// The event BGM starts only after any BGM volume fade finishes, and it is kept in
		// m_bgm_data so Treasure_Coroutine can stop it at the end.
		if (m_trap_flag)
		{
			// 演出BGMを鳴らす
			while (SoundManager.IsFadingVolumeBGM())
			{
				yield return null;
			}
			m_bgm_data          = SoundManager.Play(SND_TYP.BGM, 13900, 1.0f, 0.0f, 0);
		}

		// 宝箱が出てくる
		StartCoroutine(Treasure_Coroutine(_item_id, _item_num, _is_show_win: _is_show_win));
	}

	private IEnumerator _PlayTreasure(
		TBOX_TYPE _type,
		uint[] _item_id_array,
		uint[] _item_num_array,
		float _trap = 1.0f,
		bool _is_show_win = true
	)
	{
		bool wait = true;
		StartCoroutine(CreateTreasureBox(_type, _trap, () =>
		{
			wait = false;
		}));

		while (wait)
		{
			yield return null;
		}

		if (m_prize == null)
		{
			m_end_flag = true;
			yield break;
		}

		if (m_trap_flag)
		{
			// 演出BGMを鳴らす
			while (SoundManager.IsFadingVolumeBGM())
			{
				yield return null;
			}
			m_bgm_data = SoundManager.Play(SND_TYP.BGM, 13900, 1.0f, 0.0f, 0);
		}

		// 宝箱が出てくる
		StartCoroutine(Treasure_Coroutine(_item_id_array[0], _item_id_array.Length, _is_show_win: _is_show_win));
	}

	/// <summary>
	/// 宝箱読み込みだけしておき、いい時点でCreateItemTreasureBoxを呼ぶ
	/// </summary>
	public GameObject LoadTreasureBox(TBOX_TYPE _type)
	{
		// Loads the model for the given type and keeps it hidden in m_loadPrize1, so
		// CreateTreasureBox can show it later without waiting for a fresh load.
		m_loadPrize1 = CharaManager.LoadChara(MakeModelName(_type));
		if (m_loadPrize1 != null)
		{
			m_loadPrize1.SetActive(false);
		}
		return m_loadPrize1;
	}

	/// <summary>
	/// 宝箱出す
	/// </summary>
	private IEnumerator CreateTreasureBox(TBOX_TYPE _type, float _trap, System.Action _OnFinish)
	{
		m_treasure_type = _type;

		// 未ロード時の対策、これやらないとエラーになる場合がある
		if (m_loadPrize1 == null)
		{
			// A model already waiting in m_loadPrize1 is used as is, whatever type it was loaded
			// for.
			m_loadPrize1 = LoadTreasureBox(_type);
		}

		// それでも読み込まれていない場合は抜ける
		if (m_loadPrize1 == null)
		{
			m_prize             = null;
			if (_OnFinish != null)
			{
				_OnFinish();
			}
			yield break;
		}

		// Waits until the CharaLoader reports no pending loads for the model before moving it into
		// m_prize.
		CharaLoader loader = CharaLoader.GetLoader(m_loadPrize1);
		while (loader != null && loader.LoadingCount > 0)
		{
			yield return null;
		}

		m_prize                 = m_loadPrize1;
		m_loadPrize1            = null;
		if (m_prize == null)
		{
			yield break;
		}

		// 必ずアクティブ状態でないと非アクティブ状態でAnimationComp.Play()できない
		m_prize.SetActive(true);

		// AnimationComponentを付加する
		Animation anim = GameManager.AddComponentNoDuplication<Animation>(m_prize);
		// AlwaysAnimate keeps the animation running even while the renderer is off-screen, so the
		// isPlaying waits in Treasure_Coroutine still complete.
		if (anim != null)
		{
			anim.cullingType = AnimationCullingType.AlwaysAnimate;
		}

		// 子供になるのでアクティブ状態
		m_prize.SetActive(true);

		// 親子付け
		m_prize.transform.parent = m_PrizeTrans.transform;

		// ローカル化
		m_prize.transform.localPosition = Vector3.zero;		
		m_prize.transform.localRotation = Quaternion.identity;

		// アニメ再生
		m_prize.animation.Play(m_AnimeDropBox);

		// The drop effect was loaded in Start, and CreateItemBoxEffect places it at the same
		// anchor as the box.
		CreateItemBoxEffect(EFF_DROP_EFFECT);

		// SE再生
		SoundManager.Play(SND_TYP.SE, 30170, 1.0f, 0.0f, 0);

		// トラップが出るかの抽選
		if (1.0f < _trap)
		{
			_trap = 1.0f;
		}
		// Random.Range(0, 100) returns 0 to 99, so randNum runs from 1 to 100 and a trap occurs
		// with probability _trap, clamped to 1. For example, _trap 0.25 triggers on rolls 1 to 25,
		// a 25% chance.
		int randNum = Random.Range(0, 100) + 1;
		if (randNum <= _trap * 100.0f)
		{
			m_trap_flag = true;
		}

		// Also called when loading fails, with m_prize left null so callers can end the event.
		if (_OnFinish != null)
		{
			_OnFinish();
		}
	}

	private IEnumerator Treasure_Coroutine(
		uint _item_id,
		int _item_num,
		bool _is_open_anime_play = true,
		bool _is_show_win = true
	)
	{
		// The open and break effects are requested now so they are ready by the time of the tap;
		// both are removed near the end of this coroutine whatever the result.
		EffectManager.LoadResourceRequest(EFF_OPEN_EFFECT);
		EffectManager.LoadResourceRequest(EFF_BREAK_EFFECT);

		// アニメ終了を待つ→アニメーションが終わる前に決めるべき
		while (m_prize.animation.isPlaying)
		{
			yield return null;
		}

        // The button appears only after the drop animation has stopped.
        m_prize_state                       = PRIZE_STATE.PRIZE_IVENT;

        m_item_id                           = _item_id;
        m_item_num							= _item_num;

		// ボタンを出現
		m_Buttom.SetActive(true);

		// The centre for ButtonAction's wobble is captured here, before the first offset is
		// applied.
		m_hand_center_pos = m_Buttom.transform.localPosition;

        // クリック待ち
        while (!m_click_flag)
        {
			// Moves the button each frame until m_click_flag is set, either directly by
			// OnButtonClick or later by TrapRoulette_Coroutine.
			ButtonAction();
            yield return null;
        }
		// Set to false only by the Mimic failure, so the BGM fade is started but not awaited.
		bool need_wait_bgm_fade             = true;
		if (m_result == RESULT.SUCCESS)
		{
			// 獲得物ウインドウ読み込み開始
			MenuResourceManager.LoadResource(MENU_GET, 0);

			// With the open animation off, the existing PrizeInBag is destroyed, to be recreated
			// later by CreatePrizeInBag, and the box's open motion event is raised through
			// PlayMotEventTreasureBoxOpen instead.
			if (_is_open_anime_play)
			{
				// アニメーション再生開始
				m_prize.animation.Play(m_AnimeOpenBox);
			}
			else
			{
				Object.DestroyImmediate(m_prize_in_bag.gameObject);
				m_prize_in_bag                      = null;
				StartCoroutine(PlayMotEventTreasureBoxOpen());
			}

			while (!EffectManager.IsLoadedResource(EFF_OPEN_EFFECT))
			{
				yield return null;
			}

			// エフェクト再生
			m_open_effect                   = CreateItemBoxEffect(EFF_OPEN_EFFECT);

			// SE
			if (SoundManager.SearchSoundData(30240) == null && _is_open_anime_play)
			{
				// Started only when SearchSoundData finds no data for this SE, so it is not
				// started again if OnTreasureBoxOpen already started it.
				SoundManager.Play(SND_TYP.SE, 30240, 1.0f, 0.0f);
			}

			if (m_open_effect != null)
			{
				// エフェクトの終了を待つ
				while (m_open_effect.animation.isPlaying)
				{
					yield return null;
				}
			}

			if (IsWaitPopIcon)
			{
				while (!m_prize_in_bag.IsPoppedIcon)
				{
					yield return null;
				}
				if (OnPoppedUp != null)
				{
					OnPoppedUp();
				}
			}

			// 獲得アイテムウインドウ生成、表示開始
			if (_is_show_win)
			{
				// CreateMenuGet yields until the MenuGet resource requested above is ready; the
				// window's IsEnd is then polled until it closes.
				yield return StartCoroutine(CreateMenuGet());
				m_menu_get.gameObject.SetActive(true);
				m_menu_get.ViewGotItemWindow(m_item_id, (uint)m_item_num);

				// 獲得物ウインドウ終了を待つ
				while (!m_menu_get.IsEnd)
				{
					yield return null;
				}
			}

			if(OnShowItemName != null)
			{
				OnShowItemName();
			}

			// アイテムを保存できていないケースの対策
			while(IsWaitStore)
				yield return null;


			// A new PrizeInBag is created only if none exists. Two or more items use the array
			// storing animation with a 0.3 argument and one item uses the single-sprite version,
			// both given the bag's parent transform.
			yield return StartCoroutine(CreatePrizeInBag());
			if (m_item_num >= 2)
			{
				yield return StartCoroutine(m_prize_in_bag.PlayStoringItemSpriteArray(m_prize_in_bag.transform.parent, null, 0.3f));
			}
			else
			{
				yield return StartCoroutine(m_prize_in_bag.PlayStoringItemSprite(m_prize_in_bag.transform.parent, null));
			}

			// 「獲得！」を消す
			if (m_menu_get != null)
			{
				// The window is hidden rather than destroyed, so CreateMenuGet reuses it in a
				// later run.
				m_menu_get.HideWindow();
			}
		}
		else if (m_result == RESULT.FAILURE)
		{
			if (Failure == FailureEvent.Explode)
			{
				// 爆発エフェクト出す場合
				while (!EffectManager.IsLoadedResource(EFF_BREAK_EFFECT))
				{
					yield return null;
				}
				m_open_effect                   = CreateItemBoxEffect(EFF_BREAK_EFFECT);

				// SE
				SoundManager.Play(SND_TYP.SE, 20260, 1.0f, 0.0f);

				//演出でうまく消えなかった時用
				m_prize.SetActive(false);

				if (m_open_effect != null)
				{
					// エフェクトの生成を待つ
					while (!m_open_effect)
					{
						yield return null;
					}

					// エフェクトの終了を待つ
					while (m_open_effect.animation.isPlaying)
					{
						yield return null;
					}
				}
			}
			else if (Failure == FailureEvent.Mimic)
			{
				// ミミック演出を開き、そこから終わらせる
				need_wait_bgm_fade          = false;
			}
		}

		// エフェクトの開放
		EffectManager.RemoveResource(EFF_OPEN_EFFECT);
		EffectManager.RemoveResource(EFF_BREAK_EFFECT);

		// 演出BGMを止める
		if (m_bgm_data != null)
		{
			// Stop is given a 1.0 fade. Unless the Mimic branch cleared need_wait_bgm_fade, the
			// coroutine waits for playback to end before clearing m_bgm_data and setting the end
			// flag.
			m_bgm_data.Stop(1.0f);
			while (need_wait_bgm_fade && m_bgm_data.IsPlaying())
			{
				yield return null;
			}
			m_bgm_data      = null;
		}

		m_end_flag          = true;
	}

	// モデル名作成
	private string MakeModelName(TBOX_TYPE type)
	{
		// Formats 100 plus the enum value as five digits after "i"; for example, GOLD (2) gives
		// 102 and then i00102.
		int tmp = 100 + (int)type;
		return "i" + tmp.ToString("D5");
	}

	/// <summary>
	/// 宝箱の中身生成
	/// </summary>
	private IEnumerator CreatePrizeInBag()
	{
		// Reuses an existing PrizeInBag. Otherwise it only polls IsLoadedResource, and this class
		// does not request the PrizeInBag resource itself, so that load has to be under way
		// already or the loop keeps waiting.
		if (m_prize_in_bag)
		{
			yield break;
		}

		while (!MenuResourceManager.IsLoadedResource(MENU_PRIZE_IN_BAG))
		{
			yield return null;
		}
		m_prize_in_bag = MenuResourceManager.CreateGameObject<PrizeInBag>(MENU_PRIZE_IN_BAG);
		if (m_prize_in_bag)
		{
			m_prize_in_bag.transform.parent     = this.transform;
			m_prize_in_bag.transform.localPosition = new Vector3(6000.0f, 0.0f, 0.0f);
			m_prize_in_bag.transform.localRotation = Quaternion.identity;
		}
	}

	// 獲得物・獲得物ウインドウ生成
	private IEnumerator CreateMenuGet()
	{
		if (m_menu_get)
		{
			yield break;
		}

		while (!MenuResourceManager.IsLoadedResource(MENU_GET))
		{
			yield return null;
		}
		m_menu_get = MenuResourceManager.CreateGameObject<MenuGet>(MENU_GET);
		// The resource is released right after instancing; the instance in m_menu_get lives on and
		// is reused.
		MenuResourceManager.RemoveResource(MENU_GET);
		if (m_menu_get)
		{
			m_menu_get.transform.parent     = this.transform;
			m_menu_get.transform.localPosition = new Vector3(100.0f, 0.0f, 0.0f);
			m_menu_get.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// ばっと画面遷移終了後に呼ばれるようにしている
	/// </summary>
	private IEnumerator PlayMotEventTreasureBoxOpen()
	{
		// 演出が終わるまで待つ
		while (m_open_effect != null && m_open_effect.animation.isPlaying)
		{
			yield return null;
		}

		// The box is the first child of the prize anchor when nothing else was parented there
		// before it, and CreateTreasureBox parents the box before spawning the drop effect. Its
		// CharaMotEvent, if present, receives OnMotEventTreasureBoxOpen.
		Transform go = PrizeTrans.GetChild(0);
		if (go == null)
		{
			yield break;
		}

		CharaMotEvent cme = go.gameObject.GetComponent<CharaMotEvent>();
		if (cme == null)
		{
			yield break;
		}

		cme.OnMotEventTreasureBoxOpen();
	}

	/// <summary>
	/// お金宝箱を開ける演出
	/// </summary>
	public void PlayMoney(
		uint _got_money,
		uint[] _spots,
		uint _same_spot,
		uint _bonus,
		uint _item_id,
		int _now_money,
		int _item_num = 1
	)
	{
		// Dice variant: forwards with _is_dice true, so the window receives spots, same-spot and
		// bonus values.
		PlayMoney(_got_money, _spots, _same_spot, _bonus, _item_id, true, _item_num, _now_money);
	}
	/// <summary>
	/// 寝室でのメタ宝箱を開ける演出
	/// </summary>
	public void PlayMoney(
		uint _got_money,
		uint _item_id,
		uint _bonus,
		int _now_money,
		int _item_num = 1
	)
	{
		// Variant without dice: it passes null spots and a same-spot of 0, with _is_dice false, so
		// the shorter ViewGotMoneyWindow overload is used.
		PlayMoney(_got_money, null, 0, _bonus, _item_id, false, _item_num, _now_money);
	}

	private void PlayMoney(
		uint _got_money,
		uint[] _spots,
		uint _same_spot,
		uint _bonus,
		uint _item_id,
		bool _is_dice,
		int _item_num,
		int _now_money
	)
	{
		m_type                              = Type.Money;

		GDSItemConfig.BaseInfo info1        = GameDataManager.ItemConfig.SearchAll(_item_id);
		// Only item_id is filled in the BaseInfo that is passed to the money window.
		GDSItemConfig.BaseInfo info         = new GDSItemConfig.BaseInfo();
		info.item_id                        = _item_id;
		m_item_id                           = _item_id;
		m_item_num                          = _item_num;

		// In dungeon battles, each money pickup is counted in the dungeon result's NormalItemCnt
		// before the sequence starts.
		if (BattleManager.GetBattleType() == BattleManager.BTL_TYPE.DUNGEON)
		{
			PlayDataManager.DungeonStatus.DungeonResult.NormalItemCnt++;
		}

		StartCoroutine(Money_Coroutine(_got_money, _spots, _same_spot, _bonus, info, _now_money, _is_dice));
	}

	public GameObject LoadMoney()
	{
		// Loads both the money model and the tsudura model hidden. It returns the first if it
		// loaded and otherwise the second, which may also be null.
		m_loadPrize1 = CharaManager.LoadChara(MoneyModelName);
		if (m_loadPrize1 != null)
		{
			m_loadPrize1.SetActive(false);
		}

		m_loadPrize2 = CharaManager.LoadChara(TsuduraModelName);
		if (m_loadPrize2 != null)
		{
			m_loadPrize2.SetActive(false);
		}

		// 通常はお金　クエストではしつこい！
		if (m_loadPrize1 != null)
		{
			return m_loadPrize1;
		}
		else
		{
			return m_loadPrize2;
		}
	}

	/// <summary>
	/// お金の袋かしつこいの実体化
	/// </summary>
	private IEnumerator CreateMoney()
	{
		// Loads now only when neither slot was preloaded, then waits for each loaded model's
		// CharaLoader to finish.
		if (m_loadPrize1 == null && m_loadPrize2 == null)
		{
			LoadMoney();
		}

		// 両方読み込みが完了するまで待つ
		if (m_loadPrize1 != null)
		{
			CharaLoader loader1 = CharaLoader.GetLoader(m_loadPrize1);
			while (loader1 != null && loader1.LoadingCount > 0)
			{
				yield return null;
			}
		}

		if (m_loadPrize2 != null)
		{
			CharaLoader loader2 = CharaLoader.GetLoader(m_loadPrize2);
			while (loader2 != null && loader2.LoadingCount > 0)
			{
				yield return null;
			}
		}

		// Ownership moves out of both preload slots; if neither model loaded, the coroutine ends
		// with m_prize null.
		m_prize                 = m_loadPrize1;
		m_loadPrize1            = null;
		GameObject tsudura      = m_loadPrize2;
		m_loadPrize2            = null;
		if (m_prize == null && tsudura == null)
		{
			yield break;
		}

		if (m_prize != null)
		{
			// 必ずアクティブ状態でないと非アクティブ状態でAnimationComp.Play()できない
			m_prize.SetActive(true);

			// AnimationComponentを付加する
			Animation anime = GameManager.AddComponentNoDuplication<Animation>(m_prize);
			if (anime != null)
			{
				anime.cullingType = AnimationCullingType.AlwaysAnimate;
			}

			// 親子付け
			m_prize.transform.parent = m_MoneyTrans.transform;

			// ローカル化
			m_prize.transform.localPosition  = Vector3.zero;
			m_prize.transform.localRotation  = Quaternion.identity;

			// アニメ再生
			m_prize.animation.Play(m_AnimeDropMoney);
		}
		
		if (tsudura != null)
		{
			// 子供になるのでアクティブ状態
			tsudura.SetActive(true);

			// 親子付け
			tsudura.transform.parent = m_TsuduraTrans.transform;

			// ローカル化
			tsudura.transform.localPosition  = Vector3.zero;
			tsudura.transform.localRotation  = Quaternion.identity;
			// The tsudura is shown at half scale at its own anchor and plays the same drop clip
			// name as the money bag.
			tsudura.transform.localScale     = Vector3.one * 0.5f;

			// SE再生
			SoundManager.Play(SND_TYP.SE, 30170, 1.0f, 0.0f, 0);
			SoundManager.Play(SND_TYP.SE, SE_TSUDURA_FALL_OPEN, 1.0f, 0.0f, 0);

			// AnimationComponentを付加する
			Animation anime = GameManager.AddComponentNoDuplication<Animation>(tsudura);
			if (anime != null)
			{
				anime.cullingType = AnimationCullingType.AlwaysAnimate;
				anime.Play(m_AnimeDropMoney);
			}

			// 現時点で取得不要だけど親をとっておく！
			Animation anim = tsudura.GetComponentInChildren<Animation>();
			if (anim)
			{
				m_prize = anim.gameObject;
			}
		}
	}

	private IEnumerator Money_Coroutine(
		uint _got_money,
		uint[] _spots,
		uint _same_spot,
		uint _bonus,
		GDSItemConfig.BaseInfo _item_info,
		int _now_money,
		bool _is_dice = true
	)
	{
		// 全てロード完了するまで待つ
		yield return StartCoroutine(CreateMoney());

        // Unlike the box path, there is no button, roulette or failure branch here.
        m_prize_state = PRIZE_STATE.PRIZE_IVENT;

		// 獲得物ウインドウ読み込み開始
		MenuResourceManager.LoadResource(MENU_GET, 0);

		yield return StartCoroutine(CreateMenuGet());
		m_menu_get.gameObject.SetActive(true);
		// _is_dice picks which ViewGotMoneyWindow overload receives the amounts.
		if (_is_dice)
		{
			m_menu_get.ViewGotMoneyWindow(_got_money, _spots, _same_spot, _bonus, _item_info, _now_money);
		}
		else
		{
			m_menu_get.ViewGotMoneyWindow(_got_money, _bonus, _item_info, _now_money);
		}

		// 獲得物ウインドウ終了を待つ
		while (!m_menu_get.IsEnd)
		{
			yield return null;
		}

		// 袋が再生し終わるまで待つ
		Animation anim = m_prize.animation;
		// The drop animation is awaited only after the window closes, so the two run side by side.
		while (anim && anim.isPlaying)
		{
			yield return null;
		}

		// 貯金箱再度生成
		yield return StartCoroutine(CreatePrizeInBag());

		// 貯金箱を開ける
		yield return StartCoroutine(m_prize_in_bag.PlayStoringMoney(m_prize_in_bag.transform.parent));

		// 「獲得！」を消す
		m_menu_get.HideWindow();

        m_end_flag = true;
    }

	/// <summary>
	/// 罠ルーレットコルーチン
	/// </summary>
	private IEnumerator TrapRoulette_Coroutine()
	{
		// 罠ルーレット読み込み開始
		MenuResourceManager.LoadResource(MENU_TRAP_ROULETTE, 0);

		while (!MenuResourceManager.IsLoadedResource(MENU_TRAP_ROULETTE))
		{
			yield return null;
		}

		// 罠ルーレット生成
		m_trap_roulette = MenuResourceManager.CreateGameObject<TrapRoulette>(MENU_TRAP_ROULETTE);
		// The resource is removed once the roulette is instanced, so each run of this coroutine
		// loads it again.
		MenuResourceManager.RemoveResource(MENU_TRAP_ROULETTE);
		m_trap_roulette.transform.parent        = this.transform;

		// フラグの設定
		// 罠ルーレットの結果
		int result                              = 0;

		// ルーレット終了フラグ
		bool is_end                             = false;
		// 罠パラメータ
		m_trap_roulette.RequestParameter        = RequestParam;
		m_trap_roulette.LocationID              = LocationID;
		m_trap_roulette.OnSetResponse           = OnSetResponse;

        // ルーレット開始
		m_trap_roulette.PlayRoulette((x, y) =>
		{
			// The wait below ends on the first frame after a call that passes true for y, and
			// result keeps the x from the latest call.
			result                              = x;
			is_end                              = y;
		}, m_item_id, m_is_mimic);

		// ルーレットの終了を待つ
		while(!is_end)
		{
			yield return null;
		}
		// 罠ルーレット放置
		m_trap_roulette.gameObject.SetActive(false);

		// 最後に結果とったアイテムデータをとっておく←ミミックも拾うのでこの時点で拾う
		m_item_id                               = m_trap_roulette.ItemID;
		m_item_num                              = (int)m_trap_roulette.ItemNum;

		// 結果に応じて演出開始するコルーチンに渡す
		m_click_flag                            = true;
		m_result                                = (RESULT)result;
	}

	private void OnButtonClick()
	{
		// Hides the button at once so it cannot be tapped again. With a trap the result waits for
		// the roulette; otherwise the click gives an immediate SUCCESS.
		m_Buttom.SetActive(false);
		if (m_trap_flag)
		{
			StartCoroutine(TrapRoulette_Coroutine());
		}
		else
		{
			m_click_flag                            = true;
			m_result                                = RESULT.SUCCESS;
		}
	}

	private void ButtonAction()
	{
		// 時間計算
		float speed_speed = 2.0f;
		m_hand_speed_time += speed_speed; // 0.0 ～
		// 上下に移動する幅
		float up_down_width = 5.0f;
		// On each call the speed angle gains 2 degrees, and its sine times 5 gives a value from -5
		// to 5. The move angle then advances by the absolute value plus 3, so 3 to 8 degrees per
		// frame; at a speed angle of 90 it steps 8.
		float diff_hight = Mathf.Sin((Mathf.Deg2Rad * m_hand_speed_time)) * up_down_width;

		// 時間計算
		float move_speed = 8.0f;
		m_hand_move_time += ( Mathf.Abs( diff_hight ) + 3.0f );
		if (360.0f <= m_hand_move_time)
		{
			m_hand_move_time             = 0.0f;
		}
		// 上下移動
		float diff_y = Mathf.Sin(Mathf.Deg2Rad * m_hand_move_time) * move_speed;

		// 左右移動
		float diff_x = 0.0f;
		diff_x                          = Mathf.Cos(Mathf.Deg2Rad * m_hand_move_time) * move_speed;
		// The offset lies on a circle of radius 8 around m_hand_center_pos at the move angle,
		// which wraps back to 0 once it reaches 360.
		m_hand_real_pos                 = new Vector3(diff_x, diff_y, 0.0f);

		m_Buttom.transform.localPosition = m_hand_center_pos + m_hand_real_pos;
	}

	private IEnumerator OnTreasureBoxOpen(GameObject _go)
	{
		yield return StartCoroutine(CreatePrizeInBag());
		// Does nothing for mimics or for an item id of 0. Otherwise it ensures a PrizeInBag
		// exists, plays the open SE if SearchSoundData finds no data for it, and shows the item
		// icons.
		if (m_prize_in_bag && m_item_id != 0 && m_is_mimic == false)
		{
			// SE
			// SE再生
			if (SoundManager.SearchSoundData(30240) == null)
			{
				SoundManager.Play(SND_TYP.SE, 30240, 1.0f, 0.0f);
			}

			Vector3 icon_pos = Vector3.zero;
			// The icon anchor is a fixed child path inside the box model; without it, no screen
			// position is tracked.
			Transform icon_null = (_go != null) ? _go.transform.FindChild("root/c_c1/c_t1/c_item") : null;

			// Converts the anchor's world position to a bottom-left-origin screen point and scales
			// it by the UIRoot adjust ratio. It then flips y into top-left space as -(screen
			// height - y). Only y follows the model; x is replaced by a fixed value per m_type.
			System.Action set_item_pos = () => {
				if (icon_null != null)
				{
					// アイテム出現位置の座標を取ってくる
					icon_pos            = AspectCamera.WorldToScreenPoint(icon_null.position);
					icon_pos.y          = icon_pos.y += 0.5f;
					// NGUIの座標に合わせるべく、mainCameraとのサイズが違うものを補正
					float fix_ratio     = NGUIUtilPos.GetAdjustRation(m_prize_in_bag.GetComponent<UIRoot>());
					
					icon_pos *= fix_ratio;		// 高さを画面いっぱいに使うので、高さの比率でいいはず
					// 左下原点で出るので、左上原点に修正、それに伴い位置を調整すまう
					icon_pos.y          = -(Common.UI.ScreenSize.y - (icon_pos.y));
					// x座標修正（左上原点のx座標設定
					if (m_type == Type.Item)
					{
						icon_pos.x      = 328.99f;
					}
					else if (m_type == Type.Money)
					{
						icon_pos.x      = 233.4321f;
					}
					m_prize_in_bag.SetItemIconPos(icon_pos);
				}
			};
			set_item_pos();

			// Icons are drawn at twice ICON_SCALE, which is 168 by 168.
			Vector3 scale = new Vector3(ICON_SCALE.x, ICON_SCALE.y, 1.0f);
			scale *= 2.0f;

			// The position handed to the icon display uses fixed coordinates per m_type, replacing
			// the value computed by set_item_pos.
			if (m_type == Type.Item)
			{
				icon_pos = new Vector2(328.99f, -486.4f);
			}
			else if (m_type == Type.Money)
			{
				icon_pos = new Vector2(233.4321f, -621.631f);
			}


			if (m_item_num <= 1)
			{
				StartCoroutine(m_prize_in_bag.ViewItemIcon(new Vector2(icon_pos.x, icon_pos.y), scale, m_item_id));
			}
			else
			{
                uint[] item_array = m_item_id_array;
                if(item_array == null)
                {
                    // Without an id array, the single id is repeated m_item_num times.
                    item_array = new uint[m_item_num];
                    for(var i = 0; i < item_array.Length; i++)
                    {
                        item_array[i] = m_item_id;
                    }
                }

                Vector2[] item_pos_array = m_item_pos_array;
                if (item_pos_array == null)
                {
                    // 多数ある場合画像をいい感じに表示させる（画面横数より多い場合は詰めて表示
                    float all_icon_x = m_item_num * scale.x;
                    bool isReplace = all_icon_x > Common.UI.ScreenSize.x;
                    float sub = isReplace ? (all_icon_x - Common.UI.ScreenSize.x) : 0.0f;
                    // Icons are spaced one icon width apart and centred on icon_pos.x. For Item
                    // with 3 icons that fit, the total is 504 with no overlap, so x = 328.99 - 168
                    // + 168*i gives 160.99, 328.99 and 496.99. Wider rows shrink each step by
                    // (excess + 84) / (n - 1) and shift by excess/2 + 42; n is at least 2 here, so
                    // n - 1 is never zero.
                    float marge = isReplace ? ((sub + (scale.x * 0.5f)) / (m_item_num - 1)) : 0.0f;

                    // 画像がオーバーした場合はアイテム出現位置からずらす値
                    float offset = isReplace ? ((sub * 0.5f) + scale.x / 4.0f) : 0.0f;
                    if (item_pos_array == null)
                    {
                        item_pos_array = new Vector2[m_item_num];
                    }
                    for (var nCnt = 0; nCnt < m_item_num; nCnt++)
                    {
                        item_pos_array[nCnt] = new Vector2(offset + icon_pos.x - ((scale.x * (m_item_num - 1)) / 2) + ((scale.x * nCnt) - (nCnt * marge)), icon_pos.y);
                    }
                }

                StartCoroutine(m_prize_in_bag.ViewItemIconArray(item_pos_array, scale, item_array, 0.1f, icon_pos));
			}

			if (OnOpenTreasureBox != null)
			{
				OnOpenTreasureBox(m_item_id);
			}

			Animation anim = _go.GetComponent<Animation>();

			while (anim && anim.isPlaying)
			{
				// The anchor position is refreshed each frame while the box animation plays, so
				// the bag's icon position follows the moving model.
				set_item_pos();
				yield return null;
			}
		}
	}

	/// <summary>
	/// 宝箱のエフェクトをだしている時点で子供になってくれない問題
	/// 問題の根本は「PrizeMoneyScene」がロード時にbasisのカメラを探して入れているようだけど、
	/// basisをlongにしてるので、alive_camera_listに入っていないようだ。
	/// もっと突き詰めていけばlongを動的にすることもできるかもしれないが・・・。
	/// </summary>
	private GameObject CreateItemBoxEffect(string _eff_name)
	{
		// Returns null when the effect cannot be created; the callers that wait on the effect
		// check for null first.
		GameObject go = EffectManager.CreateGameObject(_eff_name);
		if (go == null)
		{
			return null;
		}

		// 自動で消える
		go.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);

		// 親子付け
		go.transform.parent             = m_PrizeTrans.transform;

		// ローカル化
		go.transform.localPosition      = Vector3.zero;
		go.transform.localRotation      = Quaternion.identity;

		// ビルボード対策
		Billboard billboard = go.GetComponentInChildren<Billboard>();
		if (billboard && m_CameraTrans)
		{
			// Billboards inside the effect are pointed at m_CameraTrans, when both exist, so they
			// face this component's camera.
			billboard.m_Transform = m_CameraTrans;
		}

		return go;
	}

}
