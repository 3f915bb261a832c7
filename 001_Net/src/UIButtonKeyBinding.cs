using UnityEngine;

/// <summary>
/// This script should be attached to a button to enable an alternate 'emulated click' via a key.
/// What this script does is it sends such messages as OnPress(true) and OnPress(false) when
/// the key specified in the inspector gets pressed or released, and lets UIButton and UIButtonColor
/// handle the rest. As such, as long as this script is there, the object will receive key-based
/// input without the need to modify any scripts.
/// </summary>

[AddComponentMenu("NGUI/Game/UI/Button Key Binding")]
public class UIButtonKeyBinding : MonoBehaviour
{
	public KeyCode keyCode = KeyCode.None;

	void Update ()
	{
		// Keys are ignored while an input field has focus, so typing does not press the button.
		if (!UICamera.inputHasFocus)
		{
			if (keyCode == KeyCode.None) return;

			// KeyDown and KeyUp may both fire in one frame.
			if (Input.GetKeyDown(keyCode))
			{
				SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			}

			if (Input.GetKeyUp(keyCode))
			{
				// Release sends OnPress(false) before OnClick, as a real tap would, to every
				// component on this object. A missing receiver is not an error.
				SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
				SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
