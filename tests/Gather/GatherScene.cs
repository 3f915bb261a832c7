using System.Reflection;
using UnityEngine;

// The gathering screen's parts as its prefab holds them: the objects are made inactive, their
// inspector fields are filled, and they wake on activation as an instantiated prefab does.
static class GatherScene
{
	public static void Set(object _obj, string _field, object _value)
	{
		for (System.Type t = _obj.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(_field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) { f.SetValue(_obj, _value); return; }
		}
		throw new System.MissingFieldException(_obj.GetType().Name, _field);
	}

	public static T Get<T>(object _obj, string _field)
	{
		for (System.Type t = _obj.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(_field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) { return (T)f.GetValue(_obj); }
		}
		throw new System.MissingFieldException(_obj.GetType().Name, _field);
	}

	public static GameObject Child(GameObject _parent, string _name)
	{
		GameObject go = new GameObject(_name);
		go.transform.parent = _parent.transform;
		return go;
	}

	/// <summary>The timing gauge: the left bar's x scale is the half length the arrow sweeps.</summary>
	public static PickingTimingGuage Gauge(float _half_length, float _hp_length)
	{
		GameObject go = new GameObject("TimingGuage");
		go.SetActive(false);
		GameObject left = Child(go, "bar_l");
		left.transform.localScale = new Vector3(-_half_length, 1f, 1f);
		GameObject arrow = Child(go, "arrow");
		arrow.AddComponent<UISprite>();
		arrow.transform.localPosition = new Vector3(-_half_length, 0f, 0f);
		GameObject ghost = Child(go, "arrow_gohst");
		ghost.AddComponent<UISprite>();
		GameObject hp = Child(go, "hp");
		hp.transform.localScale = new Vector3(_hp_length, 10f, 1f);
		GameObject dmg = Child(go, "hp_damage");
		dmg.AddComponent<UISprite>();
		GameObject flash = Child(go, "flash");
		TweenScale flash_scale = flash.AddComponent<TweenScale>();
		flash_scale.enabled = false;
		TweenPosition move_y = flash.AddComponent<TweenPosition>();
		move_y.enabled = false;

		PickingTimingGuage gauge = go.AddComponent<PickingTimingGuage>();
		Set(gauge, "m_timing_bar_left", left);
		Set(gauge, "m_timing_bar_right", Child(go, "bar_r"));
		Set(gauge, "m_timing_arrow", arrow);
		Set(gauge, "m_timing_arrow_gohst", ghost);
		Set(gauge, "m_hp_guage", hp);
		Set(gauge, "m_hp_guage_damage_eff", dmg);
		Set(gauge, "m_point_lv", Child(go, "point_lv").AddComponent<UILabelGradation>());
		Set(gauge, "m_failed_percent", Child(go, "failed").AddComponent<UILabelGradation>());
		Set(gauge, "m_tween_scale", flash_scale);
		Set(gauge, "m_tween_position_y", move_y);
		Set(gauge, "m_point_break_telop", Child(go, "break_telop"));
		go.SetActive(true);
		return gauge;
	}

	public static float ArrowX(PickingTimingGuage _gauge)
	{
		return Get<GameObject>(_gauge, "m_timing_arrow").transform.localPosition.x;
	}

	public static void PutArrow(PickingTimingGuage _gauge, float _x)
	{
		Get<GameObject>(_gauge, "m_timing_arrow").transform.localPosition = new Vector3(_x, 0f, 0f);
	}

	/// <summary>The button under the gauge that strikes the spot.</summary>
	public static PickTimingButton Button(GameObject _parent)
	{
		GameObject go = Child(_parent, "TimingButton");
		go.SetActive(false);
		go.AddComponent<TweenScale>().enabled = false;
		GameObject image = Child(go, "image");
		image.AddComponent<BoxCollider>();
		UIImageButton image_button = image.AddComponent<UIImageButton>();
		image_button.target = image.AddComponent<UISprite>();
		GameObject effect = Child(go, "effect");
		effect.AddComponent<TweenAlpha>().enabled = false;
		PickTimingButton button = go.AddComponent<PickTimingButton>();
		Set(button, "m_button_label", Child(go, "label").AddComponent<UILabelGradation>());
		Set(button, "m_button_effect", effect.AddComponent<UITexture>());
		Set(button, "m_button_sprite", image_button.target);
		go.SetActive(true);
		return button;
	}

	/// <summary>A spot's ring with its idle, select and attack tweens.</summary>
	public static PickingCircle Circle(GameObject _parent)
	{
		GameObject go = Child(_parent, "PickCircle1");
		go.SetActive(false);
		go.AddComponent<TweenScale>();
		PickingCircle circle = go.AddComponent<PickingCircle>();
		foreach (string name in new[] { "m_ScaleTweenAlways", "m_ScaleTweenSelect", "m_ScaleTweenAttack" }) {
			TweenScale t = Child(_parent, name).AddComponent<TweenScale>();
			t.duration = 0.2f;
			t.enabled = false;
			Set(circle, name, t);
		}
		go.SetActive(true);
		return circle;
	}
}
