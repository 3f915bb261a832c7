/*
 * A singleton frame overlay that starts inactive and fades in through a TweenAlpha when Show is
 * called. Only the first instance registers itself, and Show does nothing until one has.
 */
using UnityEngine;
using Common;

public class FrameBoard : MonoBehaviour {

	private static FrameBoard s_Instance = null;
	public static FrameBoard Instance {
		get { return s_Instance; }
	}
	
	[SerializeField]
	private float duration = 0.3f;
	
	private bool m_Initialized;
	
	// Use this for initialization
	void Awake () {
		if (s_Instance != null) {
			return;
		}
		s_Instance = this;
		m_Initialized = true;
		
		// TweenAlphaコンポーネントを追加
		Utility.AddComponentNoDuplication<TweenAlpha>(gameObject);
		
		gameObject.SetActive(false);
	}

	public static void Show() {
		if (Instance == null) {
			return;
		}
		
		Instance.gameObject.SetActive(true);
		var tween_alpha = Instance.GetComponent<TweenAlpha>();
		tween_alpha.enabled = false;
		tween_alpha.from = tween_alpha.alpha;
		tween_alpha.to = 1.0f;
		// The duration scales with the distance left to full alpha. For example, starting from
		// alpha 0.5 with the default 0.3 gives 0.15 s, so a partly shown frame finishes sooner.
		tween_alpha.duration = (tween_alpha.to - tween_alpha.from) * Instance.duration;
		tween_alpha.Reset();
		tween_alpha.enabled = true;
	}
}
