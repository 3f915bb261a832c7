/*
 * Makes a texture sway by cutting it into a grid of quads that a shader can displace with a
 * running phase. FixedUpdate advances a phase that cycles through one full turn every Duration
 * seconds. OnFill builds two full-size quads followed by DivX by DivY grid cells whose z holds
 * each vertex's own phase offset. When OnEnable finds the sway shader, it swaps in a buffer writer
 * that puts AmpX and AmpY in the second UV channel. Property setters rebuild the geometry only
 * when the value really changes.
 */
using System;
using UnityEngine;

/**
 * 揺れるテクスチャ
 */
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Texture (YuraYura)")]
public class UIYuraYuraTexture :  UITexture
{
	[HideInInspector]
	[SerializeField] private int m_div_x;
	public int DivX {
		get {
			return m_div_x;
		}
		set {
			if( m_div_x != value ) {
				m_div_x = value;
				MarkAsChanged();
			}
		}
	}

	[HideInInspector]
	[SerializeField] private int m_div_y;
	public int DivY {
		get {
			return m_div_y;
		}
		set {
			if( m_div_y != value ) {
				m_div_y = value;
				MarkAsChanged();
			}
		}
	}

	[HideInInspector]
	[SerializeField] private float m_amp_x;
	public float AmpX {
		get {
			return m_amp_x;
		}
		set {
			if( m_amp_x != value ) {
				m_amp_x = value;
				MarkAsChanged();
			}
		}
	}

	[HideInInspector]
	[SerializeField] private float m_amp_y;
	public float AmpY {
		get {
			return m_amp_y;
		}
		set {
			if( m_amp_y != value ) {
				m_amp_y = value;
				MarkAsChanged();
			}
		}
	}

	[HideInInspector]
	[SerializeField] private float m_duration;
	public float Duration {
		get {
			return m_duration;
		}
		set {
			if( m_duration != value ) {
				m_duration = value;
				MarkAsChanged();
			}
		}
	}

	// -----

	private float m_time;

	/**
	 * 更新
	 */
	void FixedUpdate() {
		if( material.HasProperty( "_Phase" ) ) {
			m_time += Time.deltaTime;
			// Wrapping keeps m_time within one period, so the phase stays between 0 and 2π: with
			// Duration 2 and m_time 0.5 the phase is π/2.
			if( m_time > m_duration ) {
				m_time -= m_duration;
			}

			material.SetFloat( "_Phase", m_time * ( 2.0f * (float)Math.PI / m_duration ) );
		}
	}

	/**
	 * 有効になったとき
	 */
	protected override void OnEnable()
	{
		base.OnEnable();

		// The writer is swapped only for this exact shader name; with any other shader the
		// delegate is left as it was.
		if( material != null &&
		    material.shader != null &&
		    material.shader.name == "lv5Common/Texture Color Alpha YuraYura For NGUI" ){
			WriteToBuffersDelg = WriteToBuffers_TextureColorAlphaYuraYuraForNGUI;
		}
	}

	/**
	 * 描画情報の作成
	 */
	public override void OnFill( BetterList<Vector3> verts,
	                             BetterList<Vector2> uvs,
	                             BetterList<Color>  cols ){
		Texture tex = mainTexture;

		// テクスチャのUV情報を作成しておく
		float[] u0Array = new float[m_div_x+1];
		float[] v0Array = new float[m_div_y+1];

		float[] u1Array = new float[m_div_x+1];
		float[] v1Array = new float[m_div_y+1];

		// u0 and v0 hold grid positions, 0 to 1 across and 0 down to -1, while u1 and v1 hold the
		// matching UVs inside mRect, with v running from yMax down to yMin. With DivX 2 and mRect
		// x from 0.2 to 0.6, u0 is 0, 0.5, 1 and u1 is 0.2, 0.4, 0.6.
		float bu = 1f/m_div_x;
		float bv = (mRect.xMax - mRect.xMin)/m_div_x;

		u0Array[0] = 0;
		u1Array[0] = mRect.xMin;
		for( int x = 0; x < m_div_x; ++ x ){
			u0Array[ x + 1 ] = u0Array[ x ] + bu;
			u1Array[ x + 1 ] = u1Array[ x ] + bv;
		}

		bu = 1f/m_div_y;
		bv = (mRect.yMax - mRect.yMin)/m_div_y;
		
		v0Array[0] = 0;
		v1Array[0] = mRect.yMax;
		for( int y = 0; y < m_div_y; ++ y ){
			v0Array[ y + 1 ] = v0Array[ y ] - bu;
			v1Array[ y + 1 ] = v1Array[ y ] - bv;
		}

		// 従来の描画

		verts.Add( new Vector3( 1f, 0f, 0f ) );
		verts.Add( new Vector3( 1f, -1f, 0f ) );
		verts.Add( new Vector3( 0f, -1f, 0f ) );
		verts.Add( new Vector3( 0f, 0f, 0f ) );

		uvs.Add( new Vector2( mRect.xMax , mRect.yMax ) );

		uvs.Add( new Vector2( mRect.xMax, mRect.yMin ) );
		
		uvs.Add( new Vector2( mRect.xMin, mRect.yMin ) );

		uvs.Add( new Vector2( mRect.xMin, mRect.yMax ) );
		
		//マスク用
		verts.Add( new Vector3( 1f, 0f, 0f ) );
		verts.Add( new Vector3( 1f, -1f, 0f ) );
		verts.Add( new Vector3( 0f, -1f, 0f ) );
		verts.Add( new Vector3( 0f, 0f, 0f ) );
		
		uvs.Add( new Vector2( 1f, 1f ) );
		uvs.Add( new Vector2( 1f, 0f ) );
		uvs.Add( new Vector2( 0f, 0f ) );
		uvs.Add( new Vector2( 0f, 1f ) );
		
		//色
		cols.Add( color );
		cols.Add( color );
		cols.Add( color );
		cols.Add( color );

		for( int nX = 0; nX < m_div_x; ++ nX ){
			int nX2 = nX + 1;

			for( int nY = 0; nY < m_div_y; ++ nY ){
				int nY2 = nY + 1;

				// The z of each grid vertex is (x+y)·π, a phase offset that varies across the grid
				// so neighbouring points sway out of step; at x 0.5 and y -0.5 it is 0.
				verts.Add( new Vector3( u0Array[nX2], v0Array[nY ], ( u0Array[nX2]+v0Array[nY] )*((float)Math.PI) ) );
				verts.Add( new Vector3( u0Array[nX2], v0Array[nY2], ( u0Array[nX2]+v0Array[nY2])*((float)Math.PI) ) );
				verts.Add( new Vector3( u0Array[nX ], v0Array[nY2], ( u0Array[nX ]+v0Array[nY2])*((float)Math.PI) ) );
				verts.Add( new Vector3( u0Array[nX ], v0Array[nY ], ( u0Array[nX ]+v0Array[nY ])*((float)Math.PI) ) );

				uvs.Add( new Vector2( u1Array[nX2], v1Array[nY] ) );
				uvs.Add( new Vector2( u1Array[nX2], v1Array[nY2] ) );
				uvs.Add( new Vector2( u1Array[nX ], v1Array[nY2] ) );
				uvs.Add( new Vector2( u1Array[nX ], v1Array[nY ] ) );

				Color col = color;
				// Dividing the color halves alpha as well as RGB for every grid cell.
				col /= 2.0f;
				cols.Add( col );
				cols.Add( col );
				cols.Add( col );
				cols.Add( col );
			}
		}
	}

	/**
	 * 描画情報の作成
	 */
	protected void WriteToBuffers_TextureColorAlphaYuraYuraForNGUI( BetterList<Vector3> v,
	                                                                BetterList<Vector2> u,
	                                                                BetterList<Vector2> u1,
	                                                                BetterList<Color> c,
	                                                                BetterList<Vector3> n,
	                                                                BetterList<Vector4> t ){
		WriteToBuffers_TextureColorAlphaForNGUI( v, u, u1, c, n, t );
		
		// Starting from u1's current size, four (0,0) entries are appended, then (AmpX, AmpY)
		// until u1 matches the vertex count, so only the vertices past those four carry an
		// amplitude.
		if( v != null && v.size > 0 && u1 != null ){
			int nNum = u1.size;

			for( int nEnd = nNum + 4; nNum < nEnd; ++ nNum ){
				u1.Add(new Vector2(0f, 0f));
			}

			for( int nEnd = v.size; nNum < nEnd; ++ nNum ){
				u1.Add(new Vector2( AmpX, AmpY ) );
			}
		}
	}
}
