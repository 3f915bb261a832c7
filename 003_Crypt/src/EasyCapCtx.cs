/*
 * Read-only view of one capture's progress status and resulting texture; subclasses fill both and
 * define Destroy.
 */
using UnityEngine;

// 撮影結果を保持するコンテキスト.
public abstract class EasyCapCtx
{
    protected EasyCapture.Status m_status;
    protected Texture2D          m_texture;

    public abstract void Destroy();

    public EasyCapture.Status status { get { return m_status; } }

    public Texture2D texture { get { return m_texture; } }
}
