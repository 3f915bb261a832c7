/*
 * Only holds inspector-assigned references and a close-at-start flag; it declares no methods.
 */
using UnityEngine;
using Crypt;

public class DebugMenu : MonoBehaviour
{
	[SerializeField]
	L5UITextList m_ui_text_list;
	
	[SerializeField]
	UIPanel m_title_text;
	
	[SerializeField]
	bool m_close_at_start = false;
	
	[SerializeField]
	TextAsset m_extern_def;
}
