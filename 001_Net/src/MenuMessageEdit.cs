/*
 * Runs a modal text-edit dialog. Open fades in a dimmed back panel and a front panel showing the
 * text, a software keyboard edits it, and the confirm or cancel button fades both panels out
 * through Close. MenuMessageEditProperty holds the scene references, attaches MenuMessageEdit and
 * then sends it OnAwake. Callers can validate the text with OnCheckText and run OnEditSeq, stepped
 * once per frame, before the dialog closes. IsPlaying stays true until the close fade ends, and
 * EditText holds the result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MenuMessageEditProperty : MonoBehaviour
{
    [SerializeField]
    public Camera CameraBack = null;

    [SerializeField]
    public Camera CameraFront = null;

    [SerializeField]
    public UIPanel PanelBack = null;

    [SerializeField]
    public UIPanel PanelFront = null;

    [SerializeField]
    public GameObject KeyboardRoot;

    [SerializeField]
    public BoxCollider CollisionKeyboard;

    [SerializeField]
    public SoftwareKeyboard Keyboard;

    [SerializeField]
    public UILabelGradation LabelInputText;

    void Awake()
    {
        MenuMessageEdit comp = gameObject.AddComponent<MenuMessageEdit>();
        comp.Property = this;
        // OnAwake is sent after Property is set because MenuMessageEdit's own Awake runs inside
        // AddComponent, before main is assigned.
        comp.SendMessage("OnAwake");
        this.enabled = false;
    }
}

public class MenuMessageEdit : MonoBehaviour
{
    private MenuMessageEditProperty main;

    private string m_begin_text = string.Empty;
    private string m_edit_text = string.Empty;

    private bool m_is_playing = false;
    /// <summary>
    /// True while a fade or OnEditSeq is running; button clicks are ignored meanwhile.
    /// </summary>
    private bool m_is_animating = false;

    public MenuMessageEditProperty Property
    {
        set { main = value; }
    }

    public bool IsPlaying
    {
        get { return m_is_playing; }
    }

    public string EditText
    {
        get { return m_edit_text; }
    }

    public float BackDepth
    {
        get { return main.CameraBack.depth; }
        set { main.CameraBack.depth = value; }
    }

    public float FrontDepth
    {
        get { return main.CameraFront.depth; }
        set { main.CameraFront.depth = value; }
    }

    /// <summary>
    /// Once it has run to its end, MoveNext returns false, so a later confirm skips it unless a new
    /// enumerator has been set.
    /// </summary>
    public System.Collections.IEnumerator OnEditSeq { get; set; }

    public Func<MenuMessageEdit, bool> OnCheckText { get; set; }

    /// <summary>
    /// Set to true to keep the dialog open after OnEditSeq; the confirm handler clears it again.
    /// </summary>
    public bool IsEditError { get; set; }

    void OnAwake()
    {
        main.PanelBack.alpha = 0.0f;
        main.PanelFront.alpha = 0.0f;
        OnEditSeq = null;
        IsEditError = false;
    }

    void Start()
    {
    }

    private System.Collections.IEnumerator OnButtonClick(GameObject _obj)
    {
        if( m_is_animating )
        {
            yield break ;
        }
        // Buttons are told apart by GameObject name.
        switch (_obj.name) 
        {
            case "tedit_y0":
                {
                    bool is_ok_text = true ;
                    if( OnCheckText != null )
                    {
                        is_ok_text = OnCheckText( this ) ;
                    }

                    // The sequence runs only when the text changed, it passed OnCheckText (which
                    // counts as passed when no check is set), and a sequence exists; an unchanged,
                    // accepted text closes without it.
                    if (m_begin_text != m_edit_text && is_ok_text==true && OnEditSeq != null)
                    {
                        m_is_animating = true;

                        while (OnEditSeq.MoveNext())
                        {
                            yield return null;
                        }

                        m_is_animating = false;
                    }

                    // A rejected text or a raised error flag keeps the dialog open, and the flag
                    // is cleared for the next try.
                    if( IsEditError == true || is_ok_text==false )
                    {
                        IsEditError = false ;
                        yield break ;
                    }
                }

                Close();
                break;
            case "tedit_n0":
                // Cancel restores the opening text, so EditText returns it after closing.
                m_edit_text = m_begin_text;
                Close();
                break;
            case "keyboard_collision":
                CloseKeyboard();
                break;
            case "edit_button":
                OpenKeyboard();
                break;
        }

        yield break;
    }

    private void OnInputTextChanged(string _text)
    {
        // The keyboard callbacks keep EditText and the visible label in step on every change; Done
        // also closes the keyboard.
        m_edit_text = _text;
        main.LabelInputText.text = _text;
    }

    private void OnInputTextDone(string _text)
    {
        m_edit_text = _text;
        main.LabelInputText.text = _text;
        CloseKeyboard();
    }

    public void Open(string _text)
    {
        m_begin_text = _text;
        m_edit_text = _text;
        main.LabelInputText.text = _text;

        m_is_animating = true;
        m_is_playing = true;
        TweenAlpha tween_back = TweenAlpha.Begin(main.PanelBack.gameObject, 0.25f, 0.5f);
        TweenAlpha tween_front = TweenAlpha.Begin(main.PanelFront.gameObject, 0.25f, 1.0f);
        // Both tweens share one captured counter, so animating ends only when the second of the
        // two finishes.
        int cnt = 2;
        UITweener.OnFinished func = (x) =>
        {
            cnt--;
            if (cnt > 0)
            {
                return;
            }

            m_is_animating = false;
        };
        tween_back.onFinished = func;
        tween_front.onFinished = func;
    }

    public void Close()
    {
        m_is_animating = true;
        TweenAlpha tween_back = TweenAlpha.Begin(main.PanelBack.gameObject, 0.25f, 0.0f);
        TweenAlpha tween_front = TweenAlpha.Begin(main.PanelFront.gameObject, 0.25f, 0.0f);
        int cnt = 2;
        UITweener.OnFinished func = (x) =>
        {
            cnt--;
            if (cnt > 0)
            {
                return;
            }

            m_is_animating = false;
            // IsPlaying goes false only here, once both fade-outs have finished.
            m_is_playing = false;
        };
        tween_back.onFinished = func;
        tween_front.onFinished = func;
    }

    void OpenKeyboard()
    {
        // The keyboard collider is enabled only while the keyboard is open, and CloseKeyboard
        // disables it again.
        Common.Utility.SetActive(main.CollisionKeyboard, true);
        main.Keyboard.Open(m_edit_text, 15, false, false);
    }

    void CloseKeyboard()
    {
        Common.Utility.SetActive(main.CollisionKeyboard, false);
        main.Keyboard.Close();
    }

}
