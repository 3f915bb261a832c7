/*
 * Runs a shop front menu on top of TownShop. While the base class builds the screen, OnBuildBegin
 * requests item icon textures and the NPC face texture, IsBuildBusy holds the build back on a
 * failed context, and OnBuildEnd attaches the face icon. SetButtonState dims and locks five select
 * buttons from local bit flags and shows capped stock counts. The two exchange buttons hand over
 * to the base PlayShop coroutine with a shop number. The charamake path runs a small mode machine
 * (BEGIN, LOOP, END, WARNING, NONE) that gates the selection clicks and ends in a warning window
 * or a scene change request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 異世界の商店
/// </summary>
public class TownPrevLife : TownShop
{
	// モード
	public enum TOWN_PREV_LIFE_MODE
	{
		TOP,
		BUY,
		SELL,
		EXCHANGE,
		CHARAMAKE,
		GRAND_BOSS,
	}

	/// <summary>
	/// Shop numbers passed to PlayShop and matched again in PushShopNoticeBaseText, where both
	/// select the same lower notice text.
	/// </summary>
	private const int MEMORY_PIECE_SHOP_NUMBER = 1;
	private const int GRAND_BOSS_SHOP_NUMBER	= 2;
	
	// ネームインデックス
	private const string RES_NAME_TOUCH_WAIT_WIN	= "TouchWaitWindow";

	/// <summary>
	/// Upper bound for the stock counts shown in SetButtonState; for example 123456 held items
	/// display as 99999.
	/// </summary>
	private const int STOCK_NUM_MAX = 99999;
	public const float REMAKE_BUTTON_FADE_DURATION = 0.1f;
	
	[SerializeField] private GameObject m_BackPanel;
	[SerializeField] private GameObject m_ExchangeIcon;
	[SerializeField] private GameObject m_TicketIcon;
	[SerializeField] private GameObject m_GrandBossIcon;
	[SerializeField] private MenuCommonTalkNPC m_Npc;
	[SerializeField] private UIFont m_SkipFont;
	[SerializeField] private GameObject m_RemakeWindow;
	[SerializeField] private GameObject m_RemakeNull;
	[SerializeField] private UISprite[] m_LockIcon;
	[SerializeField] private MenuCommonButton m_RemakeCancelButton;
	[SerializeField] private GameObject m_ExExchangeIcon;
	[SerializeField] private GameObject m_ExGrandBossIcon;
	[SerializeField] private UILabelGradation m_ExExchangeNum;
	[SerializeField] private UILabelGradation m_ExGrandBossNum;
	[SerializeField] private UILabel m_StyleChangeMoneyNum;

	/// <summary>
	/// Texture contexts created in OnBuildBegin; each stays null if its item config lookup fails,
	/// and OnDestroy unloads and clears each non-null one.
	/// </summary>
	public TexUICtx MergeCtx { get; set; }
	public TexUICtx TicketMergeCtx { get; set; }
	public TexUICtx GrandBossMergeCtx { get; set; }
	public TexUICtx ExMergeCtx { get; set; }
	public TexUICtx ExGrandBossMergeCtx { get; set; }
	/// <summary>
	/// Face texture of the NPC, loaded in OnBuildBegin and handed to CreateCharaIcon in OnBuildEnd.
	/// </summary>
	private TexUICtx m_Ctx;
	/// <summary>
	/// Set once OnBuildEnd has built the NPC icon, so later builds skip the NPC name, face texture,
	/// talk window and icon setup.
	/// </summary>
	private bool m_bNpcSetup = false;

	private MenuBug m_MenuBug = null;

	/// <summary>
	/// Picks the full opening animation on the first opening of the selection window and the
	/// refresh animation on later openings.
	/// </summary>
	private bool m_bPlayAnimation = false;
	
	// 制御モード
	private enum CHARAMAKE_TOP_MODE
	{
		BEGIN,
		LOOP,
		END,
		WARNING,
		NONE,
	}
	/// <summary>
	/// NONE while the selection window is closed; only LOOP accepts the three selection clicks, so
	/// clicks during the open or close animation or a warning are ignored.
	/// </summary>
	private CHARAMAKE_TOP_MODE	m_CharamakeTopMode = CHARAMAKE_TOP_MODE.NONE;
	
	// Use this for initialization
	void Awake()
	{
		m_bNpcSetup = false;
	}
	
	void Start()
	{
	}
	
	void OnDestroy()
	{
		// Each context is unloaded and nulled on its own, so a screen whose build loaded only some
		// of them is still released.
		if (MergeCtx != null) {
			TextureUIHelper.UnloadRequestTexture(MergeCtx);
			MergeCtx = null;
		}
		if (TicketMergeCtx != null) {
			TextureUIHelper.UnloadRequestTexture(TicketMergeCtx);
			TicketMergeCtx = null;
		}
		if (GrandBossMergeCtx != null) {
			TextureUIHelper.UnloadRequestTexture(GrandBossMergeCtx);
			GrandBossMergeCtx = null;
		}
		if (m_Ctx != null) {
			TextureUIHelper.UnloadRequestTexture(m_Ctx);
			m_Ctx = null;
		}
		if (ExMergeCtx != null) {
			TextureUIHelper.UnloadRequestTexture(ExMergeCtx);
			ExMergeCtx = null;
		}
		if (ExGrandBossMergeCtx != null) {
			TextureUIHelper.UnloadRequestTexture(ExGrandBossMergeCtx);
			ExGrandBossMergeCtx = null;
		}
	}

	private void OnPrevLifeExchangeClick()
	{
		// Records the mode, then runs the base PlayShop coroutine in buy mode for shop number 1.
		m_Mode = TOWN_SHOP_MODE.TOWN_SHOP_MODE_GAMAZON;
		m_coroutiner.Start(PlayShop(ShopScript.SHOP_MODE.BUY, MEMORY_PIECE_SHOP_NUMBER));
	}

	private void OnGrandBossExchangeClick()
	{
		m_Mode = TOWN_SHOP_MODE.TOWN_SHOP_MODE_GRAND_BOSS;
		m_coroutiner.Start(PlayShop(ShopScript.SHOP_MODE.BUY, GRAND_BOSS_SHOP_NUMBER));
	}

	void ChangeCharamakeScene(CharaMakeLogic.Mode _mode)
	{
		// Records the mode, then asks the scene manager to end this scene with a parameter naming
		// the chara make scene and its mode.
		m_Mode = TOWN_SHOP_MODE.TOWN_SHOP_MODE_CHARAMAKE;
		Town3Script.ChangeSceneParam param = new Town3Script.ChangeSceneParam();
		param.next_scene = (int)MsSceneState_Town.NEXT_SCENE.TO_CHARA_MAKE;
		param.chara_make_mode = _mode;
		SceneManager.RequestEndScene(gameObject, param);
	}

	private void OnPrevLifeCharamakeClick()
	{
		RunCharamakeSelectBegin();
	}

	protected override void OnBuildBegin()
	{
		// An icon is requested only while its context is null, so a second build reuses the loaded
		// textures. The path pads the icon ID to nine digits, e.g. icon ID 1234 gives
		// Menu/Icon/itm000001234.png.
		if (MergeCtx == null) {
			GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(MenuUtil.MEMORY_PIECE_ITEM_ID);	// メモリーピース
			if (item != null) {
				string path = "Menu/Icon/itm" + item.GetIconID().ToString("d9") + ".png";
				MergeCtx = TextureUIHelper.LoadRequestTexture(path);
				TextureUIHelper.CreateRequestNGUIObject(MergeCtx, m_ExchangeIcon, ShaderBank.Find("Unlit/Transparent Colored", false));
			}
		}
		if (TicketMergeCtx == null) {
			GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(MenuUtil.REMAKE_TICKET_ITEM_ID);	// 01_作り直しのチケット
			if (item != null) {
				string path = "Menu/Icon/itm" + item.GetIconID().ToString("d9") + ".png";
				TicketMergeCtx = TextureUIHelper.LoadRequestTexture(path);
				TextureUIHelper.CreateRequestNGUIObject(TicketMergeCtx, m_TicketIcon, ShaderBank.Find("Unlit/Transparent Colored", false));
			}
		}
		if (GrandBossMergeCtx == null) {
			GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(MenuUtil.GRAND_BOSS_COIN_ITEM_ID);	// グランドボスのメモリーピース
			if (item != null) {
				string path = "Menu/Icon/itm" + item.GetIconID().ToString("d9") + ".png";
				GrandBossMergeCtx = TextureUIHelper.LoadRequestTexture(path);
			}
			TextureUIHelper.CreateRequestNGUIObject(GrandBossMergeCtx, m_GrandBossIcon, ShaderBank.Find("Unlit/Transparent Colored", false));
		}
		// The Ex contexts load the same two items again but bind them to separate icon objects.
		if (ExMergeCtx == null) {
			GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(MenuUtil.MEMORY_PIECE_ITEM_ID);	// メモリーピース
			if (item != null) {
				string path = "Menu/Icon/itm" + item.GetIconID().ToString("d9") + ".png";
				ExMergeCtx = TextureUIHelper.LoadRequestTexture(path);
				TextureUIHelper.CreateRequestNGUIObject(ExMergeCtx, m_ExExchangeIcon, ShaderBank.Find("Unlit/Transparent Colored", false));
			}
		}
		if (ExGrandBossMergeCtx == null) {
			GDSItemConfig.BaseInfo item = GameDataManager.ItemConfig.SearchAll(MenuUtil.GRAND_BOSS_COIN_ITEM_ID);	// グランドボスのメモリーピース
			if (item != null) {
				string path = "Menu/Icon/itm" + item.GetIconID().ToString("d9") + ".png";
				ExGrandBossMergeCtx = TextureUIHelper.LoadRequestTexture(path);
				TextureUIHelper.CreateRequestNGUIObject(ExGrandBossMergeCtx, m_ExGrandBossIcon, ShaderBank.Find("Unlit/Transparent Colored", false));
			}
		}
		// The NPC is active only while its name, face texture and talk window are set up, then
		// hidden until OnBuildEnd shows it.
		m_Npc.gameObject.SetActive(true);
		if (m_bNpcSetup == false) {
			m_Npc.NPC.EnableCharaShadow = true;
			GDSCharaConfig.CharaBase charaBase = GameDataManager.CharaConfig.SearchCharaBase(MenuUtil.MISAKI_CHARA_ID);
			// A missing chara base leaves m_Ctx null, which IsBuildBusy then ignores.
			if (null != charaBase) {
				m_Npc.NPC.SetupName(charaBase.GetName(), m_SkipFont);
				m_Ctx = TextureUIHelper.LoadRequestTexture(charaBase.GetSpritePath(GDSCharaConfig.CHARA_FACE.NORMAL));
			}
			m_Npc.SetupWindow(MenuCommonTalkWindow.WindowType.Normal,
			                  MenuCommonTalkWindow.Direct.Left,
			                  GameDataManager.SearchSystemTextString(GetCharaTalkId()),
			                  m_SkipFont, false);
		}
		m_Npc.gameObject.SetActive(false);
		// Shows the money cost of the normal remake option, the same value checked in
		// OnCharamakeTopSelectNormalClick.
		m_StyleChangeMoneyNum.text = GameDataManager.OutSideParam.Param.style_change_money.ToString();
	}

	/// <summary>
	/// Returns true only when a context exists and is neither Usable nor Loading; a null
	/// context never holds the build back.
	/// </summary>
	protected override bool IsBuildBusy()
	{
		// 通常商店
		if (MergeCtx != null) {
			if ((MergeCtx.status != TextureUISystem.Status.Usable) && (MergeCtx.status != TextureUISystem.Status.Loading)) {
				return true;
			}
		}
		if (TicketMergeCtx != null) {
			if ((TicketMergeCtx.status != TextureUISystem.Status.Usable) && (TicketMergeCtx.status != TextureUISystem.Status.Loading)) {
				return true;
			}
		}
		if (GrandBossMergeCtx != null) {
			if ((GrandBossMergeCtx.status != TextureUISystem.Status.Usable) && (GrandBossMergeCtx.status != TextureUISystem.Status.Loading)) {
				return true;
			}
		}
		if (m_Ctx != null) {
			if ((m_Ctx.status != TextureUISystem.Status.Usable) && (m_Ctx.status != TextureUISystem.Status.Loading)) {
				return true;
			}
		}
		// 特殊商店
		if (ExMergeCtx != null) {
			if ((ExMergeCtx.status != TextureUISystem.Status.Usable) && (ExMergeCtx.status != TextureUISystem.Status.Loading)) {
				return true;
			}
		}
		if (ExGrandBossMergeCtx != null) {
			if ((ExGrandBossMergeCtx.status != TextureUISystem.Status.Usable) && (ExGrandBossMergeCtx.status != TextureUISystem.Status.Loading)) {
				return true;
			}
		}
		return false;
	}

	protected override void OnBuildEnd()
	{
		m_Npc.gameObject.SetActive(true);
		// The shadow offset and face icon are applied only on the first build; setting m_bNpcSetup
		// also suppresses the NPC setup in OnBuildBegin from then on.
		if ( m_bNpcSetup == false)	{
			m_Npc.NPC.CharaShadowOffset = new Vector3( 6.0f, -6.0f);
			m_Npc.CreateCharaIcon(m_Ctx);
			m_bNpcSetup = true;
		}
	}

	protected override void SetButtonState()
	{
		// Counts are read from the inventory, clamped to STOCK_NUM_MAX and written to the Ex
		// labels.
		uint item_exchange_num = PlayDataManager.InventoryStatus.GetItemNum(MenuUtil.MEMORY_PIECE_ITEM_ID);
		uint item_grand_boss_num = PlayDataManager.InventoryStatus.GetItemNum(MenuUtil.GRAND_BOSS_COIN_ITEM_ID);

		if (item_exchange_num > STOCK_NUM_MAX) {
			item_exchange_num = STOCK_NUM_MAX;
		}
		if (item_grand_boss_num > STOCK_NUM_MAX) {
			item_grand_boss_num = STOCK_NUM_MAX;
		}

		m_ExExchangeNum.text = item_exchange_num.ToString();
		m_ExGrandBossNum.text = item_grand_boss_num.ToString();

		// Each flag unlocks one select button: a cleared flag dims button i and shows lock icon i.
		// Buttons and lock icons are indexed 0 to 4 in step, so both arrays need at least five
		// entries.
		bool local_flag0 = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_TOWN_SPOT_ENABLE_1010205_SHOP);
		bool local_flag1 = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_TOWN_SPOT_ENABLE_1010205_SHOP);
		bool local_flag2 = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_TOWN_SPOT_ENABLE_1010205_03);
		bool local_flag3 = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_TOWN_SPOT_ENABLE_1010205_04);
		bool local_flag4 = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_TOWN_SPOT_ENABLE_1010205_05);
		MenuUtil.SetLightDown(m_SelectButtons[0].gameObject, !local_flag0);
		MenuUtil.SetLightDown(m_SelectButtons[1].gameObject, !local_flag1);
		MenuUtil.SetLightDown(m_SelectButtons[2].gameObject, !local_flag2);
		MenuUtil.SetLightDown(m_SelectButtons[3].gameObject, !local_flag3);
		MenuUtil.SetLightDown(m_SelectButtons[4].gameObject, !local_flag4);

		m_LockIcon[0].gameObject.SetActive(!local_flag0);
		m_LockIcon[1].gameObject.SetActive(!local_flag1);
		m_LockIcon[2].gameObject.SetActive(!local_flag2);
		m_LockIcon[3].gameObject.SetActive(!local_flag3);
		m_LockIcon[4].gameObject.SetActive(!local_flag4);

		m_BackPanel.SetActive(true);
		m_Npc.gameObject.SetActive(true);
		m_Npc.ShowWindow(true, false);
	}

	protected override void OnSelectEndBegin()
	{
		// Hides the NPC as closing begins; OnSelectEnd then hides the back panel and re-enables UI
		// input after the base close.
		m_Npc.gameObject.SetActive(false);
	}

	protected override void OnSelectEnd()
	{
		base.OnSelectEnd();
		m_BackPanel.SetActive(false);
		GameManager.EnableUIControl();
	}

	protected override void SetupMenuBag(MenuBug _bag)
	{
		// Allows only the back action, with the cancel sprite and back sound, and fades the menu
		// bar in over 0.3 seconds.
		_bag.EnableSetting = MenuBug.EnableMenu.Back;
		_bag.BackSpriteName = "cansel";
		_bag.BackSEId = MenuBug.SE_BACK_ID;
		_bag.FadeIn(0.3f, null);
	}

	/// <summary>
	/// 戻るボタン
	/// </summary>
	public override void OnBackButtonClick()
	{
		SoundUtil.PlaySE("se_sys_can");
		base.OnBackButtonClick();
	}

	// ----------------------------------------------
	// キャラメイク選択

	public void RunCharamakeSelectBegin()
	{
		// BEGIN is set first so the selection clicks are ignored until PlayCharamakeSelectBegin
		// reaches LOOP.
		m_CharamakeTopMode = CHARAMAKE_TOP_MODE.BEGIN;

		m_SELECT.gameObject.SetActive(false);
		// The menu bar found in the scene is hidden and kept in m_MenuBug so
		// PlayCharamakeSelectEnd can show it again; it may be null.
		MenuBug bug = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (bug != null) {
			bug.gameObject.SetActive(false);
		}
		m_MenuBug = bug;

		m_RemakeWindow.SetActive(true);

		// Input stays disabled until the opening coroutine enables it.
		GameManager.DisableUIControl();
		m_coroutiner.Start(PlayCharamakeSelectBegin());
	}

	public IEnumerator PlayCharamakeSelectBegin()
	{
		// Swaps the NPC line to the selection prompt; PlayCharamakeSelectEnd restores the top line
		// from GetCharaTalkId.
		m_Npc.SetupWindow(MenuCommonTalkWindow.WindowType.Normal,
		                  MenuCommonTalkWindow.Direct.Left,
		                  GameDataManager.SearchSystemTextString("memory_dome_misaki_talk_figure"),
		                  m_SkipFont, false);
		m_Npc.ShowWindow(true, false);

		MenuUtil.ButtonFade(m_RemakeCancelButton, true, 0.1f);
		if (m_bPlayAnimation == false) {
			yield return m_coroutiner.StartChild( MenuUtil.PlayCommonAnimation( m_RemakeNull, 0), null);
			m_bPlayAnimation = true;
		} else {
			yield return m_coroutiner.StartChild( MenuUtil.RefleshCommonAnimation( m_RemakeNull, 0), null);
		}
		// Waits for the cancel button fade as well as the window animation before enabling input
		// and entering LOOP.
		while (MenuUtil.IsButtonFade(m_RemakeCancelButton)) {
			yield return null;
		}

		GameManager.EnableUIControl();

		m_CharamakeTopMode = CHARAMAKE_TOP_MODE.LOOP;
	}

	public void RunCharamakeSelectEnd()
	{
		// Leaving LOOP first blocks further selection clicks while the close animation runs.
		m_CharamakeTopMode = CHARAMAKE_TOP_MODE.END;
		GameManager.DisableUIControl();
		m_coroutiner.Start(PlayCharamakeSelectEnd());
	}

	public IEnumerator PlayCharamakeSelectEnd()
	{
		// Fades the cancel button out and plays animation 1 on the window, then closes the window
		// and restores the select panel, menu bar and top NPC line.
		MenuUtil.ButtonFade(m_RemakeCancelButton, false, 0.1f);

		yield return m_coroutiner.StartChild( MenuUtil.RefleshCommonAnimation( m_RemakeNull, 1), null);
		
		while (MenuUtil.IsButtonFade(m_RemakeCancelButton)) {
			yield return null;
		}

		GameManager.EnableUIControl();

		m_RemakeWindow.SetActive(false);

		m_SELECT.gameObject.SetActive(true);
		if (m_MenuBug != null) {
			m_MenuBug.gameObject.SetActive(true);
		}

		m_Npc.SetupWindow(MenuCommonTalkWindow.WindowType.Normal,
		                  MenuCommonTalkWindow.Direct.Left,
		                  GameDataManager.SearchSystemTextString(GetCharaTalkId()),
		                  m_SkipFont, false);
		m_Npc.ShowWindow(true, false);
		
		// The window is closed, so no selection click is accepted until RunCharamakeSelectBegin
		// opens it again.
		m_CharamakeTopMode = CHARAMAKE_TOP_MODE.NONE;
	}
	
	private void RunWarning(string id_str)
	{
		// WARNING blocks the selection clicks while the window is shown; PlayWarning returns the
		// mode to LOOP when it closes.
		m_CharamakeTopMode = CHARAMAKE_TOP_MODE.WARNING;
		
		m_coroutiner.Start(PlayWarning(id_str));
	}

	private IEnumerator PlayWarning(string id_str)
	{
		// The window prefab is loaded, instantiated, shown until touched, then destroyed and its
		// resource removed, so each warning loads it again.
		MenuResourceManager.LoadResource(RES_NAME_TOUCH_WAIT_WIN);
		while(MenuResourceManager.IsLoadedResource(RES_NAME_TOUCH_WAIT_WIN) == false)
		{
			yield return null;
		}
		GameObject	obj = MenuResourceManager.CreateGameObject(RES_NAME_TOUCH_WAIT_WIN);
		if( obj != null)
		{
			MenuTouchWaitWindow	touchWaitWindow = obj.GetComponent<MenuTouchWaitWindow>();
			if( touchWaitWindow != null)
			{
				// パラメータ設定.
				touchWaitWindow.ResetParam();
				touchWaitWindow.IsAutoResize = true;
				touchWaitWindow.IsUseDark = true;
				touchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString(id_str);
				
				// 表示.
				yield return m_coroutiner.StartChild(touchWaitWindow.Show(), null);
			}
			
			// Destroyed even when the component is missing, so the object never outlives the
			// warning.
			DestroyImmediate(obj);
		}
		MenuResourceManager.RemoveResource(RES_NAME_TOUCH_WAIT_WIN);
		
		m_CharamakeTopMode = CHARAMAKE_TOP_MODE.LOOP;
	}

	private void OnCharamakeTopSelectNormalClick()
	{
		if (m_CharamakeTopMode != CHARAMAKE_TOP_MODE.LOOP) {
			return;
		}

		// The normal remake needs at least style_change_money; e.g. with 500 required and 499
		// held, the no-money warning shows and no scene change is requested.
		if (PlayDataManager.PlayerData.Money < GameDataManager.OutSideParam.Param.style_change_money) {
			RunWarning("memory_dome_figure_no_money");
			return;
		}
		ChangeCharamakeScene(CharaMakeLogic.Mode.MemoryDome);
	}

	private void OnCharamakeTopSelectFullClick()
	{
		if (m_CharamakeTopMode != CHARAMAKE_TOP_MODE.LOOP) {
			return;
		}

		// The full remake needs at least one of this item in the inventory; otherwise the no-item
		// warning shows.
		if (PlayDataManager.InventoryStatus.GetItemNum(61800011) < 1) {
			RunWarning("memory_dome_figure_no_item");
			return;
		}
		ChangeCharamakeScene(CharaMakeLogic.Mode.Remake);
	}

	private void OnCharamakeTopSelectCancelClick()
	{
		if (m_CharamakeTopMode != CHARAMAKE_TOP_MODE.LOOP) {
			return;
		}

		RunCharamakeSelectEnd();
	}

	protected override void OnAfterPrevCtrl()
	{
		// Called by the base class after its previous control step; re-enables UI input.
		GameManager.EnableUIControl();
	}

	private string GetCharaTalkId()
	{
		// Uses the same flag that unlocks select button 4; once it is set, the grand boss line
		// replaces the default top line.
		bool flag = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_TOWN_SPOT_ENABLE_1010205_05);
		if (flag) {
			return "memory_dome_misaki_talk_top_grand_boss";
		}
		return "memory_dome_misaki_talk_top";
	}

	// --------------------------------------------------------------------
	/// <summary>
	/// 上おしらせのテキストをプッシュ
	/// </summary>
	protected override void PushNoticeBaseText()
	{
		// Paired with PopNoticeBaseText, which pops the text pushed here.
		NoticeBanner.PushBaseText(NoticeBanner.MsgType.SHOP_HOME);
	}

	/// <summary>
	/// 上おしらせのテキストをポップ
	/// </summary>
	protected override void PopNoticeBaseText()
	{
		NoticeBanner.PopBaseText();
	}

	// --------------------------------------------------------------------
	/// <summary>
	/// 下おしらせのテキストをプッシュ
	/// </summary>
	protected override void PushShopNoticeBaseText(uint _shop_number)
	{
		// Both shop numbers of this class share the SHOP_DEFAULT_6 text; any other number falls
		// back to SHOP_DEFAULT_1.
		switch (_shop_number) {
		case MEMORY_PIECE_SHOP_NUMBER:
		case GRAND_BOSS_SHOP_NUMBER:
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.SHOP_DEFAULT_6);
			break;
		default:
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.SHOP_DEFAULT_1);
			break;
		}
	}

	/// <summary>
	/// 下おしらせのテキストをポップ
	/// </summary>
	protected override void PopShopNoticeBaseText()
	{
		// Pops the text pushed by PushShopNoticeBaseText.
		NoticeBanner.PopBaseText();
	}
}
