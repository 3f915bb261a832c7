/*
 * Holds inspector-assigned references to a text list, a title panel, the close and prev buttons,
 * and a close-at-start flag; it declares no methods.
 */
using UnityEngine;


/// --------------------------------------------------
/// ゲーム用デバッグメニュー
/// --------------------------------------------------
public class DebugMenu : MonoBehaviour {
	[SerializeField]
	private L5UITextList m_ui_text_list =null;
	
	[SerializeField]
	private UIPanel m_title_text = null;

	[SerializeField]
	private bool m_close_at_start = false;

	[SerializeField]
	private MenuCommonButton m_close_button = null;
	
	[SerializeField]
	private MenuCommonButton m_prev_button = null;
}
