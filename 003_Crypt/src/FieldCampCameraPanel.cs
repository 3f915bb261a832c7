/*
 * Runs an NGUI camera control panel: mode buttons and mode labels that swap when IsMoveMode
 * changes, and a vertical slider whose 0..1 value is exposed through SliderValue. LateUpdate
 * slides and fades in the newly shown label, and while the slider is pressed it turns the touch
 * position into a value. CalcSlider then places the knob from that value. ShowAndEnable, Disable
 * and Hide switch between a full state, a dimmed and locked state, and an inactive state.
 */
using UnityEngine;

public class FieldCampCameraPanel : MonoBehaviour
{
	[SerializeField]
	private UIRoot m_uiRoot;
	[SerializeField]
	private MenuCommonButton m_moveModeButton;	// 移動モードのボタン
	[SerializeField]
	private MenuCommonButton m_rotateModeButton;	// 角速度モードのボタン
	[SerializeField]
	private UILabel m_moveModeLabel;		// 移動モードのラベル
	[SerializeField]
	private UILabel m_rotateModeLabel;		// 回転モードのラベル
	[SerializeField]
	private UISprite m_sliderBack;		// スライダー背景
	[SerializeField]
	private UISprite m_sliderKnob;		// スライダー溝
	[SerializeField]
	private float m_sliderLength;

	private bool m_is_now_move_mode;		// 現在の移動モードのbool値
	/// <summary>
	/// Starting this opposite to the move flag makes the first LateUpdate set up the buttons and
	/// labels for rotate mode.
	/// </summary>
	private bool m_is_pre_move_mode = true;	// 前回の移動モードのbool値
	private GameObject m_active_label;		// 現在移動モードのラベル

	private Vector3	m_next_position;		// ラベルスタートポジション
	private Vector3	m_delta_position;	// ラベルの加算座標値
	private float	m_next_alpha;			// ラベルスタートアルファ値
	private float	m_delta_alpha;			// ラベルのアルファ値

	private float	m_slider_value;		// 現在のスライダー値
	public bool IsMoveMode
	{
		get { return m_is_now_move_mode; }
		set { m_is_now_move_mode = value; }
	}
	public float SliderValue
	{
		get { return m_slider_value; }
		set { m_slider_value = Mathf.Clamp(value, 0, 1); }
	}

	private bool m_is_show = false;

	private bool m_is_slider_press = false;	// スライダーのタッチ判定用

	/// <summary>
	/// The panel starts hidden until ShowAndEnable or Disable activates it.
	/// </summary>
	void Awake()
	{
		this.gameObject.SetActive(false);
	}

	public bool IsShow
	{
		// False in the dimmed Disable state even though the object is active.
		get { return gameObject.activeSelf && m_is_show; }
	}

	public bool SliderTouch
	{
		get { return m_is_slider_press; }
	}

	/// <summary>
	/// コールバック関数兼、タッチ判定用.
	/// </summary>
	/// <param name="_obj">_obj 判定を取ったオブジェクト</param>
	/// <param name="_is_pressed">_is_pressed trueならば押された瞬間, falseならば離された瞬間.</param>
	public bool EventTouchSlider(GameObject _obj, bool _is_pressed)
	{
		// The flag follows the reported press or release state.
		m_is_slider_press = _is_pressed;
		return true;
	}
	
	void LateUpdate()
	{
		// ボタンの表示
		if (m_moveModeButton != null && m_rotateModeButton != null && m_is_now_move_mode != m_is_pre_move_mode)
		{
			// The move button shows in rotate mode and the rotate button in move mode, so each
			// button offers the other mode.
			m_moveModeButton.gameObject.SetActive(!m_is_now_move_mode);
			m_rotateModeButton.gameObject.SetActive(m_is_now_move_mode);
		}

		// モードラベルの表示
		if (m_moveModeLabel != null && m_rotateModeLabel != null && m_is_now_move_mode != m_is_pre_move_mode)
		{
			m_moveModeLabel.gameObject.SetActive(m_is_now_move_mode);
			m_rotateModeLabel.gameObject.SetActive(!m_is_now_move_mode);
			GameObject t_active_label = m_moveModeLabel.gameObject.activeSelf ? m_moveModeLabel.gameObject : m_rotateModeLabel.gameObject;

			// ラベルの表示へ
			if (t_active_label != null)
			{
				// The label restarts 80 units right of its resting x of 320 and fully transparent:
				// its offset is 400 - 320 = 80 and its alpha is 1 + (-1) = 0.
				t_active_label.transform.localPosition = new Vector3(400, t_active_label.transform.localPosition.y, 0);
				m_next_position = new Vector3(320, t_active_label.transform.localPosition.y, 0);
				m_delta_position = -(m_next_position - t_active_label.transform.localPosition);

				m_next_alpha = 1.0f;
				m_delta_alpha = -1.0f;

				m_active_label = t_active_label;
			}
		}

		m_is_pre_move_mode = m_is_now_move_mode;

		// 現在の移動モードのラベルを、右から左へ移動させるアニメ
		if (m_active_label != null)
		{
			// Eases until every offset component is within ±0.01. With a 1/60 s frame each step
			// divides by 1.5, so 80 becomes about 53 and then 36; alpha shares the divisor but is
			// not tested on its own.
			if (!(-0.01f <= m_delta_position.x && m_delta_position.x <= 0.01f) 
			 || !(-0.01f <= m_delta_position.y && m_delta_position.y <= 0.01f) 
			 || !(-0.01f <= m_delta_position.z && m_delta_position.z <= 0.01f))
			{
				// 減衰値
				float attenuate = 30.0f;

				// 加算値を減衰
				m_delta_position /= (1.0f + Time.deltaTime * attenuate);
				m_delta_alpha /= (1.0f + Time.deltaTime * attenuate);

				// 動作反映
				m_active_label.transform.localPosition = (m_next_position + m_delta_position);
				UIWidget t_active_widget = m_active_label.GetComponent<UIWidget>();
				if (t_active_widget != null)
				{
					t_active_widget.alpha = m_next_alpha + m_delta_alpha;
				}
			}
		}

		// タッチしていたら、ここで透明の正方形の中で位置が決まる
		// タッチしていなければスルーされ他処理に飛ばす
		if (m_is_slider_press)
		{// スライダを押していたら
			Vector2 t_touch_pos = InputTouch.GetTouchPos(0);
			Vector2 t_touch_ng_pos = NGUIUtilPos.ScreenPosToNGUIPos(m_uiRoot, t_touch_pos);

			// 溝と背景の位置
			Vector2 t_cur_pos = Vector2.Lerp(m_sliderKnob.transform.localPosition, t_touch_ng_pos, 0.5f * (Time.deltaTime * 30.0f));
			// Slider center: the background's position offset by half its scale to the right and
			// downward.
			Vector2 t_back_pos = m_sliderBack.transform.localPosition + Vector3.Scale(m_sliderBack.transform.localScale, new Vector3(0.5f, -0.5f));

			// 上限界値と下限界値
			float sl_half = m_sliderLength * 0.5f;
			float t_pos_y = Mathf.Clamp(t_cur_pos.y, t_back_pos.y - sl_half, t_back_pos.y + sl_half);

			// The top end maps to 0 and the bottom to 1; with a length of 200 and a center y of 0,
			// a knob y of -50 gives (−50 + 100) / 200 = 0.25, so the value is 0.75.
			float t_divide = ((t_pos_y - t_back_pos.y + sl_half) / m_sliderLength);
			m_slider_value = 1.0f - t_divide;
		}
		
		// スライダー値を元に、つまみの位置を決定する
		CalcSlider();
	}

	public void CalcSlider()
	{
		float sl_half = m_sliderLength * 0.5f;
		Vector2 t_back_pos = m_sliderBack.transform.localPosition + Vector3.Scale(m_sliderBack.transform.localScale, new Vector3(0.5f, -0.5f));
		// 横位置
		float t_pos_x = t_back_pos.x;

		// Inverse of the mapping in LateUpdate: a value of 0 puts the knob at the top and 1 at the
		// bottom, with z fixed at -5.
		float t_pos_y = Mathf.Clamp(t_back_pos.y + sl_half - m_slider_value * m_sliderLength, t_back_pos.y - sl_half, t_back_pos.y + sl_half);
		m_sliderKnob.transform.localPosition = new Vector3(t_pos_x, t_pos_y, -5);	
	}

	public void ShowAndEnable()
	{
		gameObject.SetActive(true);
		UIPanel panel = gameObject.GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.alpha = 1;
		}
		MenuCommonButton[] buttons = gameObject.GetComponentsInChildren<MenuCommonButton>();
		if (buttons != null)
		{
			foreach (MenuCommonButton button in buttons)
			{
				button.IsControlLock = false;
			}
		}
		m_is_show = true;
	}
	public void Disable()
	{
		// Keeps the panel visible, but at half alpha and with every child MenuCommonButton locked.
		gameObject.SetActive(true);
		UIPanel panel = gameObject.GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.alpha = 0.5f;
		}
		MenuCommonButton[] buttons = gameObject.GetComponentsInChildren<MenuCommonButton>();
		if (buttons != null)
		{
			foreach (MenuCommonButton button in buttons)
			{
				button.IsControlLock = true;
			}
		}
		m_is_show = false;
	}
	public void Hide()
	{
		// Clearing the press flag stops LateUpdate from reading a touch when the panel is next
		// shown.
		gameObject.SetActive(false);
		m_is_show = false;
		m_is_slider_press = false;
	}
}
