/*
 * Runs a reward-collection screen. Play loads the TownRewardList prefab, instantiates it under the
 * scene root and runs Show. It then waits until the object deactivates, destroys it and restores
 * UI control. Show loads the shop config and three window resources, copies PARAM.item_list into
 * m_ItemInfo, and fills a MenuCommonConveyor whose AddIcon and RemoveIcon callbacks build one
 * TownRewardIcon per entry. Clicking an icon runs PlayGet, which checks inventory room, asks for
 * confirmation, calls ReceiveTownReward, saves and closes through End; declining or a server error
 * returns to the list through EndGet.
 */
using System.Collections;

public class TownRewardList : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// One reward row. Both values sit inside Crypt.cuint holders and are read and written only
	/// through their Value, so callers use the plain uint properties.
	/// </summary>
	public class MENU_ITEM_INFO
	{
		private Crypt.cuint c_item_id = new Crypt.cuint(0);
		private Crypt.cuint c_item_num = new Crypt.cuint(0);

		public uint item_id { get { return c_item_id.Value; } set { c_item_id.Value = value; } }
		public uint item_num { get { return c_item_num.Value; } set { c_item_num.Value = value; } }
		public MENU_ITEM_INFO() { }
	}
	public class TOWN_REWARD_LIST_RESULT
	{
		public int select_index = 0;
		public uint select_item_id = 0;

		public TOWN_REWARD_LIST_RESULT() { }
	}

	/// <summary>
	/// Input for Show and Play. The defaults apply unless the caller overwrites them.
	/// </summary>
	public class PARAM
	{
		public uint chara_id = MenuUtil.KING_CHARA_ID;
		/// <summary>
		/// These are keys, not display text. Each is passed to
		/// GameDataManager.SearchSystemTextString: talk_select when Show sets up the NPC, and
		/// talk_result after a successful receive.
		/// </summary>
		public string talk_select = "town_reward_list_talk_select";
		public string talk_result = "town_reward_list_talk_decide";
		/// <summary>
		/// RebuildItemInfo reads item_cd and num from each entry of this list.
		/// </summary>
		public Net.ApiCommonData.ItemConsumeList item_list;
		/// <summary>
		/// Callback run once per Play call, after the screen is destroyed; see the swap in Play.
		/// </summary>
		public System.Action end_dlg = null;
	}

	/// <summary>
	/// The main status and the item status popup share depth 57; PRIZE_IN_BAG_DEPTH is one higher,
	/// so the bag animation camera draws above both.
	/// </summary>
	public const int TOWN_REWARD_LIST_MAIN_STATUS_DEPTH = 57;
	public const float TOWN_REWARD_LIST_ITEM_STATUS_DEPTH = 57f;
	public const float BUTTON_FADE_DURATION = 0.1f;
	public const int TOWN_REWARD_SHOP_ID = 20;
	public const float PRIZE_IN_BAG_DEPTH = 58f;
	public const string PREFAB_NAME = "TownRewardList";

	private static readonly UnityEngine.Color NORMAL_NUM_COLOR = UnityEngine.Color.white;
	private static readonly UnityEngine.Color OVER_NUM_COLOR = UnityEngine.Color.red;
	/// <summary>
	/// The Yes/No window and the success message share the same lower position; the "inventory
	/// full" message uses the higher CENTER_TOUCH_WAIT_POSITION.
	/// </summary>
	private static readonly UnityEngine.Vector3 YES_NO_POSITION = new UnityEngine.Vector3(320f, -833f, 0.0f);
	private static readonly UnityEngine.Vector3 CENTER_TOUCH_WAIT_POSITION = new UnityEngine.Vector3(320f, -568f, 0.0f);
	private static readonly UnityEngine.Vector3 GET_TOUCH_WAIT_POSITION = new UnityEngine.Vector3(320f, -833f, 0.0f);

	[UnityEngine.SerializeField] private MenuCommonConveyor m_Conveyor = null;
	[UnityEngine.SerializeField] private TownRewardIcon m_TownRewardIcon = null;
	[UnityEngine.SerializeField] private MenuCommonTalkNPC m_Npc = null;
	[UnityEngine.SerializeField] private UIFont m_SkipFont = null;
	[UnityEngine.SerializeField] private MainMenuItemStatus m_ItemStatus = null;
	[UnityEngine.SerializeField] private UIPanel m_FrontPanel = null;
	[UnityEngine.SerializeField] private UIPanel m_FadePanel = null;
	[UnityEngine.SerializeField] private UILabelGradation m_NormalMaxNumLabel = null;
	[UnityEngine.SerializeField] private UILabelGradation m_NormalNumLabel = null;
	[UnityEngine.SerializeField] private UILabelGradation m_EquipMaxNumLabel = null;
	[UnityEngine.SerializeField] private UILabelGradation m_EquipNumLabel = null;
	[UnityEngine.SerializeField] private MenuCommonButton m_CancelButton = null;

	

	private MenuYesNoWindow m_YesNoWindow = null;
	/// <summary>
	/// Created lazily from the loaded resource and parented to this screen. It returns null if
	/// creation fails, so it needs Show's LoadResource wait to have finished first.
	/// </summary>
	public MenuYesNoWindow YesNoWindow
	{
		get
		{
			if (m_YesNoWindow != null) return m_YesNoWindow;

			var go = MenuResourceManager.CreateGameObject("YesNoWindow");
			if (go == null) return null;

			m_YesNoWindow = go.GetComponent<MenuYesNoWindow>();
			m_YesNoWindow.transform.parent = this.transform;

			return m_YesNoWindow;
		}
	}

	private MenuTouchWaitWindow m_TouchWaitWindow = null;
	/// <summary>
	/// Same lazy pattern as YesNoWindow, using the "TouchWaitWindow" resource.
	/// </summary>
	public MenuTouchWaitWindow TouchWaitWindow
	{
		get
		{
			if (m_TouchWaitWindow != null) return m_TouchWaitWindow;

			var go = MenuResourceManager.CreateGameObject("TouchWaitWindow");
			if (go == null) return null;

			m_TouchWaitWindow = go.GetComponent<MenuTouchWaitWindow>();
			m_TouchWaitWindow.transform.parent = this.transform;

			return m_TouchWaitWindow;
		}
	}

	/// <summary>
	/// Request handle for the NPC face texture, loaded in Show. OnDestroy unloads it.
	/// </summary>
	private TexUICtx m_Ctx = null;

	public int m_CurrentItemIndex = 0;		// 現在交換を行おうとしているアイテムのインデックス

	/// <summary>
	/// Set by Show only after all three window resources have loaded. OnDestroy removes those
	/// resources only when it is true.
	/// </summary>
	public bool m_LoadResource = false;

	public System.Collections.Generic.List<MENU_ITEM_INFO> m_ItemInfo = new System.Collections.Generic.List<MENU_ITEM_INFO>();
	/// <summary>
	/// ToArray builds a new array on every access, so each use of ItemInfo in a loop copies the
	/// list again.
	/// </summary>
	public MENU_ITEM_INFO[] ItemInfo { get { return m_ItemInfo.ToArray(); } }

	/// <summary>
	/// Starts as Vector3.zero. ReverseTouchWaitWindow would shrink the window to zero scale if
	/// ResetTouchWaitWindow had not run first.
	/// </summary>
	UnityEngine.Vector3 m_touchWaitSize = UnityEngine.Vector3.zero;
	//現在交換を行おうとしているアイテム
	public MENU_ITEM_INFO m_CurrentItemInfo = new MENU_ITEM_INFO();

	PARAM m_Param = new PARAM();

	// TouchWaitWindowをリセットする
	void ResetTouchWaitWindow()
	{
		// Records the sprite's scale right after the reset, so ReverseTouchWaitWindow can later
		// restore it.
		TouchWaitWindow.ResetParam();
		TouchWaitWindow.IsAutoResize = true;

		m_touchWaitSize = new UnityEngine.Vector3(
			TouchWaitWindow.WinSpr.transform.localScale.x,
			TouchWaitWindow.WinSpr.transform.localScale.y,
			TouchWaitWindow.WinSpr.transform.localScale.z);
	}

	// TouchWaitWindowの拡縮をもとに戻して、元の大きさでメッセージをだせるようにする
	void ReverseTouchWaitWindow()
	{
		TouchWaitWindow.WinSpr.transform.localScale = new UnityEngine.Vector3(m_touchWaitSize.x, m_touchWaitSize.y, m_touchWaitSize.z);
	}

	void Awake()
	{
		// Replaces the serialized prefab reference with a copy parented here. From then on,
		// m_ItemStatus always means this instance.
		m_ItemStatus = UnityEngine.Object.Instantiate(m_ItemStatus) as MainMenuItemStatus;
		m_ItemStatus.transform.parent = this.transform;
	}

	void Start()
	{
		// Raises the texture cache to 28 for this screen. OnDestroy sets it back to 0.
		TextureUIHelper.SetCacheNum(28);
	}

	void OnDestroy()
	{
		// Runs when Play destroys the object, after End has already deactivated it.
		TextureUIHelper.SetCacheNum(0);
		if (m_Ctx != null)
		{
			TextureUIHelper.UnloadRequestTexture(m_Ctx);
			m_Ctx = null;
		}
		
		if (m_LoadResource == true)
		{
			MenuResourceManager.RemoveResource("YesNoWindow");
			MenuResourceManager.RemoveResource("TouchWaitWindow");
			MenuResourceManager.RemoveResource("PrizeInBag");
		}
	}

	void Update()
	{
		
	}

	IEnumerator PlayRebuildItem()
	{
		// The callbacks must be set before Reset and ForceUpdate, because the conveyor calls them
		// to fill and clear its slots.
		m_Conveyor.CallbackFuncAddObject = AddIcon;
		m_Conveyor.CallbackFuncRemoveObject = RemoveIcon;
		m_Conveyor.Reset( false ,false );

		yield return StartCoroutine(RebuildItemInfo());
		// ObjectNum is set only after RebuildItemInfo has finished, so the row count matches the
		// new list. For example, 3 entries in item_list gives ObjectNum 3.
		m_Conveyor.ObjectNum = this.ItemInfo.Length;
		m_Conveyor.ForceUpdate();

		UpdateNumInfo();
	}

	// 指定したIndexにアイコンを加える
	void AddIcon(int idx, UnityEngine.Transform _trns)
	{
		// An index outside m_ItemInfo leaves the slot empty.
		if (idx < 0 || idx >= this.ItemInfo.Length) return;

		TownRewardIcon addicon = UnityEngine.Object.Instantiate(m_TownRewardIcon) as TownRewardIcon;
		if (addicon == null) return;

		addicon.gameObject.SetActive(true);
		// The icon reports clicks by its index. EventOnClickIcon decides what happens.
		addicon.OnBuyButtonClickCallback = this.EventOnClickIcon;
		
		TownRewardIcon.TownRewardIconParam param = new TownRewardIcon.TownRewardIconParam();
		// The stock count comes from GetStockItemNum, so item 10100011 shows the PlayerData count
		// rather than the inventory count.
		param.m_item_info = GameDataManager.ItemConfig.SearchAll(this.ItemInfo[idx].item_id);
		param.m_stock_num = GetStockItemNum(this.ItemInfo[idx].item_id);
		param.item_id = this.ItemInfo[idx].item_id;
		param.item_num = this.ItemInfo[idx].item_num;
		addicon.SetupIcon(param);
		addicon.SetupTownRewardIcon(param);

		// The icon is reset to the slot's origin at unit scale, so it sits exactly on the conveyor
		// node.
		addicon.transform.parent = _trns;
		addicon.transform.localPosition = UnityEngine.Vector3.zero;
		addicon.transform.localScale = UnityEngine.Vector3.one;

		if (addicon.BuyButton != null)
		{
			// Adds a MenuCommonConveyorContents to the buy button with RejectOnClick set to true.
			var conveyorContent = addicon.BuyButton.gameObject.AddComponent<MenuCommonConveyorContents>();
			if (conveyorContent != null)
			{
				conveyorContent.RejectOnClick = true;
			}
		}
	}

	// 指定したIndexのアイコンを削除する
	void RemoveIcon(int idx, UnityEngine.Transform _trns)
	{
		// DestroyImmediate removes the matching children during the call itself, rather than at
		// the end of the frame.
		for (int i = 0; i < _trns.childCount; ++i)
		{
			var existficon = _trns.GetChild(i).GetComponent<TownRewardIcon>();
			if (existficon == null) continue;

			UnityEngine.Object.DestroyImmediate(existficon.gameObject);
		}
	}

	// ItemInfoを再構築する
	IEnumerator RebuildItemInfo()
	{
		// Rebuilds from m_Param, so Show must assign _param before PlayRebuildItem runs.
		this.m_ItemInfo.Clear();

		// An empty or null list gives zero rows.
		if (this.m_Param.item_list.list != null)
		{
			for (int i = 0; i < this.m_Param.item_list.list.Length; ++i)
			{
				MENU_ITEM_INFO info = new MENU_ITEM_INFO();
				// item_cd and num are cast straight to uint; no range check is done here.
				info.item_id = (uint)this.m_Param.item_list.list[i].item_cd;
				info.item_num = (uint)this.m_Param.item_list.list[i].num;
				this.m_ItemInfo.Add(info);
			}
		}

		yield break;
	}

	/// <summary>
	/// APIの期間後交換一覧を使用してもらう
	/// </summary>
	public IEnumerator Show(PARAM _param)
	{
		//----.コントロール不能にする
		GameManager.DisableUIControl();
		
		// アトラスをUnlit/Transparent Coloredに変更、MenuScene特殊対応
		IconManager.SetUIAtlasShader("Unlit/Transparent Colored");

		//----.ショップＶｉｅｗの読み込み、読み込んだら表示開始
		yield return StartCoroutine(LoadGameData(TOWN_REWARD_SHOP_ID));

		//----.YesNoWindowをロードする
		MenuResourceManager.LoadResource("YesNoWindow");
		// The three resources load one after another, each polled once per frame, before any
		// window property is touched.
		while (!MenuResourceManager.IsLoadedResource("YesNoWindow"))
		{
			yield return null;
		}

		// TouchWaitWindow
		MenuResourceManager.LoadResource("TouchWaitWindow");
		while (!MenuResourceManager.IsLoadedResource("TouchWaitWindow"))
		{
			yield return null;
		}

		// 入手演出用のprefab
		MenuResourceManager.LoadResource("PrizeInBag");
		while (!MenuResourceManager.IsLoadedResource("PrizeInBag"))
		{
			yield return null;
		}
		// Set only after all three loads have finished, so OnDestroy never removes resources that
		// this screen did not load.
		m_LoadResource = true;

		// パラメーターセット
		m_Param = _param;

		// The NPC is turned on just long enough to set its name, shadow and talk window, then
		// turned off at 289. It appears only after the conveyor has been filled.
		m_Npc.gameObject.SetActive(true);
		m_Npc.NPC.EnableCharaShadow = true;
		// NPC用のキャラアイコンを取得
		GDSCharaConfig.CharaBase dataCharaInfo = GameDataManager.CharaConfig.SearchCharaBase(m_Param.chara_id);
		if (dataCharaInfo != null)
		{
			m_Npc.NPC.SetupName(dataCharaInfo.GetName(), m_SkipFont);
			m_Ctx = TextureUIHelper.LoadRequestTexture(dataCharaInfo.GetSpritePath(GDSCharaConfig.CHARA_FACE.NORMAL));
		}

		// NPC用の会話ウィンドウをセットアップ
		m_Npc.SetupWindow(MenuCommonTalkWindow.WindowType.Normal, MenuCommonTalkWindow.Direct.Left, GameDataManager.SearchSystemTextString(m_Param.talk_select), m_SkipFont, false, MenuCommonTalkNPC.Type.Normal);
		m_Npc.gameObject.SetActive(false);
		if (m_Ctx != null)
		{
			// Waits only a single frame while the face texture is still loading, so the icon can
			// be created before the texture is Usable.
			if (m_Ctx.status == TextureUISystem.Status.Loading)
			{
				yield return null;
			}
		}

		yield return StartCoroutine(PlayRebuildItem());


		// 一連の列ぞろいが終了したあとにNPCを表示させる
		m_Npc.gameObject.SetActive(true);
		// With a null m_Ctx (no matching chara entry), CreateCharaIcon still receives null.
		m_Npc.NPC.CharaShadowOffset = new UnityEngine.Vector3(6f, -6f);
		m_Npc.CreateCharaIcon(m_Ctx, null, true, MenuCommonTalkNPC.Type.Normal );
		m_Npc.ShowWindow(true, false, true, false);

		// メインメニューステイタスのデプスを下げる
		MenuMainStatus.SetDepth(TOWN_REWARD_LIST_MAIN_STATUS_DEPTH);

		// end_dlg runs here only when Show is used directly; Play holds it back and runs it once after closing.
		if (_param.end_dlg != null)
		{
			_param.end_dlg();
		}

		// Input is turned back on before the fade-in finishes, so the list can be tapped while it
		// fades in.
		GameManager.EnableUIControl();
		MenuFade.PlayFadeIn(true);
		while (MenuFade.IsFadeIn() == false)
		{
			yield return null;
		}
	}

	/// <summary>
	/// ショップＶｉｅｗを閉じて終わる
	/// </summary>
	public IEnumerator End()
	{
		// Fades out the cancel button first, so Back cannot be pressed again while the screen
		// closes.
		MenuUtil.ButtonFade(m_CancelButton, false, BUTTON_FADE_DURATION);

		MenuFade.PlayFadeOut(true);
		while (MenuFade.IsFadeOut() == false)
		{
			yield return null;
		}
		MenuMainStatus.UpdateMainStatusMenu(false);

		// アトラスのシェーダーを戻す
		IconManager.SetUIAtlasShader("lv5Common/Texture Color Alpha For NGUI");

		// メインメニューステイタスのデプスを戻す
		MenuMainStatus.SetDepth(MenuMainStatus.CAMERA_DEPTH);

		//----.ショップ関連のデータクリア
		GameDataManager.ClearGameData(GameDataManager.DataType.ShopConfig);

		// Deactivating the object is the signal that ends the CheckBusy loop in Play, which then
		// destroys the object.
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// ゲーム設定ファイルを読み込む
	/// </summary>
	IEnumerator LoadGameData(uint _shop_id)
	{
		// Loads the ShopConfig data for the given shop id. End clears it again with ClearGameData.
		GameDataManager.MakePathExt ext = new GameDataManager.MakePathExt();
		ext.shop_id = _shop_id;

		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.ShopConfig, ext);
		// Polls the shared IsLoadingGameData flag once per frame until the load completes.
		while (GameDataManager.IsLoadingGameData == true)
		{
			yield return null;
		}
	}

	/// <summary>
	/// 使用できます(false=使用できない)
	/// </summary>
	public bool CheckBusy()
	{
		//使用できます(false=使用できない)
		return base.gameObject.activeSelf;
	}

	//戻るボタンがクリックされた
	void OnBackButtonClick()
	{
		// Input stays off from here until Play's ending, or until another caller turns it back on.
		GameManager.DisableUIControl();

		StartCoroutine(End());
	}

	/// <summary>
	/// 使用してもらう
	/// </summary>
	public static IEnumerator Play(PARAM _param)
	{
		//床磨きコール
		NoticeBanner.PushBaseText(NoticeBanner.MsgType.TownReward );

		//----.コントロール不能にする
		bool is_ctrl = GameManager.IsEnableUIControl();
		// The old control state is saved, so the ending turns input back on only if it was on
		// before Play started.
		GameManager.DisableUIControl();

		//----.フェードアウトする
		MenuFade.PlayFadeOut(true);

		//----.リソースのロード
		MenuResourceManager.LoadResource(PREFAB_NAME);

		//----.ロード完了チェック
		while (MenuResourceManager.IsLoadedResource(PREFAB_NAME) == false)
		{
			// The fade-out runs while the prefab loads, and both must finish before the object is
			// created.
			yield return null;
		}

		//----.フェードアウト完了チェック
		while (MenuFade.IsFadeOut() == false)
		{
			yield return null;
		}

		//----.リソースをGameObjectに変換
		UnityEngine.GameObject obj = MenuResourceManager.CreateGameObject(PREFAB_NAME);

		//----.シーン内のＲＯＯＴタグがアタッチされているGameObject取得(NULL=見つからない)
		UnityEngine.GameObject scene_root_game_object = SceneManager.GetActiveSceneRootGameObject();

		//----.↑NULLチェック
		if ((obj != null) && (scene_root_game_object != null))
		{
			//----.インスタンスをシーンのＲＯＯＴに追加
			obj.transform.parent = scene_root_game_object.transform;
		}

		//----.インスタンスを表示
		if (obj != null)
		{
			//----.ショップＶｉｅｗの読み込み、読み込んだら表示開始
			TownRewardList com = obj.GetComponent<TownRewardList>();
			// If the component is missing, the object is destroyed at once and the ending still
			// runs.
			if (com != null)
			{
				// end_dlg is cleared during Show, so Show's own call does nothing. It is then
				// restored, so it runs exactly once, after the screen has closed.
				System.Action end_dlg = _param.end_dlg;
				_param.end_dlg = null;
				yield return com.StartCoroutine(com.Show(_param));
				_param.end_dlg = end_dlg;

				//----.ショップが使用できるまで待つ
				while (com.CheckBusy() == true)
				{
					// CheckBusy returns the object's activeSelf, so this loop runs until End
					// deactivates it.
					yield return null;
				}
			}

			//----.インスタンス削除
			UnityEngine.Object.Destroy(obj);
		}

		//----.リソースの削除
		MenuResourceManager.RemoveResource(PREFAB_NAME);

		//----.コントロール可能にする
		if (is_ctrl == true)
		{
			// With is_ctrl false, input stays disabled even though the screen has closed.
			GameManager.EnableUIControl();
		}

		// 終了処理
		if (_param.end_dlg != null)
		{
			_param.end_dlg();
		}

		//床磨きコールを閉じる
		NoticeBanner.PopBaseText( )  ;

		//----.フェードイン
		MenuFade.PlayFadeIn(true);
		
		//----.完了チェック
		while (MenuFade.IsFadeIn() == false) {
			yield return null;
		}
	}

	// 受け取り後、ボタンとフェードをもとに戻す
	private void EndGet()
	{
		// 選択フェードを非表示にもどす
		m_FadePanel.gameObject.SetActive(false);

		// やめるに戻るボタンを押せるようにもどす
		MenuUtil.ButtonFade(m_CancelButton, true, BUTTON_FADE_DURATION);
	}

	// アイコンがクリックされたときに呼ばれる
	private bool EventOnClickIcon(int idx)
	{
		// Always returns true. The guards ignore clicks while an exchange is in progress, which
		// the active m_FadePanel marks, or while either popup is showing.
		if (idx < 0 || idx >= this.ItemInfo.Length) return true;
		// フェード中
		if (m_FadePanel.gameObject.activeSelf == true) return true;
		// TouchWait中
		if (m_TouchWaitWindow != null && m_TouchWaitWindow.IsShow == true) return true;
		// 使用しますか中
		if (m_YesNoWindow != null && m_YesNoWindow.IsShow == true) return true;

		// The windows are checked through their fields rather than the properties above, so
		// checking never creates a window.
		var node = m_Conveyor.GetObjetIndexNode(idx);
		if (node == null) return true;

		TownRewardIcon icon = node.GetComponentInChildren<TownRewardIcon>();
		if (icon == null) return true;

		// Saves the clicked row. m_CurrentItemInfo holds the same object as the list entry.
		m_CurrentItemInfo = this.ItemInfo[idx];
		m_CurrentItemIndex = idx;

		// 交換フロー開始
		m_FadePanel.gameObject.SetActive(true);
		MenuUtil.ButtonFade(m_CancelButton, false, BUTTON_FADE_DURATION);

		// 受け取り処理を開始する
		StartCoroutine(PlayGet(this.ItemInfo[idx], icon));

		// Every path in PlayGet ends in EndGet or End, which hides m_FadePanel again and
		// re-enables clicks.
		return true;
	}

	public IEnumerator PlayGet(MENU_ITEM_INFO _info, TownRewardIcon _icon)
	{
		// アイテムの情報
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(_info.item_id);
		// Aborting here still calls EndGet, so the fade panel and cancel button are restored.
		if (base_info == null)
		{
			this.EndGet();
			yield break;
		}

		// アイコンの情報
		if (_icon == null)
		{
			this.EndGet();
			yield break;
		}
		
		// 現在のプレイヤーのその場の所持数を更新
		int addable_num = (int)MenuUtil.GetPlayerAddableItemNum(base_info.item_id);
		if (addable_num <= 0)
		{
			// The message key is chosen by case: item 10100011 gives
			// "town_reward_list_over_fairy_coin", an equip-category item gives
			// "town_reward_list_over_equip", and anything else gives "town_reward_list_over_item".
			this.ResetTouchWaitWindow();
			// 対象アイテムの上限。メッセージを入れ替えればメダルにも対応できる
			TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString(
				_info.item_id == 10100011 ? "town_reward_list_over_fairy_coin" :
				MenuUtil.IsItemEquipCategory(base_info) ? "town_reward_list_over_equip" :
				"town_reward_list_over_item"
			);
			TouchWaitWindow.Win.transform.localPosition = CENTER_TOUCH_WAIT_POSITION;
			yield return StartCoroutine(TouchWaitWindow.Show());
			this.EndGet();
			yield break;
		}

		// フェアリーコインの場合、きりの良い数まで交換する旨の確認のみ行う
		// 受け取るボタンを押して、本来時点で所持数が上限に達していた場合はメッセージで弾いているため、
		// このタイミングで端数がでる個数を選んでいた場合、やめるの確認を行っていれば複数でだせるものとする
		if (_info.item_id == 10100011 && addable_num < _info.item_num)
		{
			// Worked example: item_num 500 with addable_num 320 shows fraction 180 in the
			// question. On Yes, the full 500 is still passed to ReceiveTownReward.
			int fraction = (int)(_info.item_num - addable_num);
			YesNoWindow.ResetParam();
			YesNoWindow.WinText.text = string.Format(GameDataManager.SearchSystemTextString("fairy_shop_exchange_question_fraction"), fraction);
			yield return StartCoroutine(this.YesNoWindow.ShowWindow());
			if (YesNoWindow.Result == false)
			{
				this.EndGet();
				yield break;
			}
		}


		// アイテムステイタスを表示する
		MainMenuItemStatus.ItemParam item_param = new MainMenuItemStatus.ItemParam();
		item_param.m_item_info = base_info;
		int stockNum = 0;
		if (base_info != null)
		{
			stockNum = GetStockItemNum(base_info.item_id);
		}
		item_param.m_stock_num = stockNum;
		// The popup shows the current stock from GetStockItemNum next to the item's details.
		item_param.SetupGDSEquipItemInfo(base_info, true);
		m_ItemStatus.SetupShop(item_param);
		// 全体ショップでは999となっているが、上限は最大値とする。現在数は変更可能
		if (base_info.item_id == 10100011)
		{
			// For item 10100011 the displayed cap is set to 999999 in place of the cap that
			// SetupShop shows.
			m_ItemStatus.SetStockNum((uint)stockNum, 999999u);
		}

		m_ItemStatus.Alpha = 0f;
		// The popup sits lower (-461) when it has no command button, and higher (-384) when it
		// does.
		m_ItemStatus.SetPositionY( m_ItemStatus.IsCommandButtonActive() ? -384f :-461f );
		m_ItemStatus.SetDepth(TOWN_REWARD_LIST_ITEM_STATUS_DEPTH);
		// Show is started but not awaited, so the popup fades in while the Yes/No question opens.
		this.StartCoroutine(m_ItemStatus.Show());

		// もらいますか？ウィンドウを表示
		YesNoWindow.ResetParam();
		// BackCollision is turned off while the question is open and turned back on after an
		// answer.
		YesNoWindow.BackCollision.enabled = false;
		YesNoWindow.WinText.text = GameDataManager.SearchSystemTextString("town_reward_list_question");
		YesNoWindow.Window.transform.localPosition = YES_NO_POSITION;
		yield return StartCoroutine(this.YesNoWindow.ShowWindow());
		YesNoWindow.BackCollision.enabled = true;

		bool bGet = false;
		if (this.YesNoWindow.Result == true)
		{
			bGet = true;
			MenuNetBehaviour op = new MenuNetBehaviour(base.gameObject);
			// ReceiveTownReward runs through MenuNetBehaviour and is polled each frame. The play
			// data is saved only if it returns without error.
			op.Run(MenuGameDataUtil.ReceiveTownReward(base_info.item_id, _info.item_num));
			while (op.CheckBusy() == true) { yield return null; }
			if (op.IsError() == true) 
			{
				bGet = false;
			} else{
				PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
			}
		}

		// bGet is true only for Yes followed by a call with no error. No, or an error, skips the
		// sound, the message and the bag animation.
		if (bGet == true)
		{
			// ゲットSE
			SoundUtil.PlaySE("se_town_reward_get");

			// OKでNPCタルクを表示する
			m_Npc.SetupWindow(MenuCommonTalkWindow.WindowType.Normal, MenuCommonTalkWindow.Direct.Left, GameDataManager.SearchSystemTextString(m_Param.talk_result), m_SkipFont, false, MenuCommonTalkNPC.Type.Normal);
			m_Npc.ShowWindow(true, false, true, false);

			// 交換完了表示
			this.ResetTouchWaitWindow();
			TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString("town_reward_list_result");
			TouchWaitWindow.Win.transform.localPosition = GET_TOUCH_WAIT_POSITION;
			yield return StartCoroutine(TouchWaitWindow.Show());
		}

		// アイテムステイタスを消す
		yield return StartCoroutine(m_ItemStatus.Hide());

		// The bag animation needs both a PrizeInBag component and the icon's sprite. Without them,
		// the item is still received but no animation plays.
		if (bGet == true)
		{
			// もらい用演出のPrefabの用意
			UnityEngine.GameObject prizeInBagPrefab = MenuResourceManager.CreateGameObject("PrizeInBag");
			PrizeInBag prizeInBag = prizeInBagPrefab.GetComponent<PrizeInBag>();
			UnityEngine.Camera prizeInBagCamera = prizeInBag.GetComponentInChildren<UnityEngine.Camera>();
			if (prizeInBagCamera != null)
			{
				prizeInBagCamera.depth = TownRewardList.PRIZE_IN_BAG_DEPTH;
			}

			if (_icon.IconSprite != null && prizeInBag != null)
			{
				// 複製したアイコンを用意
				UISprite cloneIcon = UnityEngine.Object.Instantiate(_icon.IconSprite) as UISprite;
				cloneIcon.transform.parent = this.m_FrontPanel.transform;
				cloneIcon.transform.localScale = _icon.IconSprite.transform.localScale;
				// The start point is the sum of the conveyor, slot and icon-parent local
				// positions, so the clone appears where the icon sat on screen.
				cloneIcon.transform.localPosition = m_Conveyor.transform.localPosition + _icon.transform.parent.localPosition + _icon.Icon.transform.parent.localPosition;
				cloneIcon.name = "cloneIcon";

				// もらう演出を行う
				yield return StartCoroutine(prizeInBag.PlayStoringItemSprite(this.gameObject.transform.root, cloneIcon, false));

				// もらう演出が終わったら削除
				UnityEngine.Object.Destroy(cloneIcon);
			}
		}

		// Success closes the whole screen the same way as Back. Failure or No returns to the list.
		if (bGet == true)
		{
			// 画面を閉じてやめると同じ動き
			GameManager.DisableUIControl();
			StartCoroutine(this.End());
		}
		else
		{
			this.EndGet();
		}

		yield break;
	}

	// 所持ウィンドウの更新を掛ける
	public void UpdateNumInfo()
	{
		// Refreshes both capacity readouts from the current inventory, for example after Show
		// builds the list.
		int normalMaxNum = MenuUtil.GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY.NORMAL);
		int equipMaxNum = MenuUtil.GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY.EQUIP);
		int normalNum = MenuUtil.GetNormalStackInvCategoryCount();
		int equipNum = MenuUtil.GetEquipStackInvCategoryCount();

		this.UpdateNormalNum(normalNum, normalMaxNum);
		this.UpdateEquipNum(equipNum, equipMaxNum);
	}

	// 一般所持アイテム数を更新する
	private void UpdateNormalNum(int _num, int _max_num)
	{
		m_NormalMaxNumLabel.text = "/" + _max_num.ToString();
		m_NormalNumLabel.text = _num.ToString();
		// The labels turn red when the count reaches the cap: 100 of 100 is red, 99 of 100 is
		// white. A cap of 0 is red even at a count of 0.
		if (_num >= _max_num)
		{
			m_NormalMaxNumLabel.TopColor = OVER_NUM_COLOR;
			m_NormalMaxNumLabel.BottomColor = OVER_NUM_COLOR;
			m_NormalNumLabel.TopColor = OVER_NUM_COLOR;
			m_NormalNumLabel.BottomColor = OVER_NUM_COLOR;
		}
		else
		{
			m_NormalMaxNumLabel.TopColor = NORMAL_NUM_COLOR;
			m_NormalMaxNumLabel.BottomColor = NORMAL_NUM_COLOR;
			m_NormalNumLabel.TopColor = NORMAL_NUM_COLOR;
			m_NormalNumLabel.BottomColor = NORMAL_NUM_COLOR;
		}
	}

	//----------------------------------------------------------
	// << 装備所持アイテム数のブラシを変える>> 
	// 引数   : int                /* ラベルに設定する数値     */
	//          int                /* 最大数                   */
	// 戻り値 : void
	//----------------------------------------------------------
	private void UpdateEquipNum(int _num, int _max_num)
	{
		m_EquipMaxNumLabel.text = "/" + _max_num.ToString();
		m_EquipNumLabel.text = _num.ToString();

		// The same rule as UpdateNormalNum, applied to the equip labels.
		if (_num >= _max_num)
		{
			m_EquipMaxNumLabel.TopColor = OVER_NUM_COLOR;
			m_EquipMaxNumLabel.BottomColor = OVER_NUM_COLOR;
			m_EquipNumLabel.TopColor = OVER_NUM_COLOR;
			m_EquipNumLabel.BottomColor = OVER_NUM_COLOR;
		}
		else
		{
			m_EquipMaxNumLabel.TopColor = NORMAL_NUM_COLOR;
			m_EquipMaxNumLabel.BottomColor = NORMAL_NUM_COLOR;
			m_EquipNumLabel.TopColor = NORMAL_NUM_COLOR;
			m_EquipNumLabel.BottomColor = NORMAL_NUM_COLOR;
		}
	}

	//----------------------------------------------------------
	// << 引数のアイテムIDから所持数を取得する>> 
	// 引数   : uint             /* アイテムID               */
	// 戻り値 : int              /* アイテムの所持数         */
	//----------------------------------------------------------
	private int GetStockItemNum(uint _item_id)
	{
		// Item 10100011 is read from PlayerData.FairyCoinNum; every other id comes from the
		// inventory.
		if (_item_id == 10100011u)
		{
			// フェアリーコインIDだったら、byteの限界値以上の場合もあるのでPlayerDataから取得
			return PlayDataManager.PlayerData.FairyCoinNum;
		}
		// The inventory count is cast to int for the labels and the item status popup.
		return (int)PlayDataManager.InventoryStatus.GetItemNum(_item_id);
	}

	// アイテム一覧の表示を更新する
	private void UpdateItemList()
	{
		// 配置されているアイコンの一覧を取得
		var nodes = m_Conveyor.GetComponentsInChildren<MenuCommonConveyorNode>();
		// Rewrites the stock label of each placed icon, found through the conveyor's nodes rather
		// than through m_ItemInfo.
		for (int i = 0; i < nodes.Length; ++i)
		{
			var icon = nodes[i].GetComponentInChildren<TownRewardIcon>();
			if (icon == null ) continue;

			int stockNum = 0;
			// A node whose ObjectIndex falls outside the list shows a stock of 0.
			if (nodes[i].ObjectIndex >= 0 && nodes[i].ObjectIndex < this.ItemInfo.Length)
			{
				stockNum = GetStockItemNum(this.ItemInfo[nodes[i].ObjectIndex].item_id);
			}
			icon.SetStockNumLabelText(stockNum);
		}
	}
}
