/*
 * Drives the UI of a dice drop bonus: spot sprites with match circles, prize telops, the
 * super-luck bar, the drop-item table and the fairy-coin buttons that let the player spend coins
 * to change dice results. Game state is read from and written to DropDiceManager (spots, chance
 * and face-change forces, NormalDropSpot, IsChangeRare); this class builds UI, effects and
 * coroutines around that state. The usual flow runs LoadResource first. SetupCoinUI then picks a
 * coin phase and configures buttons, and a button handler spends coins, updates the manager and
 * runs MakeRareChance or ChangeDiceSpot_Coroutine, which call SetupCoinUI again or bring the dice
 * button back. FadeWidgets is the shared fade helper and switches collider state for the objects
 * it fades.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Public methods are called by the drop-dice flow. The private On* handlers take a button
/// GameObject or a yes/no result; OnChangeToRare and OnChangeToSRare are named by string in
/// SetupCoinUI.
/// </summary>
public class DropDiceUI : MonoBehaviour
{
	[SerializeField]
	private DropDiceManager	m_dropDice;					// マネージャのゲームオブジェクト
	[SerializeField]
	private Camera			m_camera;					// ダイスを描画しているカメラ
	[SerializeField]
	private GameObject		m_diceButton;				// サイコロ振るボタンのゲームオブジェクト
	[SerializeField]
	private MenuCommonButton m_diceCmnButton;

	[SerializeField]
	private ChanceTelop m_chanceTelop01;				// 「チャンス」演出スクリプト

	[SerializeField]
	private UILabel m_LabelSixUp;
	[SerializeField]
	private UILabel m_LabelFiveUnder;
	[SerializeField]
	private UILabel m_LabelGoldChance;
	[SerializeField]
	private UILabel m_LabelSRareChance;
	[SerializeField]
	private UILabel m_LabelRareChance;
	[SerializeField]
	private UILabel m_LabelDropRare;

	[SerializeField]
	private GameObject m_serviceTelop;						// サイコロに秘められた力テロップ
	[SerializeField]
	private GameObject m_normalDropTelop;					// 通常アイテムテロップ
	[SerializeField]
	private GameObject m_rareDroptelop;						// レアアイテムテロップ
	[SerializeField]
	private GameObject m_SrareDropTelop;					// スーパーレアアイテムテロップ

	[SerializeField]
	private Transform m_TransItemTable;			// ドロップアイテムの親トランスフォーム

	/// <summary>
	/// Groups the super-luck bar parts. Bar width is drawn through the sprite's localScale.x, so a
	/// full bar is BarWidthMax units wide.
	/// </summary>
	[System.Serializable]
	public class SuperGetObject
	{
		public GameObject LuckyBarNull;
		public UISprite SpriteLuckyBar;
		public Transform BarEffectNull;
		public UILabelGradation LabelLuckyPowerNow;
		public UILabelGradation LabelLuckyPowerMax;
		/// <summary>
		/// Value the label counts from; UpdateBar stores the new value only when its label
		/// animation ends.
		/// </summary>
		[HideInInspector]
		private int	m_now_lucky_power;
		/// <summary>
		/// Denominator for every bar width; set only by Setup, so UpdateBar must not run before it.
		/// </summary>
		[HideInInspector]
		private int	m_max_lucky_power;

		public float BarWidthMax	= 300.0f;

		/// <summary>
		/// Charge effect created by the last UpdateBar that had a loaded effect; a call without one
		/// leaves the old reference in place. IsUpdatingLuckyBar treats a non-null value as still
		/// updating.
		/// </summary>
		public GameObject EffChargeLuckyBar {
			get;
			private set;
		}

		public bool IsSetupped {
			get;
			private set;
		}

		/// <summary>
		/// Sizes the bar at once, with no tween: width = power / max * BarWidthMax, e.g. 30 of 100
		/// with the default 300 gives localScale.x = 90. The float cast avoids integer division,
		/// which would give 0 for any power below max.
		/// </summary>
		public void Setup(int _lucky_power, int _max_pow)
		{
			Vector3	scale = SpriteLuckyBar.transform.localScale;

			scale.x  = _lucky_power / (float)_max_pow;
			scale.x *= BarWidthMax;
			SpriteLuckyBar.transform.localScale = scale;
			m_now_lucky_power = _lucky_power;
			m_max_lucky_power = _max_pow;

			LabelLuckyPowerNow.text = m_now_lucky_power.ToString();
			LabelLuckyPowerMax.text = "/" + m_max_lucky_power.ToString();
			IsSetupped = true;
		}

		/*
			@brief	運メーターの長さを指定数分伸縮させる
			@param[in]	_lucky_power	表示スーパー運数
			@return		伸縮のTweenアニメーション	nullはリソースが無いか表示スーパー運数が変わらない場合のみ
		*/
		public TweenScale UpdateBar(int _lucky_power, string _eff_name = null)
		{
			// Both the bar tween and the label count use this duration; with no effect it stays 0,
			// so both animations get a zero duration.
			float eff_time = 0.0f;

			// リソースが存在していたら生成・再生
			if(!string.IsNullOrEmpty(_eff_name) && EffectManager.IsLoadedResource(_eff_name)) {
				EffChargeLuckyBar = EffectManager.CreateGameObject(
												_eff_name,
												true,
												new Vector3(0.0f, 0.0f, 0.0f),
												new Quaternion(),
												new Vector3(0.0f, 0.0f, 0.0f));

				// Places the effect under BarEffectNull and moves it and all its children to the
				// bar's layer so the camera drawing the bar also draws the effect.
				Common.Utility.ResetTransform(EffChargeLuckyBar.transform, BarEffectNull);

				int bar_layer = SpriteLuckyBar.gameObject.layer;
				Common.Utility.ChangeLayerInChildrenAll(EffChargeLuckyBar.gameObject, bar_layer);

				// The clip named "stand" sets how long the bar and label take; if the clip is
				// missing the duration stays 0.
				AnimationState eff_anim_state = EffChargeLuckyBar.animation["stand"];
				if(eff_anim_state != null) {
					eff_time = eff_anim_state.length;
				}
			}

			// The new width is measured against the max from Setup, e.g. 45 of 100 with
			// BarWidthMax 300 animates localScale.x from its current value to 135.
			Vector3	scale = SpriteLuckyBar.transform.localScale;
			Vector3	next_scale = scale;

			next_scale.x  = _lucky_power / (float)m_max_lucky_power;
			next_scale.x *= BarWidthMax;

			// from is set to the present scale and Reset is called so the tween plays again from
			// the current width.
			TweenScale t_scale = TweenScale.Begin(SpriteLuckyBar.gameObject, eff_time, next_scale);
			if(t_scale != null) {
				t_scale.from = scale;
				t_scale.Reset();
				t_scale.enabled = true;
			}

			// ラベルのアニメーション
			float before_lucky_power = m_now_lucky_power;
			float after_lucky_power = _lucky_power;

			//スーパーラッキー量のアニメーション
			LabelLuckyPowerNow.StartCoroutine(Common.Enumerator.TimeAnimation(
				(object x, float y) =>{
					LabelLuckyPowerNow.text = ((int)Mathf.Lerp(before_lucky_power, after_lucky_power, y)).ToString();
				},
				LabelLuckyPowerNow,
				eff_time,
				0.0f,
				(object x) => {
					m_now_lucky_power = _lucky_power;
				}
			));

			// May be null if TweenScale.Begin returns null; UpdateLuckyPowerBar ignores the
			// result.
			return t_scale;
		}
	};
	[SerializeField]
	private SuperGetObject m_SuperGetObject;		// スーパー運バーの情報

	[SerializeField]
	private GameObject	m_spotNull;			// 点ゲームオブジェクト

	[System.Serializable]
	public class SpotUI
	{
		/// <summary>
		/// Arrays default to DefaultDiceNum entries. Spot[i] is die i; Circle[i] and Line[i] belong
		/// to the pair of dice i and i+1 in ChangeSpotUI.
		/// </summary>
		public UISprite[]		Spot	= new UISprite[DropDiceManager.DefaultDiceNum];
		public GameObject[]		Circle	= new GameObject[DropDiceManager.DefaultDiceNum];
		public GameObject[]		Line	= new GameObject[DropDiceManager.DefaultDiceNum];
	};
	[SerializeField]
	private SpotUI m_spotUI;						// 点関係のUI部品群

	/// <summary>
	/// Parent of the temporary camera built in ChangeDiceSpot_Coroutine; faded out when a
	/// face-change choice is confirmed.
	/// </summary>
	[SerializeField]
	private UIPanel			m_fairyCoinPanel;

	[System.Serializable]
	public class FairyCoinObject
	{
		/// <summary>
		/// One sprite per option, renamed in SetupCoinUI to show the last die for that option.
		/// </summary>
		public UISprite[]	ChangeLastDiceSprites;
		public UIImageButton ChangeReraBackImageButton;
		public UILabel ChangeSpotOneCoinNumLabel;
		public UILabel ChangeSpotTwoCoinNumLabel;
		public UILabel ChangeRareCoinLabel;
	};
	[SerializeField]
	private FairyCoinObject		m_fairyCoinObject;

	[SerializeField]
	private GameObject		m_btnMakeDropChance;		// ドロップ率を上げるボタン
	[SerializeField]
	private MenuCommonButton m_cmnBtnMakeDropChance;
	[SerializeField]
	private GameObject		m_btnMakeRareDropChance;	// レアドロップ率を上げるボタン
	[SerializeField]
	private MenuCommonButton m_cmnBtnMakeRareDropChance;
	[SerializeField]
	private GameObject		m_btnPlusOne;				// 目が二つ上がるボタン
	[SerializeField]
	private MenuCommonButton m_cmnBtnPlusOne;
	[SerializeField]
	private GameObject		m_btnPlusTwo;				// 目が三つ上がるボタン
	[SerializeField]
	private MenuCommonButton m_cmnBtnPlusTwo;
	[SerializeField]
	private GameObject		m_btnChangeRare;			// レアにするボタン(SRareなら通常にする)
	[SerializeField]
	private MenuCommonButton m_cmnBtnChangeRare;			// レアにするボタン(SRareなら通常にする)
	[SerializeField]
	private GameObject		m_useCoinPanel;				// 妖精コインを使った演出を表示するパネル
	[SerializeField]
	private GameObject		m_backgroundCoinPanel;		// 妖精コインを使用する際の背景
	[SerializeField]
	private GameObject		m_diceParent;				// サイコロ親ゲームオブジェクト
	[SerializeField]
	private GameObject		m_diceEffectParent;			// サイコロエフェクト親ゲームオブジェクト
	[SerializeField]
	private Transform		m_TransMenuFairyCoin;		// 妖精コインのトランスフォーム

	// image atlas
	[SerializeField]
	private UIAtlas			m_AtlasImageDice;
	

	/// <summary>
	/// Coin costs shown on the buttons and charged on use; the Rare variants replace the two
	/// spot-change costs when the matched spot is 1.
	/// </summary>
	[SerializeField]
	public int m_UseDropChanseCoin = 2;
	[SerializeField]
	public int m_UseRareDropChanseCoin	= 5;
	[SerializeField]
	public int m_UseChangeOneSpotCoin		= 1;
	[SerializeField]
	public int m_UseChangeTwoSpotCoin		= 3;
	[SerializeField]
	public int m_UseChangeRareOneSpotCoin	= 2;
	[SerializeField]
	public int m_UseChangeRareTwoSpotCoin	= 5;

	/// <summary>
	/// Spot N uses this prefix plus N, e.g. spot 4 gives "dice_4".
	/// </summary>
	[SerializeField]
	private string m_spotSpriteName = "dice_";
	/// <summary>
	/// Wrapped in angle brackets when put into dialog text, e.g. spot 3 becomes "&lt;dice_s3&gt;".
	/// </summary>
	[SerializeField]
	private string m_spotSpriteFormat = "dice_s{0}";
	/// <summary>
	/// First argument is option index + 2, second the matched spot, e.g. index 0 and spot 4 give
	/// "luck2_dice_4".
	/// </summary>
	[SerializeField]
	private string m_spotSpriteFormat2 = "luck{0}_dice_{1}";

	private const int DROPDICE_GUI_LAYER = 8;
	/// <summary>
	/// Effect resource names, requested in LoadResource and released in OnDestroy.
	/// </summary>
	private static readonly string EffFixDice = "eb000100";
	private static readonly string EffChangeSpot = "eb000900";
	private static readonly string EffChargeLuckyPower = "eo002900";

	/// <summary>
	/// Menu resource names, also loaded in LoadResource and removed in OnDestroy.
	/// </summary>
	private static readonly string MenuNameFairyCoin = "FairyCoin";
	private static readonly string MenuItemTable = "ItemTableWindow";

	/// <summary>
	/// Set by ViewMenuFairyCoin. SetupCoinUI, MakeRareChance and OnMakeRareSelectEnd fade it
	/// without checking, so ViewMenuFairyCoin must run first.
	/// </summary>
	private MenuFairyCoin m_menu_fairy_coin;

	/// <summary>
	/// Set once CreateDropItemMenu's resource has loaded; until then the item-status properties
	/// report false and HideItemWindow does nothing.
	/// </summary>
	private MenuCommonItemTable m_menu_item_table;

	/// <summary>
	/// Chosen by SetupCoinUI from the spots on the table; decides which set of coin buttons is
	/// shown.
	/// </summary>
	private enum UseCoinPhase
	{
		None = 0,		// コインを使用することが出来るフェイズではない
		ChangeRare,							// レア率上昇を行うことが出来るフェイズ
		MakeChance,							// レア率上昇を行うことが出来るフェイズ
		ChangeSpot,							// 妖精コインを使って出目を変更するフェイズ
	};
	private UseCoinPhase	m_use_coin_phase = UseCoinPhase.None;	// 妖精コイン使用フェイズ
	
	// 妖精コインを押せなくする処理
	private bool			m_disableUseCoin = false;
	/// <summary>
	/// Text id copied to each coin button when coin use is disabled.
	/// </summary>
	private string			m_disableTextId = string.Empty;

	public GameObject DiceButton { get { return m_diceButton; } }
	public GameObject ServiceTelop { get { return m_serviceTelop; } }

	/// <summary>
	/// Exposes the inverse of the table's IsBanItemStatus; a value set before the table exists is
	/// dropped.
	/// </summary>
	public bool IsEnableItemStatus
	{
		get { return m_menu_item_table != null ? !m_menu_item_table.IsBanItemStatus : false; }
		set { if(m_menu_item_table != null) { m_menu_item_table.IsBanItemStatus = !value; } }
	}

	public bool IsShowItemStatus
	{
		get { return m_menu_item_table != null ? m_menu_item_table.IsItemStatusShow : false; }
	}

	/// <summary>
	/// The rare switch is offered once: __ChangeRare sets IsChangeRare and a chance force, either
	/// of which turns this false.
	/// </summary>
	private bool IsEnableChangeRare
	{
		get { return (!m_dropDice.IsChangeRare && m_dropDice.IsDropDiceChanceForce == DropDiceManager.ChanceForce.None); }
	}

	//============================================================
	// unityイベント
	//============================================================

	//-----------------------------------------------------
	void Start()
	{
		// Records each button's laid-out local position as its PushPos.
		m_diceCmnButton.PushPos = m_diceCmnButton.transform.localPosition;
	
		m_cmnBtnMakeDropChance.PushPos = m_cmnBtnMakeDropChance.transform.localPosition;
		m_cmnBtnMakeRareDropChance.PushPos = m_cmnBtnMakeRareDropChance.transform.localPosition;
		m_cmnBtnPlusOne.PushPos = m_cmnBtnPlusOne.transform.localPosition;
		m_cmnBtnPlusTwo.PushPos = m_cmnBtnPlusTwo.transform.localPosition;
		m_cmnBtnChangeRare.PushPos = m_cmnBtnChangeRare.transform.localPosition;
	}

	//============================================================
	// 公開メンバ
	//============================================================

	//-----------------------------------------------------
	public void LoadResource()
	{
		// Starts loading both menus and the three effects. CreateDropItemMenu waits for the item
		// table and UpdateBar checks its effect is loaded, while ViewMenuFairyCoin and
		// PlayDiceFixEffect create directly.
		MenuResourceManager.LoadResource(MenuNameFairyCoin, 0);
		MenuResourceManager.LoadResource(MenuItemTable, 0);

		EffectManager.LoadResourceRequest(EffChangeSpot, EffectManager.GROUP_ID.NONE, null);
		EffectManager.LoadResourceRequest(EffFixDice, EffectManager.GROUP_ID.NONE, null);
		EffectManager.LoadResourceRequest(EffChargeLuckyPower, EffectManager.GROUP_ID.NONE, null);

		if(m_chanceTelop01 != null) {
			m_chanceTelop01.LoadResource();
		}
	}

	//-----------------------------------------------------
	void OnDestroy()
	{
		// Mirrors LoadResource so every resource requested there is released with this object.
		MenuResourceManager.RemoveResource(MenuNameFairyCoin);
		MenuResourceManager.RemoveResource(MenuItemTable);

		EffectManager.RemoveResource(EffChangeSpot, -1);
		EffectManager.RemoveResource(EffFixDice, -1);
		EffectManager.RemoveResource(EffChargeLuckyPower, -1);
	}

	//-----------------------------------------------------
	/*
		@brief	ドロップアイテムのメニューを作成
		@param	_item	ドロップしたアイテムの情報
	*/
	public void CreateDropItemMenu(BattleManager.DropItem _item)
	{
		// A null item shows no table. Otherwise the table is built only after its menu resource
		// loads, then parented under m_TransItemTable, fed the dropped item array and shown.
		if(_item == null) { return; }

		StartCoroutine(Common.Enumerator.WaitExecute(() => { return MenuResourceManager.IsLoadedResource(MenuItemTable); }, () => {
			GameObject drop_item_table = MenuResourceManager.CreateGameObject(MenuItemTable);

			if(drop_item_table != null) {
				// 親を設定
				Common.Utility.ResetTransform(drop_item_table.transform, m_TransItemTable);

				// 自分を取ってくる
				m_menu_item_table = drop_item_table.GetComponent<MenuCommonItemTable>();

				// セットアップ
				m_menu_item_table.SetupDice(_item.ItemArray);
				m_menu_item_table.SetLineHeadPosX(40.0f);
				m_menu_item_table.Show();
			}
		}));
	}

	//-----------------------------------------------------
	public void ViewDropChanceTelop(ChanceTelop.TelopType _telop, uint _spot01, uint _spot02)
	{
		m_chanceTelop01.PlayAnim(_telop, _spot01, _spot02);
	}

	//-----------------------------------------------------
	public bool IsPlayingChanceTelopAnimation()
	{
		return m_chanceTelop01.IsPlayingMustWatchEffect;
	}

	//-----------------------------------------------------
	/*
		@brief  ドロップしたアイテム種類のテロップを表示する
		@param[in]	_prize	ドロップしたアイテムの種類
	*/
	public void ViewDropTelop(DropDiceManager.PrizeType _prize)
	{
		// Only the three item prize types have a telop; any other prize shows nothing. The chosen
		// one is activated and faded through WidgetFade; HideDropTelop deactivates it.
		GameObject disp_telop = null;
		if(_prize == DropDiceManager.PrizeType.SRareItem) {
			disp_telop = m_SrareDropTelop;
		}

		else if(_prize == DropDiceManager.PrizeType.RareItem) {
			disp_telop = m_rareDroptelop;
		}

		else if(_prize == DropDiceManager.PrizeType.NormalItem) {
			disp_telop = m_normalDropTelop;
		}


		if(disp_telop != null) {
			disp_telop.SetActive(true);
			StartCoroutine(Common.Enumerator.WidgetFade<UIWidget>(disp_telop, 0.0f, 0.3f, 1.5f));
		}
	}

	//-----------------------------------------------------
	// ドロップアイテムの種類テロップを無効化
	public void HideDropTelop(DropDiceManager.PrizeType _prize)
	{
		if(_prize == DropDiceManager.PrizeType.SRareItem) {
			m_SrareDropTelop.SetActive(false);
		}

		else if(_prize == DropDiceManager.PrizeType.RareItem) {
			m_rareDroptelop.SetActive(false);
		}

		else if(_prize == DropDiceManager.PrizeType.NormalItem) {
			m_normalDropTelop.SetActive(false);
		}
	}

	//-----------------------------------------------------
	// サイコロに秘められたパワーテロップ表示する
	public void ViewServiceTelop()
	{
		m_serviceTelop.SetActive(true);
	}

	//-----------------------------------------------------
	public void ViewMenuFairyCoin()
	{
		// Creates a new instance on each call; if the resource fails to create, the previous
		// reference stays.
		GameObject fairy = MenuResourceManager.CreateGameObject(MenuNameFairyCoin);

		if(fairy != null) {
			m_menu_fairy_coin = fairy.GetComponent<MenuFairyCoin>();

			if(m_menu_fairy_coin != null) {
				// Parented under m_TransMenuFairyCoin with a reset local transform, then faded in
				// over 0.3 s.
				m_menu_fairy_coin.transform.parent = m_TransMenuFairyCoin.transform;
				Common.Utility.ResetTransform(m_menu_fairy_coin.transform);

				FadeWidgets(m_menu_fairy_coin.gameObject, 0.3f, 0.0f, 1.0f);
			}
		}
	}

	//-----------------------------------------------------
	public void HideItemWindow()
	{
		if(m_menu_item_table) {	// 10個以上の時しかないので
			m_menu_item_table.Hide();
		}
	}

	//============================================================
	// コールバック
	//============================------------------------------

	//-----------------------------------------------------
	// 点関係のゲームオブジェクトを表示
	public void ShowSpots()
	{
		// FadeWidgets reactivates the spot root and turns its colliders back on when the fade
		// ends.
		FadeWidgets(m_spotNull, 0.3f, 0.0f, 1.0f);
	}

	//-----------------------------------------------------
	// 点関係のゲームオブジェクトを消す
	public void HideSpots()
	{
		// Stops the alpha tweens on each circle and line first so they do not keep changing alpha
		// during the fade-out.
		foreach(GameObject circle in m_spotUI.Circle) {
			var circle_tween = circle.GetComponent<TweenAlpha>();
			if(circle_tween) {
				circle_tween.enabled = false;
			}
		}

		foreach(GameObject line in m_spotUI.Line) {
			var line_tween = line.GetComponent<TweenAlpha>();
			if(line_tween) {
				line_tween.enabled = false;
			}
		}

		// Removes the root's TweenAlphaChild at once rather than at frame end, before the fade-out
		// below starts on the same object.
		TweenAlphaChild root_child = m_spotNull.GetComponent<TweenAlphaChild>();
		if(root_child != null) {
			DestroyImmediate(root_child);
		}

		FadeWidgets(m_spotNull, 0.3f, 1.0f, 0.0f);
	}

	//-----------------------------------------------------
	/*
		@brief	ダイスの出目を変更する
		@param[in]	_dice_idx	ダイスのテーブル上のインデックス
		@param[in]	_spot		変更後の出目
	*/
	public void ChangeSpotUI(uint _dice_idx, uint _spot)
	{
		// Swaps only the given die's sprite, e.g. spot 5 uses "dice_5", and resizes it to its
		// pixel size.
		m_spotUI.Spot[_dice_idx].spriteName = m_spotSpriteName + _spot.ToString();
		m_spotUI.Spot[_dice_idx].MakePixelPerfect();

		// Reads the manager's spots, so it must already hold the new spot. Each equal non-zero
		// adjacent pair lights both circles and the line between them; e.g. spots {3,3,5} with
		// DiceNum 3 light Circle[0], Circle[1] and Line[0]. This method only turns them on.
		uint[] spot_array = m_dropDice.SpotArray;
		for(uint i = 0; i < m_dropDice.DiceNum - 1; ++i) {
			int j = (int)i + 1;

			if(spot_array[i] == spot_array[i + 1] && spot_array[i] != 0) {
				if(m_spotUI.Circle[i]) {
					m_spotUI.Circle[i].SetActive(true);
				}
	
				if(m_spotUI.Circle[j]) {
					m_spotUI.Circle[j].SetActive(true);
				}

				if(m_spotUI.Line[i]) {
					m_spotUI.Line[i].SetActive(true);
				}
			}
		}
	}

	//-----------------------------------------------------
	/*
		@brief	ダイスが固定された際のエフェクトを再生
		@param[in]	_dice_idx	固定したダイスのインデックス
	*/
	public void PlayDiceFixEffect(uint _dice_idx)
	{
		// Spawns the EffFixDice effect on the die's spot sprite, 10 units along -z from it.
		PlayDiceFixEffect(EffFixDice, m_spotUI.Spot[_dice_idx].gameObject, 10.0f * Vector3.back);
	}

	//-----------------------------------------------------
	/*
		@brief	ダイスエフェクトを発動
		@param[in]	prnt	エフェクトの親
	*/
	void PlayDiceFixEffect(string _effect_name, GameObject prnt, Vector3 v)
	{
		// Shared by both dice effects: the effect faces the dice camera via Billboard, takes the
		// parent's layer on itself and its direct children, sits at v turned 180° about Y, and is
		// sent AutoDelete; DontRequireReceiver avoids an error if nothing handles that message.
		// Both effects play the same sound.
		var eff = EffectManager.CreateGameObject(_effect_name);

		Billboard eff_bb = eff.GetComponent<Billboard>();
		if(eff_bb != null) {
			eff_bb.m_Transform = m_camera.transform;
		}

		eff.layer = prnt.layer;
		for(int i=0; i<eff.transform.childCount; ++i) {
			var child = eff.transform.GetChild(i);
			child.gameObject.layer = prnt.layer;
		}

		eff.transform.parent		= prnt.transform;
		eff.transform.localPosition = v;
		eff.transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
		eff.SetActive(true);

		eff.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);

		SoundManager.Play(SND_TYP.SE, 30150, 1.0f, 0.0f, 0.0f);
	}

	//-----------------------------------------------------
	/*
		@brief	妖精コイン関係のボタンUI設定
	*/
	public void SetupCoinUI()
	{
		// A zero matched spot selects MakeChance. Otherwise ChangeSpot applies only while no
		// face-change force is set; if neither applies the phase keeps its value from the previous
		// call (None on the first).
		uint dice_num = m_dropDice.SameSpotWithoutLast;

		if(dice_num == 0) {
			m_use_coin_phase = UseCoinPhase.MakeChance;
		}

		else if(m_dropDice.IsDropDiceChangeFaceForce == DropDiceManager.ChangeFaceForce.None) {
			m_use_coin_phase = UseCoinPhase.ChangeSpot;
		}

		Debug.Log("Phase:" + m_use_coin_phase);

		// 最後のサイコロの出目情報を更新
		if(m_use_coin_phase != UseCoinPhase.MakeChance) {
			// Renames each last-die option sprite from the matched spot; MakeChance has no matched
			// spot to show.
			UISprite[]	tmp_dice_sprite	= m_fairyCoinObject.ChangeLastDiceSprites;
			for(int i=0; i<tmp_dice_sprite.Length; ++i) {
				tmp_dice_sprite[i].spriteName = string.Format(m_spotSpriteFormat2, i+2, dice_num);
			}
		}

		// 達成度上昇をすることが出来るフェイズ
		if(m_use_coin_phase == UseCoinPhase.MakeChance) {
			ShowButtons01();

			uint f_get_spot = m_dropDice.GreatestFixSpot;	// 確保出来る最大の目

			// The drop-chance button targets GreatestFixSpot, the rare-chance button spot 1.
			SetupForceMakeChanceText(m_btnMakeDropChance, f_get_spot, m_UseDropChanseCoin, "dd_drop_chanse");
			SetupForceMakeChanceText(m_btnMakeRareDropChance, 1, m_UseRareDropChanseCoin, "dd_drop_rare_chanse");
	
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.SRARE_RARE_SELECT);
		}

		// サイコロの目を変更することが出来るフェイズ
		else if(m_use_coin_phase == UseCoinPhase.ChangeSpot) {
			ShowButtons02();

			Debug.Log("ChangeSpot");

			// With the default costs, spot changes cost 1 and 3 coins, or 2 and 5 when the matched
			// spot is 1.
			int cost1 = m_UseChangeOneSpotCoin;
			int cost2 = m_UseChangeTwoSpotCoin;

			// レアアイテムが出た場合は、目を変更するコストが変わる
			if(dice_num == 1) {
				cost1 = m_UseChangeRareOneSpotCoin;
				cost2 = m_UseChangeRareTwoSpotCoin;
			}

			// Face values 2 and 3 and the rate strings are fixed here and only go into the dialog
			// placeholders.
			SetupChangeSpotText(m_btnPlusOne, 2, cost1, "33.3");
			SetupChangeSpotText(m_btnPlusTwo, 3, cost2, "50");

			m_fairyCoinObject.ChangeSpotOneCoinNumLabel.text = cost1.ToString();
			m_fairyCoinObject.ChangeSpotTwoCoinNumLabel.text = cost2.ToString();

			if(IsEnableChangeRare) {
				DropDiceManager.ChanceForce		rare;
				uint							change_spot;
				int								cost;
				string							callback;
	
				// 通常→R・スーパーレア
				if(dice_num != 1) {
					rare			= DropDiceManager.ChanceForce.Normal;
					change_spot		= 1;	// 出目1から(スーパー)レアにする
					cost			= m_UseRareDropChanseCoin;
					callback		= "OnChangeToSRare";
				// (スーパー)レア→通常
				}else{
					rare			= DropDiceManager.ChanceForce.Rare;
					change_spot		= m_dropDice.NormalDropSpot;
					cost			= m_UseDropChanseCoin;
					callback		= "OnChangeToRare";
				}
	
				SetupChangeRare(m_btnChangeRare, rare, change_spot, cost, callback);
			} else {
				m_btnChangeRare.gameObject.SetActive(false);
			}

			// Needs ViewMenuFairyCoin to have run.
			FadeWidgets(m_menu_fairy_coin.gameObject, 0.3f, 0.0f, 1.0f);

			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.DICE_2_UPWARD);
		}

		// 妖精コインを押せなくする処理
		if(m_disableUseCoin) {
			// Copies the disable flag and text id to the coin buttons of both phases, shown or
			// not.
			MenuCommonButtonFairyCoin	fComp = null;
			
			fComp = m_btnMakeDropChance.GetComponentInChildren<MenuCommonButtonFairyCoin>();
			if(fComp != null) {
				fComp.DisableUseWindowTextId = m_disableTextId;
				fComp.IsShowDisableUseWindow = m_disableUseCoin;
			}
			
			fComp = m_btnMakeRareDropChance.GetComponentInChildren<MenuCommonButtonFairyCoin>();
			if(fComp != null) {
				fComp.DisableUseWindowTextId = m_disableTextId;
				fComp.IsShowDisableUseWindow = m_disableUseCoin;
			}
			
			fComp = m_btnPlusOne.GetComponentInChildren<MenuCommonButtonFairyCoin>();
			if(fComp != null) {
				fComp.DisableUseWindowTextId = m_disableTextId;
				fComp.IsShowDisableUseWindow = m_disableUseCoin;
			}
			
			fComp = m_btnPlusTwo.GetComponentInChildren<MenuCommonButtonFairyCoin>();
			if(fComp != null) {
				fComp.DisableUseWindowTextId = m_disableTextId;
				fComp.IsShowDisableUseWindow = m_disableUseCoin;
			}
			
			fComp = m_cmnBtnChangeRare.GetComponentInChildren<MenuCommonButtonFairyCoin>();
			if(fComp != null) {
				fComp.DisableUseWindowTextId = m_disableTextId;
				fComp.IsShowDisableUseWindow = m_disableUseCoin;
			}
		}
	}

	//-----------------------------------------------------
	// 妖精コイン説明ボタンの非活性フラグ情報のセッター
	public void SetButtonDiableUseFairyCoinFlg(string _text_id)
	{
		// Takes effect on the next SetupCoinUI; nothing in this class clears the flag again.
		m_disableUseCoin	= true;
		m_disableTextId		= _text_id;
	}

	//-----------------------------------------------------
	/*
		@brief	出目確保ボタンのスパークケア
		@param[in]	_btn_obj	妖精コインボタンのゲームオブジェクト
		@param[in]	_change_spot	変更する出目
		@param[in]	_coin_num		コストとして消費する妖精コインの数
		@param[in]	_text_data		出目確保をする理由を表すテキストデータ名
	*/
	void SetupForceMakeChanceText(GameObject _btn_obj, uint _change_spot, int _coin_num, string _text_data)
	{
		// Each setup helper leaves the button untouched when it has no MenuCommonButtonFairyCoin
		// child.
		MenuCommonButtonFairyCoin fairy_coin = _btn_obj.GetComponentInChildren<MenuCommonButtonFairyCoin>();
		
		if(fairy_coin == null) { return; }

		fairy_coin.CoinNum			= _coin_num;
		fairy_coin.YesNoWindowText	= GameDataManager.SystemText.SearchTextString("dd_menu_drop_chanse_win");
		fairy_coin.AtlasExFont		= m_AtlasImageDice;

		// The lambda captures the arguments, so the dialog later shows the cost, the target spot
		// as an inline dice tag and the reason text looked up from _text_data.
		fairy_coin.OnReplaceYesNoText = (UILabelReplaceTag x) => {
			if(x == null) { return; }

			x.AddReplace("<COIN_NUM>", _coin_num.ToString());
			x.AddReplace("<DICE_SPOT>", string.Format("<{0}>", string.Format(m_spotSpriteFormat, _change_spot)));
			x.AddReplace("<DICE_REACH>", GameDataManager.SystemText.SearchTextString(_text_data));
		};
	}

	//-----------------------------------------------------
	/*
		@brief	目変更ボタンのセットアップ
		@param[in]	_btn_obj	妖精コインボタンのゲームオブジェクト
		@param[in]	_same_spot	目を変更することが出来る目
		@param[in]	_coin_num	コストとして消費する妖精コインの数
		@param[in]	_rat		変更した後のドロップ率
	*/
	void SetupChangeSpotText(GameObject _btn_obj, uint _same_spot, int _coin_num, string _rat)
	{
		MenuCommonButtonFairyCoin fairy_coin = _btn_obj.GetComponentInChildren<MenuCommonButtonFairyCoin>();
		
		if(fairy_coin == null) { return; }

		fairy_coin.CoinNum			= _coin_num;
		fairy_coin.YesNoWindowText	= GameDataManager.SystemText.SearchTextString("dd_menu_change_spot_win");
		fairy_coin.AtlasExFont		= m_AtlasImageDice;

		fairy_coin.OnReplaceYesNoText = (UILabelReplaceTag x) => {
			if(x == null) { return; }

			x.AddReplace("<COIN_NUM>", _coin_num.ToString());
			x.AddReplace("<DRP_PERC>", _rat.ToString());
			// SameSpotWithoutLast is read when the dialog text is built, not when this setup runs.
			x.AddReplace("<DICE_SPOT>", string.Format("<{0}>", string.Format(m_spotSpriteFormat, m_dropDice.SameSpotWithoutLast.ToString())));
			x.AddReplace("<DICE_FACE>", _same_spot.ToString());
		};
	}

	//-----------------------------------------------------
	/*
		@brief	レア変更ボタンの表示
		@param[in]	_rare		ドロップ率を変える
		@param[in]	_same_spot	目を変更することが出来る目
		@param[in]	_coin_num	コストとして消費する妖精コインの数
		@param[in]	_callback	ボタンを押した際のコールコールバック
	*/
	void SetupChangeRare(GameObject _btn_obj, DropDiceManager.ChanceForce _rare, uint _changed_spot, int _coin_num, string _callback)
	{
		MenuCommonButtonFairyCoin fairy_coin = _btn_obj.GetComponentInChildren<MenuCommonButtonFairyCoin>();
		
		if(fairy_coin == null) { return; }

		fairy_coin.CoinNum			= _coin_num;
		fairy_coin.YesNoWindowText	= GameDataManager.SystemText.SearchTextString("dd_menu_change_rare_win");

		fairy_coin.OnReplaceYesNoText = (UILabelReplaceTag x) => {
			if(x == null) { return; }

			// Before and after texts swap for Rare: a Normal change reads drop-chance then
			// rare-chance, a Rare change the reverse.
			string y = "dd_drop_chanse";
			string z = "dd_drop_rare_chanse";

			if(_rare == DropDiceManager.ChanceForce.Rare) {
				y = "dd_drop_rare_chanse";
				z = "dd_drop_chanse";
			}

			x.AddReplace("<COIN_NUM>", _coin_num.ToString());
			x.AddReplace("<DICE_BEFORE>", GameDataManager.SystemText.SearchTextString(y));
			x.AddReplace("<DICE_AFTER>", GameDataManager.SystemText.SearchTextString(z));
		};

		// Also updates the shared cost label and background band; MethodName takes the handler
		// name chosen by SetupCoinUI.
		m_fairyCoinObject.ChangeRareCoinLabel.text = _coin_num.ToString();

		// 背景UIの帯変更
		if(_rare == DropDiceManager.ChanceForce.Normal) {
			MenuUtil.ChangeImageButtonSprite(m_fairyCoinObject.ChangeReraBackImageButton, "change_SR");
		} else {
			MenuUtil.ChangeImageButtonSprite(m_fairyCoinObject.ChangeReraBackImageButton, "change_R");
		}

		fairy_coin.MethodName		= _callback;
	}

	//-----------------------------------------------------
	void SetupNoChangeText(GameObject _btn_obj, DropDiceManager.ChanceForce _rare)
	{
		MenuCommonButtonFairyCoin fairy_coin = _btn_obj.GetComponentInChildren<MenuCommonButtonFairyCoin>();
		
		if(fairy_coin == null) { return; }

		// A no-change prompt costs nothing and shows only the current chance text.
		fairy_coin.CoinNum			= 0;
		fairy_coin.YesNoWindowText	= GameDataManager.SystemText.SearchTextString("dd_menu_no_change_win");

		fairy_coin.OnReplaceYesNoText = (UILabelReplaceTag x) => {
			if(x == null) { return; }

			string y = (_rare == DropDiceManager.ChanceForce.Rare) ? "dd_drop_rare_chanse" : "dd_drop_chanse";

			x.AddReplace("<DICE_BEFORE>", GameDataManager.SystemText.SearchTextString(y));
		};
	}

	//-----------------------------------------------------
	TweenAlphaChild FadeWidgets(GameObject _go, float _sec, float _from, float _to, float  _delay = 0.0f, System.Action _on_end = null)
	{
		// Returns null for a missing object; ChangeDiceSpot_Coroutine reads the result, so the
		// background it fades must be set.
		if(!_go) { return null; }

		_go.SetActive(true);

		// Fade中 かつ 表示状態からの場合
		// クリックされないように
		Collider[] cols = _go.GetComponentsInChildren<Collider>();
		// Colliders are collected once here. The end callback re-enables the same set only when
		// fading to a positive alpha, so a fade-out leaves them off, and a collider added during
		// the fade is not touched.
		foreach(Collider col in cols) {
			if(col != null) {
				col.enabled	= false;
			}
		}

		// from is forced after Begin so the fade always starts at _from, e.g. (1, 0) fades out
		// from full.
		TweenAlphaChild	tween = TweenAlphaChild.Begin(_go, _sec, _to);
		tween.from		= _from;
		tween.delay		= _delay;
		tween.Reset();
		tween.enabled	= true;

		// Assigning onFinished replaces any callback an earlier fade on the same object set, so
		// only the latest fade's collider rule and _on_end apply.
		tween.onFinished = (UITweener x) => {
			foreach(Collider col in cols) {
				if(col != null) {
					col.enabled = (_to > 0.0f) ? true : false;
				}
			}

			if(_on_end != null) {
				_on_end();
			}
		};

		return tween;
	}

	//-----------------------------------------------------
	TweenAlphaChild ShowButtons01()
	{
		// Dice button plus both chance buttons, for the MakeChance phase.
		GameObject[] go = new GameObject[] {
			m_diceButton,
			m_btnMakeRareDropChance,
			m_btnMakeDropChance
		};

		return ShowButtons(true, go);
	}

	//-----------------------------------------------------
	// メニューを非表示 フェードで
	TweenAlphaChild HideButtons01()
	{
		GameObject[] go = new GameObject[] {
			m_diceButton,
			m_btnMakeRareDropChance,
			m_btnMakeDropChance
		};

		return ShowButtons(false, go);
	}

	//-----------------------------------------------------
	// メニューを表示 フェードで
	TweenAlphaChild ShowButtons02()
	{
		// The rare button joins the set only while IsEnableChangeRare holds, matching the check in
		// SetupCoinUI.
		TweenAlphaChild	tween;
		
		if(IsEnableChangeRare) {
		GameObject[] go = new GameObject[] {
			m_diceButton,
			m_btnPlusOne,
			m_btnPlusTwo,
			m_btnChangeRare
		};

			tween = ShowButtons(true, go);
		} else {
			GameObject[] go = new GameObject[] {
				m_diceButton,
				m_btnPlusOne,
				m_btnPlusTwo
			};
			
			tween = ShowButtons(true, go);
		}

		return tween;
	}

	//-----------------------------------------------------
	// メニューを非表示 フェードで
	TweenAlphaChild HideButtons02()
	{
		// Fades the coin background from 0 to 1 before the buttons fade out.
		FadeWidgets(m_backgroundCoinPanel, 0.3f, 0.0f, 1.0f);
																									
		TweenAlphaChild	tween;
		if(IsEnableChangeRare) {
			GameObject[] go = new GameObject[] {
				m_diceButton,
				m_btnPlusOne,
				m_btnPlusTwo,
				m_btnChangeRare
			};

			tween = ShowButtons(false, go);
		} else {
			GameObject[] go = new GameObject[] {
				m_diceButton,
				m_btnPlusOne,
				m_btnPlusTwo
			};
			
			tween = ShowButtons(false, go);
		}
		
		return tween;
	}

	//-----------------------------------------------------
	// @brief	メニューの表示・非表示 フェードで
	// @param[in]	_show	表示フラグ
	TweenAlphaChild ShowButtons(bool _show, params GameObject[] _go)
	{
		// Fade-in goes 0 to 1, fade-out 1 to 0, each over 0.3 s; the returned tween is the last
		// object's, or null for an empty list.
		float from = 0.0f;
		float to   = 1.0f;
		if(!_show) {
			from = 1.0f;
			to   = 0.0f;
		}

		TweenAlphaChild tween = null;
		foreach(GameObject go in _go) {
			tween = FadeWidgets(go, 0.3f, from, to);
		}

		return tween;
	}

	//-----------------------------------------------------
	// ダイス確認
	private void OnChangeRareSelectEnd(bool _sel)
	{
		// Fades the coin background out, then applies the same confirm or cancel handling as the
		// face-change buttons.
		FadeWidgets(m_backgroundCoinPanel.gameObject, 0.3f, 1.0f, 0.0f);

		OnSpotPlusSelectEnd(_sel);
	}

	//-----------------------------------------------------
	// 通常化
	private void OnChangeToRare(GameObject _go)
	{
		// Targets NormalDropSpot with the fairy, then sets NormalDropSpot to 1.
		__ChangeRare(_go, DropDiceManager.ChanceForce.NormalChange, m_dropDice.NormalDropSpot, 1);
	}
	private void OnChangeToSRare(GameObject _go)
	{
		// Targets spot 1 with the fairy; the former matched spot becomes NormalDropSpot.
		__ChangeRare(_go, DropDiceManager.ChanceForce.RareChange, 1, m_dropDice.SameSpotWithoutLast);
	}
	private void __ChangeRare(GameObject _go, DropDiceManager.ChanceForce _rare, uint _change_spot, uint _normal_spot)
	{
		// The force is recorded first so checks such as IsEnableChangeRare see it.
		m_dropDice.IsDropDiceChanceForce = _rare;

		MenuCommonButtonFairyCoin fairy_coin = (_go == null) ? null :_go.GetComponent<MenuCommonButtonFairyCoin>();
		// StartCoroutine runs MakeRareChance up to its first yield before returning, so if the
		// fairy finishes at once, SetupCoinUI and the IsChangeRare check inside it run before the
		// two manager values below are written. With no button, no coins are charged.
		StartCoroutine(MakeRareChance(_change_spot, (fairy_coin != null) ? fairy_coin.CoinNum : 0));

		m_dropDice.NormalDropSpot = _normal_spot;
		m_dropDice.IsChangeRare = true;
	}

	//-----------------------------------------------------
	private void OnMakeRareSelectEnd(bool _sel)
	{
		// Confirmed: fade the coin menu out; cancelled: show the chance buttons again.
		if(_sel) {
			FadeWidgets(m_menu_fairy_coin.gameObject, 0.3f, 1.0f, 0.0f);
		}else{
			ShowButtons01();
		}
	}

	//-----------------------------------------------------
	public void OnUseCoinMakeRareChance(GameObject _go)
	{
		// A null button marks the gold service: no force is set, no coin is spent and
		// MakeRareChance skips rebuilding the coin UI and telop.
		MenuCommonButtonFairyCoin fairy_coin = (_go == null) ? null : _go.GetComponent<MenuCommonButtonFairyCoin>();
		
		if(_go != null) {
			m_dropDice.IsDropDiceChanceForce = DropDiceManager.ChanceForce.Normal;
		}
		
		StartCoroutine(MakeRareChance(m_dropDice.GreatestFixSpot, (fairy_coin != null) ? fairy_coin.CoinNum : 0, _go == null));
	}

	//-----------------------------------------------------
	public void OnUseCoinMakeSRareChance(GameObject _go)
	{
		// Same as OnUseCoinMakeRareChance, but the fairy targets spot 1 and the force is Rare.
		MenuCommonButtonFairyCoin fairy_coin = (_go == null) ? null : _go.GetComponent<MenuCommonButtonFairyCoin>();
		
		if(_go != null) {
			m_dropDice.IsDropDiceChanceForce = DropDiceManager.ChanceForce.Rare;
		}
		
		StartCoroutine(MakeRareChance(1, (fairy_coin != null) ? fairy_coin.CoinNum : 0, _go == null));
	}

	//-----------------------------------------------------
	IEnumerator MakeRareChance(uint _change_spot, int _use_coin = 0, bool _is_gold_service = false)
	{
		// Hides the chance telop and blocks UI input while the fairy turns the dice.
		if(m_chanceTelop01) {
			m_chanceTelop01.Hide(0);
		}

		GameManager.DisableUIControl();

		// The last die is left out; only the dice before it are changed.
		uint		item_max		= m_dropDice.DiceNum - 1;	// アイテムの数

		// 目を変更する
		uint[]		tmp_spot		= new uint[m_dropDice.DiceNum - 1];
		uint[]		org_spot		= m_dropDice.SpotArray;

		if(org_spot == null) { yield break; }

		// Dice already showing the target get 0, the rest get the target, e.g. spots {2,5} with
		// target 5 give {5,0}.
		for(uint i=0; i<item_max; ++i) {
			if(org_spot[i] == _change_spot) {
				tmp_spot[i] = 0;
			}
			else {
				tmp_spot[i] = _change_spot;
			}
		}

		DropDiceFairy	diceFairy = m_dropDice.Fairy;
		if(diceFairy) {
			diceFairy.ChangeSpot(tmp_spot);

			// Waits frame by frame until the fairy reports the change done; without a fairy it
			// continues at once.
			while(diceFairy.IsChangingSpot) {
				yield return null;
			}
		}

		GameManager.EnableUIControl();

		//------------------------------------------------------

		// 妖精コイン消費
		if(_use_coin > 0) {
			m_dropDice.UseFairyCoin(_use_coin);
		}
		
		// ゴールドドロップサービスの場合、視線情報は出さない
		if(!_is_gold_service) {
			// Rebuilds the coin buttons for the new spots, shows the coin panel, dice button and
			// coin menu, and replays the chance telop.
			SetupCoinUI();

			m_useCoinPanel.SetActive(true); // コインを使うかどうかを決めるUIを表示
			FadeWidgets(m_diceButton.gameObject, 0.3f, 0.0f, 1.0f);
			FadeWidgets(m_menu_fairy_coin.gameObject, 0.3f, 0.0f, 1.0f);
			
			m_dropDice.ViewDropChanceTelop();
		}
		
		// レアにする場合
		if(m_dropDice.IsChangeRare) {
			FadeWidgets(m_useCoinPanel.gameObject, 0.3f, 0.0f, 1.0f);
		}
	}

	//-----------------------------------------------------
	// ダイス確認
	private void OnSpotPlusSelectEnd(bool _sel)
	{
		// Confirmed: fade out the fairy coin panel; cancelled: fade the background out and show
		// the face-change buttons again.
		if(_sel) {
			FadeWidgets(m_fairyCoinPanel.gameObject, 0.3f, 1.0f, 0.0f);
		}else{
			FadeWidgets(m_backgroundCoinPanel, 0.3f, 1.0f, 0.0f);
			ShowButtons02();
		}
	}

	//-----------------------------------------------------
	private void OnButtonPlusOneClick(GameObject _go)
	{
		MenuCommonButtonFairyCoin fairy_coin = _go.GetComponent<MenuCommonButtonFairyCoin>();
		// Spends the button's cost, or 1 without one, matching the default one-spot cost.
		// Recording ChangeFaceForce.Two keeps SetupCoinUI from choosing the ChangeSpot phase
		// again.
		m_dropDice.UseFairyCoin((fairy_coin != null) ? fairy_coin.CoinNum : 1);

		m_dropDice.IsDropDiceChangeFaceForce = DropDiceManager.ChangeFaceForce.Two;

		ChangeDiceSpot(1);
	}

	//-----------------------------------------------------
	private void OnButtonPlusTwoClick(GameObject _go)
	{
		MenuCommonButtonFairyCoin fairy_coin = _go.GetComponent<MenuCommonButtonFairyCoin>();
		// Fallback 3 matches the default two-spot cost; records Three and changes two faces.
		m_dropDice.UseFairyCoin((fairy_coin != null) ? fairy_coin.CoinNum : 3);
	
		m_dropDice.IsDropDiceChangeFaceForce = DropDiceManager.ChangeFaceForce.Three;

		ChangeDiceSpot(2);
	}

	//-----------------------------------------------------
	/*
		@brief	サイコロの目を変更する
		@param[in]	_change_num		変更回数
	*/
	private void ChangeDiceSpot(uint _change_num)
	{	
		// Input stays blocked until the coroutine re-enables it at its end.
		GameManager.DisableUIControl();

		StartCoroutine(ChangeDiceSpot_Coroutine(_change_num));
	}

	//-----------------------------------------------------
	// サイコロの目を変更する演出
	private IEnumerator ChangeDiceSpot_Coroutine(uint _change_num)
	{
		// 特別用に使うカメラ作成
		GameObject dice_camera = new GameObject();
		// A temporary camera copies the dice camera, sits under the fairy coin panel, renders just
		// after it (depth + 0.1) and culls everything but the dice parent's layer.
		if(dice_camera) {
			dice_camera.name = "DiceCamera";
			Camera camera = dice_camera.AddComponent<Camera>();
			if(camera) {
				camera.CopyFrom(m_camera);
				camera.transform.parent = m_fairyCoinPanel.transform;
				camera.transform.position = m_camera.transform.position;
				camera.transform.rotation = m_camera.transform.rotation;
				camera.depth = m_camera.depth + 0.1f;
				camera.cullingMask = 1 << m_diceParent.layer;
				print(camera.cullingMask + " " + m_diceParent.layer);
			}
		}

		RollOfDice last_dice = m_dropDice.LastDice;

		if(last_dice == null) { yield break; }

		// ダイス複製
		GameObject		new_dice		= Instantiate(last_dice.gameObject) as GameObject;
		new_dice.transform.parent		= m_diceParent.transform;
		new_dice.transform.localPosition= Vector3.zero;
		new_dice.transform.localRotation= Quaternion.identity;
		new_dice.transform.localScale	= Vector3.one;

		// メッシュレンダラーのレイヤーセット
		new_dice.layer = m_diceParent.layer;
		new_dice.SetActive(true);

		// Each mesh renderer's object moves to the parent's layer so the temporary camera's
		// culling mask includes it.
		MeshRenderer[]	mesh_renderer	= new_dice.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer ren in mesh_renderer) {
			if(ren) {
				ren.gameObject.layer = m_diceParent.layer;
			}
		}

		// 挙動以外は消す
		Component[]	component_array		= new_dice.GetComponents<Component>();
		for(int i=0; i<component_array.Length; ++i) {
            if(!(component_array[i] is RollOfDice) && 
				!(component_array[i] is GameCharaLogic) &&
				!(component_array[i] is Transform)) 
		    {
				Destroy(component_array[i]);
            }
        }

		// 挙動スクリプト
		RollOfDice dice_script = new_dice.GetComponent<RollOfDice>();
	
		// 三つのサイコロの目を順調が確定してゾロが出ている目
		uint spot = m_dropDice.SameSpotWithoutLast;
		// A zero matched spot ends the coroutine here.
		if(spot == 0) { yield break; }
	
		// The copy shows the matched spot plus two other faces: {spot,1,2}, with spot 1 giving
		// {1,2,3} and spot 2 giving {2,1,3}, so neither extra face repeats it.
		uint[] spot_ary = {
			spot,
			1,
			2
		};

		// 出目が114, 225, 336の時のみ
		if(spot == 1) {
			spot_ary[1] = 2;
			spot_ary[2] = 3;
		}

		if(spot == 2) {
			spot_ary[2] = 3;
		}

		// 変更する目にドロップ率UPの出目が入る場合
		uint	inv_spot		= m_dropDice.NormalDropSpot;
		int		inv_spot_idx	= -1;
		for(int i=1; i<3; ++i) {

			// 変更する目にドロップ率UPの出目が入っているか検索
			if(spot_ary[i] == inv_spot) {
				inv_spot_idx = i;
				break;
			}
		}

		// ドロップ率UPの出目が含まれている場合は別用の出目にする
		if(inv_spot_idx >= 0) {
			// Marks used faces at index face - 1, so every entry must be 1 to 6.
			bool[] 	invalid = new bool[6];
			for(int i=0; i<3; ++i) {
				// 存在している場所のindex = 出目
				invalid[spot_ary[i]-1] = true;
			}

			// 空きの目を埋める
			for(uint s=1; s<7; ++s) {
				if(invalid[s-1] == false) {
					// spot_ary[空いている場所]に変更する目を設定
					spot_ary[inv_spot_idx] = s;
					break;
				}
			}
		}

		// 大きいのを後にセットする
		if(spot_ary[1] > spot_ary[2]) {
			uint tmp = spot_ary[1];
			spot_ary[1] = spot_ary[2];
			spot_ary[2] = tmp;
		}

		// Faces 0 to 2 of the copy take these values.
		for(uint i=0; i<3; ++i) {
			dice_script.ChangeSpot(i, spot_ary[i]);
		}

		// ライトを更新
		GameCharaLogic	game_chara	= new_dice.GetComponent<GameCharaLogic>();
		if(game_chara) {
			game_chara.UpdateLight(LightData.GetLightData());
		}

		SoundManager.Play(SND_TYP.SE, 30120, 1.0f, 0.0f, 0.0f);

		// 位置を戻す
		TweenPosition	tween_pos = m_diceParent.GetComponent<TweenPosition>();
		tween_pos.enabled = true;

		while(tween_pos.enabled) {
			yield return null;
		}

		// 戻り切ったら、もともとのダイスと3つは目を持つように変更する
		uint	change_count	= 0;
		uint	idx				= 0;
		uint	NG_idx01		= spot - 1;
		uint	NG_idx02		= m_dropDice.NormalDropSpot - 1;

		// ゾロ目と変更する目を除いてセット
		while(change_count < _change_num) {
			if(idx != NG_idx01 && idx != NG_idx02) {
				last_dice.ChangeSpot(idx, spot);
				++change_count;
			}
			++idx;
		}

		// The copy mirrors this: face 1, and face 2 for a two-face change, become the matched
		// spot.
		dice_script.ChangeSpot(1, spot);
		if(_change_num >= 2) {
			dice_script.ChangeSpot(2, spot);
		}

		// ライトを更新
		if(game_chara) {
			game_chara.UpdateLight(LightData.GetLightData());
		}
		game_chara	= last_dice.GetComponent<GameCharaLogic>();
		if(game_chara) {
			game_chara.UpdateLight(LightData.GetLightData());
		}

		// サイコロの目を変更する演出
		PlayChangeSpotEffect();

		// もとに戻す
		Vector3	pos_tmp = tween_pos.from;
		tween_pos.from = tween_pos.to;
		tween_pos.to = pos_tmp;

		tween_pos.delay = 0.5f;
		tween_pos.enabled = true;

		tween_pos.Reset();

		while(tween_pos.enabled) {
			yield return null;
		}

		// ダイス消す
		if(new_dice) { Destroy(new_dice); }

		if(dice_camera) { Destroy(dice_camera); }

		TweenAlphaChild tween_alpha_end = FadeWidgets(m_backgroundCoinPanel.gameObject, 0.3f, 1.0f, 0.0f);
		while(tween_alpha_end.enabled) {
			yield return null;
		}

		m_backgroundCoinPanel.gameObject.SetActive(false);


		// 再度ぼたん表示
		FadeWidgets(m_diceButton.gameObject, 0.3f, 0.0f, 1.0f);

		GameManager.EnableUIControl();
	}

	//-----------------------------------------------------
	private void CloseCoinUsePanel()
	{
		// Fades the coin panel and its background out together.
		FadeWidgets(m_useCoinPanel.gameObject, 0.3f, 1.0f, 0.0f);
		FadeWidgets(m_backgroundCoinPanel.gameObject, 0.3f, 1.0f, 0.0f);
	}

	//-----------------------------------------------------
	/*
		@brief	目の変更のエフェクトを再生させる
	*/
	public void PlayChangeSpotEffect()
	{
		// Same spawn path as PlayDiceFixEffect, at the origin of m_diceEffectParent, with the same
		// sound.
		PlayDiceFixEffect(EffChangeSpot, m_diceEffectParent, Vector3.zero);
	}

	//-----------------------------------------------------
	/*
		@brief	スーパー運バーのセットアップ
		@param[in]	_lucky_power	ガチャで使用出来るスーパー運数
		@param[in]	_max_pow		ガチャで使用出来る最大のスーパー運数
	*/
	public void SetupLuckyPowerBar(int _lucky_power, int _max_pow)
	{
		// Must run before UpdateLuckyPowerBar, which scales against the max stored here.
		m_SuperGetObject.Setup(_lucky_power, _max_pow);
	}

	//-----------------------------------------------------
	public bool IsSetuppedLuckyPowerBar()
	{
		return m_SuperGetObject.IsSetupped;
	}

	//-----------------------------------------------------
	/*
		@brief	ガチャで使用出来るスーパー運Barを表示する
		@param	_sec		フェード時間
		@param	_callback	表示終了時のコールバック
	*/
	public void ShowLuckyPowerBar(float _sec, System.Action _callback = null)
	{
		// _callback runs when the fade ends.
		FadeWidgets(m_SuperGetObject.LuckyBarNull, _sec, 0.0f, 1.0f, 0.0f, _callback);
	}

	//-----------------------------------------------------
	/*
		@brief	ガチャで使用出来るスーパー運Barを非表示にする
		@param	_sec	フェード時間
	*/
	public void HideLuckyPowerBar(float _sec)
	{
		FadeWidgets(m_SuperGetObject.LuckyBarNull, _sec, 1.0f, 0.0f);
	}

	//-----------------------------------------------------
	public bool IsShowLuckyPowerBar()
	{
		// True only once a fade has reached full alpha; before the first ShowLuckyPowerBar there
		// is no tween, so it reports false.
		var tween = m_SuperGetObject.LuckyBarNull.GetComponent<TweenAlphaChild>();

		return (tween != null) ? tween.alpha >= 1.0f : false;
	}

	//-----------------------------------------------------
	/*
		@brief	ガチャで使用出来るスーパー運数
	*/
	public void UpdateLuckyPowerBar(int _lucky_power, bool _show_eff)
	{
		// An empty name skips the effect, so UpdateBar uses a zero duration.
		string		eff_name = (_show_eff) ? EffChargeLuckyPower : string.Empty;

		m_SuperGetObject.UpdateBar(_lucky_power, eff_name);
	}

	//-----------------------------------------------------
	/*
		@brief	メーター部分が更新中かどうか
	*/
	public bool IsUpdatingLuckyBar()
	{
		// True while the last charge effect exists; Unity compares a destroyed object equal to
		// null.
		return m_SuperGetObject.EffChargeLuckyBar != null;
	}
}
