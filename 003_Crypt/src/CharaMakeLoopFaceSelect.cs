/*
 * Screen for choosing one face part from a list. On start it activates its tab and builds one item
 * button and cursor element per part returned by GetPartsList. It then highlights the part whose
 * id matches the stored value. Clicking an item stores the highlighted id and rebuilds the
 * character, and Back fades out to the Face menu. Subclasses add the Prev and Next links, and for
 * eyes and eyebrows a detail button.
 */
using UnityEngine;

public class CharaMakeLoopFaceSelect : CharaMakeLoop
{
	protected int m_save_idx = 0;

	protected virtual int TabIdx
	{
		// The loop id minus FaceSelectOutline gives the tab index, so the face-select loop ids
		// must be consecutive from FaceSelectOutline in the same order as the tabs.
		get { return m_main.LoopController.GetLoopId(this) - (int)CharaMakeLogic.Loop.FaceSelectOutline; }
	}

	protected virtual CharaMakeLogic.Loop LoopType
	{
		// The tab's m_Param is the Loop key used both for the stored value and for fetching the
		// parts list.
		get { return (CharaMakeLogic.Loop)m_tab.m_Tabs[TabIdx].m_Param; }
	}

	public override void OnStart()
	{
		base.OnStart();

		m_tab.SetActiveTab(m_tab.m_Tabs[TabIdx].Name);

		// This only resets dragging; the line after the parts list is fetched sets the real state,
		// on only for more than six parts.
		m_main.SetDragEnable(false);
		m_main.SetButtonPrevEnable(true, false);
		m_main.SetButtonNextEnable(true, false);
		m_main.SetButtonCanselEnable(true, string.Empty);

		GDSCharaMake.PartsInfo[] parts_list = m_main.GetPartsList(this.LoopType);
		bool drag_enable = (parts_list.Length > 6);
		m_main.SetDragEnable(drag_enable);
		// Sizes use NormalWindowSize with the non-small layout flag (false), where the colour
		// screens use SmallWindowSize with true.
		m_main.SetDragSize(parts_list.Length, m_main.GetItemPos(parts_list.Length, 0, false).x, CharaMakeItem.NormalWindowSize.x);

		m_cursor.m_Elements = new MainMenuCommon.CursorElement[parts_list.Length];
		for (int i = 0 ; i < parts_list.Length; i++)
		{
			GameObject obj = m_main.CreateItemButton(i.ToString("d3"), parts_list[i].m_id, 0);
			obj.transform.localPosition = m_main.GetItemPos(parts_list.Length, i, false);

			CharaMakeItem item = obj.GetComponent<CharaMakeItem>();
			// Each button is also given the part number that GDSCharaMake.GetPartsNo derives from
			// the part's id.
			item.CreateFaceParts(parts_list[i], (int)GDSCharaMake.GetPartsNo(parts_list[i].m_id), false);

			MainMenuCommon.CursorElement cursor = new MainMenuCommon.CursorElement();
			cursor.m_Parent = obj;
			cursor.m_Collider = obj.GetComponent<BoxCollider>();
			cursor.m_ActiveChangeFunc = OnCursorActiveChange;
			m_cursor.m_Elements[i] = cursor;
		}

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

	public override void OnOkButtonClick(GameObject _obj)
	{
		// Only forwards to the base here; the mouth screen overrides it to move on to special
		// parts.
		base.OnOkButtonClick(_obj);
	}

	public override void OnBackButtonClick(GameObject _obj)
	{
		base.OnBackButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Face, false);
		};
		base.FadeOut(fin_func);
	}

	public override void OnItemButtonClick(GameObject _obj)
	{
		base.OnItemButtonClick(_obj);

		if (m_cursor.ActiveElement != null)
		{
			// Nothing is stored without a highlighted element, but the character is still rebuilt.
			m_main.SetLoopValU(this.LoopType, this.GetCursorElementId(m_cursor.ActiveElement));
		}

	   	// キャラ作成更新
		UpdateChara();
	}
}
