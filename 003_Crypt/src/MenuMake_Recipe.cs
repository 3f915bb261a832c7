/*
 * Fills one row of a recipe list from a RecipeData. It sets the target's name, owned count,
 * category text and icon, make-type icon and level, CP cost, and target icon, then masks the row
 * for disabled or already-made recipes. Setup is the only entry point.
 */
using UnityEngine;

public class MenuMake_Recipe : MonoBehaviour
{
	[SerializeField]
	private UILabelGradation m_recipe_name = null;
	[SerializeField]
	private GameObject m_icon_ng_mask = null;
	[SerializeField]
	private GameObject m_icon_maked = null;
	[SerializeField]
	private UISprite m_icon_rare = null;
	[SerializeField]
	private UISprite m_icon_target = null;

	[SerializeField]
	private UILabelGradation m_cp_num = null;

	[SerializeField]
	private UISprite m_ctg_icon = null;
	[SerializeField]
	private UILabelGradation m_ctg_name = null;
	[SerializeField]
	private UISprite m_type_icon = null;
	[SerializeField]
	private UILabelGradation m_type_name = null;


	[SerializeField]
	private UILabelGradation m_inv_num = null;

	private void Awake()
	{
	}

	public void Setup(ref MenuMake_SubMake.RecipeData _recipe, TexMergeCtx _ctx)
	{
		string icon_name = _recipe.m_recipe_item != null ? _recipe.m_recipe_item.item_id.ToString("D9") : string.Empty;
		// recipe name
		MenuUtil.SetupMenuItemLabel(m_recipe_name, _recipe.m_target_item, 0, true, 1);

		uint item_num = PlayDataManager.InventoryStatus.GetItemNum( _recipe.m_recipe_info.target_id);
		m_inv_num.text = item_num.ToString();
		// A target the player owns none of gets a muted blue-grey count instead of white.
		Color32 col = item_num == 0 ? new Color32(167,167,196,255) : new Color32(255, 255, 255, 255);
		m_inv_num.TopColor = col;
		m_inv_num.BottomColor = col;

		// ctg name
		m_ctg_name.text = MenuUtil.GetCategoryText( _recipe.m_target_item.item_ctgy, _recipe.m_target_item.item_type );
		m_ctg_icon.spriteName = MenuUtil.GetCategoryIconSpriteName( _recipe.m_target_item.item_ctgy, _recipe.m_target_item.item_type );

		// Only the first make condition sets the type icon and level, so every recipe must have at
		// least one.
		PuzzleManager.MakeType make_type = _recipe.m_recipe_info.make_condition[0].type;
		int make_lv = _recipe.m_recipe_info.make_condition[0].level;

		// The sprite index is one-based and two digits: make type 0 gives "t_create01", type 1
		// gives "t_create02".
		m_type_icon.spriteName = "t_create" + (((int)make_type)+1).ToString("d2");
		m_type_name.text = GameDataManager.SearchSystemTextString("make_pzl_skill_name",(int)make_type)
			+ GameDataManager.SearchSystemTextString("make_menu_level", 0) + make_lv.ToString();

		// cp num
		GDSItemConfig.RecipeInfo recipe_item = _recipe.m_recipe_item;
		// A recipe without a recipe item is costed at rank 0.
		int rank = recipe_item != null ? recipe_item.create_rank : 0;

		int[] calc_param = new int[2];
		calc_param[0] = rank;
		calc_param[1] = (int)make_type;
		int cp_num = MenuMake.CalcConsumeCP(MenuMake.MakeSubMenu.Make, calc_param);
		m_cp_num.text =cp_num.ToString();
		// ng_mask
		IconManager.CreateRequestNGUIObject( _ctx, m_icon_target.gameObject, false );

		m_icon_ng_mask.SetActive(!_recipe.m_enable);
		m_icon_maked.SetActive(_recipe.m_already_maked);
		
		// Not yet made takes precedence and gives half-transparent black whether or not the recipe
		// is enabled. A made but disabled recipe is gray, and a made and enabled one is white.
		Color color = !_recipe.m_already_maked ? new Color(0.0f, 0.0f, 0.0f, 0.5f) : !_recipe.m_enable ? Color.gray : Color.white;
		m_icon_target.color = color;
	}
	
}
