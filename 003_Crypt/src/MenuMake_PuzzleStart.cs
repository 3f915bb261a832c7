/*
 * Confirmation menu shown before puzzle crafting starts. Awake registers four menu-event handlers
 * in m_fnc_table and hides the panel. BuildMenu shows the panel, raises OPEN_MENU_PRE and fills
 * the parameter label with the material total and time limit. OpenMenuPst reveals the buttons.
 * CloseMenuPre disables UI input, and CloseMenuPst hides the buttons, destroys the menu and
 * re-enables input, so the two close handlers must run as a pair. Update advances m_coroutiner
 * once per frame.
 */
using UnityEngine;

public class MenuMake_PuzzleStart : MenuManagerBase
{
	[SerializeField]
	private UIPanel m_panel = null;
	[SerializeField]
	private GameObject m_buttons_parent = null;
	[SerializeField]
	private UILabel m_label_notice = null;
	[SerializeField]
	private UILabel m_label_param = null;

	protected Coroutiner	m_coroutiner = new Coroutiner();
	
	protected override void Awake()
	{
		m_fnc_table.Add(MenuEventManager.EventType.BUILD_MENU, BuildMenu);
		m_fnc_table.Add(MenuEventManager.EventType.OPEN_MENU_PST, OpenMenuPst);
		m_fnc_table.Add(MenuEventManager.EventType.CLOSE_MENU_PRE, CloseMenuPre);
		m_fnc_table.Add(MenuEventManager.EventType.CLOSE_MENU_PST, CloseMenuPst);

		m_panel.gameObject.SetActive(false);
	}
	
	protected virtual void Update() 
	{
		m_coroutiner.MoveNext();
	}

	private MenuEventManager.EventResult BuildMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		m_panel.gameObject.SetActive( true );

		MenuEventManager.ExecEvent(MenuEventManager.EventType.OPEN_MENU_PRE, gameObject, null, null, null);

		if(m_label_param)
		{
			int pzl_extend = 0;
			// 装備しているスキルで拡張するか
			GDSItemConfig.EquipSkill[] skills = PlayDataManager.PlayerData.PlayerStatus.AggEquipSkill(false);
			if(skills != null)
			{
				// 拡張
				foreach(var skill in skills)
				{
					// An equipped skill with base type 603 adds 30 to the displayed time limit.
					// The break keeps several such skills from stacking.
					if(skill.base_type == 603)
					{
						pzl_extend = 30;
						break;
					}
				}
			}

			string param = GameDataManager.SearchSystemTextString("make_menu_puzzle_start", 2);
			// The format gets two values: PuzzleManager.MATERIAL_SUM and the time limit including
			// any skill extension.
			m_label_param.text = string.Format(param, PuzzleManager.MATERIAL_SUM, PuzzleManager.TIME_LIMIT + pzl_extend);
		}

		return MenuEventManager.EventResult.END;
	}

	private MenuEventManager.EventResult OpenMenuPst(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		if(m_buttons_parent)
		{
			m_buttons_parent.SetActive( true );
		}

		return MenuEventManager.EventResult.CONTINUE;
	}

	private MenuEventManager.EventResult CloseMenuPre(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		GameManager.DisableUIControl();
		return MenuEventManager.EventResult.CONTINUE;
	}

	private MenuEventManager.EventResult CloseMenuPst(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param)
	{
		if(m_buttons_parent)
		{
			m_buttons_parent.SetActive( false );
		}

		// Unity's Destroy takes effect after the current frame, so the input re-enable below still
		// runs.
		Destroy( gameObject );

		GameManager.EnableUIControl();

		return MenuEventManager.EventResult.CONTINUE;
	}
}
