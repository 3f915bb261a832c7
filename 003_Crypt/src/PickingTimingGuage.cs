/*
 * A timing gauge for gathering. An arrow slides back and forth across a bar each LateUpdate, and
 * CheckHit grades how close it is to the centre. The same object drives the gathering point's HP
 * bar with a shrinking damage strip, a NICE flash and a fading ghost arrow after an attack. Setup
 * and RetrySetup return the arrow to its start and hold it still for 0.3 s. The previous frame's
 * arrow position is kept so that an arrow that jumps over the centre zone in one frame still
 * counts as NICE.
 */
using UnityEngine;
using System.Collections;

public class PickingTimingGuage : MonoBehaviour {
	public enum TimingValue
	{
		BAD = 0,
		GOOD,
		NICE
	}
	[SerializeField] private GameObject m_timing_bar_left; //!< タイミングゲージ左側バー
	[SerializeField] private GameObject m_timing_bar_right; //!< タイミングゲージ右側バー
	[SerializeField] private GameObject m_timing_arrow; //!< タイミングゲージ矢印
	[SerializeField] private GameObject m_timing_arrow_gohst; //!< タイミングゲージ矢印ゴースト版
	[SerializeField] private GameObject m_hp_guage; //!< ポイントHPゲージ
	[SerializeField] private GameObject m_hp_guage_damage_eff; //!< ポイントHPゲージダメージエフェクト
	[SerializeField] private UILabelGradation m_point_lv; //!< ポイント名LV表記
	[SerializeField] private TweenScale m_tween_scale; //!< 矢印の拡大縮小TWEEN
	[SerializeField] private TweenPosition m_tween_position_y; //!< 矢印の移動TWEEN
	[SerializeField] private UILabelGradation m_failed_percent;	//!< ポイント失敗率
	[SerializeField] private GameObject m_point_break_telop; //!< ポイント消滅時のテロップ

	/// <summary>
	/// Signed step per frame: the sign is the direction, and it flips at each end of the bar.
	/// </summary>
	private float m_move_arrow_x = 5.0f; //!< 横方向移動速度
	private float m_attack_move_y = 20.0f; //!< 縦方向攻撃移動速度
	private Vector3 m_start_arrow_pos = Vector3.zero; //!< 開始時の矢印の位置
	private Vector3 m_old_arrow_pos = Vector3.zero; //!< 1つ古い矢印の位置
	private float m_hp_bar_length = 0; //!< ポイントHPバーの長さの半分

	/// <summary>
	/// The arrow is confined to ±this value, taken from the absolute x scale of the left bar.
	/// </summary>
	private float m_bar_length_half = 0; //!< タイミングゲージバーの長さの半分
	private float m_arrow_y = 0; //!<矢印のポジションY
	private bool m_stop_move = false; //!< 移動停止フラグ
	private bool m_attack_move = false; //!< 縦方向攻撃移動フラグ
	private float m_tween_time_count = 0.0f; //!< TWEENアニメインターバル

	private bool m_animation_gohst = false; //!< 矢印ゴーストアニメを動かしているか

	/// <summary>
	/// NICE is |x| ≤ 12 around the bar centre.
	/// </summary>
	private readonly float TIMING_NICE_SPAN = 12.0f; //!< タイミングNICEの範囲

	void Awake() {
		if(m_timing_bar_right != null) {
		}
		// Captures the starting arrow position and the full HP width from the scene layout. Setup
		// restores both from these values.
		m_start_arrow_pos = m_timing_arrow.transform.localPosition;
		m_bar_length_half = Mathf.Abs(m_timing_bar_left.transform.localScale.x);
		m_hp_bar_length = m_hp_guage.transform.localScale.x;
		m_hp_guage_damage_eff.GetComponent<UISprite>().color = new Color(2f, 2f, 2f, 1f);
		m_timing_arrow_gohst.SetActive(false);
	}
	
	void LateUpdate () {
		if(m_stop_move) {
			return;
		}
		// Saved before moving, so CheckHit and the ghost can compare against the last frame.
		m_old_arrow_pos = m_timing_arrow.transform.localPosition;
		Vector3 arrow_pos = m_timing_arrow.transform.localPosition;
		// Scales the step to frame time with 0.033 s as the reference. At about 60 fps (deltaTime
		// ≈ 0.0167) the default step of 5 moves about 2.5 units.
		arrow_pos.x += m_move_arrow_x * (Time.deltaTime / 0.033f);
		// Clamps at either end and reverses, so the arrow bounces between -half and +half.
		if(arrow_pos.x >= m_bar_length_half) {
			arrow_pos.x = m_bar_length_half;
			m_move_arrow_x = -m_move_arrow_x;
		}
		else if(arrow_pos.x <= -m_bar_length_half) {
			arrow_pos.x = -m_bar_length_half;
			m_move_arrow_x = -m_move_arrow_x;
		}
		
		if(m_attack_move) {
		}
		m_timing_arrow.transform.localPosition = arrow_pos;
	}

	//! ゲージをセットアップ
	public void Setup(Vector3 _pos, float _move_speed, int _picking_type, int _point_lv, int _failed_percent) {
		gameObject.SetActive(true);
		gameObject.transform.localPosition = _pos;
		// The sign of the speed sets the arrow's first direction.
		m_move_arrow_x = _move_speed;
		m_stop_move = true;
		m_timing_arrow.transform.localPosition = m_start_arrow_pos;
		m_timing_arrow.GetComponent<UISprite>().color = new Color(1.0f, 1.0f, 1.0f);
		m_timing_arrow.GetComponent<UISprite>().MakePixelPerfect();
		m_hp_guage.transform.localScale = new Vector3(m_hp_bar_length, m_hp_guage.transform.localScale.y);
		// A width of 0.01 collapses the damage strip until the next hit.
		m_hp_guage_damage_eff.transform.localScale = new Vector3(0.01f, m_hp_guage.transform.localScale.y);
		string point_text = GameDataManager.SystemText.SearchTextString("picking_point_label");
		string type_text = GameDataManager.SystemText.SearchTextString("picking_point_name", _picking_type);
		point_text = string.Format( point_text, type_text, _point_lv );
		m_point_lv.text = point_text;
		m_failed_percent.text = string.Format(GameDataManager.SystemText.SearchTextString("pick_failed_percent"), _failed_percent.ToString());
		m_timing_arrow_gohst.SetActive(false);
		// The arrow stays frozen for 0.3 s and then starts moving.
		StartCoroutine(StopAndStartMove_Coroutine(0.3f));
	}

	//! ゲージを初期化
	public void RetrySetup() {
		gameObject.SetActive(true);
		m_stop_move = true;
		m_timing_arrow.transform.localPosition = m_start_arrow_pos;
		m_timing_arrow.GetComponent<UISprite>().color = new Color(1.0f, 1.0f, 1.0f);
		m_timing_arrow.GetComponent<UISprite>().MakePixelPerfect();
		m_hp_guage_damage_eff.transform.localScale = new Vector3(0.01f, m_hp_guage.transform.localScale.y);
		m_timing_arrow_gohst.SetActive(false);
		StartCoroutine(StopAndStartMove_Coroutine(0.3f));
	}

	//! タイミング判定
	public TimingValue CheckHit() {
		TimingValue result = TimingValue.BAD;
		float arrow_pos = m_timing_arrow.transform.localPosition.x;
		// Grades by distance from centre: up to 12 is NICE, up to 60 is GOOD, and beyond that is
		// BAD. For example, x = 30 is GOOD and x = -75 is BAD.
		if(Mathf.Abs(arrow_pos) <= TIMING_NICE_SPAN) {
			result = TimingValue.NICE;
			StartCoroutine(Flush_Coroutine(0.2f));
		} else if(Mathf.Abs(arrow_pos) > TIMING_NICE_SPAN && Mathf.Abs(arrow_pos) <= 60.0f) {
			result = TimingValue.GOOD;
		} else {
			result = TimingValue.BAD;
		}
		// A move from beyond -12 to beyond +12, or the reverse, within one frame passed through
		// the NICE zone, so it is upgraded to NICE.
		if(((arrow_pos > TIMING_NICE_SPAN) && (m_old_arrow_pos.x < -TIMING_NICE_SPAN)) || ((arrow_pos < -TIMING_NICE_SPAN) && (m_old_arrow_pos.x > TIMING_NICE_SPAN))) {
			result = TimingValue.NICE;
			StartCoroutine(Flush_Coroutine(0.2f));
		}
		return result;
	}

	//! 攻撃して矢印の残像を再生
	public void PlayAttack() {
		// The ghost appears over 0.15 s, holds for 0.2 s and fades over 0.45 s.
		StartCoroutine(AppearArrowGohst(0.15f,0.2f,0.45f));
	}

	//! ポイントHPのゲージを変更
	public void SetPointHP(float _hp_rate) {
		Vector3 old = m_hp_guage.transform.localScale;
		// The HP bar width is proportional to the rate, e.g. a full width of 200 at rate 0.5 gives
		// 100.
		m_hp_guage.transform.localScale = new Vector3(m_hp_bar_length * _hp_rate,old.y);
		StartCoroutine(DamageGuageEffect(old, m_hp_bar_length * _hp_rate));
	}

	//! 一定時間後に移動を停止，開始する
	private IEnumerator StopAndStartMove_Coroutine(float _time) {
		m_stop_move = true;
		yield return new WaitForSeconds(_time);
		m_stop_move = false;
	}

	//! ポイントHPゲージダメージエフェクト
	private IEnumerator DamageGuageEffect(Vector3 _now_scale, float _damage_length) {
		// The strip covers the width just lost and starts where the remaining bar ends. It holds
		// for 0.1 s, shrinks linearly over 0.15 s, then collapses to 0.01.
		float width = _now_scale.x - _damage_length;
		Vector3 pos = m_hp_guage.transform.localPosition;
		m_hp_guage_damage_eff.transform.localScale = new Vector3(width, _now_scale.y);
		m_hp_guage_damage_eff.transform.localPosition = new Vector3(pos.x + _damage_length, pos.y);
		yield return new WaitForSeconds(0.1f);
		float time_cnt = 0.0f;
		while(time_cnt < 0.15f) {
			time_cnt += Time.deltaTime;
			m_hp_guage_damage_eff.transform.localScale = new Vector3(width * (1.0f - time_cnt / 0.15f), _now_scale.y);
			yield return null;
		}
		m_hp_guage_damage_eff.transform.localScale = new Vector3(0.01f, _now_scale.y);
	}

	//! 矢印のNICEフラッシュ再生
	private IEnumerator Flush_Coroutine(float _time) {
		UISprite sprite = m_timing_arrow.GetComponent<UISprite>();
		float time_cnt = 0.0f;
		m_tween_scale.enabled = true;
		m_tween_scale.Reset();
		m_tween_scale.Play(true);
		
		// Colour values above 1 brighten the arrow for the flash, and it returns to white once the
		// scale tween's duration has passed.
		sprite.color = new Color(2.0f, 2.0f, 2.0f);
		
		while(time_cnt < m_tween_scale.duration) {
			time_cnt += Time.deltaTime;
			// Copies the tween's scale onto the arrow each frame while the flash lasts.
			sprite.gameObject.transform.localScale = m_tween_scale.transform.localScale;
			yield return null;
		}
		sprite.color = new Color(1.0f, 1.0f, 1.0f);
	}

	//! 矢印のNICE移動
	private IEnumerator MoveArrow_Coroutine() {
		m_stop_move = true;
		float time_count = 0.0f;
		m_tween_position_y.enabled = true;
		m_tween_position_y.Reset();
		m_tween_position_y.Play(true);

		while(time_count < m_tween_position_y.duration) {
			time_count += Time.deltaTime;
			Vector3 now_pos = m_timing_arrow.transform.localPosition;
			now_pos.y = m_tween_position_y.transform.localPosition.y;
			m_timing_arrow.transform.localPosition = now_pos;
			yield return null;
		}
		m_tween_position_y.enabled = false;
		m_stop_move = false;
	}

	//! 矢印ゴーストアニメ
	private IEnumerator AppearArrowGohst(float _apper_time, float _show_time, float _disapper_time) {
		m_timing_arrow_gohst.SetActive(true);
		m_timing_arrow_gohst.transform.localPosition = m_timing_arrow.transform.localPosition;
		if(((m_timing_arrow.transform.localPosition.x > TIMING_NICE_SPAN) && (m_old_arrow_pos.x < -TIMING_NICE_SPAN)) || ((m_timing_arrow.transform.localPosition.x < -TIMING_NICE_SPAN) && (m_old_arrow_pos.x > TIMING_NICE_SPAN))) {
			// After a jump across the NICE zone, the ghost is drawn at the midpoint of the
			// previous and current positions.
			m_timing_arrow_gohst.transform.localPosition = m_timing_arrow.transform.localPosition - ((m_timing_arrow.transform.localPosition - m_old_arrow_pos) * 0.5f);
		}
		UISprite sprite = m_timing_arrow_gohst.GetComponent<UISprite>();
		// Clearing the flag makes a ghost animation that is still running stop at its next check.
		// The one-frame wait gives it time to notice before the flag is set again.
		if(m_animation_gohst) {
			m_animation_gohst = false;
			sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			yield return null;
		}
		m_animation_gohst = true;

		// 出し始め
		sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		// Brightens the ghost from 1 to 2 over half the appear time, and the next stage dims it
		// from 2 back to 1.
		yield return StartCoroutine(ColorAnimation(sprite, 1.0f, 1.0f, _apper_time * 0.5f));
		if(!m_animation_gohst) {
			yield break;
		}
		// 見えるまで
		sprite.color = new Color(2.0f, 2.0f, 2.0f, 1.0f);
		yield return StartCoroutine(ColorAnimation(sprite, 2.0f, -1.0f, _apper_time * 0.5f));
		if(!m_animation_gohst) {
			yield break;
		}
		sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		// 見せる
		yield return new WaitForSeconds(_show_time);
		if(!m_animation_gohst) {
			yield break;
		}
		sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		// 消えるまで
		yield return StartCoroutine(ColorAnimation(sprite, 1.0f, -1.0f, _disapper_time, true));
		if(!m_animation_gohst) {
			yield break;
		}
		sprite.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		m_timing_arrow_gohst.SetActive(false);
		m_animation_gohst = false;
	}

	//! 明るさアニメーション
	private IEnumerator ColorAnimation(UISprite _sprite, float _init_rate, float _delta, float _time_limit, bool _alpha_animation = false) {
		float time_cnt = 0.0f;
		while(time_cnt < _time_limit) {
			if(!m_animation_gohst) {
				yield break;
			}
			time_cnt += Time.deltaTime;
			// A linear ramp, e.g. start 2 and delta -1 at half of the time limit gives 1.5. The
			// value is applied after the frame yield.
			float color_rate = _init_rate + (_delta * (time_cnt / _time_limit));
			yield return null;
			_sprite.color = (_alpha_animation) ? new Color(1.0f, 1.0f, 1.0f, color_rate) : _sprite.color = new Color(color_rate, color_rate, color_rate, 1.0f);
		}
	}
}
