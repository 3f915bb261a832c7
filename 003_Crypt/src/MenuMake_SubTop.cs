/*
 * Drives the top level of the make menu through three events. On resume it either asks to close at
 * once during a recipe search, or shows itself, fades in and then turns UI input back on. On
 * suspend it refuses with a message when items are full and the trigger is "btn_make". Otherwise
 * it marks the event manager as suspending while a coroutine may fade out, then hides itself.
 * After the close finishes, the manager is told to end the make menu.
 */
using System.Collections;
using UnityEngine;

public class MenuMake_SubTop : MenuMake_SubBase
{
	[SerializeField] private GameObject m_cover;

	protected override void Awake()
	{
		base.Awake();

		m_fnc_table.Add(MenuEventManager.EventType.RESUME_MENU, ResumeMenu);
		m_fnc_table.Add(MenuEventManager.EventType.SUSPEND_MENU_PST, SuspendMenu);
		m_fnc_table.Add(MenuEventManager.EventType.CLOSE_MENU_PST, CloseMenuEnd);
	}

	public MenuEventManager.EventResult ResumeMenu(
		GameObject _obj,
		ref GameObject[] _act_obj,
		ref object[] _sys_param,
		ref object[] _user_param)
	{
		// During a recipe search the top menu is not shown again; closing is requested instead.
		if (m_manager.IsRecipeSearch)
		{
			MenuEventManager.ExecEvent(MenuEventManager.EventType.CLOSE_MENU_PRE, null, null, null, null);
			return MenuEventManager.EventResult.CONTINUE;
		}

		gameObject.SetActive(true);
		m_coroutiner.Start(SeqResumeMenu());

		return MenuEventManager.EventResult.CONTINUE;
	}

	private IEnumerator SeqResumeMenu()
	{
		// Mode 0 is the top display; the merge sub-menu passes its own sub-mode to the same call.
		m_manager.ChangeCommon(0);

		MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeIn())
			yield return null;

		// This turns input back on only once the fade-in has finished, undoing DisableUIControl in
		// SeqSuspendMenu.
		GameManager.EnableUIControl();
		yield break;
	}

	public MenuEventManager.EventResult SuspendMenu(
		GameObject _obj,
		ref GameObject[] _act_obj,
		ref object[] _sys_param,
		ref object[] _user_param)
	{
		// Only the make button is blocked when items are full; any other button goes on to
		// suspend.
		if (MenuUtil.IsItemFull() && _obj.name == "btn_make")
		{
			m_coroutiner.Start(MenuMake.RunMessageWindow(m_cover, m_coroutiner, "make_menu_item_over"));

			// A pending auto-move recipe id is reset to 0 when the make is refused.
			if (PlayDataManager.PlayerData.AutoMoveRecipeID > 0)
			{
				PlayDataManager.PlayerData.AutoMoveRecipeID = 0;
			}

			return MenuEventManager.EventResult.END;
		}

		// The suspending flag covers the whole fade, because SeqSuspendMenu clears it only after
		// hiding the object.
		MenuEventManager.SetSuspending(true);
		m_coroutiner.Start(SeqSuspendMenu());

		return MenuEventManager.EventResult.CONTINUE;
	}

	private IEnumerator SeqSuspendMenu()
	{
		// The input lock and fade-out are skipped during a recipe search or while an auto-move
		// recipe id is set; in that case the object hides at once.
		if (!m_manager.IsRecipeSearch && PlayDataManager.PlayerData.AutoMoveRecipeID == 0)
		{
			GameManager.DisableUIControl();
			MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
			while (!MenuFade.IsFadeOut())
				yield return null;
		}

		gameObject.SetActive(false);
		MenuEventManager.SetSuspending(false);
	}

	public MenuEventManager.EventResult CloseMenuEnd(
		GameObject _obj,
		ref GameObject[] _act_obj,
		ref object[] _sys_param,
		ref object[] _user_param)
	{
		// 部屋のカメラに戻す.
		m_manager.EndMakeMenu();

		return MenuEventManager.EventResult.END;
	}
}
