/*
 * Keeps one shared visibility state for every menu part in four static bit masks over MenuMask:
 * hide, lock, disable and force-enable. Callers set or reset bits with the Set and Reset methods,
 * and GetMenuState later folds the masks into one MenuState for a part. The masks are static, so
 * every caller reads and overwrites the same state until ClearStateAll or a matching Reset call.
 */
using UnityEngine;

public class MenuStateCtrl
{
	[System.Flags]
	public enum MenuMask
	{
		BattleMenuAll							= 1 << 0,
		BattleManuMainPanel						= 1 << 1,
		BattleMenu								= BattleMenuAll | BattleManuMainPanel,
		
		SubMenuMain								= 1 << 4,
		SubMenuMyChara							= 1 << 5,
		SubMenuProp								= 1 << 6,
		SubMenuMake								= 1 << 7,
		SubMenuMyHome							= 1 << 8,
		SubMenuBack								= 1 << 9,
		SubMenuReturn							= 1 << 10,
		
		SubMenuMakePuzzle						= 1 << 19,
		
		/// <summary>
		/// SubMenuQuickMenu is not part of the SubMenu group, so setting SubMenu leaves it
		/// untouched.
		/// </summary>
		SubMenuQuickMenu						= 1 << 29,
		
		SubMenu									= SubMenuMain | SubMenuMyChara | SubMenuProp | SubMenuMake | SubMenuMyHome | SubMenuBack | SubMenuReturn | SubMenuMakePuzzle,
		/// <summary>
		/// XOR removes Back and Return here only because SubMenu already contains both; XOR with a
		/// bit outside SubMenu would add that bit instead.
		/// </summary>
		SubMenuWithoutBack						= SubMenu ^ SubMenuBack ^ SubMenuReturn,

		TownMenuTop								= 1 << 11,
		TownMenuReserve1						= 1 << 12,
		TownMenuReserve2						= 1 << 13,
		TownMenu								= TownMenuTop | TownMenuReserve1 | TownMenuReserve2,
		
		DungeonMenuLank							= 1 << 14,
		DungeonMenuSelect						= 1 << 15,
		DungeonMenuSearch						= 1 << 16,
		DungeonMenu								= DungeonMenuLank | DungeonMenuSelect | DungeonMenuSearch,
		
		FieldMain								= 1 << 17,
		FieldPoint								= 1 << 18,
		FieldCamp								= 1 << 28,		// 2^28 = 0x10000000
		FieldMenu								= FieldMain | FieldPoint | FieldCamp,
		
		FieldMenuSubSearch						= 1 << 20,
		FieldMenuSubHeal						= 1 << 21,
		FieldMenuSubShop						= 1 << 22,
		FieldMenuSubTicket						= 1 << 27,
		FieldMenuSubBanner						= 1 << 30,		// 2^30 = 0x40000000
		FieldMenuSub							= FieldMenuSubSearch | FieldMenuSubHeal | FieldMenuSubShop | FieldMenuSubTicket | FieldMenuSubBanner,

		FieldCampReturn							= 1 << 23,
		FieldCampEventMemory					= 1 << 24,
		FieldCampRest							= 1 << 25,
		FieldCampAction							= 1 << 26,
		FieldCampMenu							= FieldCampReturn | FieldCampEventMemory | FieldCampRest | FieldCampAction,
		/// <summary>
		/// The same XOR rule applies: Return is in FieldCampMenu, so this leaves EventMemory, Rest
		/// and Action.
		/// </summary>
		FieldCampMenuWithoutReturn				= FieldCampMenu ^ FieldCampReturn,
	}
	
	public enum MenuState
	{
		Show,							// 表示
		ShowButDisable,					// 表示する(使えない)
		Hide,							// 非表示
		Lock,							// 固定表示
		LockAndDisable,					// 固定表示する(使えない)
	}

	public static Color	BasicColorDisable = new Color(0.5f, 0.5f, 0.5f);
	public static Color BasicColorEnable  = Color.white;
	
	public static Vector3 BasicScaleDisable = Vector3.one * 0.0001f;
	public static Vector3 BasicScaleEnable = Vector3.one;

	private static MenuMask s_MenuMaskDisable	= 0;
	private static MenuMask s_MenuMaskLock		= 0;
	private static MenuMask s_MenuMaskHide		= 0;
	private static MenuMask s_MenuMaskForceEnable		= 0;
	
	// マスクされた対象を全て解除する.
	public static void ClearStateAll()
	{
		s_MenuMaskDisable	= 0;
		s_MenuMaskLock		= 0;
		s_MenuMaskHide		= 0;
		s_MenuMaskForceEnable		= 0;
	}

	// 指定のマスクされた対象を解除する.
	public static void ClearState( MenuMask _mask )
	{
		// Clears only the hide, lock and disable bits; a force-enable on the same mask stays in
		// effect.
		SetMenuStateShowAndEnable( _mask );
	}
	
	public static MenuState GetMenuState(MenuMask _mask)
	{
		// The order of checks sets the priority: force-enable, then hide, then lock (with or
		// without disable), then disable alone, else Show. One shared bit is enough, so asking for
		// a group such as TownMenu gives Hide if any one of its three bits is hidden.
		MenuState state  = MenuState.Show;

		// 強制的にOnにする設定は、最優先で判定する
		if ((s_MenuMaskForceEnable & _mask) != 0) {
			return MenuState.Show;
		}

		if ((s_MenuMaskHide & _mask) != 0) {
			state = MenuState.Hide;
		}
		else if ((s_MenuMaskLock & _mask) != 0) {
			if((s_MenuMaskDisable & _mask) != 0) {
				state = MenuState.LockAndDisable;
			}
			else {
				state = MenuState.Lock;
			}
		}
		else if ((s_MenuMaskDisable & _mask) != 0) {
			state = MenuState.ShowButDisable;
		}
		
		return state;
	}
	
	public static void SetMenuStateHide(MenuMask _mask)
	{
		s_MenuMaskHide |= _mask;
	}
	
	public static void SetMenuStateLock(MenuMask _mask)
	{
		s_MenuMaskLock |= _mask;
	}
	
	public static void SetMenuStateDisable(MenuMask _mask)
	{
		s_MenuMaskDisable |= _mask;
	}
	
	public static void SetMenuStateShowAndEnable(MenuMask _mask)
	{
		s_MenuMaskHide		&= ~_mask;
		s_MenuMaskLock		&= ~_mask;
		s_MenuMaskDisable	&= ~_mask;
	}
	
	public static void ResetMenuStateHide(MenuMask _mask)
	{
		s_MenuMaskHide &= ~_mask;
	}
	
	public static void ReSetMenuStateLock(MenuMask _mask)
	{
		s_MenuMaskLock &= ~_mask;
	}
	
	public static void ResetMenuStateDisable(MenuMask _mask)
	{
		s_MenuMaskDisable &= ~_mask;
	}

	/// <summary>
	/// Force-enable wins over every other mask in GetMenuState and is removed only by
	/// ResetMenuStateForceEnable or ClearStateAll.
	/// </summary>
	public static void SetMenuStateForceEnable(MenuMask _mask)
	{
		s_MenuMaskForceEnable |= _mask;
	}

	public static void ResetMenuStateForceEnable(MenuMask _mask)
	{
		s_MenuMaskForceEnable &= ~_mask;
	}
}
