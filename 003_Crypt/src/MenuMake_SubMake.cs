/*
 * Builds and drives the crafting recipe list screen. On the first build it fetches the player's
 * recipe ids from the server and may narrow them to recipes that use a searched item. Each id then
 * becomes a RecipeData entry holding config lookups, filter categories, craftability and
 * acquisition order. UpdateRecipeList filters these entries by make type and item type into an
 * array of view slots and sorts it with the chosen comparer. It then passes the count to a
 * conveyor, whose callbacks AddRecipe and RemoveRecipe bind pooled rows and icon textures by slot.
 * Picking a row loads a recipe card on suspend, and returning from crafting refreshes every entry
 * and rebuilds the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Menu sub-screen whose handlers sit in the inherited m_fnc_table; it starts inactive, BuildMenu
/// switches it on and SeqCloseMenu switches it off at the end of the fade-out.
/// </summary>
public class MenuMake_SubMake : MenuMake_SubBase 
{
	/// <summary>
	/// Number of material slots per recipe; CheckEnable and CheckItemNum read exactly this many
	/// entries of material_info, so a non-null material array must hold at least three.
	/// </summary>
	public const int			MATERIAL_NUM		= 3;

	//	定数･型定義
	/*---------------------------------------------------------------------------*/
	private readonly string		MENU_NAME_RECIPE_CARD	= "MakeRecipeCard";
	/// <summary>
	/// Ordering choices for the list; UpdateRecipeList maps each value to one comparer, and values
	/// arrive as ints cast in SetSort.
	/// </summary>
	public enum SORT_TYPE
	{
		ITEM_TYPE = 0,
		GET_ORDER,
		NAME,
		ENABLE,
		LEVEL,
	};

	/// <summary>
	/// Selects which of the three settings SetSort overwrites with its int argument.
	/// </summary>
	public enum SORT_FILTER
	{
		FILTER_MAKE,
		FILTER_ITEM,
		SORT,
	};

	/// <summary>
	/// Craft-kind filter; ALL accepts every valid entry, while INVALID marks an entry hidden under
	/// every filter, ALL included.
	/// </summary>
	public enum FILTER_MAKE
	{
		ALL,
		SMITHY,
		ALCHEMY,
		CRAFT,
		MAGIC,
		INVALID,
	};

	/// <summary>
	/// Item-kind filter produced by ConvFilterItem; as with FILTER_MAKE, ALL passes every valid
	/// entry and INVALID hides an entry whatever filter is selected.
	/// </summary>
	public enum FILTER_ITEM
	{
		ALL,
		SHIELD,
		SWORD,
		STAFF,
		DAGGER,
		BOW,
		GUN,
		GIMMICK_HAND,
		SHURIKEN,
		HARP,
		HEAD,
		BODY,
		WAIST,
		ARM,
		LEG,
		ACCESSORY,
		RECOVER,
		MATERIAL,
		IMPORTANT,
		INVALID,
	};

	/// <summary>
	/// Cached state for one recipe, stored at the same index as its id in m_recipe_id_list, so
	/// filtering and sorting read these values and need no config lookups.
	/// </summary>
	public struct RecipeData
	{
		public GDSMakeConfig.RecipeInfo m_recipe_info;
		public GDSItemConfig.RecipeInfo m_recipe_item;
		public GDSItemConfig.BaseInfo   m_target_item;
		public FILTER_MAKE				m_make_type;
		public FILTER_ITEM				m_item_type;
		/// <summary>
		/// Order index from the recipe inventory aggregate; larger values sort first under
		/// GET_ORDER, and it is 0 when no aggregate row matches.
		/// </summary>
		public int						m_get_order;
		public bool						m_enable;
		public bool						m_already_maked;

		/// <summary>
		/// Recomputes only the player-dependent flags; filter types and get order stay as built, so
		/// an entry made INVALID stays hidden.
		/// </summary>
		public void Update()
		{
			m_enable			= (m_recipe_info != null) ? MenuMake_SubMake.CheckEnable(m_recipe_info)					: false;
			m_already_maked	= (m_recipe_item != null) ? PlayDataManager.PlayerData.IsMakedRecipe((int)m_recipe_item.item_id)	: false;
		}

		/// <summary>
		/// Hides the entry from every filter combination while leaving its data in place, so data
		/// indexes held elsewhere stay valid.
		/// </summary>
		public void Invalid()
		{
			m_make_type		= FILTER_MAKE.INVALID;
			m_item_type		= FILTER_ITEM.INVALID;
		}
	};

	//	変数宣言
	/*---------------------------------------------------------------------------*/
	[SerializeField]
	private MenuMake_Recipe			m_prefab_recipe;
	[SerializeField]
	private MenuCommonConveyor		m_recipe_conveyer;
	[SerializeField]
	private MenuMake_SortButton		m_sort_button;
	[SerializeField]
	private GameObject				m_label_nodata;
	[SerializeField]
	private UILabelGradation		m_label_list_title;
	/*---------------------------------------------------------------------------*/
	private MenuMake_Recipe[]		m_recipe_list		= null;	
	private int						m_recipe_all_num	= 0;
	private int						m_recipe_cur_num	= 0;
	/*---------------------------------------------------------------------------*/
	private int[]					m_recipe_id_list	= null;
	/// <summary>
	/// Parallel to m_recipe_id_list: entry i describes recipe id i; SeqBuildMenu builds it only
	/// when the id list is non-null.
	/// </summary>
	private RecipeData[]			m_recipe_data_list	= null;
	/// <summary>
	/// Maps visible slot numbers to data indexes after filtering and sorting; for example [4, 1]
	/// means slot 0 shows data entry 4 and slot 1 shows entry 1.
	/// </summary>
	private int[]					m_recipe_data_idx_list = null;
	/// <summary>
	/// Count of visible slots; it is the length of m_recipe_data_idx_list and the value given to
	/// the conveyor's ObjectNum.
	/// </summary>
	private int						m_inv_view_list_num	= 0;
	/*---------------------------------------------------------------------------*/
	private GameObject				m_obj_icon_manager	= null;
	/// <summary>
	/// Icon texture handles indexed by data index, set when a row is bound and cleared when that
	/// row is released.
	/// </summary>
	private	TexMergeCtx[]			m_tex_merge_ctx		= null;
	/*---------------------------------------------------------------------------*/
	private FILTER_MAKE				m_filter_make		= FILTER_MAKE.ALL;
	private FILTER_ITEM				m_filter_item		= FILTER_ITEM.ALL;
	private SORT_TYPE				m_sort_type			= SORT_TYPE.ITEM_TYPE;
	/*---------------------------------------------------------------------------*/
	private MenuMake_RecipeCard		m_recipe_card		= null;
	private uint					m_recipe_card_id	= 0;
	/// <summary>
	/// Data index of the recipe whose card is open, taken from the suspend event's second user
	/// parameter; ResumeFromPuzzle and OnResumeFromPuzzleEnd index m_recipe_id_list and
	/// m_recipe_data_list with it.
	/// </summary>
	private int						m_recipe_card_idx	= 0;
	/*---------------------------------------------------------------------------*/
	private MenuCommonConveyorStock<MenuMake_Recipe>
									m_recipe_stock		= new MenuCommonConveyorStock<MenuMake_Recipe>();

	//	初期化
	/*---------------------------------------------------------------------------*/
	protected override void Awake()
	{
		// Registers the handlers the menu event system dispatches to this screen, then wires the
		// conveyor and pool callbacks so rows are created, bound and released through this class.
		base.Awake();
		m_fnc_table.Add(MenuEventManager.EventType.BUILD_MENU,       BuildMenu       );
		m_fnc_table.Add(MenuEventManager.EventType.RESUME_MENU,      ResumeMenu      );
		m_fnc_table.Add(MenuEventManager.EventType.SUSPEND_MENU_PST, SuspendMenu     );
		m_fnc_table.Add(MenuEventManager.EventType.CLOSE_MENU_PST,   CloseMenuEnd    );
		m_recipe_conveyer.CallbackFuncAddObject		= AddRecipe;
		m_recipe_conveyer.CallbackFuncRemoveObject	= RemoveRecipe;
		m_recipe_conveyer.CallbackFuncResetObject	= ResetRecipe;
		m_recipe_stock.CallbackFuncCreateItem		= CreateStockRecipe;
		m_recipe_stock.CallbackFuncDeleteItem		= DeleteStockRecipe;
	}
	//	初期化
	/*---------------------------------------------------------------------------*/
	private void Start()
	{
		// Starts hidden; BuildMenu reactivates the object when the screen opens.
		this.gameObject.SetActive(false);
	}

	//	有効かチェック
	/*---------------------------------------------------------------------------*/
	private static bool CheckEnable( GDSMakeConfig.RecipeInfo _recipe )
	{
		//	有効チェック
		bool	is_enable = true;

		// Passes only when both condition slots and then every material slot pass; a recipe with
		// no info or no conditions is never craftable.
		if (is_enable){ 
			//	レシピ情報がない
			if (_recipe == null || _recipe.make_condition == null )	{
				return false;
			}
			//	精錬レベルチェック
			for (int i = 0; i < 2; i++) 
			{
				GDSMakeConfig.MakeCondition mknd = _recipe.make_condition[i];
				// A negative type marks a slot with no requirement, so it is skipped rather than
				// failing the recipe.
				if ((int)mknd.type < 0 )	{
					continue;
				}

				//	精錬解放フラグがない
				if (MenuMake.IsMakeEnable((int)mknd.type) == false)	{
					is_enable = false;
					break;
				}

				// Example: a condition level of 5 with a player level of 4 for that type fails the
				// recipe, while a level of 5 or more passes.
				int mk_level = PlayDataManager.PlayerData.PlayerStatus.GetCreateLv(mknd.type);
				//	精錬レベル不足
				if (mk_level < mknd.level)	{
					is_enable = false;
					break;
				}
			}
		}

		//	作成条件を満たしていない
		if (is_enable) {
			// Material checks run only after the level checks pass; each slot is checked with
			// duplicates summed, so two slots asking for 2 of the same item need 4 in stock.
			for (int i = 0; i < MATERIAL_NUM; i++)	{
				is_enable = CheckItemNum(i, ref _recipe.material_info);
				if (is_enable == false)	{
					break;
				}
			}
		}

		return is_enable;
	}

	/// <summary>
	/// Checks one material slot; slots sharing an item id are summed so stock must cover the whole
	/// demand for that item, while a null array or a slot with item id 0 counts as satisfied.
	/// Example: slots {A x2, B x1, A x3} checked at index 0 need 5 of A.
	/// </summary>
	public static bool CheckItemNum( int _idx, ref GDSMakeConfig.MaterialInfo[] _mtr_info )
	{
		if (_mtr_info == null) {
			return true;
		}

		//	素材が設定されていない
		if (_mtr_info[_idx].item_id == 0)	{
			return true;
		}

		uint item_num = 0;
		for (int i = 0; i < MATERIAL_NUM; i++)	{
			if (_mtr_info[i].item_id == _mtr_info[_idx].item_id) {
				item_num += _mtr_info[i].num;
			}
		}
		return CheckItemNum(_mtr_info[_idx].item_id, item_num);
	}

	//	アイテム数の確認
	public static bool CheckItemNum( uint _item_id, uint _num )
	{
		// For MATERIAL ids the last decimal digit is split off, and stock for that digit and every
		// higher digit up to 3 counts. Example: 1231 sums the stock of 1231, 1232 and 1233. An id
		// ending in 4 to 9 counts nothing and passes only when _num is 0. Other ids need their
		// exact id.
		bool	is_enough	= true;

		if (GDSItemConfig.GetCategory(_item_id) == GDSItemConfig.CATEGORY.MATERIAL) {
			uint material_type = _item_id % 10;
			uint material_id   = _item_id - material_type;
			uint num           = 0;
			for (uint j = material_type; j <= 3; j++) {
				num += PlayDataManager.InventoryStatus.GetItemNum(material_id + j);
			}
			is_enough = (num >= _num);
		}
		else {
			is_enough = PlayDataManager.InventoryStatus.GetItemNum(_item_id) >= _num;
		}
		return is_enough;
	}

	//	order_index取得
	/*---------------------------------------------------------------------------*/
	private int GetOrder(ref GDDInventoryAggregate _inv_agg, int recipe_id)
	{
		// Linear search of the aggregate for the recipe id, returning the first match's
		// order_index, or 0 when no row matches.
		int dlist_num  = _inv_agg.DataList.Length;
		int get_order = 0;

		for (int i = 0; i < dlist_num; i++)	{
			if (_inv_agg.DataList[i].item_id == recipe_id)
			{
				get_order = _inv_agg.DataList[i].order_index;
				break;
			}
		}
		return get_order;
	}


	//	レシピをストックする
	/*---------------------------------------------------------------------------*/
	private void CreateStockRecipe(int _idx, Transform _parent)
	{
		//	初回に作成
		MenuMake_Recipe	recipe = GameObject.Instantiate(m_prefab_recipe) as MenuMake_Recipe;

		// Pool creation callback: adds a MenuCommonConveyorContents to the row's button child when
		// one exists, then only stores the row; AddRecipe later takes it out with Alloc.
		MenuCommonButton button_recipe = recipe.GetComponentInChildren<MenuCommonButton>();
		if (button_recipe)	{
			button_recipe.gameObject.AddComponent<MenuCommonConveyorContents>();
		}
		m_recipe_stock.Add(recipe);
	}
	//	レシピを削除する
	/*---------------------------------------------------------------------------*/
	private void DeleteStockRecipe(MenuMake_Recipe _data)
	{
		// Pool deletion callback: destroys the row's whole GameObject.
		Destroy(_data.gameObject);
	}
	

	//	レシピを追加
	/*---------------------------------------------------------------------------*/
	private void AddRecipe( int _idx, Transform _trns )
	{
		// _idx is a visible slot number from the conveyor; slots at or past m_inv_view_list_num
		// have no data and are ignored.
		if (_idx >= m_inv_view_list_num)	{
			return;
		}
		m_recipe_list[_idx] = m_recipe_stock.Alloc(_idx, _trns);

		if (m_recipe_list[_idx])	{
			// Slot converts to data index; texture context and click parameters are keyed by data
			// index so they follow the recipe, not the slot position.
			int data_idx = m_recipe_data_idx_list[_idx];

			GDSItemConfig.RecipeInfo	recipe_item = GameDataManager.ItemConfig.SearchRecipe((uint)m_recipe_id_list[data_idx]);
			if (recipe_item != null)	{
				// Requests the target item's icon; RemoveRecipe unloads the same TargetID, so
				// every bind is paired with a release.
				m_tex_merge_ctx[data_idx] = IconManager.LoadRequestTextureFromItem(recipe_item.TargetID);
			}
			m_recipe_list[_idx].Setup(ref m_recipe_data_list[data_idx], m_tex_merge_ctx[data_idx]);

			// Reparent and reset the transform so a pooled row sits exactly at the slot origin at
			// unit scale wherever it was before.
			m_recipe_list[_idx].transform.parent		= _trns;
			m_recipe_list[_idx].transform.localPosition	= Vector3.zero;
			m_recipe_list[_idx].transform.localScale	= Vector3.one;

			MenuEventReceiver receive_event = m_recipe_list[_idx].GetComponentInChildren<MenuEventReceiver>();
			if (receive_event) {
				// Click parameter 0 carries the recipe id and parameter 1 the data index, which
				// identifies the recipe regardless of the current sort order.
				receive_event.SetUserParam(MenuEventManager.EventType.CLICK, 0, m_recipe_id_list[data_idx]);
				receive_event.SetUserParam(MenuEventManager.EventType.CLICK, 1, data_idx				);
			}
		}

	}
	//	レシピを削除
	/*---------------------------------------------------------------------------*/
	private void RemoveRecipe( int _idx, Transform _trns )
	{
		// Unlike AddRecipe this also rejects negative slots; out-of-range or unbound slots do
		// nothing.
		if (_idx < 0 || _idx >= m_inv_view_list_num )	{
			return;
		}
		if (m_recipe_list[_idx] != null)
		{
			int data_idx = m_recipe_data_idx_list[_idx];

			GDSItemConfig.RecipeInfo	recipe_item = GameDataManager.ItemConfig.SearchRecipe((uint)m_recipe_id_list[data_idx]);	
			if (recipe_item != null)	{
				IconManager.UnloadRequestTexture(recipe_item.TargetID);
			}

			//	texture_merge
			m_tex_merge_ctx[data_idx] = null;

			// The row returns to the pool for reuse and the slot entry is cleared, so a second
			// remove for the same slot does nothing.
			m_recipe_stock.Free(m_recipe_list[_idx]);
			m_recipe_list[_idx] = null;
		}
	}

	//	レシピのリセット
	/*---------------------------------------------------------------------------*/
	private void ResetRecipe( int _num )
	{
		// Conveyor reset callback: resets the row stock.
		m_recipe_stock.Reset();
	}

	//	ソートを設定
	/*---------------------------------------------------------------------------*/
	private void SetSort( SORT_FILTER _filter, int _type )
	{
		// The list is rebuilt only when the chosen setting actually changes; for example
		// SetSort(FILTER_MAKE, 2) stores ALCHEMY and rebuilds, and a repeat call returns without
		// work.
		bool	is_update = false;
		switch (_filter) {
		case SORT_FILTER.FILTER_MAKE :
			if (m_filter_make != (FILTER_MAKE)_type) {
				m_filter_make = (FILTER_MAKE)_type;
				is_update = true;
			}
			break;
		case SORT_FILTER.FILTER_ITEM :
			if (m_filter_item != (FILTER_ITEM)_type) {
				m_filter_item = (FILTER_ITEM)_type;
				is_update = true;
			}
			break;
		case SORT_FILTER.SORT :
			if (m_sort_type != (SORT_TYPE)_type) {
				m_sort_type = (SORT_TYPE)_type;
				is_update = true;
			}
			break;
		}
		if (is_update) {
			UpdateRecipeList();
		}
	}

	//	リストの更新
	/*---------------------------------------------------------------------------*/
	private void UpdateRecipeList()
	{
		// Without a conveyor or recipe ids nothing is rebuilt and the previous view state stays as
		// it was.
		if (!m_recipe_conveyer) {
			return;
		}

		if (m_recipe_id_list == null) {
			return;
		}

		int num = m_recipe_id_list.Length;

		m_recipe_conveyer.Reset(false, false);
		// Temporary array sized for the case where every entry passes; only the first
		// m_inv_view_list_num cells are copied out afterward.
		int[] data_idx_list = new int[num];
		m_inv_view_list_num = 0;

		// An entry is shown only if both filters pass. Example: with five entries and a SMITHY
		// filter matching data indexes 1 and 4, the view list becomes [1, 4] before sorting.
		for (int i = 0; i < num; i++) {
			//	フィルタOKなら
			if ( CheckFilterMake(m_recipe_data_list[i].m_make_type) &&
				 CheckFilterItem(m_recipe_data_list[i].m_item_type)  ) {
				data_idx_list[m_inv_view_list_num] = i;
				m_inv_view_list_num++;
			}
		}

		m_recipe_data_idx_list = new int[m_inv_view_list_num];
		for (int i = 0; i < m_inv_view_list_num; i++) {
			m_recipe_data_idx_list[i] = data_idx_list[i];
		}

		// Sorting permutes data indexes, not the data, so m_recipe_data_list and m_recipe_id_list
		// stay aligned.
		switch (m_sort_type) {
		case SORT_TYPE.ITEM_TYPE:
			System.Array.Sort(m_recipe_data_idx_list, CompareByItemType);
			break;
		case SORT_TYPE.GET_ORDER:
			System.Array.Sort(m_recipe_data_idx_list, CompareByGetOrder);
			break;
		case SORT_TYPE.NAME:
			System.Array.Sort(m_recipe_data_idx_list, CompareByName);
			break;
		case SORT_TYPE.ENABLE:
			System.Array.Sort(m_recipe_data_idx_list, CompareByEnable);
			break;
		case SORT_TYPE.LEVEL:
			System.Array.Sort(m_recipe_data_idx_list, CompareByLevel);
			break;
		}
		// The count is set after sorting, so slot numbers the conveyor hands to AddRecipe index
		// the sorted list; the no-data label shows only when nothing passes.
		m_recipe_conveyer.ObjectNum = m_inv_view_list_num;
		m_recipe_conveyer.ForceUpdate();
		if (m_label_nodata) {
			m_label_nodata.SetActive(m_inv_view_list_num == 0);
		}
	}

	//	フィルタ確認系
	/*---------------------------------------------------------------------------*/
	private bool CheckFilterMake( FILTER_MAKE _make_type )
	{
		// INVALID is rejected before the ALL check, so hidden entries stay hidden under every
		// filter.
		if (_make_type == FILTER_MAKE.INVALID) {
			return false;
		}
		if (m_filter_make == FILTER_MAKE.ALL) {
			return true;
		}
		return _make_type == m_filter_make;
	}

	private bool CheckFilterItem( FILTER_ITEM _item_type )
	{
		if (_item_type == FILTER_ITEM.INVALID) {
			return false;
		}
		if (m_filter_item == FILTER_ITEM.ALL) {
			return true;
		}
		return _item_type == m_filter_item;
	}
	

	//	広義表示への変換
	/*---------------------------------------------------------------------------*/
	private FILTER_MAKE ConvFilterMake(PuzzleManager.MakeType _type)
	{
		// Shifts the make type's value up by one to skip ALL; value 0 becomes 1, SMITHY, and -1
		// would become 0, ALL.
		return (FILTER_MAKE)(_type + 1);
	}

	private FILTER_ITEM ConvFilterItem(GDSItemConfig.CATEGORY _ctgy, GDSItemConfig.TYPE _type)
	{
		// Quest and important recipe categories share IMPORTANT, and inside the weapon and armor
		// categories several types share one filter value. An unmatched combination returns ALL,
		// which CheckFilterItem then accepts only while the item filter is ALL.
		if (_ctgy == GDSItemConfig.CATEGORY.RECIPE_IMPORTANT)		return FILTER_ITEM.IMPORTANT;
		if (_ctgy == GDSItemConfig.CATEGORY.RECIPE_QUEST)			return FILTER_ITEM.IMPORTANT;
		if (_ctgy == GDSItemConfig.CATEGORY.RECIPE_MATERIAL)		return FILTER_ITEM.MATERIAL;
		if (_ctgy == GDSItemConfig.CATEGORY.RECIPE_RECOVER)			return FILTER_ITEM.RECOVER;
		if (_ctgy == GDSItemConfig.CATEGORY.RECIPE_WEAPON) {
			if (_type == GDSItemConfig.TYPE.MASHROOM)				return FILTER_ITEM.SHIELD;
			if (_type == GDSItemConfig.TYPE.PRESENT)				return FILTER_ITEM.SWORD;
			if (_type == GDSItemConfig.TYPE.MAGIC_SHINE)			return FILTER_ITEM.DAGGER;		//	光体
			if (_type == GDSItemConfig.TYPE.CONSUME_QUEST)			return FILTER_ITEM.STAFF;		//	クエスト用
			if (_type == GDSItemConfig.TYPE.MATERIAL_OTHER)			return FILTER_ITEM.BOW;			//	その他の素材
			return FILTER_ITEM.ALL;
		}
		if (_ctgy == GDSItemConfig.CATEGORY.RECIPE_ARMOR) {
			if (_type == GDSItemConfig.TYPE.CHARGE)					return FILTER_ITEM.HEAD;
			if (_type == GDSItemConfig.TYPE.MASHROOM)				return FILTER_ITEM.BODY;
			if (_type == GDSItemConfig.TYPE.MATERIAL_OTHER)			return FILTER_ITEM.BODY;		//	その他の素材
			if (_type == GDSItemConfig.TYPE.AXE)					return FILTER_ITEM.BODY;
			if (_type == GDSItemConfig.TYPE.PRESENT)				return FILTER_ITEM.WAIST;
			if (_type == GDSItemConfig.TYPE.MAGIC_SHINE)			return FILTER_ITEM.ARM;			//	光体
			if (_type == GDSItemConfig.TYPE.CONSUME_QUEST)			return FILTER_ITEM.LEG;			//	クエスト用
			if (_type == GDSItemConfig.TYPE.WHIP)					return FILTER_ITEM.ACCESSORY;
			if (_type == GDSItemConfig.TYPE.CUDGEL)					return FILTER_ITEM.ACCESSORY;
			if (_type == GDSItemConfig.TYPE.STICK)					return FILTER_ITEM.ACCESSORY;
			if (_type == GDSItemConfig.TYPE.HARP)					return FILTER_ITEM.ACCESSORY;	//	ハープ
			if (_type == GDSItemConfig.TYPE.WEAPON_MAX)				return FILTER_ITEM.ACCESSORY;
			return FILTER_ITEM.ALL;
		}
		return FILTER_ITEM.ALL;
	}


	//	並び順
	/*---------------------------------------------------------------------------*/
	private int CompareByItemType(int _a, int _b)
	{
		// Ties on item type fall through to level, then make type, then name.
		RecipeData recipe_a = m_recipe_data_list[_a];
		RecipeData recipe_b = m_recipe_data_list[_b];
		
		int rslt = __CompareByItemType(ref recipe_a, ref recipe_b);
		if (rslt == 0) {
			rslt = __CompareByLevel(ref recipe_a, ref recipe_b);
		}
		if (rslt == 0) {
			rslt = __CompareByMakeType(ref recipe_a, ref recipe_b);
		}
		if (rslt == 0) {
			rslt = __CompareByName(ref recipe_a, ref recipe_b);
		}
		return rslt;
	}

	private int CompareByGetOrder(int _a, int _b)
	{
		// Single key, descending get order; equal values compare as 0, and Array.Sort is not
		// stable, so their relative order may vary.
		RecipeData recipe_a = m_recipe_data_list[_a];
		RecipeData recipe_b = m_recipe_data_list[_b];

		int rslt = __CompareByGetOrder(ref recipe_a, ref recipe_b);
		return rslt;
	}

	private int CompareByName(int _a, int _b)
	{
		RecipeData recipe_a = m_recipe_data_list[_a];
		RecipeData recipe_b = m_recipe_data_list[_b];
		return __CompareByName(ref recipe_a, ref recipe_b);
	}

	private int CompareByEnable(int _a, int _b)
	{
		RecipeData recipe_a = m_recipe_data_list[_a];
		RecipeData recipe_b = m_recipe_data_list[_b];
		
		//	製作可能かどうか (true が優先)
		int rslt = __CompareByEnable(ref recipe_a, ref recipe_b);

		//	ランク順
		if (rslt == 0) {
			// Craftable recipes come first, then the same chain as CompareByItemType; for example
			// an enabled level-10 recipe sorts before a disabled level-1 one.
			rslt = __CompareByItemType(ref recipe_a, ref recipe_b);
		}
		if (rslt == 0) {
			rslt = __CompareByLevel(ref recipe_a, ref recipe_b);
		}
		if (rslt == 0) {
			rslt = __CompareByMakeType(ref recipe_a, ref recipe_b);
		}
		if (rslt == 0) {
			rslt = __CompareByName(ref recipe_a, ref recipe_b);
		}
		return rslt;
	}

	private int CompareByLevel(int _a, int _b)
	{
		RecipeData recipe_a = m_recipe_data_list[_a];
		RecipeData recipe_b = m_recipe_data_list[_b];

		// Level first, then item type, make type and name.
		int rslt = __CompareByLevel(ref recipe_a, ref recipe_b);
		if (rslt == 0) {
			rslt = __CompareByItemType(ref recipe_a, ref recipe_b);
		}
		if (rslt == 0) {
			rslt = __CompareByMakeType(ref recipe_a, ref recipe_b);
		}
		if (rslt == 0) {
			rslt = __CompareByName(ref recipe_a, ref recipe_b);
		}
		return rslt;
	}

	//	ランク順
	private int __CompareByItemType(ref RecipeData _a, ref RecipeData _b)
	{
		// Ascending by FILTER_ITEM value, which is the enum's declaration order.
		return (int)_a.m_item_type - (int)_b.m_item_type;
	}

	//	取得順
	private int __CompareByGetOrder(ref RecipeData _a, ref RecipeData _b)
	{
		// Operands are reversed for descending order: a = 7, b = 3 gives 3 - 7 = -4, so 7 sorts
		// first.
		return (_b.m_get_order - _a.m_get_order);
	}

	//	名前順
	private int __CompareByName(ref RecipeData _a, ref RecipeData _b)
	{
		// Ascending by GetSortOrder of the target item; entries that hold an empty BaseInfo are
		// INVALID and are filtered out before any sort.
		return (_a.m_target_item.GetSortOrder()) - (_b.m_target_item.GetSortOrder());
	}

	//	製作可能かどうか (true が優先)
	private int __CompareByEnable(ref RecipeData _a, ref RecipeData _b)
	{
		// true converts to 1, so an enabled a and a disabled b give 0 - 1 = -1 and a comes first.
		return System.Convert.ToInt32(_b.m_enable) - System.Convert.ToInt32(_a.m_enable);
	}

	//	精錬レベル順
	private int __CompareByLevel(ref RecipeData _a, ref RecipeData _b)
	{
		// Compares slot 0 levels, then slot 1 levels, ascending; for example (3, 0) sorts before
		// (3, 2), which sorts before (4, 0).
		int a_lv = _a.m_recipe_info.make_condition[0].level;
		int a_m_lv = _a.m_recipe_info.make_condition[1].level;
		int b_lv = _b.m_recipe_info.make_condition[0].level;
		int b_m_lv = _b.m_recipe_info.make_condition[1].level;
		int rslt = (a_lv - b_lv);
		if (rslt == 0) {
			rslt = (a_m_lv - b_m_lv);
		}
		return rslt;
	}

	//	精錬順
	private int __CompareByMakeType(ref RecipeData _a, ref RecipeData _b)
	{
		// The same two-step comparison on the condition types as integers, with slot 0's type
		// deciding first.
		int a_mkt = (int)_a.m_recipe_info.make_condition[0].type;
		int a_m_mkt = (int)_a.m_recipe_info.make_condition[1].type;
		int b_mkt = (int)_b.m_recipe_info.make_condition[0].type;
		int b_m_mkt = (int)_b.m_recipe_info.make_condition[1].type;
		int rslt = (a_mkt - b_mkt);
		if (rslt == 0) {
			rslt = (a_m_mkt - b_m_mkt);
		}
		return rslt;
	}

	//	レシピ検索
	/*---------------------------------------------------------------------------*/
	private void RecipeSearchFilter()
	{
		// Narrows m_recipe_id_list in place to recipes with the searched item among their
		// materials; ids with no make config are dropped.
		if (m_recipe_id_list == null) {
			return;
		}

		uint search_id = m_manager.RecipeSearchID;

		int num = m_recipe_id_list.Length;
		int s_num = 0;
		int[] s_recipe_id_list = new int[num];

		for (int i = 0; i < num; i++) {
			GDSMakeConfig.RecipeInfo recipe_info = GameDataManager.MakeConfig.SearchRecipe(m_recipe_id_list[i]);
			if (recipe_info == null) {
				continue;
			}

			int s_num2 = recipe_info.material_info.Length;
			bool is_hit = false;
			for (int j = 0; j < s_num2; j++) {
				// A MATERIAL id matches any id from itself up to the same base with last digit 3,
				// the range CheckItemNum counts; a recipe needing 1231 matches searches for 1231,
				// 1232 or 1233.
				if (GDSItemConfig.GetCategory(recipe_info.material_info[j].item_id) == GDSItemConfig.CATEGORY.MATERIAL) {
					uint source_type = recipe_info.material_info[j].item_id;
					uint material_type = source_type % 10;
					uint material_id   = source_type - material_type;
					for (uint k = material_type; k <= 3; k++) {
						is_hit |= (material_id + k == search_id);
					}
				}
				else {
					is_hit |= (recipe_info.material_info[j].item_id == search_id);
				}
			}

			if (is_hit) {
				s_recipe_id_list[s_num++] = m_recipe_id_list[i];
			}
		}

		// With no hits the id list becomes null, so SeqBuildMenu builds no entries and the next
		// build requests the server list again.
		if (s_num == 0) {
			m_recipe_id_list = null;
		}
		else {
			m_recipe_id_list = new int[s_num];
			for (int i = 0; i < s_num; i++) {
				m_recipe_id_list[i] = s_recipe_id_list[i];
			}
		}
	}


	//	コールバック
	/*---------------------------------------------------------------------------*/
	public MenuEventManager.EventResult BuildMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		//	Log表示
		NoticeBanner.PushBaseText(NoticeBanner.MsgType.HELP_CLEAR_MAKE);

		//	有効化
		this.gameObject.SetActive(true);

		// Building starts only when a user parameter is supplied, and its first value goes to
		// ChangeCommon; the building flag set here is cleared in SeqBuildMenu after the fade-in.
		if (MenuEventManager.CheckParamNum(ref _user_param, 1)) {
			//	ビルド中フラグを設定
			MenuEventManager.SetBuilding(true);
			m_coroutiner.Start(SeqBuildMenu(_obj, (int)_user_param[0]), ()=>Debug.Log("MenuMake_SubMake.SeqBuildMenu - Abort!!"));
		}
		return MenuEventManager.EventResult.CONTINUE;
	}


	//	コールバック Seq
	/*---------------------------------------------------------------------------*/
	private IEnumerator SeqBuildMenu( GameObject _obj, int _sub )
	{
		//	Commonメニューに紐付け
		m_manager.ChangeCommon(_sub);

		//	アイコンのシェーダ切り替え
		IconManager.SetUIAtlasShader("Unlit/Transparent Colored");

		// Entries are built only while the id list is null; later builds reuse the arrays and just
		// fade in.
		if (m_recipe_id_list == null) {
			bool is_ok = false;
			// Waits for the server list; the callback writes the returned ids straight into
			// m_recipe_id_list.
			yield return m_coroutiner.StartChild(ReceiveRecipeList((_tf,_id)=>{ is_ok=_tf; m_recipe_id_list=_id; }), null);

			// レシピ検索
			if (m_manager.RecipeSearchID != 0) {
				GDSItemConfig.BaseInfo	item_info = GameDataManager.ItemConfig.SearchAll(m_manager.RecipeSearchID);
				if (item_info != null) {
					string title = GameDataManager.SearchSystemTextString("make_menu_recipe_list_search");
					title = string.Format(title, MenuUtil.GetMenuItemName(item_info));
					m_label_list_title.text = title;
				}
				RecipeSearchFilter();
			}

			if (m_recipe_id_list != null) {
				GDDInventoryAggregate _inv_agg = new GDDInventoryAggregate();
				// Aggregate that GetOrder searches for each recipe's order_index.
				_inv_agg.MakeRecipeAgg(0);

				Dictionary<uint, uint>	hide_list = QuestUtil.CreateHideItemList();

				int recipe_num = m_recipe_id_list.Length;
				m_recipe_data_list = new RecipeData[recipe_num];

				for (int i = 0; i < recipe_num; i++)
				{
					RecipeData	data = new RecipeData();

					data.m_recipe_info	= GameDataManager.MakeConfig.SearchRecipe(m_recipe_id_list[i]);
					data.m_recipe_item	= GameDataManager.ItemConfig.SearchRecipe((uint)m_recipe_id_list[i]);

					bool		is_enable	= true;
					// An id missing from either config produces an entry with INVALID types,
					// disabled and with get order 0, so it never appears in any view.
					if (data.m_recipe_info == null || data.m_recipe_item == null) {
						is_enable = false;
					}

					data.m_target_item	= (is_enable) ? (GameDataManager.ItemConfig.SearchAll(data.m_recipe_info.target_id))					: new GDSItemConfig.BaseInfo();
					// The make filter comes from condition slot 0 only; slot 1 affects sorting but
					// not filtering.
					data.m_make_type		= (is_enable) ? this.ConvFilterMake(data.m_recipe_info.make_condition[0].type)						: FILTER_MAKE.INVALID;
					data.m_item_type		= (is_enable) ? this.ConvFilterItem((GDSItemConfig.CATEGORY)data.m_recipe_item.item_ctgy, (GDSItemConfig.TYPE)data.m_recipe_item.item_type)			: FILTER_ITEM.INVALID;
					data.m_enable			= (is_enable) ? CheckEnable(data.m_recipe_info)															: false;
					data.m_get_order		= (is_enable) ? GetOrder(ref _inv_agg, m_recipe_id_list[i])												: 0;
					data.m_already_maked	= PlayDataManager.PlayerData.IsMakedRecipe(m_recipe_id_list[i]);

					m_recipe_data_list[i] = data;

					//	入手済み
					if (data.m_recipe_info != null && GDSItemConfig.GetCategory((uint)m_recipe_id_list[i]) == GDSItemConfig.CATEGORY.RECIPE_IMPORTANT) {
						if ((PlayDataManager.InventoryStatus.GetItemNum(data.m_recipe_info.target_id) > 0)
							|| hide_list.ContainsKey( data.m_recipe_info.target_id ) ) {	//	隠された入手済み
							m_recipe_data_list[i].Invalid();
						}
					}
				}

				// Both arrays are sized to the full entry count, which covers every data index for
				// texture contexts and every possible visible slot for rows.
				m_tex_merge_ctx		= new TexMergeCtx[recipe_num];
				m_recipe_list		= new MenuMake_Recipe[recipe_num];
				UpdateRecipeList();
			}
		}

		//	より暗めにする
		MenuFade.PlayFadeIn(true,MenuFade.FadeDepth.Bottom);
		// Waits for the fade so input is enabled and the building flag cleared only after the
		// screen is shown.
		while (!MenuFade.IsFadeIn())	{
			yield return null;
		}

		GameManager.EnableUIControl();

		//	ビルド中フラグを解除
		MenuEventManager.SetBuilding(false);

		//	Autoで制作画面にジャンプ
		if (PlayDataManager.PlayerData.AutoMoveRecipeID > 0) {	
			// Finds the visible slot showing the stored recipe id and clicks its row as the player
			// would; the id is cleared whether or not it was found, so the jump happens at most
			// once.
			int search_id  = (int)PlayDataManager.PlayerData.AutoMoveRecipeID;
			int disp_num = m_inv_view_list_num;

			for (int i = 0; i < disp_num; i++) {
				int idx = m_recipe_data_idx_list[i];

				if (m_recipe_id_list[idx] == search_id) {
					//	自前でボタンのクリックイベントを発行
					MenuEventReceiver	eve_recieve = m_recipe_list[i].GetComponentInChildren<MenuEventReceiver>();
					eve_recieve.OnButtonClick(eve_recieve.gameObject);
					break;
				}
			}
			PlayDataManager.PlayerData.AutoMoveRecipeID = 0;
		}
	}


	//	再開
	public MenuEventManager.EventResult ResumeMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		// Drops the card reference on return to the list; two user parameters are read as a
		// sort-filter kind and value for SetSort, and a full inventory closes the screen instead
		// of re-enabling input.
		m_recipe_card = null;

		//	アイコンのシェーダ切り替え
		IconManager.SetUIAtlasShader("Unlit/Transparent Colored");

		//	Sort情報あり
		if (MenuEventManager.CheckParamNum(ref _user_param, 2))	{
			SetSort((SORT_FILTER)(int)_user_param[0], (int)_user_param[1]);
		}

		//	アイテム上限を超えていないかチェック
		if (MenuUtil.IsItemFull()) {
			MenuEventManager.ExecEvent(MenuEventManager.EventType.CLOSE_MENU_PRE, null, null, null, null);
			return MenuEventManager.EventResult.END;
		}

		GameManager.EnableUIControl();
		return MenuEventManager.EventResult.CONTINUE;
	}
	

	//	中断
	/*---------------------------------------------------------------------------*/
	public MenuEventManager.EventResult SuspendMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		// Only the recipe button starts the card sequence, and other suspending objects just
		// continue; the two user parameters are stored as the recipe id and data index for the
		// card.
		if ( _obj.name == "btn_recipe01" ) {
			//	サスペンド中
			MenuEventManager.SetSuspending(true);
			m_coroutiner.Start( this.SeqSuspendMenu() );

			if (MenuEventManager.CheckParamNum(ref _user_param, 2)) {
				m_recipe_card_id  = (uint)(int)_user_param[0];
				m_recipe_card_idx = (int)	 _user_param[1];
			}
		}
		return MenuEventManager.EventResult.CONTINUE;
	}



	//	中断 Seq
	/*---------------------------------------------------------------------------*/
	private IEnumerator SeqSuspendMenu()
	{
		GameManager.DisableUIControl();

		// Loads the card prefab, waits until it is ready, instantiates it and then releases the
		// loaded resource; the suspending flag is cleared only at the end.
		MenuResourceManager.LoadResource( MENU_NAME_RECIPE_CARD, 0);
		while ( !MenuResourceManager.IsLoadedResource( MENU_NAME_RECIPE_CARD ) ) {
			yield return null;
		}
		GameObject	obj = MenuResourceManager.CreateGameObject( MENU_NAME_RECIPE_CARD );
		MenuResourceManager.RemoveResource( MENU_NAME_RECIPE_CARD );

		GameManager.DisableUIControl();

		if (obj) {
			// Parented to this screen's parent, so deactivating this list does not deactivate the
			// card.
			obj.transform.parent = this.transform.parent;
			m_recipe_card = obj.GetComponent<MenuMake_RecipeCard>();
			if (m_recipe_card) {
				m_recipe_card.MenuMakeMain = m_manager;
				MenuEventManager.SetNextManager(m_recipe_card);
			}
		}

		//	サスペンド中
		MenuEventManager.SetSuspending(false);
	}
	


	//	終了
	/*---------------------------------------------------------------------------*/
	public MenuEventManager.EventResult CloseMenuEnd(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		//	Log非表示
		NoticeBanner.PopBaseText();
		//	クローズ処理中
		MenuEventManager.SetClosing(true);
		// The closing flag stays set until SeqCloseMenu finishes the fade-out and deactivates the
		// object.
		m_coroutiner.Start( SeqCloseMenu() );
		return MenuEventManager.EventResult.CONTINUE;
	}


	//	終了 Seq
	/*---------------------------------------------------------------------------*/
	private IEnumerator SeqCloseMenu()
	{
		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut(true,MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeOut()) {
			yield return null;
		}
		//	無効化
		this.gameObject.SetActive(false);
		//	クローズ処理中
		MenuEventManager.SetClosing(false);
	}


	//	制作から復帰した
	/*---------------------------------------------------------------------------*/
	public override void ResumeFromPuzzle(PuzzleManager.Result _result)
	{
		//	入手済みの要素を制限
		if (_result == PuzzleManager.Result.Success ) {
			// After a successful craft of an important recipe, its entry is invalidated so it
			// leaves the list; m_recipe_card_idx must be the data index stored by SuspendMenu.
			if (GDSItemConfig.GetCategory((uint)m_recipe_id_list[m_recipe_card_idx]) == GDSItemConfig.CATEGORY.RECIPE_IMPORTANT) {
				m_recipe_data_list[m_recipe_card_idx].Invalid();
			}
		}

		//	状態の更新
		int	num = m_recipe_data_list.Length;
		// Every entry's craftability and made flag are recomputed after crafting, and the list is
		// refiltered and resorted before the card receives the result.
		for (int i = 0; i < num; i++)	{
			m_recipe_data_list[i].Update();
		}

		UpdateRecipeList();
		if (m_recipe_card) {
			m_recipe_card.ResumeFromPuzzle(_result);
		}
	}

	//	制作から復帰した完了
	/*---------------------------------------------------------------------------*/
	public override void OnResumeFromPuzzleEnd(PuzzleManager.Result _result)
	{
		//	アイテム上限を超えていないかチェック
		if (MenuUtil.IsItemFull()) {
			// A full inventory closes the card with one message, and a successful important recipe
			// closes it with another; when both apply, both exit sequences are started.
			GameManager.DisableUIControl();
			m_coroutiner.Start(m_recipe_card.Exit(m_coroutiner, "make_menu_item_over"));
		}

		//	入手済みの場合は、このレシピカードを消去
		if (_result == PuzzleManager.Result.Success ) {
			if (GDSItemConfig.GetCategory((uint)m_recipe_id_list[m_recipe_card_idx]) == GDSItemConfig.CATEGORY.RECIPE_IMPORTANT) {
				GameManager.DisableUIControl();
				m_coroutiner.Start(m_recipe_card.Exit(m_coroutiner, "make_menu_delete_recipe"));
			}
		}
	}


	//	レシピ一覧の受信
	/*---------------------------------------------------------------------------*/
	private IEnumerator ReceiveRecipeList(System.Action<bool, int[]> _on_end)
	{
		//  request
		Net.ProductionStoredAction.RequestParam_recipe_list req = new Net.ProductionStoredAction.RequestParam_recipe_list();

		// Registers the request and polls once per frame until it is done, then converts the
		// result and unregisters the task before passing is_ok and the id list to the callback.
		int task_id = NetTask.Regist(Net.ActionApi.ProductionStored_recipe_list(req), null);
		while (!NetTask.IsDone(task_id)) yield return null;

		//  response
		Net.ActionResult			ret = NetTask.GetResult(task_id);
		Net.ProductionStoredAction.ResponseParam_recipe_list res = Net.ActionApi.ProductionStored_recipe_listResponse(ret);
		NetTask.Unregist(task_id);

		int[] recipe_list = res.recipe_cd_list;
		if (_on_end != null) _on_end( res.is_ok, recipe_list );
	}
	
};
