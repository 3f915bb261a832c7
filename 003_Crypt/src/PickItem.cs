/*
 * Animates a picked item's icon and its result captions on NGUI widgets. Either StartAnime
 * overload places a texture, or a freshly loaded icon sprite, at a start point and size.
 * AnimationGetEffect then moves it frame by frame along a Hermite curve to DefaultPos while
 * stepping its scale toward the default scale, and finally swaps the per-frame delegate to
 * UpdateFly so the icon bobs in place. PlayReminAnime flashes a loaded icon in three timed phases,
 * and PlayResultTelop slides and fades a success or failure caption. ResetAnime puts the texture
 * back, stops the bobbing and hides the object; every other entry point is a coroutine that
 * switches this object on first.
 */
using UnityEngine;
using System.Collections;

public class PickItem : MonoBehaviour {
	/// <summary>
	/// Frame count of the fly-in: the curve gets this many points and the scale gets this many
	/// equal steps.
	/// </summary>
	private const int EFFECT_FRAME = 10;

	public Vector3 DefaultPos {
		get { return m_icon_default_pos; }
		set {
			m_icon_default_pos = value;
		}
	}
	[SerializeField]
	private Vector3		m_icon_default_pos = Vector3.zero;
	[SerializeField]
	private Vector3		m_icon_default_scale = new Vector3(0, 0, 0);
	[SerializeField]
	private Texture m_icon_default_texture = null;
	[SerializeField]
	private KirakiraForNGUI		m_icon_kirakira = null;
	[SerializeField]
	private UILabelGradation	m_success_telop = null;
	[SerializeField]
	private UILabelGradation	m_faild_telop = null;
	[SerializeField]
	private TweenPosition		m_pos_anime = null;

	// アニメ変数
	private int m_nCntFrame = 0;
	private int m_nLimitFrame = EFFECT_FRAME;


	private Vector3	m_MoveScale;			// スケール
	private Vector3	m_PosN;					// 現在の座標

	private float m_fWave;		// サインカーブのアレ
	private UITexture	m_texture		= null;
	private UISprite	m_icon_sprite	= null;

	/// <summary>
	/// Object moved by UpdateFly; it is this object itself until a StartAnime call points it at the
	/// animated texture or sprite.
	/// </summary>
	private GameObject	m_fly_object	= null;
	private string		m_faild_text_id	= null;

	private Vector2[] m_CurvePos = null;

	private delegate void UPDATE_FUNC();
	/// <summary>
	/// Per-frame work run by Update; it does nothing until AnimationGetEffect sets it to UpdateFly,
	/// and ResetAnime puts the no-op back.
	/// </summary>
	private UPDATE_FUNC m_update_func = () => { return; };

	void Awake() {
		m_icon_sprite = GetComponentInChildren<UISprite>();
		if(m_success_telop) {
			m_success_telop.gameObject.SetActive(false);
		}
		if(m_faild_telop) {
			m_faild_telop.gameObject.SetActive(false);
		}
		m_fly_object = gameObject;
	}
	// Use this for initialization
	private void Start () {
	
	}
	
	// Update is called once per frame
	private void Update () {
		m_update_func();
	}


	private void UpdateFly() {
		m_fly_object.transform.localPosition = m_PosN + new Vector3(0, Mathf.Sin(m_fWave)*20, 0);
		// Advances the phase by PI/100 per 1/30 s of elapsed time, so one full bob of 2*PI takes
		// 200 such steps, about 6.7 s, whatever the frame rate; the 20 above is the bob height in
		// local units.
		m_fWave += Mathf.PI / 100.0f*(Time.deltaTime/(1/30.0f));
	}

	/// <summary>
	/// Samples a cubic Hermite curve from _s_pos to _e_pos with the given start and end tangents
	/// into (int)_divid points, using only x and y. t runs from 0 to 1 in steps of 1/(n-1), so the
	/// first point is exactly the start and the last is exactly the end; with _divid 10, t steps by
	/// 1/9. _divid must be at least 2 for that step to be finite.
	/// </summary>
	private Vector2[] CreateCurvePoint(Vector3 _s_pos, Vector3 _e_pos, Vector2 _s_vec, Vector2 _e_vec, float _divid) {
		Vector2[] array = new Vector2[(int)_divid];
		for(int nCnt=0;nCnt<(int)_divid;nCnt++) {
			float t = nCnt*(1.0f/((int)_divid-1));
			float t2 = t * t;
			float t3 = t * t * t;
			float ft0 = 2.0f * t3 - 3.0f * t2 + 1;
			float ft1 = t3 - 2.0f * t2 + t;
			float ft2 = -2.0f * t3 + 3.0f * t2;
			float ft3 = t3 - t2;
			array[nCnt] = new Vector2(_s_pos.x*ft0 + _s_vec.x*ft1 + _e_pos.x*ft2 + _e_vec.x*ft3, _s_pos.y*ft0 + _s_vec.y*ft1 + _e_pos.y*ft2 + _e_vec.y*ft3);
		}
		return array;
	}

	public IEnumerator StartAnime(Vector3 _s_pos, Vector3 _s_size, Texture _item_texture) {
		gameObject.SetActive(true);

		m_nLimitFrame = EFFECT_FRAME;
		m_PosN = m_icon_default_pos;
		var now_size = m_icon_default_scale;

		// Per-frame scale step; after m_nLimitFrame steps the size lands on the default scale. For
		// example, going from 0.5 to 1 over 10 frames adds 0.05 each frame.
		m_MoveScale = (now_size - _s_size) / m_nLimitFrame;

		gameObject.SetActive(true);
		m_texture = GetComponentInChildren<UITexture>();
		// Without a child UITexture there is nothing to animate, so the object is hidden and the
		// coroutine ends; a null _item_texture falls back to the default texture.
		if(m_texture != null) {
			m_texture.mainTexture = _item_texture == null ? (m_icon_default_texture) : _item_texture;
			m_texture.MakePixelPerfect();
			m_texture.gameObject.transform.localPosition = new Vector3(_s_pos.x, _s_pos.y);
			m_texture.gameObject.transform.localScale = _s_size;
		} else {
			gameObject.SetActive(false);
			yield break;
		}

		// A tangent of (0,200) at the start and (0,-200) at the end makes the path rise first and
		// then come down onto the default position.
		m_CurvePos = CreateCurvePoint(_s_pos, m_PosN, new Vector2(0,200), new Vector2(0, -200), m_nLimitFrame);
		m_nCntFrame = 0;
		yield return StartCoroutine(AnimationGetEffect(m_texture.gameObject));
		m_fly_object = m_texture.gameObject;

	}

	public IEnumerator StartAnime(Vector3 _s_pos, Vector3 _s_size, int _item_id) {
		gameObject.SetActive(true);
		m_nLimitFrame = EFFECT_FRAME;
		m_PosN = m_icon_default_pos;
		var now_size = m_icon_default_scale;

		m_MoveScale = (now_size - _s_size) / m_nLimitFrame;		// スケール

		// Waits until the icon for _item_id is loaded; CreateItemIconSprite replaces
		// m_icon_sprite, so the sprite is only read after this returns.
		yield return StartCoroutine(CreateItemIconSprite(_item_id));
		m_icon_sprite.gameObject.transform.localPosition = new Vector3(_s_pos.x, _s_pos.y);
		m_icon_sprite.gameObject.transform.localScale = _s_size;
		m_icon_sprite.gameObject.SetActive(true);

		m_CurvePos = CreateCurvePoint(_s_pos, m_PosN, new Vector2(0,200), new Vector2(0, -200), m_nLimitFrame);
		m_nCntFrame = 0;
		yield return StartCoroutine(AnimationGetEffect(m_icon_sprite.gameObject));
		m_fly_object = m_icon_sprite.gameObject;

	}



	/// <summary>
	/// Phase lengths in seconds shared by PlayReminAnime and PlayResultTelop; the defaults total
	/// 2.9 s.
	/// </summary>
	public class ReminAnimationTime {
		public float	appear_time	= 0.2f;
		public float	display_time = 2.5f;
		public float	disappear_time = 0.2f;
	}

	public IEnumerator PlayReminAnime(Vector3 _pos, Vector3 _size, int _item_id, ReminAnimationTime _anime_time) {
		gameObject.SetActive(true);
		// An id of -1 shows no icon: the object just stays active for 1.4 s and then hides.
		if (_item_id == -1) {
			yield return new WaitForSeconds(1.4f);
			gameObject.SetActive(false);
			yield break;
		}

		m_texture = GetComponentInChildren<UITexture>();
		// Hides the texture child so only the loaded sprite is seen.
		if (m_texture != null) {
			m_texture.gameObject.SetActive(false);
		}

		yield return StartCoroutine(CreateItemIconSprite(_item_id));
		m_nLimitFrame = EFFECT_FRAME;
		m_PosN = _pos;				// 現在の座標

		m_icon_sprite.gameObject.transform.localPosition = new Vector3(_pos.x, _pos.y);
		m_icon_sprite.gameObject.transform.localScale = _size;
		m_icon_sprite.gameObject.SetActive(true);

		yield return StartCoroutine(AnimationRemineEffect(m_icon_sprite, _anime_time.appear_time, _anime_time.display_time, _anime_time.disappear_time));

		gameObject.SetActive(false);
	}

	public IEnumerator	PlayResultTelop(Vector3 _pos, ReminAnimationTime _remine_time, bool _result, bool _point_break = false){
		gameObject.SetActive(true);
		m_texture = GetComponentInChildren<UITexture>();
		if (m_texture != null) {
			m_texture.gameObject.SetActive(false);
		}

		gameObject.transform.localPosition = new Vector3(_pos.x, _pos.y);

		UILabelGradation telop = null;
		if(_result) {
			telop = m_success_telop;
		} else {
			telop = m_faild_telop;
			var faild_menu = telop.GetComponent<MenuTextSetup>();
			// The caption's own text id is saved on the first failure only, so later calls can
			// switch between the point-break text and that saved one.
			if(m_faild_text_id == null) {
				m_faild_text_id = faild_menu.TextId;
				// Kept after its first fill, so the caption can be filled again below.
				faild_menu.IsAutoDelete = false;
			}
			faild_menu.TextId = _point_break ? "pick_point_break" : m_faild_text_id;
			faild_menu.UpdateText();
		}

		telop.gameObject.SetActive(true);
		telop.alpha = 1.0f;

		// Copies the slide settings from the m_pos_anime template onto the caption's own tween,
		// then restarts it forward from the beginning.
		var posAnime = telop.GetComponent<TweenPosition>();
		posAnime.from = m_pos_anime.from;
		posAnime.to = m_pos_anime.to;
		posAnime.method = m_pos_anime.method;
		posAnime.duration = m_pos_anime.duration;
		posAnime.animationCurve = m_pos_anime.animationCurve;
		posAnime.Reset();
		posAnime.Play(true);

		yield return new WaitForSeconds(_remine_time.appear_time);
		yield return new WaitForSeconds(_remine_time.display_time);
		float time_cnt = 0;
		// Linear fade over disappear_time; for example, 0.2 s at 30 fps takes about 6 to 7 frames.
		// The last step can push alpha slightly below zero, and a zero time skips the fade.
		while(time_cnt < _remine_time.disappear_time) {
			time_cnt += Time.deltaTime;
			telop.alpha = 1.0f - time_cnt / _remine_time.disappear_time;
			yield return null;
		}

		gameObject.SetActive(false);
	}



	// エフェクトのアニメーション
	private IEnumerator AnimationGetEffect(GameObject _sprite) {
		// Counts frames, not seconds, so the flight's duration varies with frame rate; each frame
		// takes the next curve point and adds one scale step.
		while (m_nCntFrame < m_nLimitFrame){
			_sprite.transform.localPosition = new Vector3(m_CurvePos[m_nCntFrame].x, m_CurvePos[m_nCntFrame].y);
			_sprite.transform.localScale = _sprite.transform.localScale + m_MoveScale;
			m_nCntFrame++;
			yield return null;
		}
		// エフェクトアニメ中にアニメが終わることがあるので対策
		m_update_func = UpdateFly;
	}


	/// <summary>
	/// Alpha flickers between 0.75 and 0.4 each frame while appearing, holds at 0.75 while shown,
	/// and flickers between 0.75 and 0.2 while disappearing. nCnt keeps counting across phases so
	/// the flicker parity carries over, and the last alpha set stays on the widget; the caller
	/// hides the whole object afterwards.
	/// </summary>
	private IEnumerator AnimationRemineEffect(UIWidget _widget, float _appear_time, float _show_time, float _disapper_time) {
		UIWidget texture = _widget;
		texture.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		float time_count = 0;
		float flush_alpha = 0.75f;
		int nCnt=0;
		while(time_count < _appear_time) {
			time_count += Time.deltaTime;
			flush_alpha = nCnt % 2 == 0 ? (0.75f) : (0.4f);
			texture.color = new Color(1.0f, 1.0f, 1.0f, flush_alpha);
			yield return null;
			nCnt++;
		}
		time_count = 0;
		while (time_count < _show_time) {
			time_count += Time.deltaTime;
			texture.color = new Color(1.0f, 1.0f, 1.0f, 0.75f);
			yield return null;
			nCnt++;
		}
		time_count = 0;
		flush_alpha = 0.75f;
		while (time_count < _disapper_time) {
			time_count += Time.deltaTime;
			flush_alpha = nCnt % 2 == 0 ? (0.75f) : (0.2f);
			texture.color = new Color(1.0f, 1.0f, 1.0f, flush_alpha);
			yield return null;
			nCnt++;
		}
	}

	/// <summary>
	/// Returns the texture to its default texture, position and scale, removes any TweenScale on
	/// this object, stops the bobbing and hides the object.
	/// </summary>
	public void ResetAnime() {
		m_CurvePos = null;
		if(m_texture) {
			m_texture.mainTexture = m_icon_default_texture;
			m_texture.transform.localPosition = m_icon_default_pos;
			m_texture.transform.localScale = m_icon_default_scale;
		}
		TweenScale t_anime = gameObject.GetComponent<TweenScale>();
		if(t_anime != null) {
			DestroyImmediate(t_anime);
		}
		m_update_func = () => { return; };
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Destroys the previous icon sprite so only one exists, requests the item's texture, creates
	/// the NGUI sprite under this object, and waits each frame until the texture merge reports
	/// Usable, with no timeout. The sparkle settings are then copied field by field from the
	/// m_icon_kirakira template, adding the component if the new sprite lacks it, and
	/// UpdateParameter applies them.
	/// </summary>
	private IEnumerator CreateItemIconSprite(int _item_id) {
		if (m_icon_sprite != null) {
			DestroyImmediate(m_icon_sprite.gameObject);
		}
		IconManager.SetUIAtlasShader("lv5Common/Texture Color Alpha Kirakira For NGUI");
		TexMergeCtx ctx = IconManager.LoadRequestTextureFromItem((uint)_item_id);
		m_icon_sprite = IconManager.CreateRequestNGUIObject(ctx, "ItemIcon", gameObject, Vector3.zero, true);
		while (ctx.status != TextureMergeSystem.Status.Usable) {
			yield return null;
		}
		// 表示サイズがズレるバグ対策
		m_icon_sprite.MakePixelPerfect();
		m_icon_sprite.gameObject.layer = LayerMask.NameToLayer("GUI");
		KirakiraForNGUI kirakira = m_icon_sprite.GetComponent<KirakiraForNGUI>();
		if (kirakira == null) {
			kirakira = m_icon_sprite.gameObject.AddComponent<KirakiraForNGUI>();
		}
		kirakira.m_anim_curve = m_icon_kirakira.m_anim_curve;
		kirakira.m_enable = m_icon_kirakira.m_enable;
		kirakira.m_fade_out_interval = m_icon_kirakira.m_fade_out_interval;
		kirakira.m_fade_power = m_icon_kirakira.m_fade_power;
		kirakira.m_fade_speed = m_icon_kirakira.m_fade_speed;
		kirakira.m_interval = m_icon_kirakira.m_interval;
		kirakira.m_kira_color = m_icon_kirakira.m_kira_color;
		kirakira.m_kira_speed = m_icon_kirakira.m_kira_speed;
		kirakira.m_kira_start_interval = m_icon_kirakira.m_kira_start_interval;
		kirakira.m_kira_tex = m_icon_kirakira.m_kira_tex;
		kirakira.m_rotation_deg = m_icon_kirakira.m_rotation_deg;
		kirakira.UpdateParameter();
	}
}
