/*
 * Keeps per-type flags that turn UI input on and off, set through static calls on one shared
 * instance. Turning the menu type on or off also enables or disables every UICamera that Unity
 * finds. While no instance has called Initialize, the static setters do nothing and
 * IsEnableControl reports input as allowed.
 */
using UnityEngine;

public class UICtrlManager
{
	static UICtrlManager s_this;

	/// <summary>
	/// Each slot is indexed by a ControlType value cast to int and holds true while that type is
	/// disabled.
	/// </summary>
	bool[] m_is_disable_control = new bool[1];

	public static UICtrlManager Instance
	{
		get { return s_this; }
	}

	public void Initialize()
	{
		// Only the first instance to initialize becomes the shared one; later calls are ignored.
		if (s_this != null) return;

		s_this = this;
	}

	public static void EnableControl(ControlType type = ControlType.Menu)
	{
		if (Instance == null) return;

		Instance.ChangeControl(true, type);
	}

	public static void DisableControl(ControlType type = ControlType.Menu)
	{
		if (Instance == null) return;

		Instance.ChangeControl(false, type);
	}

	void ChangeControl(bool is_enable, ControlType type = ControlType.Menu)
	{
		// The flag is stored for every type, but only the menu type touches cameras.
		m_is_disable_control[(int)type] = !is_enable;

		if (type == ControlType.Menu)
		{
			// Only UICameras that FindObjectsOfType returns are switched, so ones created
			// afterwards keep their own enabled state.
			UICamera[] cm_list = UICamera.FindObjectsOfType(typeof(UICamera)) as UICamera[];

			for (int i = 0; i < cm_list.Length; i++)
			{
				UICamera cm = cm_list[i];
				if (cm != null)
				{
					if (!is_enable)
					{
						SwitchControlUICamera(cm, false);
					}
					else if (is_enable)
					{
						SwitchControlUICamera(cm, true);
					}
				}
			}
		}
	}

	void SwitchControlUICamera(UICamera cm, bool is_enable)
	{
		//UICameraはコンポーネントを無効にして制御する
		cm.enabled = is_enable;
	}

	//ゲームシーケンス中にUI操作を無効化したいときに使う
	public static bool IsEnableControl(ControlType type = ControlType.Menu)
	{
		// With no instance, input counts as enabled.
		if (Instance == null) {
			return true;
		}
		return !Instance.m_is_disable_control[(int)type];
	}
}
