/*
 * Runs the top menu screen. A Start coroutine first sets which buttons are enabled from MenuBug
 * flags and play data. It then fills the invitation code, the item-full marker and the ball
 * sprites, and waits for any pending news check. It also waits for the guild background atlas and
 * the princess icon before fading in. Button handlers pick a submenu by GameObject name and run it
 * through BugMenu, open a web view of a given type, or ask for confirmation before saving and
 * loading the title scene. While m_is_running_webview is set, the submenu, end and title handlers
 * do nothing.
 */
using System;
using UnityEngine;

public class TopScript : MainMenuBase
{
	private const string BASE_PATH = "Menu/Image/";

	private const string ICON_PATH = "Menu/PrincessIcon/";

	private const string MENU_RES_WEBVIEW = "WebView";

	private const uint ITEM_PRI_BOLL_ID = 60400011u;

	private const string COLLABO_PATH = "Menu/Image/Update/";

	private const string YN_WIN_NAME = "YesNoWindow";

	private const string BACKTO_TITLE_TEXT = "top_backto_title_confirm";

	[SerializeField]
	private GameObject m_Root;

	[SerializeField]
	private UILabelGradation m_UserNameLabel;

	[SerializeField]
	private UILabelGradation m_GroupNameLabel;

	/// <summary>
	/// Start indexes this array directly from 0 to 11, so it must hold at least twelve entries in a
	/// fixed order.
	/// </summary>
	[SerializeField]
	private TopScript.Button[] m_Buttons;

	/// <summary>
	/// Only the first N sprites are activated, where N is the held count of ITEM_PRI_BOLL_ID capped
	/// at the array length.
	/// </summary>
	[SerializeField]
	private UISprite[] m_SpriteBalls = new UISprite[0];

	[SerializeField]
	private UISprite m_SpriteBg;

	[SerializeField]
	private UISprite m_SpriteEmblem;

	[SerializeField]
	private UISprite m_SpriteHolder;

	[SerializeField]
	private UISprite m_SpriteTop;

	[SerializeField]
	private UISprite m_SpritePriInfo;

	[SerializeField]
	private UITexture m_SpritePrincess;

	[SerializeField]
	private GameObject m_PrincessCare;

	[SerializeField]
	private MenuCommonButton m_ButtonPrincess;

	[SerializeField]
	private GameObject m_ItemFull;

	[SerializeField]
	private UIPanel m_MainPanel;

	[SerializeField]
	private UIPanel m_BackPanel;

	[SerializeField]
	private GameObject m_CodeNode;

	[SerializeField]
	private UILabelGradation[] m_CodeList;

	[SerializeField]
	private UISprite m_LetterInfo;

	[SerializeField]
	private UISprite m_FriendInfo;

	private MenuWebViewScript m_WebView;

	/// <summary>
	/// Set only when Start turned the notice check off, so OnDestroy can turn it back on if the
	/// object dies while Start is still waiting.
	/// </summary>
	private bool m_disalbe_notice_check;

	/// <summary>
	/// Set as soon as a web view is requested and cleared by the web view's close callback. It
	/// blocks double taps during the resource load, before m_WebView is assigned.
	/// </summary>
	private bool m_is_running_webview;

	private void Awake()
	{
	}

	private void OnDestroy()
	{
		// Start's coroutine stops with the object, so without this the notice check would stay
		// disabled if destruction happens mid-wait.
		if (this.m_disalbe_notice_check)
		{
			NoticeCheck.EnableCheck();
			this.m_disalbe_notice_check = false;
		}
	}

	private System.Collections.IEnumerator Start()
	{
		this.SetButtonEnable(this.m_Buttons[0], MenuBug.IsEnableButtonFlag(this.m_Buttons[0].m_buttonType));
		this.SetButtonEnable(this.m_Buttons[1], MenuBug.IsEnableButtonFlag(this.m_Buttons[1].m_buttonType));
		// Buttons 2 and 4 are also disabled during the prologue, on top of their MenuBug flag.
		this.SetButtonEnable(this.m_Buttons[2], MenuBug.IsEnableButtonFlag(this.m_Buttons[2].m_buttonType) && !PlayDataManager.IsPrologeFlg);
		this.SetButtonEnable(this.m_Buttons[3], MenuBug.IsEnableButtonFlag(this.m_Buttons[3].m_buttonType));
		this.SetButtonEnable(this.m_Buttons[4], MenuBug.IsEnableButtonFlag(this.m_Buttons[4].m_buttonType) && !PlayDataManager.IsPrologeFlg);
		this.SetButtonEnable(this.m_Buttons[5], MenuBug.IsEnableButtonFlag(this.m_Buttons[5].m_buttonType));
		this.SetButtonEnable(this.m_Buttons[6], MenuBug.IsEnableButtonFlag(this.m_Buttons[6].m_buttonType));
		this.SetButtonEnable(this.m_Buttons[7], MenuBug.IsEnableButtonFlag(this.m_Buttons[7].m_buttonType));
		this.SetButtonEnable(this.m_Buttons[8], MenuBug.IsEnableButtonFlag(this.m_Buttons[8].m_buttonType));
		this.SetButtonEnable(this.m_Buttons[9], MenuBug.IsEnableButtonFlag(this.m_Buttons[9].m_buttonType));
		// Button 10 ignores MenuBug and follows the local "unlock_sys_lot" flag. Button 11 is
		// always enabled here.
		this.SetButtonEnable(this.m_Buttons[10], PlayDataManager.FlagStatus.GetLocalBitFlag("unlock_sys_lot", false));
		this.SetButtonEnable(this.m_Buttons[11], true);
		// In non-release builds buttons 6 to 9 and 11 are hidden entirely rather than just greyed
		// out.
		if (!libgss.Network.instance.isRelease)
		{
			this.SetButtonActive(this.m_Buttons[6], false);
			this.SetButtonActive(this.m_Buttons[7], false);
			this.SetButtonActive(this.m_Buttons[8], false);
			this.SetButtonActive(this.m_Buttons[9], false);
			this.SetButtonActive(this.m_Buttons[11], false);
		}
		if (PlayDataManager.IsPrologeFlg)
		{
			this.m_CodeNode.SetActive(false);
		}
		if (this.m_ButtonPrincess != null)
		{
			// The princess button only takes clicks when a princess id is set. Zero means none.
			this.m_ButtonPrincess.collider.enabled = (PlayDataManager.PlayerData.PrincessID != 0u);
		}
		string inv_code = PlayDataManager.PlayerData.InvitationCode;
		// Splits the code into three groups of three. For example, "ABCDEFGHI" gives ABC, DEF and
		// GHI. A 7-character code fills the first two groups, and the third shows "xxx".
		this.m_CodeList[0].text = ((inv_code.Length >= 3) ? inv_code.Substring(0, 3) : "xxx");
		this.m_CodeList[1].text = ((inv_code.Length >= 6) ? inv_code.Substring(3, 3) : "xxx");
		this.m_CodeList[2].text = ((inv_code.Length >= 9) ? inv_code.Substring(6, 3) : "xxx");
		GDSText text = GameDataManager.SystemText;
		GDDInventoryStatus inv = PlayDataManager.InventoryStatus;
		GDSPrincessConfig.Data princess = GameDataManager.PrincessConfig.SearchData(PlayDataManager.PlayerData.PrincessID);
		GDDPlayerData.PrincessStatus princess_status = PlayDataManager.PlayerData.GetPrincessStatus(0u);
		// The marker shows when any OVER_ category holds at least one item, or when MenuUtil
		// reports the inventory as full.
		if (inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_RECOVER) > 0 || inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_WEAPON) > 0 || inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_ARMOR) > 0 || inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_MATERIAL) > 0 || MenuUtil.IsItemFull())
		{
			this.m_ItemFull.SetActive(true);
		}
		GDSGuildConfig.GuildInfo guild = GameDataManager.GuildConfig.SearchGuild(PlayDataManager.PlayerData.PlayerStatus.CurGuildID);
		// Falls back to the first guild (UNIT) when the current guild id has no entry, so guild is never null
		// below.
		if (guild == null)
		{
			guild = GameDataManager.GuildConfig.SearchGuild(GameDataCommon.GUILD.UNIT);
		}
		// parts_no is zero-padded to two digits, so parts_no 3 requests AtlasImage_TopBG03.prefab.
		// Both loads start here and are awaited later, so they run while the rest of the setup
		// continues.
		int hdl_bg = AssetLoader.LoadRequest("Menu/Image/AtlasImage_TopBG" + guild.parts_no.ToString("d2") + ".prefab", null, 10);
		Texture2D tex_pri = null;
		// Stays -1 when there is no princess. The wait below is also skipped in that case, so this
		// handle is never queried.
		int hdl_pri = -1;
		if (princess != null)
		{
			hdl_pri = AssetLoader.LoadRequest("Menu/PrincessIcon/" + princess.icon_id + ".png", null, 10);
		}
		UITexture collab_ui_tex = this.m_Buttons[9].m_button.GetComponentInChildren<UITexture>();
		if (collab_ui_tex != null)
		{
			collab_ui_tex.mainTexture = MenuUtil.SyncLoadImageFromUpdate("collabo.png");
		}
		uint pri_boll_num = inv.GetItemNum(ITEM_PRI_BOLL_ID);
		int i;
		// Example: with 5 ball sprites and 3 items held, sprites 0 to 2 are activated. The rest
		// keep their state from the scene.
		for (i = 0; i < Mathf.Min(pri_boll_num, this.m_SpriteBalls.Length); i++)
		{
			this.m_SpriteBalls[i].gameObject.SetActive(true);
		}
		this.m_UserNameLabel.text = PlayDataManager.PlayerData.PlayerStatus.Name;
		this.m_GroupNameLabel.text = string.Format(text.SearchTextString("top_group_name"), guild.GetName());
		// The label text and, later, its colour are still set while it is hidden.
		this.m_GroupNameLabel.gameObject.SetActive(false);
		MenuMainStatus.EnableMenu();
		// Runs only on the first visit while done_sync_letter_main_menu is false. Later visits
		// skip straight to the badges.
		if (!PlayDataManager.done_sync_letter_main_menu)
		{
			NoticeCheck.DisableCheck();
			this.m_disalbe_notice_check = true;
			if (!NoticeCheck.IsChecking())
			{
				// Two frames pass after the request before the loop below starts polling
				// IsChecking.
				NoticeCheck.RequestImmidiate(NoticeCheck.CHECK_MASK.NEWS);
				yield return null;
				yield return null;
			}
			while (NoticeCheck.IsChecking())
			{
				yield return null;
			}
			PlayDataManager.done_sync_letter_main_menu = true;
			// Clears the flag right away, so OnDestroy does not re-enable the check a second time.
			if (this.m_disalbe_notice_check)
			{
				NoticeCheck.EnableCheck();
				this.m_disalbe_notice_check = false;
			}
		}
		this.UpdateLetterInfo();
		this.UpdateFriendInfo();
		while (!AssetLoader.IsDone(hdl_bg))
		{
			yield return null;
		}
		UIAtlas atlas_bg = null;
		if (AssetLoader.GetAsset<GameObject>(hdl_bg) != null)
		{
			atlas_bg = AssetLoader.GetAsset<GameObject>(hdl_bg).GetComponent<UIAtlas>();
		}
		// The atlas component is taken out before the handle is deleted. Later code uses only
		// atlas_bg.
		AssetLoader.Delete(hdl_bg);
		if (princess != null)
		{
			while (!AssetLoader.IsDone(hdl_pri))
			{
				yield return null;
			}
			if (AssetLoader.GetAsset<Texture2D>(hdl_pri) != null)
			{
				tex_pri = AssetLoader.GetAsset<Texture2D>(hdl_pri);
			}
			AssetLoader.Delete(hdl_pri);
		}
		string sprite_bg = "bg" + guild.parts_no.ToString("d2");
		// Each of the four sprites is applied only if the atlas holds a sprite with that prefixed
		// name, such as "bg03". Otherwise the sprite keeps its existing setup and stays as it is
		// in the scene.
		if (atlas_bg != null && atlas_bg.GetSprite(sprite_bg) != null)
		{
			this.m_SpriteBg.atlas = atlas_bg;
			this.m_SpriteBg.spriteName = sprite_bg;
			this.m_SpriteBg.gameObject.SetActive(true);
		}
		string sprite_emblem = "emblem" + guild.parts_no.ToString("d2");
		if (atlas_bg != null && atlas_bg.GetSprite(sprite_emblem) != null)
		{
			this.m_SpriteEmblem.atlas = atlas_bg;
			this.m_SpriteEmblem.spriteName = sprite_emblem;
			this.m_SpriteEmblem.gameObject.SetActive(true);
		}
		string sprite_top = "top" + guild.parts_no.ToString("d2");
		if (atlas_bg != null && atlas_bg.GetSprite(sprite_top) != null)
		{
			this.m_SpriteTop.atlas = atlas_bg;
			this.m_SpriteTop.spriteName = sprite_top;
			this.m_SpriteTop.gameObject.SetActive(true);
		}
		string sprite_holder = "holder" + guild.parts_no.ToString("d2");
		if (atlas_bg != null && atlas_bg.GetSprite(sprite_holder) != null)
		{
			this.m_SpriteHolder.atlas = atlas_bg;
			this.m_SpriteHolder.spriteName = sprite_holder;
			this.m_SpriteHolder.gameObject.SetActive(true);
		}
		if (princess != null)
		{
			this.m_SpritePrincess.mainTexture = tex_pri;
			// The care marker needs both a princess number below 900 and fp at or above MaxFP.
			if (princess.no < 900u && princess_status.fp >= princess_status.MaxFP)
			{
				this.m_PrincessCare.SetActive(true);
			}
		}
		else
		{
			this.m_SpritePrincess.gameObject.SetActive(false);
		}
		if (atlas_bg != null)
		{
			// The atlas object's local position encodes the label colour, one channel per axis
			// divided by 255. A position of (255, 128, 0) gives r=1, g≈0.502, b=0, and alpha stays
			// 1 from white.
			Color color = Color.white;
			color.r = atlas_bg.transform.localPosition.x / 255f;
			color.g = atlas_bg.transform.localPosition.y / 255f;
			color.b = atlas_bg.transform.localPosition.z / 255f;
			this.m_GroupNameLabel.TopColor = color;
			this.m_GroupNameLabel.BottomColor = color;
		}
		yield return base.StartCoroutine(this.FadeIn(true));
		yield break;
	}

	private void UpdateLetterInfo()
	{
		if (this.m_LetterInfo != null)
		{
			// Shows the letter badge when either the player's letter status or LetterUtil reports
			// unread letters.
			Common.Utility.SetActive(this.m_LetterInfo, this.IsCheckLetterNew());
		}
	}

	private bool IsCheckLetterNew()
	{
		return PlayDataManager.LetterStatus.HasNotRead || LetterUtil.HasGDSLetterNotRead();
	}

	private void UpdateFriendInfo()
	{
		if (this.m_FriendInfo != null)
		{
			Common.Utility.SetActive(this.m_FriendInfo, this.IsCheckFriendNew());
		}
	}

	private bool IsCheckFriendNew()
	{
		return PlayDataManager.FriendStatus.HasNewCheck;
	}

	private void Update()
	{
		// The badges are polled every frame, so they follow status changes made while the menu is
		// open.
		this.UpdateLetterInfo();
		this.UpdateFriendInfo();
		this.MainMenuUpdate();
	}

	private void OnEndTopMenu(GameObject _obj)
	{
		// Ignored while a web view is opening or open, like the other navigation handlers.
		if (this.m_is_running_webview)
		{
			return;
		}
		// Pops the banner base text before the main menu ends.
		NoticeBanner.PopBaseText();
		this.EndMainMenu();
	}

	private void OnBackToTitle(GameObject _obj)
	{
		if (this.m_is_running_webview)
		{
			return;
		}
		base.StartCoroutine(this._OnBackToButtonClick());
	}

	private System.Collections.IEnumerator _OnBackToButtonClick()
	{
		// Both locals are captured by the ClickEvent delegate below, which is how the coroutine
		// learns the user's choice.
		bool click = false;
		bool result = false;
		if (!MenuResourceManager.IsLoadedResource("YesNoWindow"))
		{
			yield return null;
		}
		GameObject yn_obj = MenuResourceManager.CreateGameObject("YesNoWindow");
		if (!yn_obj)
		{
			yield break;
		}
		MenuYesNoWindow yn_win = yn_obj.GetComponent<MenuYesNoWindow>();
		if (!yn_win)
		{
			yield break;
		}
		// The window is parented to this menu, then repositioned and resized, and its Yes and No
		// buttons are moved down 49 units.
		yn_obj.transform.parent = base.transform;
		yn_win.ResetParam();
		// The window is set to delete itself, so this coroutine never destroys yn_obj.
		yn_win.IsAutoDelete = true;
		yn_win.Window.transform.localPosition = new Vector3(320f, -530f);
		yn_win.WinSpr.transform.localScale = new Vector3(592f, 260f, 1f);
		yn_win.WinText.transform.localScale = new Vector3(30f, 30f, 1f);
		yn_win.Yes.transform.localPosition -= new Vector3(0f, 49f);
		yn_win.No.transform.localPosition -= new Vector3(0f, 49f);
		string msg_base = GameDataManager.SystemText.SearchTextString("top_backto_title_confirm");
		yn_win.WinText.text = msg_base;
		yn_win.ClickEvent = delegate(bool is_yes)
		{
			click = true;
			result = is_yes;
		};
		yn_win.IsUseBackDark = true;
		base.StartCoroutine(yn_win.ShowWindow());
		while (!click)
		{
			yield return null;
		}
		// A No answer just lets the coroutine end with the menu still active. On Yes, UI input is
		// cut off and the title transition starts only after the window finishes hiding.
		if (result)
		{
			GameManager.DisableUIControl();
			while (yn_win.IsShow)
			{
				yield return null;
			}
			base.StartCoroutine(this.ToTitle());
		}
		yield return null;
	}

	private System.Collections.IEnumerator ToTitle()
	{
		GameManager.DisableUIControl();
		// The fade and the sound stop run at the same time, and the loop waits until both have
		// finished.
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
		SoundManager.StopAll(1f);
		while (MenuFade.IsPlaying() || !SoundManager.IsStopAll())
		{
			yield return null;
		}
		NoticeBanner.PopBaseText();
		// BeginSave and EndSave wrap the save only when saving on sleep is enabled. Inside that,
		// the actual write also depends on MenuBug.IsSaveEnable.
		if (SaveData.IsEnableSaveOnSleep())
		{
			SaveData.BeginSave(false);
			if (MenuBug.IsSaveEnable())
			{
				PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, false);
			}
			SaveData.EndSave(true);
		}
		SaveData.EnableFlush();
		SceneRoot.SetActive(true);
		// The title scene is only reserved, not entered, so the switch happens once SceneManager
		// acts on the reservation.
		SceneManager.ReserveNextScene(new MsSceneState_Title());
		yield break;
	}

	private void OnRunSubMenu(GameObject _obj)
	{
		if (this.m_is_running_webview)
		{
			return;
		}
		MenuBug.Menu menu = MenuBug.Menu.None;
		// The submenu is chosen by the clicked object's name. Unknown names return at once, and no
		// banner text is pushed for them.
		switch (_obj.name)
		{
		case "icon_base1":
			menu = MenuBug.Menu.Item;
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.Item);
			break;
		case "icon_base2":
			menu = MenuBug.Menu.Friend;
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.Friend);
			break;
		case "icon_base3":
			menu = MenuBug.Menu.FairyShop;
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.FairyKingShop);
			break;
		case "icon_base4":
			menu = MenuBug.Menu.Book;
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.FairyKingBook);
			break;
		case "icon_base5":
			menu = MenuBug.Menu.Letter;
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.Letter);
			break;
		case "icon_base6":
			menu = MenuBug.Menu.Settings;
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.Set);
			break;
		case "POS_pri":
		{
			GDSPrincessConfig.Data data = GameDataManager.PrincessConfig.SearchData(PlayDataManager.PlayerData.PrincessID);
			// The princess only opens RoyalRoom when its config entry exists and its number is
			// below 900. Otherwise menu stays None and nothing runs.
			if (data != null && data.no < 900u)
			{
				menu = MenuBug.Menu.RoyalRoom;
				NoticeBanner.PushBaseText(NoticeBanner.MsgType.RoyalRoom);
			}
			break;
		}
		case "ToLot":
			// During a talk event the lottery is blocked, and a lock message is shown instead.
			if (PlayDataManager.IsRunningTalkEventFlg)
			{
				GameManager.ShowTalkLockMessage(null, null);
			}
			else
			{
				menu = MenuBug.Menu.Lot;
				NoticeBanner.PushBaseText(NoticeBanner.MsgType.Lot);
			}
			break;
		default:
			return;
		}
		if (menu != MenuBug.Menu.None)
		{
			base.StartCoroutine(this.RunSubMenu(_obj, menu));
		}
	}

	private void OnNewsPaper(GameObject _obj)
	{
		// This check only covers a web view that already exists. OpenWebView also checks the
		// running flag for one that is still loading.
		if (this.m_WebView == null)
		{
			this.OpenWebView(MenuWebViewScript.Type.NewsPaper, null);
		}
	}

	private void OnGodsBoard(GameObject _obj)
	{
		if (this.m_WebView == null)
		{
			this.OpenWebView(MenuWebViewScript.Type.GodsBoard, null);
		}
	}

	private void OnGodsHelp(GameObject _obj)
	{
		if (this.m_WebView == null)
		{
			this.OpenWebView(MenuWebViewScript.Type.GodsHelp, null);
		}
	}

	private void OnCollabo(GameObject _obj)
	{
		if (this.m_WebView == null)
		{
			this.OpenWebView(MenuWebViewScript.Type.Collabo, null);
		}
	}

	private void OnPrincessClick(GameObject _obj)
	{
		this.OnRunSubMenu(_obj);
	}

	private void OnToLot(GameObject _go)
	{
		this.OnRunSubMenu(_go);
	}

	private void OnFriendCode(GameObject _obj)
	{
		if (this.m_WebView == null)
		{
			MenuWebViewScript.Type type = MenuWebViewScript.Type.FriendCode;
			// Non-public HTTP setups use the debug variant. Either way, the invitation code goes
			// in as the GET query.
			if (!GameManager.IsHTTPPFPublic())
			{
				type = MenuWebViewScript.Type.FriendCodeDebug;
			}
			this.OpenWebView(type, "invitation_code=" + PlayDataManager.PlayerData.InvitationCode);
		}
	}

	private System.Collections.IEnumerator RunSubMenu(GameObject _obj, MenuBug.Menu _menu)
	{
		// With no BugMenu the coroutine ends at once, and the submenu does not open. RunMenu is
		// given m_Root.
		if (base.BugMenu != null)
		{
			yield return base.StartCoroutine(base.BugMenu.RunMenu(_menu, this.m_Root, null));
		}
		yield break;
	}

	private void SetButtonEnable(TopScript.Button _button, bool _is_enable)
	{
		// A disabled button loses its collider, so it takes no clicks. Every listed widget is
		// tinted 50% grey at full alpha, and the lock widget is shown. Enabling reverses all
		// three.
		_button.m_button.collider.enabled = _is_enable;
		UIWidget[] widgets = _button.m_widgets;
		int i = 0;
		while (i < widgets.Length)
		{
			UIWidget widget = widgets[i];
			widget.color = ((!_is_enable) ? new Color(0.5f, 0.5f, 0.5f, 1f) : Color.white);
			i++;
		}
		if (_button.m_lock != null)
		{
			_button.m_lock.enabled = !_is_enable;
		}
	}

	private void SetButtonActive(TopScript.Button _button, bool _is_active)
	{
		// Hides or shows the button together with its own Shadow and the separately assigned
		// m_shadow, skipping whichever of the two is null.
		_button.m_button.gameObject.SetActive(_is_active);
		if (_button.m_button.Shadow != null)
		{
			_button.m_button.Shadow.gameObject.SetActive(_is_active);
		}
		if (_button.m_shadow != null)
		{
			_button.m_shadow.gameObject.SetActive(_is_active);
		}
	}

	private void OpenWebView(MenuWebViewScript.Type _type, string _query = null)
	{
		if (this.m_is_running_webview)
		{
			return;
		}
		// The flag is set before the coroutine starts, so a second call in the same frame returns
		// at the guard above.
		this.m_is_running_webview = true;
		base.StartCoroutine(this._OpenWebView(_type, _query));
	}

	private System.Collections.IEnumerator _OpenWebView(MenuWebViewScript.Type _type, string _query = null)
	{
		GameManager.DisableUIControl();
		MenuResourceManager.LoadResource("WebView", 0);
		while (!MenuResourceManager.IsLoadedResource("WebView"))
		{
			yield return null;
		}
		this.m_WebView = MenuResourceManager.CreateGameObject<MenuWebViewScript>("WebView");
		// The resource is removed once the instance has been created, so each open loads it again.
		MenuResourceManager.RemoveResource("WebView");
		if (this.m_WebView == null)
		{
			yield break;
		}
		this.m_WebView.GETQuery = _query;
		// The close callback destroys the view and clears both m_WebView and the running flag.
		// That clearing is what re-enables the navigation handlers.
		this.m_WebView.Open(_type, delegate
		{
			UnityEngine.Object.Destroy(this.m_WebView.gameObject);
			this.m_WebView = null;
			this.m_is_running_webview = false;
		});
		yield break;
	}

	[Serializable]
	public class Button
	{
		public MenuCommonButton m_button;

		public UISprite m_shadow;

		public UIWidget[] m_widgets;

		public GameObject m_new;

		public UIWidget m_lock;

		/// <summary>
		/// Passed to MenuBug.IsEnableButtonFlag in Start to decide whether the button starts
		/// enabled.
		/// </summary>
		public MenuBug.MenuButtonType m_buttonType = MenuBug.MenuButtonType.None;

		public string Name
		{
			get
			{
				return this.m_button.name;
			}
		}
	}
}
