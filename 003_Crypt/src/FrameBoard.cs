/*
 * Holds one shared frame that starts hidden; Show activates it and fades its alpha up to 1.
 */
using UnityEngine;

public class FrameBoard : MonoBehaviour
{
    #region SerializedField
    [SerializeField]
    float   duration    = 0.3f;
    #endregion


    #region USER_VARIABLE

    private static FrameBoard	s_Instance = null;

    /// <summary>
    /// シングルトンインスタンス取得
    /// </summary>
    public static FrameBoard Instance
    {
        get { return s_Instance; }
    }

    #endregion


    #region PRIVATE_VARIABLE
    private bool m_Initialized;
    #endregion


    void Awake()
    {
        if (s_Instance != null)
        {
            return;
        }
        s_Instance = this;
        m_Initialized = true;
        // The tween is added here because Show reads it with GetComponent and does not add one.
        GameManager.AddComponentNoDuplication<TweenAlpha>(gameObject);
        gameObject.SetActive(false);    // 初めは非表示にしておく
    }

    /// <summary>
    /// 表示を開始する
    /// </summary>
    public static void Show()
    {
        if( Instance == null ){
            return;
        }

        Instance.gameObject.SetActive(true);
        TweenAlpha tween = Instance.GetComponent<TweenAlpha>();
        tween.enabled = false;
        tween.from = tween.alpha;
        tween.to = 1f;
        // Duration scales with the distance still to cover: from alpha 0.4 with duration 0.3 it
        // takes (1-0.4)*0.3 = 0.18 seconds, and from alpha 1 it takes 0.
        tween.duration = (tween.to - tween.from) * Instance.duration;
        tween.Reset();
        tween.enabled = true;
    }
}
