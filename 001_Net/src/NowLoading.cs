/*
 * Singleton loading overlay that fades in and out through a TweenAlpha and a Stop→In→Play→Out→Stop
 * state machine. The static Show and Hide calls do nothing until an instance's Awake has
 * registered it, and any later duplicate disables itself. Network loads are counted: each
 * Show(true) raises the counter and turns on the mark's online indicator. Hide starts fading out
 * only once that counter is back to zero, so every Show(true) needs a matching Hide(true). Tween
 * completion callbacks move In to Play, and Out to Stop, which also deactivates the object.
 */
using Common;
using UnityEngine;

/// <summary>
/// NowLoading用コンポーネント
/// </summary>
public class NowLoading : MonoBehaviour {
    private const float LoadingAnimeInterval = 0.2f;

    private static NowLoading s_Instance = null;
    public static NowLoading Instance {
        get { return s_Instance; }
    }

    private bool m_Initialized = false;
    private bool Initialized { get { return m_Initialized; } }

    private enum LoadingState {
        Stop,
        In,
        Play,
        Out,
    }

    [SerializeField]
    private NowLoadingMark m_LoadingMark;
    private LoadingState m_State;
    /// <summary>
    /// Number of outstanding network loads. It never drops below zero, because Hide decrements it
    /// only while it is positive.
    /// </summary>
    private int m_NetLoadingCnt = 0;

    private void Awake() {
        if(Instance != null) {
            this.enabled = false;
            return;
        }

        s_Instance = this;
        m_Initialized = true;

        // Show and Hide fetch this TweenAlpha with GetComponent, so it must exist before either
        // runs. The object then starts hidden.
        Utility.AddComponentNoDuplication<TweenAlpha>(gameObject);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// ローディング画像表示をオン.
    /// </summary>
    /// <param name="_net">ネットワーク初期化などの時間がかかる場合か否か.</param>
    public static void Show(bool _net = false) {
        if(Instance == null) {
            return;
        }

        if(_net) {
            ++Instance.m_NetLoadingCnt;
            Instance.m_LoadingMark.SetOnline( true );
        }

        // 既に表示試行中あるいは完全に表示中,.
        if(Instance.m_State == LoadingState.In
        || Instance.m_State == LoadingState.Play) {
            return;
        }

        // 表示トライ.
        {
            Instance.gameObject.SetActive( true );
            TweenAlpha animation = Instance.GetComponent<TweenAlpha>();
            animation.enabled = false;
            // A Show that interrupts a fade-out starts from the current alpha, so the overlay
            // reverses without jumping.
            animation.from = (Instance.m_State == LoadingState.Stop) ? 0.0f : animation.alpha;
            animation.to = 1.0f;
            // Duration scales with the distance left: 0→1 takes 0.5 s, and starting from alpha 0.4
            // takes 0.6 × 0.5 = 0.3 s.
            animation.duration = (animation.to - animation.from) * 0.5f;
            animation.ignoreTimeScale = true;
            animation.Reset();
            animation.enabled = true;

            // Assigning onFinished replaces any earlier callback, so only the latest fade's
            // completion changes the state.
            animation.onFinished = (x) => {
                Instance.m_State = LoadingState.Play;
            };
            Instance.m_State = LoadingState.In;
        }
    }

    /// <summary>
    /// ローディング画像表示をオフ.
    /// </summary>
    /// <param name="_net">ネットワーク初期化などの時間がかかる場合か否か.</param>
    public static void Hide(bool _net = false) {
        if(Instance == null) {
            return;
        }

        // オンラインローディング終了か否か.
        if(_net && Instance.m_NetLoadingCnt > 0) {
            --Instance.m_NetLoadingCnt;
            if(Instance.m_NetLoadingCnt <= 0) {
                Instance.m_LoadingMark.SetOnline( false );
            }
        }

        // 既に非表示試行中あるいは完全に非表示中.
        if(Instance.m_State == LoadingState.Out
        || Instance.m_State == LoadingState.Stop
        || Instance.m_NetLoadingCnt > 0)
        {
            return;
        }

        // 非表示トライ.
        {
            TweenAlpha animation = Instance.GetComponent<TweenAlpha>();
            animation.enabled = false;
            animation.from = (Instance.m_State == LoadingState.Play) ? 1.0f : animation.alpha;
            animation.to = 0.0f;
            // From full alpha this is 0.5 s. Interrupting a fade-in at alpha 0.6 gives 0.3 s.
            animation.duration = animation.from * 0.5f;
            animation.ignoreTimeScale = true;
            animation.Reset();
            animation.enabled = true;

            animation.onFinished = (x) => {
                Instance.m_State = LoadingState.Stop;
                Instance.gameObject.SetActive( false );
            };
            Instance.m_State = LoadingState.Out;
        }
    }
}
