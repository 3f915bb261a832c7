/*
 * Runs the screen for one shop spot in the town square. InstitutionIn binds the back button of the
 * shared MenuBug, loads the spot's menu prefab under m_MenuParent and hands the shop-specific work
 * to the TownInstitution_MenuBase found after loading. Button clicks start coroutines on
 * m_coroutiner, which Update steps each frame; each coroutine hides this screen's buttons, waits
 * on the matching subclass coroutine, then either leaves or restores the view. Purchase flags and
 * times live in PlayDataManager arrays behind the static helpers, and Update polls them to show
 * the countdown and to switch to the finished view once. MenuBug icon info is pushed and popped in
 * pairs, and InstitutionOut pops the entry InstitutionIn pushed.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;


/// <summary>
/// Scene references sit in the serialized Objects block; almost every use is guarded by a null
/// check, so a reference left unassigned just drops that part of the view.
/// </summary>
public class TownInstitution : MonoBehaviour {
	[System.SerializableAttribute]
	public class Objects {
		public GameObject m_BtnPurchase = null;
		public GameObject m_BtnExplanation = null;
		public GameObject m_BtnResult = null;
		public GameObject m_BtnOK = null;
		public GameObject m_Explanation = null;
		public GameObject m_MenuParent = null;
		/// <summary>
		/// Countdown label, shown only while a purchase is waiting to finish.
		/// </summary>
		public UILabelGradation m_RestTime = null;
	}
	[System.SerializableAttribute]
	public class Params {
	}
	[SerializeField]
	private Objects m_Objects = null;
	[SerializeField]
	private Params m_Params = null;

	// 内部変数
	private string[] SPOT_NAME = new string[]{
		"Turtle",		//!< カゲマイマイ屋
		"Mushroom",		//!< マイコノイドン屋
		"Auction",		//!< ベルギー商店
		"RareMetal",	//!< びっくりウエスト
		"Present",		//!< おみくじ小屋
	};
	/// <summary>
	/// Found in InstitutionIn; its back button is rebound by each state (leave the shop, cancel the
	/// purchase, or close the explanation).
	/// </summary>
	private MenuBug m_menu_bag = null;
	private Town3Script m_town = null;
	/// <summary>
	/// Nothing advances these coroutines except the MoveNext call in Update, so they only progress
	/// while this component updates.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();
	private GDSTownConfig.SPOT_TYPE m_spot_type = GDSTownConfig.SPOT_TYPE.NONE;
	/// <summary>
	/// Set at the end of RunInstitutionIn; until then RunPurchase, RunResult and RunChange end at
	/// once.
	/// </summary>
	private TownInstitution_MenuBase m_menu_sub = null;
	/// <summary>
	/// Holds whether the previous finished check already fired, so OnChangeState runs once per
	/// transition to finished instead of every frame.
	/// </summary>
	private bool m_old_finish = false;

	// プロパティ
	public string RestTime {
		// An empty string stands in for a missing label, and the setter ignores writes in that
		// case.
		get { return (m_Objects.m_RestTime != null) ? m_Objects.m_RestTime.text : string.Empty; }
		set { if(m_Objects.m_RestTime != null){ m_Objects.m_RestTime.text = value; } }
	}
	public GDSTownConfig.SPOT_TYPE SpotType {
		get { return m_spot_type; }
		set { m_spot_type = value; }
	}

	// 関数
	
	/**
	 * @brief MonoBehaviour.Awake().
	 */
	private void Awake () {
	}

	/**
	 * @brief MonoBehaviour.Start().
	 */
	private void Start () {
	}

	/**
	 *@brief MonoBehaviour.Update().
	 */
	private void Update () {
		// Steps the running coroutines before the timer check, so a coroutine that just cleared
		// the purchase flag is seen in this same frame.
		this.m_coroutiner.MoveNext();

		if(IsPurchase(SpotType)){
			int hour;
			int min;
			int sec;
			// Example: purchase recorded at 12:00:00, now 12:00:03, so 7 seconds remain; is_finish
			// is false and the label reads the prefix followed by 00:00:07.
			bool is_finish = GetRest(SpotType, out hour, out min, out sec);
			if(!is_finish){
				RestTime = "あと " + hour.ToString("D2") + ":" + min.ToString("D2") + ":" + sec.ToString("D2");
				m_old_finish = false;
			} else if(!m_old_finish && m_Objects.m_Explanation != null && !m_Objects.m_Explanation.activeSelf){
				m_old_finish = true;
				OnChangeState();
			}
		}
	}

	// コールバック関数
	// 当たり判定設定
	private void OnButtonClick(GameObject _obj) {
		// Dispatches on the clicked object's name; names not listed are ignored.
		switch(_obj.name){
			case "btn_purchase":	//!< 購入/参加
				OnButtonClick_Purchase();
				break;
			case "btn_result":		//!< 結果受け取り
				OnButtonClick_Result();
				break;
			case "btn_explanation":	//!< 説明
				OnButtonClick_Explanation();
				break;
			case "btn_ok": //!< 説明OK
				OnButtonClick_ExplanationOK();
				break;
		}
	}

	/**
	 * @brief 購入/参加ボタン のイベント発動.
	 */
	private void OnButtonClick_Purchase() {
		this.m_coroutiner.Start(this.RunPurchase());
	}

	/**
	 * @brief 購入/参加 コルーチン.
	 */
	private IEnumerator RunPurchase() {
		if (!m_menu_sub) {
			yield break;
		}

		if (m_menu_bag) {
			m_menu_bag.PushIconInfo();
			// While the purchase menu is open, back releases the subclass wait through
			// CancelPurchase instead of leaving the shop.
			m_menu_bag.BackClickEvent = delegate(GameObject x) {
				m_menu_sub.CancelPurchase();
			};
		}

		if (m_Objects.m_BtnPurchase) {
			m_Objects.m_BtnPurchase.SetActive(false);
		}
		if (m_Objects.m_BtnExplanation) {
			m_Objects.m_BtnExplanation.SetActive(false);
		}

		// Resumes only when the subclass sets m_is_end, either by deciding or by cancelling.
		yield return m_coroutiner.StartChild(m_menu_sub.RunPurchase());

		if (m_menu_bag) {
			// Pops the icon state pushed above, leaving the entry from InstitutionIn for
			// InstitutionOut to pop.
			m_menu_bag.PopIconInfo();
		}

		// A decided purchase has set the flag, so the screen closes; a cancel leaves it false and
		// the top buttons come back.
		if (IsPurchase(SpotType)) {
			InstitutionOut();
		} else {
			if (m_Objects.m_BtnPurchase) {
				m_Objects.m_BtnPurchase.SetActive(true);
			}
			if (m_Objects.m_BtnExplanation) {
				m_Objects.m_BtnExplanation.SetActive(true);
			}
		}
	}

	/**
	 * @brief 終了報酬ボタン のイベント発動.
	 */
	private void OnButtonClick_Result() {
		this.m_coroutiner.Start(this.RunResult());
	}

	/**
	 * @brief 終了報酬 コルーチン.
	 */
	private IEnumerator RunResult() {
		if (!m_menu_sub) {
			yield break;
		}

		if (m_menu_bag) {
			m_menu_bag.PushIconInfo();
			// Hides the top menu buttons for the whole result sequence.
			m_menu_bag.TopSetting = MenuBug.EnableMenu.None;
		}

		if (m_Objects.m_BtnResult) {
			m_Objects.m_BtnResult.SetActive(false);
		}
		if (m_Objects.m_BtnExplanation) {
			m_Objects.m_BtnExplanation.SetActive(false);
		}

		yield return m_coroutiner.StartChild(m_menu_sub.RunResult());

		if (m_menu_bag) {
			m_menu_bag.PopIconInfo();
		}
		
		// Taking the result always ends by leaving the shop.
		InstitutionOut();
	}

	/// <summary>
	/// Swaps the top view for the explanation panel, hiding the countdown and the subclass state
	/// windows.
	/// </summary>
	private void OnButtonClick_Explanation() {
		if (m_Objects.m_BtnPurchase) {
			m_Objects.m_BtnPurchase.SetActive(false);
		}
		if (m_Objects.m_BtnResult) {
			m_Objects.m_BtnResult.SetActive(false);
		}
		if (m_Objects.m_BtnExplanation) {
			m_Objects.m_BtnExplanation.SetActive(false);
		}

		if (m_Objects.m_Explanation) {
			m_Objects.m_Explanation.SetActive(true);
		}
		if (m_Objects.m_BtnOK) {
			m_Objects.m_BtnOK.SetActive(true);
		}

		if (m_Objects.m_RestTime) {
			m_Objects.m_RestTime.gameObject.SetActive(false);
		}
		if (m_menu_sub) {
			m_menu_sub.ViewState(false);
			m_menu_sub.ViewWaiting(false);
			m_menu_sub.ViewFinish(false);
		}

		if (m_menu_bag) {
			// Back now closes the explanation instead of leaving the shop.
			m_menu_bag.BackClickEvent = delegate(GameObject x) {
				OutExplanation();
			};
		}
	}

	private void OnButtonClick_ExplanationOK() {
		OutExplanation();
	}

	private void OutExplanation() {
		if (m_Objects.m_Explanation) {
			m_Objects.m_Explanation.SetActive(false);
		}
		if (m_Objects.m_BtnOK) {
			m_Objects.m_BtnOK.SetActive(false);
		}

		// Rebuilds the view from the current purchase state, since it may have changed while the
		// explanation was open.
		SetTopView();

		if (m_menu_bag) {
			// Restores back to its normal meaning of leaving the shop.
			m_menu_bag.BackClickEvent = delegate(GameObject x) {
 				InstitutionOut();
			};
		}
	}

	/// <summary>
	/// Started from Update once the countdown first reaches finished.
	/// </summary>
	private void OnChangeState() {
		m_coroutiner.Start(RunChange());
	}

	private IEnumerator RunChange() {
		if (!m_menu_sub) {
			yield break;
		}

		// Shows the result button and hides the countdown; the subclass then swaps its waiting
		// window for the finished one.
		if (m_Objects.m_BtnResult) {
			m_Objects.m_BtnResult.SetActive(true);
		}
		if (m_Objects.m_RestTime) {
			m_Objects.m_RestTime.gameObject.SetActive(false);
		}

		yield return m_coroutiner.StartChild(m_menu_sub.RunChange());
	}

	/// <summary>
	/// Chooses one of three layouts: not purchased (purchase and explanation buttons), purchased
	/// but waiting (countdown and waiting window), or finished (result button and finished window).
	/// </summary>
	private void SetTopView() {
		if(!IsPurchase(SpotType)){
			if (m_Objects.m_BtnPurchase) {
				m_Objects.m_BtnPurchase.SetActive(true);
			}
			if (m_Objects.m_BtnResult) {
				m_Objects.m_BtnResult.SetActive(false);
			}
			if (m_Objects.m_BtnExplanation) {
				m_Objects.m_BtnExplanation.SetActive(true);
			}
			if (m_Objects.m_RestTime) {
				m_Objects.m_RestTime.gameObject.SetActive(false);
			}
		} else {
			bool is_finish = IsFinish(SpotType);
			if(!is_finish){	// 入札中(成果物完成前)
				if (m_menu_sub) {
					m_menu_sub.ViewWaiting(true);
				}
				if (m_Objects.m_BtnPurchase) {
					m_Objects.m_BtnPurchase.SetActive(false);
				}
				if (m_Objects.m_BtnResult) {
					m_Objects.m_BtnResult.SetActive(false);
				}
				if (m_Objects.m_BtnExplanation) {
					m_Objects.m_BtnExplanation.SetActive(true);
				}
				if (m_Objects.m_RestTime) {
					m_Objects.m_RestTime.gameObject.SetActive(true);
				}
			} else {	// 入札終了(成果物完成)
				if (m_menu_sub) {
					m_menu_sub.ViewFinish(true);
				}
				if (m_Objects.m_BtnPurchase) {
					m_Objects.m_BtnPurchase.SetActive(false);
				}
				if (m_Objects.m_BtnResult) {
					m_Objects.m_BtnResult.SetActive(true);
				}
				if (m_Objects.m_BtnExplanation) {
					m_Objects.m_BtnExplanation.SetActive(true);
				}
				if (m_Objects.m_RestTime) {
					m_Objects.m_RestTime.gameObject.SetActive(false);
				}
			}
		}
	}

	/**
	 * @brief 広場にあるお店に入る.
	 * @param[in] _spot_type お店種類
	 */
	public void InstitutionIn(GDSTownConfig.SPOT_TYPE _spot_type) {
		// インスタンス取得
		m_menu_bag = UnityEngine.Object.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		// FindObjectOfType gives one instance in the scene or null; later uses check for null.
		m_town = UnityEngine.Object.FindObjectOfType(typeof(Town3Script)) as Town3Script;
		SpotType = _spot_type;

		// ボタン類の見た目設定
		if (m_menu_bag) {
			m_menu_bag.PushIconInfo();
			m_menu_bag.EnableSetting = MenuBug.EnableMenu.Return;
			m_menu_bag.TopSetting = MenuBug.EnableMenu.Return;
			m_menu_bag.BackClickEvent = delegate(GameObject x) {
 				InstitutionOut();
			};
			m_menu_bag.BackSEId = 0;
			m_menu_bag.BackSpriteName = "cansel";
		}

		// The prefab load runs as a coroutine, so the menu and m_menu_sub appear some frames after
		// this call returns.
		m_coroutiner.Start(RunInstitutionIn(_spot_type));
	}

	/**
	 * @brief 広場にあるお店に入る コルーチン.
	 * @param[in] _spot_type お店種類
	 */
	private IEnumerator RunInstitutionIn(GDSTownConfig.SPOT_TYPE _spot_type) {
		// Non-shop spots and a missing menu parent load nothing.
		if (!GDSTownConfig.IsInstituteSpot(_spot_type)) {
			yield break;
		}
		if (!m_Objects.m_MenuParent) {
			yield break;
		}

		// SPOT_NAME is indexed by the spot's offset from KAGEMAIMAI, so the enum must list shops
		// in the same order; e.g. KAGEMAIMAI gives index 0 and path
		// Menu/Town/Town_MenuTurtle.prefab.
		int hdl = AssetLoader.LoadRequest("Menu/Town/Town_Menu"+SPOT_NAME[_spot_type-GDSTownConfig.SPOT_TYPE.KAGEMAIMAI]+".prefab");
		// Polls the loader once per frame until the asset is ready.
		while(!AssetLoader.IsDone(hdl)){
			yield return null;
		}

		GameObject menu_obj = GameObject.Instantiate(AssetLoader.GetAsset<GameObject>(hdl)) as GameObject;
		// The handle is released right after instantiation; the clone does not depend on it.
		AssetLoader.Delete(hdl);
		if(menu_obj){
            // Parents the menu under m_MenuParent and resets its local position and scale so it
            // takes the parent's layout.
            menu_obj.transform.parent = m_Objects.m_MenuParent.transform;
            menu_obj.transform.localPosition = Vector3.zero;
            menu_obj.transform.localScale = Vector3.one;
		}
		// Searches the whole scene rather than the new instance, so it relies on only the loaded
		// menu being present.
		m_menu_sub = UnityEngine.Object.FindObjectOfType(typeof(TownInstitution_MenuBase)) as TownInstitution_MenuBase;
		if(m_menu_sub){
			m_menu_sub.Initialize();
		}

		// Runs after Initialize so the subclass windows exist when the view is chosen.
		SetTopView();
	}

	/**
	 * @brief 広場から出る.
	 */
	public void InstitutionOut() {
		// Pops the icon state pushed in InstitutionIn before handing control back to the town.
		if (m_menu_bag) {
			m_menu_bag.PopIconInfo();
		}
		if (m_town) {
			m_town.FromInstitution();
		}
    }

	/**
	 * @brief 広場にあるお店が入札完了かどうかを設定する.
	 * @param[in] _spot	お店のスポット種類
	 * @param[in] _val	入札完了したかどうか
	 */
	public static void SetPurchase(GDSTownConfig.SPOT_TYPE _spot, bool _val) {
		if (!GDSTownConfig.IsInstituteSpot(_spot)) {
			return;
		}

		// Flags are stored per shop at the spot's offset from KAGEMAIMAI.
		PlayDataManager.__TOWN_INSTITUTION_IS_PURCHASE[_spot-GDSTownConfig.SPOT_TYPE.KAGEMAIMAI] = _val;
		if (_val) {
			// Only setting true stamps the time, which starts the countdown; clearing keeps the
			// old time, but it goes unused while the flag is false.
			PlayDataManager.__TOWN_INSTITUTION_TIME_PURCHASE[_spot-GDSTownConfig.SPOT_TYPE.KAGEMAIMAI] = System.DateTime.Now;
		}
	}

	/**
	 * @brief 広場にあるお店が入札完了かどうかを取得する.
	 * @param[in] _spot	お店種類
	 * @return 入札完了かどうか
	 */
	public static bool IsPurchase(GDSTownConfig.SPOT_TYPE _spot) {
		if (!GDSTownConfig.IsInstituteSpot(_spot)) {
			return false;
		}

		return PlayDataManager.__TOWN_INSTITUTION_IS_PURCHASE[_spot-GDSTownConfig.SPOT_TYPE.KAGEMAIMAI];
	}

	/**
	 * @brief お店の入札時間を取得する.
	 * @param[in] _spot お店種類
	 * @return お店の入札時間
	 */
	public static DateTime GetTimePurchase(GDSTownConfig.SPOT_TYPE _spot) {
		if (!GDSTownConfig.IsInstituteSpot(_spot)) {
			// Non-shop spots get a default DateTime.
			return new DateTime();
		}
		
		return PlayDataManager.__TOWN_INSTITUTION_TIME_PURCHASE[_spot-GDSTownConfig.SPOT_TYPE.KAGEMAIMAI];
	}

	/**
	 * @brief お店の残り時間を取得する.
	 * @param[in] _spot 対象のお店
	 * @param[in] _hour 残り時間(時)
	 * @param[in] _min 残り時間(分)
	 * @param[in] _sec 残り時間(秒)
	 * @return true:完成 false;未完成
	 */
	public static bool GetRest(GDSTownConfig.SPOT_TYPE _spot, out int _hour, out int _min, out int _sec) {
		// Outputs are zeroed first so every early return leaves them defined.
		_hour = 0;
		_min  = 0;
		_sec  = 0;

		if (!GDSTownConfig.IsInstituteSpot(_spot)) {
			return false;
		}

		// With no purchase nothing is counting, so this reports not finished.
		if (!IsPurchase(_spot)) {
			return false;
		}

		DateTime purchase = GetTimePurchase(_spot);

		// Finish time is ten seconds after the recorded purchase time.
		DateTime finish = purchase + new System.TimeSpan(0,0,10);
		DateTime now = DateTime.Now;
		TimeSpan rest = finish - now;

		// These are components of the span, not totals; after expiry they turn negative, but
		// Update only displays them while not finished.
		_hour = rest.Hours;
		_min = rest.Minutes;
		_sec = rest.Seconds;

		// Finished once the finish time has passed, e.g. purchase 12:00:00 and now 12:00:11 gives
		// -1 second, so true.
		return (rest.Ticks < 0);
	}

	/**
	 * @brief お店の営業が完了したかどうかを調べる.
	 * @param[in] _spot 対象のお店
	 * @return true:完成 false;未完成
	 */
	public static bool IsFinish(GDSTownConfig.SPOT_TYPE _spot) {
		int hour;
		int min;
		int sec;

		// Same as GetRest with the remaining time thrown away; false for unpurchased or non-shop
		// spots.
		return GetRest(_spot, out hour, out min, out sec);
	}
}
