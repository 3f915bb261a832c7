// =============================================================================
/// ベースメニュー
// ***********************************************************************

#region using
using UnityEngine;							// Unity.
using System;								// System.
using System.Collections;					// クロージャ用.
using System.Collections.Generic;			// ジェネリック用.
using Common;								// 共通定義.
#endregion

/// <summary>
/// MenuItemList
/// </summary>
public class MenuItemList : MonoBehaviour
{
	//* クラス構造			*//
	private MenuItemListProperty	main;		// 実体.



	///* 定数宣言			*//
	private static readonly IconData IconDummy = new IconData();
	private static readonly GDSEncountConfig.TYPE[] DUG_CTGY_TYPE_TABLE = new GDSEncountConfig.TYPE[] {
		GDSEncountConfig.TYPE.ZAKO				, GDSEncountConfig.TYPE.NORMAL_BOSS		, GDSEncountConfig.TYPE.GOLD_BOSS		, GDSEncountConfig.TYPE.BIG_BOSS		, GDSEncountConfig.TYPE.MIMIC	,	// ENEMY
		GDSEncountConfig.TYPE.RED_MIMIC			, GDSEncountConfig.TYPE.GOLD_MIMIC		, GDSEncountConfig.TYPE.DARK_MIMIC		, GDSEncountConfig.TYPE.PINK_MIMIC		,	// ENEMY
		GDSEncountConfig.TYPE.MINE				, GDSEncountConfig.TYPE.DIG				, GDSEncountConfig.TYPE.CUT				, GDSEncountConfig.TYPE.MAGIC_SHINE		,	// DONE
		GDSEncountConfig.TYPE.TBOX				, GDSEncountConfig.TYPE.RED_TBOX		, GDSEncountConfig.TYPE.GOLD_TBOX		, GDSEncountConfig.TYPE.DARK_TBOX		,	// DROP
		GDSEncountConfig.TYPE.PINK_TBOX			, GDSEncountConfig.TYPE.COMP_TBOX		,																											// DROP
		GDSEncountConfig.TYPE.ROUTE_CLEAR		, GDSEncountConfig.TYPE.RANK_CLEAR		,																											// CLEAR
	};

	///* フィールド			*//
	private IconData[] m_icon_list;
	/// <summary>
	/// Holds the separators built by the last Setup; the next Setup destroys their objects before
	/// it builds new ones.
	/// </summary>
	private Separator[] m_sep_list;
	/// <summary>
	/// While this is true, OnButtonClick ignores every click. Show, Hide, ShowItemStatus and
	/// HideItemStatus set it for the duration of their transitions.
	/// </summary>
	private bool m_is_animating = false;
	/// <summary>
	/// Becomes true when Show or Hide starts and false only when Hide's fade finishes. Clicks are
	/// accepted only while it is true, so a list that was never shown, or has faded out, does not
	/// react.
	/// </summary>
	private bool m_is_playing = false;
	/// <summary>
	/// The detail popup. Start creates it once its resource has loaded; ShowItemStatus creates it
	/// instead if a click arrives first.
	/// </summary>
	private MainMenuItemStatus m_item_status = null;
	/// <summary>
	/// Decides whether the cancel button also fades the list out after OnCansel has run. It
	/// defaults to true.
	/// </summary>
	private bool m_is_cansel_hide = true;
	/// <summary>
	/// Runs the fades and the popup coroutines. Update steps it once per frame, so these coroutines
	/// advance only while this component is updating.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();



	/// <summary>
	/// プロパティ.
	/// </summary>
	public MenuItemListProperty Property { set { main = value; }}
	/// <summary>
	/// Both text properties go straight to labels on main, so Property must be assigned first or
	/// they throw a null reference.
	/// </summary>
	public string TitleText { get { return main.LabelTitle.text; } set { main.LabelTitle.text = value; } }
	public string CanselText { get { return main.LabelCansel.text; } set { main.LabelCansel.text = value; } }
	public bool IsPlaying { get { return m_is_playing; } }
	public MenuCommonConveyor Conveyor { get { return main.Conveyor; } }

	/// <summary>
	/// Invoked on a cancel click before the optional Hide; a null value is skipped.
	/// </summary>
	public Action OnCansel { get; set; }


	public bool IsCanselHide { get { return m_is_cansel_hide; } set { m_is_cansel_hide = value; } }


	/// <summary>
	/// フレームワーク・イベント.
	/// </summary>
	private void OnAwake()
	{
		// Reads main throughout, so Property must already be assigned when this runs. The icon
		// system is initialised here and finalised in OnDestroy.
		MainMenuItemIcon.Initialize();

		// Starts loading the popup resource; Start and ShowItemStatus wait on IsLoadedResource for
		// it.
		MenuResourceManager.LoadResource("MainMenuItemStatus");

		// All panels start fully transparent, and Show fades them up to 1.
		main.PanelBack.alpha  = 0.0f;
		main.PanelDrag.alpha  = 0.0f;
		main.PanelFront.alpha = 0.0f;

		main.Conveyor.PanelAlpha        = 0.0f;
		// The conveyor calls back with a slot index and the slot's parent transform whenever it
		// needs that slot filled (AddIcon) or emptied (RemoveIcon).
		main.Conveyor.CallbackFuncAddObject    = AddIcon;
		main.Conveyor.CallbackFuncRemoveObject = RemoveIcon;

		CanselText = GameDataManager.SystemText.SearchTextString("sys_can");
	}

	/// <summary>
	/// Runs as a coroutine: it polls once per frame until the resource is loaded, then builds the
	/// popup and routes both its window-out and hide callbacks to HideItemStatus.
	/// </summary>
	private IEnumerator Start()
	{
		while(!MenuResourceManager.IsLoadedResource("MainMenuItemStatus")) yield return null;
		m_item_status = MenuResourceManager.CreateGameObject<MainMenuItemStatus>("MainMenuItemStatus");
		m_item_status.OnWindowOutFunc = HideItemStatus;
		m_item_status.OnHideFunc = HideItemStatus;
	}

	private void OnDestroy()
	{
		// Destroys the popup object before the resource is released, then finalises the icon
		// system that OnAwake initialised.
		if(m_item_status != null) Destroy(m_item_status.gameObject);
		m_item_status = null;
		MenuResourceManager.RemoveResource("MainMenuItemStatus");

		MainMenuItemIcon.FinalizeItemIcon();
	}

	private void Update()
	{
		m_coroutiner.MoveNext();
	}

	/// <summary>
	/// ボタンイベント.
	/// </summary>
	private void OnButtonClick(GameObject _obj)
	{
		Debug.Log("Click => "+_obj.name);
		// A click is accepted only while the list is shown and no fade or popup transition is
		// running.
		if(m_is_playing == false || m_is_animating) return;

		switch(_obj.name)
		{
		// The action is chosen by the clicked object's name.
		case "btn_cansel":
			if(OnCansel != null) OnCansel();
			if(m_is_cansel_hide) Hide();
			break;
		case "Icon":
			// Item icons sit under a child that AddIcon names with the slot index in three digits,
			// such as "007". Parsing the parent's name therefore gives index 7 in m_icon_list.
			m_coroutiner.StartImmediate(ShowItemStatus(int.Parse(_obj.transform.parent.name)));
			break;
		}
	}



	/// <summary>
	/// アイテム設定.
	/// </summary>
	public void Setup(ItemGroup[] _item_group_list)
	{
		// A null argument returns early and leaves the current list and separators in place.
		if(_item_group_list == null) return;

		// 新リストを取る前にいず.
		if(m_sep_list != null)
		{
			// Destroys the previous separator objects and clears their references before new ones
			// are created.
			foreach(Separator s in m_sep_list)
			{
				if(s.m_obj != null)
				{
					Destroy(s.m_obj);
					s.m_obj = null;
				}
			}
		}

		// せっかくなので新リストと同時に破棄処理を呼ぶ.
		main.Conveyor.SendMessage("Awake", SendMessageOptions.DontRequireReceiver);

		// 新リスト.
		List<IconData> icon_list = new List<IconData>();
		List<Separator> sep_list = new List<Separator>();

		// リスト.
		foreach(ItemGroup item_group in _item_group_list) AddIconList(icon_list, sep_list, item_group);

		// リスト確定.
		m_icon_list = icon_list.ToArray();
		// Both arrays replace the previous ones. AddIcon and RemoveIcon index m_icon_list, so it
		// must be set before the conveyor is told the new count.
		m_sep_list = sep_list.ToArray();

		// 新リストをイテレータに登録.
		main.Conveyor.Reset(false, false);
		// The object count covers every slot, including padding dummies and line-text rows, not
		// only the items.
		main.Conveyor.ObjectNum = m_icon_list.Length;
		foreach(Separator s in sep_list)
		{
			// Each separator is registered at the first slot index of its group.
			main.Conveyor.AddSeparactor(s.m_idx, s.m_obj);
		}

		// これで見た目も更新してみる.
		main.Conveyor.ForceUpdate();
	}

	/// <summary>
	/// アイコン追加.
	/// </summary>
	private void AddIcon(int _idx, Transform _parent)
	{
		// Indices outside the current list are ignored.
		if(_idx < 0 || _idx >= m_icon_list.Length) return;
		// Padding entries (the shared IconDummy, which has neither an item nor text) get no child
		// object, so the slot stays blank. Because the method returns here, the shared instance is
		// never written to.
		if(m_icon_list[_idx].m_item_info == null && string.IsNullOrEmpty(m_icon_list[_idx].m_line_text)) return;

		// The three-digit name is what OnButtonClick parses back into the slot index.
		GameObject obj = MenuLayoutParts.CreateChild(_idx.ToString("d3"), _parent.gameObject, _parent.gameObject.layer);
		obj.transform.localPosition = new Vector3(18.0f, 0.0f);

		// アイテム.
		if(m_icon_list[_idx].m_item_info != null)
		{
			MainMenuItemIcon.IconInfo icon_info;
			icon_info = new MainMenuItemIcon.IconInfo();
			icon_info.Reset();
			icon_info.m_win_atlas = main.AtlasItemWin;
			icon_info.m_parts_atlas = main.AtlasItemStatus;
			icon_info.m_rodin_font = main.FontRodin;
			icon_info.m_type = MainMenuItemIcon.IconType.Item;
			icon_info.m_stack_num = -1;
			icon_info.m_is_icon_not_merge = true;
			icon_info.m_plus = 0;
			// Taps on the icon are sent to OnButtonClick on this object, which is how an item
			// click reaches ShowItemStatus.
			icon_info.m_reciever = gameObject;
			icon_info.m_click_method = "OnButtonClick";
			icon_info.m_item = m_icon_list[_idx].m_item_info;

			// CreateGDSIcon can return null. The null is still stored, so RemoveIcon then skips
			// DestroyIcon for this slot.
			MainMenuItemIcon icon = MainMenuItemIcon.CreateGDSIcon(obj, icon_info);
			if(icon != null)
			{
				// Adds MenuCommonConveyorContents to the icon object and moves its collider centre
				// 50 units toward negative z.
				icon.IconObject.AddComponent<MenuCommonConveyorContents>();
				icon.Collider.center += new Vector3(0.0f, 0.0f, -50.0f);
			}
			m_icon_list[_idx].m_item_icon = icon;
		}

		// 行.
		if(!string.IsNullOrEmpty(m_icon_list[_idx].m_line_text))
		{
			// A line-text entry is drawn as a label directly on the slot object, with no icon.
			UILabelGradation label = obj.AddComponent<UILabelGradation>();
			label.font = main.FontSkip;
			label.pivot = UIWidget.Pivot.TopLeft;
			label.text = m_icon_list[_idx].m_line_text;
			// Top and bottom colours are set to the same dark grey, so the gradient is a flat
			// colour.
			label.TopColor = new Color32(28, 28, 28, 255);
			label.BottomColor = label.TopColor;
			label.transform.localPosition = new Vector3(24.0f, -8.0f, 0.0f);
			label.transform.localScale = new Vector3(30.0f, 30.0f, 1.0f);
			m_icon_list[_idx].m_line_label = label;
		}
	}

	/// <summary>
	/// アイコン削除.
	/// </summary>
	private void RemoveIcon(int _idx, Transform _parent)
	{
		// Indices outside the current list are ignored.
		if(_idx < 0 || _idx >= m_icon_list.Length) return;

		// アイテムアイコン削除.
		if(m_icon_list[_idx].m_item_icon != null)
		{
			// Destroys the icon and clears the reference, so a later AddIcon for the same index
			// starts fresh.
			MainMenuItemIcon.DestroyIcon(m_icon_list[_idx].m_item_icon);
			m_icon_list[_idx].m_item_icon = null;
		}

		// ライン削除.
		if(m_icon_list[_idx].m_line_label != null)
		{
			Debug.Log("remove => "+m_icon_list[_idx].m_line_text);
			// DestroyImmediate removes the label at once, so it is already gone when the children
			// are collected below.
			DestroyImmediate(m_icon_list[_idx].m_line_label.gameObject);
			m_icon_list[_idx].m_line_label = null;
		}

		// 最後の砦.
		List<Transform> t_list = new List<Transform>();
		// The children are copied into a list first, because destroying them while enumerating the
		// transform would change the collection being walked. This step removes whatever is left
		// under the parent, including the slot object that AddIcon created.
		foreach(Transform t in _parent.transform) t_list.Add(t);
		foreach(Transform t in t_list) DestroyImmediate(t.gameObject);
	}

	/// <summary>
	/// アイコン一覧に追加.
	/// </summary>
	private void AddIconList(List<IconData> _icon_list, List<Separator> _sep_list, ItemGroup _item_group)
	{
		// セパレータを追加にゃん.
		Separator sep = new Separator();
		// The separator's index is the slot count before this group, which is its first slot. For
		// example, if the first group has 5 items, its separator gets 0, the items fill slots 0–4,
		// and padding brings the count to 8, so the next separator gets 8.
		sep.m_idx = _icon_list.Count;
		// The separator's name is numbered by the count of separators so far, not by its slot
		// index.
		sep.m_obj = CreateSeparator(_sep_list.Count, _item_group.m_title_text);
		_sep_list.Add(sep);

		// アイコン追加.
		if(_item_group.m_item_list != null)
		{
			foreach(GDSItemConfig.BaseInfo item_info in _item_group.m_item_list)
			{
				// Null entries in the item array are skipped and take no slot.
				if(item_info == null) continue;
				IconData icon_data = new IconData();
				icon_data.m_item_info = item_info;
				_icon_list.Add(icon_data);
			}
		}

		// ダミー insert.
		while(_icon_list.Count % 4 != 0) _icon_list.Add(IconDummy);

		// グループ最後のテキスト.
		if(!string.IsNullOrEmpty(_item_group.m_line_text))
		{
			// Padding to a multiple of four puts the line text at the start of a row, and the
			// second padding starts the next group on a fresh row. With 5 items: slots are padded
			// to 8, the text goes at slot 8, and the count is padded again to 12.
			IconData icon_data = new IconData();
			icon_data.m_line_text = _item_group.m_line_text;
			_icon_list.Add(icon_data);
		}

		// ダミー insert.
		while(_icon_list.Count % 4 != 0) _icon_list.Add(IconDummy);
	}

	/// <summary>
	/// セパレータを生成.
	/// </summary>
	private GameObject CreateSeparator(int _idx, string _name)
	{
		// The separator template is cloned, activated and reparented under the conveyor's
		// transform.
		GameObject obj = GameObject.Instantiate(main.Separator) as GameObject;
		obj.name = "Separator"+_idx.ToString("d3");
		obj.SetActive(true);
		Common.Utility.ResetTransform(obj.transform, main.Conveyor.transform);

		UILabel label = obj.GetComponentInChildren<UILabel>();
		// The title is set only if the clone has a UILabel somewhere under it.
		if(label != null) label.text = _name;

		return obj;
	}

	/////////////////////////////////////////////////////////////////////
	/// <summary>
	/// フェード時間.
	/// </summary>
	private const float UPDATE_TIME = 0.25f;



	/// <summary>
	/// 表示.
	/// </summary>
	public void Show(Action _dlg = null)
	{
		// m_is_animating stays true until the fade-in ends, blocking clicks during the fade; the
		// optional callback runs after it is cleared.
		m_is_playing = true;
		m_is_animating = true;

		m_coroutiner.Start(Common.Enumerator.TimeAnimation((p, r) =>{
			// r goes from 0 to 1 during the animation, so the alpha rises from 0 to 1 on all three
			// panels and on the conveyor.
			float alpha = Mathf.Lerp(0.0f, 1.0f, r);
			main.PanelBack.alpha  = alpha;
			main.PanelDrag.alpha  = alpha;
			main.PanelFront.alpha = alpha;
			main.Conveyor.PanelAlpha = alpha;
		}, null, UPDATE_TIME, 0.0f,
		(p) =>{
			m_is_animating = false;
			if(_dlg != null) _dlg();
		}));
	}

	/// <summary>
	/// 隠す.
	/// </summary>
	public void Hide(Action _dlg = null)
	{
		// m_is_playing stays true during the fade-out and becomes false only when it ends, so
		// IsPlaying still reports true until the list is fully hidden.
		m_is_playing = true;
		m_is_animating = true;

		m_coroutiner.Start(Common.Enumerator.TimeAnimation((p, r) =>{
			// The lerp is the reverse of Show's, running from 1 down to 0.
			float alpha = Mathf.Lerp(1.0f, 0.0f, r);
			main.PanelBack.alpha  = alpha;
			main.PanelDrag.alpha  = alpha;
			main.PanelFront.alpha = alpha;
			main.Conveyor.PanelAlpha = alpha;
		}, null, UPDATE_TIME, 0.0f,
		(p) =>{
			m_is_playing = false;
			m_is_animating = false;
			if(_dlg != null) _dlg();
		}));
	}

	/// <summary>
	/// 詳細表示.
	/// </summary>
	private IEnumerator ShowItemStatus(int _idx)
	{
		// Slots without item info do nothing when clicked.
		if(m_icon_list[_idx].m_item_info == null) yield break;

		SoundUtil.PlaySE(GDSSoundData.SE_OK_ID);
		// Blocks further clicks while the popup is being prepared.
		m_is_animating = true;

		{
			while(!MenuResourceManager.IsLoadedResource("MainMenuItemStatus")) yield return null;
			// If Start has not created the popup yet, it is built here with the same callbacks,
			// and one frame is waited before filling it.
			if(m_item_status == null)
			{
				m_item_status = MenuResourceManager.CreateGameObject<MainMenuItemStatus>("MainMenuItemStatus");
				m_item_status.OnWindowOutFunc = HideItemStatus;
				m_item_status.OnHideFunc = HideItemStatus;
				yield return null;
			}

			MainMenuItemStatus.ItemParam param = new MainMenuItemStatus.ItemParam();
			param.SetupDefault(m_icon_list[_idx].m_item_info);
			// The popup's content is replaced with this item's data, whether or not it is already
			// visible.
			m_item_status.SetupNormal(param);

			// A fade-in is started only for a hidden popup. m_is_animating is cleared right after
			// the fade is started, without waiting for it to finish.
			if(m_item_status.IsVisible == false)
			{
				m_item_status.Alpha = 0.0f;
				m_coroutiner.Start(m_item_status.Show());
			}

			m_is_animating = false;
		}
	}

	/// <summary>
	/// 詳細非表示.
	/// </summary>
	private void HideItemStatus()
	{
		// Clicks stay blocked until the popup's Hide completes and its callback clears the flag.
		m_is_animating = true;
		m_coroutiner.Start(m_item_status.Hide(()=>
		{
			m_is_animating = false;
		}));
	}



	/////////////////////////////////////////////////////////////////////
	/// <summary>
	/// ガシャから.
	/// </summary>
	public static ItemGroup[] CollectRareRank(uint[] _item_list)
	{
		// Prize ids are split by rarity (rare_rank 4 SS, 3 S, 2 A, 1 B) into four groups. Items whose rank is none of SS, S, A or
		// B, and ids with no item entry, are not listed.
		List<GDSItemConfig.BaseInfo> list_ex = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list_s  = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list_a  = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list_b  = new List<GDSItemConfig.BaseInfo>();

		// アイテムIDを走査.
		foreach(uint item_id in _item_list)
		{
			// Ids that the item config cannot find are skipped.
			GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(item_id);
			if(item_info == null) continue;

			switch(item_info.rare_rank)
			{
			case 4: list_ex.Add(item_info); break;
			case 3: list_s.Add(item_info); break;
			case 2: list_a.Add(item_info); break;
			case 1: list_b.Add(item_info); break;
			}
		}

		// リスト化.
		List<ItemGroup> item_list = new List<ItemGroup>();
		// Groups are added in the order SS, S, A, B, and empty ranks get no group; an empty input
		// returns an empty array. Each title is the system text wrapped in colour-tag markup.
		if(list_ex.Count > 0) item_list.Add(new ItemGroup(){
			m_item_list = list_ex.ToArray(),
			m_title_text = "<CR05>"+GameDataManager.SystemText.SearchTextString("lot_menu_prize_ultra_rare")+"</C>"
		});
		if(list_s.Count > 0) item_list.Add(new ItemGroup(){
			m_item_list = list_s.ToArray(),
			m_title_text = "<CR04>"+GameDataManager.SystemText.SearchTextString("lot_menu_prize_super_rare")+"</C>"
		});
		if(list_a.Count > 0) item_list.Add(new ItemGroup(){
			m_item_list = list_a.ToArray(),
			m_title_text = "<CR03>"+GameDataManager.SystemText.SearchTextString("lot_menu_prize_rare")+"</C>"
		});
		if(list_b.Count > 0) item_list.Add(new ItemGroup(){
			m_item_list = list_b.ToArray(),
			m_title_text = "<CR01>"+GameDataManager.SystemText.SearchTextString("lot_menu_prize_normal")+"</C>"
		});

		// 終：アイテム配列返す.
		return item_list.ToArray();
	}

	/// <summary>
	/// 戦闘から.
	/// </summary>
	public static ItemGroup[] CollectEnemyItem(GDSEncountConfig.EncountData _enc_data)
	{
		// A null encounter returns null rather than an empty array, and Setup leaves the list
		// unchanged on null.
		if(_enc_data == null) return null;

		// アイテムIDを走査.
		List<GDSItemConfig.BaseInfo> list_item0_drop = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list_item0_stl  = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list_item0_comp = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list_item0_tbox = new List<GDSItemConfig.BaseInfo>();
		// Each call reads a range of drop_item_list slots. Slot 0 goes to drop, slots 13–15 to
		// stl, slots 1–2 and 11–12 to tbox, and slots 3–10 to comp. Slots beyond the array length
		// are ignored.
		DataCollect(list_item0_drop, _enc_data,  0, 1);
		DataCollect(list_item0_stl , _enc_data, 13, 3);
		DataCollect(list_item0_tbox, _enc_data,  1, 2);
		DataCollect(list_item0_comp, _enc_data,  3, 8);
		DataCollect(list_item0_tbox, _enc_data, 11, 2);

		// sort.
		list_item0_comp.Sort(SortOrder);
		list_item0_tbox.Sort(SortOrder);
		list_item0_drop.Sort(SortOrder);
		list_item0_stl.Sort(SortOrder);

		// リスト化.
		List<ItemGroup> item_list = new List<ItemGroup>();
		// Groups appear in the order comp, tbox, drop, stl, with titles from sub-entries 1, 2, 3
		// and 9 of one text key. Empty lists get no group.
		if(list_item0_comp.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list_item0_comp.ToArray(), m_title_text = GameDataManager.SystemText.SearchTextString("dug_menu_item_list_ctgy", 1)});
		if(list_item0_tbox.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list_item0_tbox.ToArray(), m_title_text = GameDataManager.SystemText.SearchTextString("dug_menu_item_list_ctgy", 2)});
		if(list_item0_drop.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list_item0_drop.ToArray(), m_title_text = GameDataManager.SystemText.SearchTextString("dug_menu_item_list_ctgy", 3)});
		if(list_item0_stl.Count  > 0) item_list.Add(new ItemGroup(){m_item_list = list_item0_stl.ToArray() , m_title_text = GameDataManager.SystemText.SearchTextString("dug_menu_item_list_ctgy", 9)});

		// 終：アイテム配列返す.
		return item_list.ToArray();
	}

	/// <summary>
	/// ダンジョンから.
	/// </summary>
	public static ItemGroup[] CollectDungeonItem(uint _map_id, byte _rank)
	{
		// アイテムIDを走査.
		List<GDSItemConfig.BaseInfo> list_item0 = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list0_comp = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list0_tbox = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list0_emny = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list0_drop = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list0_stl  = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list0_mine = new List<GDSItemConfig.BaseInfo>();
		List<GDSItemConfig.BaseInfo> list0_dig  = new List<GDSItemConfig.BaseInfo>();	// DIG
		List<GDSItemConfig.BaseInfo> list0_cut  = new List<GDSItemConfig.BaseInfo>();	// CUT
		List<GDSItemConfig.BaseInfo> list0_shin = new List<GDSItemConfig.BaseInfo>();	// SHINE
		List<GDSItemConfig.BaseInfo> list0_rank = new List<GDSItemConfig.BaseInfo>();	// RANK
		List<GDSItemConfig.BaseInfo> list0_route= new List<GDSItemConfig.BaseInfo>();	// ROUTE

		// 各種類.
		foreach(GDSEncountConfig.TYPE calc_type in DUG_CTGY_TYPE_TABLE)
		{
			// エンカウントID.
			ulong enc_id = 0;
			// Rank-clear and route-clear encounters have their own id builders from map and rank;
			// every other type builds its id from map, rank and type.
			if(calc_type == GDSEncountConfig.TYPE.RANK_CLEAR) enc_id = GDSEncountConfig.MakeRankClearEncountID(_map_id, _rank);
			else if(calc_type == GDSEncountConfig.TYPE.ROUTE_CLEAR) enc_id = GDSEncountConfig.MakeRouteClearEncountID(_map_id, _rank);
			else enc_id = GDSEncountConfig.MakeEncountID(_map_id, _rank, calc_type);

			// その種類を検索.
			GDSEncountConfig.EncountTable table = GameDataManager.EncountConfig.SearchEncountTable(enc_id);
			// Encounters with no table, and tables whose category is QUEST, contribute nothing.
			if(table != null && table.enc_ctgy != GDSEncountConfig.CATEGORY.QUEST)
			{
				// ダンジョン報酬.
				switch(table.enc_type)
				{
				// The bucket is chosen by the fetched table's enc_type, not by the type used to
				// build the id.
				case GDSEncountConfig.TYPE.ZAKO:
				case GDSEncountConfig.TYPE.NORMAL_BOSS:
				case GDSEncountConfig.TYPE.BIG_BOSS:
				case GDSEncountConfig.TYPE.GOLD_BOSS:
				case GDSEncountConfig.TYPE.MIMIC:
				case GDSEncountConfig.TYPE.RED_MIMIC:
				case GDSEncountConfig.TYPE.GOLD_MIMIC:
				case GDSEncountConfig.TYPE.DARK_MIMIC:
				case GDSEncountConfig.TYPE.PINK_MIMIC:
					// Uses the same slot layout as CollectEnemyItem, except that slots 1–2 and
					// 11–12 go to the enemy list here.
					TableCollect(list0_drop, table,  0, 1);
					TableCollect(list0_stl , table, 13, 3);
					TableCollect(list0_emny, table,  1, 2);
					TableCollect(list0_comp, table,  3, 8);
					TableCollect(list0_emny, table, 11, 2);
					break;

				// 宝箱.
				case GDSEncountConfig.TYPE.TBOX:
				case GDSEncountConfig.TYPE.RED_TBOX:
				case GDSEncountConfig.TYPE.GOLD_TBOX:
				case GDSEncountConfig.TYPE.DARK_TBOX:
				case GDSEncountConfig.TYPE.PINK_TBOX:
					// Treasure-box tables put slot 0 and slots 1–4 and 11–12 all into one list.
					TableCollect(list0_tbox, table,  0, 1);
					TableCollect(list0_tbox, table,  1, 2);
					TableCollect(list0_tbox, table,  3, 2);
					TableCollect(list0_tbox, table, 11, 2);
					break;

				// 採掘、採取、ドーピング.
				case GDSEncountConfig.TYPE.MINE:
					TableCollect(list0_mine, table,  0, 1);
					TableCollect(list0_mine, table,  1, 2);
					TableCollect(list0_mine, table,  3, 2);
					TableCollect(list0_mine, table, 11, 2);
					break;

				case GDSEncountConfig.TYPE.DIG:
					TableCollect(list0_dig, table,  0, 1);
					TableCollect(list0_dig, table,  1, 2);
					TableCollect(list0_dig, table,  3, 2);
					TableCollect(list0_dig, table, 11, 2);
					break;

				case GDSEncountConfig.TYPE.CUT:
					TableCollect(list0_cut, table,  0, 1);
					TableCollect(list0_cut, table,  1, 2);
					TableCollect(list0_cut, table,  3, 2);
					TableCollect(list0_cut, table, 11, 2);
					break;

				case GDSEncountConfig.TYPE.MAGIC_SHINE:
					TableCollect(list0_shin, table,  0, 1);
					TableCollect(list0_shin, table,  1, 2);
					TableCollect(list0_shin, table,  3, 2);
					TableCollect(list0_shin, table, 11, 2);
					break;

				// 箱が山にあるの法則.
				case GDSEncountConfig.TYPE.COMP_TBOX:
					// COMP_TBOX items go into list_item0, which is shown first under title
					// sub-entry 0.
					TableCollect(list_item0, table,  0, 1);
					TableCollect(list_item0, table,  1, 2);
					TableCollect(list_item0, table,  3, 2);
					TableCollect(list_item0, table, 11, 2);
					break;

				// ルートクリア報酬.
				case GDSEncountConfig.TYPE.ROUTE_CLEAR:
					// Route-clear rewards are read from slots 0–8, and rank-clear rewards below
					// from slots 0–10.
					TableCollect(list0_route, table,  0, 7);
					TableCollect(list0_route, table,  7, 2);
					break;

				case GDSEncountConfig.TYPE.RANK_CLEAR:
					TableCollect(list0_rank, table, 0, 7);
					TableCollect(list0_rank, table, 7, 2);
					TableCollect(list0_rank, table, 9, 2);
					break;
				}
			}
		}

		// sort.
		list_item0.Sort(SortOrder);
		// Because duplicates are removed by item id and the sort key ends with the id, the final
		// order within each group is the same whatever order DUG_CTGY_TYPE_TABLE visits the types
		// in.
		list0_comp.Sort(SortOrder);
		list0_drop.Sort(SortOrder);
		list0_tbox.Sort(SortOrder);
		list0_stl.Sort(SortOrder);
		list0_emny.Sort(SortOrder);
		list0_mine.Sort(SortOrder);
		list0_dig.Sort(SortOrder);
		list0_cut.Sort(SortOrder);
		list0_shin.Sort(SortOrder);
		list0_route.Sort(SortOrder);
		list0_rank.Sort(SortOrder);

		// リスト化.
		List<ItemGroup> item_list = new List<ItemGroup>();
		// One text entry supplies every title by sub-index, and the group order is fixed by the
		// lines below rather than by the sub-index numbers. Empty lists get no group.
		GDSText.TextInfo text_info = GameDataManager.SystemText.SearchTextInfo("dug_menu_item_list_ctgy");
		if(list_item0.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list_item0.ToArray(), m_title_text = text_info.SearchString( 0)});
		if(list0_rank.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list0_rank.ToArray(), m_title_text = text_info.SearchString(10)});
		if(list0_route.Count> 0) item_list.Add(new ItemGroup(){m_item_list = list0_route.ToArray(), m_title_text = text_info.SearchString(11)});
		if(list0_comp.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list0_comp.ToArray(), m_title_text = text_info.SearchString( 1)});
		if(list0_emny.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list0_emny.ToArray(), m_title_text = text_info.SearchString( 2)});
		if(list0_drop.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list0_drop.ToArray(), m_title_text = text_info.SearchString( 3)});
		if(list0_tbox.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list0_tbox.ToArray(), m_title_text = text_info.SearchString( 4)});
		if(list0_stl.Count  > 0) item_list.Add(new ItemGroup(){m_item_list = list0_stl.ToArray() , m_title_text = text_info.SearchString( 9)});
		if(list0_mine.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list0_mine.ToArray(), m_title_text = text_info.SearchString( 5)});
		if(list0_dig.Count  > 0) item_list.Add(new ItemGroup(){m_item_list = list0_dig.ToArray() , m_title_text = text_info.SearchString( 6)});
		if(list0_cut.Count  > 0) item_list.Add(new ItemGroup(){m_item_list = list0_cut.ToArray() , m_title_text = text_info.SearchString( 7)});
		if(list0_shin.Count > 0) item_list.Add(new ItemGroup(){m_item_list = list0_shin.ToArray(), m_title_text = text_info.SearchString( 8)});

		// 終：アイテム配列返す.
		return item_list.ToArray();
	}

	// ソート.
	private static int SortOrder(GDSItemConfig.BaseInfo _x, GDSItemConfig.BaseInfo _y)
	{
		// Arguments are swapped for rarity, so higher rare_rank comes first; ties fall back to
		// ascending item_id. For example, (rank 3, id 20), (rank 4, id 50), (rank 3, id 10) sort
		// to (4, 50), (3, 10), (3, 20).
		int order = _y.rare_rank.CompareTo(_x.rare_rank);
		if(order != 0) return order;
		order = _x.item_id.CompareTo(_y.item_id);
		return order;
	}

	// 収集.
	private static void ItemCollect(List<GDSItemConfig.BaseInfo> _list, GDSEncountConfig.ItemData _data, int _beg)
	{
		// nullだからその手前で空ってわかるのでスキップ
		if(_data.item_id == 0) return;

		// 入ってたらスキップ.
		if(_list.Exists(x=>x.item_id == _data.item_id)) return;

		// Dbから引っ張ってくる.
		GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll(_data.item_id);
		// Ids that the item config cannot find are dropped without adding anything.
		if(info != null) _list.Add(info);
	}

	// テーブルから.
	private static void TableCollect(List<GDSItemConfig.BaseInfo> _list, GDSEncountConfig.EncountTable _table, int _beg, int _num)
	{
		// The same slot range is read from every data entry in the table. Duplicate item ids
		// across entries are added only once, because ItemCollect checks for them.
		foreach(GDSEncountConfig.EncountData data in _table.data_list) DataCollect(_list, data, _beg, _num);
	}

	// データ収集.
	private static void DataCollect(List<GDSItemConfig.BaseInfo> _list, GDSEncountConfig.EncountData _data, int _beg, int _num)
	{
		// Reads slots _beg through _beg+_num−1 and skips any past the array end. For example, (13,
		// 3) on a 14-slot list reads only slot 13.
		for(int i = 0; i < _num; ++i)
		{
			int idx = _beg + i;
			if(idx < _data.drop_item_list.Length) ItemCollect(_list, _data.drop_item_list[idx], _beg);
		}
	}



	/// <summary>
	/// ItemGroup.
	/// </summary>
	public class ItemGroup
	{
		/// <summary>
		/// m_item_list may be null, and AddIconList then adds only the separator, padding and line
		/// text. m_line_text, when set, adds one row after the group's items.
		/// </summary>
		public GDSItemConfig.BaseInfo[] m_item_list;		// アイテム情報.
		public string m_title_text = string.Empty;			// タイトルテキスト.
		public string m_line_text;							// 行テキスト.
	}

	/// <summary>
	/// IconData.
	/// </summary>
	public class IconData
	{
		/// <summary>
		/// An entry holds either an item or a line text; one with neither is padding. m_item_icon
		/// and m_line_label are filled by AddIcon and cleared by RemoveIcon.
		/// </summary>
		public GDSItemConfig.BaseInfo m_item_info;			// アイテム情報.
		public MainMenuItemIcon m_item_icon;				// アイテムアイコン.
		public string m_line_text;							// 行テキスト.
		public UILabelGradation m_line_label;				// ラベル実体.
	}

	/// <summary>
	/// Separator.
	/// </summary>
	public class Separator
	{
		/// <summary>
		/// m_idx is the first slot index of the group. The next Setup destroys m_obj and sets it to
		/// null.
		/// </summary>
		public int m_idx;				// inset_idx.
		public GameObject m_obj;		// オブジェクト.
	}
}
