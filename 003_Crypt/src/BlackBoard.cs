/*
 * Shows or hides a full-screen cover by setting the alpha of every child UITexture to 1 or 0,
 * after Awake has given each of them a generated one-pixel white texture drawn at depth -1. The
 * first instance to wake becomes the static instance behind EnableBlackBoardPanel and
 * DisableBlackBoardPanel, which do nothing until one exists. OnDestroy frees the generated
 * texture.
 */
using UnityEngine;

/// <summary>
/// 全面を覆うパネルを制御するクラス
/// </summary>
public class BlackBoard : MonoBehaviour {

    /** シングルトン */
    private static BlackBoard s_Instance = null;


    private Texture2D m_texture;


    void Awake()
    {
        // シングルトン確立
        if (s_Instance != null)
        {
            // A later instance stops here, so it creates no texture and its children keep their
            // authored alpha.
            return;
        }
        s_Instance = this;

        // 子のUITextureにテクスチャを設定する
        __SetupFadeTexture();

        // 初めは非表示
        SwitchBlackBoardPanel(false);
    }

    void Update()
    {
	}

    void OnDestroy()
    {
        // Textureデストロイ
        if (m_texture != null)
        {
            Destroy(m_texture);
        }
    }


    /// <summary>
    /// 子のUITextureにテクスチャを設定する
    /// </summary>
    private void __SetupFadeTexture()
    {
        m_texture = new Texture2D(1, 1);
        m_texture.SetPixel(0, 0, Color.white);
        // Apply is needed for the SetPixel change to be used when drawing.
        m_texture.Apply();

        // UIコンポーネント取得
        UITexture[] uiTextures = GetComponentsInChildren<UITexture>();

        // テクスチャを適用
        foreach (UITexture childs in uiTextures)
        {
            childs.mainTexture = m_texture;
            childs.depth = -1;
        }
    }


    /// <summary>
    /// ブラックボード有効化
    /// </summary>
    public static void EnableBlackBoardPanel()
    {
        if (s_Instance != null)
        {
            s_Instance.SwitchBlackBoardPanel(true);
        }
    }

    /// <summary>
    /// ブラックボード無効化
    /// </summary>
    public static void DisableBlackBoardPanel()
    {
        if (s_Instance != null)
        {
            s_Instance.SwitchBlackBoardPanel(false);
        }
    }

    /// <summary>
    /// プロパティ切り替え
    /// </summary>
    /// <param name="_on">有効にするか</param>
    private void SwitchBlackBoardPanel(bool _on)
    {

        // UITexture取得
        UITexture[] childs = GetComponentsInChildren<UITexture>();
        if(childs != null)
        {
            
            foreach (UITexture ch in childs)
            {
                ch.alpha = _on ? 1 : 0;
            }
        }

    }
}
