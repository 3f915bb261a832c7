/*
 * Builds and shows one event icon in a row. Setup places the icon by its handle index, gives it an
 * atlas, a sprite and a size from a TypeSet, and records whether it is cleared. ShowIcon then
 * turns on the icon sprite and, for a cleared icon, the check sprite, optionally fading and
 * scaling each in with tweens. Setup has to run before ShowIcon, because ShowIcon reads the clear
 * flag that Setup sets.
 */
using UnityEngine;

public class DungeonEventIcon : MonoBehaviour
{

	[SerializeField]
	UISprite m_icon_sprite;
	[SerializeField]
	UISprite m_check_sprite;
	bool     m_is_clear;

	/// <summary>
	/// Icons are spaced along X by LOCAL_POS_OFS times the handle index. For example, idx 2 gives
	/// (64 + 140, -179, 0) = (204, -179, 0).
	/// </summary>
	public    readonly Vector3 LOCAL_POS_BASE = new Vector3( 64.0f, -179.0f, 0);
	public    readonly Vector3 LOCAL_POS_OFS  = new Vector3( 70.0f,    0.0f, 0);

	[System.Serializable]
	private class AnimationParam
	{
		public AnimationCurve curve;
		public float          duration          = 0.2f;
		/// <summary>
		/// The scale tween starts at the object's current scale times this rate. With scale (1,1,1)
		/// and rate 0.5, it grows from (0.5,0.5,0.5) to (1,1,1).
		/// </summary>
		public float          scale_begin_rate  = 0.5f;
	}
	[SerializeField]
	AnimationParam m_anime_param = new AnimationParam();

	public DungeonEventIconRoot.IconType Type { get; private set; }
	public DungeonEventIconRoot.Handle   Handle { get; private set; }
	public bool IsClear { get { return m_is_clear; } }

	public void Setup(DungeonEventIconRoot.Handle _handle, DungeonEventIconRoot.TypeSet _typeset, DungeonEventIconRoot.CreateInfo _info) {
		Handle				     = _handle;
		Type                     = _info.type;

		transform.localPosition  = LOCAL_POS_BASE + LOCAL_POS_OFS * Handle.idx;
		transform.localScale     = Vector3.one;

		m_icon_sprite.atlas      = _typeset.atlas;
		// sprite_idx has to fall inside the TypeSet's sprite array.
		m_icon_sprite.spriteName = _typeset.sprite[_info.sprite_idx];

		// The TypeSet size scales the sprite child, not this icon's root.
		m_icon_sprite.transform.localScale = new Vector3(_typeset.size.x, _typeset.size.y, 1);

		m_is_clear               = _info.is_clear;
	}

	public void ShowIcon(float _delay = 0, bool _play_anime = false, bool _check_anime = false) {
		// A cleared icon appears at once, without animation. Its check sprite starts one animation
		// duration later, so with delay 0.2 and duration 0.2 the check begins at 0.4.
		_Show(m_icon_sprite.gameObject, _delay, _play_anime && !m_is_clear);
		if(m_is_clear) {
			// Only cleared icons show the check sprite, and its animation also depends on
			// _check_anime.
			_Show(m_check_sprite.gameObject, _delay + m_anime_param.duration, _check_anime);
		}
	}



	// ---------------------------------------------------------------- private methods
	void _Show(GameObject _obj, float _delay = 0, bool _play_anime = false) {
		_obj.SetActive(true);
		// Without animation the object is just activated at its current alpha and scale.
		if(!_play_anime) {
			return;
		}

		TweenAlpha ta = GameManager.AddComponentNoDuplication<TweenAlpha>(_obj);
		ta.enabled                         = true;
		ta.method                          = UITweener.Method.Linear;
		ta.duration                        = m_anime_param.duration;
		ta.delay                           = _delay;
		ta.from                            = 0.0f;
		ta.to                              = 1.0f;
		// When the tween finishes it disables itself, so it does not keep running.
		ta.onFinished                      = delegate(UITweener x) {
			ta.enabled = false;
		};
		// Reset before Play restarts the tween from its start values, even if it played before.
		ta.Reset();
		ta.Play(true);
		TweenScale ts = GameManager.AddComponentNoDuplication<TweenScale>(_obj);
		ts.enabled								= true;
		ts.animationCurve		  				= m_anime_param.curve;
		ts.duration						        = m_anime_param.duration;
		ts.delay							    = _delay;
		ts.from                                 = _obj.transform.localScale * m_anime_param.scale_begin_rate;
		ts.to                                   = _obj.transform.localScale;
		ts.onFinished                			= delegate(UITweener x) {
			ts.enabled							= false;
		};
		ts.Reset();
		ts.Play(true);
	}

}
