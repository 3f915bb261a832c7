/*
 * Runs one make sub-menu. When OPEN_MENU_PST arrives with one user parameter, it shows itself and
 * starts a coroutine that pushes a banner and switches the manager's common display. The coroutine
 * then loads and instantiates the "MakeCompo" resource beside this object and raises
 * SUSPEND_MENU_PRE, handing on the new MenuMake_Compo and the sub-mode. RESUME_MENU reverses this:
 * it pops the banner, hides the object and raises CLOSE_MENU_PRE.
 */
using System.Collections;
using UnityEngine;

public class MenuMake_SubMarge : MenuMake_SubBase
{
	const string MENU_NAME_COMPO = "MakeCompo";
	private MenuMake_Compo m_compo;

	protected override void Awake()
	{
		base.Awake();

		m_fnc_table.Add(MenuEventManager.EventType.OPEN_MENU_PST, OpenMenu);
		m_fnc_table.Add(MenuEventManager.EventType.RESUME_MENU, ResumeMenu);
	}

	void Start()
	{
		// Starts hidden; only OpenMenu makes it visible again.
		gameObject.SetActive(false);
	}

	public MenuEventManager.EventResult OpenMenu(
		GameObject _obj,
		ref GameObject[] _act_obj,
		ref object[] _sys_param,
		ref object[] _user_param)
	{
		// If the one-parameter check fails, nothing opens, but CONTINUE is still returned.
		if (MenuEventManager.CheckParamNum(ref _user_param, 1))
		{
			gameObject.SetActive(true);
			// The first user parameter is unboxed as the int sub-mode, so any other boxed type
			// throws InvalidCastException here.
			m_coroutiner.Start(SeqOpenMenu(_obj, (int)_user_param[0]));
		}

		return MenuEventManager.EventResult.CONTINUE;
	}

	private IEnumerator SeqOpenMenu(
		GameObject _obj,
		int _sub)
	{
		// Sub-mode 2 picks the melt banner and every other value picks the compo banner;
		// ResumeMenu pops this text.
		NoticeBanner.PushBaseText((_sub == 2) ? NoticeBanner.MsgType.MakeMeltMsg : NoticeBanner.MsgType.MakeCompoMsg);

		m_manager.ChangeCommon(_sub);
		MenuResourceManager.LoadResource(MENU_NAME_COMPO, 0);
		while (!MenuResourceManager.IsLoadedResource(MENU_NAME_COMPO))
			yield return null;

		GameObject obj = MenuResourceManager.CreateGameObject(MENU_NAME_COMPO);
		// The resource is released right after one instance is made, so each open loads it again.
		MenuResourceManager.RemoveResource(MENU_NAME_COMPO);
		if (obj)
		{
			obj.transform.parent = this.transform.parent;
		}
		else
		{
			// If creation fails, the suspend event is never raised and this menu stays active.
			yield break;
		}

		m_compo = obj.GetComponent<MenuMake_Compo>();
		if (m_compo)
		{
			m_compo.Main = m_manager;
			object[] sys_param = new object[] { m_compo };
			// The compo is the only system parameter and the sub-mode the only user parameter of
			// the next menu's suspend event.
			MenuEventManager.ExecEvent(
				MenuEventManager.EventType.SUSPEND_MENU_PRE,
				null, null,
				sys_param,
				new object[] { _sub });
		}
	}

	public MenuEventManager.EventResult ResumeMenu(
		GameObject _obj,
		ref GameObject[] _act_obj,
		ref object[] _sys_param,
		ref object[] _user_param)
	{
		NoticeBanner.PopBaseText();
		gameObject.SetActive(false);
		MenuEventManager.ExecEvent(MenuEventManager.EventType.CLOSE_MENU_PRE, null, null, null, null);

		return MenuEventManager.EventResult.CONTINUE;
	}

	/// <summary>
	/// パズルからの結果処理用.
	/// </summary>
	/// <param name="_result"></param>
	public override void ResumeFromPuzzle(PuzzleManager.Result _result)
	{
		// m_compo stays null until an open succeeds; until then the puzzle result is dropped.
		if (m_compo)
			m_compo.ResumeFromPuzzle(_result);
	}
}
