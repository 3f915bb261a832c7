/*
 * Spends a coin balance on a button click. OnClick compares the player's coins with CoinNum and
 * starts one of three coroutines on a private Coroutiner, which Update advances one step per
 * frame. SeqUseCoin asks for confirmation in a yes/no window and calls ExecClickEvent only on yes.
 * SeqLessCoin and SeqDisableUseCoin show a message window instead. Each window forwards its
 * fade-in, fade-out and end events to m_Object by SendMessage, using the method names in the three
 * serialized string fields. IsActionLock is held while a sequence runs, and OnHide aborts whatever
 * is running.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// パックガチャで使うコイン専用のボタンクラス
/// </summary>
public class MenuCommonButtonFairyCoin : MenuCommonButton
{
    /// <summary>
    /// Cost of one click, checked against PlayDataManager.PlayerData.FairyCoin in OnClick.
    /// </summary>
    [SerializeField] private int m_coin_num = 0;
    [SerializeField] private bool m_use_back_dark = false;
    /// <summary>
    /// Names of methods sent to m_Object when the window fades in, fades out or ends; a null or
    /// empty name sends nothing.
    /// </summary>
    [SerializeField] private string m_on_yn_fade_in = null;
    [SerializeField] private string m_on_yn_fade_out = null;
    [SerializeField] private string m_on_yn_end = null;
    [SerializeField] private UIAtlas m_yn_atlas_ex_font = null;

    /// <summary>
    /// When true, clicks show the window from SeqDisableUseCoin whatever the balance; exposed as
    /// IsShowDisableUseWindow.
    /// </summary>
    private bool m_is_disable_use_coin = false;
    private bool m_is_show_window = false;
    public int CoinNum { get { return m_coin_num; } set { m_coin_num = value; } }
    public bool IsUseBackDark { get { return m_use_back_dark; } set { m_use_back_dark = value; } }
    /// <summary>
    /// Confirmation text; when null or empty, SeqUseCoin falls back to the "fairy_use_confirm"
    /// system text.
    /// </summary>
    public string YesNoWindowText { get; set; }
    public string DisableUseWindowTextId { get; set; }
    public static readonly string MENU_NAME_YESNO_WIN = "YesNoWindow";
    public static readonly string MENU_NAME_MESSAGE_WIN = "MessageWindow"; 
    
    private Coroutiner m_coroutiner = new Coroutiner();
    public bool IsShowDisableUseWindow { get { return m_is_disable_use_coin; } set { m_is_disable_use_coin = value; } }
    public UIAtlas AtlasExFont { get { return m_yn_atlas_ex_font; } set { m_yn_atlas_ex_font = value; } }
    /// <summary>
    /// Optional hook that configures a UILabelReplaceTag added to the yes/no label, so tags in the
    /// message can be replaced before display.
    /// </summary>
    public Action<UILabelReplaceTag> OnReplaceYesNoText { get; set; }

    void Update()
    {
        // Drives the sequences started in OnClick; without this per-frame step no window would
        // advance.
        this.m_coroutiner.MoveNext();
    }

    protected override void OnClick()
    {
        if( false == IsEnableClick() ) {
            return;
        }

        MenuCommonButtonSound snd = GetComponent<MenuCommonButtonSound>();
        if( null != snd ) {
            snd.OnPlayClickSE();
        }

        // The disabled state is checked first, so the balance is not looked at at all.
        if ( m_is_disable_use_coin )
        {
            this.m_coroutiner.Start( this.SeqDisableUseCoin() );
        }
        else
        {
            // Example: 5 coins and a cost of 3 give 2, which is not below 0, so confirmation is
            // shown; a cost of 6 gives -1, so the shortage message is shown instead.
            if ( PlayDataManager.PlayerData.FairyCoin - this.m_coin_num >= 0 )
            {
                this.m_coroutiner.Start( this.SeqUseCoin() );
            }
            else
            {
                this.m_coroutiner.Start( this.SeqLessCoin() );
            }
        }

        // Runs right after the sequence is started, not after the window closes.
        PostSendMessageClick();

        // 連続ガードのみ
        s_prevent_send_message_span_click = PREVENT_EVENT_TIME;
    }

    /// <summary>
    /// Locks the button and all UI control, shows the yes/no window, and runs the click event only
    /// if the player chose yes.
    /// </summary>
    private IEnumerator SeqUseCoin()
    {
        this.IsActionLock = true;
        GameManager.DisableUIControl();
        // Unlike the message window, this one is created without first waiting for LoadResource.
        MenuYesNoWindow yes_no_win = MenuResourceManager.CreateGameObject(MENU_NAME_YESNO_WIN).GetComponent<MenuYesNoWindow>();
        if( null != yes_no_win ){
            string mes = this.YesNoWindowText;
            if( string.IsNullOrEmpty(mes) ){
                mes = GameDataManager.SystemText.SearchTextString("fairy_use_confirm");
            }

            if( null != this.OnReplaceYesNoText ){
                // The tag component is added to the label itself, and its callback is registered
                // on WinText before ReplaceTag is applied to the text.
                UILabelReplaceTag tag = yes_no_win.WinText.gameObject.AddComponent<UILabelReplaceTag>();
                this.OnReplaceYesNoText( tag );
                yes_no_win.WinText.SetCallbackReplaceTag( tag.CallbackReplaceTag );
                mes = yes_no_win.WinText.ReplaceTag( mes );
            }

            yes_no_win.WinText.text = mes;
            yes_no_win.Panel.ExtraAtlas = m_yn_atlas_ex_font;
            yes_no_win.IsUseBackDark = m_use_back_dark;
            yes_no_win.FadeInEvent    = delegate() {
                if( false == string.IsNullOrEmpty(m_on_yn_fade_in) ){
                    m_Object.SendMessage( m_on_yn_fade_in, null, SendMessageOptions.DontRequireReceiver );
                }
            };
            yes_no_win.FadeOutEvent    = delegate() {
                if( false == string.IsNullOrEmpty(m_on_yn_fade_out) ){
                    // Passes the player's choice so the receiver can tell yes from no during the
                    // fade-out.
                    m_Object.SendMessage( m_on_yn_fade_out, yes_no_win.Result, SendMessageOptions.DontRequireReceiver );
                }
            };
            yes_no_win.EndEvent    = delegate(bool x) {
                if( false == string.IsNullOrEmpty(m_on_yn_end) ){
                    m_Object.SendMessage( m_on_yn_end, x, SendMessageOptions.DontRequireReceiver );
                }
            };

            // Waits for the window to finish, handing the coroutiner a delegate that destroys the
            // window.
            yield return this.m_coroutiner.StartChild( yes_no_win.ShowWindow(), () => { GameObject.Destroy(yes_no_win.gameObject); } );
            
            if( yes_no_win.Result ){
                // Waits a short 0.05 seconds after a yes before running the click event.
                yield return m_coroutiner.StartWaitForSeconds( 0.05f );
                ExecClickEvent();
            }
            GameObject.Destroy(yes_no_win.gameObject);
        }
        // Runs whether or not a window was created, so UI control is restored even when
        // GetComponent found no MenuYesNoWindow.
        GameManager.EnableUIControl();
        this.IsActionLock = false;
    }
    /// <summary>
    /// Shows the "fairy_less_coin" message when the balance is below the cost. Only IsActionLock
    /// guards it; UI control stays enabled.
    /// </summary>
    private IEnumerator SeqLessCoin()
    {
        this.IsActionLock = true;
        MenuResourceManager.LoadResource(MENU_NAME_MESSAGE_WIN, 0 );
        // Polls once per frame until the resource is loaded, so the window can be instantiated.
        while( MenuResourceManager.IsLoadedResource(MENU_NAME_MESSAGE_WIN) == false ){
            yield return null;
        }
        GameObject msg_obj = MenuResourceManager.CreateGameObject(MENU_NAME_MESSAGE_WIN);
        // The resource is removed right after one instance is created from it.
        MenuResourceManager.RemoveResource(MENU_NAME_MESSAGE_WIN);
        if (msg_obj)
        {
            MenuMessageWindow msg_win = msg_obj.GetComponent<MenuMessageWindow>();
            msg_win.WinText.text = GameDataManager.SystemText.SearchTextString("fairy_less_coin");

            msg_win.IsUseBackDark = m_use_back_dark;
            msg_win.FadeInEvent = delegate ()
            {
                if (false == string.IsNullOrEmpty(m_on_yn_fade_in))
                {
                    m_Object.SendMessage(m_on_yn_fade_in, null, SendMessageOptions.DontRequireReceiver);
                }
            };
            msg_win.FadeOutEvent = delegate ()
            {
                if (false == string.IsNullOrEmpty(m_on_yn_fade_out))
                {
                    // Sends false, so receivers get the same value as a declined confirmation.
                    m_Object.SendMessage(m_on_yn_fade_out, false, SendMessageOptions.DontRequireReceiver);
                }
            };
            msg_win.EndEvent = delegate
            {
                if (false == string.IsNullOrEmpty(m_on_yn_end))
                {
                    m_Object.SendMessage(m_on_yn_end, false, SendMessageOptions.DontRequireReceiver);
                }
            };

            yield return this.m_coroutiner.StartChild(msg_win.ShowWindow(true), () => { GameObject.Destroy(msg_win.gameObject); });
            GameObject.Destroy(msg_win.gameObject);
        }
        this.IsActionLock = false;
    }

    /// <summary>
    /// Same flow as SeqLessCoin, but the message text comes from DisableUseWindowTextId and the
    /// window is shown with false.
    /// </summary>
    private IEnumerator SeqDisableUseCoin()
    {
        this.IsActionLock = true;

        // 共通メッセージウィンドウ使用
        MenuResourceManager.LoadResource(MENU_NAME_MESSAGE_WIN, 0);
        while (MenuResourceManager.IsLoadedResource(MENU_NAME_MESSAGE_WIN) == false)
        {
            yield return null;
        }
        GameObject msg_obj = MenuResourceManager.CreateGameObject(MENU_NAME_MESSAGE_WIN);
        MenuResourceManager.RemoveResource(MENU_NAME_MESSAGE_WIN);
        if (msg_obj)
        {
            MenuMessageWindow msg_win = msg_obj.GetComponent<MenuMessageWindow>();
            msg_win.WinText.text = GameDataManager.SystemText.SearchTextString( this.DisableUseWindowTextId );

            msg_win.IsUseBackDark = m_use_back_dark;
            msg_win.FadeInEvent = delegate ()
            {
                if (false == string.IsNullOrEmpty(m_on_yn_fade_in))
                {
                    m_Object.SendMessage(m_on_yn_fade_in, null, SendMessageOptions.DontRequireReceiver);
                }
            };
            msg_win.FadeOutEvent = delegate ()
            {
                if (false == string.IsNullOrEmpty(m_on_yn_fade_out))
                {
                    m_Object.SendMessage(m_on_yn_fade_out, false, SendMessageOptions.DontRequireReceiver);
                }
            };
            msg_win.EndEvent = delegate
            {
                if (false == string.IsNullOrEmpty(m_on_yn_end))
                {
                    m_Object.SendMessage(m_on_yn_end, false, SendMessageOptions.DontRequireReceiver);
                }
            };

            yield return this.m_coroutiner.StartChild(msg_win.ShowWindow(false), () => { GameObject.Destroy(msg_win.gameObject); });
            GameObject.Destroy(msg_win.gameObject);
        }

        this.IsActionLock = false;
    }

    public void OnHide()
    {
        // Stops every sequence the coroutiner is running, such as when the menu is hidden
        // mid-window.
        this.m_coroutiner.AbortAll();
    }
}
