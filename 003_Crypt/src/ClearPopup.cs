/*
 * Fronts a popup child object. On wake it finds the ClearPopupText on the linked object and the
 * gradation label beneath it, then hides the label by zeroing its alpha. On first update it
 * deactivates its own GameObject. Callers set the text and local position, then call Play, which
 * is passed on to ClearPopupText, and IsPlaying reads that component's flag. All of this depends
 * on m_PopupObject being assigned, since Awake skips the lookup when it is not.
 */
using UnityEngine;

public class ClearPopup : MonoBehaviour
{
    public enum Type
    {
        NONE = 0,

        CLEAR,      // クリアの場合は（透明度は変化させない）
        APPEAR      // 名前登場の場合は（透明度を変化させる）
    };

    [SerializeField]
    private GameObject  m_PopupObject;          // プレハブ紐づけ用GameObject変数

    private ClearPopupText  m_PopupText;        // クリアポップ再生用コンポーネント
    private UILabelGradation m_Label;           // TextMeshラベル表示用オブジェクト

    private string      m_Text = string.Empty;  // 一旦保存テキストの変数

    //----------------------------------------
    // MonoBehaviourからのメソッド
    //----------------------------------------
    /// <summary>
    /// 初期化メソッド
    /// </summary>
    void Awake()
    {
        // Assumes the linked object carries ClearPopupText with a UILabelGradation below it; if
        // either is missing, the next lines hit a null reference.
        if ( m_PopupObject )
        {
            m_PopupText     = m_PopupObject.GetComponent<ClearPopupText>();
            m_Label         = m_PopupText.GetComponentInChildren<UILabelGradation>();
            m_Label.alpha   = 0.0f;
        }

    }
	
    /// <summary>
    /// 初回更新メソッド
    /// </summary>
	void Start ()
    {
        // Deactivating here, after Awake has cached the components, leaves the popup hidden until
        // a caller activates it again.
        this.gameObject.SetActive( false );
    }
	
    /// <summary>
    /// 更新メソッド
    /// </summary>
	void Update ()
    {
    }

    //----------------------------------------
    // 公開メソッド
    //----------------------------------------
    /// <summary>
    /// ポップの表示位置設定
    /// </summary>
    /// <param name="_pos">表示位置</param>
    public void SetPopupPosition( Vector3 _pos )
    {
        m_PopupObject.transform.localPosition = _pos;      // 今のところ高さを合わせるためのもの
    }

    /// <summary>
    /// ポップの表示計算
    /// </summary>
    /// <param name="_type">再生オプション</param>
    /// <param name="_se">SEがあった場合は</param>
    public void Play( Type _type, AudioClip _se = null )
    {
        if ( m_PopupText )
        {
            m_PopupText.Play( _type, _se );
        }
    }

    /// <summary>
    /// ポップのテキスト取得/設定
    /// </summary>
    public   string   Text
    {
        get
        {
            return m_Text;
        }

        set
        {
            // The text is stored even when no label exists, but it reaches a label only if m_Label
            // was found in Awake.
            m_Text = value;

            if ( m_Label )
            {
                m_Label.text = m_Text;
            }
        }
    }

    /// <summary>
    /// ラベルのコンポーネント取得
    /// </summary>
    public   UILabelGradation Label
    {
        get
        {
            return m_Label;
        }
    }

    /// <summary>
    /// ポップ出現中であるかどうか返す
    /// </summary>
    public   bool     IsPlaying
    {
        get
        {
            // Reports false when no ClearPopupText was found in Awake.
            return ( m_PopupText != null ) ? m_PopupText.IsPlaying : false;
        }
    }
}
