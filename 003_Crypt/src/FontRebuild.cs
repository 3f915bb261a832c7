/*
 * Hooks this label up to the FontSetup on its font's object in Awake. Whenever that setup raises
 * its rebuild event, the label's current text is passed to RequestSetup. The handler is removed in
 * OnDestroy.
 */
using UnityEngine;

/// <summary>
/// ラベルのフォントの再構築イベントを発行する
/// </summary>
public class FontRebuild : MonoBehaviour
{
    UILabel m_Label;
    FontSetup m_Setup;

    void Awake()
    {
        m_Label = GetComponent<UILabel>();
        if (m_Label == null)
        {
            return;
        }
        m_Setup = m_Label.font.gameObject.GetComponent<FontSetup>();
        if (m_Setup == null)
        {
            return;
        }

        m_Setup.RebuildFontEvent += RebuildEvent;
    }

    /// <summary>
    /// Uses the text as it is when the event fires, so later text changes are covered without extra
    /// calls.
    /// </summary>
    private void RebuildEvent(FontSetup _setup)
    {
        if (m_Label == null)
        {
            return;
        }
        _setup.RequestSetup(m_Label.text);
    }

    void OnDestroy()
    {
        if( m_Setup == null )
        {
            return;
        }

        m_Setup.RebuildFontEvent -= RebuildEvent;
        m_Setup = null;
    }
}
