/*
 * Extends the base animator with separately configured in and out animations: fade, directional
 * slide, or scaling ("Mag"). Each has its own duration, distance and delay, and both share a
 * motion curve and a fade curve. Play_In and Play_Out build the configured coroutine and run it on
 * the inherited Coroutiner with the same finisher pattern as Play. Awake also records each child's
 * original scale for SetScale and, when a template is set, copies its settings except the delays.
 * Slide and Magnification wait out the delay, then each frame evaluate both curves on normalized
 * time, clamp them to 0..1, and apply alpha plus position or scale.
 */
using UnityEngine;
using System.Collections;
using Common;

public class TownInstitutionAnime2 : TownInstitutionAnime
{
	[System.Serializable]
	public enum AnimeType
	{
		None = 0,
		Fade,
		Slide,
		Mag,
	}

	public enum SlideDirection
	{
		Left = 0,
		Right,
		Up,
		Down,
	}

	[SerializeField] AnimeType m_animeType_in = AnimeType.Slide;
	[SerializeField] SlideDirection m_dir_in = SlideDirection.Right;
	/// <summary>
	/// Seconds, accumulated from Time.deltaTime; zero or less jumps straight to the end state.
	/// </summary>
	[SerializeField] float m_time_in = 5;
	/// <summary>
	/// For Slide, the travel distance in local units; for Mag, the scale factor the children start
	/// from when coming in.
	/// </summary>
	[SerializeField] float m_distance_in = 128;
	[SerializeField] AnimeType m_animeType_out = AnimeType.Slide;
	[SerializeField] SlideDirection m_dir_out = SlideDirection.Left;
	[SerializeField] float m_time_out = 5;
	[SerializeField] float m_distance_out = 128;
	/// <summary>
	/// Evaluated at elapsed/duration from 0 to 1; the result is clamped to 0..1 before use.
	/// </summary>
	[SerializeField] AnimationCurve m_motionCurve;
	[SerializeField] AnimationCurve m_fade_curve;
	[SerializeField] float m_delay_in;
	[SerializeField] float m_delay_out;

	/// <summary>
	/// When assigned, its settings overwrite this object's in Awake.
	/// </summary>
	[SerializeField] TownInstitutionAnime2 m_template;

	Vector3[] m_scale_org = null;

	protected override void Awake()
	{
		base.Awake();

		if (m_children != null) {
			m_scale_org = new Vector3[m_children.Length];
			int no = 0;
			foreach(var child in m_children)
			{
				// Indexes match m_children order, which SetScale relies on.
				m_scale_org[no++] = child.transform.localScale;
			}
		}

		// m_delay_in and m_delay_out are not copied and keep this object's values.
		if (m_template != null) {
			m_animeType_in = m_template.m_animeType_in;
			m_dir_in = m_template.m_dir_in;
			m_motionCurve = m_template.m_motionCurve;
			m_fade_curve = m_template.m_fade_curve;
			m_animeType_out = m_template.m_animeType_out;
			m_dir_out = m_template.m_dir_out;
			m_time_in = m_template.m_time_in;
			m_distance_in = m_template.m_distance_in;
			m_time_out = m_template.m_time_out;
			m_distance_out = m_template.m_distance_out;
		}
	}

	public void Play_In(System.Action _finish = null)
	{
		m_is_playing = true;
		System.Action finisher = delegate() {
			m_is_playing = false;
			if (_finish!=null) {
				_finish();
			}
		};
		System.Collections.IEnumerator task = null;
		switch (m_animeType_in) {
		case AnimeType.Fade:
			// Fade uses the base class's fixed 0.25-second fade and ignores time, distance, delay
			// and curves.
			task = AnimeFadeIn(finisher);
			break;
		case AnimeType.Slide:
			task = Slide( true, m_time_in, m_distance_in, m_delay_in, m_dir_in, m_motionCurve, m_fade_curve, finisher );
			break;
		case AnimeType.Mag:
			task = Magnification( true, m_time_in, m_distance_in, m_delay_in, m_motionCurve, m_fade_curve, finisher );
			break;
		default:
			finisher();
			break;
		}
		if (task != null) {
			m_coroutiner.Start(task);
		}
	}

	public void Play_Out(System.Action _finish = null)
	{
		m_is_playing = true;
		System.Action finisher = delegate() {
			m_is_playing = false;
			if (_finish!=null) {
				_finish();
			}
		};
		System.Collections.IEnumerator task = null;
		switch (m_animeType_out) {
		case AnimeType.Fade:
			task = AnimeFadeOut(finisher);
			break;
		case AnimeType.Slide:
			task = Slide( false, m_time_out, m_distance_out, m_delay_out, m_dir_out, m_motionCurve, m_fade_curve, finisher );
			break;
		case AnimeType.Mag:
			task = Magnification( false, m_time_out, m_distance_out, m_delay_out, m_motionCurve, m_fade_curve, finisher );
			break;
		default:
			finisher();
			break;
		}
		if (task != null) {
			m_coroutiner.Start(task);
		}
	}

	protected void SetScale(Vector3 _scale)
	{
		if (m_children != null)
		{
			int no = 0;
			foreach(var child in m_children)
			{
				// Component-wise product; an original of (2,2,1) times (0.5,0.5,0.5) gives
				// (1,1,0.5).
				child.transform.localScale = Vector3.Scale(m_scale_org[no++],_scale);
			}
		}
	}
	IEnumerator Slide(bool _in, float _time, float _distance, float _delay, SlideDirection _dirtype, AnimationCurve _curve, AnimationCurve _fadecurve, System.Action _finish)
	{
		// Left is the fallback for an unlisted direction.
		Vector3 dir = Vector3.left;
		switch (_dirtype) {
		case SlideDirection.Left:
			dir = Vector3.left;
			break;
		case SlideDirection.Right:
			dir = Vector3.right;
			break;
		case SlideDirection.Up:
			dir = Vector3.up;
			break;
		case SlideDirection.Down:
			dir = Vector3.down;
			break;
		}

		// ディレイ
		if (_delay > 0) {
			float time = 0;
			while (time<_delay) {
				// The Min keeps time from overshooting, so the loop ends on the frame time reaches
				// the delay.
				time = Mathf.Min(time+Time.deltaTime, _delay);
				yield return null;
			}
		}

		float from = _in?0:1;
		float to = _in?1:0;
		// Slide-in starts opposite the direction and ends at base; Right with 128 starts 128 units
		// left of base. Slide-out goes from base to dir*distance.
		var src = _in ? -dir*_distance : Vector3.zero;
		var dst = _in ? Vector3.zero : dir*_distance;
		if (_time > 0) {
			float time = 0;
			while (time<_time) {
				// The clamp makes the last frame evaluate both curves at exactly 1.
				time = Mathf.Min(time+Time.deltaTime, _time);

				// At 2.5 of 5 seconds the curve is read at 0.5; a curve value of 1.3 is clamped to
				// 1, giving full `to` alpha.
				float fade = Mathf.Max(0, Mathf.Min(1, _fadecurve.Evaluate(time/_time) ));
				SetAlpha(Mathf.Lerp( from, to, fade ));

				float ratio = Mathf.Max(0, Mathf.Min(1, _curve.Evaluate(time/_time) ));
				SetPos( Vector3.Lerp(src,dst,ratio) );

				yield return null;
			}
		}else{
			// Zero duration applies the end alpha and position in one step, with no yield after
			// the delay.
			SetAlpha( to );
			SetPos( dst );
		}
		if (_finish != null) {
			_finish();
		}
	}

	IEnumerator Magnification(bool _in, float _time, float _distance, float _delay, AnimationCurve _curve, AnimationCurve _fadecurve, System.Action _finish)
	{
		// ディレイ
		if (_delay > 0) {
			float time = 0;
			while (time<_delay) {
				time = Mathf.Min(time+Time.deltaTime, _delay);
				yield return null;
			}
		}
		
		float from = _in?0:1;
		float to = _in?1:0;
		// Mag-in scales from _distance down to 1, so the default 128 starts children at 128 times
		// their original size; Mag-out grows from 1 to _distance.
		var src = _in ? _distance : 1;
		var dst = _in ? 1 : _distance;
		if (_time > 0) {
			float time = 0;
			while (time<_time) {
				time = Mathf.Min(time+Time.deltaTime, _time);

				float fade = Mathf.Max(0, Mathf.Min(1, _fadecurve.Evaluate(time/_time) ));
				SetAlpha(Mathf.Lerp( from, to, fade ));

				float ratio = Mathf.Max(0, Mathf.Min(1, _curve.Evaluate(time/_time) ));
				SetScale( new Vector3(1,1,1)*Mathf.Lerp(src,dst,ratio) );

				yield return null;
			}
		}else{
			SetAlpha( to );
			// Zero duration applies the final scale at once, with the same end state as the timed
			// path.
			SetScale( new Vector3(1,1,1)*dst );
		}

		if (_finish != null) {
			_finish();
		}
	}
}
