/*
 * 
 * 横並びの二つ以上のアトラスのスプライトに対応したもの
 * Sliced と Simple にのみ対応しています。（Filled はやり方がまだ良く分からないので未対応です）
 * 
 * 注意;
 * ひとつ目に指定するアトラスは必ずUnityEditor内のUIAtlasで指定してください。
 * 
 */

using UnityEngine;

[AddComponentMenu("NGUI/UI/Sprite Multi Atlas")]
[ExecuteInEditMode]
public class UISpriteMultiAtlas : UISprite {
	/// <summary>
	/// Atlas of the tiled layer; when null, UpdateSprite falls back to the first atlas.
	/// </summary>
	[UnityEngine.HideInInspector][SerializeField] private UIAtlas m_atlas_2nd;
	[UnityEngine.HideInInspector][SerializeField] private string	m_sprite_name_2nd;
	[UnityEngine.HideInInspector][SerializeField] private Type2 m_type_2nd = Type2.Tiled;
	/// <summary>
	/// Resolved from m_sprite_name_2nd by UpdateSprite; while null, both fills draw nothing.
	/// </summary>
	UIAtlas.Sprite m_sprite_2nd;
	/// <summary>
	/// Second UV set built in OnFill, one entry per vertex in the same order as verts.
	/// </summary>
	BetterList<Vector2> m_uv2 = new BetterList<Vector2>();
	
	/// <summary> 二つ目のアトラス </summary>
	public UIAtlas Atlas2nd {
		get { return m_atlas_2nd; }
		// Setting the second atlas or sprite name re-resolves the sprite and rebinds the texture.
		set { m_atlas_2nd = value; UpdateSprite(); }
	}

	public string SpriteName2nd {
		get { return m_sprite_name_2nd; }
		set { m_sprite_name_2nd = value; UpdateSprite(); }
	}
	
	public enum Type1 { Simple, Sliced }
	public enum Type2 { Tiled }

	public Type1 Type1st{
		// Converted to and from the base sprite type by numeric value; OnFill draws only the
		// values that match Simple and Sliced.
		get { return (Type1)type; }
		set { type=(UISprite.Type)value; }
	}
	
	public Type2 Type2nd{
		get { return m_type_2nd; }
		set { m_type_2nd=value; }
	}

	#region UIWidget専用処理

	void Awake () {
		// Redirects the buffer write so the second UV channel built in OnFill goes out with the
		// mesh.
		WriteToBuffersDelg = WriteToBuffers_MultiTexture;
		UpdateSprite();
	}

	void UpdateSprite() {
		if( m_atlas_2nd == null ) {
			m_atlas_2nd = atlas;
		}
		if( m_atlas_2nd ) {
			m_sprite_2nd = m_atlas_2nd.GetSprite( m_sprite_name_2nd );
		}
		var tex_2nd = m_atlas_2nd != null ? m_atlas_2nd.texture : null;
		var _sprite_mat = atlas != null ? atlas.spriteMaterial : null;
		// The second texture is set as _LapTex on the first atlas's sprite material; with no first
		// atlas or material nothing is bound.
		if( _sprite_mat ) {
			_sprite_mat.SetTexture("_LapTex",tex_2nd );
		}

		MarkAsChangedLite ();
	}

	public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols) {
		// m_uv2 is rebuilt each fill so it stays aligned with the vertices added in this call. Any
		// other type adds no geometry.
		m_uv2.Clear();
		switch (Type1st) {
		case Type1.Simple:	SimpleFill (verts, uvs, cols); break;
		case Type1.Sliced:	SlicedFill (verts, uvs, cols); break;
		}
	}

	/// <summary> Simple の処理 </summary>
	private void SimpleFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols){
		// Needs m_atlas_2nd and m_sprite_2nd; like SlicedFill, nothing is drawn when either is
		// missing.
		if (m_atlas_2nd == null || m_sprite_2nd == null) return;
		Texture mainTex = material.mainTexture;
		Texture mainTex_2nd = m_atlas_2nd.texture;
		
		if (mainTex == null || mainTex_2nd == null) return;
		
		// The first sprite's outer rect is brought into pixels when the atlas stores texture
		// coordinates, then divided by the texture size below to give UVs.
		Rect _rect_r = mOuter;			// 0.0f - 1.0f
		if (atlas.coordinates == UIAtlas.Coordinates.TexCoords) _rect_r = NGUIMath.ConvertToPixels(_rect_r, mainTex.width, mainTex.height, true);

		Rect _rect_2nd = m_sprite_2nd.inner;	// Pixel
		if (m_atlas_2nd.coordinates == UIAtlas.Coordinates.TexCoords) _rect_2nd = NGUIMath.ConvertToPixels( _rect_2nd, mainTex_2nd.width, mainTex_2nd.height, true );
		
		Vector2 scale = cachedTransform.localScale;
		float pixel_size = atlas.pixelSize;
		// One tile of the second sprite in the widget's 0..1 space: inner size in pixels divided
		// by scale, times pixelSize. Example: 32 pixels wide, scale 128, pixelSize 1 gives tile_w
		// 0.25, four tiles across.
		float tile_w = Mathf.Abs (_rect_2nd.width  / scale.x) * pixel_size;
		float tile_h = Mathf.Abs (_rect_2nd.height / scale.y) * pixel_size;
		
		// Tiles are kept at least 0.01 in size, which caps the grid near 100 by 100 quads.
		if (tile_w < 0.01f || tile_h < 0.01f) {
			Debug.LogWarning ("The tiled sprite (" + NGUITools.GetHierarchy(gameObject) + ") is too small.\nConsider using a bigger one.");
			tile_w = 0.01f;
			tile_h = 0.01f;
		}

		// The first sprite is stretched once over the whole widget while the second repeats.
		Vector2 _rate1st = new Vector2 (_rect_r.xMin / mainTex.width, _rect_r.yMin / mainTex.height);
		Vector2 _scale1st = new Vector2 (_rect_r.xMax / mainTex.width, _rect_r.yMax / mainTex.height);
		Vector2 _range = _scale1st - _rate1st;
		
		Vector2 _rate2nd = new Vector2 (_rect_2nd.xMin / mainTex_2nd.width, _rect_2nd.yMin / mainTex_2nd.height);
		Vector2 _scale2nd = new Vector2 (_rect_2nd.xMax / mainTex_2nd.width, _rect_2nd.yMax / mainTex_2nd.height);
		// Far UV corner of the second sprite for the current tile; shortened only for the clipped
		// last column and row.
		Vector2 _uv2 = _scale2nd;
		
		// Widget color with the panel alpha, premultiplied when the first atlas uses premultiplied
		// alpha.
		Color col = color;
		col.a *= mPanel.alpha;
		Color colf = (atlas.premultipliedAlpha) ? NGUITools.ApplyPMA(col) : col;
		
		// Fill the buffers with quads and uvs
		for (float y = 0f; y < 1f; ) {
			float _x = 0f;
			_uv2.x = _scale2nd.x;	// 2nd座標を初期化（ x 行毎 ）
			
			float _y = y + tile_h;
			if( _y > 1f ) {
				// A row past the edge is cut at 1 and its second-texture V by the same fraction.
				// Example: y 0.9 with tile_h 0.3 keeps (1 - 0.9) / 0.3, one third of the V range.
				_uv2.y = _rate2nd.y + (_scale2nd.y - _rate2nd.y) * (1f-y)/(_y-y);
				_y = 1f;
			}

			for (; _x < 1f; ) {
				float _x_tmp = _x + tile_w;
				// Columns are cut the same way; _uv2.x is reset to the full width at the start of
				// each row.
				if (_x_tmp > 1f) { _uv2.x = _rate2nd.x + (_scale2nd.x-_rate2nd.x) * (1f-_x)/(_x_tmp-_x); _x_tmp = 1f; }
				
				// Quads are written right-top, right-bottom, left-bottom, left-top with y negated
				// so rows run downward; the UVs, second UVs and colors follow this order.
				verts.Add (new Vector3 (_x_tmp, -y));			// 右上
				verts.Add (new Vector3 (_x_tmp, -_y));			// 右下
				verts.Add (new Vector3 (  _x, -_y));			// 左下
				verts.Add (new Vector3 (  _x, -y ));			// 左上
				
				Vector2 left_bottom = _rate1st + new Vector2 ( _range.x * _x, _range.y * y );		// Texture ( 左下 )
				Vector2 right_top	= _rate1st + new Vector2 ( _range.x * _x_tmp, _range.y * _y );	// Texture ( 右上 )
				
				// V is flipped with 1 - v in both UV sets.
				uvs.Add (new Vector2 (right_top.x, 1f - left_bottom.y));	// 右上
				uvs.Add (new Vector2 (right_top.x, 1f - right_top.y));		// 右下
				uvs.Add (new Vector2 (left_bottom.x, 1f - right_top.y));	// 左下
				uvs.Add (new Vector2 (left_bottom.x, 1f - left_bottom.y));	// 左上
				
				m_uv2.Add (new Vector2 (_uv2.x, 1f - _rate2nd.y));				// 右上
				m_uv2.Add (new Vector2 (_uv2.x, 1f - _uv2.y));					// 右下
				m_uv2.Add (new Vector2 (_rate2nd.x, 1f - _uv2.y));				// 左下
				m_uv2.Add (new Vector2 (_rate2nd.x, 1f - _rate2nd.y));			// 左上
				
				cols.Add (colf);
				cols.Add (colf);
				cols.Add (colf);
				cols.Add (colf);
				
				_x += tile_w;
			}
			y += tile_h;
		}
	}

	protected void SlicedFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols) {
		if (m_atlas_2nd == null || m_sprite_2nd == null || m_atlas_2nd.texture == null) return;
		
		// If there are no borders, just call the standard Fill function
		if (mOuterUV == mInnerUV) {
			SimpleFill (verts, uvs, cols);
			return;
		}
		
		// Retain a rectangle
		Vector2[] v = new Vector2[4];
		Vector2[] u = new Vector2[4];
		Texture tex = mainTexture;
		
		// v holds the four x and four y break points of the 3 by 3 grid, x running 0..1 and y
		// 0..-1; these defaults stay when there is no texture.
		v[0] = Vector2.zero;
		v[1] = Vector2.zero;
		v[2] = new Vector2(1f,-1f);
		v[3] = new Vector2(1f,-1f);

		 if (tex != null) {
			float pixelSize = atlas.pixelSize;

			// UV border widths times pixelSize; borderRight comes from the xMin side and
			// borderLeft from the xMax side, and for an inner rect inside the outer one the y
			// borders come out zero or negative, pointing down.
			float borderRightP = (mInnerUV.xMin - mOuterUV.xMin) * pixelSize;	// pixelspace
			float borderLeftP = (mOuterUV.xMax - mInnerUV.xMax) * pixelSize;
			float borderBottomP = (mInnerUV.yMax - mOuterUV.yMax) * pixelSize;
			float borderTopP = (mOuterUV.yMin - mInnerUV.yMin) * pixelSize;

			Vector3 scale = cachedTransform.localScale;
			// 0.0f以下を0.0fにする
			scale.x = Mathf.Max (0f, scale.x);
			scale.y = Mathf.Max (0f, scale.y);

			// 画像サイズ(texturespace)に移行するためのスケール
			Vector2 _pixelTo_Texture_scale = new Vector2( scale.x / tex.width, scale.y / tex.height );

			// Dividing by scale over texture size turns UV distance into a fraction of the widget:
			// 0.0625 UV on a 256-pixel texture is 16 pixels, which on a widget scaled 64 is 0.25.
			Vector2 borderRight = new Vector2 (borderRightP / _pixelTo_Texture_scale.x, borderBottomP / _pixelTo_Texture_scale.y );
			Vector2 borderLeft = new Vector2 ( borderLeftP / _pixelTo_Texture_scale.x, borderTopP / _pixelTo_Texture_scale.y );
			
			var _pivot = pivot;
			// With a right pivot, borders wider than the widget push the grid left so its right
			// edge stays at 1; otherwise it starts at 0 and the borders keep full size. Example:
			// borders 0.25 and 0.25 give x breaks 0, 0.25, 0.75, 1.
			if (_pivot == UIWidget.Pivot.Right || _pivot == UIWidget.Pivot.TopRight || _pivot == UIWidget.Pivot.BottomRight) {
				v[0].x = Mathf.Min (0f, 1f - (borderLeft.x + borderRight.x));
				v[1].x = v[0].x + borderRight.x;
				v[2].x = v[0].x + Mathf.Max (borderRight.x, 1f - borderLeft.x);
				v[3].x = v[0].x + Mathf.Max (borderRight.x + borderLeft.x, 1f);
			} else {
				v[1].x = borderRight.x;
				v[2].x = Mathf.Max (borderRight.x, 1f - borderLeft.x);
				v[3].x = Mathf.Max (borderRight.x + borderLeft.x, 1f);
			}

			// The y breaks mirror this downward, bottom pivots keeping the bottom edge at -1.
			if (_pivot == UIWidget.Pivot.Bottom || _pivot == UIWidget.Pivot.BottomLeft || _pivot == UIWidget.Pivot.BottomRight) {
				v[0].y = Mathf.Max (0f, -1f - (borderLeft.y + borderRight.y));
				v[1].y = v[0].y + borderRight.y;
				v[2].y = v[0].y + Mathf.Min (borderRight.y, -1f - borderLeft.y);
				v[3].y = v[0].y + Mathf.Min (borderRight.y + borderLeft.y, -1f);
			} else {
				v[1].y = borderRight.y;
				v[2].y = Mathf.Min (borderRight.y, -1f - borderLeft.y);
				v[3].y = Mathf.Min (borderRight.y + borderLeft.y, -1f);
			}
			
			// UV break points from the outer and inner rects, y taken from yMax down to yMin to
			// match the downward grid.
			u[0] = new Vector2 (mOuterUV.xMin, mOuterUV.yMax);
			u[1] = new Vector2 (mInnerUV.xMin, mInnerUV.yMax);
			u[2] = new Vector2 (mInnerUV.xMax, mInnerUV.yMin);
			u[3] = new Vector2 (mOuterUV.xMax, mOuterUV.yMin);
		} else {
			for (int i = 0; i < 4; ++i) u[i] = Vector2.zero;
		}
		
		Color col = color;
		col.a *= mPanel.alpha;
		Color colf = (atlas.premultipliedAlpha) ? NGUITools.ApplyPMA(col) : col;
		
		Rect rect_2nd = m_sprite_2nd.inner;

		if (m_atlas_2nd.coordinates == UIAtlas.Coordinates.TexCoords) rect_2nd = NGUIMath.ConvertToPixels(rect_2nd, m_atlas_2nd.texture.width, m_atlas_2nd.texture.height, true);

		// Tiling phase of the second texture, the fraction of a tile already used, carried from
		// cell to cell so the pattern runs on across borders.
		Vector2 _tile_uv = Vector2.zero;

		for (int x = 0; x < 3; ++x) {
			int x2 = x+1;
			float _tile_uv_x = 0f;
			float _end_x = 0f;
			for (int y = 0; y < 3; ++y){
				// When the center is skipped, the bottom cell continues from the vertical phase
				// left by the top cell.
				if (!fillCenter && x == 1 && y == 1) continue;

				int y2 = y+1;
				Rect _v_range = new Rect( v[x].x, v[y].y, v[x2].x-v[x].x, v[y2].y-v[y].y );
				Rect _u_range = new Rect( u[x].x, u[y].y, u[x2].x-u[x].x, u[y2].y-u[y].y );

				// Each cell of a column starts at the column's horizontal phase; the value
				// FillSimpleTile reaches is kept in _end_x.
				_tile_uv_x = _tile_uv.x;
				FillSimpleTile( verts, uvs, m_uv2, cols, _v_range, _u_range, rect_2nd, colf, ref _tile_uv);
				_end_x = _tile_uv.x;
				_tile_uv.x = _tile_uv_x;
			}
			// The next column continues from where this column's last cell ended and restarts at
			// vertical phase 0.
			_tile_uv.x = _end_x;
			_tile_uv.y = 0;
		}
	}

	// Tiledの処理
	private void FillSimpleTile (BetterList<Vector3> v, BetterList<Vector2> u, BetterList<Vector2> u1, BetterList<Color> c, Rect _v_rect, Rect _u_rect, Rect _u1_rect, Color _col, ref Vector2 _tile_uv ){
		// Tiles the second sprite over one grid cell, writing quads into v, u, u1 and c and
		// leaving the reached phase in _tile_uv. The first texture is mapped linearly across the
		// cell's UV rect, independent of the tiling.
		Texture mainTex_2nd = m_atlas_2nd.texture;
		
		Vector2 scale = cachedTransform.localScale;
		float pixel_size = atlas.pixelSize;
		
		float tile_w = Mathf.Abs (_u1_rect.width  / scale.x) * pixel_size;
		float tile_h = Mathf.Abs (_u1_rect.height / scale.y) * pixel_size;

		if (tile_w < 0.01f || tile_h < 0.01f) {
			Debug.LogWarning ("The tiled sprite (" + NGUITools.GetHierarchy(gameObject) + ") is too small.\nConsider using a bigger one.");
			tile_w = 0.01f;
			tile_h = 0.01f;
		}
		tile_h *= System.Math.Sign (_v_rect.height);	// 不思議と Height だけマイナスの値になる事がある。そのための対策
		
		Vector2 _range_r_from = new Vector2 (_u_rect.xMin, _u_rect.yMin);
		Vector2 _range_r_to = new Vector2 (_u_rect.xMax, _u_rect.yMax);

		Vector2 _rate2nd = new Vector2 ( _u1_rect.xMin / mainTex_2nd.width, _u1_rect.yMin / mainTex_2nd.height );
		Vector2 _range2nd = new Vector2( _u1_rect.xMax / mainTex_2nd.width, _u1_rect.yMax / mainTex_2nd.height );
		// UV size of one whole tile of the second sprite.
		Vector2 _uv2 = _range2nd - _rate2nd;	// _range_2nd が最終的なUV値

		Vector2 _to_xy = new Vector2( _v_rect.xMax, _v_rect.yMax );
		float _tile_x = 0f;

		float _end_y;
		// With the cell's negative height, yMax lies below yMin, so rows step downward until they
		// reach it.
		for( float _start_y = _v_rect.yMin; _start_y > _to_xy.y; _start_y = _end_y ) {
			_end_y = _start_y + tile_h;

			// A partly used tile is finished first: with phase 0.4 the first row is 0.6 of a tile
			// high.
			if ( _tile_uv.y>0f && _tile_uv.y < 1f) _end_y = _start_y + tile_h*(1f - _tile_uv.y);

			// 横切れ
			if (_end_y < _to_xy.y) _end_y = _to_xy.y;

			// Each row restarts at the horizontal phase this call was entered with; _diff_u_y
			// keeps the row's starting vertical phase.
			_tile_x = Mathf.Abs (_tile_uv.x);	// 余剰分の保存
			float _diff_u_y = Mathf.Abs(_tile_uv.y);	// 余剰分の保存

			float _end_x;
			for( float _start_x = _v_rect.xMin; _start_x < _to_xy.x; _start_x = _end_x ) {
				_end_x = _start_x + tile_w;
				if( _tile_x>0f && _tile_x < 1f ) _end_x = _start_x + tile_w*( 1f - _tile_x );

				// 縦切れ
				if (_end_x > _to_xy.x) _end_x = _to_xy.x;

				v.Add (new Vector3 (_end_x, _start_y));
				v.Add (new Vector3 (_end_x, _end_y ));
				v.Add (new Vector3 (_start_x, _end_y));
				v.Add (new Vector3 (_start_x, _start_y));
				
				// First UVs are interpolated by the quad's position within the cell.
				Vector2 _rate1st = new Vector2
					(
						Mathf.Lerp( _range_r_from.x, _range_r_to.x, (_start_x - _v_rect.xMin) / _v_rect.width ),
						Mathf.Lerp( _range_r_from.y, _range_r_to.y, (_start_y - _v_rect.yMin) / _v_rect.height )
					);

				Vector2 _range1st = new Vector2
					(
						Mathf.Lerp( _range_r_from.x, _range_r_to.x, (_end_x - _v_rect.xMin) / _v_rect.width ),
						Mathf.Lerp( _range_r_from.y, _range_r_to.y, (_end_y - _v_rect.yMin) / _v_rect.height )
					);
				
				u.Add (new Vector2( _range1st.x , _rate1st.y )); // 右上
				u.Add (new Vector2( _range1st.x , _range1st.y )); // 右下
				u.Add (new Vector2( _rate1st.x, _range1st.y )); // 左下
				u.Add (new Vector2( _rate1st.x , _rate1st.y )); // 左上

				// Fractions of a whole tile this quad covers; the second UVs start at the carried
				// phase and span these fractions.
				float _range1st_rate_x = (_end_x - _start_x) / tile_w;
				float _range1st_rate_y = (_end_y - _start_y) / tile_h;
				Vector2 _rate2nd_conv = _rate2nd + new Vector2( _uv2.x * _tile_x, _uv2.y * _diff_u_y );
				Vector2 _range2nd_conv = _rate2nd_conv + new Vector2( _uv2.x * _range1st_rate_x, _uv2.y * _range1st_rate_y );

				u1.Add (new Vector2( _range2nd_conv.x, 1f - _rate2nd_conv.y));	// 右上
				u1.Add (new Vector2( _range2nd_conv.x, 1f - _range2nd_conv.y ));	// 右下
				u1.Add (new Vector2( _rate2nd_conv.x, 1f - _range2nd_conv.y ));	// 左下
				u1.Add (new Vector2( _rate2nd_conv.x, 1f - _rate2nd_conv.y ));	// 左上

				// 次のために保存
				_tile_x = (_range2nd_conv.x-_rate2nd.x) / (_range2nd.x-_rate2nd.x);
				if( _tile_x >= 0.9999f ) _tile_x = 0f;	// テクスチャ中間被りがある為念のため 0.9998 にすると死ぬ可能性がありそう
				_tile_uv.y = (_range2nd_conv.y-_rate2nd.y) / (_range2nd.y-_rate2nd.y);
				if( _tile_uv.y >= 0.9999f ) _tile_uv.y = 0f;

				c.Add (_col);
				c.Add (_col);
				c.Add (_col);
				c.Add (_col);
			}
		}
		// Hands back the horizontal phase reached at the end of the last row.
		_tile_uv.x = _tile_x;
	}

	void WriteToBuffers_MultiTexture ( BetterList<Vector3> v, BetterList<Vector2> u, BetterList<Vector2> u1, BetterList<Color> c, BetterList<Vector3> n, BetterList<Vector4> t ) {
		// Writes every entry of m_uv2 in order, so the second UV channel lines up one-to-one with
		// the vertices from OnFill.
		var _size = m_uv2.size;
		for( var i = 0; i < _size; i++ ) {
			u1.Add(m_uv2[i]);
		}
	}
	#endregion
}
