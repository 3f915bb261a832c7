/*
 * Every LateUpdate, keeps a UIPanel's clip rectangle, softness and alpha in step with the assigned
 * conveyor's settings. The clip centre moves against this transform's local position, so content
 * moved with the panel stays clipped to a fixed region.
 */
using UnityEngine;


/// <summary>
/// コンベアパネル.
/// </summary>
public class MenuCommonConveyorPanel : MonoBehaviour
{
	private UIPanel m_panel;
	public UIPanel Panel
	{
		get { return m_panel; }
		set { m_panel = value; }
	}

	private MenuCommonConveyor m_conveyor;
	public MenuCommonConveyor Conveyor
	{
		get { return m_conveyor; }
		set { m_conveyor = value; }
	}

	void Awake()
	{
		m_panel = GetComponent<UIPanel>();
		if(m_panel == null)
		{
			m_panel = gameObject.AddComponent<UIPanel>();
		}
	}
	void LateUpdate()
	{
		// Nothing is applied until Conveyor is set from outside.
		if(m_panel == null || m_conveyor == null) return;

		Vector2 pos = this.transform.localPosition;
		Vector2 offset_pos = m_conveyor.PanelPosOffset;
		Vector2 size = m_conveyor.PanelSize;
		Vector2 size_offset = m_conveyor.PanelSizeOffset;

        Vector4 clip;
        // Example: size.x 640, pos.x 100 and zero offsets give clip.x = 320 - 100 = 220, so moving
        // the panel right shifts the clip left by the same amount.
        clip.x = size.x * 0.5f - pos.x - offset_pos.x + size_offset.x * 0.5f;
        clip.y = -size.y * 0.5f - pos.y - offset_pos.y + size_offset.y * 0.5f;
        // Width and height are the conveyor size plus the size offset; half of that offset also
        // shifts the centre.
        clip.z = size.x + size_offset.x;
        clip.w = size.y + size_offset.y;
        m_panel.clipRange = clip;
		m_panel.clipSoftness = m_conveyor.PanelSoftness;
		m_panel.alpha = m_conveyor.PanelAlpha;
	}
}
