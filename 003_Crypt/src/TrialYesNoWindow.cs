/*
 * Runs a yes/no window as a coroutine: ShowWindow activates the object, hides the buttons while an
 * optional fade-in tween plays, then waits frame by frame until a click clears m_is_wait_click,
 * plays an optional fade-out and deactivates the object again. The button handlers decide Yes or
 * No by comparing the sender's name with the Yes object's name and pass that to optional
 * delegates. Awake resets every option and clears all delegates, so settings go in after Awake and
 * before ShowWindow starts. FadeIn and FadeOut are separate alpha ramps that ShowWindow does not
 * call.
 */
using System.Collections;
using UnityEngine;

public class TrialYesNoWindow : MonoBehaviour
{
    #region delegate

    public delegate void OnClickEvent(bool _is_yes);
    public delegate void OnPressEvent(bool _is_pressed, bool _is_yes);
    public delegate void OnDragEvent(Vector2 _delta, bool _is_yes);
    public delegate void OnFadeEvent();

    #endregion

    #region property

    public bool Result { get; set; }
    public bool IsShow { get; set; }
    public float FadeTime { get; set; }
    public bool IsUseFadeIn { get; set; }
    public bool IsUseFadeOut { get; set; }
    public OnPressEvent PressEvent { get; set; }
    public OnClickEvent ClickEvent { get; set; }
    public OnDragEvent DragEvent { get; set; }
    public OnFadeEvent FadeInEvent { get; set; }
    public OnFadeEvent FadeOutEvent { get; set; }

    public GameObject Window { get { return this.m_Window; } }
    public UISprite   WinSpr { get { return this.m_WinSpr; } }
    public UISprite   NoSpr { get { return this.m_NoSpr; } }
    public UISprite   YesSpr { get { return this.m_YesSpr; } }
    public UILabel WinText { get { return this.m_WinText; } }
    public UILabel YesText { get { return this.m_YesText; } }
    public UILabel NoText { get { return this.m_NoText; } }
    /// <summary>
    /// Affects only later writes to IsUseBackDark; changing it while the backdrop is shown does not
    /// update the sprite.
    /// </summary>
    public float DarkAlpha { get { return this.m_dark_alpha; } set { this.m_dark_alpha = value; } }
    public bool IsUseBackDark
    {
        get 
        { 
            // Reads as on whenever the backdrop alpha is above zero, whether or not it equals
            // DarkAlpha.
            return this.m_BackSprite.alpha > 0.0f;
        }

        set
        {
            this.m_BackSprite.alpha = value ? this.m_dark_alpha : 0.0f;
        }
    }

    #endregion

    #region serialize_field

    [SerializeField] private UICamera       m_MyCamera;
    [SerializeField] private GameObject     m_Window;
    [SerializeField] private UIPanel        m_Panel;
    [SerializeField] private GameObject     m_Yes;
    [SerializeField] private GameObject     m_No;
    [SerializeField] private GameObject     m_Win;
    [SerializeField] private UISprite       m_YesSpr;
    [SerializeField] private UISprite       m_NoSpr;
    [SerializeField] private UISprite       m_WinSpr;
    [SerializeField] private UILabel        m_YesText;
    [SerializeField] private UILabel        m_NoText;
    [SerializeField] private UILabel        m_WinText;
    [SerializeField] private BoxCollider    m_BackCollision;
    [SerializeField] private UISprite       m_BackSprite;

    #endregion

    #region field

    /// <summary>
    /// Set true by ShowWindow once the buttons are restored, cleared by OnButtonClick, and polled
    /// by ShowWindow every frame.
    /// </summary>
    private bool m_is_wait_click = false;   // クリック待ちか
    private bool m_is_start = false;        // Start が呼ばれたか
    private float m_dark_alpha = 0.75f;
    
    #endregion

    #region unity_method

    void Awake()
    {
        // ResetParam runs before deactivation and writes IsUseBackDark, so m_BackSprite must
        // already be assigned.
        this.ResetParam();
        
        this.gameObject.SetActive(false);

        // YESNOウィンドウは上への余白が欲しいので
        if( this.m_WinText )
        {
            this.m_WinText.transform.localPosition -= new Vector3( 0.0f, (float)this.m_WinText.font.verticalSpacing, 0.0f );
        }
    }

    // ボタン操作
    private void OnButtonPress( MenuCommonButton.PressInfo _info )
    {
        if( PressEvent != null )
        {
            // Yes is detected purely by GameObject name, so the Yes and No objects need different
            // names; any other pressed object counts as No.
            PressEvent( _info.m_is_pressed, _info.m_game_object.name == this.m_Yes.name );
        }
    }

    // ボタンクリック
    private void OnButtonClick( GameObject _obj )
    {
        // Result is set before ClickEvent runs, so the handler and anyone reading Result after
        // ShowWindow see the same answer.
        this.Result = _obj.name == this.m_Yes.name;

        if( ClickEvent != null )
        {
            ClickEvent( Result );
        }

        // Ending the wait lets ShowWindow move on to its fade-out on its next frame.
        this.m_is_wait_click = false;
    }

    // ボタンドラッグ
    private void OnButtonDrag( MenuCommonButton.DragInfo _info )
    {
        if( DragEvent != null )
        {
            DragEvent( _info.m_delta, _info.m_game_object.name == this.m_Yes.name );
        }
    }

    // alphaセット（ただしカメラで描画されてるものは描画しないとなかなか消えないので注意）
    public void SetAlpha( float _alpha )
    {
        this.m_Panel.alpha = _alpha;
        // At alpha 0 the back collider is turned off; any positive alpha turns it back on.
        this.m_BackCollision.enabled = (_alpha > 0.0f);
    }

    // パラメータをリセットする
    public void ResetParam()
    {
        if( this.Window != null )
        {
            this.Window.transform.localPosition = new Vector3( 320.0f, -568.0f, 0.0f );
        }

        this.Result = false;
        this.IsShow = false;
        this.FadeTime = 0.25f;
        this.IsUseFadeIn = true;
        this.IsUseFadeOut = true;
        this.IsUseBackDark = false;
        // All delegates are cleared, so handlers set before a reset must be assigned again.
        this.PressEvent = null;
        this.ClickEvent = null;
        this.DragEvent = null;
        this.FadeInEvent = null;
        this.FadeOutEvent = null;
    }

    void Start()
    {
        this.m_is_start = true;
    }

    #endregion

    #region public_method

    public IEnumerator ShowWindow()
    {
        this.gameObject.SetActive( true );

        // Buttons are shrunk to 0.001 scale instead of being deactivated, which hides them during
        // the fade-in while keeping them active.
        this.m_Yes.transform.localScale = Vector3.one * 0.001f;
        this.m_No.transform.localScale  = Vector3.one * 0.001f;

        this.IsShow = true;
        this.m_Panel.alpha = 0.0f;

        // Keeps the panel fully transparent for two frames after activation before making it
        // visible.
        yield return null;
        yield return null;

        this.m_Panel.alpha = 1.0f;

        if( this.IsUseFadeIn )
        {
            if( FadeInEvent != null )
            {
                FadeInEvent();
            }

            var is_end = false;

            // The tween runs only if m_Win has a MenuCommonAnimation, using list index 0 here and
            // 1 for the fade-out; without it this step ends right after FadeInEvent.
            var canm = this.m_Win.GetComponent<MenuCommonAnimation>();
            if( canm )
            {
                canm.PlayListIndex = 0;
                canm.OnCompeteFunc = () =>
                {
                    is_end = true;
                };
                canm.RunTween();
                // Waits until the tween invokes OnCompeteFunc; the loop has no timeout.
                while( !is_end )
                {
                    yield return null;
                }
            }
        }
        
        this.m_Yes.transform.localScale = Vector3.one;
        this.m_No.transform.localScale = Vector3.one;

        this.m_is_wait_click = true;

        // クリックを待つ
        while( this.m_is_wait_click )
        {
            // While waiting, the window's UICamera is re-enabled every frame if it has been turned
            // off.
            if( this.m_MyCamera != null && this.m_MyCamera.enabled == false )
            {
                this.m_MyCamera.enabled = true;
            }
            yield return null;
        }

        this.m_Yes.transform.localScale = Vector3.one * 0.001f;
        this.m_No.transform.localScale = Vector3.one * 0.001f;

        if( this.IsUseFadeOut )
        {
            if( FadeOutEvent != null )
            {
                FadeOutEvent();
            }
        
            var is_end = false;

            var canm = this.m_Win.GetComponent<MenuCommonAnimation>();
            if( canm )
            {
                canm.PlayListIndex = 1;
                canm.OnCompeteFunc = () =>
                {
                    is_end = true;
                };
                canm.RunTween();
                while( !is_end )
                {
                    yield return null;
                }
            }
        }

        this.IsShow = false;
        
        // ウィンドウを非表示にする
        this.gameObject.SetActive( false );
    }

    public IEnumerator FadeIn()
    {
        if( FadeInEvent != null )
        {
            FadeInEvent();
        }

        float fade_in = 0.0f;

        // Elapsed time is capped at FadeTime so the last step lands exactly on alpha 1: with
        // FadeTime 0.25 and 0.1 s frames alpha goes 0.4, 0.8, then 1.0. A FadeTime of 0 or less
        // skips the loop and leaves alpha unchanged.
        while( fade_in < this.FadeTime )
        {
            fade_in = Mathf.Min( fade_in + Time.deltaTime, FadeTime );

            SetAlpha( Mathf.Lerp( 0.0f, 1.0f, fade_in / FadeTime ) );
           
            yield return null;
        }

        yield return null;
    }

    public IEnumerator FadeOut()
    {
        if( FadeOutEvent != null )
        {
            FadeOutEvent();
        }

        float fade_out = 0.0f;

        // Mirror of FadeIn from 1 to 0; the final step also disables the back collider through
        // SetAlpha.
        while( fade_out < this.FadeTime )
        {
            fade_out = Mathf.Min( fade_out + Time.deltaTime, FadeTime );

            SetAlpha( Mathf.Lerp( 1.0f, 0.0f, fade_out / FadeTime ) );

            yield return null;
        }

        yield return null;
    }


    #endregion
}
