/*
 * Serves as the base for menu managers that answer MenuEventManager events through a handler table
 * keyed by event type. Subclasses fill that table. ExecEvent passes the ref arrays through, and an
 * unregistered event yields CONTINUE.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuManagerBase : MonoBehaviour {
	/// <summary>
	/// Handlers take ref arrays, so a replacement array they assign reaches ExecEvent's caller.
	/// </summary>
	public delegate MenuEventManager.EventResult EventFunc (GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param);

	protected bool m_is_building = false;
	protected Dictionary<MenuEventManager.EventType, EventFunc> m_fnc_table = new Dictionary<MenuEventManager.EventType, EventFunc>();

	//------------------------------------------------------
	public bool IsBusy
	{
		get { return m_is_building; }
	}

	//------------------------------------------------------
	protected virtual void Awake () {}

	public MenuEventManager.EventResult ExecEvent (MenuEventManager.EventType _event, GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		EventFunc func;
		if (m_fnc_table.TryGetValue(_event, out func)) {
			return func(_obj, ref _act_obj, ref _sys_param, ref _user_param);
		}
		return MenuEventManager.EventResult.CONTINUE;
	}
}
