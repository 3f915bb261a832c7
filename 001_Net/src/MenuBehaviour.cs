using UnityEngine;

/// <summary>
/// メニューの振る舞いを管理するクラス.
/// </summary>
public class MenuBehaviour : MonoBehaviour
{
    private Coroutiner m_coroutiner = new Coroutiner ();
    /// <summary>
    /// コルーチンを返します.
    /// </summary>
    public Coroutiner GetCoroutiner()
    {
        return m_coroutiner;
    }

    // Use this for initialization
    void Start ()
    {
    }
    
    // Update is called once per frame
    void Update ()
    {
        // Steps the coroutiner once per frame, so it only advances while this behaviour is enabled
        // and active.
        m_coroutiner.MoveNext ();
    }
}
