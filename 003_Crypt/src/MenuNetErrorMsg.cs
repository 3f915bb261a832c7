/*
 * Shows a network error dialog and records when its button is clicked. Show activates the object,
 * clears the clicked flag and lays out the window and button for the chosen WindowMode. A click
 * sets the flag that callers poll through IsClicked, whether it comes from OnClick here or from an
 * OnButtonClick message sent by another object. Start hides the object and builds a 1x1 white
 * texture for the translucent background, and OnDestroy frees that texture.
 */
using UnityEngine;

//-----メニューネットエラーメッセージクラス-----
// class : MenuNetErrorMsg
// is : MonoBehaviour
public class MenuNetErrorMsg : MonoBehaviour
{
    /// < <ウインドウモード>列挙型 > 
    public enum WindowMode
    {
        Normal,             
        MovedAppWindow,     // アプリバージョン
        MovedAppButton,     // アプリバージョン
    }

    //-----インスペクタ情報-----
    [SerializeField] private UILabel m_win_lbl;
    [SerializeField] private UILabel m_btn_lbl;
    [SerializeField] private GameObject m_url_btn;
    [SerializeField] private UITexture m_back_tex;

    [SerializeField] private GameObject m_window;
    [SerializeField] private GameObject m_button;

    //-----メンバー変数-----
    private Texture2D m_texture = null;

    /// <summary>
    /// Set by OnButtonClick and cleared by each Show, so it stays true until the next Show.
    /// </summary>
    private bool m_is_clicked = false;
    public bool IsClicked { get { return m_is_clicked; } }


    void Start ()
    {
        this.gameObject.SetActive (false);
        SetupFadeTexture ();
    }

    void OnDestroy()
    {
        if( m_texture != null ) { Destroy( m_texture ); }
    }

    private void OnButtonClick () { m_is_clicked = true; }
    
    public void Show (WindowMode _win_mode = WindowMode.Normal)
    {

        this.gameObject.SetActive (true);
        m_is_clicked = false;

        if( _win_mode == WindowMode.MovedAppWindow ) {
            
            // Window-only layout: the window sprite gets a fixed y scale and the window a fixed y
            // position, and the background texture is hidden.
            m_button.SetActive( false );
            m_window.SetActive( true );

            UISprite win_bg = m_window.GetComponentInChildren<UISprite>();
            if( win_bg != null ) {
                win_bg.transform.localScale = new Vector3( win_bg.transform.localScale.x, 374, win_bg.transform.localScale.z );
            }
            m_window.transform.localPosition = new Vector3( m_window.transform.localPosition.x, -258, m_window.transform.localPosition.z );
            m_back_tex.gameObject.SetActive (false);
        }
        else if( _win_mode == WindowMode.MovedAppButton ) {
            m_button.SetActive(true);
            m_window.SetActive( false );

            UISprite button_bg = m_button.GetComponentInChildren<UISprite>();
            if( button_bg != null ) {
                button_bg.transform.localScale = new Vector3( 366, button_bg.transform.localScale.y, button_bg.transform.localScale.z );
            }
            m_back_tex.gameObject.SetActive (false);
        }
        else {
            // Normal mode reactivates both but does not undo the scale or position changes made by
            // the moved modes. It also does not reactivate the background texture that those modes
            // hide.
            m_button.SetActive(true);
            m_window.SetActive( true );
        }
    }

    public void Hide ()
    {
        this.gameObject.SetActive (false);
    }

    public void SetText (string _mess, string _btn)
    {
        m_win_lbl.text = _mess;
        m_btn_lbl.text = _btn;
    }

    //URLボタン表示設定
    public void URLButtonActive( bool _active ) {
        if( m_url_btn != null ) {
            m_url_btn.SetActive( _active );
        }
    }

    //黒背景フェード設定
    void SetupFadeTexture ()
    {
        m_texture = new Texture2D( 1, 1 );
        m_texture.SetPixel( 0, 0, Color.white );
        m_texture.Apply();

        m_back_tex.mainTexture = m_texture;
        // Depth -1 with 0.75 alpha draws the texture as a translucent layer behind widgets of
        // depth 0 or more.
        m_back_tex.depth = -1;

        m_back_tex.alpha = 0.75f;
    }

    //クリックイベント
    void OnClick () {
        // Routes a click on this object to its own OnButtonClick.
        this.SendMessage( "OnButtonClick" );
    }

}
