/*
 * Passes press, click and drag messages from this content object on to a MenuCommonConveyor. A
 * click is dropped when a drag happened since the last press, or while RejectOnClick is set.
 */
using UnityEngine;


/// <summary>
/// コンベアコンテンツ.
/// </summary>
public class MenuCommonConveyorContents : MonoBehaviour
{
	[SerializeField]
	private MenuCommonConveyor m_Conveyor;

	private bool m_RejectOnClick;
	public bool RejectOnClick
	{
		get { return m_RejectOnClick; }
		set { m_RejectOnClick = value; }
	}

	private bool m_IsDragging;
	public bool IsDragging
	{
		get { return m_IsDragging; }
	}

	void Awake()
	{
		// When no conveyor is assigned in the inspector, it is looked up through
		// Common.Utility.GetComponentParent.
		if(m_Conveyor == null)
			m_Conveyor = Common.Utility.GetComponentParent<MenuCommonConveyor>(gameObject);
	}

	void OnPress(bool _is_press)
	{
		if(_is_press)
		{
			// A new press clears the drag flag, so only a drag that follows this press can cancel
			// the next click.
			m_IsDragging = false;
		}
		if(m_Conveyor != null)
			m_Conveyor.OnPressEvent(_is_press);
	}
	
	void OnClick()
	{
		if(m_IsDragging)
		{
			return;
		}
		if(m_RejectOnClick)
		{
			return;
		}
		if(m_Conveyor != null)
			m_Conveyor.OnClickEvent();
	}

	void OnDrag(Vector2 _delta)
	{
		m_IsDragging = true;
		if(m_Conveyor != null)
			m_Conveyor.OnDragEvent(_delta);
	}
}
