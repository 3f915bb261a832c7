/*
 * Runs a TownShop as an exchange counter configured by a PARAM of shop, item, character and two
 * text ids. OnBuildBegin loads the exchanged item's icon and the NPC face texture, and sets up the
 * NPC's name, shadow and speech window until the first OnBuildEnd has run. IsBuildBusy reports
 * busy while either texture is still loading. OnBuildEnd shows the NPC and, the first time,
 * creates its face icon from the loaded texture. Both texture contexts are released in OnDestroy.
 * The exchange button starts the shop coroutine in buy mode, and ending selection or going back
 * re-enables UI control.
 */
using System;
using UnityEngine;

/// <summary>
/// 交換所
/// </summary>
public class TownExchangeShop : TownShop
{
	public class PARAM
	{
		public uint shop_id;
		public uint item_id;
		public uint chara_id;
		public string chara_talk_id;
		public string exchange_title_id;
	}

	public enum TOWN_EXCHANGE_SHOP_MODE
	{
		TOP = 0,
		EXCHANGE,
		SELL,
	}

	const string RES_NAME_TOUCH_WAIT_WIN = "TouchWaitWindow";

	//-----------------------------------------------
	[SerializeField]
	UnityEngine.GameObject m_ExchangeIcon;
	[SerializeField]
	private MenuCommonTalkNPC m_Npc;
	[SerializeField]
	private UIFont m_SkipFont;
	[SerializeField]
	private UISprite[] m_LockIcon;
	[SerializeField]
	private UILabelGradation m_ExchangeLabel;
	[SerializeField]
	UISprite m_Background;

	public UISprite Background { get { return m_Background; } }

	/// <summary>
	/// Item icon texture request. It is created in OnBuildBegin only while null, so once loaded it
	/// is reused by later builds, and it is released in OnDestroy.
	/// </summary>
	public TexUICtx MergeCtx { get; set; }
	/// <summary>
	/// NPC face texture request, loaded in OnBuildBegin and handed to the NPC in OnBuildEnd.
	/// </summary>
	TexUICtx m_Ctx;

	/// <summary>
	/// Set only at the end of OnBuildEnd's first run. Until then, each OnBuildBegin repeats the
	/// name, shadow, face load and speech window setup.
	/// </summary>
	bool m_bNpcSetup;

	PARAM m_Param = new PARAM();
	/// <summary>
	/// Replaceable as a whole; a fresh PARAM has shop_id 0, which makes GetShopId fall back to the
	/// map table.
	/// </summary>
	public PARAM Param {
		get { return m_Param; }
		set { m_Param = value; }
	}

	void Awake()
	{
		m_bNpcSetup = false;
	}

	void OnDestroy()
	{
		if (MergeCtx != null) {
			TextureUIHelper.UnloadRequestTexture(MergeCtx);
			MergeCtx = null;
		}
		if (m_Ctx != null)
		{
			TextureUIHelper.UnloadRequestTexture(m_Ctx);
			m_Ctx = null;
		}
	}

	/// <summary>
	/// 交換
	/// </summary>
	void OnExchangeClick()
	{
		// The mode field is set before the coroutine starts, and the default shop number is
		// passed.
		m_Mode = TOWN_SHOP_MODE.TOWN_SHOP_MODE_BUY;
		m_coroutiner.Start( PlayShop(ShopScript.SHOP_MODE.BUY, DEFAULT_SHOP_NUMBER) );
	}

	/// <summary>
	/// 製作開始
	/// </summary>
	protected override void OnBuildBegin()
	{
		if (MergeCtx == null) {
			// An item id that is not found loads no icon and leaves MergeCtx null, so the next
			// build tries again.
			GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll(Param.item_id);
			if (info != null) {
				// {0:d9} zero-pads the icon id to nine digits; icon id 123 gives
				// "Menu/Icon/itm000000123.png".
				System.String itemFile = String.Format("Menu/Icon/itm{0:d9}.png", info.GetIconID() );
				MergeCtx = TextureUIHelper.LoadRequestTexture(itemFile);
				TextureUIHelper.CreateRequestNGUIObject(MergeCtx, m_ExchangeIcon, ShaderBank.Find("Unlit/Transparent Colored"));
			}
		}
		// NPCを生成するので表示状態
		m_Npc.gameObject.SetActive(true);
		//NPCセットアップ
		if (!m_bNpcSetup)
		{
			//影ON
			m_Npc.NPC.EnableCharaShadow = true;

			// An unknown chara_id leaves m_Ctx unset, and IsBuildBusy skips a null context.
			GDSCharaConfig.CharaBase info = GameDataManager.CharaConfig.SearchCharaBase(Param.chara_id);
			if (info != null)
			{
				m_Npc.NPC.SetupName(info.GetName(), m_SkipFont);
				m_Ctx = TextureUIHelper.LoadRequestTexture(info.GetSpritePath(GDSCharaConfig.CHARA_FACE.NORMAL));
			}
				
			//ふきだし準備
			m_Npc.SetupWindow(MenuCommonTalkWindow.WindowType.Normal, 
							MenuCommonTalkWindow.Direct.Left, 
			                  GameDataManager.SearchSystemTextString(Param.chara_talk_id),
			                  m_SkipFont);
		}

		// npcは一旦消しておく
		m_Npc.gameObject.SetActive(false);
		// テキスト流し込み
		m_ExchangeLabel.text = GameDataManager.SearchSystemTextString(Param.exchange_title_id);
	}
	/// <summary>
	/// 製造中かどうか
	/// </summary>
	/// <returns></returns>
	protected override bool IsBuildBusy()
	{
		// A context counts as busy only while its status is neither Usable nor Empty; a null
		// context never keeps the build busy.
		if ( MergeCtx != null && 
		     MergeCtx.status != TextureUISystem.Status.Usable &&
		     MergeCtx.status != TextureUISystem.Status.Empty)
		{
			return true;
		}
		if( m_Ctx != null && 
		   m_Ctx.status != TextureUISystem.Status.Usable &&
		   m_Ctx.status != TextureUISystem.Status.Empty)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// 製造終了
	/// </summary>
	protected override void OnBuildEnd()
	{
		//表示状態へ
		m_Npc.gameObject.SetActive(true);

		//NPCセットアップ
		if (!m_bNpcSetup)
		{
			// 影のオフセット
			m_Npc.NPC.CharaShadowOffset = new Vector3(6, -6);

			// Uses the face texture loaded in OnBuildBegin, which stays null if the character id
			// was not found.
			m_Npc.CreateCharaIcon(m_Ctx);
			// From here on, builds only toggle the NPC's visibility.
			m_bNpcSetup = true;
		}
	}

	/// <summary>
	/// ボタンの状態を取得
	/// </summary>
	protected override void SetButtonState()
	{
		//ロック系
		m_LockIcon[0].gameObject.SetActive(false);
		// m_LockIcon needs at least two entries; both lock icons are hidden.
		m_LockIcon[1].gameObject.SetActive(false);
		//NPC表示
		m_Npc.gameObject.SetActive(true);
		m_Npc.ShowWindow(true, false, true, false);
	}

	/// <summary>
	/// 選択終了開始
	/// </summary>
	protected override void OnSelectEndBegin()
	{
		//NPC非表示
		m_Npc.gameObject.SetActive(false);
	}
	/// <summary>
	/// 選択終了
	/// </summary>
	protected override void OnSelectEnd()
	{
		// Base handling runs first, then UI control is re-enabled.
		base.OnSelectEnd();
		//シーン操作解除
		GameManager.EnableUIControl();
	}

    protected override void SetupMenuBag(MenuBug _bag)
    {
        base.SetupMenuBag(_bag);
    }

    public override void OnBackButtonClick()
    {
        // The cancel sound plays before the base back handling.
        SoundUtil.PlaySE("se_sys_can");
        base.OnBackButtonClick();
    }

	/// <summary>
	/// 前画面ボタンクリック
	/// 親のUIOFF前に呼ばれる
	/// </summary>
	protected override void OnAfterPrevCtrl()
	{
		//シーン操作解除
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// A nonzero Param.shop_id overrides the map lookup. For example, shop_id 5 returns 5 for any
	/// map, while 0 returns GDSShopConfig.GetShopId(_map_id, _shop_number).
	/// </summary>
	public override uint GetShopId(uint _map_id, uint _shop_number = 0)
	{
		if (Param.shop_id != 0) {
			return Param.shop_id;
		}
		return GDSShopConfig.GetShopId(_map_id, _shop_number);
	}
}
