/*
 * Drives a vertical NGUI slider whose knob sprite sits beside a back sprite, converting between a
 * 0–1 value and the knob's local Y position. The constructor looks up both sprites among the
 * root's direct children and sets IsError to false only when both are found; every other member
 * reads m_knob or m_back, so use them only when IsError is false. A value can be applied at once
 * (Value, SetKnob) or stored as a target (NextValue, MoveToKnob) that UpdateKnobMoving approaches
 * a step at a time on each call.
 */
using UnityEngine;
using System.Linq;

public class PictorialBookSlider
{
	/// <summary>
	/// Starts true and becomes false only after both sprites are found, so every early return in
	/// the constructor leaves the object flagged as failed.
	/// </summary>
	private bool m_is_error = true;
	private GameObject m_root;

	private UISprite m_back;
	private UISprite m_knob;
	private float m_slider_length;

	/// <summary>
	/// Target value in 0–1 that UpdateKnobMoving eases the knob toward.
	/// </summary>
	private float m_next_slider_value = 0.5f;

	public PictorialBookSlider(
		GameObject _slider_root,
		string _back_name,
		string _knob_name,
		float _slider_length = 168.0f)
	{
		if (_slider_root == null ||
		    string.IsNullOrEmpty(_back_name) ||
		    string.IsNullOrEmpty(_knob_name))
		{
			m_is_error = true;
			return;
		}

		m_root = _slider_root;
		m_slider_length = _slider_length;

		// Only direct children are searched, and the first one with a matching name and a UISprite
		// wins.
		m_back = m_root.transform
					   .Cast<Transform>()
					   .Where(
							_t => (_t.name == _back_name) &&
							(_t.GetComponent<UISprite>() != null))
					   .Select(_t => _t.GetComponent<UISprite>())
					   .FirstOrDefault();
		if (m_back == null)
		{
			m_is_error = true;
			return;
		}

		m_knob = m_root.transform
					   .Cast<Transform>()
					   .Where(
							_t => (_t.name == _knob_name) &&
							(_t.GetComponent<UISprite>() != null))
					   .Select(_t => _t.GetComponent<UISprite>())
					   .FirstOrDefault();
		if (m_knob == null)
		{
			m_is_error = true;
			return;
		}

		m_is_error = false;
	}

	public bool IsError
	{
		get { return m_is_error; }
	}

	public GameObject SliderRoot
	{
		get { return m_root; }
	}

	public float NextValue
	{
		get { return m_next_slider_value; }
		set { MoveToKnob(value); }
	}

	public float Value
	{
		get { return GetNowValue(); }
		set { SetKnob(value); }
	}

	/// <summary>
	/// Call once per frame; the lerp factor is _knob_next_time * deltaTime * 30, so at 0.5 and 30
	/// fps (deltaTime 1/30) the knob covers half the remaining distance each frame, and
	/// Vector2.Lerp caps the factor at 1.
	/// </summary>
	public void UpdateKnobMoving(float _knob_next_time = 0.5f)
	{
		Vector2 target_knob_pos = ChangeSliderValueToKnobPosition(m_next_slider_value);
		Vector2 move_knob_pos =
			Vector2.Lerp(m_knob.transform.localPosition,
						 target_knob_pos,
						 _knob_next_time * Time.deltaTime * 30.0f);

		m_knob.transform.localPosition = move_knob_pos;
	}

	public void MoveToKnob(float _value)
	{
		m_next_slider_value = Mathf.Clamp01(_value);
	}

	/// <summary>
	/// Converts a screen touch to NGUI space and takes the slider value from its Y coordinate
	/// alone.
	/// </summary>
	public void MoveToKnob(UIRoot _ui_root, Vector2 _touch_position)
	{
		Vector2 touch_position =
			NGUIUtilPos.ScreenPosToNGUIPos(_ui_root,
										   _touch_position);

		m_next_slider_value =
			ChangeKnobPositionToSliderValue(touch_position);
	}

	public void SetKnob(float _value)
	{
		m_knob.transform.localPosition =
			ChangeSliderValueToKnobPosition(_value);
	}

	public float GetNowValue()
	{
		return ChangeKnobPositionToSliderValue(m_knob.transform.localPosition);
	}

	/// <summary>
	/// Value 0 puts the knob at the top and 1 at the bottom; with the back at (0,0), scale (20,200)
	/// and length 168, the anchor is (10,-100) and 0.25 gives y = -100 + 84 - 42 = -58.
	/// </summary>
	private Vector3 ChangeSliderValueToKnobPosition(float _slider_value)
	{
		float slider_value = Mathf.Clamp01(_slider_value);
		float slider_half_length = m_slider_length * 0.5f;

		// Offset by half the back's scale, flipped in Y, to reach its centre when its pivot is
		// top-left.
		var back_anchor_pos =
			m_back.transform.localPosition +
			Vector3.Scale(
				m_back.transform.localScale,
				new Vector3(0.5f, -0.5f));

		float pos_x = back_anchor_pos.x;
		float pos_y = Mathf.Clamp(
						back_anchor_pos.y +
						slider_half_length -
						slider_value * m_slider_length,
						back_anchor_pos.y - slider_half_length,
						back_anchor_pos.y + slider_half_length);
		float pos_z = m_knob.transform.localPosition.z;

		return new Vector3(pos_x, pos_y, pos_z);
	}

	private float ChangeKnobPositionToSliderValue(Vector2 _knob_position)
	{
		var back_anchor_pos =
			m_back.transform.localPosition +
			Vector3.Scale(
				m_back.transform.localScale,
				new Vector3(0.5f, -0.5f));

		float half_length = m_slider_length * 0.5f;

		float pos_y = Mathf.Clamp(
						_knob_position.y,
						back_anchor_pos.y - half_length,
						back_anchor_pos.y + half_length);

		// Inverse of ChangeSliderValueToKnobPosition: y = -58 in the example there gives (-58 +
		// 100 + 84) / 168 = 0.75, and 1 - 0.75 returns 0.25.
		float slider_value = (pos_y - back_anchor_pos.y + half_length) / m_slider_length;

		return Mathf.Clamp01(1.0f - slider_value);
	}
}
