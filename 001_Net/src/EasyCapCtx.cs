using UnityEngine;

/// <summary>
/// テクスチャキャプチャ抽象クラス
/// </summary>
public abstract class EasyCapCtx
{
    /// <summary>
    /// Set by subclasses and read through the status and texture properties.
    /// </summary>
    protected EasyCapture.Status m_status;
    protected Texture2D m_texture;

    /// <summary>
    /// キャンセル
    /// </summary>
    public abstract void Destroy();

    #region public プロパティ
    /// <summary>
    /// 現在のステータス
    /// </summary>
    public EasyCapture.Status status { get { return m_status; } }

    /// <summary>
    /// キャプチャ済みのテクスチャ
    /// </summary>
    public Texture2D texture { get { return m_texture; } }

    #endregion public プロパティ
}
