// Stand-in for iTween: the hashtable calls move, scale, rotate, shake, colour or give values over the
// engine's Time.deltaTime, one iTween component per tween on the target, and send their oncomplete
// message at the end; Stop, Pause and Resume act on all tweens of an object.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		/// <summary>
		/// Only these ease types exist here; iTween has more, such as spring and punch.
		/// </summary>
		linear, easeInQuad, easeOutQuad, easeInOutQuad, easeOutCubic, easeOutQuart, easeInOutQuart,
		easeInExpo, easeInSine, easeOutSine, easeInOutSine, easeInOutCirc, easeInBounce, easeOutBounce,
		easeInBack, easeOutBack,
	}

	public enum LoopType { none, loop, pingPong }

	/// <summary>Seconds one run takes; may be changed while the tween runs.</summary>
	public float time = 1f;

	float m_delay;
	string m_kind;
	Hashtable m_args;
	bool m_from;
	bool m_started;
	bool m_paused;
	bool m_ended;
	bool m_reverse;
	float m_elapsed;
	EaseType m_ease;
	LoopType m_loop;
	bool m_local;
	Vector3[] m_points;
	Color m_color_from, m_color_to;
	float m_value_from, m_value_to;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", false); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, "move", true); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", false); }
	public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, "scale", true); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", false); }
	public static void RotateFrom(GameObject target, Hashtable args) { Launch(target, args, "rotate", true); }
	public static void ColorTo(GameObject target, Hashtable args) { Launch(target, args, "color", false); }
	public static void ColorFrom(GameObject target, Hashtable args) { Launch(target, args, "color", true); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", false); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake", false); }

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>()) tween.End();
	}

	public static void Pause(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>()) tween.m_paused = true;
	}

	public static void Resume(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>()) tween.m_paused = false;
	}

	static void Launch(GameObject target, Hashtable args, string kind, bool from)
	{
		Hashtable lower = new Hashtable();
		foreach (DictionaryEntry e in args) lower[((string)e.Key).ToLowerInvariant()] = e.Value;
		// A new tween of a kind takes over from the ones of that kind already on the object, so a
		// From with time 0 leaves its value for the To that follows it.
		foreach (iTween old in target.GetComponents<iTween>())
		{
			if (old.m_kind == kind) old.End();
		}
		iTween tween = target.AddComponent<iTween>();
		tween.m_kind = kind;
		tween.m_args = lower;
		tween.m_from = from;
		// A speed argument is never read, unlike iTween, which works out the run's time from it;
		// here only time sets the length of a run.
		tween.time = lower.Contains("time") ? Convert.ToSingle(lower["time"]) : 1f;
		tween.m_delay = lower.Contains("delay") ? Convert.ToSingle(lower["delay"]) : 0f;
		// Only an EaseType value is taken, and a missing one gives linear, unlike iTween, which
		// also takes the name as a string and defaults to easeOutExpo; a string here fails the
		// cast, and looptype below is cast the same way.
		tween.m_ease = lower.Contains("easetype") ? (EaseType)lower["easetype"] : EaseType.linear;
		tween.m_loop = lower.Contains("looptype") ? (LoopType)lower["looptype"] : LoopType.none;
		tween.m_local = lower.Contains("islocal") && (bool)lower["islocal"];
		if (from || tween.m_delay <= 0f) tween.Begin();
	}

	/// <summary>Removes the tween; it does nothing more in the frames before the engine takes it away.</summary>
	void End()
	{
		m_ended = true;
		Destroy(this);
	}

	T Arg<T>(string key, T fallback) { return m_args.Contains(key) ? (T)m_args[key] : fallback; }

	Vector3 WithAxes(Vector3 v)
	{
		if (m_args.Contains("x")) v.x = Convert.ToSingle(m_args["x"]);
		if (m_args.Contains("y")) v.y = Convert.ToSingle(m_args["y"]);
		if (m_args.Contains("z")) v.z = Convert.ToSingle(m_args["z"]);
		return v;
	}

	Vector3 CurrentVector()
	{
		switch (m_kind)
		{
		case "scale": return transform.localScale;
		case "rotate": return m_local ? transform.localEulerAngles : transform.eulerAngles;
		default: return m_local ? transform.localPosition : transform.position;
		}
	}

	void SetVector(Vector3 v)
	{
		switch (m_kind)
		{
		case "scale": transform.localScale = v; break;
		case "rotate": if (m_local) transform.localEulerAngles = v; else transform.eulerAngles = v; break;
		default: if (m_local) transform.localPosition = v; else transform.position = v; break;
		}
	}

	Renderer ColorRenderer() { return GetComponent<Renderer>(); }

	/// <summary>Takes the start and end values; a From tween sets the given value at once and goes back.</summary>
	void Begin()
	{
		m_started = true;
		switch (m_kind)
		{
		case "value":
			m_value_from = Convert.ToSingle(m_args["from"]);
			m_value_to = Convert.ToSingle(m_args["to"]);
			return;
		case "color":
			Renderer r = ColorRenderer();
			Color now = r != null ? r.material.color : Color.white;
			Color given = Arg("color", now);
			m_color_from = m_from ? given : now;
			m_color_to = m_from ? now : given;
			return;
		case "shake":
			Vector3 origin = CurrentVector();
			m_points = new Vector3[] { origin, Arg("amount", Vector3.zero) };
			return;
		}
		Vector3 current = CurrentVector();
		Vector3 end = WithAxes(Arg(m_kind == "scale" ? "scale" : (m_kind == "rotate" ? "rotation" : "position"), current));
		if (m_kind == "move" && m_args.Contains("path"))
		{
			Vector3[] path = (Vector3[])m_args["path"];
			bool to_path = Arg("movetopath", true);
			m_points = new Vector3[path.Length + (to_path ? 1 : 0)];
			if (to_path) m_points[0] = current;
			path.CopyTo(m_points, to_path ? 1 : 0);
		}
		else if (m_kind == "rotate")
		{
			// Each angle turns the short way round to its target.
			Vector3 to = new Vector3(current.x + Mathf.DeltaAngle(current.x, end.x), current.y + Mathf.DeltaAngle(current.y, end.y), current.z + Mathf.DeltaAngle(current.z, end.z));
			m_points = m_from ? new Vector3[] { end, current } : new Vector3[] { current, to };
		}
		else
		{
			m_points = m_from ? new Vector3[] { end, current } : new Vector3[] { current, end };
		}
		if (m_from) Apply(0f);
	}

	void Apply(float t)
	{
		switch (m_kind)
		{
		case "value":
			Send("onupdate", m_value_from + (m_value_to - m_value_from) * t);
			return;
		case "color":
			Renderer r = ColorRenderer();
			Color c = new Color(m_color_from.r + (m_color_to.r - m_color_from.r) * t, m_color_from.g + (m_color_to.g - m_color_from.g) * t,
				m_color_from.b + (m_color_to.b - m_color_from.b) * t, m_color_from.a + (m_color_to.a - m_color_from.a) * t);
			if (r != null) r.material.color = c;
			break;
		case "shake":
			Vector3 amount = m_points[1] * (1f - t);
			SetVector(t >= 1f ? m_points[0] : m_points[0] + new Vector3(UnityEngine.Random.Range(-amount.x, amount.x),
				UnityEngine.Random.Range(-amount.y, amount.y), UnityEngine.Random.Range(-amount.z, amount.z)));
			break;
		default:
			// Equal shares of the run for each leg of the path; eased values past 0..1 carry on the end legs.
			int legs = m_points.Length - 1;
			if (legs <= 0) { SetVector(m_points[0]); break; }
			int leg = Mathf.Clamp((int)Mathf.Floor(t * legs), 0, legs - 1);
			SetVector(Vector3.LerpUnclamped(m_points[leg], m_points[leg + 1], t * legs - leg));
			break;
		}
		if (m_args.Contains("onupdate")) Send("onupdate", Arg<object>("onupdateparams", null));
	}

	void Send(string callback, object value)
	{
		if (!m_args.Contains(callback)) return;
		GameObject target = Arg(callback + "target", gameObject);
		if (target != null) target.SendMessage((string)m_args[callback], value, SendMessageOptions.DontRequireReceiver);
	}

	void Update()
	{
		if (m_paused || m_ended) return;
		if (!m_started)
		{
			m_delay -= Time.deltaTime;
			if (m_delay > 0f) return;
			Begin();
		}
		m_elapsed += Time.deltaTime;
		float run = time > 0f ? Mathf.Clamp01(m_elapsed / time) : 1f;
		Apply(Ease(m_ease, m_reverse ? 1f - run : run));
		if (run < 1f) return;
		if (m_loop == LoopType.none)
		{
			End();
			Send("oncomplete", Arg<object>("oncompleteparams", null));
			return;
		}
		if (m_loop == LoopType.pingPong) m_reverse = !m_reverse;
		m_elapsed = 0f;
	}

	static float Ease(EaseType ease, float t)
	{
		const float s = 1.70158f;
		switch (ease)
		{
		case EaseType.easeInQuad: return t * t;
		case EaseType.easeOutQuad: return t * (2f - t);
		case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
		case EaseType.easeOutCubic: return 1f + (t - 1f) * (t - 1f) * (t - 1f);
		case EaseType.easeOutQuart: return 1f - Mathf.Pow(1f - t, 4f);
		case EaseType.easeInOutQuart: return t < 0.5f ? 8f * Mathf.Pow(t, 4f) : 1f - 8f * Mathf.Pow(1f - t, 4f);
		case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
		case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
		case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
		case EaseType.easeInOutSine: return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
		case EaseType.easeInOutCirc: return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (1f + Mathf.Sqrt(1f - 4f * (1f - t) * (1f - t))) / 2f;
		case EaseType.easeInBounce: return 1f - Bounce(1f - t);
		case EaseType.easeOutBounce: return Bounce(t);
		case EaseType.easeInBack: return t * t * ((s + 1f) * t - s);
		case EaseType.easeOutBack: return 1f + (t - 1f) * (t - 1f) * ((s + 1f) * (t - 1f) + s);
		default: return t;
		}
	}

	static float Bounce(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
