/*
 * Controls a camp action panel holding optional play and pause buttons, a title label, three face
 * buttons, three face toggles and an arrow. Awake packs the faces and toggles into arrays and
 * hides the panel and arrow. ShowAndEnable, Disable and Hide move it between fully shown,
 * half-transparent with locked buttons, and hidden. Every LateUpdate shows one of play or pause
 * from IsPlaying.
 */
using UnityEngine;

/** フィールドキャンプ用のアクションボタン表示パネル */
public class FieldCampActionPanel : MonoBehaviour
{
    /** 再生ボタン.
	 * null可能
	 */
    [SerializeField]
    private MenuCommonButton m_playButton;
    /** 停止ボタン.
	 * null可能
	 */
    [SerializeField]
    private MenuCommonButton m_pauseButton;
    /** ボタンに表示するテキスト.
	 * null可能
	 */
    [SerializeField]
    private UILabelGradation m_actionTitle;

    /** フェイスボタン左.
	 * null可能
	 */
    [SerializeField]
    private GameObject m_faceLeft;
    /** フェイスボタン中央.
	 * null可能
	 */
    [SerializeField]
    private GameObject m_faceCenter;
    /** フェイスボタン右.
	 * null可能
	 */
    [SerializeField]
    private GameObject m_faceRight;
    /** フェイスボタン配列 */
    private GameObject[] m_faceObjects;

    /** フェイスボタン表示切り替えボタン左.
     * null可能
     */
    [SerializeField]
    private GameObject m_faceOnOffLeft;
    /** フェイスボタン表示切り替えボタン中央.
	 * null可能
	 */
    [SerializeField]
    private GameObject m_faceOnOffCenter;
    /** フェイスボタン表示切り替えボタン右.
	 * null可能
	 */
    [SerializeField]
    private GameObject m_faceOnOffRight;
    /** フェイスボタン切り替えボタン配列 */
    private GameObject[] m_faceOnOffButtons;

    /** 矢印 */
    [SerializeField]
    private GameObject m_arrow;
    /** 矢印のアルファ値 */
    private float m_arrow_alpha = 0.0f;

    /** 矢印のアルファ値の速さ */
    [SerializeField]
    private float m_arrowAlphaSpeed = 2.0f;

    /** 再生中 */
    bool m_is_now_playing = false;
    /** 表示しているか */
    bool m_is_show = false;

    /** フェイスボタン取得 */
    public GameObject[] FaceObjects
    {
        // Ordered left, center, right; entries may be null, and the array is null until Awake
        // runs.
        get { return m_faceObjects; }
    }
    /** フェイス切り替えボタン取得 */
    public GameObject[] FaceOnOffButtons
    {
        get { return m_faceOnOffButtons; }
    }
    /** 再生中か */
    public bool IsPlaying
    {
        get { return m_is_now_playing; }
        set { m_is_now_playing = value; }
    }

    /** 再生と停止ボタンがあるか */
    public bool HasPlayAndPauseButton
    {
        // Both buttons are needed before LateUpdate toggles either of them.
        get { return ( m_playButton != null && m_pauseButton != null ); }
    }

    /** 初期化 */
    private void Awake()
    {
        // The arrays are built once, so later changes to the serialized fields do not reach them.
        m_faceObjects = new GameObject[] { m_faceLeft, m_faceCenter, m_faceRight };
        m_faceOnOffButtons = new GameObject[] { m_faceOnOffLeft, m_faceOnOffCenter, m_faceOnOffRight };
        // The panel deactivates itself on wake and stays hidden until ShowAndEnable or Disable
        // activates it.
        base.gameObject.SetActive( false );
        if( m_arrow != null )
        {
            // The arrow's alpha tween is started forward before the arrow is deactivated.
            TweenAlpha tween_alpha = m_arrow.GetComponent<TweenAlpha>();
            if( tween_alpha != null )
            {
                tween_alpha.Play( true );
            }
            m_arrow.SetActive( false );
        }
    }

    /** 表示中か */
    public bool IsShow
    {
        // Disable leaves the panel active but clears m_is_show, so IsShow is false then.
        get { return ( base.gameObject.activeSelf && m_is_show ); }
    }

    /** アクションのタイトルを設定 */
    public string ActionTitleText
    {
        // Without a label the getter returns an empty string and the setter is ignored.
        get
        {
            if( m_actionTitle != null )
            {
                return m_actionTitle.text;
            }
            return string.Empty;
        }
        set
        {
            if( m_actionTitle != null )
            {
                m_actionTitle.text = value;
            }
        }
    }

    /** 更新.
     * 再生中かどうかで再生ボタンと停止ボタンを切り替える
     */
    private void LateUpdate()
    {
        // The play button is shown while playing and the pause button while not.
        if( HasPlayAndPauseButton )
        {
            m_playButton.gameObject.SetActive( m_is_now_playing );
            m_pauseButton.gameObject.SetActive( !m_is_now_playing );
        }
    }

    /** 有効に設定して、表示 */
    public void ShowAndEnable()
    {
        ///< パネル有効、表示
        base.gameObject.SetActive( true );
        ///< 矢印表示
        if( m_arrow != null )
        {
            m_arrow.SetActive( true );
        }

        ///< パネルの透明値
        UIPanel panel = base.gameObject.GetComponent<UIPanel>();
        if( panel != null )
        {
            // Full panel alpha, while Disable uses 0.5.
            panel.alpha = 1.0f;
        }

        ///< ボタンの有効
        MenuCommonButton[] common_buttons = base.gameObject.GetComponentsInChildren<MenuCommonButton>( true );
        if( common_buttons != null )
        {
            foreach( MenuCommonButton common_button in common_buttons )
            {
                common_button.IsControlLock = false;
            }
        }

        m_is_show   = true;
    }

    /** パネルを薄く.無効に. */
    public void Disable()
    {
        ///< パネル有効、表示
        base.gameObject.SetActive( true );
        ///< 矢印表示
        if( m_arrow != null )
        {
            m_arrow.SetActive( true );
        }

        ///< パネルの透明値
        UIPanel panel = base.gameObject.GetComponent<UIPanel>();
        if( panel != null )
        {
            panel.alpha = 0.5f;
        }

        ///< ボタンの無効
        MenuCommonButton[] common_buttons = base.gameObject.GetComponentsInChildren<MenuCommonButton>( true );
        if( common_buttons != null )
        {
            foreach( MenuCommonButton common_button in common_buttons )
            {
                common_button.IsControlLock = true;
            }
        }

        m_is_show   = false;
    }

    /** 非表示. */
    public void Hide()
    {
        // Hiding leaves the buttons' control locks as they were.
        base.gameObject.SetActive( false );
        ///< 矢印非表示
        if( m_arrow != null )
        {
            m_arrow.SetActive( false );
        }
        m_is_show   = false;
    }
}
