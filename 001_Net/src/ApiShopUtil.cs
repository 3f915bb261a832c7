/*
 * Maps shop and inventory tab kinds to their tab icon sprite names and text keys.
 * GetShopTabItemInvAggType converts a shop tab into an inventory aggregate type, and that result
 * can be passed to GetTabSpriteName and GetTabTextId to draw the tab. NONE and unlisted values
 * fall through to an empty sprite name, to an empty key with sub id 0, or to NONE.
 */
using UnityEngine;

public class ApiShopUtil
{
	//------------------------------------------------------------------------------
	// TABアイコンの画像名前
	//------------------------------------------------------------------------------
	public static string GetTabSpriteName(DefMenuItemScript.ITEM_INVAGG_TYPE _item_invagg_type)
	{
		// Several kinds share a sprite: IMPORTANT and SHOP_IMPORTANT both use icon5, SUIT reuses
		// the WEAPON icon3, and ACCESSORY takes an equip_ sprite instead of an item_ one. Kinds
		// not listed, including NONE, return an empty name.
		switch (_item_invagg_type)
		{
		case DefMenuItemScript.ITEM_INVAGG_TYPE.ALL: return "item_tub_icon0";
		case DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER: return "item_tub_icon1";
		case DefMenuItemScript.ITEM_INVAGG_TYPE.MATERIAL: return "item_tub_icon2";
		case DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON: return "item_tub_icon3";
		case DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR: return "item_tub_icon4";
		case DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT: return "item_tub_icon5";
		case DefMenuItemScript.ITEM_INVAGG_TYPE.SHOP_IMPORTANT: return "item_tub_icon5";
		case DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT: return "item_tub_icon3";
		case DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY: return "equip_tub_icon5";
		case DefMenuItemScript.ITEM_INVAGG_TYPE.LEGEND: return "item_tub_iconl1";
		case DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE: return "item_tub_iconl2";
		}
		return string.Empty;
	}

	//------------------------------------------------------------------------------
	// TABアイコンのテキスト
	//------------------------------------------------------------------------------
	public static void GetTabTextId(DefMenuItemScript.ITEM_INVAGG_TYPE _item_invagg_type, ref string _id, ref int _sub_id)
	{
		// The text comes back as a key plus a sub index, written through the ref parameters, so
		// both are set on every path. The first six kinds index "itm_tab_name" entries 0 to 5,
		// while SUIT, ACCESSORY, LEGEND and RECIPE use "memory_dome_tab_name" with 3, 4, 1 and 2.
		// Sub ids therefore repeat across the two keys and only mean something together with _id.
		switch (_item_invagg_type)
		{
		case DefMenuItemScript.ITEM_INVAGG_TYPE.ALL:
			_id = "itm_tab_name";
			_sub_id = (0);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER:
			_id = "itm_tab_name";
			_sub_id = (1);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.MATERIAL:
			_id = "itm_tab_name";
			_sub_id = (2);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON:
			_id = "itm_tab_name";
			_sub_id = (3);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR:
			_id = "itm_tab_name";
			_sub_id = (4);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.IMPORTANT:
		case DefMenuItemScript.ITEM_INVAGG_TYPE.SHOP_IMPORTANT:
			_id = "itm_tab_name";
			_sub_id = (5);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT:
			_id = "memory_dome_tab_name";
			_sub_id = (3);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY:
			_id = "memory_dome_tab_name";
			_sub_id = (4);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.LEGEND:
			_id = "memory_dome_tab_name";
			_sub_id = (1);
			break;
		case DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE:
			_id = "memory_dome_tab_name";
			_sub_id = (2);
			break;
		default:
			_id = string.Empty;
			_sub_id = (0);
			break;
		}
	}

	//------------------------------------------------------------------------------
	// TAB情報からInvAggTypeを取得する
	//------------------------------------------------------------------------------
	public static DefMenuItemScript.ITEM_INVAGG_TYPE GetShopTabItemInvAggType(DefMenuItemScript.SHOP_ITEM_TAB_TYPE _tab_type)
	{
		// Every shop tab maps to the inventory type of the same name except IMPORTANT, which maps
		// to SHOP_IMPORTANT; in the two methods above, both of those give the same icon and text.
		switch (_tab_type)
		{
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.NONE          : return DefMenuItemScript.ITEM_INVAGG_TYPE.NONE;	// なし
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.ALL           : return DefMenuItemScript.ITEM_INVAGG_TYPE.ALL;
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.RECOVER       : return DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER;
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.MATERIAL      : return DefMenuItemScript.ITEM_INVAGG_TYPE.MATERIAL;
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.WEAPON        : return DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON;
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.ARMOR         : return DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR;
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.IMPORTANT     : return DefMenuItemScript.ITEM_INVAGG_TYPE.SHOP_IMPORTANT;
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.SUIT          : return DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT;
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.ACCESSORY     : return DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY;
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.LEGEND        : return DefMenuItemScript.ITEM_INVAGG_TYPE.LEGEND;
		case DefMenuItemScript.SHOP_ITEM_TAB_TYPE.RECIPE        : return DefMenuItemScript.ITEM_INVAGG_TYPE.RECIPE;
		}
		return DefMenuItemScript.ITEM_INVAGG_TYPE.NONE;
	}
}
