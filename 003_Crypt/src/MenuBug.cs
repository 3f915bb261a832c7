/*
 * Runs the main menu bar: it shows, hides and re-parents the bar buttons from bit masks and opens
 * full-screen menu prefabs in coroutines. RunMainMenu or a bar click starts RunMenu, which fades
 * out, loads the prefab, hides the main map and pushes one level of MenuMainStatus, MenuBoost and
 * MenuCommonBG state. EndSubMenu pops one level and reopens the previous menu from
 * m_menu_seq_stack. When that stack is empty, or when EndMainMenu unwinds every level, control
 * returns to the field with a fade-in. IconInfo snapshots on m_stack_info save and restore the bar
 * layout, and Update polls each button's lock flag every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Property setter must run before any other member, because main is dereferenced without null
/// checks almost everywhere.
/// </summary>
public class MenuBug : MonoBehaviour
{
	/// <summary>
	/// Each bit stands for one bar object in EnableSetting and TopSetting, for example Bag|Make = 9
	/// covers m_Bug and m_Make. All sets the low 16 bits, so it includes all seven buttons.
	/// </summary>
	[Flags]
	public enum EnableMenu
	{
		None = 0,
		Bag = 1,
		MyChara = 2,
		Purpose = 4,
		Make = 8,
		Back = 16,
		Return = 32,
		MyHome = 64,
		All = 65535
	}

	/// <summary>
	/// Values are keys into m_menu_id_table. Because the aliases share values, a caller passing
	/// FRIEND_STATUS_NOT_PARTY or MyCharaStatus takes exactly the PartyIn path in RunMenu.
	/// </summary>
	public enum Menu
	{
		None,
		Bug,
		MyChara,
		Purpose,
		QuestList,
		Make,
		MyHome,
		Item,
		Settings,
		PartyIn,
		FairyShop,
		Letter,
		Friend,
		PartyOut,
		RoyalRoom,
		StatusCheck,
		Lot,
		Book,
		Achieve,
		QuickMenu,
		// 呼び出し側での別名
		MyCharaStatus = PartyIn, RankingCharaStatus = StatusCheck, FRIEND_STATUS_PARTY = PartyOut, FRIEND_STATUS_NOT_PARTY = PartyIn,
	}

	/// <summary>
	/// IsEnableButtonFlag formats the integer value as three digits to build the flag key.
	/// FriendCode and Frined share 101, so they read the same flag.
	/// </summary>
	public enum MenuButtonType
	{
		None = -1,
		Item = 100,
		Frined = 101,
		Shop = 102,
		Book = 103,
		Letter = 104,
		Setting = 105,
		NewsPaper = 106,
		GodsBoard = 107,
		GodsHelp = 108,
		Colloabo = 109,
		Lot = 110,
		FriendCode = 101,
		QuestList = 200,
		Achievement = 201,
		Title = 202,
		Make = 300,
		Composition = 301,
		Merge = 302,
		Max = 303
	}

	/// <summary>
	/// The Depth setter uses these values as camera depths, 10 and 13.
	/// </summary>
	public enum DepthLevel
	{
		Default = 10,
		Talk = 13
	}

	/// <summary>
	/// Holds one open-menu level's snapshot of the MenuMainStatus enabled state. RunMenu pushes one
	/// per open and the end coroutines pop them in reverse order.
	/// </summary>
	public struct LoopStackParam
	{
		private bool is_enable_main_status;

		/// <summary>
		/// Records whether the main status menu is enabled at the moment this level opens.
		/// </summary>
		public void PushState()
		{
			is_enable_main_status = MenuMainStatus.IsEnableMenu();
		}

		/// <summary>
		/// Puts the main status menu back to the enabled state captured by PushState.
		/// </summary>
		public void PopState()
		{
			if (is_enable_main_status)
			{
				MenuMainStatus.EnableMenu();
			}
			else
			{
				MenuMainStatus.DisableMenu();
			}
		}
	}

	/// <summary>
	/// Holds a full bar configuration: SetIconInfo applies it, and PushIconInfo/PopIconInfo stack
	/// it.
	/// </summary>
	public struct IconInfo
	{
		public EnableMenu enableMenu;

		public EnableMenu topSetting;

		public DepthLevel depthLevel;

		public Vector3 posOffset;

		/// <summary>
		/// The receiver and method name go to both back buttons for name-based dispatch. The
		/// delegate onBackBtnClick is stored separately and becomes BackClickEvent.
		/// </summary>
		public GameObject objBackEventReceiver;

		public string onBackBtnClickEvent;

		public Action<GameObject> onBackBtnClick;

		public int backSeId;

		public string sprBackName;

		public string backText;

		/// <summary>
		/// Routes the back button by receiver and method name and leaves the delegate null. Sound,
		/// sprite and text take the same values as SE_BACK_ID, SPR_NAME_EXIT and TEXT_ID_BACK.
		/// </summary>
		public IconInfo(EnableMenu _enable_menu, EnableMenu _top_setting, DepthLevel _depth_level, Vector3 _pos_offset, GameObject _back_evt_receiver, string _on_back_btn_click_event)
		{
			enableMenu = _enable_menu;
			topSetting = _top_setting;
			depthLevel = _depth_level;
			posOffset = _pos_offset;
			objBackEventReceiver = _back_evt_receiver;
			onBackBtnClickEvent = _on_back_btn_click_event;
			onBackBtnClick = null;
			backSeId = 20020;
			sprBackName = "btn_exit0";
			backText = "sys_back";
		}

		/// <summary>
		/// Routes the back button through the delegate, so the name-based receiver and method are
		/// cleared to null.
		/// </summary>
		public IconInfo(EnableMenu _enable_menu, EnableMenu _top_setting, DepthLevel _depth_level, Vector3 _pos_offset, Action<GameObject> _on_back_btn_click)
		{
			enableMenu = _enable_menu;
			topSetting = _top_setting;
			depthLevel = _depth_level;
			posOffset = _pos_offset;
			objBackEventReceiver = null;
			onBackBtnClickEvent = null;
			onBackBtnClick = _on_back_btn_click;
			backSeId = 20020;
			sprBackName = "btn_exit0";
			backText = "sys_back";
		}
	}

	/// <summary>
	/// Wraps one bar button and watches the local bit flag tied to it. When the flag changes it
	/// locks or unlocks the button in MenuStateCtrl and shows or hides a lazily created lock
	/// sprite.
	/// </summary>
	public class ButtonInfo
	{
		public MenuCommonButton button;

		private Transform lock_parent;

		private UILabel label_button;

		/// <summary>
		/// Index of the button's local bit flag. PlayDataManager.FlagStatus reads it each poll.
		/// </summary>
		private int enable_flag_idx;

		private GameObject parent;

		private UISprite m_spr_lock;

		private bool m_changable_state;

		/// <summary>
		/// True only for the button whose flag index matches "Bag_Button_Make". That button also
		/// counts as disabled while a talk event is running.
		/// </summary>
		private bool m_lock_talking;

		/// <summary>
		/// Starts true, so a button whose flag is already on at the first poll causes no change.
		/// Only an off flag produces a first transition.
		/// </summary>
		private bool m_prev_enable = true;

		/// <summary>
		/// With a null parent, button stays null. Update then skips the parent checks, and
		/// ChangeState returns immediately.
		/// </summary>
		public ButtonInfo(GameObject _btn_parent, bool _change_state)
		{
			if (_btn_parent != null)
			{
				parent = _btn_parent;
				button = _btn_parent.GetComponentInChildren<MenuCommonButton>();
				// The lock sprite is parented under a child named "Null". If there is no such
				// child, no lock sprite is ever created.
				lock_parent = _btn_parent.transform.Find("Null");
				label_button = _btn_parent.GetComponentInChildren<UILabel>();
				if (button != null)
				{
					enable_flag_idx = GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, button.GetLocalBitFlagID());
					Debug.Log("ButtonInfo BtnName:" + parent.name + ", FlagIdx:" + enable_flag_idx + ", Enable:" + m_changable_state);
					m_lock_talking = (enable_flag_idx == GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, "Bag_Button_Make"));
				}
			}
			m_changable_state = _change_state;
		}

		/// <summary>
		/// Inactive buttons are skipped. If the component was not found at construction, it is
		/// looked up again on each poll until it appears.
		/// </summary>
		public void Update()
		{
			if (parent != null)
			{
				if (!parent.activeInHierarchy)
				{
					return;
				}
				if (button == null)
				{
					button = parent.GetComponentInChildren<MenuCommonButton>();
					if (button == null)
					{
						return;
					}
				}
			}
			// Only buttons built with _change_state true are polled. Start builds Back and Return
			// with false.
			if (m_changable_state)
			{
				ChangeState();
			}
		}

		/// <summary>
		/// Acts only on edges, when the computed enable differs from m_prev_enable. Enabling calls
		/// ReSetMenuStateLock and hides the lock sprite; disabling calls SetMenuStateLock and shows
		/// it.
		/// </summary>
		private void ChangeState()
		{
			if (button == null)
			{
				return;
			}
			bool flag = PlayDataManager.FlagStatus.GetLocalBitFlagByIndex(enable_flag_idx, false);
			// Example: the flag is on, m_lock_talking is true and a talk event is running, so the
			// result is false and the button locks.
			flag = (flag && !(m_lock_talking && PlayDataManager.IsRunningTalkEventFlg));
			if (m_prev_enable != flag)
			{
				Debug.Log("BagButton　ChangeState:" + ((parent != null) ? parent.name : "--") + ", Enable：" + flag);
				button.UpdateLocalBitFlagEvent();
				if (flag)
				{
					MenuStateCtrl.ReSetMenuStateLock(button.MenuMaskAll);
					if (m_spr_lock != null)
					{
						Common.Utility.SetActive(m_spr_lock, false);
					}
				}
				else
				{
					MenuStateCtrl.SetMenuStateLock(button.MenuMaskAll);
					// The lock sprite is created on the first disable. If ImageSprite is null the
					// method returns before m_prev_enable is updated, so the next frame sees the
					// same change and calls SetMenuStateLock again.
					if (m_spr_lock == null)
					{
						if (button.ImageSprite == null)
						{
							return;
						}
						if (lock_parent != null)
						{
							GameObject gameObject = new GameObject("lock");
							// The depth is one above the button image so the lock draws on top of
							// it.
							m_spr_lock = MenuLayoutParts.CreateSprite(gameObject, button.ImageSprite.atlas, UIWidget.Pivot.Center, "lock1", button.ImageSprite.depth + 1);
							Common.Utility.ResetTransform(m_spr_lock.transform, lock_parent);
							m_spr_lock.transform.localScale = new Vector3(64f, 64f, 1f);
						}
					}
					if (m_spr_lock != null)
					{
						Common.Utility.SetActive(m_spr_lock, true);
					}
				}
				m_prev_enable = flag;
			}
		}
	}

	public const int SE_NONE_ID = 0;

	public const int SE_BACK_ID = 20020;

	public const int SE_TOWN_ID = 20311;

	public const int SE_TOWN_ERROR_ID = 20070;

	public const string SPR_NAME_EXIT = "btn_exit0";

	public const string SPR_NAME_CANSEL = "cansel";

	public const string TEXT_ID_BACK = "sys_back";

	public const string TEXT_ID_OUT = "sys_out";

	/// <summary>
	/// Prefix of the flag keys that IsEnableButtonFlag builds; that method repeats the same text as
	/// a literal.
	/// </summary>
	public const string BTN_ENABLE_FLAG_TPL = "main_menu_enable_";

	/// <summary>
	/// Filled in Start and polled every frame by Update. The Back entry is also used to rename the
	/// back button.
	/// </summary>
	private readonly Dictionary<EnableMenu, ButtonInfo> m_bug_button_table = new Dictionary<EnableMenu, ButtonInfo>();

	/// <summary>
	/// Filled in OnAwake, with several Menu values sharing "MainMenuMyChara". Indexing with a value
	/// that has no entry, such as Menu.None, throws KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<Menu, string> m_menu_id_table = new Dictionary<Menu, string>();

	private DepthLevel m_depth_level = DepthLevel.Default;

	private MenuBugProperty main;

	/// <summary>
	/// The bottom entry is the initial bar state that OnAwake pushes.
	/// </summary>
	private Stack<IconInfo> m_stack_info;

	/// <summary>
	/// Holds one entry per open menu level. It grows in RunMenu and shrinks in EndSubMenu and
	/// EndMainMenu.
	/// </summary>
	private Stack<LoopStackParam> m_loop_stack;

	private MenuCommonButton m_btn_back;

	/// <summary>
	/// The Return button receives every back-button setting that m_btn_back gets.
	/// </summary>
	private MenuCommonButton m_ret_back;

	private Action<GameObject> m_back_button_event;

	/// <summary>
	/// Set by RunMainMenu. OnEndEvent runs it at most once and clears it before the call.
	/// </summary>
	private Action m_on_end_event;

	/// <summary>
	/// Marks that m_is_save_map_active holds a value waiting to be restored. Only the first save
	/// sets it, so nested opens do not overwrite the original map state.
	/// </summary>
	private bool m_is_enable_save_map_active;

	private bool m_is_save_map_active;

	/// <summary>
	/// Set when RunMainMenu had to create its own object. The end callback destroys that object.
	/// </summary>
	private bool m_is_dynamic_instance;

	private UISprite m_bug_sprite;

	/// <summary>
	/// Busy flag: set on open and cleared only after the final fade-in. OnButtonClick ignores
	/// clicks while it is set.
	/// </summary>
	private bool m_is_running;

	/// <summary>
	/// Lets outside code hold back the closing fade-in until it clears this flag.
	/// </summary>
	private bool m_is_wait_end_fadein;

	/// <summary>
	/// One-shot switches: RunMenu and the end coroutines reset them to true after each use.
	/// </summary>
	private bool m_is_enable_bgn_fadeout = true;

	private bool m_is_enable_end_fadein = true;

	private Menu m_now_menu_prefab;

	/// <summary>
	/// History of menus opened before the current one. PopMenu returning None marks the way back to
	/// the field.
	/// </summary>
	private Stack<Menu> m_menu_seq_stack;

	/// <summary>
	/// Last seen player menu state. Starts at the enum's zero value, so a state of 0 at start
	/// causes no rename.
	/// </summary>
	private GDDPlayerData.MENU_STATE m_cur_menu_state;

	public MenuBugProperty Property
	{
		set
		{
			main = value;
		}
	}

	public GameObject Bug
	{
		get
		{
			return main.m_Bug;
		}
	}

	public GameObject MyChara
	{
		get
		{
			return main.m_MyChara;
		}
	}

	public GameObject Props
	{
		get
		{
			return main.m_Props;
		}
	}

	public GameObject Make
	{
		get
		{
			return main.m_Make;
		}
	}

	public GameObject MyHome
	{
		get
		{
			return main.m_MyHome;
		}
	}

	public GameObject Back
	{
		get
		{
			return main.m_Back;
		}
	}

	public GameObject Return
	{
		get
		{
			return main.m_Return;
		}
	}

	/// <summary>
	/// The top of this object's transform hierarchy. RunMenu deactivates it and the end coroutines
	/// reactivate it.
	/// </summary>
	public GameObject Root
	{
		get
		{
			return base.gameObject.transform.root.gameObject;
		}
	}

	public Action<GameObject> BackClickEvent
	{
		get
		{
			return m_back_button_event;
		}
		set
		{
			m_back_button_event = value;
		}
	}

	/// <summary>
	/// Reads 0 when there is no back button. The setter writes both buttons without null checks.
	/// </summary>
	public int BackSEId
	{
		get
		{
			return (!(m_btn_back != null)) ? 0 : m_btn_back.GetComponent<MenuCommonButtonSound>().SoundIDOnClick;
		}
		set
		{
			m_btn_back.GetComponent<MenuCommonButtonSound>().SoundIDOnClick = value;
			m_ret_back.GetComponent<MenuCommonButtonSound>().SoundIDOnClick = value;
		}
	}

	public string BackSpriteName
	{
		get
		{
			// Returns an empty string when there is no back button. The setter writes the base and
			// shadow sprite names on both buttons.
			return (!(m_btn_back != null)) ? string.Empty : m_btn_back.ShadowBase.spriteName;
		}
		set
		{
			m_btn_back.ShadowBase.spriteName = value;
			m_btn_back.Shadow.spriteName = value;
			m_ret_back.ShadowBase.spriteName = value;
			m_ret_back.Shadow.spriteName = value;
		}
	}

	/// <summary>
	/// Reads only from m_btn_back, but writes both back buttons.
	/// </summary>
	public GameObject BackEventObjReceiver
	{
		get
		{
			return m_btn_back.Object;
		}
		set
		{
			m_btn_back.Object = value;
			m_ret_back.Object = value;
		}
	}

	public string BackEventName
	{
		get
		{
			return m_btn_back.MethodName;
		}
		set
		{
			m_btn_back.MethodName = value;
			m_ret_back.MethodName = value;
		}
	}

	/// <summary>
	/// Builds the mask from each object's activeSelf, so a missing object adds no bit. Example:
	/// only Bug and Back active gives 1|16 = 17.
	/// </summary>
	public EnableMenu EnableSetting
	{
		get
		{
			EnableMenu enableMenu = EnableMenu.None;
			if ((bool)main.m_Bug)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_Bug.activeSelf ? 1 : 0));
			}
			if ((bool)main.m_MyChara)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_MyChara.activeSelf ? 2 : 0));
			}
			if ((bool)main.m_Props)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_Props.activeSelf ? 4 : 0));
			}
			if ((bool)main.m_Make)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_Make.activeSelf ? 8 : 0));
			}
			if ((bool)main.m_Back)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_Back.activeSelf ? 16 : 0));
			}
			if ((bool)main.m_Return)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_Return.activeSelf ? 32 : 0));
			}
			if ((bool)main.m_MyHome)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_MyHome.activeSelf ? 64 : 0));
			}
			return enableMenu;
		}
		// Bits above 0x40 are ignored, and every present object is switched on or off according to
		// its bit.
		set
		{
			if ((bool)main.m_Bug)
			{
				main.m_Bug.SetActive(((uint)value & 1u) != 0);
			}
			if ((bool)main.m_MyChara)
			{
				main.m_MyChara.SetActive(((uint)value & 2u) != 0);
			}
			if ((bool)main.m_Props)
			{
				main.m_Props.SetActive(((uint)value & 4u) != 0);
			}
			if ((bool)main.m_Make)
			{
				main.m_Make.SetActive(((uint)value & 8u) != 0);
			}
			if ((bool)main.m_Back)
			{
				main.m_Back.SetActive(((uint)value & 0x10u) != 0);
			}
			if ((bool)main.m_Return)
			{
				main.m_Return.SetActive(((uint)value & 0x20u) != 0);
			}
			if ((bool)main.m_MyHome)
			{
				main.m_MyHome.SetActive(((uint)value & 0x40u) != 0);
			}
		}
	}

	/// <summary>
	/// A bit is set when that object's direct parent is m_Panel_Top.
	/// </summary>
	public EnableMenu TopSetting
	{
		get
		{
			EnableMenu enableMenu = EnableMenu.None;
			if ((bool)main.m_Bug)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_Bug.transform.parent.Equals(main.m_Panel_Top.transform) ? 1 : 0));
			}
			if ((bool)main.m_MyChara)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_MyChara.transform.parent.Equals(main.m_Panel_Top.transform) ? 2 : 0));
			}
			if ((bool)main.m_Props)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_Props.transform.parent.Equals(main.m_Panel_Top.transform) ? 4 : 0));
			}
			if ((bool)main.m_Make)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_Make.transform.parent.Equals(main.m_Panel_Top.transform) ? 8 : 0));
			}
			if ((bool)main.m_Back)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_Back.transform.parent.Equals(main.m_Panel_Top.transform) ? 16 : 0));
			}
			if ((bool)main.m_Return)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_Return.transform.parent.Equals(main.m_Panel_Top.transform) ? 32 : 0));
			}
			if ((bool)main.m_MyHome)
			{
				enableMenu = (EnableMenu)((int)enableMenu | (main.m_MyHome.transform.parent.Equals(main.m_Panel_Top.transform) ? 64 : 0));
			}
			return enableMenu;
		}
		// Each set bit moves its object under m_Panel_Top and each clear bit moves it under
		// m_Panel. The top camera is enabled only when the mask is non-zero, so None turns it off.
		set
		{
			if ((bool)main.m_Bug)
			{
				UIPanel parent = (((uint)value & 1u) != 0) ? main.m_Panel_Top : main.m_Panel;
				SetParentPanel(main.m_Bug, parent);
			}
			if ((bool)main.m_MyChara)
			{
				UIPanel parent2 = (((uint)value & 2u) != 0) ? main.m_Panel_Top : main.m_Panel;
				SetParentPanel(main.m_MyChara, parent2);
			}
			if ((bool)main.m_Props)
			{
				UIPanel parent3 = (((uint)value & 4u) != 0) ? main.m_Panel_Top : main.m_Panel;
				SetParentPanel(main.m_Props, parent3);
			}
			if ((bool)main.m_Make)
			{
				UIPanel parent4 = (((uint)value & 8u) != 0) ? main.m_Panel_Top : main.m_Panel;
				SetParentPanel(main.m_Make, parent4);
			}
			if ((bool)main.m_Back)
			{
				UIPanel parent5 = (((uint)value & 0x10u) != 0) ? main.m_Panel_Top : main.m_Panel;
				SetParentPanel(main.m_Back, parent5);
			}
			if ((bool)main.m_Return)
			{
				UIPanel parent6 = (((uint)value & 0x20u) != 0) ? main.m_Panel_Top : main.m_Panel;
				SetParentPanel(main.m_Return, parent6);
			}
			if ((bool)main.m_MyHome)
			{
				UIPanel parent7 = (((uint)value & 0x40u) != 0) ? main.m_Panel_Top : main.m_Panel;
				SetParentPanel(main.m_MyHome, parent7);
			}
			if ((bool)main.m_Camera_Top)
			{
				main.m_Camera_Top.enabled = (value != 0);
			}
		}
	}

	/// <summary>
	/// Does nothing when either argument is missing or the parent already matches. The
	/// localPosition is saved and reapplied because setting Transform.parent keeps world position
	/// by default. ParentHasChanged lets each widget pick up its new panel.
	/// </summary>
	private void SetParentPanel(GameObject _obj, UIPanel _panel)
	{
		if (!_obj || !_panel)
		{
			return;
		}
		if (_obj.transform.parent.Equals(_panel.transform))
		{
			return;
		}
		Vector3 localPosition = _obj.transform.localPosition;
		_obj.transform.parent = _panel.transform;
		_obj.transform.localPosition = localPosition;
		UIWidget[] componentsInChildren = _obj.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].ParentHasChanged();
		}
	}

	public DepthLevel Depth
	{
		get
		{
			return m_depth_level;
		}
		// If m_Camera is null, nothing changes, including m_depth_level. A value other than the
		// two enum members is stored but leaves the camera depth as it was.
		set
		{
			if (!(main.m_Camera == null))
			{
				switch (value)
				{
				case DepthLevel.Default:
					main.m_Camera.depth = 10f;
					break;
				case DepthLevel.Talk:
					main.m_Camera.depth = 13f;
					break;
				}
				// Re-sorts the UI cameras so input handling follows the new depth order.
				UICamera.SortUICameras();
				m_depth_level = value;
			}
		}
	}

	public bool IsRunningBusy
	{
		get
		{
			return m_is_running;
		}
	}

	public bool IsWaitEndFadeIn
	{
		get
		{
			return m_is_wait_end_fadein;
		}
		set
		{
			m_is_wait_end_fadein = value;
		}
	}

	public bool IsEnableBgnFadeOut
	{
		get
		{
			return m_is_enable_bgn_fadeout;
		}
		set
		{
			m_is_enable_bgn_fadeout = value;
		}
	}

	public bool IsEnableEndFadeIn
	{
		get
		{
			return m_is_enable_end_fadein;
		}
		set
		{
			m_is_enable_end_fadein = value;
		}
	}

	/// <summary>
	/// Creates the stacks before PushIconInfo, which needs m_stack_info. It caches the back, return
	/// and bag components and fills the prefab id table. It then pushes the current live bar state,
	/// with back clicks routed to OnButtonClick on this object, as the bottom IconInfo.
	/// </summary>
	private void OnAwake()
	{
		m_stack_info = new Stack<IconInfo>();
		m_menu_seq_stack = new Stack<Menu>();
		m_loop_stack = new Stack<LoopStackParam>();
		if ((bool)main.m_Back)
		{
			m_btn_back = main.m_Back.GetComponentInChildren<MenuCommonButton>();
			m_btn_back.CreateShadow();
		}
		if ((bool)main.m_Return)
		{
			m_ret_back = main.m_Return.GetComponentInChildren<MenuCommonButton>();
			m_ret_back.CreateShadow();
		}
		if ((bool)main.m_Bug)
		{
			m_bug_sprite = main.m_Bug.GetComponentInChildren<UISprite>();
		}
		m_menu_id_table.Add(Menu.Bug, "MainMenuTop");
		m_menu_id_table.Add(Menu.Item, "MainMenuItem");
		m_menu_id_table.Add(Menu.Settings, "MainMenuSettings");
		m_menu_id_table.Add(Menu.MyChara, "MainMenuMyChara");
		m_menu_id_table.Add(Menu.Purpose, "MainMenuPurpose");
		m_menu_id_table.Add(Menu.QuestList, "MainMenuQuestList");
		m_menu_id_table.Add(Menu.Make, "MainMenuMake");
		m_menu_id_table.Add(Menu.MyHome, "MainMenuMyHome");
		m_menu_id_table.Add(Menu.PartyIn, "MainMenuMyChara");
		m_menu_id_table.Add(Menu.FairyShop, "FairyShop");
		m_menu_id_table.Add(Menu.Letter, "MainMenuLetter");
		m_menu_id_table.Add(Menu.Friend, "MainMenuFriend");
		m_menu_id_table.Add(Menu.PartyOut, "MainMenuMyChara");
		m_menu_id_table.Add(Menu.RoyalRoom, "MainMenuRoyalRoom");
		m_menu_id_table.Add(Menu.StatusCheck, "MainMenuMyChara");
		m_menu_id_table.Add(Menu.Lot, "MainMenuLot");
		m_menu_id_table.Add(Menu.Book, "MainMenuPictorialBook");
		m_menu_id_table.Add(Menu.Achieve, "MainMenuAchieve");
		m_menu_id_table.Add(Menu.QuickMenu, "MenuQuickMenu");
		// Each field is read from the live objects, so the snapshot matches the bar as placed in
		// the scene.
		IconInfo _icon_info = default(IconInfo);
		_icon_info.depthLevel = Depth;
		_icon_info.enableMenu = EnableSetting;
		_icon_info.topSetting = TopSetting;
		_icon_info.posOffset = Vector3.zero;
		_icon_info.objBackEventReceiver = base.gameObject;
		_icon_info.onBackBtnClickEvent = "OnButtonClick";
		_icon_info.onBackBtnClick = BackClickEvent;
		_icon_info.backSeId = BackSEId;
		_icon_info.sprBackName = BackSpriteName;
		_icon_info.onBackBtnClick = BackClickEvent;
		PushIconInfo(ref _icon_info);
	}

	/// <summary>
	/// The bag button is keyed as Bag and m_Props as Purpose. Back and Return are registered so
	/// Update skips their flag polling.
	/// </summary>
	private void Start()
	{
		m_bug_button_table.Add(EnableMenu.Bag, new ButtonInfo(main.m_Bug, true));
		m_bug_button_table.Add(EnableMenu.MyChara, new ButtonInfo(main.m_MyChara, true));
		m_bug_button_table.Add(EnableMenu.Purpose, new ButtonInfo(main.m_Props, true));
		m_bug_button_table.Add(EnableMenu.Make, new ButtonInfo(main.m_Make, true));
		m_bug_button_table.Add(EnableMenu.MyHome, new ButtonInfo(main.m_MyHome, true));
		m_bug_button_table.Add(EnableMenu.Back, new ButtonInfo(main.m_Back, false));
		m_bug_button_table.Add(EnableMenu.Return, new ButtonInfo(main.m_Return, false));
	}

	/// <summary>
	/// Sends Back and Return clicks to this object's OnButtonClick, as the initial IconInfo does.
	/// </summary>
	public void ResetBackButtonEvent()
	{
		BackEventObjReceiver = base.gameObject;
		BackEventName = "OnButtonClick";
	}

	/// <summary>
	/// Rejects clicks that have no MenuCommonButton, that come while busy, whose mask is not in
	/// Show state, that have no parent, or that come while a Field event is reserved. Back and
	/// Return, recognised by parent name, only call BackClickEvent. Other parent names map to a
	/// Menu and open it through RunMenu.
	/// </summary>
	private IEnumerator OnButtonClick(GameObject _obj)
	{
		MenuCommonButton btn = _obj.GetComponent<MenuCommonButton>();
		if (btn == null)
		{
			yield break;
		}
		if (IsRunningBusy)
		{
			yield break;
		}
		if (!IsControl(btn.MenuMaskAll))
		{
			yield break;
		}
		if (!_obj.transform.parent)
		{
			yield break;
		}
		if (SceneManager.Instance != null && SceneManager.Instance.NowSceneState != null && SceneManager.Instance.NowSceneState.SceneName() == "Field" && FieldEvent.IsReserveRunEvent())
		{
			Debug.LogError("ReserveRunEvent");
			yield break;
		}
		// The parent object's name decides the action, so renaming bar objects changes the
		// routing.
		if (_obj.transform.parent.name == "Back" || _obj.transform.parent.name == "Return")
		{
			if (BackClickEvent != null)
			{
				BackClickEvent(_obj);
			}
			yield break;
		}
		ControlMessage.Close();
		Menu menu_type = Menu.None;
		switch (_obj.transform.parent.name)
		{
		case "Bug":
			menu_type = Menu.Bug;
			break;
		case "MyChara":
			menu_type = Menu.MyChara;
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.CHARA);
			break;
		case "Props":
			menu_type = Menu.Purpose;
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.TRIAL);
			// Opening Props clears both auto-move targets when either one is non-zero.
			if (PlayDataManager.PlayerData.AutoDestPoint > 0 || PlayDataManager.PlayerData.AutoMoveRecipeID > 0)
			{
				PlayDataManager.PlayerData.AutoDestPoint = 0u;
				PlayDataManager.PlayerData.AutoMoveRecipeID = 0u;
			}
			break;
		case "Make":
			menu_type = Menu.Make;
			break;
		case "MyHome":
			menu_type = Menu.MyHome;
			break;
		// An unknown parent name exits without setting the busy flag.
		default:
			yield break;
		}
		m_is_running = true;
		yield return StartCoroutine(RunMenu(menu_type, null));
	}

	/// <summary>
	/// True only when MenuStateCtrl reports Show for the mask; a locked or hidden state blocks the
	/// click.
	/// </summary>
	public bool IsControl(MenuStateCtrl.MenuMask _mask)
	{
		return MenuStateCtrl.GetMenuState(_mask) == MenuStateCtrl.MenuState.Show;
	}

	/// <summary>
	/// Pushes the given configuration and applies it at once.
	/// </summary>
	public void PushIconInfo(ref IconInfo _icon_info)
	{
		m_stack_info.Push(_icon_info);
		SetIconInfo(ref _icon_info);
	}

	/// <summary>
	/// Snapshots the live bar, including the panel position and back sound, then pushes it. Calling
	/// this before changing the bar and PopIconInfo afterwards brings the bar back to how it was at
	/// the push.
	/// </summary>
	public void PushIconInfo()
	{
		IconInfo item = default(IconInfo);
		item.enableMenu = EnableSetting;
		item.topSetting = TopSetting;
		item.depthLevel = m_depth_level;
		item.objBackEventReceiver = ((!(m_btn_back != null)) ? null : m_btn_back.Object);
		item.onBackBtnClickEvent = ((!(m_btn_back != null)) ? string.Empty : m_btn_back.MethodName);
		item.onBackBtnClick = BackClickEvent;
		item.posOffset = ((!(main.m_Panel != null)) ? Vector3.zero : main.m_Panel.transform.localPosition);
		item.backSeId = ((!(m_btn_back != null)) ? 0 : m_btn_back.GetComponent<MenuCommonButtonSound>().SoundIDOnClick);
		item.sprBackName = BackSpriteName;
		PushIconInfo(ref item);
	}

	/// <summary>
	/// Applies the entry it removes, not the one below it. Stack.Pop throws
	/// InvalidOperationException on an empty stack.
	/// </summary>
	public void PopIconInfo()
	{
		IconInfo _icon_info = m_stack_info.Pop();
		SetIconInfo(ref _icon_info);
	}

	/// <summary>
	/// Sets depth, visibility, panel parents and the back delegate first. Then it moves the panel
	/// and copies receiver, method, sound and sprite to every back button that exists.
	/// </summary>
	public void SetIconInfo(ref IconInfo _icon_info)
	{
		Depth = _icon_info.depthLevel;
		EnableSetting = _icon_info.enableMenu;
		TopSetting = _icon_info.topSetting;
		BackClickEvent = _icon_info.onBackBtnClick;
		if ((bool)main.m_Panel)
		{
			main.m_Panel.transform.localPosition = _icon_info.posOffset;
		}
		if ((bool)m_btn_back)
		{
			m_btn_back.Object = _icon_info.objBackEventReceiver;
			m_btn_back.MethodName = _icon_info.onBackBtnClickEvent;
			m_btn_back.GetComponent<MenuCommonButtonSound>().SoundIDOnClick = _icon_info.backSeId;
			m_btn_back.ShadowBase.spriteName = _icon_info.sprBackName;
			m_btn_back.Shadow.spriteName = _icon_info.sprBackName;
		}
		if ((bool)m_ret_back)
		{
			m_ret_back.Object = _icon_info.objBackEventReceiver;
			m_ret_back.MethodName = _icon_info.onBackBtnClickEvent;
			m_ret_back.GetComponent<MenuCommonButtonSound>().SoundIDOnClick = _icon_info.backSeId;
			m_ret_back.ShadowBase.spriteName = _icon_info.sprBackName;
			m_ret_back.Shadow.spriteName = _icon_info.sprBackName;
		}
	}

	/// <summary>
	/// Tweens both panels from _from to _to. Only the top panel's tween gets _onend, so the
	/// callback never fires if m_Panel_Top is missing.
	/// </summary>
	public void Fade(float _from, float _to, float _duration, float _delay, UITweener.OnFinished _onend)
	{
		if ((bool)main.m_Panel)
		{
			TweenAlphaChild tweenAlphaChild = TweenAlphaChild.Begin(main.m_Panel.gameObject, _duration, _to);
			if ((bool)tweenAlphaChild)
			{
				tweenAlphaChild.from = _from;
				tweenAlphaChild.delay = _delay;
				tweenAlphaChild.Play(true);
			}
		}
		if ((bool)main.m_Panel_Top)
		{
			TweenAlphaChild tweenAlphaChild2 = TweenAlphaChild.Begin(main.m_Panel_Top.gameObject, _duration, _to);
			if ((bool)tweenAlphaChild2)
			{
				tweenAlphaChild2.from = _from;
				tweenAlphaChild2.delay = _delay;
				tweenAlphaChild2.Play(true);
				tweenAlphaChild2.onFinished = _onend;
			}
		}
	}

	/// <summary>
	/// The fade-in overloads run alpha 0 to 1 and the fade-out ones 1 to 0. The shorter overloads
	/// use no delay.
	/// </summary>
	public void FadeIn(float _duration, UITweener.OnFinished _onend)
	{
		Fade(0f, 1f, _duration, 0f, _onend);
	}

	public void FadeIn(float _duration, float _delay, UITweener.OnFinished _onend)
	{
		Fade(0f, 1f, _duration, _delay, _onend);
	}

	public void FadeOut(float _duration, UITweener.OnFinished _onend)
	{
		Fade(1f, 0f, _duration, 0f, _onend);
	}

	public void FadeOut(float _duration, float _delay, UITweener.OnFinished _onend)
	{
		Fade(1f, 0f, _duration, _delay, _onend);
	}

	/// <summary>
	/// Sets alpha directly on both panels with no tween.
	/// </summary>
	public void SetAlpha(float _alp)
	{
		if ((bool)main.m_Panel)
		{
			main.m_Panel.alpha = _alp;
		}
		if ((bool)main.m_Panel_Top)
		{
			main.m_Panel_Top.alpha = _alp;
		}
	}

	private void PushMenu(Menu _menu)
	{
		if (m_menu_seq_stack != null)
		{
			m_menu_seq_stack.Push(_menu);
		}
	}

	/// <summary>
	/// Returns Menu.None when the history is empty, which EndSubMenu treats as returning to the
	/// field.
	/// </summary>
	private Menu PopMenu()
	{
		if (m_menu_seq_stack != null && m_menu_seq_stack.Count > 0)
		{
			return m_menu_seq_stack.Pop();
		}
		return Menu.None;
	}

	/// <summary>
	/// Drops the whole history and the current menu, so the next open starts a fresh chain.
	/// </summary>
	private void ClearMenuStack()
	{
		if (m_menu_seq_stack != null)
		{
			m_menu_seq_stack.Clear();
		}
		m_now_menu_prefab = Menu.None;
	}

	/// <summary>
	/// Destroys the old root, pushes the previous current menu and instantiates the new one.
	/// Example: opening Bug from the bar pushes None. Opening Item from Bug then pushes Bug, so
	/// closing Item reopens Bug and closing Bug returns to the field.
	/// </summary>
	private GameObject ChangeMenu(Menu _menu, GameObject _now_menu_root)
	{
		if ((bool)_now_menu_root)
		{
			UnityEngine.Object.Destroy(_now_menu_root);
		}
		PushMenu(m_now_menu_prefab);
		m_now_menu_prefab = _menu;
		return GetMenuPrefab(_menu);
	}

	public static bool RunMainMenu(Transform _root, Menu _menu_type, params object[] _args)
	{
		return RunMainMenu(_root, _menu_type, null, _args);
	}

	/// <summary>
	/// Uses any MenuBug in the scene, or creates a "DummyBug" object and marks it dynamic. The end
	/// callback runs _end_dlg and destroys a dynamic instance. The method returns true on every
	/// path.
	/// </summary>
	public static bool RunMainMenu(Transform _root, Menu _menu_type, Action _end_dlg, params object[] _args)
	{
		MenuBug menuBug = UnityEngine.Object.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (menuBug == null)
		{
			GameObject gameObject = new GameObject("DummyBug");
			gameObject.AddComponent<MenuBugProperty>();
			gameObject.transform.parent = _root;
			menuBug = gameObject.GetComponent<MenuBug>();
			menuBug.m_is_dynamic_instance = true;
		}
		// Saving the map state here sets m_is_enable_save_map_active, so RunMenu keeps this value
		// instead of saving again.
		if (MapManager.GetMainMap() != null)
		{
			menuBug.m_is_enable_save_map_active = true;
			menuBug.m_is_save_map_active = MapManager.GetMainMap().activeSelf;
		}
		menuBug.m_on_end_event = delegate
		{
			if (_end_dlg != null)
			{
				_end_dlg();
			}
			if (menuBug.m_is_dynamic_instance)
			{
				UnityEngine.Object.Destroy(menuBug.gameObject);
			}
		};
		menuBug.StartCoroutine(menuBug.RunMenu(_menu_type, null, _args));
		return true;
	}

	/// <summary>
	/// Instantiates from the loaded resource registered for this menu. A Menu with no table entry
	/// throws.
	/// </summary>
	public GameObject GetMenuPrefab(Menu _menu_type)
	{
		return MenuResourceManager.CreateGameObject(m_menu_id_table[_menu_type]);
	}

	/// <summary>
	/// Order of steps: fire OPEN_BAG_MENU, choose the fade depth and start loading, disable UI
	/// control, optionally fade out, and wait for the load. Then hide the main map, swap in the
	/// prefab, wire MainMenuBase, push one state level and apply the per-menu setup. It leaves UI
	/// control off and m_is_running set; EndSubMenu or EndMainMenu clears them.
	/// </summary>
	public IEnumerator RunMenu(Menu _menu_type, GameObject _now_menu_root, object[] _args = null)
	{
		object[] sys_param = new object[1]
		{
			_menu_type
		};
		MenuEventManager.ExecEvent(MenuEventManager.EventType.OPEN_BAG_MENU, null, null, sys_param, null);
		m_is_running = true;
		MenuFade.FadeDepth depth = MenuFade.FadeDepth.Bottom;
		// Character menus always fade on the top layer. Purpose uses the top layer only when the
		// panel sits below zero, for example at y = -40.
		bool top = _menu_type == Menu.MyChara || _menu_type == Menu.PartyIn || _menu_type == Menu.PartyOut || _menu_type == Menu.RoyalRoom || _menu_type == Menu.StatusCheck || (bool)main.m_Panel && main.m_Panel.transform.localPosition.y < 0f && _menu_type == Menu.Purpose;
		if (top)
		{
			depth = MenuFade.FadeDepth.Top;
		}
		MenuResourceManager.LoadResource(m_menu_id_table[_menu_type], 0);
		GameManager.DisableUIControl();
		if (IsEnableBgnFadeOut)
		{
			MenuFade.PlayFadeOut(true, depth);
			while (!MenuFade.IsFadeOut())
			{
				yield return null;
			}
		}
		// Resets the one-shot switch, so a skipped fade-out applies to this open only.
		IsEnableBgnFadeOut = true;
		while (!MenuResourceManager.IsLoadedResource(m_menu_id_table[_menu_type]))
		{
			yield return null;
		}
		// Only the first save records the map's active state; nested opens just hide the map
		// again.
		if (!m_is_enable_save_map_active)
		{
			if (MapManager.GetMainMap() != null)
			{
				m_is_enable_save_map_active = true;
				m_is_save_map_active = MapManager.GetMainMap().activeSelf;
				MapManager.GetMainMap().SetActive(false);
			}
		}
		else if (MapManager.GetMainMap() != null)
		{
			MapManager.GetMainMap().SetActive(false);
		}
		GameObject menu_go = ChangeMenu(_menu_type, _now_menu_root);
		if (!menu_go)
		{
			yield break;
		}
		// The loaded resource is released once the instance exists.
		MenuResourceManager.RemoveResource(m_menu_id_table[_menu_type]);
		MainMenuBase new_menu = menu_go.GetComponentInChildren<MainMenuBase>();
		if ((bool)new_menu)
		{
			new_menu.BugMenu = this;
			new_menu.SceneRoot = base.transform.root.gameObject;
			new_menu.MenuType = _menu_type;
		}
		LoopStackParam param = default(LoopStackParam);
		if (m_loop_stack.Count > 0)
		{
			param = m_loop_stack.Peek();
		}
		// Records the main status menu state of this level, so closing it restores what was there
		// before the open.
		param.PushState();
		m_loop_stack.Push(param);
		// Each open pushes exactly one MenuBoost preset and one MenuCommonBG state. The end
		// coroutines pop them level by level.
		MenuBoost.PushPreset(MenuBoost.Preset.NormalA, true);
		MenuCommonBG.PushState(false, MenuCommonBG.Depth.Default);
		// Menus without a case keep the defaults just pushed: NormalA boost and the background
		// off.
		switch (_menu_type)
		{
		case Menu.Bug:
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.BAG);
			MenuCommonBG.SetState(true, MenuCommonBG.Depth.Default);
			break;
		case Menu.MyChara:
			MenuBoost.SetPreset(MenuBoost.Preset.NormalA);
			MenuCommonBG.SetState(true, MenuCommonBG.Depth.Default);
			break;
		case Menu.Letter:
			MenuBoost.SetPreset(MenuBoost.Preset.NormalB);
			break;
		case Menu.Friend:
			MenuBoost.SetPreset(MenuBoost.Preset.NormalB);
			break;
		case Menu.FairyShop:
			MenuBoost.SetPreset(MenuBoost.Preset.FairyShop);
			break;
		case Menu.Make:
			MenuBoost.SetPreset(MenuBoost.Preset.NormalB);
			break;
		// PartyIn, PartyOut and StatusCheck share the MenuMyChara prefab and differ only in
		// default sub menu. _args[0] becomes null Param when it is not a MenuParam.
		case Menu.PartyIn:
		{
			MenuMyChara menuMyChara3 = new_menu as MenuMyChara;
			if (menuMyChara3 != null)
			{
				menuMyChara3.DefaultSubMenu = MenuMyChara.SubMenu.PartyIn;
				if (_args != null && _args.Length > 0)
				{
					menuMyChara3.Param = (_args[0] as MenuMyChara.MenuParam);
				}
			}
			MenuBoost.SetPreset(MenuBoost.Preset.Status);
			MenuCommonBG.SetState(true, MenuCommonBG.Depth.Default);
			break;
		}
		case Menu.PartyOut:
		{
			MenuMyChara menuMyChara2 = new_menu as MenuMyChara;
			if (menuMyChara2 != null)
			{
				menuMyChara2.DefaultSubMenu = MenuMyChara.SubMenu.PartyOut;
				if (_args != null && _args.Length > 0)
				{
					menuMyChara2.Param = (_args[0] as MenuMyChara.MenuParam);
				}
			}
			MenuBoost.SetPreset(MenuBoost.Preset.Status);
			MenuCommonBG.SetState(true, MenuCommonBG.Depth.Default);
			break;
		}
		case Menu.StatusCheck:
		{
			MenuMyChara menuMyChara = new_menu as MenuMyChara;
			if (menuMyChara != null)
			{
				menuMyChara.DefaultSubMenu = MenuMyChara.SubMenu.StatusCheck;
				if (_args != null && _args.Length > 0)
				{
					menuMyChara.Param = (_args[0] as MenuMyChara.MenuParam);
				}
			}
			MenuBoost.SetPreset(MenuBoost.Preset.Status);
			MenuCommonBG.SetState(true, MenuCommonBG.Depth.Default);
			break;
		}
		case Menu.Purpose:
			TrialReset.SpritePos = new Vector3(543f, -20f);
			break;
		case Menu.RoyalRoom:
		{
			MenuRoyalRoomScript menuRoyalRoomScript = new_menu as MenuRoyalRoomScript;
			if (menuRoyalRoomScript != null && _args != null && _args.Length > 0)
			{
				menuRoyalRoomScript.UserParam = (_args[0] as MenuRoyalRoomScript.Param);
			}
			break;
		}
		case Menu.QuestList:
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.QUEST);
			break;
		case Menu.Achieve:
			NoticeBanner.PushBaseText(NoticeBanner.MsgType.ACHIEVE);
			break;
		case Menu.QuickMenu:
			MenuCommonBG.SetState(true, MenuCommonBG.Depth.Default);
			break;
		case Menu.Lot:
		{
			MainMenuLotLoader mainMenuLotLoader = new_menu as MainMenuLotLoader;
			mainMenuLotLoader.gameObject.SetActive(true);
			mainMenuLotLoader.gameObject.SetActive(true);
			GDSTownConfig.Spot param2 = new GDSTownConfig.Spot
			{
				map_id = 1010106u,
				pos = new Vector2(831f, -265f),
				sprite_name = "town0016",
				sub_spot = false,
				type = GDSTownConfig.SPOT_TYPE.LOTTERY_ROULETTE,
				type_sub = 0
			};
			mainMenuLotLoader.Build(param2);
			MenuBoost.SetPreset(MenuBoost.Preset.Shop);
			break;
		}
		case Menu.Book:
			MenuBoost.SetPreset(MenuBoost.Preset.NormalA);
			break;
		}
		// Deactivating the hierarchy is the last step, so nothing later in this coroutine needs an
		// active object.
		if (Root != null)
		{
			Root.SetActive(false);
		}
	}

	/// <summary>
	/// Closes the current menu and optionally fades out, with character menus forced to the top
	/// layer. It then pops banner text for some types, pops one boost/background level and destroys
	/// the root. After restoring one main status level, it reopens the previous menu from history.
	/// If there is none, it returns to the field.
	/// </summary>
	public IEnumerator EndSubMenu(GameObject _now_menu_root, bool _is_fade, MenuFade.FadeDepth _fade_dpt = MenuFade.FadeDepth.Bottom)
	{
		MainMenuBase now_menu = _now_menu_root.GetComponentInChildren<MainMenuBase>();
		if (_is_fade)
		{
			MenuFade.FadeDepth depth = _fade_dpt;
			if (now_menu != null && (now_menu.MenuType == Menu.MyChara || now_menu.MenuType == Menu.PartyIn || now_menu.MenuType == Menu.PartyOut || now_menu.MenuType == Menu.StatusCheck))
			{
				depth = MenuFade.FadeDepth.Top;
			}
			GameManager.DisableUIControl();
			MenuFade.PlayFadeOut(false, depth);
			while (!MenuFade.IsFadeOut())
			{
				yield return null;
			}
		}
		if (now_menu != null)
		{
			// Only these menu types pop NoticeBanner base text, and Purpose also resets
			// TrialReset.
			switch (now_menu.MenuType)
			{
			case Menu.Letter:
			case Menu.Friend:
			case Menu.Book:
				NoticeBanner.PopBaseText();
				break;
			case Menu.Item:
			case Menu.Settings:
			case Menu.FairyShop:
				NoticeBanner.PopBaseText();
				break;
			case Menu.MyChara:
				NoticeBanner.PopBaseText();
				break;
			case Menu.QuestList:
				NoticeBanner.PopBaseText();
				break;
			case Menu.Purpose:
				NoticeBanner.PopBaseText();
				TrialReset.ResetPos();
				break;
			}
		}
		MenuBoost.PopPreset(-1);
		MenuCommonBG.PopState(-1);
		if ((bool)_now_menu_root)
		{
			UnityEngine.Object.Destroy(_now_menu_root);
			// Waits one frame so the destroyed menu is gone before the next step.
			yield return null;
		}
		if (m_loop_stack.Count > 0)
		{
			m_loop_stack.Pop().PopState();
		}
		MenuEventManager.ExecEvent(MenuEventManager.EventType.CLOSE_BAG_MENU, null, null, null, null);
		MainMenuBase menu_script = null;
		m_now_menu_prefab = PopMenu();
		// Reopening reuses the level pushed when that menu first opened, so no new loop, boost or
		// background state is pushed here.
		if (m_now_menu_prefab != Menu.None)
		{
			MenuResourceManager.LoadResource(m_menu_id_table[m_now_menu_prefab], 0);
			while (!MenuResourceManager.IsLoadedResource(m_menu_id_table[m_now_menu_prefab]))
			{
				yield return null;
			}
			GameObject menu = GetMenuPrefab(m_now_menu_prefab);
			menu_script = menu.GetComponentInChildren<MainMenuBase>();
			if ((bool)menu_script)
			{
				menu_script.BugMenu = this;
				// The reopened menu takes its scene root from the menu just closed.
				menu_script.SceneRoot = now_menu.SceneRoot;
				menu_script.MenuType = m_now_menu_prefab;
			}
			MenuResourceManager.RemoveResource(m_menu_id_table[m_now_menu_prefab]);
		}
		// Saving is skipped while a MenuTalk instance exists.
		if (IsSaveEnable())
		{
			PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
		}
		// A null menu_script is the return-to-field case: the root is reactivated, the map
		// restored and the end callback run.
		if (menu_script == null)
		{
			Root.SetActive(true);
			OnEndEvent();
			// A pending auto-move recipe chains straight into the Make menu. The yield break
			// leaves UI control and the busy flag to that new run.
			if (PlayDataManager.PlayerData.AutoMoveRecipeID > 0)
			{
				RunMainMenu(null, Menu.Make);
				yield break;
			}
			// Waits 10 frames before starting the fade-in.
			int delay = 10;
			while (delay > 0)
			{
				delay--;
				yield return null;
			}
			if (IsEnableEndFadeIn)
			{
				while (m_is_wait_end_fadein)
				{
					yield return null;
				}
				MenuFade.PlayFadeIn(true, MenuFade.Depth);
				while (!MenuFade.IsFadeIn())
				{
					yield return null;
				}
			}
			IsEnableEndFadeIn = true;
			GameManager.EnableUIControl();
			m_is_running = false;
		}
	}

	/// <summary>
	/// Unwinds every open level at once, however deep. MenuBoost and MenuCommonBG are popped
	/// Math.Max(1, count) times: three nested menus give 3 pops, and an empty loop stack still
	/// gives 1.
	/// </summary>
	public IEnumerator EndMainMenu(GameObject _now_menu_root)
	{
		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeOut())
		{
			yield return null;
		}
		int level = Math.Max(1, m_loop_stack.Count);
		while (level > 0)
		{
			level--;
			MenuBoost.PopPreset(-1);
			MenuCommonBG.PopState(-1);
		}
		if ((bool)_now_menu_root)
		{
			UnityEngine.Object.Destroy(_now_menu_root);
			yield return null;
		}
		// Pops every saved level, so the state that remains comes from the oldest level, the one
		// captured before the first open.
		while (m_loop_stack.Count > 0)
		{
			m_loop_stack.Pop().PopState();
		}
		MenuEventManager.ExecEvent(MenuEventManager.EventType.CLOSE_BAG_MENU, null, null, null, null);
		if (Root != null)
		{
			Root.SetActive(true);
		}
		// Clears the history so a later EndSubMenu cannot reopen a menu from this chain.
		ClearMenuStack();
		OnEndEvent();
		if (IsSaveEnable())
		{
			PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
		}
		int delay = 10;
		while (delay > 0)
		{
			delay--;
			yield return null;
		}
		if (IsEnableEndFadeIn)
		{
			while (m_is_wait_end_fadein)
			{
				yield return null;
			}
			MenuFade.PlayFadeIn(true, MenuFade.Depth);
			while (!MenuFade.IsFadeIn())
			{
				yield return null;
			}
		}
		IsEnableEndFadeIn = true;
		GameManager.EnableUIControl();
		m_is_running = false;
	}

	/// <summary>
	/// False while a MenuTalk instance exists, so neither end coroutine saves during a talk.
	/// </summary>
	public static bool IsSaveEnable()
	{
		if (MenuTalk.Instance != null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Restores the map's active state once and clears the marker. The callback is cleared before
	/// it is invoked, so a RunMainMenu started from inside it can set a new one without losing it.
	/// </summary>
	private void OnEndEvent()
	{
		if (m_is_enable_save_map_active)
		{
			if (MapManager.GetMainMap() != null)
			{
				MapManager.GetMainMap().SetActive(m_is_save_map_active);
			}
			m_is_enable_save_map_active = false;
		}
		if (m_on_end_event != null)
		{
			Action on_end_event = m_on_end_event;
			m_on_end_event = null;
			on_end_event();
		}
	}

	/// <summary>
	/// Polls every ButtonInfo for flag changes, then refreshes the back name, bag filter and
	/// achievement badge.
	/// </summary>
	private void Update()
	{
		Dictionary<EnableMenu, ButtonInfo>.ValueCollection.Enumerator enumerator = m_bug_button_table.Values.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				ButtonInfo current = enumerator.Current;
				current.Update();
			}
		}
		finally
		{
			((IDisposable)enumerator).Dispose();
		}
		UpdateButtonName();
		UpdateItemOver();
		UpdateAchieve();
		UpdateQuickMenu();
	}

	/// <summary>
	/// Renames the back button only when the player menu state changes.
	/// </summary>
	public void UpdateButtonName()
	{
		if (m_cur_menu_state != PlayDataManager.PlayerData.CurMenuState)
		{
			ChangeBackButtonName(PlayDataManager.PlayerData.CurMenuState);
			m_cur_menu_state = PlayDataManager.PlayerData.CurMenuState;
		}
	}

	/// <summary>
	/// The bag filter is shown when MenuUtil.IsItemOver is true. Its enabled state follows the bag
	/// sprite, so it hides along with that sprite.
	/// </summary>
	private void UpdateItemOver()
	{
		if (!(main.m_BagFilter == null))
		{
			Common.Utility.SetActive(main.m_BagFilter, MenuUtil.IsItemOver());
			if (m_bug_sprite != null)
			{
				Common.Utility.SetEnabled(main.m_BagFilter, m_bug_sprite.enabled);
			}
		}
	}

	/// <summary>
	/// The achievement icon copies the Props sprite's color and enabled state. The badge is active
	/// only when Props is active in the hierarchy and a purpose is complete.
	/// </summary>
	private void UpdateAchieve()
	{
		if (!(main.m_Achieve == null) && !(main.m_AchieveIcon == null) && !(main.m_Props == null))
		{
			UISprite componentInChildren = main.m_Props.GetComponentInChildren<UISprite>();
			if (componentInChildren != null)
			{
				main.m_AchieveIcon.color = componentInChildren.color;
				Common.Utility.SetEnabled(main.m_AchieveIcon, componentInChildren.enabled);
			}
			Common.Utility.SetActive(main.m_Achieve, main.m_Props.activeInHierarchy && PlayDataManager.AchieveStatus.HasCompletePurpose);
		}
	}

	private void UpdateQuickMenu()
	{
	}

	/// <summary>
	/// Example: Item = 100 gives the key "main_menu_enable_100". A missing flag reads as false.
	/// </summary>
	public static bool IsEnableButtonFlag(MenuButtonType _type)
	{
		string key = "main_menu_enable_" + ((int)_type).ToString("d3");
		return PlayDataManager.FlagStatus.GetLocalBitFlag(key, false);
	}

	/// <summary>
	/// A state of 0 gives "Button_Back" because the null suffix adds nothing; state 3 gives
	/// "Button_Back_3".
	/// </summary>
	private void ChangeBackButtonName(GDDPlayerData.MENU_STATE _menu)
	{
		if (m_bug_button_table.ContainsKey(EnableMenu.Back))
		{
			MenuCommonButton button = m_bug_button_table[EnableMenu.Back].button;
			if (button == null)
			{
				return;
			}
			string text = null;
			if ((int)_menu != 0)
			{
				text = "_" + ((int)_menu).ToString();
			}
			m_bug_button_table[EnableMenu.Back].button.name = "Button_Back" + text;
		}
	}

	/// <summary>
	/// Returns null when the Back entry is absent, which is the case before Start fills the table.
	/// </summary>
	public string GetBackButtonName()
	{
		if (m_bug_button_table.ContainsKey(EnableMenu.Back))
		{
			return m_bug_button_table[EnableMenu.Back].button.name;
		}
		return null;
	}
}
