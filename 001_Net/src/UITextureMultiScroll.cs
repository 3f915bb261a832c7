/*
 * Scrolls a main texture and an additive texture at their own speeds under a fixed mask, on a
 * single quad that can be partly filled. Update turns the pixel-per-second velocities into UV
 * offsets and marks the widget changed each frame, so OnFill rebuilds the quad with those offsets.
 * OnFill writes the main UVs to NGUI's buffers and keeps the add and mask UVs in two private
 * lists. WriteToBuffers_MultiTexture, installed in Awake, then copies those lists into the second
 * UV channel and the normals, so OnFill must run before that writer on each rebuild.
 */
using UnityEngine;

/// <summary>
/// 多重スクロールをさせるクラス
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Texture Multi Scroll")]
public class UITextureMultiScroll : UITexture {
	// dynamic anim
	private Vector2 m_uv_ofs_base = Vector2.zero;				// UVオフセット
	private Vector2 m_uv_ofs_add  = Vector2.zero;				// UVオフセット
	/// <summary>
	/// Add and mask UVs for the current quad, refilled on every OnFill and read by the buffer
	/// writer.
	/// </summary>
	private BetterList<Vector2>  m_uv_add  = new BetterList<Vector2>();	// UVオフセットリスト
	private BetterList<Vector2>  m_uv_mask = new BetterList<Vector2>();	// UVオフセットリスト

	// 加算用のテクスチャ
	[SerializeField]
	[HideInInspector]
	private Texture m_TextureAdd;
	public Texture addTexture {
		get { return (m_TextureAdd != null) ? m_TextureAdd : null; }
		set {
			m_TextureAdd = value;
			mMat.SetTexture( "_AddTex", m_TextureAdd );
		}
	}
	[SerializeField]
	[HideInInspector]
	private Rect m_RectAdd;
	/// <summary>
	/// Only the width and height of this rect and of uvRectMask are used, as UV sizes before the
	/// fill scaling; the add UVs start at the scroll offset and the mask UVs at 0,0.
	/// </summary>
	public Rect uvRectAdd{
		get { return m_RectAdd; }
		set { m_RectAdd = value; }
	}

	// マスク用のテクスチャ
	[HideInInspector]
	[SerializeField]
	private Texture m_TextureMask;
	public Texture maskTexture {
		get { return (m_TextureMask != null) ? m_TextureMask : null; }
		set {
			m_TextureMask = value;
			if( mMat != null ) {
				mMat.SetTexture( "_MaskTex", m_TextureMask );
			}
		}
	}
	[SerializeField]
	[HideInInspector]
	private Rect m_RectMask;
	public Rect uvRectMask{
		get { return m_RectMask; }
		set { m_RectMask = value; }
	}

	// テクスチャのスクロールの時間あたりの速度
	[SerializeField]
	[HideInInspector]
	private Vector2 m_VelBase;
	public  Vector2 velBase{
		get{ return m_VelBase; }
		set{ m_VelBase = value; }
	}

	// テクスチャのスクロールの時間あたりの速度
	[SerializeField]
	[HideInInspector]
	private Vector2 m_VelAdd;
	public  Vector2 velAdd{
		get{ return m_VelAdd; }
		set{ m_VelAdd = value; }
	}

	public enum FillDirection{Horizontal, Vertical}
	[SerializeField]
	[HideInInspector]
	private FillDirection mFillDirection = FillDirection.Horizontal;
	public  FillDirection fillDirection{
		get{ return mFillDirection; }
		set{ mFillDirection = value; }
	}

	[SerializeField]
	[HideInInspector]
	private float mFillAmount = 1f;
	public  float fillAmount{
		get{ return mFillAmount; }
		set{ mFillAmount = value; }
	}

	[SerializeField]
	[HideInInspector]
	private bool mInvert = false;
	public  bool invert{
		get{ return mInvert; }
		set{ mInvert = value; }
	}

	void Awake() {
		WriteToBuffersDelg = this.WriteToBuffers_MultiTexture;
	}

	// 最初はここでプロパティをセットする
	void Start () {
		if( mMat != null ) {
			mMat.SetTexture( "_AddTex",  m_TextureAdd);
			mMat.SetTexture( "_MaskTex", m_TextureMask);
		}
	}
	
	void Update () {
		Vector2 vel = Vector2.zero;

		// Velocity is given in texels per second, so dividing by the texture size gives UV per
		// second: 64 on a 256-wide texture moves 0.25 UV each second.
		vel.x = m_VelBase.x / mainTexture.width;
		vel.y = m_VelBase.y / mainTexture.height;

		// Texture のスクロールオフセット数値の加算
		m_uv_ofs_base += vel * Time.deltaTime;

		// The add texture scrolls only when one is set.
		if( m_TextureAdd != null ) {
			vel.x = m_VelAdd.x / m_TextureAdd.width;
			vel.y = m_VelAdd.y / m_TextureAdd.height;

			// Texture のスクロールオフセット数値の加算
			m_uv_ofs_add  += vel * Time.deltaTime;
		}

		// 描画更新
		MarkAsChangedLite();
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols) {
		// 副uvの初初期化
		m_uv_add.Clear();
		m_uv_mask.Clear();

		// フィルタ処理で実際に貼り付ける矩形を調整
		Vector2 fill_v = new Vector2( mFillDirection == FillDirection.Horizontal ? mFillAmount : 1,
		                              mFillDirection == FillDirection.Vertical   ? mFillAmount : 1 );
		// Horizontal fill 0.5 gives x from 0 to 0.5, or 0.5 to 1 when inverted; vertical fill 0.5
		// gives y from -1 to -0.5, or -0.5 to 0 when inverted.
		Rect fill     = new Rect( mInvert ? (1f - fill_v.x) : 0f, mInvert ? (0f - fill_v.y) : (0f - 1f), fill_v.x, fill_v.y);

		// Fill all buffers 描画に関する情報を作成する処理
		verts.Add(new Vector3( fill.xMax, fill.yMax));
		verts.Add(new Vector3( fill.xMax, fill.yMin));
		verts.Add(new Vector3( fill.xMin, fill.yMin));
		verts.Add(new Vector3( fill.xMin, fill.yMax));

		// dynamic calc

		// Main Texture
		Rect    uv1 = new Rect();
		uv1.x = m_uv_ofs_base.x;
		uv1.y = m_uv_ofs_base.y;
		// The UVs start at the scroll offset and cover mRect's size shrunk by the fill, so the
		// texture is cropped rather than squashed.
		uv1.width  = mRect.width  * fill_v.x;
		uv1.height = mRect.height * fill_v.y;

		uvs.Add(new Vector2( uv1.xMax, uv1.yMax));
		uvs.Add(new Vector2( uv1.xMax, uv1.yMin));
		uvs.Add(new Vector2( uv1.xMin, uv1.yMin));
		uvs.Add(new Vector2( uv1.xMin, uv1.yMax));

		// Add Texture
		Rect    uv2 = new Rect();
		uv2.x = m_uv_ofs_add.x;
		uv2.y = m_uv_ofs_add.y;
		uv2.width  = m_RectAdd.width  * fill_v.x;
		uv2.height = m_RectAdd.height * fill_v.y;

		m_uv_add.Add(new Vector2( uv2.xMax, uv2.yMax));
		m_uv_add.Add(new Vector2( uv2.xMax, uv2.yMin));
		m_uv_add.Add(new Vector2( uv2.xMin, uv2.yMin));
		m_uv_add.Add(new Vector2( uv2.xMin, uv2.yMax));

		// Mask Texture
		Rect    uv3 = new Rect();
		uv3.x = 0f;
		uv3.y = 0f;
		uv3.width  = m_RectMask.width  * fill_v.x;
		uv3.height = m_RectMask.height * fill_v.y;

		m_uv_mask.Add(new Vector2(uv3.xMax, uv3.yMax));
		m_uv_mask.Add(new Vector2(uv3.xMax, uv3.yMin));
		m_uv_mask.Add(new Vector2(uv3.xMin, uv3.yMin));
		m_uv_mask.Add(new Vector2(uv3.xMin, uv3.yMax));

		cols.Add(color);
		cols.Add(color);
		cols.Add(color);
		cols.Add(color);
	}

	void WriteToBuffers_MultiTexture(BetterList<Vector3> v, BetterList<Vector2> u,
	                                 BetterList<Vector2> u1, BetterList<Color> c, BetterList<Vector3> n, BetterList<Vector4> t) {
		// Add texture
		u1.Clear();
		int siz1 = m_uv_add.size;
		for( int i = 0; i < siz1; ++i ) {
			u1.Add( m_uv_add[i] );
		}

		// Both private lists hold four entries after OnFill, so the add list's count covers the
		// mask list too; each Vector2 mask UV widens to a Vector3 with z 0 in the normal list.
		int siz2 = m_uv_add.size;
		n.Clear();
		for( int i = 0; i < siz2; ++i ) {
			n.Add( m_uv_mask[i] ); // dynamic information
		}
	}
}
