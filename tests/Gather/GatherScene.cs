/*
 * Builds the gathering screen's gauge, strike button and spot ring the way their prefab would.
 * Each object is created inactive, given the NGUI widgets and tweens its component uses, and has
 * the component's private fields filled through Wiring.Set. Only then is it activated, so the
 * component wakes with its fields already in place. Gauge also sets the geometry the gauge tests
 * depend on: the arrow starts at the left end, minus the half length. ArrowX and PutArrow read and
 * place that arrow directly.
 */
using UnityEngine;

// The gathering screen's parts as its prefab holds them: the objects are made inactive, their
// inspector fields are filled, and they wake on activation as an instantiated prefab does.
static class GatherScene
{
	/// <summary>The timing gauge: the left bar's x scale is the half length the arrow sweeps.</summary>
	public static PickingTimingGuage Gauge(float _half_length, float _hp_length)
	{
		GameObject go = new GameObject("TimingGuage");
		go.SetActive(false);
		GameObject left = Wiring.Child(go, "bar_l");
		// The x scale is the negated half length, so a half length of 100 gives -100, the same x
		// as the arrow's start position below.
		left.transform.localScale = new Vector3(-_half_length, 1f, 1f);
		GameObject arrow = Wiring.Child(go, "arrow");
		arrow.AddComponent<UISprite>();
		arrow.transform.localPosition = new Vector3(-_half_length, 0f, 0f);
		GameObject ghost = Wiring.Child(go, "arrow_gohst");
		ghost.AddComponent<UISprite>();
		GameObject hp = Wiring.Child(go, "hp");
		hp.transform.localScale = new Vector3(_hp_length, 10f, 1f);
		GameObject dmg = Wiring.Child(go, "hp_damage");
		dmg.AddComponent<UISprite>();
		GameObject flash = Wiring.Child(go, "flash");
		TweenScale flash_scale = flash.AddComponent<TweenScale>();
		// The flash tweens start disabled so that activating the gauge does not play them.
		flash_scale.enabled = false;
		TweenPosition move_y = flash.AddComponent<TweenPosition>();
		move_y.enabled = false;

		PickingTimingGuage gauge = go.AddComponent<PickingTimingGuage>();
		Wiring.Set(gauge, "m_timing_bar_left", left);
		Wiring.Set(gauge, "m_timing_bar_right", Wiring.Child(go, "bar_r"));
		Wiring.Set(gauge, "m_timing_arrow", arrow);
		Wiring.Set(gauge, "m_timing_arrow_gohst", ghost);
		Wiring.Set(gauge, "m_hp_guage", hp);
		Wiring.Set(gauge, "m_hp_guage_damage_eff", dmg);
		Wiring.Set(gauge, "m_point_lv", Wiring.Child(go, "point_lv").AddComponent<UILabelGradation>());
		Wiring.Set(gauge, "m_failed_percent", Wiring.Child(go, "failed").AddComponent<UILabelGradation>());
		Wiring.Set(gauge, "m_tween_scale", flash_scale);
		Wiring.Set(gauge, "m_tween_position_y", move_y);
		Wiring.Set(gauge, "m_point_break_telop", Wiring.Child(go, "break_telop"));
		go.SetActive(true);
		return gauge;
	}

	public static float ArrowX(PickingTimingGuage _gauge)
	{
		return Wiring.Get<GameObject>(_gauge, "m_timing_arrow").transform.localPosition.x;
	}

	public static void PutArrow(PickingTimingGuage _gauge, float _x)
	{
		Wiring.Get<GameObject>(_gauge, "m_timing_arrow").transform.localPosition = new Vector3(_x, 0f, 0f);
	}

	/// <summary>The button under the gauge that strikes the spot.</summary>
	public static PickTimingButton Button(GameObject _parent)
	{
		GameObject go = Wiring.Child(_parent, "TimingButton");
		go.SetActive(false);
		go.AddComponent<TweenScale>().enabled = false;
		GameObject image = Wiring.Child(go, "image");
		image.AddComponent<BoxCollider>();
		UIImageButton image_button = image.AddComponent<UIImageButton>();
		// This one sprite is both the image button's target and the PickTimingButton's
		// m_button_sprite, so the two components share it.
		image_button.target = image.AddComponent<UISprite>();
		GameObject effect = Wiring.Child(go, "effect");
		effect.AddComponent<TweenAlpha>().enabled = false;
		PickTimingButton button = go.AddComponent<PickTimingButton>();
		Wiring.Set(button, "m_button_label", Wiring.Child(go, "label").AddComponent<UILabelGradation>());
		Wiring.Set(button, "m_button_effect", effect.AddComponent<UITexture>());
		Wiring.Set(button, "m_button_sprite", image_button.target);
		go.SetActive(true);
		return button;
	}

	/// <summary>A spot's ring with its idle, select and attack tweens.</summary>
	public static PickingCircle Circle(GameObject _parent)
	{
		GameObject go = Wiring.Child(_parent, "PickCircle1");
		go.SetActive(false);
		go.AddComponent<TweenScale>();
		PickingCircle circle = go.AddComponent<PickingCircle>();
		// The three ring tweens are created as children of _parent, not of the ring itself. Each
		// lasts 0.2 s and starts disabled.
		foreach (string name in new[] { "m_ScaleTweenAlways", "m_ScaleTweenSelect", "m_ScaleTweenAttack" }) {
			TweenScale t = Wiring.Child(_parent, name).AddComponent<TweenScale>();
			t.duration = 0.2f;
			t.enabled = false;
			Wiring.Set(circle, name, t);
		}
		go.SetActive(true);
		return circle;
	}
}
