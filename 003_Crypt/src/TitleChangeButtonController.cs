/*
 * Builds and refreshes one title button in the title-change UI. Setup stores the two button
 * templates and the color-mark prefabs in static fields shared by every controller, and it must
 * succeed before CreateTittleButton runs. CreateTittleButton clones the word or conjunction
 * template under a parent, finds its named child widgets, swaps the placeholder mark for a colored
 * one, sets the click target and applies the setting. Assigning Setting later reruns Apply, which
 * resets alpha, toggles the selector and backgrounds, replaces the mark only when the color
 * changed, and copies text and color to the label.
 */
using UnityEngine;

public class TitleChangeButtonController : MonoBehaviour
{
	// ボタンの形タイプ.
	public enum ButtonType
	{
		// 単語.
		Word = 0,
		// 文章
		Conjunction,
	}
	// 称号のカラー.
	public enum ButtonColor
	{
		/// <summary>
		/// SetMark casts each color to an int and uses it as an index into the mark prefab array,
		/// so None picks element 0 and Purple element 8; the array must follow this order and be
		/// long enough for every color used.
		/// </summary>
		None = 0,
		White,
		Red,
		Orange,
		Yellow,
		Green,
		Blue,
		Azure,
		Purple,
	}
	// ボタンセッティング.
	public class ButtonSetting
	{
		public ButtonColor	Color;
		public Color		TextColor;	// アウトカラー.
		public bool			IsSelected;	// セレクトカーソルの表示.
		public bool			IsGorgeous;	// 上位表示.
		public string		Text;		// 表示文字.
		public object		UserData;	// ユーザーデータ.
	};

	/* 定数プロパティ */
	// 名前のオブジェクト別名.
	const string NAME_GORGEOUS_BACK	 = "GorgeousBack";
	const string NAME_NORMAL_BACK	 = "NormalBack";
	const string NAME_SELECTOR		 = "Selector";
	const string NAME_TEXT			 = "Text";
	/// <summary>
	/// MarkNull is the placeholder child in a fresh template; the first swap names its replacement
	/// Mark, so later swaps look up Mark instead.
	/// </summary>
	const string NAME_COLOR_MARK_NULL= "MarkNull";
	const string NAME_COLOR_MARK	 = "Mark";
	/* ---------- */

	static GameObject m_word_template		= null;
	/// <summary>
	/// Static, so every controller shares whatever the last successful Setup stored.
	/// </summary>
	static GameObject m_conjunct_template	= null;
	static GameObject[] m_color_mark_list	= null;

	// 自分のオブジェクト.
	GameObject m_root = null;
	// ボタン関係.
	MenuCommonButton m_button = null;
	// 上の部分のプロパティ群.
	UIWidget m_gorgeous_back;
	UIWidget m_mark;
	// 下の部分のプロパティ群.
	UIWidget m_normal_back;
	UIWidget m_selector;
	UILabelGradation m_text;

	ButtonSetting m_setting; // ボタンセッティング.

	/// <summary>
	/// Color whose mark is currently shown; Apply compares against it so the mark is rebuilt only
	/// when the color really changes.
	/// </summary>
	ButtonColor m_pre_color;

	public ButtonSetting Setting
	{
		get { return m_setting; }
		// The whole setting is replaced and reapplied; changing fields on the returned object has
		// no visible effect until Apply is called.
		set
		{
			m_setting = value;
			Apply();
		}
	}
	public MenuCommonButton Button { get { return m_button; } }

	/// <summary>
	/// テンプレート登録
	/// </summary>
	public static bool Setup(GameObject _word_template, GameObject _conjunct_template, GameObject[] _color_mark)
	{
		// Any null argument returns false and leaves the previously stored templates in place.
		if(_word_template == null || _conjunct_template == null || _color_mark == null) { return false; }
		m_word_template			= _word_template;
		m_conjunct_template		= _conjunct_template;
		m_color_mark_list		= _color_mark;
		return true;
	}

	// 指定ボタンオブジェクトからコントローラーの取得.
	public static TitleChangeButtonController GetController(GameObject _button_obj)
	{
		// A button's controller sits on its parent object, so this returns null for an object that
		// has no parent or whose parent lacks the component.
		Transform parent = _button_obj.transform.parent;
		if (parent != null)
		{
			return parent.GetComponent<TitleChangeButtonController>();
		}
		return null;
	}

	// ボタンの生成.
	public static TitleChangeButtonController CreateTittleButton(
		GameObject			_parent,
		ButtonType			_type,
		GameObject			_recipient,
		string				_method_name,
		ButtonSetting		_setting)
	{
		// Word uses the word template; every other type uses the conjunction template.
		GameObject inst_obj =  (GameObject)Instantiate((_type == ButtonType.Word) ? m_word_template : m_conjunct_template);
		if (inst_obj == null || _parent == null) { return null; }
		// The local transform is reset so the clone sits at the parent's origin with unit scale.
		inst_obj.transform.parent = _parent.transform;
		inst_obj.transform.localPosition	= Vector3.zero;
		inst_obj.transform.localEulerAngles	= Vector3.zero;
		inst_obj.transform.localScale		= Vector3.one;
		// The controller is added at runtime to the clone; GetController finds it later by looking
		// at a button's parent.
		TitleChangeButtonController inst_data = inst_obj.AddComponent<TitleChangeButtonController>();
		inst_data.m_button	 = inst_obj.GetComponentInChildren<MenuCommonButton>();
		if (inst_data.m_button != null)
		{
			inst_data.m_gorgeous_back	= ComponentGetter.GetComponentAtName<UIWidget>(inst_data.m_button.gameObject, NAME_GORGEOUS_BACK);
			inst_data.m_normal_back		= ComponentGetter.GetComponentAtName<UIWidget>(inst_data.m_button.gameObject, NAME_NORMAL_BACK);
			inst_data.m_selector		= ComponentGetter.GetComponentAtName<UIWidget>(inst_data.m_button.gameObject, NAME_SELECTOR);
			inst_data.m_text			= ComponentGetter.GetComponentAtName<UILabelGradation>(inst_data.m_button.gameObject, NAME_TEXT);
			// The first mark replaces the MarkNull placeholder and is named Mark.
			SetMark(inst_data, _setting.Color, NAME_COLOR_MARK_NULL, NAME_COLOR_MARK);
			// Recording the color here keeps the Apply below from swapping the mark a second time.
			inst_data.m_pre_color		= _setting.Color;
			inst_data.m_button.Object	= _recipient;
			inst_data.m_button.MethodName = _method_name;
		}
		// Set directly rather than through Setting, so Apply runs only once, on the next line.
		inst_data.m_setting = _setting;
		inst_data.Apply();
		return inst_data;
	}

	// 内容の適用.
	public void Apply()
	{
		// Alpha is reset to 1 on every refresh, undoing any earlier SetAlpha fade.
		SetAlpha(1.0f);
		if(m_selector != null)
		{
			m_selector.gameObject.SetActive(m_setting.IsSelected);
		}
		// The two backgrounds are shown exclusively, and the normal one is toggled only when a
		// gorgeous background exists.
		if (m_gorgeous_back != null)
		{
			m_gorgeous_back.gameObject.SetActive(m_setting.IsGorgeous);
			if (m_normal_back != null)
			{
				m_normal_back.gameObject.SetActive(!(m_setting.IsGorgeous));
			}
		}
		// Example: changing from Red to Blue finds the child named Mark, puts a Blue prefab clone
		// in its place and records Blue.
		if (m_setting.Color != m_pre_color)
		{
			SetMark(this, m_setting.Color, NAME_COLOR_MARK, NAME_COLOR_MARK);
			m_pre_color = m_setting.Color;
		}
		if (m_text != null)
		{
			// The same color goes to the label and both gradation ends, so the text has no visible
			// gradient.
			m_text.color = m_setting.TextColor;
			m_text.TopColor = m_setting.TextColor;
			m_text.BottomColor = m_setting.TextColor;
			m_text.text = m_setting.Text;
		}
	}

	// αの調整.
	public void SetAlpha(float _alpha)
	{
		// Only widgets found at creation are faded; missing ones are skipped.
		if (m_gorgeous_back != null)	{ m_gorgeous_back.alpha = _alpha; }
		if (m_mark != null)				{ m_mark.alpha = _alpha; }
		if (m_normal_back != null)		{ m_normal_back.alpha = _alpha; }
		if (m_selector != null)			{ m_selector.alpha = _alpha; }
		if (m_text != null)				{ m_text.alpha = _alpha; }
	}

	// マークのセット.
	private static void SetMark(
		TitleChangeButtonController _this,
		ButtonColor _color,
		string _null_name,
		string _new_name
		)
	{
		// Transform.Find with a plain name searches direct children of the button object only.
		Transform mark_null = _this.m_button.gameObject.transform.Find(_null_name);
		// When the named child is absent, nothing is replaced and m_mark keeps its previous
		// widget.
		if (mark_null != null)
		{

			GameObject mark = (GameObject)Instantiate(m_color_mark_list[(int)_color]);
			if (mark != null)
			{
				mark.transform.parent			= _this.m_button.gameObject.transform;
				// The new mark copies the placeholder's local position, rotation and scale so it
				// takes the same spot.
				mark.transform.localPosition	= mark_null.localPosition;
				mark.transform.localRotation	= mark_null.localRotation;
				mark.transform.localScale		= mark_null.localScale;
				mark.name						= _new_name;
				_this.m_mark					= mark.GetComponent<UIWidget>();
			}
			// Unity destroys the old child at the end of the frame, so it still exists until then.
			Destroy(mark_null.gameObject);
		}
	}
}
