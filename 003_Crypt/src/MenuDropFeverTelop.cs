/*
 * Runs the drop fever announcement panel. Awake and EndDropPanel both call Initialize, which hides
 * the level label and the wave text, rewinds the background fade and the upward move, points the
 * sync component at the moving transform and sets the panel alpha to zero. StartDropPanel fades
 * the panel in and opens the control message. After the appear time it shows the background and
 * moves the telop upward, and after the move time it shows the wave text. EndDropPanel fades the
 * panel out over the given time and then re-initializes, so the next start begins from the same
 * state.
 */
using UnityEngine;
using System.Collections;

public class MenuDropFeverTelop : MonoBehaviour
{
	// DropFever発動テロップ背景
	[SerializeField]
    private GameObject					m_telop_bg;
	// Levelのラベル
	[SerializeField]
    private UILabelGradation			m_lavel;
	// DropFeverの文字と波のセット
	[SerializeField]
    private MenuIdleText				m_drop_wave;
	// テロップ全体パネル
	[SerializeField]
    private UIPanel						m_panel;
	// 登場アニメーション
	[SerializeField]
    private TweenAlpha					m_tween_alpha;
	// 上に登っていくアニメーション
	[SerializeField]
	private TweenPosition				m_tween_move_up;
	// 追従させる用
	[SerializeField]
	private SyncTransform				m_SyncFever;

	void Awake()
	{
        Initialize();
	}

    // 演出開始
    public IEnumerator StartDropPanel(float _apper_time, float _move_time) 
    {
        m_panel.alpha = 0.0f;
        
        // テロップアニメーションをスタート
        TweenAlpha alpha = m_panel.gameObject.GetComponent<TweenAlpha>();
        alpha.enabled = true;
        // Playing backwards with zero duration jumps the panel tween to its start before the
        // forward play, so the fade-in always begins from the beginning. Initialize uses the same
        // step.
        alpha.duration = 0.0f;
        alpha.Play(false);
        alpha.duration = _apper_time;
        alpha.Play(true);
        
        // 操作メッセージ表示
        ControlMessage.Setup("control_message_drop_fever", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.Bottom, ControlMessage.ColorPresetType.Default);
        ControlMessage.Open();
        
        // 登場アニメーション終了まで待つ
        yield return new WaitForSeconds(_apper_time);
        
        // イナズママークの背景
        m_telop_bg.SetActive(true);
        // The background fade takes 30 percent of the move time; with a move time of 1.0 the fade
        // lasts 0.3 seconds while the move lasts 1.0.
        m_telop_bg.GetComponent<TweenAlpha>().duration = _move_time * 0.3f;
        m_telop_bg.GetComponent<TweenAlpha>().enabled = true;
        m_telop_bg.GetComponent<TweenAlpha>().Reset();
        m_telop_bg.GetComponent<TweenAlpha>().Play(true);
		
		// 上に登っていくアニメーション
		m_tween_move_up.transform.localPosition = m_tween_move_up.from;
		m_tween_move_up.duration = _move_time;
		m_tween_move_up.Play(true);
        
        // 移動アニメーション終了まで待つ
        yield return new WaitForSeconds(_move_time);
        
        // 波文字表示
        m_drop_wave.gameObject.SetActive(true);
        // Levelラベル非表示
        m_lavel.gameObject.SetActive(false);
    }
    
    // 演出終了
    public IEnumerator EndDropPanel(float _disapper_time) 
    {
        // テロップアニメーションをスタート
        TweenAlpha alpha = m_panel.gameObject.GetComponent<TweenAlpha>();
        alpha.duration = _disapper_time;
        alpha.enabled = true;
        alpha.Play(false);
        
        // 消えるまで待つ
        yield return new WaitForSeconds(_disapper_time);
        
        Initialize();
    }
    
    // 初期化をする
    private void Initialize()
    {
        m_lavel.gameObject.SetActive(false);
        m_drop_wave.gameObject.SetActive(false);
        
        m_telop_bg.GetComponent<TweenAlpha>().enabled = true;
        m_telop_bg.GetComponent<TweenAlpha>().Reset();
        // The tween is enabled only around Reset and then disabled, so the background fade is
        // rewound without playing.
        m_telop_bg.GetComponent<TweenAlpha>().enabled = false;
        m_telop_bg.SetActive(false);
		
		m_tween_move_up.Reset();
		// Ties the sync component to the transform that the upward tween moves.
		m_SyncFever.SyncPosition = m_tween_move_up.transform;
        
        m_panel.alpha = 0.0f;
        TweenAlpha alpha = m_panel.gameObject.GetComponent<TweenAlpha>();
        alpha.enabled = true;
        alpha.duration = 0.0f;
        alpha.Play(false);
    }
}
