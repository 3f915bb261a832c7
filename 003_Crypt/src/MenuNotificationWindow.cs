/*
 * Shows a single-use notification window. ShowWindow, run as a coroutine, fills in the title and
 * message, waits two frames and plays opening animation 0. It then shows the buttons and enables
 * UI control until OnButtonClick reports the "list_cansel" button. Finally it plays closing
 * animation 1, restores UI control only if it had been enabled and destroys the object. The
 * properties set scrolling, message pivot and window size before the window is shown.
 */
using UnityEngine;
using System.Collections;

//-----メニューお知らせ画面クラス-----
//お知らせの表示はこれで
//class : MenuNotificationWindow
//is : MonoBehaviour
public class MenuNotificationWindow : MonoBehaviour {
    //-----インスペクタ情報-----
    [SerializeField]
    UIPanel[] m_Panels;

    [SerializeField]
    MenuCommonAnimation m_Animation;

    [SerializeField]
    UILabel m_Message;

    [SerializeField]
    UILabel m_Title;

    [SerializeField]
    GameObject m_ButtonParent;

    [SerializeField]
    Transform m_DragPanelTrs;

    [SerializeField]
    BoxCollider m_DragCollider;

    [SerializeField]
    UIDraggablePanel m_DraggablePanel;

    [SerializeField]
    UIScrollBar m_ScrollBar;

    [SerializeField]
    UISprite m_Window;

    [SerializeField]
    UISprite m_WindowBg;

    [SerializeField]
    UISprite m_WindowLine;

    [SerializeField]
    UISprite m_ButtonSprite;

    [SerializeField]
    UILabel m_ButtonLabel;

    //-----メンバ変数-----
    // 決定ボタンが押されたかどうか
    private bool m_close_clicked = false;
    // 画面のタイトルテキスト
    private string m_title_text = string.Empty;

    //-----プロパティ-----
    /// <summary>
    /// 画面のタイトル文字列取得: 設定
    /// <para>何も設定しない場合は、システムテキストの「title_notification」が適用される</para>
    /// </summary>
    public string TitleText {
        get { return m_title_text; }
        set { m_title_text = value; }
    }


    /// <summary>
    /// 表示中にスクロールが有効かどうか
    /// </summary>
    public bool IsEnableScroll {
        // Reads only the draggable panel's state; the setter also changes the scroll bar, but the
        // getter does not check it.
        get { return m_DraggablePanel.enabled; }
        set {
            Common.Utility.SetEnabled( m_DraggablePanel, value );
            Common.Utility.SetActive( m_ScrollBar, value );
        }
    }

    /// <summary>
    /// 画面中央に表示するかどうか
    /// </summary>
    public bool IsMessageCenter {
        // Any pivot other than Center reads as false, and setting false always gives TopLeft.
        get { return m_Message.pivot == UIWidget.Pivot.Center; }
        set {
            m_Message.pivot = value ? UIWidget.Pivot.Center : UIWidget.Pivot.TopLeft;
        }
    }

    /// <summary>
    /// ボックスサイズ
    /// </summary>
    public Vector3 WindowSize {
        get { return m_Window.transform.localScale; }
        set {
            // Must be computed before the scale is overwritten. Title, line and message shift by
            // half the size change with y flipped. Going from (400,300) to (600,500) gives
            // (-100,-100), then (-100,100), which moves them 100 left and 100 up.
            var l_offset = (m_Window.transform.localScale - value) * 0.5f;
            l_offset.y = -l_offset.y;

            m_Window.transform.localScale   = value;
            m_WindowBg.transform.localScale = value;

            m_Title.transform.localPosition   += l_offset;
            m_WindowLine.transform.localPosition += l_offset;
            m_Message.transform.localPosition += l_offset;
        }
    }

    /// <summary>
    /// メッセージ格納用ラベル
    /// </summary>
    public UILabel MessageLabel { get { return m_Message; } }

    //-----メソッド-----
    public void SetupNextButton() {
        var lbltextset = m_ButtonLabel.GetComponent<MenuTextSetup>();
        if( lbltextset != null ) {
            // Removes any MenuTextSetup from the button label before this method sets the label
            // text itself.
            Destroy( lbltextset );
        }
        m_ButtonSprite.spriteName = "win_select";
        m_ButtonLabel.text = GameDataManager.SystemText.SearchTextString( "sys_next" );
    }

    //初期化
    void Awake() {
        //とりあえず非表示
        this.gameObject.SetActive( false );
        // The buttons stay hidden until the opening animation of ShowWindow has finished.
        m_ButtonParent.SetActive( false );
    }

    void LateUpdate() {
        var l_val = m_DragCollider.center;
        // Moves the collider centre opposite to the drag panel's vertical offset: a panel at y 120
        // gives a centre y of -120.
        l_val.y = -m_DragPanelTrs.localPosition.y;
        m_DragCollider.center = l_val;
    }

    /// <summary>
    /// ウィンドウを表示する
    /// <para>閉じるまで待つ場合は、このメソッドをコルーチンで実行する</para>
    /// </summary>
    /// <param name="_text">お知らせを表示する場合：メッセージ  ／  通常のウィンドウを表示する場合：空文字列</param>
    /// <returns>閉じるまで待つ場合</returns>
    public IEnumerator ShowWindow(string _text) {
        // Captured before anything changes, so the end of ShowWindow can restore it.
        var is_ctrl = GameManager.IsEnableUIControl();
        m_Message.text = _text;
        if( string.IsNullOrEmpty( m_title_text ) ) {
            m_Title.text = GameDataManager.SystemText.SearchTextString( "title_notification" );
        }
        else {
            m_Title.text = m_title_text;
        }

        this.gameObject.SetActive( true );

        // Waits two frames after activation before raising the panels' alpha and starting the
        // tween.
        yield return null;
        yield return null;

        foreach( var pnl in m_Panels ) {
            pnl.alpha = 1f;
        }

        m_Animation.BaseAlpha = 1.0f;
        {
            var is_end = false;
            m_Animation.PlayListIndex = 0;
            m_Animation.OnCompeteFunc = () => { is_end = true; };
            m_Animation.RunTween();
            // OnCompeteFunc is replaced before each RunTween, so each block waits on its own
            // completion flag.
            while( !is_end ) { yield return null; }
        }
        m_ButtonParent.SetActive( true );
        GameManager.EnableUIControl();

        while( !m_close_clicked ) { yield return null; }
        GameManager.DisableUIControl();
        m_ButtonParent.SetActive( false );

        {
            var is_end = false;
            m_Animation.PlayListIndex = 1;
            m_Animation.OnCompeteFunc = () => { is_end = true; };
            m_Animation.RunTween();
            while( !is_end ) { yield return null; }
        }

        // If control was off on entry it stays off, because it was disabled after the click.
        if( is_ctrl ) {
            GameManager.EnableUIControl();
        }

        // m_close_clicked is never reset, so the window removes itself rather than being shown
        // again.
        Destroy( this.gameObject );
    }

    //ボタンが押された
    void OnButtonClick( GameObject _obj ) {
        // Only the button named "list_cansel" closes the window; messages from other buttons are
        // ignored.
        if( _obj.name == "list_cansel" ) {
            m_close_clicked = true;
        }
    }
}
