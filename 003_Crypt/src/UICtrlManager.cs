/*
 * A plain-class singleton that gates input. The first instance whose Initialize is called becomes
 * Instance. EnableControl and DisableControl record a flag per ControlType. For Menu, they also
 * switch enabled on every UICamera found in the scene at that moment.
 */
using UnityEngine;

public class UICtrlManager
{
	private static UICtrlManager s_this;
	/// <summary>
	/// Indexed by (int)type and holds a single entry.
	/// </summary>
	bool[] m_is_disable_control = new bool[1];

	public static UICtrlManager Instance
	{
		get
		{
			return s_this;
		}
	}

	public void Initialize()
	{
		if (s_this != null)
		{
			return;
		}
	
		// Later Initialize calls on other instances leave the first instance in place.
		s_this = this;
	}

	public static void EnableControl(ControlType type = ControlType.Menu)
	{
		if (Instance == null)
		{
			return;
		}
	
		Instance.ChangeControl (true, type);
	}
	

	public static void DisableControl(ControlType type = ControlType.Menu)
	{
		if (Instance == null)
		{
			return;
		}
	
		Instance.ChangeControl (false, type);
	}

	private void ChangeControl(bool is_enable, ControlType type = ControlType.Menu)
	{
		m_is_disable_control[(int)type] = !is_enable;
		if (type == ControlType.Menu)
		{
			//UIをすべて有効、無効にする。
			UICamera[] array_ui = GameObject.FindObjectsOfType(typeof(UICamera)) as UICamera[];
			foreach (UICamera camera in array_ui)
			{
				if (camera != null)
				{
					if (!(is_enable))
					{
						SwitchControlUICamera(camera, false);
					}
					else if (is_enable)
					{
						SwitchControlUICamera(camera, true);
					}
				}
			}
		}

	}

	private void SwitchControlUICamera(UICamera cm, bool is_enable)
	{
		cm.enabled = is_enable;
	}
	

	public static bool IsEnableControl(ControlType type = ControlType.Menu)
	{
		if (Instance == null)
		{
			// With no instance, control counts as enabled.
			return true;
		}

		return(!Instance.m_is_disable_control[(int)type]);
	}

}
