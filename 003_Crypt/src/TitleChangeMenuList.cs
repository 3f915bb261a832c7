/*
 * Holds the inspector-set objects for the title-change screen and routes its button events to
 * registered handlers. Each ButtonType value indexes three handler tables, for click, press and
 * drag, each sized to the enum's member count. SetCallBackEvent fills one slot and replaces any
 * earlier handler. Each On...Click method forwards the clicked object to the click CallEvent with
 * its fixed type, and a slot left empty is skipped. ButtonMenuParam carries the templates and mark
 * prefabs in the form the button controller's Setup takes.
 */
using UnityEngine;

[System.Serializable]
public class TitleChangeMenuList : MonoBehaviour
{
	/// <summary>
	/// Handlers return a bool; for clicks it is only written to the log, and press and drag results
	/// are discarded.
	/// </summary>
	public delegate bool ButtonPress(GameObject _obj, bool _is_press);
	public delegate bool ButtonClick(GameObject _obj);
	public delegate bool ButtonDrag(GameObject _obj, Vector2 _delta);

	// ボタンタイプ.
	public enum ButtonType
	{
		// トップメニュー側.
		TopMenuTitleButton = 0,
		/// <summary>
		/// Values count up from 0 and serve directly as table indexes, so new members must keep
		/// that numbering.
		/// </summary>
		TopMenuDecision,
		TopMenuCancel,

		// リスト側.
		ListMenuTitleButton,
		ListMenuItemButton,
		ListMenuDecision,
		ListMenuCancel,
	};

	[SerializeField] private ScriptParam m_scriptParam;
	[SerializeField] private TopMenuParam m_topMenu;
	[SerializeField] private TitleListParam m_titleList;
	[SerializeField] private ButtonMenuParam m_buttonMenu;

	/// <summary>
	/// Computed at field initialisation from the enum's member count, currently seven, so the
	/// tables grow when members are added.
	/// </summary>
	private ButtonClick[] m_click_list = new ButtonClick[System.Enum.GetValues(typeof(ButtonType)).Length];
	private ButtonPress[] m_press_list = new ButtonPress[System.Enum.GetValues(typeof(ButtonType)).Length];
	private ButtonDrag[] m_drag_list = new ButtonDrag[System.Enum.GetValues(typeof(ButtonType)).Length];
	public ScriptParam Param { get { return m_scriptParam; } }
	public TopMenuParam TopMenu { get { return m_topMenu; } }
	public TitleListParam TitleList { get { return m_titleList; } }
	public ButtonMenuParam ButtonMenu { get { return m_buttonMenu; } }

	[System.Serializable]
	public class ScriptParam
	{
		public GameObject MainRoots;
		public GameObject ShareRoots;
		public Transform[] OutSideObjects;
	}

	[System.Serializable]
	public class TopMenuParam
	{
		public GameObject Root;
		public GameObject BackGround;
		public GameObject ButtonsParent;
		public GameObject TopBanner;
		public GameObject YesNoBack;
		public GameObject YesNoButtonsParent;
		public GameObject TittleBar;
		public GameObject TittleMessage;
		public GameObject MainStatusNull;
		public GameObject TweenList;
		public MenuCommonAnimation.AnimationType MessageAnime;
	}

	[System.Serializable]
	public class TitleListParam
	{
		public GameObject Root;
		public MenuCommonConveyor Conveyor;
		public UIScrollBar Scroll;
		public GameObject ButtonsParent;
		public GameObject TopPanel;
		public GameObject ScrollPanel;
		public GameObject YesNoButtonsParent;
		public GameObject NozzleParent;
		public GameObject TweenList;
		public float ScrollForeWidth;
		public float ScrollForeHeight;
	}

	[System.Serializable]
	public class ButtonMenuParam
	{
		public GameObject WardTemplate;
		public GameObject ConjunctTemplate;
		public GameObject[] ColorMarkList;
	}

	// 個別のコールバック登録.
	public void SetCallBackEvent(ButtonType _type, ButtonClick _event) { m_click_list[(int)_type] = _event; }
	/// <summary>
	/// The overload is chosen by the delegate type of the argument; passing null clears that slot.
	/// </summary>
	public void SetCallBackEvent(ButtonType _type, ButtonPress _event) { m_press_list[(int)_type] = _event; }
	public void SetCallBackEvent(ButtonType _type, ButtonDrag _event) { m_drag_list[(int)_type] = _event; }

	// トップメニュー側.
	void OnTopTitleButtonClick(GameObject _obj)	{ CallEvent(ButtonType.TopMenuTitleButton	, _obj); }
	void OnTopDecisionClick(GameObject _obj)	{ CallEvent(ButtonType.TopMenuDecision , _obj); }
	void OnTopCancelClick(GameObject _obj)		{ CallEvent(ButtonType.TopMenuCancel , _obj); }

	// リスト側.
	void OnListTitleButtonClick(GameObject _obj){ CallEvent(ButtonType.ListMenuTitleButton	, _obj); }
	void OnListItemButtonClick(GameObject _obj) { CallEvent(ButtonType.ListMenuItemButton	, _obj); }
	void OnListDecisionClick(GameObject _obj)	{ CallEvent(ButtonType.ListMenuDecision	, _obj); }
	void OnListCancelClick(GameObject _obj)		{ CallEvent(ButtonType.ListMenuCancel	, _obj); }

	/// <summary>
	/// With no handler registered for the type, the click is ignored and nothing is logged.
	/// </summary>
	void CallEvent(ButtonType _type, GameObject _obj)
	{
		if (m_click_list[(int)_type] != null)
		{
			bool is_result = m_click_list[(int)_type](_obj);
			// For example, a cancel on the top menu whose handler returns true logs "TopMenuCancel
			// Click. (Event Result:True)".
			Debug.Log(_type.ToString() + " Click. (Event Result:" + is_result + ")");
		}
	}
	void CallEvent(ButtonType _type, GameObject _obj, bool _is_press)
	{
		if (m_press_list[(int)_type] != null)
		{
			m_press_list[(int)_type](_obj, _is_press);
		}
	}
	/// <summary>
	/// Drag handlers get the movement delta unchanged.
	/// </summary>
	void CallEvent(ButtonType _type, GameObject _obj, Vector2 _delta)
	{
		if (m_drag_list[(int)_type] != null)
		{
			m_drag_list[(int)_type](_obj, _delta);
		}
	}
}
