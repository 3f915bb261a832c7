/*
 * Runs the player-character main-menu screen. Start fills a MainMenuLoopController with loops
 * chosen by DefaultSubMenu: party-out, party-in or status-check each get one loop, otherwise the
 * five tab loops are added, and every branch adds chara view and rune check. Start also maps each
 * sub-menu to a resource id and each id to a serialized menu object. It then switches to the
 * default loop once the preloaded resources are ready. Taps, flicks and view or rune requests
 * reach the active loop as named CallEvent calls. Three CharaInfo slots hold the shown party, a
 * guest CharaInfo serves the party and status-check loops, and OnUpdateCharaStatus rebuilds the
 * slots from player data.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// メインメニュー >> 自キャラの画面スクリプト
/// </summary>
public class MenuMyChara : MainMenuBase
{
	/// <summary>
	/// This class only stores these settings and callbacks through the Param property.
	/// </summary>
	[Serializable]
	public class MenuParam
	{
		public GDDCharaStatus m_chara_status;
		public int m_money;
		public int m_yes_se;
		public string m_check_message;
		public Action<Result> m_my_chara_end;
		public Action<bool> m_checkwin_prefinish;

		public MenuParam()
		{ }
	}

	[Serializable]
	public class CharaInfo
	{
		/// <summary>
		/// -1 means the info is not bound to a party slot.
		/// </summary>
		public int m_pt_idx = -1;
		public EasyCapCtx m_cap_ctx;
		public bool m_is_create_chara;
		public EditChara m_edit_chara;
		public GDDCharaStatus m_chara_status;

		public CharaInfo()
		{
			Reset();
		}

		public void Reset()
		{
			m_pt_idx = -1;
			m_cap_ctx = null;
			m_is_create_chara = false;
			m_edit_chara = null;
			m_chara_status = null;
		}

		/// <summary>
		/// This is a shallow copy: both infos point at the same edit chara and capture context, so
		/// Delete on either can destroy objects the other still holds.
		/// </summary>
		public void Copy(CharaInfo _info)
		{
			m_pt_idx = _info.m_pt_idx;
			m_cap_ctx = _info.m_cap_ctx;
			m_is_create_chara = _info.m_is_create_chara;
			m_edit_chara = _info.m_edit_chara;
			m_chara_status = _info.m_chara_status;
		}

		/// <summary>
		/// Only objects this info created itself are destroyed; when m_is_create_chara is false,
		/// the call does nothing and keeps the references.
		/// </summary>
		public void Delete()
		{
			if (m_is_create_chara)
			{
				if (m_edit_chara != null)
				{
					GameObject.Destroy(m_edit_chara.gameObject);
					m_edit_chara = null;
				}
				if (m_cap_ctx != null)
				{
					m_cap_ctx.Destroy();
					m_cap_ctx = null;
				}
			}
		}
	}

	/// <summary>サブメニュー.</summary>
	[Serializable]
	public enum SubMenu
	{
		Rune = 0,
		Equip,
		Status,
		Friend1,
		Friend2,

		/// <summary>
		/// Equals 5, the number of tab entries; sub-menus after it have no tab, and SetCursor
		/// ignores them.
		/// </summary>
		MyCharaNum,
		PartyIn,
		PartyOut,
		StatusCheck,
		CharaView,
		RuneCheck,

		Num,
	}

	/// <summary>処理結果. 次のメニュー遷移に影響する</summary>
	[Serializable]
	public enum Result
	{
		Default,
		PartyIn,
		PartyOut,
	}

	[Serializable]
	public enum ChangeType
	{
		MenuInBegin,              // メニューインの演出開始時.
		MenuInEnd,                // メニューインの演出終了時.
		MenuOutBegin,             // メニューアウトの演出開始時.
		MenuOutEnd,               // メニューアウトの演出終了時.
	};


	[SerializeField]
	private GameObject m_MenuEquip;										// 装備変更メニュー.
	[SerializeField]
	private GameObject m_MenuStatus;									// ステータスメニュー.
	[SerializeField]
	private GameObject m_MenuStatusPanel;                               // ステータスパネル.
	[SerializeField]
	private GameObject m_MenuRune;                                      // ルーンセットメニュー.
	[SerializeField]
	private GameObject m_MenuView;										// キャラクター表示メニュー.

	[SerializeField]
	private GameObject m_Cursor;                                        // 選択中カーソル.
	[SerializeField]
	private UISprite[] m_TitleSprites;                                  // 選択中タイトル.

	[SerializeField]
	private BoxCollider m_TitleDisableCollision;                        // タイトル非表示コリジョン.

	[SerializeField]
	private TweenColor m_ArrowColor;

	[SerializeField]
	private GameObject m_TitleParent;
	[SerializeField]
	private GameObject m_PartyTitleParent;
	[SerializeField]
	private GameObject m_ArrowParent;

	[SerializeField]
	private SubMenu m_DefaultSubMenu = SubMenu.Equip;					// デフォルトのサブメニュー.

	/// <summary>
	/// Several sub-menus map to the same status id, so they share one menu object through
	/// m_menu_res_table.
	/// </summary>
	private Dictionary<SubMenu, string> m_menu_id_table = new Dictionary<SubMenu, string>();		// サブメニューIDテーブル.
	private Dictionary<string, GameObject> m_menu_res_table = new Dictionary<string, GameObject>();	// サブメニューリソーステーブル.

	private MainMenuLoopController m_controller = new MainMenuLoopController();

	private MyCharaLoopRune m_loop_rune = new MyCharaLoopRune();
	private MyCharaLoopEquip m_loop_equip = new MyCharaLoopEquip();
	private MyCharaLoopStatus m_loop_status = new MyCharaLoopStatus();
	private MyCharaLoopFriend m_loop_friend1 = new MyCharaLoopFriend();
	private MyCharaLoopFriend m_loop_friend2 = new MyCharaLoopFriend();
	private MyCharaLoopPartyIn m_loop_party_in = new MyCharaLoopPartyIn();
	private MyCharaLoopPartyOut m_loop_party_out = new MyCharaLoopPartyOut();
	private MyCharaLoopStatusCheck m_loop_status_check = new MyCharaLoopStatusCheck();
	private MyCharaLoopCharaView m_loop_chara_view = new MyCharaLoopCharaView();
	private MyCharaLoopRuneCheck m_loop_rune_check = new MyCharaLoopRuneCheck();

	/// <summary>
	/// Fixed at three slots; the index is the party position and is kept in m_pt_idx.
	/// </summary>
	private CharaInfo[] m_chara_list = new CharaInfo[3];
	private CharaInfo m_guest_chara_info;								// ゲスト情報.

	private readonly string[] PRE_LOAD_RES_LIST = new string[]{
		"MainMenuItemStatus",
		"MainMenuChara",
	};

	private Result m_result = Result.Default;                           // 処理結果.
	private bool m_is_edit_chara;                                       // キャラ表示変更中フラグ.
	private bool m_is_edit_ride;                                        // 騎獣表示変更中フラグ.
	private bool m_is_edit_skill;
	private bool m_is_edit_ability;

	public MainMenuLoopController Controller
	{
		get { return m_controller; }
	}

	public GameObject MenuStatusPanel
	{
		get { return m_MenuStatusPanel; }
	}

	public SubMenu DefaultSubMenu
	{
		get { return m_DefaultSubMenu; }
		set { m_DefaultSubMenu = value; }
	}

	public SubMenu CurrentSubMenu
	{
		get { return (SubMenu)m_controller.CurrentLoopId; }
	}

	public Dictionary<SubMenu, string> MenuIdTable
	{
		get { return m_menu_id_table; }
	}

	public Dictionary<string, GameObject> MenuResTable
	{
		get { return m_menu_res_table; }
	}

	public MyCharaMenuAnime.HorizonDir AnimeDir { get; set; }	// アニメーションの進行方向.

	public IEnumerator Makeing { get; set; }

	public MenuParam Param { get; set; }

	public bool IsArrowEnable
	{
		get
		{
			return m_ArrowParent.activeSelf;
		}
		set
		{ 
			m_ArrowParent.SetActive(value);
		}
	}

	public CharaInfo[] CharaList
	{
		get { return m_chara_list; }
	}

	public Result MenuResult
	{
		get { return m_result; }
		set { m_result = value; }
	}

	public bool IsEditChara
	{
		get { return m_is_edit_chara; }
		set { m_is_edit_chara = value; }
	}

	public bool IsEditRide
	{
		get { return m_is_edit_ride; }
		set { m_is_edit_ride = value; }
	}

	public bool IsEditSkill
	{
		get { return m_is_edit_skill; }
		set { m_is_edit_skill = value; }
	}

	public bool IsEditAbility
	{
		get { return m_is_edit_ability; }
		set { m_is_edit_ability = value; }
	}

	void Awake()
	{
		// The arrow tween ends at 1.25 per colour channel, which is above the usual 0 to 1 range.
		m_ArrowColor.to = new Color(1.25f, 1.25f, 1.25f, 1.0f);

		for (int ii = 0; ii < m_chara_list.Length; ++ii)
		{
			m_chara_list[ii] = new CharaInfo();
		}
		m_guest_chara_info = new CharaInfo();

		// Binds the current slot objects to their loops; OnUpdateCharaStatus has to repeat this
		// because it replaces the slot objects.
		SetupCharaInfo();
	}

	void OnDestroy()
	{
		// タッチ操作用のPlayerモデルを削除.
		for (int ii = 0; ii < PlayDataManager.PlayerData.PartyNum; ++ii)
		{
			// Hides the active main chara model of each party member, using PartyNum rather than
			// the slot count.
			EditChara edit = CharaManager.GetMainChara((uint)ii);
			if (edit != null && edit.gameObject.activeSelf)
			{
				edit.gameObject.SetActive(false);
			}
		}

		m_controller.CallEventAll("OnDestroy");

		MainMenuItemIcon.FinalizeItemIcon();

		foreach (string res in PRE_LOAD_RES_LIST)
		{
			MenuResourceManager.RemoveResource(res);
		}
	}

	IEnumerator Start()
	{
		int idx = 0;

		while (idx < m_chara_list.Length)
		{
			// Every slot reads PartyStatus[idx] for idx 0 to 2, whatever PartyNum is, so
			// PartyStatus needs at least three entries.
			m_chara_list[idx].m_pt_idx = idx;
			m_chara_list[idx].m_chara_status = PlayDataManager.PlayerData.PartyStatus[idx];
			++idx;
		}

		// アイテム一覧のサービス用.
		MainMenuItemIcon.Initialize();

		// プリロード開始.
		foreach (string res in PRE_LOAD_RES_LIST)
		{
			// All loads start here and are awaited at the end of Start, so the setup below runs
			// while they load.
			MenuResourceManager.LoadResource(res, 0);
		}

		// The party and status-check modes skip the five tab loops; only their own loop, chara
		// view and rune check go into the controller.
		if (DefaultSubMenu == SubMenu.PartyOut)
		{
			m_controller.AddLoop((int)SubMenu.PartyOut, m_loop_party_out);
			m_controller.AddLoop((int)SubMenu.CharaView, m_loop_chara_view);
			m_controller.AddLoop((int)SubMenu.RuneCheck, m_loop_rune_check);
		}
		else if (DefaultSubMenu == SubMenu.PartyIn)
		{
			m_controller.AddLoop((int)SubMenu.PartyIn, m_loop_party_in);
			m_controller.AddLoop((int)SubMenu.CharaView, m_loop_chara_view);
			m_controller.AddLoop((int)SubMenu.RuneCheck, m_loop_rune_check);
		}
		else if (DefaultSubMenu == SubMenu.StatusCheck)
		{
			m_controller.AddLoop((int)SubMenu.StatusCheck, m_loop_status_check);
			m_controller.AddLoop((int)SubMenu.CharaView, m_loop_chara_view);
			m_controller.AddLoop((int)SubMenu.RuneCheck, m_loop_rune_check);
		}
		else
		{
			m_controller.AddLoop((int)SubMenu.Rune, m_loop_rune);
			m_controller.AddLoop((int)SubMenu.Equip, m_loop_equip);
			m_controller.AddLoop((int)SubMenu.Status, m_loop_status);
			m_controller.AddLoop((int)SubMenu.Friend1, m_loop_friend1);
			m_controller.AddLoop((int)SubMenu.Friend2, m_loop_friend2);
			m_controller.AddLoop((int)SubMenu.CharaView, m_loop_chara_view);
			m_controller.AddLoop((int)SubMenu.RuneCheck, m_loop_rune_check);
		}

		// The id table always gets all ten entries, even for loops that were not registered.
		m_menu_id_table.Add(SubMenu.Rune, "MainMenuMyCharaRune");
		m_menu_id_table.Add(SubMenu.Equip, "MainMenuEquip");
		m_menu_id_table.Add(SubMenu.Status, "MainMenuMyCharaStatus");
		m_menu_id_table.Add(SubMenu.Friend1, "MainMenuMyCharaStatus");
		m_menu_id_table.Add(SubMenu.Friend2, "MainMenuMyCharaStatus");
		m_menu_id_table.Add(SubMenu.PartyIn, "MainMenuMyCharaStatus");
		m_menu_id_table.Add(SubMenu.PartyOut, "MainMenuMyCharaStatus");
		m_menu_id_table.Add(SubMenu.StatusCheck, "MainMenuMyCharaStatus");
		m_menu_id_table.Add(SubMenu.CharaView, "MainMenuMyCharaView");
		m_menu_id_table.Add(SubMenu.RuneCheck, "MainMenuMyCharaRune");

		m_menu_res_table.Add("MainMenuMyCharaRune", m_MenuRune);
		m_menu_res_table.Add("MainMenuEquip", m_MenuEquip);
		m_menu_res_table.Add("MainMenuMyCharaStatus", m_MenuStatus);
		m_menu_res_table.Add("MainMenuMyCharaView", m_MenuView);

		// Each loop is set up, including ones not added to the controller; the equip loop alone
		// takes an extra false argument.
		m_loop_rune.LoopSetup(this);
		m_loop_equip.LoopSetup(this, false);
		m_loop_status.LoopSetup(this);
		m_loop_friend1.LoopSetup(this);
		m_loop_friend2.LoopSetup(this);
		m_loop_party_out.LoopSetup(this);
		m_loop_party_in.LoopSetup(this);
		m_loop_status_check.LoopSetup(this);
		m_loop_chara_view.LoopSetup(this);
		m_loop_rune_check.LoopSetup(this);

		m_controller.Setup();
		// The registered set depends on DefaultSubMenu, so its own loop exists unless it is
		// MyCharaNum or Num.
		MyCharaLoop loop = m_controller.GetLoop<MyCharaLoop>((int)DefaultSubMenu);
		loop.IsAnimeInOff = true;
		// A ShowMenuID of 5 or more leaves the cursor where it is, because SetCursor ignores it.
		SetCursor((int)loop.ShowMenuID);

		MenuMainStatus.EnableMenu();
		if (loop.IsUseMainStatus)
		{
			MenuMainStatus.PlayAnimeIn(0.0f);
		}
		else
		{
			MenuMainStatus.PlayAnimeOut(0.0f);
		}

		// The three party-related modes show the party title set and hide the tab arrows.
		if (DefaultSubMenu == SubMenu.PartyIn ||
			DefaultSubMenu == SubMenu.PartyOut ||
			DefaultSubMenu == SubMenu.StatusCheck)
		{
			m_TitleParent.SetActive(false);
			m_PartyTitleParent.SetActive(true);
			m_ArrowParent.SetActive(false);
		}

		foreach (string res in PRE_LOAD_RES_LIST)
		{
			// Each preload is awaited in turn, so the first ChangeLoop below runs only after all
			// are loaded.
			while (!MenuResourceManager.IsLoadedResource(res))
				yield return null;
		}

		// メニューリソースが出揃ったので最初のメニュー変更.
		m_controller.ChangeLoop((int)DefaultSubMenu, false);
		yield break;
	}

	void Update()
	{
		// The base menu update runs first, then the active loop.
		MainMenuUpdate();

		m_controller.Update();
	}

	private void OnChangeMenu(GameObject _obj)
	{
		m_controller.CallEvent("OnChangeMenu", _obj);
	}

	/// <summary>
	/// キャラクター情報をループに適用する.
	/// </summary>
	private void SetupCharaInfo()
	{
		m_loop_status.SetCharaInfo(m_chara_list[0]);
		m_loop_friend1.SetCharaInfo(m_chara_list[1]);
		m_loop_friend2.SetCharaInfo(m_chara_list[2]);
		m_loop_party_in.SetCharaInfo(m_guest_chara_info);
		m_loop_party_out.SetCharaInfo(m_guest_chara_info);
		m_loop_status_check.SetCharaInfo(m_guest_chara_info);
	}

	/// <summary>
	/// 自キャラメニューを終了する.
	/// </summary>
	public void EndMyCharaMenu()
	{
		m_controller.CallEvent("MyCharaEnd");
	}

	/// <summary>
	/// メニューバーのカーソルを指定位置に動かす.
	/// </summary>
	/// <param name="_idx"></param>
	public void SetCursor(int _idx)
	{
		// Indexes from MyCharaNum (5) up have no tab sprite; for example StatusCheck (7) returns
		// at once.
		if (_idx >= (int)SubMenu.MyCharaNum)
		{
			return;
		}

		foreach (UISprite sp in m_TitleSprites)
		{
			sp.alpha = 0.75f;
		}

		m_TitleSprites[_idx].alpha = 1.0f;

		// Tabs are 128 units apart, so index 2 puts the cursor at x = 256.
		m_Cursor.transform.localPosition = new Vector3(128.0f * _idx, 0.0f, 0.0f);
	}

	/// <summary>
	/// タイトル下部コリジョンのアクティベート切り替え.
	/// </summary>
	/// <param name="_is_enable"></param>
	public void SetTabControl(bool _is_enable)
	{
		// Inverted: the collision object is active while tab control is disabled.
		m_TitleDisableCollision.gameObject.SetActive(!_is_enable);
	}

	public void OnChangeRightMenu(GameObject _obj)
	{
		m_controller.CallEvent("OnChangeNextMenu", 1);
	}

	public void OnChangeLeftMenu(GameObject _obj)
	{
		m_controller.CallEvent("OnChangeNextMenu", -1);
	}

	public void OnFlickEvent(MenuThrowContents.ThrowInfo _throw)
	{
		// Flicks with a zero direction, or with more vertical than horizontal movement, are
		// ignored; equal magnitudes still count.
		if (_throw.m_dir == Vector2.zero)
			return;
		else if (Mathf.Abs(_throw.m_dir.x) < Mathf.Abs(_throw.m_dir.y))
			return;

		// A rightward or zero-x flick moves to the left menu (-1): (3,1) goes left and (-3,1) goes
		// right.
		if (_throw.m_dir.x >= 0)
		{
			SoundUtil.PlaySE("se_sys_page_change");
			OnChangeLeftMenu(_throw.m_contents.gameObject);
		}
		else
		{
			SoundUtil.PlaySE("se_sys_page_change");
			OnChangeRightMenu(_throw.m_contents.gameObject);
		}
	}

	/// <summary>
	/// Linear scan that skips null slots and returns the first slot whose status IsCompare matches,
	/// or null.
	/// </summary>
	public CharaInfo SearchCharaInfo(GDDCharaStatus _chara_status)
	{
		for (int ii = 0; ii < m_chara_list.Length; ++ii)
		{
			if (m_chara_list[ii] == null)
			{
				continue;
			}
			if (_chara_status.IsCompare(m_chara_list[ii].m_chara_status))
			{
				return m_chara_list[ii];
			}
		}
		return null;
	}

	public void OnUpdateCharaStatus()
	{
		// Every current slot starts in delete_list; slots that match a party member are taken out,
		// and the ones left are deleted after the rebuild.
		List<CharaInfo> check_list = new List<CharaInfo>();
		List<CharaInfo> delete_list = new List<CharaInfo>();

		GDDPlayerData pdata = PlayDataManager.PlayerData;

		for (int ii = 0; ii < m_chara_list.Length; ++ii)
		{
			delete_list.Add(m_chara_list[ii]);
		}

		// At most three party members are matched, since there are only three slots.
		int pt_num = pdata.PartyNum;
		if (pt_num > 3)
		{
			pt_num = 3;
		}
		for (int ii = 0; ii < pt_num; ++ii)
		{
			CharaInfo info = SearchCharaInfo(pdata.PartyStatus[ii]);
			if (info != null)
			{
				check_list.Add(info);
				delete_list.Remove(info);
			}
			else
			{
				// A member with no matching slot gets a fresh info that has only the status and no
				// created models.
				info = new CharaInfo();
				info.m_chara_status = pdata.PartyStatus[ii];
				check_list.Add(info);
			}
		}

		// Example: old slots A, B, C and party B, D gives slots B, new D and an empty info, with A
		// and C deleted below.
		for (int ii = 0; ii < m_chara_list.Length; ++ii)
		{
			if (ii < check_list.Count)
			{
				m_chara_list[ii] = check_list[ii];
				// A reused info may move, so its slot index is rewritten to the new position.
				m_chara_list[ii].m_pt_idx = ii;
			}
			else
			{
				m_chara_list[ii] = new CharaInfo();
				m_chara_list[ii].m_pt_idx = ii;
			}
		}

		// Runs after the slots are replaced, so only infos that were dropped lose the models they
		// created.
		foreach (CharaInfo info in delete_list)
		{
			info.Delete();
		}

		// The slot objects changed, so the loops are bound again before being told about the
		// update.
		SetupCharaInfo();
		m_controller.CallEvent("OnUpdateCharaStatus");
	}

	public void OnChangeCharaView(MyCharaParam _param)
	{
		m_controller.CallEvent("OnChangeCharaView", _param);
	}

	public void OnEndCharaView()
	{
		m_controller.CallEvent("OnEndCharaView");
	}

	public void OnChangeRuneCheck(MyCharaParam _param)
	{
		m_controller.CallEvent("OnChangeRuneCheck", _param);
	}

	public void OnEndRuneCheck()
	{
		m_controller.CallEvent("OnEndRuneCheck");
	}
}


/// <summary>
/// [MyChara], ThrowContents >> Event
/// </summary>
public class MenuMyCharaFlickEvent : MonoBehaviour
{
	private void OnFlicked(MenuThrowContents.ThrowInfo _throw)
	{
		// The scene is searched on each flick; if no menu exists, the flick is dropped.
		MenuMyChara menu = FindObjectOfType(typeof(MenuMyChara)) as MenuMyChara;
		if (menu != null)
		{
			menu.OnFlickEvent(_throw);
		}
	}
}


/// <summary>
/// Carries a character status into OnChangeCharaView and OnChangeRuneCheck.
/// </summary>
public class MyCharaParam
{
	public GDDCharaStatus m_chara_status;
}
