/*
 * Screen for choosing one colour from a list. On start it reads the stored value for its loop kind
 * and builds one item button and cursor element per colour entry. It then highlights the element
 * whose id matches that value. Clicking an item writes the highlighted id back and rebuilds the
 * character. Each subclass sets m_sprite_list in OnSetup and links to its neighbours through Prev
 * and Next.
 */
using UnityEngine;

public class CharaMakeLoopColorSelect : CharaMakeLoop
{
	protected int m_save_idx = 0;
	protected string[] m_sprite_list;

	protected virtual int TabIdx
	{
		// The loop id minus ColorSelectSkin gives the tab index, so the colour loop ids must run
		// consecutively from ColorSelectSkin in the same order as m_tab's tabs. For example, the
		// loop one past Skin uses tab 1.
		get { return m_main.LoopController.GetLoopId(this) - (int)CharaMakeLogic.Loop.ColorSelectSkin; }
	}

	protected virtual CharaMakeLogic.Loop LoopType
	{
		// The tab's m_Param holds the Loop value that keys GetLoopValU, SetLoopValU and
		// GetColorList for this screen.
		get { return (CharaMakeLogic.Loop)m_tab.m_Tabs[TabIdx].m_Param; }
	}

	public override void OnStart()
	{
		base.OnStart();

		m_save_idx = (int)m_main.GetLoopValU(this.LoopType);
		GDSCharaMake.ColorInfo.ColorData[] color_list = m_main.GetColorList(this.LoopType);

		m_tab.SetActiveTab(m_tab.m_Tabs[TabIdx].Name);

		// Dragging is enabled only for more than six colours. With six or fewer the list stays
		// fixed.
		bool drag_enable = (color_list.Length > 6);
		m_main.SetDragEnable(drag_enable);
		m_main.SetDragSize(color_list.Length, m_main.GetItemPos(color_list.Length, 0, true).x, CharaMakeItem.SmallWindowSize.x);
		m_main.SetButtonPrevEnable(true, false);
		m_main.SetButtonNextEnable(true, false);

		m_main.SetButtonCanselEnable(true, string.Empty);

		// Element i belongs to the button created for color_list[i], so cursor order matches the
		// on-screen order.
		m_cursor.m_Elements = new MainMenuCommon.CursorElement[color_list.Length];
		for (int i = 0 ; i < color_list.Length; i++)
		{
			GameObject obj = m_main.CreateItemButton(i.ToString("d3"), color_list[i].m_id, 0);
			obj.transform.localPosition = m_main.GetItemPos(color_list.Length, i, true);

			CharaMakeItem item = obj.GetComponent<CharaMakeItem>();
			item.CreateColorParts(color_list[i], m_sprite_list, false);

			MainMenuCommon.CursorElement cursor = new MainMenuCommon.CursorElement();
			cursor.m_Parent = obj;
			cursor.m_Collider = obj.GetComponent<BoxCollider>();
			cursor.m_ActiveChangeFunc = OnCursorActiveChange;
			m_cursor.m_Elements[i] = cursor;
		}

		// Highlights the colour whose id equals the value already stored, so reopening the screen
		// shows the current choice.
		SetActiveCursorFromId(m_main.GetLoopValU(this.LoopType));
	}

	public override void OnEnd()
	{
		m_main.SetDragEnable(false);
		m_main.SetButtonPrevEnable(false, false);
		m_main.SetButtonNextEnable(false, false);
		m_main.SetButtonCanselEnable(false, string.Empty);

		base.OnEnd();
	}

	public override void OnBackButtonClick(GameObject _obj)
	{
		base.OnBackButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			// Back always returns to the Color menu, and only after the fade-out has finished.
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Color, false);
		};
		base.FadeOut(fin_func);
	}

	public override void OnItemButtonClick(GameObject _obj)
	{
		base.OnItemButtonClick(_obj);

		if (m_cursor.ActiveElement != null)
		{
			// Nothing is stored when no element is highlighted, but UpdateChara below still runs.
			m_main.SetLoopValU(this.LoopType, this.GetCursorElementId(m_cursor.ActiveElement));
		}

		// キャラ作成更新
		UpdateChara();
	}
}
