/*
 * Controls one tile of the puzzle grid as a per-frame state machine driven by m_state, which the
 * puzzle manager sets through SetDelete, Reset and the public fields. Setup must run first,
 * because it fetches the sprite and tween components that Update and the other methods use and
 * fixes the tile's grid slot. A deletion runs DELETE_RSV, then DELETING, then either DELETED or
 * GEN_BOMB and back to FREE, and along the way it reports score, material, bomb and cross effects
 * to the manager. FILL and SHUFFLE drop the tile at a growing speed, while the static CopyInfo and
 * SwapInfo move a tile's look and type between two panels.
 */
using UnityEngine;
using System.Collections;
using System;

public class PuzzlePanel : MonoBehaviour 
{

	private PuzzleManager m_puzzle_mngr = null;
	private UISprite m_sprite;
	private TweenColor m_tween_color;
	private TweenPosition m_tween_pos;
	private TweenScale m_tween_scl;
	private PuzzleEffectDisappear m_disappear_effect;
	public int m_index { get; private set; }
	public Vector2 m_base_pos { get; private set; }
	public Vector2 m_pos;
	public float m_vel;
	public Vector3 m_base_scl { get; private set; }
	/// <summary>
	/// Color row into SPRITE_NAME. A value of -1 means the slot holds no tile, and the sprite name
	/// is then left as it is.
	/// </summary>
	public sbyte m_clr_type;
	public PuzzleManager.FNC m_fnc_type;
	public sbyte[] m_next { get; private set; }
	public PuzzleManager.PNL_STATE m_state;
	/// <summary>
	/// Countdown in seconds shared by the timed states: the delete delay, the disappear time, the
	/// bomb growth time and the explode fade.
	/// </summary>
	public float m_time { get; private set; }
	public int m_score_on_del;

	/// <summary>
	/// Type values saved when a deletion starts. m_clr_type and m_fnc_type are cleared at that
	/// point, but DELETING and GEN_BOMB still need the old values.
	/// </summary>
	private sbyte m_clr_type_old;
	private PuzzleManager.FNC m_fnc_type_old;

	/// <summary>
	/// Set by SetDelete. When true, the deleted tile comes back as a bomb of its old color instead
	/// of staying DELETED.
	/// </summary>
	public bool m_rsv_bonus { get; private set; }
	/// <summary>
	/// Sprite names indexed [color, function]. It must be filled before any panel with a
	/// non-negative color updates or is deleted.
	/// </summary>
	public static string[,] SPRITE_NAME = null;
	/// <summary>
	/// Y one row gap above the top row's center, which sits at (PANEL_NUM_H - 1) * PANEL_GAP_H +
	/// PANEL_OFS_H. Falling tiles are invisible at or above this height.
	/// </summary>
	public static int PANEL_APPEAR_Y = PuzzleManager.PANEL_NUM_H * PuzzleManager.PANEL_GAP_H + PuzzleManager.PANEL_OFS_H;

	// アトラス
	public UIAtlas m_atlas
	{
		get { return m_sprite.atlas; }
		private set { }
	}
	public string m_sprite_name
	{
		get { return m_sprite.spriteName; }
		private set { }
	}
		
	/// <summary>
	/// Puts the panel in an empty FREE state before Setup. The components are not fetched yet, so
	/// nothing visual is touched here.
	/// </summary>
	public void Awake()
	{
		m_base_pos = Vector2.zero;
		m_pos = Vector2.zero;
		m_clr_type = -1;
		m_fnc_type = PuzzleManager.FNC.NORMAL;
		m_next = new sbyte[4];
		m_next[0] = -1;
		m_next[1] = -1;
		m_next[2] = -1;
		m_next[3] = -1;
		m_time = 0.0f;
		m_state = PuzzleManager.PNL_STATE.FREE;
		m_rsv_bonus = false;
	}

	/// <summary>
	/// Binds the panel to its manager and grid slot. It must run before Update, since Update, Reset
	/// and the effect calls use the components and manager stored here.
	/// </summary>
	public void Setup(int _idx, PuzzleManager _state, GameObject _parent, PuzzleEffectDisappear _disappear_effect, UIAtlas _atlas)
	{
		m_index = _idx;
		m_puzzle_mngr = _state;
		m_sprite = GetComponent<UISprite>();
		m_tween_color = GetComponent<TweenColor>();
		m_tween_pos = GetComponent<TweenPosition>();
		m_tween_scl = GetComponent<TweenScale>();
		// Column is index mod PANEL_NUM_W and row is index / PANEL_NUM_W, flipped so row 0 is
		// highest. For example, index PANEL_NUM_W + 1 gives column 1 and y = (PANEL_NUM_H - 2) *
		// PANEL_GAP_H + PANEL_OFS_H.
		m_base_pos = new Vector2(
			m_index % PuzzleManager.PANEL_NUM_W * PuzzleManager.PANEL_GAP_W + PuzzleManager.PANEL_OFS_W,
			(PuzzleManager.PANEL_NUM_H - (m_index / PuzzleManager.PANEL_NUM_W + 1)) * PuzzleManager.PANEL_GAP_H + PuzzleManager.PANEL_OFS_H);	// パネル中央座標(左下原点)
		m_pos = m_base_pos;
		gameObject.name = "Panel" + _idx.ToString("00");
		transform.parent = _parent.transform;
		m_sprite.MakePixelPerfect();
		transform.localPosition = new Vector3(m_base_pos.x, m_base_pos.y, 0.0f);
		m_disappear_effect = _disappear_effect;

		m_sprite.atlas = _atlas;
	}

	/// <summary>
	/// Turns the tile into a material with a fixed sprite. The FNC.MATERIAL checks in Update keep
	/// that sprite from being replaced from SPRITE_NAME.
	/// </summary>
	public void SetAsMaterial(UIAtlas _atlas, string _sprite_name)
	{
		m_sprite.atlas = _atlas;
		m_sprite.spriteName = _sprite_name;
		m_clr_type = (sbyte)PuzzleManager.PANEL_CLR_EXT;
		m_fnc_type = PuzzleManager.FNC.MATERIAL;
	}
	
	public void Update()
	{
		switch( m_state )
		{
		case PuzzleManager.PNL_STATE.FREE:
			// Rebuilds the sprite name every frame from color and function, so changes made by
			// CopyInfo, SwapInfo or the manager show at once.
			if( m_clr_type >= 0 && m_fnc_type != PuzzleManager.FNC.MATERIAL )
			{
				m_sprite.spriteName = SPRITE_NAME[m_clr_type, (int)m_fnc_type];
			}
			m_sprite.MakePixelPerfect();
			transform.localPosition = m_pos;
			// The color tween runs only on bomb tiles and is stopped for every other function.
			m_tween_color.enabled = (m_fnc_type == PuzzleManager.FNC.BOMB) ? true : false;
			// ランダムでパネルをジャンプさせる
			if (!m_tween_pos.enabled && m_clr_type != PuzzleManager.PANEL_CLR_EXT && UnityEngine.Random.Range(0.0f, 100.0f) < 0.1f) {
				m_tween_pos.from = m_base_pos;
				m_tween_pos.to = m_base_pos + Vector2.up * 5.0f;
				m_tween_pos.enabled = true;
				m_tween_pos.Reset();
				m_tween_pos.Play(true);
				m_tween_scl.enabled = true;
				m_tween_scl.Reset();
				m_tween_scl.Play(true);
			}
			break;
		case PuzzleManager.PNL_STATE.SWAP:
			if( m_clr_type >= 0 && m_fnc_type != PuzzleManager.FNC.MATERIAL )
			{
				m_sprite.spriteName = SPRITE_NAME[m_clr_type, (int)m_fnc_type];
			}
			m_sprite.MakePixelPerfect();
			transform.localPosition = m_pos;
			// Stops any idle hop so it does not fight the position written from m_pos during the
			// swap.
			m_tween_pos.enabled = false;
			m_tween_scl.enabled = false;
			break;
		case PuzzleManager.PNL_STATE.DELETE_RSV:
			// Waits out the delay given to SetDelete, then fires the score and disappear effects
			// once and clears the tile.
			m_time -= Time.deltaTime;
			if( m_time < 0.0f )
			{
				if( m_score_on_del > 0 )
				{
					PuzzleManager.SCORE_INFO score_inf;
					score_inf.m_pos = m_pos;
					score_inf.m_score = m_score_on_del;
					// Cleared before the effect is created, so the score is not shown twice.
					m_score_on_del = 0;
					m_puzzle_mngr.CreateScoreEffect(score_inf);
				}
				if( m_fnc_type == PuzzleManager.FNC.MATERIAL )
				{
					m_puzzle_mngr.CreateMaterialEffect(m_index);
				}
				else if( m_clr_type >= 0 )
				{
					m_disappear_effect.Action(SPRITE_NAME[m_clr_type, (int)m_fnc_type], m_clr_type);
				}
				m_clr_type_old = m_clr_type;
				m_fnc_type_old = m_fnc_type;
				m_clr_type = -1;
				m_fnc_type = PuzzleManager.FNC.NORMAL;
				// The next countdown covers both disappear phases.
				m_time = PuzzleManager.TIME_DISAPPEAR_PRE + PuzzleManager.TIME_DISAPPEAR_PST;
				m_state = PuzzleManager.PNL_STATE.DELETING;
			}
			break;
		case PuzzleManager.PNL_STATE.DELETING:
			m_tween_color.enabled = false;
			// Keeps the tile fully transparent while the disappear effect plays in its place.
			Color now_color = Color.white;
			now_color.a = 0.0f;
			m_sprite.color = now_color;
			m_time -= Time.deltaTime;
			if( m_time < 0.0f )
			{
				// Uses the saved function because m_fnc_type was reset to NORMAL when the deletion
				// began. BOMB and CROSS trigger their area effects only now, after the disappear
				// time.
				switch( m_fnc_type_old )
				{
				case PuzzleManager.FNC.BOMB:
					m_puzzle_mngr.CreateBonusEffect(m_index);
					break;
				case PuzzleManager.FNC.CROSS:
					m_puzzle_mngr.CreateCrossEffect(m_index);
					break;
				}
				if( m_rsv_bonus )
				{
					// Rebuilds the tile as a bomb of its old color, starting at 1% scale. GEN_BOMB
					// then grows it back to m_base_scl.
					m_state = PuzzleManager.PNL_STATE.GEN_BOMB;
					m_clr_type = m_clr_type_old;
					m_fnc_type = PuzzleManager.FNC.BOMB;
					m_sprite.spriteName = SPRITE_NAME[m_clr_type, (int)m_fnc_type];
					m_sprite.MakePixelPerfect();
					m_base_scl = transform.localScale;
					transform.localScale = Vector3.one * 0.01f;
					m_sprite.color = Color.white;
					m_time = PuzzleManager.TIME_GENERATE_BOMB;
					m_puzzle_mngr.MoveHierarchy(gameObject, true);
				}
				else
				{
					m_state = PuzzleManager.PNL_STATE.DELETED;
				}
				// Called on both branches, once per finished deletion.
				m_puzzle_mngr.Reserve_MakingAction(PuzzleMakingBase.MAKING_STATE.NORMAL);
			}
			break;
		case PuzzleManager.PNL_STATE.DELETED:
			// An empty slot holds no speed, so a later FILL starts from rest.
			m_vel = 0.0f;
			break;
		case PuzzleManager.PNL_STATE.FILL:
			// Speed grows linearly while the drop per frame is speed squared times deltaTime, so
			// the fall speeds up sharply. On passing the base y, the tile snaps to it and becomes
			// FREE.
			m_vel += PuzzleManager.ACC_FILL * Time.deltaTime;
			m_pos.y -= m_vel * m_vel * Time.deltaTime;
			if( m_base_pos.y > m_pos.y )
			{
				m_puzzle_mngr.MoveHierarchy(gameObject, false);
				m_vel = 0.0f;
				m_pos.y = m_base_pos.y;
				m_state = PuzzleManager.PNL_STATE.FREE;
			}
			transform.localPosition = m_pos;
			// Fade-in while falling: alpha is 0 at or above PANEL_APPEAR_Y and rises linearly to 1
			// over one row gap below it. Halfway through that gap gives 0.5.
			float alpha = 1.0f;
			if(m_pos.y >= PANEL_APPEAR_Y){
				alpha = 0.0f;
			}else if(m_pos.y >= PANEL_APPEAR_Y - PuzzleManager.PANEL_GAP_H){
				alpha = (PANEL_APPEAR_Y - m_pos.y) / PuzzleManager.PANEL_GAP_H;
			}
			Color tmp_color = m_sprite.color;
			tmp_color.a = alpha;
			m_sprite.color = tmp_color;
			if( m_clr_type >= 0 && m_fnc_type != PuzzleManager.FNC.MATERIAL )
			{
				m_sprite.spriteName = SPRITE_NAME[m_clr_type, (int)m_fnc_type];
			}
			m_sprite.MakePixelPerfect();
			m_tween_pos.enabled = false;
			m_tween_scl.enabled = false;
			break;
		case PuzzleManager.PNL_STATE.SHUFFLE:
			// Same fall as FILL but with no stop at the base position. The panel keeps dropping
			// until another state is set.
			m_vel += PuzzleManager.ACC_FILL * Time.deltaTime;
			m_pos.y -= m_vel * m_vel * Time.deltaTime;
			transform.localPosition = m_pos;
			break;
		case PuzzleManager.PNL_STATE.GEN_BOMB:
			m_time -= Time.deltaTime;
			// Progress from 0 to 1 through the bomb growth, clamped to at least 0.01. The scale
			// factor e*(4 - 3e) overshoots and then settles: e = 0.5 gives 1.25, e = 2/3 peaks at
			// about 1.33, and e = 1 gives exactly 1.
			float excess = 1.0f - m_time / PuzzleManager.TIME_GENERATE_BOMB;
			excess = Math.Max(0.01f, Math.Min(1.0f, excess));
			float n_bound = excess * (-3.0f * excess + 4.0f);
			transform.localScale = m_base_scl * n_bound;
			if( m_time < 0.0f )
			{
				m_puzzle_mngr.MoveHierarchy(gameObject, false);
				m_state = PuzzleManager.PNL_STATE.FREE;
			}
			break;
		case PuzzleManager.PNL_STATE.EXPLODE:
			// The fade starts only after Explode sets m_time to 0.2, because the -1 it sets at its
			// start leaves the tile unchanged until then. Alpha then runs from 0.2 / 0.3, about
			// 0.67, down to 0 over 0.2 seconds.
			if (m_time > 0.0f)
			{
				m_time = Mathf.Max (0f, m_time - Time.deltaTime);
				m_sprite.alpha = m_time / 0.3f;
			}
			break;
		}
	}

	/// <summary>
	/// Coroutine that waits 0.3 s, shakes lightly for 0.2 s and then harder for 1 s. After that it
	/// fades the tile while pushing it 200 local units straight away from _center over 0.5 s.
	/// </summary>
	public IEnumerator Explode(Vector3 _center)
	{
		m_tween_color.enabled = false;
		m_time = -1.0f;
		m_state = PuzzleManager.PNL_STATE.EXPLODE;

		yield return new WaitForSeconds(0.3f);

		iTween.ShakePosition(gameObject, iTween.Hash("amount", new Vector3(0.01f, 0.01f, 0), "time", 0.2f));

		yield return new WaitForSeconds(0.2f);

		iTween.ShakePosition(gameObject, iTween.Hash("amount", new Vector3(0.02f, 0.02f, 0), "time", 1f));

		yield return new WaitForSeconds(1f);

		m_time = 0.2f;

		// Only x and y of the direction are kept, so the tile moves in its plane and keeps its z.
		Vector2 dir = (transform.localPosition - _center).normalized * 200.0f;

		Vector3 dest = transform.localPosition;

		dest.x += dir.x;
		dest.y += dir.y;

		iTween.MoveTo(gameObject, iTween.Hash (
			"position", dest,
			"time", 0.5f,
			"islocal", true,
			"easeType", iTween.EaseType.easeOutQuart
		));

		yield return null;
	}
	
	/// <summary>
	/// Forwards press and release on the tile to the manager with this panel's index.
	/// </summary>
	public void OnPress(bool isDown)
	{
		if(isDown){
			m_puzzle_mngr.OnTouchPanelEnter(m_index);
		}else{
			m_puzzle_mngr.OnTouchPanelEnd(m_index);
		}
	}

	/// <summary>
	/// Ends a hop by restoring pixel-perfect size and turning both tweens off. The checks let it
	/// run even when Setup has not yet fetched the components.
	/// </summary>
	public void OnPopEnd()
	{
		if( m_sprite )
		{
			m_sprite.MakePixelPerfect();
		}
		if( m_tween_pos )
		{
			m_tween_pos.enabled = false;
		}
		if( m_tween_scl )
		{
			m_tween_scl.enabled = false;
		}
	}

	/// <summary>
	/// Returns the panel to an empty FREE tile at its base position, with white color and the given
	/// atlas, and clears its timers, bonus flag, score and saved types.
	/// </summary>
	public void Reset(UIAtlas _atlas)
	{
		m_next[0] = -1;
		m_next[1] = -1;
		m_next[2] = -1;
		m_next[3] = -1;
		m_time = 0.0f;
		m_rsv_bonus = false;
		m_pos = m_base_pos;
		m_vel = 0.0f;
		m_clr_type = -1;
		m_fnc_type = PuzzleManager.FNC.NORMAL;
		m_state = PuzzleManager.PNL_STATE.FREE;
		m_score_on_del = 0;
		m_clr_type_old = -1;
		m_fnc_type_old = PuzzleManager.FNC.NORMAL;
		ResetColor();
		SetAtlas(_atlas);
	}

	/// <summary>
	/// Starts the deletion sequence. Update waits _time seconds in DELETE_RSV before the tile
	/// disappears.
	/// </summary>
	public void SetDelete(float _time, bool _is_bonus)
	{
		m_time = _time;
		m_state = PuzzleManager.PNL_STATE.DELETE_RSV;
		m_rsv_bonus = _is_bonus;
	}

	public void SetAlpha(float _alpha)
	{
		Color now_color = m_sprite.color;
		now_color.a = _alpha;
		m_sprite.color = now_color;
	}

	public void ResetColor()
	{
		m_tween_color.enabled = false;
		m_sprite.color = Color.white;
	}

	public void SetAtlas(UIAtlas _atlas)
	{
		m_sprite.atlas = _atlas;
	}

	public void SetMaterialStar(int _src_idx)
	{
		m_puzzle_mngr.SetMaterialStar(m_index, _src_idx);
	}

	/// <summary>
	/// Copies type, position and look from one panel to another and asks the manager to set the
	/// material star on the destination using the source index. The source panel is not cleared.
	/// </summary>
	public static void CopyInfo(PuzzlePanel _dst_panel, PuzzlePanel _src_panel)
	{
		_dst_panel.m_clr_type = _src_panel.m_clr_type;
		_dst_panel.m_fnc_type = _src_panel.m_fnc_type;
		_dst_panel.m_pos = _src_panel.m_pos;
		_dst_panel.m_sprite.color = _src_panel.m_sprite.color;
		_dst_panel.m_sprite.atlas = _src_panel.m_sprite.atlas;
		_dst_panel.m_sprite.spriteName = _src_panel.m_sprite.spriteName;
		_dst_panel.m_tween_color.enabled = _src_panel.m_tween_color.enabled;
		_dst_panel.SetMaterialStar(_src_panel.m_index);
	}

	/// <summary>
	/// Exchanges type, position and look between two panels. State, timers and the position and
	/// scale tweens are not swapped.
	/// </summary>
	public static void SwapInfo(PuzzlePanel _panel0, PuzzlePanel _panel1)
	{
		sbyte swap_i;
		PuzzleManager.FNC swap_fnc;
		Vector2 swap_vec;
		Color swap_col;
		UIAtlas swap_atl;
		string swap_str;
		bool swap_b;

		swap_i = _panel0.m_clr_type;
		_panel0.m_clr_type = _panel1.m_clr_type;
		_panel1.m_clr_type = swap_i;
		swap_fnc = _panel0.m_fnc_type;
		_panel0.m_fnc_type = _panel1.m_fnc_type;
		_panel1.m_fnc_type = swap_fnc;
		swap_vec = _panel0.m_pos;
		_panel0.m_pos = _panel1.m_pos;
		_panel1.m_pos = swap_vec;
		swap_col = _panel0.m_sprite.color;
		_panel0.m_sprite.color = _panel1.m_sprite.color;
		_panel1.m_sprite.color = swap_col;
		swap_atl = _panel0.m_sprite.atlas;
		_panel0.m_sprite.atlas = _panel1.m_sprite.atlas;
		_panel1.m_sprite.atlas = swap_atl;
		swap_str = _panel0.m_sprite.spriteName;
		_panel0.m_sprite.spriteName = _panel1.m_sprite.spriteName;
		_panel1.m_sprite.spriteName = swap_str;
		swap_b = _panel0.m_tween_color.enabled;
		_panel0.m_tween_color.enabled = _panel1.m_tween_color.enabled;
		_panel1.m_tween_color.enabled = swap_b;

		// A child Animation is taken as the material star. When only one panel has one, the star
		// is set on the other panel using the first panel's index. When both or neither have one,
		// nothing is moved.
		Animation m0_star_anim = _panel0.GetComponentInChildren<Animation>();
		Animation m1_star_anim = _panel1.GetComponentInChildren<Animation>();

		if (m0_star_anim && !m1_star_anim)
		{
			_panel1.SetMaterialStar(_panel0.m_index);
		}
		else if (!m0_star_anim && m1_star_anim)
		{
			_panel0.SetMaterialStar(_panel1.m_index);
		}
	}
}
