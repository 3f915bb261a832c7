/*
 * Plays short fade and slide animations on an NGUI object. Awake records the starting local
 * position, the panel, the widget and all child widgets. Play picks a 0.25-second coroutine for
 * the requested type and starts it on a Coroutiner, which Update advances once per frame only
 * while m_is_playing is true. Alpha goes through SetAlpha, either to every child widget or to the
 * object's own panel and widget. Position goes through SetPos as an offset from the recorded base.
 */
using UnityEngine;
using System.Collections;
using Common;

public class TownInstitutionAnime : MonoBehaviour
{
	[System.Serializable]
	public enum AnimeType
	{
		None = 0,
		FadeIn,
		FadeOut,
		SlideIn,
		SlideOut,
	}

	/// <summary>
	/// When true, SetAlpha writes only to the child widgets; otherwise it writes to this object's
	/// own panel and widget.
	/// </summary>
	[SerializeField] protected bool m_IsAlphaSetIsChildren;	//子供もアルファ設定するか

	protected UIPanel m_panel = null;
	protected UIWidget m_widget = null;
	protected UIWidget[] m_children = null;
	protected bool m_is_playing = false;
	public bool IsPlaying{
		get{ return m_is_playing; }
	}
	public bool IsAlphaSetIsChildren {
		get {
			return m_IsAlphaSetIsChildren;
		}
	}

	protected Coroutiner m_coroutiner = new Coroutiner();
	/// <summary>
	/// Origin for SetPos offsets, taken once in Awake; slides end at or start from this position,
	/// not the current one.
	/// </summary>
	protected Vector3 m_base_pos = Vector3.zero;

	/// <summary>
	/// 開始
	/// </summary>
	protected virtual void Awake()
	{
		m_base_pos = gameObject.transform.localPosition;
		m_panel = gameObject.GetComponent<UIPanel>();
		m_widget = gameObject.GetComponent<UIWidget>();
		// Passing true includes inactive children, and GetComponentsInChildren also includes this
		// object's own widget.
		m_children = gameObject.GetComponentsInChildren<UIWidget>(true);
	}

	protected void Update()
	{
		// Once a finisher clears the flag, the coroutine is no longer stepped.
		if (m_is_playing) {
			m_coroutiner.MoveNext();
		}
	}

	public virtual void Play(AnimeType _type, System.Action _finish = null)
	{
		m_is_playing = true;
		// Clears the playing flag before calling the caller's callback, so the callback sees
		// IsPlaying false.
		System.Action finisher = delegate() {
			m_is_playing = false;
			if (_finish!=null) {
				_finish();
			}
		};
		System.Collections.IEnumerator task = null;
		switch (_type) {
		case AnimeType.FadeIn:
			task = AnimeFadeIn(finisher);
			break;
		case AnimeType.FadeOut:
			task = AnimeFadeOut(finisher);
			break;
		case AnimeType.SlideIn:
			task = AnimeSlideIn(finisher);
			break;
		case AnimeType.SlideOut:
			task = AnimeSlideOut(finisher);
			break;
		default:
			// None and unlisted types finish at once, and the callback runs before Play returns.
			finisher();
			break;
		}
		if (task != null) {
			m_coroutiner.Start(task);
		}
	}

	protected void SetAlpha(float _alpha)
	{
		if (m_IsAlphaSetIsChildren)
		{
			if (m_children != null)
			{
				foreach(var child in m_children)
				{
					child.alpha = _alpha;
				}
			}
		}else{
			if (m_panel != null)
			{
				m_panel.alpha = _alpha;
			}
			if (m_widget != null)
			{
				m_widget.alpha = _alpha;
			}
		}
	}
	protected void SetPos(Vector3 _pos)
	{
		// The offset is added to the Awake position; a base of (10,0,0) with offset (64,0) gives
		// (74,0,0).
		gameObject.transform.localPosition = m_base_pos + _pos;
	}


	protected IEnumerator AnimeFadeIn(System.Action _finish)
	{
		return Common.Enumerator.TimeAnimation((p,r)=>{
			SetAlpha( Mathf.Lerp(0,1,r) );
		}, null, 0.25f, 0, (p)=>{
			if (_finish != null) {
				_finish();
			}
		});
	}

	protected IEnumerator AnimeFadeOut(System.Action _finish)
	{
		return Common.Enumerator.TimeAnimation((p,r)=>{
			SetAlpha( Mathf.Lerp(1,0,r) );
		}, null, 0.25f, 0, (p)=>{
			if (_finish != null) {
				_finish();
			}
		});
	}
	
	protected IEnumerator AnimeSlideIn(System.Action _finish)
	{
		return Common.Enumerator.TimeAnimation((p,r)=>{
			SetAlpha( Mathf.Lerp(0,1,r) );	
			// Mathf.Lerp clamps r to 0..1. At r 0.5 the object sits 32 units right of base at half
			// alpha.
			SetPos( Vector3.Lerp(new Vector3(64,0),Vector3.zero,r) );	
		}, null, 0.25f, 0, (p)=>{
			if (_finish != null) {
				_finish();
			}
		});
	}
	
	protected IEnumerator AnimeSlideOut(System.Action _finish)
	{
		return Common.Enumerator.TimeAnimation((p,r)=>{
			SetAlpha( Mathf.Lerp(1,0,r) );	
			SetPos( Vector3.Lerp(Vector3.zero,new Vector3(64,0),r) );
		}, null, 0.25f, 0, (p)=>{
			if (_finish != null) {
				_finish();
			}
		});
	}
}
