/*
 * Unity component wrapping the platform touch-screen keyboard. Open starts a keyboard and marks
 * the component open; while it is open, Update polls the keyboard each frame and sends the text to
 * m_EventReceiver with SendMessage, naming m_OnChangedFunc on cancel and m_OnDoneFunc on
 * completion, and closes after completion. Close hides the keyboard and also runs when the
 * component is disabled or destroyed.
 */
using UnityEngine;

public class SoftwareKeyboard : MonoBehaviour {
	[System.Serializable]
	public enum KeyboardType {
		None,
		Debug,
		Mobile,
	}

	[SerializeField] private GameObject m_EventReceiver;
	/// <summary>
	/// An empty method name suppresses that message; DontRequireReceiver keeps a receiver without
	/// the method from raising an error.
	/// </summary>
	[SerializeField]
	private string m_OnChangedFunc="OnInputTextChanged";
	[SerializeField]
	private string m_OnDoneFunc="OnInputTextDone";

	#region 変数宣言
	private TouchScreenKeyboard m_keyboard;
	private bool m_is_open=false;
	private string m_text=string.Empty;
	private bool m_is_multiline=false;
	private int m_max_char_num=1;

	public bool IsOpen {
		get { return m_is_open; }
	}
	public string Text {
		get { return m_text; }
	}

	public static KeyboardType ActivePlatformKeyboardType {
		get {
			return KeyboardType.Mobile;
		}
	}
	#endregion

	#region イベント
	void Awake() {
	}
	void OnEnable() {
	}
	void OnDisable() {
		Close ();
	}
	void OnDestroy() {
		Close ();
	}
	/// <summary>
	/// Both flags are checked in one frame, the changed message before the done one, and each sends
	/// text already cut by ConvText.
	/// </summary>
	void Update() {
		if (!m_is_open) return;

		if (m_EventReceiver == null) return;
		if (m_keyboard == null) return;

		if (m_keyboard.wasCanceled) {
			m_text = ConvText (m_keyboard.text);

			if (!string.IsNullOrEmpty (m_OnChangedFunc)) {
				m_EventReceiver.SendMessage (m_OnChangedFunc, m_text, SendMessageOptions.DontRequireReceiver);
			}
		}
		if (m_keyboard.done) {
			m_text = ConvText (m_keyboard.text);

			if (!string.IsNullOrEmpty (m_OnDoneFunc)) {
				m_EventReceiver.SendMessage (m_OnDoneFunc, m_text, SendMessageOptions.DontRequireReceiver);
			}

			Close ();
		}
	}
	#endregion

	#region メソッド
	/// <summary>
	/// The character limit is kept here and applied only when text is read back; the third argument
	/// turns autocorrection off, and the method always returns true.
	/// </summary>
	public bool Open(string _text,int _max_char_num,bool _is_multiline=false,bool _is_number_only=false) {
		TouchScreenKeyboardType type = _is_number_only ? TouchScreenKeyboardType.NumberPad : TouchScreenKeyboardType.Default;
		m_text = _text;
		m_max_char_num = _max_char_num;
		m_is_multiline = _is_multiline;
		m_keyboard = TouchScreenKeyboard.Open (_text, type, false, _is_multiline);
		m_is_open = true;
		return true;
	}
	public void Close() {
		if (m_keyboard != null) {
			m_keyboard.active = false;
			m_keyboard = null;
		}
		m_is_open = false;
	}

	/// <summary>
	/// Keeps at most m_max_char_num leading characters: a limit of 5 turns "abcdefg" into "abcde".
	/// </summary>
	private string ConvText(string _text) {
		return _text.Substring (0, Mathf.Min (m_max_char_num, _text.Length));
	}
	#endregion
}
