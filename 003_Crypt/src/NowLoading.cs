/*
 * Shows and hides a loading overlay by fading its alpha with a TweenAlpha, using a four-step state
 * cycle Stop → In → Play → Out → Stop. The first instance to wake becomes the static Instance that
 * the static Show and Hide act on. Network requests are counted, so the overlay and the online
 * mark stay up until each networked Show is matched by a networked Hide. Fade durations scale with
 * the alpha still to cover, so reversing mid-fade continues from the current alpha.
 */
using UnityEngine;

public class NowLoading : MonoBehaviour {

	const float LoadingAnimeInterval = 0.2f;

	private static NowLoading s_Instance = null;
	public static NowLoading Instance{
		get {
			return s_Instance;
		}
	}

	private bool m_Initialized = false;
	private bool Initialized{
		get {
			return m_Initialized;
		}
	}

	[SerializeField]
	NowLoadingMark m_LoadingMark;

	// ロード表示ステート
	enum LoadingState{
		Stop,
		In,
		Play,
		Out,
	}

	private LoadingState m_State = LoadingState.Stop;

	private void Awake() {

		// A second copy only disables itself and leaves the existing Instance in place; it is not
		// destroyed.
		if (Instance != null) {
			enabled = false;
			return;
		}
		s_Instance = this;
		m_Initialized = true;

		GameManager.AddComponentNoDuplication<TweenAlpha>(gameObject);
		// The overlay stays hidden until the first Show, and Instance remains set while it is
		// inactive.
		gameObject.SetActive (false);

		if( m_LoadingMark == null)
		{
		}

	}

	private int m_NetLoadingCnt = 0;

	// ロード表示処理
	public static void Show(bool _net=false)
	{
		if (Instance == null) {
			return;
		}

		// 通信中かどうか
		if (_net == true) {
			// The counter goes up even when the overlay is already showing, so each networked Show
			// needs a networked Hide to bring it back down.
			Instance.m_NetLoadingCnt++;
			Instance.m_LoadingMark.SetOnline( true );
		}

		if (Instance.m_State == LoadingState.In ||
		    Instance.m_State == LoadingState.Play) {
			return;
		}

		Instance.gameObject.SetActive (true);

		var alpha = Instance.GetComponent<TweenAlpha> ();
		alpha.enabled = false;
		// From Stop the fade starts at 0; from Out it starts at the current alpha. For example,
		// reversing at alpha 0.4 gives a duration of (1 - 0.4) * 0.5 = 0.3 s.
		alpha.from = (Instance.m_State == LoadingState.Stop) ? alpha.from = 0f : alpha.alpha;
		alpha.to = 1f;
		alpha.duration = (alpha.to - alpha.from) * 0.5f;
		alpha.ignoreTimeScale = true;
		alpha.Reset ();
		alpha.enabled = true;
		// The state becomes Play only when the fade-in completes.
		alpha.onFinished = x => {
			Instance.m_State = LoadingState.Play;
		};

		Instance.m_State = LoadingState.In;
	}

	// ロード表示終了
	public static void Hide(bool _net=false)
	{
		if (Instance == null) {
			return;
		}

		// 通信中かどうか
		if (_net == true && Instance.m_NetLoadingCnt > 0) {
			Instance.m_NetLoadingCnt--;
			if( Instance.m_NetLoadingCnt <= 0 ) {
				Instance.m_LoadingMark.SetOnline( false );
			}
		}


		if (Instance.m_State == LoadingState.Out ||
		    Instance.m_State == LoadingState.Stop) {
			return;
		}

		// While any networked request is pending, Hide leaves the overlay shown.
		if( Instance.m_NetLoadingCnt > 0) {
			return;
		}

		var alpha = Instance.GetComponent<TweenAlpha> ();
		alpha.enabled = false;
		// For example, hiding mid fade-in at alpha 0.6 gives a 0.3 s fade-out.
		alpha.from = (Instance.m_State == LoadingState.Play) ? 1f : alpha.alpha;
		alpha.to = 0f;
		alpha.duration = alpha.from * 0.5f;
		alpha.ignoreTimeScale = true;
		alpha.Reset ();

		alpha.enabled = true;
		// The object is deactivated only after the fade-out finishes, not when Hide is called.
		alpha.onFinished = x => {
			Instance.m_State = LoadingState.Stop;
			Instance.gameObject.SetActive (false);
		};
		Instance.m_State = LoadingState.Out;

	}

}
