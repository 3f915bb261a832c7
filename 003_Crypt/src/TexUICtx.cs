/*
 * Carries a read-only view of one texture slot: a checksum, a name and a TextureUISystem.Status.
 * The fields are protected so a subclass can set them, while callers only read them through the
 * getters.
 */
using UnityEngine;

// テクスチャマージのためのコンテキスト
public class TexUICtx
{
    //=====================================
    //メンバ変数
    //=====================================
    protected uint m_crc;
    protected string m_name;
    protected TextureUISystem.Status m_status;

    //=========================================
    //getter,setter
    //=========================================
    public uint crc
    {
        get
        {
            return m_crc;
        }
    }
    public string name
    {
        get
        {
           return m_name;
        }
    }
    public TextureUISystem.Status status
    {
        get
        {
            return m_status;
        }
    }

}
