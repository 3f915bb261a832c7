/*
 * Shows a character's view menu with its equipment. BuildMenu is a coroutine that loads the
 * character menu and the item status window, plays a battle motion on a newly set up character or
 * on the supplied CreateChara, and then gives the conveyor the occupied equipment slots. The
 * conveyor calls ConveyorAddIcon and ConveyorRemoveIcon as icons enter and leave view, and both
 * read and write m_icon_data_list. Clicking an icon fills and shows the item status window.
 * OnMyCharaLoopChange destroys the menu on MenuOutBegin and, on MenuInEnd, moves the parked
 * character back to the origin.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using UnityEngine;

public class MenuMyCharaView : MonoBehaviour
{
	/// <summary>
	/// Resource keys for MenuResourceManager. BuildMenu loads each one, instantiates it once and
	/// then removes the resource.
	/// </summary>
	private const string MENU_MENU_CHARA = "MainMenuChara";
	private const string MENU_ITEM_STATUS = "MainMenuItemStatus";

	[SerializeField]
	private MenuCommonConveyor	m_Conveyor;

	// 名前スキル文字に使えるフォント
	[SerializeField]
	private UIFont			m_FontSkip;

	// ロディン文字
	[SerializeField]
	private UIFont			m_FontRodin;

	// ロディン太い文字
	[SerializeField]
	private UIFont			m_FontRodinY4;

	// アトラス
	[SerializeField]
	private UIAtlas			m_AtlasCharaView;

	// アトラス
	[SerializeField]
	private UIAtlas			m_AtlasIconWin;

	[SerializeField]
	private UIAtlas			m_AtlasIconParts;

	[SerializeField]
	private GameObject m_ScrollBar;

	[SerializeField]
	private UISprite					m_SpriteSetEff;

	[SerializeField]
	private UISprite					m_SpriteRankEff;

	/// <summary>
	/// Created in BuildMenu. OnMyCharaLoopChange destroys it and sets it to null on MenuOutBegin.
	/// </summary>
	private MainMenuChara m_main_menu_chara;
	private MainMenuItemStatus m_item_status;

	// アイテム表示
	private IconData[] m_icon_data_list;

	/// <summary>
	/// Advanced one step per frame by Update.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();

	/// <summary>
	/// Both are filled in BuildMenu. They toggle the effect sprites and hide the equip mark on
	/// icons of matching items.
	/// </summary>
	private GDSItemConfig.SetEffect					m_set_eff;
	private GDSItemConfig.RankEffectData[]			m_rank_eff;


	public MenuMyChara MyChara { get; set; }

	/// キャラクターパラメータ
	public MyCharaParam Param { get; set; }

	/// キャラデータ
	public GDDCharaStatus CharaStatus
	{
		// Param must be set before this is read. BuildMenu creates one if none was supplied.
		get { return Param.m_chara_status; }
	}

	// キャライベントから呼ばれた場合はここにキャラが入る.
	public EditChara CreateChara { get; set; }

	private void Awake()
	{
	}

	private void OnMyCharaLoopChange(MenuMyChara.ChangeType _type)
	{
		// Removes the extra motion keyed by slot 0's item id before the menu is destroyed and the
		// reference dropped.
		if(_type == MenuMyChara.ChangeType.MenuOutBegin)
		{
			if(m_main_menu_chara != null)
			{
				if(m_main_menu_chara.Chara != null)
				{
					if(this.CharaStatus != null)
					{
						CharaMakeUtility.DeleteExtMot(m_main_menu_chara.Chara, this.CharaStatus.EquipSlot[0].item_id);
					}
				}

				m_main_menu_chara.DestroyMenu();
				m_main_menu_chara = null;
			}
		}

		// メニューが終わっていれば. GC発生対策.
		if(_type == MenuMyChara.ChangeType.MenuInEnd)
		{
			// Brings the character back to the origin after BuildMenu parked it at x=1000.
			if(this.MyChara != null && m_main_menu_chara != null)
			{
				m_main_menu_chara.CharaPos = Vector3.zero;
				if(m_main_menu_chara.Chara != null)
				{
					m_main_menu_chara.Chara.transform.position = Vector3.zero;
				}
			}
		}
	}

	private	IEnumerator Start()
	{
		yield break;
	}

	public IEnumerator BuildMenu()
	{
		// Without a supplied Param, the player's own status is shown.
		if(this.Param == null)
		{
			this.Param = new MyCharaParam();
			this.Param.m_chara_status = PlayDataManager.PlayerData.PlayerStatus;
		}

		MenuResourceManager.LoadResource(MENU_MENU_CHARA, 0);
		// Polls once per frame until the resource has loaded.
		while(MenuResourceManager.IsLoadedResource(MENU_MENU_CHARA) == false){ yield return null; }

		GameObject menu_chara = MenuResourceManager.CreateGameObject(MENU_MENU_CHARA);
		// Made a sibling of this object under the same parent.
		menu_chara.transform.parent = this.gameObject.transform.parent;
		menu_chara.transform.localPosition = Vector3.zero;

		m_main_menu_chara = menu_chara.GetComponentInChildren<MainMenuChara>();
		m_main_menu_chara.CharaStatus = this.CharaStatus;
		m_main_menu_chara.CreateChara = this.CreateChara;
		m_main_menu_chara.MenuMode = MainMenuChara.Mode.CharaView;

		// With MyChara set, the character is parked off-screen until MenuInEnd. The same code runs
		// again after SetupEditChara below, so a Chara that exists only after that call is parked
		// too.
		if(this.MyChara != null && m_main_menu_chara != null)
		{
			// キャラは遠くに.
			m_main_menu_chara.CharaPos = new Vector3(1000.0f, 0.0f);
			if(m_main_menu_chara.Chara != null)
			{
				m_main_menu_chara.Chara.transform.position = new Vector3(1000.0f, 0.0f);
			}
		}

		// Only the loaded resource is removed; the created instance stays in use.
		MenuResourceManager.RemoveResource(MENU_MENU_CHARA);

		MenuResourceManager.LoadResource(MENU_ITEM_STATUS, 0);
		while(MenuResourceManager.IsLoadedResource(MENU_ITEM_STATUS) == false){ yield return null; }
		m_item_status = MenuResourceManager.CreateGameObject(MENU_ITEM_STATUS).GetComponent<MainMenuItemStatus>();
		m_item_status.transform.parent = this.gameObject.transform.parent;
		// Both callbacks go through HideItemStatus, which ignores the request while the window is
		// hidden or animating.
		m_item_status.OnWindowOutFunc = () => { HideItemStatus(); };
		m_item_status.OnHideFunc = () => { HideItemStatus(); };
		MenuResourceManager.RemoveResource(MENU_ITEM_STATUS);

		if(this.MyChara != null)
		{
			// The menu animations are pushed to x=10000, out of view.
			MyCharaMenuAnime[] animes = menu_chara.GetComponentsInChildren<MyCharaMenuAnime>();
			foreach(MyCharaMenuAnime anime in animes)
			{
				anime.transform.localPosition = new Vector3(10000.0f, 0.0f);
			}
		}

		// モーションを再生させる.
		if(this.CreateChara == null)
		{
			// Branch for the player's own character: it is set up here and must finish draw
			// loading before its motion is loaded.
			m_main_menu_chara.SetupEditChara();

			if(this.MyChara != null && m_main_menu_chara != null)
			{
				// キャラは遠くに.
				m_main_menu_chara.CharaPos = new Vector3(1000.0f, 0.0f);
				if(m_main_menu_chara.Chara != null)
				{
					m_main_menu_chara.Chara.transform.position = new Vector3(1000.0f, 0.0f);
				}
			}

			while(m_main_menu_chara.Chara.IsDrawWaitLoading == false){ yield return null; }

			bool is_load_mot = false;
			// The callback sets the flag that the loop below polls each frame.
			CharaMakeUtility.LoadExtMot(m_main_menu_chara.Chara, 0, this.CharaStatus.CurJobID, true, () => { is_load_mot = true;});
			while(is_load_mot == false){ yield return null; }

			CharaMakeUtility.PlayBattleMotion(m_main_menu_chara.Chara, 0.0f);
		}
		else
		{
			// Branch for a character from a character event: motion is loaded and played on
			// CreateChara instead.
			if(this.MyChara != null && m_main_menu_chara != null)
			{
				// キャラは遠くに.
				m_main_menu_chara.CharaPos = new Vector3(1000.0f, 0.0f);
				if(m_main_menu_chara.Chara != null)
				{
					m_main_menu_chara.Chara.transform.position = new Vector3(1000.0f, 0.0f);
				}
			}

			bool is_load_mot = false;
			CharaMakeUtility.LoadExtMot(m_main_menu_chara.CreateChara, 0, this.CharaStatus.CurJobID, true, () => { is_load_mot = true;});
			while(is_load_mot == false){ yield return null; }

			CharaMakeUtility.PlayBattleMotion(m_main_menu_chara.CreateChara, 0.0f);
		}

		m_set_eff = GameDataManager.ItemConfig.SearchSetEffect(this.CharaStatus.EquipIdList);
		m_rank_eff = this.CharaStatus.GetRankEffectDataList();

		// The set effect sprite is shown only when SearchSetEffect found a set.
		Utility.SetActive(m_SpriteSetEff, (m_set_eff==null)==false);
		Utility.SetActive(m_SpriteRankEff, MenuUtil.IsValidRankEffect(m_rank_eff));

		List<IconData> icon_list = new List<IconData>();
		// Skips null slots and slots with item_id 0. Example: if only slots 1 and 3 hold items,
		// slot 3's item goes to list index 1 with part (EQUIUP_PARTS)3.
		for(int i = 0; i < this.CharaStatus.EquipSlot.Length; i++)
		{
			if(this.CharaStatus.EquipSlot[i] == null)
			{
				continue;
			}
			if(this.CharaStatus.EquipSlot[i].item_id == 0)
			{
				continue;
			}

			// empty以外.
			IconData icon = new IconData();
			icon.m_item_status = this.CharaStatus.EquipSlot[i];
			icon.m_equip_parts = (GDDCharaStatus.EQUIUP_PARTS)i;
			icon_list.Add(icon);
		}
		m_icon_data_list = icon_list.ToArray();

		// The scroll bar appears only with more than four icons, for example five.
		m_ScrollBar.SetActive(m_icon_data_list.Length > 4);

		// The callbacks are set before Reset and ObjectNum so that ForceUpdate builds the icons
		// through ConveyorAddIcon.
		m_Conveyor.CallbackFuncAddObject = ConveyorAddIcon;
		m_Conveyor.CallbackFuncRemoveObject = ConveyorRemoveIcon;
		m_Conveyor.Reset(false, false);
		m_Conveyor.ObjectNum = m_icon_data_list.Length;
		m_Conveyor.ForceUpdate();
	}

	void Update()
	{
		m_coroutiner.MoveNext();
	}

	private void OnEndMyCharaView(GameObject _obj)
	{
		if(this.MyChara != null)
		{
			this.MyChara.OnEndCharaView();
		}
	}

	private void OnItemIconClick(GameObject _obj)
	{
		// Expects the parent's name to be a decimal index, like the "d2" names from
		// ConveyorAddIcon ("03" gives 3). Indices out of range are ignored, and int.Parse throws
		// on a name that is not numeric.
		int idx = int.Parse((_obj.transform.parent).name);
		if (idx < 0 || idx >= m_icon_data_list.Length)
		{
			return;
		}
		IconData icon = m_icon_data_list[idx];

		// empty.
		if(icon.m_item_status == null)
		{
			HideItemStatus();
			return;
		}

		MainMenuItemStatus.EquipParam equip_param = new MainMenuItemStatus.EquipParam();
		// The equipment is looked up for the current job, with its plus level and skills from the
		// slot. The rank effect flag stays off.
		equip_param.m_item_info = GameDataManager.ItemConfig.SearchEquip(icon.m_item_status.item_id, this.CharaStatus.CurJobID);
		equip_param.m_sel_obj = null;
		equip_param.m_equ_change = false;
		equip_param.m_plus = icon.m_item_status.item_lv;
		equip_param.m_eskill_list = icon.m_item_status.eskill_list;
		equip_param.m_is_rank_effect = false;

		m_item_status.SetupEquip(equip_param);

		// Shows the window only if it is hidden; a window already open just receives the new
		// setup.
		if(m_item_status.IsVisible == false)
		{
			StartCoroutine(m_item_status.Show(null));
		}
	}

	private void HideItemStatus()
	{
		// Hides only when the window is visible and not animating, so repeated calls during a
		// transition do nothing.
		if(m_item_status.IsVisible == true && m_item_status.IsPlaying == false)
		{
			StartCoroutine(m_item_status.Hide(null));
		}
	}

	//コンベア初めて表示するオブジェクト生成時のコールバック
	private void ConveyorAddIcon(int _idx, Transform _parent)
	{
		IconData data = m_icon_data_list[_idx];
		// アイコン作成
		GameObject obj = MenuLayoutParts.CreateChild(_idx.ToString("d2"), _parent.gameObject, _parent.gameObject.layer);
		int plus = 0;
		GDSItemConfig.BaseInfo _item = null;
		if(data.m_item_status != null)
		{
			uint item_id = data.m_item_status.item_id;

			_item = GameDataManager.ItemConfig.SearchAll(item_id);
			plus = data.m_item_status.item_lv;
		}

		MainMenuItemIcon.IconInfo icon_info = new MainMenuItemIcon.IconInfo();
		{
			icon_info.Reset();

			icon_info.m_win_atlas						= m_AtlasIconWin;
			icon_info.m_parts_atlas						= m_AtlasIconParts;
			icon_info.m_ctgy_icon_atlas					= m_AtlasCharaView;
			icon_info.m_item							= _item;

			// Clicks are delivered by method name to OnItemIconClick on this object.
			icon_info.m_reciever						= this.gameObject;
			icon_info.m_click_method					= "OnItemIconClick";


			icon_info.m_rodin_font						= m_FontRodinY4;

			icon_info.m_type							= MainMenuItemIcon.IconType.CharaView;
			// -1 and the hidden easy status below keep any count from being shown.
			icon_info.m_stack_num						= -1;
			icon_info.m_is_icon_not_merge				= true;
			icon_info.m_equip_parts						= data.m_equip_parts;
			icon_info.m_plus							= plus;
			icon_info.m_chara_status					= this.CharaStatus;
		}

		MainMenuItemIcon item_icon = MainMenuItemIcon.CreateIcon(obj, icon_info);

		// 音
		item_icon.Button.GetComponent<MenuCommonButtonSound>().SoundIDOnClick = MenuUtil.SOUND_ID_OK;

		// 奥に引いたときに掴めるように.
		item_icon.Collider.center = item_icon.Collider.center + new Vector3(0.0f, 0.0f, -100.0f);

		// Marks the icon (and its easy status object below) as conveyor contents.
		item_icon.IconObject.AddComponent<MenuCommonConveyorContents>();

		if(item_icon.EasyStatusObject != null)
		{
			item_icon.EasyStatusObject.AddComponent<MenuCommonConveyorContents>();

			// 個数表記なし.
			item_icon.EasyStatusObject.SetActive(false);
		}

		// セットエフェクトかランクエフェクトなら非表示.
		if(_item != null)
		{
			if((m_set_eff != null && m_set_eff.IsContainItem(_item.item_id)) ||
				(m_rank_eff != null && MenuUtil.IsContainRankEffectItem(m_rank_eff, _item.item_id)))
			{
				// Items that belong to the active set effect or rank effect get their equip
				// display hidden.
				item_icon.SetVisibleEquip(false, true);
			}
		}

		// Kept so the icon can be reached by index; ConveyorRemoveIcon clears it.
		m_icon_data_list[_idx].m_item_icon = item_icon;

		return;
	}

	// コンベアで画面外に移動することでデスティネーションから外れた場合に呼ばれる処理
	private void ConveyorRemoveIcon(int _idx, Transform _parent)
	{
		if(m_icon_data_list[_idx].m_item_icon != null)
		{
			m_icon_data_list[_idx].m_item_icon = null;
		}

		// The children are copied to a list first, because destroying them while enumerating the
		// transform would change the collection during the loop.
		List<Transform> destroy_children = new List<Transform>();
		foreach(Transform child in _parent.transform)
		{
			destroy_children.Add(child);
		}
		foreach(Transform child in destroy_children)
		{
			GameObject.DestroyImmediate(child.gameObject);
		}

		return;
	}


	/// <summary>
	/// One entry per displayed icon. m_equip_parts defaults to NUM until BuildMenu sets the real
	/// slot.
	/// </summary>
	public class IconData
	{
		public GDDCharaStatus.EquipItemStatus m_item_status;
		public int m_easy_status_idx = 0;
		public MainMenuItemIcon m_item_icon;
		public GDDCharaStatus.EQUIUP_PARTS m_equip_parts = GDDCharaStatus.EQUIUP_PARTS.NUM;
	};
}
