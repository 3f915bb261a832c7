/*
 * Shows one icon sprite on this object, loaded from a path built from the icon type and name.
 * LoadIcon requests the texture from IconManager and creates a child sprite. UnloadIcon releases
 * both and runs before each load and on destroy. Start loads it automatically when IsAutoLoad is
 * set.
 */
using UnityEngine;

/// <summary>
/// 共通アイコンコンポーネントクラス
/// </summary>
public class MenuCommonIcon : MonoBehaviour
{
	[System.Serializable]
	public enum IconType
	{
		Item,
        CharaMakeParts,
	}
	
    [SerializeField] private IconType   m_IconType = default;
    [SerializeField] private string     m_IconName = string.Empty;
    [SerializeField] private bool       m_IsAutoLoad = true;
    [SerializeField] private bool       m_IsPixelPerfect = true;
    /// <summary>
    /// Local scale given to the sprite, used only when IsPixelPerfect is false.
    /// </summary>
    [SerializeField] private Vector3    m_InitSize = Vector3.zero;
    [SerializeField] private Color      m_InitColor = Color.white;

    private TexMergeCtx     m_ctx;
    private UISprite        m_sprite;

    //アイコン名
    public string IconName
    {
        get{ return m_IconName; }
        set{ m_IconName = value; }
    }

    //アイコンタイプ
    public IconType Type
    {
        set{ m_IconType = value; }
        get{ return m_IconType; }
    }

    //自動ロード
    public bool IsAutoLoad
    {
        set{ m_IsAutoLoad = value; }
        get{ return m_IsAutoLoad; }
    }

    //はめ込み
    public bool IsPixelPerfect
    {
        set{ m_IsPixelPerfect = value; }
        get{ return m_IsPixelPerfect; }
    }

    //初期サイズ
    public Vector3 InitSize
    {
        set{ m_InitSize = value; }
        get{ return m_InitSize; }
    }

    //初期カラー
    public Color InitColor
    {
        set{ m_InitColor = value; }
        get{ return m_InitColor; }
    }

    //ネタ画像取得
    public UISprite IconSprite
    {
    	get{ return m_sprite; }
    }

    //ネタ画像パス
    public string IconPath
    {
        // Example: Item with name "001" gives "Menu/Icon/itm001.png". Any other type gives an
        // empty string.
        get{
            if( m_IconType == IconType.Item ){
                return "Menu/Icon/itm" + m_IconName + ".png";
            }else if( m_IconType == IconType.CharaMakeParts ){
                return "Menu/CharaMakeParts/" + m_IconName + ".png";
            }
            return string.Empty;
        }
    }
	
	// ゲーム開始
    private void Start()
    {
        if( m_IsAutoLoad ){
            LoadIcon();
        }
    }
    
    // ゲーム終了
    private void OnDestroy()
    {
    	UnloadIcon();
    }

    //アイコンロード
    public void LoadIcon()
    {
        // Clears any earlier texture and sprite, so calling LoadIcon again replaces the icon
        // instead of stacking a second one.
        UnloadIcon();

        //ロード
        m_ctx = IconManager.LoadRequestTexture( IconPath );
        
        //スプライト生成
        m_sprite = IconManager.CreateRequestNGUIObject( m_ctx, "Icon", gameObject, new Vector3(), m_IsPixelPerfect );
        // Puts the sprite on this object's layer, so it is drawn by the camera that draws this
        // object.
        m_sprite.gameObject.layer = this.gameObject.layer;
        if( false == m_IsPixelPerfect ){
            m_sprite.transform.localScale = m_InitSize;
        }
        //色反映
        m_sprite.color = m_InitColor;
    }
    
    //アイコンアンロード
    public void UnloadIcon()
    {
        if( m_ctx != null ){
            // The path is computed again from the current IconName and Type, so those must still
            // match the ones used at load time.
            IconManager.UnloadRequestTexture( IconPath );
            m_ctx = null;
        }
        if( m_sprite != null ){
            GameObject.Destroy( m_sprite.gameObject );
            m_sprite = null;
        }
    }
}
