using UnityEngine;

/// <summary>
/// Very simple button highlighting functionality.
/// UIButton works with a UISprite to swap sprites on the fly.
/// Sprite that will receive the images should be underneath the current script.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button")]
public class UIButton : UIButtonColor
{
	/// <summary>
	/// Button color when the button is disabled.
	/// </summary>

	public Color disabledColor = Color.grey;
	
	protected override void OnEnable ()
	{
		// A disabled button skips the base setup and snaps straight to disabledColor without a
		// tween.
		if (isEnabled)
		{
			base.OnEnable();
		}
		else
		{
			UpdateColor(false /* shouldBeEnabled */, true /* immediae */);
		}
	}

	/// <summary>
	/// Hover and press are ignored while disabled, so the disabled colour is never overwritten.
	/// </summary>
	public override void OnHover (bool isOver) { if (isEnabled) base.OnHover(isOver); }
	public override void OnPress (bool isPressed) { if (isEnabled) base.OnPress(isPressed); }

	/// <summary>
	/// Convenience function that changes the 'isEnabled' capability of the button,
	/// both through the reported value and through the enabled state of the collider.
	/// </summary>

	public bool isEnabled
	{
		get
		{
			// A missing collider reads as disabled, and the setter then does nothing.
			Collider col = collider;
			return col && col.enabled;
		}
		set
		{
			Collider col = collider;
			if (!col) return;

			// The colour only transitions on a real change, so repeated sets do not restart the
			// tween.
			if (col.enabled != value)
			{
				col.enabled = value;
				UpdateColor(value, false /* immediate */);
			}
		}
	}

	/// <summary>
	/// Transition to the appropriate color.
	/// </summary>

	public void UpdateColor (bool shouldBeEnabled, bool immediate)
	{
		if (tweenTarget)
		{
			// Init is forced before defaultColor is read.
			if (!mStarted) { mStarted = true; Init(); }

			Color c = shouldBeEnabled ? defaultColor : disabledColor;
			TweenColor tc = TweenColor.Begin(tweenTarget, 0.15f, c);
			// Immediate mode sets the final colour and stops the tween, skipping the 0.15-second
			// fade.
			if (immediate) { tc.color = c; tc.enabled = false; }
		}
	}
}
