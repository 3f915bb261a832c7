/*
 * Runs the character menu's rune page, where skill and ability runes are equipped, swapped,
 * removed and learned. BuildMenu is a coroutine. It creates the popup windows once and fills the
 * top slot screen. A slot tap then opens the selection screen in Player mode, or shows a read-only
 * status popup in Check mode. Each screen switch goes through ScreenChange, which animates the old
 * panel out, runs delete and create callbacks, animates the new panel in and only then re-enables
 * UI input. m_select_icon_handle and m_select_slot_idx are set when an icon is clicked, and they
 * carry the chosen rune from the status popup to the learn, set, swap and remove handlers.
 */
using UnityEngine;
using Rune = GDSItemConfig.RuneInfo;

/// <summary>
/// メニュー：本人情報：ルーン.
/// </summary>
public class MenuMyCharaRune : MonoBehaviour
{
	/// <summary>
	/// Player edits the player's own equip handles in PlayDataManager.PlayerData. Check only views
	/// CharaStatus, so the swap and icon-click events are left unwired and GetSlotRuneHandle
	/// returns a 0-built handle.
	/// </summary>
	[System.Serializable]
	public enum Mode
	{
		Player,
		Check
	}

	/// <summary>
	/// Only the finish callbacks of ScreenChange assign this, so it keeps the old value while a
	/// transition is still animating.
	/// </summary>
	[System.Serializable]
	public enum Screen
	{
		Top,
		Select,
		CheckRean,
	}

	[SerializeField]
	private GameObject m_ButtonCheckSkill;
	[SerializeField]
	private GameObject m_ButtonCheckAbility;
	/// <summary>
	/// m_ButtonCansel is shown on the top screen, and m_ButtonListCansel on the select screen or
	/// while a Check-mode popup is open. The dialog helpers hide m_ButtonListCansel while a message
	/// or confirmation is up and show it again afterwards.
	/// </summary>
	[SerializeField]
	private GameObject m_ButtonCansel;
	[SerializeField]
	private GameObject m_ButtonListCansel;

	/// <summary>
	/// Each panel is toggled together with its icon object in BuildMenu and in the delete and
	/// create callbacks of the two screen transitions.
	/// </summary>
	[SerializeField]
	private MenuMyCharaRuneTop m_RuneTop;
	[SerializeField]
	private GameObject m_RuneTopIcon;
	[SerializeField]
	private MenuMyCharaRuneSelect m_RuneSelect;
	[SerializeField]
	private GameObject m_RuneSelectIcon;

	[SerializeField]
	private UILabelGradation m_LabelName;
	[SerializeField]
	private UISprite m_SpriteJobIcon;
	[SerializeField]
	private UILabelGradation m_LabelJobName;
	[SerializeField]
	private UILabelGradation m_LabelLevel;

	/// <summary>
	/// The chip counter is shown only on the select screen when it lists skills.
	/// </summary>
	[SerializeField]
	private GameObject m_SkillChip;
	[SerializeField]
	private UILabelGradation m_LabelSkillChipNum;

	/// <summary>
	/// ScreenChange plays all three: m_ButtonAnime for the check buttons, m_TopAnime for the slot
	/// panel and m_SelectAnime for the list panel.
	/// </summary>
	[SerializeField]
	private MyCharaMenuAnime m_ButtonAnime;
	[SerializeField]
	private MyCharaMenuAnime m_TopAnime;
	[SerializeField]
	private MyCharaMenuAnime m_SelectAnime;

	/// <summary>
	/// ShowItemStatus turns this on and HideItemStatus turns it off, so it is active exactly while
	/// a status popup is meant to be open.
	/// </summary>
	[SerializeField]
	private UISprite m_BackCollision;

	public Mode MenuMode { get { return m_mode; } set { m_mode = value; } }
	private Mode		m_mode;

	public Screen ScreenMode { get { return m_screen; } set { m_screen = value; } }
	private Screen		m_screen;

	/// <summary>
	/// These are two instances of the same status prefab. The after popup shows the tapped rune and
	/// its action buttons, and the prev popup shows the rune currently in the target slot for
	/// comparison.
	/// </summary>
	private MainMenuItemStatus	m_prev_item_status;
	private MainMenuItemStatus	m_after_item_status;

	private MenuYesNoWindow			m_yes_no_win;
	private MenuTouchWaitWindow		m_touch_wait_win;

	/// <summary>
	/// OnIconClick sets both of these; the popup handlers then read them. When there is no target
	/// slot, they hold the same 0-built handle and slot value that the read-only entry points pass.
	/// </summary>
	private INVENTORY_HANDLE m_select_icon_handle = new INVENTORY_HANDLE(0);
	private int m_select_slot_idx = 0;

	#region 親画面から設定する値
	public MenuMyChara MyChara { get; set; } 
	public MyCharaParam Param { get; set; }
	/// <summary>
	/// Returns null until Param exists; BuildMenu fills Param before any code reads this.
	/// </summary>
	public GDDCharaStatus CharaStatus { get { return Param != null ? Param.m_chara_status : null; } } 
	public bool IsEnableCansel
	{
		get { return m_ButtonCansel.activeSelf; }
		set { m_ButtonCansel.gameObject.SetActive(value); }
	}
	// ルーン選択画面か
	public bool IsSelectRune { get; set; } 
	#endregion

	//-------------------------
	#region メニューが利用するリソース名の定数
	private const string MENU_YES_NO_WIN_ID		= "YesNoWindow";
	/// <summary>
	/// The item status ID is loaded twice in BuildMenu because it is removed after each instance is
	/// created.
	/// </summary>
	private const string MENU_TCH_WAIT_WIN_ID	= "TouchWaitWindow";
	private const string MENU_ITEM_STATUS		= "MainMenuItemStatus";
	#endregion

	#region MonoBehaviourコールバック
	private void Awake()
	{
	}

	private void OnDestroy()
	{
	}

	/// <summary>
	/// Nothing runs here; the parent screen must start BuildMenu itself.
	/// </summary>
	private System.Collections.IEnumerator Start()
	{
		// フローが親画面から呼んでくれるのでここは未使用にしておく。
		yield break ;
	}
	#endregion

	/// <summary>
	/// メニューの画面を作成する
	/// </summary>
	public System.Collections.IEnumerator BuildMenu()
	{
		// When the parent supplies no parameters, the page shows the player's own status.
		if (Param == null) {
			Param = new MyCharaParam();
			Param.m_chara_status = PlayDataManager.PlayerData.PlayerStatus;
		}

		// はい/いいえウィンドウ
		if (m_yes_no_win == null)
		{
			// The same load, wait, create, reparent and remove pattern repeats for each window.
			// The null guard lets BuildMenu run again without creating duplicates. Each window is
			// parented to this object's parent, so it sits beside the menu rather than inside it.
			MenuResourceManager.LoadResource(MENU_YES_NO_WIN_ID, 0);
			while (!MenuResourceManager.IsLoadedResource(MENU_YES_NO_WIN_ID)) {
				yield return null;    
			} 
			m_yes_no_win = MenuResourceManager.CreateGameObject(MENU_YES_NO_WIN_ID).GetComponent<MenuYesNoWindow>();
			m_yes_no_win.transform.parent = this.transform.parent;
			MenuResourceManager.RemoveResource(MENU_YES_NO_WIN_ID);
		}

		// タッチ待機ウィンドウ
		if (m_touch_wait_win == null)
		{
			MenuResourceManager.LoadResource(MENU_TCH_WAIT_WIN_ID, 0);
			while (!MenuResourceManager.IsLoadedResource(MENU_TCH_WAIT_WIN_ID)) {
				yield return null;
			} 
			m_touch_wait_win = MenuResourceManager.CreateGameObject(MENU_TCH_WAIT_WIN_ID).GetComponent<MenuTouchWaitWindow>();
			m_touch_wait_win.transform.parent = this.transform.parent;
			MenuResourceManager.RemoveResource(MENU_TCH_WAIT_WIN_ID);
		}

		// アイテムステータス：リーン後
		if (m_after_item_status == null)
		{
			MenuResourceManager.LoadResource(MENU_ITEM_STATUS, 0);
			while (!MenuResourceManager.IsLoadedResource(MENU_ITEM_STATUS))	{ yield return null; } 
			m_after_item_status = MenuResourceManager.CreateGameObject(MENU_ITEM_STATUS).GetComponent<MainMenuItemStatus>();
			m_after_item_status.transform.parent = this.transform.parent;
			MenuResourceManager.RemoveResource(MENU_ITEM_STATUS);
		}

		// アイテムステータス：リーン前
		if (m_prev_item_status == null)
		{
			// This block must come after the after-popup block because its position is derived
			// from the after popup. In the reverse order, m_after_item_status would still be null
			// here.
			MenuResourceManager.LoadResource(MENU_ITEM_STATUS, 0);
			while (!MenuResourceManager.IsLoadedResource(MENU_ITEM_STATUS)) { yield return null; } 
			m_prev_item_status = MenuResourceManager.CreateGameObject(MENU_ITEM_STATUS).GetComponent<MainMenuItemStatus>();
			m_prev_item_status.transform.parent = this.transform.parent;
			// The prev popup is placed 100 units above the after popup, so the two stack
			// vertically for comparison.
			m_prev_item_status.transform.localPosition = m_after_item_status.transform.localPosition + new Vector3(0f,100f);
			MenuResourceManager.RemoveResource(MENU_ITEM_STATUS);
		}

		// キャラ情報
		m_LabelName.text = CharaStatus.Name;
		m_SpriteJobIcon.spriteName = MenuUtil.GetJobSpriteName(CharaStatus.CurJobID);
		m_LabelJobName.text = GDSCharaParam.GetJobName(CharaStatus.CurJobID);
		// The level shown is for the current job only, looked up by CurJobID.
		m_LabelLevel.text = CharaStatus.GetJobLv(CharaStatus.CurJobID).ToString();


		// スロット画面
		m_RuneTop.gameObject.SetActive(true);
		m_RuneTop.DeleteIcon();
		m_RuneTop.Setup(CharaStatus, MenuMode);
		// Slot taps are wired in both modes; swaps and icon clicks are wired only in the Player
		// branch below.
		m_RuneTop.OnSkillSelectEvent = OnSelectSkill;
		m_RuneTop.OnAbilitySelectEvent = OnSelectAbility;
		m_RuneTopIcon.SetActive(true);

		// セレクト画面
		m_RuneSelect.DeleteIcon();
		m_RuneSelect.gameObject.SetActive(false);
		m_RuneSelectIcon.SetActive(false);

		// スキルチップ
		m_SkillChip.SetActive(false);

		// 一覧用キャンセルボタン
		m_ButtonListCansel.SetActive(false);
		// キャンセルボタン
		m_ButtonCansel.SetActive(true);

		if (m_mode == Mode.Player)
		{
			m_RuneTop.OnSkillSwapEvent = OnSkillSwap;
			m_RuneTop.OnAbilitySwapEvent = OnAbilitySwap;

			m_RuneSelect.OnIconClickEvent = OnIconClick;

			// The chip count label is filled only in Player mode; in Check mode it is never shown.
			m_LabelSkillChipNum.text = PlayDataManager.PlayerData.SkillChip.ToString();

			// 確認ボタン群
			m_ButtonCheckAbility.SetActive(true);
			m_ButtonCheckSkill.SetActive(true);
		}
		else
		{
			// 確認ボタン群
			m_ButtonCheckAbility.SetActive(false);
			m_ButtonCheckSkill.SetActive(false);
		}
	}


	/// <summary>
	/// In Player mode the page fades out before handing back to the parent. In Check mode the
	/// parent's OnEndRuneCheck is called at once, with no fade.
	/// </summary>
	private void OnEndMyCharaMenu(GameObject _obj)
	{
		if (m_mode != Mode.Check)
		{
			StartCoroutine(EndMyCharaMenu());
		}
		else if (MyChara != null)
		{
			MyChara.OnEndRuneCheck();
		}
	}

	/// <summary>
	/// The list opens read-only, with slot -1 and a 0-built handle, so no slot is targeted.
	/// </summary>
	private void OnCheckSkill(GameObject _obj)
	{
		// スキル
		ToRuneSelectScreen(MenuMyCharaRuneSelect.RuneMode.Skill, MenuMyCharaRuneSelect.CtrlMode.ReadOnly, -1, new INVENTORY_HANDLE(0));
	}

	private void OnCheckAbility(GameObject _obj)
	{
		// アビリティ
		ToRuneSelectScreen(MenuMyCharaRuneSelect.RuneMode.Ability, MenuMyCharaRuneSelect.CtrlMode.ReadOnly, -1, new INVENTORY_HANDLE(0));
	}

	/// <summary>
	/// In Player mode the select screen opens aimed at slot _idx together with its current equip
	/// handle. In Check mode the rune's item ID is read straight from CharaStatus; an ID of 0 means
	/// an empty slot and the tap is ignored.
	/// </summary>
	private void OnSelectSkill(int _idx)
	{
		if (m_mode == Mode.Player)
		{
			ToRuneSelectScreen(MenuMyCharaRuneSelect.RuneMode.Skill, MenuMyCharaRuneSelect.CtrlMode.Default, _idx, PlayDataManager.PlayerData.CurEquipHandle.skill_slot[_idx]);
		}
		else
		{
			if (CharaStatus.SkillSlot[_idx] == 0) { return; }
			ShowItemStatus(_idx, GameDataManager.ItemConfig.SearchRune(CharaStatus.SkillSlot[_idx]));
		}
	}

	private void OnSelectAbility(int _idx)
	{
		if (m_mode == Mode.Player)
		{
			ToRuneSelectScreen(MenuMyCharaRuneSelect.RuneMode.Ability, MenuMyCharaRuneSelect.CtrlMode.Default, _idx, PlayDataManager.PlayerData.CurEquipHandle.ability_slot[_idx]);
		}
		else
		{
			if (CharaStatus.AbilitySlot[_idx] == 0) { return; }
			ShowItemStatus(_idx, GameDataManager.ItemConfig.SearchRune(CharaStatus.AbilitySlot[_idx]));
		}
	}

	/// <summary>
	/// If the popup is open, the tap closes it, but it is ignored while the popup is still
	/// animating. If no popup is open, the tap returns to the top screen.
	/// </summary>
	private void OnListCansel(GameObject _obj)
	{

		if (m_after_item_status.IsVisible)
		{
			if (!m_after_item_status.IsPlaying)
			{
				HideItemStatus();
			}
		}
		else
		{
			ToRuneTopScreen();
		}
	}

	/// <summary>
	/// Both handles are read before either write. For example, slot 1 = A and slot 2 = B become 1 =
	/// B and 2 = A, whereas writing first would copy one handle into both slots.
	/// </summary>
	private void OnSkillSwap(int _idx1, int _idx2)
	{
		GDDPlayerData.EquipHandle equip_handle = PlayDataManager.PlayerData.CurEquipHandle;
		INVENTORY_HANDLE handle1 = equip_handle.skill_slot[_idx1];
		INVENTORY_HANDLE handle2 = equip_handle.skill_slot[_idx2];
		PlayDataManager.PlayerData.SetSkill(_idx1, handle2, false);
		PlayDataManager.PlayerData.SetSkill(_idx2, handle1, false);
		if(MyChara != null)
		{
			MyChara.IsEditSkill = true;
		}
	}

	private void OnAbilitySwap(int _idx1, int _idx2)
	{
		GDDPlayerData.EquipHandle equip_handle = PlayDataManager.PlayerData.CurEquipHandle;
		INVENTORY_HANDLE handle1 = equip_handle.ability_slot[_idx1];
		INVENTORY_HANDLE handle2 = equip_handle.ability_slot[_idx2];
		PlayDataManager.PlayerData.SetAbility(_idx1, handle2, false);
		PlayDataManager.PlayerData.SetAbility(_idx2, handle1, false);
		// After an ability swap the status is recomputed with UpadateEquipStatus(true).
		PlayDataManager.PlayerData.PlayerStatus.UpadateEquipStatus(true);
		if (MyChara != null)
		{
			MyChara.IsEditAbility = true;
		}
	}

	/// <summary>
	/// Removal is refused when it would leave fewer than one skill; abilities have no such floor.
	/// Otherwise the removal is wrapped in an action and runs only after the yes/no dialog confirms
	/// it, with the rune's name substituted for &lt;SKILL_NAME&gt;.
	/// </summary>
	private void OnRemoveRune()
	{
		GDDPlayerData player_data = PlayDataManager.PlayerData;
		INVENTORY_HANDLE del_handle = GetSlotRuneHandle(m_select_slot_idx);

		bool is_delete = true;
		if (m_RuneSelect.CurRuneMode == MenuMyCharaRuneSelect.RuneMode.Skill && player_data.PlayerStatus.SkillNum <= 1)
		{
			is_delete = false;
		}

		if (!is_delete)
		{
			ShowError(GameDataManager.SystemText.SearchTextString("myrune_win_chk_rean", 4));
		}
		else
		{
			// チェック処理
			System.Action chk_dlg = new System.Action(() => {

				// 外す
				if (m_RuneSelect.CurRuneMode == MenuMyCharaRuneSelect.RuneMode.Skill)
				{
					// スキル
					for (int i = 0; i < 8; ++i)
					{
						// The slot is matched by handle key across eight slots. Only the first
						// match is removed, and the loop then stops.
						if (player_data.CurEquipHandle.skill_slot[i].key != del_handle.key) { continue; }
						PlayDataManager.PlayerData.RemoveSkill(i);
						if (MyChara != null)
						{
							MyChara.IsEditSkill = true;
						}
						break;
					}
				}
				else
				{
					// アビリティ
					for (int i = 0; i < 8; ++i)
					{
						if (player_data.CurEquipHandle.ability_slot[i].key != del_handle.key) { continue; }

						PlayDataManager.PlayerData.RemoveAbility(i, true);
						if (MyChara != null)
						{
							MyChara.IsEditAbility = true;
						}
						break;
					}
				}

				// Input stays off until Hide finishes and calls ToRuneTopScreen, whose
				// ScreenChange re-enables it.
				if (m_after_item_status.IsVisible)
				{
					GameManager.DisableUIControl();
				}
				HideItemStatus(()=>{

					ToRuneTopScreen();

				});
			});

			// アイテムを取得
			Rune item = GameDataManager.ItemConfig.SearchRune(PlayDataManager.InventoryStatus.GetItemID(del_handle));
			// If the rune cannot be found in the config, no dialog is shown, so the removal action
			// never runs.
			if (item == null) { return; }

			// メッセージテキストを取得
			string message = GameDataManager.SystemText.SearchTextString("myrune_win_chk_rean", 3);
			message = message.Replace("<SKILL_NAME>", item.GetName());

			// 表示
			ShowYesNo(message, chk_dlg);
		}
	}

	/// <summary>
	/// When MenuUtil.GetExcludeShareAbilitySlot returns an index of 0 or more for this item, that
	/// slot replaces the tapped one. The popup, and any later set or swap, then target that slot.
	/// </summary>
	private void OnIconClick(int _slot_idx, INVENTORY_HANDLE _handle)
	{
		int slot_idx = _slot_idx;

		uint item_id = PlayDataManager.InventoryStatus.GetItemID(_handle);
		int exc_eqip_slot_idx = MenuUtil.GetExcludeShareAbilitySlot(CharaStatus, item_id);
		if (exc_eqip_slot_idx >= 0)
		{
			slot_idx = exc_eqip_slot_idx;
		}

		m_select_icon_handle = _handle;
		m_select_slot_idx = slot_idx;
        ShowItemStatus(slot_idx, GameDataManager.ItemConfig.SearchRune(item_id));
	}

	/// <summary>
	/// This is the learn flow. It first checks that the player has enough chips. It then asks for
	/// confirmation with the cost, locks input and the list cancel button, and runs RearnRune.
	/// rean_dlg restores input; on failure it closes the popup, and on success it updates the
	/// display and shows a learned message.
	/// </summary>
	private void OnReanSkill()
	{
		Rune rune_info = GameDataManager.ItemConfig.SearchRune(PlayDataManager.InventoryStatus.GetItemID(m_select_icon_handle));
		if (rune_info == null) { return; }

		int need_chip_num = (int)rune_info.GetNeedSkillTip();
		int now_chip_num = PlayDataManager.PlayerData.SkillChip;

		if (now_chip_num < need_chip_num)
		{
			ShowError(GameDataManager.SystemText.SearchTextString("myrune_win_chk_rean", 1));
		}
		else
		{
			// チェック処理
			System.Action chk_dlg = new System.Action(() => {
				GameManager.DisableUIControl();
				m_ButtonListCansel.SetActive(false);

				System.Action<bool> rean_dlg = (bool rslt) => {

					m_ButtonListCansel.SetActive(true);
					GameManager.EnableUIControl();

					// 失敗
					if (!rslt)
					{
						HideItemStatus();
						return;
					}

					// スキルチップ
					int next_chip_num = 0;
					next_chip_num = PlayDataManager.PlayerData.SkillChip;

					need_chip_num = Mathf.Max(next_chip_num - now_chip_num,0);
				    // The chip label counts from the old value to the new one over 0.25 s. For
				    // example, with now 30, next 20 and r 0.5, Lerp gives 25.
				    StartCoroutine(Common.Enumerator.TimeAnimation((p, r) => {
				        float num = Mathf.Lerp(now_chip_num, next_chip_num, r);
				        m_LabelSkillChipNum.text = Mathf.RoundToInt(num).ToString();
				    }, null, 0.25f));

					// The rune is marked learned before the list is rebuilt, so the refreshed
					// icons show the new state.
					rune_info.SetLearned(true);
					m_RuneSelect.Setup(CharaStatus, m_RuneSelect.CurRuneMode, m_RuneSelect.CurCtrlMode, m_select_slot_idx, GetSlotRuneHandle(m_select_slot_idx), true);

					// アビリティ
					if (rune_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.SKILL_RUNE)
					{
						PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.ABILITY_ACQUISITION);
					}

					// メッセージテキストを取得
					string message = GameDataManager.SystemText.SearchTextString("myrune_win_chk_rean", 5);
					message = message.Replace("<SKILL_NAME>", rune_info.GetName());

					// 表示
					ShowCheck(message, () => {

						HideItemStatus();

						MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.RUNE_GET, 0f);

					});

					// SE
					SoundUtil.PlaySE("se_rune_learned");
				};

				StartCoroutine(RearnRune(rune_info, rean_dlg));
			});

			// メッセージテキストを取得
			string message = GameDataManager.SystemText.SearchTextString("myrune_win_chk_rean");
			// The cost shown here is the rune's chip requirement as read before the dialog opened.
			message = message.Replace("<SKILL_CHIP>", need_chip_num.ToString());

			// 表示
			ShowYesNo(message, chk_dlg);
		}
	}

	private void OnSetRune()
	{
		// SetRune(-1) appends the rune after the last filled slot instead of replacing one.
		if (IsCheckEnableEquipRune(m_select_icon_handle))
		{
			SetRune(-1, m_select_icon_handle);
			if (m_after_item_status.IsVisible)
			{
				GameManager.DisableUIControl();
			}
			HideItemStatus(()=>{

				// SE
				SoundUtil.PlaySE("se_rune_set");

				// 画面遷移
				ToRuneTopScreen();

			});
		}
		else
		{
			ShowError(GameDataManager.SystemText.SearchTextString("myrune_win_chk_rean", 2));
		}
	}

	/// <summary>
	/// If the picked rune already sits in another slot of the same kind, the two slots swap. For
	/// example, with target 0 and the rune in slot 3, slots 0 and 3 exchange. Otherwise the rune
	/// overwrites the target slot.
	/// </summary>
	private void OnSwapRune()
	{
		if (IsCheckEnableEquipRune(m_select_icon_handle))
		{
			int equiped_slot = GetEquipedSlot(m_select_icon_handle);
			if (equiped_slot >= 0)
			{
				if (m_RuneSelect.CurRuneMode == MenuMyCharaRuneSelect.RuneMode.Skill)
				{
					OnSkillSwap(m_select_slot_idx, equiped_slot);
				}
				else
				{
					OnAbilitySwap(m_select_slot_idx, equiped_slot);
				}
			}
			else
			{
				SetRune(m_select_slot_idx, m_select_icon_handle);
			}

			if (m_after_item_status.IsVisible)
			{
				GameManager.DisableUIControl();
			}
			HideItemStatus(()=>{

				// 画面遷移
				ToRuneTopScreen();

			});
		}
		else
		{
			ShowError(GameDataManager.SystemText.SearchTextString("myrune_win_chk_rean", 2));
		}
	}


	/// <summary>
	/// Input is left disabled here; after the fade completes, MyChara.EndMyCharaMenu takes over.
	/// </summary>
	private System.Collections.IEnumerator EndMyCharaMenu()
	{
		GameManager.DisableUIControl();

		MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Top);
		while (!MenuFade.IsFadeOut()) { yield return null; }

		if (MyChara != null)
		{
			MyChara.EndMyCharaMenu();
		}
	}

	/// <summary>
	/// During a talk event no request is sent. The rune is queued with MenuTalk, the cost is taken
	/// locally and clamped at 0 (3 chips with a cost of 5 leaves 0), and the callback receives true
	/// at once. Otherwise the server request is polled each frame through is_wait; a failure shows
	/// the retry message, and the callback gets the result either way.
	/// </summary>
	private System.Collections.IEnumerator RearnRune(Rune _rune_info, System.Action<bool> _dlg)
	{
		if (PlayDataManager.IsRunningTalkEventFlg)
		{
			MenuTalk.AddLearnRune(_rune_info.item_id);
			PlayDataManager.PlayerData.SkillChip -= (int)_rune_info.GetNeedSkillTip();
			if (PlayDataManager.PlayerData.SkillChip < 0)
			{
				PlayDataManager.PlayerData.SkillChip = 0;
			}
			_dlg(true);
			yield break ;
		}


		bool result = false;
		bool is_wait = true;

		StartCoroutine(MenuGameDataUtil.SendRunLearnRune(_rune_info.item_id, (bool b) => {
			result = b;
			is_wait = false;
		}));

		while (is_wait)
		{
			yield return null;
		}

		if (!result)
		{
			// 通信エラー表示
			NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
		}

		if (_dlg != null)
		{
			_dlg(result);
		}
	}

	/// <summary>
	/// Only EquipSlot[0] is checked. With it empty, any rune is allowed; with it filled, the rune
	/// must exist in the config and accept that item ID.
	/// </summary>
	private bool IsCheckEnableEquipRune(INVENTORY_HANDLE _handle)
	{
		// 武器を装備しているならチェック
		if (CharaStatus.EquipSlot[0] != null)
		{
			uint equip_id = CharaStatus.EquipSlot[0].item_id;

			Rune rune_info = GameDataManager.ItemConfig.SearchRune(PlayDataManager.InventoryStatus.GetItemID(_handle));
			if (rune_info != null && rune_info.IsEnableEquip(equip_id))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// This hides the top buttons and the parent's arrows and then locks input. ScreenChange runs
	/// delete_dlg to tear down the top panel and create_dlg to set up the list for this mode, slot
	/// and handle. finish_dlg then sets Screen.Select and queues the tutorial after 0.3 s.
	/// </summary>
	private void ToRuneSelectScreen(MenuMyCharaRuneSelect.RuneMode _rune_mode, MenuMyCharaRuneSelect.CtrlMode _ctrl_mode, int _idx, INVENTORY_HANDLE _handle)
	{
		this.IsSelectRune = true;

		System.Action finish_dlg = () => {
			m_screen = Screen.Select;

			//初回のみメイン画面のアニメ終了後にタッチ
			StartCoroutine(MenuTutorial.ShowTutorialText_Coroutine(MenuTutorial.MESSAGE_TYPE.MENU_SKILL_RUNE, 0.3f));
		};
		System.Action create_dlg = () => {
			m_RuneSelect.gameObject.SetActive(true);
			m_RuneSelectIcon.SetActive(true);
			m_RuneSelect.Setup(CharaStatus, _rune_mode, _ctrl_mode, _idx, _handle, false);
			if (_rune_mode == MenuMyCharaRuneSelect.RuneMode.Skill)
			{
				m_SkillChip.SetActive(true);
			}
		};
		System.Action delete_dlg = () => {
			m_RuneTop.DeleteIcon();
			m_RuneTop.gameObject.SetActive(false);
			m_RuneTopIcon.SetActive(false);
			m_ButtonListCansel.SetActive(true);
		};

		m_ButtonCheckSkill.SetActive(false);
		m_ButtonCheckAbility.SetActive(false);
		m_ButtonCansel.SetActive(false);
		if (MyChara != null)
		{
			MyChara.IsArrowEnable = false;
		}

		GameManager.DisableUIControl();
		StartCoroutine(ScreenChange(Screen.Select, create_dlg, delete_dlg, finish_dlg));
	}

	/// <summary>
	/// This mirrors ToRuneSelectScreen. Tearing down the list also refreshes the main status menu.
	/// The buttons, the arrows and Screen.Top are restored only in finish_dlg, after the top panel
	/// has slid in.
	/// </summary>
	private void ToRuneTopScreen()
	{
		this.IsSelectRune = false;

		System.Action finish_dlg = () => {
			m_ButtonCheckSkill.SetActive(true);
			m_ButtonCheckAbility.SetActive(true);
			m_ButtonCansel.SetActive(true);
			if(MyChara != null)
			{
				MyChara.IsArrowEnable = true;
			}
			m_screen = Screen.Top;
		};
		System.Action create_dlg = () => {
			m_RuneTop.gameObject.SetActive(true);
			m_RuneTopIcon.SetActive(true);
			m_RuneTop.Setup(CharaStatus, MenuMode);
		};
		System.Action delete_dlg = () => {
			m_RuneSelect.DeleteIcon();
			m_RuneSelect.gameObject.SetActive(false);
			m_RuneSelectIcon.SetActive(false);
			m_SkillChip.SetActive(false);
			m_ButtonListCansel.SetActive(false);

			MenuMainStatus.UpdateMainStatusMenu(true);
		};
			
		GameManager.DisableUIControl();
		StartCoroutine(ScreenChange(Screen.Top, create_dlg, delete_dlg, finish_dlg));
	}

	/// <summary>
	/// Input is locked for the whole switch and unlocked after _finish runs. Delete and create are
	/// separated by frame yields and a 0.1 s wait. The button animations are started but not
	/// awaited; only the panel animations are awaited.
	/// </summary>
	private System.Collections.IEnumerator ScreenChange(Screen _screen, System.Action _create, System.Action _delete, System.Action _finish = null)
	{
		GameManager.DisableUIControl();
		yield return null;

		// 確認ボタンとかを退場させる
		StartCoroutine(m_ButtonAnime.PlayOut());

		// 画面外退場
		if (_screen == Screen.Select)
		{
			// The list panel is parked one screen height below before the top panel slides out to
			// the left, so the list later enters from below.
			m_SelectAnime.transform.localPosition = new Vector3(0f,-Common.UI.ScreenSize.y);
			m_TopAnime.Dir = MyCharaMenuAnime.HorizonDir.Left;
			yield return StartCoroutine(m_TopAnime.PlayOut());
		}
		else
		{
			yield return StartCoroutine(m_SelectAnime.PlayOut());
		}

		// 削除処理
		if(_delete != null)
		{
			_delete();
		}
		yield return null;

		// 生成処理
		if(_create != null)
		{
			_create();
		}
		yield return null;

		// 生成待ち
		yield return new WaitForSeconds(0.1f);

		// 確認ボタンとかを入場させる
		StartCoroutine(m_ButtonAnime.PlayIn());
		if (_screen == Screen.Select)
		{
			yield return StartCoroutine(m_SelectAnime.PlayIn());
		}
		else
		{
			m_TopAnime.Dir = MyCharaMenuAnime.HorizonDir.Left;
			yield return StartCoroutine(m_TopAnime.PlayIn());
		}

		// 終了処理
		if(_finish != null)
		{
			_finish();
		}

		GameManager.EnableUIControl();
	}
	
	/// <summary>
	/// Three cases are chosen here. A missing rune, or the slot's own rune tapped in Default mode,
	/// shows the slot rune with no comparison. Default mode in Player shows the tapped rune, its
	/// lock and equip state and the slot rune for comparison. Every other case shows the tapped
	/// rune with learning disabled.
	/// </summary>
	private void ShowItemStatus(int _slot_idx, Rune _rune_info)
	{
		// スロットのスキルの取得
		Rune slot_info = GetSlotRuneInfo(_slot_idx);
		// 同じスキルのステータスを見ているときは比較用ステータスを出さないためのパラメータ
		bool is_already_equip = false;

		// アイテムステータス設定
		MainMenuItemStatus.ItemParam after_param = new MainMenuItemStatus.ItemParam();
		// slot_info == _rune_info compares the config entries returned by SearchRune, so tapping
		// the rune that already fills the slot takes this branch.
		if (_rune_info == null || (m_RuneSelect.CurCtrlMode == MenuMyCharaRuneSelect.CtrlMode.Default && slot_info == _rune_info))
		{
			after_param.m_item_info = slot_info;
			after_param.m_is_lock_skill	= false;
			after_param.m_is_equip = false;
			after_param.m_equ_info = after_param.m_item_info;
			after_param.m_is_disable_rean = m_mode != Mode.Player;
			after_param.m_is_use_btn_rune = true;

			is_already_equip = true;
		}
		else
		{
			if (m_RuneSelect.CurCtrlMode == MenuMyCharaRuneSelect.CtrlMode.Default && m_mode == Mode.Player)
			{
				after_param.m_item_info		= _rune_info;
				after_param.m_is_lock_skill = MenuUtil.IsLockSkillRune(_rune_info);
				after_param.m_is_equip = IsCheckEquiped(m_select_icon_handle);
				// Learning is disabled for an equipped rune whose target index lies past the
				// equipped count. For example, with 3 equipped, slot 5 is disabled and slot 1
				// stays enabled.
				after_param.m_is_disable_rean = after_param.m_is_equip && !(_slot_idx < GetEquipedRuneNum());
				if (!after_param.m_is_lock_skill)
				{
					after_param.m_equ_info		= GetSlotRuneInfo(_slot_idx);
				}
				after_param.m_is_use_btn_rune = true;
			}
			else
			{
				after_param.m_item_info		= _rune_info;
				after_param.m_is_lock_skill = m_mode == Mode.Player ? MenuUtil.IsLockSkillRune(_rune_info) : false;
				after_param.m_is_equip = m_mode == Mode.Player ? IsCheckEquiped(m_select_icon_handle) : false;
				after_param.m_is_disable_rean = true ;	// 他人のは出さない
				if (!after_param.m_is_lock_skill)
				{
					after_param.m_equ_info		= GetSlotRuneInfo(_slot_idx);
				}
				after_param.m_is_use_btn_rune = true;
			}
		}
		m_after_item_status.OnReanFunc = OnReanSkill;
		m_after_item_status.OnSetRuneFunc = OnSetRune;
		m_after_item_status.OnRemoveRune = OnRemoveRune;
		m_after_item_status.OnSwapRune = OnSwapRune;
		m_after_item_status.OnWindowOutFunc = () => { HideItemStatus(); };
		m_after_item_status.RootOffset.transform.localPosition = new Vector3(14f,-476f);
		m_after_item_status.SetupItem(after_param);
		StartCoroutine(m_after_item_status.Show());

		// リーン前のアイテムステータス
		if (m_mode == Mode.Player)
		{
			INVENTORY_HANDLE handle = GetSlotRuneHandle(_slot_idx);
			// The comparison popup appears only when the slot holds a rune, a different and
			// unlocked rune was tapped, and the mode is Player.
			if (!handle.IsNull && // 両方あるかつ違うものが選択されてロックされていないときに
				_rune_info != null &&
				!is_already_equip &&
				!after_param.m_is_lock_skill)
			{
				MainMenuItemStatus.ItemParam prev_param = new MainMenuItemStatus.ItemParam();
				prev_param.m_item_info = GameDataManager.ItemConfig.SearchRune(PlayDataManager.InventoryStatus.GetItemID(handle));
				prev_param.m_equ_prev = true;
				m_prev_item_status.RootOffset.transform.localPosition = new Vector3(14f,-251f);
				m_prev_item_status.SetupItem(prev_param);
				StartCoroutine(m_prev_item_status.Show());
			}
		}

		// 別モードへのボタン
		if (m_mode == Mode.Check)
		{
			m_ButtonListCansel.SetActive(true);
		}
		if (m_screen == Screen.Top)
		{
			m_ButtonCansel.SetActive(false);
		}
		m_BackCollision.gameObject.SetActive(true);


		if(MyChara != null)
		{
			// Parent tab switching is blocked while the popup is open; HideItemStatus restores it.
			MyChara.SetTabControl(false);
		}
	}

	/// <summary>
	/// This reverses the button, collision and tab changes made by ShowItemStatus. _dlg goes only
	/// to the after popup's Hide, so it runs only when that popup was visible.
	/// </summary>
	private void HideItemStatus(System.Action _dlg = null)
	{
		m_BackCollision.gameObject.SetActive(false);
		if (m_mode == Mode.Check)
		{
			m_ButtonListCansel.SetActive(false);
		}
		if (m_screen == Screen.Top)
		{
			m_ButtonCansel.SetActive(true);
		}

		if (MyChara != null)
		{
			MyChara.SetTabControl(true);
		}

		if (m_prev_item_status.IsVisible)
		{
			StartCoroutine(m_prev_item_status.Hide());
		}

		if (m_after_item_status.IsVisible)
		{
			StartCoroutine(m_after_item_status.Hide(_dlg));
		}
	}

	/// <summary>
	/// A negative slot appends at the current count. For example, with 2 skills equipped the new
	/// skill goes to slot 2. Skills pass false and abilities pass true as the third argument.
	/// </summary>
	private void SetRune(int _slot_idx, INVENTORY_HANDLE _handle)
	{
		if (m_RuneSelect.CurRuneMode == MenuMyCharaRuneSelect.RuneMode.Skill)
		{
			// スキル
			if (_slot_idx < 0)
			{
				PlayDataManager.PlayerData.SetSkill(CharaStatus.SkillNum, _handle, false);
			}
			else
			{
				PlayDataManager.PlayerData.SetSkill(_slot_idx, _handle, false);
			}
			if (MyChara != null)
			{
				MyChara.IsEditSkill = true;
			}
		}
		else 
		{
			// アビリティ
			if (_slot_idx < 0)
			{
				PlayDataManager.PlayerData.SetAbility(CharaStatus.AbilityNum, _handle, true);
			}
			else
			{
				PlayDataManager.PlayerData.SetAbility(_slot_idx, _handle, true);
			}
			if (MyChara != null)
			{
				MyChara.IsEditAbility = true;
			}
		}

		MenuMainStatus.UpdateMainStatusMenu(true);
	}


	/// <summary>
	/// The learn button and the list cancel button stay hidden until the error message is
	/// dismissed, and then both return.
	/// </summary>
	private void ShowError(string _text)
	{
		m_touch_wait_win.ResetParam();
		m_after_item_status.ReanSkillButton.gameObject.SetActive(false);
		m_ButtonListCansel.SetActive(false);

		m_touch_wait_win.OnFinish = () => {
			m_ButtonListCansel.SetActive(true);
			m_after_item_status.ReanSkillButton.gameObject.SetActive(true);
		};
		m_touch_wait_win.Win.transform.localPosition = new Vector3(320f, -826f);
		m_touch_wait_win.WinText.text = _text;
		m_touch_wait_win.IsAutoResize = true;
		StartCoroutine(m_touch_wait_win.Show());
	}

	/// <summary>
	/// Unlike ShowError, this leaves the learn button alone and runs _dlg after the player
	/// dismisses the message.
	/// </summary>
	private void ShowCheck(string _text, System.Action _dlg)
	{
		m_ButtonListCansel.SetActive(false);

		m_touch_wait_win.ResetParam();
		m_touch_wait_win.OnFinish = () => {
			m_ButtonListCansel.SetActive(true);
			if(_dlg != null)
			{
				_dlg();
			}
		};
		m_touch_wait_win.Win.transform.localPosition = new Vector3(320f, -826f);
		m_touch_wait_win.WinText.text = _text;
		m_touch_wait_win.IsAutoResize = true;
		StartCoroutine(m_touch_wait_win.Show());
	}

	/// <summary>
	/// A yes answer runs _dlg with the learn button still hidden, while a no answer brings it back;
	/// the list cancel button returns in both cases.
	/// </summary>
	private void ShowYesNo(string _text, System.Action _dlg)
	{
		// イベント
		MenuYesNoWindow.OnEndEvent event_func = (bool b) => {
			m_ButtonListCansel.SetActive(true);
			if (b)
			{
				if (_dlg != null)
				{
					_dlg();
				}
			}
			else
			{
				m_after_item_status.ReanSkillButton.gameObject.SetActive(true);
			}
		};

		m_after_item_status.ReanSkillButton.gameObject.SetActive(false);
		m_ButtonListCansel.SetActive(false);

		m_yes_no_win.ResetParam();
		m_yes_no_win.Window.transform.localPosition = new Vector3(320f, -826f);
		m_yes_no_win.WinText.text = _text;
		m_yes_no_win.EndEvent = event_func;
		StartCoroutine(m_yes_no_win.ShowWindow());
	}


	/// <summary>
	/// This reads item IDs from CharaStatus for whichever kind the list currently shows; a negative
	/// slot gives null.
	/// </summary>
	private Rune GetSlotRuneInfo(int _slot_idx)
	{
		if (_slot_idx < 0) { return null; }

		if (m_RuneSelect.CurRuneMode == MenuMyCharaRuneSelect.RuneMode.Skill)
		{
			// スキル
			return GameDataManager.ItemConfig.SearchRune(CharaStatus.SkillSlot[_slot_idx]);
		}
		else
		{
			// アビリティ
			return GameDataManager.ItemConfig.SearchRune(CharaStatus.AbilitySlot[_slot_idx]);
		}
	}

	/// <summary>
	/// This returns a 0-built handle for Check mode, for a negative slot, or for an index at or
	/// past the equipped count. For example, with 3 abilities equipped, index 3 returns one.
	/// </summary>
	private INVENTORY_HANDLE GetSlotRuneHandle(int _slot_idx)
	{
		if (m_mode != Mode.Player) { return new INVENTORY_HANDLE(0); }
		if (_slot_idx < 0) { return new INVENTORY_HANDLE(0); }

		if (m_RuneSelect.CurRuneMode == MenuMyCharaRuneSelect.RuneMode.Skill)
		{
			// スキル
			if (_slot_idx >= PlayDataManager.PlayerData.CurEquipHandle.SkillNum) { return new INVENTORY_HANDLE(0); }

			return PlayDataManager.PlayerData.CurEquipHandle.skill_slot[_slot_idx];
		}
		else
		{
			// アビリティ
			if (_slot_idx >= PlayDataManager.PlayerData.CurEquipHandle.AbilityNum) { return new INVENTORY_HANDLE(0); }

			return PlayDataManager.PlayerData.CurEquipHandle.ability_slot[_slot_idx];
		}
	}

	private bool IsCheckEquiped(INVENTORY_HANDLE _handle)
	{
		return GetEquipedSlot(_handle) >= 0;
	}

	/// <summary>
	/// This is a linear scan by handle key over the equipped slots of the kind the list currently
	/// shows. It returns the first matching index, or -1 for a null handle or when there is no
	/// match.
	/// </summary>
	private int GetEquipedSlot(INVENTORY_HANDLE _handle)
	{
		if(_handle.IsNull)
		{
			return -1;
		}
		if (m_RuneSelect.CurRuneMode == MenuMyCharaRuneSelect.RuneMode.Skill)
		{
			// スキル
			for (int i = 0; i < CharaStatus.SkillNum; ++i)
			{
				if (PlayDataManager.PlayerData.CurEquipHandle.skill_slot[i].key == _handle.key)
				{
					return i;
				}
			}
		}
		else
		{
			// アビリティ
			for (int i = 0; i < CharaStatus.AbilityNum; ++i)
			{
				if (PlayDataManager.PlayerData.CurEquipHandle.ability_slot[i].key == _handle.key)
				{
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// The count follows the list's current mode, so it must be read while that mode is set to the
	/// kind being checked.
	/// </summary>
	private int GetEquipedRuneNum()
	{
		if (m_RuneSelect.CurRuneMode == MenuMyCharaRuneSelect.RuneMode.Skill)
		{
			// スキル
			return CharaStatus.SkillNum;
		}
		else
		{
			// アビリティ
			return CharaStatus.AbilityNum;
		}
	}
}
