/*
 * Draws an NGUI sprite in two layers: the first-atlas image is stretched once over the widget, and
 * a second-atlas sprite is repeated as tiles on top of it. The tile coordinates go into an extra
 * UV channel. OnFill rebuilds the geometry. SimpleFill lays a grid of quads over the unit widget
 * area. SlicedFill splits the widget into a three-by-three grid and hands each cell to
 * FillSimpleTile, carrying the tile phase from cell to cell. Each quad adds four entries, in the
 * same corner order, to the vertex, UV, color and m_uv2 lists. The delegate set in Awake later
 * copies m_uv2 into the second UV buffer.
 */
using System;
using UnityEngine;

[AddComponentMenu("NGUI/UI/Sprite Multi Atlas")]
[ExecuteInEditMode]
public class UISpriteMultiAtlas : UISprite {

	#region enumerators

	/// <summary>
	/// Simple and Sliced take the values 0 and 1, which Type1st relies on when casting to and from
	/// the base sprite type.
	/// </summary>
	public enum Type1 {
		Simple,
		Sliced,
	}

	public enum Type2 {
		Tiled,
	}

	#endregion

	// Sprite atlas
	[SerializeField, HideInInspector]
	private UIAtlas		m_atlas_2nd;

	// Sprite name
	[SerializeField, HideInInspector]
	private string		m_sprite_name_2nd;

	// Sprite (cached)
	private UIAtlas.Sprite m_sprite_2nd;

	// 追加(タイル状に塗りつぶす場合) (追加 2nd type)
	[HideInInspector, SerializeField] private Type2			m_type_2nd = Type2.Tiled;
	/// <summary>
	/// Second-channel UVs, four per quad, kept in step with the vertices OnFill adds; cleared at
	/// the start of each OnFill and copied out by WriteToBuffers_MultiTexture.
	/// </summary>
	private BetterList<Vector2>	m_uv2 = new BetterList<Vector2>();

	// Atlas used by the widget.
	public UIAtlas Atlas2nd
	{
		get { return m_atlas_2nd; }
		set
		{
			// Assigning null makes UpdateSprite fall back to the first atlas, so the getter then
			// returns the first atlas rather than null.
			m_atlas_2nd = value;
			UpdateSprite();
		}
	}

	// Name of the sprite we want to draw
	public string SpriteName2nd
	{
		get{ return m_sprite_name_2nd; }
		set
		{
			m_sprite_name_2nd = value;
			UpdateSprite();
		}
	}

	// UISprite.Type と同じにしておく
	public Type1 Type1st
	{
		// Any base type outside the two Type1 values matches neither case of OnFill's switch, so
		// no geometry is added for it.
		get{ return (Type1)type; }
		set{ type = (Type)value; }
	}

	// 追加
	public Type2	Type2nd
	{
		get{ return m_type_2nd; }
		set{ m_type_2nd = value; }
	}

	/// <summary>
	/// The delegate is installed before the first UpdateSprite; without it, m_uv2 would be filled
	/// but never copied out by this class.
	/// </summary>
	void Awake() {

		// No MT用の描画関数へのデリゲートを設定
		WriteToBuffersDelg = WriteToBuffers_MultiTexture;

		UpdateSprite();
	}

	void UpdateSprite()
	{
		// With no second atlas set, the first atlas serves as the tile source, and the field keeps
		// that value from then on.
		if( m_atlas_2nd == null ){
			
			// 2nd atlasを設定しない場合
			m_atlas_2nd = atlas;
		}

		if(m_atlas_2nd){
			m_sprite_2nd = m_atlas_2nd.GetSprite(m_sprite_name_2nd);
		}

		Texture		main_tex = m_atlas_2nd ? m_atlas_2nd.texture : null;

		// 以下、共通部分。
		if(m_sprite_2nd != null){
		}

		Material	sprite_mat = atlas ? atlas.spriteMaterial : null;

		if(sprite_mat){
			// Binds the second atlas texture, or null when there is no atlas, to the first atlas's
			// sprite material under the name _LapTex.
			sprite_mat.SetTexture("_LapTex", main_tex);
		}

		MarkAsChangedLite();
	}

	// メッシュ情報から UI を再構成します。
	// NGUI UISprite の OnFill関数を書き換えています。
	override public void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
	{
		// The fill methods only append, so leftovers from the last build would no longer line up
		// with the new vertices.
		m_uv2.Clear();

		switch (Type1st)
		{
		case Type1.Simple:SimpleFill (verts, uvs, cols); break;
		case Type1.Sliced: SlicedFill (verts, uvs, cols); break;
		}
	}

	// 単純UIの位置情報生成 (基本クラスから New UV を追加)
	void SimpleFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
	{
		// If the second atlas or its named sprite does not resolve, no quads are added at all.
		if (m_atlas_2nd == null || m_sprite_2nd == null) return;

		Texture main_tex = material.mainTexture;		// メインテクスチャ
		Texture atlas_tex = m_atlas_2nd.texture;	// アトラス テクスチャ

		if( main_tex == null ||			// テクスチャ 設定なし
			atlas_tex == null ){
			return;
		}

		// メインテクスチャ (1st atlas) - エリア
		Rect outer		= mOuter;

		// メインテクスチャ (1st atlas) - TexCoords単位 → pixel
		if(atlas.coordinates == UIAtlas.Coordinates.TexCoords)
		{
			// Both rects are brought to pixels, so dividing by the texture size below yields
			// normalized UVs whatever the atlas coordinate mode.
			outer = NGUIMath.ConvertToPixels(outer, main_tex.width, main_tex.height, true);
		}

		// タイル貼り付けテクスチャ (2nd atlas)
		Rect inner		= m_sprite_2nd.inner;
		
		// 2nd atlasをTexCoords単位にしているかどうか
		if(m_atlas_2nd.coordinates == UIAtlas.Coordinates.TexCoords)
		{
			inner = NGUIMath.ConvertToPixels(inner, atlas_tex.width, atlas_tex.height, true);
		}

		// ピクセル単位の scale値(2nd atlas)
		Vector2 tile_size = (Vector2)cachedTransform.localScale;
		float	size_rate = atlas.pixelSize;

		// The tile size is a fraction of the widget's unit area: the tile's pixel size over the
		// widget scale. Example: a 32 px tile on a widget scaled to 128, with pixelSize 1, gives
		// 0.25, so four tiles fit across. Abs keeps a mirrored (negative) scale stepping forward.
		float	tile_w = Mathf.Abs(inner.width  / tile_size.x) * size_rate;
		float	tile_h = Mathf.Abs(inner.height / tile_size.y) * size_rate;

		// The 0.01 floor caps the grid at about 100 steps per axis. A zero size would otherwise
		// make the loops below never advance.
		if (tile_w < 0.01f || tile_h < 0.01f) {
			Debug.LogWarning("The tiled sprite (" + NGUITools.GetHierarchy(gameObject) +
				") is too small.\nConsider using a bigger one.");
			tile_w = 0.01f;
			tile_h = 0.01f;
		}

		// Tiled Sprite(2nd atlas)
		Vector2 texel_1st_base = new Vector2(outer.xMin / main_tex.width,  outer.yMin / main_tex.height);
		Vector2 texel_1st_end  = new Vector2(outer.xMax / main_tex.width,  outer.yMax / main_tex.height);
		Vector2 texel_1st_drt  = texel_1st_end - texel_1st_base;

		Vector2 texel_2nd_base = new Vector2(inner.xMin / atlas_tex.width, inner.yMin / atlas_tex.height);
		Vector2 texel_2nd_end  = new Vector2(inner.xMax / atlas_tex.width, inner.yMax / atlas_tex.height);

		// Starting at the far corner means a full tile; only the last column and the last row
		// shrink it.
		Vector2 texel_2nd_start = texel_2nd_end;

		Color col = color;
		col.a *= mPanel.alpha;
		Color col32 = atlas.premultipliedAlpha ? NGUITools.ApplyPMA(col) : col;

		// 縦方向に配置
		for (float y0 = 0f; y0 < 1f; y0 += tile_h) {

			// 横方向に配置
			float x0 = 0f;

			// 最初の列にだけ始点を補正
			texel_2nd_start.x = texel_2nd_end.x;
			
			// 見切れる場合は大きさを補正する
			float y1 = y0 + tile_h;

			if (y1 > 1f) {

				// Clips the last row: the visible share of the tile is (1 - y0) / tile_h. Example:
				// with tile_h 0.3 and y0 0.9 the share is 1/3, so the tile UV stops a third of the
				// way down.
				texel_2nd_start.y = texel_2nd_base.y + (texel_2nd_end.y - texel_2nd_base.y) * (1f - y0) / (y1 - y0);
				y1 = 1f;
			}

			// 横方向への配置
			while (x0 < 1f) {

				float x1 = x0 + tile_w;

				// 見切れる場合は大きさを補正する。
				if (x1 > 1f) {

					// Same clipping horizontally; start.x is reset at the top of each row, so only
					// the last column of every row is trimmed.
					texel_2nd_start.x = texel_2nd_base.x + (texel_2nd_end.x - texel_2nd_base.x) * (1f - x0) / (x1 - x0);
					x1 = 1f;

				}

				// quad を追加
				verts.Add(new Vector3(x1, -y0, 0f));
				verts.Add(new Vector3(x1, -y1, 0f));
				verts.Add(new Vector3(x0, -y1, 0f));
				verts.Add(new Vector3(x0, -y0, 0f));

				// (1st atlas) Tiled quad 用 uv Mapping
				Vector2 uv_base = texel_1st_base + new Vector2(texel_1st_drt.x * x0, texel_1st_drt.y * y0);
				Vector2 uv_end  = texel_1st_base + new Vector2(texel_1st_drt.x * x1, texel_1st_drt.y * y1);

				// V is flipped because the pixel rects are measured top-down, while the quad's y
				// runs from 0 at the top to -1 at the bottom.
				uvs.Add(new Vector2( uv_end.x,  1f - uv_base.y));
				uvs.Add(new Vector2( uv_end.x,  1f - uv_end.y));
				uvs.Add(new Vector2(uv_base.x,  1f - uv_end.y));
				uvs.Add(new Vector2(uv_base.x,  1f - uv_base.y));
				// NGUI基本処理はここまで

				// (2nd atlas) Tile貼り付け用 UVMapping
				m_uv2.Add(new Vector2( texel_2nd_start.x,  1f -  texel_2nd_base.y));
				// Every tile maps from the tile origin to texel_2nd_start, so consecutive tiles
				// repeat the same texture area instead of continuing across the atlas.
				m_uv2.Add(new Vector2( texel_2nd_start.x,  1f -  texel_2nd_start.y));
				m_uv2.Add(new Vector2(  texel_2nd_base.x,  1f -  texel_2nd_start.y));
				m_uv2.Add(new Vector2(  texel_2nd_base.x,  1f -  texel_2nd_base.y));

				cols.Add(col32);
				cols.Add(col32);
				cols.Add(col32);
				cols.Add(col32);

				x0 += tile_w;
			}
		}
	}

	// スライスSprite用 OnFill関数(基本クラス)の処理を流用し、uv2 を追加する。
	protected void SlicedFill (BetterList<Vector3> v, BetterList<Vector2> u, BetterList<Color> c) {

		// Same preconditions as SimpleFill, plus a tile texture, whose size is needed below for
		// the pixel conversion.
		if (m_atlas_2nd == null || m_sprite_2nd == null || m_atlas_2nd.texture == null) return;

		if (mOuterUV == mInnerUV) {

			// スライスする枠がないのなら Simple UI に切り替える。
			SimpleFill (v, u, c);
			return;
		}

		Vector2[] vs = new Vector2[4];
		Vector2[] uvs = new Vector2[4];

		Texture tex = mainTexture;

		// Default column and row edges give zero-width borders with the centre filling 0..1 and
		// 0..-1; they stay in use when the main texture is missing.
		vs[0] = Vector2.zero;
		vs[1] = Vector2.zero;
		vs[2] = new Vector2(1f, -1f);
		vs[3] = new Vector2(1f, -1f);

		if (tex != null) {

			float size_rate = atlas.pixelSize;

			// (1st Atlas)
			float tan_minu = (mInnerUV.xMin - mOuterUV.xMin) * size_rate;	// 左隅の、左端から見えているテクスチャの幅
			float tan_plsu = (mOuterUV.xMax - mInnerUV.xMax) * size_rate;	// 右隅の、左端から見えているテクスチャの幅

			// The vertical border sizes come out negative, because inner yMax lies below outer
			// yMax; this matches the downward y axis of the quad.
			float tan_minv = (mInnerUV.yMax - mOuterUV.yMax) * size_rate;	// 下隅の、上端から見えているテクスチャの幅
			float tan_plsv = (mOuterUV.yMin - mInnerUV.yMin) * size_rate;	// 上隅の、上端から見えているテクスチャの幅

			// (1st atlas)
			Vector3 local_scale = cachedTransform.localScale;
			local_scale.x = Mathf.Max(0f, local_scale.x);
			local_scale.y = Mathf.Max(0f, local_scale.y);

			// テクスチャ座標　幅と高さ
			Vector2 u_per_v = new Vector2(local_scale.x / tex.width, local_scale.y / tex.height);

			// テクスチャから見える座標
			Vector2 u_per_tan_minu = new Vector2(tan_minu / u_per_v.x, tan_minv / u_per_v.y);
			Vector2 u_per_tan_plsu = new Vector2(tan_plsu / u_per_v.x, tan_plsv / u_per_v.y);

			Pivot pv = pivot;

			// The right edge stays at 1. When the two borders together exceed the widget, vs[0]
			// moves left by the excess. Example: borders of 0.6 and 0.6 give edges -0.2, 0.4, 0.4
			// and 1.0, leaving the centre column zero wide.
			if(pv == Pivot.Right || pv == Pivot.TopRight || pv == Pivot.BottomRight){

				// 画像左側から扱い、QUARD位置情報を作る
				// 標準は左に固定なので、こちらのが早い。

				// 右に固定
				vs[0].x = Mathf.Min(0f, 1f - (u_per_tan_plsu.x + u_per_tan_minu.x));
				vs[1].x = vs[0].x + u_per_tan_minu.x;
				vs[2].x = vs[0].x + Mathf.Max(u_per_tan_minu.x, 1f - u_per_tan_plsu.x);
				vs[3].x = vs[0].x + Mathf.Max(u_per_tan_minu.x + u_per_tan_plsu.x, 1f);

			} else {

				// 左に固定
				vs[1].x = u_per_tan_minu.x;
				// The left edge stays at 0, and oversized borders push the last edge past 1
				// instead. Example: 0.6 and 0.6 give 0, 0.6, 0.6 and 1.2.
				vs[2].x = Mathf.Max(u_per_tan_minu.x, 1f - u_per_tan_plsu.x);
				vs[3].x = Mathf.Max(u_per_tan_minu.x + u_per_tan_plsu.x, 1f);

				// 固定のまま
			}
		
			// Mirrors the horizontal case with negative values: the bottom stays at -1. Example:
			// borders of -0.6 and -0.6 give edges 0.2, -0.4, -0.4 and -1.0.
			if(pv == Pivot.Bottom || pv == Pivot.BottomLeft || pv == Pivot.BottomRight){

				// 画像下から扱い、QUARD位置情報を作る
				vs[0].y = Mathf.Max(0f, -1f - (u_per_tan_plsu.y + u_per_tan_minu.y));
				vs[1].y = vs[0].y + u_per_tan_minu.y;
				vs[2].y = vs[0].y + Mathf.Min(u_per_tan_minu.y, -1f - u_per_tan_plsu.y);
				vs[3].y = vs[0].y + Mathf.Min(u_per_tan_minu.y + u_per_tan_plsu.y, -1f);

			} else {

				// 画像上から扱い、QUARD位置情報を作る (標準処理)
				vs[1].y = u_per_tan_minu.y;
				vs[2].y = Mathf.Min(u_per_tan_minu.y, -1f - u_per_tan_plsu.y);
				vs[3].y = Mathf.Min(u_per_tan_minu.y + u_per_tan_plsu.y, -1f);

				// Pivot.Leftなどを指定しない場合のオフセット == 0
			}

			// The UV breakpoints run outer, inner, inner, outer, so cell x,y samples between
			// entries x and x+1; y starts from yMax because rows begin at the top.
			uvs[0] = new Vector2( mOuterUV.xMin,  mOuterUV.yMax);
			uvs[1] = new Vector2( mInnerUV.xMin,  mInnerUV.yMax);
			uvs[2] = new Vector2( mInnerUV.xMax,  mInnerUV.yMin);
			uvs[3] = new Vector2( mOuterUV.xMax,  mOuterUV.yMin);

		} else {

			// テクスチャ未設定
			for (int i = 0; i < 4; ++i) {
				uvs[i] = Vector2.zero;
			}
		}

		Color col = color;
		col.a *= mPanel.alpha;
		Color col32 = atlas.premultipliedAlpha ? NGUITools.ApplyPMA(col) : col;

		// (2nd atlas) - Rect
		Rect r_tile = m_sprite_2nd.inner;
		
		// TexCoords単位? → なら pixel単位に変換
		if(m_atlas_2nd.coordinates == UIAtlas.Coordinates.TexCoords)
		{
			// The tile rect stays in pixels because FillSimpleTile divides by the tile texture
			// size itself.
			r_tile = NGUIMath.ConvertToPixels(r_tile, m_atlas_2nd.texture.width, m_atlas_2nd.texture.height, true);
		}

		// Tile phase shared across cells. Each component is the fraction of a tile already drawn,
		// so the pattern carries on over cell borders instead of restarting.
		Vector2 tile_uv = Vector2.zero;

		// 3行3列の Quad
		for (int x = 0; x < 3; ++x) {
			
			int x2 = x + 1;
			
			float tile_bkup_x = 0f;		// テクスチャが途切れないように、3行の間テクスチャ位置記憶
			float tile_bkup_y = 0f;

			for (int y = 0; y < 3; ++y) {

				// A skipped centre adds nothing and leaves tile_uv as it was, so the cell below it
				// continues from the phase of the cell above.
				if (!fillCenter && x == 1 && y == 1)
					continue;
				
				int y2 = y + 1;

				// (1st Texture) Quad領域
				Rect rv = new Rect(vs[x].x, vs[y].y, vs[x2].x - vs[x].x, vs[y2].y - vs[y].y);
	
				// (1st Texture) UVMapping - (Note: y is flipped below)
				Rect ru1 = new Rect(uvs[x].x,  uvs[y].y,  uvs[x2].x - uvs[x].x,  uvs[y2].y - uvs[y].y);		// Spriteの表示領域 (1st atlas)

				// (2nd Texture) UVMapping
				Rect ru2 = new Rect(uvs[x].x,  uvs[y].y,  uvs[x2].x - uvs[x].x,  uvs[y2].y - uvs[y].y);		// クリッピング対象Texture (2nd atlas)

				// Every cell in a column must start at the same horizontal phase, so the incoming
				// x is saved here and put back after the call. The y phase is kept as returned, so
				// it flows down the column.
				tile_bkup_x = tile_uv.x;		// バックアップ

				FillSimpleTile(	v, u, m_uv2, c,
					rv,		// Quad領域 (1stを基準に)
					ru1,	// Spriteに使われるUV-Mapping (1st atlas)
					r_tile, // Quadに貼り付けるテクスチャ (2nd atlas)
					col32,	// 頂点カラー
					ref tile_uv	// タイル状に塗りつぶすテクスチャ(2nd atlas)を扱うためのテクスチャUV
				);

				// (記憶したリサイクル用UV位置を戻しておく)
				tile_bkup_y = tile_uv.x;	// バックアップ

				tile_uv.x = tile_bkup_x;
			}
			// The x phase reached by the column's last drawn cell becomes the next column's start,
			// and the vertical phase restarts at the top.
			tile_uv.x = tile_bkup_y;
			tile_uv.y = 0f;
		}
	}

	/// <summary>
	/// Covers one cell with tile quads: first-sprite UVs go into u and tile UVs into u1. _tile_uv
	/// is read on entry and updated, so the caller can chain cells. The x phase is the same for
	/// every row and is returned at the end; the y phase returned is the one reached by the last
	/// quad.
	/// </summary>
	void FillSimpleTile(
		BetterList<Vector3> v, BetterList<Vector2> u, BetterList<Vector2> u1,
		BetterList<Color> c,
		Rect _v_rect,	// Quad領域
		Rect _u_rect,	// Spriteに使われるUV-Mapping (1st Texture)
		Rect _u1_rect,	// Quadに貼り付けるテクスチャ (2nd Texture)
		Color _col,		// 頂点カラー
		ref Vector2 _tile_uv // タイル状に塗りつぶすテクスチャ(2nd atlas)を扱うためのテクスチャUV
		)
	{
		// 2nd atlas
		Texture atlas_tex = m_atlas_2nd.texture;

		// ピクセル単位の scale値(2nd atlas)
		Vector2 tile_size = (Vector2)cachedTransform.localScale;
		// Same tile-size rule and 0.01 floor as SimpleFill, measured from the tile rect passed in.
		float	size_rate = atlas.pixelSize;

		// 有効なテクスチャサイズ
		float	tile_w = Mathf.Abs(_u1_rect.width  / tile_size.x) * size_rate;
		float	tile_h = Mathf.Abs(_u1_rect.height / tile_size.y) * size_rate;

		if (tile_w < 0.01f || tile_h < 0.01f) {
			Debug.LogWarning("The tiled sprite (" + NGUITools.GetHierarchy(gameObject) +
				") is too small.\nConsider using a bigger one.");
			tile_w = 0.01f;
			tile_h = 0.01f;
		}

		// Tiled Sprite(2nd atlas)
		tile_h *= Math.Sign(_v_rect.height);

		// Sprite領域
		Vector2 v_wh		= new Vector2(_v_rect.width  *  transform.localScale.x, _v_rect.height * transform.localScale.y);

		Vector2 v_1st_uv_pos = new Vector2(_u_rect.xMin, _u_rect.yMin);
		Vector2 v_1st_uv_end = new Vector2(_u_rect.xMax, _u_rect.yMax);
		Vector2 v_1st_uv_drt = v_1st_uv_end - v_1st_uv_pos;

		Vector2 v_2nd_uv_pos = new Vector2(_u1_rect.xMin / atlas_tex.width, _u1_rect.yMin / atlas_tex.height);
		Vector2 v_2nd_uv_end = new Vector2(_u1_rect.xMax / atlas_tex.width, _u1_rect.yMax / atlas_tex.height);
		Vector2 v_2nd_uv_drt = v_2nd_uv_end - v_2nd_uv_pos;

		Vector2 v_2nd_uv_start = v_2nd_uv_end;

		float bkup_x = 0f;

		// NGUIのQuadPointはここから
		Vector2 v_end = new Vector2(_v_rect.xMax, _v_rect.yMax);

		// Cell heights are negative because rows run downward, so tile_h takes the height's sign
		// and ty steps down toward the smaller yMax. A zero-height cell never enters the loop, and
		// its x phase then comes back as 0.
		for (float ty = _v_rect.yMin; ty > v_end.y; ) {

			// Y
			float ty2 = ty + tile_h;

			// A partly used tile from the cell above shortens the first row to the remainder.
			// Example: a phase of 0.25 gives a row 0.75 tile_h tall, which ends exactly on a tile
			// edge.
			if (_tile_uv.y > 0f && _tile_uv.y < 1f) {

				// 境界に沿って、もう一度塗りつぶし
				ty2 = ty + tile_h * (1f - _tile_uv.y);
			}

			if (ty2 < v_end.y) {
				// クリッピング bottom
				ty2 = v_end.y;
			}

			// Every row restarts at the incoming x phase, and bkup_y fixes the row's starting y
			// phase for all of its quads.
			bkup_x = Mathf.Abs(_tile_uv.x);

			float bkup_y = Mathf.Abs(_tile_uv.y);

			for (float tx = _v_rect.xMin; tx < v_end.x;) {

				// X
				float tx2 = tx + tile_w;

				if(bkup_x > 0f && bkup_x < 1f) {

					// 境界に沿って、もう一度塗りつぶし
					tx2 = tx + tile_w * (1f - bkup_x);

				}

				if (tx2 > v_end.x) {
					// クリッピング right
					tx2 = v_end.x;
				}

				// (1st atlas) quad add
				v.Add(new Vector3(tx2, ty));
				v.Add(new Vector3(tx2, ty2));
				v.Add(new Vector3(tx, ty2));
				v.Add(new Vector3(tx, ty));

				// (1st atlas) uv add - Tiled quad内で、Quadからはみ出すことのないuv
				Vector2 uv_base = new Vector2(
					Mathf.Lerp(v_1st_uv_pos.x, v_1st_uv_end.x, (tx - _v_rect.xMin) / _v_rect.width),
					Mathf.Lerp(v_1st_uv_pos.y, v_1st_uv_end.y, (ty - _v_rect.yMin) / _v_rect.height)
				);

				// Each corner is placed by its share of the cell, so a tile quad samples only its
				// own slice of the cell's first-sprite UVs. Mathf.Lerp clamps t to 0..1, and these
				// UVs are not flipped.
				Vector2 uv_end = new Vector2(
					Mathf.Lerp(v_1st_uv_pos.x, v_1st_uv_end.x, (tx2 - _v_rect.xMin) / _v_rect.width),
					Mathf.Lerp(v_1st_uv_pos.y, v_1st_uv_end.y, (ty2 - _v_rect.yMin) / _v_rect.height)
				);

				u.Add(new Vector2(uv_end.x, uv_base.y));
				u.Add(new Vector2(uv_end.x, uv_end.y));
				u.Add(new Vector2(uv_base.x, uv_end.y));
				u.Add(new Vector2(uv_base.x, uv_base.y));

				// (2nd atlas) uv add - Quad上の、画像を貼り付けたい場所。
				// (2nd atlas) Tiled quad 用 uv Mapping

				// 描画するUI割合に対して、書き込むテクスチャUV
				float rate_x = (tx2 - tx) / tile_w;
				// This is the share of a full tile the quad covers. Vertically both the difference
				// and tile_h are negative, so rate_y stays positive.
				float rate_y = (ty2 - ty) / tile_h;

				// The tile UV begins at the phase and spans rate of the tile. Example: a phase of
				// 0.25 with a rate of 0.75 maps the quad to the last three quarters of the tile.
				Vector2 v2_uv_base = v_2nd_uv_pos + new Vector2(v_2nd_uv_drt.x * bkup_x, v_2nd_uv_drt.y * bkup_y);
				Vector2 v2_uv_end  = v2_uv_base + new Vector2(v_2nd_uv_drt.x * rate_x, v_2nd_uv_drt.y * rate_y);

				u1.Add(new Vector2( v2_uv_end.x,  1f -  v2_uv_base.y));
				u1.Add(new Vector2( v2_uv_end.x,  1f -  v2_uv_end.y));
				u1.Add(new Vector2( v2_uv_base.x,  1f -  v2_uv_end.y));
				u1.Add(new Vector2( v2_uv_base.x,  1f -  v2_uv_base.y));

				// 次に書き込むUVを、左下からの割合で保持しておく
				float uv_rate_x = (v2_uv_end.x - v_2nd_uv_pos.x)  / (v_2nd_uv_end.x - v_2nd_uv_pos.x);
				// The phase after this quad, as a fraction of the tile. Reaching 1 wraps it to 0;
				// the 0.9999 threshold absorbs float error, so a finished tile is not followed by
				// a sliver.
				float uv_rate_y = (v2_uv_end.y - v_2nd_uv_pos.y)  / (v_2nd_uv_end.y - v_2nd_uv_pos.y);

				bkup_x = uv_rate_x;

				if(bkup_x >= 0.9999f) bkup_x = 0f;

				// All quads in a row share ty and ty2, so the last write in a row equals that
				// row's end phase.
				_tile_uv.y = uv_rate_y;
				if(_tile_uv.y >= 0.9999f) _tile_uv.y = 0f;

				// vertex color
				c.Add(_col);
				c.Add(_col);
				c.Add(_col);
				c.Add(_col);

				tx = tx2;
			}
			ty = ty2;
		}

		// 次に書き込むUVを、左下からの割合で保持しておく
		_tile_uv.x = bkup_x;
	}

	// (既存処理への追加)
	// No MT向けにVBOを書き換えます。
	void WriteToBuffers_MultiTexture(BetterList<Vector3> v, BetterList<Vector2> u, BetterList<Vector2> u1, BetterList<Color> c, BetterList<Vector3> n, BetterList<Vector4> t)
	{
		int i, imax;

		// (追加 2nd type) u1 に 2nd atlas 用 uv を追加
		for(i = 0, imax = m_uv2.size; i < imax; ++i){
			// Appends after whatever u1 already holds; the vertex, UV, color, normal and tangent
			// buffers are left as they are.
			u1.Add(m_uv2[i]);
		}
	}
}
