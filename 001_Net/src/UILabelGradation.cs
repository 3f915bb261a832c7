/*
 * Draws an NGUI label whose glyphs shade from a bottom color to a top color, with an optional drop
 * shadow, eight-way outline, or both. OnFill prints the tag-replaced text, multiplies each glyph
 * quad's colors by the gradient, then runs one ApplyShadow call per effect pass. Each pass turns
 * the range it gets into an effect layer and appends a fresh copy of the text for the next pass.
 * The setters call MarkAsChangedLite so the geometry is rebuilt.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Label Gradation")]
public class UILabelGradation : UILabel {

	/// <summary> エフェクトスタイル </summary>
	public enum EffectGradation {
		/// <summary>
		/// effectStyle stores these in the base Effect field by numeric value, so the order of the
		/// members matters.
		/// </summary>
		None,
		Shadow,
		Outline,
		ShadowOutline,
	}

	/// <summary>
	/// Passed to font.Print; set in OnStart when the font material's shader name contains
	/// "Premultiplied".
	/// </summary>
	bool m_premultiply = false;
	/// <summary>
	/// OnFill folds the panel alpha into these and multiplies them into the glyph vertex colors, so
	/// white leaves the glyph color as printed.
	/// </summary>
	[HideInInspector][SerializeField] Color m_TopColor = Color.white;
	[HideInInspector][SerializeField] Color m_BottomColor = Color.white;								/// <summary> シャドウのカラー </summary>
	[HideInInspector][SerializeField] Color m_shadow_color = Color.black;								/// <summary> 外側のシャドウの距離 </summary>
	/// <summary>
	/// Used instead of effectDistance for the shadow only in ShadowOutline mode; plain Shadow uses
	/// effectColor * color and effectDistance.
	/// </summary>
	[HideInInspector][SerializeField]	Vector2 m_effect_distance_shadow = Vector2.zero;
	public EffectGradation effectStyle{	//!< プロパティ　エフェクトスタイル
		get{ return (EffectGradation)base.effectStyle; }
		set{
			if( base.effectStyle != (Effect)value ){
				base.effectStyle = (Effect)value;
			}
		}
	}
	public Vector2 effectDistanceShadow {	//!< プロパティ　外側のシャドウの距離
		get { return m_effect_distance_shadow; }
		set {
			if( m_effect_distance_shadow != value ){
				m_effect_distance_shadow = value;
				MarkAsChangedLite();
			}
		}
	}
	public Color TopColor {	//!< プロパティ　ラベルのトップカラー
		get{ return m_TopColor; }
		set{
			m_TopColor = value;
			MarkAsChangedLite();
		}
	}
	public Color BottomColor {	//!< プロパティ　ラベルのボトムカラー
		get{ return m_BottomColor; }
		set{
			m_BottomColor = value;
			MarkAsChangedLite();
		}
	}
	public Color ShadowColor {	//!< プロパティ　シャドウのカラー
		get{ return m_shadow_color; }
		set{
			m_shadow_color = value;
			MarkAsChangedLite();
		}
	}

	protected override void OnStart () {
		base.OnStart();
		m_premultiply = (font != null && font.material != null && font.material.shader.name.Contains("Premultiplied"));
	}

	/// <summary> シャドウを適応する </summary>
	/// <param name="verts">自分の???</param>
	/// <param name="uvs">自分の???</param>
	/// <param name="cols">自分の???</param>
	/// <param name="start">適応する先</param>
	/// <param name="end">適応するサイズ</param>
	/// <param name="x">横のオフセット</param>
	/// <param name="y">縦のオフセット</param>
	/// <param name="_color">シャドウの色</param>
	void ApplyShadow (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols, Int32 start, Int32 end, Single x, Single y, Color _color){
		// Each vertex in [start, end) is copied to the end of the lists, then the original is
		// moved by (x, y) and recolored. Example: with text at 0..39, one call leaves the effect
		// layer at 0..39, drawn first, and the text at 40..79.
		var _col = _color;
		// The effect fades with the label alpha and the panel alpha.
		_col.a *= alpha * mPanel.alpha;
		var _c = font.premultipliedAlpha ? NGUITools.ApplyPMA(_col) : _col;

		for (int i = start; i < end; ++i){
			verts.Add(verts.buffer[i]);
			uvs.Add(uvs.buffer[i]);
			cols.Add(cols[i]);

			Vector3 pos = verts.buffer[i];
			pos.x += x;
			pos.y += y;
			verts.buffer[i] = pos;

			cols.buffer[i] = _c;
		}
	}

	public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols) {
		if (font == null) return;

		MakePositionPerfect();

		var _pivot = pivot;

		// Only vertices from this index on belong to this label; the effect passes start here.
		int offset = verts.size;
		var _text = processedText;
		// The replaced text is printed without being written back into the text property.
		_text = ReplaceTag(_text);

		Color _top = m_TopColor;
		_top.a *= mPanel.alpha;
		Color _bottom = m_BottomColor;
		_bottom.a *= mPanel.alpha;

		if (font.premultipliedAlpha){ _top = NGUITools.ApplyPMA(_top); _bottom = NGUITools.ApplyPMA(_bottom); }

		// Left pivots print left-aligned with width 0; the others pass the label width in font
		// units, relativeSize.x times font.size rounded.
		if (_pivot == UIWidget.Pivot.Left || _pivot == UIWidget.Pivot.TopLeft || _pivot == UIWidget.Pivot.BottomLeft){
			font.Print( _text, color, verts, uvs, cols, supportEncoding, symbolStyle, UIFont.Alignment.Left, 0, m_premultiply, mPanel );
		}else if (_pivot == UIWidget.Pivot.Right || _pivot == UIWidget.Pivot.TopRight || _pivot == UIWidget.Pivot.BottomRight){
			font.Print( _text, color, verts, uvs, cols, supportEncoding, symbolStyle, UIFont.Alignment.Right, Mathf.RoundToInt(relativeSize.x * font.size), m_premultiply, mPanel );
		}else{
			font.Print( _text, color, verts, uvs, cols, supportEncoding, symbolStyle, UIFont.Alignment.Center, Mathf.RoundToInt(relativeSize.x * font.size), m_premultiply, mPanel );
		}

		// アルファを毎回計算するんじゃなくて、ここでまとめて計算する
		var _cols_size = cols.size;
		// One quad per glyph: the first two colors of each group of four take the bottom color and
		// the last two the top color, and the quad interpolates between them.
		for( var i = 0; i < _cols_size; i += 4 ) {
			cols[i] *= _bottom;
			cols[i+1] *= _bottom;
			cols[i+2] *= _top;
			cols[i+3] *= _top;
		}

		var _effect_style = effectStyle;
		if( _effect_style != EffectGradation.None ) {
			var _scale = cachedTransform.localScale;
			// A zero scale would divide by zero below; the text stays printed without effects.
			if( _scale.x == 0f || _scale.y == 0f ) return;

			var _verts_size = verts.size;

			// Distances are per unit of scale: effectDistance (2, 2) on a transform scaled (20,
			// 20) gives offsets of (0.1, 0.1).
			Vector2 _v = new Vector2( effectDistance.x / _scale.x, effectDistance.y / _scale.y );
			Color _effect_color = effectColor * color;
		
			// シャドウ適応
			if( _effect_style == EffectGradation.Shadow || _effect_style == EffectGradation.ShadowOutline ) {
				Color _col = _effect_color;
				Vector2 _vs = _v;
				// In ShadowOutline the shadow takes its own color and distance, leaving
				// effectColor and effectDistance to the outline.
				if( _effect_style == EffectGradation.ShadowOutline ) {
					_col = m_shadow_color;
					_vs = new Vector2( effectDistanceShadow.x / _scale.x, effectDistanceShadow.y / _scale.y );
				}
				ApplyShadow( verts, uvs, cols, offset, _verts_size, _vs.x, -_vs.y, _col );
			}

			// アウトライン適応
			if( _effect_style == EffectGradation.Outline || _effect_style == EffectGradation.ShadowOutline ) {
				if( _effect_style == EffectGradation.ShadowOutline ) {
					// After the shadow pass the text copy sits at [old size, current size), so the
					// outline works on that copy and the shadow stays behind it.
					offset = _verts_size;
					_verts_size = verts.size;
				}

				// Each pass shifts the current copy into an outline layer and moves offset to the
				// copy it appended. These four use the full distance along each axis.
				ApplyShadow( verts, uvs, cols, offset, _verts_size, 0f, -_v.y, _effect_color );	offset = _verts_size;	_verts_size = verts.size;
				ApplyShadow( verts, uvs, cols, offset, _verts_size, 0f, _v.y, _effect_color );		offset = _verts_size;	_verts_size = verts.size;
				ApplyShadow( verts, uvs, cols, offset, _verts_size, -_v.x, 0f, _effect_color );	offset = _verts_size;	_verts_size = verts.size;
				ApplyShadow( verts, uvs, cols, offset, _verts_size, _v.x, 0f, _effect_color );		offset = _verts_size;	_verts_size = verts.size;
				
				// Diagonals use half the distance, (0.1, 0.1) becoming (0.05, 0.05). The last
				// copy, with gradient colors, is drawn on top; Outline adds eight times the text's
				// vertices and ShadowOutline nine times.
				_v *= 0.5f;

				ApplyShadow( verts, uvs, cols, offset, _verts_size, _v.x, -_v.y, _effect_color );	offset = _verts_size;	_verts_size = verts.size;
				ApplyShadow( verts, uvs, cols, offset, _verts_size, -_v.x, _v.y, _effect_color );	offset = _verts_size;	_verts_size = verts.size;
				ApplyShadow( verts, uvs, cols, offset, _verts_size, _v.x, _v.y, _effect_color );	offset = _verts_size;	_verts_size = verts.size;
				ApplyShadow( verts, uvs, cols, offset, _verts_size, -_v.x, -_v.y, _effect_color );	offset = _verts_size;	_verts_size = verts.size;
			}
		}
		return;
	}
}
